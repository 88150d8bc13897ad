/*
 * Ten demand slots; Demand1 is 0, so each number is one less.
 */
namespace CyneTra.Core.Info;

public enum DemandField
{
    Demand1,
    Demand2,
    Demand3,
    Demand4,
    Demand5,
    Demand6,
    Demand7,
    Demand8,
    Demand9,
    Demand10,
}
