#nullable disable
using CyneTra.Application;
using CyneTra.Core.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Converts the selected assets of one type to another type of the same kind (node to node,
    /// link to link), keeping their IDs: water junctions, tanks and reservoirs, or pipes, pumps
    /// and valves; sewer junctions, outfalls, dividers and storages, or conduits, pumps,
    /// orifices, weirs and outlets. The graphics are redrawn in the new type's layer.
    /// </summary>
    public partial class frmChangeAssetType : Form
    {
        private bool m_bIsNode = true;
        private bool m_bIsWater = true;
        private List<(string Name, int Type)> m_pTypes = new List<(string, int)>();

        public frmChangeAssetType()
        {
            InitializeComponent();
        }

        public bool Init(bool bIsNode)
        {
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;
            m_bIsNode = bIsNode;
            m_bIsWater = pRegInfo.IsWater();
            if (m_bIsWater)
            {
                m_pTypes = bIsNode
                    ? new List<(string, int)> { ("Junction", (int)WaterAssetType.Junction), ("Tank", (int)WaterAssetType.Tank), ("Reservoir", (int)WaterAssetType.Reservoir) }
                    : new List<(string, int)> { ("Pipe", (int)WaterAssetType.Pipe), ("Pump", (int)WaterAssetType.Pump), ("Valve", (int)WaterAssetType.Valve) };
            }
            else
            {
                m_pTypes = bIsNode
                    ? new List<(string, int)> { ("Junction", (int)SewerAssetType.Junction), ("Outfall", (int)SewerAssetType.Outfall), ("Divider", (int)SewerAssetType.Divider), ("Storage", (int)SewerAssetType.Storage) }
                    : new List<(string, int)> { ("Conduit", (int)SewerAssetType.Conduit), ("Pump", (int)SewerAssetType.Pump), ("Orifice", (int)SewerAssetType.Orifice), ("Weir", (int)SewerAssetType.Weir), ("Outlet", (int)SewerAssetType.Outlet) };
            }

            Text = "Convert " + (bIsNode ? "Node" : "Link") + " Asset Type";
            cmbFrom.Items.Clear();
            cmbTo.Items.Clear();
            foreach (var pType in m_pTypes)
            {
                cmbFrom.Items.Add(pType.Name);
                cmbTo.Items.Add(pType.Name);
            }
            cmbFrom.SelectedIndex = 0;
            cmbTo.SelectedIndex = 1;
            return true;
        }

        private async void btnOK_Click(object sender, EventArgs e)
        {
            if (cmbFrom.SelectedIndex < 0 || cmbTo.SelectedIndex < 0 || cmbFrom.SelectedIndex == cmbTo.SelectedIndex)
            {
                MessageBox.Show("Please select two different asset types.", Text);
                return;
            }

            int nFrom = m_pTypes[cmbFrom.SelectedIndex].Type;
            int nTo = m_pTypes[cmbTo.SelectedIndex].Type;
            List<string> pIDs = await ModelWrapper.GetSelectionIDListAsync(nFrom);
            if (pIDs == null || pIDs.Count < 1)
            {
                MessageBox.Show("No " + cmbFrom.Text + " assets have been selected.", Text);
                return;
            }

            if (MessageBox.Show("Convert " + pIDs.Count + " " + cmbFrom.Text + " asset(s) to " + cmbTo.Text + "?", Text, MessageBoxButtons.YesNo) != DialogResult.Yes)
                return;

            UseWaitCursor = true;
            int nConverted = 0;
            try
            {
                foreach (string sID in pIDs)
                {
                    bool bOK = m_bIsWater
                        ? await GISTools.ConvertWaterAssetTypeAsync(m_bIsNode, nFrom, nTo, sID, true)
                        : await GISTools.ConvertSWMMAssetTypeAsync(m_bIsNode, nFrom, nTo, sID, true);
                    if (bOK) nConverted++;
                    else ServiceModule.ShowMsg("Could not convert asset " + sID + ".", MessageCategory.Warning);
                }
            }
            finally
            {
                UseWaitCursor = false;
            }

            ServiceModule.ShowMsg(nConverted + " asset(s) converted to " + cmbTo.Text + ".", MessageCategory.Information);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
