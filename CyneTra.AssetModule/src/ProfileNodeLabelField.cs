/*
 * Chooses which node field a profile labels, from None at 0 to All at 5.
 */
namespace CyneTra.AssetModule
{
    public enum ProfileNodeLabelField
    {
        None = 0,
        ID = 1,
        Head = 2,
        Depth = 3,
        MaxDepthTime = 4,
        All = 5
    }
}
