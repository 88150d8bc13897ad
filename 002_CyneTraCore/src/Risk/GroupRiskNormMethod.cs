namespace CyneTra.Core.Risk;

/// <summary>
/// Count is 0, so it is the default normalization.
/// </summary>
public enum GroupRiskNormMethod
{
    Count,
    Length,
    IsolatedCustomers,
    LowPressureCustomers
}
