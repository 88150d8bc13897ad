/*
 * Previews or runs a map display action; both take the same request type.
 */
using AquaTwinAPI.ApiSurface.Actions;

namespace AquaTwinAPI.Domain.MapDisplay;

public interface IDigitalTwinMapDisplayActionRunner
{
    ActionResult Preview(DigitalTwinMapDisplayActionRequest request);
    ActionResult Run(DigitalTwinMapDisplayActionRequest request);
}
