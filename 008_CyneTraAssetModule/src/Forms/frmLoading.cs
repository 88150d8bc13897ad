#nullable disable
using CyneTra.Editor.SWMM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule.SWMM
{
    /// <summary>
    /// Initial pollutant loading (buildup) of a SWMM subcatchment, one row per pollutant. The rows are written to the value given to Init on OK, which is also
    /// m_pValue.
    /// </summary>
    public partial class frmLoading : DevExpress.XtraEditors.XtraForm
    {
        BindingList<LoadItem> m_pItems = null;
        public Loading m_pValue = null;
        public bool m_bOK = false;

        public frmLoading()
        {
            InitializeComponent();
        }

        public bool Init(Loading pValue)
        {
            if (pValue == null)
                return false;
            m_pValue = pValue;
            m_bOK = false;
            m_pItems = new BindingList<LoadItem>((pValue.Buildups ?? new List<LoadItem>()).ToList()) { AllowNew = true, AllowRemove = true };
            gridControl1.DataSource = m_pItems;
            gridView1.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            gridView1.BestFitColumns();
            return true;
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            foreach (LoadItem pItem in gridView1.GetSelectedRows().Select(h => gridView1.GetRow(h)).OfType<LoadItem>().ToList())
                m_pItems.Remove(pItem);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            gridView1.CloseEditor();
            gridView1.UpdateCurrentRow();
            m_pValue.Buildups = m_pItems.Where(p => p != null && !string.IsNullOrWhiteSpace(p.Pollut)).ToList();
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
