/*
 * Registers dialog forms with a shared modal-session coordinator and runs modal UI workflows on a
 * WPF dispatcher while a background caller blocks for the result. InvokeAsync opens a workflow
 * lifetime and queues the workflow on the dispatcher. It then races the workflow against the
 * cancellation token through one integer state. Whichever side first moves that state out of
 * Queued decides the outcome: the UI callback moves it to Started, cancellation to
 * CancelledBeforeStart. A TaskCompletionSource carries the result, error or cancellation back to
 * the waiting caller, and the paths that end the request call Complete on the lifetime.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Serializes retained MCP form ownership while allowing internal ArcGIS tools
/// and BkPage plug-ins to remain responsive when a modal request is no longer
/// claimable by MCP.
/// </summary>
internal sealed class ArcGisModalUiDispatcher
{
    /// <summary>
    /// These are the values of executionState. Only Queued ever changes, through compare-exchange,
    /// to Started or CancelledBeforeStart.
    /// </summary>
    private const int Queued = 0;
    private const int Started = 1;
    private const int CancelledBeforeStart = 2;

    private readonly ArcGisModalSessionCoordinator _coordinator;

    internal ArcGisModalUiDispatcher(ArcGisModalSessionCoordinator coordinator)
    {
        _coordinator = coordinator ?? throw new ArgumentNullException(nameof(coordinator));
    }

    internal void RegisterMcpOwnedForm(
        string interactionId,
        System.Windows.Forms.Form form,
        Action detach)
    {
        try
        {
            _coordinator.RegisterForm(interactionId, form, isMcpOwned: true, detach);
        }
        catch
        {
            // If the coordinator rejects the form, the form is closed unless already disposed.
            // Detach runs even if Close throws, and then the original exception is rethrown.
            try
            {
                if (!form.IsDisposed)
                {
                    form.Close();
                }
            }
            finally
            {
                detach();
            }

            throw;
        }
    }

    internal void RegisterAttachedForm(
        string interactionId,
        System.Windows.Forms.Form form,
        Action detach)
    {
        try
        {
            _coordinator.RegisterForm(interactionId, form, isMcpOwned: false, detach);
        }
        catch
        {
            // The form is registered as not MCP-owned, so a failed registration only runs detach
            // and leaves the form open.
            detach();
            throw;
        }
    }

    /// <summary>
    /// Runs a modal form workflow on its STA dispatcher without allowing
    /// <c>ShowDialog</c> to capture the MCP Server SDK's internal request task.
    /// The caller remains cancellable; after cancellation, a later authoritative
    /// UI-thread check decides between cleanup and transfer to a task owner.
    /// </summary>
    internal TResult Invoke<TResult>(
        Dispatcher dispatcher,
        CancellationToken cancellationToken,
        Func<Action<TResult>, TResult> uiWorkflow)
    {
        if (uiWorkflow is null)
        {
            throw new ArgumentNullException(nameof(uiWorkflow));
        }

        // The synchronous workflow runs entirely inside the UI callback. Its return value is
        // wrapped in a completed task, and any exception it throws is caught there and passed to
        // the caller.
        return InvokeAsync<TResult>(
            dispatcher,
            cancellationToken,
            publish => Task.FromResult(uiWorkflow(publish)));
    }

    internal TResult InvokeAsync<TResult>(
        Dispatcher dispatcher,
        CancellationToken cancellationToken,
        Func<Action<TResult>, Task<TResult>> uiWorkflow)
    {
        if (dispatcher is null)
        {
            throw new ArgumentNullException(nameof(dispatcher));
        }

        if (uiWorkflow is null)
        {
            throw new ArgumentNullException(nameof(uiWorkflow));
        }

        // Blocking on the result from the dispatcher's own thread would keep the queued callback
        // from ever running, so such calls are refused.
        if (dispatcher.CheckAccess())
        {
            throw new InvalidOperationException(
                "A modal UI workflow must be dispatched from a non-UI thread.");
        }

        // Checked before BeginModalWorkflow, so a request that is already cancelled opens no
        // lifetime.
        cancellationToken.ThrowIfCancellationRequested();

        var workflowLifetime = _coordinator.BeginModalWorkflow();
        // Continuations do not run inline on the thread that sets the outcome, which may be the UI
        // thread. Every setter uses TrySet, so the first one wins. A workflow that publishes early
        // lets the caller return while it keeps running, and its later result is ignored.
        var completion = new TaskCompletionSource<TResult>(
            TaskCreationOptions.RunContinuationsAsynchronously);
        int executionState = Queued;
        DispatcherOperation? dispatchOperation = null;

        // Stays registered until the method returns after the blocking wait. The callback acts
        // only if it moves the state out of Queued, so it cannot cancel a workflow the UI thread
        // has already started.
        using var cancellationRegistration = cancellationToken.Register(() =>
        {
            if (Interlocked.CompareExchange(
                    ref executionState,
                    CancelledBeforeStart,
                    Queued) != Queued)
            {
                return;
            }

            completion.TrySetCanceled(cancellationToken);
            workflowLifetime.Complete();

            try
            {
                // dispatchOperation is still null if cancellation fires before
                // Dispatcher.InvokeAsync returns; the re-check after the assignment covers that
                // case.
                Volatile.Read(ref dispatchOperation)?.Abort();
            }
            catch (InvalidOperationException)
            {
                // The operation either completed or became executing. Under
                // the state race above, the executing branch owns the outcome.
            }
        });

        try
        {
            // Execution is marked as starting only after Dispatcher.InvokeAsync
            // returns, so a cancellation request cannot abort its own still-
            // running UI callback. The explicit Normal priority prevents
            // UI idle work from postponing BkPage/ArcGIS navigation.
            dispatchOperation = dispatcher.InvokeAsync(
                () =>
                {
                    if (Interlocked.CompareExchange(
                            ref executionState,
                            Started,
                            Queued) != Queued)
                    {
                        return;
                    }

                    Task<TResult> workflow;
                    try
                    {
                        // A null task becomes an error so the caller is not left waiting.
                        workflow = uiWorkflow(result => completion.TrySetResult(result))
                            ?? throw new InvalidOperationException(
                                "The modal UI workflow returned no task.");
                    }
                    catch (Exception ex)
                    {
                        completion.TrySetException(ex);
                        workflowLifetime.Complete();
                        return;
                    }

                    // Not awaited here, so the dispatcher callback returns at once while the
                    // workflow's task runs.
                    _ = CompleteFromWorkflowAsync(
                        workflow,
                        completion,
                        workflowLifetime);
                },
                DispatcherPriority.Normal,
                cancellationToken);

            // Catches cancellation that won the race before dispatchOperation was assigned, when
            // the callback found nothing to abort.
            if (Volatile.Read(ref executionState) == CancelledBeforeStart)
            {
                dispatchOperation.Abort();
            }

            // Watches the dispatcher operation for cases where the callback never ran, so the
            // caller does not block forever.
            _ = ObserveDispatchAsync(
                dispatchOperation.Task,
                completion,
                cancellationToken,
                () => Volatile.Read(ref executionState),
                workflowLifetime);
        }
        catch (OperationCanceledException)
        {
            // Leaving Queued stops a late UI callback from starting the workflow.
            Interlocked.CompareExchange(
                ref executionState,
                CancelledBeforeStart,
                Queued);
            completion.TrySetCanceled(cancellationToken);
            workflowLifetime.Complete();
        }
        catch (Exception ex)
        {
            completion.TrySetException(ex);
            workflowLifetime.Complete();
        }

        // Blocks the calling thread. GetResult rethrows the stored exception directly, or throws
        // TaskCanceledException on cancellation.
        return completion.Task.GetAwaiter().GetResult();
    }

    private static async Task CompleteFromWorkflowAsync<TResult>(
        Task<TResult> workflow,
        TaskCompletionSource<TResult> completion,
        ArcGisModalWorkflowLifetime workflowLifetime)
    {
        try
        {
            // ConfigureAwait(false) keeps the continuation off the UI thread. A cancelled workflow
            // surfaces as cancellation carrying its own token.
            completion.TrySetResult(await workflow.ConfigureAwait(false));
        }
        catch (OperationCanceledException ex)
        {
            completion.TrySetCanceled(ex.CancellationToken);
        }
        catch (Exception ex)
        {
            completion.TrySetException(ex);
        }
        finally
        {
            workflowLifetime.Complete();
        }
    }

    private static async Task ObserveDispatchAsync<TResult>(
        Task dispatch,
        TaskCompletionSource<TResult> completion,
        CancellationToken cancellationToken,
        Func<int> executionState,
        ArcGisModalWorkflowLifetime workflowLifetime)
    {
        try
        {
            await dispatch.ConfigureAwait(false);
            // The operation ended without error, but the callback never claimed the state, so no
            // other path will finish the request.
            if (executionState() == Queued)
            {
                completion.TrySetException(new InvalidOperationException(
                    "The UI dispatcher completed without starting the modal workflow."));
                workflowLifetime.Complete();
            }
        }
        catch (OperationCanceledException)
        {
            // CancelledBeforeStart means the result was already cancelled. Queued means the
            // dispatcher dropped the operation itself. Started leaves both the result and the
            // lifetime to the workflow path.
            int state = executionState();
            if (state == CancelledBeforeStart)
            {
                completion.TrySetCanceled(cancellationToken);
            }
            else if (state == Queued)
            {
                completion.TrySetException(new InvalidOperationException(
                    "The UI dispatcher cancelled the queued modal workflow."));
            }

            if (state != Started)
            {
                workflowLifetime.Complete();
            }
        }
        catch (Exception ex)
        {
            completion.TrySetException(ex);
            if (executionState() != Started)
            {
                workflowLifetime.Complete();
            }
        }
    }
}
