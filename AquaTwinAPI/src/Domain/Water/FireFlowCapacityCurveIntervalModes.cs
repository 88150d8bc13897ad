/*
 * Two ways to set curve intervals: a count of intervals or a flow increment.
 */
namespace AquaTwinAPI.Domain.Water;

public static class FireFlowCapacityCurveIntervalModes
{
    public const string NumberOfIntervals = "numberOfIntervals";
    public const string FlowIncrement = "flowIncrement";
}
