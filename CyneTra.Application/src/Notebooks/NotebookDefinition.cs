using System;

namespace CyneTra.Application.Notebooks;

/// <summary>
/// Metadata for a CyneTra notebook project.
/// SchemaVersion is an integer only.
/// </summary>
public sealed record NotebookDefinition(
    int SchemaVersion,
    string NotebookId,
    string Name,
    string? Description,
    DateTime CreatedUtc,
    string? MainRelativePath
)
{
    /// <summary>
    /// True when the main .telratec file exists on disk.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool MainFileExists { get; init; }
}
