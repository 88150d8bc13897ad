/*
 * A modal dialog that edits one SWMM inflow on three tabs: direct inflow rows, dry-weather flow
 * rows, and RDII settings. Init must run before the form is shown. It fills the unit hydrograph
 * list, binds both grids to the copy's lists and loads the RDII fields. Ctrl+V in either grid
 * writes tab-separated clipboard text into cells, starting at the focused cell. After the form
 * closes, the caller reads m_bOK and m_pValue together: OK keeps the edited copy, and Remove
 * returns null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CyneTra.Editor;
using CyneTra.Editor.SWMM;
using StringHandling = CyneTra.Core.Utl.StringHandling;
using CyneTra.AssetModule;
using ArcGIS.Desktop.Core.Geoprocessing;


namespace CyneTra.ModelModule.SWMM
{
    internal partial class frmInflow : Form
    {
        /// <summary>
        /// Returns "" when the clipboard holds no data object or no text format. The setter passes
        /// copy=false, so the text is not kept on the clipboard after the application exits.
        /// </summary>
        private string ClipboardData
        {
            get
            {
                IDataObject tempiDataObject;

                tempiDataObject = Clipboard.GetDataObject();
                if (tempiDataObject == null)
                    return "";

                if (tempiDataObject.GetDataPresent(DataFormats.Text))
                    return (string)tempiDataObject.GetData(DataFormats.Text);
                else
                    return "";
            }
            set
            {
                System.Windows.Forms.Clipboard.SetDataObject(value, false);
            }
        }

        /// <summary>
        /// The working copy that Init makes; Remove sets it to null.
        /// </summary>
        public Editor.SWMM.Inflow m_pValue;
        /// <summary>
        /// Becomes true only through OK or Remove, so Cancel and closing the window both leave it
        /// false.
        /// </summary>
        public bool m_bOK = false;
        /// <summary>
        /// True only while Init is running.
        /// </summary>
        private bool m_bInit = false;

        public frmInflow()
        {
            InitializeComponent();
        }

        public bool Init(Editor.SWMM.Inflow pValue)
        {
            m_bInit = true;
            // The form edits a copy, so Cancel leaves the caller's object as it was; the edited
            // inflow is handed back in m_pValue.
            m_pValue = Newtonsoft.Json.JsonConvert.DeserializeObject<Editor.SWMM.Inflow>(Newtonsoft.Json.JsonConvert.SerializeObject(pValue));
            m_bOK = false;

            if (!InitControls()) return false;

            bool bRes = ReadData();
            m_bInit = false;
            return bRes;
        }

        bool InitControls()
        {
            // The leading empty item lets the user pick no group. SaveData then skips RDII, so
            // choosing the empty item does not remove an RDII that already exists.
            List<string> tempList = EditorComboData.GetComboValueList(ComboDataType.UnitHydrographData);

            cmbUHGroup.Items.Clear();
            cmbUHGroup.Items.Add("");
            if (tempList != null && tempList.Count > 0)
            {
                foreach (string s in tempList)
                    cmbUHGroup.Items.Add(s);
            }

            return true;
        }

        bool ReadData()
        {
            // The grids are bound straight to the copy's lists.
            if (m_pValue.Inflows == null)
                m_pValue.Inflows = new List<InflowItem>();
            gridDirect.DataSource = m_pValue.Inflows;
            gridViewDirect.OptionsSelection.MultiSelect = true;
            gridViewDirect.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CellSelect;
            gridViewDirect.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewDirect.OptionsView.ShowGroupPanel = false;
            gridViewDirect.OptionsCustomization.AllowSort = false;
            gridDirect.ProcessGridKey += GridControl_ProcessGridKey;

            if (m_pValue.DWFs == null)
                m_pValue.DWFs = new List<DWF>();
            gridDWF.DataSource = m_pValue.DWFs;
            gridViewDWF.OptionsSelection.MultiSelect = true;
            gridViewDWF.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CellSelect;
            gridViewDWF.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewDWF.OptionsView.ShowGroupPanel = false;
            gridViewDWF.OptionsCustomization.AllowSort = false;
            gridDWF.ProcessGridKey += GridControl_ProcessGridKey;

            // When RDII is null, the group and area fields stay blank.
            if (m_pValue.RDII != null)
            {
                cmbUHGroup.Text = m_pValue.RDII.UHgroup;
                txtArea.Text = m_pValue.RDII.SewerArea.ToString();
            }

            return true;
        }

        private void GridControl_ProcessGridKey(object sender, KeyEventArgs e)
        {
            try
            {
                // The RDII tab (index 2) has no grid to paste into.
                if (tabControl1.SelectedIndex == 2) return;
                if (e.Control && e.KeyCode == Keys.V)
                {
                    // Splitting on CR and LF with empty entries dropped turns "a\r\n\r\nb" into
                    // two rows, so blank lines are not pasted.
                    string[] rowData = ClipboardData.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    if (rowData.Length < 1) return;

                    if (tabControl1.SelectedIndex == 0)
                    {
                        // Each clipboard line goes one row further down from the focused row, and
                        // the loop stops at the first invalid handle, so a paste never adds rows.
                        // For example, with 3 rows, focus on row 1 and 4 lines pasted, lines go to
                        // rows 1 and 2, then handle 3 is invalid and the loop breaks.
                        int rowHandle = gridViewDirect.FocusedRowHandle;
                        foreach (string row in rowData)
                        {
                            AddRow(gridViewDirect, row, rowHandle++);
                            if (!gridViewDirect.IsValidRowHandle(rowHandle))
                            {
                                break;
                            }
                        }
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                    }
                    else if (tabControl1.SelectedIndex == 1)
                    {
                        int rowHandle = gridViewDWF.FocusedRowHandle;
                        foreach (string row in rowData)
                        {
                            AddRow(gridViewDWF, row, rowHandle++);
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
            catch { }
        }

        private void AddRow(DevExpress.XtraGrid.Views.Grid.GridView pGridView, string data, int rowHandle)
        {
            if (data == string.Empty)
                return;
            string[] cols = data.Split('\t');
            // Columns are filled from the focused column to the right. With 4 visible columns,
            // focus on index 2 and "a\tb\tc", a goes to column 2, b to column 3, and c is dropped.
            var startIndex = pGridView.FocusedColumn.VisibleIndex;
            for (int i = 0; i < cols.Length; ++i)
            {
                if (startIndex + i >= pGridView.VisibleColumns.Count)
                    return;
                pGridView.SetRowCellValue(rowHandle, pGridView.VisibleColumns[startIndex + i], cols[i]);
            }
        }

        /// <summary>
        /// Grid edits already sit in the copy through binding, so only the RDII fields are written
        /// here. The area is parsed with 0 passed as the fallback.
        /// </summary>
        bool SaveData()
        {
            string sUHGroup = cmbUHGroup.Text;
            bool bUHgroup_IsEmptyOrNull = string.IsNullOrEmpty(sUHGroup);

            if (!bUHgroup_IsEmptyOrNull)
            {
                if (m_pValue.RDII == null)
                    m_pValue.RDII = new RDII();
                m_pValue.RDII.UHgroup = sUHGroup;
                m_pValue.RDII.SewerArea = StringHandling.Str2Dbl(txtArea.Text, 0d);
            }

            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;
            m_bOK = true;
            Close();
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            DialogResult result = System.Windows.Forms.MessageBox.Show("Are you sure you want to remove the current inflow settings?", "Inflow", MessageBoxButtons.YesNo);
            if (result != DialogResult.Yes) return;

            // A null value together with m_bOK true is what tells Remove apart from OK.
            m_pValue = null;
            m_bOK = true;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void frmInflow_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview, set in the designer, lets the form see F1 even when a child control has
            // focus.
            if (e.KeyCode == System.Windows.Forms.Keys.F1)
                AssetModule.AssetModule.ShowHelp(this, 36);
        }
    }
}
