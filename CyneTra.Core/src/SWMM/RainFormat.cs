/*
 * Intensity names share 0, the default; VOLUME is 1 and CUMULATIVE 2.
 */
namespace CyneTra.Core.SWMM;

public enum RainFormat
{
    Intensity = INTENSITY,
    INTENSITY = 0,
    VOLUME,
    CUMULATIVE
}
