#nullable disable
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Utl
{
    /// <summary>
    /// Picks the source nodes of a water quality trace. Several nodes give one trace run each;
    /// the result is m_sIDs, the node IDs separated by commas.
    /// </summary>
    public partial class frmSelectTraceNodes : Form
    {
        public string m_sIDs = "";
        public bool m_bOK = false;

        public frmSelectTraceNodes()
        {
            InitializeComponent();
        }

        public bool Init(string sIDs)
        {
            m_sIDs = sIDs ?? "";
            m_bOK = false;
            HashSet<string> pChecked = new HashSet<string>(m_sIDs.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0));

            // The digital twin's junctions, tanks and reservoirs are the possible sources.
            WaterModelInfo pModel = ModelService.GetInstance()?.ModelInfo;
            List<string> pNodeIDs = new List<string>();
            if (pModel != null)
            {
                IEnumerable<INode> pNodes = Enumerable.Empty<INode>()
                    .Concat(pModel.Junctions ?? new List<Junction>())
                    .Concat(pModel.Tanks ?? new List<Tank>())
                    .Concat(pModel.Reservoirs ?? new List<Reservoir>());
                pNodeIDs = pNodes.Select(p => p.AssetId).Where(p => !string.IsNullOrEmpty(p)).Distinct().ToList();
            }
            // Nodes already chosen stay in the list even when the loaded model lacks them.
            pNodeIDs.AddRange(pChecked.Where(p => !pNodeIDs.Contains(p)));

            lstNodes.BeginUpdate();
            lstNodes.Items.Clear();
            foreach (string sID in pNodeIDs)
                lstNodes.Items.Add(sID, pChecked.Contains(sID));
            lstNodes.EndUpdate();
            return true;
        }

        private void txtFilter_TextChanged(object sender, EventArgs e)
        {
            int nIndex = lstNodes.FindString(txtFilter.Text ?? "");
            if (nIndex >= 0)
                lstNodes.TopIndex = nIndex;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            List<string> pIDs = lstNodes.CheckedItems.Cast<object>().Select(p => p.ToString()).ToList();
            if (pIDs.Count < 1)
            {
                MessageBox.Show("Please select at least one node.", Text);
                return;
            }
            m_sIDs = string.Join(",", pIDs);
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
