/*
 * Runs four kinds of asset analysis against an AssetService: LOF/COF, risk, R&R Diagram and
 * Remaining Useful Life. Each analysis has a by-name overload that looks up the definition and
 * hands it to an overload that takes the definition object. Checks return a Failure result with a
 * message instead of throwing. The LOF/COF, risk and R&R runs write their results onto the
 * definition and then save it through the service. The RUL run takes LOF scores from ML
 * predictions or from saved risk results, walks the active asset layer on the ArcGIS worker
 * thread, and only attaches its results to the definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using CyneTra.Core.Utl;
using TelraTec.Model;

namespace CyneTra.AssetModule.Risk
{
    public static class AssetAnalysisRunService
    {
        /// <summary>
        /// The isCof flag picks the COF or the LOF lookup, and the same flag is passed on so both
        /// overloads treat the definition the same way.
        /// </summary>
        public static AssetAnalysisLofCofRunResult RunLofCof(AssetService service, string name, bool isCof)
        {
            if (service == null)
                return AssetAnalysisLofCofRunResult.Failure("AssetService is not available.");

            var item = isCof ? service.GetCOFInfo(name) : service.GetLOFInfo(name);
            if (item == null)
                return AssetAnalysisLofCofRunResult.Failure((isCof ? "COF" : "LOF") + " definition '" + name + "' does not exist.");

            return RunLofCof(service, item, isCof);
        }

        /// <summary>
        /// Runs the calculation and blocks until it finishes, then stores the results on the item
        /// and saves it. It fails if the run throws, returns nothing, or the save fails.
        /// </summary>
        public static AssetAnalysisLofCofRunResult RunLofCof(AssetService service, COFItemInfo item, bool isCof)
        {
            if (service == null)
                return AssetAnalysisLofCofRunResult.Failure("AssetService is not available.");
            if (item == null)
                return AssetAnalysisLofCofRunResult.Failure((isCof ? "COF" : "LOF") + " definition is required.");

            List<COFResult> results;
            try
            {
                // The fourth argument is the inverse of isCof, so it is true for an LOF run.
                var runTask = RiskUtl.RunLOFCOFAsync(null, null, item, !isCof, -1);
                // This method is synchronous, so it waits here. DoEvents keeps processing the
                // WinForms message queue so the window stays responsive. Completion is polled
                // every 100 ms, which can add up to that much delay after the task ends.
                while (!runTask.IsCompleted)
                {
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(100);
                }

                // GetAwaiter().GetResult() rethrows the task's own exception rather than an
                // AggregateException, so the catch below reports the real failure message.
                results = runTask.GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                return AssetAnalysisLofCofRunResult.Failure((isCof ? "COF" : "LOF") + " run failed. " + ex.Message);
            }

            // A null or empty list counts as failure, and nothing is written to the item or the
            // database.
            if (results == null || results.Count < 1)
                return AssetAnalysisLofCofRunResult.Failure((isCof ? "COF" : "LOF") + " results are empty.");

            // The item is changed before the save, so it keeps the new results even when
            // SaveLOFCOFInfoToDB returns false.
            item.Results = results;
            if (!service.SaveLOFCOFInfoToDB(isCof, item))
                return AssetAnalysisLofCofRunResult.Failure((isCof ? "COF" : "LOF") + " completed, but results could not be saved.");

            return AssetAnalysisLofCofRunResult.Completed(item, results);
        }

        public static AssetAnalysisRiskRunResult RunRisk(AssetService service, string name)
        {
            if (service == null)
                return AssetAnalysisRiskRunResult.Failure("AssetService is not available.");

            var riskInfo = service.GetRiskInfo(name);
            if (riskInfo == null)
                return AssetAnalysisRiskRunResult.Failure("Risk definition '" + name + "' does not exist.");

            return RunRisk(service, riskInfo);
        }

        /// <summary>
        /// Collects the enabled LOF and COF definitions listed on riskInfo and totals each side. It
        /// combines the totals into risk results, attaches them and their summaries to riskInfo,
        /// saves, and then resets the service's risk data.
        /// </summary>
        public static AssetAnalysisRiskRunResult RunRisk(AssetService service, RiskInfo riskInfo)
        {
            if (service == null)
                return AssetAnalysisRiskRunResult.Failure("AssetService is not available.");
            if (riskInfo == null)
                return AssetAnalysisRiskRunResult.Failure("Risk definition is required.");

            var name = riskInfo.Name ?? string.Empty;
            // Only LOFDataSource 1 brings LOF definitions into the run. With any other value the
            // LOF side stays an empty list and only COF inputs are required.
            var useLof = riskInfo.LOFDataSource == 1;
            var enabledLOFs = useLof ? EnabledRiskItems(RiskUtl.GetLOFCOFInfoList(true, riskInfo.LOFList)) : new List<COFItemInfo>();
            var enabledCOFs = EnabledRiskItems(RiskUtl.GetLOFCOFInfoList(false, riskInfo.COFList));

            // Both failure checks run before any calculation, so a definition with no enabled COF
            // items fails even when its LOF side is fine.
            if (useLof && enabledLOFs.Count < 1)
                return AssetAnalysisRiskRunResult.Failure(name + ": could not retrieve enabled LOF information.");
            if (enabledCOFs.Count < 1)
                return AssetAnalysisRiskRunResult.Failure(name + ": could not retrieve enabled COF information.");

            // The last two arguments are the definition's peak-value flag for this side and -1.
            // The COF call below mirrors this call, with false for the side flag.
            var lofResults = useLof && enabledLOFs.Count >= 1
                ? RiskUtl.CalculateTotalLOFCOF(null, null, enabledLOFs, riskInfo, true, riskInfo.LOFUsePeakValue, -1)
                : new List<RiskResult>();
            var cofResults = RiskUtl.CalculateTotalLOFCOF(null, null, enabledCOFs, riskInfo, false, riskInfo.COFUsePeakValue, -1);

            // An empty LOF total is only an error when the LOF side is in use; the COF total must
            // always be non-empty.
            if (useLof && (lofResults == null || lofResults.Count < 1))
                return AssetAnalysisRiskRunResult.Failure(name + ": could not calculate LOF results.");
            if (cofResults == null || cofResults.Count < 1)
                return AssetAnalysisRiskRunResult.Failure(name + ": could not calculate COF results.");

            // Both weightings stay 1 unless ApplyRiskWeighting is set. When it is set, the
            // definition's total weightings are converted to float.
            float lofWeighting = 1f;
            float cofWeighting = 1f;
            if (riskInfo.ApplyRiskWeighting)
            {
                lofWeighting = (float)riskInfo.LOFTotalWeighting;
                cofWeighting = (float)riskInfo.COFTotalWeighting;
            }

            var riskResults = AssetModule.CalculateRisk(useLof, lofResults ?? new List<RiskResult>(), cofResults ?? new List<RiskResult>(), riskInfo, lofWeighting, cofWeighting, false);
            if (riskResults == null || riskResults.Count < 1)
                return AssetAnalysisRiskRunResult.Failure(name + ": risk results are empty.");

            // The results and their summaries are set on riskInfo first, so SaveRiskInfoToDB
            // persists them.
            riskInfo.RiskResults = riskResults;
            riskInfo.RiskSummaries = AssetModule.GetRiskSummaryArray(riskResults);

            if (!service.SaveRiskInfoToDB(riskInfo, true))
                return AssetAnalysisRiskRunResult.Failure("Risk completed, but results could not be saved.");

            // ResetRiskData is reached only after a successful save; a failed save returns before
            // it.
            service.ResetRiskData();
            return AssetAnalysisRiskRunResult.Completed(riskInfo, riskResults, lofResults ?? new List<RiskResult>(), cofResults ?? new List<RiskResult>());
        }

        /// <summary>
        /// Returns the items that are non-null and have Enable set, keeping their order. A null
        /// list gives an empty list, so callers can test Count without a null check.
        /// </summary>
        internal static List<COFItemInfo> EnabledRiskItems(List<COFItemInfo> items)
        {
            return items?.Where(item => item != null && item.Enable).ToList() ?? new List<COFItemInfo>();
        }

        public static AssetAnalysisRehabRunResult RunRehab(AssetService service, string name)
        {
            if (service == null)
                return AssetAnalysisRehabRunResult.Failure("AssetService is not available.");

            // The definition is looked up under the asset type that is active in the service's
            // registry.
            var rehabInfo = service.GetRehabInfo(service.AssetRegInfo.GetActiveAssetType(), name);
            if (rehabInfo == null)
                return AssetAnalysisRehabRunResult.Failure("R&R Diagram definition '" + name + "' does not exist.");

            return RunRehab(service, rehabInfo);
        }

        /// <summary>
        /// Runs three stages in order: validation, tree initialisation and the decision tree. Any
        /// stage can stop the run. When a stage fills in a message, that text is returned;
        /// otherwise a generic one is used.
        /// </summary>
        public static AssetAnalysisRehabRunResult RunRehab(AssetService service, RehabInfo rehabInfo)
        {
            if (service == null)
                return AssetAnalysisRehabRunResult.Failure("AssetService is not available.");
            if (rehabInfo == null)
                return AssetAnalysisRehabRunResult.Failure("R&R Diagram definition is required.");

            var name = rehabInfo.Name ?? string.Empty;
            var message = string.Empty;

            // Validate writes its explanation into message through the ref parameter; a blank
            // message falls back to the generic text.
            if (!rehabInfo.Validate(ref message))
            {
                return AssetAnalysisRehabRunResult.Failure(string.IsNullOrWhiteSpace(message)
                    ? "R&R Diagram definition '" + name + "' is not valid."
                    : message);
            }

            // The message is cleared so text left by Validate cannot be reported as an
            // InitTreeData failure.
            message = string.Empty;
            if (!rehabInfo.InitTreeData(ref message))
            {
                return AssetAnalysisRehabRunResult.Failure(string.IsNullOrWhiteSpace(message)
                    ? "R&R Diagram tree data could not be initialized."
                    : message);
            }

            // The decision tree returns its plans and reports any problem through message. A null
            // or empty plan list is a failure.
            var rehabs = AssetModule.RunRehabDecisionTree(rehabInfo, false, out message);
            if (rehabs == null || rehabs.Count < 1)
            {
                return AssetAnalysisRehabRunResult.Failure(string.IsNullOrWhiteSpace(message)
                    ? name + ": R&R Diagram results are empty."
                    : message);
            }

            // The plans are set on rehabInfo before SaveRehabInfoToDB so the save includes them.
            rehabInfo.RehabPlans = rehabs;
            if (!service.SaveRehabInfoToDB(rehabInfo))
                return AssetAnalysisRehabRunResult.Failure("R&R Diagram completed, but results could not be saved.");

            return AssetAnalysisRehabRunResult.Completed(rehabInfo, rehabs);
        }

        public static async Task<AssetAnalysisRulRunResult> RunRulAsync(AssetService service, string name)
        {
            if (service == null)
                return AssetAnalysisRulRunResult.Failure("AssetService is not available.");

            var rulInfo = service.GetRULInfo(name);
            if (rulInfo == null)
                return AssetAnalysisRulRunResult.Failure("Remaining Useful Life definition '" + name + "' does not exist.");

            return await RunRulAsync(service, rulInfo);
        }

        /// <summary>
        /// Checks run in a fixed order before any row is read: LOF scores, active layer,
        /// installation-year field, optional group field, registry and asset-ID field, then the row
        /// cursor. Each failure returns at once.
        /// </summary>
        public static async Task<AssetAnalysisRulRunResult> RunRulAsync(AssetService service, RULInfo rulInfo)
        {
            if (service == null)
                return AssetAnalysisRulRunResult.Failure("AssetService is not available.");
            if (rulInfo == null)
                return AssetAnalysisRulRunResult.Failure("Remaining Useful Life definition is required.");

            // Scores are resolved first, so a missing score source fails before the layer is
            // touched.
            var dictResult = ResolveRulLofScores(service, rulInfo);
            if (!dictResult.Success)
                return AssetAnalysisRulRunResult.Failure(dictResult.Message);

            var layer = AssetModule.GetActiveAssetLayer();
            if (layer == null)
                return AssetAnalysisRulRunResult.Failure("Could not locate active asset layer.");

            if (string.IsNullOrEmpty(rulInfo.InstallYrFld))
                return AssetAnalysisRulRunResult.Failure("Installation year field is empty.");

            // FindFieldAsync gives a negative index when the field is missing, and that is treated
            // as failure.
            var installFieldIndex = await LayerWrapper.FindFieldAsync(layer, rulInfo.InstallYrFld);
            if (installFieldIndex < 0)
                return AssetAnalysisRulRunResult.Failure("Could not find installation year field.");

            // -1 means no grouping. The row loop then skips the group lookup and every asset uses
            // DefaultLife.
            var groupFieldIndex = -1;
            if (!string.IsNullOrEmpty(rulInfo.GroupFld))
            {
                groupFieldIndex = await LayerWrapper.FindFieldAsync(layer, rulInfo.GroupFld);
                if (groupFieldIndex < 0)
                    return AssetAnalysisRulRunResult.Failure("Could not locate asset group field " + rulInfo.GroupFld + " in asset layer.");
            }

            var regInfo = service.AssetRegInfo;
            if (regInfo == null)
                return AssetAnalysisRulRunResult.Failure("Asset registry is not available.");

            var assetIdFieldIndex = await LayerWrapper.FindFieldAsync(layer, regInfo.GetActiveAssetIDField());
            if (assetIdFieldIndex < 0)
                return AssetAnalysisRulRunResult.Failure("Could not locate asset ID field.");

            RowCursor rowCursor;
            // With SelectionOnly, only the selected features are read; otherwise the cursor covers
            // the whole layer.
            if (rulInfo.SelectionOnly)
            {
                var selection = await LayerWrapper.GetSelection(layer);
                if (selection == null)
                    return AssetAnalysisRulRunResult.Failure("Selected asset set is empty or unavailable.");
                rowCursor = await LayerWrapper.Search(selection, true);
            }
            else
            {
                rowCursor = await LayerWrapper.Search(layer);
            }

            if (rowCursor == null)
                return AssetAnalysisRulRunResult.Failure("Active asset layer is empty or unavailable.");

            // The list is filled inside the QueuedTask and read only after it is awaited, so no
            // other thread touches it during the loop.
            var results = new List<RULResult>();
            // QueuedTask.Run runs the lambda on the ArcGIS Pro worker thread, where the layer
            // definition, RowCursor and Row are accessed.
            await QueuedTask.Run(async () =>
            {
                var definition = await LayerWrapper.GetFeatureClassDefinition(layer);
                // The field's type decides whether the installation year is taken from a date or
                // converted as a number.
                var isDateField = definition.GetFields()[installFieldIndex].FieldType == FieldType.Date;

                // The cursor is disposed once the loop ends, and each row is disposed at the end
                // of its own iteration.
                using (rowCursor)
                while (rowCursor.MoveNext())
                {
                    using (var row = rowCursor.Current)
                    {
                    // Rows with an empty asset ID are skipped and produce no result.
                    var assetId = StringHandling.DBObj2Str(row[assetIdFieldIndex]);
                    if (string.IsNullOrEmpty(assetId))
                        continue;

                    int installYear = 0;
                    // For a date field, a null value leaves the year at 0. A numeric field goes
                    // through Convert.ToInt32, which returns 0 for a null reference and rounds a
                    // fractional value to the nearest integer.
                    if (isDateField)
                    {
                        if (row[installFieldIndex] != null)
                            installYear = Convert.ToDateTime(row[installFieldIndex]).Year;
                    }
                    else
                    {
                        installYear = Convert.ToInt32(row[installFieldIndex]);
                    }

                    // A negative year is clamped to 0, and a year of 0 leaves the age at 0.
                    if (installYear < 0)
                        installYear = 0;

                    double age = 0;
                    if (installYear > 0)
                    {
                        // Age is the registry's reference year minus the install year. A reference
                        // year 30 later than the install year gives an age of 30; an install year
                        // after the reference year is clamped to an age of 0.
                        age = regInfo.ReferenceYear - installYear;
                        if (age < 0)
                            age = 0;
                    }

                    // DefaultLife is used unless the row's group value exactly matches an entry in
                    // AssetGroups. If several entries match, the first one wins.
                    double expectancy = rulInfo.DefaultLife;
                    var group = "";

                    if (groupFieldIndex > -1 && rulInfo.AssetGroups != null)
                    {
                        group = StringHandling.DBObj2Str(row[groupFieldIndex]);
                        if (!string.IsNullOrEmpty(group))
                        {
                            var groupInfo = rulInfo.AssetGroups.FirstOrDefault(p => p.Group == group);
                            if (groupInfo != null)
                                expectancy = groupInfo.Expetancy;
                        }
                    }

                    // An asset with no score keeps an LOF of 0. A score found in the dictionary is
                    // clamped to the range 0 to 1.
                    float lof = 0;
                    if (dictResult.Results.TryGetValue(assetId, out var score))
                    {
                        lof = score;
                        if (lof > 1)
                            lof = 1;
                        if (lof < 0)
                            lof = 0;
                    }

                    // Example: expectancy 50 and age 30 give an RUL of 20. An LOF of 0.25 reduces
                    // it to 20 × 0.75 = 15.0, and an LOF of 1 reduces it to 0. The value is
                    // rounded to one decimal only when it is reduced.
                    var rul = expectancy - age;
                    if (rul < 0)
                        rul = 0;

                    if (rul > 0 && lof > 0)
                    {
                        rul *= 1 - lof;
                        rul = Math.Round(rul, 1);
                    }

                    // The stored LOF is rounded to two decimals, but the RUL above was calculated
                    // with the unrounded value.
                    results.Add(new RULResult
                    {
                        AssetId = assetId,
                        Group = group,
                        InstallYear = installYear,
                        Age = age,
                        LOF = (float)Math.Round((double)lof, 2),
                        Expetancy = expectancy,
                        RUL = rul
                    });
                    }
                }
            });

            // An empty result list counts as failure. This includes the case where every row
            // lacked an asset ID.
            if (results.Count < 1)
                return AssetAnalysisRulRunResult.Failure((rulInfo.Name ?? "Remaining Useful Life") + ": RUL results are empty.");

            // Unlike the other runs, nothing is saved to the database here; the results are only
            // attached to rulInfo.
            rulInfo.RULResults = results;
            return AssetAnalysisRulRunResult.Completed(rulInfo, results);
        }

        /// <summary>
        /// Builds a map from asset ID to LOF score. A data source of 0 reads ML prediction scores;
        /// any other value reads the LOF of each result from the service's current risk definition.
        /// If an asset ID appears more than once, the last entry wins.
        /// </summary>
        private static RulLofScoreResult ResolveRulLofScores(AssetService service, RULInfo rulInfo)
        {
            if (rulInfo.LOFDataSource == 0)
            {
                var mlResults = service.GetMLPredictionData(true);
                if (mlResults == null)
                    return RulLofScoreResult.Failure("ML prediction results are empty.");

                var dict = new Dictionary<string, float>();
                foreach (var item in mlResults)
                    dict[item.AssetId] = item.Score;
                return RulLofScoreResult.Completed(dict);
            }

            var riskInfo = service.GetRiskInfo();
            if (riskInfo == null || riskInfo.RiskResults == null)
                return RulLofScoreResult.Failure("Risk results are empty.");

            var riskDict = new Dictionary<string, float>();
            foreach (var item in riskInfo.RiskResults)
                riskDict[item.AssetId] = item.LOF;
            return RulLofScoreResult.Completed(riskDict);
        }

        /// <summary>
        /// The internal result of score resolution. Failure carries an empty dictionary, so Results
        /// is never null for either outcome.
        /// </summary>
        private sealed class RulLofScoreResult
        {
            private RulLofScoreResult(bool success, string message, IReadOnlyDictionary<string, float> results)
            {
                Success = success;
                Message = message;
                Results = results;
            }

            public bool Success { get; }
            public string Message { get; }
            public IReadOnlyDictionary<string, float> Results { get; }

            public static RulLofScoreResult Completed(IReadOnlyDictionary<string, float> results)
            {
                return new RulLofScoreResult(true, string.Empty, results);
            }

            public static RulLofScoreResult Failure(string message)
            {
                return new RulLofScoreResult(false, message, new Dictionary<string, float>());
            }
        }
    }

    /// <summary>
    /// The outcome of a LOF/COF run. On failure, Item is null and Results is an empty list, so
    /// callers should test Success before using Item.
    /// </summary>
    public sealed class AssetAnalysisLofCofRunResult
    {
        private AssetAnalysisLofCofRunResult(bool success, string message, COFItemInfo item, IReadOnlyList<COFResult> results)
        {
            Success = success;
            Message = message;
            Item = item;
            Results = results;
        }

        public bool Success { get; }
        public string Message { get; }
        public COFItemInfo Item { get; }
        public IReadOnlyList<COFResult> Results { get; }

        public static AssetAnalysisLofCofRunResult Completed(COFItemInfo item, IReadOnlyList<COFResult> results)
        {
            return new AssetAnalysisLofCofRunResult(true, "Run completed.", item, results);
        }

        public static AssetAnalysisLofCofRunResult Failure(string message)
        {
            return new AssetAnalysisLofCofRunResult(false, message, null, new List<COFResult>());
        }
    }

    /// <summary>
    /// The outcome of a risk run. Failure gives a null RiskInfo and three empty lists; on success,
    /// LofResults is empty when the LOF side was not used.
    /// </summary>
    public sealed class AssetAnalysisRiskRunResult
    {
        private AssetAnalysisRiskRunResult(bool success, string message, RiskInfo riskInfo, IReadOnlyList<RiskResult> riskResults, IReadOnlyList<RiskResult> lofResults, IReadOnlyList<RiskResult> cofResults)
        {
            Success = success;
            Message = message;
            RiskInfo = riskInfo;
            RiskResults = riskResults;
            LofResults = lofResults;
            CofResults = cofResults;
        }

        public bool Success { get; }
        public string Message { get; }
        public RiskInfo RiskInfo { get; }
        public IReadOnlyList<RiskResult> RiskResults { get; }
        public IReadOnlyList<RiskResult> LofResults { get; }
        public IReadOnlyList<RiskResult> CofResults { get; }

        public static AssetAnalysisRiskRunResult Completed(RiskInfo riskInfo, IReadOnlyList<RiskResult> riskResults, IReadOnlyList<RiskResult> lofResults, IReadOnlyList<RiskResult> cofResults)
        {
            return new AssetAnalysisRiskRunResult(true, "Risk run completed.", riskInfo, riskResults, lofResults, cofResults);
        }

        public static AssetAnalysisRiskRunResult Failure(string message)
        {
            return new AssetAnalysisRiskRunResult(false, message, null, new List<RiskResult>(), new List<RiskResult>(), new List<RiskResult>());
        }
    }

    /// <summary>
    /// The outcome of an R&amp;R Diagram run. Failure gives a null RehabInfo and an empty plan
    /// list.
    /// </summary>
    public sealed class AssetAnalysisRehabRunResult
    {
        private AssetAnalysisRehabRunResult(bool success, string message, RehabInfo rehabInfo, IReadOnlyList<RehabPlan> rehabPlans)
        {
            Success = success;
            Message = message;
            RehabInfo = rehabInfo;
            RehabPlans = rehabPlans;
        }

        public bool Success { get; }
        public string Message { get; }
        public RehabInfo RehabInfo { get; }
        public IReadOnlyList<RehabPlan> RehabPlans { get; }

        public static AssetAnalysisRehabRunResult Completed(RehabInfo rehabInfo, IReadOnlyList<RehabPlan> rehabPlans)
        {
            return new AssetAnalysisRehabRunResult(true, "R&R Diagram run completed.", rehabInfo, rehabPlans);
        }

        public static AssetAnalysisRehabRunResult Failure(string message)
        {
            return new AssetAnalysisRehabRunResult(false, message, null, new List<RehabPlan>());
        }
    }

    /// <summary>
    /// The outcome of a Remaining Useful Life run. Failure gives a null RulInfo and an empty result
    /// list.
    /// </summary>
    public sealed class AssetAnalysisRulRunResult
    {
        private AssetAnalysisRulRunResult(bool success, string message, RULInfo rulInfo, IReadOnlyList<RULResult> rulResults)
        {
            Success = success;
            Message = message;
            RulInfo = rulInfo;
            RulResults = rulResults;
        }

        public bool Success { get; }
        public string Message { get; }
        public RULInfo RulInfo { get; }
        public IReadOnlyList<RULResult> RulResults { get; }

        public static AssetAnalysisRulRunResult Completed(RULInfo rulInfo, IReadOnlyList<RULResult> rulResults)
        {
            return new AssetAnalysisRulRunResult(true, "Remaining Useful Life run completed.", rulInfo, rulResults);
        }

        public static AssetAnalysisRulRunResult Failure(string message)
        {
            return new AssetAnalysisRulRunResult(false, message, null, new List<RULResult>());
        }
    }
}
