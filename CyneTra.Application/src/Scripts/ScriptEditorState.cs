/*
 * These types are handles and result records passed between an editor and its ScriptLibrary owner.
 * A ScriptEditorFileBinding holds an open document with its project context and hands saving,
 * revalidation and closing back to that owner, which can mark it invalid with a reason.
 * ScriptEditorMutation and ScriptFolderImport record an owner, context, generation number and an
 * internal Consumed flag for a pending change. A folder import may carry an editor mutation and
 * keeps only those of its affected bindings whose paths the import contains. The remaining records
 * are plain result shapes for imports and program listings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace CyneTra.Application.Scripts
{
    public sealed class ScriptEditorFileBinding : IDisposable
    {
        internal ScriptLibrary Owner { get; }
        internal ScriptProjectContext Context { get; }
        internal string ScriptId { get; }
        public string RelativePath { get; internal set; }
        public ScriptDocument Document { get; }
        internal bool HasUtf8Bom { get; }
        public bool IsValid { get; private set; } = true;
        public string InvalidReason { get; private set; } = "";
        internal ScriptEditorFileBinding(ScriptLibrary owner, ScriptProjectContext context, string id, string path,
            ScriptDocument document)
        {
            Owner = owner;
            Context = context;
            ScriptId = id;
            RelativePath = path;
            Document = document;
            // Checks the loaded source for a leading U+FEFF byte order mark. The value is fixed at
            // construction and stays the same when RelativePath is later reassigned.
            HasUtf8Bom = document.Source.StartsWith('\uFEFF');
        }

        /// <summary>
        /// The private setter means this is the only way IsValid changes here, and it only ever
        /// turns false. Nothing in this class sets it back to true.
        /// </summary>
        internal void Invalidate(string reason)
        {
            IsValid = false;
            InvalidReason = reason;
        }

        /// <summary>
        /// The binding keeps no save logic of its own. It passes itself and any pending mutation to
        /// the owner, which returns the resulting definition or failure.
        /// </summary>
        public ScriptResult<ScriptDefinition> Save(string source, ScriptEditorMutation? mutation = null) =>
            Owner.SaveEditorFile(this, source, mutation);
        public ScriptResult<bool> Revalidate() => Owner.RevalidateEditorFile(this);
        /// <summary>
        /// Disposing does not free anything locally. It asks the owner to close this file.
        /// </summary>
        public void Dispose() => Owner.CloseEditorFile(this);
    }

    public sealed class ScriptEditorMutation
    {
        internal ScriptLibrary Owner { get; }
        internal ScriptProjectContext Context { get; }
        internal string ScriptId { get; }
        public string RelativePath { get; }
        internal long Generation { get; }
        public IReadOnlyList<ScriptEditorFileBinding> AffectedBindings { get; }
        internal bool Consumed { get; set; }
        internal string SourceIdentity { get; set; }
        internal string Destination { get; set; }
        internal string DestinationParentIdentity { get; set; }
        internal ScriptEditorMutation(ScriptLibrary owner, ScriptProjectContext context, string id, string path,
            long generation, ScriptEditorFileBinding[] affected, string sourceIdentity)
        {
            Owner = owner;
            Context = context;
            ScriptId = id;
            RelativePath = path;
            Generation = generation;
            // Array.AsReadOnly wraps the given array instead of copying it, so the list reflects
            // that array's contents.
            AffectedBindings = Array.AsReadOnly(affected);
            SourceIdentity = sourceIdentity;
        }
    }

    internal sealed record ScriptExplorerTarget(string Path, bool IsFolder);
    public sealed record ScriptImportSummary(long Files, long Folders, long OverwrittenFiles,
        IReadOnlyList<string> OverwriteSample, bool OverwriteSampleComplete);
    public sealed record ScriptImportReport(ScriptDefinition Program, ScriptImportSummary Summary, string Publication,
        bool CleanupComplete, string RecoveryDirectory, IReadOnlyList<string> RetainedDirectories);

    public sealed class ScriptFolderImport
    {
        internal ScriptLibrary Owner { get; }
        internal ScriptProjectContext Context { get; }
        internal ScriptDefinition Original { get; }
        internal long Generation { get; }
        internal bool Consumed { get; set; }
        internal ScriptEditorMutation? EditorMutation { get; }
        public string ImportMode { get; }
        public string SourceFolder { get; }
        public string? ProgramId => Original?.ScriptId;
        public string Name { get; }
        public string SourceIdentity { get; }
        public string TargetIdentity { get; }
        public ScriptImportSummary Summary { get; }
        public string ScopeSha256 { get; }
        internal IReadOnlyList<ScriptEditorFileBinding> OverwrittenBindings { get; }
        internal ScriptFolderImport(ScriptLibrary owner, ScriptProjectContext context, string mode, string source,
            string name, ScriptDefinition? original, string sourceIdentity, string targetIdentity, long generation,
            ScriptImportSummary summary, ScriptEditorMutation? editorMutation, string scopeSha256)
        {
            Owner = owner;
            Context = context;
            ImportMode = mode;
            SourceFolder = source;
            Name = name;
            // The null-forgiving operator only silences the compiler warning, so Original can
            // still be null. ProgramId reads it with ?. for that reason.
            Original = original!;
            SourceIdentity = sourceIdentity;
            TargetIdentity = targetIdentity;
            Generation = generation;
            Summary = summary;
            EditorMutation = editorMutation;
            // Without an editor mutation this is an empty array. Otherwise each affected binding
            // is kept only if ScriptStore.ImportContainsFile reports that the source folder holds
            // its RelativePath. For example, of two bindings, only one whose path the import
            // contains remains.
            OverwrittenBindings = editorMutation?.AffectedBindings
                .Where(b => ScriptStore.ImportContainsFile(source, b.RelativePath))
                .ToArray() ?? Array.Empty<ScriptEditorFileBinding>();
            ScopeSha256 = scopeSha256;
        }
    }

    public sealed record ScriptProgramEntry(ScriptDefinition Definition, bool MainAvailable);
    /// <summary>
    /// Incomplete and InspectedEntries come with the entries and warnings, so a caller can tell
    /// when a listing stopped before covering everything.
    /// </summary>
    public sealed record ScriptProgramPage(IReadOnlyList<ScriptProgramEntry> Entries, IReadOnlyList<string> Warnings,
        bool Incomplete, int InspectedEntries);
}
