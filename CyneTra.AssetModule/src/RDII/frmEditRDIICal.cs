/*
 * Lets a user edit one RDII calibration: choose a UH group, pick the junctions that have flow
 * measurements, type or paste each junction's measured series into a grid, then run data
 * extraction or a calibration and view the results. Init must be called after construction; it
 * fills the UH group combo and then reads the calibration info, whose first junction selection
 * binds the grid directly to that junction's data point list, so grid edits change the calibration
 * info in place. The run buttons first prune the info against the junction list, validate it
 * against the shared SWMM model and write RDIICalibarion.inp into the RDII data folder. Extraction
 * runs on the UI thread and reads the .rpt2 file, while calibration runs on a background worker
 * and reads the .rpt file back through the WPF dispatcher. Saving to the database happens only
 * when the user answers Yes on closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Geometry;
using CyneTra.Core.Info;
using CyneTra.Core.Common;
using CyneTra.Application;
using CyneTra.Core.Utl;
using CyneTra.Editor;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Data.Exceptions;
using System.IO;
using System.ComponentModel;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Core;
using CyneTra.Core.Calibration;

namespace CyneTra.AssetModule.RDII
{
    public partial class frmEditRDIICal : Form
    {
        /// <summary>
        /// The calibration being edited, set by Init; the handlers assume it is not null and change
        /// it directly rather than a copy.
        /// </summary>
        private RDIICalibrationInfo m_pCalibrationInfo;
        /// <summary>
        /// Becomes true only when the user chose Yes in the closing prompt and the info was saved,
        /// so a caller can tell whether to reload it after the form closes.
        /// </summary>
        public bool m_bOK = false;

        /// <summary>
        /// Wraps the clipboard as plain text for the grid paste handler.
        /// </summary>
        private string ClipboardData
        {
            get
            {
                // Returns an empty string when the clipboard is empty or holds no text, so the
                // paste code can split it without a null check.
                IDataObject Data = Clipboard.GetDataObject();

                if (Data == null) return "";
                else if (Data.GetDataPresent(DataFormats.Text))
                {
                    return (string)Data.GetData(DataFormats.Text);
                }
                else return "";
            }
            set
            {
                // The setter places the string on the clipboard as a data object; nothing in this
                // form sets it.
                Clipboard.SetDataObject(value);
            }
        }
        /// <summary>
        /// Handles Ctrl+V in the grid as a block paste of clipboard text, such as cells copied from
        /// a spreadsheet, starting at the focused cell.
        /// </summary>
        private void grid_ProcessGridKey(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Control && e.KeyCode == Keys.V)
                {
                    // Lines are split on CR and LF with empty entries removed, so CRLF line ends
                    // and blank lines give no empty rows.
                    string[] rows = ClipboardData.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    if (rows.Length < 1) return;

                    // Rows are written from the focused row down. For example, with row 3 focused
                    // and the clipboard holding "a\tb" then "c\td", row 3 gets a and b and row 4
                    // gets c and d.
                    int iAddRows = gridView.FocusedRowHandle;
                    foreach (var row in rows)
                    {
                        AddRow(row, iAddRows++);
                        // The paste stops at the last existing row instead of adding rows, so
                        // extra clipboard lines are dropped; use Rows or Add first to make room.
                        if (!gridView.IsValidRowHandle(iAddRows))
                        {
                            break;
                        }
                    }
                    // Marking the key handled keeps the grid from running its own paste on top of
                    // this one.
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                }
            }
            catch
            {
            }
            // Any exception during the paste is ignored, and the key is then left unmarked as
            // handled.
            return;
        }
        /// <summary>
        /// Writes one tab-separated line into the given row, beginning at the focused column and
        /// moving right through the visible columns.
        /// </summary>
        private void AddRow(string data, int rowHandle)
        {
            // A blank line changes nothing in the row.
            if (data == string.Empty) return;

            string[] vals = data.Split('\t');
            int col = gridView.FocusedColumn.VisibleIndex;
            for (int i = 0; i < vals.Length; i++)
            {
                // Values past the last visible column are dropped; with the focus on the last of
                // three columns, only the first value of "1\t2\t3" is written.
                if (!(col + i < gridView.VisibleColumns.Count)) return;
                // Cell values are passed as strings and left to the grid to convert to each
                // column's type.
                gridView.SetRowCellValue(rowHandle, gridView.VisibleColumns[col + i], vals[i]);
            }
        }
        public frmEditRDIICal()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the info and fills the controls; the order matters because ReadData selects the
        /// stored UH group, which has to be in the combo list already.
        /// </summary>
        public bool Init(RDIICalibrationInfo pCalibrationInfo)
        {
            m_pCalibrationInfo = pCalibrationInfo;

            // Returns false if either step fails, and the caller should then not show the form.
            bool bRet = InitControls();

            if (bRet) bRet = ReadData();
            return bRet;
        }
        /// <summary>
        /// Loads the UH group IDs offered by the editor's combo data into the UH group combo.
        /// </summary>
        private bool InitControls()
        {
            List<string> items = EditorComboData.GetComboValueList(ComboDataType.UHGroup);

            cmbUHGroup.Items.Clear();
            // With no IDs the combo stays empty, though the user can still type a group name.
            if (items != null && items.Count > 0)
            {
                foreach( string item in items )
                {
                    cmbUHGroup.Items.Add(item);
                }
            }
            return true;
        }
        /// <summary>
        /// Shows the info in the controls and sets up the grid for cell selection and pasting.
        /// </summary>
        private bool ReadData()
        {
            // The title adds " - " and the description only when one exists; Name "Cal1" with an
            // empty description gives "RDII Calibration - Cal1".
            this.Text = "RDII Calibration - " + m_pCalibrationInfo.Name +
                (string.IsNullOrEmpty(m_pCalibrationInfo.Description) ? "" : " - ") + m_pCalibrationInfo.Description;

            // Selecting the stored group fires cmbUHGroup_SelectedIndexChanged, which fills the
            // junction combo for that group.
            WinControl.SelectComboItem(cmbUHGroup, m_pCalibrationInfo.UHGroupID);

            // grid control
            gridView.OptionsSelection.MultiSelect = true;
            // Cell selection lets a rectangular block be picked and copied without column headers,
            // matching the tab-separated layout the paste handler reads.
            gridView.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CellSelect;
            gridView.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridView.OptionsView.ShowGroupPanel = false;
            // Sorting is off so each grid row stays at the same index as its data point in the
            // bound list, which the paste and delete code rely on.
            gridView.OptionsCustomization.AllowSort = false;
            grid.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);

            lstAssetID.Items.Clear();
            if (m_pCalibrationInfo.CalibData != null)
            {
                foreach(var cal in m_pCalibrationInfo.CalibData)
                {
                    // The list box holds one entry per stored junction, in stored order.
                    lstAssetID.Items.Add(cal.AssetId);
                }
                // Choosing the first junction fires lstAssetID_SelectedIndexChanged, which binds
                // the grid to that junction's data.
                if (lstAssetID.Items.Count > 0) lstAssetID.SelectedIndex = 0;
            }
            return true;
        }
        /// <summary>
        /// Copies the form state back into the info before a run or a save: the typed UH group, and
        /// the removal of measurement data for junctions no longer listed.
        /// </summary>
        private bool SaveData()
        {
            if (m_pCalibrationInfo == null) return false;

            // The combo text is used, so a group typed but not in the list is kept as well.
            m_pCalibrationInfo.UHGroupID = cmbUHGroup.Text;

            List<string> idList = new List<string>();
            if (lstAssetID.Items.Count > 0)
            {
                foreach(var id in lstAssetID.Items)
                {
                    idList.Add(id.ToString());
                }
            }

            // Junctions listed but never selected have no data entry yet, and none is added here;
            // only data with no matching list entry is removed.
            if (m_pCalibrationInfo.CalibData != null && m_pCalibrationInfo.CalibData.Count > 0)
            {
                // The loop runs backwards so RemoveAt does not shift entries still to be checked.
                for (int i = m_pCalibrationInfo.CalibData.Count - 1; i >= 0; i--)
                {
                    if (!idList.Contains(m_pCalibrationInfo.CalibData[i].AssetId)) m_pCalibrationInfo.CalibData.RemoveAt(i);
                }
            }

            return true;
        }
        /// <summary>
        /// Finds or creates the calibration data for one junction and binds the grid to its data
        /// point list.
        /// </summary>
        private bool ReadTSData(string sAssetID)
        {
            // The lists are created on demand so a fresh calibration with no data can still be
            // edited.
            if ( m_pCalibrationInfo.CalibData == null ) m_pCalibrationInfo.CalibData = new List<CalibrationData>();
            
            // Junction IDs are matched with exact, case-sensitive string equality.
            CalibrationData pCalibData = m_pCalibrationInfo.CalibData.FirstOrDefault(p => p.AssetId == sAssetID);
            if (pCalibData == null)
            {
                pCalibData = new CalibrationData();
                pCalibData.AssetId = sAssetID;
                m_pCalibrationInfo.CalibData.Add(pCalibData);
            }
            if (pCalibData.DataPoints == null) pCalibData.DataPoints = new List<CalibrationDataPoint>();

            // The grid is bound to the live list, so grid edits, Add, Delete and Rows all change
            // the stored data directly.
            grid.DataSource = pCalibData.DataPoints;

            // Column index 1 is given the numeric format "n2", two decimals with group separators,
            // so 1234.567 shows as 1,234.57; this needs the bound type to expose at least two
            // columns.
            gridView.Columns[1].DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            gridView.Columns[1].DisplayFormat.FormatString = "n2";

            return true;
        }

        /// <summary>Writes the edited info where this editor keeps it.</summary>
        protected virtual void SaveInfo(RDIICalibrationInfo pInfo)
        {
            // Saving goes through the asset service singleton; a derived editor can override this
            // to store the info somewhere else.
            AssetService.GetInstance().SaveRDIICalibrationInfo(pInfo);
        }

        /// <summary>
        /// Asks on every close whether to save: Yes saves and closes, No closes and drops the
        /// changes held in the form, Cancel keeps the form open.
        /// </summary>
        private void frmEditMSXModel_FormClosing(object sender, FormClosingEventArgs e)
        {
            DialogResult dialogResult = MessageBox.Show("Do you want to save RDII Calibration data to DB?", "RDII Calibration", MessageBoxButtons.YesNoCancel);
            if (dialogResult == DialogResult.Yes)
            {
                // A failed SaveData cancels the close, but the info is still passed to SaveInfo
                // after it.
                if (!SaveData()) e.Cancel = true;

                SaveInfo(m_pCalibrationInfo);
                m_bOK = true;
            }
            else if (dialogResult == DialogResult.Cancel)
            {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Refills the junction combo with the model junctions whose RDII inflow uses the chosen UH
        /// group.
        /// </summary>
        private void cmbUHGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The combo is cleared first, so an empty or unknown group leaves it empty.
            cmbAssetID.Items.Clear();

            string sUHGroup = cmbUHGroup.Text;
            if (string.IsNullOrWhiteSpace(sUHGroup)) return;

            // Junctions come from the SWMM model held by the model service, not from the
            // calibration info.
            var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1) return;

            var junctions = pModelInfo.Junctions.Where( p => p.Inflows != null && p.Inflows.RDII != null && p.Inflows.RDII.UHgroup == sUHGroup).ToList();
            if (junctions == null || junctions.Count < 1) return;

            foreach (var junction in junctions)
            {
                cmbAssetID.Items.Add(junction.AssetId);
            }
            // The first matching junction is preselected so Add can be pressed straight away.
            if( cmbAssetID.Items.Count > 0 && cmbAssetID.SelectedIndex < 0 ) cmbAssetID.SelectedIndex = 0;
        }
        /// <summary>
        /// Adds the junction in the junction combo to the measurement list unless an entry with the
        /// same text is there already.
        /// </summary>
        private void btnAddAsset_Click(object sender, EventArgs e)
        {
            string sAssetID = cmbAssetID.Text;
            if (string.IsNullOrWhiteSpace(sAssetID)) return;

            if (lstAssetID.Items.Count > 0)
            { 
                for(int i=0; i < lstAssetID.Items.Count; i++)
                {
                    if ((string)lstAssetID.Items[i] == sAssetID )
                    {
                        return;
                    }
                }
            }
            // Only the list box changes here; the data entry for the junction is created when it
            // is first selected.
            lstAssetID.Items.Add(sAssetID);
        }
        /// <summary>
        /// Rebinds the grid to the selected junction's data; it is also called with null arguments
        /// after a calibration run so the grid shows the updated values.
        /// </summary>
        private void lstAssetID_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstAssetID.SelectedIndex == -1) return;

            string sAssetID = lstAssetID.SelectedItem as string;
            if (string.IsNullOrWhiteSpace(sAssetID)) return;

            ReadTSData(sAssetID);
        }
        /// <summary>
        /// Numbers the points 1, 2, 3 in list order, so after deleting the second of three rows the
        /// remaining rows read 1 and 2.
        /// </summary>
        private void ResetListNo(List<CalibrationDataPoint> pList)
        {
            if (pList == null || pList.Count < 1) return;

            int iNo = 0;
            foreach (CalibrationDataPoint item in pList)
            {
                iNo++;
                item.No = iNo;
            }
        }

        /// <summary>
        /// Appends one empty data point to the bound list and renumbers the rows.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            // With nothing bound, a new list is bound that belongs to no junction, so points added
            // this way are not stored in the calibration info.
            if (grid.DataSource == null) grid.DataSource = new List<CalibrationDataPoint>();

            List<CalibrationDataPoint> pList = grid.DataSource as List<CalibrationDataPoint>;
            pList.Add(new CalibrationDataPoint());
            ResetListNo(pList);

            gridView.RefreshData();
        }

        /// <summary>
        /// Removes the data point under the focused row from the bound list and renumbers the rest.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (gridView.GetFocusedRow() == null) return;

            CalibrationDataPoint item = gridView.GetFocusedRow() as CalibrationDataPoint;
            if (item == null) return;
            List<CalibrationDataPoint> pList = grid.DataSource as List<CalibrationDataPoint>;
            if (pList != null)
            {
                // Remove matches the point object itself, so the focused point is removed even
                // when another point holds the same values.
                pList.Remove(item);
                ResetListNo(pList);
                gridView.RefreshData();
            }
        }

        /// <summary>
        /// Grows or shrinks the bound list to the number of rows the user enters, keeping the
        /// existing points at the top.
        /// </summary>
        private void btnRows_Click(object sender, EventArgs e)
        {
            // Cancelling the input box returns an empty string, which ends the handler without a
            // message.
            string sRows = Microsoft.VisualBasic.Interaction.InputBox("Please enter the number of rows.", "Number of Rows", "10");
            if (string.IsNullOrEmpty(sRows)) return;
            // Text that is not a number converts to 0 and is reported as an invalid count.
            int rowCount = StringHandling.Str2Int(sRows, 0);
            if (rowCount <= 0)
            {
                ServiceModule.ShowMsg("Invalid number of rows.", MessageCategory.Error);
                return;
            }

            if (grid.DataSource == null) grid.DataSource = new List<CalibrationDataPoint>();

            List<CalibrationDataPoint> pList = grid.DataSource as List<CalibrationDataPoint>;

            int iCount = pList.Count;
            if (iCount == rowCount) return;

            if (iCount > rowCount)
            {
                // Extra rows are cut from the end; going from 12 rows to 10 removes index 11 and
                // then index 10.
                for (int i = 0; i < iCount - rowCount; i++)
                {
                    pList.RemoveAt(iCount - i - 1);
                }
            }
            else
            {
                for (int i = 0; i < rowCount - iCount; i++)
                {
                    // New rows start with empty date and time text and a value of 0.
                    pList.Add(new CalibrationDataPoint() { Date = "", Time = "", Value = 0 });
                }
            }

            ResetListNo(pList);

            gridView.RefreshData();
        }

        /// <summary>
        /// Applies the calculate-field operation chosen in the shared dialog to the Value field of
        /// every data point of the bound junction.
        /// </summary>
        private void btnCalculateField_Click(object sender, EventArgs e)
        {
            if (grid.DataSource == null) return;

            List<CalibrationDataPoint> pList = grid.DataSource as List<CalibrationDataPoint>;
            if (pList.Count < 1) return;

            string sFieldName = "Value";
            if (string.IsNullOrEmpty(sFieldName)) return;

            CalculateFieldInfo pCalc = AssetModule.GetCalculateFieldInfo();
            if (pCalc == null) return;

            // A Replace with 0 is skipped, so the operation cannot set every value to zero.
            if (pCalc.FieldOperation == CalculateFieldOperation.Replace && (float)pCalc.CalculateValue == 0f) return;

            foreach (CalibrationDataPoint item in pList)
            {
                AssetModule.CalculateRecord( item, pCalc, sFieldName);
            }
            // RefreshDataSource makes the grid show the new values, which were written straight
            // into the bound objects.
            grid.RefreshDataSource();
        }
        /// <summary>
        /// Returns the sewershed area of a junction, adding the area of upstream junctions in the
        /// same UH group when asked.
        /// </summary>
        private double GetSewerShedArea( Core.SWMM.Junction pJunction, Core.SWMM.SWMMModelInfo pModelInfo, bool bIncludeUpstream)
        {
            // A junction with no RDII inflow returns 0, which CreateInputData reports as an error.
            if (pJunction.Inflows == null || pJunction.Inflows.RDII == null) return 0;

            double dArea = pJunction.Inflows.RDII.SewerArea;

            // Without upstream areas, or when the junction has no UH group, only the junction's
            // own area is returned.
            if ( !bIncludeUpstream) return dArea;

            string sUH = pJunction.Inflows.RDII.UHgroup;
            if (string.IsNullOrEmpty(sUH)) return dArea;

            // Upstream nodes come from the model network; the result may include the junction
            // itself, which is skipped below so its area is not counted twice.
            var upstreamNodeSet = ModelWrapper.GetUpstreamNodes(pModelInfo, pJunction.AssetId);
            if (upstreamNodeSet == null || upstreamNodeSet.Count < 1) return dArea;

            var juncDic = pModelInfo.GetJunctionDictionary();
            foreach(var nodeID in upstreamNodeSet)
            {
                if (string.IsNullOrEmpty(nodeID)) continue;
                if (nodeID == pJunction.AssetId) continue;
                if (!juncDic.ContainsKey(nodeID)) continue;

                Core.SWMM.Junction pJunc = juncDic[nodeID];
                // Inactive junctions, nodes that are not junctions and junctions in another UH
                // group add nothing. With an own area of 2.0, an active upstream junction in the
                // same group with 1.5 and one in another group with 3.0, the result is 3.5.
                if (!pJunc.Active) continue;

                if (pJunc.Inflows == null || pJunc.Inflows.RDII == null) continue;
                if (pJunc.Inflows.RDII.UHgroup != sUH) continue;

                dArea += pJunc.Inflows.RDII.SewerArea;
            }
            return dArea;
        }
        /// <summary>
        /// Checks the calibration info against the SWMM model, stores each junction's sewershed
        /// area, and writes the input file used by both extraction and calibration.
        /// </summary>
        private bool CreateInputData()
        {
            // Checks run in order and stop at the first failure with a message, so the user sees
            // one problem at a time.
            if (string.IsNullOrWhiteSpace(m_pCalibrationInfo.UHGroupID))
            {
                ServiceModule.ShowMsg("No UH Group has been selected.", MessageCategory.Error);
                return false;
            }

            if (m_pCalibrationInfo.CalibData == null || m_pCalibrationInfo.CalibData.Count < 1)
            {
                ServiceModule.ShowMsg("No measurement junction has been selected.", MessageCategory.Error);
                return false;
            }

            var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
            {
                ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Error);
                return false;
            }
            if (pModelInfo.UHGroups == null || pModelInfo.UHGroups.Count < 1)
            {
                ServiceModule.ShowMsg("UH Group data is empty.", MessageCategory.Error);
                return false;
            }
            if (pModelInfo.Raingages == null || pModelInfo.Raingages.Count < 1)
            {
                ServiceModule.ShowMsg("Raingage data is empty.", MessageCategory.Error);
                return false;
            }

            DateTime stdt = DateTime.Now;
            if( pModelInfo.OptionSimulation == null || pModelInfo.OptionSimulation.OptionDates == null)
            {
                ServiceModule.ShowMsg("Run option data is empty.", MessageCategory.Error);
                return false;
            }
            // The simulation start day is the earliest date allowed for any measurement series.
            stdt = pModelInfo.OptionSimulation.OptionDates.StartDay;


            foreach (var item in m_pCalibrationInfo.CalibData)
            {
                if (string.IsNullOrWhiteSpace(item.AssetId))
                {
                    ServiceModule.ShowMsg("Junction ID is empty.", MessageCategory.Error);
                    return false;
                }
                if (item.DataPoints == null || item.DataPoints.Count < 1)
                {
                    ServiceModule.ShowMsg("Measurement data of Junction '" + item.AssetId + "' is empty.", MessageCategory.Error);
                    return false;
                }

                // Each measured junction has to exist in the model, have RDII inflow data and
                // belong to the UH group being calibrated.
                var pJunc = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == item.AssetId);
                if( pJunc == null )
                {
                    ServiceModule.ShowMsg("Could not locate Junction '" + item.AssetId + "' in DB.", MessageCategory.Error);
                    return false;
                }

                if (pJunc.Inflows == null || pJunc.Inflows.RDII == null)
                {
                    ServiceModule.ShowMsg("RDII data of Junction '" + item.AssetId + "' is empty.", MessageCategory.Error);
                    return false;
                }

                if (string.IsNullOrWhiteSpace(pJunc.Inflows.RDII.UHgroup) || pJunc.Inflows.RDII.UHgroup != m_pCalibrationInfo.UHGroupID)
                {
                    ServiceModule.ShowMsg("UH group ID of Junction '" + item.AssetId + "' is invalid.", MessageCategory.Error);
                    return false;
                }

                // Only the first point's date is checked, so the points are expected in time
                // order.
                string sDate = item.DataPoints[0].Date;
                if (string.IsNullOrWhiteSpace(sDate))
                {
                    ServiceModule.ShowMsg("Date of the first measurement data point is empty in Junction '" + item.AssetId + "'.", MessageCategory.Error);
                    return false;
                }
                DateTime dt = DateTime.Now.Date;
                // A date that cannot be parsed skips the start date check instead of failing here.
                if( DateTime.TryParse(sDate, out dt) )
                {
                    // Only calendar days are compared; a first point at 08:00 on the start day
                    // passes even if the simulation starts later that day.
                    if (dt.Date < stdt.Date)
                    {
                        ServiceModule.ShowMsg("Date of the first measurement data point is ealier than system start date in Junction '" + item.AssetId + "'.",
                            MessageCategory.Error);
                        return false;
                    }
                }

                // The calibration's upstream option decides whether upstream sewershed area in the
                // same group is included.
                double dSewerArea = GetSewerShedArea(pJunc, pModelInfo, m_pCalibrationInfo.IncludeUpstramSewershed);
                if( dSewerArea <= 0 )
                {
                    ServiceModule.ShowMsg("Sewershed area of Junction '" + item.AssetId + "' is 0.",
                        MessageCategory.Error);
                    return false;

                }
                // The area is stored on the measurement data so ExportInpFile can write it with
                // the series.
                item.SewershedArea = dSewerArea;
            }

            // create inp
            string sPath = AssetService.GetInstance().GetRDIIDataPath();
            if (string.IsNullOrWhiteSpace(sPath)) return false;

            // The same file name in the RDII data folder is used by the extraction and the
            // calibration run, so each run overwrites the last input.
            string sInpFile = System.IO.Path.Combine(sPath, "RDIICalibarion.inp");

            string sError = "";
            // Export errors come back through sError and are shown to the user as they are.
            if (!m_pCalibrationInfo.ExportInpFile( pModelInfo, sInpFile, ref sError, false))
            {
                ServiceModule.ShowMsg(sError, MessageCategory.Error);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Runs SWMM on the input file written by CreateInputData; it is called from the background
        /// worker, so the file must be written before the worker starts.
        /// </summary>
        private bool RunRDIICalibration()
        {
            string sPath = AssetService.GetInstance().GetRDIIDataPath();
            if (string.IsNullOrWhiteSpace(sPath)) return false;

            string sInpFile = System.IO.Path.Combine(sPath, "RDIICalibarion.inp");

            try
            {
                if( !ModelService.GetInstance().RunSWMMModel(sInpFile) )
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return false;
            }
        }
        /// <summary>
        /// Background worker body for the calibration run, started by the progress form that
        /// btnRun_Click creates.
        /// </summary>
        private void DoWorkSWMMRun(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker backgroundWorker = sender as BackgroundWorker;
            // The worker and its event args are placed on the model service's shared progress info
            // so the engine run can report progress and see cancellation.
            ModelService.GetInstance().ProgressStatusInfo.Worker = backgroundWorker;
            ModelService.GetInstance().ProgressStatusInfo.WorkEventArgs = e;

            if (RunRDIICalibration())
            {
                // The report is read and the messages shown on the WPF application's dispatcher
                // thread, because this method runs on a worker thread.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // Get back RTK Results
                    string sPath = AssetService.GetInstance().GetRDIIDataPath();
                    // The report sits next to the input file and shares its base name,
                    // RDIICalibarion.rpt.
                    string sRptFile = System.IO.Path.Combine(sPath, "RDIICalibarion.rpt");

                    string sError = "";
                    if( !m_pCalibrationInfo.ReadReportFile( sRptFile, ref sError))
                    {
                        ServiceModule.ShowMsg("Failed to read calibration results. " + sError, MessageCategory.Error);
                    } else
                    {
                        // Re-running the selection handler rebinds the grid so it shows the data
                        // as changed by the report.
                        lstAssetID_SelectedIndexChanged(null, null);

                        ServiceModule.ShowMsg("RDII Calibration ran successfully." , MessageCategory.Error);
                    }
                });
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    ServiceModule.ShowMsg("RDII calibration run failed." , MessageCategory.Error);
                });
            }
            // The shared progress info is cleared after each run, whether it succeeded or failed.
            ModelService.GetInstance().ProgressStatusInfo = null;
        }

        /// <summary>
        /// Prunes and validates the info, writes the input file, then starts the calibration on a
        /// background worker behind a progress window that can be cancelled.
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;
            if (!CreateInputData()) return;

            ProgressStatusInfo progressStatusInfo = new ProgressStatusInfo("RDII Calibration Status");
            progressStatusInfo.Cancelable = true;

            frmCreateProgressStatus pFrm = new frmCreateProgressStatus();
            // The work handler is attached before Init so it is in place whenever the progress
            // form starts its worker.
            pFrm.BackgroundWorker.DoWork += DoWorkSWMMRun;
            if (!pFrm.Init(progressStatusInfo, true)) return;

            ModelService.GetInstance().ProgressStatusInfo = progressStatusInfo;
            // Show is non-modal, so this handler returns while the run goes on and the results
            // arrive later through DoWorkSWMMRun.
            pFrm.Show();
        }

        /// <summary>
        /// Opens a modal graph of the selected junction's measurement points, labelled with the
        /// model's flow unit.
        /// </summary>
        private void btnPlot_Click(object sender, EventArgs e)
        {
            if (lstAssetID.SelectedIndex == -1) return;

            string sID = lstAssetID.SelectedItem as string;
            if (string.IsNullOrWhiteSpace(sID)) return;

            CalibrationData pCalibData = m_pCalibrationInfo.CalibData.FirstOrDefault(p => p.AssetId == sID);
            if (pCalibData == null) return;

            string flowUnitLabel = Core.SWMM.SWMMModelInfo.GetUnitLabel(ModelWrapper.GetSWMMFlowUnit(), "Flow");

            Report.frmGenericGraph pFrm = new Report.frmGenericGraph();
            if (!pFrm.Init(Report.GenericGraphType.RDIICalibration, "RDII Calibration - Junction - " + sID, "Flow", flowUnitLabel, pCalibData.DataPoints)) return;
            pFrm.ShowDialog();
        }

        /// <summary>
        /// Opens the calibrated RTK results for the UH group now in the combo, which needs
        /// calibrated unit hydrographs to be in the info already.
        /// </summary>
        private void btnRTKResults_Click(object sender, EventArgs e)
        {
            if (m_pCalibrationInfo == null || m_pCalibrationInfo.CalibUHs == null || m_pCalibrationInfo.CalibUHs.Count < 1)
            {
                ServiceModule.ShowMsg("Calibrated RTK result is not avaible yet.",
                    MessageCategory.Error);
                return;
            }

            // The combo text is used, not the stored UH group ID, so the group can differ from the
            // one last run if the combo was changed since.
            string sUHGroup = cmbUHGroup.Text;
            if (string.IsNullOrWhiteSpace(sUHGroup))
            {
                ServiceModule.ShowMsg("No UH Group has been selected.",
                    MessageCategory.Error);
                return;
            }

            var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
            {
                ServiceModule.ShowMsg("Digital twin data is empty.",
                    MessageCategory.Error);
                return;
            }
            if (pModelInfo.UHGroups == null || pModelInfo.UHGroups.Count < 1)
            {
                ServiceModule.ShowMsg("UH Group data is empty.",
                    MessageCategory.Error);
                return;
            }

            // The group must exist in the SWMM model, because the results form is given the
            // model's UH group object.
            var pUHGroup = pModelInfo.UHGroups.FirstOrDefault(p => p.AssetId == sUHGroup);
            if (pUHGroup == null)
            {
                ServiceModule.ShowMsg("Could not find UH Group '" + sUHGroup + "'.",
                    MessageCategory.Error);
                return;
            }

            frmRTKResults pFrm = new frmRTKResults();
            if (!pFrm.Init(pUHGroup, m_pCalibrationInfo, false)) return;
            pFrm.ShowDialog(this);
        }

        /// <summary>
        /// Removes the selected junction from the list and its measurement data from the info.
        /// </summary>
        private void btnRemoveJunction_Click(object sender, EventArgs e)
        {
            if (lstAssetID.SelectedIndex == -1) return;
            if (m_pCalibrationInfo == null || m_pCalibrationInfo.CalibData == null) return;

            string sID = lstAssetID.SelectedItem as string;
            if (string.IsNullOrWhiteSpace(sID)) return;

            CalibrationData pCalibData = m_pCalibrationInfo.CalibData.FirstOrDefault(p => p.AssetId == sID);
            // Selecting a junction creates its data entry, so a listed junction normally has one;
            // without one nothing is removed.
            if (pCalibData == null) return;

            lstAssetID.Items.RemoveAt(lstAssetID.SelectedIndex);
            m_pCalibrationInfo.CalibData.Remove(pCalibData);

            if (lstAssetID.Items.Count > 0)
            {
                // Choosing the first remaining junction rebinds the grid; with none left the grid
                // gets an empty unbound list.
                lstAssetID.SelectedIndex = 0;
            }
            else
            {
                grid.DataSource = new List<CalibrationDataPoint>();
                gridView.RefreshData();
            }
        }

        /// <summary>
        /// Removes all junctions and all measurement data, then shows an empty grid.
        /// </summary>
        private void btnClearJunction_Click(object sender, EventArgs e)
        {
            if (lstAssetID.Items.Count < 1) return;
            if (m_pCalibrationInfo == null || m_pCalibrationInfo.CalibData == null) return;

            lstAssetID.Items.Clear();
            m_pCalibrationInfo.CalibData.Clear();
            grid.DataSource = new List<CalibrationDataPoint>();
            gridView.RefreshData();
        }

        /// <summary>
        /// Selects the chosen junction's feature on the map and loads its attributes into the
        /// property window; it is async void, so the click returns before the map work finishes.
        /// </summary>
        private async void btnZoom_Click(object sender, EventArgs e)
        {
            if (lstAssetID.SelectedIndex == -1) return;
            if (m_pCalibrationInfo == null || m_pCalibrationInfo.CalibData == null) return;

            string sID = lstAssetID.SelectedItem as string;
            if (string.IsNullOrWhiteSpace(sID)) return;

            var pFeature = await AssetModule.SelectAssetByID( 0, sID, true, true);
            if ( pFeature != null)
            {
                // Attributes are read only when the feature was found, with asset type 0 and the
                // layer name mapped for that type.
                await DocWinProperty.Instance.ReadAssetData(0, sID, pFeature, AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(0).LayerName);
            }
        }

        /// <summary>
        /// Opens the options dialog on the same calibration info, so changes made there apply to
        /// the next run.
        /// </summary>
        private void btnOptions_Click(object sender, EventArgs e)
        {
            if (m_pCalibrationInfo == null) return;

            frmRDIICalOptions pFrm = new frmRDIICalOptions();
            if (!pFrm.Init(m_pCalibrationInfo)) return;
            pFrm.ShowDialog();
        }

        /// <summary>
        /// Prunes and validates the info, writes the input file, runs data extraction on the UI
        /// thread, then reads the .rpt2 results and opens the extracted results form.
        /// </summary>
        private void btnDataExtration_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;
            if (!CreateInputData()) return;

            if ( RunRDIIDataExtraction())
            {
                string sPath = AssetService.GetInstance().GetRDIIDataPath();
                string sRpt2File = System.IO.Path.Combine(sPath, "RDIICalibarion.rpt2");

                string sError = "";
                if (!m_pCalibrationInfo.ReadReport2File(sRpt2File, ref sError))
                {
                    ServiceModule.ShowMsg("Failed to read data extraction results. " + sError, MessageCategory.Error);
                }
                else
                {
                    ServiceModule.ShowMsg("Data Extraction ran successfully.", MessageCategory.Error);
                    btnExtractedResults_Click(null, null);
                }
            }
        }
        /// <summary>
        /// Runs the engine's RDII data processing on an input file and returns true only when it
        /// reports OK.
        /// </summary>
        public bool RunSWMMDataExtraction(string inpFile, string sOutfile = "")
        {
            bool bRet = false;
            try
            {
                // The report path replaces ".inp" with ".rpt", so RDIICalibarion.inp gives
                // RDIICalibarion.rpt; given an output file, it replaces ".out" in that name
                // instead.
                string rptFile = inpFile.Replace(".inp", ".rpt");
                string binFile = sOutfile;

                if (string.IsNullOrEmpty(binFile))
                {
                    binFile = inpFile.Replace(".inp", ".out");
                }
                else
                {
                    rptFile = binFile.Replace(".out", ".rpt");   
                }

                Core.SWMM.SWMMErrorCode errorCode = Core.SWMM.SWMMErrorCode.OK;
                // The engine gets the input file, the report path and an empty third argument.
                errorCode = CyneTra.Application.Engine.SWMMEngineAPI.swmm_rdiidataprocessing(inpFile, rptFile, "");
                if (errorCode != Core.SWMM.SWMMErrorCode.OK)
                {
                    bRet = false;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Engine exceptions are shown to the user and turned into a false result.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return false;
            }
            finally
            {
            }
        }
        /// <summary>
        /// Runs data extraction on the RDIICalibarion.inp file written by CreateInputData in the
        /// RDII data folder.
        /// </summary>
        private bool RunRDIIDataExtraction()
        {
            string sPath = AssetService.GetInstance().GetRDIIDataPath();
            if (string.IsNullOrWhiteSpace(sPath)) return false;

            string sInpFile = System.IO.Path.Combine(sPath, "RDIICalibarion.inp");

            try
            {
                if (!RunSWMMDataExtraction(sInpFile))
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return false;
            }
        }
        /// <summary>
        /// Opens the extraction results held in the info as a modal dialog over this form.
        /// </summary>
        private void btnExtractedResults_Click(object sender, EventArgs e)
        {
            if (m_pCalibrationInfo == null) return;

            frmExtractedResults pFrm = new frmExtractedResults();
            if (!pFrm.Init(m_pCalibrationInfo)) return;
            pFrm.ShowDialog(this);
        }
    }
}
