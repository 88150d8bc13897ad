/*
 * Lets the user edit a CompensatedStorageInfo in a property grid, then writes one computed storage
 * volume onto junctions of the loaded SWMM model. InitAsync needs non-null settings and at least
 * one selected junction before it binds the grid. Calculate validates the settings and opens a
 * progress form whose background worker runs DoWorkCaculate. That handler starts CalculateStorage
 * and waits for it. CalculateStorage walks rows of the junction layer, matches each asset ID to a
 * model junction and sets its Storage. m_pSettings and m_nSelCount are shared across these steps;
 * m_nSelCount also sizes the progress total.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.GraphTree;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.ModelModule.SWMM
{
    internal partial class frmStorageCompensation : Form
    {
        CompensatedStorageInfo? m_pSettings;
        /// <summary>
        /// Junction selection count taken at init and later used as the progress denominator when
        /// working on the selection.
        /// </summary>
        int m_nSelCount = 0;

        public frmStorageCompensation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false, and the form should not be shown, when the settings are null or no
        /// junction is selected.
        /// </summary>
        public async Task<bool> InitAsync(CompensatedStorageInfo? pSettings)
        {
            m_pSettings = pSettings;
            if (m_pSettings == null)
                return false;

            if (!await InitControlsAsync())
                return false;

            return ReadData();
        }

        async Task<bool> InitControlsAsync()
        {
            m_nSelCount = (int)await AssetModule.AssetModule.GetSelectionCount(AssetIDType.Junction);
            if (m_nSelCount < 1)
            {
                MessageBox.Show("No junctions have been selected to calculate storage volumes.", "Service Lateral Storage Compensation");
                return false;
            }
            if (m_nSelCount > 0)
            {
                lblSelection.Text = m_nSelCount.ToString() + " junction(s) selected.";
            }
            return true;
        }
        bool ReadData()
        {
            var test = JsonConvert.DeserializeObject<CompensatedStorageInfo>(JsonConvert.SerializeObject(m_pSettings));
            // The grid edits m_pSettings in place, so SaveData later reads back the same object.
            propertyGrid1.SelectedObject = m_pSettings;
            return true;
        }
        bool SaveData()
        {
            // IsValid fills sMsg with the reason on failure, and that text is shown to the user.
            var pSettings = (CompensatedStorageInfo)propertyGrid1.SelectedObject;

            string? sMsg = "";

            if (!pSettings.IsValid(ref sMsg))
            {
                MessageBox.Show(sMsg, "Service Lateral Storage Compensation");
                return false;
            }

            m_pSettings = pSettings;
            return true;
        }
        private async void btnCalculate_Click(object sender, EventArgs e)
        {
            if (!SaveData())
                return;

            // Populate only opens the progress form; the calculation runs in its background
            // worker, so this returns before the work ends.
            Populate();
        }

        bool Populate()
        {
            var pStatus = new ProgressStatusInfo("Storage Compensation Status");
            var pForm = new frmCreateProgressStatus();
            // The handler is attached before Init so the worker has its DoWork target when the
            // progress form starts.
            pForm.BackgroundWorker.DoWork += DoWorkCaculate;
            if (!pForm.Init(pStatus, true))
                return false;

            pForm.Show();
            return true;
        }
        async Task CalculateStorage(bool bApplySelection, bool bOverwrite, ProgressStatusInfo pStatusInfo = null)
        {
            var regInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (regInfo == null)
                return;

            // Starts at 1 so the percent division cannot divide by zero when there is no status
            // object.
            int nTotalLinks = 1;

            var pModelInfo = Application.ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Junctions == null)
                return;

            var pGraph = CyneTra.Core.GraphTree.Map.BuildModelMap(pModelInfo);
            if (pGraph == null)
                return;

            var pJunctionDict = pModelInfo.GetJunctionDictionary();

            if (pStatusInfo != null)
            {
                if (bApplySelection)
                {
                    nTotalLinks = m_nSelCount;
                }
                else
                {
                    nTotalLinks = pModelInfo.Conduits.Count;
                }
                if (nTotalLinks <= 0)
                    nTotalLinks = 1;
                // Adds about 1% headroom so the percent stays below 100 while looping. For
                // example, 250 selected gives 252, and the last row (counter 249) reports
                // 100*249/252 = 98.
                nTotalLinks += nTotalLinks / 100;
                pStatusInfo.NumberToCompute = nTotalLinks;
            }

            var pAssetLayer = AssetModule.AssetModule.GetJunctionLayer();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find junction layer.", MessageCategory.Debug);
                return;
            }

            // A negative index means the configured asset ID field is missing from the layer.
            int nAssetIDField = await LayerWrapper.FindFieldAsync(pAssetLayer, regInfo.GetJunctionAssetIDField());
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find junction asset ID field.", MessageCategory.Debug);
                return;
            }

            RowCursor? pAssetCursor = null;
            // The selection path needs a non-empty layer selection; otherwise every row of the
            // layer is searched.
            if (bApplySelection)
            {
                var pSelection = await LayerWrapper.GetSelection(pAssetLayer);
                if (pSelection == null)
                    return;

                long nSelCount = await LayerWrapper.GetCount(pSelection);
                if (nSelCount < 1)
                    return;

                pAssetCursor = await LayerWrapper.Search(pSelection, true);
            }
            else
            {
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);
            }
            if (pAssetCursor == null)
            {
                ServiceModule.ShowMsg("Junction layer is empty or invalid.", MessageCategory.Debug);
                return;
            }

            bool bIsUSUnit = pModelInfo.IsUSUnit();
            int nTotal = 0;
            // The cursor is read inside QueuedTask.Run, the ArcGIS Pro worker queue used for
            // geodatabase access.
            await QueuedTask.Run(async () =>
            {
                int nCounter = 0;
                while (pAssetCursor.MoveNext())
                {
                    if (pStatusInfo != null)
                    {
                        // On cancel, the lambda marks the work cancelled and returns, but the
                        // summary message below still runs.
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            return;
                        }
                        int percentComplete = (100 * nCounter / nTotalLinks);
                        // Progress is reported only when the integer percent exceeds the highest
                        // value already sent, so repeated values are not posted.
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }
                        nCounter++;
                    }

                    var pAssetRow = pAssetCursor.Current;
                    var sAssetID = StringHandling.DBObj2Str(pAssetRow[nAssetIDField]);
                    // Rows with an empty ID, or with an ID that is not in the model, are skipped
                    // without counting.
                    if (string.IsNullOrEmpty(sAssetID))
                    {
                        continue;
                    }
                    if (!pJunctionDict.ContainsKey(sAssetID))
                    {
                        continue;
                    }
                    var pAsset = pJunctionDict[sAssetID];
                    // Without overwrite, junctions that already hold a non-zero Storage keep it.
                    if (!bOverwrite)
                    {
                        if (pAsset.Storage != 0)
                            continue;
                    }
                    // Every matched junction gets the same value, chosen by the model's unit
                    // system and rounded to 2 decimals (3.14159 becomes 3.14).
                    pAsset.Storage = Math.Round(m_pSettings.GetStorage(bIsUSUnit), 2);
                    nTotal++;
                }
            });

            ServiceModule.ShowMsg($"Total number of junctions updated: " + nTotal, MessageCategory.Debug);
        }
        /// <summary>
        /// Runs on the background worker. It stores the worker and its event args on the shared
        /// progress status, so CalculateStorage can report progress and see cancellation.
        /// </summary>
        private void DoWorkCaculate(object? sender, DoWorkEventArgs e)
        {
            if (sender is BackgroundWorker worker)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.Worker = worker;
                frmCreateProgressStatus.GetInstance().StatusInfo.WorkEventArgs = e;

                String sMsg = "Calculating volumes ...";
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = sMsg;
            }

            var regInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (regInfo == null)
                return;

            // Validates the grid settings again before using them for the calculation.
            if (!SaveData())
                return;

            var isOverwrite = chkOverwrite.Checked;
            // Fixed to true, so only selected junctions are processed.
            var isApplySelection = true;
            var pStatusInfo = frmCreateProgressStatus.GetInstance().StatusInfo;
            var task = CalculateStorage(isApplySelection, isOverwrite, frmCreateProgressStatus.GetInstance().StatusInfo);

            // Polls the task every 100 ms and calls DoEvents between polls; the worker stays
            // inside this handler until the task completes.
            while (!task.Wait(100))
            {
                System.Windows.Forms.Application.DoEvents();
            }
        }

        private void frmPopulateConnectivity_KeyDown(object sender, KeyEventArgs e)
        {
            // Help opens only when asset registration info is loaded.
            if (e.KeyCode == Keys.F1)
            {
                var regInfo = Application.AssetService.GetInstance().AssetRegInfo;
                if (regInfo == null)
                    return;

                if (regInfo.IsWater())
                    AssetModule.AssetModule.ShowHelp(this, 0);
                else
                    AssetModule.AssetModule.ShowHelp(this, 0);
            }
        }
    }
}
