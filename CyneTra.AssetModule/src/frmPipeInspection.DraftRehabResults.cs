/*
 * Works out draft rehabilitation ranges and costs for the conditions of pipe inspections, and
 * stores draft results as one JSON file per inspection name. CalculateDraftRehabCost walks an
 * inspection's conditions and prices each coded defect over its distance plus the cost record's
 * buffer. Each cost is either totalled directly or, when the cost record has a combine distance
 * and the code is not a connection, collected as a range in a caller-supplied list that
 * IsRehabCombined keeps merged. SaveDraftRehabResultsToJson writes results for a whole inspection,
 * while RefreshDraftRehabResultsForPipe replaces only one pipe's entries in the same file. Merging
 * of draft results relies on comma-separated number and text helpers that keep values sorted and
 * free of duplicates.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using CyneTra.Core.Rehab;
using Newtonsoft.Json;

namespace CyneTra.AssetModule
{
    public partial class frmPipeInspection : System.Windows.Forms.Form
    {
        /// <summary>
        /// Two results can merge only when asset ID and rehab method match ignoring case, and their
        /// ranges overlap or lie within rCombineDistance of each other. A negative length counts as
        /// zero. Example: existing 10..15 and combine distance 2 with a candidate starting at 17
        /// gives 17 &lt;= 17, so they merge; a candidate starting at 17.1 does not.
        /// </summary>
        private static bool CanMergeDraftRehabResults(DraftRehabResult pExisting, DraftRehabResult pCandidate, double rCombineDistance)
        {
            if (pExisting == null || pCandidate == null) return false;
            if (!string.Equals(pExisting.AssetID, pCandidate.AssetID, System.StringComparison.OrdinalIgnoreCase)) return false;
            if (!string.Equals(pExisting.DraftRehabMethod, pCandidate.DraftRehabMethod, System.StringComparison.OrdinalIgnoreCase)) return false;

            double rExistingStart = pExisting.Distance;
            double rExistingEnd = pExisting.Distance + System.Math.Max(0D, pExisting.Length);
            double rCandidateStart = pCandidate.Distance;
            double rCandidateEnd = pCandidate.Distance + System.Math.Max(0D, pCandidate.Length);

            // Both comparisons are inclusive, so ranges whose gap equals the combine distance
            // exactly still merge.
            return rCandidateStart <= (rExistingEnd + rCombineDistance) && rCandidateEnd >= (rExistingStart - rCombineDistance);
        }

        /// <summary>
        /// Widens pMerged in place to the union of both ranges, unions their IDs, codes and
        /// connection flag, then reprices it over the new length. pCandidate is not modified.
        /// Example: distance 10 length 5 merged with distance 17 length 3 gives start 10, end 20,
        /// length 10.
        /// </summary>
        private void MergeDraftRehabResult(DraftRehabResult pMerged, DraftRehabResult pCandidate, RehabCost pCostRec,
                                           List<Inspection> pPipeInspections, RehabCostOption rehabCostOption)
        {
            if (pMerged == null || pCandidate == null) return;

            double rStart = System.Math.Min(pMerged.Distance, pCandidate.Distance);
            double rEnd = System.Math.Max(pMerged.Distance + System.Math.Max(0D, pMerged.Length),
                                          pCandidate.Distance + System.Math.Max(0D, pCandidate.Length));

            pMerged.Distance = rStart;
            pMerged.Length = System.Math.Max(0D, rEnd - rStart);
            // MergeCsvNumbers sorts ascending, so InspectionID becomes the smallest positive ID in
            // the union. The candidate's single InspectionID is added even when its own ID list
            // lacks it.
            pMerged.InspectionID = GetFirstCsvNumber(MergeCsvNumbers(pMerged.InspectionIDs, pCandidate.InspectionIDs, pCandidate.InspectionID));
            pMerged.InspectionIDs = MergeCsvNumbers(pMerged.InspectionIDs, pCandidate.InspectionIDs, pCandidate.InspectionID);
            // A fallback of 0 adds no extra ID, because only positive fallbacks are used.
            pMerged.ConditionIDs = MergeCsvNumbers(pMerged.ConditionIDs, pCandidate.ConditionIDs, 0);
            pMerged.Code = MergeCsvText(pMerged.Code, pCandidate.Code);
            // The merged result counts as a connection if either side was one.
            pMerged.isConnection = (pMerged.isConnection == 1 || pCandidate.isConnection == 1) ? 1 : 0;

            // Runs after Length is updated, because the cost is computed from the merged length.
            UpdateMergedDraftRehabCost(pMerged, pCostRec, pPipeInspections, rehabCostOption);
        }

        /// <summary>
        /// Looks up the cost record for the result's method, taking material and size from the
        /// inspection whose ID matches the result, or else from the first non-null inspection.
        /// Returns null for a missing result or a blank method.
        /// </summary>
        private RehabCost GetDraftRehabResultCostRec(DraftRehabResult pResult,
                                                     List<Inspection> pPipeInspections,
                                                     List<RehabCost> pRehabCosts)
        {
            if (pResult == null || string.IsNullOrWhiteSpace(pResult.DraftRehabMethod)) return null;

            Inspection pInspection = pPipeInspections != null ? pPipeInspections.FirstOrDefault(p => p != null && p.InspectionID == pResult.InspectionID) : null;
            if (pInspection == null) pInspection = pPipeInspections != null ? pPipeInspections.FirstOrDefault(p => p != null) : null;

            // Size falls back from width to height and then to 8 whenever the value is zero or
            // negative, or when no inspection was found.
            double diameter = pInspection?.Width ?? 0D;
            if (diameter <= 0) diameter = pInspection?.Height ?? 0D;
            if (diameter <= 0) diameter = 8;

            return AssetModule.GetRehabCostRec(pResult.DraftRehabMethod, pInspection?.Material, diameter, 0D, pRehabCosts);
        }

        /// <summary>
        /// Sets pResult.Cost over its current Length, using the same inspection lookup and size
        /// fallback as GetDraftRehabResultCostRec. Nothing changes when the result or the cost
        /// record is null.
        /// </summary>
        private void UpdateMergedDraftRehabCost(DraftRehabResult pResult, RehabCost pCostRec,
                                                List<Inspection> pPipeInspections, RehabCostOption rehabCostOption)
        {
            if (pResult == null || pCostRec == null) return;

            Inspection pInspection = pPipeInspections != null ? pPipeInspections.FirstOrDefault(p => p != null && p.InspectionID == pResult.InspectionID) : null;
            if (pInspection == null) pInspection = pPipeInspections != null ? pPipeInspections.FirstOrDefault(p => p != null) : null;

            double diameter = pInspection?.Width ?? 0D;
            if (diameter <= 0) diameter = pInspection?.Height ?? 0D;
            if (diameter <= 0) diameter = 8;

            // When the cost record combines ranges (CombineDistance above 0), material is empty
            // and diameter zero, matching how GetCombinedRehabCost prices merged ranges; otherwise
            // the inspection's material and size are used.
            string sMaterial = pCostRec.CombineDistance > 0D ? string.Empty : pInspection?.Material;
            double rDiameter = pCostRec.CombineDistance > 0D ? 0D : diameter;
            pResult.Cost = AssetModule.GetRehabCost(pCostRec, sMaterial, rDiameter, pResult.Length, 0D, rehabCostOption);
        }

        /// <summary>
        /// Parses one list into sorted unique positive numbers, adding the fallback when it is
        /// positive. Example: " 5,3,,5,-1" with fallback 0 gives "3,5".
        /// </summary>
        private static string NormalizeCsvNumbers(string sValues, long nFallbackValue)
        {
            return MergeCsvNumbers(string.Empty, sValues, nFallbackValue);
        }

        /// <summary>
        /// Unions both lists and a positive fallback into ascending order with no duplicates.
        /// Non-numeric, zero and negative entries are dropped, and an empty string is returned when
        /// nothing remains.
        /// </summary>
        private static string MergeCsvNumbers(string sValues1, string sValues2, long nFallbackValue)
        {
            SortedSet<long> pValues = new SortedSet<long>();
            AddCsvNumbers(pValues, sValues1);
            AddCsvNumbers(pValues, sValues2);
            if (nFallbackValue > 0) pValues.Add(nFallbackValue);

            return string.Join(",", pValues);
        }

        private static void AddCsvNumbers(SortedSet<long> pValues, string sValues)
        {
            // A null or blank list adds nothing; each entry is trimmed before parsing.
            if (pValues == null || string.IsNullOrWhiteSpace(sValues)) return;

            foreach (string sValue in sValues.Split(','))
            {
                if (long.TryParse(sValue.Trim(), out long nValue) && nValue > 0) pValues.Add(nValue);
            }
        }

        /// <summary>
        /// Returns the first positive number in list order, not the smallest, or 0 when there is
        /// none. On MergeCsvNumbers output the first is also the smallest.
        /// </summary>
        private static long GetFirstCsvNumber(string sValues)
        {
            if (string.IsNullOrWhiteSpace(sValues)) return 0;

            foreach (string sValue in sValues.Split(','))
            {
                if (long.TryParse(sValue.Trim(), out long nValue) && nValue > 0) return nValue;
            }

            return 0;
        }

        /// <summary>
        /// Trims, drops blanks and deduplicates one list ignoring case.
        /// </summary>
        private static string NormalizeCsvText(string sValues)
        {
            return MergeCsvText(string.Empty, sValues);
        }

        /// <summary>
        /// Unions trimmed, non-blank entries, ordered and deduplicated ignoring case; when two
        /// entries differ only in case, the one added first is kept. Example: "b,A" and "a, c"
        /// gives "A,b,c".
        /// </summary>
        private static string MergeCsvText(string sValues1, string sValues2)
        {
            SortedSet<string> pValues = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            AddCsvText(pValues, sValues1);
            AddCsvText(pValues, sValues2);

            return string.Join(",", pValues);
        }

        private static void AddCsvText(SortedSet<string> pValues, string sValues)
        {
            if (pValues == null || string.IsNullOrWhiteSpace(sValues)) return;

            foreach (string sValue in sValues.Split(','))
            {
                string sTrimmed = sValue.Trim();
                if (!string.IsNullOrWhiteSpace(sTrimmed)) pValues.Add(sTrimmed);
            }
        }

        /// <summary>
        /// Builds draft results for all given inspections with the registry's default cost method
        /// and overwrites the inspection's JSON file with them. Returns false for a blank name or
        /// when no path can be formed; any exception is shown as an error message and also returns
        /// false.
        /// </summary>
        private bool SaveDraftRehabResultsToJson(string sInspName, List<Inspection> pInspections, List<DefectCode> pDefectCodes, List<RehabCost> pRehabCosts, Dictionary<string, double> pPipeLengthDict = null)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(sInspName))
                    return false;

                // The registry's default cost method value is cast directly to RehabCostOption.
                RehabCostOption nRehabOption = (RehabCostOption)AssetService.GetInstance().AssetRegInfo.DefaultRehabCostMethod;

                List<DraftRehabResult> pResults = BuildDraftRehabResults(sInspName, pInspections, pDefectCodes, pRehabCosts, nRehabOption, pPipeLengthDict);

                string sFilePath = GetDraftRehabJsonFilePath(sInspName);
                if (string.IsNullOrWhiteSpace(sFilePath))
                    return false;

                string sJson = JsonConvert.SerializeObject(pResults, Formatting.None);
                // The whole file is replaced, so results not produced by this build are no longer
                // in it.
                File.WriteAllText(sFilePath, sJson);

                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save draft rehab data. " + ex.Message, MessageCategory.Error, null);

                return false;
            }
        }

        /// <summary>
        /// Rebuilds draft results for one pipe and rewrites the inspection's file, keeping the
        /// entries of other pipes. Returns false without writing when an input is blank or null, or
        /// when the registry, rehab costs, inspection info or defect codes are missing or empty;
        /// exceptions are shown as an error message and return false.
        /// </summary>
        public static bool RefreshDraftRehabResultsForPipe(string sInspName, string sPipeID, List<Inspection> pPipeInspections, double rPipeLength)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(sInspName) || string.IsNullOrWhiteSpace(sPipeID) || pPipeInspections == null)
                    return false;

                AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
                if (pAssetRegInfo == null)
                    return false;

                List<RehabCost> pRehabCosts = AssetService.GetInstance().GetRehabCosts(pAssetRegInfo.GetActiveAssetType());
                if (pRehabCosts == null || pRehabCosts.Count < 1)
                    return false;

                PipeInspectionInfo pPipeInspectionInfo = AssetService.GetInstance().GetPipeInspectionInfo(sInspName);
                if (pPipeInspectionInfo == null)
                    return false;

                // Defect codes are taken for the defect code standard recorded on this
                // inspection's info.
                List<DefectCode> pDefectCodes = AssetService.GetInstance().GetDefectCodes((int)AssetNameType.VSANPipes, pPipeInspectionInfo.DefectCodeStandardId);
                if (pDefectCodes == null || pDefectCodes.Count < 1)
                    return false;

                string sFilePath = GetDraftRehabJsonFilePath(sInspName);
                if (string.IsNullOrWhiteSpace(sFilePath))
                    return false;

                List<DraftRehabResult> pResults = new List<DraftRehabResult>();
                if (File.Exists(sFilePath))
                {
                    // A missing file starts from an empty list, and a file holding JSON null also
                    // gives an empty list.
                    pResults = JsonConvert.DeserializeObject<List<DraftRehabResult>>(File.ReadAllText(sFilePath)) ?? new List<DraftRehabResult>();
                }

                // Old entries for this pipe, matched by asset ID against pipe ID ignoring case,
                // are removed before the rebuilt ones are added, so repeated refreshes do not pile
                // up duplicates.
                pResults.RemoveAll(p => p != null && string.Equals(p.AssetID, sPipeID, System.StringComparison.OrdinalIgnoreCase));

                // Only inspections of this pipe are used, and they are deep-copied so that any
                // changes made while building results fall on the copies rather than on the
                // caller's objects.
                List<Inspection> pCurrentPipeInspections = CloneInspectionsForDraftRehab(pPipeInspections.Where(p => p != null && string.Equals(p.PipeID, sPipeID, System.StringComparison.OrdinalIgnoreCase)).ToList());
                Dictionary<string, double> pPipeLengthDict = new Dictionary<string, double>(System.StringComparer.OrdinalIgnoreCase);
                // A non-positive length is left out of the dictionary.
                if (rPipeLength > 0) pPipeLengthDict[sPipeID] = rPipeLength;

                // BuildDraftRehabResults is an instance method, so a temporary form is created
                // just to call it and is disposed right after.
                using (frmPipeInspection pWindow = new frmPipeInspection())
                {
                    RehabCostOption nRehabOption = (RehabCostOption)pAssetRegInfo.DefaultRehabCostMethod;
                    List<DraftRehabResult> pNewResults = pWindow.BuildDraftRehabResults(sInspName, pCurrentPipeInspections, pDefectCodes, pRehabCosts, nRehabOption, pPipeLengthDict);
                    pResults.AddRange(pNewResults);
                }

                string sJson = JsonConvert.SerializeObject(pResults, Formatting.None);
                File.WriteAllText(sFilePath, sJson);

                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not refresh draft rehab data. " + ex.Message, MessageCategory.Error, null);

                return false;
            }
        }

        /// <summary>
        /// Deep-copies inspections through a JSON round trip, so only what Json.NET serializes on
        /// Inspection is carried over. Null or empty input gives a new empty list.
        /// </summary>
        private static List<Inspection> CloneInspectionsForDraftRehab(List<Inspection> pInspections)
        {
            if (pInspections == null || pInspections.Count < 1) return new List<Inspection>();

            string sJson = JsonConvert.SerializeObject(pInspections);
            return JsonConvert.DeserializeObject<List<Inspection>>(sJson) ?? throw new InvalidOperationException("Could not copy inspections for draft rehabilitation.");
        }

        /// <summary>
        /// Builds &lt;parent folder of the inspection data path&gt;/DraftRehab/&lt;inspection
        /// name&gt;.json, creating the DraftRehab folder when it is missing. Returns an empty
        /// string when the name or the base path is unavailable.
        /// </summary>
        private static string GetDraftRehabJsonFilePath(string sInspName)
        {
            if (string.IsNullOrWhiteSpace(sInspName))
                return string.Empty;

            string sAttributeFilePath = AssetService.GetInstance().GetAssetDataPath((int)AssetNameType.VSANPipes, AssetNameType.Inspection, true);
            if (string.IsNullOrEmpty(sAttributeFilePath))
                return string.Empty;

            string sMainPath = Directory.GetParent(sAttributeFilePath)?.FullName;
            if (string.IsNullOrEmpty(sMainPath))
                return string.Empty;

            string sFolderPath = Path.Combine(sMainPath, "DraftRehab");

            if (!Directory.Exists(sFolderPath))
                Directory.CreateDirectory(sFolderPath);

            // The inspection name is used as the file name as it stands.
            return Path.Combine(sFolderPath, $"{sInspName}.json");
        }

        /// <summary>
        /// Tries to fold pCombinedRehab into a list entry with the same cost record name whose
        /// range overlaps it, or has an endpoint closer than the candidate's combine distance to
        /// one of the candidate's endpoints. The matching entry is widened in place and gains the
        /// candidate's IDs and codes. Example: entry 10..12, candidate 13..14, combine distance 2:
        /// |13-12| = 1 &lt; 2, so the entry becomes 10..14 and true is returned.
        /// </summary>
        private bool IsRehabCombined(CombinedRehab pCombinedRehab, List<CombinedRehab> pCombineRehabList)
        {
            if (pCombineRehabList == null || pCombineRehabList.Count < 1) return false;

            foreach (CombinedRehab pCombined in pCombineRehabList)
            {
                // Entries without a cost record never match; pCombinedRehab.CostRec must be
                // non-null to reach the name check.
                if (pCombined.CostRec == null) continue;
                if (pCombinedRehab.CostRec.Name != pCombined.CostRec.Name) continue;

                // Together the four checks cover any overlap, including one range containing the
                // other, as long as X1 <= X2 on both.
                bool bWithinCombinedRehab = pCombinedRehab.X1 >= pCombined.X1 && pCombinedRehab.X1 <= pCombined.X2;
                if (!bWithinCombinedRehab) bWithinCombinedRehab = pCombinedRehab.X2 >= pCombined.X1 && pCombinedRehab.X2 <= pCombined.X2;
                if (!bWithinCombinedRehab) bWithinCombinedRehab = pCombined.X1 >= pCombinedRehab.X1 && pCombined.X1 <= pCombinedRehab.X2;
                if (!bWithinCombinedRehab) bWithinCombinedRehab = pCombined.X2 >= pCombinedRehab.X1 && pCombined.X2 <= pCombinedRehab.X2;

                // The gap test is strict, so ranges exactly one combine distance apart do not
                // merge here, unlike the inclusive test in CanMergeDraftRehabResults.
                double rCombineDistance = pCombinedRehab.CostRec.CombineDistance;
                double rDist1 = Math.Abs(pCombinedRehab.X1 - pCombined.X1);
                double rDist2 = Math.Abs(pCombinedRehab.X1 - pCombined.X2);
                double rDist3 = Math.Abs(pCombinedRehab.X2 - pCombined.X1);
                double rDist4 = Math.Abs(pCombinedRehab.X2 - pCombined.X2);

                if (bWithinCombinedRehab || rDist1 < rCombineDistance || rDist2 < rCombineDistance || rDist3 < rCombineDistance || rDist4 < rCombineDistance)
                {
                    if (pCombined.X1 > pCombinedRehab.X1)
                        pCombined.X1 = pCombinedRehab.X1;

                    if (pCombined.X2 < pCombinedRehab.X2)
                        pCombined.X2 = pCombinedRehab.X2;

                    AddCombinedRehabConditionIDs(pCombined, pCombinedRehab.ConditionIDList);
                    AddCombinedRehabCodes(pCombined, pCombinedRehab.CodeList);

                    // The candidate is folded into the first matching entry, which grows to cover
                    // both ranges and is then merged again with any other entry it now reaches.
                    // Returning true tells the caller not to add the candidate.
                    int nIndex = pCombineRehabList.IndexOf(pCombined);
                    pCombineRehabList.RemoveAt(nIndex);
                    // If the grown entry reaches another entry, that entry absorbs it and it stays
                    // removed; otherwise it goes back at its old index, so list order is kept.
                    if (IsRehabCombined(pCombined, pCombineRehabList) == false)
                        pCombineRehabList.Insert(nIndex, pCombined);
                    // Returning right after changing the list stops the foreach before it would
                    // iterate over a modified list.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds a positive ID only once, creating the list on first use.
        /// </summary>
        private static void AddCombinedRehabConditionID(CombinedRehab pCombinedRehab, long nConditionID)
        {
            if (pCombinedRehab == null || nConditionID <= 0) return;
            if (pCombinedRehab.ConditionIDList == null) pCombinedRehab.ConditionIDList = new List<long>();
            if (!pCombinedRehab.ConditionIDList.Contains(nConditionID)) pCombinedRehab.ConditionIDList.Add(nConditionID);
        }

        private static void AddCombinedRehabConditionIDs(CombinedRehab pCombinedRehab, IEnumerable<long> pConditionIDs)
        {
            if (pCombinedRehab == null || pConditionIDs == null) return;
            foreach (long nConditionID in pConditionIDs) AddCombinedRehabConditionID(pCombinedRehab, nConditionID);
        }

        /// <summary>
        /// Codes are compared case-sensitively here, unlike MergeCsvText.
        /// </summary>
        private static void AddCombinedRehabCode(CombinedRehab pCombinedRehab, string sCode)
        {
            if (pCombinedRehab == null || string.IsNullOrWhiteSpace(sCode)) return;
            if (pCombinedRehab.CodeList == null) pCombinedRehab.CodeList = new List<string>();
            if (!pCombinedRehab.CodeList.Contains(sCode)) pCombinedRehab.CodeList.Add(sCode);
        }

        private static void AddCombinedRehabCodes(CombinedRehab pCombinedRehab, IEnumerable<string> pCodes)
        {
            if (pCombinedRehab == null || pCodes == null) return;
            foreach (string sCode in pCodes) AddCombinedRehabCode(pCombinedRehab, sCode);
        }

        /// <summary>
        /// Records both the ID and the PACP code of a condition on the combined range.
        /// </summary>
        private static void AddCombinedRehabCondition(CombinedRehab pCombinedRehab, Condition pCondition)
        {
            if (pCombinedRehab == null || pCondition == null) return;
            AddCombinedRehabConditionID(pCombinedRehab, pCondition.ConditionID);
            AddCombinedRehabCode(pCombinedRehab, pCondition.PACP_Code);
        }

        /// <summary>
        /// Limits a distance to the range from 0 to the pipe length; a non-positive pipe length
        /// means the length is unknown, so only the lower bound applies. Example: -1.5 gives 0, and
        /// 120 with length 100 gives 100.
        /// </summary>
        private static double ClampDraftRehabDistance(double rDistance, double rPipeLength)
        {
            if (rDistance < 0) return 0;
            if (rPipeLength > 0 && rDistance > rPipeLength) return rPipeLength;
            return rDistance;
        }

        /// <summary>
        /// Converts a survey distance into a distance from the pipe's start: upstream surveys
        /// measure from the other end, so 30 on a 100 pipe becomes 70. Without a known pipe length
        /// no flip is made.
        /// </summary>
        private static double GetDraftRehabPipeDistance(Inspection pInspection, double rSurveyDistance, double rPipeLength)
        {
            double rDistance = rSurveyDistance;

            if (pInspection != null && pInspection.IsUpstream() && rPipeLength > 0)
                rDistance = rPipeLength - rDistance;

            return ClampDraftRehabDistance(rDistance, rPipeLength);
        }

        /// <summary>
        /// Gives start and length whatever the survey direction. Example: upstream survey 20..30 on
        /// a 100 pipe maps to 80 and 70, so distance 70 and length 10.
        /// </summary>
        private static void GetDraftRehabPipeRange(Inspection pInspection, double rSurveyDistance1, double rSurveyDistance2, double rPipeLength, out double rDistance, out double rLength)
        {
            double rDist1 = GetDraftRehabPipeDistance(pInspection, rSurveyDistance1, rPipeLength);
            double rDist2 = GetDraftRehabPipeDistance(pInspection, rSurveyDistance2, rPipeLength);

            rDistance = Math.Min(rDist1, rDist2);
            rLength = Math.Abs(rDist2 - rDist1);
        }

        /// <summary>
        /// Gives the pipe range a condition's rehab covers, or 0 and 0 when an input is null. For
        /// continuous codes only the finish entry (first letter F) yields a range, from its series
        /// start minus the buffer to this condition plus the buffer; other entries or a missing
        /// start give 0 and 0. A point condition spans its distance plus or minus the buffer, e.g.
        /// distance 12 with buffer 1 gives 11..13, length 2.
        /// </summary>
        public static void GetDraftConditionRehabPipeRange(Inspection pInspection, Condition pCondition, RehabCost pCostRec, double rPipeLength, out double rDistance, out double rLength)
        {
            rDistance = 0;
            rLength = 0;

            if (pInspection == null || pCondition == null || pCostRec == null) return;

            if (!string.IsNullOrWhiteSpace(pCondition.Continuous))
            {
                if (pCondition.Continuous.Substring(0, 1).ToUpper() != "F") return;

                Condition pCodeStart = pInspection.GetStartContinuos(pCondition);
                if (pCodeStart == null) return;

                double rStartDist = ClampDraftRehabDistance(pCodeStart.Distance - pCostRec.RehabBuffer, rPipeLength);
                double rEndDist = ClampDraftRehabDistance(pCondition.Distance + pCostRec.RehabBuffer, rPipeLength);

                GetDraftRehabPipeRange(pInspection, rStartDist, rEndDist, rPipeLength, out rDistance, out rLength);
            }
            else
            {
                double rStartDist = ClampDraftRehabDistance(pCondition.Distance - pCostRec.RehabBuffer, rPipeLength);
                double rEndDist = ClampDraftRehabDistance(pCondition.Distance + pCostRec.RehabBuffer, rPipeLength);

                GetDraftRehabPipeRange(pInspection, rStartDist, rEndDist, rPipeLength, out rDistance, out rLength);
            }
        }

        /// <summary>
        /// Returns only the length part of GetDraftConditionRehabPipeRange.
        /// </summary>
        private static double GetDraftConditionRehabLength(Inspection pInspection, Condition pCondition, RehabCost pCostRec, double rPipeLength)
        {
            GetDraftConditionRehabPipeRange(pInspection, pCondition, pCostRec, rPipeLength, out double rDistance, out double rLength);
            return rLength;
        }

        /// <summary>
        /// Prices each combined range over its width with empty material and zero diameter, stores
        /// the price on the entry, adds it to the point repair or lining subtotal when the cost
        /// record name matches ignoring case, and returns the sum. Entries with no cost record or
        /// zero width are skipped and keep their previous Cost.
        /// </summary>
        private double GetCombinedRehabCost(List<CombinedRehab> pCombineRehabList, RehabCostOption nRehabOption, ref double rPointRepairCost, ref double rLiningCost)
        {
            if (pCombineRehabList==null || pCombineRehabList.Count < 1) return 0;

            double rTotalCost = 0;

            foreach (CombinedRehab pCombinedRehab in pCombineRehabList)
            {
                if (pCombinedRehab.CostRec == null) continue;

                if (Math.Abs(pCombinedRehab.X2 - pCombinedRehab.X1) <= 0) continue;

                double rRehabCost = AssetModule.GetRehabCost(pCombinedRehab.CostRec, "", 0, pCombinedRehab.X2- pCombinedRehab.X1, 0, nRehabOption);

                rTotalCost = rTotalCost + rRehabCost;

                if(!string.IsNullOrEmpty(pCombinedRehab.CostRec.Name))
                {
                    if (pCombinedRehab.CostRec.Name.ToUpper() == "POINT REPAIR")
                        rPointRepairCost = rPointRepairCost + rRehabCost;
                    else if (pCombinedRehab.CostRec.Name.ToUpper() == "LINING")
                        rLiningCost = rLiningCost + rRehabCost;
                }

                pCombinedRehab.Cost = rRehabCost;
            }

            return rTotalCost;
        }

        /// <summary>
        /// Sums range widths, skipping zero-width entries. Example: 10..14 and 20..21 give 5.
        /// </summary>
        private double GetCombinedRehabLength(List<CombinedRehab> pCombineRehabList)
        {
            if (pCombineRehabList == null || pCombineRehabList.Count < 1) return 0;

            double rTotalLength = 0;

            foreach (CombinedRehab pCombinedRehab in pCombineRehabList)
            {
                double rLength = Math.Abs(pCombinedRehab.X2 - pCombinedRehab.X1);
                if (rLength <= 0) continue;
                rTotalLength += rLength;
            }

            return rTotalLength;
        }

        /// <summary>
        /// Prices every coded condition of one inspection. When bPopulateCost is true it also
        /// writes each condition's draft method and cost and the inspection's rehab count, length
        /// and cost totals. Combinable ranges are gathered into pCombineRehabList and priced once
        /// per merged range at the end, and entries already in that list are merged and priced with
        /// them. Other conditions are priced one by one and, when they have a draft method,
        /// appended to pRehabCoditionList. Returns false only when the inspection has no condition
        /// list.
        /// </summary>
        public bool CalculateDraftRehabCost(bool bPopulateCost, Inspection pInspection, List<DefectCode> pDefectCodes, List<RehabCost> pRehabCosts, RehabCostOption rehabCostOption, List<Condition> pRehabCoditionList, List<CombinedRehab> pCombineRehabList, double rPipeLength = 0)
        {
            double rTotalCost = 0;
            double rPointRepairCost = 0;
            double rLiningCost = 0;

            int nCombinedLines = 0;
            double rCombinedLength = 0;
            // pInspection must be non-null; without a condition list the method returns before
            // changing anything.
            if (pInspection.Conditions == null) return false;

            // Size falls back from width to height and then to 8 when the value is zero or
            // negative.
            double diam = pInspection.Width;
            if (diam <= 0) diam = pInspection.Height;
            if (diam <= 0) diam = 8;

            // Depth is passed as zero to every cost lookup in this method.
            double rDepth = 0;

            foreach (Condition pCondition in pInspection.Conditions)
            {
                string sCode = pCondition.PACP_Code;
                if (string.IsNullOrEmpty(sCode)) continue;

                // Conditions whose code has no matching defect code (case-sensitive) are skipped,
                // and their method and cost are not reset.
                DefectCode pDefectCode = pDefectCodes.FirstOrDefault(x => x.Code == sCode);
                if (pDefectCode == null) continue;

                //Update and populate Cost
                if (bPopulateCost == true)
                {
                    // With bPopulateCost false, the condition's existing DraftRehabMethod is what
                    // the cost record lookup uses.
                    pCondition.DraftRehabMethod = pDefectCode.RehabMethod;
                    pCondition.Cost = 0;
                }                

                //Calculate Cost
                double rCost = 0;
                RehabCost pCostRec = null;

                // Connection codes are never combined, even when their cost record has a combine
                // distance.
                bool bConn = Condition.IsConnection(sCode);

                if (!string.IsNullOrWhiteSpace(pCondition.Continuous))
                {
                    //Only calc for the first in a series
                    if (pCondition.Continuous.Substring(0, 1).ToUpper() == "F")
                    {
                        // When no start is found, cost stays 0 and the condition still reaches the
                        // totals step below.
                        Condition pCodeStart = pInspection.GetStartContinuos(pCondition);

                        if (pCodeStart != null)
                        {
                            pCostRec = AssetModule.GetRehabCostRec(pCondition.DraftRehabMethod, pInspection.Material, diam, rDepth, pRehabCosts);                            

                            if (pCostRec == null)
                                rCost = 0;
                            else
                            {
                                // Distances are clamped to the pipe but not flipped for upstream
                                // surveys here, unlike GetDraftConditionRehabPipeRange, so X1 and
                                // X2 stay in survey distances.
                                double rStartDist = ClampDraftRehabDistance(pCodeStart.Distance - pCostRec.RehabBuffer, rPipeLength);
                                double rEndDist = ClampDraftRehabDistance(pCondition.Distance + pCostRec.RehabBuffer, rPipeLength);
                                double rDistLength = Math.Abs(rEndDist - rStartDist);
                                
                                // A zero-length range skips the condition entirely, including the
                                // totals step and pRehabCoditionList.
                                if (rDistLength <= 0)
                                {
                                    if (bPopulateCost == true)
                                        pCondition.Cost = 0;

                                    continue;
                                }

                                // This per-condition cost is what the condition shows; for
                                // combinable ranges it is left out of the total, which uses the
                                // merged range cost instead.
                                rCost = AssetModule.GetRehabCost(pCostRec, pInspection.Material, diam, rDistLength, rDepth, rehabCostOption);

                                // Combinable ranges go to the shared list; the rest count as one
                                // rehab line each with their own length.
                                if (pCostRec.CombineDistance > 0 && bConn==false)
                                {
                                    CombinedRehab pCombinedRehab = new CombinedRehab();
                                    pCombinedRehab.CostRec = pCostRec;
                                    pCombinedRehab.X1 = rStartDist;
                                    pCombinedRehab.X2 = rEndDist;
                                    AddCombinedRehabCondition(pCombinedRehab, pCodeStart);
                                    AddCombinedRehabCondition(pCombinedRehab, pCondition);

                                    if (IsRehabCombined(pCombinedRehab, pCombineRehabList) == false)
                                        pCombineRehabList.Add(pCombinedRehab);
                                }
                                else
                                {
                                    nCombinedLines = nCombinedLines + 1;
                                    rCombinedLength = rCombinedLength + rDistLength;
                                }
                            }
                            if (bPopulateCost == true)
                                pCondition.Cost = rCost;
                        }
                    }
                    else // skip all other codes in the series except the first
                    {
                        continue;
                    }
                }
                else
                {
                    // Point conditions use their own distance plus or minus the buffer, with the
                    // same clamping, skipping and combining rules as continuous ones.
                    pCostRec = AssetModule.GetRehabCostRec(pCondition.DraftRehabMethod, pInspection.Material, diam, rDepth, pRehabCosts);

                    if (pCostRec != null)
                    {
                        double rStartDist = ClampDraftRehabDistance(pCondition.Distance - pCostRec.RehabBuffer, rPipeLength);
                        double rEndDist = ClampDraftRehabDistance(pCondition.Distance + pCostRec.RehabBuffer, rPipeLength);
                        double rDistLength = Math.Abs(rEndDist - rStartDist);

                        if (rDistLength <= 0)
                        {
                            if (bPopulateCost == true)
                                pCondition.Cost = 0;
                            continue;
                        }
                        rCost = AssetModule.GetRehabCost(pCostRec, pInspection.Material, diam, rDistLength, rDepth, rehabCostOption);

                        if (pCostRec.CombineDistance > 0 && bConn==false)
                        {
                            CombinedRehab pCombinedRehab = new CombinedRehab();
                            pCombinedRehab.CostRec = pCostRec;
                            pCombinedRehab.X1 = rStartDist;
                            pCombinedRehab.X2 = rEndDist;
                            AddCombinedRehabCondition(pCombinedRehab, pCondition);

                            if (IsRehabCombined(pCombinedRehab, pCombineRehabList) == false)
                                pCombineRehabList.Add(pCombinedRehab);                            
                        }
                        else
                        {
                            nCombinedLines = nCombinedLines + 1;
                            rCombinedLength = rCombinedLength + rDistLength;
                        }
                    }
                    if (bPopulateCost == true)
                        pCondition.Cost = rCost;
                }
                
                // Combinable costs are left out here because GetCombinedRehabCost adds them per
                // merged range; everything else is added now, including zero cost when no cost
                // record was found. Subtotals match the method name ignoring case, and only
                // conditions with a non-empty method join pRehabCoditionList.
                if (pCostRec==null || pCostRec.CombineDistance <= 0 || bConn == true)
                {
                    rTotalCost = rTotalCost + rCost;

                    if (pCondition != null && !string.IsNullOrEmpty(pCondition.DraftRehabMethod))
                    {
                        if (pCondition.DraftRehabMethod.ToUpper() == "POINT REPAIR")
                            rPointRepairCost = rPointRepairCost + rCost;
                        else if (pCondition.DraftRehabMethod.ToUpper() == "LINING")
                            rLiningCost = rLiningCost + rCost;
                        pRehabCoditionList.Add(pCondition);
                    }
                }

            }//foreach (Condition pCondition in pInspection.Conditions)  

            // Combined ranges are priced after the loop, once all merging is done, and the ref
            // subtotals receive their share.
            rTotalCost = rTotalCost + GetCombinedRehabCost(pCombineRehabList, rehabCostOption, ref rPointRepairCost, ref rLiningCost);

            if (bPopulateCost == true)
            {
                // Every entry in pCombineRehabList counts toward length and line count, including
                // entries present before this call.
                rCombinedLength = rCombinedLength + GetCombinedRehabLength(pCombineRehabList);

                if (pCombineRehabList != null) nCombinedLines = nCombinedLines + pCombineRehabList.Count;   

                pInspection.RehabCount = nCombinedLines;

                // Length is rounded to one decimal and costs to two, e.g. 12.345 becomes 12.3 for
                // length and 12.35 for cost.
                pInspection.RehabLength = Math.Round(rCombinedLength, 1);

                pInspection.TotalCost = Math.Round(rTotalCost, 2);

                pInspection.PointRepairCost = Math.Round(rPointRepairCost, 2);

                pInspection.LiningCost = Math.Round(rLiningCost, 2);
            }

            return true;

        }
    }

}
