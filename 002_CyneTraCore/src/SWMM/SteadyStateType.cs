namespace CyneTra.Core.SWMM;

/// <summary>
/// None is 0, so steady state is off by default.
/// </summary>
public enum SteadyStateType
{
    None,
    Peak_DWF_Pre_Routing,
    Peak_DWF_Post_Routing,
    Disabled = 3,
    Full = 4,
    MaxHGL = 5,
    MaxVelocity = 6,
    Peak = 7,
    SWEEP = 8
}
