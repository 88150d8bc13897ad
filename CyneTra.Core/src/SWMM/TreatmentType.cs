namespace CyneTra.Core.SWMM;

/// <summary>
/// REMOVAL is 0 and the default; CONCEN is 1.
/// </summary>
public enum TreatmentType
{
    REMOVAL,
    CONCEN
}
