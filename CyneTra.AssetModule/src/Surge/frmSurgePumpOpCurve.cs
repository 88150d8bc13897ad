/*
 * Edits a pump operating curve as a grid of PumpOpCurvePoint rows. Init must run first: it stores
 * the Curve, and ReadData copies its point values and per-point trip flags into the list bound to
 * the grid. Adding, inserting, deleting, pasting, cell edits and tag edits set m_bDirty, which
 * also enables Save. During a paste, m_bCopy holds back the per-cell dirty marking, and the form
 * is marked dirty once the paste ends. SaveData writes the list back to the Curve, and m_bSave
 * records that a save succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Utils.MVVM.Services;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using CyneTra.Core.Common;
using CyneTra.Core.Water;

namespace CyneTra.AssetModule.Surge
{
    public partial class frmSurgePumpOpCurve : System.Windows.Forms.Form
    {
        /// <summary>
        /// The getter returns the clipboard's text, or "" when there is no data object or it holds
        /// no text, so paste code can split the result without a null check.
        /// </summary>
        private string ClipboardData
        {
            get
            {
                System.Windows.Forms.IDataObject dataObject = System.Windows.Forms.Clipboard.GetDataObject();
                if (dataObject == null)
                    return "";

                if (dataObject.GetDataPresent(System.Windows.Forms.DataFormats.Text))
                    return (string)dataObject.GetData(System.Windows.Forms.DataFormats.Text);
                else
                    return "";
            }
            set
            {
                System.Windows.Forms.Clipboard.SetDataObject(value);
            }
        }

        public string XTitle { get; set; } = "X";
        public string YTitle { get; set; } = "Y";
        /// <summary>
        /// When true, ReadData disables Add, Insert and Delete, so the number of points cannot
        /// change.
        /// </summary>
        public bool FixedX { get; set; } = false;

        /// <summary>
        /// Set by any edit since the last load or save. It decides whether closing the form asks to
        /// save.
        /// </summary>
        private bool m_bDirty = false;
        /// <summary>
        /// Set to true only after SaveData succeeds, from the Save button or the closing prompt.
        /// Init resets it to false.
        /// </summary>
        public bool m_bSave = false;

        /// <summary>
        /// True while a paste loop runs, so that gridView_CellValueChanged does not mark the form
        /// dirty once for every cell.
        /// </summary>
        public bool m_bCopy = false;

        public frmSurgePumpOpCurve()
        {
            InitializeComponent();

            // These handlers are not attached in InitializeComponent. Together they make the Y
            // cell of Trip rows read-only and greyed, matching the note that the speed ratio is
            // ignored for Trip.
            gridView.ShowingEditor += GridView_ShowingEditor;
            gridView.RowCellStyle += GridView_RowCellStyle;
        }

        /// <summary>
        /// Returns false for any handle whose row is not a PumpOpCurvePoint.
        /// </summary>
        private bool IsTripRow(int rowHandle)
        {
            return gridView.GetRow(rowHandle) is PumpOpCurvePoint point && point.Trip == PumpOpTrip.Trip;
        }

        private void GridView_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (gridView.FocusedColumn?.FieldName == "Y" && IsTripRow(gridView.FocusedRowHandle))
                e.Cancel = true;
        }

        private void GridView_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            if (e.Column.FieldName == "Y" && IsTripRow(e.RowHandle))
            {
                e.Appearance.BackColor = System.Drawing.SystemColors.Control;
                e.Appearance.ForeColor = System.Drawing.SystemColors.GrayText;
            }
        }

        private CyneTra.Core.Water.FlowUnit m_nFlowUnit = FlowUnit.GPM;
        private CyneTra.Core.Water.Curve m_pCurve;
        private List<PumpOpCurvePoint> dataPoints;

        /// <summary>
        /// The order matters: ReadData sets txtTag.Text, which raises TextChanged and marks the
        /// form dirty, and then it clears m_bDirty itself. m_bDirty is therefore set from bAddNew
        /// only afterwards, so a new curve can be saved without any edit.
        /// </summary>
        public bool Init(CyneTra.Core.Water.Curve pCurve, bool bAddNew = false)
        {
            if (pCurve == null) throw new ArgumentNullException(nameof(pCurve));
            m_pCurve = pCurve;

            Text = "Curve - " + pCurve.ID + (string.IsNullOrWhiteSpace(pCurve.Description) ? "" : ", " + pCurve.Description);
            m_bSave = false;

            m_nFlowUnit = ModelWrapper.GetFlowUnit();
            bool ok = ReadData();
            m_bDirty = bAddNew;
            btnSave.Enabled = m_bDirty;
            return ok;
        }

        private bool ReadData()
        {
            txtTag.Text = m_pCurve.Tag;
            dataPoints = new List<PumpOpCurvePoint>();
            if (m_pCurve.Values != null && m_pCurve.Values.Length > 0)
            {
                for (int i = 0; i < m_pCurve.Values.Length; i++)
                {
                    // When Trips is null or shorter than Values, the remaining points default to
                    // SpeedRatio. For example, with 3 values and 2 trips, the third point gets
                    // SpeedRatio. Each Values entry must hold at least two numbers.
                    dataPoints.Add(new PumpOpCurvePoint()
                    {
                        X = m_pCurve.Values[i][0],
                        Y = m_pCurve.Values[i][1],
                        Trip = m_pCurve.Trips != null && i < m_pCurve.Trips.Length ? (PumpOpTrip)m_pCurve.Trips[i] : PumpOpTrip.SpeedRatio
                    });
                }
            }

            grid.DataSource = dataPoints;
            gridView.PopulateColumns();
            gridView.OptionsSelection.MultiSelect = true;
            gridView.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CellSelect;
            gridView.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridView.OptionsView.ShowGroupPanel = false;
            gridView.OptionsCustomization.AllowSort = false;

            // Removing the handler before adding it keeps it attached only once if ReadData runs
            // more than once.
            grid.ProcessGridKey -= grid_ProcessGridKey;
            grid.ProcessGridKey += grid_ProcessGridKey;

            btnAdd.Enabled = !FixedX;
            btnInsert.Enabled = !FixedX;
            btnDelete.Enabled = !FixedX;

            m_bDirty = false;
            return true;
        }

        private void grid_ProcessGridKey(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            try
            {
                if (e.Control && e.KeyCode == System.Windows.Forms.Keys.V)
                {
                    // Splitting on CR and LF and dropping empty entries skips blank lines. Each
                    // remaining line fills one row, starting at the focused row.
                    string[] rows = ClipboardData.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    if (rows.Length < 1)
                        return;

                    m_bCopy = true;

                    int handle = gridView.FocusedRowHandle;
                    foreach (string row in rows)
                    {
                        // The loop stops when the next handle is invalid, so a paste never adds
                        // rows. For example, pasting 5 lines at row 2 of a 4-row grid fills rows 2
                        // and 3, and the other lines are dropped.
                        AddRow(row, handle++);
                        if (!gridView.IsValidRowHandle(handle))
                        {
                            break;
                        }
                    }
                    m_bCopy = false;
                    // Called with null arguments to mark the form dirty once for the whole paste.
                    // The null-conditional check in the handler skips the Trip refresh.
                    gridView_CellValueChanged(null, null);

                    e.SuppressKeyPress = true;
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                // Rows pasted before the failure stay in the grid, so the form is marked dirty.
                if (m_bCopy)
                {
                    m_bCopy = false;
                    gridView_CellValueChanged(null, null);
                }
                e.SuppressKeyPress = true;
                e.Handled = true;
                System.Windows.Forms.MessageBox.Show("Unable to paste the clipboard data: " + ex.Message, "Curve");
            }
            finally
            {
                // Clears the flag on every path out of the paste handling.
                m_bCopy = false;
            }
        }

        private void AddRow(string data, int rowHandle)
        {
            if (data == string.Empty)
                return;

            // Tab-separated values fill the columns from the focused column onward, and values
            // past the last visible column are dropped. On Trip rows the Y value is skipped but
            // still uses up its slot, so the values that follow stay in their own columns.
            string[] values = data.Split('\t');
            int col = gridView.FocusedColumn.VisibleIndex;
            for (int i = 0; i < values.Length; i++)
            {
                if (col + i >= gridView.VisibleColumns.Count)
                    return;

                GridColumn column = gridView.VisibleColumns[col + i];
                if (column.FieldName == "Y" && IsTripRow(rowHandle))
                    continue;

                gridView.SetRowCellValue(rowHandle, column, values[i]);
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            if (dataPoints == null)
                return;

            // The new point takes the default values. Setting DataSource again and calling
            // RefreshData makes the grid show the added item.
            dataPoints.Add(new PumpOpCurvePoint());
            grid.DataSource = dataPoints;

            gridView.RefreshData();

            m_bDirty = true;
            btnSave.Enabled = m_bDirty;
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            // With cell selection on, DeleteSelectedRows removes every row that has a selected
            // cell. Only the focused-row fallback below removes the point and then sorts the list.
            if (gridView.SelectedRowsCount > 0)
            {
                gridView.DeleteSelectedRows();
            }
            else
            {
                if (gridView.GetFocusedRow() == null)
                    return;

                if (!(gridView.GetFocusedRow() is PumpOpCurvePoint point))
                    return;

                if (dataPoints != null)
                {
                    dataPoints.Remove(point);
                    // The sort builds a new list, so dataPoints and the grid's DataSource are
                    // replaced. For example, remaining X values of 5, 1 and 3 become 1, 3 and 5.
                    dataPoints = dataPoints.OrderBy(p => p.X).ToList();
                    grid.DataSource = dataPoints;
                    gridView.RefreshData();
                }
            }

            m_bDirty = true;
            btnSave.Enabled = m_bDirty;
        }

        private void gridView_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            // Refreshing the row makes RowCellStyle re-evaluate it, so the Y cell is greyed or
            // restored as soon as Trip changes.
            if (e?.Column.FieldName == "Trip")
                gridView.RefreshRow(e.RowHandle);

            if (m_bCopy)
                return;

            m_bDirty = true;
            btnSave.Enabled = m_bDirty;
        }

        private bool SaveData()
        {
            // CloseEditor commits a cell that is still being edited. If UpdateCurrentRow fails,
            // nothing is written to the curve.
            gridView.CloseEditor();
            if (!gridView.UpdateCurrentRow())
                return false;

            if (dataPoints == null || dataPoints.Count < 1)
            {
                System.Windows.Forms.MessageBox.Show("Invalid curve data.", "Curve");
                return false;
            }

            // Any Trip that is not a defined PumpOpTrip value blocks the save, because Trips is
            // stored as raw integers.
            if (dataPoints.Any(p => !Enum.IsDefined(typeof(PumpOpTrip), p.Trip)))
            {
                System.Windows.Forms.MessageBox.Show("Select a valid change for each curve point.", "Curve");
                return false;
            }

            m_pCurve.Tag = txtTag.Text;

            List<float[]> values = new List<float[]>();
            for (int i = 0; i < dataPoints.Count; i++)
            {
                values.Add(new float[]
                {
                    dataPoints[i].X,
                    dataPoints[i].Y
                });
            }
            // Values and Trips are written as parallel arrays in list order, one [X, Y] pair and
            // one trip code per point. Trip rows keep their Y value.
            m_pCurve.Values = values.ToArray();
            m_pCurve.Trips = dataPoints.Select(p => (int)p.Trip).ToArray();
            m_bDirty = false;
            btnSave.Enabled = m_bDirty;
            return true;
        }

        private void frmCurve_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Validate commits the focused control, such as a pending tag edit, before m_bDirty is
            // checked.
            Validate();
            if (m_bDirty)
            {
                System.Windows.Forms.DialogResult res = System.Windows.Forms.MessageBox.Show("Do you want to save change of the curve data?", "Curve", System.Windows.Forms.MessageBoxButtons.YesNoCancel);
                if (res == System.Windows.Forms.DialogResult.Yes)
                {
                    // A failed save cancels the close, so the edits stay open. No closes the form
                    // without saving, and Cancel keeps it open.
                    if (SaveData())
                        m_bSave = true;
                    else
                        e.Cancel = true;
                }
                else if (res == System.Windows.Forms.DialogResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        private void frmCurve_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
        }

        private void gridView_BeforeLeaveRow(object sender, DevExpress.XtraGrid.Views.Base.RowAllowEventArgs e)
        {
            if (m_bCopy)
                return;
        }

        private void txtTag_TextChanged(object sender, EventArgs e)
        {
            m_bDirty = true;
            btnSave.Enabled = m_bDirty;
        }

        private void btnInsert_Click(object sender, EventArgs e)
        {
            if (dataPoints == null)
                return;

            // The row handle is used directly as a list index, which relies on ReadData turning
            // sorting off.
            int rowIndex = gridView.FocusedRowHandle;
            if (!gridView.IsValidRowHandle(rowIndex))
            {
                // When no valid row is focused, for example in an empty grid, the point goes at
                // the top. Otherwise it goes before the focused row and then takes the focus.
                dataPoints.Insert(0, new PumpOpCurvePoint());
                rowIndex = 0;
            }
            else
            {
                dataPoints.Insert(rowIndex, new PumpOpCurvePoint());
            }

            gridView.RefreshData();
            if (gridView.IsValidRowHandle(rowIndex))
                gridView.FocusedRowHandle = rowIndex;

            m_bDirty = true;
            btnSave.Enabled = m_bDirty;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Saving from the button leaves the form open.
            if (SaveData())
                m_bSave = true;
        }
    }
}
