#nullable disable
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Utl
{
    /// <summary>
    /// Bulk editing: writes one value into the grid's focused column, for the selected rows or
    /// for every row. Like the field calculator beside it, it works on the grid view it is given,
    /// so the caller's bound data takes the new values.
    /// </summary>
    public partial class frmBulkEditing : Form
    {
        GridView m_pGridView;
        GridColumn m_pColumn;
        public bool m_bOK = false;

        public frmBulkEditing()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false when the grid has no rows, no focused column, or the focused column is
        /// read-only or a key.
        /// </summary>
        public bool Init(GridView pGridView)
        {
            m_pGridView = pGridView;
            m_bOK = false;
            return ReadData();
        }

        private bool ReadData()
        {
            if (m_pGridView == null || m_pGridView.RowCount < 1) return false;
            m_pColumn = m_pGridView.FocusedColumn;
            if (m_pColumn == null || m_pColumn.ReadOnly) return false;
            string sField = m_pColumn.FieldName;
            if (string.IsNullOrEmpty(sField) || sField == "InspectionID" || sField == "UID") return false;

            lblTargetField.Text = sField;

            // The column's existing values are offered as choices; any other value can be typed.
            cmbValue.Items.Clear();
            HashSet<string> pValues = new HashSet<string>();
            for (int i = 0; i < m_pGridView.RowCount && pValues.Count < 500; i++)
            {
                object value = m_pGridView.GetRowCellValue(i, sField);
                string s = value == null || value == DBNull.Value ? "" : value.ToString();
                if (pValues.Add(s)) cmbValue.Items.Add(s);
            }
            object focusedValue = m_pGridView.GetRowCellValue(m_pGridView.FocusedRowHandle, sField);
            cmbValue.Text = focusedValue == null || focusedValue == DBNull.Value ? "" : focusedValue.ToString();

            int nSelected = m_pGridView.GetSelectedRows().Count(h => h >= 0);
            rdoSelected.Text = "Selected rows (" + nSelected + ")";
            rdoAll.Text = "All rows (" + m_pGridView.RowCount + ")";
            rdoSelected.Enabled = nSelected > 0;
            rdoSelected.Checked = nSelected > 1;
            rdoAll.Checked = !rdoSelected.Checked;

            Text = "Bulk Editing - " + sField;
            return true;
        }

        /// <summary>
        /// Converts the typed text to the column's type; an empty text clears nullable and text
        /// columns. Returns false when the text does not fit the type.
        /// </summary>
        private bool TryConvert(string sText, out object value)
        {
            value = null;
            Type pType = m_pColumn.ColumnType ?? typeof(string);
            Type pUnderlying = Nullable.GetUnderlyingType(pType);
            bool bNullable = !pType.IsValueType || pUnderlying != null;
            pType = pUnderlying ?? pType;

            if (string.IsNullOrEmpty(sText))
            {
                if (pType == typeof(string)) { value = ""; return true; }
                if (bNullable) return true;
                return false;
            }
            try
            {
                if (pType.IsEnum)
                    value = Enum.Parse(pType, sText, true);
                else if (pType == typeof(bool) && (sText == "1" || sText == "0"))
                    value = sText == "1";
                else
                    value = TypeDescriptor.GetConverter(pType).ConvertFromInvariantString(sText);
                return true;
            }
            catch (Exception)
            {
                try
                {
                    value = Convert.ChangeType(sText, pType);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (!TryConvert(cmbValue.Text, out object value))
            {
                MessageBox.Show("Invalid value for " + m_pColumn.FieldName + ".", "Bulk Editing");
                return;
            }

            IEnumerable<int> pRows = rdoSelected.Checked
                ? m_pGridView.GetSelectedRows().Where(h => h >= 0).ToList()
                : Enumerable.Range(0, m_pGridView.RowCount).ToList();

            m_pGridView.CloseEditor();
            foreach (int nRow in pRows)
                m_pGridView.SetRowCellValue(nRow, m_pColumn, value);
            m_pGridView.UpdateCurrentRow();

            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
