/*
 * Declares a read-write string property named Changed for implementing types.
 */
namespace CyneTra.AssetModule
{
    public interface IChanged
    {
        string Changed { get; set; }
    }
}
