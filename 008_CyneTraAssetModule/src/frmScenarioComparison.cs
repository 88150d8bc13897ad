namespace CyneTra.AssetModule
{
    using CyneTra.Core.Info;
    using CyneTra.Core.Water;
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    public partial class frmScenarioComparison : Form
    {
        private ImageList imageList1;
        private Panel panel1;
        private TreeView tree;
        private ToolStrip toolStrip1;
        private ToolStripDropDownButton btnCompareWith;
        private ToolStripButton btnTwinAttribute;
        private DevExpress.XtraGrid.GridControl gridReport;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewReport;
        private ToolStripButton btnChanges;
        private ToolStripButton btnCopy;

        private System.ComponentModel.IContainer components = null;
        private WaterModelInfo m_pCurrentModelInfo = null;
        private WaterModelInfo m_pCompareModelInfo = null;
        private ScenarioInfo m_pCurrentScenarioInfo = null;
        private ScenarioInfo m_pCompareScenarioInfo = null;
        private string m_sCompareScenario = "";
        private string m_sOrderField = "Changed";

        public frmScenarioComparison()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false when there is no active scenario or no model loaded, leaving the drop-down
        /// unfilled.
        /// </summary>
        public bool Init()
        {
            if (!InitControls())
                return false;
            else
                return ReadData();
        }

        private bool InitControls()
        {
            // initialize tree node here:
            tree.Nodes.Clear();
            // The loop runs one value past RunOption, so the enum value right after RunOption also
            // gets a node; it relies on the enum values between Junction and that value being
            // contiguous.
            for (WaterAlternativeType enAlter = WaterAlternativeType.Junction; enAlter <= WaterAlternativeType.RunOption + 1; enAlter++)
            {
                string sNode = enAlter.ToString() + "s";
                // RunOption would otherwise read "RunOptions", so its label is set by hand; every
                // other type shows its enum name plus "s".
                if (enAlter == WaterAlternativeType.RunOption)
                    sNode = "Run Options";
                // The node key is the bare enum name, not the display text, so lookups by key must
                // use WaterAlternativeType.ToString().
                tree.Nodes.Add(enAlter.ToString(), sNode, 0, 1);
            }
            // allow selecting several grid rows.
            gridViewReport.OptionsSelection.MultiSelect = true;
            return true;
        }

        private bool ReadData()
        {
            m_pCurrentScenarioInfo = CyneTra.Application.AssetService.GetInstance().GetActiveScenarioInfo();
            if (m_pCurrentScenarioInfo == null)
                return false;
            m_pCurrentModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (m_pCurrentModelInfo == null)
                return false;

            btnCompareWith.DropDownItems.Clear();
            List<CyneTra.Core.Info.ScenarioInfo> pScenarioInfos = CyneTra.Application.AssetService.GetInstance().GetScenarioInfos();
            foreach (CyneTra.Core.Info.ScenarioInfo pInfo in pScenarioInfos)
            {
                // The active scenario is left out of the drop-down, since it cannot be compared
                // with itself; matching is by name only.
                if (pInfo.Name == m_pCurrentScenarioInfo.Name)
                    continue;
                btnCompareWith.DropDownItems.Add(pInfo.Name);
            }

            this.Text = "Compare Scenario " + m_pCurrentScenarioInfo.Name;
            return true;
        }

        private void btnCompareWith_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (m_pCurrentModelInfo == null || m_pCurrentScenarioInfo == null)
                return;
            if (e == null || e.ClickedItem == null || String.IsNullOrEmpty(e.ClickedItem.Text))
                return;
            m_sCompareScenario = e.ClickedItem.Text;
            if (String.IsNullOrEmpty(m_sCompareScenario))
                return;

            ProgressStatusInfo pInfo = new ProgressStatusInfo("Scenarion Comparison Status");
            frmCreateProgressStatus pForm = new frmCreateProgressStatus();
            // The comparison runs in DoWorkCompare on the progress window's background worker; the
            // handler must be attached before Init.
            pForm.BackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(DoWorkCompare);
            // If Init fails, the progress window is never shown and no comparison runs.
            if (!pForm.Init(pInfo, true))
                return;
            pForm.Show();
        }
    }
}
