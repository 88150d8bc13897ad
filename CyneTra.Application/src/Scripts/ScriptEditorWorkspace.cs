/*
 * Holds a script editor's saved workspace: open files with caret and scroll positions, the active
 * file, the focused pane and an opaque layout blob. The converter parses one JSON value,
 * deserializes the record and validates it. Any JSON, validation or unsupported-type failure
 * becomes null, so a bad workspace is dropped rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CyneTra.Application.Scripts
{
    public sealed record ScriptEditorWorkspace(
        int SchemaVersion, IReadOnlyList<ScriptEditorFileState> OpenFiles,
        string? ActiveFile, string? FocusedPane, string LayoutFormat, string LayoutData);
    public sealed record ScriptEditorFileState(
        string RelativePath, int CaretOffset, int FirstVisibleLine, int HorizontalOffset);

    internal static class ScriptWorkspaceValidation
    {
        internal static ScriptEditorWorkspace Validate(ScriptEditorWorkspace? state)
        {
            // Only schema version 1 passes. The limits are 128 open files, 128 characters for the
            // format and focused pane, and 49,152 characters of layout data.
            if (state is null || state.SchemaVersion != 1 || state.OpenFiles is null || state.OpenFiles.Count > 128
                || string.IsNullOrWhiteSpace(state.LayoutFormat) || state.LayoutFormat.Length > 128
                || state.LayoutData is null || state.LayoutData.Length > 48 * 1024
                || state.FocusedPane?.Length > 128)
                throw new ScriptFault(ScriptStatus.InvalidArgument, "Invalid or unsupported editor workspace.");
            // A character count does not bound bytes: 20,000 three-byte characters pass the check
            // above but encode to 60,000 bytes.
            try { if (ScriptStore.Utf8.GetByteCount(state.LayoutData) > 48 * 1024) throw new ScriptFault(ScriptStatus.InvalidArgument, "Editor layout exceeds 48 KiB."); }
            catch (EncoderFallbackException) { throw new ScriptFault(ScriptStatus.InvalidArgument, "Editor layout must be valid Unicode text."); }
            // The copy, later wrapped read-only, keeps changes to the caller's list out of the
            // returned state.
            var open = state.OpenFiles.ToArray();
            // Ignoring case makes "a.cs" and "A.cs" duplicates and lets ActiveFile differ in case
            // from its entry.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var file in open)
            {
                if (file is null || file.RelativePath is null || file.RelativePath.Length > 1024
                    || file.CaretOffset < 0 || file.FirstVisibleLine < 0 || file.HorizontalOffset < 0)
                    throw new ScriptFault(ScriptStatus.InvalidArgument, "Invalid editor file state.");
                ScriptStore.ValidateRelative(file.RelativePath, false, false);
                if (!seen.Add(file.RelativePath)) throw new ScriptFault(ScriptStatus.InvalidArgument, "Editor file paths must be unique.");
            }
            if (state.ActiveFile is not null && !seen.Contains(state.ActiveFile))
                throw new ScriptFault(ScriptStatus.InvalidArgument, "The active editor file must be open.");
            return state with {OpenFiles = System.Array.AsReadOnly(open)};
        }
    }

    internal sealed class ScriptEditorWorkspaceConverter : JsonConverter<ScriptEditorWorkspace?>
    {
        public override ScriptEditorWorkspace? Read(ref Utf8JsonReader reader, System.Type type, JsonSerializerOptions options)
        {
            // The whole value is consumed first, so the reader ends past it even when
            // deserialization fails.
            using var document = JsonDocument.ParseValue(ref reader);
            try
            {
                var value = JsonSerializer.Deserialize<ScriptEditorWorkspace>(document.RootElement, options);
                return value is null ? null : ScriptWorkspaceValidation.Validate(value);
            }
            catch (Exception error) when (error is JsonException or ScriptFault or NotSupportedException) { return null; }
        }
        public override void Write(Utf8JsonWriter writer, ScriptEditorWorkspace? value, JsonSerializerOptions options)
            => JsonSerializer.Serialize(writer, value, options);
    }
}
