namespace CyneTra.Core.Rehab;

/// <summary>
/// Where the LCCA takes each asset's risk from: ML/AI failure prediction (0) or the likelihood of
/// failure of the risk analysis (1).
/// </summary>
public enum LCCARiskDataSourceType
{
    ML = 0,
    LOF = 1
}
