/*
 * Previews or runs a fire flow capacity curve action from one request type.
 */
using AquaTwinAPI.ApiSurface.Actions;

namespace AquaTwinAPI.Domain.Water;

public interface IFireFlowCapacityCurveActionRunner
{
    ActionResult Preview(FireFlowCapacityCurveActionRequest request);
    ActionResult Run(FireFlowCapacityCurveActionRequest request);
}
