/*
 * Finds model conduits whose pipe geometry passes through junctions other than their own end
 * nodes, and finds parallel pipes that join the same pair of nodes. SearchSWMMPipeSplitAsync
 * checks the model, layers and ID fields first. It then buffers each pipe feature, searches the
 * junction layer, and reports each hit. In fix mode it also cuts the pipe at those junctions,
 * updating the model's Conduits list and the pipe feature class together. SearchParallelPipe works
 * only on the in-memory model, grouping pipes by their unordered end-node pair and selecting the
 * asset IDs it finds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Data;
using System.ComponentModel;
using System.Windows.Forms;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Editing;

using MaxRev.Gdal.Core;
using Newtonsoft.Json;
using Prism.Modularity;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraCharts.Native;
using DevExpress.XtraPrinting;


using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Application;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using CyneTra.AssetModule;
using CyneTra.ModelModule.SWMM;
using CyneTra.ModelModule.TemperatureModel;
using static System.Drawing.Imaging.ImageAttributes;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        #region Public GISTool
        /// <summary>
        /// Runs in report mode by default, where flagged pipes are selected on the pipe layer. With
        /// bFix true it splits them instead: the first piece replaces the original feature and
        /// model conduit, and each later piece becomes a new row and a new conduit. pStatusInfo is
        /// optional, and with it null no progress is reported and cancelling is not possible.
        /// </summary>
        public static async Task SearchSWMMPipeSplitAsync(bool bFix = false, ProgressStatusInfo pStatusInfo = null)
        {
            // Model 정보를 구한다.
            var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            // Every guard below shows an error message and returns before any GIS work starts, so
            // a failed check leaves data and selection untouched.
            if (pModelInfo is null || pModelInfo.Conduits is null || pModelInfo.Conduits.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find digital twin data.", MessageCategory.MsgError, null);
                return;
            }
            if (pModelInfo.Junctions is null || pModelInfo.Junctions.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find junction data.", MessageCategory.MsgError, null);
                return;
            }

            var regInfo = AssetService.GetInstance().AssetRegInfo;
            var pActiveAssetLayer = AssetModule.AssetModule.GetPipeLayer();
            if (pActiveAssetLayer is null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.MsgError, null);
                return;
            }

            if (await GISTools.IsNativeDigitalTwinAsync() != true)
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.MsgError, null);
                return;
            }

            var sPipeIDField = regInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField)) { ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.MsgError, null); return; }
            // Field indexes are looked up once here and reused for every row read and write inside
            // the loop, so they must stay valid for the layers found above.
            var nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, sPipeIDField);
            if (nAssetIDField < 0) { ServiceModule.ShowMsg("Could not find the pipe asset ID field.", MessageCategory.MsgError, null); return; }

            var nJntAssetType = regInfo.IsWater() ? 0 : 0;
            var pJunctionAssetLayer = AssetModule.AssetModule.GetAssetLayer(nJntAssetType);
            if (pJunctionAssetLayer is null)
            {
                ServiceModule.ShowMsg("Could not find the junction layer.", MessageCategory.MsgError, null);
                return;
            }

            var sJunctionIDField = regInfo.LayerMappingInfo(nJntAssetType).IDField;
            if (string.IsNullOrEmpty(sJunctionIDField)) { ServiceModule.ShowMsg("Junction ID field is empty.", MessageCategory.MsgError, null); return; }
            var nJunctionIDField = await LayerWrapper.FindFieldAsync(pJunctionAssetLayer, sJunctionIDField);
            if (nJunctionIDField < 0) { ServiceModule.ShowMsg("Could not find the junction asset ID field.", MessageCategory.MsgError, null); return; }

            // Doubles as the buffer distance around each pipe and around each piece's end points;
            // a setting of zero or less would make the searches useless, so 0.01 in map units is
            // used instead.
            var rSearchDist = regInfo.EditConnectivityBuffer;
            if (rSearchDist <= 0) rSearchDist = 0.01;

            // All cursor, geometry and edit calls below run inside QueuedTask.Run, which ArcGIS
            // Pro needs for these calls.
            await QueuedTask.Run(async () =>
            {
                int nTotal = 0, nCounter = 0;
                RowCursor pAssetCursor = null;
                var pSelection = pActiveAssetLayer.GetSelection();
                // A non-empty selection limits the check to the selected pipes; otherwise the
                // whole layer is scanned, and nTotal follows whichever source was used so the
                // percentage stays correct.
                if (pSelection is not null && pSelection.GetCount() > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection);
                    nTotal = (int)pSelection.GetCount();
                }
                if (pAssetCursor is null)
                {
                    pAssetCursor = await LayerWrapper.Search(pActiveAssetLayer);
                    nTotal = (int)await LayerWrapper.GetCount(pActiveAssetLayer);
                }
                if (pAssetCursor is null) return;

                // Holds the object IDs of every flagged pipe; it is used both for the final count
                // and for the selection made in report mode.
                var pObjectIDList = new List<long>();
                InsertCursor insertCursor = null;
                RowBuffer rowBuffer = null;
                InfoTable infoTable = null;
                // These default field names are only placeholders in report mode; in fix mode they
                // are replaced by the mapped from/to fields of the pipe asset type.
                string sFromIDFld = "FromNodeId", sToIDFld = "ToNodeId";
                var nPipeAssetType = regInfo.GetPipeAssetType();
                // The insert cursor and one shared row buffer are created once and reused for
                // every new piece, so the inserts are written by the single Flush at the end.
                if (bFix)
                {
                    var pFeatureClass = pActiveAssetLayer.GetFeatureClass();
                    insertCursor = pFeatureClass.CreateInsertCursor();
                    rowBuffer = pFeatureClass.CreateRowBuffer();
                    infoTable = regInfo.InforTableEnable ? ModelService.GetInstance()?.GetInfoTable(nPipeAssetType) : null;
                    sFromIDFld = regInfo.LayerMappingInfo(nPipeAssetType).FromIDField;
                    sToIDFld = regInfo.LayerMappingInfo(nPipeAssetType).ToIDField;
                }

                while (pAssetCursor.MoveNext())
                {
                    if (pStatusInfo is not null && nTotal > 0)
                    {
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            break;
                        }
                        // Integer percent of rows started so far, for example 3 of 8 rows gives
                        // 300/8 = 37. It is only reported when it beats the highest value reached,
                        // so the bar never moves backwards.
                        var nPercentComplete = (100 * nCounter) / nTotal;
                        if (nPercentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = nPercentComplete;
                            pStatusInfo.Worker.ReportProgress(nPercentComplete);
                        }
                        nCounter++;
                    }

                    var pFeaure = pAssetCursor.Current as ArcGIS.Core.Data.Feature;
                    var sAssetId = (string)pFeaure[nAssetIDField];
                    if (string.IsNullOrEmpty(sAssetId)) continue;
                    // Links the GIS feature to its model conduit by asset ID; features with no ID
                    // or no matching conduit are skipped silently.
                    var pPipe = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sAssetId);
                    if (pPipe is null) continue;

                    // 검색 filter.
                    var sFilter = sJunctionIDField + "<>'" + pPipe.FromNodeId?.Replace("'", "''") + "'";
                    sFilter += " and " + sJunctionIDField + "<>'" + pPipe.ToNodeId?.Replace("'", "''") + "'";

                    var pPipeGeo = pFeaure.GetShape();
                    // Any junction within the buffer distance of the line counts, so junctions
                    // that sit slightly off the pipe are caught as well.
                    var pPipeBuffer = GeometryEngine.Instance.Buffer(pPipeGeo, rSearchDist);
                    var pJunctionCursor = await LayerWrapper.Search(pJunctionAssetLayer, pPipeBuffer, sFilter, SpatialRelationship.Intersects);
                    if (pJunctionCursor is null) continue;

                    var nFeatureCount = 0;
                    // Collects the points of every junction found, and these are the cut points
                    // passed to SplitWithPoints in fix mode.
                    var splitPoints = new List<MapPoint>();
                    while (pJunctionCursor.MoveNext())
                    {
                        var pJunctionFeaure = pJunctionCursor.Current as ArcGIS.Core.Data.Feature;
                        splitPoints.Add(pJunctionFeaure.GetShape() as MapPoint);
                        nFeatureCount++;
                    }
                    pJunctionCursor.Dispose();

                    // A pipe is flagged once no matter how many junctions it passes, and the
                    // message states the count, for example "2 pipe-split junction(s)".
                    if (nFeatureCount > 0)
                    {
                        var pMsgInfo = new MsgInfo();
                        pMsgInfo.IsValidation = true;
                        pMsgInfo.ValidationCategory = "Asset";
                        pMsgInfo.Table = "Conduit";
                        pMsgInfo.WarningLevel = "1";
                        pMsgInfo.AssetID = sAssetId;
                        pMsgInfo.Field = "Geometry";
                        pMsgInfo.Description = "Potential connectivity issue with " + nFeatureCount.ToString() + " pipe-split junction(s) found.";
                        ServiceModule.ShowMsg(pMsgInfo);

                        var nObjId = pFeaure.GetObjectID();
                        pObjectIDList.Add(nObjId);

                        if (bFix)
                        {
                            // Split
                            var newPipes = GISTools.SplitWithPoints(pPipeGeo as Polyline, splitPoints);
                            // A result of zero or one piece means nothing was cut, so the feature
                            // is left as it is and a failure message is shown instead.
                            if (newPipes is not null && newPipes.Count > 1)
                            {
                                int nParts = 0;
                                foreach (var item in newPipes)
                                {
                                    List<MapPoint> pPts = new List<MapPoint>();
                                    foreach (var pt in item.Points) { pPts.Add(pt); }
                                    // Pieces with fewer than two vertices are skipped before
                                    // nParts is increased, so they do not use up a suffix number.
                                    if (pPts.Count < 2) continue;

                                    string sFromID = "", sToID = "", sNewPipeId = "";
                                    var fromPt = pPts[0];
                                    var toPt = pPts[pPts.Count - 1];
                                    var pFromBuffer = GeometryEngine.Instance.Buffer(fromPt, rSearchDist);
                                    var pToBuffer = GeometryEngine.Instance.Buffer(toPt, rSearchDist);

                                    var rLength = (float)GISTools.GetPipeLength(item);
                                    Feature pJunctionFeature = null;
                                    // Each end of a piece gets the ID of the first junction found
                                    // within the buffer of that end point; if none is found the ID
                                    // stays empty, and the empty ID is still written to the model
                                    // and the row.
                                    var pRowCursor = await LayerWrapper.Search(pJunctionAssetLayer, pFromBuffer, SpatialRelationship.Intersects);
                                    if (pRowCursor is not null) { if (pRowCursor.MoveNext()) { pJunctionFeature = pRowCursor.Current as ArcGIS.Core.Data.Feature; sFromID = (string)pJunctionFeature[nJunctionIDField]; } }
                                    pRowCursor = await LayerWrapper.Search(pJunctionAssetLayer, pToBuffer, SpatialRelationship.Intersects);
                                    if (pRowCursor is not null) { if (pRowCursor.MoveNext()) { pJunctionFeature = pRowCursor.Current as ArcGIS.Core.Data.Feature; sToID = (string)pJunctionFeature[nJunctionIDField]; } }

                                    // The first usable piece keeps the original asset ID and
                                    // object ID, so references to the original pipe still point to
                                    // a valid feature, now shortened to that piece.
                                    if (nParts == 0)
                                    {
                                        // Update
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
                                        // Later pieces are numbered by position. For asset P7, the
                                        // second and third pieces become P7_SPLIT1 and P7_SPLIT2,
                                        // unless that ID is already taken, in which case the next
                                        // free conduit ID is used.
                                        sNewPipeId = sAssetId + "_SPLIT" + nParts.ToString();
                                        if (ModelWrapper.IsAssetIDDuplicated((int)SewerAssetType.Conduit, sNewPipeId))
                                        {
                                            sNewPipeId = ModelWrapper.GetNextID((int)SewerAssetType.Conduit, true);
                                        }

                                        // New
                                        var pNewPipe = JsonConvert.DeserializeObject<Conduit>(JsonConvert.SerializeObject(pPipe));
                                        if (pNewPipe is null) pNewPipe = new Conduit();
                                        pNewPipe.AssetId = sNewPipeId;
                                        pNewPipe.FromNodeId = sFromID;
                                        pNewPipe.ToNodeId = sToID;
                                        pNewPipe.Length = (float)Math.Round(rLength, 2);
                                        pNewPipe.Points = GISTools.GetVertixPoints(pPts);

                                        // The shared buffer is refilled from the original
                                        // feature's attributes for each piece, then its shape, ID
                                        // and node fields are replaced, so values from the
                                        // previous insert are not carried over.
                                        var pGISDataFields = LayerWrapper.GetRowData(pFeaure);
                                        if (pGISDataFields is not null && pGISDataFields.Count > 0) GISTools.SetRowBuffer(rowBuffer, pGISDataFields);
                                        SetFromToIDFields(rowBuffer, sFromIDFld, sToIDFld, sFromID, sToID);
                                        rowBuffer["Shape"] = item;
                                        rowBuffer[nAssetIDField] = sNewPipeId;
                                        var nIdxField = rowBuffer.FindField("Active");
                                        // Only set when the layer has an Active field, so layers
                                        // without one still take inserts.
                                        if (nIdxField >= 0) rowBuffer["Active"] = 1;
                                        insertCursor.Insert(rowBuffer);

                                        // Adding the conduit while the loop runs means later pipes
                                        // can find it through FirstOrDefault. New rows are not in
                                        // the open cursor, though, so they are not checked again
                                        // in this run.
                                        pModelInfo.Conduits.Add(pNewPipe);

                                        var pMsgInfoNew = new MsgInfo();
                                        pMsgInfoNew.IsValidation = true;
                                        pMsgInfoNew.ValidationCategory = "Asset";
                                        pMsgInfoNew.Table = "Conduit";
                                        pMsgInfoNew.WarningLevel = "1";
                                        pMsgInfoNew.AssetID = sNewPipeId;
                                        pMsgInfoNew.Field = "Geometry";
                                        pMsgInfoNew.Description = "A new conduit has been inserted.";
                                        ServiceModule.ShowMsg(pMsgInfoNew);

                                        // Copies the original pipe's info-table record under the
                                        // new ID; infoTable is null when the info table is off or
                                        // the tool is only reporting.
                                        CyneTra.AssetModule.Utl.CommonUtl.DuplicateInfoTableRecord(infoTable, sAssetId, sNewPipeId);
                                    }
                                    nParts++;
                                    // Resets the last matched junction so the next piece does not
                                    // start with this piece's lookup result.
                                    pJunctionFeature = null;
                                }
                            }
                            else
                            {
                                var pMsgInfoFailed = new MsgInfo();
                                pMsgInfoFailed.IsValidation = true;
                                pMsgInfoFailed.ValidationCategory = "Asset";
                                pMsgInfoFailed.Table = "Conduit";
                                pMsgInfoFailed.WarningLevel = "1";
                                pMsgInfoFailed.AssetID = sAssetId;
                                pMsgInfoFailed.Field = "Geometry";
                                pMsgInfoFailed.Description = "Pipe split failed.";
                                ServiceModule.ShowMsg(pMsgInfoFailed);
                            }
                        }
                    }
                }

                // Search finish.
                var nPipeSplitCount = pObjectIDList.Count;
                // With no pipes flagged the method returns here in both modes, so the insert
                // cursor is never flushed and the scenario is not saved.
                if (nPipeSplitCount < 1) { ServiceModule.ShowMsg("No pipe-splits have been found.", MessageCategory.MsgError, null); return; }
                else if (nPipeSplitCount > 1) ServiceModule.ShowMsg(nPipeSplitCount.ToString() + " pipe-splits have been found.", MessageCategory.MsgError, null);
                else ServiceModule.ShowMsg("1 pipe-split has been found.", MessageCategory.MsgError, null);
                // Report mode ends by replacing the map's selection with the flagged pipes so the
                // user can inspect them.
                if (!bFix)
                {
                    MapView.Active.Map.ClearSelection();
                    QueryFilter queryFilter = new QueryFilter { ObjectIDs = pObjectIDList };
                    pActiveAssetLayer.Select(queryFilter, SelectionCombinationMethod.New);
                    return;
                }

                // The split inserts are written here, and only after that is the scenario data
                // saved and the edit logged, so the saved scenario includes the new pipes.
                insertCursor.Flush();
                var service = AssetService.GetInstance();
                service.SaveActiveScenarioData(true);
                Logger.AddLog(LogArea.MenuAsset, LogAction.LayerDataEdit, "Connectivity", "", "Split pipes.");
            });
        }
        /// <summary>
        /// Asks for confirmation, then checks the water model's Pipes or the SWMM model's Conduits
        /// depending on the registration. Parallel pipes are reported and selected only; nothing is
        /// changed.
        /// </summary>
        public static async void SearchParallelPipe(bool bRemove = false)
        {
            var pResult = MessageBox.Show("This tool will find all parallel pipes in the network.  Do you want to continue?", "GIS-Network Cleanup", MessageBoxButtons.YesNoCancel);
            // Any answer other than Yes, including Cancel, ends the tool before any data is read.
            if (pResult != DialogResult.Yes) return;

            // AsseteRegInfo 구한다.
            var pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            // These early returns show no message, so a missing registration, mapping, ID field or
            // layer just ends the tool.
            if (pAssetReginfo is null) return;
            var pPipeLayerInfo = pAssetReginfo.GetPipeLayerMappingInfo();
            if (pPipeLayerInfo is null) return;

            var sIDField = pPipeLayerInfo.IDField;
            if (string.IsNullOrEmpty(sIDField)) return;

            var pLayer = AssetModule.LayerWrapper.GetFeatureLayer(pPipeLayerInfo.LayerName);
            if (pLayer is null) return;

            int nTotal = 0;
            List<String>? pAssetIDList = null;
            if (pAssetReginfo.IsWater())
            {
                // Model 정보를 구한다.
                var pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo is null) return;

                if (pModelInfo.Pipes is null || pModelInfo.Pipes.Count < 1) return;
                // Pipes missing either node ID are left out, since they cannot form a node pair.
                var pipes = pModelInfo.Pipes.Where(pipe => pipe.FromNodeId is not null && pipe.ToNodeId is not null).ToList();
                // The key is the node pair in lower case and sorted, so direction and letter case
                // do not matter. A pipe from "N1" to "n2" and one from "N2" to "N1" both get the
                // key (n1, n2), so they fall in the same group.
                var groupedPipes = pipes.GroupBy(pipe =>
                {
                    var sLowId = string.Compare(pipe.FromNodeId, pipe.ToNodeId, StringComparison.OrdinalIgnoreCase) < 0 ? pipe.FromNodeId.ToLower() : pipe.ToNodeId.ToLower();
                    var sHighId = string.Compare(pipe.FromNodeId, pipe.ToNodeId, StringComparison.OrdinalIgnoreCase) < 0 ? pipe.ToNodeId.ToLower() : pipe.FromNodeId.ToLower();
                    return new { sLowId, sHighId };
                });
                // Every pipe in any group with more than one member is listed, so nTotal counts
                // pipes rather than pairs; three pipes between the same two nodes count as 3.
                pAssetIDList = groupedPipes.Where(group => group.Count() > 1).SelectMany(group => group).Select(asset => asset.AssetId).ToList();
            }
            else
            {
                // Model 정보를 구한다.
                var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo is null) return;

                if (pModelInfo.Conduits is null || pModelInfo.Conduits.Count < 1) return;
                var pipes = pModelInfo.Conduits.Where(pipe => pipe.FromNodeId is not null && pipe.ToNodeId is not null).ToList();
                // Same grouping rule as the water branch, applied to SWMM conduits.
                var groupedPipes = pipes.GroupBy(pipe =>
                {
                    var sLowId = string.Compare(pipe.FromNodeId, pipe.ToNodeId, StringComparison.OrdinalIgnoreCase) < 0 ? pipe.FromNodeId.ToLower() : pipe.ToNodeId.ToLower();
                    var sHighId = string.Compare(pipe.FromNodeId, pipe.ToNodeId, StringComparison.OrdinalIgnoreCase) < 0 ? pipe.ToNodeId.ToLower() : pipe.FromNodeId.ToLower();
                    return new { sLowId, sHighId };
                });
                pAssetIDList = groupedPipes.Where(group => group.Count() > 1).SelectMany(group => group).Select(asset => asset.AssetId).ToList();
            }
            if (pAssetIDList is null) return;
            nTotal = pAssetIDList.Count;
            // The count message uses the number of listed pipes, with the singular text when
            // exactly one is listed.
            if (nTotal < 1) { ServiceModule.ShowMsg("No parallel pipes have been found.", MessageCategory.MsgError, null); return; }

            if (nTotal > 1) ServiceModule.ShowMsg(nTotal.ToString() + " parallel pipes have been found.", MessageCategory.MsgError, null);
            else ServiceModule.ShowMsg("1 parallel pipe has been found.", MessageCategory.MsgError, null);
            // One validation message per parallel pipe, so each can be found by its asset ID in
            // the message list.
            foreach (var assetId in pAssetIDList)
            {
                // 메시지 표시.
                var pMsgInfoFailed = new MsgInfo();
                pMsgInfoFailed.IsValidation = true;
                pMsgInfoFailed.ValidationCategory = "Asset";
                pMsgInfoFailed.Table = "Pipe";
                pMsgInfoFailed.WarningLevel = "1";
                pMsgInfoFailed.AssetID = assetId;
                pMsgInfoFailed.Field = "Geometry";
                pMsgInfoFailed.Description = "Parallel pipe found.";
                ServiceModule.ShowMsg(pMsgInfoFailed);
            }
            // Selects the listed asset IDs on the map, with false passed to AddAssetListSelection.
            AssetModule.AssetModule.AddAssetListSelection(false, pAssetIDList);
        }
        #endregion
    }
}
