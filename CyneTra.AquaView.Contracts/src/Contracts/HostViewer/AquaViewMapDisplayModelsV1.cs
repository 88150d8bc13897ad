/*
 * Positional records carrying map display data: statistics batches with diagnostics, tied to a
 * project, session generation and index range; labelled property fields with unit and value state;
 * and named sections grouping input fields.
 */
namespace CyneTra.AquaView.Contracts.HostViewer;

public sealed record AquaViewMapDisplayStatisticsBatchV1(
    string Contract,
    int Version,
    string ProjectId,
    string Domain,
    string? RequestId,
    long SessionGeneration,
    string? ScenarioId,
    string? RunId,
    string? RunRevision,
    string? GeometryVersion,
    int StartIndex,
    int EndIndex,
    IReadOnlyList<AquaViewMapDisplayStatisticsV1> Statistics,
    IReadOnlyList<AquaViewMapDisplayDiagnostic> Diagnostics);

public sealed record AquaViewMapDisplayPropertyField(
    string FieldId,
    string DisplayName,
    double? Value,
    AquaViewMapDisplayUnit Unit,
    string ValueState);

/// <summary>
/// Value is an untyped, nullable object, unlike the double in the property field, so inputs of any
/// kind fit.
/// </summary>
public sealed record AquaViewMapDisplayModelInputField(
    string Name,
    string DisplayName,
    object? Value,
    string Unit,
    string MissingState);

public sealed record AquaViewMapDisplayModelInputSection(
    string Name,
    IReadOnlyList<AquaViewMapDisplayModelInputField> Fields);
