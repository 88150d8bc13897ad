/*
 * Finds pipes in the active pipe layer that pass over junctions other than their own end nodes
 * ("pipe splits") and can split them at those junctions. It first checks that the model's pipes
 * and junctions, the pipe and junction layers, both ID fields and a native digital twin
 * geodatabase are all present, returning with a message at the first that is missing. Inside one
 * QueuedTask it reads either the selected pipes or the whole layer, matches each feature to a
 * model pipe by asset ID and searches a buffer around its shape for foreign junctions. Each hit is
 * reported as a validation message. In detect mode the flagged pipes are then selected on the map;
 * in fix mode each is cut at the junction points and the model is updated, before the inserts are
 * flushed and the scenario is saved.
 */
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using CyneTra.Editor;
using CyneTra.AquaView;
using CyneTra.AquaView.Contracts;
using CyneTra.Application;
using CyneTra.ModelModule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping.Events;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Editing.Templates;
using Newtonsoft.Json;
using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.Core.Common;
using CyneTra.Core.Water;
using CyneTra.AssetModule;

namespace CyneTra.ModelModule
{
    public partial class ModelModule: IModule
    {
        /// <summary>
        /// Set bFix to split the flagged pipes rather than only report and select them. Progress
        /// and cancellation are handled only when pStatusInfo is given.
        /// </summary>
        public static async Task SearchPipeSplitAsync(bool bFix=false, ProgressStatusInfo pStatusInfo=null)
        {
            // Fewer than one pipe counts as no model, so an empty list stops here just like a null
            // one.
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null || pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find digital twin data.", MessageCategory.Normal);
                return;
            }

            if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find junction data.", MessageCategory.Normal);
                return;
            }

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;

            FeatureLayer pActiveAssetLayer = AssetModule.AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Normal);
                return;
            }

            // Splitting writes both the feature class and the model records, so the tool refuses
            // to run on any other geodatabase kind.
            if (!(await GISTools.IsNativeDigitalTwinAsync()))
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.Normal);
                return;
            }

            string sPipeIDField = pRegInfo.GetPipeAssetIDField();
            if (String.IsNullOrEmpty(sPipeIDField))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Normal);
                return;
            }
            // FindFieldAsync returns a negative index when the field does not exist. The index is
            // then used to read and write asset IDs for both existing and inserted rows.
            int nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, sPipeIDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the pipe asset ID field.", MessageCategory.Normal);
                return;
            }

            // The junction layer is looked up as asset type 0 in every case.
            int nJntAssetType = 0;
            if (pRegInfo.IsWater()) nJntAssetType = 0;
            //each pipe has 2 junctions. but we only allow one pipe connected to another pipe because of head/flow. has to add a junction between two pipes
            FeatureLayer pJunctionAssetLayer = AssetModule.AssetModule.GetAssetLayer(nJntAssetType);
            if (pJunctionAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the junction layer.", MessageCategory.Normal);
                return;
            }

            string sJunctionIDField = pRegInfo.LayerMappingInfo(nJntAssetType).IDField;
            if (String.IsNullOrEmpty(sJunctionIDField))
            {
                ServiceModule.ShowMsg("Junction ID field is empty.", MessageCategory.Normal);
                return;
            }
            int nJunctionIDField = await LayerWrapper.FindFieldAsync(pJunctionAssetLayer, sJunctionIDField);
            if (nJunctionIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the junction asset ID field.", MessageCategory.Normal);
                return;
            }

            // A zero or negative connectivity buffer from the registry falls back to 0.01. The
            // same distance buffers both the whole pipe and each end point of a split part.
            double rSearchDist = pRegInfo.EditConnectivityBuffer;
            if (rSearchDist <= 0) rSearchDist = 0.01;

            int nTotal = 0;
            int nCounter = 0;
            // All cursor, selection and edit calls run inside this one QueuedTask. nTotal and
            // nCounter are written from within the lambda.
            await QueuedTask.Run(async () =>
            {
                RowCursor pAssetCursor = null;
                //Select
                ArcGIS.Core.Data.Selection pSelection = pActiveAssetLayer.GetSelection();
                // Only a non-empty selection limits the scan to the selected pipes. If searching
                // the selection yields no cursor, the whole layer is scanned instead and nTotal is
                // reset to the layer count.
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                    nTotal = (int)pSelection.GetCount();
                }
                if (pAssetCursor == null)
                {
                    pAssetCursor = await LayerWrapper.Search(pActiveAssetLayer);
                    nTotal = (int)await LayerWrapper.GetCount(pActiveAssetLayer);
                }
                // With no cursor at all the task ends silently, with no summary message.
                if (pAssetCursor == null) return;

                List<long> pObjectIDList = new List<long>();

                //must use One InsertCursor
                ArcGIS.Core.Data.InsertCursor insertCursor = null;
                ArcGIS.Core.Data.RowBuffer rowBuffer = null;
                // The insert cursor and row buffer are created only in fix mode. One buffer is
                // reused for every insert, and only Shape, the asset ID and Active are rewritten
                // on each.
                if (bFix)
                {
                    ArcGIS.Core.Data.FeatureClass pFeatureClass = pActiveAssetLayer.GetFeatureClass();
                    insertCursor = pFeatureClass.CreateInsertCursor();
                    rowBuffer = pFeatureClass.CreateRowBuffer();
                }

                while (pAssetCursor.MoveNext())
                {
                    if (pStatusInfo != null && nTotal >0)
                    {
                        // A cancel request breaks out of the loop rather than returning. The
                        // summary still runs, and in fix mode so do the flush and save for the
                        // pipes already processed.
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            break;
                        }

                        // For example, nTotal = 8 and nCounter = 3 gives 300 / 8 = 37. A report is
                        // sent only when the value rises above the highest one reached. nCounter
                        // is incremented after use, so the first row computes 0.
                        int percentComplete = (100 * nCounter) / nTotal;
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }
                        nCounter++;
                    }

                    ArcGIS.Core.Data.Feature pFeaure = (Feature)pAssetCursor.Current;
                    string sAssetId = (string)pFeaure[nAssetIDField];
                    // Features with an empty asset ID, or one with no matching model pipe, are
                    // skipped without a message.
                    if (string.IsNullOrEmpty(sAssetId)) continue;

                    Pipe pPipe = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sAssetId);
                    if (pPipe == null) continue;

                    // The filter excludes the pipe's own end nodes, so only other junctions count
                    // as splits. Quotes are doubled for the SQL literal and null IDs become ''.
                    // For example, field JID with nodes J1 and J'2 gives JID<>'J1' and
                    // JID<>'J''2'.
                    string sFilter = sJunctionIDField + "<>'" + (pPipe.FromNodeId ?? "").Replace("'", "''") + "' and " + sJunctionIDField + "<>'" + (pPipe.ToNodeId ?? "").Replace("'", "''") + "'";

                    Geometry pPipeGeo = pFeaure.GetShape();
                    Geometry pPipeBuffer = GeometryEngine.Instance.Buffer(pPipeGeo, rSearchDist);

                    // The search finds every junction whose shape intersects the buffered pipe, so
                    // junctions lying within rSearchDist of the line are caught, not just those
                    // exactly on it.
                    RowCursor pJunctionCursor = await LayerWrapper.Search(pJunctionAssetLayer, pPipeBuffer, sFilter, SpatialRelationship.Intersects);
                    if (pJunctionCursor == null) continue;

                    int nFeatureCount = 0;
                    List<MapPoint> splitPoints = new List<MapPoint>();
                    while (pJunctionCursor.MoveNext())
                    {
                        ArcGIS.Core.Data.Feature pJunctionFeaure = (Feature)pJunctionCursor.Current;
                        // Junction shapes are cast straight to MapPoint and become the cut points
                        // for SplitWithPoints.
                        splitPoints.Add((MapPoint)pJunctionFeaure.GetShape());
                        nFeatureCount++;
                    }
                    // The junction cursor is disposed before any edit is made to this pipe.
                    pJunctionCursor.Dispose();

                    if (nFeatureCount >0)
                    {
                        MsgInfo pMsgInfo = new MsgInfo();
                        pMsgInfo.IsValidation = true;
                        pMsgInfo.ValidationCategory = "Asset";
                        pMsgInfo.Table = "Pipe";
                        pMsgInfo.WarningLevel = "1";
                        pMsgInfo.AssetID = sAssetId;
                        pMsgInfo.Field = "Geometry";
                        pMsgInfo.Description = "Potential connectivity issue with " + nFeatureCount.ToString() + " pipe-split junction(s) found.";
                        ServiceModule.ShowMsg(pMsgInfo);

                        // The object ID is recorded for every flagged pipe in both modes. The list
                        // drives the summary count and, in detect mode, the map selection.
                        long nObjId = pFeaure.GetObjectID();
                        pObjectIDList.Add(nObjId);

                        if (bFix)
                        {
                            //split the pipe and get all new pipes
                            List<Polyline> newPipes = GISTools.SplitWithPoints((Polyline)pPipeGeo, splitPoints);
                            // A result with fewer than two parts means nothing was cut, so the
                            // pipe is left unchanged and a failure message is shown.
                            if (newPipes !=null && newPipes.Count >1)
                            {
                                int nParts = 0;
                                foreach(Polyline line in newPipes)
                                {
                                    List<MapPoint> pPts = new List<MapPoint>();
                                    foreach(MapPoint pt in line.Points)
                                    {
                                        pPts.Add(pt);
                                    }
                                    // Parts with fewer than two vertices are skipped without
                                    // advancing nParts. The first part that has at least two
                                    // vertices therefore becomes the updated original pipe.
                                    if (pPts.Count <2) continue;

                                    string sFromID = "";
                                    string sToID = "";
                                    string sNewPipeId = "";

                                    // Each part's first and last vertices serve as its from and to
                                    // ends. Junctions are found by searching small buffers around
                                    // them, and the first hit of each search supplies the node ID.
                                    // An end with no junction gets an empty node ID.
                                    MapPoint fromPt = pPts[0];
                                    MapPoint toPt = pPts[pPts.Count - 1];

                                    Geometry pFromBuffer = GeometryEngine.Instance.Buffer(fromPt, rSearchDist);
                                    Geometry pToBuffer = GeometryEngine.Instance.Buffer(toPt, rSearchDist);

                                    float rLength = (float)GISTools.GetPipeLength(line, false);

                                    //find FromNode's asset id
                                    Feature pJunctionFeature = null;
                                    RowCursor pRowCursor = await LayerWrapper.Search(pJunctionAssetLayer, pFromBuffer, SpatialRelationship.Intersects, "");
                                    if(pRowCursor!=null)
                                    {
                                        if(pRowCursor.MoveNext())
                                        {
                                            pJunctionFeature = (Feature)pRowCursor.Current;
                                            sFromID = (string)pJunctionFeature[nJunctionIDField];
                                        }
                                    }

                                    //find ToNode's asset id
                                    pRowCursor = await LayerWrapper.Search(pJunctionAssetLayer, pToBuffer, SpatialRelationship.Intersects, "");
                                    if (pRowCursor != null)
                                    {
                                        if (pRowCursor.MoveNext())
                                        {
                                            pJunctionFeature = (Feature)pRowCursor.Current;
                                            sToID = (string)pJunctionFeature[nJunctionIDField];
                                        }
                                    }

                                    // The first kept part overwrites the original feature's shape
                                    // and its model pipe. Its object ID and asset ID stay the
                                    // same, and only later parts become new features.
                                    if(nParts == 0)
                                    {
                                        //handle the first part, just update the existing pipe, and do not need to create a new one.
                                        pPipe.Points = GISTools.GetVertixPoints(pPts);
                                        pPipe.FromNodeId = sFromID;
                                        pPipe.ToNodeId = sToID;
                                        pPipe.Length = rLength;
                                        pFeaure.SetShape(line);
                                        pFeaure.Store();
                                        nParts++;
                                        continue;
                                    }

                                    //check if new pipe id is duplicated
                                    sNewPipeId = sAssetId + "_SPLIT" + nParts.ToString();
                                    if(ModelWrapper.IsAssetIDDuplicated(5, sNewPipeId))
                                    {
                                        sNewPipeId = ModelWrapper.GetNextID(5, true);
                                    }

                                    // The serialize/deserialize round trip copies pPipe, which
                                    // already holds the first part's updated values. After the
                                    // overrides below, every other attribute is inherited from the
                                    // original.
                                    Pipe pNewPipe = JsonConvert.DeserializeObject<Pipe>(JsonConvert.SerializeObject(pPipe));
                                    if (pNewPipe == null) pNewPipe = new Pipe();
                                    pNewPipe.AssetId = sNewPipeId;
                                    pNewPipe.FromNodeId = sFromID;
                                    pNewPipe.ToNodeId = sToID;
                                    pNewPipe.Points = GISTools.GetVertixPoints(pPts);
                                    pNewPipe.Length = rLength;
                                    rowBuffer["Shape"] = line;
                                    rowBuffer[nAssetIDField] = sNewPipeId;
                                    if(rowBuffer.FindField("Active") >= 0) rowBuffer["Active"] = 1;
                                    // Rows sit in the insert cursor's buffer until the Flush
                                    // below. Until then the split parts exist only in the model
                                    // list and the messages.
                                    insertCursor.Insert(rowBuffer);

                                    //insert an attribute item into the dictionary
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

                                    nParts++;
                                    pJunctionFeature = null;
                                }//end foreach
                            }//end if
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
                        }//endif
                    }//endif
                }//end while

                // The count is of flagged pipes, not of new pieces. With none found, the task
                // returns before the flush and save, so fix mode writes nothing further.
                int nPipeSplitCount = pObjectIDList.Count;
                if (nPipeSplitCount < 1)
                {
                    ServiceModule.ShowMsg("No pipe-splits have been found.", MessageCategory.Normal);
                    return;
                }
                else if (nPipeSplitCount > 1)
                    ServiceModule.ShowMsg(nPipeSplitCount.ToString() + " pipe-splits have been found.", MessageCategory.Normal);
                else
                    ServiceModule.ShowMsg("1 pipe-split has been found.", MessageCategory.Normal);

                // In detect mode the whole map selection is cleared and replaced with the flagged
                // pipes. The task then returns without saving, since nothing was edited.
                if(!bFix)
                {
                    MapView.Active.Map.ClearSelection();
                    var queryFilter = new ArcGIS.Core.Data.QueryFilter() { ObjectIDs = pObjectIDList };
                    pActiveAssetLayer.Select(queryFilter);
                    return;
                }

                //Need to flush the cache
                insertCursor.Flush();

                // Saving happens only after the flush, so the scenario data is persisted after the
                // inserted rows have been written to the feature class.
                AssetService.GetInstance().SaveActiveScenarioData();
                Logger.AddLog(LogArea.GDB, LogAction.Edit, "Connectivity", "", "Split pipes.");
            });

        }
    }
}
