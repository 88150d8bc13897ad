#nullable disable
using CyneTra.Core.Rehab;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Shows how the decision tree reached an asset's rehab decision: the processes along the
    /// plan's decision path, in order, each with its condition or action.
    /// </summary>
    public partial class frmAssetRehabPath : DevExpress.XtraEditors.XtraForm
    {
        public frmAssetRehabPath()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false when the path names no process of the tree.
        /// </summary>
        public bool Init(RehabInfo pRehabInfo, RehabPlan pRehabPlan)
        {
            if (pRehabInfo == null || pRehabPlan == null)
                return false;
            List<ProcessInfo> pPath = pRehabInfo.GetDecisionPath(pRehabPlan.DecisionPath);
            if (pPath == null || pPath.Count == 0)
                return false;

            lstPath.BeginUpdate();
            lstPath.Items.Clear();
            for (int i = 0; i < pPath.Count; i++)
            {
                ProcessInfo pProcess = pPath[i];
                string sStep = pProcess.IsAction ? "Action: " + pProcess.Action : "Condition: " + pProcess.Condition;
                lstPath.Items.Add(new ListViewItem(new[] { (i + 1).ToString(), pProcess.ID, pProcess.Description ?? "", sStep }));
            }
            lstPath.EndUpdate();
            Text = "Decision Path - " + pRehabPlan.AssetId;
            return true;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
