/*
 * Scores pipe inspections from their condition records and drafts rehabilitation ranges and costs
 * from the defect codes those conditions carry. Score runs ScoreOne on each inspection. ScoreOne
 * first calls CalculateDraftRehabCost to refresh the cost totals, then folds each condition's
 * defect score into overall, structural and O&M tallies. Build groups active inspections by pipe,
 * turns each inspection's costed conditions and combined pieces into draft results, then merges
 * overlapping or nearby results of the same method across the pipe's inspections. Inspection and
 * Condition objects are changed in place (scores, costs, draft methods, totals), and survey
 * distances are turned into pipe distances before results are merged.
 */
using CyneTra.Core.Rehab;
using CyneTra.Core.Survey;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CyneTra.AssetModule.ServiceInspection
{
    /// <summary>
    /// Has no fields, so each call works only on the lists passed in and on the Inspection and
    /// Condition objects it changes.
    /// </summary>
    public sealed class PipeInspectionProcessor
    {
        /// <summary>
        /// Scores every non-null inspection that has a condition list, writing the scores into the
        /// inspections themselves; the summary collects counts and warnings about unknown codes.
        /// The pipe length is found by the inspection's PipeID in pipeLengthById and is 0 when
        /// missing, which turns off upper clamping of rehab ranges.
        /// </summary>
        public InspectionScoreSummary Score(List<Inspection> inspections, List<DefectCode> defectCodes, List<RehabCost> rehabCosts, RehabCostOption rehabCostOption, bool overwriteScore, Dictionary<string, double> pipeLengthById = null)
        {
            // InspectionCount counts every list entry, nulls included, so it can differ from
            // ScoredInspectionCount.
            InspectionScoreSummary summary = new InspectionScoreSummary
            {
                InspectionCount = inspections?.Count ?? 0
            };

            // An empty or null list returns a summary with zero counts and no warnings.
            if (inspections == null || inspections.Count < 1) return summary;

            foreach (var inspection in inspections)
            {
                // Inspections skipped here are counted in InspectionCount but not in
                // ScoredInspectionCount.
                if (inspection == null || inspection.Conditions == null) continue;

                double pipeLength = 0;
                // A blank PipeID skips the lookup, since a dictionary cannot take a null key.
                if (!string.IsNullOrWhiteSpace(inspection.PipeID) && pipeLengthById != null &&
                    pipeLengthById.TryGetValue(inspection.PipeID, out double foundLength))
                {
                    pipeLength = foundLength;
                }

                ScoreOne(inspection, defectCodes, rehabCosts, rehabCostOption, overwriteScore, pipeLength, summary);
                // Counts an inspection even when none of its conditions matched a defect code.
                summary.ScoredInspectionCount++;
            }

            return summary;
        }

        /// <summary>
        /// Produces draft rehab rows for each pipe; rows of the same method that overlap or lie
        /// within the cost record's combine distance are merged into one row, even when they come
        /// from different inspections of that pipe.
        /// </summary>
        public List<DraftRehabResult> Build(string inspectionName, List<Inspection> inspections, List<DefectCode> defectCodes, List<RehabCost> rehabCosts, RehabCostOption rehabCostOption, Dictionary<string, double> pipeLengthById = null)
        {
            List<DraftRehabResult> results = new List<DraftRehabResult>();

            // No inspections means an empty result, not null.
            if (inspections == null || inspections.Count < 1) return results;

            // Inactive inspections and inspections without a PipeID drop out here; pipe IDs that
            // differ only by case fall into the same group.
            var inspectionsByPipe = inspections.Where(p => p != null && p.Active && !string.IsNullOrWhiteSpace(p.PipeID))
                .GroupBy(p => p.PipeID, StringComparer.OrdinalIgnoreCase);

            foreach (var pipeGroup in inspectionsByPipe)
            {
                List<Inspection> pipeInspections = pipeGroup.ToList();
                List<DraftRehabResult> pipeResults = new List<DraftRehabResult>();

                double pipeLength = 0;
                // The group key is the PipeID as spelled by the first inspection of the group, so
                // whether other spellings find a length depends on the dictionary's own comparer.
                if (pipeLengthById != null && pipeLengthById.TryGetValue(pipeGroup.Key, out double foundLength))
                {
                    pipeLength = foundLength;
                }

                // Rows from every inspection of the pipe are gathered first, so the merge step can
                // join ranges found by different surveys.
                foreach(Inspection pipeInspection in pipeInspections)
                {
                    pipeResults.AddRange(BuildInspectionDraftRehabResults(inspectionName, pipeInspection, defectCodes, rehabCosts, rehabCostOption, pipeLength));
                }

                // Merging also clamps each row to the pipe length and prices it again from its
                // merged length.
                results.AddRange(MergeDraftRehabResultsForPipe(pipeResults, pipeInspections, rehabCosts, rehabCostOption, pipeLength));
            }

            return results;
        }

        /// <summary>
        /// Writes total, mean, quick and peak scores for all conditions and for the structural and
        /// O&amp;M subsets onto the inspection. Each group keeps a running total, a highest score
        /// with its count and a second-highest score with its count, fed by AddScore.
        /// </summary>
        static void ScoreOne(Inspection inspection, List<DefectCode> defectCodes, List<RehabCost> rehabCosts, RehabCostOption rehabCostOption, bool overwriteScore, double pipeLength, InspectionScoreSummary summary)
        {
            int scored = 0;
            double totalScore = 0;
            double highScore = 0;
            int highScoreCount = 0;
            double nextHighScore = 0;
            int nextHighScoreCount = 0;
            int structuralScored = 0;
            double structuralTotalScore = 0;
            double structuralHighScore = 0;
            int structuralHighScoreCount = 0;
            double structuralNextHighScore = 0;
            int structuralNextHighScoreCount = 0;
            int omScored = 0;
            double omTotalScore = 0;
            double omHighScore = 0;
            int omHighScoreCount = 0;
            double omNextHighScore = 0;
            int omNextHighScoreCount = 0;
            List<Condition> calculatedConditions = new List<Condition>();
            List<CombinedRehab> combinedRehabs = new List<CombinedRehab>();

            // Run first for its side effects: it refreshes condition costs and the inspection's
            // rehab count, length and cost totals; the lists it fills are not used here.
            CalculateDraftRehabCost(true, inspection, defectCodes, rehabCosts, rehabCostOption, calculatedConditions, combinedRehabs, pipeLength);

            foreach (Condition condition in inspection.Conditions)
            {
                string code = condition.PACP_Code;

                if (string.IsNullOrEmpty(code)) continue;

                // Unlike CalculateDraftRehabCost, this lookup ignores case, so a code can be
                // scored here yet get no cost there.
                DefectCode defectCode = defectCodes.FirstOrDefault(x => string.Equals(x.Code, code, StringComparison.OrdinalIgnoreCase));

                // An unknown code adds a warning keyed by the inspection ID and adds nothing to
                // any tally or count.
                if (defectCode == null)
                {
                    summary.Warnings.Add(new InspectionScoreWarning
                    {
                        Table = "Condition",
                        AssetId = inspection.InspectionID.ToString(),
                        Field = "Code",
                        Message = "Could not find '" + code + "' in Defect Code table."
                    });
                    continue;
                }

                // Only conditions with a matched code count toward the mean's divisor.
                scored++;

                // A stored non-zero score is kept unless overwriteScore is set; a score of 0 is
                // read as not yet scored and is worked out from the defect code using the percent
                // value and clock size.
                double calculatedScore = (overwriteScore || condition.Score == 0) ? defectCode.GetScore(condition.Value_Percent, condition.GetClockSize()) : condition.Score;
                condition.Score = calculatedScore;
                // Sets the method again straight from the defect code, whatever
                // CalculateDraftRehabCost left on the condition.
                condition.DraftRehabMethod = defectCode.RehabMethod;
                AddScore(calculatedScore, ref totalScore, ref highScore, ref highScoreCount, ref nextHighScore, ref nextHighScoreCount);

                // Codes of any other type count only in the overall tallies.
                if (defectCode.DefectType == DefectCodeType.STRUCTURAL)
                {
                    structuralScored++;
                    AddScore(calculatedScore, ref structuralTotalScore, ref structuralHighScore, ref structuralHighScoreCount, ref structuralNextHighScore, ref structuralNextHighScoreCount);
                }
                else if (defectCode.DefectType == DefectCodeType.OM)
                {
                    omScored++;
                    AddScore(calculatedScore, ref omTotalScore, ref omHighScore, ref omHighScoreCount, ref omNextHighScore, ref omNextHighScoreCount);
                }
            }

            inspection.TotalScore = totalScore;
            // Rounded to one decimal, for example a total of 10 over 3 scored conditions gives
            // 3.3; 0 when nothing scored.
            inspection.MeanScore = scored > 0 ? Math.Round(totalScore / scored, 1) : 0;
            // Peak score is the highest single score; the quick score also holds the
            // second-highest and the counts of both.
            inspection.QuickScore = GetQuickScore(highScore, highScoreCount, nextHighScore, nextHighScoreCount);
            inspection.PeakScore = highScore;
            inspection.StructuralTotalScore = structuralTotalScore;
            inspection.StructuralMeanScore = structuralScored > 0 ? Math.Round(structuralTotalScore / structuralScored, 1) : 0;
            inspection.StructuralQuickScore = GetQuickScore(structuralHighScore, structuralHighScoreCount, structuralNextHighScore, structuralNextHighScoreCount);
            inspection.StructuralPeakScore = structuralHighScore;
            inspection.OMTotalScore = omTotalScore;
            inspection.OMMeanScore = omScored > 0 ? Math.Round(omTotalScore / omScored, 1) : 0;
            inspection.OMQuickScore = GetQuickScore(omHighScore, omHighScoreCount, omNextHighScore, omNextHighScoreCount);
            inspection.OMPeakScore = omHighScore;
        }

        /// <summary>
        /// Turns one inspection's draft rehab into rows: one per condition costed on its own, then
        /// one per combined piece. Distances are converted to pipe coordinates through the given
        /// pipe length.
        /// </summary>
        static List<DraftRehabResult> BuildInspectionDraftRehabResults(string inspectionName, Inspection inspection, List<DefectCode> defectCodes, List<RehabCost> rehabCosts, RehabCostOption rehabCostOption, double pipeLength)
        {
            List<DraftRehabResult> results = new List<DraftRehabResult>();
            // Inactive inspections and inspections with no conditions give an empty list.
            if (inspection == null || !inspection.Active || inspection.Conditions == null || inspection.Conditions.Count < 1) return results;

            List<Condition> rehabConditions = new List<Condition>();
            List<CombinedRehab> combinedRehabs = new List<CombinedRehab>();

            // CalculateDraftRehabCost fills rehabConditions only with conditions costed on their
            // own; conditions that joined a combined piece reach the output only through
            // combinedRehabs.
            if (!CalculateDraftRehabCost(true, inspection, defectCodes, rehabCosts, rehabCostOption, rehabConditions, combinedRehabs, pipeLength)) return results;

            foreach (Condition condition in rehabConditions)
            {
                // A condition whose defect code has no rehab method gives no row.
                if (condition == null || string.IsNullOrEmpty(condition.DraftRehabMethod)) continue;

                bool isConnection = Condition.IsConnection(condition.PACP_Code);
                // Width is used for size, then Height, then a fixed 8, the same rule as in
                // CalculateDraftRehabCost, so the same cost record is found again.
                double height = inspection.Width;
                if (height <= 0) height = inspection.Height;
                if (height <= 0) height = 8;

                RehabCost costRec = AssetModule.GetRehabCostRec(condition.DraftRehabMethod, inspection.Material, height, 0, rehabCosts);
                // A null cost record leaves distance and length at 0, so conditions with no
                // matching cost record still give a row, with a zero range.
                GetDraftConditionRehabPipeRange(inspection, condition, costRec, pipeLength, out double distance, out double length);

                results.Add(new DraftRehabResult
                {
                    AssetID = inspection.PipeID,
                    InspectionName = inspectionName,
                    InspectionID = inspection.InspectionID,
                    InspectionIDs = inspection.InspectionID > 0 ? inspection.InspectionID.ToString() : string.Empty,
                    ConditionIDs = condition.ConditionID > 0 ? condition.ConditionID.ToString() : string.Empty,
                    Distance = distance,
                    Length = length,
                    Code = condition.PACP_Code,
                    DraftRehabMethod = condition.DraftRehabMethod,
                    Cost = condition.Cost,
                    isConnection = isConnection ? 1 : 0
                });
            }

            // Combined pieces have already been priced by GetCombinedRehabCost inside
            // CalculateDraftRehabCost.
            foreach (CombinedRehab combinedRehab in combinedRehabs)
            {
                if (combinedRehab == null || combinedRehab.CostRec == null || String.IsNullOrEmpty(combinedRehab.CostRec.Name)) continue;

                // X1 and X2 are survey distances, already buffered and clamped; here they become
                // pipe distances.
                GetDraftRehabPipeRange(inspection, combinedRehab.X1, combinedRehab.X2, pipeLength, out double distance, out double length);

                // Connection codes never join a combined piece, so isConnection is 0 for these
                // rows.
                results.Add(new DraftRehabResult
                {
                    AssetID = inspection.PipeID,
                    InspectionName = inspectionName,
                    InspectionID = inspection.InspectionID,
                    InspectionIDs = inspection.InspectionID > 0 ? inspection.InspectionID.ToString() : string.Empty,
                    ConditionIDs = combinedRehab.ConditionIDs,
                    Distance = distance,
                    Length = length,
                    Code = combinedRehab.Codes,
                    DraftRehabMethod = combinedRehab.CostRec.Name,
                    Cost = combinedRehab.Cost,
                    isConnection = 0
                });
            }

            return results;
        }

        /// <summary>
        /// Prices the draft rehab of every condition whose code is in the defect table. A condition
        /// is costed from its own buffered range unless its cost record has a positive combine
        /// distance and it is not a connection; such conditions become CombinedRehab pieces that
        /// are merged with nearby pieces of the same method and priced once per merged piece.
        /// Conditions costed on their own are added to rehabConditions and their cost goes into the
        /// totals. Returns false only when the inspection has no condition list.
        /// </summary>
        public static bool CalculateDraftRehabCost(bool populateCost, Inspection inspection, List<DefectCode> defectCodes, List<RehabCost> rehabCosts, RehabCostOption rehabCostOption, List<Condition> rehabConditions, List<CombinedRehab> combinedRehabs, double pipeLength = 0)
        {
            double totalCost = 0;
            double pointRepairCost = 0;
            double liningCost = 0;
            int rehabCount = 0;
            double rehabLength = 0;

            // Returns before any field is touched, so the inspection's totals keep their old
            // values.
            if (inspection.Conditions == null) return false;

            // Width is used for size, then Height, then a fixed 8 when both are zero or negative.
            double height = inspection.Width;
            if (height <= 0) height = inspection.Height;
            if (height <= 0) height = 8;

            foreach (Condition condition in inspection.Conditions)
            {
                string code = condition.PACP_Code;

                if (string.IsNullOrEmpty(code)) continue;
                // Exact, case-sensitive match; an unmatched code is skipped without a warning.
                DefectCode defectCode = defectCodes.FirstOrDefault(x => x.Code == code);
                if (defectCode == null) continue;

                // With populateCost false the method reads DraftRehabMethod as it already stands
                // and leaves conditions and inspection totals unchanged; only the two lists are
                // filled.
                if (populateCost)
                {
                    condition.DraftRehabMethod = defectCode.RehabMethod;
                    condition.Cost = 0;
                }

                double conditionCost = 0;
                RehabCost costRec = null;
                bool isConnection = Condition.IsConnection(code);

                // Only entries whose Continuous value starts with F (any case) are costed, using
                // the matching start entry for the range; other entries of a continuous run are
                // skipped whole and never reach rehabConditions.
                if (!string.IsNullOrWhiteSpace(condition.Continuous))
                {
                    // Continuous - calculate from start to end.
                    if (condition.Continuous.Substring(0, 1).ToUpper() != "F") continue;
                    // A run with no matching start entry is skipped and does not reach
                    // rehabConditions.
                    Condition startCondition = inspection.GetStartContinuos(condition);
                    if (startCondition == null) continue;

                    costRec = AssetModule.GetRehabCostRec(condition.DraftRehabMethod, inspection.Material, height, 0, rehabCosts);
                    
                    // With no cost record the condition costs 0, but it still reaches
                    // rehabConditions below if it has a method.
                    if  (costRec == null)
                    {
                        conditionCost = 0;
                    } else
                    {
                        // The range runs from the start entry's distance minus the buffer to this
                        // entry's distance plus the buffer, clamped to the pipe.
                        double dist1 = ClampDraftRehabDistance(startCondition.Distance - costRec.RehabBuffer, pipeLength);
                        double dist2 = ClampDraftRehabDistance(condition.Distance + costRec.RehabBuffer, pipeLength);
                        double length = Math.Abs(dist2 - dist1);
                        // A range clamped to nothing, such as one lying wholly past the pipe end,
                        // is dropped and not added to rehabConditions.
                        if (length <= 0)
                        {
                            if (populateCost) condition.Cost = 0;
                            continue;
                        }

                        // Computed even for combinable conditions; it becomes the condition's own
                        // Cost, but only the combined piece adds to the totals.
                        conditionCost = AssetModule.GetRehabCost(costRec, inspection.Material, height, length, 0, rehabCostOption);

                        // Connections are never combined even when their cost record allows it.
                        if (costRec.CombineDistance > 0 && !isConnection)
                        {
                            CombinedRehab newCR = new CombinedRehab
                            {
                                CostRec = costRec,
                                X1 = dist1,
                                X2 = dist2
                            };
                            AddCombinedRehabCondition(newCR, startCondition);
                            AddCombinedRehabCondition(newCR, condition);
                            // IsRehabCombined widens a matching existing piece in place; only a
                            // piece that joins nothing is added as new.
                            if (!IsRehabCombined(newCR, combinedRehabs)) combinedRehabs.Add(newCR);
                        }
                        else
                        {
                            // Counts and lengths of combined pieces are added once, after the
                            // loop, from the merged ranges.
                            rehabCount++;
                            rehabLength += length;
                        }
                    }

                    if (populateCost) condition.Cost = conditionCost;
                }
                else
                {
                    // Point data.
                    costRec = AssetModule.GetRehabCostRec(condition.DraftRehabMethod, inspection.Material, height, 0, rehabCosts);
                    // Point data: with a buffer of 2 at distance 10 on an 11-long pipe, dist1 = 8
                    // and dist2 = 12 clamped to 11, giving length 3.
                    if (costRec != null)
                    {
                        double dist1 = ClampDraftRehabDistance(condition.Distance - costRec.RehabBuffer, pipeLength);
                        double dist2 = ClampDraftRehabDistance(condition.Distance + costRec.RehabBuffer, pipeLength);
                        double length = Math.Abs(dist2 - dist1);
                        if (length <= 0)
                        {
                            if (populateCost) condition.Cost = 0;
                            continue;
                        }

                        conditionCost = AssetModule.GetRehabCost(costRec, inspection.Material, height, length, 0, rehabCostOption);

                        // Same split as for continuous runs: a positive combine distance on a
                        // non-connection makes a piece to merge, anything else is costed here.
                        if (costRec.CombineDistance > 0 && !isConnection)
                        {
                            CombinedRehab newCR = new CombinedRehab
                            {
                                CostRec = costRec,
                                X1 = dist1,
                                X2 = dist2
                            };
                            AddCombinedRehabCondition(newCR, condition);
                            if (!IsRehabCombined(newCR, combinedRehabs)) combinedRehabs.Add(newCR);
                        }
                        else
                        {
                            rehabCount++;
                            rehabLength += length;
                        }
                    }

                    if (populateCost) condition.Cost = conditionCost;
                }

                // Only conditions not sent to a combined piece are added to the totals and to
                // rehabConditions.
                if (costRec == null || costRec.CombineDistance <= 0 || isConnection)
                {
                    totalCost += conditionCost;

                    if (condition != null && !string.IsNullOrEmpty(condition.DraftRehabMethod))
                    {
                        // Method names are compared after upper-casing, so only the exact words
                        // POINT REPAIR and LINING go into the two category totals; other methods
                        // count only in the total cost.
                        if (condition.DraftRehabMethod.ToUpper() == "POINT REPAIR")
                        {
                            pointRepairCost += conditionCost;
                        }
                        else if (condition.DraftRehabMethod.ToUpper() == "LINING")
                        {
                            liningCost += conditionCost;
                        }

                        rehabConditions.Add(condition);
                    }
                }
            }

            // Combined pieces are priced after every condition has been placed, so each piece is
            // charged once for its final merged length.
            totalCost += GetCombinedRehabCost(combinedRehabs, rehabCostOption, ref pointRepairCost, ref liningCost);

            // Only here are the inspection's count, length and cost fields written.
            if (populateCost)
            {
                rehabLength += GetCombinedRehabLength(combinedRehabs);
                // Each merged piece counts as one rehab, however many conditions it covers.
                if (combinedRehabs != null) rehabCount += combinedRehabs.Count;
                inspection.RehabCount = rehabCount;
                // Length is rounded to one decimal and costs to two.
                inspection.RehabLength = Math.Round(rehabLength, 1);
                inspection.TotalCost = Math.Round(totalCost, 2);
                inspection.PointRepairCost = Math.Round(pointRepairCost, 2);
                inspection.LiningCost = Math.Round(liningCost, 2);
            }

            return true;
        }

        /// <summary>
        /// Gives the pipe distance and length of one condition's rehab, buffered by the cost record
        /// and turned into pipe coordinates. It uses the same range rule as
        /// CalculateDraftRehabCost. Every early exit, such as a null input, a continuous entry not
        /// starting with F or a missing start entry, leaves both outputs at 0.
        /// </summary>
        public static void GetDraftConditionRehabPipeRange(Inspection inspection, Condition condition, RehabCost costRec, double pipeLength, out double distance, out double length)
        {
            distance = 0;
            length = 0;

            if (inspection == null || condition == null || costRec == null) return;

            if (!string.IsNullOrWhiteSpace(condition.Continuous))
            {
                if (condition.Continuous.Substring(0, 1).ToUpper() != "F") return;
                Condition startCondition = inspection.GetStartContinuos(condition);
                if (startCondition == null) return;
                double survey1 = ClampDraftRehabDistance(startCondition.Distance - costRec.RehabBuffer, pipeLength);
                double survey2 = ClampDraftRehabDistance(condition.Distance + costRec.RehabBuffer, pipeLength);
                GetDraftRehabPipeRange(inspection, survey1, survey2, pipeLength, out distance, out length);
            }
            else
            {
                // For a point condition the range is centred on its distance, twice the buffer
                // wide before clamping.
                double survey1 = ClampDraftRehabDistance(condition.Distance - costRec.RehabBuffer, pipeLength);
                double survey2 = ClampDraftRehabDistance(condition.Distance + costRec.RehabBuffer, pipeLength);
                GetDraftRehabPipeRange(inspection, survey1, survey2, pipeLength, out distance, out length);
            }
        }

        /// <summary>
        /// Merges one pipe's draft rows into fewer rows. Rows are sorted by asset, method and
        /// distance, then each is merged into the first kept row of the same asset and method whose
        /// range lies within the cost record's combine distance; otherwise it is kept as a new
        /// copy. Kept rows are then clamped to the pipe length and priced again.
        /// </summary>
        static List<DraftRehabResult> MergeDraftRehabResultsForPipe(List<DraftRehabResult> results, List<Inspection> pipeInspections, List<RehabCost> rehabCosts, RehabCostOption rehabCostOption, double pipeLength)
        {
            List<DraftRehabResult> mergedResults = new List<DraftRehabResult>();

            // Returns a new empty list rather than null.
            if (results == null || results.Count < 1) return mergedResults;

            // Rows without an asset ID or method are dropped. Sorting by distance lets ranges grow
            // mostly forward as rows are taken in order.
            foreach (DraftRehabResult result in results
                .Where(p => p != null && !string.IsNullOrWhiteSpace(p.AssetID) && !string.IsNullOrWhiteSpace(p.DraftRehabMethod))
                .OrderBy(p => p.AssetID)
                .ThenBy(p => p.DraftRehabMethod)
                .ThenBy(p => p.Distance))
            {
                RehabCost rehabCostRec = GetDraftRehabResultCostRec(result, pipeInspections, rehabCosts);
                // With no cost record the combine distance is 0, so only rows whose ranges touch
                // or overlap merge.
                double combineDistance = rehabCostRec?.CombineDistance ?? 0;
                // Takes the first kept row that qualifies, even if a later kept row is closer.
                DraftRehabResult mergeTarget = mergedResults.FirstOrDefault(p => CanMergeDraftRehabResults(p, result, combineDistance));

                if (mergeTarget == null)
                {
                    // A copy is kept so merging never changes the rows passed in; the copy also
                    // puts ID and code lists in order and removes duplicates.
                    mergedResults.Add(CopyDraftRehabResult(result));
                    continue;
                }

                MergeDraftRehabResult(mergeTarget, result, rehabCostRec, pipeInspections, rehabCostOption);
            }

            // Clamping comes before the final pricing so the cost matches the length that is
            // reported.
            foreach (DraftRehabResult mergedResult in mergedResults)
            {
                ClampDraftRehabResultToPipeLength(mergedResult, pipeLength);
                RehabCost rehabCostRec = GetDraftRehabResultCostRec(mergedResult, pipeInspections, rehabCosts);
                UpdateMergedDraftRehabCost(mergedResult, rehabCostRec, pipeInspections, rehabCostOption);
            }

            return mergedResults;
        }

        /// <summary>
        /// Keeps a distance within the pipe: negatives become 0, and values past a known pipe
        /// length become that length. A pipe length of 0 or less means unknown and sets no upper
        /// bound, so 120 on a 0-length pipe stays 120.
        /// </summary>
        static double ClampDraftRehabDistance(double distance, double pipeLength)
        {
            if (distance < 0) return 0;
            if (pipeLength > 0 && distance > pipeLength) return pipeLength;
            return distance;
        }

        /// <summary>
        /// For an upstream inspection the survey runs from the far end, so with a 100-long pipe a
        /// survey distance of 30 becomes 70. Without a known pipe length the distance is not
        /// reversed.
        /// </summary>
        static double GetDraftRehabPipeDistance(Inspection inspection, double surveyDistance, double pipeLength)
        {
            double distance = surveyDistance;
            if (inspection != null && inspection.IsUpstream() && pipeLength > 0) distance = pipeLength - distance;
            return ClampDraftRehabDistance(distance, pipeLength);
        }

        /// <summary>
        /// Start is the smaller of the two converted ends and length their gap, so a reversed
        /// upstream range comes out forward: survey 28 to 34 on a 100-long pipe gives 72 and 66, so
        /// distance 66 and length 6.
        /// </summary>
        static void GetDraftRehabPipeRange(Inspection inspection, double surveyDistance1, double surveyDistance2, double pipeLength, out double distance, out double length)
        {
            double distance1 = GetDraftRehabPipeDistance(inspection, surveyDistance1, pipeLength);
            double distance2 = GetDraftRehabPipeDistance(inspection, surveyDistance2, pipeLength);
            distance = Math.Min(distance1, distance2);
            length = Math.Abs(distance2 - distance1);
        }

        /// <summary>
        /// Tries to fold a new piece into an existing piece with the same cost record name
        /// (case-sensitive). Pieces join when their ranges overlap or when any end of one lies
        /// within the new piece's combine distance of any end of the other. The existing piece
        /// grows to cover both and takes in the new piece's condition IDs and codes. Returns true
        /// when the new piece was taken in, so the caller must not add it.
        /// </summary>
        static bool IsRehabCombined(CombinedRehab combinedRehab, List<CombinedRehab> combinedRehabs)
        {
            foreach (CombinedRehab currentRehab in combinedRehabs)
            {
                if (combinedRehab.CostRec.Name != currentRehab.CostRec.Name) continue;

                // The four checks together cover every overlap, including one range fully inside
                // the other.
                bool overlap = combinedRehab.X1 >= currentRehab.X1 && combinedRehab.X1 <= currentRehab.X2;
                if (!overlap) overlap = combinedRehab.X2 >= currentRehab.X1 && combinedRehab.X2 <= currentRehab.X2;
                if (!overlap) overlap = currentRehab.X1 >= combinedRehab.X1 && currentRehab.X1 <= combinedRehab.X2;
                if (!overlap) overlap = currentRehab.X2 >= combinedRehab.X1 && currentRehab.X2 <= combinedRehab.X2;

                // Uses the new piece's combine distance, not the existing one's. With existing 5
                // to 9, new 12 to 14 and a combine distance of 3, the gap from 12 to 9 is 3, so
                // they join as 5 to 14.
                double combineDistance = combinedRehab.CostRec.CombineDistance;
                double dist1 = Math.Abs(combinedRehab.X1 - currentRehab.X1);
                double dist2 = Math.Abs(combinedRehab.X1 - currentRehab.X2);
                double dist3 = Math.Abs(combinedRehab.X2 - currentRehab.X1);
                double dist4 = Math.Abs(combinedRehab.X2 - currentRehab.X2);

                if (overlap || dist1 <= combineDistance || dist2 <= combineDistance || dist3 <= combineDistance || dist4 <= combineDistance)
                {
                    // The existing piece grows in place, so a piece already in the list changes
                    // instead of a new one being added.
                    if (currentRehab.X1 > combinedRehab.X1) currentRehab.X1 = combinedRehab.X1;
                    if (currentRehab.X2 < combinedRehab.X2) currentRehab.X2 = combinedRehab.X2;
                    AddCombinedRehabConditionIDs(currentRehab, combinedRehab.ConditionIDList);
                    AddCombinedRehabCodes(currentRehab, combinedRehab.CodeList);
                    // The grown piece is merged again with any other piece it now reaches.
                    int index = combinedRehabs.IndexOf(currentRehab);
                    // If the grown piece joins yet another piece in the recursive call, it is
                    // dropped and that other piece holds the merged range; otherwise it goes back
                    // to its old position.
                    combinedRehabs.RemoveAt(index);
                    if (!IsRehabCombined(currentRehab, combinedRehabs)) combinedRehabs.Insert(index, currentRehab);
                    // The return covers both outcomes of the recursive call, since the new piece
                    // was taken in either way.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Zero or negative IDs are ignored and duplicates are not added, so the list holds
        /// distinct positive IDs in the order first seen.
        /// </summary>
        static void AddCombinedRehabConditionID(CombinedRehab combinedRehab, long conditionID)
        {
            if (combinedRehab == null || conditionID <= 0) return;
            if (combinedRehab.ConditionIDList == null) combinedRehab.ConditionIDList = new List<long>();
            if (!combinedRehab.ConditionIDList.Contains(conditionID)) combinedRehab.ConditionIDList.Add(conditionID);
        }

        static void AddCombinedRehabConditionIDs(CombinedRehab combinedRehab, IEnumerable<long> conditionIDs)
        {
            if (combinedRehab == null || conditionIDs == null) return;
            foreach (long conditionID in conditionIDs) AddCombinedRehabConditionID(combinedRehab, conditionID);
        }

        /// <summary>
        /// Blank codes are ignored and duplicates are matched with case, so codes differing only by
        /// case are both kept.
        /// </summary>
        static void AddCombinedRehabCode(CombinedRehab combinedRehab, string code)
        {
            if (combinedRehab == null || string.IsNullOrWhiteSpace(code)) return;
            if (combinedRehab.CodeList == null) combinedRehab.CodeList = new List<string>();
            if (!combinedRehab.CodeList.Contains(code)) combinedRehab.CodeList.Add(code);
        }

        static void AddCombinedRehabCodes(CombinedRehab combinedRehab, IEnumerable<string> codes)
        {
            if (combinedRehab == null || codes == null) return;
            foreach (string code in codes) AddCombinedRehabCode(combinedRehab, code);
        }

        /// <summary>
        /// Records one condition's ID and code on a piece; called for both the start and end
        /// entries of a continuous run.
        /// </summary>
        static void AddCombinedRehabCondition(CombinedRehab combinedRehab, Condition condition)
        {
            if (combinedRehab == null || condition == null) return;
            AddCombinedRehabConditionID(combinedRehab, condition.ConditionID);
            AddCombinedRehabCode(combinedRehab, condition.PACP_Code);
        }

        /// <summary>
        /// Prices each combined piece on its merged length, stores the price on the piece and adds
        /// it to the matching category total by name. Material is passed empty and size as 0,
        /// unlike per-condition pricing; UpdateMergedDraftRehabCost does the same for combinable
        /// rows.
        /// </summary>
        static double GetCombinedRehabCost(List<CombinedRehab> combinedRehabs, RehabCostOption option, ref double pointRepairCost, ref double liningCost)
        {
            if (combinedRehabs == null || combinedRehabs.Count < 1) return 0;

            double totalSum = 0;
            foreach (CombinedRehab combinedRehab in combinedRehabs)
            {
                // Pieces with no cost record or with zero length are skipped and keep their
                // earlier Cost.
                if (combinedRehab.CostRec == null || Math.Abs(combinedRehab.X2 - combinedRehab.X1) <= 0) continue;
                double score = AssetModule.GetRehabCost(combinedRehab.CostRec, string.Empty, 0, combinedRehab.X2 - combinedRehab.X1, 0, option);
                totalSum += score;
                if (!string.IsNullOrEmpty(combinedRehab.CostRec.Name))
                {
                    if (combinedRehab.CostRec.Name.ToUpper() == "POINT REPAIR")
                    {
                        pointRepairCost += score;
                    }
                    else if (combinedRehab.CostRec.Name.ToUpper() == "LINING")
                    {
                        liningCost += score;
                    }
                }

                // Stored so BuildInspectionDraftRehabResults can report the piece's cost on its
                // row.
                combinedRehab.Cost = score;
            }
            return totalSum;
        }

        /// <summary>
        /// Adds up the absolute span of each piece; each piece counts once because pieces that came
        /// to overlap were already merged.
        /// </summary>
        static double GetCombinedRehabLength(List<CombinedRehab> combinedRehabs)
        {
            if (combinedRehabs == null || combinedRehabs.Count < 1) return 0;

            double totalLength = 0;
            foreach (CombinedRehab combinedRehab in combinedRehabs)
            {
                double length = Math.Abs(combinedRehab.X2 - combinedRehab.X1);
                if (length > 0) totalLength += length;
            }

            return totalLength;
        }

        /// <summary>
        /// Moves a negative start to 0 while keeping the length, then trims the end to a known pipe
        /// length. A start of 98 with length 5 on a 100-long pipe becomes 98 with length 2;
        /// distance -2 with length 5 becomes 0 to 5.
        /// </summary>
        static void ClampDraftRehabResultToPipeLength(DraftRehabResult result, double pipeLength)
        {
            if (result == null) return;

            double start = Math.Max(0, result.Distance);
            double end = start + Math.Max(0, result.Length);
            if (pipeLength > 0)
            {
                start = Math.Min(start, pipeLength);
                // Max with start keeps the end from falling before the start, so length is never
                // negative.
                end = Math.Min(Math.Max(start, end), pipeLength);
            }

            result.Distance = start;
            result.Length = Math.Max(0, end - start);
        }

        /// <summary>
        /// A new object, so later merges change only the copy. InspectionIDs also gets the row's
        /// own InspectionID when it is positive.
        /// </summary>
        static DraftRehabResult CopyDraftRehabResult(DraftRehabResult result)
        {
            return new DraftRehabResult
            {
                AssetID = result.AssetID,
                InspectionName = result.InspectionName,
                InspectionID = result.InspectionID,
                InspectionIDs = NormalizeCsvNumbers(result.InspectionIDs, result.InspectionID),
                ConditionIDs = NormalizeCsvNumbers(result.ConditionIDs, 0),
                Distance = result.Distance,
                Length = result.Length,
                Code = NormalizeCsvText(result.Code),
                DraftRehabMethod = result.DraftRehabMethod,
                Cost = result.Cost,
                isConnection = result.isConnection
            };
        }

        /// <summary>
        /// Two rows merge when asset and method match (ignoring case) and the gap between their
        /// ranges is at most combineDistance. With an existing row from 10 to 15, a candidate from
        /// 17 to 20 and a combine distance of 3, 17 is at most 18 and 20 is at least 7, so they
        /// merge.
        /// </summary>
        static bool CanMergeDraftRehabResults(DraftRehabResult existing, DraftRehabResult candidate, double combineDistance)
        {
            if (existing == null || candidate == null) return false;
            if (!String.Equals(existing.AssetID, candidate.AssetID, StringComparison.OrdinalIgnoreCase)) return false;
            if (!String.Equals(existing.DraftRehabMethod, candidate.DraftRehabMethod, StringComparison.OrdinalIgnoreCase)) return false;

            double existingStart = existing.Distance;
            // A negative length counts as 0, so such a row acts as a single point.
            double existingEnd = existing.Distance + Math.Max(0, existing.Length);
            double candidateStart = candidate.Distance;
            double candidateEnd = candidate.Distance + Math.Max(0, candidate.Length);

            return candidateStart <= existingEnd + combineDistance && candidateEnd >= existingStart - combineDistance;
        }

        /// <summary>
        /// Widens the kept row to cover both ranges, joins their ID and code lists and prices the
        /// row again for its new length.
        /// </summary>
        static void MergeDraftRehabResult(DraftRehabResult merged, DraftRehabResult candidate, RehabCost costRec, List<Inspection> pipeInspections, RehabCostOption rehabCostOption)
        {
            if (merged == null || candidate == null) return;

            double start = Math.Min(merged.Distance, candidate.Distance);
            double end = Math.Max(merged.Distance + Math.Max(0, merged.Length), candidate.Distance + Math.Max(0, candidate.Length));

            merged.Distance = start;
            merged.Length = Math.Max(0, end - start);
            // The row's InspectionID becomes the smallest ID in the merged list, since the list is
            // sorted: 12 and 7 give "7,12" and InspectionID 7.
            merged.InspectionID = GetFirstCsvNumber(MergeCsvNumbers(merged.InspectionIDs, candidate.InspectionIDs, candidate.InspectionID));
            merged.InspectionIDs = MergeCsvNumbers(merged.InspectionIDs, candidate.InspectionIDs, candidate.InspectionID);
            merged.ConditionIDs = MergeCsvNumbers(merged.ConditionIDs, candidate.ConditionIDs, 0);
            merged.Code = MergeCsvText(merged.Code, candidate.Code);
            // The merged row is a connection if either part was.
            merged.isConnection = merged.isConnection == 1 || candidate.isConnection == 1 ? 1 : 0;

            // Priced on every merge; MergeDraftRehabResultsForPipe prices again after clamping,
            // and that last price is the one kept.
            UpdateMergedDraftRehabCost(merged, costRec, pipeInspections, rehabCostOption);
        }

        /// <summary>
        /// Finds the cost record for a row's method, using the inspection with the row's
        /// InspectionID or the first inspection of the pipe when none matches. Size follows the
        /// same Width, Height, 8 rule as CalculateDraftRehabCost.
        /// </summary>
        static RehabCost GetDraftRehabResultCostRec(DraftRehabResult result, List<Inspection> pipeInspections, List<RehabCost> rehabCosts)
        {
            if (result == null || string.IsNullOrWhiteSpace(result.DraftRehabMethod)) return null;

            Inspection inspection = pipeInspections?.FirstOrDefault(p => p != null && p.InspectionID == result.InspectionID) ?? pipeInspections?.FirstOrDefault(p => p != null);
            double height = inspection?.Width ?? 0;
            if (height <= 0) height = inspection?.Height ?? 0;
            if (height <= 0) height = 8;

            return AssetModule.GetRehabCostRec(result.DraftRehabMethod, inspection?.Material, height, 0, rehabCosts);
        }

        /// <summary>
        /// Prices a row again on its current length. For cost records with a positive combine
        /// distance, material is passed empty and size as 0, as in GetCombinedRehabCost; otherwise
        /// the inspection's material and size are used, as for a single condition.
        /// </summary>
        static void UpdateMergedDraftRehabCost(DraftRehabResult result, RehabCost costRec, List<Inspection> pipeInspections, RehabCostOption rehabCostOption)
        {
            if (result == null || costRec == null) return;

            Inspection inspection = pipeInspections?.FirstOrDefault(p => p != null && p.InspectionID == result.InspectionID) ?? pipeInspections?.FirstOrDefault(p => p != null);
            double height = inspection?.Width ?? 0;
            if (height <= 0) height = inspection?.Height ?? 0;
            if (height <= 0) height = 8;

            // The inspection is picked the same way as in GetDraftRehabResultCostRec, so both
            // methods see the same material and size.
            string material = costRec.CombineDistance > 0 ? string.Empty : inspection?.Material;
            double minimumLength = costRec.CombineDistance > 0 ? 0 : height;
            result.Cost = AssetModule.GetRehabCost(costRec, material, minimumLength, result.Length, 0, rehabCostOption);
        }

        /// <summary>
        /// Rewrites a comma list of numbers in ascending order without duplicates, adding the
        /// fallback when it is positive.
        /// </summary>
        static string NormalizeCsvNumbers(string values, long fallbackValue)
        {
            return MergeCsvNumbers(string.Empty, values, fallbackValue);
        }

        /// <summary>
        /// Unreadable, zero and negative entries are dropped. For example "5, 3,x" with "3,9" and
        /// fallback 4 gives "3,4,5,9".
        /// </summary>
        static string MergeCsvNumbers(string values1, string values2, long fallbackValue)
        {
            SortedSet<long> numbers = new SortedSet<long>();
            AddCsvNumbers(numbers, values1);
            AddCsvNumbers(numbers, values2);
            if (fallbackValue > 0) numbers.Add(fallbackValue);
            return String.Join(",", numbers);
        }

        /// <summary>
        /// Entries are trimmed before parsing, so spaces after commas are allowed.
        /// </summary>
        static void AddCsvNumbers(SortedSet<long> values, string rawValues)
        {
            if (values == null || string.IsNullOrWhiteSpace(rawValues)) return;

            foreach (string rawValue in rawValues.Split(','))
            {
                if (long.TryParse(rawValue.Trim(), out long value) && value > 0)
                {
                    values.Add(value);
                }
            }
        }

        /// <summary>
        /// Returns the first positive number in the list, or 0 when there is none; on lists built
        /// by MergeCsvNumbers this is the smallest.
        /// </summary>
        static long GetFirstCsvNumber(string values)
        {
            if (string.IsNullOrWhiteSpace(values)) return 0;
            foreach (string rawValue in values.Split(','))
            {
                if (long.TryParse(rawValue.Trim(), out long value) && value > 0)
                {
                    return value;
                }
            }
            return 0;
        }

        /// <summary>
        /// Rewrites a comma list of text as trimmed, sorted and duplicate-free entries.
        /// </summary>
        static string NormalizeCsvText(string values)
        {
            return MergeCsvText(string.Empty, values);
        }

        static string MergeCsvText(string values1, string values2)
        {
            // Entries matching without case count as one and the first spelling added is kept:
            // "ab,Cc" with "AB,b" gives "ab,b,Cc".
            SortedSet<string> valuesList = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            AddCsvText(valuesList, values1);
            AddCsvText(valuesList, values2);
            return String.Join(",", valuesList);
        }

        /// <summary>
        /// Blank entries left by stray or doubled commas are skipped.
        /// </summary>
        static void AddCsvText(SortedSet<string> values, string rawValues)
        {
            if (values == null || string.IsNullOrWhiteSpace(rawValues)) return;

            foreach (string rawValue in rawValues.Split(','))
            {
                string value = rawValue.Trim();
                if (!string.IsNullOrWhiteSpace(value)) values.Add(value);
            }
        }

        /// <summary>
        /// Adds one score to a running total and keeps the highest and second-highest distinct
        /// scores with their counts. Scores 3, 5, 5, 4 end with highest 5 counted twice and second
        /// 4 counted once; the 3 was moved down when 5 arrived, then replaced by 4.
        /// </summary>
        static void AddScore(double score, ref double totalScore, ref double highestScore, ref int highestScoreCount, ref double secondHighestScore, ref int secondHighestScoreCount)
        {
            totalScore += score;

            // A new highest moves the old highest, with its count, down to second place.
            if (score > highestScore)
            {
                secondHighestScore = highestScore;
                secondHighestScoreCount = highestScoreCount;
                highestScore = score;
                highestScoreCount = 1;
            }
            else if (score == highestScore)
            {
                // Because tallies start at 0, a score of 0 before any positive score adds to the
                // highest count.
                highestScoreCount += 1;
            }
            else if (score > secondHighestScore)
            {
                secondHighestScore = score;
                secondHighestScoreCount = 1;
            }
            else if (score == secondHighestScore)
            {
                secondHighestScoreCount += 1;
            }
        }

        /// <summary>
        /// Joins the highest score, its count, the second score and its count into one string:
        /// highest 5 twice and second 4 once give "5241". The scores use double.ToString, so
        /// fractions and the current culture show in the text.
        /// </summary>
        static string GetQuickScore(double highestScore, int highestCount, double secondScore, int secondCount)
        {
            string quickScore = highestScore.ToString();
            // Counts above 9 become one letter so each count takes one character: 10 gives A and
            // 11 gives B.
            quickScore += highestCount > 9 ? Convert.ToChar(65 + highestCount - 10).ToString() : highestCount.ToString();
            quickScore += secondScore.ToString();
            quickScore += secondCount > 9 ? Convert.ToChar(65 + secondCount - 10).ToString() : secondCount.ToString();
            return quickScore;
        }
    }
}
