/*
 * Holds the per-call identifiers handed to a tool, both validated and trimmed on construction.
 */
using System;

namespace CyneTra.Mcp.Sdk.Abstractions;

public sealed class McpSdkToolCallContext
{
    public McpSdkToolCallContext(string sessionId, string correlationId)
    {
        SessionId = RequireIdentifier(sessionId, nameof(sessionId));
        CorrelationId = RequireIdentifier(correlationId, nameof(correlationId));
    }

    public string SessionId { get; }

    public string CorrelationId { get; }

    /// <summary>
    /// Rejects null, empty or whitespace-only values and returns the trimmed form, so " ab "
    /// becomes "ab".
    /// </summary>
    private static string RequireIdentifier(string value, string parameterName)
    {
        if (string.IsNullOrWhiteSpace(value)) {
            throw new ArgumentException("A non-empty identifier is required.", parameterName);
        }

        return value.Trim();
    }
}
