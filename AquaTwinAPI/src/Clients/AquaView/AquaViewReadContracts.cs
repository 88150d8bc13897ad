/*
 * Defines the capability vocabulary and the request and result shapes that the gateway and data
 * sources exchange. AquaViewCapabilityCatalog maps each ID constant to a family and description,
 * and the gateway dispatches on that family to one IAquaViewDataSource method. AquaViewReadRequest
 * carries the ID, the host kind and a loosely typed Arguments bag. Its helpers coerce stored
 * values from CLR objects, strings or JSON, and give null when a key is missing or the value has a
 * shape they don't handle. AquaViewReadResult reports one of four outcome strings, with provenance
 * naming the capability and handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using CyneTra.AquaView.Contracts.HostViewer;

namespace AquaTwinAPI.Clients.AquaView;

/// <summary>
/// Catalog entries are built from these constants, and lookup ignores case. The casing here is
/// therefore the catalog's spelling, not a requirement on callers.
/// </summary>
public static class AquaViewCapabilityIds
{
    public const string ProjectSessionReadiness =
        "aquaview.projectSession.readiness";
    public const string ScenarioRunRead = "aquaview.scenarioRun.read";
    public const string StartupFrameRead = "aquaview.startupFrame.read";
    public const string FrameTimestepRead = "aquaview.frameTimestep.read";
    public const string FloodArtifactRead = "aquaview.floodArtifact.read";
    public const string NetworkAssetsRead = "aquaview.networkAssets.read";
    public const string InspectionLayersRead =
        "aquaview.inspectionLayers.read";
    public const string InspectionReadiness =
        "aquaview.inspection.readiness";
    public const string SewerSimulationGeometryRead =
        "aquaview.sewerSimulation.geometry.read";
    public const string SewerSimulationContextRead =
        "aquaview.sewerSimulation.context.read";
    public const string SewerSimulationPumpRuntimeRead =
        "aquaview.sewerSimulation.pumpRuntime.read";
    public const string SewerSimulationInflowTimeseriesRead =
        "aquaview.sewerSimulation.inflowTimeseries.read";
    public const string ValveCriticalityRead =
        "aquaview.valveCriticality.read";
    public const string ValveCriticalityReadiness =
        "aquaview.valveCriticality.readiness";
    public const string WaterUdfZonesRead =
        "aquaview.waterUdf.zones.read";
    public const string WaterUdfFieldMeasurementsWrite =
        "aquaview.waterUdf.fieldMeasurements.write";
    public const string WaterUdfSequenceCommentWrite =
        "aquaview.waterUdf.sequenceComment.write";
    public const string WaterUdfStyleWrite =
        "aquaview.waterUdf.style.write";
    public const string TerrainStatusRead =
        "aquaview.terrainStatus.read";
    public const string ViewerSettingsPersistence =
        "aquaview.viewerSettings.persistence";
    public const string GraphCrossSectionRead =
        "aquaview.graphCrossSection.read";
    public const string DiagnosticsMessages =
        "aquaview.diagnostics.messages";
    public const string HostReadinessContext =
        "aquaview.hostReadiness.context";
    public const string MapDisplayRunMetadataRead =
        "aquaview.mapDisplay.runMetadata.read";
    public const string MapDisplayStaticGeometryRead =
        "aquaview.mapDisplay.staticGeometry.read";
    public const string MapDisplayStaticGeometry3DRead =
        "aquaview.mapDisplay.staticGeometry3d.read";
    public const string MapDisplayFrameRead =
        "aquaview.mapDisplay.frame.read";
    public const string MapDisplayStatisticsRead =
        "aquaview.mapDisplay.statistics.read";
    public const string MapDisplayStatisticsBatchRead =
        "aquaview.mapDisplay.statistics.batch.read";
    public const string MapDisplayPropertiesRead =
        "aquaview.mapDisplay.properties.read";
    public const string MapDisplayPropertyCatalogRead =
        "aquaview.mapDisplay.propertyCatalog.read";

    /// <summary>
    /// Lists each constant once, in the same order as the catalog's entries.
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
        SewerSimulationGeometryRead,
        SewerSimulationContextRead,
        SewerSimulationPumpRuntimeRead,
        SewerSimulationInflowTimeseriesRead,
        ValveCriticalityRead,
        ValveCriticalityReadiness,
        WaterUdfZonesRead,
        WaterUdfFieldMeasurementsWrite,
        WaterUdfSequenceCommentWrite,
        WaterUdfStyleWrite,
        TerrainStatusRead,
        ViewerSettingsPersistence,
        GraphCrossSectionRead,
        DiagnosticsMessages,
        HostReadinessContext,
        MapDisplayRunMetadataRead,
        MapDisplayStaticGeometryRead,
        MapDisplayStaticGeometry3DRead,
        MapDisplayFrameRead,
        MapDisplayStatisticsRead,
        MapDisplayStatisticsBatchRead,
        MapDisplayPropertiesRead,
        MapDisplayPropertyCatalogRead
    ];
}

public sealed class AquaViewWaterUdfFieldMeasurementsWriteRequest
{
    public string ZoneId { get; init; } = string.Empty;
    public string SequenceId { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to an empty array, so an object built without values yields no measurements rather
    /// than null.
    /// </summary>
    public IReadOnlyList<AquaViewWaterUdfFieldMeasurementValue> Values { get; init; } =
        Array.Empty<AquaViewWaterUdfFieldMeasurementValue>();
}

/// <summary>
/// Both fields are nullable, so an absent reading stays distinct from 0.
/// </summary>
public sealed class AquaViewWaterUdfFieldMeasurementValue
{
    public string ParameterKey { get; init; } = string.Empty;
    public double? PrimaryField { get; init; }
    public double? SecondaryField { get; init; }
}

public sealed class AquaViewWaterUdfSequenceCommentWriteRequest
{
    public string ZoneId { get; init; } = string.Empty;
    public string SequenceId { get; init; } = string.Empty;
    public string Comment { get; init; } = string.Empty;
}

public sealed class AquaViewWaterUdfStyleWriteRequest
{
    public int Version { get; init; }
    public string Format { get; init; } = string.Empty;
    public string DashboardId { get; init; } = string.Empty;
    /// <summary>
    /// Layer keys ignore case in this default dictionary, so "Pipes" and "pipes" name one layer. A
    /// dictionary assigned by a caller or a deserializer keeps whatever comparer it was built with.
    /// </summary>
    public Dictionary<string, AquaViewWaterUdfLayerStyleValue> Layers { get; init; } =
        new Dictionary<string, AquaViewWaterUdfLayerStyleValue>(
            StringComparer.OrdinalIgnoreCase);
}

public sealed class AquaViewWaterUdfLayerStyleValue
{
    public string Color { get; init; } = string.Empty;
}

/// <summary>
/// As a record it compares by value, except HostKinds, which is compared as a list reference.
/// </summary>
public sealed record AquaViewCapability(
    string CapabilityId,
    string Family,
    string Description,
    IReadOnlyList<AquaViewHostKind> HostKinds);

/// <summary>
/// Holds one static, fixed list, so every instance hands out the same shared list from
/// GetCapabilities. Find scans it linearly and ignores case, which lets the gateway accept IDs in
/// any casing.
/// </summary>
public sealed class AquaViewCapabilityCatalog
{
    /// <summary>
    /// Every capability gets this same list, so all of them allow both ArcGis and Standalone hosts.
    /// </summary>
    private static readonly IReadOnlyList<AquaViewHostKind> HostContexts =
        [AquaViewHostKind.ArcGis, AquaViewHostKind.Standalone];

    /// <summary>
    /// Family strings must match the gateway's dispatch switch exactly, since that switch compares
    /// ordinally; a family written as "MapDisplay" would make a valid ID come back NotSupported.
    /// InspectionReadiness is filed under inspectionLayers, so it reaches ReadInspectionLayers.
    /// </summary>
    private static readonly IReadOnlyList<AquaViewCapability> Capabilities =
    [
        Create(
            AquaViewCapabilityIds.ProjectSessionReadiness,
            "projectSession",
            "Project/session readiness and metadata."),
        Create(
            AquaViewCapabilityIds.ScenarioRunRead,
            "scenarioRun",
            "Scenario, run, and model-output readiness reads."),
        Create(
            AquaViewCapabilityIds.StartupFrameRead,
            "startupFrame",
            "Startup frame and first wet frame selection."),
        Create(
            AquaViewCapabilityIds.FrameTimestepRead,
            "frameTimestep",
            "Frame and timestep reads."),
        Create(
            AquaViewCapabilityIds.FloodArtifactRead,
            "floodArtifact",
            "Flood frame and render artifact reads."),
        Create(
            AquaViewCapabilityIds.NetworkAssetsRead,
            "networkAssets",
            "Network asset and config reads."),
        Create(
            AquaViewCapabilityIds.InspectionLayersRead,
            "inspectionLayers",
            "Inspection map layer and config reads."),
        Create(
            AquaViewCapabilityIds.InspectionReadiness,
            "inspectionLayers",
            "Inspection data readiness checks."),
        Create(
            AquaViewCapabilityIds.SewerSimulationGeometryRead,
            "sewerSimulation",
            "Sewer model-only 2D network geometry without result loading or cache invalidation."),
        Create(
            AquaViewCapabilityIds.SewerSimulationContextRead,
            "sewerSimulation",
            "Sewer active scenario, report duration, units, and simulation context reads."),
        Create(
            AquaViewCapabilityIds.SewerSimulationPumpRuntimeRead,
            "sewerSimulation",
            "Sewer SWMM status report Pumping Summary reads."),
        Create(
            AquaViewCapabilityIds.SewerSimulationInflowTimeseriesRead,
            "sewerSimulation",
            "Sewer SWMM Total Inflow time-series reads."),
        Create(
            AquaViewCapabilityIds.ValveCriticalityRead,
            "valveCriticality",
            "Water Valve Criticality Report reads."),
        Create(
            AquaViewCapabilityIds.ValveCriticalityReadiness,
            "valveCriticality",
            "Water Valve Criticality Report readiness checks."),
        Create(
            AquaViewCapabilityIds.WaterUdfZonesRead,
            "waterUdf",
            "Water UDF zones, sequences, assets, and flush parameter reads."),
        Create(
            AquaViewCapabilityIds.WaterUdfFieldMeasurementsWrite,
            "waterUdf",
            "Persist Water UDF field measurements."),
        Create(
            AquaViewCapabilityIds.WaterUdfSequenceCommentWrite,
            "waterUdf",
            "Persist a Water UDF sequence comment."),
        Create(
            AquaViewCapabilityIds.WaterUdfStyleWrite,
            "waterUdf",
            "Persist Water UDF dashboard layer colors."),
        Create(
            AquaViewCapabilityIds.TerrainStatusRead,
            "terrain",
            "Terrain status, capability, and data reads."),
        Create(
            AquaViewCapabilityIds.ViewerSettingsPersistence,
            "viewerSettings",
            "Host-owned viewer settings persistence."),
        Create(
            AquaViewCapabilityIds.GraphCrossSectionRead,
            "graph",
            "Graph and cross-section data reads."),
        Create(
            AquaViewCapabilityIds.DiagnosticsMessages,
            "diagnostics",
            "Diagnostics and debug message lanes."),
        Create(
            AquaViewCapabilityIds.HostReadinessContext,
            "hostReadiness",
            "Host interaction and readiness context."),
        Create(
            AquaViewCapabilityIds.MapDisplayRunMetadataRead,
            "mapDisplay",
            "Map Display run metadata and compatibility reads."),
        Create(
            AquaViewCapabilityIds.MapDisplayStaticGeometryRead,
            "mapDisplay",
            "Map Display model-derived static geometry reads."),
        Create(
            AquaViewCapabilityIds.MapDisplayStaticGeometry3DRead,
            "mapDisplay",
            "Map Display Sewer 3D static geometry and model-rim constraints."),
        Create(
            AquaViewCapabilityIds.MapDisplayFrameRead,
            "mapDisplay",
            "Map Display property frame reads."),
        Create(
            AquaViewCapabilityIds.MapDisplayStatisticsRead,
            "mapDisplay",
            "Map Display server-side classification statistics reads."),
        Create(
            AquaViewCapabilityIds.MapDisplayStatisticsBatchRead,
            "mapDisplay",
            "Map Display batched server-side classification statistics reads."),
        Create(
            AquaViewCapabilityIds.MapDisplayPropertiesRead,
            "mapDisplay",
            "Map Display selected-asset property reads."),
        Create(
            AquaViewCapabilityIds.MapDisplayPropertyCatalogRead,
            "mapDisplay",
            "Map Display bulk export property catalog reads.")
    ];

    public IReadOnlyList<AquaViewCapability> GetCapabilities()
    {
        return Capabilities;
    }

    /// <summary>
    /// Returns the first entry whose ID matches ignoring case, or null when none does, and a null
    /// argument matches nothing. No trimming happens here, so an ID with a leading space misses
    /// unless the caller trims it, as the gateway does.
    /// </summary>
    public AquaViewCapability? Find(string capabilityId)
    {
        return Capabilities.FirstOrDefault(
            capability => string.Equals(
                capability.CapabilityId,
                capabilityId,
                StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Attaches the shared host list, so entries differ only in ID, family and description.
    /// </summary>
    private static AquaViewCapability Create(
        string capabilityId,
        string family,
        string description)
    {
        return new AquaViewCapability(
            capabilityId,
            family,
            description,
            HostContexts);
    }
}

/// <summary>
/// Carries one call's capability ID, host kind and named arguments. The getters read Arguments by
/// name and coerce the stored value, treating a missing key and a stored null alike.
/// </summary>
public sealed class AquaViewReadRequest
{
    /// <summary>
    /// Used only by GetValue, so JSON property names bind to the properties of T regardless of
    /// case.
    /// </summary>
    private static readonly JsonSerializerOptions TransportJsonOptions =
        new()
        {
            PropertyNameCaseInsensitive = true
        };

    public string CapabilityId { get; init; } = string.Empty;

    public AquaViewHostKind HostKind { get; init; }

    /// <summary>
    /// Argument names ignore case in this default dictionary, so "name" finds "Name". A
    /// caller-supplied dictionary keeps its own comparer.
    /// </summary>
    public IReadOnlyDictionary<string, object?> Arguments { get; init; } =
        new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Never written to or read from JSON. The gateway copies it whenever it rebuilds a request
    /// with a trimmed ID.
    /// </summary>
    [JsonIgnore]
    public Action<string, int, int>? MapDisplayAssetProgress { get; init; }

    /// <summary>
    /// Falls back to ToString for any stored type, so a stored 5 returns "5". A missing key or a
    /// stored null gives null.
    /// </summary>
    public string? GetString(string name)
    {
        return Arguments.TryGetValue(name, out object? value)
            ? value?.ToString()
            : null;
    }

    public int? GetInt32(string name)
    {
        if (!Arguments.TryGetValue(name, out object? value) ||
            value == null)
        {
            return null;
        }

        // Accepts only an int, a long within int range, or a string that int.TryParse accepts;
        // anything else gives null. For example, 42L gives 42, 3000000000L gives null because it
        // exceeds int.MaxValue, "42" gives 42, and 42.0 or a JsonElement holding 42 gives null.
        return value switch
        {
            int typedValue => typedValue,
            long longValue when longValue >= int.MinValue &&
                longValue <= int.MaxValue
                => (int)longValue,
            string stringValue when
                int.TryParse(stringValue, out int parsed)
                => parsed,
            _ => null
        };
    }

    /// <summary>
    /// Restricted to reference types so that null can mean absent or unconvertible.
    /// </summary>
    public T? GetValue<T>(string name)
        where T : class
    {
        if (!Arguments.TryGetValue(name, out object? value) ||
            value == null)
        {
            return null;
        }

        if (value is T typedValue)
        {
            return typedValue;
        }

        try
        {
            // Three shapes are converted: a JsonElement is deserialized directly, a non-blank
            // string is parsed as JSON text, and a read-only string-keyed dictionary is serialized
            // and parsed back into T. For example, the string {"id":1} becomes a T whose Id
            // property is 1. A blank string or any other type gives null, and so does the JSON
            // text null.
            return value switch
            {
                JsonElement element => JsonSerializer.Deserialize<T>(
                    element,
                    TransportJsonOptions),
                string json when !string.IsNullOrWhiteSpace(json) =>
                    JsonSerializer.Deserialize<T>(json, TransportJsonOptions),
                IReadOnlyDictionary<string, object> =>
                    JsonSerializer.Deserialize<T>(
                        JsonSerializer.Serialize(value, TransportJsonOptions),
                        TransportJsonOptions),
                _ => null
            };
        }
        catch (JsonException)
        {
            // JsonException covers malformed JSON or a mismatch with T. Both it and
            // NotSupportedException become null, so callers see a single absent-value signal.
            return null;
        }
        catch (NotSupportedException)
        {
            return null;
        }
    }

    public IReadOnlyList<string>? GetStringList(string name)
    {
        if (!Arguments.TryGetValue(name, out object? value) ||
            value == null)
        {
            return null;
        }

        // A stored IReadOnlyList<string>, such as a string[] or a List<string>, is returned as the
        // same instance, while another IEnumerable<string> is copied into a new array. A single
        // string is not an IEnumerable<string>, and a JsonElement array is neither, so both give
        // null.
        return value switch
        {
            IReadOnlyList<string> typedValue => typedValue,
            IEnumerable<string> values => values.ToArray(),
            _ => null
        };
    }
}

/// <summary>
/// The four factories set Outcome to "success", "notReady", "notSupported" or "invalidRequest", and
/// only Success sets a Payload.
/// </summary>
public sealed class AquaViewReadResult
{
    /// <summary>
    /// An instance built without a factory reads as success.
    /// </summary>
    public string Outcome { get; init; } = "success";

    public string? Message { get; init; }

    public object? Payload { get; init; }

    public AquaViewReadProvenance Provenance { get; init; } = new();

    public static AquaViewReadResult Success(
        string capabilityId,
        string handler,
        object? payload,
        string? message = null)
    {
        return new AquaViewReadResult
        {
            Outcome = "success",
            Message = message,
            Payload = payload,
            Provenance = AquaViewReadProvenance.ForCapability(
                capabilityId,
                handler)
        };
    }

    public static AquaViewReadResult NotReady(
        string capabilityId,
        string handler,
        string message)
    {
        return new AquaViewReadResult
        {
            Outcome = "notReady",
            Message = message,
            Provenance = AquaViewReadProvenance.ForCapability(
                capabilityId,
                handler)
        };
    }

    /// <summary>
    /// Handler is left empty because no data-source handler ran. The gateway returns this for
    /// unknown IDs, unmatched families and a source without the terrain preparer.
    /// </summary>
    public static AquaViewReadResult NotSupported(string capabilityId)
    {
        return new AquaViewReadResult
        {
            Outcome = "notSupported",
            Message =
                $"AquaView viewer capability '{capabilityId}' is not supported.",
            Provenance = AquaViewReadProvenance.ForCapability(
                capabilityId,
                string.Empty)
        };
    }

    /// <summary>
    /// The gateway passes an empty ID here when the request's ID was blank.
    /// </summary>
    public static AquaViewReadResult InvalidRequest(
        string capabilityId,
        string message)
    {
        return new AquaViewReadResult
        {
            Outcome = "invalidRequest",
            Message = message,
            Provenance = AquaViewReadProvenance.ForCapability(
                capabilityId,
                string.Empty)
        };
    }
}

/// <summary>
/// Pairs a capability ID with a handler name. The gateway's own failure results leave the handler
/// empty.
/// </summary>
public sealed class AquaViewReadProvenance
{
    public string CapabilityId { get; init; } = string.Empty;

    public string Handler { get; init; } = string.Empty;

    public static AquaViewReadProvenance ForCapability(
        string capabilityId,
        string handler)
    {
        return new AquaViewReadProvenance
        {
            CapabilityId = capabilityId,
            Handler = handler
        };
    }
}

/// <summary>
/// Has one method per catalog family, and the gateway calls exactly one of them per Read, passing
/// the resolved request with its trimmed ID. Terrain preparation and Flood Viewer export live on
/// separate interfaces, which the gateway tests for at run time.
/// </summary>
public interface IAquaViewDataSource
{
    AquaViewReadResult ReadProjectSession(AquaViewReadRequest request);

    AquaViewReadResult ReadScenarioRun(AquaViewReadRequest request);

    AquaViewReadResult ReadStartupFrame(AquaViewReadRequest request);

    AquaViewReadResult ReadFrameTimestep(AquaViewReadRequest request);

    AquaViewReadResult ReadFloodArtifact(AquaViewReadRequest request);

    AquaViewReadResult ReadNetworkAssets(AquaViewReadRequest request);

    AquaViewReadResult ReadInspectionLayers(AquaViewReadRequest request);

    AquaViewReadResult ReadSewerSimulation(AquaViewReadRequest request);

    AquaViewReadResult ReadValveCriticality(AquaViewReadRequest request);

    AquaViewReadResult ReadWaterUdf(AquaViewReadRequest request);

    AquaViewReadResult ReadTerrain(AquaViewReadRequest request);

    AquaViewReadResult ReadViewerSettings(AquaViewReadRequest request);

    AquaViewReadResult ReadGraph(AquaViewReadRequest request);

    AquaViewReadResult ReadDiagnostics(AquaViewReadRequest request);

    AquaViewReadResult ReadHostReadiness(AquaViewReadRequest request);

    AquaViewReadResult ReadMapDisplay(AquaViewReadRequest request);
}
