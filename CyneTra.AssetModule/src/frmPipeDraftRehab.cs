/*
 * Loads the draft rehab results of one inspection from a JSON file, shows them in a read-only grid
 * and links each row to the map and to HoloView. Init has to run after construction: it fixes the
 * inspection name and asset type that every later handler reads, sets up the toolbar and grid,
 * then loads the file into m_pDraftRehabs. That list holds the full report. The All Records
 * button, the Selected Records button and the map-selection subscription only change
 * grid.DataSource between it and filtered copies. The column-header menu adds footer statistics,
 * and Sum, Min, Max and Average appear only for numeric columns. Draw Draft runs on the background
 * worker of a progress form and proceeds only for pipe reports.
 */
using DevExpress.Data;
using DevExpress.Utils.Menu;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping.Events;


namespace CyneTra.AssetModule
{
    public partial class frmPipeDraftRehab : Form
    {
        /// <summary>
        /// Asset type codes passed to the asset service. Any value other than ManholeAssetTypeID
        /// gets the caption "Pipe" and uses the pipe branches in zoom and HoloView. Only
        /// PipeAssetTypeID shows the Draw Draft button.
        /// </summary>
        private const int PipeAssetTypeID = 8;
        private const int ManholeAssetTypeID = 0;

        public string InspectionName
        {
            get { return m_sInspectionName; }
        }

        public int AssetType
        {
            get { return m_nAssetType; }
        }

        private string m_sInspectionName = string.Empty;
        /// <summary>
        /// Defaults to pipe, matching the single-argument Init overload.
        /// </summary>
        private int m_nAssetType = PipeAssetTypeID;
        /// <summary>
        /// The complete deserialized report. The fallback in LoadDraftRehabData keeps it non-null,
        /// and the filtered views are built from it without changing it.
        /// </summary>
        private List<DraftRehabResult> m_pDraftRehabs = new List<DraftRehabResult>();

        public frmPipeDraftRehab()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Treats the report as a pipe report.
        /// </summary>
        public bool Init(string sInspectionName)
        {
            return Init(sInspectionName, PipeAssetTypeID);
        }

        /// <summary>
        /// Returns false when the trimmed name is empty or when the report file is missing or
        /// unreadable. An empty report still returns true. For example, "  MH-12 " with type 0
        /// becomes "MH-12" and the title "Manhole Draft Rehab - MH-12".
        /// </summary>
        public bool Init(string sInspectionName, int nAssetType)
        {
            m_sInspectionName = (sInspectionName ?? string.Empty).Trim();
            m_nAssetType = nAssetType;

            if (string.IsNullOrEmpty(m_sInspectionName))
            {
                MessageBox.Show("Inspection name is empty.", "Draft Rehab");
                return false;
            }

            this.Text = GetAssetTypeCaption() + " Draft Rehab - " + m_sInspectionName;
            ConfigureToolbar();
            ConfigureReportGrid();
            return LoadDraftRehabData();
        }

        /// <summary>
        /// A missing data folder gives an empty path, so the not-found message then shows a blank
        /// path. If reading or parsing throws, the grid is left unbound and false is returned. JSON
        /// that deserializes to null becomes an empty list.
        /// </summary>
        private bool LoadDraftRehabData()
        {
            string sFilePath = GetDraftRehabFilePath();
            if (string.IsNullOrEmpty(sFilePath) || !File.Exists(sFilePath))
            {
                MessageBox.Show("Could not find draft rehab report file:\n" + sFilePath, "Draft Rehab");
                return false;
            }

            try
            {
                string sJson = File.ReadAllText(sFilePath);
                m_pDraftRehabs = JsonConvert.DeserializeObject<List<DraftRehabResult>>(sJson) ?? new List<DraftRehabResult>();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not read draft rehab report file.\n" + ex.Message, "Draft Rehab");
                return false;
            }

            grid.DataSource = m_pDraftRehabs;
            gridMaster.RefreshData();

            // An empty report is not treated as a failure. It only shows an information message,
            // and the form can still open with an empty grid.
            if (m_pDraftRehabs.Count < 1)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Draft rehab report is empty.", Core.Common.MessageCategory.Information);
            }

            return true;
        }

        /// <summary>
        /// Builds &lt;asset data folder&gt;\DraftRehab\&lt;inspection name&gt;.json. For example,
        /// the inspection "North 01" maps to ...\DraftRehab\North 01.json. The name goes in
        /// unchanged after the trim done in Init.
        /// </summary>
        private string GetDraftRehabFilePath()
        {
            string sDataFolder = CyneTra.Application.AssetService.GetInstance().GetAssetDataPath(m_nAssetType, true);
            if (string.IsNullOrEmpty(sDataFolder))
            {
                return string.Empty;
            }

            return Path.Combine(sDataFolder, "DraftRehab", m_sInspectionName + ".json");
        }

        private string GetAssetTypeCaption()
        {
            // Any type code other than the manhole code is captioned as a pipe.
            return m_nAssetType == ManholeAssetTypeID ? "Manhole" : "Pipe";
        }

        /// <summary>
        /// Hides the Draw Draft button and the separator before it for every type except pipes, so
        /// no stray separator is left on the toolbar.
        /// </summary>
        private void ConfigureToolbar()
        {
            bool bPipeDraftRehab = m_nAssetType == PipeAssetTypeID;
            btnDrawDraft.Visible = bPipeDraftRehab;
            toolStripSeparator3.Visible = bPipeDraftRehab;
        }

        /// <summary>
        /// Makes the grid read-only with whole-row multi-selection. The footer starts hidden and
        /// turns on once a statistic is chosen from the column menu. The popup handler is attached
        /// here in code, so the statistics menu exists only after Init.
        /// </summary>
        private void ConfigureReportGrid()
        {
            gridMaster.OptionsBehavior.Editable = false;
            gridMaster.OptionsSelection.MultiSelect = true;
            gridMaster.OptionsSelection.MultiSelectMode = GridMultiSelectMode.RowSelect;

            gridMaster.OptionsView.ColumnAutoWidth = false;
            gridMaster.OptionsView.ShowFooter = false;
            gridMaster.OptionsView.ShowGroupPanel = true;

            gridMaster.PopupMenuShowing += gridMaster_PopupMenuShowing;
        }

        /// <summary>
        /// Adds a visible, read-only column. A non-empty sFormat such as "N2" also makes the
        /// display format numeric.
        /// </summary>
        private void AddColumn(string sFieldName, string sCaption, int nWidth, string sFormat = "")
        {
            GridColumn pColumn = gridMaster.Columns.AddVisible(sFieldName, sCaption);
            pColumn.Width = nWidth;
            pColumn.OptionsColumn.AllowEdit = false;

            if (!string.IsNullOrEmpty(sFormat))
            {
                pColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                pColumn.DisplayFormat.FormatString = sFormat;
            }
        }

        private void frmInspection_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void frmPipeInspection_Load(object sender, EventArgs e)
        {
        }

        private void frmPipeInspection_Shown(object sender, EventArgs e)
        {
            // Runs after the data is bound and the form is laid out, so the widths fit the loaded
            // content rather than the designer widths.
            gridMaster.BestFitColumns();
        }

        private void frmPipeInspection_KeyUp(object sender, KeyEventArgs e)
        {
            // KeyPreview is set on the form, so Escape closes it even while the grid has focus.
            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
            }
        }

        private void grid_ViewRegistered(object sender, DevExpress.XtraGrid.ViewOperationEventArgs e)
        {
        }

        private void gridMaster_MasterRowEmpty(object sender, MasterRowEmptyEventArgs e)
        {
            // Reporting every row as empty, together with a relation count of zero, keeps expand
            // buttons and detail views off the rows.
            e.IsEmpty = true;
        }

        private void gridMaster_MasterRowExpanded(object sender, CustomMasterRowEventArgs e)
        {
        }

        private void gridMaster_MasterRowGetChildList(object sender, MasterRowGetChildListEventArgs e)
        {
        }

        private void gridMaster_MasterRowGetRelationName(object sender, MasterRowGetRelationNameEventArgs e)
        {
        }

        private void gridMaster_MasterRowGetRelationCount(object sender, MasterRowGetRelationCountEventArgs e)
        {
            e.RelationCount = 0;
        }

        private void gridMaster_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void gridMaster_ColumnPositionChanged(object sender, EventArgs e)
        {
        }

        private void gridMaster_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
        }

        /// <summary>
        /// Acts only on right-clicks over a column header; every other menu is left unchanged. None
        /// and Count are offered for any column, and the numeric statistics only when
        /// SupportsNumericStatistics accepts the column type.
        /// </summary>
        private void gridMaster_PopupMenuShowing(object sender, PopupMenuShowingEventArgs e)
        {
            if (e.MenuType != GridMenuType.Column ||
                e.HitInfo == null ||
                e.HitInfo.HitTest != GridHitTest.Column ||
                e.HitInfo.Column == null ||
                e.Menu == null)
            {
                return;
            }

            var pColumn = e.HitInfo.Column;

            var pStatisticsMenu = new DXSubMenuItem("Field Statistics") { BeginGroup = true };

            pStatisticsMenu.Items.Add(CreateSummaryMenuItem("None", pColumn, SummaryItemType.None));
            pStatisticsMenu.Items.Add(CreateSummaryMenuItem("Count", pColumn, SummaryItemType.Count));

            if (SupportsNumericStatistics(pColumn))
            {
                pStatisticsMenu.Items.Add(CreateSummaryMenuItem("Sum", pColumn, SummaryItemType.Sum));
                pStatisticsMenu.Items.Add(CreateSummaryMenuItem("Min", pColumn, SummaryItemType.Min));
                pStatisticsMenu.Items.Add(CreateSummaryMenuItem("Max", pColumn, SummaryItemType.Max));
                pStatisticsMenu.Items.Add(CreateSummaryMenuItem("Average", pColumn, SummaryItemType.Average));
            }

            // Places the submenu before the built-in column-chooser item when the menu has one,
            // otherwise at the end of the menu.
            int nColumnsIndex = e.Menu.Items.IndexOf(e.Menu.Find(DevExpress.XtraGrid.Localization.GridStringId.MenuColumnColumns));

            if (nColumnsIndex >= 0) e.Menu.Items.Insert(nColumnsIndex, pStatisticsMenu);
            else e.Menu.Items.Add(pStatisticsMenu);
        }

        /// <summary>
        /// The item is checked when the column's current summary type equals nSummaryType. A column
        /// with no summary therefore shows None as checked. The lambda captures the column and the
        /// type, so a click applies exactly that pair.
        /// </summary>
        private DXMenuCheckItem CreateSummaryMenuItem(string sCaption,GridColumn pColumn,SummaryItemType nSummaryType)
        {
            bool bChecked = pColumn.SummaryItem != null && pColumn.SummaryItem.SummaryType == nSummaryType;

            return new DXMenuCheckItem(
                sCaption,
                bChecked,
                null,
                (sender, e) => ApplyColumnSummary(pColumn, nSummaryType));
        }

        /// <summary>
        /// Rejects numeric statistics on non-numeric columns, which covers callers that bypass the
        /// menu filter. Refreshing at the end recomputes the footer values.
        /// </summary>
        private void ApplyColumnSummary(GridColumn pColumn,SummaryItemType nSummaryType)
        {
            if (pColumn == null)
                return;

            if (RequiresNumericField(nSummaryType) && !SupportsNumericStatistics(pColumn))
            {
                CyneTra.Application.ServiceModule.ShowMsg(
                    "This statistic is only available for numeric fields.",
                    Core.Common.MessageCategory.Information);

                return;
            }

            if (nSummaryType == SummaryItemType.None)
            {
                pColumn.SummaryItem.SummaryType = SummaryItemType.None;
                pColumn.SummaryItem.DisplayFormat = string.Empty;

                // Clearing one column keeps the footer only if some other column still has an
                // active summary. Otherwise an empty footer row would remain.
                gridMaster.OptionsView.ShowFooter = HasVisibleSummariesExcludingColumn(pColumn);
            }
            else
            {
                // Columns without a FieldName fall back to their Name, the same rule
                // GetColumnDataType uses.
                pColumn.SummaryItem.FieldName = string.IsNullOrEmpty(pColumn.FieldName) ? pColumn.Name : pColumn.FieldName;
                pColumn.SummaryItem.SummaryType = nSummaryType;
                pColumn.SummaryItem.DisplayFormat = GetSummaryDisplayFormat(pColumn, nSummaryType);

                gridMaster.OptionsView.ShowFooter = true;
            }

            gridMaster.RefreshData();
        }

        /// <summary>
        /// Counts a column as summarized when its summary type is anything other than None.
        /// </summary>
        private bool HasVisibleSummariesExcludingColumn(GridColumn pExcludedColumn)
        {
            return gridMaster.Columns.Any(p =>
                p != pExcludedColumn &&
                p.SummaryItem != null &&
                p.SummaryItem.SummaryType != SummaryItemType.None);
        }

        private bool SupportsNumericStatistics(GridColumn pColumn)
        {
            Type pType = GetColumnDataType(pColumn);
            // Enums are excluded here because Type.GetTypeCode of an enum returns the code of its
            // underlying integer, which would otherwise pass the switch below.
            if (pType == null || pType.IsEnum)
                return false;

            // For example, Cost shown as "N2" passes if its property is double or decimal, while
            // AssetID, a string, returns false.
            switch (Type.GetTypeCode(pType))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Count and None need no numeric data, so Count stays available on text columns.
        /// </summary>
        private bool RequiresNumericField(SummaryItemType nSummaryType)
        {
            return nSummaryType == SummaryItemType.Sum ||
                   nSummaryType == SummaryItemType.Average ||
                   nSummaryType == SummaryItemType.Min ||
                   nSummaryType == SummaryItemType.Max;
        }

        /// <summary>
        /// Prefers the property type on DraftRehabResult found by reflection, unwrapping nullables,
        /// so a double? property counts as double. Columns with no matching property fall back to
        /// the grid's ColumnType.
        /// </summary>
        private Type GetColumnDataType(GridColumn pColumn)
        {
            if (pColumn == null)
                return null;

            string sFieldName = string.IsNullOrEmpty(pColumn.FieldName) ? pColumn.Name : pColumn.FieldName;

            if (!string.IsNullOrEmpty(sFieldName))
            {
                PropertyInfo pProperty = typeof(DraftRehabResult).GetProperty(sFieldName);
                if (pProperty != null)
                    return Nullable.GetUnderlyingType(pProperty.PropertyType) ?? pProperty.PropertyType;
            }

            return Nullable.GetUnderlyingType(pColumn.ColumnType) ?? pColumn.ColumnType;
        }

        /// <summary>
        /// Wraps a bare column format into a placeholder. For example, "N2" becomes "{0:N2}", so
        /// Sum gives "Sum={0:N2}". A format that already contains "{0" is used as it is. Count
        /// ignores the column format and always uses "{0:n0}".
        /// </summary>
        private string GetSummaryDisplayFormat(GridColumn pColumn,SummaryItemType nSummaryType)
        {
            string sValueFormat = "{0}";

            if (pColumn.DisplayFormat != null && !string.IsNullOrEmpty(pColumn.DisplayFormat.FormatString))
            {
                string sFormat = pColumn.DisplayFormat.FormatString;
                sValueFormat = sFormat.Contains("{0") ? sFormat : "{0:" + sFormat + "}";
            }

            switch (nSummaryType)
            {
                case SummaryItemType.Average:
                    return "Avg=" + sValueFormat;
                case SummaryItemType.Count:
                    return "Count={0:n0}";
                case SummaryItemType.Max:
                    return "Max=" + sValueFormat;
                case SummaryItemType.Min:
                    return "Min=" + sValueFormat;
                case SummaryItemType.Sum:
                    return "Sum=" + sValueFormat;
                default:
                    return sValueFormat;
            }
        }

        /// <summary>
        /// Activates the selection map tool by its ID and enables the ArcGIS Pro main window so it
        /// takes input. Then each map selection change refilters the grid through
        /// OnMapSelectionChanged. Every click subscribes again.
        /// </summary>
        private void btnSelect_Click(object sender, EventArgs e)
        {
            FrameworkApplication.SetCurrentToolAsync("CyneTra_ArcGISProUI_ToolsAssetAddSelection");

            var hWnd = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;

            WinAPI.EnableWindow(hWnd, true);

            MapSelectionChangedEvent.Subscribe(OnMapSelectionChanged, false);
        }

        private void btnAllRecords_Click(object sender, EventArgs e)
        {
            // Rebinds the full report and clears any grid filter, undoing both the selection
            // filter and filters set by the user.
            grid.DataSource = m_pDraftRehabs;
            gridMaster.ActiveFilterString = string.Empty;
            gridMaster.RefreshData();
        }

        private async void btnSelectedRecords_Click(object sender, EventArgs e)
        {
            await SetSelectedRecordsAsync();
        }

        private async void btnZoom_ClickAsync(object sender, EventArgs e)
        {
            // Uses the focused row, not the multi-selection. Rows without an AssetID are ignored.
            var pRehab = gridMaster.GetFocusedRow() as DraftRehabResult;
            if (pRehab == null || string.IsNullOrEmpty(pRehab.AssetID))
                return;

            // Manholes go through the generic asset lookup, and every other type goes through the
            // pipe lookup.
            ArcGIS.Core.Data.Feature pFeature = m_nAssetType == ManholeAssetTypeID
                ? await AssetModule.SelectAssetByID(ManholeAssetTypeID, pRehab.AssetID, true, true)
                : await AssetModule.SelectPipeByID(pRehab.AssetID, true, true);

            // The property pane is filled only when the lookup returned a feature. Its layer name
            // comes from the asset registry for this asset type.
            if (pFeature != null)
            {
                string sLayerName = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.GetLayerName(m_nAssetType);

                await DocWinProperty.Instance.ReadAssetData(m_nAssetType, pRehab.AssetID, pFeature, sLayerName);
            }
        }

        /// <summary>
        /// Finds the inspection in the named inspection set by InspectionID and, when the row has
        /// an AssetID, by a case-insensitive asset ID match. A row without an AssetID matches any
        /// asset with that InspectionID.
        /// </summary>
        private async void btnHoloView_Click(object sender, EventArgs e)
        {
            DraftRehabResult pRehab = gridMaster.GetFocusedRow() as DraftRehabResult;
            if (pRehab == null)
                return;

            if (m_nAssetType == ManholeAssetTypeID)
            {
                ManholeInspectionInfo pManholeInspectionInfo = CyneTra.Application.AssetService.GetInstance().GetManholeInspectionInfo(m_sInspectionName);
                ManholeInspection pInspection = pManholeInspectionInfo?.Inspections?.FirstOrDefault(p =>
                    p.InspectionID == pRehab.InspectionID &&
                    (string.IsNullOrEmpty(pRehab.AssetID) || string.Equals(p.AssetId, pRehab.AssetID, StringComparison.OrdinalIgnoreCase)));

                if (pInspection == null)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Could not find inspection " + pRehab.InspectionID + " for draft rehab row.", Core.Common.MessageCategory.Information);
                    return;
                }

                // Manhole HoloView gets the rows of the focused asset's draft rehabs that belong
                // to the same inspection, so all of its rehabs are drawn together rather than just
                // the focused row.
                var pManholeHoloViewInfo = new HoloViewInfo(pInspection, null, true, 0, false);
                pManholeHoloViewInfo.ManholeDraftRehabs = GetManholeDraftRehabsForHoloView(pRehab);

                CyneTra.Application.ServiceModule.DrawInspection(pManholeHoloViewInfo);
                return;
            }

            PipeInspectionInfo pPipeInspectionInfo = CyneTra.Application.AssetService.GetInstance().GetPipeInspectionInfo(m_sInspectionName);
            Inspection pPipeInspection = pPipeInspectionInfo?.Inspections?.FirstOrDefault(p =>
                p.InspectionID == pRehab.InspectionID &&
                (string.IsNullOrEmpty(pRehab.AssetID) || string.Equals(p.PipeID, pRehab.AssetID, StringComparison.OrdinalIgnoreCase)));

            if (pPipeInspection == null)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find inspection " + pRehab.InspectionID + " for draft rehab row.", Core.Common.MessageCategory.Information);
                return;
            }

            // Load fault view data
            pPipeInspection.SortConditions();

            // The conditions are sorted just above, before the fault view is built from them.
            FaultViewPipe pFaultViewPipe = await frmPipeInspection.CreateHoloViewPipeInfoAsync(pPipeInspection);

            // Init HoloView
            var pHoloViewInfo = new HoloViewInfo(pPipeInspection, pFaultViewPipe, true, 0, true);

            CyneTra.Application.ServiceModule.DrawInspection(pHoloViewInfo);
        }

        /// <summary>
        /// Keeps rows with the same AssetID, compared case-insensitively, and the same inspection,
        /// ordered by Distance and then by method name. For example, rows at 12.5 and 3.0 come back
        /// as 3.0 first.
        /// </summary>
        private List<DraftRehabResult> GetManholeDraftRehabsForHoloView(DraftRehabResult pFocusedRehab)
        {
            if (pFocusedRehab == null || m_pDraftRehabs == null)
                return new List<DraftRehabResult>();

            return m_pDraftRehabs
                .Where(p => p != null &&
                            string.Equals(p.AssetID, pFocusedRehab.AssetID, StringComparison.OrdinalIgnoreCase) &&
                            IsSameDraftRehabInspection(p, pFocusedRehab))
                .OrderBy(p => p.Distance)
                .ThenBy(p => p.DraftRehabMethod)
                .ToList();
        }

        /// <summary>
        /// A focused row with InspectionID zero or less matches every candidate. Otherwise the
        /// candidate matches when its own InspectionID is equal or its InspectionIDs list contains
        /// it. For example, focused 42 and a candidate with 7 and "7, 42" gives true.
        /// </summary>
        private static bool IsSameDraftRehabInspection(DraftRehabResult pCandidate, DraftRehabResult pFocusedRehab)
        {
            if (pCandidate == null || pFocusedRehab == null)
                return false;

            if (pFocusedRehab.InspectionID <= 0)
                return true;

            if (pCandidate.InspectionID == pFocusedRehab.InspectionID)
                return true;

            return ContainsCsvNumber(pCandidate.InspectionIDs, pFocusedRehab.InspectionID);
        }

        /// <summary>
        /// Splits on commas, trims each token and skips tokens that are not numbers. For example,
        /// "3,,x, 5" with value 5 gives true. An empty list or a value of zero or less gives false.
        /// </summary>
        private static bool ContainsCsvNumber(string sValues, long nValue)
        {
            if (string.IsNullOrWhiteSpace(sValues) || nValue <= 0)
                return false;

            foreach (string sToken in sValues.Split(','))
            {
                long nToken;
                if (long.TryParse(sToken.Trim(), out nToken) && nToken == nValue)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Only shows an information message for this report type.
        /// </summary>
        private void btnHeatMap_Click(object sender, EventArgs e)
        {
            CyneTra.Application.ServiceModule.ShowMsg("Heat map is not available for draft rehab reports.", Core.Common.MessageCategory.Information);
        }

        /// <summary>
        /// Does nothing for an empty report. DoWork is attached before Init, and the progress form
        /// is shown without blocking only if its Init succeeds.
        /// </summary>
        private void btnDrawDraft_Click(object sender, EventArgs e)
        {
            if (m_pDraftRehabs == null || m_pDraftRehabs.Count < 1)
                return;

            ProgressStatusInfo pProgressStatusInfo = new ProgressStatusInfo("Draw Rehab Status");

            frmCreateProgressStatus pfrmStatus = new frmCreateProgressStatus();

            pfrmStatus.BackgroundWorker.DoWork += DoWorkDrawDraftRehab;

            if (!pfrmStatus.Init(pProgressStatusInfo, true)) return;

            pfrmStatus.Show();
        }

        /// <summary>
        /// With no map selection, the grid goes empty rather than back to the full report.
        /// Otherwise it shows a filtered copy, and rows without an AssetID never appear.
        /// </summary>
        private async Task SetSelectedRecordsAsync()
        {
            HashSet<string> pSelectedIDSet = await GISTools.GetSelectedAssetIDSet(m_nAssetType);

            if (pSelectedIDSet == null || pSelectedIDSet.Count < 1)
            {
                grid.DataSource = new List<DraftRehabResult>();
                gridMaster.RefreshData();
                return;
            }

            grid.DataSource = m_pDraftRehabs.Where(p =>
                !string.IsNullOrEmpty(p.AssetID) && pSelectedIDSet.Contains(p.AssetID)).ToList();

            gridMaster.RefreshData();
        }

        /// <summary>
        /// Exceptions from the refilter are swallowed, so a failed lookup leaves the current grid
        /// contents in place.
        /// </summary>
        private async void OnMapSelectionChanged(MapSelectionChangedEventArgs args)
        {
            try
            {
                await SetSelectedRecordsAsync();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on the progress form's worker. Non-pipe reports stop here with a message.
        /// </summary>
        private void DoWorkDrawDraftRehab(object sender, DoWorkEventArgs e)
        {
            if (m_nAssetType != PipeAssetTypeID)
            {
                CyneTra.Application.ServiceModule.ShowMsg(
                    "Drawing draft rehab on the map is only available for pipe draft rehab reports.",
                    Core.Common.MessageCategory.Information);
                return;
            }

            if (sender is BackgroundWorker worker)
            {
                // Uses the StatusInfo of the progress form singleton and links it to this worker
                // and its event args, so the drawing task can report progress through them.
                ProgressStatusInfo pProgressStatusInfo = frmCreateProgressStatus.GetInstance().StatusInfo;
                pProgressStatusInfo.Worker = worker;
                pProgressStatusInfo.WorkEventArgs = e;
                pProgressStatusInfo.Message = "Populating draft rehab on the map ...";

                PipeInspectionInfo pPipeInspectionInfo = CyneTra.Application.AssetService.GetInstance().GetPipeInspectionInfo(m_sInspectionName);
                if (pPipeInspectionInfo?.Inspections == null || pPipeInspectionInfo.Inspections.Count < 1)
                {
                    CyneTra.Application.ServiceModule.ShowMsg(
                        "Could not find inspection data for " + m_sInspectionName + ".",
                        Core.Common.MessageCategory.Information);
                    return;
                }

                frmPipeInspection pfrmPipeInspection = new frmPipeInspection();
                Task pTask = pfrmPipeInspection.CreateDraftRehabsAsync(
                    m_sInspectionName,
                    pPipeInspectionInfo.Inspections,
                    pProgressStatusInfo);

                // Waits in 100 ms steps and pumps Windows messages between waits until the task
                // finishes. If the task faults, Wait throws an AggregateException.
                while (!pTask.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }
        }
    }
}
