/*
 * Writes a collection of manhole inspections and their flattened condition records to a pair of
 * CSV files in one absolute directory. Both files are named from a sanitized inspection name, and
 * the second takes a "_Conditions" suffix. ExportPair validates the input and refuses to overwrite
 * either target. It writes both files under temporary names through IOUtl.ExportToCsv, then
 * renames them into place. If a later step fails after the inspections file is renamed, that file
 * is deleted, and leftover temporary files are removed on every exit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;

namespace CyneTra.AssetModule.ServiceInspection;

public sealed class ManholeInspectionCsvExportService
{
    public ManholeInspectionCsvExportResult ExportPair(
        IReadOnlyCollection<ManholeInspection> inspections,
        string inspectionName,
        string outputDirectory)
    {
        if (inspections == null)
        {
            throw new ArgumentNullException(nameof(inspections));
        }
        if (inspections.Count < 1)
        {
            throw new InvalidOperationException("Manhole inspection data is empty.");
        }
        if (string.IsNullOrWhiteSpace(outputDirectory))
        {
            throw new InvalidOperationException("Manhole inspection CSV export requires an output directory.");
        }
        if (!Path.IsPathRooted(outputDirectory))
        {
            throw new InvalidOperationException("Manhole inspection CSV export directory must be an absolute path.");
        }

        // Null inspections and inspections with null Conditions are skipped, so a collection
        // holding only null entries passes the earlier count check but fails here.
        ManholeCondition[] conditions = inspections
            .Where(inspection => inspection?.Conditions != null)
            .SelectMany(inspection => inspection.Conditions!)
            .ToArray();
        if (conditions.Length < 1)
        {
            throw new InvalidOperationException("Manhole inspection CSV export requires at least one condition record.");
        }

        string directory = Path.GetFullPath(outputDirectory.Trim());
        Directory.CreateDirectory(directory);
        string fileStem = SanitizeFileStem(inspectionName);
        string inspectionsPath = Path.Combine(directory, fileStem + ".csv");
        string conditionsPath = Path.Combine(directory, fileStem + "_Conditions.csv");
        // Either existing file aborts the export before anything is written.
        if (File.Exists(inspectionsPath) || File.Exists(conditionsPath))
        {
            throw new InvalidOperationException(
                "Manhole inspection CSV export will not overwrite an existing inspections or conditions CSV file.");
        }

        // One token is shared by both temporary paths, for example "Site A.csv.<32 hex
        // digits>.tmp", so each pair of temporary files can be told apart from other runs.
        string token = "." + Guid.NewGuid().ToString("N") + ".tmp";
        string temporaryInspectionsPath = inspectionsPath + token;
        string temporaryConditionsPath = conditionsPath + token;
        bool inspectionsCommitted = false;
        try
        {
            bool wroteInspections = IOUtl.ExportToCsv(inspections.Cast<object>(), temporaryInspectionsPath);
            if (!wroteInspections)
            {
                throw new InvalidOperationException(
                    "Manhole inspection CSV export failed to write inspection records.");
            }

            bool wroteConditions = IOUtl.ExportToCsv(conditions.Cast<object>(), temporaryConditionsPath);
            if (!wroteConditions)
            {
                throw new InvalidOperationException(
                    "Manhole inspection CSV export failed to write condition records.");
            }

            File.Move(temporaryInspectionsPath, inspectionsPath);
            // This flag is set between the two moves so the catch rolls back only a file that
            // really reached its final name. If the first move throws, nothing final exists to
            // delete.
            inspectionsCommitted = true;
            File.Move(temporaryConditionsPath, conditionsPath);

            return new ManholeInspectionCsvExportResult
            {
                InspectionsCsvPath = inspectionsPath,
                ConditionsCsvPath = conditionsPath,
                InspectionCount = inspections.Count,
                ConditionCount = conditions.Length
            };
        }
        catch
        {
            if (inspectionsCommitted)
            {
                TryDelete(inspectionsPath);
            }
            // The bare rethrow keeps the original exception and stack trace.
            throw;
        }
        finally
        {
            // After a successful return the temporary paths were already moved away, so these
            // deletes find nothing.
            TryDelete(temporaryInspectionsPath);
            TryDelete(temporaryConditionsPath);
        }
    }

    private static string SanitizeFileStem(string inspectionName)
    {
        string value = string.IsNullOrWhiteSpace(inspectionName)
            ? "ManholeInspection"
            : inspectionName.Trim();
        char[] invalidChars = Path.GetInvalidFileNameChars();
        foreach (char invalid in invalidChars)
        {
            value = value.Replace(invalid, '_');
        }

        // Trailing spaces and dots are stripped, so "Run 3. " becomes "Run 3". A name made only of
        // dots, such as "...", ends up empty and falls back to the default stem.
        value = value.TrimEnd(' ', '.');
        return string.IsNullOrWhiteSpace(value) ? "ManholeInspection" : value;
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
            // Ignore cleanup failures so the original exception remains actionable.
        }
    }
}

/// <summary>
/// InspectionCount counts every entry passed in, including null ones. ConditionCount counts only
/// the flattened condition records.
/// </summary>
public sealed class ManholeInspectionCsvExportResult
{
    public string InspectionsCsvPath { get; init; } = string.Empty;

    public string ConditionsCsvPath { get; init; } = string.Empty;

    public int InspectionCount { get; init; }

    public int ConditionCount { get; init; }
}
