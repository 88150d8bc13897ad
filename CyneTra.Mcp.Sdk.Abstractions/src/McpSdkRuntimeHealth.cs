/*
 * An immutable health snapshot of a runtime. It holds a state label, counters for active, created
 * and expired sessions and rejected requests, the last error, and names for the load context and
 * the assembly versions in use. Every string must not be null but may be empty, and the counters
 * are stored as given without range checks.
 */
using System;

namespace CyneTra.Mcp.Sdk.Abstractions;

public sealed class McpSdkRuntimeHealth
{
    public McpSdkRuntimeHealth(
        string state,
        int activeSessions,
        long totalSessionsCreated,
        long expiredSessions,
        long rejectedRequests,
        string lastError,
        string loadContextName,
        string sdkAssemblyVersion,
        string jsonAssemblyVersion,
        string channelsAssemblyVersion)
    {
        State = state ?? throw new ArgumentNullException(nameof(state));
        ActiveSessions = activeSessions;
        TotalSessionsCreated = totalSessionsCreated;
        ExpiredSessions = expiredSessions;
        RejectedRequests = rejectedRequests;
        LastError = lastError ?? throw new ArgumentNullException(nameof(lastError));
        LoadContextName = loadContextName ?? throw new ArgumentNullException(nameof(loadContextName));
        SdkAssemblyVersion = sdkAssemblyVersion ?? throw new ArgumentNullException(nameof(sdkAssemblyVersion));
        JsonAssemblyVersion = jsonAssemblyVersion ?? throw new ArgumentNullException(nameof(jsonAssemblyVersion));
        ChannelsAssemblyVersion = channelsAssemblyVersion ?? throw new ArgumentNullException(nameof(channelsAssemblyVersion));
    }

    public string State { get; }

    public int ActiveSessions { get; }

    public long TotalSessionsCreated { get; }

    public long ExpiredSessions { get; }

    public long RejectedRequests { get; }

    /// <summary>
    /// This is never null, so an empty string is how a snapshot reports that there is no error.
    /// </summary>
    public string LastError { get; }

    public string LoadContextName { get; }

    public string SdkAssemblyVersion { get; }

    public string JsonAssemblyVersion { get; }

    public string ChannelsAssemblyVersion { get; }
}
