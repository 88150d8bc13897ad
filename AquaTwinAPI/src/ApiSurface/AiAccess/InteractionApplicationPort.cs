/*
 * Adapts host interaction commands onto HostInteractionGateway. Each method checks the command and
 * context, builds a gateway request, calls the gateway synchronously with the caller id taken from
 * the context, and returns the serialized result in an already-completed ValueTask. Requests
 * always carry the host kind fixed at construction, and OpenAsync refuses commands that name any
 * other kind. Cancellation is checked after JSON arguments are parsed and just before the gateway
 * call. The token also travels inside each request.
 */
using CyveVel.Agent.Contracts;
using AquaTwinAPI.ApiSurface.HostInteraction;

namespace AquaTwinAPI.ApiSurface.AiAccess;

public sealed class InteractionApplicationPort : IInteractionApplicationPort
{
    private readonly HostInteractionGateway _gateway;
    /// <summary>
    /// Host kind fixed at construction and stored trimmed; it is the kind written into every open
    /// request.
    /// </summary>
    private readonly string _hostKind;

    public InteractionApplicationPort(HostInteractionGateway gateway, string hostKind)
    {
        _gateway = gateway ?? throw new ArgumentNullException(nameof(gateway));
        if (string.IsNullOrWhiteSpace(hostKind)) throw new ArgumentException("Host kind is required.", nameof(hostKind));
        // Only the configured value is trimmed; OpenAsync compares the command's kind as given, so
        // a command kind with surrounding spaces fails the match.
        _hostKind = hostKind.Trim();
    }

    public ValueTask<ApplicationJsonResult> OpenAsync(OpenInteractionCommand command, ApplicationCallContext context, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        ApplicationJsonSerialization.ValidateContext(context);
        // The comparison ignores case, so "Excel" matches a configured "excel". The request then
        // carries the configured spelling, not the command's.
        if (!string.Equals(command.HostKind, _hostKind, StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException($"Requested host kind does not match the authoritative host kind '{_hostKind}'.", nameof(command));

        HostInteractionOpenRequest request = new()
        {
            CapabilityId = command.CapabilityId,
            HostKind = _hostKind,
            Arguments = ApplicationJsonSerialization.ParseObject(command.Arguments, nameof(command.Arguments)),
            CancellationToken = cancellationToken
        };
        // Parsing runs first, so malformed arguments throw before cancellation is checked.
        cancellationToken.ThrowIfCancellationRequested();
        HostInteractionResult result = _gateway.Open(request, context.CallerId);
        // Input descriptions are serialized only when the outcome string is exactly "success"; any
        // other outcome is serialized without them.
        return Completed(result, result.Outcome == "success");
    }

    public ValueTask<ApplicationJsonResult> GetStateAsync(InteractionStateCommand command, ApplicationCallContext context, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        ApplicationJsonSerialization.ValidateContext(context);
        HostInteractionStateRequest request = new()
        {
            InteractionId = command.InteractionId,
            CancellationToken = cancellationToken
        };
        cancellationToken.ThrowIfCancellationRequested();
        HostInteractionResult result = _gateway.GetState(request, context.CallerId);
        return Completed(result, result.Outcome == "success");
    }

    public ValueTask<ApplicationJsonResult> SetElementAsync(SetInteractionElementCommand command, ApplicationCallContext context, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        ApplicationJsonSerialization.ValidateContext(context);
        HostInteractionSetElementRequest request = new()
        {
            InteractionId = command.InteractionId,
            ElementId = command.ElementId,
            Value = ApplicationJsonSerialization.ParseValue(command.Value, nameof(command.Value)),
            CancellationToken = cancellationToken
        };
        cancellationToken.ThrowIfCancellationRequested();
        HostInteractionResult result = _gateway.SetElement(request, context.CallerId);
        // Set and invoke results never ask the serializer for input descriptions, whatever the
        // outcome.
        return Completed(result);
    }

    public ValueTask<ApplicationJsonResult> InvokeElementAsync(InvokeInteractionElementCommand command, ApplicationCallContext context, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        ApplicationJsonSerialization.ValidateContext(context);
        HostInteractionInvokeElementRequest request = new()
        {
            InteractionId = command.InteractionId,
            ElementId = command.ElementId,
            Arguments = ApplicationJsonSerialization.ParseObject(command.Arguments, nameof(command.Arguments)),
            CancellationToken = cancellationToken
        };
        cancellationToken.ThrowIfCancellationRequested();
        HostInteractionResult result = _gateway.InvokeElement(request, context.CallerId);
        return Completed(result);
    }

    /// <summary>
    /// The gateway call finishes before this point, so the result is wrapped with FromResult.
    /// Because the callers are not async methods, their argument and cancellation exceptions
    /// propagate directly to the caller rather than through the ValueTask.
    /// </summary>
    private static ValueTask<ApplicationJsonResult> Completed(HostInteractionResult result, bool includeInputDescriptions = false)
    {
        return ValueTask.FromResult(ApplicationJsonSerialization.Serialize(result, includeInputDescriptions));
    }
}
