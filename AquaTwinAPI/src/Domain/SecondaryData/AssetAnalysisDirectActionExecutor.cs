/*
 * Resolves and runs asset-analysis write actions, chosen by capability ID. The actions cover
 * inspection settings, active datasets, deletes, PACP/MACP MDB imports, LOF/COF/risk definition
 * and scoring saves, and rehab clones. Preview calls ResolveContext, which checks the arguments
 * and project state and builds an ActionContext: a preview plus an execute delegate that has
 * captured every name, path and edited object it needs. Run takes that prepared preview back, has
 * the start authorization accept its target, runs the delegate, and then lets an optional observer
 * add a post-run message. Shared helpers read JSON arguments leniently and deep-copy cached
 * definitions before editing them. Before a dataset name becomes a path, it is confined to its
 * analysis folder.
 */
using System.Security.Cryptography;
using System.Globalization;
using System.Text;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using CyneTra.Application;
using CyneTra.AssetModule.ServiceInspection;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.Rehab;
using CyneTra.Core.Survey;
using Newtonsoft.Json;

namespace AquaTwinAPI.Domain.SecondaryData;

internal sealed class AssetAnalysisDirectActionExecutor : IAssetAnalysisDirectActionExecutor
{
    /// <summary>
    /// ApplyValueRange compares item.FieldType with this value. When they are equal, class scores
    /// run from high to low instead of low to high.
    /// </summary>
    private const int ArcGisDateFieldType = 5;
    /// <summary>
    /// This stays null when the parameterless constructor is used. NotifyActionCompleted checks for
    /// that and then reports no message.
    /// </summary>
    private readonly IAssetAnalysisActionObserver _actionObserver;

    /// <summary>
    /// Without an observer, runs report no post-action message.
    /// </summary>
    public AssetAnalysisDirectActionExecutor()
    {
    }

    /// <summary>
    /// The observer is called at most once per Run, and only after a successful write. Passing null
    /// behaves the same as the parameterless constructor.
    /// </summary>
    public AssetAnalysisDirectActionExecutor(IAssetAnalysisActionObserver actionObserver)
    {
        _actionObserver = actionObserver;
    }

    /// <summary>
    /// Availability repeats the preview-time prerequisites without reading arguments. Options save
    /// needs a project key instead of a data path, and the MDB import is refused for water
    /// projects.
    /// </summary>
    public static CapabilityAvailability GetAvailability(string capabilityId)
    {
        // This is the same AssetRegInfo check that ResolveContext makes first, so an unavailable
        // capability would also fail at Preview.
        AssetService? assetService = AssetService.GetInstance();
        if (assetService?.AssetRegInfo is null)
        {
            return CapabilityAvailability.Unavailable("AssetService.AssetRegInfo is not available.");
        }

        // Options save returns here, before the water check and the data-path check, because its
        // target is the project's .ATD file and not an analysis folder.
        if (string.Equals(capabilityId, "asset.inspection.options.save", StringComparison.Ordinal))
        {
            ProjectService? projectService = ProjectService.GetInstance();
            return projectService is not null && !string.IsNullOrWhiteSpace(SafeProjectKey(projectService))
                ? CapabilityAvailability.Available()
                : CapabilityAvailability.Unavailable("ProjectService project key is required to save inspection options.");
        }

        // The water check applies only to the MDB import. A sewer project still goes on to the
        // data-path check below.
        if (string.Equals(capabilityId, "asset.inspection.pacpMdb.import.run", StringComparison.Ordinal) &&
            assetService.AssetRegInfo.IsWater())
        {
            return CapabilityAvailability.Unavailable("PACP/MACP MDB import requires an active sewer project.");
        }

        // Every other ID, including IDs that ResolveContext does not recognize, is reported
        // available when a data path resolves. Argument problems show up only at Preview.
        return CanResolveAssetDataPath(assetService)
            ? CapabilityAvailability.Available()
            : CapabilityAvailability.Unavailable("Asset data path or project folder is required to save asset analysis definitions.");
    }

    /// <summary>
    /// Each call resolves a new context from the current service state. The success payload is the
    /// preview object itself, which carries the prepared ActionContext that Run later executes.
    /// </summary>
    public ActionResult Preview(ActionPreviewRequest request)
    {
        // ResolveContext only reads state and builds delegates. Nothing is written here, so
        // Preview can be called any number of times.
        ActionContext context = ResolveContext(request.CapabilityId, request.Arguments);
        if (!context.IsValid)
        {
            return context.Result;
        }

        return ActionResult.Success(
            request.CapabilityId,
            nameof(AssetAnalysisDirectActionExecutor),
            context.Preview,
            "Asset analysis save target resolved.");
    }

    /// <summary>
    /// Only request.CapabilityId is read here. The arguments were used when the preview was
    /// prepared, and the captured plan is executed as it was approved.
    /// </summary>
    public ActionResult Run(
        ActionRunRequest request,
        AssetAnalysisDirectActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart)
    {
        // Missing inputs throw instead of returning a not-ready result, because callers must
        // always supply a preview and an authorization.
        ArgumentNullException.ThrowIfNull(preparedPreview);
        ArgumentNullException.ThrowIfNull(executionStart);

        // Only a preview built by an executable ActionContext carries a plan. An invalid context
        // uses a new, empty preview, so it never reaches this point as runnable.
        if (preparedPreview.PreparedExecution is not ActionContext context)
        {
            return ActionResult.NotReady(request.CapabilityId, "The approved asset-analysis execution plan is unavailable.", null);
        }

        // The start authorization must accept this preview's target before anything is written. A
        // rejection stops the run with the stale-context reason, and no business data has been
        // touched at that point.
        if (!executionStart.TryStart(
                preparedPreview.GetAuthorizationTargetForStart(),
                out string rejection))
        {
            return ActionResult.NotReady(
                request.CapabilityId,
                rejection,
                new { reason = "staleExecutionContext" });
        }
        // The captured delegate does all the writing. Its failure message and details pass through
        // unchanged as a not-ready result.
        ActionWriteResult writeResult = context.Execute();
        if (!writeResult.Succeeded)
        {
            return ActionResult.NotReady(request.CapabilityId, writeResult.Message, writeResult.Details);
        }

        // The observer runs only after a successful write. Its message is appended after any
        // message from the write itself.
        string postRunMessage = CombinePostRun(
            writeResult.PostRun,
            NotifyActionCompleted(context.Preview, writeResult.Details));

        // A successful run always asks the caller to refresh. The target and source paths come
        // from the approved preview, not from the current request.
        return ActionResult.Success(
            request.CapabilityId,
            nameof(AssetAnalysisDirectActionExecutor),
            new
            {
                ran = true,
                refreshRequired = true,
                targetName = context.Preview.TargetName,
                targetPath = context.Preview.TargetPath,
                sourcePaths = context.Preview.SourcePaths,
                postRunMessage,
                details = writeResult.Details
            },
            writeResult.Message);
    }

    /// <summary>
    /// ResolveContext is the single dispatch point for Preview. Each resolver returns either an
    /// executable context or an invalid one that holds a not-ready result.
    /// </summary>
    private ActionContext ResolveContext(string capabilityId, JsonElement args)
    {
        // The singleton is fetched again on every call, so a project switch between calls is seen
        // by the next preview.
        AssetService? assetService = AssetService.GetInstance();
        if (assetService?.AssetRegInfo is null)
        {
            return ActionContext.Invalid(capabilityId, "AssetService.AssetRegInfo is not available.");
        }

        // Unknown capability IDs resolve to an invalid context, so Preview reports them as not
        // ready.
        return capabilityId switch
        {
            "asset.inspection.options.save" => ResolveInspectionOptionsSave(assetService, args),
            "asset.inspection.pacpMdb.import.run" => ResolveInspectionPacpMdbImport(assetService, args),
            "asset.inspection.active.set" => ResolveInspectionActiveSet(assetService, args),
            "asset.inspection.delete" => ResolveInspectionDelete(assetService, args),
            "asset.lof.definition.save" => ResolveLofCofDefinitionSave(assetService, args, isCof: false),
            "asset.cof.definition.save" => ResolveLofCofDefinitionSave(assetService, args, isCof: true),
            "asset.lof.delete" => ResolveLofCofDelete(assetService, args, isCof: false),
            "asset.cof.delete" => ResolveLofCofDelete(assetService, args, isCof: true),
            "asset.risk.delete" => ResolveRiskDelete(assetService, args),
            "asset.lof.scoring.save" => ResolveScoringSave(assetService, args, isCof: false),
            "asset.cof.scoring.save" => ResolveScoringSave(assetService, args, isCof: true),
            "asset.lof.scoring.valueRange.apply" => ResolveScoringValueRangeApply(assetService, args, isCof: false),
            "asset.cof.scoring.valueRange.apply" => ResolveScoringValueRangeApply(assetService, args, isCof: true),
            "asset.risk.definition.save" => ResolveRiskDefinitionSave(assetService, args),
            "asset.rehab.clone" => ResolveRehabClone(assetService, args),
            "asset.rehab.delete" => ResolveAnalysisDelete(assetService, args, "asset.rehab.delete", "rehab", "R&R Diagram", AssetNameType.Rehab),
            "asset.risk.active.set" => ResolveAnalysisActiveSet(assetService, args, "asset.risk.active.set", "risk", AssetNameType.Risk, "Risk"),
            "asset.rehab.active.set" => ResolveAnalysisActiveSet(assetService, args, "asset.rehab.active.set", "rehab", AssetNameType.Rehab, "R&R Diagram"),
            _ => ActionContext.Invalid(capabilityId, "Asset analysis direct action requires shared workflow extraction or a host action runner before execution.")
        };
    }

    /// <summary>
    /// Options save writes settings, not a dataset, so it needs the project key rather than an
    /// analysis folder. The delegate sets each supplied option on the live AssetRegInfo and then
    /// saves it.
    /// </summary>
    private static ActionContext ResolveInspectionOptionsSave(AssetService service, JsonElement args)
    {
        ProjectService? projectService = ProjectService.GetInstance();
        // SafeProjectKey turns lookup exceptions into an empty key, and a missing ProjectService
        // gives an empty key too. Both cases end in the same "project key is required" result.
        string projectKey = projectService is null ? string.Empty : SafeProjectKey(projectService);
        if (string.IsNullOrWhiteSpace(projectKey))
        {
            return ActionContext.Invalid("asset.inspection.options.save", "ProjectService project key is required to save inspection options.");
        }

        // The delegate changes this live object, not a copy. If the save fails, the new values
        // stay on the in-memory settings.
        AssetRegInfo regInfo = service.AssetRegInfo;
        // The envelope is checked before the preview is built, so an invalid request never gets a
        // runnable plan.
        ArgumentValidationError? envelopeError = AssetInspectionOptionsArguments.ValidateEnvelope(args);
        if (envelopeError is not null) return ActionContext.Invalid("asset.inspection.options.save", envelopeError.Message, envelopeError);
        // The project key is used as it stands, with ".ATD" appended. For example, key
        // "C:\proj\Main" gives "C:\proj\Main.ATD".
        string targetPath = projectKey + ".ATD";
        AssetAnalysisDirectActionPreview preview = Preview(
            "asset.inspection.options.save",
            "inspectionOptions",
            targetPath,
            "updates AssetRegInfo inspection media/options",
            "writes project .ATD settings");

        return new ActionContext(
            preview,
            () =>
            {
                // The settings are changed inside the execute delegate, so a preview leaves
                // AssetRegInfo untouched.
                ApplyString(args, "videoLocation", value => regInfo.VideoLocation = value);
                ApplyString(args, "aiVideoLocation", value => regInfo.AIVideoLocation = value);
                ApplyString(args, "imageLocation", value => regInfo.ImageLocation = value);
                ApplyBool(args, "useInspectionVideoPath", value => regInfo.UseInspectionVideoPath = value);
                ApplyBool(args, "fullMediaPath", value => regInfo.FullMediaPath = value);
                ApplyBool(args, "showVideoMapLocation", value => regInfo.ShowVideoMapLocation = value);
                ApplyBool(args, "overwriteExistingScore", value => regInfo.OverwriteExistingScore = value);
                ApplyBool(args, "deactivateOldInspectionRecords", value => regInfo.DeactivateOldInspRec = value);
                // Each option accepts a long and a short key. The short key is applied second, so
                // it wins when both are present.
                ApplyBool(args, "deactivateOldInspRec", value => regInfo.DeactivateOldInspRec = value);
                ApplyDouble(args, "deactivateBufferDays", value => regInfo.DeactivateBuffer = value);
                ApplyDouble(args, "deactivateBuffer", value => regInfo.DeactivateBuffer = value);
                ApplyBool(args, "deactivateUsePipeSegmentReference", value => regInfo.DeactivateUsePipeSegRef = value);
                ApplyBool(args, "deactivateUsePipeSegRef", value => regInfo.DeactivateUsePipeSegRef = value);
                // These two options have one key each. An absent key leaves the current value in
                // place.
                ApplyDouble(args, "defectBufferDistance", value => regInfo.DefectBufferDistance = value);
                ApplyDouble(args, "defaultConnectionLength", value => regInfo.DefaultConnectionLength = value);

                // Unlike the active-set actions, this calls SaveAssetRegInfo without an explicit
                // path. The .ATD path in the preview is only shown.
                return service.SaveAssetRegInfo()
                    ? ActionWriteResult.Success("Inspection options saved.")
                    : ActionWriteResult.Failure("Could not save inspection options.");
            });
    }

    /// <summary>
    /// Checks run in order: name, envelope, asset kind, folder containment, dataset existence, then
    /// project key. The first failure stops the resolution and becomes the not-ready result.
    /// </summary>
    private static ActionContext ResolveInspectionActiveSet(AssetService service, JsonElement args)
    {
        // ValidateName yields the dataset name that is used from here on. The same name goes into
        // the path, the preview and the delegate.
        ArgumentValidationError? nameError = AssetAnalysisNameArguments.ValidateName(args, "inspection", out string inspectionName);
        if (nameError is not null) return ActionContext.Invalid("asset.inspection.active.set", nameError.Message, nameError);
        ArgumentValidationError? envelopeError = AssetInspectionManagementArguments.ValidateEnvelope(args);
        if (envelopeError is not null) return ActionContext.Invalid("asset.inspection.active.set", envelopeError.Message, envelopeError);
        // An absent assetKind defaults to pipe. A JSON number is read as its text, such as "3",
        // which is not a manhole kind and so maps to 8.
        string assetKind = TryGetString(args, "assetKind", out string kind) ? kind : "pipe";
        bool isManhole = IsManholeAssetKind(assetKind);
        // Manhole and junction map to 0. Every other asset kind, including unknown text, maps to
        // 8.
        int assetType = isManhole ? 0 : 8;
        // The asset type chosen above picks the folder, so a manhole inspection resolves under the
        // manhole data path and a pipe inspection under the pipe one.
        if (!TryResolveAssetAnalysisPath(service, assetType, AssetNameType.Inspection, inspectionName, "asset.inspection.active.set", out string inspectionPath, out ActionContext? invalidContext))
        {
            return invalidContext!;
        }

        // Activation needs an existing dataset file. The failure details include guidance on which
        // name argument was used.
        if (!File.Exists(inspectionPath))
        {
            string missingMessage = "Inspection dataset '" + inspectionName + "' does not exist.";
            return ActionContext.Invalid(
                "asset.inspection.active.set",
                missingMessage,
                AssetAnalysisNameArguments.DescribeSelectedNameFailure(args, "inspection", "notFound", "existing inspection dataset in the selected native asset folder", missingMessage, "Read the inspection catalog for the selected asset kind and use its exact dataset name. Nonblank datasetId wins; inspectionName then name retain spelling."));
        }

        // The project key is looked up only after the dataset is confirmed, so a missing dataset
        // is reported before a missing project key.
        ProjectService? projectService = ProjectService.GetInstance();
        string projectKey = projectService is null ? string.Empty : SafeProjectKey(projectService);
        if (string.IsNullOrWhiteSpace(projectKey))
        {
            return ActionContext.Invalid("asset.inspection.active.set", "ProjectService project key is required to save active inspection settings.");
        }

        string targetPath = projectKey + ".ATD";
        // This is captured at preview time and returned in the run details, even if the active
        // dataset changes between the preview and the run.
        string previousActive = service.AssetRegInfo.GetActiveAssetAnalysis(assetType, AssetNameType.Inspection);
        AssetAnalysisDirectActionPreview preview = new()
        {
            Action = "assetAnalysisActiveSet",
            CapabilityId = "asset.inspection.active.set",
            TargetName = inspectionName,
            TargetPath = targetPath,
            SourcePaths = new[] { inspectionPath },
            SideEffects = new[]
            {
                "sets active inspection dataset",
                "writes project .ATD settings"
            }
        };

        return new ActionContext(
            preview,
            () =>
            {
                // The cached inspection data is reset before the active name changes, and the
                // settings are then written to the project's .ATD file.
                service.ResetInspectionData();
                service.AssetRegInfo.SetActiveAssetAnalysis(assetType, AssetNameType.Inspection, inspectionName);
                if (!service.SaveAssetRegInfo(targetPath))
                {
                    return ActionWriteResult.Failure("Could not save active inspection settings.");
                }

                // The details report junction as "manhole", because only the normalized
                // manhole/pipe choice is kept.
                return ActionWriteResult.Success(
                    "Active inspection set.",
                    new
                    {
                        assetKind = isManhole ? "manhole" : "pipe",
                        assetType,
                        previousActive,
                        inspectionName
                    });
            });
    }


    /// <summary>
    /// Delete follows the same name, envelope, asset-kind and path checks as activation. It then
    /// adds a lock check and builds the list of files to remove.
    /// </summary>
    private static ActionContext ResolveInspectionDelete(AssetService service, JsonElement args)
    {
        ArgumentValidationError? nameError = AssetAnalysisNameArguments.ValidateName(args, "inspection", out string inspectionName);
        if (nameError is not null) return ActionContext.Invalid("asset.inspection.delete", nameError.Message, nameError);
        ArgumentValidationError? envelopeError = AssetInspectionManagementArguments.ValidateEnvelope(args);
        if (envelopeError is not null) return ActionContext.Invalid("asset.inspection.delete", envelopeError.Message, envelopeError);
        string assetKind = TryGetString(args, "assetKind", out string kind) ? kind : "pipe";
        bool isManhole = IsManholeAssetKind(assetKind);
        // The mapping is the same as in activation: manhole or junction gives 0, and everything
        // else gives 8.
        int assetType = isManhole
            ? 0
            : 8;

        if (!TryResolveAssetAnalysisPath(
                service,
                assetType,
                AssetNameType.Inspection,
                inspectionName,
                "asset.inspection.delete",
                out string inspectionPath,
                out ActionContext? invalidContext))
        {
            return invalidContext!;
        }

        if (!File.Exists(inspectionPath))
        {
            string missingMessage = "Inspection dataset '" + inspectionName + "' does not exist.";
            return ActionContext.Invalid("asset.inspection.delete", missingMessage, AssetAnalysisNameArguments.DescribeSelectedNameFailure(args, "inspection", "notFound", "existing inspection dataset in the selected native asset folder", missingMessage, "Read the inspection catalog for the selected asset kind and use its exact dataset name. Nonblank datasetId wins; inspectionName then name retain spelling."));
        }

        // A dataset that another user holds is refused at preview, and the delegate checks again
        // at run time.
        if (!service.CheckLocker(inspectionName, assetType, AssetNameType.Inspection))
        {
            return ActionContext.Invalid(
                "asset.inspection.delete",
                "Inspection dataset '" + inspectionName + "' is locked by another user.");
        }

        // The companion file shares the dataset's path with the extension swapped, so "Main.json"
        // pairs with "Main.xml" in the same folder.
        string xmlPath = Path.ChangeExtension(inspectionPath, ".xml");
        string[] sourcePaths = File.Exists(xmlPath)
            ? new[] { inspectionPath, xmlPath }
            : new[] { inspectionPath };
        // The comparison is ordinal, so an active name that differs only in case counts as a
        // different dataset, and the settings are not saved after the delete.
        bool wasActive = string.Equals(
            service.AssetRegInfo.GetActiveAssetAnalysis(assetType, AssetNameType.Inspection),
            inspectionName,
            StringComparison.Ordinal);
        AssetAnalysisDirectActionPreview preview = new()
        {
            Action = "assetAnalysisDelete",
            CapabilityId = "asset.inspection.delete",
            TargetName = inspectionName,
            TargetPath = inspectionPath,
            SourcePaths = sourcePaths,
            SideEffects = new[]
            {
                "deletes the named inspection JSON and companion XML dataset files",
                "clears and persists the active inspection setting when the deleted dataset is active",
                "refreshes the host inspection catalog"
            }
        };

        return new ActionContext(
            preview,
            () =>
            {
                // The lock is checked again at run time because another user may take the dataset
                // between the preview and the run.
                if (!service.CheckLocker(inspectionName, assetType, AssetNameType.Inspection))
                {
                    return ActionWriteResult.Failure(
                        "Inspection dataset '" + inspectionName + "' became locked by another user.");
                }

                // The lock entry is removed before the delete so that it does not outlive the
                // dataset.
                service.RemoveLock(inspectionName, assetType, AssetNameType.Inspection);
                // The return value of DeleteAssetAnalysis is not used. The disk checks below
                // decide the outcome.
                service.DeleteAssetAnalysis(assetType, AssetNameType.Inspection, inspectionName);
                // Success is judged from the files on disk afterward. The XML is checked even when
                // it did not exist at preview, and in that case it counts as deleted.
                bool jsonDeleted = !File.Exists(inspectionPath);
                bool xmlDeleted = !File.Exists(xmlPath);
                if (!jsonDeleted || !xmlDeleted)
                {
                    // A partial delete reports which of the two files is still present, so the
                    // caller can tell a JSON failure from an XML failure.
                    return ActionWriteResult.Failure(
                        "Inspection dataset could not be deleted completely.",
                        new
                        {
                            assetKind = isManhole ? "manhole" : "pipe",
                            assetType,
                            inspectionName,
                            inspectionPath,
                            xmlPath,
                            jsonDeleted,
                            xmlDeleted
                        });
                }

                bool activeCleared = true;
                // wasActive was captured at preview time. The inspection cache is reset and the
                // settings saved only when the deleted dataset was the active one. Otherwise
                // activeCleared stays true.
                if (wasActive)
                {
                    service.ResetInspectionData();
                    activeCleared = service.SaveAssetRegInfo();
                }

                if (!activeCleared)
                {
                    return ActionWriteResult.Failure(
                        "Inspection dataset was deleted, but the cleared active inspection setting could not be saved.",
                        new
                        {
                            assetKind = isManhole ? "manhole" : "pipe",
                            assetType,
                            inspectionName,
                            deleted = true,
                            wasActive,
                            activeCleared
                        });
                }

                return ActionWriteResult.Success(
                    "Inspection dataset deleted.",
                    new
                    {
                        assetKind = isManhole ? "manhole" : "pipe",
                        assetType,
                        inspectionName,
                        deleted = true,
                        jsonDeleted,
                        xmlDeleted,
                        wasActive,
                        activeCleared
                    });
            });
    }

    /// <summary>
    /// This serves both risk and rehab activation; the parameters supply the names and the
    /// asset-name type. Unlike inspection activation, the folder comes from the project's active
    /// asset type, not from an assetKind argument.
    /// </summary>
    private static ActionContext ResolveAnalysisActiveSet(
        AssetService service,
        JsonElement args,
        string capabilityId,
        string datasetType,
        AssetNameType nameType,
        string displayName)
    {
        ArgumentValidationError? nameError = AssetAnalysisNameArguments.ValidateName(args, datasetType, out string name);
        if (nameError is not null) return ActionContext.Invalid(capabilityId, nameError.Message, nameError);
        // The name is checked twice: first by the argument validator, then by the shared
        // unsafe-name check used before every path is built.
        ActionContext? invalidContext = ValidateAnalysisName(capabilityId, name);
        if (invalidContext is not null)
        {
            return invalidContext;
        }

        // The active asset type is read at preview time. The delegate activates the dataset under
        // that same type, even if the project's active type changes before the run.
        int assetType = service.AssetRegInfo.GetActiveAssetType();
        if (!TryResolveAssetAnalysisPath(service, assetType, nameType, name, capabilityId, out string definitionPath, out invalidContext))
        {
            return invalidContext!;
        }

        // Activation requires the dataset file to exist in the folder for the active asset type.
        if (!File.Exists(definitionPath))
        {
            return ActionContext.Invalid(capabilityId, displayName + " dataset '" + name + "' does not exist.");
        }

        ProjectService? projectService = ProjectService.GetInstance();
        string projectKey = projectService is null ? string.Empty : SafeProjectKey(projectService);
        if (string.IsNullOrWhiteSpace(projectKey))
        {
            return ActionContext.Invalid(capabilityId, "ProjectService project key is required to save active " + displayName + " settings.");
        }

        // The envelope rules differ for risk and rehab. This check runs only after the dataset
        // file and the project key have been confirmed.
        ArgumentValidationError? envelopeError = capabilityId == "asset.risk.active.set" ? AssetRiskActionArguments.ValidateEnvelope(args, false) : AssetRehabActionArguments.ValidateEnvelope(args, false);
        if (envelopeError is not null) return ActionContext.Invalid(capabilityId, envelopeError.Message, envelopeError);
        string targetPath = projectKey + ".ATD";
        // As with inspection, the previous active name is taken at preview and returned in the run
        // details.
        string previousActive = service.AssetRegInfo.GetActiveAssetAnalysis(assetType, nameType);
        AssetAnalysisDirectActionPreview preview = new()
        {
            Action = "assetAnalysisActiveSet",
            CapabilityId = capabilityId,
            TargetName = name,
            TargetPath = targetPath,
            SourcePaths = new[] { definitionPath },
            SideEffects = new[]
            {
                "sets active " + displayName + " dataset",
                "writes project .ATD settings"
            }
        };

        return new ActionContext(
            preview,
            () =>
            {
                // Only risk activation resets the cached risk data. Rehab activation just changes
                // the active name.
                if (nameType == AssetNameType.Risk)
                {
                    service.ResetRiskData();
                }

                // The name is set on the live settings before the save. A failed save leaves it
                // set in memory.
                service.AssetRegInfo.SetActiveAssetAnalysis(assetType, nameType, name);
                if (!service.SaveAssetRegInfo(targetPath))
                {
                    return ActionWriteResult.Failure("Could not save active " + displayName + " settings.");
                }

                return ActionWriteResult.Success(
                    "Active " + displayName + " set.",
                    new
                    {
                        assetType,
                        dataset = datasetType,
                        previousActive,
                        name
                    });
            });
    }

    /// <summary>
    /// Import builds a plan that reads one or more MDB files, merges them into a named inspection
    /// dataset for the chosen asset kind, and saves that dataset. The options used for the merge
    /// are resolved when the plan runs.
    /// </summary>
    private static ActionContext ResolveInspectionPacpMdbImport(AssetService service, JsonElement args)
    {
        // This repeats the availability check, because availability is not guaranteed to be
        // checked before Preview.
        if (service.AssetRegInfo.IsWater())
        {
            return ActionContext.Invalid("asset.inspection.pacpMdb.import.run", "PACP/MACP MDB import requires an active sewer project.");
        }

        // inspectionName wins when it is non-blank, and name is the fallback.
        if (!TryGetString(args, "inspectionName", out string inspectionName) || string.IsNullOrWhiteSpace(inspectionName))
        {
            if (!TryGetString(args, "name", out inspectionName) || string.IsNullOrWhiteSpace(inspectionName))
            {
                return ActionContext.Invalid("asset.inspection.pacpMdb.import.run", "Inspection name is required.", AssetInspectionImportArguments.DescribeNameFailure(args, "Inspection name is required.", true));
            }
        }

        // The unsafe-name message is reused so that the import-specific failure details carry the
        // same text as the result.
        var validationHint = ValidateAnalysisName("asset.inspection.pacpMdb.import.run", inspectionName);
        if (validationHint is not null)
        {
            string message = validationHint.Result.Message ?? string.Empty;
            return ActionContext.Invalid("asset.inspection.pacpMdb.import.run", message, AssetInspectionImportArguments.DescribeNameFailure(args, message, false));
        }

        string assetKind = TryGetString(args, "assetKind", out string rawAssetKind) ? rawAssetKind : "pipe";
        bool isManhole = IsManholeAssetKind(assetKind);
        int assetType = isManhole ? 0 : 8;
        // mdbPaths may be an array or one string split on ';' and line breaks. mdbPath is used
        // only when that list is empty, including when every entry was blank. usedSourcePathsList
        // tells the failure details which argument to point at.
        List<string> sourcePaths = GetStringList(args, "mdbPaths");
        bool usedSourcePathsList = sourcePaths.Count > 0;
        // If mdbPath is present but blank, it is still added, and ValidateMdbPaths then rejects it
        // as empty at index 0.
        if (sourcePaths.Count < 1 && TryGetString(args, "mdbPath", out string? sourcePath))
        {
            sourcePaths.Add(sourcePath);
        }

        // Every MDB path must pass before the target path is resolved, so a bad source is reported
        // before any folder problem.
        validationHint = ValidateMdbPaths("asset.inspection.pacpMdb.import.run", sourcePaths, args, usedSourcePathsList);
        if (validationHint is not null)
        {
            return validationHint;
        }

        if (!TryResolveAssetAnalysisPath(
                service,
                assetType,
                AssetNameType.Inspection,
                inspectionName,
                "asset.inspection.pacpMdb.import.run",
                out string targetPath,
                out validationHint))
        {
            return validationHint!;
        }

        // The target path is the inspection JSON that will receive the merged records.
        AssetAnalysisDirectActionPreview preview = Preview(
            "asset.inspection.pacpMdb.import.run",
            inspectionName,
            targetPath,
            "reads external PACP/MACP MDB file(s)",
            "merges inspections into " + (isManhole ? "manhole" : "pipe") + " inspection JSON",
            "writes inspection JSON");
        // SourcePaths holds the MDB files, so the preview shows what will be read; the single
        // target is the JSON file.
        preview.SourcePaths = sourcePaths.ToArray();

        return new ActionContext(
            preview,
            () =>
            {
                // A new importer is made for each run, so no import state carries over between
                // runs.
                var importService = new PacpMdbInspectionImportService();
                // The options are resolved inside the delegate, so they reflect the settings at
                // run time with this request's overrides applied.
                AssetRegInfo importOptions = ResolveInspectionImportOptions(service, args);
                if (isManhole)
                {
                    // Imports merge into the existing dataset when one loads. Otherwise a new,
                    // empty dataset with this name is created and saved.
                    ManholeInspectionInfo inspectionInfo =
                        service.GetManholeInspectionInfo(inspectionName) ??
                        new ManholeInspectionInfo { Name = inspectionName, Inspections = new List<ManholeInspection>() };
                    PacpMdbInspectionImportResult importResult = importService.ImportManhole(
                        inspectionInfo,
                        sourcePaths,
                        importOptions);
                    // Because of short-circuit evaluation, nothing is saved when the import
                    // reports failure. The failure branch below then returns the importer's
                    // messages.
                    bool saved = importResult.Succeeded && service.SaveManholeInspectionInfoToDB(inspectionInfo);
                    if (!importResult.Succeeded)
                    {
                        return ActionWriteResult.Failure(
                            "PACP/MACP MDB import failed. " + string.Join(" ", importResult.Messages),
                            importResult);
                    }

                    return saved
                        ? ActionWriteResult.Success("PACP/MACP MDB import saved.", importResult)
                        : ActionWriteResult.Failure(
                            "PACP/MACP MDB import completed but inspection data could not be saved.",
                            importResult);
                }

                // The pipe branch mirrors the manhole branch: load the dataset or create an empty
                // one, import, save only on success, and report the importer's messages on
                // failure.
                PipeInspectionInfo pipeInspectionInfo =
                    service.GetPipeInspectionInfo(inspectionName) ??
                    new PipeInspectionInfo { Name = inspectionName, Inspections = new List<CyneTra.Core.Survey.Inspection>() };
                PacpMdbInspectionImportResult pipeImportResult = importService.ImportPipe(
                    pipeInspectionInfo,
                    sourcePaths,
                    importOptions);
                // As in the manhole branch, a failed import skips the save.
                bool pipeSaved = pipeImportResult.Succeeded && service.SavePipeInspectionInfoToDB(pipeInspectionInfo);
                if (!pipeImportResult.Succeeded)
                {
                    return ActionWriteResult.Failure(
                        "PACP/MACP MDB import failed. " + string.Join(" ", pipeImportResult.Messages),
                        pipeImportResult);
                }

                return pipeSaved
                    ? ActionWriteResult.Success("PACP/MACP MDB import saved.", pipeImportResult)
                    : ActionWriteResult.Failure(
                        "PACP/MACP MDB import completed but inspection data could not be saved.",
                        pipeImportResult);
            });
    }

    /// <summary>
    /// The observer's text becomes the second part of the post-run message, after any message from
    /// the write.
    /// </summary>
    private string NotifyActionCompleted(AssetAnalysisDirectActionPreview preview, object? details)
    {
        // No observer means no message. CombinePostRun then skips this blank part.
        if (_actionObserver is null)
        {
            return string.Empty;
        }

        try
        {
            // A null reply is treated the same as no message.
            return _actionObserver.OnActionCompleted(preview, details) ?? string.Empty;
        }
        catch (Exception ex)
        {
            // Business data has already been committed. Report observer failure without
            // converting that committed action into a false execution failure.
            return "Asset analysis action completed, but the post-action observer failed: " + ex.Message;
        }
    }

    /// <summary>
    /// Joins the write's post-run text and the observer's text into one message for the run result.
    /// </summary>
    private static string CombinePostRun(string first, string second)
    {
        // Blank parts are skipped. For example, ("", "x") gives "x" and ("a", "b") gives "a b".
        if (string.IsNullOrWhiteSpace(first))
        {
            // A null second part is returned as an empty string, so the result is never null.
            return second ?? string.Empty;
        }

        if (string.IsNullOrWhiteSpace(second))
        {
            return first;
        }

        return first + " " + second;
    }

    /// <summary>
    /// These overrides use the same long and short keys as options save, in the same order, so the
    /// short key wins when both are given.
    /// </summary>
    private static AssetRegInfo ResolveInspectionImportOptions(AssetService service, JsonElement args)
    {
        // Overrides for one import go onto a deep copy, so they do not become project settings. If
        // the round trip yields null, the live settings object is used and the overrides below
        // change it directly.
        AssetRegInfo importOptions = Clone(service.AssetRegInfo) ?? service.AssetRegInfo;

        ApplyBool(args, "deactivateOldInspectionRecords", value => importOptions.DeactivateOldInspRec = value);
        ApplyBool(args, "deactivateOldInspRec", value => importOptions.DeactivateOldInspRec = value);
        ApplyDouble(args, "deactivateBufferDays", value => importOptions.DeactivateBuffer = value);
        ApplyDouble(args, "deactivateBuffer", value => importOptions.DeactivateBuffer = value);
        ApplyBool(args, "deactivateUsePipeSegmentReference", value => importOptions.DeactivateUsePipeSegRef = value);
        ApplyBool(args, "deactivateUsePipeSegRef", value => importOptions.DeactivateUsePipeSegRef = value);
        // The caller passes this object to the importer. When the clone succeeded, the project's
        // settings object is left unchanged.
        return importOptions;
    }

    /// <summary>
    /// Saving a definition creates it or edits a copy, applies all supplied fields, checks the
    /// final name again, and resolves the JSON path under the active asset type. The delegate saves
    /// the prepared copy.
    /// </summary>
    private static ActionContext ResolveLofCofDefinitionSave(AssetService service, JsonElement args, bool isCof)
    {
        string capabilityId = isCof ? "asset.cof.definition.save" : "asset.lof.definition.save";
        ArgumentValidationError? envelopeError = isCof ? AssetLofActionArguments.ValidateCofName(args, out string envelopeLookupName) : AssetLofActionArguments.ValidateName(args, out envelopeLookupName);
        // When no lookup name could be read, the validator's message is replaced by the plain
        // "name is required" message. The validation details are still attached.
        if (envelopeError is not null) return ActionContext.Invalid(capabilityId, string.IsNullOrWhiteSpace(envelopeLookupName) ? "LOF/COF definition name is required." : envelopeError.Message, envelopeError);
        // The lookup name used from here on comes from the dataset-ID reader, not from the
        // validator's out value.
        if (!TryGetLofCofName(args, isCof, out string lookupName) || string.IsNullOrWhiteSpace(lookupName))
        {
            return ActionContext.Invalid(isCof ? "asset.cof.definition.save" : "asset.lof.definition.save", "LOF/COF definition name is required.");
        }

        ActionContext? invalidContext = ValidateAnalysisName(capabilityId, lookupName);
        if (invalidContext is not null)
        {
            return invalidContext;
        }

        // LOF and COF definitions share the COFItemInfo type. isCof picks only which cache is read
        // and which file type is written.
        COFItemInfo? existing = isCof ? service.GetCOFInfo(lookupName) : service.GetLOFInfo(lookupName);
        // An existing definition is edited on a deep copy, so the cached definition stays
        // unchanged until the save succeeds. A missing one starts new under the lookup name.
        COFItemInfo item = Clone(existing) ?? new COFItemInfo { Name = lookupName };
        // This validator is given true, while the scoring save passes false for the same check.
        ArgumentValidationError? saveFieldError = isCof ? AssetLofActionArguments.ValidateCofSaveFields(args, true) : AssetLofActionArguments.ValidateSaveFields(args, true);
        if (saveFieldError is not null) return ActionContext.Invalid(capabilityId, saveFieldError.Message, saveFieldError);
        ApplyCofItem(args, item);
        // The name is checked again on the final item because the target path is built from
        // item.Name, not from the lookup name.
        invalidContext = ValidateAnalysisName(capabilityId, item.Name);
        if (invalidContext is not null)
        {
            return invalidContext;
        }

        if (!TryResolveAssetAnalysisPath(service, isCof ? AssetNameType.COF : AssetNameType.LOF, item.Name, capabilityId, out string targetPath, out ActionContext? writeContext))
        {
            return writeContext!;
        }

        // The delegate captures the edited copy. A preview that is never run leaves the cached
        // definition unchanged.
        return new ActionContext(
            Preview(
                capabilityId,
                item.Name,
                targetPath,
                "writes " + (isCof ? "COF" : "LOF") + " definition JSON"),
            () =>
                service.SaveLOFCOFInfoToDB(isCof, item)
                    ? ActionWriteResult.Success((isCof ? "COF" : "LOF") + " definition saved.")
                    : ActionWriteResult.Failure("Could not save " + (isCof ? "COF" : "LOF") + " definition."));
    }

    /// <summary>
    /// Maps the LOF/COF flag to the four values that the shared delete needs.
    /// </summary>
    private static ActionContext ResolveLofCofDelete(
        AssetService service,
        JsonElement args,
        bool isCof)
    {
        string capabilityId = isCof
            ? "asset.cof.delete"
            : "asset.lof.delete";
        string datasetType = isCof
            ? "cof"
            : "lof";
        string fallbackName = isCof
            ? "COF"
            : "LOF";
        AssetNameType nameType = isCof
            ? AssetNameType.COF
            : AssetNameType.LOF;

        return ResolveAnalysisDelete(
            service,
            args,
            capabilityId,
            datasetType,
            fallbackName,
            nameType);
    }

    /// <summary>
    /// Risk definitions go through the same shared delete, with "Risk" as the display name.
    /// </summary>
    private static ActionContext ResolveRiskDelete(AssetService service, JsonElement args)
    {
        return ResolveAnalysisDelete(
            service,
            args,
            "asset.risk.delete",
            "risk",
            "Risk",
            AssetNameType.Risk);
    }

    /// <summary>
    /// Cloning copies a rehab definition under a new name, in the folder for the active asset type.
    /// The source must exist and load, and the target must not already exist. The copy is taken
    /// from a snapshot made at preview.
    /// </summary>
    private static ActionContext ResolveRehabClone(AssetService service, JsonElement args)
    {
        // sourceName wins; otherwise the rehab dataset id is used. Either may be empty, and the
        // name check then rejects it.
        string sourceName = TryGetString(args, "sourceName", out string value) ? value : AssetAnalysisNameArguments.GetDatasetId(args, "rehab") ?? string.Empty;
        // An absent targetName becomes empty.
        string targetName = TryGetString(args, "targetName", out string targetValue) ? targetValue : string.Empty;
        string unsafeReason = AssetAnalysisNameArguments.GetUnsafeDatasetIdReason(sourceName);
        if (unsafeReason is not null)
        {
            return ActionContext.Invalid("asset.rehab.clone", unsafeReason, AssetRehabActionArguments.DescribeCloneNameFailure(args, true, unsafeReason));
        }

        unsafeReason = AssetAnalysisNameArguments.GetUnsafeDatasetIdReason(targetName);
        if (unsafeReason is not null)
        {
            return ActionContext.Invalid("asset.rehab.clone", unsafeReason, AssetRehabActionArguments.DescribeCloneNameFailure(args, false, unsafeReason));
        }

        // This comparison is ordinal, so "A" and "a" pass here. Where the file system ignores
        // case, the existing-target check below then rejects the pair.
        if (string.Equals(sourceName, targetName, StringComparison.Ordinal))
        {
            return ActionContext.Invalid("asset.rehab.clone", "R&R Diagram clone target must differ from the source name.", AssetRehabActionArguments.DescribeCloneEqualNameFailure(args, "R&R Diagram clone target must differ from the source name."));
        }

        // Source and target resolve under the same asset type, so the clone always sits beside its
        // source.
        int assetType = service.AssetRegInfo.GetActiveAssetType();
        if (!TryResolveAssetAnalysisPath(service, assetType, AssetNameType.Rehab, sourceName, "asset.rehab.clone", out string sourcePath, out ActionContext? invalidContext))
        {
            return invalidContext!;
        }

        if (!File.Exists(sourcePath))
        {
            return ActionContext.Invalid("asset.rehab.clone", "R&R Diagram definition '" + sourceName + "' does not exist.");
        }

        if (!TryResolveAssetAnalysisPath(service, assetType, AssetNameType.Rehab, targetName, "asset.rehab.clone", out string targetPath, out invalidContext))
        {
            return invalidContext!;
        }

        // An existing target stops the clone, so a clone never overwrites another definition.
        if (File.Exists(targetPath))
        {
            return ActionContext.Invalid("asset.rehab.clone", "R&R Diagram clone target '" + targetName + "' already exists.");
        }

        // The definition is loaded through the service rather than read from the file, and it is
        // what the snapshot below serializes.
        var sourceDefinition = service.GetRehabInfo(assetType, sourceName);
        if (sourceDefinition is null)
        {
            return ActionContext.Invalid("asset.rehab.clone", "R&R Diagram definition '" + sourceName + "' could not be loaded.");
        }

        ArgumentValidationError? envelopeError = AssetRehabActionArguments.ValidateEnvelope(args, true);
        if (envelopeError is not null) return ActionContext.Invalid("asset.rehab.clone", envelopeError.Message, envelopeError);
        // The source definition is serialized once, here. The digest covers these exact bytes, and
        // Execute rebuilds the clone from the same string. Changes made to the source file after
        // the preview are therefore never copied into the clone.
        string definitionJson = JsonConvert.SerializeObject(sourceDefinition);
        AssetAnalysisDirectActionPreview preview = new()
        {
            Action = "assetAnalysisClone",
            CapabilityId = "asset.rehab.clone",
            TargetName = targetName,
            TargetPath = targetPath,
            SourcePaths = new[] { sourcePath },
            DefinitionDigest = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(definitionJson))),
            SideEffects = new[]
            {
                "creates a new R&R Diagram definition JSON",
                "copies the source diagram definition and clears copied result rows",
                "does not change the active R&R Diagram"
            }
        };

        return new ActionContext(
            preview,
            () =>
            {
                // A fresh object is built from the snapshot, so renaming it and clearing its plans
                // cannot change the cached source definition.
                var clone = JsonConvert.DeserializeObject<RehabInfo>(definitionJson);
                if (clone is null)
                {
                    return ActionWriteResult.Failure("R&R Diagram source definition could not be cloned.");
                }

                clone.Name = targetName;
                // The clone keeps the source definition but starts with no plans and no stored
                // path. The active rehab setting is not touched.
                clone.RehabPlans = new List<RehabPlan>();
                clone.ClearPath();
                // The save goes through the service, which decides the file location from the
                // clone's name.
                if (!service.SaveRehabInfoToDB(clone))
                {
                    return ActionWriteResult.Failure("Could not save cloned R&R Diagram definition.");
                }

                // Success requires both that the clone reloads under its new name and that the
                // file exists at the path shown in the preview.
                RehabInfo? verified = service.GetRehabInfo(assetType, targetName);
                // The file check uses the target path from the preview, so a save that wrote
                // elsewhere still fails verification.
                if (verified is null || !File.Exists(targetPath))
                {
                    return ActionWriteResult.Failure("Cloned R&R Diagram definition could not be verified.");
                }

                return ActionWriteResult.Success(
                    "R&R Diagram cloned.",
                    new
                    {
                        assetType,
                        sourceName,
                        targetName,
                        sourcePath,
                        targetPath,
                        resultRows = verified.RehabPlans?.Count ?? 0,
                        activeName = service.AssetRegInfo.GetActiveAssetAnalysis(assetType, AssetNameType.Rehab)
                    });
            });
    }

    /// <summary>
    /// This is the shared delete for LOF, COF, risk and rehab definitions. After validation and an
    /// existence check, the delegate deletes the definition, confirms it is gone, resets cached
    /// risk data, and saves the settings when the deleted definition was active.
    /// </summary>
    private static ActionContext ResolveAnalysisDelete(AssetService service, JsonElement args, string capabilityId, string datasetType, string displayName, AssetNameType nameType)
    {
        ArgumentValidationError? error;
        string name;
        // LOF and COF check the envelope before the name. Risk and rehab check only the name here,
        // and their envelope is checked after the file is confirmed to exist.
        switch (capabilityId)
        {
            case "asset.lof.delete":
            case "asset.cof.delete":
                error = capabilityId == "asset.cof.delete" ? AssetLofActionArguments.ValidateCofEnvelope(args, false) : AssetLofActionArguments.ValidateEnvelope(args, false);
                if (error is not null) return ActionContext.Invalid(capabilityId, error.Message, error);
                error = capabilityId == "asset.cof.delete" ? AssetLofActionArguments.ValidateCofName(args, out name) : AssetLofActionArguments.ValidateName(args, out name);
                if (error is not null) return ActionContext.Invalid(capabilityId, error.Message, error);
                break;
            case "asset.risk.delete":
            case "asset.rehab.delete":
                error = AssetAnalysisNameArguments.ValidateName(args, datasetType, out name);
                if (error is not null) return ActionContext.Invalid(capabilityId, error.Message, error);
                break;
            default:
                name = AssetAnalysisNameArguments.GetDatasetId(args, datasetType) ?? string.Empty;
                break;
        }
        // Whichever validator ran, the name then passes the common unsafe-name check before it is
        // used in a path.
        ActionContext? invalidContext = ValidateAnalysisName(capabilityId, name);
        if (invalidContext is not null)
        {
            return invalidContext;
        }

        // The folder comes from the active asset type at preview, and the delegate deletes under
        // that same type.
        int assetType = service.AssetRegInfo.GetActiveAssetType();
        if (!TryResolveAssetAnalysisPath(service, assetType, nameType, name, capabilityId, out string definitionPath, out invalidContext))
        {
            return invalidContext!;
        }

        if (!File.Exists(definitionPath))
        {
            return ActionContext.Invalid(capabilityId, displayName + " definition '" + name + "' does not exist.");
        }

        switch (capabilityId)
        {
            case "asset.risk.delete":
            case "asset.rehab.delete":
                error = capabilityId == "asset.risk.delete" ? AssetRiskActionArguments.ValidateEnvelope(args, false) : AssetRehabActionArguments.ValidateEnvelope(args, false);
                if (error is not null) return ActionContext.Invalid(capabilityId, error.Message, error);
                break;
        }

        // This is captured at preview, so the decision to save the settings does not look at the
        // active state again at run time.
        bool wasActive = string.Equals(
            service.AssetRegInfo.GetActiveAssetAnalysis(assetType, nameType),
            name,
            StringComparison.Ordinal);
        AssetAnalysisDirectActionPreview preview = new()
        {
            Action = "assetAnalysisDelete",
            CapabilityId = capabilityId,
            TargetName = name,
            TargetPath = definitionPath,
            SourcePaths = new[] { definitionPath },
            SideEffects = new[]
            {
                "deletes the named " + displayName + " definition JSON",
                "clears and persists the active " + displayName + " setting when the deleted definition is active",
                "refreshes cached risk-analysis data"
            }
        };

        return new ActionContext(
            preview,
            () =>
            {
                // Unlike the inspection delete, this path takes no lock check and has no companion
                // XML file.
                service.DeleteAssetAnalysis(assetType, nameType, name);
                // Success depends only on the file being gone after the delete call.
                if (File.Exists(definitionPath))
                {
                    return ActionWriteResult.Failure(
                        displayName + " definition could not be deleted.",
                        new
                        {
                            assetType,
                            name,
                            definitionPath,
                            deleted = false
                        });
                }

                // Cached risk data is reset after every successful delete, whichever dataset type
                // was removed.
                service.ResetRiskData();
                // Settings are saved only when the deleted definition was active, so deleting an
                // inactive one never fails at this step.
                bool activeCleared = !wasActive || service.SaveAssetRegInfo();
                if (!activeCleared)
                {
                    return ActionWriteResult.Failure(
                        displayName + " definition was deleted, but the cleared active setting could not be saved.",
                        new
                        {
                            assetType,
                            name,
                            deleted = true,
                            wasActive,
                            activeCleared
                        });
                }

                return ActionWriteResult.Success(
                    displayName + " definition deleted.",
                    new
                    {
                        assetType,
                        name,
                        deleted = true,
                        wasActive,
                        activeCleared
                    });
            });
    }

    /// <summary>
    /// A scoring save edits only the scoring fields of an existing definition, on a copy, and
    /// writes it back to the definition's JSON file.
    /// </summary>
    private static ActionContext ResolveScoringSave(AssetService service, JsonElement args, bool isCof)
    {
        string capabilityId = isCof
            ? "asset.cof.scoring.save"
            : "asset.lof.scoring.save";
        ArgumentValidationError? envelopeError = isCof ? AssetLofActionArguments.ValidateCofName(args, out string envelopeLookupName) : AssetLofActionArguments.ValidateName(args, out envelopeLookupName);
        // As in the definition save, a missing name replaces the validator's message with the
        // plain "name is required" text.
        if (envelopeError is not null) return ActionContext.Invalid(capabilityId, string.IsNullOrWhiteSpace(envelopeLookupName) ? "LOF/COF scoring name is required." : envelopeError.Message, envelopeError);
        if (!TryGetLofCofName(args, isCof, out string lookupName) || string.IsNullOrWhiteSpace(lookupName))
        {
            return ActionContext.Invalid(isCof ? "asset.cof.scoring.save" : "asset.lof.scoring.save", "LOF/COF scoring name is required.");
        }

        ActionContext? invalidContext = ValidateAnalysisName(capabilityId, lookupName);
        if (invalidContext is not null)
        {
            return invalidContext;
        }

        COFItemInfo? existing = isCof ? service.GetCOFInfo(lookupName) : service.GetLOFInfo(lookupName);
        // Scoring saves only edit definitions that already exist. Unlike the definition save, they
        // never create a new one.
        if (existing is null)
        {
            return ActionContext.Invalid(capabilityId, (isCof ? "COF" : "LOF") + " definition '" + lookupName + "' does not exist.");
        }

        // The stored definition is copied before editing, so the cache keeps its scoring until the
        // save succeeds.
        COFItemInfo item = Clone(existing)!;
        ArgumentValidationError? valueError = isCof ? AssetLofActionArguments.ValidateCofSaveFields(args, false) : AssetLofActionArguments.ValidateSaveFields(args, false);
        if (valueError is not null) return ActionContext.Invalid(capabilityId, valueError.Message, valueError);
        // Only the scoring keys are applied here. Other definition fields in the request, such as
        // fieldName or weight, are ignored.
        ApplyScoring(args, item);
        // The path is built from the copied definition's name, which ApplyScoring does not change.
        if (!TryResolveAssetAnalysisPath(service, isCof ? AssetNameType.COF : AssetNameType.LOF, item.Name, capabilityId, out string targetPath, out ActionContext? writeContext))
        {
            return writeContext!;
        }

        return new ActionContext(
            Preview(
                capabilityId,
                item.Name,
                targetPath,
                "updates scoring classes",
                "writes " + (isCof ? "COF" : "LOF") + " definition JSON"),
            () =>
                service.SaveLOFCOFInfoToDB(isCof, item)
                    ? ActionWriteResult.Success((isCof ? "COF" : "LOF") + " scoring saved.")
                    : ActionWriteResult.Failure("Could not save " + (isCof ? "COF" : "LOF") + " scoring."));
    }

    /// <summary>
    /// Replaces a definition's classes with evenly spaced breakers between a minimum and a maximum.
    /// Each number comes from one of two keys, and min, max and the class count are checked before
    /// any class is built.
    /// </summary>
    private static ActionContext ResolveScoringValueRangeApply(AssetService service, JsonElement args, bool isCof)
    {
        string capabilityId = isCof ? "asset.cof.scoring.valueRange.apply" : "asset.lof.scoring.valueRange.apply";
        ArgumentValidationError? envelopeError = isCof ? AssetLofActionArguments.ValidateCofName(args, out string envelopeLookupName) : AssetLofActionArguments.ValidateName(args, out envelopeLookupName);
        if (envelopeError is not null) return ActionContext.Invalid(capabilityId, string.IsNullOrWhiteSpace(envelopeLookupName) ? "LOF/COF scoring name is required." : envelopeError.Message, envelopeError);
        if (!TryGetLofCofName(args, isCof, out string lookupName) || string.IsNullOrWhiteSpace(lookupName))
        {
            return ActionContext.Invalid(capabilityId, "LOF/COF scoring name is required.");
        }

        ActionContext? invalidContext = ValidateAnalysisName(capabilityId, lookupName);
        if (invalidContext is not null)
        {
            return invalidContext;
        }

        COFItemInfo? existing = isCof ? service.GetCOFInfo(lookupName) : service.GetLOFInfo(lookupName);
        if (existing is null)
        {
            return ActionContext.Invalid(capabilityId, (isCof ? "COF" : "LOF") + " definition '" + lookupName + "' does not exist.");
        }

        // Ranges are rebuilt only for scoring that is not unique-value. The check uses the stored
        // definition, not any uniqueValue in the request.
        if (existing.UniqueValue)
        {
            return ActionContext.Invalid(capabilityId, "Value range applies only to non-unique-value scoring.");
        }

        ArgumentValidationError? rangeError = isCof ? AssetLofActionArguments.ValidateCofRangeEnvelope(args) : AssetLofActionArguments.ValidateRangeEnvelope(args);
        if (rangeError is not null) return ActionContext.Invalid(capabilityId, rangeError.Message, rangeError);
        // The second key is tried when the first is missing or does not parse. For example,
        // {"min": "abc", "minimum": 3} gives a minimum of 3.
        if (!TryGetDouble(args, "min", out double min) && !TryGetDouble(args, "minimum", out min))
        {
            return ActionContext.Invalid(capabilityId, "Value range minimum is required.", AssetLofActionArguments.RangeFailure(args, "min", "minimum", "Value range minimum is required.", "number or invariant floating-point text"));
        }

        if (!TryGetDouble(args, "max", out double max) && !TryGetDouble(args, "maximum", out max))
        {
            return ActionContext.Invalid(capabilityId, "Value range maximum is required.", AssetLofActionArguments.RangeFailure(args, "max", "maximum", "Value range maximum is required.", "number or invariant floating-point text"));
        }

        // An equal min and max is rejected as well, because it would give a zero step.
        if (min >= max)
        {
            return ActionContext.Invalid(capabilityId, "Invalid value range.", AssetLofActionArguments.RangeFailure(args, "max", "maximum", "Invalid value range.", "maximum greater than minimum", true));
        }

        // The count can also come from "classes". Here it is read only as a number, not as the
        // class array that the scoring save accepts.
        if (!TryGetDouble(args, "classCount", out double countRaw) && !TryGetDouble(args, "classes", out countRaw))
        {
            return ActionContext.Invalid(capabilityId, "Value range classCount is required.", AssetLofActionArguments.RangeFailure(args, "classCount", "classes", "Value range classCount is required.", "number or invariant floating-point text"));
        }

        // The count may arrive as a double or as text. It is accepted only if it is within 1e-7 of
        // its Int32 cast, so 3.00000001 becomes 3 and 3.5 is rejected.
        int classCount = (int)countRaw;
        if (Math.Abs(countRaw - classCount) > 0.0000001)
        {
            return ActionContext.Invalid(capabilityId, "Value range classCount must be an integer.", AssetLofActionArguments.RangeFailure(args, "classCount", "classes", "Value range classCount must be an integer.", "count within 1e-7 of its Int32 cast", true));
        }

        // A single class would make the breaker step divide by zero.
        if (classCount < 2)
        {
            return ActionContext.Invalid(capabilityId, "Invalid number of classes.", AssetLofActionArguments.RangeFailure(args, "classCount", "classes", "Invalid number of classes.", "at least two classes", true));
        }

        // The copy is rebuilt in full by ApplyValueRange, so any classes already on the stored
        // definition are replaced.
        COFItemInfo item = Clone(existing)!;
        ApplyValueRange(item, min, max, classCount);
        if (!TryResolveAssetAnalysisPath(service, isCof ? AssetNameType.COF : AssetNameType.LOF, item.Name, capabilityId, out string targetPath, out ActionContext? writeContext))
        {
            return writeContext!;
        }

        return new ActionContext(
            Preview(
                capabilityId,
                item.Name,
                targetPath,
                "rebuilds scoring classes from value range",
                "writes " + (isCof ? "COF" : "LOF") + " definition JSON"),
            () =>
                service.SaveLOFCOFInfoToDB(isCof, item)
                    ? ActionWriteResult.Success((isCof ? "COF" : "LOF") + " value range scoring saved.")
                    : ActionWriteResult.Failure("Could not save " + (isCof ? "COF" : "LOF") + " value range scoring."));
    }

    /// <summary>
    /// A risk definition is created or edited on a copy, new definitions are seeded from the
    /// project settings, the request fields are applied, and the final name is checked again before
    /// the path is resolved.
    /// </summary>
    private static ActionContext ResolveRiskDefinitionSave(AssetService service, JsonElement args)
    {
        ArgumentValidationError? envelopeError = AssetRiskActionArguments.ValidateName(args, out string lookupName);
        if (envelopeError is not null) return ActionContext.Invalid("asset.risk.definition.save", string.IsNullOrWhiteSpace(lookupName) ? "Risk definition name is required." : envelopeError.Message, envelopeError);
        ActionContext? invalidContext = ValidateAnalysisName("asset.risk.definition.save", lookupName);
        if (invalidContext is not null)
        {
            return invalidContext;
        }

        // A null lookup clones to null, and that makes this a new definition.
        RiskInfo? existing = Clone(service.GetRiskInfo(lookupName));
        RiskInfo risk = existing ?? new RiskInfo { Name = lookupName };
        // Only a new risk definition takes the project's settings. An existing one keeps its own
        // values, and the request arguments are applied on top.
        if (existing is null)
        {
            risk.CopyProjectSettings(service.AssetRegInfo);
        }

        ArgumentValidationError? fieldError = AssetRiskActionArguments.ValidateSaveFields(args);
        if (fieldError is not null) return ActionContext.Invalid("asset.risk.definition.save", fieldError.Message, fieldError);
        ApplyRiskDefinition(args, risk);
        // The name is checked again after the fields are applied, because the target path is built
        // from risk.Name.
        invalidContext = ValidateAnalysisName("asset.risk.definition.save", risk.Name);
        if (invalidContext is not null)
        {
            return invalidContext;
        }

        // Risk definitions resolve under the active asset type, through the overload without an
        // explicit type.
        if (!TryResolveAssetAnalysisPath(service, AssetNameType.Risk, risk.Name, "asset.risk.definition.save", out string targetPath, out ActionContext? writeContext))
        {
            return writeContext!;
        }

        return new ActionContext(
            Preview("asset.risk.definition.save", risk.Name, targetPath, "writes risk definition JSON"),
            () =>
                service.SaveRiskInfoToDB(risk, false)
                    ? ActionWriteResult.Success("Risk definition saved.")
                    : ActionWriteResult.Failure("Could not save risk definition."));
    }

    /// <summary>
    /// Applies every definition field the request supplies. Absent keys leave the copy's values,
    /// and unrecognized enum text sets the given fallback.
    /// </summary>
    private static void ApplyCofItem(JsonElement args, COFItemInfo item)
    {
        ApplyString(args, "comment", value => item.Comment = value);
        ApplyBool(args, "enable", value => item.Enable = value);
        ApplyFloat(args, "weight", value => item.Weight = value);
        ApplyEnum(args, "cofType", value => item.COFType = value, COFType.Numeric);
        ApplyString(args, "fieldName", value => item.FieldName = value);
        ApplyString(args, "layerName", value => item.LayerName = value);
        ApplyString(args, "layerFieldName", value => item.LayerFieldName = value);
        ApplyString(args, "idField", value => item.IDField = value);
        ApplyString(args, "whereClause", value => item.WhereClause = value);
        ApplyFloat(args, "maxDistance", value => item.MaxDistance = value);
        ApplyBool(args, "uniqueValue", value => item.UniqueValue = value);
        ApplyInt(args, "defaultScore", value => item.DefaultScore = value);
        ApplyInt(args, "timeStep", value => item.TimeStep = value);
        ApplyEnum(args, "scope", value => item.Scope = value, RiskScope.Overall);
        ApplyString(args, "savedSelection", value => item.SavedSelection = value);
        ApplyString(args, "savedQuery", value => item.SavedQuery = value);
        // Both list keys go through SetSourceNameList, and peakSourceNames is applied after
        // sourceNames.
        ApplyStringList(args, "sourceNames", value => item.SetSourceNameList(value!));
        ApplyStringList(args, "peakSourceNames", value => item.SetSourceNameList(value!));
        // uniqueValue and defaultScore are applied again here from the same arguments, so their
        // values do not change.
        ApplyScoring(args, item);
    }

    /// <summary>
    /// Reads the LOF or COF dataset ID. A blank or missing ID gives an empty name and returns
    /// false.
    /// </summary>
    private static bool TryGetLofCofName(JsonElement args, bool isCof, out string name)
    {
        name = AssetAnalysisNameArguments.GetDatasetId(args, isCof ? "cof" : "lof") ?? string.Empty;
        return !string.IsNullOrWhiteSpace(name);
    }

    /// <summary>
    /// Shared by the definition save and the scoring save. Each scalar key is applied only when
    /// present.
    /// </summary>
    private static void ApplyScoring(JsonElement args, COFItemInfo item)
    {
        ApplyBool(args, "uniqueValue", value => item.UniqueValue = value);
        ApplyInt(args, "defaultScore", value => item.DefaultScore = value);
        ApplyBool(args, "applyNullValue", value => item.ApplyNullValue = value);
        ApplyFloat(args, "nullValueScore", value => item.NullValueScore = value);
        if (TryGetProperty(args, "classes", out JsonElement classesElement) && classesElement.ValueKind == JsonValueKind.Array)
        {
            // A classes array replaces the whole list. SEQ is renumbered from 1 in array order,
            // and each class gets the owning item's ID. When the array is absent, the current
            // classes are kept.
            item.Classes = classesElement.EnumerateArray().Select(ParseClass).ToList();
            for (int i = 0; i < item.Classes.Count; i++)
            {
                item.Classes[i].SEQ = i + 1;
                // Each class takes the owning item's ID as text, so replaced classes always point
                // to the item they are saved with.
                item.Classes[i].ID = item.ID.ToString();
            }
        }
    }

    private static void ApplyValueRange(COFItemInfo item, double min, double max, int classCount)
    {
        // Breaker precision comes from max alone. For example, max 12.5 gives 1 decimal place, and
        // max 100 gives 0.
        int decimalPlaces = GetDecimalPlaces(max);
        // Breakers are spread evenly from min up to and including max. This is why classCount must
        // be at least 2. With min 0, max 100 and 5 classes, delta is 25, the breakers are 0, 25,
        // 50, 75 and 100, and the labels run "<0" to "<100".
        double delta = (max - min) / (classCount - 1);
        item.Classes = new List<ClassInfo>();
        for (int i = 1; i <= classCount; i++)
        {
            // Integer division gives scores on a 0–10 scale. Five classes score 2, 4, 6, 8 and 10,
            // and three classes score 3, 6 and 10. For the date field type the order is reversed,
            // so five classes score 10, 8, 6, 4 and 2.
            int score = item.FieldType == ArcGisDateFieldType
                ? (classCount - i + 1) * 10 / classCount
                : i * 10 / classCount;
            if (score < 0)
            {
                score = 0;
            }

            if (score > 10)
            {
                score = 10;
            }

            // Each breaker is rounded to the decimal places of max. For example, min 0, max 1.5
            // and 4 classes give delta 0.5 and breakers 0, 0.5, 1 and 1.5.
            double breaker = Math.Round(min + (i - 1) * delta, decimalPlaces);
            item.Classes.Add(new ClassInfo
            {
                ID = item.ID.ToString(),
                SEQ = i,
                Score = score,
                Breaker = breaker,
                Label = "<" + breaker
            });
        }
    }

    /// <summary>
    /// Counts the digits after the invariant decimal point. For example, 12.25 gives "12.25", which
    /// gives 2; 100 gives 0.
    /// </summary>
    private static int GetDecimalPlaces(double value)
    {
        string text = value.ToString(CultureInfo.InvariantCulture);
        int index = text.IndexOf('.');
        return index < 0 ? 0 : text.Length - index - 1;
    }

    /// <summary>
    /// Applies the supplied risk fields in a fixed order. Several fields accept either a number or
    /// a name, and the named form is applied second.
    /// </summary>
    private static void ApplyRiskDefinition(JsonElement args, RiskInfo risk)
    {
        ApplyString(args, "comment", value => risk.Comment = value);
        ApplyEnum(args, "riskScope", value => risk.RiskScope = value, RiskScope.Overall);
        ApplyString(args, "savedSelection", value => risk.SavedSelection = value);
        ApplyString(args, "savedQuery", value => risk.SavedQuery = value);
        ApplyInt(args, "lofDataSource", value => risk.LOFDataSource = value);
        // A string value overrides whatever ApplyInt just set. "ML" in any case or punctuation
        // gives 0, and every other string gives 1, even "2", which ApplyInt had already stored as
        // 2. A JSON number keeps its ApplyInt value.
        if (TryGetProperty(args, "lofDataSource", out JsonElement dataSourceElement) &&
            dataSourceElement.ValueKind == JsonValueKind.String &&
            TryGetString(args, "lofDataSource", out string dataSource))
        {
            risk.LOFDataSource = Normalize(dataSource) == "ml" ? 0 : 1;
        }

        ApplyBool(args, "lofUsePeakValue", value => risk.LOFUsePeakValue = value);
        ApplyBool(args, "cofUsePeakValue", value => risk.COFUsePeakValue = value);
        ApplyInt(args, "riskCalculationMethod", value => risk.RiskCaculationMethod = value);
        // TryGetString also succeeds for JSON numbers and returns their text, such as "1". That
        // text matches no name, so the default arm keeps the numeric value ApplyInt set.
        if (TryGetString(args, "riskCalculationMethod", out string rawMethod))
        {
            risk.RiskCaculationMethod = Normalize(rawMethod) switch
            {
                "normalization" => 0,
                "classification" => 1,
                "riskrating" => 2,
                _ => risk.RiskCaculationMethod
            };
        }

        // The matrix type follows the same pattern as the calculation method: a number sets it
        // through ApplyInt, and a known name overrides that value.
        ApplyInt(args, "riskMatrixType", value => risk.RiskMatrixType = value);
        if (TryGetString(args, "riskMatrixType", out string rawMatrix))
        {
            // After Normalize, "3 x 3" and "3X3" both become "3x3". Unknown text leaves the
            // current value unchanged.
            risk.RiskMatrixType = Normalize(rawMatrix) switch
            {
                "3x3" => 0,
                "4x4" => 1,
                "5x5" => 2,
                _ => risk.RiskMatrixType
            };
        }

        // A list is replaced only when its key holds an array, and blank entries are dropped.
        ApplyStringList(args, "lofItems", value => risk.LOFList = value);
        ApplyStringList(args, "cofItems", value => risk.COFList = value);
        ApplyBool(args, "dividedByValue", value => risk.DividedByValue = value);
        // Each group is a nested object. Only the keys present in it are applied, so
        // {"lofDividers": {"low": 2}} changes only LOFLowDivider.
        ApplyNumberGroup(args, "lofDividers", ("veryLow", value => risk.LOFVeryLowDivider = value), ("low", value => risk.LOFLowDivider = value), ("high", value => risk.LOFHighDivider = value), ("veryHigh", value => risk.LOFVeryHighDivider = value));
        ApplyNumberGroup(args, "cofDividers", ("veryLow", value => risk.COFVeryLowDivider = value), ("low", value => risk.COFLowDivider = value), ("high", value => risk.COFHighDivider = value), ("veryHigh", value => risk.COFVeryHighDivider = value));
        ApplyNumberGroup(args, "lofBreakers", ("veryLow", value => risk.LOFVeryLowBreaker = value), ("low", value => risk.LOFLowBreaker = value), ("high", value => risk.LOFHighBreaker = value), ("veryHigh", value => risk.LOFVeryHighBreaker = value));
        ApplyNumberGroup(args, "cofBreakers", ("veryLow", value => risk.COFVeryLowBreaker = value), ("low", value => risk.COFLowBreaker = value), ("high", value => risk.COFHighBreaker = value), ("veryHigh", value => risk.COFVeryHighBreaker = value));
        ApplyBool(args, "applyRiskWeighting", value => risk.ApplyRiskWeighting = value);
        ApplyDouble(args, "lofTotalWeighting", value => risk.LOFTotalWeighting = value);
        ApplyDouble(args, "cofTotalWeighting", value => risk.COFTotalWeighting = value);
        ApplyBool(args, "riskRatingUseAbsoluteValues", value => risk.RiskRatingUseAbsoluteValues = value);
        // Category and breaker slots 1 to 4 map in order to extreme, high, medium and low.
        ApplyNumberGroup(args, "riskCategories", ("extreme", value => risk.RiskCategory1 = value), ("high", value => risk.RiskCategory2 = value), ("medium", value => risk.RiskCategory3 = value), ("low", value => risk.RiskCategory4 = value));
        ApplyNumberGroup(args, "riskBreakers", ("extreme", value => risk.RiskBreaker1 = value), ("high", value => risk.RiskBreaker2 = value), ("medium", value => risk.RiskBreaker3 = value), ("low", value => risk.RiskBreaker4 = value));
        // A rows array replaces the whole matrix, and IDs are renumbered from 1 in array order.
        // Without rows, an existing matrix is kept and the seed is used only when there is none.
        if (TryGetProperty(args, "riskMatrixRows", out JsonElement rowsElement) && rowsElement.ValueKind == JsonValueKind.Array)
        {
            risk.RiskMatrices = rowsElement.EnumerateArray().Select((element, index) => ParseRiskMatrix(element, index)).ToList();
        }
        else
        {
            risk.RiskMatrices ??= RiskMatrix.GetRiskMatrixSeed();
        }
    }

    /// <summary>
    /// Builds one class from an array entry. Keys that are absent keep the defaults of a new
    /// ClassInfo, and SEQ and ID are set by the caller.
    /// </summary>
    private static ClassInfo ParseClass(JsonElement element)
    {
        var info = new ClassInfo();
        ApplyFloat(element, "score", value => info.Score = value);
        ApplyString(element, "class", value => info.Class = value);
        ApplyDouble(element, "breaker", value => info.Breaker = value);
        ApplyString(element, "label", value => info.Label = value);
        ApplyDouble(element, "amount", value => info.Amount = value);
        return info;
    }

    /// <summary>
    /// The row ID comes from the position in the array, so the first row gets 1. Each LOF column
    /// takes its own level as the fallback for unrecognized text.
    /// </summary>
    private static RiskMatrix ParseRiskMatrix(JsonElement element, int index)
    {
        var matrix = new RiskMatrix { ID = index + 1 };
        ApplyString(element, "cofLevel", value => matrix.COFLevel = value);
        ApplyEnum(element, "veryLowLof", value => matrix.VeryLowLOF = value, RiskLevel.VeryLow);
        ApplyEnum(element, "lowLof", value => matrix.LowLOF = value, RiskLevel.Low);
        ApplyEnum(element, "mediumLof", value => matrix.MediumLOF = value, RiskLevel.Medium);
        ApplyEnum(element, "highLof", value => matrix.HighLOF = value, RiskLevel.High);
        ApplyEnum(element, "veryHighLof", value => matrix.VeryHighLOF = value, RiskLevel.VeryHigh);
        return matrix;
    }

    /// <summary>
    /// Builds the basic preview. Action and SourcePaths are not set here; the MDB import sets
    /// SourcePaths afterward.
    /// </summary>
    private static AssetAnalysisDirectActionPreview Preview(
        string capabilityId,
        string targetName,
        string targetPath,
        params string[] sideEffects)
    {
        return new AssetAnalysisDirectActionPreview
        {
            CapabilityId = capabilityId,
            TargetName = targetName,
            TargetPath = targetPath,
            SideEffects = sideEffects
        };
    }

    private static bool TryResolveAssetAnalysisPath(
        AssetService service,
        AssetNameType nameType,
        string name,
        string capabilityId,
        out string targetPath,
        out ActionContext? invalid)
    {
        // This overload always uses the active asset type. LOF, COF and risk definitions resolve
        // through here; inspection and rehab pass an explicit asset type.
        string directoryPath = service.GetAssetDataPath(service.AssetRegInfo.GetActiveAssetType(), nameType, false);
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            targetPath = string.Empty;
            invalid = ActionContext.Invalid(capabilityId, "Asset data path or project folder is required to save asset analysis definition.");
            return false;
        }

        // Both sides are made absolute first, so ".." segments in the name are collapsed before
        // the containment test.
        string directory = Path.GetFullPath(directoryPath);
        string candidate = Path.GetFullPath(Path.Combine(directory, name + ".json"));
        // A separator is added before the prefix test so that a sibling folder cannot pass. For
        // example, with folder C:\p\Risk, the name "..\Risk2\a" resolves to C:\p\Risk2\a.json.
        // That path does not start with "C:\p\Risk\", so it is rejected.
        string directoryWithSeparator = Path.EndsInDirectorySeparator(directory)
            ? directory
            : directory + Path.DirectorySeparatorChar;
        if (!candidate.StartsWith(directoryWithSeparator, StringComparison.OrdinalIgnoreCase))
        {
            targetPath = string.Empty;
            invalid = ActionContext.Invalid(capabilityId, "Asset analysis name resolves outside the project analysis folder.");
            return false;
        }

        targetPath = candidate;
        invalid = null;
        return true;
    }

    /// <summary>
    /// Applies the same containment rules as the other overload, but against the folder for the
    /// given asset type. Inspection and rehab actions use this one.
    /// </summary>
    private static bool TryResolveAssetAnalysisPath(
        AssetService service,
        int assetType,
        AssetNameType nameType,
        string name,
        string capabilityId,
        out string targetPath,
        out ActionContext? invalid)
    {
        string directoryPath = service.GetAssetDataPath(assetType, nameType, false);
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            targetPath = string.Empty;
            invalid = ActionContext.Invalid(capabilityId, "Asset data path or project folder is required to save asset analysis definition.");
            return false;
        }

        string directory = Path.GetFullPath(directoryPath);
        string candidate = Path.GetFullPath(Path.Combine(directory, name + ".json"));
        string directoryWithSeparator = Path.EndsInDirectorySeparator(directory)
            ? directory
            : directory + Path.DirectorySeparatorChar;
        // The prefix test ignores case, so a folder spelled with different case is still treated
        // as containing the candidate.
        if (!candidate.StartsWith(directoryWithSeparator, StringComparison.OrdinalIgnoreCase))
        {
            targetPath = string.Empty;
            invalid = ActionContext.Invalid(capabilityId, "Asset analysis name resolves outside the project analysis folder.");
            return false;
        }

        targetPath = candidate;
        invalid = null;
        return true;
    }

    /// <summary>
    /// Returns null when every path passes. Otherwise it returns an invalid context whose details
    /// point at the failing argument and index.
    /// </summary>
    private static ActionContext? ValidateMdbPaths(
        string capabilityId,
        List<string> sourcePaths,
        JsonElement arguments,
        bool usedList)
    {
        if (sourcePaths.Count < 1)
        {
            return ActionContext.Invalid(capabilityId, "At least one MDB path is required.", AssetInspectionImportArguments.DescribeMdbFailure(arguments, usedList, -1, null, "missing", "At least one MDB path is required."));
        }

        int index = -1;
        // The checks run in order: blank, not rooted, wrong extension, missing file. The first
        // failing path stops validation, and its list index is reported. An empty list reports
        // index -1.
        foreach (string path in sourcePaths)
        {
            index++;
            if (string.IsNullOrWhiteSpace(path))
            {
                return ActionContext.Invalid(capabilityId, "MDB path cannot be empty.", AssetInspectionImportArguments.DescribeMdbFailure(arguments, usedList, index, path, "empty", "MDB path cannot be empty."));
            }

            if (!Path.IsPathRooted(path))
            {
                return ActionContext.Invalid(capabilityId, "MDB path must be an absolute local path.", AssetInspectionImportArguments.DescribeMdbFailure(arguments, usedList, index, path, "invalidValue", "MDB path must be an absolute local path."));
            }

            // The extension check ignores case, so "C:\data\A.MDB" is accepted.
            if (!string.Equals(Path.GetExtension(path), ".mdb", StringComparison.OrdinalIgnoreCase))
            {
                return ActionContext.Invalid(capabilityId, "MDB path must use the .mdb extension.", AssetInspectionImportArguments.DescribeMdbFailure(arguments, usedList, index, path, "invalidValue", "MDB path must use the .mdb extension."));
            }

            if (!File.Exists(path))
            {
                return ActionContext.Invalid(capabilityId, "MDB file does not exist: " + path, AssetInspectionImportArguments.DescribeMdbFailure(arguments, usedList, index, path, "notFound", "MDB file does not exist: " + path));
            }
        }

        return null;
    }

    /// <summary>
    /// Turns an unsafe-name reason into an invalid context. A null reason means the name may be
    /// used in a path.
    /// </summary>
    private static ActionContext? ValidateAnalysisName(string capabilityId, string name)
    {
        string reason = AssetAnalysisNameArguments.GetUnsafeDatasetIdReason(name);
        return reason is null ? null : ActionContext.Invalid(capabilityId, reason);
    }

    /// <summary>
    /// Used only by GetAvailability. The resolvers check the real folder through GetAssetDataPath.
    /// </summary>
    private static bool CanResolveAssetDataPath(AssetService service)
    {
        // A configured asset data path is enough. Otherwise the project folder must resolve.
        if (!string.IsNullOrWhiteSpace(service.AssetRegInfo.AssetDataPath))
        {
            return true;
        }

        ProjectService? projectService = ProjectService.GetInstance();
        return projectService is not null && !string.IsNullOrWhiteSpace(projectService.GetProjectFolder(false));
    }

    private static string SafeProjectKey(ProjectService projectService)
    {
        try
        {
            // Any exception from the key lookup is treated as no key, so callers see the same
            // "project key is required" failure.
            return projectService.GetProjectKey();
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Only what Newtonsoft serializes survives the copy, so the copy is a new object graph with no
    /// shared references.
    /// </summary>
    private static T? Clone<T>(T? source)
    {
        // Deep copy by a Newtonsoft round trip. A null source gives default.
        return source is null
            ? default
            : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
    }

    /// <summary>
    /// Scans the properties in order. A non-object element, such as a missing argument block,
    /// returns false for every name.
    /// </summary>
    private static bool TryGetProperty(JsonElement element, string propertyName, out JsonElement value)
    {
        if (element.ValueKind == JsonValueKind.Object)
        {
            foreach (JsonProperty property in element.EnumerateObject())
            {
                // Property names match without regard to case. When several names differ only in
                // case, the first one in the object wins.
                if (string.Equals(property.Name, propertyName, StringComparison.OrdinalIgnoreCase))
                {
                    value = property.Value;
                    return true;
                }
            }
        }

        value = default;
        return false;
    }

    private static bool TryGetString(JsonElement element, string propertyName, out string value)
    {
        if (TryGetProperty(element, propertyName, out JsonElement property))
        {
            // Non-string values return their raw JSON text, so a number such as 5 becomes "5".
            value = property.ValueKind == JsonValueKind.String ? property.GetString() ?? string.Empty : property.ToString();
            return true;
        }

        value = string.Empty;
        return false;
    }

    private static void ApplyString(JsonElement element, string propertyName, Action<string> apply)
    {
        if (TryGetString(element, propertyName, out string value))
        {
            apply(value);
        }
    }

    private static void ApplyBool(JsonElement element, string propertyName, Action<bool> apply)
    {
        if (!TryGetProperty(element, propertyName, out JsonElement value))
        {
            return;
        }

        // A JSON boolean or text that bool.TryParse accepts, such as "TRUE", is applied. Anything
        // else is ignored, and the current value stays.
        if (value.ValueKind == JsonValueKind.True || value.ValueKind == JsonValueKind.False)
        {
            apply(value.GetBoolean());
        }
        else if (bool.TryParse(value.ToString(), out bool parsed))
        {
            apply(parsed);
        }
    }

    private static void ApplyInt(JsonElement element, string propertyName, Action<int> apply)
    {
        // The cast truncates toward zero, so 2.9 becomes 2 and -2.9 becomes -2.
        if (TryGetDouble(element, propertyName, out double value))
        {
            apply((int)value);
        }
    }

    private static void ApplyFloat(JsonElement element, string propertyName, Action<float> apply)
    {
        if (TryGetDouble(element, propertyName, out double value))
        {
            // Narrowing to float can drop precision; for example, 0.1 is stored as the nearest
            // float value.
            apply((float)value);
        }
    }

    private static void ApplyDouble(JsonElement element, string propertyName, Action<double> apply)
    {
        if (TryGetDouble(element, propertyName, out double value))
        {
            apply(value);
        }
    }

    /// <summary>
    /// NumberStyles.Float also accepts exponents, so "1e3" reads as 1000.
    /// </summary>
    private static bool TryGetDouble(JsonElement element, string propertyName, out double value)
    {
        // && binds tighter than ||. A JSON number is read directly, and anything else falls back
        // to invariant parsing of its text. So 2.5 and "2.5" are accepted, while "2,5" is not.
        if (TryGetProperty(element, propertyName, out JsonElement property) &&
            (property.ValueKind == JsonValueKind.Number && property.TryGetDouble(out value) ||
             double.TryParse(property.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value)))
        {
            return true;
        }

        value = 0;
        return false;
    }

    /// <summary>
    /// Sets an enum from a number or a name. Missing and blank values are ignored, defined numbers
    /// and matching names are applied, and any other text applies the fallback.
    /// </summary>
    private static void ApplyEnum<TEnum>(JsonElement element, string propertyName, Action<TEnum> apply, TEnum fallback)
        where TEnum : struct, Enum
    {
        if (!TryGetString(element, propertyName, out string raw) || string.IsNullOrWhiteSpace(raw))
        {
            return;
        }

        // A number is accepted only if it is a defined member. Otherwise the text is matched
        // against member names after Normalize, so "very_high" matches VeryHigh.
        if (int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out int numeric) &&
            Enum.IsDefined(typeof(TEnum), numeric))
        {
            apply((TEnum)Enum.ToObject(typeof(TEnum), numeric));
            return;
        }

        string wanted = Normalize(raw);
        foreach (string name in Enum.GetNames<TEnum>())
        {
            if (Normalize(name) == wanted)
            {
                apply(Enum.Parse<TEnum>(name));
                return;
            }
        }

        // Unrecognized non-blank text sets the fallback rather than leaving the value unchanged.
        // Missing or blank text changes nothing.
        apply(fallback);
    }

    private static void ApplyStringList(JsonElement element, string propertyName, Action<List<string>?> apply)
    {
        if (!TryGetProperty(element, propertyName, out JsonElement value) || value.ValueKind != JsonValueKind.Array)
        {
            return;
        }

        // Blank entries are dropped. An empty array still applies an empty list, while a non-array
        // value changes nothing.
        apply(value.EnumerateArray()
            .Select(item => item.ValueKind == JsonValueKind.String ? item.GetString() ?? string.Empty : item.ToString())
            .Where(item => !string.IsNullOrWhiteSpace(item))
            .ToList());
    }

    /// <summary>
    /// Unlike ApplyStringList, this also accepts one delimited string. Any other value kind gives
    /// an empty list.
    /// </summary>
    private static List<string> GetStringList(JsonElement element, string propertyName)
    {
        var result = new List<string>();
        if (!TryGetProperty(element, propertyName, out JsonElement value))
        {
            return result;
        }

        if (value.ValueKind == JsonValueKind.Array)
        {
            // Array entries are kept as they are, without trimming, while entries split from a
            // string are trimmed.
            result.AddRange(value.EnumerateArray()
                .Select(item => item.ValueKind == JsonValueKind.String ? item.GetString() ?? string.Empty : item.ToString())
                .Where(item => !string.IsNullOrWhiteSpace(item)));
            return result;
        }

        if (value.ValueKind == JsonValueKind.String)
        {
            // For example, "C:\a.mdb; C:\b.mdb" yields two trimmed paths.
            result.AddRange((value.GetString() ?? string.Empty)
                .Split(new[] { ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(item => item.Trim())
                .Where(item => !string.IsNullOrWhiteSpace(item)));
        }

        return result;
    }

    /// <summary>
    /// The comparison runs on normalized text, so "Man-Hole" and "JUNCTION" both count as manholes.
    /// </summary>
    private static bool IsManholeAssetKind(string assetKind)
    {
        return Normalize(assetKind) switch
        {
            "manhole" or "junction" => true,
            _ => false
        };
    }

    private static void ApplyNumberGroup(JsonElement element, string propertyName, params (string Name, Action<double> Apply)[] entries)
    {
        // A group that is missing or not an object changes nothing.
        if (!TryGetProperty(element, propertyName, out JsonElement nested) || nested.ValueKind != JsonValueKind.Object)
        {
            return;
        }

        foreach ((string name, Action<double> apply) in entries)
        {
            ApplyDouble(nested, name, apply);
        }
    }

    private static string Normalize(string value)
    {
        // Only letters and digits are kept, lower-cased. For example, "Risk-Rating" becomes
        // "riskrating" and "3 x 3" becomes "3x3".
        return new string(value.Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
    }

    /// <summary>
    /// This is the outcome of one execute delegate. Run turns a failure into a not-ready result and
    /// combines PostRun with the observer's message on success.
    /// </summary>
    private sealed record ActionWriteResult(
        bool Succeeded,
        string Message,
        object? Details = null,
        string PostRun = "")
    {
        public static ActionWriteResult Success(
            string message,
            object? details = null,
            string postRun = "")
        {
            return new ActionWriteResult(true, message, details, postRun);
        }

        /// <summary>
        /// Failures never carry a post-run message.
        /// </summary>
        public static ActionWriteResult Failure(string message, object? details = null)
        {
            return new ActionWriteResult(false, message, details);
        }
    }

    /// <summary>
    /// Exactly one of Result and the execute delegate is set. An invalid context carries a
    /// not-ready result, and its Execute only fails.
    /// </summary>
    private sealed class ActionContext
    {
        /// <summary>
        /// Null only for an invalid context, and Execute then returns a failure without calling
        /// anything.
        /// </summary>
        private readonly Func<ActionWriteResult>? _execute;

        public ActionContext(AssetAnalysisDirectActionPreview preview, Func<ActionWriteResult> execute)
        {
            Preview = preview;
            _execute = execute;
            // Binding the context to its own preview is what lets Run get this exact plan back
            // from the approved preview. Every name, path and argument that Execute uses was
            // captured when the plan was resolved, so Run never reads the request arguments again.
            preview.PreparedExecution = this;
        }

        /// <summary>
        /// This preview never gets PreparedExecution set. If it ever reached Run, the type check
        /// there would return the "plan is unavailable" result.
        /// </summary>
        private ActionContext(ActionResult result)
        {
            Result = result;
            Preview = new AssetAnalysisDirectActionPreview();
        }

        public AssetAnalysisDirectActionPreview Preview { get; }

        public ActionResult? Result { get; }

        /// <summary>
        /// A context is valid exactly when it has no stored result, that is, when it was built with
        /// a delegate.
        /// </summary>
        public bool IsValid => Result is null;

        public ActionWriteResult Execute()
        {
            return _execute is null
                ? ActionWriteResult.Failure("Asset analysis action is not executable.")
                : _execute();
        }

        /// <summary>
        /// Wraps a message and optional validation details into a not-ready result for the
        /// capability. Preview returns that result as it stands.
        /// </summary>
        public static ActionContext Invalid(string capabilityId, string message, AquaTwinAPI.ApiSurface.Arguments.ArgumentValidationError? validation = null)
        {
            return new ActionContext(ActionResult.NotReady(capabilityId, message, null, validation));
        }
    }
}
