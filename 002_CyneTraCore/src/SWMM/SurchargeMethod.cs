namespace CyneTra.Core.SWMM;

/// <summary>
/// Extran is 0, so it is the default surcharge method.
/// </summary>
public enum SurchargeMethod
{
    Extran,
    Slot,
    Dynamic_Slot,
    FreeSurface = 3,
    InferredSlot = 4
}
