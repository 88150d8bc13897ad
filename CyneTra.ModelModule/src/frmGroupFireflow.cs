/*
 * Builds, edits, runs and maps a list of fire flow groups, each pairing two hydrant junctions with
 * a demand and a pattern. Init must run first: it reads the active scenario's group file into
 * m_pDemands, binds it to the grid and stores the options that later picks use. Load, pick, delete
 * and cell edits change the list in place and set m_bDirty; Run saves the list to the same file,
 * runs the water model on a background worker and then reads the file back so the grid shows
 * results. The map menu items write one value per junction into "NumValueField" through
 * UpdateGroupFireflowValuesAsync, then draw that field as class breaks, a heat map or an
 * interpolated contour raster. Closing asks to save while m_bDirty is set.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using static CyneTra.Application.ServiceModule;

namespace CyneTra.ModelModule
{
    public partial class frmGroupFireflow : Form
    {
        /// <summary>
        /// Options received in Init. btnPickJunction_Click takes its default demand and pattern
        /// from here, and the options dialog edits this object; btnLoad_Click reads its defaults
        /// from the model's FireflowOption instead.
        /// </summary>
        private FireflowOption m_pFireflowOption;
        /// <summary>
        /// Group list bound as the grid's data source. Handlers change it in place and then refresh
        /// the grid; code that replaces the list must also reassign grid.DataSource, as DoWorkRun
        /// does.
        /// </summary>
        private List<GroupFFDemand> m_pDemands;
        /// <summary>
        /// Set by every edit path and cleared only when SaveData succeeds; FormClosing prompts only
        /// while it is true.
        /// </summary>
        private bool m_bDirty = false;
        public frmGroupFireflow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false without binding the grid when no asset registration is loaded; callers
        /// should not show the form in that case.
        /// </summary>
        public bool Init(FireflowOption pFireflowOption)
        {
            AssetRegInfo pReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pReginfo == null) return false;

            m_pFireflowOption = pFireflowOption;
            string sFile = CyneTra.Application.AssetService.GetInstance().GetModelGroupFFOutputPath(pReginfo.ActiveScenario);
            m_pDemands = GroupFFDemand.ReadData(sFile);
            // A file that is missing or unreadable still yields a bound, empty grid, so users can
            // start a new list.
            if (m_pDemands == null) m_pDemands = new List<GroupFFDemand>();

            grid.DataSource = m_pDemands;
            // ForceInitialize makes the grid build its columns from GroupFFDemand now, so
            // Columns[0] to [6] exist below. The indices follow that generated column order;
            // reordering the type's properties would put these captions and read-only flags on the
            // wrong columns.
            grid.ForceInitialize();
            // Only demand (3) and pattern (4) stay editable; the other columns hold identifiers or
            // run results.
            gridViewFireflowDemand.Columns[0].OptionsColumn.ReadOnly = true;
            gridViewFireflowDemand.Columns[0].Caption = "Group No.";
            gridViewFireflowDemand.Columns[1].OptionsColumn.ReadOnly = true;
            gridViewFireflowDemand.Columns[1].Caption = "Hydrant 1";
            gridViewFireflowDemand.Columns[2].OptionsColumn.ReadOnly = true;
            gridViewFireflowDemand.Columns[2].Caption = "Hydrant 2";
            // btnZoom_Click tests the "Hydrant 2" caption set above to decide which hydrant to
            // zoom to, so that text must stay in step.
            gridViewFireflowDemand.Columns[3].Caption = "Fire Flow Demand";
            gridViewFireflowDemand.Columns[4].Caption = "Pattern ID";
            gridViewFireflowDemand.Columns[5].OptionsColumn.ReadOnly = true;
            gridViewFireflowDemand.Columns[5].Caption = "Min. Pressure";
            gridViewFireflowDemand.Columns[6].OptionsColumn.ReadOnly = true;
            gridViewFireflowDemand.Columns[6].Caption = "Available Fire Flow";

            // Gives the pattern column a drop-down of the model's pattern IDs. When the model has
            // no patterns, the column keeps the grid's default editor.
            List<string> pList = new List<string>();
            List<Pattern> pPatterns = ModelService.GetInstance().ModelInfo.Patterns;
            if (pPatterns != null && pPatterns.Count > 0)
            {
                foreach (Pattern pat in pPatterns)
                {
                    pList.Add(pat.ID);
                }
                string[] sLists = pList.ToArray();

                var repositoryItemComboBox = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
                repositoryItemComboBox.Items.AddRange(sLists);
                // Adding the editor to the grid's repository ties its lifetime to the grid before
                // it is assigned to the column.
                grid.RepositoryItems.Add(repositoryItemComboBox);
                gridViewFireflowDemand.Columns[4].ColumnEdit = repositoryItemComboBox;
            }


            return true;
        }

        /// <summary>
        /// Refuses an empty list with a message, so both Run and the Yes answer on closing fail
        /// while no groups exist. Writes to the same scenario path Init reads, and clears the dirty
        /// flag only when the write reports success.
        /// </summary>
        private bool SaveData()
        {
            if (m_pDemands == null || m_pDemands.Count < 1)
            {
                ShowMsg("Group information is empty.");
                return false;
            }
            AssetRegInfo pReginfo = AssetService.GetInstance().AssetRegInfo;
            string sFile = CyneTra.Application.AssetService.GetInstance().GetModelGroupFFOutputPath(pReginfo.ActiveScenario);
            bool bRes = GroupFFDemand.SaveData(m_pDemands, sFile);
            if (bRes) m_bDirty = false;
            return bRes;
        }

        /// <summary>
        /// Replaces the whole list with groups built from the junctions selected on the map. Each
        /// selected hydrant is paired with its nearest selected neighbour within the default search
        /// distance that is not yet in a group. Checks run in order: junction layer, ID field, a
        /// loaded model (opening the input file if needed), then a non-empty selection.
        /// </summary>
        private async void btnLoad_Click(object sender, EventArgs e)
        {
            FeatureLayer layer = CyneTra.AssetModule.AssetModule.GetAssetLayer((int)WaterAssetType.Junction);
            if (layer == null)
            {
                ShowMsg("Could not locate junction layer.");
                return;
            }
            int nAssetIDField = await LayerWrapper.FindFieldAsync(layer, AssetService.GetInstance().AssetRegInfo.GetJunctionLayerMappingInfo().IDField);
            if (nAssetIDField < 0)
            {
                ShowMsg("Could not locate junction asset ID field.");
                return;
            }

            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            // When no model is loaded, the EPANET input file at the asset model path is opened
            // first; a failed open ends the handler without a message here.
            if (pModelInfo == null || pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 0)
            {
                string sInpFile = AssetService.GetInstance().GetModelPath();
                if (!File.Exists(sInpFile))
                {
                    ShowMsg("Could not locate input file '" + sInpFile + "'.");
                    return;
                }
                if (!ModelService.GetInstance().OpenEPANET(sInpFile, false, false, false))
                {
                    return;
                }
            }

            if (await LayerWrapper.HasSelection(layer) == false)
            {
                ShowMsg("No hydrants have been selected.");
                return;
            }

            Selection pSelection = await LayerWrapper.GetSelection(layer);
            if (pSelection == null) return;

            RowCursor pCursor = await LayerWrapper.Search(pSelection);
            if (pCursor == null) return;

            if (m_pDemands == null) m_pDemands = new List<GroupFFDemand>();
            List<string> pAddedList = new List<string>();
            // Loading discards the current groups rather than merging. pAddedList records every ID
            // already used in a pair, so each hydrant lands in at most one group.
            m_pDemands.Clear();

            // Defaults for every new group come from the loaded model's fire flow options.
            float rDemand = ModelService.GetInstance().ModelInfo.FireflowOption.DefaultGroupDmd;
            string sPattern = ModelService.GetInstance().ModelInfo.FireflowOption.DefaultGroupPtn;
            double rSearchDistance = ModelService.GetInstance().ModelInfo.FireflowOption.DefaultGroupDist;

            // Groups are numbered from 1 in the order they are created.
            int nCounter = 0;

            // Cursor iteration and feature geometry access run inside QueuedTask.Run, the ArcGIS
            // Pro worker thread these calls need.
            await QueuedTask.Run(async () =>
            {
                while (pCursor.MoveNext())
                {
                    Feature pFeaure = (Feature)pCursor.Current;
                    string sID = CyneTra.Core.Utl.StringHandling.DBObj2Str(pFeaure[nAssetIDField]);
                    if (string.IsNullOrEmpty(sID))
                    {
                        continue;
                    }

                    // A hydrant already taken as the second member of an earlier pair is not used
                    // again as a primary.
                    if (pAddedList.Contains(sID))
                    {
                        continue;
                    }

                    ArcGIS.Core.Geometry.Geometry pHydrantGeo = pFeaure.GetShape();
                    if (pHydrantGeo == null)
                    {
                        continue;
                    }

                    // The candidate search is limited to the same selection and to features within
                    // rSearchDistance of this hydrant's shape.
                    RowCursor pDistCursor = await LayerWrapper.Search(pSelection, pHydrantGeo, rSearchDistance);
                    if (pDistCursor == null)
                    {
                        continue;
                    }

                    string sID2 = "";
                    // rDist starts at the search distance and shrinks to each accepted candidate's
                    // distance, so the last one kept is the nearest. Example: with a distance of
                    // 100 and candidates at 60 then 40, the first sets rDist to 60 and the second
                    // replaces it at 40. A candidate at an equal distance also replaces the
                    // current one.
                    double rDist = rSearchDistance;
                    while (pDistCursor.MoveNext())
                    {
                        Feature pCloseFeature = (Feature)pDistCursor.Current;
                        string sCloseID = CyneTra.Core.Utl.StringHandling.DBObj2Str(pCloseFeature[nAssetIDField]);
                        if (string.IsNullOrEmpty(sCloseID))
                        {
                            continue;
                        }
                        if (sCloseID == sID)
                        {
                            continue;
                        }

                        if (pAddedList.Contains(sCloseID))
                        {
                            continue;
                        }

                        if (pCloseFeature.GetShape() == null)
                        {
                            continue;
                        }

                        double rD = GeometryEngine.Instance.Distance(pCloseFeature.GetShape(), pHydrantGeo);
                        if (rD > rDist)
                        {
                            continue;
                        }

                        rDist = rD;
                        sID2 = sCloseID;
                    }

                    // A hydrant with no eligible neighbour stays ungrouped and is not recorded in
                    // pAddedList, so a later hydrant can still take it as its second member.
                    if (string.IsNullOrEmpty(sID2))
                    {
                        ShowMsg("Could not locate the secondary hydrant for " + sID);
                        continue;
                    }

                    nCounter++;
                    m_pDemands.Add(new GroupFFDemand()
                    {
                        No = nCounter,
                        AssetId = sID,
                        AssetId2 = sID2,
                        Demand = rDemand,
                        Pattern = sPattern
                    });
                    // Both members are recorded so neither can appear in another group.
                    pAddedList.Add(sID);
                    pAddedList.Add(sID2);
                }
            });

            // The bound list was changed in place, so the grid has to be told to re-read it.
            grid.RefreshDataSource();

            // The list counts as changed even when no group could be formed.
            m_bDirty = true;
        }

        /// <summary>
        /// Saves first so the model run reads the current groups from the file, and stops if saving
        /// fails. The DoWork handler is attached before the progress form's Init. The progress info
        /// is published on ModelService before the form is shown, because DoWorkRun reads it from
        /// there rather than from this form.
        /// </summary>
        private async void btnRun_Click(object sender, EventArgs e)
        {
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
        /// Runs on the background worker thread. It puts the worker and its event args on the
        /// shared progress info, runs the model, and only on success switches to the WPF dispatcher
        /// to refresh the document windows and reload the group file, which now holds the results.
        /// The shared progress info is cleared whether or not the run succeeded.
        /// </summary>
        private void DoWorkRun(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            ModelService.GetInstance().ProgressStatusInfo.Worker = worker;
            ModelService.GetInstance().ProgressStatusInfo.WorkEventArgs = e;

            // GetAwaiter().GetResult() blocks this worker thread until the asynchronous model run
            // finishes, because DoWork must complete synchronously; an exception surfaces as
            // itself rather than wrapped in an AggregateException.
            bool bResult = ModelModule.RunWaterModel(false, false, false, 0, false, true, false, true, false, false, false, false, -1, null, false, null, false, ModelService.GetInstance().ProgressStatusInfo).GetAwaiter().GetResult();
            if (bResult)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DocWinData.Instance.UpdateModelTree();
                    DocWinData.Instance.UpdateTimeControls();
                    if (DocWinProperty.Instance != null)
                    {
                        DocWinProperty.Instance.RefreshTwinData();
                    }

                    string sGroupFirflowFile = AssetService.GetInstance().GetModelGroupFFOutputPath(AssetService.GetInstance().AssetRegInfo.ActiveScenario);
                    // The reloaded list replaces m_pDemands and is rebound, so the grid shows the
                    // minimum pressure and available fire flow values written by the run.
                    m_pDemands = GroupFFDemand.ReadData(sGroupFirflowFile);
                    grid.DataSource = m_pDemands;
                    grid.RefreshDataSource();
                }));
            }
            ModelService.GetInstance().ProgressStatusInfo = null;
        }

        /// <summary>
        /// Opens the options dialog on the same FireflowOption instance Init received, modal and
        /// owned by this form, and only when its Init succeeds.
        /// </summary>
        private void btnOptions_Click(object sender, EventArgs e)
        {
            frmGroupFireflowOptions frm = new frmGroupFireflowOptions();
            if (frm.Init(m_pFireflowOption) == true)
            {
                frm.ShowDialog(this);
            }
        }

        private void btnMap_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Selects the focused group's hydrant on the map and loads its data into the property
        /// window. The first hydrant is the default; the second is used when the focused column's
        /// caption is "Hydrant 2" and the row has a second ID.
        /// </summary>
        private async void btnZoom_Click(object sender, EventArgs e)
        {
            if (gridViewFireflowDemand.GetFocusedRow() == null) return;
            GroupFFDemand pDemand = gridViewFireflowDemand.GetFocusedRow() as GroupFFDemand;
            if (pDemand == null) return;
            if (string.IsNullOrEmpty(pDemand.AssetId))
            {
                ShowMsg("Junction ID is empty.");
                return;
            }

            string sAssetID = pDemand.AssetId;
            DevExpress.XtraGrid.Columns.GridColumn pCol = gridViewFireflowDemand.FocusedColumn;
            if (pCol != null && pCol.Caption == "Hydrant 2" && string.IsNullOrEmpty(pDemand.AssetId2) == false)
            {
                sAssetID = pDemand.AssetId2;
            }

            Feature pFeature = await AssetModule.AssetModule.SelectAssetByID((int)WaterAssetType.Junction, sAssetID);
            if (pFeature != null)
            {
                await DocWinProperty.Instance.ReadAssetData((int)WaterAssetType.Junction,
                    sAssetID,
                    pFeature,
                    AssetService.GetInstance().AssetRegInfo.LayerMappingInfo((int)WaterAssetType.Junction).LayerName);
            }
        }

        /// <summary>
        /// Empties the list in place so the grid binding stays valid. Unlike Delete, it leaves
        /// m_bDirty as it was.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            if (m_pDemands == null) return;

            m_pDemands.Clear();
            grid.RefreshDataSource();
        }

        /// <summary>
        /// Adds one group by two interactive picks. An empty result from either pick ends the
        /// handler with no change. Each pick is rejected when that ID already appears in either
        /// slot of any group.
        /// </summary>
        private void btnPickJunction_Click(object sender, EventArgs e)
        {
            ShowMsg("Please select the first hydrant.");
            string sID = CyneTra.AssetModule.AssetModule.GetLiveSelectAsset(this, AssetIDType.second);
            if (string.IsNullOrEmpty(sID)) return;

            if (m_pDemands == null) m_pDemands = new List<GroupFFDemand>();
            if(m_pDemands.Any(p => p.AssetId == sID || p.AssetId2 == sID))
            {
                ShowMsg("Hydrant '" + sID + "' already exists.");
                return;
            }

            ShowMsg("Hydrant '" + sID + "' has been selected. Please select the second hydrant.");

            string sID2 = CyneTra.AssetModule.AssetModule.GetLiveSelectAsset(this, AssetIDType.second);
            if (string.IsNullOrEmpty(sID2)) return;

            if (m_pDemands.Any(p => p.AssetId == sID2 || p.AssetId2 == sID2))
            {
                ShowMsg("Hydrant '" + sID2 + "' already exists.");
                return;
            }

            GroupFFDemand pDemand = new GroupFFDemand();
            // The new number is one above the current maximum, so numbers stay unique after
            // deletions: with groups 1, 2 and 5 the new group gets 6.
            if(m_pDemands.Count < 1) pDemand.No = 1;
            else pDemand.No = m_pDemands.Max(p => p.No) + 1;
            pDemand.AssetId = sID;
            pDemand.AssetId2 = sID2;
            // Uses the options stored by Init, so Init must have run before this handler.
            pDemand.Demand = m_pFireflowOption.DefaultGroupDmd;
            pDemand.Pattern = m_pFireflowOption.DefaultGroupPtn;
            m_pDemands.Add(pDemand);
            gridViewFireflowDemand.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Removes the focused group from the bound list; the remaining groups keep their numbers.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (m_pDemands == null || m_pDemands.Count < 1) return;
            if (gridViewFireflowDemand.GetFocusedRow() == null) return;
            GroupFFDemand pDemand = gridViewFireflowDemand.GetFocusedRow() as GroupFFDemand;
            if (pDemand == null) return;

            m_pDemands.Remove(pDemand);
            gridViewFireflowDemand.RefreshData();
            m_bDirty = true;
        }

        private void btnGraph_Click(object sender, EventArgs e)
        {
            if (gridViewFireflowDemand.GetFocusedRow() == null) return;
            GroupFFDemand pDemand = gridViewFireflowDemand.GetFocusedRow() as GroupFFDemand;
            if (pDemand == null) return;

            // A graph is only offered for groups with a first result set, which the list gets when
            // it is reloaded after a run.
            if (pDemand.Result1 == null) return;

            // The using block disposes the graph form once its modal dialog closes or when
            // InitGroupFFResult fails.
            using (frmAssetGraphMultiple frm = new frmAssetGraphMultiple())
            {
                if (!(frm.InitGroupFFResult(pDemand)))
                {
                    return;
                }

                frm.ShowDialog(this);
            }
        }

        /// <summary>
        /// Yes saves and keeps the form open if saving fails, for example when the list is empty.
        /// Cancel keeps the form open. No closes the form and discards the unsaved changes.
        /// </summary>
        private void frmGroupFireflow_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!m_bDirty)
                return;
            DialogResult res = MessageBox.Show("Do you want to save changes of the Wildfire Risk and Resilience Analysis data?",
                "Wildfire Risk and Resilience Analysis",
                MessageBoxButtons.YesNoCancel);
            if (res == DialogResult.Yes)
            {
                if (!SaveData())
                {
                    e.Cancel = true;
                }
            }
            else if (res == DialogResult.Cancel)
            {
                e.Cancel = true;
            }

        }

        /// <summary>
        /// Fires for edits in the two editable columns, demand and pattern.
        /// </summary>
        private void gridViewFireflowDemand_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            m_bDirty = true;
        }


        /// <summary>
        /// Writes one number per junction into "NumValueField" for the renderers. A junction in a
        /// group gets, when nFireField is 0, the lowest "Pressure" entry of its own result list
        /// (Result1 for the first hydrant, Result2 for the second), or the group's AvailFF when
        /// that list is null or empty; with any other value it gets AvailFF. Example: first-hydrant
        /// pressures 52.1, 38.4 and 45.0 give 38.4. Junctions in no group have a non-null value
        /// cleared, so older values do not show. Returns false after a message on a missing field
        /// or an exception.
        /// </summary>
        public async Task<bool> UpdateGroupFireflowValuesAsync(int nFireField = 0)
        {
            WaterModelInfo pWaterModel = ModelService.GetInstance().ModelInfo;
            if (pWaterModel == null)
                return false;

            FeatureLayer pAssetLayer = CyneTra.AssetModule.AssetModule.GetAssetLayer((int)WaterAssetType.Junction);
            if (pAssetLayer == null)
                return false;

            try
            {
                AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
                string sIDField = pAssetReginfo.LayerMappingInfo((int)WaterAssetType.Junction).IDField;

                // The table definition and a cursor over the layer are obtained before entering
                // the QueuedTask that reads and writes the rows.
                TableDefinition pAssetDefinition = await LayerWrapper.GetDefinition(pAssetLayer);
                RowCursor pAssetCursor = null;
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);

                return await QueuedTask.Run(() =>
                {
                    int nAssetIDField = pAssetDefinition.FindField(sIDField);
                    if (nAssetIDField < 0)
                    {
                        ShowMsg("Could not find asset ID field.");
                        return false;
                    }

                    int nNumValueField = pAssetDefinition.FindField("NumValueField");
                    if (nNumValueField < 0)
                    {
                        ShowMsg("Could not find NumValueField field.");
                        return false;
                    }

                    try
                    {
                        while (pAssetCursor.MoveNext())
                        {
                            Row pAssetRow = pAssetCursor.Current;

                            string sID = "";
                            // The cast requires the ID field to hold strings; any other type
                            // throws, and the inner catch reports it and returns false.
                            if (nAssetIDField > -1) sID = (string)pAssetRow[nAssetIDField];
                            if (!string.IsNullOrEmpty(sID))
                            {
                                // Takes the first group that contains the ID in either slot; load
                                // and pick keep each ID in at most one group.
                                GroupFFDemand pDemand = m_pDemands.FirstOrDefault(asset => asset.AssetId == sID || asset.AssetId2 == sID);
                                if (pDemand != null)
                                {
                                    // 0 selects minimum pressure mode, matching the menu handlers
                                    // that pass 0 for the pressure items.
                                    if (nFireField == 0)
                                    {
                                        if (sID == pDemand.AssetId)
                                        {
                                            if (pDemand.Result1 == null || pDemand.Result1.Count < 1)
                                            {
                                                pAssetRow[nNumValueField] = pDemand.AvailFF;
                                            }
                                            else
                                            {
                                                pAssetRow[nNumValueField] = pDemand.Result1.Min(p => p["Pressure"]);
                                            }
                                        }
                                        else
                                        {
                                            if (pDemand.Result2 == null || pDemand.Result2.Count < 1)
                                            {
                                                pAssetRow[nNumValueField] = pDemand.AvailFF;

                                            }
                                            else
                                            {
                                                pAssetRow[nNumValueField] = pDemand.Result2.Min(p => p["Pressure"]);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        pAssetRow[nNumValueField] = pDemand.AvailFF;
                                    }
                                    pAssetRow.Store();
                                }
                                else
                                {
                                    // Rows outside every group are only written when they hold a
                                    // value, which avoids a store for each unmatched row.
                                    if (pAssetRow[nNumValueField] != null)
                                    {
                                        pAssetRow[nNumValueField] = null as float?;
                                        pAssetRow.Store();
                                    }
                                }
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // Rows stored before the failure keep their new values; this method does
                        // not undo them.
                        ShowMsg("Could not update fire flow data. " + ex.Message);
                        return false;
                    }

                    return true;

                });
            }
            catch (Exception e)
            {
                ShowMsg("Could not update fire flow field. " + e.Message);
                return false;
            }
        }



        /// <summary>
        /// Colours the layer by class breaks on "NumValueField" after filling it for the chosen
        /// mode (0 for minimum pressure, 1 for available flow). Needs at least one group. Runs as
        /// async void from a menu click, so failures reach the user only through the catch below.
        /// </summary>
        private async void ColorCodeFireflowFld(int nFireFld = 0)
        {
            if (m_pDemands == null || m_pDemands.Count < 1)
            {
                ShowMsg("Group information is empty.");
                return;
            }

            int nAssetType = 0;
            FeatureLayer flyr = CyneTra.AssetModule.AssetModule.GetAssetLayer(nAssetType);
            if (flyr == null) return;

            int nFldIndex = await LayerWrapper.FindFieldAsync(flyr, "NumValueField");
            // When the value field is missing, the user must answer Yes before it is added; any
            // other answer, or a failed add, ends the action without changes.
            if (nFldIndex < 0)
            {
                DialogResult res = MessageBox.Show("This action will add a new field to your junction layer.  Do you want to continue?",
                    "Confirmation",
                    MessageBoxButtons.YesNoCancel);
                if (res != DialogResult.Yes) return;

                if (!(await LayerWrapper.AddValueField(flyr)))
                    return;
            }

            // The wait cursor is reset after the try/catch, so an exception inside still restores
            // it.
            UseWaitCursor = true;
            try
            {
                // Renderers are only applied when the field update succeeds; a failed update has
                // already shown its own message.
                if (await UpdateGroupFireflowValuesAsync(nFireFld))
                {
                    await QueuedTask.Run(() =>
                    {
                        MappingTool.ClassBreakRendererAsync(flyr, "NumValueField");
                    });
                }
            }
            catch (Exception e)
            {
                ShowMsg(e.Message);
            }
            UseWaitCursor = false;
        }

        /// <summary>
        /// Draws a heat map weighted by "NumValueField" after filling it for the chosen mode. It
        /// uses the "Heat Map 4 - Semitransparent" ramp from the "ArcGIS Colors" project style. A
        /// missing style makes First throw, and an empty search result makes the index throw; the
        /// catch shows both.
        /// </summary>
        private async void HeatMapFireflowFld(int nFireFld = 0)
        {
            if (m_pDemands == null || m_pDemands.Count < 1)
            {
                ShowMsg("Group information is empty.");
                return;
            }

            int nAssetType = 0;
            FeatureLayer flyr = CyneTra.AssetModule.AssetModule.GetAssetLayer(nAssetType);
            if (flyr == null) return;

            int nFldIndex = await LayerWrapper.FindFieldAsync(flyr, "NumValueField");
            if (nFldIndex < 0)
            {
                DialogResult res = MessageBox.Show("This action will add a new field to your junction layer.  Do you want to continue?",
                    "Confirmation",
                    MessageBoxButtons.YesNoCancel);
                if (res != DialogResult.Yes) return;

                if (!(await LayerWrapper.AddValueField(flyr)))
                    return;
            }

            UseWaitCursor = true;
            try
            {
                if (await UpdateGroupFireflowValuesAsync(nFireFld))
                {
                    string colorBrewerSchemesName = "ArcGIS Colors";
                    StyleProjectItem style = ArcGIS.Desktop.Core.Project.Current.GetItems<StyleProjectItem>().First(s => s.Name == colorBrewerSchemesName);

                    string colorRampName = "Heat Map 4 - Semitransparent";

                    // need to run in the MCT
                    IList<ColorRampStyleItem> colorRampList = await QueuedTask.Run(() =>
                    {
                        return StyleHelper.SearchColorRamps(style, colorRampName);
                    });

                    ColorRampStyleItem colorRamp = colorRampList[0];

                    // create the heatmap renderer
                    await QueuedTask.Run(() =>
                    {
                        // The legend labels name the quantity drawn, chosen by the same mode flag.
                        string sCaption = nFireFld == 0 ? "Min Pressue" : "Available Flow";

                        HeatMapRendererDefinition heatMapDefinition = new HeatMapRendererDefinition
                        {
                            Radius = 20,
                            WeightField = "NumValueField",
                            ColorRamp = colorRamp.ColorRamp,
                            RendereringQuality = 8,
                            UpperLabel = "High " + sCaption,
                            LowerLabel = "Low " + sCaption
                        };

                        // create the heat map renderer using the definition
                        CIMHeatMapRenderer heatMapRenderer = (CIMHeatMapRenderer)(flyr).CreateRenderer(heatMapDefinition);

                        // set the heat map renderer onto the layer
                        flyr.SetRenderer(heatMapRenderer);
                    });
                }
            }
            catch (Exception e)
            {
                ShowMsg(e.Message);
            }
            UseWaitCursor = false;
        }


        /// <summary>
        /// Interpolates "NumValueField" into a raster with the 3D Analyst IDW tool, adds it to the
        /// map and classifies it. Any existing layer named "Contour.tif" is removed first so the
        /// map holds one contour layer. The raster is written as Contour.tif under the asset data
        /// folder, replacing the previous one.
        /// </summary>
        private async void ContourFireflowFld(int nFireFld = 0)
        {
            if (m_pDemands == null || m_pDemands.Count < 1)
            {
                ShowMsg("Group information is empty.");
                return;
            }

            int nAssetType = 0;
            FeatureLayer flyr = CyneTra.AssetModule.AssetModule.GetAssetLayer(nAssetType);
            if (flyr == null) return;

            int nFldIndex = await LayerWrapper.FindFieldAsync(flyr, "NumValueField");
            if (nFldIndex < 0)
            {
                var result = System.Windows.Forms.MessageBox.Show("This action will add a new field to your junction layer.  Do you want to continue?",
                    "Confirmation",
                    System.Windows.Forms.MessageBoxButtons.YesNoCancel);
                if (result != System.Windows.Forms.DialogResult.Yes) return;

                if (!(await LayerWrapper.AddValueField(flyr)))
                    return;
            }

            UseWaitCursor = true;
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

                    // The output path is fixed, so every contour run writes to the same file name.
                    string sRaterPath = AssetService.GetInstance().GetAssetDataPath() + "\\Contour.tif";

                    // create a list of parameters for geoprocessing task
                    var parameters = Geoprocessing.MakeValueArray(flyr.Name, "NumValueField", sRaterPath);
                    // set up a cancellation token for the GP task, not used in this example
                    var cts = new CancellationTokenSource();
                    // call the GP task without execute options
                    IGPResult results = await Geoprocessing.ExecuteToolAsync("Idw_3d", parameters, null,
                       cts.Token,
                       (eventName, o) =>
                       {
                       },
                       GPExecuteToolFlags.None);

                    // A return inside the try skips the cursor reset after the catch, so it is
                    // reset here before leaving.
                    if (results.IsFailed)
                    {
                        ShowMsg("Failed to create contour layer. Error " + results.ErrorCode.ToString());
                        UseWaitCursor = false;
                        return;
                    }

                    await QueuedTask.Run(() =>
                    {
                        // The raster is inserted at layer index 10, or at the last index when the
                        // map has fewer layers: with 4 layers it goes to index 3.
                        int nIndex = 10;
                        int mCountLayers = MapView.Active.Map.Layers.Count;
                        if (nIndex > mCountLayers - 1)
                        {
                            nIndex = mCountLayers - 1;
                        }
                        RasterLayer pRaster = LayerFactory.Instance.CreateLayer(new Uri(sRaterPath), MapView.Active.Map, nIndex) as RasterLayer;
                        var breaks = new List<CIMRasterClassBreak>();
                        if (nFireFld == 0)
                        {
                            // Minimum pressure uses fixed breaks at 0, 20, 40 and 80, and
                            // everything above falls in the last class up to 9999.
                            breaks.Add(new CIMRasterClassBreak() { UpperBound = 0, Label = "<=0", Color = ColorFactory.Instance.CreateRGBColor(255, 127, 80, 100) });
                            breaks.Add(new CIMRasterClassBreak() { UpperBound = 20, Label = "0 ~ 20", Color = ColorFactory.Instance.CreateRGBColor(255, 165, 0, 100) });
                            breaks.Add(new CIMRasterClassBreak() { UpperBound = 40, Label = "20 ~ 40", Color = ColorFactory.Instance.CreateRGBColor(204, 204, 0, 100) });
                            breaks.Add(new CIMRasterClassBreak() { UpperBound = 80, Label = "40 ~ 80", Color = ColorFactory.Instance.CreateRGBColor(144, 238, 144, 100) });
                            breaks.Add(new CIMRasterClassBreak() { UpperBound = 9999, Label = ">80", Color = ColorFactory.Instance.CreateRGBColor(173, 216, 230, 100) });
                        }
                        else
                        {
                            // Available flow breaks scale to the largest group AvailFF, or to 2000
                            // when none is set or the maximum is negative. The maximum is split
                            // into quarters: a maximum of 1000 gives classes at or below 0, 0 to
                            // 250, 250 to 500, 500 to 750 and above 750.
                            float? mMax = m_pDemands.Max(p => p.AvailFF);
                            if (mMax == null || mMax < 0) mMax = 2000;

                            breaks.Add(new CIMRasterClassBreak() { UpperBound = 0, Label = "<=0", Color = ColorFactory.Instance.CreateRGBColor(255, 127, 80, 100) });

                            double rInt = mMax.Value / 4.0;
                            breaks.Add(new CIMRasterClassBreak() { UpperBound = rInt, Label = "0 ~ " + Math.Round(rInt, 2).ToString(), Color = ColorFactory.Instance.CreateRGBColor(255, 165, 0, 100) });
                            breaks.Add(new CIMRasterClassBreak() { UpperBound = rInt * 2, Label = Math.Round(rInt, 2).ToString() + " ~ " + Math.Round(rInt * 2, 2).ToString(), Color = ColorFactory.Instance.CreateRGBColor(204, 204, 0, 100) });
                            breaks.Add(new CIMRasterClassBreak() { UpperBound = rInt * 3, Label = Math.Round(rInt * 2, 2).ToString() + " ~ " + Math.Round(rInt * 3, 2).ToString(), Color = ColorFactory.Instance.CreateRGBColor(144, 238, 144, 100) });
                            breaks.Add(new CIMRasterClassBreak() { UpperBound = 99999, Label = " > " + Math.Round(rInt * 3, 2).ToString(), Color = ColorFactory.Instance.CreateRGBColor(173, 216, 230, 100) });
                        }

                        // The breaks are only applied when the new layer's colorizer is a classify
                        // colorizer; any other colorizer is left as created.
                        CIMRasterColorizer pColorizer = ((BasicRasterLayer)pRaster).GetColorizer();
                        var pClassColorizer = pColorizer as CIMRasterClassifyColorizer;
                        if (pClassColorizer != null)
                        {
                            pClassColorizer.ClassBreaks = breaks.ToArray();
                            ((BasicRasterLayer)pRaster).SetColorizer(pClassColorizer);
                        }
                    });
                }
            }
            catch (Exception e)
            {
                ShowMsg(e.Message);
            }
            UseWaitCursor = false;
        }

        /// <summary>
        /// Menu handlers pass 0 for minimum pressure and 1 for available fire flow; the async void
        /// methods they call are started without being awaited.
        /// </summary>
        private void mnuColorCodeMinPress_Click(object sender, EventArgs e)
        {
            ColorCodeFireflowFld(0);
        }

        private void mnuColorCodeAvailFlow_Click(object sender, EventArgs e)
        {
            ColorCodeFireflowFld(1);
        }

        private void mnuContourMinPress_Click(object sender, EventArgs e)
        {
            ContourFireflowFld(0);
        }

        private void mnuContourAvailFlow_Click(object sender, EventArgs e)
        {
            ContourFireflowFld(1);
        }

        private void mnuHeatMapMinPressure_Click(object sender, EventArgs e)
        {
            HeatMapFireflowFld(0);
        }

        private void mnuHeatMapAvailFlow_Click(object sender, EventArgs e)
        {
            HeatMapFireflowFld(1);
        }

        /// <summary>
        /// Resets the junction layer's rendering and removes the contour output. ResetMapAsync is
        /// started without being awaited.
        /// </summary>
        private void mnuResetMap_Click(object sender, EventArgs e)
        {
            CyneTra.AssetModule.MappingTool.ResetMapAsync(0);
            CyneTra.AssetModule.MappingTool.ResetContour();
        }

        /// <summary>
        /// Validating the form when a toolbar item is clicked lets the grid post a cell value that
        /// is still being edited, so it reaches m_pDemands and CellValueChanged.
        /// </summary>
        private void toolStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            Validate();
        }
    }
}
