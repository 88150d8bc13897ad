namespace CyneTra.Core.Info;

/// <summary>
/// Default is 0. Each of the three groups lists Junction, Tank and Reservoir in the same order. The
/// first five WATERAT_ names stand before the members they name so Mono prints the members' names.
/// </summary>
public enum WaterLinkFieldType
{
    Default,
    Connected_Junction,
    Connected_Tank,
    Connected_Reservoir,
    WATERAT_IN = Upstream_Junction,
    WATERAT_INSTARR = Upstream_Tank,
    WATERAT_INSTMAX = Upstream_Reservoir,
    WATERAT_NUMINCOM = Downstream_Junction,
    WATERAT_CAPRIORITY = Downstream_Tank,
    Upstream_Junction = 4,
    Upstream_Tank,
    Upstream_Reservoir,
    Downstream_Junction,
    Downstream_Tank,
    Downstream_Reservoir,
    WATERAT_INSTVALVE = Downstream_Reservoir,
}
