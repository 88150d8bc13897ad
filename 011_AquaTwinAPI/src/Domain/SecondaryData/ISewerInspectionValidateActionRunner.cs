using System.Text.Json;
using CyveVel.Agent.Domain.Legacy.Features.Scenario;
using CyveVel.Agent.Domain.Services.Scenario;
using CyveVel.Agent.Tools.ErrorHandling.DigitalTwinErrorPayloads;
using CyneTra.Application.Domain.Services.RemoteModel;
using CyneTra.ModelModule.Domain.Remote;
using CyneTra.ModelModule.Domain.RemoteData;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;
using RALNELIA.AquaTwin.AssetAnalysis.McpInteractions;
using RALNELIA.AquaTwin.AssetAnalysis.SewerInspection;

namespace AquaTwinAPI.Domain.SecondaryData;

/// <summary>
/// Validation follows the same two steps: Preview, then Run with the prepared preview and the start
/// authorization.
/// </summary>
public interface ISewerInspectionValidateActionRunner
{
    ActionResult Preview(ActionPreviewRequest request);

    ActionResult Run(
        ActionRunRequest request,
        SewerInspectionValidateActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart);
}
