/*
 * Runs Score and Rehab on a sewer project's pipe or manhole inspections. Preview resolves the
 * requested or default inspection dataset, hashes it and serializes it into the preview. Run
 * deserializes that prepared copy and resolves the live dataset again only so the execution
 * authorization can compare the two. On approval it scores the prepared copy and saves the
 * inspection records. Pipe runs validate the inspections and compute pipe lengths before scoring,
 * while manhole runs score directly. Run turns any exception into NotReady; Preview does so only
 * for InvalidOperationException.
 */
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.Domain.SecondaryData;
using CyneTra.Application;
using CyneTra.AssetModule.ServiceInspection;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Score and Rehab of a pipe or manhole inspection, as the inspection windows' Score button does:
/// pipe inspections are first linked to their pipes and measured, then scored, the draft
/// rehabilitation is written, and the inspection records are saved. The run works on the dataset
/// the preview prepared.
/// </summary>
internal sealed class ArcGisSewerInspectionScoreAndRehabActionRunner : ISewerInspectionScoreAndRehabActionRunner
{
    private const string CapabilityId = SewerInspectionScoreAndRehabActionHandler.CapabilityId;

    public static CapabilityAvailability GetAvailability()
    {
        try
        {
            // The project check comes first. Its InvalidOperationException message becomes the
            // unavailability reason.
            AssetService assetService = EnsureSewerProjectReady();
            string[] pipeFiles = assetService.GetAssetAnalysisFiles(8, AssetNameType.ByGeodb);
            string[] manholeFiles = assetService.GetAssetAnalysisFiles(0, AssetNameType.ByGeodb);
            // Available when either lookup returns at least one file; a null array counts as none.
            return (pipeFiles?.Any() ?? false) || (manholeFiles?.Any() ?? false)
                ? CapabilityAvailability.Available()
                : CapabilityAvailability.Unavailable("Inspection data is not available.");
        }
        catch (InvalidOperationException ex)
        {
            return CapabilityAvailability.Unavailable(ex.Message);
        }
        catch (Exception ex)
        {
            return CapabilityAvailability.Unavailable($"Score and Rehab readiness could not be evaluated. {ex.Message}");
        }
    }

    public ActionResult Preview(ActionPreviewRequest request)
    {
        try
        {
            // The resolved preview is itself the success payload that Run later receives as
            // preparedPreview.
            return ActionResult.Success(CapabilityId, nameof(ArcGisSewerInspectionScoreAndRehabActionRunner),
                ResolveTarget(request.Arguments), "Score and Rehab target resolved.");
        }
        catch (InvalidOperationException ex)
        {
            // A validation error travels in the exception's Data under the ArgumentValidationError
            // type key and is attached when present.
            return ActionResult.NotReady(CapabilityId, ex.Message,
                payload: null, validation: ex.Data[typeof(ArgumentValidationError)] as ArgumentValidationError);
        }
    }

    public ActionResult Run(
        ActionRunRequest request,
        SewerInspectionScoreAndRehabActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart)
    {
        try
        {
            // The kind comes from the prepared preview, not the current arguments. Any value other
            // than manhole is treated as pipe.
            bool manhole = preparedPreview.AssetKind == "manhole";
            PipeInspectionInfo? pipeInfo = manhole ? null
                : SewerInspectionExecutionPreparation.Deserialize<PipeInspectionInfo>(preparedPreview.PreparedDatasetJson);
            ManholeInspectionInfo? manholeInfo = manhole
                ? SewerInspectionExecutionPreparation.Deserialize<ManholeInspectionInfo>(preparedPreview.PreparedDatasetJson)
                : null;
            // The live dataset is resolved only for authorization. Scoring and saving use the
            // deserialized prepared dataset.
            IExecutionAuthorizationTarget currentPreview = ResolveTarget(request.Arguments);
            // A changed dataset or context fails TryStart and returns a stale result before
            // anything is scored or saved.
            if (!executionStart.TryStart(currentPreview.GetAuthorizationTarget()!, out string error))
                return SewerInspectionExecutionPreparation.Stale(CapabilityId, error);

            var workflow = new SewerInspectionWorkflow();
            InspectionScoreSummary summary;
            bool saved;
            if (manhole)
            {
                summary = workflow.RunManhole(manholeInfo!);
                saved = AssetService.GetInstance().SaveManholeInspectionInfoToDB(manholeInfo!);
            }
            else
            {
                // Both asynchronous calls are blocked on. Validation runs on the inspections
                // first, and the length dictionary built next is an input to RunPipe.
                new PipeInspectionValidationService().ValidateAsync(pipeInfo!.Inspections, true).GetAwaiter().GetResult();
                var pipeLengths = CyneTra.AssetModule.frmPipeInspection
                    .CreateInspectionPipeLengthDictionaryAsync(pipeInfo.Inspections).GetAwaiter().GetResult();
                summary = workflow.RunPipe(pipeInfo, pipeLengths);
                saved = AssetService.GetInstance().SavePipeInspectionInfoToDB(pipeInfo);
            }
            // Scoring has already run by the time the save is checked. A failed save returns
            // NotReady without the summary.
            if (!saved)
                return ActionResult.NotReady(CapabilityId, "The scored inspection records could not be saved.");

            return ActionResult.Success(CapabilityId, nameof(ArcGisSewerInspectionScoreAndRehabActionRunner), new
            {
                assetKind = preparedPreview.AssetKind,
                inspectionName = preparedPreview.InspectionName,
                summary.InspectionCount,
                summary.ScoredInspectionCount,
                warningCount = summary.Warnings.Count,
                summary.DraftRehabCount,
                summary.DraftRehabFile,
                savedInspectionRecords = saved
            }, "Score and Rehab completed.");
        }
        catch (Exception ex)
        {
            // Any exception, including from deserialization, validation or scoring, becomes
            // NotReady. An ArgumentValidationError stored in the exception's Data is passed on.
            return ActionResult.NotReady(CapabilityId, $"Score and Rehab action failed. {ex.Message}",
                payload: null, validation: ex.Data[typeof(ArgumentValidationError)] as ArgumentValidationError);
        }
    }

    private static SewerInspectionScoreAndRehabActionPreview ResolveTarget(JsonElement arguments)
    {
        AssetService assetService = EnsureSewerProjectReady();
        AssetRegInfo regInfo = assetService.AssetRegInfo;
        // The argument envelope is validated before the kind and inspection name are read.
        SewerInspectionActionArguments.ValidateEnvelope(arguments, false);
        bool manhole = SewerInspectionActionArguments.IsManhole(arguments);
        string? inspectionName = SewerInspectionActionArguments.GetInspectionName(arguments);
        object dataset;
        string name;
        int count;
        if (manhole)
        {
            // A blank or missing name selects the service's default dataset; otherwise the named
            // one is loaded.
            ManholeInspectionInfo? info = string.IsNullOrWhiteSpace(inspectionName)
                ? assetService.GetManholeInspectionInfo()
                : assetService.GetManholeInspectionInfo(inspectionName);
            // A missing dataset, or one with no inspections, throws InvalidOperationException,
            // which the callers report as NotReady.
            if (info == null || info.Inspections == null || info.Inspections.Count < 1)
                throw new InvalidOperationException("Manhole inspection data is not available.");
            (dataset, name, count) = (info, info.Name, info.Inspections.Count);
        }
        else
        {
            PipeInspectionInfo? info = string.IsNullOrWhiteSpace(inspectionName)
                ? assetService.GetPipeInspectionInfo()
                : assetService.GetPipeInspectionInfo(inspectionName);
            if (info == null || info.Inspections == null || info.Inspections.Count < 1)
                throw new InvalidOperationException("Pipe inspection data is not available.");
            (dataset, name, count) = (info, info.Name, info.Inspections.Count);
        }

        // DatasetDigest and PreparedDatasetJson come from the same loaded object, so the approved
        // digest describes exactly the dataset Run will score. RequiresHostApproval is always
        // true.
        return new SewerInspectionScoreAndRehabActionPreview
        {
            AssetKind = manhole ? "manhole" : "pipe",
            InspectionName = name,
            InspectionCount = count,
            ProjectName = GetProjectName(),
            ActiveScenario = string.IsNullOrWhiteSpace(regInfo.ActiveScenario) ? "Base" : regInfo.ActiveScenario,
            DatasetDigest = SewerInspectionExecutionPreparation.HashDataset(dataset),
            RequiresHostApproval = true,
            PreparedDatasetJson = SewerInspectionExecutionPreparation.Serialize(dataset)
        };
    }

    /// <summary>
    /// Any project that is not a water project passes; there is no further test for a sewer
    /// project.
    /// </summary>
    private static AssetService EnsureSewerProjectReady()
    {
        AssetService? assetService = AssetService.GetInstance();
        if (assetService?.AssetRegInfo == null)
            throw new InvalidOperationException("Asset project data is not available.");
        if (assetService.AssetRegInfo.IsWater())
            throw new InvalidOperationException("Score and Rehab requires an active sewer project.");
        return assetService;
    }

    private static string GetProjectName()
    {
        string? projectKey = ProjectService.GetInstance()?.GetProjectKey();
        // A key such as Projects\Plant.aprx becomes Plant. A null or blank key gives an empty
        // name.
        return string.IsNullOrWhiteSpace(projectKey) ? string.Empty : System.IO.Path.GetFileNameWithoutExtension(projectKey);
    }
}
