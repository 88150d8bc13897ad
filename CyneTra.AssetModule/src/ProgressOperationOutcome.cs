/*
 * Records how a progress-tracked operation ended: completed, cancelled or failed.
 */
namespace CyneTra.AssetModule
{
    public enum ProgressOperationOutcome
    {
        Completed,
        Cancelled,
        Failed
    }
}
