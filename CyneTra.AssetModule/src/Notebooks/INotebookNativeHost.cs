/*
 * Bridges notebooks to a native host keyed by a script project context: registering and opening a
 * main file, requiring closure synchronously or asynchronously, and removing a reference with a
 * success flag.
 */
using System.Threading.Tasks;
using CyneTra.Application.Scripts;

namespace CyneTra.AssetModule.Notebooks
{
    internal interface INotebookNativeHost
    {
        Task EnsureRegisteredAsync(ScriptProjectContext context, string mainPath);
        Task<string> OpenAsync(ScriptProjectContext context, string mainPath);
        Task RequireClosedAsync(ScriptProjectContext context);
        void RequireClosed(ScriptProjectContext context);
        Task<bool> RemoveReferenceAsync(ScriptProjectContext context, string mainPath);
    }
}
