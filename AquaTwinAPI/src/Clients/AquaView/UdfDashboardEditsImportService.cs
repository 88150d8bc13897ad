/*
 * Imports edits made in a dashboard export into a project's UDF zone settings files, in two steps.
 * Prepare validates the field data JSON, turns every changed field value and comment into an edit,
 * and does a three-way merge of each edit against the zone's current Settings.zone to build a plan
 * of file updates, counts, conflicts and warnings. Apply later writes the planned content. It
 * refuses a zone whose file text no longer matches what Prepare read. On failure it restores the
 * files it already replaced from backups.
 */
using CyneTra.Core.UDF;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace AquaTwinAPI.Clients.AquaView;

public sealed class UdfDashboardEditsImportService
{
    /// <summary>
    /// Both paths are checked before any parsing, so a missing file or folder fails with a
    /// user-facing message rather than an IO exception.
    /// </summary>
    public UdfDashboardEditsImportPlan Prepare(string fieldDataPath, string udfDataFolder)
    {
        if (string.IsNullOrWhiteSpace(fieldDataPath) || !File.Exists(fieldDataPath))
            throw new InvalidDataException("Select a UDF dashboard field data JSON file.");
        if (string.IsNullOrWhiteSpace(udfDataFolder) || !Directory.Exists(udfDataFolder))
            throw new InvalidDataException("The current project does not contain UDF data.");

        JsonDocument document;
        try
        {
            // Only System.Text.Json parse errors are wrapped. Read errors such as access denied
            // propagate unchanged.
            document = JsonDocument.Parse(File.ReadAllText(fieldDataPath));
        }
        catch (System.Text.Json.JsonException ex)
        {
            throw new InvalidDataException("The selected UDF dashboard field data file contains invalid JSON.", ex);
        }

        using (document)
        {
            JsonElement root = document.RootElement;
            // The header must match exactly (ordinal, case-sensitive), version must be the integer
            // 1, and RequireString has already rejected blank values, so a file that passes has a
            // known layout.
            if (root.ValueKind != JsonValueKind.Object
                || !string.Equals(RequireString(root, "format", "Dashboard field data format is missing."), "aquaview-udf-dashboard-field-data", StringComparison.Ordinal)
                || RequireInt32(root, "version", "Dashboard field data version is missing.") != 1
                || !string.Equals(RequireString(root, "dashboardId", "Dashboard field data dashboardId is missing."), "water-udf", StringComparison.Ordinal))
            {
                throw new InvalidDataException("The UDF dashboard field data format, version, or dashboardId is not supported.");
            }

            // exportId must be a non-blank string, but its value is not used further.
            RequireString(root, "exportId", "Dashboard field data exportId is missing.");
            // A missing or non-string sourceProjectFolder becomes an empty string instead of
            // failing.
            string sourceProjectFolder = root.TryGetProperty("sourceProjectFolder", out var source)
                && source.ValueKind == JsonValueKind.String
                    ? source.GetString() ?? string.Empty
                    : string.Empty;
            var fieldEdits = new List<FieldEdit>();
            var commentEdits = new List<CommentEdit>();
            ReadFieldData(root, fieldEdits, commentEdits);
            return BuildPlan(fieldDataPath, udfDataFolder, sourceProjectFolder, fieldEdits, commentEdits);
        }
    }

    /// <summary>
    /// Convenience overload that always keeps the backup files after a successful import.
    /// </summary>
    public UdfDashboardEditsImportResult Apply(UdfDashboardEditsImportPlan plan)
    {
        return Apply(plan, retainBackups: true);
    }

    public UdfDashboardEditsImportResult Apply(UdfDashboardEditsImportPlan plan, bool retainBackups)
    {
        ArgumentNullException.ThrowIfNull(plan);
        // An empty plan touches no files and reports zero updated files.
        if (plan.FileUpdates.Count == 0)
            return new UdfDashboardEditsImportResult(0, Array.Empty<string>());

        var temporaryFiles = new List<(UdfDashboardZoneFileUpdate Update, string TemporaryPath)>();
        var backups = new List<(UdfDashboardZoneFileUpdate Update, string BackupPath)>();
        var committed = false;
        // One timestamp is taken for the whole import, so every stamped sequence across all zones
        // gets the same FieldLastUpdate value.
        var projectUpdatedAtUtc = DateTime.UtcNow;
        try
        {
            foreach (var update in plan.FileUpdates)
            {
                // A fresh GUID ("N" gives 32 hex digits without hyphens) keeps temporary names
                // unique per file and per run, next to the target so the later move stays in the
                // same folder.
                string temporaryPath = update.Path + ".dashboard-import-" + Guid.NewGuid().ToString("N") + ".tmp";
                // Stamping happens here rather than in Prepare, so the timestamp reflects the time
                // of writing. Only sequences whose fields changed are stamped, not comment-only
                // changes.
                string stampedContent = StampFieldMeasurementUpdates(
                    update.UpdatedContent,
                    update.FieldMeasurementSequenceIds,
                    projectUpdatedAtUtc);
                // All temporary files are written before any settings file is replaced, so a
                // failure in this loop leaves every original untouched.
                File.WriteAllText(temporaryPath, stampedContent);
                temporaryFiles.Add((update, temporaryPath));
            }

            foreach (var (update, temporaryPath) in temporaryFiles)
            {
                // Compares the file on disk with the exact text read during Prepare. Any change
                // made since then throws, and the catch block rolls back the files already
                // replaced in this loop.
                var currentContent = File.ReadAllText(update.Path);
                if (!string.Equals(currentContent, update.OriginalContent, StringComparison.Ordinal))
                    throw new IOException($"UDF zone '{update.ZoneId}' changed after the import preview. No changes were imported.");

                // The backup name is fixed per file, so overwrite replaces the backup from any
                // earlier import of the same zone.
                var backupPath = update.Path + ".dashboard-import.bak";
                File.Copy(update.Path, backupPath, overwrite: true);
                // The backup is copied before the move, and the pair is recorded only after the
                // move succeeds, so the rollback list holds only files that were actually
                // replaced.
                File.Move(temporaryPath, update.Path, overwrite: true);
                backups.Add((update, backupPath));
            }

            var result = new UdfDashboardEditsImportResult(backups.Count, backups.Select(item => item.BackupPath).ToArray());
            // committed is set only after the result exists. The finally block relies on it to
            // delete backups on success alone.
            committed = true;
            return result;
        }
        catch
        {
            // Replaced files are restored newest first from their backups. The original exception
            // is then rethrown unchanged.
            foreach (var (update, backupPath) in backups.AsEnumerable().Reverse())
            {
                if (File.Exists(backupPath))
                    File.Copy(backupPath, update.Path, overwrite: true);
            }
            throw;
        }
        finally
        {
            // Temporary files that were moved no longer exist at their temporary path, so this
            // only removes ones left behind by a failure.
            foreach (var (_, temporaryPath) in temporaryFiles)
            {
                if (File.Exists(temporaryPath))
                    File.Delete(temporaryPath);
            }
            // Backups are removed only after a full commit with retainBackups false. After a
            // failure they stay on disk.
            if (committed && !retainBackups)
            {
                foreach (var (_, backupPath) in backups)
                {
                    if (File.Exists(backupPath))
                        File.Delete(backupPath);
                }
            }
        }
    }

    /// <summary>
    /// Builds the plan without writing anything. Each zone's Settings.zone is deserialized, edits
    /// are applied in memory, and a changed zone is reserialized into UpdatedContent alongside its
    /// original text.
    /// </summary>
    private static UdfDashboardEditsImportPlan BuildPlan(
        string sourceFile,
        string udfDataFolder,
        string sourceProjectFolder,
        IReadOnlyList<FieldEdit> fieldEdits,
        IReadOnlyList<CommentEdit> commentEdits)
    {
        var conflicts = new List<string>();
        var warnings = new List<string>();
        var fileUpdates = new List<UdfDashboardZoneFileUpdate>();
        var updatedFields = 0;
        var updatedComments = 0;
        var unchanged = 0;
        // Zone folders are matched by folder name, ignoring case.
        var zoneFolders = Directory.GetDirectories(udfDataFolder);
        // Zone ids from field and comment edits are merged ignoring case, so each zone is read and
        // planned once.
        var zoneIds = fieldEdits
            .Select(item => item.ZoneId)
            .Concat(commentEdits.Select(item => item.ZoneId))
            .Distinct(StringComparer.OrdinalIgnoreCase);

        foreach (var zoneId in zoneIds)
        {
            var zoneFolder = zoneFolders.FirstOrDefault(path => string.Equals(Path.GetFileName(path), zoneId, StringComparison.OrdinalIgnoreCase));
            // Missing zones, missing settings files and unreadable zones become warnings and are
            // skipped rather than failing the whole plan.
            if (zoneFolder is null)
            {
                warnings.Add($"Zone '{zoneId}' was not found in the current project.");
                continue;
            }

            var settingsPath = Path.Combine(zoneFolder, "Settings.zone");
            if (!File.Exists(settingsPath))
            {
                warnings.Add($"Zone '{zoneId}' does not contain Settings.zone.");
                continue;
            }

            // This exact text becomes OriginalContent, which Apply compares against the disk
            // before replacing the file.
            var originalContent = File.ReadAllText(settingsPath);
            var zone = JsonConvert.DeserializeObject<UDFZoneInfo>(originalContent);
            if (zone is null)
            {
                warnings.Add($"Zone '{zoneId}' could not be read.");
                continue;
            }

            // The zone's Name is set from the folder name before the zone is serialized back in
            // the update below.
            zone.Name = Path.GetFileName(zoneFolder);

            var zoneChanged = false;
            // Collects the project's spelling of each sequence whose fields changed. Apply stamps
            // FieldLastUpdate on exactly these.
            var updatedSequenceNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Edits for this zone are grouped by sequence id ignoring case, so each sequence is
            // looked up once.
            foreach (var zoneEdits in fieldEdits.Where(item => string.Equals(item.ZoneId, zoneId, StringComparison.OrdinalIgnoreCase))
                .GroupBy(item => item.SequenceId, StringComparer.OrdinalIgnoreCase))
            {
                var sequence = FindSequence(zone, zoneEdits.Key);
                if (sequence is null)
                {
                    warnings.Add($"Sequence '{zoneId} / {zoneEdits.Key}' was not found in the current project.");
                    continue;
                }

                // A null parameter list becomes empty, so every index then fails the range check
                // below and is warned about.
                sequence.HydrantParameters ??= Array.Empty<SequenceParameter>();
                var sequenceChanged = false;
                foreach (var edit in zoneEdits)
                {
                    // Keys must have the form "parameter-N" with N a valid index. For example
                    // "parameter-2" selects HydrantParameters[2] only if at least three entries
                    // exist and that entry is not null.
                    if (!TryParseParameterIndex(edit.ParameterKey, out var parameterIndex)
                        || parameterIndex < 0
                        || parameterIndex >= sequence.HydrantParameters.Length
                        || sequence.HydrantParameters[parameterIndex] is null)
                    {
                        warnings.Add($"Parameter '{zoneId} / {edit.SequenceId} / {edit.ParameterKey}' was not found in the current project.");
                        continue;
                    }

                    var parameter = sequence.HydrantParameters[parameterIndex];
                    // Parameters with a blank name or a name starting with "Flush Length" or
                    // "Available Flow" are refused as not editable.
                    if (string.IsNullOrWhiteSpace(parameter.Parameter)
                        || parameter.Parameter.StartsWith("Flush Length", StringComparison.OrdinalIgnoreCase)
                        || parameter.Parameter.StartsWith("Available Flow", StringComparison.OrdinalIgnoreCase))
                    {
                        warnings.Add($"Parameter '{zoneId} / {edit.SequenceId} / {edit.ParameterKey}' is not editable.");
                        continue;
                    }

                    // A primary edit needs a primary hydrant and a secondary edit needs a
                    // secondary hydrant. Otherwise it is a conflict, not a warning.
                    if ((edit.IsPrimary && string.IsNullOrWhiteSpace(sequence.PrimaryHydrant))
                        || (!edit.IsPrimary && string.IsNullOrWhiteSpace(sequence.SecondaryHydrant)))
                    {
                        conflicts.Add(DescribeField(edit) + " has no matching hydrant in the current project.");
                        continue;
                    }

                    // Three-way merge. If the project already holds the edited value, the edit
                    // counts as unchanged. If it holds any accepted baseline, the edit applies.
                    // Otherwise it is a conflict. For example, baseline 5 and edited 7: current 7
                    // is unchanged, current 5 becomes 7, current 6 is a conflict.
                    var current = edit.IsPrimary ? parameter.Field : parameter.Field2;
                    if (NullableDoubleEquals(current, edit.EditedValue))
                    {
                        unchanged++;
                        continue;
                    }
                    if (!edit.AcceptedBaselineValues.Any(value => NullableDoubleEquals(current, value)))
                    {
                        conflicts.Add(DescribeField(edit) + " changed in both the dashboard and the current project.");
                        continue;
                    }

                    if (edit.IsPrimary)
                        parameter.Field = edit.EditedValue;
                    else
                        parameter.Field2 = edit.EditedValue;
                    updatedFields++;
                    sequenceChanged = true;
                    zoneChanged = true;
                }

                if (sequenceChanged)
                    updatedSequenceNames.Add(sequence.Name);
            }

            foreach (var edit in commentEdits.Where(item => string.Equals(item.ZoneId, zoneId, StringComparison.OrdinalIgnoreCase)))
            {
                var sequence = FindSequence(zone, edit.SequenceId);
                if (sequence is null)
                {
                    warnings.Add($"Sequence '{zoneId} / {edit.SequenceId}' was not found for its comment.");
                    continue;
                }

                // A null project comment counts as empty. Comments compare exactly (ordinal),
                // unlike field values, which use a tolerance.
                var current = sequence.Comments ?? string.Empty;
                if (string.Equals(current, edit.EditedValue, StringComparison.Ordinal))
                {
                    unchanged++;
                    continue;
                }
                if (!edit.AcceptedBaselineValues.Contains(current, StringComparer.Ordinal))
                {
                    conflicts.Add($"Comment '{zoneId} / {edit.SequenceId}' changed in both the dashboard and the current project.");
                    continue;
                }

                sequence.Comments = edit.EditedValue;
                updatedComments++;
                zoneChanged = true;
            }

            // Only zones with at least one applied change produce a file update. Conflicts and
            // unchanged edits alone leave the file out of the plan.
            if (zoneChanged)
            {
                fileUpdates.Add(new UdfDashboardZoneFileUpdate(
                    zoneId,
                    settingsPath,
                    originalContent,
                    JsonConvert.SerializeObject(zone, Formatting.None),
                    updatedSequenceNames.ToArray()));
            }
        }

        // The current project folder is the parent of the UDF data folder, for example
        // "C:\Proj\UDF" gives "C:\Proj". A root folder has no parent and gives an empty string.
        var currentProjectFolder = Directory.GetParent(Path.GetFullPath(udfDataFolder))?.FullName ?? string.Empty;
        var sourceProjectMatches = !string.IsNullOrWhiteSpace(sourceProjectFolder)
            && !PathsEqual(sourceProjectFolder, currentProjectFolder);
        return new UdfDashboardEditsImportPlan(
            sourceFile,
            sourceProjectFolder,
            currentProjectFolder,
            sourceProjectMatches,
            updatedFields,
            updatedComments,
            unchanged,
            conflicts,
            warnings,
            fileUpdates);
    }

    /// <summary>
    /// Both fieldMeasurements and sequenceComments must be arrays, even when empty. Any malformed
    /// entry fails the whole file rather than being skipped.
    /// </summary>
    private static void ReadFieldData(
        JsonElement root,
        ICollection<FieldEdit> fieldEdits,
        ICollection<CommentEdit> commentEdits)
    {
        // Tracks every zone/sequence/parameter/side key seen in the file, ignoring case, to reject
        // duplicates across all entries.
        var seenFields = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (!root.TryGetProperty("fieldMeasurements", out var measurements)
            || measurements.ValueKind != JsonValueKind.Array)
        {
            throw new InvalidDataException("UDF fieldMeasurements must be an array.");
        }

        foreach (var item in measurements.EnumerateArray())
        {
            var zoneId = RequireString(item, "zoneId", "A field measurement zoneId is missing.");
            var sequenceId = RequireString(item, "sequenceId", "A field measurement sequenceId is missing.");
            if (!item.TryGetProperty("values", out var values) || values.ValueKind != JsonValueKind.Array)
                throw new InvalidDataException($"Field measurements for '{zoneId} / {sequenceId}' are invalid.");

            foreach (var value in values.EnumerateArray())
            {
                var parameterKey = RequireString(value, "parameterKey", "A field measurement parameterKey is missing.");
                // Baseline and edited values must be present but may be null. Each entry yields up
                // to two edits, one for the primary side and one for the secondary side.
                var baselinePrimary = ReadNullableDouble(value, "baselinePrimaryField", required: true);
                var baselineSecondary = ReadNullableDouble(value, "baselineSecondaryField", required: true);
                AddFieldEditIfChanged(zoneId, sequenceId, parameterKey, true,
                    baselinePrimary, ReadAcceptedNullableDoubles(value, "acceptedPrimaryFields", baselinePrimary),
                    ReadNullableDouble(value, "primaryField", required: true),
                    seenFields, fieldEdits);
                AddFieldEditIfChanged(zoneId, sequenceId, parameterKey, false,
                    baselineSecondary, ReadAcceptedNullableDoubles(value, "acceptedSecondaryFields", baselineSecondary),
                    ReadNullableDouble(value, "secondaryField", required: true),
                    seenFields, fieldEdits);
            }
        }

        var seenComments = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (!root.TryGetProperty("sequenceComments", out var comments)
            || comments.ValueKind != JsonValueKind.Array)
        {
            throw new InvalidDataException("UDF sequenceComments must be an array.");
        }

        foreach (var item in comments.EnumerateArray())
        {
            var zoneId = RequireString(item, "zoneId", "A sequence comment zoneId is missing.");
            var sequenceId = RequireString(item, "sequenceId", "A sequence comment sequenceId is missing.");
            var key = MakeSequenceKey(zoneId, sequenceId);
            // A second comment for the same zone and sequence, ignoring case, fails the import.
            if (!seenComments.Add(key))
                throw new InvalidDataException($"Duplicate sequence comment '{zoneId} / {sequenceId}' exists in the field data file.");

            var baseline = ReadStringAllowEmpty(item, "baselineComment", $"Baseline comment '{zoneId} / {sequenceId}' is invalid.");
            var acceptedBaselines = ReadAcceptedComments(item, baseline, zoneId, sequenceId);
            var edited = ReadStringAllowEmpty(item, "comment", $"Comment '{zoneId} / {sequenceId}' is invalid.");
            // Both the baseline and the edited comment are capped at 4000 characters. Accepted
            // baselines are checked separately in ReadAcceptedComments.
            if (baseline.Length > 4000 || edited.Length > 4000)
                throw new InvalidDataException($"Comment '{zoneId} / {sequenceId}' exceeds 4000 characters.");
            // Comments equal to their baseline produce no edit and are not counted anywhere.
            if (!string.Equals(baseline, edited, StringComparison.Ordinal))
                commentEdits.Add(new CommentEdit(zoneId, sequenceId, acceptedBaselines, edited));
        }
    }

    private static void AddFieldEditIfChanged(
        string zoneId,
        string sequenceId,
        string parameterKey,
        bool isPrimary,
        double? baseline,
        IReadOnlyList<double?> acceptedBaselines,
        double? edited,
        ISet<string> seenFields,
        ICollection<FieldEdit> fieldEdits)
    {
        // NUL separators keep the zone, sequence, parameter and side parts apart in a single key.
        // The duplicate check runs before the change check, so duplicates are caught even when
        // neither copy changes anything.
        var fieldKey = $"{MakeSequenceKey(zoneId, sequenceId)}\0{parameterKey}\0{(isPrimary ? "primary" : "secondary")}";
        if (!seenFields.Add(fieldKey))
            throw new InvalidDataException($"Duplicate field measurement '{zoneId} / {sequenceId} / {parameterKey}' exists in the field data file.");
        if (!NullableDoubleEquals(baseline, edited))
            fieldEdits.Add(new FieldEdit(zoneId, sequenceId, parameterKey, isPrimary, acceptedBaselines, edited));
    }

    /// <summary>
    /// Rejects a missing, non-string, empty or whitespace-only property. The value is returned as
    /// is, without trimming.
    /// </summary>
    private static string RequireString(JsonElement parent, string propertyName, string message)
    {
        if (!parent.TryGetProperty(propertyName, out var value)
            || value.ValueKind != JsonValueKind.String
            || string.IsNullOrWhiteSpace(value.GetString()))
        {
            throw new InvalidDataException(message);
        }
        return value.GetString()!;
    }

    /// <summary>
    /// Unlike RequireString, this accepts an empty string, but it still rejects JSON null and
    /// non-string values.
    /// </summary>
    private static string ReadStringAllowEmpty(JsonElement parent, string propertyName, string message)
    {
        if (!parent.TryGetProperty(propertyName, out var value) || value.ValueKind != JsonValueKind.String)
            throw new InvalidDataException(message);
        return value.GetString() ?? string.Empty;
    }

    /// <summary>
    /// The baseline is always first. The optional history adds values not already present within
    /// the tolerance of NullableDoubleEquals. For example, baseline 5 with [5.0000000001, 6, null]
    /// gives [5, 6, null].
    /// </summary>
    private static IReadOnlyList<double?> ReadAcceptedNullableDoubles(JsonElement parent, string propertyName, double? baseline)
    {
        var values = new List<double?> { baseline };
        if (!parent.TryGetProperty(propertyName, out var acceptedValues))
            return values;
        if (acceptedValues.ValueKind != JsonValueKind.Array)
            throw new InvalidDataException($"UDF field value history '{propertyName}' must be an array.");
        foreach (var item in acceptedValues.EnumerateArray())
        {
            var value = ReadNullableDouble(item, propertyName);
            if (!values.Any(existing => NullableDoubleEquals(existing, value)))
                values.Add(value);
        }
        return values;
    }

    /// <summary>
    /// Same as the numeric version but with ordinal string deduplication. Every accepted comment
    /// must be a string of at most 4000 characters.
    /// </summary>
    private static IReadOnlyList<string> ReadAcceptedComments(JsonElement parent, string baseline, string zoneId, string sequenceId)
    {
        var values = new List<string> { baseline };
        if (!parent.TryGetProperty("acceptedComments", out var acceptedComments))
            return values;
        if (acceptedComments.ValueKind != JsonValueKind.Array)
            throw new InvalidDataException($"Accepted comments for '{zoneId} / {sequenceId}' must be an array.");
        foreach (var item in acceptedComments.EnumerateArray())
        {
            if (item.ValueKind != JsonValueKind.String)
                throw new InvalidDataException($"Accepted comments for '{zoneId} / {sequenceId}' are invalid.");
            var value = item.GetString() ?? string.Empty;
            if (value.Length > 4000)
                throw new InvalidDataException($"Comment '{zoneId} / {sequenceId}' exceeds 4000 characters.");
            if (!values.Contains(value, StringComparer.Ordinal))
                values.Add(value);
        }
        return values;
    }

    /// <summary>
    /// Accepts only JSON numbers that fit an Int32 exactly, so 1.5 or 1e10 are rejected.
    /// </summary>
    private static int RequireInt32(JsonElement parent, string propertyName, string message)
    {
        if (!parent.TryGetProperty(propertyName, out var value)
            || value.ValueKind != JsonValueKind.Number
            || !value.TryGetInt32(out var result))
        {
            throw new InvalidDataException(message);
        }
        return result;
    }

    /// <summary>
    /// A missing property is an error when required and null otherwise. An explicit JSON null is
    /// always allowed. Values that don't read as a finite double are rejected.
    /// </summary>
    private static double? ReadNullableDouble(JsonElement parent, string propertyName, bool required)
    {
        if (!parent.TryGetProperty(propertyName, out var value))
        {
            if (required)
                throw new InvalidDataException($"UDF field value '{propertyName}' is missing.");
            return null;
        }
        if (value.ValueKind == JsonValueKind.Null)
            return null;
        if (value.ValueKind == JsonValueKind.Number
            && value.TryGetDouble(out var number)
            && double.IsFinite(number))
        {
            return number;
        }
        throw new InvalidDataException($"UDF field value '{propertyName}' must be a finite number or null.");
    }

    /// <summary>
    /// Overload for history array items, which are the value itself rather than a property of it.
    /// </summary>
    private static double? ReadNullableDouble(JsonElement value, string propertyName)
    {
        if (value.ValueKind == JsonValueKind.Null)
            return null;
        if (value.ValueKind == JsonValueKind.Number
            && value.TryGetDouble(out var number)
            && double.IsFinite(number))
        {
            return number;
        }
        throw new InvalidDataException($"UDF field value history '{propertyName}' must contain only finite numbers or null.");
    }

    /// <summary>
    /// Returns the first sequence whose Name matches ignoring case. A null sequence list is treated
    /// as empty.
    /// </summary>
    private static UDFSequenceInfo? FindSequence(UDFZoneInfo zone, string sequenceId)
    {
        return (zone.Sequences ?? new List<UDFSequenceInfo>())
            .FirstOrDefault(sequence => string.Equals(sequence.Name, sequenceId, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// An empty id set returns the content unchanged. Otherwise the zone is reparsed, each matching
    /// sequence gets FieldLastUpdate in round-trip ("O") format, which ends in Z for a UTC time,
    /// and the zone is serialized compactly.
    /// </summary>
    private static string StampFieldMeasurementUpdates(
        string content,
        IReadOnlyCollection<string> sequenceIds,
        DateTime updatedAtUtc)
    {
        if (sequenceIds.Count == 0)
            return content;
        var zone = JsonConvert.DeserializeObject<UDFZoneInfo>(content);
        if (zone is null)
            throw new InvalidDataException("A planned UDF zone update could not be read.");
        var updatedSequenceIds = new HashSet<string>(sequenceIds, StringComparer.OrdinalIgnoreCase);
        foreach (var sequence in zone.Sequences ?? new List<UDFSequenceInfo>())
        {
            if (updatedSequenceIds.Contains(sequence.Name))
                sequence.FieldLastUpdate = updatedAtUtc.ToString("O");
        }
        return JsonConvert.SerializeObject(zone, Formatting.None);
    }

    /// <summary>
    /// index is -1 when the prefix is missing. The suffix goes through int.TryParse, so
    /// "parameter-12" gives 12 and "parameter--1" gives -1, which callers reject.
    /// </summary>
    private static bool TryParseParameterIndex(string key, out int index)
    {
        index = -1;
        return key.StartsWith("parameter-", StringComparison.OrdinalIgnoreCase)
               && int.TryParse(key["parameter-".Length..], out index);
    }

    /// <summary>
    /// Two nulls are equal and one null is never equal to a number. Otherwise a relative tolerance
    /// of 1e-9, scaled by the larger magnitude but never below 1, applies. For example, 0.1 vs
    /// 0.1000000005 differ by 5e-10 and are equal, while 1000 vs 1000.000002 differ by 2e-6 against
    /// a limit of 1e-6 and are not.
    /// </summary>
    private static bool NullableDoubleEquals(double? left, double? right)
    {
        if (!left.HasValue || !right.HasValue)
            return left.HasValue == right.HasValue;
        var difference = Math.Abs(left.Value - right.Value);
        var scale = Math.Max(1.0, Math.Max(Math.Abs(left.Value), Math.Abs(right.Value)));
        return difference <= 1.0E-9 * scale;
    }

    /// <summary>
    /// Compares full paths ignoring case and trailing separators. If either path cannot be
    /// resolved, the trimmed raw strings are compared instead.
    /// </summary>
    private static bool PathsEqual(string left, string right)
    {
        try
        {
            return string.Equals(
                Path.GetFullPath(left).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                Path.GetFullPath(right).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return string.Equals(left.Trim(), right.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }

    private static string MakeSequenceKey(string zoneId, string sequenceId)
        => zoneId + "\0" + sequenceId;

    private static string DescribeField(FieldEdit edit)
        => $"Field '{edit.ZoneId} / {edit.SequenceId} / {edit.ParameterKey} / {(edit.IsPrimary ? "primary" : "secondary")}'";

    /// <summary>
    /// AcceptedBaselineValues always starts with the exported baseline, followed by any distinct
    /// history values.
    /// </summary>
    private sealed record FieldEdit(
        string ZoneId,
        string SequenceId,
        string ParameterKey,
        bool IsPrimary,
        IReadOnlyList<double?> AcceptedBaselineValues,
        double? EditedValue);

    /// <summary>
    /// EditedValue always differs from the baseline, since unchanged comments are dropped in
    /// ReadFieldData.
    /// </summary>
    private sealed record CommentEdit(
        string ZoneId,
        string SequenceId,
        IReadOnlyList<string> AcceptedBaselineValues,
        string EditedValue);
}
