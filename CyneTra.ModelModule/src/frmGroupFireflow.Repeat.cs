/*
 * Lets the user build pairs of hydrants for group fire-flow runs, edit their demand and pattern in
 * a grid, run the water model, and then show the results on the map. Init loads the saved groups
 * for the active scenario into m_pDemands, which is the grid's data source, and every button works
 * on that shared list. Load and Add Group fill the list, SaveData writes it back, and Run saves,
 * runs the model on a background worker and reads the results back into the grid. The map menu
 * items first write one value per junction into NumValueField through
 * UpdateGroupFireflowValuesAsync, then draw a class-break, heat map or contour display from that
 * field. m_bDirty records edits that are not yet saved, so closing the form can offer to save
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;

using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using CyneTra.Application;
using CyneTra.AssetModule;

using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.CIM;

namespace CyneTra.ModelModule
{
    public partial class frmGroupFireflow : Form
    {
        /// <summary>
        /// Fire-flow settings handed in by Init. They supply the default demand and pattern for
        /// groups added by picking, and they are passed on to the options dialog.
        /// </summary>
        private FireflowOption m_pFireflowOption = null;
        /// <summary>
        /// Group rows shown in the grid. Each entry pairs a primary hydrant (AssetId) with a
        /// secondary one (AssetId2). The same list instance is bound as the grid's DataSource, so
        /// changes show only after the grid is refreshed.
        /// </summary>
        private List<GroupFFDemand> m_pDemands = null;
        /// <summary>
        /// Set by any edit to the groups and cleared only after a successful save. FormClosing
        /// reads it to decide whether to ask about saving.
        /// </summary>
        private bool m_bDirty = false;

        public frmGroupFireflow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false, leaving the grid unbound, when no asset registration info is loaded.
        /// Otherwise it binds the saved groups of the active scenario and sets up the columns, and
        /// it always returns true.
        /// </summary>
        public bool Init(FireflowOption pFireflowOption)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            

            if (pAssetReginfo == null)
                return (false);

            m_pFireflowOption = pFireflowOption;

            string outPath = AssetService.GetInstance().GetModelGroupFFOutputPath(pAssetReginfo.ActiveScenario);

            // A null result is replaced by an empty list, so the rest of the form can rely on the
            // list existing after a successful Init.
            m_pDemands = GroupFFDemand.ReadData(outPath);
            if (m_pDemands == null)
                m_pDemands = new List<GroupFFDemand>();

            grid.DataSource = m_pDemands;
            // Forces the grid to build its columns from the bound type now, so the indexed Columns
            // accesses below find them.
            grid.ForceInitialize();

            // Columns are addressed by position, so these captions and read-only flags depend on
            // the property order of GroupFFDemand. Zoom also matches the "Hydrant 2" caption, so
            // renaming it changes which hydrant Zoom selects. Only demand (3) and pattern (4) stay
            // editable.
            gridViewFireflowDemand.Columns[0].OptionsColumn.ReadOnly = true;
            gridViewFireflowDemand.Columns[0].Caption = "Group No.";
            gridViewFireflowDemand.Columns[1].OptionsColumn.ReadOnly = true;
            gridViewFireflowDemand.Columns[1].Caption = "Hydrant 1";
            gridViewFireflowDemand.Columns[2].OptionsColumn.ReadOnly = true;
            gridViewFireflowDemand.Columns[2].Caption = "Hydrant 2";
            gridViewFireflowDemand.Columns[3].Caption = "Fire Flow Demand";
            gridViewFireflowDemand.Columns[4].Caption = "Pattern ID";
            gridViewFireflowDemand.Columns[5].OptionsColumn.ReadOnly = true;
            gridViewFireflowDemand.Columns[5].Caption = "Min. Pressure";
            gridViewFireflowDemand.Columns[6].OptionsColumn.ReadOnly = true;
            gridViewFireflowDemand.Columns[6].Caption = "Available Fire Flow";
            
            List<string> pItemValues = new List<string>();
            List<Pattern> pPatternList = ModelService.GetInstance().ModelInfo.Patterns;
            // With no patterns in the model, the pattern column keeps the grid's default text
            // editor. Otherwise a combo box lists every pattern ID in model order.
            if (pPatternList != null && pPatternList.Count > 0)
            {
                foreach (Pattern pPattern in pPatternList)
                {
                    pItemValues.Add(pPattern.ID);
                }

                string[] itemValues = pItemValues.ToArray();

                RepositoryItemComboBox riCBoxPattern = new RepositoryItemComboBox();
                riCBoxPattern.Items.AddRange(itemValues);
                grid.RepositoryItems.Add(riCBoxPattern);
                gridViewFireflowDemand.Columns[4].ColumnEdit = riCBoxPattern;
            }
            
            return (true);
        }

        /// <summary>
        /// Writes m_pDemands to the active scenario's group output path. An empty or null list
        /// shows a message and returns false, which also stops Run and blocks closing after the
        /// user answers Yes. The dirty flag is cleared only when GroupFFDemand.SaveData reports
        /// success.
        /// </summary>
        private bool SaveData()
        {
            if (m_pDemands == null || m_pDemands.Count < 1)
            {
                ServiceModule.ShowMsg("Group information is empty.", MessageCategory.Information);
                return (false);
            }

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            string outPath = AssetService.GetInstance().GetModelGroupFFOutputPath(pAssetReginfo.ActiveScenario);

            bool bRetVal = GroupFFDemand.SaveData(m_pDemands, outPath);
            if (bRetVal)
                m_bDirty = false;

            return (bRetVal);
        }

        /// <summary>
        /// Builds groups automatically from the hydrants selected on the junction layer, which is
        /// asset layer 0. Each selected hydrant is paired with its nearest unused selected
        /// neighbour within the default group distance. The existing list is replaced, not appended
        /// to.
        /// </summary>
        private async void btnLoad_Click(object sender, EventArgs e)
        {
            FeatureLayer pLayer = AssetModule.AssetModule.GetAssetLayer(0);
            if (pLayer == null)
            {
                ServiceModule.ShowMsg("Could locate junction layer.", MessageCategory.Information);
                return;
            }

            int nAssetIDField = await LayerWrapper.FindFieldAsync(pLayer, AssetService.GetInstance().AssetRegInfo.GetJunctionLayerMappingInfo().IDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could locate junction asset ID field.", MessageCategory.Information);
                return;
            }

            // The EPANET model is opened from the model path only when no junctions are loaded
            // yet. A missing file or a failed open stops the load before the selection is read.
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null || pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
            {
                string sInpFile = AssetService.GetInstance().GetModelPath();

                if (!System.IO.File.Exists(sInpFile))
                {
                    ServiceModule.ShowMsg("Could locate input file '" + sInpFile + "'.", MessageCategory.Information);
                    return;
                }

                if (!ModelService.GetInstance().OpenEPANET(sInpFile))
                    return;
            }

            bool bHasSelection = await LayerWrapper.HasSelection(pLayer);
            if (!bHasSelection)
            {
                ServiceModule.ShowMsg("No hydrants have been selected.", MessageCategory.Information);
                return;
            }

            Selection pSelection = await LayerWrapper.GetSelection(pLayer);
            if (pSelection == null)
                return;

            RowCursor pCursor = await LayerWrapper.Search(pSelection, true);
            if (pCursor == null)
                return;

            if (m_pDemands == null)
                m_pDemands = new List<GroupFFDemand>();

            List<string> pAddedList = new List<string>();
            // Cleared only after all the layer, field, model and selection checks have passed, so
            // a failed check leaves the earlier groups in place.
            m_pDemands.Clear();

            // These defaults come from the model's own fire-flow option, while Add Group uses
            // m_pFireflowOption from Init.
            float rDemand = ModelService.GetInstance().ModelInfo.FireflowOption.DefaultGroupDmd;
            string sPattern = ModelService.GetInstance().ModelInfo.FireflowOption.DefaultGroupPtn;
            double rSearchDistance = ModelService.GetInstance().ModelInfo.FireflowOption.DefaultGroupDist;

            int nCounter = 0;

            // Cursor and feature access runs on the ArcGIS queued worker thread. Messages raised
            // inside the loop are shown from that thread.
            await QueuedTask.Run(async () =>
            {

                while (pCursor.MoveNext())
                {
                    Feature pFeaure = (Feature)pCursor.Current;

                    string sID = StringHandling.DBObj2Str(pFeaure[nAssetIDField]);
                    if (string.IsNullOrEmpty(sID))
                        continue;

                    // pAddedList holds the IDs of both hydrants of every group built so far. A
                    // hydrant already used, as either first or second, is skipped, so each hydrant
                    // ends up in at most one group.
                    if (pAddedList.Contains(sID))
                        continue;

                    Geometry pHydrantGeo = pFeaure.GetShape();
                    if (pHydrantGeo == null)
                        continue;

                    // Passes the selection, the hydrant's shape and rSearchDistance to
                    // LayerWrapper.Search. The loop below then picks the closest candidate that is
                    // neither this hydrant nor one already grouped.
                    RowCursor pDistCursor = await LayerWrapper.Search(pSelection, pHydrantGeo, rSearchDistance);
                    if (pDistCursor == null)
                        continue;

                    string sID2 = "";
                    // Starts at the search distance, so only candidates no farther than that can
                    // win. Each accepted candidate lowers the limit. For a limit of 100 with B at
                    // 30 and C at 50, B is taken and C is then rejected because 50 > 30. At an
                    // equal distance the later candidate replaces the earlier one, since only a
                    // strictly greater distance is skipped.
                    double rDist = rSearchDistance;
                    while (pDistCursor.MoveNext())
                    {
                        Feature pCloseFeature = (Feature)pDistCursor.Current;

                        string sCloseID = StringHandling.DBObj2Str(pCloseFeature[nAssetIDField]);
                        if (string.IsNullOrEmpty(sCloseID))
                            continue;
                        if (sCloseID == sID)
                            continue;
                        if (pAddedList.Contains(sCloseID))
                            continue;
                        
                        if (pCloseFeature.GetShape() == null)
                            continue;

                        double rD = GeometryEngine.Instance.Distance(pCloseFeature.GetShape(), pHydrantGeo);
                        if (rD > rDist)
                            continue;

                        rDist = rD;
                        sID2 = sCloseID;
                    }

                    // A hydrant with no free partner in range produces no group and is not marked
                    // as used, so a later hydrant may still take it as its secondary.
                    if (string.IsNullOrEmpty(sID2))
                    {
                        ServiceModule.ShowMsg("Could not locate the secondary hydrant for " + sID, MessageCategory.Information);
                        continue;
                    }

                    // Groups are numbered 1, 2, 3 in cursor order, counting only pairs that were
                    // actually formed.
                    nCounter += 1;
                    m_pDemands.Add(new GroupFFDemand()
                    {
                        No = nCounter, 
                        AssetId = sID, 
                        AssetId2 = sID2,
                        Demand = rDemand,
                        Pattern = sPattern
                    });

                    pAddedList.Add(sID);
                    pAddedList.Add(sID2);
                }
            });

            // The bound list was changed in place off the UI thread, so the grid is refreshed here
            // once the queued task has finished.
            grid.RefreshDataSource();
            m_bDirty = true;
        }

        /// <summary>
        /// Saving first matters because the model run reads the groups from the output file. The
        /// progress form owns a BackgroundWorker that runs DoWorkRun. ProgressStatusInfo is
        /// published on ModelService before Show, so the worker can find it when it starts.
        /// </summary>
        private async void btnRun_Click(object sender, EventArgs e)
        {
            // Save data first
            if (!SaveData())
                return;

            ProgressStatusInfo pProgressInfo = new ProgressStatusInfo("Wildfire Risk and Resilience Analysis Status");
            frmCreateProgressStatus frm = new frmCreateProgressStatus();
            frm.BackgroundWorker.DoWork += DoWorkRun;
            if (!frm.Init(pProgressInfo, true))
                return;

            ModelService.GetInstance().ProgressStatusInfo = pProgressInfo;

            frm.Show();
            
        }

        /// <summary>
        /// Runs on the progress form's background worker. It hands the worker and its event args to
        /// ProgressStatusInfo for progress reporting, then blocks on RunWaterModel until the run is
        /// done.
        /// </summary>
        private void DoWorkRun(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;
            ModelService.GetInstance().ProgressStatusInfo.Worker = worker;
            ModelService.GetInstance().ProgressStatusInfo.WorkEventArgs = e;

            if (ModelModule.RunWaterModel(false, false, false, 0, false, true, false, true, false, false, false, false, -1, null, false).GetAwaiter().GetResult())
            {
                // UI objects can only be touched on the UI thread, so the model tree, time
                // controls, property panel and grid are updated through the application
                // dispatcher.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Update model file tree
                    DocWinData.Instance.UpdateModelTree();
                    DocWinData.Instance.UpdateTimeControls();

                    // refresh property if a junction has been selected
                    if (DocWinProperty.Instance != null)
                    {
                        DocWinProperty.Instance.RefreshTwinData();
                    }

                    string outPath = AssetService.GetInstance().GetModelGroupFFOutputPath(AssetService.GetInstance().AssetRegInfo.ActiveScenario);

                    // The run writes its results back to the same group output file, so re-reading
                    // it brings the pressures, available flows and result series into a new list.
                    // The grid is then re-bound to that list.
                    m_pDemands = GroupFFDemand.ReadData(outPath);
                    grid.DataSource = m_pDemands;
                    grid.RefreshDataSource();
                }));
            }

            // Cleared whether or not the run succeeded, so a later run starts with a fresh status
            // object.
            ModelService.GetInstance().ProgressStatusInfo = null;
        }

        /// <summary>
        /// The dialog gets the same FireflowOption object held by this form. Changes made there
        /// become the defaults used by Add Group.
        /// </summary>
        private void btnOptions_Click(object sender, EventArgs e)
        {
            frmGroupFireflowOptions frm = new frmGroupFireflowOptions();
            if (frm.Init(m_pFireflowOption))
            {
                frm.ShowDialog(this);
            }
        }
        
        private void btnMap_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Selects the focused group's hydrant on junction layer 0 and shows its data in the
        /// property panel. It uses the primary hydrant unless the focused cell is in the "Hydrant
        /// 2" column and a secondary ID exists.
        /// </summary>
        private async void btnZoom_Click(object sender, EventArgs e)
        {
            if (gridViewFireflowDemand.GetFocusedRow() == null)
                return;

            GroupFFDemand pDemand = gridViewFireflowDemand.GetFocusedRow() as GroupFFDemand;
            if (pDemand == null)
                return;

            if (string.IsNullOrEmpty(pDemand.AssetId))
            {
                ServiceModule.ShowMsg("Junction ID is empty.", MessageCategory.Information);
                return;
            }
            string sAssetID = pDemand.AssetId;

            GridColumn pCol = gridViewFireflowDemand.FocusedColumn;
            if (pCol != null && pCol.Caption == "Hydrant 2" && !string.IsNullOrEmpty(pDemand.AssetId2))
            {
                sAssetID = pDemand.AssetId2;
            }

            Feature pFeature = await AssetModule.AssetModule.SelectAssetByID(0, sAssetID);
            if (pFeature != null)
            {
                // Runs only when SelectAssetByID returned a feature, so an ID not found on the
                // layer updates nothing.
                await DocWinProperty.Instance.ReadAssetData(0, sAssetID, pFeature, AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(0).LayerName);
            }
        }
        
        /// <summary>
        /// Empties the shared list in place, so the grid binding stays valid, and refreshes the
        /// display.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            if (m_pDemands == null)
                return;

            m_pDemands.Clear();
            grid.RefreshDataSource();
        }

        /// <summary>
        /// Asks for two hydrants in turn through live map selection. Either prompt can end the
        /// process when it returns an empty ID. A hydrant already present in any group, as first or
        /// second, is rejected with a message.
        /// </summary>
        private void btnPickJunction_Click(object sender, EventArgs e)
        {
            ServiceModule.ShowMsg("Please select the first hydrant.", MessageCategory.Information);

            string sID = AssetModule.AssetModule.GetLiveSelectAsset(this, AssetIDType.Placekey);
            if (string.IsNullOrEmpty(sID))
                return;

            if (m_pDemands == null)
                m_pDemands = new List<GroupFFDemand>();

            if (m_pDemands.Any(p => p.AssetId == sID || p.AssetId2 == sID))
            {
                ServiceModule.ShowMsg("Hydrant '" + sID + "' already exists.", MessageCategory.Information);
                return;
            }

            ServiceModule.ShowMsg("Hydrant '" + sID + "' has been selected. Please select the second hydrant.", MessageCategory.Information);

            string sID2 = AssetModule.AssetModule.GetLiveSelectAsset(this, AssetIDType.Placekey);
            if (string.IsNullOrEmpty(sID2))
                return;

            if (m_pDemands.Any(p => p.AssetId == sID2 || p.AssetId2 == sID2))
            {
                ServiceModule.ShowMsg("Hydrant '" + sID2 + "' already exists.", MessageCategory.Information);
                return;
            }

            GroupFFDemand pDemand = new GroupFFDemand();
            // Numbers continue from the current highest. After deleting group 2 from 1, 2, 3, the
            // new group gets 4, so numbers are not reused.
            if (m_pDemands.Count < 1)
                pDemand.No = 1;
            else
                pDemand.No = m_pDemands.Max(p => p.No) + 1;

            pDemand.AssetId = sID;
            pDemand.AssetId2 = sID2;
            pDemand.Demand = m_pFireflowOption.DefaultGroupDmd;
            pDemand.Pattern = m_pFireflowOption.DefaultGroupPtn;

            m_pDemands.Add(pDemand);
            
            gridViewFireflowDemand.RefreshData();
            m_bDirty = true;
        }
       
        /// <summary>
        /// Removes the focused group object from the bound list. The remaining groups keep their
        /// numbers.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (m_pDemands == null)
                return;
            if (m_pDemands.Count < 1)
                return;

            if (gridViewFireflowDemand.GetFocusedRow() == null)
                return;

            GroupFFDemand pDemand = gridViewFireflowDemand.GetFocusedRow() as GroupFFDemand;
            if (pDemand == null)
                return;

            m_pDemands.Remove(pDemand);

            gridViewFireflowDemand.RefreshData();
            
            m_bDirty = true;
        }

        /// <summary>
        /// Result1 is filled only after a run has been read back, so groups that have never been
        /// run open no graph.
        /// </summary>
        private void btnGraph_Click(object sender, EventArgs e)
        {
            if (gridViewFireflowDemand.GetFocusedRow() == null)
                return;

            GroupFFDemand pDemand = gridViewFireflowDemand.GetFocusedRow() as GroupFFDemand;
            if (pDemand == null)
                return;

            if (pDemand.Result1 == null)
                return;

            frmAssetGraphMultiple frm = new frmAssetGraphMultiple();
            if (!frm.InitGroupFFResult(pDemand))
                return;

            frm.ShowDialog(this);
        }

        /// <summary>
        /// Yes saves and keeps the form open if saving fails or the list is empty. No closes
        /// without saving. Cancel keeps the form open.
        /// </summary>
        private void frmGroupFireflow_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_bDirty)
            {
                DialogResult result = MessageBox.Show("Do you want to save changes of the Wildfire Risk and Resilience Analysis data?", "Wildfire Risk and Resilience Analysis",
                                MessageBoxButtons.YesNoCancel);
                if (result == DialogResult.Yes)
                {
                    if (!SaveData())
                    {
                        e.Cancel = true;
                    }
                }
                else if (result == DialogResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Any cell edit, whether demand or pattern since the other columns are read-only, marks
        /// the groups as unsaved.
        /// </summary>
        private void gridViewFireflowDemand_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            m_bDirty = true;
        }

        /// <summary>
        /// Writes one number into NumValueField for every row of junction layer 0 and stores each
        /// changed row. nFireField 0 picks pressure values and any other value picks available fire
        /// flow. It returns false on a missing model, layer or field, or on any exception, and
        /// shows a message for the field and exception cases.
        /// </summary>
        public async Task<bool> UpdateGroupFireflowValuesAsync(int nFireField = 0)
        {
            WaterModelInfo pWaterModel = ModelService.GetInstance().ModelInfo;
            if (pWaterModel == null)
                return (false);

            FeatureLayer pAssetLayer = AssetModule.AssetModule.GetAssetLayer(0);
            if (pAssetLayer == null)
                return (false);

            try
            {
                AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
                string sIDField = pAssetReginfo.LayerMappingInfo(0).IDField;

                // The definition and a cursor over all rows are fetched before the queued task,
                // and the field lookups are done inside it.
                TableDefinition pAssetDefinition = await LayerWrapper.GetDefinition(pAssetLayer);
                RowCursor pAssetCursor = null;
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);

                return await QueuedTask.Run(() =>
                {
                    int nIDIndex = pAssetDefinition.FindField(sIDField);
                    if (nIDIndex < 0)
                    {
                        ServiceModule.ShowMsg("Could not find asset ID field.", MessageCategory.Information);
                        return false;
                    }

                    int nNumValueFldIndex = pAssetDefinition.FindField("NumValueField");
                    if (nNumValueFldIndex < 0)
                    {
                        ServiceModule.ShowMsg("Could not find NumValueField field.", MessageCategory.Information);
                        return false;
                    }
                    
                    try
                    {
                        while (pAssetCursor.MoveNext())
                        {
                            Row pRow = pAssetCursor.Current;

                            string sID = "";
                            if (nIDIndex > -1)
                                sID = (string)pRow[nIDIndex];

                            if (string.IsNullOrEmpty(sID))
                                continue;

                            // A junction can be the first or second hydrant of a group. Either
                            // match finds the group, and the ID comparison below decides which
                            // result series applies.
                            GroupFFDemand pDemand = m_pDemands.FirstOrDefault(asset => asset.AssetId == sID || asset.AssetId2 == sID);
                            if (pDemand != null)
                            {
                                // In pressure mode the minimum of the "Pressure" values in Result1
                                // is written for the first hydrant and from Result2 for the
                                // second. When that series is null or empty, AvailFF is written
                                // instead.
                                if (nFireField == 0)
                                {
                                    if (sID == pDemand.AssetId)
                                    {
                                        if (pDemand.Result1 == null || pDemand.Result1.Count < 1)
                                        {
                                            pRow[nNumValueFldIndex] = pDemand.AvailFF;
                                        }
                                        else
                                        {
                                            pRow[nNumValueFldIndex] = pDemand.Result1.Min(p => p["Pressure"]);
                                        }
                                    }
                                    else
                                    {
                                        if (pDemand.Result2 == null || pDemand.Result2.Count < 1)
                                        {
                                            pRow[nNumValueFldIndex] = pDemand.AvailFF;
                                        }
                                        else
                                        {
                                            pRow[nNumValueFldIndex] = pDemand.Result2.Min(p => p["Pressure"]);
                                        }
                                    }
                                }
                                else
                                {
                                    pRow[nNumValueFldIndex] = pDemand.AvailFF;
                                }

                                pRow.Store();
                            }
                            else
                            {
                                // Junctions that belong to no group are set to null, and rows
                                // already null are not stored again.
                                if (pRow[nNumValueFldIndex] != null)
                                {
                                    pRow[nNumValueFldIndex] = null;
                                    pRow.Store();
                                }
                            }
                        }//end while

                    }
                    catch (Exception cre)
                    {
                        ServiceModule.ShowMsg("Could not update fire flow data. " + cre.Message, MessageCategory.Information);
                        return false;
                    }

                    return true;
                });
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not update fire flow field. " + ex.Message, MessageCategory.Information);
                return (false);
            }
        }

        /// <summary>
        /// Colours junction layer 0 by class breaks on NumValueField. It needs at least one group.
        /// If the field is missing the user is asked before it is added, and any answer other than
        /// Yes stops.
        /// </summary>
        private async void ColorCodeFireflowFld(int nFireFld = 0)
        {

            if (m_pDemands == null || m_pDemands.Count < 1)
            {
                ServiceModule.ShowMsg("Group information is empty.", MessageCategory.Information);
                return;
            }

            int nAssetType = 0;

            FeatureLayer flyr = AssetModule.AssetModule.GetAssetLayer(nAssetType);
            if (flyr == null)
                return;
            
            int nFldIndex = await LayerWrapper.FindFieldAsync(flyr, "NumValueField");
            if (nFldIndex < 0)
            {
                System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("This action will add a new field to your junction layer.  Do you want to continue?", "Confirmation", System.Windows.Forms.MessageBoxButtons.YesNoCancel);
                if (result != System.Windows.Forms.DialogResult.Yes)
                    return;

                if (!await LayerWrapper.AddValueField(flyr))
                    return;
            }

            // The wait cursor is reset after the try/catch, so it is cleared both when an
            // exception is shown and when the value update fails.
            this.UseWaitCursor = true;

            try
            {
                if (await UpdateGroupFireflowValuesAsync(nFireFld))
                {
                    await QueuedTask.Run(() =>
                    {
                        MappingTool.ClassBreakRendererAsync(flyr, "NumValueField");                    
                    });
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Information);
            }


            this.UseWaitCursor = false;
        }

        /// <summary>
        /// Draws a heat map of junction layer 0 weighted by NumValueField. It follows the same
        /// group check, field creation and value update steps as the colour-code action.
        /// </summary>
        private async void HeatMapFireflowFld(int nFireFld = 0)
        {
            if (m_pDemands == null || m_pDemands.Count < 1)
            {
                ServiceModule.ShowMsg("Group information is empty.", MessageCategory.Information);
                return;
            }

            int nAssetType = 0;

            FeatureLayer flyr = AssetModule.AssetModule.GetAssetLayer(nAssetType);
            if (flyr == null)
                return;

            int nFldIndex = await LayerWrapper.FindFieldAsync(flyr, "NumValueField");
            if (nFldIndex < 0)
            {
                System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("This action will add a new field to your junction layer.  Do you want to continue?", "Confirmation", System.Windows.Forms.MessageBoxButtons.YesNoCancel);
                if (result != System.Windows.Forms.DialogResult.Yes)
                    return;

                if (!await LayerWrapper.AddValueField(flyr))
                    return;
            }

            this.UseWaitCursor = true;

            try
            {
                if (await UpdateGroupFireflowValuesAsync(nFireFld))
                {
                    string colorBrewerSchemesName = "ArcGIS Colors";
                    // First throws when the project has no style with this name, and an empty
                    // search result throws at index 0. Both cases reach the catch below and are
                    // shown as a message.
                    var style = Project.Current.GetItems<StyleProjectItem>().First(s => s.Name == colorBrewerSchemesName);

                    string colorRampName = "Heat Map 4 - Semitransparent";
                    IList<ColorRampStyleItem> colorRampList = await QueuedTask.Run(() =>
                    {
                        return StyleHelper.SearchColorRamps(style, colorRampName);
                    });
                    ColorRampStyleItem colorRamp = colorRampList[0];

                    await QueuedTask.Run(() =>
                    {
                        string valuename = nFireFld == 0 ? "Min Pressue" : "Available Flow";
                        // Heatmap
                        var heatmapRendererDef = new HeatMapRendererDefinition()
                        {
                            Radius = 20,
                            WeightField = "NumValueField",
                            ColorRamp = colorRamp.ColorRamp,
                            RendereringQuality = 8,
                            UpperLabel = "High " + valuename,
                            LowerLabel = "Low " + valuename,
                        };
                        var hmRenderer = (CIMHeatMapRenderer)flyr.CreateRenderer(heatmapRendererDef);
                        flyr.SetRenderer(hmRenderer);
                    });
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Information);
            }

            this.UseWaitCursor = false;
        }

        /// <summary>
        /// Interpolates NumValueField on junction layer 0 into a raster file, Contour.tif, in the
        /// asset data folder and adds it to the active map with fixed class breaks. Any earlier
        /// Contour.tif layer is removed first, so repeated runs leave one layer.
        /// </summary>
        private async void ContourFireflowFld(int nFireFld = 0)
        {
            if (m_pDemands == null || m_pDemands.Count < 1)
            {
                ServiceModule.ShowMsg("Group information is empty.", MessageCategory.Information);
                return;
            }

            int nAssetType = 0;
            ArcGIS.Desktop.Mapping.FeatureLayer flyr = AssetModule.AssetModule.GetAssetLayer(nAssetType);
            if (flyr == null)
                return;

            int nFldIndex = await LayerWrapper.FindFieldAsync(flyr, "NumValueField");
            if (nFldIndex < 0)
            {
                System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("This action will add a new field to your junction layer.  Do you want to continue?", "Confirmation", System.Windows.Forms.MessageBoxButtons.YesNoCancel);
                if (result != System.Windows.Forms.DialogResult.Yes)
                    return;

                if (!await LayerWrapper.AddValueField(flyr))
                    return;
            }

            this.UseWaitCursor = true;

            try
            {
                if (await UpdateGroupFireflowValuesAsync(nFireFld))
                {
                    RasterLayer pRasterLayer = MapView.Active.Map.FindLayers("Contour.tif", true).OfType<RasterLayer>().FirstOrDefault();
                    if (pRasterLayer != null)
                    {
                        await QueuedTask.Run(() =>
                        {
                            MapView.Active.Map.RemoveLayer(pRasterLayer);
                        });
                    }

                    string sRaterPath = AssetService.GetInstance().GetAssetDataPath(true) + "\\Contour.tif";

                    // The tool receives the layer name, the value field and the output raster path
                    // in that order. The progress callback ignores its events.
                    var parameters = ArcGIS.Desktop.Core.Geoprocessing.Geoprocessing.MakeValueArray(flyr.Name, "NumValueField", sRaterPath); 
                    var cts = new System.Threading.CancellationTokenSource();
                    var results = await ArcGIS.Desktop.Core.Geoprocessing.Geoprocessing.ExecuteToolAsync("Idw_3d", parameters, null, cts.Token,
                        (eventName, o) =>
                        {
                        });
                    // The failure path returns before the final cursor reset, so it clears the
                    // wait cursor itself.
                    if (results.IsFailed)
                    {
                        ServiceModule.ShowMsg("Failed to create contour layer. Error " + results.ErrorCode, MessageCategory.Information);
                        this.UseWaitCursor = false;
                        return;
                    }

                    await QueuedTask.Run(() =>
                    {
                        // The new raster is inserted at map position 10, or at the last position
                        // when the map has fewer layers. For example, with 4 layers it goes in at
                        // 3.
                        int targetIndex = 10;
                        int layerCount = MapView.Active.Map.Layers.Count;
                        if (targetIndex > layerCount - 1)
                        {
                            targetIndex = layerCount - 1;
                        }
                        RasterLayer pNewRasterLayer = LayerFactory.Instance.CreateLayer(new System.Uri(sRaterPath), MapView.Active.Map, targetIndex) as RasterLayer;

                        // assign new color schema
                        List<ArcGIS.Core.CIM.CIMRasterClassBreak> classificationBreaks = new List<ArcGIS.Core.CIM.CIMRasterClassBreak>();
                        // Pressure uses fixed breaks at 0, 20, 40 and 80, with 9999 as the top
                        // bound for the highest class.
                        if (nFireFld == 0)
                        {
                            classificationBreaks.Add(new CIMRasterClassBreak() { UpperBound = 0, Label = "<=0", Color = ColorFactory.Instance.CreateRGBColor(255, 127, 80, 100) });
                            classificationBreaks.Add(new CIMRasterClassBreak() { UpperBound = 20, Label = "0 ~ 20", Color = ColorFactory.Instance.CreateRGBColor(255, 165, 0, 100) });
                            classificationBreaks.Add(new CIMRasterClassBreak() { UpperBound = 40, Label = "20 ~ 40", Color = ColorFactory.Instance.CreateRGBColor(204, 204, 0, 100) });
                            classificationBreaks.Add(new CIMRasterClassBreak() { UpperBound = 80, Label = "40 ~ 80", Color = ColorFactory.Instance.CreateRGBColor(144, 238, 144, 100) });
                            classificationBreaks.Add(new CIMRasterClassBreak() { UpperBound = 9999, Label = ">80", Color = ColorFactory.Instance.CreateRGBColor(173, 216, 230, 100) });
                        }
                        else
                        {
                            // Nullable Max skips null AvailFF values and is null only when every
                            // group lacks one. In that case, or when the maximum is negative, 2000
                            // is used. The range is split into quarters: a maximum of 2000 gives
                            // breaks at 0, 500, 1000, 1500 and a top bound of 99999.
                            float? dmax = m_pDemands.Max(p => p.AvailFF);
                            if (dmax == null || dmax < 0)
                                dmax = 2000;

                            classificationBreaks.Add(new CIMRasterClassBreak() { UpperBound = 0, Label = "<=0", Color = ColorFactory.Instance.CreateRGBColor(255, 127, 80, 100) });

                            double dbreak = (double)dmax.Value / 4;
                            classificationBreaks.Add(new CIMRasterClassBreak() { UpperBound = dbreak, Label = "0 ~ " + Math.Round(dbreak, 2), Color = ColorFactory.Instance.CreateRGBColor(255, 165, 0, 100) });
                            classificationBreaks.Add(new CIMRasterClassBreak() { UpperBound = dbreak * 2, Label = Math.Round(dbreak, 2) + " ~ " + Math.Round(dbreak * 2, 2), Color = ColorFactory.Instance.CreateRGBColor(204, 204, 0, 100) });
                            classificationBreaks.Add(new CIMRasterClassBreak() { UpperBound = dbreak * 3, Label = Math.Round(dbreak * 2, 2) + " ~ " + Math.Round(dbreak * 3, 2), Color = ColorFactory.Instance.CreateRGBColor(144, 238, 144, 100) });
                            classificationBreaks.Add(new CIMRasterClassBreak() { UpperBound = 99999, Label = " > " + Math.Round(dbreak * 3, 2), Color = ColorFactory.Instance.CreateRGBColor(173, 216, 230, 100) });
                        }

                        var rasterLayerColorizer = pNewRasterLayer.GetColorizer();
                        // The breaks are applied only when the new layer's colorizer is a classify
                        // colorizer. Any other colorizer is left unchanged.
                        if (rasterLayerColorizer is CIMRasterClassifyColorizer classifyColorizer)
                        {
                            classifyColorizer.ClassBreaks = classificationBreaks.ToArray();
                            pNewRasterLayer.SetColorizer(classifyColorizer);
                        }
                    });                     
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Information);
            }

            this.UseWaitCursor = false;
        }

        /// <summary>
        /// The menu handlers pass 0 for minimum pressure (the default argument) and 1 for available
        /// fire flow. The async void methods they call report their own errors.
        /// </summary>
        private void mnuColorCodeMinPress_Click(object sender, EventArgs e)
        {
            ColorCodeFireflowFld();
        }

        private void mnuColorCodeAvailFlow_Click(object sender, EventArgs e)
        {
            ColorCodeFireflowFld(1);
        }

        private void mnuContourMinPress_Click(object sender, EventArgs e)
        {
            ContourFireflowFld();
        }

        private void mnuContourAvailFlow_Click(object sender, EventArgs e)
        {
            ContourFireflowFld(1);
        }

        private void mnuHeatMapMinPressure_Click(object sender, EventArgs e)
        {
            HeatMapFireflowFld();
        }

        private void mnuHeatMapAvailFlow_Click(object sender, EventArgs e)
        {
            HeatMapFireflowFld(1);
        }

        /// <summary>
        /// Restores the map display and removes the contour output. The calls are not awaited.
        /// </summary>
        private void mnuResetMap_Click(object sender, EventArgs e)
        {
            MappingTool.ResetMapAsync();
            MappingTool.ResetContour();

        }

        /// <summary>
        /// Validating the form before any toolbar button runs commits an open grid cell edit to the
        /// bound list, so the button's handler works with the edited value.
        /// </summary>
        private void toolStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            this.Validate();
        }
    }
}
