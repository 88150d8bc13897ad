/*
 * Lets the user edit and save the project's telemetry data sources. Init keeps the caller's list
 * and shows one label per entry. Selecting a label puts that same entry object in the property
 * grid, so grid edits change the caller's entries directly. Save passes the whole list to the
 * asset service and closes with OK only when the save succeeds. Cancel closes without reverting
 * edits already made in the grid.
 */
#nullable disable
using CyneTra.Application;
using CyneTra.Core.Calibration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Telemetry (SCADA) data source manager: lists the project's telemetry parameters, edits
    /// the data source of the selected one and saves the list to the project.
    /// </summary>
    public partial class frmTelemetryManager : DevExpress.XtraEditors.XtraForm
    {
        List<TelemetryDataSourceInfo> m_pDatasources = null;
        /// <summary>
        /// Set to true only after the asset service reports a successful save.
        /// </summary>
        public bool m_bOK = false;

        /// <summary>
        /// What the data sources are used for; shown in the caption.
        /// </summary>
        public TelemetryDataTarget DataTarget { get; private set; } = TelemetryDataTarget.All;

        public frmTelemetryManager()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false when the project's data sources could not be read.
        /// </summary>
        public bool Init(List<TelemetryDataSourceInfo> pDatasources, TelemetryDataTarget nTarget)
        {
            if (pDatasources == null)
                return false;
            m_pDatasources = pDatasources;
            DataTarget = nTarget;
            m_bOK = false;

            lstParameters.Items.Clear();
            // One item is added per entry, so each list position matches an index in
            // m_pDatasources. Labels fall back from Description to Parameter to an empty string.
            foreach (TelemetryDataSourceInfo pInfo in m_pDatasources)
                lstParameters.Items.Add(pInfo.Description ?? pInfo.Parameter ?? "");
            if (lstParameters.Items.Count > 0)
                lstParameters.SelectedIndex = 0;

            // Underscores in the target's name become spaces, and All adds no suffix to the
            // caption.
            Text = "Telemetry Data Sources" + (nTarget == TelemetryDataTarget.All ? "" : " - " + nTarget.ToString().Replace('_', ' '));
            return true;
        }

        private void lstParameters_SelectedIndexChanged(object sender, EventArgs e)
        {
            int nIndex = lstParameters.SelectedIndex;
            // The range check turns an index of -1, which means no selection, into an empty grid.
            propertyGrid1.SelectedObject = nIndex >= 0 && nIndex < m_pDatasources.Count ? m_pDatasources[nIndex] : null;
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            if (!(propertyGrid1.SelectedObject is TelemetryDataSourceInfo pInfo))
                return;
            // Only the connection fields are cleared. Parameter and Description stay, so the
            // entry's list label does not change.
            pInfo.URL = null;
            pInfo.AssetIDField = null;
            pInfo.DateTimeField = null;
            pInfo.ValueField = null;
            pInfo.Query = null;
            // The grid is refreshed because it does not pick up property changes made in code.
            propertyGrid1.Refresh();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            if (m_pDatasources == null)
                return;
            // On a failed save the form stays open and m_bOK stays false, so the user can retry or
            // cancel.
            if (!AssetService.GetInstance().SaveTelemetryDatasourcesToDB(m_pDatasources))
                return;
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
