/*
 * The runtime reports this protocol version string, and Version is an alias of LatestVersion.
 */
namespace CyneTra.Mcp.Sdk.Abstractions;

public static class McpSdkProtocol
{
    public const string LatestVersion = "2025-11-25";

    public const string Version = LatestVersion;
}
