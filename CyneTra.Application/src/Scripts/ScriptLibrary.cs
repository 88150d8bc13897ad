/*
 * Mediates every operation on a project's saved script programs. Each public call runs inside
 * Access, which takes a lock for the context's data root, checks that the captured project context
 * still matches the host's current one, runs the work against a ScriptStore, and turns expected
 * faults into ScriptResult failures. Mutating calls also give the store a callback that repeats
 * those checks. Static maps guarded by EditorGate, and shared by all instances, track legacy
 * editor registrations, open file-tab bindings and a generation counter per program. Path changes
 * go through prepare, optional validate and commit: the preparation snapshots identities and the
 * generation, and the commit refuses to proceed if any of them moved.
 */
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;

namespace CyneTra.Application.Scripts {
    /// <summary>
    /// Ownership checks on editor mutations and folder imports compare against this instance by
    /// reference, so a preparation works only with the instance that issued it. The editor and gate
    /// maps are static, so a registration made through one instance still blocks structural changes
    /// attempted through another.
    /// </summary>
    public sealed class ScriptLibrary {
        /// <summary>
        /// Counted in UTF-16 code units (string.Length), not bytes. ValidateDescription enforces it
        /// and its error text repeats the 4096 figure, so both must change together.
        /// </summary>
        public const int MaxDescriptionCharacters = 4096;
        /// <summary>
        /// Guards Editors, FileEditors and EditorGenerations. Where both locks are held, the
        /// per-root mutation gate is taken first and EditorGate second: Access does this before the
        /// body runs, and CloseEditorFile does it explicitly. This keeps the two locks from ever
        /// being taken in opposite orders.
        /// </summary>
        private static readonly object EditorGate = new();
        /// <summary>
        /// Reference counts of legacy editor registrations, keyed by EditorKey. An entry exists
        /// only while its count is at least one, because EditorRegistration.Dispose removes the
        /// entry instead of decrementing it to zero.
        /// </summary>
        private static readonly Dictionary<string, int> Editors = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds one lock object per data root, created on first request. All contexts sharing a
        /// DataRoot serialize through the same object, even when their project keys or revisions
        /// differ.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> Gates = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// File-tab bindings per EditorKey. A set is removed when its last binding closes, so a
        /// present key means at least one binding was added and not yet closed. Some of those
        /// bindings may already be invalid.
        /// </summary>
        private static readonly Dictionary<string, HashSet<ScriptEditorFileBinding>> FileEditors = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Counter per EditorKey; a missing key reads as 0. Opening a tab, closing a tab and
        /// committed path changes advance it, and each preparation compares the value it captured
        /// against the current one.
        /// </summary>
        private static readonly Dictionary<string, long> EditorGenerations = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Each instance owns its store. Every use of the store in this class happens inside
        /// Access, under the gate for the context's data root.
        /// </summary>
        private readonly ScriptStore store = new();
        /// <summary>
        /// Supplies the host's current project context. RequireCurrent calls it afresh on each
        /// check instead of caching its result, so a project switch is seen by the very next
        /// operation.
        /// </summary>
        private readonly Func<ScriptProjectContext?> currentContext;

        /// <summary>
        /// Returns the workspace stored on the program definition; nothing is validated on read.
        /// </summary>
        public ScriptResult<ScriptEditorWorkspace> ReadEditorWorkspace(ScriptProjectContext context, string scriptId) =>
            Access(context, () => ScriptResult<ScriptEditorWorkspace>.Ok(store.ReadDefinition(context, scriptId).EditorWorkspace));

        public ScriptResult<ScriptDefinition> SaveEditorWorkspace(ScriptProjectContext context, string scriptId, ScriptEditorWorkspace workspace) =>
            Access(context, () => {
                // The workspace is validated before the definition is read, so an invalid
                // workspace fails without touching storage. The validated result, not the caller's
                // object, is what gets stored.
                var valid = ScriptWorkspaceValidation.Validate(workspace);
                var definition = store.ReadDefinition(context, scriptId) with { EditorWorkspace = valid };
                // The updated definition is written through store.Rename, the same call
                // UpdateDescription and Rename use to persist definition changes.
                store.Rename(context, definition, () => RequireCurrent(context));
                return ScriptResult<ScriptDefinition>.Ok(definition);
            });

        /// <summary>
        /// Returns the same object for every context whose DataRoot compares equal ignoring case.
        /// Code outside this class can lock it to serialize with library operations on that root.
        /// </summary>
        internal static object MutationGate(ScriptProjectContext context) => Gates.GetOrAdd(context.DataRoot, _ => new());

        /// <summary>
        /// NUL separators keep fields from running together: root "a" with key "bc" and root "ab"
        /// with key "c" give different keys. Because ContextRevision is included, registrations
        /// made under an earlier revision of a project do not match lookups made under a later one.
        /// </summary>
        private static string EditorKey(ScriptProjectContext context, string id) =>
            context.DataRoot + "\0" + context.ProjectKey + "\0" + context.ContextRevision + "\0" + id;

        /// <summary>
        /// Counts a legacy editor for the program until the returned object is disposed. While any
        /// such registration exists, structural changes, prepared editor mutations, merges and
        /// main-file reinstatement for that program are refused.
        /// </summary>
        public ScriptResult<IDisposable> RegisterOpenEditor(ScriptProjectContext context, string scriptId) =>
            Access(context, () => {
                // The definition is discarded. Reading it first lets a fault for a missing or
                // unreadable program end the call before anything is counted.
                store.ReadDefinition(context, scriptId);
                var key = EditorKey(context, scriptId);
                // Inserts or increments under EditorGate. Two registrations for the same key give
                // a count of 2, and both must be disposed before the key clears.
                lock (EditorGate) Editors[key] = Editors.TryGetValue(key, out var count) ? count + 1 : 1;
                return ScriptResult<IDisposable>.Ok(new EditorRegistration(key));
            });
        /// <summary>
        /// Refuses structural changes (renaming or deleting paths or the whole program) in three
        /// cases: while a run lease is active, while any legacy editor is registered, or while the
        /// program has at least one still-valid file binding. Invalid bindings left in the set do
        /// not block.
        /// </summary>
        private static void RequireStructuralMutation(ScriptProjectContext context, string scriptId) {
            if (ScriptExecutionLease.IsActive(context, scriptId)) throw new ScriptFault(ScriptStatus.InvalidArgument, "A program cannot be renamed or deleted while its run is active or unsettled.");
            lock (EditorGate) if (Editors.ContainsKey(EditorKey(context, scriptId)) ||
                (FileEditors.TryGetValue(EditorKey(context, scriptId), out var bindings) && bindings.Any(b => b.IsValid)))
                    throw new ScriptFault(ScriptStatus.InvalidArgument, "Close this program's open editors before renaming or deleting files or folders.");
        }

        /// <summary>
        /// Given to the store as the commit callback for RenamePath, DeletePath and Delete. It
        /// repeats the context match and the structural checks that already ran at the start of the
        /// call.
        /// </summary>
        private void BeforeStructuralCommit(ScriptProjectContext context, string scriptId) {
            RequireCurrent(context);
            RequireStructuralMutation(context, scriptId);
        }

        private static byte[] EncodeSource(string? source) {
            // Null means no source was supplied. The empty string is accepted and yields zero
            // bytes.
            if (source == null) throw new ScriptFault(ScriptStatus.InvalidArgument, "Script source is required.");
            byte[] bytes;
            // Converts an EncoderFallbackException from ScriptStore.Utf8 into an InvalidArgument
            // fault. An unpaired surrogate is one input that raises it when the encoding throws on
            // invalid text.
            try { bytes = ScriptStore.Utf8.GetBytes(source); }
            catch (EncoderFallbackException) { throw new ScriptFault(ScriptStatus.InvalidArgument, "Source must be valid Unicode text."); }
            // The limit is 524,288 encoded bytes, not characters. For example, 200,000 characters
            // of three-byte UTF-8 text come to 600,000 bytes and are rejected, while 200,000 ASCII
            // characters pass.
            if (bytes.Length > 512 * 1024) throw new ScriptFault(ScriptStatus.InvalidArgument, "Script source must be at most 512 KiB of UTF-8 text.");
            return bytes;
        }

        /// <summary>
        /// The store receives a page-reader wrapper. Each time the store invokes it, the read runs
        /// through Access again: it takes the gate, rechecks the context at that moment, and
        /// returns a failed result instead of throwing if the project changed.
        /// </summary>
        public ScriptResult<ScriptFolderEnumeration> OpenFolder(ScriptProjectContext context, string scriptId, string relativeFolder) =>
            Access(context, () => ScriptResult<ScriptFolderEnumeration>.Ok(store.OpenFolder(context, scriptId, relativeFolder,
                read => Access(context, () => ScriptResult<ScriptFilePage>.Ok(read())))));

        /// <summary>
        /// Reads one file of the program; the true flag passes through to the store unchanged.
        /// </summary>
        public ScriptResult<ScriptDocument> ReadFile(ScriptProjectContext context, string scriptId, string relativePath) =>
            Access(context, () => ScriptResult<ScriptDocument>.Ok(store.ReadFile(context, scriptId, relativePath, true)));

        public ScriptResult<ScriptDefinition> SaveFile(ScriptProjectContext context, string scriptId, string relativePath, string? source) =>
            Access(context, () => {
                // The path's shape is checked before encoding and before any storage read, so a
                // malformed path fails whatever the source is.
                ScriptStore.ValidateRelative(relativePath, false, false);
                var bytes = EncodeSource(source);
                // The definition is read before the write. The returned value is that definition
                // with only LastSavedUtc replaced by the time the store reports.
                var definition = store.ReadDefinition(context, scriptId);
                var saved = store.SaveFile(context, scriptId, relativePath, bytes, () => RequireCurrent(context));
                return ScriptResult<ScriptDefinition>.Ok(definition with { LastSavedUtc = saved });
            });


        public ScriptResult<bool> CreateFile(ScriptProjectContext context, string scriptId, string relativePath, string? source) =>
            Access(context, () => {
                ScriptStore.ValidateRelative(relativePath, false, false);
                var bytes = EncodeSource(source);
                // Used only to confirm the program exists; the definition value is dropped.
                store.ReadDefinition(context, scriptId);
                store.CreateFile(context, scriptId, relativePath, bytes, () => RequireCurrent(context));
                return ScriptResult<bool>.Ok(true);
            });

        public ScriptResult<bool> CreateFolder(ScriptProjectContext context, string scriptId, string relativePath) =>
            Access(context, () => {
                // Same order as CreateFile: the path is checked first, then the program's
                // existence, then the store creates the folder under the context callback.
                ScriptStore.ValidateRelative(relativePath, false, false);
                store.ReadDefinition(context, scriptId);
                store.CreateFolder(context, scriptId, relativePath, () => RequireCurrent(context));
                return ScriptResult<bool>.Ok(true);
            });

        public ScriptResult<bool> RenamePath(ScriptProjectContext context, string scriptId, string relativePath, string newRelativePath) =>
            Access(context, () => {
                // Checked once up front so an open editor or an active run fails fast. The same
                // checks run again through BeforeStructuralCommit when the store calls back.
                RequireStructuralMutation(context, scriptId);
                store.ReadDefinition(context, scriptId);
                store.RenamePath(context, scriptId, relativePath, newRelativePath, () => BeforeStructuralCommit(context, scriptId));
                return ScriptResult<bool>.Ok(true);
            });

        public ScriptResult<bool> DeletePath(ScriptProjectContext context, string scriptId, string relativePath) =>
            Access(context, () => {
                // Same two-stage checking as RenamePath: an upfront refusal, then
                // BeforeStructuralCommit as the store's callback.
                RequireStructuralMutation(context, scriptId);
                store.ReadDefinition(context, scriptId);
                store.DeletePath(context, scriptId, relativePath, () => BeforeStructuralCommit(context, scriptId));
                return ScriptResult<bool>.Ok(true);
            });

        /// <summary>
        /// The public constructor binds to the host's project service. The internal constructor
        /// accepts any context source, and the instance then follows whatever that source returns.
        /// </summary>
        public ScriptLibrary() : this(CaptureHostContext) { }

        internal ScriptLibrary(Func<ScriptProjectContext?> currentContext) => this.currentContext = currentContext;

        /// <summary>
        /// Returns a fresh snapshot. Callers pass it back into other methods, which reject it once
        /// it no longer matches the current context.
        /// </summary>
        public ScriptProjectContext? CaptureContext() => currentContext();

        private static ScriptProjectContext? CaptureHostContext() {
            var service = ProjectService.GetInstance();
            var folder = service?.GetProjectFolder(false);
            var key = service?.GetProjectKey();
            // Both the project folder and the key must be non-blank, or there is no context. A
            // missing service yields null for both, so that case also returns null.
            return string.IsNullOrWhiteSpace(folder) || string.IsNullOrWhiteSpace(key)
                ? null
                : ScriptProjectContext.FromBoundProject(folder, key, service!.ContextRevision, service.ProjectFilePath);
        }

        private void RequireCurrent(ScriptProjectContext context) {
            // Every stale or closed context produces ProjectUnavailable. SaveEditorFile
            // invalidates a binding on exactly this status.
            if (!context.Matches(currentContext()))
                throw new ScriptFault(ScriptStatus.ProjectUnavailable, "The project changed or closed. Refresh Scripts and try again.");
        }

        private ScriptResult<T> Access<T>(ScriptProjectContext? context, Func<ScriptResult<T>> action) {
            try {
                // A null context fails as ProjectUnavailable before any lock is taken.
                if (context == null) throw new ScriptFault(ScriptStatus.ProjectUnavailable, "Open an AquaTwin project first.");
                // The gate is held for the whole action, including every store call and callback,
                // so operations on one data root run one at a time. The lock is reentrant on the
                // same thread, which allows nested Access calls such as page readers and the
                // PrepareEditorMutation call inside PrepareFolderImport.
                lock (MutationGate(context)) { RequireCurrent(context); return action(); }
            }
            catch (ScriptFault f) { return ScriptResult<T>.Fail(f.Status, f.Message); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or DecoderFallbackException) {
                // Only ScriptFault and the listed I/O, access, JSON and decoding exceptions become
                // failed results. Exceptions of any other type propagate to the caller.
                return ScriptResult<T>.Fail(ScriptStatus.IoFailure, $"Could not access the saved script: {ex.Message}");
            }
        }

        /// <summary>Lists programs; one corrupt row becomes a warning instead of hiding every valid program.</summary>
        public ScriptResult<IReadOnlyList<ScriptDefinition>> List(ScriptProjectContext context) =>
            Access(context, () => store.List(context));

        /// <summary>
        /// Returns the document for the program's main file. ExportSource hands out its
        /// SourceBytes.
        /// </summary>
        public ScriptResult<ScriptDocument> Read(ScriptProjectContext context, string scriptId) =>
            Access(context, () => ScriptResult<ScriptDocument>.Ok(store.Read(context, scriptId)));

        /// <summary>
        /// Not wrapped in Access here. ScriptExecutionSource.Issue receives this instance and
        /// carries out its own steps.
        /// </summary>
        internal ScriptResult<ScriptExecutionSource> ReadForExecution(ScriptProjectContext context, string scriptId) =>
            ScriptExecutionSource.Issue(this, context, scriptId);

        internal ScriptResult<(ScriptDocument Document, string SourcePath)> CaptureExecutionSource(ScriptProjectContext context, string scriptId) =>
            Access(context, () => {
                // The document and its source path are read in one gated call, so no other library
                // operation on the root can run between the two reads.
                var document = store.Read(context, scriptId);
                return ScriptResult<(ScriptDocument Document, string SourcePath)>.Ok((document, store.SourcePath(context, scriptId)));
            });

        /// <summary>
        /// The one-argument form creates a program with an empty description, which
        /// ValidateDescription accepts.
        /// </summary>
        public ScriptResult<ScriptDefinition> Create(ScriptProjectContext context, string? name) => Create(context, name, "");
        public ScriptResult<ScriptDefinition> Create(ScriptProjectContext context, string? name, string? description) =>
            Access(context, () => {
                // Both arguments are replaced by their validated forms: the trimmed name and the
                // unchanged description.
                name = ValidateName(name); description = ValidateDescription(description);
                var existing = ListForNaming(context);
                // Names compare ignoring case, so creating "report" fails with NameCollision when
                // "Report" is saved.
                if (existing.Value.Any(s => StringComparer.OrdinalIgnoreCase.Equals(s.Name, name)))
                    throw new ScriptFault(ScriptStatus.NameCollision, "A script with that name already exists.");
                // The id is a GUID in "N" format: 32 hex digits without hyphens. The program is
                // created with empty source bytes.
                var definition = new ScriptDefinition(1, Guid.NewGuid().ToString("N"), name!, description!, DateTime.UtcNow);
                return ScriptResult<ScriptDefinition>.Ok(store.Create(context, definition, Array.Empty<byte>(), () => RequireCurrent(context)), existing.Warnings);
            });

        internal static string ValidateName(string? name) {
            // All limits apply after trimming, so "  Pump  " is checked and returned as "Pump".
            name = name?.Trim();
            // Length is counted in UTF-16 code units, so 64 characters from outside the Basic
            // Multilingual Plane already reach 128. Control characters, U+2028 and U+2029 are
            // rejected, which keeps names on a single line.
            if (string.IsNullOrEmpty(name) || name.Length > 128 || name.Any(char.IsControl) || name.Contains('\u2028') || name.Contains('\u2029'))
                throw new ScriptFault(ScriptStatus.InvalidArgument, "Use a nonempty, single-line script name of at most 128 characters.");
            // The count is discarded. The call is there for the EncoderFallbackException it can
            // raise on text that cannot be encoded.
            try { ScriptStore.Utf8.GetByteCount(name); }
            catch (EncoderFallbackException) { throw new ScriptFault(ScriptStatus.InvalidArgument, "Script names must be valid Unicode text."); }
            return name;
        }

        private static string ValidateDescription(string? description) {
            // Null is rejected but the empty string is allowed, and length is counted in UTF-16
            // code units. Unlike names, descriptions are not trimmed and may span several lines.
            if (description == null || description.Length > MaxDescriptionCharacters) throw new ScriptFault(ScriptStatus.InvalidArgument, "Use a description of at most 4096 characters.");
            try { ScriptStore.Utf8.GetByteCount(description); }
            catch (EncoderFallbackException) { throw new ScriptFault(ScriptStatus.InvalidArgument, "Descriptions must be valid Unicode text."); }
            return description;
        }

        private ScriptResult<IReadOnlyList<ScriptDefinition>> ListForNaming(ScriptProjectContext context) {
            var list = store.List(context);
            // Used wherever uniqueness depends on seeing every saved name. A single unreadable
            // program could hold a clashing name, so any listing warning becomes an IoFailure that
            // carries the warnings, one per line.
            if (list.Warnings.Count > 0) throw new ScriptFault(ScriptStatus.IoFailure, $"Cannot verify unique names while saved scripts are unreadable. {string.Join(Environment.NewLine, list.Warnings)}");
            return list;
        }

        /// <summary>
        /// Writes the root main file through the same steps as SaveFile.
        /// </summary>
        public ScriptResult<ScriptDefinition> SaveSource(ScriptProjectContext context, string scriptId, string? source) => SaveFile(context, scriptId, "script.py", source);

        public ScriptResult<ScriptDefinition> UpdateDescription(ScriptProjectContext context, string scriptId, string? description) =>
            Access(context, () => {
                description = ValidateDescription(description);
                // Only the description changes; the name and workspace come from the stored
                // definition.
                var definition = store.ReadDefinition(context, scriptId) with { Description = description };
                store.Rename(context, definition, () => RequireCurrent(context));
                return ScriptResult<ScriptDefinition>.Ok(definition);
            });

        public ScriptResult<ScriptDefinition> Rename(ScriptProjectContext context, string scriptId, string? name) =>
            Access(context, () => {
                name = ValidateName(name);
                var definition = store.ReadDefinition(context, scriptId);
                var all = ListForNaming(context);
                // The program's own id is skipped, so renaming to its current name, or changing
                // only letter case, succeeds.
                if (all.Value.Any(s => s.ScriptId != scriptId && StringComparer.OrdinalIgnoreCase.Equals(s.Name, name)))
                    throw new ScriptFault(ScriptStatus.NameCollision, "A script with that name already exists.");
                definition = definition with { Name = name! };
                store.Rename(context, definition, () => RequireCurrent(context));
                return ScriptResult<ScriptDefinition>.Ok(definition, all.Warnings);
            });

        /// <summary>
        /// Same two-stage checking as RenamePath, applied to removing the whole program through
        /// store.Delete.
        /// </summary>
        public ScriptResult<bool> Delete(ScriptProjectContext context, string scriptId) =>
            Access(context, () => { RequireStructuralMutation(context, scriptId); store.Delete(context, scriptId, () => BeforeStructuralCommit(context, scriptId)); return ScriptResult<bool>.Ok(true); });

        public ScriptResult<ScriptDefinition> Duplicate(ScriptProjectContext context, string scriptId) =>
            Access(context, () => {
                var definition = store.ReadDefinition(context, scriptId);
                var all = ListForNaming(context);
                var existing = new HashSet<string>(all.Value.Select(s => s.Name), StringComparer.OrdinalIgnoreCase);
                // The loop ends only when a free candidate is found. With "Report" and "Report
                // (Copy)" saved, copy 1 yields "Report (Copy)", which is taken, and copy 2 yields
                // "Report (Copy 2)".
                for (int copy = 1; ; copy++) {
                    var suffix = copy == 1 ? " (Copy)" : $" (Copy {copy})";
                    // The base is cut so that base plus suffix stays within 128 code units. "
                    // (Copy)" is 7 units long, so a 128-unit name is cut to 121; " (Copy 12)" is
                    // 10 long, which leaves 118.
                    var length = Math.Min(definition.Name.Length, 128 - suffix.Length);
                    // If the cut would end on the first half of a surrogate pair, one more unit is
                    // dropped so no lone high surrogate remains.
                    if (length > 0 && char.IsHighSurrogate(definition.Name[length - 1])) length--;
                    // Whitespace left at the end of a cut base is trimmed, so no double space
                    // comes before the suffix.
                    var candidate = definition.Name[..length].TrimEnd() + suffix;
                    if (!existing.Contains(candidate)) {
                        // The copy keeps the original's description, workspace and other fields.
                        // Only the id, name and creation time are replaced.
                        var duplicate = definition with { ScriptId = Guid.NewGuid().ToString("N"), Name = candidate, CreatedUtc = DateTime.UtcNow };
                        return ScriptResult<ScriptDefinition>.Ok(store.DuplicateProgram(context, scriptId, duplicate, () => RequireCurrent(context)), all.Warnings);
                    }
                }
            });

        /// <summary>
        /// Returns the main file's stored bytes as they are, byte order mark included, without
        /// decoding.
        /// </summary>
        public ScriptResult<byte[]> ExportSource(ScriptProjectContext context, string scriptId) =>
            Access(context, () => ScriptResult<byte[]>.Ok(store.Read(context, scriptId).SourceBytes));

        internal ScriptResult<bool> ValidateExecutionSource(ScriptProjectContext context, string scriptId,
            string path, string root, string expectedSha256) =>
            Access(context, () => {
                var document = store.Read(context, scriptId);
                var mainPath = store.SourcePath(context, scriptId);
                var mainRoot = Path.GetDirectoryName(store.SourcePath(context, scriptId))!;
                // Both the path and the root are recomputed from the store and compared ignoring
                // case. A captured path outside the current main location fails here, before the
                // content is hashed.
                if (!StringComparer.OrdinalIgnoreCase.Equals(path, mainPath) ||
                    !StringComparer.OrdinalIgnoreCase.Equals(root, mainRoot))
                    throw new ScriptFault(ScriptStatus.InvalidArgument, "The saved main is outside its captured program root.");
                // SHA-256 over the raw bytes, written as 64 lowercase hex characters. The
                // comparison is ordinal, so expectedSha256 must also be lowercase; an uppercase
                // digest would not match.
                var actual = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(document.SourceBytes)).ToLowerInvariant();
                if (!StringComparer.Ordinal.Equals(expectedSha256, actual))
                    throw new ScriptFault(ScriptStatus.InvalidArgument, "The saved main changed after input preparation. Run the program again.");
                return ScriptResult<bool>.Ok(true);
            });

        /// <summary>
        /// Callers hold EditorGate; the dictionary has no lock of its own.
        /// </summary>
        private static long Generation(string key) => EditorGenerations.TryGetValue(key, out var value) ? value : 0;
        private static void AdvanceGeneration(string key) => EditorGenerations[key] = Generation(key) + 1;
        /// <summary>
        /// An empty target stands for the whole program and affects every path. Otherwise a path
        /// matches itself or anything beneath it. Because the slash is added before comparing,
        /// target "lib" affects "lib" and "LIB/util.py" but not "library.py".
        /// </summary>
        private static bool Affects(string target, string path) => target.Length == 0
            || path.Equals(target, StringComparison.OrdinalIgnoreCase) || path.StartsWith(target + "/", StringComparison.OrdinalIgnoreCase);

        public ScriptResult<ScriptEditorFileBinding> OpenEditorFile(ScriptProjectContext context, string scriptId, string relativePath) =>
            Access(context, () => {
                // The file is read first, so a missing or unreadable file fails before any binding
                // exists. The document read here is handed to the new binding.
                var document = store.ReadFile(context, scriptId, relativePath, true);
                var binding = new ScriptEditorFileBinding(this, context, scriptId, relativePath, document);
                lock (EditorGate) {
                    var key = EditorKey(context, scriptId);
                    if (!FileEditors.TryGetValue(key, out var open)) FileEditors[key] = open = new();
                    open.Add(binding);
                    // Opening a tab advances the generation. Any preparation captured earlier then
                    // fails and must be prepared again, this time including the new tab.
                    AdvanceGeneration(key);
                }
                return ScriptResult<ScriptEditorFileBinding>.Ok(binding);
            });

        internal void CloseEditorFile(ScriptEditorFileBinding binding) {
            // Takes the data-root gate before EditorGate, the same order Access uses.
            lock (MutationGate(binding.Context)) lock (EditorGate) {
                var key = EditorKey(binding.Context, binding.ScriptId);
                // The generation advances only if this binding was actually in the set, so closing
                // the same tab twice advances it once.
                if (FileEditors.TryGetValue(key, out var open) && open.Remove(binding)) {
                    if (open.Count == 0) FileEditors.Remove(key);
                    AdvanceGeneration(key);
                }
                // The binding is invalidated even when it was not found in the set.
                if (binding.IsValid) binding.Invalidate("This file tab was closed.");
            }
        }

        private void RequireEditorFile(ScriptEditorFileBinding binding) {
            // An invalid binding fails immediately with the reason recorded when it was
            // invalidated.
            if (!binding.IsValid) throw new ScriptFault(ScriptStatus.MissingScript, binding.InvalidReason);
            try {
                RequireCurrent(binding.Context);
                store.ReadDefinition(binding.Context, binding.ScriptId);
                var target = store.Resolve(binding.Context, binding.ScriptId, binding.RelativePath, false, false, false);
                // A binding whose resolved target is no longer a file fails. The editor's buffer
                // is never used to recreate it.
                if (!File.Exists(target)) throw new ScriptFault(ScriptStatus.MissingScript, "The file was removed. This buffer cannot recreate it.");
            }
            catch (Exception ex) when (ex is ScriptFault or IOException or UnauthorizedAccessException) {
                // Any of these faults invalidates the binding for good, using the fault's message,
                // before the fault is rethrown. Later calls then stop at the first IsValid check.
                binding.Invalidate(ex.Message);
                throw;
            }
        }

        /// <summary>Confirms an open buffer and its saved path are still the immutable unit that was opened.</summary>
        internal ScriptResult<bool> RevalidateEditorFile(ScriptEditorFileBinding binding) {
            var result = Access(binding.Context, () => { RequireEditorFile(binding); return ScriptResult<bool>.Ok(true); });
            // Failures that Access turns into results, stale-context ones included, also
            // invalidate the binding. A binding that passes is left unchanged.
            if (!result.Succeeded) binding.Invalidate(result.Message);
            return result;
        }

        internal ScriptResult<ScriptDefinition> SaveEditorFile(ScriptEditorFileBinding binding, string? source, ScriptEditorMutation? mutation = null) {
            var result = Access(binding.Context, () => {
                RequireEditorFile(binding);
                // When a save is part of a prepared path change, the binding must be one of the
                // bindings captured by that preparation.
                if (mutation != null && !mutation.AffectedBindings.Contains(binding))
                    throw new ScriptFault(ScriptStatus.InvalidArgument, "This file is not part of the prepared path change.");
                // The same check runs once before any work and is handed to SaveFile as its
                // callback. It covers both the binding and the mutation, without the destination
                // check.
                void check() { RequireEditorFile(binding); mutation?.Owner.RequireEditorMutation(mutation, checkDestination: false); }
                check();
                ScriptStore.RequireEditableText(source);
                // Keeps the byte order mark on files that were opened with one. If the binding
                // recorded a UTF-8 BOM and the text does not start with U+FEFF, one is prepended,
                // so "x = 1" is stored as U+FEFF followed by "x = 1". Text that already starts
                // with U+FEFF is stored as given.
                var bytes = EncodeSource((binding.HasUtf8Bom && !source!.StartsWith('\uFEFF') ? "\uFEFF" : "") + source);
                var definition = store.ReadDefinition(binding.Context, binding.ScriptId);
                var saved = store.SaveFile(binding.Context, binding.ScriptId, binding.RelativePath, bytes, check);
                // Saving the mutation's own source file changes that path's identity. The recorded
                // SourceIdentity is refreshed so RequireEditorMutation does not treat this save as
                // the source being replaced. A save to a file inside a prepared folder leaves the
                // identity alone.
                if (mutation != null && mutation.RelativePath.Equals(binding.RelativePath, StringComparison.OrdinalIgnoreCase))
                    mutation.SourceIdentity = store.PathIdentity(binding.Context, binding.ScriptId, binding.RelativePath);
                return ScriptResult<ScriptDefinition>.Ok(definition with { LastSavedUtc = saved });
            });
            // Only a closed or changed project, or a missing file, invalidates the binding here.
            // Argument and I/O failures leave it usable for another attempt.
            if (result.Status is ScriptStatus.ProjectUnavailable or ScriptStatus.MissingScript) binding.Invalidate(result.Message);
            return result;
        }

        /// <summary>
        /// Unlike RequireStructuralMutation, this does not refuse because of open file bindings.
        /// Path-change flows account for those through the generation counter and the captured
        /// binding lists.
        /// </summary>
        private static void RequireNoLegacyEditorsOrRun(ScriptProjectContext context, string id) {
            if (ScriptExecutionLease.IsActive(context, id)) throw new ScriptFault(ScriptStatus.InvalidArgument, "A program cannot be renamed or deleted while its run is active or unsettled.");
            lock (EditorGate) if (Editors.ContainsKey(EditorKey(context, id))) throw new ScriptFault(ScriptStatus.InvalidArgument, "Close legacy program editors before changing this program's files.");
        }

        public ScriptResult<ScriptEditorMutation> PrepareEditorMutation(ScriptProjectContext context, string scriptId, string relativePath) =>
            Access(context, () => {
                // Captures the identity of the selected path as it is now. An empty path stands
                // for the whole program.
                RequireNoLegacyEditorsOrRun(context, scriptId); store.ReadDefinition(context, scriptId); var sourceId = store.PathIdentity(context, scriptId, relativePath);
                lock (EditorGate) {
                    var key = EditorKey(context, scriptId);
                    // Only bindings that are still valid and lie at or under the path are
                    // captured. The snapshot and the generation are read together under the same
                    // lock, so they describe the same moment.
                    var affected = FileEditors.TryGetValue(key, out var open) ? open.Where(b => b.IsValid && Affects(relativePath, b.RelativePath)).ToArray() : Array.Empty<ScriptEditorFileBinding>();
                    return ScriptResult<ScriptEditorMutation>.Ok(new ScriptEditorMutation(this, context, scriptId, relativePath, Generation(key), affected, sourceId));
                }
            });

        /// <summary>Binds and authorizes one destination immediately before a replacement dialog is shown.</summary>
        public ScriptResult<ScriptProgramTarget> BindEditorMutationDestination(ScriptEditorMutation preparation, string destination) =>
            Access(preparation.Context, () => {
                // The destination check is skipped because no destination is bound yet, or a new
                // one is about to replace it.
                RequireEditorMutation(preparation, checkDestination: false);
                var bound = store.EditorRenameTarget(preparation.Context, preparation.ScriptId, preparation.RelativePath, destination);
                preparation.Destination = destination;
                // The destination's parent identity is recorded so later validation can tell if
                // that folder was swapped in the meantime.
                preparation.DestinationParentIdentity = bound.Parent;
                return ScriptResult<ScriptProgramTarget>.Ok(new ScriptProgramTarget(store.ReadDefinition(preparation.Context, preparation.ScriptId), bound.Kind, preparation.RelativePath, destination));
            });

        /// <summary>Validates a prepared external path change without altering or consuming it.</summary>
        public ScriptResult<bool> ValidateEditorMutation(ScriptEditorMutation preparation) =>
            Access(preparation.Context, () => { RequireEditorMutation(preparation); return ScriptResult<bool>.Ok(true); });

        private void RequireEditorMutation(ScriptEditorMutation preparation, bool allowConsumed = false, bool checkDestination = true) {
            // Fails for a preparation from another instance, or for one already used. The
            // allowConsumed flag lets commit callbacks pass after the preparation was marked
            // consumed.
            if (preparation.Owner != this || (!allowConsumed && preparation.Consumed)) throw new ScriptFault(ScriptStatus.InvalidArgument, "This file change is no longer available. Prepare it again.");
            RequireCurrent(preparation.Context);
            RequireNoLegacyEditorsOrRun(preparation.Context, preparation.ScriptId);
            // Any open, close or commit for the program since preparation has moved the
            // generation, which means the captured binding list may no longer be complete.
            lock (EditorGate) { if (Generation(EditorKey(preparation.Context, preparation.ScriptId)) != preparation.Generation) throw new ScriptFault(ScriptStatus.InvalidArgument, "Open file tabs changed. Resolve the affected editors again."); }
            if (store.PathIdentity(preparation.Context, preparation.ScriptId, preparation.RelativePath) != preparation.SourceIdentity) throw new ScriptFault(ScriptStatus.InvalidArgument, "The selected source was replaced. Refresh and confirm the path change again.");
            // The bound destination is resolved again and its parent identity compared with the
            // one recorded at binding time.
            if (checkDestination && preparation.Destination != null &&
                store.EditorRenameTarget(preparation.Context, preparation.ScriptId, preparation.RelativePath, preparation.Destination).Parent
                    != preparation.DestinationParentIdentity)
                throw new ScriptFault(ScriptStatus.InvalidArgument, "The destination folder was replaced. Refresh and confirm the path change again.");
        }

        /// <summary>Revalidates and applies a prepared program/file rename, no-overwrite move, or whole-program deletion.</summary>
        public ScriptResult<bool> CommitEditorMutation(ScriptEditorMutation preparation, string? newRelativePath, bool deleteProgram = false) {
            // Ownership is checked before Access, so a foreign preparation fails without taking
            // the gate or checking the context.
            if (preparation.Owner != this) return ScriptResult<bool>.Fail(ScriptStatus.InvalidArgument, "This preparation belongs to another program owner.");
            return Access(preparation.Context, () => {
                if (preparation.Consumed) throw new ScriptFault(ScriptStatus.InvalidArgument, "This file change has already been attempted. Prepare it again.");
                // Marked consumed before any check runs, so a commit that fails for any reason
                // cannot be retried with the same preparation.
                preparation.Consumed = true;
                void check() => RequireEditorMutation(preparation, allowConsumed: true);
                // The same check is also passed to the store as its callback.
                check();
                // Once a destination has been bound, the commit must name exactly that path,
                // compared case-sensitively.
                if (preparation.Destination != null && !string.Equals(preparation.Destination, newRelativePath, StringComparison.Ordinal))
                    throw new ScriptFault(ScriptStatus.InvalidArgument, "The destination changed after preparation. Confirm the path change again.");
                // An empty prepared path may only be used to delete the whole program, and
                // whole-program deletion needs an empty prepared path and no new path. For
                // example, preparing "" and committing with deleteProgram false fails here.
                if (deleteProgram != (preparation.RelativePath.Length == 0) || (deleteProgram && newRelativePath != null))
                    throw new ScriptFault(ScriptStatus.InvalidArgument, "Whole-program deletion requires a whole-program preparation.");
                try {
                    // A null new path deletes the prepared path; any other value renames it.
                    if (deleteProgram) store.Delete(preparation.Context, preparation.ScriptId, check);
                    else if (newRelativePath == null) store.DeletePath(preparation.Context, preparation.ScriptId, preparation.RelativePath, check);
                    else store.RenamePath(preparation.Context, preparation.ScriptId, preparation.RelativePath, newRelativePath, check);
                }
                catch {
                    // After a failed store call, each captured binding is rechecked, which
                    // invalidates those whose file is gone or no longer resolves. The original
                    // exception is then rethrown for Access to convert.
                    foreach (var binding in preparation.AffectedBindings) binding.Owner.RevalidateEditorFile(binding);
                    throw;
                }
                lock (EditorGate) {
                    foreach (var binding in preparation.AffectedBindings)
                        if (newRelativePath == null) binding.Invalidate("This saved file was deleted. Its buffer is retained for copying only.");
                        else binding.RelativePath = newRelativePath + binding.RelativePath[preparation.RelativePath.Length..];
                    // Advancing the generation makes any other preparation for this program, taken
                    // before this commit, fail.
                    AdvanceGeneration(EditorKey(preparation.Context, preparation.ScriptId));
                }
                return ScriptResult<bool>.Ok(true);
            });
        }

        private static void RequireExamplesIdle() {
            // Checks for a run of any program in any project, not only the target one.
            if (ScriptExecutionLease.IsAnyActive) throw new ScriptFault(ScriptStatus.InvalidArgument, "Wait for the active script run to finish before using an example.");
        }

        public ScriptResult<ScriptDefinition> CreateExample(ScriptProjectContext context, string? name, string? description, string source) =>
            Access(context, () => {
                RequireExamplesIdle();
                name = ValidateName(name); description = ValidateDescription(description);
                ScriptStore.RequireEditableText(source);
                var bytes = EncodeSource(source);
                var existing = ListForNaming(context);
                var used = new HashSet<string>(existing.Value.Select(s => s.Name), StringComparer.OrdinalIgnoreCase);
                var unique = name!;
                // Collisions are numbered from 2: with "Demo" taken the result is "Demo (2)", then
                // "Demo (3)". The base is cut so the suffix fits within 128 units; " (2)" leaves
                // 124.
                for (int copy = 2; used.Contains(unique); copy++) {
                    var suffix = $" ({copy})";
                    var length = Math.Min(name!.Length, 128 - suffix.Length);
                    if (length > 0 && char.IsHighSurrogate(name[length - 1])) length--;
                    unique = name[..length].TrimEnd() + suffix;
                }
                var definition = new ScriptDefinition(1, Guid.NewGuid().ToString("N"), unique, description!, DateTime.UtcNow);
                // The store's callback repeats both the context check and the idle check.
                return ScriptResult<ScriptDefinition>.Ok(store.Create(context, definition, bytes, () => { RequireCurrent(context); RequireExamplesIdle(); }), existing.Warnings);
            });

        public ScriptResult<ScriptDefinition> CommitExampleReplacement(ScriptEditorMutation preparation, string? source) {
            if (preparation.Owner != this) return ScriptResult<ScriptDefinition>.Fail(ScriptStatus.InvalidArgument, "This preparation belongs to another program owner.");
            return Access(preparation.Context, () => {
                RequireExamplesIdle();
                RequireEditorMutation(preparation);
                // Only a preparation for the root script.py, with no bound destination, qualifies.
                if (!preparation.RelativePath.Equals("script.py", StringComparison.OrdinalIgnoreCase) || preparation.Destination != null)
                    throw new ScriptFault(ScriptStatus.InvalidArgument, "An example can replace only the root script.py.");
                ScriptStore.RequireEditableText(source);
                var bytes = EncodeSource(source);
                var definition = store.ReadDefinition(preparation.Context, preparation.ScriptId);
                // Consumed is set only after validation and encoding succeed, so bad input leaves
                // the preparation usable. After this point the save's callback validates with
                // allowConsumed.
                preparation.Consumed = true;
                void check() { RequireExamplesIdle(); RequireEditorMutation(preparation, allowConsumed: true); }
                var saved = store.SaveFile(preparation.Context, preparation.ScriptId, "script.py", bytes, check);
                // The generation advances after the save, so other preparations for this program
                // fail.
                lock (EditorGate) AdvanceGeneration(EditorKey(preparation.Context, preparation.ScriptId));
                return ScriptResult<ScriptDefinition>.Ok(definition with { LastSavedUtc = saved });
            });
        }

        internal ScriptResult<ScriptExplorerTarget> GetExplorerTarget(ScriptProjectContext context, string id, string? relativePath = null) => Access(context, () => ScriptResult<ScriptExplorerTarget>.Ok(store.GetExplorerTarget(context, id, relativePath)));

        /// <summary>Copies one verified file to a native destination; the caller performs its own dialog and cleanup on failure.</summary>
        public ScriptResult<bool> ExportFile(ScriptProjectContext context, string scriptId, string relativePath, string destinationFile) =>
            Access(context, () => { store.ExportFile(context, scriptId, relativePath, destinationFile, () => RequireCurrent(context)); return ScriptResult<bool>.Ok(true); });

        /// <summary>Captures a one-way source contract. Preparation alone grants no durable import authority.</summary>
        public ScriptResult<ScriptFolderImport> PrepareFolderImport(ScriptProjectContext context, string sourceFolder, string importMode, string? name = null, string? programId = null) =>
            Access(context, () => {
                // Exactly two argument shapes are accepted: "createNew" with a name and no
                // programId, or "mergeExisting" with a programId and no name. The mode strings are
                // compared case-sensitively.
                if (importMode is not ("createNew" or "mergeExisting") || (importMode == "createNew" ? name == null || programId != null : name != null || programId == null))
                    throw new ScriptFault(ScriptStatus.InvalidArgument, "Choose createNew with name, or mergeExisting with programId.");
                var source = store.ValidateImportSource(context, sourceFolder);
                ScriptDefinition? original = null; ScriptEditorMutation? preparation = null;
                // For a new program, the name is validated and ListForNaming runs only to refuse
                // while any saved program is unreadable. The final unique name is chosen at
                // commit.
                if (importMode == "createNew") { name = ValidateName(name); ListForNaming(context); }
                else {
                    // A merge takes its name from the target program and keeps its definition for
                    // comparison at commit.
                    RequireNoLegacyEditorsOrRun(context, programId!); original = store.ReadDefinition(context, programId!); name = original.Name;
                    // A nested Access on the same thread, allowed because the gate is reentrant.
                    // Its whole-program preparation captures the open bindings a merge may
                    // overwrite. A failed result is rethrown as a fault with the same status and
                    // message.
                    var editor = PrepareEditorMutation(context, programId!, "");
                    if (!editor.Succeeded) throw new ScriptFault(editor.Status, editor.Message);
                    preparation = editor.Value!;
                }
                var summary = store.InspectImport(context, source, programId, out var scopeSha);
                // For a new program, the target identity is null and the generation 0;
                // RequireFolderImport checks those fields only for merges.
                return ScriptResult<ScriptFolderImport>.Ok(new ScriptFolderImport(this, context, importMode, source, name!, original,
                    store.ImportSourceIdentity(source), original == null ? null : store.PathIdentity(context, programId!, ""),
                    original == null ? 0 : Generation(EditorKey(context, programId!)), summary, preparation, scopeSha));
            });

        /// <summary>
        /// Runs the same checks that commit uses, without consuming the preparation.
        /// </summary>
        public ScriptResult<bool> ValidateFolderImport(ScriptFolderImport preparation) => Access(preparation.Context, () => { RequireFolderImport(preparation); return ScriptResult<bool>.Ok(true); });

        private void RequireFolderImport(ScriptFolderImport preparation, bool committing = false) {
            // The committing flag lets the commit callback validate after Consumed was set.
            if (preparation.Owner != this || (!committing && preparation.Consumed)) throw new ScriptFault(ScriptStatus.InvalidArgument, "This import preparation is no longer available. Prepare it again.");
            RequireCurrent(preparation.Context);
            var source = store.ValidateImportSource(preparation.Context, preparation.SourceFolder);
            if (store.ImportSourceIdentity(source) != preparation.SourceIdentity) throw new ScriptFault(ScriptStatus.InvalidArgument, "The import source was replaced. Prepare and approve the import again.");
            if (preparation.Original != null) {
                var programId = preparation.ProgramId!;
                RequireNoLegacyEditorsOrRun(preparation.Context, programId);
                // For a merge, three things must be unchanged: the program root's identity, its
                // definition as compared by ImportDefinitionMatches, and the editor generation.
                if (store.PathIdentity(preparation.Context, programId, "") != preparation.TargetIdentity
                    || !ImportDefinitionMatches(store.ReadDefinition(preparation.Context, programId), preparation.Original)
                    || Generation(EditorKey(preparation.Context, programId)) != preparation.Generation)
                    throw new ScriptFault(ScriptStatus.InvalidArgument, "The import target or its editors changed. Prepare and approve the import again.");
                // The open bindings whose paths the import would overwrite are derived again from
                // the current source, and must equal, in the same order, those recorded at
                // preparation.
                if (!preparation.EditorMutation!.AffectedBindings
                        .Where(b => ScriptStore.ImportContainsFile(source, b.RelativePath)).SequenceEqual(preparation.OverwrittenBindings))
                    throw new ScriptFault(ScriptStatus.InvalidArgument, "The import's affected editor files changed. Prepare and approve the import again.");
            }
            store.InspectImport(preparation.Context, source, preparation.ProgramId, out var actualScopeSha);
            // The scope hash is recomputed and compared, so any change to the import's paths or
            // overwrite set since approval fails the import.
            if (actualScopeSha != preparation.ScopeSha256) throw new ScriptFault(ScriptStatus.InvalidArgument, "The import path or overwrite scope changed. Prepare and approve the import again.");
        }

        /// <summary>Only an exact never-run root-file projection may be refreshed by an overwrite import.</summary>
        private static bool ImportDefinitionMatches(ScriptDefinition current, ScriptDefinition original) {
            // A merge is allowed only when the stored definition still matches the one captured at
            // preparation.
            var currentWorkspace = current.EditorWorkspace;
            var originalWorkspace = original.EditorWorkspace;
            if (currentWorkspace != null && originalWorkspace != null) {
                // Record equality would compare OpenFiles as a single reference. The list is
                // therefore compared element by element, then copied into the current workspace so
                // the remaining members can be compared with ==.
                if (!currentWorkspace.OpenFiles.SequenceEqual(originalWorkspace.OpenFiles) ||
                    currentWorkspace with { OpenFiles = originalWorkspace.OpenFiles } != originalWorkspace) return false;
            }
            else if (currentWorkspace != originalWorkspace) return false;
            // Definitions match when they differ at most in LastSavedUtc, with workspaces already
            // compared above. A later save time alone still matches; a changed description does
            // not.
            return current with { LastSavedUtc = default, EditorWorkspace = originalWorkspace }
                == original with { LastSavedUtc = default };
        }

        public ScriptResult<ScriptImportReport> CommitFolderImport(ScriptFolderImport preparation) =>
            Access(preparation.Context, () => {
                RequireFolderImport(preparation);
                // Consumed is set after the first full check, and the store's callback checks
                // again with committing set.
                preparation.Consumed = true;
                var context = preparation.Context;
                // A merge reuses the original definition. A new import starts with a fresh id, an
                // empty description and the current time.
                var definition = preparation.Original ?? new ScriptDefinition(1, Guid.NewGuid().ToString("N"), preparation.Name, "", DateTime.UtcNow);
                // The callback returns the definition the store publishes.
                var result = store.ImportFolder(context, preparation, definition, () => {
                    RequireFolderImport(preparation, committing: true);
                    if (preparation.Original != null) return definition;
                    var existing = new HashSet<string>(ListForNaming(context).Value.Select(p => p.Name), StringComparer.OrdinalIgnoreCase);
                    var unique = preparation.Name;
                    // For a new program, numbering starts at 1: with "Data" taken, the result is
                    // "Data (1)", then "Data (2)". Each candidate passes through ValidateName.
                    for (int copy = 1; existing.Contains(unique); copy++) {
                        var suffix = $" ({copy})";
                        var length = Math.Min(preparation.Name.Length, 128 - suffix.Length);
                        if (length > 0 && char.IsHighSurrogate(preparation.Name[length - 1])) length--;
                        unique = ValidateName(preparation.Name[..length].TrimEnd() + suffix);
                    }
                    return definition with { Name = unique };
                });
                // After a merge that the store reports as "committed" or "recoveryRequired", every
                // valid binding of the program is invalidated and the generation advanced. Other
                // outcomes leave the bindings alone.
                if (preparation.ProgramId != null && result.Value?.Publication is "committed" or "recoveryRequired")
                    lock (EditorGate) {
                        foreach (var binding in CaptureAffectedBindings(context, preparation.ProgramId, "")) {
                            binding.Invalidate("This program was imported externally. Its buffer is retained for copying; reopen the saved file before editing.");
                        }
                        AdvanceGeneration(EditorKey(context, preparation.ProgramId));
                    }
                return result;
            });

        /// <summary>Reads one current UTF-8 root main or nested text file under the program contract.</summary>
        public ScriptResult<ScriptDocument> ReadText(ScriptProjectContext context, string programId, string relativePath) =>
            Access(context, () => ScriptResult<ScriptDocument>.Ok(store.ReadText(context, programId, relativePath)));

        public ScriptResult<ScriptDefinition> WriteText(ScriptProjectContext context, string programId, string relativePath, string mode, string text) =>
            Access(context, () => {
                // The mode strings are matched case-sensitively.
                if (mode is not ("create" or "replace" or "upsert")) throw new ScriptFault(ScriptStatus.InvalidArgument, "mode is required: choose create, replace, or upsert.");
                // The text is held to the same null and size limits as editor saves.
                var bytes = EncodeSource(text);
                var definition = store.ReadDefinition(context, programId);
                var saved = store.WriteText(context, programId, relativePath, mode, bytes, () => RequireCurrent(context));
                return ScriptResult<ScriptDefinition>.Ok(definition with { LastSavedUtc = saved });
            });

        /// <summary>Captures one saved root contract. Declaration and UTF-8 faults stay present but blocked.</summary>
        public ScriptResult<ScriptProgramSummary> ReadProgramSummary(ScriptProjectContext context, string programId) =>
            Access(context, () => {
                var definition = store.ReadDefinition(context, programId);
                // A missing main still returns success, with the available flag false and a
                // message, so callers can list the program anyway.
                if (!store.MainAvailable(context, programId)) return ScriptResult<ScriptProgramSummary>.Ok(new(definition, false, null, "The saved main script.py is missing or unavailable."));
                // Invalid input declarations, and faults while reading the main, also return
                // success, with available true, no properties and an explanatory message. A broken
                // main does not hide the program.
                try {
                    var main = store.ReadText(context, programId, "script.py");
                    var contract = ScriptInputContract.Parse(main.Source);
                    var properties = new Dictionary<string, object?>();
                    // Each declaration becomes one property keyed by its name; a later declaration
                    // with the same name overwrites an earlier one. Only type is always written,
                    // and the other keys appear only when they differ from their defaults:
                    // required only as false, multiple only as true.
                    foreach (var input in contract.Declarations) {
                        var property = new Dictionary<string, object?>{["type"]=input.Type};
                        if (input.Description!=null) property["description"]=input.Description;
                        if (input.HasDefault) property["default"]=input.DefaultValue;
                        if (!input.Required) property["required"]=false;
                        if (input.Format!=null) property["format"]=input.Format;
                        if (input.Mode!=null) property["mode"]=input.Mode;
                        if (input.Extensions!=null) property["extensions"]=input.Extensions;
                        if (input.ChoicesSource!=null) property["choices_source"]=input.ChoicesSource;
                        if (input.Multiple) property["multiple"]=true;
                        // Choices are written as objects with value and label.
                        if (input.Choices!=null) property["choices"]=input.Choices.Select(c=>new { value = c.Value, label = c.Label }).ToArray();
                        // The number's JSON text is parsed and cloned so the element outlives the
                        // disposed document. The value is carried as a JSON number rather than
                        // converted to a .NET numeric type.
                        if (input.Minimum!=null) using (var min=JsonDocument.Parse(input.Minimum.JsonNumber)) { property["min"]=min.RootElement.Clone(); }
                        if (input.Maximum!=null) using (var max=JsonDocument.Parse(input.Maximum.JsonNumber)) { property["max"]=max.RootElement.Clone(); }
                        properties[input.Name] = property;
                    }
                    return ScriptResult<ScriptProgramSummary>.Ok(new(definition, true, JsonSerializer.SerializeToElement(properties), null));
                }
                catch (ScriptInputContractException) { return ScriptResult<ScriptProgramSummary>.Ok(new(definition, true, null, "The saved main has an invalid input declaration. Correct its aquatwin-inputs header before running.")); }
                catch (Exception ex) when (ex is ScriptFault or IOException or UnauthorizedAccessException or DecoderFallbackException)
                { return ScriptResult<ScriptProgramSummary>.Ok(new(definition, true, null, "The saved main cannot be read as bounded UTF-8 text. Other program files remain accessible.")); }
            });

        /// <summary>
        /// Uses the same page-reader pattern as OpenFolder.
        /// </summary>
        public ScriptResult<ScriptProgramEnumeration> OpenPrograms(ScriptProjectContext context, string? query) =>
            Access(context, () => ScriptResult<ScriptProgramEnumeration>.Ok(store.OpenPrograms(context, query, read => Access(context, () => ScriptResult<ScriptProgramPage>.Ok(read())))));

        public ScriptResult<ScriptDefinition> ValidateTextWrite(ScriptProjectContext context, string programId, string relativePath, string mode, string text) =>
            Access(context, () => {
                if (mode is not ("create" or "replace" or "upsert")) throw new ScriptFault(ScriptStatus.InvalidArgument, "mode is required: choose create, replace, or upsert.");
                // A dry run of WriteText: the encoded bytes are discarded.
                EncodeSource(text);
                var definition = store.ReadDefinition(context, programId);
                store.ValidateTextWrite(context, programId, relativePath, mode);
                return ScriptResult<ScriptDefinition>.Ok(definition);
            });

        /// <summary>
        /// Returns the trimmed name that Create would store.
        /// </summary>
        public ScriptResult<string> ValidateProgramCreation(ScriptProjectContext context,string? name) =>
            Access(context, () => { name=ValidateName(name); if(ListForNaming(context).Value.Any(s=>StringComparer.OrdinalIgnoreCase.Equals(s.Name,name))) throw new ScriptFault(ScriptStatus.NameCollision,"A program with that name already exists."); return ScriptResult<string>.Ok(name); });
        public ScriptResult<ScriptProgramTarget> ValidateProgramRename(ScriptProjectContext context,string id,string? name) =>
            Access(context,()=>{name=ValidateName(name); var d=store.ReadDefinition(context,id); if(ListForNaming(context).Value.Any(s=>s.ScriptId!=id&&StringComparer.OrdinalIgnoreCase.Equals(s.Name,name))) throw new ScriptFault(ScriptStatus.NameCollision,"A program with that name already exists."); return ScriptResult<ScriptProgramTarget>.Ok(new(d,"program"));});
        /// <summary>
        /// The folder path is checked against the program without creating anything here.
        /// </summary>
        public ScriptResult<ScriptProgramTarget> ValidateFolderCreation(ScriptProjectContext context,string id,string relativePath) =>
            Access(context,()=>{var d=store.ReadDefinition(context,id); store.ValidateFolderCreation(context,id,relativePath); return ScriptResult<ScriptProgramTarget>.Ok(new(d,"folder",relativePath));});
        /// <summary>Validates a prepared external path rename without any dialog or mutation. The caller remains responsible for dialog cancellation and final result reporting.</summary>
        public ScriptResult<ScriptProgramTarget> ValidateExternalPathRename(ScriptProjectContext context,string id,string relativePath,string newRelativePath) =>
            Access(context,()=>{RequireNoLegacyEditorsOrRun(context,id); var d=store.ReadDefinition(context,id); var k=store.ValidatePathRename(context,id,relativePath,newRelativePath); return ScriptResult<ScriptProgramTarget>.Ok(new(d,k,relativePath));});
        /// <summary>
        /// A dry run of Duplicate: it needs a fully readable listing and a copy root for the
        /// program, and discards both.
        /// </summary>
        public ScriptResult<ScriptProgramTarget> ValidateProgramDuplicate(ScriptProjectContext context, string id) =>
            Access(context, () => {
                var d = store.ReadDefinition(context, id);
                ListForNaming(context);
                store.ProjectCopyRoot(context, id);
                return ScriptResult<ScriptProgramTarget>.Ok(new(d, "program"));
            });
        /// <summary>
        /// Program deletion is always recursive and has no relative path.
        /// </summary>
        public ScriptResult<ScriptProgramTarget> ValidateProgramDeletion(ScriptProjectContext context,string id) => ValidateDeletion(context,id,null,true);
        public ScriptResult<ScriptProgramTarget> ValidatePathDeletion(ScriptProjectContext context,string id,string relativePath,bool recursive) => ValidateDeletion(context,id,relativePath,recursive);
        private ScriptResult<ScriptProgramTarget> ValidateDeletion(ScriptProjectContext context,string id,string? relativePath,bool recursive)=>Access(context,()=>{RequireNoLegacyEditorsOrRun(context,id); var d=store.ReadDefinition(context,id); var k=store.ValidateDeletion(context,id,relativePath,recursive); return ScriptResult<ScriptProgramTarget>.Ok(new(d,k,relativePath));});
        public ScriptResult<ScriptProgramTarget> ValidateProgramExport(ScriptProjectContext context,string id,string? destination) => ValidateExport(context,id,null,destination);
        public ScriptResult<ScriptProgramTarget> ValidateFileExport(ScriptProjectContext context,string id,string relativePath,string? destination) => ValidateExport(context,id,relativePath,destination);
        /// <summary>
        /// The false flag passes through to ExportTarget unchanged. The result reports the
        /// destination the store resolved.
        /// </summary>
        private ScriptResult<ScriptProgramTarget> ValidateExport(ScriptProjectContext context,string id,string? relativePath,string? destination)=>Access(context,()=>{var d=store.ReadDefinition(context,id); var r=store.ExportTarget(context,id,relativePath,destination,false); return ScriptResult<ScriptProgramTarget>.Ok(new(d,relativePath==null?"program":"file",relativePath,r.Destination));});
        /// <summary>Renames a saved relative path after the caller revalidates; affected open editors are invalidated.</summary>
        public ScriptResult<bool> RenamePathExternal(ScriptProjectContext context,string id,string relativePath,string newRelativePath) =>
            Access(context,()=>{RequireNoLegacyEditorsOrRun(context,id); store.ReadDefinition(context,id); var affected=CaptureAffectedBindings(context,id,relativePath); store.RenamePath(context,id,relativePath,newRelativePath,()=>{RequireCurrent(context);RequireNoLegacyEditorsOrRun(context,id);}); lock(EditorGate){foreach(var binding in affected)binding.Invalidate("This saved path was renamed externally. Its buffer is retained at the old address for copying only.");AdvanceGeneration(EditorKey(context,id));} return ScriptResult<bool>.Ok(true);});
        public ScriptResult<ScriptDeletionReport> DeletePathExternal(ScriptProjectContext context,string id,string relativePath,bool recursive) => DeleteExternal(context,id,relativePath,recursive);
        public ScriptResult<ScriptDeletionReport> DeleteProgramExternal(ScriptProjectContext context,string id) => DeleteExternal(context,id,null,true);
        /// <summary>
        /// Captures valid bindings at or under the path ("" means the whole program) before
        /// deleting anything. The tracker calls back for each removed entry. For a path deletion,
        /// every removal invalidates all captured bindings. For a whole-program deletion, removing
        /// metadata.json invalidates only a binding at that path; any other removal invalidates
        /// all. After a failure, the status is the fault's own only when nothing was removed;
        /// otherwise it is IoFailure.
        /// </summary>
        private ScriptResult<ScriptDeletionReport> DeleteExternal(ScriptProjectContext context,string id,string? relativePath,bool recursive)=>Access(context,()=>{RequireNoLegacyEditorsOrRun(context,id); store.ReadDefinition(context,id); store.ValidateDeletion(context,id,relativePath,recursive); var affected=CaptureAffectedBindings(context,id,relativePath??""); var tracker=store.CreateDeletionTracker(context,id,relativePath,removed=>{lock(EditorGate){foreach(var binding in affected)if(relativePath!=null||!removed.Equals("metadata.json",StringComparison.OrdinalIgnoreCase)||Affects(removed,binding.RelativePath))binding.Invalidate("This saved target was removed during deletion. Its buffer cannot attach to a replacement at the same address.");}});try{store.DeleteExternal(context,id,relativePath,recursive,()=>{RequireCurrent(context);RequireNoLegacyEditorsOrRun(context,id);store.ValidateDeletion(context,id,relativePath,recursive);},tracker);lock(EditorGate){foreach(var binding in affected)binding.Invalidate("This saved file was deleted externally. Its buffer is retained for copying only.");AdvanceGeneration(EditorKey(context,id));}return ScriptResult<ScriptDeletionReport>.Ok(tracker.Finish(true));}
        catch(Exception ex) when(ex is IOException or UnauthorizedAccessException or ScriptFault){if(!tracker.AtOriginalTarget)lock(EditorGate){foreach(var binding in affected)binding.Invalidate("The original saved target remains in deletion recovery staging. Its buffer cannot attach to a replacement tree.");}foreach(var binding in affected) binding.Owner.RevalidateEditorFile(binding);lock(EditorGate)AdvanceGeneration(EditorKey(context,id));var fault=ex as ScriptFault;return new ScriptResult<ScriptDeletionReport>(fault!=null&&tracker.RemovedCount==0?fault.Status:ScriptStatus.IoFailure,tracker.Finish(false),"Deletion did not complete. Inspect the bounded removed/remaining scope and recovery facts; no rollback is promised.",Array.Empty<string>());}});
        /// <summary>
        /// A snapshot taken under EditorGate; reentrant when the caller already holds the lock.
        /// </summary>
        private static ScriptEditorFileBinding[] CaptureAffectedBindings(ScriptProjectContext context,string id,string relativePath){lock(EditorGate)return FileEditors.TryGetValue(EditorKey(context,id),out var open)?open.Where(binding=>binding.IsValid&&Affects(relativePath,binding.RelativePath)).ToArray():Array.Empty<ScriptEditorFileBinding>();}
        /// <summary>
        /// The destination directory and the context callback pass through to the store.
        /// </summary>
        public ScriptResult<bool> ExportProgram(ScriptProjectContext context, string scriptId, string? destinationDirectory) =>
            Access(context, () => { store.ExportProgram(context, scriptId, destinationDirectory, () => RequireCurrent(context)); return ScriptResult<bool>.Ok(true); });

        public ScriptResult<bool> ExportFolder(ScriptProjectContext context, string scriptId, string relativePath, string? destinationDirectory) =>
            Access(context, () => { store.ExportFolder(context, scriptId, relativePath, destinationDirectory, () => RequireCurrent(context)); return ScriptResult<bool>.Ok(true); });

        /// <summary>Project-move/export hook: captures the per-project programs root under the requested project context.</summary>
        public ScriptResult<IReadOnlyList<string>> GetProjectCopyRoots(ScriptProjectContext context) => Access(context, () => ScriptResult<IReadOnlyList<string>>.Ok(ProjectCopyRoots(context)));

        /// <summary>Invokes a caller-owned copy while this library instance remains admitted for the exact project context.</summary>
        public ScriptResult<bool> WithProjectCopyRoots(ScriptProjectContext context, Action<IReadOnlyList<string>> copy) =>
            Access(context, () => {
                // An ArgumentNullException is not one of the types Access converts, so it
                // propagates to the caller.
                if (copy == null) throw new ArgumentNullException(nameof(copy));
                // The copy runs while the data-root gate is held, so every other library call for
                // that root waits until it returns.
                copy(ProjectCopyRoots(context));
                return ScriptResult<bool>.Ok(true);
            });

        private IReadOnlyList<string> ProjectCopyRoots(ScriptProjectContext context) {
            var list = store.List(context);
            // Any failed listing or warning aborts, so a copy never goes ahead with an unreadable
            // program left out.
            if (!list.Succeeded || list.Warnings.Count != 0) throw new ScriptFault(ScriptStatus.IoFailure, $"Could not validate programs for project copy. {string.Join(Environment.NewLine, list.Warnings)}");
            var roots = new List<string>();
            foreach (var program in list.Value) roots.Add(store.ProjectCopyRoot(context, program.ScriptId));
            // The context is checked again after all roots are collected.
            RequireCurrent(context);
            return roots;
        }

        /// <summary>Run path: verifies main is authored without audit or publication, or returns typed policy state.</summary>
        public ScriptResult<ScriptMainFilePresence> ProbeMainFile(ScriptProjectContext context, string scriptId) =>
            Access(context, () => { var state = store.ProbeMainFile(context, scriptId); RequireCurrent(context); return ScriptResult<ScriptMainFilePresence>.Ok(state); });

        /// <summary>Metadata-load path: the only read API permitted to reinstate and audit a missing main.</summary>
        public ScriptResult<ScriptMainFileState> EnsureMainFile(ScriptProjectContext context, string scriptId) =>
            Access(context, () => { RequireNoLegacyEditorsOrRun(context, scriptId); return ScriptResult<ScriptMainFileState>.Ok(store.EnsureMainFile(context, scriptId, () => { RequireCurrent(context); RequireNoLegacyEditorsOrRun(context, scriptId); })); });

        /// <summary>
        /// Handed back by RegisterOpenEditor and holds one count in Editors.
        /// </summary>
        private sealed class EditorRegistration : IDisposable {
            private string? key;
            internal EditorRegistration(string key) => this.key = key;
            public void Dispose() { lock (EditorGate) {
                if (key == null) return;
                if (Editors[key] == 1) Editors.Remove(key); else Editors[key]--;
                // Clearing the key makes a second Dispose do nothing, so one registration never
                // decrements the count twice.
                key = null;
            } }
        }
    }

}
