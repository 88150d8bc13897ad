/*
 * Declares a runner that previews a sewer inspection draw-defects action, then runs it with a
 * prepared preview and an execution-start authorization.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;

namespace AquaTwinAPI.Domain.SecondaryData;

public interface ISewerInspectionDrawDefectsActionRunner
{
    ActionResult Preview(ActionPreviewRequest request);

    ActionResult Run(
        ActionRunRequest request,
        SewerInspectionDrawDefectsActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart);
}
