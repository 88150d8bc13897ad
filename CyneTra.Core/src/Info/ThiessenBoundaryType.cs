/*
 * Boundary kinds 0 to 4; User (1) and UserDefined (4) differ.
 */
namespace CyneTra.Core.Info;

public enum ThiessenBoundaryType
{
    Convex,
    User,
    Background,
    PolygonLayer = 3,
    UserDefined = 4
}
