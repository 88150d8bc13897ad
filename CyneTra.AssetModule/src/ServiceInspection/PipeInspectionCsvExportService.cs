/*
 * Exports a collection of inspections and all their conditions as two CSV files that share a name
 * stem, and refuses to overwrite either file. Both files are first written to temporary paths
 * carrying one random suffix, then moved into place, inspections first. If anything fails after
 * the inspections file was moved, that file is deleted on a best-effort basis so the pair is not
 * left half written. Temporary files are cleaned up whether the export succeeds or fails, and the
 * result reports both final paths and the record counts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;

namespace CyneTra.AssetModule.ServiceInspection;

/// <summary>
/// Writes an inspections CSV file and its conditions CSV file as a pair.
/// Existing files are never overwritten.
/// </summary>
public sealed class PipeInspectionCsvExportService
{
    public PipeInspectionCsvExportResult ExportPair(
        IReadOnlyCollection<Inspection> inspections,
        string inspectionName,
        string outputDirectory)
    {
        if (inspections == null)
        {
            throw new ArgumentNullException(nameof(inspections));
        }

        if (inspections.Count < 1)
        {
            throw new InvalidOperationException("Pipe inspection data is empty.");
        }

        if (string.IsNullOrWhiteSpace(outputDirectory))
        {
            throw new InvalidOperationException("Pipe inspection CSV export requires an output directory.");
        }

        if (!Path.IsPathRooted(outputDirectory))
        {
            throw new InvalidOperationException("Pipe inspection CSV export directory must be an absolute path.");
        }

        // Null inspections and null condition lists are skipped. An export with no conditions at
        // all is rejected before anything touches the disk. InspectionCount below uses
        // inspections.Count, which includes any null entries.
        Condition[] conditions = inspections
            .Where(inspection => inspection?.Conditions != null)
            .SelectMany(inspection => inspection.Conditions)
            .ToArray();
        if (conditions.Length < 1)
        {
            throw new InvalidOperationException("Pipe inspection CSV export requires at least one condition record.");
        }

        string outputPath = Path.GetFullPath(outputDirectory.Trim());
        Directory.CreateDirectory(outputPath);
        string fileStem = SanitizeFileStem(inspectionName);
        string inspectionsCsvPath = Path.Combine(outputPath, $"{fileStem}.csv");
        string conditionsCsvPath = Path.Combine(outputPath, $"{fileStem}_Conditions.csv");
        // A file that appears between this check and the move makes File.Move throw, because the
        // two-argument overload does not overwrite. The catch block then cleans up.
        if (File.Exists(inspectionsCsvPath) || File.Exists(conditionsCsvPath))
        {
            throw new InvalidOperationException("Pipe inspection CSV export will not overwrite an existing inspections or conditions CSV file.");
        }

        // One GUID suffix is shared by both temporary files, for example "Survey.csv.<32 hex
        // digits>.tmp". This keeps concurrent exports to the same stem from colliding on temporary
        // names.
        string transactionId = $".{Guid.NewGuid():N}.tmp";
        string inspectionsTempPath = inspectionsCsvPath + transactionId;
        string conditionsTempPath = conditionsCsvPath + transactionId;
        bool inspectionsMoved = false;
        try
        {
            if (!IOUtl.ExportToCsv(inspections.Cast<object>(), inspectionsTempPath))
            {
                throw new InvalidOperationException("Pipe inspection CSV export failed to write inspection records.");
            }

            if (!IOUtl.ExportToCsv(conditions.Cast<object>(), conditionsTempPath))
            {
                throw new InvalidOperationException("Pipe inspection CSV export failed to write condition records.");
            }

            File.Move(inspectionsTempPath, inspectionsCsvPath);
            // Set after the first move so the catch block knows the final inspections file belongs
            // to this call and may be deleted.
            inspectionsMoved = true;
            File.Move(conditionsTempPath, conditionsCsvPath);
            return new PipeInspectionCsvExportResult
            {
                InspectionsCsvPath = inspectionsCsvPath,
                ConditionsCsvPath = conditionsCsvPath,
                InspectionCount = inspections.Count,
                ConditionCount = conditions.Length
            };
        }
        catch
        {
            if (inspectionsMoved)
            {
                TryDelete(inspectionsCsvPath);
            }

            throw;
        }
        finally
        {
            // Also runs after success. Both temporary paths have been moved away by then, so these
            // calls find nothing to delete.
            TryDelete(inspectionsTempPath);
            TryDelete(conditionsTempPath);
        }
    }

    /// <summary>
    /// Blank names fall back to "Inspection". Each invalid file-name character becomes '_', and
    /// trailing spaces and dots are trimmed. Example: " A/B. " trims to "A/B.", then becomes "A_B."
    /// and finally "A_B" where '/' is invalid. A name like "..." trims to empty and also falls back
    /// to "Inspection".
    /// </summary>
    private static string SanitizeFileStem(string inspectionName)
    {
        string value = string.IsNullOrWhiteSpace(inspectionName) ? "Inspection" : inspectionName.Trim();
        foreach (char invalid in Path.GetInvalidFileNameChars())
        {
            value = value.Replace(invalid, '_');
        }

        value = value.TrimEnd(' ', '.');
        return string.IsNullOrWhiteSpace(value) ? "Inspection" : value;
    }

    private static void TryDelete(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch
        {
            // Best effort only. The original cause or successful CSV pair must not be masked by cleanup failure.
        }
    }
}

/// <summary>
/// Returned only when both files have reached their final paths. InspectionCount comes from the
/// input collection, and ConditionCount comes from the flattened condition array.
/// </summary>
public sealed class PipeInspectionCsvExportResult
{
    public string InspectionsCsvPath { get; init; } = string.Empty;
    public string ConditionsCsvPath { get; init; } = string.Empty;
    public int InspectionCount { get; init; }
    public int ConditionCount { get; init; }
}
