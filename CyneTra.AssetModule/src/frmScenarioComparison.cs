/*
 * Compares the active scenario of the current water model with another scenario that the user
 * picks from a drop-down. Init must be called after construction. It builds one tree node per
 * alternative type, then reads the active scenario and model info from the application services
 * and lists every other scenario's name in the drop-down. Picking a name stores it and starts the
 * comparison on a progress form's background worker.
 */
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
        /// <summary>
        /// Name of the scenario picked from the drop-down. It stays empty until an item is clicked
        /// and is set just before the comparison work is hooked up.
        /// </summary>
        private string m_sCompareScenario = "";
        private string m_sOrderField = "Changed";

        public frmScenarioComparison()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The window's layout: the tool strip (scenario to compare with, locate on map, show
        /// changes, copy) over the categories tree on the left and the comparison grid.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            imageList1 = new ImageList(components);
            panel1 = new Panel();
            tree = new TreeView();
            toolStrip1 = new ToolStrip();
            btnCompareWith = new ToolStripDropDownButton();
            btnTwinAttribute = new ToolStripButton();
            btnChanges = new ToolStripButton();
            btnCopy = new ToolStripButton();
            gridReport = new DevExpress.XtraGrid.GridControl();
            gridViewReport = new DevExpress.XtraGrid.Views.Grid.GridView();
            SuspendLayout();
            imageList1.ColorDepth = ColorDepth.Depth32Bit;
            imageList1.ImageSize = new System.Drawing.Size(16, 16);
            // tree
            tree.Dock = DockStyle.Fill;
            tree.HideSelection = false;
            tree.ImageList = imageList1;
            tree.Name = "tree";
            tree.AfterSelect += new TreeViewEventHandler(tree_AfterSelect);
            // panel1
            panel1.Controls.Add(tree);
            panel1.Dock = DockStyle.Left;
            panel1.Name = "panel1";
            panel1.Width = 260;
            // toolStrip1
            btnCompareWith.Name = "btnCompareWith";
            btnCompareWith.Text = "Compare With";
            btnCompareWith.DropDownItemClicked += new ToolStripItemClickedEventHandler(btnCompareWith_DropDownItemClicked);
            btnTwinAttribute.Name = "btnTwinAttribute";
            btnTwinAttribute.Text = "Locate";
            btnTwinAttribute.ToolTipText = "Show the selected item on the map";
            btnTwinAttribute.Click += new EventHandler(btnTwinAttribute_Click);
            btnChanges.Name = "btnChanges";
            btnChanges.Text = "Changes";
            btnChanges.ToolTipText = "Show only the matched records that changed";
            btnChanges.Click += new EventHandler(btnChanges_Click);
            btnCopy.Name = "btnCopy";
            btnCopy.Text = "Copy";
            toolStrip1.Items.AddRange(new ToolStripItem[] { btnCompareWith, btnTwinAttribute, btnChanges, btnCopy });
            toolStrip1.Name = "toolStrip1";
            // gridReport
            gridReport.Dock = DockStyle.Fill;
            gridReport.MainView = gridViewReport;
            gridReport.Name = "gridReport";
            gridViewReport.GridControl = gridReport;
            gridViewReport.Name = "gridViewReport";
            gridViewReport.OptionsBehavior.Editable = false;
            gridViewReport.RowCellStyle += new DevExpress.XtraGrid.Views.Grid.RowCellStyleEventHandler(gridViewReport_RowCellStyle);
            // frmScenarioComparison
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1000, 600);
            Controls.Add(gridReport);
            Controls.Add(panel1);
            Controls.Add(toolStrip1);
            Name = "frmScenarioComparison";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Compare Scenario";
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Controls are built before data is read, and ReadData is skipped when InitControls fails.
        /// InitControls as shown always returns true, so the result is ReadData's.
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
            // The loop runs one value past Run, so the enum value right after Run (Demand) also
            // gets a node; it relies on the enum values between Junction and that value being
            // contiguous.
            for (WaterAlternativeType enAlter = WaterAlternativeType.Junction; enAlter <= WaterAlternativeType.Run + 1; enAlter++)
            {
                string sNode = enAlter.ToString() + "s";
                // Run would otherwise read "Runs", so its label is set by hand; every
                // other type shows its enum name plus "s".
                if (enAlter == WaterAlternativeType.Run)
                    sNode = "Run Options";
                // The node key is the bare enum name, such as "Junction", while the text is the
                // plural label. Image index 0 is for the normal state and 1 for the selected
                // state.
                tree.Nodes.Add(enAlter.ToString(), sNode, 0, 1);
            }
            // allow selecting several grid rows.
            gridViewReport.OptionsSelection.MultiSelect = true;
            return true;
        }

        /// <summary>
        /// Both the active scenario and the model info must exist. Otherwise false is returned
        /// before the drop-down is touched.
        /// </summary>
        private bool ReadData()
        {
            m_pCurrentScenarioInfo = CyneTra.Application.AssetService.GetInstance().GetActiveScenarioInfo();
            if (m_pCurrentScenarioInfo == null)
                return false;
            m_pCurrentModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (m_pCurrentModelInfo == null)
                return false;

            // Cleared first so that a second call does not add duplicate entries.
            btnCompareWith.DropDownItems.Clear();
            List<CyneTra.Core.Info.ScenarioInfo> pScenarioInfos = CyneTra.Application.AssetService.GetInstance().GetScenarioInfos();
            foreach (CyneTra.Core.Info.ScenarioInfo pInfo in pScenarioInfos)
            {
                // Scenarios are matched by name, so any scenario with the same name as the active
                // one is left out too.
                if (pInfo.Name == m_pCurrentScenarioInfo.Name)
                    continue;
                btnCompareWith.DropDownItems.Add(pInfo.Name);
            }

            this.Text = "Compare Scenario " + m_pCurrentScenarioInfo.Name;
            return true;
        }

        private void btnCompareWith_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Without the data that ReadData loads, for example when Init failed, a click does
            // nothing.
            if (m_pCurrentModelInfo == null || m_pCurrentScenarioInfo == null)
                return;
            if (e == null || e.ClickedItem == null || String.IsNullOrEmpty(e.ClickedItem.Text))
                return;
            m_sCompareScenario = e.ClickedItem.Text;
            if (String.IsNullOrEmpty(m_sCompareScenario))
                return;

            ProgressStatusInfo pInfo = new ProgressStatusInfo("Scenarion Comparison Status");
            frmCreateProgressStatus pForm = new frmCreateProgressStatus();
            // The handler is attached before the progress form's Init. When that Init returns
            // false, the progress form is never shown.
            pForm.BackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(DoWorkCompare);
            if (!pForm.Init(pInfo, true))
                return;
            pForm.Show();
        }
    }
}
