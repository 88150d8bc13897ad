/*
 * A Windows Forms dialog that compares the active SWMM scenario with another scenario the user
 * picks. Init first builds a tree of element categories, then reads the active scenario and model
 * and lists every other scenario name in the compare drop-down. Choosing a name stores it and
 * opens a progress form whose background worker runs DoWorkCompare. The drop-down handler does
 * nothing until ReadData has set the current scenario and model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.Charts.Model;
using DevExpress.Data;
using DevExpress.XtraCharts;
using DevExpress.XtraCharts.Wizard;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;

namespace CyneTra.AssetModule.SWMM
{
    public partial class frmSWMMScenarioComparison : Form
    {
        private ImageList imageList1;
        private Panel panel1;
        private TreeView tree;
        private ToolStrip toolStrip1;
        private ToolStripDropDownButton btnCompareWith;
        private ToolStripButton btnTwinAttribute;
        private GridControl gridReport;
        private GridView gridViewReport;
        private ToolStripButton btnChanges;
        private ToolStripButton btnCopy;
        private SWMMModelInfo m_pCurrentModelInfo = null;
        private SWMMModelInfo m_pCompareModelInfo = null;
        private ScenarioInfo m_pCurrentScenarioInfo = null;
        private ScenarioInfo m_pCompareScenarioInfo = null;
        /// <summary>
        /// Holds the scenario name taken from the clicked drop-down item; it stays empty until a
        /// scenario is chosen.
        /// </summary>
        private string m_sCompareScenario = "";
        private string m_sOrderField = "Changed";
        private IContainer components = null;
        public frmSWMMScenarioComparison()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Returns false if either step fails. If there is no active scenario or no SWMM model,
        /// ReadData stops before the drop-down is cleared or filled.
        /// </summary>
        public bool Init()
        {
            if (!InitControls())
                return false;
            return ReadData();
        }
        private bool InitControls()
        {
            tree.Nodes.Clear();
            // Every enum value from Junction through Run becomes a node, so this relies on
            // those values being contiguous and in this order. The node key is the enum name; the
            // text is a plural label.
            for (SewerAlternativeType pType = SewerAlternativeType.Junction; pType <= SewerAlternativeType.Run; pType++)
            {
                // For example, Junction gives "Junctions". The two checks below replace the plural
                // for the categories where adding an "s" does not read well.
                string displayName = pType.ToString() + "s";
                if (pType == SewerAlternativeType.TimeSeries)
                    displayName = "Time Series";
                if (pType == SewerAlternativeType.Run)
                    displayName = "Run Options";
                // Image indices 0 and 1 are the node's normal and selected images.
                tree.Nodes.Add(pType.ToString(), displayName, 0, 1);
            }
            gridViewReport.OptionsSelection.MultiSelect = true;
            return true;
        }
        private bool ReadData()
        {
            m_pCurrentScenarioInfo = AssetService.GetInstance().GetActiveScenarioInfo();
            if (m_pCurrentScenarioInfo == null)
                return false;
            m_pCurrentModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (m_pCurrentModelInfo == null)
                return false;
            // Clearing first means a repeated call does not add duplicate entries.
            btnCompareWith.DropDownItems.Clear();
            List<ScenarioInfo> pList = AssetService.GetInstance().GetScenarioInfos();
            foreach (ScenarioInfo pInfo in pList)
            {
                // Scenarios are matched by name, so any scenario whose name equals the active one
                // is left out of the list.
                if (pInfo.Name == m_pCurrentScenarioInfo.Name)
                    continue;
                btnCompareWith.DropDownItems.Add(pInfo.Name);
            }
            Text = "Compare Scenario " + m_pCurrentScenarioInfo.Name;
            return true;
        }
        private void btnCompareWith_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // These fields are set only by a successful ReadData.
            if (m_pCurrentModelInfo == null || m_pCurrentScenarioInfo == null)
                return;
            if (e == null || e.ClickedItem == null || String.IsNullOrEmpty(e.ClickedItem.Text))
                return;
            // The item's text is used directly as the scenario name.
            m_sCompareScenario = e.ClickedItem.Text;
            if (string.IsNullOrEmpty(m_sCompareScenario))
                return;
            ProgressStatusInfo pProgInfo = new ProgressStatusInfo("Scenarion Comparison Status");
            frmCreateProgressStatus pfrmShowPregress = new frmCreateProgressStatus();
            // The handler is attached before Init. If Init returns false, the progress form is not
            // shown.
            pfrmShowPregress.BackgroundWorker.DoWork += DoWorkCompare;
            if (!pfrmShowPregress.Init(pProgInfo, true))
                return;
            // Show is non-modal, so this handler returns without waiting for the progress form to
            // close.
            pfrmShowPregress.Show();
        }
    }
}
