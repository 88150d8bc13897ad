/*
 * Lets the user build or clear the link-to-node connectivity of the active water or sewer model.
 * InitAsync must run after construction: it reads the number of selected links into m_nSelCount,
 * which decides whether the selection option and the Clear button are enabled. Build Connectivity
 * opens a progress form whose BackgroundWorker runs DoWorkPopulate; that handler reads the
 * checkboxes, sizes the progress total, and blocks on PopulateConnect. PopulateConnect puts every
 * node point in an R-tree and hands it to ModelModule.PopulateLayerConnectivity once per link
 * layer type. Clear Connectivity blanks the from/to node IDs of model links whose IDs are in the
 * current map selection.
 */
using System.Windows.Forms;
namespace CyneTra.ModelModule
{
    using AssetModule.Utl;
    using CyneTra.Application;
    using CyneTra.AssetModule;
    using CyneTra.Core.Common;
    using RBush;
    using System.ComponentModel;
    using ArcGIS.Desktop.Mapping;
    using CyneTra.Core.Info;
    using CyneTra.Core.Water;
    using CyneTra.Core.SWMM;


    internal partial class frmPopulateConnectivity : Form
    {
        /// <summary>
        /// Selected link count, read once in InitControlsAsync and not refreshed while the form is
        /// open; it gates the selection checkbox and is the progress total when the build applies
        /// to selected links only.
        /// </summary>
        private int m_nSelCount = 0;

        public frmPopulateConnectivity()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false if control setup fails; otherwise returns ReadData's result, which is
        /// currently always true.
        /// </summary>
        public async Task<bool> InitAsync()
        {
            if (!await InitControlsAsync())
            {
                return false;
            }
            return ReadData();
        }

        private async Task<bool> InitControlsAsync()
        {
            // When nothing is selected the count is 0, so the selection checkbox ends up unchecked
            // and disabled; with 3 selected its text reads "Apply to selected links only (3
            // link(s) selected).".
            m_nSelCount = (int) await AssetModule.GetSelectionCount(AssetIDType.Link);
            chkSelection.Checked = m_nSelCount > 0;
            chkSelection.Enabled = m_nSelCount > 0;
            if (m_nSelCount > 0)
            {
                chkSelection.Text = "Apply to selected links only (" + m_nSelCount + " link(s) selected).";
            }
            // Clearing acts only on selected links, so the Clear button follows the same enabled
            // state as the selection checkbox.
            btnClearConnectivity.Enabled = chkSelection.Enabled;
            return true;
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        private bool ReadData()
        {
            return true;
        }

        /// <summary>
        /// Always returns true; DoWorkPopulate stops before any work if this returns false.
        /// </summary>
        private bool SaveData()
        {
            return true;
        }

        private async void btnPopulate_Click(object sender, EventArgs e)
        {
            // Populate returns once the progress form is shown; the build itself runs later
            // through the worker's DoWork handler.
            Populate();
        }

        private bool Populate()
        {
            ProgressStatusInfo progressStatusInfo = new ProgressStatusInfo("Connectivity Builder Status");

            frmCreateProgressStatus pFormStatus = new frmCreateProgressStatus();
            // The handler is attached before Init and Show, so it is registered before the
            // progress form can start its worker.
            pFormStatus.BackgroundWorker.DoWork += DoWorkPopulate;
            // Returns false only when the progress form fails to initialise, in which case it is
            // never shown.
            if (!pFormStatus.Init(progressStatusInfo, true))
                return false;
            pFormStatus.Show();
            return true;
        }

        /// <summary>
        /// Progress is reported through the StatusInfo of frmCreateProgressStatus.GetInstance();
        /// nTotalLinks is passed through unchanged to every layer call.
        /// </summary>
        private async Task PopulateConnect(bool bIsWater, bool bApplySelection, bool bOverwrite, bool bCreateNewNode, ProgressStatusInfo pStatusInfo = null, int nTotalLinks = 1)
        {
            ModelBuilder pModelBuilder = new ModelBuilder();
            Dictionary<string, CyneTra.AssetModule.Utl.AssetNode> pNodeDict = await pModelBuilder.GetNodePoints();
            // A null result is replaced by an empty dictionary so the count check and loop below
            // need no null branch.
            if (pNodeDict == null)
                pNodeDict = new Dictionary<string, CyneTra.AssetModule.Utl.AssetNode>();
            RBush<SpatialPoint> rtree = new RBush<SpatialPoint>();
            // With no nodes the tree stays empty and is still passed to every layer call.
            if (pNodeDict.Count > 0)
            {
                List<SpatialPoint> pNodeSpatialPoints = new List<SpatialPoint>();
                foreach (var pNode in pNodeDict)
                {
                    pNodeSpatialPoints.Add(new SpatialPoint(pNode.Value));
                }
                rtree.BulkLoad(pNodeSpatialPoints);
            }

            if (bIsWater)
            {
                // Counts down through the enum from Pipe to Pump inclusive, so it relies on Pump
                // having the lower value and every value between them being a link layer to
                // process; layers are awaited one at a time in that order.
                for (WaterAssetType pType = WaterAssetType.Pipe; pType >= WaterAssetType.Pump; pType--)
                    await ModelModule.PopulateLayerConnectivity((int)pType, rtree, bApplySelection, bOverwrite, bCreateNewNode, frmCreateProgressStatus.GetInstance().StatusInfo, nTotalLinks);
            }
            else
            {
                // Same descending walk for sewer, from SWMMConduit down to SWMMPump inclusive.
                for (SewerAssetType pType = SewerAssetType.SWMMConduit; pType >= SewerAssetType.SWMMPump; pType--)
                    await ModelModule.PopulateLayerConnectivity((int)pType, rtree, bApplySelection, bOverwrite, bCreateNewNode, frmCreateProgressStatus.GetInstance().StatusInfo, nTotalLinks);
            }
        }

        private void DoWorkPopulate(object sender, DoWorkEventArgs e)
        {
            // Links the shared status info to this worker and its event args so layer processing
            // can report progress through them.
            if (sender is BackgroundWorker pBackgroundWorker)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.Worker = pBackgroundWorker;
                frmCreateProgressStatus.GetInstance().StatusInfo.WorkEventArgs = e;
                string sMessage = "Populating connectivity ...";
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = sMessage;
            }
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            // Without asset registry info nothing is built, and the redraw, save and log steps at
            // the end are skipped as well.
            if (pRegInfo == null)
                return;

            if (!SaveData())
                return;

            bool bOverwrite = chkOverwrite.Checked;
            bool bCreateJunction = chkCreateJunction.Checked;
            // Requiring Enabled as well means a checked but disabled box, which happens when no
            // link was selected, never restricts the build.
            bool bApplySelection = chkSelection.Enabled && chkSelection.Checked;

            ProgressStatusInfo pStatusInfo = frmCreateProgressStatus.GetInstance().StatusInfo;
            int nTotalLinks = 1;
            if (pRegInfo.IsWater())
            {
                if (pStatusInfo != null)
                {
                    nTotalLinks = 1;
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
                    // The total is kept at least 1 so the progress denominator is never zero or
                    // negative.
                    if (nTotalLinks <= 0)
                        nTotalLinks = 1;

                    // Adds about 1% headroom with integer division: 250 links become 250 + 2 =
                    // 252, while 50 stay 50 because 50 / 100 is 0.
                    nTotalLinks = nTotalLinks + nTotalLinks / 100;
                    pStatusInfo.NumberToCompute = nTotalLinks;
                }

                // The async build is waited on synchronously in 100 ms slices, with DoEvents
                // pumping pending window messages between slices until the task finishes.
                Task pTask = PopulateConnect(true, bApplySelection, bOverwrite, bCreateJunction, frmCreateProgressStatus.GetInstance().StatusInfo, nTotalLinks);
                while (!pTask.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            else
            {
                // Mirrors the water branch, taking the link total from SWMMModelInfo instead of
                // the water model.
                if (pStatusInfo != null)
                {
                    nTotalLinks = 1;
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

                    nTotalLinks = nTotalLinks + nTotalLinks / 100;
                    pStatusInfo.NumberToCompute = nTotalLinks;
                }

                Task pTask = PopulateConnect(false, bApplySelection, bOverwrite, bCreateJunction, frmCreateProgressStatus.GetInstance().StatusInfo, nTotalLinks);
                while (!pTask.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            // Runs after either branch: the map redraw is started without being awaited, then
            // scenario data is saved and the build is logged.
            MapView.Active.RedrawAsync(true);
            AssetService.GetInstance().SaveActiveScenarioData();
            Logger.AddLog(LogArea.Network, LogAction.Updated, "Connectivity", "", "Build connectivity.");
        }

        private void frmPopulateConnectivity_KeyDown(object sender, KeyEventArgs e)
        {
            // The designer sets KeyPreview, so F1 reaches this handler even while a child control
            // has focus.
            if (e.KeyCode == Keys.F1)
            {
                AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
                if (pRegInfo == null)
                    return;

                // The help topic number depends on whether the registry is a water or a sewer
                // network.
                if (pRegInfo.IsWater())
                    AssetModule.ShowHelp(this, 58);
                else
                    AssetModule.ShowHelp(this, 72);
            }
        }

        /// <summary>
        /// Nothing changes unless the user answers Yes. For each link collection the model holds,
        /// it fetches the selected asset IDs of that layer and sets FromNodeId and ToNodeId to
        /// empty strings on each matching asset.
        /// </summary>
        private async void btnClearConnectivity_Click(object sender, EventArgs e)
        {
            DialogResult pResult = MessageBox.Show("Do you want to clear the connectivity of the selected links?", "Connectivity", MessageBoxButtons.YesNo);
            if (pResult != DialogResult.Yes)
                return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                    return;

                // A layer is only queried when the model holds assets of that type; a null or
                // empty selection set leaves that layer unchanged.
                if (pModelInfo.Pipes != null && pModelInfo.Pipes.Count > 0)
                {
                    HashSet<string> pIDSet = await GISTools.GetSelectedAssetIDSet((int)WaterAssetType.Pipe);
                    if (pIDSet != null && pIDSet.Count > 0)
                    {
                        foreach (var pAsset in pModelInfo.Pipes)
                        {
                            // Assets without an ID are skipped because they cannot match any
                            // selected ID.
                            if (string.IsNullOrEmpty(pAsset.AssetId))
                                continue;
                            if (!pIDSet.Contains(pAsset.AssetId))
                                continue;
                            pAsset.FromNodeId = "";
                            pAsset.ToNodeId = "";
                        }
                    }
                }
                // Pumps and valves are handled the same way as pipes, each against its own layer's
                // selection.
                if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
                {
                    HashSet<string> pIDSet = await GISTools.GetSelectedAssetIDSet((int)WaterAssetType.Pump);
                    if (pIDSet != null && pIDSet.Count > 0)
                    {
                        foreach (var pAsset in pModelInfo.Pumps)
                        {
                            if (string.IsNullOrEmpty(pAsset.AssetId))
                                continue;
                            if (!pIDSet.Contains(pAsset.AssetId))
                                continue;
                            pAsset.FromNodeId = "";
                            pAsset.ToNodeId = "";
                        }
                    }
                }
                if (pModelInfo.Valves != null && pModelInfo.Valves.Count > 0)
                {
                    HashSet<string> pIDSet = await GISTools.GetSelectedAssetIDSet((int)WaterAssetType.Valve);
                    if (pIDSet != null && pIDSet.Count > 0)
                    {
                        foreach (var pAsset in pModelInfo.Valves)
                        {
                            if (string.IsNullOrEmpty(pAsset.AssetId))
                                continue;
                            if (!pIDSet.Contains(pAsset.AssetId))
                                continue;
                            pAsset.FromNodeId = "";
                            pAsset.ToNodeId = "";
                        }
                    }
                }
            }
            else
            {
                // Without SWMM model info the handler returns and no link is changed.
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                    return;

                // The sewer side covers conduits, pumps, orifices, weirs and outlets, each matched
                // against the selection of its own layer.
                if (pModelInfo.Conduits != null && pModelInfo.Conduits.Count > 0)
                {
                    HashSet<string> pIDSet = await GISTools.GetSelectedAssetIDSet((int)SewerAssetType.SWMMConduit);
                    if (pIDSet != null && pIDSet.Count > 0)
                    {
                        foreach (var pAsset in pModelInfo.Conduits)
                        {
                            // Same rule as on the water side: an asset with a null or empty ID is
                            // never cleared.
                            if (string.IsNullOrEmpty(pAsset.AssetId))
                                continue;
                            if (!pIDSet.Contains(pAsset.AssetId))
                                continue;
                            pAsset.FromNodeId = "";
                            pAsset.ToNodeId = "";
                        }
                    }
                }
                if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
                {
                    HashSet<string> pIDSet = await GISTools.GetSelectedAssetIDSet((int)SewerAssetType.SWMMPump);
                    if (pIDSet != null && pIDSet.Count > 0)
                    {
                        foreach (var pAsset in pModelInfo.Pumps)
                        {
                            if (string.IsNullOrEmpty(pAsset.AssetId))
                                continue;
                            if (!pIDSet.Contains(pAsset.AssetId))
                                continue;
                            pAsset.FromNodeId = "";
                            pAsset.ToNodeId = "";
                        }
                    }
                }
                if (pModelInfo.Orifices != null && pModelInfo.Orifices.Count > 0)
                {
                    HashSet<string> pIDSet = await GISTools.GetSelectedAssetIDSet((int)SewerAssetType.SWMMOrifice);
                    if (pIDSet != null && pIDSet.Count > 0)
                    {
                        foreach (var pAsset in pModelInfo.Orifices)
                        {
                            if (string.IsNullOrEmpty(pAsset.AssetId))
                                continue;
                            if (!pIDSet.Contains(pAsset.AssetId))
                                continue;
                            pAsset.FromNodeId = "";
                            pAsset.ToNodeId = "";
                        }
                    }
                }
                if (pModelInfo.Weirs != null && pModelInfo.Weirs.Count > 0)
                {
                    HashSet<string> pIDSet = await GISTools.GetSelectedAssetIDSet((int)SewerAssetType.SWMMWeir);
                    if (pIDSet != null && pIDSet.Count > 0)
                    {
                        foreach (var pAsset in pModelInfo.Weirs)
                        {
                            if (string.IsNullOrEmpty(pAsset.AssetId))
                                continue;
                            if (!pIDSet.Contains(pAsset.AssetId))
                                continue;
                            pAsset.FromNodeId = "";
                            pAsset.ToNodeId = "";
                        }
                    }
                }
                if (pModelInfo.Outlets != null && pModelInfo.Outlets.Count > 0)
                {
                    HashSet<string> pIDSet = await GISTools.GetSelectedAssetIDSet((int)SewerAssetType.SWMMOutlet);
                    if (pIDSet != null && pIDSet.Count > 0)
                    {
                        foreach (var pAsset in pModelInfo.Outlets)
                        {
                            if (string.IsNullOrEmpty(pAsset.AssetId))
                                continue;
                            if (!pIDSet.Contains(pAsset.AssetId))
                                continue;
                            pAsset.FromNodeId = "";
                            pAsset.ToNodeId = "";
                        }
                    }
                }
            }
        }
    }
}
