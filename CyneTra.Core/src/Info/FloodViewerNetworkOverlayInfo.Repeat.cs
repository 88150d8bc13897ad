/*
 * Keeps the enabled asset ids of a flood viewer network overlay and whether a saved list exists;
 * the list starts empty, not null.
 */
using CyneTra.Core;

namespace CyneTra.Core.Info
{
    public class FloodViewerNetworkOverlayInfo
    {
        public bool HasSavedEnabledAssetIds { get; set; }
        public List<string> EnabledAssetIds { get; set; } = new List<string>();
    }
}
