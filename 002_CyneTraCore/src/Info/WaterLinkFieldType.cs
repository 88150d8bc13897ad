namespace CyneTra.Core.Info;

/// <summary>
/// Default is 0. Each of the three groups lists Junction, Tank and Reservoir in the same order.
/// </summary>
public enum WaterLinkFieldType
{
    Default,
    Connected_Junction,
    Connected_Tank,
    Connected_Reservoir,
    Upstream_Junction,
    Upstream_Tank,
    Upstream_Reservoir,
    Downstream_Junction,
    Downstream_Tank,
    Downstream_Reservoir,
    WATERAT_IN,
    WATERAT_INSTARR,
    WATERAT_INSTMAX,
    WATERAT_NUMINCOM,
    WATERAT_CAPRIORITY,
    WATERAT_INSTVALVE,
}
