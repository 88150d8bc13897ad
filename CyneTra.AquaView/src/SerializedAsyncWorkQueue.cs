/*
 * Runs async work one item at a time: a one-slot semaphore makes each Enqueue wait until the
 * previous work has finished. The slot is released even when work throws, and that exception then
 * reaches the caller.
 */
namespace CyneTra.AquaView;

internal sealed class SerializedAsyncWorkQueue
{
    private readonly SemaphoreSlim _gate = new(1, 1);

    public async Task Enqueue(Func<Task> work)
    {
        ArgumentNullException.ThrowIfNull(work);

        await _gate.WaitAsync();
        try
        {
            await work();
        }
        finally
        {
            _gate.Release();
        }
    }
}
