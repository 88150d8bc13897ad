/*
 * Holds one immutable snapshot of a map display model for a scenario run: identifying and revision
 * strings, coordinate reference and units, timestamps with labels, assets and warnings.
 */
using CyneTra.AquaView.Contracts.HostViewer;

namespace AquaTwinAPI.Domain.AquaView;

/// <summary>
/// Record equality compares each list with its own Equals, so arrays or List&lt;T&gt; match only as
/// the same instance. The three trailing parameters default to null and may be omitted.
/// </summary>
internal sealed record AquaViewMapDisplayModelSnapshot(
    string ProjectId,
    string Domain,
    string ScenarioId,
    string? ScenarioName,
    string RunId,
    string RunRevision,
    string GeometryVersion,
    string? SourceFingerprint,
    DateTimeOffset CheckedAtUtc,
    AquaViewMapDisplayCoordinateReference CoordinateReference,
    string ContractLengthUnit,
    string ContractElevationUnit,
    IReadOnlyList<DateTimeOffset> Timestamps,
    IReadOnlyList<string> TimestampLabels,
    IReadOnlyList<AquaViewMapDisplayModelAsset> Assets,
    IReadOnlyList<string> Warnings,
    int? LoadedOutputTimestepIndex = null,
    string? SewerLinkOffsetsMode = null,
    string? SewerSourceUnitSystem = null);
