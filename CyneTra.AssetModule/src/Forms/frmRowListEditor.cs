#nullable disable
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule.SWMM
{
    /// <summary>
    /// The row-list editor the SWMM property dialogs share (land use coverage, LID usage, initial
    /// buildup, treatment, subcatchment outlets): a grid of the value's rows where rows can be added
    /// and deleted. Save hands the filled rows back to the dialog, which writes them to its value.
    /// </summary>
    public partial class frmRowListEditor : DevExpress.XtraEditors.XtraForm
    {
        IBindingList m_pItems = null;
        Action m_pCommit = null;
        public bool m_bOK = false;

        public frmRowListEditor()
        {
            InitializeComponent();
        }

        /// <summary>Shows the rows; on Save the rows that pass bKeep are handed to pCommit.</summary>
        protected void BindRows<T>(IEnumerable<T> pRows, Func<T, bool> bKeep, Action<List<T>> pCommit) where T : class
        {
            m_bOK = false;
            BindingList<T> pItems = new BindingList<T>((pRows ?? new List<T>()).ToList()) { AllowNew = true, AllowRemove = true };
            m_pItems = pItems;
            m_pCommit = () => pCommit(pItems.Where(p => p != null && bKeep(p)).ToList());
            gridControl1.DataSource = pItems;
            gridView1.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            gridView1.BestFitColumns();
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            foreach (object pItem in gridView1.GetSelectedRows().Select(h => gridView1.GetRow(h)).Where(p => p != null).ToList())
                m_pItems.Remove(pItem);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            gridView1.CloseEditor();
            gridView1.UpdateCurrentRow();
            m_pCommit?.Invoke();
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
