/*
 * Brings attribute values from a GIS source layer into asset features and their digital twin
 * objects, and splices pumps or valves into the pipe network. ImportSpatialGISDataAsync first
 * checks its settings and resolves the target layer, ID field and source layer. It then builds a
 * cursor over the selected assets, or all assets if none are selected, and makes sure a water or
 * sewer model exists. Finally it matches each asset's geometry to a source feature and copies
 * mapped values into the twin object and the asset row. The two ConvertPumpValveAsync overloads
 * take the two pipes found within 0.01 of a point and set a new pump's or valve's end nodes and
 * vertices from them. The first removes both pipes from the model; the second trims them with
 * GetNewPipePoints and adds two new junctions. DeleteConnectedPipes deletes the pipe rows that
 * meet a small buffer around a geometry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Data.OleDb;
using System.Threading.Tasks;

using ProMsgBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Templates;

using DevExpress.XtraCharts;

using Newtonsoft.Json;

using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Design;
using CyneTra.Core.SWMM;
using CyneTra.Core.Common;
using CyneTra.Core.Water;
using CyneTra.Application;
using CyneTra.AssetModule.Utl;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// Each failed precondition shows a message and returns false. Once the loop has run, the
        /// total message is shown and true is returned, and that holds even when the worker was
        /// cancelled part way, because cancelling only leaves the inner lambda.
        /// </summary>
        public static async Task<bool> ImportSpatialGISDataAsync(ImportSettings pImportSettings, ProgressStatusInfo pStatusInfo = null)
        {
            // The registration info supplies the asset ID field. Through IsWater it also decides
            // whether the water model or the sewer model is used throughout.
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;

            // Table holds the name of the source layer, which is looked up in the active map
            // further down.
            if (String.IsNullOrEmpty(pImportSettings.Table))
            {
                ServiceModule.ShowMsg("Datasource is empty.");
                return false;
            }

            string sAssetIDField = pRegInfo.LayerMappingInfo(pImportSettings.AssetType).IDField;
            if (String.IsNullOrEmpty(sAssetIDField))
            {
                ServiceModule.ShowMsg("Asset ID field is empty.");
                return false;
            }

            //Get data mapping (for attribute updating). 
            Dictionary<string, string> pTwinMapping = pImportSettings.TwinMappings;
            Dictionary<string, string> pAssetMapping = pImportSettings.AssetMappings;
            // Either mapping is enough to go on. A null dictionary is treated the same as an empty
            // one.
            bool bHasTwinMapping = pTwinMapping != null && pTwinMapping.Count > 0 ? true : false;
            bool bHasAssetMapping = pAssetMapping != null && pAssetMapping.Count > 0 ? true : false;
            if (!bHasTwinMapping && !bHasAssetMapping)
            {
                ServiceModule.ShowMsg("Nothing to update since there is no data mapping defined.");
                return false;
            }

            //Get asset layer to be import to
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

            // The index found here is used to read the asset ID from every row the asset cursor
            // returns.
            int nAssetIDFldIndex = await LayerWrapper.FindFieldAsync(pAssetLayer, sAssetIDField);
            if (nAssetIDFldIndex < 0)
            {
                ServiceModule.ShowMsg("Could not find asset ID field.");
                return false;
            }

            // Looks for the source layer by name in the active map, searching nested layers too.
            // The first feature layer with that name is used.
            FeatureLayer layer = MapView.Active.Map.FindLayers(pImportSettings.Table, true).OfType<FeatureLayer>().FirstOrDefault();
            if (layer == null)
            {
                ServiceModule.ShowMsg("Could not find source layer.");
                return false;
            }

            int nTotal = 0;
            // The cursor and nTotal are assigned inside the queued task and read after it, so they
            // are declared outside it.
            RowCursor pAssetCursor = null;
            await QueuedTask.Run(async () =>
            {
                //Get selected features
                var pSelection = ((BasicFeatureLayer)pAssetLayer).GetSelection();
                // A non-empty selection on the asset layer takes precedence, and its count becomes
                // the progress total.
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                    nTotal = (int)pSelection.GetCount();
                }

                //If no selection available, get all the features
                if (pAssetCursor == null)
                {
                    // With no selection, the search covers the whole asset layer and the total is
                    // the layer's full row count.
                    pAssetCursor = await LayerWrapper.Search(pAssetLayer);
                    nTotal = (int)await LayerWrapper.GetCount(pAssetLayer);
                }
            });

            if (pAssetCursor == null)
            {
                ServiceModule.ShowMsg("Could not locate target data.");
                return false;
            }

            WaterModelInfo pWaterModelInfo = null;
            SWMMModelInfo pSWMMModelInfo = null;
            // When UpdateExisting is set, a model must already be loaded. Otherwise a missing
            // model is replaced by a new empty one, stored back into the model service so the
            // lookups below run against it.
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
                // nTotal is forced to at least 1 so the percentage below never divides by zero. It
                // is then padded by one percent so progress stays under 100 during the loop. For
                // example, 250 assets give 250 + 2 = 252, and the last asset reports 100 * 249 /
                // 252 = 98.
                if (nTotal <= 0) nTotal = 1;
                nTotal = nTotal + nTotal / 100;
                if (pStatusInfo != null) pStatusInfo.NumberToCompute = nTotal;
                int nCounter = 0;
                while (pAssetCursor.MoveNext())
                {
                    if (pStatusInfo != null)
                    {
                        // On cancellation the lambda returns at once. Rows already stored stay
                        // written, and the outer method still shows the total and returns true.
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            return;
                        }
                        int percentComplete = 100 * nCounter / nTotal;
                        // Progress is reported only when the whole-number percentage rises, which
                        // keeps the number of ReportProgress calls down to at most about 100.
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }
                        nCounter++;
                    }

                    //Get current asset object
                    var pAssetFeature = (Feature)pAssetCursor.Current;
                    // Assets with an empty ID cannot be matched to a twin object, so they are
                    // skipped and not counted.
                    string sAssetID = StringHandling.DBObj2Str(pAssetFeature[nAssetIDFldIndex]);
                    if (string.IsNullOrEmpty(sAssetID))
                    {
                        continue;
                    }

                    // Without a shape there is nothing to match against the source layer
                    // spatially, so the asset is skipped.
                    var pGeometry = pAssetFeature.GetShape();
                    if (pGeometry == null || pGeometry.IsEmpty)
                    {
                        continue;
                    }

                    //Find corresponding GIS feature by geometry relationship
                    var pGISFeature = await LayerWrapper.GetFeature(
                        layer,
                        pGeometry,
                        pImportSettings.SearchDistance,
                        pImportSettings.SpatialRelType,
                        pImportSettings.Query);
                    // Assets with no source feature within the search distance, spatial
                    // relationship and query are skipped silently.
                    if (pGISFeature == null)
                    {
                        continue;
                    }

                    //Get current digital twin object to be updated
                    object pObj;
                    // The numeric AssetType is cast to the water or sewer enum, whichever matches
                    // the model chosen above.
                    if (pRegInfo.IsWater())
                    {
                        pObj = pWaterModelInfo.GetModelElmInfo((WaterAssetType)pImportSettings.AssetType, sAssetID);
                    }
                    else
                    {
                        pObj = pSWMMModelInfo.GetModelElmInfo((SewerAssetType)pImportSettings.AssetType, sAssetID);
                    }

                    // Each asset that is missing from the twin produces its own message, and the
                    // loop moves on to the next asset.
                    if (pObj == null)
                    {
                        ServiceModule.ShowMsg("Asset " + sAssetID + " does not exist.");
                        continue;
                    }

                    //Update digital twin
                    if (bHasTwinMapping)
                    {
                        // ReadRowObject returns the object to keep using. If it returns null, the
                        // asset-row update below is skipped for this asset.
                        pObj = LayerWrapper.ReadRowObject(pGISFeature, pObj, pImportSettings.TwinMappings);
                        nTotalUpdated++;
                        bTwinUpdated = true;
                    }
                    if (pObj == null)
                    {
                        continue;
                    }

                    //Update asset geodatabase
                    if (bHasAssetMapping)
                    {
                        // The row from MapRowObject is stored only when it is not null.
                        // bTwinUpdated is never reset, so an asset-only update is counted only
                        // when no twin mapping exists. With a twin mapping, every asset that
                        // reaches here has already been counted once.
                        var pUpdateRow = LayerWrapper.MapRowObject(pGISFeature, pAssetFeature, pAssetMapping);
                        if (pUpdateRow != null)
                        {
                            pUpdateRow.Store();
                            if (!bTwinUpdated)
                            {
                                nTotalUpdated++;
                            }
                        }
                    }

                }

                return;
            });

            // The total counts assets whose twin object or asset row was updated, and counts each
            // asset once.
            ServiceModule.ShowMsg("Total imported assets: " + nTotalUpdated);

            return true;
        }

        /// <summary>
        /// Deletes every pipe within 0.01 of the given geometry. The method is async void, so
        /// callers cannot await it, and errors surface only through the message shown in the catch
        /// block.
        /// </summary>
        private static async void DeleteConnectedPipes(Geometry pGeometry, FeatureLayer pPipeLayer)
        {
            try
            {
                await QueuedTask.Run(() =>
                {
                    // The 0.01 buffer is in the units of the geometry's spatial reference. Every
                    // pipe row that intersects it is deleted, not just pipes that end at the
                    // geometry.
                    var pBuffer = GeometryEngine.Instance.Buffer(pGeometry, 0.01);
                    var pPipeFC = pPipeLayer.GetFeatureClass();
                    var pFilter = new SpatialQueryFilter
                    {
                        FilterGeometry = pBuffer,
                        SpatialRelationship = SpatialRelationship.Intersects
                    };

                    pPipeFC.DeleteRows(pFilter);
                });
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message);
            }

        }

        /// <summary>
        /// Only the first two pipes returned within 0.01 of pGeometry are used. For each pipe, the
        /// end nearer the point decides its role. If its start is nearer, the pipe leaves the
        /// device and supplies the to node. If its end is nearer, it supplies the from node. Equal
        /// distances count as the from side. Both pipes are removed from the model's Pipes list.
        /// Their feature rows are not edited here.
        /// </summary>
        private static async Task<bool> ConvertPumpValveAsync(bool bIsPump, WaterModelInfo pModelInfo, object pNewAsset, Geometry pGeometry, FeatureLayer pPipeLayer, int nPipeIDFld)
        {
            var pRowCursor = await LayerWrapper.Search(pPipeLayer, pGeometry, 0.01);
            if (pRowCursor == null) return false;
            if (!pRowCursor.MoveNext()) return false;

            string sFromID = "";
            string sToID = "";
            MapPoint pPtFrom = null;
            MapPoint pPtTo = null;

            //----Update digital twin---------------------------

            //Get current pipe
            Feature pFeature1 = (Feature)pRowCursor.Current;
            object pObj = pFeature1[nPipeIDFld];
            string sPipeID1 = StringHandling.DBObj2Str(pObj);
            if (String.IsNullOrEmpty(sPipeID1)) return false;

            //Get current pipe object
            var pAsset1 = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sPipeID1);

            //Update pipe object
            Polyline pLine1 = (Polyline)pFeature1.GetShape();
            if (pAsset1 == null || pLine1.Points.Count < 1) return false;
            // Example: a pipe from (0,0) to (10,0) with the device at (0,0). Its start is nearer,
            // so the device takes this pipe's ToNodeId and its far point (10,0).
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

            // A second pipe is required, because a device with only one connecting pipe would have
            // only one of its end nodes.
            if (!pRowCursor.MoveNext()) return false;

            //Get current pipe
            Feature pFeature2 = (Feature)pRowCursor.Current;
            pObj = pFeature2[nPipeIDFld];
            string sPipeID2 = StringHandling.DBObj2Str(pObj);
            if (String.IsNullOrEmpty(sPipeID2)) return false;

            //Get current pipe object
            var pAsset2 = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sPipeID2);

            //Update pipe object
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

            // Both ends are set only when one pipe lies upstream and the other downstream. Two
            // pipes on the same side leave one end null.
            if (pPtFrom == null || pPtTo == null) return false;

            // The device's path runs from the far end of the upstream pipe to the far end of the
            // downstream pipe. A pump also gets the device point as a middle vertex, which needs
            // pGeometry to be a MapPoint. A valve gets just the two ends.
            List<Vertix> pPoints = new List<Vertix>();
            pPoints.Add(new Vertix(pPtFrom.X, pPtFrom.Y, 0));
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

            // The two pipes are removed only after the device has taken their end nodes, so the
            // device now spans the nodes the pipes used to reach.
            pModelInfo.Pipes.Remove(pAsset1);
            pModelInfo.Pipes.Remove(pAsset2);

            pRowCursor.Dispose();

            return true;
        }

        /// <summary>
        /// Shortens a pipe at the end that touches the new device and returns the new vertex list,
        /// or null if the line has fewer than two points. With bFromPipe set, the pipe is upstream:
        /// the last vertex moves back along the last segment. Otherwise the first vertex moves
        /// forward along the first segment. The shift is 5, or half the segment when the segment is
        /// shorter than 5.
        /// </summary>
        private static List<Vertix> GetNewPipePoints(Polyline pLine, bool bFromPipe)
        {
            int nNumOfPoints = pLine.Points.Count;
            if (nNumOfPoints < 2) return null;

            List<Vertix> pPoints = new List<Vertix>();
            double dPipeDist = 5; //meter

            if (bFromPipe) //the new pump or valve is in the upstream of the pipe
            {
                // Every vertex but the last is kept. The replacement end point is added after the
                // loop.
                for (int i = 0; i < nNumOfPoints - 1; i++)
                {
                    pPoints.Add(new Vertix(pLine.Points[i].X, pLine.Points[i].Y, 0));
                }

                //Compute to point
                MapPoint pFrom = pLine.Points[nNumOfPoints - 2];
                MapPoint pTo = pLine.Points[nNumOfPoints - 1];

                double dDeltaX = pTo.X - pFrom.X;
                double dDeltaY = pTo.Y - pFrom.Y;
                double d = Math.Sqrt(dDeltaX * dDeltaX + dDeltaY * dDeltaY);
                // Example: last segment from (0,0) to (12,0). Then d = 12, dLength = 5, and the
                // new end is at 0 + 12 * (12 - 5) / 12 = 7, giving (7,0). A 4-unit segment gives
                // dLength = 2, so the end lands at the segment's midpoint.
                double dLength = d < dPipeDist ? d * 0.5 : dPipeDist;
                double dToX = pFrom.X + dDeltaX * (d - dLength) / d;
                double dToY = pFrom.Y + dDeltaY * (d - dLength) / d;

                pPoints.Add(new Vertix(dToX, dToY, 0));
            }
            else
            {
                MapPoint pFrom = pLine.Points[0];
                MapPoint pTo = pLine.Points[1];

                double dDeltaX = pTo.X - pFrom.X;
                double dDeltaY = pTo.Y - pFrom.Y;
                double d = Math.Sqrt(dDeltaX * dDeltaX + dDeltaY * dDeltaY);
                double dLength = d < dPipeDist ? d * 0.5 : dPipeDist;
                // Example: first segment from (0,0) to (0,8). Then d = 8, dLength = 5, and the new
                // start is at (0, 5). Every later vertex is kept unchanged.
                double dFromX = pFrom.X + dDeltaX * dLength / d;
                double dFromY = pFrom.Y + dDeltaY * dLength / d;

                pPoints.Add(new Vertix(dFromX, dFromY, 0));

                for (int i = 1; i < nNumOfPoints; i++)
                {
                    pPoints.Add(new Vertix(pLine.Points[i].X, pLine.Points[i].Y, 0));
                }
            }

            return pPoints;
        }

        /// <summary>
        /// Splices the device between two pipes by shortening both rather than deleting them. The
        /// freed gap gets two new junctions: the upstream junction sits at the trimmed end of the
        /// upstream pipe, and the downstream junction at the trimmed start of the downstream pipe.
        /// The pipes, the device and the model's Junctions list are all updated, and both junctions
        /// are inserted into the junction feature class.
        /// </summary>
        private static async Task<bool> ConvertPumpValveAsync(bool bIsPump, WaterModelInfo pModelInfo, object pNewAsset, Geometry pGeometry, string sAssetID, FeatureLayer pPipeLayer, int nPipeIDFld, FeatureClass pJunctionFeatureClass, int nJunctionIDFld)
        {
            var pRowCursor = await LayerWrapper.Search(pPipeLayer, pGeometry, 0.01);
            if (pRowCursor == null) return false;
            if (!pRowCursor.MoveNext()) return false;

            string sFromID = "";
            string sToID = "";

            MapPoint pPtFrom = null;
            MapPoint pPtTo = null;

            //----Update digital twin---------------------------

            //Get current pipe
            Feature pFeature1 = (Feature)pRowCursor.Current;
            // The ObjectID is kept so the first pipe can be read again later.
            long nOID1 = pFeature1.GetObjectID();
            object pObj = pFeature1[nPipeIDFld];
            string sPipeID1 = StringHandling.DBObj2Str(pObj);
            if (String.IsNullOrEmpty(sPipeID1)) return false;

            //Get current pipe object
            var pAsset1 = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sPipeID1);

            //Update pipe object
            Polyline pLine1 = (Polyline)pFeature1.GetShape();
            if (pAsset1 == null || pLine1.Points.Count < 1) return false;
            bool bFromPipe = false;
            // If the start of this pipe is nearer the device, the pipe flows away from it, so it
            // needs the downstream junction. Otherwise it needs the upstream junction. For
            // sAssetID "V1" the junctions are "V1_DN" and "V1_UN".
            if (GeometryWrapper.GetDistance(pLine1.Points[0], pGeometry) < GeometryWrapper.GetDistance(pLine1.Points[pLine1.Points.Count - 1], pGeometry))
            {
                sToID = sAssetID + "_DN";
                // When the suffixed ID is reported as duplicated, a generated ID from GetNextID is
                // used in its place.
                if (ModelWrapper.IsAssetIDDuplicated(true, sToID)) sToID = ModelWrapper.GetNextID();
                bFromPipe = false;
            }
            else
            {
                sFromID = sAssetID + "_UN";
                if (ModelWrapper.IsAssetIDDuplicated(true, sFromID)) sFromID = ModelWrapper.GetNextID();
                bFromPipe = true;
            }
            List<Vertix> pFromPoints = GetNewPipePoints(pLine1, bFromPipe);
            if (pFromPoints == null || pFromPoints.Count < 1) return false;
            if (bFromPipe)
            {
                // The upstream pipe's new end point becomes the upstream junction's location. For
                // a downstream pipe, its new start point becomes the downstream junction's
                // location.
                pPtFrom = MapPointBuilderEx.CreateMapPoint(pFromPoints[pFromPoints.Count - 1].X, pFromPoints[pFromPoints.Count - 1].Y);
            }
            else
            {
                pPtTo = MapPointBuilderEx.CreateMapPoint(pFromPoints[0].X, pFromPoints[0].Y);
            }
            // bFromPipe is reused for the second pipe, so the first pipe's side is saved here for
            // the node updates further down.
            bool bFromPipe1 = bFromPipe;

            if (!pRowCursor.MoveNext()) return false;

            //Get current pipe
            Feature pFeature2 = (Feature)pRowCursor.Current;
            pObj = pFeature2[nPipeIDFld];
            string sPipeID2 = StringHandling.DBObj2Str(pObj);
            if (String.IsNullOrEmpty(sPipeID2)) return false;

            //Get current pipe object
            var pAsset2 = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sPipeID2);

            //Update pipe object
            Polyline pLine2 = (Polyline)pFeature2.GetShape();
            if (pAsset2 == null || pLine2.Points.Count < 1) return false;
            if (GeometryWrapper.GetDistance(pLine2.Points[0], pGeometry) < GeometryWrapper.GetDistance(pLine2.Points[pLine2.Points.Count - 1], pGeometry))
            {
                sToID = sAssetID + "_DN";
                if (ModelWrapper.IsAssetIDDuplicated(true, sToID)) sToID = ModelWrapper.GetNextID();
                bFromPipe = false;
            }
            else
            {
                sFromID = sAssetID + "_UN";
                if (ModelWrapper.IsAssetIDDuplicated(true, sFromID)) sFromID = ModelWrapper.GetNextID();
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

            // Both junctions must exist, which needs one upstream pipe and one downstream pipe.
            // Two pipes on the same side leave one end null and return false before either pipe
            // is reshaped.
            if (pPtFrom == null || pPtTo == null) return false;
            // The search's cursor may hand back the same row object for the second pipe, so the
            // first pipe is read again by its ObjectID before it is changed.
            RowCursor pCursor1 = await LayerWrapper.Search(pPipeLayer, nOID1);
            if (pCursor1 == null || !pCursor1.MoveNext()) return false;
            pFeature1 = (Feature)pCursor1.Current;
            // The upstream pipe now ends at the new upstream junction, and the downstream pipe now
            // starts at the new downstream junction. Each trimmed shape is written and stored in
            // the geodatabase.
            if (bFromPipe1) pAsset1.ToNodeId = sFromID;
            else pAsset1.FromNodeId = sToID;
            pFeature1.SetShape(PolylineBuilderEx.CreatePolyline(GetMapPoints(pFromPoints)));
            pFeature1.Store();
            if (bFromPipe) pAsset2.ToNodeId = sFromID;
            else pAsset2.FromNodeId = sToID;
            // pFeature2 still comes from pRowCursor, so that cursor is disposed only after this
            // Store.
            pFeature2.SetShape(PolylineBuilderEx.CreatePolyline(GetMapPoints(pToPoints)));
            pFeature2.Store();

            // Whether pump or valve, the device gets just two vertices, which are the two new
            // junction points, with no middle vertex.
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

            pRowCursor.Dispose();

            // The new junctions enter the model with the same IDs and coordinates as the rows
            // inserted below.
            pModelInfo.Junctions.Add(new Junction { AssetId = sFromID, X = pPtFrom.X, Y = pPtFrom.Y });
            pModelInfo.Junctions.Add(new Junction { AssetId = sToID, X = pPtTo.X, Y = pPtTo.Y });

            //Create new junctions

            var insertCursor = pJunctionFeatureClass.CreateInsertCursor();
            var rowBuffer = pJunctionFeatureClass.CreateRowBuffer();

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
