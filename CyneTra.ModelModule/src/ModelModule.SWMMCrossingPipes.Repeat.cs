/*
 * Finds modeled pipes whose lines cross other modeled pipes and, on request, splits both pipes
 * where they cross. The static method first checks the SWMM model data, the pipe and junction
 * layers and their ID fields, stopping with a message at the first failed check. It then runs on
 * the ArcGIS worker thread and walks the selected pipes, or every pipe if none are selected,
 * querying each one for crossing pipes. In report mode it posts one validation message per
 * offending pipe and selects those pipes on the map. In fix mode it cuts both lines, writes the
 * first piece back into the existing feature and conduit, inserts the other pieces as new features
 * and conduits, can add a junction at the crossing, and then flushes and saves the scenario,
 * keeping the in-memory model lists and the layer features in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.AquaView.Contracts;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Info;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Unity;


namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    { 
        /// <summary>
        /// With bFix false the method only reports and selects; with bFix true it edits the
        /// geodatabase and the SWMM model lists. When pStatusInfo is given, it receives progress
        /// reports and is checked for cancellation once per pipe.
        /// </summary>
        public static async Task SearchSWMMCrossingPipeAsync(bool bFix = false, ProgressStatusInfo pStatusInfo = null)
        {               
            // validate the swmm model
            var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            // At least one conduit is required, because every pipe and every crossing pipe is
            // matched to a conduit by asset ID and anything without a match is skipped.
            if (pModelInfo == null || pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find digital twin data.");
                return;
            }
            if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find junction data.");
                return;
            }

            // The registration info supplies the pipe and junction ID field names, the junction
            // layer mapping and the search buffer used further down.
            var regInfo = AssetService.GetInstance().AssetRegInfo;

            // validate the conduit layer
            var pActiveAssetLayer = AssetModule.AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.");
                return;
            }
            // Checked before any field lookups; if the workspace is not a native digital twin, the
            // tool stops with a message and nothing is read.
            if (!await GISTools.IsNativeDigitalTwinAsync())
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.");
                return;
            }
            var sPipeIDField = regInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.");
                return;
            }
            // The returned index is used to read and write the asset ID on pipe rows, on both
            // found features and inserted row buffers; a negative value means the field is
            // missing.
            var nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, sPipeIDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the pipe asset ID field.");
                return;
            }


            // validate the junction layer
            var nJntAssetType = regInfo.IsWater() ? 0 : 0;
            var pJunctionAssetLayer = AssetModule.AssetModule.GetAssetLayer(nJntAssetType);
            if (pJunctionAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the junction layer.");
                return;
            }
            var sJunctionIDField = regInfo.LayerMappingInfo(nJntAssetType).IDField;
            if (string.IsNullOrEmpty(sJunctionIDField))
            {
                ServiceModule.ShowMsg("Junction ID field is empty.");
                return;
            }
            // Junction IDs are read through this index when matching piece ends to junctions, and
            // written through it when a new junction row is inserted.
            var nJunctionIDField = await LayerWrapper.FindFieldAsync(pJunctionAssetLayer, sJunctionIDField);
            if (nJunctionIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the junction asset ID field.");
                return;
            }
            // define the search distance
            var rSearchDist = regInfo.EditConnectivityBuffer;
            // A zero or negative buffer is replaced with 0.01, in the units of the endpoint
            // geometry, so the buffers used to look for junctions at piece ends always have some
            // area.
            if (rSearchDist <= 0) rSearchDist = 0.01;                       

            // These counters are declared outside the lambda so that the progress code inside the
            // worker task can read and update them.
            var nTotal = 0;
            var nCounter = 0;
            // Geodatabase cursors, edits and selections in ArcGIS Pro have to run inside
            // QueuedTask.Run, so all search and edit work happens in this block.
            await QueuedTask.Run(async () =>
            {
                // search for the selected assets
                RowCursor pAssetCursor = null;
                var pSelection = pActiveAssetLayer.GetSelection();
                // An existing selection on the pipe layer limits the check to those pipes, and
                // nTotal is set from the selection count for the progress percentage.
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                    nTotal = (int)pSelection.GetCount();
                }
                // With no selection, or if the selection search returned nothing, the whole pipe
                // layer is searched and nTotal becomes the layer's row count.
                if (pAssetCursor == null)
                {
                    pAssetCursor = await LayerWrapper.Search(pActiveAssetLayer);
                    nTotal = (int)await LayerWrapper.GetCount(pActiveAssetLayer);
                }
                if (pAssetCursor == null) return;

                // looping for each asset to search for crossing pipes
                var pObjectIDList = new List<long>();
                InsertCursor insertCursor = null;
                RowBuffer pRowBuffer = null;
                InsertCursor junctionInsertCursor = null;
                RowBuffer junctionRowBuffer = null;
                // Insert cursors and row buffers exist only in fix mode; in report mode they stay
                // null, and every use of them is inside a bFix branch or after the report-mode
                // return.
                if (bFix)
                {
                    var pPipeFeatureClass = pActiveAssetLayer.GetFeatureClass();
                    insertCursor = (pPipeFeatureClass as ArcGIS.Core.Data.Table).CreateInsertCursor();
                    pRowBuffer = (pPipeFeatureClass as ArcGIS.Core.Data.Table).CreateRowBuffer();
                    var pJunctionFeatureClass = pJunctionAssetLayer.GetFeatureClass();
                    junctionInsertCursor = (pJunctionFeatureClass as ArcGIS.Core.Data.Table).CreateInsertCursor();
                    junctionRowBuffer = (pJunctionFeatureClass as ArcGIS.Core.Data.Table).CreateRowBuffer();
                }
                while (pAssetCursor.MoveNext())
                {
                    // check if ProgressStatus has been canceled.
                    if (pStatusInfo != null && nTotal > 0)
                    {
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            break;
                        }
                        // Integer division: with nCounter 25 and nTotal 200 the result is 12. A
                        // report is sent only when the value rises above the highest one reported
                        // so far, so the same percentage is not reported twice.
                        var percentComplete = (100 * nCounter) / nTotal;
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }
                        // The counter is incremented after the percentage is computed, so the
                        // first pipe reports 0 percent. It only advances when a status object is
                        // given.
                        nCounter += 1;
                    }

                    // check if the SWMM Conduit exists
                    var pFeaure = (Feature)pAssetCursor.Current;
                    // The asset ID links the feature to its SWMM conduit; rows with an empty ID
                    // are skipped and do not count as checked pipes.
                    var sAssetId = (string)pFeaure[nAssetIDField];
                    if (string.IsNullOrEmpty(sAssetId))
                    {
                        continue;
                    }
                    // A linear search over the conduit list; pipes with no conduit are skipped.
                    // The match is the live conduit object, so edits made to it below change the
                    // model directly.
                    var pPipe = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sAssetId);
                    if (pPipe == null) continue;

                    // search for crossing pipes
                    var sFilter = sPipeIDField + "<>'" + sAssetId.Replace("'", "''") + "'";
                    var pPipeGeo = pFeaure.GetShape();
                    // Crosses returns pipes whose lines pass through this pipe; the cursor is read
                    // one feature at a time in the loop below.
                    var pCrossingPipeCursor = await LayerWrapper.Search(pActiveAssetLayer, pPipeGeo, sFilter, SpatialRelationship.Crosses);
                    if (pCrossingPipeCursor == null) continue;
                    var nFeatureCount = 0;
                    var crossingLines = new List<Polyline>();
                    while (pCrossingPipeCursor.MoveNext())
                    {
                        var pCrossingFeaure = (Feature)pCrossingPipeCursor.Current;
                        var sCrossingId = (string)pCrossingFeaure[nAssetIDField];
                        if (string.IsNullOrEmpty(sCrossingId))
                        {
                            continue;
                        }
                        // validate the crossing pipe has a SWMM conduit
                        var pCrossingPipe = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sCrossingId);
                        // Crossing pipes that have no conduit are ignored and are neither split
                        // nor counted in nFeatureCount.
                        if (pCrossingPipe == null)
                        {
                            continue;
                        }
                        crossingLines.Add((Polyline)pCrossingFeaure.GetShape());
                        if (bFix)
                        {
                            var pCutter = (Polyline)pCrossingFeaure.GetShape();   
                            // Cut splits this pipe at the crossing line. More than one piece means
                            // the cut worked; otherwise a "Pipe split failed" message is posted
                            // further down.
                            var newPipes = GeometryEngine.Instance.Cut((Polyline)pPipeGeo, pCutter);
                            if (newPipes != null && newPipes.ToList().Count > 1)
                            {
                                var nParts = 0;
                                // Holds the ID of the junction created while handling the first
                                // piece, so later pieces can use it as their end where no junction
                                // is found.
                                var sNewJunctionID = "";
                                foreach (var geo in newPipes)
                                {
                                    var pPts = new List<MapPoint>();
                                    foreach (var pt in ((Polyline)geo).Points) pPts.Add(pt);
                                    // Pieces with fewer than two vertices are skipped before
                                    // nParts is incremented, so the next valid piece takes their
                                    // place as piece 0.
                                    if (pPts.Count < 2)
                                    {
                                        continue;
                                    }
                                    var sFromID = "";
                                    var sToID = "";
                                    var sNewPipeId = "";
                                    var fromPt = pPts[0];
                                    var toPt = pPts[pPts.Count - 1];

                                    // search for the junctions
                                    var pFromBuffer = GeometryEngine.Instance.Buffer(fromPt, rSearchDist);
                                    var pToBuffer = GeometryEngine.Instance.Buffer(toPt, rSearchDist);
                                    var rLength = GISTools.GetPipeLength(geo, false);
                                    Feature pJunctionFeature = null;
                                    // Contains with an empty where clause returns junctions lying
                                    // inside the buffer around the from end.
                                    var pRowCursor = await LayerWrapper.Search(pJunctionAssetLayer, pFromBuffer, SpatialRelationship.Contains, "");
                                    if (pRowCursor != null)
                                    {
                                        if (pRowCursor.MoveNext())
                                        {
                                            pJunctionFeature = (Feature)pRowCursor.Current;
                                            sFromID = (string)pJunctionFeature[nJunctionIDField];
                                        }
                                    }
                                    pRowCursor = await LayerWrapper.Search(pJunctionAssetLayer, pToBuffer, SpatialRelationship.Contains, "");
                                    if (pRowCursor != null)
                                    {
                                        if (pRowCursor.MoveNext())
                                        {
                                            pJunctionFeature = (Feature)pRowCursor.Current;
                                            sToID = (string)pJunctionFeature[nJunctionIDField];
                                        }
                                    }
                                    // Only one empty end is filled, the from end first. On piece 0
                                    // sNewJunctionID is still empty, so this has no effect there;
                                    // on later pieces it joins the piece to the junction created
                                    // for piece 0.
                                    if (string.IsNullOrEmpty(sFromID))
                                    {
                                        sFromID = sNewJunctionID;
                                    }
                                    else if (string.IsNullOrEmpty(sToID))
                                    {
                                        sToID = sNewJunctionID;
                                    }

                                    // update pipe
                                    if (nParts == 0)
                                    {
                                        var rX = 0.0;
                                        var rY = 0.0;
                                        // A missing end on the first piece means this is the
                                        // crossing point. A new junction is named after the pipe
                                        // plus a 1-based crossing index, for example P1_SPLIT_JNT1
                                        // for the first crossing.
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
                                        // A new junction is added only when one end of piece 0 has
                                        // no junction and no junction with that ID is already in
                                        // the model. Its elevation comes from the crossing pipe
                                        // and its maximum depth is set to 10.
                                        if (!string.IsNullOrEmpty(sNewJunctionID))
                                        {
                                            var pElm = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sNewJunctionID);
                                            if (pElm == null)
                                            {
                                                var pNewJunction = new CyneTra.Core.SWMM.Junction
                                                {
                                                    AssetId = sNewJunctionID,
                                                    Elevation = GetPipeAverageElevation(pModelInfo, sCrossingId),
                                                    DepthMax = 10,
                                                    X = rX,
                                                    Y = rY
                                                };
                                                junctionRowBuffer[nJunctionIDField] = sNewJunctionID;
                                                // The junction row is inserted and flushed straight
                                                // away, while new pipe rows are only flushed once
                                                // after all pipes have been processed.
                                                junctionInsertCursor.Insert(junctionRowBuffer);
                                                pModelInfo.Junctions.Add(pNewJunction);
                                                junctionInsertCursor.Flush();
                                            }
                                        }
                                        // The existing conduit gets the piece's vertices, end
                                        // nodes and unrounded length, whereas new conduits store
                                        // their length rounded to two decimals.
                                        pPipe.Points = GISTools.GetVertixPoints(pPts);
                                        pPipe.FromNodeId = sFromID;
                                        pPipe.ToNodeId = sToID;
                                        pPipe.Length = (float)rLength;
                                        // The feature's shape is replaced by piece 0 and saved,
                                        // which shortens the original pipe in the layer.
                                        pFeaure.SetShape(geo);
                                        pFeaure.Store();
                                    }
                                    else
                                    {
                                        // The ID combines the asset ID, a 1-based crossing index
                                        // and the piece number; for pipe P1, second crossing
                                        // (nFeatureCount 1) and piece 1 it gives P1_SPLIT2_1.
                                        sNewPipeId = sAssetId + "_SPLIT" + (nFeatureCount + 1).ToString() + "_" + nParts.ToString();
                                        var pNewPipe = new CyneTra.Core.SWMM.Conduit
                                        {
                                            AssetId = sNewPipeId,
                                            FromNodeId = sFromID,
                                            ToNodeId = sToID,
                                            Length = (float)Math.Round(rLength, 2),
                                            XSection = pPipe.XSection,
                                            Roughness = pPipe.Roughness,
                                            Points = GISTools.GetVertixPoints(pPts)
                                        };
                                        // The pipe row buffer is reused for every insert, and only
                                        // Shape and the asset ID are set here.
                                        pRowBuffer["Shape"] = geo;
                                        pRowBuffer[nAssetIDField] = sNewPipeId;
                                        insertCursor.Insert(pRowBuffer);
                                        // The new conduit copies the cross-section and roughness
                                        // of the pipe it was cut from, and is added to the same
                                        // list that later ID lookups search.
                                        pModelInfo.Conduits.Add(pNewPipe);

                                        var pMsgInfoNew = new CyneTra.Core.Info.MsgInfo();
                                        pMsgInfoNew.IsValidation = true;
                                        pMsgInfoNew.ValidationCategory = "Asset";
                                        pMsgInfoNew.Table = "Conduit";
                                        pMsgInfoNew.WarningLevel = "1";
                                        pMsgInfoNew.AssetID = sNewPipeId;
                                        pMsgInfoNew.Field = "Geometry";
                                        pMsgInfoNew.Description = "A new conduit has been inserted.";
                                        ServiceModule.ShowMsg(pMsgInfoNew);
                                    }
                                    nParts += 1;
                                    pJunctionFeature = null;
                                }                                    
                            }
                            else
                            {
                                // A cut that returns null or a single piece leaves this pipe
                                // unchanged, and the code still goes on to try cutting the
                                // crossing pipe.
                                var pMsgInfoFailed = new CyneTra.Core.Info.MsgInfo();
                                pMsgInfoFailed.IsValidation = true;
                                pMsgInfoFailed.ValidationCategory = "Asset";
                                pMsgInfoFailed.Table = "Conduit";
                                pMsgInfoFailed.WarningLevel = "1";
                                pMsgInfoFailed.AssetID = sAssetId;
                                pMsgInfoFailed.Field = "Geometry";
                                pMsgInfoFailed.Description = "Pipe split failed.";
                                ServiceModule.ShowMsg(pMsgInfoFailed);
                            }

                            // update crossing pipe
                            // try to cut the crossing pipe with the pipe
                            newPipes = GeometryEngine.Instance.Cut(pCutter, (Polyline)pPipeGeo);
                            if (newPipes != null && newPipes.ToList().Count > 1)
                            {
                                var nParts = 0;
                                foreach (var geo in newPipes)
                                {
                                    var pPts = new List<MapPoint>();
                                    foreach (var pt in ((Polyline)geo).Points) pPts.Add(pt);
                                    if (pPts.Count < 2)
                                    {
                                        continue;
                                    }
                                    var sFromID = "";
                                    var sToID = "";
                                    var sNewPipeId = "";
                                    var fromPt = pPts[0];
                                    var toPt = pPts[pPts.Count - 1];

                                    // search for the junctions
                                    var pFromBuffer = GeometryEngine.Instance.Buffer(fromPt, rSearchDist);
                                    var pToBuffer = GeometryEngine.Instance.Buffer(toPt, rSearchDist);
                                    var rLength = GISTools.GetPipeLength(geo, false);
                                    Feature pJunctionFeature = null;
                                    var pRowCursor = await LayerWrapper.Search(pJunctionAssetLayer, pFromBuffer, SpatialRelationship.Contains, "");
                                    if (pRowCursor != null)
                                    {
                                        if (pRowCursor.MoveNext())
                                        {
                                            pJunctionFeature = (Feature)pRowCursor.Current;
                                            sFromID = (string)pJunctionFeature[nJunctionIDField];
                                        }
                                    }
                                    pRowCursor = await LayerWrapper.Search(pJunctionAssetLayer, pToBuffer, SpatialRelationship.Contains, "");
                                    if (pRowCursor != null)
                                    {
                                        if (pRowCursor.MoveNext())
                                        {
                                            pJunctionFeature = (Feature)pRowCursor.Current;
                                            sToID = (string)pJunctionFeature[nJunctionIDField];
                                        }
                                    }
                                    // Piece 0 replaces the crossing pipe's geometry and conduit
                                    // data; its end IDs come only from the junction search, with
                                    // no fall-back to a newly created junction.
                                    if (nParts == 0)
                                    {
                                        // update the original pipe
                                        pCrossingPipe.Points = GISTools.GetVertixPoints(pPts);
                                        pCrossingPipe.FromNodeId = sFromID;
                                        pCrossingPipe.ToNodeId = sToID;
                                        pCrossingPipe.Length = (float)rLength;

                                        pCrossingFeaure.SetShape(geo);
                                        pCrossingFeaure.Store();
                                    }
                                    else
                                    {
                                        // This ID includes the main pipe ID, so cutting the same
                                        // crossing pipe with different pipes gives different IDs.
                                        sNewPipeId = sCrossingId + "_SPLIT_" + sAssetId + "_" + nParts.ToString();
                                        var pNewConduit = new CyneTra.Core.SWMM.Conduit
                                        {
                                            AssetId = sNewPipeId,
                                            FromNodeId = sFromID,
                                            ToNodeId = sToID,
                                            Length = (float)Math.Round(rLength, 2),
                                            XSection = pCrossingPipe.XSection,
                                            Roughness = pCrossingPipe.Roughness,
                                            Points = GISTools.GetVertixPoints(pPts)
                                        };
                                        pRowBuffer["Shape"] = geo;
                                        pRowBuffer[nAssetIDField] = sNewPipeId;
                                        insertCursor.Insert(pRowBuffer);
                                        pModelInfo.Conduits.Add(pNewConduit);

                                        var pMsgInfoNew = new CyneTra.Core.Info.MsgInfo();
                                        pMsgInfoNew.IsValidation = true;
                                        pMsgInfoNew.ValidationCategory = "Asset";
                                        pMsgInfoNew.Table = "Conduit";
                                        pMsgInfoNew.WarningLevel = "1";
                                        pMsgInfoNew.AssetID = sNewPipeId;
                                        pMsgInfoNew.Field = "Geometry";
                                        pMsgInfoNew.Description = "A new conduit has been inserted.";
                                        ServiceModule.ShowMsg(pMsgInfoNew);
                                    }
                                    nParts += 1;
                                    pJunctionFeature = null;
                                }
                            }
                            // The pipe geometry is reloaded from the stored feature, so the next
                            // crossing pipe in this loop is cut against the shortened piece 0, not
                            // the full original line.
                            pPipeGeo = pFeaure.GetShape();
                        }
                        // Every crossing pipe that has a conduit is counted, in both modes and
                        // whether or not the cuts worked.
                        nFeatureCount += 1;
                    }
                    // One message per pipe gives its number of crossings, and the object ID is
                    // kept for selection in report mode.
                    if (nFeatureCount > 0)
                    {
                        var pMsgInfo = new CyneTra.Core.Info.MsgInfo();
                        pMsgInfo.IsValidation = true;
                        pMsgInfo.ValidationCategory = "Asset";
                        pMsgInfo.Table = "Conduit";
                        pMsgInfo.WarningLevel = "1";
                        pMsgInfo.AssetID = sAssetId;
                        pMsgInfo.Field = "Geometry";
                        pMsgInfo.Description = "Potential connectivity issue with " + nFeatureCount.ToString() + " crossing pipe(s) found.";
                        ServiceModule.ShowMsg(pMsgInfo);
                        var nObjId = pFeaure.GetObjectID();
                        pObjectIDList.Add(nObjId);
                    }
                }
                // This counts pipes with at least one crossing, not individual crossings; the
                // message wording changes for zero, one and more than one.
                var nCrossingPipeCount = pObjectIDList.Count;
                if (nCrossingPipeCount < 1)
                {
                    ServiceModule.ShowMsg("No crossing pipes have been found.");
                    return;
                }
                else if (nCrossingPipeCount > 1)
                    ServiceModule.ShowMsg(nCrossingPipeCount + " crossing pipes have been found.");
                else
                    ServiceModule.ShowMsg("1 crossing pipe has been found.");
                // Report mode ends here: the map selection is cleared and only the flagged pipes
                // are selected, and no data is saved.
                if (!bFix)
                {
                    // select features to the active map
                    MapView.Active.Map.ClearSelection();
                    var queryFilter = new QueryFilter
                    {
                        ObjectIDs = pObjectIDList
                    };
                    pActiveAssetLayer.Select(queryFilter);
                    return;
                }
                // Fix mode writes the buffered pipe inserts, saves the active scenario data, which
                // includes the edited model lists, and logs the edit.
                insertCursor.Flush();
                AssetService.GetInstance().SaveActiveScenarioData();
                Logger.AddLog(LogArea.ModelEditor, LogAction.Edit, "Connectivity", "", "Fix crossing pipes.");
            }, TaskCreationOptions.None);
        }        


    }


}
