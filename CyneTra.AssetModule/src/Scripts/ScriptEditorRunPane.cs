/*
 * Names the three panes a script editor shows run output in.
 */
namespace CyneTra.AssetModule.Scripts
{
    internal enum ScriptEditorRunPane { Output, Error, Result }
}
