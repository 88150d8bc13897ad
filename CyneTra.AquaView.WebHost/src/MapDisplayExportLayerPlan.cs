namespace CyneTra.AquaView.WebHost;

/// <summary>
/// One exported result layer. Method is the classification ("natural-breaks" or "unique-values")
/// for colour layers and null otherwise; ClassCount is 1 unless the method has classes.
/// </summary>
public sealed record MapDisplayExportLayer(
    int ObjectTypeId,
    string FieldId,
    string? Method,
    int ClassCount);

/// <summary>
/// Built by MapDisplayExportLayerPlanner: the dynamic layers drawn per frame (labels and flow
/// direction), the colour layers that need class statistics, and every ready dynamic field of the
/// exported object types, which the property frames carry.
/// </summary>
public sealed record MapDisplayExportLayerPlan(
    IReadOnlyList<MapDisplayExportLayer> FrameLayers,
    IReadOnlyList<MapDisplayExportLayer> ClassifiedLayers,
    IReadOnlyList<MapDisplayExportLayer> PropertyLayers);
