/*
 * Handles asset analysis run actions: it reports a capability's availability, and previews or runs
 * actions from separate request types.
 */
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.SecondaryData;

public interface IAssetAnalysisRunActionRunner
{
    CapabilityAvailability GetAvailability(string capabilityId);

    ActionResult Preview(ActionPreviewRequest request);

    ActionResult Run(ActionRunRequest request);
}
