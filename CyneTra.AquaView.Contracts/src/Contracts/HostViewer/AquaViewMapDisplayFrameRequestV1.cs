/*
 * Immutable request data for one map frame, naming the run, geometry and timestep it targets, plus
 * the layer requests.
 */
namespace CyneTra.AquaView.Contracts.HostViewer;

/// <summary>
/// FrameEncoding and AssetOrderReferences sit outside the positional constructor, so they stay null
/// unless set in an object initializer.
/// </summary>
public sealed record AquaViewMapDisplayFrameRequestV1(string Contract, int Version, string ProjectId, string Domain, string RequestId, long SessionGeneration, string ScenarioId, string RunId, string RunRevision, string GeometryVersion, int TimestepIndex, DateTimeOffset ExpectedTimestampUtc, IReadOnlyList<AquaViewMapDisplayLayerRequest> Layers) { public string FrameEncoding { get; init; } public IReadOnlyDictionary<int, string> AssetOrderReferences { get; init; } }
