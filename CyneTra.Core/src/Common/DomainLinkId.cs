namespace CyneTra.Core
{
    /// <summary>
    /// The asset id types of the network's link classes, as GISTools compares them with an
    /// asset's IDType when its geometry and end nodes are updated.
    /// </summary>
    public enum DomainLinkId
    {
        LINK_CONDUIT = CyneTra.Core.Info.AssetIDType.Conduit,
    }
}
