/*
 * Holds the menu, button and grid-event handlers of the pipe inspection form. They edit the
 * conditions of the focused inspection, import and save inspection data as JSON or CSV, change
 * which grid fields show, and write inspection attributes back onto pipe layer rows. When a master
 * row is expanded, its detail view is hooked so that focusing a detail row stores that condition
 * in m_pActiveDataRow. The split, insert and delete handlers read that field together with the
 * focused master row. Handlers that change data set m_bDirty and m_bEdit or enable btnSave, and
 * file and option changes also add an audit log entry.
 */
namespace CyneTra.AssetModule
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using System.Windows.Interop;
    using ArcGIS.Core.Data;
    using ArcGIS.Desktop.Framework.Threading.Tasks;
    using ArcGIS.Desktop.Mapping;
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Views.Base;
    using DevExpress.XtraGrid.Views.Grid;
    using Newtonsoft.Json;
    using CyneTra.Application;
    using CyneTra.Core;
    using CyneTra.Core.Common;
    using CyneTra.Core.Info;
    using CyneTra.Core.Survey;
    using CyneTra.Core.Utl;

    public partial class frmPipeInspection : Form
    {
        #region Click Event Methods
        /// <summary>
        /// Opens the split dialog for the focused inspection at the distance of the selected
        /// condition. After the modal dialog closes, the grid is refreshed and the form is marked
        /// dirty without checking how the dialog was closed.
        /// </summary>
        private void mnuSplitInspection_Click(object sender, EventArgs e)
        {
            // m_pActiveDataRow is only set by childView_FocusedRowChanged, so it stays null until
            // a detail row has been focused in an expanded master row.
            if (this.m_pActiveDataRow == null) return;
            if (!(this.m_pActiveDataRow is Condition)) return;
            Condition pCondition = (Condition)this.m_pActiveDataRow;

            if (gridMaster.GetFocusedRow() == null) return;
            Inspection pInspection = gridMaster.GetFocusedRow() as Inspection;
            if (pInspection == null) return;
            if (pInspection.Conditions == null) return;
            // IndexOf confirms the focused condition belongs to the focused master inspection. A
            // condition focused under another inspection's detail view gives -1 and the handler
            // stops.
            int nIndex = pInspection.Conditions.IndexOf(pCondition);
            if (nIndex < 0) return;

            frmPipeSplitInspection pForm = new frmPipeSplitInspection();
            pForm.m_pActiveInsp = pInspection;
            pForm.m_pInspections = this.m_pInspectionInfo.Inspections;
            pForm.m_rDistance = pInspection.Conditions[nIndex].Distance;
            // If Init fails, no dialog is shown and none of the form state changes.
            if (!pForm.Init(AssetService.GetInstance().AssetRegInfo)) return;
            pForm.ShowDialog(this);
            // The refresh runs after ShowDialog returns, so changes the dialog made to the shared
            // inspection objects become visible in the grid.
            this.gridMaster.RefreshData();
            this.m_bDirty = true;
            this.m_bEdit = true;
            this.btnSave.Enabled = true;
        }

        /// <summary>
        /// Passes the highest existing inspection ID and condition ID to the import dialog. For
        /// example, inspections with IDs 3 and 7, whose conditions peak at 12 and at none, give
        /// Init(7, 12); an empty list gives Init(0, 0).
        /// </summary>
        private void mnuImportEUInspection_Click(object sender, EventArgs e)
        {
            long lMaxInspID = 0;
            long lMaxCondID = 0;
            if (this.m_pInspectionInfo.Inspections != null && m_pInspectionInfo.Inspections.Count > 0)
            {
                // The Count check is needed because Enumerable.Max throws on an empty sequence.
                lMaxInspID = this.m_pInspectionInfo.Inspections.Max(p => p.InspectionID);
            }
            // Clamps a negative maximum to 0, so the import dialog never receives a negative
            // starting point.
            if (lMaxInspID < 0) lMaxInspID = 0;

            if (this.m_pInspectionInfo.Inspections != null && m_pInspectionInfo.Inspections.Count > 0)
            {
                // An inspection with no conditions contributes 0, so the inner Max never runs on
                // an empty list. Inspections whose condition maxima are 12 and none give 12.
                lMaxCondID = this.m_pInspectionInfo.Inspections.Max(p => (p.Conditions == null || p.Conditions.Count < 1) ? 0L : p.Conditions.Max(a => a.ConditionID));
            }
            if (lMaxCondID < 0) lMaxCondID = 0;

            frmEUInspectionImport pForm = new frmEUInspectionImport();
            if (!pForm.Init(lMaxInspID, lMaxCondID)) return;
            pForm.ShowDialog(this);
            // m_bOK is false when the import dialog was closed without confirming, and nothing is
            // imported in that case.
            if (!pForm.m_bOK) return;
            if (pForm.m_pInspections == null || pForm.m_pInspections.Count < 1) return;
            ImportData(pForm.m_pInspections);
            this.m_pLogger.AddLogItem(LogArea.Audit, LogAction.Import, "Pipe Inspection", m_pInspectionInfo.Name, "Import xml file.");
            this.m_bDirty = true;
            this.btnSave.Enabled = true;
        }

        /// <summary>
        /// Builds name, caption and visibility entries for the field options dialog, or returns
        /// null when there are no columns. The column count comes from the gridView argument, but
        /// the entries are read from gridMaster. The single caller passes gridMaster, so both refer
        /// to the same columns.
        /// </summary>
        private List<FieldDisplayInfo> GetFieldDisplayInfos(GridView gridView)
        {
            int nFieldCount = gridView.Columns.Count;
            if (nFieldCount < 1) return null;
            List<FieldDisplayInfo> pFldInfoList = new List<FieldDisplayInfo>();
            for (int i = 0; i < nFieldCount; i++)
            {
                string strFieldName = this.gridMaster.Columns[i].FieldName;
                // UID is left out, so the options dialog can never show or hide it.
                if (strFieldName == "UID") continue;
                pFldInfoList.Add(new FieldDisplayInfo(strFieldName, this.gridMaster.Columns[i].Caption, this.gridMaster.Columns[i].Visible, ""));
            }
            return pFldInfoList;
        }

        /// <summary>
        /// Shows the field options dialog for the master grid and stores the visible fields and the
        /// chosen inspection format in the shared AssetRegInfo. It then marks the form dirty and
        /// logs the change.
        /// </summary>
        private void mnuFieldOptions_Click(object sender, EventArgs e)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            List<FieldDisplayInfo> pViewFldInfoList = GetFieldDisplayInfos(this.gridMaster);
            if (pViewFldInfoList == null) return;

            frmAssetFieldOptions pForm = new frmAssetFieldOptions();
            if (!pForm.Init(pViewFldInfoList, pRegInfo.InspectionFormat)) return;
            pForm.ShowDialog(this);
            if (!pForm.m_bOK || pForm.m_pFieldInfos == null) return;

            // Compares the formats before the assignment below overwrites InspectionFormat. The
            // grid is refreshed only when the format actually changed.
            bool bRefresh = (pRegInfo.InspectionFormat == pForm.m_nDefatultFormat) ? false : true;  // InspectionFormat changed
            // Only visible fields are kept, so hidden fields drop out of PipeInspFldInfos entirely
            // rather than being stored as hidden.
            pRegInfo.PipeInspFldInfos = pForm.m_pFieldInfos.Where(p => p.Visible).ToList();
            pRegInfo.InspectionFormat = pForm.m_nDefatultFormat;
            if (bRefresh) this.gridMaster.RefreshData();

            // The field display is applied even when the format is unchanged, so visibility and
            // order changes alone still take effect.
            SetInspectionFieldDisplay(pRegInfo.PipeInspFldInfos);

            this.m_bDirty = true;
            this.btnSave.Enabled = true;
            this.m_pLogger.AddLogItem(LogArea.Audit, LogAction.Modify, "Pipe Inspection", m_pInspectionInfo.Name, "Change field options.");
        }

        /// <summary>
        /// Runs for each registered view but only acts on detail (condition) grids. It hooks their
        /// edits to the dirty flags and sets column visibility and captions from the current
        /// inspection format. The column names are indexed directly, so each detail view is
        /// expected to contain all seven of them.
        /// </summary>
        private void grid_ViewRegistered(object sender, ViewOperationEventArgs e)
        {
            if (e.View == null || !e.View.IsDetailView) return;
            GridView pDetailGridView = e.View as GridView;
            if (pDetailGridView == null || pDetailGridView.Columns.Count < 1) return;
            pDetailGridView.CellValueChanged += DetailGridView_CellValueChanged;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            // AS5488 shows Ch1 and Ch2, hides Value_Percent and Joint, and relabels the two
            // dimension values as quantifications. Any other format does the reverse. InspectionID
            // is hidden in both branches.
            if (pRegInfo.InspectionFormat == InspectionFormat.AS5488)
            {
                pDetailGridView.Columns["Ch1"].Visible = true;
                pDetailGridView.Columns["Ch2"].Visible = true;
                pDetailGridView.Columns["InspectionID"].Visible = false;
                pDetailGridView.Columns["Value_Percent"].Visible = false;
                pDetailGridView.Columns["Joint"].Visible = false;
                pDetailGridView.Columns["Value_1st_Dimension"].Caption = "Quantification 1";
                pDetailGridView.Columns["Value_2nd_Dimension"].Caption = "Quantification 2";
            }
            else
            {
                pDetailGridView.Columns["Ch1"].Visible = false;
                pDetailGridView.Columns["Ch2"].Visible = false;
                pDetailGridView.Columns["InspectionID"].Visible = false;
                pDetailGridView.Columns["Value_Percent"].Visible = true;
                pDetailGridView.Columns["Joint"].Visible = true;
                pDetailGridView.Columns["Value_1st_Dimension"].Caption = "1st Dimension";
                pDetailGridView.Columns["Value_2nd_Dimension"].Caption = "2nd Dimension";
            }
        }

        /// <summary>
        /// Any cell edit in any hooked detail view marks the form as edited and enables saving.
        /// </summary>
        private void DetailGridView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            this.m_bDirty = true;
            this.m_bEdit = true;
            this.btnSave.Enabled = true;
        }

        /// <summary>
        /// Writes size, material, install year and surveyed length from inspections onto matching
        /// pipe layer rows. Rows are matched by asset ID, and a field is written only when its
        /// value differs. The handler is async void, so it returns to the UI at each await and any
        /// exception is not observed by the caller.
        /// </summary>
        private async void mnuUpdateAssetDatasource_Click(object sender, EventArgs e)
        {
            if (this.m_pInspectionInfo == null || this.m_pInspectionInfo.Inspections==null || m_pInspectionInfo.Inspections.Count <1) return;
            // The dictionary groups the inspections by asset ID string; each row lookup below uses
            // that key.
            Dictionary<string, List<Inspection>> pInspDict = InspectionUtl.GetInspectionDictionary(this.m_pInspectionInfo.Inspections);
            if (pInspDict == null || pInspDict.Count < 1)
            {
                ServiceModule.ShowMsg("The inspections associated to the asset data are empty.", MessageCategory.Warning);
                return;
            }
            DialogResult result = MessageBox.Show("Do you want to save inspection results to the pipe layer?", "Inspection", MessageBoxButtons.YesNo);
            if (result != DialogResult.Yes) return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            LayerMappingInfo pMappingInfo = pRegInfo.GetPipeLayerMappingInfo();
            if (pMappingInfo == null) return;

            string sAssetIDFld = pMappingInfo.IDField;
            if (string.IsNullOrEmpty(sAssetIDFld))
            {
                ServiceModule.ShowMsg("Asset ID field is empty.", MessageCategory.Warning);
                return;
            }
            // At least one mapping field must be configured. A length field named SHAPE_LENGTH,
            // compared case-insensitively through ToUpper, counts as not configured. A mapping
            // with only LengthField "Shape_Length" therefore shows this warning.
            if (string.IsNullOrEmpty(pMappingInfo.SizeField) && string.IsNullOrEmpty(pMappingInfo.MaterialField) && string.IsNullOrEmpty(pMappingInfo.InstallYearField) && (string.IsNullOrEmpty(pMappingInfo.LengthField) || pMappingInfo.LengthField.ToUpper() == "SHAPE_LENGTH"))
            {
                ServiceModule.ShowMsg("No asset mapping fields have been setup to update.", MessageCategory.Warning);
                return;
            }

            FeatureLayer pLayer = AssetModule.GetPipeLayer();
            if (pLayer == null)
            {
                ServiceModule.ShowMsg("Could not find pipe layer.", MessageCategory.Warning);
                return;
            }
            // FindFieldAsync yields a negative index when the field is not in the layer.
            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pLayer, sAssetIDFld);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find asset ID field.", MessageCategory.Warning);
                return;
            }
            // -1 marks a mapped field that is either unconfigured or absent from the layer; such
            // fields are skipped in the update loop.
            int nSizeFld = -1;
            int nMaterialFld = -1;
            int nYearFld = -1;
            int nLengthFld = -1;
            if (!string.IsNullOrEmpty(pMappingInfo.SizeField))
            {
                nSizeFld = await LayerWrapper.FindFieldAsync(pLayer, pMappingInfo.SizeField);
            }
            if (!string.IsNullOrEmpty(pMappingInfo.MaterialField))
            {
                nMaterialFld = await LayerWrapper.FindFieldAsync(pLayer, pMappingInfo.MaterialField);
            }
            if (!string.IsNullOrEmpty(pMappingInfo.InstallYearField))
            {
                nYearFld = await LayerWrapper.FindFieldAsync(pLayer, pMappingInfo.InstallYearField);
            }
            if (!string.IsNullOrEmpty(pMappingInfo.LengthField) && pMappingInfo.LengthField.ToUpper() != "SHAPE_LENGTH")
            {
                nLengthFld = await LayerWrapper.FindFieldAsync(pLayer, pMappingInfo.LengthField);
            }
            // Continues if any one mapped field was found, even when the others are missing.
            if (nSizeFld < 0 && nMaterialFld < 0 && nYearFld < 0 && nLengthFld < 0)
            {
                ServiceModule.ShowMsg("Could not find any mapping fields in the pipe layer.", MessageCategory.Warning);
                return;
            }

            // The cursor covers the layer's rows and is consumed inside the QueuedTask below.
            RowCursor pRowCursor = await LayerWrapper.Search(pLayer);
            if (pRowCursor == null) return;

            int nUpdated = 0;
            // Row access and Store run inside QueuedTask.Run, the ArcGIS Pro worker thread that
            // geodatabase edits require. nUpdated is read only after the await completes.
            await QueuedTask.Run(() =>
            {
                while (pRowCursor.MoveNext())
                {
                    Row pRow = pRowCursor.Current;
                    // Rows with an empty asset ID, or an ID without inspections, are skipped
                    // unchanged.
                    string strAssetID = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
                    if (string.IsNullOrEmpty(strAssetID)) continue;
                    if (!pInspDict.ContainsKey(strAssetID)) continue;
                    List<Inspection> pInspList = pInspDict[strAssetID];
                    if (pInspList == null || pInspList.Count < 1) continue;
                    // Only the first inspection listed for an asset supplies the values, even when
                    // the asset has several.
                    Inspection pInspection = pInspList[0];
                    if (pInspection == null) continue;

                    bool bUpdate = false;
                    // Each attribute is written only if the inspection value is usable, its field
                    // exists and it differs from the row. For example, a row size of 300 with
                    // Height 300 stays unchanged, and Height 0 never overwrites the row.
                    if (pInspection.Height > 0 && nSizeFld >= 0)
                    {
                        if (StringHandling.DBObj2Dbl(pRow[nSizeFld]) != pInspection.Height)
                        {
                            pRow[nSizeFld] = pInspection.Height;
                            bUpdate = true;
                        }
                    }
                    if (!string.IsNullOrEmpty(pInspection.Material) && nMaterialFld >= 0)
                    {
                        if (StringHandling.DBObj2Str(pRow[nMaterialFld]) != pInspection.Material)
                        {
                            pRow[nMaterialFld] = pInspection.Material;
                            bUpdate = true;
                        }
                    }
                    if (pInspection.Year_Laid > 0 && nYearFld >= 0)
                    {
                        if (StringHandling.DBObj2Int(pRow[nYearFld]) != pInspection.Year_Laid)
                        {
                            pRow[nYearFld] = pInspection.Year_Laid;
                            bUpdate = true;
                        }
                    }
                    if (pInspection.Length_Surveyed > 0 && nLengthFld >= 0)
                    {
                        if (StringHandling.DBObj2Dbl(pRow[nLengthFld]) != pInspection.Length_Surveyed)
                        {
                            pRow[nLengthFld] = pInspection.Length_Surveyed;
                            bUpdate = true;
                        }
                    }
                    // Store is called once per row after all four fields are checked. nUpdated
                    // counts changed rows, not changed fields.
                    if (bUpdate)
                    {
                        pRow.Store();
                        nUpdated++;
                    }
                }
            });

            // Reported even when zero rows changed.
            ServiceModule.ShowMsg(nUpdated.ToString() + " asset(s) updated.", MessageCategory.Warning);
        }

        /// <summary>
        /// Inserts a blank condition before the selected one, copying its Distance and
        /// InspectionID. With conditions at distances 0, 5 and 12 and the 5 selected, the new
        /// condition goes to index 1 at distance 5, and the selected one moves to index 2.
        /// </summary>
        private void mnuInsertDefect_Click(object sender, EventArgs e)
        {
            if (this.m_pActiveDataRow == null) return;
            if (!(this.m_pActiveDataRow is Condition)) return;
            Condition pCondition = (Condition)this.m_pActiveDataRow;

            if (gridMaster.GetFocusedRow() == null) return;
            Inspection pInspection = gridMaster.GetFocusedRow() as Inspection;
            if (pInspection == null) return;
            if (pInspection.Conditions == null) return;
            int nIndex = pInspection.Conditions.IndexOf(pCondition);
            if (nIndex < 0) return;

            DialogResult result = MessageBox.Show("Do you want to insert an observation to Inspection " + pInspection.InspectionID.ToString() + "?", "Inspection", MessageBoxButtons.YesNo);
            if (result != DialogResult.Yes) return;

            pInspection.Conditions.Insert(nIndex, new Condition { Distance = pCondition.Distance, InspectionID = pCondition.InspectionID });
            this.gridMaster.RefreshData();
            this.m_bDirty = true;
            this.m_bEdit = true;
            this.btnSave.Enabled = true;
        }

        /// <summary>
        /// Needs only a focused inspection, not a selected condition. The new condition goes at the
        /// end with only InspectionID set, and the list is created if it is null.
        /// </summary>
        private void mnuAppendDefect_Click(object sender, EventArgs e)
        {
            if (gridMaster.GetFocusedRow() == null) return;
            Inspection pInspection = gridMaster.GetFocusedRow() as Inspection;
            if (pInspection == null) return;

            DialogResult result = MessageBox.Show("Do you want to append an observation to Inspection " + pInspection.InspectionID.ToString() + "?", "Inspection", MessageBoxButtons.YesNo);
            if (result != DialogResult.Yes) return;

            if (pInspection.Conditions == null) pInspection.Conditions = new List<Condition>();
            pInspection.Conditions.Add(new Condition { InspectionID = pInspection.InspectionID });
            this.gridMaster.RefreshData();
            this.m_bDirty = true;
            this.m_bEdit = true;
            this.btnSave.Enabled = true;
        }

        /// <summary>
        /// Removes the selected condition from the focused inspection after confirmation. The
        /// earlier IndexOf check guarantees it belongs to that inspection's list.
        /// </summary>
        private void mnuDeleteDefect_Click(object sender, EventArgs e)
        {
            if (this.m_pActiveDataRow == null) return;
            if (!(this.m_pActiveDataRow is Condition)) return;
            Condition pCondition = (Condition)this.m_pActiveDataRow;

            if (gridMaster.GetFocusedRow() == null) return;
            Inspection pInspection = gridMaster.GetFocusedRow() as Inspection;
            if (pInspection == null) return;
            if (pInspection.Conditions == null) return;
            int nIndex = pInspection.Conditions.IndexOf(pCondition);
            if (nIndex < 0) return;

            DialogResult result = MessageBox.Show("Do you want to remove the selected observation from Inspection " + pInspection.InspectionID.ToString() + "?", "Inspection", MessageBoxButtons.YesNo);
            if (result != DialogResult.Yes) return;

            // List.Remove drops the first element equal to pCondition, the same match that IndexOf
            // found above.
            pInspection.Conditions.Remove(pCondition);
            this.gridMaster.RefreshData();
            this.m_bDirty = true;
            this.m_bEdit = true;
            this.btnSave.Enabled = true;
        }

        /// <summary>
        /// Each time a master row expands, its detail GridView gets the focus handler that feeds
        /// m_pActiveDataRow.
        /// </summary>
        private void gridMaster_MasterRowExpanded(object sender, CustomMasterRowEventArgs e)
        {
            GridView pChildGridView = this.gridMaster.GetDetailView(e.RowHandle, e.RelationIndex) as GridView;
            if (pChildGridView == null) return;
            pChildGridView.FocusedRowChanged += childView_FocusedRowChanged;
        }

        /// <summary>
        /// Stores whatever row is focused in the detail view that raised the event. The condition
        /// menus then test whether that row is a Condition.
        /// </summary>
        private void childView_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {
            GridView pChildGridView = sender as GridView;
            this.m_pActiveDataRow = pChildGridView.GetFocusedRow();
        }

        /// <summary>
        /// Column headers are switched on only for this copy and switched off afterwards, so other
        /// copies from the grid keep the option off.
        /// </summary>
        private void btnCopy_Click(object sender, EventArgs e)
        {
            this.m_bCopy = true;
            this.gridMaster.OptionsBehavior.CopyToClipboardWithColumnHeaders = true;
            WinControl.CopyGridView(this.gridMaster, true);
            this.gridMaster.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
        }

        /// <summary>
        /// Takes the native handle of the WPF application's main window and passes it to
        /// WinAPI.EnableWindow with true. Any exception, for example when there is no current WPF
        /// application, is swallowed so the form still loads.
        /// </summary>
        private void frmPipeInspection_Load(object sender, EventArgs e)
        {
            try
            {
                var hwnd = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
                WinAPI.EnableWindow(hwnd, true);
            }
            catch { }
        }

        /// <summary>
        /// Returns the number of selected cells in the master grid, or 0 when GetSelectedCells
        /// returns null.
        /// </summary>
        private int GetSelectedCells()
        {
            int count = 0;
            GridCell[] cells = this.gridMaster.GetSelectedCells();
            if (cells != null)
                count = cells.Length;

            return count;
        }

        /// <summary>
        /// Saves the inspection data as a single-line JSON .pid file, either all inspections or
        /// only those in the selected master rows.
        /// </summary>
        private void mnuSaveAs_Click(object sender, EventArgs e)
        {
            if (this.m_pInspectionInfo == null || this.m_pInspectionInfo.Inspections == null || this.m_pInspectionInfo.Inspections.Count < 1)
            {
                ServiceModule.ShowMsg("Pipe inspection data is empty.", MessageCategory.Warning);
                return;
            }
            bool bSelected = false;
            // The selection question is asked only when more than one cell is selected. With one
            // cell or none, all inspections are saved without asking.
            if (GetSelectedCells() > 1)
            {
                string strQ = "Do you want to save selected inspections to a file?";
                strQ += "\n\nChoose Yes to save selected inspections only;";
                strQ += "\nChoose No to save all inspections;";
                strQ += "\nChoose Cancel to cancel the Save As action.";
                DialogResult result = MessageBox.Show(strQ, "Inspection", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (result == DialogResult.Cancel) return;
                if (result == DialogResult.Yes) bSelected = true;
            }
            int[] lSelectedRows = null;
            if (bSelected)
            {
                // GetSelectedRows returns row handles, which are resolved to Inspection objects
                // through GetRow further down.
                lSelectedRows = this.gridMaster.GetSelectedRows();
                if (lSelectedRows == null || lSelectedRows.Length < 1) return;
            }

            System.Windows.Forms.SaveFileDialog pSaveDlg = new System.Windows.Forms.SaveFileDialog();
            pSaveDlg.Filter = "Pipe Inspection Data files (*.pid)|*.pid|All files (*.*)|*.*";
            pSaveDlg.FilterIndex = 1;
            pSaveDlg.RestoreDirectory = true;

            if (pSaveDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string strFile = pSaveDlg.FileName;

                string strJson = "";
                if (bSelected)
                {
                    // The JSON round trip creates a separate copy of the inspection info.
                    // Replacing its Inspections list leaves m_pInspectionInfo and the grid
                    // untouched.
                    PipeInspectionInfo pNewData = JsonConvert.DeserializeObject<PipeInspectionInfo>(JsonConvert.SerializeObject(this.m_pInspectionInfo));
                    if (pNewData == null) return;
                    pNewData.Inspections = new List<Inspection>();
                    foreach (int j in lSelectedRows)
                    {
                        // Handles that resolve to no row object are skipped.
                        object pObj = this.gridMaster.GetRow(j);
                        if (pObj == null) continue;
                        Inspection pInspection = (Inspection)pObj;
                        pNewData.Inspections.Add(pInspection);
                        // The JSON is regenerated after each added inspection, and only the last
                        // result is written. If every handle is skipped, strJson stays empty and
                        // no file is written.
                        strJson = JsonConvert.SerializeObject(pNewData, Newtonsoft.Json.Formatting.None);
                    }
                }
                else strJson = JsonConvert.SerializeObject(this.m_pInspectionInfo, Newtonsoft.Json.Formatting.None);
                if (string.IsNullOrEmpty(strJson)) return;
                try
                {
                    File.WriteAllText(strFile, strJson);
                }
                catch (Exception ex)
                {
                    ServiceModule.ShowMsg("Errors during saving pipe inspection data. " + ex.Message, MessageCategory.Error);
                }
            }
        }

        /// <summary>
        /// Loads a .pid or .json file into the form, keeping the current sheet name. When data
        /// already exists, the user chooses between overwriting and appending.
        /// </summary>
        private void mnuOpen_Click(object sender, EventArgs e)
        {
            if (this.m_pInspectionInfo == null) return;
            // The loaded data takes the current sheet's name, whatever name the file contains.
            string sSheetName = this.m_pInspectionInfo.Name;
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Pipe Inspection Data files (*.pid, *.json)|*.pid;*.json|All files (*.*)|*.*";
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true;
            bool bAppend = false;

            if (dlg.ShowDialog()!= System.Windows.Forms.DialogResult.OK) return;
            // The overwrite or append question is only asked when inspections already exist;
            // otherwise the file is loaded with bAppend false.
            if (this.m_pInspectionInfo.Inspections != null && this.m_pInspectionInfo.Inspections.Count > 0)
            {
                string strQ = "Existing inspection data has been found.  Do you want to overwrite your inspection data with this file?";
                strQ += "\n\nChoose Yes to overwrite;";
                strQ += "\nChoose No to append to the existing inspection records;";
                strQ += "\nChoose Cancel to cancel the importing.";
                DialogResult result = MessageBox.Show(strQ, "Inspection", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (result == DialogResult.Cancel) return;
                if (result == DialogResult.No) bAppend = true;
            }

            // The wait cursor is reset in the finally block, including when reading or parsing
            // fails.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                string fileName = dlg.FileName;
                using (StreamReader r = new StreamReader(fileName))
                {
                    string json = r.ReadToEnd();
                    PipeInspectionInfo pPipeInspection = JsonConvert.DeserializeObject<PipeInspectionInfo>(json);
                    if (pPipeInspection != null)
                    {
                        pPipeInspection.Name = sSheetName;
                        // Init receives bAppend, so answering No adds the file's inspections to
                        // the existing ones instead of replacing them.
                        Init(pPipeInspection, -1L, bAppend, false);
                        // reset to dirty on importing
                        this.m_bDirty = true;
                        this.btnSave.Enabled = true;

                        this.m_pLogger.AddLogItem(LogArea.Audit, LogAction.Import, "Pipe Inspection", m_pInspectionInfo.Name, "Import inspection file.");
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Errors during reading pipe inspection data. " + ex.Message, MessageCategory.Warning);
                return;
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }

        /// <summary>
        /// Exports the inspections to the chosen CSV file. It then exports all their conditions to
        /// a second file in the same folder, named after the first with "_Conditions.csv" appended.
        /// For example, pipes.csv is followed by pipes_Conditions.csv.
        /// </summary>
        private void mnuExportCSV_Click(object sender, EventArgs e)
        {
            if (this.m_pInspectionInfo == null || this.m_pInspectionInfo.Inspections == null || this.m_pInspectionInfo.Inspections.Count < 1)
            {
                ServiceModule.ShowMsg("Pipe inspection data is empty.", MessageCategory.Warning);
                return;
            }

            System.Windows.Forms.SaveFileDialog pSaveDlg = new System.Windows.Forms.SaveFileDialog();
            pSaveDlg.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
            pSaveDlg.FilterIndex = 1;
            pSaveDlg.RestoreDirectory = true;

            if (pSaveDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string strFile = pSaveDlg.FileName;
                if (IOUtl.ExportToCsv(this.m_pInspectionInfo.Inspections.ToArray(), strFile))
                {
                    ServiceModule.ShowMsg("The inspection data has been exported to " + strFile, MessageCategory.Warning);

                    List<Condition> pConditionList = new List<Condition>();
                    foreach (Inspection pInspection in this.m_pInspectionInfo.Inspections)
                    {
                        if (pInspection.Conditions == null || pInspection.Conditions.Count < 1) continue;
                        pConditionList.AddRange(pInspection.Conditions);
                    }
                    // The condition file is written only if the inspection export succeeded and at
                    // least one inspection has conditions.
                    if (pConditionList.Count > 0)
                    {
                        string strConditionFile = Path.GetFileNameWithoutExtension(strFile);
                        strConditionFile += "_Conditions.csv";
                        string strPath = Path.GetDirectoryName(strFile);
                        string strValue = Path.Combine(strPath, strConditionFile);
                        if (IOUtl.ExportToCsv(pConditionList.ToArray(), strValue))
                        {
                            ServiceModule.ShowMsg("The condition data has been exported to " + strValue, MessageCategory.Warning);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
