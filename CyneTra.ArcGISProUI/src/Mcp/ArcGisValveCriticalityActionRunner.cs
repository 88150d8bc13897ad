/*
 * Runs Valve Criticality as previewable, cancellable background jobs inside ArcGIS Pro. Preview
 * and Run both go through one resolver. On the WPF dispatcher it checks host readiness, merges the
 * request with the current asset registration and saved options, validates named selections and
 * resolves source layers on a QueuedTask. Run also passes a callback that authorizes the fresh
 * preview, reserves the model service's native work slot and starts a JobState. Each job sits in a
 * concurrent table keyed by action ID, and GetStatus and Cancel read it back only when the
 * capability ID also matches. JobState keeps status, message and payload under one lock, owns the
 * job's cancellation source and native reservation, and completes its Completion task once the
 * reservation is released.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.Domain.Model;
using CyneTra.AssetModule;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.ModelModule;
using CyneTra.Application;
using Newtonsoft.Json;

namespace CyneTra.ArcGISProUI.Mcp
{
    /// <summary>
    /// Implements IValveCriticalityActionRunner on top of a replaceable preview resolver and an
    /// in-memory job table that lives as long as this instance.
    /// </summary>
    internal sealed class ArcGisValveCriticalityActionRunner : IValveCriticalityActionRunner
    {
        /// <summary>
        /// Cap on the job table, counting running and finished entries alike. Run first prunes the
        /// oldest terminal jobs to leave room for one more, then refuses new work if the table is
        /// still at this size.
        /// </summary>
        private const int MaximumRetainedJobs = 256;
        /// <summary>
        /// Arguments are the request, a cancellation token and an optional callback. When the
        /// callback is given, the resolver calls it with the fresh preview and resolved options
        /// after all validation passes and before it returns, while still inside the same
        /// dispatcher invocation. Preview passes null, so nothing is started.
        /// </summary>
        private readonly Func<ValveCriticalityActionRequest, CancellationToken, Action<ValveCriticalityActionPreview, ValveCriticalityResolvedOptions>?, ValveCriticalityActionPreview> _resolvePreview;
        /// <summary>
        /// Keyed by the caller-supplied action ID with ordinal comparison, so IDs differing only in
        /// case are separate jobs.
        /// </summary>
        private readonly ConcurrentDictionary<string, JobState> _jobs = new(StringComparer.Ordinal);
        /// <summary>
        /// Binds the static ResolvePreview, which does the real ArcGIS and asset-service work.
        /// </summary>
        internal ArcGisValveCriticalityActionRunner() : this(ResolvePreview) { }

        internal ArcGisValveCriticalityActionRunner(
            Func<ValveCriticalityActionRequest, CancellationToken, Action<ValveCriticalityActionPreview, ValveCriticalityResolvedOptions>?, ValveCriticalityActionPreview> resolvePreview)
        {
            _resolvePreview = resolvePreview ?? throw new ArgumentNullException(nameof(resolvePreview));
        }

        /// <summary>
        /// Runs EnsureReady synchronously on the UI dispatcher. An InvalidOperationException from
        /// it becomes the unavailable reason as written, so the user sees the specific readiness
        /// message. Any other failure, including a missing dispatcher, gets the generic message.
        /// </summary>
        public static CapabilityAvailability GetAvailability()
        {
            try
            {
                return OnUi(CancellationToken.None, () =>
                {
                    EnsureReady();
                    return CapabilityAvailability.Available();
                });
            }
            catch (InvalidOperationException exception)
            {
                return CapabilityAvailability.Unavailable(exception.Message);
            }
            catch
            {
                return CapabilityAvailability.Unavailable("Valve Criticality host readiness could not be resolved.");
            }
        }

        /// <summary>
        /// Resolves options and sources without starting anything and maps failures to results. An
        /// ArgumentException is an invalid request. An InvalidOperationException, or any other
        /// exception, is not-ready. A cancellation is rethrown only when the request's own token
        /// was cancelled; any other OperationCanceledException reaches the bare catch and becomes
        /// not-ready.
        /// </summary>
        public ActionResult Preview(ValveCriticalityActionRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);
            try
            {
                var preview = _resolvePreview(request, request.CancellationToken, null);
                return ActionResult.Success(request.CapabilityId, nameof(ArcGisValveCriticalityActionRunner), preview, "Valve Criticality effective options and source resolved.");
            }
            catch (OperationCanceledException) when (request.CancellationToken.IsCancellationRequested)
            {
                throw;
            }
            catch (ArgumentException exception)
            {
                return ActionResult.InvalidRequest(request.CapabilityId, exception.Message, ValveCriticalityArguments.GetDiagnostic(exception));
            }
            catch (InvalidOperationException exception)
            {
                return ActionResult.NotReady(request.CapabilityId, exception.Message);
            }
            catch
            {
                return ActionResult.NotReady(request.CapabilityId, "Valve Criticality source preparation failed.");
            }
        }

        /// <summary>
        /// Registers the job before resolving, so a duplicate action ID is refused before any
        /// ArcGIS work happens. prepared Preview is only null-checked here; the callback authorizes
        /// the freshly resolved preview instead.
        /// </summary>
        public ActionResult Run(ValveCriticalityActionRequest request, ValveCriticalityActionPreview preparedPreview, ExecutionStartAuthorization executionStart, ActionJobContext jobContext)
        {
            ArgumentNullException.ThrowIfNull(request);
            ArgumentNullException.ThrowIfNull(preparedPreview);
            ArgumentNullException.ThrowIfNull(executionStart);
            ArgumentNullException.ThrowIfNull(jobContext);
            // Pruning must come before the capacity check; otherwise finished jobs would hold the
            // table full forever.
            PruneTerminalJobs();
            if (_jobs.Count >= MaximumRetainedJobs)
                return ActionResult.NotReady(request.CapabilityId, "Valve Criticality job capacity is currently occupied.");
            var state = new JobState(request.CapabilityId, jobContext);
            if (!_jobs.TryAdd(jobContext.ActionId, state))
                return ActionResult.NotReady(request.CapabilityId, "Valve Criticality action job ID is already in use.");

            // Joins the launch token and the job token for the resolution phase only. It is
            // disposed when Run returns, and the running job then listens to JobState's own token,
            // which is linked to the job token alone.
            using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(jobContext.LaunchCancellationToken, jobContext.CancellationToken);
            try
            {
                // Set from inside the callback, which runs synchronously within _resolvePreview,
                // so it is final by the time the next check reads it.
                ActionResult? rejection = null;
                _ = _resolvePreview(request, cancellation.Token, (fresh, resolved) =>
                {
                    // Authorization is checked against the target of the freshly resolved preview.
                    // If TryStart refuses it, the job is not started and the result carries the
                    // staleExecutionContext diagnostic.
                    if (!executionStart.TryStart(fresh.GetAuthorizationTarget(), out var reason))
                    {
                        rejection = ActionResult.NotReady(request.CapabilityId, reason, new { diagnostic = "staleExecutionContext" });
                        return;
                    }

                    CyneTra.Application.ModelService modelService = CyneTra.Application.ModelService.GetInstance();
                    // A null reservation means another native run already holds the slot. The job
                    // then fails fast instead of queuing behind it.
                    IDisposable? nativeReservation = modelService.NativeWork.TryReserve();
                    if (nativeReservation is null)
                    {
                        rejection = ActionResult.NotReady(request.CapabilityId, "A native model simulation is already running.");
                        return;
                    }
                    // Start takes ownership of the reservation and releases it when the job ends.
                    // It also sets Started, which decides which catch clause below applies if
                    // anything throws afterwards.
                    state.Start(() => ExecuteAsync(request, fresh, resolved, state), nativeReservation);
                });
                // Nothing was started, so the entry and its cancellation source are discarded and
                // the ID can be reused.
                if (rejection is not null)
                {
                    _jobs.TryRemove(jobContext.ActionId, out _);
                    state.Dispose();
                    return rejection;
                }

                // The status may already be running, or still queued, depending on how far the
                // background task has got.
                var initial = state.Snapshot();
                // The mutation-completion task is JobState.Completion, which finishes only after
                // the native reservation is released, not when the job status changes.
                return ActionResult.JobLaunched(
                    request.CapabilityId,
                    nameof(ArcGisValveCriticalityActionRunner),
                    jobContext,
                    initial.Status,
                    initial.Payload,
                    initial.Message).WithMutationCompletion(state.Completion.Task);
            }
            catch (OperationCanceledException) when (cancellation.IsCancellationRequested && !state.Started)
            {
                _jobs.TryRemove(jobContext.ActionId, out _);
                state.Dispose();
                throw;
            }
            catch (ArgumentException exception) when (!state.Started)
            {
                _jobs.TryRemove(jobContext.ActionId, out _);
                state.Dispose();
                return ActionResult.InvalidRequest(request.CapabilityId, exception.Message, ValveCriticalityArguments.GetDiagnostic(exception));
            }
            catch (Exception) when (!state.Started)
            {
                _jobs.TryRemove(jobContext.ActionId, out _);
                state.Dispose();
                return ActionResult.NotReady(request.CapabilityId, "Valve Criticality execution target could not be revalidated.");
            }
            catch
            {
                var status = state.Snapshot();
                return ActionResult.JobLaunched(
                    request.CapabilityId,
                    nameof(ArcGisValveCriticalityActionRunner),
                    jobContext,
                    status.Status,
                    status.Payload,
                    status.Message).WithMutationCompletion(state.Completion.Task);
            }
        }

        /// <summary>
        /// Capability and action IDs must both match, as in GetJobResult.
        /// </summary>
        public ActionResult GetStatus(ActionStatusRequest request)
            => GetJobResult(request.CapabilityId, request.ActionId);

        /// <summary>
        /// Signals cancellation only for a job registered under the same capability. It always
        /// answers with the current status, so an unknown ID yields the not-found result rather
        /// than an error.
        /// </summary>
        public ActionResult Cancel(ActionCancelRequest request)
        {
            if (_jobs.TryGetValue(request.ActionId, out var state) && state.CapabilityId == request.CapabilityId)
                state.RequestCancellation();
            return GetJobResult(request.CapabilityId, request.ActionId);
        }

        /// <summary>
        /// A capability mismatch is reported exactly like a missing job, so a job cannot be read or
        /// cancelled through another capability ID.
        /// </summary>
        private ActionResult GetJobResult(string capabilityId, string actionId)
        {
            if (!_jobs.TryGetValue(actionId, out var state) || state.CapabilityId != capabilityId)
                return ActionResult.NotReady(capabilityId, "Valve Criticality action job was not found.", new { diagnostic = "actionJobNotFound" });
            var snapshot = state.Snapshot();
            return ActionResult.JobStatus(
                capabilityId,
                nameof(ArcGisValveCriticalityActionRunner),
                actionId,
                snapshot.Status,
                snapshot.Payload,
                snapshot.Message);
        }

        /// <summary>
        /// Runs the native calculation on the WPF dispatcher under the job token. ReportProgress is
        /// passed so progress reaches snapshots.
        /// </summary>
        private static Task<object?> ExecuteAsync(ValveCriticalityActionRequest request, ValveCriticalityActionPreview preview, ValveCriticalityResolvedOptions resolved, JobState state)
        {
            return ArcGisUiDispatcher.InvokeAsync<object?>(
                System.Windows.Application.Current?.Dispatcher,
                state.Token,
                async () =>
                {
                    var execution = await ValveCriticalityExecutionService.RunAsync(
                        resolved.Registration,
                        resolved.ConsequenceOptions,
                        state.Token,
                        true,
                        request.IsEvaluation,
                        null,
                        state.ReportProgress);
                    // A cancellation observed here stops the job before anything is saved, so a
                    // cancelled run never writes the normal result.
                    state.Token.ThrowIfCancellationRequested();
                    // Evaluation runs never save, so they skip reading the options file and pass
                    // defaults that CompleteResult ignores.
                    var savedOptions = request.IsEvaluation
                        ? new SavedOptions()
                        : ReadSavedOptions(CyneTra.Application.AssetService.GetInstance());
                    return CompleteResult(
                        request,
                        preview,
                        execution.Item1,
                        savedOptions.BreakConsequenceOption,
                        savedOptions.GISExportSettings,
                        execution.Item2,
                        copy =>
                        {
                            // The two flags bracket the database write. If the save throws, the
                            // failure payload shows the write started but did not finish; if
                            // cancellation comes before it, both stay false.
                            state.NormalResultWriteStarted = true;
                            CyneTra.Application.AssetService
                                .GetInstance()
                                .SaveValveCriticalityInfoToDB(copy);
                            state.NormalResultUpdated = true;
                        });
                },
                DispatcherPriority.Normal);
        }

        /// <summary>
        /// In a normal (non-evaluation) run, saves a detached copy of the result before building
        /// the action result. The copy is stamped with the saved consequence and export settings
        /// from the options file, while the returned result keeps the options the execution
        /// actually used. Evaluation runs never call saveNormalResult.
        /// </summary>
        internal static ValveCriticalityActionResult CompleteResult(
            ValveCriticalityActionRequest request,
            ValveCriticalityActionPreview preview,
            ValveCriticalityInfo result,
            OptionBreakConsequence? savedConsequence,
            GISExportSettings? savedExportSettings,
            IEnumerable<string> evaluatedIds,
            Action<ValveCriticalityInfo> saveNormalResult)
        {
            if (!request.IsEvaluation)
            {
                // Clone is a JSON round trip, so overwriting options on savedCopy does not change
                // the result object returned below.
                var savedCopy = Clone(result);
                // ReadSavedOptions never leaves this null. Clone of a null value would throw
                // InvalidOperationException, because the round trip yields null.
                savedCopy.BreakConsequenceOption = Clone(savedConsequence);
                savedCopy.GISExportSettings = savedExportSettings is null ? null : Clone(savedExportSettings);
                saveNormalResult(savedCopy);
            }

            // The fourth argument is true exactly when saveNormalResult was called above.
            return ValveCriticalityActionResult.Create(
                request,
                preview,
                result,
                !request.IsEvaluation,
                evaluatedIds);
        }

        /// <summary>
        /// Blocks the caller until the dispatcher work finishes, through GetAwaiter().GetResult().
        /// On the dispatcher it checks readiness, merges the request with the live registration and
        /// saved consequence option, validates named selections and, for model-based isolation,
        /// requires a model with pipes. Layer and valve resolution then run on ArcGIS's QueuedTask.
        /// </summary>
        private static ValveCriticalityActionPreview ResolvePreview(
            ValveCriticalityActionRequest request,
            CancellationToken cancellationToken,
            Action<ValveCriticalityActionPreview, ValveCriticalityResolvedOptions>? onResolved = null)
        {
            return ArcGisUiDispatcher.InvokeAsync(
                System.Windows.Application.Current?.Dispatcher,
                cancellationToken,
                async () =>
                {
                    EnsureReady();
                    var assets = CyneTra.Application.AssetService.GetInstance();
                    var registration = assets.AssetRegInfo;
                    var resolvedOptions = request.ResolveOptions(
                        registration,
                        ReadSavedOptions(assets).BreakConsequenceOption);
                    var effective = resolvedOptions.Registration;
                    ValidateNamedSelections(effective);
                    // Example: IsolationBasedOn Model with a model that has no ModelInfo, null
                    // Pipes or zero pipes counts as 0 and reports an empty digital twin.
                    if (effective.IsolationBasedOn == IsolationBased.Model &&
                        (CyneTra.Application.ModelService.GetInstance().ModelInfo?.Pipes?.Count ?? 0) == 0)
                        throw new InvalidOperationException("The digital twin is empty.");

                    var map = MapView.Active.Map;
                    // ResolveSources may also write the captured valve where-clause onto
                    // effective, which is why ExecutionValveWhereClause is read from effective
                    // only after this call.
                    var matchedIds = await QueuedTask.Run(() => ResolveSources(map, effective, request, cancellationToken));
                    cancellationToken.ThrowIfCancellationRequested();
                    var preview = new ValveCriticalityActionPreview
                    {
                        CapabilityId = request.CapabilityId,
                        ProjectName = Path.GetFileNameWithoutExtension(ArcGIS.Desktop.Core.Project.Current.URI),
                        ActiveScenario = string.IsNullOrWhiteSpace(registration.ActiveScenario) ? "Base" : registration.ActiveScenario,
                        RequestedValveIds = Array.AsReadOnly(request.ValveIds.ToArray()),
                        MatchedValveIds = matchedIds,
                        ExecutionValveWhereClause = effective.IsolationValveWhereClause,
                        EffectiveOptions = resolvedOptions.EffectiveOptions,
                        OptionSources = resolvedOptions.OptionSources,
                        SideEffects = request.IsEvaluation
                            ? new[] { "Request-scoped Valve Criticality calculation; temporary simulation files are removed after execution." }
                            : new[] { "Replace the normal Valve Criticality result and native simulation artifacts; retain saved option settings." }
                    };
                    // Readiness is checked again because another native run or a modal window may
                    // have appeared while the QueuedTask work was awaited. The callback's start
                    // decision then rests on current host state.
                    if (onResolved is not null)
                    {
                        EnsureReady();
                        onResolved(preview, resolvedOptions);
                    }
                    return preview;
                },
                DispatcherPriority.Normal).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Reads the saved options file from the Valve Criticality data folder. A missing file, or
        /// JSON that deserializes to null, yields default options, and a missing consequence option
        /// is replaced by a new one. Only the two properties of SavedOptions are taken from the
        /// JSON.
        /// </summary>
        private static SavedOptions ReadSavedOptions(CyneTra.Application.AssetService assets)
        {
            var optionsFile = Path.Combine(assets.GetValveCriticalityDataPath(false), "ValveCriticalityInfo.json");
            if (!File.Exists(optionsFile))
                return new SavedOptions();
            using var reader = File.OpenText(optionsFile);
            using JsonTextReader jsonReader = new(reader);
            var modelOptions = new JsonSerializer().Deserialize<SavedOptions>(jsonReader) ?? new SavedOptions();
            modelOptions.BreakConsequenceOption ??= new OptionBreakConsequence { UID = Guid.Empty };
            return modelOptions;
        }

        /// <summary>
        /// Supplies the project's saved selection files (an empty list when the service returns
        /// null) and the service's reader to the testable overload below.
        /// </summary>
        private static void ValidateNamedSelections(AssetRegInfo effective)
        {
            CyneTra.Application.AssetService assets = CyneTra.Application.AssetService.GetInstance();
            ValidateNamedSelections(
                effective,
                assets.GetSelectionFiles() ?? Array.Empty<string>(),
                assets.GetSelectionInfo);
        }

        /// <summary>
        /// Checks the transmission and target selections, and the closable-pipe selection only when
        /// the method is ByClosablePipes. Blank names are dropped and repeated names are checked
        /// once. Each name must be a valid, unambiguous basename, and its saved selection must have
        /// an asset array long enough to reach the Pipe index. A closable-pipe selection with no
        /// pipe IDs is rejected.
        /// </summary>
        internal static void ValidateNamedSelections(
            AssetRegInfo effective,
            IEnumerable<string> availableFiles,
            Func<string, SelectionInfo> readSelection)
        {
            // Registered names are basenames with the extension removed, matching how selection
            // names are given.
            var registeredNames = availableFiles
                .Select(Path.GetFileNameWithoutExtension)
                .ToArray();
            foreach (var selectionName in new[]
                     {
                         effective.IsolationTransmSel,
                         effective.IsolationTargetSel,
                         effective.IsolationMethod == ValveIsolationMethod.ByClosablePipes
                             ? effective.IsolationClosablePipes
                             : string.Empty
                     }.Where(name => !string.IsNullOrEmpty(name))
                      .Distinct(StringComparer.Ordinal))
            {
                ValidateSelectionName(selectionName, registeredNames);
                try
                {
                    // Any non-argument failure, including the bare InvalidOperationException
                    // below, is turned into one generic ArgumentException for that selection name.
                    // ArgumentExceptions pass through with their own message.
                    SelectionInfo selection = readSelection(selectionName);
                    if (selection?.AssetSelection is null || selection.AssetSelection.Length <= (int)WaterAssetType.Pipe)
                        throw new InvalidOperationException();
                    if (effective.IsolationMethod == ValveIsolationMethod.ByClosablePipes &&
                        selectionName == effective.IsolationClosablePipes &&
                        (selection.GetAssetIDs((int)WaterAssetType.Pipe)?.Count ?? 0) == 0)
                        throw new ArgumentException($"Closable pipe selection '{selectionName}' is empty.");
                }
                catch (ArgumentException)
                {
                    throw;
                }
                catch
                {
                    throw new ArgumentException($"Selection '{selectionName}' could not be read as a saved Water selection.");
                }
            }
        }

        /// <summary>
        /// Rejects names that are blank, "." or "..", contain invalid file-name characters or path
        /// separators, or end in a dot or space. The name must then equal exactly one registered
        /// basename, compared ordinally. Example: files Main.sel and Main.xml both give basename
        /// Main, so the count is 2 and the name is ambiguous; main does not match Main at all.
        /// </summary>
        internal static void ValidateSelectionName(string name, IEnumerable<string> registeredNames)
        {
            if (string.IsNullOrWhiteSpace(name) ||
                name is "." or ".." ||
                name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ||
                name.Contains('/') || name.Contains('\\') || name.EndsWith('.') || name.EndsWith(' '))
                throw new ArgumentException($"Selection '{name}' must be an exact saved selection basename.");
            if (registeredNames.Count(registered => string.Equals(registered, name, StringComparison.Ordinal)) != 1)
                throw new ArgumentException($"Selection '{name}' was not found unambiguously in the current project's saved selection list.");
        }

        /// <summary>
        /// Runs on the QueuedTask. It resolves every layer the effective options need by exact,
        /// unique name among the active map's feature layers, and checks the configured fields on
        /// them. Only ByAllValves then opens the valve table to match request IDs (evaluation) or
        /// to require at least one valve (normal run). Other isolation methods return no matched
        /// IDs.
        /// </summary>
        private static IReadOnlyList<string> ResolveSources(
            Map map,
            AssetRegInfo effective,
            ValveCriticalityActionRequest request,
            CancellationToken cancellationToken)
        {
            var layers = map.GetLayersAsFlattenedList().OfType<FeatureLayer>().ToArray();
            var sourceLayers = new Dictionary<string, FeatureLayer>(StringComparer.Ordinal);
            // A layer name that is missing or used by two feature layers fails here, because
            // layers are matched by name alone.
            FeatureLayer ResolveLayer(string name)
            {
                if (string.IsNullOrWhiteSpace(name))
                    throw new ArgumentException("An effective Valve Criticality source layer is required.");
                var matches = layers.Where(layer => string.Equals(layer.Name, name, StringComparison.Ordinal)).ToArray();
                if (matches.Length != 1)
                    throw new ArgumentException($"Valve Criticality layer '{name}' must resolve to exactly one active-map feature layer.");
                return matches[0];
            }
            void Include(string name)
            {
                sourceLayers[name] = ResolveLayer(name);
            }
            // Looks up sourceLayers by name, so the layer must already have been included. This is
            // why the lateral layer is included before customer fields are checked.
            void RequireField(string layerName, string fieldName)
            {
                using var table = OpenNativeSource(sourceLayers[layerName]);
                using var definition = table.GetDefinition();
                if (definition.FindField(fieldName) < 0)
                    throw new ArgumentException($"Customer lookup field '{fieldName}' was not found on layer '{layerName}'.");
            }

            // The system-valve layer and the customer layer are always required, whatever the
            // isolation method.
            Include(effective.GetLayerName((int)WaterAssetType.SYSTEM_VALVE));
            Include(effective.IsolationCustomerLayer);
            if (effective.IsolationBasedOn == IsolationBased.AssetGeometry)
            {
                // For geometry-based isolation, each asset type with a layer name and ID field is
                // included only if its layer is in the map. A missing layer is skipped, but a name
                // shared by two layers still fails in ResolveLayer.
                foreach (WaterAssetType type in Enum.GetValues<WaterAssetType>())
                {
                    var name = effective.GetLayerName((int)type);
                    if (!string.IsNullOrWhiteSpace(name) &&
                        !string.IsNullOrWhiteSpace(effective.GetAssetIDField((int)type)) &&
                        layers.Any(layer => string.Equals(layer.Name, name, StringComparison.Ordinal)))
                        Include(name);
                }
            }
            IncludeRequiredLateralLayer(effective, Include);
            ValidateCustomerFields(effective, RequireField);

            IReadOnlyList<string> matchedIds = Array.Empty<string>();
            if (effective.IsolationMethod == ValveIsolationMethod.ByAllValves)
            {
                Include(effective.IsolationValveLayer);
                var valveLayer = sourceLayers[effective.IsolationValveLayer];
                using var table = OpenNativeSource(valveLayer);
                using var definition = table.GetDefinition();
                var fields = definition.GetFields();
                // The ID field must exist. The size field is optional, but if it is named it must
                // exist too.
                var fieldIndex = definition.FindField(effective.IsolationValveIDFld);
                if (fieldIndex < 0)
                    throw new ArgumentException($"Valve ID field '{effective.IsolationValveIDFld}' was not found on layer '{effective.IsolationValveLayer}'.");
                var field = fields[fieldIndex];
                if (!string.IsNullOrEmpty(effective.IsolationValveSizeFld) &&
                    definition.FindField(effective.IsolationValveSizeFld) < 0)
                    throw new ArgumentException($"Valve size field '{effective.IsolationValveSizeFld}' was not found on layer '{effective.IsolationValveLayer}'.");
                if (request.IsEvaluation)
                {
                    // Maps the ID field's type to the value kind used for query building and ID
                    // canonicalization; any other field type is rejected.
                    var valueKind = field.FieldType switch
                    {
                        FieldType.String => "string",
                        FieldType.Integer or FieldType.SmallInteger or FieldType.OID => "integer",
                        FieldType.Double or FieldType.Single => "number",
                        _ => throw new ArgumentException($"Valve ID field '{field.Name}' on layer '{valveLayer.Name}' has unsupported type '{field.FieldType}'.")
                    };
                    using Datastore datastore = table.GetDatastore();
                    // The delimiters come from the valve data source's own SQL syntax, so quoting
                    // of the field name follows that backend.
                    var syntax = datastore.GetSQLSyntax();
                    var fieldPrefix = syntax.GetSpecialCharacter(SQLSpecialCharacter.DelimitedIdentifierPrefix);
                    var fieldSuffix = syntax.GetSpecialCharacter(SQLSpecialCharacter.DelimitedIdentifierSuffix);
                    // Two queries over the same requested IDs: one without the base clause and one
                    // restricted by it. Comparing their counts lets ValidateMatches tell IDs that
                    // exist at all from IDs that the effective valve filter keeps.
                    var normalCountQuery = ValveCriticalityValveQuery.Build(field.Name, valueKind, request.ValveIds, null, fieldPrefix, fieldSuffix);
                    var effectiveQuery = ValveCriticalityValveQuery.Build(field.Name, valueKind, request.ValveIds, CaptureValveBaseClause(effective, valveLayer.ActiveDefinitionQuery?.WhereClause), fieldPrefix, fieldSuffix);
                    matchedIds = ValveCriticalityValveQuery.ValidateMatches(
                        request.ValveIds,
                        CountIds(table, field.Name, valueKind, normalCountQuery, cancellationToken),
                        CountIds(table, field.Name, valueKind, effectiveQuery, cancellationToken),
                        valveLayer.Name,
                        field.Name,
                        valueKind);
                    effective.IsolationValveWhereClause = effectiveQuery;
                }
                else
                {
                    // In a normal run the base clause is the explicit one, or else the layer's
                    // active definition query. At least one row must pass it.
                    var valveClause = CaptureValveBaseClause(effective, valveLayer.ActiveDefinitionQuery?.WhereClause);
                    using var cursor = table.Search(new QueryFilter { WhereClause = valveClause, SubFields = field.Name }, true);
                    if (!cursor.MoveNext())
                        throw new ArgumentException("There are no system valves in the effective valve layer query.");
                }
            }
            return matchedIds;
        }

        /// <summary>
        /// A non-empty explicit clause wins; otherwise the definition clause is used, and it may be
        /// null. Example: explicit "" with definition TYPE=1 gives TYPE=1; both null gives null.
        /// </summary>
        internal static string ResolveValveBaseClause(string? explicitClause, string? definitionClause)
            => string.IsNullOrEmpty(explicitClause) ? definitionClause! : explicitClause;

        /// <summary>
        /// Writes the resolved clause back onto effective, with null turned into an empty string.
        /// Later readers such as the preview's ExecutionValveWhereClause then see the same clause
        /// as the queries built here.
        /// </summary>
        internal static string CaptureValveBaseClause(AssetRegInfo effective, string? definitionClause)
        {
            effective.IsolationValveWhereClause = ResolveValveBaseClause(
                effective.IsolationValveWhereClause,
                definitionClause) ?? string.Empty;
            return effective.IsolationValveWhereClause;
        }
        /// <summary>
        /// Pipe-attribute customer selection requires the pipe ID field on the customer layer.
        /// Customer categorization requires the category field on the lateral layer when
        /// categorizing by lateral features, and on the customer layer otherwise. A blank field
        /// name is reported by its option key; a non-blank name is passed to requireField to check
        /// that the field exists.
        /// </summary>
        internal static void ValidateCustomerFields(AssetRegInfo effective, Action<string, string> requireField)
        {
            if (effective.IsolationCustomerSelectMethod == CustomerSelectMethod.PipeAttributes)
                RequireConfiguredField(effective.IsolationCustomerLayer, effective.IsolationPipeIDField, "customerPipeIdField");
            if (effective.IsolationCustomerCat)
                RequireConfiguredField(
                    effective.IsolationCustomerCatMethod == (int)CustomerSelectMethod.LateralFeatures
                        ? effective.IsolationLateralLayer
                        : effective.IsolationCustomerLayer,
                    effective.IsolationCustomerCatFld,
                    "customerCategoryField");
            void RequireConfiguredField(string layer, string field, string option)
            {
                if (string.IsNullOrWhiteSpace(field))
                    throw new ArgumentException($"{option} is required for the effective customer lookup method.");
                requireField(layer, field);
            }
        }

        /// <summary>
        /// Categorizing by lateral features is allowed only when customers are also selected by
        /// lateral features. The lateral layer is required and included when either setting uses
        /// lateral features.
        /// </summary>
        internal static void IncludeRequiredLateralLayer(
            AssetRegInfo effective,
            Action<string> include)
        {
            if (effective.IsolationCustomerCat &&
                effective.IsolationCustomerCatMethod == (int)CustomerSelectMethod.LateralFeatures &&
                effective.IsolationCustomerSelectMethod != CustomerSelectMethod.LateralFeatures)
                throw new ArgumentException("Lateral customer categorization requires customerMethod LateralLayer.");
            if (effective.IsolationCustomerSelectMethod == CustomerSelectMethod.LateralFeatures ||
                (effective.IsolationCustomerCat && effective.IsolationCustomerCatMethod == (int)CustomerSelectMethod.LateralFeatures))
            {
                if (string.IsNullOrWhiteSpace(effective.IsolationLateralLayer))
                    throw new ArgumentException("A lateral layer is required for the effective customer lookup method.");
                include(effective.IsolationLateralLayer);
            }
        }

        /// <summary>
        /// Counts each non-null ID value that the where-clause returns, keyed by its canonical form
        /// from CanonicalizeId. Example: rows 12, 12 and 7 in a string field give two keys with
        /// counts 2 and 1 if canonicalization leaves them as they are. Cancellation is checked on
        /// every row, and a count past int.MaxValue throws OverflowException.
        /// </summary>
        private static Dictionary<string, int> CountIds(Table table, string field, string kind, string whereClause, CancellationToken cancellationToken)
        {
            var counts = new Dictionary<string, int>(StringComparer.Ordinal);
            // The true argument asks for a recycling cursor, so each row is disposed before the
            // next MoveNext.
            using var cursor = table.Search(new QueryFilter { WhereClause = whereClause, SubFields = field }, true);
            while (cursor.MoveNext())
            {
                cancellationToken.ThrowIfCancellationRequested();
                using var row = cursor.Current;
                if (row[field] is null || row[field] == DBNull.Value)
                    continue;
                var value = ValveCriticalityValveQuery.CanonicalizeId(Convert.ToString(row[field], System.Globalization.CultureInfo.InvariantCulture)!, kind);
                counts.TryGetValue(value, out var count);
                counts[value] = checked(count + 1);
            }
            return counts;
        }

        /// <summary>
        /// Opens the layer's feature class and walks down any joins to the origin table, disposing
        /// each joined wrapper on the way. The caller owns and must dispose the returned table. If
        /// walking fails, the table currently held is disposed before rethrowing.
        /// </summary>
        private static Table OpenNativeSource(FeatureLayer layer)
        {
            Table table = layer.GetFeatureClass()
                ?? throw new ArgumentException($"Valve Criticality layer '{layer.Name}' has no feature-class source.");
            try
            {
                while (table.IsJoinedTable())
                {
                    using Join join = table.GetJoin();
                    Table origin = join.GetOriginTable();
                    table.Dispose();
                    table = origin;
                }
                return table;
            }
            catch
            {
                table.Dispose();
                throw;
            }
        }
        /// <summary>
        /// Throws InvalidOperationException with a user-facing reason for the first host condition
        /// that fails: project and app state, Water registration, license eligibility, active map
        /// and model service, a busy native runner, or an open modal or Valve Criticality form. It
        /// reads UI state, and its callers invoke it through the UI dispatcher.
        /// </summary>
        private static void EnsureReady()
        {
            if (ArcGIS.Desktop.Core.Project.Current is null ||
                CyneTra.Application.AppService.GetInstance()?.AppInfo is null ||
                string.IsNullOrWhiteSpace(CyneTra.Application.ProjectService.GetInstance()?.GetProjectKey()))
                throw new InvalidOperationException("Valve Criticality requires an initialized AquaTwin project.");
            var registration = CyneTra.Application.AssetService.GetInstance()?.AssetRegInfo;
            if (registration is null || !registration.IsWater())
                throw new InvalidOperationException("Valve Criticality requires current Water asset registration.");
            // Any one of the four license checks is enough.
            if (!CyneTra.AssetModule.AssetModule.IsAssetLicenseEligible() &&
                !CyneTra.AssetModule.AssetModule.IsWaterLicenseEligible() &&
                !CyneTra.AssetModule.AssetModule.IsSewerLicenseEligible() &&
                !CyneTra.AssetModule.AssetModule.IsSurgeLicenseEligible())
                throw new InvalidOperationException("Valve Criticality requires a valid AquaTwin license.");
            if (MapView.Active?.Map is null || CyneTra.Application.ModelService.GetInstance() is null)
                throw new InvalidOperationException("Valve Criticality requires the active ArcGIS map and model service.");
            if (CyneTra.Application.ModelService.GetInstance().NativeWork.IsBusy || CyneTra.ModelModule.ModelModule.IsModelRunning)
                throw new InvalidOperationException("A native model simulation is already running.");
            if (System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Any(form => !form.IsDisposed &&
                (form.Modal || form.GetType().Name.StartsWith("frmValveCriticality", StringComparison.Ordinal))))
                throw new InvalidOperationException("Close the active native modal or Valve Criticality window before running this action.");
        }

        /// <summary>
        /// Removes just enough of the oldest terminal jobs to bring the table down to one below the
        /// cap. Example: 256 entries, ten of them terminal, removes the single oldest terminal job;
        /// with 100 entries Take(0) removes nothing; with 256 running jobs nothing is removable and
        /// Run refuses. A job that has just turned terminal may still carry MaxValue as its
        /// completion time and so sorts last.
        /// </summary>
        private void PruneTerminalJobs()
        {
            foreach (var terminal in _jobs.Where(pair => pair.Value.IsTerminal).OrderBy(pair => pair.Value.CompletedAtUtc).Take(Math.Max(0, _jobs.Count - MaximumRetainedJobs + 1)))
                if (_jobs.TryRemove(terminal.Key, out var state))
                    state.Dispose();
        }

        /// <summary>
        /// Deep-copies through a JSON round trip, so later changes to the copy do not reach the
        /// original; a null round trip throws.
        /// </summary>
        private static T Clone<T>(T value) where T : class
            => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value))
                ?? throw new InvalidOperationException("Valve Criticality inputs could not be detached.");

        /// <summary>
        /// Runs the function synchronously on the WPF dispatcher and returns its value.
        /// </summary>
        private static T OnUi<T>(CancellationToken token, Func<T> action)
            => ArcGisUiDispatcher.Invoke(System.Windows.Application.Current?.Dispatcher, token, action, DispatcherPriority.Normal);

        /// <summary>
        /// The subset of the saved options file read here. The consequence option defaults to a new
        /// instance, so a file without it still yields a non-null value.
        /// </summary>
        private sealed class SavedOptions
        {
            public OptionBreakConsequence? BreakConsequenceOption { get; set; } = new() { UID = Guid.Empty };
            public GISExportSettings? GISExportSettings { get; set; }
        }

        /// <summary>
        /// Immutable view of a job's status, message and payload, taken under the job lock.
        /// </summary>
        internal sealed record JobSnapshot(string Status, string Message, object Payload);

        /// <summary>
        /// Tracks one job. Its status goes from queued to running and then to completed, cancelled
        /// or failed. Status, message, payload and completion time are changed only under _gate, so
        /// snapshots are consistent across threads.
        /// </summary>
        internal sealed class JobState : IDisposable
        {
            /// <summary>
            /// Linked to the job context's cancellation token only. Cancel requests and the host's
            /// job token stop the run, while the launch token affects only the resolution in Run.
            /// </summary>
            private readonly CancellationTokenSource _cancellation;
            private readonly object _gate = new();
            private object? _payload;
            private IDisposable? _nativeReservation;
            private string _status = "queued";
            private string _message = "Valve Criticality is queued.";

            internal JobState(string capabilityId, ActionJobContext context)
            {
                CapabilityId = capabilityId;
                _cancellation = CancellationTokenSource.CreateLinkedTokenSource(context.CancellationToken);
            }

            /// <summary>
            /// Continuations run asynchronously, so code awaiting mutation completion does not run
            /// inline on the job thread inside ReleaseNativeWork.
            /// </summary>
            internal TaskCompletionSource<object?> Completion { get; }
                = new(TaskCreationOptions.RunContinuationsAsynchronously);
            internal string CapabilityId { get; }
            internal CancellationToken Token => _cancellation.Token;
            /// <summary>
            /// Written on the dispatcher during the save and read when a cancelled or failed
            /// payload is built.
            /// </summary>
            internal bool NormalResultWriteStarted { get; set; }
            internal bool NormalResultUpdated { get; set; }
            /// <summary>
            /// Set before the background task is queued, so Run's catch filters treat the job as
            /// launched even if queuing throws.
            /// </summary>
            internal bool Started { get; private set; }
            /// <summary>
            /// MaxValue until the job finishes, so unfinished jobs sort last when pruning.
            /// </summary>
            internal DateTimeOffset CompletedAtUtc { get; private set; } = DateTimeOffset.MaxValue;

            internal bool IsTerminal
            {
                get { lock (_gate) return ActionJobStatus.IsTerminal(_status); }
            }
            /// <summary>
            /// Queues the action on the thread pool. The task marks the job running, checks for
            /// cancellation before the action starts and records the outcome. A cancellation counts
            /// only when this job's token fired; any other OperationCanceledException is reported
            /// as a plain failure. Every path stamps the completion time and releases the native
            /// reservation, which completes Completion.
            /// </summary>
            internal void Start(Func<Task<object?>> action, IDisposable? nativeReservation = null)
            {
                _nativeReservation = nativeReservation;
                Started = true;
                try
                {
                    _ = Task.Run(async () =>
                    {
                        lock (_gate)
                        {
                            _status = "running";
                            _message = "Valve Criticality is running.";
                        }
                        try
                        {
                            Token.ThrowIfCancellationRequested();
                            var result = await action().ConfigureAwait(false);
                            lock (_gate)
                            {
                                _status = "completed";
                                _message = "Valve Criticality completed.";
                                _payload = result;
                            }
                        }
                        catch (OperationCanceledException) when (Token.IsCancellationRequested)
                        {
                            lock (_gate)
                            {
                                _status = "cancelled";
                                _message = "Valve Criticality cancellation was acknowledged by the native execution.";
                                _payload = new
                                {
                                    state = _status,
                                    normalResultWriteStarted = NormalResultWriteStarted,
                                    normalResultUpdated = NormalResultUpdated,
                                    normalResultSaveEligible = CapabilityId == "model.valveCriticality.run"
                                };
                            }
                        }
                        catch (ValveCriticalityExecutionException exception)
                        {
                            lock (_gate)
                            {
                                _status = "failed";
                                _message = exception.Message;
                                _payload = new
                                {
                                    state = _status,
                                    reasonCode = exception.ReasonCode,
                                    validationErrors = new[] { exception.Message },
                                    normalResultWriteStarted = NormalResultWriteStarted,
                                    normalResultUpdated = NormalResultUpdated,
                                    normalResultSaveEligible = CapabilityId == "model.valveCriticality.run"
                                };
                            }
                        }
                        catch
                        {
                            lock (_gate)
                            {
                                _status = "failed";
                                _message = "Valve Criticality execution failed.";
                                _payload = new
                                {
                                    state = _status,
                                    normalResultWriteStarted = NormalResultWriteStarted,
                                    normalResultUpdated = NormalResultUpdated,
                                    normalResultSaveEligible = CapabilityId == "model.valveCriticality.run"
                                };
                            }
                        }
                        finally
                        {
                            lock (_gate) CompletedAtUtc = DateTimeOffset.UtcNow;
                            ReleaseNativeWork();
                        }
                    });
                }
                catch
                {
                    // Reached only if queuing the task throws synchronously. The job is then
                    // marked failed and the reservation released here, because no task will do it.
                    lock (_gate)
                    {
                        _status = "failed";
                        _message = "Valve Criticality execution could not be launched.";
                        CompletedAtUtc = DateTimeOffset.UtcNow;
                    }
                    ReleaseNativeWork();
                }
            }

            /// <summary>
            /// Releases the native slot at most once, since the field is cleared, and then
            /// completes the mutation-completion task. A second call only retries TrySetResult,
            /// which does nothing.
            /// </summary>
            private void ReleaseNativeWork()
            {
                _nativeReservation?.Dispose();
                _nativeReservation = null;
                Completion.TrySetResult(null);
            }

            /// <summary>
            /// Called from the execution service with completed and total node counts. It replaces
            /// both the message and the payload, and a successful run's final payload later
            /// overwrites this one.
            /// </summary>
            internal void ReportProgress(int completed, int total, string message)
            {
                lock (_gate)
                {
                    _message = message;
                    _payload = new
                    {
                        state = _status,
                        completedNodeCount = completed,
                        totalNodeCount = total,
                        cancellationRequested = _cancellation.IsCancellationRequested
                    };
                }
            }

            /// <summary>
            /// Does nothing once the job is terminal. Otherwise it clears the payload, so snapshots
            /// show the default payload with cancellationRequested true. The status stays running
            /// until the task observes the token. The token is cancelled outside the lock, so
            /// callbacks registered on it cannot run while _gate is held.
            /// </summary>
            internal void RequestCancellation()
            {
                lock (_gate)
                {
                    if (ActionJobStatus.IsTerminal(_status))
                        return;
                    _message = "Valve Criticality cancellation requested; waiting for native completion.";
                    _payload = null;
                }
                _cancellation.Cancel();
            }

            /// <summary>
            /// When no payload is set, a minimal payload with the state and the cancellation flag
            /// is built, so callers always receive a payload object.
            /// </summary>
            internal JobSnapshot Snapshot()
            {
                lock (_gate)
                    return new JobSnapshot(_status, _message, _payload ?? new { state = _status, cancellationRequested = _cancellation.IsCancellationRequested });
            }

            /// <summary>
            /// Disposes only the cancellation source. The native reservation is released by the
            /// job's own completion path, and Run disposes a job only when it was never started.
            /// </summary>
            public void Dispose() => _cancellation.Dispose();
        }

    }
}
