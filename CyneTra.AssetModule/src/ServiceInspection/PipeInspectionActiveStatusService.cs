/*
 * Sets the Active flag on a batch of in-memory inspections according to the asset registry
 * settings. ApplyImportPolicy does nothing unless DeactivateOldInspRec is true, and otherwise
 * defers to Refresh. Refresh first marks inspections active. When deactivation is on, it then
 * groups the inspections by pipe key and deactivates any that are older than the newest in their
 * group by more than the buffer in days. When a resolved pipe ID map is passed, only inspections
 * in the map are reactivated and grouped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;

namespace CyneTra.AssetModule.ServiceInspection;

/// <summary>
/// Applies the inspection active/deactivation policy after an import run.
/// Older database rows are never loaded here.
/// </summary>
public static class PipeInspectionActiveStatusService
{
    public static void ApplyImportPolicy(
        List<Inspection> inspections,
        AssetRegInfo assetRegInfo,
        IReadOnlyDictionary<Inspection, string> resolvedPipeIds = null)
    {
        if (assetRegInfo?.DeactivateOldInspRec != true)
        {
            return;
        }

        Refresh(inspections, assetRegInfo, resolvedPipeIds);
    }

    public static void Refresh(
        List<Inspection> inspections,
        AssetRegInfo assetRegInfo,
        IReadOnlyDictionary<Inspection, string> resolvedPipeIds = null)
    {
        if (inspections == null || inspections.Count < 1)
        {
            return;
        }

        foreach (Inspection inspection in inspections.Where(inspection => inspection != null))
        {
            // With deactivation off or no map, every non-null inspection is activated. With a map,
            // inspections that are absent from it keep their current flag.
            if (assetRegInfo?.DeactivateOldInspRec != true || resolvedPipeIds == null || resolvedPipeIds.ContainsKey(inspection))
            {
                inspection.Active = true;
            }
        }

        if (assetRegInfo?.DeactivateOldInspRec != true)
        {
            return;
        }

        // A negative buffer is clamped to 0. In that case every inspection dated earlier than the
        // newest one on its pipe is deactivated.
        DeactivateOldRecords(
            assetRegInfo.DeactivateUsePipeSegRef,
            inspections,
            Math.Max(0, assetRegInfo.DeactivateBuffer),
            resolvedPipeIds);
    }

    private static void DeactivateOldRecords(
        bool usePipeSegmentReference,
        List<Inspection> inspections,
        double bufferDays,
        IReadOnlyDictionary<Inspection, string> resolvedPipeIds)
    {
        // The key comes from the map when one is given, and entries missing from the map get an
        // empty key. Without a map, the key comes from the inspection header. Empty keys are
        // dropped, so inspections without a pipe identity are never deactivated. Grouping ignores
        // case.
        IEnumerable<IGrouping<string, (Inspection Inspection, string PipeKey)>> pipeGroups = inspections
            .Where(inspection => inspection != null)
            .Select(inspection => (
                Inspection: inspection,
                PipeKey: resolvedPipeIds == null
                    ? PipeInspectionMatchingPolicy.GetHeaderKey(inspection, usePipeSegmentReference)
                    : resolvedPipeIds.TryGetValue(inspection, out string resolved)
                        ? PipeInspectionMatchingPolicy.PipeKey(resolved)
                        : string.Empty))
            .Where(item => !string.IsNullOrEmpty(item.PipeKey))
            .GroupBy(item => item.PipeKey, StringComparer.OrdinalIgnoreCase);
        foreach (IGrouping<string, (Inspection Inspection, string PipeKey)> pipeGroup in pipeGroups)
        {
            DateTime latestInspectionDate = pipeGroup.Max(item => item.Inspection.Date);
            foreach ((Inspection inspection, string _) in pipeGroup)
            {
                // Example: the newest inspection is on day 100 and the buffer is 30. Day 65 is 35
                // days older and is deactivated, while day 75 keeps its flag. This loop only ever
                // clears flags.
                if ((latestInspectionDate - inspection.Date).TotalDays > bufferDays)
                {
                    inspection.Active = false;
                }
            }
        }
    }
}
