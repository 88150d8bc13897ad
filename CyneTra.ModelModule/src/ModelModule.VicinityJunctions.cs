/*
 * Finds junctions that lie within a merge distance of another junction they are not piped to, for
 * either the SWMM model or the water model held by ModelService, and in fix mode merges each such
 * neighbor into the junction being scanned. Both search methods first check the model, the layers
 * and the ID fields, then walk the selected junction features (or all of them) on a QueuedTask.
 * For each junction they build a where clause that leaves out the junction itself and its
 * pipe-connected neighbors, and run a buffered spatial search on the junction layer. Found
 * neighbors are reported per junction. In fix mode their pipes are re-pointed to the kept
 * junction, their model junction is removed and their feature is deleted, and the water variant
 * also folds in demands through the MergeDemand and InserteDemand helpers. At the end the flagged
 * junctions are selected on the map, or in fix mode the scenario data is saved and the edit is
 * logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Data;

using Prism.Modularity;

using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Common;
using CyneTra.AssetModule;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
	{
        /// <summary>
        /// Scans junction features of the SWMM model for unconnected junctions within the search
        /// distance. With bFix set, it merges each found neighbor into the scanned junction: it
        /// copies a missing elevation and max depth, re-points the neighbor's conduits, deletes the
        /// neighbor feature and removes its model junction. pStatusInfo, when given, receives
        /// progress and can cancel the scan. Each early return shows a warning and leaves the model
        /// and layers unchanged.
        /// </summary>
        public static async Task SearchSWMMVicinityJunctionAsync(bool bFix = false, ProgressStatusInfo pStatusInfo = null)
        {
            // The SWMM model comes from ModelService.SWMMModelInfo, and its conduits are checked
            // first because both the neighbor exclusion and the re-pointing read conduit
            // endpoints.
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find digital twin data.", MessageCategory.Warning);
                return;
            }
            if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find junction data.", MessageCategory.Warning);
                return;
            }

            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;

            // Get pipe asset ID field.
            FeatureLayer pActiveAssetLayer = AssetModule.AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Warning);
                return;
            }
            if (!(await GISTools.IsNativeDigitalTwinAsync()))
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.Warning);
                return;
            }

            // Both the pipe ID field name and its index on the pipe layer must resolve, otherwise
            // the tool stops before any search.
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

            // Get junction asset ID field.
            int nJntAssetType = regInfo.IsWater() ? 0 : 0;
            // Asset type 0 is passed whichever way IsWater answers, so the junction layer and its
            // ID field mapping both come from that entry.
            FeatureLayer pJunctionAssetLayer = AssetModule.AssetModule.GetAssetLayer(nJntAssetType);
            if (pJunctionAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the junction layer.", MessageCategory.Warning);
                return;
            }
            string sJunctionIDField = regInfo.LayerMappingInfo(nJntAssetType).IDField;
            if (string.IsNullOrEmpty(sJunctionIDField))
            {
                ServiceModule.ShowMsg("Junction ID field is empty.", MessageCategory.Warning);
                return;
            }
            // The field index is used to read each feature's asset ID, while the field name
            // sJunctionIDField is what goes into the where clauses.
            int nJunctionIDField = await LayerWrapper.FindFieldAsync(pJunctionAssetLayer, sJunctionIDField);
            if (nJunctionIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the junction asset ID field.", MessageCategory.Warning);
                return;
            }

            // The registry's merge distance is the buffer radius around each junction, in the
            // units of the junction geometry; zero or negative settings fall back to 0.1 rather
            // than buffering by a non-positive radius.
            double rSearchDist = regInfo.EditMergeDist;
            if (rSearchDist <= 0)
                rSearchDist = 0.1;

            // nTotal and nCounter drive the progress percentage; pObjectIDList collects the object
            // IDs of scanned junctions that had at least one match, and feeds both the summary
            // count and the map selection.
            int nTotal = 0;
            int nCounter = 0;
            List<long> pObjectIDList = new List<long>();

            // Layer selection?
            await QueuedTask.Run(async () => {
                RowCursor pAssetCursor = null;
                Selection pSelection = pJunctionAssetLayer.GetSelection();
                // A non-empty selection on the junction layer limits the scan to those features.
                // Otherwise, or if the selection search gives no cursor, the whole layer is
                // scanned and nTotal becomes the layer's feature count.
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                    nTotal = (int)pSelection.GetCount();
                }
                if (pAssetCursor == null)
                {
                    pAssetCursor = await LayerWrapper.Search(pJunctionAssetLayer);
                    nTotal = (int)(await LayerWrapper.GetCount(pJunctionAssetLayer));
                }
                // Without any cursor the work ends silently, before any summary message.
                if (pAssetCursor == null)
                    return;

                FeatureClass featureClass = bFix ? pActiveAssetLayer.GetFeatureClass() : null;
                long nObjectID;
                string sAssetId;
                Feature pFeaure;
                while (pAssetCursor.MoveNext())
                {
                    // Progress is reported only when there is a status object and a known total.
                    // Example: with nTotal 8, the fourth feature has nCounter 3 and gives
                    // (100*3)/8 = 37 by integer division. Cancelling sets Cancel and leaves the
                    // loop, after which the summary and the selection or save steps still run for
                    // what was done.
                    if (pStatusInfo != null && nTotal > 0)
                    {
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            break;
                        }
                        int percentComplete = (100 * nCounter) / nTotal;
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            // Only update if % is higher
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }
                        nCounter++;
                    }
                    pFeaure = (Feature)pAssetCursor.Current;
                    // Features without an asset ID cannot be matched to a model junction and are
                    // skipped.
                    sAssetId = GetFeatureAssetID(pFeaure, nJunctionIDField);
                    if (string.IsNullOrEmpty(sAssetId))
                        continue;

                    nObjectID = pFeaure.GetObjectID();
                    // Skips a feature whose object ID is already among the flagged junctions.
                    if (pObjectIDList.Contains(nObjectID))
                        continue;

                    // Get Asset ID
                    CyneTra.Core.SWMM.Junction pJunction = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sAssetId);
                    if (pJunction == null)
                        continue;

                    // The where clause leaves out the junction itself and every junction at the
                    // other end of one of its conduits, so only near but unpiped junctions match.
                    // Example: J1 with conduits to J2 and J3 gives ID<>'J1' and ID<>'J2' and
                    // ID<>'J3', where ID is the mapped field. Quotes are doubled, so A'1 becomes
                    // 'A''1'.
                    string sFilter = sJunctionIDField + "<>'" + sAssetId.Replace("'", "''") + "'";
                    List<Conduit> pPipes  = pModelInfo.Conduits.FindAll(p => p.FromNodeId == sAssetId || p.ToNodeId == sAssetId);
                    if (pPipes != null && pPipes.Count > 0)
                    {
                        foreach (Conduit pPipe in pPipes)
                        {
                            // The other end is whichever node of the conduit is not this junction;
                            // a null node ID becomes an empty literal instead of reaching Replace.
                            string sOtherJunctionID = "";
                            if (pPipe.FromNodeId == sAssetId)
                                sOtherJunctionID = pPipe.ToNodeId;
                            else
                                sOtherJunctionID = pPipe.FromNodeId;
                            sFilter += " and " + sJunctionIDField + "<>'" + (sOtherJunctionID ?? "").Replace("'", "''") + "'";
                        }
                    }

                    // The buffer is built around the scanned feature's own shape, and the search
                    // returns junction features that intersect it and also pass the where clause.
                    Geometry pJunctionGeo = pFeaure.GetShape();
                    Geometry pJunctionBuffer = GeometryEngine.Instance.Buffer(pJunctionGeo, rSearchDist);
                    RowCursor pJunctionCursor = await LayerWrapper.Search(pJunctionAssetLayer, pJunctionBuffer, sFilter, SpatialRelationship.Intersects);

                    // A search that yields no cursor skips this junction without flagging it.
                    if (pJunctionCursor == null)
                        continue;
                    // In report mode every match is counted. In fix mode only neighbors that were
                    // actually merged are counted, because each continue below skips the
                    // increment.
                    int nFeatureCount = 0;
                    while (pJunctionCursor.MoveNext())
                    {
                        Feature pJunctionFeaure = (Feature)pJunctionCursor.Current;
                        if (bFix)
                        {
                            // The neighbor's ID is cast straight to string from the field value;
                            // an empty ID, or one with no model junction, leaves that neighbor
                            // untouched and uncounted.
                            string sOtherJunctionID = (string)pJunctionFeaure[nJunctionIDField];
                            if (string.IsNullOrEmpty(sOtherJunctionID))
                            {
                                continue;
                            }

                            CyneTra.Core.SWMM.Junction pOtherJunction = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sOtherJunctionID);
                            if (pOtherJunction == null)
                            {
                                continue;
                            }
                            // An elevation of 0 is treated as unset: the kept junction takes the
                            // neighbor's elevation and max depth only when its own elevation is 0
                            // and the neighbor's is not.
                            if (pJunction.Elevation == 0 && pOtherJunction.Elevation != 0)
                            {
                                pJunction.Elevation = pOtherJunction.Elevation;
                                pJunction.DepthMax = pOtherJunction.DepthMax;
                            }
                            // Every conduit attached to the neighbor is re-pointed at the kept
                            // junction, and the else branch sets ToNodeId because FindAll matched
                            // one end or the other. Example: a conduit from J4 to J7 becomes J1 to
                            // J7 when J4 merges into J1.
                            List<Conduit> pOtherPipes = pModelInfo.Conduits.FindAll(p => p.FromNodeId == sOtherJunctionID || p.ToNodeId == sOtherJunctionID);
                            if (pOtherPipes != null && pOtherPipes.Count > 0)
                            {
                                foreach (Conduit pPipe in pOtherPipes)
                                {
                                    if (pPipe.FromNodeId == sOtherJunctionID)
                                        pPipe.FromNodeId = sAssetId;
                                    else
                                        pPipe.ToNodeId = sAssetId;
                                }
                            }
                            // The neighbor feature is deleted while the cursor is positioned on
                            // it, and its model junction is removed so later lookups by that asset
                            // ID find nothing.
                            pJunctionFeaure.Delete();
                            pModelInfo.Junctions.Remove(pOtherJunction);
                        }
                        nFeatureCount++;
                    }
                    // A scanned junction produces one validation message per pass, even when it
                    // has several matches, and the message carries how many there were.
                    if (nFeatureCount > 0)
                    {
                        MsgInfo pMsgInfo = new MsgInfo();
                        pMsgInfo.IsValidation = true;
                        pMsgInfo.ValidationCategory = "Asset";
                        pMsgInfo.Table = "Junction";
                        pMsgInfo.WarningLevel = "1";
                        pMsgInfo.AssetID = sAssetId;
                        pMsgInfo.Field = "Geometry";
                        pMsgInfo.Description = "Potential connectivity issue with " + nFeatureCount.ToString() + " vicinity junction(s) found.";
                        ServiceModule.ShowMsg(pMsgInfo);

                        // Only the scanned junction's object ID is recorded, not the neighbors'.
                        // In report mode, two nearby unconnected junctions are therefore each
                        // flagged when the other is scanned.
                        pObjectIDList.Add(nObjectID);

                        // In fix mode the count equals the merged neighbors, so the second message
                        // reports the same number as merged.
                        if (bFix)
                        {
                            MsgInfo pMsgInfoNew = new MsgInfo();
                            pMsgInfoNew.IsValidation = true;
                            pMsgInfoNew.ValidationCategory = "Asset";
                            pMsgInfoNew.Table = "Junction";
                            pMsgInfoNew.WarningLevel = "1";
                            pMsgInfoNew.AssetID = sAssetId;
                            pMsgInfoNew.Field = "Geometry";
                            pMsgInfoNew.Description = nFeatureCount.ToString() + " vicinity junction(s) merged.";
                            ServiceModule.ShowMsg(pMsgInfoNew);
                        }
                    }
                }

                // The summary counts flagged scanned junctions, not neighbors; with none found it
                // warns and returns without touching the selection or saving.
                int nVicinityJunctionCount = pObjectIDList.Count;
                if (nVicinityJunctionCount < 1)
                {
                    ServiceModule.ShowMsg("No vicinity junctions have been found.", MessageCategory.Warning);
                    return;
                }
                else if (nVicinityJunctionCount > 1)
                    ServiceModule.ShowMsg(nVicinityJunctionCount.ToString() + " vicinity junctions have been found.", MessageCategory.Warning);
                else
                    ServiceModule.ShowMsg("1 vicinity junction has been found.", MessageCategory.Warning);
                // Report mode clears all selections in the active map and selects the flagged
                // junctions by object ID; fix mode skips the selection, saves the active scenario
                // data and writes an editing log entry.
                if (!bFix)
                {
                    MapView.Active.Map.ClearSelection();
                    QueryFilter queryFilter = new QueryFilter();
                    queryFilter.ObjectIDs = pObjectIDList;
                    pJunctionAssetLayer.Select(queryFilter);
                }
                else
                {
                    // Save data
                    AssetService.GetInstance().SaveActiveScenarioData();
                    Logger.AddLog(LogArea.Editing, LogAction.Edit, "Connectivity", "", "Merge vincinity junction.");
                }
            }, TaskCreationOptions.None);
        }

        /// <summary>
        /// Runs the same scan for the water model's pipes and junctions, with a different merge. A
        /// neighbor's demands are folded into the kept junction and only elevation, not depth, is
        /// copied. Neighbor features are deleted in one LayerWrapper.Delete call per scanned
        /// junction rather than one by one inside the cursor.
        /// </summary>
        public static async Task SearchVicinityJunctionAsync(bool bFix = false, ProgressStatusInfo pStatusInfo = null)
        {
            // The water model comes from ModelService.ModelInfo; an empty pipe or junction list
            // stops the tool with a warning.
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null || pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find digital twin data.", MessageCategory.Warning);
                return;
            }
            if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find junction data.", MessageCategory.Warning);
                return;
            }

            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;

            // Get pipe asset ID field.
            FeatureLayer pActiveAssetLayer = AssetModule.AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Warning);
                return;
            }
            // The tool stops here unless GISTools confirms a native digital twin geodatabase,
            // before any ID field lookup.
            if (!(await GISTools.IsNativeDigitalTwinAsync()))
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

            // Get junction asset ID field.
            int nJntAssetType = regInfo.IsWater() ? 0 : 0;
            FeatureLayer pJunctionAssetLayer = AssetModule.AssetModule.GetAssetLayer(nJntAssetType);
            if (pJunctionAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the junction layer.", MessageCategory.Warning);
                return;
            }
            string sJunctionIDField = regInfo.LayerMappingInfo(nJntAssetType).IDField;
            if (string.IsNullOrEmpty(sJunctionIDField))
            {
                ServiceModule.ShowMsg("Junction ID field is empty.", MessageCategory.Warning);
                return;
            }
            int nJunctionIDField = await LayerWrapper.FindFieldAsync(pJunctionAssetLayer, sJunctionIDField);
            if (nJunctionIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the junction asset ID field.", MessageCategory.Warning);
                return;
            }

            // The merge distance becomes the buffer radius, with the same 0.1 fallback for zero or
            // negative settings.
            double rBufferDist = regInfo.EditMergeDist;
            if (rBufferDist <= 0)
                rBufferDist = 0.1;

            int nTotal = 0;
            int nCounter = 0;
            List<long> pObjectIDList = new List<long>();

            // Layer selection?
            await QueuedTask.Run(async () => {
                RowCursor pAssetCursor = null;
                // A non-empty junction selection limits the scan; otherwise the whole layer is
                // scanned and counted for progress.
                Selection pSelection = pJunctionAssetLayer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                    nTotal = (int)pSelection.GetCount();
                }
                if (pAssetCursor == null)
                {
                    pAssetCursor = await LayerWrapper.Search(pJunctionAssetLayer);
                    nTotal = (int)(await LayerWrapper.GetCount(pJunctionAssetLayer));
                }
                if (pAssetCursor == null)
                    return;

                FeatureClass featureClass = bFix ? pActiveAssetLayer.GetFeatureClass() : null;
                long nObjectID;
                string sAssetId;
                Feature pFeaure;
                while (pAssetCursor.MoveNext())
                {
                    // Progress and cancellation work as in the SWMM variant, with the percentage
                    // rising only when it beats the highest value reported so far.
                    if (pStatusInfo != null && nTotal > 0)
                    {
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            break;
                        }
                        int percentComplete = (100 * nCounter) / nTotal;
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            // Only update if % is higher
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }
                        nCounter++;
                    }
                    pFeaure = (Feature)pAssetCursor.Current;
                    sAssetId = GetFeatureAssetID(pFeaure, nJunctionIDField);
                    if (string.IsNullOrEmpty(sAssetId))
                        continue;

                    nObjectID = pFeaure.GetObjectID();
                    // Skips a feature already recorded as flagged.
                    if (pObjectIDList.Contains(nObjectID))
                        continue;

                    // Get Asset ID
                    CyneTra.Core.Water.Junction pJunction = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sAssetId);
                    if (pJunction == null)
                        continue;

                    // The where clause leaves out this junction and every junction piped to it,
                    // with doubled quotes, exactly as in the SWMM variant.
                    string sFilter = sJunctionIDField + "<>'" + sAssetId.Replace("'", "''") + "'";
                    List<CyneTra.Core.Water.Pipe> pPipes  = pModelInfo.Pipes.FindAll(p => p.FromNodeId == sAssetId || p.ToNodeId == sAssetId);
                    if (pPipes != null && pPipes.Count > 0)
                    {
                        foreach (CyneTra.Core.Water.Pipe pPipe in pPipes)
                        {
                            string sOtherJunctionID = "";
                            if (pPipe.FromNodeId == sAssetId)
                                sOtherJunctionID = pPipe.ToNodeId;
                            else
                                sOtherJunctionID = pPipe.FromNodeId;
                            sFilter += " and " + sJunctionIDField + "<>'" + (sOtherJunctionID ?? "").Replace("'", "''") + "'";
                        }
                    }

                    Geometry pJunctionGeo = pFeaure.GetShape();
                    // The same buffer and where clause are reused later by the delete, so the
                    // deletion covers the same area as this search.
                    Geometry pJunctionBuffer = GeometryEngine.Instance.Buffer(pJunctionGeo, rBufferDist);
                    // Collects an OR of equality tests, one for each neighbor merged at this
                    // junction. Example: merging J4 and J5 gives ID='J4' or ID='J5'.
                    string sMergedFilter = "";
                    RowCursor pJunctionCursor = await LayerWrapper.Search(pJunctionAssetLayer, pJunctionBuffer, sFilter, SpatialRelationship.Intersects);

                    if (pJunctionCursor == null)
                        continue;
                    int nFeatureCount = 0;
                    while (pJunctionCursor.MoveNext())
                    {
                        Feature pJunctionFeaure = (Feature)pJunctionCursor.Current;
                        if (bFix)
                        {
                            // DBObj2Str turns the raw field value into a string before the empty
                            // check, and neighbors without a usable ID or model junction are left
                            // alone and uncounted.
                            string sOtherJunctionID = StringHandling.DBObj2Str(pJunctionFeaure[nJunctionIDField]);
                            if (string.IsNullOrEmpty(sOtherJunctionID))
                            {
                                continue;
                            }

                            CyneTra.Core.Water.Junction pOtherJunction = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sOtherJunctionID);
                            if (pOtherJunction == null)
                            {
                                continue;
                            }
                            // Only elevation is copied, and only when the kept junction's value is
                            // 0 and the neighbor's is not; demands are then merged slot by slot.
                            if (pJunction.Elevation == 0 && pOtherJunction.Elevation != 0)
                                pJunction.Elevation = pOtherJunction.Elevation;
                            MergeDemand(pJunction, pOtherJunction);

                            // The neighbor's pipes are re-pointed to the kept junction, changing
                            // whichever end matched the neighbor's ID.
                            List<CyneTra.Core.Water.Pipe> pOtherPipes = pModelInfo.Pipes.FindAll(p => p.FromNodeId == sOtherJunctionID || p.ToNodeId == sOtherJunctionID);
                            if (pOtherPipes != null && pOtherPipes.Count > 0)
                            {
                                foreach (CyneTra.Core.Water.Pipe pPipe in pOtherPipes)
                                {
                                    if (pPipe.FromNodeId == sOtherJunctionID)
                                        pPipe.FromNodeId = sAssetId;
                                    else
                                        pPipe.ToNodeId = sAssetId;
                                }
                            }
                            // Each merged neighbor adds its quoted ID to the OR list, and the
                            // first term gets no leading or.
                            sMergedFilter += (sMergedFilter.Length > 0 ? " or " : "") + sJunctionIDField + "='" + sOtherJunctionID.Replace("'", "''") + "'";
                            // Only the model junction is removed here; the neighbor feature stays
                            // in the layer until the delete after the loop.
                            pModelInfo.Junctions.Remove(pOtherJunction);
                        }
                        // In fix mode this increment is reached only after a merge, because each
                        // continue above skips it.
                        nFeatureCount++;
                    }
                    if (nFeatureCount > 0)
                    {
                        MsgInfo pMsgInfo = new MsgInfo();
                        pMsgInfo.IsValidation = true;
                        pMsgInfo.ValidationCategory = "Asset";
                        pMsgInfo.Table = "Junction";
                        pMsgInfo.WarningLevel = "1";
                        pMsgInfo.AssetID = sAssetId;
                        pMsgInfo.Field = "Geometry";
                        pMsgInfo.Description = "Potential connectivity issue with " + nFeatureCount.ToString() + " vicinity junction(s) found.";
                        ServiceModule.ShowMsg(pMsgInfo);

                        // Only the scanned junction's object ID is recorded for the later summary
                        // and selection.
                        pObjectIDList.Add(nObjectID);

                        // In fix mode nFeatureCount rises only after a merge, so reaching here
                        // means sMergedFilter holds at least one term and the combined clause is
                        // complete.
                        if (bFix)
                        {
                            // Delete is given the same buffer and filter as the search, limited to
                            // the merged junctions, and runs only when at least one match was counted.
                            LayerWrapper.Delete(pJunctionAssetLayer, pJunctionBuffer, sFilter + " and (" + sMergedFilter + ")", SpatialRelationship.Intersects);

                            MsgInfo pMsgInfoNew = new MsgInfo();
                            pMsgInfoNew.IsValidation = true;
                            pMsgInfoNew.ValidationCategory = "Asset";
                            pMsgInfoNew.Table = "Junction";
                            pMsgInfoNew.WarningLevel = "1";
                            pMsgInfoNew.AssetID = sAssetId;
                            pMsgInfoNew.Field = "Geometry";
                            pMsgInfoNew.Description = nFeatureCount.ToString() + " vicinity junction(s) merged.";
                            ServiceModule.ShowMsg(pMsgInfoNew);
                        }
                    }
                }

                // The summary counts flagged scanned junctions; with none it warns and returns
                // before selecting or saving.
                int nVicinityJunctionCount = pObjectIDList.Count;
                if (nVicinityJunctionCount < 1)
                {
                    ServiceModule.ShowMsg("No vicinity junctions have been found.", MessageCategory.Warning);
                    return;
                }
                else if (nVicinityJunctionCount > 1)
                    ServiceModule.ShowMsg(nVicinityJunctionCount.ToString() + " vicinity junctions have been found.", MessageCategory.Warning);
                else
                    ServiceModule.ShowMsg("1 vicinity junction has been found.", MessageCategory.Warning);
                // Report mode replaces the map selection with the flagged junctions; fix mode
                // saves the active scenario data and logs the merge.
                if (!bFix)
                {
                    MapView.Active.Map.ClearSelection();
                    QueryFilter queryFilter = new QueryFilter();
                    queryFilter.ObjectIDs = pObjectIDList;
                    pJunctionAssetLayer.Select(queryFilter);
                }
                else
                {
                    // Save data
                    AssetService.GetInstance().SaveActiveScenarioData();
                    Logger.AddLog(LogArea.Editing, LogAction.Edit, "Connectivity", "", "Merge vincinity junction.");
                }
            }, TaskCreationOptions.None);
        }

        /// <summary>
        /// Folds each non-zero demand of the removed junction into the kept one, going through
        /// slots 1 to 10 in order and matching by pattern name; zero demands are ignored. Example:
        /// kept slot 1 is A with 2, and the other has A with 3 and B with 1. The kept junction ends
        /// with A at 5, and B at 1 in the first free slot.
        /// </summary>
        private static void MergeDemand(CyneTra.Core.Water.Junction pJunction, CyneTra.Core.Water.Junction pOtherJunction)
        {
            if (pOtherJunction.Demand1 != 0)
                MergeDemand(pJunction, pOtherJunction.Pattern1, pOtherJunction.Demand1);
            if (pOtherJunction.Demand2 != 0)
                MergeDemand(pJunction, pOtherJunction.Pattern2, pOtherJunction.Demand2);
            if (pOtherJunction.Demand3 != 0)
                MergeDemand(pJunction, pOtherJunction.Pattern3, pOtherJunction.Demand3);
            if (pOtherJunction.Demand4 != 0)
                MergeDemand(pJunction, pOtherJunction.Pattern4, pOtherJunction.Demand4);
            if (pOtherJunction.Demand5 != 0)
                MergeDemand(pJunction, pOtherJunction.Pattern5, pOtherJunction.Demand5);
            if (pOtherJunction.Demand6 != 0)
                MergeDemand(pJunction, pOtherJunction.Pattern6, pOtherJunction.Demand6);
            if (pOtherJunction.Demand7 != 0)
                MergeDemand(pJunction, pOtherJunction.Pattern7, pOtherJunction.Demand7);
            if (pOtherJunction.Demand8 != 0)
                MergeDemand(pJunction, pOtherJunction.Pattern8, pOtherJunction.Demand8);
            if (pOtherJunction.Demand9 != 0)
                MergeDemand(pJunction, pOtherJunction.Pattern9, pOtherJunction.Demand9);
            if (pOtherJunction.Demand10 != 0)
                MergeDemand(pJunction, pOtherJunction.Pattern10, pOtherJunction.Demand10);
        }

        /// <summary>
        /// Adds rDemand to the first of the kept junction's ten slots whose pattern equals
        /// sPattern. The comparison is ordinal string equality, so null and empty differ. When no
        /// slot matches, the demand goes to a new slot through InserteDemand.
        /// </summary>
        private static void MergeDemand(CyneTra.Core.Water.Junction pJunction, string sPattern, float rDemand)
        {
            if (pJunction.Pattern1 == sPattern)
                pJunction.Demand1 += rDemand;
            else if (pJunction.Pattern2 == sPattern)
                pJunction.Demand2 += rDemand;
            else if (pJunction.Pattern3 == sPattern)
                pJunction.Demand3 += rDemand;
            else if (pJunction.Pattern4 == sPattern)
                pJunction.Demand4 += rDemand;
            else if (pJunction.Pattern5 == sPattern)
                pJunction.Demand5 += rDemand;
            else if (pJunction.Pattern6 == sPattern)
                pJunction.Demand6 += rDemand;
            else if (pJunction.Pattern7 == sPattern)
                pJunction.Demand7 += rDemand;
            else if (pJunction.Pattern8 == sPattern)
                pJunction.Demand8 += rDemand;
            else if (pJunction.Pattern9 == sPattern)
                pJunction.Demand9 += rDemand;
            else if (pJunction.Pattern10 == sPattern)
                pJunction.Demand10 += rDemand;
            else
                InserteDemand(pJunction, sPattern, rDemand);               
            
        }

        /// <summary>
        /// Writes the pattern and demand into the first slot whose pattern is null or empty and
        /// whose demand is 0. When all ten slots are taken, the demand is not stored anywhere.
        /// </summary>
        private static void InserteDemand(CyneTra.Core.Water.Junction pJunction, string sPattern, float rDemand)
        {
            if (string.IsNullOrEmpty(pJunction.Pattern1) && pJunction.Demand1 == 0)
            {
                pJunction.Pattern1 = sPattern;
                pJunction.Demand1 = rDemand;
            }
            else if (string.IsNullOrEmpty(pJunction.Pattern2) && pJunction.Demand2 == 0)
            {
                pJunction.Pattern2 = sPattern;
                pJunction.Demand2 = rDemand;
            }
            else if (string.IsNullOrEmpty(pJunction.Pattern3) && pJunction.Demand3 == 0)
            {
                pJunction.Pattern3 = sPattern;
                pJunction.Demand3 = rDemand;
            }
            else if (string.IsNullOrEmpty(pJunction.Pattern4) && pJunction.Demand4 == 0)
            {
                pJunction.Pattern4 = sPattern;
                pJunction.Demand4 = rDemand;
            }
            else if (string.IsNullOrEmpty(pJunction.Pattern5) && pJunction.Demand5 == 0)
            {
                pJunction.Pattern5 = sPattern;
                pJunction.Demand5 = rDemand;
            }
            else if (string.IsNullOrEmpty(pJunction.Pattern6) && pJunction.Demand6 == 0)
            {
                pJunction.Pattern6 = sPattern;
                pJunction.Demand6 = rDemand;
            }
            else if (string.IsNullOrEmpty(pJunction.Pattern7) && pJunction.Demand7 == 0)
            {
                pJunction.Pattern7 = sPattern;
                pJunction.Demand7 = rDemand;
            }
            else if (string.IsNullOrEmpty(pJunction.Pattern8) && pJunction.Demand8 == 0)
            {
                pJunction.Pattern8 = sPattern;
                pJunction.Demand8 = rDemand;
            }
            else if (string.IsNullOrEmpty(pJunction.Pattern9) && pJunction.Demand9 == 0)
            {
                pJunction.Pattern9 = sPattern;
                pJunction.Demand9 = rDemand;
            }
            else if (string.IsNullOrEmpty(pJunction.Pattern10) && pJunction.Demand10 == 0)
            {
                pJunction.Pattern10 = sPattern;
                pJunction.Demand10 = rDemand;
            }
        }
    }
}
