/*
 * Runs async work items one at a time through a single-slot semaphore; an item's exception reaches
 * its caller and the slot is still released.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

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
