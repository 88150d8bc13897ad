/*
 * Finds pipe features that cross other pipes and, when bFix is true, splits both pipes at each
 * crossing, both in the pipe layer and in the in-memory water model. The method first checks the
 * model, the pipe and junction layers and their ID fields. Then, on the ArcGIS Pro worker thread,
 * it walks the selected pipes (or every pipe when nothing is selected) and searches the same layer
 * for crossing pipes with a different asset ID. Each feature edit is mirrored in ModelService's
 * WaterModelInfo: new pipes and junctions are appended to its Pipes and Junctions lists, and each
 * first part overwrites its existing model pipe. Detect-only mode ends by selecting the flagged
 * pipes; fix mode flushes pending pipe inserts, saves the active scenario data and writes a log
 * entry.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using Prism.Modularity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        /// <summary>
        /// With bFix false the method only reports crossings and selects the affected pipes; with
        /// bFix true it edits geometry and model data. pStatusInfo is optional; when given, it
        /// receives progress and is checked for cancellation once per pipe.
        /// </summary>
        public static async Task SearchCrossingPipeAsync(bool bFix = false, ProgressStatusInfo pStatusInfo = null)
        {
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            // Every guard below shows one error message and returns before any cursor is opened,
            // so a failed check leaves data and selection untouched.
            if (pModelInfo == null || pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1) {
                ServiceModule.ShowMsg("Could not find digital twin data.", MessageCategory.Error);
                return;
            }
            if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1) {
                ServiceModule.ShowMsg("Could not find junction data.", MessageCategory.Error);
                return;
            }
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            FeatureLayer pActiveAssetLayer = AssetModule.AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null) {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Error);
                return;
            }
            // Edits and lookups assume the native digital twin schema, so other geodatabases are
            // rejected here.
            if (!await GISTools.IsNativeDigitalTwinAsync()) {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.Error);
                return;
            }
            string sPipeIDField = regInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField)) {
                ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Error);
                return;
            }
            // A negative index means the configured ID field is not on the layer; the index is
            // then used to read and write asset IDs on pipe rows.
            int nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, sPipeIDField);
            if (nAssetIDField < 0) {
                ServiceModule.ShowMsg("Could not find the pipe asset ID field.", MessageCategory.Error);
                return;
            }
            // Both branches give asset type 0, so the junction layer is looked up as asset type 0
            // whatever IsWater returns.
            int nJntAssetType = regInfo.IsWater() ? 0 : 0;
            FeatureLayer pJunctionAssetLayer = AssetModule.AssetModule.GetAssetLayer(nJntAssetType);
            if (pJunctionAssetLayer == null) {
                ServiceModule.ShowMsg("Could not find the junction layer.", MessageCategory.Error);
                return;
            }
            string sJunctionIDField = regInfo.LayerMappingInfo(nJntAssetType).IDField;
            if (string.IsNullOrEmpty(sJunctionIDField)) {
                ServiceModule.ShowMsg("Junction ID field is empty.", MessageCategory.Error);
                return;
            }
            int nJunctionIDField = await LayerWrapper.FindFieldAsync(pJunctionAssetLayer, sJunctionIDField);
            if (nJunctionIDField < 0) {
                ServiceModule.ShowMsg("Could not find the junction asset ID field.", MessageCategory.Error);
                return;
            }
            double rSearchDist = regInfo.EditConnectivityBuffer;
            // Buffer distance used to match part endpoints to junctions. It is in the units of the
            // point's spatial reference, and a zero or negative setting falls back to 0.01.
            if (rSearchDist <= 0) rSearchDist = 0.01;
            int nTotal = 0;
            int nCounter = 0;
            // Geodatabase cursors, edits and layer selection must run on the ArcGIS Pro main CIM
            // thread, hence QueuedTask; nTotal and nCounter are captured by the lambda.
            await QueuedTask.Run(async () => {
                RowCursor pAssetCursor = null;
                Selection pSelection = pActiveAssetLayer.GetSelection();
                if ((pSelection != null) && (pSelection.GetCount() > 0)) {
                    // Only the selected pipes are scanned when a selection exists. If this search
                    // returns null, the next block falls back to scanning the whole layer.
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                    nTotal = (int)pSelection.GetCount();
                }
                if (pAssetCursor == null) {
                    pAssetCursor = await LayerWrapper.Search(pActiveAssetLayer);
                    nTotal = (int)(await LayerWrapper.GetCount(pActiveAssetLayer));
                }
                // Returns with no message when neither cursor could be opened.
                if (pAssetCursor == null) 
                    return;
                List<long> pObjectIDList = new List<long>();
                InsertCursor insertCursor = null;
                RowBuffer rowBuffer = null;
                InsertCursor junctionInsertCursor = null;
                RowBuffer junctionRowBuffer = null;
                // Insert cursors and row buffers exist only in fix mode; every use of them below
                // is inside a bFix branch. Each buffer is reused for all inserts into its class.
                if (bFix)
                {
                    FeatureClass pFeatureClass = pActiveAssetLayer.GetFeatureClass();
                    insertCursor = pFeatureClass.CreateInsertCursor();
                    rowBuffer = pFeatureClass.CreateRowBuffer();
                    FeatureClass pJunctionFeatureClass = pJunctionAssetLayer.GetFeatureClass();
                    junctionInsertCursor = pJunctionFeatureClass.CreateInsertCursor();
                    junctionRowBuffer = pJunctionFeatureClass.CreateRowBuffer();
                }
                while (pAssetCursor.MoveNext()) {
                    // Progress is skipped entirely without pStatusInfo or when the total is zero,
                    // which also keeps the division below from dividing by zero.
                    if ((pStatusInfo != null) && (nTotal > 0)) {
                        if (pStatusInfo.Worker.CancellationPending) {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            // After a cancel the loop stops, but the code after it still reports,
                            // selects or saves whatever was found so far.
                            break;
                        }
                        // Integer percentage from the count before this row, e.g. 50 of 200 gives
                        // 25. It is reported only when it rises above the highest value already
                        // sent, so each value goes out at most once.
                        int nPercentage = (100 * nCounter) / nTotal;
                        if (nPercentage > pStatusInfo.HighestPercentageReached) {
                            pStatusInfo.HighestPercentageReached = nPercentage;
                            pStatusInfo.Worker.ReportProgress(nPercentage);
                        }
                        nCounter ++;
                    }
                    Feature pFeaure = (Feature)pAssetCursor.Current;
                    string sAssetId = (string)pFeaure[nAssetIDField];
                    // Rows with no asset ID, or with no matching model pipe, are skipped and never
                    // counted or flagged.
                    if (string.IsNullOrEmpty(sAssetId)) 
                        continue;
                    Pipe pPipe = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sAssetId);
                    if (pPipe == null) 
                        continue;
                    // Excludes the pipe itself from its own search; single quotes are doubled, so
                    // an ID A'1 gives the clause <field><>'A''1'.
                    string sFilter = sPipeIDField + "<>'" + sAssetId.Replace("'", "''") + "'";
                    Geometry pPipeGeo = pFeaure.GetShape();
                    // Crosses matches lines that cross at interior points; pipes that only meet at
                    // an end point are not returned.
                    RowCursor pCrossingPipeCursor = await LayerWrapper.Search(pActiveAssetLayer, pPipeGeo, sFilter, SpatialRelationship.Crosses);
                    if (pCrossingPipeCursor == null) 
                        continue;
                    int nFeatureCount = 0;
                    while (pCrossingPipeCursor.MoveNext()) {
                        Feature pCrossingFeaure = (Feature)pCrossingPipeCursor.Current;
                        string sCrossingId = (string)pCrossingFeaure[nAssetIDField];
                        // Crossing rows skipped here do not raise nFeatureCount, so they neither
                        // count toward the report nor advance the split IDs.
                        if (string.IsNullOrEmpty(sCrossingId))
                            continue;
                        Pipe pCrossingPipe = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sCrossingId);
                        if (pCrossingPipe == null) {
                            continue;
                        }
                        if (bFix) {
                            Polyline pCutter = (Polyline)pCrossingFeaure.GetShape();
                            // Cuts the current pipe with the crossing pipe's line. More than one
                            // part means the cut split it; otherwise the failure message below is
                            // shown.
                            IReadOnlyList<Geometry> newPipes = GeometryEngine.Instance.Cut((Polyline)pPipeGeo, pCutter);
                            if ((newPipes != null) && newPipes.ToList().Count > 1) {
                                int iPart = 0;
                                string sNewJunctionID = "";
                                foreach (Polyline wPart in newPipes) {
                                    List<MapPoint> pPts = new List<MapPoint>();
                                    foreach (MapPoint pt in wPart.Points) {
                                        pPts.Add(pt);
                                    }
                                    // A part with fewer than two vertices is skipped without
                                    // advancing iPart, so the next valid part takes its index.
                                    if (pPts.Count < 2)
                                        continue;
                                    string sFromID = "";
                                    string sToID = "";
                                    string sNewPipeId = "";
                                    MapPoint fromPt = pPts[0];
                                    MapPoint toPt = pPts[pPts.Count - 1];
                                    Geometry pFromBuffer = GeometryEngine.Instance.Buffer(fromPt, rSearchDist);
                                    Geometry pToBuffer = GeometryEngine.Instance.Buffer(toPt, rSearchDist);
                                    double rLength = GISTools.GetPipeLength(wPart);
                                    Feature pJunctionFeature = null;
                                    // Takes the first junction the cursor returns inside the
                                    // buffer at each end; an end with none keeps an empty ID.
                                    RowCursor pRowCursor = await LayerWrapper.Search(pJunctionAssetLayer, pFromBuffer, SpatialRelationship.Intersects, "");
                                    if (pRowCursor != null) {
                                        if (pRowCursor.MoveNext()) {
                                            pJunctionFeature = (Feature)pRowCursor.Current;
                                            sFromID = (string)pJunctionFeature[nJunctionIDField];
                                        }
                                    }
                                    pRowCursor = await LayerWrapper.Search(pJunctionAssetLayer, pToBuffer, SpatialRelationship.Intersects, "");
                                    if (pRowCursor != null) {
                                        if (pRowCursor.MoveNext()) {
                                            pJunctionFeature = (Feature)pRowCursor.Current;
                                            sToID = (string)pJunctionFeature[nJunctionIDField];
                                        }
                                    }
                                    // For part 0, sNewJunctionID is still empty, so these lines
                                    // change nothing. For later parts, an end with no junction
                                    // found gets the junction created at part 0, with the from end
                                    // taking priority over the to end.
                                    if (string.IsNullOrEmpty(sFromID)) {
                                        sFromID = sNewJunctionID;
                                    }
                                    else if (string.IsNullOrEmpty(sToID)) {
                                        sToID = sNewJunctionID;
                                    }
                                    // Part 0 reuses the original feature and model pipe. Later
                                    // parts become new pipes. A junction is created only here, at
                                    // whichever end had none. Its ID uses the pipe ID and the
                                    // 1-based crossing index, e.g. P1_SPLIT_JNT1.
                                    if (iPart == 0) {
                                        double rX = 0;
                                        double rY = 0;
                                        // At most one junction is created per cut. When both ends
                                        // of part 0 already have junctions, sNewJunctionID stays
                                        // empty and no junction is added.
                                        if (string.IsNullOrEmpty(sFromID)) {
                                            sFromID = sAssetId + "_SPLIT_JNT" + (nFeatureCount + 1).ToString();
                                            sNewJunctionID = sFromID;
                                            junctionRowBuffer["Shape"] = fromPt;
                                            rX = fromPt.X;
                                            rY = fromPt.Y;
                                        }
                                        else if (string.IsNullOrEmpty(sToID)) {
                                            sToID = sAssetId + "_SPLIT_JNT" + (nFeatureCount + 1).ToString();
                                            junctionRowBuffer["Shape"] = toPt;
                                            sNewJunctionID = sToID;
                                            rX = toPt.X;
                                            rY = toPt.Y;
                                        }
                                        if (!string.IsNullOrEmpty(sNewJunctionID)) {
                                            // An existing model junction with the same ID blocks
                                            // both the model entry and the feature insert, but the
                                            // pipe still references that ID.
                                            Junction pElm = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sNewJunctionID);
                                            if (pElm == null) {
                                                Junction pNewJunction = new Junction {
                                                    AssetId = sNewJunctionID,
                                                    BaseDemand = 0,
                                                    Elevation = GetPipeAverageElevation(pModelInfo, sCrossingId),
                                                    X = rX,
                                                    Y = rY
                                                };
                                                junctionRowBuffer[nJunctionIDField] = sNewJunctionID;
                                                // The junction insert is flushed right away, whereas
                                                // pipe inserts wait for the single flush after the
                                                // loop.
                                                junctionInsertCursor.Insert(junctionRowBuffer);
                                                pModelInfo.Junctions.Add(pNewJunction);
                                                junctionInsertCursor.Flush();
                                            }
                                        }
                                        // The original feature keeps its object ID and asset ID;
                                        // only its shape, vertices, end nodes and unrounded length
                                        // are replaced by part 0.
                                        pPipe.Points = GISTools.GetVertixPoints(pPts);
                                        pPipe.FromNodeId = sFromID;
                                        pPipe.ToNodeId = sToID;
                                        pPipe.Length = (float)rLength; 
                                        pFeaure.SetShape(wPart);
                                        pFeaure.Store();
                                    }
                                    else { 
                                        // The new ID joins the pipe ID, the 1-based crossing index
                                        // and the part index, e.g. P1_SPLIT1_1 for part 1 of the
                                        // first crossing.
                                        sNewPipeId = sAssetId + "_SPLIT" + (nFeatureCount + 1).ToString()+"_"+ iPart.ToString();
                                        Pipe pNewPipe = new Pipe() {
                                            AssetId = sNewPipeId,
                                            FromNodeId = sFromID,
                                            ToNodeId = sToID,
                                            Length = (float)Math.Round(rLength, 2),
                                            Diameter = pPipe.Diameter,
                                            Roughness = pPipe.Roughness,
                                            MinorLoss = pPipe.MinorLoss,
                                            InitialStatus = pPipe.InitialStatus,
                                            Points = GISTools.GetVertixPoints(pPts)
                                        };
                                        // Only the shape and asset ID are written to the new
                                        // feature row; diameter, roughness, minor loss and status
                                        // are copied to the model pipe only.
                                        rowBuffer["Shape"] = wPart;
                                        rowBuffer[nAssetIDField] = sNewPipeId;
                                        insertCursor.Insert(rowBuffer);
                                        pModelInfo.Pipes.Add(pNewPipe);
                                        MsgInfo pMsgInfoNew = new MsgInfo();
                                        pMsgInfoNew.IsValidation = true;
                                        pMsgInfoNew.ValidationCategory = "Asset";
                                        pMsgInfoNew.Table = "Pipe";
                                        pMsgInfoNew.WarningLevel = "1";
                                        pMsgInfoNew.AssetID = sNewPipeId;
                                        pMsgInfoNew.Field = "Geometry";
                                        pMsgInfoNew.Description = "A new pipe has been inserted.";
                                        ServiceModule.ShowMsg(pMsgInfoNew);
                                    }
                                    iPart++;
                                    pJunctionFeature = null;
                                }
                            }
                            else {
                                // Reported when the cut returns null or a single part; the
                                // crossing pipe is still cut below.
                                MsgInfo pMsgInfoFailed = new MsgInfo();
                                pMsgInfoFailed.IsValidation = true;
                                pMsgInfoFailed.ValidationCategory = "Asset";
                                pMsgInfoFailed.Table = "Pipe";
                                pMsgInfoFailed.WarningLevel = "1";
                                pMsgInfoFailed.AssetID = sAssetId;
                                pMsgInfoFailed.Field = "Geometry";
                                pMsgInfoFailed.Description ="Pipe split failed.";
                                ServiceModule.ShowMsg(pMsgInfoFailed);
                            }
                            // The crossing pipe is cut by pPipeGeo, the pipe's shape before this
                            // crossing split it, not by the stored part 0. This runs whether or not
                            // the first cut succeeded.
                            newPipes = GeometryEngine.Instance.Cut(pCutter, (Polyline)pPipeGeo);
                            // No junction is created for the crossing pipe's parts; their end IDs
                            // come only from junctions found within rSearchDist.
                            if ((newPipes != null) && newPipes.ToList().Count > 1) {
                                int iPart = 0;
                                foreach (Polyline wPart in newPipes) {
                                    List<MapPoint> pPts = new List<MapPoint>();
                                    foreach (MapPoint pt in wPart.Points) {
                                        pPts.Add(pt);
                                    }
                                    if (pPts.Count < 2)
                                        continue;
                                    string sFromID = "";
                                    string sToID = "";
                                    string sNewPipeId = "";
                                    MapPoint fromPt = pPts[0];
                                    MapPoint toPt = pPts[pPts.Count - 1];
                                    Geometry pFromBuffer = GeometryEngine.Instance.Buffer(fromPt, rSearchDist);
                                    Geometry pToBuffer = GeometryEngine.Instance.Buffer(toPt, rSearchDist);
                                    double rLength = GISTools.GetPipeLength(wPart);
                                    Feature pJunctionFeature = null;
                                    RowCursor pRowCursor = await LayerWrapper.Search(pJunctionAssetLayer, pFromBuffer, SpatialRelationship.Intersects, "");
                                    if (pRowCursor != null) {
                                        if (pRowCursor.MoveNext()) {
                                            pJunctionFeature = (Feature)pRowCursor.Current;
                                            sFromID = (string)pJunctionFeature[nJunctionIDField];
                                        }
                                    }
                                    pRowCursor = await LayerWrapper.Search(pJunctionAssetLayer, pToBuffer, SpatialRelationship.Intersects, "");
                                    if (pRowCursor != null) {
                                        if (pRowCursor.MoveNext()) {
                                            pJunctionFeature = (Feature)pRowCursor.Current;
                                            sToID = (string)pJunctionFeature[nJunctionIDField];
                                        }
                                    }
                                    if (iPart == 0) {
                                        // Part 0 replaces the crossing pipe's shape, vertices, end
                                        // nodes and length; the crossing feature keeps its ID.
                                        pCrossingPipe.Points = GISTools.GetVertixPoints(pPts);
                                        pCrossingPipe.FromNodeId = sFromID;
                                        pCrossingPipe.ToNodeId = sToID;
                                        pCrossingPipe.Length = (float)rLength;
                                        pCrossingFeaure.SetShape(wPart);
                                        pCrossingFeaure.Store();
                                    }
                                    else {
                                        // This ID has the crossing pipe ID, the pipe ID and the part
                                        // index, e.g. P7_P1_SPLIT1 for part 1.
                                        sNewPipeId = sCrossingId + "_" + sAssetId + "_SPLIT" + iPart.ToString();
                                        Pipe pNewPipe = new Pipe() {
                                            AssetId = sNewPipeId,
                                            FromNodeId = sFromID,
                                            ToNodeId = sToID,
                                            Length = (float)Math.Round(rLength, 2),
                                            Diameter = pCrossingPipe.Diameter,
                                            Roughness = pCrossingPipe.Roughness,
                                            MinorLoss = pCrossingPipe.MinorLoss,
                                            InitialStatus = pCrossingPipe.InitialStatus,
                                            Points = GISTools.GetVertixPoints(pPts)
                                        };
                                        // The crossing pipe is in the same layer, so its extra
                                        // parts go through the same pipe insert cursor and buffer.
                                        rowBuffer["Shape"] = wPart;
                                        rowBuffer[nAssetIDField] = sNewPipeId;
                                        insertCursor.Insert(rowBuffer);
                                        pModelInfo.Pipes.Add(pNewPipe);
                                        MsgInfo pMsgInfoNew = new MsgInfo();
                                        pMsgInfoNew.IsValidation = true;
                                        pMsgInfoNew.ValidationCategory = "Asset";
                                        pMsgInfoNew.Table = "Pipe";
                                        pMsgInfoNew.WarningLevel = "1";
                                        pMsgInfoNew.AssetID = sNewPipeId;
                                        pMsgInfoNew.Field = "Geometry";
                                        pMsgInfoNew.Description = "A new pipe has been inserted.";
                                        ServiceModule.ShowMsg(pMsgInfoNew);
                                    }
                                    iPart += 1;
                                    pJunctionFeature = null;
                                }
                            }
                            // The next crossing cuts the stored part 0, not the original shape.
                            pPipeGeo = pFeaure.GetShape();
                        }
                        // Counts accepted crossings for this pipe in both modes; in fix mode it
                        // also gives the 1-based crossing index used in the new IDs.
                        nFeatureCount++;
                    }
                    // Each pipe with at least one crossing gets one message and is recorded once
                    // by object ID, whatever its number of crossings.
                    if(nFeatureCount > 0) {
                        MsgInfo pMsgInfo = new MsgInfo();
                        pMsgInfo.IsValidation = true;
                        pMsgInfo.ValidationCategory = "Asset";
                        pMsgInfo.Table = "Pipe";
                        pMsgInfo.WarningLevel = "1";
                        pMsgInfo.AssetID = sAssetId;
                        pMsgInfo.Field = "Geometry";
                        pMsgInfo.Description = "Potential connectivity issue with " + nFeatureCount.ToString() + " crossing pipe(s) found.";
                        ServiceModule.ShowMsg(pMsgInfo);
                        long nObjId = pFeaure.GetObjectID();
                        pObjectIDList.Add(nObjId);
                    }
                }
                // This is the number of flagged pipes, not crossings. In detect-only mode, two
                // crossing pipes that are both scanned and both modelled are each flagged.
                int nCrossingPipeCount = pObjectIDList.Count;
                if (nCrossingPipeCount < 1) {
                    ServiceModule.ShowMsg("No crossing pipes have been found.", MessageCategory.Error);
                    return;
                }
                if (bFix) {
                    // Fix mode reports the same flagged-pipe count, worded as pairs.
                    ServiceModule.ShowMsg(nCrossingPipeCount.ToString() + " pair(s) of crossing pipes have been found.", MessageCategory.Error);
                }
                else {
                    if (nCrossingPipeCount > 1)
                        ServiceModule.ShowMsg(nCrossingPipeCount.ToString() + " crossing pipes have been found.", MessageCategory.Error);
                    else
                        ServiceModule.ShowMsg("1 crossing pipe has been found.", MessageCategory.Error);
                }
                if (!bFix) {
                    // Clears the selection on every layer of the active map, then selects only the
                    // flagged pipes on the pipe layer.
                    MapView.Active.Map.ClearSelection();
                    QueryFilter queryFilter = new QueryFilter { ObjectIDs = pObjectIDList };
                    pActiveAssetLayer.Select(queryFilter);
                }
                else {
                    // Writes the pipe inserts buffered during the loop before the scenario data is
                    // saved and the edit is logged.
                    insertCursor.Flush();
                    AssetService.GetInstance().SaveActiveScenarioData();
                    Logger.AddLog(LogArea.Connectivity, LogAction.Edit, "Connectivity", "", "Fix crossing pipes.");
                }
            });
        }
    }
}
