/*
 * Shows a list of ProjectContainer objects in a DevExpress master-detail grid. Each expanded
 * project opens two detail views: its CIP rehab plans and its eligible pipe IDs. Init must run
 * after construction; it binds the list, formats columns and attaches the find-filter, column-menu
 * and paste handlers. Focusing a detail row stores the plan or pipe ID in m_pRehabPlan or
 * m_sEligiblePipeID and flashes the asset on the active map. The toolbar buttons then read that
 * state to edit m_pDatasource in place. After each such edit, RecalculateProjectStatistics
 * recomputes project figures through AssetModule and reapplies the column formats, which depend on
 * the current risk-weighting setting.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.Data;
using DevExpress.Utils.Menu;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.Rehab;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Report
{
    public partial class frmProjectGroupReport : Form
    {
        #region Data Properties
        /// <summary>
        /// The list bound to the grid and edited in place by the toolbar handlers;
        /// gridViewData_CustomRowFilter indexes it directly by list-source row, so its order is the
        /// grid's source order.
        /// </summary>
        private List<ProjectContainer> m_pDatasource;
        #endregion
        #region Form Controls
        /// <summary>
        /// Designer-created controls; the toolbar buttons get their Click handlers in
        /// InitializeComponent.
        /// </summary>
        private ToolStrip toolStrip1;
        private ToolStripButton btnZoom;
        private ToolStripButton btnMap;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton btnOptions;
        private DevExpress.XtraGrid.GridControl grid;
        private GridView gridViewData;
        #endregion 
        private ToolStripButton btnMove;
        private ToolStripSeparator toolSeperator;
        private ToolStripButton btnRemoveRehab;
        private ToolStripButton btnAddPipe;
        private ToolStripButton btnRemoveProject;

        #region Utility Functions
        /// <summary>
        /// Reads only the Text format, so an empty clipboard or non-text content reads as an empty
        /// string; the setter hands the value to the clipboard as a data object.
        /// </summary>
        private string ClipboardData
        {
            get
            {
                IDataObject iData = Clipboard.GetDataObject();
                if (iData == null)
                    return "";
                if (iData.GetDataPresent(DataFormats.Text))
                    return (string)iData.GetData(DataFormats.Text);
                return "";
            }
            set
            {
                Clipboard.SetDataObject(value);
            }
        }
        #endregion
        #region Private Properties 
        /// <summary>
        /// Plan focused in a CIP detail view; set by childView_FocusedRowChanged, cleared on every
        /// master-row expand and project removal, and read by btnRemoveRehab_Click.
        /// </summary>
        private RehabPlan m_pRehabPlan = null;
        /// <summary>
        /// Pipe ID focused in an eligible-pipes detail view; set by childViewPipe_FocusedRowChanged
        /// and read by btnAddPipe_Click.
        /// </summary>
        private string m_sEligiblePipeID = "";

        #endregion

        public frmProjectGroupReport()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Trims the name into the caption, e.g. " North " gives "Report - Projects (North)"; null,
        /// empty or whitespace gives "Report - Projects".
        /// </summary>
        private static string FormatReportTitle(string sReportName)
        {
            if (string.IsNullOrWhiteSpace(sReportName))
                return "Report - Projects";
            return "Report - Projects (" + sReportName.Trim() + ")";
        }
        /// <summary>
        /// Binds the list and sets up the main view; ForceInitialize must come before the column
        /// edits because it creates the columns from the bound items. Each call adds the event
        /// subscriptions below again. Returns true on every path shown.
        /// </summary>
        public bool Init(List<ProjectContainer> pDatasource, string sReportName = "")
        {
            m_pDatasource = pDatasource;
            Text = FormatReportTitle(sReportName);
             grid.DataSource = m_pDatasource;
            grid.ForceInitialize();
            // Columns 2 and 3 are addressed by position, so the result depends on the order in
            // which the grid generates columns; both show two decimals, e.g. 1234.5 displays as
            // 1,234.50.
            gridViewData.Columns[2].DisplayFormat.FormatType =
                    DevExpress.Utils.FormatType.Numeric;
            gridViewData.Columns[2].DisplayFormat.FormatString = "n2";
            gridViewData.Columns[3].DisplayFormat.FormatType =
                    DevExpress.Utils.FormatType.Numeric;
            gridViewData.Columns[3].DisplayFormat.FormatString = "n2";
            if (gridViewData.Columns["MinimumRiskLevel"] != null)
            {
                gridViewData.Columns["MinimumRiskLevel"].Caption = "Minimum Risk Level";
            }
            if (gridViewData.Columns["MaximumRiskLevel"] != null)
            {
                gridViewData.Columns["MaximumRiskLevel"].Caption = "Maximum Risk Level";
            }
            // Places the minimum column in the maximum's slot and pushes the maximum one to the
            // right, so Min sits just before Max; with Max at visible index 5, Min becomes 5 and
            // Max 6.
            if (gridViewData.Columns["MinimumRiskLevel"] != null && gridViewData.Columns["MaximumRiskLevel"] != null)
            {
                int nIndex = gridViewData.Columns["MaximumRiskLevel"].VisibleIndex;
                gridViewData.Columns["MinimumRiskLevel"].VisibleIndex = nIndex;
                gridViewData.Columns["MaximumRiskLevel"].VisibleIndex = nIndex + 1;
            }
            // Runs after the positional formats, so the named Length and Cost formats and the risk
            // captions set there take precedence.
            ApplyProjectGridColumnSettings(gridViewData);
            gridViewData.OptionsSelection.MultiSelect = true;
            // Cell-block selection plus copying without headers gives plain tab- and
            // line-separated text, the same shape grid_ProcessGridKey pastes back.
            gridViewData.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
            gridViewData.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewData.PopupMenuShowing += gridViewData_PopupMenuShowing;
            gridViewData.ColumnFilterChanged += gridViewData_ColumnFilterChanged;
            gridViewData.CustomRowFilter += gridViewData_CustomRowFilter;
            grid.ProcessGridKey += grid_ProcessGridKey;

            return true;
        }

        /// <summary>
        /// Copies the master find text into every open detail view, then RefreshData reruns
        /// gridViewData_CustomRowFilter so rows that match only in their details are checked again.
        /// </summary>
        private void gridViewData_ColumnFilterChanged(object sender, EventArgs e)
        {
            SyncExpandedDetailFindFilter();
            gridViewData.RefreshData();
        }

        /// <summary>
        /// Forces a master row visible when the find text occurs in any of its CIP plans or
        /// eligible pipe IDs, even if no master column matches. It only ever turns rows on; when
        /// nothing matches, e.Handled stays false and the grid's own filtering decides. For
        /// example, the text "P-12" keeps a project whose EligiblePipes holds "P-120".
        /// </summary>
        private void gridViewData_CustomRowFilter(object sender, RowFilterEventArgs e)
        {
            string sFindText = GetViewFindText(gridViewData);
            if (string.IsNullOrWhiteSpace(sFindText))
                return;

            // The list-source index is used directly on m_pDatasource; any index outside it leaves
            // the row to the default filter.
            if (e.ListSourceRow < 0 || m_pDatasource == null)
                return;
            if (e.ListSourceRow >= m_pDatasource.Count)
                return;

            ProjectContainer pProject = m_pDatasource[e.ListSourceRow];
            if (pProject == null)
                return;

            if (ContainsMatch(pProject.CIP, sFindText) || ContainsMatch(pProject.EligiblePipes, sFindText))
            {
                e.Visible = true;
                // Handled must be set, or the grid ignores the Visible value given here.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Pushes the master find text, empty text included, into the detail views of expanded
        /// rows. Collapsed rows are skipped because they have no detail view; they receive the text
        /// later from gridViewData_MasterRowExpanded.
        /// </summary>
        private void SyncExpandedDetailFindFilter()
        {
            string sFindText = GetViewFindText(gridViewData);

            for (int nRowHandle = 0; nRowHandle < gridViewData.RowCount; nRowHandle++)
            {
                if (!gridViewData.GetMasterRowExpanded(nRowHandle))
                    continue;

                // Relation indexes 0 and 1 are the plan and pipe detail views that
                // gridViewData_MasterRowExpanded configures.
                for (int nRelationIndex = 0; nRelationIndex < 2; nRelationIndex++)
                {
                    GridView pDetailView = gridViewData.GetDetailView(nRowHandle, nRelationIndex) as GridView;
                    if (pDetailView == null)
                        continue;

                    ApplyViewFindFilter(pDetailView, sFindText);
                }
            }
        }

        /// <summary>
        /// Reads the public FindFilterText property by reflection; a null view, a view type without
        /// that property or a null value all yield an empty string, which callers treat as no
        /// search.
        /// </summary>
        private string GetViewFindText(object pView)
        {
            if (pView == null)
                return string.Empty;

            PropertyInfo pFindTextProperty = pView.GetType().GetProperty("FindFilterText", BindingFlags.Instance | BindingFlags.Public);
            if (pFindTextProperty == null)
                return string.Empty;

            return pFindTextProperty.GetValue(pView) as string ?? string.Empty;
        }

        /// <summary>
        /// Prefers a public ApplyFindFilter method and falls back to writing FindFilterText when
        /// that property is writable; if neither exists nothing happens. Null text is passed as
        /// empty, which clears the view's search.
        /// </summary>
        private void ApplyViewFindFilter(object pView, string sFindText)
        {
            if (pView == null)
                return;

            MethodInfo pApplyFindFilterMethod = pView.GetType().GetMethod("ApplyFindFilter", BindingFlags.Instance | BindingFlags.Public);
            if (pApplyFindFilterMethod != null)
            {
                pApplyFindFilterMethod.Invoke(pView, new object[] { sFindText ?? string.Empty });
                return;
            }

            PropertyInfo pFindTextProperty = pView.GetType().GetProperty("FindFilterText", BindingFlags.Instance | BindingFlags.Public);
            if (pFindTextProperty != null && pFindTextProperty.CanWrite)
            {
                pFindTextProperty.SetValue(pView, sFindText ?? string.Empty);
            }
        }

        /// <summary>
        /// Case-insensitive substring search over a sequence. String items are compared directly;
        /// any other item is matched through the ToString of each public instance property value.
        /// The search text is trimmed first, so "  abc " matches "xABCy". Null items and null
        /// values are skipped, and a null sequence or blank text returns false.
        /// </summary>
        private bool ContainsMatch<T>(IEnumerable<T> pItems, string sFindText)
        {
            if (pItems == null || string.IsNullOrWhiteSpace(sFindText))
                return false;

            string sSearchText = sFindText.Trim();
            foreach (T pItem in pItems)
            {
                if (pItem == null)
                    continue;

                if (pItem is string sItem)
                {
                    if (!string.IsNullOrEmpty(sItem) && sItem.IndexOf(sSearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                        return true;
                    continue;
                }

                foreach (PropertyInfo pProperty in pItem.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    // Exceptions from a getter, including indexers that need arguments, are
                    // swallowed, so one failing property only skips that property.
                    try
                    {
                        object pValue = pProperty.GetValue(pItem);
                        if (pValue == null)
                            continue;

                        string sValue = pValue.ToString();
                        if (!string.IsNullOrEmpty(sValue) && sValue.IndexOf(sSearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                            return true;
                    }
                    catch
                    {
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Adds a "Field Statistics" submenu only to column-header menus. None and Count are always
        /// offered; Sum, Min, Max and Average appear only for numeric columns.
        /// </summary>
        private void gridViewData_PopupMenuShowing(object sender, PopupMenuShowingEventArgs e)
        {
            if (e.MenuType != GridMenuType.Column ||
                e.HitInfo == null ||
                e.HitInfo.HitTest != GridHitTest.Column ||
                e.HitInfo.Column == null ||
                e.Menu == null)
                return;

            var pColumn = e.HitInfo.Column;
            var pStatisticsMenu = new DXSubMenuItem("Field Statistics");
            pStatisticsMenu.BeginGroup = true;
            pStatisticsMenu.Items.Add(CreateSummaryMenuItem("None", pColumn, SummaryItemType.None));
            pStatisticsMenu.Items.Add(CreateSummaryMenuItem("Count", pColumn, SummaryItemType.Count));
            if (SupportsNumericStatistics(pColumn))
            {
                pStatisticsMenu.Items.Add(CreateSummaryMenuItem("Sum", pColumn, SummaryItemType.Sum));
                pStatisticsMenu.Items.Add(CreateSummaryMenuItem("Min", pColumn, SummaryItemType.Min));
                pStatisticsMenu.Items.Add(CreateSummaryMenuItem("Max", pColumn, SummaryItemType.Max));
                pStatisticsMenu.Items.Add(CreateSummaryMenuItem("Average", pColumn, SummaryItemType.Average));
            }

            // Inserts the submenu just before the built-in auto-filter item when the menu has one;
            // otherwise it goes at the end.
            int nAutoFilterIndex = e.Menu.Items.IndexOf(e.Menu.Find(DevExpress.XtraGrid.Localization.GridStringId.MenuColumnAutoFilter));
            if (nAutoFilterIndex >= 0)
                e.Menu.Items.Insert(nAutoFilterIndex, pStatisticsMenu);
            else
                e.Menu.Items.Add(pStatisticsMenu);
        }

        /// <summary>
        /// The item is checked when the column's current summary already uses this type; the click
        /// closure captures this column and type.
        /// </summary>
        private DXMenuCheckItem CreateSummaryMenuItem(string sCaption, GridColumn pColumn, SummaryItemType nSummaryType)
        {
            bool bChecked = pColumn.SummaryItem != null && pColumn.SummaryItem.SummaryType == nSummaryType;
            var pMenuItem = new DXMenuCheckItem(sCaption, bChecked, null,
                (s, e) => ApplyColumnSummary(pColumn, nSummaryType));
            return pMenuItem;
        }

        /// <summary>
        /// Sets or clears a footer summary for one column and toggles the footer. The numeric check
        /// repeats here so the rule holds for any caller, not only the menu.
        /// </summary>
        private void ApplyColumnSummary(GridColumn pColumn, SummaryItemType nSummaryType)
        {
            if (pColumn == null)
                return;

            if (RequiresNumericField(nSummaryType) && !SupportsNumericStatistics(pColumn))
            {
                ServiceModule.ShowMsg("This statistic is only available for numeric fields.", MessageCategory.Information);
                return;
            }

            if (nSummaryType == SummaryItemType.None)
            {
                pColumn.SummaryItem.SummaryType = SummaryItemType.None;
                pColumn.SummaryItem.DisplayFormat = string.Empty;
                // After clearing, the footer stays only if some other column still has a summary.
                gridViewData.OptionsView.ShowFooter = HasVisibleSummariesExcludingColumn(pColumn);
            }
            else
            {
                // Columns without a FieldName summarize by their Name instead.
                pColumn.SummaryItem.FieldName = string.IsNullOrEmpty(pColumn.FieldName) ? pColumn.Name : pColumn.FieldName;
                pColumn.SummaryItem.SummaryType = nSummaryType;
                pColumn.SummaryItem.DisplayFormat = GetSummaryDisplayFormat(pColumn, nSummaryType);
                gridViewData.OptionsView.ShowFooter = true;
            }

            gridViewData.RefreshData();
        }

        /// <summary>
        /// True when any column other than the given one has a summary type other than None.
        /// </summary>
        private bool HasVisibleSummariesExcludingColumn(GridColumn pExcludedColumn)
        {
            return gridViewData.Columns.Any(pColumn =>
                pColumn != pExcludedColumn &&
                pColumn.SummaryItem != null &&
                pColumn.SummaryItem.SummaryType != SummaryItemType.None);
        }

        /// <summary>
        /// Numeric means an integral or floating TypeCode after Nullable unwrapping, so int? and
        /// decimal? qualify. Enums are rejected first, because their TypeCode is that of the
        /// underlying integer. Bool, string, DateTime and unknown types return false.
        /// </summary>
        private bool SupportsNumericStatistics(GridColumn pColumn)
        {
            Type pColumnType = GetColumnDataType(pColumn);
            if (pColumnType == null)
                return false;

            if (pColumnType.IsEnum)
                return false;

            switch (Type.GetTypeCode(pColumnType))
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

        private bool RequiresNumericField(SummaryItemType nSummaryType)
        {
            return nSummaryType == SummaryItemType.Sum ||
                   nSummaryType == SummaryItemType.Average ||
                   nSummaryType == SummaryItemType.Min ||
                   nSummaryType == SummaryItemType.Max;
        }


        /// <summary>
        /// Prefers the type of the ProjectContainer property named by the field, then falls back to
        /// the column's own ColumnType. Both paths unwrap Nullable, so double? becomes double.
        /// </summary>
        private Type GetColumnDataType(GridColumn pColumn)
        {
            if (pColumn == null)
                return null;

            string sFieldName = string.IsNullOrEmpty(pColumn.FieldName) ? pColumn.Name : pColumn.FieldName;
            if (!string.IsNullOrEmpty(sFieldName))
            {
                PropertyInfo pProperty = typeof(ProjectContainer).GetProperty(sFieldName);
                if (pProperty != null)
                    return Nullable.GetUnderlyingType(pProperty.PropertyType) ?? pProperty.PropertyType;
            }

            return Nullable.GetUnderlyingType(pColumn.ColumnType) ?? pColumn.ColumnType;
        }

        /// <summary>
        /// Reuses the column's display format inside a summary pattern. A bare specifier such as
        /// "n2" is wrapped as "{0:n2}", giving "Sum={0:n2}". A string that already contains "{0" is
        /// used as given. Count always uses "Count={0:n0}", and None or other types get the bare
        /// format.
        /// </summary>
        private string GetSummaryDisplayFormat(GridColumn pColumn, SummaryItemType nSummaryType)
        {
            string sFormat = "{0}";
            if (pColumn.DisplayFormat != null && !string.IsNullOrEmpty(pColumn.DisplayFormat.FormatString))
            {
                string sFormatString = pColumn.DisplayFormat.FormatString;
                sFormat = sFormatString.Contains("{0")
                    ? sFormatString
                    : "{0:" + sFormatString + "}";
            }

            switch (nSummaryType)
            {
                case SummaryItemType.Count: return "Count={0:n0}";
                case SummaryItemType.Sum: return "Sum=" + sFormat;
                case SummaryItemType.Min: return "Min=" + sFormat;
                case SummaryItemType.Max: return "Max=" + sFormat;
                case SummaryItemType.Average: return "Avg=" + sFormat;
                default: return sFormat;
            }
        }
        /// <summary>
        /// On Ctrl+V, pastes clipboard lines into consecutive rows starting at the focused row. Any
        /// exception is swallowed; cells already written keep their values, and the key is not
        /// marked handled.
        /// </summary>
        private void grid_ProcessGridKey(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Control && e.KeyCode == Keys.V) // paste in multiple cells
                {
                    // Splitting on "\r" and "\n" separately with empty entries removed turns
                    // "a\r\nb" into two lines; blank lines are dropped and use no row.
                    string[] data = ClipboardData.Split(new[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);

                    if (data.Length < 1)
                        return;

                    int rowHandle = gridViewData.FocusedRowHandle;
                    foreach (string line in data)
                    {
                        // Writes the current row, then advances. With focus on row 3, three lines
                        // and row 5 not valid, rows 3 and 4 are filled and the loop stops.
                        AddRow(line, rowHandle++);

                        if (!gridViewData.IsValidRowHandle(rowHandle))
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
            }
        }
        /// <summary>
        /// Splits one line on tabs and writes the values left to right from the focused column's
        /// visible index. Values past the last visible column are dropped: starting at index 2 of
        /// four visible columns, "a\tb\tc" fills columns 2 and 3 and discards c.
        /// </summary>
        private void AddRow(string data, int rowHandle)
        {
            // Only an exactly empty line is skipped; whitespace-only text still gets written.
            if (data == string.Empty)
                return;

            string[] itemList = data.Split('\t');
            int colIndex = gridViewData.FocusedColumn.VisibleIndex;
            for (int i = 0; i < itemList.Length; i++)
            {
                if (colIndex + i >= gridViewData.VisibleColumns.Count)
                    return;

                gridViewData.SetRowCellValue(rowHandle, gridViewData.VisibleColumns[colIndex + i], itemList[i]);
            }
        }

        #region Action Handlers 

        /// <summary>
        /// Passes the whole list, including rows hidden by grid filters; an empty list does
        /// nothing.
        /// </summary>
        private async  void btnMap_Click(object sender, EventArgs e)
        {
            if (m_pDatasource == null || m_pDatasource.Count < 1)
                return;

             await AssetModule.CreateProjectGroupMapAsync(m_pDatasource);
        }

        /// <summary>
        /// Moves every plan of the focused project into a target chosen in a dialog. Each plan's
        /// Cost and Length are added to the target's totals, and the source's CIP is cleared. After
        /// confirmation the source project is removed from the list even if it had no CIP.
        /// EligiblePipes are not carried over.
        /// </summary>
        private void btnMove_Click(object sender, EventArgs e)
        {
            if (gridViewData.GetFocusedRow() == null)
                return;

            ProjectContainer pProject = gridViewData.GetFocusedRow() as ProjectContainer;
            if (pProject == null)
                return;

            if(string.IsNullOrEmpty(pProject.Name))
            {
                ServiceModule.ShowMsg("Project name is empty.", MessageCategory.Information);
                return;
            }

            var pTargetProject = SelectMoveTargetProject(pProject);
            if (pTargetProject == null)
                return;

            DialogResult result = MessageBox.Show("Do you want to move the items of " + pProject.Name + " to " + pTargetProject.Name + "?",
            "Project Group", MessageBoxButtons.YesNo);

            if (result == DialogResult.Yes)
            {
                if(pProject.CIP != null)
                {
                    if(pTargetProject.CIP == null)
                        pTargetProject.CIP = new List<RehabPlan>();

                    foreach(var p in pProject.CIP)
                    {
                        pTargetProject.CIP.Add(p);
                        pTargetProject.Cost += p.Cost;
                        pTargetProject.Length += p.Length;
                    }

                    pProject.CIP.Clear();
                }
                // Statistics are recalculated while the emptied source is still in the list; it is
                // removed only afterwards.
                RecalculateProjectStatistics();
                m_pDatasource.Remove(pProject);
                gridViewData.RefreshData();
            }
        }

        /// <summary>
        /// Wraps a project for the move dialog's list box. DisplayName is what the list shows and
        /// what the filter box searches, so typing part of a cost figure also matches. Totals are
        /// rounded to two places, e.g. a cost of 1234.567 shows as 1234.57.
        /// </summary>
        private class ProjectMoveTarget
        {
            public ProjectContainer Project { get; set; }

            public string DisplayName
            {
                get
                {
                    if (Project == null)
                        return "";

                    return Project.Name + " (Total Cost: " + Math.Round(Project.Cost, 2) + " Total Length: " + Math.Round(Project.Length, 2) + ")";
                }
            }

            public override string ToString()
            {
                return DisplayName;
            }
        }

        /// <summary>
        /// Offers every other named, non-null project, sorted by name, in a modal dialog built in
        /// code with a live text filter. Returns the chosen project, or null on cancel or when
        /// there are no candidates.
        /// </summary>
        private ProjectContainer SelectMoveTargetProject(ProjectContainer pCurrentProject)
        {
            if (m_pDatasource == null || m_pDatasource.Count < 1)
                return null;

            var pTargets = m_pDatasource
                .Where(p => p != null && p != pCurrentProject && !string.IsNullOrEmpty(p.Name))
                .OrderBy(p => p.Name)
                .Select(p => new ProjectMoveTarget { Project = p })
                .ToList();

            if (pTargets.Count < 1)
            {
                ServiceModule.ShowMsg("No target project is available.", MessageCategory.Information);
                return null;
            }

            using (var frm = new Form())
            using (var txtFilter = new TextBox())
            using (var lstProjects = new ListBox())
            using (var pButtonPanel = new FlowLayoutPanel())
            using (var btnOK = new Button())
            using (var btnCancel = new Button())
            {
                frm.Text = "Move to Project";
                frm.StartPosition = FormStartPosition.CenterParent;
                frm.FormBorderStyle = FormBorderStyle.FixedDialog;
                frm.MinimizeBox = false;
                frm.MaximizeBox = false;
                frm.ClientSize = new Size(560, 420);
                frm.Padding = new Padding(10);

                txtFilter.Dock = DockStyle.Top;
                txtFilter.Margin = new Padding(0, 0, 0, 8);

                lstProjects.Dock = DockStyle.Fill;
                lstProjects.DisplayMember = "DisplayName";
                lstProjects.IntegralHeight = false;

                pButtonPanel.Dock = DockStyle.Bottom;
                pButtonPanel.FlowDirection = FlowDirection.RightToLeft;
                pButtonPanel.Height = 42;
                pButtonPanel.Padding = new Padding(0, 8, 0, 0);

                btnOK.Text = "OK";
                btnOK.DialogResult = DialogResult.OK;
                btnOK.Width = 90;
                // OK stays disabled until the list has a selected item.
                btnOK.Enabled = false;

                btnCancel.Text = "Cancel";
                btnCancel.DialogResult = DialogResult.Cancel;
                btnCancel.Width = 90;

                pButtonPanel.Controls.Add(btnCancel);
                pButtonPanel.Controls.Add(btnOK);

                // Docked controls claim space in reverse of the order they were added, so the
                // filter box and button panel take the top and bottom edges before the list fills
                // the rest.
                frm.Controls.Add(lstProjects);
                frm.Controls.Add(pButtonPanel);
                frm.Controls.Add(txtFilter);

                frm.AcceptButton = btnOK;
                frm.CancelButton = btnCancel;

                // Rebuilds the list from the trimmed filter. Clearing DataSource first forces a
                // fresh bind, and DisplayMember is set again so items keep showing DisplayName. A
                // filter matching nothing leaves no selection and disables OK.
                Action refreshList = () =>
                {
                    string sFilter = txtFilter.Text?.Trim() ?? "";
                    List<ProjectMoveTarget> pFiltered = string.IsNullOrEmpty(sFilter)
                        ? pTargets
                        : pTargets.Where(p => p.DisplayName.IndexOf(sFilter, StringComparison.OrdinalIgnoreCase) >= 0).ToList();

                    lstProjects.DataSource = null;
                    lstProjects.DisplayMember = "DisplayName";
                    lstProjects.DataSource = pFiltered;
                    btnOK.Enabled = lstProjects.SelectedItem != null;
                };

                txtFilter.TextChanged += (s, e) => refreshList();
                lstProjects.SelectedIndexChanged += (s, e) => btnOK.Enabled = lstProjects.SelectedItem != null;
                // Double-clicking a selected item accepts the dialog just like OK.
                lstProjects.DoubleClick += (s, e) =>
                {
                    if (lstProjects.SelectedItem == null)
                        return;
                    frm.DialogResult = DialogResult.OK;
                    frm.Close();
                };

                refreshList();

                // Passing this as owner centers the dialog on the report.
                if (frm.ShowDialog(this) != DialogResult.OK)
                    return null;

                // The selection is read before the using block disposes the list box.
                return (lstProjects.SelectedItem as ProjectMoveTarget)?.Project;
            }
        }

        /// <summary>
        /// Finds the first feature in the "Projects" layer whose Name equals the project name,
        /// zooms to it and flashes it. Single quotes are doubled so the name stays one SQL literal:
        /// O'Brien becomes 'O''Brien'. The map calls run inside QueuedTask.Run.
        /// </summary>
        private async void btnZoom_Click(object sender, EventArgs e)
        {
            if (gridViewData.GetFocusedRow() == null)
                return;

            ProjectContainer pProject = gridViewData.GetFocusedRow() as ProjectContainer;
            if (pProject == null)
                return;

            if (string.IsNullOrEmpty(pProject.Name))
            {
                ServiceModule.ShowMsg("Project name is empty.", MessageCategory.Information);
                return;
            }
            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer("Projects");
            if (pLayer == null)
                return;

            var pFeature = await LayerWrapper.GetFirstFeature(pLayer, "Name='" + pProject.Name.Replace("'", "''") + "'");
            if (pFeature == null)
                return;

            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                AssetModule.ZoomToGeometry(pFeature.GetShape());
                MapView.Active.FlashFeature(pLayer, pFeature.GetObjectID());
            });
        }

        /// <summary>
        /// Same lookup as btnZoom_Click but only flashes the feature; unnamed projects are skipped
        /// without a message.
        /// </summary>
        private async void gridViewData_Click(object sender, EventArgs e)
        {
            if (gridViewData.GetFocusedRow() == null)
                return;

            ProjectContainer pProject = gridViewData.GetFocusedRow() as ProjectContainer;
            if (pProject == null)
                return;

            if (string.IsNullOrEmpty(pProject.Name))
                return;
            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer("Projects");
            if (pLayer == null)
                return;

            var pFeature = await LayerWrapper.GetFirstFeature(pLayer, "Name='" + pProject.Name.Replace("'", "''") + "'");
            if (pFeature == null)
                return;

            await  ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                MapView.Active.FlashFeature(pLayer, pFeature.GetObjectID());
            });

        }

        private void gridViewData_RowClick(object sender, RowClickEventArgs e)
        {

        }

        /// <summary>
        /// Configures the two detail views of the expanded project. The plan view (index 0) gets
        /// its first column hidden, is read-only, allows the find panel and takes the master's
        /// current find text. The pipe view (index 1) gets the same settings except the hidden
        /// column. Focus handlers are attached so detail selections feed the toolbar buttons.
        /// </summary>
        private void gridViewData_MasterRowExpanded(object sender, CustomMasterRowEventArgs e)
        {
            // A plan focused before this expansion is forgotten, so Remove R&R needs a plan to be
            // focused again.
            m_pRehabPlan = null;
            GridView childView = gridViewData.GetDetailView(e.RowHandle, 0) as GridView;
            if (childView != null)
            {
                childView.FocusedRowChanged += childView_FocusedRowChanged;

                childView.Columns[0].Visible = false;
                childView.OptionsBehavior.ReadOnly = true;
                childView.OptionsFind.AllowFindPanel = true;
                ApplyViewFindFilter(childView, GetViewFindText(gridViewData));
            }

            // Called outside the null check; the settings method itself returns on a null view.
            ApplyRehabPlanGridColumnSettings(childView);

            GridView childView2 = gridViewData.GetDetailView(e.RowHandle, 1) as GridView;
            if (childView2 != null)
            {
                childView2.FocusedRowChanged += childViewPipe_FocusedRowChanged;
                childView2.OptionsBehavior.ReadOnly = true;
                childView2.OptionsFind.AllowFindPanel = true;
                ApplyViewFindFilter(childView2, GetViewFindText(gridViewData));
            }
        }

        /// <summary>
        /// Records the focused plan for btnRemoveRehab_Click, then flashes the matching asset in
        /// the active asset layer, queried on the active asset ID field. The plan is stored before
        /// any await, so the button sees it even if the map lookup finds nothing.
        /// </summary>
        private async void childView_FocusedRowChanged(
            object sender, FocusedRowChangedEventArgs e)
        {
            GridView childView = sender as GridView;
            m_pRehabPlan = null;

            if (childView == null)
                return;

            if (childView.GetFocusedRow() == null)
                return;

            m_pRehabPlan = childView.GetFocusedRow() as RehabPlan;
            if (m_pRehabPlan == null)
                return;

            string sAssetID = m_pRehabPlan.AssetId;

            if (string.IsNullOrEmpty(sAssetID))
                return;

            string sAssetIDField = AssetService.GetInstance().AssetRegInfo.GetActiveAssetIDField();
            FeatureLayer pLayer = AssetModule.GetActiveAssetLayer();
            if (pLayer == null)
                return;

            Feature pFeature = await LayerWrapper.GetFirstFeature(pLayer, sAssetIDField + "='" + sAssetID.Replace("'", "''") + "'");
            if (pFeature == null)
                return;

            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                MapView.Active.FlashFeature(pLayer, pFeature.GetObjectID());
            });
        }


        /// <summary>
        /// Pipe rows are plain strings: the focused value becomes m_sEligiblePipeID, and the asset
        /// with that ID in the pipe asset ID field is flashed in the active asset layer.
        /// </summary>
        private async void childViewPipe_FocusedRowChanged(
            object sender, FocusedRowChangedEventArgs e)
        {
            GridView childView = sender as GridView;
            m_sEligiblePipeID = "";

            if (childView == null)
                return;

            if (childView.GetFocusedRow() == null)
                return;

            // A focused row that is not a string gives null, which ends the handler.
            m_sEligiblePipeID = childView.GetFocusedRow() as string;
            

            if (string.IsNullOrEmpty(m_sEligiblePipeID))
                return;

            string sAssetID = m_sEligiblePipeID;

            if (string.IsNullOrEmpty(sAssetID))
                return;

            string sAssetIDField = AssetService.GetInstance().AssetRegInfo.GetPipeAssetIDField();
            FeatureLayer pLayer = AssetModule.GetActiveAssetLayer();
            if (pLayer == null)
                return;

            Feature pFeature = await LayerWrapper.GetFirstFeature(pLayer, sAssetIDField + "='" + sAssetID.Replace("'", "''") + "'");
            if (pFeature == null)
                return;
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                MapView.Active.FlashFeature(pLayer, pFeature.GetObjectID());
            });
        }


        /// <summary>
        /// After confirmation, removes the stored plan from the focused master project's CIP and
        /// recalculates. If the plan is not in that list, Remove removes nothing and only the
        /// recalculation runs.
        /// </summary>
        private void btnRemoveRehab_Click(object sender, EventArgs e)
        {
            if (m_pRehabPlan == null)
                return;

            if (gridViewData.GetFocusedRow() == null)
                return;

            ProjectContainer pProject = gridViewData.GetFocusedRow() as ProjectContainer;
            if (pProject == null)
                return;

            if (string.IsNullOrEmpty(pProject.Name))
            {
                ServiceModule.ShowMsg("Project name is empty.", MessageCategory.Information);
                return;
            }

            DialogResult result = MessageBox.Show("Do you want to remove the rehab plan of " + m_pRehabPlan.AssetId + "?",
            "Project Group", MessageBoxButtons.YesNo);

            if (result == DialogResult.Yes)
            {
                pProject.CIP.Remove(m_pRehabPlan);
                RecalculateProjectStatistics();
                m_pRehabPlan = null;
            }
        }

        /// <summary>
        /// After confirmation, removes the focused project with all its plans from the list. The
        /// stored plan is cleared because it may belong to the removed project.
        /// </summary>
        private void btnRemoveProject_Click(object sender, EventArgs e)
        {
            if (m_pDatasource == null)
                return;

            if (gridViewData.GetFocusedRow() == null)
                return;

            ProjectContainer pProject = gridViewData.GetFocusedRow() as ProjectContainer;
            if (pProject == null)
                return;

            if (string.IsNullOrEmpty(pProject.Name))
            {
                ServiceModule.ShowMsg("Project name is empty.", MessageCategory.Information);
                return;
            }

            DialogResult result = MessageBox.Show("Do you want to remove project " + pProject.Name +  " and it's R&R plans?",
            "Project Group", MessageBoxButtons.YesNo);

            if (result == DialogResult.Yes)
            {
                m_pDatasource.Remove(pProject);
                m_pRehabPlan = null;
                gridViewData.RefreshData();
            }
        }
        /// <summary>
        /// Adds the rehab plan of the stored eligible pipe to the focused project. The plan is
        /// found among the rehab plans for the pipe asset type by exact AssetId. Once added, the ID
        /// is taken out of EligiblePipes, with any exception there ignored, and the statistics are
        /// recalculated.
        /// </summary>
        private void btnAddPipe_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(m_sEligiblePipeID))
                return;

            if (gridViewData.GetFocusedRow() == null)
                return;

            ProjectContainer pProject = gridViewData.GetFocusedRow() as ProjectContainer;
            if (pProject == null)
                return;

            if (string.IsNullOrEmpty(pProject.Name))
            {
                ServiceModule.ShowMsg("Project name is empty.", MessageCategory.Information);
                return;
            }

            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            var plans = AssetService.GetInstance().GetRehabPlans(pAssetRegInfo.GetPipeAssetType());

            if (plans == null || plans.Count < 1)
                return;

            RehabPlan pPlan = plans.FirstOrDefault(p => p.AssetId == m_sEligiblePipeID);
            if (pPlan == null)
            {
                MessageBox.Show("Could not find any R&R information for pipe '" + m_sEligiblePipeID + "'?", "Project Group");
                return;
            }

            DialogResult result = MessageBox.Show("Do you want to add pipe '" + m_sEligiblePipeID + "' to your current project?",
                "Project Group", MessageBoxButtons.YesNo);

            if (result != DialogResult.Yes)
                return;

            pProject.CIP.Add(pPlan);

            try
            {
                pProject.EligiblePipes.Remove(m_sEligiblePipeID);
            }
            catch
            {

            }
            RecalculateProjectStatistics();
        }

        /// <summary>
        /// Lets the user pick a pipe on the map, then adds its rehab plan to the focused project.
        /// The pick is refused when no plan exists, when the plan's action is empty or "No Action",
        /// or when the project already holds a plan with that AssetId.
        /// </summary>
        private void btnSelectPipe_Click(object sender, EventArgs e)
        {
            if (gridViewData.GetFocusedRow() == null)
                return;

            ProjectContainer pProject = gridViewData.GetFocusedRow() as ProjectContainer;
            if (pProject == null)
                return;

            if (string.IsNullOrEmpty(pProject.Name))
            {
                ServiceModule.ShowMsg("Project name is empty.", MessageCategory.Information);
                return;
            }

            // Cancels any pick already in progress before asking for a new one; an empty returned
            // ID means nothing was picked.
            AssetModule.CancelLiveSelect();
            ServiceModule.ShowMsg("Please select a pipe.", MessageCategory.Information);

            var sID = AssetModule.GetLiveSelectAsset(this, CyneTra.Core.Info.AssetIDType.PipeAssetID);

            if (string.IsNullOrEmpty(sID))
                return;

            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            var plans = AssetService.GetInstance().GetRehabPlans(pAssetRegInfo.GetPipeAssetType());

            if (plans == null || plans.Count < 1)
                return;

            RehabPlan pPlan = plans.FirstOrDefault(p=>p.AssetId==sID);
            if(pPlan == null)
            {
                MessageBox.Show("Could not find any R&R information for pipe '" + sID + "'?", "Project Group");
                return;
            }

            if (string.IsNullOrEmpty(pPlan.Action) || pPlan.Action == "No Action")
            {
                ServiceModule.ShowMsg("No action is required for Pipe '" + sID + "'.", MessageCategory.Information);
                return;
            }

            // A project without a CIP list gets an empty one so the duplicate check and Add work.
            if (pProject.CIP == null)
                pProject.CIP = new List<RehabPlan>();

            if(pProject.CIP.Any(p=>p.AssetId == sID))
            {
                ServiceModule.ShowMsg("Pipe '" + sID + "' is already in the current project.", MessageCategory.Information);
                return;
            }
            DialogResult result = MessageBox.Show("Do you want to add pipe '" + sID + "' to your current project?",
                           "Project Group", MessageBoxButtons.YesNo);

            if (result != DialogResult.Yes)
                return;

            pProject.CIP.Add(pPlan);

            try
            {
                // The pipe is removed from EligiblePipes only if it is listed there; any exception
                // is ignored, so the add still stands.
                if (pProject.EligiblePipes != null && pProject.EligiblePipes.Any(p => p == sID))
                    pProject.EligiblePipes.Remove(sID);
            }
            catch
            {

            }

            RecalculateProjectStatistics();
            gridViewData.RefreshData();
        }

        /// <summary>
        /// For water networks, first applies pipe risk weights to every plan of every project using
        /// valve criticality info. Then AssetModule.CalculateProjectStatics recomputes the project
        /// figures with the current weighting flag and normalization method. Last, the grid
        /// refreshes and the column settings are reapplied, since their formats depend on that
        /// flag.
        /// </summary>
        private void RecalculateProjectStatistics()
        {
            var pProjectManagementInfo = AssetService.GetInstance().GetProjectManagementInfo();
            var pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo != null && pAssetRegInfo.IsWater() &&
                m_pDatasource != null)
            {
                // Flattens all plans, skipping null projects, null CIP lists and null plans.
                var pAllPlans = m_pDatasource
                    .Where(p => p?.CIP != null)
                    .SelectMany(p => p.CIP)
                    .Where(p => p != null)
                    .ToList();

                AssetModule.ApplyPipeRiskWeights(
                    pAllPlans,
                    AssetService.GetInstance().GetValveCriticalityInfo());
            }
            // Without project management info, the normalization method falls back to
            // Uncalculated.
            AssetModule.CalculateProjectStatics(
                m_pDatasource,
                AssetModule.GetProjectApplyRiskWeighting(pProjectManagementInfo),
                pProjectManagementInfo?.GetProjectRiskNormMethod() ?? GroupRiskNormMethod.Uncalculated);
            gridViewData.RefreshData();
            ApplyProjectGridColumnSettings(gridViewData);
        }

        /// <summary>
        /// Reads the setting on every call, so formats follow changes made after Init.
        /// </summary>
        private static bool IsWeightedRiskSelected() =>
            AssetModule.GetProjectApplyRiskWeighting(AssetService.GetInstance().GetProjectManagementInfo());

        /// <summary>
        /// With risk weighting on, the average risk columns show three decimals and "Avg" captions;
        /// with it off they show two decimals and plain captions. On non-water networks, and when
        /// AssetRegInfo is null, the customer-count columns are hidden; on water networks they are
        /// renamed. Missing columns are skipped.
        /// </summary>
        private void ApplyProjectGridColumnSettings(GridView pView)
        {
            if (pView == null)
                return;

            bool bApplyRiskWeighting = IsWeightedRiskSelected();
            ApplyNumericFormat(pView, "Length", "n2");
            ApplyNumericFormat(pView, "Cost", "n2");
            ApplyNumericFormat(pView, "AverageRiskScore", bApplyRiskWeighting ? "n3" : "n2");
            ApplyNumericFormat(pView, "AverageNormalizedRisk", bApplyRiskWeighting ? "n3" : "n2");
            ApplyColumnCaption(pView, "AverageRiskScore", bApplyRiskWeighting ? "Avg Risk Score" : "Risk Score");
            ApplyColumnCaption(pView, "AverageNormalizedRisk", bApplyRiskWeighting ? "Avg Normalized Risk" : "Normalized Risk");

            bool bIsWater = AssetService.GetInstance().AssetRegInfo?.IsWater() == true;
            if (bIsWater)
            {
                ApplyColumnCaption(pView, "IsolateCount", "Isolated Customers");
                ApplyColumnCaption(pView, "LowPressCount", "Low Pressure Customers");
            }
            else
            {
                SetColumnVisible(pView, "IsolateCount", false);
                SetColumnVisible(pView, "LowPressCount", false);
            }
        }

        /// <summary>
        /// Formats the plan detail view. With weighting on, EnsureColumn adds the weighted risk
        /// columns if the view lacks them and shows them with three decimals; with it off they are
        /// hidden. The customer-count columns are ensured on water networks and hidden otherwise.
        /// </summary>
        private void ApplyRehabPlanGridColumnSettings(GridView pView)
        {
            if (pView == null)
                return;

            bool bApplyRiskWeighting = IsWeightedRiskSelected();

            ApplyNumericFormat(pView, "Length", "n2");
            ApplyNumericFormat(pView, "Cost", "n2");
            ApplyNumericFormat(pView, "RiskScore", "n2");
            ApplyNumericFormat(pView, "NormalizedRisk", "n2");
            ApplyColumnCaption(pView, "RiskScore", "Risk Score");
            ApplyColumnCaption(pView, "NormalizedRisk", "Normalized Risk");

            if (bApplyRiskWeighting)
            {
                EnsureColumn(pView, "WeightedRiskScore", "Avg Risk Score");
                EnsureColumn(pView, "WeightedNormalizedRisk", "Avg Normalized Risk");
                ApplyNumericFormat(pView, "WeightedRiskScore", "n3");
                ApplyNumericFormat(pView, "WeightedNormalizedRisk", "n3");
            }
            else
            {
                SetColumnVisible(pView, "WeightedRiskScore", false);
                SetColumnVisible(pView, "WeightedNormalizedRisk", false);
            }

            bool bIsWater = AssetService.GetInstance().AssetRegInfo?.IsWater() == true;
            if (bIsWater)
            {
                EnsureColumn(pView, "IsolateCount", "Isolated Customers");
                EnsureColumn(pView, "LowPressCount", "Low Pressure Customers");
            }
            else
            {
                SetColumnVisible(pView, "IsolateCount", false);
                SetColumnVisible(pView, "LowPressCount", false);
            }
        }

        /// <summary>
        /// Finds the column by field name; a null view or a missing column leaves the grid
        /// unchanged.
        /// </summary>
        private void ApplyNumericFormat(GridView pView, string sFieldName, string sFormat)
        {
            GridColumn pColumn = pView?.Columns.ColumnByFieldName(sFieldName);
            if (pColumn == null)
                return;

            pColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            pColumn.DisplayFormat.FormatString = sFormat;
        }

        /// <summary>
        /// Same lookup; the caption is set only when the column exists.
        /// </summary>
        private void ApplyColumnCaption(GridView pView, string sFieldName, string sCaption)
        {
            GridColumn pColumn = pView?.Columns.ColumnByFieldName(sFieldName);
            if (pColumn == null)
                return;

            pColumn.Caption = sCaption;
        }

        /// <summary>
        /// Same lookup; visibility is set only when the column exists.
        /// </summary>
        private void SetColumnVisible(GridView pView, string sFieldName, bool bVisible)
        {
            GridColumn pColumn = pView?.Columns.ColumnByFieldName(sFieldName);
            if (pColumn == null)
                return;

            pColumn.Visible = bVisible;
        }

        /// <summary>
        /// Unlike the helpers above, adds a column bound to the field when none exists, then sets
        /// its caption and makes it visible.
        /// </summary>
        private void EnsureColumn(GridView pView, string sFieldName, string sCaption)
        {
            if (pView == null)
                return;

            GridColumn pColumn = pView.Columns.ColumnByFieldName(sFieldName);
            if (pColumn == null)
                pColumn = pView.Columns.AddField(sFieldName);

            pColumn.Caption = sCaption;
            pColumn.Visible = true;
        }
        #endregion 

        #region Designer Section 
        /// <summary>
        /// Disposes the designer component container when present, then the form and its child
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Designer layout. Only the toolbar Click handlers and the RowClick, MasterRowExpanded and
        /// Click handlers of gridViewData are wired here; the remaining grid events are attached in
        /// Init. btnOptions and toolSeperator start hidden, and button images come from the form's
        /// resources.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmProjectGroupReport));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.btnMap = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnAddPipe = new System.Windows.Forms.ToolStripButton();
            this.btnRemoveRehab = new System.Windows.Forms.ToolStripButton();
            this.btnRemoveProject = new System.Windows.Forms.ToolStripButton();
            this.btnMove = new System.Windows.Forms.ToolStripButton();
            this.toolSeperator = new System.Windows.Forms.ToolStripSeparator();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.grid = new DevExpress.XtraGrid.GridControl();
            this.gridViewData = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.btnSelectPipe = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewData)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnZoom,
            this.btnMap,
            this.toolStripSeparator2,
            this.btnSelectPipe,
            this.btnAddPipe,
            this.btnRemoveRehab,
            this.btnRemoveProject,
            this.btnMove,
            this.toolSeperator,
            this.btnOptions});
            this.toolStrip1.Location = new System.Drawing.Point(10, 12);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(893, 27);
            this.toolStrip1.TabIndex = 21;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnZoom
            // 
            this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(73, 24);
            this.btnZoom.Text = "Zoom";
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);
            // 
            // btnMap
            // 
            this.btnMap.Image = ((System.Drawing.Image)(resources.GetObject("btnMap.Image")));
            this.btnMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMap.Name = "btnMap";
            this.btnMap.Size = new System.Drawing.Size(108, 24);
            this.btnMap.Text = "Color Code";
            this.btnMap.Click += new System.EventHandler(this.btnMap_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            // 
            // btnAddPipe
            // 
            this.btnAddPipe.Image = ((System.Drawing.Image)(resources.GetObject("btnAddPipe.Image")));
            this.btnAddPipe.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddPipe.Name = "btnAddPipe";
            this.btnAddPipe.Size = new System.Drawing.Size(148, 24);
            this.btnAddPipe.Text = "Add Eligible Pipe";
            this.btnAddPipe.Click += new System.EventHandler(this.btnAddPipe_Click);
            // 
            // btnRemoveRehab
            // 
            this.btnRemoveRehab.Image = ((System.Drawing.Image)(resources.GetObject("btnRemoveRehab.Image")));
            this.btnRemoveRehab.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRemoveRehab.Name = "btnRemoveRehab";
            this.btnRemoveRehab.Size = new System.Drawing.Size(121, 24);
            this.btnRemoveRehab.Text = "Remove R&&R";
            this.btnRemoveRehab.ToolTipText = "Remove R&R";
            this.btnRemoveRehab.Click += new System.EventHandler(this.btnRemoveRehab_Click);
            // 
            // btnRemoveProject
            // 
            this.btnRemoveProject.Image = ((System.Drawing.Image)(resources.GetObject("btnRemoveProject.Image")));
            this.btnRemoveProject.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRemoveProject.Name = "btnRemoveProject";
            this.btnRemoveProject.Size = new System.Drawing.Size(137, 24);
            this.btnRemoveProject.Text = "Remove Project";
            this.btnRemoveProject.Click += new System.EventHandler(this.btnRemoveProject_Click);
            // 
            // btnMove
            // 
            this.btnMove.Image = ((System.Drawing.Image)(resources.GetObject("btnMove.Image")));
            this.btnMove.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMove.Name = "btnMove";
            this.btnMove.Size = new System.Drawing.Size(95, 24);
            this.btnMove.Text = "Move to";
            this.btnMove.Click += new System.EventHandler(this.btnMove_Click);
            // 
            // toolSeperator
            // 
            this.toolSeperator.Name = "toolSeperator";
            this.toolSeperator.Size = new System.Drawing.Size(6, 27);
            this.toolSeperator.Visible = false;
            // 
            // btnOptions
            // 
            this.btnOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnOptions.Image")));
            this.btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(85, 24);
            this.btnOptions.Text = "Options";
            this.btnOptions.Visible = false;
            // 
            // grid
            // 
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.grid.Location = new System.Drawing.Point(10, 39);
            this.grid.MainView = this.gridViewData;
            this.grid.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.grid.Name = "grid";
            this.grid.Size = new System.Drawing.Size(893, 524);
            this.grid.TabIndex = 22;
            this.grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewData});
            // 
            // gridViewData
            // 
            this.gridViewData.DetailHeight = 437;
            this.gridViewData.GridControl = this.grid;
            this.gridViewData.Name = "gridViewData";
            this.gridViewData.RowClick += new DevExpress.XtraGrid.Views.Grid.RowClickEventHandler(this.gridViewData_RowClick);
            this.gridViewData.MasterRowExpanded += new DevExpress.XtraGrid.Views.Grid.CustomMasterRowEventHandler(this.gridViewData_MasterRowExpanded);
            this.gridViewData.Click += new System.EventHandler(this.gridViewData_Click);
            // 
            // btnSelectPipe
            // 
            this.btnSelectPipe.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectPipe.Image")));
            this.btnSelectPipe.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelectPipe.Name = "btnSelectPipe";
            this.btnSelectPipe.Size = new System.Drawing.Size(106, 24);
            this.btnSelectPipe.Text = "Select Pipe";
            this.btnSelectPipe.Click += new System.EventHandler(this.btnSelectPipe_Click);
            // 
            // frmProjectGroupReport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(913, 575);
            this.Controls.Add(this.grid);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmProjectGroupReport";
            this.Padding = new System.Windows.Forms.Padding(10, 12, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Project Report";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewData)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Created in InitializeComponent and placed on the toolbar right after the first
        /// separator, ahead of Add Eligible Pipe.
        /// </summary>
        private ToolStripButton btnSelectPipe;
    }

}
