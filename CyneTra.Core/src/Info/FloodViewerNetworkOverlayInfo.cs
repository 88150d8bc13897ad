using System.Collections.Generic;

namespace CyneTra.Core.Info
{
    public class FloodViewerNetworkOverlayInfo
    {
        // FloodViewer keeps this selection separate from the normal map layer
        // visibility state so users can tune clarity during a flood animation
        // without changing the persistent GIS display.
        public bool HasSavedEnabledAssetIds { get; set; }

        /// <summary>
        /// Read together with HasSavedEnabledAssetIds. The list starts empty, so an empty list
        /// alone does not show whether a selection was saved.
        /// </summary>
        public List<string> EnabledAssetIds { get; set; } = new List<string>();
    }
}
