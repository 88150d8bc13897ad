/*
 * Runs a function on a WPF Dispatcher's thread and returns its result to the caller. A
 * cancellation token can stop the work only while it is still queued. Invoke blocks on
 * InvokeAsync, which runs the function inline when already on the dispatcher thread and otherwise
 * queues it through DispatchAsync. The queued callback and the token callback race to move a
 * shared state field away from Queued with CompareExchange, so only one of them acts. The
 * completion source is settled by the started operation, by the token callback, or by
 * ObserveDispatchAsync when the dispatcher ends the queued item without running it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace CyneTra.ArcGISProUI.Mcp
{
    internal static class ArcGisUiDispatcher
    {
        /// <summary>
        /// State values for DispatchState.state; each transition starts from Queued, so it happens
        /// at most once.
        /// </summary>
        private const int Queued = 0;
        private const int Started = 1;
        private const int CancelledBeforeStart = 2;

        internal static TResult Invoke<TResult>(
            Dispatcher dispatcher,
            CancellationToken cancellationToken,
            Func<TResult> action,
            DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // On the dispatcher thread the action runs inline and the wait returns at once; from
            // another thread it blocks until the dispatcher runs the action or cancellation wins.
            // GetResult rethrows the original exception rather than an AggregateException.
            return InvokeAsync(dispatcher, cancellationToken, () => Task.FromResult(action()), priority).GetAwaiter().GetResult();
        }

        internal static Task<TResult> InvokeAsync<TResult>(
            Dispatcher dispatcher,
            CancellationToken cancellationToken,
            Func<Task<TResult>> action,
            DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (dispatcher == null || dispatcher.HasShutdownStarted || dispatcher.HasShutdownFinished)
            {
                throw new InvalidOperationException("The ArcGIS UI dispatcher is not available.");
            }
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // After this check the inline path ignores the token, because the action starts
            // immediately.
            cancellationToken.ThrowIfCancellationRequested();

            if (dispatcher.CheckAccess())
            {
                // An exception the action throws synchronously escapes here directly instead of as
                // a faulted task.
                return action();
            }

            return DispatchAsync(dispatcher, cancellationToken, action, priority);
        }

        private static async Task<TResult> DispatchAsync<TResult>(
            Dispatcher dispatcher,
            CancellationToken cancellationToken,
            Func<Task<TResult>> action,
            DispatcherPriority priority)
        {
            var state = new DispatchState<TResult> {
                cancellationToken = cancellationToken,
                action = action,
                completion = new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously)
            };
            // If the token is already cancelled, Register runs this callback at once, while
            // dispatch is still null; the check after InvokeAsync then performs the Abort.
            var registration = state.cancellationToken.Register(() => {
                if (Interlocked.CompareExchange(ref state.state, CancelledBeforeStart, Queued) != Queued)
                {
                    return;
                }

                state.completion.TrySetCanceled(state.cancellationToken);
                try
                {
                    Volatile.Read(ref state.dispatch)?.Abort();
                }
                catch (InvalidOperationException)
                {
                }
            });

            try
            {
                // CancellationToken.None keeps the dispatcher from cancelling the item on its own;
                // cancellation goes only through the state field.
                state.dispatch = dispatcher.InvokeAsync(() => {
                    if (Interlocked.CompareExchange(ref state.state, Started, Queued) != Queued)
                    {
                        return;
                    }

                    Task<TResult> operation;
                    try
                    {
                        // A null task is turned into an exception so callers never await null.
                        operation = state.action()
                            ?? throw new InvalidOperationException("The ArcGIS UI operation returned no task.");
                    }
                    catch (Exception exception)
                    {
                        state.completion.TrySetException(exception);
                        return;
                    }

                    // Discarding the task is fine because CompleteAsync records every outcome in
                    // the completion source.
                    _ = CompleteAsync(operation, state.completion);
                }, priority, CancellationToken.None);

                // Covers a cancel that won the race before state.dispatch was assigned, when the
                // token callback could not abort.
                if (Volatile.Read(ref state.state) == CancelledBeforeStart)
                {
                    state.dispatch.Abort();
                }
                _ = ObserveDispatchAsync(state.dispatch.Task, state.completion, state.cancellationToken, () => Volatile.Read(ref state.state));
            }
            catch (Exception exception)
            {
                state.completion.TrySetException(exception);
            }

            try
            {
                // The registration stays alive until the completion settles, so a cancel can still
                // win while the item is queued.
                return await state.completion.Task.ConfigureAwait(false);
            }
            finally
            {
                registration.Dispose();
            }
        }

        private static async Task CompleteAsync<TResult>(Task<TResult> operation, TaskCompletionSource<TResult> completion)
        {
            try
            {
                // ConfigureAwait(true) keeps the continuation on the captured context, which is
                // the dispatcher when the operation started there.
                completion.TrySetResult(await operation.ConfigureAwait(true));
            }
            catch (OperationCanceledException exception)
            {
                completion.TrySetCanceled(exception.CancellationToken);
            }
            catch (Exception exception)
            {
                completion.TrySetException(exception);
            }
        }

        private static async Task ObserveDispatchAsync<TResult>(
            Task dispatch,
            TaskCompletionSource<TResult> completion,
            CancellationToken cancellationToken,
            Func<int> getState)
        {
            try
            {
                await dispatch.ConfigureAwait(false);
                // A dispatch that finished with the state still Queued means the callback never
                // ran, so the caller would otherwise wait forever.
                if (getState() == Queued)
                {
                    completion.TrySetException(new InvalidOperationException("The ArcGIS UI dispatcher completed without starting the operation."));
                }
            }
            catch (OperationCanceledException)
            {
                // An aborted dispatch surfaces here; it becomes a cancellation only if the token
                // won, and an error if the dispatcher dropped the item itself.
                if (getState() == CancelledBeforeStart)
                {
                    completion.TrySetCanceled(cancellationToken);
                }
                else if (getState() == Queued)
                {
                    completion.TrySetException(new InvalidOperationException("The ArcGIS UI dispatcher cancelled the queued operation."));
                }
            }
            catch (Exception exception)
            {
                completion.TrySetException(exception);
            }
        }

        /// <summary>
        /// Fields are public so Interlocked and Volatile can take them by ref.
        /// </summary>
        private sealed class DispatchState<TResult>
        {
            public int state;
            public TaskCompletionSource<TResult> completion;
            public CancellationToken cancellationToken;
            public DispatcherOperation dispatch;
            public Func<Task<TResult>> action;
        }
    }
}
