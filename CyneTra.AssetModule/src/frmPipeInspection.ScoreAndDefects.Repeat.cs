/*
 * Saves inspection edits, deletes inspections, and draws inspection results on the active ArcGIS
 * Pro map for the pipe inspection form. Closing the form and the Save button share one path:
 * Validate, check m_bDirty, save m_pInspectionInfo through AssetService, write the grid layout
 * only if that save succeeds, then flush the log items gathered in m_pLogger. Delete and option
 * changes only mark state and queue log items, so nothing reaches the database until a later save.
 * Defect and rehab drawing run from a BackgroundWorker that passes itself and its event args
 * through frmCreateProgressStatus.GetInstance().StatusInfo, so the async drawing code can report
 * progress and see cancellation. The rehab and heat map routines each clear a target feature class
 * in the project geodatabase, creating it if needed, then insert one feature per qualifying
 * condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Grid;
using CyneTra.Core.Utl;
using CyneTra.Core.Survey;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using System.IO;
using CyneTra.Core.Info;
using CyneTra.Application;
using System.ComponentModel;
using CyneTra.Core.Rehab;
using CyneTra.Core.Common;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Framework;
using System.Reflection;
using CyneTra.Core.Plan;

namespace CyneTra.AssetModule
{
    public partial class frmPipeInspection : Form
    {
        /// <summary>
        /// Runs after every save attempt, including failed ones. It hands the items queued in
        /// m_pLogger (deletes, option changes) to Logger.FlushLogs, then adds one Update entry only
        /// when the form is in edit mode.
        /// </summary>
        private void UpdateLogs()
        {
            Logger.FlushLogs(m_pLogger);

            if (m_bEdit)
                Logger.AddLog(LogArea.Condition, LogAction.Update, "Pipe Inspection", m_pInspectionInfo.Name, "Edit inspection data");
        }

        /// <summary>
        /// Decides whether the form may close. With no unsaved change it closes and sets m_bOK. Yes
        /// saves and stays open if the save fails. No closes without saving and leaves m_bOK
        /// untouched. Cancel keeps the form open.
        /// </summary>
        private void frmInspection_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Validate runs before m_bDirty is read, so an edit still held by the focused control
            // is handled before the dirty check.
            this.Validate();

            if (m_bDirty == false)
            {
                m_bOK = true;
                return;
            }
            // Any answer other than Yes or Cancel (that is, No) falls through, and the form closes
            // with nothing saved.
            DialogResult res = MessageBox.Show("Do you want to save inspection data to DB?", "Inspection", MessageBoxButtons.YesNoCancel);

            if (res == DialogResult.Yes)
            {
                // The grid layout is written only after the database save reports success. The log
                // update runs either way. A failed save keeps the form open.
                if (AssetService.GetInstance().SavePipeInspectionInfoToDB(m_pInspectionInfo) == true)
                {
                    // The layout is stored only after a successful save, so a failed save leaves
                    // the previous layout file alone.
                    SaveLayout();
                    m_bOK = true;
                }
                else
                {
                    // Cancelling the close keeps the form open with its unsaved data, so the user
                    // can retry or choose No.
                    e.Cancel = true;
                }
                UpdateLogs();
            }
            else if (res == DialogResult.Cancel)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Writes the gridMaster layout to "&lt;asset data path&gt;\&lt;inspection name&gt;.xml".
        /// For example, an inspection named Main becomes Main.xml in that folder. It returns early
        /// when the inspection, its name or the folder is missing.
        /// </summary>
        private void SaveLayout()
        {
            if (m_pInspectionInfo == null || String.IsNullOrEmpty(m_pInspectionInfo.Name))
                return;

            string sAssetDefaultDirectory = AssetService.GetInstance().GetAssetDataPath(8, AssetNameType.Inspection, true);

            if (String.IsNullOrEmpty(sAssetDefaultDirectory))
                return;

            string sFile = Path.Combine(sAssetDefaultDirectory, m_pInspectionInfo.Name + ".xml");

            try
            {
                // Any exception from writing the file is swallowed, so a layout problem never
                // blocks the close or save that called this method.
                gridMaster.SaveLayoutToXml(sFile);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same save sequence as closing the form, but the form stays open. After a successful save
        /// the dirty flag is cleared and the Save button disabled. A delete sets them back.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            this.Validate();

            if (m_bDirty == false)
                return;

            // The result is kept in a local variable because it controls both the layout write and
            // the reset of the dirty state below.
            bool bSaved = AssetService.GetInstance().SavePipeInspectionInfoToDB(m_pInspectionInfo) == true;
            if (bSaved)
            {
                SaveLayout();
            }

            // The log update runs whether or not the database save succeeded. The dirty flag is
            // reset only after a successful save.
            UpdateLogs();

            if (!bSaved)
                return;

            m_bDirty = false;
            btnSave.Enabled = false;
        }

        /// <summary>
        /// Removes inspections from the in-memory data only. The removal reaches the database on
        /// the next save, which this method enables by setting m_bDirty and btnSave.Enabled. With
        /// more than one selected row, the grid's DeleteSelectedRows is used. With one or zero
        /// selected rows, only the focused row is considered.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            string sMsg = "";
            if (gridMaster.SelectedRowsCount > 1)
            {
                DialogResult res = MessageBox.Show("Do you want to delete selected inspections and their defect records?", "Inspection", MessageBoxButtons.YesNoCancel);

                if (res != DialogResult.Yes)
                    return;

                // The rows are removed through the grid itself, so the removal depends on the
                // grid's bound data source rather than a direct edit of
                // m_pInspectionInfo.Inspections.
                this.gridMaster.DeleteSelectedRows();

                sMsg = "Delete selected inspections.";

            }
            else
            {

                // The focused row can be absent, or it can be something other than an Inspection,
                // such as a group row. Both cases return before any prompt.
                if (this.gridMaster.GetFocusedRow() == null)
                    return;

                Inspection pData = this.gridMaster.GetFocusedRow() as Inspection;
                if (pData == null)
                    return;

                DialogResult res = MessageBox.Show("Do you want to delete Inspection " + pData.InspectionID.ToString() + " and its defect records?", "Inspection", MessageBoxButtons.YesNoCancel);

                if (res != DialogResult.Yes)
                    return;

                // The focused inspection is removed straight from the bound list. RefreshData then
                // makes the grid show the shorter list.
                m_pInspectionInfo.Inspections.Remove(pData);

                this.gridMaster.RefreshData();

                sMsg = "Delete inspection " + pData.InspectionID.ToString() + ".";
            }

            m_bDirty = true;
            btnSave.Enabled = true;

            // The entry is only queued in m_pLogger. It is written when UpdateLogs flushes after a
            // save attempt.
            m_pLogger.AddLogItem(LogArea.Condition, LogAction.Delete, "Pipe Inspection", m_pInspectionInfo.Name, sMsg);
        }

        /// <summary>
        /// Opens the options dialog only when Init accepts the current AssetRegInfo. The log item
        /// is queued after the dialog closes, whatever the user did in it. m_bDirty is not set, so
        /// the item waits in m_pLogger until the next UpdateLogs call.
        /// </summary>
        private void btnOptions_Click(object sender, EventArgs e)
        {
            frmInspectionOptions frm = new frmInspectionOptions();

            if (frm.Init(AssetService.GetInstance().AssetRegInfo))
            {
                frm.ShowDialog(this);
                m_pLogger.AddLogItem(LogArea.Condition, LogAction.Update, "Pipe Inspection", m_pInspectionInfo.Name, "Change options.");
            }
        }

        /// <summary>
        /// Runs on the worker thread of the progress form. It stores the worker and its
        /// DoWorkEventArgs in the shared StatusInfo, so the defect drawing code can report
        /// progress, check CancellationPending and set Cancel. It then waits for the task in 100 ms
        /// steps, calling Application.DoEvents between waits until the task completes.
        /// </summary>
        private void DoWorkDrawDefect(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            if (worker != null)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.Worker = worker;
                frmCreateProgressStatus.GetInstance().StatusInfo.WorkEventArgs = e;
                string sMessage = "Populating defects on the map ...";
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = sMessage;
                Task task = InspectionUtl.CreatePipeDefectsAsync(m_pInspectionInfo.Name, m_pInspectionInfo.Inspections, frmCreateProgressStatus.GetInstance().StatusInfo);
                while (!task.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }
        }

        /// <summary>
        /// Does nothing when there are no inspections. DoWork is attached before Init, so the
        /// handler is in place before the progress form starts its worker. The form is shown
        /// modeless only if Init succeeds.
        /// </summary>
        private void btnDrawDefects_Click(object sender, EventArgs e)
        {
            if (m_pInspectionInfo.Inspections == null || m_pInspectionInfo.Inspections.Count < 1)
                return;

            ProgressStatusInfo pStatusInfo = new ProgressStatusInfo("Draw Defect Status");
            frmCreateProgressStatus frm = new frmCreateProgressStatus();
            frm.BackgroundWorker.DoWork += new DoWorkEventHandler(DoWorkDrawDefect);

            if (frm.Init(pStatusInfo, true))
                frm.Show();
        }

        /// <summary>
        /// Same pattern as DoWorkDrawDefect, but it runs CreateDraftRehabsAsync in this form with
        /// the shared StatusInfo.
        /// </summary>
        private void DoWorkDrawRehab(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            if (worker != null)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.Worker = worker;
                frmCreateProgressStatus.GetInstance().StatusInfo.WorkEventArgs = e;
                string sMessage = "Populating rehab on the map ...";
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = sMessage;
                Task task = CreateDraftRehabsAsync(m_pInspectionInfo.Name, m_pInspectionInfo.Inspections, frmCreateProgressStatus.GetInstance().StatusInfo);
                while (!task.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }
        }

        /// <summary>
        /// Builds draft rehab line features for the pipes on the map. Setup checks run in this
        /// order: registration info, pipe layer name and ID field, the layer in the active map, the
        /// field index, the rehab cost table, and the defect code table. Each failed check shows a
        /// message and returns before the target layer is touched. The pipes processed are the
        /// selected ones on the pipe layer, or all of its features when nothing is selected. Each
        /// pipe whose ID has inspections gets one feature per condition rehab and per combined
        /// rehab.
        /// </summary>
        public async Task CreateDraftRehabsAsync(string sInspName, List<Inspection> pInspections, ProgressStatusInfo? pStatusInfo = null)
        {
            if (pInspections == null || pInspections.Count < 1)
                return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;

            if (pRegInfo == null)
                return;

            string sMessageTitle = "Inspection";
            string sAssetLayer = "";
            string sField = "";

            sAssetLayer = pRegInfo.GetPipeLayerMappingInfo().LayerName;
            sField = pRegInfo.GetPipeLayerMappingInfo().IDField;
            if (string.IsNullOrEmpty(sAssetLayer))
            {
                MessageBox.Show("Pipe layer is empty.", sMessageTitle);
                return;
            }

            if (string.IsNullOrEmpty(sField))
            {
                MessageBox.Show("Pipe ID field is empty.", sMessageTitle);
                return;
            }

            // The second argument makes FindLayers search nested layers too. The first feature
            // layer with the mapped name is used.
            FeatureLayer pAssetLayer = MapView.Active.Map.FindLayers(sAssetLayer, true).OfType<FeatureLayer>().FirstOrDefault();

            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Error);
                return;
            }

            // The field index is resolved once and then used to read every pipe feature's ID from
            // the cursor.
            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);

            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find pipe ID field '"+sField+"'.", MessageCategory.Error);
                return;
            }

            List<RehabCost> pRehabCosts = AssetService.GetInstance().GetRehabCosts(pRegInfo.GetActiveAssetType());

            if (pRehabCosts == null || pRehabCosts.Count < 1)
            {
                ServiceModule.ShowMsg("Rehab cost table is empty.", MessageCategory.Error);
                return;
            }

            List<DefectCode> pCodes = AssetService.GetInstance().GetDefectCodes(pRegInfo.SewerActiveAssetType);

            if (pCodes == null || pCodes.Count < 1)
            {
                ServiceModule.ShowMsg("Defect table is empty.", MessageCategory.Error);
                return;
            }
            // The stored default is cast to the RehabCostOption enum and passed to every
            // CalculateDraftRehabCost call below.
            RehabCostOption costOption = (RehabCostOption)AssetService.GetInstance().AssetRegInfo.DefaultRehabCostMethod;

            var mapView = MapView.Active;

            if (mapView == null)
                return;

            // get the assets to check against
            int nTotal = 0;

            // nTotal is the progress denominator. The cursor is filled either from the selection
            // or from the whole layer.
            RowCursor? pAssetCursor = null;

            // Layer selection must be read on the ArcGIS Pro main CIM thread, hence
            // QueuedTask.Run. When the selection is empty, pAssetCursor stays null and the
            // fallback below searches the whole layer.
            await QueuedTask.Run(async () =>
            {
                Selection pSelection = pAssetLayer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    nTotal = (int)pSelection.GetCount();
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                }
            });

            if (pAssetCursor == null)
            {
                long nCount = await LayerWrapper.GetCount(pAssetLayer);
                nTotal = (int)nCount;
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);
            }

            // An empty layer or a failed search returns here, before the target feature class is
            // cleared, so earlier draft rehab features stay on the map.
            if (nTotal < 1 || pAssetCursor == null)
                return;

            // Maps asset ID strings to their list of inspections. Each pipe feature's ID value is
            // looked up in it, and pipes with no entry are skipped.
            Dictionary<string, List<Inspection>> pInspDict = InspectionUtl.GetInspectionDictionary(pInspections);

            string sLayer = "PipeDraftRehab";

            try
            {
                // Set only when the layer has to be created, so the unique value renderer is
                // applied to new layers only and symbology on an existing layer is left alone.
                bool bResetRender = false;

                int nCounter = 0;

                await QueuedTask.Run(async () =>
                {
                    FeatureLayer? pLayer = LayerWrapper.GetFeatureLayer(sLayer);

                    if (pLayer == null)
                    {
                        bResetRender = true;

                        // The project key plus ".gdb" names the file geodatabase. For example, a
                        // key of Proj gives the feature class Proj.gdb\LineRehab, which is added
                        // to the map as PipeDraftRehab.
                        string sPath = ProjectService.GetInstance().GetProjectKey();

                        if (String.IsNullOrEmpty(sPath))
                            return;

                        sPath += ".gdb";
                        if (await InspectionUtl.CreateDraftRehabGeodatabase(sPath, MapView.Active.Map.SpatialReference, "LineRehab"))
                        {
                            pLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + "\\LineRehab", sLayer);
                        }
                    }

                    if (pLayer == null)
                        return;

                    FeatureClass? pFeatureClass = pLayer.GetFeatureClass();

                    if (pFeatureClass == null)
                        return;

                    // An empty QueryFilter matches every row, so every run replaces the previous
                    // draft rehab features instead of appending to them.
                    pFeatureClass.DeleteRows(new QueryFilter());

                    // One row buffer is reused for every insert. A field a later row does not
                    // assign keeps the previous row's value. The combined rehab loop clears
                    // editable nullable fields first, and the condition loop does not.
                    using (var insertCursor = pFeatureClass.CreateInsertCursor())
                    using (var rowBuffer = pFeatureClass.CreateRowBuffer())
                    {
                        while (pAssetCursor.MoveNext())
                        {
                            // Progress is computed as 100 * nCounter / nTotal and is reported only
                            // when the whole-number percent rises. For example, with nTotal 250,
                            // nCounter 5 gives 2 and is reported, while nCounter 6 also gives 2
                            // and is not. nCounter counts every cursor row, including skipped
                            // ones.
                            if (pStatusInfo != null && nTotal > 0)
                            {
                                // On cancellation the loop breaks with Cancel set on the worker's
                                // event args. The Flush after the loop still runs, so rows
                                // inserted so far are kept.
                                if (pStatusInfo.Worker.CancellationPending)
                                {
                                    pStatusInfo.WorkEventArgs.Cancel = true;
                                    break;
                                }

                                int percentComplete = (100 * nCounter) / nTotal;
                                if (percentComplete > pStatusInfo.HighestPercentageReached)
                                {
                                    pStatusInfo.HighestPercentageReached = percentComplete;
                                    pStatusInfo.Worker.ReportProgress(percentComplete);
                                }

                                ++nCounter;
                            }

                            Feature pFeature = pAssetCursor.Current as Feature;

                            // The ID is read by the field index found during setup and converted
                            // to a string, so it can be used as a key into pInspDict.
                            string sAssetId = StringHandling.DBObj2Str(pFeature[nAssetIDFld]);

                            if (String.IsNullOrEmpty(sAssetId))
                            {
                                continue;
                            }

                            if (pInspDict.ContainsKey(sAssetId) == false)
                            {
                                continue;
                            }

                            // Features whose shape is not a polyline, or is an empty one, cannot
                            // be measured along and are skipped.
                            Polyline pPipePolyline = pFeature.GetShape() as Polyline;

                            if (pPipePolyline == null || pPipePolyline.IsEmpty)
                            {
                                continue;
                            }

                            // Measures along the pipe polyline. It produces the defect, connection
                            // and continuous segments that become the inserted shapes.
                            LineLengthReference pPipeRef = new LineLengthReference(pPipePolyline);

                            string sVideoPath = "";
                            string sImagePath = "";

                            // Base folders for video and image names are used only when
                            // FullMediaPath is on. Otherwise the names are stored as recorded.
                            if (pRegInfo.FullMediaPath)
                            {
                                sVideoPath = pRegInfo.VideoLocation;
                                sImagePath = pRegInfo.ImageLocation;
                            }

                            foreach (Inspection pInsp in pInspDict[sAssetId])
                            {
                                // Inactive inspections and inspections without conditions produce
                                // no features.
                                if (pInsp.Active == false)
                                    continue;
                                List<Condition> pConditions = pInsp.Conditions;
                                if (pConditions == null || pConditions.Count < 1)
                                    continue;
                                List<Condition> pRehabCoditionList = new List<Condition>();
                                List<CombinedRehab> pCombineRehabList = new List<CombinedRehab>();
                                // CalculateDraftRehabCost fills both lists: conditions that carry
                                // a draft rehab method, and combined rehab spans with cost
                                // records. A false result skips the whole inspection.
                                if (CalculateDraftRehabCost(false, pInsp,pCodes, pRehabCosts, costOption, pRehabCoditionList, pCombineRehabList) == false)
                                    continue;

                                string sVideo = pInsp.VideoName;

                                if (!String.IsNullOrEmpty(sVideo) && !String.IsNullOrEmpty(sVideoPath))
                                {
                                    sVideo = StringHandling.GetMediaFullPath(sVideoPath, sVideo);
                                }

                                // Check direction
                                bool bUpstream = pInsp.IsUpstream();
                            
                                foreach (Condition pCondition in pRehabCoditionList)
                                {
                                    if (String.IsNullOrEmpty(pCondition.DraftRehabMethod))
                                        continue;

                                    // Point conditions are flipped against the pipe's geometric
                                    // length and clamped at zero. For example, on a 100 m pipe
                                    // surveyed upstream, 30 becomes 70, and 110 becomes -10, which
                                    // is clamped to 0.
                                    double rDistance = pCondition.Distance;

                                    // Upstream
                                    if (bUpstream)
                                        rDistance = pPipePolyline.Length - rDistance;

                                    if (rDistance < 0)
                                        rDistance = 0;

                                    // For continuous condition
                                    Polyline? pPolyline;

                                    if (String.IsNullOrEmpty(pCondition.Continuous))
                                    {
                                        // Connection codes become a short line from the clock
                                        // position, with DefaultConnectionLength as its length.
                                        // All other point codes become a piece around the
                                        // distance, sized by DefectBufferDistance.
                                        if (Condition.IsConnection(pCondition.PACP_Code))
                                        {
                                            // On upstream surveys, clock hours below 12 are
                                            // mirrored as 12 - h, for example 3 becomes 9. A
                                            // negative hour would give more than 12 and is capped
                                            // at 12. An hour of 12 or more is left as is.
                                            double rHour = pCondition.GetFromClock();
                                            if (bUpstream && pCondition.GetFromClock() < 12)
                                            {
                                                rHour = 12 - rHour;
                                                if (rHour > 12)
                                                    rHour = 12;
                                            }
                                            pPolyline = pPipeRef.GetConnection(rDistance, rHour, pRegInfo.DefaultConnectionLength);
                                        }
                                        else pPolyline = pPipeRef.GetDefect(rDistance, pRegInfo.DefectBufferDistance);
                                    }
                                    else
                                    {
                                        // start records are skipped, finish records are matched to their start
                                        string sContinues = pCondition.Continuous;

                                        // Any value containing S in either case is a start record
                                        // and is skipped. A finish is drawn once, from its start
                                        // to itself.
                                        if (sContinues.ToUpper().IndexOf("S") >= 0)
                                            continue;

                                        // A lowercase f is swapped for s, otherwise an uppercase F
                                        // for S, so a value such as F01 looks up S01. A value with
                                        // neither letter is skipped.
                                        if (sContinues.IndexOf("f") >= 0)
                                        {
                                            sContinues = sContinues.Replace("f", "s");
                                        }
                                        else if (sContinues.IndexOf("F") >= 0)
                                        {
                                            sContinues = sContinues.Replace("F", "S");
                                        }
                                        else
                                            continue;

                                        // The match is exact and case-sensitive, and the first
                                        // start in the condition list wins when there are several.
                                        // A finish without a matching start draws nothing.
                                        Condition? pStartCondition = pConditions.FirstOrDefault(p => p.Continuous == sContinues);

                                        if (pStartCondition == null)
                                        {
                                            continue;
                                        }

                                        // Upstream
                                        double rDistance1 = pStartCondition.Distance;
                                        // Continuous spans are flipped against Length_Surveyed,
                                        // not the pipe length. For example, with 95 surveyed, an
                                        // upstream start of 10 and finish of 40 become 85 and 55.
                                        double rDistance2 = pCondition.Distance;

                                        if(bUpstream)
                                            rDistance1 = pInsp.Length_Surveyed - rDistance1;
                                        if(bUpstream)
                                            rDistance2 = pInsp.Length_Surveyed - rDistance2;

                                        if(rDistance1 < 0)
                                            rDistance1 = 0;
                                        if(rDistance2 < 0)
                                            rDistance2 = 0;

                                        pPolyline = pPipeRef.GetContinousDefect(rDistance1, rDistance2);
                                    }

                                    if (pPolyline == null)
                                    {
                                        continue;
                                    }

                                    try
                                    {
                                        // If the shape cannot be assigned, the condition is
                                        // skipped before any other field is set.
                                        rowBuffer["Shape"] = GISTools.DisableZAware(pPolyline);
                                    }
                                    catch
                                    {
                                        continue;
                                    }


                                    // InspectionName is written only when the target class has
                                    // that field. The same check guards Video and the other
                                    // optional fields.
                                    rowBuffer["AssetID"] = sAssetId;
                                    if (rowBuffer.FindField("InspectionName") >= 0)
                                        rowBuffer["InspectionName"] = sInspName;

                                    // Copies every public property of the condition whose name
                                    // matches a field, except UID and QCCheck. An exception while
                                    // setting one property is ignored, so that field keeps the
                                    // buffer's previous value.
                                    foreach (PropertyInfo prop in pCondition.GetType().GetProperties())
                                    {
                                        try
                                        {
                                            if (prop.Name == "UID")
                                            {
                                                continue;
                                            }
                                            if (prop.Name == "QCCheck")
                                            {
                                                continue;
                                            }
                                            if (rowBuffer.FindField(prop.Name) < 0)
                                            {
                                                continue;
                                            }
                                            if (prop.GetValue(pCondition) == null)
                                            {
                                                rowBuffer[prop.Name] = null;
                                            }
                                            else rowBuffer[prop.Name] = prop.GetValue(pCondition);
                                        }
                                        catch
                                        {
                                        }
                                    }

                                    // The Video field gets the composed full path when
                                    // FullMediaPath applies, otherwise the recorded name.
                                    if (rowBuffer.FindField("Video") >= 0)
                                        rowBuffer["Video"] = sVideo;

                                    string sImage = pCondition.Image;

                                    // Image is overwritten with a full path only when both the
                                    // name and the base folder exist. Otherwise the value copied
                                    // from the Image property stays.
                                    if (!String.IsNullOrEmpty(sImage) && !String.IsNullOrEmpty(sImagePath))
                                    {
                                        sImage = StringHandling.GetMediaFullPath(sImagePath, sImage);
                                        rowBuffer["Image"] = sImage;
                                    }

                                    insertCursor.Insert(rowBuffer);
                                }

                                // add Combined Rehab
                                foreach (CombinedRehab pRehab in pCombineRehabList)
                                {
                                    if (pRehab.CostRec == null || String.IsNullOrEmpty(pRehab.CostRec.Name))
                                        continue;

                                    string sRehabMethod = pRehab.CostRec.Name;

                                    double rDistance = pRehab.X1;

                                    if (bUpstream)
                                        rDistance = pInsp.Length_Surveyed - rDistance;

                                    if (rDistance < 0)
                                        rDistance = 0;

                                    // Both ends are clamped before and after the upstream flip.
                                    // For example, with Length_Surveyed 80, X1 10 and X2 30 become
                                    // 70 and 50.
                                    double rDistance1 = pRehab.X1;
                                    if (rDistance1 < 0)
                                        rDistance1 = 0;
                                    double rDistance2 = pRehab.X2;
                                    if (rDistance2 < 0)
                                        rDistance2 = 0;

                                    if (bUpstream)
                                        rDistance1 = pInsp.Length_Surveyed - rDistance1;
                                    if (bUpstream)
                                        rDistance2 = pInsp.Length_Surveyed - rDistance2;

                                    if (rDistance1 < 0)
                                        rDistance1 = 0;
                                    if (rDistance2 < 0)
                                        rDistance2 = 0;

                                    Polyline? pPolyline = pPipeRef.GetContinousDefect(rDistance1, rDistance2);

                                    if (pPolyline == null)
                                    {
                                        continue;
                                    }

                                    try
                                    {
                                        rowBuffer["Shape"] = GISTools.DisableZAware(pPolyline);
                                    }
                                    catch
                                    {
                                        continue;
                                    }


                                    // Clears every editable nullable non-geometry field, so
                                    // attributes from the previous condition row do not carry into
                                    // this combined row. The Shape just set is kept because it is
                                    // geometry.
                                    foreach (var pField in rowBuffer.GetFields())
                                    {
                                        if (pField.IsEditable && pField.IsNullable && pField.FieldType != ArcGIS.Core.Data.FieldType.Geometry)
                                            rowBuffer[pField.Name] = null;
                                    }

                                    rowBuffer["AssetID"] = sAssetId;
                                    if (rowBuffer.FindField("InspectionName") >= 0)
                                        rowBuffer["InspectionName"] = sInspName;
                                    if (rowBuffer.FindField("DraftRehabMethod") >= 0)
                                        rowBuffer["DraftRehabMethod"] = sRehabMethod;
                                    if (rowBuffer.FindField("Cost") >= 0)
                                        rowBuffer["Cost"] = pRehab.Cost;
                                    if (rowBuffer.FindField("Video") >= 0)
                                        rowBuffer["Video"] = sVideo;

                                    insertCursor.Insert(rowBuffer);
                                }
                            }
                        }

                        // Sends any rows still buffered in the insert cursor to the feature class
                        // before the cursor is disposed.
                        insertCursor.Flush();
                    }

                    // set up the renderer when the layer was newly created
                    if (bResetRender)
                    {
                        CIMSymbolReference? pSymRef = MappingTool.GetDefaultLineSymbolRef(ColorFactory.Instance.BlueRGB, 3);
                        MappingTool.UniqueValueRendererAsync(pLayer, "DraftRehabMethod", pSymRef, false);
                    }

                    mapView.RedrawAsync(true);

                });
            }
            catch (Exception ex)
            {
                // Exceptions from layer creation, row deletion or inserts end the run and are
                // shown as an error message.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }

        /// <summary>
        /// Same start-up pattern as btnDrawDefects_Click, wired to DoWorkDrawRehab and a status
        /// titled for rehab.
        /// </summary>
        private void mnuDrawRehab_Click(object sender, EventArgs e)
        {
            if (m_pInspectionInfo.Inspections == null || m_pInspectionInfo.Inspections.Count < 1)
                return;
            ProgressStatusInfo pStatusInfo = new ProgressStatusInfo("Draw Rehab Status");
            frmCreateProgressStatus frm = new frmCreateProgressStatus();
            frm.BackgroundWorker.DoWork += new DoWorkEventHandler(DoWorkDrawRehab);

            if (frm.Init(pStatusInfo, true))
                frm.Show();
        }

        /// <summary>
        /// Fills the Defects point layer with one point per condition, placed along its pipe, and
        /// gives the layer a heat map renderer. It runs directly from the click, with no progress
        /// form or cancellation.
        /// </summary>
        private async void btnHeatMap_Click(object sender, EventArgs e)
        {
            if (m_pInspectionInfo.Inspections == null || m_pInspectionInfo.Inspections.Count < 1)
                return;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;

            if (pAssetReginfo == null)
                return;

            string sPipeIDField = pAssetReginfo.GetPipeAssetIDField();

            if (String.IsNullOrEmpty(sPipeIDField))
                return;

            FeatureLayer pAssetLayer = AssetModule.GetPipeLayer();
            if (pAssetLayer == null)
                return;
            try
            {
                // The layer is reused if it exists in the map. Otherwise PointDefect is created in
                // the project's file geodatabase and added as Defects.
                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer("Defects");

                if (pLayer == null)
                {

                    string sPath = ProjectService.GetInstance().GetProjectKey();

                    if (String.IsNullOrEmpty(sPath) == false)
                    {
                        sPath += ".gdb";
                        if (await GISTools.CreateDefectGeodatabase(sPath, MapView.Active.Map.SpatialReference))
                            pLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + "\\PointDefect", "Defects");
                    }
                }

                if (pLayer == null)
                    return;
                string colorBrewerSchemesName = "ArcGIS Colors";
                // First and colorRampList[0] throw when the style or the ramp is not in the
                // project. The catch below turns that into an error message before any rows are
                // deleted.
                StyleProjectItem style = Project.Current.GetItems<StyleProjectItem>().
                   First(s => s.Name == colorBrewerSchemesName);

                string colorRampName = "Heat Map 4 - Semitransparent";

                IList<ColorRampStyleItem> colorRampList = await QueuedTask.Run(() =>
                {
                    return StyleHelper.SearchColorRamps(style, colorRampName);
                });

                ColorRampStyleItem colorRamp = colorRampList[0];

                await QueuedTask.Run(async () =>
                {
                    FeatureClass pFeatureClass = pLayer.GetFeatureClass();

                    if (pFeatureClass == null)
                        return;

                    // All existing points are deleted, so the layer always shows only the current
                    // inspection set.
                    pFeatureClass.DeleteRows(new QueryFilter());

                    using (var insertCursor = pFeatureClass.CreateInsertCursor())
                    using (var rowBuffer = pFeatureClass.CreateRowBuffer())
                    {
                        // Every inspection is used, active or not. An empty PipeID shows an error
                        // for that inspection and moves on.
                        foreach (Inspection pInsp in m_pInspectionInfo.Inspections)
                        {
                            string sAssetId = pInsp.PipeID;
                            double rSurveyLength = pInsp.Length_Surveyed;

                            if (String.IsNullOrEmpty(sAssetId))
                            {
                                ServiceModule.ShowMsg("Pipe ID of Inspection " + pInsp.InspectionID.ToString() + " is empty.", MessageCategory.Error);
                                continue;
                            }

                            List<Condition> pConditions = pInsp.Conditions;

                            if (pConditions == null || pConditions.Count == 0)
                            {
                                continue;
                            }

                            // Single quotes in the ID are doubled for the where clause, so an ID
                            // of A'1 becomes 'A''1'. Only the first matching feature is used.
                            RowCursor pRowCursor = await LayerWrapper.Search(pAssetLayer, sPipeIDField + "='" + sAssetId.Replace("'", "''") + "'", "");

                            if (pRowCursor == null)
                            {
                                continue;
                            }

                            if (pRowCursor.MoveNext() == false)
                            {
                                continue;
                            }

                            Feature pFeature = pRowCursor.Current as Feature;
                            Polyline pLine = pFeature.GetShape() as Polyline;

                            double rPipeLength = pLine.Length;

                            foreach (Condition pCondition in pConditions)
                            {
                                // Conditions coded AMH get no point.
                                if (pCondition.PACP_Code == "AMH")
                                    continue;

                                double rDistance = pCondition.Distance;

                                // Upstream is recognised by the exact strings Upstream or U, and
                                // the distance is flipped against the pipe length. The clamp to 0
                                // and to the pipe length below keeps QueryPoint on the line. For
                                // example, on a 120 m pipe a downstream 130 becomes 120, and an
                                // upstream 130 becomes -10, which becomes 0.
                                if (pInsp.Direction == "Upstream" || pInsp.Direction == "U")
                                {
                                    rDistance = rPipeLength - rDistance;
                                }

                                if (rDistance < 0L)
                                    rDistance = 0L;

                                if (rDistance > rPipeLength)
                                    rDistance = rPipeLength;

                                MapPoint pPt = GeometryEngine.Instance.QueryPoint(pLine, SegmentExtensionType.NoExtension, rDistance, AsRatioOrLength.AsLength);

                                if (pPt == null)
                                {
                                    continue;
                                }

                                // The buffer is not cleared between points. Fields not set here or
                                // by the property copy keep the value from the previous point.
                                rowBuffer["Shape"] = GISTools.DisableZAware(pPt);
                                rowBuffer["AssetID"] = sAssetId;

                                if (rowBuffer.FindField("InspectionName") >= 0)
                                    rowBuffer["InspectionName"] = m_pInspectionInfo.Name;

                                // Same property copy as for draft rehabs: names matching a field
                                // are copied, UID and QCCheck are excluded, and per-property
                                // errors are ignored.
                                foreach (PropertyInfo prop in pCondition.GetType().GetProperties())
                                {
                                    try
                                    {
                                        if (prop.Name == "UID")
                                        {
                                            continue;
                                        }
                                        if (prop.Name == "QCCheck")
                                        {
                                            continue;
                                        }
                                        if (rowBuffer.FindField(prop.Name) < 0)
                                        {
                                            continue;
                                        }
                                        if (prop.GetValue(pCondition) == null)
                                        {
                                            rowBuffer[prop.Name] = null;
                                        }
                                        else rowBuffer[prop.Name] = prop.GetValue(pCondition);
                                    }
                                    catch
                                    {
                                    }
                                }

                                insertCursor.Insert(rowBuffer);
                            }
                        }
                        insertCursor.Flush();
                    }

                    // Points are weighted by the Score field, which is filled only when a
                    // Condition property of that name maps onto it through the copy above. Radius
                    // and quality are fixed values.
                    HeatMapRendererDefinition heatMapDef = new HeatMapRendererDefinition
                    {
                        Radius = 20,
                        WeightField = "Score",
                        ColorRamp = colorRamp.ColorRamp,
                        RendereringQuality = 8,
                        UpperLabel = "High Score",
                        LowerLabel = "Low Score",
                    };

                    CIMHeatMapRenderer? heatMapRndr = pLayer.CreateRenderer(heatMapDef) as CIMHeatMapRenderer;
                    pLayer.SetRenderer(heatMapRndr);
                });
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }
    }
}
