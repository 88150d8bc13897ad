namespace CyneTra.Core.Rehab;

/// <summary>
/// Each is 0, so the default is a flat cost per item.
/// </summary>
public enum RehabCostOption
{
    Each,
    PerSize,
    PerLength,
    CostEach = Each,
    CostPerArea = PerSize,
    CostPerLength = PerLength,
    CostPerSizeByLength = PerSize,
    Length = PerLength,
    Length_Diameter = PerSize,
    MAIN_ATTR_CONTENT = 9,
    MAIN_ATTR_SIZE = 10
}
