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
    ByAsset = Count,
    ByIsolatedCustomers = IsolatedCustomers,
    ByLowPressureCustomers = LowPressureCustomers,
    IsolateCount = IsolatedCustomers,
    LowPressCount = LowPressureCustomers,
    MassStress = 10,
    MinMax = 11,
    NoNorm = Count,
    NoWeighting = Count,
    None = 14,
    Uncalculated = 15,
    VelocityStress = 16,
    ByLength = Length,
}
