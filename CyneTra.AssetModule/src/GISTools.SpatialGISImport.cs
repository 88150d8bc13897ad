/*
 * Attaches GIS attributes to existing network assets by spatial matching. For each target asset
 * feature, either the selection or the whole layer, it finds a feature in a named source layer
 * near the asset's shape. It then copies the mapped fields into the matching digital-twin model
 * element, the asset row, or both. The private helpers rewire the water model when a pump or valve
 * is placed at a point between two pipes. One overload reuses the pipes' far-end nodes and drops
 * both pipes from the model. The other trims both pipes back from the point, stores their new
 * shapes and adds two new junctions to the model and the junction feature class. A further helper
 * deletes the pipe rows lying around a geometry.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Data;
using CyneTra.Core.Common;
using CyneTra.Application;
using CyneTra.Core.Utl;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using CyneTra.Core.Info;
using System;
using CyneTra.AssetModule.Utl;
using Pump = CyneTra.Core.Water.Pump;
using Junction = CyneTra.Core.Water.Junction;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// Returns false with a message for each failed precondition, checked in order: the source
        /// name, the asset ID field, the mappings, the target layer, its feature class and ID
        /// field, the source layer and the target cursor. Once the loop starts it returns true,
        /// even after a cancellation, because the return inside the queued lambda only leaves that
        /// lambda.
        /// </summary>
        public static async Task<bool> ImportSpatialGISDataAsync(ImportSettings pImportSettings, ProgressStatusInfo pStatusInfo = null)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            // The Table setting is the name of the source layer, which is looked up in the active
            // map further down.
            if (string.IsNullOrEmpty(pImportSettings.Table))
            {
                ServiceModule.ShowMsg("Datasource is empty.");
                return false;
            }
            // The ID field comes from the registry's layer mapping for the chosen asset type, and
            // model elements are later looked up by this ID.
            string sAssetIDField = pRegInfo.LayerMappingInfo(pImportSettings.AssetType).IDField;
            if (string.IsNullOrEmpty(sAssetIDField))
            {
                ServiceModule.ShowMsg("Asset ID field is empty.");
                return false;
            }
            Dictionary<string, string> pTwinMapping = pImportSettings.TwinMappings;
            Dictionary<string, string> pAssetMapping = pImportSettings.AssetMappings;
            // The twin mapping writes into the in-memory model element, and the asset mapping
            // writes into the asset feature row. At least one of the two must be present.
            bool bHasTwinMapping = pTwinMapping != null && pTwinMapping.Count > 0;
            bool bHasAssetMapping = pAssetMapping != null && pAssetMapping.Count > 0;
            if (!bHasTwinMapping && !bHasAssetMapping)
            {
                ServiceModule.ShowMsg("Nothing to update since there is no data mapping defined.");
                return false;
            }
            FeatureLayer pAssetLayer = null;

            pAssetLayer = AssetModule.GetAssetLayer(pImportSettings.AssetType);
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find target layer.");
                return false;
            }
            FeatureClass pFeatureClass = await LayerWrapper.GetFeatureClass(pAssetLayer);
            if (pFeatureClass == null)
            {
                ServiceModule.ShowMsg("The target layer is invalid.");
                return false;
            }
            int nAssetIDFldIndex = await LayerWrapper.FindFieldAsync(pAssetLayer, sAssetIDField);
            if (nAssetIDFldIndex < 0)
            {
                ServiceModule.ShowMsg("Could not find asset ID field.");
                return false;
            }

            // Only the first feature layer whose name matches is used as the source.
            FeatureLayer layer = MapView.Active.Map.FindLayers(pImportSettings.Table).OfType<ArcGIS.Desktop.Mapping.FeatureLayer>().FirstOrDefault();
            if (layer == null)
            {
                ServiceModule.ShowMsg("Could not find source layer.");
                return false;
            }



            int nTotal = 0;
            RowCursor pAssetCursor = null;
            // A non-empty selection on the target layer takes precedence over the whole layer.
            // nTotal holds the count used only for progress reporting.
            await QueuedTask.Run(async () =>
            {
                // selected features
                ArcGIS.Core.Data.Selection pSelection = pAssetLayer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                    nTotal = (int)pSelection.GetCount();
                }
                // all features
                if (pAssetCursor == null)
                {
                    pAssetCursor = await LayerWrapper.Search(pAssetLayer);
                    nTotal = (int)await LayerWrapper.GetCount(pAssetLayer);
                }
            });
            if (pAssetCursor == null)
            {
                ServiceModule.ShowMsg("Could not locate target data.");
                return false;
            }
            // check water/sewer model
            WaterModelInfo pWaterModelInfo = null;
            SWMMModelInfo pSWMMModelInfo = null;
            // The registry decides whether the water model or the SWMM model is used. When
            // existing data must be updated, a missing model is an error. Otherwise an empty model
            // is created and stored on the service, so the later lookups use that shared instance.
            if (pRegInfo.IsWater())
            {
                pWaterModelInfo = ModelService.GetInstance().ModelInfo;
                if (pImportSettings.UpdateExisting && pWaterModelInfo == null)
                {
                    ServiceModule.ShowMsg("Could not update existing data since the digital twin is empty.");
                    return false;
                }
                if (pWaterModelInfo == null)
                {
                    ModelService.GetInstance().ModelInfo = new WaterModelInfo();
                    pWaterModelInfo = ModelService.GetInstance().ModelInfo;
                }
            }
            else
            {
                pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pImportSettings.UpdateExisting && pSWMMModelInfo == null)
                {
                    ServiceModule.ShowMsg("Could not update existing data since the digital twin is empty.");
                    return false;
                }
                if (pSWMMModelInfo == null)
                {
                    ModelService.GetInstance().SWMMModelInfo = new SWMMModelInfo();
                    pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                }
            }
            int nTotalUpdated = 0;
            await QueuedTask.Run(async () =>
            {
                bool bTwinUpdated = false;
                // The total is raised to at least 1 and padded by 1 percent, so the reported
                // percentage stays below 100 inside the loop. For example, 250 becomes 252, and
                // the last row reports 100*249/252, which is 98.
                if (nTotal <= 0) nTotal = 1;
                nTotal += nTotal / 100;
                if (pStatusInfo != null) pStatusInfo.NumberToCompute = nTotal;
                int nCounter = 0;
                while (pAssetCursor.MoveNext())
                {
                    if (pStatusInfo != null)
                    {
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            return;
                        }
                        // Report progress of our background operation.
                        int percentComplete = (int)(((double)(100 * nCounter)) / nTotal);

                        // Progress is only pushed when it rises, which avoids repeated reports of
                        // the same integer percentage.
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }
                        ++nCounter;
                    }
                    Feature pAssetFeature = (Feature)pAssetCursor.Current;
                    string sAssetID = pAssetFeature[nAssetIDFldIndex].DBObj2Str();
                    // Rows without an asset ID or a shape are skipped, but they have already
                    // advanced the progress counter.
                    if (string.IsNullOrEmpty(sAssetID)) continue;
                    Geometry pGeometry = pAssetFeature.GetShape();
                    if (pGeometry == null || pGeometry.IsEmpty) continue;
                    // Finds the source feature that matches the asset's shape, using the
                    // configured search distance, spatial relation and query. An asset with no
                    // match is skipped without a message.
                    Feature pGISFeature = await LayerWrapper.GetFeature(layer, pGeometry, pImportSettings.SearchDistance, pImportSettings.SpatialRelType, pImportSettings.Query);
                    if (pGISFeature == null)
                    {
                        continue;
                    }
                    object pObj = null;
                    // The same AssetType value is cast to the water or the sewer enum, depending
                    // on the model in use.
                    if (pRegInfo.IsWater())
                    {
                        pObj = pWaterModelInfo.GetModelElmInfo((WaterAssetType)pImportSettings.AssetType, sAssetID);
                    }
                    else pObj = pSWMMModelInfo.GetModelElmInfo((SewerAssetType)pImportSettings.AssetType, sAssetID, 0, true);

                    // Each asset that has a matching source feature but no model element shows its
                    // own message and is skipped.
                    if (pObj == null)
                    {
                        ServiceModule.ShowMsg("Asset " + sAssetID + " does not exist.");
                        continue;
                    }
                    else
                    {
                        if (bHasTwinMapping)
                        {
                            // ReadRowObject's return value replaces the model element. A null
                            // result stops the asset-row update for this asset at the check below.
                            pObj = LayerWrapper.ReadRowObject(pGISFeature, pObj, pImportSettings.TwinMappings);
                            ++nTotalUpdated;
                            bTwinUpdated = true;
                        }
                        if (pObj == null) continue;
                        if (bHasAssetMapping)
                        {
                            // MapRowObject copies the mapped source values onto the asset feature,
                            // and Store persists them. bTwinUpdated stays false only when there is
                            // no twin mapping, so each asset adds at most one to the total either
                            // way.
                            Row pUpdateRow = (Row)LayerWrapper.MapRowObject(pGISFeature, pAssetFeature, pAssetMapping);
                            if (pUpdateRow != null)
                            {
                                pUpdateRow.Store();
                                if (!bTwinUpdated) ++nTotalUpdated;
                            }
                        }
                    }
                }
            });
            // The message always shows the count, even when the run was cancelled.
            ServiceModule.ShowMsg("Total imported assets: " + nTotalUpdated.ToString());
            return true;
        }

        /// <summary>
        /// Deletes every pipe row within 0.01 of the given geometry. Because the method is async
        /// void, errors cannot reach the caller and are shown as a message.
        /// </summary>
        private static async void DeleteConnectedPipes(Geometry pGeometry, FeatureLayer pPipeLayer)
        {
            try
            {
                await QueuedTask.Run(() =>
                {
                    // The 0.01 buffer is in the geometry's units, and every pipe row intersecting
                    // it is removed in one DeleteRows call.
                    ArcGIS.Core.Geometry.Geometry pBuffer = GeometryEngine.Instance.Buffer(pGeometry, 0.01);
                    FeatureClass pSTableFeatClass = pPipeLayer.GetFeatureClass();
                    SpatialQueryFilter spatialQueryFilter = new SpatialQueryFilter
                    {
                        FilterGeometry = pBuffer,
                        SpatialRelationship = SpatialRelationship.Intersects
                    };
                    pSTableFeatClass.DeleteRows(spatialQueryFilter);
                });
            }
            catch (Exception e)
            {
                ServiceModule.ShowMsg(e.Message);
            }
        }

        /// <summary>
        /// Reads the first two pipe rows within 0.01 of the point, in cursor order. For each pipe,
        /// the end nearer the point is the one being replaced, and the node at the far end becomes
        /// one end of the new link. Example: if pipe 1 starts at the point, its ToNodeId becomes
        /// the link's to-node, and if pipe 2 ends there, its FromNodeId becomes the from-node. If
        /// both pipes leave or both enter the point, one end stays null and the method returns
        /// false.
        /// </summary>
        private static async Task<bool> ConvertPumpValveAsync(bool bIsPump, WaterModelInfo pModelInfo, object pNewAsset, Geometry pGeometry, FeatureLayer pPipeLayer, int nPipeIDFld)
        {
            RowCursor pRowCursor = await LayerWrapper.Search(pPipeLayer, pGeometry, 0.01);
            if (pRowCursor == null) return false;
            // get 2 features
            if (!pRowCursor.MoveNext()) return false;
            string sFromID = "";
            string sToID = "";
            MapPoint pPtFrom = null;
            MapPoint pPtTo = null;
            Feature pFeature1 = (Feature)pRowCursor.Current;
            string sPipeID1 = pFeature1[nPipeIDFld].DBObj2Str();
            if (string.IsNullOrEmpty(sPipeID1)) return false;
            // Both pipes must already exist in the model's pipe list under the ID read from the
            // row.
            Pipe pAsset1 = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sPipeID1);
            Polyline pLine1 = (Polyline)pFeature1.GetShape();
            if (pAsset1 == null || pLine1.Points.Count < 1) return false;
            // A tie in distance falls to the else branch, so that pipe is treated as ending at the
            // point.
            if (GeometryEngine.Instance.Distance(pLine1.Points[0], pGeometry) < GeometryEngine.Instance.Distance(pLine1.Points[pLine1.Points.Count - 1], pGeometry))
            {
                sToID = pAsset1.ToNodeId;
                pPtTo = pLine1.Points[pLine1.Points.Count - 1];
            }
            else
            {
                sFromID = pAsset1.FromNodeId;
                pPtFrom = pLine1.Points[0];
            }
            if (!pRowCursor.MoveNext()) return false;
            Feature pFeature2 = (Feature)pRowCursor.Current;
            string sPipeID2 = pFeature2[nPipeIDFld].DBObj2Str();
            if (string.IsNullOrEmpty(sPipeID2)) return false;
            Pipe pAsset2 = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sPipeID2);
            Polyline pLine2 = (Polyline)pFeature2.GetShape();
            if (pAsset2 == null || pLine2.Points.Count < 1) return false;
            if (GeometryEngine.Instance.Distance(pLine2.Points[0], pGeometry) < GeometryEngine.Instance.Distance(pLine2.Points[pLine2.Points.Count - 1], pGeometry))
            {
                sToID = pAsset2.ToNodeId;
                pPtTo = pLine2.Points[pLine2.Points.Count - 1];

            }
            else
            {
                sFromID = pAsset2.FromNodeId;
                pPtFrom = pLine2.Points[0];
            }
            if (pPtFrom == null || pPtTo == null) return false;
            List<Vertix> pPoints = new List<Vertix>();
            pPoints.Add(new Vertix(pPtFrom.X, pPtFrom.Y, 0));
            // A pump gets a middle vertex at the point itself, which requires the geometry to be a
            // MapPoint. A valve gets only the two far-end vertices.
            if (bIsPump) pPoints.Add(new Vertix(((MapPoint)pGeometry).X, ((MapPoint)pGeometry).Y, 0));
            pPoints.Add(new Vertix(pPtTo.X, pPtTo.Y, 0));
            if (bIsPump)
            {
                Pump pPump = (Pump)pNewAsset;
                pPump.FromNodeId = sFromID;
                pPump.ToNodeId = sToID;
                pPump.Points = pPoints;
            }
            else
            {
                Valve pVavle = (Valve)pNewAsset;
                pVavle.FromNodeId = sFromID;
                pVavle.ToNodeId = sToID;
                pVavle.Points = pPoints;
            }
            // Only the model's pipe list changes here, and the pipe rows in the layer are left as
            // they are.
            pModelInfo.Pipes.Remove(pAsset1);
            pModelInfo.Pipes.Remove(pAsset2);
            pRowCursor.Dispose();
            return true;
        }

        /// <summary>
        /// Shortens a polyline at one end by up to 5 units along its end segment, and returns null
        /// when there are fewer than two vertices. When bFromPipe is true the end is trimmed: the
        /// last vertex is dropped and a point is added back along the final segment. For a segment
        /// from (0,0) to (20,0) that point is (15,0), and for a segment 4 long it is the midpoint,
        /// (2,0). When bFromPipe is false the start is trimmed in the same way along the first
        /// segment.
        /// </summary>
        private static List<Vertix> GetNewPipePoints(Polyline pLine, bool bFromPipe)
        {
            int nCount = pLine.Points.Count;
            if (nCount < 2) return null;
            List<Vertix> pPoints = new List<Vertix>();
            double nLen = 5;
            if (bFromPipe)
            {
                for (int i = 0; i < nCount - 1; i++)
                {
                    pPoints.Add(new Vertix(pLine.Points[i].X, pLine.Points[i].Y, 0));
                }
                MapPoint pPt0 = pLine.Points[nCount - 2];
                MapPoint pPt1 = pLine.Points[nCount - 1];
                double dx = pPt1.X - pPt0.X;
                double dy = pPt1.Y - pPt0.Y;
                double nLen0 = Math.Sqrt(dx * dx + dy * dy);
                double nLen1 = nLen0 < nLen ? (nLen0 * 0.5) : nLen;
                double x = pPt0.X + (dx * (nLen0 - nLen1) / nLen0);
                double y = pPt0.Y + (dy * (nLen0 - nLen1) / nLen0);
                pPoints.Add(new Vertix(x, y, 0));
            }
            else
            {
                MapPoint pPt1 = pLine.Points[0];
                MapPoint pPt2 = pLine.Points[1];
                double dx = pPt2.X - pPt1.X;
                double dy = pPt2.Y - pPt1.Y;
                double nLen0 = Math.Sqrt(dx * dx + dy * dy);
                double nLen1 = nLen0 < nLen ? (nLen0 * 0.5) : nLen;
                double x = pPt1.X + (dx * nLen1 / nLen0);
                double y = pPt1.Y + (dy * nLen1 / nLen0);
                pPoints.Add(new Vertix(x, y, 0));
                for (int i = 1; i < nCount; i++)
                {
                    pPoints.Add(new Vertix(pLine.Points[i].X, pLine.Points[i].Y, 0));
                }
            }
            return pPoints;
        }

        /// <summary>
        /// Unlike the other overload, this one keeps both pipes. Each pipe is cut back from the
        /// point with GetNewPipePoints, a new junction is placed at each trimmed end, and the
        /// pipe's end near the point is reconnected to that junction. The pump or valve then spans
        /// the gap between the two new junctions as a straight two-vertex link, for pumps as well
        /// as valves.
        /// </summary>
        private static async Task<bool> ConvertPumpValveAsync(bool bIsPump, WaterModelInfo pModelInfo, object pNewAsset, 
            Geometry pGeometry, string sAssetID, 
            FeatureLayer pPipeLayer, int nPipeIDFld, 
            FeatureClass pJunctionFeatureClass, int nJunctionIDFld)
        {
            RowCursor pRowCursor = await LayerWrapper.Search(pPipeLayer, pGeometry, 0.01);
            if (pRowCursor == null) return false;
            // get 2 features
            if (!pRowCursor.MoveNext()) return false;
            string sFromID = "";
            string sToID = "";
            MapPoint pPtFrom = null;
            MapPoint pPtTo = null;
            Feature pFeature1 = (Feature)pRowCursor.Current;
            long nOID1 = pFeature1.GetObjectID();
            string sPipeID1 = pFeature1[nPipeIDFld].DBObj2Str();
            if (string.IsNullOrEmpty(sPipeID1)) return false;
            Pipe pAsset1 = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sPipeID1);
            Polyline pLine1 = (Polyline)pFeature1.GetShape();
            if (pAsset1 == null || pLine1.Points.Count < 1) return false;
            bool bFromPipe = false;
            if (GeometryWrapper.GetDistance(pLine1.Points[0], pGeometry) < GeometryWrapper.GetDistance(pLine1.Points[pLine1.Points.Count - 1], pGeometry))
            {
                // A pipe starting at the point will start at the new downstream junction. Its ID
                // is the asset ID plus "_DN", or the next generated ID if that ID is taken.
                sToID = sAssetID + "_DN";
                if (ModelWrapper.IsAssetIDDuplicated(true, sToID)) sToID = ModelWrapper.GetNextID(0, true);
                bFromPipe = false;
            }
            else
            {
                sFromID = sAssetID + "_UN";
                if (ModelWrapper.IsAssetIDDuplicated(true, sFromID)) sFromID = ModelWrapper.GetNextID(0, true);
                bFromPipe = true;
            }
            List<Vertix> pFromPoints = GetNewPipePoints(pLine1, bFromPipe);
            if (pFromPoints == null || pFromPoints.Count < 1) return false;
            // The trimmed end vertex of the pipe becomes the location of the matching new
            // junction.
            if (bFromPipe)
            {
                pPtFrom = MapPointBuilderEx.CreateMapPoint(pFromPoints[pFromPoints.Count - 1].X, pFromPoints[pFromPoints.Count - 1].Y);
            }
            else
            {
                pPtTo = MapPointBuilderEx.CreateMapPoint(pFromPoints[0].X, pFromPoints[0].Y);
            }
            // The first pipe's role is kept here because bFromPipe is reused for the second pipe.
            bool bFromPipe1 = bFromPipe;

            if (!pRowCursor.MoveNext()) return false;
            Feature pFeature2 = (Feature)pRowCursor.Current;
            string sPipeID2 = pFeature2[nPipeIDFld].DBObj2Str();
            if (string.IsNullOrEmpty(sPipeID2)) return false;
            Pipe pAsset2 = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sPipeID2);
            Polyline pLine2 = (Polyline)pFeature2.GetShape();
            if (pAsset2 == null || pLine2.Points.Count < 1) return false;
            if (GeometryWrapper.GetDistance(pLine2.Points[0], pGeometry) < GeometryWrapper.GetDistance(pLine2.Points[pLine2.Points.Count - 1], pGeometry))
            {
                sToID = sAssetID + "_DN";
                if (ModelWrapper.IsAssetIDDuplicated(true, sToID)) sToID = ModelWrapper.GetNextID(0, true);
                bFromPipe = false;
            }
            else
            {
                sFromID = sAssetID + "_UN";
                if (ModelWrapper.IsAssetIDDuplicated(true, sFromID)) sFromID = ModelWrapper.GetNextID(0, true);
                bFromPipe = true;
            }
            List<Vertix> pToPoints = GetNewPipePoints(pLine2, bFromPipe);
            if (pToPoints == null || pToPoints.Count < 1) return false;
            if (bFromPipe)
            {
                pPtFrom = MapPointBuilderEx.CreateMapPoint(pToPoints[pToPoints.Count - 1].X, pToPoints[pToPoints.Count - 1].Y);
            }
            else
            {
                pPtTo = MapPointBuilderEx.CreateMapPoint(pToPoints[0].X, pToPoints[0].Y);
            }

            // Fails unless one pipe enters the point and the other leaves it, so that both
            // junction locations are set.
            if (pPtFrom == null || pPtTo == null) return false;
            // The search's cursor may hand back the same row object for the second pipe, so the
            // first pipe is read again by its ObjectID before it is changed.
            RowCursor pCursor1 = await LayerWrapper.Search(pPipeLayer, nOID1);
            if (pCursor1 == null || !pCursor1.MoveNext()) return false;
            pFeature1 = (Feature)pCursor1.Current;
            // A pipe that ended at the point now ends at the new upstream junction, and one that
            // started there now starts at the downstream junction.
            if (bFromPipe1) pAsset1.ToNodeId = sFromID;
            else pAsset1.FromNodeId = sToID;
            pFeature1.SetShape(PolylineBuilderEx.CreatePolyline(GetMapPoints(pFromPoints)));
            pFeature1.Store();
            if (bFromPipe) pAsset2.ToNodeId = sFromID;
            else pAsset2.FromNodeId = sToID;
            pFeature2.SetShape(PolylineBuilderEx.CreatePolyline(GetMapPoints(pToPoints)));
            pFeature2.Store();
            List<Vertix> pPoints = new List<Vertix>();
            pPoints.Add(new Vertix(pPtFrom.X, pPtFrom.Y, 0));
            pPoints.Add(new Vertix(pPtTo.X, pPtTo.Y, 0));
            if (bIsPump)
            {
                Pump pPump = (Pump)pNewAsset;
                pPump.FromNodeId = sFromID;
                pPump.ToNodeId = sToID;
                pPump.Points = pPoints;
            }
            else
            {
                Valve pVavle = (Valve)pNewAsset;
                pVavle.FromNodeId = sFromID;
                pVavle.ToNodeId = sToID;
                pVavle.Points = pPoints;
            }
            // Both rows have already been stored, so the cursor is released before the junctions
            // are created.
            pRowCursor.Dispose();
            // The same IDs and coordinates go into the model's junction list and into the feature
            // class, which keeps the two in step.
            pModelInfo.Junctions.Add(new Junction() { AssetId = sFromID, X = pPtFrom.X, Y = pPtFrom.Y });
            pModelInfo.Junctions.Add(new Junction() { AssetId = sToID, X = pPtTo.X, Y = pPtTo.Y});
            InsertCursor insertCursor = pJunctionFeatureClass.CreateInsertCursor();
            // A single row buffer is reused. The ID and shape are overwritten before the second
            // insert, and Flush writes both buffered rows.
            RowBuffer rowBuffer = pJunctionFeatureClass.CreateRowBuffer();

            rowBuffer[nJunctionIDFld] = sFromID;
            rowBuffer["Shape"] = pPtFrom;
            insertCursor.Insert(rowBuffer);

            rowBuffer[nJunctionIDFld] = sToID;
            rowBuffer["Shape"] = pPtTo;
            insertCursor.Insert(rowBuffer);
            insertCursor.Flush();

            return true;
        }

    }
}
