/*
 * IN, INCHES and Inches all mean 0, the default; MM is 1.
 */
namespace CyneTra.Core.SWMM;

public enum RainUnit
{
    INCHES = IN,
    IN = 0,
    MM,
    Inches = INCHES
}
