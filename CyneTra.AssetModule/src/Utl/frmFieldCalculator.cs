/*
 * Applies arithmetic or concatenation to the focused grid column, writing results into either the
 * selected rows or every data row. Init stores the grid view and ReadData fills the field and
 * operation lists from the focused column's type. On Calculate, each row's result is built in up
 * to three steps: GetValue combines the field 1 cell with value 1, and optionally the field 2 cell
 * with value 2. SetCellValue then joins the two partial results with the main operation, and all
 * writes are wrapped in a data-update batch.
 */
using DevExpress.XtraGrid.Views.Grid;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using CyneTra.Core.Utl;
using CyneTra.Core.Info;

namespace CyneTra.AssetModule.Utl
{
    public partial class frmFieldCalculator : Form
    {
        GridView m_pGridView;
        string m_sField = "";
        /// <summary>
        /// True when the target column is double, float, int or long; it limits the field lists to
        /// numeric columns and switches GetValue and SetCellValue to arithmetic.
        /// </summary>
        bool m_bNumaric = false;

        public bool m_bOK = false;

        public frmFieldCalculator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be called before the form is shown; a false return means the focused column cannot
        /// be a target and the dialog has nothing to work on.
        /// </summary>
        public bool Init(GridView pGridView)
        {
            m_pGridView = pGridView;
            m_bOK = false;

            return ReadData();
        }

        private bool ReadData()
        {
            if (m_pGridView == null) return false;

            DevExpress.XtraGrid.Columns.GridColumn pCol = m_pGridView.FocusedColumn;
            if (pCol == null) return false;
            if (pCol.ReadOnly == true) return false;

            m_sField = pCol.FieldName;
            // These key columns are refused as targets even when the grid allows editing them.
            if (m_sField == "InspectionID" || m_sField == "UID") return false;   

            lblTargetField.Text = m_sField;

            m_bNumaric = false;
            if (pCol.ColumnType == typeof(double) || pCol.ColumnType == typeof(float) || pCol.ColumnType == typeof(int) || pCol.ColumnType == typeof(long)) m_bNumaric = true;

            if (m_pGridView.Columns != null && m_pGridView.Columns.Count > 0)
            {               
                cmbField1.Items.Clear();

                for (int i = 0; i < m_pGridView.Columns.Count; i++)
                {
                    DevExpress.XtraGrid.Columns.GridColumn pColumn = m_pGridView.Columns[i];
                    if (pColumn.Visible == false) continue;
                    
                    // For a numeric target only numeric source columns are offered, so the
                    // arithmetic below never meets a string cell from a listed field.
                    if (m_bNumaric == true)
                    {
                        if (pColumn.ColumnType == typeof(double) || pColumn.ColumnType == typeof(float) || pColumn.ColumnType == typeof(int) || pColumn.ColumnType == typeof(long))
                        {
                            cmbField1.Items.Add( m_pGridView.Columns[i].FieldName);
                            cmbField2.Items.Add(m_pGridView.Columns[i].FieldName);
                        }
                    }
                    else
                    {
                        cmbField1.Items.Add(m_pGridView.Columns[i].FieldName);
                        cmbField2.Items.Add(m_pGridView.Columns[i].FieldName);
                        
                    }
                }
            }
            // Preselects the target column itself as field 1, so the default calculation reads and
            // writes the same column.
            if (cmbField1.Items.Count > 0) cmbField1.Text = m_sField;

            cmbDecimal.Items.Clear();
            // Items are the integers 0 to 6, so SelectedIndex equals the number of decimal places;
            // the default index 1 rounds to one place.
            for (int i = 0; i <= 6; i++)
            {
                cmbDecimal.Items.Add(i);
            }
            cmbDecimal.SelectedIndex = 1;
            lblDecimal.Visible = false;
            cmbDecimal.Visible = false;

            // Only floating-point targets get rounding and the full operator set. Item positions
            // fix the codes the rest of the form relies on: 0 none, 1 add, 2 subtract, 3 multiply,
            // 4 divide.
            if (pCol.ColumnType == typeof(double) || pCol.ColumnType == typeof(float))
            {
                cmbOperation.Items.Clear();
                cmbOperation.Items.Add("");
                cmbOperation.Items.Add("+");
                cmbOperation.Items.Add("-");
                cmbOperation.Items.Add("X");
                cmbOperation.Items.Add("/");

                lblDecimal.Visible = true;
                cmbDecimal.Visible = true;

                cmbOperation1.Items.Clear();
                cmbOperation1.Items.Add("");
                cmbOperation1.Items.Add("+");
                cmbOperation1.Items.Add("-");
                cmbOperation1.Items.Add("X");
                cmbOperation1.Items.Add("/");

                cmbOperation2.Items.Clear();
                cmbOperation2.Items.Add("");
                cmbOperation2.Items.Add("+");
                cmbOperation2.Items.Add("-");
                cmbOperation2.Items.Add("X");
                cmbOperation2.Items.Add("/");
            }
            else
            {
                // Integer and text targets get only "+" between fields, and no operator on the
                // single values, so value boxes stay hidden.
                cmbOperation.Items.Clear();
                cmbOperation.Items.Add("");
                cmbOperation.Items.Add("+");

                cmbOperation1.Items.Clear();
                cmbOperation1.Items.Add("");

                cmbOperation2.Items.Clear();
                cmbOperation2.Items.Add("");
            }

            cmbOperation.SelectedIndex = 0;
            cmbOperation1.SelectedIndex = 0;
            cmbOperation2.SelectedIndex = 0;

            txtValue1.EditValue = 1;
            txtValue2.EditValue = 1;

            this.Text = "Field Calculator - " + m_sField;

            return true;
        }


        /// <summary>
        /// Index 4 is divide; a null, empty or zero divisor in value 1 is refused here. Value 2 is
        /// not checked, but a zero divisor there leaves the cell unchanged in GetValue.
        /// </summary>
        private bool ValidateInput()
        {
            if (cmbOperation1.SelectedIndex == 4)
            {
                dynamic value = txtValue1.EditValue;
                if (value == null) value = 0;

                if (value is string) value = StringHandling.Str2Dbl(value + "", 0);
                if (value == 0)
                {
                    MessageBox.Show("Invalid value.", "Field Calculator");
                    return false;
                }
            }


            if (m_bNumaric == true)
            {
                if (StringHandling.IsNumeric(txtValue1.EditValue.ToString()) == false)
                {
                    MessageBox.Show("Invalid value.", "Field Calculator");
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Reads the sField cell of row i and applies nOperation with modifyValue; operation 0
        /// returns the cell as read. Example: cell 10, divide, value 3 gives 3.333…, rounded to 3.3
        /// at one decimal place.
        /// </summary>
        private dynamic GetValue(int i, int nOperation, string sField, dynamic modifyValue)
        {
            dynamic targetValue = m_pGridView.GetRowCellValue(i, sField);

            var newValue = modifyValue;
            dynamic resultValue = targetValue;

            if (m_bNumaric == true)
            {
                double value = (double)StringHandling.DBObj2Dbl(newValue);
                if (nOperation == 1) resultValue = targetValue + value;
                else if (nOperation == 2) resultValue = targetValue - value;
                else if (nOperation == 3) resultValue = targetValue * value;
                else if (nOperation == 4)
                {
                    // Division by zero returns the unmodified cell value instead of throwing.
                    if (value == 0) return resultValue;
                    resultValue = targetValue / value;
                }

                if (cmbDecimal.Visible==true) resultValue = Math.Round(resultValue, cmbDecimal.SelectedIndex);
            }
            else
            {
                // For non-numeric targets the operator combos hold only the empty item, so this
                // branch is reached only if the index is 1.
                if (nOperation == 1) resultValue = targetValue + newValue;
            }

            return resultValue;
        }

        /// <summary>
        /// Combines the two partial results with the main operation and writes them to the target
        /// column. On division by zero it returns without writing, so that row keeps its old value.
        /// </summary>
        private void SetCellValue(int i, int nOperation, dynamic value1, dynamic value2)
        {
            dynamic originalValue = m_pGridView.GetRowCellValue(i, m_sField);

            if (m_bNumaric == true)
            {
                if (nOperation == 1) originalValue = value1 + value2;
                else if (nOperation == 2) originalValue = value1 - value2;
                else if (nOperation == 3) originalValue = value1 * value2;
                else if (nOperation == 4)
                {
                    if (value2 == 0) return;
                    originalValue = value1 / value2;
                }

                if (cmbDecimal.Visible == true) originalValue = Math.Round(originalValue, cmbDecimal.SelectedIndex);
            }
            else
            {
                // The empty string forces string concatenation, so two numbers such as 1 and 2
                // become "12" rather than 3.
                if (nOperation == 1) originalValue = value1 + "" + value2;
            }           

            m_pGridView.SetRowCellValue(i, m_sField, originalValue);

        }


        /// <summary>
        /// Batches all cell writes between BeginDataUpdate and EndDataUpdate so the grid refreshes
        /// once. EndDataUpdate sits after the catch, so it still runs when a row throws.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            if (ValidateInput() == false) return;

            var nCount = m_pGridView.DataRowCount;
            if (nCount < 1) return;

            string sField1 = cmbField1.Text;
            if (string.IsNullOrEmpty(sField1)) return;

            int nOperation1 = cmbOperation1.SelectedIndex;
            string sField2 = "";
            int nOperation2 = cmbOperation2.SelectedIndex;

            CalculateFieldOperation nOperation = (CalculateFieldOperation)cmbOperation.SelectedIndex;
            // Field 2 is required only when a main operation is chosen; otherwise sField2 stays
            // empty and each row takes the single-field path.
            if (nOperation > CalculateFieldOperation.NA)
            {
                sField2 = cmbField2.Text;
                if (string.IsNullOrEmpty(sField2)) return;
            }
            
            m_pGridView.BeginDataUpdate();

            try
            {
                int[] RowHandles = m_pGridView.GetSelectedRows();
                // More than one selected row restricts the calculation to the selection. A single
                // selected row falls through to the loop over every data row.
                if (RowHandles != null && RowHandles.Length > 1)
                {
                    foreach (var rowHandle in RowHandles)
                    {
                        dynamic value1 = txtValue1.EditValue;
                        dynamic ores = GetValue(rowHandle, nOperation1, sField1, value1);

                        var currentValue = ores;
                        if (string.IsNullOrEmpty(sField2) == false)
                        {
                            dynamic value2 = GetValue(rowHandle, nOperation2, sField2, txtValue2.EditValue);
                            SetCellValue(rowHandle, (int)nOperation, ores, value2);
                            continue;
                        }

                        // The result is rounded again before writing. GetValue has already rounded
                        // numeric targets, so this step matters mainly for the raw value returned
                        // when operation 0 is selected.
                        if (cmbDecimal.Visible == true) currentValue = Math.Round(currentValue, cmbDecimal.SelectedIndex);
                        m_pGridView.SetRowCellValue(rowHandle, m_sField, currentValue);
                    }
                }
                else
                {
                    // Uses indices 0 to DataRowCount-1 directly as row handles.
                    for (int i = 0; i < nCount; i++)
                    {
                        dynamic value1 = txtValue1.EditValue;
                        dynamic ores = GetValue(i, nOperation1, sField1, value1);

                        var currentValue = ores;
                        if (string.IsNullOrEmpty(sField2) == false)
                        {
                            dynamic value2 = GetValue(i, nOperation2, sField2, txtValue2.EditValue);
                            SetCellValue(i, (int)nOperation, ores, value2);
                            continue;
                        }

                        if (cmbDecimal.Visible == true) currentValue = Math.Round(currentValue, cmbDecimal.SelectedIndex);
                        m_pGridView.SetRowCellValue(i, m_sField, currentValue);
                    }
                }
            }
            catch (Exception ex)
            {
                // Rows processed before the failure keep their new values; later rows are left
                // untouched.
                MessageBox.Show("Calculation stopped: " + ex.Message, "Field Calculator");
            }

            m_pGridView.EndDataUpdate();
        }

        private void cmbOperation_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Field 2 is shown only while a main operation other than the empty item is selected.
            grpField2.Visible = cmbOperation.SelectedIndex > 0;
        }

        private void cmbOperation1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The value box is pointless without an operator, so it is hidden for index 0.
            txtValue1.Visible = cmbOperation1.SelectedIndex > 0;
        }

        private void cmbOperation2_SelectedIndexChanged(object sender, EventArgs e)
        {
            txtValue2.Visible = cmbOperation2.SelectedIndex > 0;
        }
    }
}
