/*
 * Shows two grids of risk results, Adjusted on tab index 0 and Original on tab index 1, optionally
 * narrowed to the assets selected on the map layer for the asset type. Init stores the lists and
 * column settings, then SetDatasourceAsync filters, binds and formats both grids; the All Records
 * and Selected Records buttons and map selection changes call it again. Level columns sort by
 * integer value through one shared handler, and RiskLevel cells are tinted by level. Copy and Zoom
 * act on the active tab. Select starts a map tool and listens for selection changes until the form
 * closes.
 */
using Newtonsoft.Json;

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Windows.Forms;

using ArcGIS.Desktop.Mapping;

using DevExpress.Utils;

using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Risk;

using ArcGIS.Desktop.Mapping.Events;
using System.Windows;
using System.Windows.Interop;
using ArcGIS.Desktop.Framework;
using CyneTra.Core.Utl;

namespace CyneTra.AssetModule.Risk
{
    public partial class frmRiskDetailCompare : Form
    {
        public frmRiskDetailCompare()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bound lists come from these fields: SetDatasourceAsync reads m_pOriRiskResults and
        /// m_pAdjustRiskResults rather than its own list arguments.
        /// </summary>
        private System.Collections.Generic.List<RiskResult> m_pOriRiskResults;
        private System.Collections.Generic.List<RiskResult> m_pAdjustRiskResults;
        /// <summary>
        /// Asset type code used to find the map layer, its ID field, and to select a feature when
        /// zooming.
        /// </summary>
        private int m_nAssetType;
        /// <summary>
        /// Display settings applied by position: entry i configures column i of each grid.
        /// </summary>
        private FieldDisplayInfo[] m_pFieldDisplay;

        public Core.Rehab.RehabInfo m_pRehabInfo { get; set; }
        /// <summary>
        /// Set by cell edits in the Original grid only; Init clears it.
        /// </summary>
        private bool m_bDirty = false;

        /// <summary>
        /// Number of selected IDs found by the last refresh; 0 in all-records mode or when no layer
        /// or ID field is available.
        /// </summary>
        public long m_nSelectCount = 0;
        /// <summary>
        /// Set from the original list, then overwritten by the adjusted list's count when that list
        /// exists.
        /// </summary>
        public long m_nTotalCount = 0;
        /// <summary>
        /// Turns off auto column width so columns keep their own widths, then starts a
        /// selected-only load. The call is not awaited, so Init returns and clears m_bDirty before
        /// the selection query and grid binding finish.
        /// </summary>
        public bool Init(System.Collections.Generic.List<RiskResult> pOriRiskResults, System.Collections.Generic.List<RiskResult> pAdjustRiskResults, FieldDisplayInfo[] pFieldDisplay, int nAssetType)
        {
            m_nAssetType = nAssetType;
            m_pOriRiskResults = pOriRiskResults;
            m_pAdjustRiskResults = pAdjustRiskResults;
            m_pFieldDisplay = pFieldDisplay;

            gridViewReport.OptionsView.ColumnAutoWidth = false;
            gridViewReportAdjust.OptionsView.ColumnAutoWidth = false;
            SetDatasourceAsync(m_pOriRiskResults, pAdjustRiskResults, m_pFieldDisplay, true);
            m_bDirty = false;
            return true;
        }

        /// <summary>
        /// With bSelectedOnly, asks the layer for the ID values of selected features and
        /// inner-joins each result list on AssetId. Example: 500 results and 3 selected IDs bind
        /// the 3 matching rows, giving m_nSelectCount 3 and m_nTotalCount 500.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SetDatasourceAsync(List<RiskResult> pOriRiskResults, List<RiskResult> pAdjustRiskResults, FieldDisplayInfo[] pFieldDisplay, bool bSelectedOnly)
        {
            System.Collections.Generic.List<string> pSelectionFilter = null;

            ArcGIS.Desktop.Mapping.FeatureLayer pFeatureLayer = AssetModule.GetAssetLayer(m_nAssetType);
            string sIDField = AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(m_nAssetType).IDField;
            if (bSelectedOnly)
            {
                // Without a layer or ID field the filter stays null, so selected-only mode shows
                // every row.
                if (pFeatureLayer != null && !string.IsNullOrEmpty(sIDField))
                {
                    pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
                }
            }
            m_nSelectCount = 0;
            if (pSelectionFilter != null) m_nSelectCount = pSelectionFilter.Count;

            m_nTotalCount = 0;
            if (m_pOriRiskResults != null)
            {
                System.Collections.Generic.List<RiskResult> pList = m_pOriRiskResults;
                m_nTotalCount = pList.Count;
                // The join only runs for a non-empty selection, so an empty selection shows all
                // rows rather than none. Rows keep the list's order, and a result whose AssetId
                // appears twice in the selection is bound twice.
                if (m_nTotalCount > 0 && pSelectionFilter != null && pSelectionFilter.Count > 0) pList = pList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
                gridReport.DataSource = pList;
            }
            if (m_pAdjustRiskResults != null)
            {
                System.Collections.Generic.List<RiskResult> pList = m_pAdjustRiskResults;
                m_nTotalCount = pList.Count;
                if (m_nTotalCount > 0 && pSelectionFilter != null && pSelectionFilter.Count > 0) pList = pList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
                gridReportAdjust.DataSource = pList;
            }
            // Assumes binding has created at least pFieldDisplay.Length columns in the same order
            // as the display entries.
            if (pFieldDisplay != null && m_pOriRiskResults != null)
            {
                for (int i = 0; i < pFieldDisplay.Length; i++)
                {
                    this.gridViewReport.Columns[i].Visible = pFieldDisplay[i].Visible;
                    this.gridViewReport.Columns[i].Caption = pFieldDisplay[i].Caption;
                    if (pFieldDisplay[i].DecimalPlaces > 0)
                    {
                        this.gridViewReport.Columns[i].DisplayFormat.FormatType = FormatType.Numeric;
                        // DecimalPlaces 2 gives format "n2", so 1234.5 displays as a grouped
                        // number with two decimals, such as 1,234.50.
                        this.gridViewReport.Columns[i].DisplayFormat.FormatString = "n" + pFieldDisplay[i].DecimalPlaces;

                        // Turns editing off for the whole view, not just this column, as soon as
                        // any column has decimal places.
                        this.gridViewReport.OptionsBehavior.Editable = false;
                    }
                }
                var riskLevelColumn = gridViewReport.Columns.ColumnByFieldName("RiskLevel");
                if (riskLevelColumn != null)
                {
                    // Custom mode sends comparisons for this column to
                    // gridViewReport_CustomColumnSort.
                    riskLevelColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
                }

                // LOF Level column
                var lofLevelColumn = gridViewReport.Columns.ColumnByFieldName("LOFLevel");
                if (lofLevelColumn != null)
                {
                    lofLevelColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
                }

                // COF Level column
                var cofLevelColumn = gridViewReport.Columns.ColumnByFieldName("COFLevel");
                if (cofLevelColumn != null)
                {
                    cofLevelColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
                }
                // Adds a count per group on RiskLevel when rows are grouped.
                gridViewReport.GroupSummary.Add(DevExpress.Data.SummaryItemType.Count, "RiskLevel");
            }
            // Same column setup as the Original grid, applied to the Adjusted grid.
            if (pFieldDisplay != null && m_pAdjustRiskResults != null)
            {
                for (int i = 0; i < pFieldDisplay.Length; i++)
                {
                    this.gridViewReportAdjust.Columns[i].Visible = pFieldDisplay[i].Visible;
                    this.gridViewReportAdjust.Columns[i].Caption = pFieldDisplay[i].Caption;
                    if (pFieldDisplay[i].DecimalPlaces > 0)
                    {
                        this.gridViewReportAdjust.Columns[i].DisplayFormat.FormatType = FormatType.Numeric;
                        this.gridViewReportAdjust.Columns[i].DisplayFormat.FormatString = "n" + pFieldDisplay[i].DecimalPlaces;

                        this.gridViewReportAdjust.OptionsBehavior.Editable = false;
                    }
                }
                // Risk Level column
                var adjustedRiskLevelColumn = gridViewReportAdjust.Columns.ColumnByFieldName("RiskLevel");
                if (adjustedRiskLevelColumn != null)
                {
                    adjustedRiskLevelColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
                }

                // LOF Level column
                var adjustedLofLevelColumn = gridViewReportAdjust.Columns.ColumnByFieldName("LOFLevel");
                if (adjustedLofLevelColumn != null)
                {
                    adjustedLofLevelColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
                }

                // COF Level column
                var adjustedCofLevelColumn = gridViewReportAdjust.Columns.ColumnByFieldName("COFLevel");
                if (adjustedCofLevelColumn != null)
                {
                    adjustedCofLevelColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
                }
                gridViewReportAdjust.GroupSummary.Add(DevExpress.Data.SummaryItemType.Count, "RiskLevel");
            }
            this.Text = "Report - Asset Risk Detail";
            return true;
        }

        /// <summary>
        /// Tab index 1 is the Original grid; any other index uses the Adjusted grid.
        /// </summary>
        private async void btnZoom_ClickAsync(object sender, EventArgs e)
        {
            Core.BaseAssetInfo pAssetInfo;
            if (tabControl1.SelectedIndex == 1)
            {
                if (this.gridViewReport.GetFocusedRow() == null)
                    return;

                // A focused row that is not a BaseAssetInfo becomes null and the method returns
                // quietly below.
                pAssetInfo = this.gridViewReport.GetFocusedRow() as Core.BaseAssetInfo;
            }
            else
            {
                if (this.gridViewReportAdjust.GetFocusedRow() == null)
                    return;

                pAssetInfo = this.gridViewReportAdjust.GetFocusedRow() as Core.BaseAssetInfo;
            }

            if (pAssetInfo == null) return;
            if (string.IsNullOrEmpty(pAssetInfo.AssetId))
            {
                ServiceModule.ShowMsg("Asset ID is empty.", MessageCategory.Error);
                return;
            }

            // Selects the asset by ID on the map and loads its attributes into the property window
            // only when a feature was found.
            ArcGIS.Core.Data.Feature pFeature = await AssetModule.SelectAssetByID(m_nAssetType, pAssetInfo.AssetId, true, true);
            if (pFeature != null)
            {
                await DocWinProperty.Instance.ReadAssetData(pFeature);
            }
        }

        /// <summary>
        /// Shared by both views; only RiskLevel cells are coloured, with the cell value converted
        /// to int and cast to RiskLevel.
        /// </summary>
        private void gridViewReport_CustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e)
        {
            if (e.Column.FieldName != "RiskLevel") return;
            e.Appearance.BackColor = AssetModule.GetRiskLevelColor((RiskLevel)Convert.ToInt32(e.CellValue));
        }

        /// <summary>
        /// Shared by both views so the three level columns sort by number instead of by their
        /// displayed value.
        /// </summary>
        private void gridViewReport_CustomColumnSort(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnSortEventArgs e)
        {
            var view = sender as DevExpress.XtraGrid.Views.Grid.GridView;
            if (view == null) return;

            // If conversion throws, the exception is swallowed and e.Handled stays false, so the
            // grid uses its default comparison for that pair.
            try
            {
                // Check if this is a level column we want to sort numerically
                if (e.Column.FieldName == "RiskLevel" ||
                    e.Column.FieldName == "LOFLevel" ||
                    e.Column.FieldName == "COFLevel")
                {
                    // Null cells keep 0 and sort alongside level 0.
                    int value1 = 0;
                    int value2 = 0;

                    // Get values from cells
                    object cellValue1 = view.GetListSourceRowCellValue(e.ListSourceRowIndex1, e.Column.FieldName);
                    if (cellValue1 != null)
                    {
                        value1 = Convert.ToInt32(cellValue1);
                    }

                    object cellValue2 = view.GetListSourceRowCellValue(e.ListSourceRowIndex2, e.Column.FieldName);
                    if (cellValue2 != null)
                    {
                        value2 = Convert.ToInt32(cellValue2);
                    }

                    // Mark as handled and return comparison result
                    e.Handled = true;
                    // Levels 2 and 5 give a negative result, so 2 comes first in ascending order.
                    e.Result = Comparer.Default.Compare(value1, value2);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies from the grid on the active tab, with index 1 being the Original grid.
        /// </summary>
        private void btnCopy_Click(object sender, EventArgs e)
        {
            if (tabControl1.SelectedIndex == 1)
                WinControl.CopyGridView(this.gridViewReport, false);
            else
                WinControl.CopyGridView(this.gridViewReportAdjust, false);
        }

        /// <summary>
        /// Wired to the Original view only, so edits in the Adjusted grid do not set the flag.
        /// </summary>
        private void gridViewReport_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            m_bDirty = true;
        }

        private void frmAssetDetailReport_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        /// <summary>
        /// Pushes the original results with code 1 and -1 to the risk data, then colour-codes the
        /// map only if that update reports success.
        /// </summary>
        private async void mnuRiskColorCodeLOF_Click(object sender, EventArgs e)
        {
            this.UseWaitCursor = true;
            try
            {
                var bSet = await AssetModule.UpdateRiskDataAsync(m_pOriRiskResults, 1, -1);
                if (bSet)
                {
                    await AssetModule.ColorCodeRiskAsync(AssetService.GetInstance().AssetRegInfo.IsWater(), 1, -1);
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
            // Runs after success or a shown error, because the catch does not rethrow.
            this.UseWaitCursor = false;
        }

        /// <summary>
        /// Same flow as the LOF handler but passes code 2 to both calls.
        /// </summary>
        private async void mnuRiskColorCodeCOF_Click(object sender, EventArgs e)
        {
            this.UseWaitCursor = true;
            try
            {
                var bSet = await AssetModule.UpdateRiskDataAsync(m_pOriRiskResults, 2, -1);
                if (bSet)
                {
                    await AssetModule.ColorCodeRiskAsync(AssetService.GetInstance().AssetRegInfo.IsWater(), 2, -1);
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
            this.UseWaitCursor = false;
        }

        /// <summary>
        /// Not awaited: the grids update after the returns, and a failure inside the task is not
        /// seen here.
        /// </summary>
        private void btnAllRecords_Click(object sender, EventArgs e)
        {
            SetDatasourceAsync(m_pOriRiskResults, m_pAdjustRiskResults, m_pFieldDisplay, false);
        }

        private void btnSelectedRecords_Click(object sender, EventArgs e)
        {
            SetDatasourceAsync(m_pOriRiskResults, m_pAdjustRiskResults, m_pFieldDisplay, true);
        }

        /// <summary>
        /// Activates the map tool by its ID and enables input to the main window through its
        /// handle.
        /// </summary>
        private void btnSelect_Click(object sender, EventArgs e)
        {
            ArcGIS.Desktop.Framework.FrameworkApplication.SetCurrentToolAsync("CyneTra_ArcGISProUI_ToolsAssetAddSelection");

            IntPtr hwnd = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
            WinAPI.EnableWindow(hwnd, true);

            // Unsubscribing first keeps repeated clicks from registering the handler more than
            // once.
            MapSelectionChangedEvent.Unsubscribe(OnMapSelectionChanged);
            MapSelectionChangedEvent.Subscribe(OnMapSelectionChanged);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Stops map selection events from reloading the grids after the form has closed.
            MapSelectionChangedEvent.Unsubscribe(OnMapSelectionChanged);
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Reloads both grids in selected-only mode on each selection change. The try only covers
        /// the synchronous start, because the task is not awaited.
        /// </summary>
        private void OnMapSelectionChanged(MapSelectionChangedEventArgs args)
        {
            try
            {
                SetDatasourceAsync(m_pOriRiskResults, m_pAdjustRiskResults, m_pFieldDisplay, true);
            }
            catch
            {
            }
        }
    }
}
