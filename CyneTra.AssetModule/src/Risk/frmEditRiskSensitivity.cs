/*
 * Drives an interactive risk sensitivity study: the user picks a saved risk scenario, moves LOF
 * and COF weight sliders, and sees a bar chart comparing the scenario's stored risk-level
 * distribution with one recomputed in memory from the adjusted weights. Init stores the
 * RiskSensibilityInfo, fills the scenario list and slider ranges, then loads the named scenario on
 * a background worker into m_pRiskInfo, m_pLOFItems and m_pCOFItems. SaveData copies each slider
 * change into the WeightInfo of the selected parameter. RunRisk then turns the
 * adjusted-to-original weight ratios into new per-asset totals, passes them to
 * AssetModule.CalculateRisk, and RefreshChart draws both series. The m_bInit flag silences the
 * list and slider handlers while controls are filled in code, and btnApplyModel_Click separately
 * rescales and saves the stored LOF and COF items themselves.
 */
using CyneTra.Editor;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.Utl;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraCharts;

namespace CyneTra.AssetModule.Risk
{
    public partial class frmEditRiskSensitivity : Form
    {
        /// <summary>
        /// Sensitivity settings handed in through Init and edited in place: per-parameter weights
        /// and enable flags, the active LOF and COF names, chart and slider options, and the
        /// AutoRun switch. Most handlers dereference it without a null check, so Init has to run
        /// before the form is shown.
        /// </summary>
        private RiskSensibilityInfo m_pSenInfo;
        /// <summary>
        /// Scenario currently loaded; its RiskResults are the "Original" chart series, and RunRisk
        /// takes its asset scope (ids and lengths) from them.
        /// </summary>
        private RiskInfo m_pRiskInfo;
        /// <summary>
        /// Only the non-null, enabled LOF items of the scenario, in the order RiskUtl returned
        /// them; that position later decides which LOFn slot a weighted score lands in.
        /// SetRelativeWeights rewrites their RelativeWeight and Enable on every run.
        /// </summary>
        private List<COFItemInfo> m_pLOFItems;
        private List<COFItemInfo> m_pCOFItems;
        /// <summary>
        /// Adjusted results from the latest RunRisk. RunRisk resets it to null first, so after a
        /// failed run the chart shows only the original series and btnRiskDetail_Click refuses to
        /// open.
        /// </summary>
        private List<RiskResult> m_pCalRiskResults = null;
        /// <summary>
        /// Set to true only when the closing prompt is answered Yes and the save call has been
        /// made; callers can read it after the dialog closes.
        /// </summary>
        public bool m_bOK = false;

        bool m_bAbsoluteValue = false;
        /// <summary>
        /// True while controls are being filled in code (Init, and the slider rebuild in
        /// btnOptions_Click); lstRisks_SelectedIndexChanged and SilentRun return at once while it
        /// is set, so those fills start no scenario load and no run.
        /// </summary>
        private bool m_bInit = false;

        /// <summary>
        /// Carries the outcome of the background load back to the UI thread: either ErrorMessage is
        /// set and the data properties are empty, or RiskInfo and both item lists are filled.
        /// </summary>
        private class RiskSensitivityLoadResult
        {
            public RiskInfo RiskInfo { get; set; }
            public List<COFItemInfo> LOFItems { get; set; }
            public List<COFItemInfo> COFItems { get; set; }
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// Only builds the controls; Init must follow before the form is shown.
        /// </summary>
        public frmEditRiskSensitivity()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads a scenario inside a modal progress dialog. Returns null if the dialog cannot be
        /// set up, a result with only ErrorMessage for an empty name, missing data or an exception,
        /// and otherwise a filled result. The worker lambda writes to the captured locals
        /// pLoadResult and pLoadException, which are read only after ShowDialog returns.
        /// </summary>
        private RiskSensitivityLoadResult LoadRiskScenarioWithProgress(string sRiskName)
        {
            // An empty name is rejected before any dialog is opened.
            if (string.IsNullOrEmpty(sRiskName)) return new RiskSensitivityLoadResult() { ErrorMessage = "Risk information is empty." };

            // The progress display is not cancelable and shows no percentage; the Status text is
            // changed step by step inside the worker.
            ProgressStatusInfo pProgressInfo = new ProgressStatusInfo("Risk Sensitivity Status");
            pProgressInfo.Message = "Loading risk sensitivity data...";
            pProgressInfo.Status = "Preparing risk scenario";
            pProgressInfo.Cancelable = false;
            pProgressInfo.ShowPercentage = false;

            frmCreateProgressStatus pForm = new frmCreateProgressStatus();
            RiskSensitivityLoadResult pLoadResult = null;
            Exception pLoadException = null;

            // Runs on the BackgroundWorker thread; it touches no control and only fills the
            // captured locals.
            pForm.BackgroundWorker.DoWork += (sender, e) =>
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                // The worker and its event args are attached to the progress info before the first
                // progress report.
                pProgressInfo.Worker = worker;
                pProgressInfo.WorkEventArgs = e;

                worker?.ReportProgress(10);
                try
                {
                    pProgressInfo.Status = "Loading risk scenario";
                    worker?.ReportProgress(15);

                    // Three checks in order: unknown scenario, no stored results, then no LOF and
                    // no COF names. Each one stores an error result and returns from the lambda,
                    // which also skips the final 95% report.
                    RiskInfo pRiskInfo = AssetService.GetInstance().GetRiskInfo(sRiskName);
                    if (pRiskInfo == null)
                    {
                        pLoadResult = new RiskSensitivityLoadResult() { ErrorMessage = "Risk " + sRiskName + " is empty." };
                        return;
                    }

                    if (pRiskInfo.RiskResults == null || pRiskInfo.RiskResults.Count < 1)
                    {
                        pLoadResult = new RiskSensitivityLoadResult() { ErrorMessage = "Risk " + sRiskName + "'s results are empty." };
                        return;
                    }

                    // The load fails only when both lists are empty; a scenario with only LOF or
                    // only COF names continues with one empty item list.
                    if ((pRiskInfo.LOFList == null || pRiskInfo.LOFList.Count < 1) && (pRiskInfo.COFList == null || pRiskInfo.COFList.Count < 1))
                    {
                        pLoadResult = new RiskSensitivityLoadResult() { ErrorMessage = "Risk " + sRiskName + "'s LOF and COF information is empty." };
                        return;
                    }

                    pProgressInfo.Status = "Loading LOF results";
                    worker?.ReportProgress(35);
                    // GetLOFCOFInfoList is called with true for the LOF side and false for the COF
                    // side. Null and disabled items are dropped here, and a null list becomes an
                    // empty one, so later code counts positions among enabled items only.
                    List<COFItemInfo> pLOFItems = RiskUtl.GetLOFCOFInfoList(true, pRiskInfo.LOFList)?.Where(p => p != null && p.Enable).ToList() ?? new List<COFItemInfo>();

                    pProgressInfo.Status = "Loading COF results";
                    worker?.ReportProgress(70);
                    List<COFItemInfo> pCOFItems = RiskUtl.GetLOFCOFInfoList(false, pRiskInfo.COFList)?.Where(p => p != null && p.Enable).ToList() ?? new List<COFItemInfo>();

                    pLoadResult = new RiskSensitivityLoadResult()
                    {
                        RiskInfo = pRiskInfo,
                        LOFItems = pLOFItems,
                        COFItems = pCOFItems
                    };
                }
                catch (Exception ex)
                {
                    // The exception is kept rather than shown here; after the dialog closes it is
                    // turned into an error result, and the 95% report below still runs.
                    pLoadException = ex;
                }

                pProgressInfo.Status = "Preparing sensitivity analysis";
                worker?.ReportProgress(95);
            };

            // A failed dialog setup returns null, which SetRiskScenario reports as "Risk
            // information is empty."
            if (!pForm.Init(pProgressInfo, true)) return null;

            pForm.ShowDialog();

            // A captured exception wins over any partial result the worker may have stored.
            if (pLoadException != null)
            {
                return new RiskSensitivityLoadResult() { ErrorMessage = pLoadException.Message };
            }

            return pLoadResult;
        }

        /// <summary>
        /// Applies a load result: reports and returns false on a null result or an error message,
        /// stores the scenario and both item lists in the fields, then needs at least one non-empty
        /// item list and a successful m_pSenInfo.SetWeights before ReadData refills the parameter
        /// lists. The fields are replaced before the later checks, so a false return from those
        /// checks still leaves the new scenario in place.
        /// </summary>
        private bool SetRiskScenario(RiskSensitivityLoadResult pLoadResult)
        {
            if (pLoadResult == null)
            {
                ServiceModule.ShowMsg("Risk information is empty.", Core.Common.MessageCategory.Critical, null);
                return false;
            }

            if (!string.IsNullOrEmpty(pLoadResult.ErrorMessage))
            {
                ServiceModule.ShowMsg(pLoadResult.ErrorMessage, Core.Common.MessageCategory.Critical, null);
                return false;
            }

            m_pRiskInfo = pLoadResult.RiskInfo;
            m_pLOFItems = pLoadResult.LOFItems;
            m_pCOFItems = pLoadResult.COFItems;

            if ((m_pLOFItems == null || m_pLOFItems.Count < 1) && (m_pCOFItems == null || m_pCOFItems.Count < 1))
            {
                ServiceModule.ShowMsg("Could not retrieve LOF and COF information.", Core.Common.MessageCategory.Critical, null);
                return false;
            }

            // SetWeights receives both item lists; a false return stops here, before the parameter
            // lists are refilled.
            if (!m_pSenInfo.SetWeights(m_pLOFItems, m_pCOFItems))
            {
                ServiceModule.ShowMsg("Could not retrieve weighting information.", Core.Common.MessageCategory.Critical, null);
                return false;
            }

            ReadData();
            return true;
        }

        private bool SetRiskScenario(string sRiskName)
        {
            // Composes the progress-dialog load with the checks and field updates of the other
            // overload.
            return SetRiskScenario(LoadRiskScenarioWithProgress(sRiskName));
        }

        /// <summary>
        /// Set data to be displayed.
        /// </summary>
        /// <param name="pSenInfo"></param>
        /// <param name="sRiskName"></param>
        /// <returns></returns>
        public bool Init(RiskSensibilityInfo pSenInfo, string sRiskName)
        {
            // Order matters: m_bInit is raised first so that selections and slider values set
            // while filling controls neither load a scenario nor run. InitControls must succeed
            // before the named scenario is loaded. The flag is cleared before SilentRun(true),
            // which skips the change test and runs when AutoRun is on.
            m_bInit = true;

            m_pSenInfo = pSenInfo;

            bool bOK = InitControls();

            if (bOK) bOK = SetRiskScenario(sRiskName);

            m_bInit = false;

            SilentRun(true);
            return bOK;
        }

        /// <summary>
        /// Init track controls.
        /// </summary>
        private void InitTrackControls()
        {
            // Maps the option limits onto the integer slider scale by multiplying by 100 and
            // truncating. Example: MinLOFLimit 0.5 and MaxLOFLimit 2.0 give a range of 50 to 200
            // with end labels "0.5" and "2". The designer's -100 to 100 range is replaced here.
            RiskSensibilityOption pOption = m_pSenInfo.Options;

            //LOF
            int nMaxV = (int)(pOption.MaxLOFLimit * 100);
            int nMinV = (int)(pOption.MinLOFLimit * 100);
            // A minimum that truncates to 0 becomes 1, so the slider cannot reach a zero weight.
            // Example: 0.005 × 100 = 0.5, which truncates to 0 and becomes 1 (0.01).
            if (nMinV == 0) nMinV = 1;

            // Both sliders start at 100, which stands for a weight of 1.0. Setting Value can raise
            // trackLOF_EditValueChanged; both callers hold m_bInit, so the SilentRun inside that
            // handler returns.
            double rV = 1.0f;
            int nV = (int)(rV * 100);

            trackLOF.Properties.Minimum = nMinV;
            trackLOF.Properties.Maximum = nMaxV;
            trackLOF.Value = nV;
            // A tick every 10 steps marks each 0.1 of weight.
            trackLOF.Properties.TickFrequency = 10;
            trackLOF.Properties.TickStyle = TickStyle.BottomRight;
            trackLOF.Properties.ShowLabels = true;

            trackLOF.Properties.Labels.Clear();
            // The labels show the raw option values at the two ends of the slider, not the
            // truncated integers.
            trackLOF.Properties.Labels.Add(new DevExpress.XtraEditors.Repository.TrackBarLabel(pOption.MinLOFLimit.ToString(), nMinV));
            trackLOF.Properties.Labels.Add(new DevExpress.XtraEditors.Repository.TrackBarLabel(pOption.MaxLOFLimit.ToString(), nMaxV));

            //COF
            nMaxV = (int)(pOption.MaxCOFLimit * 100);
            // Same mapping and zero-minimum rule as the LOF slider, using the COF limits.
            nMinV = (int)(pOption.MinCOFLimit * 100);
            if (nMinV == 0) nMinV = 1;

            rV = 1.0f;
            nV = (int)(rV * 100);

            trackCOF.Properties.Minimum = nMinV;
            trackCOF.Properties.Maximum = nMaxV;
            trackCOF.Value = nV;
            trackCOF.Properties.TickFrequency = 10;
            trackCOF.Properties.TickStyle = TickStyle.BottomRight;
            trackCOF.Properties.ShowLabels = true;

            trackCOF.Properties.Labels.Clear();
            trackCOF.Properties.Labels.Add(new DevExpress.XtraEditors.Repository.TrackBarLabel(pOption.MinCOFLimit.ToString(), nMinV));
            trackCOF.Properties.Labels.Add(new DevExpress.XtraEditors.Repository.TrackBarLabel(pOption.MaxCOFLimit.ToString(), nMaxV));
        }

        /// <summary>
        /// Intialize controls.
        /// </summary>
        /// <returns></returns>
        private bool InitControls()
        {
            // Fills lstRisks with the risk analysis files of the active asset type, showing each
            // path's file name without extension. These names are what the list handler later
            // passes to GetRiskInfo. Returns false, without setting up the sliders, when there is
            // no registration or no scenario.
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return false;

            int t = pAssetRegInfo.GetActiveAssetType();

            lstRisks.Items.Clear();

            string[] sAnalysisNames = AssetService.GetInstance().GetAssetAnalysisFiles(t, Core.Info.AssetNameType.Risk);
            if (sAnalysisNames != null && sAnalysisNames.Length > 0)
            {
                foreach (var v in sAnalysisNames)
                {
                    string sName = Path.GetFileNameWithoutExtension(v);
                    // Entries with no usable file name are skipped.
                    if (string.IsNullOrEmpty(sName)) continue;

                    string s = sName;
                    lstRisks.Items.Add(s);
                }
            }

            // An empty scenario list is treated as fatal, and the message is shown here.
            if (lstRisks.Items.Count < 1)
            {
                ServiceModule.ShowMsg("No risk scenarios found.", Core.Common.MessageCategory.Critical, null);
                return false;
            }

            //Create track controls.
            InitTrackControls();

            return true;
        }

        /// <summary>
        /// Read data to controls.
        /// </summary>
        /// <returns></returns>
        private bool ReadData()
        {
            // If this selection raises the list's change event, the handler returns, either
            // because m_bInit is set or because the name equals m_pRiskInfo.Name.
            WinControl.SelectListItem(lstRisks, m_pRiskInfo.Name);

            lstLOFParameter.Items.Clear();
            // Parameter names come from the weights in m_pSenInfo, not from the item lists; later
            // code ties weights to items by matching Name.
            if (m_pSenInfo.LOFWeights != null)
            {
                foreach (WeightInfo p in m_pSenInfo.LOFWeights)
                {
                    string s = p.Name;
                    lstLOFParameter.Items.Add(s);
                }
            }
            // Restoring the stored active name can raise lstLOFParameter_SelectedIndexChanged,
            // which loads the slider and checkbox from that parameter's weight.
            WinControl.SelectListItem(lstLOFParameter, m_pSenInfo.ActiveLOF);

            lstCOFParameter.Items.Clear();
            if (m_pSenInfo.COFWeights != null)
            {
                foreach (WeightInfo p in m_pSenInfo.COFWeights)
                {
                    string s = p.Name;
                    lstCOFParameter.Items.Add(s);
                }
            }
            WinControl.SelectListItem(lstCOFParameter, m_pSenInfo.ActiveCOF);

            return true;
        }

        private bool SaveData()
        {
            // Returns false only when no settings object exists; the slider state is copied into
            // the selected weight, so callers run it before RunRisk, whose SetRelativeWeights
            // reads those weights.
            if (m_pSenInfo == null) return false;

            RiskSensibilityInfo pSenInfo = m_pSenInfo;

            // The active name is overwritten before the lookup. Only the weight whose name matches
            // the current selection receives the slider value (for example 125 becomes 1.25);
            // every other weight keeps its stored value.
            pSenInfo.ActiveLOF = WinControl.GetSelectedItem(lstLOFParameter);
            if (!string.IsNullOrEmpty(pSenInfo.ActiveLOF) && pSenInfo.LOFWeights != null)
            {
                WeightInfo pInfo = pSenInfo.LOFWeights.FirstOrDefault(p => p.Name == pSenInfo.ActiveLOF);
                if (pInfo != null)
                {
                        pInfo.Weight = trackLOF.Value / 100.0;
                        pInfo.Enable = chkLOF.Checked;
                }
            }

            // Same copy for the COF side, using the COF list selection, slider and checkbox.
            pSenInfo.ActiveCOF = WinControl.GetSelectedItem(lstCOFParameter);
            if (!string.IsNullOrEmpty(pSenInfo.ActiveCOF) && pSenInfo.COFWeights != null)
            {
                WeightInfo pInfo = pSenInfo.COFWeights.FirstOrDefault(p => p.Name == pSenInfo.ActiveCOF);
                if (pInfo != null)
                {
                        pInfo.Weight = trackCOF.Value / 100.0;
                        pInfo.Enable = chkCOF.Checked;
                }
            }

            return true;
        }

        /// <summary>
        /// Form closing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmEditMSXModel_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Yes copies the slider state into m_pSenInfo and writes it through
            // SaveRiskSensibilityInfo; No closes without saving; Cancel keeps the form open.
            DialogResult dResult = MessageBox.Show("Do you want to save risk sensibility data to DB?", "Risk", MessageBoxButtons.YesNoCancel);
            if (dResult == System.Windows.Forms.DialogResult.Yes)
            {
                if (!SaveData()) e.Cancel = true;

                //Save data.
                AssetService.GetInstance().SaveRiskSensibilityInfo(m_pSenInfo);
                m_bOK = true;
            }
            else if (dResult == System.Windows.Forms.DialogResult.Cancel)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Combobox type change.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Get risk summary information.
        /// </summary>
        /// <param name="pRiskResults"></param>
        /// <param name="bByLength"></param>
        /// <param name="bUSUnit"></param>
        /// <returns></returns>
        private List<DataPoint> GetRiskSummaryArray(List<RiskResult> pRiskResults, bool bByLength, bool bUSUnit)
        {
            // Builds five bars in the fixed order Negligible, Low, Medium, High, Extreme, or
            // returns null for a null or empty list so that the caller adds no series. It measures
            // by summed length when bByLength is set and the total length is positive; otherwise,
            // including a zero total, it counts results.
            if (pRiskResults == null) return null;
            int nAssets = pRiskResults.Count;
            if (nAssets < 1) return null;

            //Calculate total length.
            double rTotalLength = 0;
            if (bByLength)
            {
                rTotalLength = pRiskResults.Sum(p => p.Length);
            }

            List<DataPoint> pList = new List<DataPoint>();

            // Length mode. Example: a total of 10000 with 2500 at High gives a percentage of 25
            // and a value of 2.5 in metric units, or 2500 / 5280 ≈ 0.47 in US units.
            if (bByLength && rTotalLength > 0)
            {
                //Negligible
                {
                    double sum = pRiskResults.Where(p => p.RiskLevel == Core.Common.RiskLevel.Negligible).Sum(p => p.Length);

                    // The share is taken before unit conversion, so it does not depend on the unit
                    // chosen.
                    double per = 100 * sum / rTotalLength;
                    per = Math.Round(per, 2);

                    // Divides by 5280 under US units and by 1000 otherwise, to match the Miles or
                    // Kilometers title that RefreshChart puts on the axis; both values are rounded
                    // to two places.
                    if (bUSUnit)
                        sum = Math.Round(sum / 5280.0f, 2);
                    else
                        sum = Math.Round(sum / 1000.0f, 2);                 

                    pList.Add(new DataPoint() { Argument = "Negligible", Value = sum, Percentage = per });
                }

                //Low
                {
                    double sum = pRiskResults.Where(p => p.RiskLevel == Core.Common.RiskLevel.Low).Sum(p => p.Length);

                    double per = 100 * sum / rTotalLength;
                    per = Math.Round(per, 2);

                    if (bUSUnit)
                        sum = Math.Round(sum / 5280.0f, 2);
                    else
                        sum = Math.Round(sum / 1000.0f, 2);                 

                    pList.Add(new DataPoint() { Argument = "Low", Value = sum, Percentage = per });
                }

                //Medium
                {
                    double sum = pRiskResults.Where(p => p.RiskLevel == Core.Common.RiskLevel.Medium).Sum(p => p.Length);

                    double per = 100 * sum / rTotalLength;
                    per = Math.Round(per, 2);

                    if (bUSUnit)
                        sum = Math.Round(sum / 5280.0f, 2);
                    else
                        sum = Math.Round(sum / 1000.0f, 2);                 

                    pList.Add(new DataPoint() { Argument = "Medium", Value = sum, Percentage = per });
                }

                //High
                {
                    double sum = pRiskResults.Where(p => p.RiskLevel == Core.Common.RiskLevel.High).Sum(p => p.Length);

                    double per = 100 * sum / rTotalLength;
                    per = Math.Round(per, 2);

                    if (bUSUnit)
                        sum = Math.Round(sum / 5280.0f, 2);
                    else
                        sum = Math.Round(sum / 1000.0f, 2);                 

                    pList.Add(new DataPoint() { Argument = "High", Value = sum, Percentage = per });
                }

                //Extreme
                {
                    double sum = pRiskResults.Where(p => p.RiskLevel == Core.Common.RiskLevel.Extreme).Sum(p => p.Length);

                    double per = 100 * sum / rTotalLength;
                    per = Math.Round(per, 2);

                    if (bUSUnit)
                        sum = Math.Round(sum / 5280.0f, 2);
                    else
                        sum = Math.Round(sum / 1000.0f, 2);                 

                    pList.Add(new DataPoint() { Argument = "Extreme", Value = sum, Percentage = per });
                }
            }
            else
            {
                //Negligible
                {
                    int nCount = pRiskResults.Count(p => p.RiskLevel == Core.Common.RiskLevel.Negligible);
                    // The 100.0 literal forces floating-point division. Example: 1 result out of 3
                    // gives 33.33 rather than an integer-truncated share.
                    double per = 100.0 * nCount / nAssets;
                    per = Math.Round(per, 2);

                    pList.Add(new DataPoint() { Argument = "Negligible", Value = nCount, Percentage = per });
                }

                //Low
                {
                    int nCount = pRiskResults.Count(p => p.RiskLevel == Core.Common.RiskLevel.Low);
                    double per = 100.0 * nCount / nAssets;
                    per = Math.Round(per, 2);

                    pList.Add(new DataPoint() { Argument = "Low", Value = nCount, Percentage = per });
                }

                //Medium
                {
                    int nCount = pRiskResults.Count(p => p.RiskLevel == Core.Common.RiskLevel.Medium);
                    double per = 100.0 * nCount / nAssets;
                    per = Math.Round(per, 2);

                    pList.Add(new DataPoint() { Argument = "Medium", Value = nCount, Percentage = per });
                }

                //High
                {
                    int nCount = pRiskResults.Count(p => p.RiskLevel == Core.Common.RiskLevel.High);
                    double per = 100.0 * nCount / nAssets;
                    per = Math.Round(per, 2);

                    pList.Add(new DataPoint() { Argument = "High", Value = nCount, Percentage = per });
                }

                //Extreme
                {
                    int nCount = pRiskResults.Count(p => p.RiskLevel == Core.Common.RiskLevel.Extreme);
                    double per = 100.0 * nCount / nAssets;
                    per = Math.Round(per, 2);

                    pList.Add(new DataPoint() { Argument = "Extreme", Value = nCount, Percentage = per });
                }
            }

            return pList;
        }

        /// <summary>
        /// Refresh chart.
        /// </summary>
        /// <param name="bSetRange"></param>
        /// <param name="rMax"></param>
        /// <param name="rMin"></param>
        private void RefreshChart(bool bSetRange = false, double rMax = 0, double rMin = 0)
        {
            // Series are cleared first, so any early return leaves an empty chart. Draws the
            // stored results as "(Original)" and, when a run has produced them, m_pCalRiskResults
            // as "(Adjusted)". The Y axis gets an explicit range when bSetRange is true and
            // automatic scaling otherwise.
            chart.Series.Clear();

            if (m_pRiskInfo == null || m_pSenInfo == null) return;

            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return;

            string sUnit = "Pipes";

            // The unit is the active asset type name with "s" appended, for example "Main" becomes
            // "Mains"; an empty name is left as is.
            sUnit = pAssetRegInfo.GetActiveAssetTypeName();
            if (!string.IsNullOrEmpty(sUnit)) sUnit = sUnit + "s";

            bool bComputeLength = false;

            // Length mode needs both the SummaryByLength option and one particular asset type
            // code, and the code differs between water and other registrations. In every other
            // case bars count assets.
            if (m_pSenInfo.Options.SummaryByLength)
            {
                if (pAssetRegInfo.IsWater())
                {
                    bComputeLength = (pAssetRegInfo.GetActiveAssetType() == 5);
                }
                else
                {
                    bComputeLength = (pAssetRegInfo.GetActiveAssetType() == 8);
                }
            }

            string s = "Number of " + sUnit;

            // The same US-unit flag chooses the axis title here and the divisor in
            // GetRiskSummaryArray.
            bool bUSUnit = pAssetRegInfo.DefaultAssetUnitType == Core.Info.AssetUnitType.US;

            if (bComputeLength)
            {
                if (bUSUnit)
                    s = "Miles";
                else
                    s = "Kilometers";
            }

            //Risk level.
            List<DataPoint> pList = GetRiskSummaryArray(m_pRiskInfo.RiskResults, bComputeLength, bUSUnit);
            if (pList != null && pList.Count > 0)
            {
                // The series binds to DataPoint through the property names "Argument" (bar
                // category) and "Value" (bar height).
                Series pSeries = new Series(m_pRiskInfo.Name + " (Original)", ViewType.Bar);
                pSeries.DataSource = pList;
                chart.Series.Add(pSeries);

                // Assign active members (x-values) and value members (y-values) to the series.
                pSeries.ArgumentDataMember = "Argument";
                pSeries.ValueDataMembers.AddRange(new string[] { "Value" });

                // The label pattern reads DataPoint.Percentage, so a bar whose height is a count
                // or a length still shows its share, for example "15%".
                if (m_pSenInfo.Options.LabelPercentage)
                {
                    pSeries.LabelsVisibility = DevExpress.Utils.DefaultBoolean.True;

                    BarSeriesLabel barLabel = pSeries.Label as BarSeriesLabel;
                    if (barLabel != null)
                    {
                        barLabel.Position = DevExpress.XtraCharts.BarSeriesLabelPosition.Top;
                        barLabel.TextPattern = "{Percentage}%";
                        barLabel.TextOrientation = DevExpress.XtraCharts.TextOrientation.Horizontal;
                    }
                }
            }

            List<DataPoint> pList1 = GetRiskSummaryArray(m_pCalRiskResults, bComputeLength, bUSUnit);
            if (pList1 != null && pList1.Count > 0)
            {
                // Built exactly like the original series, so the two bars of each risk level sit
                // side by side.
                Series pSeries = new Series(m_pRiskInfo.Name + " (Adjusted)", ViewType.Bar);
                pSeries.DataSource = pList1;
                chart.Series.Add(pSeries);

                // Assign active members (x-values) and value members (y-values) to the series.
                pSeries.ArgumentDataMember = "Argument";
                pSeries.ValueDataMembers.AddRange(new string[] { "Value" });

                if (m_pSenInfo.Options.LabelPercentage)
                {
                    pSeries.LabelsVisibility = DevExpress.Utils.DefaultBoolean.True;

                    BarSeriesLabel barLabel = pSeries.Label as BarSeriesLabel;
                    if (barLabel != null)
                    {
                        barLabel.Position = DevExpress.XtraCharts.BarSeriesLabelPosition.Top;
                        barLabel.TextPattern = "{Percentage}%";
                        barLabel.TextOrientation = DevExpress.XtraCharts.TextOrientation.Horizontal;
                    }
                }
            }

            // Axis setup runs only when a series was added, since it casts chart.Diagram to
            // XYDiagram.
            if (chart.Series.Count < 1) return;

            XYDiagram d = (XYDiagram)chart.Diagram;
            d.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            d.AxisX.Title.Alignment = StringAlignment.Center;
            d.AxisX.Title.Text = "Risk Levels";

            d.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            d.AxisY.Title.Alignment = StringAlignment.Center;
            d.AxisY.Title.Text = s;
            // Lets the automatic range start above zero instead of forcing zero into view.
            d.AxisY.WholeRange.AlwaysShowZeroLevel = false;

            if (bSetRange)
            {
                d.AxisY.WholeRange.MaxValue = rMax;
                d.AxisY.WholeRange.MinValue = rMin;
            }
            else
            {
                d.AxisY.WholeRange.Auto = true;
            }

            d.EnableAxisXZooming = true;
        }

        /// <summary>
        /// Risk change.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lstRisks_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignored while m_bInit is set, when the list is empty or has no selection, and when
            // the chosen name is already loaded. Any other selection loads that scenario and then
            // forces a run through SilentRun(true).
            if (m_bInit) return;
            if (lstRisks.Items.Count < 1) return;
            if (lstRisks.SelectedItem == null) return;
            string sRiskName = lstRisks.SelectedItem.ToString();
            if (string.IsNullOrEmpty(sRiskName)) return;

            // This guard keeps a reselection of the current scenario, such as the one made by
            // ReadData, from loading it again.
            if (m_pRiskInfo != null && m_pRiskInfo.Name == sRiskName)
            {
                return;
            }

            SetRiskScenario(sRiskName);

            SilentRun(true);
        }

        /// <summary>
        /// Re-run total lof and cof.
        /// </summary>
        /// <param name="pLOFCOFItems"></param>
        /// <returns></returns>
        private List<RiskResult> RerunTotalLOFCOF(Dictionary<string, double> pAssetDict, List<COFItemInfo> pLOFCOFItems, RiskInfo pRiskInfo, bool bIsLOF = false, bool bUsePeakValue = false)
        {
            // Builds one RiskResult per asset in pAssetDict, carrying the asset id and length. For
            // each enabled item it multiplies the item's stored score for that asset by
            // RelativeWeight, adds it to or takes the maximum with TotalLOF or COF, and writes it
            // into the slot LOFn or COFn, where n is the item's 1-based position in the list.
            // Example: scores 3 and 4 with relative weights 1.5 and 1 give 4.5 + 4 = 8.5 when
            // summing, and 4.5 in peak mode.
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            // Returns null when there is no registration or the list is empty; callers only pass
            // non-empty lists.
            if (pAssetRegInfo == null) return null;

            List<RiskResult> pRiskResults = new List<RiskResult>();

            int nItems = pLOFCOFItems.Count;
            if (!(nItems > 0)) return null;

            try
            {
                //Create results dictionaries.
                Dictionary<string, COFResult>[] pPropertiesArray = new Dictionary<string, COFResult>[nItems];
                // One score dictionary per item, keyed by asset id, is built once before the asset
                // loop. Null or disabled items leave a null entry, which the inner loop skips.
                for (int i = 0; i < pLOFCOFItems.Count; i++)
                {
                    if (pLOFCOFItems[i] == null || !pLOFCOFItems[i].Enable) continue;

                    pPropertiesArray[i] = pLOFCOFItems[i].GetResultDict();
                }

                //Create results by assets.
                foreach (var v in pAssetDict)
                {
                    string sAssetId = v.Key;
                    // Assets with an empty id get no result row.
                    if (string.IsNullOrEmpty(sAssetId)) continue;
                    double rLength = v.Value;

                    RiskResult pInfo = new RiskResult();
                    pInfo.AssetId = sAssetId;
                    pInfo.Length = rLength;

                    // i is 1-based so that it matches the case labels of the slot switches below.
                    for (int i = 1; i <= pLOFCOFItems.Count; i++)
                    {
                        COFItemInfo pItem = pLOFCOFItems[i - 1];
                        if (pItem == null || !pItem.Enable) continue;

                        float rScore = 0;
                        // RelativeWeight was set by SetRelativeWeights just before this call.
                        float rWeight = pItem.RelativeWeight;

                        // An asset that is missing from an item's dictionary scores 0 for that
                        // item.
                        if (pPropertiesArray[i - 1] != null)
                        {
                            if (pPropertiesArray[i - 1].ContainsKey(pInfo.AssetId))
                            {
                                rScore = pPropertiesArray[i - 1][pInfo.AssetId].Score;
                            }
                        }
                        rScore = rScore * rWeight;

                        if (bIsLOF)
                        {
                            if (bUsePeakValue)
                            {
                                // Peak mode keeps the largest weighted score seen so far for the
                                // asset.
                                if (pInfo.TotalLOF < rScore) pInfo.TotalLOF = rScore; 
                            }
                            else
                            {
                                pInfo.TotalLOF = pInfo.TotalLOF + rScore;
                            }
                        }
                        else
                        {
                            if (bUsePeakValue)
                            {
                                if (pInfo.COF < rScore) pInfo.COF = rScore;
                            }
                            else
                            {
                                pInfo.COF = pInfo.COF + rScore;
                            }
                        }

                        // Items beyond position 40 on the LOF side, or 60 on the COF side, match
                        // no case: they count toward the total but fill no slot.
                        if (bIsLOF)
                        {
                            switch (i)
                            {
                                case 1:
                                    pInfo.LOF1 = rScore;
                                    break;
                                case 2:
                                    pInfo.LOF2 = rScore;
                                    break;
                                case 3:
                                    pInfo.LOF3 = rScore;
                                    break;
                                case 4:
                                    pInfo.LOF4 = rScore;
                                    break;
                                case 5:
                                    pInfo.LOF5 = rScore;
                                    break;
                                case 6:
                                    pInfo.LOF6 = rScore;
                                    break;
                                case 7:
                                    pInfo.LOF7 = rScore;
                                    break;
                                case 8:
                                    pInfo.LOF8 = rScore;
                                    break;
                                case 9:
                                    pInfo.LOF9 = rScore;
                                    break;
                                case 10:
                                    pInfo.LOF10 = rScore;
                                    break;
                                case 11:
                                    pInfo.LOF11 = rScore;
                                    break;
                                case 12:
                                    pInfo.LOF12 = rScore;
                                    break;
                                case 13:
                                    pInfo.LOF13 = rScore;
                                    break;
                                case 14:
                                    pInfo.LOF14 = rScore;
                                    break;
                                case 15:
                                    pInfo.LOF15 = rScore;
                                    break;
                                case 16:
                                    pInfo.LOF16 = rScore;
                                    break;
                                case 17:
                                    pInfo.LOF17 = rScore;
                                    break;
                                case 18:
                                    pInfo.LOF18 = rScore;
                                    break;
                                case 19:
                                    pInfo.LOF19 = rScore;
                                    break;
                                case 20:
                                    pInfo.LOF20 = rScore;
                                    break;
                                case 21:
                                    pInfo.LOF21 = rScore;
                                    break;
                                case 22:
                                    pInfo.LOF22 = rScore;
                                    break;
                                case 23:
                                    pInfo.LOF23 = rScore;
                                    break;
                                case 24:
                                    pInfo.LOF24 = rScore;
                                    break;
                                case 25:
                                    pInfo.LOF25 = rScore;
                                    break;
                                case 26:
                                    pInfo.LOF26 = rScore;
                                    break;
                                case 27:
                                    pInfo.LOF27 = rScore;
                                    break;
                                case 28:
                                    pInfo.LOF28 = rScore;
                                    break;
                                case 29:
                                    pInfo.LOF29 = rScore;
                                    break;
                                case 30:
                                    pInfo.LOF30 = rScore;
                                    break;
                                case 31:
                                    pInfo.LOF31 = rScore;
                                    break;
                                case 32:
                                    pInfo.LOF32 = rScore;
                                    break;
                                case 33:
                                    pInfo.LOF33 = rScore;
                                    break;
                                case 34:
                                    pInfo.LOF34 = rScore;
                                    break;
                                case 35:
                                    pInfo.LOF35 = rScore;
                                    break;
                                case 36:
                                    pInfo.LOF36 = rScore;
                                    break;
                                case 37:
                                    pInfo.LOF37 = rScore;
                                    break;
                                case 38:
                                    pInfo.LOF38 = rScore;
                                    break;
                                case 39:
                                    pInfo.LOF39 = rScore;
                                    break;
                                case 40:
                                    pInfo.LOF40 = rScore;
                                    break;
                            }
                        }
                        else
                        {
                            switch (i)
                            {
                                case 1:
                                    pInfo.COF1 = rScore;
                                    break;
                                case 2:
                                    pInfo.COF2 = rScore;
                                    break;
                                case 3:
                                    pInfo.COF3 = rScore;
                                    break;
                                case 4:
                                    pInfo.COF4 = rScore;
                                    break;
                                case 5:
                                    pInfo.COF5 = rScore;
                                    break;
                                case 6:
                                    pInfo.COF6 = rScore;
                                    break;
                                case 7:
                                    pInfo.COF7 = rScore;
                                    break;
                                case 8:
                                    pInfo.COF8 = rScore;
                                    break;
                                case 9:
                                    pInfo.COF9 = rScore;
                                    break;
                                case 10:
                                    pInfo.COF10 = rScore;
                                    break;
                                case 11:
                                    pInfo.COF11 = rScore;
                                    break;
                                case 12:
                                    pInfo.COF12 = rScore;
                                    break;
                                case 13:
                                    pInfo.COF13 = rScore;
                                    break;
                                case 14:
                                    pInfo.COF14 = rScore;
                                    break;
                                case 15:
                                    pInfo.COF15 = rScore;
                                    break;
                                case 16:
                                    pInfo.COF16 = rScore;
                                    break;
                                case 17:
                                    pInfo.COF17 = rScore;
                                    break;
                                case 18:
                                    pInfo.COF18 = rScore;
                                    break;
                                case 19:
                                    pInfo.COF19 = rScore;
                                    break;
                                case 20:
                                    pInfo.COF20 = rScore;
                                    break;
                                case 21:
                                    pInfo.COF21 = rScore;
                                    break;
                                case 22:
                                    pInfo.COF22 = rScore;
                                    break;
                                case 23:
                                    pInfo.COF23 = rScore;
                                    break;
                                case 24:
                                    pInfo.COF24 = rScore;
                                    break;
                                case 25:
                                    pInfo.COF25 = rScore;
                                    break;
                                case 26:
                                    pInfo.COF26 = rScore;
                                    break;
                                case 27:
                                    pInfo.COF27 = rScore;
                                    break;
                                case 28:
                                    pInfo.COF28 = rScore;
                                    break;
                                case 29:
                                    pInfo.COF29 = rScore;
                                    break;
                                case 30:
                                    pInfo.COF30 = rScore;
                                    break;
                                case 31:
                                    pInfo.COF31 = rScore;
                                    break;
                                case 32:
                                    pInfo.COF32 = rScore;
                                    break;
                                case 33:
                                    pInfo.COF33 = rScore;
                                    break;
                                case 34:
                                    pInfo.COF34 = rScore;
                                    break;
                                case 35:
                                    pInfo.COF35 = rScore;
                                    break;
                                case 36:
                                    pInfo.COF36 = rScore;
                                    break;
                                case 37:
                                    pInfo.COF37 = rScore;
                                    break;
                                case 38:
                                    pInfo.COF38 = rScore;
                                    break;
                                case 39:
                                    pInfo.COF39 = rScore;
                                    break;
                                case 40:
                                    pInfo.COF40 = rScore;
                                    break;
                                case 41:
                                    pInfo.COF41 = rScore;
                                    break;
                                case 42:
                                    pInfo.COF42 = rScore;
                                    break;
                                case 43:
                                    pInfo.COF43 = rScore;
                                    break;
                                case 44:
                                    pInfo.COF44 = rScore;
                                    break;
                                case 45:
                                    pInfo.COF45 = rScore;
                                    break;
                                case 46:
                                    pInfo.COF46 = rScore;
                                    break;
                                case 47:
                                    pInfo.COF47 = rScore;
                                    break;
                                case 48:
                                    pInfo.COF48 = rScore;
                                    break;
                                case 49:
                                    pInfo.COF49 = rScore;
                                    break;
                                case 50:
                                    pInfo.COF50 = rScore;
                                    break;
                                case 51:
                                    pInfo.COF51 = rScore;
                                    break;
                                case 52:
                                    pInfo.COF52 = rScore;
                                    break;
                                case 53:
                                    pInfo.COF53 = rScore;
                                    break;
                                case 54:
                                    pInfo.COF54 = rScore;
                                    break;
                                case 55:
                                    pInfo.COF55 = rScore;
                                    break;
                                case 56:
                                    pInfo.COF56 = rScore;
                                    break;
                                case 57:
                                    pInfo.COF57 = rScore;
                                    break;
                                case 58:
                                    pInfo.COF58 = rScore;
                                    break;
                                case 59:
                                    pInfo.COF59 = rScore;
                                    break;
                                case 60:
                                    pInfo.COF60 = rScore;
                                    break;
                            }
                        }
                    }

                    pRiskResults.Add(pInfo);
                }
            }
            catch (Exception e)
            {
                // On an exception the message is shown and the rows built so far are returned.
                ServiceModule.ShowMsg(e.Message, Core.Common.MessageCategory.Critical, null);
            }
            return pRiskResults;
        }

        /// <summary>
        /// Set relative weight to be used.
        /// </summary>
        /// <param name="pLOFCOFItemInfos"></param>
        /// <param name="pWeightInfos"></param>
        private void SetRelativeWeights(List<COFItemInfo> pLOFCOFItemInfos, List<WeightInfo> pWeightInfos)
        {
            // For each item, looks up the WeightInfo of the same name, copies its Enable flag, and
            // sets RelativeWeight to the adjusted weight divided by the item's own Weight.
            // Example: an item weight of 2 and an adjusted weight of 3 give 1.5. Item.Weight
            // itself is not changed, so repeated runs start from the same base and do not
            // compound.
            if (pLOFCOFItemInfos == null || pWeightInfos == null) return;

            foreach (var item in pLOFCOFItemInfos)
            {
                if (item == null) continue;
                item.RelativeWeight = 1;

                WeightInfo pWeightInfo = pWeightInfos.FirstOrDefault(p => p.Name == item.Name);
                if (pWeightInfo != null)
                {
                    item.Enable = pWeightInfo.Enable;
                }

                // A zero item weight, or a name with no matching WeightInfo, leaves the ratio at
                // 1; in the second case the Enable flag is not touched either.
                if (item.Weight == 0)
                {
                    item.RelativeWeight = 1;
                }
                else if (pWeightInfo != null)
                {
                        item.RelativeWeight = (float)(pWeightInfo.Weight / item.Weight);
                }
            }
        }

        /// <summary>
        /// Run risk.
        /// </summary>
        /// <returns></returns>
        private bool RunRisk()
        {
            // Cleared first so that any failure below leaves no stale adjusted results for the
            // chart or the detail view.
            m_pCalRiskResults = null;

            if (m_pRiskInfo == null || m_pSenInfo == null) return false;
            if (m_pRiskInfo.RiskResults == null || m_pRiskInfo.RiskResults.Count < 1)
            {
                ServiceModule.ShowMsg("Existing risk results are empty.", Core.Common.MessageCategory.Critical, null);
                return false;
            }

            //Retrieving risk analysis scope.

            Dictionary<String, double> pAssetDict = new Dictionary<string, double>();

            // The asset scope is exactly the set of assets in the stored results. Empty ids are
            // skipped, and a repeated id keeps the length of its last occurrence, because the
            // indexer overwrites.
            foreach (var v in m_pRiskInfo.RiskResults)
            {
                string sAssetId = v.AssetId;
                if (string.IsNullOrEmpty(sAssetId)) continue;
                pAssetDict[sAssetId] = v.Length;
            }

            if (pAssetDict.Count < 1)
            {
                ServiceModule.ShowMsg("Risk analysis scope is empty.", Core.Common.MessageCategory.Critical, null);
                return false;
            }

            //Calculate total lof cof.
            List<RiskResult> pLOFTotals = null;
            // A side with no items contributes null totals to CalculateRisk.
            if (m_pLOFItems != null && m_pLOFItems.Count > 0)
            {
                SetRelativeWeights(m_pLOFItems, m_pSenInfo.LOFWeights);
                pLOFTotals = RerunTotalLOFCOF(pAssetDict, m_pLOFItems, m_pRiskInfo, true, m_pRiskInfo.LOFUsePeakValue);
            }

            List<RiskResult> pCOFTotals = null;
            if (m_pCOFItems != null && m_pCOFItems.Count > 0)
            {
                SetRelativeWeights(m_pCOFItems, m_pSenInfo.COFWeights);
                pCOFTotals = RerunTotalLOFCOF(pAssetDict, m_pCOFItems, m_pRiskInfo, false, m_pRiskInfo.COFUsePeakValue);
            }

            //Calculate risk.
            float rLOFTotalWeight = 1;
            // Both totals weightings stay at 1 unless the scenario enables ApplyRiskWeighting.
            float rCOFTotalWeight = 1;
            if (m_pRiskInfo.ApplyRiskWeighting)
            {
                rLOFTotalWeight = (float)m_pRiskInfo.LOFTotalWeighting;
                rCOFTotalWeight = (float)m_pRiskInfo.COFTotalWeighting;
            }
            // LOFDataSource == 1 is passed as the first flag; the same comparison decides in
            // btnRiskDetail_Click whether the LOF columns are shown.
            m_pCalRiskResults = AssetModule.CalculateRisk(m_pRiskInfo.LOFDataSource == 1, pLOFTotals, pCOFTotals, m_pRiskInfo, rLOFTotalWeight, rCOFTotalWeight, false);

            return true;
        }

        /// <summary>
        /// Run risk.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoWorkRun(object sender, DoWorkEventArgs e)
        {
            // Runs on the progress dialog's worker thread. It reaches the shared ModelService
            // progress info, which btnRun_Click sets before the dialog opens.
            BackgroundWorker worker = sender as BackgroundWorker;
            ModelService.GetInstance().ProgressStatusInfo.Worker = worker;
            ModelService.GetInstance().ProgressStatusInfo.WorkEventArgs = e;

            if (!RunRisk())
            {
                // The failure message and the chart refresh are sent to the WPF application
                // dispatcher's thread with Invoke, which blocks the worker until each one
                // finishes; the chart is refreshed even after a failed run.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    ServiceModule.ShowMsg("Risk run failed.", Core.Common.MessageCategory.Critical, null);
                });
            }

            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                RefreshChart();
            });

            // Clears the shared progress info that btnRun_Click installed.
            ModelService.GetInstance().ProgressStatusInfo = null;
        }

        /// <summary>
        /// Run.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRun_Click(object sender, EventArgs e)
        {
            // SaveData runs first so the run uses the current slider values. The progress dialog
            // opens modal, so this form cannot be edited during the run.
            if (!SaveData()) return;

            ProgressStatusInfo pProgressInfo = new ProgressStatusInfo("Risk Run Status");
            pProgressInfo.Cancelable = false;
            frmCreateProgressStatus pForm = new frmCreateProgressStatus();
            pForm.BackgroundWorker.DoWork += DoWorkRun;

            // If the dialog cannot be set up, the shared progress info is never installed.
            if (!pForm.Init(pProgressInfo, true)) return;
            // Installed before ShowDialog because DoWorkRun writes its Worker and WorkEventArgs
            // through ModelService.
            ModelService.GetInstance().ProgressStatusInfo = pProgressInfo;
            pForm.ShowDialog();
        }

        /// <summary>
        /// Run risk with not message returned.
        /// </summary>
        private void SilentRun(bool bForceRun = false)
        {
            // The synchronous counterpart of btnRun_Click: it runs on the UI thread without a
            // progress dialog. It does nothing while m_bInit is set or AutoRun is off, and unless
            // forced it runs only when TrackValueChanged reports a difference. The change test has
            // to come before SaveData, because SaveData overwrites the active names and weights
            // the test compares against.
            if (m_bInit) return;
            if (!m_pSenInfo.AutoRun) return;
            if (!bForceRun && !TrackValueChanged()) return;

            if (!SaveData()) return;

            if (!RunRisk())
                ServiceModule.ShowMsg("Risk run failed.", Core.Common.MessageCategory.Critical, null);

            RefreshChart();
        }

        /// <summary>
        /// Options.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOptions_Click(object sender, EventArgs e)
        {
            // Missing options are created with defaults before the options dialog is opened. If
            // the four slider limits are unchanged, only the chart is redrawn, which covers label
            // and summary options. Otherwise the sliders are rebuilt under m_bInit and an unforced
            // SilentRun follows.
            if (m_pSenInfo == null) return;
            if (m_pSenInfo.Options == null) m_pSenInfo.Options = new RiskSensibilityOption();

            //Check original values.
            double rOldMinL = m_pSenInfo.Options.MinLOFLimit;
            double rOldMaxL = m_pSenInfo.Options.MaxLOFLimit;

            double rOldMinC = m_pSenInfo.Options.MinCOFLimit;
            double rOldMaxC = m_pSenInfo.Options.MaxCOFLimit;

            frmRiskSensitivityOptions pForm = new frmRiskSensitivityOptions();
            if (!pForm.Init(m_pSenInfo)) return;

            pForm.ShowDialog();
            if (!pForm.m_bOK) return;

            //Chart settings changed.
            if (m_pSenInfo.Options.MinLOFLimit == rOldMinL && rOldMaxL == m_pSenInfo.Options.MaxLOFLimit &&
                rOldMinC == m_pSenInfo.Options.MinCOFLimit && rOldMaxC == m_pSenInfo.Options.MaxCOFLimit)
            {
                RefreshChart();
            }
            else
            {
                // InitTrackControls puts both sliders back at 100. When the selected parameter's
                // stored weight is not 1.0, TrackValueChanged then reports a change and SaveData
                // stores 1.0 for that parameter if AutoRun is on.
                m_bInit = true;
                InitTrackControls();
                m_bInit = false;

                SilentRun();
            }
        }

        /// <summary>
        /// Track value changed.
        /// </summary>
        /// <returns></returns>
        private bool TrackValueChanged()
        {
            // Returns true when a parameter list selection differs from ActiveLOF/ActiveCOF, or a
            // slider differs from the stored weight of the selected parameter. The weight test is
            // exact, so a stored 0.755 against a slider at 76 (0.76) counts as a change.
            bool bChanged = false;
            string sGroup = WinControl.GetSelectedItem(lstLOFParameter);
            if (sGroup != m_pSenInfo.ActiveLOF)
            {
                return true;
            }
            else
            {
                if (m_pSenInfo.LOFWeights != null)
                {
                    WeightInfo pInfo = m_pSenInfo.LOFWeights.FirstOrDefault(p => p.Name == sGroup);
                    if (pInfo != null)
                    {
                            if (pInfo.Weight != (trackLOF.Value / 100.0))
                            {
                                return true;
                            }
                    }
                }
            }

            sGroup = WinControl.GetSelectedItem(lstCOFParameter);
            if (sGroup != m_pSenInfo.ActiveCOF)
            {
                return true;
            }
            else
            {
                if (m_pSenInfo.COFWeights != null)
                {
                    WeightInfo pInfo = m_pSenInfo.COFWeights.FirstOrDefault(p => p.Name == sGroup);
                    if (pInfo != null)
                    {
                            if (pInfo.Weight != (trackCOF.Value / 100.0))
                            {
                                return true;
                            }
                    }
                }
            }

            // Reaching here means neither selection nor slider differs; a selected name without a
            // WeightInfo also ends here.
            return bChanged;
        }

        /// <summary>
        /// LOF value changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtLOF_EditValueChanged(object sender, EventArgs e)
        {
            // The text is scaled by 100 and rounded, and unparsable text gives 0. Example:
            // "0.757" moves the slider to 76, and the slider handler rewrites the text as "0.76".
            double rV = StringHandling.Str2Dbl(txtLOF.Text, 0) * 100;
            // Writing the text in trackLOF_EditValueChanged raises this handler again, and it then
            // computes the value the slider already holds.
            int nV = (int)Math.Round(rV);
            trackLOF.Value = nV;
        }

        /// <summary>
        /// LOF scroll value changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void trackLOF_EditValueChanged(object sender, EventArgs e)
        {
            // Example: a slider at 125 writes "1.25" using current-culture formatting, then tries
            // an unforced run, which happens only when the value differs from the stored weight or
            // the selection differs from ActiveLOF.
            double rV = trackLOF.Value / 100.0;
            txtLOF.Text = rV.ToString();
            SilentRun();
        }

        /// <summary>
        /// LOF enable.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkLOF_CheckedChanged(object sender, EventArgs e)
        {
            // The checked state is what SaveData stores as the selected weight's Enable flag,
            // which SetRelativeWeights then copies onto the item to include or drop it from the
            // rerun.
            txtLOF.Enabled = chkLOF.Checked;
            trackLOF.Enabled = chkLOF.Checked;
        }

        /// <summary>
        /// COF value changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtCOF_EditValueChanged(object sender, EventArgs e)
        {
            // Same scaling and rounding as the LOF text box; unparsable text gives 0.
            double rV = StringHandling.Str2Dbl(txtCOF.Text, 0) * 100;
            int nV = (int)Math.Round(rV);
            trackCOF.Value = nV;
        }

        /// <summary>
        /// COF scroll value changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void trackCOF_EditValueChanged(object sender, EventArgs e)
        {
            // Same conversion and unforced run as the LOF slider.
            double rV = trackCOF.Value / 100.0;
            txtCOF.Text = rV.ToString();
            SilentRun();
        }

        /// <summary>
        /// COF enable.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkCOF_CheckedChanged(object sender, EventArgs e)
        {
            // Same role as chkLOF for the selected COF weight.
            txtCOF.Enabled = chkCOF.Checked;
            trackCOF.Enabled = chkCOF.Checked;
        }

        /// <summary>
        /// Apply adjusted weighting factors to LOFs and COFs.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnApplyModel_Click(object sender, EventArgs e)
        {
            // Writes the adjusted weights into the stored LOF and COF items, after a confirmation.
            // For each item whose weight info is enabled, differs from the item's weight and is
            // not 0, it fetches the stored item, rescales its scores with UpdateLOFCOFWeight,
            // saves it and logs the change. Only a Yes answer continues; No and Cancel both
            // return.
            if (m_pSenInfo == null) return;
            if ((m_pLOFItems == null || m_pLOFItems.Count < 1) && (m_pCOFItems == null || m_pCOFItems.Count < 1))
            {
                ServiceModule.ShowMsg("LOF and COF data is empty.", Core.Common.MessageCategory.Critical, null);
                return;
            }

            if (m_pSenInfo.LOFWeights == null && m_pSenInfo.COFWeights == null)
            {
                ServiceModule.ShowMsg("LOF and COF weighting information is empty.", Core.Common.MessageCategory.Critical, null);
                return;
            }

            DialogResult dResult = MessageBox.Show("You are about to apply all adjusted weighting factors to LOFs and COFs. This action cannot be undone. Are you sure you want to continue?", "Risk", MessageBoxButtons.YesNoCancel);
            if (dResult != DialogResult.Yes) return;

            int nRetToLOF = 0;
            foreach (COFItemInfo p in m_pLOFItems)
            {
                string sName = p.Name;
                // Items without a name cannot be matched to a weight and are skipped.
                if (String.IsNullOrEmpty(sName)) continue;

                WeightInfo pWeightInfo = m_pSenInfo.LOFWeights.FirstOrDefault(p => p.Name == sName);
                if (pWeightInfo == null) continue;
                if (!pWeightInfo.Enable) continue;
                if (pWeightInfo.Weight == p.Weight) continue;

                // A zero adjusted weight is reported and skipped, since UpdateLOFCOFWeight would
                // reject it.
                if (pWeightInfo.Weight == 0)
                {
                    ServiceModule.ShowMsg("LOF " + sName + ": could not update weighting factor.  The adjusted factor is 0.", Core.Common.MessageCategory.Critical, null);
                    continue;
                }

                // The counter goes up once an item passes the checks above, before the fetch and
                // the update.
                nRetToLOF++;

                // The item is fetched again by name rather than taking the in-memory copy, so its
                // Weight and Results come from that lookup.
                COFItemInfo pItemToAdjust = RiskUtl.GetLOFCOFInfo(true, sName, true);

                if (pItemToAdjust == null)
                {
                    // If the lookup finds nothing, a JSON round trip makes an independent copy of
                    // the in-memory item, so the rescaling below does not alter m_pLOFItems.
                    pItemToAdjust = JsonConvert.DeserializeObject<COFItemInfo>(JsonConvert.SerializeObject(p));
                }
                if (pItemToAdjust == null) continue;
                pItemToAdjust.Enable = true;

                // The old weight comes from the fetched item, which may differ from the in-memory
                // p.Weight compared earlier.
                float rOldWeight = pItemToAdjust.Weight;

                if (!UpdateLOFCOFWeight(pItemToAdjust, (float)pWeightInfo.Weight)) continue;

                // With an old weight of 0 the ratio stays 1, so the scores are unchanged; the new
                // weight is still saved, and the message asks for a manual rerun.
                if (rOldWeight == 0)
                {
                    ServiceModule.ShowMsg("LOF " + sName + ": weighting factor has been update.  But LOF scores could not been updated since the orginal weighting factor was 0. Please re-run this LOF manually.", Core.Common.MessageCategory.Critical, null);
                }

                // The first argument is false for LOF items here and true for COF items below.
                AssetService.GetInstance().SaveLOFCOFInfoToDB(false, pItemToAdjust);

                Logger.AddLog(Core.Info.LogArea.Assets, Core.Info.LogAction.Modify, "LOF", sName, "Change weighting factor from " + rOldWeight.ToString() + " to " + pWeightInfo.Weight.ToString());
            }

            int nRetToCOF = 0;
            foreach (COFItemInfo p in m_pCOFItems)
            {
                string sName = p.Name;
                if (String.IsNullOrEmpty(sName)) continue;

                WeightInfo pWeightInfo = m_pSenInfo.COFWeights.FirstOrDefault(p => p.Name == sName);
                if (pWeightInfo == null) continue;
                if (!pWeightInfo.Enable) continue;
                if (pWeightInfo.Weight == p.Weight) continue;

                if (pWeightInfo.Weight == 0)
                {
                    ServiceModule.ShowMsg("COF " + sName + ": could not update weighting factor.  The adjusted factor is 0.", Core.Common.MessageCategory.Critical, null);
                    continue;
                }

                nRetToCOF++;

                // Same fetch-or-copy, rescale, save and log steps as the LOF loop, using the COF
                // lookup and save flags.
                COFItemInfo pItemToAdjust = RiskUtl.GetLOFCOFInfo(false, sName, true);

                if (pItemToAdjust == null)
                {
                    pItemToAdjust = JsonConvert.DeserializeObject<COFItemInfo>(JsonConvert.SerializeObject(p));
                }
                if (pItemToAdjust == null) continue;
                pItemToAdjust.Enable = true;

                float rOldWeight = pItemToAdjust.Weight;

                if (!UpdateLOFCOFWeight(pItemToAdjust, (float)pWeightInfo.Weight)) continue;

                if (rOldWeight == 0)
                {
                    ServiceModule.ShowMsg("COF " + sName + ": weighting factor has been update.  But COF scores could not been updated since the orginal weighting factor was 0. Please re-run this COF manually.", Core.Common.MessageCategory.Critical, null);
                }

                AssetService.GetInstance().SaveLOFCOFInfoToDB(true, pItemToAdjust);

                Logger.AddLog(Core.Info.LogArea.Risk, Core.Info.LogAction.Modify, "COF", sName, "Change weighting factor from " + rOldWeight.ToString() + " to " + pWeightInfo.Weight.ToString());
            }

            // Both totals are reported, even when they are zero.
            ServiceModule.ShowMsg("LOF weighting factors updated: " + nRetToLOF.ToString(), Core.Common.MessageCategory.Critical, null);
            ServiceModule.ShowMsg("COF weighting factors updated: " + nRetToCOF.ToString(), Core.Common.MessageCategory.Critical, null);
        }

        private bool UpdateLOFCOFWeight(COFItemInfo pItemInfo, float rNewWeight)
        {
            // Rescales every score by the new weight divided by the old one and rounds each to two
            // places, then stores the new weight. Example: old weight 2, new weight 3, score 4.2
            // gives 6.3. A null item or a zero new weight returns false with nothing changed; an
            // old weight of 0 keeps a ratio of 1, so only the weight changes.
            if (pItemInfo == null) return false;
            if (rNewWeight == 0) return false;

            //Calculate ratio.
            float ratio = 1.0f;
            if (pItemInfo.Weight != 0) ratio = rNewWeight / pItemInfo.Weight;

            //Update results.
            if (pItemInfo.Results != null)
            {
                foreach (var v in pItemInfo.Results)
                {
                    v.Score = v.Score * ratio;
                    v.Score = (float)Math.Round(v.Score, 2);
                }
            }
            // The weight is replaced only after the scores, because the ratio is read from the old
            // value.
            pItemInfo.Weight = rNewWeight;
            return true;
        }

        private void lstLOFParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Loads the stored weight and enable flag of the chosen parameter into the slider and
            // checkbox and puts its name in the group caption. Slider values reach a WeightInfo
            // only through SaveData, which targets the current selection; with AutoRun off, a
            // slider change made before switching parameters is replaced here by the new
            // parameter's stored weight.
            if (lstLOFParameter.Items.Count < 1) return;
            if (lstLOFParameter.SelectedItem == null) return;
            string sGroup = lstLOFParameter.SelectedItem.ToString();
            if (string.IsNullOrEmpty(sGroup)) return;

            if (m_pSenInfo.LOFWeights == null) return;
            WeightInfo? wInfo = m_pSenInfo.LOFWeights.FirstOrDefault(p => p.Name == sGroup);
            if (wInfo == null) return;

            // Rounds to the nearest whole slider step, and the value change fires
            // trackLOF_EditValueChanged. Example: a stored 0.29 shows as 29, and a weight between
            // steps takes the nearest step's value once SaveData runs for this parameter.
            trackLOF.Value = (int)Math.Round(wInfo.Weight * 100);
            // Setting the checkbox raises chkLOF_CheckedChanged, which enables or disables the
            // slider and text box to match.
            chkLOF.Checked = wInfo.Enable;

            groupLOFWeight.Text = "Weight - " + sGroup;
        }

        private void lstCOFParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Mirrors the LOF handler for the COF list, slider, checkbox and caption.
            if (lstCOFParameter.Items.Count < 1) return;
            if (lstCOFParameter.SelectedItem == null) return;
            string sGroup = lstCOFParameter.SelectedItem.ToString();
            if (string.IsNullOrEmpty(sGroup)) return;

            if (m_pSenInfo.COFWeights == null) return;
            WeightInfo? wInfo = m_pSenInfo.COFWeights.FirstOrDefault(p => p.Name == sGroup);
            if (wInfo == null) return;

            // Same rounding as the LOF slider: a stored 0.29 shows as 29.
            trackCOF.Value = (int)Math.Round(wInfo.Weight * 100);
            // Raises chkCOF_CheckedChanged, which enables or disables the COF editors to match.
            chkCOF.Checked = wInfo.Enable;

            groupCOFWeight.Text = "Weight - " + sGroup;
        }

        /// <summary>
        /// Display risk details.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRiskDetail_Click(object sender, EventArgs e)
        {
            // Opens a side-by-side comparison of the stored and adjusted results. It needs the
            // scenario's results, a completed run and a COF name list, and builds 108 column
            // display settings for frmRiskDetailCompare.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            RiskInfo pRiskInfo = m_pRiskInfo;
            if ((pRiskInfo == null || pRiskInfo.RiskResults == null) ||
                m_pCalRiskResults == null)
            {
                ServiceModule.ShowMsg("Risk results are empty.", Core.Common.MessageCategory.Critical, null);
                return;
            }

            //Asset type.
            var nAssetType = pRegInfo.GetActiveAssetType();

            //Org risk results.
            var pOrgRiskResults = pRiskInfo.RiskResults;
            if (pOrgRiskResults == null) return;

            //Fields.
            FieldDisplayInfo[] pFields = new FieldDisplayInfo[108];

            // A null COF list stops here because its count sizes the caption loop below.
            List<string> pCOFList = pRiskInfo.COFList;
            if (pCOFList == null)
            {
                ServiceModule.ShowMsg("COF settings are empty or have not been setup yet.", Core.Common.MessageCategory.Critical, null);
                return;
            }

            for (int i = 0; i < pFields.Length; i++)
            {
                pFields[i] = new FieldDisplayInfo();
            }

            // Column 0 is hidden, and columns 2 to 6 show two decimals.
            pFields[0].Visible = false;
            pFields[2].DecimalPlaces = 2;
            pFields[3].DecimalPlaces = 2;
            pFields[4].DecimalPlaces = 2;
            pFields[5].DecimalPlaces = 2;
            pFields[6].DecimalPlaces = 2;

            // Columns 7 to 66 are the 60 COF slots. Example: three COF names caption columns 7, 8
            // and 9, and columns 10 to 66 are hidden.
            for (int i = 7; i < (pCOFList.Count + 7); i++)
            {
                pFields[i].Caption = pCOFList[i - 7] + " (COF)";
                pFields[i].DecimalPlaces = 2;
            }
            for (int i = (pCOFList.Count + 7); i <= 66; i++)
            {
                pFields[i].Visible = false;
            }

            // Columns 67 to 107 hold the LOF side: 67 gets two decimals and 68 to 107 are the 40
            // LOF slots, captioned from LOFList. They are shown only when LOFDataSource is 1 and
            // LOFList is not null; otherwise the else branch hides the whole range.
            if (pRiskInfo.LOFDataSource == 1)
            {
                List<string> pLOFList = pRiskInfo.LOFList;
                if (pLOFList != null)
                {
                    pFields[67].DecimalPlaces = 2;
                    for (int i = 68; i < (pLOFList.Count + 68); i++)
                    {
                        pFields[i].Caption = pLOFList[i - 68] + " (LOF)";
                        pFields[i].DecimalPlaces = 2;
                    }
                    for (int i = (pLOFList.Count + 68); i <= 107; i++)
                    {
                        pFields[i].Visible = false;
                    }
                }
            }
            else
            {
                //Hide all other fields.
                for (int i = 67; i <= 107; i++)
                {
                    pFields[i].Visible = false;
                }
            }

            //Form to display.
            frmRiskDetailCompare pForm = new frmRiskDetailCompare();
            // A false Init shows nothing; otherwise the comparison opens as a modal dialog owned
            // by this form.
            if (!pForm.Init(pOrgRiskResults, m_pCalRiskResults, pFields, nAssetType)) return;

            pForm.ShowDialog(this);
        }
    }
}
