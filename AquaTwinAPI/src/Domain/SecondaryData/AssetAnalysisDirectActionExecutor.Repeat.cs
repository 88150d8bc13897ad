/*
 * Carries out asset analysis actions from JSON arguments: saving inspection options, importing
 * PACP/MACP MDB inspections, choosing the active inspection, risk or R&R dataset, and saving LOF,
 * COF and risk definitions or their scoring. Preview and Run both send the capability id through
 * ResolveContext. It validates the arguments and builds an ActionContext that holds a preview and
 * a deferred write delegate. Preview returns only the preview, while Run invokes the delegate and
 * then notifies the optional observer. Resolvers read the AssetService singleton, and several also
 * need a ProjectService project key. LOF, COF and risk edits are made on JSON round-trip clones of
 * stored definitions, and case-insensitive helpers apply each argument only when it is present.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Capabilities;
using CyneTra.Application;
using CyneTra.AssetModule.ServiceInspection;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.Survey;
using Newtonsoft.Json;

namespace AquaTwinAPI.Domain.SecondaryData;

internal sealed class AssetAnalysisDirectActionExecutor : IAssetAnalysisDirectActionExecutor
{
    /// <summary>
    /// Compared with item.FieldType in ApplyValueRange; when the field type matches this code,
    /// class scores are handed out in descending order instead of ascending.
    /// </summary>
    private const int ArcGisDateFieldType = 5;
    /// <summary>
    /// Asset type codes passed to the service when resolving inspection paths; IsManholeAssetKind
    /// decides which of the two codes a request uses.
    /// </summary>
    private const int ManholeAssetType = 0;
    private const int PipeSegmentAssetType = 8;
    /// <summary>
    /// Optional; when it is null, NotifyActionCompleted adds no text to a run's post-run message.
    /// </summary>
    private readonly IAssetAnalysisActionObserver? _actionObserver;

    /// <summary>
    /// Leaves the observer null, so every run reports only the write result's own post-run text.
    /// </summary>
    public AssetAnalysisDirectActionExecutor()
    {
    }

    public AssetAnalysisDirectActionExecutor(IAssetAnalysisActionObserver? actionObserver)
    {
        _actionObserver = actionObserver;
    }

    /// <summary>
    /// Checks run in a fixed order. A missing AssetRegInfo makes every capability unavailable.
    /// Inspection options save then depends only on a readable project key, and PACP MDB import is
    /// refused for water projects. Every other id, including ids ResolveContext does not handle, is
    /// available when an asset data path can be found. Names and arguments are not looked at here;
    /// ResolveContext checks them later.
    /// </summary>
    public static CapabilityAvailability GetAvailability(string capabilityId)
    {
        AssetService? assetService = AssetService.GetInstance();
        if (assetService?.AssetRegInfo is null)
        {
            return CapabilityAvailability.Unavailable("AssetService.AssetRegInfo is not available.");
        }

        if (string.Equals(capabilityId, "asset.inspection.options.save", StringComparison.Ordinal))
        {
            ProjectService? projectService = ProjectService.GetInstance();
            return projectService is not null && !string.IsNullOrWhiteSpace(SafeProjectKey(projectService))
                ? CapabilityAvailability.Available()
                : CapabilityAvailability.Unavailable("ProjectService project key is required to save inspection options.");
        }

        if (string.Equals(capabilityId, "asset.inspection.pacpMdb.import.run", StringComparison.Ordinal) &&
            assetService.AssetRegInfo.IsWater())
        {
            return CapabilityAvailability.Unavailable("PACP/MACP MDB import requires an active sewer project.");
        }

        return CanResolveAssetDataPath(assetService)
            ? CapabilityAvailability.Available()
            : CapabilityAvailability.Unavailable("Asset data path or project folder is required to save asset analysis definitions.");
    }

    /// <summary>
    /// Resolves and validates exactly as Run does but never calls Execute, so nothing is written;
    /// the success payload is the preview with the target name, path and listed side effects.
    /// </summary>
    public ActionResult Preview(ActionPreviewRequest request)
    {
        var context = ResolveContext(request.CapabilityId, request.Arguments);
        if (!context.IsValid)
        {
            return context.Result!;
        }

        return ActionResult.Success(request.CapabilityId, nameof(AssetAnalysisDirectActionExecutor), context.Preview, "Asset analysis save target resolved.");
    }

    public ActionResult Run(ActionRunRequest request)
    {
        var context = ResolveContext(request.CapabilityId, request.Arguments);
        if (!context.IsValid)
        {
            return context.Result!;
        }

        // The delegate captured by the resolver does the actual write. A failed write is reported
        // as NotReady, carrying the write's message and details, rather than being thrown.
        ActionWriteResult writeResult = context.Execute();
        if (!writeResult.Succeeded)
        {
            return ActionResult.NotReady(request.CapabilityId, writeResult.Message, writeResult.Details);
        }

        // Joins the write result's post-run note with whatever the observer returns. For example,
        // "A" and "B" become "A B". An observer exception arrives here as text, so it never turns
        // a saved result into a failure.
        string warnings = CombinePostRun(writeResult.PostRun, NotifyActionCompleted(context.Preview, writeResult.Details));
        return ActionResult.Success(
            request.CapabilityId,
            nameof(AssetAnalysisDirectActionExecutor),
            new
            {
                saved = true,
                persisted = true,
                targetName = context.Preview.TargetName,
                targetPath = context.Preview.TargetPath,
                sourcePaths = context.Preview.SourcePaths,
                postRun = warnings,
                details = writeResult.Details
            },
            writeResult.Message);
    }

    /// <summary>
    /// AssetService is fetched once per call and passed to the chosen resolver. Any capability id
    /// not listed below yields an invalid context with a NotReady result, so a new capability needs
    /// a case here. GetAvailability does not consult this list.
    /// </summary>
    private ActionContext ResolveContext(string capabilityId, JsonElement args)
    {
        AssetService? assetService = AssetService.GetInstance();
        if (assetService?.AssetRegInfo is null)
        {
            return ActionContext.Invalid(capabilityId, "AssetService.AssetRegInfo is not available.");
        }

        return capabilityId switch
        {
            "asset.inspection.options.save" => ResolveInspectionOptionsSave(assetService, args),
            "asset.inspection.pacpMdb.import.run" => ResolveInspectionPacpMdbImport(assetService, args),
            "asset.inspection.active.set" => ResolveInspectionActiveSet(assetService, args),
            "asset.lof.definition.save" => ResolveLofCofDefinitionSave(assetService, args, isCof: false),
            "asset.cof.definition.save" => ResolveLofCofDefinitionSave(assetService, args, isCof: true),
            "asset.lof.scoring.save" => ResolveScoringSave(assetService, args, isCof: false),
            "asset.cof.scoring.save" => ResolveScoringSave(assetService, args, isCof: true),
            "asset.lof.scoring.valueRange.apply" => ResolveScoringValueRangeApply(assetService, args, isCof: false),
            "asset.cof.scoring.valueRange.apply" => ResolveScoringValueRangeApply(assetService, args, isCof: true),
            "asset.risk.definition.save" => ResolveRiskDefinitionSave(assetService, args),
            "asset.risk.active.set" => ResolveAnalysisActiveSet(
                assetService,
                args,
                "asset.risk.active.set",
                "risk",
                AssetNameType.Risk,
                "Risk"),
            "asset.rehab.active.set" => ResolveAnalysisActiveSet(
                assetService,
                args,
                "asset.rehab.active.set",
                "rehab",
                AssetNameType.RRDiagram,
                "R&R Diagram"),
            _ => ActionContext.Invalid(
                capabilityId,
                "Asset analysis direct action requires shared workflow extraction or a host action runner before execution.")
        };
    }

    /// <summary>
    /// Arguments are only copied onto the live AssetRegInfo inside the write delegate, so Preview
    /// leaves the project settings untouched. The project key is still required up front, so a
    /// missing key fails at resolve time.
    /// </summary>
    private static ActionContext ResolveInspectionOptionsSave(AssetService service, JsonElement args)
    {
        ProjectService? projectService = ProjectService.GetInstance();
        string projectKey = projectService is null ? string.Empty : SafeProjectKey(projectService);
        if (string.IsNullOrWhiteSpace(projectKey))
        {
            return ActionContext.Invalid("asset.inspection.options.save", "ProjectService project key is required to save inspection options.");
        }

        AssetRegInfo regInfo = service.AssetRegInfo!;
        // Only the preview reports this project key plus .ATD as the target; the delegate below
        // saves through SaveAssetRegInfo.
        string targetPath = projectKey + ".ATD";
        var preview = Preview(
            "asset.inspection.options.save",
            "inspectionOptions",
            targetPath,
            "updates AssetRegInfo inspection media/options",
            "writes project .ATD settings");

        return new ActionContext(
            preview,
            () =>
            {
                ApplyString(args, "videoLocation", value => regInfo.VideoLocation = value);
                ApplyString(args, "aiVideoLocation", value => regInfo.AIVideoLocation = value);
                ApplyString(args, "imageLocation", value => regInfo.ImageLocation = value);
                ApplyBool(args, "useInspectionVideoPath", value => regInfo.UseInspectionVideoPath = value);
                ApplyBool(args, "fullMediaPath", value => regInfo.FullMediaPath = value);
                ApplyBool(args, "showVideoMapLocation", value => regInfo.ShowVideoMapLocation = value);
                ApplyBool(args, "overwriteExistingScore", value => regInfo.OverwriteExistingScore = value);
                // Several settings have a long and a short key that are applied back to back. When
                // a request sends both, the second assignment wins: deactivateBufferDays 30
                // together with deactivateBuffer 10 leaves 10.
                ApplyBool(args, "deactivateOldInspectionRecords", value => regInfo.DeactivateOldInspRec = value);
                ApplyBool(args, "deactivateOldInspRec", value => regInfo.DeactivateOldInspRec = value);
                ApplyDouble(args, "deactivateBufferDays", value => regInfo.DeactivateBuffer = value);
                ApplyDouble(args, "deactivateBuffer", value => regInfo.DeactivateBuffer = value);
                ApplyBool(args, "deactivateUsePipeSegmentReference", value => regInfo.DeactivateUsePipeSegRef = value);
                ApplyBool(args, "deactivateUsePipeSegRef", value => regInfo.DeactivateUsePipeSegRef = value);
                ApplyDouble(args, "defectBufferDistance", value => regInfo.DefectBufferDistance = value);
                ApplyDouble(args, "defaultConnectionLength", value => regInfo.DefaultConnectionLength = value);

                return service.SaveAssetRegInfo("")
                    ? ActionWriteResult.Success("Inspection options saved.")
                    : ActionWriteResult.Failure("Could not save inspection options.");
            });
    }

    /// <summary>
    /// Validates the dataset name and maps assetKind (default "pipe") to the manhole or pipe asset
    /// type. It then requires the dataset's JSON file to exist and a project key to be readable.
    /// Only after all of that does it defer the switch and the .ATD save to the delegate.
    /// </summary>
    private static ActionContext ResolveInspectionActiveSet(AssetService service, JsonElement args)
    {
        string inspectionName = AssetAnalysisNameArguments.GetDatasetId(args, "inspection") ?? string.Empty;
        var invalid = ValidateAnalysisName("asset.inspection.active.set", inspectionName);
        if (invalid is not null)
        {
            return invalid;
        }

        // TryGetString also succeeds for non-string JSON values, so any supplied assetKind is
        // used. Only "manhole" or "junction" after normalization select the manhole type; anything
        // else, such as "Pipe" or "main", selects pipe.
        string assetKind = TryGetString(args, "assetKind", out string? requestedAssetKind) ? requestedAssetKind! : "pipe";
        bool isManhole = IsManholeAssetKind(assetKind);
        int assetType = isManhole ? ManholeAssetType : PipeSegmentAssetType;

        // The path helper sets invalid whenever it returns false, which backs the null-forgiving
        // return below.
        if (!TryResolveAssetAnalysisPath(service, assetType, AssetNameType.Inspection, inspectionName, "asset.inspection.active.set", out string targetPath, out invalid) ||
            invalid is not null)
        {
            return invalid!;
        }

        // The dataset must already exist as a JSON file in the resolved analysis folder; this
        // action only switches between existing datasets and never creates one.
        if (!File.Exists(targetPath))
        {
            return ActionContext.Invalid(
                "asset.inspection.active.set",
                $"Inspection dataset '{inspectionName}' does not exist.");
        }

        ProjectService? projectService = ProjectService.GetInstance();
        string projectKey = projectService is null ? string.Empty : SafeProjectKey(projectService);
        if (string.IsNullOrWhiteSpace(projectKey))
        {
            return ActionContext.Invalid(
                "asset.inspection.active.set",
                "ProjectService project key is required to save active inspection settings.");
        }

        string projectTargetPath = projectKey + ".ATD";
        // Read at resolve time, so the previousActive in the result details is the setting as it
        // was before this run changed it.
        string previousActive = service.AssetRegInfo!.GetActiveAssetAnalysis(assetType, AssetNameType.Inspection);
        var preview = new AssetAnalysisDirectActionPreview
        {
            Action = "assetAnalysisActiveSet",
            CapabilityId = "asset.inspection.active.set",
            TargetName = inspectionName,
            TargetPath = projectTargetPath,
            SourcePaths = new[] { targetPath },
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
                // Inspection data is reset before the active name changes, and the setting is then
                // saved to the project .ATD path. A failed save returns Failure without restoring
                // the previous active name in memory.
                service.ResetInspectionData();
                service.AssetRegInfo.SetActiveAssetAnalysis(assetType, AssetNameType.Inspection, inspectionName);
                if (!service.SaveAssetRegInfo(projectTargetPath))
                {
                    return ActionWriteResult.Failure("Could not save active inspection settings.");
                }

                return ActionWriteResult.Success(
                    "Active inspection set.",
                    new
                    {
                        assetKind = isManhole ? "manhole" : "pipe",
                        assetType,
                        previousActive,
                        activeInspection = inspectionName
                    });
            });
    }

    /// <summary>
    /// Shared by the risk and R&amp;R active-set capabilities. Unlike the inspection variant, it
    /// takes the asset type from the project's active asset type rather than from an assetKind
    /// argument. datasetType is both the argument key read by GetDatasetId and the datasetType
    /// field reported in the details.
    /// </summary>
    private static ActionContext ResolveAnalysisActiveSet(
        AssetService service,
        JsonElement args,
        string capabilityId,
        string datasetType,
        AssetNameType nameType,
        string displayName)
    {
        string name = AssetAnalysisNameArguments.GetDatasetId(args, datasetType) ?? string.Empty;
        var invalid = ValidateAnalysisName(capabilityId, name);
        if (invalid is not null)
        {
            return invalid;
        }

        int assetType = service.AssetRegInfo!.GetActiveAssetType();
        if (!TryResolveAssetAnalysisPath(service, assetType, nameType, name, capabilityId, out string targetPath, out invalid) ||
            invalid is not null)
        {
            return invalid!;
        }

        if (!File.Exists(targetPath))
        {
            return ActionContext.Invalid(capabilityId, $"{displayName} dataset '{name}' does not exist.");
        }

        ProjectService? projectService = ProjectService.GetInstance();
        string projectKey = projectService is null ? string.Empty : SafeProjectKey(projectService);
        if (string.IsNullOrWhiteSpace(projectKey))
        {
            return ActionContext.Invalid(capabilityId, $"ProjectService project key is required to save active {displayName} settings.");
        }

        string projectTargetPath = projectKey + ".ATD";
        // Captured before the delegate runs, so the details report the prior active dataset for
        // this asset type and name type.
        string previousActive = service.AssetRegInfo.GetActiveAssetAnalysis(assetType, nameType);
        var preview = new AssetAnalysisDirectActionPreview
        {
            Action = "assetAnalysisActiveSet",
            CapabilityId = capabilityId,
            TargetName = name,
            TargetPath = projectTargetPath,
            SourcePaths = new[] { targetPath },
            SideEffects = new[]
            {
                $"sets active {displayName} dataset",
                "writes project .ATD settings"
            }
        };

        return new ActionContext(
            preview,
            () =>
            {
                // Only risk datasets clear cached data before switching; R&R diagram switches just
                // set the name and save.
                if (nameType == AssetNameType.Risk)
                {
                    service.ResetRiskData();
                }

                service.AssetRegInfo.SetActiveAssetAnalysis(assetType, nameType, name);
                if (!service.SaveAssetRegInfo(projectTargetPath))
                {
                    return ActionWriteResult.Failure($"Could not save active {displayName} settings.");
                }

                return ActionWriteResult.Success(
                    $"Active {displayName} set.",
                    new
                    {
                        assetType,
                        datasetType,
                        previousActive,
                        activeDataset = name
                    });
            });
    }

    /// <summary>
    /// Refuses water projects and requires an inspection name. It accepts one or more MDB paths,
    /// validates each of them, and resolves the inspection JSON path for the chosen asset kind. The
    /// import and the save both happen only in the delegate.
    /// </summary>
    private ActionContext ResolveInspectionPacpMdbImport(AssetService service, JsonElement args)
    {
        if (service.AssetRegInfo!.IsWater())
        {
            return ActionContext.Invalid(
                "asset.inspection.pacpMdb.import.run",
                "PACP/MACP MDB import requires an active sewer project.");
        }

        // The name comes from inspectionName, falling back to name when the first key is absent or
        // blank; either way it still passes through ValidateAnalysisName.
        string? inspectionName = null;
        if (!TryGetString(args, "inspectionName", out inspectionName) || string.IsNullOrWhiteSpace(inspectionName))
        {
            if (!TryGetString(args, "name", out inspectionName) || string.IsNullOrWhiteSpace(inspectionName))
            {
                return ActionContext.Invalid(
                    "asset.inspection.pacpMdb.import.run",
                    "Inspection name is required.");
            }
        }

        var invalid = ValidateAnalysisName("asset.inspection.pacpMdb.import.run", inspectionName);
        if (invalid is not null)
        {
            return invalid;
        }

        string assetKind = TryGetString(args, "assetKind", out string? requestedAssetKind) ? requestedAssetKind! : "pipe";
        bool isManhole = IsManholeAssetKind(assetKind);
        int assetType = isManhole ? ManholeAssetType : PipeSegmentAssetType;
        // mdbPaths may be a JSON array or a string separated by semicolons or line breaks. A
        // single mdbPath is consulted only when mdbPaths yields no entries.
        var sourcePaths = GetStringList(args, "mdbPaths");
        if (sourcePaths.Count < 1 && TryGetString(args, "mdbPath", out string? singleMdbPath))
        {
            sourcePaths.Add(singleMdbPath!);
        }

        // Every path must be non-blank, rooted, end in .mdb in any case, and exist. The first path
        // that fails stops validation, and its reason is returned.
        invalid = ValidateMdbPaths("asset.inspection.pacpMdb.import.run", sourcePaths);
        if (invalid is not null)
        {
            return invalid;
        }

        if (!TryResolveAssetAnalysisPath(
                service,
                assetType,
                AssetNameType.Inspection,
                inspectionName,
                "asset.inspection.pacpMdb.import.run",
                out string targetPath,
                out invalid) ||
            invalid is not null)
        {
            return invalid!;
        }

        var preview = Preview(
            "asset.inspection.pacpMdb.import.run",
            inspectionName,
            targetPath,
            "reads external PACP/MACP MDB file(s)",
            $"merges inspections into {(isManhole ? "manhole" : "pipe")} inspection JSON",
            "writes inspection JSON");
        // The Preview helper leaves SourcePaths unset, so the validated MDB list is attached here
        // for display.
        preview.SourcePaths = sourcePaths.ToArray();

        return new ActionContext(
            preview,
            () =>
            {
                // An existing inspection dataset of this name is imported into; when the service
                // returns null, a new empty dataset with that name is started instead. Import
                // options come from a settings clone, with the request's deactivation overrides
                // applied.
                var importer = new PacpMdbInspectionImportService();
                AssetRegInfo importOptions = ResolveInspectionImportOptions(service, args);
                if (isManhole)
                {
                    ManholeInspectionInfo inspectionInfo = service.GetManholeInspectionInfo(inspectionName!) ??
                        new ManholeInspectionInfo
                        {
                            Name = inspectionName!,
                            Inspections = new List<ManholeInspection>()
                        };

                    PacpMdbInspectionImportResult result = importer.ImportManhole(inspectionInfo, sourcePaths, importOptions);
                    // Because of the &&, saving is attempted only after a successful import. The
                    // checks below report import errors first, with the importer's messages joined
                    // by spaces, and save errors second; both failures carry the importer result
                    // as details.
                    bool saved = result.Succeeded && service.SaveManholeInspectionInfoToDB(inspectionInfo);
                    if (!result.Succeeded)
                    {
                        return ActionWriteResult.Failure(
                            "PACP/MACP MDB import failed. " + string.Join(" ", result.Messages),
                            result);
                    }

                    if (!saved)
                    {
                        return ActionWriteResult.Failure("PACP/MACP MDB import completed but inspection data could not be saved.", result);
                    }

                    return ActionWriteResult.Success("PACP/MACP MDB import saved.", result);
                }
                else
                {
                    PipeInspectionInfo inspectionInfo = service.GetPipeInspectionInfo(inspectionName!) ??
                        new PipeInspectionInfo
                        {
                            Name = inspectionName!,
                            Inspections = new List<Inspection>()
                        };

                    PacpMdbInspectionImportResult result = importer.ImportPipe(inspectionInfo, sourcePaths, importOptions);
                    // Same sequence as the manhole branch, using pipe inspections and the pipe
                    // save method.
                    bool saved = result.Succeeded && service.SavePipeInspectionInfoToDB(inspectionInfo);
                    if (!result.Succeeded)
                    {
                        return ActionWriteResult.Failure(
                            "PACP/MACP MDB import failed. " + string.Join(" ", result.Messages),
                            result);
                    }

                    if (!saved)
                    {
                        return ActionWriteResult.Failure("PACP/MACP MDB import completed but inspection data could not be saved.", result);
                    }

                    return ActionWriteResult.Success("PACP/MACP MDB import saved.", result);
                }
            });
    }

    /// <summary>
    /// Exceptions from the observer are caught and returned as a message, and a null return becomes
    /// an empty string, so the observer never changes whether Run succeeds.
    /// </summary>
    private string NotifyActionCompleted(AssetAnalysisDirectActionPreview preview, object? details)
    {
        if (_actionObserver is null)
        {
            return string.Empty;
        }

        try
        {
            return _actionObserver.OnActionCompleted(preview, details) ?? string.Empty;
        }
        catch (Exception ex)
        {
            return "Asset analysis action completed, but the post-action observer failed: " + ex.Message;
        }
    }

    /// <summary>
    /// A blank first part yields the second part, or empty when the second is null. A blank second
    /// part yields the first. Otherwise the parts are joined with one space, so "A" and "B" give "A
    /// B".
    /// </summary>
    private static string CombinePostRun(string? first, string? second)
    {
        if (string.IsNullOrWhiteSpace(first))
        {
            return second ?? string.Empty;
        }

        if (string.IsNullOrWhiteSpace(second))
        {
            return first;
        }

        return first + " " + second;
    }

    /// <summary>
    /// The deactivation overrides go onto a JSON clone of the project settings, so an import
    /// request does not alter the saved options. If the clone comes back null, the live object is
    /// used instead and receives the overrides.
    /// </summary>
    private static AssetRegInfo ResolveInspectionImportOptions(AssetService service, JsonElement args)
    {
        AssetRegInfo importOptions = Clone(service.AssetRegInfo!) ?? service.AssetRegInfo!;
        ApplyBool(args, "deactivateOldInspectionRecords", value => importOptions.DeactivateOldInspRec = value);
        ApplyBool(args, "deactivateOldInspRec", value => importOptions.DeactivateOldInspRec = value);
        ApplyDouble(args, "deactivateBufferDays", value => importOptions.DeactivateBuffer = value);
        ApplyDouble(args, "deactivateBuffer", value => importOptions.DeactivateBuffer = value);
        ApplyBool(args, "deactivateUsePipeSegmentReference", value => importOptions.DeactivateUsePipeSegRef = value);
        ApplyBool(args, "deactivateUsePipeSegRef", value => importOptions.DeactivateUsePipeSegRef = value);
        return importOptions;
    }

    /// <summary>
    /// Creates or updates. An existing LOF or COF definition is cloned; otherwise a new item
    /// holding only the name is started. Definition and scoring arguments are applied to it at
    /// resolve time, and the delegate only saves the prepared item.
    /// </summary>
    private static ActionContext ResolveLofCofDefinitionSave(AssetService service, JsonElement args, bool isCof)
    {
        if (!TryGetLofCofName(args, isCof, out string name) || string.IsNullOrWhiteSpace(name))
        {
            return ActionContext.Invalid(isCof ? "asset.cof.definition.save" : "asset.lof.definition.save", "LOF/COF definition name is required.");
        }

        string capabilityId = isCof
            ? "asset.cof.definition.save"
            : "asset.lof.definition.save";
        var invalid = ValidateAnalysisName(capabilityId, name);
        if (invalid is not null)
        {
            return invalid;
        }

        COFItemInfo? current = isCof ? service.GetCOFInfo(name) : service.GetLOFInfo(name);
        COFItemInfo item = Clone(current) ?? new COFItemInfo { Name = name };
        ApplyCofItem(args, item);
        // item.Name is what decides the JSON file path, so it is validated again after the
        // arguments have been applied.
        invalid = ValidateAnalysisName(capabilityId, item.Name);
        if (invalid is not null)
        {
            return invalid;
        }

        if (!TryResolveAssetAnalysisPath(service, isCof ? AssetNameType.COF : AssetNameType.LOF, item.Name, capabilityId, out string targetPath, out invalid) ||
            invalid is not null)
        {
            return invalid!;
        }

        return new ActionContext(
            Preview(capabilityId, item.Name, targetPath, $"writes {(isCof ? "COF" : "LOF")} definition JSON"),
            () => service.SaveLOFCOFInfoToDB(isCof, item)
                ? ActionWriteResult.Success($"{(isCof ? "COF" : "LOF")} definition saved.")
                : ActionWriteResult.Failure($"Could not save {(isCof ? "COF" : "LOF")} definition."));
    }

    /// <summary>
    /// Unlike definition save, this requires the definition to already exist, and it applies only
    /// the scoring fields and class list to a clone.
    /// </summary>
    private static ActionContext ResolveScoringSave(AssetService service, JsonElement args, bool isCof)
    {
        if (!TryGetLofCofName(args, isCof, out string name) || string.IsNullOrWhiteSpace(name))
        {
            return ActionContext.Invalid(isCof ? "asset.cof.scoring.save" : "asset.lof.scoring.save", "LOF/COF scoring name is required.");
        }

        string capabilityId = isCof
            ? "asset.cof.scoring.save"
            : "asset.lof.scoring.save";
        var invalid = ValidateAnalysisName(capabilityId, name);
        if (invalid is not null)
        {
            return invalid;
        }

        COFItemInfo? current = isCof ? service.GetCOFInfo(name) : service.GetLOFInfo(name);
        if (current is null)
        {
            return ActionContext.Invalid(capabilityId, $"{(isCof ? "COF" : "LOF")} definition '{name}' does not exist.");
        }

        // A clone of a non-null definition; the service's copy stays as it was until the delegate
        // saves the edited item.
        COFItemInfo item = Clone(current)!;
        ApplyScoring(args, item);
        if (!TryResolveAssetAnalysisPath(service, isCof ? AssetNameType.COF : AssetNameType.LOF, item.Name, capabilityId, out string targetPath, out invalid) ||
            invalid is not null)
        {
            return invalid!;
        }

        return new ActionContext(
            Preview(capabilityId, item.Name, targetPath, "updates scoring classes", $"writes {(isCof ? "COF" : "LOF")} definition JSON"),
            () => service.SaveLOFCOFInfoToDB(isCof, item)
                ? ActionWriteResult.Success($"{(isCof ? "COF" : "LOF")} scoring saved.")
                : ActionWriteResult.Failure($"Could not save {(isCof ? "COF" : "LOF")} scoring."));
    }

    /// <summary>
    /// Validation order: name, an existing definition, a non-unique-value definition, then min, max
    /// and class count. Classes are rebuilt on a clone at resolve time, so Preview computes them
    /// without saving.
    /// </summary>
    private static ActionContext ResolveScoringValueRangeApply(AssetService service, JsonElement args, bool isCof)
    {
        string capabilityId = isCof
            ? "asset.cof.scoring.valueRange.apply"
            : "asset.lof.scoring.valueRange.apply";
        if (!TryGetLofCofName(args, isCof, out string name) || string.IsNullOrWhiteSpace(name))
        {
            return ActionContext.Invalid(capabilityId, "LOF/COF scoring name is required.");
        }

        var invalid = ValidateAnalysisName(capabilityId, name);
        if (invalid is not null)
        {
            return invalid;
        }

        COFItemInfo? current = isCof ? service.GetCOFInfo(name) : service.GetLOFInfo(name);
        if (current is null)
        {
            return ActionContext.Invalid(capabilityId, $"{(isCof ? "COF" : "LOF")} definition '{name}' does not exist.");
        }

        if (current.UniqueValue)
        {
            return ActionContext.Invalid(capabilityId, "Value range applies only to non-unique-value scoring.");
        }

        // Either key is accepted, and the short key is tried first; the same pattern applies to
        // max/maximum and classCount/classes.
        if (!TryGetDouble(args, "min", out double min) && !TryGetDouble(args, "minimum", out min))
        {
            return ActionContext.Invalid(capabilityId, "Value range minimum is required.");
        }

        if (!TryGetDouble(args, "max", out double max) && !TryGetDouble(args, "maximum", out max))
        {
            return ActionContext.Invalid(capabilityId, "Value range maximum is required.");
        }

        // Equal bounds are rejected as well, so min 5 with max 5 fails.
        if (min >= max)
        {
            return ActionContext.Invalid(capabilityId, "Invalid value range.");
        }

        if (!TryGetDouble(args, "classCount", out double classesValue) && !TryGetDouble(args, "classes", out classesValue))
        {
            return ActionContext.Invalid(capabilityId, "Value range classCount is required.");
        }

        // The cast truncates, and the difference check rejects any fraction, so 4.0 passes while
        // 4.5 fails.
        int classNum = (int)classesValue;
        if (Math.Abs(classesValue - classNum) > 0.0000001)
        {
            return ActionContext.Invalid(capabilityId, "Value range classCount must be an integer.");
        }

        // At least two classes are needed because the step between breakers divides the range by
        // classCount minus one.
        if (classNum < 2)
        {
            return ActionContext.Invalid(capabilityId, "Invalid number of classes.");
        }

        COFItemInfo item = Clone(current)!;
        ApplyValueRange(item, min, max, classNum);
        if (!TryResolveAssetAnalysisPath(service, isCof ? AssetNameType.COF : AssetNameType.LOF, item.Name, capabilityId, out string targetPath, out invalid) ||
            invalid is not null)
        {
            return invalid!;
        }

        return new ActionContext(
            Preview(capabilityId, item.Name, targetPath, "rebuilds scoring classes from value range", $"writes {(isCof ? "COF" : "LOF")} definition JSON"),
            () => service.SaveLOFCOFInfoToDB(isCof, item)
                ? ActionWriteResult.Success($"{(isCof ? "COF" : "LOF")} value range scoring saved.")
                : ActionWriteResult.Failure($"Could not save {(isCof ? "COF" : "LOF")} value range scoring."));
    }

    /// <summary>
    /// Same create-or-update pattern as LOF/COF definitions, using the "risk" dataset key and
    /// RiskInfo.
    /// </summary>
    private static ActionContext ResolveRiskDefinitionSave(AssetService service, JsonElement args)
    {
        string? name = AssetAnalysisNameArguments.GetDatasetId(args, "risk");
        if (string.IsNullOrWhiteSpace(name))
        {
            return ActionContext.Invalid("asset.risk.definition.save", "Risk definition name is required.");
        }

        var invalid = ValidateAnalysisName("asset.risk.definition.save", name);
        if (invalid is not null)
        {
            return invalid;
        }

        RiskInfo? current = service.GetRiskInfo(name);
        RiskInfo risk = Clone(current) ?? new RiskInfo
        {
            Name = name
        };
        // Only a brand-new definition copies the project settings, and it does so before the
        // arguments are applied, so explicit arguments still override the copied values.
        if (current is null)
        {
            risk.CopyProjectSettings(service.AssetRegInfo);
        }
        ApplyRiskDefinition(args, risk);
        invalid = ValidateAnalysisName("asset.risk.definition.save", risk.Name);
        if (invalid is not null)
        {
            return invalid;
        }

        if (!TryResolveAssetAnalysisPath(service, AssetNameType.Risk, risk.Name, "asset.risk.definition.save", out string targetPath, out invalid) ||
            invalid is not null)
        {
            return invalid!;
        }

        return new ActionContext(
            Preview("asset.risk.definition.save", risk.Name, targetPath, "writes risk definition JSON"),
            () => service.SaveRiskInfoToDB(risk, false)
                ? ActionWriteResult.Success("Risk definition saved.")
                : ActionWriteResult.Failure("Could not save risk definition."));
    }

    /// <summary>
    /// Applies every supplied definition field and then the scoring fields. Keys that are missing
    /// leave the cloned values in place.
    /// </summary>
    private static void ApplyCofItem(JsonElement args, COFItemInfo item)
    {
        ApplyString(args, "comment", value => item.Comment = value);
        ApplyBool(args, "enable", value => item.Enable = value);
        ApplyFloat(args, "weight", value => item.Weight = value);
        // Enum text that is present but unrecognized sets COFType.Layer rather than being ignored.
        ApplyEnum(args, "cofType", value => item.COFType = value, COFType.Layer);
        ApplyString(args, "fieldName", value => item.FieldName = value);
        ApplyString(args, "layerName", value => item.LayerName = value);
        ApplyString(args, "layerFieldName", value => item.LayerFieldName = value);
        ApplyString(args, "idField", value => item.IDField = value);
        ApplyString(args, "whereClause", value => item.WhereClause = value);
        ApplyFloat(args, "maxDistance", value => item.MaxDistance = value);
        ApplyBool(args, "uniqueValue", value => item.UniqueValue = value);
        ApplyInt(args, "defaultScore", value => item.DefaultScore = value);
        ApplyInt(args, "timeStep", value => item.TimeStep = value);
        ApplyEnum(args, "scope", value => item.Scope = value, RiskScope.UntilNextInspection);
        ApplyString(args, "savedSelection", value => item.SavedSelection = value);
        ApplyString(args, "savedQuery", value => item.SavedQuery = value);
        ApplyStringList(args, "sourceNames", value => item.SetSourceNameList(value));
        ApplyStringList(args, "peakSourceNames", value => item.SetSourceNameList(value));
        ApplyScoring(args, item);
    }

    /// <summary>
    /// The argument key is "cof" or "lof" depending on isCof. A missing or blank id gives an empty
    /// name and false.
    /// </summary>
    private static bool TryGetLofCofName(JsonElement args, bool isCof, out string name)
    {
        name = AssetAnalysisNameArguments.GetDatasetId(args, isCof ? AssetNameType_Cof : AssetNameType_Lof) ?? string.Empty;
        return !string.IsNullOrWhiteSpace(name);
    }

    /// <summary>
    /// When classes is an array, it replaces the whole class list. Scalar scoring keys that are
    /// absent leave the current values unchanged.
    /// </summary>
    private static void ApplyScoring(JsonElement args, COFItemInfo item)
    {
        ApplyBool(args, "uniqueValue", value => item.UniqueValue = value);
        ApplyInt(args, "defaultScore", value => item.DefaultScore = value);
        ApplyBool(args, "applyNullValue", value => item.ApplyNullValue = value);
        ApplyFloat(args, "nullValueScore", value => item.NullValueScore = value);

        if (TryGetProperty(args, "classes", out JsonElement classes) && classes.ValueKind == JsonValueKind.Array)
        {
            // Classes are renumbered in array order and tagged with the parent's ID; three
            // incoming classes get SEQ 1, 2 and 3 whatever SEQ they may have carried.
            item.Classes = classes.EnumerateArray().Select(ParseClass).ToList();
            for (int i = 0; i < item.Classes.Count; i++)
            {
                item.Classes[i].SEQ = i + 1;
                item.Classes[i].ID = item.ID.ToString();
            }
        }
    }

    /// <summary>
    /// Replaces the class list with classCount evenly spaced breakers running from min to max.
    /// Example: min 0, max 10.5 and 4 classes give one decimal place and a step of 3.5, so the
    /// breakers are 0, 3.5, 7 and 10.5, the labels are "&lt;0" through "&lt;10.5", and the scores
    /// are 2, 5, 7 and 10.
    /// </summary>
    private static void ApplyValueRange(COFItemInfo item, double min, double max, int classCount)
    {
        int decimalNum = GetDecimalPlaces(max);
        double range = (max - min) / (classCount - 1);
        item.Classes = new List<ClassInfo>();
        for (int i = 1; i <= classCount; i++)
        {
            // Integer division: for 3 classes the normal scores are 3, 6 and 10. For the date
            // field type the order is reversed, so 5 classes score 10, 8, 6, 4 and 2. The clamp
            // keeps every score between 0 and 10.
            int score = item.FieldType == ArcGisDateFieldType
                ? (classCount - i + 1) * 10 / classCount
                : i * 10 / classCount;
            score = Math.Clamp(score, 0, 10);
            // Breakers are rounded to the number of decimals written in max, so a max of 100
            // rounds every breaker to a whole number.
            double breaker = Math.Round(min + (i - 1) * range, decimalNum);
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
    /// Counts the characters after the '.' in the invariant-culture text, so 12.25 gives 2 and 100
    /// gives 0.
    /// </summary>
    private static int GetDecimalPlaces(double value)
    {
        string text = value.ToString(CultureInfo.InvariantCulture);
        int index = text.IndexOf('.');
        return index < 0 ? 0 : text.Length - index - 1;
    }

    /// <summary>
    /// Applies each present risk argument to the clone. Several settings accept either a number,
    /// handled by ApplyInt, or a name that is then mapped, and names win because they are applied
    /// second.
    /// </summary>
    private static void ApplyRiskDefinition(JsonElement args, RiskInfo risk)
    {
        ApplyString(args, "comment", value => risk.Comment = value);
        ApplyEnum(args, "riskScope", value => risk.RiskScope = value, RiskScope.UntilNextInspection);
        ApplyString(args, "savedSelection", value => risk.SavedSelection = value);
        ApplyString(args, "savedQuery", value => risk.SavedQuery = value);
        ApplyInt(args, "lofDataSource", value => risk.LOFDataSource = value);
        // A string lofDataSource overrides the integer path: "ML" in any case or punctuation maps
        // to 0, and any other string maps to 1.
        if (TryGetProperty(args, "lofDataSource", out JsonElement dataSource) &&
            dataSource.ValueKind == JsonValueKind.String &&
            TryGetString(args, "lofDataSource", out string? dataSourceName))
        {
            risk.LOFDataSource = Normalize(dataSourceName!) == "ml" ? 0 : 1;
        }

        ApplyBool(args, "lofUsePeakValue", value => risk.LOFUsePeakValue = value);
        ApplyBool(args, "cofUsePeakValue", value => risk.COFUsePeakValue = value);
        ApplyInt(args, "riskCalculationMethod", value => risk.RiskCaculationMethod = value);
        // TryGetString also matches numbers, whose text falls through to the default case and
        // keeps the value ApplyInt already set. A name such as "Risk Rating" normalizes to
        // riskrating and gives 2.
        if (TryGetString(args, "riskCalculationMethod", out string? calculationMethod))
        {
            risk.RiskCaculationMethod = Normalize(calculationMethod!) switch
            {
                "normalization" => 0,
                "classification" => 1,
                "riskrating" => 2,
                _ => risk.RiskCaculationMethod
            };
        }

        ApplyInt(args, "riskMatrixType", value => risk.RiskMatrixType = value);
        // Text such as "5 x 5" normalizes to 5x5 and gives 2; numeric input falls through and
        // keeps the ApplyInt value.
        if (TryGetString(args, "riskMatrixType", out string? matrixType))
        {
            risk.RiskMatrixType = Normalize(matrixType!) switch
            {
                "3x3" => 0,
                "4x4" => 1,
                "5x5" => 2,
                _ => risk.RiskMatrixType
            };
        }

        ApplyStringList(args, "lofItems", value => risk.LOFList = value);
        ApplyStringList(args, "cofItems", value => risk.COFList = value);
        ApplyBool(args, "dividedByValue", value => risk.DividedByValue = value);
        // Each group is a nested object. Only the keys it contains are applied, so sending only
        // "high" leaves the other three dividers as they were.
        ApplyNumberGroup(args, "lofDividers",
            ("veryLow", value => risk.LOFVeryLowDivider = value),
            ("low", value => risk.LOFLowDivider = value),
            ("high", value => risk.LOFHighDivider = value),
            ("veryHigh", value => risk.LOFVeryHighDivider = value));
        ApplyNumberGroup(args, "cofDividers",
            ("veryLow", value => risk.COFVeryLowDivider = value),
            ("low", value => risk.COFLowDivider = value),
            ("high", value => risk.COFHighDivider = value),
            ("veryHigh", value => risk.COFVeryHighDivider = value));
        ApplyNumberGroup(args, "lofBreakers",
            ("veryLow", value => risk.LOFVeryLowBreaker = value),
            ("low", value => risk.LOFLowBreaker = value),
            ("high", value => risk.LOFHighBreaker = value),
            ("veryHigh", value => risk.LOFVeryHighBreaker = value));
        ApplyNumberGroup(args, "cofBreakers",
            ("veryLow", value => risk.COFVeryLowBreaker = value),
            ("low", value => risk.COFLowBreaker = value),
            ("high", value => risk.COFHighBreaker = value),
            ("veryHigh", value => risk.COFVeryHighBreaker = value));
        ApplyBool(args, "applyRiskWeighting", value => risk.ApplyRiskWeighting = value);
        ApplyDouble(args, "lofTotalWeighting", value => risk.LOFTotalWeighting = value);
        ApplyDouble(args, "cofTotalWeighting", value => risk.COFTotalWeighting = value);
        ApplyBool(args, "riskRatingUseAbsoluteValues", value => risk.RiskRatingUseAbsoluteValues = value);
        ApplyNumberGroup(args, "riskCategories",
            ("extreme", value => risk.RiskCategory1 = value),
            ("high", value => risk.RiskCategory2 = value),
            ("medium", value => risk.RiskCategory3 = value),
            ("low", value => risk.RiskCategory4 = value));
        ApplyNumberGroup(args, "riskBreakers",
            ("extreme", value => risk.RiskBreaker1 = value),
            ("high", value => risk.RiskBreaker2 = value),
            ("medium", value => risk.RiskBreaker3 = value),
            ("low", value => risk.RiskBreaker4 = value));

        // An incoming rows array replaces all matrices, with IDs taken from position. Otherwise
        // existing matrices are kept, and the seed is used only when there were none.
        if (TryGetProperty(args, "riskMatrixRows", out JsonElement rows) && rows.ValueKind == JsonValueKind.Array)
        {
            risk.RiskMatrices = rows.EnumerateArray().Select((row, index) => ParseRiskMatrix(row, index)).ToList();
        }
        else
        {
            risk.RiskMatrices ??= RiskMatrix.GetRiskMatrixSeed();
        }
    }

    /// <summary>
    /// SEQ and ID are left unset here; ApplyScoring fills them after the whole array has been
    /// parsed.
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
    /// The ID is the row's 1-based position. A missing level key leaves the new matrix's default,
    /// and unrecognized text sets the level named by that column, so a bad highLof becomes High.
    /// </summary>
    private static RiskMatrix ParseRiskMatrix(JsonElement element, int index)
    {
        var matrix = new RiskMatrix
        {
            ID = index + 1
        };
        ApplyString(element, "cofLevel", value => matrix.COFLevel = value);
        ApplyEnum(element, "veryLowLof", value => matrix.VeryLowLOF = value, RiskLevel.VeryLow);
        ApplyEnum(element, "lowLof", value => matrix.LowLOF = value, RiskLevel.Low);
        ApplyEnum(element, "mediumLof", value => matrix.MediumLOF = value, RiskLevel.Medium);
        ApplyEnum(element, "highLof", value => matrix.HighLOF = value, RiskLevel.High);
        ApplyEnum(element, "veryHighLof", value => matrix.VeryHighLOF = value, RiskLevel.VeryHigh);
        return matrix;
    }

    /// <summary>
    /// SourcePaths is left unset; the callers that read source files assign it afterwards.
    /// </summary>
    private static AssetAnalysisDirectActionPreview Preview(string capabilityId, string targetName, string targetPath, params string[] sideEffects)
    {
        return new AssetAnalysisDirectActionPreview
        {
            CapabilityId = capabilityId,
            TargetName = targetName,
            TargetPath = targetPath,
            SideEffects = sideEffects
        };
    }

    /// <summary>
    /// Resolves name + ".json" under the analysis folder for the project's active asset type and
    /// rejects any result outside that folder. With the base at D:\proj\Risk, the name "..\x"
    /// resolves to D:\proj\x.json and is refused.
    /// </summary>
    private static bool TryResolveAssetAnalysisPath(AssetService service, AssetNameType nameType, string? name, string capabilityId, out string targetPath, out ActionContext? invalid)
    {
        string dataPath = service.GetAssetDataPath(service.AssetRegInfo!.GetActiveAssetType(), nameType, false);
        if (string.IsNullOrWhiteSpace(dataPath))
        {
            targetPath = string.Empty;
            invalid = ActionContext.Invalid(capabilityId, "Asset data path or project folder is required to save asset analysis definition.");
            return false;
        }

        string baseDirectory = Path.GetFullPath(dataPath);
        string resolvedPath = Path.GetFullPath(Path.Combine(baseDirectory, name + ".json"));
        // The separator is appended before the prefix test so that a sibling such as
        // D:\proj\RiskOld.json, reached by "..\RiskOld", does not pass as being under
        // D:\proj\Risk.
        string allowedPrefix = Path.EndsInDirectorySeparator(baseDirectory)
            ? baseDirectory
            : baseDirectory + Path.DirectorySeparatorChar;
        // The prefix comparison ignores case, so a name whose resolved path differs from the base
        // folder only in letter case still counts as inside it.
        if (!resolvedPath.StartsWith(allowedPrefix, StringComparison.OrdinalIgnoreCase))
        {
            targetPath = string.Empty;
            invalid = ActionContext.Invalid(capabilityId, "Asset analysis name resolves outside the project analysis folder.");
            return false;
        }

        targetPath = resolvedPath;
        invalid = null;
        return true;
    }

    /// <summary>
    /// Same containment check, but with the asset type passed in; the inspection actions use it
    /// because their assetKind argument, rather than the project's active type, chooses the folder.
    /// </summary>
    private static bool TryResolveAssetAnalysisPath(AssetService service, int assetType, AssetNameType nameType, string? name, string capabilityId, out string targetPath, out ActionContext? invalid)
    {
        string dataPath = service.GetAssetDataPath(assetType, nameType, false);
        if (string.IsNullOrWhiteSpace(dataPath))
        {
            targetPath = string.Empty;
            invalid = ActionContext.Invalid(capabilityId, "Asset data path or project folder is required to save asset analysis definition.");
            return false;
        }

        string baseDirectory = Path.GetFullPath(dataPath);
        string resolvedPath = Path.GetFullPath(Path.Combine(baseDirectory, name + ".json"));
        string allowedPrefix = Path.EndsInDirectorySeparator(baseDirectory)
            ? baseDirectory
            : baseDirectory + Path.DirectorySeparatorChar;
        if (!resolvedPath.StartsWith(allowedPrefix, StringComparison.OrdinalIgnoreCase))
        {
            targetPath = string.Empty;
            invalid = ActionContext.Invalid(capabilityId, "Asset analysis name resolves outside the project analysis folder.");
            return false;
        }

        targetPath = resolvedPath;
        invalid = null;
        return true;
    }

    /// <summary>
    /// A missing mdbPaths and mdbPath both leave the list empty, which is rejected by the first
    /// check.
    /// </summary>
    private static ActionContext? ValidateMdbPaths(string capabilityId, List<string> sourcePaths)
    {
        if (sourcePaths.Count < 1)
        {
            return ActionContext.Invalid(capabilityId, "At least one MDB path is required.");
        }

        foreach (string sourcePath in sourcePaths)
        {
            if (string.IsNullOrWhiteSpace(sourcePath))
            {
                return ActionContext.Invalid(capabilityId, "MDB path cannot be empty.");
            }

            if (!Path.IsPathRooted(sourcePath))
            {
                return ActionContext.Invalid(capabilityId, "MDB path must be an absolute local path.");
            }

            if (!string.Equals(Path.GetExtension(sourcePath), ".mdb", StringComparison.OrdinalIgnoreCase))
            {
                return ActionContext.Invalid(capabilityId, "MDB path must use the .mdb extension.");
            }

            if (!File.Exists(sourcePath))
            {
                return ActionContext.Invalid(capabilityId, "MDB file does not exist: " + sourcePath);
            }
        }

        return null;
    }

    /// <summary>
    /// Name rules live in AssetAnalysisNameArguments; a null reason means the name is accepted, and
    /// any reason becomes a NotReady context.
    /// </summary>
    private static ActionContext? ValidateAnalysisName(string capabilityId, string? name)
    {
        string? unsafeReason = AssetAnalysisNameArguments.GetUnsafeDatasetIdReason(name);
        return unsafeReason is null
            ? null
            : ActionContext.Invalid(capabilityId, unsafeReason);
    }

    /// <summary>
    /// Either an explicit AssetDataPath or a non-blank project folder counts as enough to resolve
    /// analysis paths.
    /// </summary>
    private static bool CanResolveAssetDataPath(AssetService service)
    {
        if (!string.IsNullOrWhiteSpace(service.AssetRegInfo!.AssetDataPath))
        {
            return true;
        }

        ProjectService? projectService = ProjectService.GetInstance();
        return projectService is not null && !string.IsNullOrWhiteSpace(projectService.GetProjectFolder(false));
    }

    /// <summary>
    /// Any exception from GetProjectKey yields an empty string, which callers treat the same as
    /// having no project key.
    /// </summary>
    private static string SafeProjectKey(ProjectService projectService)
    {
        try
        {
            return projectService.GetProjectKey();
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// A deep copy made by a Newtonsoft serialize/deserialize round trip, so edits to the copy
    /// don't reach the service's object; only members that Newtonsoft serializes carry over.
    /// </summary>
    private static T? Clone<T>(T? source)
    {
        return source is null ? default : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
    }

    /// <summary>
    /// Property names match case-insensitively and the first match in document order wins; a
    /// non-object element always returns false.
    /// </summary>
    private static bool TryGetProperty(JsonElement element, string propertyName, out JsonElement value)
    {
        if (element.ValueKind == JsonValueKind.Object)
        {
            foreach (JsonProperty property in element.EnumerateObject())
            {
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

    /// <summary>
    /// Non-string values are returned as their raw JSON text, so a number 5 yields "5" and still
    /// counts as present. Absent keys give an empty string and false.
    /// </summary>
    private static bool TryGetString(JsonElement element, string propertyName, out string? value)
    {
        if (TryGetProperty(element, propertyName, out JsonElement property))
        {
            value = property.ValueKind == JsonValueKind.String ? property.GetString() ?? string.Empty : property.ToString();
            return true;
        }

        value = string.Empty;
        return false;
    }

    private static void ApplyString(JsonElement element, string propertyName, Action<string> apply)
    {
        if (TryGetString(element, propertyName, out string? value))
        {
            apply(value!);
        }
    }

    /// <summary>
    /// Accepts JSON true/false or text that bool.TryParse understands, such as "False". Anything
    /// else, for example 1, is ignored.
    /// </summary>
    private static void ApplyBool(JsonElement element, string propertyName, Action<bool> apply)
    {
        if (!TryGetProperty(element, propertyName, out JsonElement property))
        {
            return;
        }

        if (property.ValueKind == JsonValueKind.True || property.ValueKind == JsonValueKind.False)
        {
            apply(property.GetBoolean());
            return;
        }

        if (bool.TryParse(property.ToString(), out bool parsed))
        {
            apply(parsed);
        }
    }

    /// <summary>
    /// The cast truncates toward zero, so 3.9 becomes 3 and -2.7 becomes -2.
    /// </summary>
    private static void ApplyInt(JsonElement element, string propertyName, Action<int> apply)
    {
        if (TryGetDouble(element, propertyName, out double value))
        {
            apply((int)value);
        }
    }

    private static void ApplyFloat(JsonElement element, string propertyName, Action<float> apply)
    {
        if (TryGetDouble(element, propertyName, out double value))
        {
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
    /// Accepts JSON numbers or text parsed with invariant culture, so "2.5" works while "2,5" and
    /// booleans fail.
    /// </summary>
    private static bool TryGetDouble(JsonElement element, string propertyName, out double value)
    {
        if (TryGetProperty(element, propertyName, out JsonElement property))
        {
            if (property.ValueKind == JsonValueKind.Number && property.TryGetDouble(out value))
            {
                return true;
            }

            return double.TryParse(property.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        value = 0;
        return false;
    }

    /// <summary>
    /// Blank or absent values change nothing. A defined numeric value such as "1" is used directly.
    /// Otherwise the normalized text is compared with the normalized enum names, so "until next
    /// inspection" matches UntilNextInspection. Anything unmatched, including undefined numbers,
    /// applies the fallback.
    /// </summary>
    private static void ApplyEnum<TEnum>(JsonElement element, string propertyName, Action<TEnum> apply, TEnum fallback)
        where TEnum : struct, Enum
    {
        if (!TryGetString(element, propertyName, out string? value) || string.IsNullOrWhiteSpace(value))
        {
            return;
        }

        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int numeric) &&
            Enum.IsDefined(typeof(TEnum), numeric))
        {
            apply((TEnum)Enum.ToObject(typeof(TEnum), numeric));
            return;
        }

        string normalized = Normalize(value);
        foreach (string name in Enum.GetNames(typeof(TEnum)))
        {
            if (Normalize(name) == normalized)
            {
                apply(Enum.Parse<TEnum>(name));
                return;
            }
        }

        apply(fallback);
    }

    /// <summary>
    /// Only arrays are applied. Non-string items become their raw text, and blank items are
    /// dropped, so ["a", "", 3] yields "a" and "3".
    /// </summary>
    private static void ApplyStringList(JsonElement element, string propertyName, Action<List<string>> apply)
    {
        if (!TryGetProperty(element, propertyName, out JsonElement property) || property.ValueKind != JsonValueKind.Array)
        {
            return;
        }

        apply(property.EnumerateArray()
            .Select(item => item.ValueKind == JsonValueKind.String ? item.GetString() ?? string.Empty : item.ToString())
            .Where(item => !string.IsNullOrWhiteSpace(item))
            .ToList());
    }

    /// <summary>
    /// A string form is split on semicolons and line breaks and trimmed, so "C:\a.mdb; C:\b.mdb"
    /// yields two paths; any other value kind gives an empty list.
    /// </summary>
    private static List<string> GetStringList(JsonElement element, string propertyName)
    {
        var values = new List<string>();
        if (!TryGetProperty(element, propertyName, out JsonElement property))
        {
            return values;
        }

        if (property.ValueKind == JsonValueKind.Array)
        {
            values.AddRange(property.EnumerateArray()
                .Select(item => item.ValueKind == JsonValueKind.String ? item.GetString() ?? string.Empty : item.ToString())
                .Where(item => !string.IsNullOrWhiteSpace(item)));
            return values;
        }

        if (property.ValueKind == JsonValueKind.String)
        {
            values.AddRange((property.GetString()?.Split(new[] { ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(item => item.Trim())
                .Where(item => !string.IsNullOrWhiteSpace(item))) ?? Array.Empty<string>());
        }

        return values;
    }

    private static bool IsManholeAssetKind(string? assetKind)
    {
        return Normalize(assetKind!) is "manhole" or "junction";
    }

    /// <summary>
    /// A missing key or a non-object value is ignored; inside the object each named entry is
    /// applied through ApplyDouble only when present.
    /// </summary>
    private static void ApplyNumberGroup(JsonElement element, string propertyName, params (string Name, Action<double> Apply)[] entries)
    {
        if (!TryGetProperty(element, propertyName, out JsonElement child) || child.ValueKind != JsonValueKind.Object)
        {
            return;
        }

        foreach ((string name, Action<double> apply) in entries)
        {
            ApplyDouble(child, name, apply);
        }
    }

    /// <summary>
    /// Keeps letters and digits only, lower-cased invariantly, so "Risk-Rating" and "risk rating"
    /// both become riskrating.
    /// </summary>
    private static string Normalize(string value)
    {
        return new string(value.Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
    }

    /// <summary>
    /// Argument keys passed to GetDatasetId for LOF and COF names.
    /// </summary>
    private const string AssetNameType_Lof = "lof";
    private const string AssetNameType_Cof = "cof";

    /// <summary>
    /// Outcome of a write delegate; Failure always leaves PostRun empty, so only successes can
    /// contribute post-run text.
    /// </summary>
    private sealed record ActionWriteResult(bool Succeeded, string Message, object? Details = null, string PostRun = "")
    {
        public static ActionWriteResult Success(string message, object? details = null, string postRun = "") =>
            new(true, message, details, postRun);

        public static ActionWriteResult Failure(string message, object? details = null) =>
            new(false, message, details);
    }
    /// <summary>
    /// A resolved action is either valid, holding a preview and a write delegate, or invalid,
    /// holding a NotReady result; IsValid tells them apart by whether Result is null.
    /// </summary>
    private sealed class ActionContext
    {
        private readonly Func<ActionWriteResult>? _execute;

        public ActionContext(AssetAnalysisDirectActionPreview preview, Func<ActionWriteResult> execute)
        {
            Preview = preview;
            _execute = execute;
        }

        /// <summary>
        /// Invalid contexts still get an empty preview, so Preview is never null even when
        /// resolution failed.
        /// </summary>
        private ActionContext(ActionResult result)
        {
            Result = result;
            Preview = new AssetAnalysisDirectActionPreview();
        }

        public AssetAnalysisDirectActionPreview Preview { get; }
        public ActionResult? Result { get; }
        public bool IsValid => Result is null;

        /// <summary>
        /// A context without a delegate, as every invalid one is, returns a failure instead of
        /// throwing.
        /// </summary>
        public ActionWriteResult Execute()
        {
            return _execute is null
                ? ActionWriteResult.Failure("Asset analysis action is not executable.")
                : _execute();
        }

        public static ActionContext Invalid(string capabilityId, string message)
        {
            return new ActionContext(ActionResult.NotReady(capabilityId, message));
        }
    }
}
