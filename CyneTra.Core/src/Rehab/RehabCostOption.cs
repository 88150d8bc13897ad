namespace CyneTra.Core.Rehab;

/// <summary>
/// Each is 0, so the default is a flat cost per item. PerSize and PerLength stand after their
/// other names so Mono prints them.
/// </summary>
public enum RehabCostOption
{
    Each,
    CostEach = Each,
    CostPerArea = PerSize,
    CostPerLength = PerLength,
    CostPerSizeByLength = PerSize,
    Length = PerLength,
    Length_Diameter = PerSize,
    PerSize = 1,
    PerLength,
    MAIN_ATTR_CONTENT = 9,
    MAIN_ATTR_SIZE = 10
}
