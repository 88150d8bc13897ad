/*
 * Previews or runs a contour map action; both calls take the same request type.
 */
using AquaTwinAPI.ApiSurface.Actions;

namespace AquaTwinAPI.Domain.Water;

public interface IContourMapActionRunner
{
    ActionResult Preview(ContourMapActionRequest request);
    ActionResult Run(ContourMapActionRequest request);
}
