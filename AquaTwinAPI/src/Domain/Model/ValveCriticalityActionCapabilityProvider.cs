/*
 * Describes and executes the native Valve Criticality workflow as two action capabilities that
 * need approval. One runs with saved or overridden settings, and the other evaluates explicit
 * valve IDs. The provider builds both records from one template switched by a flag. The handler
 * sends preview, run, status and cancel calls for those two IDs to an injected host runner. It
 * parses arguments on both preview and run, and before running it checks that the approved preview
 * matches the requested capability. Confirm is not part of this flow: callers preview, then run
 * with the returned confirmation token.
 */
using System;
using System.Collections.Generic;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.Model;

/// <summary>Capabilities for the dedicated native Valve Criticality workflow.</summary>
public sealed class ValveCriticalityActionCapabilityProvider :
    ICapabilityProvider, ICapabilityDefinitionProvider
{
    /// <summary>
    /// Optional; when it is absent, live capabilities report available.
    /// </summary>
    private readonly Func<CapabilityAvailability>? _availability;

    public ValveCriticalityActionCapabilityProvider(Func<CapabilityAvailability>? availability = null)
        => _availability = availability;

    public IReadOnlyList<CapabilityInfo> GetCapabilities()
        => Create(_availability?.Invoke() ?? CapabilityAvailability.Available());

    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions()
        => Create(CapabilityAvailability.Available());

    /// <summary>
    /// Always returns two records, run first and evaluate second, sharing one availability value.
    /// </summary>
    private static IReadOnlyList<CapabilityInfo> Create(CapabilityAvailability availability)
        => new[] { CreateOne(false, availability), CreateOne(true, availability) };

    /// <summary>
    /// The evaluate flag selects the ID, name, description, examples and argument schema;
    /// everything else, including licenses and approval, is the same for both.
    /// </summary>
    private static CapabilityInfo CreateOne(bool evaluate, CapabilityAvailability availability) => new()
    {
        SchemaVersion = "2026-10-13",
        ArgumentSchema = ValveCriticalityArguments.CreateSchema(evaluate),
        CapabilityId = evaluate ? ValveCriticalityActionHandler.EvaluateValvesListCapabilityId : ValveCriticalityActionHandler.RunCapabilityId,
        DisplayName = evaluate ? "Evaluate Valve Criticality for exact valve IDs" : "Run Valve Criticality",
        Description = (evaluate
            ? "Evaluate exact valveIds from the effective valve layer and ID field. Requires SystemValve. Returns all produced pounds without replacing the normal Valve Criticality result."
            : "Run existing Valve Criticality and update its normal result owner without opening report UI.")
            + " Optional options inherit saved values; supplied overrides apply only to this request. options keys: networkSource (DigitalTwin|GISConnectivity), isolationMethod (SystemValve|ClosablePipe), applyPipeSelection (boolean), transmissionSelection, targetSelection, valveLayer, valveIdField, valveWhereClause (existing valve-layer query only), valveSizeField, valveSizeCutoff (finite number), closablePipeSelection, customerMethod (WithinDistance|LateralLayer|PipeIDField), customerLayer, customerSearchDistance (finite number; nonpositive retains native unbuffered behavior), lateralLayer, customerPipeIdField, categorizeCustomers (boolean), customerCategoryMethod (0 customer|1 lateral), customerCategoryField, time (native time string), minPressure, maxVelocity, maxHeadlossPer1000, demandPerCapitaPerDay (finite numbers; nonpositive demand retains native fallback), computeIdleFacilities, assessDisconnected, excludeExistingLowPressurePipes (booleans). Other fields are strings. Omitted values inherit saved settings; null and unknown fields are rejected. Consequence values use current project units; computeIdleFacilities and assessDisconnected retain native behavior.",
        Lane = CapabilityLane.Action,
        Domain = { "model", "water" },
        ObjectType = "valveCriticality",
        Licenses = { "Water", "Asset" },
        HostMode = { "arcgis" },
        Risk = CapabilityRisk.ExecuteWorkflow,
        RequiresApproval = true,
        Availability = availability,
        Examples =
        {
            new CapabilityExample
            {
                Label = evaluate ? "Evaluate two explicit valves" : "Run with saved settings",
                ArgumentsJson = evaluate ? "{\"valveIds\":[\"V100\",\"V200\"]}" : "{}"
            },
            new CapabilityExample
            {
                Label = "Override options for this request",
                ArgumentsJson = evaluate
                    ? "{\"valveIds\":[\"V100\"],\"options\":{\"isolationMethod\":\"SystemValve\",\"minPressure\":25}}"
                    : "{\"options\":{\"networkSource\":\"GISConnectivity\",\"customerMethod\":\"WithinDistance\"}}"
            }
        }
    };
}

/// <summary>Preview/run/status/cancel adapter. Actual model calculation lives in the ArcGIS host.</summary>
public sealed class ValveCriticalityActionHandler : IActionJobHandler
{
    public const string RunCapabilityId = "model.valveCriticality.run";
    public const string EvaluateValvesListCapabilityId = "model.valveCriticality.evaluateValvesList";
    /// <summary>
    /// May be null; every operation for a handled ID then returns NotReady through MissingRunner
    /// instead of throwing.
    /// </summary>
    private readonly IValveCriticalityActionRunner? _runner;

    public ValveCriticalityActionHandler(IValveCriticalityActionRunner? runner = null) => _runner = runner;

    public bool CanHandle(string capabilityId) => capabilityId
        is RunCapabilityId or EvaluateValvesListCapabilityId;

    public ActionResult Preview(ActionPreviewRequest request)
    {
        // Checks run in order: unsupported ID, then argument errors, then missing runner, so bad
        // arguments are reported even without a host runner.
        if (!CanHandle(request.CapabilityId)) return ActionResult.NotSupported(request.CapabilityId);
        var parsed = ValveCriticalityActionRequest.Parse(
            request.CapabilityId, request.Arguments, request.CancellationToken);
        if (!parsed.IsValid) return ActionResult.InvalidRequest(request.CapabilityId, parsed.ErrorMessage!, parsed.Validation);
        if (_runner == null) return MissingRunner(request.CapabilityId);

        var result = _runner.Preview(parsed.Request!);
        // A success is passed on only if its payload is a preview for this same capability;
        // otherwise it becomes NotReady.
        if (result.Outcome == "success"
            && (result.Payload is not ValveCriticalityActionPreview preview
                || preview.CapabilityId != request.CapabilityId))
        {
            return ActionResult.NotReady(
                request.CapabilityId,
                "Valve Criticality preview did not resolve the requested executable target.");
        }
        return result;
    }

    /// <summary>
    /// Always refuses and names the preview-then-run sequence.
    /// </summary>
    public ActionResult Confirm(ActionConfirmation request)
        => ActionResult.InvalidRequest(request.CapabilityId,
            "Use preview_action followed by run_action with the returned confirmationToken.");

    public ActionResult Run(ActionRunRequest request)
    {
        if (!CanHandle(request.CapabilityId)) return ActionResult.NotSupported(request.CapabilityId);
        // A non-null result from the guard stops the run here; otherwise the guard supplies the
        // approved preview and authorization used below.
        var authorized = ActionExecutionAuthorizationGuard.Require<ValveCriticalityActionPreview>(request, request.CapabilityId, out var preview, out var authorization);
        if (authorized != null) return authorized;
        // Stops an approval issued for one of the two capabilities from running the other.
        if (preview.CapabilityId != request.CapabilityId)
            return ActionResult.InvalidRequest(request.CapabilityId, "The approved Valve Criticality action does not match the request.");
        if (request.JobContext == null)
            return ActionResult.InvalidRequest(request.CapabilityId, "Valve Criticality requires an action job context.");

        // Arguments are parsed again because Run gets its own arguments, not the request parsed
        // during Preview.
        var parsed = ValveCriticalityActionRequest.Parse(
            request.CapabilityId, request.Arguments, request.CancellationToken);
        if (!parsed.IsValid) return ActionResult.InvalidRequest(request.CapabilityId, parsed.ErrorMessage!, parsed.Validation);
        if (_runner == null) return MissingRunner(request.CapabilityId);

        // Last cancellation check before the job is handed to the host runner.
        request.CancellationToken.ThrowIfCancellationRequested();
        return _runner.Run(parsed.Request!, preview, authorization, request.JobContext);
    }

    /// <summary>
    /// A null runner, or a null result from it, gives NotReady; IDs this handler does not own give
    /// NotSupported.
    /// </summary>
    public ActionResult GetStatus(ActionStatusRequest request)
        => CanHandle(request.CapabilityId)
            ? _runner?.GetStatus(request) ?? MissingRunner(request.CapabilityId)
            : ActionResult.NotSupported(request.CapabilityId);

    /// <summary>
    /// Routed the same way as GetStatus.
    /// </summary>
    public ActionResult Cancel(ActionCancelRequest request)
        => CanHandle(request.CapabilityId)
            ? _runner?.Cancel(request) ?? MissingRunner(request.CapabilityId)
            : ActionResult.NotSupported(request.CapabilityId);

    private static ActionResult MissingRunner(string capabilityId)
        => ActionResult.NotReady(capabilityId, "Valve Criticality requires an ArcGIS host action runner.");
}
