namespace CyneTra.Core.SWMM;

/// <summary>
/// None is 0, so steady state is off by default.
/// </summary>
public enum SteadyStateType
{
    None,
    Peak_DWF_Pre_Routing,
    Peak_DWF_Post_Routing,
    Disabled = None,
    Full = Peak_DWF_Post_Routing,
    MaxHGL = Peak_DWF_Pre_Routing,
    MaxVelocity = Peak_DWF_Post_Routing,
    Peak = Peak_DWF_Pre_Routing,
    SWEEP = 8
}
