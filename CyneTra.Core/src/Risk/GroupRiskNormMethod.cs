namespace CyneTra.Core.Risk;

/// <summary>
/// Count is 0, so it is the default normalization. ByAsset stands first so Mono prints Count.
/// </summary>
public enum GroupRiskNormMethod
{
    ByAsset = Count,
    Length,
    IsolatedCustomers,
    LowPressureCustomers,
    Count = 0,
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
