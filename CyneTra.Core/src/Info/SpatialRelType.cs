namespace CyneTra.Core.Info;

/// <summary>
/// Interect is 0 as the default relation, then WithinDistance, Within and Contains; the line
/// order keeps Interect, Within, Contains and WithinDistance printed under Mono.
/// </summary>
public enum SpatialRelType
{
    Buffer = WithinDistance,
    Within,
    Contains,
    Contain = Contains,
    Intersect = Interect,
    Interect = 0,
    WithinDistance
}
