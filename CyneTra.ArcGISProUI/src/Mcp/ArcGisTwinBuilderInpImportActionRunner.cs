/*
 * Runs a Twin Builder INP import as a preview-then-run action. Preview checks readiness, captures
 * the INP source, resolves the target map and spatial reference, and returns a preview that owns
 * the prepared import. Run takes that prepared import out of the preview, registers a job under
 * the action ID, checks the execution-start authorization and launches a BackgroundWorker. An
 * ImportJobState records that job's status, progress and terminal payload. GetStatus and Cancel
 * look jobs up in the shared dictionary, and finished jobs are pruned once it reaches its cap.
 * ArcGIS and application services are reached through the WPF dispatcher or QueuedTask, with the
 * caller blocking for each result.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.Domain.Model;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.ModelModule;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Keeps its job table per instance, so GetStatus and Cancel only find jobs that were launched
/// through this same runner instance.
/// </summary>
internal sealed class ArcGisTwinBuilderInpImportActionRunner : ITwinBuilderInpImportActionRunner
{
    /// <summary>
    /// Soft cap on the job table: pruning starts once this many jobs are held, but only finished
    /// jobs are removed, so running jobs can push the count past it.
    /// </summary>
    private const int MaximumRetainedJobs = 256;
    /// <summary>
    /// Keyed by the action job ID with ordinal comparison, so IDs differing only in case are
    /// separate jobs.
    /// </summary>
    private readonly ConcurrentDictionary<string, ImportJobState> _jobs = new(StringComparer.Ordinal);

    /// <summary>
    /// Wraps the interaction adapter check and adds a requirement for the model service. Any
    /// exception, including a missing dispatcher, is turned into an Unavailable result carrying its
    /// message instead of propagating.
    /// </summary>
    public static CapabilityAvailability GetAvailability()
    {
        try
        {
            return RunOnUiThread(CancellationToken.None, () =>
            {
                var availability = ArcGisTwinBuilderInteractionAdapter.GetAvailability();
                if (!availability.IsAvailable) return availability;
                if (ModelService.GetInstance() == null)
                {
                    return CapabilityAvailability.Unavailable(
                        "Twin Builder requires the active model service.");
                }
                return CapabilityAvailability.Available();
            });
        }
        catch (Exception exception)
        {
            return CapabilityAvailability.Unavailable(
                "Twin Builder INP import readiness could not be evaluated. " +
                exception.Message);
        }
    }

    /// <summary>
    /// Builds a preview without changing project data. The prepared import it creates is handed to
    /// the returned preview, which Run later takes it from. A null request throws before the try,
    /// and the catch blocks map failures to result kinds: bad arguments and unreadable sources
    /// become InvalidRequest, and state problems become NotReady.
    /// </summary>
    public ActionResult Preview(TwinBuilderInpImportActionRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        try
        {
            // Checked before the availability probe so an already cancelled request reaches the
            // rethrow clause below rather than producing a NotReady result.
            request.CancellationToken.ThrowIfCancellationRequested();
            var availability = GetAvailability();
            if (!availability.IsAvailable)
            {
                return ActionResult.NotReady(
                    "model.twinBuilder.inp.import",
                    availability.UnavailableReason ??
                    "Twin Builder INP import is unavailable.");
            }

            var command = new TwinBuilderInpImportCommand();
            // Runs before the source is captured, so a caller who still has to choose overwrite or
            // append gets the input-required result without any file being read.
            var existingTwinPolicyRequired = RunOnUiThread(
                request.CancellationToken,
                () => ExistingTwinPolicyIsRequired(request.ExistingTwinPolicy));
            if (existingTwinPolicyRequired)
            {
                return ExistingTwinPolicyRequired(
                    "An existing digital twin GeoDatabase was found. Choose overwrite or append.");
            }
            // The capture is blocked on synchronously and disposed when the outer try block ends,
            // after Prepare has used it.
            using var sourceCapture = command
                .CaptureSourceAsync(request.InpPath, request.CancellationToken)
                .GetAwaiter()
                .GetResult();
            TwinBuilderInpPreparedImport? prepared = null;
            try
            {
                // Any spatial reference error surfaces here, before Prepare runs. A wkid-mode
                // request without a WKID therefore fails as an ArgumentException at this point and
                // never reaches the source-string mapping.
                var mapContext = ResolveActiveMapPreparationContext(
                    request,
                    request.CancellationToken);
                // Asset registration and the project profile are read on the UI thread together
                // with Prepare. A missing asset registration throws InvalidOperationException,
                // which the catch below reports as NotReady.
                prepared = RunOnUiThread(request.CancellationToken, () =>
                {
                    var asset = AssetService.GetInstance()?.AssetRegInfo;
                    if (asset == null)
                    {
                        throw new InvalidOperationException(
                            "Twin Builder requires active asset registration data.");
                    }

                    var profile = TwinBuilderProjectProfile.Resolve(
                        asset.AssetCategory);

                    return command.Prepare(
                        new TwinBuilderInpImportPreparationRequest
                        {
                            SourcePath = request.InpPath,
                            SourceDisplayPath = request.InpPath,
                            OwnerId = "action:" + Guid.NewGuid().ToString("N"),
                            ProjectProfile = profile,
                            SpatialReferenceMode = request.SpatialReferenceMode,
                            SpatialReferenceSource = ResolveSpatialReferenceSource(
                                request),
                            SpatialReference = mapContext.SpatialReference,
                            ExistingTwinPolicy = request.ExistingTwinPolicy,
                            TargetMap = mapContext.Map,
                            TargetMapName = mapContext.Name,
                            TargetMapIdentity = mapContext.Identity,
                            AllowCreateTargetMap = mapContext.Map == null
                        },
                        sourceCapture);
                });

                var preview = CreatePreview(prepared);
                // Clearing the local after the preview takes ownership stops the finally block
                // from disposing an import that the preview now holds. On any earlier failure the
                // prepared import is still disposed there.
                prepared = null;
                return ActionResult.Success(
                    "model.twinBuilder.inp.import",
                    nameof(ArcGisTwinBuilderInpImportActionRunner),
                    preview,
                    "Twin Builder INP import target resolved.");
            }
            finally
            {
                prepared?.Dispose();
            }
        }
        catch (TwinBuilderInpInputRequiredException exception)
        {
            return ExistingTwinPolicyRequired(exception.Message);
        }
        catch (ArgumentException exception)
        {
            return ActionResult.InvalidRequest(
                "model.twinBuilder.inp.import",
                exception.Message);
        }
        catch (IOException exception)
        {
            return ActionResult.InvalidRequest(
                "model.twinBuilder.inp.import",
                "The INP source could not be captured. " + exception.Message);
        }
        catch (UnauthorizedAccessException exception)
        {
            return ActionResult.InvalidRequest(
                "model.twinBuilder.inp.import",
                "The INP source could not be captured. " + exception.Message);
        }
        catch (InvalidOperationException exception)
        {
            return ActionResult.NotReady(
                "model.twinBuilder.inp.import",
                exception.Message);
        }
        catch (OperationCanceledException) when (request.CancellationToken.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception exception)
        {
            return ActionResult.NotReady(
                "model.twinBuilder.inp.import",
                "Twin Builder INP import preview failed. " +
                exception.GetBaseException().Message);
        }
    }

    /// <summary>
    /// Returns true only when a project folder is known, a Model.gdb directory exists inside it,
    /// and the policy is exactly "unset". For example, with Model.gdb present, "unset" gives true
    /// while "overwrite" or "append" gives false. With no project folder it is always false.
    /// </summary>
    private static bool ExistingTwinPolicyIsRequired(string existingTwinPolicy)
    {
        var project = ProjectService.GetInstance()?.GetProjectFolder(true);
        if (string.IsNullOrWhiteSpace(project)) return false;

        var modelGdb = Path.Combine(
            Path.GetFullPath(project),
            "Model.gdb");
        return Directory.Exists(modelGdb) &&
            string.Equals(existingTwinPolicy, "unset", StringComparison.Ordinal);
    }

    /// <summary>
    /// The payload tells the calling agent which input is missing, the two accepted values, and
    /// that it should call preview again with existingTwinPolicy set.
    /// </summary>
    private static ActionResult ExistingTwinPolicyRequired(string message) =>
        ActionResult.NotReady(
            "model.twinBuilder.inp.import",
            message,
            new
            {
                reason = "inputRequired",
                inputs = new[]
                {
                    new
                    {
                        name = "existingTwinPolicy",
                        question = message,
                        choices = new[] { "overwrite", "append" }
                    }
                },
                nextAction = "Ask the user and call preview_action again with existingTwinPolicy."
            });

    /// <summary>
    /// Consumes a preview that was already approved. Each failure path after the prepared import is
    /// taken disposes it or hands it to the job state, so the import is never left without an
    /// owner.
    /// </summary>
    public ActionResult Run(
        TwinBuilderInpImportActionRequest request,
        TwinBuilderInpImportPreview preparedPreview,
        ExecutionStartAuthorization executionStart,
        ActionJobContext jobContext)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(preparedPreview);
        ArgumentNullException.ThrowIfNull(executionStart);
        ArgumentNullException.ThrowIfNull(jobContext);

        // TakePreparedExecution removes the plan from the preview, so a second Run with the same
        // preview lands here. A null or non-import value gives the same NotReady result.
        if (preparedPreview.TakePreparedExecution() is not TwinBuilderInpPreparedImport prepared)
        {
            return ActionResult.NotReady(
                "model.twinBuilder.inp.import",
                "The approved Twin Builder INP execution plan is unavailable.",
                new { reason = "preparedExecutionUnavailable" });
        }

        // Pruning happens before the new state is added, so the incoming job is never a removal
        // candidate.
        PruneTerminalJobs();
        var state = new ImportJobState(jobContext, prepared);
        // The job is registered before the authorization check. If the ID is already taken, the
        // existing job is left untouched and only the new prepared import is disposed.
        if (!_jobs.TryAdd(jobContext.ActionId, state))
        {
            prepared.Dispose();
            return ActionResult.NotReady(
                "model.twinBuilder.inp.import",
                "The Twin Builder INP action job ID was already in use.",
                new { reason = "actionJobStateCollision" });
        }

        // If authorization refuses to start, the registration is rolled back and the import
        // disposed, so no job entry remains for that action ID.
        if (!executionStart.TryStart(((IExecutionAuthorizationTarget)preparedPreview).GetAuthorizationTarget(), out var startReason))
        {
            _jobs.TryRemove(jobContext.ActionId, out _);
            prepared.Dispose();
            return ActionResult.NotReady(
                "model.twinBuilder.inp.import",
                startReason,
                new { reason = "staleExecutionContext" });
        }

        try
        {
            ConfigureWorker(state);
            // If the job token is already cancelled, Register invokes RequestCancellation
            // immediately. The worker is not busy yet, so only the flag is set, and Execute's
            // first token check then takes the cancellation path.
            state.CancellationRegistration = jobContext.CancellationToken.Register(
                state.RequestCancellation);
            // Any failure while wiring or starting the worker marks the job failed instead of
            // throwing. A registration that was never assigned is a default value, whose Dispose
            // in SetLaunchFailure does nothing.
            state.Worker.RunWorkerAsync();
        }
        catch (Exception exception)
        {
            state.SetLaunchFailure(exception);
        }

        // The snapshot taken right after launch normally shows "queued" or "running". The
        // Completion task lets the caller await the end of the mutation, which Finish or
        // SetLaunchFailure signals.
        var snapshot = state.Snapshot();
        return ActionResult.JobLaunched(
            "model.twinBuilder.inp.import",
            nameof(ArcGisTwinBuilderInpImportActionRunner),
            jobContext,
            snapshot.Status,
            snapshot.Payload,
            snapshot.Message)
            .WithMutationCompletion(state.Completion.Task);
    }

    /// <summary>
    /// Reports the current snapshot. A job that was never registered, was rolled back, or was
    /// pruned after finishing is reported as not found.
    /// </summary>
    public ActionResult GetStatus(ActionStatusRequest request)
    {
        if (!_jobs.TryGetValue(request.ActionId, out var state))
        {
            return ActionResult.NotReady(
                "model.twinBuilder.inp.import",
                "Twin Builder INP action job was not found.",
                new { reason = "actionJobNotFound" });
        }

        var snapshot = state.Snapshot();
        return ActionResult.JobStatus(
            "model.twinBuilder.inp.import",
            nameof(ArcGisTwinBuilderInpImportActionRunner),
            request.ActionId,
            snapshot.Status,
            snapshot.Payload,
            snapshot.Message);
    }

    /// <summary>
    /// Cancellation is cooperative: this sets the flag and asks the worker to cancel. The returned
    /// snapshot usually still shows a non-terminal status with cancellationRequested set to true.
    /// </summary>
    public ActionResult Cancel(ActionCancelRequest request)
    {
        if (!_jobs.TryGetValue(request.ActionId, out var state))
        {
            return ActionResult.NotReady(
                "model.twinBuilder.inp.import",
                "Twin Builder INP action job was not found.",
                new { reason = "actionJobNotFound" });
        }

        state.RequestCancellation();
        var snapshot = state.Snapshot();
        return ActionResult.JobStatus(
            "model.twinBuilder.inp.import",
            nameof(ArcGisTwinBuilderInpImportActionRunner),
            request.ActionId,
            snapshot.Status,
            snapshot.Payload,
            snapshot.Message);
    }

    /// <summary>
    /// Mode strings are compared ordinally and case-sensitively. Any mode other than "activeMap",
    /// "arcgisJson" or "undefined" is treated as WKID mode. It is called inside QueuedTask.Run from
    /// ResolveActiveMapPreparationContext.
    /// </summary>
    private static SpatialReference ResolveSpatialReference(
        TwinBuilderInpImportActionRequest request,
        Map? map)
    {
        if (string.Equals(
            request.SpatialReferenceMode,
            "activeMap",
            StringComparison.Ordinal))
        {
            // With no active map, the active-map mode falls back to WKID 3857. The undefined mode
            // uses the same default.
            if (map == null)
            {
                return SpatialReferenceBuilder.CreateSpatialReference(3857);
            }

            return map.SpatialReference ??
                throw new InvalidOperationException(
                    "The active ArcGIS map does not have a spatial reference.");
        }

        if (string.Equals(
            request.SpatialReferenceMode,
            "arcgisJson",
            StringComparison.Ordinal))
        {
            // The definition is parsed, serialized and parsed again, and the two results must
            // compare equal. Every failure, including the round-trip mismatch, is rewrapped as an
            // ArgumentException with the original kept as the inner exception.
            try
            {
                var spatialReference = SpatialReferenceBuilder.FromJson(
                    request.SpatialReferenceArcGisJson);
                var json = spatialReference.ToJson();
                var roundTripped = SpatialReferenceBuilder.FromJson(json);
                if (!SpatialReference.AreEqual(
                    spatialReference,
                    roundTripped,
                    false,
                    true))
                {
                    throw new ArgumentException(
                        "spatialReferenceArcGisJson did not survive an exact ArcGIS JSON round trip.",
                        nameof(request.SpatialReferenceArcGisJson));
                }
                return spatialReference;
            }
            catch (Exception exception)
            {
                throw new ArgumentException(
                    "spatialReferenceArcGisJson could not be resolved exactly by ArcGIS.",
                    nameof(request.SpatialReferenceArcGisJson),
                    exception);
            }
        }

        // A missing WKID throws here, outside the try, so its message is not rewrapped. A WKID
        // that ArcGIS rejects is rewrapped below with ArcGIS's message appended.
        var wkid = string.Equals(
            request.SpatialReferenceMode,
            "undefined",
            StringComparison.Ordinal)
                ? 3857
                : request.SpatialReferenceWkid ??
                    throw new ArgumentException(
                        "spatialReferenceWkid is required when spatialReferenceMode is wkid.");
        try
        {
            return SpatialReferenceBuilder.CreateSpatialReference(wkid);
        }
        catch (Exception exception)
        {
            throw new ArgumentException(
                "spatialReferenceWkid could not be resolved by ArcGIS. " +
                exception.Message,
                nameof(request.SpatialReferenceWkid),
                exception);
        }
    }

    /// <summary>
    /// Reads the active map on the UI thread, then builds the context inside QueuedTask.Run and
    /// blocks until it finishes. Cancellation is checked again just before the work runs.
    /// </summary>
    private static ActiveMapPreparationContext ResolveActiveMapPreparationContext(
        TwinBuilderInpImportActionRequest request,
        CancellationToken cancellationToken)
    {
        var map = RunOnUiThread(
            cancellationToken,
            () => MapView.Active?.Map);

        return QueuedTask.Run(() =>
        {
            cancellationToken.ThrowIfCancellationRequested();
            // With no map, the name defaults to "Map" and the identity is empty. Otherwise the
            // identity is the map object's runtime identity hash, which only distinguishes map
            // objects within this process and can coincide for different objects.
            return new ActiveMapPreparationContext(
                map,
                map?.Name ?? "Map",
                map == null
                    ? string.Empty
                    : "runtime:" +
                        RuntimeHelpers.GetHashCode(map).ToString(),
                ResolveSpatialReference(request, map));
        }).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Maps the request mode to the source label passed to Prepare. "undefined" becomes
    /// "legacyUndefined", and WKID mode embeds the number, for example WKID 2193 gives "wkid:2193".
    /// </summary>
    private static string ResolveSpatialReferenceSource(
        TwinBuilderInpImportActionRequest request)
    {
        if (string.Equals(
            request.SpatialReferenceMode,
            "activeMap",
            StringComparison.Ordinal))
        {
            return "activeMap";
        }

        if (string.Equals(
            request.SpatialReferenceMode,
            "undefined",
            StringComparison.Ordinal))
        {
            return "legacyUndefined";
        }

        return string.Equals(
            request.SpatialReferenceMode,
            "arcgisJson",
            StringComparison.Ordinal)
                ? "arcgisJson"
                : "wkid:" + request.SpatialReferenceWkid.ToString();
    }

    /// <summary>
    /// Copies the prepared values into the preview and hands the prepared import itself over as
    /// PreparedExecution. Non-positive WKIDs become null, so a prepared WKID of 0 shows no WKID.
    /// Side effects are copied into a new array.
    /// </summary>
    private static TwinBuilderInpImportPreview CreatePreview(
        TwinBuilderInpPreparedImport prepared) =>
        new()
        {
            ProjectDisplayName = prepared.ProjectName,
            ProjectKey = prepared.ProjectKey,
            Scenario = prepared.ScenarioName,
            Domain = prepared.Domain,
            InpImplementation = prepared.InpImplementation,
            SourceDisplayPath = prepared.SourceDisplayPath,
            SourceLength = prepared.SourceLengthBytes,
            SourceSha256 = prepared.SourceSha256,
            SpatialReferenceMode = prepared.SpatialReferenceMode,
            SpatialReferenceName = prepared.SpatialReferenceName,
            SpatialReferenceWkid = prepared.SpatialReferenceWkid > 0
                ? prepared.SpatialReferenceWkid
                : null,
            SpatialReferenceUnit = prepared.SpatialReferenceUnit,
            SpatialReferenceVcsWkid = prepared.SpatialReferenceVcsWkid > 0
                ? prepared.SpatialReferenceVcsWkid
                : null,
            SpatialReferenceVerticalUnit = prepared.SpatialReferenceVerticalUnit,
            SpatialReferenceDefinitionIdentity = prepared.SpatialReferenceDefinitionIdentity,
            TargetMapMode = prepared.TargetMapMode,
            ActiveMapName = prepared.ActiveMapName,
            ActiveMapIdentity = prepared.ActiveMapIdentity,
            ModelGdbExists = prepared.ModelGdbExists,
            EffectivePolicy = prepared.EffectivePolicy,
            SideEffects = prepared.SideEffects.ToArray(),
            RollbackAvailable = prepared.RollbackAvailable,
            RollbackStatement = prepared.RollbackStatement,
            PreparedExecution = prepared
        };

    /// <summary>
    /// DoWork runs Execute on a thread-pool thread. ProgressChanged and RunWorkerCompleted are
    /// raised through the synchronization context captured when RunWorkerAsync is called, and
    /// Finish is wired to RunWorkerCompleted.
    /// </summary>
    private static void ConfigureWorker(ImportJobState state)
    {
        state.Worker.WorkerReportsProgress = true;
        state.Worker.WorkerSupportsCancellation = true;
        state.Worker.ProgressChanged += (_, args) =>
            state.RecordProgress(args.ProgressPercentage);
        state.Worker.DoWork += (_, args) => state.Execute(args);
        state.Worker.RunWorkerCompleted += (_, args) => state.Finish(args);
    }

    /// <summary>
    /// Removes the oldest finished jobs by completion time, at least one and enough to bring the
    /// count one below the cap. With 256 jobs it removes 1, and with 260 it removes 5, if that many
    /// have finished. If none has finished, nothing is removed.
    /// </summary>
    private void PruneTerminalJobs()
    {
        if (_jobs.Count < MaximumRetainedJobs) return;

        foreach (var completed in _jobs.Values
            .Where(job => job.IsTerminal)
            .OrderBy(job => job.CompletedAtUtc)
            .Take(Math.Max(1, _jobs.Count - MaximumRetainedJobs + 1)))
        {
            _jobs.TryRemove(completed.ActionId, out _);
        }
    }

    /// <summary>
    /// Throws InvalidOperationException when there is no WPF application dispatcher. On the UI
    /// thread the action runs inline. Otherwise Invoke blocks the caller, and the token is checked
    /// on the UI thread just before the action starts.
    /// </summary>
    private static T RunOnUiThread<T>(
        CancellationToken cancellationToken,
        Func<T> action)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher == null)
        {
            throw new InvalidOperationException(
                "The ArcGIS application dispatcher is unavailable.");
        }

        if (dispatcher.CheckAccess())
        {
            cancellationToken.ThrowIfCancellationRequested();
            return action();
        }

        return dispatcher.Invoke(() =>
        {
            cancellationToken.ThrowIfCancellationRequested();
            return action();
        });
    }

    /// <summary>
    /// Starts the async action on the UI thread and blocks the calling thread until its task
    /// completes. Faults are rethrown through GetResult without an AggregateException wrapper.
    /// </summary>
    private static T RunOnUiThreadAsync<T>(Func<Task<T>> action)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher == null)
        {
            throw new InvalidOperationException(
                "The ArcGIS application dispatcher is unavailable.");
        }

        return dispatcher.CheckAccess()
            ? action().GetAwaiter().GetResult()
            : dispatcher.InvokeAsync(action).Task.Unwrap()
                .GetAwaiter().GetResult();
    }

    /// <summary>
    /// Map is null when no map view was active. The spatial reference is always resolved, using the
    /// fallback WKID when there is no map.
    /// </summary>
    private sealed record ActiveMapPreparationContext(
        Map? Map,
        string Name,
        string Identity,
        SpatialReference SpatialReference);

    /// <summary>
    /// Payload is either the live progress object or the stored terminal payload, depending on
    /// whether the status is terminal.
    /// </summary>
    private sealed record JobSnapshot(
        string Status,
        string Message,
        object? Payload);

    /// <summary>
    /// Owns one job's prepared import from registration until Finish or SetLaunchFailure disposes
    /// it. Every mutable field is read and written under _gate, because the worker thread,
    /// completion callbacks, cancellation callbacks and status calls all reach it.
    /// </summary>
    private sealed class ImportJobState
    {
        private readonly TwinBuilderInpPreparedImport _prepared;
        private string _status = "queued";
        private string _message = "Twin Builder INP import queued.";
        private string _progressMessage;
        private string _progressStatus = string.Empty;
        private int _progressPercentage;
        private bool _cancellationRequested;
        private bool _cancellationAcknowledged;
        private object? _terminalPayload;
        private TwinBuilderInpImportExecutionResult? _executionResult;
        private Exception? _executionError;
        private readonly object _gate = new();

        internal ImportJobState(
            ActionJobContext context,
            TwinBuilderInpPreparedImport prepared)
        {
            Context = context;
            ActionId = context.ActionId;
            _prepared = prepared;
            // Progress is shared with the import command, and RecordProgress later copies its
            // message and status into the locked fields.
            _progressMessage = "Importing " + prepared.InpImplementation + " model...";
            Progress = new ProgressStatusInfo("Import INP into Twin Builder")
            {
                Message = _progressMessage,
                Status = string.Empty,
                Cancelable = true,
                ShowPercentage = true
            };
        }

        internal BackgroundWorker Worker { get; } = new();
        internal string ActionId { get; }
        internal ActionJobContext Context { get; }
        internal ProgressStatusInfo Progress { get; }
        /// <summary>
        /// Continuations run asynchronously, so code awaiting the mutation does not run inline on
        /// the thread that completes the task.
        /// </summary>
        internal TaskCompletionSource<object?> Completion { get; } =
            new(TaskCreationOptions.RunContinuationsAsynchronously);
        internal System.Threading.CancellationTokenRegistration CancellationRegistration { get; set; }
        /// <summary>
        /// Stays at MaxValue until the job finishes, so a job's place in pruning order is only
        /// meaningful once it is terminal.
        /// </summary>
        internal DateTimeOffset CompletedAtUtc { get; private set; } =
            DateTimeOffset.MaxValue;

        internal bool IsTerminal
        {
            get
            {
                lock (_gate) return ActionJobStatus.IsTerminal(_status);
            }
        }

        /// <summary>
        /// Runs on the worker thread. The worker and its DoWork arguments are attached to Progress
        /// before the import starts. A result, a cancellation or an exception each leave a message
        /// and payload under the lock for Finish to use.
        /// </summary>
        internal void Execute(DoWorkEventArgs args)
        {
            lock (_gate)
            {
                _status = "running";
                _message = "Twin Builder INP import is running.";
            }

            Progress.Worker = Worker;
            Progress.WorkEventArgs = args;
            try
            {
                Context.CancellationToken.ThrowIfCancellationRequested();
                var command = new TwinBuilderInpImportCommand();
                // BeginAsync runs on the UI thread with the worker blocking on it, and its
                // warnings are carried into the terminal payload. CompleteAsync then runs on the
                // worker thread with the shared progress object.
                var begin = RunOnUiThreadAsync(() =>
                    command.BeginAsync(_prepared, Context.CancellationToken));
                command.RecordImportStarted(_prepared);
                var result = command
                    .CompleteAsync(_prepared, Progress, null, Context.CancellationToken)
                    .GetAwaiter()
                    .GetResult();
                lock (_gate)
                {
                    _executionResult = result;
                    _terminalPayload = CreateTerminalPayload(result, begin.Warnings);
                }
                // A result reporting "cancelled" also sets the worker's Cancel flag. Finish still
                // takes the status from the stored result, because the result branch is checked
                // first.
                args.Cancel = string.Equals(
                    result.Status,
                    "cancelled",
                    StringComparison.Ordinal);
            }
            catch (OperationCanceledException)
                when (Context.CancellationToken.IsCancellationRequested)
            {
                lock (_gate)
                {
                    _executionResult = null;
                    _cancellationAcknowledged = true;
                    _message = "Twin Builder INP import cancellation was acknowledged before import completion.";
                    _terminalPayload = new
                    {
                        status = "cancelled",
                        message = _message,
                        targetMapCreated = _prepared.TargetMapCreated,
                        modelGdbUpdated = _prepared.ModelGdbUpdated,
                        scenarioFilesUpdated = _prepared.ScenarioFilesUpdated,
                        partialArtifactsMayRemain =
                            _prepared.PartialArtifactsMayRemain
                    };
                }
                args.Cancel = true;
            }
            catch (Exception exception)
            {
                lock (_gate)
                {
                    _executionResult = null;
                    _executionError = exception;
                    _message = "Twin Builder INP import failed. " +
                        exception.GetBaseException().Message;
                    _terminalPayload = new
                    {
                        status = "failed",
                        message = _message,
                        lastProgressMessage = Progress.Message,
                        lastProgressStatus = Progress.Status,
                        targetMapCreated = _prepared.TargetMapCreated,
                        modelGdbUpdated = _prepared.ModelGdbUpdated,
                        scenarioFilesUpdated = _prepared.ScenarioFilesUpdated,
                        partialArtifactsMayRemain =
                            _prepared.PartialArtifactsMayRemain
                    };
                }
            }
        }

        /// <summary>
        /// Chooses the final status in a fixed order: stored result first, then acknowledged or
        /// worker cancellation, then an error. The completion time is set under the lock before
        /// disposal and the Completion signal, so anyone woken by Completion sees a terminal
        /// status.
        /// </summary>
        internal void Finish(RunWorkerCompletedEventArgs args)
        {
            lock (_gate)
            {
                if (_executionResult != null)
                {
                    // Any result status other than "completed" or "cancelled" is reported as
                    // failed, while the result's own message is kept.
                    _status = _executionResult.Status switch
                    {
                        "completed" => "completed",
                        "cancelled" => "cancelled",
                        _ => "failed"
                    };
                    _message = _executionResult.Message;
                }
                else if (_cancellationAcknowledged || args.Cancelled)
                {
                    _status = "cancelled";
                    // When Execute already acknowledged the cancellation, its message and payload
                    // are kept. Otherwise a cancellation payload is built here.
                    if (!_cancellationAcknowledged)
                    {
                        _message = "Twin Builder INP import cancellation was acknowledged.";
                        _terminalPayload = new
                        {
                            status = "cancelled",
                            message = _message,
                            targetMapCreated = _prepared.TargetMapCreated,
                            modelGdbUpdated = _prepared.ModelGdbUpdated,
                            scenarioFilesUpdated = _prepared.ScenarioFilesUpdated,
                            partialArtifactsMayRemain =
                                _prepared.PartialArtifactsMayRemain
                        };
                    }
                }
                else if (_executionError != null || args.Error != null)
                {
                    // The error caught in Execute takes precedence over the worker's Error. Only
                    // an error that Execute did not record gets a newly built message and payload.
                    var exception = _executionError ?? args.Error!;
                    _status = "failed";
                    if (_executionError == null)
                    {
                        _message = "Twin Builder INP import failed. " +
                            exception.GetBaseException().Message;
                        _terminalPayload = new
                        {
                            status = "failed",
                            message = _message,
                            lastProgressMessage = Progress.Message,
                            lastProgressStatus = Progress.Status,
                            targetMapCreated = _prepared.TargetMapCreated,
                            modelGdbUpdated = _prepared.ModelGdbUpdated,
                            scenarioFilesUpdated = _prepared.ScenarioFilesUpdated,
                            partialArtifactsMayRemain =
                                _prepared.PartialArtifactsMayRemain
                        };
                    }
                }
                CompletedAtUtc = DateTimeOffset.UtcNow;
            }

            CancellationRegistration.Dispose();
            _prepared.Dispose();
            Completion.TrySetResult(null);
        }

        /// <summary>
        /// Clamps to 0 through 100 and never lets the percentage fall back. Reports of 40 then 25
        /// leave 40, and a report of 130 gives 100.
        /// </summary>
        internal void RecordProgress(int percentage)
        {
            lock (_gate)
            {
                _progressPercentage = Math.Max(
                    _progressPercentage,
                    Math.Clamp(percentage, 0, 100));
                _progressMessage = Progress.Message ?? string.Empty;
                _progressStatus = Progress.Status ?? string.Empty;
            }
        }

        /// <summary>
        /// Does nothing once the job is terminal. CancelAsync is called outside the lock, and only
        /// while the worker is busy and supports cancellation, since BackgroundWorker throws on
        /// CancelAsync when cancellation is not supported.
        /// </summary>
        internal void RequestCancellation()
        {
            lock (_gate)
            {
                if (ActionJobStatus.IsTerminal(_status)) return;
                _cancellationRequested = true;
                _message = "Twin Builder INP import cancellation requested.";
            }

            if (Worker.WorkerSupportsCancellation && Worker.IsBusy)
            {
                Worker.CancelAsync();
            }
        }

        /// <summary>
        /// Used when the worker could not be started. All side-effect flags are reported as false,
        /// and the job stays registered so GetStatus reports the failure.
        /// </summary>
        internal void SetLaunchFailure(Exception exception)
        {
            lock (_gate)
            {
                _status = "failed";
                _message = "Twin Builder INP import could not be launched. " +
                    exception.GetBaseException().Message;
                _terminalPayload = new
                {
                    status = "failed",
                    message = _message,
                    targetMapCreated = false,
                    modelGdbUpdated = false,
                    scenarioFilesUpdated = false,
                    partialArtifactsMayRemain = false
                };
                CompletedAtUtc = DateTimeOffset.UtcNow;
            }

            CancellationRegistration.Dispose();
            _prepared.Dispose();
            Completion.TrySetResult(null);
        }

        /// <summary>
        /// Non-terminal jobs, including queued ones, report a freshly built progress payload.
        /// Terminal jobs return the payload stored when they finished.
        /// </summary>
        internal JobSnapshot Snapshot()
        {
            lock (_gate)
            {
                if (ActionJobStatus.IsTerminal(_status))
                {
                    return new JobSnapshot(_status, _message, _terminalPayload);
                }

                return new JobSnapshot(_status, _message, new
                {
                    status = _status,
                    progressMessage = _progressMessage,
                    progressStatus = _progressStatus,
                    progressPercentage = _progressPercentage,
                    cancellationRequested = _cancellationRequested
                });
            }
        }

        /// <summary>
        /// Combines the command's result fields with the warnings from BeginAsync into the payload
        /// returned once the job is terminal.
        /// </summary>
        private static object CreateTerminalPayload(
            TwinBuilderInpImportExecutionResult result,
            IReadOnlyList<string> warnings) =>
            new
            {
                status = result.Status,
                domain = result.Domain,
                inpImplementation = result.InpImplementation,
                scenario = result.Scenario,
                effectivePolicy = result.EffectivePolicy,
                resolvedWkid = result.ResolvedWkid,
                modelCounts = result.ModelCounts,
                warnings,
                targetMapCreated = result.TargetMapCreated,
                modelGdbUpdated = result.ModelGdbUpdated,
                scenarioFilesUpdated = result.ScenarioFilesUpdated,
                message = result.Message,
                lastProgressMessage = result.LastProgressMessage,
                partialArtifactsMayRemain = result.PartialArtifactsMayRemain
            };
    }
}
