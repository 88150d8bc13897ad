#nullable disable
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Edits the rehabilitation (R&amp;R) cost table of one asset type and saves it to the
    /// project's asset data.
    /// </summary>
    public partial class frmAssetRehabCost : DevExpress.XtraEditors.XtraForm
    {
        BindingList<RehabCost> m_pCosts = null;
        public bool m_bOK = false;

        /// <summary>
        /// The asset type whose cost table is edited.
        /// </summary>
        public int AssetType { get; private set; } = -1;

        public frmAssetRehabCost()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the given costs; a negative asset type stands for the active one. Returns false
        /// when there is no cost list or no asset registration.
        /// </summary>
        public bool Init(List<RehabCost> pCosts, int nAssetType = -1)
        {
            if (pCosts == null)
                return false;
            if (nAssetType < 0)
            {
                AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
                if (pRegInfo == null)
                    return false;
                nAssetType = pRegInfo.GetActiveAssetType();
            }

            AssetType = nAssetType;
            m_pCosts = new BindingList<RehabCost>(pCosts) { AllowNew = true, AllowRemove = true };
            gridControl1.DataSource = m_pCosts;
            gridView1.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            gridView1.BestFitColumns();
            Text = "R&R Cost Table";
            return true;
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (m_pCosts == null)
                return;
            foreach (RehabCost pCost in gridView1.GetSelectedRows().Select(h => gridView1.GetRow(h)).OfType<RehabCost>().ToList())
                m_pCosts.Remove(pCost);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            if (m_pCosts == null)
                return;
            gridView1.CloseEditor();
            gridView1.UpdateCurrentRow();

            List<RehabCost> pCosts = m_pCosts.Where(p => p != null && !string.IsNullOrWhiteSpace(p.Name)).ToList();
            if (!AssetService.GetInstance().SaveRehabCostToDB(pCosts, AssetType))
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
