/*
 * Carries the property values and diagnostics for one map asset at one timestep of a given run and
 * geometry version. It is tagged with its request ID and session generation, and can also hold
 * model-input, run-summary and series data.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CyneTra.AquaView.Contracts.HostViewer;

/// <summary>
/// Optional members default to null or false when omitted. SeriesAvailable is nullable, so "not
/// set" stays distinct from true or false, and Series nests further results of this same type.
/// </summary>
public sealed record AquaViewMapDisplayPropertyResultV1(
    string Contract, int Version, string ProjectId, string Domain, string RequestId, long SessionGeneration,
    string AssetKey, string AssetId, int ObjectTypeId, string ScenarioId, string RunId, string RunRevision, string GeometryVersion,
    int TimestepIndex, DateTimeOffset TimestampUtc, IReadOnlyList<AquaViewMapDisplayPropertyField> Fields, IReadOnlyList<AquaViewMapDisplayDiagnostic> Diagnostics,
    IReadOnlyList<AquaViewMapDisplayModelInputSection>? ModelInputSections = null,
    string? ModelInputUnavailableReason = null,
    bool RunSummaryPinned = false,
    string? RunSummaryUnavailableReason = null,
    bool? SeriesAvailable = null,
    IReadOnlyList<AquaViewMapDisplayPropertyResultV1>? Series = null);
