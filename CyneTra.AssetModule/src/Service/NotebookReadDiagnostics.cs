/*
 * Sends stage trace messages to a callback held per async flow; any exception the callback throws
 * is swallowed, so tracing never stops the caller.
 */
namespace CyneTra.AssetModule.Service;

public static class NotebookReadDiagnostics
{
    public static readonly AsyncLocal<Action<string>?> Current = new();

    public static void Write(string stage)
    {
        Write(Current.Value, stage);
    }

    public static void Write(Action<string>? trace, string stage)
    {
        try
        {
            trace?.Invoke(stage);
        }
        catch
        {
        }
    }
}
