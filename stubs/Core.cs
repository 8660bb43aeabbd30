// Stand-in for a library of the larger program, which can't be had here: only what src/DfpM.cs uses.
namespace Microsoft.UltraCam.Core.Managed
{
    /// <summary>
    /// Three doubles that compare by value, for a position's coordinates or an orientation's angles.
    /// </summary>
    public struct Vector3D
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }
}
