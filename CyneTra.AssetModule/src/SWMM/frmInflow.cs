/*
 * Provides a dialog for editing one inflow, with direct inflows, dry weather flows and RDII
 * settings on three tabs. Init must be called before the form is shown: it fills the unit
 * hydrograph combo, then binds the inflow's two lists straight to the two grids, so grid edits
 * change those lists in place. Only the RDII fields are copied back from the controls, by SaveData
 * when OK is pressed. After the form closes, the caller reads m_bOK and m_pValue, where a null
 * value with m_bOK true means the user chose Remove.
 */
using CyneTra.Editor;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CyneTra.Editor.SWMM;
using CyneTra.Application;
using CyneTra.Core.Utl;
using CyneTra.Core.Common;
using CyneTra.Core.Water;

namespace CyneTra.AssetModule.SWMM
{
    internal partial class frmInflow : Form
    {
        /// <summary>
        /// Inflow being edited; its Inflows and DWFs lists serve as the grids' data sources, and
        /// Remove sets it to null.
        /// </summary>
        public Inflow m_pValue;
        /// <summary>
        /// Set true only by OK or a confirmed Remove; Init resets it so a reused form starts out as
        /// cancelled.
        /// </summary>
        public bool m_bOK = false;
        /// <summary>
        /// True only while Init runs.
        /// </summary>
        private bool m_bInit = false;

        public frmInflow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false if control setup or data loading fails; m_bOK is cleared first so a
        /// previous OK does not carry over.
        /// </summary>
        public bool Init(Inflow pValue)
        {
            m_bInit = true;
            m_pValue = pValue;
            m_bOK = false;

            if (!InitControls())
                return false;

            bool rslt = ReadData();
            m_bInit = false;

            return rslt;
        }

        private bool InitControls()
        {
            // A blank first entry lets the user choose no group, which SaveData treats as part of
            // clearing RDII.
            List<string> list = EditorComboData.GetComboValueList(ComboDataType.CODE_HYDROGRAPH);
            cmbUHGroup.Items.Clear();
            cmbUHGroup.Items.Add("");

            if (list != null && list.Count > 0)
            {
                foreach (string val in list)
                {
                    cmbUHGroup.Items.Add(val);
                }
            }

            // The area label follows the model's unit system: acres for US units, hectares
            // otherwise.
            lblAreaUnit.Text = ModelWrapper.IsUSUnit()? "ac" : "ha";

            return true;
        }

        /// <summary>
        /// Text of the clipboard, or an empty string when the clipboard holds no data object or no
        /// text format, so callers can split it without a null check.
        /// </summary>
        private string ClipboardData
        {
            get
            {
                IDataObject dataObject = Clipboard.GetDataObject();
                if (dataObject == null)
                    return "";
                if (dataObject.GetDataPresent(DataFormats.Text))
                    return (string)dataObject.GetData(DataFormats.Text);
                return "";
            }
            set
            {
                Clipboard.SetDataObject(value);
            }
        }

        private bool ReadData()
        {
            // Each repository combo is registered with both grids so one editor instance serves
            // columns in either grid.
            string[] list = EditorComboData.GetComboValueArray(ComboDataType.INFLOW_CONSTITUENT, false, "FLOW");
            DevExpress.XtraEditors.Repository.RepositoryItemComboBox cmbRow = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            cmbRow.Items.AddRange(list);
            gridDirect.RepositoryItems.Add(cmbRow);
            gridDWF.RepositoryItems.Add(cmbRow);
            
            list = EditorComboData.GetComboValueArray(ComboDataType.CODE_TIMESERIES, true, "");
            DevExpress.XtraEditors.Repository.RepositoryItemComboBox cmbRow2 = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            cmbRow2.Items.AddRange(list);
            gridDirect.RepositoryItems.Add(cmbRow2);
            gridDWF.RepositoryItems.Add(cmbRow2);

            list = EditorComboData.GetComboValueArray(ComboDataType.CODE_PATTERN, true, "");
            DevExpress.XtraEditors.Repository.RepositoryItemComboBox cmbRow3 = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            cmbRow3.Items.AddRange(list);
            gridDirect.RepositoryItems.Add(cmbRow3);
            gridDWF.RepositoryItems.Add(cmbRow3);

            // A missing list is created here so the grid binds to a real list that Add, Rows and
            // paste can fill.
            if (m_pValue.Inflows == null)
                m_pValue.Inflows = new List<InflowItem>();

            gridDirect.DataSource = m_pValue.Inflows;
            // Column names must match the bound item's property names for the combo editors to
            // attach.
            gridViewDirect.Columns["Pollut"].ColumnEdit = cmbRow;
            gridViewDirect.Columns["Tseries"].ColumnEdit = cmbRow2;
            gridViewDirect.Columns["Pat"].ColumnEdit = cmbRow3;

            gridViewDirect.OptionsSelection.MultiSelect = true;
            gridViewDirect.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CellSelect;
            // Copy without headers produces plain tab-separated rows, the same layout the paste
            // handler reads back.
            gridViewDirect.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewDirect.OptionsView.ShowGroupPanel = false;
            gridViewDirect.OptionsCustomization.AllowSort = false;
            gridDirect.ProcessGridKey += gridControl_ProcessGridKey;

            if (m_pValue.DWFs == null)
                m_pValue.DWFs = new List<DWF>();

            gridDWF.DataSource = m_pValue.DWFs;
            gridViewDWF.Columns["Pollut"].ColumnEdit = cmbRow;
            gridViewDWF.Columns["Pat1"].ColumnEdit = cmbRow3;
            gridViewDWF.Columns["Pat2"].ColumnEdit = cmbRow3;
            gridViewDWF.Columns["Pat3"].ColumnEdit = cmbRow3;
            gridViewDWF.Columns["Pat4"].ColumnEdit = cmbRow3;

            gridViewDWF.OptionsSelection.MultiSelect = true;
            gridViewDWF.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CellSelect;
            gridViewDWF.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewDWF.OptionsView.ShowGroupPanel = false;
            gridViewDWF.OptionsCustomization.AllowSort = false;
            gridDWF.ProcessGridKey += gridControl_ProcessGridKey;

            // The area shows at most four decimals, so 12.345678 appears as 12.3457.
            if (m_pValue.RDII != null)
            {
                cmbUHGroup.Text = m_pValue.RDII.UHgroup;
                txtArea.Text = Math.Round(m_pValue.RDII.SewerArea, 4).ToString();
            }

            // Opens on the Dry Weather tab when there are no direct inflows but at least one dry
            // weather flow.
            if (m_pValue.Inflows == null || m_pValue.Inflows.Count < 1)
            {
                if (m_pValue.DWFs!= null && m_pValue.DWFs.Count > 0)
                    tabControl1.SelectedIndex = 1;
            }

            return true;
        }

        /// <summary>
        /// Handles Ctrl+V for both grids by writing clipboard lines over existing rows, starting at
        /// the focused row. Paste never adds rows: after each line the next handle is checked and
        /// the loop stops once it is not valid. For example, with three rows, row 1 focused and
        /// five copied lines, only rows 1 and 2 are written. Any exception during the paste is
        /// caught and ignored.
        /// </summary>
        private void gridControl_ProcessGridKey(object sender, KeyEventArgs e)
        {
            try
            {
                // The RDII tab has no grid.
                if (tabControl1.SelectedIndex == 2)
                    return;

                if (e.Control && e.KeyCode == Keys.V)
                {
                    // Splitting on both CR and LF with empty entries removed turns
                    // "a\tb\r\nc\td\r\n" into exactly two rows.
                    string[] rows = ClipboardData.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                    if (rows.Length < 1)
                        return;

                    if (tabControl1.SelectedIndex == 0)
                    {
                        var rowHandle = gridViewDirect.FocusedRowHandle;

                        foreach (var r in rows)
                        {
                            AddRow(gridViewDirect, r, rowHandle++);

                            if (!gridViewDirect.IsValidRowHandle(rowHandle))
                            {
                                break;
                            }
                        }
                        // Marking the key handled keeps the grid's own paste from running after
                        // this one.
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                    }
                    else if (tabControl1.SelectedIndex == 1)
                    {
                        var rowHandle = gridViewDWF.FocusedRowHandle;

                        foreach (var r in rows)
                        {
                            AddRow(gridViewDWF, r, rowHandle++);

                            if (!gridViewDWF.IsValidRowHandle(rowHandle))
                            {
                                break;
                            }
                        }
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes one tab-separated line into a row, beginning at the focused column's visible
        /// position and moving right. Cells beyond the last visible column are dropped: with four
        /// visible columns and column 2 focused, "x\ty\tz" puts x in column 2 and y in column 3 and
        /// ignores z. Values are passed as strings, leaving conversion to the grid.
        /// </summary>
        private void AddRow(DevExpress.XtraGrid.Views.Grid.GridView pGridView, string data, int rowHandle)
        {
            if (data == string.Empty)
                return;

            string[] cell = data.Split('\t');

            int startIndex = pGridView.FocusedColumn.VisibleIndex;
            int rowIndex = rowHandle;
            for (int i = 0; i < cell.Length; i++)
            {
                if (i + startIndex >= pGridView.VisibleColumns.Count)
                    return;

                pGridView.SetRowCellValue(rowIndex, pGridView.VisibleColumns[startIndex + i], cell[i]);
            }
        }

        /// <summary>
        /// Copies only the RDII controls back; the grid lists were edited in place. RDII is cleared
        /// only when the group is empty and the area is zero or less, so an empty group with area
        /// "5" still yields an RDII with an empty group name.
        /// </summary>
        private bool SaveData()
        {
            string strID = cmbUHGroup.Text;

            // 0.0 is passed as the fallback value for the area text.
            bool bNull = string.IsNullOrEmpty(strID) && StringHandling.Str2Dbl(txtArea.Text, 0.0) <= 0.0;

            if (!bNull)
            {
                if (m_pValue.RDII == null)
                    m_pValue.RDII = new CyneTra.Editor.SWMM.RDII();

                m_pValue.RDII.UHgroup = strID;
                m_pValue.RDII.SewerArea = StringHandling.Str2Dbl(txtArea.Text, 0.0);
            }
            else
            {
                m_pValue.RDII = null;
            }
            
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!SaveData())
                return;

            m_bOK = true;
            Close();
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            DialogResult rslt = MessageBox.Show("Are you sure you want to remove the current inflow settings?", "Inflow", MessageBoxButtons.YesNo);
            if (rslt != DialogResult.Yes)
                return;

            // A null value with m_bOK true tells the caller to delete the inflow settings instead
            // of saving them.
            m_pValue = null;
            m_bOK = true;
            Close();
        }

        /// <summary>
        /// Leaves m_bOK false; grid edits have already gone into the bound lists, and only the RDII
        /// fields stay unsaved.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// Copy
        private void btnDirectCopy_Click(object sender, EventArgs e)
        {
            // Multi-select is switched on so SelectAll covers every cell, and is left off
            // afterwards.
            gridViewDirect.OptionsSelection.MultiSelect = true;
            gridViewDirect.SelectAll();
            gridViewDirect.CopyToClipboard();
            gridViewDirect.OptionsSelection.MultiSelect = false;
        }

        /// <summary>
        /// Resizes the direct inflow list to the entered count, trimming from the end or appending
        /// rows that start as FLOW. With seven rows and 4 entered, indexes 6, 5 and 4 are removed
        /// in that order. An empty reply from the input box, as when it is cancelled, changes
        /// nothing.
        /// </summary>
        private void btnDirectRows_Click(object sender, EventArgs e)
        {
            if (m_pValue == null || m_pValue.Inflows == null)
                return;

            string response = Microsoft.VisualBasic.Interaction.InputBox("Please enter the number of rows.", "Number of Rows", "5", -1, -1);
            if (string.IsNullOrEmpty(response))
                return;

            int number = StringHandling.Str2Int(response, 0);
            if (number <= 0)
            {
                ServiceModule.ShowMsg("Invalid number of rows.", MessageCategory.Warning, null);
                return;
            }

            int oldValue = m_pValue.Inflows.Count;
            if (oldValue == number)
                return;

            if (oldValue > number)
            {
                for (int i = 0; i < oldValue - number; i++)
                {
                    m_pValue.Inflows.RemoveAt(oldValue - i - 1);
                }
            }
            else
            {
                for (int i = 0; i < number - oldValue; i++)
                {
                    // New rows default their constituent to FLOW, one of the values offered by the
                    // shared constituent combo.
                    m_pValue.Inflows.Add(new InflowItem() { Pollut = "FLOW" });
                }
            }

            gridViewDirect.RefreshData();
        }

        private void btnDirectAdd_Click(object sender, EventArgs e)
        {
            if (m_pValue == null || m_pValue.Inflows == null)
                return;

            m_pValue.Inflows.Add(new InflowItem() { Pollut="FLOW" });
            gridViewDirect.RefreshData();
        }

        private void btnDirectDelete_Click(object sender, EventArgs e)
        {
            if (gridViewDirect.GetFocusedRow() == null)
                return;

            // Removal is by object reference, so exactly the focused item leaves the list.
            InflowItem pRow = gridViewDirect.GetFocusedRow() as InflowItem;
            if (pRow == null)
                return;

            if (m_pValue != null && m_pValue.Inflows != null)
            {
                m_pValue.Inflows.Remove(pRow);
                gridViewDirect.RefreshData();
            }
        }

        private void btnDirectClear_Click(object sender, EventArgs e)
        {
            if (m_pValue == null || m_pValue.Inflows == null)
                return;

            m_pValue.Inflows.Clear();
            gridViewDirect.RefreshData();
        }


        /// Copy
        private void btnDWFCopy_Click(object sender, EventArgs e)
        {
            // Same as the direct copy: select all cells, copy tab-separated text, then turn
            // multi-select off.
            gridViewDWF.OptionsSelection.MultiSelect = true;
            gridViewDWF.SelectAll();
            gridViewDWF.CopyToClipboard();
            gridViewDWF.OptionsSelection.MultiSelect = false;
        }

        /// <summary>
        /// Resizes the dry weather list to the entered count in the same way as the direct Rows
        /// button, trimming from the end or appending FLOW rows.
        /// </summary>
        private void btnDWFRows_Click(object sender, EventArgs e)
        {
            if (m_pValue == null || m_pValue.Inflows == null)
                return;

            string response = Microsoft.VisualBasic.Interaction.InputBox("Please enter the number of rows.", "Number of Rows", "5", -1, -1);
            if (string.IsNullOrEmpty(response))
                return;

            int number = StringHandling.Str2Int(response, 0);
            if (number <= 0)
            {
                ServiceModule.ShowMsg("Invalid number of rows.", MessageCategory.Warning, null);
                return;
            }

            int oldValue = m_pValue.DWFs.Count;
            if (oldValue == number)
                return;

            if (oldValue > number)
            {
                for (int i = 0; i < oldValue - number; i++)
                {
                    m_pValue.DWFs.RemoveAt(oldValue - i - 1);
                }
            }
            else
            {
                for (int i = 0; i < number - oldValue; i++)
                {
                    m_pValue.DWFs.Add(new DWF() { Pollut = "FLOW" });
                }
            }

            gridViewDWF.RefreshData();
        }

        private void btnDWFAdd_Click(object sender, EventArgs e)
        {
            if (m_pValue == null || m_pValue.DWFs == null)
                return;

            m_pValue.DWFs.Add(new DWF() { Pollut = "FLOW" });
            gridViewDWF.RefreshData();
        }

        /// <summary>
        /// Deletes the focused dry weather item by reference and refreshes the grid.
        /// </summary>
        private void btnDWFDelete_Click(object sender, EventArgs e)
        {
            if (gridViewDWF.GetFocusedRow() == null)
                return;

            DWF pRow = gridViewDWF.GetFocusedRow() as DWF;
            if (pRow == null)
                return;

            if (m_pValue != null && m_pValue.DWFs != null)
            {
                m_pValue.DWFs.Remove(pRow);
                gridViewDWF.RefreshData();
            }
        }

        private void btnDWFClear_Click(object sender, EventArgs e)
        {
            if (m_pValue == null || m_pValue.DWFs == null)
                return;

            m_pValue.DWFs.Clear();
            gridViewDWF.RefreshData();
        }

        /// <summary>
        /// Runs the unit hydrograph group command for the selected group and marks the digital twin
        /// dirty; with no group selected it does nothing.
        /// </summary>
        private void btnUHGroup_Click(object sender, EventArgs e)
        {
            string id = cmbUHGroup.Text;
            if (string.IsNullOrEmpty(id))
                return;

            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.UHGroup, ID = id });
            AssetService.GetInstance().IsDigitalTwinDirty = true;
        }

    }
}
