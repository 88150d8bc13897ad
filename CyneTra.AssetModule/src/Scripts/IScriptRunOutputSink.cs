/*
 * Receives a run's snapshots as it starts and updates, and is told to release or clear a run by
 * id.
 */
namespace CyneTra.AssetModule.Scripts
{
    internal interface IScriptRunOutputSink
    {
        void BeginRun(SavedProgramRunSnapshot snapshot);
        void UpdateRun(SavedProgramRunSnapshot snapshot);
        void ReleaseRun(string runId);
        void ClearRun(string runId);
    }
}
