namespace CyneTra.Core.Info;

/// <summary>
/// Values follow declaration order, with SingleSelect at 0 as the default selection type.
/// </summary>
public enum LiveSelectType
{
    SingleSelect,
    MultipleSelect,
    TraceNode,
    PickLocation,
    PickPolygon,
    PickLine,
    UDFSelect,
    BackgroundFeatureSelect
}
