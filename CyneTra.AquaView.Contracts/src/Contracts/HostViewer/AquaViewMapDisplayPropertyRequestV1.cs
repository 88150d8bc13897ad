/*
 * Immutable request data for one asset's properties at a given run and timestep.
 */
namespace CyneTra.AquaView.Contracts.HostViewer;

/// <summary>
/// The two trailing parameters default to null, so callers may leave them out.
/// </summary>
public sealed record AquaViewMapDisplayPropertyRequestV1(string Contract, int Version, string ProjectId, string Domain, string RequestId, long SessionGeneration, string AssetKey, string ScenarioId, string RunId, string RunRevision, string GeometryVersion, int TimestepIndex, DateTimeOffset TimestampUtc, bool? IncludeModelInputs = null, IReadOnlyList<int>? SeriesTimestepIndices = null);
