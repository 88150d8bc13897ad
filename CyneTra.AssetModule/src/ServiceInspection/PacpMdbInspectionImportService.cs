/*
 * Reads PACP or MACP databases into inspection objects and merges the new ones into the caller's
 * inspection set. Each file goes through ReadTables, which returns its tables renamed to fixed
 * roles, and child rows are grouped under their inspection by InspectionID within that file. Only
 * after every file has been read does result.CanImport decide whether anything is merged. Merging
 * filters duplicates by a text key, renumbers clashing IDs through ResolveIds while rewriting the
 * child rows' IDs, and appends the rest to the set's list. One result object gathers counts and
 * messages along the whole path and is returned on every exit.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;

namespace CyneTra.AssetModule.ServiceInspection;

/// <summary>
/// Imports NASSCO PACP (pipe) and MACP (manhole) exchange databases (.mdb, read through the
/// Access OLE DB provider) into an inspection set. Conditions (and manhole connections) are
/// attached to their inspection by InspectionID, inspections already in the set (same manholes,
/// direction and date for pipes; same manhole and date for manholes) are skipped, and clashing
/// inspection IDs are renumbered above the set's highest ID. A file that cannot be read is
/// counted as failed and the others are still imported.
/// </summary>
public sealed class PacpMdbInspectionImportService
{
    /// <summary>
    /// Reads every path before it touches the set. Whether anything is merged is decided once, by
    /// result.CanImport, after all files have been read, so a bad file does not stop the loop
    /// early. A null path list is treated as empty. The set's Inspections list is changed in place:
    /// new inspections are appended at the end, and then the import policy runs over the whole
    /// list.
    /// </summary>
    public PacpMdbInspectionImportResult ImportPipe(PipeInspectionInfo inspectionInfo, IEnumerable<string> mdbPaths, AssetRegInfo options)
    {
        var result = new PacpMdbInspectionImportResult();
        if (inspectionInfo == null)
        {
            result.FatalErrorCount++;
            result.Messages.Add("Pipe inspection is not initialized.");
            return result;
        }

        // Creates the list when it is null, so the key and ID steps below can always enumerate it,
        // even for an empty set.
        inspectionInfo.Inspections ??= new List<Inspection>();
        var incoming = new List<Inspection>();
        foreach (string path in mdbPaths ?? Enumerable.Empty<string>())
        {
            // A null return means ReadTables has already counted the file as failed and added a
            // message, so the loop only moves on to the next path.
            DataSet tables = ReadTables(path, result, PipeTables);
            if (tables == null) continue;
            DataTable inspectionTable = tables.Tables["INSPECTIONS"];
            DataTable conditionTable = tables.Tables["CONDITIONS"];
            // The inspections and conditions roles are both required. Media is optional, and when
            // it is missing the video fields are simply left unset.
            if (inspectionTable == null || conditionTable == null)
            {
                result.FailedFileCount++;
                result.Messages.Add("Could not find the inspections or conditions table in " + path + ".");
                continue;
            }

            List<Inspection> inspections = Inspection.GetInspectionList(inspectionTable) ?? new List<Inspection>();
            List<Condition> conditions = conditionTable.ToList<Condition>();
            List<InspectionMedia> medias = tables.Tables["MEDIA_INSPECTIONS"]?.ToList<InspectionMedia>();
            foreach (Inspection inspection in inspections)
            {
                // Conditions are matched to inspections only within this file's tables, so the
                // same InspectionID in two databases never mixes their conditions. A condition
                // whose ID matches no inspection is still counted in ImportedConditionCount but is
                // attached to nothing.
                inspection.Conditions = conditions.Where(c => c.InspectionID == inspection.InspectionID).ToList();
                // Only the first media row for an inspection is used. Later media rows with the
                // same InspectionID are ignored.
                InspectionMedia media = medias?.FirstOrDefault(m => m.InspectionID == inspection.InspectionID);
                if (media != null)
                {
                    inspection.VideoName = media.Video_Name;
                    inspection.VideoLocation = media.Video_Location;
                }
                result.RecordDetectedVersion(inspection.Standard);
            }
            // Imported counts record what the files held before duplicates are removed. The Added
            // counts further down record what actually reaches the set.
            result.ImportedInspectionCount += inspections.Count;
            result.ImportedConditionCount += conditions.Count;
            incoming.AddRange(inspections);
        }

        if (!result.CanImport) return result;

        // The keys of the existing inspections seed the set. Adding each incoming key to the same
        // set also catches duplicates between two incoming files or within one file, and the first
        // occurrence wins. The comparison ignores case, so manhole names 'mh1' and 'MH1' give the
        // same key.
        var existingKeys = new HashSet<string>(inspectionInfo.Inspections.Where(p => p != null).Select(PipeKey), StringComparer.OrdinalIgnoreCase);
        var added = new List<Inspection>();
        foreach (Inspection inspection in incoming)
        {
            if (!existingKeys.Add(PipeKey(inspection)))
            {
                result.SkippedInspectionCount++;
                continue;
            }
            added.Add(inspection);
        }

        // Runs after duplicate filtering, so only inspections that will really be added can be
        // renumbered. The setter also rewrites each attached condition's InspectionID, so the
        // child rows stay linked to their renumbered parent.
        result.ResolvedIdConflictCount += ResolveIds(inspectionInfo.Inspections.Select(p => p.InspectionID), added,
            (inspection, id) =>
            {
                inspection.InspectionID = id;
                inspection.Conditions?.ForEach(c => c.InspectionID = id);
            }, p => p.InspectionID);

        inspectionInfo.Inspections.AddRange(added);
        result.AddedInspectionCount += added.Count;
        // Counted from the attached lists after renumbering. Conditions that matched no
        // inspection, or that belonged to a skipped duplicate, are not included.
        result.AddedConditionCount += added.Sum(p => p.Conditions?.Count ?? 0);
        // The policy runs over the whole list, existing inspections included, and only when at
        // least one inspection was added.
        if (added.Count > 0) PipeInspectionActiveStatusService.ApplyImportPolicy(inspectionInfo.Inspections, options);
        if (result.SkippedInspectionCount > 0)
            result.Messages.Add(result.SkippedInspectionCount + " duplicated inspection records have been skipped.");
        return result;
    }

    /// <summary>
    /// Follows the same steps as ImportPipe with the manhole tables. Conditions and connections are
    /// attached by InspectionID, duplicates are judged by manhole number and date, and renumbering
    /// rewrites the connection IDs as well as the condition IDs. Unlike the pipe import, no
    /// active-status policy runs after the merge.
    /// </summary>
    public PacpMdbInspectionImportResult ImportManhole(ManholeInspectionInfo inspectionInfo, IEnumerable<string> mdbPaths, AssetRegInfo options)
    {
        var result = new PacpMdbInspectionImportResult();
        if (inspectionInfo == null)
        {
            result.FatalErrorCount++;
            result.Messages.Add("Manhole inspection is not initialized.");
            return result;
        }

        inspectionInfo.Inspections ??= new List<ManholeInspection>();
        var incoming = new List<ManholeInspection>();
        foreach (string path in mdbPaths ?? Enumerable.Empty<string>())
        {
            DataSet tables = ReadTables(path, result, ManholeTables);
            if (tables == null) continue;
            DataTable inspectionTable = tables.Tables["MH_INSPECTIONS"];
            DataTable conditionTable = tables.Tables["MH_CONDITIONS"];
            if (inspectionTable == null || conditionTable == null)
            {
                result.FailedFileCount++;
                result.Messages.Add("Could not find the manhole inspections or conditions table in " + path + ".");
                continue;
            }

            List<ManholeInspection> inspections = ManholeInspection.GetInspectionList(inspectionTable) ?? new List<ManholeInspection>();
            List<ManholeCondition> conditions = conditionTable.ToList<ManholeCondition>();
            // Connections are optional. A file without that table gives an empty list, so
            // inspections get empty Connections rather than null.
            List<ManholeConnection> connections = tables.Tables["MH_CONNECTIONS"]?.ToList<ManholeConnection>() ?? new List<ManholeConnection>();
            foreach (ManholeInspection inspection in inspections)
            {
                inspection.Conditions = conditions.Where(c => c.InspectionID == inspection.InspectionID).ToList();
                inspection.Connections = connections.Where(c => c.InspectionID == inspection.InspectionID).ToList();
            }
            result.ImportedInspectionCount += inspections.Count;
            result.ImportedConditionCount += conditions.Count;
            result.ImportedConnectionCount += connections.Count;
            incoming.AddRange(inspections);
        }

        if (!result.CanImport) return result;

        // Same duplicate rule as for pipes, with a key of manhole number and date only. Two
        // inspections of one manhole on the same day count as one, even when the time of day
        // differs.
        var existingKeys = new HashSet<string>(inspectionInfo.Inspections.Where(p => p != null).Select(ManholeKey), StringComparer.OrdinalIgnoreCase);
        var added = new List<ManholeInspection>();
        foreach (ManholeInspection inspection in incoming)
        {
            if (!existingKeys.Add(ManholeKey(inspection)))
            {
                result.SkippedInspectionCount++;
                continue;
            }
            added.Add(inspection);
        }

        // The connection rows are renumbered along with the conditions so that both kinds of child
        // row keep pointing at their parent.
        result.ResolvedIdConflictCount += ResolveIds(inspectionInfo.Inspections.Select(p => p.InspectionID), added,
            (inspection, id) =>
            {
                inspection.InspectionID = id;
                inspection.Conditions?.ForEach(c => c.InspectionID = id);
                inspection.Connections?.ForEach(c => c.InspectionID = id);
            }, p => p.InspectionID);

        inspectionInfo.Inspections.AddRange(added);
        result.AddedInspectionCount += added.Count;
        result.AddedConditionCount += added.Sum(p => p.Conditions?.Count ?? 0);
        result.AddedConnectionCount += added.Sum(p => p.Connections?.Count ?? 0);
        if (result.SkippedInspectionCount > 0)
            result.Messages.Add(result.SkippedInspectionCount + " duplicated inspection records have been skipped.");
        return result;
    }

    /// <summary>
    /// Maps each accepted source table name, compared without regard to case, to the role name that
    /// the pipe import reads. Several spellings share one role. ReadTables keeps only the first
    /// table it meets for a role, in the order the schema lists them.
    /// </summary>
    private static readonly Dictionary<string, string> PipeTables = new(StringComparer.OrdinalIgnoreCase)
    {
        ["INSPECTIONS"] = "INSPECTIONS", ["PACP_INSPECTIONS"] = "INSPECTIONS", ["INSPECTION"] = "INSPECTIONS",
        ["CONDITIONS"] = "CONDITIONS", ["PACP_CONDITIONS"] = "CONDITIONS", ["CONDITION"] = "CONDITIONS",
        ["MEDIA_INSPECTIONS"] = "MEDIA_INSPECTIONS", ["PACP_MEDIA_INSPECTIONS"] = "MEDIA_INSPECTIONS"
    };

    /// <summary>
    /// The manhole import accepts only one spelling per role.
    /// </summary>
    private static readonly Dictionary<string, string> ManholeTables = new(StringComparer.OrdinalIgnoreCase)
    {
        ["MH_INSPECTIONS"] = "MH_INSPECTIONS", ["MH_CONDITIONS"] = "MH_CONDITIONS", ["MH_CONNECTIONS"] = "MH_CONNECTIONS"
    };

    /// <summary>
    /// Reads the known tables of one database into a set, each table named by its role. Returns
    /// null, counting the file as failed, when the file is missing or cannot be opened.
    /// </summary>
    private static DataSet ReadTables(string path, PacpMdbInspectionImportResult result, Dictionary<string, string> roles)
    {
        // Counted before the existence check, so ProcessedFiles also includes files that fail
        // afterwards.
        result.ProcessedFiles++;
        if (!File.Exists(path))
        {
            result.FailedFileCount++;
            result.Messages.Add("PACP/MACP database " + path + " doesn't exist.");
            return null;
        }

        try
        {
            // Uses the Access OLE DB provider named in the string. If that provider is not
            // installed, Open throws and the catch below reports this file as failed.
            using var connection = new OleDbConnection("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + path);
            connection.Open();
            var tables = new DataSet();
            // The fourth restriction value filters the schema by table type, so only user tables
            // are listed and views and system tables are not.
            DataTable schema = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
            foreach (DataRow row in schema.Rows)
            {
                string name = Convert.ToString(row["TABLE_NAME"]);
                // Names missing from the role map are skipped, and a later table that maps to an
                // already filled role is ignored.
                if (!roles.TryGetValue(name, out string role) || tables.Tables.Contains(role)) continue;
                // The name comes from the database's own table list and matches a fixed set.
                using var adapter = new OleDbDataAdapter("Select * from [" + name + "]", connection);
                // The DataTable is named after its role, so callers look it up by role whatever
                // the source table was called.
                var table = new DataTable(role);
                adapter.Fill(table);
                tables.Tables.Add(table);
            }
            return tables;
        }
        catch (Exception ex)
        {
            // An error while opening or reading discards the partly built set, so no tables from
            // this file are used.
            result.FailedFileCount++;
            result.Messages.Add("Could not read " + path + ". " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// The key is the trimmed upstream manhole, downstream manhole and direction, plus the date,
    /// joined with '|'. A null field becomes an empty part. The time of day is dropped, so for
    /// example ' A1', 'B2 ' and 'D' give 'A1|B2|D|' followed by the yyyy-MM-dd date.
    /// </summary>
    private static string PipeKey(Inspection p) =>
        string.Join("|", p.Upstream_MH?.Trim(), p.Downstream_MH?.Trim(), p.Direction?.Trim(), p.Date.ToString("yyyy-MM-dd"));

    /// <summary>
    /// The key is the trimmed manhole number and the yyyy-MM-dd date, joined with '|'.
    /// </summary>
    private static string ManholeKey(ManholeInspection p) =>
        string.Join("|", p.Manhole_Number?.Trim(), p.Inspection_Date.ToString("yyyy-MM-dd"));

    /// <summary>
    /// Gives each added record whose ID is already used (by the set or an earlier added record) a
    /// new ID above the highest one, and returns how many were renumbered.
    /// </summary>
    private static int ResolveIds<T>(IEnumerable<long> existingIds, List<T> added, Action<T, long> setId, Func<T, long> getId)
    {
        var used = new HashSet<long>(existingIds);
        // next starts at the highest ID among the set and all added records, not only the clashing
        // ones, so a new ID cannot collide with an added record that has not been visited yet.
        // Example: the set holds {1, 2} and added holds {2, 5}. next starts at 5, the first added
        // record (2) clashes and becomes 6, and the second (5) is free and kept.
        long next = used.Concat(added.Select(getId)).DefaultIfEmpty(0).Max();
        int changed = 0;
        foreach (T item in added)
        {
            // HashSet.Add returns false for an ID that is already used. This also catches two
            // added records that share an ID, and the first of them keeps it.
            if (used.Add(getId(item))) continue;
            setId(item, ++next);
            used.Add(next);
            changed++;
        }
        return changed;
    }
}
