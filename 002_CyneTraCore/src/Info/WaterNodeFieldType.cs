namespace CyneTra.Core.Info;

/// <summary>
/// Default is 0. Each of the three groups lists Pipe, Pump and Valve in the same order.
/// </summary>
public enum WaterNodeFieldType
{
    Default,
    Connected_Pipe,
    Connected_Pump,
    Connected_Valve,
    Upstream_Pipe,
    Upstream_Pump,
    Upstream_Valve,
    Downstream_Pipe,
    Downstream_Pump,
    Downstream_Valve,
    WATERAT_IN = Upstream_Pipe,
    WATERAT_INSTARR = Upstream_Pump,
    WATERAT_INSTMAX = Upstream_Valve,
    WATERAT_NUMINCOM = Downstream_Pipe,
    WATERAT_CAPRIORITY = Downstream_Pump,
    WATERAT_INSTVALVE = Downstream_Valve,
}
