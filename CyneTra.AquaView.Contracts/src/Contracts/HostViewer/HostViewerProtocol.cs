/*
 * Immutable positional records that carry map display statistics requests, either for one layer or
 * for a batch of layers sharing one context.
 */
using System.Collections.Generic;

namespace CyneTra.AquaView.Contracts.HostViewer;

/// <summary>
/// Pairs the shared request context with one layer's object type, field, method and class count.
/// </summary>
public sealed record AquaViewMapDisplayStatisticsRequestV1(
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
    int StartIndex,
    int EndIndex,
    int ObjectTypeId,
    string FieldId,
    string Method,
    int ClassCount);

/// <summary>
/// Holds only the per-layer fields, so a batch states its context once.
/// </summary>
public sealed record AquaViewMapDisplayStatisticsLayerRequestV1(
    int ObjectTypeId,
    string FieldId,
    string Method,
    int ClassCount);

/// <summary>
/// Record equality compares Layers by reference, not by its contents.
/// </summary>
public sealed record AquaViewMapDisplayStatisticsBatchRequestV1(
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
    int StartIndex,
    int EndIndex,
    IReadOnlyList<AquaViewMapDisplayStatisticsLayerRequestV1> Layers);
