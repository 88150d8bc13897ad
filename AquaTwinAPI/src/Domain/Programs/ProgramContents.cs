/*
 * Turns saved-program library results into bounded read and action results, and runs saved
 * programs as host-owned action jobs. ProgramContentResults maps owner failures to structured
 * argument errors, mostly by exact message text and otherwise by status. It checks response size
 * by serializing each result and swaps in a short diagnostic when the result is too large.
 * ProgramRunActionCapabilityProvider publishes the one run capability, with availability taken
 * from an optional resolver. ProgramRunActionHandler prepares a run in Preview and reserves and
 * launches it in Run once authorization passes. It tracks runs by action id in one concurrent
 * dictionary that status, cancel, release and dispose share.
 */
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.Read;
using CyneTra.Application.Scripts;
using CyneTra.AssetModule.Scripts;
using System.Collections.Concurrent;
using System.Text.Json;

namespace AquaTwinAPI.Domain.Programs;

/// <summary>One ordered directory page entry; content is never expanded here.</summary>
public sealed record ProgramContentDirectoryEntry(string RelativePath, string Kind, long? Size);
/// <summary>
/// Static helpers shared by program content handlers. Every size check here serializes the whole
/// value, so large results are serialized once more just to be measured.
/// </summary>
internal static class ProgramContentResults
{
    /// <summary>
    /// Plain projections from owner script records into API records; Entry also carries whether the
    /// root main script is available.
    /// </summary>
    internal static ProgramContentMetadata Metadata(ScriptDefinition definition) => new(definition.ScriptId, definition.Name, definition.Description, definition.CreatedUtc);
    internal static ProgramContentListEntry Entry(ScriptProgramEntry entry) => new(entry.Definition.ScriptId, entry.Definition.Name, entry.Definition.Description, entry.Definition.CreatedUtc, entry.MainAvailable);
    /// <summary>
    /// Options used by Fits: camelCase property names and null properties omitted, so measured
    /// sizes exclude null fields.
    /// </summary>
    internal static System.Text.Json.JsonSerializerOptions Json { get; } = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull };
    /// <summary>
    /// Only the capability id varies; handler and source are fixed strings for every program
    /// content read.
    /// </summary>
    internal static ReadProvenance Provenance(string capability) => new ReadProvenance { CapabilityId = capability, Handler = "ProgramContentReadHandler", Source = "currentProjectPrograms" };
    /// <summary>
    /// The limit is inclusive: a value serializing to exactly 4194304 bytes fits, and 4194305 does
    /// not.
    /// </summary>
    internal static bool Fits(object value, int limit) => System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(value, Json).Length <= limit;
    internal static ArgumentValidationError? ArgumentEnvelope(JsonElement arguments) => arguments.ValueKind != JsonValueKind.Undefined && System.Text.Encoding.UTF8.GetByteCount(arguments.GetRawText()) > 1048576
        ? ProgramContentArguments.Error("outOfRange", "$", "at most 1048576 serialized request bytes", "oversized JSON request", "The request exceeds 1 MiB including JSON escaping. Reduce the request and prepare again; content is never truncated.") : null;
    /// <summary>
    /// Builds the invalid-request result and falls back to a fixed, small diagnostic when that
    /// result exceeds 4 MiB, so an echoed oversized value in the error cannot break the response
    /// limit.
    /// </summary>
    internal static ReadResult InvalidRead(string capability, ArgumentValidationError error)
    {
        var result = ReadResult.InvalidRequest(capability, error.Message, error);
        return Fits(result, 4194304) ? result : ReadResult.InvalidRequest(capability, "An argument diagnostic exceeds the response limit. Use only documented field names and bounded values.", ProgramContentArguments.Error("outOfRange", "$", "bounded documented argument fields", "oversized diagnostic", "Use the published argumentSchema."));
    }
    /// <summary>
    /// Keeps the result if it fits. Otherwise returns notReady with reason responseTooLarge and the
    /// limit used, with provenance rebuilt from the original capability id, so the original content
    /// is dropped whole rather than truncated.
    /// </summary>
    internal static ReadResult BoundRead(ReadResult result, int limit = 4194304)
        => Fits(result, limit) ? result : ReadResult.NotReady(new { reason = "responseTooLarge", maximumBytes = limit }, Provenance(result.Provenance.CapabilityId), "The complete serialized response exceeds its size limit. Request a smaller directory page or a smaller saved text file; no content was truncated.");
    /// <summary>
    /// Action counterpart of InvalidRead, with the same 4 MiB fallback.
    /// </summary>
    internal static ActionResult InvalidAction(string capability, ArgumentValidationError error)
    {
        var result = ActionResult.InvalidRequest(capability, error.Message, error);
        return Fits(result, 4194304) ? result : ActionResult.InvalidRequest(capability, "An argument diagnostic exceeds the response limit. Use only the documented field names and bounded values.", ProgramContentArguments.Error("outOfRange", "$", "bounded documented argument fields", "oversized diagnostic", "Use the published argumentSchema."));
    }
    /// <summary>
    /// ProjectRequired and ExecutionUnavailable become notReady; every other status becomes
    /// invalidRequest. The payload exposes only the diagnosed reason code.
    /// </summary>
    internal static ReadResult OwnerReadFailure<T>(string capability, ScriptResult<T> failure, string field)
    {
        var error = Diagnose(failure.Status, failure.Message, field);
        return new ReadResult { Outcome = failure.Status is ScriptStatus.ProjectRequired or ScriptStatus.ExecutionUnavailable ? "notReady" : "invalidRequest", Message = error.Message, Validation = error, Payload = new { reasonCode = error.Code }, Provenance = Provenance(capability) };
    }
    /// <summary>
    /// Same status split as OwnerReadFailure, for actions; the capability defaults to the program
    /// update action.
    /// </summary>
    internal static ActionResult OwnerActionFailure<T>(ScriptResult<T> failure, string field, string capability = "automation.program.update")
    {
        var error = Diagnose(failure.Status, failure.Message, field);
        return failure.Status is ScriptStatus.ProjectRequired or ScriptStatus.ExecutionUnavailable
            ? ActionResult.NotReady(capability, error.Message, new { reasonCode = error.Code }, error)
            : ActionResult.InvalidRequest(capability, error.Message, error);
    }
    /// <summary>
    /// Without a report, falls back to the generic mapping on sourceFolder. With a report, the
    /// result is always notReady, so the caller receives publication state, cleanup completion and
    /// recovery or retained directories for follow-up.
    /// </summary>
    internal static ActionResult ImportFailure(ScriptResult<ScriptImportReport> failure)
    {
        var report = failure.Value;
        if (report is null) return OwnerActionFailure(failure, "sourceFolder");
        return ActionResult.NotReady("automation.program.update", failure.Message, new
        {
            reasonCode = report.Publication == "recoveryRequired" ? "importRecoveryRequired" : "importNotPublished",
            report.Publication, report.CleanupComplete, report.RecoveryDirectory, report.RetainedDirectories
        });
    }

    /// <summary>
    /// Matches exact owner message strings first, so any change in owner wording silently falls
    /// through to the status mapping at the end. Several branches pin a fixed argument name
    /// (sourceFolder, programId, recursive, newRelativePath, destination, relativePath) instead of
    /// the supplied field.
    /// </summary>
    private static ArgumentValidationError Diagnose(ScriptStatus status, string message, string field)
    {
        if (message == "Import cannot use a folder at the root script.py path.") return ProgramContentArguments.Error("wrongTargetType", "sourceFolder", "an ordinary file or absent root script.py", "root main directory", message);
        if (message == "The import target has a folder at the root script.py path.") return ProgramContentArguments.Error("wrongTargetType", "programId", "a program without a directory at root script.py", "root main directory", message);
        if (message is "Import requires an explicit absolute sourceFolder on the host." or "Import requires a valid absolute sourceFolder on the host." or "Import source and owner storage must not overlap.") return ProgramContentArguments.Error("invalidPath", "sourceFolder", "an absolute host source folder outside owner storage", "invalid or overlapping source", message);
        if (message == "The import source folder is missing.") return ProgramContentArguments.Error("missingTarget", "sourceFolder", "an existing host directory", "missing source", message);
        if (message is "Import has a file/folder type collision. No files were published." or "Import has ambiguous case-insensitive paths.") return ProgramContentArguments.Error("importCollision", "sourceFolder", "unambiguous compatible file and folder paths", "conflicting source entries", message);
        if (message == "A nonempty folder requires explicit recursive:true. No entries were deleted.") return ProgramContentArguments.Error("recursiveRequired", "recursive", "explicit true for a nonempty folder", "nonrecursive scope", message);
        if (message == "The main script.py cannot be renamed or deleted. Delete the whole program instead.") return ProgramContentArguments.Error("protectedPath", field, "an ordinary non-main path", "protected root main", message);
        if (message == "Case-only or unchanged renames are not supported. No files were changed.") return ProgramContentArguments.Error("invalidPath", "newRelativePath", "a distinct absent destination path", "unchanged or case-only path", message);
        if (message == "A folder cannot be moved inside itself.") return ProgramContentArguments.Error("invalidPath", "newRelativePath", "a destination outside the selected subtree", "self-descendant destination", message);
        if (message is "Export requires an explicit absolute destination on the host." or "The export destination is not a valid absolute host path.") return ProgramContentArguments.Error("invalidPath", "destination", "a valid fully qualified host destination", "invalid host destination", message);
        if (message == "The export destination must have an existing parent folder.") return ProgramContentArguments.Error("missingParent", "destination", "an existing destination parent", "missing parent", message);
        if (message == "Program export source and destination must not overlap.") return ProgramContentArguments.Error("overlappingDestination", "destination", "a new destination not overlapping the selected program source", "overlapping destination", message);
        // Reports the same fact with the message reworded rather than passed through.
        if (message == "The export destination already exists. Choose a new directory; existing content is not merged or overwritten.")
            return ProgramContentArguments.Error("nameCollision", "destination", "a new destination file or directory", "existing destination", "The export destination already exists. Choose a new destination; existing content is never merged or overwritten.");
        if (message == "Select a saved file to export, or export the complete program.") return ProgramContentArguments.Error("wrongTargetType", "relativePath", "an ordinary saved file", "directory", message);
        if (message == "A program cannot be renamed or deleted while its run is active or unsettled.") return ProgramContentArguments.Error("activeRun", "programId", "a program without an active or unsettled run", "active or unsettled run", message);
        if (message == "The saved file is not valid UTF-8 text. Binary data cannot be read as text.") return ProgramContentArguments.Error("invalidEncoding", field, "a strict UTF-8 text file", "non-UTF-8 saved bytes", message);
        // Both owner size messages share one code. The limit is 512 KiB = 524288 raw UTF-8 bytes.
        if (message is "Saved script exceeds its size limit." or "Script source must be at most 512 KiB of UTF-8 text.") return ProgramContentArguments.Error("outOfRange", field, "at most 524288 raw UTF-8 bytes", "oversized saved text", "The text exceeds 512 KiB of raw UTF-8 bytes. Use a smaller complete text file; reads and writes never truncate it.");
        if (message is "Source must be valid Unicode text." or "File paths must be valid Unicode text.") return ProgramContentArguments.Error("invalidEncoding", field, "valid Unicode text", "invalid Unicode", message);
        if (message == "Program metadata, generated caches and owner staging are protected.") return ProgramContentArguments.Error("protectedPath", field, "an ordinary program file or folder", "protected owner path", message);
        if (message == "Select an ordinary saved text file, not a folder.") return ProgramContentArguments.Error("wrongTargetType", field, "ordinary file", "directory", message);
        if (message is "Use a relative path with valid Windows file names and / separators." or "Reserved Windows device names cannot be used for program files." or "Use the full file or folder name, not a short-name alias.")
            return ProgramContentArguments.Error("invalidPath", field, "a safe program-relative path", "invalid path", message);
        // Status fallback: ProjectRequired maps to projectUnavailable on "$", AlreadyExists to
        // nameCollision, MissingSource to missingTarget, Invalid to invalidTarget. Anything else,
        // including ExecutionUnavailable, maps to storageUnavailable, even though the callers
        // still give ExecutionUnavailable a notReady outcome.
        return status == ScriptStatus.ProjectRequired
            ? ProgramContentArguments.Error("projectUnavailable", "$", "the captured current ArcGIS project", "project closed or changed", "The project changed or closed. Refresh the current project and prepare again.")
            : status == ScriptStatus.AlreadyExists
                ? ProgramContentArguments.Error("nameCollision", field, "an unused name or create target", "existing target", "That name or new target already exists. Choose another unused name or path; structural changes never overwrite or merge targets.")
                : status == ScriptStatus.MissingSource
                    ? ProgramContentArguments.Error("missingTarget", field, "an existing program and required parent or file", "missing target", "The saved program, parent folder or selected entry is missing. Refresh the listing. No operation implicitly creates missing parent folders; replace never creates a file.")
                    : status == ScriptStatus.Invalid
                        ? ProgramContentArguments.Error("invalidTarget", field, "a valid owner-supported program target", "invalid or protected target", "The program target is invalid or protected. Use an existing program and a safe /-separated path of the documented target kind; metadata, caches, staging, links and device names cannot be selected.")
                        : ProgramContentArguments.Error("storageUnavailable", field, "accessible bounded saved content", "storage unavailable", "The saved content could not be accessed safely. Check local permissions, locks, linked entries and metadata in the native application, then retry.");
    }
}
/// <summary>Derives program execution availability from an optional host resolver.</summary>
public sealed class ProgramRunActionCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider
{
    /// <summary>
    /// Null only when the parameterless constructor was used, because the other constructor rejects
    /// a null resolver.
    /// </summary>
    private readonly Func<CapabilityAvailability>? availability;
    public ProgramRunActionCapabilityProvider() { }
    public ProgramRunActionCapabilityProvider(Func<CapabilityAvailability> availabilityResolver) => availability = availabilityResolver ?? throw new ArgumentNullException(nameof(availabilityResolver));
    /// <summary>
    /// The resolver is invoked on every call, so availability follows the current host state. A
    /// null resolver, or a null return from it, reports Available.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilities() => Create(availability?.Invoke() ?? CapabilityAvailability.Available());
    /// <summary>
    /// Definitions always report Available regardless of host state, so the schema can be listed
    /// even when running is not possible.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions() => Create(CapabilityAvailability.Available());

    /// <summary>
    /// Builds a fresh one-element list on each call.
    /// </summary>
    private static IReadOnlyList<CapabilityInfo> Create(CapabilityAvailability availability) =>
    [
        new CapabilityInfo
        {
            // Must stay equal to ProgramRunActionHandler.CapabilityId, which is a separate
            // literal.
            CapabilityId = "automation.program.run",
            SchemaVersion = "2026-10-18",
            DisplayName = "Run Saved Program",
            Lane = CapabilityLane.Action,
            Risk = CapabilityRisk.ExecuteWorkflow,
            Domain = { "automation", "program" },
            ObjectType = "savedProgram",
            HostMode = { "arcgis" },
            Licenses = { "Asset", "Asset Pro", "Water", "Water Pro", "Sewer", "Sewer 2D" },
            RequiresApproval = true,
            Availability = availability,
            ArgumentSchema = ProgramRunArguments.Schema,
            Description = "Run only saved root script.py in the current open AquaTwin project through the shared native runner. Supply an explicit inputs object matching automation.program.read summary declarations; {} supplies no values. No editor autosave, caller-selected entry point, project root, or interactive input dialog. A later input() fails with reasonCode=runtimeInputUnavailable and controlled executor/API drain. Only one active/unsettled root run is allowed; authenticated Python children execute serially under that root through cooperative wait_action. Use the returned actionId with get_action_status/cancel_action and this same capabilityId. Status and results are caller-owned; native operators can inspect/Stop. Stop retains ownership until executor and child API settlement; disconnect does not cancel or authorize replay. Child AquaTwin actions require their own normal approval. Terminal result/log payloads share a 64 MiB serialized retention budget; resultAvailable=false means released observation payload, not failed execution. Registry capacity is 256 with oldest-terminal release; no run TTL.",
            Examples =
            {
                new CapabilityExample { Label = "Run a discovered program with no supplied inputs", ArgumentsJson = "{\"programId\":\"0123456789abcdef0123456789abcdef\",\"inputs\":{}}" },
                new CapabilityExample { Label = "Supply declared scalar inputs (names/types come from summary)", ArgumentsJson = "{\"programId\":\"0123456789abcdef0123456789abcdef\",\"inputs\":{\"count\":3,\"enabled\":true}}" },
            },
        },
    ];
}

/// <summary>Host-owned preparation/start boundary for saved native script execution.</summary>
public sealed class ProgramRunActionHandler : IActionJobHandler, IActionJobReleaseHandler, IDisposable
{
    public const string CapabilityId = "automation.program.run";
    /// <summary>
    /// Both dependencies are null after the parameterless constructor; Preview then answers
    /// runnerUnavailable. Run does not read them and works from the preparation carried in the
    /// authorized preview.
    /// </summary>
    private readonly ScriptLibrary? library;
    private readonly SavedProgramRunService? service;
    /// <summary>
    /// Runs keyed by action id with ordinal comparison. Run adds, GetStatus and Cancel read, and
    /// ReleaseJob and Dispose remove entries.
    /// </summary>
    private readonly ConcurrentDictionary<string, SavedProgramRun> runs = new(StringComparer.Ordinal);
    /// <summary>
    /// Zero while live and one after Dispose; read with Volatile and set with Interlocked so other
    /// threads see the change.
    /// </summary>
    private int disposed;
    public ProgramRunActionHandler() { }
    public ProgramRunActionHandler(ScriptLibrary library, SavedProgramRunService runService)
    {
        this.library = library ?? throw new ArgumentNullException(nameof(library));
        service = runService ?? throw new ArgumentNullException(nameof(runService));
    }
    public bool CanHandle(string? id) => id == CapabilityId;

    /// <summary>
    /// Argument errors are reported before runner or project availability, so malformed requests
    /// are diagnosed even without a host runner.
    /// </summary>
    public ActionResult Preview(ActionPreviewRequest request)
    {
        if (!CanHandle(request.CapabilityId)) return ActionResult.NotSupported(request.CapabilityId);
        var error = ProgramRunArguments.Parse(request.Arguments, out var programId, out var inputs);
        if (error != null) return Invalid(error);
        if (library == null || service == null || Volatile.Read(ref disposed) != 0) return ActionResult.NotReady(CapabilityId, "Saved program execution requires the current ArcGIS host runner.", new { reasonCode = "runnerUnavailable" });
        // A cancellation raises OperationCanceledException, which is not caught here; only
        // SavedProgramRunException becomes a result.
        request.CancellationToken.ThrowIfCancellationRequested();
        // The project context is captured once and handed to the preparation, so the prepared run
        // is tied to the project that was open at preview time.
        var context = library.CaptureContext();
        if (context is null) return ActionResult.NotReady(CapabilityId, "Open an AquaTwin project before preparing a program.", new { reasonCode = "projectUnavailable" });
        try
        {
            // programId is taken as non-null because Parse reported no error.
            var preparation = service.PrepareSaved(library, context, programId!, inputs, request.HostExecutionScope);
            return ActionResult.Success(CapabilityId, nameof(ProgramRunActionHandler), new ProgramRunPreview(preparation), "Preview and approve this saved root script.py and exact supplied inputs. No native buffer will be saved.");
        }
        catch (SavedProgramRunException ex) { return Failure(ex); }
    }
    /// <summary>
    /// Direct confirmation is never accepted; this capability only runs through preview followed by
    /// run.
    /// </summary>
    public ActionResult Confirm(ActionConfirmation request) => ActionResult.InvalidRequest(CapabilityId, "Use preview_action, then run_action with its confirmationToken and unchanged arguments.");

    public ActionResult Run(ActionRunRequest request)
    {
        if (!CanHandle(request.CapabilityId)) return ActionResult.NotSupported(request.CapabilityId);
        // The guard supplies both the approved preview and the authorization used to start
        // execution; any denial is returned as is.
        var denied = ActionExecutionAuthorizationGuard.Require<ProgramRunPreview>(request, CapabilityId, out var preview, out var authorization);
        if (denied != null) return denied;
        if (request.JobContext == null) return ActionResult.InvalidRequest(CapabilityId, "A host-owned action job context is required.");
        if (Volatile.Read(ref disposed) != 0) return ActionResult.NotReady(CapabilityId, "The program run generation is stopping.");
        SavedProgramRun? reservation = null;
        try
        {
            request.CancellationToken.ThrowIfCancellationRequested();
            // Reserve receives a callback that tries to start the authorization for this preview's
            // target, and it binds the job's cancellation token rather than the request token.
            reservation = preview!.Preparation.Reserve(() => authorization!.TryStart(preview.GetAuthorizationTarget(), out _), request.JobContext.CancellationToken);
            // A duplicate action id throws here, and the general catch below fails the reservation
            // before rethrowing.
            if (!runs.TryAdd(request.JobContext.ActionId, reservation)) throw new InvalidOperationException("The action identity already owns a run.");
            // Reports the job as queued; the host later starts execution through the attached
            // Launch.
            return ActionResult.JobLaunched(CapabilityId, nameof(ProgramRunActionHandler), request.JobContext, "queued", reservation.Details, "Saved program accepted; awaiting released dispatch admission.").WithWorkflowLaunch(new Launch(reservation));
        }
        catch (SavedProgramRunException ex) { reservation?.FailBeforeStart(ex); return Failure(ex); }
        catch (Exception ex) { reservation?.FailBeforeStart(ex); throw; }
    }

    public ActionResult GetStatus(ActionStatusRequest request)
    {
        // Status requires a job context whose ActionId matches the request and a run known to this
        // handler instance; otherwise it answers not found.
        if (request.JobContext is null || request.ActionId != request.JobContext.ActionId || !runs.TryGetValue(request.ActionId, out var run)) return ActionResult.InvalidRequest(CapabilityId, "Saved program action was not found in this host generation.");
        var settled = run.Settlement.IsCompleted;
        var snapshot = run.Details.Snapshot();
        // Unsettled runs report queued while the snapshot says "starting" and running otherwise.
        // Settled runs report completed, "canceled" as "cancelled", and any other state as failed;
        // a settled snapshot state of "stopped" would report failed.
        var state = !settled ? snapshot.State == "starting" ? "queued" : "running"
            : snapshot.State == "completed" ? "completed" : snapshot.State == "canceled" ? "cancelled" : "failed";
        return ActionResult.JobStatus(CapabilityId, nameof(ProgramRunActionHandler), request.ActionId, state, run.Details, snapshot.OutcomeUnknown ? "Executor terminal outcome is unknown; inspect reason and cancellation facts." : null);
    }
    /// <summary>
    /// A stop is only requested when the identity matches. The reply is always the current status,
    /// which may still be running because RequestStop does not wait for settlement.
    /// </summary>
    public ActionResult Cancel(ActionCancelRequest request)
    {
        if (request.JobContext != null && request.ActionId == request.JobContext.ActionId && runs.TryGetValue(request.ActionId, out var run))
            run.RequestStop();
        return GetStatus(new ActionStatusRequest { CapabilityId = CapabilityId, ActionId = request.ActionId, JobContext = request.JobContext });
    }
    /// <summary>
    /// Unknown ids are a no-op. The run is disposed before the settlement check, and an unsettled
    /// run stays in the dictionary after the throw. Its payload is released only once it has been
    /// removed.
    /// </summary>
    public void ReleaseJob(ActionJobContext context)
    {
        if (!runs.TryGetValue(context.ActionId, out var run)) return;
        run.Dispose();
        if (!run.Settlement.IsCompleted) throw new InvalidOperationException("Cannot release an unsettled saved program run.");
        if (runs.TryRemove(context.ActionId, out var removed)) removed.ReleasePayload();
    }
    public void Dispose()
    {
        // Refuses while any run is unsettled and leaves the disposed flag at zero. After the flag
        // is set, Preview and Run answer not ready.
        if (runs.Values.Any(run => !run.Settlement.IsCompleted)) throw new InvalidOperationException("Drain action jobs before disposing saved program execution.");
        Interlocked.Exchange(ref disposed, 1);
        // Iterates over a snapshot so entries can be removed during the loop.
        foreach (var pair in runs.ToArray()) if (runs.TryRemove(pair.Key, out var run)) { run.Dispose(); run.ReleasePayload(); }
    }

    private static ActionResult Invalid(ArgumentValidationError error) => ActionResult.InvalidRequest(CapabilityId, error.Message, error);
    /// <summary>
    /// Only invalidInputs becomes an argument error, with a path such as arguments.inputs built
    /// from the exception field. Every other reason code becomes notReady carrying that code.
    /// </summary>
    private static ActionResult Failure(SavedProgramRunException error) => error.ReasonCode == "invalidInputs"
        ? Invalid(new ArgumentValidationError { Code = error.ReasonCode, Path = $"arguments.{error.Field}", Expected = "values matching saved main input declarations", Actual = "invalid supplied inputs", Message = error.Message, Hint = "Read automation.program.read view=summary, correct inputs, then preview again." })
        : ActionResult.NotReady(CapabilityId, error.Message, new { reasonCode = error.ReasonCode });

    /// <summary>
    /// Adapter exposing the reserved run to the host's workflow launcher; each member forwards to
    /// the run.
    /// </summary>
    private sealed class Launch(SavedProgramRun run) : IAcceptedWorkflowLaunch
    {
        public Task StartAsync(CancellationToken token) => run.StartAsync(token);
        public void FailBeforeStart(Exception error) => run.FailBeforeStart(error);
        public void Dispose() => run.Dispose();
    }
}
