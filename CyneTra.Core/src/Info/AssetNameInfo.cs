/*
 * Plain data pairing an asset name type and asset type with a name and comment.
 */
namespace CyneTra.Core.Info
{
    public class AssetNameInfo
    {
        public AssetNameType AssetNameType { get; set; }
        public int AssetType { get; set; }
        public string Name { get; set; }
        public string Comment { get; set; }
    }
}
