/*
 * Finds pipe features that cross other pipes, where both pipes map to conduits of the loaded SWMM
 * model, and when bFix is set splits both pipes at each crossing. The method first checks the
 * model, layers and ID fields. Then, on the ArcGIS main thread, it walks the selected pipes (or
 * every pipe when none is selected), searches each one for crossing pipes and reports each pipe
 * that has a crossing as a validation message. In fix mode the first part of every split keeps the
 * existing feature and conduit, and later parts become new features and conduits; feature classes
 * and the in-memory model lists are changed together and the scenario is saved at the end. Without
 * bFix the found pipes are selected on the map instead.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AquaView;
using CyneTra.AssetModule;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Editor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Prism.Modularity;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        /// <summary>
        /// Each failed precondition shows a warning and returns: no conduits, no junctions, no pipe
        /// layer, a non-native geodatabase, or an ID field that is empty or not present in its
        /// layer. pStatusInfo, when given, receives progress and is polled for cancellation.
        /// Results come out only as messages, edits and the map selection.
        /// </summary>
        public static async Task SearchSWMMCrossingPipeAsync(bool bFix = false, ProgressStatusInfo pStatusInfo = null)
        {
            var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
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

            // regInfo supplies the pipe and junction ID field names and the search buffer used
            // below.
            var regInfo = AssetService.GetInstance().AssetRegInfo;

            var pActiveAssetLayer = AssetModule.AssetModule.GetPipeLayer();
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

            string sPipeIDField = regInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Warning);
                return;
            }

            // Field indexes are looked up once and reused for every row read and written. This
            // includes the crossing pipes, which come from the same layer.
            int nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, sPipeIDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the pipe asset ID field.", MessageCategory.Warning);
                return;
            }

            // Asset type 0 is used whichever branch is taken, so the same junction layer and ID
            // field mapping apply in every case.
            int nJntAssetType = regInfo.IsWater() ? 0 : 0;
            var pJunctionAssetLayer = AssetModule.AssetModule.GetAssetLayer(nJntAssetType);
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

            // Radius of the buffer drawn around each part end to look for an existing junction. A
            // zero or negative setting falls back to 0.01 in the geometry's units.
            double rSearchDist = regInfo.EditConnectivityBuffer;
            if (rSearchDist <= 0) rSearchDist = 0.01;

            int nTotal = 0;
            int nCounter = 0;

            // ArcGIS Pro SDK geodatabase cursors and edits must run on the thread that
            // QueuedTask.Run provides, so every read and write below happens inside this block.
            await QueuedTask.Run(async () =>
            {
                RowCursor pAssetCursor = null;
                // A non-empty selection limits the check to the selected pipes. Otherwise the
                // whole layer is searched, and nTotal follows whichever set is used.
                Selection pSelection = pActiveAssetLayer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                    nTotal = (int)pSelection.GetCount();
                }
                if (pAssetCursor == null)
                {
                    pAssetCursor = await LayerWrapper.Search(pActiveAssetLayer);
                    nTotal = (int)(await LayerWrapper.GetCount(pActiveAssetLayer));
                }
                if (pAssetCursor == null) return;

                // Holds the object ID of each pipe with at least one crossing, for the final count
                // and, in check mode, the map selection.
                List<long> pObjectIDList = new List<long>();

                // Insert cursors and row buffers exist only in fix mode. One row buffer serves
                // every new pipe part and another serves every new junction. Only the shape and
                // the ID field are written into them before each insert.
                InsertCursor insertCursor = null;
                RowBuffer rowBuffer = null;

                InsertCursor junctionInsertCursor = null;
                RowBuffer junctionRowBuffer = null;

                if (bFix)
                {
                    var pFeatureClass = pActiveAssetLayer.GetFeatureClass();
                    insertCursor = pFeatureClass.CreateInsertCursor();
                    rowBuffer = pFeatureClass.CreateRowBuffer();

                    var pJunctionFeatureClass = pJunctionAssetLayer.GetFeatureClass();
                    junctionInsertCursor = pJunctionFeatureClass.CreateInsertCursor();
                    junctionRowBuffer = pJunctionFeatureClass.CreateRowBuffer();
                }

                while (pAssetCursor.MoveNext())
                {
                    // The percentage is integer division taken before nCounter is incremented.
                    // With 200 pipes, the fourth row gives 100 * 3 / 200 = 1. Progress is reported
                    // only when the value rises, so each percentage is sent at most once.
                    if (pStatusInfo != null && nTotal > 0)
                    {
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            break;
                        }
                        var percentComplete = 100 * nCounter / nTotal;
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }
                        nCounter++;
                    }

                    var pFeaure = (Feature)pAssetCursor.Current;

                    // Pipes with no asset ID, or with no conduit of that ID in the model, are
                    // skipped, so only modelled pipes are checked.
                    string sAssetId = (string)pFeaure[nAssetIDField];
                    if (string.IsNullOrEmpty(sAssetId)) continue;

                    var pPipe = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sAssetId);
                    if (pPipe == null) continue;

                    // Excludes the pipe itself from the search. A single quote in the ID is
                    // doubled for the SQL literal, so O'B becomes O''B.
                    string sFilter = sPipeIDField + "<>'" + sAssetId.Replace("'", "''") + "'";
                    var pPipeGeo = pFeaure.GetShape();

                    // Crosses returns lines whose interiors meet. Pipes that only touch at an end
                    // point, as connected pipes do, are not returned.
                    var pCrossingPipeCursor = await LayerWrapper.Search(pActiveAssetLayer, pPipeGeo, sFilter, SpatialRelationship.Crosses);
                    if (pCrossingPipeCursor == null) continue;

                    // Counts the crossing pipes of this pipe that are in the model. Its value plus
                    // one also numbers the junction and pipe parts made for the current crossing.
                    int nFeatureCount = 0;

                    List<Polyline> crossingLines = new();
                    while (pCrossingPipeCursor.MoveNext())
                    {
                        var pCrossingFeaure = (Feature)pCrossingPipeCursor.Current;

                        string sCrossingId = (string)pCrossingFeaure[nAssetIDField];
                        if (string.IsNullOrEmpty(sCrossingId)) continue;

                        var pCrossingPipe = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sCrossingId);
                        if (pCrossingPipe == null) continue;

                        crossingLines.Add((Polyline)pCrossingFeaure.GetShape());

                        if (bFix)
                        {
                            Polyline pCutter = (Polyline)pCrossingFeaure.GetShape();

                            // The pipe is cut by the crossing line. More than one resulting part
                            // means a real split; otherwise a "Pipe split failed" message is shown
                            // and only the reverse cut is tried.
                            var newPipes = GeometryEngine.Instance.Cut((Polyline)pPipeGeo, pCutter);
                            if (newPipes != null && newPipes.ToList().Count > 1)
                            {
                                int nParts = 0;
                                string sNewJunctionID = "";
                                foreach (var item in newPipes)
                                {
                                    // A part with fewer than two points is skipped without
                                    // advancing nParts, so the next valid part can still be
                                    // treated as the first.
                                    List<MapPoint> pPts = new List<MapPoint>();
                                    foreach (var pt in ((Polyline)item).Points)
                                    {
                                        pPts.Add(pt);
                                    }
                                    if (pPts.Count < 2) continue;

                                    string sFromID = "";
                                    string sToID = "";
                                    string sNewPipeId = "";

                                    var fromPt = pPts[0];
                                    var toPt = pPts[pPts.Count - 1];

                                    // Find junction on both ends
                                    var pFromBuffer = GeometryEngine.Instance.Buffer(fromPt, rSearchDist);
                                    var pToBuffer = GeometryEngine.Instance.Buffer(toPt, rSearchDist);

                                    // Each part end gets its own buffer, so the from and to
                                    // junction searches are independent.
                                    double rLength = GISTools.GetPipeLength(item);
                                    Feature pJunctionFeature = null;

                                    // Find FromID
                                    var pRowCursor = await LayerWrapper.Search(pJunctionAssetLayer, pFromBuffer, SpatialRelationship.Intersects, "");
                                    if (pRowCursor != null)
                                    {
                                        while (pRowCursor.MoveNext())
                                        {
                                            pJunctionFeature = (Feature)pRowCursor.Current;
                                            sFromID = (string)pJunctionFeature[nJunctionIDField];
                                            break;
                                        }
                                    }

                                    // Find ToID
                                    pRowCursor = await LayerWrapper.Search(pJunctionAssetLayer, pToBuffer, SpatialRelationship.Intersects, "");
                                    if (pRowCursor != null)
                                    {
                                        while (pRowCursor.MoveNext())
                                        {
                                            pJunctionFeature = (Feature)pRowCursor.Current;
                                            sToID = (string)pJunctionFeature[nJunctionIDField];
                                            break;
                                        }
                                    }

                                    // On the first part sNewJunctionID is still empty, so these
                                    // lines change nothing and the missing end is handled in the
                                    // block below. On later parts a missing from end takes the
                                    // junction made for the first part, and a missing to end takes
                                    // it only when the from end was found. For example, P1 cut
                                    // into A and B: A's to end has no junction, so P1_SPLIT_JNT1
                                    // is made there, and B's from end, which also finds none, gets
                                    // P1_SPLIT_JNT1.
                                    if (string.IsNullOrEmpty(sFromID))
                                    {
                                        sFromID = sNewJunctionID;
                                    }
                                    else
                                    {
                                        if (string.IsNullOrEmpty(sToID))
                                        {
                                            sToID = sNewJunctionID;
                                        }
                                    }

                                    // The first part keeps the original feature and conduit. The
                                    // end with no junction found within rSearchDist is the cut
                                    // point, and the new junction goes there. It is named from the
                                    // pipe and the crossing index, so the first crossing of P1
                                    // gives P1_SPLIT_JNT1.
                                    if (nParts == 0)
                                    {
                                        // When both ends of the first part already have junctions,
                                        // neither branch runs, sNewJunctionID stays empty and no
                                        // junction is made.
                                        double rX = 0, rY = 0;
                                        if (string.IsNullOrEmpty(sFromID))
                                        {
                                            sFromID = sAssetId + "_SPLIT_JNT" + (nFeatureCount + 1).ToString();
                                            sNewJunctionID = sFromID;
                                            junctionRowBuffer["Shape"] = fromPt;
                                            rX = fromPt.X;
                                            rY = fromPt.Y;
                                        }
                                        else if (string.IsNullOrEmpty(sToID))
                                        {
                                            sToID = sAssetId + "_SPLIT_JNT" + (nFeatureCount + 1).ToString();
                                            junctionRowBuffer["Shape"] = toPt;
                                            sNewJunctionID = sToID;
                                            rX = toPt.X;
                                            rY = toPt.Y;
                                        }

                                        if (!string.IsNullOrEmpty(sNewJunctionID))
                                        {
                                            // The junction is added only when no model junction
                                            // has that ID yet. The feature and the model entry are
                                            // added together. The junction cursor is flushed at
                                            // once after each insert.
                                            var pElm = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sNewJunctionID);
                                            if (pElm == null)
                                            {
                                                var pNewJunction = new Junction
                                                {
                                                    AssetId = sNewJunctionID,
                                                    Elevation = GetPipeAverageElevation(pModelInfo, sCrossingId),
                                                    DepthMax = 10,
                                                    X = rX,
                                                    Y = rY,
                                                };

                                                junctionRowBuffer[nJunctionIDField] = sNewJunctionID;
                                                junctionInsertCursor.Insert(junctionRowBuffer);
                                                pModelInfo.Junctions.Add(pNewJunction);

                                                junctionInsertCursor.Flush();
                                            }
                                        }

                                        // The first part replaces the existing conduit's points,
                                        // end nodes and length, and the existing feature's shape.
                                        // Store writes the feature edit.
                                        pPipe.Points = GISTools.GetVertixPoints(pPts);
                                        pPipe.FromNodeId = sFromID;
                                        pPipe.ToNodeId = sToID;
                                        pPipe.Length = (float)rLength;
                                        pFeaure.SetShape(item);
                                        pFeaure.Store();
                                    }
                                    else
                                    {
                                        // Names come from the pipe, the crossing number and the
                                        // part index. The second part at the first crossing of P1
                                        // is P1_SPLIT1_1.
                                        sNewPipeId = sAssetId + "_SPLIT" + (nFeatureCount + 1).ToString() + "_" + nParts.ToString();

                                        var pNewPipe = new Conduit
                                        {
                                            AssetId = sNewPipeId,
                                            FromNodeId = sFromID,
                                            ToNodeId = sToID,
                                            Length = (float)Math.Round(rLength, 2),
                                            XSection = pPipe.XSection,
                                            Roughness = pPipe.Roughness,
                                            Points = GISTools.GetVertixPoints(pPts)
                                        };

                                        // The new pipe feature gets only the part shape and the
                                        // new asset ID. Its conduit copies cross-section and
                                        // roughness from the pipe being split, and its length is
                                        // rounded to two decimals.
                                        rowBuffer["Shape"] = item;
                                        rowBuffer[nAssetIDField] = sNewPipeId;
                                        insertCursor.Insert(rowBuffer);
                                        pModelInfo.Conduits.Add(pNewPipe);

                                        // One validation message is shown for each inserted
                                        // conduit, keyed by the new ID.
                                        MsgInfo pMsgInfoNew = new MsgInfo();
                                        pMsgInfoNew.IsValidation = true;
                                        pMsgInfoNew.ValidationCategory = "Asset";
                                        pMsgInfoNew.Table = "Conduit";
                                        pMsgInfoNew.WarningLevel = "1";
                                        pMsgInfoNew.AssetID = sNewPipeId;
                                        pMsgInfoNew.Field = "Geometry";
                                        pMsgInfoNew.Description = "A new conduit has been inserted.";
                                        ServiceModule.ShowMsg(pMsgInfoNew);
                                    }

                                    nParts++;

                                    pJunctionFeature = null;

                                }
                            }
                            else
                            {
                                // Shown when the cut gives no parts or only one, keyed by the pipe
                                // being checked.
                                MsgInfo pMsgInfoFailed = new MsgInfo();
                                pMsgInfoFailed.IsValidation = true;
                                pMsgInfoFailed.ValidationCategory = "Asset";
                                pMsgInfoFailed.Table = "Conduit";
                                pMsgInfoFailed.WarningLevel = "1";
                                pMsgInfoFailed.AssetID = sAssetId;
                                pMsgInfoFailed.Field = "Geometry";
                                pMsgInfoFailed.Description = "Pipe split failed.";
                                ServiceModule.ShowMsg(pMsgInfoFailed);
                            }

                            // Reverse cut: the crossing line is cut by pPipeGeo. ArcGIS Pro
                            // geometries are immutable, so this is still the shape the pipe had
                            // before the cut above, not the first part stored in the feature.
                            newPipes = GeometryEngine.Instance.Cut((Multipart)pCutter, (Polyline)pPipeGeo);
                            if (newPipes != null && newPipes.ToList().Count > 1)
                            {
                                int nParts = 0;
                                foreach (var item in newPipes)
                                {
                                    List<MapPoint> pPts = new List<MapPoint>();
                                    foreach (var pt in ((Polyline)item).Points)
                                    {
                                        pPts.Add(pt);
                                    }
                                    if (pPts.Count < 2) continue;

                                    string sFromID = "";
                                    string sToID = "";
                                    string sNewPipeId = "";

                                    var fromPt = pPts[0];
                                    var toPt = pPts[pPts.Count - 1];

                                    // Find junction on both ends
                                    var pFromBuffer = GeometryEngine.Instance.Buffer(fromPt, rSearchDist);
                                    var pToBuffer = GeometryEngine.Instance.Buffer(toPt, rSearchDist);

                                    double rLength = GISTools.GetPipeLength(item);
                                    Feature pJunctionFeature = null;

                                    // Find FromID
                                    var pRowCursor = await LayerWrapper.Search(pJunctionAssetLayer, pFromBuffer, SpatialRelationship.Intersects, "");
                                    if (pRowCursor != null)
                                    {
                                        while (pRowCursor.MoveNext())
                                        {
                                            pJunctionFeature = (Feature)pRowCursor.Current;
                                            sFromID = (string)pJunctionFeature[nJunctionIDField];
                                            break;
                                        }
                                    }

                                    // Find ToID
                                    pRowCursor = await LayerWrapper.Search(pJunctionAssetLayer, pToBuffer, SpatialRelationship.Intersects, "");
                                    if (pRowCursor != null)
                                    {
                                        while (pRowCursor.MoveNext())
                                        {
                                            pJunctionFeature = (Feature)pRowCursor.Current;
                                            sToID = (string)pJunctionFeature[nJunctionIDField];
                                            break;
                                        }
                                    }

                                    // The first part of the crossing line replaces the crossing
                                    // conduit's points, nodes and length, and the crossing
                                    // feature's shape.
                                    if (nParts == 0)
                                    {
                                        pCrossingPipe.Points = GISTools.GetVertixPoints(pPts);
                                        pCrossingPipe.FromNodeId = sFromID;
                                        pCrossingPipe.ToNodeId = sToID;
                                        pCrossingPipe.Length = (float)rLength;
                                        pCrossingFeaure.SetShape(item);
                                        pCrossingFeaure.Store();
                                    }
                                    else
                                    {
                                        // Names use only the crossing pipe and the part index, so
                                        // the first extra part of P12 is P12_SPLIT1. A number already
                                        // taken moves on to the next free one.
                                        int nSuffix = nParts;
                                        // The uniqueness check runs against the model's conduit
                                        // list, which already contains parts added earlier in this
                                        // run.
                                        do
                                        {
                                            sNewPipeId = sCrossingId + "_SPLIT" + nSuffix.ToString();
                                            nSuffix++;
                                        } while (pModelInfo.Conduits.Any(p => p.AssetId == sNewPipeId));

                                        var pNewPipe = new Conduit
                                        {
                                            AssetId = sNewPipeId,
                                            FromNodeId = sFromID,
                                            ToNodeId = sToID,
                                            Length = (float)Math.Round(rLength, 2),
                                            XSection = pCrossingPipe.XSection,
                                            Roughness = pCrossingPipe.Roughness,
                                            Points = GISTools.GetVertixPoints(pPts)
                                        };

                                        // The same shared buffer and insert cursor as for the
                                        // pipe's own parts are used. Cross-section and roughness
                                        // come from the crossing conduit.
                                        rowBuffer["Shape"] = item;
                                        rowBuffer[nAssetIDField] = sNewPipeId;
                                        insertCursor.Insert(rowBuffer);
                                        pModelInfo.Conduits.Add(pNewPipe);

                                        MsgInfo pMsgInfoNew = new MsgInfo();
                                        pMsgInfoNew.IsValidation = true;
                                        pMsgInfoNew.ValidationCategory = "Asset";
                                        pMsgInfoNew.Table = "Conduit";
                                        pMsgInfoNew.WarningLevel = "1";
                                        pMsgInfoNew.AssetID = sNewPipeId;
                                        pMsgInfoNew.Field = "Geometry";
                                        pMsgInfoNew.Description = "A new conduit has been inserted.";
                                        ServiceModule.ShowMsg(pMsgInfoNew);
                                    }

                                    nParts++;

                                    pJunctionFeature = null;
                                }
                            }

                            // Reloads the pipe's geometry from the feature. After a split the
                            // feature holds only its first part, so the next crossing line cuts
                            // that part.
                            pPipeGeo = pFeaure.GetShape();
                        }
                        // Counted for every modelled crossing pipe, whether or not the split
                        // succeeded and whether or not bFix is set.
                        nFeatureCount++;
                    }

                    // One summary message is shown for each pipe with crossings, giving how many
                    // were found. The pipe's object ID is then recorded.
                    if (nFeatureCount > 0)
                    {
                        MsgInfo pMsgInfo = new MsgInfo();
                        pMsgInfo.IsValidation = true;
                        pMsgInfo.ValidationCategory = "Asset";
                        pMsgInfo.Table = "Conduit";
                        pMsgInfo.WarningLevel = "1";
                        pMsgInfo.AssetID = sAssetId;
                        pMsgInfo.Field = "Geometry";
                        pMsgInfo.Description = "Potential connectivity issue with " + nFeatureCount.ToString() + " crossing pipe(s) found.";
                        ServiceModule.ShowMsg(pMsgInfo);

                        long nObjId = pFeaure.GetObjectID();
                        pObjectIDList.Add(nObjId);
                    }
                }

                // The count is of pipes with crossings, not of crossing pairs. A pair in which
                // both pipes are processed is counted twice.
                int nCrossingPipeCount = pObjectIDList.Count;
                if (nCrossingPipeCount < 1)
                {
                    ServiceModule.ShowMsg("No crossing pipes have been found.", MessageCategory.Warning);
                    return;
                }

                if (nCrossingPipeCount > 1)
                    ServiceModule.ShowMsg(nCrossingPipeCount.ToString() + " crossing pipes have been found.", MessageCategory.Warning);
                else
                    ServiceModule.ShowMsg("1 crossing pipe has been found.", MessageCategory.Warning);

                // In check mode the map selection is replaced by the pipes found, and nothing is
                // edited or saved.
                if (!bFix)
                {
                    MapView.Active.Map.ClearSelection();
                    QueryFilter queryFilter = new QueryFilter { ObjectIDs = pObjectIDList };
                    BasicFeatureLayer basicFeatureLayer = (BasicFeatureLayer)pActiveAssetLayer;
                    basicFeatureLayer.Select(queryFilter);

                    return;
                }

                // The pipe insert cursor is flushed once here, unlike the junction cursor, which
                // is flushed after each insert. Then the scenario data is saved and the fix is
                // logged.
                insertCursor.Flush();

                AssetService.GetInstance().SaveActiveScenarioData();
                CyneTra.Application.Logger.AddLog(LogArea.Asset, LogAction.Update, "Connectivity", "", "Fix crossing pipes.");
            });
        }
    }
}
