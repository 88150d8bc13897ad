namespace CyneTra.Core.SWMM;

/// <summary>
/// IN is 0, so it is the default rain unit.
/// </summary>
public enum RainUnit
{
    IN,
    MM,
    INCHES = 2,
    Inches = INCHES
}
