/*
 * Previews or runs sewer inspection validation through generic action requests.
 */
using AquaTwinAPI.ApiSurface.Actions;

namespace AquaTwinAPI.Domain.SecondaryData;

public interface ISewerInspectionValidateActionRunner
{
    ActionResult Preview(ActionPreviewRequest request);

    ActionResult Run(ActionRunRequest request);
}
