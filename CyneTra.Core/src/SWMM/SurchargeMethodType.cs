namespace CyneTra.Core.SWMM;

/// <summary>
/// EXTRAN 0 and SLOT 1, the same numbers as SurchargeMethod's Extran and Slot.
/// </summary>
public enum SurchargeMethodType
{
    EXTRAN,
    SLOT
}
