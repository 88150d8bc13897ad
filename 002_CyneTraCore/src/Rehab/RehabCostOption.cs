namespace CyneTra.Core.Rehab;

/// <summary>
/// Each is 0, so the default is a flat cost per item.
/// </summary>
public enum RehabCostOption
{
    Each,
    PerSize,
    PerLength,
    CostEach = 3,
    CostPerArea = 4,
    CostPerLength = 5,
    CostPerSizeByLength = 6,
    Length = 7,
    Length_Diameter = 8,
    MAIN_ATTR_CONTENT = 9,
    MAIN_ATTR_SIZE = 10
}
