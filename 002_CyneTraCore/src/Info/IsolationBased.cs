namespace CyneTra.Core.Info;

/// <summary>
/// DigitalTwin is 0, so it is the default isolation basis.
/// </summary>
public enum IsolationBased
{
    DigitalTwin,
    GISConnectivity,
    AssetGeometry = 2,
    EnhancedScopeView = 3,
    GIS = 4,
    GISNetwork = 5,
    Model = 6,
    On_ValveCount = 7,
    Valves = 8
}
