/*
 * Menu, toolbar and grid-event handlers for a pipe inspection form, whose master grid shows
 * Inspection rows and whose detail views show each inspection's Condition rows. When a master row
 * expands, a focus handler is attached to its detail view, and it records the last focused detail
 * row in m_pActiveDataRow. The split, insert and delete handlers read that row and check that it
 * belongs to the focused inspection before acting. Every edit path sets the shared m_bDirty,
 * m_bEdit and btnSave flags. Other handlers save and open inspections as JSON, export them to CSV,
 * and bind the grid to all inspections or only those whose pipe is selected on the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using System.IO;

using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Survey;
using CyneTra.Core.Info;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;

using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Templates;

using Newtonsoft.Json;

using DevExpress.XtraCharts;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraPrinting;

namespace CyneTra.AssetModule
{
    public partial class frmPipeInspection : Form
    {
        /// <summary>
        /// Passes the focused inspection, the full inspection list and the chosen condition's
        /// distance to the split dialog. Once the dialog closes, the grid is refreshed and the form
        /// is marked as edited.
        /// </summary>
        void mnuSplitInspection_Click(object sender, EventArgs e)
        {
            // m_pActiveDataRow is the last focused row of any expanded detail view. It may be
            // null, or it may not be a Condition.
            if (m_pActiveDataRow == null) return;
            if (!(m_pActiveDataRow is Condition)) return;
            Condition pCondition = (Condition)m_pActiveDataRow;

            if (gridMaster.GetFocusedRow() == null) return;
            Inspection pInspection = gridMaster.GetFocusedRow() as Inspection;
            if (pInspection == null) return;
            if (pInspection.Conditions == null) return;
            // The IndexOf check makes sure the active condition belongs to the focused inspection.
            // The user can focus a condition in one expanded inspection and then a different
            // master row, and a negative index stops the action in that case.
            int nCIndex = pInspection.Conditions.IndexOf(pCondition);
            if (nCIndex < 0) return;

            frmPipeSplitInspection pDlg = new frmPipeSplitInspection();
            pDlg.m_pActiveInsp = pInspection;
            pDlg.m_pInspections = m_pInspectionInfo.Inspections;
            pDlg.m_rDistance = pInspection.Conditions[nCIndex].Distance;
            if (!pDlg.Init(AssetService.GetInstance().AssetRegInfo)) return;
            pDlg.ShowDialog(this);

            gridMaster.RefreshData();
            m_bDirty = true;
            m_bEdit = true;
            btnSave.Enabled = true;
        }
        /// <summary>
        /// Opens the EU import dialog seeded with the highest existing inspection and condition
        /// IDs, then merges any returned inspections through ImportData.
        /// </summary>
        void mnuImportEUInspection_Click(object sender, EventArgs e)
        {
            long nMaxInspectionID = 0;
            long nMaxConditionID = 0;
            if (m_pInspectionInfo.Inspections != null && m_pInspectionInfo.Inspections.Count > 0)
            {
                // Example: inspections with IDs 3 and 7 give 7. With no inspections both maxima
                // stay 0.
                nMaxInspectionID = m_pInspectionInfo.Inspections.Max(p => p.InspectionID);
            }
            // Negative maxima are clamped to 0, so the dialog never receives a value below zero.
            if (nMaxInspectionID < 0) nMaxInspectionID = 0;

            if (m_pInspectionInfo.Inspections != null && m_pInspectionInfo.Inspections.Count > 0)
            {
                // Inspections with a null or empty Conditions list count as 0. If no inspection
                // has conditions, the maximum is 0.
                nMaxConditionID = m_pInspectionInfo.Inspections.Max(p => p.Conditions == null || p.Conditions.Count == 0 ? 0 : p.Conditions.Max(a => a.ConditionID));
            }
            if (nMaxConditionID < 0) nMaxConditionID = 0;

            frmEUInspectionImport pDlg = new frmEUInspectionImport();
            if (!pDlg.Init(nMaxInspectionID, nMaxConditionID)) return;
            pDlg.ShowDialog(this);
            // Nothing is merged unless the dialog reports OK and returned at least one inspection.
            if (!pDlg.m_bOK) return;
            if (pDlg.m_pInspections == null || pDlg.m_pInspections.Count < 1) return;

            //add the imported inspections data into the current inspections
            ImportData(pDlg.m_pInspections);
            m_pLogger.AddLogItem(LogArea.Survey, LogAction.Import, "Pipe Inspection", m_pInspectionInfo.Name, "Import xml file.");
            m_bDirty = true;
            btnSave.Enabled = true;
        }
        /// <summary>
        /// Builds one FieldDisplayInfo per grid column from its field name, caption and visibility,
        /// with an empty last argument. Returns null when the view has no columns, and callers
        /// treat that as "nothing to show".
        /// </summary>
        List<FieldDisplayInfo> GetFieldDisplayInfos(GridView gridView)
        {
            int count = gridView.Columns.Count;
            if (count < 1) return null;

            List<FieldDisplayInfo> pInfos = new List<FieldDisplayInfo>();

            for (int i = 0; i < count; i++)
            {
                string sField = gridMaster.Columns[i].FieldName;
                // UID is left out, so it never appears in the field options dialog.
                if (sField == "UID")
                {//not display this field
                    continue;
                }
                pInfos.Add(new FieldDisplayInfo(gridMaster.Columns[i].FieldName, gridMaster.Columns[i].Caption, gridMaster.Columns[i].Visible, ""));
            }

            return pInfos;
        }
        /// <summary>
        /// Lets the user pick visible inspection fields and the inspection format, then stores both
        /// on the shared AssetRegInfo and reapplies the column display.
        /// </summary>
        void mnuFieldOptions_Click(object sender, EventArgs e)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            List<FieldDisplayInfo> pInfos = GetFieldDisplayInfos(gridMaster);
            if (pInfos == null) return;

            frmAssetFieldOptions pDlg = new frmAssetFieldOptions();
            if (!pDlg.Init(pInfos, pRegInfo.InspectionFormat)) return;
            pDlg.ShowDialog(this);
            if (!pDlg.m_bOK) return;
            if (pDlg.m_pFieldInfos == null) return;

            bool bRefresh = false;
            // The grid data is refreshed only when the format changes. A column-only change is
            // handled by SetInspectionFieldDisplay alone.
            if (pRegInfo.InspectionFormat != pDlg.m_nDefatultFormat)
            {
                bRefresh = true;
            }

            // Only visible fields are kept, so fields the user hides are dropped from the stored
            // list rather than saved as hidden.
            pRegInfo.PipeInspFldInfos = pDlg.m_pFieldInfos.Where(p => p.Visible).ToList();
            pRegInfo.InspectionFormat = pDlg.m_nDefatultFormat;

            if (bRefresh) gridMaster.RefreshData();
            SetInspectionFieldDisplay(pRegInfo.PipeInspFldInfos);
            m_bDirty = true;
            btnSave.Enabled = true;
            m_pLogger.AddLogItem(LogArea.Survey, LogAction.Edit, "Pipe Inspection", m_pInspectionInfo.Name, "Change field options.");
        }
        /// <summary>
        /// Runs for each newly registered grid view, but acts only on detail (Condition) views that
        /// already have columns. It hooks edit tracking and shows the format-specific columns.
        /// </summary>
        void grid_ViewRegistered(object sender, ViewOperationEventArgs e)
        {
            if (e.View == null) return;
            if (!e.View.IsDetailView) return;

            GridView pView = e.View as GridView;
            if (pView == null) return;
            if (pView.Columns.Count < 1) return;

            // This hook makes edits inside a detail grid mark the form dirty, the same way menu
            // edits do.
            pView.CellValueChanged += DetailGridView_CellValueChanged;

            AssetRegInfo aInfo = AssetService.GetInstance().AssetRegInfo;
            // The zPipes2007 format shows Ch1/Ch2 and the quantification captions and hides
            // Value_Percent and Joint. Every other format does the reverse. InspectionID is hidden
            // in both cases.
            if (aInfo.InspectionFormat == InspectionFormat.zPipes2007)
            {
                pView.Columns["Ch1"].Visible = true;
                pView.Columns["Ch2"].Visible = true;
                pView.Columns["InspectionID"].Visible = false;
                pView.Columns["Value_Percent"].Visible = false;
                pView.Columns["Joint"].Visible = false;
                pView.Columns["Value_1st_Dimension"].Caption = "Quantification 1";
                pView.Columns["Value_2nd_Dimension"].Caption = "Quantification 2";
            }
            else
            {
                pView.Columns["Ch1"].Visible = false;
                pView.Columns["Ch2"].Visible = false;
                pView.Columns["InspectionID"].Visible = false;
                pView.Columns["Value_Percent"].Visible = true;
                pView.Columns["Joint"].Visible = true;
                pView.Columns["Value_1st_Dimension"].Caption = "1st Dimension";
                pView.Columns["Value_2nd_Dimension"].Caption = "2nd Dimension";
            }
        }
        void DetailGridView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            m_bDirty = true;
            m_bEdit = true;
            btnSave.Enabled = true;
        }
        /// <summary>
        /// Opens the update history dialog over a store rooted at the asset data path.
        /// </summary>
        void mnuUpdateHistory_Click(object sender, EventArgs e)
        {
            try
            {
                CyneTra.AssetModule.ServiceInspection.InspectionAssetUpdateHistory store = new CyneTra.AssetModule.ServiceInspection.InspectionAssetUpdateHistory(AssetService.GetInstance().GetAssetDataPath(false));
                // In read-only mode the revert callback is null, so the dialog gets no way to
                // revert. Otherwise each revert goes to RevertLatestAsync for the given id.
                using (frmInspectionAssetUpdateHistory dlg = new frmInspectionAssetUpdateHistory(store, m_bReadOnly ? null : id => CyneTra.AssetModule.ServiceInspection.InspectionAssetUpdateWorkflow.RevertLatestAsync(store, id)))
                {
                    dlg.ShowDialog(this);
                }
            }
            catch (Exception exception)
            {
                // Any failure while building the store or showing the dialog is reported to the
                // user rather than thrown out of the click handler.
                ServiceModule.ShowMsg("Could not open update history: " + exception.Message, MessageCategory.Error, null);
            }
        }

        /// <summary>
        /// An async void handler: every awaited failure is caught below, because an exception
        /// escaping here would not reach any caller.
        /// </summary>
        async void mnuUpdateAssetDatasource_Click(object sender, EventArgs e)
        {
            // Does nothing when there are no inspections or the form is read-only.
            if (m_pInspectionInfo?.Inspections == null || m_pInspectionInfo.Inspections.Count == 0 || m_bReadOnly) return;
            // Closes any open editor and commits the current row first, so a pending cell edit is
            // included in the inspections handed to the workflow.
            gridMaster.CloseEditor();
            gridMaster.UpdateCurrentRow();
            var mapping = AssetService.GetInstance().AssetRegInfo?.GetPipeLayerMappingInfo();
            var layer = AssetModule.GetPipeLayer();
            // The workflow needs the pipe layer, its mapping and a non-blank ID field. Without all
            // three the user is told and nothing starts.
            if (mapping == null || layer == null || string.IsNullOrWhiteSpace(mapping.IDField))
            {
                ServiceModule.ShowMsg("An asset layer and its asset ID field must be configured first.", MessageCategory.Error, null);
                return;
            }
            // The menu item stays disabled while the await is pending, so a second click cannot
            // start another update. The finally block turns it back on on every exit, including
            // the early return when there are no fields.
            mnuUpdateAssetDatasource.Enabled = false;
            try
            {
                var workflow = new CyneTra.AssetModule.ServiceInspection.InspectionAssetUpdateWorkflow(layer, mapping, m_pInspectionInfo.Name);
                var fields = await workflow.GetFieldsAsync();
                if (fields.Count == 0) { ServiceModule.ShowMsg("The asset layer has no writable fields available for inspection updates.", MessageCategory.Error, null); return; }
                // The grid uses cell selection, so row handles come from both selected rows and
                // the rows of selected cells. Example: cells in rows 2, 2 and 5 give handles 2 and
                // 5.
                var handles = gridMaster.GetSelectedRows().Concat(gridMaster.GetSelectedCells().Select(c => c.RowHandle)).Distinct();
                // Negative handles are dropped before rows are fetched, and OfType keeps only
                // Inspection objects.
                var selected = handles.Where(h => h >= 0).Select(h => gridMaster.GetRow(h)).OfType<Inspection>().Distinct().ToList();
                using (var dialog = new frmInspectionAssetUpdate(workflow, m_pInspectionInfo.Inspections, selected, fields, mapping))
                    dialog.ShowDialog(this);
            }
            catch (Exception exception)
            {
                ServiceModule.ShowMsg("Could not update asset data: " + exception.Message, MessageCategory.Error, null);
            }
            finally { mnuUpdateAssetDatasource.Enabled = true; }
        }

        /// <summary>
        /// Inserts a blank observation directly before the active condition, copying its Distance
        /// and InspectionID.
        /// </summary>
        void mnuInsertDefect_Click(object sender, EventArgs e)
        {
            if (m_pActiveDataRow == null) return;
            if (!(m_pActiveDataRow is Condition)) return;
            Condition pCondition = (Condition)m_pActiveDataRow;

            if (gridMaster.GetFocusedRow() == null) return;
            Inspection pInspection = gridMaster.GetFocusedRow() as Inspection;
            if (pInspection == null) return;
            if (pInspection.Conditions == null) return;
            int nCIndex = pInspection.Conditions.IndexOf(pCondition);
            if (nCIndex < 0) return;

            DialogResult pDlgResult = MessageBox.Show("Do you want to insert an observation to Inspection " + pInspection.InspectionID.ToString() + "?", "Inspection", MessageBoxButtons.YesNoCancel);
            // Only Yes goes ahead. No and Cancel both leave the list unchanged.
            if (pDlgResult != DialogResult.Yes) return;
            // Example: if the active condition is at index 2, the new one takes index 2 and the
            // active one moves to index 3.
            pInspection.Conditions.Insert(nCIndex, new Condition() { Distance = pCondition.Distance, InspectionID = pCondition.InspectionID });
            gridMaster.RefreshData();
            m_bDirty = true;
            m_bEdit = true;
            btnSave.Enabled = true;
        }
        /// <summary>
        /// Appending needs only a focused inspection, not an active condition. The new observation
        /// goes last and gets the inspection's ID.
        /// </summary>
        void mnuAppendDefect_Click(object sender, EventArgs e)
        {
            if (gridMaster.GetFocusedRow() == null) return;
            Inspection pInspection = gridMaster.GetFocusedRow() as Inspection;
            if (pInspection == null) return;

            DialogResult pDlgResult = MessageBox.Show("Do you want to append an observation to Inspection " + pInspection.InspectionID.ToString() + "?", "Inspection", MessageBoxButtons.YesNoCancel);
            if (pDlgResult != DialogResult.Yes) return;
            // A null Conditions list is created here, so appending works for an inspection with no
            // observations yet.
            if (pInspection.Conditions == null) pInspection.Conditions = new List<Condition>();
            pInspection.Conditions.Add(new Condition() { InspectionID = pInspection.InspectionID });
            gridMaster.RefreshData();
            m_bDirty = true;
            m_bEdit = true;
            btnSave.Enabled = true;
        }
        /// <summary>
        /// Removes the active condition after the same ownership check and confirmation that the
        /// insert handler uses.
        /// </summary>
        void mnuDeleteDefect_Click(object sender, EventArgs e)
        {
            if (m_pActiveDataRow == null) return;
            if (!(m_pActiveDataRow is Condition)) return;
            Condition pCondition = (Condition)m_pActiveDataRow;

            if (gridMaster.GetFocusedRow() == null) return;
            Inspection pInspection = gridMaster.GetFocusedRow() as Inspection;
            if (pInspection == null) return;
            if (pInspection.Conditions == null) return;
            int nCIndex = pInspection.Conditions.IndexOf(pCondition);
            if (nCIndex < 0) return;

            DialogResult pDlgResult = MessageBox.Show("Do you want to remove the selected observation from Inspection " + pInspection.InspectionID.ToString() + "?", "Inspection", MessageBoxButtons.YesNoCancel);
            if (pDlgResult != DialogResult.Yes) return;
            // Remove matches by reference, so only this exact Condition object is taken out.
            pInspection.Conditions.Remove(pCondition);
            gridMaster.RefreshData();
            m_bDirty = true;
            m_bEdit = true;
            btnSave.Enabled = true;
        }

        /// <summary>
        /// Each time a master row expands, its detail view gets the focus handler that feeds
        /// m_pActiveDataRow.
        /// </summary>
        void gridMaster_MasterRowExpanded(object sender, CustomMasterRowEventArgs e)
        {
            GridView childView = gridMaster.GetDetailView(e.RowHandle, e.RelationIndex) as GridView;
            if (childView == null) return;

            childView.FocusedRowChanged += childView_FocusedRowChanged;
        }
        void childView_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {
            GridView childView = sender as GridView;
            // Whichever detail view last changed focus wins. Its row is what the split, insert and
            // delete handlers act on.
            m_pActiveDataRow = childView.GetFocusedRow();//Just last focused row
        }
        /// <summary>
        /// Turns column headers on only for this copy, then off again. Other clipboard copies from
        /// the grid stay without headers.
        /// </summary>
        void btnCopy_Click(object sender, EventArgs e)
        {
            m_bCopy = true;
            gridMaster.OptionsBehavior.CopyToClipboardWithColumnHeaders = true;
            WinControl.CopyGridView(gridMaster, true);
            gridMaster.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
        }
        /// <summary>
        /// Re-enables the host application's main window through its native handle, so it stays
        /// usable beside this form.
        /// </summary>
        void frmPipeInspection_Load(object sender, EventArgs e)
        {
            //keep the main window enabled while this modeless form is open
            try
            {
                System.Windows.Interop.WindowInteropHelper pHelper = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow);
                IntPtr ptrMain = pHelper.Handle;
                CyneTra.Core.Utl.WinAPI.EnableWindow(ptrMain, true);
            }
            catch { }
        }
        /// <summary>
        /// Returns the number of selected grid cells, or 0 when the grid returns null.
        /// </summary>
        int GetSelectedCells()
        {
            int nCount = 0;
            GridCell[] pSelectCells = gridMaster.GetSelectedCells();
            if (pSelectCells != null) nCount = pSelectCells.Length;
            return nCount;
        }
        /// <summary>
        /// Writes the inspection info as single-line JSON to a .pid file, either whole or limited
        /// to the selected rows.
        /// </summary>
        void mnuSaveAs_Click(object sender, EventArgs e)
        {
            if (m_pInspectionInfo == null || m_pInspectionInfo.Inspections == null || m_pInspectionInfo.Inspections.Count < 1)
            {
                ServiceModule.ShowMsg("Pipe inspection data is empty.", MessageCategory.Error, null);
                return;
            }
            bool bOnly = false;

            // The choice is offered only when more than one cell is selected. With one cell or
            // none, everything is saved.
            if (GetSelectedCells() > 1)
            {
                string sMsg = "Do you want to save selected inspections to a file?";
                sMsg += "\n\nChoose Yes to save selected inspections only;";
                sMsg += "\nChoose No to save all inspections;";
                sMsg += "\nChoose Cancel to cancel the Save As action.";

                DialogResult rsltYesNo = MessageBox.Show(sMsg, "Inspection", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                if (rsltYesNo == DialogResult.Cancel) return;
                if (rsltYesNo == DialogResult.Yes) bOnly = true;
            }

            int[] pRows = null;
            if (bOnly)
            {
                // If the user chose selected-only but no row handles come back, the save is
                // abandoned before the file dialog opens.
                pRows = gridMaster.GetSelectedRows();
                if (pRows == null || pRows.Length < 1) return;
            }

            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.Filter = "Pipe Inspection Data files (*.pid)|*.pid|All files (*.*)|*.*";
            saveDialog.FilterIndex = 1;
            saveDialog.RestoreDirectory = true;

            if (saveDialog.ShowDialog() == DialogResult.OK)
            {
                string sFileName = saveDialog.FileName;
                string sJson = "";
                if (bOnly)
                {
                    // The JSON round trip gives an independent copy that keeps the info's other
                    // properties. Its inspection list can then be replaced without touching
                    // m_pInspectionInfo.
                    PipeInspectionInfo pInfo = JsonConvert.DeserializeObject<PipeInspectionInfo>
                        (JsonConvert.SerializeObject(m_pInspectionInfo));
                    if (pInfo == null) return;
                    pInfo.Inspections = new List<Inspection>();

                    foreach (int nRowHandle in pRows)
                    {
                        object pRow = gridMaster.GetRow(nRowHandle);
                        // Handles whose GetRow returns null are skipped. If every one is skipped,
                        // sJson stays empty and nothing is written.
                        if (pRow == null) continue;
                        Inspection pInsp = (Inspection)pRow;
                        pInfo.Inspections.Add(pInsp);
                        sJson = JsonConvert.SerializeObject(pInfo, Formatting.None);
                    }
                }
                else
                    sJson = JsonConvert.SerializeObject(m_pInspectionInfo, Formatting.None);

                if (String.IsNullOrEmpty(sJson)) return;
                try
                {
                    // Write errors such as a locked or read-only file are shown to the user
                    // instead of being thrown.
                    File.WriteAllText(sFileName, sJson);
                }
                catch (Exception ex)
                {
                    ServiceModule.ShowMsg("Errors during saving pipe inspection data. " + ex.Message, MessageCategory.Error, null);
                }
            }
        }
        /// <summary>
        /// Loads a .pid or .json file and either replaces the current inspections or appends to
        /// them through Init.
        /// </summary>
        void mnuOpen_Click(object sender, EventArgs e)
        {
            if (m_pInspectionInfo == null) return;
            string sName = m_pInspectionInfo.Name;

            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.Filter = "Pipe Inspection Data files (*.pid, *.json)|*.pid;*.json|All files (*.*)|*.*";
            openDialog.FilterIndex = 1;
            openDialog.RestoreDirectory = true;
            bool bAppend = false;

            if (openDialog.ShowDialog() != DialogResult.OK) return;

            // The overwrite/append question is asked only when inspections already exist. An empty
            // form always takes the file as is.
            if (m_pInspectionInfo.Inspections != null && m_pInspectionInfo.Inspections.Count > 0)
            {
                string sMsg = "Existing inspection data has been found.  Do you want to overwrite your inspection data with this file?";
                sMsg += "\n\nChoose Yes to overwrite;";
                sMsg += "\nChoose No to append to the existing inspection records;";
                sMsg += "\nChoose Cancel to cancel the importing.";

                DialogResult rsltYesNo = MessageBox.Show(sMsg,
                    "Inspection", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (rsltYesNo == DialogResult.Cancel) return;

                // No means append, and Yes keeps bAppend false so the data is overwritten.
                if (rsltYesNo == DialogResult.No) bAppend = true;
            }

            Cursor.Current = Cursors.WaitCursor;
            try
            {
                string sFileName = openDialog.FileName;
                using (StreamReader sr = new StreamReader(sFileName))
                {
                    string sJson = sr.ReadToEnd();
                    PipeInspectionInfo pInfo = JsonConvert.DeserializeObject<PipeInspectionInfo>(sJson);
                    if (pInfo != null)
                    {
                        // The loaded info takes the current name, so opening a file never renames
                        // this inspection set.
                        pInfo.Name = sName;
                        Init(pInfo, -1, bAppend, false, "");
                        m_bDirty = true;
                        btnSave.Enabled = true;

                        m_pLogger.AddLogItem(LogArea.Survey, LogAction.Import, "Pipe Inspection", m_pInspectionInfo.Name, "Import inspection file.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Read or JSON errors are shown, and finally restores the cursor whether or not
                // loading succeeded.
                ServiceModule.ShowMsg("Errors during reading pipe inspection data. " + ex.Message, MessageCategory.Error, null);
                return;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        /// <summary>
        /// Writes inspections to the chosen CSV file. If any inspection has conditions, it also
        /// writes them all to a second file beside it.
        /// </summary>
        void mnuExportCSV_Click(object sender, EventArgs e)
        {
            if (m_pInspectionInfo == null || m_pInspectionInfo.Inspections == null || m_pInspectionInfo.Inspections.Count < 1)
            {
                ServiceModule.ShowMsg("Pipe inspection data is empty.", MessageCategory.Error, null);
                return;
            }

            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
            saveDialog.FilterIndex = 1;
            saveDialog.RestoreDirectory = true;

            if (saveDialog.ShowDialog() == DialogResult.OK)
            {
                string pFileName = saveDialog.FileName;

                if (IOUtl.ExportToCsv(m_pInspectionInfo.Inspections.ToArray(), pFileName))
                {
                    ServiceModule.ShowMsg("The inspection data has been exported to " + pFileName, MessageCategory.Error, null);

                    //any Condition
                    List<Condition> pConditions = new List<Condition>();
                    foreach (Inspection pInsp in m_pInspectionInfo.Inspections)
                    {
                        if (pInsp.Conditions == null || pInsp.Conditions.Count < 1) continue;
                        pConditions.AddRange(pInsp.Conditions);
                    }
                    if (pConditions.Count > 0)
                    {
                        // Example: a chosen path of C:\out\pipes.csv gives
                        // C:\out\pipes_Conditions.csv.
                        string sName = Path.GetFileNameWithoutExtension(pFileName);
                        sName += "_Conditions.csv";
                        string sDir = Path.GetDirectoryName(pFileName);
                        string sConditionFilePath = Path.Combine(sDir, sName);

                        // The conditions file is attempted only after the inspection export
                        // succeeds and there is at least one condition.
                        if (IOUtl.ExportToCsv(pConditions.ToArray(), sConditionFilePath))
                        {
                            ServiceModule.ShowMsg("The condition data has been exported to " + sConditionFilePath, MessageCategory.Error, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Binds the grid to the inspections, or only to those whose PipeID is among the IDs
        /// selected on the layer from GetAssetLayer(8). It then builds columns, field display,
        /// summary, layout, filters and focus in that order.
        /// </summary>
        async Task<bool> SetDatasourceAsync(bool bSelectedOnly)
        {
            //select from map
            List<string> pSelectionFilter = null;

            FeatureLayer pFeatureLayer = AssetModule.GetAssetLayer(8);
            string sIDField = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(8).IDField;
            if (bSelectedOnly)
            {
                if (pFeatureLayer != null && !String.IsNullOrEmpty(sIDField))
                {
                    // The selection is read only when selected-only is requested and both the
                    // layer and its ID field are available. Otherwise the filter stays null.
                    pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
                }
            }
            // m_nSelectCount holds the number of selected IDs, and m_nTotalCount holds the
            // unfiltered inspection count.
            m_nSelectCount = 0;
            if (pSelectionFilter != null) m_nSelectCount = pSelectionFilter.Count;

            List<Inspection> pList = m_pInspectionInfo.Inspections;
            m_nTotalCount = 0;
            if (pList != null)
            {
                m_nTotalCount = pList.Count;
                // An empty selection applies no filter, so choosing selected records with nothing
                // selected on the map shows every inspection.
                if (m_nTotalCount > 0 && pSelectionFilter != null && pSelectionFilter.Count > 0)
                    pList = pList.Join(pSelectionFilter, up => up.PipeID, id => id, (up, id) => up).ToList();
            }
            grid.DataSource = pList;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;

            //MUST - create GridView
            gridMaster.PopulateColumns(new List<Inspection>());
            //Set GridView View Properties
            gridMaster.OptionsSelection.MultiSelect = true;
            // Cell selection mode is why Save As and the asset update read selected cells as well
            // as rows.
            gridMaster.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;  //gridProcess
            gridMaster.OptionsBehavior.CopyToClipboardWithColumnHeaders = false; //gridProcess
            grid.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey); //gridProcess

            //Grid - set field display
            List<FieldDisplayInfo> pFldInfos;
            // When no field layout has been saved, the Inspection defaults are used.
            if (pRegInfo.PipeInspFldInfos == null) pFldInfos = Inspection.GetDefaultFieldInfos();
            else pFldInfos = pRegInfo.PipeInspFldInfos;

            SetInspectionFieldDisplay(pFldInfos);

            gridMaster.GroupSummary.Clear();
            // Group rows show a count based on the StructuralPeakScore column.
            gridMaster.GroupSummary.Add(DevExpress.Data.SummaryItemType.Count, "StructuralPeakScore");

            // The saved layout is restored before filters and focus are applied, so the layout
            // cannot override them.
            RestoreLayout();

            gridMaster.OptionsView.ShowAutoFilterRow = false;
            ApplyInitialFilters();
            FocusInspectionRow(m_nInitialInspectionFilterId);
            // Every completed path returns true. Failures reach the button handlers as exceptions.
            return true;
        }

        /// <summary>
        /// Reloads the grid with all inspections and shows any error instead of letting it escape
        /// the async void handler.
        /// </summary>
        async void btnAllRecords_Click(object sender, EventArgs e)
        {
            try
            {
                await SetDatasourceAsync(false);
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Errors during loading pipe inspection records. " + ex.Message, MessageCategory.Error, null);
            }
        }

        /// <summary>
        /// Reloads the grid limited to map-selected pipes, with the same error handling as the
        /// all-records button.
        /// </summary>
        async void btnSelectedRecords_Click(object sender, EventArgs e)
        {
            try
            {
                await SetDatasourceAsync(true);
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Errors during loading pipe inspection records. " + ex.Message, MessageCategory.Error, null);
            }
        }
    }
}
