/*
 * Finds connectivity problems in the pipe network by matching each pipe-layer feature, through its
 * asset ID, to a water-model pipe or SWMM conduit and checking that element's end nodes. The
 * parallel searches flag pipes that share both end nodes with another pipe, in either direction.
 * The disconnected searches flag pipes that lack an end node. Flagged pipes become validation
 * messages and, on a find run, the new map selection. GISNetworkCleanup asks the user to confirm,
 * stores the command and fix flag in a ProgressStatusInfo and opens a progress form whose
 * background worker runs DoWorkGISNetworkCleanup, which starts the water or SWMM search for that
 * command and waits on it.
 */
namespace CyneTra.ModelModule
{
    using ArcGIS.Core.CIM;
    using ArcGIS.Core.Data;
    using ArcGIS.Desktop.Framework.Threading.Tasks;
    using ArcGIS.Desktop.Mapping;
    using CyneTra.Application;
    using CyneTra.AquaView.Contracts;
    using CyneTra.AssetModule;
    using CyneTra.Core;
    using CyneTra.Core.Common;
    using CyneTra.Core.Info;
    using CyneTra.Core.SWMM;
    using CyneTra.Core.Water;
    using CyneTra.Editor;
    using Prism.Events;
    using Prism.Ioc;
    using Prism.Modularity;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Application = System.Windows.Forms.Application;

    /// <summary>
    /// Represent a module for model-based services
    /// </summary>
    /// <seealso cref="Prism.Modularity.IModule" />
    public partial class ModelModule : IModule
    {
        #region Gis Network Cleanup ###

        /**********************************************************/
        public static async Task SearchParallelPipeAsync(bool bFix = false)
        {
            // Searches the water model for pipes that run between the same two nodes. The model,
            // the pipe layer, the native digital twin and the asset ID field are checked in that
            // order, and the first check that fails shows a warning and ends the method before any
            // layer work starts. bFix only decides whether the flagged features are selected at
            // the end.
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            // An empty Pipes list is treated like a missing model, because no feature could then
            // be matched to a model pipe.
            if (pModelInfo == null || pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find digital twin data.", MessageCategory.Warning);
                return;
            }

            // The asset registration supplies the name of the field that links a GIS feature to
            // its model pipe.
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;

            // Get Active Pipe layer
            var pActiveAssetLayer = AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Warning);
                return;
            }

            // It applies to digital twin only
            if (await GISTools.IsNativeDigitalTwinAsync() == false)
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.Warning);
                return;
            }

            string sPipeIDField = regInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Warning);
                return;
            }

            // The returned field index is used later to read each feature's value by position. The
            // code treats a negative index as a field the layer does not have.
            int nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, sPipeIDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the pipe asset ID field.", MessageCategory.Warning);
                return;
            }

            // Reading the layer selection, walking the cursor and setting the map selection all
            // run inside QueuedTask.Run, the ArcGIS Pro worker thread these calls need. The outer
            // await means the caller resumes only after the selection has been updated.
            await QueuedTask.Run(async () =>
            {
                RowCursor pAssetCursor = null;
                // An existing selection limits the search to the selected pipes. When nothing is
                // selected, or the selection search gives no cursor, the whole layer is scanned.
                Selection pSelection = pActiveAssetLayer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                }

                if (pAssetCursor == null)
                {
                    pAssetCursor = await LayerWrapper.Search(pActiveAssetLayer);
                }

                // With no cursor at all, the method returns without showing any message.
                if (pAssetCursor == null)
                    return;

                List<long> pObjectIDList = new List<long>();
                while (pAssetCursor.MoveNext())
                {
                    Feature pFeaure = (Feature)pAssetCursor.Current;

                    // The cast expects the asset ID field to hold text. A null value comes through
                    // as null and the feature is skipped.
                    string sAssetId = (string)pFeaure[nAssetIDField];
                    if (string.IsNullOrEmpty(sAssetId) == true)
                        continue;

                    // FirstOrDefault takes the first model pipe with this asset ID, so when
                    // several pipes share the ID only the first one's nodes are checked. This
                    // lookup and the count below each scan the whole Pipes list once per feature.
                    Pipe pPipe = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sAssetId);
                    if (pPipe == null)
                    {
                        continue;
                    }
                    string sFromId = pPipe.FromNodeId;
                    string sToId = pPipe.ToNodeId;

                    // A pipe without both node IDs cannot be compared with others here. Such pipes
                    // are what the disconnected-pipe search reports.
                    if (string.IsNullOrEmpty(sFromId) || string.IsNullOrEmpty(sToId))
                    {
                        continue;
                    }
                    // The count includes the pipe itself and matches both orientations, so any
                    // value above one means another pipe joins the same two nodes. Example: pipe A
                    // runs from N1 to N2 and pipe B runs from N2 to N1. A gives a count of 2, and
                    // so does B.
                    int nFeatureCount = pModelInfo.Pipes.Count<Pipe>(p => (p.FromNodeId == sFromId && p.ToNodeId == sToId) || (p.ToNodeId == sFromId && p.FromNodeId == sToId));
                    if (nFeatureCount > 1)
                    {
                        // Each flagged pipe gets its own message keyed by its asset ID, and
                        // nFeatureCount - 1 gives the number of other pipes. In the A/B example
                        // both pipes are flagged, each with "1 parallel pipe(s)", so one pair
                        // produces two messages.
                        MsgInfo pMsgInfo = new MsgInfo();
                        pMsgInfo.IsValidation = true;
                        pMsgInfo.ValidationCategory = "Asset";
                        pMsgInfo.Table = "Pipe";
                        pMsgInfo.WarningLevel = "1";
                        pMsgInfo.AssetID = sAssetId;
                        pMsgInfo.Field = "Geometry";
                        pMsgInfo.Description = "Potential connectivity issue with " + (nFeatureCount - 1).ToString() + " parallel pipe(s) found.";
                        ServiceModule.ShowMsg(pMsgInfo);

                        // The object ID is kept rather than the asset ID, because the final
                        // selection query filters by object ID.
                        long nObjId = pFeaure.GetObjectID();
                        pObjectIDList.Add(nObjId);
                    }
                }

                // This counts flagged features, so a parallel pair counts as 2. The three branches
                // only choose singular or plural wording.
                int nPipeSplitCount = pObjectIDList.Count;
                if (nPipeSplitCount < 1)
                {
                    ServiceModule.ShowMsg("No parallel pipes have been found.", MessageCategory.Warning);
                    return;
                }
                else if (nPipeSplitCount > 1)
                    ServiceModule.ShowMsg(nPipeSplitCount.ToString() + " parallel pipes have been found.", MessageCategory.Warning);
                else
                    ServiceModule.ShowMsg("1 parallel pipe has been found.", MessageCategory.Warning);

                if (bFix == false)
                {
                    // ClearSelection acts on the whole active map, so selections on other layers
                    // are dropped too. The pipe selection that may have limited the search is
                    // replaced by the results.
                    MapView.Active.Map.ClearSelection();

                    var queryFilter = new ArcGIS.Core.Data.QueryFilter { ObjectIDs = pObjectIDList };
                    pActiveAssetLayer.Select(queryFilter);
                    return;
                }
            }, System.Threading.Tasks.TaskCreationOptions.None);
        }

        /**********************************************************/
        public static async Task SearchSWMMParallelPipeAsync(bool bFix = false)
        {
            // Runs the same search as SearchParallelPipeAsync against the SWMM model's conduits
            // instead of water-model pipes, and its messages name the Conduit table. The same
            // checks, selection fallback and find-only map selection apply.
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find digital twin data.", MessageCategory.Warning);
                return;
            }

            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;

            // Get Active Pipe layer
            var pActiveAssetLayer = AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Warning);
                return;
            }

            // It applies to digital twin only
            if (await GISTools.IsNativeDigitalTwinAsync() == false)
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.Warning);
                return;
            }

            string sPipeIDField = regInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Warning);
                return;
            }

            int nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, sPipeIDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the pipe asset ID field.", MessageCategory.Warning);
                return;
            }

            await QueuedTask.Run(async () =>
            {
                RowCursor pAssetCursor = null;
                Selection pSelection = pActiveAssetLayer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                }

                if (pAssetCursor == null)
                {
                    pAssetCursor = await LayerWrapper.Search(pActiveAssetLayer);
                }

                if (pAssetCursor == null)
                    return;

                List<long> pObjectIDList = new List<long>();
                while (pAssetCursor.MoveNext())
                {
                    Feature pFeaure = (Feature)pAssetCursor.Current;

                    string sAssetId = (string)pFeaure[nAssetIDField];
                    if (string.IsNullOrEmpty(sAssetId) == true)
                        continue;

                    // Conduits are matched by asset ID the same way pipes are in the water search,
                    // and only the first conduit with the ID is used.
                    Conduit pPipe = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sAssetId);
                    if (pPipe == null)
                    {
                        continue;
                    }
                    string sFromId = pPipe.FromNodeId;
                    string sToId = pPipe.ToNodeId;

                    if (string.IsNullOrEmpty(sFromId) || string.IsNullOrEmpty(sToId))
                    {
                       continue;
                    }

                    // A conduit whose end nodes are swapped relative to another still counts as
                    // parallel. Example: C1 runs from J1 to J2 and C2 runs from J2 to J1. Each
                    // gives a count of 2, and both are flagged.
                    int nFeatureCount = pModelInfo.Conduits.Count<Conduit>(p => (p.FromNodeId == sFromId && p.ToNodeId == sToId) || (p.ToNodeId == sFromId && p.FromNodeId == sToId));
                    if (nFeatureCount > 1)
                    {
                        MsgInfo pMsgInfo = new MsgInfo();
                        pMsgInfo.IsValidation = true;
                        pMsgInfo.ValidationCategory = "Asset";
                        pMsgInfo.Table = "Conduit";
                        pMsgInfo.WarningLevel = "1";
                        pMsgInfo.AssetID = sAssetId;
                        pMsgInfo.Field = "Geometry";
                        pMsgInfo.Description = "Potential connectivity issue with " + (nFeatureCount - 1).ToString() + " parallel pipe(s) found.";
                        ServiceModule.ShowMsg(pMsgInfo);

                        long nObjId = pFeaure.GetObjectID();
                        pObjectIDList.Add(nObjId);
                    }
                }

                // This counts flagged conduits, not pairs.
                int nPipeSplitCount = pObjectIDList.Count;
                if (nPipeSplitCount < 1)
                {
                    ServiceModule.ShowMsg("No parallel pipes have been found.", MessageCategory.Warning);
                    return;
                }
                else if (nPipeSplitCount > 1)
                    ServiceModule.ShowMsg(nPipeSplitCount.ToString() + " parallel pipes have been found.", MessageCategory.Warning);
                else
                    ServiceModule.ShowMsg("1 parallel pipe has been found.", MessageCategory.Warning);

                // As in the water search, the flagged conduits replace the map selection only when
                // bFix is false.
                if (bFix == false)
                {
                    MapView.Active.Map.ClearSelection();

                    var queryFilter = new ArcGIS.Core.Data.QueryFilter { ObjectIDs = pObjectIDList };
                    pActiveAssetLayer.Select(queryFilter);
                    return;
                }
            }, System.Threading.Tasks.TaskCreationOptions.None);
        }


        /**********************************************************/
        public static void GISNetworkCleanup(GISNetworkCleanupCmd nCmdIndex, bool bFix = false)
        {
            // Runs the three geometry cleanup commands. It does not do the work itself: after
            // confirmation it hands the work to a progress form's BackgroundWorker. It stops
            // without a message when no asset registration is loaded.
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            if (regInfo == null) return;

            string sMessage = "";
            // sRunIndicator puts "find" or "fix" into the prompt, so the question matches the bFix
            // flag that is passed on to the search.
            string sRunIndicator = bFix == false ? "find" : "fix";
            // A command other than these three leaves sMessage empty, which skips the prompt and
            // goes straight to the progress form.
            switch (nCmdIndex)
            {
                case GISNetworkCleanupCmd.FixIsolatedPipes:
                    sMessage = "This tool will " + sRunIndicator + " the pipes need to be split.  Do you want to continue?";
                    break;
                case GISNetworkCleanupCmd.FixVicinityJunctions:
                    sMessage = "This tool will " + sRunIndicator + " the junctions close to each other.  Do you want to continue?";
                    break;
                case GISNetworkCleanupCmd.FixCrossingPipes:
                    sMessage = "This tool will " + sRunIndicator + " the pipes crossing to each other.  Do you want to continue?";
                    break;
            }

            if (string.IsNullOrEmpty(sMessage) == false)
            {
                System.Windows.Forms.DialogResult pResult = MessageBox.Show(sMessage, "GIS-Network Cleanup", MessageBoxButtons.YesNo);
                if (pResult != DialogResult.Yes)
                    return;
            }

            // The status info carries the command, stored as an int, and the fix flag to the
            // worker. DoWorkGISNetworkCleanup reads them back from it instead of receiving them as
            // arguments.
            var statusInfo = new ProgressStatusInfo("GIS Network Data Cleanup");
            statusInfo.CommendIndex = (int)nCmdIndex;
            statusInfo.ToFix = bFix;

            frmCreateProgressStatus pStatusFrm = new frmCreateProgressStatus();
            // As a BackgroundWorker DoWork handler, DoWorkGISNetworkCleanup runs on a thread-pool
            // thread, not on the UI thread.
            pStatusFrm.BackgroundWorker.DoWork += DoWorkGISNetworkCleanup;
            // If Init returns false, the form is not shown and nothing runs.
            if (pStatusFrm.Init(statusInfo, true) == false)
                return;

            pStatusFrm.Show();
        }

        /**********************************************************/
        private static void DoWorkGISNetworkCleanup(object sender, DoWorkEventArgs e)

        {
            // Reads the status info from the progress form's instance and attaches the worker and
            // its event args to it. It then passes the status info to the search for the chosen
            // command, so a search can reach the worker through it. The asset registration decides
            // between the water and SWMM versions, and a command outside the three does nothing.
            BackgroundWorker pActiveWorker = sender as BackgroundWorker;
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            // If the sender is not a BackgroundWorker, all work is skipped.
            if (pActiveWorker != null)
            {
                // The status info comes from frmCreateProgressStatus.GetInstance(), not from
                // e.Argument. The command and fix flag seen here are therefore whatever that
                // instance holds.
                var statusInfo = frmCreateProgressStatus.GetInstance().StatusInfo;
                statusInfo.Worker = pActiveWorker;
                statusInfo.WorkEventArgs = e;

                if (statusInfo.CommendIndex == (int)GISNetworkCleanupCmd.FixIsolatedPipes)
                {
                    statusInfo.Message = "Searching pipe-splits...";
                    // IsWater picks the water-model search, and any other registration uses the
                    // SWMM search.
                    if (regInfo.IsWater())
                    {
                        var tsk = SearchPipeSplitAsync(statusInfo.ToFix, statusInfo);
                        // The task is polled every 100 ms, with Application.DoEvents processing
                        // pending Windows messages for this thread between polls, so the handler
                        // returns only after the search ends. If the task faults, Wait throws and
                        // the exception leaves DoWork, where BackgroundWorker records it as the
                        // run's error.
                        while (tsk.Wait(100) == false)
                        {
                            System.Windows.Forms.Application.DoEvents();
                        }
                    }
                    else
                    {
                        var tsk = SearchSWMMPipeSplitAsync(statusInfo.ToFix, statusInfo);
                        while (tsk.Wait(100) == false)
                        {
                            System.Windows.Forms.Application.DoEvents();
                        }
                    }
                }
                else if (statusInfo.CommendIndex == (int)GISNetworkCleanupCmd.FixVicinityJunctions)
                {
                    // For vicinity junctions, the same water/SWMM choice and polling wait apply,
                    // with the fix flag taken from the status info.
                    statusInfo.Message = "Searching vicinity junctions...";
                    if (regInfo.IsWater())
                    {
                        var tsk = SearchVicinityJunctionAsync(statusInfo.ToFix, statusInfo);
                        while (tsk.Wait(100) == false)
                        {
                            System.Windows.Forms.Application.DoEvents();
                        }
                    }
                    else
                    {
                        var tsk = SearchSWMMVicinityJunctionAsync(statusInfo.ToFix, statusInfo);
                        while (tsk.Wait(100) == false)
                        {
                            System.Windows.Forms.Application.DoEvents();
                        }
                    }
                }
                else if (statusInfo.CommendIndex == (int)GISNetworkCleanupCmd.FixCrossingPipes)
                {
                    // Crossing pipes is the last command handled here. Any other CommendIndex
                    // value falls through with no search.
                    statusInfo.Message = "Searching intersecting pipes...";
                    if (regInfo.IsWater())
                    {
                        var tsk = SearchCrossingPipeAsync(statusInfo.ToFix, statusInfo);
                        while (tsk.Wait(100) == false)
                        {
                            System.Windows.Forms.Application.DoEvents();
                        }
                    }
                    else
                    {
                        var tsk = SearchSWMMCrossingPipeAsync(statusInfo.ToFix, statusInfo);
                        while (tsk.Wait(100) == false)
                        {
                            System.Windows.Forms.Application.DoEvents();
                        }
                    }
                }
            }
        }

        /**********************************************************/
        public static async Task SearchDisconnetctedPipeAsync(bool bFix = false)
        {
            // Finds water-model pipes that lack an upstream or downstream node, using the same
            // checks, selection fallback and find-only map selection as SearchParallelPipeAsync.
            // Unlike that search, it asks for confirmation after every check has passed and before
            // any layer work, and any answer other than Yes ends it.
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null || pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find digital twin data.", MessageCategory.Warning);
                return;
            }

            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;

            // Get Active Pipe layer
            var pActiveAssetLayer = AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Warning);
                return;
            }

            // It applies to digital twin only
            if (await GISTools.IsNativeDigitalTwinAsync() == false)
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.Warning);
                return;
            }

            string sPipeIDField = regInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Warning);
                return;
            }

            int nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, sPipeIDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the pipe asset ID field.", MessageCategory.Warning);
                return;
            }


            // The prompt comes after the checks, so the user is asked only when the search can
            // actually run.
            System.Windows.Forms.DialogResult pResult = MessageBox.Show("This tool will find all disconnected pipes in the network.  Do you want to continue?", "GIS-Network Cleanup", MessageBoxButtons.YesNo);
            if (pResult != DialogResult.Yes)
                return;

            await QueuedTask.Run(async () =>
            {
                RowCursor pAssetCursor = null;
                Selection pSelection = pActiveAssetLayer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                }

                if (pAssetCursor == null)
                {
                    pAssetCursor = await LayerWrapper.Search(pActiveAssetLayer);
                }

                if (pAssetCursor == null)
                    return;

                List<long> pObjectIDList = new List<long>();
                while (pAssetCursor.MoveNext())
                {
                    Feature pFeaure = (Feature)pAssetCursor.Current;

                    string sAssetId = (string)pFeaure[nAssetIDField];
                    if (string.IsNullOrEmpty(sAssetId) == true)
                        continue;

                    // Only features that match a model pipe by asset ID are tested. A feature with
                    // no model pipe is skipped, not reported.
                    Pipe pPipe = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sAssetId);
                    if (pPipe == null)
                    {
                        continue;
                    }

                    string sFromId = pPipe.FromNodeId;
                    string sToId = pPipe.ToNodeId;

                    // A null or empty node ID counts as missing, and the pipe is flagged if either
                    // end is missing.
                    bool bMissingFromNode = string.IsNullOrEmpty(sFromId);
                    bool bMissingToNode = string.IsNullOrEmpty(sToId);

                    if (bMissingFromNode || bMissingToNode)
                    {
                        // Build reason string
                        string sIssue = "";
                        // The reason names each missing end. A missing from node alone gives
                        // "missing upstream node", a missing to node alone gives "missing
                        // downstream node", and both together give "missing upstream node and
                        // missing downstream node".
                        if (bMissingFromNode) sIssue = "missing upstream node";
                        if (bMissingToNode)
                        {
                            if (sIssue.Length > 0) sIssue += " and ";
                            sIssue += "missing downstream node";
                        }

                        // Each flagged pipe gets one message in the same shape as the parallel
                        // search's messages, with the reason built above as its description.
                        MsgInfo pMsgInfo = new MsgInfo();
                        pMsgInfo.IsValidation = true;
                        pMsgInfo.ValidationCategory = "Asset";
                        pMsgInfo.Table = "Pipe";
                        pMsgInfo.WarningLevel = "1";
                        pMsgInfo.AssetID = sAssetId;
                        pMsgInfo.Field = "Geometry";
                        pMsgInfo.Description = "Potential connectivity issue with " + sIssue + ".";
                        ServiceModule.ShowMsg(pMsgInfo);

                        long nObjId = pFeaure.GetObjectID();
                        pObjectIDList.Add(nObjId);
                    }
                }

                // Here nPipeSplitCount counts disconnected pipes, and the branches only choose the
                // wording.
                int nPipeSplitCount = pObjectIDList.Count;
                if (nPipeSplitCount < 1)
                {
                    ServiceModule.ShowMsg("No disconnected pipes have been found.", MessageCategory.Warning);
                    return;
                }
                else if (nPipeSplitCount > 1)
                    ServiceModule.ShowMsg(nPipeSplitCount.ToString() + " disconnected pipes have been found.", MessageCategory.Warning);
                else
                    ServiceModule.ShowMsg("1 disconnected pipe has been found.", MessageCategory.Warning);

                // On a find run, the disconnected pipes replace the whole map selection, as in the
                // parallel search.
                if (bFix == false)
                {
                    MapView.Active.Map.ClearSelection();

                    var queryFilter = new ArcGIS.Core.Data.QueryFilter { ObjectIDs = pObjectIDList };
                    pActiveAssetLayer.Select(queryFilter);
                    return;
                }
            }, System.Threading.Tasks.TaskCreationOptions.None);
        }

        /**********************************************************/
        public static async Task SearchSWMMDisconnetctedPipeAsync(bool bFix = false)
        {
            // SWMM version of SearchDisconnetctedPipeAsync: conduits that lack an upstream or
            // downstream node are flagged under the Conduit table, after the same checks and the
            // same Yes/No prompt.
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find digital twin data.", MessageCategory.Warning);
                return;
            }

            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;

            // Get Active Pipe layer
            var pActiveAssetLayer = AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Warning);
                return;
            }

            // It applies to digital twin only
            if (await GISTools.IsNativeDigitalTwinAsync() == false)
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.Warning);
                return;
            }

            string sPipeIDField = regInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Warning);
                return;
            }

            int nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, sPipeIDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the pipe asset ID field.", MessageCategory.Warning);
                return;
            }


            System.Windows.Forms.DialogResult pResult = MessageBox.Show("This tool will find all disconnected pipes in the network.  Do you want to continue?", "GIS-Network Cleanup", MessageBoxButtons.YesNo);
            if (pResult != DialogResult.Yes)
                return;

            await QueuedTask.Run(async () =>
            {
                RowCursor pAssetCursor = null;
                Selection pSelection = pActiveAssetLayer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                }

                if (pAssetCursor == null)
                {
                    pAssetCursor = await LayerWrapper.Search(pActiveAssetLayer);
                }

                if (pAssetCursor == null)
                    return;

                List<long> pObjectIDList = new List<long>();
                while (pAssetCursor.MoveNext())
                {
                    Feature pFeaure = (Feature)pAssetCursor.Current;

                    string sAssetId = (string)pFeaure[nAssetIDField];
                    if (string.IsNullOrEmpty(sAssetId) == true)
                        continue;

                    // Conduits are looked up by asset ID, and only the first match is checked.
                    Conduit pPipe = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sAssetId);
                    if (pPipe == null)
                    {
                        continue;
                    }

                    string sFromId = pPipe.FromNodeId;
                    string sToId = pPipe.ToNodeId;

                    bool bMissingFromNode = string.IsNullOrEmpty(sFromId);
                    bool bMissingToNode = string.IsNullOrEmpty(sToId);

                    if (bMissingFromNode || bMissingToNode)
                    {
                        // Build reason string
                        string sIssue = "";
                        // Example: a conduit with a from node but an empty to node is reported as
                        // "Potential connectivity issue with missing downstream node."
                        if (bMissingFromNode) sIssue = "missing upstream node";
                        if (bMissingToNode)
                        {
                            if (sIssue.Length > 0) sIssue += " and ";
                            sIssue += "missing downstream node";
                        }

                        MsgInfo pMsgInfo = new MsgInfo();
                        pMsgInfo.IsValidation = true;
                        pMsgInfo.ValidationCategory = "Asset";
                        pMsgInfo.Table = "Conduit";
                        pMsgInfo.WarningLevel = "1";
                        pMsgInfo.AssetID = sAssetId;
                        pMsgInfo.Field = "Geometry";
                        pMsgInfo.Description = "Potential connectivity issue with " + sIssue + ".";
                        ServiceModule.ShowMsg(pMsgInfo);

                        long nObjId = pFeaure.GetObjectID();
                        pObjectIDList.Add(nObjId);
                    }
                }

                int nPipeSplitCount = pObjectIDList.Count;
                if (nPipeSplitCount < 1)
                {
                    ServiceModule.ShowMsg("No disconnected pipes have been found.", MessageCategory.Warning);
                    return;
                }
                else if (nPipeSplitCount > 1)
                    ServiceModule.ShowMsg(nPipeSplitCount.ToString() + " disconnected pipes have been found.", MessageCategory.Warning);
                else
                    ServiceModule.ShowMsg("1 disconnected pipe has been found.", MessageCategory.Warning);

                // On a find run only, the map selection is cleared and the flagged conduits are
                // selected.
                if (bFix == false)
                {
                    MapView.Active.Map.ClearSelection();

                    var queryFilter = new ArcGIS.Core.Data.QueryFilter { ObjectIDs = pObjectIDList };
                    pActiveAssetLayer.Select(queryFilter);
                    return;
                }
            }, System.Threading.Tasks.TaskCreationOptions.None);
        }
        #endregion
    }
}
