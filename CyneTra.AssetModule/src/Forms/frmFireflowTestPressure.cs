#nullable disable
using CyneTra.Core.Calibration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// The pressure records of a fire flow test: the measured pressure at each node, beside the
    /// modelled one. Rows are added, edited and deleted here; the records are m_pData on OK.
    /// </summary>
    public partial class frmFireflowTestPressure : DevExpress.XtraEditors.XtraForm
    {
        BindingList<PressureRecord> m_pRecords = null;
        public List<PressureRecord> m_pData = null;
        public bool m_bOK = false;

        public frmFireflowTestPressure()
        {
            InitializeComponent();
        }

        public bool Init(List<PressureRecord> pData)
        {
            if (pData == null)
                return false;
            m_pData = pData;
            m_bOK = false;
            m_pRecords = new BindingList<PressureRecord>(pData.ToList()) { AllowNew = true, AllowRemove = true };
            gridControl1.DataSource = m_pRecords;
            gridView1.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            gridView1.BestFitColumns();
            return true;
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            foreach (PressureRecord pRecord in gridView1.GetSelectedRows().Select(h => gridView1.GetRow(h)).OfType<PressureRecord>().ToList())
                m_pRecords.Remove(pRecord);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            gridView1.CloseEditor();
            gridView1.UpdateCurrentRow();
            m_pData = m_pRecords.Where(p => p != null && !string.IsNullOrWhiteSpace(p.NodeID)).ToList();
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
