/*
 * Five levels from VeryLow 0 up to VeryHigh 4 in rising order.
 */
namespace CyneTra.Core.Risk;

public enum COFLevel
{
    VeryLow,
    Low,
    Medium,
    High,
    VeryHigh
}
