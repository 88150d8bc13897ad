using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.ApiSurface.HostInteraction;

/// <summary>The host interaction modes.</summary>
public static class HostInteractionModes
{
    /// <summary>
    /// Modes are compared ordinally and case-sensitively. Only Execute makes
    /// HostInteractionExecutionGuard demand an authorized start.
    /// </summary>
    public const string View = "view";
    public const string ManualOnly = "manualOnly";
    public const string Assist = "assist";
    public const string Execute = "execute";

    /// <summary>Returns true only for the fixed interaction-mode vocabulary.</summary>
    public static bool IsKnown(string mode) =>
        string.Equals(mode, View, StringComparison.Ordinal) ||
        string.Equals(mode, ManualOnly, StringComparison.Ordinal) ||
        string.Equals(mode, Assist, StringComparison.Ordinal) ||
        string.Equals(mode, Execute, StringComparison.Ordinal);
}

/// <summary>Typed semantic session returned by a visible host adapter.</summary>
public sealed class HostInteractionSession
{
    /// <summary>Host-scoped instance identifier.</summary>
    public string InteractionId { get; init; } = string.Empty;

    /// <summary>Capability identifier represented by this session.</summary>
    public string CapabilityId { get; init; } = string.Empty;

    /// <summary>Host kind that owns the representation.</summary>
    public string HostKind { get; init; } = string.Empty;

    /// <summary>Finite validation diagnostics. Defaults to an empty list.</summary>
    public IReadOnlyList<HostInteractionValidationMessage> ValidationMessages { get; init; } =
        Array.Empty<HostInteractionValidationMessage>();

    /// <summary>Ordered semantic interaction elements. Defaults to an empty list.</summary>
    public IReadOnlyList<HostInteractionElement> Elements { get; init; } =
        Array.Empty<HostInteractionElement>();
}

/// <summary>Typed child-session notification.</summary>
public sealed class HostInteractionChildSessionPayload
{
    /// <summary>Parent host interaction session.</summary>
    public HostInteractionSession Session { get; init; }

    /// <summary>Child session.</summary>
    public HostInteractionSession ChildSession { get; init; }

    /// <summary>Stable child interaction identifier.</summary>
    public string ChildInteractionId { get; init; } = string.Empty;

    /// <summary>Parent interaction identifier supplied by the child.</summary>
    public string ReportInteractionId { get; init; } = string.Empty;

    /// <summary>Native surface kind reported by the child.</summary>
    public string SurfaceKind { get; init; } = string.Empty;

    /// <summary>Bounded child dedupe key.</summary>
    public string SemanticKey { get; init; } = string.Empty;

    /// <summary>Child interaction sessions for composite capabilities.</summary>
    public IReadOnlyList<HostInteractionSession> ChildSessions { get; init; } =
        Array.Empty<HostInteractionSession>();

    /// <summary>Resolved export file path.</summary>
    public string FilePath { get; init; }

    /// <summary>Resolved native export content type.</summary>
    public string ContentType { get; init; }

    /// <summary>True when a native export failed.</summary>
    public bool ExportFailed { get; init; }
}

/// <summary>Validation diagnostic emitted beside a capability command payload.</summary>
public sealed class HostInteractionValidationMessage
{
    /// <summary>Content-free severity defined by the caller's vocabulary.</summary>
    public string Severity { get; init; } = string.Empty;

    /// <summary>Stable bounded diagnostic code.</summary>
    public string Code { get; init; } = string.Empty;

    /// <summary>Bounded human-readable diagnostic message.</summary>
    public string Message { get; init; } = string.Empty;
}

/// <summary>Visible semantic element exposed by the shared host interaction payload.</summary>
public sealed class HostInteractionElement
{
    /// <summary>
    /// Backing field holding the detached clone set through the init accessor.
    /// </summary>
    private JsonElement? _setValueSchema;

    /// <summary>Stable element identifier within an interaction.</summary>
    public string ElementId { get; init; } = string.Empty;

    /// <summary>Operator-facing element label.</summary>
    public string DisplayName { get; init; } = string.Empty;

    /// <summary>Operator-facing element description.</summary>
    public string Description { get; init; } = string.Empty;

    /// <summary>Semantic element type, such as "action" or "input".</summary>
    public string ElementType { get; init; } = string.Empty;

    /// <summary>Interaction mode; defaults to manualOnly.</summary>
    public string Mode { get; init; } = HostInteractionModes.ManualOnly;

    /// <summary>True when the element can be invoked; defaults to enabled.</summary>
    public bool IsEnabled { get; init; } = true;

    /// <summary>True when visible to actors; defaults to visible.</summary>
    public bool IsVisible { get; init; } = true;

    /// <summary>Command identifiers exposed for this element.</summary>
    public IReadOnlyList<string> SupportedCommands { get; init; } = Array.Empty<string>();

    /// <summary>Optional descriptions of the commands exposed for this element.</summary>
    [JsonPropertyName("commandDescriptions")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<HostInteractionCommand> CommandDescriptions { get; init; }

    /// <summary>Optional JSON contract for this element's setValue argument.</summary>
    [JsonPropertyName("setValueSchema")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public JsonElement? SetValueSchema
    {
        get => _setValueSchema;
        // Clone detaches the value from its source JsonDocument, so the schema stays readable
        // after that document is disposed. A null value stays null.
        init => _setValueSchema = value?.Clone();
    }

    /// <summary>Semantic value read from the visible host surface.</summary>
    public object Value { get; init; }
}

/// <summary>Command advertised by a host interaction element.</summary>
public sealed class HostInteractionCommand
{
    /// <summary>
    /// Backing field holding the detached clone set through the init accessor.
    /// </summary>
    private JsonElement? _argumentSchema;

    /// <summary>Semantic command identifier.</summary>
    public string CommandId { get; init; } = string.Empty;

    /// <summary>Operator-facing command label.</summary>
    public string DisplayName { get; init; } = string.Empty;

    /// <summary>True when invoking the command requires confirmation.</summary>
    public bool RequiresConfirmation { get; init; }

    /// <summary>Optional JSON contract for this command's arguments.</summary>
    [JsonPropertyName("argumentSchema")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public JsonElement? ArgumentSchema
    {
        get => _argumentSchema;
        // Clone detaches the value from its source JsonDocument, so the schema stays readable
        // after that document is disposed. A null value stays null.
        init => _argumentSchema = value?.Clone();
    }
}

/// <summary>Typed request to open a semantic host interaction session.</summary>
public sealed class HostInteractionOpenRequest
{
    /// <summary>Capability identifier to open in the selected visible host.</summary>
    public string CapabilityId { get; init; } = string.Empty;

    /// <summary>Visible host kind required to represent the capability.</summary>
    public string HostKind { get; init; } = string.Empty;

    /// <summary>Typed adapter-owned arguments.</summary>
    public JsonElement Arguments { get; init; }

    /// <summary>Cancellation linkage; not part of the semantic wire payload.</summary>
    [JsonIgnore]
    public CancellationToken CancellationToken { get; init; }

    /// <summary>Resolved capability metadata; not part of the semantic wire payload.</summary>
    [JsonIgnore]
    internal CapabilityInfo ResolvedCapability { get; init; }
}

/// <summary>Request to snapshot an existing host interaction session.</summary>
public sealed class HostInteractionStateRequest
{
    /// <summary>Host-scoped interaction identifier.</summary>
    public string InteractionId { get; init; } = string.Empty;

    /// <summary>Cancellation linkage; not part of the semantic wire payload.</summary>
    [JsonIgnore]
    public CancellationToken CancellationToken { get; init; }
}

/// <summary>Request to set a semantic interaction element value.</summary>
public sealed class HostInteractionSetElementRequest
{
    /// <summary>Host-scoped interaction identifier.</summary>
    public string InteractionId { get; init; } = string.Empty;

    /// <summary>Stable semantic element identifier.</summary>
    public string ElementId { get; init; } = string.Empty;

    /// <summary>JSON value to apply to the semantic element.</summary>
    public JsonElement Value { get; init; }

    /// <summary>Cancellation linkage; not part of the semantic wire payload.</summary>
    [JsonIgnore]
    public CancellationToken CancellationToken { get; init; }
}

/// <summary>Request to invoke a semantic interaction element.</summary>
public sealed class HostInteractionInvokeElementRequest
{
    /// <summary>Host-scoped interaction identifier.</summary>
    public string InteractionId { get; init; } = string.Empty;

    /// <summary>Stable semantic element identifier.</summary>
    public string ElementId { get; init; } = string.Empty;

    /// <summary>Typed command arguments.</summary>
    public JsonElement Arguments { get; init; }

    /// <summary>Cancellation linkage; not part of the semantic wire payload.</summary>
    [JsonIgnore]
    public CancellationToken CancellationToken { get; init; }

    /// <summary>Execution start authorization; not part of the semantic wire payload.</summary>
    [JsonIgnore]
    public ExecutionStartAuthorization ExecutionStart { get; init; }

    /// <summary>Approved execution preview; not part of the semantic wire payload.</summary>
    [JsonIgnore]
    public ExecutionPreviewEnvelope ApprovedExecutionPreview { get; init; }
}

/// <summary>Outcome returned by a host interaction command.</summary>
public sealed class HostInteractionResult
{
    /// <summary>Content-free outcome vocabulary, such as success, invalidRequest, notReady, notSupported or cancelled.</summary>
    public string Outcome { get; init; } = "success";

    /// <summary>Short summary; details belong in typed payloads and validations.</summary>
    public string Message { get; init; }

    /// <summary>Typed validation error; omitted when null.</summary>
    [JsonPropertyName("validation")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ArgumentValidationError Validation { get; init; }

    /// <summary>Request-local adapter attribution.</summary>
    public HostInteractionProvenance Provenance { get; init; } = new();

    /// <summary>Typed payload for this capability; domain meaning is not inferred from it.</summary>
    public object Payload { get; init; }

    /// <summary>Optional live state snapshot; omitted when null.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public object LiveStatePayload { get; init; }

    /// <summary>Optional execution operation identifier; omitted when null.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string ExecutionOperationId { get; init; }

    /// <summary>
    /// Optional execution status; omitted when null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string ExecutionStatus { get; init; }

    /// <summary>Optional execution preview; omitted when null.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ExecutionPreviewEnvelope ExecutionPreview { get; init; }

    /// <summary>
    /// Not serialized and settable only through WithMutationCompletion. It is the one member of
    /// this result that can change after construction.
    /// </summary>
    [JsonIgnore]
    internal Task MutationCompletion { get; private set; }

    /// <summary>Attaches the task that completes when the mutation has finished.</summary>
    public HostInteractionResult WithMutationCompletion(Task completion)
    {
        // Sets the completion on this same instance and returns it for chaining, so a null task is
        // refused. Calling it again replaces the earlier task.
        MutationCompletion = completion ?? throw new ArgumentNullException(nameof(completion));
        return this;
    }

    /// <summary>Returns a typed success result.</summary>
    public static HostInteractionResult Success(
        string capabilityId,
        string adapter,
        object payload,
        string message = null) => new()
    {
        Outcome = "success",
        Message = message,
        Payload = payload,
        Provenance = new HostInteractionProvenance
        {
            CapabilityId = capabilityId,
            Adapter = adapter,
        },
    };

    /// <summary>Returns the shared not-supported result.</summary>
    public static HostInteractionResult NotSupported(string capabilityId) => new()
    {
        Outcome = "notSupported",
        Message = $"Host interaction capability '{capabilityId}' is not supported.",
        Provenance = HostInteractionProvenance.ForCapability(capabilityId),
    };

    /// <summary>Returns a typed invalid-request result without adding command metadata.</summary>
    public static HostInteractionResult InvalidRequest(string capabilityId, string message) =>
        InvalidRequest(capabilityId, message, null);

    /// <summary>Returns a typed invalid-request result with a validation error.</summary>
    public static HostInteractionResult InvalidRequest(
        string capabilityId,
        string message,
        ArgumentValidationError validation) => new()
    {
        Outcome = "invalidRequest",
        Message = message,
        Validation = validation,
        Provenance = HostInteractionProvenance.ForCapability(capabilityId),
    };

    /// <summary>Returns a typed notReady result without hiding the last snapshot.</summary>
    public static HostInteractionResult NotReady(
        string capabilityId,
        string message,
        object payload = null) =>
        NotReady(capabilityId, message, payload, null);

    /// <summary>Returns a typed notReady result with a validation error.</summary>
    public static HostInteractionResult NotReady(
        string capabilityId,
        string message,
        object payload,
        ArgumentValidationError validation) => new()
    {
        Outcome = "notReady",
        Message = message,
        Payload = payload,
        Validation = validation,
        Provenance = HostInteractionProvenance.ForCapability(capabilityId),
    };

    /// <summary>Returns a typed cancelled result.</summary>
    public static HostInteractionResult Cancelled(
        string capabilityId,
        string adapter,
        object payload,
        string message = null) => new()
    {
        Outcome = "cancelled",
        Message = message ?? "Host interaction command was cancelled.",
        Payload = payload,
        Provenance = new HostInteractionProvenance
        {
            CapabilityId = capabilityId,
            Adapter = adapter,
        },
    };
}

/// <summary>Result of enumerating currently visible/operable host surfaces for the configured visible host.</summary>
public sealed class HostVisibleSurfaceRegistrySnapshot
{
    /// <summary>
    /// Each snapshot is stamped with this fixed schema version unless it is set. The lists default
    /// to empty, not null.
    /// </summary>
    public string SchemaVersion { get; init; } = "2026-06-14";
    public string HostKind { get; init; } = string.Empty;
    public IReadOnlyList<HostVisibleSurfaceInfo> Surfaces { get; init; } = Array.Empty<HostVisibleSurfaceInfo>();
    public IReadOnlyList<HostVisibleSurfaceWarning> Warnings { get; init; } = Array.Empty<HostVisibleSurfaceWarning>();
}

/// <summary>
/// One visible host surface as listed in a registry snapshot.
/// </summary>
public sealed class HostVisibleSurfaceInfo
{
    public string SurfaceId { get; init; } = string.Empty;
    public string CapabilityId { get; init; } = string.Empty;
    public string SurfaceKind { get; init; } = string.Empty;
    public string SemanticKey { get; init; } = string.Empty;
    public string Title { get; init; } = string.Empty;
    public string FormType { get; init; } = string.Empty;
    public string Modality { get; init; } = string.Empty;
    public string Origin { get; init; } = string.Empty;
    public bool CanAttach { get; init; }
    public bool CanClose { get; init; }
    public bool IsDisposed { get; init; }
    /// <summary>
    /// Unlike the other strings, this has no default and stays null unless set.
    /// </summary>
    public string InteractionId { get; init; }
}

/// <summary>
/// Registry-level warning carrying a code and a message.
/// </summary>
public sealed class HostVisibleSurfaceWarning
{
    public string Code { get; init; } = string.Empty;
    public string Message { get; init; } = string.Empty;
}

/// <summary>Typed registry filtering request.</summary>
public sealed class HostVisibleSurfaceRegistryRequest
{
    /// <summary>
    /// Every member is unset by default. CanAttach is nullable so that "not given" is kept apart
    /// from false.
    /// </summary>
    public string SurfaceId { get; init; }
    public string SurfaceKind { get; init; }
    public string SemanticKey { get; init; }
    public bool? CanAttach { get; init; }
    public bool IncludeUnsupported { get; init; }
}

/// <summary>Content-free attribution fields stamped by the host adapter.</summary>
public sealed class HostInteractionProvenance
{
    /// <summary>Capability identifier serviced by this result.</summary>
    public string CapabilityId { get; init; } = string.Empty;

    /// <summary>Neutral adapter name.</summary>
    public string Adapter { get; init; } = string.Empty;

    /// <summary>Creates unattributed provenance for a capability.</summary>
    public static HostInteractionProvenance ForCapability(string capabilityId) => new()
    {
        CapabilityId = capabilityId,
    };
}

/// <summary>Starts work unless cancellation wins before the start.</summary>
public static class HostOperationStartBoundary
{
    /// <summary>
    /// The state moves only from Queued to Started or from Queued to CancelledBeforeStart.
    /// Whichever compare-exchange runs first wins, so work never starts once cancellation has
    /// claimed the slot.
    /// </summary>
    private const int Queued = 0, Started = 1, CancelledBeforeStart = 2;

    public static TResult Run<TResult>(
        CancellationToken cancellationToken,
        Func<TResult> operation)
    {
        // Rejects a null delegate before anything is registered on the token.
        ArgumentNullException.ThrowIfNull(operation);
        var state = Queued;
        // If the token is already cancelled, Register runs this callback right away. The callback
        // only flips Queued, so a cancellation arriving after Started leaves the state alone, and
        // the operation must watch the token itself from then on.
        using var registration = cancellationToken.Register(() =>
            Interlocked.CompareExchange(
                ref state,
                CancelledBeforeStart,
                Queued));
        // Throws before the start claim so an already-cancelled token never reaches the
        // compare-exchange below.
        cancellationToken.ThrowIfCancellationRequested();
        // Catches a cancellation that lands between the check above and this claim. Without it the
        // operation could start after the token had fired.
        if (Interlocked.CompareExchange(ref state, Started, Queued) != Queued)
        {
            // Cancellation won the race before the start.
            throw new OperationCanceledException(cancellationToken);
        }

        // Runs synchronously under the registration. The registration is disposed when this
        // returns or throws, so nothing can flip the state afterwards.
        return operation();
    }

    /// <summary>
    /// Async form of Run; the registration stays until the operation completes.
    /// </summary>
    public static async Task<TResult> RunAsync<TResult>(
        CancellationToken cancellationToken,
        Func<Task<TResult>> operation)
    {
        // Rejects a null delegate before anything is registered on the token.
        ArgumentNullException.ThrowIfNull(operation);
        var state = Queued;
        // Unlike Run, the registration stays until the awaited task finishes. Once the state is
        // Started, cancelling then has no effect on the state here.
        using var registration = cancellationToken.Register(() =>
            Interlocked.CompareExchange(
                ref state,
                CancelledBeforeStart,
                Queued));
        cancellationToken.ThrowIfCancellationRequested();
        if (Interlocked.CompareExchange(ref state, Started, Queued) != Queued)
        {
            // Cancellation won the race before the start.
            throw new OperationCanceledException(cancellationToken);
        }

        // A null task from the delegate becomes an InvalidOperationException rather than a
        // NullReferenceException at the await.
        return await (operation() ?? throw new InvalidOperationException(
            "The host operation returned no task.")).ConfigureAwait(false);
    }
}

/// <summary>
/// Checks an invoke request against the live session rather than the snapshot the caller saw. A
/// null return means the invocation may proceed.
/// </summary>
public static class HostInteractionExecutionGuard
{
    /// <summary>Resolves the live semantic element and checks its execution start.</summary>
    /// <remarks>Returns null when the invocation may proceed.</remarks>
    public static HostInteractionResult RequireAuthorizedStart(
        HostInteractionInvokeElementRequest request,
        HostInteractionSession liveSession)
    {
        // Both arguments are required; the element lookup needs the live session.
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(liveSession);
        // The match is ordinal on ElementId. With duplicate identifiers the first element in
        // session order is used.
        var liveElement = liveSession.Elements.FirstOrDefault(
            element => string.Equals(
                element.ElementId,
                request.ElementId,
                StringComparison.Ordinal));
        // The element disappeared from the live session, which is reported as invalidRequest
        // rather than notReady.
        if (liveElement is null)
        {
            return HostInteractionResult.InvalidRequest(
                liveSession.CapabilityId,
                "The requested semantic element is no longer available.");
        }
        return RequireAuthorizedStart(request, liveSession, liveElement);
    }

    /// <summary>
    /// Returns null when the invocation may proceed, otherwise the result to send back instead of
    /// invoking.
    /// </summary>
    public static HostInteractionResult RequireAuthorizedStart(
        HostInteractionInvokeElementRequest request,
        HostInteractionSession liveSession,
        HostInteractionElement liveElement)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(liveSession);
        ArgumentNullException.ThrowIfNull(liveElement);
        // Elements in any other mode, including the manualOnly default, pass without any start
        // authorization.
        if (!string.Equals(
            liveElement.Mode,
            HostInteractionModes.Execute,
            StringComparison.Ordinal))
        {
            // Non-execute elements need no authorization here.
            return null;
        }

        // Both the start authorization and the approved preview are required. Either one missing
        // fails before TryStart is attempted.
        if (request.ExecutionStart is null ||
            request.ApprovedExecutionPreview is null)
        {
            return HostInteractionResult.InvalidRequest(
                liveSession.CapabilityId,
                "Interactive execute must be authorized by HostInteractionGateway.");
        }

        // The authorization target is built from the live session and element, not from request
        // fields, so a change in the surface is checked at this point.
        if (!request.ExecutionStart.TryStart(
            HostInteractionGateway.CreateInteractionAuthorizationTarget(
                liveSession,
                liveElement),
            out var failureMessage))
        {
            // A refused start is reported as notReady. Its payload marks the outcome kind as
            // staleExecutionContext, and the failure text comes from TryStart.
            return HostInteractionResult.NotReady(
                liveSession.CapabilityId,
                failureMessage,
                new { outcomeKind = "staleExecutionContext" });
        }
        // Execute mode with a granted start may proceed.
        return null;
    }
}
