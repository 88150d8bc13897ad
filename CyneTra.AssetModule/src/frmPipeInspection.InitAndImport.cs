/*
 * Shows a pipe inspection set in a master-detail grid, with one row per inspection and its
 * conditions as child rows, and brings in more inspections from Access databases or from the
 * survey import dialog. Init stores the filter values, then either adopts the given set or merges
 * its inspections into the current one. It then binds the data and builds the defect-code standard
 * menu. Every import goes through ImportData, which attaches conditions, drops duplicates,
 * resolves ID clashes, appends, optionally deactivates older records and rebinds the grid.
 * m_bDirty and btnSave.Enabled are set together to mark unsaved changes.
 */
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Data;
using System.Drawing;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Editor;
using CyneTra.Core;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using CyneTra.Core.Common;

namespace CyneTra.AssetModule
{
    public partial class frmPipeInspection : Form
    {
        private ToolStrip toolStrip1;
        private ToolStripButton btnDelete;
        private ToolStripButton btnScore;
        private GridControl grid;
        private GridView gridMaster;
        private GridColumn colInspectionID;
        private ToolStripSeparator toolStripSeparator1;
        private GridColumn colPipeID;
        private GridColumn colDate;
        private GridColumn colUpstream;
        private GridColumn colDownstream;
        private GridColumn colDirection;
        private GridColumn colMedia;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton btnHoloView;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton btnDefectCode;
        private GridColumn colPeakScore;
        private GridColumn colQuickScore;
        private GridColumn colTotalScore;
        private GridColumn colMeanScore;
        private GridColumn colStructualPeakScore;
        private GridColumn colOMPeakScore;
        private ToolStripButton btnZoom;
        private ToolStripButton btnRehabCost;
        private GridColumn gridColumn1;
        private ToolStripButton btnHeatMap;
        private ToolStripSplitButton btnImport;
        private ToolStripMenuItem mnuImportSurveyData;
        private ToolStripMenuItem mnuImportT4Vault;
        private ToolStripButton btnClear;
        private ToolStripSeparator toolStripSeparator4;
        private GridColumn colSourceID;
        private GridColumn colActive;
        private ToolStripSplitButton btnDrawDefects;
        private ToolStripMenuItem mnuDrawRehab;
        private ToolStripSplitButton btnValidate;
        private ToolStripMenuItem mnuSplitInspection;
        private GridColumn colSurveyLength;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem mnuImportEUInspection;
        private ToolStripSplitButton btnOptions;
        private ToolStripMenuItem mnuFieldOptions;
        private ToolStripMenuItem mnuUpdateAssetDatasource;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripMenuItem mnuInsertDefect;
        private ToolStripMenuItem mnuAppendDefect;
        private ToolStripMenuItem mnuReverseDirection;
        private ToolStripButton btnCopy;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripMenuItem mnuDeleteDefect;
        private ToolStripDropDownButton mnuFile;
        private ToolStripMenuItem mnuSaveAs;
        private ToolStripMenuItem mnuOpen;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripMenuItem mnuExportCSV;
        private ToolStripButton btnAllRecords;
        private ToolStripButton btnSelectedRecords;
        private ToolStripSeparator toolStripSeparator9;
        private ToolStripButton btnSelect;
        private ToolStripSeparator toolStripSeparator10;
        private ToolStripMenuItem mnuConditionTable;
        private ToolStripSplitButton btnBulkEditing;
        private ToolStripMenuItem mnuFieldCalculator;
        private ToolStripMenuItem mnuDefectCode;
        private ToolStripMenuItem mnuCost;
        private ToolStripSeparator toolStripSeparator11;
        private ToolStripButton btnSave;
        private ToolStripMenuItem mnuImportITPipes;
        private ToolStripMenuItem mnuRefreshActiveStatus;
        private ToolStripDropDownButton btnStandards;
        private ToolStripMenuItem mnuUpdateHistory;
        private ToolStripSeparator toolStripSeparator12;
        private ToolStripSeparator toolStripSeparator13;

        /// <summary>
        /// Getter returns "" when the clipboard holds no data object or no text format, so callers
        /// can split the result without a null check; the setter replaces the clipboard content.
        /// </summary>
        private string ClipboardData
        {
            get
            {
                IDataObject dataObject = Clipboard.GetDataObject();
                if (dataObject == null)
                    return "";
                if (dataObject.GetDataPresent(DataFormats.Text))
                    return (string)dataObject.GetData(DataFormats.Text);
                return "";
        }
            set
            {
                Clipboard.SetDataObject(value);
            }
        }
        /// <summary>
        /// Unsaved-change flag; every place below that sets it to true also enables btnSave, and
        /// Init copies it to btnSave.Enabled.
        /// </summary>
        private bool m_bDirty = false;
        public bool m_bOK = false;
        //Select, Total record count is met with External ArcGIS Editor
        public long m_nSelectCount = 0, m_nTotalCount = 0;
        //Whether try to modify the existing pipe inspection in SPID
        private bool m_bEdit = false; 
        //Whether read only as it's complete Inspection
        private bool m_bReadOnly = false;
        /// <summary>
        /// The set shown in the grid; its Inspections list is what the imports extend and what
        /// grid.DataSource is bound to after each import.
        /// </summary>
        private CyneTra.Core.Survey.PipeInspectionInfo m_pInspectionInfo;
        private Logger m_pLogger;
        private bool m_bFormShown = false;
        private bool m_bCopy = false;
        private object m_pActiveDataRow = null; //Select the row from SDE
        private bool m_bValidationInProgress = false;
        /// <summary>
        /// Together with the next field, holds the filter that BuildInitialFilterString turns into
        /// grid criteria; -1 and an empty string add no clause.
        /// </summary>
        private long m_nInitialInspectionFilterId = -1;
        private string m_sInitialPipeIDFilter = string.Empty;
        private readonly List<string> m_semanticPacpMdbPaths = new List<string>();
        private string m_semanticCsvExportDirectory = string.Empty;
        private CyneTra.AssetModule.ServiceInspection.PacpMdbInspectionImportResult m_semanticPacpImportResult;
        private CyneTra.AssetModule.ServiceInspection.PipeInspectionCsvExportResult m_semanticCsvExportResult;

        /// <summary>
        /// Yields an empty string when no set is loaded or its name is null.
        /// </summary>
        public string InspectionInfoName => m_pInspectionInfo?.Name ?? string.Empty;
        private System.ComponentModel.IContainer components = null;

        public frmPipeInspection()
        {
            InitializeComponent();
            m_bDirty = false;
            m_bOK = false;
            m_pLogger = new Logger();
        }

        /// <summary>
        /// Reads a saved grid layout from an XML file named after the set, in the folder the asset
        /// service returns for this key. It returns quietly when the name, folder or file is
        /// missing, and a load error is swallowed so the grid keeps its current layout.
        /// </summary>
        public void RestoreLayout()
        {
            if (m_pInspectionInfo == null || string.IsNullOrEmpty(m_pInspectionInfo.Name))
                return;

          
            string sAssetFolder = AssetService.GetInstance().GetAssetDataPath(8);
            if (string.IsNullOrEmpty(sAssetFolder))
                return;
            string sXmlFile = System.IO.Path.Combine(sAssetFolder, m_pInspectionInfo.Name + ".xml");
            if (!System.IO.File.Exists(sXmlFile))
                return;

            try
            {
                gridMaster.RestoreLayoutFromXml(sXmlFile);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// With bMerge and a current set that already has inspections, only the new set's
        /// inspections are merged in through ImportData, and the current set keeps its own name,
        /// comment and settings; otherwise the given set replaces the current one. nID and
        /// sPipeIDFilter are stored for later filtering, and the return value is ReadData's.
        /// </summary>
        public bool Init(CyneTra.Core.Survey.PipeInspectionInfo pInspectionInfo, long nID = -1, bool bMerge = false, bool bReadOnly = false, string sPipeIDFilter = "")
        {
            m_bDirty = false;
            m_bReadOnly = bReadOnly;
            m_nInitialInspectionFilterId = nID;
            m_sInitialPipeIDFilter = sPipeIDFilter ?? string.Empty;
            m_bFormShown = false;

            if (bMerge)
            {
                if (m_pInspectionInfo != null && m_pInspectionInfo.Inspections != null && m_pInspectionInfo.Inspections.Count > 0)
                {
                    ImportData(pInspectionInfo.Inspections);
                }
                else
                {
                    m_pInspectionInfo = pInspectionInfo;
                }
            }
            else
            {
                m_pInspectionInfo = pInspectionInfo;
            }
                
            // Guarantees a non-null list for binding and later AddRange calls, including when the
            // adopted set arrived without one.
            if (m_pInspectionInfo.Inspections == null)
                m_pInspectionInfo.Inspections = new List<Inspection>();

            Text = "CCTV Inspection - " + m_pInspectionInfo.Name;
            if (!string.IsNullOrEmpty(m_pInspectionInfo.Comment))
            {
                
                Text += " - " + m_pInspectionInfo.Comment;
            }

            // ReadData as shown always returns true, so the read-only switch below takes effect
            // whenever bReadOnly is passed.
            bool bRes = ReadData(nID);

            InitializeStandardsDropdown();
            if (bRes)
            {
                if (m_bReadOnly)
                {
                    toolStrip1.Enabled = false;
                    gridMaster.OptionsBehavior.Editable = false;
                }
            }
            // With auto width off, columns keep their own widths and the grid scrolls horizontally
            // instead of squeezing them.
            gridMaster.OptionsView.ColumnAutoWidth = false;
            // m_bDirty was reset at the start, so Save is enabled here only when a merge import
            // above marked the set as changed.
            btnSave.Enabled = m_bDirty;

            return bRes;
        }

        /// <summary>
        /// Rebuilds the menu from scratch on each call from the conduit standards. The stored Id is
        /// matched ignoring case and falls back to "pacp-v7". The chosen Id and revision are
        /// written back to the set without marking it dirty, so a differently cased or missing Id
        /// is normalised silently. When nothing matches, the set and the button text are left as
        /// they were.
        /// </summary>
        private void InitializeStandardsDropdown()
        {
            btnStandards.DropDownItems.Clear();

            var standards = AssetService.GetInstance().GetDefectCodeStandards((int)SewerAssetType.Conduit);
            // The stored Id is matched case-insensitively, falling back to "pacp-v7".
            var currentStandard = standards.FirstOrDefault(item =>
                string.Equals(item.Id, m_pInspectionInfo.DefectCodeStandardId, StringComparison.OrdinalIgnoreCase)) ??
                standards.FirstOrDefault(item => item.Id == "pacp-v7");
            if (currentStandard != null)
            {
                m_pInspectionInfo.DefectCodeStandardId = currentStandard.Id;
                m_pInspectionInfo.DefectCodeStandardRevision = currentStandard.Revision;
                btnStandards.Text = "Defect Codes: " + currentStandard.Name;
            }

            foreach (var standard in standards)
            {
                // Each item carries its standard Id in Tag; the click handler uses it to find the
                // standard again in the captured list.
                var item = new ToolStripMenuItem(standard.Name);
                item.Tag = standard.Id;
                item.Checked = currentStandard?.Id == standard.Id;
                item.Click += (sender, args) =>
                {
                    var selected = standards.First(value => value.Id == item.Tag?.ToString());
                    m_pInspectionInfo.DefectCodeStandardId = selected.Id;
                    m_pInspectionInfo.DefectCodeStandardRevision = selected.Revision;
                    btnStandards.Text = "Defect Codes: " + selected.Name;
                    // The cast is valid because the menu was cleared above and only menu items are
                    // added here; only the clicked item ends up checked.
                    foreach (ToolStripMenuItem menuItem in btnStandards.DropDownItems)
                    {
                        menuItem.Checked = ReferenceEquals(menuItem, item);
                    }

                    // Changing the standard counts as an edit, unlike the silent normalisation
                    // done when the menu is built.
                    m_bDirty = true;
                    btnSave.Enabled = true;
                };
                btnStandards.DropDownItems.Add(item);
            }
        }

        /// <summary>
        /// Joins the clauses with " And ". Example: ID 42 and pipe A'1 give "[InspectionID] = 42
        /// And [PipeID] = 'A''1'", where the doubled quote keeps the criteria string valid. No
        /// clauses give "", which clears the filter.
        /// </summary>
        private string BuildInitialFilterString()
        {
            // Zero or negative inspection IDs and an empty pipe ID mean no filter.
            var pFilters = new List<string>();
            if (m_nInitialInspectionFilterId > 0)
                pFilters.Add($"[InspectionID] = {m_nInitialInspectionFilterId}");
            if (!string.IsNullOrEmpty(m_sInitialPipeIDFilter))
                pFilters.Add($"[PipeID] = '{m_sInitialPipeIDFilter.Replace("'", "''")}'");
            return string.Join(" And ", pFilters);
        }

        private void ApplyInitialFilters()
        {
            if (gridMaster == null)
                return;

            // Replaces the grid's whole active filter with the stored values.
            gridMaster.ActiveFilterString = BuildInitialFilterString();
        }

        /// <summary>
        /// Does nothing for IDs of zero or less, or when no row holds the ID, because LocateByValue
        /// then returns a negative handle.
        /// </summary>
        private void FocusInspectionRow(long inspectionId)
        {
            if (gridMaster == null || inspectionId <= 0)
                return;

            var handle = gridMaster.LocateByValue("InspectionID", inspectionId);
            if (handle < 0)
                return;

            gridMaster.FocusedRowHandle = handle;
            gridMaster.MakeRowVisible(handle);
        }

        /// <summary>
        /// Retargets an already open form: it stores the new filter, applies it, focuses the row,
        /// restores a minimised window and brings it to the front.
        /// </summary>
        public void ApplyExternalInspectionFilter(long inspectionId, string sPipeIDFilter = "")
        {
            m_nInitialInspectionFilterId = inspectionId;
            m_sInitialPipeIDFilter = sPipeIDFilter ?? string.Empty;
            ApplyInitialFilters();
            FocusInspectionRow(inspectionId);
            if (WindowState == FormWindowState.Minimized)
                WindowState = FormWindowState.Normal;

            BringToFront();
            Activate();
        }

        /// <summary>
        /// After binding, and only when nID is positive and the grid already has an InspectionID
        /// column, a column filter limits the grid to that one inspection; the column checks skip
        /// this when the columns have not been created yet.
        /// </summary>
        private bool ReadData(long nID = -1)
        {
            SetDatasourceAsync(true);
            
            if (nID > 0 && gridMaster.Columns.Count > 0 && gridMaster.Columns.Any(p => p.FieldName == "InspectionID"))
            {
                gridMaster.Columns["InspectionID"].FilterInfo = new ColumnFilterInfo("InspectionID=" + nID.ToString());
            }
            return true;
        }

        /// <summary>
        /// Ctrl+V pastes a text block into existing rows from the focused row downward. Lines are
        /// split on CR or LF with empty entries removed, so "\r\n" endings and blank lines add
        /// nothing. Any exception is swallowed, and then the key is not marked as handled.
        /// </summary>
        private void grid_ProcessGridKey(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            try
            {
                if (e.Control && e.KeyCode == Keys.V)
                {
                    string[] strData = ClipboardData.Split(new char[] { '\r', '\n' },
                                 StringSplitOptions.RemoveEmptyEntries);
                    if(strData.Length <1)
                        return;

                    // Example: focused row 3 and three lines give writes to rows 3 and 4; if row 5
                    // is not a valid handle the loop stops before the third line, so a paste never
                    // adds rows.
                    int startRowHandle = ((GridView)gridMaster).FocusedRowHandle;
                    foreach (var dataSet in strData)
                    {
                        AddRow(dataSet, startRowHandle++);
                        if (!((GridView)gridMaster).IsValidRowHandle(startRowHandle))
                        {
                            break;
                        }
                    }

                    // Marking the key as handled keeps the grid's own paste from running on top of
                    // this one.
                    e.SuppressKeyPress = true;
                    e.Handled = true;

                }
            }
            catch { }
        }

        /// <summary>
        /// Writes one tab-separated line into the row, starting at the focused column's visible
        /// position and moving right. Example: focus on visible index 2 of 5 columns and
        /// "a\tb\tc\td" fill indexes 2, 3 and 4, and "d" is dropped. Values are passed as strings
        /// and converted by the grid.
        /// </summary>
        private void AddRow(string data, int rowHandle)
        {
            if (data == string.Empty) return;
            string[] _data = data.Split('\t');
            var colIndex = ((GridView)gridMaster).FocusedColumn.VisibleIndex;            
            for (int i = 0; i < _data.Length; i++)
            {
                if (colIndex + i >= ((GridView)gridMaster).VisibleColumns.Count) return;
                ((GridView)gridMaster).SetRowCellValue(rowHandle, ((GridView)gridMaster).VisibleColumns[colIndex + i], _data[i]);                               
            }
        }

        /// <summary>
        /// A null list leaves every column as it is. Otherwise UID and any column with no matching
        /// FieldDisplayInfo name are hidden, Time is shown as HH:mm:ss, and a caption replaces the
        /// default only when it is non-empty.
        /// </summary>
        private void SetInspectionFieldDisplay(List<FieldDisplayInfo> pFldInfos)
        {
            if (pFldInfos == null)
                return;

            int nCnt=gridMaster.Columns.Count;
            for (int i = 0; i < nCnt;i++ )
            {
                var sName = gridMaster.Columns[i].FieldName;
                if (sName == "UID")
                {
                    gridMaster.Columns[i].Visible = false;
                    continue;
                }

                var pFldInfo=pFldInfos.FirstOrDefault(p => p.Name == sName);
                if (pFldInfo == null)
                {
                    gridMaster.Columns[i].Visible = false;
                    continue;
                }

                if (sName == "Time")
                {
                    gridMaster.Columns["Time"].DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                    gridMaster.Columns["Time"].DisplayFormat.FormatString = "HH:mm:ss";
                }

                gridMaster.Columns[i].Visible = true;
                if (!string.IsNullOrEmpty(pFldInfo.Caption))
                    gridMaster.Columns[i].Caption = pFldInfo.Caption;
            }
        }
     
        /// <summary>
        /// Flags a row as having no detail when its Conditions list is null or empty, so it cannot
        /// be expanded; rows that are not Inspection objects keep the default.
        /// </summary>
        private void gridMaster_MasterRowEmpty(object sender, MasterRowEmptyEventArgs e)
        {
            GridView view = sender as GridView;

            var pInspection = view.GetRow(e.RowHandle) as Inspection;
            if (pInspection != null)
                e.IsEmpty = pInspection.Conditions == null || pInspection.Conditions.Count < 1;

        }

        /// <summary>
        /// Supplies the inspection's own Conditions list as the detail rows, so edits in the detail
        /// view change the inspection objects directly.
        /// </summary>
        private void gridMaster_MasterRowGetChildList(object sender, MasterRowGetChildListEventArgs e)
        {
            GridView view = sender as GridView;
            var pInspection = view.GetRow(e.RowHandle) as Inspection;
            if (pInspection != null)
                e.ChildList = pInspection.Conditions;

        }

        /// <summary>
        /// Every master row has exactly one relation, the conditions list named below.
        /// </summary>
        private void gridMaster_MasterRowGetRelationCount(object sender, MasterRowGetRelationCountEventArgs e)
        {
            e.RelationCount = 1;
        }

        private void gridMaster_MasterRowGetRelationName(object sender, MasterRowGetRelationNameEventArgs e)
        {
            e.RelationName = "Conditions";
        }

        /// <summary>
        /// Asks OLE DB for user tables only, where column 2 of the schema row is the table name,
        /// and upper-cases each name before matching its known variants. If a file holds several
        /// variants, the last one listed wins. It returns false only when the schema is null or the
        /// query throws; a table that is not found stays "" for the caller to check.
        /// </summary>
        private bool GetPACPTableNames(OleDbConnection dbCon, out string sInspectionTable, out string sConditionTable, out string sMediaInspTable, out string sMediaConditionTable)
        {
            sInspectionTable = "";
            sConditionTable = "";
            sMediaInspTable = "";
            sMediaConditionTable = "";

            try
            {
                DataTable dbSchema = dbCon.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });

                if (dbSchema == null)
                    return false;

                foreach (DataRow row in dbSchema.Rows.OfType<DataRow>())
                {
                    var sTableName = row.ItemArray[2].ToString();
                    if (string.IsNullOrEmpty(sTableName))
                        continue;

                    sTableName = sTableName.ToUpper();

                    if (sTableName == "INSPECTIONS" || sTableName == "PACP_INSPECTIONS" || sTableName== "INSPECTION")
                        sInspectionTable = sTableName;
                    else if (sTableName == "CONDITIONS" || sTableName == "PACP_CONDITIONS" || sTableName== "CONDITION")
                        sConditionTable = sTableName;
                    else if (sTableName == "MEDIA_INSPECTIONS" || sTableName == "PACP_MEDIA_INSPECTIONS")
                        sMediaInspTable = sTableName;
                    else if (sTableName == "MEDIA_CONDITIONS" || sTableName == "PACP_MEDIA_CONDITIONS")
                        sMediaConditionTable = sTableName;
            
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Imports each chosen .mdb file through the ACE OLEDB provider. A file whose schema cannot
        /// be read, or that has no inspections or conditions table, is reported and skipped. An
        /// exception ends the whole loop with a message box, but files already imported stay in the
        /// grid, and the finally block restores the cursor.
        /// </summary>
        private void btnImport_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog()
            {
                Filter = "Microsoft Access files (*.mdb)|*.mdb",
                Multiselect = true,
            };
            if (dlg.ShowDialog()!= DialogResult.OK)
                return;

            Cursor.Current = Cursors.WaitCursor;
            try
            {
                foreach (var filename in dlg.FileNames)
                {
                    var sConnx =
                       @"Provider=Microsoft.ACE.OLEDB.12.0;" +
                       "Data Source=" + filename;
                    
                    using (OleDbConnection dbCon = new OleDbConnection(sConnx))
                    {

                        dbCon.Open();

                        string sInspectionTable = "", sConditionTable = "", sMediaInspection = "", sMediaCondition= "";
                        if (!GetPACPTableNames(dbCon, out sInspectionTable, out sConditionTable, out sMediaInspection, out sMediaCondition))
                        {

                            ServiceModule.ShowMsg("Could not read db schema. " + filename, CyneTra.Core.Common.MessageCategory.Warning);
                            continue;
                        }
                        if(string.IsNullOrEmpty(sInspectionTable))
                        {
                            ServiceModule.ShowMsg("Could not find inspections table. " + filename, CyneTra.Core.Common.MessageCategory.Warning);
                            continue;
                        }
                        if (string.IsNullOrEmpty(sConditionTable))
                        {
                            ServiceModule.ShowMsg("Could not find conditions table. " + filename, CyneTra.Core.Common.MessageCategory.Warning);
                            continue;
                        }

                        // The table name comes from the schema lookup above, so it is one of the
                        // recognised upper-case names; Access matches table names without regard
                        // to case.
                        OleDbDataAdapter dbAdapter = new OleDbDataAdapter("Select * from " + sInspectionTable, dbCon);
                        DataTable dataTable = new DataTable();
                        dbAdapter.Fill(dataTable);
                        var pInspections = Inspection.GetInspectionList(dataTable);

                        dbAdapter = new OleDbDataAdapter("Select * from " + sConditionTable, dbCon);
                        dataTable = new DataTable();
                        dbAdapter.Fill(dataTable);
                        var pConditions = dataTable.ToList<Condition>();

                        // Media tables are optional; without them inspections keep their own video
                        // fields and conditions their image fields.
                        List<InspectionMedia> pInspectionMedias = null;
                        //Gather image information
                        if (!string.IsNullOrEmpty(sMediaInspection))
                        {
                            dbAdapter = new OleDbDataAdapter("Select * from " + sMediaInspection, dbCon);
                            dataTable = new DataTable();
                            dbAdapter.Fill(dataTable);
                            pInspectionMedias = dataTable.ToList<InspectionMedia>();
                        }
                        List<ConditionMedia> pConditionMedia=null;
                        if (pInspectionMedias != null && pInspections != null)
                        {
                            foreach (var pInspection in pInspections)
                            {
                                // When an inspection has several media rows, the first one with
                                // its InspectionID supplies the video name and location.
                                var pMedia = pInspectionMedias.FirstOrDefault(x => x.InspectionID == pInspection.InspectionID);
                                if (pMedia != null)
                                {
                                    pInspection.VideoName = pMedia.Video_Name;
                                    pInspection.VideoLocation = pMedia.Video_Location;
                                }
                            }
                        }
                        //Gather image information
                        if (!string.IsNullOrEmpty(sMediaCondition))
                        {
                            dbAdapter = new OleDbDataAdapter("Select * from " + sMediaCondition, dbCon);
                            dataTable = new DataTable();
                            dbAdapter.Fill(dataTable);
                            pConditionMedia = dataTable.ToList<ConditionMedia>();
                        }
                        if (pConditionMedia != null && pConditions != null)
                        {
                            // Keyed by ConditionID so each condition finds its media in one
                            // lookup; when media rows repeat a ConditionID, the last one wins.
                            Dictionary<long, ConditionMedia> pConditionMedias = new Dictionary<long, ConditionMedia>();
                            foreach (var pCond in pConditionMedia)
                            {
                                pConditionMedias[pCond.ConditionID] = pCond;
                            }

                            foreach (var pCondition in pConditions)
                            {
                                if (!pConditionMedias.ContainsKey(pCondition.ConditionID))
                                    continue;
                                var pMedia = pConditionMedias[pCondition.ConditionID];
                                if (pMedia != null)
                                {
                                    pCondition.Image= pMedia.Image_Reference;
                                    pCondition.Image_Loc = pMedia.Image_Path;
                                }
                            }
                        }

                        // Conditions are linked to their inspections by InspectionID inside
                        // ImportData, after the media fields have been copied onto them.
                        ImportData(pInspections, pConditions);

                        // Logged once per file even when every inspection in it was skipped as a
                        // duplicate.
                        m_pLogger.AddLogItem(LogArea.AssetRegistry, LogAction.AddRecords, "Pipe Inspection", m_pInspectionInfo.Name, "Import PACP database.");
                    }
                }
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
        /// Attaches conditions by InspectionID first, and inspections with ID 0 keep whatever
        /// Conditions they had. If the set already has inspections, both lists must be non-null for
        /// anything to be merged, and only the inspections left after duplicate removal are
        /// appended and mark the set dirty. An empty set simply takes the imported list. The grid
        /// is rebound in every case.
        /// </summary>
        private void ImportData(List<Inspection> pInspections, List<Condition> pConditions)
        {
            //check inspect dates
            var pAssetReg = AssetService.GetInstance().AssetRegInfo;
            if (pInspections != null && pConditions != null)
            {
                foreach (var pInspect in pInspections)
                {
                    if (pInspect.InspectionID == 0)
                        continue;

                    pInspect.Conditions = pConditions.Where(p => p.InspectionID == pInspect.InspectionID).ToList();
                }
            }

            if (m_pInspectionInfo.Inspections != null && m_pInspectionInfo.Inspections.Count > 0)
            {
                if (pInspections != null && pConditions != null)
                {
                    // Drops incoming inspections that match existing ones, together with their
                    // conditions, before IDs are checked for clashes and the rest are appended.
                    RemoveExistingInspections(pInspections, pConditions);
                    // Inspections are merged only when at least one remains after duplicates are
                    // removed; inspections with no conditions are still merged.
                    if (pInspections.Count > 0)
                    {
                        ResolveIDConflicts(pInspections, pConditions);
                        m_pInspectionInfo.Inspections.AddRange(pInspections);

                        // Deactivation runs over the whole combined list, so an existing
                        // inspection can be deactivated by a newer imported one of the same pipe.
                        if (pAssetReg.DeactivateOldInspRec)
                            DeactiveOldRec(pAssetReg.DeactivateUsePipeSegRef, m_pInspectionInfo.Inspections, pAssetReg.DeactivateBuffer);

                        m_bDirty = true;
                        btnSave.Enabled = true;
                    }
                }
            }
            else
            {
                // The imported list itself becomes the set's list, with no duplicate check, and
                // the set is marked dirty even if that list is empty.
                m_pInspectionInfo.Inspections = pInspections;
                if (m_pInspectionInfo.Inspections != null && m_pInspectionInfo.Inspections.Count > 0)
                {
                    if (pAssetReg.DeactivateOldInspRec)
                        DeactiveOldRec(pAssetReg.DeactivateUsePipeSegRef, m_pInspectionInfo.Inspections, pAssetReg.DeactivateBuffer);
                }
                m_bDirty = true;
                btnSave.Enabled = true;
            }
            grid.DataSource = m_pInspectionInfo.Inspections;
            gridMaster.RefreshData();
        }
        /// <summary>
        /// Variant for whole inspections, used by Init's merge. Conditions are not re-linked, so
        /// each inspection keeps its own list. Unlike the two-list overload, it does not run
        /// deactivation when the set was empty.
        /// </summary>
        private void ImportData(List<Inspection> pInspections)
        {
            //check inspect dates
            var pAssetReg = AssetService.GetInstance().AssetRegInfo;
            if (m_pInspectionInfo.Inspections != null && m_pInspectionInfo.Inspections.Count>0)
            {
                if (pInspections != null)
                {
                    RemoveExistingInspections(pInspections);
                    if (pInspections.Count > 0)
                    {
                        ResolveIDConflicts(pInspections);
                        m_pInspectionInfo.Inspections.AddRange(pInspections);
                        if (pAssetReg.DeactivateOldInspRec)
                            DeactiveOldRec(pAssetReg.DeactivateUsePipeSegRef, m_pInspectionInfo.Inspections, pAssetReg.DeactivateBuffer);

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
            grid.DataSource = m_pInspectionInfo.Inspections;
            gridMaster.RefreshData();
        }

        /// <summary>
        /// With bUsePipeSegRef, both segment references must be non-empty and equal. Otherwise the
        /// first inspection's upstream and downstream manholes must be non-empty and both must
        /// equal the second's. Example: A to B against A to B matches, while A to B against B to A
        /// does not, so the direction of travel matters.
        /// </summary>
        private bool SamePipeInspection(bool bUsePipeSegRef, Inspection pInsp1, Inspection pInsp2)
        {
            if (bUsePipeSegRef)
            {
                if (!string.IsNullOrEmpty(pInsp1.Pipe_Segment_Reference) && !string.IsNullOrEmpty(pInsp2.Pipe_Segment_Reference))
                {
                    if (pInsp1.Pipe_Segment_Reference == pInsp2.Pipe_Segment_Reference)
                        return true;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(pInsp1.Upstream_MH) && !string.IsNullOrEmpty(pInsp1.Downstream_MH))
                {
                    if (pInsp1.Upstream_MH == pInsp2.Upstream_MH && pInsp1.Downstream_MH == pInsp2.Downstream_MH)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Compares every pair once and, for the same pipe, deactivates the older record when the
        /// dates are more than rDays apart. It never sets Active back to true, so deactivations
        /// from earlier pairs stay, and records that are already inactive still take part.
        /// </summary>
        private void DeactiveOldRec(bool bUsePipeSegRef,List<Inspection> pInspections, double rDays=10)
        {
            if (pInspections == null)
                return;

            int nCnt = pInspections.Count;
            if(nCnt<2)
                return;

            for (int i = 0; i < nCnt - 1;i++ )
            {
                var pInsp1 = pInspections[i];
                if (pInsp1 == null)
                    continue;

                for (int j = i+1; j < nCnt; j++)
                {

                    var pInsp2 = pInspections[j];
                    if (pInsp2 == null)
                        continue;

                    if (!SamePipeInspection(bUsePipeSegRef, pInsp1, pInsp2))
                        continue;

                    //we are two records, calculate date difference
                    var date1 = pInsp1.Date - pInsp2.Date;
                    var ndays = date1.Days;

                    //ignore inspections over the same time
                    if (ndays > rDays)
                        pInsp2.Active = false;
                    else if (ndays < -1 * rDays)
                        pInsp1.Active = false;
                }
            }
        }

        /// <summary>
        /// Makes sure the set has import settings, because the dialog is initialised from them.
        /// When InitAsync fails the dialog is not shown. Only when the dialog reports an import are
        /// its records merged, its settings stored back on the set and the import logged.
        /// </summary>
        private async void mnuImportSurveyData_Click(object sender, EventArgs e)
        {
            if (m_pInspectionInfo.ImportSettings == null)
                m_pInspectionInfo.ImportSettings = new SurveyImportSettings();

            CyneTra.AssetModule.frmImportSurveyData frm = new frmImportSurveyData();
            if (await frm.InitAsync(m_pInspectionInfo.ImportSettings))
            {
                frm.ShowDialog();
                if (frm.m_bImport)
                {
                    ImportData(frm.m_pInspections, frm.m_pConditions);
                    m_pInspectionInfo.ImportSettings = frm.m_pImportSettings;

                    m_bDirty = true;
                    btnSave.Enabled = true;

                    m_pLogger.AddLogItem(LogArea.AssetRegistry, LogAction.AddRecords, "Pipe Inspection", m_pInspectionInfo.Name, "Import inspection data.");
                }
            }
        }

        /// <summary>
        /// For each existing inspection, the first incoming one with the same manholes, direction,
        /// exact date and time, and segment reference is removed and reported. Only one incoming
        /// copy is removed per existing record, and the condition removal goes by InspectionID, so
        /// incoming conditions of any other inspection with that ID are dropped as well.
        /// </summary>
        private void RemoveExistingInspections(List<Inspection> pInspections, List<Condition> pConditions)
        {
            if (m_pInspectionInfo.Inspections == null || m_pInspectionInfo.Inspections.Count < 1)
                return;

            foreach (var pInspect in m_pInspectionInfo.Inspections)
            {
                var pInsp = pInspections.FirstOrDefault(p => p.Upstream_MH == pInspect.Upstream_MH && p.Downstream_MH == pInspect.Downstream_MH
                    && p.Direction == pInspect.Direction && p.Date == pInspect.Date && p.Pipe_Segment_Reference== pInspect.Pipe_Segment_Reference);
                if (pInsp != null)
                {
                    pConditions.RemoveAll(p => p.InspectionID == pInsp.InspectionID);
                    pInspections.Remove(pInsp);
                    ServiceModule.ShowMsg("Inspection ID '" + pInsp.InspectionID.ToString() + "' is duplicated.  This record has been skipped.", CyneTra.Core.Common.MessageCategory.Warning);
                }
            }
        }
    }
}
