/*
 * Handles the "automation.program.update" capability as a preview-then-run action that changes
 * saved programs through ScriptLibrary. Preview checks the argument envelope, parses the update,
 * captures the current project context and has Prepare validate the operation and build a
 * ProgramContentUpdatePreview. Run repeats that same validation and preparation against fresh
 * state, passes the rebuilt authorization target to the execution authorization, and only then
 * calls the matching library mutation. Confirm always rejects, so the two-call preview/run order
 * is the only path to a change. After a successful change, an optional refresh callback runs, and
 * its absence or failure only changes the reported refreshed flag and message.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;
using CyneTra.Application.Scripts;

namespace AquaTwinAPI.Domain.Programs;

/// <summary>
/// The refresh callback is optional; when it is null, Run still succeeds but reports
/// refreshed=false and asks the user to refresh Scripts in the native application.
/// </summary>
public sealed class ProgramContentUpdateHandler(
    ScriptLibrary library,
    Action<ScriptProjectContext, string>? refresh = null)
    : IActionHandler
{
    /// <summary>
    /// The single capability this handler accepts; CanHandle compares it ordinally, so differently
    /// cased IDs are reported as not supported.
    /// </summary>
    public const string CapabilityId = "automation.program.update";
    /// <summary>
    /// A null library fails at construction, so every method below can call it without further
    /// checks.
    /// </summary>
    private readonly ScriptLibrary library =
        library ?? throw new ArgumentNullException(nameof(library));
    private readonly Action<ScriptProjectContext, string>? refresh = refresh;

    public bool CanHandle(string capabilityId) =>
        string.Equals(capabilityId, CapabilityId, StringComparison.Ordinal);

    /// <summary>
    /// Calls only the library's context capture and validation or preparation methods, never a
    /// commit or mutation; the definition out value from Prepare is discarded here.
    /// </summary>
    public ActionResult Preview(ActionPreviewRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (!CanHandle(request.CapabilityId))
            return ActionResult.NotSupported(request.CapabilityId);

        // Cancellation is honoured before any parsing or library access begins.
        request.CancellationToken.ThrowIfCancellationRequested();
        // A non-null envelope result rejects the argument set as a whole, before individual fields
        // are parsed.
        var envelope = ProgramContentResults.ArgumentEnvelope(request.Arguments);
        if (envelope is not null)
            return ProgramContentResults.InvalidAction(CapabilityId, envelope);

        var parsed = ProgramContentArguments.ParseUpdate(request.Arguments);
        if (!parsed.IsValid)
            return ProgramContentResults.InvalidAction(
                CapabilityId, parsed.Validation!);

        // A null context means no current project is available, which maps to a NotReady result
        // rather than a validation error.
        var context = library.CaptureContext();
        return context is null
            ? NoProject()
            : Prepare(context, parsed.Request!, out _);
    }

    /// <summary>
    /// Always refuses, whatever the request: confirmation for this capability happens through the
    /// token returned by Preview and checked in Run.
    /// </summary>
    public ActionResult Confirm(ActionConfirmation request) =>
        ActionResult.InvalidRequest(
            CapabilityId,
            "Program changes require preview_action followed by run_action with the exact arguments and returned confirmation token.");

    /// <summary>
    /// Nothing from the earlier preview is trusted directly; arguments, context and validation are
    /// all recomputed so that state changed since the preview is seen before any write.
    /// </summary>
    public ActionResult Run(ActionRunRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (!CanHandle(request.CapabilityId))
            return ActionResult.NotSupported(request.CapabilityId);
        // A non-null gate is returned unchanged; otherwise the guard supplies the authorization
        // object whose TryStart call below must succeed before any mutation.
        var gate = ActionExecutionAuthorizationGuard.Require<
            ProgramContentUpdatePreview>(
            request, CapabilityId, out var preview, out var authorization);
        if (gate is not null)
            return gate;

        request.CancellationToken.ThrowIfCancellationRequested();
        var envelope = ProgramContentResults.ArgumentEnvelope(request.Arguments);
        if (envelope is not null)
            return ProgramContentResults.InvalidAction(CapabilityId, envelope);
        var parsed = ProgramContentArguments.ParseUpdate(request.Arguments);
        if (!parsed.IsValid)
            return ProgramContentResults.InvalidAction(
                CapabilityId, parsed.Validation!);

        // The context is captured again, so ProjectIdentity in the rebuilt preview reflects the
        // project's state at run time, including its ContextRevision.
        var context = library.CaptureContext();
        if (context is null) return NoProject();
        var arguments = parsed.Request!;
        // This overload also yields the validated definition, reused by createFolder and
        // renamePath, and the prepared import, committed by importFolder.
        var prepared = Prepare(context, arguments, out var definition, out var import);
        // Any Prepare failure, such as a program that no longer validates, is returned as is with
        // no write attempted.
        if (prepared.Outcome != "success") return prepared;
        // On success Prepare always places a ProgramContentUpdatePreview in the payload, so this
        // cast matches what Prepare builds.
        var update = (ProgramContentUpdatePreview)prepared.Payload!;
        // The target handed to TryStart is rebuilt from current arguments and project state rather
        // than taken from the stored preview; a refusal becomes NotReady carrying the reason it
        // reports.
        if (!authorization.TryStart(
                ((IExecutionAuthorizationTarget)update).GetAuthorizationTarget(),
                out var reason))
            return ActionResult.NotReady(CapabilityId, reason);
        // A last cancellation check sits after authorization starts and immediately before the
        // library call that changes saved data.
        request.CancellationToken.ThrowIfCancellationRequested();
        ScriptResult<ScriptDefinition> result;
        ScriptImportReport? importReport = null;
        // Each case calls the mutation matching the validator Prepare used for that operation; the
        // default branch performs the external path rename.
        switch (arguments.Operation)
        {
            case "importFolder":
                // Commits the import object prepared during this Run call, then wraps the report's
                // program in a Valid ScriptResult so the shared success path below can handle it.
                var committed = library.CommitFolderImport(import!);
                if (!committed.Succeeded)
                    return ProgramContentResults.ImportFailure(committed);
                importReport = committed.Value;
                result = new(ScriptStatus.Valid, importReport.Program,
                    committed.Message, committed.Warnings);
                break;
            case "createProgram":
                result = library.Create(context, arguments.Name!);
                break;
            case "writeText":
                result = library.WriteText(context, arguments.ProgramId!,
                    arguments.RelativePath!, arguments.Mode!, arguments.Text!);
                break;
            case "renameProgram":
                result = library.Rename(context, arguments.ProgramId!, arguments.Name!);
                break;
            case "duplicateProgram":
                result = library.Duplicate(context, arguments.ProgramId!);
                break;
            // The folder-creation and path-rename calls return no program definition, so the
            // result reuses the definition validated in Prepare with an empty message and no
            // warnings.
            case "createFolder":
                var created = library.CreateFolder(
                    context, arguments.ProgramId!, arguments.RelativePath!);
                if (!created.Succeeded)
                    return ProgramContentResults.OwnerActionFailure(
                        created, "relativePath", CapabilityId);
                result = new(ScriptStatus.Valid, definition!, string.Empty, []);
                break;
            default:
                var renamed = library.RenamePathExternal(
                    context, arguments.ProgramId!, arguments.RelativePath!,
                    arguments.NewRelativePath!);
                if (!renamed.Succeeded)
                    return ProgramContentResults.OwnerActionFailure(
                        renamed, "relativePath", CapabilityId);
                result = new(ScriptStatus.Valid, definition!, string.Empty, []);
                break;
        }
        // The field blamed for a failed mutation comes from Field, for example "name" for a failed
        // renameProgram.
        if (!result.Succeeded)
            return ProgramContentResults.OwnerActionFailure(
                result, Field(arguments), CapabilityId);
        // notified is true only when a callback exists and returns normally; a throwing callback
        // is swallowed so an already saved change is never reported as failed.
        var notified = refresh is not null;
        try { refresh?.Invoke(context, result.Value.ScriptId); }
        catch (Exception) { notified = false; }
        // textByteCount is null here when no text was sent, whereas the preview records 0; when an
        // import reports CleanupComplete == false, its commit message is put in front of the
        // completion sentence.
        return ActionResult.Success(
            CapabilityId,
            nameof(ProgramContentUpdateHandler),
            new
            {
                operation = arguments.Operation,
                program = ProgramContentResults.Metadata(result.Value),
                relativePath = arguments.RelativePath,
                newRelativePath = arguments.NewRelativePath,
                mode = arguments.Mode,
                textByteCount = arguments.Text is null
                    ? (int?)null
                    : Encoding.UTF8.GetByteCount(arguments.Text),
                refreshed = notified,
                importMode = arguments.ImportMode,
                importSummary = importReport?.Summary,
                publication = importReport?.Publication,
                cleanupComplete = importReport?.CleanupComplete,
                recoveryDirectory = importReport?.RecoveryDirectory,
                retainedDirectories = importReport?.RetainedDirectories,
            },
            (importReport?.CleanupComplete == false ? result.Message + " " : "")
            + (notified
                ? "The saved program change completed."
                : "The saved change completed. Refresh Scripts in the native application to update its view."));
    }

    /// <summary>
    /// Convenience overload for callers that do not need the prepared folder import.
    /// </summary>
    private ActionResult Prepare(
        ScriptProjectContext context,
        ProgramContentUpdateArguments arguments,
        out ScriptDefinition? definition)
    {
        ScriptFolderImport? ignored;
        return Prepare(context, arguments, out definition, out ignored);
    }

    /// <summary>
    /// Validates the operation through its owner-side library method and produces the preview
    /// payload; definition stays null for createProgram and importFolder, and import is set only
    /// for importFolder.
    /// </summary>
    private ActionResult Prepare(
        ScriptProjectContext context,
        ProgramContentUpdateArguments arguments,
        out ScriptDefinition? definition,
        out ScriptFolderImport? import)
    {
        // Both outs are cleared first so every early failure return leaves them null.
        definition = null;
        import = null;
        string name;
        // Kind defaults to "program"; writeText sets "file", and the rename, folder, path and
        // duplicate branch takes the kind reported by the library.
        string kind = "program";
        if (arguments.Operation == "importFolder")
        {
            var request = library.PrepareFolderImport(
                context, arguments.SourceFolder!, arguments.ImportMode!,
                arguments.Name, arguments.ProgramId);
            // A Partial status is attributed to the programId argument; any other failure is
            // attributed to sourceFolder.
            if (!request.Succeeded)
                return ProgramContentResults.OwnerActionFailure(
                    request, request.Status == ScriptStatus.Partial
                        ? "programId"
                        : "sourceFolder", CapabilityId);
            import = request.Value;
            // For imports the displayed name comes from the prepared import, not directly from the
            // Name argument.
            name = import.Name;
        }
        else if (arguments.Operation == "createProgram")
        {
            var validation = library.ValidateProgramCreation(context, arguments.Name!);
            if (!validation.Succeeded)
                return ProgramContentResults.OwnerActionFailure(
                    validation, "name", CapabilityId);
            name = validation.Value;
        }
        else if (arguments.Operation == "writeText")
        {
            var validation = library.ValidateTextWrite(
                context, arguments.ProgramId!, arguments.RelativePath!,
                arguments.Mode!, arguments.Text!);
            if (!validation.Succeeded)
                return ProgramContentResults.OwnerActionFailure(
                    validation, "relativePath", CapabilityId);
            definition = validation.Value;
            name = definition.Name;
            kind = "file";
        }
        else
        {
            // Selects the validator by operation: renameProgram, createFolder and renamePath each
            // have their own, and any other operation reaching this branch is validated as a
            // duplicate.
            var validation = arguments.Operation == "renameProgram"
                ? library.ValidateProgramRename(
                    context, arguments.ProgramId!, arguments.Name!)
                : arguments.Operation == "createFolder"
                    ? library.ValidateFolderCreation(
                        context, arguments.ProgramId!, arguments.RelativePath!)
                    : arguments.Operation == "renamePath"
                        ? library.ValidateExternalPathRename(
                            context, arguments.ProgramId!,
                            arguments.RelativePath!, arguments.NewRelativePath!)
                        : library.ValidateProgramDuplicate(
                            context, arguments.ProgramId!);
            if (!validation.Succeeded)
                return ProgramContentResults.OwnerActionFailure(
                    validation, Field(arguments), CapabilityId);
            definition = validation.Value.Definition;
            // A rename shows the requested new name; the other operations show the existing
            // program's name from its definition.
            name = arguments.Operation == "renameProgram"
                ? arguments.Name!
                : definition.Name;
            kind = validation.Value.Kind;
        }

        // Text is represented by its UTF-8 byte count and uppercase hex SHA-256, so "é" counts as
        // 2 bytes; ProjectIdentity hashes the JSON of DataRoot, ProjectKey and ContextRevision, so
        // a new revision yields a different identity and a different authorization target.
        var prepared = new ProgramContentUpdatePreview
        {
            Operation = arguments.Operation,
            ProgramId = arguments.ProgramId,
            Name = name,
            ImportMode = arguments.ImportMode,
            SourceFolder = arguments.SourceFolder,
            SourceIdentity = import?.SourceIdentity,
            TargetIdentity = import?.TargetIdentity,
            ImportSummary = import?.Summary,
            ImportScopeSha256 = import?.ScopeSha256,
            RelativePath = arguments.RelativePath,
            NewRelativePath = arguments.NewRelativePath,
            Kind = kind,
            Mode = arguments.Mode,
            TextByteCount = arguments.Text is null
                ? 0 : Encoding.UTF8.GetByteCount(arguments.Text),
            TextSha256 = arguments.Text is null
                ? null : Convert.ToHexString(
                    SHA256.HashData(Encoding.UTF8.GetBytes(arguments.Text))),
            ProjectIdentity = Convert.ToHexString(SHA256.HashData(
                JsonSerializer.SerializeToUtf8Bytes(new
                {
                    context.DataRoot,
                    context.ProjectKey,
                    context.ContextRevision,
                }))),
            Effect = arguments.Operation switch
            {
                "createProgram" =>
                    "Create a new saved program and empty root script.py; no execution.",
                "importFolder" =>
                    (arguments.ImportMode == "createNew"
                        ? "Import the folder contents into a new host-issued program; select the next case-insensitive numbered name at commit."
                        : "Overlay the folder contents into the exact existing program. Overwrite matching files, preserve unmatched files and protected metadata. Retain native buffers and invalidate old bindings.")
                    + " No execution. Counts describe current complete inspection; overwrite samples are bounded."
                    + " Approval binds the complete relative-path/type and overwrite scope, including entries outside samples."
                    + " Preview does not freeze source bytes: ordinary bytes may change before staging within the same scope."
                    + " Replaced source/target identities or changed path/overwrite scope require fresh approval.",
                "renameProgram" =>
                    "Rename the saved program without changing its identity or saved contents.",
                "createFolder" =>
                    "Create one absent folder under the existing approved parent; no implicit parents.",
                "renamePath" =>
                    "Move the selected saved file or folder to the exact absent path within this program. Invalidate old bindings while retaining editor buffers; no overwrite, merge or autosave.",
                "duplicateProgram" =>
                    "Create an independent copy of saved program bytes and empty directories with a new host ID and an owner-generated Copy name selected at commit. Dirty editor buffers and generated cache/staging are excluded.",
                _ => arguments.Mode == "upsert"
                    ? "Create or replace the saved text at the exact approved program-relative path. No parent creation or editor autosave."
                    : arguments.Mode == "create"
                        ? "Create the saved text at the exact absent path. No overwrite or parent creation."
                        : "Replace the existing saved text at the exact approved path. No creation or editor autosave.",
            },
        };
        // The preview itself is returned as the success payload; the message tells the caller to
        // run with the exact same arguments and the returned token.
        return ActionResult.Success(
            CapabilityId, nameof(ProgramContentUpdateHandler), prepared,
            "Review this saved-program change, then use the returned exact-argument confirmation token. The complete canonical preview must fit 256 KiB, including text escaping and host context.");
    }

    /// <summary>
    /// Maps an operation to the argument blamed for failures: createProgram and renameProgram give
    /// "name", duplicateProgram gives "programId", and writeText, createFolder and renamePath fall
    /// through to "relativePath".
    /// </summary>
    private static string Field(ProgramContentUpdateArguments arguments) =>
        arguments.Operation is "createProgram" or "renameProgram" ? "name"
        : arguments.Operation == "duplicateProgram" ? "programId" : "relativePath";

    /// <summary>
    /// Returned wherever CaptureContext yields null; the payload's required code names the missing
    /// precondition.
    /// </summary>
    private static ActionResult NoProject()
    {
        return ActionResult.NotReady(
            CapabilityId,
            "Open the current AquaTwin project in ArcGIS Pro before changing saved programs.",
            new { required = "currentProjectRequired" });
    }
}

/// <summary>
/// Carries the previewed change; init-only fields are set once by Prepare, while the confirmation
/// token, expiry and execution envelope are assigned only through the explicit interface method.
/// </summary>
public sealed class ProgramContentUpdatePreview
    : IExecutionAuthorizationTarget
{
    public string Operation { get; init; } = string.Empty;
    public string? ProgramId { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? RelativePath { get; init; }
    public string? NewRelativePath { get; init; }
    public string Kind { get; init; } = string.Empty;
    public string? Mode { get; init; }
    public string? ImportMode { get; init; }
    public string? SourceFolder { get; init; }
    public string? SourceIdentity { get; init; }
    public string? TargetIdentity { get; init; }
    /// <summary>
    /// ImportSummary is returned to the caller for review but is not part of the authorization
    /// target; the scope hash is what binds the import scope.
    /// </summary>
    public ScriptImportSummary? ImportSummary { get; init; }
    public string? ImportScopeSha256 { get; init; }
    public int TextByteCount { get; init; }
    public string? TextSha256 { get; init; }
    public string ProjectIdentity { get; init; } = string.Empty;
    public string Effect { get; init; } = string.Empty;
    /// <summary>
    /// Private setters mean these three values can only be written through
    /// SetExecutionAuthorization.
    /// </summary>
    public string ConfirmationToken { get; private set; } = string.Empty;
    public DateTimeOffset ExpiresAt { get; private set; }
    public ExecutionPreviewEnvelope ExecutionPreview { get; private set; } = null!;
    /// <summary>
    /// Includes every descriptive field except ImportSummary, and none of the token, expiry or
    /// envelope, so the approved target depends only on the requested change and project identity,
    /// never on raw text or issued credentials.
    /// </summary>
    object IExecutionAuthorizationTarget.GetAuthorizationTarget() =>
        new
        {
            Operation, ProgramId, Name,
            RelativePath, NewRelativePath, Kind, Mode,
            TextByteCount, TextSha256, ProjectIdentity, Effect, ImportMode,
            SourceFolder, SourceIdentity, TargetIdentity, ImportScopeSha256,
        };
    /// <summary>
    /// Assigns envelope, token and expiry together in one tuple assignment.
    /// </summary>
    void IExecutionAuthorizationTarget.SetExecutionAuthorization(
        ExecutionPreviewEnvelope executionPreview, string confirmationToken,
        DateTimeOffset expiresAt) =>
        (ExecutionPreview, ConfirmationToken, ExpiresAt) =
            (executionPreview, confirmationToken, expiresAt);
}
