/*
 * Describes one asset by ID type, numeric asset type, ID and comment, and holds its geometry as an
 * untyped object reached only through SetGeometry and GetGeometry.
 */
namespace CyneTra.Core.Info
{
    public class AssetInfo
    {
        public CyneTra.Core.Common.NodePosition NodePosition { get; set; } = Common.NodePosition.None;
        public AssetIDType IDType { get; set; }
        public int AssetType { get; set; }
        public string AssetID { get; set; }
        public string Comment { get; set; }
        object Geometry { get; set; }

        public AssetInfo(AssetIDType nIDType)
        {
            IDType = nIDType;
        }

        /// <summary>
        /// With no ID type given, the asset is scoped to AllNetwork.
        /// </summary>
        public AssetInfo()
        {
            IDType = AssetIDType.AllNetwork;
        }

        public void SetGeometry(object pGeo)
        {
            Geometry = pGeo;
        }
        public object GetGeometry()
        {
            return Geometry;
        }
    }
}
