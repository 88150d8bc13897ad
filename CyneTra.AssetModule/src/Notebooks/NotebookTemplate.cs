/*
 * Names the two templates a notebook can be based on.
 */
namespace CyneTra.AssetModule.Notebooks
{
    public enum NotebookTemplate
    {
        Starter,
        PipeInspection
    }
}
