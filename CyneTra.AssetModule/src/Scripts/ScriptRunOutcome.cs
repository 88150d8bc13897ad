/*
 * Holds one script run's identity, inputs, state, timing, captured streams and optional JSON
 * result.
 */
using System.Text.Json;
using CyneTra.Application.Scripts;

namespace CyneTra.AssetModule.Scripts;

internal sealed record ScriptRunOutcome(
    string RunId, string ScriptId, string ScriptName, ScriptProjectContext Context,
    IReadOnlyDictionary<string, object?> Inputs, ScriptRunState State, bool CancellationRequested,
    DateTime StartedUtc, DateTime SettledUtc, JsonElement? Result, string StandardOutput,
    string StandardError, bool LogsTruncated, string? Error) {
    /// <summary>
    /// Defaults to true; false makes the content view blank both streams and show the
    /// released-payload notice.
    /// </summary>
    internal bool ResultAvailable { get; init; } = true;
}
