/*
 * Maps a host command's message type string to a capability group, so callers can route or check
 * commands by area instead of matching each name.
 */
namespace CyneTra.AquaView;

public static class AquaViewHostCommandClassifier
{
    /// <summary>
    /// Matching is exact and case-sensitive. A null, empty or unlisted type falls to Unknown rather
    /// than throwing, and so does a differently cased one such as "RequestFrame".
    /// </summary>
    public static AquaViewHostCommandCapability Classify(string? messageType)
    {
        // Each name appears in exactly one arm, so every known command belongs to a single group.
        // A new command must be added here, or it will classify as Unknown.
        return messageType switch
        {
            "openStartupProjectFolder"
                or "openStartupRecent"
                or "openStandaloneRecent"
                or "removeStartupRecent"
                or "removeStandaloneRecent"
                or "enterStartupManualMode"
                or "selectStartupFloodData"
                or "selectStartupNetworkData"
                or "selectStartupTerrainData"
                or "startStartupManualSession"
                or "loadStandaloneFloodData"
                or "loadStandaloneNetworkData"
                or "loadStandaloneTerrainData"
                or "selectStandaloneData"
                or "selectStandaloneFloodData"
                or "selectStandaloneNetworkData"
                or "selectStandaloneTerrainData"
                or "closeStandaloneProject" => AquaViewHostCommandCapability.ProjectSession,
            "saveViewerSettings" => AquaViewHostCommandCapability.ViewerSettings,
            "requestFrame" => AquaViewHostCommandCapability.Frame,
            "requestNetworkAssets" => AquaViewHostCommandCapability.NetworkAssets,
            "requestTerrainGeneration"
                or "clearTerrainCache" => AquaViewHostCommandCapability.Terrain,
            "open2DGraph"
                or "requestStandaloneGraphSettings"
                or "saveStandaloneGraphSettings"
                or "exportStandaloneGraphCsv"
                or "exportStandaloneGraphPng" => AquaViewHostCommandCapability.Graph,
            "exportViewerJson"
                or "exportFloodDataJson"
                or "exportNetworkJson"
                or "exportTerrainFolder" => AquaViewHostCommandCapability.Export,
            "jsDebug"
                or "jsError"
                or "reportStandaloneError"
                or "setAquaViewDebugLogging"
                or "logAquaViewDebugMessage" => AquaViewHostCommandCapability.Diagnostics,
            _ => AquaViewHostCommandCapability.Unknown
        };
    }
}
