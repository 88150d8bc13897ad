/*
 * Selection modes, all with distinct values: the first eight count 0 to 7 in order, the rest are
 * set explicitly from 8 to 19.
 */
namespace CyneTra.Core.Info;

public enum LiveSelectType
{
    SingleSelect,
    MultipleSelect,
    TraceNode,
    PickLocation,
    PickPolygon,
    PickLine,
    UDFSelect,
    BackgroundFeatureSelect,
    Circle = 8,
    Extent = 9,
    Feature = 10,
    LST_LINE = 11,
    LST_POINT = 12,
    LST_SEGMENT = 13,
    Line = 14,
    None = 15,
    Point = 16,
    TargetLayer = 17,
    UDF = 18,
    Node = 19
}
