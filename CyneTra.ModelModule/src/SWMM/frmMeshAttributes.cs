/*
 * Shows SWMM 2D mesh results in a DevExpress grid inside a Windows Forms window and keeps that
 * grid in step with the mesh selection on the ArcGIS Pro map. Init stores the model info and time
 * step, fills the time combo, reads the current map selection and then calls SetDatasourceAsync,
 * which turns the model's MeshResults and MeshSummary lists into MeshAttributeRow objects through
 * BuildMeshAttributeRows and labels the columns with units. Toolbar handlers switch between all
 * and selected records, change the time step, copy, export, print, zoom and save the layout.
 * Selecting whole rows in the grid selects the same meshes on the map. Selecting on the map
 * reloads the grid through OnMapSelectionChanged, and the m_bInit and m_bCopy flags stop some of
 * these events from feeding back into each other.
 */
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Internal.Framework.Controls;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using DevExpress.Data;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Editor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Interop;

namespace CyneTra.ModelModule.SWMM
{
    public class frmMeshAttributes : Form
    {
        /// <summary>
        /// Branch key for SetDatasourceAsync and the AssetType written by btnSave_Click; it starts
        /// as Mesh and no shown code assigns it again.
        /// </summary>
        private SewerAssetType m_nType = SewerAssetType.Mesh;
        /// <summary>
        /// Last record mode passed to SetDatasourceAsync, kept so a time step change through
        /// UpdateTimeStepAsync rebuilds the grid in the same all or selected mode.
        /// </summary>
        private bool m_bSelectedOnly = true;
        /// <summary>
        /// Reads the clipboard as plain text and yields an empty string when there is no data
        /// object or no text format on it, so the paste handler can split the result without a null
        /// check. The setter replaces the whole clipboard contents.
        /// </summary>
        private string ClipboardData
        {
            get
            {
                var iData = Clipboard.GetDataObject();
                if (iData == null) return "";
                if (iData.GetDataPresent(DataFormats.Text)) return (string)iData.GetData(DataFormats.Text);
                else return "";
            }
            set
            {
                Clipboard.SetDataObject(value);
            }
        }



        /// <summary>
        /// True while Init runs, so cmbTime_SelectedIndexChanged ignores the index changes that
        /// PopulateTimeCombo makes while it fills the combo.
        /// </summary>
        private bool m_bInit = false;
        /// <summary>
        /// Model whose MeshResults and MeshSummary feed the grid. Init returns false before any
        /// grid work when this is null, so SetDatasourceAsync can read it without a check.
        /// </summary>
        private SWMMModelInfo m_pMeshes;
        /// <summary>
        /// Zero-based time step, the same scale as cmbTime.SelectedIndex. PopulateTimeCombo adds
        /// one to it before matching it against the combo entries.
        /// </summary>
        private int m_nTimeStep;
        private SWMMFlowUnit m_nFlowUnit;
        private bool m_bForceSummary = false;
        /// <summary>
        /// Count shown as the first number in the window title. In selected mode it is the number
        /// of rows actually built.
        /// </summary>
        private long m_nSelectCount = 0;
        /// <summary>
        /// Number of entries in MeshResults, shown as the second number in the window title.
        /// </summary>
        private long m_nTotalCount = 0;
        /// <summary>
        /// Set by btnCopy_Click just before SelectAll, so the next SelectionChanged event is
        /// skipped and the whole grid is not pushed to the map as a selection.
        /// </summary>
        private bool m_bCopy = false;
        private GridControl gridReport;
        private GridView gridViewReport;
        private ToolStrip toolStrip1;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btnSave;
        private ToolStripButton btnAllRecords;
        private ToolStripButton btnSelectedRecords;
        private ToolStripSeparator sepTime;
        private ToolStripLabel lblTime;
        private ToolStripComboBox cmbTime;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripButton btnCopy;
        private ToolStripButton btnFieldStatistics;
        private ToolStripButton btnSelect;
        private ToolStripButton btnClearSelection;
        /// <summary>
        /// Lookup editor with an ellipsis button, given to TimeSeries cells through
        /// CustomRowCellEdit. It is created near the end of Init.
        /// </summary>
        private RepositoryItemLookUpEdit m_pTimeSeriesEditor = null;
        private ToolStripDropDownButton btnFile;
        private ToolStripMenuItem mnuExportCSV;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem mnuPrint;
        private ToolStripButton btnZoom;
        private System.ComponentModel.IContainer components = null;

        public frmMeshAttributes()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds one row per mesh, using the array index as MeshID. A null pSelectedMeshIDs keeps
        /// every index, while an empty list keeps none. Example: five results and selected IDs {1,
        /// 3, 7} give rows 1 and 3; 7 matches no index and is dropped. Null result slots are
        /// skipped, so the row count can be lower than the array length. A null result array gives
        /// an empty list.
        /// </summary>
        public static List<MeshAttributeRow> BuildMeshAttributeRows(MeshResult[] pMeshResults, List<List<float>> pMeshSummary, IEnumerable<long> pSelectedMeshIDs = null)
        {
            List<MeshAttributeRow> pRows = new List<MeshAttributeRow>();
            if (pMeshResults == null)
                return pRows;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            // A set gives constant-time lookups in the loop below and keeps the difference between
            // no filter (null) and an empty filter.
            var selectedSet = pSelectedMeshIDs == null ? null : new HashSet<long>(pSelectedMeshIDs);

            for (int i = 0; i < pMeshResults.Length; i++)
            {
                if (selectedSet != null && !selectedSet.Contains(i))
                    continue;

                MeshResult pResult = pMeshResults[i];
                if (pResult == null)
                    continue;

                // Each value is rounded to the registry precision. Flow uses FlowPrecision and the
                // other fields use OutputPrecision, so changing either setting changes what the
                // grid and any export show.
                MeshAttributeRow pRow = new MeshAttributeRow
                {
                    MeshID = i,
                    Depth = (float)Math.Round(pResult.D, pRegInfo.OutputPrecision),
                    Velocity = (float)Math.Round(pResult.V, pRegInfo.OutputPrecision),
                    FlowDirection = (float)Math.Round(pResult.A, pRegInfo.OutputPrecision),
                    Flow = (float)Math.Round(pResult.O, pRegInfo.FlowPrecision),
                    Infiltration = (float)Math.Round(pResult.I, pRegInfo.OutputPrecision),
                    Rainfall = (float)Math.Round(pResult.R, pRegInfo.OutputPrecision),
                    Evaporation = (float)Math.Round(pResult.E, pRegInfo.OutputPrecision),
                    MaxDepth = (float)Math.Round(pResult.MD, pRegInfo.OutputPrecision)
                };

                // The summary list is read at the same index as the result. When it is missing,
                // too short, or has fewer than 13 values, the row keeps default volume and
                // continuity values and is still added.
                List<float> values = pMeshSummary != null && i < pMeshSummary.Count ? pMeshSummary[i] : null;
                if (values != null && values.Count >= 13)
                {
                    pRow.InitialVolume = values[0];
                    pRow.FinalVolume = values[1];
                    pRow.InflowVolume = values[2];
                    pRow.BoundaryInflowVolume = values[3];
                    pRow.RainfallVolume = values[4];
                    pRow.SourceInflowVolume = values[5];
                    pRow.NeighborInflowVolume = values[6];
                    pRow.OutflowVolume = values[7];
                    pRow.BoundaryOutflowVolume = values[8];
                    pRow.EvaporationVolume = values[9];
                    pRow.InfiltrationVolume = values[10];
                    pRow.NeighborOutflowVolume = values[11];
                    pRow.ContinuityError = values[12];
                }

                pRows.Add(pRow);
            }

            return pRows;
        }

        /// <summary>
        /// Rebuilds the grid for all records or only the mesh IDs selected on the map, and updates
        /// m_nSelectCount and m_nTotalCount for the title. The mesh branch always returns true. The
        /// false result occurs only when the registry info is missing.
        /// </summary>
        private async Task<bool> SetDatasourceAsync(bool bSelectedOnly)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            bool bDisplayUnit = pRegInfo.DisplayUnit;


            List<string> pSelectionFilter = null;
            FeatureLayer pFeatureLayer = TwoDModelUtl.GetMeshLayer();

            string sIDField = "MeshID";

            // The map selection is read only in selected mode, so all-records mode leaves
            // pSelectionFilter null and m_nSelectCount at zero.
            if (bSelectedOnly)
            {
                if (pFeatureLayer != null && !string.IsNullOrEmpty(sIDField))
                {
                    pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
                }
            }

            m_nSelectCount = 0;
            if (pSelectionFilter != null)
                m_nSelectCount = pSelectionFilter.Count;

            // Columns are cleared before the new data source is set, so PopulateColumns builds
            // them fresh from MeshAttributeRow properties and no columns from an earlier source
            // remain.
            gridViewReport.Columns.Clear();
            m_nTotalCount = 0;

            if (m_nType == SewerAssetType.Mesh)
            {
                m_bSelectedOnly = bSelectedOnly;
                m_nTotalCount = m_pMeshes.MeshResults?.Length ?? 0;

                IEnumerable<long> pSelectedMeshIDs = null;
                // Selection IDs arrive as strings and are parsed to numbers, dropping any that do
                // not parse: {"4", "x", "9"} becomes {4, 9}. When no selection list was read, the
                // empty list makes the grid show no rows rather than all rows.
                if (bSelectedOnly)
                    pSelectedMeshIDs = (pSelectionFilter ?? new List<string>())
                        .Select(p => long.TryParse(p, out long nID) ? nID : (long?)null)
                        .Where(p => p.HasValue)
                        .Select(p => p.Value)
                        .ToList();

                List<MeshAttributeRow> pRows = BuildMeshAttributeRows(m_pMeshes.MeshResults, m_pMeshes.MeshSummary, pSelectedMeshIDs);

                // In selected mode the count becomes the number of rows built, so selected IDs
                // that match no result index are not counted.
                m_nSelectCount = bSelectedOnly ? pRows.Count : m_nSelectCount;

                gridReport.DataSource = pRows;
                gridViewReport.PopulateColumns();

                // Runs after PopulateColumns because captions are looked up by field name on the
                // columns just created.
                ConfigureMeshColumns();
                gridViewReport.OptionsBehavior.Editable = false;
                gridViewReport.RefreshData();
                return true;
            }

            // Path for a type other than Mesh: it repopulates columns from the current data
            // source, sets custom sorting and adds a Count group summary on the Active field when
            // columns exist.
            gridViewReport.PopulateColumns();

            for (int i = 0; i < gridViewReport.Columns.Count; i++)
            {
                string sField = gridViewReport.Columns[i].FieldName;
                gridViewReport.Columns[i].SortMode = ColumnSortMode.Custom;
            }

            if (gridViewReport.Columns.Count > 0)
            {
                gridViewReport.GroupSummary.Clear();
                gridViewReport.GroupSummary.Add(SummaryItemType.Count, "Active");
            }
            gridViewReport.RefreshData();

            return true;
        }

        /// <summary>
        /// Sets unit-bearing captions from the flow unit. Enum values ordered before CMS count as
        /// English units, so such a unit gives "Depth (ft)" and "Flow (cfs)", while CMS or later
        /// gives "m" and "cms". All columns are then made visible and sorted by value.
        /// </summary>
        private void ConfigureMeshColumns()
        {
            bool bEnglishUnit = m_nFlowUnit < SWMMFlowUnit.CMS;
            string sLengthUnit = bEnglishUnit ? "ft" : "m";
            string sVelocityUnit = bEnglishUnit ? "ft/s" : "m/s";
            string sFlowUnit = bEnglishUnit ? "cfs" : "cms";
            string sVolumeUnit = bEnglishUnit ? "ft³" : "m³";

            SetMeshColumnCaption("Depth", "Depth (" + sLengthUnit + ")");
            SetMeshColumnCaption("Velocity", "Velocity (" + sVelocityUnit + ")");
            SetMeshColumnCaption("FlowDirection", "Flow Direction (deg)");
            SetMeshColumnCaption("Flow", "Flow (" + sFlowUnit + ")");
            SetMeshColumnCaption("Infiltration", "Infiltration Rate (" + sFlowUnit + ")");
            SetMeshColumnCaption("Rainfall", "Rainfall Rate (" + sFlowUnit + ")");
            SetMeshColumnCaption("Evaporation", "Evaporation Rate (" + sFlowUnit + ")");
            SetMeshColumnCaption("MaxDepth", "Maximum Depth (" + sLengthUnit + ")");
            SetMeshColumnCaption("InitialVolume", "Initial Volume (" + sVolumeUnit + ")");
            SetMeshColumnCaption("FinalVolume", "Final Volume (" + sVolumeUnit + ")");
            SetMeshColumnCaption("InflowVolume", "1D to 2D Inflow Volume (" + sVolumeUnit + ")");
            SetMeshColumnCaption("BoundaryInflowVolume", "Boundary Inflow Volume (" + sVolumeUnit + ")");
            SetMeshColumnCaption("RainfallVolume", "Rainfall Volume (" + sVolumeUnit + ")");
            SetMeshColumnCaption("SourceInflowVolume", "Source Inflow Volume (" + sVolumeUnit + ")");
            SetMeshColumnCaption("NeighborInflowVolume", "Neighbor Inflow Volume (" + sVolumeUnit + ")");
            SetMeshColumnCaption("OutflowVolume", "2D to 1D Outflow Volume (" + sVolumeUnit + ")");
            SetMeshColumnCaption("BoundaryOutflowVolume", "Boundary Outflow Volume (" + sVolumeUnit + ")");
            SetMeshColumnCaption("EvaporationVolume", "Evaporation Volume (" + sVolumeUnit + ")");
            SetMeshColumnCaption("InfiltrationVolume", "Infiltration Volume (" + sVolumeUnit + ")");
            SetMeshColumnCaption("NeighborOutflowVolume", "Neighbor Outflow Volume (" + sVolumeUnit + ")");
            SetMeshColumnCaption("ContinuityError", "Continuity Error (%)");

            foreach (GridColumn pColumn in gridViewReport.Columns)
            {
                pColumn.Visible = true;
                pColumn.SortMode = ColumnSortMode.Value;
            }
        }

        /// <summary>
        /// A field name with no matching column is ignored, so caption changes for absent
        /// properties do nothing.
        /// </summary>
        private void SetMeshColumnCaption(string sFieldName, string sCaption)
        {
            GridColumn pColumn = gridViewReport.Columns.ColumnByFieldName(sFieldName);
            if (pColumn != null)
                pColumn.Caption = sCaption;
        }


        /// <summary>
        /// One-time grid setup called from Init. It fills the time combo while m_bInit is still
        /// true, turns on cell multi-selection for copy and paste, and wires the paste and
        /// row-number handlers. It always returns true.
        /// </summary>
        private bool InitControls()
        {
            PopulateTimeCombo(cmbTime);

            gridViewReport.OptionsView.ShowIndicator = true;
            // Widens the row indicator so the row numbers drawn by CustomDrawRowIndicator fit.
            gridViewReport.IndicatorWidth = 60;
            gridViewReport.OptionsSelection.MultiSelect = true;
            gridViewReport.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
            gridViewReport.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;

            gridReport.ProcessGridKey += grid_ProcessGridKey;
            gridViewReport.CustomDrawRowIndicator += gridViewReport_CustomDrawRowIndicator;

            return true;
        }

        /// <summary>
        /// Draws 1-based row numbers in the indicator; row handle 0 shows "1". Negative handles,
        /// which are not data rows, keep the default drawing.
        /// </summary>
        private void gridViewReport_CustomDrawRowIndicator(object sender, DevExpress.XtraGrid.Views.Grid.RowIndicatorCustomDrawEventArgs e)
        {
            if (e.Info.IsRowIndicator && e.RowHandle >= 0)
            {
                int nRow = e.RowHandle + 1;
                e.Info.DisplayText = nRow.ToString();
            }
        }

        /// <summary>
        /// Handles Ctrl+V by splitting the clipboard text into lines, with empty lines removed, and
        /// writing each line into consecutive rows starting at the focused row. Example: three
        /// lines pasted with focus on row 5 fill rows 5, 6 and 7, and pasting stops early when the
        /// next row handle is not valid. Any exception leaves the key press unhandled.
        /// </summary>
        private void grid_ProcessGridKey(object sender, KeyEventArgs e)
        {
            try
            {
                if ((e.Control) && (e.KeyCode == System.Windows.Forms.Keys.V))
                {
                    string[] list = ClipboardData.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    if (list.Length < 1) return;

                    int nRow = this.gridViewReport.FocusedRowHandle;

                    foreach (string item in list)
                    {
                        AddRow(item, nRow++);
                        if (!this.gridViewReport.IsValidRowHandle(nRow))
                        {
                            break;
                        }
                    }
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Splits one pasted line on tabs and writes the values into visible columns starting at
        /// the focused column. Example: "1\t2" with focus on visible column 2 writes columns 2 and
        /// 3. An empty line writes nothing.
        /// </summary>
        private void AddRow(string data, int rowHandle)
        {
            if (data == string.Empty) return;

            var values = data.Split('\t');
            int columnIndex = this.gridViewReport.FocusedColumn.VisibleIndex;

            for (int i = 0; i < values.Length; i++)
            {
                if (i >= gridViewReport.VisibleColumns.Count)
                    return;

                this.gridViewReport.SetRowCellValue(rowHandle, gridViewReport.VisibleColumns[columnIndex + i], values[i]);
            }
        }
        /// <summary>
        /// Fills the time combo with one label per output step of the active scenario and selects
        /// the stored step. When ReadSWMMOutputTimeInfo fails, the combo is left empty.
        /// </summary>
        private void PopulateTimeCombo(ToolStripComboBox cmbTime)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            int nTimeStep;
            nTimeStep = nTimeStep = m_nTimeStep + 1;

            cmbTime.Items.Clear();
            string sScenario = pRegInfo.ActiveScenario;

            string sTimeUnit = "";
            double dDay = 0;
            long nTimeStepS = 0;
            long nTimeStepCount = 0;

            if (!AssetModule.AssetModule.ReadSWMMOutputTimeInfo(sScenario, ref dDay, ref nTimeStepS, ref nTimeStepCount, ref sTimeUnit, false)) return;

            // Converts the step length from seconds to days: a 3600 s step gives 1/24 day.
            double dTimeSpan = nTimeStepS / 86400.0;
            string sTime = "";
            int nWetStart = 0;

            // Labels start one step after the start day, so entry i is dDay + i × step. With a
            // 3600 s step, the first entry is dDay + 0.0417.
            for (long i = 1; i <= nTimeStepCount; i++)
            {
                double dTime = dDay + dTimeSpan * i;
                sTime = SWMMModelInfo.GetSWMMTime(dTime);
                cmbTime.Items.Add(sTime);
            }

            // The stored step is restored only when nTimeStep <= Count, otherwise the first
            // entry is used. With 10 entries, steps 0 to 9 are restored and later steps fall
            // back to index 0.
            if (nTimeStep > 0 && cmbTime.Items.Count > 0 && nTimeStep <= cmbTime.Items.Count)
            {
                cmbTime.SelectedIndex = nTimeStep - 1;
            }
            else if (cmbTime.Items.Count > 0)
            {
                cmbTime.SelectedIndex = 0;
            }

        }

        /// <summary>
        /// Reads the current map selection on the mesh layer. When that selection holds at least
        /// one mesh, the grid shows selected records, and otherwise it shows all records. Then it
        /// writes "Mesh Attributes (n of total selected)" to the title. Example: 3 selected out of
        /// 120 gives " (3 of 120 selected)".
        /// </summary>
        private async Task<bool> ReadMeshDataAsync()
        {
            FeatureLayer pFeatureLayer = TwoDModelUtl.GetMeshLayer();

            string sIDField = "MeshID";

            if (pFeatureLayer != null && !string.IsNullOrEmpty(sIDField))
            {
                List<string> pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
                if (pSelectionFilter != null)
                    m_nSelectCount = pSelectionFilter.Count;
            }

            await this.SetDatasourceAsync(m_nSelectCount > 0);

            string sSelected = string.Format(" ({0} of {1} selected)", m_nSelectCount, m_nTotalCount);

            this.Text = "Mesh Attributes " + sSelected;

            return true;
        }

        /// <summary>
        /// Entry point after construction. A saved report's time step overrides nTimeStep. The
        /// steps run in a fixed order: control setup and time combo, data load, time controls,
        /// saved layout restore, time series editor and sort handler. m_bInit is cleared only at
        /// the end. It returns false when the model is null or a step fails.
        /// </summary>
        public async Task<bool> Init(SWMMModelInfo pModelInfo, int nTimeStep, SWMMFlowUnit nFlowUnit, bool bForceSummary = false, ReportInfo pReportInfo = null)
        {
            m_bInit = true;

            m_pMeshes = pModelInfo;
            m_nTimeStep = nTimeStep;
            if (pReportInfo != null)
                m_nTimeStep = pReportInfo.TimeStep;
            m_nFlowUnit = nFlowUnit;
            m_bForceSummary = bForceSummary;

            if (m_pMeshes == null)
                return false;

            if (!InitControls())
                return false;

            if (!await ReadMeshDataAsync())
                return false;

            SetTimeControlVisibility();

            // A saved report's grid layout is restored from its XML file next to the report. Any
            // restore error is ignored, so the window still opens with the default layout.
            if (pReportInfo != null)
            {
                string sPath = AssetService.GetInstance().GetSavedReportPath(false);
                string sFile = Path.Combine(sPath, pReportInfo.Name + ".xml");
                if (File.Exists(sFile))
                {
                    try
                    {
                        gridViewReport.RestoreLayoutFromXml(sFile);
                    }
                    catch { }
                }
            }

            m_pTimeSeriesEditor = new RepositoryItemLookUpEdit();
            m_pTimeSeriesEditor.DataSource = EditorComboData.GetComboValueList(ComboDataType.TimeSeriesID);
            m_pTimeSeriesEditor.ShowHeader = false;
            m_pTimeSeriesEditor.ShowFooter = false;
            m_pTimeSeriesEditor.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            EditorButton dialogButton = new EditorButton(ButtonPredefines.Ellipsis);
            dialogButton.Kind = ButtonPredefines.Ellipsis;
            dialogButton.Tag = "TSEditDialog";
            m_pTimeSeriesEditor.Buttons.Clear();
            m_pTimeSeriesEditor.Buttons.Add(dialogButton);
            m_pTimeSeriesEditor.ButtonClick += new ButtonPressedEventHandler(TimeSeriesButtonEditor_ButtonClick);


            // After every sort, the view scrolls back to the top and focuses the first row.
            gridViewReport.EndSorting += (s, e) =>
            {
                gridViewReport.TopRowIndex = 0;
                gridViewReport.FocusedRowHandle = 0;
            };

            // Cleared last, so time combo events raised during setup have been ignored.
            m_bInit = false;

            return true;
        }



        /// <summary>
        /// Runs only for the button tagged "TSEditDialog". It reads the editor value first,
        /// validates and closes the editor so the grid holds that value, and then opens the time
        /// series editor command for that ID. An empty value opens nothing.
        /// </summary>
        private void TimeSeriesButtonEditor_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            if (e.Button.Tag is string s && s == "TSEditDialog")
            {
                if (sender is not ButtonEdit editor) return;

                string selected = editor.EditValue?.ToString();

                editor.DoValidate();
                gridViewReport.CloseEditor();

                if (!string.IsNullOrEmpty(selected))
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo
                    {
                        ModelCmdType = ModelCmdType.SWMMOutTimeSeriesEditor,
                        ID = selected
                    });
            }
        }
        /// <summary>
        /// Shows the time separator, label and combo. The flag is fixed to true, so these controls
        /// are always shown.
        /// </summary>
        private void SetTimeControlVisibility()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;

            bool bVisible = true;
            sepTime.Visible = bVisible;
            lblTime.Visible = bVisible;
            cmbTime.Visible = bVisible;

        }

        private void gridViewReport_CustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e)
        {

        }

        private async void btnMap_Click(object sender, EventArgs e)
        {
        }

        private void gridViewReport_MouseDown(object sender, MouseEventArgs e)
        {
        }


        /// <summary>
        /// Opens the saved report dialog. On OK with a name, it writes the report as JSON and the
        /// grid layout as XML under the saved report folder, optionally with the current selection
        /// and always with the current time step. Then it adds or refreshes the entry in the
        /// document window.
        /// </summary>
        private async void btnSave_Click(object sender, EventArgs e)
        {
            ReportInfo pReportInfo = new ReportInfo();
            pReportInfo.AssetType = (int)m_nType;

            frmCreateSavedReport frm = new frmCreateSavedReport();

            if (!await frm.Init(pReportInfo))
                return;

            frm.ShowDialog();

            if (!frm.m_bOK)
                return;

            if (string.IsNullOrEmpty(pReportInfo.Name))
                return;

            string sPath = AssetService.GetInstance().GetSavedReportPath(true);

            if (string.IsNullOrEmpty(sPath)) return;

            bool bAddNew = true;
            // The existing-file check runs before SaveData writes the JSON, so it records whether
            // this name is new or an overwrite.
            if (File.Exists(Path.Combine(sPath, pReportInfo.Name + ".json")))
            {
                bAddNew = false;
            }
            if (pReportInfo.SaveSelection)
            {
                pReportInfo.SelectionInfo = new SelectionInfo(false);
                await AssetModule.AssetModule.SaveSelection(pReportInfo.SelectionInfo);
            }
            else
            {
                pReportInfo.SelectionInfo = null;
            }

            pReportInfo.TimeStep = m_nTimeStep;
            // When the JSON save fails, the layout XML is not written and the document window is
            // not updated.
            if (!pReportInfo.SaveData(Path.Combine(sPath, pReportInfo.Name + ".json"))) return;

            gridViewReport.SaveLayoutToXml(Path.Combine(sPath, pReportInfo.Name + ".xml"));

            if (DocWinData.Instance != null)
            {
                if (bAddNew)
                    DocWinData.Instance.AddReportItem(pReportInfo);
                else
                    DocWinData.Instance.UpdateReportItems();
            }

        }

        /// <summary>
        /// Shows every mesh result regardless of the map selection.
        /// </summary>
        private void btnAllRecords_Click(object sender, EventArgs e)
        {
            this.SetDatasourceAsync(false);
        }

        /// <summary>
        /// Shows only the meshes currently selected on the map layer.
        /// </summary>
        private void btnSelectedRecords_Click(object sender, EventArgs e)
        {
            this.SetDatasourceAsync(true);
        }

        private void cmbAssetType_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Ignores changes during Init, with fewer than two time entries, or with no selection.
        /// Otherwise it stores the combo index as the zero-based time step and starts the refresh
        /// without waiting for it.
        /// </summary>
        private void cmbTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit)
                return;

            if (cmbTime.Items.Count < 2)
                return;

            if (cmbTime.SelectedIndex < 0)
                return;

            m_nTimeStep = cmbTime.SelectedIndex;

            _ = UpdateTimeStepAsync();
        }

        /// <summary>
        /// The grid is rebuilt, in the last all or selected mode, only when RefreshTimeStepOutput
        /// reports success for the new step.
        /// </summary>
        private async Task UpdateTimeStepAsync()
        {
            if (AssetModule.AssetModule.RefreshTimeStepOutput(m_nTimeStep, true))
            {
                await this.SetDatasourceAsync(m_bSelectedOnly);
            }
        }

        /// <summary>
        /// Copies the whole grid with column headers. m_bCopy is set before SelectAll so the
        /// selection handler skips the map update, and headers are switched off again so later
        /// Ctrl+C copies stay without headers.
        /// </summary>
        private void btnCopy_Click(object sender, EventArgs e)
        {
            m_bCopy = true;
            gridViewReport.OptionsSelection.MultiSelect = true;
            gridViewReport.OptionsBehavior.CopyToClipboardWithColumnHeaders = true;
            this.gridViewReport.SelectAll();
            this.gridViewReport.CopyToClipboard();

            gridViewReport.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;

        }



        /// <summary>
        /// Zooms to the mesh in the focused row by passing its MeshID as a string to
        /// DocWinProperty.ReadMeshData on the ArcGIS Pro queued task. Nothing happens without a
        /// focused row.
        /// </summary>
        private void btnZoom_ClickAsync(object sender, EventArgs e)
        {
            if (gridViewReport.GetFocusedRow() == null)
                return;

            var pRow = (MeshAttributeRow)gridViewReport.GetFocusedRow();
            if (pRow == null) return;

            string sID = pRow.MeshID.ToString();

            if (string.IsNullOrEmpty(sID)) return;

            _ = QueuedTask.Run(() => DocWinProperty.Instance.ReadMeshData(sID, true, true));
        }




        /// <summary>
        /// Opens the statistics dialog for the grid's columns only when its Init accepts the view.
        /// </summary>
        private void btnFieldStatistics_Click(object sender, EventArgs e)
        {
            frmFieldStatistics frm = new frmFieldStatistics();

            if (frm.Init(gridViewReport))
            {
                frm.ShowDialog(this);
            }
        }

        /// <summary>
        /// Activates the mesh select map tool, re-enables the ArcGIS Pro main window with
        /// WinAPI.EnableWindow, and subscribes to map selection changes so each new map selection
        /// reloads the grid.
        /// </summary>
        private void btnSelect_Click(object sender, EventArgs e)
        {
            FrameworkApplication.SetCurrentToolAsync("CyneTra_ArcGISProUI_ToolsAssetSelectMesh");
            System.IntPtr mainWindowHandle = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
            WinAPI.EnableWindow(mainWindowHandle, true);

            MapSelectionChangedEvent.Subscribe(OnMapSelectionChanged);
        }

        /// <summary>
        /// Reloads the grid and title from the new map selection, without waiting for the reload to
        /// finish.
        /// </summary>
        private void OnMapSelectionChanged(MapSelectionChangedEventArgs args)
        {
            try
            {
                this.ReadMeshDataAsync();
            }
            catch { }
        }

        /// <summary>
        /// Any edited cell marks the digital twin data as changed in AssetService.
        /// </summary>
        private void gridViewReport_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            AssetService.GetInstance().IsDigitalTwinDirty = true;
        }

        /// <summary>
        /// Colors read-only cells light blue when selected and gainsboro otherwise. The listed
        /// field names keep the default appearance.
        /// </summary>
        private void gridViewReport_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            if (e.Column.FieldName == "AssetId" || e.Column.FieldName == "Active" || e.Column.FieldName == "RimElv" || e.Column.FieldName == "X" ||
                e.Column.FieldName == "Y" || e.Column.FieldName == "FromNodeId" || e.Column.FieldName == "ToNodeId")
                return;

            if (e.Column.OptionsColumn.ReadOnly)
            {
                bool bSelected = gridViewReport.IsCellSelected(e.RowHandle, e.Column);
                if (bSelected)
                {
                    e.Appearance.BackColor = System.Drawing.Color.LightBlue;
                }
                else
                {
                    e.Appearance.BackColor = System.Drawing.Color.Gainsboro;
                }
            }
        }

        /// <summary>
        /// Collects MeshIDs, as strings, of the selected rows. With bWholeRow, a row counts only
        /// when every visible column of that row is selected. Example: with three visible columns
        /// and two selected cells on a row, that row is skipped. The set drops duplicate IDs.
        /// </summary>
        public HashSet<string> GetSelectedAssetIds(bool bWholeRow = false)
        {
            HashSet<string> pIdList = new HashSet<string>();

            // Ensure the grid has a GridView as its MainView
            if (gridReport.MainView is GridView view && view.SelectedRowsCount > 0)
            {

                var selectedRows = view.GetSelectedRows();    // array of row handles
                var visibleCols = view.VisibleColumns.ToList(); // all visible columns
                var selectedCells = view.GetSelectedCells();  // all selected cells

                foreach (int rowHandle in selectedRows)
                {
                    // Check if every visible column for this row is selected
                    if (bWholeRow)
                    {
                        // When either list is missing, the loop stops and only IDs collected so
                        // far are returned.
                        if (visibleCols == null || selectedCells == null)
                        {
                            break;
                        }
                        bool wholeRowSelected = true;
                        foreach (var col in visibleCols)
                        {
                            if (!selectedCells.Any(c => c.RowHandle == rowHandle && c.Column == col))
                            {
                                wholeRowSelected = false;
                                break;
                            }
                        }
                        if (!wholeRowSelected)
                        {
                            continue;
                        }
                    }

                    // Get the actual data object for this row
                    object rowObj = view.GetRow(rowHandle);
                    if (rowObj == null)
                    {
                        continue;
                    }
                    // Retrieve the asset ID
                    if (rowObj is MeshAttributeRow message)
                    {
                        if (!pIdList.Contains((message.MeshID).ToString()))
                            pIdList.Add((message.MeshID).ToString());
                    }
                }
            }

            return pIdList;
        }

        /// <summary>
        /// Pushes fully selected grid rows to the map as a new mesh selection. It skips the event
        /// raised by btnCopy_Click and ignores partial-row selections.
        /// </summary>
        private void gridViewReport_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_bCopy)
            {
                m_bCopy = false;
                return;
            }

            HashSet<string> pIdList = GetSelectedAssetIds(true);
            if (pIdList == null || pIdList.Count < 1) return;

            // Unsubscribing first stops the map selection made next from reloading this grid. The
            // subscription is added again when btnSelect_Click runs.
            MapSelectionChangedEvent.Unsubscribe(OnMapSelectionChanged); //Remove map selection event to prevent recursive calls

            TwoDModelUtl.AddMeshListSelection(pIdList.ToList(), SelectionCombinationMethod.New);
        }

        /// <summary>
        /// Clears the active map's selection on the ArcGIS Pro queued task, then shows all records.
        /// </summary>
        private async void btnClearSelection_Click(object sender, EventArgs e)
        {
            await QueuedTask.Run(() =>
            {
                if (MapView.Active?.Map != null)
                {
                    MapView.Active.Map.SetSelection(null, SelectionCombinationMethod.New);
                }
            });

            this.btnAllRecords_Click(null, null);
        }

        /// <summary>
        /// Only the TimeSeries column gets the lookup editor with the dialog button. Other columns
        /// keep their default editors.
        /// </summary>
        private void gridViewReport_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            if (e.Column.FieldName == "TimeSeries")
            {
                e.RepositoryItem = m_pTimeSeriesEditor;
            }
        }


        /// <summary>
        /// Exports the grid to a chosen CSV file. A message appears only when
        /// ToolUtl.ExportGridViewToCSV reports success.
        /// </summary>
        private void mnuExportCSV_Click(object sender, EventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "CSV files (*.csv)|*.csv";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                if (ToolUtl.ExportGridViewToCSV(gridViewReport, dialog.FileName)) MessageBox.Show("Export Successful!", "CSV Export");
            }

        }

        /// <summary>
        /// Opens the grid print preview, or shows an error when the DevExpress printing library
        /// cannot be loaded.
        /// </summary>
        private void mnuPrint_Click(object sender, EventArgs e)
        {
            if (!gridReport.IsPrintingAvailable)
            {
                MessageBox.Show("The print library is not found", "Error");
                return;
            }
            gridReport.ShowPrintPreview();
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMeshAttributes));
            this.gridReport = new DevExpress.XtraGrid.GridControl();
            this.gridViewReport = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnFile = new System.Windows.Forms.ToolStripDropDownButton();
            this.mnuExportCSV = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuPrint = new System.Windows.Forms.ToolStripMenuItem();
            this.btnSelect = new System.Windows.Forms.ToolStripButton();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
            this.btnCopy = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.btnFieldStatistics = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btnAllRecords = new System.Windows.Forms.ToolStripButton();
            this.btnSelectedRecords = new System.Windows.Forms.ToolStripButton();
            this.btnClearSelection = new System.Windows.Forms.ToolStripButton();
            this.sepTime = new System.Windows.Forms.ToolStripSeparator();
            this.lblTime = new System.Windows.Forms.ToolStripLabel();
            this.cmbTime = new System.Windows.Forms.ToolStripComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.gridReport)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewReport)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gridReport
            // 
            this.gridReport.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridReport.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridReport.Location = new System.Drawing.Point(10, 28);
            this.gridReport.MainView = this.gridViewReport;
            this.gridReport.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridReport.Name = "gridReport";
            this.gridReport.Size = new System.Drawing.Size(1297, 552);
            this.gridReport.TabIndex = 20;
            this.gridReport.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewReport});
            // 
            // gridViewReport
            // 
            this.gridViewReport.DetailHeight = 437;
            this.gridViewReport.GridControl = this.gridReport;
            this.gridViewReport.Name = "gridViewReport";
            this.gridViewReport.OptionsView.ColumnAutoWidth = false;
            this.gridViewReport.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.gridViewReport_CustomDrawCell);
            this.gridViewReport.RowCellStyle += new DevExpress.XtraGrid.Views.Grid.RowCellStyleEventHandler(this.gridViewReport_RowCellStyle);
            this.gridViewReport.CustomRowCellEdit += new DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventHandler(this.gridViewReport_CustomRowCellEdit);
            this.gridViewReport.SelectionChanged += new DevExpress.Data.SelectionChangedEventHandler(this.gridViewReport_SelectionChanged);
            this.gridViewReport.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridViewReport_CellValueChanged);
            this.gridViewReport.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gridViewReport_MouseDown);
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnFile,
            this.btnSelect,
            this.btnSave,
            this.btnCopy,
            this.toolStripSeparator1,
            this.btnZoom,
            this.btnFieldStatistics,
            this.toolStripSeparator4,
            this.btnAllRecords,
            this.btnSelectedRecords,
            this.btnClearSelection,
            this.sepTime,
            this.lblTime,
            this.cmbTime});
            this.toolStrip1.Location = new System.Drawing.Point(10, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1297, 28);
            this.toolStrip1.TabIndex = 22;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnFile
            // 
            this.btnFile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuExportCSV,
            this.toolStripSeparator3,
            this.mnuPrint});
            this.btnFile.Image = ((System.Drawing.Image)(resources.GetObject("btnFile.Image")));
            this.btnFile.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnFile.Name = "btnFile";
            this.btnFile.Size = new System.Drawing.Size(46, 25);
            this.btnFile.Text = "File";
            // 
            // mnuExportCSV
            // 
            this.mnuExportCSV.Name = "mnuExportCSV";
            this.mnuExportCSV.Size = new System.Drawing.Size(223, 26);
            this.mnuExportCSV.Text = "Export to CSV File ...";
            this.mnuExportCSV.Click += new System.EventHandler(this.mnuExportCSV_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(220, 6);
            // 
            // mnuPrint
            // 
            this.mnuPrint.Name = "mnuPrint";
            this.mnuPrint.Size = new System.Drawing.Size(223, 26);
            this.mnuPrint.Text = "Print ...";
            this.mnuPrint.Click += new System.EventHandler(this.mnuPrint_Click);
            // 
            // btnSelect
            // 
            this.btnSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnSelect.Image")));
            this.btnSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(29, 25);
            this.btnSelect.Text = "Select";
            this.btnSelect.ToolTipText = "Select assets on the map";
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // btnSave
            // 
            this.btnSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSave.Image = ((System.Drawing.Image)(resources.GetObject("btnSave.Image")));
            this.btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(29, 25);
            this.btnSave.Text = "Save";
            this.btnSave.ToolTipText = "Save Layout As";
            this.btnSave.Visible = false;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCopy
            // 
            this.btnCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnCopy.Image = ((System.Drawing.Image)(resources.GetObject("btnCopy.Image")));
            this.btnCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(29, 25);
            this.btnCopy.Text = "Copy";
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 28);
            // 
            // btnZoom
            // 
            this.btnZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(29, 25);
            this.btnZoom.Text = "Zoom";
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_ClickAsync);
            // 
            // btnFieldStatistics
            // 
            this.btnFieldStatistics.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnFieldStatistics.Image = ((System.Drawing.Image)(resources.GetObject("btnFieldStatistics.Image")));
            this.btnFieldStatistics.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnFieldStatistics.Name = "btnFieldStatistics";
            this.btnFieldStatistics.Size = new System.Drawing.Size(29, 25);
            this.btnFieldStatistics.Text = "Field Statistics";
            this.btnFieldStatistics.Click += new System.EventHandler(this.btnFieldStatistics_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 28);
            // 
            // btnAllRecords
            // 
            this.btnAllRecords.Image = ((System.Drawing.Image)(resources.GetObject("btnAllRecords.Image")));
            this.btnAllRecords.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAllRecords.Name = "btnAllRecords";
            this.btnAllRecords.Size = new System.Drawing.Size(108, 25);
            this.btnAllRecords.Text = "All Records";
            this.btnAllRecords.ToolTipText = "Show all records";
            this.btnAllRecords.Click += new System.EventHandler(this.btnAllRecords_Click);
            // 
            // btnSelectedRecords
            // 
            this.btnSelectedRecords.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectedRecords.Image")));
            this.btnSelectedRecords.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelectedRecords.Name = "btnSelectedRecords";
            this.btnSelectedRecords.Size = new System.Drawing.Size(147, 25);
            this.btnSelectedRecords.Text = "Selected Records";
            this.btnSelectedRecords.ToolTipText = "Show selected records";
            this.btnSelectedRecords.Click += new System.EventHandler(this.btnSelectedRecords_Click);
            // 
            // btnClearSelection
            // 
            this.btnClearSelection.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnClearSelection.Image = ((System.Drawing.Image)(resources.GetObject("btnClearSelection.Image")));
            this.btnClearSelection.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClearSelection.Name = "btnClearSelection";
            this.btnClearSelection.Size = new System.Drawing.Size(29, 25);
            this.btnClearSelection.Text = "Clear Selection";
            this.btnClearSelection.Click += new System.EventHandler(this.btnClearSelection_Click);
            // 
            // sepTime
            // 
            this.sepTime.Name = "sepTime";
            this.sepTime.Size = new System.Drawing.Size(6, 28);
            // 
            // lblTime
            // 
            this.lblTime.Name = "lblTime";
            this.lblTime.Size = new System.Drawing.Size(45, 25);
            this.lblTime.Text = "Time:";
            // 
            // cmbTime
            // 
            this.cmbTime.Name = "cmbTime";
            this.cmbTime.Size = new System.Drawing.Size(180, 28);
            this.cmbTime.SelectedIndexChanged += new System.EventHandler(this.cmbTime_SelectedIndexChanged);
            // 
            // frmMeshAttributes
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1317, 592);
            this.Controls.Add(this.gridReport);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmMeshAttributes";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Report";
            ((System.ComponentModel.ISupportInitialize)(this.gridReport)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewReport)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
