/*
 * Adds network checks to the partial ModelModule that compare pipe-layer features with the loaded
 * model, either the water model's Pipes or the SWMM model's Conduits. Each Search method first
 * checks that model data, the pipe layer, a native digital twin geodatabase and the pipe asset ID
 * field are all present. It then runs on the QueuedTask, walks the selected features (or the whole
 * layer when nothing is selected) and matches each feature to a model link by asset ID. The
 * parallel search flags links whose two end nodes are shared with another link; the disconnected
 * search flags links with an empty end node. Each flagged feature produces a validation message,
 * and when bFix is false the flagged features become the map selection. GISNetworkCleanup confirms
 * with the user and starts a progress form whose background worker, DoWorkGISNetworkCleanup, runs
 * the split, vicinity or crossing search picked by the command index.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Exceptions;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using CyneTra.Core.Fittings;
using CyneTra.Core.Materials;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System.Text.Json;
using CyneTra.Application;
using Node = CyneTra.Core.Water.Node;
using System.ComponentModel;
using ArcGIS.Core.CIM;
using TelraTec.Model;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        /// <summary>
        /// Reports water pipes that connect the same pair of nodes as at least one other pipe, in
        /// either direction, and selects them on the pipe layer when bFix is false. When bFix is
        /// true, the messages are still shown but the selection is left as it was.
        /// </summary>
        public static async Task SearchParallelPipeAsync(bool bFix = false)
        {
            // The model must hold at least one pipe; otherwise the method warns and stops before
            // the layer is touched, because each feature is later matched against this Pipes list.
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null || pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find digital twin data.", MessageCategory.Warning);
                return;
            }

            // regInfo supplies the name of the layer field that holds the asset ID; that ID is the
            // only link between a GIS feature and a model pipe.
            AssetRegInfo? regInfo = AssetService.GetInstance().AssetRegInfo;
            FeatureLayer? pActiveAssetLayer = CyneTra.AssetModule.AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Warning);
                return;
            }
            // Each guard shows a single warning and returns, so at most one reason is reported per
            // run.
            if (!await GISTools.IsNativeDigitalTwinAsync())
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.Warning);
                return;
            }

            string sPipeIDField = regInfo.GetPipeAssetIDField() ?? "";
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Warning);
                return;
            }
            // A negative index means the field is absent from the layer; a valid index is used
            // below to read each feature's asset ID by position.
            int nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, sPipeIDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the pipe asset ID field.", MessageCategory.Warning);
                return;
            }

            // Layer selection, cursors and Select are ArcGIS Pro calls that must run on the
            // QueuedTask thread, so all feature access happens inside this lambda.
            await QueuedTask.Run(async () =>
            {
                RowCursor? pAssetCursor = null;
                // A non-empty selection limits the check to the selected features. If it is empty,
                // or the selection search gives no cursor, the whole layer is searched instead.
                ArcGIS.Core.Data.Selection? pSelection = pActiveAssetLayer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                }
                if (pAssetCursor == null)
                {
                    pAssetCursor = await LayerWrapper.Search(pActiveAssetLayer);
                }
                // With no cursor at all, the method ends without any message.
                if (pAssetCursor == null) return;

                List<long> pObjectIDList = new List<long>();
                while (pAssetCursor.MoveNext())
                {
                    Feature? pFeaure = (Feature)pAssetCursor.Current;
                    // The field value is cast straight to string. Features with a null or empty ID
                    // have no model counterpart and are skipped.
                    string? sAssetId = (string)pFeaure[nAssetIDField];
                    if (string.IsNullOrEmpty(sAssetId))
                    {
                        continue;
                    }
                    // This is a linear scan per feature, so the total work is features times
                    // pipes. If several pipes share an asset ID, only the first one is used.
                    Pipe? pPipe = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sAssetId);
                    if (pPipe == null)
                    {
                        continue;
                    }
                    string sFromId = pPipe.FromNodeId;
                    string sToId = pPipe.ToNodeId;
                    // A pipe with a missing end node cannot be compared by node pair. Such pipes
                    // are what the disconnected-pipe search reports.
                    if (string.IsNullOrEmpty(sFromId) || string.IsNullOrEmpty(sToId))
                    {
                        continue;
                    }
                    // The count includes the current pipe itself. For example, pipe A runs N1→N2
                    // and pipe B runs N2→N1: both match for A, giving 2, and the message reports 2
                    // − 1 = 1 parallel pipe.
                    int nFeatureCount = pModelInfo.Pipes.Count(p => (p.FromNodeId == sFromId && p.ToNodeId == sToId) ||
                         (p.ToNodeId == sFromId && p.FromNodeId == sToId));
                    // Each member of a parallel group is flagged on its own, so a pair of parallel
                    // pipes yields two messages and two object IDs when both are in the cursor.
                    if (nFeatureCount > 1)
                    {
                        MsgInfo? pMsgInfo = new MsgInfo();
                        pMsgInfo.IsValidation = true;
                        pMsgInfo.ValidationCategory = "Asset";
                        pMsgInfo.Table = "Pipe";
                        pMsgInfo.WarningLevel = "1";
                        pMsgInfo.AssetID = sAssetId;
                        pMsgInfo.Field = "Geometry";
                        pMsgInfo.Description = "Potential connectivity issue with " + (nFeatureCount - 1) + " parallel pipe(s) found.";
                        ServiceModule.ShowMsg(pMsgInfo);
                        // The object ID, not the asset ID, is kept, because the layer selection
                        // below is built from object IDs.
                        long nObjId = pFeaure.GetObjectID();
                        pObjectIDList.Add(nObjId);
                    }
                }

                // This counts flagged features, not distinct node pairs. Three pipes between the
                // same two nodes give 3.
                int nPipeSplitCount = pObjectIDList.Count;
                if (nPipeSplitCount < 1)
                {
                    ServiceModule.ShowMsg("No parallel pipes have been found.", MessageCategory.Warning);
                    return;
                }
                // Singular and plural wording are handled separately, so the summary reads "1
                // parallel pipe" or "N parallel pipes".
                if (nPipeSplitCount > 1)
                    ServiceModule.ShowMsg(nPipeSplitCount + " parallel pipes have been found.", MessageCategory.Warning);
                else
                    ServiceModule.ShowMsg("1 parallel pipe has been found.", MessageCategory.Warning);

                // The map's whole selection is cleared first so that only flagged features stay
                // selected. The layer is then selected by the collected object IDs.
                if (!bFix)
                {
                    MapView.Active.Map.ClearSelection();
                    QueryFilter queryFilter = new QueryFilter { ObjectIDs = pObjectIDList };
                    pActiveAssetLayer.Select(queryFilter);
                    return;
                }
            });
        }

        /// <summary>
        /// Same parallel-link check as the water version, but it reads the SWMM model's Conduits
        /// and reports each finding against the "Conduit" table. Direction is still ignored when
        /// node pairs are compared.
        /// </summary>
        public static async Task SearchSWMMParallelPipeAsync(bool bFix = false)
        {
            // The SWMM model must hold at least one conduit; otherwise the method warns and stops
            // before the layer is read.
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find digital twin data.", MessageCategory.Warning);
                return;
            }

            AssetRegInfo? regInfo = AssetService.GetInstance().AssetRegInfo;
            FeatureLayer? pActiveAssetLayer = CyneTra.AssetModule.AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Warning);
                return;
            }
            if (!await GISTools.IsNativeDigitalTwinAsync())
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.Warning);
                return;
            }

            string sPipeIDField = regInfo.GetPipeAssetIDField() ?? "";
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Warning);
                return;
            }
            // The asset ID field index is resolved once here and then reused for every feature
            // read inside the QueuedTask.
            int nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, sPipeIDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the pipe asset ID field.", MessageCategory.Warning);
                return;
            }

            // Layer and cursor calls must run on the QueuedTask thread, as in the water version.
            await QueuedTask.Run(async () =>
            {
                RowCursor? pAssetCursor = null;
                // The selected features are searched when there are any; otherwise the cursor
                // falls back to the whole layer.
                ArcGIS.Core.Data.Selection? pSelection = pActiveAssetLayer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                }
                if (pAssetCursor == null)
                {
                    pAssetCursor = await LayerWrapper.Search(pActiveAssetLayer);
                }
                if (pAssetCursor == null) return;

                List<long> pObjectIDList = new List<long>();
                while (pAssetCursor.MoveNext())
                {
                    Feature? pFeaure = (Feature)pAssetCursor.Current;
                    // Features with an empty asset ID cannot be matched to a conduit and are
                    // skipped.
                    string? sAssetId = (string)pFeaure[nAssetIDField];
                    if (string.IsNullOrEmpty(sAssetId))
                    {
                        continue;
                    }
                    // The first conduit whose AssetId matches is used, and a feature with no
                    // matching conduit is ignored.
                    Conduit? pPipe = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sAssetId);
                    if (pPipe == null)
                    {
                        continue;
                    }
                    string sFromId = pPipe.FromNodeId;
                    string sToId = pPipe.ToNodeId;
                    // Conduits missing an end node are left to the SWMM disconnected search.
                    if (string.IsNullOrEmpty(sFromId) || string.IsNullOrEmpty(sToId))
                    {
                        continue;
                    }
                    // Matches in both orientations and includes the conduit itself, so any value
                    // above 1 means at least one parallel conduit. Two conduits between the same
                    // node pair give a count of 2 and report 1.
                    int nFeatureCount = pModelInfo.Conduits.Count(p => (p.FromNodeId == sFromId && p.ToNodeId == sToId) ||
                         (p.ToNodeId == sFromId && p.FromNodeId == sToId));
                    if (nFeatureCount > 1)
                    {
                        MsgInfo? pMsgInfo = new MsgInfo();
                        pMsgInfo.IsValidation = true;
                        pMsgInfo.ValidationCategory = "Asset";
                        pMsgInfo.Table = "Conduit";
                        pMsgInfo.WarningLevel = "1";
                        pMsgInfo.AssetID = sAssetId;
                        pMsgInfo.Field = "Geometry";
                        pMsgInfo.Description = "Potential connectivity issue with " + (nFeatureCount - 1) + " parallel pipe(s) found.";
                        ServiceModule.ShowMsg(pMsgInfo);
                        long nObjId = pFeaure.GetObjectID();
                        pObjectIDList.Add(nObjId);
                    }
                }

                // Counts flagged features. When it is zero, a warning is shown and the selection
                // is not touched.
                int nPipeSplitCount = pObjectIDList.Count;
                if (nPipeSplitCount < 1)
                {
                    ServiceModule.ShowMsg("No parallel pipes have been found.", MessageCategory.Warning);
                    return;
                }
                if (nPipeSplitCount > 1)
                    ServiceModule.ShowMsg(nPipeSplitCount + " parallel pipes have been found.", MessageCategory.Warning);
                else
                    ServiceModule.ShowMsg("1 parallel pipe has been found.", MessageCategory.Warning);

                // Only when bFix is false is the map selection replaced with the flagged conduits'
                // features.
                if (!bFix)
                {
                    MapView.Active.Map.ClearSelection();
                    QueryFilter queryFilter = new QueryFilter { ObjectIDs = pObjectIDList };
                    pActiveAssetLayer.Select(queryFilter);
                    return;
                }
            });
        }

        /// <summary>
        /// Entry point for the long-running cleanup commands. It confirms with the user, then hands
        /// the command and fix flag to a progress form that runs DoWorkGISNetworkCleanup on a
        /// background worker.
        /// </summary>
        public static void GISNetworkCleanup(GISNetworkCleanupCmd nCmdIndex, bool bFix = false)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            // Without asset registration the method returns with no message, and no prompt or form
            // is shown.
            if (pRegInfo == null) return;

            string sFirstMsg = "";
            string sWord = "";
            // bFix only changes the verb in the prompt here; it is also carried to the worker
            // through ToFix.
            if (!bFix)
                sWord = "find";
            else
                sWord = "fix";

            // A command value not listed here leaves sFirstMsg empty. The prompt is then skipped,
            // but the progress form still starts.
            switch (nCmdIndex)
            {
                case GISNetworkCleanupCmd.PipeSplitSearch:
                    sFirstMsg = "This tool will " + sWord + " the pipes need to be split.  Do you want to continue?";
                    break;
                case GISNetworkCleanupCmd.JunctionVicinitySearch:
                    sFirstMsg = "This tool will " + sWord + " the junctions close to each other.  Do you want to continue?";
                    break;
                case GISNetworkCleanupCmd.PipeCrossingSearch:
                    sFirstMsg = "This tool will " + sWord + " the pipes crossing to each other.  Do you want to continue?";
                    break;
            }
            if (!String.IsNullOrEmpty(sFirstMsg))
            {
                // A modal Yes/No box; any answer other than Yes cancels before a worker is
                // created.
                System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(sFirstMsg, "GIS-Network Cleanup",
                                System.Windows.Forms.MessageBoxButtons.YesNo);
                if (result != System.Windows.Forms.DialogResult.Yes)
                    return;
            }

            // The command index and fix flag travel to the worker through this object. The worker
            // reads them back from frmCreateProgressStatus.GetInstance().StatusInfo rather than
            // from the event arguments.
            ProgressStatusInfo? pStatuInfo = new ProgressStatusInfo("GIS Network Data Cleanup");
            pStatuInfo.CommendIndex = (int)nCmdIndex;
            pStatuInfo.ToFix = bFix;

            frmCreateProgressStatus? pProgressStatusForm = new frmCreateProgressStatus();
            // The DoWork handler is attached before Init and Show, so it is in place whenever the
            // form starts the worker.
            pProgressStatusForm.BackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(DoWorkGISNetworkCleanup);
            // When Init reports failure, the form is never shown.
            if (!pProgressStatusForm.Init(pStatuInfo, true))
                return;
            pProgressStatusForm.Show();
        }

        /// <summary>
        /// Runs on the background worker. It stores the worker and its event arguments in the
        /// shared status info, so the search methods that receive that object can reach them. It
        /// then blocks until the search for the chosen command has finished.
        /// </summary>
        static void DoWorkGISNetworkCleanup(object? sender, System.ComponentModel.DoWorkEventArgs e)
        {
            System.ComponentModel.BackgroundWorker? pBackgroundWorker = sender as System.ComponentModel.BackgroundWorker;
            // pRegInfo decides below whether the water or the SWMM version of each search runs.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            // If the sender is not a BackgroundWorker, nothing runs.
            if (pBackgroundWorker != null)
            {
                ProgressStatusInfo? pProgressStatusInfo = frmCreateProgressStatus.GetInstance().StatusInfo;
                pProgressStatusInfo.Worker = pBackgroundWorker;
                pProgressStatusInfo.WorkEventArgs = e;
                // CommendIndex is stored as an int, so each branch compares it with the enum value
                // cast to int. An unmatched value runs no search.
                if (pProgressStatusInfo.CommendIndex == (int)GISNetworkCleanupCmd.PipeSplitSearch)
                {
                    pProgressStatusInfo.Message = "Searching pipe-splits...";
                    // IsWater selects the water-model search; every other network type goes to the
                    // SWMM search.
                    if (pRegInfo.IsWater())
                    {
                        System.Threading.Tasks.Task task = SearchPipeSplitAsync(pProgressStatusInfo.ToFix, pProgressStatusInfo);
                        // Wait(100) returns false while the task is still running, so the loop
                        // polls every 100 ms and calls DoEvents between waits. DoWork therefore
                        // does not return until the search completes.
                        while (!task.Wait(100))
                        {
                            System.Windows.Forms.Application.DoEvents();
                        }
                    }
                    else
                    {
                        System.Threading.Tasks.Task task = SearchSWMMPipeSplitAsync(pProgressStatusInfo.ToFix, pProgressStatusInfo);
                        while (!task.Wait(100))
                        {
                            System.Windows.Forms.Application.DoEvents();
                        }
                    }
                }
                else if (pProgressStatusInfo.CommendIndex == (int)GISNetworkCleanupCmd.JunctionVicinitySearch)
                {
                    // The progress message is set before the search starts, so the form shows what
                    // is running for its whole duration.
                    pProgressStatusInfo.Message = "Searching vicinity junctions...";
                    if (pRegInfo.IsWater())
                    {
                        // The water vicinity search gets the fix flag and the shared status info,
                        // and is then waited on like the split search.
                        System.Threading.Tasks.Task task = SearchVicinityJunctionAsync(pProgressStatusInfo.ToFix, pProgressStatusInfo);
                        while (!task.Wait(100))
                        {
                            System.Windows.Forms.Application.DoEvents();
                        }
                    }
                    else
                    {
                        // The SWMM vicinity search is awaited with the same 100 ms polling loop.
                        System.Threading.Tasks.Task task = SearchSWMMVicinityJunctionAsync(pProgressStatusInfo.ToFix, pProgressStatusInfo);
                        while (!task.Wait(100))
                        {
                            System.Windows.Forms.Application.DoEvents();
                        }
                    }
                }
                else if (pProgressStatusInfo.CommendIndex == (int)GISNetworkCleanupCmd.PipeCrossingSearch)
                {
                    // The crossing search follows the same pattern: set the message, pick water or
                    // SWMM, then poll until done.
                    pProgressStatusInfo.Message = "Searching intersecting pipes...";
                    if (pRegInfo.IsWater())
                    {
                        System.Threading.Tasks.Task task = SearchCrossingPipeAsync(pProgressStatusInfo.ToFix, pProgressStatusInfo);
                        while (!task.Wait(100))
                        {
                            System.Windows.Forms.Application.DoEvents();
                        }
                    }
                    else
                    {
                        // The SWMM crossing search blocks the worker until it completes.
                        System.Threading.Tasks.Task task = SearchSWMMCrossingPipeAsync(pProgressStatusInfo.ToFix, pProgressStatusInfo);
                        while (!task.Wait(100))
                        {
                            System.Windows.Forms.Application.DoEvents();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports water pipes whose model entry lacks a from node, a to node or both, and selects
        /// them when bFix is false. Unlike the parallel search, it asks for confirmation first.
        /// </summary>
        public static async Task SearchDisconnetctedPipeAsync(bool bFix = false)
        {
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            // Without at least one model pipe there is nothing to match features against, so the
            // method warns and returns.
            if (pModelInfo == null || pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find digital twin data.", MessageCategory.Warning);
                return;
            }

            AssetRegInfo? regInfo = AssetService.GetInstance().AssetRegInfo;
            FeatureLayer? pActiveAssetLayer = CyneTra.AssetModule.AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Warning);
                return;
            }
            // The native digital twin check comes after the layer check, so a missing layer is
            // reported first.
            if (!await GISTools.IsNativeDigitalTwinAsync())
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.Warning);
                return;
            }

            string sPipeIDField = regInfo.GetPipeAssetIDField() ?? "";
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Warning);
                return;
            }
            // The field index is later used to read asset IDs by position from each cursor row.
            int nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, sPipeIDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the pipe asset ID field.", MessageCategory.Warning);
                return;
            }
            // The prompt appears only after every precondition has passed, so the user is never
            // asked to run a tool that cannot run.
            System.Windows.Forms.DialogResult pResult = System.Windows.Forms.MessageBox.Show("This tool will find "
                    + "all disconnected pipes in the network.  Do you want to continue?", "GIS-Network Cleanup",
                    System.Windows.Forms.MessageBoxButtons.YesNo);
            if (pResult != System.Windows.Forms.DialogResult.Yes)
                return;

            // All layer, cursor and selection work happens on the QueuedTask thread.
            await QueuedTask.Run(async () =>
            {
                RowCursor? pAssetCursor = null;
                // Only selected features are examined when a selection exists; otherwise the whole
                // pipe layer is examined.
                ArcGIS.Core.Data.Selection? pSelection = pActiveAssetLayer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                }
                if (pAssetCursor == null)
                {
                    pAssetCursor = await LayerWrapper.Search(pActiveAssetLayer);
                }
                // No cursor means the method ends silently.
                if (pAssetCursor == null) return;

                List<long> pObjectIDList = new List<long>();
                while (pAssetCursor.MoveNext())
                {
                    Feature? pFeaure = (Feature)pAssetCursor.Current;
                    string? sAssetId = (string)pFeaure[nAssetIDField];
                    if (string.IsNullOrEmpty(sAssetId))
                    {
                        continue;
                    }
                    // A feature with no model pipe of the same asset ID is not counted as
                    // disconnected; it is simply skipped.
                    Pipe? pPipe = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sAssetId);
                    if (pPipe == null)
                    {
                        continue;
                    }
                    string sFromId = pPipe.FromNodeId;
                    string sToId = pPipe.ToNodeId;
                    bool bMissingFromNode = string.IsNullOrEmpty(sFromId);
                    bool bMissingToNode = string.IsNullOrEmpty(sToId);
                    // Both ends are checked on their own, and the description names whichever are
                    // missing.
                    if (bMissingFromNode || bMissingToNode)
                    {
                        string sIssue = "";
                        if (bMissingFromNode)
                            sIssue = "missing upstream node";
                        if (bMissingToNode)
                        {
                            // When both ends are missing, the parts are joined, giving "missing
                            // upstream node and missing downstream node".
                            if (sIssue.Length > 0)
                                sIssue += " and ";
                            sIssue += "missing downstream node";
                        }
                        MsgInfo? pMsgInfo = new MsgInfo();
                        pMsgInfo.IsValidation = true;
                        pMsgInfo.ValidationCategory = "Asset";
                        pMsgInfo.Table = "Pipe";
                        pMsgInfo.WarningLevel = "1";
                        pMsgInfo.AssetID = sAssetId;
                        pMsgInfo.Field = "Geometry";
                        // For example, a pipe with only an empty to node is described as
                        // "Potential connectivity issue with missing downstream node."
                        pMsgInfo.Description = "Potential connectivity issue with " + sIssue + ".";
                        ServiceModule.ShowMsg(pMsgInfo);
                        // The object ID is collected for the final layer selection.
                        long nObjId = pFeaure.GetObjectID();
                        pObjectIDList.Add(nObjId);
                    }
                }

                // Number of flagged features; zero ends with a warning and leaves the selection
                // unchanged.
                int nPipeSplitCount = pObjectIDList.Count;
                if (nPipeSplitCount < 1)
                {
                    ServiceModule.ShowMsg("No disconnected pipes have been found.", MessageCategory.Warning);
                    return;
                }
                // The summary is worded in singular or plural form to match the count.
                if (nPipeSplitCount > 1)
                    ServiceModule.ShowMsg(nPipeSplitCount + " disconnected pipes have been found.", MessageCategory.Warning);
                else
                    ServiceModule.ShowMsg("1 disconnected pipe has been found.", MessageCategory.Warning);

                // Clears every selection in the active map, then selects only the disconnected
                // pipes on the pipe layer.
                if (!bFix)
                {
                    MapView.Active.Map.ClearSelection();
                    QueryFilter queryFilter = new QueryFilter { ObjectIDs = pObjectIDList };
                    pActiveAssetLayer.Select(queryFilter);
                    return;
                }
            });
        }

        /// <summary>
        /// SWMM counterpart of the disconnected search. It reads Conduits, reports against the
        /// "Conduit" table and uses the same confirmation prompt.
        /// </summary>
        public static async Task SearchSWMMDisconnetctedPipeAsync(bool bFix = false)
        {
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            // The SWMM model must hold at least one conduit; otherwise the method warns and
            // returns.
            if (pModelInfo == null || pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find digital twin data.", MessageCategory.Warning);
                return;
            }

            AssetRegInfo? regInfo = AssetService.GetInstance().AssetRegInfo;
            FeatureLayer? pActiveAssetLayer = CyneTra.AssetModule.AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Warning);
                return;
            }
            // Like the water version, the tool runs only against a native digital twin
            // geodatabase.
            if (!await GISTools.IsNativeDigitalTwinAsync())
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.Warning);
                return;
            }

            string sPipeIDField = regInfo.GetPipeAssetIDField() ?? "";
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Warning);
                return;
            }
            // A negative index means the asset ID field is not on the pipe layer.
            int nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, sPipeIDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the pipe asset ID field.", MessageCategory.Warning);
                return;
            }
            // The confirmation comes after all checks; any answer other than Yes stops the tool.
            System.Windows.Forms.DialogResult pResult = System.Windows.Forms.MessageBox.Show("This tool will find "
                    + "all disconnected pipes in the network.  Do you want to continue?", "GIS-Network Cleanup",
                    System.Windows.Forms.MessageBoxButtons.YesNo);
            if (pResult != System.Windows.Forms.DialogResult.Yes)
                return;

            // Feature access and selection happen on the QueuedTask thread.
            await QueuedTask.Run(async () =>
            {
                RowCursor? pAssetCursor = null;
                // The current selection narrows the search; without one, every feature in the
                // layer is read.
                ArcGIS.Core.Data.Selection? pSelection = pActiveAssetLayer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                }
                if (pAssetCursor == null)
                {
                    pAssetCursor = await LayerWrapper.Search(pActiveAssetLayer);
                }
                if (pAssetCursor == null) return;

                List<long> pObjectIDList = new List<long>();
                while (pAssetCursor.MoveNext())
                {
                    Feature? pFeaure = (Feature)pAssetCursor.Current;
                    string? sAssetId = (string)pFeaure[nAssetIDField];
                    if (string.IsNullOrEmpty(sAssetId))
                    {
                        continue;
                    }
                    // Only the first conduit with a matching AssetId is considered.
                    Conduit? pPipe = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sAssetId);
                    if (pPipe == null)
                    {
                        continue;
                    }
                    string sFromId = pPipe.FromNodeId;
                    string sToId = pPipe.ToNodeId;
                    bool bMissingFromNode = string.IsNullOrEmpty(sFromId);
                    bool bMissingToNode = string.IsNullOrEmpty(sToId);
                    // A conduit is flagged when either end node ID is null or empty.
                    if (bMissingFromNode || bMissingToNode)
                    {
                        string sIssue = "";
                        if (bMissingFromNode)
                            sIssue = "missing upstream node";
                        if (bMissingToNode)
                        {
                            // The separator is added only when the upstream issue was already
                            // written, so a single issue has no stray " and ".
                            if (sIssue.Length > 0)
                                sIssue += " and ";
                            sIssue += "missing downstream node";
                        }
                        MsgInfo? pMsgInfo = new MsgInfo();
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

                // Flagged conduit features are counted; a count of zero produces a warning and no
                // selection.
                int nPipeSplitCount = pObjectIDList.Count;
                if (nPipeSplitCount < 1)
                {
                    ServiceModule.ShowMsg("No disconnected pipes have been found.", MessageCategory.Warning);
                    return;
                }
                if (nPipeSplitCount > 1)
                    ServiceModule.ShowMsg(nPipeSplitCount + " disconnected pipes have been found.", MessageCategory.Warning);
                else
                    ServiceModule.ShowMsg("1 disconnected pipe has been found.", MessageCategory.Warning);

                // With bFix false, the map selection is replaced by the flagged conduits. With
                // bFix true, only the messages remain.
                if (!bFix)
                {
                    MapView.Active.Map.ClearSelection();
                    QueryFilter queryFilter = new QueryFilter { ObjectIDs = pObjectIDList };
                    pActiveAssetLayer.Select(queryFilter);
                    return;
                }
            });
        }
    }
}
