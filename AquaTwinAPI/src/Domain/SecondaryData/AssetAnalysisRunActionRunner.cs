/*
 * Declares a direct executor and a runner for asset analysis actions, which share the same Preview
 * and Run shapes. Run takes an AssetAnalysisDirectActionPreview and an execution-start
 * authorization. The runner also reports availability per capability id. An observer is told when
 * an action completes.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.SecondaryData;

public interface IAssetAnalysisDirectActionExecutor
{
    ActionResult Preview(ActionPreviewRequest request);

    ActionResult Run(
        ActionRunRequest request,
        AssetAnalysisDirectActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart);
}

public interface IAssetAnalysisActionObserver
{
    /// <summary>
    /// Receives the preview and an untyped details object, and returns a string.
    /// </summary>
    string OnActionCompleted(
        AssetAnalysisDirectActionPreview preview,
        object details);
}

public interface IAssetAnalysisRunActionRunner
{
    CapabilityAvailability GetAvailability(string capabilityId);

    ActionResult Preview(ActionPreviewRequest request);

    ActionResult Run(
        ActionRunRequest request,
        AssetAnalysisDirectActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart);
}
