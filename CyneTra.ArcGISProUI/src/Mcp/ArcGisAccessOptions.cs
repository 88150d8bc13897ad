/*
 * Builds the access options for this host, reading the current ArcGIS MCP automation mode setting
 * and tagging the host kind as "arcgis".
 */
namespace CyneTra.ArcGISProUI.Mcp;

using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.Capabilities.Configuration;

internal static class ArcGisAccessOptions
{
    public static AccessOptions Create() => new()
    {
        AutomationMode = ArcGisMcpAutomationModeSettings.Current,
        HostKind = "arcgis"
    };
}
