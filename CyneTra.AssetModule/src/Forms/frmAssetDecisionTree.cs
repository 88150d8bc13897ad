#nullable disable
using CyneTra.Application;
using CyneTra.AssetModule.Report;
using CyneTra.Core.Common;
using CyneTra.Core.Rehab;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Rehab
{
    /// <summary>
    /// Rehabilitation (R&amp;R) decision tree of one rehab plan: the processes (conditions and
    /// actions) joined by Yes/No branches. Branches are added and edited with the add-branch
    /// dialog; the tree is validated and run against the assets, and the resulting plan opens
    /// in the rehab report. The plan is saved to the project on Save (m_bOK).
    /// </summary>
    public partial class frmAssetDecisionTree : DevExpress.XtraEditors.XtraForm
    {
        RehabInfo m_pRehabInfo = null;
        bool m_bDirty = false;
        public bool m_bOK = false;

        public int AssetType { get; private set; } = -1;
        public string RehabName => m_pRehabInfo?.Name;

        public frmAssetDecisionTree()
        {
            InitializeComponent();
        }

        /// <summary>
        /// bNew marks a plan that is not saved yet. A negative asset type stands for the active
        /// one.
        /// </summary>
        public bool Init(RehabInfo pRehabInfo, bool bNew, int nAssetType = -1)
        {
            if (pRehabInfo == null)
                return false;
            if (nAssetType < 0)
            {
                Core.Info.AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
                if (pRegInfo == null)
                    return false;
                nAssetType = pRegInfo.GetActiveAssetType();
            }
            AssetType = nAssetType;
            m_pRehabInfo = pRehabInfo;
            m_pRehabInfo.RehabProcesses ??= new List<ProcessInfo>();
            m_pRehabInfo.ConnectorInfos ??= new List<ConnectorInfo>();
            // A tree linked by ParendID (the seed trees, older plans) gets its connectors.
            m_pRehabInfo.PopulateChildConnectors();
            m_bDirty = bNew;
            m_bOK = false;
            Text = "R&R Decision Tree - " + pRehabInfo.Name;
            RefreshTree();
            return true;
        }

        /// <summary>
        /// Shows the form without blocking, owned by the host's main window when there is one.
        /// </summary>
        public void ShowModeless()
        {
            IWin32Window pOwner = WinControl.GetMainWindow();
            if (pOwner != null)
                Show(pOwner);
            else
                Show();
        }

        private static string NodeText(ProcessInfo pProcess)
        {
            string sText = string.IsNullOrEmpty(pProcess.Description) ? pProcess.ID : pProcess.ID + ": " + pProcess.Description;
            return pProcess.IsAction ? sText + " [" + pProcess.Action + "]" : sText;
        }

        /// <summary>
        /// Rebuilds the tree: the processes no branch leads to are the roots, and each branch
        /// shows its condition (Yes/No) before the process it leads to.
        /// </summary>
        private void RefreshTree()
        {
            List<ProcessInfo> pProcesses = m_pRehabInfo.RehabProcesses;
            List<ConnectorInfo> pConnectors = m_pRehabInfo.ConnectorInfos;
            HashSet<string> pTargets = new HashSet<string>(pConnectors.Select(c => c.ToID));
            treeProcesses.BeginUpdate();
            treeProcesses.Nodes.Clear();
            foreach (ProcessInfo pRoot in pProcesses.Where(p => !pTargets.Contains(p.ID)))
                treeProcesses.Nodes.Add(CreateNode(pRoot, "", new HashSet<string>()));
            treeProcesses.ExpandAll();
            treeProcesses.EndUpdate();
        }

        private TreeNode CreateNode(ProcessInfo pProcess, string sCondition, HashSet<string> pPath)
        {
            TreeNode pNode = new TreeNode((string.IsNullOrEmpty(sCondition) ? "" : sCondition + " -> ") + NodeText(pProcess)) { Tag = pProcess };
            // A branch back to a process on the current path would loop; it is shown but not followed.
            if (!pPath.Add(pProcess.ID))
                return pNode;
            foreach (ConnectorInfo pConnector in m_pRehabInfo.ConnectorInfos.Where(c => c.FromID == pProcess.ID))
            {
                ProcessInfo pChild = m_pRehabInfo.RehabProcesses.FirstOrDefault(p => p.ID == pConnector.ToID);
                if (pChild != null)
                    pNode.Nodes.Add(CreateNode(pChild, pConnector.Condition, new HashSet<string>(pPath)));
            }
            return pNode;
        }

        private async void EditProcess(ProcessInfo pProcess)
        {
            frmAssetRehabAddBranch pForm = new frmAssetRehabAddBranch();
            if (!await pForm.InitAsync(m_pRehabInfo.RehabProcesses, m_pRehabInfo.ConnectorInfos, pProcess, AssetType))
            {
                pForm.Dispose();
                return;
            }
            pForm.ShowDialog(this);
            if (!pForm.m_bOK)
                return;
            m_bDirty = true;
            RefreshTree();
        }

        private void btnAdd_Click(object sender, EventArgs e) => EditProcess(null);

        private void btnEdit_Click(object sender, EventArgs e)
        {
            if (treeProcesses.SelectedNode?.Tag is ProcessInfo pProcess)
                EditProcess(pProcess);
        }

        private void treeProcesses_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Node?.Tag is ProcessInfo pProcess)
                EditProcess(pProcess);
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (!(treeProcesses.SelectedNode?.Tag is ProcessInfo pProcess))
                return;
            if (MessageBox.Show("Delete " + pProcess.ID + " and its branches?", Text, MessageBoxButtons.YesNo) != DialogResult.Yes)
                return;
            m_pRehabInfo.RehabProcesses.Remove(pProcess);
            m_pRehabInfo.ConnectorInfos.RemoveAll(c => c.FromID == pProcess.ID || c.ToID == pProcess.ID);
            m_bDirty = true;
            RefreshTree();
        }

        private void btnValidate_Click(object sender, EventArgs e)
        {
            if (AssetModule.ValidateRehabDecisionTree(m_pRehabInfo.RehabProcesses, m_pRehabInfo.ConnectorInfos))
                MessageBox.Show("The decision tree has been validated successfully.", Text);
        }

        private void btnRun_Click(object sender, EventArgs e)
        {
            if (!AssetModule.ValidateRehabDecisionTree(m_pRehabInfo.RehabProcesses, m_pRehabInfo.ConnectorInfos))
                return;
            string sMessage = "";
            // The run starts from the processes no branch leads to, which InitTreeData links up.
            if (!m_pRehabInfo.InitTreeData(ref sMessage))
            {
                ServiceModule.ShowMsg(sMessage, MessageCategory.Error);
                return;
            }
            List<RehabPlan> pPlans = AssetModule.RunRehabDecisionTree(m_pRehabInfo, AssetType, true);
            // The result is kept even when empty, so saving stores the latest run.
            m_pRehabInfo.RehabPlans = pPlans;
            m_bDirty = true;
            if (pPlans != null && pPlans.Count > 0)
                AssetModule.AssetRiskDetailReport(DetailReportType.RehabResult, m_pRehabInfo);
        }

        private bool Save()
        {
            if (!AssetService.GetInstance().SaveRehabInfoToDB(AssetType, m_pRehabInfo))
            {
                ServiceModule.ShowMsg("Could not save rehab plan " + m_pRehabInfo.Name + ".", MessageCategory.Error);
                return false;
            }
            m_bDirty = false;
            m_bOK = true;
            return true;
        }

        private void btnSave_Click(object sender, EventArgs e) => Save();

        private void btnClose_Click(object sender, EventArgs e) => Close();

        private void frmAssetDecisionTree_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!m_bDirty)
                return;
            DialogResult nResult = MessageBox.Show("Do you want to save rehab plan " + m_pRehabInfo.Name + "?", Text, MessageBoxButtons.YesNoCancel);
            if (nResult == DialogResult.Cancel || (nResult == DialogResult.Yes && !Save()))
                e.Cancel = true;
        }
    }
}
