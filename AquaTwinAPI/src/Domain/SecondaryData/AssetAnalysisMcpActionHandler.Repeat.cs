/*
 * Routes asset analysis actions from the action API to one of two back ends: a direct executor for
 * the twelve ids in ExecutableCapabilityIds, and an optional host runner for the five run ids.
 * Every entry point trims the capability id first. It then checks registration, argument shape and
 * whether the id can execute, in that order. Preview asks the back end for a target and issues a
 * five-minute confirmation token bound to the id, the arguments and the target fingerprint. Run
 * previews again, consumes that token, and only then executes. Confirm, GetStatus and Cancel only
 * answer blocked or not supported.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.SecondaryData;

public sealed class AssetAnalysisMcpActionHandler : IActionHandler
{
    public const string InspectionOptionsSaveCapabilityId = "asset.inspection.options.save";
    public const string InspectionPacpMdbImportCapabilityId = "asset.inspection.pacpMdb.import.run";
    public const string InspectionSurveyDataImportCapabilityId = "asset.inspection.surveyData.import.run";
    public const string InspectionT4VaultImportCapabilityId = "asset.inspection.t4Vault.import.run";
    public const string InspectionITPipesImportCapabilityId = "asset.inspection.itPipes.import.run";
    public const string InspectionEuCctvImportCapabilityId = "asset.inspection.euCctv.import.run";
    public const string InspectionActiveStatusRefreshCapabilityId = "asset.inspection.activeStatus.refresh.run";
    public const string InspectionActiveSetCapabilityId = "asset.inspection.active.set";
    public const string InspectionClearCapabilityId = "asset.inspection.clear.run";
    public const string InspectionReverseDirectionCapabilityId = "asset.inspection.direction.reverse.run";
    public const string InspectionSplitCapabilityId = "asset.inspection.split.run";
    public const string LofDefinitionSaveCapabilityId = "asset.lof.definition.save";
    public const string CofDefinitionSaveCapabilityId = "asset.cof.definition.save";
    public const string LofScoringSaveCapabilityId = "asset.lof.scoring.save";
    public const string CofScoringSaveCapabilityId = "asset.cof.scoring.save";
    public const string LofScoringReclassifyCapabilityId = "asset.lof.scoring.reclassify.run";
    public const string CofScoringReclassifyCapabilityId = "asset.cof.scoring.reclassify.run";
    public const string LofScoringValueRangeApplyCapabilityId = "asset.lof.scoring.valueRange.apply";
    public const string CofScoringValueRangeApplyCapabilityId = "asset.cof.scoring.valueRange.apply";
    public const string LofRunCapabilityId = "asset.lof.run";
    public const string CofRunCapabilityId = "asset.cof.run";
    public const string RiskDefinitionSaveCapabilityId = "asset.risk.definition.save";
    public const string RiskActiveSetCapabilityId = "asset.risk.active.set";
    public const string RiskRunCapabilityId = "asset.risk.run";
    public const string RehabActiveSetCapabilityId = "asset.rehab.active.set";
    public const string RehabRunCapabilityId = "asset.rehab.run";
    public const string RulRunCapabilityId = "asset.rul.run";
    /// <summary>
    /// ResolveRulBaseTargetName accepts only this name, trimmed and compared ignoring case, and it
    /// always returns this constant.
    /// </summary>
    public const string RulBaseDatasetId = "Base";
    public const string RulSingletonInvalidRequestMessage = "Remaining Useful Life is singleton; only Base is supported.";
    /// <summary>
    /// Lifetime passed to the preview store for each token that Preview issues. The expiry the
    /// store reports back is copied onto the preview payload.
    /// </summary>
    private static readonly System.TimeSpan PreviewTokenTtl = System.TimeSpan.FromMinutes(5);
    /// <summary>
    /// Registered ids come from the capability provider's action specs. An id outside this set is
    /// answered as unregistered or not supported by the availability, handle, preview, run,
    /// confirm, status and cancel paths. Comparison is ordinal, so case must match exactly after
    /// trimming.
    /// </summary>
    private static readonly HashSet<string> CapabilityIds = new(
        AssetAnalysisMcpCapabilityProvider.ActionSpecs
            .Select(spec => spec.CapabilityId),
        System.StringComparer.Ordinal);
    /// <summary>
    /// Ids the direct executor runs. A registered id that is in neither this set nor
    /// RunCapabilityIds is reported unavailable or blocked, even when a runner is present.
    /// </summary>
    private static readonly HashSet<string> ExecutableCapabilityIds = new(
        new[]
        {
            InspectionOptionsSaveCapabilityId,
            InspectionPacpMdbImportCapabilityId,
            InspectionActiveSetCapabilityId,
            LofDefinitionSaveCapabilityId,
            CofDefinitionSaveCapabilityId,
            LofScoringSaveCapabilityId,
            CofScoringSaveCapabilityId,
            LofScoringValueRangeApplyCapabilityId,
            CofScoringValueRangeApplyCapabilityId,
            RiskDefinitionSaveCapabilityId,
            RiskActiveSetCapabilityId,
            RehabActiveSetCapabilityId,
        },
        System.StringComparer.Ordinal);
    /// <summary>
    /// These ids go to _runActionRunner instead of the executor, and without a runner they are
    /// blocked. Of these, only RUL has its arguments checked in this handler before reaching the
    /// runner.
    /// </summary>
    private static readonly HashSet<string> RunCapabilityIds = new(
        new[]
        {
            LofRunCapabilityId,
            CofRunCapabilityId,
            RiskRunCapabilityId,
            RehabRunCapabilityId,
            RulRunCapabilityId,
        },
        System.StringComparer.Ordinal);
    private readonly IAssetAnalysisDirectActionExecutor _executor;
    /// <summary>
    /// Null when the handler is built without a runner. Each use is guarded by CanExecute or a null
    /// check, so run ids then resolve to blocked or unavailable.
    /// </summary>
    private readonly IAssetAnalysisRunActionRunner? _runActionRunner;
    /// <summary>
    /// Each public constructor creates a new InMemoryActionPreviewStore, while the internal
    /// constructors accept any store.
    /// </summary>
    private readonly IActionPreviewStore _previewStore;

    public AssetAnalysisMcpActionHandler()
        : this(new AssetAnalysisDirectActionExecutor(), null, new InMemoryActionPreviewStore())
    {
    }

    public AssetAnalysisMcpActionHandler(IAssetAnalysisActionObserver actionObserver)
        : this(new AssetAnalysisDirectActionExecutor(actionObserver), null, new InMemoryActionPreviewStore())
    {
    }

    public AssetAnalysisMcpActionHandler(IAssetAnalysisRunActionRunner runActionRunner)
        : this(new AssetAnalysisDirectActionExecutor(), runActionRunner, new InMemoryActionPreviewStore())
    {
    }

    public AssetAnalysisMcpActionHandler(
        IAssetAnalysisActionObserver actionObserver,
        IAssetAnalysisRunActionRunner runActionRunner)
        : this(new AssetAnalysisDirectActionExecutor(actionObserver), runActionRunner, new InMemoryActionPreviewStore())
    {
    }

    internal AssetAnalysisMcpActionHandler(
        IAssetAnalysisDirectActionExecutor executor,
        IActionPreviewStore previewStore)
        : this(executor, null, previewStore)
    {
    }

    /// <summary>
    /// All other constructors chain here. The executor and the preview store are mandatory; a null
    /// runner leaves the run ids blocked.
    /// </summary>
    internal AssetAnalysisMcpActionHandler(
        IAssetAnalysisDirectActionExecutor executor,
        IAssetAnalysisRunActionRunner? runActionRunner,
        IActionPreviewStore previewStore)
    {
        _executor = executor ?? throw new System.ArgumentNullException(nameof(executor));
        _runActionRunner = runActionRunner;
        _previewStore = previewStore ?? throw new System.ArgumentNullException(nameof(previewStore));
    }

    /// <summary>
    /// Static check with no knowledge of a runner. Run ids are not in ExecutableCapabilityIds, so
    /// they fall to the second branch and are reported unavailable; ResolveAvailability is the
    /// instance form that consults the runner. Executable ids get the executor's own availability.
    /// </summary>
    public static CapabilityAvailability GetAvailability(string capabilityId)
    {
        var normalized = Normalize(capabilityId);
        return !CapabilityIds.Contains(normalized)
            ? CapabilityAvailability.Unavailable("Asset analysis action capability is not registered.")
            : !ExecutableCapabilityIds.Contains(normalized)
                ? CapabilityAvailability.Unavailable("Asset analysis direct action is source-backed in the MCP contract but requires shared workflow extraction or a concrete host action runner before execution.")
                : AssetAnalysisDirectActionExecutor.GetAvailability(normalized);
    }

    /// <summary>
    /// Unregistered ids are unavailable. Run ids ask the runner, or are unavailable when there is
    /// none, and all other ids use the static GetAvailability. Example: asset.rul.run with no
    /// runner yields the shared-workflow message.
    /// </summary>
    public CapabilityAvailability ResolveAvailability(string capabilityId)
    {
        var normalized = Normalize(capabilityId);
        return !CapabilityIds.Contains(normalized)
            ? CapabilityAvailability.Unavailable("Asset analysis action capability is not registered.")
            : RunCapabilityIds.Contains(normalized)
                ? _runActionRunner?.GetAvailability(normalized) ??
                  CapabilityAvailability.Unavailable("Asset analysis direct action is source-backed in the MCP contract but requires shared workflow extraction or a concrete host action runner before execution.")
                : GetAvailability(normalized);
    }

    /// <summary>
    /// The id is trimmed before lookup, so " asset.risk.run " is handled, while "Asset.Risk.Run" is
    /// not because the set is ordinal.
    /// </summary>
    public bool CanHandle(string capabilityId)
    {
        return CapabilityIds.Contains(Normalize(capabilityId));
    }

    /// <summary>
    /// The checks run in a fixed order, so the most basic failure wins: unregistered, then
    /// non-object arguments, then blocked, then whatever the back end returns. A back-end result
    /// other than success is passed back untouched. A token is issued only when the payload is an
    /// AssetAnalysisDirectActionPreview, and the token and its expiry are written into that same
    /// payload before it is returned.
    /// </summary>
    public ActionResult Preview(ActionPreviewRequest request)
    {
        var normalized = Normalize(request.CapabilityId);
        if (!CanHandle(normalized))
        {
            return ActionResult.NotSupported(normalized);
        }

        // A default JsonElement (Undefined) also passes, so omitting the arguments entirely is
        // accepted here, while arrays, strings and numbers are rejected.
        if (!HasObjectArguments(request.Arguments))
        {
            return ActionResult.InvalidRequest(normalized, "Action arguments must be a JSON object describing the asset analysis target.");
        }

        if (!CanExecute(normalized))
        {
            return Blocked(normalized);
        }

        var previewResult = PreviewExecutable(normalized, request.Arguments);
        if (!string.Equals(previewResult.Outcome, "success", System.StringComparison.Ordinal))
        {
            return previewResult;
        }

        if (previewResult.Payload is not AssetAnalysisDirectActionPreview preview)
        {
            return ActionResult.NotReady(normalized, "Asset analysis preview did not resolve an executable target.");
        }

        // The token is bound to the trimmed id, the raw arguments and the preview's fingerprint;
        // Run later passes the same three values back to the store.
        var issued = _previewStore.Issue(
            normalized,
            request.Arguments,
            preview.GetConfirmationFingerprint(),
            PreviewTokenTtl);
        preview.ConfirmationToken = issued.ConfirmationToken;
        preview.ExpiresAt = issued.ExpiresAt;

        return ActionResult.Success(
            normalized,
            nameof(AssetAnalysisMcpActionHandler),
            preview,
            "Asset analysis action is ready. Use the returned short-lived confirmationToken with run_action.");
    }

    /// <summary>
    /// A registered id is always answered with Blocked here, and an unregistered one with
    /// NotSupported. The token from Preview is checked in Run instead.
    /// </summary>
    public ActionResult Confirm(ActionConfirmation request)
    {
        return BlockedOrUnsupported(request.CapabilityId);
    }

    /// <summary>
    /// Run does not rely on the earlier preview. It previews again to get the current fingerprint,
    /// then consumes the token against the id, the token, the arguments and that fresh fingerprint.
    /// Only a valid consumption reaches RunExecutable; otherwise the store's message becomes an
    /// invalid-request result.
    /// </summary>
    public ActionResult Run(ActionRunRequest request)
    {
        var normalized = Normalize(request.CapabilityId);
        if (!CanHandle(normalized))
        {
            return ActionResult.NotSupported(normalized);
        }

        if (!HasObjectArguments(request.Arguments))
        {
            return ActionResult.InvalidRequest(normalized, "Action arguments must be a JSON object describing the asset analysis target.");
        }

        if (!CanExecute(normalized))
        {
            return Blocked(normalized);
        }

        // For RUL the arguments are validated here and again inside RunExecutable; for other ids
        // PreviewExecutable goes straight to the back end.
        var previewResult = PreviewExecutable(normalized, request.Arguments);
        if (!string.Equals(previewResult.Outcome, "success", System.StringComparison.Ordinal))
        {
            return previewResult;
        }

        if (previewResult.Payload is not AssetAnalysisDirectActionPreview preview)
        {
            return ActionResult.NotReady(normalized, "Asset analysis run did not resolve an executable target.");
        }

        // Passing the recomputed fingerprint lets the store compare the target as it resolves now
        // against the one seen when the token was issued.
        var consumed = _previewStore.Consume(
            normalized,
            request.ConfirmationToken,
            request.Arguments,
            preview.GetConfirmationFingerprint());
        if (!consumed.IsValid)
        {
            return ActionResult.InvalidRequest(normalized, consumed.Message);
        }

        return RunExecutable(normalized, request.ConfirmationToken, request.Arguments);
    }

    /// <summary>
    /// This handler keeps no run state for status or cancel, so both give the same
    /// blocked-or-unsupported answer as Confirm.
    /// </summary>
    public ActionResult GetStatus(ActionStatusRequest request)
    {
        return BlockedOrUnsupported(request.CapabilityId);
    }

    public ActionResult Cancel(ActionCancelRequest request)
    {
        return BlockedOrUnsupported(request.CapabilityId);
    }

    private static ActionResult BlockedOrUnsupported(string capabilityId)
    {
        var normalized = Normalize(capabilityId);
        return CapabilityIds.Contains(normalized) ? Blocked(normalized) : ActionResult.NotSupported(normalized);
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this reads: the id is in the executable set, or it is a
    /// run id and a runner is present.
    /// </summary>
    private bool CanExecute(string capabilityId)
    {
        return ExecutableCapabilityIds.Contains(capabilityId) ||
               RunCapabilityIds.Contains(capabilityId) && _runActionRunner is not null;
    }

    /// <summary>
    /// Run ids get the RUL check first, so an invalid RUL request is rejected before the runner
    /// sees it; the fallback to Blocked covers a missing runner. All other ids go to the executor.
    /// </summary>
    private ActionResult PreviewExecutable(string capabilityId, JsonElement arguments)
    {
        if (RunCapabilityIds.Contains(capabilityId))
        {
            var invalid = ValidateRunArguments(capabilityId, arguments);
            if (invalid is not null)
            {
                return invalid;
            }

            return _runActionRunner?.Preview(CreatePreviewRequest(capabilityId, arguments)) ??
                   Blocked(capabilityId);
        }

        return _executor.Preview(CreatePreviewRequest(capabilityId, arguments));
    }

    /// <summary>
    /// Called only from Run after CanExecute has passed, which is why the runner can be
    /// dereferenced with ! for run ids. The request is rebuilt from the trimmed id instead of
    /// forwarding the caller's object.
    /// </summary>
    private ActionResult RunExecutable(string capabilityId, string confirmationToken, JsonElement arguments)
    {
        var invalid = ValidateRunArguments(capabilityId, arguments);
        if (invalid is not null)
        {
            return invalid;
        }

        var request = new ActionRunRequest
        {
            CapabilityId = capabilityId,
            ConfirmationToken = confirmationToken,
            Arguments = arguments,
        };

        return RunCapabilityIds.Contains(capabilityId)
            ? _runActionRunner!.Run(request)
            : _executor.Run(request);
    }

    /// <summary>
    /// Shared not-ready result for ids that are registered but cannot execute in this handler's
    /// configuration.
    /// </summary>
    private static ActionResult Blocked(string capabilityId)
    {
        return ActionResult.NotReady(
            capabilityId,
            "Asset analysis direct action requires shared workflow extraction or a host action runner before execution.",
            new
            {
                RequiresSharedWorkflowExtraction = false,
                RequiresHostActionRunner = true,
                RequiresConfirmation = true,
                ConfirmationCompleted = true,
            });
    }

    /// <summary>
    /// Null becomes an empty string, so a null id can be looked up without throwing.
    /// </summary>
    private static string Normalize(string capabilityId)
    {
        return capabilityId?.Trim() ?? string.Empty;
    }

    private static bool HasObjectArguments(JsonElement arguments)
    {
        return arguments.ValueKind is JsonValueKind.Object or JsonValueKind.Undefined;
    }

    private static ActionPreviewRequest CreatePreviewRequest(string capabilityId, JsonElement arguments)
    {
        return new ActionPreviewRequest
        {
            CapabilityId = capabilityId,
            Arguments = arguments,
        };
    }

    /// <summary>
    /// Maps a run id to the dataset name it targets. RUL is forced to Base. The other four ids map
    /// to a dataset type whose name argument is read by GetDatasetId, and a missing name gives an
    /// empty string. Any other id, including an unregistered one, throws. Example: asset.risk.run
    /// with {"riskName":"R1"} returns R1, but {"datasetId":"D","riskName":"R1"} returns D.
    /// </summary>
    public static string ResolveRunTargetName(string capabilityId, JsonElement arguments)
    {
        var normalized = Normalize(capabilityId);
        if (normalized == RulRunCapabilityId)
        {
            return ResolveRulBaseTargetName(arguments);
        }

        var datasetType = normalized switch
        {
            RiskRunCapabilityId => "risk",
            RehabRunCapabilityId => "rehab",
            LofRunCapabilityId => "lof",
            CofRunCapabilityId => "cof",
            _ => throw new AssetAnalysisInvalidRequestException("Asset analysis run capability is not registered."),
        };

        return AssetAnalysisNameArguments.GetDatasetId(arguments, datasetType) ?? string.Empty;
    }

    /// <summary>
    /// Rejects any attempt to name a RUL dataset other than Base. A rulName property fails whatever
    /// its value, and datasetId or name fail unless they read Base. Non-string values are compared
    /// as raw JSON, so {"datasetId":null} gives the text null and is rejected, while {"name":" base
    /// "} passes.
    /// </summary>
    public static string ResolveRulBaseTargetName(JsonElement arguments)
    {
        if (TryReadString(arguments, "rulName", out var _))
        {
            throw new AssetAnalysisInvalidRequestException(
                "rulName is not supported. Remaining Useful Life is singleton; only Base is supported.");
        }

        if (TryReadString(arguments, "datasetId", out var datasetId) && !IsRulBase(datasetId))
        {
            throw new AssetAnalysisInvalidRequestException(RulSingletonInvalidRequestMessage);
        }

        if (TryReadString(arguments, "name", out var name) && !IsRulBase(name))
        {
            throw new AssetAnalysisInvalidRequestException(RulSingletonInvalidRequestMessage);
        }

        return RulBaseDatasetId;
    }

    private static bool IsRulBase(string? value)
    {
        return string.Equals(value?.Trim(), RulBaseDatasetId, System.StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Finds the first property whose name matches ignoring case and reports it as present whatever
    /// its value. Strings come back unescaped, and any other value returns its raw JSON text.
    /// Non-object arguments, including Undefined, count as absent.
    /// </summary>
    private static bool TryReadString(JsonElement arguments, string propertyName, out string? value)
    {
        value = null;
        if (arguments.ValueKind != JsonValueKind.Object)
        {
            return false;
        }

        foreach (var item in arguments.EnumerateObject())
        {
            if (!string.Equals(item.Name, propertyName, System.StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            value = item.Value.ValueKind == JsonValueKind.String
                ? item.Value.GetString()
                : item.Value.GetRawText();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only RUL has argument rules here. Null means the request may proceed; otherwise the
    /// exception message becomes an invalid-request result instead of escaping.
    /// </summary>
    private static ActionResult? ValidateRunArguments(string capabilityId, JsonElement arguments)
    {
        if (!string.Equals(capabilityId, RulRunCapabilityId, System.StringComparison.Ordinal))
        {
            return null;
        }

        try
        {
            ResolveRulBaseTargetName(arguments);
            return null;
        }
        catch (AssetAnalysisInvalidRequestException ex)
        {
            return ActionResult.InvalidRequest(capabilityId, ex.Message);
        }
    }
}
