using System.Text.Json;
using CyveVel.Agent.Domain.Legacy.Features.Scenario;
using CyveVel.Agent.Domain.Services.Scenario;
using CyveVel.Agent.Tools.ErrorHandling.DigitalTwinErrorPayloads;
using CyneTra.Application.Domain.Services.RemoteModel;
using CyneTra.ModelModule.Domain.Defaults.Disease;
using CyneTra.ModelModule.Domain.Remote;
using CyneTra.ModelModule.Domain.RemoteData;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;
using RALNELIA.AquaTwin.AssetAnalysis.McpInteractions;
using RALNELIA.AquaTwin.AssetAnalysis.SewerInspection;

namespace AquaTwinAPI.Domain.SecondaryData;

/// <summary>
/// Score and rehab run as one action: Preview prepares it, and Run takes back the prepared preview
/// with the start authorization.
/// </summary>
public interface ISewerInspectionScoreAndRehabActionRunner
{
    ActionResult Preview(ActionPreviewRequest request);

    ActionResult Run(
        ActionRunRequest request,
        SewerInspectionScoreAndRehabActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart);
}
