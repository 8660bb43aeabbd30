// Stand-in for a library of the larger program, which can't be had here: only what src/DfpM.cs uses.
using Microsoft.UltraCam.Core.Managed;

namespace Microsoft.UltraCam.Vision
{
    // a position and an orientation; a new pose has both, at zero
    public class Pose3D
    {
        public Pose3D()
        {
            Position = new Position3D();
            Orientation = new Orientation3D();
        }

        public Position3D Position { get; set; }
        public Orientation3D Orientation { get; set; }
    }

    //=======================================================================================

    public class Position3D
    {
        public Vector3D Coordinates { get; set; }
    }

    //=======================================================================================

    public class Orientation3D
    {
        public Vector3D Angles { get; set; }
    }
}
