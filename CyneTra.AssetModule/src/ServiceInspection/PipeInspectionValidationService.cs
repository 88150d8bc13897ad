/*
 * Checks a list of pipe inspection records against the pipe features of the active map's asset
 * layer. ValidateAsync checks the layer mapping and collects the pipe IDs and upstream/downstream
 * node pairs the inspections ask for. It then scans the layer's base table once on the ArcGIS
 * worker thread and indexes only the matching rows, with their lengths. Each inspection is
 * resolved against that index, its PipeID is set or cleared, and its surveyed length and condition
 * distances are compared with the pipe length. Warnings and resolved IDs collect in one shared
 * summary, which goes on to the import policy and can also be published as messages.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using ModelLib = CyneTra.Core.Survey;

namespace CyneTra.AssetModule.ServiceInspection;

public sealed class PipeInspectionValidationService
{
    /// <summary>
    /// Problems with the project setup (no mapping, missing fields, no layer, index build failure)
    /// add a single warning and return before any inspection is touched. Only a full run sets
    /// AssetIndexAvailable and calls the import policy.
    /// </summary>
    public async Task<PipeInspectionValidationSummary> ValidateAsync(
        List<CyneTra.Core.Survey.Inspection> inspections,
        bool publishMessages = true)
    {
        var totalStopwatch = Stopwatch.StartNew();
        var summary = new PipeInspectionValidationSummary
        {
            InspectionCount = inspections?.Count ?? 0
        };
        // A null or empty list returns a summary with InspectionCount 0, no warnings and
        // AssetIndexAvailable left false.
        if (inspections == null || inspections.Count < 1)
        {
            return summary;
        }

        var assetRegInfo = AssetService.GetInstance().AssetRegInfo;
        var useSegmentReferenceForAll = assetRegInfo?.DeactivateUsePipeSegRef == true;
        BuildRequestedAssetKeys(inspections, useSegmentReferenceForAll, out var requestedPipeIds, out var requestedNodePairs);
        // The from/to node fields are needed only when at least one inspection will be matched by
        // node pair. Otherwise they may be blank in the mapping.
        var requireNodeFields = requestedNodePairs.Count > 0;
        var mappingInfo = assetRegInfo?.GetPipeLayerMappingInfo();
        if (mappingInfo == null || string.IsNullOrWhiteSpace(mappingInfo.LayerName))
        {
            AddProjectWarning(summary, "Asset", "Could not find asset data.", publishMessages);
            return summary;
        }
        if (string.IsNullOrWhiteSpace(mappingInfo.IDField))
        {
            AddProjectWarning(summary, "PipeID", "Could not find asset ID field.", publishMessages);
            return summary;
        }
        if (requireNodeFields && string.IsNullOrWhiteSpace(mappingInfo.FromIDField))
        {
            AddProjectWarning(summary, "Upstream_MH", "Could not find from node ID field.", publishMessages);
            return summary;
        }
        if (requireNodeFields && string.IsNullOrWhiteSpace(mappingInfo.ToIDField))
        {
            AddProjectWarning(summary, "Downstream_MH", "Could not find to node ID field.", publishMessages);
            return summary;
        }

        // Takes the first feature layer whose name matches the mapping. With no active map view
        // this is null and ends in a warning.
        var assetLayer = MapView.Active?.Map?.FindLayers(mappingInfo.LayerName, true).OfType<FeatureLayer>().FirstOrDefault();
        if (assetLayer == null)
        {
            AddProjectWarning(summary, "Asset", "Could not open asset data.", publishMessages);
            return summary;
        }

        var indexStopwatch = Stopwatch.StartNew();
        // Geodatabase access runs inside QueuedTask, as the ArcGIS Pro SDK requires for table and
        // cursor calls.
        var buildResult = await QueuedTask.Run(() => BuildAssetIndex(
            assetLayer,
            mappingInfo.IDField,
            mappingInfo.FromIDField,
            mappingInfo.ToIDField,
            mappingInfo.LengthField,
            requestedPipeIds,
            requestedNodePairs));
        indexStopwatch.Stop();

        // A failed build reports its field and message as a project warning, and every inspection
        // is left unchanged.
        if (!string.IsNullOrEmpty(buildResult.ErrorMessage))
        {
            AddProjectWarning(summary, buildResult.ErrorField, buildResult.ErrorMessage, publishMessages);
            return summary;
        }

        Debug.WriteLine($"[Inspection Validation] Scanned {buildResult.ScannedAssetCount} pipe assets and indexed {buildResult.IndexedAssetCount} requested assets in {indexStopwatch.Elapsed.TotalSeconds:0.000} seconds.");

        var validationStopwatch = Stopwatch.StartNew();
        // The in-memory pass runs on a thread-pool thread and writes to the inspections and the
        // summary. It is a single sequential loop, so the summary's lists are not shared across
        // threads.
        await Task.Run(() => ValidateInspections(inspections, buildResult.Index, summary, useSegmentReferenceForAll));
        summary.AssetIndexAvailable = true;
        // ResolvedPipeIds holds only the inspections that matched an asset. Unmatched ones, whose
        // PipeID was cleared, are absent from it.
        PipeInspectionActiveStatusService.ApplyImportPolicy(inspections, assetRegInfo, summary.ResolvedPipeIds);
        validationStopwatch.Stop();
        totalStopwatch.Stop();

        if (publishMessages)
        {
            CyneTra.Application.ServiceModule.ShowMsg(
                $"Inspection validation completed in {totalStopwatch.Elapsed.TotalSeconds:0.000} seconds. Records: {summary.InspectionCount:N0}; warnings: {summary.Warnings.Count:N0}.",
                summary.Warnings.Count > 0 ? MessageCategory.Warn : MessageCategory.Information);
        }
        // Per-inspection detail messages are pushed only when there is at least one warning. The
        // count line above is shown either way.
        if (publishMessages && summary.Warnings.Count > 0)
        {
            PublishInspectionWarnings(summary.Warnings);
        }
        Debug.WriteLine($"[Inspection Validation] Validated {summary.InspectionCount} inspections with {summary.Warnings.Count} warnings in {totalStopwatch.Elapsed.TotalSeconds:0.000} seconds; in-memory validation={validationStopwatch.Elapsed.TotalSeconds:0.000} seconds.");

        return summary;
    }

    /// <summary>
    /// Runs the same in-memory validation against an index that was already built, skipping the
    /// layer lookup. It shows no messages and does not call the import policy.
    /// </summary>
    internal static PipeInspectionValidationSummary ValidateAgainstIndex(List<CyneTra.Core.Survey.Inspection> inspections, PipeInspectionAssetIndex assetIndex, bool useSegmentReferenceForAll = false)
    {
        var summary = new PipeInspectionValidationSummary
        {
            InspectionCount = inspections?.Count ?? 0
        };
        if (inspections != null && inspections.Count > 0)
        {
            ValidateInspections(inspections, assetIndex, summary, useSegmentReferenceForAll);
            summary.AssetIndexAvailable = true;
        }
        return summary;
    }

    /// <summary>
    /// Fills case-insensitive sets of keys for the index scan. A node pair is requested only when
    /// the effective option is empty. The segment reference is requested for every inspection that
    /// has one, because the node path falls back to it. Example: option empty, Upstream "MH1",
    /// Downstream "MH2", reference "P7" gives node key "MH1\0MH2" and pipe ID "P7". Null entries in
    /// the list are skipped.
    /// </summary>
    internal static void BuildRequestedAssetKeys(
        IEnumerable<CyneTra.Core.Survey.Inspection> inspections,
        bool useSegmentReferenceForAll,
        out HashSet<string> requestedPipeIds,
        out HashSet<string> requestedNodePairs)
    {
        requestedPipeIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        requestedNodePairs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var inspection in inspections.Where(inspection => inspection != null))
        {
            var effectiveOption = PipeInspectionMatchingPolicy.GetEffectiveOption(inspection, useSegmentReferenceForAll);
            if (effectiveOption == ModelLib.PipeIDOption.empty)
            {
                var nodeKey = PipeInspectionAssetIndex.BuildNodeKey(inspection.Upstream_MH, inspection.Downstream_MH);
                if (!string.IsNullOrEmpty(nodeKey)) requestedNodePairs.Add(nodeKey);
            }
            if (!string.IsNullOrWhiteSpace(inspection.Pipe_Segment_Reference))
            {
                requestedPipeIds.Add(inspection.Pipe_Segment_Reference);
            }
        }
    }

    /// <summary>
    /// Reports missing data or fields as a Failed result with a field name rather than throwing.
    /// The caller turns that into a project warning.
    /// </summary>
    private static PipeInspectionAssetIndexBuildResult BuildAssetIndex(
        FeatureLayer assetLayer,
        string idFieldName,
        string fromFieldName,
        string toFieldName,
        string lengthFieldName,
        HashSet<string> requestedPipeIds,
        HashSet<string> requestedNodePairs)
    {
        using var featureClass = assetLayer.GetFeatureClass();
        if (featureClass == null)
        {
            return PipeInspectionAssetIndexBuildResult.Failed("Asset", "Could not open asset data.");
        }

        // Follows any join chain back to the origin table. Field lookups and the search then use
        // the layer's own table rather than the joined view.
        Table baseTable = featureClass;
        while (baseTable.IsJoinedTable())
        {
            baseTable = baseTable.GetJoin().GetOriginTable();
        }
        using var dbAdapter = baseTable.GetDefinition();
        var idField = dbAdapter.FindField(idFieldName);
        if (idField < 0)
        {
            return PipeInspectionAssetIndexBuildResult.Failed("PipeID", $"Could not find asset ID field '{idFieldName}' in asset layer.");
        }

        // A blank field name gives index -1. A missing from or to field only fails the build when
        // node pairs were requested.
        var fromField = string.IsNullOrWhiteSpace(fromFieldName) ? -1 : dbAdapter.FindField(fromFieldName);
        if (requestedNodePairs.Count > 0 && fromField < 0)
        {
            return PipeInspectionAssetIndexBuildResult.Failed("Upstream_MH", $"Could not find upstream node ID field '{fromFieldName}' in asset layer.");
        }

        var toField = string.IsNullOrWhiteSpace(toFieldName) ? -1 : dbAdapter.FindField(toFieldName);
        if (requestedNodePairs.Count > 0 && toField < 0)
        {
            return PipeInspectionAssetIndexBuildResult.Failed("Downstream_MH", $"Could not find downstream node ID field '{toFieldName}' in asset layer.");
        }

        // The length field is optional. At -1, only the geometry supplies a length.
        var lengthField = string.IsNullOrWhiteSpace(lengthFieldName) ? -1 : dbAdapter.FindField(lengthFieldName);
        var index = new PipeInspectionAssetIndex();
        var scannedAssetCount = 0;
        var indexedAssetCount = 0;
        QueryFilter queryFilter = null;
        // The layer's active definition query is applied, so rows it hides are never matched. A
        // null filter searches every row.
        var whereClause = assetLayer.ActiveDefinitionQuery?.WhereClause;
        if (!string.IsNullOrWhiteSpace(whereClause))
        {
            queryFilter = new QueryFilter { WhereClause = whereClause };
        }

        // A recycling cursor reuses row objects, so each row's values are read and the row
        // disposed before the next MoveNext.
        using var rowCursor = baseTable.Search(queryFilter, true);
        while (rowCursor.MoveNext())
        {
            scannedAssetCount++;
            using var row = rowCursor.Current;
            var pipeId = StringHandling.DBObj2Str(row[idField]);
            var upstream = fromField < 0 ? string.Empty : StringHandling.DBObj2Str(row[fromField]);
            var downstream = toField < 0 ? string.Empty : StringHandling.DBObj2Str(row[toField]);
            var nodeKey = PipeInspectionAssetIndex.BuildNodeKey(upstream, downstream);
            // A row is kept if it matches either requested set. Every other row is only counted as
            // scanned.
            var isRequestedByPipeId = !string.IsNullOrEmpty(pipeId) && requestedPipeIds.Contains(pipeId);
            var isRequestedByNodes = !string.IsNullOrEmpty(nodeKey) && requestedNodePairs.Contains(nodeKey);
            if (!isRequestedByPipeId && !isRequestedByNodes)
            {
                continue;
            }

            var pipeLength = GetPipeLength(row, lengthField);
            // Add drops rows with a blank pipe ID, yet they still raise indexedAssetCount.
            index.Add(pipeId, upstream, downstream, pipeLength);
            indexedAssetCount++;
        }

        return PipeInspectionAssetIndexBuildResult.Succeeded(index, scannedAssetCount, indexedAssetCount);
    }

    /// <summary>
    /// Prefers the length measured from the feature's shape. If that throws or gives zero or less,
    /// it falls back to the length attribute when one is mapped. The result can still be 0, and
    /// ValidateSurveyLength then skips its checks.
    /// </summary>
    private static double GetPipeLength(Row row, int lengthField)
    {
        var pipeLength = 0d;
        if (row is Feature feature)
        {
            try
            {
                pipeLength = GISTools.GetPipeLength(feature.GetShape(), true, 1000d);
            }
            catch
            {
                pipeLength = 0d;
            }
        }
        if (pipeLength <= 0 && lengthField >= 0)
        {
            pipeLength = StringHandling.DBObj2Dbl(row[lengthField]);
        }
        return pipeLength;
    }

    private static void ValidateInspections(IEnumerable<CyneTra.Core.Survey.Inspection> inspections, PipeInspectionAssetIndex assetIndex, PipeInspectionValidationSummary summary, bool useSegmentReferenceForAll)
    {
        foreach (var inspection in inspections)
        {
            ValidateInspection(inspection, assetIndex, summary, useSegmentReferenceForAll);
        }
    }

    /// <summary>
    /// On the node path, empty-manhole warnings are added but the lookup still goes ahead. If no
    /// node pair matches, the segment reference is tried, and a match found that way still adds a
    /// warning. On the other path only the segment reference is used. Any failure clears PipeID and
    /// returns, so there is no resolved entry and no length check.
    /// </summary>
    private static void ValidateInspection(
        CyneTra.Core.Survey.Inspection inspection,
        PipeInspectionAssetIndex assetIndex,
        PipeInspectionValidationSummary summary,
        bool useSegmentReferenceForAll)
    {
        if (inspection == null) return;
        var inspectionId = inspection.InspectionID.ToString();
        var effectiveOption = PipeInspectionMatchingPolicy.GetEffectiveOption(inspection, useSegmentReferenceForAll);
        PipeInspectionAsset pipeAsset;
        if (effectiveOption == ModelLib.PipeIDOption.empty)
        {
            if (string.IsNullOrWhiteSpace(inspection.Upstream_MH)) AddInspectionWarning(summary, inspectionId, "Upstream_MH", "Upstream manhole is empty.");
            if (string.IsNullOrWhiteSpace(inspection.Downstream_MH)) AddInspectionWarning(summary, inspectionId, "Downstream_MH", "Downstream manhole is empty.");
            // BuildNodeKey returns an empty key when either manhole is blank. The index never
            // stores an empty key, so that lookup fails and control falls through to the segment
            // reference.
            if (!assetIndex.TryGetByNodes(inspection.Upstream_MH, inspection.Downstream_MH, out pipeAsset))
            {
                var segmentReference = inspection.Pipe_Segment_Reference;
                if (string.IsNullOrWhiteSpace(segmentReference) || !assetIndex.TryGetByPipeId(segmentReference, out pipeAsset))
                {
                    inspection.PipeID = string.Empty;
                    AddInspectionWarning(summary, inspectionId, "PipeID", "Could not locate inspected pipe in GIS using nodes or pipe segment reference.");
                    return;
                }
                AddInspectionWarning(summary, inspectionId, "PipeID", "Could not locate inspected pipe based on upstream/downstream nodes. Matched pipe segment reference in GIS.");
            }
        }
        else
        {
            var segmentReference = inspection.Pipe_Segment_Reference;
            if (string.IsNullOrWhiteSpace(segmentReference))
            {
                inspection.PipeID = string.Empty;
                AddInspectionWarning(summary, inspectionId, "PipeID", "Could not locate inspected pipe.");
                return;
            }
            if (!assetIndex.TryGetByPipeId(segmentReference, out pipeAsset))
            {
                inspection.PipeID = string.Empty;
                AddInspectionWarning(summary, inspectionId, "PipeID", "Could not locate pipe in GIS.");
                return;
            }
        }

        AssignPipeId(summary, inspection, pipeAsset.PipeId);
        // Keyed by the inspection object. A later run on the same summary overwrites the entry
        // rather than failing.
        summary.ResolvedPipeIds[inspection] = pipeAsset.PipeId;
        ValidateSurveyLength(inspection, pipeAsset.PipeLength, summary);
    }

    /// <summary>
    /// Allows 10 length units of slack over the pipe length. Example: with a pipe of 50, a surveyed
    /// length of 60 passes and 60.5 warns. Condition distances are checked against the same limit,
    /// but only when both lengths are positive.
    /// </summary>
    private static void ValidateSurveyLength(CyneTra.Core.Survey.Inspection inspection, double pipeLength, PipeInspectionValidationSummary summary)
    {
        var surveyedLength = inspection.Length_Surveyed;
        if (surveyedLength <= 0 || pipeLength <= 0) return;
        var inspectionId = inspection.InspectionID.ToString();
        if (surveyedLength > pipeLength + 10d)
        {
            AddInspectionWarning(summary, inspectionId, "Length_Surveyed", "Survey length is greater than the actual pipe length.");
        }
        if (inspection.Conditions == null) return;
        foreach (var condition in inspection.Conditions)
        {
            if (condition.Distance > pipeLength + 10d)
            {
                AddInspectionWarning(summary, inspectionId, "Distance", $"The distance of Condition {condition.ConditionID} is greater than the actual pipe length.");
            }
        }
    }

    /// <summary>
    /// Counts an assignment only when the value really changes, ignoring case. An existing "p7"
    /// matched to "P7" is not counted, but is still overwritten with "P7".
    /// </summary>
    private static void AssignPipeId(PipeInspectionValidationSummary summary, CyneTra.Core.Survey.Inspection inspection, string pipeId)
    {
        if (string.IsNullOrWhiteSpace(pipeId)) return;
        if (!string.Equals(inspection.PipeID, pipeId, StringComparison.OrdinalIgnoreCase))
        {
            summary.AssignedPipeIdCount++;
        }
        inspection.PipeID = pipeId;
    }

    /// <summary>
    /// Project warnings carry no AssetId. When publishing, each one is also shown at once as a
    /// warning message.
    /// </summary>
    private static void AddProjectWarning(PipeInspectionValidationSummary summary, string field, string message, bool publishMessages)
    {
        summary.Warnings.Add(new InspectionScoreWarning { Table = "Inspection", Field = field, Message = message });
        if (publishMessages) ServiceModule.ShowMsg(message, MessageCategory.Warn);
    }

    /// <summary>
    /// assetId receives the inspection's ID as text, not a pipe ID.
    /// </summary>
    private static void AddInspectionWarning(PipeInspectionValidationSummary summary, string assetId, string field, string message)
    {
        summary.Warnings.Add(new InspectionScoreWarning { Table = "Inspection", AssetId = assetId, Field = field, Message = message });
    }

    /// <summary>
    /// The projection is lazy, so the MsgInfo objects are created as ShowMsgs enumerates them.
    /// </summary>
    private static void PublishInspectionWarnings(IEnumerable<InspectionScoreWarning> warnings)
    {
        var messages = warnings.Select(warning => new MsgInfo
        {
            IsValidation = true,
            ValidationCategory = "Inspection",
            WarningLevel = "1",
            Table = warning.Table,
            AssetID = warning.AssetId,
            Field = warning.Field,
            Description = warning.Message
        });
        ServiceModule.ShowMsgs(messages);
    }
}

/// <summary>
/// Shared accumulator for one validation run. Warnings and ResolvedPipeIds are filled during
/// matching, and AssignedPipeIdCount rises once per changed PipeID.
/// </summary>
public sealed class PipeInspectionValidationSummary
{
    internal bool AssetIndexAvailable { get; set; }
    public int InspectionCount { get; set; }
    public int AssignedPipeIdCount { get; set; }
    public List<InspectionScoreWarning> Warnings { get; } = new();
    internal Dictionary<CyneTra.Core.Survey.Inspection, string> ResolvedPipeIds { get; } = new();
}

/// <summary>
/// Two case-insensitive lookups share the same asset object. TryAdd keeps the first row for a
/// duplicate pipe ID or node pair and ignores later ones.
/// </summary>
internal sealed class PipeInspectionAssetIndex
{
    private readonly Dictionary<string, PipeInspectionAsset> _assetsByPipeId = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, PipeInspectionAsset> _assetsByNodePair = new(StringComparer.OrdinalIgnoreCase);

    public void Add(string pipeId, string upstream, string downstream, double pipeLength)
    {
        if (string.IsNullOrWhiteSpace(pipeId)) return;
        PipeInspectionAsset asset = new(pipeId, pipeLength);
        if (!string.IsNullOrEmpty(pipeId))
        {
            _assetsByPipeId.TryAdd(pipeId, asset);
        }

        var nodeKey = BuildNodeKey(upstream, downstream);
        if (!string.IsNullOrEmpty(nodeKey))
        {
            _assetsByNodePair.TryAdd(nodeKey, asset);
        }
    }

    public bool TryGetByPipeId(string pipeId, out PipeInspectionAsset asset)
    {
        // A null ID is looked up as the empty string, which is never stored, so the lookup fails.
        return _assetsByPipeId.TryGetValue(pipeId ?? string.Empty, out asset);
    }

    public bool TryGetByNodes(string upstream, string downstream, out PipeInspectionAsset asset)
    {
        return _assetsByNodePair.TryGetValue(BuildNodeKey(upstream, downstream), out asset);
    }

    /// <summary>
    /// The NUL separator keeps ("A","BC") and ("AB","C") distinct. Order matters: ("MH1","MH2") and
    /// ("MH2","MH1") are different keys.
    /// </summary>
    public static string BuildNodeKey(string upstream, string downstream)
    {
        if (string.IsNullOrWhiteSpace(upstream) || string.IsNullOrWhiteSpace(downstream))
        {
            return string.Empty;
        }
        return upstream + "\0" + downstream;
    }
}

/// <summary>
/// Immutable pair of pipe ID and length stored under both index keys. A null ID becomes an empty
/// string.
/// </summary>
internal sealed class PipeInspectionAsset
{
    public PipeInspectionAsset(string pipeId, double pipeLength)
    {
        PipeId = pipeId ?? string.Empty;
        PipeLength = pipeLength;
    }

    public string PipeId { get; }
    public double PipeLength { get; }
}

/// <summary>
/// Holds either an index with scan counts or an error. Failed leaves an empty index and zero
/// counts, and the caller treats an empty ErrorMessage as success.
/// </summary>
internal sealed class PipeInspectionAssetIndexBuildResult
{
    public PipeInspectionAssetIndex Index { get; private set; } = new();
    public string ErrorField { get; private set; } = string.Empty;
    public string ErrorMessage { get; private set; } = string.Empty;
    private PipeInspectionAssetIndexBuildResult()
    {
    }

    public int ScannedAssetCount { get; private set; }
    public int IndexedAssetCount { get; private set; }

    public static PipeInspectionAssetIndexBuildResult Succeeded(PipeInspectionAssetIndex index, int scannedAssetCount, int indexedAssetCount)
    {
        return new PipeInspectionAssetIndexBuildResult
        {
            Index = index,
            ScannedAssetCount = scannedAssetCount,
            IndexedAssetCount = indexedAssetCount
        };
    }

    public static PipeInspectionAssetIndexBuildResult Failed(string errorField, string errorMessage)
    {
        return new PipeInspectionAssetIndexBuildResult
        {
            ErrorField = errorField,
            ErrorMessage = errorMessage
        };
    }
}
