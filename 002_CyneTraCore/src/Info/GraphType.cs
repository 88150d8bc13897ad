namespace CyneTra.Core.Info;

/// <summary>
/// Values follow declaration order, from Single at 0 to Scatter at 9. Adding a new kind at the end
/// keeps existing numbers stable.
/// </summary>
public enum GraphType
{
    Single,
    Multiple,
    Profile,
    Surge,
    SurgeProfile,
    SurgeMultiple,
    TwoD,
    TwoDProfile,
    PumpOperations,
    Scatter
}
