using System;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.Capabilities.Configuration;
using AquaTwinAPI.Domain.SecondaryData;
using CyneTra.Mcp.AiAccess;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Exposes first-party AquaTwin action capabilities to the MCP handler package through host actions.
/// </summary>
internal sealed class ArcGisAquaTwinActionBridge : IAquaTwinMcpActionBridge
{
    private readonly SewerInspectionScoreAndRehabActionHandler _handler;
    private readonly AccessOptions _options;
    private readonly bool _readOptionsPerCall;

    /// <summary>
    /// Initializes a new instance of the <see cref="ArcGisAquaTwinActionBridge"/> class.
    /// </summary>
    public ArcGisAquaTwinActionBridge()
        : this(
            new SewerInspectionScoreAndRehabActionHandler(new ArcGisSewerInspectionScoreAndRehabActionRunner()),
            ArcGisAccessOptions.Create())
    {
        _readOptionsPerCall = true;
    }

    /// <summary>
    /// Both dependencies are required. Passing null throws at construction rather than on the first
    /// request.
    /// </summary>
    internal ArcGisAquaTwinActionBridge(
        SewerInspectionScoreAndRehabActionHandler handler,
        AccessOptions options)
    {
        _handler = handler ?? throw new ArgumentNullException(nameof(handler));
        _options = options ?? throw new ArgumentNullException(nameof(options));
    }

    /// <summary>
    /// A new gateway is built on every call, so capability availability is re-read each time. The
    /// same handler is reused across calls, and access options are re-read when the bridge was built
    /// from the current settings.
    /// </summary>
    private ActionGateway CreateGateway()
    {
        var capabilities = new SewerInspectionActionCapabilityProvider(
                ArcGisSewerInspectionScoreAndRehabActionRunner.GetAvailability)
            .GetCapabilities();

        return new ActionGateway(
            new IActionHandler[] { _handler },
            capabilities,
            _readOptionsPerCall ? ArcGisAccessOptions.Create() : _options);
    }

    /// <inheritdoc />
    public object PreviewAction(string capabilityId, System.Text.Json.JsonElement arguments)
    {
        return CreateGateway().Preview(new ActionPreviewRequest
        {
            CapabilityId = capabilityId,
            Arguments = arguments,
        });
    }

    /// <inheritdoc />
    public object RunAction(string capabilityId, string confirmationToken, System.Text.Json.JsonElement arguments)
    {
        // The confirmation token is forwarded unchanged, and the gateway decides whether it
        // matches a prior preview.
        return CreateGateway().Run(new ActionRunRequest
        {
            CapabilityId = capabilityId,
            ConfirmationToken = confirmationToken,
            Arguments = arguments,
        });
    }

    /// <inheritdoc />
    public object GetActionStatus(string capabilityId, string actionId)
    {
        return CreateGateway().GetStatus(new ActionStatusRequest
        {
            CapabilityId = capabilityId,
            ActionId = actionId,
        });
    }
}
