/*
 * Builds one capability catalog when the bridge is constructed, from the current access options
 * and three capability providers. Each MCP discovery request is answered from that catalog. The
 * result is wrapped in an anonymous object, so the caller receives a single Capabilities member.
 */
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.Domain.HostInteraction;
using AquaTwinAPI.Domain.AquaView;
using AquaTwinAPI.Domain.SecondaryData;
using CyneTra.ArcGISProUI.AquaViewHost;
using CyneTra.Mcp.AiAccess;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Exposes first-party AquaTwin capability discovery contracts to MCP through the host capability catalog.
/// </summary>
internal sealed class ArcGisAquaTwinCapabilityBridge : IAquaTwinMcpCapabilityBridge
{
    private readonly CapabilityCatalog _catalog;

    /// <summary>
    /// Initializes a new instance of the <see cref="ArcGisAquaTwinCapabilityBridge"/> class.
    /// </summary>
    public ArcGisAquaTwinCapabilityBridge()
            : this(CreateCatalog())
    {
    }

    internal ArcGisAquaTwinCapabilityBridge(CapabilityCatalog catalog)
    {
        _catalog = catalog;
    }

    /// <inheritdoc />
    public object GetCapabilities(bool includeUnavailable)
    {
        return new
        {
            Capabilities = _catalog.GetCapabilities(includeUnavailable),
        };
    }

    private static CapabilityCatalog CreateCatalog()
    {
        // Access options are read once, when the default constructor runs. The sewer inspection
        // and flood viewer providers receive availability methods from the ArcGIS runner and
        // launcher as delegates.
        return CapabilityCatalogFactory.CreateCatalog(
            ArcGisAccessOptions.Create(),
            new ICapabilityProvider[]
            {
                new SewerInspectionActionCapabilityProvider(
                    ArcGisSewerInspectionScoreAndRehabActionRunner.GetAvailability),
                new HostInteractionCapabilityProvider(),
                new Sewer2DFloodViewerInteractionCapabilityProvider(ArcGisAquaViewLauncher.GetFloodViewerAvailability),
            });
    }
}
