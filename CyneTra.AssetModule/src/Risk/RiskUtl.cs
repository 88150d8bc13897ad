/*
 * Collapses LOF/COF results to one per asset, opens the risk sensitivity and grouping dialogs
 * behind an asset license check, runs a risk analysis through the asset service, and builds
 * default numeric classes for COF items. Risk grouping data is loaded by a progress dialog's
 * background worker, which writes into captured locals that are read only after the dialog's
 * ShowDialog returns. The progress helpers share the status of the dialog returned by
 * frmCreateProgressStatus.GetInstance(), and forward a percentage only when it beats the highest
 * reached so far. ResetProgress therefore has to run before a new pass reports low percentages
 * again.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.ArcGISNative;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using TelraTec.Model;
using NetTopologySuite.IO;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Security;
using System.Text.Json;
using System.Threading.Tasks;
using UIArmorDDM;
using Unity.Lifetime;

namespace CyneTra.AssetModule.Risk
{
    public partial class RiskUtl
    {
        /// <summary>
        /// Keeps one result per asset id, matched case-insensitively after trimming, and returns
        /// them sorted by id. Null input, null entries and blank ids add nothing, so null input
        /// gives an empty list.
        /// </summary>
        internal static List<COFResult> CollapseLOFCOFResults(IEnumerable<COFResult> results)
        {
            Dictionary<string, COFResult> dictionary = new Dictionary<string, COFResult>(StringComparer.OrdinalIgnoreCase);

            foreach (COFResult result in results ?? Enumerable.Empty<COFResult>())
            {
                if (result == null || string.IsNullOrWhiteSpace(result.AssetId))
                    continue;

                // The trim is written back onto the caller's object, so " A1" and "a1" share one
                // key and the kept result carries the trimmed id.
                result.AssetId = result.AssetId.Trim();
                // The first result for an id is stored as is; a later one replaces it only when
                // IsPreferredLOFCOFResult says so, so ties keep the earlier result.
                if (!dictionary.TryGetValue(result.AssetId, out COFResult existing) || IsPreferredLOFCOFResult(result, existing))
                {
                    dictionary[result.AssetId] = result;
                }
            }

            return dictionary.Values
                .OrderBy(result => result.AssetId, StringComparer.OrdinalIgnoreCase)
                .ThenBy(result => result.AssetId, StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>
        /// Higher Score wins. On equal scores, the candidate wins only if its Value, as an
        /// invariant-culture string, sorts ordinally before the current one. For example, values 12
        /// and 9 give "12" &lt; "9", so 12 is preferred. Equal strings return false.
        /// </summary>
        private static bool IsPreferredLOFCOFResult(COFResult candidate, COFResult current)
        {
            if (candidate.Score > current.Score)
            {
                return true;
            }

            if (candidate.Score < current.Score)
            {
                return false;
            }

            string candidateValue = Convert.ToString(candidate.Value, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
            string currentValue = Convert.ToString(current.Value, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
            return string.Compare(candidateValue, currentValue, StringComparison.Ordinal) < 0;
        }

        /// <summary>
        /// A null worker counts as not cancelled; when cancellation is pending, e.Cancel is also
        /// set so the worker ends in the cancelled state.
        /// </summary>
        private static bool IsCancellationPending(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker == null || !worker.CancellationPending)
                return false;

            if (e != null)
            {
                e.Cancel = true;
            }

            return true;
        }

        /// <summary>
        /// The message is always updated, but the worker is notified only on a new high. For
        /// example, with 40 reached, reporting 30 changes the text and leaves the bar alone.
        /// </summary>
        private static void ReportProgress(BackgroundWorker worker, string message, int percentComplete)
        {
            if (worker == null)
                return;

            frmCreateProgressStatus pStatusDlg = frmCreateProgressStatus.GetInstance();
            if (pStatusDlg == null || pStatusDlg.StatusInfo == null)
                return;

            pStatusDlg.StatusInfo.Message = message;
            if (percentComplete > pStatusDlg.StatusInfo.HighestPercentageReached)
            {
                pStatusDlg.StatusInfo.HighestPercentageReached = percentComplete;
                worker.ReportProgress(percentComplete);
            }
        }

        /// <summary>
        /// Clears the high-water mark so the next pass's smaller percentages are reported again.
        /// </summary>
        private static void ResetProgress(BackgroundWorker worker)
        {
            if (worker == null)
                return;

            frmCreateProgressStatus pStatusDlg = frmCreateProgressStatus.GetInstance();
            if (pStatusDlg != null && pStatusDlg.StatusInfo != null)
            {
                pStatusDlg.StatusInfo.HighestPercentageReached = 0;
            }
        }

        /// <summary>
        /// The log entry is written after the dialog closes, and only if Init accepted the
        /// sensitivity info and name.
        /// </summary>
        public static void EditRiskSensitivity(string sName)
        {
            if (!AssetModule.IsAssetLicenseEligible())
            {
                ServiceModule.ShowMsg("It requires an AquaTwin Asset license to launch Risk Sensibility.", MessageCategory.Warning);
                return;
            }

            RiskSensibilityInfo pRiskSensibilityInfo = AssetService.GetInstance().GetRiskSensibilityInfo();
            if (pRiskSensibilityInfo == null)
            {
                ServiceModule.ShowMsg("Risk sensibility information is empty.", MessageCategory.Warning);
                return;
            }

            frmEditRiskSensitivity pFrm = new frmEditRiskSensitivity();
            if (pFrm.Init(pRiskSensibilityInfo, sName))
            {
                pFrm.ShowDialog();
                Logger.AddLog(LogArea.Asset, LogAction.Edit, "Risk", sName, "Edit risk sensitivity data.");
            }
        }

        public static void EditRiskGrouping(string sName)
        {
            if (!AssetModule.IsAssetLicenseEligible())
            {
                ServiceModule.ShowMsg("It requires an AquaTwin Asset license to launch Risk Grouping.", MessageCategory.Warning);
                return;
            }

            // Null means the progress dialog failed to initialise; a set ErrorMessage means the
            // load threw.
            RiskGroupingLoadResult pLoadResult = LoadRiskGroupingWithProgress(sName);
            if (pLoadResult == null)
                return;
            if (!string.IsNullOrEmpty(pLoadResult.ErrorMessage))
            {
                ServiceModule.ShowMsg(pLoadResult.ErrorMessage, MessageCategory.Warning);
                return;
            }
            RiskInfo pInfo = pLoadResult.RiskInfo;

            frmEditRiskGrouping pFrm = new frmEditRiskGrouping();
            if (pFrm.Init(pInfo))
            {
                pFrm.ShowDialog();
                Logger.AddLog(LogArea.Asset, LogAction.Edit, "Risk", sName, "Edit risk grouping data.");
            }
        }

        /// <summary>
        /// The DoWork handler is attached before Init and ShowDialog, so the load runs while the
        /// modal dialog is up. A thrown exception is logged and returned as a result holding only
        /// its message, with RiskInfo left null.
        /// </summary>
        private static RiskGroupingLoadResult LoadRiskGroupingWithProgress(string sName)
        {
            var pProgressInfo = new ProgressStatusInfo("Risk Grouping Status")
            {
                Message = "Loading risk grouping...",
                Status = "Reading risk results",
                Cancelable = false,
                ShowPercentage = false
            };

            frmCreateProgressStatus pStatusDlg = new frmCreateProgressStatus();
            RiskGroupingLoadResult pLoadResult = null;
            Exception pLoadException = null;

            pStatusDlg.BackgroundWorker.DoWork += (sender, e) =>
            {
                try
                {
                    pLoadResult = new RiskGroupingLoadResult { RiskInfo = AssetService.GetInstance().GetRiskInfo(sName) };
                }
                catch (Exception ex)
                {
                    pLoadException = ex;
                    Logger.AddLog(LogArea.Asset, LogAction.Edit, "Risk", sName, ex.Message);
                }
            };

            if (!pStatusDlg.Init(pProgressInfo, true))
                return null;

            // pLoadResult and pLoadException are read only after this returns, once the worker has
            // finished.
            pStatusDlg.ShowDialog();

            if (pLoadException != null)
                return new RiskGroupingLoadResult { ErrorMessage = pLoadException.Message };

            return pLoadResult;
        }

        /// <summary>
        /// A missing service returns silently; a missing risk or a failed run shows a message and
        /// skips the log entry.
        /// </summary>
        public static void RunRisk(string sName)
        {
            AssetService pService = AssetService.GetInstance();
            if (pService == null)
                return;

            ServiceModule.ShowMsg($"Running Risk {sName}...");

            RiskInfo pInfo = pService.GetRiskInfo(sName);
            if (pInfo == null)
            {
                ServiceModule.ShowMsg("Could not read data of Risk " + sName);
                return;
            }

            AssetAnalysisRiskRunResult pRunResult = AssetAnalysisRunService.RunRisk(pService, pInfo);
            if (!pRunResult.Success)
            {
                ServiceModule.ShowMsg(pRunResult.Message);
                return;
            }

            Logger.AddLog(LogArea.Asset, LogAction.Run, "Risk", sName, $"Run risk simulation.");
            ServiceModule.ShowMsg("Run was successful.");
        }

        /// <summary>
        /// Items with no classes get five default classes; each is awaited before the next item is
        /// checked.
        /// </summary>
        private static async Task EnforceClassificationAsync(bool bIsWater, List<COFItemInfo> pLOFCOFItems, int nAssetType)
        {
            foreach (var item in pLOFCOFItems)
            {
                if (item.Classes == null || item.Classes.Count == 0)
                {
                    await CreateClassification(bIsWater, item, 5, nAssetType);
                }
            }
        }

        /// <summary>
        /// Builds nClass + 1 classes whose breakers scale from zero to the upper bound, with
        /// integer scores from 0 to 10. For example, min 0, max 50, five classes gives breakers 0,
        /// 10, 20, 30, 40 and 60, with scores 0, 2, 4, 6, 8 and 10. An nClass of zero throws
        /// DivideByZeroException in the integer score division.
        /// </summary>
        public static bool CreateClassification(COFItemInfo pClassifyInfo, double rMin, double rMax, int nClass = 5)
        {
            double rBreaker1 = rMin;
            double rBreaker2 = rMax;
            // A zero-width range is widened by 10. For example, min and max both 5 give breakers
            // 0, 3, 6, 9, 12 and 15.
            if (rMin == rMax)
                rBreaker2 = rMax + 10;

            pClassifyInfo.UniqueValue = false;
            pClassifyInfo.Classes = new List<ClassInfo>();
            for (int i = 0; i <= nClass; i++)
            {
                double rValue = i * rBreaker2 / nClass;
                // Integer division truncates, so three classes give scores 0, 3, 6 and 10.
                int nScore = i * 10 / nClass;
                if (nScore > 10) nScore = 10;
                if (i == nClass)
                    rValue = rBreaker2 + (rMax - rMin) * 0.2;

                pClassifyInfo.Classes.Add(new ClassInfo()
                {
                    ID = pClassifyInfo.ID.ToString(),
                    Breaker = rValue,
                    Label = "<=" + rValue.ToString(),
                    Score = nScore
                });
            }

            return true;
        }
    }
}
