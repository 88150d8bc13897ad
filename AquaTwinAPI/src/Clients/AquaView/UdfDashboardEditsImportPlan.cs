/*
 * Describes a dashboard-edits import before it is applied: the source file, the source and current
 * project folders and whether they differ, counts of field measurement and comment changes,
 * conflicts, skipped entries and per-zone file rewrites. Each zone update keeps a file's original
 * and updated content, and the changed-zone count, HasChanges and planned backup paths are all
 * derived from that update list. Only code in the same assembly can build a plan or read its
 * updates.
 */
namespace AquaTwinAPI.Clients.AquaView;

public sealed class UdfDashboardEditsImportPlan
{
    internal UdfDashboardEditsImportPlan(
        string sourceFile,
        string sourceProjectFolder,
        string currentProjectFolder,
        bool sourceProjectDiffers,
        int fieldMeasurementChanges,
        int commentChanges,
        int alreadyCurrentCount,
        IReadOnlyList<string> conflicts,
        IReadOnlyList<string> skipped,
        IReadOnlyList<UdfDashboardZoneFileUpdate> fileUpdates)
    {
        SourceFile = sourceFile;
        SourceProjectFolder = sourceProjectFolder;
        CurrentProjectFolder = currentProjectFolder;
        SourceProjectDiffers = sourceProjectDiffers;
        FieldMeasurementChanges = fieldMeasurementChanges;
        CommentChanges = commentChanges;
        AlreadyCurrentCount = alreadyCurrentCount;
        Conflicts = conflicts;
        Skipped = skipped;
        FileUpdates = fileUpdates;
    }

    public string SourceFile { get; }
    public string SourceProjectFolder { get; }
    public string CurrentProjectFolder { get; }
    public bool SourceProjectDiffers { get; }
    public int FieldMeasurementChanges { get; }
    public int CommentChanges { get; }
    public int AlreadyCurrentCount { get; }
    public IReadOnlyList<string> Conflicts { get; }
    public IReadOnlyList<string> Skipped { get; }
    public int ChangedZoneCount => FileUpdates.Count;
    public bool HasChanges => FileUpdates.Count > 0;
    /// <summary>
    /// Recomputed on each access; e.g. a zone file at "zones/a.json" gets the backup
    /// "zones/a.json.dashboard-import.bak".
    /// </summary>
    public IReadOnlyList<string> PlannedBackupPaths => FileUpdates.Select(update => update.Path + ".dashboard-import.bak").ToArray();
    internal IReadOnlyList<UdfDashboardZoneFileUpdate> FileUpdates { get; }
}

/// <summary>
/// Holds one zone file's content before and after the import, together with the field measurement
/// sequence IDs that the rewrite touches.
/// </summary>
internal sealed record UdfDashboardZoneFileUpdate(
    string ZoneId,
    string Path,
    string OriginalContent,
    string UpdatedContent,
    IReadOnlyList<string> FieldMeasurementSequenceIds);

public sealed record UdfDashboardEditsImportResult(
    int ChangedZoneCount,
    IReadOnlyList<string> BackupPaths);
