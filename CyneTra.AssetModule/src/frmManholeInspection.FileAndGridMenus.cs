/*
 * Handles the manhole inspection form's file and grid menu actions. It saves the in-memory
 * inspection package (m_pInspectionInfo) as compact JSON in .mid files and loads such files back,
 * either replacing or appending to the records. It exports inspections and their conditions to
 * CSV, and binds gridMaster to all records or only those matching the map selection. Edit dialogs
 * and loads set m_bDirty and usually enable btnSave to signal unsaved changes. Column visibility
 * and captions come from FieldDisplayInfo lists held in AssetRegInfo; the field options dialog
 * writes these back and then reapplies them to the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Grid;
using CyneTra.Core.Survey;
using CyneTra.Application;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using CyneTra.Core.Utl;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.IO;
using ArcGIS.Desktop.Mapping.Events;
using System.Windows.Interop;
using static CyneTra.Core.Survey.ManholeInspection;
using CyneTra.Core;
using CyneTra.Core.Info;
using ArcGIS.Core.Data.UtilityNetwork;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using System.Net.Http;

namespace CyneTra.AssetModule
{
    public partial class frmManholeInspection : Form
    {
        /// <summary>
        /// Writes the package to a user-chosen file as unindented JSON. If more than one grid cell
        /// is selected, the user chooses between saving only the selected rows and saving
        /// everything.
        /// </summary>
        private void mnuSaveAs_Click(object sender, EventArgs e)
        {
            if (this.m_pInspectionInfo == null || this.m_pInspectionInfo.Inspections == null || this.m_pInspectionInfo.Inspections.Count < 1)
            {
                ServiceModule.ShowMsg("Manhole inspection data is empty.", CyneTra.Core.Common.MessageCategory.Warning, null);
                return;
            }
            bool bSelectedOnly = false;
            // The prompt appears only when more than one cell is selected; with zero or one
            // selected cell the whole package is saved without asking.
            if (GetSelectedCells() > 1)
            {
                string sMsg = "Do you want to save selected inspections to a file?";
                sMsg += "\n\nChoose Yes to save selected inspections only;";
                sMsg += "\nChoose No to save all inspections;";
                sMsg += "\nChoose Cancel to cancel the Save As action.";
                DialogResult result = System.Windows.Forms.MessageBox.Show(sMsg, "Inspection",
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                if (result == DialogResult.Cancel) return;
                if (result == DialogResult.Yes) bSelectedOnly = true;
            }

            int[] selectedRows = null;
            if (bSelectedOnly)
            {
                // Row handles of the current selection; an empty result ends Save As before the
                // file dialog opens.
                selectedRows = this.gridMaster.GetSelectedRows();
                if (selectedRows == null || selectedRows.Length < 1) return;
            }

            //save as
            System.Windows.Forms.SaveFileDialog saveAs = new System.Windows.Forms.SaveFileDialog();
            saveAs.Filter = "Manhole Inspection Data files (*.mid)|*.mid|All files (*.*)|*.*";
            saveAs.FilterIndex = 1;
            saveAs.RestoreDirectory = true;

            if (saveAs.ShowDialog() == DialogResult.OK)
            {
                string saveAsFilename = saveAs.FileName;
                string json = "";
                if (bSelectedOnly)
                {
                    // Round-tripping through JSON gives a detached copy of the package header, so
                    // replacing its Inspections list leaves m_pInspectionInfo untouched. The rows
                    // added below are the grid's own objects.
                    var bufData = JsonConvert.DeserializeObject<ManholeInspectionInfo>(JsonConvert.SerializeObject(this.m_pInspectionInfo));
                    if (bufData == null) return;
                    bufData.Inspections = new List<ManholeInspection>();
                    for (int i = 0; i < selectedRows.Length; i++)
                    {
                        object rowObj = gridMaster.GetRow(selectedRows[i]);
                        // Handles that yield no row object are skipped; if none yield a row, json
                        // stays empty and no file is written.
                        if (rowObj == null) continue;
                        ManholeInspection row = (ManholeInspection)rowObj;
                        bufData.Inspections.Add(row);

                        //save the package info
                        json = JsonConvert.SerializeObject(bufData, Newtonsoft.Json.Formatting.None);
                    }
                }
                else json = JsonConvert.SerializeObject(this.m_pInspectionInfo, Newtonsoft.Json.Formatting.None);

                // json can be empty only in selected-only mode when no row was collected.
                if (string.IsNullOrEmpty(json)) return;
                File.WriteAllText(saveAsFilename, json);
            }
        }

        /// <summary>
        /// Loads a .mid JSON file into the form while keeping the current package name. Existing
        /// records can be overwritten or appended to.
        /// </summary>
        private void mnuOpen_Click(object sender, EventArgs e)
        {
            // With no current package there is no name to keep, so nothing is opened.
            if (this.m_pInspectionInfo == null) return;

            //needs to preserve the name of the inspection data
            string sOldName = this.m_pInspectionInfo.Name;

            System.Windows.Forms.OpenFileDialog openFile = new System.Windows.Forms.OpenFileDialog();
            openFile.Filter = "Manhole Inspection Data files (*.mid)|*.mid|All files (*.*)|*.*";
            openFile.FilterIndex = 1;
            openFile.RestoreDirectory = true;
            bool bAppend = false;
            if (openFile.ShowDialog() != DialogResult.OK) return;

            // The overwrite/append choice is offered only when records already exist; otherwise
            // bAppend stays false and the file's data is loaded as a replacement.
            if (this.m_pInspectionInfo.Inspections != null && this.m_pInspectionInfo.Inspections.Count > 0)
            {
                string sMsg = "Existing inspection data has been found.  Do you want to overwrite your inspection data with this file?";
                sMsg += "\n\nChoose Yes to overwrite;";
                sMsg += "\nChoose No to append to the existing inspection records;";
                sMsg += "\nChoose Cancel to cancel the importing.";
                DialogResult result = System.Windows.Forms.MessageBox.Show(sMsg, "Inspection",
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                if (result == DialogResult.Cancel) return;
                // No means append; Yes leaves bAppend false, which Init receives as the overwrite
                // case.
                if (result == DialogResult.No) bAppend = true;
            }

            Cursor.Current = Cursors.WaitCursor;

            try
            {
                //Read the contents of the file into a stream
                var filename = openFile.FileName;
                using (StreamReader sr = new StreamReader(filename))
                {
                    // Despite its name, this holds the file's entire JSON text.
                    string type = sr.ReadToEnd();
                    ManholeInspectionInfo pInspectionInfo = JsonConvert.DeserializeObject<ManholeInspectionInfo>(type);
                    if (pInspectionInfo != null)
                    {
                        // Whatever name the file carried is replaced by the name the form had
                        // before loading.
                        pInspectionInfo.Name = sOldName;
                        // Loaded data counts as unsaved, so the dirty flag and Save button are set
                        // right after Init.
                        Init(pInspectionInfo, -1, bAppend, false);
                        m_bDirty = true;
                        btnSave.Enabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // File read and JSON parse errors end up here as a warning. The finally block
                // restores the cursor on every path, including the return.
                ServiceModule.ShowMsg("Errors during reading pipe inspection data. " + ex.Message, CyneTra.Core.Common.MessageCategory.Warning, null);
                return;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Detail (child) views register separately from gridMaster, so each one gets the
        /// dirty-tracking handler here. Views that are not detail views, or that have no columns,
        /// are ignored.
        /// </summary>
        private void grid_ViewRegistered(object sender, DevExpress.XtraGrid.ViewOperationEventArgs e)
        {
            if (e.View == null || !e.View.IsDetailView) return;
            GridView pGridView = e.View as GridView;
            if (pGridView == null || pGridView.Columns.Count < 1) return;
            pGridView.CellValueChanged += DetailGridView_CellValueChanged;
        }

        private void DetailGridView_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            // Any cell edit in a detail view marks the form dirty and enables Save.
            m_bDirty = true;
            btnSave.Enabled = true;
        }

        /// <summary>
        /// Writes all inspections to the chosen CSV file, then writes all their conditions to a
        /// second file. For example, Survey.csv produces Survey_Conditions.csv in the same folder.
        /// </summary>
        private void mnuExportCSV_Click(object sender, EventArgs e)
        {
            if (this.m_pInspectionInfo == null || this.m_pInspectionInfo.Inspections == null
                || this.m_pInspectionInfo.Inspections.Count < 1)
            {
                ServiceModule.ShowMsg("Pipe inspection data is empty.", CyneTra.Core.Common.MessageCategory.Warning, null);
                return;
            }

            //save as
            System.Windows.Forms.SaveFileDialog saveAs = new System.Windows.Forms.SaveFileDialog();
            saveAs.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
            saveAs.FilterIndex = 1;
            saveAs.RestoreDirectory = true;

            if (saveAs.ShowDialog() == DialogResult.OK)
            {
                string saveAsFilename = saveAs.FileName;
                // The conditions file is attempted only after the inspections file was written
                // successfully.
                if (IOUtl.WriteListToCSVFile(this.m_pInspectionInfo.Inspections.ToArray(), saveAsFilename))
                {
                    ServiceModule.ShowMsg("The inspection data has been exported to " + saveAsFilename, CyneTra.Core.Common.MessageCategory.Warning, null);

                    // Conditions from every inspection are merged into one flat list. Inspections
                    // with a null or empty list add nothing, and if no inspection has conditions,
                    // no second file is created.
                    List<ManholeCondition> conditions = new List<ManholeCondition>();
                    foreach (ManholeInspection row in this.m_pInspectionInfo.Inspections)
                    {
                        if (row.Conditions == null || row.Conditions.Count < 1) continue;
                        conditions.AddRange(row.Conditions);
                    }
                    if (conditions.Count > 0)
                    {
                        //remove the extension of the file
                        string sConditionFile = Path.GetFileNameWithoutExtension(saveAsFilename);
                        sConditionFile += "_Conditions.csv";

                        string directory = Path.GetDirectoryName(saveAsFilename);
                        string sOutput = Path.Combine(directory, sConditionFile);

                        if (IOUtl.WriteListToCSVFile(conditions.ToArray(), sOutput))
                        {
                            ServiceModule.ShowMsg("The condition data has been exported to " + sOutput, CyneTra.Core.Common.MessageCategory.Warning, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// bSelectedOnly: true for selected features, false for all features
        /// </summary>
        private async Task<bool> SetDatasourceAsync(bool bSelectedOnly)
        {
            // Binds the grid to either every inspection or only those whose AssetId matches
            // selected features. It then regenerates the columns, display settings, summary,
            // filters and focus.
            List<string> pSelectionFilter = null;
            // The first asset layer (index 0) and its mapping's IDField supply the IDs that are
            // matched against AssetId.
            ArcGIS.Desktop.Mapping.FeatureLayer pFeatureLayer = AssetModule.GetAssetLayer(0);
            string sIDField = AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(0).IDField;
            if (bSelectedOnly)
            {
                if (pFeatureLayer != null && !string.IsNullOrEmpty(sIDField))
                {
                    // If the layer or ID field is missing, pSelectionFilter stays null and the
                    // full list is bound even in selected mode.
                    pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
                }
            }

            m_nSelectCount = 0;
            // m_nSelectCount holds the number of selected IDs, and m_nTotalCount holds the size of
            // the unfiltered list.
            if (pSelectionFilter != null) m_nSelectCount = pSelectionFilter.Count;

            List<ManholeInspection> pList = this.m_pInspectionInfo.Inspections;
            m_nTotalCount = 0;
            if (pList != null)
            {
                m_nTotalCount = pList.Count;
                // Join is an inner join on AssetId, so inspections without a selected ID drop out.
                // Example: IDs [A, B] against inspections for A, A and C give two rows, both for
                // A. The result is a new list sharing the same row objects. An empty selection
                // leaves the full list bound.
                if (m_nTotalCount > 0 && pSelectionFilter != null && pSelectionFilter.Count > 0)
                    pList = pList.Join(
                        pSelectionFilter,       // List to join
                        up => up.AssetId,       // Property from list
                        id => id,               // List of property values
                        (up, id) => up).ToList();
            }

            // With no filter applied, the grid is bound to the very list instance held in
            // m_pInspectionInfo.Inspections.
            grid.DataSource = pList;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;

            // Columns are generated from the ManholeInspection type using an empty list, so the
            // column layout does not depend on which rows are bound.
            this.gridMaster.PopulateColumns(new List<ManholeInspection>());

            gridMaster.OptionsSelection.MultiSelect = true;
            // Cell-level multi-selection is what GetSelectedCells counts when Save As decides
            // whether to ask about saving only selected rows.
            gridMaster.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
            gridMaster.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            grid.ProcessGridKey += grid_ProcessGridKey;

            List<FieldDisplayInfo> pFldInfos;
            // Field settings saved in the registration info take precedence; null means none have
            // been saved, so the type's defaults are used.
            if (pRegInfo.ManholeInspFldInfos == null) pFldInfos = ManholeInspection.GetDefaultFieldInfos();
            else pFldInfos = pRegInfo.ManholeInspFldInfos;

            SetInspectionFieldDisplay(pFldInfos);

            gridMaster.GroupSummary.Clear();
            // Group rows show a count over the StructuralPeakScore column.
            gridMaster.GroupSummary.Add(DevExpress.Data.SummaryItemType.Count, "StructuralPeakScore");

            gridMaster.OptionsView.ShowAutoFilterRow = false;

            // Filters and focus are applied last because they act on the columns and rows set up
            // above. m_nInitialInspectionFilterId picks the row to focus.
            ApplyInitialFilters();
            FocusInspectionRow(this.m_nInitialInspectionFilterId);

            return true;
        }

        private void btnAllRecords_Click(object sender, EventArgs e)
        {
            // The task is not awaited, so the handler returns at the first await and the grid
            // updates when the selection query completes.
            SetDatasourceAsync(false);
        }

        private void btnSelectedRecords_Click(object sender, EventArgs e)
        {
            SetDatasourceAsync(true);
        }

        /// <summary>
        /// Activates the ArcGIS Pro add-by-selection tool and makes the Pro main window accept
        /// input, so features can be picked on the map while this form is open.
        /// </summary>
        private void btnSelect_Click(object sender, EventArgs e)
        {
            //activate the add pipe by selection tool
            FrameworkApplication.SetCurrentToolAsync("CyneTra_ArcGISProUI_ToolsAssetAddSelection");

            IntPtr hwnd = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
            WinAPI.EnableWindow(hwnd, true);

            // Each later map selection change calls ReadData through OnMapSelectionChanged.
            MapSelectionChangedEvent.Subscribe(OnMapSelectionChanged, false);
        }

        private void OnMapSelectionChanged(MapSelectionChangedEventArgs args)
        {
            try
            {
                // Any exception from ReadData is swallowed, so it does not propagate into the map
                // event's dispatch.
                ReadData();
            }
            catch { ;}
        }
        /// <summary>
        /// Gathers the conditions of the rows currently bound (all rows or the selection-filtered
        /// set) and opens them in the condition table dialog. The form is marked dirty once the
        /// dialog closes, whatever was done in it.
        /// </summary>
        private void mnuCondtionTable_Click(object sender, EventArgs e)
        {
            if (grid.DataSource == null) return;
            // The type check also returns early if the grid is bound to something other than a
            // list of inspections.
            if (!(grid.DataSource is List<ManholeInspection>)) return;

            List<ManholeInspection> rows = grid.DataSource as List<ManholeInspection>;
            if (rows.Count < 1) return;

            List<ManholeCondition> pConditionsToEdit = new List<ManholeCondition>();
            foreach (ManholeInspection pRow in rows)
            {
                if (pRow.Conditions == null || pRow.Conditions.Count < 1) continue;
                foreach (ManholeCondition pCondition in pRow.Conditions)
                {
                    pConditionsToEdit.Add(pCondition);
                }
            }
            if (pConditionsToEdit.Count < 1) return;

            CyneTra.AssetModule.Survey.frmConditionTable frm = new CyneTra.AssetModule.Survey.frmConditionTable();
            if (!frm.Init(pConditionsToEdit)) return;

            frm.ShowDialog(this);

            this.m_bDirty = true;
            this.btnSave.Enabled = true;
        }

        /// <summary>
        /// Works like the condition table menu but collects each bound row's Connections and passes
        /// them to the same frmConditionTable dialog.
        /// </summary>
        private void mnuConnectionTable_Click(object sender, EventArgs e)
        {
            if (grid.DataSource == null) return;
            if (!(grid.DataSource is List<ManholeInspection>)) return;

            List<ManholeInspection> rows = grid.DataSource as List<ManholeInspection>;
            if (rows.Count < 1) return;

            List<ManholeConnection> pConnectionsToEdit = new List<ManholeConnection>();
            foreach (ManholeInspection pRow in rows)
            {
                if (pRow.Connections == null || pRow.Connections.Count < 1) continue;
                foreach (ManholeConnection pCondition in pRow.Connections)
                {
                    pConnectionsToEdit.Add(pCondition);
                }
            }
            if (pConnectionsToEdit.Count < 1) return;

            CyneTra.AssetModule.Survey.frmConditionTable frm = new CyneTra.AssetModule.Survey.frmConditionTable();
            if (!frm.Init(pConnectionsToEdit)) return;

            frm.ShowDialog(this);

            this.m_bDirty = true;
            this.btnSave.Enabled = true;
        }

        /// <summary>
        /// Opens the bulk editing dialog directly on gridMaster when inspections exist. This
        /// handler does not set the dirty flag itself.
        /// </summary>
        private void btnBulkEditing_ButtonClick(object sender, EventArgs e)
        {
            if (this.m_pInspectionInfo == null || this.m_pInspectionInfo.Inspections == null 
                || this.m_pInspectionInfo.Inspections.Count < 1) return;

            CyneTra.AssetModule.Utl.frmBulkEditing frm = new CyneTra.AssetModule.Utl.frmBulkEditing();
            if (!frm.Init(this.gridMaster)) return;

            frm.ShowDialog(this);
        }

        /// <summary>
        /// Opens the field calculator on gridMaster when inspections exist; like bulk editing, this
        /// handler does not change the dirty flag.
        /// </summary>
        private void mnuFieldCalculator_Click(object sender, EventArgs e)
        {
            if (this.m_pInspectionInfo == null || this.m_pInspectionInfo.Inspections == null
                || this.m_pInspectionInfo.Inspections.Count < 1) return;

            CyneTra.AssetModule.Utl.frmFieldCalculator frm = new CyneTra.AssetModule.Utl.frmFieldCalculator();
            if (!frm.Init(this.gridMaster)) return;

            frm.ShowDialog(this);
        }

        /// <summary>
        /// Shows a column only if some entry's Name equals its FieldName exactly, and applies that
        /// entry's caption when it is non-empty. UID is always hidden. Example: a list containing
        /// only Depth leaves Depth as the one visible column.
        /// </summary>
        private void SetInspectionFieldDisplay(List<CyneTra.Core.FieldDisplayInfo> pFldInfos)
        {
            if (pFldInfos == null) return;

            int nCount = this.gridMaster.Columns.Count;
            for (int i = 0; i < nCount; i++)
            {
                string sName = this.gridMaster.Columns[i].FieldName;
                if (sName == "UID")
                {
                    this.gridMaster.Columns[i].Visible = false;
                    continue;
                }

                // With duplicate names, the first matching entry wins.
                CyneTra.Core.FieldDisplayInfo pFldInfo = pFldInfos.FirstOrDefault(p => p.Name == sName);
                if (pFldInfo == null)
                {
                    this.gridMaster.Columns[i].Visible = false;
                    continue;
                }

                // Inspection_Time is formatted to show only the time of day (hours, minutes,
                // seconds).
                if (sName == "Inspection_Time")
                {
                    this.gridMaster.Columns["Inspection_Time"].DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                    this.gridMaster.Columns["Inspection_Time"].DisplayFormat.FormatString = "HH:mm:ss";
                }

                this.gridMaster.Columns[i].Visible = true;
                if (!string.IsNullOrEmpty(pFldInfo.Caption)) this.gridMaster.Columns[i].Caption = pFldInfo.Caption;
            }
        }

        /// <summary>
        /// Snapshots each column's name, caption and visibility, skipping UID, for the field
        /// options dialog. Returns null when there are no columns. The count comes from gridView,
        /// while the column data is read from gridMaster.
        /// </summary>
        private List<CyneTra.Core.FieldDisplayInfo> GetFieldDisplayInfos(GridView gridView)
        {
            int nCount = gridView.Columns.Count;
            if (nCount < 1) return null;

            List<CyneTra.Core.FieldDisplayInfo> pFldInfos = new List<CyneTra.Core.FieldDisplayInfo>();
            for (int i = 0; i < nCount; i++)
            {
                string sName = this.gridMaster.Columns[i].FieldName;
                if (sName == "UID") continue;

                pFldInfos.Add(new CyneTra.Core.FieldDisplayInfo(sName, this.gridMaster.Columns[i].Caption, this.gridMaster.Columns[i].Visible, ""));
            }

            return pFldInfos;
        }

        /// <summary>
        /// Lets the user edit column visibility, captions and the default inspection format, then
        /// stores the result in the registration info and reapplies it to the grid.
        /// </summary>
        private void mnuFieldOptions_Click(object sender, EventArgs e)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            List<CyneTra.Core.FieldDisplayInfo> pFldInfos = GetFieldDisplayInfos(this.gridMaster);
            if (pFldInfos == null) return;

            frmAssetFieldOptions frm = new frmAssetFieldOptions();
            if (!frm.Init(pFldInfos, pRegInfo.InspectionFormat)) return;

            frm.ShowDialog(this);

            // Nothing is stored unless the dialog reports OK and returns a field list.
            if (!frm.m_bOK || frm.m_pFieldInfos == null) return;

            bool bFormatChanged = false;
            if (pRegInfo.InspectionFormat != frm.m_nDefatultFormat)
            {
                bFormatChanged = true;
            }

            // Only visible entries are kept. This is enough, because SetInspectionFieldDisplay
            // hides any column that has no matching entry.
            pRegInfo.ManholeInspFldInfos = frm.m_pFieldInfos.Where(p => p.Visible).ToList();

            pRegInfo.InspectionFormat = frm.m_nDefatultFormat;

            // A changed format triggers RefreshData so the values redraw under the new format.
            if (bFormatChanged) this.gridMaster.RefreshData();

            SetInspectionFieldDisplay(pRegInfo.ManholeInspFldInfos);

            // The form is marked dirty, but the Save button state is not changed here.
            this.m_bDirty = true;
        }

        /// <summary>
        /// Imports manhole inspections through the ITPipes import dialog and passes the result to
        /// ImportData. This happens only if Init succeeds and the dialog reports OK; the form is
        /// then marked dirty.
        /// </summary>
        private void mnuImportITPipes_Click(object sender, EventArgs e)
        {
            frmInspectionImportITPipes frm = new frmInspectionImportITPipes();
            if (!frm.Init(true)) return;

            frm.ShowDialog(this);

            if (!frm.m_bOK) return;

            ImportData(frm.m_pMHInspections);

            this.m_bDirty = true;
            btnSave.Enabled = true;
        }

        /// <summary>
        /// Marks every inspection active and then, if the registration info asks for it, lets
        /// DeactiveOldRec deactivate older records using DeactivateBuffer. RefreshData redraws the
        /// grid; the dirty flag is left as it was.
        /// </summary>
        private void mnuRefreshActiveStatus_Click(object sender, EventArgs e)
        {
            if (this.m_pInspectionInfo == null || this.m_pInspectionInfo.Inspections == null
                || this.m_pInspectionInfo.Inspections.Count < 1) return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            //set all inspections active
            this.m_pInspectionInfo.Inspections.ForEach(p => p.Active = true);

            if (pRegInfo.DeactivateOldInspRec) DeactiveOldRec(this.m_pInspectionInfo.Inspections, pRegInfo.DeactivateBuffer);

            this.gridMaster.RefreshData();
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the designer-created components before the base Form dispose runs.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
