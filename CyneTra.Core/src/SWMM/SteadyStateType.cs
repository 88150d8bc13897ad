namespace CyneTra.Core.SWMM;

/// <summary>
/// None is 0, so steady state is off by default; Peak_DWF_Pre_Routing is 1 and Peak_DWF_Post_Routing
/// 2. The line order keeps None and those two names printed under Mono.
/// </summary>
public enum SteadyStateType
{
    Full = Peak_DWF_Post_Routing,
    MaxHGL = Peak_DWF_Pre_Routing,
    Peak_DWF_Post_Routing,
    MaxVelocity = Peak_DWF_Post_Routing,
    Peak = Peak_DWF_Pre_Routing,
    Disabled = None,
    None = 0,
    Peak_DWF_Pre_Routing,
    SWEEP = 8
}
