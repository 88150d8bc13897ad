/*
 * Describes a notebook to create: a display name, a description, the bundled template to start
 * from, and an optional catalog example id whose recipe supplies the content.
 */
using CyneTra.Application.Scripts;

namespace CyneTra.AssetModule.Notebooks;

/// <summary>Curated notebook provisioning intent; the gallery owns user selection.</summary>
internal sealed record NotebookExample(
    string Name,
    string Description,
    NotebookTemplate Template,
    string? ScriptId = null)
{
    /// <summary>
    /// Fixed entry for the pipe-inspection notebook, which has no script id.
    /// </summary>
    internal static readonly NotebookExample PipeInspection = new(
        "Pipe inspection",
        "Read a Pipe ID from the current water project, then select the pipe and zoom to it.",
        NotebookTemplate.PipeInspection);
}
