
namespace CyneTra.Core.Info
{
    /// <summary>
    /// Request and outcome of one interactive map selection. Succeeded and Canceled are both false
    /// until the selection sets them.
    /// </summary>
    public class LiveSelectInfo
    {
        public AssetIDType AssetIDType { get; set; }
        public LiveSelectType LiveSelectType { get; set; }
        public object TargetLayer { get; set; }
        public object ReturnObject { get; set; } //common use, return asset or asset ids
        public object Geometry { get; set; } //common use, return geometry, e.g., geometry points for displaying captured geometry
        public int ReturnType { get; set; } //Live Geometry Query

        public bool Succeeded { get; set; }
        public bool Canceled { get; set; }
        /// <summary>
        /// Defaults to a single-select of nodes.
        /// </summary>
        public LiveSelectInfo(LiveSelectType nSelectType = LiveSelectType.SingleSelect, AssetIDType nAssetIDType = AssetIDType.Node)
        { 
            LiveSelectType = nSelectType;
            AssetIDType = nAssetIDType;
            Succeeded = false;
            Canceled = false;
        }
    }
}
