/*
 * Maps a message-type string, such as the one AquaViewHostCommandContract.GetMessageType reads
 * from a JSON "type" property, to one AquaViewHostCommandCapability category. Matching uses a
 * fixed table of exact, case-sensitive string literals. Each known type lands in exactly one
 * category, and everything else, including null, falls to Unknown. The class holds no state, so
 * calls are independent of one another and of their order.
 */
using System.Text.Json;
using CyneTra.AquaView.Contracts.HostViewer;

namespace CyneTra.AquaView;

/// <summary>
/// A static, stateless lookup. A new message type needs its own arm in the switch in Classify;
/// until it has one, it reports Unknown.
/// </summary>
public static class AquaViewHostCommandClassifier
{
    /// <summary>
    /// Returns the category for messageType with no trimming or case folding. "requestFrame" gives
    /// Frame, while "RequestFrame" or "requestFrame " with a trailing space gives Unknown. Several
    /// types can share a category: both "requestTerrainGeneration" and "clearTerrainCache" give
    /// Terrain.
    /// </summary>
    public static AquaViewHostCommandCapability Classify(string messageType)
    {
        // The discard arm also matches null, so a message whose type could not be read classifies
        // as Unknown instead of throwing. The startup, standalone and dashboard project,
        // data-selection, recent-list and branding commands all map to ProjectSession. Read and
        // write requests are split into ReadData and WriteData.
        return messageType switch
        {
            "openStartupProjectFolder" => AquaViewHostCommandCapability.ProjectSession,
            "requestStartupState" => AquaViewHostCommandCapability.ProjectSession,
            "openDashboardProjectFolder" => AquaViewHostCommandCapability.ProjectSession,
            "openStartupRecent" => AquaViewHostCommandCapability.ProjectSession,
            "openStandaloneRecent" => AquaViewHostCommandCapability.ProjectSession,
            "removeStartupRecent" => AquaViewHostCommandCapability.ProjectSession,
            "removeStandaloneRecent" => AquaViewHostCommandCapability.ProjectSession,
            "enterStartupManualMode" => AquaViewHostCommandCapability.ProjectSession,
            "selectStartupFloodData" => AquaViewHostCommandCapability.ProjectSession,
            "selectStartupNetworkData" => AquaViewHostCommandCapability.ProjectSession,
            "selectStartupTerrainData" => AquaViewHostCommandCapability.ProjectSession,
            "startStartupManualSession" => AquaViewHostCommandCapability.ProjectSession,
            "loadStandaloneFloodData" => AquaViewHostCommandCapability.ProjectSession,
            "loadStandaloneNetworkData" => AquaViewHostCommandCapability.ProjectSession,
            "loadStandaloneTerrainData" => AquaViewHostCommandCapability.ProjectSession,
            "selectStandaloneData" => AquaViewHostCommandCapability.ProjectSession,
            "selectStandaloneFloodData" => AquaViewHostCommandCapability.ProjectSession,
            "selectStandaloneNetworkData" => AquaViewHostCommandCapability.ProjectSession,
            "selectStandaloneTerrainData" => AquaViewHostCommandCapability.ProjectSession,
            "closeStandaloneProject" => AquaViewHostCommandCapability.ProjectSession,
            "editDashboardBranding" => AquaViewHostCommandCapability.ProjectSession,
            "browseDashboardBrandingLogo" => AquaViewHostCommandCapability.ProjectSession,
            "browseDashboardExportFolder" => AquaViewHostCommandCapability.ProjectSession,
            "saveDashboardBranding" => AquaViewHostCommandCapability.ProjectSession,
            "saveViewerSettings" => AquaViewHostCommandCapability.ViewerSettings,
            "requestFrame" => AquaViewHostCommandCapability.Frame,
            "requestNetworkAssets" => AquaViewHostCommandCapability.NetworkAssets,
            "requestTerrainGeneration" => AquaViewHostCommandCapability.Terrain,
            "clearTerrainCache" => AquaViewHostCommandCapability.Terrain,
            "open2DGraph" => AquaViewHostCommandCapability.Graph,
            "openMapDisplayAssetGraph" => AquaViewHostCommandCapability.Graph,
            "requestStandaloneGraphSettings" => AquaViewHostCommandCapability.Graph,
            "saveStandaloneGraphSettings" => AquaViewHostCommandCapability.Graph,
            "exportStandaloneGraphCsv" => AquaViewHostCommandCapability.Graph,
            "exportStandaloneGraphPng" => AquaViewHostCommandCapability.Graph,
            "exportViewerJson" => AquaViewHostCommandCapability.Export,
            "exportFloodDataJson" => AquaViewHostCommandCapability.Export,
            "exportNetworkJson" => AquaViewHostCommandCapability.Export,
            "exportTerrainFolder" => AquaViewHostCommandCapability.Export,
            "exportDashboardPackage" => AquaViewHostCommandCapability.Export,
            "exportStaticFloodViewer" => AquaViewHostCommandCapability.Export,
            "jsDebug" => AquaViewHostCommandCapability.Diagnostics,
            "jsError" => AquaViewHostCommandCapability.Diagnostics,
            "reportStandaloneError" => AquaViewHostCommandCapability.Diagnostics,
            "setAquaViewDebugLogging" => AquaViewHostCommandCapability.Diagnostics,
            "logAquaViewDebugMessage" => AquaViewHostCommandCapability.Diagnostics,
            "requestAquaTwinRead" => AquaViewHostCommandCapability.ReadData,
            "requestAquaTwinWrite" => AquaViewHostCommandCapability.WriteData,
            _ => AquaViewHostCommandCapability.Unknown
        };
    }
}
