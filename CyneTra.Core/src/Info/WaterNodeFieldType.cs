namespace CyneTra.Core.Info;

/// <summary>
/// Default is 0. Each of the three groups lists Pipe, Pump and Valve in the same order. The
/// first five WATERAT_ names stand before the members they name so Mono prints the members' names.
/// </summary>
public enum WaterNodeFieldType
{
    Default,
    Connected_Pipe,
    Connected_Pump,
    Connected_Valve,
    WATERAT_IN = Upstream_Pipe,
    WATERAT_INSTARR = Upstream_Pump,
    WATERAT_INSTMAX = Upstream_Valve,
    WATERAT_NUMINCOM = Downstream_Pipe,
    WATERAT_CAPRIORITY = Downstream_Pump,
    Upstream_Pipe = 4,
    Upstream_Pump,
    Upstream_Valve,
    Downstream_Pipe,
    Downstream_Pump,
    Downstream_Valve,
    WATERAT_INSTVALVE = Downstream_Valve,
}
