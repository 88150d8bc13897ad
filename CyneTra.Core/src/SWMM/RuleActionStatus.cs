/*
 * Closed 0, Open 1; Settings (2) and Setting (3) are separate values.
 */
namespace CyneTra.Core.SWMM;

public enum RuleActionStatus
{
    Closed,
    Open,
    Settings,
    Setting = 3
}
