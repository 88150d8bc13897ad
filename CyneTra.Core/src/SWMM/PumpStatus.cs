/*
 * ON is 0, so an unset status reads ON; OFF is 1.
 */
namespace CyneTra.Core.SWMM;

public enum PumpStatus
{
    ON,
    OFF
}
