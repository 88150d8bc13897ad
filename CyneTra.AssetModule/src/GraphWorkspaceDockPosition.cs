/*
 * Lists the four edges at which a graph workspace can be docked.
 */
namespace CyneTra.AssetModule
{
    public enum GraphWorkspaceDockPosition
    {
        Left,
        Right,
        Top,
        Bottom
    }
}
