using AquaTwinAPI.ApiSurface.Read;
using CyneTra.Mcp.AiAccess;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Exposes first-party AquaTwin read models to MCP through the host call stack.
/// </summary>
internal sealed class ArcGisAquaTwinReadBridge : IAquaTwinMcpReadBridge
{
    private readonly IReadGateway _gateway;

    /// <summary>
    /// Initializes a new instance of the <see cref="ArcGisAquaTwinReadBridge"/> class.
    /// </summary>
    public ArcGisAquaTwinReadBridge()
        : this(ReadGatewayFactory.CreateDefault())
    {
    }

    /// <summary>
    /// This constructor lets a caller supply the gateway. The parameterless one uses the factory
    /// default.
    /// </summary>
    internal ArcGisAquaTwinReadBridge(IReadGateway gateway)
    {
        _gateway = gateway;
    }

    /// <inheritdoc />
    public object Read(string capabilityId, System.Text.Json.JsonElement arguments)
    {
        // The capability id and raw JSON arguments pass straight through, and this bridge does no
        // checking of its own.
        return _gateway.Read(new ReadRequest
        {
            CapabilityId = capabilityId,
            Arguments = arguments,
        });
    }
}
