// Stand-in for a library of the larger program, which can't be had here: only what src/DfpM.cs uses.
namespace Microsoft.UltraCam.DragonFly.Managed.DfModel
{
    public interface IModel
    {
    }
}
