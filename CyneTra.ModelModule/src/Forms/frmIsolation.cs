/*
 * A dialog that edits the asset register's isolation settings in a property grid and runs two
 * async steps on them. Init must succeed first: it binds m_pInfo to the register's IsolationInfo,
 * creating one if absent, so every button reads and writes that one object. The options dialog
 * gets m_pRegInfo, so it edits the same object as well. Isolate fills IsolatedPipes; Run refuses
 * to start without them and opens the summary after a successful run.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Isolates a broken pipe and runs the isolation study, on the registry's own IsolationInfo.
    /// Isolate traces the valves (or closable pipes) that cut the target pipe off and stores the
    /// isolated pipes, closed valves and affected customers; Options edits the disruption
    /// thresholds; Run closes the isolated pipes from the outage time for the duration and solves
    /// the scenario; Summary reports the result.
    /// </summary>
    public partial class frmIsolation : Form
    {
        /// <summary>
        /// Owner of the IsolationInfo, passed whole to the options dialog so both forms work on one
        /// object.
        /// </summary>
        private AssetRegInfo m_pRegInfo;
        /// <summary>
        /// Same object as m_pRegInfo.IsolationInfo and the grid's SelectedObject; null until Init
        /// succeeds, and the handlers assume it is set.
        /// </summary>
        private IsolationInfo m_pInfo;

        public frmIsolation()
        {
            InitializeComponent();
        }

        public Task<bool> Init(AssetRegInfo pRegInfo)
        {
            // False tells the caller the form was not set up; the grid and fields are left
            // untouched.
            if (pRegInfo == null) return Task.FromResult(false);
            if (ModelService.GetInstance().ModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.Warning);
                return Task.FromResult(false);
            }
            m_pRegInfo = pRegInfo;
            // Stored on the register rather than held locally, so reopening with the same register
            // shows the earlier settings and results.
            if (m_pRegInfo.IsolationInfo == null) m_pRegInfo.IsolationInfo = new IsolationInfo();
            m_pInfo = m_pRegInfo.IsolationInfo;
            propertyGrid.SelectedObject = m_pInfo;
            return Task.FromResult(true);
        }

        private async void btnIsolate_Click(object sender, EventArgs e)
        {
            string sPipe = m_pInfo.TargetPipe?.Trim() ?? "";
            if (sPipe.Length == 0)
            {
                ServiceModule.ShowMsg("Please enter the target pipe.", MessageCategory.Warning);
                return;
            }

            // Earlier results are cleared before tracing, and the trimmed name is written back to
            // the grid object.
            m_pInfo.ClearIsolationResults();
            m_pInfo.TargetPipe = sPipe;
            // Blocks a second click while the trace awaits; the finally re-enables it and
            // refreshes the grid even if the trace throws.
            btnIsolate.Enabled = false;
            try
            {
                m_pInfo.IsolatedPipes = await IsolationUtl.IsolateSinglePipeAsync(sPipe, m_pInfo);
            }
            finally
            {
                btnIsolate.Enabled = true;
                propertyGrid.Refresh();
            }
            // A null result from the trace is not logged.
            if (m_pInfo.IsolatedPipes != null)
                Logger.AddLog(LogArea.Hydraulic, LogAction.Run, "Isolation", sPipe, "Isolate pipe.");
        }

        private void btnOptions_Click(object sender, EventArgs e)
        {
            var frm = new frmIsolationOptions();
            // When Init returns false the dialog is not shown, but the refresh still runs to show
            // any change to the shared IsolationInfo.
            if (frm.Init(m_pRegInfo)) frm.ShowDialog(this);
            propertyGrid.Refresh();
        }

        private async void btnRun_Click(object sender, EventArgs e)
        {
            if (m_pInfo.IsolatedPipes == null || m_pInfo.IsolatedPipes.Count < 1)
            {
                ServiceModule.ShowMsg("Isolate the target pipe before running.", MessageCategory.Warning);
                return;
            }

            // Set before the run, so the twin is marked changed even if the run returns false.
            AssetService.GetInstance().IsDigitalTwinDirty = true;
            btnRun.Enabled = false;
            try
            {
                // On a false result the finally still re-enables Run, but no log entry or summary
                // follows.
                if (!await ModelModule.RunWaterModel(bRunIsolation: true, rMinPressure: m_pInfo.MinPressure)) return;
            }
            finally
            {
                btnRun.Enabled = true;
            }
            Logger.AddLog(LogArea.Hydraulic, LogAction.Run, "Isolation", m_pInfo.TargetPipe, "Run isolation analysis.");
            ShowSummary();
        }

        private void ShowSummary()
        {
            var frm = new frmIsolationSummary();
            // The summary's Init takes no arguments, so it is not given m_pInfo from here.
            if (frm.Init()) frm.ShowDialog(this);
        }

        private void btnSummary_Click(object sender, EventArgs e) => ShowSummary();

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
