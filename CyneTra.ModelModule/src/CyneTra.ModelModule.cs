/*
 * Two network connectivity checks for the asset pipe layer and the hydraulic model, each reporting
 * per-asset validation messages through ShowMsg. SearchSWMMPipeSplitAsync walks pipe features,
 * matches each to a SWMM conduit by asset ID, and flags it when junctions other than its own end
 * nodes lie within a buffer of its geometry. In fix mode it also splits the pipe at those
 * junctions: the first piece reshapes the original feature and conduit, and the rest are inserted
 * as new features and conduits. SearchParallelPipe groups model pipes by their unordered,
 * case-insensitive pair of end node IDs, then reports and selects every pipe in a group of two or
 * more.
 */
using CyneTra.AquaView.ServiceModel;
using CyneTra.AquaView.Contracts.DataContracts;
using CyneTra.Core.Info;
using CyneTra.AquaView.App.Model;
using CyneTra.Core.SWMM;
using CyneTra.Core.EPS;
using CyneTra.Core.Water;
using CyneTra.Core.Common;
using System;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Modularity;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
#nullable disable

namespace CyneTra.ModelModule
{

    public partial class ModelModule : IModule
    {

        /// <summary>
        /// Finds pipes that pass through junctions other than their own end nodes, and in fix mode
        /// splits them there. Every guard before the queued work reports a warning and returns
        /// without touching data. Pipes are matched to conduits by asset ID, so a feature with no
        /// conduit is skipped.
        /// </summary>
        public static async Task SearchSWMMPipeSplitAsync(bool bFix = false, ProgressStatusInfo pStatusInfo = null)
        {
            SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find digital twin data.", MessageCategory.Warning);
                return;
            }

            if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find junction data.", MessageCategory.Warning);
                return;
            }

            AssetRegInfo regInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            FeatureLayer pActiveAssetLayer = CyneTra.AssetModule.AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null)
            {
                Application.ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Warning);
                return;
            }

            if (!await CyneTra.AssetModule.GISTools.IsNativeDigitalTwinAsync())
            {
                Application.ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.Warning);
                return;
            }

            string sPipeIDField = regInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                Application.ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Warning);
                return;
            }

            int nAssetIDField = await CyneTra.AssetModule.LayerWrapper.FindFieldAsync(pActiveAssetLayer, sPipeIDField);
            if (nAssetIDField < 0)
            {
                Application.ServiceModule.ShowMsg("Could not find the pipe asset ID field.", MessageCategory.Warning);
                return;
            }

            // The junction layer depends on the registration type: water junctions for a water
            // registration, otherwise manholes. Its ID field index is used later to read the end
            // node IDs of split pieces.
            int nJntAssetType = regInfo.IsWater()? (int)WaterAsset.Junction : (int)SWMMAsset.Manhole;
            FeatureLayer pJunctionAssetLayer = CyneTra.AssetModule.AssetModule.GetAssetLayer(nJntAssetType);
            if (pJunctionAssetLayer == null)
            {
                Application.ServiceModule.ShowMsg("Could not find the junction layer.", MessageCategory.Warning);
                return;
            }

            string sJunctionIDField = regInfo.LayerMappingInfo(nJntAssetType).IDField;
            if (string.IsNullOrEmpty(sJunctionIDField))
            {
                Application.ServiceModule.ShowMsg("Junction ID field is empty.", MessageCategory.Warning);
                return;
            }

            int nJunctionIDField = await CyneTra.AssetModule.LayerWrapper.FindFieldAsync(pJunctionAssetLayer, sJunctionIDField);
            if (nJunctionIDField < 0)
            {
                Application.ServiceModule.ShowMsg("Could not find the junction asset ID field.", MessageCategory.Warning);
                return;
            }


            // A zero or negative buffer setting falls back to 0.01 in the geometry's units, so the
            // spatial search is never against a degenerate buffer.
            double rSearchDist = regInfo.EditConnectivityBuffer;
            if (rSearchDist <= 0) rSearchDist = 0.01;

            // ArcGIS Pro requires geodatabase cursors, geometry edits and selection changes to run
            // on the queued thread, so all feature work happens inside this lambda.
            await QueuedTask.Run(async () =>
            {
                int nTotal = 0;
                int nCounter = 0;
                RowCursor pAssetCursor = null;
                // The current selection is searched if it is non-empty; otherwise the whole layer
                // is searched. nTotal comes from the same source so the progress percentage
                // matches the cursor.
                Selection pSelection = pActiveAssetLayer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    pAssetCursor = await CyneTra.AssetModule.LayerWrapper.Search(pSelection, true);
                    nTotal = (int)pSelection.GetCount();
                }

                if (pAssetCursor == null)
                {
                    pAssetCursor = await CyneTra.AssetModule.LayerWrapper.Search(pActiveAssetLayer);
                    nTotal = (int)await CyneTra.AssetModule.LayerWrapper.GetCount(pActiveAssetLayer);
                }

                // With no cursor there is nothing to check, and no summary message is shown.
                if (pAssetCursor == null) return;
                List<long> pObjectIDList = new List<long>();
                InsertCursor insertCursor = null;
                RowBuffer rowBuffer = null;
                // The insert cursor and row buffer exist only in fix mode. The single buffer is
                // reused for every inserted piece and flushed once after the loop.
                if (bFix)
                {
                    FeatureClass pFeatureClass = pActiveAssetLayer.GetFeatureClass();
                    insertCursor = pFeatureClass.CreateInsertCursor();
                    rowBuffer = pFeatureClass.CreateRowBuffer();
            }

            while (pAssetCursor.MoveNext())
                {
                    // Progress is tracked only when a status object is given and nTotal is
                    // positive, which also keeps the division below away from zero. For example,
                    // nTotal 200 and nCounter 50 give 25. A value is reported only when it exceeds
                    // the highest reached so far, so each percentage is sent once.
                    if (pStatusInfo != null && nTotal > 0)
                    {
                        // On cancellation the loop stops, but the summary, selection or flush
                        // below still runs for the pipes handled so far.
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            break;
                        }
                        int percentComplete = (int)((100 * nCounter) / nTotal);
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }

                        nCounter++;
                    }

                    Feature pFeaure = (Feature)pAssetCursor.Current;
                    // Features whose ID value is not a non-empty string are skipped.
                    string sAssetId = pFeaure[nAssetIDField] as string;;
                    if (string.IsNullOrEmpty(sAssetId)) continue;
                    Conduit pPipe = pModelInfo.Conduits.FirstOrDefault(p=> p.AssetId == sAssetId);
                    if (pPipe == null) continue;
                    // The filter excludes the conduit's own end nodes so they don't count as split
                    // junctions. Single quotes are doubled for the SQL literal, so a node ID
                    // O'Hare becomes 'O''Hare'.
                    string sFilter = $"{sJunctionIDField}<>'{pPipe.FromNodeId?.Replace("'", "''")}' and {sJunctionIDField}<>'{pPipe.ToNodeId?.Replace("'", "''")}'";

                    Geometry pPipeGeo = pFeaure.GetShape();
                    // Buffering the pipe finds junctions lying on it or within the search distance
                    // of it. Together with the filter, only interior junctions remain.
                    Geometry pPipeBuffer = GeometryEngine.Instance.Buffer(pPipeGeo, rSearchDist);
                    RowCursor pJunctionCursor = await CyneTra.AssetModule.LayerWrapper.Search(pJunctionAssetLayer, pPipeBuffer, sFilter, SpatialRelationship.Intersects);
                    if (pJunctionCursor == null) continue;
                    int nFeatureCount = 0;
                    List<MapPoint> splitPoints = new List<MapPoint>();
                    while (pJunctionCursor.MoveNext())
                    {

                        Feature pJunctionFeaure = (Feature)pJunctionCursor.Current;
                        // Junction shapes are cast to MapPoint, so the junction layer is expected
                        // to hold point features. These points are the split locations.
                        splitPoints.Add((MapPoint)pJunctionFeaure.GetShape());
                        nFeatureCount++;
                    }
                    // A single interior junction is enough to flag the pipe. The object ID is kept
                    // for the final count and for the selection made in report mode.
                    if (nFeatureCount > 0)
                    {
                        MsgInfo pMsgInfo = new MsgInfo();
                        pMsgInfo.IsValidation = true;
                        pMsgInfo.ValidationCategory = "Asset";
                        pMsgInfo.Table = "Conduit";
                        pMsgInfo.WarningLevel = "1";
                        pMsgInfo.AssetID = sAssetId;
                        pMsgInfo.Field = "Geometry";
                        string sMsg = "Potential connectivity issue with " + nFeatureCount.ToString() + " pipe-split junction(s) found.";
                        pMsgInfo.Description = sMsg;
                        CyneTra.Application.ServiceModule.ShowMsg(pMsgInfo);
                        long nObjId = pFeaure.GetObjectID();
                        pObjectIDList.Add(nObjId);
                        if (bFix)
                        {
                            // A result with zero or one polyline means no split took place, so the
                            // pipe gets a "Pipe split failed" message instead.
                            List<Polyline> newPipes = CyneTra.AssetModule.GISTools.SplitWithPoints((Polyline)pPipeGeo, splitPoints);
                            if (newPipes != null && newPipes.Count > 1)
                            {
                                int nParts = 0;
                                foreach (Polyline newPipe in newPipes)
                                {
                                    // Pieces with fewer than two points are skipped before nParts
                                    // is incremented. The next valid piece therefore takes its
                                    // index, and the first valid piece always updates the
                                    // original.
                                    List<MapPoint> pPts = new List<MapPoint>();
                                    foreach (MapPoint point in newPipe.Points)
                                    {
                                        pPts.Add(point);
                                    }
                                    if (pPts.Count < 2) continue;
                                    string sFromID = "";
                                    string sToID = "";
                                    string sNewPipeId = "";
                                    MapPoint fromPt = pPts[0];
                                    MapPoint toPt = pPts[pPts.Count - 1];
                                    // Each end of a piece is matched to a junction by buffering
                                    // the end point and taking the first intersecting junction. If
                                    // none is found, the node ID stays an empty string.
                                    Geometry pFromBuffer = GeometryEngine.Instance.Buffer(fromPt, rSearchDist);
                                    Geometry pToBuffer = GeometryEngine.Instance.Buffer(toPt, rSearchDist);
                                    float rLength = (float)CyneTra.AssetModule.GISTools.GetPipeLength(newPipe, false);
                                    Feature pJunctionFeature = null;
                                    // This search has no filter, so the original end nodes can
                                    // match here, which is what the outer pieces need.
                                    RowCursor pRowCursor = await CyneTra.AssetModule.LayerWrapper.Search(pJunctionAssetLayer, pFromBuffer, SpatialRelationship.Intersects, "");
                                    if (pRowCursor != null)
                                    {
                                        if (pRowCursor.MoveNext())
                                        {
                                            pJunctionFeature = (Feature)pRowCursor.Current;
                                            sFromID = pJunctionFeature[nJunctionIDField] as string;
                                        }
                                    }

                                    pRowCursor = await CyneTra.AssetModule.LayerWrapper.Search(pJunctionAssetLayer, pToBuffer, SpatialRelationship.Intersects, "");
                                    if (pRowCursor != null)
                                    {
                                        if (pRowCursor.MoveNext())
                                        {
                                            pJunctionFeature = (Feature)pRowCursor.Current;
                                            sToID = pJunctionFeature[nJunctionIDField] as string;
                                        }
                                    }

                                    // The first valid piece keeps the original feature and
                                    // conduit. Its geometry is stored in place, and the conduit's
                                    // points, nodes and unrounded length are updated to match.
                                    if (nParts == 0)
                                    {
                                        pPipe.Points = CyneTra.AssetModule.GISTools.GetVertixPoints(pPts);
                                        pPipe.FromNodeId = sFromID;
                                        pPipe.ToNodeId = sToID;
                                        pPipe.Length = rLength;

                                        pFeaure.SetShape(newPipe);
                                        pFeaure.Store();
                                    }
                                    else
                                    {
                                        // Extra pieces are named after the original, for example
                                        // P1 gives P1_SPLIT1 and P1_SPLIT2. If that ID is already
                                        // in use, GetNextID supplies one instead.
                                        sNewPipeId = sAssetId + "_SPLIT" + nParts.ToString();
                                        if (CyneTra.AssetModule.ModelWrapper.IsAssetIDDuplicated(8, sNewPipeId))
                                        {
                                            sNewPipeId = CyneTra.AssetModule.ModelWrapper.GetNextID(8, true);
                                        }

                                        // The JSON round trip makes a separate copy of the
                                        // already-updated original conduit, so the new conduit
                                        // inherits its other attributes. Only the ID, nodes,
                                        // length (rounded to two decimals) and points are then
                                        // overwritten.
                                        Conduit pNewPipe = JsonConvert.DeserializeObject<Conduit>(JsonConvert.SerializeObject(pPipe));
                                        if (pNewPipe == null) pNewPipe = new Conduit();
                                        
                                        pNewPipe.AssetId = sNewPipeId;
                                        pNewPipe.FromNodeId = sFromID;
                                        pNewPipe.ToNodeId = sToID;
                                        pNewPipe.Length = (float)Math.Round(rLength, 2);
                                        pNewPipe.Points = CyneTra.AssetModule.GISTools.GetVertixPoints(pPts);

                                        // Only the shape, asset ID and, if the field exists,
                                        // Active are set on the reused buffer before each insert.
                                        rowBuffer["Shape"] = newPipe;
                                        rowBuffer[nAssetIDField] = sNewPipeId;
                                        int nFld = rowBuffer.FindField("Active");
                                        if (nFld >= 0)
                                            rowBuffer["Active"] = 1;
                                        insertCursor.Insert(rowBuffer);
                                        // The new conduit goes into the in-memory model list. It
                                        // is persisted by SaveActiveScenarioData after the loop.
                                        pModelInfo.Conduits.Add(pNewPipe);

                                        MsgInfo pMsgInfoNew = new MsgInfo();
                                        pMsgInfoNew.IsValidation = true;
                                        pMsgInfoNew.ValidationCategory = "Asset";
                                        pMsgInfoNew.Table = "Conduit";
                                        pMsgInfoNew.WarningLevel = "1";
                                        pMsgInfoNew.AssetID = sNewPipeId;
                                        pMsgInfoNew.Field = "Geometry";
                                        pMsgInfoNew.Description = "A new conduit has been inserted.";
                                        CyneTra.Application.ServiceModule.ShowMsg(pMsgInfoNew);
                                    }


                                    nParts++;
                                    pJunctionFeature = null;
                                }


                            }
                            else
                            {
                                MsgInfo pMsgInfoFailed = new MsgInfo();
                                pMsgInfoFailed.IsValidation = true;
                                pMsgInfoFailed.ValidationCategory = "Asset";
                                pMsgInfoFailed.Table = "Conduit";
                                pMsgInfoFailed.WarningLevel = "1";
                                pMsgInfoFailed.AssetID = sAssetId;
                                pMsgInfoFailed.Field = "Geometry";
                                pMsgInfoFailed.Description = "Pipe split failed.";
                                CyneTra.Application.ServiceModule.ShowMsg(pMsgInfoFailed);
                            }

                        }
                    }

                }

                // The count is the number of flagged pipes, not the number of pieces created.
                int nPipeSplitCount = pObjectIDList.Count;
                if (nPipeSplitCount < 1)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("No pipe-splits have been found.", MessageCategory.Warning);
                    return;
                }
                else if (nPipeSplitCount > 1)
                    CyneTra.Application.ServiceModule.ShowMsg(nPipeSplitCount.ToString() + " pipe-splits have been found.", MessageCategory.Warning);
                else
                    CyneTra.Application.ServiceModule.ShowMsg("1 pipe-split has been found.", MessageCategory.Warning);

                // In report mode the map selection is replaced by the flagged pipe features. In
                // fix mode the pending inserts are flushed, scenario data is saved and the edit is
                // logged.
                if (!bFix)
                {
                    MapView.Active.Map.ClearSelection();
                    QueryFilter queryFilter = new QueryFilter { ObjectIDs = pObjectIDList };
                    pActiveAssetLayer.Select(queryFilter);

                }
                else
                {
                    insertCursor.Flush();
                    CyneTra.Application.AssetService.GetInstance().SaveActiveScenarioData();

                    CyneTra.Application.Logger.AddLog(CyneTra.Core.Info.LogArea.ModelCheck, LogAction.Update, "Connectivity", "", "Split pipes.");
                }
            });
        }

        /// <summary>
        /// Finds parallel pipes, meaning two or more model pipes that join the same pair of nodes
        /// in either direction, and reports and selects them. Because it is async void, callers
        /// cannot await it or observe its completion. Each precondition failure after the prompt
        /// returns without a message.
        /// </summary>
        public static async void SearchParallelPipe(bool bRemove = false)
        {
            // Only a Yes answer continues; No and Cancel both exit.
            DialogResult pResult =  System.Windows.Forms.MessageBox.Show("This tool will find all parallel pipes in the network.  Do you want to continue?", "GIS-Network Cleanup", MessageBoxButtons.YesNoCancel);
            if (pResult != DialogResult.Yes) return;
            AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return;
            LayerMappingInfo pPipeLayerInfo = pAssetReginfo.GetPipeLayerMappingInfo();
            if (pPipeLayerInfo == null) return;
            string sIDField = pPipeLayerInfo.IDField;
            if (string.IsNullOrEmpty(sIDField)) return;
            // The pipe layer is looked up by its mapped name. If it is missing, the tool stops
            // silently.
            FeatureLayer pLayer = CyneTra.AssetModule.LayerWrapper.GetFeatureLayer(pPipeLayerInfo.LayerName);
            if (pLayer == null) return;
            int nTotal = 0;
            List<string> pAssetIDList;
            // Water registrations read Pipes from the water model, and others read Conduits from
            // the SWMM model. Both branches group pipes the same way.
            if (pAssetReginfo.IsWater())
            {
                WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null) return;
                if (pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1) return;
                // Pipes missing either node ID are left out, which also keeps the key code below
                // from calling ToLower on null.
                var pipes = pModelInfo.Pipes.Where(pipe => pipe.FromNodeId != null && pipe.ToNodeId != null).ToList();
                // The key puts the lower-cased node IDs in case-insensitive order. A→B and b→a
                // both become (a, b), so direction and case don't matter. Anonymous types compare
                // by value, so equal keys group together.
                var groupedPipes = pipes
                    .GroupBy(pipe =>
                    {
                        var node1 = string.Compare(pipe.FromNodeId, pipe.ToNodeId, StringComparison.OrdinalIgnoreCase) < 0
                                    ? pipe.FromNodeId.ToLower() : pipe.ToNodeId.ToLower();
                        var node2 = string.Compare(pipe.FromNodeId, pipe.ToNodeId, StringComparison.OrdinalIgnoreCase) < 0
                                    ? pipe.ToNodeId.ToLower() : pipe.FromNodeId.ToLower();

                        return new { Node1 = node1, Node2 = node2 };
                    });
                // Every member of a group with more than one pipe is listed, including the first.
                // Two pipes between the same nodes therefore count as two parallel pipes.
                pAssetIDList = groupedPipes.Where(group => group.Count() > 1)
                                    .SelectMany(group => group)
                                    .Select(asset => (string)asset.AssetId)
                                    .ToList();
            }
            else
            {
                SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null) return;
                if (pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1) return;
                var pipes = pModelInfo.Conduits.Where(pipe => pipe.FromNodeId != null && pipe.ToNodeId != null).ToList();
                // The SWMM grouping uses the same order-independent, case-insensitive node pair
                // key as the water branch.
                var groupedPipes = pipes
                    .GroupBy(pipe =>
                    {
                        var node1 = string.Compare(pipe.FromNodeId, pipe.ToNodeId, StringComparison.OrdinalIgnoreCase) < 0
                                    ? pipe.FromNodeId.ToLower() : pipe.ToNodeId.ToLower();
                        var node2 = string.Compare(pipe.FromNodeId, pipe.ToNodeId, StringComparison.OrdinalIgnoreCase) < 0
                                    ? pipe.ToNodeId.ToLower() : pipe.FromNodeId.ToLower();

                        return new { Node1 = node1, Node2 = node2 };
                    });
                pAssetIDList = groupedPipes.Where(group => group.Count() > 1)
                                    .SelectMany(group => group)
                                    .Select(asset => (string)asset.AssetId)
                                    .ToList();
            }

            if (pAssetIDList == null) return;
            // The count is the number of listed pipes across all groups, not the number of node
            // pairs.
            nTotal = pAssetIDList.Count;
            if (nTotal < 1)
            {
                CyneTra.Application.ServiceModule.ShowMsg("No parallel pipes have been found.", MessageCategory.Warning);
                return;
            }
            else if (nTotal > 1)
                CyneTra.Application.ServiceModule.ShowMsg(nTotal.ToString() + " parallel pipes have been found.", MessageCategory.Warning);
            else
                CyneTra.Application.ServiceModule.ShowMsg("1 parallel pipe has been found.", MessageCategory.Warning);

            // One validation message is shown per listed pipe, so each can be found individually.
            foreach (string sAssetId in pAssetIDList)
            {
                MsgInfo pMsgInfoFailed = new MsgInfo();
                pMsgInfoFailed.IsValidation = true;
                pMsgInfoFailed.ValidationCategory = "Asset";
                pMsgInfoFailed.Table = "Pipe";
                pMsgInfoFailed.WarningLevel = "1";
                pMsgInfoFailed.AssetID = sAssetId;
                pMsgInfoFailed.Field = "Geometry";
                pMsgInfoFailed.Description = "Parallel pipe found.";
                CyneTra.Application.ServiceModule.ShowMsg(pMsgInfoFailed);
            }

            // The flagged asset IDs are passed on so the parallel pipes become a selection the
            // user can inspect.
            CyneTra.AssetModule.AssetModule.AddAssetListSelection(false, pAssetIDList, true);
        }
    }
}
