/*
 * Carries the request and outcome of an interactive selection. Going in are the selection kind,
 * asset ID type, target layer and geometry; coming out are the returned object and the success and
 * cancel flags.
 */
namespace CyneTra.Core.Info
{
    public class LiveSelectInfo
    {
        public AssetIDType AssetIDType { get; set; }
        public LiveSelectType LiveSelectType { get; set; }
        public object TargetLayer { get; set; }
        public object ReturnObject { get; set; }
        public object Geometry { get; set; }

        public int ReturnType { get; set; }

        public bool Succeeded { get; set; }
        public bool Canceled { get; set; }

        /// <summary>
        /// Both flags start false, so a request counts as neither succeeded nor canceled until
        /// something sets them.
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
