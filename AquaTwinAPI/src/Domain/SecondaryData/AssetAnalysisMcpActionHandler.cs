/*
 * Routes asset analysis action requests either to a direct executor or to an optional host run
 * runner, depending on which fixed id set the trimmed capability id belongs to. Preview and Run
 * both check the id against the registered ids taken from the capability provider's action specs.
 * They also require object-shaped arguments, and they return a not-ready result for ids that no
 * back end can execute. Run must also pass the execution authorization guard, whose prepared
 * preview and start authorization are handed on to the back end. Remaining Useful Life runs are
 * singleton, so both paths reject arguments that name any dataset other than Base.
 */
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;

using System.Text.Json;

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
    public const string InspectionDeleteCapabilityId = "asset.inspection.delete";
    public const string InspectionClearCapabilityId = "asset.inspection.clear.run";
    public const string InspectionReverseDirectionCapabilityId = "asset.inspection.direction.reverse.run";
    public const string InspectionSplitCapabilityId = "asset.inspection.split.run";
    public const string LofDefinitionSaveCapabilityId = "asset.lof.definition.save";
    public const string CofDefinitionSaveCapabilityId = "asset.cof.definition.save";
    public const string LofDeleteCapabilityId = "asset.lof.delete";
    public const string CofDeleteCapabilityId = "asset.cof.delete";
    public const string LofScoringSaveCapabilityId = "asset.lof.scoring.save";
    public const string CofScoringSaveCapabilityId = "asset.cof.scoring.save";
    public const string LofScoringReclassifyCapabilityId = "asset.lof.scoring.reclassify.run";
    public const string CofScoringReclassifyCapabilityId = "asset.cof.scoring.reclassify.run";
    public const string LofScoringValueRangeApplyCapabilityId = "asset.lof.scoring.valueRange.apply";
    public const string CofScoringValueRangeApplyCapabilityId = "asset.cof.scoring.valueRange.apply";
    public const string LofRunCapabilityId = "asset.lof.run";
    public const string CofRunCapabilityId = "asset.cof.run";
    public const string RiskDefinitionSaveCapabilityId = "asset.risk.definition.save";
    public const string RiskDeleteCapabilityId = "asset.risk.delete";
    public const string RiskActiveSetCapabilityId = "asset.risk.active.set";
    public const string RiskRunCapabilityId = "asset.risk.run";
    public const string RehabCloneCapabilityId = "asset.rehab.clone";
    public const string RehabDeleteCapabilityId = "asset.rehab.delete";
    public const string RehabActiveSetCapabilityId = "asset.rehab.active.set";
    public const string RehabRunCapabilityId = "asset.rehab.run";
    public const string RulRunCapabilityId = "asset.rul.run";
    /// <summary>
    /// This is the only dataset id accepted for Remaining Useful Life; IsRulBase compares against
    /// it ignoring case and surrounding whitespace.
    /// </summary>
    public const string RulBaseDatasetId = "Base";
    public const string RulSingletonInvalidRequestMessage = "Remaining Useful Life is singleton; only Base is supported.";

    /// <summary>
    /// Holds every registered action id, read once from the provider's action specs. Membership
    /// checks here are ordinal and case-sensitive, so an id must match exactly after trimming.
    /// </summary>
    private static readonly HashSet<string> CapabilityIds = AssetAnalysisMcpCapabilityProvider.ActionSpecs
        .Select(spec => spec.CapabilityId)
        .ToHashSet(StringComparer.Ordinal);

    /// <summary>
    /// Ids the direct executor handles without a host runner. A registered id that is in neither
    /// this set nor RunCapabilityIds never executes; Preview and Run answer it with the Blocked
    /// result.
    /// </summary>
    private static readonly HashSet<string> ExecutableCapabilityIds = new(
    [
        InspectionOptionsSaveCapabilityId,
        InspectionPacpMdbImportCapabilityId,
        InspectionActiveSetCapabilityId,
        InspectionDeleteCapabilityId,
        LofDefinitionSaveCapabilityId,
        CofDefinitionSaveCapabilityId,
        LofDeleteCapabilityId,
        CofDeleteCapabilityId,
        LofScoringSaveCapabilityId,
        CofScoringSaveCapabilityId,
        LofScoringValueRangeApplyCapabilityId,
        CofScoringValueRangeApplyCapabilityId,
        RiskDefinitionSaveCapabilityId,
        RiskDeleteCapabilityId,
        RiskActiveSetCapabilityId,
        RehabCloneCapabilityId,
        RehabDeleteCapabilityId,
        RehabActiveSetCapabilityId,
    ], StringComparer.Ordinal);

    /// <summary>
    /// Ids that execute only through _runActionRunner; CanExecute counts them as executable only
    /// when a runner was supplied.
    /// </summary>
    private static readonly HashSet<string> RunCapabilityIds = new(
    [
        LofRunCapabilityId,
        CofRunCapabilityId,
        RiskRunCapabilityId,
        RehabRunCapabilityId,
        RulRunCapabilityId,
    ], StringComparer.Ordinal);

    /// <summary>
    /// Never null; the innermost constructor enforces this.
    /// </summary>
    private readonly IAssetAnalysisDirectActionExecutor _executor;
    /// <summary>
    /// When this is null, every id in RunCapabilityIds is blocked and ResolveAvailability reports
    /// it unavailable.
    /// </summary>
    private readonly IAssetAnalysisRunActionRunner? _runActionRunner;

    /// <summary>
    /// Builds a default direct executor with no run runner, so run capabilities stay blocked.
    /// </summary>
    public AssetAnalysisMcpActionHandler()
        : this(new AssetAnalysisDirectActionExecutor(), null)
    {
    }

    public AssetAnalysisMcpActionHandler(IAssetAnalysisActionObserver actionObserver)
        : this(new AssetAnalysisDirectActionExecutor(actionObserver), null)
    {
    }

    public AssetAnalysisMcpActionHandler(IAssetAnalysisRunActionRunner runActionRunner)
        : this(new AssetAnalysisDirectActionExecutor(), runActionRunner)
    {
    }

    /// <summary>
    /// The observer goes to the new direct executor; passing a null runner here leaves run
    /// capabilities blocked.
    /// </summary>
    public AssetAnalysisMcpActionHandler(
        IAssetAnalysisActionObserver actionObserver,
        IAssetAnalysisRunActionRunner? runActionRunner)
        : this(new AssetAnalysisDirectActionExecutor(actionObserver), runActionRunner)
    {
    }

    /// <summary>
    /// Accepts a caller-supplied executor and leaves run capabilities blocked.
    /// </summary>
    internal AssetAnalysisMcpActionHandler(IAssetAnalysisDirectActionExecutor executor)
        : this(executor, null)
    {
    }

    internal AssetAnalysisMcpActionHandler(
        IAssetAnalysisDirectActionExecutor executor,
        IAssetAnalysisRunActionRunner? runActionRunner)
    {
        _executor = executor ?? throw new ArgumentNullException(nameof(executor));
        _runActionRunner = runActionRunner;
    }

    /// <summary>
    /// This static check ignores any run runner. Registered run ids fall through to the unavailable
    /// message, and only executable ids are delegated to the direct executor's own availability
    /// check.
    /// </summary>
    public static CapabilityAvailability GetAvailability(string capabilityId)
    {
        var normalized = Normalize(capabilityId);
        if (!CapabilityIds.Contains(normalized))
        {
            return CapabilityAvailability.Unavailable("Asset analysis action capability is not registered.");
        }

        return ExecutableCapabilityIds.Contains(normalized)
            ? AssetAnalysisDirectActionExecutor.GetAvailability(normalized)
            : CapabilityAvailability.Unavailable(
                "Asset analysis direct action is source-backed in the MCP contract but requires shared workflow extraction or a concrete host action runner before execution.");
    }

    /// <summary>
    /// Uses the same registration check as GetAvailability, but run ids ask the runner first; with
    /// no runner, or a null answer from it, they get the unavailable message. Other ids fall back
    /// to GetAvailability, where trimming again changes nothing.
    /// </summary>
    public CapabilityAvailability ResolveAvailability(string capabilityId)
    {
        var normalized = Normalize(capabilityId);
        if (!CapabilityIds.Contains(normalized))
        {
            return CapabilityAvailability.Unavailable("Asset analysis action capability is not registered.");
        }

        if (RunCapabilityIds.Contains(normalized))
        {
            return _runActionRunner?.GetAvailability(normalized) ?? CapabilityAvailability.Unavailable(
                "Asset analysis direct action is source-backed in the MCP contract but requires shared workflow extraction or a concrete host action runner before execution.");
        }

        return GetAvailability(normalized);
    }

    /// <summary>
    /// Returns true for any registered id, including ones that cannot execute yet; readiness is
    /// decided separately by CanExecute.
    /// </summary>
    public bool CanHandle(string capabilityId)
    {
        return CapabilityIds.Contains(Normalize(capabilityId));
    }

    /// <summary>
    /// The order of checks matters. Unknown ids are not supported, non-object arguments are
    /// rejected with a family-specific root description, and unexecutable ids are blocked. Only
    /// after all that does a back end build the preview.
    /// </summary>
    public ActionResult Preview(ActionPreviewRequest request)
    {
        var capabilityId = Normalize(request.CapabilityId);
        if (!CanHandle(capabilityId))
        {
            return ActionResult.NotSupported(capabilityId);
        }

        if (!HasObjectArguments(request.Arguments))
        {
            return ActionResult.InvalidRequest(
                capabilityId,
                "Action arguments must be a JSON object describing the asset analysis target.",
                DescribeActionRoot(capabilityId, request.Arguments));
        }

        if (!CanExecute(capabilityId))
        {
            return Blocked(capabilityId);
        }

        var preview = PreviewExecutable(
            capabilityId,
            request.Arguments,
            request.CancellationToken);
        // Any non-success outcome from the executor or runner, including a RUL argument rejection,
        // is returned unchanged.
        if (!string.Equals(preview.Outcome, "success", StringComparison.Ordinal))
        {
            return preview;
        }

        // A success whose payload is not the direct action preview type is downgraded to not
        // ready, because Run's guard is typed to that preview.
        if (preview.Payload is not AssetAnalysisDirectActionPreview directActionPreview)
        {
            return ActionResult.NotReady(
                capabilityId,
                "Asset analysis preview did not resolve an executable target.",
                null);
        }

        return ActionResult.Success(
            capabilityId,
            nameof(AssetAnalysisMcpActionHandler),
            directActionPreview,
            "Asset analysis action is ready. Use the returned short-lived confirmationToken with run_action.");
    }

    /// <summary>
    /// Registered ids are always answered as blocked and all others as not supported, whatever the
    /// request holds.
    /// </summary>
    public ActionResult Confirm(ActionConfirmation request)
    {
        return BlockedOrUnsupported(request.CapabilityId);
    }

    /// <summary>
    /// Repeats Preview's checks but puts the authorization guard first, so an unauthorized request
    /// is refused before its arguments are inspected.
    /// </summary>
    public ActionResult Run(ActionRunRequest request)
    {
        var capabilityId = Normalize(request.CapabilityId);
        if (!CanHandle(capabilityId))
        {
            return ActionResult.NotSupported(capabilityId);
        }

        // When the guard returns null, it has supplied the earlier prepared preview and an
        // execution start authorization through the out parameters. Both are passed on below with
        // null-forgiving operators.
        var authorizationFailure = ActionExecutionAuthorizationGuard.Require<AssetAnalysisDirectActionPreview>(
            request,
            capabilityId,
            out var preparedPreview,
            out var executionStart);
        if (authorizationFailure is not null)
        {
            return authorizationFailure;
        }

        if (!HasObjectArguments(request.Arguments))
        {
            return ActionResult.InvalidRequest(
                capabilityId,
                "Action arguments must be a JSON object describing the asset analysis target.",
                DescribeActionRoot(capabilityId, request.Arguments));
        }

        if (!CanExecute(capabilityId))
        {
            return Blocked(capabilityId);
        }

        // Cancellation is honored after all checks and before any back end work starts.
        request.CancellationToken.ThrowIfCancellationRequested();
        return RunExecutable(
            capabilityId,
            request.ConfirmationToken,
            request.Arguments,
            request.CancellationToken,
            preparedPreview!,
            executionStart!);
    }

    /// <summary>
    /// Trims the id itself because Confirm passes the raw request id.
    /// </summary>
    private static ActionResult BlockedOrUnsupported(string capabilityId)
    {
        var normalized = Normalize(capabilityId);
        return CapabilityIds.Contains(normalized)
            ? Blocked(normalized)
            : ActionResult.NotSupported(normalized);
    }

    /// <summary>
    /// Example: asset.rul.run is executable only when a runner was injected, whereas
    /// asset.lof.delete always is.
    /// </summary>
    private bool CanExecute(string capabilityId)
    {
        return ExecutableCapabilityIds.Contains(capabilityId)
            || (RunCapabilityIds.Contains(capabilityId) && _runActionRunner is not null);
    }

    /// <summary>
    /// Only run ids get this handler's RUL validation before reaching the runner; all other ids go
    /// straight to the direct executor.
    /// </summary>
    private ActionResult PreviewExecutable(
        string capabilityId,
        JsonElement arguments,
        CancellationToken cancellationToken)
    {
        if (RunCapabilityIds.Contains(capabilityId))
        {
            var validationFailure = ValidateRunArguments(capabilityId, arguments);
            if (validationFailure is not null)
            {
                return validationFailure;
            }

            return _runActionRunner?.Preview(CreatePreviewRequest(
            capabilityId,
            arguments,
            cancellationToken)) ?? Blocked(capabilityId);
        }

        return _executor.Preview(CreatePreviewRequest(
            capabilityId,
            arguments,
            cancellationToken));
    }

    /// <summary>
    /// RUL arguments are validated again here because Run never goes through PreviewExecutable.
    /// </summary>
    private ActionResult RunExecutable(
        string capabilityId,
        string confirmationToken,
        JsonElement arguments,
        CancellationToken cancellationToken,
        AssetAnalysisDirectActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart)
    {
        var validationFailure = ValidateRunArguments(capabilityId, arguments);
        if (validationFailure is not null)
        {
            return validationFailure;
        }

        // The new request carries the normalized id, so back ends never see the caller's untrimmed
        // value.
        var request = new ActionRunRequest
        {
            CapabilityId = capabilityId,
            ConfirmationToken = confirmationToken,
            Arguments = arguments,
            CancellationToken = cancellationToken,
        };

        // The null-forgiving runner access relies on CanExecute having already rejected run ids
        // when no runner exists.
        return RunCapabilityIds.Contains(capabilityId)
            ? _runActionRunner!.Run(request, preparedPreview, executionStart)
            : _executor.Run(request, preparedPreview, executionStart);
    }

    /// <summary>
    /// Shared not-ready result for registered ids that cannot execute. Its detail object is
    /// constant and says a direct path is possible but needs shared workflow extraction.
    /// </summary>
    private static ActionResult Blocked(string capabilityId)
    {
        return ActionResult.NotReady(
            capabilityId,
            "Asset analysis direct action requires shared workflow extraction or a host action runner before execution.",
            new
            {
                jsonRpcContractPresent = false,
                jsonRpcStubRemoved = true,
                directPossible = true,
                sharedWorkflowRequired = true,
            });
    }

    /// <summary>
    /// Turns null into an empty string and drops surrounding whitespace, so " asset.rul.run "
    /// becomes "asset.rul.run"; letter case is kept.
    /// </summary>
    private static string Normalize(string capabilityId)
    {
        return capabilityId?.Trim() ?? string.Empty;
    }

    /// <summary>
    /// Picks the argument validator for the id's family so that invalid-request results can
    /// describe the expected root shape. The boolean is true only for the family's distinguished
    /// action: run for LOF and COF, definition save for risk, and clone for rehab. The two guarded
    /// fallbacks are tried in order, management schema first; anything else gets null.
    /// </summary>
    private static ArgumentValidationError? DescribeActionRoot(string capabilityId, JsonElement arguments)
    {
        return capabilityId switch
        {
            LofRunCapabilityId
                or LofDeleteCapabilityId
                or LofDefinitionSaveCapabilityId
                or LofScoringSaveCapabilityId
                or LofScoringValueRangeApplyCapabilityId
                or LofScoringReclassifyCapabilityId => AssetLofActionArguments.ValidateEnvelope(
                    arguments,
                    capabilityId == LofRunCapabilityId),
            CofRunCapabilityId
                or CofDeleteCapabilityId
                or CofDefinitionSaveCapabilityId
                or CofScoringSaveCapabilityId
                or CofScoringValueRangeApplyCapabilityId
                or CofScoringReclassifyCapabilityId => AssetLofActionArguments.ValidateCofEnvelope(
                    arguments,
                    capabilityId == CofRunCapabilityId),
            RiskRunCapabilityId
                or RiskDeleteCapabilityId
                or RiskActiveSetCapabilityId
                or RiskDefinitionSaveCapabilityId => AssetRiskActionArguments.ValidateEnvelope(
                    arguments,
                    capabilityId == RiskDefinitionSaveCapabilityId),
            RehabRunCapabilityId
                or RehabDeleteCapabilityId
                or RehabActiveSetCapabilityId
                or RehabCloneCapabilityId => AssetRehabActionArguments.ValidateEnvelope(
                    arguments,
                    capabilityId == RehabCloneCapabilityId),
            RulRunCapabilityId => AssetRulArguments.DescribeRunRoot(arguments),
            InspectionPacpMdbImportCapabilityId => AssetInspectionImportArguments.DescribeRunRoot(arguments),
            InspectionOptionsSaveCapabilityId => AssetInspectionOptionsArguments.ValidateEnvelope(arguments),
            _ when AssetInspectionManagementArguments.GetSchema(capabilityId) is not null
                => AssetInspectionManagementArguments.DescribeRoot(arguments),
            _ when AssetInspectionImportArguments.IsBlockedAction(capabilityId)
                => AssetInspectionImportArguments.DescribeRunRoot(arguments),
            _ => null,
        };
    }

    /// <summary>
    /// Undefined counts as valid, so a request with no arguments passes; arrays, strings, numbers
    /// and JSON null are rejected.
    /// </summary>
    private static bool HasObjectArguments(JsonElement arguments)
    {
        return arguments.ValueKind is JsonValueKind.Undefined or JsonValueKind.Object;
    }

    private static ActionPreviewRequest CreatePreviewRequest(
        string capabilityId,
        JsonElement arguments,
        CancellationToken cancellationToken)
    {
        return new ActionPreviewRequest
        {
            CapabilityId = capabilityId,
            Arguments = arguments,
            CancellationToken = cancellationToken,
        };
    }

    /// <summary>
    /// RUL always resolves to Base or throws. LOF, COF, risk and rehab look up the dataset id for
    /// their type and give an empty string when the lookup returns null. Any other id, including
    /// non-run ids, throws.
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
    /// Checks run in a fixed order: any rulName key fails even when its value is Base, then
    /// datasetId is checked, then name. Absent keys are skipped, so {} resolves to Base. Example:
    /// {"DatasetId":" base "} passes, but {"name":"Pipe2"} throws on key name.
    /// </summary>
    public static string ResolveRulBaseTargetName(JsonElement arguments)
    {
        if (TryReadString(arguments, "rulName", out _))
        {
            throw RulIdentityFailure(arguments, "rulName", "rulName is not supported. Remaining Useful Life is singleton; only Base is supported.");
        }

        if (TryReadString(arguments, "datasetId", out var datasetId) && !IsRulBase(datasetId))
        {
            throw RulIdentityFailure(arguments, "datasetId", RulSingletonInvalidRequestMessage);
        }

        if (TryReadString(arguments, "name", out var nameValue) && !IsRulBase(nameValue))
        {
            throw RulIdentityFailure(arguments, "name", RulSingletonInvalidRequestMessage);
        }

        return RulBaseDatasetId;
    }

    /// <summary>
    /// Attaches the structured error from AssetRulArguments to the message-only exception through
    /// Exception.Data, keyed by the ArgumentValidationError type. ValidateRunArguments later passes
    /// the whole exception to GetDiagnostic.
    /// </summary>
    private static AssetAnalysisInvalidRequestException RulIdentityFailure(
        JsonElement arguments,
        string key,
        string message)
    {
        var exception = new AssetAnalysisInvalidRequestException(message);
        exception.Data[typeof(ArgumentValidationError)] = AssetRulArguments.DescribeIdentityFailure(
            arguments,
            key,
            message);
        return exception;
    }

    /// <summary>
    /// Null, or any value that differs from Base after trimming and ignoring case, is not Base.
    /// </summary>
    private static bool IsRulBase(string? value)
    {
        return string.Equals(value?.Trim(), RulBaseDatasetId, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns true for the first property whose name matches ignoring case. Its value is the
    /// string content for a JSON string and the raw JSON text otherwise, so 5 gives "5" and null
    /// gives "null", and neither counts as Base. Non-object arguments, including Undefined, report
    /// no property.
    /// </summary>
    private static bool TryReadString(JsonElement arguments, string propertyName, out string? value)
    {
        value = null;
        if (arguments.ValueKind != JsonValueKind.Object)
        {
            return false;
        }
        foreach (var property in arguments.EnumerateObject())
        {
            if (!string.Equals(property.Name, propertyName, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            value = property.Value.ValueKind == JsonValueKind.String
                ? property.Value.GetString()
                : property.Value.GetRawText();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only asset.rul.run has argument rules at this level; every other id returns null, meaning no
    /// failure. A thrown identity failure becomes an invalid-request result instead of escaping as
    /// an exception.
    /// </summary>
    private static ActionResult? ValidateRunArguments(string capabilityId, JsonElement arguments)
    {
        if (!string.Equals(capabilityId, RulRunCapabilityId, StringComparison.Ordinal))
        {
            return null;
        }

        try
        {
            ResolveRulBaseTargetName(arguments);
            return null;
        }
        catch (AssetAnalysisInvalidRequestException exception)
        {
            return ActionResult.InvalidRequest(
                capabilityId,
                exception.Message,
                AssetLofActionArguments.GetDiagnostic(exception));
        }
    }
}
