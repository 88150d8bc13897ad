/*
 * Scores sewer pipe and manhole inspections and writes the results as JSON files under the asset
 * data path. RunPipe and RunManhole follow one sequence: read registry settings, rehab costs and
 * the defect code standard from the AssetService singleton, and write the resolved standard's Id
 * and Revision back onto the input. The matching processor then scores the inspections and builds
 * draft rehab records, and the drafts plus a per-asset score rollup are saved. Pipe runs pass
 * asset type 8 and manhole runs pass 0 to each service and file-path call. Rollups group active
 * inspections by asset ID, ignoring case, and mostly take the maximum of each score across that
 * asset's inspections.
 */
using CyneTra.Application;
using CyneTra.Core.Rehab;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using CyneTra.Core.Info;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyneTra.AssetModule.ServiceInspection
{
    public sealed class SewerInspectionWorkflow
    {
        /// <summary>
        /// Both processors are created once per workflow instance and reused by every RunPipe or
        /// RunManhole call on it.
        /// </summary>
        private readonly PipeInspectionProcessor _pipeInspectionProcessor = new PipeInspectionProcessor();
        private readonly ManholeInspectionProcessor _manholeInspectionProcessor = new ManholeInspectionProcessor();

        /// <summary>
        /// Returns an empty summary when the input or the registry info is null. The optional
        /// pipeLengthById goes to both processor calls and to the rollup, where a positive entry
        /// overrides lengths taken from the inspections.
        /// </summary>
        public InspectionScoreSummary RunPipe(PipeInspectionInfo inspectionInfo, Dictionary<string, double> pipeLengthById = null)
        {
            if (inspectionInfo is null)
                return new InspectionScoreSummary();

            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            if (regInfo is null)
                return new InspectionScoreSummary();

            // A null cost list is replaced by an empty one, so the processors always receive a
            // list.
            List<RehabCost> rehabCosts = AssetService.GetInstance().GetRehabCosts(8) ?? new List<RehabCost>();
            DefectCodeStandard standardInfo = AssetService.GetInstance().GetDefectCodeStandard(8, inspectionInfo.DefectCodeStandardId);
            // With no standard found, nothing is scored or written; the summary carries only the
            // inspection count, or 0 when Inspections is null.
            if (standardInfo is null)
                return new InspectionScoreSummary { InspectionCount = inspectionInfo.Inspections?.Count ?? 0 };

            // Overwrites the caller's Id and Revision with those of the standard actually
            // returned, not the one requested.
            inspectionInfo.DefectCodeStandardId = standardInfo.Id;
            inspectionInfo.DefectCodeStandardRevision = standardInfo.Revision;
            List<DefectCode> defectCodes = standardInfo.DefectCodes;

            // The same option is passed to Score and Build, so scoring and the draft rehab records
            // use one cost method.
            var option = (RehabCostOption)regInfo.DefaultRehabCostMethod;
            InspectionScoreSummary summary = this._pipeInspectionProcessor.Score(
                inspectionInfo.Inspections,
                defectCodes,
                rehabCosts,
                option,
                regInfo.OverwriteExistingScore,
                pipeLengthById);

            var drafts = this._pipeInspectionProcessor.Build(
                inspectionInfo.Name,
                inspectionInfo.Inspections,
                defectCodes,
                rehabCosts,
                option,
                pipeLengthById);

            summary.DraftRehabCount = drafts.Count;
            // DraftRehabFile is an empty string when the inspection name is blank or no data path
            // is available; DraftRehabCount is set either way.
            summary.DraftRehabFile = SaveDraftRehabJson(8, inspectionInfo.Name, drafts);
            List<PipeScoreResult> pipeScoreResults = BuildPipeScoreResults(inspectionInfo.Inspections, pipeLengthById);
            // The score file path is discarded, so the summary reports only the draft rehab file.
            SavePipeScoreJson(8, inspectionInfo.Name, pipeScoreResults);
            return summary;
        }

        /// <summary>
        /// Mirrors RunPipe with asset type 0 and no length map; the same early returns apply.
        /// </summary>
        public InspectionScoreSummary RunManhole(ManholeInspectionInfo inspectionInfo)
        {
            if (inspectionInfo is null)
                return new InspectionScoreSummary();

            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            if (regInfo is null)
                return new InspectionScoreSummary();

            List<RehabCost> rehabCosts = AssetService.GetInstance().GetRehabCosts(0) ?? new List<RehabCost>();
            DefectCodeStandard standardInfo = AssetService.GetInstance().GetDefectCodeStandard(0, inspectionInfo.DefectCodeStandardId);
            if (standardInfo is null)
                return new InspectionScoreSummary { InspectionCount = inspectionInfo.Inspections?.Count ?? 0 };

            inspectionInfo.DefectCodeStandardId = standardInfo.Id;
            inspectionInfo.DefectCodeStandardRevision = standardInfo.Revision;
            List<DefectCode> defectCodes = standardInfo.DefectCodes;

            var option = (RehabCostOption)regInfo.DefaultRehabCostMethod;
            InspectionScoreSummary summary = this._manholeInspectionProcessor.Score(
                inspectionInfo.Inspections,
                defectCodes,
                rehabCosts,
                option,
                regInfo.OverwriteExistingScore);

            var drafts = this._manholeInspectionProcessor.Build(
                inspectionInfo.Name,
                inspectionInfo.Inspections,
                defectCodes,
                rehabCosts,
                option);

            summary.DraftRehabCount = drafts.Count;
            summary.DraftRehabFile = SaveDraftRehabJson(0, inspectionInfo.Name, drafts);
            List<ManholeScoreResult> manholeScoreResults = BuildManholeScoreResults(inspectionInfo.Inspections);
            SaveManholeScoreJson(0, inspectionInfo.Name, manholeScoreResults);
            return summary;
        }

        /// <summary>
        /// Builds one score row per pipe from the pipe inspections, ordered by pipe ID; null or
        /// empty input gives an empty list.
        /// </summary>
        private static List<PipeScoreResult> BuildPipeScoreResults(List<Inspection> inspections, Dictionary<string, double> pipeLengthById)
        {
            var results = new List<PipeScoreResult>();
            if (inspections is null || inspections.Count < 1)
                return results;

            // Null, inactive and blank-ID inspections are dropped. "P1" and "p1" fall into one
            // group whose key keeps the spelling of the first one seen.
            var groups = inspections
                .Where(item => item is not null && item.Active && !string.IsNullOrWhiteSpace(item.PipeID))
                .GroupBy(item => item.PipeID, StringComparer.OrdinalIgnoreCase)
                .OrderBy(group => group.Key, StringComparer.OrdinalIgnoreCase);

            foreach (var group in groups)
            {
                // Newest first, with ties broken by the higher InspectionID; the max-score
                // selection below uses the same tie order.
                var pipeInspections = group
                    .OrderByDescending(item => item.Date)
                    .ThenByDescending(item => item.InspectionID)
                    .ToList();

                if (pipeInspections.Count < 1)
                    continue;

                // Length comes from pipeLengthById when its entry is positive; otherwise it is the
                // largest of Total_Length and Length_Surveyed over the group. A pipe with neither
                // stays at 0.
                double pipeLength = 0;
                if (pipeLengthById is not null && pipeLengthById.TryGetValue(group.Key, out double lengthFromDict))
                    pipeLength = lengthFromDict;

                if (pipeLength <= 0)
                    pipeLength = pipeInspections.Max(item => Math.Max(item.Total_Length, item.Length_Surveyed));

                // Rounding is away from zero. For example, 7.5 equivalent defects give
                // CountOfDefects 8, and on a 250-long pipe 7.5 × 100 / 250 = 3.0 gives 3 per 100.
                // A zero length gives a rate of 0 rather than dividing.
                double totalEquivalentDefects = pipeInspections.Sum(CountEquivalentDefects);
                int countOfDefects = (int)Math.Round(totalEquivalentDefects, MidpointRounding.AwayFromZero);
                int countOfDefectsPer100Length = pipeLength > 0
                    ? (int)Math.Round(totalEquivalentDefects * 100.0 / pipeLength, MidpointRounding.AwayFromZero)
                    : 0;

                // Each quick score is taken from the single inspection with the highest matching
                // peak score, while the other fields are independent maxima. One row can therefore
                // mix values from different inspections.
                Inspection quickInspection = SelectMaxScoreInspection(pipeInspections, item => item.PeakScore);
                Inspection structuralQuickInspection = SelectMaxScoreInspection(pipeInspections, item => item.StructuralPeakScore);
                Inspection omQuickInspection = SelectMaxScoreInspection(pipeInspections, item => item.OMPeakScore);

                results.Add(new PipeScoreResult
                {
                    PipeID = group.Key,
                    PipeLength = pipeLength,
                    Date = pipeInspections.Max(item => item.Date),
                    PeakScore = pipeInspections.Max(item => item.PeakScore),
                    QuickScore = quickInspection?.QuickScore,
                    TotalScore = pipeInspections.Max(item => item.TotalScore),
                    MeanScore = pipeInspections.Max(item => item.MeanScore),
                    StructuralPeakScore = pipeInspections.Max(item => item.StructuralPeakScore),
                    StructuralQuickScore = structuralQuickInspection?.StructuralQuickScore,
                    StructuralTotalScore = pipeInspections.Max(item => item.StructuralTotalScore),
                    StructuralMeanScore = pipeInspections.Max(item => item.StructuralMeanScore),
                    OMPeakScore = pipeInspections.Max(item => item.OMPeakScore),
                    OMQuickScore = omQuickInspection?.OMQuickScore,
                    OMTotalScore = pipeInspections.Max(item => item.OMTotalScore),
                    OMMeanScore = pipeInspections.Max(item => item.OMMeanScore),
                    CountOfDefects = countOfDefects,
                    CountOfDefectsPer100Length = countOfDefectsPer100Length
                });
            }

            return results;
        }

        /// <summary>
        /// Picks the highest-scoring inspection, preferring the newest date and then the higher
        /// InspectionID on ties; returns null only for an empty list.
        /// </summary>
        private static Inspection SelectMaxScoreInspection(List<Inspection> inspections, Func<Inspection, double> selector)
        {
            return inspections
                .OrderByDescending(selector)
                .ThenByDescending(item => item.Date)
                .ThenByDescending(item => item.InspectionID)
                .FirstOrDefault();
        }

        /// <summary>
        /// Manhole counterpart of the pipe rollup, grouped by AssetId; it has no length or defect
        /// counts.
        /// </summary>
        private static List<ManholeScoreResult> BuildManholeScoreResults(List<ManholeInspection> inspections)
        {
            var results = new List<ManholeScoreResult>();
            if (inspections is null || inspections.Count < 1)
                return results;

            var groups = inspections
                .Where(item => item is not null && item.Active && !string.IsNullOrWhiteSpace(item.AssetId))
                .GroupBy(item => item.AssetId, StringComparer.OrdinalIgnoreCase)
                .OrderBy(group => group.Key, StringComparer.OrdinalIgnoreCase);

            foreach (var group in groups)
            {
                var manholeInspections = group
                    .OrderByDescending(item => item.Inspection_Date)
                    .ThenByDescending(item => item.InspectionID)
                    .ToList();

                if (manholeInspections.Count < 1)
                    continue;

                // As for pipes, each quick score follows the inspection with the top matching peak
                // score.
                ManholeInspection quickInspection = SelectMaxScoreManholeInspection(manholeInspections, item => item.PeakScore);
                ManholeInspection structuralQuickInspection = SelectMaxScoreManholeInspection(manholeInspections, item => item.StructuralPeakScore);
                ManholeInspection omQuickInspection = SelectMaxScoreManholeInspection(manholeInspections, item => item.OMPeakScore);

                results.Add(new ManholeScoreResult
                {
                    ManholeID = group.Key,
                    Date = manholeInspections.Max(item => item.Inspection_Date),
                    PeakScore = manholeInspections.Max(item => item.PeakScore),
                    QuickScore = quickInspection?.QuickScore,
                    TotalScore = manholeInspections.Max(item => item.TotalScore),
                    MeanScore = manholeInspections.Max(item => item.MeanScore),
                    StructuralPeakScore = manholeInspections.Max(item => item.StructuralPeakScore),
                    StructuralQuickScore = structuralQuickInspection?.StructuralQuickScore,
                    StructuralTotalScore = manholeInspections.Max(item => item.StructuralTotalScore),
                    StructuralMeanScore = manholeInspections.Max(item => item.StructuralMeanScore),
                    OMPeakScore = manholeInspections.Max(item => item.OMPeakScore),
                    OMQuickScore = omQuickInspection?.OMQuickScore,
                    OMTotalScore = manholeInspections.Max(item => item.OMTotalScore),
                    OMMeanScore = manholeInspections.Max(item => item.OMMeanScore)
                });
            }

            return results;
        }

        /// <summary>
        /// Same ordering rule as SelectMaxScoreInspection, using Inspection_Date.
        /// </summary>
        private static ManholeInspection SelectMaxScoreManholeInspection(List<ManholeInspection> inspections, Func<ManholeInspection, double> selector)
        {
            return inspections
                .OrderByDescending(selector)
                .ThenByDescending(item => item.Inspection_Date)
                .ThenByDescending(item => item.InspectionID)
                .FirstOrDefault();
        }

        /// <summary>
        /// Returns a weighted defect count for one inspection; conditions without a PACP_Code are
        /// ignored.
        /// </summary>
        private static double CountEquivalentDefects(Inspection inspection)
        {
            if (inspection?.Conditions is null || inspection.Conditions.Count < 1)
                return 0;

            double total = 0;

            foreach (Condition condition in inspection.Conditions)
            {
                if (condition is null || string.IsNullOrWhiteSpace(condition.PACP_Code))
                    continue;

                string continuousFlag = condition.Continuous?.Trim() ?? string.Empty;
                // A coded condition with a blank Continuous flag counts as exactly one defect.
                if (string.IsNullOrWhiteSpace(continuousFlag))
                {
                    total += 1;
                    continue;
                }

                // Only flags starting with "F" go on; other non-blank flags add nothing, so each
                // continuous run is counted once, at that condition.
                if (!continuousFlag.StartsWith("F", StringComparison.OrdinalIgnoreCase))
                    continue;

                // A run with no matching start condition adds nothing.
                Condition startCondition = inspection.GetStartContinuos(condition);
                if (startCondition is null)
                    continue;

                // The run length is in feet, with metric distances converted by 3.28084, and each
                // 5 feet counts as one defect. For example, a metric start at 2 and end at 5 gives
                // 3 × 3.28084 ≈ 9.84 feet, which adds about 1.97.
                double continuousLength = Math.Abs(condition.Distance - startCondition.Distance);
                if (!inspection.IsImperial)
                    continuousLength *= 3.28084;

                total += continuousLength / 5.0;
            }

            return total;
        }

        /// <summary>
        /// Writes compact JSON and returns its path. It returns an empty string and writes nothing
        /// when no path can be formed.
        /// </summary>
        private static string SaveDraftRehabJson(int assetTypeId, string inspectionName, List<DraftRehabResult> results)
        {
            string filePath = GetDraftRehabJsonFilePath(assetTypeId, inspectionName);
            if (string.IsNullOrWhiteSpace(filePath))
                return string.Empty;

            JsonUtl.WriteFile(filePath, results, Formatting.None);
            return filePath;
        }

        /// <summary>
        /// Same contract as SaveDraftRehabJson, writing the pipe score rows.
        /// </summary>
        private static string SavePipeScoreJson(int assetTypeId, string inspectionName, List<PipeScoreResult> results)
        {
            string filePath = GetPipeScoreJsonFilePath(assetTypeId, inspectionName);
            if (string.IsNullOrWhiteSpace(filePath))
                return string.Empty;

            JsonUtl.WriteFile(filePath, results, Formatting.None);
            return filePath;
        }

        /// <summary>
        /// Same contract as SaveDraftRehabJson, writing the manhole score rows.
        /// </summary>
        private static string SaveManholeScoreJson(int assetTypeId, string inspectionName, List<ManholeScoreResult> results)
        {
            string filePath = GetManholeScoreJsonFilePath(assetTypeId, inspectionName);
            if (string.IsNullOrWhiteSpace(filePath))
                return string.Empty;

            JsonUtl.WriteFile(filePath, results, Formatting.None);
            return filePath;
        }

        /// <summary>
        /// Path is the asset data root, then "DraftRehab", then the inspection name plus ".json".
        /// The name is used unchanged as the file name, and bAutoCreate is passed as true for the
        /// root.
        /// </summary>
        private static string GetDraftRehabJsonFilePath(int assetTypeId, string inspectionName)
        {
            if (string.IsNullOrWhiteSpace(inspectionName))
                return string.Empty;

            string root = AssetService.GetInstance().GetAssetDataPath(assetTypeId, bAutoCreate: true);
            if (string.IsNullOrWhiteSpace(root))
                return string.Empty;

            return Path.Combine(root, "DraftRehab", $"{inspectionName}.json");
        }

        /// <summary>
        /// Same layout as the draft path, under a "PipeScore" folder.
        /// </summary>
        private static string GetPipeScoreJsonFilePath(int assetTypeId, string inspectionName)
        {
            if (string.IsNullOrWhiteSpace(inspectionName))
                return string.Empty;

            string root = AssetService.GetInstance().GetAssetDataPath(assetTypeId, bAutoCreate: true);
            if (string.IsNullOrWhiteSpace(root))
                return string.Empty;

            return Path.Combine(root, "PipeScore", $"{inspectionName}.json");
        }

        /// <summary>
        /// Same layout as the draft path, under a "ManholeScore" folder.
        /// </summary>
        private static string GetManholeScoreJsonFilePath(int assetTypeId, string inspectionName)
        {
            if (string.IsNullOrWhiteSpace(inspectionName))
                return string.Empty;

            string root = AssetService.GetInstance().GetAssetDataPath(assetTypeId, bAutoCreate: true);
            if (string.IsNullOrWhiteSpace(root))
                return string.Empty;

            return Path.Combine(root, "ManholeScore", $"{inspectionName}.json");
        }
    }
}
