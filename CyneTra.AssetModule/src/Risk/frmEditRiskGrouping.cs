/*
 * Shows grouped risk results in a master-detail grid and regroups the per-asset risk results of a
 * RiskInfo, either by an attribute field of the active asset layer or by pound ID from valve
 * criticality data. Init must run first: it binds the grid to the grouping model's result list and
 * sets up filtering, captions and formats. Run validates the options, then a background worker
 * builds a name-to-group dictionary, weights pipe results in water applications, lets the model
 * compute group risks and rebinds the grid on the UI thread. Zoom and Color Code turn the focused
 * group or all groups into map geometry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Data;
using ArcGIS.Core.CIM;

using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.Core.Risk;
using CyneTra.Core.Utl;

using CyneTra.Application;

namespace CyneTra.AssetModule.Risk
{
    /// <summary>
    /// Works on references to the caller's RiskInfo and its grouping model, so runs, clears and
    /// option changes modify those objects directly. m_bOK becomes true only when the user answers
    /// Yes to the save prompt on close.
    /// </summary>
    public class frmEditRiskGrouping : Form
    {
        /// <summary>
        /// Source risk analysis whose RiskResults feed every grouping run; the whole object is what
        /// SaveData writes to the database.
        /// </summary>
        private RiskInfo m_pRiskInfo;
        /// <summary>
        /// The same object as m_pRiskInfo.RiskGroupingInfo, which Init creates when it is missing,
        /// so options and results written here travel with the RiskInfo when it is saved.
        /// </summary>
        private RiskGroupInfo m_pDataInfo;
        private System.Windows.Forms.ToolStrip toolbar;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.Panel panel1;
        private DevExpress.XtraGrid.GridControl grid;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewReport;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private System.Windows.Forms.ToolStripButton btnClearResult;
        private System.Windows.Forms.ToolStripButton btnCopy;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton btnSelect;
        private System.Windows.Forms.ToolStripButton btnMap;
        private System.Windows.Forms.ToolStripButton btnRun;
        private System.Windows.Forms.ToolStripButton btnZoom;
        /// <summary>
        /// Reads the clipboard as text and yields an empty string when it holds no data or no text
        /// format; setting it places the value on the clipboard. The Ctrl+V handler reads it.
        /// </summary>
        private string ClipboardData
        {
            get
            {
                IDataObject iData = Clipboard.GetDataObject();
                if (iData == null) return "";
                else if (iData.GetDataPresent(DataFormats.Text))
                    return (string)iData.GetData(DataFormats.Text);
                else return "";
            }
            set
            {
                Clipboard.SetDataObject(value);
            }
        }

        /// <summary>
        /// Loaded lazily by FetchValveCriticalityInfo and then shared by pound grouping, pipe
        /// weighting, zooming and mapping.
        /// </summary>
        ValveCriticalityInfo m_pValveCritiInfo = null;
        /// <summary>
        /// Display settings indexed by column position of the expanded RiskResult detail grid,
        /// built once in Init; null when the COF list is missing, and detail grids then keep their
        /// default captions.
        /// </summary>
        FieldDisplayInfo[] m_pRiskFieldInfo = null;
        /// <summary>
        /// Set after the first fetch attempt, so the service is asked at most once per form even
        /// when it returned null.
        /// </summary>
        bool m_bValveCritiChecked = false;
        public bool m_bOK = false;
        /// <summary>
        /// Set only by a run that was not cancelled; FormClosing prompts to save only while it is
        /// true.
        /// </summary>
        bool m_bDirty = false;
        private System.ComponentModel.IContainer components = null;

        public frmEditRiskGrouping()
        {
            InitializeComponent();
        }

        // Initialize form
        public bool Init(RiskInfo pRiskInfo)
        {
            // Creates an empty grouping model and result list when they are absent, so the grid
            // always binds to a non-null list that later runs replace.
            m_pRiskInfo = pRiskInfo;
            if (m_pRiskInfo.RiskGroupingInfo == null)
                m_pRiskInfo.RiskGroupingInfo = new RiskGroupInfo();

            m_pDataInfo = m_pRiskInfo.RiskGroupingInfo;
            if (m_pDataInfo.RiskGroupResults == null)
                m_pDataInfo.RiskGroupResults = new List<RiskGroupResult>();

            // Must be built before any group row is expanded, because Grid_MasterRowExpanded reads
            // these settings by column position.
            m_pRiskFieldInfo = GetRiskDisplayInfo();

            grid.DataSource = m_pDataInfo.RiskGroupResults;
            // Forcing initialization now generates the columns from the bound RiskGroupResult
            // list, so the caption and format calls below can find them by field name.
            grid.ForceInitialize();

            gridViewReport.OptionsSelection.MultiSelect = true; // To allow multiple selection
            gridViewReport.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect; // To allow multiple selection
            gridViewReport.OptionsBehavior.CopyToClipboardWithColumnHeaders = false; // Disable headings

            gridViewReport.OptionsView.ColumnAutoWidth = false;
            gridViewReport.OptionsBehavior.ReadOnly = true;
            gridViewReport.BestFitColumns();

            // Customize display result
            gridViewReport.ColumnFilterChanged += gridViewReport_ColumnFilterChanged;
            // The custom filter keeps a group row visible when any of its child RiskResults
            // matches the Find text, even if the group's own cells do not.
            gridViewReport.CustomRowFilter += gridViewReport_CustomRowFilter;
            gridViewReport.GroupSummary.Clear();
            // Adds a Count summary over MaxRiskLevel, shown on each group row when the user groups
            // the view by a column.
            gridViewReport.GroupSummary.Add(DevExpress.Data.SummaryItemType.Count, "MaxRiskLevel");

            // Ctrl+V is handled here at grid level; see grid_ProcessGridKey.
            grid.ProcessGridKey += new System.Windows.Forms.KeyEventHandler(this.grid_ProcessGridKey);

            // Set group name caption
            SetGroupNameCaption();
            // Runs after the caption so number formats and the water-only column visibility
            // reflect the current options; DoWorkRun repeats both calls after it rebinds.
            ApplyRiskGroupGridDisplayOptions();

            return true;
        }

        private void SetGroupNameCaption()
        {
            // Returns early until Init has bound data, since the columns only exist once the grid
            // is bound.
            if (m_pDataInfo == null) return;
            if (gridViewReport.Columns.Count < 1) return;

            string sCaption = "Risk Group";
            // Only the PoundId option renames the Name column; field grouping and any other option
            // show "Risk Group".
            if (m_pDataInfo.GroupOption == RiskGroupOption.PoundId) sCaption = "Pound ID";
            gridViewReport.Columns["Name"].Caption = sCaption;
        }

        private void gridViewReport_ColumnFilterChanged(object sender, EventArgs e)
        {
            // Pushes the master Find text into every expanded detail grid first, then RefreshData
            // re-runs CustomRowFilter for all group rows with the new text.
            SyncExpandedDetailFindFilter();
            gridViewReport.RefreshData();
        }

        private void gridViewReport_CustomRowFilter(object sender, RowFilterEventArgs e)
        {
            // Risk group's Find Panel drives a filtered child list through its
            // RiskResults collection and also applies the same text to expanded
            // RiskResult detail grids.
            string sFindText = GetViewFindText(gridViewReport);
            // With no Find text the event is left unhandled and the grid's own filtering decides
            // visibility.
            if (string.IsNullOrWhiteSpace(sFindText)) return;
            // ListSourceRow indexes the bound list directly, so it is checked against the list
            // bounds before the lookup.
            if (e.ListSourceRow < 0 || m_pDataInfo == null || m_pDataInfo.RiskGroupResults == null) return;
            if (e.ListSourceRow >= m_pDataInfo.RiskGroupResults.Count) return;

            RiskGroupResult pRecord = m_pDataInfo.RiskGroupResults[e.ListSourceRow];
            if (pRecord == null || pRecord.RiskResults == null || pRecord.RiskResults.Count < 1) return;

            // A match only forces a row visible; a group with no matching child falls through to
            // the grid's own Find filtering, which may still show it when its own cells match.
            if (ContainsMatch(pRecord.RiskResults, sFindText))
            {
                e.Visible = true;
                e.Handled = true;
            }
        }

        private void SyncExpandedDetailFindFilter()
        {
            string sFindText = GetViewFindText(gridViewReport);
            // Walks visible row handles 0 to RowCount-1 and touches only the first relation (index
            // 0) of each expanded row; collapsed rows have no detail view to update.
            for (int i = 0; i < gridViewReport.RowCount; i++)
            {
                if (!gridViewReport.GetMasterRowExpanded(i)) continue;

                GridView pDetailView = gridViewReport.GetDetailView(i, 0) as GridView;
                if (pDetailView == null) continue;

                ApplyViewFindFilter(pDetailView, sFindText);
            }
        }

        private string GetViewFindText(object pView)
        {
            if (pView == null) return string.Empty;

            // The property is read by reflection, so a view type without a public FindFilterText
            // yields an empty string instead of an error.
            var pProp = pView.GetType().GetProperty("FindFilterText", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if (pProp == null) return string.Empty;
            return pProp.GetValue(pView) as string ?? string.Empty;
        }

        private void ApplyViewFindFilter(object pView, string sFindText)
        {
            if (pView == null) return;

            // Prefer ApplyFindFilter when the target view offers it so nested
            // grids refresh their visible rows immediately after the user types.
            var pApplyMethod = pView.GetType().GetMethod("ApplyFindFilter", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            // A null text is passed as an empty string. When no public ApplyFindFilter method
            // exists the writable FindFilterText property is set instead; a view offering neither
            // is left as it is.
            if (pApplyMethod != null) pApplyMethod.Invoke(pView, new object[] { sFindText ?? string.Empty });
            else
            {
                var pProp = pView.GetType().GetProperty("FindFilterText", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                if (pProp != null && pProp.CanWrite)
                {
                    pProp.SetValue(pView, sFindText ?? string.Empty);
                }
            }
        }

        private bool ContainsMatch<T>(IEnumerable<T> pItems, string sFindText)
        {
            if (pItems == null || string.IsNullOrWhiteSpace(sFindText)) return false;
            // Matching is a trimmed, case-insensitive substring test on each property's ToString,
            // so a Find of "pipe" matches an AssetId "PIPE-12" and a Find of "12" matches a Length
            // of 12.5.
            string sFind = sFindText.Trim();

            foreach (T pItem in pItems)
            {
                if (pItem == null) continue;

                // Search every public property so the grid Find matches the
                // same columns currently exposed to the user in the result grid.
                var pProps = pItem.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                foreach (var pProp in pProps)
                {
                    try
                    {
                        // Indexer properties throw when read without arguments; the catch below
                        // skips them along with any other property that fails to read.
                        object pVal = pProp.GetValue(pItem, null);
                        if (pVal == null) continue;

                        string sVal = pVal.ToString();
                        if (string.IsNullOrEmpty(sVal)) continue;

                        // Returns on the first matching property of the first matching item, so
                        // the worst case reads every property of every child.
                        if (sVal.IndexOf(sFind, StringComparison.OrdinalIgnoreCase) >= 0) return true;
                    }
                    catch
                    {
                        // Best-effort matching: ignore properties that cannot be read
                    }
                }
            }
            return false;
        }

        private void Grid_MasterRowExpanded(object sender, CustomMasterRowEventArgs e)
        {
            // Detail views are created for each row as it is expanded, so every new view is
            // configured here when its row opens.
            GridView pView = gridViewReport.GetDetailView(e.RowHandle, e.RelationIndex) as GridView;

            if (pView == null) return;

            if (pView.Columns.Count < 1) return;

            // Hide the Summary column
            // Do this for every detail view
            pView.Columns[0].Visible = false;
            pView.OptionsBehavior.ReadOnly = true;
            pView.OptionsFind.AllowFindPanel = true;
            // Seeds the new detail view with the master's current Find text, the same text
            // CustomRowFilter used to keep this group visible.
            ApplyViewFindFilter(pView, GetViewFindText(gridViewReport));

            if (m_pRiskFieldInfo == null) return;

            // Columns are matched by position, not field name: entry i styles column i, and
            // entries beyond the view's column count are ignored. An entry with DecimalPlaces 2
            // gives the format string "n2"; zero leaves the column's format unchanged.
            for (var i = 0; i < m_pRiskFieldInfo.Length; i++)
            {
                if (i < pView.Columns.Count)
                {
                    pView.Columns[i].Visible = m_pRiskFieldInfo[i].Visible;
                    pView.Columns[i].Caption = m_pRiskFieldInfo[i].Caption;

                    if (m_pRiskFieldInfo[i].DecimalPlaces > 0)
                    {
                        pView.Columns[i].DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                        pView.Columns[i].DisplayFormat.FormatString = "n" + m_pRiskFieldInfo[i].DecimalPlaces.ToString();
                    }
                }
            }

            // Runs after the positional pass, so the named captions, visibility and formats set
            // there override the positional settings for the same columns.
            ApplyRiskResultGridDisplayOptions(pView);
        }

        private FieldDisplayInfo[] GetRiskDisplayInfo()
        {
            if (m_pRiskInfo == null) return null;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            FieldDisplayInfo[] pFldInfo = null;

            int nAssetType = pRegInfo.GetActiveAssetType();

            // ID fields are always invisible
            // COF's are fixed locations
            // LOF's are fixed locations
            pFldInfo = new FieldDisplayInfo[108];

            // PIPE_ID field is invisible
            List<string> pCOFList = this.m_pRiskInfo.COFList;
            // A missing COF list ends with a warning and null, which leaves detail columns at
            // their defaults.
            if (pCOFList == null)
            {
                ServiceModule.ShowMsg("COF settings are empty or have not been setup yet.", MessageCategory.Warning);
                return null;
            }

            // Initialize field info based on visible columns

            for (int i = 0; i < pFldInfo.Length; i++)
            {
                // Every slot starts with a default FieldDisplayInfo so the index writes below
                // never hit null.
                pFldInfo[i] = new FieldDisplayInfo();
            }

            // Start showing including these fields
            pFldInfo[0].Visible = false;
            pFldInfo[2].DecimalPlaces = 2; // Length
            pFldInfo[3].DecimalPlaces = 2; // Risk Score
            pFldInfo[4].DecimalPlaces = 2;
            pFldInfo[5].DecimalPlaces = 2;

            // Set COF's

            for (int i = 7; i < pCOFList.Count + 7; i++)
            {
                // With a COF list of "A" and "B", slots 7 and 8 become "A (COF)" and "B (COF)",
                // and the next loop hides slots 9 through 66.
                pFldInfo[i].Caption = pCOFList[i - 7] + " (COF)";
            }

            // Hide other values
            for (int i = pCOFList.Count + 7; i <= 66; i++)
            {
                pFldInfo[i].Visible = false;
            }

            /////////////////////////////////////////
            // Set LOF's

            if (m_pRiskInfo.LOFDataSource == 1)
            {
                // LOF slots get captions only when LOFDataSource is 1; any other value hides slots
                // 67 through 107.
                List<string> LOFList = this.m_pRiskInfo.LOFList;

                if (LOFList != null)
                {
                    for (int i = 68; i < LOFList.Count + 68; i++)
                    {
                        // With two LOF names, slots 68 and 69 get " (LOF)" captions and the next
                        // loop hides slots 70 through 107.
                        pFldInfo[i].Caption = LOFList[i - 68] + " (LOF)";
                    }


                    // Hide other values
                    for (int i = LOFList.Count + 68; i <= 107; i++)
                    {
                        pFldInfo[i].Visible = false;
                    }
                }
            }
            else
            {
                for (int i = 67; i <= 107; i++)
                {
                    pFldInfo[i].Visible = false;
                }
            }

            return pFldInfo;
        }

        private void ApplyRiskGroupGridDisplayOptions()
        {
            // Group averages get three decimals when contribution weighting is active and two
            // otherwise; length and the minimum and maximum risk always use two.
            ApplyNumericFormat(gridViewReport, "Length", "n2");
            ApplyNumericFormat(gridViewReport, "AvgRisk", IsContributionWeighted() ? "n3" : "n2");
            ApplyNumericFormat(gridViewReport, "AvgNormRisk", IsContributionWeighted() ? "n3" : "n2");
            ApplyNumericFormat(gridViewReport, "MinRisk", "n2");
            ApplyNumericFormat(gridViewReport, "MaxRisk", "n2");

            SetColumnCaption(gridViewReport, "AvgRisk", "Avg Risk Score");
            SetColumnCaption(gridViewReport, "AvgNormRisk", "Avg Normalized Risk");

            // The customer count columns are filled only by pound grouping, which itself needs a
            // water application, so they are shown only there.
            bool bIsWater = AssetService.GetInstance().AssetRegInfo?.IsWater() ?? false;
            SetColumnVisible(gridViewReport, "IsolateCount", bIsWater);
            SetColumnVisible(gridViewReport, "LowPressCount", bIsWater);
        }

        // Add missing columns/captions to the expanded per-risk-group detail grid.
        private void ApplyRiskResultGridDisplayOptions(GridView pView)
        {
            if (pView == null) return;

            bool bContributionWeighted = IsContributionWeighted();
            // EnsureColumn adds a column when the view has none for the field, then forces it
            // visible with the given caption, so Length shows even when it was not generated.
            EnsureColumn(pView, "Length", "Length");

            // The weighted columns are shown only under contribution weighting and hidden
            // otherwise, matching the group-level formats chosen in
            // ApplyRiskGroupGridDisplayOptions.
            if (bContributionWeighted)
            {
                EnsureColumn(pView, "WeightedRiskScore", "Avg Risk Score");
                EnsureColumn(pView, "WeightedNormalizedRisk", "Avg Normalized Risk");
            }
            else
            {
                SetColumnVisible(pView, "WeightedRiskScore", false);
                SetColumnVisible(pView, "WeightedNormalizedRisk", false);
            }

            bool bIsWater = AssetService.GetInstance().AssetRegInfo?.IsWater() ?? false;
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

            // Formats go last and touch only columns that exist, so hidden weighted columns still
            // receive their three-decimal format when present.
            ApplyNumericFormat(pView, "RiskScore", "n2");
            ApplyNumericFormat(pView, "NormalizedRisk", "n2");
            ApplyNumericFormat(pView, "Length", "n2");
            ApplyNumericFormat(pView, "WeightedRiskScore", "n3");
            ApplyNumericFormat(pView, "WeightedNormalizedRisk", "n3");
        }

        private bool IsContributionWeighted()
        {
            // True only when a grouping model exists, the weighting flag is on or absent, and the
            // normalization method is not NoWeighting.
            return m_pDataInfo != null && GetApplyRiskWeighting() && m_pDataInfo.RiskNormMethod != GroupRiskNormMethod.NoWeighting;
        }

        // Read the optional ApplyRiskWeighting flag without making the
        // RiskGroupInfo model type mandatory for compilation.
        private bool GetApplyRiskWeighting()
        {
            var pProp = m_pDataInfo?.GetType().GetProperty("ApplyRiskWeighting", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            // A model without the property counts as weighting enabled, and so does a value that
            // is not a bool.
            if (pProp == null) return true;

            object pValue = pProp.GetValue(m_pDataInfo);
            return pValue is bool ? (bool)pValue : true;
        }

        private void ApplyNumericFormat(GridView pView, string sFieldName, string sFormat)
        {
            // A missing view or column is ignored, so callers can name fields that only some
            // layouts have; the two helpers below follow the same rule.
            var pColumn = pView?.Columns.ColumnByFieldName(sFieldName);
            if (pColumn == null) return;

            pColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            pColumn.DisplayFormat.FormatString = sFormat;
        }

        private void SetColumnCaption(GridView pView, string sFieldName, string sCaption)
        {
            var pColumn = pView?.Columns.ColumnByFieldName(sFieldName);
            if (pColumn == null) return;

            pColumn.Caption = sCaption;
        }

        private void SetColumnVisible(GridView pView, string sFieldName, bool bVisible)
        {
            var pColumn = pView?.Columns.ColumnByFieldName(sFieldName);
            if (pColumn == null) return;

            pColumn.Visible = bVisible;
        }

        private void EnsureColumn(GridView pView, string sFieldName, string sCaption)
        {
            if (pView == null) return;

            var pColumn = pView.Columns.ColumnByFieldName(sFieldName);
            // Adds an unbound-by-default column for the field when the view lacks one; an existing
            // column is reused and only its caption and visibility change.
            if (pColumn == null) pColumn = pView.Columns.AddField(sFieldName);

            pColumn.Caption = sCaption;
            pColumn.Visible = true;
        }

        #region Copy and paste

        private void grid_ProcessGridKey(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            try
            {
                // Clipboard text is split on CR and LF with empty entries dropped, so
                // "a\tb\r\nc\td" gives two rows, each written from the focused row and column
                // downwards.
                if (e.Control && (e.KeyCode == Keys.V)) // Handle Control + V
                {
                    string[] pasteRows = this.ClipboardData.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                    if (pasteRows.Length < 1) return;

                    // Each line goes to the next row handle, and the loop stops at the first
                    // invalid handle, so no line is written below the last row.
                    int focusedRowIndex = gridViewReport.FocusedRowHandle;

                    foreach (string rows in pasteRows)
                    {
                        this.AddRow(rows, focusedRowIndex++);
                        if (!gridViewReport.IsValidRowHandle(focusedRowIndex)) break;
                    }

                    // The key is marked handled only after a paste attempt; any exception from the
                    // clipboard or the cell writes is swallowed and the key passes through.
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                }
            }
            catch { }

        }

        private void AddRow(string data, int rowHandle)
        {
            if (data == string.Empty) return;
            string[] pasteValues = data.Split('\t');
            // Tab-separated values fill consecutive visible columns from the focused one; with
            // focused visible index 3 of 5 columns, "x\ty\tz" writes columns 3 and 4 and drops
            // "z".
            int i = gridViewReport.FocusedColumn.VisibleIndex;
            for (int j = 0; j < pasteValues.Length; j++)
            {
                if (i + j >= gridViewReport.VisibleColumns.Count) return;
                gridViewReport.SetRowCellValue(rowHandle, gridViewReport.VisibleColumns[i + j], pasteValues[j]);
            }
        }
        #endregion

        #region "Fetch Data in Background"

        private void FetchValveCriticalityInfo()
        {
            // After the first attempt the cached value, possibly null, is returned as is, even if
            // the service would now give data.
            if (m_bValveCritiChecked) return;

            if (m_pValveCritiInfo == null)
                m_pValveCritiInfo = AssetService.GetInstance().GetValveCriticalityInfo();

            m_bValveCritiChecked = true;
        }

        private bool ValidateInput()
        {
            if (m_pDataInfo == null) return false;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;

            // Check risk analysis results
            if (m_pRiskInfo.RiskResults == null || m_pRiskInfo.RiskResults.Count < 1)
            {
                // Grouping needs per-asset results from a prior risk analysis run.
                MessageBox.Show(this, "Risk results are empty.", "Risk");
                return false;
            }

            if (!pAssetReginfo.IsWater() && m_pDataInfo.GroupOption == RiskGroupOption.PoundId)
            {
                MessageBox.Show(this, "The Pound ID grouping option is only supported in Water applications.", "Risk");
                return false;
            }

            // Rather than rejecting the run, this rewrites the stored method to NoWeighting for
            // non-pipe assets, and for velocity or mass stress weighting outside water
            // applications.
            if (GetApplyRiskWeighting() && !pAssetReginfo.IsPipe(pAssetReginfo.GetActiveAssetType()) && m_pDataInfo.RiskNormMethod != GroupRiskNormMethod.NoWeighting)
            {
                m_pDataInfo.RiskNormMethod = GroupRiskNormMethod.NoWeighting;
            }
            else if (GetApplyRiskWeighting() && !pAssetReginfo.IsWater() && (m_pDataInfo.RiskNormMethod == GroupRiskNormMethod.VelocityStress || m_pDataInfo.RiskNormMethod == GroupRiskNormMethod.MassStress))
            {
                m_pDataInfo.RiskNormMethod = GroupRiskNormMethod.NoWeighting;
            }

            // Check grouping option
            if (!pAssetReginfo.IsPipe(pAssetReginfo.GetActiveAssetType()) && m_pDataInfo.GroupOption == RiskGroupOption.PoundId)
            {
                MessageBox.Show(this, "The Pound ID grouping option is only supported for pipe assets.", "Risk");
                return false;
            }

            // Field grouping needs a field name here; a name the layer lacks is caught later when
            // GetFieldGroupingResults looks the field up.
            if (m_pDataInfo.GroupOption == RiskGroupOption.GroupField && string.IsNullOrEmpty(m_pDataInfo.GroupField))
            {
                MessageBox.Show(this, "The asset group field is empty.", "Risk");
                return false;
            }

            // Grouping by Pound ID
            if (m_pDataInfo.GroupOption == RiskGroupOption.PoundId)
            {
                // Loading the valve data here lets DoWorkRun hand the cached object to pound
                // grouping without fetching again.
                FetchValveCriticalityInfo();
                if (m_pValveCritiInfo == null)
                {
                    MessageBox.Show(this, "Valve criticality data is empty.", "Risk");
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region "Grouping by field"

        private async Task<Dictionary<string, RiskGroupResult>> GetFieldGroupingResults(ProgressStatusInfo pStatusInfo, FeatureLayer pAssetLayer)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;

            // Risk results are indexed by AssetId; when two share an ID the later one wins.
            Dictionary<string, RiskResult> pRiskDict = new Dictionary<string, RiskResult>();
            foreach (RiskResult pRisk in m_pRiskInfo.RiskResults)
            {
                pRiskDict[pRisk.AssetId] = pRisk;
            }

            // Link asset
            bool bIsLink = pAssetLayer.ShapeType == esriGeometryType.esriGeometryPolyline;

            // Defined grouping results dictionary
            Dictionary<string, RiskGroupResult> pResults = new Dictionary<string, RiskGroupResult>();

            // Get asset ID field
            string sAssetIDFld = pRegInfo.GetActiveAssetIDField();
            if (string.IsNullOrEmpty(sAssetIDFld))
            {
                ServiceModule.ShowMsg("Asset ID field is empty.", MessageCategory.Warning);
                return null;
            }

            // Field indexes are resolved once before the scan, so each feature read is a
            // positional lookup.
            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sAssetIDFld);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find asset ID field.", MessageCategory.Warning);
                return null;
            }

            // Get asset group field

            int nAssetGroupFld = await LayerWrapper.FindFieldAsync(pAssetLayer, m_pDataInfo.GroupField);
            if (nAssetGroupFld < 0)
            {
                ServiceModule.ShowMsg("Could not find asset group field.", MessageCategory.Warning);
                return null;
            }


            // Search all features of the layer

            var pAssetCursor = await LayerWrapper.Search(pAssetLayer);
            if (pAssetCursor == null) return null;

            long nCount = await LayerWrapper.GetCount(pAssetLayer);

            int nTotal = (int)nCount;
            int nCounter = 0;

            // Cursor iteration runs on the ArcGIS queued thread. Cancelling returns from the
            // lambda with pResults partly filled; DoWorkRun then discards them because e.Cancel is
            // set.
            await QueuedTask.Run(() => {
                while (pAssetCursor.MoveNext())
                {
                    // Update progress bar - Count starts form 0
                    if (pStatusInfo != null && nTotal > 0)
                    {
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            return;
                        }

                        // Integer percent of the features already handled: with 250 features,
                        // counter 125 gives 50. Progress is reported only when the percent rises
                        // above the highest so far, so there are at most about 100 reports.
                        int nPercentage = (100 * nCounter / nTotal);
                        if (nPercentage > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = nPercentage;
                            pStatusInfo.Worker.ReportProgress(nPercentage);
                        }
                        nCounter++;
                    }

                    Feature pAssetFeature = (Feature)pAssetCursor.Current;
                    string sAssetID = StringHandling.DBObj2Str(pAssetFeature[nAssetIDFld]);
                    // Features without an ID, without a risk result or with an empty group value
                    // join no group.
                    if (string.IsNullOrEmpty(sAssetID)) continue;
                    if (!pRiskDict.ContainsKey(sAssetID))
                    {
                        continue; // Some asset might not have selctions
                    }

                    string sGroup = StringHandling.DBObj2Str(pAssetFeature[nAssetGroupFld]);
                    if (string.IsNullOrEmpty(sGroup)) continue;

                    if (!pResults.ContainsKey(sGroup))
                        pResults[sGroup] = new RiskGroupResult();

                    pResults[sGroup].Name = sGroup;

                    if (pResults[sGroup].RiskResults == null)
                        pResults[sGroup].RiskResults = new List<RiskResult>();

                    // Have a copy of the asset, so could change length values
                    RiskResult pNewResult = Newtonsoft.Json.JsonConvert.DeserializeObject<RiskResult>(Newtonsoft.Json.JsonConvert.SerializeObject(pRiskDict[sAssetID]));

                    // Only polyline layers contribute length: each feature's measured length goes
                    // onto its copy and is summed into the group, while other layers leave both at
                    // 0.
                    double rPipeLength = 0;
                    if (bIsLink)
                    {
                        rPipeLength = GISTools.GetPipeLength(pAssetFeature.GetShape(), false, 1000);

                        pResults[sGroup].Length += rPipeLength; // Accumulate length for the pound
                    }

                    pNewResult.Length = rPipeLength;

                    pResults[sGroup].RiskResults.Add(pNewResult);
                }
            });
            // Keys are the raw group field values, which also become each group's Name.
            return pResults;
        }

        #endregion

        #region "Grouping by Pound ID"

        private Dictionary<string, RiskGroupResult> GetPoundIDGroupingResults(ProgressStatusInfo pStatusInfo, ValveCriticalityInfo pValveCritiInfo)
        {
            // Null input or no pounds yields null, which DoWorkRun treats as a run with no groups.
            if (pValveCritiInfo == null) return null;
            if (pValveCritiInfo.PoundInfos == null || pValveCritiInfo.PoundInfos.Count < 1) return null;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return null;

            // Find the matching pipe ID
            // Pipe ID will be in the risk result, no need to run the join query
            // Risk results will have pipe-valve-ID

            // Risk results - key will be pipe ID
            Dictionary<string, RiskResult> pRiskDict = new Dictionary<string, RiskResult>();
            foreach (RiskResult pRisk in m_pRiskInfo.RiskResults)
            {
                pRiskDict[pRisk.AssetId] = pRisk;
            }

            // Compute length of each pound based on Length field of each pipe
            WaterModelInfo pModelInfo = pValveCritiInfo.ModelInfo;
            Dictionary<string, Pipe> pPipeDict = new Dictionary<string, Pipe>();

            // Without model info the pipe dictionary stays empty, so groups are still built but
            // every part and pound length stays at 0.
            if (pModelInfo != null)
            {
                // Pipe
                pPipeDict = pModelInfo.GetPipeDictionary(false);
            }

            // Defined grouping results dictionary
            Dictionary<string, RiskGroupResult> pResults = new Dictionary<string, RiskGroupResult>();
            int nTotal = pValveCritiInfo.PoundInfos.Count;
            int nCounter = 0;

            foreach (PoundInfo pPound in pValveCritiInfo.PoundInfos)
            {
                // progress
                if ( pStatusInfo != null && nTotal > 0)
                {
                    // Cancelling breaks out and returns the partial dictionary, which DoWorkRun
                    // ignores because e.Cancel is set.
                    if (pStatusInfo.Worker.CancellationPending)
                    {
                        pStatusInfo.WorkEventArgs.Cancel = true;
                        break;
                    }

                    int nPercentage = (100 * nCounter / nTotal); 
                    if (nPercentage > pStatusInfo.HighestPercentageReached)
                    {
                        pStatusInfo.HighestPercentageReached = nPercentage;
                        pStatusInfo.Worker.ReportProgress(nPercentage);
                    }
                    nCounter++;
                }

                // Pounds with no pipes or no ID are skipped and never appear as groups.
                if (pPound.PipeIDs == null || pPound.PipeIDs.Count < 1) continue;

                string sCriticality = pPound.PoundID;
                if (string.IsNullOrEmpty(sCriticality)) continue;

                // Need to add data for missing info
                if (!pResults.ContainsKey(sCriticality))
                    pResults[sCriticality] = new RiskGroupResult();

                // Pounds sharing an ID share one group: the customer counts are overwritten by the
                // last such pound, while pipes and lengths accumulate.
                pResults[sCriticality].Name = sCriticality;
                pResults[sCriticality].IsolateCount = pPound.CustomerCount;
                pResults[sCriticality].LowPressCount = pPound.GetLowPressureCustomCount();

                if (pResults[sCriticality].RiskResults == null)
                    pResults[sCriticality].RiskResults = new List<RiskResult>();

                foreach (string sAssetID in pPound.PipeIDs)
                {
                    if (string.IsNullOrEmpty(sAssetID)) continue;

                    // IDs that contain "_PART" after their first character are reduced with
                    // GetFirstToken before the risk lookup, so split parts find the risk result of
                    // their parent pipe.
                    string sPipeID = sAssetID;
                    if( sPipeID.IndexOf("_PART") > 0)
                        sPipeID = StringHandling.GetFirstToken(sPipeID, "_PART");
                    
                    if (!pRiskDict.ContainsKey(sPipeID))
                    {
                        continue;
                    }

                    if (pRiskDict[sPipeID] == null) continue;

                    // Each part gets its own JSON-cloned copy of the parent result but keeps its
                    // part ID, so parts stay separate rows and match model pipes by part ID later.
                    RiskResult pNewResult = Newtonsoft.Json.JsonConvert.DeserializeObject<RiskResult>(Newtonsoft.Json.JsonConvert.SerializeObject(pRiskDict[sPipeID]));

                    // Have to use part id
                    pNewResult.AssetId = sAssetID;

                    // Use the model length of each part
                    if (pPipeDict.ContainsKey(sAssetID))
                    {
                        // Length comes from the model pipe keyed by the full part ID; a part
                        // missing from the model is still listed, keeping the length cloned from
                        // the parent result.
                        pNewResult.Length = pPipeDict[sAssetID].Length;
                        pResults[sCriticality].Length += pPipeDict[sAssetID].Length; // Accumulate length for the pound
                    }
                    pResults[sCriticality].RiskResults.Add(pNewResult);
                }
            }

            return pResults;
        }

        #endregion

        #region Button events

        private async void btnRun_Click(object sender, EventArgs e)
        {
            if (m_pDataInfo == null) return;
            if (!ValidateInput()) return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // The configured layer name is used only in the message when the layer cannot be
            // found.
            string sLayer = pRegInfo.GetActiveAssetLayer();

            FeatureLayer pAssetLayer = AssetModule.GetActiveAssetLayer();
            if (pAssetLayer == null)
            {
                MessageBox.Show(this, "Asset layer " + sLayer + " is empty.", "Risk");
                return;
            }

            // Show progress window
            ProgressStatusInfo pProgressInfo = new ProgressStatusInfo("System Safety Run Status");
            // DoWorkRun is attached to the progress form's worker before Init, and the form is
            // shown modelessly, so this handler returns at once and the results arrive through
            // DoWorkRun.
            frmCreateProgressStatus frm = new frmCreateProgressStatus();

            // Add background process to the status window
            frm.BackgroundWorker.DoWork += new DoWorkEventHandler(DoWorkRun);
            if (!frm.Init(pProgressInfo, true)) return;
            frm.Show();
        }

        private void DoWorkRun(object sender, DoWorkEventArgs e)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            FeatureLayer pAssetLayer = AssetModule.GetActiveAssetLayer();
            if (pAssetLayer == null) return;

            #region "BackgroundWorker and Progress Bar - Pass to Backgound Worker"
            BackgroundWorker pWorker = sender as BackgroundWorker;

            // The status object comes from frmCreateProgressStatus.GetInstance() and is given the
            // worker and event args, so both grouping methods can report progress and see
            // cancellation.
            ProgressStatusInfo pProgresStatus = frmCreateProgressStatus.GetInstance().StatusInfo;
            pProgresStatus.Worker = pWorker;
            pProgresStatus.WorkEventArgs = e;

            #endregion

            #region "Execute Grouping - Implementation depends on the Option"

            Dictionary<string, RiskGroupResult> pResults = null;
            // Field grouping is asynchronous; this thread polls the task every 100 ms until it
            // finishes, then reads its result.
            if (m_pDataInfo.GroupOption == RiskGroupOption.GroupField)
            {
                Task<Dictionary<string, RiskGroupResult>> pTask = GetFieldGroupingResults(pProgresStatus, pAssetLayer);
                while (!pTask.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                pResults = pTask.Result;
            }
            else // Pound ID base
                pResults = GetPoundIDGroupingResults(pProgresStatus, m_pValveCritiInfo);

            #endregion

            // A cancelled run keeps the previous results and leaves the form clean.
            if (e.Cancel) return;

            // Clear previous results
            m_pDataInfo.ClearResults();

            if (pResults != null)
            {
                // The list is replaced rather than refilled, so the grid must be rebound below;
                // null results leave the model empty after ClearResults.
                m_pDataInfo.RiskGroupResults = pResults.Values.ToList();
                if (m_pDataInfo.RiskGroupResults != null)
                {
                    // Runs before GroupRisks, so any weights it sets on the child results are
                    // already in place when group values are computed.
                    ApplyPipeRiskWeightsToGroups(m_pDataInfo.RiskGroupResults);
                    // Compute group level risk scores
                    m_pDataInfo.GroupRisks();
                }
            }

            // Refresh display grid
            Invoke(new Action(() =>
            {
                // Grid changes must be made on the UI thread, hence Invoke; rebinding picks up the
                // new list object that the model now holds.
                grid.DataSource = m_pDataInfo.RiskGroupResults;
                gridViewReport.RefreshData();
                SetGroupNameCaption();
                ApplyRiskGroupGridDisplayOptions();
            }));

            // The form is marked dirty after every run that was not cancelled, including one that
            // produced no groups, so closing then asks about saving.
            m_bDirty = true;
        }

        private void ApplyPipeRiskWeightsToGroups(IEnumerable<RiskGroupResult> pGroups)
        {
            if (pGroups == null) return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            // Only water applications are weighted; for others the results are left unchanged.
            if (pRegInfo == null || !pRegInfo.IsWater()) return;

            FetchValveCriticalityInfo();
            if (m_pValveCritiInfo == null) return;

            // Flattens the children of all groups, skipping null groups, lists and entries, so a
            // single call weights every cloned result.
            List<RiskResult> pResults = pGroups
                .Where(p => p?.RiskResults != null)
                .SelectMany(p => p.RiskResults)
                .Where(p => p != null)
                .ToList();

            AssetModule.ApplyPipeRiskWeights(pResults, m_pValveCritiInfo);
        }

        private async void btnOptions_Click(object sender, EventArgs e)
        {
            if (m_pDataInfo == null) return;

            frmRiskGroupingOptions frm = new frmRiskGroupingOptions();
            // The options dialog edits m_pDataInfo in place and opens only when its Init succeeds;
            // nothing is regrouped until Run is pressed again.
            if (await frm.Init(m_pDataInfo))
            {
                frm.ShowDialog(this);
            }
        }

        private async void ZoomPoundArea(PoundInfo pPoundInfo, Dictionary<string, Pipe> pPipeDict)
        {
            if (pPoundInfo.PipeIDs == null || pPoundInfo.PipeIDs.Count < 1) return;

            // Create buffer on the map
            double rMinX = 0;
            double rMaxX = 0;
            double rMinY = 0;
            double rMaxY = 0;
            // nCounter marks the first vertex, which seeds all four bounds; vertices (2,5) and
            // (8,1) give an envelope from 2 to 8 in X and 1 to 5 in Y.
            long nCounter = 0;

            foreach (string sID in pPoundInfo.PipeIDs)
            {
                // Pound pipe IDs are looked up as full part IDs in the model pipe dictionary; IDs
                // missing from it add nothing to the bounds.
                if (!pPipeDict.ContainsKey(sID)) continue;
                Pipe pPipe = pPipeDict[sID];

                if (pPipe == null || pPipe.Points == null) continue;
                if (pPipe.Points.Count < 1) continue;

                foreach (Vertix pPt in pPipe.Points)
                {
                    if (nCounter == 0) // Initial value
                    {
                        rMinX = pPt.X;
                        rMaxX = pPt.X;
                        rMinY = pPt.Y;
                        rMaxY = pPt.Y;
                    }

                    if (pPt.X < rMinX) rMinX = pPt.X;
                    if (pPt.Y < rMinY) rMinY = pPt.Y;

                    if (pPt.X > rMaxX) rMaxX = pPt.X;
                    if (pPt.Y > rMaxY) rMaxY = pPt.Y;

                    nCounter++;
                }
            }

            // Build envelope covering all pipes in the group
            await QueuedTask.Run(() =>
            {
                // Building the envelope and zooming both run on the queued thread.
                var envelope = EnvelopeBuilderEx.CreateEnvelope(rMinX, rMinY, rMaxX, rMaxY);

                // Zoom to AOI
                AssetModule.ZoomTo(envelope);
            });

        }

        private async void btnZoom_Click(object sender, EventArgs e)
        {
            if (m_pDataInfo == null || m_pDataInfo.RiskGroupResults == null)
                if (gridViewReport.GetFocusedRow() == null) return;

            // Only a focused group row that has child results can be zoomed.
            RiskGroupResult pRec = gridViewReport.GetFocusedRow() as RiskGroupResult;
            if (pRec == null) return;
            if (pRec.RiskResults == null || pRec.RiskResults.Count < 1) return;

            if (m_pDataInfo.GroupOption == RiskGroupOption.PoundId)
            {
                FetchValveCriticalityInfo();

                if (m_pValveCritiInfo == null || m_pValveCritiInfo.ModelInfo == null || m_pValveCritiInfo.PoundInfos == null)
                {
                    ServiceModule.ShowMsg("Valve Criticality data is empty.", MessageCategory.Warning);
                    return;
                }

                // Find pipe list of the group
                PoundInfo pPundInfo = m_pValveCritiInfo.PoundInfos.FirstOrDefault(p => p.PoundID == pRec.Name);
                // A pound group's Name is its pound ID, so the pound is found by matching it; no
                // match ends the zoom silently.
                if (pPundInfo == null) return;

                // Cache pipe and junction data
                Dictionary<string, Pipe> pPipeDict = m_pValveCritiInfo.ModelInfo.GetPipeDictionary(false); // To have the proper feature ids
                Dictionary<string, Junction> pJunctionDict = m_pValveCritiInfo.ModelInfo.GetJunctionDictionary();

                // Draw pipes with green
                AssetModule.DrawPoundArea(pPundInfo, pPipeDict, pJunctionDict);

                // Zoom to pipe locations
                ZoomPoundArea(pPundInfo, pPipeDict);
            }
            else
            {
                // Get a list of asset IDs
                List<string> pIDList = pRec.RiskResults.Select(p => p.AssetId).ToList();
                if (pIDList == null || pIDList.Count < 1) return;

                // Find the id field
                AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
                string sIDFld = pRegInfo.GetActiveAssetIDField();
                if (string.IsNullOrEmpty(sIDFld)) return;

                int nAssetType = pRegInfo.GetActiveAssetType();

                FeatureLayer pAssetLayer = AssetModule.GetActiveAssetLayer();
                if (pAssetLayer == null) return;

                // Highlight features

                var pRowCursor = await LayerWrapper.Search(pAssetLayer, sIDFld, pIDList);

                // Features are fetched by an ID query on the active asset layer, and only
                // non-empty shapes are collected.
                List<Geometry> pGeoList = new List<Geometry>();

                await QueuedTask.Run(async () => {
                    while (pRowCursor.MoveNext())
                    {
                        Feature pFeature = (Feature)pRowCursor.Current;
                        if (pFeature == null) continue;

                        Geometry pGeo = pFeature.GetShape();
                        if (pGeo != null && !pGeo.IsEmpty) pGeoList.Add(pFeature.GetShape());
                    }
                });
                if (pGeoList.Count < 1) return;

                // Members are drawn as lines or points according to the layer's shape type; other
                // shape types are zoomed to but not drawn.
                if (pAssetLayer.ShapeType == esriGeometryType.esriGeometryPolyline)
                {
                    List<Polyline> pLineList = new List<Polyline>();
                    foreach (Geometry pGeo in pGeoList) pLineList.Add((Polyline)pGeo);

                    AssetModule.DrawLines(pLineList);
                }
                else if (pAssetLayer.ShapeType == esriGeometryType.esriGeometryPoint)
                {
                    List<MapPoint> pPointList = new List<MapPoint>();
                    foreach (Geometry pGeo in pGeoList) pPointList.Add((MapPoint)pGeo);

                    AssetModule.DrawPoints(pPointList);
                }

                await QueuedTask.Run(() =>
                {
                    // Zoom to AOI
                    Geometry pGeo = GeometryEngine.Instance.Union(pGeoList.ToArray());
                    // The union of all member shapes gives one geometry covering the whole group
                    // to zoom to.
                    AssetModule.ZoomToGeometry(pGeo);
                });
            }
        }

        private void btnClearResult_Click(object sender, EventArgs e)
        {
            if (m_pDataInfo == null || m_pDataInfo.RiskGroupResults == null) return;

            // Clears the model's list in place, so the grid, still bound to it, only needs a
            // refresh; m_bDirty is not set, so a clear on its own causes no save prompt.
            m_pDataInfo.RiskGroupResults.Clear();
            grid.RefreshDataSource();
        }

        private void frmSystemSafety_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void frmSystemSafety_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The form closes without a prompt unless a run has completed since it opened.
            if (!m_bDirty)
            {
                return;
            }
            DialogResult pResult = MessageBox.Show("Do you want to save risk grouping data to DB?", "Risk", MessageBoxButtons.YesNoCancel);
            if (pResult == DialogResult.Yes)
            {
                // A failed save keeps the form open; m_bOK and the usage log entry are set after
                // the save attempt either way.
                if (!this.SaveData()) e.Cancel = true;
                this.m_bOK = true;

                // Add usage log
                Logger.AddLog(LogArea.Risk, LogAction.Modified, "Risk Group", "", "Edit risk grouping data.");
            }
            else if (pResult == DialogResult.Cancel)
            {
                e.Cancel = true;
            }
        }

        private bool SaveData()
        {
            // Saves the whole RiskInfo, whose RiskGroupingInfo carries the current grouping
            // results and options.
            if (m_pRiskInfo == null) return false;

            // Return TRUE if success
            return AssetService.GetInstance().SaveRiskInfoToDB(m_pRiskInfo, false);
        }

        private void btnCopy_Click(object sender, EventArgs e)
        {
            gridViewReport.OptionsSelection.MultiSelect = true; // To allow multiple selection
            // Headers are turned on only for this full copy and turned off again afterwards, so
            // keyboard copies stay without headers as Init set them; multi-select stays on.
            gridViewReport.OptionsBehavior.CopyToClipboardWithColumnHeaders = true;

            gridViewReport.SelectAll();
            gridViewReport.CopyToClipboard();
            // Set back to default value
            gridViewReport.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
        }

        private void btnSelect_Click(object sender, EventArgs e)
        {
        }

        private void OnMapSelectionChanged(MapSelectionChangedEventArgs obj)
        {
            try
            {
                // Any exception thrown by Focus is swallowed.
                this.Focus();
            }
            catch { }

        }

        private void toolbar_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Validates the focused control on each toolbar click, since toolbar items do not take
            // focus from it.
            this.Validate();
        }

        #endregion

        #region "Submit Data"

        private async Task<Dictionary<string, List<Geometry>>> GetRiskGeometryList()
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return null;

            FeatureLayer pAssetLayer = AssetModule.GetActiveAssetLayer();
            if (pAssetLayer == null) return null;


            // Maps each group name to the geometries of its members; btnMap_Click buffers each
            // list into one polygon per group.
            Dictionary<string, List<Geometry>> pDict = new Dictionary<string, List<Geometry>>();

            // Handle Pound ID by creating line strings in place of poin assets

            if (m_pDataInfo.GroupOption == RiskGroupOption.PoundId)
            {
                // Pound groups hold model part IDs, so their geometry is built from model pipe
                // vertices instead of being read from the layer.
                FetchValveCriticalityInfo();

                if (m_pValveCritiInfo == null || m_pValveCritiInfo.ModelInfo == null)
                {
                    ServiceModule.ShowMsg("Valve criticality data is empty.", MessageCategory.Warning);
                    return null;
                }

                // Cache pipe data
                Dictionary<string, Pipe> pPipeDict = m_pValveCritiInfo.ModelInfo.GetPipeDictionary(false); // To have the proper feature ids
                
                foreach (RiskGroupResult pGroup in m_pDataInfo.RiskGroupResults)
                {
                    if (string.IsNullOrEmpty(pGroup.Name)) continue;
                    if (pGroup.RiskResults == null || pGroup.RiskResults.Count < 1) continue;

                    // Create dictionary entry
                    if (!pDict.ContainsKey(pGroup.Name))
                        pDict[pGroup.Name] = new List<Geometry>();

                    foreach (RiskResult pRisk in pGroup.RiskResults)
                    {
                        if (string.IsNullOrEmpty(pRisk.AssetId)) continue;
                        if (!pPipeDict.ContainsKey(pRisk.AssetId)) continue;

                        Pipe pPipe = pPipeDict[pRisk.AssetId];
                        if (pPipe == null || pPipe.Points == null) continue;

                        // Need to convert to a map point with spatial reference
                        var pGeo = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pPipe.Points));
                        // Groups keep an entry even when none of their parts yield a polyline;
                        // btnMap_Click skips such empty lists.
                        if (pGeo == null) continue;

                        pDict[pGroup.Name].Add(pGeo);
                    }
                }
            }
            else  // Handle pipe asset
            {
                string sIDFld = pAssetReginfo.GetActiveAssetIDField();

                int nIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sIDFld);
                if (nIDFld < 0)
                {
                    ServiceModule.ShowMsg("Could not find asset ID field.", MessageCategory.Warning);
                    return null;
                }
                // Reads every feature of the layer and keeps those whose ID appears in the model's
                // asset-to-group map.
                var pRowCursor = await LayerWrapper.Search(pAssetLayer);

                // Get ID-Category pairs
                Dictionary<string, string> pGroupDict = m_pDataInfo.GetAssetRiskGroupDictionary();
                // An empty asset-to-group map ends with a warning and null, so nothing is drawn.
                if (pGroupDict == null || pGroupDict.Count < 1)
                {
                    ServiceModule.ShowMsg("Risk group data is empty.", MessageCategory.Warning);
                    return null;
                }

                await QueuedTask.Run(async () => {
                    while (pRowCursor.MoveNext())
                    {
                        Feature pFeature = (Feature)pRowCursor.Current;
                        if (pFeature == null) continue;

                        string sAssetID = StringHandling.DBObj2Str(pFeature[nIDFld]);
                        if (string.IsNullOrEmpty(sAssetID)) continue;
                        if (!pGroupDict.ContainsKey(sAssetID)) continue;

                        string sGroup = pGroupDict[sAssetID];
                        if (string.IsNullOrEmpty(sGroup)) continue;

                        // Create dictionary entry
                        if (!pDict.ContainsKey(sGroup))
                            pDict[sGroup] = new List<Geometry>();

                        Geometry pGeo = pFeature.GetShape();
                        // Group keys come from the map's values, so any group with no matching
                        // feature never gets an entry.
                        if (pGeo != null && !pGeo.IsEmpty) pDict[sGroup].Add(pFeature.GetShape());
                    }
                });
            }

            return pDict;
        }

        private async void btnMap_Click(object sender, EventArgs e)
        {
            // Needs results from a completed run; otherwise nothing happens.
            if (m_pDataInfo == null || m_pDataInfo.RiskGroupResults == null) return;
            if (m_pDataInfo.RiskGroupResults.Count < 1) return;

            Map pMap = null;
            // Needs an active map view; its spatial reference is used if the output layer has to
            // be created.
            if (MapView.Active != null) pMap = MapView.Active.Map;
            if (pMap == null) return;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return;

            try
            {
                // We need to get geometry first
                Dictionary<string, List<Geometry>> pDict = await GetRiskGeometryList();
                if (pDict == null || pDict.Count < 1) return;

                // Create GDB layer if needed
                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer("RiskGroups");
                // Reuses an existing RiskGroups layer; otherwise creates a geodatabase at the
                // project key plus ".gdb" in the map's spatial reference and adds its RiskGroups
                // class as a layer.
                if (pLayer == null)
                {
                    // Current map from the project info
                    string sPath = ProjectService.GetInstance().GetProjectKey(); // Project locat + Project ID
                    if (string.IsNullOrEmpty(sPath)) return;

                    sPath = sPath + ".gdb";

                    // Assign same spatial reference

                    SpatialReference pSpatialRef = pMap.SpatialReference;

                    if (!await GISTools.CreateRiskGroupGeodatabase(sPath, pSpatialRef)) return;

                    FeatureLayer pNewLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + @"\RiskGroups", "RiskGroups");
                    pLayer = pNewLayer;
                }

                if (pLayer == null) return;

                // All feature class edits run on the queued thread: existing rows are deleted, one
                // buffered polygon per group is inserted and flushed, then the layer is rendered
                // by MaxRiskLevel.
                await QueuedTask.Run(async () => 
                {
                    // Get feature class definition
                    FeatureClass pFeatureClass = pLayer.GetFeatureClass();
                    if (pFeatureClass == null) return;

                    // Delete all features
                    // With QueryFilter() - Delete all features of the layer
                    pFeatureClass.DeleteRows(new QueryFilter());

                    // Open a table
                    using (InsertCursor insertCursor = pFeatureClass.CreateInsertCursor())
                    using (RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer())
                    {
                        // Groups with no name or no geometry are skipped and get no polygon.
                        foreach (RiskGroupResult pGroup in m_pDataInfo.RiskGroupResults)
                        {
                            if (string.IsNullOrEmpty(pGroup.Name)) continue;
                            if (!pDict.ContainsKey(pGroup.Name))
                            {
                                continue;
                            }

                            if (pDict[pGroup.Name] == null || pDict[pGroup.Name].Count < 1) continue;

                            // Use the symbol size variable stored in this model
                            // Defaults to 5 meters
                            double rBuffer = m_pDataInfo.SymbolSize;
                            // A SymbolSize of zero or less falls back to 5; buffering the whole
                            // list returns one geometry covering all members of the group.
                            if (rBuffer <= 0) rBuffer = 5;

                            Geometry pGeometry = GeometryEngine.Instance.Buffer(pDict[pGroup.Name], rBuffer);
                            if (pGeometry == null) continue;

                            // Assign shape
                            rowBuffer["Shape"] = pGeometry;


                            // Assign other fields
                            foreach (System.Reflection.PropertyInfo prop in pGroup.GetType().GetProperties())
                            {
                                try
                                {
                                    // Every public property except UID is written to the field of
                                    // the same name; properties the row buffer rejects throw and
                                    // are skipped by the catch.
                                    if (prop.Name == "UID") continue;
                                    if (prop.GetValue(pGroup) == null)
                                    {
                                        rowBuffer[prop.Name] = null;
                                    }
                                    else
                                    {
                                        rowBuffer[prop.Name] = prop.GetValue(pGroup);
                                    }
                                }
                                catch
                                {
                                }
                            }
                            // Insert all features
                            insertCursor.Insert(rowBuffer);
                        }
                        // Execute the insert operation
                        insertCursor.Flush();
                    }

                    // Color code based on Max risk level
                    await ColorCodeRiskLevelAsync(pLayer, "MaxRiskLevel");
                });
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
            }
        }

        private async Task ColorCodeRiskLevelAsync(FeatureLayer flyr, string sField = "Risk")
        {
            // Builds a unique value renderer on sField: values "0" to "4" map to Negligible, Low,
            // Medium, High and Extreme, each with its own fill color, and any other value uses the
            // default symbol.
            var listUniqueValuesCat1 = new List<CIMUniqueValue>();
            listUniqueValuesCat1.Add(new CIMUniqueValue() { FieldValues = new string[] { "0" } });
            var uniqueValueClassCat1 = new CIMUniqueValueClass()
            {
                Editable = true,
                Label = "Negligible",
                Patch = PatchShape.Default,
                Symbol = MappingTool.GetDefaultPolygonSymbolRef(ColorFactory.Instance.CreateRGBColor(173, 216, 230, 100), 2),
                Visible = true,
                Values = listUniqueValuesCat1.ToArray()
            };

            var listUniqueValuesCat2 = new List<CIMUniqueValue>();
            listUniqueValuesCat2.Add(new CIMUniqueValue() { FieldValues = new string[] { "1" } });
            var uniqueValueClassCat2 = new CIMUniqueValueClass()
            {
                Editable = true,
                Label = "Low",
                Patch = PatchShape.Default,
                Symbol = MappingTool.GetDefaultPolygonSymbolRef(ColorFactory.Instance.CreateRGBColor(144, 238, 144, 100), 2),
                Visible = true,
                Values = listUniqueValuesCat2.ToArray()
            };

            var listUniqueValuesCat3 = new List<CIMUniqueValue>();
            listUniqueValuesCat3.Add(new CIMUniqueValue() { FieldValues = new string[] { "2" } });
            var uniqueValueClassCat3 = new CIMUniqueValueClass()
            {
                Editable = true,
                Label = "Medium",
                Patch = PatchShape.Default,
                Symbol = MappingTool.GetDefaultPolygonSymbolRef(ColorFactory.Instance.CreateRGBColor(204, 204, 0, 100), 2),
                Visible = true,
                Values = listUniqueValuesCat3.ToArray()
            };

            var listUniqueValuesCat4 = new List<CIMUniqueValue>();
            listUniqueValuesCat4.Add(new CIMUniqueValue() { FieldValues = new string[] { "3" } });
            var uniqueValueClassCat4 = new CIMUniqueValueClass()
            {
                Editable = true,
                Label = "High",
                Patch = PatchShape.Default,
                Symbol = MappingTool.GetDefaultPolygonSymbolRef(ColorFactory.Instance.CreateRGBColor(255, 165, 0, 100), 2),
                Visible = true,
                Values = listUniqueValuesCat4.ToArray()
            };

            var listUniqueValuesCat5 = new List<CIMUniqueValue>();
            listUniqueValuesCat5.Add(new CIMUniqueValue() { FieldValues = new string[] { "4" } });
            var uniqueValueClassCat5 = new CIMUniqueValueClass()
            {
                Editable = true,
                Label = "Extreme",
                Patch = PatchShape.Default,
                Symbol = MappingTool.GetDefaultPolygonSymbolRef(ColorFactory.Instance.CreateRGBColor(255, 127, 80, 100), 2),
                Visible = true,
                Values = listUniqueValuesCat5.ToArray()
            };

            // Create the unique value groups

            var listUniqueValueClasses = new List<CIMUniqueValueClass>() { uniqueValueClassCat1, uniqueValueClassCat2, uniqueValueClassCat3, uniqueValueClassCat4, uniqueValueClassCat5 };

            // All five classes sit in a single group, in order from Negligible to Extreme.
            var uvg = new CIMUniqueValueGroup()
            {
                Classes = listUniqueValueClasses.ToArray()
            };

            var listUniqueValueGroups = new List<CIMUniqueValueGroup>() { uvg };

            // The default symbol uses the same color as Negligible, so values outside 0 to 4 look
            // the same as level 0.
            var uvr = new CIMUniqueValueRenderer()
            {
                UseDefaultSymbol = true,
                DefaultLabel = "all other values",
                DefaultSymbol = MappingTool.GetDefaultPolygonSymbolRef(ColorFactory.Instance.CreateRGBColor(173, 216, 230, 100), 2),
                Groups = listUniqueValueGroups.ToArray(),
                Fields = new string[] { sField }
            };

            // Contains no await, so it completes synchronously on the caller's thread;
            // btnMap_Click calls it inside QueuedTask.Run, and SetRenderer replaces the layer's
            // current renderer.
            flyr.SetRenderer(uvr);
        }
        #endregion

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out a toolbar above a panel whose grid fills the rest, with btnSelect hidden, and
        /// wires the button clicks, MasterRowExpanded, FormClosing and KeyDown; the filter and
        /// paste handlers are wired in Init instead.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmEditRiskGrouping));
            this.toolbar = new System.Windows.Forms.ToolStrip();
            this.btnSelect = new System.Windows.Forms.ToolStripButton();
            this.btnCopy = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btnRun = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.btnMap = new System.Windows.Forms.ToolStripButton();
            this.btnClearResult = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.grid = new DevExpress.XtraGrid.GridControl();
            this.gridViewReport = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolbar.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewReport)).BeginInit();
            this.SuspendLayout();
            // 
            // toolbar
            // 
            this.toolbar.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolbar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSelect,
            this.btnCopy,
            this.toolStripSeparator4,
            this.btnRun,
            this.toolStripSeparator1,
            this.btnZoom,
            this.btnMap,
            this.btnClearResult,
            this.toolStripSeparator2,
            this.btnOptions});
            this.toolbar.Location = new System.Drawing.Point(10, 0);
            this.toolbar.Name = "toolbar";
            this.toolbar.Size = new System.Drawing.Size(940, 27);
            this.toolbar.TabIndex = 20;
            this.toolbar.Text = "Map";
            this.toolbar.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolbar_ItemClicked);
            // 
            // btnSelect
            // 
            this.btnSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnSelect.Image")));
            this.btnSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(29, 24);
            this.btnSelect.Text = "Select";
            this.btnSelect.ToolTipText = "Select";
            this.btnSelect.Visible = false;
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // btnCopy
            // 
            this.btnCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnCopy.Image = ((System.Drawing.Image)(resources.GetObject("btnCopy.Image")));
            this.btnCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(29, 24);
            this.btnCopy.Text = "Copy";
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 27);
            // 
            // btnRun
            // 
            this.btnRun.Image = ((System.Drawing.Image)(resources.GetObject("btnRun.Image")));
            this.btnRun.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(58, 24);
            this.btnRun.Text = "Run";
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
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
            this.btnMap.ToolTipText = "Color code risk group based on Max Risk Level";
            this.btnMap.Click += new System.EventHandler(this.btnMap_Click);
            // 
            // btnClearResult
            // 
            this.btnClearResult.Image = ((System.Drawing.Image)(resources.GetObject("btnClearResult.Image")));
            this.btnClearResult.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClearResult.Name = "btnClearResult";
            this.btnClearResult.Size = new System.Drawing.Size(117, 24);
            this.btnClearResult.Text = "Clear Results";
            this.btnClearResult.Click += new System.EventHandler(this.btnClearResult_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            // 
            // btnOptions
            // 
            this.btnOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnOptions.Image")));
            this.btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(85, 24);
            this.btnOptions.Text = "Options";
            this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.grid);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(10, 27);
            this.panel1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(940, 523);
            this.panel1.TabIndex = 21;
            // 
            // grid
            // 
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.grid.Location = new System.Drawing.Point(0, 0);
            this.grid.MainView = this.gridViewReport;
            this.grid.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.grid.Name = "grid";
            this.grid.Size = new System.Drawing.Size(940, 523);
            this.grid.TabIndex = 21;
            this.grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewReport});
            // 
            // gridViewReport
            // 
            this.gridViewReport.DetailHeight = 437;
            this.gridViewReport.GridControl = this.grid;
            this.gridViewReport.Name = "gridViewReport";
            this.gridViewReport.MasterRowExpanded += new DevExpress.XtraGrid.Views.Grid.CustomMasterRowEventHandler(this.Grid_MasterRowExpanded);
            // 
            // frmEditRiskGrouping
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(960, 562);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolbar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmEditRiskGrouping";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Risk Grouping";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmSystemSafety_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmSystemSafety_KeyDown);
            this.toolbar.ResumeLayout(false);
            this.toolbar.PerformLayout();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewReport)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
