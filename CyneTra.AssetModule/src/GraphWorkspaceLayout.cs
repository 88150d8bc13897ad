/*
 * Names the four ways graph workspaces can be arranged together.
 */
namespace CyneTra.AssetModule
{
    public enum GraphWorkspaceLayout
    {
        Tabs,
        SideBySide,
        Stacked,
        Grid
    }
}
