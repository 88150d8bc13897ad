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
    /// The outlets of a SWMM subcatchment: one row per node or subcatchment it drains to. The
    /// rows are written to the value given to Init on Save, which is also m_pValue.
    /// </summary>
    public partial class frmSubcatchOutlet : DevExpress.XtraEditors.XtraForm
    {
        BindingList<SubcatchOutletItem> m_pItems = null;
        public SubcatchOutlet m_pValue = null;
        public bool m_bOK = false;

        public frmSubcatchOutlet()
        {
            InitializeComponent();
        }

        public bool Init(SubcatchOutlet pValue)
        {
            if (pValue == null)
                return false;
            m_pValue = pValue;
            m_bOK = false;
            m_pItems = new BindingList<SubcatchOutletItem>((pValue.Outelets ?? new List<SubcatchOutletItem>()).ToList()) { AllowNew = true, AllowRemove = true };
            gridControl1.DataSource = m_pItems;
            gridView1.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            gridView1.BestFitColumns();
            return true;
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            foreach (SubcatchOutletItem pItem in gridView1.GetSelectedRows().Select(h => gridView1.GetRow(h)).OfType<SubcatchOutletItem>().ToList())
                m_pItems.Remove(pItem);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            gridView1.CloseEditor();
            gridView1.UpdateCurrentRow();
            m_pValue.Outelets = m_pItems.Where(p => p != null && !string.IsNullOrWhiteSpace(p.AssetId)).ToList();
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
