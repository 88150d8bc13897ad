/*
 * Coordinates saved-script runs from reservation to settlement. It reserves one root run slot,
 * gathers and validates inputs, hands the script to the Pro geoprocessing runner, classifies the
 * result and retains the latest outcome per script. A root may hold one nested child at a time,
 * reserved through an ExecutionScope and started by a dispatch ticket that can be claimed once.
 * All shared state is guarded by the gate lock, and sink, form and dialog calls are made after it
 * is released. CompleteRun settles each run once, and retained payloads are evicted oldest first
 * within a byte budget.
 */
using CyneTra.Application.Scripts;
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Scripts
{
  internal sealed class ScriptRunCoordinator
  {
    /// <summary>
    /// How long a host transition waits for the active run to settle after stopping it, before the
    /// transition is canceled.
    /// </summary>
    private const int TransitionGraceMilliseconds = 5000;
    /// <summary>
    /// Upper bound, in UTF-8 bytes, of any error text stored in an outcome; enforced by
    /// AppendBoundedUtf8.
    /// </summary>
    private const int MaximumErrorBytes = 4096;
    /// <summary>
    /// Sink configured for runs started outside the editor; copied into currentExplorerOutputSink
    /// when such a run begins.
    /// </summary>
    private IScriptRunOutputSink? explorerOutputSink;
    /// <summary>
    /// This field and the next two hold the sink, run id and run that explorer output currently
    /// targets; updates for any other run id are dropped.
    /// </summary>
    private IScriptRunOutputSink? currentExplorerOutputSink;
    private string? currentExplorerOutputRunId;
    private ActiveRun? currentExplorerOutputPublicationRun;
    /// <summary>
    /// Root of the running chain; at most one root exists, and nested runs hang off it through
    /// Child.
    /// </summary>
    private ActiveRun? active;
    /// <summary>
    /// Guards the coordinator state; callbacks to sinks, forms and message boxes are invoked after
    /// leaving it.
    /// </summary>
    private readonly object gate = new();
    /// <summary>
    /// UTF-8 without a byte order mark that throws on invalid text, so a lone surrogate in
    /// serialized inputs fails the size check instead of being replaced.
    /// </summary>
    private static readonly UTF8Encoding StrictUtf8 = new(false, true);
    /// <summary>
    /// Shared coordinator using the full 64 MiB retention budget.
    /// </summary>
    internal static ScriptRunCoordinator Instance { get; } = new();
    /// <summary>
    /// Optional host check run before reserving a root run; when it returns false no run is
    /// reserved, and when it is unset reservation proceeds.
    /// </summary>
    internal Func<bool>? PrepareNativeHost { get; set; }

    /// <summary>
    /// State of one root or nested run: its stop token, executor task, parent and child links,
    /// dispatch ticket, and the signals for dispatch acknowledgement and settlement.
    /// </summary>
    internal sealed class ActiveRun : IDisposable
    {
      /// <summary>
      /// 1 once a stop was requested; an int so it can be set with Interlocked and read with
      /// Volatile from any thread.
      /// </summary>
      private int cancellationRequested;
      private Task<ArcGIS.Desktop.Core.Geoprocessing.IGPResult>? executor;
      private readonly CancellationTokenSource stop = new();
      private readonly object stateGate = new();
      /// <summary>
      /// Set by MarkSettled; after that RequestStop has no effect.
      /// </summary>
      private bool settled;
      /// <summary>
      /// 1 after TakeDispatch claims this child's ticket; stored as an int for Volatile access.
      /// </summary>
      private int dispatchClaimed;

      internal ActiveRun(string runId,
                         ScriptProjectContext context,
                         string scriptId,
                         string scriptName,
                         long retentionEpoch) {
        RunId = runId;
        Context = context;
        ScriptId = scriptId;
        ScriptName = scriptName;
        RetentionEpoch = retentionEpoch;
        // Details accumulates state, logs and the final outcome, and outlives the run in the
        // retained list.
        Details = new SavedProgramRunDetails(runId, scriptId, scriptName, context);
      }

      internal string RunId { get; }
      internal ScriptProjectContext Context { get; }
      internal string ScriptId { get; }
      internal string ScriptName { get; }
      internal DateTime StartedUtc { get; set; }
      internal Action<ScriptRunState, string>? StateChanged { get; set; }
      internal Action<ScriptRunOutcome>? OutcomeChanged { get; set; }
      internal SavedProgramRunDetails Details { get; }
      internal IScriptRunOutputSink? ExplorerOutputSink { get; set; }
      internal bool ExplorerTerminalPublicationPending { get; set; }
      internal bool ExplorerReleasePending { get; set; }
      internal string? ExplorerTerminalStandardOutput { get; set; }
      internal string? ExplorerTerminalStandardError { get; set; }
      internal string? FailureReasonCode { get; set; }
      internal string? FailureMessage { get; set; }
      internal long RetentionEpoch { get; }
      internal ActiveRun? Parent { get; init; }
      /// <summary>
      /// Walks Parent links to the topmost run; a root returns itself.
      /// </summary>
      internal ActiveRun Root => Parent?.Root ?? this;
      internal ActiveRun? Child { get; set; }
      internal object? Dispatch { get; set; }
      internal bool DispatchClaimed {
        get => Volatile.Read(ref dispatchClaimed) != 0;
        set => Volatile.Write(ref dispatchClaimed, value ? 1 : 0);
      }
      internal CancellationTokenRegistration ParentStopRegistration { get; set; }
      /// <summary>
      /// Continuations run asynchronously, so awaiters of these signals do not execute inside the
      /// caller of TrySetResult, which for Settled is CompleteRun while it holds the gate.
      /// </summary>
      internal TaskCompletionSource DispatchAcknowledged { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
      internal TaskCompletionSource Settled { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
      internal Task? ExecutorTask {
        get { lock (stateGate) return executor; }
      }
      internal CancellationToken StopToken => stop.Token;
      internal bool CancellationRequested => Volatile.Read(ref cancellationRequested) != 0;
      internal bool HasExecutorTask {
        get { lock (stateGate) return executor is not null; }
      }

      internal void SetState(ScriptRunState state, string message) {
        // Details records the state first, so observers notified next see it in snapshots.
        Details.SetActiveState(state, CancellationRequested);
        StateChanged?.Invoke(state, message);
      }
      internal void SetExecutorTask(Task<ArcGIS.Desktop.Core.Geoprocessing.IGPResult> task) {
        lock (stateGate) executor = task;
      }
      internal void MarkSettled() {
        lock (stateGate) settled = true;
        // settled is set before Settled completes, so a RequestStop arriving after a waiter
        // resumes returns early.
        Settled.TrySetResult();
      }
      internal void RequestStop() {
        // The check and the flag share stateGate with MarkSettled, so only the first stop request
        // on an unsettled run goes on to notify and cancel.
        lock (stateGate) {
          if (settled || CancellationRequested) return;
          Interlocked.Exchange(ref cancellationRequested, 1);
        }
        SetState(ScriptRunState.Stopping, "Cancellation requested; waiting for Pro to settle the executor task.");
        // Canceling the token also stops the child, which registered RequestStop on it in
        // TryReserveChild; a disposed source means the run already completed.
        try { stop.Cancel(); } catch (ObjectDisposedException) { }
        // A child whose dispatch was claimed stops its parent too, so a stop spreads up the chain
        // as well as down.
        if (DispatchClaimed) Parent?.RequestStop();
      }
      public void Dispose() {
        // Removes the callback registered on the parent's stop token, then frees this run's own
        // token source.
        ParentStopRegistration.Dispose();
        stop.Dispose();
      }
    }

    /// <summary>
    /// Last settled run details per script, keyed by Key; a new outcome for the same key replaces
    /// the old one, and keys differing only in case share an entry.
    /// </summary>
    private readonly Dictionary<string, SavedProgramRunDetails> latest = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Progress and inspection forms that are open, so a host transition can close them.
    /// </summary>
    private readonly HashSet<ScriptRunStatusForm> forms = new();
    /// <summary>
    /// Cleared by PrepareHostTransitionAsync so no root or child is reserved during a transition;
    /// restored on timeout, by ResumeAfterCanceledHostTransition and by ProjectClosed.
    /// </summary>
    private bool acceptingRuns = true;
    /// <summary>
    /// Retained details in retention order, oldest first; each entry's RetentionNode points back
    /// into this list, and retainedPayloadBytes sums their RetainedBytes.
    /// </summary>
    private readonly LinkedList<SavedProgramRunDetails> retainedPayloads = new();
    internal const long MaximumRetainedPayloadBytes = 64L * 1024L * 1024L;
    private readonly long retainedPayloadLimitBytes = MaximumRetainedPayloadBytes;
    /// <summary>
    /// Incremented by ProjectClosed; a run captures it at reservation and is retained only if it
    /// still matches when the run completes.
    /// </summary>
    private long retentionEpoch;
    private long retainedPayloadBytes;

    private ScriptRunCoordinator() { }

    internal IScriptRunOutputSink? ExplorerOutputSink {
      get { lock (gate) return explorerOutputSink; }
      set { lock (gate) explorerOutputSink = value; }
    }

    /// <summary>
    /// Accepts a budget between 1 byte and 64 MiB; anything else throws.
    /// </summary>
    internal ScriptRunCoordinator(long retainedPayloadLimit) {
      if (retainedPayloadLimit <= 0 || retainedPayloadLimit > MaximumRetainedPayloadBytes)
        throw new ArgumentOutOfRangeException(nameof(retainedPayloadLimit));
      retainedPayloadLimitBytes = retainedPayloadLimit;
    }

    /// <summary>
    /// Answered by the execution lease rather than the active chain.
    /// </summary>
    internal bool IsActive(ScriptProjectContext context, string scriptId)
      => ScriptExecutionLease.IsActive(context, scriptId);

    internal ScriptRunOutcome? GetLatest(ScriptProjectContext context, string scriptId) {
      // Returns null when nothing is retained for the script in this context revision.
      lock (gate) return latest.TryGetValue(Key(context, scriptId), out var details) ? details.GetOutcome() : null;
    }

    internal void ClearDeleted(ScriptProjectContext context, string scriptId) {
      string? releasedRunId;
      lock (gate) {
        // Drops the retained entry and frees its payload; the release is sent to the sink outside
        // the lock, and only when the freed run is the current explorer output run.
        releasedRunId = latest.Remove(Key(context, scriptId), out var details)
          ? ReleasePayloadUnderLock(details)
          : null;
      }
      if (releasedRunId is not null) PublishExplorerRunRelease(releasedRunId);
    }

    /// <summary>
    /// Runs only after PrepareRun succeeds; otherwise completes at once without reserving anything.
    /// </summary>
    internal Task RunAsync(ScriptLibrary library, ScriptProjectContext context, string scriptId, IWin32Window owner)
      => ScriptEditorForm.PrepareRun(library, context, scriptId, owner)
        ? RunPreparedAsync(library, context, scriptId, owner)
        : Task.CompletedTask;

    internal async Task RunPreparedAsync(ScriptLibrary library, ScriptProjectContext context, string scriptId, IWin32Window owner) {
      // This first read supplies the name and rejects unreadable scripts before a run slot is
      // taken; the loop below reads the executable form again.
      var initial = library.Read(context, scriptId);
      if (!initial.Succeeded) {
        MessageBox.Show(owner, initial.Message, "Run saved script", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return;
      }

      string runId = Guid.NewGuid().ToString("N");
      // A null run means the slot is taken, a transition is pending, or the host check refused;
      // nothing was reserved, so this path skips the finally cleanup.
      var run = TryReserveNative(runId, context, scriptId, initial.Value!.Definition.Name);
      if (run is null) {
        MessageBox.Show(owner, "Another AquaTwin script run is active or stopping. Wait for it to settle, then try again.",
                        "Run saved script", MessageBoxButtons.OK, MessageBoxIcon.Information);
        return;
      }

      IScriptRunPresentation? status = null;
      Action? detachPresentation = null;
      ScriptRunPromptHost? promptHost = null;
      IDisposable? editorRunLock = null;
      try {
        // Any owner other than the editor counts as an explorer run and mirrors its progress into
        // the explorer output sink.
        bool explorerRun = owner is not ScriptEditorForm;
        if (owner is ScriptEditorForm editor)
          editorRunLock = editor.AcquireRunLock();
        status = CreateRunPresentation(run, owner);
        detachPresentation = ObservePresentation(run, status, explorerRun);
        if (explorerRun)
          BeginExplorerRunOutput(run);
        // Prompts are parented to the progress form when one was created, otherwise to the owner.
        var promptOwner = status as ScriptRunStatusForm ?? owner;
        promptHost = new ScriptRunPromptHost(
          promptOwner,
          run.ScriptName,
          false,
          owner is ScriptEditorForm inputEditor ? inputEditor.AcquireInputHold : null,
          owner is ScriptEditorForm ? run.RequestStop : null);
        IReadOnlyDictionary<string, object?> supplied = new Dictionary<string, object?>();
        string? approvedSourceSha = null;
        // Each pass re-reads the saved script and checks the project, so a script edited while the
        // user answered prompts runs with inputs matched to its current declarations.
        while (true) {
          run.StopToken.ThrowIfCancellationRequested();
          var saved = library.ReadForExecution(context, scriptId);
          if (!saved.Succeeded) {
            run.FailureMessage = saved.Message;
            status.SetNotStarted(saved.Message);
            return;
          }
          if (!context.Matches(library.CaptureContext())) {
            run.FailureMessage = "The project changed before the script could start.";
            status.SetNotStarted(run.FailureMessage);
            return;
          }
          var source = saved.Value!;
          // When the source hash differs from the one the answers were given for, all answers and
          // the prompt time are discarded and the user is asked again.
          if (approvedSourceSha is not null && approvedSourceSha != source.ExpectedSha256) {
            supplied = new Dictionary<string, object?>();
            // A changed source invalidates every collected value.
            run.StartedUtc = default;
          }

          var contract = ScriptProjectInputResolver.Resolve(ScriptInputContract.Parse(source.Document.Source));
          var declaredNames = new HashSet<string>(contract.Declarations.Select(declaration => declaration.Name), StringComparer.Ordinal);
          // Answers for names no longer declared are dropped; missing lists the declarations that
          // still lack a value.
          var currentInputs = supplied
            .Where(pair => declaredNames.Contains(pair.Key))
            .ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.Ordinal);
          var missing = contract.Declarations
            .Where(declaration => !currentInputs.ContainsKey(declaration.Name))
            .ToArray();
          IReadOnlyDictionary<string, object?> inputs;
          if (missing.Length == 0) {
            // With nothing missing, the values were resolved at prompt time, so validation runs
            // without a resolution context.
            supplied = currentInputs;
            inputs = contract.Validate(supplied, null, true);
          } else {
            // The validator resolves answers against the prompt instant and stores that instant as
            // StartedUtc, so runtime prompts later resolve against the same time.
            var answer = await promptHost.RequestInputsAsync(
              contract, missing, currentInputs, run.StopToken, values => {
                var promptInstant = DateTimeOffset.UtcNow;
                var promptedInputs = contract.Validate(
                  values,
                  new ScriptInputResolutionContext(promptInstant, context.ProjectFilePath),
                  true);
                run.StartedUtc = promptInstant.UtcDateTime;
                return promptedInputs;
              });
            if (!answer.Accepted) {
              run.RequestStop();
              status.SetNotStarted("Run canceled before execution.");
              return;
            }
            supplied = answer.Values;
            approvedSourceSha = source.ExpectedSha256;
            // Loops back to re-read the source and recheck the project before executing with the
            // new answers.
            continue;
          }

          // Runtime prompts during execution resolve with StartedUtc and the project path;
          // inputsResolved is true because resolution happened above.
          await ExecuteSavedAsync(run, source, inputs,
                                  (prompt, token) => promptHost.RequestRuntimeInputAsync(prompt, token, value
                                    => ScriptInputStringResolver.Resolve(value, "response",
                                      new ScriptInputResolutionContext(new DateTimeOffset(run.StartedUtc), context.ProjectFilePath))),
                                  true, true)
                          .ConfigureAwait(true);
          break;
        }
      } catch (OperationCanceledException) when (!run.HasExecutorTask) {
        run.RequestStop();
        if (status is not null) status.SetNotStarted("Run canceled before execution.");
        else MessageBox.Show(owner, "Run canceled before execution.", "Run saved script", MessageBoxButtons.OK, MessageBoxIcon.Information);
      } catch (ScriptInputContractException error) {
        run.FailureMessage = error.Message;
        if (status is not null) status.SetNotStarted(error.Message);
        else MessageBox.Show(owner, error.Message, "Run saved script", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      } catch (Exception error) {
        string message = "Could not run the saved script: " + error.Message;
        run.FailureMessage = message;
        if (status is not null) status.SetNotStarted(message);
        else MessageBox.Show(owner, message, "Run saved script", MessageBoxButtons.OK, MessageBoxIcon.Error);
      } finally {
        try {
          // Completes the run as not started if ExecuteSavedAsync never completed it, which
          // releases the lease and the active slot.
          Settle(run);
          if (status is not null && !status.IsDisposed) status.AllowCloseAfterNotStarted();
        } finally {
          try { detachPresentation?.Invoke(); }
          finally {
            try { promptHost?.Dispose(); }
            finally {
              // Waits for settlement before releasing the editor lock, even when an earlier
              // cleanup step threw.
              await run.Settled.Task;
              editorRunLock?.Dispose();
            }
          }
        }
      }
    }

    internal IScriptRunPresentation CreateRunPresentation(ActiveRun run, IWin32Window owner) {
      // Editor owners show progress inline; other owners get a separate progress form.
      if (owner is ScriptEditorForm editor)
        return editor.BeginRun(run.Details, () => RequestStop(run.RunId));

      var form = ScriptRunForms.CreateProgress(run.ScriptName, () => RequestStop(run.RunId));
      form.BindDetails(run.Details);
      // Tracked so CloseStatusFormsForHostTransition can reach it; removed again when the form
      // closes.
      lock (gate) forms.Add(form);
      form.FormClosed += (_, _) => { lock (gate) forms.Remove(form); };
      form.ShowNearEditor(owner);
      return form;
    }

    /// <summary>
    /// Wires run events to a presentation and returns an action that unwires them; the same
    /// unwiring runs when the presentation is disposed, and removing handlers that are already gone
    /// has no effect.
    /// </summary>
    internal Action ObservePresentation(ActiveRun run,
                                        IScriptRunPresentation presentation,
                                        bool explorerRun = false) {
      Action<ScriptRunState, string> state = (runState, message) => {
        // Explorer runs forward each state change to the output sink before updating the
        // presentation.
        if (explorerRun) PublishExplorerRunUpdate(run, run.Details.Snapshot());
        if (!presentation.IsDisposed) presentation.SetState(runState, message);
      };
      Action<ScriptRunOutcome> outcome = result => {
        // On outcome, the sink gets the terminal output captured in CompleteRun when it is
        // available.
        if (explorerRun) PublishExplorerRunUpdate(run, ExplorerOutputSnapshot(run));
        if (!presentation.IsDisposed) presentation.SetOutcome(result);
      };
      Action<SavedProgramRunSnapshot> refresh = snapshot => {
        // Progress-form refreshes are forwarded only for this run's id.
        if (explorerRun && string.Equals(snapshot.RunId, run.RunId, StringComparison.Ordinal))
          PublishExplorerRunUpdate(run, snapshot);
      };
      run.StateChanged += state;
      run.OutcomeChanged += outcome;
      presentation.Disposed += OnPresentationDisposed;
      if (explorerRun &&
          presentation is ScriptRunStatusForm { IsProgressPresentation: true } progressForm)
        progressForm.SnapshotRefreshed += refresh;
      return Detach;

      void OnPresentationDisposed(object? sender, EventArgs args) => Detach();
      void Detach() {
        run.StateChanged -= state;
        run.OutcomeChanged -= outcome;
        presentation.Disposed -= OnPresentationDisposed;
        if (presentation is ScriptRunStatusForm statusForm)
          statusForm.SnapshotRefreshed -= refresh;
      }
    }

    internal void BeginExplorerRunOutput(ActiveRun run) {
      IScriptRunOutputSink? sink;
      lock (gate) {
        sink = explorerOutputSink;
        currentExplorerOutputSink = sink;
        currentExplorerOutputRunId = sink is null ? null : run.RunId;
        currentExplorerOutputPublicationRun = sink is null ? null : run;
        run.ExplorerOutputSink = sink;
        run.ExplorerTerminalPublicationPending = sink is not null;
        run.ExplorerReleasePending = false;
        run.ExplorerTerminalStandardOutput = null;
        run.ExplorerTerminalStandardError = null;
      }
      if (sink is not null)
        PublishToOutputSink(() => sink.BeginRun(run.Details.Snapshot()));
    }

    /// <summary>
    /// Uses the terminal output only when CompleteRun captured both streams; otherwise returns a
    /// plain snapshot.
    /// </summary>
    private SavedProgramRunSnapshot ExplorerOutputSnapshot(ActiveRun run) {
      string? standardOutput;
      string? standardError;
      lock (gate) {
        standardOutput = run.ExplorerTerminalStandardOutput;
        standardError = run.ExplorerTerminalStandardError;
      }
      return standardOutput is not null && standardError is not null
        ? run.Details.SnapshotWithOutput(standardOutput, standardError)
        : run.Details.Snapshot();
    }

    /// <summary>
    /// Ends terminal publication for a run after its outcome event. It clears the captured output,
    /// detaches the run from the sink, and sends any release that ReleasePayloadUnderLock deferred
    /// while publication was pending.
    /// </summary>
    private void CompleteExplorerOutputPublication(ActiveRun run) {
      IScriptRunOutputSink? sink = null;
      bool releaseRun = false;
      lock (gate) {
        run.ExplorerTerminalPublicationPending = false;
        run.ExplorerTerminalStandardOutput = null;
        run.ExplorerTerminalStandardError = null;
        if (ReferenceEquals(currentExplorerOutputPublicationRun, run))
          currentExplorerOutputPublicationRun = null;
        if (run.ExplorerReleasePending) {
          run.ExplorerReleasePending = false;
          sink = run.ExplorerOutputSink;
          releaseRun = sink is not null;
        }
        run.ExplorerOutputSink = null;
      }
      if (releaseRun && sink is not null)
        PublishToOutputSink(() => sink.ReleaseRun(run.RunId));
    }

    private void PublishExplorerRunUpdate(ActiveRun run, SavedProgramRunSnapshot snapshot) {
      IScriptRunOutputSink? sink;
      lock (gate) {
        // Updates for any run other than the current explorer output run are dropped.
        if (!string.Equals(currentExplorerOutputRunId, run.RunId, StringComparison.Ordinal)) return;
        sink = currentExplorerOutputSink;
      }
      if (sink is not null)
        PublishToOutputSink(() => sink.UpdateRun(snapshot));
    }

    private void PublishExplorerRunRelease(string runId) {
      IScriptRunOutputSink? sink;
      lock (gate) {
        if (!string.Equals(currentExplorerOutputRunId, runId, StringComparison.Ordinal)) return;
        sink = currentExplorerOutputSink;
      }
      if (sink is not null)
        PublishToOutputSink(() => sink.ReleaseRun(runId));
    }

    /// <summary>
    /// Sink failures are traced and swallowed so they cannot interrupt run completion or cleanup.
    /// </summary>
    private static void PublishToOutputSink(Action publish) {
      try { publish(); }
      catch (Exception) { System.Diagnostics.Trace.WriteLine("The script output pane rejected a run update."); }
    }

    /// <summary>
    /// Stops the matching run in the active chain; ids not in the chain are ignored.
    /// </summary>
    internal void RequestStop(string runId) {
      ActiveRun? run;
      lock (gate) run = FindRun(candidate => candidate.RunId == runId);
      run?.RequestStop();
    }

    /// <summary>
    /// Returns true when no run is active or the active run settles within the grace period. On
    /// success, acceptingRuns stays false until ProjectClosed or ResumeAfterCanceledHostTransition.
    /// </summary>
    internal async Task<bool> PrepareHostTransitionAsync(string transition) {
      ActiveRun? run;
      lock (gate) {
        acceptingRuns = false;
        run = active;
      }
      if (run is null) return true;
      // The timer starts before RequestStop, so time spent in stop callbacks counts toward the
      // five seconds.
      var timeout = Task.Delay(TransitionGraceMilliseconds);
      run.RequestStop();
      var settlement = run.Settled.Task;
      var completed = await Task.WhenAny(settlement, timeout).ConfigureAwait(true);
      if (ReferenceEquals(completed, settlement)) return true;
      // On timeout, runs are accepted again and the still-stopping run shows why the transition
      // was canceled.
      lock (gate) acceptingRuns = true;
      run.SetState(ScriptRunState.Stopping,
        "The " + transition + " was canceled because the script has not settled within five seconds. The project remains open; retry after the run settles.");
      return false;
    }

    internal void ResumeAfterCanceledHostTransition() {
      lock (gate) acceptingRuns = true;
    }

    /// <summary>
    /// Resets retained state for a closed project; runs still in flight keep their old epoch, so
    /// CompleteRun releases their payload instead of retaining it.
    /// </summary>
    internal void ProjectClosed() {
      IScriptRunOutputSink? sink;
      string? releasedRunId;
      string? runId;
      lock (gate) {
        retentionEpoch++;
        releasedRunId = ReleaseRetainedPayloads();
        latest.Clear();
        acceptingRuns = true;
        sink = currentExplorerOutputSink;
        runId = currentExplorerOutputRunId;
        // Drops pending terminal publication for the run being published, since its sink is
        // cleared below.
        if (currentExplorerOutputPublicationRun is { } publicationRun) {
          publicationRun.ExplorerTerminalPublicationPending = false;
          publicationRun.ExplorerReleasePending = false;
          publicationRun.ExplorerTerminalStandardOutput = null;
          publicationRun.ExplorerTerminalStandardError = null;
          publicationRun.ExplorerOutputSink = null;
          currentExplorerOutputPublicationRun = null;
        }
        currentExplorerOutputSink = null;
        currentExplorerOutputRunId = null;
      }
      // Sink calls happen after the lock: first the release of freed payloads, then a clear of the
      // explorer run.
      if (sink is not null && releasedRunId is not null)
        PublishToOutputSink(() => sink.ReleaseRun(releasedRunId));
      if (sink is not null && runId is not null)
        PublishToOutputSink(() => sink.ClearRun(runId));
    }
    internal void CloseStatusFormsForHostTransition() {
      ScriptRunStatusForm[] transitionForms;
      // Copied under the lock because each close raises FormClosed, whose handler takes the gate
      // and removes the form from the set.
      lock (gate) transitionForms = forms.ToArray();
      foreach (var form in transitionForms) {
        if (form.IsDisposed) continue;
        form.CloseForHostTransition();
      }
    }


    /// <summary>
    /// True for a live run in the chain or for a retained outcome of the script.
    /// </summary>
    internal bool CanInspect(ScriptProjectContext context, string scriptId) {
      lock (gate) return FindRun(candidate => candidate.Context.Matches(context) && candidate.ScriptId == scriptId) is not null
                      || latest.ContainsKey(Key(context, scriptId));
    }

    internal void ShowLatest(ScriptProjectContext context, string scriptId, IWin32Window owner) {
      ActiveRun? observed;
      SavedProgramRunDetails? details;
      ScriptRunStatusForm? form = null;
      lock (gate) {
        // FindRun returns the deepest matching run, so a nested run of the same script is
        // preferred.
        observed = FindRun(candidate => candidate.Context.Matches(context) && candidate.ScriptId == scriptId);
        // Live details take precedence over retained ones.
        details = observed?.Details ?? (latest.TryGetValue(Key(context, scriptId), out var retained) ? retained : null);
        if (details is not null) {
          // A stop action is offered only for a live run.
          form = ScriptRunStatusForm.Create(details.Snapshot().ProgramName, observed is null ? null : () => RequestStop(observed.RunId));
          form.BindDetails(details);
          // Reading Handle creates the window handle now, while the subscriptions are being set
          // up.
          _ = form.Handle;
          forms.Add(form);
          if (observed is not null) {
            // A live run pushes later state and outcome changes straight to the form; they are
            // unsubscribed when it closes.
            observed.StateChanged += form.SetState;
            observed.OutcomeChanged += form.SetOutcome;
          }
        }
      }
      if (form is null || details is null) {
        MessageBox.Show(owner, "This script has no retained run details.", "Script run", MessageBoxButtons.OK, MessageBoxIcon.Information);
        return;
      }
      var currentForm = form;
      form.FormClosed += (_, _) => {
        lock (gate) {
          forms.Remove(currentForm);
          if (observed is not null) {
            observed.StateChanged -= currentForm.SetState;
            observed.OutcomeChanged -= currentForm.SetOutcome;
          }
        }
      };
      var outcome = details.GetOutcome();
      // A settled or retained run shows its outcome. A live run shows its current active state, or
      // Running or Stopping when the recorded state is not an active one.
      if (observed is null || observed.Settled.Task.IsCompleted) form.SetOutcome(outcome);
      else form.SetState(outcome.State is ScriptRunState.Queued or ScriptRunState.Running or ScriptRunState.Stopping
        ? outcome.State
        : (observed.CancellationRequested ? ScriptRunState.Stopping : ScriptRunState.Running),
        "Inspecting the shared run. Stop waits for complete executor and API settlement.");
      form.ShowNearEditor(owner);
    }

    /// <summary>
    /// Builds the outcome from the geoprocessing result and the runner payload; an inline
    /// completion without a result counts as canceled only when a stop was requested.
    /// </summary>
    private static ScriptRunOutcome MakeOutcome(ActiveRun run, ScriptRunnerExecution execution, IReadOnlyDictionary<string, object?> inputs) {
      var result = execution.GpResult;
      var payload = execution.Payload;
      var state = ClassifyOutcome(result is not null || execution.InlineCompleted,
                                  result?.IsCanceled ?? (execution.InlineCompleted && run.CancellationRequested),
                                  result?.IsFailed ?? false, payload?.Outcome);
      string? error = SelectExecutionError(payload?.Error,
                                           result?.ErrorMessages?.Select(message => message.Text),
                                           execution.Error,
                                           payload is null
                                             ? "The Pro runner did not report a terminal result."
                                             : "");
      return new ScriptRunOutcome(run.RunId, run.ScriptId, run.ScriptName, run.Context, inputs, state, run.CancellationRequested,
                                  run.StartedUtc, DateTime.UtcNow, payload?.Result, payload?.StandardOutput ?? "",
                                  payload?.StandardError ?? "", payload?.LogsTruncated ?? false, error);
    }

    /// <summary>
    /// No result gives NotStarted whatever else is set, and cancellation wins over failure. For
    /// example, a result that is neither canceled nor failed with runnerOutcome "completed" gives
    /// Succeeded, and the same with runnerOutcome null gives Failed.
    /// </summary>
    internal static ScriptRunState ClassifyOutcome(bool hasGpResult,
                                                   bool executorCanceled,
                                                   bool executorFailed,
                                                   string? runnerOutcome)
      => !hasGpResult ? ScriptRunState.NotStarted
         : executorCanceled ? ScriptRunState.Canceled
         : executorFailed || runnerOutcome != "completed" ? ScriptRunState.Failed
         : ScriptRunState.Succeeded;

    /// <summary>
    /// Picks the first non-blank source, in order: runner error, geoprocessing messages, relay
    /// exception message, then fallback; each is cut to MaximumErrorBytes of UTF-8.
    /// </summary>
    internal static string SelectExecutionError(string? runnerError,
                                                IEnumerable<string?>? geoprocessingErrors,
                                                Exception? relayError,
                                                string fallback) {
      if (!string.IsNullOrWhiteSpace(runnerError)) return BoundUtf8(runnerError);
      if (geoprocessingErrors is not null) {
        var builder = new StringBuilder();
        int bytesUsed = 0;
        foreach (var error in geoprocessingErrors) {
          if (string.IsNullOrWhiteSpace(error)) continue;
          // Messages are joined with CRLF, and the separator's two bytes count toward the limit;
          // for example, "a", "  ", "b" yields "a\r\nb", using 4 bytes.
          if (builder.Length > 0) {
            if (bytesUsed + 2 > MaximumErrorBytes) break;
            builder.Append("\r\n");
            bytesUsed += 2;
          }
          // Stops at the first message that does not fit, keeping the part of it that did.
          if (!AppendBoundedUtf8(builder, error, ref bytesUsed) || bytesUsed >= MaximumErrorBytes) break;
        }
        if (builder.Length > 0) return builder.ToString();
      }
      return !string.IsNullOrWhiteSpace(relayError?.Message)
        ? BoundUtf8(relayError!.Message)
        : BoundUtf8(fallback);
    }

    /// <summary>
    /// Truncates to MaximumErrorBytes of UTF-8 without splitting a surrogate pair.
    /// </summary>
    private static string BoundUtf8(string value) {
      var builder = new StringBuilder();
      int bytesUsed = 0;
      AppendBoundedUtf8(builder, value, ref bytesUsed);
      return builder.ToString();
    }

    /// <summary>
    /// Appends whole characters while their UTF-8 size fits; returns false at the first that would
    /// overflow, keeping the text appended so far.
    /// </summary>
    private static bool AppendBoundedUtf8(StringBuilder builder, string value, ref int bytesUsed) {
      for (int i = 0; i < value.Length; i++) {
        // One rune: a surrogate pair, or one UTF-16 unit (a lone surrogate counts as U+FFFD).
        int units = char.IsHighSurrogate(value[i]) && i + 1 < value.Length && char.IsLowSurrogate(value[i + 1]) ? 2 : 1;
        string rune = char.IsSurrogate(value[i]) && units == 1 ? "\uFFFD" : value.Substring(i, units);
        // UTF-8 size per rune: a pair is 4 bytes, below U+0080 is 1, below U+0800 is 2, otherwise
        // 3. For example, "é" adds 2, "€" adds 3, and a replaced lone surrogate adds 3.
        int length = units == 2 ? 4 : rune[0] < 0x80 ? 1 : rune[0] < 0x800 ? 2 : 3;
        if (bytesUsed + length > MaximumErrorBytes) return false;
        builder.Append(rune);
        bytesUsed += length;
        // Skips the low half of a pair.
        i += units - 1;
      }
      return true;
    }

    /// <summary>
    /// For example, revision 7, project key "P" and script "s1" give "7|P|s1"; a new context
    /// revision yields a new key, so older outcomes are not found under it.
    /// </summary>
    private static string Key(ScriptProjectContext context, string scriptId)
      => context.ContextRevision.ToString(CultureInfo.InvariantCulture) + "|" + context.ProjectKey + "|" + scriptId;

    internal ActiveRun? TryReserveNative(string runId, ScriptProjectContext context, string scriptId, string name) {
      // Only an explicit false refuses; an unset check proceeds.
      if (PrepareNativeHost?.Invoke() == false) return null;
      return TryReserve(runId, context, scriptId, name);
    }

    internal ActiveRun? TryReserve(string runId, ScriptProjectContext context, string scriptId, string name) {
      // Takes the library mutation lock before the gate, the same order as TryReserveChild.
      lock (ScriptLibrary.MutationGate(context))
        lock (gate) {
          // Refused while a transition is pending, while any root is active, or when the lease is
          // held.
          if (!acceptingRuns || active is not null
              || !ScriptExecutionLease.TryAcquire(runId, context, scriptId)) return null;
          // Captures the current retention epoch for the check in CompleteRun.
          return active = new ActiveRun(runId, context, scriptId, name, retentionEpoch);
        }
    }

    /// <summary>
    /// Runs one root or nested execution. Exceptions from preparation and execution become a
    /// not-started or failed outcome, which is passed to CompleteRun after any child has settled.
    /// </summary>
    internal async Task ExecuteSavedAsync(ActiveRun run,
                                          ScriptExecutionSource source,
                                          IReadOnlyDictionary<string, object?> inputs,
                                          Func<string, CancellationToken, Task<ScriptRuntimePromptAnswer>> requestInput,
                                          bool includeNativeStartupDiagnostics = true,
                                          bool inputsResolved = false) {
      ScriptRunOutcome outcome;
      try {
        run.StopToken.ThrowIfCancellationRequested();
        // Keeps a StartedUtc set at prompt time; otherwise starts now.
        if (run.StartedUtc == default) run.StartedUtc = DateTime.UtcNow;
        // Inputs are re-validated against the source being executed, and resolved here only when
        // the caller has not already done so.
        inputs = ScriptProjectInputResolver.Resolve(ScriptInputContract.Parse(source.Document.Source)).Validate(
          inputs,
          inputsResolved ? null : new ScriptInputResolutionContext(new DateTimeOffset(run.StartedUtc), run.Context.ProjectFilePath),
          true);
        run.Details.SetInputs(inputs);
        // Inputs travel to the runner as JSON, capped at 64 KiB (65,536 bytes) of UTF-8.
        var inputsJson = JsonSerializer.Serialize(inputs);
        if (StrictUtf8.GetByteCount(inputsJson) > (64 << 10))
          throw new ScriptInputContractException("Collected input values exceed 64 KiB.");
        // The runner toolbox is expected in a Python folder beside this assembly.
        var toolbox = Path.Combine(Path.GetDirectoryName(typeof(ScriptRunCoordinator).Assembly.Location)!, "Python", "ScriptRunner.pyt");
        if (!File.Exists(toolbox)) {
          run.FailureReasonCode = "runnerMissing";
          throw new FileNotFoundException("The packaged ArcGIS Pro script runner is missing.", toolbox);
        }
        run.SetState(ScriptRunState.Running, "Running in the ArcGIS Pro geoprocessing thread.");
        // A root run drives the Pro executor directly and records its task; a child runs through
        // the nested session, with this coordinator passed in.
        var execution = run.Parent is null
          ? await ScriptRunnerSession.RunAsync(toolbox, source, inputsJson, run.RunId, run.StopToken,
                                               gpTask => run.SetExecutorTask(gpTask),
                                               requestInput,
                                               run.RequestStop,
                                               log => run.Details.AppendLog(log)).ConfigureAwait(false)
          : await ScriptRunnerSession.RunNestedAsync(this, run, source, inputsJson, requestInput).ConfigureAwait(false);
        outcome = MakeOutcome(run, execution, inputs);
        // With native diagnostics off, an error before any executor task or dispatch claim is
        // reported as the saved main being unavailable.
        if (!includeNativeStartupDiagnostics && !run.CancellationRequested
            && !run.HasExecutorTask && !run.DispatchClaimed && execution.Error is not null) {
          run.FailureReasonCode = "savedMainUnavailable";
          run.FailureMessage = "The saved main changed or became unavailable before executor dispatch. " +
                               "Read the program and prepare approval again.";
        }
        // Any failure reason recorded during the run forces a Failed state, preferring the
        // recorded message.
        if (run.FailureReasonCode is not null)
          outcome = outcome with { State = ScriptRunState.Failed, Error = run.FailureMessage ?? outcome.Error };
      } catch (OperationCanceledException) when (run.CancellationRequested) {
        // A cancellation after a stop request is Canceled, unless a failure reason was recorded,
        // which makes it Failed.
        outcome = NotStarted(run, run.FailureReasonCode is null
          ? ScriptRunState.Canceled : ScriptRunState.Failed,
          run.FailureMessage ?? "Run canceled before execution.");
      } catch (ScriptInputContractException error) {
        run.FailureReasonCode = "invalidInputs";
        run.FailureMessage = error.Message;
        outcome = NotStarted(run, ScriptRunState.Failed, error.Message);
      } catch (Exception error) {
        // With native diagnostics off, the exception text is replaced by the recorded message or a
        // generic hint.
        var startupDiagnostic = includeNativeStartupDiagnostics
          ? SelectExecutionError(null, null, error, "Could not start saved program.")
          : run.FailureMessage ?? "The saved program could not start safely. Check the saved main, project context," +
            " and installed runner, then prepare approval again.";
        outcome = NotStarted(run, ScriptRunState.Failed,
          startupDiagnostic);
      }
      // A parent completes only after its child has been stopped and has settled, so the child's
      // lease and link are released first.
      ActiveRun? child;
      lock (gate) child = run.Child;
      if (child is not null) {
        child.RequestStop();
        await child.Settled.Task.ConfigureAwait(false);
      }
      CompleteRun(run, outcome);
    }


    /// <summary>
    /// Completes a run that never reached execution; runs already settled are left as they are.
    /// </summary>
    internal void AbortPrepared(ActiveRun run, Exception? error = null) {
      if (run.Settled.Task.IsCompleted) return;
      bool canceled = run.CancellationRequested || error is OperationCanceledException;
      CompleteRun(run, NotStarted(run, canceled ? ScriptRunState.Canceled : ScriptRunState.Failed,
                                  canceled ? "Run canceled before execution." : error?.Message ?? run.FailureMessage ?? "Run was not started."));
    }

    /// <summary>
    /// Keeps the inputs already recorded on the details, with no output and no result.
    /// </summary>
    private static ScriptRunOutcome NotStarted(ActiveRun run, ScriptRunState state, string error)
      => new(run.RunId, run.ScriptId, run.ScriptName, run.Context, run.Details.GetOutcome().Inputs, state, run.CancellationRequested,
             run.StartedUtc, DateTime.UtcNow, null, "", "", false, BoundUtf8(error));

    /// <summary>
    /// Releases a run in one place. Under the gate it records the outcome and retention, disposes
    /// the run, frees its lease, unlinks it and signals Settled. Outcome events and sink calls
    /// follow after the lock is released.
    /// </summary>
    private void CompleteRun(ActiveRun run, ScriptRunOutcome outcome) {
      string? releasedRunId = null;
      lock (gate) {
        if (run.Settled.Task.IsCompleted) return; // Settlement is single-use.
        try {
          run.Details.Complete(outcome, run.FailureReasonCode);
          // Captures terminal output for the explorer before events fire, for use by
          // ExplorerOutputSnapshot.
          if (ReferenceEquals(currentExplorerOutputPublicationRun, run)) {
            var retainedOutcome = run.Details.GetOutcome();
            run.ExplorerTerminalStandardOutput = retainedOutcome.StandardOutput;
            run.ExplorerTerminalStandardError = retainedOutcome.StandardError;
          }
          // Runs from a closed project, which carry an older epoch, are released instead of
          // retained.
          if (run.RetentionEpoch == retentionEpoch) {
            latest[Key(run.Context, run.ScriptId)] = run.Details;
            releasedRunId = RetainPayload(run.Details);
          } else releasedRunId = ReleasePayloadUnderLock(run.Details);
        }
        finally {
          try { run.Dispose(); }
          finally {
            if (run.Parent is null) ScriptExecutionLease.Release(run.RunId);
            else {
              ScriptExecutionLease.ReleaseChild(run.RunId);
              if (ReferenceEquals(run.Parent.Child, run)) run.Parent.Child = null;
            }
            if (ReferenceEquals(active, run)) active = null;
            run.MarkSettled();
          }
        }
      }
      // The outcome event fires before CompleteExplorerOutputPublication clears the captured
      // terminal output that the event reads.
      try { run.OutcomeChanged?.Invoke(run.Details.GetOutcome()); }
      finally {
        CompleteExplorerOutputPublication(run);
        if (releasedRunId is not null) PublishExplorerRunRelease(releasedRunId);
      }
    }
    private void Settle(ActiveRun run) { if (!run.Settled.Task.IsCompleted) AbortPrepared(run); }

    /// <summary>
    /// Adds details once to the end of the retention list, then frees the oldest entries until the
    /// total fits. For example, with a 64 MiB limit and 60 MiB retained, adding 10 MiB frees the
    /// oldest until at most 64 MiB remain; a single payload above the limit frees itself. Returns
    /// the first freed id that needs a sink release.
    /// </summary>
    private string? RetainPayload(SavedProgramRunDetails details) {
      if (details.RetentionNode is not null) return null;
      details.RetentionNode = retainedPayloads.AddLast(details);
      retainedPayloadBytes += details.RetainedBytes;
      string? releasedRunId = null;
      while (retainedPayloadBytes > retainedPayloadLimitBytes && retainedPayloads.First is { } oldest) {
        var releasedId = ReleasePayloadUnderLock(oldest.Value);
        releasedRunId ??= releasedId;
      }
      return releasedRunId;
    }
    internal void ReleasePayload(SavedProgramRunDetails details) {
      string? releasedRunId;
      lock (gate) releasedRunId = ReleasePayloadUnderLock(details);
      if (releasedRunId is not null) PublishExplorerRunRelease(releasedRunId);
    }

    /// <summary>
    /// Unlinks and frees a payload, subtracting the freed bytes only if it was in the retention
    /// list. Returns an id only when bytes were freed for the current explorer run; while that
    /// run's terminal publication is pending, the release is deferred through
    /// ExplorerReleasePending.
    /// </summary>
    private string? ReleasePayloadUnderLock(SavedProgramRunDetails details) {
      var node = details.RetentionNode;
      if (node is not null) {
        retainedPayloads.Remove(node);
        details.RetentionNode = null;
      }
      var releasedBytes = details.ReleasePayload();
      if (node is not null) retainedPayloadBytes -= releasedBytes;
      if (releasedBytes <= 0 || !string.Equals(details.RunId, currentExplorerOutputRunId, StringComparison.Ordinal))
        return null;
      var publicationRun = currentExplorerOutputPublicationRun;
      if (publicationRun?.RunId == details.RunId && publicationRun.ExplorerTerminalPublicationPending) {
        publicationRun.ExplorerReleasePending = true;
        return null;
      }
      return details.RunId;
    }

    /// <summary>
    /// Frees every retained payload, oldest first, and returns the first id that needs a sink
    /// release.
    /// </summary>
    private string? ReleaseRetainedPayloads() {
      string? releasedRunId = null;
      while (retainedPayloads.First is { } oldest) {
        var releasedId = ReleasePayloadUnderLock(oldest.Value);
        releasedRunId ??= releasedId;
      }
      return releasedRunId;
    }
    /// <summary>
    /// Walks from the root through Child links and returns the last match, which is the deepest.
    /// </summary>
    private ActiveRun? FindRun(Func<ActiveRun, bool> predicate) {
      ActiveRun? result = null;
      for (var candidate = active; candidate is not null; candidate = candidate.Child)
        if (predicate(candidate)) result = candidate;
      return result;
    }

    /// <summary>
    /// A revocable handle on one run in the active chain, passed as authority to reserve a child
    /// and to claim its dispatch; after Dispose those calls are refused.
    /// </summary>
    internal sealed class ExecutionScope : IDisposable
    {
      internal readonly ScriptRunCoordinator Owner;
      internal readonly ActiveRun Run;
      private int closed;
      internal bool IsOpen => Volatile.Read(ref closed) == 0;
      internal ExecutionScope(ScriptRunCoordinator owner, ActiveRun run) {
        Owner = owner;
        Run = run;
      }
      public void Dispose() => Interlocked.Exchange(ref closed, 1);
      internal object? TakeDispatch(TimeSpan acknowledgementWait)
        => Owner.TakeDispatch(this, acknowledgementWait);
      /// <summary>
      /// A dispatch failure stops the whole chain from its root.
      /// </summary>
      internal void FailDispatch() => Run.Root.RequestStop();
    }

    /// <summary>
    /// Returns a scope only for a run in the chain that has neither settled nor been asked to stop.
    /// </summary>
    internal ExecutionScope? CreateExecutionScope(string runId) {
      lock (gate) {
        for (var candidate = active; candidate is not null; candidate = candidate.Child)
          if (candidate.RunId == runId && !candidate.Settled.Task.IsCompleted && !candidate.CancellationRequested)
            return new(this, candidate);
        return null;
      }
    }

    /// <summary>
    /// Reserves the single child slot of the scope's run. It is refused unless the scope belongs to
    /// this coordinator and is open, its run is in the active chain, unsettled, not stopping and
    /// childless, the project context matches, and the child lease is granted.
    /// </summary>
    internal ActiveRun? TryReserveChild(object authority, string runId, ScriptProjectContext context, string scriptId, string name) {
      lock (ScriptLibrary.MutationGate(context)) {
        lock (gate) {
          if (authority is not ExecutionScope scope || scope.Owner != this || !scope.IsOpen || !acceptingRuns
              || active is null || scope.Run.Root != active || scope.Run.Settled.Task.IsCompleted
              || scope.Run.CancellationRequested || scope.Run.Child is not null || !scope.Run.Context.Matches(context)
              || !ScriptExecutionLease.TryAcquireChild(active.RunId, scope.Run.RunId, runId, context, scriptId)) return null;
          var child = new ActiveRun(runId, context, scriptId, name, retentionEpoch) { Parent = scope.Run };
          scope.Run.Child = child;
          // Stopping the parent stops the child through this registration.
          child.ParentStopRegistration = scope.Run.StopToken.Register(child.RequestStop);
          return child;
        }
      }
    }

    /// <summary>
    /// Stores the ticket for the scope holder to claim; throws when the child was unlinked or
    /// stopped.
    /// </summary>
    internal void QueueDispatch(ActiveRun run, object ticket) {
      lock (gate) {
        if (run.Parent is null || !ReferenceEquals(run.Parent.Child, run) || run.CancellationRequested)
          throw new OperationCanceledException("The child execution slot is no longer available.");
        run.Dispatch = ticket;
      }
    }

    /// <summary>
    /// Hands out a child's ticket at most once. Claiming sets DispatchClaimed and clears the
    /// ticket, then starts the acknowledgement watch without awaiting it.
    /// </summary>
    private object? TakeDispatch(ExecutionScope scope, TimeSpan acknowledgementWait) {
      lock (gate) {
        if (scope.Owner != this || !scope.IsOpen || scope.Run.CancellationRequested || active is null || scope.Run.Root != active) return null;
        var child = scope.Run.Child;
        if (child is not { Dispatch: { } ticket, DispatchClaimed: false } || child.CancellationRequested) return null;
        child.DispatchClaimed = true;
        child.Dispatch = null;
        _ = AwaitDispatchAcknowledgement(child, acknowledgementWait);
        return ticket;
      }
    }

    private static async Task AwaitDispatchAcknowledgement(ActiveRun child, TimeSpan wait) {
      // Linked to the child's stop token, so a stop ends the wait early.
      using var timeout = CancellationTokenSource.CreateLinkedTokenSource(child.StopToken);
      var deadline = Task.Delay(wait, timeout.Token);
      await Task.WhenAny(child.DispatchAcknowledged.Task, deadline).ConfigureAwait(false);
      // Cancels the timer when the acknowledgement came first.
      timeout.Cancel();
      // If no acknowledgement arrived within the wait and the child is neither stopping nor
      // settled, the child is marked failed and the whole chain is stopped.
      if (!child.DispatchAcknowledged.Task.IsCompleted && !child.CancellationRequested
          && !child.Settled.Task.IsCompleted) {
        child.FailureReasonCode = "nestedDispatchUnacknowledged";
        child.FailureMessage = "The claimed child dispatch did not acknowledge its control channel within the observation window. Stop the root; never replay the ticket.";
        child.Root.RequestStop();
      }
    }

    /// <summary>
    /// Withdraws a ticket not yet claimed; returns false once the scope holder has claimed it.
    /// </summary>
    internal bool CancelUndispatched(ActiveRun run) { lock (gate) { if (run.DispatchClaimed) return false; run.Dispatch = null; return true; } }
  }
}
