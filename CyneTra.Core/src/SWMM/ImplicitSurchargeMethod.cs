/*
 * Surcharge methods 0 to 3, with Slot as the default.
 */
namespace CyneTra.Core.SWMM;

public enum ImplicitSurchargeMethod
{
    Slot,
    Dynamic_Slot,
    Iterative = 2,
    Trapezoidal = 3
}
