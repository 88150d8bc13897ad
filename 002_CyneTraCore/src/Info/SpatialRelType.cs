namespace CyneTra.Core.Info;

/// <summary>
/// Values follow declaration order, with Interect at 0 as the default relation.
/// </summary>
public enum SpatialRelType
{
    Interect,
    WithinDistance,
    Within,
    Contains,
    Buffer = WithinDistance,
    Contain = Contains,
    Intersect = Interect
}
