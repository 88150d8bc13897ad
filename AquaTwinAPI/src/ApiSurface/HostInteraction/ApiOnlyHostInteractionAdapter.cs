/*
 * Answers host-interaction calls when no concrete host adapter is present, so it can describe why
 * a capability would not open but never carries out an interaction. Open resolves the capability,
 * preferring one already attached to the request, and then picks one of three failures. It returns
 * NotSupported when the capability is unknown or outside the HostInteraction lane. It returns
 * NotReady with reason hostNotSupported when the current host is not among the capability's host
 * modes, and NotReady with reason hostAdapterNotRegistered otherwise. The state, set-element and
 * invoke-element calls return NotSupported with an empty capability ID.
 */
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.ApiSurface.HostInteraction;

public sealed class ApiOnlyHostInteractionAdapter : IHostInteractionAdapter
{
    private readonly ICapabilityResolver _capabilityResolver;

    public ApiOnlyHostInteractionAdapter(ICapabilityResolver capabilityResolver)
    {
        _capabilityResolver = capabilityResolver ?? throw new ArgumentNullException(nameof(capabilityResolver));
    }

    /// <summary>
    /// Only checks that both strings are non-blank and never consults the resolver, so a true
    /// answer does not make Open succeed; Open still returns NotSupported or NotReady.
    /// </summary>
    public bool CanOpen(string capabilityId, string hostKind)
    {
        return !string.IsNullOrWhiteSpace(capabilityId) && !string.IsNullOrWhiteSpace(hostKind);
    }

    public bool CanHandleInteraction(string interactionId)
    {
        return false;
    }

    public HostInteractionResult Open(HostInteractionOpenRequest request)
    {
        var capabilityId = Normalize(request.CapabilityId);
        // A capability already resolved on the request skips the lookup; the trimmed ID is used
        // both for the lookup and in the result.
        var capability = request.ResolvedCapability ?? _capabilityResolver.ResolveExact(capabilityId);
        return capability == null || capability.Lane != CapabilityLane.HostInteraction
            ? HostInteractionResult.NotSupported(capabilityId)
            : !SupportsHost(capability, request.HostKind)
                ? HostInteractionResult.NotReady(
                    capabilityId,
                    $"Capability requires host mode {string.Join(", ", capability.HostMode)}; current host is {request.HostKind}.",
                    new
                    {
                        reason = "hostNotSupported",
                        requiredHostModes = capability.HostMode,
                        hostKind = request.HostKind,
                    })
                : HostInteractionResult.NotReady(
                    capabilityId,
                    "Host interaction capability is registered at the API layer, but no concrete host adapter is registered.",
                    new
                    {
                        reason = "hostAdapterNotRegistered",
                        interactionKind = capability.InteractionKind,
                    });
    }

    public HostInteractionResult GetState(HostInteractionStateRequest request)
    {
        return HostInteractionResult.NotSupported(string.Empty);
    }

    public HostInteractionResult SetElement(HostInteractionSetElementRequest request)
    {
        return HostInteractionResult.NotSupported(string.Empty);
    }

    public HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request)
    {
        return HostInteractionResult.NotSupported(string.Empty);
    }

    /// <summary>
    /// An empty HostMode list accepts every host. Otherwise the host kind is compared untrimmed and
    /// case-insensitively, so HostMode ["ArcGIS"] matches "arcgis", while a null host kind matches
    /// no entry.
    /// </summary>
    private static bool SupportsHost(CapabilityInfo capability, string hostKind)
    {
        if (capability.HostMode.Count == 0)
        {
            return true;
        }

        return capability.HostMode.Any(hostMode => string.Equals(hostMode, hostKind, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Null becomes the empty string, so the result factories never receive a null capability ID.
    /// </summary>
    private static string Normalize(string? value)
    {
        return value?.Trim() ?? string.Empty;
    }
}
