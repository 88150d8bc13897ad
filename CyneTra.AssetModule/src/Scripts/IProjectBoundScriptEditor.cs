/*
 * Lets a script editor report its script id, whether it belongs to a project context, and recheck
 * itself against the current one.
 */
using CyneTra.Application.Scripts;

namespace CyneTra.AssetModule.Scripts
{
    internal interface IProjectBoundScriptEditor
    {
        string ScriptId { get; }
        bool IsBoundTo(ScriptProjectContext context);
        void Revalidate(ScriptProjectContext current);
    }
}
