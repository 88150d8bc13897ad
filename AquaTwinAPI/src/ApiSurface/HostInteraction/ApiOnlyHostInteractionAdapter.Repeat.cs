/*
 * Answers host interaction calls for capabilities known only at the API layer. The constructor
 * builds a lookup of known capabilities once. CanOpen accepts a capability whenever it is in that
 * lookup. Open then returns notReady, either because the host kind does not match the capability's
 * host modes or because no concrete host adapter is registered. Calls addressed by interaction ID
 * are never accepted, since CanHandleInteraction returns false, and the state and element methods
 * always answer notSupported.
 */
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.ApiSurface.HostInteraction;

/// <summary>
/// Adapter-mode adapter for API-only capabilities.
/// It validates capability availability when known, but does not claim that a concrete host
/// runtime or adapter contract is registered.
/// </summary>
public sealed class ApiOnlyHostInteractionAdapter : IHostInteractionAdapter
{
    /// <summary>
    /// Keyed by trimmed capability ID with ordinal, case-sensitive comparison, so " a " and "a"
    /// share a key while "A" and "a" do not.
    /// </summary>
    private readonly IReadOnlyDictionary<string, CapabilityInfo> _capabilities;

    public ApiOnlyHostInteractionAdapter(IEnumerable<CapabilityInfo> capabilities)
    {
        // Entries with blank IDs are dropped. Two entries whose IDs match after trimming make
        // ToDictionary throw, so construction fails on such duplicates.
        _capabilities = capabilities
            .Where((capability) => !string.IsNullOrWhiteSpace(capability.CapabilityId))
            .ToDictionary((capability) => Normalize(capability.CapabilityId), (capability) => capability, StringComparer.Ordinal);
    }

    /// <summary>
    /// The host kind is not consulted here; a host mismatch is reported later by Open as notReady
    /// rather than by refusing the capability.
    /// </summary>
    public bool CanOpen(string capabilityId, string hostKind)
    {
        return _capabilities.ContainsKey(Normalize(capabilityId));
    }

    public bool CanHandleInteraction(string interactionId)
    {
        return false;
    }

    public HostInteractionResult Open(HostInteractionOpenRequest request)
    {
        var capabilityId = Normalize(request.CapabilityId);
        if (!_capabilities.TryGetValue(capabilityId, out var capability))
        {
            return HostInteractionResult.NotSupported(capabilityId);
        }

        if (!SupportsHost(capability, request.HostKind))
        {
            return HostInteractionResult.NotReady(
                capabilityId,
                $"Capability requires host mode {string.Join(", ", capability.HostMode)}; current host is {request.HostKind}.",
                new
                {
                    reason = "hostNotSupported",
                    requiredHosts = capability.HostMode,
                    currentHost = request.HostKind,
                });
        }

        // A known capability on a matching host still ends here, so Open never returns success.
        return HostInteractionResult.NotReady(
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
    /// An empty HostMode list means no host restriction. Otherwise the host kind must equal one
    /// entry ignoring case; for example, a HostMode entry "ArcGIS" accepts "arcgis".
    /// </summary>
    private static bool SupportsHost(CapabilityInfo capability, string hostKind)
    {
        if (capability.HostMode.Count == 0)
        {
            return true;
        }

        return capability.HostMode.Any((hostMode) => string.Equals(hostMode, hostKind, StringComparison.OrdinalIgnoreCase));
    }

    private static string Normalize(string? value)
    {
        return value?.Trim() ?? string.Empty;
    }
}
