/*
 * A Windows Forms dialog that writes model results and summary tables to CSV files in a folder the
 * user picks. Init stores the settings object, fills the saved-selection list and restores the
 * last location and options. On Export, SaveData checks the inputs and writes them back into that
 * object. The summary files are then written, followed by one of two exports. Without the
 * time-step option, it writes a single snapshot per asset type, or delegates to the model's own
 * CSV export. With the option, a background worker on a progress form reads every reported time
 * step per asset and writes one long-format CSV per asset type. GetAssetExportJobs decides which
 * assets go into the per-type files, narrowing them to the chosen saved selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CsvHelper;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.ML;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using TelraTec.Model;

namespace CyneTra.AssetModule.Utl
{
    /// <summary>
    /// Call Init before showing the form, because the export paths read m_pRegInfo, which only Init
    /// sets.
    /// </summary>
    internal class frmExportCSVFiles : Form
    {
        /// <summary>
        /// One output file per asset type. Assets may be replaced by a filtered list when a saved
        /// selection applies. IsWater is set only on water jobs, and ExportAssetTimeSteps uses it
        /// to choose between the water and SWMM output readers.
        /// </summary>
        private sealed class AssetExportJob
        {
            public IEnumerable Assets { get; set; }
            public int AssetType { get; set; }
            public string FileName { get; set; }
            public bool IsWater { get; set; }
        }

        /// <summary>
        /// Settings object passed to Init. SaveData writes the location, time-step flag and
        /// selection name back into it. GetAssetExportJobs reads the selection name from it, and
        /// ExportAssetTimeSteps reads precisions and unit infos from it.
        /// </summary>
        private AssetRegInfo m_pRegInfo;
        private Label label2;
        private Button button1;
        private Button okButton;
        private TextBox txtLocation;
        private Button btnBrowse;
        private CheckBox chkIncludeAllTimeStep;
        private Label label4;
        private ComboBox cmbSavedSelection;
        private TextBox txtDescription;
        public bool m_bOK = false;
        private IContainer components = null;

        public frmExportCSVFiles()
        {
            InitializeComponent();
        }

        /// <summary>
        /// InitControls must run before ReadData, because ReadData selects the saved selection in
        /// the combo, which has to be filled first.
        /// </summary>
        public bool Init(AssetRegInfo pRegInfo)
        {
            m_pRegInfo = pRegInfo;
            m_bOK = false;

            if (!InitControls()) return false;
            return ReadData();
        }

        private bool InitControls()
        {
            cmbSavedSelection.Items.Clear();
            // The blank first entry lets the user choose no selection, which exports all assets.
            cmbSavedSelection.Items.Add("");

            // Only the file names without extension are listed; blank names are skipped, and a
            // null result leaves just the blank entry.
            var sSelectionFiles = AssetService.GetInstance().GetSelectionFiles();
            if (sSelectionFiles != null)
            {
                foreach (string sFile in sSelectionFiles)
                {
                    var sName = Path.GetFileNameWithoutExtension(sFile);
                    if (!string.IsNullOrWhiteSpace(sName))
                        cmbSavedSelection.Items.Add(sName);
                }
            }

            return true;
        }

        private bool ReadData()
        {
            txtLocation.Text = m_pRegInfo.CSVExportLocation;
            chkIncludeAllTimeStep.Checked = m_pRegInfo.CSVExportAllTimeStep;
            WinControl.SelectComboItem(cmbSavedSelection, m_pRegInfo.CSVExportSelection);

            return true;
        }

        /// <summary>
        /// Checks run in order: non-empty text, a path that resolves, an existing folder, and a
        /// saved selection the service can find. The first failure shows a warning and returns
        /// false before m_pRegInfo is touched.
        /// </summary>
        private bool SaveData()
        {
            string sLocation = txtLocation.Text?.Trim();
            if (string.IsNullOrWhiteSpace(sLocation))
            {
                MessageBox.Show(this, "CSV file location is empty.", "Export", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            try
            {
                // GetFullPath throws on malformed paths, and the catch turns that into a warning.
                // A relative entry such as "out" becomes an absolute path under the current
                // directory.
                sLocation = Path.GetFullPath(sLocation);
            }
            catch (Exception)
            {
                MessageBox.Show(this, "CSV file location is not valid.", "Export", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (!Directory.Exists(sLocation))
            {
                MessageBox.Show(this, "CSV file location does not exist.", "Export", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // The combo's Text is used, so a typed name that is not in the list is also accepted
            // here if the service can resolve it.
            string sSelection = cmbSavedSelection.Text.Trim();
            if (!string.IsNullOrEmpty(sSelection) && AssetService.GetInstance().GetSelectionInfo(sSelection) == null)
            {
                MessageBox.Show(this, "Saved selection '" + sSelection + "' could not be found.", "Export", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // The normalized path is shown and stored so the export that follows uses the same
            // absolute folder.
            txtLocation.Text = sLocation;
            m_pRegInfo.CSVExportLocation = sLocation;
            m_pRegInfo.CSVExportAllTimeStep = chkIncludeAllTimeStep.Checked;
            m_pRegInfo.CSVExportSelection = sSelection;

            return true;
        }

        /// <summary>
        /// With a saved selection on the service's registry info, it writes one snapshot file per
        /// asset job through ExportCurrentAssetOutput. Otherwise it hands the whole export to the
        /// water or SWMM model's ExportOutputToCSV. A message appears only when that call returns
        /// true; a null model info writes nothing and shows nothing.
        /// </summary>
        private void ExportCurrentTimeStepToCsv(string sLocation)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            if (!string.IsNullOrWhiteSpace(pRegInfo.CSVExportSelection))
            {
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(sLocation);
                foreach (AssetExportJob pJob in GetAssetExportJobs(pRegInfo.IsWater()))
                    ExportCurrentAssetOutput(pJob.Assets, Path.Combine(sLocation, pJob.FileName));

                ServiceModule.ShowMsg("Digital twin output has been exported to " + sLocation);
                return;
            }

            string sFolder = sLocation;
            string sFileName = "";
            bool bIsWater = pRegInfo.IsWater();
            if (bIsWater)
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo != null)
                {
                    if (pModelInfo.ExportOutputToCSV(sFolder, true))
                    {
                        ServiceModule.ShowMsg("Digital twin output has been exported to " + sFolder);
                    }
                }
            }
            else
            {
                var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo != null)
                {
                    if (pModelInfo.ExportOutputToCSV(sFolder, true))
                    {
                        ServiceModule.ShowMsg("Digital twin output has been exported to " + sFolder);
                    }
                }
            }
        }

        /// <summary>
        /// Columns come from the first active asset's property descriptors: AssetId plus every
        /// property whose Category has an Output or Summary segment. Every row reuses those
        /// descriptors, so all assets in one call are expected to share that type. With no active
        /// assets, only an "AssetId" header is written.
        /// </summary>
        private bool ExportCurrentAssetOutput(IEnumerable pAssets, string sFileName)
        {
            List<object> oAssets = (pAssets ?? Enumerable.Empty<object>()).Cast<object>().Where(IsActiveAsset).ToList();
            var oProperties = new List<System.ComponentModel.PropertyDescriptor>();
            if (oAssets.Count > 0)
                oProperties = TypeDescriptor.GetProperties(oAssets[0]).Cast<System.ComponentModel.PropertyDescriptor>()
                    .Where(p => p.Name == "AssetId" || IsCurrentOutputProperty(p.Category)).ToList();

            // The file is overwritten, not appended, and written as UTF-8 without a byte-order
            // mark. InvariantCulture writes decimals with a dot whatever the user's locale.
            using (var pSw = new StreamWriter(sFileName, false, new UTF8Encoding(false)))
            using (var pCsv = new CsvWriter(pSw, CultureInfo.InvariantCulture, false))
            {
                if (oProperties.Count == 0) pCsv.WriteField("AssetId");
                else foreach (System.ComponentModel.PropertyDescriptor oProperty in oProperties) pCsv.WriteField(oProperty.DisplayName);
                pCsv.NextRecord();

                foreach (object oAsset in oAssets)
                {
                    // DisplayUnit is read before the row so it can be restored afterward.
                    var oDisplayUnit = TypeDescriptor.GetProperties(oAsset)["DisplayUnit"];
                    object displayUnitValue = oDisplayUnit != null ? oDisplayUnit.GetValue(oAsset) : null;
                    try
                    {
                        // DisplayUnit is switched off while the row's values are read. The finally
                        // block puts the old value back even if a getter throws, so the in-memory
                        // asset is not left changed.
                        if (oDisplayUnit != null && !oDisplayUnit.IsReadOnly)
                            oDisplayUnit.SetValue(oAsset, false);
                        foreach (System.ComponentModel.PropertyDescriptor oProperty in oProperties)
                            pCsv.WriteField(oProperty.GetValue(oAsset));
                        pCsv.NextRecord();
                    }
                    finally
                    {
                        if (oDisplayUnit != null && !oDisplayUnit.IsReadOnly)
                            oDisplayUnit.SetValue(oAsset, displayUnitValue);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The category is split on ':' and each part is trimmed and compared case-insensitively.
        /// For example, "Output: Hydraulic" matches on "Output", "Outputs" does not match, and a
        /// null or blank category returns false.
        /// </summary>
        private static bool IsCurrentOutputProperty(string sCategory)
        {
            if (string.IsNullOrWhiteSpace(sCategory)) return false;
            return sCategory.Split(':').Select(p => p.Trim()).Any(p =>
                p.Equals("Output", StringComparison.OrdinalIgnoreCase) ||
                p.Equals("Summary", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Writes up to six files, each only when its list is non-null and non-empty, and shows a
        /// message for each write that succeeds. Failed writes are silent. Runs on both export
        /// paths, before the per-asset export.
        /// </summary>
        private void ExportSummaryToCsv(string sLocation)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            string sFolder = sLocation;
            string sFileName = "";

            List<FailureCountInfo> pHisFailures = AssetModule.GetHistoryFailureArrey();
            if (pHisFailures != null && pHisFailures.Count > 0)
            {
                sFileName = sFolder + "\\SummaryHistoricalFailures.csv";
                if (IOUtl.WriteListToCSVFile(pHisFailures.ToArray(), sFileName))
                {
                    ServiceModule.ShowMsg("Historical failure summary has been exported to " + sFileName);
                }
            }

            // get predicted failures
            int nPlanHorizon = AssetService.GetInstance().GetPredictHorizon();
            // Predicted counts depend on the prediction horizon read from the service just above.
            List<FailureCountInfo> pPreFailures = AssetModule.GetPredictedFailureArrey(nPlanHorizon);
            if (pPreFailures != null && pPreFailures.Count > 0)
            {
                sFileName = sFolder + "\\SummaryPredictedFailure.csv";
                if (IOUtl.WriteListToCSVFile(pPreFailures.ToArray(), sFileName))
                {
                    ServiceModule.ShowMsg("Predicted failure summary has been exported to " + sFileName);
                }
            }

            // pfi root causes
            List<PFI> pPFIResult = AssetService.GetInstance().GetPFIResult();
            if (pPFIResult != null && pPFIResult.Count > 0)
            {
                sFileName = sFolder + "\\SummaryRootCauses.csv";
                if (IOUtl.WriteListToCSVFile(pPFIResult.ToArray(), sFileName))
                {
                    ServiceModule.ShowMsg("Root cause summary of asset failure has been exported to " + sFileName);
                }
            }

            // all predicted failures
            var predictions = AssetService.GetInstance().GetMLPredictionData();
            if (predictions != null && predictions.Count > 0)
            {
                sFileName = sFolder + "\\DetailPredictedFailure.csv";
                if (IOUtl.WriteListToCSVFile(predictions.ToArray(), sFileName))
                {
                    ServiceModule.ShowMsg("Predicted failure data has been exported to " + sFileName);
                }
            }

            // risks
            var risks = AssetService.GetInstance().GetRiskResults();
            if (risks != null && risks.Count > 0)
            {
                sFileName = sFolder + "\\RiskResults.csv";
                if (IOUtl.WriteListToCSVFile(risks.ToArray(), sFileName))
                {
                    ServiceModule.ShowMsg("Risk result data has been exported to " + sFileName);
                }
            }

            // plan
            var plans = AssetService.GetInstance().GetRehabPlans(pRegInfo.GetPipeAssetType());
            // The rehab plans are limited to the pipe asset type given by the registry info.
            if (plans != null && plans.Count > 0)
            {
                sFileName = sFolder + "\\RehabPlan.csv";
                if (IOUtl.WriteListToCSVFile(plans.ToArray(), sFileName))
                {
                    ServiceModule.ShowMsg("CIP data has been exported to " + sFileName);
                }
            }

        }


        /// <summary>
        /// Runs on the background worker thread. The active scenario's output file must exist, the
        /// time labels must be non-empty and the progress form must hold a status object; any
        /// failure returns false, which makes DoWorkExportAllTimeSteps throw. Jobs run in order and
        /// the first failed or cancelled job stops the rest.
        /// </summary>
        private bool ExportAllTimeStepsToCsv(string sLocation, 
            BackgroundWorker worker, DoWorkEventArgs e)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return false;

            string sActiveScenario = pRegInfo.ActiveScenario;
            string sOutputFile = AssetService.GetInstance().GetModelOutputPath(sActiveScenario);
            if (!File.Exists(sOutputFile))
            {
                ServiceModule.ShowMsg("Could not find the output file.");
                return false;
            }
            
            Directory.CreateDirectory(sLocation);

            List<string> timeList = GetOutputTimeList(pRegInfo, sOutputFile);
            if (timeList == null || timeList.Count < 1)
            {
                ServiceModule.ShowMsg("Output time data is not valid.");
                return false;
            }

            // Progress state lives on the progress form instance rather than in this class.
            ProgressStatusInfo pStatusInfo = frmCreateProgressStatus.GetInstance()?.StatusInfo;
            if(pStatusInfo == null)
                return false;

            pStatusInfo.Worker = worker;
            pStatusInfo.WorkEventArgs = e;
            List<AssetExportJob> oAssetExportJobs = GetAssetExportJobs(pRegInfo.IsWater());
            // The total counts active assets across all jobs, with a floor of 1 so the percent
            // division cannot divide by zero. nCounter is shared across jobs through ref, so the
            // percentage covers the whole export. For example, with jobs of 50, 30 and 20 assets
            // the total is 100, and the counter stands at 50 after the first job.
            pStatusInfo.NumberToCompute = GetAssetCount(oAssetExportJobs);

            int nCounter = 0;
            foreach (AssetExportJob pJob in oAssetExportJobs)
            {
                pStatusInfo.Status = "Exporting " + pJob.FileName;
                if (!ExportAssetTimeSteps(pJob.Assets, pJob.AssetType, pJob.FileName, sLocation,
                        sOutputFile, timeList, pJob.IsWater, pStatusInfo, ref nCounter)) 
                    return false;
            }

            ServiceModule.ShowMsg("Digital twin output has been exported to " + sLocation);
            return true;
        }

        /// <summary>
        /// Builds six water jobs or ten SWMM jobs, or none when the matching model info is null. A
        /// blank selection name returns the jobs unfiltered. A name the service cannot find returns
        /// an empty list, so nothing is exported.
        /// </summary>
        private List<AssetExportJob> GetAssetExportJobs(bool bIsWater)
        {
            var pJobs = new List<AssetExportJob>();
            if (bIsWater)
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo != null)
                {
                    // Junction.csv and Pump.csv also appear among the sewer jobs, but each call
                    // builds only one family, so names do not collide within one export.
                    pJobs.Add(new AssetExportJob{Assets = pModelInfo.Junctions, AssetType = (int)WaterAssetType.Junction, FileName = "Junction.csv", IsWater = true});
                    pJobs.Add(new AssetExportJob{Assets = pModelInfo.Reservoirs, AssetType = (int)WaterAssetType.Reservoir, FileName = "Reservoir.csv", IsWater = true});
                    pJobs.Add(new AssetExportJob{Assets = pModelInfo.Tanks, AssetType = (int)WaterAssetType.Tank, FileName = "Tank.csv", IsWater = true});
                    pJobs.Add(new AssetExportJob{Assets = pModelInfo.Pipes, AssetType = (int)WaterAssetType.Pipe, FileName = "Pipe.csv", IsWater = true});
                    pJobs.Add(new AssetExportJob{Assets = pModelInfo.Pumps, AssetType = (int)WaterAssetType.Pump, FileName = "Pump.csv", IsWater = true});
                    pJobs.Add(new AssetExportJob{Assets = pModelInfo.Valves, AssetType = (int)WaterAssetType.Valve, FileName = "Valve.csv", IsWater = true});
                }
            }
            else
            {
                CyneTra.Core.SWMM.SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo != null)
                {
                    pJobs.Add(new AssetExportJob{Assets = pModelInfo.Subcatchments, AssetType = (int)SewerAssetType.Subcatchment, FileName = "Subcatchment.csv"});
                    pJobs.Add(new AssetExportJob{Assets = pModelInfo.Junctions, AssetType = (int)SewerAssetType.Junction, FileName = "Junction.csv"});
                    pJobs.Add(new AssetExportJob{Assets = pModelInfo.Outfalls, AssetType = (int)SewerAssetType.Outfall, FileName = "Outfall.csv"});
                    pJobs.Add(new AssetExportJob{Assets = pModelInfo.Dividers, AssetType = (int)SewerAssetType.Divider, FileName = "Divider.csv"});
                    pJobs.Add(new AssetExportJob{Assets = pModelInfo.Storages, AssetType = (int)SewerAssetType.Storage, FileName = "Storage.csv"});
                    pJobs.Add(new AssetExportJob{Assets = pModelInfo.Conduits, AssetType = (int)SewerAssetType.Conduit, FileName = "Conduit.csv"});
                    pJobs.Add(new AssetExportJob{Assets = pModelInfo.Pumps, AssetType = (int)SewerAssetType.Pump, FileName = "Pump.csv"});
                    pJobs.Add(new AssetExportJob{Assets = pModelInfo.Orifices, AssetType = (int)SewerAssetType.Orifice, FileName = "Orifice.csv"});
                    pJobs.Add(new AssetExportJob{Assets = pModelInfo.Weirs, AssetType = (int)SewerAssetType.Weir, FileName = "Weir.csv"});
                    pJobs.Add(new AssetExportJob{Assets = pModelInfo.Outlets, AssetType = (int)SewerAssetType.Outlet, FileName = "Outlet.csv"});
                }
            }

            string sSelectionName = m_pRegInfo.CSVExportSelection?.Trim();
            if (string.IsNullOrEmpty(sSelectionName))
                return pJobs;

            SelectionInfo pSelectionInfo = AssetService.GetInstance().GetSelectionInfo(sSelectionName);
            if (pSelectionInfo == null)
                return new List<AssetExportJob>();

            foreach (AssetExportJob pJob in pJobs)
            {
                // Assets are kept only if their AssetId string is in the selection's ID set for
                // that type, and a null set empties the job. ToList fixes the result so the
                // counting and export passes see the same assets.
                HashSet<string> oAssetIds = pSelectionInfo.GetAssetIDs(pJob.AssetType);
                pJob.Assets = oAssetIds == null
                    ? Enumerable.Empty<object>()
                    : pJob.Assets.Cast<object>().Where(p => oAssetIds.Contains(GetAssetId(p))).ToList();
            }

            return pJobs;
        }

        /// <summary>
        /// Looks up a public AssetId property on the runtime type. If it is missing,
        /// Convert.ToString(null) gives an empty string, which will not match any selection ID.
        /// </summary>
        private static string GetAssetId(object pAsset)
        {
            var pProperty = pAsset.GetType().GetProperty("AssetId");
            return Convert.ToString(pProperty?.GetValue(pAsset));
        }

        private int GetAssetCount(IEnumerable<AssetExportJob> pJobs)
        {
            // Jobs whose Assets is null are skipped. If there are no active assets at all, the
            // result is 1, not 0.
            int nTotalAssetCount = (from pJob in pJobs where pJob.Assets != null from pAsset in pJob.Assets.Cast<object>() where IsActiveAsset(pAsset) select pAsset).Count();
            return Math.Max(1, nTotalAssetCount);
        }

        /// <summary>
        /// An asset counts as active unless it has a bool Active property set to false. A missing
        /// property or one of another type counts as active.
        /// </summary>
        private static bool IsActiveAsset(object pAsset)
        {
            var pProperty = pAsset.GetType().GetProperty("Active");
            return pProperty == null || pProperty.PropertyType != typeof(bool) || (bool)pProperty.GetValue(pAsset);
        }

        /// <summary>
        /// An empty result makes the all-time-step export stop with an "Output time data is not
        /// valid." message.
        /// </summary>
        private List<string> GetOutputTimeList(AssetRegInfo pRegInfo, string sOutputFile)
        {
            var timeList = new List<string>();
            if (pRegInfo.IsWater())
            {
                OptionTime pOptions = ModelService.GetInstance().ModelInfo?.OptionTime;
                if (pOptions == null)
                    return timeList;

                int nStep = pOptions.GetReportTimeStep();
                int nTotal = pOptions.GetTotalDuration();
                int nStartTime = pOptions.GetReportStartTime();
                // A non-positive step gives a single label, which also keeps the loop below from
                // running forever.
                if (nStep <= 0)
                {
                    timeList.Add(ModelUtl.GetTime(nStartTime, true));
                    return timeList;
                }

                // The end is inclusive. For example, start 0, step 3600 and total 86400 give 25
                // labels, and a start after the total gives none.
                while (nStartTime <= nTotal)
                {
                    timeList.Add(ModelUtl.GetTime(nStartTime, true));
                
                    nStartTime += nStep;
                }
            }
            else
            {
                // SWMM
                double dStartDate = 0;
                long nTimeStep = 0;
                long nNumPeriods = 0;
                string sError = "";
                if (!ModelService.GetInstance().ReadSWMMOutputTimeInfo(sOutputFile, ref dStartDate,
                        ref nTimeStep, ref nNumPeriods, ref sError))
                {
                    ServiceModule.ShowMsg(sError);
                    return timeList;
                }

                // Dividing by 86400 turns the step from seconds into a fraction of a day to match
                // the day-based start date. For example, 300 becomes about 0.003472.
                double dTimeDif = nTimeStep / 86400.0;

                // Labels begin at the first reporting period (i = 1), one step after the start
                // date, and not at the start date itself.
                for(long i = 1; i <= nNumPeriods; i++)
                    timeList.Add(SWMMModelInfo.GetSWMMTime(dStartDate +  dTimeDif * i));
            }

            return timeList;
        }


        /// <summary>
        /// Works in two phases. It first reads every active asset's series into memory and collects
        /// the union of field names in first-seen order, then writes the file. A cancel sets
        /// e.Cancel and a read error shows its message; both return false before this job's file is
        /// written.
        /// </summary>
        private bool ExportAssetTimeSteps(IEnumerable pAssets, int nAssetType,
            string sFileName, string sLocation, string sOutputFile, 
            List<string> pTimeList, bool bIsWater, ProgressStatusInfo pStatusInfo, ref int nCounter)
        {
            var oAssetTimeSeries = new List<Tuple<string, List<Dictionary<string, float>>>>();
            var oFieldNames = new List<string>();
            foreach (object pAsset in (pAssets ?? Enumerable.Empty<object>()))
            {
                if (!IsActiveAsset(pAsset))
                    continue;

                if (pStatusInfo.Worker.CancellationPending)
                {
                    pStatusInfo.WorkEventArgs.Cancel = true;
                    return false;
                }
                
                // Progress is reported only when the whole percent rises. For example, counter 37
                // of 200 gives 3700 / 200 = 18.
                int nPercentComplete = ((100 * nCounter) / pStatusInfo.NumberToCompute);
                if (nPercentComplete > pStatusInfo.HighestPercentageReached)
                {
                    pStatusInfo.HighestPercentageReached = nPercentComplete;
                    pStatusInfo.Worker.ReportProgress(nPercentComplete);
                }

                nCounter++;

                string sAssetId = GetAssetId(pAsset);
                // A missing NetworkIndex property gives 0. The same fallback applies to Elevation,
                // DepthMax and the GetMaxQ method below.
                int nNetworkIndex = Convert.ToInt32(pAsset.GetType().GetProperty("NetworkIndex")?.GetValue(pAsset) ?? 0);

                var pValueList = new List<Dictionary<string, float>>();
                string sError = "";
                bool bExportOK;
                if (bIsWater)
                {
                    float fValue = Convert.ToSingle(pAsset.GetType().GetProperty("Elevation")?.GetValue(pAsset) ?? 0);
                    bExportOK = ModelService.GetInstance().ReadOutputTSData(sOutputFile, nAssetType,
                        nNetworkIndex, 0, fValue, ref pValueList, ref sError, "Quality",
                        m_pRegInfo.FlowPrecision, m_pRegInfo.OutputPrecision, 
                        m_pRegInfo.WaterUnitInfos);
                }
                else
                {
                    double dDepthMax = Convert.ToDouble(pAsset.GetType().GetProperty("DepthMax")?.GetValue(pAsset) ?? 0);
                    // GetMaxQ is looked up as a public method with no parameters; assets without
                    // one pass 0.
                    var oGetMaxQ = pAsset.GetType().GetMethod("GetMaxQ", Type.EmptyTypes);
                    double dMaxFlow = Convert.ToDouble(oGetMaxQ?.Invoke(pAsset, null) ?? 0);
                    bExportOK = ModelService.GetInstance().ReadSWMMOutputTSData(sOutputFile, nAssetType,
                        nNetworkIndex, ref pValueList, ref sError, dDepthMax, dMaxFlow,
                        m_pRegInfo.FlowPrecision, m_pRegInfo.OutputPrecision, 
                        m_pRegInfo.SWMMUnitInfos);
                }

                if (!bExportOK)
                {
                    ServiceModule.ShowMsg(sError);
                    return false;
                }

                // Field names are merged across assets, so a field present on only some assets
                // still gets a column.
                foreach (string sField in pValueList.SelectMany(p => p.Keys).Distinct())
                {
                    if (!oFieldNames.Contains(sField))
                        oFieldNames.Add(sField);
                }

                oAssetTimeSeries.Add(Tuple.Create(sAssetId, pValueList));
            }

            var sPath = Path.Combine(sLocation, sFileName);
            using (var pSw = new StreamWriter(sPath, false, new UTF8Encoding(false)))
            using (var pCsv = new CsvWriter(pSw, CultureInfo.InvariantCulture, false))
            {
                pCsv.WriteField("AssetId");
                pCsv.WriteField("Time");
                foreach (string sField in oFieldNames)
                    pCsv.WriteField(sField);
                pCsv.NextRecord();

                foreach (var pResult in oAssetTimeSeries)
                {
                    // Each asset writes as many rows as the shorter of the time list and its
                    // series. For example, 25 labels with 24 value sets give 24 rows, which keeps
                    // the index in range.
                    int nRowCount = Math.Min(pTimeList.Count, pResult.Item2.Count);
                    for (int i = 0; i < nRowCount; i++)
                    {
                        pCsv.WriteField(pResult.Item1);
                        pCsv.WriteField(pTimeList[i]);
                        foreach (string sField in oFieldNames)
                        {
                            float fValue;
                            // A Status value of 2 or less is written as "Closed" and anything
                            // above as "Open". Other fields are written as numbers, and fields
                            // missing for that row become empty cells.
                            if (pResult.Item2[i].TryGetValue(sField, out fValue) && sField == "Status")
                                pCsv.WriteField(fValue <= 2 ? "Closed" : "Open");
                            else if (pResult.Item2[i].TryGetValue(sField, out fValue))
                                pCsv.WriteField(fValue);
                            else
                                pCsv.WriteField("");
                        }
                        pCsv.NextRecord();
                    }
                }
            }

            // The final 100 percent is reported only once the counter reaches the total, which
            // happens in the last job that has active assets.
            if (!pStatusInfo.Worker.CancellationPending && nCounter >= pStatusInfo.NumberToCompute)
                pStatusInfo.Worker.ReportProgress(100);

            return true;
        }

        /// <summary>
        /// Reads the target folder from the anonymous SenderObject through dynamic. It clears
        /// SenderObject on success. A failure that is not a cancel is thrown, which
        /// BackgroundWorker delivers to its completion handler as the error.
        /// </summary>
        private void DoWorkExportAllTimeSteps(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            var pStatusInfo = frmCreateProgressStatus.GetInstance()?.StatusInfo;
            if (worker == null || pStatusInfo?.SenderObject == null)
                return;

            dynamic pSelection = pStatusInfo.SenderObject;
            string sLocation = pSelection.Location;
            
            if (ExportAllTimeStepsToCsv(sLocation, worker, e))
                pStatusInfo.SenderObject = null;
            else if (!e.Cancel)
                throw new InvalidOperationException("Digital twin output could not be exported.");
        }

        
        /// <summary>
        /// SaveData must pass first. The summary files are always written on the UI thread before
        /// either export.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;

            var sLocation = txtLocation.Text;
            if (chkIncludeAllTimeStep.Checked)
            {
                ExportSummaryToCsv(sLocation);

                ProgressStatusInfo pStatusInfo = new ProgressStatusInfo("Export Status");
                // The folder reaches the worker only through this SenderObject, which
                // DoWorkExportAllTimeSteps reads back.
                pStatusInfo.SenderObject = new { Location = sLocation };
                // This count seeds the progress form; ExportAllTimeStepsToCsv computes it again on
                // the worker thread.
                pStatusInfo.NumberToCompute = GetAssetCount(GetAssetExportJobs(m_pRegInfo.IsWater()));

                frmCreateProgressStatus frm = new frmCreateProgressStatus();
                frm.BackgroundWorker.DoWork += DoWorkExportAllTimeSteps;
                if (!frm.Init(pStatusInfo, true))
                    return;

                // Show returns right away, so the export continues on the worker while the UI
                // stays responsive.
                frm.Show();
            }
            else
            {
                ExportSummaryToCsv(sLocation);

                ExportCurrentTimeStepToCsv(sLocation);
            }
        }

        /// <summary>
        /// The text box changes only when the dialog returns OK. Its TextChanged event then updates
        /// the Export button.
        /// </summary>
        private void btnBrowse_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog pBrowse = new FolderBrowserDialog();
            pBrowse.ShowNewFolderButton = true;
            pBrowse.Description = "Please select a folder for CSV files";
            pBrowse.UseDescriptionForTitle = true;

            var sDialog = pBrowse.ShowDialog();
            if (sDialog == DialogResult.OK)
            {
                txtLocation.Text = pBrowse.SelectedPath;
            }
        }

        private void SetControls()
        {
            // Whitespace-only text still enables Export; SaveData rejects it on click.
            okButton.Enabled = !string.IsNullOrEmpty(txtLocation.Text);
        }

        private void txtFile_TextChanged(object sender, EventArgs e)
        {
            SetControls();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Cancel button carries DialogResult.Cancel, while Export has none, so clicking Export
        /// does not close the form by itself. The location box's TextChanged is wired to
        /// txtFile_TextChanged, which keeps Export in step with the text.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmExportCSVFiles));
            label2 = new Label();
            button1 = new Button();
            okButton = new Button();
            txtLocation = new TextBox();
            btnBrowse = new Button();
            chkIncludeAllTimeStep = new CheckBox();
            label4 = new Label();
            cmbSavedSelection = new ComboBox();
            txtDescription = new TextBox();
            SuspendLayout();
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(15, 23);
            label2.Name = "label2";
            label2.Size = new Size(93, 20);
            label2.TabIndex = 36;
            label2.Text = "File location:";
            // 
            // button1
            // 
            button1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button1.DialogResult = DialogResult.Cancel;
            button1.Location = new Point(457, 173);
            button1.Margin = new Padding(4, 5, 4, 5);
            button1.Name = "button1";
            button1.Size = new Size(100, 34);
            button1.TabIndex = 33;
            button1.Text = "&Cancel";
            // 
            // okButton
            // 
            okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            okButton.Location = new Point(574, 173);
            okButton.Margin = new Padding(4, 5, 4, 5);
            okButton.Name = "okButton";
            okButton.Size = new Size(100, 34);
            okButton.TabIndex = 32;
            okButton.Text = "Export";
            okButton.Click += okButton_Click;
            // 
            // txtLocation
            // 
            txtLocation.Location = new Point(113, 18);
            txtLocation.Margin = new Padding(3, 4, 3, 4);
            txtLocation.Name = "txtLocation";
            txtLocation.Size = new Size(518, 27);
            txtLocation.TabIndex = 41;
            txtLocation.TextChanged += txtFile_TextChanged;
            // 
            // btnBrowse
            // 
            btnBrowse.Image = (Image)resources.GetObject("btnBrowse.Image");
            btnBrowse.Location = new Point(637, 19);
            btnBrowse.Name = "btnBrowse";
            btnBrowse.Size = new Size(37, 29);
            btnBrowse.TabIndex = 44;
            btnBrowse.UseVisualStyleBackColor = true;
            btnBrowse.Click += btnBrowse_Click;
            // 
            // chkIncludeAllTimeStep
            // 
            chkIncludeAllTimeStep.AutoSize = true;
            chkIncludeAllTimeStep.Location = new Point(15, 56);
            chkIncludeAllTimeStep.Name = "chkIncludeAllTimeStep";
            chkIncludeAllTimeStep.Size = new Size(171, 24);
            chkIncludeAllTimeStep.TabIndex = 45;
            chkIncludeAllTimeStep.Text = "Include all time steps";
            chkIncludeAllTimeStep.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(267, 57);
            label4.Name = "label4";
            label4.Size = new Size(184, 20);
            label4.TabIndex = 57;
            label4.Text = "Apply to saved selection *:";
            // 
            // cmbSavedSelection
            // 
            cmbSavedSelection.FormattingEnabled = true;
            cmbSavedSelection.Location = new Point(457, 54);
            cmbSavedSelection.Margin = new Padding(3, 4, 3, 4);
            cmbSavedSelection.Name = "cmbSavedSelection";
            cmbSavedSelection.Size = new Size(217, 28);
            cmbSavedSelection.TabIndex = 56;
            // 
            // txtDescription
            // 
            txtDescription.Location = new Point(15, 89);
            txtDescription.Multiline = true;
            txtDescription.Name = "txtDescription";
            txtDescription.ReadOnly = true;
            txtDescription.Size = new Size(659, 76);
            txtDescription.TabIndex = 72;
            txtDescription.Text = "* To improve export performance for large networks, please apply a saved selection. Saved selections apply only to digital twin results.";
            // 
            // frmExportCSVFiles
            // 
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(689, 226);
            Controls.Add(txtDescription);
            Controls.Add(label4);
            Controls.Add(cmbSavedSelection);
            Controls.Add(chkIncludeAllTimeStep);
            Controls.Add(btnBrowse);
            Controls.Add(txtLocation);
            Controls.Add(label2);
            Controls.Add(button1);
            Controls.Add(okButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Margin = new Padding(4, 5, 4, 5);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmExportCSVFiles";
            Padding = new Padding(12, 14, 12, 14);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Export Results to CSV Files";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
