/*
 * Default is 0; the Connected, Upstream and Downstream groups each list Junction, Outfall, Divider
 * and Storage, at 1–4, 5–8 and 9–12.
 */
namespace CyneTra.Core.Info;

public enum SewerLinkFieldType
{
    Default,
    Connected_Junction,
    Connected_Outfall,
    Connected_Divider,
    Connected_Storage,
    Upstream_Junction,
    Upstream_Outfall,
    Upstream_Divider,
    Upstream_Storage,
    Downstream_Junction,
    Downstream_Outfall,
    Downstream_Divider,
    Downstream_Storage
}
