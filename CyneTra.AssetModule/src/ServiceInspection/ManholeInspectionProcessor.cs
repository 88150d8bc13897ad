/*
 * Scores manhole inspections from their condition records and turns conditions that carry a draft
 * rehab method into rehab result ranges, merged per asset and method. Score looks up each
 * condition's code in the defect table and writes score, grade, draft method and cost back onto
 * the condition. It then rolls the condition scores up into overall, structural and `Opeational`
 * totals, means, peaks, quick scores and costs on the inspection. Build reads the same conditions,
 * fills any blank method from the defect table, and emits one buffered range per condition, with a
 * continuous pair emitted once at its finish end. Those ranges are then sorted, merged when they
 * overlap or lie within the cost record's combine distance, clamped to the manhole length and
 * repriced. Conditions and inspections are mutated in place, so results depend on whether Score
 * ran first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.Rehab;
using CyneTra.Core.Survey;

namespace CyneTra.AssetModule.ServiceInspection
{
    /// <summary>
    /// Holds no state of its own; every method works only on its arguments, and both public entry
    /// points mutate the inspections and conditions they are given.
    /// </summary>
    public sealed class ManholeInspectionProcessor
    {
        /// <summary>
        /// Scores every inspection that has a condition list and returns counts plus warnings for
        /// codes missing from the defect table. When overwriteScore is false, existing non-zero
        /// condition scores are kept rather than recomputed.
        /// </summary>
        public InspectionScoreSummary Score(
            List<ManholeInspection> inspections,
            List<DefectCode> defectCodes,
            List<RehabCost> rehabCosts,
            RehabCostOption rehabCostOption,
            bool overwriteScore)
        {
            // InspectionCount counts every list entry, null entries included, so it can exceed
            // ScoredInspectionCount.
            var summary = new InspectionScoreSummary { InspectionCount = inspections?.Count ?? 0 };
            if (inspections == null || inspections.Count < 1)
                return summary;

            foreach (var inspection in inspections)
            {
                // A null inspection or a null condition list is skipped and not counted. An empty
                // list is still scored and leaves all of that inspection's totals at zero.
                if (inspection?.Conditions == null)
                    continue;

                ScoreOne(inspection, defectCodes, rehabCosts, rehabCostOption, overwriteScore, summary);
                summary.ScoredInspectionCount++;
            }

            return summary;
        }

        /// <summary>
        /// Produces merged draft rehab results for the active inspections. It does not call Score,
        /// so each condition's DraftRehabMethod and Cost may come from an earlier Score run or be
        /// set here.
        /// </summary>
        public List<DraftRehabResult> Build(
            string inspectionName,
            List<ManholeInspection> inspections,
            List<DefectCode> defectCodes,
            List<RehabCost> rehabCosts,
            RehabCostOption rehabCostOption)
        {
            var results = new List<DraftRehabResult>();
            if (inspections == null || inspections.Count < 1)
                return results;

            // Null and inactive inspections produce no results, but the full list is still passed
            // on below for resolving inspections by ID or asset.
            foreach (var inspection in inspections.Where(p => p != null && p.Active))
                results.AddRange(BuildInspectionDraftRehabResults(inspectionName, inspection, defectCodes, rehabCosts, rehabCostOption));

            // Merging replaces the per-condition results with new copies, so the list built above
            // is never returned directly.
            return MergeDraftRehabResults(results, inspections, rehabCosts, rehabCostOption);
        }

        /// <summary>
        /// Keeps three parallel sets of accumulators: all scored conditions, structural ones and
        /// `Opeational` ones. Each set tracks a sum, a count, and the two highest distinct scores
        /// with how often each occurred.
        /// </summary>
        private static void ScoreOne(
            ManholeInspection inspection,
            List<DefectCode> defectCodes,
            List<RehabCost> rehabCosts,
            RehabCostOption rehabCostOption,
            bool overwriteScore,
            InspectionScoreSummary summary)
        {
            var scoredCount = 0;
            double totalScore = 0;
            double highestScore = 0;
            var highestScoreCount = 0;
            double secondHighestScore = 0;
            var secondHighestScoreCount = 0;
            double structuralTotalScore = 0;
            double structuralHighestScore = 0;
            var structuralHighestScoreCount = 0;
            double structuralSecondHighestScore = 0;
            var structuralSecondHighestScoreCount = 0;
            var structuralScoredCount = 0;
            double omTotalScore = 0;
            double omHighestScore = 0;
            var omHighestScoreCount = 0;
            double omSecondHighestScore = 0;
            var omSecondHighestScoreCount = 0;
            var omScoredCount = 0;
            double totalCost = 0;
            double pointRepairCost = 0;
            double liningCost = 0;

            foreach (var condition in inspection.Conditions)
            {
                var pacId = condition.MACP_Code;
                if (string.IsNullOrEmpty(pacId))
                    continue;

                // Matching is case-insensitive and the first matching defect wins if the table
                // holds duplicates. A null defectCodes list makes FirstOrDefault throw.
                var defect = defectCodes.FirstOrDefault(x => string.Equals(x.Code, pacId, StringComparison.OrdinalIgnoreCase));

                // An unknown code adds a warning, leaves the condition unchanged and is left out
                // of the scored count, so it does not affect the means.
                if (defect == null)
                {
                    summary.Warnings.Add(new InspectionScoreWarning
                    {
                        Table = "Condition",
                        AssetId = inspection.InspectionID.ToString(),
                        Field = "PACP_Code",
                        Message = $"Could not find '{pacId}' in Defect Code table."
                    });
                    continue;
                }

                scoredCount++;
                // A stored score of 0 counts as unscored and is always recomputed from the
                // defect's percent and clock size. For example, a stored 3 survives when
                // overwriteScore is false but is replaced when it is true.
                double score = (!overwriteScore && condition.Score != 0)
                    ? condition.Score
                    : defect.GetScore(condition.Value_Percent, condition.GetClockSize());

                condition.Grade = score;
                condition.Score = score;
                // The method is chosen per manhole component, and it must be set before the cost
                // line because CalculateConditionCost prices condition.DraftRehabMethod.
                condition.DraftRehabMethod = defect.GetRehabMethod(condition.MH_Component_ID);
                condition.Cost = CalculateConditionCost(inspection, condition, rehabCosts, rehabCostOption);
                totalCost += condition.Cost;
                if (!string.IsNullOrEmpty(condition.DraftRehabMethod))
                {
                    // The method is compared in upper case, so "Lining" and "LINING" both count.
                    // Any other method still adds to totalCost but to neither bucket.
                    if (condition.DraftRehabMethod.ToUpper() == "POINT REPAIR")
                        pointRepairCost += condition.Cost;
                    else if (condition.DraftRehabMethod.ToUpper() == "LINING")
                        liningCost += condition.Cost;
                }
                // Every scored condition feeds the overall figures. A defect type other than the
                // two below adds only to the overall figures.
                AddScore(score, ref totalScore, ref highestScore, ref highestScoreCount, ref secondHighestScore, ref secondHighestScoreCount);

                if (defect.DefectType == DefectCodeType.Structural)
                {
                    structuralScoredCount++;
                    AddScore(score, ref structuralTotalScore, ref structuralHighestScore, ref structuralHighestScoreCount, ref structuralSecondHighestScore, ref structuralSecondHighestScoreCount);
                }
                else if (defect.DefectType == DefectCodeType.Opeational)
                {
                    omScoredCount++;
                    AddScore(score, ref omTotalScore, ref omHighestScore, ref omHighestScoreCount, ref omSecondHighestScore, ref omSecondHighestScoreCount);
                }
            }

            inspection.TotalScore = totalScore;
            // The mean is rounded to one decimal: a total of 7 over 3 conditions gives 2.3. With
            // nothing scored it is 0 rather than a division by zero.
            inspection.MeanScore = scoredCount > 0 ? Math.Round(totalScore / scoredCount, 1) : 0;
            inspection.QuickScore = GetQuickScore(highestScore, highestScoreCount, secondHighestScore, secondHighestScoreCount);
            inspection.PeakScore = highestScore;

            inspection.StructuralTotalScore = structuralTotalScore;
            inspection.StructuralMeanScore = structuralScoredCount > 0 ? Math.Round(structuralTotalScore / structuralScoredCount, 1) : 0;
            inspection.StructuralQuickScore = GetQuickScore(structuralHighestScore, structuralHighestScoreCount, structuralSecondHighestScore, structuralSecondHighestScoreCount);
            inspection.StructuralPeakScore = structuralHighestScore;

            inspection.OMTotalScore = omTotalScore;
            inspection.OMMeanScore = omScoredCount > 0 ? Math.Round(omTotalScore / omScoredCount, 1) : 0;
            inspection.OMQuickScore = GetQuickScore(omHighestScore, omHighestScoreCount, omSecondHighestScore, omSecondHighestScoreCount);
            inspection.OMPeakScore = omHighestScore;

            // The sums accumulate unrounded and are rounded to cents only here.
            inspection.TotalCost = Math.Round(totalCost, 2);
            inspection.PointRepairCost = Math.Round(pointRepairCost, 2);
            inspection.LiningCost = Math.Round(liningCost, 2);
        }

        /// <summary>
        /// Prices one condition using the inspection's wall material and a diameter from
        /// GetManholeDraftRehabDiameter. Only a finish end of a continuous pair gets a length-based
        /// cost. A start end, or a finish end with no matching start, costs 0.
        /// </summary>
        public static double CalculateConditionCost(
            ManholeInspection inspection,
            ManholeCondition condition,
            List<RehabCost> rehabCosts,
            RehabCostOption rehabCostOption)
        {
            if (inspection == null || condition == null)
                return 0;

            var diameter = GetManholeDraftRehabDiameter(inspection);
            var mainLength = 0D;

            // Continuous markers are read from their first character. Any value not starting with
            // F (case-insensitive) is treated as a start end.
            if (!string.IsNullOrWhiteSpace(condition.Continuous))
            {
                if (condition.Continuous.Substring(0, 1).ToUpper() != "F")
                    return 0;

                var startCondition = GetStartContinuos(condition, inspection.Conditions);
                if (startCondition == null)
                    return 0;

                // The length runs from the start end to the finish end: a start at 3.0 and a
                // finish at 5.5 give 2.5. A finish recorded before its start is floored to 0.
                var draftLength = condition.Distance - startCondition.Distance;
                if (draftLength < 0)
                    draftLength = 0;

                return AssetModule.GetRehabCost(condition.DraftRehabMethod, inspection.Wall_Material, diameter, mainLength, draftLength, rehabCostOption, rehabCosts);
            }

            // A point condition passes 0 in both length positions and substitutes an empty string
            // for a null wall material, which the continuous branch above does not do.
            return AssetModule.GetRehabCost(condition.DraftRehabMethod, inspection.Wall_Material ?? string.Empty, diameter, 0, mainLength, rehabCostOption, rehabCosts);
        }

        /// <summary>
        /// Builds at most one result per condition. Conditions whose method stays blank, or that
        /// have no matching cost record, produce nothing and keep their previous Cost.
        /// </summary>
        private static List<DraftRehabResult> BuildInspectionDraftRehabResults(
            string inspectionName,
            ManholeInspection inspection,
            List<DefectCode> defectCodes,
            List<RehabCost> rehabCosts,
            RehabCostOption rehabCostOption)
        {
            var results = new List<DraftRehabResult>();
            if (inspection?.Conditions == null || inspection.Conditions.Count < 1)
                return results;

            foreach (var condition in inspection.Conditions)
            {
                // A blank method is filled from the defect's general RehabMethod, not the
                // component-specific one Score uses, and the change stays on the condition.
                if (string.IsNullOrWhiteSpace(condition.DraftRehabMethod))
                {
                    var defect = defectCodes != null ? defectCodes.FirstOrDefault(p => p != null && string.Equals(p.Code, condition.MACP_Code, StringComparison.OrdinalIgnoreCase)) : null;
                    if (defect != null)
                        condition.DraftRehabMethod = defect.RehabMethod;
                }

                if (string.IsNullOrWhiteSpace(condition.DraftRehabMethod))
                    continue;

                var costRec = AssetModule.GetRehabCostRec(condition.DraftRehabMethod, inspection.Wall_Material, GetManholeDraftRehabDiameter(inspection), 0, rehabCosts);
                if (costRec == null)
                    continue;

                double distance;
                double length;
                // The range is computed before the continuity check, so start ends get zeros here,
                // and their cost is still refreshed below even though they add no record.
                GetDraftConditionRehabManholeRange(inspection, condition, costRec, out distance, out length);
                condition.Cost = CalculateConditionCost(inspection, condition, rehabCosts, rehabCostOption);
                // The start end of a continuous pair is covered by the finish end's record.
                if (!string.IsNullOrWhiteSpace(condition.Continuous) && condition.Continuous.Substring(0, 1).ToUpper() != "F")
                    continue;

                // Continuous finish ends carry both ends' condition IDs, component IDs and codes.
                // isConnection is stored as 1 or 0.
                results.Add(new DraftRehabResult
                {
                    AssetID = inspection.AssetId,
                    InspectionName = inspectionName,
                    InspectionID = inspection.InspectionID,
                    InspectionIDs = inspection.InspectionID > 0 ? inspection.InspectionID.ToString() : string.Empty,
                    ConditionIDs = GetIndividualDraftRehabConditionIds(inspection, condition),
                    ComponentIDs = GetIndividualDraftRehabComponentIds(inspection, condition),
                    Distance = distance,
                    Length = length,
                    Code = GetIndividualDraftRehabCode(inspection, condition),
                    DraftRehabMethod = condition.DraftRehabMethod,
                    Cost = condition.Cost,
                    isConnection = ManholeCondition.IsConnection(condition.MACP_Code) ? 1 : 0
                });
            }

            return results;
        }

        /// <summary>
        /// Sorting by asset, method and distance lets each result merge into an earlier,
        /// lower-starting range of the same group. Results lacking an asset ID or a method are
        /// dropped.
        /// </summary>
        private static List<DraftRehabResult> MergeDraftRehabResults(
            List<DraftRehabResult> results,
            List<ManholeInspection> inspections,
            List<RehabCost> rehabCosts,
            RehabCostOption rehabCostOption)
        {
            var merged = new List<DraftRehabResult>();
            if (results == null || results.Count < 1)
                return merged;

            foreach (var result in results.Where(p => p != null && !string.IsNullOrWhiteSpace(p.AssetID) && !string.IsNullOrWhiteSpace(p.DraftRehabMethod)).OrderBy(p => p.AssetID).ThenBy(p => p.DraftRehabMethod).ThenBy(p => p.Distance))
            {
                var costRec = GetDraftRehabResultCostRec(result, inspections, rehabCosts);
                // With no cost record the combine distance is 0, so only ranges that overlap or
                // touch are merged.
                var rehabCombineDistance = costRec?.CombineDistance ?? 0;

                // The first merged range that qualifies absorbs the candidate. Merged ranges grow
                // as they absorb, so later candidates are tested against the widened span.
                var route = merged.FirstOrDefault(p => CanMergeDraftRehabResults(p, result, rehabCombineDistance));
                if (route == null)
                {
                    // A copy is stored so the per-condition results are never mutated, and its CSV
                    // fields are normalized to sorted, de-duplicated lists.
                    merged.Add(CopyDraftRehabResult(result));
                    continue;
                }

                MergeDraftRehabResult(route, result, costRec, inspections, rehabCostOption);
            }

            // Every final range, merged or single, is clamped to its resolved inspection's manhole
            // length and repriced from the cost record by length. This replaces a single result's
            // per-condition cost whenever a cost record is found.
            foreach (var result in merged)
            {
                var inspection = ResolveDraftRehabInspection(result, inspections);
                ClampDraftRehabResultToManholeLength(result, GetManholeDraftRehabLength(inspection));
                var costRec = GetDraftRehabResultCostRec(result, inspections, rehabCosts);
                UpdateMergedDraftRehabCost(result, costRec, inspections, rehabCostOption);
            }

            return merged;
        }

        /// <summary>
        /// Pads the condition's distance by the cost record's RehabBuffer on each side and clamps
        /// both ends into the manhole. For example, distance 2.0, buffer 0.5 and length 10 give
        /// distance 1.5 and length 1.0. Distance 0.2 gives distance 0 and length 0.7.
        /// </summary>
        private static void GetDraftConditionRehabManholeRange(
            ManholeInspection inspection,
            ManholeCondition condition,
            RehabCost costRec,
            out double distance,
            out double length)
        {
            distance = 0;
            length = 0;

            if (inspection == null || condition == null || costRec == null)
                return;

            var maxLength = GetManholeDraftRehabLength(inspection);

            if (!string.IsNullOrWhiteSpace(condition.Continuous))
            {
                // Start ends and unmatched finish ends return a zero range. The finish end covers
                // the span from the lower of the two distances to the higher, plus the buffer.
                if (condition.Continuous.Substring(0, 1).ToUpper() != "F")
                    return;

                var startCondition = GetStartContinuos(condition, inspection.Conditions);
                if (startCondition == null)
                    return;

                var rawStart = Math.Min(startCondition.Distance, condition.Distance) - costRec.RehabBuffer;
                var rawEnd = Math.Max(startCondition.Distance, condition.Distance) + costRec.RehabBuffer;
                var start = ClampDraftRehabDistance(rawStart, maxLength);
                var end = ClampDraftRehabDistance(rawEnd, maxLength);
                distance = Math.Min(start, end);
                length = Math.Abs(end - start);
                return;
            }

            var rawRangeStart = condition.Distance - costRec.RehabBuffer;
            var rawRangeEnd = condition.Distance + costRec.RehabBuffer;
            var rangeStart = ClampDraftRehabDistance(rawRangeStart, maxLength);
            var rangeEnd = ClampDraftRehabDistance(rawRangeEnd, maxLength);
            distance = Math.Min(rangeStart, rangeEnd);
            length = Math.Abs(rangeEnd - rangeStart);
        }

        /// <summary>
        /// Finds the start end of a continuous pair by upper-casing the finish label and turning
        /// every F into S, so "f12" looks for "S12". The first condition whose upper-cased label
        /// equals that wins, and labels are not trimmed.
        /// </summary>
        private static ManholeCondition GetStartContinuos(ManholeCondition finishCondition, List<ManholeCondition> conditions)
        {
            if (finishCondition == null || conditions == null)
                return null;

            var continuous = finishCondition.Continuous;
            if (string.IsNullOrEmpty(continuous))
                return null;

            var startLabel = continuous.ToUpper().Replace("F", "S");
            return conditions.FirstOrDefault(p => !string.IsNullOrEmpty(p.Continuous) && p.Continuous.ToUpper() == startLabel);
        }

        /// <summary>
        /// IDs go into a sorted set, so the output is ascending and de-duplicated regardless of
        /// which end came first. A start ID of 42 and a finish ID of 17 give "17,42". Non-positive
        /// IDs are left out.
        /// </summary>
        private static string GetIndividualDraftRehabConditionIds(ManholeInspection inspection, ManholeCondition condition)
        {
            if (condition == null)
                return string.Empty;

            var values = new SortedSet<long>();
            if (!string.IsNullOrWhiteSpace(condition.Continuous) && condition.Continuous.Trim().StartsWith("F", StringComparison.OrdinalIgnoreCase))
            {
                var startCondition = GetStartContinuos(condition, inspection != null ? inspection.Conditions : null);
                if (startCondition?.ConditionID > 0)
                    values.Add(startCondition.ConditionID);
            }

            if (condition.ConditionID > 0)
                values.Add(condition.ConditionID);

            return string.Join(",", values);
        }

        /// <summary>
        /// Keeps the start code before the finish code and drops case-insensitive duplicates, so
        /// "ABC" and "abc" yield just "ABC".
        /// </summary>
        private static string GetIndividualDraftRehabCode(ManholeInspection inspection, ManholeCondition condition)
        {
            if (condition == null)
                return string.Empty;

            var codes = new List<string>();
            if (!string.IsNullOrWhiteSpace(condition.Continuous) && condition.Continuous.Trim().StartsWith("F", StringComparison.OrdinalIgnoreCase))
            {
                var startCondition = GetStartContinuos(condition, inspection != null ? inspection.Conditions : null);
                if (!string.IsNullOrWhiteSpace(startCondition?.MACP_Code))
                    codes.Add(startCondition.MACP_Code);
            }

            if (!string.IsNullOrWhiteSpace(condition.MACP_Code))
                codes.Add(condition.MACP_Code);

            return string.Join(",", codes.Where(item => !string.IsNullOrWhiteSpace(item)).Distinct(StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Follows the same start-then-finish, case-insensitive de-duplicated order as the codes.
        /// </summary>
        private static string GetIndividualDraftRehabComponentIds(ManholeInspection inspection, ManholeCondition condition)
        {
            if (condition == null)
                return string.Empty;

            var values = new List<string>();
            if (!string.IsNullOrWhiteSpace(condition.Continuous) && condition.Continuous.Trim().StartsWith("F", StringComparison.OrdinalIgnoreCase))
            {
                var startCondition = GetStartContinuos(condition, inspection != null ? inspection.Conditions : null);
                if (!string.IsNullOrWhiteSpace(startCondition?.MH_Component_ID))
                    values.Add(startCondition.MH_Component_ID);
            }

            if (!string.IsNullOrWhiteSpace(condition.MH_Component_ID))
                values.Add(condition.MH_Component_ID);

            return string.Join(",", values.Where(item => !string.IsNullOrWhiteSpace(item)).Distinct(StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Falls back through cover size, wall diameter and frame opening, taking the first
        /// positive value, and uses 8 when none is positive or there is no inspection.
        /// </summary>
        private static double GetManholeDraftRehabDiameter(ManholeInspection inspection)
        {
            if (inspection == null)
                return 8;

            var diameter = inspection.Cover_Size;
            if (diameter <= 0)
                diameter = inspection.Wall_Diam;
            if (diameter <= 0)
                diameter = inspection.Frame_Clear_Open_Diam;
            if (diameter <= 0)
                diameter = 8;

            return diameter;
        }

        /// <summary>
        /// Takes the first positive depth among grade-to-invert, rim-to-invert and wall depth, then
        /// falls back to the farthest condition distance. A result of 0 disables upper clamping in
        /// both clamp helpers.
        /// </summary>
        private static double GetManholeDraftRehabLength(ManholeInspection inspection)
        {
            if (inspection == null)
                return 0;

            if (inspection.Grade_to_Invert > 0)
                return inspection.Grade_to_Invert;

            if (inspection.Rim_to_Invert > 0)
                return inspection.Rim_to_Invert;

            if (inspection.Wall_Depth > 0)
                return inspection.Wall_Depth;

            return inspection.Conditions != null && inspection.Conditions.Count > 0
                ? inspection.Conditions.Max(p => p?.Distance ?? 0)
                : 0;
        }

        /// <summary>
        /// Negative distances become 0, and distances are capped at length only when length is
        /// positive. With length 10, -1 gives 0 and 12 gives 10.
        /// </summary>
        private static double ClampDraftRehabDistance(double distance, double length)
        {
            if (distance < 0)
                return 0;

            return length > 0 && distance > length ? length : distance;
        }

        /// <summary>
        /// Negative distance or length is read as 0 and the range is cut at the manhole length. For
        /// example, distance 9 and length 3 with length 10 become distance 9 and length 1, while a
        /// start of 12 becomes distance 10 and length 0.
        /// </summary>
        private static void ClampDraftRehabResultToManholeLength(DraftRehabResult result, double length)
        {
            if (result == null)
                return;

            var start = Math.Max(0, result.Distance);
            var end = start + Math.Max(0, result.Length);

            if (length > 0)
            {
                start = Math.Min(start, length);
                end = Math.Min(Math.Max(start, end), length);
            }

            result.Distance = start;
            result.Length = Math.Max(0, end - start);
        }

        /// <summary>
        /// Two ranges of the same asset and method (case-insensitive) merge when they overlap after
        /// each is widened by combineDistance. An existing range of 1 to 3 and a candidate starting
        /// at 3.8 merge with a combine distance of 1, because 3.8 &lt;= 4.
        /// </summary>
        private static bool CanMergeDraftRehabResults(DraftRehabResult existing, DraftRehabResult candidate, double combineDistance)
        {
            if (existing == null || candidate == null)
                return false;

            if (!string.Equals(existing.AssetID, candidate.AssetID, StringComparison.OrdinalIgnoreCase))
                return false;

            if (!string.Equals(existing.DraftRehabMethod, candidate.DraftRehabMethod, StringComparison.OrdinalIgnoreCase))
                return false;

            var existingStart = existing.Distance;
            var existingEnd = existing.Distance + Math.Max(0, existing.Length);
            var candidateStart = candidate.Distance;
            var candidateEnd = candidate.Distance + Math.Max(0, candidate.Length);

            return candidateStart <= existingEnd + combineDistance && candidateEnd >= existingStart - combineDistance;
        }

        /// <summary>
        /// Besides copying, it adds InspectionID to InspectionIDs when positive and re-sorts Code
        /// and ComponentIDs alphabetically, so the start-then-finish order built per condition is
        /// not kept.
        /// </summary>
        private static DraftRehabResult CopyDraftRehabResult(DraftRehabResult result)
        {
            return new DraftRehabResult
            {
                AssetID = result.AssetID,
                InspectionName = result.InspectionName,
                InspectionID = result.InspectionID,
                InspectionIDs = NormalizeCsvNumbers(result.InspectionIDs, result.InspectionID),
                ConditionIDs = NormalizeCsvNumbers(result.ConditionIDs, 0),
                ComponentIDs = NormalizeCsvText(result.ComponentIDs),
                Distance = result.Distance,
                Length = result.Length,
                Code = NormalizeCsvText(result.Code),
                DraftRehabMethod = result.DraftRehabMethod,
                Cost = result.Cost,
                isConnection = result.isConnection
            };
        }

        /// <summary>
        /// The merged span runs from the lower start to the higher end and includes any gap that
        /// the combine distance bridged. IDs, components and codes are unioned, and the range is
        /// repriced immediately.
        /// </summary>
        private static void MergeDraftRehabResult(
            DraftRehabResult merged,
            DraftRehabResult candidate,
            RehabCost costRec,
            List<ManholeInspection> inspections,
            RehabCostOption rehabCostOption)
        {
            if (merged == null || candidate == null)
                return;

            var start = Math.Min(merged.Distance, candidate.Distance);
            var end = Math.Max(
                merged.Distance + Math.Max(0, merged.Length),
                candidate.Distance + Math.Max(0, candidate.Length));

            merged.Distance = start;
            merged.Length = Math.Max(0, end - start);
            // The sorted set puts the smallest positive inspection ID first, so InspectionID
            // becomes the smallest ID across the merged results.
            merged.InspectionID = GetFirstCsvNumber(MergeCsvNumbers(merged.InspectionIDs, candidate.InspectionIDs, candidate.InspectionID));
            merged.InspectionIDs = MergeCsvNumbers(merged.InspectionIDs, candidate.InspectionIDs, candidate.InspectionID);
            merged.ConditionIDs = MergeCsvNumbers(merged.ConditionIDs, candidate.ConditionIDs, 0);
            merged.ComponentIDs = MergeCsvText(merged.ComponentIDs, candidate.ComponentIDs);
            merged.Code = MergeCsvText(merged.Code, candidate.Code);
            // The merged range is a connection if any absorbed result was one.
            merged.isConnection = merged.isConnection == 1 || candidate.isConnection == 1 ? 1 : 0;
            UpdateMergedDraftRehabCost(merged, costRec, inspections, rehabCostOption);
        }

        /// <summary>
        /// Looks up the cost record with the wall material and diameter of the resolved inspection.
        /// If none resolves, the wall material is null and the diameter is 8.
        /// </summary>
        private static RehabCost GetDraftRehabResultCostRec(DraftRehabResult result, List<ManholeInspection> inspections, List<RehabCost> rehabCosts)
        {
            if (result == null || string.IsNullOrWhiteSpace(result.DraftRehabMethod))
                return null;

            var inspection = ResolveDraftRehabInspection(result, inspections);
            return AssetModule.GetRehabCostRec(result.DraftRehabMethod, inspection?.Wall_Material, GetManholeDraftRehabDiameter(inspection), 0, rehabCosts);
        }

        /// <summary>
        /// Resolves the result's inspection first by matching ID; an ID of 0 or less must also
        /// match the asset. It then falls back to any inspection of the same asset, then to the
        /// first non-null inspection, so it can return an inspection of another asset.
        /// </summary>
        private static ManholeInspection ResolveDraftRehabInspection(DraftRehabResult result, List<ManholeInspection> inspections)
        {
            if (result == null)
                return inspections != null ? inspections.FirstOrDefault(p => p != null) : null;

            return (inspections != null ? inspections.FirstOrDefault(p => p != null && p.InspectionID == result.InspectionID && (result.InspectionID > 0 || string.Equals(p.AssetId, result.AssetID, StringComparison.OrdinalIgnoreCase))) : null)
                ?? (inspections != null ? inspections.FirstOrDefault(p => p != null && string.Equals(p.AssetId, result.AssetID, StringComparison.OrdinalIgnoreCase)) : null)
                ?? (inspections != null ? inspections.FirstOrDefault(p => p != null) : null);
        }

        /// <summary>
        /// A null cost record leaves Cost unchanged. When the record has a positive
        /// CombineDistance, pricing uses an empty wall type and diameter 0; otherwise it uses the
        /// resolved inspection's wall material and diameter.
        /// </summary>
        private static void UpdateMergedDraftRehabCost(DraftRehabResult result, RehabCost costRec, List<ManholeInspection> inspections, RehabCostOption rehabCostOption)
        {
            if (result == null || costRec == null)
                return;

            var inspection = ResolveDraftRehabInspection(result, inspections);
            var wallType = costRec.CombineDistance > 0 ? string.Empty : inspection?.Wall_Material;
            var diameter = costRec.CombineDistance > 0 ? 0 : GetManholeDraftRehabDiameter(inspection);
            result.Cost = AssetModule.GetRehabCost(costRec, wallType, diameter, result.Length, 0, rehabCostOption);
        }

        private static string NormalizeCsvNumbers(string values, long fallbackValue)
        {
            return MergeCsvNumbers(string.Empty, values, fallbackValue);
        }

        /// <summary>
        /// Unions two comma lists of numbers into an ascending, de-duplicated list of positive
        /// values, adding fallbackValue when positive. "5, 3,x,-1" and "3" with fallback 7 give
        /// "3,5,7".
        /// </summary>
        private static string MergeCsvNumbers(string values1, string values2, long fallbackValue)
        {
            var list = new SortedSet<long>();
            AddCsvNumbers(list, values1);
            AddCsvNumbers(list, values2);
            if (fallbackValue > 0)
                list.Add(fallbackValue);
            return string.Join(",", list);
        }

        private static void AddCsvNumbers(SortedSet<long> values, string rawValues)
        {
            if (values == null || string.IsNullOrWhiteSpace(rawValues))
                return;

            foreach (var rawValue in rawValues.Split(','))
            {
                long value;
                // Entries that are blank, non-numeric or not positive are ignored without error.
                if (long.TryParse(rawValue.Trim(), out value) && value > 0)
                    values.Add(value);
            }
        }

        /// <summary>
        /// Returns the first positive number in list order, or 0 if there is none. On output from
        /// MergeCsvNumbers this is the smallest value.
        /// </summary>
        private static long GetFirstCsvNumber(string values)
        {
            if (string.IsNullOrWhiteSpace(values))
                return 0;

            foreach (var rawValue in values.Split(','))
            {
                long value;
                if (long.TryParse(rawValue.Trim(), out value) && value > 0)
                    return value;
            }

            return 0;
        }

        private static string NormalizeCsvText(string values)
        {
            return MergeCsvText(string.Empty, values);
        }

        /// <summary>
        /// Unions two comma lists of text, trimmed and sorted case-insensitively. The first
        /// spelling seen is kept, so "b,A" and "a" give "A,b".
        /// </summary>
        private static string MergeCsvText(string values1, string values2)
        {
            var list = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            AddCsvText(list, values1);
            AddCsvText(list, values2);
            return string.Join(",", list);
        }

        private static void AddCsvText(SortedSet<string> values, string rawValues)
        {
            if (values == null || string.IsNullOrWhiteSpace(rawValues))
                return;

            foreach (var rawValue in rawValues.Split(','))
            {
                var value = rawValue.Trim();
                if (!string.IsNullOrWhiteSpace(value))
                    values.Add(value);
            }
        }

        /// <summary>
        /// Adds the score to the total and updates the two highest distinct scores with their
        /// occurrence counts. Both highs start at 0, so a score of 0 raises the top count while
        /// that top is still 0. For example, scores 3, 5, 3, 2 end as highest 5 (count 1) and
        /// second 3 (count 2), and the 2 is not tracked.
        /// </summary>
        private static void AddScore(double score, ref double totalScore, ref double highestScore, ref int highestScoreCount, ref double secondHighestScore, ref int secondHighestScoreCount)
        {
            totalScore += score;
            if (score > highestScore)
            {
                secondHighestScore = highestScore;
                secondHighestScoreCount = highestScoreCount;
                highestScore = score;
                highestScoreCount = 1;
            }
            else if (score == highestScore)
            {
                highestScoreCount++;
            }
            else if (score > secondHighestScore)
            {
                secondHighestScore = score;
                secondHighestScoreCount = 1;
            }
            else if (score == secondHighestScore)
            {
                secondHighestScoreCount++;
            }
        }

        /// <summary>
        /// Concatenates the highest score, its count, the second score and its count, with counts
        /// above 9 written as letters (10 is A, 11 is B). Highest 5 seen once and second 3 seen
        /// twice give "5132". The scores use default number formatting, so 4.5 prints as "4.5".
        /// </summary>
        private static string GetQuickScore(double highestScore, int highestCount, double secondScore, int secondCount)
        {
            string returnValue = highestScore.ToString();
            returnValue += highestCount > 9 ? Convert.ToChar(65 + highestCount - 10).ToString() : highestCount.ToString();
            returnValue += secondScore.ToString();
            returnValue += secondCount > 9 ? Convert.ToChar(65 + secondCount - 10).ToString() : secondCount.ToString();
            return returnValue;
        }
    }
}
