/*
 * Routes MCP host interaction calls to a single HostInteractionGateway that the bridge holds for
 * its lifetime: opening an interaction, reading its state, and setting or invoking its elements.
 * The default constructor builds that gateway once and reads access options at that moment, so
 * this instance does not re-read them. The gateway receives the capabilities of two providers and
 * three adapters. Open requests name a capability and host kind, while later calls identify the
 * interaction only by its interaction id.
 */
using System.Linq;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.Domain.HostInteraction;
using AquaTwinAPI.Domain.AquaView;
using CyneTra.Mcp.AiAccess;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// MCP product: exposes first-party AquaTwin host interaction contracts through ArcGIS Pro host actions.
/// </summary>
internal sealed class ArcGisAquaTwinHostInteractionBridge : IAquaTwinMcpHostInteractionBridge
{
    private readonly HostInteractionGateway _gateway;

    /// <summary>
    /// Initializes a new instance of the <see cref="ArcGisAquaTwinHostInteractionBridge"/> class.
    /// </summary>
    public ArcGisAquaTwinHostInteractionBridge()
        : this(CreateGateway(ArcGisAccessOptions.Create()))
    {
    }

    internal ArcGisAquaTwinHostInteractionBridge(HostInteractionGateway gateway)
    {
        _gateway = gateway;
    }

    private static HostInteractionGateway CreateGateway(AquaTwinAPI.ApiSurface.Capabilities.Configuration.AccessOptions options)
    {
        // ToList materializes the flattened capabilities once. Each provider is therefore asked
        // only once, and the same list instance is handed to both the API-only adapter and the
        // gateway.
        var capabilities = new ICapabilityProvider[]
            {
                new HostInteractionCapabilityProvider(),
                new Sewer2DFloodViewerInteractionCapabilityProvider(),
            }
            .SelectMany(provider => provider.GetCapabilities())
            .ToList();

        // Adapters are passed in this order: flood viewer, then asset, then the API-only adapter
        // built over the same capability list.
        return new HostInteractionGateway(
            new IHostInteractionAdapter[]
            {
                new ArcGisSewer2DFloodViewerInteractionAdapter(),
                new ArcGisAssetHostInteractionAdapter(),
                new ApiOnlyHostInteractionAdapter(capabilities),
            },
            capabilities,
            options);
    }

    /// <inheritdoc />
    public object OpenInteraction(string capabilityId, string hostKind, System.Text.Json.JsonElement arguments)
    {
        return _gateway.Open(new HostInteractionOpenRequest
        {
            CapabilityId = capabilityId,
            HostKind = hostKind,
            Arguments = arguments,
        });
    }

    /// <inheritdoc />
    public object GetInteractionState(string interactionId)
    {
        return _gateway.GetState(new HostInteractionStateRequest
        {
            InteractionId = interactionId,
        });
    }

    /// <inheritdoc />
    public object SetInteractionElement(string interactionId, string elementId, System.Text.Json.JsonElement value)
    {
        return _gateway.SetElement(new HostInteractionSetElementRequest
        {
            InteractionId = interactionId,
            ElementId = elementId,
            Value = value,
        });
    }

    /// <inheritdoc />
    public object InvokeInteractionElement(string interactionId, string elementId, System.Text.Json.JsonElement arguments)
    {
        return _gateway.InvokeElement(new HostInteractionInvokeElementRequest
        {
            InteractionId = interactionId,
            ElementId = elementId,
            Arguments = arguments,
        });
    }
}
