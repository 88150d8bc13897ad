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
/// Preview builds the defect-drawing preview; Run takes that prepared preview together with the
/// authorization to start.
/// </summary>
public interface ISewerInspectionDrawDefectsActionRunner
{
    ActionResult Preview(ActionPreviewRequest request);

    ActionResult Run(
        ActionRunRequest request,
        SewerInspectionDrawDefectsActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart);
}
