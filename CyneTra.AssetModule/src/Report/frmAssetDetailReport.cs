/*
 * Shows one set of asset analysis results (risk, R&R plans, ML results, remaining life, LOF/COF
 * scores or tank outages) in a DevExpress grid and lets the user push them to the ArcGIS Pro map,
 * zoom to assets and, for R&R plans, edit, delete and save rows. Init stores the report type, the
 * full result list and the column settings, then calls SetDatasourceAsync, which filters the list
 * to the assets selected on the asset layer before binding and configuring columns. The toolbar
 * handlers and the map selection subscription call SetDatasourceAsync again to rebind. Edits set a
 * dirty flag that FormClosing checks before asking to save to the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid;
using System.Collections;
using DevExpress.XtraEditors.Repository;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Rehab;
using CyneTra.Application;
using CyneTra.Core.Info;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Base;
using TelraTec.Model;
using ArcGIS.Core.Data;
using System.Threading.Tasks;
using CyneTra.Core.Risk;
using CyneTra.Core.Utl;
using ArcGIS.Desktop.Framework;
using ProApp = ArcGIS.Desktop.Framework.FrameworkApplication;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Events;

namespace CyneTra.AssetModule.Report
{
    public partial class frmAssetDetailReport : Form
    {
        /// <summary>
        /// Report type; it decides which columns are editable, which toolbar buttons show, the
        /// window title and what each map handler does.
        /// </summary>
        private DetailReportType m_nType;
        /// <summary>
        /// Read by btnPath_Click and saved by FormClosing; while null, the decision path does
        /// nothing and closing never asks to save.
        /// </summary>
        public RehabInfo m_pRehabInfo { get; set; }
        /// <summary>
        /// Source of risk results when the weighted LOF/COF option is toggled in btnOptions_Click;
        /// while null, that button does nothing.
        /// </summary>
        public RiskInfo m_pRiskInfo { get; set; }
        /// <summary>
        /// The full, unfiltered result list passed to Init. The grid may be bound to a filtered
        /// copy of it instead, so deletes and map updates must work on this list. btnOptions_Click
        /// can replace it.
        /// </summary>
        private object m_object;
        /// <summary>
        /// Asset type used to find the asset layer, its ID field and the layer to update or select
        /// on.
        /// </summary>
        private int m_nAssetType = 0;
        /// <summary>
        /// Set by cell edits and deletes on R&amp;R reports; FormClosing asks to save only while
        /// this is true.
        /// </summary>
        private bool m_bDirty = false;
        /// <summary>
        /// When true, every editing and map-changing handler returns at once, and Init disables the
        /// related buttons.
        /// </summary>
        private bool m_bReadOnlyMode = false;
        /// <summary>
        /// Per-column display settings; entry i is applied to grid column i in SetDatasourceAsync.
        /// </summary>
        private FieldDisplayInfo[] m_pFieldDisplay;
        private string m_sDataName = "";
        /// <summary>
        /// Selected IDs found on the layer and the size of the full list before filtering; both are
        /// 0 when the bound object is not one of the known result list types.
        /// </summary>
        public long m_nSelectCount = 0L;
        public long m_nTotalCount = 0L;
        /// <summary>
        /// Token returned by MapSelectionChangedEvent.Subscribe in btnSelect_Click; a non-null
        /// value means the form is already subscribed.
        /// </summary>
        private SubscriptionToken m_pSelectionToken = null;

        public frmAssetDetailReport()
        {
            InitializeComponent();
            // Unsubscribes when the form closes, so later map selection changes no longer rebind
            // this form's grid.
            this.FormClosed += (s, e) =>
            {
                if (m_pSelectionToken != null)
                {
                    MapSelectionChangedEvent.Unsubscribe(m_pSelectionToken);
                    m_pSelectionToken = null;
                }
            };
        }
        /// <summary>
        /// Adds the trimmed data name in parentheses, e.g. ("Report - LOF Detail", " Run1 ") gives
        /// "Report - LOF Detail (Run1)"; a null, empty or whitespace name returns the base title
        /// unchanged.
        /// </summary>
        private static string FormatReportTitle(string sBaseTitle, string sDataName)
        {
            if (string.IsNullOrWhiteSpace(sDataName))
                return sBaseTitle;

            return sBaseTitle + " (" + sDataName.Trim() + ")";
        }
        /// <summary>
        /// Entry point after construction. It binds the data filtered to the current map selection
        /// first, because binding creates the grid columns that the column setup needs.
        /// </summary>
        public async Task<bool> Init(DetailReportType nType, object pList, FieldDisplayInfo[] pFieldDisplay, int nAssetType, string sDataName = "", bool bReadOnlyMode = false)
        {
            m_nType = nType;
            m_nAssetType = nAssetType;
            m_sDataName = sDataName;
            m_bReadOnlyMode = bReadOnlyMode;
            m_object = pList;
            m_pFieldDisplay = pFieldDisplay;

            // With auto width off, BestFitColumns after binding sizes each column from its content
            // instead of stretching all columns to fill the grid width.
            gridViewReport.OptionsView.ColumnAutoWidth = false;
            await SetDatasourceAsync(m_object, m_pFieldDisplay, true);
            gridViewReport.BestFitColumns();

            // Color Code is hidden for Default, RUL, LOF, COF and tank outage reports. These lines
            // run after SetDatasourceAsync, so the values set here are the ones in effect once
            // Init returns.
            btnMap.Visible = (m_nType != DetailReportType.Default 
                   && m_nType != DetailReportType.RULResult
                   && m_nType != DetailReportType.LOFResult
                   && m_nType != DetailReportType.COFResult
                   && m_nType != DetailReportType.PipeOutageTankResult);
            btnMap.Enabled = !m_bReadOnlyMode;
            // The split Color Code button is hidden for every report type here.
            btnRiskMap.Visible = false;
            // Create Map Display shows only for LOF and COF results, which are the types
            // btnDrawCOFLOF_Click accepts.
            btnDrawCOFLOF.Visible = (m_nType == DetailReportType.LOFResult
                                     || m_nType == DetailReportType.COFResult);
            btnDrawCOFLOF.Enabled = !m_bReadOnlyMode;
            btnDrawCOFLOF.Text = "Create Map Display";
            // Options only makes sense for risk reports, because its handler rebuilds risk results
            // from m_pRiskInfo.
            btnOptions.Visible = (m_nType == DetailReportType.RiskResult);
            btnOptions.Enabled = !m_bReadOnlyMode;
            // Map selection is not offered for ML root cause and load forecast reports.
            btnSelect.Visible = (m_nType != DetailReportType.MLRootCauseRecommendation
                                && m_nType != DetailReportType.LoadForecastResult);
            btnSelect.Visible = (m_nType != DetailReportType.MLRootCauseRecommendation
                                && m_nType != DetailReportType.LoadForecastResult);
            btnSelect.Visible = (m_nType != DetailReportType.MLRootCauseRecommendation
                                && m_nType != DetailReportType.LoadForecastResult);
            // Binding is not a user edit, so the form starts clean.
            m_bDirty = false;
            return true;
        }

        /// <summary>
        /// Binds pObject to the grid, filtered to the asset layer's selection when bSelectedOnly is
        /// set. It then applies column captions and formats, editability, group summaries and the
        /// title. Returns false only for an R&amp;R report whose grid has no columns.
        /// </summary>
        private async Task<bool> SetDatasourceAsync(object pObject, FieldDisplayInfo[] pFieldDisplay, bool bSelectedOnly)
        {
            // Get the selection filter prior to changing datasource.
            List<string> pSelectionFilter = null;
            // The layer and its ID field are needed to read the selected asset IDs; if either is
            // missing, no filter is built and the full list is shown.
            var pFeatureLayer = AssetModule.GetAssetLayer(m_nAssetType);
            var sIDField = AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(m_nAssetType).IDField;
            // With bSelectedOnly false the filter stays null, which is how All Records shows
            // everything.
            if (bSelectedOnly)
            {
                if (pFeatureLayer != null && !string.IsNullOrEmpty(sIDField))
                {
                    pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
                }
            }

            // Example: 3 assets selected on the layer and a list of 10 results gives
            // m_nSelectCount 3 and m_nTotalCount 10, and the grid shows only the rows whose
            // AssetId is among the 3.
            m_nSelectCount = 0L;
            if (pSelectionFilter != null)
                m_nSelectCount = pSelectionFilter.Count;
            m_nTotalCount = 0L;
            if (pObject != null)
            {
                if (pObject is List<RiskResult>)
                {
                    var pList = (List<RiskResult>)pObject;
                    m_nTotalCount = pList.Count;
                    // An empty selection binds the whole list rather than an empty one. The inner
                    // join keeps list order, drops rows whose AssetId is not selected, and builds
                    // a new list, so the grid then holds a different list object from m_object.
                    // Each branch below repeats this for its own result type.
                    if (m_nTotalCount > 0 &&
                        pSelectionFilter != null &&
                        pSelectionFilter.Count > 0)
                        pList = pList.Join(pSelectionFilter,
                               up => up.AssetId,
                               id => id,
                               (up, id) => up).ToList();

                    // Binding makes the grid generate columns from RiskResult's properties; the
                    // later steps index those columns.
                    gridReport.DataSource = pList;
                }
                else if (pObject is List<RehabPlan>)
                {
                    var pList = (List<RehabPlan>)pObject;
                    m_nTotalCount = pList.Count;
                    if (m_nTotalCount > 0 &&
                        pSelectionFilter != null &&
                        pSelectionFilter.Count > 0)
                        pList = pList.Join(pSelectionFilter,
                               up => up.AssetId,
                               id => id,
                               (up, id) => up).ToList();

                    gridReport.DataSource = pList;
                }
                else if (pObject is List<LCCARehabPlan>)
                {
                    var pList = (List<LCCARehabPlan>)pObject;
                    m_nTotalCount = pList.Count;
                    if (m_nTotalCount > 0 &&
                        pSelectionFilter != null &&
                        pSelectionFilter.Count > 0)
                        pList = pList.Join(pSelectionFilter,
                               up => up.AssetId,
                               id => id,
                               (up, id) => up).ToList();

                    gridReport.DataSource = pList;
                }
                else if (pObject is List<ModelResult>)
                {
                    var pList = (List<ModelResult>)pObject;
                    m_nTotalCount = pList.Count;
                    if (m_nTotalCount > 0 &&
                        pSelectionFilter != null &&
                        pSelectionFilter.Count > 0)
                        pList = pList.Join(pSelectionFilter,
                               up => up.AssetId,
                               id => id,
                               (up, id) => up).ToList();

                    gridReport.DataSource = pList;
                }
                else if (pObject is List<RULResult>)
                {
                    var pList = (List<RULResult>)pObject;
                    m_nTotalCount = pList.Count;
                    if (m_nTotalCount > 0 &&
                        pSelectionFilter != null &&
                        pSelectionFilter.Count > 0)
                        pList = pList.Join(pSelectionFilter,
                               up => up.AssetId,
                               id => id,
                               (up, id) => up).ToList();

                    gridReport.DataSource = pList;
                }
                else if (pObject is List<COFResult>)
                {
                    var pList = (List<COFResult>)pObject;
                    m_nTotalCount = pList.Count;
                    if (m_nTotalCount > 0 &&
                        pSelectionFilter != null &&
                        pSelectionFilter.Count > 0)
                        pList = pList.Join(pSelectionFilter,
                               up => up.AssetId,
                               id => id,
                               (up, id) => up).ToList();

                    gridReport.DataSource = pList;
                }
                else if (pObject is List<TankOutageInfo>)
                {
                    var pList = (List<TankOutageInfo>)pObject;
                    m_nTotalCount = pList.Count;
                    if (m_nTotalCount > 0 &&
                        pSelectionFilter != null &&
                        pSelectionFilter.Count > 0)
                        pList = pList.Join(pSelectionFilter,
                               up => up.AssetId,
                               id => id,
                               (up, id) => up).ToList();

                    gridReport.DataSource = pList;
                }
                else
                {
                    // Any other object is bound as it is, with no selection filtering and both
                    // counts left at 0.
                    gridReport.DataSource = pObject;
                }
            }

            if (pFieldDisplay != null)
            {
                // Entry i configures grid column i, so pFieldDisplay must follow the column order
                // the grid generates from the bound type.
                for (var i = 0; i < pFieldDisplay.Length; i++)
                {
                    gridViewReport.Columns[i].Visible = pFieldDisplay[i].Visible;
                    gridViewReport.Columns[i].Caption = pFieldDisplay[i].Caption;
                    // Only entries with decimal places get a numeric format. For example 2 gives
                    // "n2", so 1234.5 shows as 1,234.50. Failure prediction uses "P" instead, so
                    // 0.25 shows as a percentage.
                    if (pFieldDisplay[i].DecimalPlaces > 0)
                    {
                        gridViewReport.Columns[i].DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                        if (m_nType == DetailReportType.FailurePredictResult)
                            gridViewReport.Columns[i].DisplayFormat.FormatString = "P";
                        else
                            gridViewReport.Columns[i].DisplayFormat.FormatString = "n" + pFieldDisplay[i].DecimalPlaces;
                    }
                }
            }
            else
            {
                // Without display info the first column is hidden, except for RUL, LOF, COF and
                // tank outage reports.
                if (m_nType != DetailReportType.RULResult
                    && m_nType != DetailReportType.LOFResult
                    && m_nType != DetailReportType.COFResult
                    && m_nType != DetailReportType.PipeOutageTankResult)
                    gridViewReport.Columns[0].Visible = false;
            }

            // In R&R reports only columns 4, 6 and 12 stay editable. Columns are chosen by
            // position, so the column order of RehabPlan decides which fields the user can change.
            if (m_nType == DetailReportType.RehabResult)
            {
                gridViewReport.OptionsBehavior.Editable = !m_bReadOnlyMode;
                var nColCount = gridViewReport.Columns.Count;
                if (nColCount < 1)
                    return false;

                for (var i = 0; i < nColCount; i++)
                {
                    if (i == 4 || i == 6 || // user can only change action fields
                        i == 12)  // priority
                        continue;
                    else
                        gridViewReport.Columns[i].OptionsColumn.ReadOnly = true;
                }

                // Column 4 gets a drop-down of actions: the service's list when it has entries,
                // otherwise the three built-in actions.
                if (!m_bReadOnlyMode)
                {
                    RepositoryItemComboBox lyrEditor = new RepositoryItemComboBox();

                    string[] sActions = new string[] { "No Action", "Repair", "Replace" };
                    var pActionList = AssetService.GetInstance().GetRehabActionList();
                    if (pActionList != null && pActionList.Count > 0)
                    {
                        sActions = pActionList.ToArray();
                    }
                    lyrEditor.Items.AddRange(sActions);
                    gridViewReport.Columns[4].ColumnEdit = lyrEditor;
                }
            }
            else
            {
                gridViewReport.OptionsBehavior.Editable = false;
            }

            // Delete works only on editable R&R reports, and the decision path button only appears
            // for R&R.
            btnDelete.Enabled = (m_nType == DetailReportType.RehabResult && !m_bReadOnlyMode);
            btnPath.Visible = false;
            switch (m_nType)
            {
                case DetailReportType.RiskResult:
                    {
                        // Level columns use custom sorting, which gridViewReport_CustomColumnSort
                        // turns into a numeric comparison of the level values.
                        var riskLevelColumn = gridViewReport.Columns.ColumnByFieldName("RiskLevel");
                        if (riskLevelColumn != null)
                        {
                            riskLevelColumn.SortMode = ColumnSortMode.Custom;
                        }
                        var lofLevelColumn = gridViewReport.Columns.ColumnByFieldName("LOFLevel");
                        if (lofLevelColumn != null)
                        {
                            lofLevelColumn.SortMode = ColumnSortMode.Custom;
                        }
                        var cofLevelColumn = gridViewReport.Columns.ColumnByFieldName("COFLevel");
                        if (cofLevelColumn != null)
                        {
                            cofLevelColumn.SortMode = ColumnSortMode.Custom;
                        }
                        // Grouping by risk level shows the number of assets in each group.
                        gridViewReport.GroupSummary.Add(DevExpress.Data.SummaryItemType.Count, "RiskLevel");
                        this.Text = FormatReportTitle("Report - Risk Detail", m_sDataName);
                    }
                    break;
                case DetailReportType.RehabResult:
                    gridViewReport.GroupSummary.Add(DevExpress.Data.SummaryItemType.Count, "Action");
                    this.Text = FormatReportTitle("Report - R&R Plan", m_sDataName);
                    btnPath.Visible = true;
                    break;
                case DetailReportType.FailurePredictResult:
                    this.Text = "Report - Asset Failure Prediction";
                    break;
                // The ML root cause report hides the whole toolbar, so none of its actions are
                // available.
                case DetailReportType.MLRootCauseRecommendation:
                    this.Text = "Report - Top 5 Recommendations from AI/ML Root Cause Analysis";
                    toolStrip1.Visible = false;
                    break;
                case DetailReportType.LCCARehabPlan:
                    this.Text = "Report - Asset R&R Recommendation";
                    btnMap.Visible = false;
                    break;
                case DetailReportType.LoadForecastResult:
                    this.Text = "Report - Demand Forecast";
                    btnMap.Visible = false;
                    break;
                case DetailReportType.RULResult:
                    this.Text = "Report - Remaining Useful Life";  
                    break;
                case DetailReportType.LOFResult:
                    this.Text = FormatReportTitle("Report - LOF Detail", m_sDataName);
                    break;
                case DetailReportType.COFResult:
                    this.Text = FormatReportTitle("Report - COF Detail", m_sDataName);
                    break;
                // Tank outage reports keep the title set in the designer.
                case DetailReportType.PipeOutageTankResult:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Zooms to the focused row's asset. The row must be a BaseAssetInfo with a non-empty
        /// AssetId. The selected feature is then loaded into the property window.
        /// </summary>
        private async void btnZoom_ClickAsync(object sender, EventArgs e)
        {
            // The focused row is null when the grid is empty or nothing is focused.
            var pRow = gridViewReport.GetFocusedRow();
            if (pRow == null)
                return;

            var pBaseAssetInfo = gridViewReport.GetFocusedRow() as BaseAssetInfo;
            if (pBaseAssetInfo == null)
                return;

            if (string.IsNullOrEmpty(pBaseAssetInfo.AssetId))
            {
                ServiceModule.ShowMsg("Asset ID is empty.", MessageCategory.Critical);
                return;
            }
            var pFeature = await AssetModule.SelectAssetByID(m_nAssetType, pBaseAssetInfo.AssetId, true, true);
            if (pFeature != null)
            {
                await DocWinProperty.Instance.ReadAssetData(pFeature);
            }
        }

        /// <summary>
        /// Colors only the RiskLevel column, using the level's color from
        /// AssetModule.GetRiskLevelColor. Convert.ToInt32 turns a null cell into 0.
        /// </summary>
        private void gridViewReport_CustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e)
        {
            if (e.Column.FieldName != "RiskLevel")
                return;

            var nLevel = Convert.ToInt32(e.CellValue);
            e.Appearance.BackColor = AssetModule.GetRiskLevelColor((RiskLevel)Convert.ToInt32(e.CellValue));
        }

        /// <summary>
        /// Writes the full m_object list, not the filtered grid list, to the asset layer for the
        /// report type, then color codes the map only if that update succeeded. Exceptions are
        /// shown as messages, so the wait cursor is always reset afterwards.
        /// </summary>
        private async void btnMap_Click(object sender, EventArgs e)
        {
            if (m_bReadOnlyMode)
                return;

            base.UseWaitCursor = true; // Show a wait cursor and possibly disable additional user interaction

            try
            {
                switch (m_nType)
                {
                    case DetailReportType.RiskResult:
                        {
                            // The code 0 selects combined LOF and COF and must match the code
                            // passed to ColorCodeRiskAsync.
                            if (await AssetModule.UpdateRiskDataAsync((List<RiskResult>)m_object, 0 /* LOF + COF*/, m_nAssetType))
                            {
                                await AssetModule.ColorCodeRiskAsync(AssetService.GetInstance().AssetRegInfo.IsWater(),
                                                                0, /* LOF + COF*/
                                                                m_nAssetType);
                            }
                        }
                        break;
                    case DetailReportType.FailurePredictResult:
                        {
                            if (await AssetModule.UpdateMLFailureResultAsync((List<ModelResult>)m_object))
                            {
                                await AssetModule.ColorCodeFailurePrictionAsync(AssetService.GetInstance().AssetRegInfo.IsWater());
                            }
                        }
                        break;
                    case DetailReportType.RehabResult:
                        {
                            if (await AssetModule.UpdateRRResultesAsync((List<RehabPlan>)m_object, m_nAssetType))
                            {
                                var pAssetLayer = AssetModule.GetAssetLayer(m_nAssetType);
                                if (pAssetLayer != null)
                                {
                                    // R&R results are drawn by unique values of the layer's
                                    // RehabPlan field.
                                    await MappingTool.UniqueValueRendererAsync(pAssetLayer, "RehabPlan", null, false);
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Critical);
            }

            base.UseWaitCursor = false; // Done so now turn off the wait cursor
        }

        /// <summary>
        /// Sorts level columns by their integer value, with null read as 0. For example, levels 3
        /// and 1 give a positive result, so 1 comes first in ascending order. Handled is set only
        /// after both values convert, so a conversion error falls back to the grid's default sort.
        /// </summary>
        private void gridViewReport_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            var view = sender as GridView;
            if (view == null)
                return;

            try
            {
                if (e.Column.FieldName == "RiskLevel" ||
                    e.Column.FieldName == "LOFLevel" ||
                    e.Column.FieldName == "COFLevel")
                {
                    int value1 = 0;
                    int value2 = 0;

                    var cellValue1 = view.GetListSourceRowCellValue(e.ListSourceRowIndex1, e.Column.FieldName);
                    if (cellValue1 != null)
                    {
                        value1 = Convert.ToInt32(cellValue1);
                    }

                    var cellValue2 = view.GetListSourceRowCellValue(e.ListSourceRowIndex2, e.Column.FieldName);
                    if (cellValue2 != null)
                    {
                        value2 = Convert.ToInt32(cellValue2);
                    }

                    e.Handled = true;
                    e.Result = Comparer.Default.Compare(value1, value2);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Copies the grid view's contents using WinControl.CopyGridView.
        /// </summary>
        private void btnCopy_Click(object sender, EventArgs e)
        {
            WinControl.CopyGridView(this.gridViewReport, false);
        }

        /// <summary>
        /// Deletes the focused R&amp;R plan after a Yes answer and marks the form dirty, so closing
        /// asks to save.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (m_bReadOnlyMode)
                return;

            if (m_nType != DetailReportType.RehabResult)
                return;

            var pRow = gridViewReport.GetFocusedRow();
            if (pRow == null)
                return;

            var pRow2 = gridViewReport.GetFocusedRow() as RehabPlan;
            if (pRow2 == null)
                return;

            // Only Yes deletes; No and Cancel both leave the list unchanged.
            var dialogResult = MessageBox.Show("Do you want to delete the R&R plan on " + pRow2.AssetId + "?", "R&R", MessageBoxButtons.YesNoCancel);
            if (dialogResult != DialogResult.Yes)
                return;

            if (m_object != null)
            {
                // The row is removed from the full list and, when the grid shows a filtered copy,
                // from that copy too. When the grid is bound to m_object itself, one Remove is
                // enough, which is why the two list references are compared.
                var list = (List<RehabPlan>)m_object;
                list.Remove(pRow2);
                var pGridList = gridReport.DataSource as List<RehabPlan>;
                if (pGridList != null && pGridList != list)
                    pGridList.Remove(pRow2);
                gridViewReport.RefreshData();
                m_bDirty = true;
            }
        }

        /// <summary>
        /// Any cell change in an editable R&amp;R report marks the form dirty.
        /// </summary>
        private void gridViewReport_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            if (m_bReadOnlyMode)
                return;

            if (m_nType != DetailReportType.RehabResult)
                return;

            m_bDirty = true;
        }

        /// <summary>
        /// Asks to save only for an editable, dirty R&amp;R report that has rehab info. Yes saves
        /// and cancels the close if the save fails, so edits stay open; Cancel keeps the form open;
        /// No closes without saving.
        /// </summary>
        private void frmAssetDetailReport_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_bReadOnlyMode)
                return;

            if (m_nType != DetailReportType.RehabResult)
                return;

            if (!m_bDirty)
                return;

            if (m_pRehabInfo == null)
                return;

            var dialogResult = MessageBox.Show("Do you want to save R&R data to DB?", "R&R", MessageBoxButtons.YesNoCancel);
            if (dialogResult == DialogResult.Yes)
            {
                if (!AssetService.GetInstance().SaveRehabInfoToDB(m_nAssetType, m_pRehabInfo))
                    e.Cancel = true;
            }
            else if (dialogResult == DialogResult.Cancel)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Does the same as the risk branch of btnMap_Click. It casts m_object to a risk result
        /// list, so on other report types the cast fails and the exception is shown as a message.
        /// </summary>
        private async void btnRiskMap_ButtonClick(object sender, EventArgs e)
        {
            if (m_bReadOnlyMode)
                return;

            base.UseWaitCursor = true; // Show a wait cursor and possibly disable additional user interaction

            try
            {
                {
                    if (await AssetModule.UpdateRiskDataAsync((List<RiskResult>)m_object, 0 /* LOF + COF*/, m_nAssetType))
                    {
                        await AssetModule.ColorCodeRiskAsync(AssetService.GetInstance().AssetRegInfo.IsWater(),
                                                        0, /* LOF + COF*/
                                                        m_nAssetType);
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Critical);
            }

            base.UseWaitCursor = false; // Done so now turn off the wait cursor
        }

        private async void mnuRiskColorCodeLOF_Click(object sender, EventArgs e)
        {
            if (m_bReadOnlyMode)
                return;

            base.UseWaitCursor = true; // Show a wait cursor and possibly disable additional user interaction

            try
            {
                {
                    // The code 1 colors by LOF only, for both the layer update and the color
                    // coding.
                    if (await AssetModule.UpdateRiskDataAsync((List<RiskResult>)m_object, 1 /* LOF */, m_nAssetType))
                    {
                        await AssetModule.ColorCodeRiskAsync(AssetService.GetInstance().AssetRegInfo.IsWater(),
                                                        1, /* LOF */
                                                        m_nAssetType);
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Critical);
            }

            base.UseWaitCursor = false; // Done so now turn off the wait cursor
        }

        private async void mnuRiskColorCodeCOF_Click(object sender, EventArgs e)
        {
            if (m_bReadOnlyMode)
                return;

            base.UseWaitCursor = true; // Show a wait cursor and possibly disable additional user interaction

            try
            {
                {
                    // The code 2 colors by COF only.
                    if (await AssetModule.UpdateRiskDataAsync((List<RiskResult>)m_object, 2 /* COF */, m_nAssetType))
                    {
                        await AssetModule.ColorCodeRiskAsync(AssetService.GetInstance().AssetRegInfo.IsWater(),
                                                        2, /* COF */
                                                        m_nAssetType);
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Critical);
            }

            base.UseWaitCursor = false; // Done so now turn off the wait cursor
        }

        /// <summary>
        /// Resets the pipe layer for water networks and the conduit layer otherwise. The reset is
        /// started without awaiting, so the handler returns before it finishes.
        /// </summary>
        private void mnuRiskResetMap_Click(object sender, EventArgs e)
        {
            if (m_bReadOnlyMode)
                return;

            if (AssetService.GetInstance().AssetRegInfo.IsWater())
                MappingTool.ResetMapAsync((int)WaterAssetType.Pipe);
            else
                MappingTool.ResetMapAsync((int)SewerAssetType.Conduit);
        }

        /// <summary>
        /// Creates a map display of the LOF or COF "Score" field. It uses the report's data name,
        /// or else the active analysis name for the asset type.
        /// </summary>
        private async void btnDrawCOFLOF_Click(object sender, EventArgs e)
        {
            if (m_bReadOnlyMode)
                return;

            if (m_nType != DetailReportType.LOFResult && m_nType != DetailReportType.COFResult)
                return;

            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            var nameType = m_nType == DetailReportType.COFResult
                ? AssetNameType.COF
                : AssetNameType.LOF;

            var dataName = m_sDataName;
            if (string.IsNullOrEmpty(dataName))
            {
                dataName = AssetService.GetInstance().GetActiveAssetAnalysisName(m_nAssetType, nameType);
            }

            // With no name from either source there is nothing to display, so an error is shown.
            if (string.IsNullOrEmpty(dataName))
            {
                ServiceModule.ShowMsg("No " + (m_nType == DetailReportType.COFResult ? "COF" : "LOF") + " result name is available.", MessageCategory.Critical);
                return;
            }

            var pMapDisplayInfo = new AssetMapDisplayInfo();
            pMapDisplayInfo.DataType = m_nType == DetailReportType.COFResult ? AssetDataType.COF : AssetDataType.LOF;
            pMapDisplayInfo.DataName = dataName;
            pMapDisplayInfo.Field = "Score";

            base.UseWaitCursor = true;
            try
            {
                await AssetModule.CreateAssetMapDisplay(pMapDisplayInfo, true);
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Critical);
            }
            finally
            {
                base.UseWaitCursor = false;
            }
        }

        /// <summary>
        /// Opens the decision path dialog for the focused R&amp;R plan. It needs rehab info, a
        /// RehabPlan row with a non-empty DecisionPath, and a successful Init of the dialog.
        /// </summary>
        private void btnPath_Click(object sender, EventArgs e)
        {
            if (m_pRehabInfo == null)
                return;

            if (m_nType != DetailReportType.RehabResult)
                return;

            var pRow = gridViewReport.GetFocusedRow();
            if (pRow == null)
                return;

            var pRehabPlan = gridViewReport.GetFocusedRow() as RehabPlan;
            if (pRehabPlan == null)
                return;

            var sPath = pRehabPlan.DecisionPath;
            if (string.IsNullOrEmpty(sPath))
                return;

            var pForm = new frmAssetRehabPath();
            if (!pForm.Init(m_pRehabInfo, pRehabPlan))
                return;

            pForm.ShowDialog(this);
        }

        /// <summary>
        /// Rebinds the full list without the selection filter. The call is not awaited, so the
        /// handler returns before the grid is rebound.
        /// </summary>
        private void btnAllRecords_Click(object sender, EventArgs e)
        {
            SetDatasourceAsync(m_object, m_pFieldDisplay, false);
        }

        /// <summary>
        /// Rebinds only the rows selected on the layer; an empty selection shows all rows.
        /// </summary>
        private void btnSelectedRecords_Click(object sender, EventArgs e)
        {
            SetDatasourceAsync(m_object, m_pFieldDisplay, true);
        }

        /// <summary>
        /// Activates the asset selection tool in ArcGIS Pro and uses Win32 EnableWindow to
        /// re-enable input on the ArcGIS Pro main window, so the user can select on the map while
        /// this form is open.
        /// </summary>
        private void btnSelect_Click(object sender, EventArgs e)
        {
            ProApp.SetCurrentToolAsync("CyneTra_ArcGISProUI_ToolsAssetAddSelection");
            var hWndArcGISPro = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
            WinAPI.EnableWindow(hWndArcGISPro, true);

            // Subscribes only once; later clicks reuse the same token, which FormClosed releases.
            if (m_pSelectionToken == null)
                m_pSelectionToken = MapSelectionChangedEvent.Subscribe(OnMapSelectionChanged, false);
        }
        /// <summary>
        /// Every map selection change rebinds the grid to the new selection; exceptions from
        /// starting the rebind are dropped.
        /// </summary>
        private void OnMapSelectionChanged(MapSelectionChangedEventArgs args)
        {
            try
            {
                SetDatasourceAsync(m_object, m_pFieldDisplay, true);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Opens the options dialog and, only if it changed the weighted LOF/COF setting, swaps the
        /// risk results and rebinds them to the current selection.
        /// </summary>
        private void btnOptions_Click(object sender, EventArgs e)
        {
            if (m_bReadOnlyMode)
                return;

            if (m_pRiskInfo == null)
                return;

            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // The value is taken before the dialog, so a change made in the dialog can be
            // detected.
            var bDisplayWeightedLOFCOF = pRegInfo.DisplayWeightedLOFCOF;
            var pFrm = new frmAssetOptions();
            if (!pFrm.Init(pRegInfo))
                return;

            pFrm.ShowDialog(this);
            if (bDisplayWeightedLOFCOF == pRegInfo.DisplayWeightedLOFCOF)
                return;

            if (pRegInfo.DisplayWeightedLOFCOF)
            {
                // Weighted display uses the stored risk results directly.
                m_object = m_pRiskInfo.RiskResults;
            }
            else
            {
                // Unweighted display rebuilds the LOF and COF item lists from m_pRiskInfo's lists
                // and then computes unweighted results from them.
                m_pRiskInfo.LOFItems = CyneTra.AssetModule.Risk.RiskUtl.GetLOFCOFWeightInfoList(true, m_pRiskInfo.LOFList, -1/*suspend reevaluation until user hits Apply*/);
                m_pRiskInfo.COFItems = CyneTra.AssetModule.Risk.RiskUtl.GetLOFCOFWeightInfoList(false, m_pRiskInfo.COFList, -1/*suspend reevaluation until user hits Apply*/);
                m_object = m_pRiskInfo.GetUnweightedResults();
            }

            SetDatasourceAsync(m_object, m_pFieldDisplay, true);
        }
    }
}
