/*
 * Collects the counters and messages from an inspection import run and derives outcome flags from
 * them. Succeeded needs both zero fatal errors and zero failed files. CanImport checks only fatal
 * errors, so failed files alone still allow importing. HasImportedRecords is true once any
 * inspection, condition or connection was added.
 */
using System.Collections.Generic;

namespace CyneTra.AssetModule.ServiceInspection;

public sealed class PacpMdbInspectionImportResult
{
    public int ProcessedFiles { get; set; }
    public int FailedFileCount { get; set; }
    public int FatalErrorCount { get; set; }
    public int ImportedInspectionCount { get; set; }
    public int AddedInspectionCount { get; set; }
    public int SkippedInspectionCount { get; set; }
    public int ImportedConditionCount { get; set; }
    public int AddedConditionCount { get; set; }
    public int ImportedConnectionCount { get; set; }
    public int AddedConnectionCount { get; set; }
    public int ResolvedIdConflictCount { get; set; }
    public string DetectedStandardVersion { get; private set; }
    public bool Succeeded => FatalErrorCount == 0 && FailedFileCount == 0;
    public bool HasImportedRecords => AddedInspectionCount > 0 || AddedConditionCount > 0 || AddedConnectionCount > 0;
    internal bool CanImport => FatalErrorCount == 0;
    /// <summary>
    /// Keeps the first non-blank version, trimmed. A later version that differs other than by case
    /// adds a message on each call and leaves the stored version unchanged. Example: "V7 " stores
    /// "V7", then "v7" adds nothing, then "6" adds a message.
    /// </summary>
    internal void RecordDetectedVersion(string version)
    {
        if (string.IsNullOrWhiteSpace(version)) return;
        if (string.IsNullOrWhiteSpace(DetectedStandardVersion)) DetectedStandardVersion = version.Trim();
        else if (!string.Equals(DetectedStandardVersion, version.Trim(), System.StringComparison.OrdinalIgnoreCase))
            Messages.Add("Imported files contain different PACP/MACP versions.");
    }
    public List<string> Messages { get; } = new();
}
