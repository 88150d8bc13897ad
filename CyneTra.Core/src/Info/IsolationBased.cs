/*
 * DigitalTwin and Model share 0, the GIS-style names all share 1; On_ValveCount is 7 and Valves 8.
 */
namespace CyneTra.Core.Info;

public enum IsolationBased
{
    Model = DigitalTwin,
    DigitalTwin = 0,
    AssetGeometry = GISConnectivity,
    EnhancedScopeView = GISConnectivity,
    GISConnectivity = 1,
    GIS = GISConnectivity,
    GISNetwork = GISConnectivity,
    On_ValveCount = 7,
    Valves = 8
}
