/*
 * Shows a set of manhole inspections in a master-detail grid and lets the user edit them, choose a
 * defect-code standard, paste clipboard text into cells, and import more inspections from Access
 * .mdb files or a survey-data form. Each inspection row expands into two child lists: index 0 is
 * Conditions and index 1 is Connections. Init must run first: it stores or merges the inspection
 * set, sets the title, loads the grid and builds the standards menu. Imports remove incoming
 * records that match an existing manhole number and date, renumber colliding IDs, optionally
 * deactivate older records per manhole, and rebind the grid. Whenever data changes, m_bDirty and
 * btnSave.Enabled are set together.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using CyneTra.Core.Survey;
using CyneTra.Core.Common;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.AssetModule.ServiceInspection;

namespace CyneTra.AssetModule
{
    public partial class frmManholeInspection : Form
    {
        /// <summary>
        /// The inspection set being edited; Init and the ImportData overloads read, append to or
        /// replace its Inspections list, and the grid is bound to that list.
        /// </summary>
        private ManholeInspectionInfo m_pInspectionInfo = null;
        private ToolStrip toolStrip1;
        private ToolStripDropDownButton btnStandards;
        private ToolStripButton btnDelete;
        private ToolStripButton btnScore;
        private DevExpress.XtraGrid.GridControl grid;
        private DevExpress.XtraGrid.Views.Grid.GridView gridMaster;
        private DevExpress.XtraGrid.Columns.GridColumn colInspectionID;
        private ToolStripSeparator toolStripSeparator1;
        private DevExpress.XtraGrid.Columns.GridColumn colDate;
        private DevExpress.XtraGrid.Columns.GridColumn colMedia;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton btnHoloView;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton btnDefectCode;
        private DevExpress.XtraGrid.Columns.GridColumn colPeakScore;
        private DevExpress.XtraGrid.Columns.GridColumn colQuickScore;
        private DevExpress.XtraGrid.Columns.GridColumn colTotalScore;
        private DevExpress.XtraGrid.Columns.GridColumn colMeanScore;
        private DevExpress.XtraGrid.Columns.GridColumn colStructualPeakScore;
        private DevExpress.XtraGrid.Columns.GridColumn colOMPeakScore;
        private ToolStripButton btnZoom;
        private ToolStripButton btnRehabCost;
        private DevExpress.XtraGrid.Columns.GridColumn colTotalDraft;
        private ToolStripButton btnHeatMap;
        private ToolStripSplitButton btnImport;
        private ToolStripMenuItem mnuImportSurveyData;
        private ToolStripMenuItem mnuImportT4Vault;
        private ToolStripButton btnClear;
        private ToolStripSeparator toolStripSeparator4;
        private DevExpress.XtraGrid.Views.Grid.GridView gridDetail;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn2;
        private DevExpress.XtraGrid.Columns.GridColumn colManholeID;
        private DevExpress.XtraGrid.Columns.GridColumn colManholeNum;
        private DevExpress.XtraGrid.Columns.GridColumn colSourceID;
        private DevExpress.XtraGrid.Columns.GridColumn colActive;
        private ToolStripButton btnCopy;
        private ToolStripDropDownButton mnuFile;
        private ToolStripMenuItem mnuSaveAs;
        private ToolStripMenuItem mnuOpen;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem mnuExportCSV;
        private ToolStripButton btnAllRecords;
        private ToolStripButton btnSelectedRecords;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripButton btnSelect;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripMenuItem mnuCondtionTable;
        private ToolStripSplitButton btnBulkEditing;
        private ToolStripMenuItem mnuFieldCalculator;
        private ToolStripMenuItem mnuDefectCode;
        private ToolStripMenuItem mnuCost;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripButton btnSave;
        private ToolStripSplitButton btnOptions;
        private ToolStripMenuItem mnuFieldOptions;
        private DevExpress.XtraGrid.Views.Grid.GridView gridConnection;
        private ToolStripMenuItem mnuConnectionTable;
        private ToolStripMenuItem mnuImportITPipes;
        private ToolStripSplitButton btnValidate;
        private ToolStripMenuItem mnuUpdateAssetData;
        private ToolStripMenuItem mnuAssetUpdateHistory;
        private ToolStripMenuItem mnuRefreshActiveStatus;
        private ToolStripSeparator toolStripSeparator9;
        private ToolStripSeparator toolStripSeparator10;
        private PacpMdbInspectionImportResult m_semanticPacpImportResult;
        private ManholeInspectionCsvExportResult m_semanticCsvExportResult;
        private ManholeInspectionValidationResult m_semanticValidationResult;

        /// <summary>
        /// Gets or sets the ClipboardData property value.
        /// </summary>
        private string ClipboardData
        {
            get
            {
                // Only plain text is returned; an empty string stands in for a missing data object
                // or non-text content, so callers can split the result without a null check.
                IDataObject iData = Clipboard.GetDataObject();
                if (iData == null)
                    return ("");
                else if (iData.GetDataPresent(DataFormats.Text))
                    return ((string)iData.GetData(DataFormats.Text));
                else
                    return ("");
            }
            set
            {
                Clipboard.SetDataObject(value);
            }
        }
        /// <summary>
        /// Yields an empty string before Init has stored an inspection set, or when the set has no
        /// name.
        /// </summary>
        public string InspectionInfoName => m_pInspectionInfo?.Name ?? string.Empty;
        /// <summary>
        /// Set alongside btnSave.Enabled whenever an import or a standard change alters the data;
        /// Init clears it again.
        /// </summary>
        private bool m_bDirty = false;
        public bool m_bOK = false;
        private bool m_bReadOnly = false;
        /// <summary>
        /// A value of zero or below means no filter; BuildInitialFilterString returns an empty
        /// string for it.
        /// </summary>
        private long m_nInitialInspectionFilterId = -1;
        public long m_nSelectCount = 0;
        public long m_nTotalCount = 0;
        private global::System.ComponentModel.IContainer components = null;
        private readonly List<string> m_semanticPacpMdbPaths = new List<string>();
        private string m_semanticCsvExportDirectory = string.Empty;

        public frmManholeInspection()
        {
            InitializeComponent();

            m_bDirty = false;
            m_bOK = false;
        }

        /// <summary>
        /// When bMerge is set and inspections are already loaded, only pInspectionInfo.Inspections
        /// is merged in, and its name, comment and standard are ignored; otherwise the incoming
        /// object replaces the current one and must not be null.
        /// </summary>
        public bool Init(ManholeInspectionInfo pInspectionInfo, long nID = -1, bool bMerge = false, bool bReadOnly = false)
        {
            m_bReadOnly = bReadOnly;
            m_nInitialInspectionFilterId = nID;
            if (bMerge)
            {
                if (m_pInspectionInfo != null && m_pInspectionInfo.Inspections != null &&
                    m_pInspectionInfo.Inspections.Count > 0)
                {
                    ImportData(pInspectionInfo.Inspections);
                }
                else
                {
                    m_pInspectionInfo = pInspectionInfo;
                }
            }
            else
                m_pInspectionInfo = pInspectionInfo;

            // Guarantees a non-null list, so later Count, Max and AddRange calls and the grid
            // binding have something to work on.
            if (m_pInspectionInfo.Inspections == null)
                m_pInspectionInfo.Inspections = new List<ManholeInspection>();

            m_bDirty = false;
            this.Text = "Manhole Inspection - " + m_pInspectionInfo.Name;
            if (!string.IsNullOrEmpty(m_pInspectionInfo.Comment))
            {
                this.Text += " - " + m_pInspectionInfo.Comment;
            }
            // ReadData as written always returns true, so the read-only branch below depends only
            // on bReadOnly.
            var bRet = ReadData();

            InitializeStandardsDropdown();

            if (bRet && m_bReadOnly)
            {
                // Read-only mode disables the whole toolbar, including import and save, as well as
                // in-grid editing.
                toolStrip1.Enabled = false;

                gridMaster.OptionsBehavior.Editable = false;
            }

            gridMaster.OptionsView.ColumnAutoWidth = false;
            btnSave.Enabled = false;

            return bRet;
        }

        /// <summary>
        /// Items are cleared first so that repeated calls do not duplicate entries. The stored
        /// standard Id is matched case-insensitively, with a fallback to the "macp-v7" entry (exact
        /// case). When neither matches, the info object and button text are left unchanged and no
        /// item is checked.
        /// </summary>
        private void InitializeStandardsDropdown()
        {
            btnStandards.DropDownItems.Clear();

            var standards = AssetService.GetInstance().GetDefectCodeStandards(0);
            var currentStandard = standards.FirstOrDefault(item =>
                string.Equals(item.Id, m_pInspectionInfo.DefectCodeStandardId, StringComparison.OrdinalIgnoreCase)) ??
                standards.FirstOrDefault(item => item.Id == "macp-v7");
            if (currentStandard != null)
            {
                // Writing the matched Id back replaces a stored Id that differs only in case with
                // the list's own spelling, and it keeps the Revision in step with the Id.
                m_pInspectionInfo.DefectCodeStandardId = currentStandard.Id;
                m_pInspectionInfo.DefectCodeStandardRevision = currentStandard.Revision;
                btnStandards.Text = "Defect Codes: " + currentStandard.Name;
            }

            foreach (var standard in standards)
            {
                var item = new ToolStripMenuItem(standard.Name);
                item.Tag = standard.Id;
                item.Checked = currentStandard?.Id == standard.Id;
                // Each item's handler captures its own item and the standards list. Clicking it
                // stores that standard's Id and Revision, rechecks the items by reference so
                // exactly one is ticked, and marks the form dirty.
                item.Click += (sender, args) =>
                {
                    // The tag was taken from this same list, so First finds an entry; if two
                    // standards share an Id, the first of them wins.
                    var selected = standards.First(value => value.Id == item.Tag?.ToString());
                    m_pInspectionInfo.DefectCodeStandardId = selected.Id;
                    m_pInspectionInfo.DefectCodeStandardRevision = selected.Revision;
                    btnStandards.Text = "Defect Codes: " + selected.Name;
                    foreach (ToolStripMenuItem menuItem in btnStandards.DropDownItems)
                    {
                        menuItem.Checked = ReferenceEquals(menuItem, item);
                    }

                    m_bDirty = true;
                    btnSave.Enabled = true;
                };
                btnStandards.DropDownItems.Add(item);
            }
        }

        /// <summary>
        /// Merges a ready-built list that already carries its child lists. If nothing is loaded
        /// yet, the incoming list (even a null one) simply becomes the list, with no duplicate
        /// checks or deactivation.
        /// </summary>
        private void ImportData(List<ManholeInspection> pInspections)
        {
            AssetRegInfo pInfo = AssetService.GetInstance().AssetRegInfo;
            if (m_pInspectionInfo.Inspections != null && m_pInspectionInfo.Inspections.Count > 0)
            {
                if (pInspections != null)
                {
                    // Remove those duplicated inspections first
                    RemoveExistingInspections(pInspections);

                    // When every incoming record was a duplicate, nothing is added and the dirty
                    // state is left as it was.
                    if (pInspections.Count > 0)
                    {
                        // Change the inspection ID to avoid duplication
                        ResolveIDConflicts(pInspections);

                        m_pInspectionInfo.Inspections.AddRange(pInspections);

                        // Deactivation runs over the whole merged list, so existing records can be
                        // switched off by newer imported ones.
                        if (pInfo.DeactivateOldInspRec) DeactiveOldRec(m_pInspectionInfo.Inspections, pInfo.DeactivateBuffer);

                        m_bDirty = true;
                        btnSave.Enabled = true;
                    }
                }
            }
            else
            {
                m_pInspectionInfo.Inspections = pInspections;
                m_bDirty = true;
                btnSave.Enabled = true;
            }

            // Rebinding is needed because the list object may have been replaced in the else
            // branch.
            grid.DataSource = m_pInspectionInfo.Inspections;
            gridMaster.RefreshData();
        }

        private bool ReadData()
        {
            SetDatasourceAsync(true);

            return true;
        }

        /// <summary>
        /// For example, an ID of 42 gives "[InspectionID] = 42", while 0 or -1 gives an empty
        /// string, which clears any active filter.
        /// </summary>
        private string BuildInitialFilterString()
        {
            if (m_nInitialInspectionFilterId <= 0)
            {
                return string.Empty;
            }

            return $"[InspectionID] = {m_nInitialInspectionFilterId}";
        }

        private void ApplyInitialFilters()
        {
            if (gridMaster == null)
            {
                return;
            }

            gridMaster.ActiveFilterString = BuildInitialFilterString();
        }

        /// <summary>
        /// LocateByValue returns a negative handle when no row holds that ID, in which case the
        /// focus is left where it was.
        /// </summary>
        private void FocusInspectionRow(long inspectionId)
        {
            if (gridMaster == null || inspectionId <= 0)
            {
                return;
            }

            var handle = gridMaster.LocateByValue("InspectionID", inspectionId);
            if (handle < 0)
            {
                return;
            }

            gridMaster.FocusedRowHandle = handle;
            gridMaster.MakeRowVisible(handle);
        }

        /// <summary>
        /// The filter is applied before the row is focused, and a minimized window is restored
        /// before BringToFront so the form actually appears. An ID of zero or below clears the
        /// filter and skips focusing.
        /// </summary>
        public void ApplyExternalInspectionFilter(long inspectionId)
        {
            m_nInitialInspectionFilterId = inspectionId;
            ApplyInitialFilters();
            FocusInspectionRow(inspectionId);
            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = FormWindowState.Normal;
            }

            BringToFront();
            Activate();
        }

        /// <summary>
        /// Ctrl+V pastes one clipboard line per row, starting at the focused row and cell.
        /// RemoveEmptyEntries drops the blank pieces a CRLF split would produce. Pasting stops at
        /// the last valid row, so no rows are added. For example, "a\tb\r\nc\td" with focus on row
        /// 3, visible column 1 writes a and b into row 3 columns 1 and 2, then c and d into row 4,
        /// if row 4 exists.
        /// </summary>
        private void grid_ProcessGridKey(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Control && e.KeyCode == Keys.V)
                {
                    // Get the string value held in the clipboard      
                    string[] RowData = ClipboardData.Split(new char[] { '\r', '\n' },
                        StringSplitOptions.RemoveEmptyEntries);
                    if (RowData.Length < 1)
                        return;

                    // Paste the copied data into the DataGridview
                    // starting at the selected cell
                    int nRow = gridMaster.FocusedRowHandle;
                    foreach (string s in RowData)
                    {
                        AddRow(s, nRow++);
                        // nRow has already been advanced here, so this tests the row the next line
                        // would go into.
                        if (!gridMaster.IsValidRowHandle(nRow))
                            break;
                    }

                    e.SuppressKeyPress = true;
                    e.Handled = true;
                }
            }
            catch { }
        }
        /// <summary>
        /// Splits one line on tabs and writes the values into consecutive visible columns, starting
        /// at the focused column's visible index. Values beyond the last visible column are
        /// dropped, and the values are passed to the grid as strings.
        /// </summary>
        private void AddRow(string data, int rowHandle)
        {
            if (data == string.Empty)
                return;

            string[] vals = data.Split('\t');
            int nColumn = gridMaster.FocusedColumn.VisibleIndex;

            for (int i = 0; i < vals.Length; i++)
            {
                if (nColumn + i >= gridMaster.VisibleColumns.Count)
                    return;

                gridMaster.SetRowCellValue(rowHandle, gridMaster.VisibleColumns[nColumn + i], vals[i]);
            }
        }

        /// <summary>
        /// The relation index is not checked, so the Connections relation is shown as empty or not
        /// according to the Conditions count as well.
        /// </summary>
        private void gridMaster_MasterRowEmpty(object sender, DevExpress.XtraGrid.Views.Grid.MasterRowEmptyEventArgs e)
        {
            DevExpress.XtraGrid.Views.Grid.GridView view = sender as DevExpress.XtraGrid.Views.Grid.GridView;

            ManholeInspection pBrInsp = view.GetRow(e.RowHandle) as ManholeInspection;
            if (pBrInsp == null)
                return;

            e.IsEmpty = pBrInsp.Conditions == null || pBrInsp.Conditions.Count < 1;
        }

        private void gridMaster_MasterRowGetChildList(object sender, DevExpress.XtraGrid.Views.Grid.MasterRowGetChildListEventArgs e)
        {
            DevExpress.XtraGrid.Views.Grid.GridView view = sender as DevExpress.XtraGrid.Views.Grid.GridView;

            ManholeInspection pRainPipeInsp = view.GetRow(e.RowHandle) as ManholeInspection;
            if (pRainPipeInsp == null)
                return;

            // Any relation index other than 0 maps to Connections, which matches the count of 2
            // and the names given below.
            e.ChildList = e.RelationIndex == 0 ? pRainPipeInsp.Conditions : pRainPipeInsp.Connections;
        }

        private void gridMaster_MasterRowGetRelationCount(object sender, DevExpress.XtraGrid.Views.Grid.MasterRowGetRelationCountEventArgs e)
        {
            e.RelationCount = 2;
        }

        private void gridMaster_MasterRowGetRelationName(object sender, DevExpress.XtraGrid.Views.Grid.MasterRowGetRelationNameEventArgs e)
        {
            e.RelationName = e.RelationIndex == 0 ? "Conditions" : "Connections";
        }

        /// <summary>
        /// Obtain the MACP table names
        /// </summary>
        private bool GetMACPTableNames(OleDbConnection dbCon, out string sInspectionTable,
                out string sConditionTable, out string sConnectionTable, out string sMediaInspTable)
        {
            // The out values start empty so that every return path assigns them, and a table that
            // is not found stays empty rather than failing.
            sInspectionTable = "";
            sConditionTable = "";
            sConnectionTable = "";
            sMediaInspTable = "";

            try
            {
                // The fourth restriction filters on TABLE_TYPE so that only user tables are
                // listed, and column 2 of each schema row holds the table name.
                DataTable pSchemaTable = dbCon.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                if (pSchemaTable == null)
                    return false;

                foreach (DataRow pRow in pSchemaTable.Rows.OfType<DataRow>())
                {
                    string sName = pRow.ItemArray[2].ToString();
                    if (string.IsNullOrEmpty(sName))
                        continue;

                    // Names are compared and returned in upper case, so a table stored under
                    // different casing is still found. The method returns true even when no MH_
                    // table exists; it returns false only for a null schema or an exception.
                    sName = sName.ToUpper();
                    if (sName == "MH_INSPECTIONS")
                        sInspectionTable = sName;
                    else if (sName == "MH_CONDITIONS")
                        sConditionTable = sName;
                    else if (sName == "MH_CONNECTIONS")
                        sConnectionTable = sName;
                    else if (sName == "MH_INSPECTIONS_MEDIA")
                        sMediaInspTable = sName;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        #region ImportData - import inspection data from an Access database (.mdb)


        /// <summary>
        /// Every selected .mdb path is passed in a single call. Any messages collected are joined
        /// into one warning, exceptions are shown in a message box, and the wait cursor is reset in
        /// finally even when an error occurs.
        /// </summary>
        private void btnImport_Click(object sender, EventArgs e)
        {
            var dlg = new OpenFileDialog
            {
                Filter = "Microsoft Access files (*.mdb)|*.mdb",
                Multiselect = true,
            };

            if (dlg.ShowDialog() != DialogResult.OK)
                return;

            Cursor.Current = Cursors.WaitCursor;
            try
            {
                var result = ImportPacpMdbPaths(dlg.FileNames);
                if (result.Messages.Count > 0)
                    CyneTra.Application.ServiceModule.ShowMsg(string.Join(Environment.NewLine, result.Messages), MessageCategory.Warning);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }


        /// <summary>
        /// Rounds each condition's Distance to one decimal place. Math.Round defaults to
        /// round-half-to-even, so 2.25 becomes 2.2.
        /// </summary>
        private void FixDecimals(List<ManholeCondition> pList)
        {
            if (pList == null || pList.Count < 1)
                return;

            foreach (ManholeCondition p in pList)
            {
                p.Distance = Math.Round(p.Distance, 1);
            }
        }

        /// <summary>
        /// Same rounding as the condition overload, applied to Rim_To_Invert.
        /// </summary>
        private void FixDecimals(List<ManholeConnection> pList)
        {
            if (pList == null || pList.Count < 1)
                return;

            foreach (ManholeConnection p in pList)
            {
                p.Rim_To_Invert = Math.Round(p.Rim_To_Invert, 1);
            }
        }

        /// <summary>
        /// Each inspection first gets its own Conditions and, when pConnections is given, its own
        /// Connections, filtered by InspectionID. With a null pConnections, Connections is left as
        /// it was. With a null pConditions, no child lists are attached and nothing is merged into
        /// an already loaded set.
        /// </summary>
        private void ImportData(List<ManholeInspection> pInspections, List<ManholeCondition> pConditions, List<ManholeConnection> pConnections)
        {
            AssetRegInfo pInfo = AssetService.GetInstance().AssetRegInfo;
            if (pInspections != null && pConditions != null)
            {
                foreach (var pInsp in pInspections)
                {
                    pInsp.Conditions = (from p in pConditions
                                        where p.InspectionID == pInsp.InspectionID
                                        select p).ToList();

                    if (pConnections != null)
                    {
                        pInsp.Connections = (from p in pConnections
                                             where p.InspectionID == pInsp.InspectionID
                                             select p).ToList();
                    }
                }
            }

            if (m_pInspectionInfo.Inspections != null && m_pInspectionInfo.Inspections.Count > 0)
            {
                if (pInspections != null && pConditions != null)
                {
                    // Remove those duplicated inspections first
                    RemoveExistingInspections(pInspections, pConditions);

                    // In a merge, a batch is added only when at least one condition survives, so
                    // an import made up only of condition-less inspections adds nothing.
                    if (pInspections.Count > 0 && pConditions.Count > 0)
                    {
                        // Change the inspection ID to avoid duplication
                        ResolveIDConflicts(pInspections, pConditions);

                        m_pInspectionInfo.Inspections.AddRange(pInspections);

                        if (pInfo.DeactivateOldInspRec)
                            DeactiveOldRec(m_pInspectionInfo.Inspections, pInfo.DeactivateBuffer);

                        m_bDirty = true;
                        btnSave.Enabled = true;
                    }
                }
            }
            else
            {
                // A fresh load takes the incoming list without duplicate checks but still applies
                // deactivation, unlike the single-list overload.
                m_pInspectionInfo.Inspections = pInspections;

                if (m_pInspectionInfo.Inspections != null && m_pInspectionInfo.Inspections.Count > 0)
                {
                    if (pInfo.DeactivateOldInspRec)
                        DeactiveOldRec(m_pInspectionInfo.Inspections, pInfo.DeactivateBuffer);
                }

                m_bDirty = true;
                btnSave.Enabled = true;
            }

            grid.DataSource = m_pInspectionInfo.Inspections;
            gridMaster.RefreshData();
        }

        /// <summary>
        /// Deactive the older records
        /// </summary>
        /// <param name="rDays">The time interval unit by day</param>
        private void DeactiveOldRec(List<ManholeInspection> pInspections, double rDays = 10)
        {
            if (pInspections == null)
                return;

            int nCount = pInspections.Count;
            if (nCount < 2)
                return;

            for (int i = 0; i < nCount - 1; i++)
            {
                ManholeInspection pInsp = pInspections[i];
                if (pInsp == null)
                    continue;

                for (int j = i + 1; j < nCount; j++)
                {
                    ManholeInspection pInsp1 = pInspections[j];
                    if (pInsp1 == null)
                        continue;

                    if (pInsp.Manhole_Number != pInsp1.Manhole_Number)
                        continue;

                    TimeSpan timeSpan = pInsp.Inspection_Date - pInsp1.Inspection_Date;
                    // Days truncates toward zero, so a gap of 10.9 days counts as 10 and does not
                    // exceed a buffer of 10.
                    int nTimeDiff = timeSpan.Days;
                    if (nTimeDiff > rDays)
                        pInsp1.Active = false;
                    else if (nTimeDiff < -1 * rDays)
                        pInsp.Active = false;

                    // If duplication still exists
                    // Deactivate the older record
                    if (pInsp.Inspection_Date > pInsp1.Inspection_Date)
                        pInsp1.Active = false;
                    else
                        pInsp.Active = false;
                }
            }
        }

        /// <summary>
        /// If Init fails, the dialog is not shown. Data is merged only when the form reports an
        /// import, and no connections are passed, so survey data brings conditions only.
        /// </summary>
        private void mnuImportSurveyData_Click(object sender, EventArgs e)
        {
            frmManholeImportSurveyData pForm = new frmManholeImportSurveyData();
            if (pForm.Init())
            {
                pForm.ShowDialog();

                if (pForm.m_bImport)
                {
                    ImportData(pForm.m_pInspections, pForm.m_pConditions, null);
                }
            }
        }

        /// <summary>
        /// For each existing inspection, at most one incoming record with the same Manhole_Number
        /// and exact Inspection_Date (time included) is removed. A second incoming copy matching
        /// that same record therefore survives. The warning quotes the incoming record's ID.
        /// </summary>
        private void RemoveExistingInspections(List<ManholeInspection> pInspections)
        {
            if (m_pInspectionInfo.Inspections == null || m_pInspectionInfo.Inspections.Count < 1)
                return;

            foreach (ManholeInspection pInsp in m_pInspectionInfo.Inspections)
            {
                ManholeInspection pInsp1 = pInspections.FirstOrDefault(p =>
                                                    p.Manhole_Number == pInsp.Manhole_Number &&
                                                    p.Inspection_Date == pInsp.Inspection_Date);
                if (pInsp1 != null)
                {
                    pInspections.Remove(pInsp1);
                    CyneTra.Application.ServiceModule.ShowMsg("Inspection ID '" + pInsp1.InspectionID.ToString() + "' is duplicated.  This record has been skipped.", MessageCategory.Warning);
                }
            }
        }

        private void RemoveExistingInspections(List<ManholeInspection> pInspections, List<ManholeCondition> pConditions)
        {
            if (m_pInspectionInfo.Inspections == null || m_pInspectionInfo.Inspections.Count < 1)
                return;

            foreach (ManholeInspection pInsp in m_pInspectionInfo.Inspections)
            {
                ManholeInspection pInsp1 = pInspections.FirstOrDefault(p =>
                                                    p.Manhole_Number == pInsp.Manhole_Number &&
                                                    p.Inspection_Date == pInsp.Inspection_Date);
                if (pInsp1 != null)
                {
                    // Every condition carrying the skipped record's ID is removed, whichever
                    // incoming inspection it was attached to.
                    pConditions.RemoveAll(p => p.InspectionID == pInsp1.InspectionID);

                    pInspections.Remove(pInsp1);
                    CyneTra.Application.ServiceModule.ShowMsg("Inspection ID '" + pInsp1.InspectionID.ToString() + "' is duplicated.  This record has been skipped.", MessageCategory.Warning);
                }
            }
        }

        /// <summary>
        /// Only incoming records whose ID already exists in the loaded set are renumbered; the
        /// others keep their IDs. Numbering starts above the existing maximum plus the incoming
        /// count. For example, with an existing maximum of 50 and 3 incoming records, the first
        /// conflict becomes 54 and the next becomes 55.
        /// </summary>
        private void ResolveIDConflicts(List<ManholeInspection> pInspections)
        {
            if (m_pInspectionInfo.Inspections == null || m_pInspectionInfo.Inspections.Count < 1)
                return;

            long nMaxInspID = m_pInspectionInfo.Inspections.Max(p => p.InspectionID);
            if (pInspections != null)
                nMaxInspID += pInspections.Count;

            foreach (ManholeInspection pInsp in pInspections)
            {
                if (m_pInspectionInfo.Inspections.Any(p => p.InspectionID == pInsp.InspectionID))
                {
                    nMaxInspID++;

                    CyneTra.Application.ServiceModule.ShowMsg("Inspection ID '" + pInsp.InspectionID.ToString() + "' has existed.  It has been changed to '" + nMaxInspID.ToString() + "' to avoid duplication.", MessageCategory.Warning);
                    // A renumbered record must have a non-null Conditions list, while Connections
                    // may be null. Its children get the new ID first, so they stay linked to the
                    // inspection once its own ID changes.
                    List<ManholeCondition> pConditions = pInsp.Conditions;
                    pConditions.ForEach(p => p.InspectionID = nMaxInspID);
                    pInsp.Connections?.ForEach(p => p.InspectionID = nMaxInspID);

                    pInsp.InspectionID = nMaxInspID;
                }
            }
        }
        #endregion ImportData - import inspection data from an Access database (.mdb)
    }
}
