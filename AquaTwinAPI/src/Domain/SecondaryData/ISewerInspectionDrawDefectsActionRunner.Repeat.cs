/*
 * Previews or runs the sewer inspection draw-defects action through generic action requests.
 */
using AquaTwinAPI.ApiSurface.Actions;

namespace AquaTwinAPI.Domain.SecondaryData;

public interface ISewerInspectionDrawDefectsActionRunner
{
    ActionResult Preview(ActionPreviewRequest request);

    ActionResult Run(ActionRunRequest request);
}
