/*
 * Init-only settings for creating a runtime. Defaults are 32 sessions, a 900000 ms (15-minute)
 * idle timeout, a 30000 ms sweep interval, JSON depth 64, and unsolicited events off; none of
 * these values is validated here.
 */
using System;

namespace CyneTra.Mcp.Sdk.Abstractions;

public sealed class McpSdkRuntimeOptions
{
    public string ServerName { get; init; } = "AquaTwin MCP";

    public string ServerVersion { get; init; } = "1.0";

    public int MaximumSessions { get; init; } = 32;

    public long SessionIdleTimeoutMilliseconds { get; init; } = (long)TimeSpan.FromMinutes(15).TotalMilliseconds;

    public long SessionSweepIntervalMilliseconds { get; init; } = (long)TimeSpan.FromSeconds(30).TotalMilliseconds;

    public int MaximumJsonDepth { get; init; } = 64;

    public bool EnableUnsolicitedSse { get; init; }
}
