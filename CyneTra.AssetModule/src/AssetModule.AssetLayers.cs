using System.Linq;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;

namespace CyneTra.AssetModule
{
    public partial class AssetModule
    {
        /// <summary>
        /// The map's feature layer of an asset type, found by the layer name of the type's mapping
        /// (group layers included; the first match wins). Null without an active map, a registered
        /// project or a layer name, or when no layer has that name.
        /// </summary>
        public static FeatureLayer GetAssetLayer(int nAssetType)
        {
            var pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null || nAssetType < 0) return null;
            return FindFeatureLayer(pAssetReginfo.LayerMappingInfo(nAssetType)?.LayerName);
        }

        /// <summary>The map's feature layer of the active asset type, or null as GetAssetLayer.</summary>
        public static FeatureLayer GetActiveAssetLayer()
        {
            var pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return null;
            return FindFeatureLayer(pAssetReginfo.GetActiveAssetLayer());
        }

        private static FeatureLayer FindFeatureLayer(string sLayerName)
        {
            if (string.IsNullOrEmpty(sLayerName) || MapView.Active?.Map == null) return null;
            return MapView.Active.Map.FindLayers(sLayerName, true).OfType<FeatureLayer>().FirstOrDefault();
        }
    }
}
