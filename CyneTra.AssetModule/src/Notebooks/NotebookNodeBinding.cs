/*
 * Links a notebook id to the script project context it belongs to.
 */
using CyneTra.Application.Scripts;

namespace CyneTra.AssetModule.Notebooks;

internal sealed record NotebookNodeBinding(string NotebookId, ScriptProjectContext Context);
