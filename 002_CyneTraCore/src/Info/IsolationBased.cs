namespace CyneTra.Core.Info;

/// <summary>
/// DigitalTwin is 0, so it is the default isolation basis.
/// </summary>
public enum IsolationBased
{
    DigitalTwin,
    GISConnectivity
}
