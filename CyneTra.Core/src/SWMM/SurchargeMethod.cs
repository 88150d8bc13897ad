/*
 * Extran 0, Slot and InferredSlot 1, Dynamic_Slot 2, FreeSurface 3.
 */
namespace CyneTra.Core.SWMM;

public enum SurchargeMethod
{
    Extran,
    InferredSlot = Slot,
    Slot = 1,
    Dynamic_Slot,
    FreeSurface = 3
}
