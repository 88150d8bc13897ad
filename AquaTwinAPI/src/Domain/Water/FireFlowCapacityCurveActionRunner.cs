/*
 * Declares a fire flow capacity curve runner that previews a request, then runs it with a prepared
 * preview and an execution-start authorization.
 */
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;

namespace AquaTwinAPI.Domain.Water;

public interface IFireFlowCapacityCurveActionRunner
{
    ActionResult Preview(FireFlowCapacityCurveActionRequest request);

    ActionResult Run(
        FireFlowCapacityCurveActionRequest request,
        FireFlowCapacityCurveActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart);
}

/// <summary>
/// The curve's intervals are set one of two ways: by a count of intervals or by a flow increment.
/// </summary>
public static class FireFlowCapacityCurveIntervalModes
{
    public const string NumberOfIntervals = "numberOfIntervals";
    public const string FlowIncrement = "flowIncrement";
}
