/*
 * Fahrenheit is 0 and so the default; Celsius is 1.
 */
namespace CyneTra.Core.Info;

public enum TemperatureUnit
{
    Fahrenheit,
    Celsius
}
