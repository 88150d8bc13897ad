namespace CyneTra.Core.SWMM;

/// <summary>
/// NO is 0 and the default; TSERIES is 1 and FILE 2.
/// </summary>
public enum TempType
{
    NO,
    TSERIES,
    FILE
}
