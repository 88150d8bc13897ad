using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Editor;
using CyneTra.Core.Water;
using CyneTra.Core.Info;
using CyneTra.Core.Common;

namespace CyneTra.ModelModule
{
    internal class frmRunMultipleScenarios : Form
    {
        private ToolStrip toolStrip2;
        private ToolStripButton btnSelectAll;
        private ToolStripButton btnDeselectAll;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btnRunAll;
        private TreeView treeScenario;
        private bool m_bRunFireflow = false;
        private FireflowZoneInfo m_pFFZoneInfo = null;
        private bool m_bRunning = false;

        private System.ComponentModel.IContainer components = null;

        public frmRunMultipleScenarios()
        {
            InitializeComponent();
        }

        public bool Init(FireflowZoneInfo pFFZoneInfo = null)
        {
            m_pFFZoneInfo = pFFZoneInfo;
            m_bRunFireflow = m_pFFZoneInfo != null;
                
            PopulateTree();

            m_bRunning = false;

            return true;
        }

        private void PopulateTree()
        {
            List<ScenarioInfo> pInfoList = AssetService.GetInstance().GetScenarioInfos();
            if (pInfoList == null || pInfoList.Count < 1)
                return;

            string sActiveScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;

            treeScenario.Nodes.Clear();
            treeScenario.CheckBoxes = true;

            TreeNode pRoot = new TreeNode() { Name = "Base", Text = "Base" };
            if (string.IsNullOrEmpty(sActiveScenario) || sActiveScenario.ToUpper() == "BASE")
            {
                pRoot.Checked = true;
                pRoot.Text = "Base";
            }
            treeScenario.Nodes.Add(pRoot);

            List<ScenarioInfo> pChildren = pInfoList.Where(p => p.Parenent.ToUpper() == "BASE").ToList();
            if (pChildren.Count < 1)
                return;

            AddBranchNodes(pInfoList, pChildren, pRoot, sActiveScenario);

            treeScenario.ExpandAll();
        }

        private void AddBranchNodes(List<ScenarioInfo> pAllScenarios, List<ScenarioInfo> pList, TreeNode pParentNode, string sActiveScenario)
        {
            foreach (ScenarioInfo pInfo in pList)
            {
                string sName = pInfo.Name;
                if (string.IsNullOrEmpty(sName))
                    continue;

                TreeNode pChildNode = new TreeNode() { Name = sName, Text = sName };
                if (!string.IsNullOrEmpty(sActiveScenario) && sName.ToUpper() == sActiveScenario.ToUpper())
                {
                    pChildNode.Checked = true;
                    pChildNode.Text = sName;
                }
                    
                pParentNode.Nodes.Add(pChildNode);

                List<ScenarioInfo> pChildren = pAllScenarios.Where(p => p.Parenent.ToUpper() == sName.ToUpper()).ToList();
                if (pChildren == null || pChildren.Count < 1)
                    continue;

                AddBranchNodes(pAllScenarios, pChildren, pChildNode, sActiveScenario);
            }
        }

        private bool ReadData()
        {
            return true;
        }

        private bool SaveData()
        {
            return true;
        }

        private void frmRuleControl_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private bool HasScenarioSelected()
        {
            if (treeScenario.Nodes.Count < 1)
                return false;

            List<TreeNode> pNodeList = WinControl.GetAllNodes(treeScenario.Nodes[0]);
            foreach (TreeNode pNode in pNodeList)
            {
                if (pNode.Checked)
                    return true;
            }

            return false;
        }

        private void btnRunAll_Click(object sender, EventArgs e)
        {
            if (m_bRunning)
                return;

            if (treeScenario.Nodes.Count < 1)
                return;

            if (!HasScenarioSelected())
            {
                CyneTra.Application.ServiceModule.ShowMsg("No scenarios have been selected.", MessageCategory.Warning);
                return;
            }

            DialogResult pResult = System.Windows.Forms.MessageBox.Show("Do you want to run selected scenarios?", "Scenario", MessageBoxButtons.YesNo);
            if (pResult != DialogResult.Yes)
                return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            ProgressStatusInfo pStatusInfo = new ProgressStatusInfo("Analysis Status");
            pStatusInfo.Cancelable = true;

            frmCreateProgressStatus pSts = new frmCreateProgressStatus();
            pSts.BackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(DoWorkRun);
            if (!pSts.Init(pStatusInfo, true))
                return;

            ModelService.GetInstance().ProgressStatusInfo = pStatusInfo;

            pSts.Show();
        }

        private void DoWorkRun(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            m_bRunning = true;
            try
            {
                System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;

                ModelService.GetInstance().ProgressStatusInfo.Worker = worker;
                ModelService.GetInstance().ProgressStatusInfo.WorkEventArgs = e;

                AssetService.GetInstance().SaveActiveScenarioData();

                List<TreeNode> pNodeList = WinControl.GetAllNodes(treeScenario.Nodes[0]);

                int nCounter = 0;

                ProgressStatusInfo pStatusInfo = frmCreateProgressStatus.GetInstance().StatusInfo;

                foreach (TreeNode pItem in pNodeList)
                {
                    if (pStatusInfo.Worker.CancellationPending)
                    {
                        continue;
                    }

                    nCounter++;

                    if (!pItem.Checked)
                        continue;

                    string sScenario = pItem.Name;
                    if (string.IsNullOrEmpty(sScenario))
                        continue;

                    pStatusInfo.Status = "Running " + sScenario + "...";

                    bool bScenarioSet = false;
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        bScenarioSet = DocWinData.Instance.SetScenarioID(sScenario);

                        frmCreateProgressStatus.GetInstance().RefreshStatusMessage();
                    });

                    if (!bScenarioSet)
                        continue;

                    if (pRegInfo.IsWater())
                    {
                        if (m_bRunFireflow)
                        {
                            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                            if (pModelInfo == null)
                                continue;

                            Task<bool> bResult = ModelModule.RunWaterModel(true, false, false, 0, false, true, false, false, false, false, false, false, -1d, null, true,
                                 m_pFFZoneInfo, false, ModelService.GetInstance().ProgressStatusInfo);
                            while (!bResult.Wait(100))
                            {
                                System.Windows.Forms.Application.DoEvents();
                            }

                            if (!bResult.Result)
                                continue;

                            // Save the results to the junctions
                            pModelInfo.SaveFireflowResultToJunctions(m_pFFZoneInfo);

                            // Changing Junction data making the digital twin dirty
                            AssetService.GetInstance().IsDigitalTwinDirty = true;
                        }
                        else
                        {
                            Task<bool> bResult = ModelModule.RunWaterModel(false, false, false, 0, true, pProgressStatusInfo: ModelService.GetInstance().ProgressStatusInfo);
                            while (!bResult.Wait(100))
                            {
                                System.Windows.Forms.Application.DoEvents();
                            }
                        }
                    }
                    else
                    {
                        Task<bool> bResult = ModelModule.RunSWMMModel(0, true, pProgressStatusInfo: ModelService.GetInstance().ProgressStatusInfo);
                        while (!bResult.Wait(100))
                        {
                            System.Windows.Forms.Application.DoEvents();
                        }
                    }
                }

                ModelService.GetInstance().ProgressStatusInfo = null;
            }
            finally
            {
                m_bRunning = false;
            }
        }

        private void btnSelectAll_Click(object sender, EventArgs e)
        {
            if (treeScenario.Nodes.Count < 1)
                return;

            List<TreeNode> pNodeList = WinControl.GetAllNodes(treeScenario.Nodes[0]);
            foreach (TreeNode pItem in pNodeList)
            {
                pItem.Checked = true;
            }
        }

        private void btnDeselectAll_Click(object sender, EventArgs e)
        {
            if (treeScenario.Nodes.Count < 1)
                return;

            List<TreeNode> pNodeList = WinControl.GetAllNodes(treeScenario.Nodes[0]);
            foreach (TreeNode pItem in pNodeList)
            {
                pItem.Checked = false;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not edit
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmRunMultipleScenarios));
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.btnSelectAll = new System.Windows.Forms.ToolStripButton();
            this.btnDeselectAll = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnRunAll = new System.Windows.Forms.ToolStripButton();
            this.treeScenario = new System.Windows.Forms.TreeView();
            this.toolStrip2.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip2
            // 
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSelectAll,
            this.btnDeselectAll,
            this.toolStripSeparator1,
            this.btnRunAll});
            this.toolStrip2.Location = new System.Drawing.Point(10, 12);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(504, 27);
            this.toolStrip2.TabIndex = 22;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // btnSelectAll
            // 
            this.btnSelectAll.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectAll.Image")));
            this.btnSelectAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.Size = new System.Drawing.Size(95, 24);
            this.btnSelectAll.Text = "Select All";
            this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
            // 
            // btnDeselectAll
            // 
            this.btnDeselectAll.Image = ((System.Drawing.Image)(resources.GetObject("btnDeselectAll.Image")));
            this.btnDeselectAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDeselectAll.Name = "btnDeselectAll";
            this.btnDeselectAll.Size = new System.Drawing.Size(112, 24);
            this.btnDeselectAll.Text = "Deselect All";
            this.btnDeselectAll.Click += new System.EventHandler(this.btnDeselectAll_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnRunAll
            // 
            this.btnRunAll.Image = ((System.Drawing.Image)(resources.GetObject("btnRunAll.Image")));
            this.btnRunAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRunAll.Name = "btnRunAll";
            this.btnRunAll.Size = new System.Drawing.Size(186, 24);
            this.btnRunAll.Text = "Run Selected Scenarios";
            this.btnRunAll.Click += new System.EventHandler(this.btnRunAll_Click);
            // 
            // treeScenario
            // 
            this.treeScenario.Dock = System.Windows.Forms.DockStyle.Top;
            this.treeScenario.Location = new System.Drawing.Point(10, 39);
            this.treeScenario.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.treeScenario.Name = "treeScenario";
            this.treeScenario.Size = new System.Drawing.Size(504, 338);
            this.treeScenario.TabIndex = 23;
            // 
            // frmRunMultipleScenarios
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(524, 389);
            this.Controls.Add(this.treeScenario);
            this.Controls.Add(this.toolStrip2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmRunMultipleScenarios";
            this.Padding = new System.Windows.Forms.Padding(10, 12, 10, 12);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Run Multiple Scenarios";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmRuleControl_FormClosing);
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
