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
    /// Land use coverage of a SWMM subcatchment: the percent of its area under each land use. The rows are written to the value given to Init on OK, which is also
    /// m_pValue.
    /// </summary>
    public partial class frmCoverage : DevExpress.XtraEditors.XtraForm
    {
        BindingList<CovItem> m_pItems = null;
        public Coverage m_pValue = null;
        public bool m_bOK = false;

        public frmCoverage()
        {
            InitializeComponent();
        }

        public bool Init(Coverage pValue)
        {
            if (pValue == null)
                return false;
            m_pValue = pValue;
            m_bOK = false;
            m_pItems = new BindingList<CovItem>((pValue.Landuses ?? new List<CovItem>()).ToList()) { AllowNew = true, AllowRemove = true };
            gridControl1.DataSource = m_pItems;
            gridView1.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            gridView1.BestFitColumns();
            return true;
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            foreach (CovItem pItem in gridView1.GetSelectedRows().Select(h => gridView1.GetRow(h)).OfType<CovItem>().ToList())
                m_pItems.Remove(pItem);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            gridView1.CloseEditor();
            gridView1.UpdateCurrentRow();
            m_pValue.Landuses = m_pItems.Where(p => p != null && !string.IsNullOrWhiteSpace(p.Landuse)).ToList();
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
