/*
 * Holds one fire flow zone and lets either the buttons or named semantic commands act on it
 * through the same private methods, so both paths share one behaviour. Init must be called before
 * anything else, because every other method reads m_pFFZoneInfo and relies on Init having replaced
 * null records and options. The zone's record list is edited in place: the grid binds a
 * BindingList that wraps that same list, Load appends to it, and Allocate, Run, Rating and Clear
 * change the records it holds. RunZone writes the progress fields that ReadSemanticState reports.
 * Nothing is stored until OK or a successful run calls SaveFireflowZoneInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Edits one fire flow scenario (zone): its description and its sites with their required
    /// flow, and runs it. Load fills the sites from the model's hydrants or junctions (as the
    /// zone's options choose), Allocate Demand gives the selected sites (or all) the default fire
    /// flow, Run solves the zone and stores the results on the sites and the junctions, Rating
    /// grades them, Map draws them and Options edits the zone's options. OK saves the zone.
    /// </summary>
    public partial class frmSystemSafety : Form
    {
        /// <summary>
        /// Set by Init and never replaced afterwards; the form works on the caller's object, so the
        /// caller sees the changes even when the form is cancelled.
        /// </summary>
        private FireflowZoneInfo m_pFFZoneInfo;
        private BindingList<FireflowRecord> m_pRecords;
        /// <summary>
        /// Progress fields are written only by RunZone and read only by ReadSemanticState.
        /// </summary>
        private bool m_bRunning = false;
        private string m_sProgressMessage = "";
        private string m_sProgressStatus = "";
        private int m_nProgressPercent = 0;
        /// <summary>
        /// True only after CloseSemanticDialog has saved successfully, so callers can tell a saved
        /// close from a cancel.
        /// </summary>
        public bool m_bOK = false;

        public frmSystemSafety()
        {
            InitializeComponent();
        }

        public bool Init(FireflowZoneInfo pFFZoneInfo)
        {
            // Both checks return before any field is set, so a failed Init leaves the form
            // unbound.
            if (pFFZoneInfo == null) return false;
            if (ModelService.GetInstance().ModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.Warning);
                return false;
            }

            m_pFFZoneInfo = pFFZoneInfo;
            m_bOK = false;
            // Replacing null here lets every later method use FireflowRecords and FireflowOption
            // without null checks.
            if (m_pFFZoneInfo.FireflowRecords == null) m_pFFZoneInfo.FireflowRecords = new List<FireflowRecord>();
            if (m_pFFZoneInfo.FireflowOption == null) m_pFFZoneInfo.FireflowOption = new FireflowOption();

            Text = "Fire Flow - " + m_pFFZoneInfo.Name;
            txtName.Text = m_pFFZoneInfo.Name;
            txtDescription.Text = m_pFFZoneInfo.Description ?? "";
            RefreshGrid();
            return true;
        }

        private void RefreshGrid()
        {
            // The BindingList wraps the zone's list rather than copying it, so grid edits reach
            // the records directly; clearing DataSource first makes the grid rebind to the new
            // wrapper.
            m_pRecords = new BindingList<FireflowRecord>(m_pFFZoneInfo.FireflowRecords);
            gridRecords.DataSource = null;
            gridRecords.DataSource = m_pRecords;
            lblCount.Text = m_pFFZoneInfo.FireflowRecords.Count + " sites";
        }

        private List<FireflowRecord> GetTargetRecords()
        {
            // Rows whose bound item is not a FireflowRecord are dropped.
            var pSelected = gridRecords.SelectedRows.Cast<DataGridViewRow>()
                .Select(r => r.DataBoundItem as FireflowRecord).Where(r => r != null).ToList();
            // With no rows selected, every record is the target: with 10 sites and 3 rows selected
            // the result holds 3, and with none selected it holds 10.
            return pSelected.Count > 0 ? pSelected : m_pFFZoneInfo.FireflowRecords.ToList();
        }

        /// <summary>
        /// Adds the sites of the model that the zone does not hold yet: the hydrants (junctions
        /// described "HYDRANT_id") when the zone targets hydrants, else every junction.
        /// </summary>
        internal int LoadSites()
        {
            var pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return 0;
            var junDict = pModelInfo.GetJunctionDictionary();
            // In hydrant mode the IDs come from the values of the hydrant dictionary, not its
            // keys.
            IEnumerable<string> pIDs = m_pFFZoneInfo.FireflowOption.FireflowTarget == FireflowTarget.Hydrants
                ? m_pFFZoneInfo.GetHydrantJunctionDictionary(junDict).Values
                : junDict.Keys;

            // HashSet.Add returns false for an ID already present, which skips both sites the zone
            // already has and repeats within pIDs. With existing A and B and incoming B, C, C and
            // an empty ID, only C is added and 1 is returned.
            var pExisting = new HashSet<string>(m_pFFZoneInfo.FireflowRecords.Select(r => r.AssetId));
            int nAdded = 0;
            foreach (string sID in pIDs)
            {
                if (string.IsNullOrEmpty(sID) || !pExisting.Add(sID)) continue;
                m_pFFZoneInfo.FireflowRecords.Add(new FireflowRecord { AssetId = sID, Demand = m_pFFZoneInfo.FireflowOption.DefaultDemand });
                nAdded++;
            }
            RefreshGrid();
            return nAdded;
        }

        internal int AllocateDemand()
        {
            var pTargets = GetTargetRecords();
            // Overwrites any demand already set, including one typed in the grid.
            foreach (var pRec in pTargets) pRec.Demand = m_pFFZoneInfo.FireflowOption.DefaultDemand;
            // Records change in place, so a repaint is enough and no rebinding is needed.
            gridRecords.Refresh();
            return pTargets.Count;
        }

        private void ClearResults()
        {
            m_pFFZoneInfo.ClearFireflowResults();
            gridRecords.Refresh();
        }

        private async Task<bool> RunZone()
        {
            // An empty zone is refused before any progress state changes.
            if (m_pFFZoneInfo.FireflowRecords.Count < 1)
            {
                ServiceModule.ShowMsg("The fire flow scenario has no sites.", MessageCategory.Warning);
                return false;
            }

            m_bRunning = true;
            m_sProgressStatus = "running";
            m_sProgressMessage = "Running fire flow scenario " + m_pFFZoneInfo.Name + ".";
            m_nProgressPercent = 0;
            bool bRet = false;
            try
            {
                // The description is copied first so that the save after a successful run stores
                // the text being edited.
                m_pFFZoneInfo.Description = txtDescription.Text;
                bRet = await ModelModule.RunWaterModel(true, false, false, 0, true, true, false, false, false, false, false, false, -1, null, false, m_pFFZoneInfo, false, null);
                if (bRet)
                {
                    var pModelInfo = ModelService.GetInstance().ModelInfo;
                    if (pModelInfo != null && pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
                        pModelInfo.SaveFireflowResultToJunctions(m_pFFZoneInfo);
                    AssetService.GetInstance().SaveFireflowZoneInfo(m_pFFZoneInfo);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    Logger.AddLog(LogArea.FireFlow, LogAction.Run, "Fire Flow", m_pFFZoneInfo.Name, "Run Fire Flow scenario.");
                }
            }
            finally
            {
                m_bRunning = false;
                m_sProgressStatus = bRet ? "completed" : "failed";
                m_sProgressMessage = bRet ? "Fire flow run completed." : "Fire flow run failed.";
                m_nProgressPercent = bRet ? 100 : 0;
                gridRecords.Refresh();
            }
            return bRet;
        }

        private void ShowMap()
        {
            var frm = new frmCreateHydrantFFMap();
            if (frm.Init(m_pFFZoneInfo)) frm.ShowDialog(this);
        }

        private bool HasResults()
        {
            // A zone counts as having results when any record has a nonzero available flow or
            // residual pressure, so a zone whose values are all zero reads as not run.
            return m_pFFZoneInfo.FireflowRecords.Any(r => r.FireAvailableFlow != 0 || r.ResPress != 0);
        }

        /// <summary>Opens the zone's options modally; onShown gets the options form before it blocks.</summary>
        public async Task<bool> OpenOptionsSemanticDialogAsync(Action<frmFireflowOption> onShown)
        {
            var frm = new frmFireflowOption();
            // When the options form's Init fails, no dialog is shown and onShown is not called.
            if (!await frm.Init(m_pFFZoneInfo.FireflowOption)) return false;
            onShown?.Invoke(frm);
            frm.ShowDialog(this);
            return true;
        }

        private bool SaveData()
        {
            // Copies the edited description before saving; when the save fails, an error is shown
            // and false is returned.
            m_pFFZoneInfo.Description = txtDescription.Text;
            if (!AssetService.GetInstance().SaveFireflowZoneInfo(m_pFFZoneInfo))
            {
                ServiceModule.ShowMsg("Failed to save fire flow scenario " + m_pFFZoneInfo.Name + ".", MessageCategory.Error);
                return false;
            }
            return true;
        }

        public FireFlowSystemSafetySemanticState ReadSemanticState()
        {
            // The null-conditional operators let this be read before Init: the ID becomes empty,
            // the count 0 and CanMap false. DemandCount counts only sites whose demand is above
            // zero.
            return new FireFlowSystemSafetySemanticState
            {
                FireFlowId = m_pFFZoneInfo?.Name ?? "",
                Title = Text,
                ProgressMessage = m_sProgressMessage,
                ProgressStatus = m_sProgressStatus,
                DemandCount = m_pFFZoneInfo?.FireflowRecords?.Count(r => r.Demand > 0) ?? 0,
                IsRunning = m_bRunning,
                ProgressPercent = m_nProgressPercent,
                CanMap = m_pFFZoneInfo != null && HasResults(),
            };
        }

        public bool CloseSemanticDialog(bool saveChanges)
        {
            // When the save fails, the form stays open and m_bOK stays false.
            if (saveChanges)
            {
                if (!SaveData()) return false;
                m_bOK = true;
            }
            Close();
            return true;
        }

        public async Task<SemanticCommandCompletion> InvokeSemanticElementAsync(string elementId)
        {
            switch (elementId)
            {
                case "run":
                    return await RunZone()
                        ? SemanticCommandCompletion.Completed("Fire flow scenario was run.")
                        : SemanticCommandCompletion.Failed("Fire flow run failed.");
                case "clear":
                    ClearResults();
                    return SemanticCommandCompletion.Completed("Fire flow results were cleared.");
                case "load":
                    // The returned count covers only newly added sites: a second Load with no
                    // model changes reports 0.
                    return SemanticCommandCompletion.Completed(LoadSites() + " sites were added.");
                case "allocateDemand":
                    return SemanticCommandCompletion.Completed("Fire flow demand was allocated to " + AllocateDemand() + " sites.");
                case "rating":
                    // Rating is refused only when PopulateFFRating returns false.
                    if (!m_pFFZoneInfo.PopulateFFRating()) return SemanticCommandCompletion.Failed("No sites to rate.");
                    gridRecords.Refresh();
                    return SemanticCommandCompletion.Completed("Safety ratings were updated.");
                case "map":
                    // The semantic path checks for results before opening the map, but the Map
                    // button does not.
                    if (!HasResults()) return SemanticCommandCompletion.Failed("The scenario has no results to map.");
                    ShowMap();
                    return SemanticCommandCompletion.Completed("Fire flow map dialog closed.");
                case "options":
                    return await OpenOptionsSemanticDialogAsync(null)
                        ? SemanticCommandCompletion.Completed("Fire Flow Options dialog closed.")
                        : SemanticCommandCompletion.Failed("Fire Flow Options dialog could not be opened.");
                case "close":
                    return CloseSemanticDialog(false)
                        ? SemanticCommandCompletion.Cancelled("Fire Flow System Safety closed without saving.")
                        : SemanticCommandCompletion.Failed("The dialog did not close.");
            }
            // Any ID not matched above throws instead of returning a Failed completion.
            throw new InvalidOperationException("Unsupported Fire Flow System Safety command '" + elementId + "'.");
        }

        private void btnLoad_Click(object sender, EventArgs e) => LoadSites();

        private void btnAllocate_Click(object sender, EventArgs e) => AllocateDemand();

        private void btnClear_Click(object sender, EventArgs e) => ClearResults();

        private async void btnRun_Click(object sender, EventArgs e)
        {
            // Disabling the button while the run is awaited stops a second click from starting an
            // overlapping run; the finally re-enables it even if the run throws.
            btnRun.Enabled = false;
            try { await RunZone(); }
            finally { btnRun.Enabled = true; }
        }

        private void btnRating_Click(object sender, EventArgs e)
        {
            // The grid repaints only when ratings were produced.
            if (m_pFFZoneInfo.PopulateFFRating()) gridRecords.Refresh();
        }

        private void btnMap_Click(object sender, EventArgs e) => ShowMap();

        private async void btnOptions_Click(object sender, EventArgs e) => await OpenOptionsSemanticDialogAsync(null);

        private void btnOK_Click(object sender, EventArgs e) => CloseSemanticDialog(true);

        private void btnCancel_Click(object sender, EventArgs e) => CloseSemanticDialog(false);
    }
}
