/*
 * Holds one timestep's layer values and diagnostics, tagged with the project, session, run and
 * geometry identifiers of the request. The two optional properties are settable only at
 * initialization.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CyneTra.AquaView.Contracts.HostViewer;

/// <summary>
/// One selected-timestep value frame for the map display.
/// </summary>
public sealed record AquaViewMapDisplayFrameV1(
    string Contract,
    int Version,
    string ProjectId,
    string Domain,
    string RequestId,
    long SessionGeneration,
    string ScenarioId,
    string RunId,
    string RunRevision,
    string GeometryVersion,
    int TimestepIndex,
    DateTimeOffset TimestampUtc,
    IReadOnlyList<AquaViewMapDisplayLayerValues> LayerValues,
    IReadOnlyList<AquaViewMapDisplayDiagnostic> Diagnostics)
{
    /// <summary>
    /// When null, System.Text.Json leaves this property out of the written JSON instead of writing
    /// null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyDictionary<string, double>? Performance { get; init; }

    /// <summary>
    /// Follows the same null-omission rule as Performance.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? FrameEncoding { get; init; }
}
