/*
 * Two empty classes with only a parameterless constructor, holding no data.
 */
namespace CyneTra.AssetModule
{
    public class ManholeConnectionManholeConnectionModel
    {
        public ManholeConnectionManholeConnectionModel() { }
    }

    public class TCodeTCode
    {
        public TCodeTCode() { }
    }
}
