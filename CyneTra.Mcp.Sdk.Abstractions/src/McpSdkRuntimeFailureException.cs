/*
 * An exception that carries a failure code with its message. The constructor throws
 * ArgumentException when the code is null, empty or whitespace, so every instance has a non-blank
 * code.
 */
using System;

namespace CyneTra.Mcp.Sdk.Abstractions;

public sealed class McpSdkRuntimeFailureException : Exception
{
    public McpSdkRuntimeFailureException(string failureCode, string message)
        : base(message)
    {
        if (string.IsNullOrWhiteSpace(failureCode)) {
            throw new ArgumentException("A stable failure code is required.", nameof(failureCode));
        }

        FailureCode = failureCode;
    }

    public string FailureCode { get; }
}
