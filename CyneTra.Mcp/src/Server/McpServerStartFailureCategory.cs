namespace CyneTra.Mcp.Server;

/// <summary>
/// Coarse host-facing category after a startup outcome, without raw exception or transport objects.
/// </summary>
public enum McpServerStartFailureCategory
{
    /// <summary>
    /// None is zero, so a default-initialised value reports no failure.
    /// </summary>
    None = 0,
    PortCollision = 1,
    AccessDenied = 2,
    LifecycleFailure = 4,
    ListenerUnavailable = ListenerFailure,
    ListenerFailure = 3,
}
