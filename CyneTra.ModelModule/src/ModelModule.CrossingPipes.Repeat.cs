/*
 * Finds model pipes whose features on the pipe layer cross other pipes and, when asked, cuts both
 * pipes of each crossing into parts, adding new pipe and junction features and model elements.
 * SearchCrossingPipeAsync first checks the model service data, the pipe and junction layers, their
 * ID fields and that the geodatabase is a native digital twin, showing a message and returning at
 * the first failure. The scan runs on a QueuedTask and walks the selected pipes, or the whole pipe
 * layer when nothing is selected. The model held by ModelService and the layer features are edited
 * side by side, so each split updates both the model Pipe or Junction objects and the matching
 * features. In report mode the pipes with crossings are selected on the map; in fix mode the
 * queued inserts are flushed and the active scenario data is saved.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.AquaView.Contracts;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using Prism.Modularity;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        #region EPANET & SWMM

        /// <summary>
        /// With bFix false the method only counts and reports crossings; with bFix true it also
        /// cuts the pipes. pStatusInfo is optional and, when given, drives progress reporting and
        /// cooperative cancellation through its Worker.
        /// </summary>
        public static async Task SearchCrossingPipeAsync(bool bFix = false, ProgressStatusInfo pStatusInfo = null)
        {
            // The model is read once, and its Pipes and Junctions lists are searched and extended
            // throughout the scan, so parts and junctions added earlier in the run are visible to
            // later lookups.
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;

            // Each check below ends the method with a message rather than an exception, and none
            // of them edits data, so an early return leaves the model and the layers untouched.
            if (pModelInfo == null || pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find digital twin data.");
                return;
            }

            if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find junction data.");
                return;
            }

            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;

            FeatureLayer pActiveAssetLayer = AssetModule.AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.");
                return;
            }

            Boolean bDTW = await GISTools.IsNativeDigitalTwinAsync();
            if (!bDTW)
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.");
                return;
            }

            // Pipe features are matched to model pipes by the value in this field. Its index is
            // resolved once so the loops can read rows by position.
            string sPipeIDField = regInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.");
                return;
            }
            // A negative index means the layer has no field of that name.
            Int32 nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, sPipeIDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the pipe asset ID field.");
                return;
            }

            // Water networks use the Junction asset type and others use the SewerNode type. That
            // type picks both the node layer and the layer mapping whose ID field names new
            // junctions.
            Int32 nJntAssetType = (regInfo.IsWater() ? (Int32)WaterAssetType.Junction : (Int32)SewerAssetType.SewerNode);
            FeatureLayer pJunctionAssetLayer = AssetModule.AssetModule.GetAssetLayer(nJntAssetType);
            if (pJunctionAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the junction layer.");
                return;
            }

            string sJunctionIDField = regInfo.LayerMappingInfo(nJntAssetType).IDField;
            if (string.IsNullOrEmpty(sJunctionIDField))
            {
                ServiceModule.ShowMsg("Junction ID field is empty.");
                return;
            }
            Int32 nJunctionIDField = await LayerWrapper.FindFieldAsync(pJunctionAssetLayer, sJunctionIDField);
            if (nJunctionIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the junction asset ID field.");
                return;
            }

            // The buffer radius decides how close a junction must be to a part's endpoint to count
            // as its node. A configured value of zero or below falls back to 0.01.
            Double rSearchDist = regInfo.EditConnectivityBuffer;
            if (rSearchDist <= 0) rSearchDist = 0.01;

            // nTotal is the number of rows to scan and nCounter the number of rows seen so far;
            // both feed the progress percentage.
            Int32 nTotal = 0, nCounter = 0;

            await QueuedTask.Run(async () => {

                RowCursor pAssetCursor = null;
                // A non-empty selection limits the scan to the selected pipes. Otherwise the whole
                // layer is searched and nTotal becomes the layer's row count.
                Selection pSelection = pActiveAssetLayer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                    nTotal = (Int32)pSelection.GetCount();
                }

                if (pAssetCursor == null)
                {
                    pAssetCursor = await LayerWrapper.Search(pActiveAssetLayer);
                    nTotal = (Int32)await LayerWrapper.GetCount(pActiveAssetLayer);
                }

                // If neither search returned a cursor, only the QueuedTask body ends here and no
                // message is shown.
                if (pAssetCursor == null) return;

                // Holds the object IDs of scanned pipes with at least one counted crossing. Its
                // count drives the closing message and, in report mode, the map selection.
                List<Int64> pObjectIDList = new List<long>();
                InsertCursor insertCursor = null;
                RowBuffer rowBuffer = null;
                InsertCursor junctionInsertCursor = null;
                RowBuffer junctionRowBuffer = null;
                // Insert cursors and row buffers exist only in fix mode; report mode leaves them
                // null and never reaches the code that uses them. One pipe buffer and one junction
                // buffer are reused for every insert, with only Shape and the ID field set each
                // time.
                if (bFix == true)
                {
                    FeatureClass pFeatureClass = pActiveAssetLayer.GetFeatureClass();
                    insertCursor = pFeatureClass.CreateInsertCursor();
                    rowBuffer = pFeatureClass.CreateRowBuffer();

                    FeatureClass pJunctionFeatureClass = pJunctionAssetLayer.GetFeatureClass();
                    junctionInsertCursor = pJunctionFeatureClass.CreateInsertCursor();
                    junctionRowBuffer = pJunctionFeatureClass.CreateRowBuffer();
                }

                while (pAssetCursor.MoveNext())
                {
                    if (pStatusInfo != null && nTotal > 0)
                    {
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            // Using the cooperative cancellation pattern;
                            // checking the CancellationPending property in our processing loop.
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            break;
                        }

                        // The percentage is computed before nCounter is incremented, so the first
                        // row reports 0. For example, with nTotal 400 the fifth row sees nCounter
                        // 4 and gives (100 * 4) / 400 = 1. Only a rise above
                        // HighestPercentageReached is reported, so each value is sent once.
                        int percentComplete = (100 * nCounter) / nTotal;
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }

                        nCounter++;
                    }

                    // Each row is cast to Feature because its shape is needed both for the
                    // crossing search and for the cut.
                    Feature pFeaure = (Feature)pAssetCursor.Current;
                    string sAssetId = (string)pFeaure[nAssetIDField];
                    // Rows with an empty ID, or with no model pipe of that ID, are skipped without
                    // being counted.
                    if (string.IsNullOrEmpty(sAssetId)) continue;

                    // Find this pipe
                    var pPipe = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sAssetId);
                    if (pPipe == null) continue;


                    // The filter keeps the scanned pipe out of its own crossing search. Single
                    // quotes in the ID are doubled for the SQL literal, so A'1 becomes 'A''1'.
                    string sFilter = sPipeIDField + "<>'" + sAssetId.Replace("'", "''") + "'";
                    // pMainLine keeps the shape read before any cut. The crossing search and the
                    // later cut of each crossing pipe both use this full shape, while the scanned
                    // pipe itself is cut from its current stored shape.
                    Geometry pMainLine = pFeaure.GetShape();
                    // Crosses returns lines whose interiors meet the scanned line, so pipes that
                    // only touch it at an endpoint are not found.
                    RowCursor pCrossingPipeCursor = await LayerWrapper.Search(pActiveAssetLayer, pMainLine, sFilter, SpatialRelationship.Crosses);
                    if (pCrossingPipeCursor == null) continue;

                    // nFeatureCount counts the crossing pipes that exist in the model. It numbers
                    // the new junction and pipe IDs for each crossing and is reported after the
                    // inner loop.
                    Int32 nFeatureCount = 0;
                    List<Polyline> crossingLines = new List<Polyline>();
                    while (pCrossingPipeCursor.MoveNext())
                    {
                        Feature pCrossingFeaure = (Feature)pCrossingPipeCursor.Current;
                        string sCrossingId = (string)pCrossingFeaure[nAssetIDField];
                        if (string.IsNullOrEmpty(sCrossingId)) continue;

                        // Find this pipe
                        var pCrossingPipe = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sCrossingId);
                        if (pCrossingPipe == null)
                        {
                            continue;
                        }

                        crossingLines.Add((Polyline)pCrossingFeaure.GetShape());

                        // In fix mode both pipes are cut: first the scanned pipe by the crossing
                        // pipe, then the crossing pipe by the scanned pipe's original line. The
                        // second cut runs even when the first reports a failed split.
                        if (bFix == true)
                        {
                            Polyline pCutter = (Polyline)pCrossingFeaure.GetShape();

                            IReadOnlyList<Geometry> newPipes = GeometryEngine.Instance.Cut((Polyline)pFeaure.GetShape(), pCutter);
                            // A cut that yields one part or none means the lines did not split
                            // each other. In that case a "Pipe split failed." message is shown
                            // instead of any edits to the scanned pipe.
                            if (newPipes != null && newPipes.ToList().Count > 1)
                            {
                                Int32 nParts = 0;
                                string sNewJunctionID = "";
                                foreach (Geometry item in newPipes)
                                {
                                    List<MapPoint> pPts = new List<MapPoint>();
                                    foreach (MapPoint pt in ((Polyline)item).Points)
                                    {
                                        pPts.Add(pt);
                                    }
                                    // Parts with fewer than two vertices are skipped without
                                    // advancing nParts, so the next valid part still counts as
                                    // part 0 if none came before it.
                                    if (pPts.Count < 2) continue;

                                    string sFromID = "";
                                    string sToID = "";
                                    string sNewPipeId = "";
                                    MapPoint fromPt = pPts[0];
                                    MapPoint toPt = pPts[pPts.Count - 1];

                                    // Each end of a part is buffered by rSearchDist and the
                                    // junction layer is searched inside that buffer. The first
                                    // junction returned supplies the node ID, and an end with no
                                    // junction keeps an empty ID.
                                    Geometry pFromBuffer = GeometryEngine.Instance.Buffer(fromPt, rSearchDist);
                                    Geometry pToBuffer = GeometryEngine.Instance.Buffer(toPt, rSearchDist);

                                    double rLength = GISTools.GetPipeLength(item, false);

                                    Feature pJunctionFeature = null;
                                    RowCursor pRowCursor = await LayerWrapper.Search(pJunctionAssetLayer, pFromBuffer, SpatialRelationship.Intersects);
                                    if (pRowCursor != null)
                                    {
                                        if (pRowCursor.MoveNext())
                                        {
                                            pJunctionFeature = (Feature)pRowCursor.Current;
                                            sFromID = (string)pJunctionFeature[nJunctionIDField];
                                        }
                                    }

                                    pRowCursor = await LayerWrapper.Search(pJunctionAssetLayer, pToBuffer, SpatialRelationship.Intersects);
                                    if (pRowCursor != null)
                                    {
                                        if (pRowCursor.MoveNext())
                                        {
                                            pJunctionFeature = (Feature)pRowCursor.Current;
                                            sToID = (string)pJunctionFeature[nJunctionIDField];
                                        }
                                    }

                                    // An end with no existing junction takes the junction created
                                    // for part 0 of this cut, so the later part shares that node.
                                    // Only the from end is filled when both ends are empty. For
                                    // part 0, sNewJunctionID is still empty, so nothing changes
                                    // here.
                                    if (string.IsNullOrEmpty(sFromID))
                                    {
                                        sFromID = sNewJunctionID;
                                    }
                                    else if (string.IsNullOrEmpty(sToID))
                                    {
                                        sToID = sNewJunctionID;
                                    }

                                    // Part 0 keeps the original pipe's ID, model object and
                                    // feature; each later part becomes a new pipe.
                                    if ( nParts == 0)
                                    {
                                        // Still use the original pipe
                                        // Check new junction
                                        double rX = 0, rY = 0;
                                        // At most one new junction is made per cut. It goes at the
                                        // from end if that end lacks a junction, otherwise at the
                                        // to end, and none is made when both ends found junctions.
                                        if ( string.IsNullOrEmpty(sFromID) )
                                        {
                                            // The new junction ID uses the pipe's ID and a
                                            // one-based crossing counter. For example, the second
                                            // counted crossing on pipe "P1" gives "P1_SPLIT_JNT2".
                                            sFromID = sAssetId + "_SPLIT_JNT" + (nFeatureCount + 1);
                                            sNewJunctionID = sFromID;
                                            junctionRowBuffer["Shape"] = fromPt;
                                            rX = fromPt.X;
                                            rY = fromPt.Y;
                                        }
                                        else if (string.IsNullOrEmpty(sToID))
                                        {
                                            sToID = sAssetId + "_SPLIT_JNT" + (nFeatureCount + 1);
                                            junctionRowBuffer["Shape"] = toPt;
                                            sNewJunctionID = sToID;
                                            rX = toPt.X;
                                            rY = toPt.Y;
                                        }

                                        // Build a new junction for downstream part
                                        if (!string.IsNullOrEmpty(sNewJunctionID))
                                        {
                                            // If the model already has a junction with this ID, it
                                            // is reused as is: no feature is inserted, but its ID
                                            // still becomes the pipe's node.
                                            var pElm = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sNewJunctionID);
                                            if (pElm == null)
                                            {
                                                // The new junction takes its elevation from the
                                                // crossing pipe through GetPipeAverageElevation,
                                                // with zero base demand and the part's end as its
                                                // location.
                                                Junction pNewJunction = new Junction
                                                {
                                                    AssetId = sNewJunctionID,
                                                    BaseDemand = 0,
                                                    Elevation = GetPipeAverageElevation(pModelInfo, sCrossingId),
                                                    X = rX,
                                                    Y = rY
                                                };

                                                // Insert into feature
                                                junctionRowBuffer[nJunctionIDField] = sNewJunctionID;
                                                junctionInsertCursor.Insert(junctionRowBuffer);

                                                // Insert into model
                                                pModelInfo.Junctions.Add(pNewJunction);

                                                // The junction row is flushed right after its insert
                                                // instead of waiting for the end of the scan.
                                                junctionInsertCursor.Flush();
                                            }
                                        }

                                        // Modify pipe properties for the remaining upstream part
                                        pPipe.Points = GISTools.GetVertixPoints(pPts);
                                        pPipe.FromNodeId = sFromID;
                                        pPipe.ToNodeId = sToID;
                                        // Part 0 stores the unrounded length, while the new parts
                                        // below round theirs to two decimals.
                                        pPipe.Length = (float)rLength;

                                        // The main pipe feature now holds only the first part.
                                        // Later cuts of the same scanned pipe start from this
                                        // stored shape.
                                        pFeaure.SetShape(item);
                                        // Store writes the trimmed shape to the pipe layer
                                        // straight away.
                                        pFeaure.Store();
                                    }
                                    else
                                    {
                                        // New parts of the scanned pipe join the one-based
                                        // crossing number and the part index. For example, part
                                        // index 1 cut at the second counted crossing of "P1" is
                                        // "P1_SPLIT2_1". Hydraulic values are copied from the
                                        // scanned pipe's model entry.
                                        sNewPipeId = sAssetId + "_SPLIT" + (nFeatureCount + 1) + "_" + nParts;

                                        // Insert a new pipe for the downstream part
                                        Pipe pNewPipe = new Pipe
                                        {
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

                                        // Insert into feature
                                        rowBuffer["Shape"] = item;
                                        rowBuffer[nAssetIDField] = sNewPipeId;
                                        // The new pipe row is queued on the insert cursor and
                                        // flushed only once the scan ends.
                                        insertCursor.Insert(rowBuffer);

                                        // Insert into model
                                        pModelInfo.Pipes.Add(pNewPipe);


                                        // Each new part is reported under its new ID as a level 1
                                        // asset validation message on the Geometry field.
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

                                    nParts++;
                                    pJunctionFeature = null;
                                }
                            }
                            else
                            {
                                MsgInfo pMsgInfoFailed = new MsgInfo();
                                pMsgInfoFailed.IsValidation = true;
                                pMsgInfoFailed.ValidationCategory = "Asset";
                                pMsgInfoFailed.Table = "Pipe";
                                pMsgInfoFailed.WarningLevel = "1";
                                pMsgInfoFailed.AssetID = sAssetId;
                                pMsgInfoFailed.Field = "Geometry";
                                pMsgInfoFailed.Description = "Pipe split failed.";
                                ServiceModule.ShowMsg(pMsgInfoFailed);
                            }

                            // found a crossing pipe, attempt to split this crossing pipe further
                            newPipes = GeometryEngine.Instance.Cut(pCutter, (Polyline)pMainLine);
                            if (newPipes != null && newPipes.ToList().Count > 1)
                            {
                                Int32 nParts = 0;
                                foreach (Geometry item in newPipes)
                                {
                                    List<MapPoint> pPts = new List<MapPoint>();
                                    foreach (MapPoint pt in ((Polyline)item).Points)
                                    {
                                        pPts.Add(pt);
                                    }
                                    if (pPts.Count < 2) continue;

                                    // For the crossing pipe's parts, node IDs come only from the
                                    // junction search. No junction is created in this pass, so an
                                    // end with no junction within rSearchDist keeps an empty node
                                    // ID.
                                    string sFromID = "";
                                    string sToID = "";
                                    string sNewPipeId = "";
                                    MapPoint fromPt = pPts[0];
                                    MapPoint toPt = pPts[pPts.Count - 1];

                                    Geometry pFromBuffer = GeometryEngine.Instance.Buffer(fromPt, rSearchDist);
                                    Geometry pToBuffer = GeometryEngine.Instance.Buffer(toPt, rSearchDist);

                                    double rLength = GISTools.GetPipeLength(item, false);

                                    Feature pJunctionFeature = null;
                                    RowCursor pRowCursor = await LayerWrapper.Search(pJunctionAssetLayer, pFromBuffer, SpatialRelationship.Intersects);
                                    if (pRowCursor != null)
                                    {
                                        if (pRowCursor.MoveNext())
                                        {
                                            pJunctionFeature = (Feature)pRowCursor.Current;
                                            sFromID = (string)pJunctionFeature[nJunctionIDField];
                                        }
                                    }

                                    pRowCursor = await LayerWrapper.Search(pJunctionAssetLayer, pToBuffer, SpatialRelationship.Intersects);
                                    if (pRowCursor != null)
                                    {
                                        if (pRowCursor.MoveNext())
                                        {
                                            pJunctionFeature = (Feature)pRowCursor.Current;
                                            sToID = (string)pJunctionFeature[nJunctionIDField];
                                        }
                                    }

                                    // As with the scanned pipe, part 0 keeps the crossing pipe's
                                    // ID, model object and feature, and later parts become new
                                    // pipes that copy its hydraulic values.
                                    if (nParts == 0)
                                    {
                                        // Still use the original crossing pipe
                                        // Modify pipe properties for the remaining upstream part
                                        pCrossingPipe.Points = GISTools.GetVertixPoints(pPts);
                                        pCrossingPipe.FromNodeId = sFromID;
                                        pCrossingPipe.ToNodeId = sToID;
                                        pCrossingPipe.Length = (float)rLength;

                                        pCrossingFeaure.SetShape(item);
                                        pCrossingFeaure.Store();
                                    }
                                    else
                                    {
                                        // Crossing pipe parts are named only by part index, for
                                        // example "C3_SPLIT1". A crossing pipe cut again from
                                        // another scanned pipe gets a further numeric suffix.
                                        sNewPipeId = sCrossingId + "_SPLIT" + nParts;
                                        // Suffixes 2, 3 and so on are tried until no model pipe
                                        // has the ID. Each new pipe is added to pModelInfo.Pipes
                                        // at once, so parts created earlier in the same run are
                                        // seen. For example, if "C3_SPLIT1" and "C3_SPLIT1_2"
                                        // exist, the part becomes "C3_SPLIT1_3".
                                        for (Int32 nSuffix = 2; pModelInfo.Pipes.Any(p => p.AssetId == sNewPipeId); nSuffix++)
                                            sNewPipeId = sCrossingId + "_SPLIT" + nParts + "_" + nSuffix;

                                        // Insert a new pipe for the downstream part
                                        Pipe pNewPipe = new Pipe
                                        {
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

                                        // Insert into feature
                                        rowBuffer["Shape"] = item;
                                        rowBuffer[nAssetIDField] = sNewPipeId;
                                        insertCursor.Insert(rowBuffer);

                                        // Insert into model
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

                                    nParts++;
                                    pJunctionFeature = null;
                                }
                            }
                        }

                        // The count rises once for each crossing pipe found in the model, in both
                        // modes, whether or not the cuts succeeded.
                        nFeatureCount++;
                    }

                    // A scanned pipe with any counted crossing gets one message with the count,
                    // and its object ID is recorded for selection.
                    if (nFeatureCount > 0)
                    {
                        MsgInfo pMsgInfo = new MsgInfo();
                        pMsgInfo.IsValidation = true;
                        pMsgInfo.ValidationCategory = "Asset";
                        pMsgInfo.Table = "Pipe";
                        pMsgInfo.WarningLevel = "1";
                        pMsgInfo.AssetID = sAssetId;
                        pMsgInfo.Field = "Geometry";
                        pMsgInfo.Description = "Potential connectivity issue with " + nFeatureCount + " crossing pipe(s) found.";
                        ServiceModule.ShowMsg(pMsgInfo);

                        long nObjId = pFeaure.GetObjectID();
                        pObjectIDList.Add(nObjId);
                    }

                } // End of while

                // The count is of scanned pipes with crossings, not of crossings, so both pipes of
                // a pair can be counted when both are scanned. After a cancellation the loop's
                // break also reaches here, so partial results are reported. Every edit in fix mode
                // also raises nFeatureCount, so returning when nothing was found skips no pending
                // edits.
                int nCrossingPipeCount = pObjectIDList.Count;
                if (nCrossingPipeCount < 1)
                {
                    ServiceModule.ShowMsg("No crossing pipes have been found.");
                    return;
                }

                // Fix mode reports the count as pairs; report mode picks singular or plural
                // wording.
                if (bFix == true)
                    ServiceModule.ShowMsg(nCrossingPipeCount + " pair(s) of crossing pipes have been found.");
                else
                {
                    if (nCrossingPipeCount > 1) ServiceModule.ShowMsg(nCrossingPipeCount + " crossing pipes have been found.");
                    else ServiceModule.ShowMsg("1 crossing pipe has been found.");
                }

                // Report mode replaces the map's whole selection with the pipes that have
                // crossings.
                if (bFix == false)
                {
                    MapView.Active.Map.ClearSelection();
                    QueryFilter queryFilter = new QueryFilter() { ObjectIDs = pObjectIDList };
                    pActiveAssetLayer.Select(queryFilter);
                }
                else
                {
                    // Fix mode flushes the queued pipe inserts, saves the active scenario's data
                    // through AssetService and logs the fix under the Connectivity area.
                    insertCursor.Flush();
                    AssetService.GetInstance().SaveActiveScenarioData();
                    Logger.AddLog(LogArea.Connectivity, LogAction.Fixed, "Connectivity", "", "Fix crossing pipes.");
                }
            });
        }
    }
}
#endregion
