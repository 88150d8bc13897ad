/*
 * Serves read capabilities in two forms: JSON only, or JSON together with an optional image
 * attachment. Both forms go through ReadCore, which builds a request using the fixed host kind and
 * the context's caller id. It resolves the capability by exact id and returns NotSupported or
 * NotReady results without calling the gateway. Diagnostic markers are written around the resolve
 * and gateway calls. Results are computed synchronously and returned in completed ValueTasks.
 */
using CyveVel.Agent.Contracts;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.Read;

namespace AquaTwinAPI.ApiSurface.AiAccess;

public sealed class ReadApplicationPort : IReadApplicationPort, IReadApplicationContentPort
{
    private readonly IReadGateway _gateway;
    private readonly ICapabilityResolver _capabilityResolver;
    private readonly string _hostKind;

    public ReadApplicationPort(IReadGateway gateway, ICapabilityResolver capabilityResolver, string hostKind)
    {
        _gateway = gateway ?? throw new ArgumentNullException(nameof(gateway));
        _capabilityResolver = capabilityResolver ?? throw new ArgumentNullException(nameof(capabilityResolver));
        if (string.IsNullOrWhiteSpace(hostKind)) throw new ArgumentException("Host kind is required.", nameof(hostKind));
        _hostKind = hostKind.Trim();
    }

    public ValueTask<ApplicationJsonResult> ReadAsync(ReadCapabilityCommand command, ApplicationCallContext context, CancellationToken cancellationToken)
    {
        // Only the serialized JSON is returned here; any image attachment on the result is not
        // passed on as a separate attachment.
        ReadResult result = ReadCore(command, context, cancellationToken);
        return ValueTask.FromResult(ApplicationJsonSerialization.Serialize(result, includeInputDescriptions: false));
    }

    public ValueTask<ApplicationReadResult> ReadContentAsync(ReadCapabilityCommand command, ApplicationCallContext context, CancellationToken cancellationToken)
    {
        ReadResult result = ReadCore(command, context, cancellationToken);
        // When the result carries an image, its bytes and media type are wrapped for the caller;
        // otherwise the attachment is null.
        ApplicationImageAttachment? image = result.ImageAttachment is null
            ? null
            : new ApplicationImageAttachment(result.ImageAttachment.Bytes, result.ImageAttachment.MediaType);
        return ValueTask.FromResult(new ApplicationReadResult(
            ApplicationJsonSerialization.Serialize(result, includeInputDescriptions: false),
            image));
    }

    /// <summary>
    /// Order matters here: validation and parsing come first, then resolution and availability
    /// checks, and only then the gateway. Unsupported or unavailable capabilities therefore never
    /// reach the gateway.
    /// </summary>
    private ReadResult ReadCore(ReadCapabilityCommand command, ApplicationCallContext context, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        ApplicationJsonSerialization.ValidateContext(context);
        ReadRequest request = new()
        {
            CapabilityId = command.CapabilityId,
            HostKind = _hostKind,
            Arguments = ApplicationJsonSerialization.ParseObject(command.Arguments, nameof(command.Arguments)),
            CancellationToken = cancellationToken,
            TrustedCallerId = context.CallerId
        };
        cancellationToken.ThrowIfCancellationRequested();

        CyneTra.AssetModule.Service.NotebookReadDiagnostics.Write("capability_resolve_begin");
        CapabilityInfo capability = _capabilityResolver.ResolveExact(request.CapabilityId);
        CyneTra.AssetModule.Service.NotebookReadDiagnostics.Write("capability_resolve_complete");
        // A missing capability and one resolved in a lane other than Read both yield NotSupported
        // for the requested id.
        if (capability is null || capability.Lane != CapabilityLane.Read) return ReadResult.NotSupported(request.CapabilityId);
        if (!capability.Availability.IsAvailable)
        {
            // When no reason is supplied, a generic message is used so the NotReady result always
            // carries text.
            string reason = capability.Availability.UnavailableReason ?? "Read capability is not ready in the current runtime context.";
            return ReadResult.NotReady(
                (false, reason),
                ReadProvenance.ForCapability(request.CapabilityId),
                reason);
        }

        // Cancellation is checked on both sides of the gateway call; a cancellation that arrives
        // after the gateway returns discards the result by throwing.
        cancellationToken.ThrowIfCancellationRequested();
        CyneTra.AssetModule.Service.NotebookReadDiagnostics.Write("read_gateway_begin");
        ReadResult result = _gateway.Read(request);
        CyneTra.AssetModule.Service.NotebookReadDiagnostics.Write("read_gateway_complete");
        cancellationToken.ThrowIfCancellationRequested();
        return result;
    }
}
