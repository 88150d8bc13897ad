namespace CyneTra.Core.Info;

/// <summary>
/// Values follow position, from Junction at 0 to Inlet at 25. Ceiling is 26, which equals the count
/// of real types, so it can size arrays or bound loops. New types must go before Ceiling.
/// </summary>
public enum SewerAlternativeType
{
    Junction,
    Outfall,
    Divider,
    Storage,
    Pump,
    Orifice,
    Weir,
    Outlet,
    Conduit,
    Subcatchment,
    Raingage,
    LID,
    Aquifer,
    SnowPack,
    UH,
    Street,
    Inlet,
    Pollutant,
    Landuse,
    Timeseries,
    Curve,
    Pattern,
    Climate,
    Rule,
    Run,
    Inflow,
    Ceiling
}
