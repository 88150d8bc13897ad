using AquaTwinAPI.ApiSurface;
using CyveVel.Agent.Contracts;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Owns non-blocking use of the runner's shared scripting adapter while exposing only
/// bounded MCP application results to the transport.
/// </summary>
internal sealed class CoordinatedActionApplicationPort : IActionApplicationPort, IDisposable
{
    private readonly IActionApplicationPort _inner;
    private readonly SemaphoreSlim _executionGate = new(1, 1);

    internal CoordinatedActionApplicationPort(IActionApplicationPort inner)
    {
        _inner = inner ?? throw new ArgumentNullException(nameof(inner));
    }

    public ValueTask<ApplicationJsonResult> PreviewAsync(
        ActionPreviewCommand command,
        ApplicationCallContext context,
        CancellationToken cancellationToken)
    {
        return ExecuteExclusiveAsync(() => _inner.PreviewAsync(command, context, cancellationToken), cancellationToken);
    }

    public async ValueTask<ApplicationJsonResult> RunAsync(
        ActionRunCommand command,
        ApplicationCallContext context,
        CancellationToken cancellationToken)
    {
        // Continuations run asynchronously, so code awaiting this handoff never runs inline inside
        // the finally block below.
        var dispatchReleased = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // Set only after WaitAsync succeeds. If waiting is canceled, the gate is not released,
        // because it was never taken and its count is capped at one.
        var gateHeld = false;
        try
        {
            await _executionGate.WaitAsync(cancellationToken).ConfigureAwait(false);
            gateHeld = true;
            CyneTra.ArcGISProUI.Python.NotebookDispatchScope.BeforePort();
            using var notebookDispatch = new CyneTra.ArcGISProUI.Python.NotebookDispatchScope();
            // The admission port receives a task that completes only after the gate is released,
            // so work awaiting it can overlap the next gated call.
            return _inner is IActionDispatchAdmissionPort admission
                ? await admission.RunAfterDispatchAsync(
                    command,
                    context,
                    dispatchReleased.Task,
                    cancellationToken).ConfigureAwait(false)
                : await _inner.RunAsync(command, context, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            // Always release in the same order: gate first, dispatch callback second.
            // The callback is only a handoff signal.
            try
            {
                if (gateHeld) _executionGate.Release();
                dispatchReleased.TrySetResult();
            }
            catch (Exception error)
            {
                // If releasing throws, the handoff task faults instead of staying pending forever.
                dispatchReleased.TrySetException(error);
                throw;
            }
        }
    }

    public ValueTask<ApplicationJsonResult> GetStatusAsync(
        ActionStatusCommand command,
        ApplicationCallContext context,
        CancellationToken cancellationToken)
    {
        // Status and cancel bypass the gate, so they can answer while a preview or run holds it.
        CyneTra.ArcGISProUI.Python.NotebookDispatchScope.BeforePort();
        return _inner.GetStatusAsync(command, context, cancellationToken);
    }

    public ValueTask<ApplicationJsonResult> CancelAsync(
        ActionCancelCommand command,
        ApplicationCallContext context,
        CancellationToken cancellationToken)
    {
        CyneTra.ArcGISProUI.Python.NotebookDispatchScope.BeforePort();
        return _inner.CancelAsync(command, context, cancellationToken);
    }

    public void Dispose()
    {
        _executionGate.Dispose();
    }

    /// <summary>
    /// The gate is held for the whole operation, so previews and runs never overlap one another.
    /// </summary>
    private async ValueTask<ApplicationJsonResult> ExecuteExclusiveAsync(
        Func<ValueTask<ApplicationJsonResult>> operation,
        CancellationToken cancellationToken)
    {
        await _executionGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            CyneTra.ArcGISProUI.Python.NotebookDispatchScope.BeforePort();
            return await operation().ConfigureAwait(false);
        }
        finally
        {
            _executionGate.Release();
        }
    }
}
