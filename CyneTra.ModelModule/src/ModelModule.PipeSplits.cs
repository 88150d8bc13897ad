/*
 * Finds pipes whose geometry passes through a junction other than their own two end nodes, which
 * means the network is not connected there, and either selects those pipes or splits them at the
 * junctions. SearchPipeSplitAsync first checks the model, the layers and the ID fields in turn,
 * then walks the pipe features on the ArcGIS Pro worker thread and searches the junction layer
 * within a buffer of each pipe. In fix mode the first split part replaces the original feature and
 * model pipe, and each later part is inserted as a new feature and appended to the model's pipe
 * list. The two SetFromToIDFields overloads write the end-node IDs onto an existing feature or
 * onto the row buffer used for inserts. DeleteModelFromSelection walks the asset types and deletes
 * every selected asset one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;

using CyneTra.Core.Common;
using CyneTra.Core.Info;

using CyneTra.Core.Water;

using CyneTra.AssetModule.Utl;
using CyneTra.AssetModule;

namespace CyneTra.ModelModule
{
    public partial class ModelModule
    {
        public static async Task SearchPipeSplitAsync(bool bFix = false, ProgressStatusInfo pStatusInfo = null)
        {
            // Each check below shows a message and returns before any query runs, so a missing
            // model, layer or field stops the tool without any edits.
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null ||
                pModelInfo.Pipes == null ||
                pModelInfo.Pipes.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find digital twin data.",
                    MessageCategory.Information);
                return;
            }

            if (pModelInfo.Junctions == null ||
                pModelInfo.Junctions.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find junction data.",
                    MessageCategory.Information);
                return;
            }

            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;

            FeatureLayer pActiveAssetLayer = CyneTra.AssetModule.AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.",
                    MessageCategory.Information);
                return;
            }

            // Splitting edits the pipe feature class in place, so the tool refuses to run unless
            // the geodatabase passes the native digital twin check.
            if (!await GISTools.IsNativeDigitalTwinAsync())
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.",
                    MessageCategory.Information);
                return;
            }

            string sPipeIDField = regInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.",
                    MessageCategory.Information);
                return;
            }

            int nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, sPipeIDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the pipe asset ID field.",
                    MessageCategory.Information);
                return;
            }

            // Both branches give asset type 0, so the same layer and ID-field mapping is used for
            // water and sewer registrations.
            int nJntAssetType = regInfo.IsWater() ? 0 : 0;
            FeatureLayer pJunctionAssetLayer = CyneTra.AssetModule.AssetModule.GetAssetLayer(nJntAssetType);
            if (pJunctionAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the junction layer.",
                    MessageCategory.Information);
                return;
            }

            string sJunctionIDField = regInfo.LayerMappingInfo(nJntAssetType).IDField;
            if (string.IsNullOrEmpty(sJunctionIDField))
            {
                ServiceModule.ShowMsg("Junction ID field is empty.",
                    MessageCategory.Information);
                return;
            }

            int nJunctionIDField = await LayerWrapper.FindFieldAsync(pJunctionAssetLayer, sJunctionIDField);
            if (nJunctionIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the junction asset ID field.",
                    MessageCategory.Information);
                return;
            }

            // The connectivity buffer is used as the search radius around pipes and around split
            // end points. A zero or negative setting falls back to 0.01 map units so the buffers
            // are never empty.
            double rSearchDist = regInfo.EditConnectivityBuffer;
            if (rSearchDist <= 0) rSearchDist = 0.01;
            int nTotal = 0;
            int nCounter = 0;

            // Geodatabase cursors, selections and edits in ArcGIS Pro must run on its queued
            // worker thread, so the whole search and edit pass runs inside QueuedTask.Run.
            await QueuedTask.Run(async () =>
            {
                RowCursor pAssetCursor = null;
                // If any pipes are selected, only those are checked; otherwise every feature in
                // the pipe layer is searched. nTotal holds the matching count for progress
                // reporting.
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

                // If neither search returned a cursor, the task ends with no message.
                if (pAssetCursor == null) return;
                List<long> pObjectIDList = new List<long>();

                InsertCursor insertCursor = null;
                RowBuffer rowBuffer = null;
                InfoTable infoTable = null;

                // These default names are used only when not fixing. In fix mode they are replaced
                // by the pipe layer's mapped from and to fields.
                string sFromIDFld = "FromNodeId";
                string sToIDFld = "ToNodeId";
                int nPipeAssetType = regInfo.GetPipeAssetType();

                if (bFix == true)
                {
                    FeatureClass pFeatureClass = pActiveAssetLayer.GetFeatureClass();

                    insertCursor = pFeatureClass.CreateInsertCursor();
                    rowBuffer = pFeatureClass.CreateRowBuffer();

                    // infoTable stays null when info tables are disabled. It is later passed to
                    // DuplicateInfoTableRecord for every inserted pipe.
                    infoTable = regInfo.InforTableEnable ? ModelService.GetInstance()?.GetInfoTable(nPipeAssetType): null;

                    sFromIDFld = regInfo.LayerMappingInfo(nPipeAssetType).FromIDField;
                    sToIDFld = regInfo.LayerMappingInfo(nPipeAssetType).ToIDField;
                }

                while (pAssetCursor.MoveNext())
                {
                    // Cancellation and progress are handled only when a status object is supplied
                    // and the total is positive, which also guards the division below against
                    // zero.
                    if (pStatusInfo != null && nTotal > 0)
                    {
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            break;
                        }

                        // Integer percentage, for example 3 of 8 pipes done gives 300 / 8 = 37.
                        // Progress is reported only when it rises above the highest value already
                        // sent, so repeated percentages are not reported again.
                        int percentComplete = (100 * nCounter) / nTotal;
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }

                        nCounter++;
                    }

                    Feature pFeaure = (Feature)pAssetCursor.Current;

                    string sAssetId = (string)pFeaure[nAssetIDField];
                    if (string.IsNullOrEmpty(sAssetId)) continue;

                    // Linear search of the model's pipe list by asset ID. Features with an empty
                    // ID or no matching model pipe are skipped.
                    Pipe pPipe = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sAssetId);
                    if (pPipe == null) continue;

                    // The filter excludes the pipe's own from and to junctions, so only junctions
                    // it should not touch are matched. Single quotes in the IDs are doubled so
                    // they stay inside the SQL string literals.
                    string sFilter = $"{sJunctionIDField}<>'{pPipe.FromNodeId?.Replace("'", "''")}' and {sJunctionIDField}<>'{pPipe.ToNodeId?.Replace("'", "''")}'";

                    Geometry pPipeGeo = pFeaure.GetShape();
                    Geometry pPipeBuffer = GeometryEngine.Instance.Buffer(pPipeGeo, rSearchDist);

                    RowCursor pJunctionCursor = await LayerWrapper.Search(pJunctionAssetLayer, pPipeBuffer, sFilter, SpatialRelationship.Intersects);
                    if (pJunctionCursor == null) continue;

                    int nFeatureCount = 0;

                    List<MapPoint> splitPoints = new List<MapPoint>();

                    while (pJunctionCursor.MoveNext())
                    {
                        Feature pJunctionFeaure = (Feature)pJunctionCursor.Current;
                        splitPoints.Add((MapPoint)pJunctionFeaure.GetShape());

                        nFeatureCount++;
                    }
                    pJunctionCursor.Dispose();

                    // Any remaining junction within the buffer counts as one pipe-split. The pipe
                    // is reported once with the junction count, and its object ID is kept for the
                    // final selection or count.
                    if (nFeatureCount > 0)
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

                        long nObjId = pFeaure.GetObjectID();
                        pObjectIDList.Add(nObjId);

                        if (bFix == true)
                        {
                            // The pipe is cut at every found junction point. For example, two
                            // junctions along a pipe can give three parts. Fewer than two parts,
                            // or a null result, is reported as a failed split.
                            List<Polyline> newPipes = GISTools.SplitWithPoints((Polyline)pPipeGeo, splitPoints);
                            if (newPipes != null && newPipes.Count > 1)
                            {
                                int nParts = 0;

                                foreach (var item in newPipes)
                                {
                                    List<MapPoint> pPts = new List<MapPoint>();
                                    foreach (var pt in item.Points)
                                    {
                                        pPts.Add(pt);
                                    }

                                    // A part with fewer than two points is skipped before nParts
                                    // is incremented, so the next valid part takes that index. If
                                    // the first part is skipped, the next one replaces the
                                    // original.
                                    if (pPts.Count < 2) continue;


                                    string sFromID = "";
                                    string sToID = "";
                                    string sNewPipeId = "";

                                    MapPoint fromPt;
                                    MapPoint toPt;            

                                    fromPt = pPts[0];
                                    toPt = pPts[pPts.Count - 1];

                                    // The end node of each part is the first junction whose
                                    // feature intersects a buffer around that end point. If none
                                    // is found, the ID stays empty and SetFromToIDFields leaves
                                    // the matching field unchanged.
                                    Geometry pFromBuffer = GeometryEngine.Instance.Buffer(fromPt, rSearchDist);
                                    Geometry pToBuffer = GeometryEngine.Instance.Buffer(toPt, rSearchDist);
                                    float rLength = (float)GISTools.GetPipeLength(item);

                                    Feature pJunctionFeature = null;

                                    RowCursor pRowCursor = await LayerWrapper.Search(pJunctionAssetLayer, pFromBuffer, SpatialRelationship.Intersects, "");
                                    if (pRowCursor != null)
                                    {
                                        if (pRowCursor.MoveNext())
                                        {
                                            pJunctionFeature = (Feature)pRowCursor.Current;
                                            sFromID = (string)pJunctionFeature[nJunctionIDField];
                                        }
                                    }

                                    pRowCursor = await LayerWrapper.Search(pJunctionAssetLayer, pToBuffer, SpatialRelationship.Intersects, "");
                                    if (pRowCursor != null)
                                    {
                                        if (pRowCursor.MoveNext())
                                        {
                                            pJunctionFeature = (Feature)pRowCursor.Current;
                                            sToID = (string)pJunctionFeature[nJunctionIDField];
                                        }
                                    }

                                    // The first part keeps the original feature and model pipe.
                                    // Its geometry, vertices, end nodes and length are replaced,
                                    // and Store writes the feature back.
                                    if (nParts == 0)
                                    {
                                        pPipe.Points = GISTools.GetVertixPoints(pPts);
                                        pPipe.FromNodeId = sFromID;
                                        pPipe.ToNodeId = sToID;
                                        pPipe.Length = rLength;

                                        SetFromToIDFields(pFeaure, sFromIDFld, sToIDFld, sFromID, sToID);

                                        pFeaure.SetShape(item);
                                        pFeaure.Store();
                                    }
                                    else
                                    {
                                        // Later parts get IDs built from the original asset ID,
                                        // for example P100_SPLIT1 and P100_SPLIT2. If that ID
                                        // already exists for pipes, the next generated pipe ID is
                                        // used instead.
                                        sNewPipeId = sAssetId + "_SPLIT" + nParts.ToString();
                                        if (ModelWrapper.IsAssetIDDuplicated((int)Core.Common.WaterAssetType.Pipe, sNewPipeId) == true)
                                        {
                                            sNewPipeId = ModelWrapper.GetNextID((int)Core.Common.WaterAssetType.Pipe, true);
                                        }

                                        // A JSON round trip gives an independent copy of the model
                                        // pipe, which already holds the first part's updated
                                        // values. The ID, nodes, points and length are then
                                        // overwritten; a failed copy falls back to an empty Pipe.
                                        Pipe pNewPipe = Newtonsoft.Json.JsonConvert.DeserializeObject<Pipe>(Newtonsoft.Json.JsonConvert.SerializeObject(pPipe));
                                        if (pNewPipe == null) pNewPipe = new Pipe();

                                        pNewPipe.AssetId = sNewPipeId;
                                        pNewPipe.FromNodeId = sFromID;
                                        pNewPipe.ToNodeId = sToID;
                                        pNewPipe.Points = GISTools.GetVertixPoints(pPts);
                                        pNewPipe.Length = rLength;

                                        // The shared row buffer is filled with the original
                                        // feature's attribute values before the new geometry, node
                                        // IDs and asset ID are written over them, so each inserted
                                        // pipe inherits the source attributes.
                                        Dictionary<string, object> pGISDataFields = LayerWrapper.GetRowData(pFeaure);

                                        if (pGISDataFields != null && pGISDataFields.Count > 0)
                                        {
                                            GISTools.SetRowBuffer(rowBuffer, pGISDataFields);
                                        }

                                        SetFromToIDFields(rowBuffer, sFromIDFld, sToIDFld, sFromID, sToID);
                                        rowBuffer["Shape"] = item;
                                        rowBuffer[nAssetIDField] = sNewPipeId;    // set new AssetID

                                        if (rowBuffer.FindField("Active") >= 0) rowBuffer["Active"] = 1;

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

                                        // The original pipe's info table record is copied to the
                                        // new ID, so the inserted pipe carries the same extra
                                        // attributes.
                                        CommonUtl.DuplicateInfoTableRecord(infoTable, sAssetId, sNewPipeId);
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
                        }
                    }
                }

                // The count is the number of pipes with at least one stray junction, not the
                // number of junctions or new parts.
                int nPipeSplitCount = pObjectIDList.Count;
                if (nPipeSplitCount < 1)
                {
                    ServiceModule.ShowMsg("No pipe-splits have been found.", MessageCategory.Information);
                    return;
                }

                if (nPipeSplitCount > 1) ServiceModule.ShowMsg(nPipeSplitCount.ToString() +
                    " pipe-splits have been found.", MessageCategory.Information);
                else ServiceModule.ShowMsg("1 pipe-split has been found.", MessageCategory.Information);

                // Report-only mode replaces the whole map selection with the flagged pipes, then
                // ends without saving.
                if (bFix == false)
                {
                    MapView.Active.Map.ClearSelection();
                    QueryFilter queryFilter = new QueryFilter
                    {
                        ObjectIDs = pObjectIDList
                    };
                    pActiveAssetLayer.Select(queryFilter, SelectionCombinationMethod.New);

                    return;
                }

                // Rows inserted through the insert cursor are written only when it is flushed. The
                // scenario data is then saved and the split is logged.
                insertCursor.Flush();

                AssetService.GetInstance().SaveActiveScenarioData(true, null, null, null, -1, null, null, false, null, null, null);
                Logger.AddLog(LogArea.IO, LogAction.Edit, "Connectivity", "", "Split pipes.");
            });
        }

        /// <summary>
        /// Writes end-node IDs into the insert row buffer. Each mapped field name is used when it
        /// is set and present; otherwise the plain FromNodeId or ToNodeId field is tried. An empty
        /// ID writes nothing, and if neither field exists that value is dropped.
        /// </summary>
        private static void SetFromToIDFields(RowBuffer rowBuffer, string sFromIDFld, string sToIDFld, string sFromID, string sToID)
        {
            if (!string.IsNullOrEmpty(sFromID))
            {
                string fromField = sFromIDFld;
                if (!string.IsNullOrEmpty(fromField) && rowBuffer.FindField(fromField) > -1)
                {
                    rowBuffer[fromField] = sFromID;
                }
                else
                {
                    fromField = "FromNodeId";
                    if (rowBuffer.FindField(fromField) > -1) rowBuffer[fromField] = sFromID;
                }
            }

            if (!string.IsNullOrEmpty(sToID))
            {
                string toField = sToIDFld;
                if (!string.IsNullOrEmpty(toField) && rowBuffer.FindField(toField) > -1)
                {
                    rowBuffer[toField] = sToID;
                }
                else
                {
                    toField = "ToNodeId";
                    if (rowBuffer.FindField(toField) > -1) rowBuffer[toField] = sToID;
                }
            }
        }

        /// <summary>
        /// Same field choice as the row-buffer overload, applied to an existing feature. It does
        /// not store the feature; the caller calls Store after setting the shape.
        /// </summary>
        private static void SetFromToIDFields(Feature pFeatrue, string sFromIDFld, string sToIDFld, string sFromID, string sToID)
        {
            if (!string.IsNullOrEmpty(sFromID))
            {
                string fromField = sFromIDFld;
                if (!string.IsNullOrEmpty(fromField) && pFeatrue.FindField(fromField) > -1)
                {
                    pFeatrue[fromField] = sFromID;
                }
                else
                {
                    fromField = "FromNodeId";
                    if (pFeatrue.FindField(fromField) > -1) pFeatrue[fromField] = sFromID;
                }
            }

            if (!string.IsNullOrEmpty(sToID))
            {
                string toField = sToIDFld;
                if (!string.IsNullOrEmpty(toField) && pFeatrue.FindField(toField) > -1)
                {
                    pFeatrue[toField] = sToID;
                }
                else
                {
                    toField = "ToNodeId";
                    if (pFeatrue.FindField(toField) > -1) pFeatrue[toField] = sToID;
                }
            }
        }

        /// <summary>
        /// Deletes every selected model asset through the asset module's own delete, which asks
        /// for each asset and removes its feature, attribute record and, for nodes, its links.
        /// </summary>
        public static async void DeleteModelFromSelection()
        {
            // The registration decides whether water or sewer asset types are walked. Without one,
            // nothing is deleted.
            AssetRegInfo pRegInfo = AssetService.GetInstance()?.AssetRegInfo;
            if (pRegInfo == null) return;

            // The loop visits every integer asset type from Junction up to Pipe for water, or from
            // Junction up to Raingage for sewer, inclusive of both ends.
            int nFirst = pRegInfo.IsWater() ? (int)WaterAssetType.Junction : (int)SewerAssetType.Junction;
            int nLast = pRegInfo.IsWater() ? (int)WaterAssetType.Pipe : (int)SewerAssetType.Raingage;
            for (int nAssetType = nFirst; nAssetType <= nLast; nAssetType++)
            {
                List<string> pIDs = await ModelWrapper.GetSelectionIDListAsync(nAssetType);
                // Types whose selection list is null are skipped. Each asset is deleted in turn,
                // and each delete finishes before the next one starts.
                if (pIDs == null) continue;
                foreach (string sID in pIDs)
                    await GISTools.DeleteAsset(new AssetInfo() { AssetType = nAssetType, AssetID = sID });
            }
        }
    }
}
