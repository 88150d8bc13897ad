/*
 * Keeps a library of .ipynb notebooks (nbformat 4) in per-notebook folders under
 * DataRoot/Automation/Notebooks. Each folder is named by a lowercase 32-hex GUID and holds
 * metadata.json plus a main notebook file. Every public operation runs through Access, which takes
 * a lock per DataRoot, checks that the caller's captured project context still matches the live
 * one, and turns ScriptFault and I/O or JSON errors into failed ScriptResult values. Create,
 * import, duplicate and export build a hidden ".create-" staging folder, re-validate it, then move
 * it into place. Rename and repair swap metadata in through a temporary file and File.Replace, and
 * copies compare before-and-after PreflightTree fingerprints of their source.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using CyneTra.Application.Scripts;

namespace CyneTra.Application.Notebooks;

/// <summary>Owned, validated Notebook library inside a captured project context.</summary>
public sealed class NotebookLibrary
{
    /// <summary>
    /// 128 &lt;&lt; 20 is 134,217,728 bytes. The cap applies both to byte arrays passed to Create
    /// and to the length of any main notebook file that is validated.
    /// </summary>
    public const int NotebookByteLimit = 128 << 20; // 128 MiB
    /// <summary>
    /// Holds one lock object per DataRoot, keyed case-insensitively so that roots differing only in
    /// letter case share a lock. The field is static, so separate NotebookLibrary instances on the
    /// same root also serialize with each other.
    /// </summary>
    private static readonly ConcurrentDictionary<string, object> Gates = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Gives camelCase property names in metadata.json, and the same options are used for writing
    /// and reading.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };
    /// <summary>
    /// Supplies the live project context. RequireCurrent compares each caller's captured context
    /// against a fresh result from this delegate.
    /// </summary>
    private readonly Func<ScriptProjectContext> currentContext;
    /// <summary>
    /// Used only for DeleteTree in Delete and RemoveTree during staging cleanup.
    /// </summary>
    private readonly ScriptStore files = new();

    /// <summary>
    /// Without an explicit delegate, the live context comes from a new ScriptLibrary's
    /// CaptureContext.
    /// </summary>
    public NotebookLibrary() : this(new ScriptLibrary().CaptureContext) { }
    public NotebookLibrary(Func<ScriptProjectContext> currentContext) => this.currentContext = currentContext;

    public ScriptProjectContext CaptureContext() => currentContext();
    /// <summary>
    /// For example, a DataRoot of "D:\Data" gives "D:\Data\Automation\Notebooks".
    /// </summary>
    private static string Root(ScriptProjectContext context) => Path.Combine(context.DataRoot, "Automation", "Notebooks");

    private void RequireCurrent(ScriptProjectContext context)
    {
        // This check runs on entry to the lock and again right before commits, so a project switch
        // during a long copy aborts the operation before anything is published.
        if (!context.Matches(currentContext()))
            throw new ScriptFault(ScriptStatus.ProjectUnavailable, "The project changed or closed. Refresh Notebooks and try again.");
    }

    /// <summary>
    /// A null context fails as ProjectUnavailable before any lock is taken. The action runs
    /// entirely inside the per-root lock, including caller callbacks such as the one in
    /// WithProjectCopyRoots. Exceptions outside the listed types propagate to the caller unchanged.
    /// </summary>
    private ScriptResult<T> Access<T>(ScriptProjectContext context, Func<ScriptResult<T>> action)
    { try { if (context == null) throw new ScriptFault(ScriptStatus.ProjectUnavailable, "Open an AquaTwin project first."); lock (Gates.GetOrAdd(context.DataRoot, _ => new object())) { RequireCurrent(context); return action(); } }
      catch (ScriptFault f) { return ScriptResult<T>.Fail(f.Status, f.Message); }
      catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException or DecoderFallbackException) { return ScriptResult<T>.Fail(ScriptStatus.IoFailure, "Could not access the saved notebook: " + e.Message); } }

    /// <summary>
    /// Unreadable entries become warnings on a successful result instead of failing the whole
    /// listing.
    /// </summary>
    public ScriptResult<IReadOnlyList<NotebookDefinition>> List(ScriptProjectContext context) => Access(context, () => ListSaved(context));
    public ScriptResult<NotebookDefinition> Read(ScriptProjectContext context, string id) => Access(context, () => ScriptResult<NotebookDefinition>.Ok(ReadDefinition(context, id)));
    /// <summary>
    /// The definition is read first, so an ID with a missing or invalid metadata.json fails here
    /// instead of returning a folder path.
    /// </summary>
    public ScriptResult<string> GetFolderPath(ScriptProjectContext context, string id) => Access(context, () => { ReadDefinition(context, id); return ScriptResult<string>.Ok(Entry(context, id, true)); });
    public ScriptResult<string> GetMainPath(ScriptProjectContext context, string id) => Access(context, () =>
    {
        var definition = ReadDefinition(context, id);
        // MainPath checks only the relative path's form and extension. The path is returned even
        // when the definition reports MainFileExists as false.
        var path = MainPath(Entry(context, id, true), definition.MainRelativePath);
        RequireCurrent(context);
        return ScriptResult<string>.Ok(path);
    });
    /// <summary>Folder name used when exporting a notebook.</summary>
    public ScriptResult<string> GetExportFolderName(ScriptProjectContext context, string id) => Access(context, () =>
    {
        var definition = ReadDefinition(context, id);
        // This reuses the sanitized main-file stem. For example, "Report" stays "Report", while
        // "A/B" becomes "A_B-" followed by the first 8 hex digits of the ID.
        return ScriptResult<string>.Ok(Path.GetFileNameWithoutExtension(Filename(definition.Name, id)));
    });

    private static ScriptResult<IReadOnlyList<NotebookDefinition>> ListSaved(ScriptProjectContext context)
    {
        var root = Root(context); RequireSafePath(root);
        var result = new List<NotebookDefinition>(); var warnings = new List<string>();
        // A file sitting where the library folder should be is an error, whereas a missing folder
        // simply means an empty library.
        if (File.Exists(root)) throw new IOException("A file blocks the notebook library folder.");
        if (!Directory.Exists(root)) return ScriptResult<IReadOnlyList<NotebookDefinition>>.Ok(result);
        foreach (var path in Directory.EnumerateFileSystemEntries(root))
        {
            var id = Path.GetFileName(path);
            // Staging names recognised by ScriptStore.IsOwnerStaging are skipped so that
            // in-progress entries are not reported as broken.
            if (ScriptStore.IsOwnerStaging(id)) continue;
            // Each entry is read on its own. A non-GUID name, a file in place of a folder, or bad
            // metadata adds a warning and does not stop the loop.
            try { result.Add(ReadDefinition(context, id)); }
            catch (Exception e) when (e is ScriptFault or IOException or UnauthorizedAccessException or JsonException) { warnings.Add("Could not read notebook " + id + ": " + e.Message); }
        }
        return ScriptResult<IReadOnlyList<NotebookDefinition>>.Ok(result.OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase).ToArray(), warnings);
    }
    private static IReadOnlyList<NotebookDefinition> ForNaming(ScriptProjectContext context)
    {
        // Any warning aborts naming checks, because an unreadable entry could hold a name that
        // would otherwise be reused.
        var list = ListSaved(context); if (list.Warnings.Count != 0) throw new IOException("Cannot verify notebook names while entries are unreadable. " + string.Join(Environment.NewLine, list.Warnings));
        return list.Value;
    }
    private static string Name(ScriptProjectContext context, string name, string exceptId = null)
    {
        name = ScriptLibrary.ValidateName(name);
        // exceptId lets Rename and RepairMain ignore the notebook's own current name, so renaming
        // "Plan" to "PLAN" on the same ID passes. Create passes null and compares against every
        // entry.
        if (ForNaming(context).Any(x => x.NotebookId != exceptId && x.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
            throw new ScriptFault(ScriptStatus.NameCollision, "A notebook with that name already exists.");
        return name;
    }
    private static string Description(string description)
    {
        // The length limit counts UTF-16 code units. Null is rejected, and an empty string is
        // accepted.
        if (description == null || description.Length > 4096) throw new ScriptFault(ScriptStatus.InvalidArgument, "Use a description of at most 4096 characters.");
        // The byte count is computed only so that ScriptStore.Utf8's encoder throws on unpaired
        // surrogates, which are then reported as invalid text.
        try { ScriptStore.Utf8.GetByteCount(description); }
        catch (EncoderFallbackException) { throw new ScriptFault(ScriptStatus.InvalidArgument, "Descriptions must be valid Unicode text."); }
        return description;
    }
    private static string Filename(string name, string id)
    {
        // Replaces each of <>:"/\|?* with '_' and trims trailing spaces and dots. For example,
        // "Q1: Plan." becomes "Q1_ Plan".
        var safe = new string(name.Select(c => "<>:\"/\\|?*".Contains(c) ? '_' : c).ToArray()).TrimEnd(' ', '.');
        // After the cut to 100 characters, only trailing whitespace is trimmed again.
        if (safe.Length > 100) safe = safe[..100].TrimEnd();
        // Dropping a trailing high surrogate keeps the cut from splitting a surrogate pair.
        if (safe.Length > 0 && char.IsHighSurrogate(safe[^1])) safe = safe[..^1];
        try { ScriptStore.ValidateRelative(safe + ".ipynb", false); } catch (ScriptFault) { safe = "Notebook"; }
        // Any name that was altered gets the first 8 hex digits of the ID appended, so "Q1: Plan."
        // becomes "Q1_ Plan-1a2b3c4d.ipynb" and different names that sanitize alike still give
        // different files. An unaltered "Plan" stays "Plan.ipynb".
        if (safe != name) safe += "-" + id[..8];
        return safe + ".ipynb";
    }

    public ScriptResult<NotebookDefinition> Create(ScriptProjectContext context, string name, string description, byte[] notebookBytes) => Access(context, () =>
    {
        // Name, description and notebook content are all validated before anything touches the
        // disk.
        name = Name(context, name);
        description = Description(description);
        ValidateNotebook(notebookBytes);
        var identifier = Guid.NewGuid().ToString("N");
        // The main file sits at the folder root under the sanitized name, and the schema version
        // is fixed at 1.
        var definition = new NotebookDefinition(1, identifier, name, description, DateTime.UtcNow, Filename(name, identifier));
        // Publish writes metadata.json after this callback and re-validates the main file from
        // disk before the staging folder is moved into place.
        Publish(context, definition, staging => File.WriteAllBytes(Path.Combine(staging, definition.MainRelativePath), notebookBytes));
        // The definition is re-read from disk so that MainFileExists reflects the published state.
        return ScriptResult<NotebookDefinition>.Ok(ReadDefinition(context, identifier));
    });

    public ScriptResult<IReadOnlyList<string>> FindImportCandidates(ScriptProjectContext context, string sourceDirectory) => Access(context, () =>
    {
        // ImportSource requires an existing absolute folder and checks it against the library root
        // with ValidateExportDestination.
        var root = ImportSource(context, sourceDirectory);
        var candidates = new List<string>();
        foreach (var path in ScriptStore.WalkTree(root, true))
        {
            RequireSafePath(path);
            if (Directory.Exists(path)) continue;
            // Relative paths use forward slashes, which is the form ImportFolder and MainPath
            // expect back.
            var relative = Path.GetRelativePath(root, path).Replace('\\', '/');
            if (IsImportCandidate(relative)) candidates.Add(relative);
        }
        RequireCurrent(context);
        return ScriptResult<IReadOnlyList<string>>.Ok(candidates.OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToArray());
    });
    /// <summary>
    /// Besides the extension and ScriptStore.IsHidden checks, any path segment named
    /// .ipynb_checkpoints (in any case) excludes a file, so checkpoint copies are never offered.
    /// </summary>
    private static bool IsImportCandidate(string relative) =>
        Path.GetExtension(relative).Equals(".ipynb", StringComparison.OrdinalIgnoreCase) &&
        !ScriptStore.IsHidden(relative) &&
        !relative.Split('/').Any(part => part.Equals(".ipynb_checkpoints", StringComparison.OrdinalIgnoreCase));

    public ScriptResult<NotebookDefinition> ImportFolder(ScriptProjectContext context, string sourceDirectory, string mainRelativePath) => Access(context, () =>
    {
        var source = ImportSource(context, sourceDirectory);
        // MainPath runs before the candidate check, so a malformed or non-.ipynb relative path
        // fails with MainPath's own message first.
        var sourceMain = MainPath(source, mainRelativePath);
        if (!IsImportCandidate(mainRelativePath))
            throw new ScriptFault(ScriptStatus.InvalidArgument, "Choose an ordinary notebook from the selected import folder.");
        var stem = ScriptLibrary.ValidateName(Path.GetFileNameWithoutExtension(sourceMain));
        var names = new HashSet<string>(ForNaming(context).Select(x => x.Name), StringComparer.OrdinalIgnoreCase);
        var finalName = stem; var finalMain = mainRelativePath;
        // The parent keeps its trailing slash, so "sub/dir/A.ipynb" gives "sub/dir/". A path
        // without a slash gives an empty parent.
        var parent = mainRelativePath.Contains('/') ? mainRelativePath[..(mainRelativePath.LastIndexOf('/') + 1)] : "";
        // On the first pass finalMain equals the source path, so only the name is tested. For
        // example, if "Analysis" is taken, "sub/Analysis.ipynb" tries "Analysis (1)" and
        // "sub/Analysis (1).ipynb". It goes on to " (2)" if that name is used or that file already
        // exists in the source.
        for (var suffix = 1; names.Contains(finalName) || (finalMain != mainRelativePath && (File.Exists(MainPath(source, finalMain)) || Directory.Exists(MainPath(source, finalMain)))); suffix++)
        {
            // The stem is cut so that the stem plus the suffix stays within 128 characters,
            // without splitting a surrogate pair.
            var appendedName = $" ({suffix})"; var available = Math.Min(stem.Length, 128 - appendedName.Length);
            if (available > 0 && char.IsHighSurrogate(stem[available - 1])) available--;
            finalName = stem[..available].TrimEnd() + appendedName;
            finalMain = parent + finalName + Path.GetExtension(mainRelativePath);
        }
        // Auto-naming always gives an empty description. The already-resolved source is resolved
        // again inside ImportFolderCore.
        return ImportFolderCore(context, source, mainRelativePath, finalName, "", finalMain);
    });
    /// <summary>
    /// With an explicit name, the main file keeps its original relative path, and the candidate
    /// filter is not applied.
    /// </summary>
    public ScriptResult<NotebookDefinition> ImportFolder(ScriptProjectContext context, string sourceDirectory, string mainRelativePath, string name, string description) => Access(context, () => ImportFolderCore(context, sourceDirectory, mainRelativePath, name, description, mainRelativePath));
    private ScriptResult<NotebookDefinition> ImportFolderCore(ScriptProjectContext context, string sourceDirectory, string mainRelativePath, string name, string description, string targetRelativePath)
    {
        name = Name(context, name); description = Description(description);
        var source = ImportSource(context, sourceDirectory);
        var sourceMain = MainPath(source, mainRelativePath);
        ValidateNotebookFile(sourceMain);
        // The fingerprint of the source is taken before copying and compared in the validate step
        // to detect changes made while the tree was being copied.
        var fingerprint = ScriptStore.PreflightTree(source, false, true);
        var definition = new NotebookDefinition(1, Guid.NewGuid().ToString("N"), name, description, DateTime.UtcNow, targetRelativePath);
        Publish(context, definition, staging =>
        {
            CopyTree(source, staging);
            // The copied main file is renamed inside staging only, so the source folder is never
            // modified.
            if (targetRelativePath != mainRelativePath) File.Move(MainPath(staging, mainRelativePath), MainPath(staging, targetRelativePath));
        }, validate: () =>
        {
            // The validate step repeats the name check, the source path safety check and the
            // fingerprint comparison just before the staging folder is committed.
            Name(context, definition.Name);
            RequireSafePath(source);
            if (!ScriptStore.PreflightTree(source, false, true).SequenceEqual(fingerprint)) throw new IOException("The import folder changed during copying. No notebook was added.");
        });
        return ScriptResult<NotebookDefinition>.Ok(ReadDefinition(context, definition.NotebookId));
    }
    public ScriptResult<NotebookDefinition> Duplicate(ScriptProjectContext context, string id) => Access(context, () =>
    {
        var original = ReadDefinition(context, id);
        var names = new HashSet<string>(ForNaming(context).Select(x => x.Name), StringComparer.OrdinalIgnoreCase);
        string requested;
        // Tries " (Copy)", then " (Copy 2)", " (Copy 3)" and so on. For example, "Plan" becomes
        // "Plan (Copy 2)" when "Plan (Copy)" is taken. The original name is truncated so the
        // result fits in 128 characters.
        for (var i = 1; ; i++) { var suffix = i == 1 ? " (Copy)" : $" (Copy {i})"; var take = Math.Min(original.Name.Length, 128 - suffix.Length); if (take > 0 && char.IsHighSurrogate(original.Name[take - 1])) take--; requested = original.Name[..take].TrimEnd() + suffix; if (!names.Contains(requested)) break; }
        var source = ValidatedTree(context, id);
        var fingerprint = ScriptStore.PreflightTree(source, false, true);
        // The record copy keeps the description and main path. Only the ID, name and creation time
        // are new.
        var copy = original with { NotebookId = Guid.NewGuid().ToString("N"), Name = requested, CreatedUtc = DateTime.UtcNow };
        if (original.MainFileExists)
        {
            var parent = original.MainRelativePath.Contains('/') ? original.MainRelativePath[..(original.MainRelativePath.LastIndexOf('/') + 1)] : "";
            var base_name = Filename(requested, copy.NotebookId);
            var mainRelative = parent + base_name;
            // Collisions are checked in the original folder, since the copy mirrors its contents.
            // "Plan (Copy).ipynb" falls back to "Plan (Copy)-2.ipynb", then "-3" and so on.
            for (var suffix = 2; File.Exists(MainPath(source, mainRelative)) || Directory.Exists(MainPath(source, mainRelative)); suffix++)
                mainRelative = parent + Path.GetFileNameWithoutExtension(base_name) + $"-{suffix}.ipynb";
            copy = copy with { MainRelativePath = mainRelative };
        }
        Publish(context, copy, staging =>
        {
            CopyTree(source, staging);
            // When the original's main file is missing, nothing is moved, and allowMissingMain
            // lets Publish skip main validation.
            if (original.MainFileExists) File.Move(MainPath(staging, original.MainRelativePath), MainPath(staging, copy.MainRelativePath));
        }, validate: () =>
        {
            // The original's metadata and paths are re-checked so that a copy is not published
            // from an entry that changed or vanished.
            ValidatedTree(context, id);
            if (!ScriptStore.PreflightTree(source, false, true).SequenceEqual(fingerprint)) throw new IOException("The saved notebook folder changed during copying. No copy was added.");
        }, allowMissingMain: !original.MainFileExists);
        return ScriptResult<NotebookDefinition>.Ok(ReadDefinition(context, copy.NotebookId));
    });
    public ScriptResult<NotebookDefinition> Rename(ScriptProjectContext context, string id, string name) => Access(context, () =>
    {
        name = Name(context, name, id);
        var old = ReadDefinition(context, id);
        var folder = Entry(context, id, true);
        var currentMain = MainPath(folder, old.MainRelativePath);
        // A missing main file blocks renaming, because the rename moves that file.
        if (!old.MainFileExists) throw new ScriptFault(ScriptStatus.MissingScript, "Restore or repair the missing main notebook before renaming it.");
        var parent = old.MainRelativePath.Contains('/') ? old.MainRelativePath[..(old.MainRelativePath.LastIndexOf('/') + 1)] : "";
        var replacement = old with { Name = name, MainRelativePath = parent + Filename(name, id) };
        var targetMain = MainPath(folder, replacement.MainRelativePath);
        // Exact comparison decides whether a move happens. The case-insensitive test below lets a
        // case-only rename such as "plan.ipynb" to "Plan.ipynb" proceed without counting the
        // existing file as a collision.
        var changed = currentMain != targetMain;
        if (changed && !currentMain.Equals(targetMain, StringComparison.OrdinalIgnoreCase) && (File.Exists(targetMain) || Directory.Exists(targetMain)))
            throw new ScriptFault(ScriptStatus.NameCollision, "Another file or folder already uses the new notebook filename.");
        ScriptStore.PreflightTree(currentMain, true, true);
        RequireCurrent(context);
        // The file moves before the metadata is replaced. If the metadata step fails, the catch
        // below moves the file back.
        if (changed) File.Move(currentMain, targetMain);
        try { ReplaceMetadata(context, old, replacement); }
        catch (Exception e)
        {
            if (changed)
            {
                // If the rollback move also fails, the IOException names both paths and keeps the
                // original failure as its inner exception. Otherwise the original exception is
                // rethrown.
                try { RequireSafePath(currentMain); RequireSafePath(targetMain); File.Move(targetMain, currentMain); }
                catch (Exception rollback) when (rollback is IOException or UnauthorizedAccessException or ScriptFault) { throw new IOException("Notebook rename was incomplete. Metadata still names '" + old.MainRelativePath + "'; inspect '" + replacement.MainRelativePath + "'. " + rollback.Message, e); }
            }
            throw;
        }
        return ScriptResult<NotebookDefinition>.Ok(ReadDefinition(context, id));
    });
    /// <summary>Validate a replacement main notebook without mutating the library.</summary>
    public ScriptResult<string> ValidateRepairMain(ScriptProjectContext context, string id, string replacementRelativePath) => Access(context, () =>
    {
        var definition = ReadDefinition(context, id);
        var path = MainPath(Entry(context, id, true), replacementRelativePath);
        ValidateNotebookFile(path);
        MetadataBytes(definition with { Name = Name(context, Path.GetFileNameWithoutExtension(path), id), MainRelativePath = replacementRelativePath });
        RequireCurrent(context);
        return ScriptResult<string>.Ok(path);
    });
    public ScriptResult<NotebookDefinition> RepairMain(ScriptProjectContext context, string id, string replacementRelativePath) => Access(context, () =>
    {
        var old = ReadDefinition(context, id);
        var folder = Entry(context, id, true);
        var path = MainPath(folder, replacementRelativePath);
        ValidateNotebookFile(path);
        // Repairing also renames the notebook to the replacement file's stem. The replacement must
        // lie inside the owned folder, because MainPath validates it as a relative path.
        var repaired = old with { Name = Name(context, Path.GetFileNameWithoutExtension(path), id), MainRelativePath = replacementRelativePath };
        // The file and the name are re-checked after the temporary metadata is written and just
        // before File.Replace commits it.
        ReplaceMetadata(context, old, repaired, () => { ValidateNotebookFile(MainPath(Entry(context, id, true), replacementRelativePath)); Name(context, repaired.Name, id); });
        return ScriptResult<NotebookDefinition>.Ok(ReadDefinition(context, id));
    });
    public ScriptResult<bool> Delete(ScriptProjectContext context, string id) => Access(context, () =>
    {
        // The whole tree is validated up front, and the DeleteTree callback re-checks the context,
        // metadata and folder path before deleting.
        var folder = ValidatedTree(context, id);
        files.DeleteTree(folder, validate: () => { RequireCurrent(context); ReadDefinition(context, id); RequireSafePath(folder); });
        return ScriptResult<bool>.Ok(true);
    });
    public ScriptResult<bool> ExportFolder(ScriptProjectContext context, string id, string destinationDirectory) => Access(context, () =>
    {
        var source = ValidatedTree(context, id); var destination = AbsolutePath(destinationDirectory);
        // Only the final segment of the destination has to pass ValidateRelative. Its parent must
        // already exist.
        ScriptStore.ValidateRelative(Path.GetFileName(destination), false, true);
        if (!Directory.Exists(Path.GetDirectoryName(destination))) throw new ScriptFault(ScriptStatus.InvalidArgument, "Choose a new export folder with an existing parent folder.");
        ScriptStore.ValidateExportDestination(source, destination, false);
        var fingerprint = ScriptStore.PreflightTree(source, false, true);
        // Staging is created beside the destination. Directory.Move needs the destination not to
        // exist yet, so only a new folder can be exported to.
        Stage(destination, staging => CopyTree(source, staging), _ =>
        { RequireCurrent(context); ValidatedTree(context, id); ScriptStore.ValidateExportDestination(source, destination, false); if (!ScriptStore.PreflightTree(source, false, true).SequenceEqual(fingerprint)) throw new IOException("The saved notebook folder changed during export. No export was published."); });
        return ScriptResult<bool>.Ok(true);
    });

    public ScriptResult<IReadOnlyList<string>> GetProjectCopyRoots(ScriptProjectContext context) =>
        Access(context, () => ScriptResult<IReadOnlyList<string>>.Ok(ProjectCopyRoots(context)));

    /// <summary>
    /// The callback runs while the per-root lock is held, so no other library operation on this
    /// root can change the folders during the copy. IOException thrown by the callback is reported
    /// as IoFailure.
    /// </summary>
    public ScriptResult<bool> WithProjectCopyRoots(ScriptProjectContext context, Action<IReadOnlyList<string>> copy) =>
        Access(context, () =>
        {
            copy(ProjectCopyRoots(context));
            return ScriptResult<bool>.Ok(true);
        });

    private IReadOnlyList<string> ProjectCopyRoots(ScriptProjectContext context)
    {
            // ForNaming fails when any entry is unreadable, so the returned list is complete or
            // the call fails. ValidatedTree checks every folder.
            var roots = ForNaming(context).Select(x => new { Id = x.NotebookId, Folder = ValidatedTree(context, x.NotebookId) }).ToArray();
            RequireCurrent(context);
            return roots.Select(r => r.Folder).ToArray();
    }

    private void Publish(ScriptProjectContext context, NotebookDefinition definition, Action<string> populate, Action validate = null, bool allowMissingMain = false)
    {
        // Metadata is serialized, and its size checked, before any folder is created.
        var metadata = MetadataBytes(definition);
        var destination = Entry(context, definition.NotebookId, false);
        RequireCurrent(context);
        // The library root is created on demand for the first notebook.
        Directory.CreateDirectory(Root(context)); RequireSafePath(Root(context));
        // metadata.json is written after populate, so a metadata.json copied from an import source
        // is overwritten by the library's own. Main validation is skipped only when a missing main
        // is allowed and no file exists, and a directory at the main path is still validated and
        // rejected.
        Stage(destination, staging => { populate(staging); File.WriteAllBytes(Path.Combine(staging, "metadata.json"), metadata); },
            staging => { RequireCurrent(context); Entry(context, definition.NotebookId, false); validate?.Invoke(); var main = MainPath(staging, definition.MainRelativePath); if (!(allowMissingMain && !File.Exists(main)) || Directory.Exists(main)) ValidateNotebookFile(main); });
    }
    private void Stage(string destination, Action<string> populate, Action<string> beforeCommit)
    {
        // The ".create-" staging folder sits in the destination's parent, so the final
        // Directory.Move stays within one parent folder.
        var staging = Path.Combine(Path.GetDirectoryName(destination), ".create-" + Guid.NewGuid().ToString("N"));
        Exception failure = null;
        // Path safety is re-checked after populate and beforeCommit, right before the move.
        try { RequireSafePath(destination); Directory.CreateDirectory(staging); populate(staging); beforeCommit(staging); RequireSafePath(destination); Directory.Move(staging, destination); }
        catch (Exception e) { failure = e; throw; }
        finally { try { RequireSafePath(staging); if (Directory.Exists(staging)) { ScriptStore.PreflightTree(staging, true, true); files.RemoveTree(staging); } } catch (Exception cleanup) when (cleanup is IOException or UnauthorizedAccessException or ScriptFault) { throw new IOException("Notebook copy did not complete cleanly. Inspect remaining staging at '" + staging + "'. " + cleanup.Message, failure ?? cleanup); } }
    }
    private static void CopyTree(string source, string destination)
    {
        foreach (var path in ScriptStore.WalkTree(source, true))
        {
            RequireSafePath(path);
            // WalkTree's result includes the source root here, and that entry is skipped.
            if (path == source) continue;
            var relative = Path.GetRelativePath(source, path).Replace('\\', '/');
            // Hidden entries, as judged by ScriptStore.IsHidden, are not copied.
            if (ScriptStore.IsHidden(relative)) continue;
            var target = Path.Combine(destination, relative.Replace('/', Path.DirectorySeparatorChar));
            if (Directory.Exists(path)) Directory.CreateDirectory(target);
            else
            {
                // The parent is created first, so a file is never written into a missing folder
                // regardless of walk order.
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                using var input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                // FileMode.CreateNew never overwrites. FileShare.Read on the input blocks writers
                // to the source file while it is being copied.
                using var output = new FileStream(target, FileMode.CreateNew, FileAccess.Write, FileShare.None);
                input.CopyTo(output);
            }
        }
    }
    /// <summary>
    /// The new metadata is written to a ".write-" temporary file in the same folder and then
    /// swapped in with File.Replace without a backup. The finally block removes the temporary file
    /// if it was not consumed.
    /// </summary>
    private void ReplaceMetadata(ScriptProjectContext context, NotebookDefinition old, NotebookDefinition replacement, Action beforeCommit = null)
    {
        var bytes = MetadataBytes(replacement); var folder = Entry(context, old.NotebookId, true);
        var final = Path.Combine(folder, "metadata.json"); var temp = Path.Combine(folder, ".write-" + Guid.NewGuid().ToString("N"));
        // Both sides are compared with MainFileExists forced to false, so a main file appearing or
        // disappearing does not count as a metadata change. Any other field difference aborts with
        // a refresh message.
        try { File.WriteAllBytes(temp, bytes); RequireCurrent(context); var current = ReadDefinition(context, old.NotebookId) with { MainFileExists = false }; if (current != old with { MainFileExists = false }) throw new IOException("Notebook metadata changed. Refresh before trying again."); beforeCommit?.Invoke(); RequireSafePath(final); File.Replace(temp, final, null); }
        finally { RequireSafePath(temp); if (File.Exists(temp)) File.Delete(temp); }
    }
    /// <summary>
    /// The limit is 64 * 1024 = 65,536 bytes of serialized UTF-8.
    /// </summary>
    private static byte[] MetadataBytes(NotebookDefinition definition)
    { var bytes = JsonSerializer.SerializeToUtf8Bytes(definition, Json); if (bytes.Length > 64*1024) throw new ScriptFault(ScriptStatus.InvalidArgument, "Notebook metadata must not exceed 64 KiB. Shorten the description or main relative path."); return bytes; }
    private static NotebookDefinition ReadDefinition(ScriptProjectContext context, string id)
    {
        var folder = Entry(context, id, true); var metadata = Path.Combine(folder, "metadata.json");
        RequireSafePath(metadata); using var stream = new FileStream(metadata, FileMode.Open, FileAccess.Read, FileShare.Read);
        // Size is checked from the stream length before parsing, so an oversized file is never
        // deserialized.
        if (stream.Length > 64*1024) throw new IOException("Notebook metadata exceeds 64 KiB.");
        var value = JsonSerializer.Deserialize<NotebookDefinition>(stream, Json);
        // The stored name must already equal its ValidateName result, and the description must
        // pass Description unchanged. The ID inside the file must match the folder name.
        if (value == null || value.SchemaVersion != 1 || value.NotebookId != id || value.Name != ScriptLibrary.ValidateName(value.Name) ||
            value.CreatedUtc == default || value.Description != Description(value.Description)) throw new IOException("Invalid notebook metadata or identity.");
        var main = MainPath(folder, value.MainRelativePath);
        if (Directory.Exists(main)) throw new IOException("A directory blocks the main notebook file.");
        // MainFileExists always comes from disk, which overrides any value stored in the JSON.
        return value with { MainFileExists = File.Exists(main) };
    }
    private static string Entry(ScriptProjectContext context, string id, bool required)
    {
        // The ID must be the lowercase 32-hex "N" form exactly. TryParseExact accepts uppercase
        // hex, but the round-trip comparison then rejects it.
        if (!Guid.TryParseExact(id, "N", out var guid) || guid.ToString("N") != id) throw new ScriptFault(ScriptStatus.InvalidArgument, "Invalid notebook ID.");
        var folder = Path.Combine(Root(context), id); RequireSafePath(folder);
        if (File.Exists(folder)) throw new IOException("A file blocks the owned notebook folder.");
        // With required false, a missing folder is allowed, which Publish needs for a new entry.
        if (required && !Directory.Exists(folder)) throw new ScriptFault(ScriptStatus.MissingScript, "The owned notebook folder is missing. Refresh Notebooks.");
        return folder;
    }
    private static string MainPath(string folder, string relative)
    {
        // The relative path is validated before combining, which keeps the main file inside the
        // given folder. Forward slashes are converted to the platform separator.
        ScriptStore.ValidateRelative(relative, false);
        if (!Path.GetExtension(relative).Equals(".ipynb", StringComparison.OrdinalIgnoreCase)) throw new ScriptFault(ScriptStatus.InvalidArgument, "Choose a notebook (.ipynb) within its owned folder.");
        var path = Path.Combine(folder, relative.Replace('/', Path.DirectorySeparatorChar)); RequireSafePath(path); return path;
    }
    private static string ValidatedTree(ScriptProjectContext context, string id)
    { ReadDefinition(context, id); var folder = Entry(context, id, true); foreach (var path in ScriptStore.WalkTree(folder, true)) RequireSafePath(path); return folder; }
    private static string ImportSource(ScriptProjectContext context, string path)
    { var source = AbsoluteDirectory(path); ScriptStore.ValidateExportDestination(source, Root(context), true); return source; }
    private static string AbsoluteDirectory(string path)
    { var result = AbsolutePath(path); RequireSafePath(result); if (!Directory.Exists(result)) throw new ScriptFault(ScriptStatus.InvalidArgument, "Choose an existing notebook folder."); return result; }
    private static string AbsolutePath(string path)
    { if (string.IsNullOrWhiteSpace(path) || !Path.IsPathFullyQualified(path)) throw new ScriptFault(ScriptStatus.InvalidArgument, "An absolute host folder path is required."); try { return Path.TrimEndingDirectorySeparator(Path.GetFullPath(path)); } catch (Exception e) when (e is ArgumentException or NotSupportedException) { throw new ScriptFault(ScriptStatus.InvalidArgument, "The host folder path is invalid."); } }
    private static void RequireSafePath(string path)
    {
        // Walks from the path itself up through each ancestor to the root, and components that do
        // not exist are skipped.
        for (var current = path; !string.IsNullOrEmpty(current); current = Path.GetDirectoryName(current))
        {
            FileAttributes attributes;
            try { attributes = File.GetAttributes(current); } catch (FileNotFoundException) { continue; } catch (DirectoryNotFoundException) { continue; }
            // The path itself may be a file, but any existing ancestor that is not a directory
            // fails.
            if (current != path && (attributes & FileAttributes.Directory) == 0) throw new IOException("A file blocks a notebook parent folder.");
            // Root components have no parent and are exempt from RequireLongName. For
            // "C:\A\x.ipynb", only "x.ipynb" and "A" are checked.
            if (!string.IsNullOrEmpty(Path.GetDirectoryName(current))) ScriptStore.RequireLongName(current);
        }
    }
    private static void ValidateNotebookFile(string path)
    { RequireSafePath(path); if (!File.Exists(path)) throw new ScriptFault(ScriptStatus.MissingScript, "The main notebook is missing. Restore it or select a replacement inside the same owned folder."); using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read); if (stream.Length > NotebookByteLimit) throw new ScriptFault(ScriptStatus.InvalidArgument, "Notebooks must not exceed 128 MiB."); using var document = JsonDocument.Parse(stream, new JsonDocumentOptions { MaxDepth = 128 }); ValidateNotebookDocument(document); }
    /// <summary>
    /// Malformed JSON throws JsonException, which Access reports as an IoFailure result rather than
    /// InvalidArgument.
    /// </summary>
    private static void ValidateNotebook(byte[] bytes) { if (bytes == null || bytes.Length > NotebookByteLimit) throw new ScriptFault(ScriptStatus.InvalidArgument, "Notebook bytes are required and must not exceed 128 MiB."); using var document = JsonDocument.Parse(bytes, new JsonDocumentOptions { MaxDepth = 128 }); ValidateNotebookDocument(document); }
    private static void ValidateNotebookDocument(JsonDocument document)
    { var root = document.RootElement; if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("nbformat", out var version) || version.ValueKind != JsonValueKind.Number || !version.TryGetInt32(out var major) || major != 4 || !root.TryGetProperty("nbformat_minor", out var minor) || minor.ValueKind != JsonValueKind.Number || !minor.TryGetInt32(out var patch) || patch < 0 || !root.TryGetProperty("cells", out var cells) || cells.ValueKind != JsonValueKind.Array || !root.TryGetProperty("metadata", out var metadata) || metadata.ValueKind != JsonValueKind.Object) throw new ScriptFault(ScriptStatus.InvalidArgument, "Choose a valid version 4 notebook with cells and metadata."); }
}
