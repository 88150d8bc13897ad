namespace CyneTra.Core.SWMM;

/// <summary>
/// MONTHLY is 0 and the default; FILE is 1.
/// </summary>
public enum WindType
{
    MONTHLY,
    FILE
}
