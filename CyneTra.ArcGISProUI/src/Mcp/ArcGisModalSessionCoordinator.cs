/*
 * Tracks the modal work owned by one MCP generation so that shutdown can wait until all of it is
 * released. That work is numbered workflow lifetimes and forms keyed by a trimmed interaction ID.
 * BeginModalWorkflow and RegisterForm add entries under one lock and refuse once stopping has
 * begun. A lifetime's Complete, a form's FormClosed event or the shutdown sweep removes them, and
 * each removal calls SignalDrainedIfReady to complete the drain task once nothing remains.
 * ShutdownAsync marks stopping, closes or detaches forms on the UI dispatcher, then awaits that
 * task; Dispose succeeds only after draining.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows.Forms;

namespace CyneTra.ArcGISProUI.Mcp;

internal sealed class ArcGisModalSessionCoordinator : IDisposable
{
    private readonly object _gate = new();
    private readonly Dictionary<long, ArcGisModalWorkflowLifetime> _workflows = new();
    private readonly Dictionary<string, ArcGisModalFormRegistration> _forms = new(StringComparer.Ordinal);
    private long _nextWorkflowId;
    private bool _stopping;
    private bool _disposed;
    /// <summary>
    /// Counts forms already taken out of _forms whose detach callback is still running, so draining
    /// is not reported while a detach might fail and put its form back.
    /// </summary>
    private int _releasesInProgress;
    /// <summary>
    /// Created on the first shutdown call; continuations run asynchronously, so TrySetResult under
    /// _gate does not run awaiting code while the lock is held.
    /// </summary>
    private TaskCompletionSource<object?>? _drained;

    internal bool IsDrained
    {
        get
        {
            lock (_gate)
                return _workflows.Count == 0 && _forms.Count == 0
                    && _releasesInProgress == 0;
        }
    }
    internal ArcGisModalWorkflowLifetime BeginModalWorkflow()
    {
        lock (_gate)
        {
            ThrowIfNotAcceptingOwnership();
            // Pre-increment makes the first ID 1, and IDs are not reused within one coordinator.
            long workflowId = ++_nextWorkflowId;
            var lifetime = new ArcGisModalWorkflowLifetime(
                workflowId, CompleteModalWorkflow);
            _workflows.Add(workflowId, lifetime);
            return lifetime;
        }
    }

    internal void RegisterForm(
        string interactionId, Form form, bool isMcpOwned, Action detach)
    {
        if (string.IsNullOrWhiteSpace(interactionId)) throw new ArgumentException("Interaction ID is required.", nameof(interactionId));
        if (form is null) throw new ArgumentNullException(nameof(form));
        if (detach is null) throw new ArgumentNullException(nameof(detach));
        if (form.IsDisposed) throw new ObjectDisposedException(form.GetType().Name);
        // Trimming makes "abc " and "abc" the same key; the closure captures the trimmed key,
        // which is exactly what ReleaseForm removes.
        var normalized = interactionId.Trim();
        FormClosedEventHandler closedHandler =
            (_, _) => ReleaseForm(normalized);
        var registration = new ArcGisModalFormRegistration(
            normalized, form, isMcpOwned, detach, closedHandler);
        lock (_gate)
        {
            ThrowIfNotAcceptingOwnership();
            if (_forms.ContainsKey(normalized))
                throw new InvalidOperationException(
                    $"Interaction '{normalized}' is already owned by this MCP generation.");
            // The handler is attached only after the duplicate check passes, so a rejected
            // registration leaves the form untouched.
            form.FormClosed += closedHandler;
            _forms.Add(normalized, registration);
        }
    }

    internal void BeginShutdown()
    {
        lock (_gate)
        {
            ThrowIfDisposed();
            BeginShutdownUnderLock();
        }
    }

    private void BeginShutdownUnderLock()
    {
        _stopping = true;
        // The ??= keeps one task across repeated calls; the immediate check completes it at once
        // when nothing is owned.
        _drained ??= new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);
        SignalDrainedIfReady();
    }

    internal async Task ShutdownAsync(
        Dispatcher dispatcher, CancellationToken cancellationToken)
    {
        Task drained;
        bool hasForms;
        lock (_gate)
        {
            if (_disposed) throw new ObjectDisposedException(nameof(ArcGisModalSessionCoordinator));
            BeginShutdownUnderLock();
            drained = _drained!.Task;
            hasForms = _forms.Count != 0;
        }
        // With no forms, the dispatcher is never checked, so it may be null or shut down.
        if (hasForms)
        {
            if (dispatcher is null || dispatcher.HasShutdownStarted || dispatcher.HasShutdownFinished)
                throw new InvalidOperationException("ArcGIS modal sessions cannot drain because the UI dispatcher is unavailable.");
            // On the dispatcher thread the sweep runs inline; from any other thread it is queued
            // at Send priority and awaited with the token.
            if (dispatcher.CheckAccess())
            {
                CloseOrDetachFormsOnUiThread();
            }
            else
            {
                var closeOperation = dispatcher.InvokeAsync(
                    CloseOrDetachFormsOnUiThread, DispatcherPriority.Send,
                    cancellationToken);
                await closeOperation.Task.WaitAsync(cancellationToken)
                    .ConfigureAwait(false);
            }
        }
        // Workflows still have to call Complete, so this wait can last until the token is
        // cancelled.
        await drained.WaitAsync(cancellationToken).ConfigureAwait(false);
    }

    private void CloseOrDetachFormsOnUiThread()
    {
        ArcGisModalFormRegistration[] registrations;
        lock (_gate)
        {
            // Snapshot taken under the lock because Close and ReleaseForm remove entries from
            // _forms during the loop.
            registrations = new ArcGisModalFormRegistration[_forms.Count];
            _forms.Values.CopyTo(registrations, 0);
        }
        List<Exception>? failures = null;
        foreach (var registration in registrations)
        {
            try
            {
                // Forms the MCP does not own are only detached and stay open.
                if (!registration.IsMcpOwned)
                {
                    ReleaseForm(registration.InteractionId);
                    continue;
                }
                if (registration.Form.IsDisposed)
                {
                    ReleaseForm(registration.InteractionId);
                    continue;
                }
                registration.Form.Close();
                // A FormClosing handler can cancel Close, leaving the form open and registered; if
                // it closed, this ReleaseForm returns at once when FormClosed already removed the
                // key.
                if (registration.Form.IsDisposed)
                    ReleaseForm(registration.InteractionId);
            }
            catch (Exception ex)
            {
                // Errors are collected so one failing form does not stop the rest from being
                // released.
                failures ??= new List<Exception>();
                failures.Add(new InvalidOperationException(
                    $"Interaction '{registration.InteractionId}' could not release its ArcGIS form.", ex));
            }
        }
        if (failures is not null)
            throw new AggregateException(
                "One or more ArcGIS modal sessions failed to release.", failures);
    }

    private void ReleaseForm(string interactionId)
    {
        ArcGisModalFormRegistration registration;
        lock (_gate)
        {
            // Returning when the key is absent makes a second release harmless, for example from
            // both FormClosed and the sweep.
            if (!_forms.Remove(interactionId, out registration!))
                return;
            registration.Form.FormClosed -= registration.ClosedHandler;
            _releasesInProgress++;
        }
        try
        {
            // Detach runs outside the lock so its callback cannot block other coordinator calls.
            registration.Detach();
        }
        catch
        {
            lock (_gate)
            {
                _releasesInProgress--;
                // The registration is put back so draining does not complete for a form whose
                // detach failed; the exception still propagates.
                _forms[interactionId] = registration;
            }
            throw;
        }
        lock (_gate)
        {
            _releasesInProgress--;
            SignalDrainedIfReady();
        }
    }

    private void CompleteModalWorkflow(long workflowId)
    {
        lock (_gate)
        {
            _workflows.Remove(workflowId);
            SignalDrainedIfReady();
        }
    }

    private void SignalDrainedIfReady()
    {
        if (_stopping && _workflows.Count == 0 && _forms.Count == 0
            && _releasesInProgress == 0)
            _drained?.TrySetResult(null);
    }

    private void ThrowIfNotAcceptingOwnership()
    {
        ThrowIfDisposed();
        if (_stopping)
            throw new InvalidOperationException("The ArcGIS MCP generation is stopping and cannot own another modal session.");
    }

    private void ThrowIfDisposed()
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(ArcGisModalSessionCoordinator));
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed)
                return;
            // Disposal is refused while anything is owned or mid-release; a second call after
            // success returns quietly.
            if (_workflows.Count != 0 || _forms.Count != 0 || _releasesInProgress != 0)
                throw new InvalidOperationException("ArcGIS modal session ownership cannot be disposed before all forms and workflows drain.");
            _disposed = true;
        }
    }

    private sealed class ArcGisModalFormRegistration
    {
        internal ArcGisModalFormRegistration(
            string interactionId, Form form, bool isMcpOwned,
            Action detach, FormClosedEventHandler closedHandler)
        {
            InteractionId = interactionId;
            Form = form;
            IsMcpOwned = isMcpOwned;
            Detach = detach;
            ClosedHandler = closedHandler;
        }

        internal string InteractionId { get; }
        internal Form Form { get; }
        internal bool IsMcpOwned { get; }
        internal Action Detach { get; }
        internal FormClosedEventHandler ClosedHandler { get; }
    }
}

/// <summary>
/// One-shot handle for a workflow: Interlocked.Exchange lets only the first Complete call, from any
/// thread, remove the workflow from the coordinator; later calls do nothing.
/// </summary>
internal sealed class ArcGisModalWorkflowLifetime
{
    private readonly long _workflowId;
    private readonly Action<long> _complete;
    private int _completed;

    internal ArcGisModalWorkflowLifetime(long workflowId, Action<long> complete)
    {
        _workflowId = workflowId;
        _complete = complete ?? throw new ArgumentNullException(nameof(complete));
    }

    internal void Complete()
    {
        if (Interlocked.Exchange(ref _completed, 1) == 0)
            _complete(_workflowId);
    }
}
