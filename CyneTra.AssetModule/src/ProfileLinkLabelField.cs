/*
 * Chooses which link field a profile labels; explicit values run from None at 0 to All at 9.
 */
namespace CyneTra.AssetModule
{
    public enum ProfileLinkLabelField
    {
        None = 0,
        ID = 1,
        DD = 2,
        QQ = 3,
        Flow = 4,
        Depth = 5,
        Diameter = 6,
        Length = 7,
        Roughness = 8,
        All = 9
    }
}
