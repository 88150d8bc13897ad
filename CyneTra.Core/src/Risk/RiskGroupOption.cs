/*
 * Two values: the group-field names share 0, the PoundID names share 1.
 */
namespace CyneTra.Core.Risk;

public enum RiskGroupOption
{
    GroupField,
    PoundID = 1,
    PoundId = PoundID,
    ByGroupField = GroupField,
    ByValveLayerPoundID = PoundID
}
