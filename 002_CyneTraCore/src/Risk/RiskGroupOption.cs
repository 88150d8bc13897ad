namespace CyneTra.Core.Risk;

/// <summary>
/// GroupField is 0, so it is the default grouping option.
/// </summary>
public enum RiskGroupOption
{
    GroupField,
    PoundId = PoundID,
    PoundID = 1,
    ByGroupField = 2,
    ByValveLayerPoundID = 3
}
