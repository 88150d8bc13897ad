/*
 * Lists the outcomes of cloning a twin set, success or a reason it failed.
 */
namespace CyneTra.AssetModule.Service
{
    public enum TwinSetCloneStatus
    {
        Success,
        SameName,
        SourcePathEmpty,
        SourceMissing,
        Error
    }
}
