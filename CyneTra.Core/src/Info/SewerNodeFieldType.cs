/*
 * Default is 0; Connected takes 1 to 6, the only group with Subcatchment, then Upstream takes 7 to
 * 11 and Downstream 12 to 16.
 */
namespace CyneTra.Core.Info;

public enum SewerNodeFieldType
{
    Default,
    Connected_Conduit,
    Connected_Pump,
    Connected_Orifice,
    Connected_Weir,
    Connected_Outlet,
    Connected_Subcatchment,
    Upstream_Conduit,
    Upstream_Pump,
    Upstream_Orifice,
    Upstream_Weir,
    Upstream_Outlet,
    Downstream_Conduit,
    Downstream_Pump,
    Downstream_Orifice,
    Downstream_Weir,
    Downstream_Outlet
}
