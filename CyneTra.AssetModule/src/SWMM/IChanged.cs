/*
 * Declares a read-write string property named Changed for SWMM types.
 */
namespace CyneTra.AssetModule.SWMM
{
    public interface IChanged
    {
        string Changed { get; set; }
    }
}
