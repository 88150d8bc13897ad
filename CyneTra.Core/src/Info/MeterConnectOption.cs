namespace CyneTra.Core.Info;

/// <summary>
/// Defines the options for connecting a service lateral to the distribution system.
/// </summary>
public enum MeterConnectOption
{
    JUNCTION = Junction,
    /// <summary>
    /// Connect the service lateral to the nearest junction node.
    /// </summary>
    Junction = 0,
    /// <summary>
    /// Connect the service lateral to the nearest pipe.
    /// </summary>
    Pipe,
    PIPE = Pipe
}
