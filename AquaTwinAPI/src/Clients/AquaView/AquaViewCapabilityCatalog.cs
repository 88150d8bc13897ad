/*
 * Defines the fixed set of viewer capability IDs and a catalog that pairs each ID with a family, a
 * description and the host kinds it serves. The catalog list is built once in a static initializer
 * and shared by every instance, so all lookups see the same entries. Callers look a capability up
 * by ID, and the family string of the match decides which read method handles the request, so
 * several IDs can share one family and one handler.
 */
using CyneTra.AquaView.Contracts.HostViewer;

namespace AquaTwinAPI.Clients.AquaView;

public static class AquaViewCapabilityIds
{
    public const string ProjectSessionReadiness = "aquaview.projectSession.readiness";
    public const string ScenarioRunRead = "aquaview.scenarioRun.read";
    public const string StartupFrameRead = "aquaview.startupFrame.read";
    public const string FrameTimestepRead = "aquaview.frameTimestep.read";
    public const string FloodArtifactRead = "aquaview.floodArtifact.read";
    public const string NetworkAssetsRead = "aquaview.networkAssets.read";
    public const string InspectionLayersRead = "aquaview.inspectionLayers.read";
    public const string InspectionReadiness = "aquaview.inspection.readiness";
    public const string SewerSimulationContextRead = "aquaview.sewerSimulation.context.read";
    public const string SewerSimulationPumpRuntimeRead = "aquaview.sewerSimulation.pumpRuntime.read";
    public const string SewerSimulationInflowTimeseriesRead = "aquaview.sewerSimulation.inflowTimeseries.read";
    public const string ValveCriticalityRead = "aquaview.valveCriticality.read";
    public const string ValveCriticalityReadiness = "aquaview.valveCriticality.readiness";
    public const string TerrainStatusRead = "aquaview.terrainStatus.read";
    public const string ViewerSettingsPersistence = "aquaview.viewerSettings.persistence";
    public const string GraphCrossSectionRead = "aquaview.graphCrossSection.read";
    public const string DiagnosticsMessages = "aquaview.diagnostics.messages";
    public const string HostReadinessContext = "aquaview.hostReadiness.context";

    /// <summary>
    /// Holds the eighteen IDs above in the same order as the catalog's entries.
    /// </summary>
    public static readonly string[] All =
    [
        ProjectSessionReadiness,
        ScenarioRunRead,
        StartupFrameRead,
        FrameTimestepRead,
        FloodArtifactRead,
        NetworkAssetsRead,
        InspectionLayersRead,
        InspectionReadiness,
        SewerSimulationContextRead,
        SewerSimulationPumpRuntimeRead,
        SewerSimulationInflowTimeseriesRead,
        ValveCriticalityRead,
        ValveCriticalityReadiness,
        TerrainStatusRead,
        ViewerSettingsPersistence,
        GraphCrossSectionRead,
        DiagnosticsMessages,
        HostReadinessContext
    ];
}

/// <summary>
/// HostKinds holds the host kinds a capability may be read from; every entry the catalog builds
/// shares one list with two kinds.
/// </summary>
public sealed record AquaViewCapability(
    string CapabilityId,
    string Family,
    string Description,
    IReadOnlyList<AquaViewHostKind> HostKinds);

public sealed class AquaViewCapabilityCatalog
{
    /// <summary>
    /// Create hands this one list instance to every capability, so all eighteen report the same two
    /// host kinds.
    /// </summary>
    private static readonly IReadOnlyList<AquaViewHostKind> HostContexts =
    [
        AquaViewHostKind.Standalone,
        AquaViewHostKind.ArcGis
    ];

    /// <summary>
    /// Static fields initialize in textual order, so HostContexts is set before Create reads it
    /// here; moving it below this list would give every entry null host kinds. Families are not
    /// unique: inspectionLayers covers two IDs, sewerSimulation three and valveCriticality two, so
    /// those IDs reach the same read method.
    /// </summary>
    private static readonly IReadOnlyList<AquaViewCapability> Capabilities =
    [
        Create(AquaViewCapabilityIds.ProjectSessionReadiness, "projectSession", "Project/session readiness and metadata."),
        Create(AquaViewCapabilityIds.ScenarioRunRead, "scenarioRun", "Scenario, run, and model-output readiness reads."),
        Create(AquaViewCapabilityIds.StartupFrameRead, "startupFrame", "Startup frame and first wet frame selection."),
        Create(AquaViewCapabilityIds.FrameTimestepRead, "frameTimestep", "Frame and timestep reads."),
        Create(AquaViewCapabilityIds.FloodArtifactRead, "floodArtifact", "Flood frame and render artifact reads."),
        Create(AquaViewCapabilityIds.NetworkAssetsRead, "networkAssets", "Network asset and config reads."),
        Create(AquaViewCapabilityIds.InspectionLayersRead, "inspectionLayers", "Inspection map layer and config reads."),
        Create(AquaViewCapabilityIds.InspectionReadiness, "inspectionLayers", "Inspection data readiness checks."),
        Create(AquaViewCapabilityIds.SewerSimulationContextRead, "sewerSimulation", "Sewer active scenario, report duration, units, and simulation context reads."),
        Create(AquaViewCapabilityIds.SewerSimulationPumpRuntimeRead, "sewerSimulation", "Sewer SWMM status report Pumping Summary reads."),
        Create(AquaViewCapabilityIds.SewerSimulationInflowTimeseriesRead, "sewerSimulation", "Sewer SWMM Total Inflow time-series reads."),
        Create(AquaViewCapabilityIds.ValveCriticalityRead, "valveCriticality", "Water Valve Criticality Report reads."),
        Create(AquaViewCapabilityIds.ValveCriticalityReadiness, "valveCriticality", "Water Valve Criticality Report readiness checks."),
        Create(AquaViewCapabilityIds.TerrainStatusRead, "terrain", "Terrain status, capability, and data reads."),
        Create(AquaViewCapabilityIds.ViewerSettingsPersistence, "viewerSettings", "Host-owned viewer settings persistence."),
        Create(AquaViewCapabilityIds.GraphCrossSectionRead, "graph", "Graph and cross-section data reads."),
        Create(AquaViewCapabilityIds.DiagnosticsMessages, "diagnostics", "Diagnostics and debug message lanes."),
        Create(AquaViewCapabilityIds.HostReadinessContext, "hostReadiness", "Host interaction and readiness context.")
    ];

    /// <summary>
    /// Returns the shared static list itself, so every caller and every catalog instance sees the
    /// same eighteen entries.
    /// </summary>
    public IReadOnlyList<AquaViewCapability> GetCapabilities()
    {
        return Capabilities;
    }

    /// <summary>
    /// Scans in order and returns the first entry whose ID equals the argument ignoring case, or
    /// null when none does; "AQUAVIEW.TERRAINSTATUS.READ" finds the terrain entry, while an ID with
    /// surrounding spaces or a null ID finds nothing, which is why the gateway trims before
    /// calling.
    /// </summary>
    public AquaViewCapability? Find(string capabilityId)
    {
        return Capabilities.FirstOrDefault(capability =>
            string.Equals(capability.CapabilityId, capabilityId, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Attaches the shared host-kind list so the table above only states ID, family and
    /// description.
    /// </summary>
    private static AquaViewCapability Create(string capabilityId, string family, string description)
    {
        return new AquaViewCapability(
            capabilityId,
            family,
            description,
            HostContexts);
    }
}
