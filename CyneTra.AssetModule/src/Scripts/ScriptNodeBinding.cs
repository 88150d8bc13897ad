/*
 * Record tying a script node to its id, context and path.
 */
using CyneTra.Application.Scripts;

namespace CyneTra.AssetModule.Scripts;

internal sealed record ScriptNodeBinding(string ScriptId, ScriptProjectContext Context, string RelativePath = null, bool IsFolder = false);
