/*
 * Defines script run states and runtime prompt kinds, and a view contract that shows a run's
 * state, outcome or not-started message and reports its own disposal.
 */
namespace CyneTra.AssetModule.Scripts
{
    internal enum ScriptRunState { Starting, Running, Stopping, Succeeded, Canceled, Failed, Unknown, NotStarted, Queued }

    internal enum ScriptRuntimePromptKind { Value, Eof, Stop, Dismiss }

    internal interface IScriptRunPresentation
    {
        bool IsDisposed { get; }
        event System.EventHandler Disposed;
        void SetState(ScriptRunState state, string message);
        void SetOutcome(ScriptRunOutcome outcome);
        void SetNotStarted(string message);
        void AllowCloseAfterNotStarted();
    }
}
