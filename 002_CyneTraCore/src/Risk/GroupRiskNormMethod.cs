namespace CyneTra.Core.Risk;

/// <summary>
/// Count is 0, so it is the default normalization.
/// </summary>
public enum GroupRiskNormMethod
{
    Count,
    Length,
    IsolatedCustomers,
    LowPressureCustomers,
    ByAsset = 4,
    ByIsolatedCustomers = 5,
    ByLength = 6,
    ByLowPressureCustomers = 7,
    IsolateCount = 8,
    LowPressCount = 9,
    MassStress = 10,
    MinMax = 11,
    NoNorm = 12,
    NoWeighting = 13,
    None = 14,
    Uncalculated = 15,
    VelocityStress = 16
}
