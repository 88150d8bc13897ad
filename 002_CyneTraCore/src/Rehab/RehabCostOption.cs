namespace CyneTra.Core.Rehab;

/// <summary>
/// Each is 0, so the default is a flat cost per item.
/// </summary>
public enum RehabCostOption
{
    Each,
    PerSize,
    PerLength
}
