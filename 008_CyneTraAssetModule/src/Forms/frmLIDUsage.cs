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
    /// Low impact development (LID) controls placed in a SWMM subcatchment: which LID, how many units and their area. The rows are written to the value given to Init on OK, which is also
    /// m_pValue.
    /// </summary>
    public partial class frmLIDUsage : DevExpress.XtraEditors.XtraForm
    {
        BindingList<LIDItem> m_pItems = null;
        public LIDUsage m_pValue = null;
        public bool m_bOK = false;

        public frmLIDUsage()
        {
            InitializeComponent();
        }

        public bool Init(LIDUsage pValue)
        {
            if (pValue == null)
                return false;
            m_pValue = pValue;
            m_bOK = false;
            m_pItems = new BindingList<LIDItem>((pValue.LIDs ?? new List<LIDItem>()).ToList()) { AllowNew = true, AllowRemove = true };
            gridControl1.DataSource = m_pItems;
            gridView1.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            gridView1.BestFitColumns();
            return true;
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            foreach (LIDItem pItem in gridView1.GetSelectedRows().Select(h => gridView1.GetRow(h)).OfType<LIDItem>().ToList())
                m_pItems.Remove(pItem);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            gridView1.CloseEditor();
            gridView1.UpdateCurrentRow();
            m_pValue.LIDs = m_pItems.Where(p => p != null && !string.IsNullOrWhiteSpace(p.LID)).ToList();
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
