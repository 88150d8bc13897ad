/*
 * Imports UDF zones, their sequences, per-sequence valve states and optional hydrant data from DBF
 * tables in a chosen folder into the current asset project. Browse fills the folder box. The
 * Import click checks the folder and the required tables on the UI thread and asks before
 * overwriting zone names that already exist. It then opens a progress form whose background worker
 * runs DoWorkImport. The worker rereads the tables, builds zones keyed by ID, attaches sequences
 * by their RUN value and valve states by sequence ID, saves each zone, and merges hydrants into
 * the stored UDF model info. It then switches back to the UI thread to refresh the tree, run
 * condition evaluation and show a result label.
 */
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.UDF;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace CyneTra.AssetModule.UDF
{
    public partial class frmUDFImportDBF : Form
    {
        /// <summary>
        /// Indicates whether or not the active zone is updated.
        /// </summary>
        public bool m_bActiveZoneUpdated = false;

        public frmUDFImportDBF()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns true whatever InitControls finds, so callers cannot use it to detect missing
        /// asset registry info.
        /// </summary>
        public bool Init()
        {
            InitControls();
            return true;
        }

        /// <summary>
        /// Fails only when AssetService has no AssetRegInfo loaded; no control is changed here.
        /// </summary>
        private bool InitControls()
        {
            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (assetRegInfo == null)
                return false;

            return true;
        }

        /// <summary>
        /// Validate makes the focused control commit any pending edit before the form closes.
        /// </summary>
        private void frmScenarioDesigner_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            this.Validate();
        }

        /// <summary>
        /// Front-end checks run on the UI thread so that problems can be shown in message boxes
        /// before any background work starts. Both result labels are hidden first, so a label from
        /// a previous run never stays on screen.
        /// </summary>
        private void btnImport_Click(object sender, EventArgs e)
        {
            this.Validate();

            lblError.Visible = false;
            lblOK.Visible = false;

            string strUDFFolder = txtFolder.Text;
            if (string.IsNullOrEmpty(strUDFFolder))
            {
                MessageBox.Show(this, "Please select an UDF folder.", "UDF");
                return;
            }

            if (!Directory.Exists(strUDFFolder))
            {
                MessageBox.Show(this, "The selected folder does not exist.", "UDF");
                return;
            }

            // UDFRUN.DBF and UDFSEQ.DBF must both exist. SEQVALVE.DBF and UDFHYDR.DBF are not
            // checked here; the worker handles them.
            string strUDFRUNFile = Path.Combine(strUDFFolder, "UDFRUN.DBF");
            if (!File.Exists(strUDFRUNFile))
            {
                MessageBox.Show(this, "UDFRUN.DBF does not exist.", "UDF");
                return;
            }

            string strUDFSEQFile = Path.Combine(strUDFFolder, "UDFSEQ.DBF");
            if (!File.Exists(strUDFSEQFile))
            {
                MessageBox.Show(this, "UDFSEQ.DBF does not exist.", "UDF");
                return;
            }

            string strErr = "";
            // ReadDbf returns null on failure and puts the reason in strErr, which is shown
            // unchanged.
            DataTable dtUDFZone = DBFUtl.ReadDbf(strUDFRUNFile, ref strErr);
            if (dtUDFZone == null)
            {
                ServiceModule.ShowMsg(strErr, MessageCategory.Error);
                return;
            }

            // The ID column is required because zone names come only from it; without it every
            // later lookup would have nothing to key on.
            if (dtUDFZone.Columns == null || !dtUDFZone.Columns.Contains("ID"))
            {
                ServiceModule.ShowMsg("Invalid UDF zone table.", MessageCategory.Error);
                return;
            }

            if (dtUDFZone.Rows == null || dtUDFZone.Rows.Count < 1)
            {
                ServiceModule.ShowMsg("UDF zone table is empty.", MessageCategory.Error);
                return;
            }

            // Test if there are duplicated zones.
            List<string> lstExistingZones = AssetService.GetInstance().GetUDFFolders();
            // The overwrite question is asked only when the project already has zones; an empty or
            // null list skips the check.
            if (lstExistingZones != null && lstExistingZones.Count > 0)
            {
                // The set holds upper-cased, non-blank new zone IDs, so "z1" in the DBF matches an
                // existing "Z1".
                HashSet<string> hsNewZones = new HashSet<string>();
                int nNewZoneCount = dtUDFZone.Rows.Count;

                for (int i = 0; i < nNewZoneCount; i++)
                {
                    DataRow dr = dtUDFZone.Rows[i];
                    string strNewZone = StringHandling.DBObj2Str(dr["ID"]).ToUpper();
                    if (string.IsNullOrEmpty(strNewZone))
                        continue;
                    if (hsNewZones.Contains(strNewZone))
                        continue;
                    hsNewZones.Add(strNewZone);
                }

                foreach (string strExistingZone in lstExistingZones)
                {
                    if (string.IsNullOrEmpty(strExistingZone))
                        continue;
                    if (hsNewZones.Contains(strExistingZone.ToUpper()))
                    {
                        // The question is asked once, at the first clashing name. Yes stops the
                        // scan and goes on with the import; No cancels the whole import.
                        DialogResult dr = MessageBox.Show("One or more UDF zones already exist in the current UDF project. Do you want to overwrite them?", "UDF", MessageBoxButtons.YesNo);
                        if (dr == DialogResult.Yes)
                            break;
                        return;
                    }
                }
            }
            // End test.

            ProgressStatusInfo info = new ProgressStatusInfo("Import UDF Zones and Sequences");
            // Cancelable lets the worker see CancellationPending; each import loop checks it and
            // stops early.
            info.Cancelable = true;
            frmCreateProgressStatus frm = new frmCreateProgressStatus();
            frm.BackgroundWorker.DoWork += DoWorkImport;
            // DoWorkImport is attached before Init, so the worker has its handler when the
            // progress form starts it. If Init fails, nothing runs.
            if (!frm.Init(info, true))
                return;
            // Show is not modal, so this click handler returns while the import continues in the
            // background.
            frm.Show();
        }

        /// <summary>
        /// Resolves the run folder for the scenario name, writes the model data there, then stores
        /// it through SaveAlternativeModelData. An empty path returns false before anything is
        /// written.
        /// </summary>
        private bool SaveScenario(ScenarioInfo pScenInfo, WaterModelInfo pModelInfo)
        {
            string strRunPath = AssetService.GetInstance().GetModelRunPath(pScenInfo.Name, true);
            if (string.IsNullOrEmpty(strRunPath))
                return false;
            pModelInfo.SaveData(strRunPath);
            return AssetService.GetInstance().SaveAlternativeModelData(pScenInfo, pModelInfo);
        }

        /// <summary>
        /// Same steps as the water model overload, but for a SWMM model.
        /// </summary>
        private bool SaveScenario(ScenarioInfo pScenInfo, CyneTra.Core.SWMM.SWMMModelInfo pModelInfo)
        {
            string strScenarioPath = AssetService.GetInstance().GetModelRunPath(pScenInfo.Name, true);
            if (string.IsNullOrEmpty(strScenarioPath))
                return false;
            pModelInfo.SaveData(strScenarioPath);
            return AssetService.GetInstance().SaveAlternativeModelData(pScenInfo, pModelInfo);
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread, so it rereads the files rather than sharing the
        /// tables that the click handler already loaded. Failures the click handler has already
        /// checked return silently; only later checks show messages.
        /// </summary>
        private void DoWorkImport(object sender, DoWorkEventArgs e)
        {
            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (assetRegInfo == null)
                return;

            // WinForms controls must be read on the thread that created them, so the folder text
            // is fetched through Invoke.
            string strUDFFolder = (string)txtFolder.Invoke(new Func<string>(() => txtFolder.Text));
            if (string.IsNullOrEmpty(strUDFFolder))
                return;

            if (!Directory.Exists(strUDFFolder))
            {
                return;
            }

            string strUDFRUNFile = Path.Combine(strUDFFolder, "UDFRUN.DBF");
            if (!File.Exists(strUDFRUNFile))
            {
                return;
            }

            string strErr = "";
            DataTable dtUDFZone = DBFUtl.ReadDbf(strUDFRUNFile, ref strErr);
            if (dtUDFZone == null)
            {
                return;
            }

            if (dtUDFZone.Columns == null || !dtUDFZone.Columns.Contains("ID"))
            {
                return;
            }

            if (dtUDFZone.Rows == null || dtUDFZone.Rows.Count < 1)
                return;

            strUDFRUNFile = Path.Combine(strUDFFolder, "UDFSEQ.DBF");
            if (!File.Exists(strUDFRUNFile))
            {
                return;
            }

            DataTable dtUDFSEQ = DBFUtl.ReadDbf(strUDFRUNFile, ref strErr);
            if (dtUDFSEQ == null)
            {
                ServiceModule.ShowMsg(strErr, MessageCategory.Error);
                return;
            }

            if (dtUDFSEQ.Columns == null || !dtUDFSEQ.Columns.Contains("ID"))
            {
                ServiceModule.ShowMsg("Invalid sequence table.", MessageCategory.Error);
                return;
            }

            if (dtUDFSEQ.Rows == null || dtUDFSEQ.Rows.Count < 1)
            {
                ServiceModule.ShowMsg("The sequence table is empty.", MessageCategory.Error);
                return;
            }

            // nMaxCount is the denominator for progress. It adds up the sequence, valve and
            // hydrant row counts. Example: 50 sequences, 150 valve rows and no hydrant file give
            // 200.
            int nMaxCount = dtUDFSEQ.Rows.Count;
            if (nMaxCount < 1)
                return;

            strUDFRUNFile = Path.Combine(strUDFFolder, "SEQVALVE.DBF");
            if (!File.Exists(strUDFRUNFile))
            {
                ServiceModule.ShowMsg("The sequence valve table doesn't exist.", MessageCategory.Error);
                return;
            }

            DataTable dtValve = DBFUtl.ReadDbf(strUDFRUNFile, ref strErr);
            if (dtValve == null)
            {
                ServiceModule.ShowMsg(strErr, MessageCategory.Error);
                return;
            }

            if (dtValve.Columns == null || !dtValve.Columns.Contains("ID"))
            {
                ServiceModule.ShowMsg("Invalid sequence valve table.", MessageCategory.Error);
                return;
            }

            if (dtValve.Rows == null)
            {
                ServiceModule.ShowMsg("The sequence table is empty.", MessageCategory.Error);
                return;
            }

            // The valve table may be empty; only a null Rows collection stops the import.
            nMaxCount += dtValve.Rows.Count;

            DataTable dtHydrant = null;
            int nHydrantCount = 0;

            strUDFRUNFile = Path.Combine(strUDFFolder, "UDFHYDR.DBF");
            // The hydrant table is optional. If it is missing or cannot be read, hydrants are
            // skipped without a message and add nothing to nMaxCount.
            if (File.Exists(strUDFRUNFile))
            {
                dtHydrant = DBFUtl.ReadDbf(strUDFRUNFile, ref strErr);
                if (dtHydrant != null && dtHydrant.Rows != null)
                {
                    nHydrantCount = dtHydrant.Rows.Count;
                    nMaxCount += nHydrantCount;
                }
            }

            int nRecordIndex = 0;

            string strOrgActZone = assetRegInfo.ActiveScenario;

            BackgroundWorker worker = sender as BackgroundWorker;
            // The progress form's shared StatusInfo gets this worker and its event args, so the
            // loops below can report progress and set Cancel through it.
            ProgressStatusInfo statusInfo = frmCreateProgressStatus.GetInstance().StatusInfo;
            statusInfo.Worker = worker;
            statusInfo.WorkEventArgs = e;

            int nImported = 0;
            int nZoneTotal = dtUDFZone.Rows.Count;
            // Zones are keyed by their exact ID text, unlike the case-insensitive overwrite check.
            // Sequences must give the same spelling in RUN to be attached.
            Dictionary<string, UDFZoneInfo> dicZone = new Dictionary<string, UDFZoneInfo>();

            for (int i = 0; i < nZoneTotal; i++)
            {
                DataRow dr = dtUDFZone.Rows[i];
                string strZone = StringHandling.DBObj2Str(dr["ID"]);
                if (string.IsNullOrEmpty(strZone))
                    continue;

                UDFZoneInfo zoneInfo = new UDFZoneInfo();
                zoneInfo.Name = strZone;
                zoneInfo.Description = StringHandling.DBObj2Str(dr["DESCRIPT"]);
                zoneInfo.MinVel = StringHandling.DBObj2Dbl(dr["MIN_VELOC"]);
                zoneInfo.MaxVol = StringHandling.DBObj2Dbl(dr["MAX_VOLUME"]);
                zoneInfo.MinResPress = StringHandling.DBObj2Dbl(dr["MIN_PRESS"]);
                zoneInfo.MinSysPress = StringHandling.DBObj2Dbl(dr["CHK_PRESS"]);
                zoneInfo.MinShearStress = StringHandling.DBObj2Dbl(dr["STRESS"]);
                // MaxSysVel is set only when MAX_VEL is positive. A zero or blank value leaves the
                // UDFZoneInfo default in place.
                if (StringHandling.DBObj2Dbl(dr["MAX_VEL"]) > 0)
                {
                    zoneInfo.MaxSysVel = StringHandling.DBObj2Dbl(dr["MAX_VEL"]);
                }

                // A repeated zone ID replaces the earlier entry, so only the last row with that ID
                // is saved.
                dicZone[strZone] = zoneInfo;
            }

            Dictionary<string, UDFSequenceInfo> dicSeq = new Dictionary<string, UDFSequenceInfo>();
            DataView dvSeq = dtUDFSEQ.DefaultView;
            // With this sort, sequences are added to each zone's list grouped by zone and in SEQ
            // order. Example: rows (Z1, 3) and (Z1, 1) are added as 1 then 3.
            dvSeq.Sort = "RUN ASC, SEQ ASC";

            foreach (DataRowView drv in dvSeq)
            {
                DataRow dr = drv.Row;
                string strSeqName = StringHandling.DBObj2Str(dr["ID"]);
                if (string.IsNullOrEmpty(strSeqName))
                    continue;
                string strZone = StringHandling.DBObj2Str(dr["RUN"]);
                if (string.IsNullOrEmpty(strZone))
                    continue;

                statusInfo.Message = "Importing Zone " + strZone + "...";
                if (statusInfo.Worker.CancellationPending)
                {
                    statusInfo.WorkEventArgs.Cancel = true;
                    break;
                }

                // Sequences whose RUN names no known zone are skipped; they are not counted in
                // nImported and do not advance nRecordIndex.
                if (!dicZone.ContainsKey(strZone))
                    continue;
                UDFZoneInfo zoneInfo = dicZone[strZone];
                if (zoneInfo == null)
                    continue;

                if (zoneInfo.Sequences == null)
                    zoneInfo.Sequences = new List<UDFSequenceInfo>();

                UDFSequenceInfo seqInfo = new UDFSequenceInfo();
                seqInfo.Name = strSeqName;
                seqInfo.Description = StringHandling.DBObj2Str(dr["DESCRIPT"]);
                seqInfo.Order = StringHandling.DBObj2Int(dr["SEQ"]);
                seqInfo.FlushDate = StringHandling.DBObj2Str(dr["DATE"]);
                seqInfo.StartTime = StringHandling.DBObj2Str(dr["START_TIME"]);
                seqInfo.TurnOvers = StringHandling.DBObj2Int(dr["LENGTH"]);
                seqInfo.Minutes = StringHandling.DBObj2Dbl(dr["DURATION"]);
                seqInfo.PrimaryHydrant = StringHandling.DBObj2Str(dr["HYDRANT1"]);
                seqInfo.SecondaryHydrant = StringHandling.DBObj2Str(dr["HYDRANT2"]);
                string strFlushPipes = StringHandling.DBObj2Str(dr["PIPES"]);
                if (!string.IsNullOrEmpty(strFlushPipes))
                {
                    // Pipe IDs are split on commas only, with no trimming, so "P1, P2" yields "P1"
                    // and " P2".
                    seqInfo.FlushPipes = strFlushPipes.Split(',').ToList();
                }
                // An optional text file named after the sequence ID, in the same folder, supplies
                // its comments.
                string strFileName = Path.Combine(strUDFFolder, strSeqName + ".txt");
                if (File.Exists(strFileName))
                {
                    seqInfo.Comments = File.ReadAllText(strFileName);
                }
                zoneInfo.Sequences.Add(seqInfo);
                // dicSeq lets valve rows find their sequence by ID. With duplicate sequence IDs,
                // the later one wins the lookup, but both stay in their zone's list.
                dicSeq[strSeqName] = seqInfo;

                nImported++;

                // The percentage is computed before the increment, using integer division.
                // Example: record 7 of 200 gives 700 / 200 = 3. Progress is reported only when it
                // passes the highest value so far, so each percent step is reported at most once.
                int nPercentage = 100 * nRecordIndex / nMaxCount;
                if (nPercentage > statusInfo.HighestPercentageReached)
                {
                    statusInfo.HighestPercentageReached = nPercentage;
                    statusInfo.Worker.ReportProgress(nPercentage);
                }
                nRecordIndex++;
            }

            // Valves.
            statusInfo.Message = "Importing sequence valve status...";

            DataView dvValve = dtValve.DefaultView;
            dvSeq.Sort = "ID ASC, SEQ ASC";

            foreach (DataRowView drvValve in dvValve)
            {
                DataRow drValve = drvValve.Row;
                string strSeqName = StringHandling.DBObj2Str(drValve["ID"]);
                if (string.IsNullOrEmpty(strSeqName))
                    continue;

                if (statusInfo.Worker.CancellationPending)
                {
                    statusInfo.WorkEventArgs.Cancel = true;
                    break;
                }

                if (!dicSeq.ContainsKey(strSeqName))
                    continue;
                UDFSequenceInfo seqInfo = dicSeq[strSeqName];
                if (seqInfo == null)
                    continue;

                if (seqInfo.Valves == null)
                    seqInfo.Valves = new List<UDFValveStatus>();

                string strValveID = StringHandling.DBObj2Str(drValve["VALVE_ID"]);
                if (string.IsNullOrEmpty(strValveID))
                    continue;

                UDFValveStatus valveStatus = new UDFValveStatus();
                valveStatus.AssetId = strValveID;
                // A STATUS of 0 means open; any other value, including one that cannot be read as
                // a number, means closed.
                if (StringHandling.DBObj2Int(drValve["STATUS"]) == 0)
                    valveStatus.Status = SEQVavleStatus.Open;
                else
                    valveStatus.Status = SEQVavleStatus.Closed;

                seqInfo.Valves.Add(valveStatus);

                int nPercentage = 100 * nRecordIndex / nMaxCount;
                if (nPercentage > statusInfo.HighestPercentageReached)
                {
                    statusInfo.HighestPercentageReached = nPercentage;
                    statusInfo.Worker.ReportProgress(nPercentage);
                }
                nRecordIndex++;
            }

            // This step runs whether or not a loop ended by cancellation, so every zone built so
            // far is saved, each with the sequences and valves it has gathered.
            foreach (KeyValuePair<string, UDFZoneInfo> kvp in dicZone)
            {
                AssetService.GetInstance().SaveUDFZoneInfoToDB(kvp.Value);
            }

            if (dtHydrant != null && nHydrantCount > 0)
            {
                statusInfo.Message = "Importing hydrant data...";

                // Existing hydrant data is loaded and merged rather than replaced: new IDs are
                // added, and hydrants already present are updated in place.
                UDFAssetModelInfo modelInfo = AssetService.GetInstance().GetUDFAssetModelInfo();
                if (modelInfo == null)
                    modelInfo = new UDFAssetModelInfo();

                if (modelInfo.Hydrants == null)
                    modelInfo.Hydrants = new Dictionary<string, UDFHydrant>();

                for (int i = 0; i < nHydrantCount; i++)
                {
                    DataRow dr = dtHydrant.Rows[i];

                    string strHydrantID = StringHandling.DBObj2Str(dr["ID"]);
                    if (string.IsNullOrEmpty(strHydrantID))
                        continue;

                    float fFlowCoeff = StringHandling.DBObj2Float(dr["FLOW_COEFF"]);
                    // Hydrants without a positive flow coefficient are skipped before the cancel
                    // check and do not advance progress.
                    if (fFlowCoeff <= 0)
                        continue;

                    if (statusInfo.Worker.CancellationPending)
                    {
                        statusInfo.WorkEventArgs.Cancel = true;
                        break;
                    }

                    if (!modelInfo.Hydrants.ContainsKey(strHydrantID))
                        modelInfo.Hydrants[strHydrantID] = new UDFHydrant(fFlowCoeff, true);

                    UDFHydrant hydInfo = modelInfo.Hydrants[strHydrantID];

                    hydInfo.AssetId = strHydrantID;
                    hydInfo.PipeID = StringHandling.DBObj2Str(dr["PIPE_ID"]);
                    hydInfo.EmitterCoeff = fFlowCoeff;
                    hydInfo.Elevation = StringHandling.DBObj2Float(dr["ELEVATION"]);
                    hydInfo.Roughness = StringHandling.DBObj2Float(dr["LAT_ROUGH"]);
                    hydInfo.Length = StringHandling.DBObj2Float(dr["LAT_LEN"]);
                    hydInfo.Diameter = StringHandling.DBObj2Float(dr["LAT_DIA"]);
                    hydInfo.MinorLoss = StringHandling.DBObj2Float(dr["LAT_MINOR"]);

                    int nPercentage = 100 * nRecordIndex / nMaxCount;
                    if (nPercentage > statusInfo.HighestPercentageReached)
                    {
                        statusInfo.HighestPercentageReached = nPercentage;
                        statusInfo.Worker.ReportProgress(nPercentage);
                    }
                    nRecordIndex++;
                }

                // The model info is saved once, after the loop, including when the loop was
                // stopped by cancellation.
                AssetService.GetInstance().SaveUDFAssetModelInfo(modelInfo);
            }

            // UI updates go through the WPF application dispatcher, because this code is still on
            // the worker thread.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // Update the tree.
                if (DocWinData.Instance != null)
                    DocWinData.Instance.UpdateUDFTree();

                // After the tree is rebuilt, condition evaluation is requested through the model
                // service.
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.UDFEvalConditions });

                if (nImported > 0)
                {
                    // nZoneTotal is the zone table's row count, including rows with a blank ID,
                    // not the number of zones that received sequences.
                    lblOK.Text = $"{nImported} sequence(s) in {nZoneTotal} zone(s) imported.";
                    lblOK.Visible = true;
                }
                else
                {
                    lblError.Text = "0 sequence imported.";
                    lblError.Visible = true;
                }
            });
        }

        /// <summary>
        /// Does nothing when no asset registry info is loaded. Otherwise the chosen path goes into
        /// txtFolder only when the dialog returns OK, so a cancelled dialog keeps the previous
        /// folder.
        /// </summary>
        private void btnBrowse_Click(object sender, EventArgs e)
        {
            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (assetRegInfo == null)
                return;

            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                folderBrowserDialog.Description = "Please select a folder containing UDF DBF tables.";
                folderBrowserDialog.UseDescriptionForTitle = true;
                folderBrowserDialog.ShowNewFolderButton = true;

                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    txtFolder.Text = folderBrowserDialog.SelectedPath;
                }
            }
        }

    }
}
