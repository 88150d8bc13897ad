namespace CyneTra.AquaView.Contracts.HostViewer;

/// <summary>
/// Statistics response for a display range.
/// </summary>
public sealed record AquaViewMapDisplayStatisticsV1(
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
    int ClassCount,
    AquaViewMapDisplayUnit Unit,
    long ValidCount,
    long MissingCount,
    double? Minimum,
    double? Maximum,
    IReadOnlyList<AquaViewMapDisplayClassBreak> Classes,
    IReadOnlyList<AquaViewMapDisplayUniqueValue> UniqueValues,
    bool UniqueValuesOverflow,
    IReadOnlyList<AquaViewMapDisplayDiagnostic> Diagnostics);
