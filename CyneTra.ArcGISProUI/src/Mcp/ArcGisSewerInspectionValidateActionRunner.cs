/*
 * Runs CCTV validation for a sewer project's pipe inspection in two phases. Preview resolves the
 * target from the request arguments, checks that a sewer asset project with inspection rows is
 * loaded, and packs the inspection dataset as serialized JSON with a digest into a preview that
 * asks for host approval. Run deserializes that prepared dataset and resolves the target again
 * from the current arguments so the execution-start authorization can accept or refuse it. It then
 * validates the prepared inspections and saves them when asked. GetAvailability applies the same
 * project checks plus an active map, and reports problems as unavailability rather than as
 * exceptions.
 */
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.Domain.SecondaryData;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule.ServiceInspection;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// CCTV validation of a pipe inspection, as the inspection window's validation does: each
/// inspection is matched to its pipe, warnings go to the verification messages, and the
/// inspection records are saved. The run validates the dataset the preview prepared.
/// </summary>
internal sealed class ArcGisSewerInspectionValidateActionRunner : ISewerInspectionValidateActionRunner
{
    /// <summary>
    /// Shared with the handler so results from both report under the same capability ID.
    /// </summary>
    private const string CapabilityId = SewerInspectionValidateActionHandler.CapabilityId;

    /// <summary>
    /// Availability uses the same sewer project check as ResolveTarget, then requires analysis
    /// files and an active map. Any exception becomes an unavailable result instead of propagating.
    /// InvalidOperationException messages are passed through unchanged because they already carry
    /// the reason for the user.
    /// </summary>
    public static CapabilityAvailability GetAvailability()
    {
        try
        {
            AssetService assetService = EnsureSewerProjectReady();
            string[] analysisFiles = assetService.GetAssetAnalysisFiles(8, AssetNameType.ByGeodb);
            // A null or empty file list counts as no pipe inspection data.
            if (analysisFiles == null || !analysisFiles.Any())
                return CapabilityAvailability.Unavailable("Pipe inspection data is not available.");
            if (MapView.Active?.Map == null)
                return CapabilityAvailability.Unavailable("An active ArcGIS map is required to validate inspections.");
            return CapabilityAvailability.Available();
        }
        catch (InvalidOperationException ex)
        {
            return CapabilityAvailability.Unavailable(ex.Message);
        }
        catch (Exception ex)
        {
            return CapabilityAvailability.Unavailable($"CCTV validation readiness could not be evaluated. {ex.Message}");
        }
    }

    /// <summary>
    /// The fully resolved preview object is the payload. Only InvalidOperationException is turned
    /// into NotReady, and an ArgumentValidationError stored in the exception's Data under its type
    /// key is forwarded as structured validation detail. Other exceptions leave Preview.
    /// </summary>
    public ActionResult Preview(ActionPreviewRequest request)
    {
        try
        {
            return ActionResult.Success(CapabilityId, nameof(ArcGisSewerInspectionValidateActionRunner),
                ResolveTarget(request.Arguments), "CCTV validation target resolved.");
        }
        catch (InvalidOperationException ex)
        {
            return ActionResult.NotReady(CapabilityId, ex.Message,
                payload: null, validation: ex.Data[typeof(ArgumentValidationError)] as ArgumentValidationError);
        }
    }

    public ActionResult Run(
        ActionRunRequest request,
        SewerInspectionValidateActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart)
    {
        try
        {
            // The dataset comes from the approved preview, not from the project as it is now, so
            // the rows validated are exactly the ones serialized at preview time.
            PipeInspectionInfo preparedInfo = SewerInspectionExecutionPreparation
                .Deserialize<PipeInspectionInfo>(preparedPreview.PreparedDatasetJson);
            // The current target is resolved only to be checked against the approved one; the run
            // validates the approved dataset.
            IExecutionAuthorizationTarget currentPreview = ResolveTarget(request.Arguments);
            // When TryStart refuses, a stale result carrying its error is returned and nothing is
            // validated or saved. If ResolveTarget throws here, for example because the project is
            // no longer a sewer project, the outer catch reports NotReady.
            if (!executionStart.TryStart(currentPreview.GetAuthorizationTarget()!, out string error))
                return SewerInspectionExecutionPreparation.Stale(CapabilityId, error);

            // The asynchronous validation is blocked on synchronously. The preview's
            // PublishVerificationMessages flag is passed along to control publishing of warnings.
            PipeInspectionValidationSummary summary = new PipeInspectionValidationService()
                .ValidateAsync(preparedInfo.Inspections, preparedPreview.PublishVerificationMessages)
                .GetAwaiter()
                .GetResult();
            // Short-circuit: when saving is not requested, SavePipeInspectionInfoToDB is never
            // called and saved stays false. The check below tells that case apart from a failed
            // save.
            bool saved = preparedPreview.SaveInspectionRecords
                && AssetService.GetInstance().SavePipeInspectionInfoToDB(preparedInfo);
            if (preparedPreview.SaveInspectionRecords && !saved)
                return ActionResult.NotReady(CapabilityId, "The validated inspection records could not be saved.");

            // The payload reports counts from the summary rather than the warnings themselves.
            // savedInspectionRecords is true only when saving was requested and succeeded.
            return ActionResult.Success(CapabilityId, nameof(ArcGisSewerInspectionValidateActionRunner), new
            {
                assetKind = "pipe",
                inspectionName = preparedInfo.Name,
                summary.InspectionCount,
                summary.AssignedPipeIdCount,
                warningCount = summary.Warnings.Count,
                summary.AssetIndexAvailable,
                savedInspectionRecords = saved
            }, "CCTV validation completed.");
        }
        catch (Exception ex)
        {
            // Unlike Preview, every exception is caught here, so a failure during validation or
            // saving is reported as NotReady with the exception message appended.
            return ActionResult.NotReady(CapabilityId, $"CCTV validation action failed. {ex.Message}",
                payload: null, validation: ex.Data[typeof(ArgumentValidationError)] as ArgumentValidationError);
        }
    }

    /// <summary>
    /// Builds the preview that both phases depend on. The project checks come first, then the
    /// argument envelope and the asset kind, then the inspection lookup. The explicit failures here
    /// throw InvalidOperationException with a message for the user, and callers turn these into
    /// results.
    /// </summary>
    private static SewerInspectionValidateActionPreview ResolveTarget(JsonElement arguments)
    {
        AssetService assetService = EnsureSewerProjectReady();
        AssetRegInfo regInfo = assetService.AssetRegInfo;
        SewerInspectionActionArguments.ValidateEnvelope(arguments, false);
        if (SewerInspectionActionArguments.IsManhole(arguments))
            throw new InvalidOperationException("CCTV validation supports pipe inspections only.");

        string? inspectionName = SewerInspectionActionArguments.GetInspectionName(arguments);
        // A blank or missing inspection name loads the inspection returned by the parameterless
        // GetPipeInspectionInfo(); any other name loads that named inspection.
        PipeInspectionInfo? info = string.IsNullOrWhiteSpace(inspectionName)
            ? assetService.GetPipeInspectionInfo()
            : assetService.GetPipeInspectionInfo(inspectionName);
        if (info == null)
            throw new InvalidOperationException("Pipe inspection data is not available.");
        // Null or zero inspection rows are rejected, so a run never receives an empty set to
        // validate.
        if (info.Inspections == null || info.Inspections.Count < 1)
            throw new InvalidOperationException("The pipe inspection has no inspection rows to validate.");

        // DatasetDigest and PreparedDatasetJson are both computed from the same info instance.
        // ActiveScenario falls back to Base when the registry's scenario is null, empty or
        // whitespace.
        return new SewerInspectionValidateActionPreview
        {
            InspectionName = info.Name,
            InspectionCount = info.Inspections.Count,
            ProjectName = GetProjectName(),
            ActiveScenario = string.IsNullOrWhiteSpace(regInfo.ActiveScenario) ? "Base" : regInfo.ActiveScenario,
            DatasetDigest = SewerInspectionExecutionPreparation.HashDataset(info),
            RequiresHostApproval = true,
            PreparedDatasetJson = SewerInspectionExecutionPreparation.Serialize(info)
        };
    }

    /// <summary>
    /// Throws when there is no asset service or no registry info, and when the project is a water
    /// project. Every other project passes as sewer.
    /// </summary>
    private static AssetService EnsureSewerProjectReady()
    {
        AssetService? assetService = AssetService.GetInstance();
        if (assetService?.AssetRegInfo == null)
            throw new InvalidOperationException("Asset project data is not available.");
        if (assetService.AssetRegInfo.IsWater())
            throw new InvalidOperationException("CCTV validation requires an active sewer project.");
        return assetService;
    }

    private static string GetProjectName()
    {
        string? projectKey = ProjectService.GetInstance()?.GetProjectKey();
        // Only the file name of the project key, without its extension, is shown; a key such as
        // folder/Plant.ext gives Plant. A missing or blank key yields an empty string.
        return string.IsNullOrWhiteSpace(projectKey) ? string.Empty : System.IO.Path.GetFileNameWithoutExtension(projectKey);
    }
}
