/*
 * Identifies a script definition with a kind, optional path and destination.
 */
namespace CyneTra.Application.Scripts;

public sealed record ScriptProgramTarget(ScriptDefinition Definition, string Kind, string? RelativePath = null, string? Destination = null);
