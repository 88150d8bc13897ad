/*
 * Builds or clears the upstream/downstream node references of link assets in the active water or
 * sewer model. InitAsync reads the current link selection count into m_nSelCount, which sets up
 * the selection controls and later sizes the progress total. The build button opens a progress
 * form whose background worker runs DoWorkPopulate. That method reads the check boxes, sets the
 * progress total and blocks on PopulateConnect, which loads all node points into an R-tree and
 * passes it to ModelModule.PopulateLayerConnectivity once per link layer. The clear button blanks
 * the from/to node IDs of selected link assets in the in-memory model lists.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Editing;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.AssetModule.Utl;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Editor.AssetEditor.Handler;
using RBush;
using System.ComponentModel;

namespace CyneTra.ModelModule
{
    internal partial class frmPopulateConnectivity : Form
    {
        /// <summary>
        /// Number of selected links, set by InitControlsAsync. DoWorkPopulate uses it as the
        /// progress total when the selection option applies, and zero disables both the selection
        /// box and the clear button.
        /// </summary>
        int m_nSelCount = 0;

        /// <summary>
        /// Only builds the designer controls. Until InitAsync runs, the selection box keeps its
        /// designer state: unchecked and enabled.
        /// </summary>
        public frmPopulateConnectivity()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false as soon as control setup fails; otherwise it returns the result of
        /// ReadData, which as shown is always true.
        /// </summary>
        public async Task<bool> InitAsync()
        {
            if (!await InitControlsAsync())
                return false;

            return ReadData();
        }

        private async Task<bool> InitControlsAsync()
        {
            // The awaited count is cast to int. Both the check box and the clear button are then
            // set by whether that count is positive.
            m_nSelCount = (int)await AssetModule.AssetModule.GetSelectionCount(AssetIDType.Link);
            chkSelection.Checked = m_nSelCount > 0;
            chkSelection.Enabled = m_nSelCount > 0;
            // Example: with 3 selected links the label reads "Apply to selected links only (3
            // link(s) selected)."; with none, the designer text stays.
            if (m_nSelCount > 0)
            {
                chkSelection.Text = "Apply to selected links only (" + m_nSelCount.ToString() + " link(s) selected).";
            }
            // Clearing acts only on selected links, so the clear button takes the same enabled
            // state as the selection box.
            btnClearConnectivity.Enabled = chkSelection.Enabled;

            return true;
        }

        /// <summary>
        /// ReadData and SaveData both return true without doing any work, so neither InitAsync nor
        /// DoWorkPopulate stops at these checks.
        /// </summary>
        private bool ReadData()
        {
            return true;
        }
        private bool SaveData()
        {
            return true;
        }


        /// <summary>
        /// Only hands off to Populate. The build itself runs in DoWorkPopulate on the progress
        /// form's background worker, not in this handler.
        /// </summary>
        private async void btnPopulate_Click(object sender, EventArgs e)
        {
            Populate();
        }

        /// <summary>
        /// Attaches DoWorkPopulate to the progress form's worker before calling Init. If Init
        /// returns false, the form is never shown and false is returned; the click handler ignores
        /// this result.
        /// </summary>
        private bool Populate()
        {
            ProgressStatusInfo pStatusInfo = new ProgressStatusInfo("Connectivity Builder Status");
            frmCreateProgressStatus frm = new frmCreateProgressStatus();
            frm.BackgroundWorker.DoWork += new DoWorkEventHandler(DoWorkPopulate);

            if (!frm.Init(pStatusInfo, true))
                return false;

            frm.Show();
            return true;
        }

        /// <summary>
        /// Builds one spatial index of all node points and reuses it for every link layer. The
        /// loops walk the enum values downward, from Valve to Pipe for water and from Outlet to
        /// Conduit for sewer, and include any enum members that fall between those bounds.
        /// </summary>
        private async Task PopulateConnect(bool bIsWater, bool bApplySelection, bool bOverwrite, bool bCreateNewNode,
            ProgressStatusInfo pStatusInfo = null, int nTotalLinks = 1)
        {
            ModelBuilder pModelBuilder = new ModelBuilder();
            // A null node dictionary is treated as empty. The R-tree then stays empty, but layer
            // population still runs for every layer.
            Dictionary<string, AssetNode> pNodeDict = await pModelBuilder.GetNodePoints();
            if (pNodeDict == null)
                pNodeDict = new Dictionary<string, AssetNode>();

            RBush<SpatialPoint> rtree = new RBush<SpatialPoint>();
            // BulkLoad is skipped when there are no nodes, and searches against the empty tree
            // return no points.
            if (pNodeDict.Count > 0)
            {
                List<SpatialPoint> spatialPoints = new List<SpatialPoint>();
                foreach (var pNode in pNodeDict)
                {
                    spatialPoints.Add(new SpatialPoint(pNode.Value));
                }
                // Loads all points in one call instead of inserting them one at a time.
                rtree.BulkLoad(spatialPoints);
            }

            if (bIsWater)
            {
                for (var nLayerIndex = (int)WaterAssetType.Valve; nLayerIndex >= (int)WaterAssetType.Pipe; nLayerIndex--)
                {
                    await ModelModule.PopulateLayerConnectivity(nLayerIndex, rtree,
                        bApplySelection, bOverwrite, bCreateNewNode,
                        frmCreateProgressStatus.GetInstance().StatusInfo, nTotalLinks);
                }
            }
            else
            {
                for (var nLayerIndex = (int)SewerAssetType.Outlet; nLayerIndex >= (int)SewerAssetType.Conduit; nLayerIndex--)
                {
                    await ModelModule.PopulateLayerConnectivity(nLayerIndex, rtree,
                        bApplySelection, bOverwrite, bCreateNewNode,
                        frmCreateProgressStatus.GetInstance().StatusInfo, nTotalLinks);
                }
            }
        }

        /// <summary>
        /// Runs on the progress form's BackgroundWorker. The worker and its event args are stored
        /// in the shared status info before any other step runs.
        /// </summary>
        private void DoWorkPopulate(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = sender as BackgroundWorker;
            if (bw != null)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.Worker = bw;
                frmCreateProgressStatus.GetInstance().StatusInfo.WorkEventArgs = e;

                string sMsg = "Populating connectivity ...";
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = sMsg;

            }

            // Without an asset registry, water cannot be told from sewer, so the run ends without
            // touching the model.
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo is null)
                return;

            if (!SaveData())
                return;

            bool bOverwrite = chkOverwrite.Checked;
            bool bCreateNewNode = chkCreateJunction.Checked;
            // The selection applies only when the box is enabled, meaning some links were selected
            // at init, and is also checked.
            bool bApplySelection = chkSelection.Enabled && chkSelection.Checked;

            ProgressStatusInfo pStatusInfo = frmCreateProgressStatus.GetInstance().StatusInfo;

            // Defaults to 1 so the total stays positive when status info is absent or the model
            // reports no links.
            int nTotalLinks = 1;
            if (pAssetRegInfo.IsWater())
            {
                if (pStatusInfo != null)
                {
                    if (bApplySelection)
                    {
                        nTotalLinks = m_nSelCount;
                    }
                    else
                    {
                        WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                        if (pModelInfo != null)
                            nTotalLinks = pModelInfo.TotalLinks();
                    }
                    if (nTotalLinks <= 0)
                        nTotalLinks = 1;

                    // Pads the total by one percent using integer division. Example: 250 links
                    // give 250 + 2 = 252, while 50 links stay at 50 because 50 / 100 is 0.
                    nTotalLinks += nTotalLinks / 100;
                    pStatusInfo.NumberToCompute = nTotalLinks;
                }

                // The task is polled in 100 ms steps. Wait returns false until the task finishes,
                // so this worker does not continue to the redraw and save until every layer has
                // been processed.
                var task = PopulateConnect(true, bApplySelection, bOverwrite, bCreateNewNode,
                    frmCreateProgressStatus.GetInstance().StatusInfo, nTotalLinks);
                while (!task.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            else
            {
                // Sewer branch: the same total calculation as water, but based on the SWMM model's
                // link count.
                if (pStatusInfo != null)
                {
                    if (bApplySelection)
                    {
                        nTotalLinks = m_nSelCount;
                    }
                    else
                    {
                        SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                        if (pModelInfo != null)
                            nTotalLinks = pModelInfo.TotalLinks();
                    }
                    if (nTotalLinks <= 0)
                        nTotalLinks = 1;

                    nTotalLinks += nTotalLinks / 100;
                    pStatusInfo.NumberToCompute = nTotalLinks;
                }

                // Same blocking poll as the water branch, with the sewer layer range selected by
                // passing false.
                var task = PopulateConnect(false, bApplySelection, bOverwrite, bCreateNewNode,
                    frmCreateProgressStatus.GetInstance().StatusInfo, nTotalLinks);
                while (!task.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }


            // Runs after either branch: the active map view is redrawn, the active scenario data
            // saved and the build logged. The redraw task is not awaited.
            ArcGIS.Desktop.Mapping.MapView.Active.RedrawAsync(true);

            AssetService.GetInstance().SaveActiveScenarioData();

            Logger.AddLog(LogArea.Model, LogAction.Update, "Connectivity", "", "Build connectivity.");
        }

        /// <summary>
        /// With KeyPreview set on the form, F1 reaches this handler whichever control has focus.
        /// Nothing opens when no asset registry is loaded.
        /// </summary>
        private void frmPopulateConnectivity_KeyDown(object sender, KeyEventArgs e)
        {
            //Show Help
            if (e.KeyCode == Keys.F1)
            {
                AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
                if (pAssetRegInfo is null)
                    return;
                if (pAssetRegInfo.IsWater())
                    AssetModule.AssetModule.ShowHelp(this, 58);
                else
                    AssetModule.AssetModule.ShowHelp(this, 72);
            }
        }

        /// <summary>
        /// Anything but Yes, including No, Cancel or closing the box, leaves the model unchanged.
        /// Each link list is processed only when it is non-empty and the selection read for its
        /// layer returns IDs.
        /// </summary>
        private async void btnClearConnectivity_Click(object sender, EventArgs e)
        {
            DialogResult result = MessageBox.Show("Do you want to clear the connectivity of the selected links?", "Connectivity", MessageBoxButtons.YesNoCancel);
            if (result != DialogResult.Yes)
                return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo is null)
                return;

            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo is null)
                    return;
                if (pModelInfo.Pipes != null && pModelInfo.Pipes.Count > 0)
                {
                    // Each link list reads the selected IDs with its own numeric argument, so
                    // every list is matched against its own selection set.
                    var pIDSet = await AssetModule.GISTools.GetSelectedAssetIDSet(5);
                    if (pIDSet != null && pIDSet.Count > 0)
                    {
                        foreach (Pipe pipe in pModelInfo.Pipes)
                        {
                            // Links without an AssetId can never match a selected ID, so they are
                            // skipped before the lookup.
                            if (string.IsNullOrEmpty(pipe.AssetId))
                                continue;
                            if (!pIDSet.Contains(pipe.AssetId))
                                continue;

                            // Both ends are set to empty strings rather than null.
                            pipe.FromNodeId = "";
                            pipe.ToNodeId = "";
                        }
                    }
                }
                if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
                {
                    var pIDSet = await AssetModule.GISTools.GetSelectedAssetIDSet(3);
                    if (pIDSet != null && pIDSet.Count > 0)
                    {
                        foreach (CyneTra.Core.Water.Pump pump in pModelInfo.Pumps)
                        {
                            if (string.IsNullOrEmpty(pump.AssetId))
                                continue;
                            if (!pIDSet.Contains(pump.AssetId))
                                continue;

                            pump.FromNodeId = "";
                            pump.ToNodeId = "";
                        }
                    }
                }
                if (pModelInfo.Valves != null && pModelInfo.Valves.Count > 0)
                {
                    var pIDSet = await AssetModule.GISTools.GetSelectedAssetIDSet(4);
                    if (pIDSet != null && pIDSet.Count > 0)
                    {
                        foreach (Valve valve in pModelInfo.Valves)
                        {
                            if (string.IsNullOrEmpty(valve.AssetId))
                                continue;
                            if (!pIDSet.Contains(valve.AssetId))
                                continue;

                            valve.FromNodeId = "";
                            valve.ToNodeId = "";
                        }
                    }
                }
            }
            else
            {
                // The sewer side repeats the water pattern over five link lists: conduits, pumps,
                // orifices, weirs and outlets. A missing SWMM model ends the handler with nothing
                // changed.
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo is null)
                    return;
                if (pModelInfo.Conduits != null && pModelInfo.Conduits.Count > 0)
                {
                    var pIDSet = await AssetModule.GISTools.GetSelectedAssetIDSet(8);
                    if (pIDSet != null && pIDSet.Count > 0)
                    {
                        foreach (Conduit conduit in pModelInfo.Conduits)
                        {
                            if (string.IsNullOrEmpty(conduit.AssetId))
                                continue;
                            if (!pIDSet.Contains(conduit.AssetId))
                                continue;

                            conduit.FromNodeId = "";
                            conduit.ToNodeId = "";
                        }
                    }
                }
                if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
                {
                    var pIDSet = await AssetModule.GISTools.GetSelectedAssetIDSet(4);
                    if (pIDSet != null && pIDSet.Count > 0)
                    {
                        // This Pump comes from the SWMM namespace, unlike the water Pump above;
                        // the foreach loop casts each item in the list to that type.
                        foreach (CyneTra.Core.SWMM.Pump pump in pModelInfo.Pumps)
                        {
                            if (string.IsNullOrEmpty(pump.AssetId))
                                continue;
                            if (!pIDSet.Contains(pump.AssetId))
                                continue;

                            pump.FromNodeId = "";
                            pump.ToNodeId = "";
                        }
                    }
                }
                if (pModelInfo.Orifices != null && pModelInfo.Orifices.Count > 0)
                {
                    var pIDSet = await AssetModule.GISTools.GetSelectedAssetIDSet(5);
                    if (pIDSet != null && pIDSet.Count > 0)
                    {
                        foreach (Orifice orifice in pModelInfo.Orifices)
                        {
                            if (string.IsNullOrEmpty(orifice.AssetId))
                                continue;
                            if (!pIDSet.Contains(orifice.AssetId))
                                continue;

                            orifice.FromNodeId = "";
                            orifice.ToNodeId = "";
                        }
                    }
                }
                if (pModelInfo.Weirs != null && pModelInfo.Weirs.Count > 0)
                {
                    var pIDSet = await AssetModule.GISTools.GetSelectedAssetIDSet(6);
                    if (pIDSet != null && pIDSet.Count > 0)
                    {
                        foreach (Weir weir in pModelInfo.Weirs)
                        {
                            if (string.IsNullOrEmpty(weir.AssetId))
                                continue;
                            if (!pIDSet.Contains(weir.AssetId))
                                continue;

                            weir.FromNodeId = "";
                            weir.ToNodeId = "";
                        }
                    }
                }
                if (pModelInfo.Outlets != null && pModelInfo.Outlets.Count > 0)
                {
                    var pIDSet = await AssetModule.GISTools.GetSelectedAssetIDSet(7);
                    if (pIDSet != null && pIDSet.Count > 0)
                    {
                        // Outlets are handled last, and only their node IDs change; no other
                        // property of a matched link is modified.
                        foreach (Outlet outlet in pModelInfo.Outlets)
                        {
                            if (string.IsNullOrEmpty(outlet.AssetId))
                                continue;
                            if (!pIDSet.Contains(outlet.AssetId))
                                continue;

                            outlet.FromNodeId = "";
                            outlet.ToNodeId = "";
                        }
                    }
                }
            }
        }
    }
}
