namespace CyneTra.Core.SWMM;

/// <summary>
/// Washoff kinds in order: NO 0, EXPON 1, RATING 2, EMC 3.
/// </summary>
public enum WashoffType
{
    NO,
    EXPON,
    RATING,
    EMC
}
