/*
 * Previews and runs the deletion or export of a saved program, or of one path inside it, in the
 * current project's script library. Each handler parses and checks its arguments the same way in
 * Preview and Run. It then calls Prepare, which has the library validate the target and builds a
 * ProgramStructuralPreview from the operation, its effect text and a hash of the project context.
 * Run first needs an authorization from ActionExecutionAuthorizationGuard, prepares again from
 * current state, and changes files only after TryStart accepts the recomputed target. Confirm
 * always refuses, and deletion replies are built by ProgramStructuralResults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;
using CyneTra.Application.Scripts;

namespace AquaTwinAPI.Domain.Programs;

/// <summary>
/// Serializable deletion summary. The Never condition writes RemainingEntryCount even when it is
/// null, so a null count is not dropped by a serializer set to skip nulls.
/// </summary>
public sealed record ProgramStructuralDeletionReport(bool Completed, long RemovedEntryCount,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.Never)] long? RemainingEntryCount,
    bool RemainingCountComplete, IReadOnlyList<string> RemovedPaths, IReadOnlyList<string> RemainingPaths, bool PathsTruncated,
    string RemainingLocationKind, string RecoveryRelativePath);

/// <summary>
/// Describes one previewed delete or export. The init properties form the reviewed scope, while the
/// token, expiry and envelope can only be set through the explicit SetExecutionAuthorization
/// implementation.
/// </summary>
public sealed class ProgramStructuralPreview : IExecutionAuthorizationTarget
{
    public string Operation { get; init; } = string.Empty;
    public string Target { get; init; } = string.Empty;
    public string ProgramId { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string Kind { get; init; } = string.Empty;
    public string RelativePath { get; init; } = string.Empty;
    public bool? Recursive { get; init; }
    public string Destination { get; init; } = string.Empty;
    public string ProjectIdentity { get; init; } = string.Empty;
    public string Effect { get; init; } = string.Empty;
    public string ConfirmationToken { get; private set; } = string.Empty;
    public DateTimeOffset ExpiresAt { get; private set; }
    public ExecutionPreviewEnvelope? ExecutionPreview { get; private set; }

    /// <summary>
    /// ProjectIdentity is the uppercase hex SHA-256 of the JSON for DataRoot, ProjectKey and
    /// ContextRevision, which gives 64 characters. A change to any of the three, such as a new
    /// ContextRevision, gives a different identity and so a different authorization target between
    /// preview and run.
    /// </summary>
    internal static ProgramStructuralPreview Create(string operation, string target, ScriptProgramTarget selected,
        ScriptProjectContext context, bool? recursive, string effect) => new()
    {
        Operation = operation, Target = target, ProgramId = selected.Definition.ScriptId, Name = selected.Definition.Name,
        Kind = selected.Kind, RelativePath = selected.RelativePath, Destination = selected.Destination, Recursive = recursive,
        Effect = effect, ProjectIdentity = Convert.ToHexString(SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(
            new { context.DataRoot, context.ProjectKey, context.ContextRevision })))
    };

    /// <summary>
    /// Run passes this object to TryStart. It holds the descriptive fields only, not the token,
    /// expiry or envelope, which are filled after authorization.
    /// </summary>
    object IExecutionAuthorizationTarget.GetAuthorizationTarget() => new { Operation, Target, ProgramId, Name, Kind, RelativePath, Recursive, Destination, ProjectIdentity, Effect };
    /// <summary>
    /// The only writer of the three private-set properties.
    /// </summary>
    void IExecutionAuthorizationTarget.SetExecutionAuthorization(ExecutionPreviewEnvelope executionPreview, string confirmationToken, DateTimeOffset expiresAt)
    { ExecutionPreview = executionPreview; ConfirmationToken = confirmationToken; ExpiresAt = expiresAt; }
}

internal static class ProgramStructuralResults
{
    /// <summary>
    /// Returned whenever CaptureContext yields null, for both delete and export.
    /// </summary>
    internal static ActionResult NoProject(string capability) => ActionResult.NotReady(capability,
        "Open the current AquaTwin project in ArcGIS Pro before changing or exporting saved programs.", new { reason = "currentProjectRequired" });
    /// <summary>
    /// Used by both handlers' Confirm, so the separate confirm step never performs an action.
    /// </summary>
    internal static ActionResult RequireFlow(string capability) => ActionResult.InvalidRequest(capability,
        "Program actions require preview_action followed by run_action with the exact arguments and returned confirmation token.");

    /// <summary>
    /// Callers reach this only with a non-null Value. Completion needs both a succeeded result and
    /// a completed report. The detailed payload is tried first; if Fits rejects it at 4194304, the
    /// payload is rebuilt without path lists.
    /// </summary>
    internal static ActionResult Deletion(ScriptResult<ScriptDeletionReport> result, ProgramStructuralDeleteArguments arguments, bool refreshScheduled)
    {
        var report = result.Value!;
        var completed = result.Succeeded && report.Completed;
        var detailed = Status(Payload(report, arguments, refreshScheduled, true, completed), completed);
        return ProgramContentResults.Fits(detailed, 4194304) ? detailed : Status(Payload(report, arguments, refreshScheduled, false, completed), completed);
    }
    /// <summary>
    /// Status is completed, else partialDeletion when any entry was removed, else deletionFailed;
    /// for example an incomplete report with RemovedEntryCount 3 gives partialDeletion. Without
    /// paths, both lists are empty and PathsTruncated is forced to true, so readers know the lists
    /// were cut.
    /// </summary>
    private static object Payload(ScriptDeletionReport report, ProgramStructuralDeleteArguments arguments,
        bool refreshScheduled, bool includePaths, bool completed) => new
    {
        status = completed ? "completed" : report.RemovedEntryCount > 0 ? "partialDeletion" : "deletionFailed",
        arguments.Target, arguments.ProgramId, arguments.RelativePath,
        Recursive = arguments.Target == "path" ? arguments.Recursive : (bool?)null, refreshScheduled,
        report = new ProgramStructuralDeletionReport(completed, report.RemovedEntryCount, report.RemainingEntryCount,
            report.RemainingCountComplete, includePaths ? report.RemovedPaths : Array.Empty<string>(),
            includePaths ? report.RemainingPaths : Array.Empty<string>(), report.PathsTruncated || !includePaths,
            report.RemainingLocationKind, report.RecoveryRelativePath)
    };
    /// <summary>
    /// Both outcomes carry the payload; an incomplete deletion is reported as NotReady rather than
    /// as an invalid request.
    /// </summary>
    private static ActionResult Status(object payload, bool completed) => completed
        ? ActionResult.Success(ProgramStructuralDeleteHandler.CapabilityId, nameof(ProgramStructuralDeleteHandler), payload,
            "The approved saved deletion completed. Editor buffers were retained; affected bindings are invalid.")
        : ActionResult.NotReady(ProgramStructuralDeleteHandler.CapabilityId,
            "Deletion did not fully complete. Inspect the reported remaining location and count completeness before retrying. Removed entries were not restored transactionally; editor buffers were retained.",
            payload);
}

/// <summary>
/// Deletes a whole saved program or one path in it, after preview and authorization.
/// </summary>
public sealed class ProgramStructuralDeleteHandler : IActionHandler
{
    public const string CapabilityId = "automation.program.delete";
    private readonly ScriptLibrary library;
    /// <summary>
    /// Optional callback run after a deletion with the context and program id; its presence decides
    /// refreshScheduled.
    /// </summary>
    private readonly Action<ScriptProjectContext, string?>? refresh;
    public ProgramStructuralDeleteHandler(ScriptLibrary library, Action<ScriptProjectContext, string?>? refresh = null)
    { this.library = library ?? throw new ArgumentNullException(nameof(library)); this.refresh = refresh; }
    public bool CanHandle(string capabilityId) => string.Equals(capabilityId, CapabilityId, StringComparison.Ordinal);

    /// <summary>
    /// The argument envelope is checked before parsing, and parsing before the context is captured,
    /// so malformed input is refused even when no project is open.
    /// </summary>
    public ActionResult Preview(ActionPreviewRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (!CanHandle(request.CapabilityId)) return ActionResult.NotSupported(request.CapabilityId);
        request.CancellationToken.ThrowIfCancellationRequested();
        var envelope = ProgramContentResults.ArgumentEnvelope(request.Arguments);
        if (envelope != null) return ProgramContentResults.InvalidAction(CapabilityId, envelope);
        var parsed = ProgramStructuralArguments.ParseDelete(request.Arguments);
        if (!parsed.IsValid) return ProgramContentResults.InvalidAction(CapabilityId, parsed.Validation);
        var context = library.CaptureContext();
        return context is null ? ProgramStructuralResults.NoProject(CapabilityId) : Prepare(context, parsed.Request!);
    }
    /// <summary>
    /// Always refuses; see RequireFlow.
    /// </summary>
    public ActionResult Confirm(ActionConfirmation request) => ProgramStructuralResults.RequireFlow(CapabilityId);

    /// <summary>
    /// The authorization guard runs before any parsing, so an unauthorized request learns nothing
    /// about the arguments or project.
    /// </summary>
    public ActionResult Run(ActionRunRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (!CanHandle(request.CapabilityId)) return ActionResult.NotSupported(request.CapabilityId);
        var authorization = ActionExecutionAuthorizationGuard.Require<ProgramStructuralPreview>(request, CapabilityId,
            out _, out var execution); if (authorization != null) return authorization;
        request.CancellationToken.ThrowIfCancellationRequested();
        var envelope = ProgramContentResults.ArgumentEnvelope(request.Arguments);
        if (envelope != null) return ProgramContentResults.InvalidAction(CapabilityId, envelope);
        var parsed = ProgramStructuralArguments.ParseDelete(request.Arguments);
        if (!parsed.IsValid) return ProgramContentResults.InvalidAction(CapabilityId, parsed.Validation);
        var context = library.CaptureContext();
        if (context is null) return ProgramStructuralResults.NoProject(CapabilityId);
        var arguments = parsed.Request!;
        // Preparing again against the fresh context repeats the library validation on current
        // state, and its preview supplies the route that authorization must accept.
        var prepared = Prepare(context, arguments);
        if (prepared.Outcome != "success") return prepared;
        var route = ((IExecutionAuthorizationTarget)prepared.Payload!).GetAuthorizationTarget();
        // A rejected start returns NotReady with the guard's message and leaves the library
        // untouched.
        if (!execution.TryStart(route, out var message)) return ActionResult.NotReady(CapabilityId, message!);
        // Last cancellation check; once the library call begins, the deletion is not cancelled
        // here.
        request.CancellationToken.ThrowIfCancellationRequested();
        var result = arguments.Target == "program" ? library.DeleteProgramExternal(context, arguments.ProgramId)
            : library.DeletePathExternal(context, arguments.ProgramId, arguments.RelativePath, arguments.Recursive);
        // Only a missing report counts as an owner failure. A report with Succeeded false still
        // goes to Deletion, so partial removals are reported.
        if (result.Value is null) return ProgramContentResults.OwnerActionFailure(result, Field(arguments), CapabilityId);
        // The refresh runs after the deletion is done; an exception from it is swallowed and only
        // turns refreshScheduled to false, so the deletion result is still returned.
        var refreshScheduled = refresh is not null;
        try { refresh?.Invoke(context, arguments.ProgramId); }
        catch (Exception) { refreshScheduled = false; /* deletion already committed */ }
        return ProgramStructuralResults.Deletion(result, arguments, refreshScheduled);
    }
    /// <summary>
    /// Validation comes from the library, and its selected target feeds the preview. The effect
    /// text has three cases: a whole program, a recursive path, or a non-recursive path limited to
    /// a file or an empty folder.
    /// </summary>
    private ActionResult Prepare(ScriptProjectContext context, ProgramStructuralDeleteArguments arguments)
    {
        var result = arguments.Target == "program" ? library.ValidateProgramDeletion(context, arguments.ProgramId)
            : library.ValidatePathDeletion(context, arguments.ProgramId, arguments.RelativePath, arguments.Recursive);
        if (!result.Succeeded) return ProgramContentResults.OwnerActionFailure(result, Field(arguments), CapabilityId);
        var effect = arguments.Target == "program"
            ? "Permanently remove this entire saved program. No trash or undo is promised. Retain editor buffers and invalidate affected bindings."
            : arguments.Recursive ? "Permanently remove the selected saved entry and its entire subtree, including children added after preview. Retain editor buffers; no autosave, trash or undo."
            : "Permanently remove the selected saved file or empty folder only. Refuse a nonempty folder at execution and commit. Retain editor buffers; no autosave, trash or undo.";
        // Recursive is kept only for path targets; program targets record null.
        return ActionResult.Success(CapabilityId, nameof(ProgramStructuralDeleteHandler),
            ProgramStructuralPreview.Create("delete", arguments.Target, result.Value!, context, arguments.Target == "path" ? arguments.Recursive : null, effect),
            "Review the selected deletion scope. Partial filesystem failure can leave a bounded recovery report; deletion is not transactional.");
    }
    /// <summary>
    /// Names the argument to blame in owner failures: programId for program targets, relativePath
    /// otherwise.
    /// </summary>
    private static string? Field(ProgramStructuralDeleteArguments arguments) => arguments.Target == "program" ? "programId" : "relativePath";
}

/// <summary>
/// Copies a saved program or a single file to a new destination, after preview and authorization.
/// </summary>
public sealed class ProgramStructuralExportHandler : IActionHandler
{
    public const string CapabilityId = "automation.program.export";
    private readonly ScriptLibrary library;
    public ProgramStructuralExportHandler(ScriptLibrary library) => this.library = library ?? throw new ArgumentNullException(nameof(library));
    public bool CanHandle(string capabilityId) => string.Equals(capabilityId, CapabilityId, StringComparison.Ordinal);

    public ActionResult Preview(ActionPreviewRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (!CanHandle(request.CapabilityId)) return ActionResult.NotSupported(request.CapabilityId);
        request.CancellationToken.ThrowIfCancellationRequested();
        var envelope = ProgramContentResults.ArgumentEnvelope(request.Arguments);
        if (envelope != null) return ProgramContentResults.InvalidAction(CapabilityId, envelope);
        var parsed = ProgramStructuralArguments.ParseExport(request.Arguments);
        if (!parsed.IsValid) return ProgramContentResults.InvalidAction(CapabilityId, parsed.Validation);
        var context = library.CaptureContext();
        return context is null ? ProgramStructuralResults.NoProject(CapabilityId) : Prepare(context, parsed.Request!);
    }
    public ActionResult Confirm(ActionConfirmation request) => ProgramStructuralResults.RequireFlow(CapabilityId);

    /// <summary>
    /// Follows the same guard, parse, context and re-prepare order as the delete Run.
    /// </summary>
    public ActionResult Run(ActionRunRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (!CanHandle(request.CapabilityId)) return ActionResult.NotSupported(request.CapabilityId);
        var authorization = ActionExecutionAuthorizationGuard.Require<ProgramStructuralPreview>(request, CapabilityId,
            out _, out var execution); if (authorization != null) return authorization;
        request.CancellationToken.ThrowIfCancellationRequested();
        var envelope = ProgramContentResults.ArgumentEnvelope(request.Arguments);
        if (envelope != null) return ProgramContentResults.InvalidAction(CapabilityId, envelope);
        var parsed = ProgramStructuralArguments.ParseExport(request.Arguments);
        if (!parsed.IsValid) return ProgramContentResults.InvalidAction(CapabilityId, parsed.Validation);
        var context = library.CaptureContext();
        if (context is null) return ProgramStructuralResults.NoProject(CapabilityId);
        var arguments = parsed.Request!;
        var prepared = Prepare(context, arguments);
        if (prepared.Outcome != "success") return prepared;
        var preview = (ProgramStructuralPreview)prepared.Payload!;
        var route = ((IExecutionAuthorizationTarget)preview).GetAuthorizationTarget();
        if (!execution.TryStart(route, out var message)) return ActionResult.NotReady(CapabilityId, message!);
        request.CancellationToken.ThrowIfCancellationRequested();
        // The destination comes from the preview built out of the library's validated target, not
        // straight from the raw arguments.
        var result = arguments.Target == "program"
            ? library.ExportProgram(context, arguments.ProgramId, preview.Destination)
            : library.ExportFile(context, arguments.ProgramId, arguments.RelativePath, preview.Destination);
        // A failure is mapped to the source argument or to destination by FailureField.
        if (!result.Succeeded) return ProgramContentResults.OwnerActionFailure(result, FailureField(arguments, result.Status), CapabilityId);
        return ActionResult.Success(CapabilityId, nameof(ProgramStructuralExportHandler), new
            { arguments.Target, arguments.ProgramId, arguments.RelativePath, preview.Destination, exported = true },
            "The selected saved bytes were exported to the approved new destination. Editor buffers were not saved or reloaded.");
    }
    /// <summary>
    /// NotFound blames the source, programId or relativePath by target; any other status blames
    /// destination. For example, an AlreadyExists status on a file export would point at
    /// destination.
    /// </summary>
    private static string? FailureField(ProgramStructuralExportArguments arguments, ScriptStatus status) =>
        status == ScriptStatus.NotFound ? (arguments.Target == "program" ? "programId" : "relativePath") : "destination";
    /// <summary>
    /// Validation takes the destination as well, so a bad destination fails here in both preview
    /// and run. Recursive is always null for exports.
    /// </summary>
    private ActionResult Prepare(ScriptProjectContext context, ProgramStructuralExportArguments arguments)
    {
        var result = arguments.Target == "program"
            ? library.ValidateProgramExport(context, arguments.ProgramId, arguments.Destination)
            : library.ValidateFileExport(context, arguments.ProgramId, arguments.RelativePath, arguments.Destination);
        if (!result.Succeeded) return ProgramContentResults.OwnerActionFailure(result, FailureField(arguments, result.Status), CapabilityId);
        var effect = arguments.Target == "program"
            ? "Copy saved program bytes and empty directories into this new destination directory, excluding owner metadata/cache/staging. No overwrite, parent creation or editor autosave."
            : "Copy only this ordinary saved file, including binary bytes, to this new destination file. No dependency collection, overwrite, parent creation or editor autosave.";
        return ActionResult.Success(CapabilityId, nameof(ProgramStructuralExportHandler),
            ProgramStructuralPreview.Create("export", arguments.Target, result.Value!, context, null, effect),
            "Review the exact saved target and absolute export destination. Saved contents are read at execution; this preview is not a source snapshot.");
    }
}
