/*
 * Builds or refreshes the water model's junctions and pipes from the features of the GIS pipe
 * layer. Each pipe with two or more vertices gets a node ID for each end. The ID is looked for in
 * order: the junction layer, then an optional system valve layer, then a model junction at exactly
 * the same coordinates, and last a newly generated random ID. End elevations come from the
 * optional raster, or default to 100. A model pipe with the same asset ID is updated in place;
 * otherwise a new pipe is added. Validation messages report generated nodes and invalid diameters,
 * and the active scenario data is saved once every pipe has been processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AquaView.Contracts;
using CyneTra.AssetModule;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Water;
using CyneTra.Editor;
using CyneTra.ModelModule.Add;
using CyneTra.ModelModule.Edit;
using CyneTra.ModelModule.UI;
using MaxRev.Gdal.Core;
using MaxRev.Gdal.Core.Contracts;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Triangle.Geometry;
using Triangle.Meshing;

namespace CyneTra.ModelModule
{

    public partial class ModelModule : IModule
    {
        /// <summary>
        /// Returns false, after showing a message, when the pipe layer, its asset ID field, the
        /// pipe data or the model info is missing; none of these exits changes the model. Otherwise
        /// it returns true after saving. An empty sSystemValveLayer skips the valve search
        /// entirely. rDemand is the junction demand, optionally scaled by pipe diameter further
        /// down.
        /// </summary>
        public static async Task<bool> UpdateModelFromPipeLayerAsync(Raster pRaster, double rDemand = 50, bool bPropotionalDemand = true, string sSystemValveLayer = "", string sSystemValveIdFld = "")
        {
            var regInfo = AssetService.GetInstance().AssetRegInfo;
            var pActiveAssetLayer = AssetModule.GetPipeLayer();

            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Information);
                return false;
            }

            // A negative index means the field was not found on the layer; the method stops in
            // that case.
            int nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, regInfo.GetPipeAssetIDField());
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the pipe asset ID field.", MessageCategory.Information);
                return false;
            }

            ServiceModule.ShowMsg("Retrieving pipe data...", MessageCategory.Information);
            List<RehabAssetInfo> pAssetList = await AssetModule.GetRehabAssetInfoList(pActiveAssetLayer, nAssetIDField, "", true, true);

            // A null or empty asset list ends the run here, so the loop below always has at least
            // one pipe to process.
            if (pAssetList == null || pAssetList.Count < 1)
            {
                ServiceModule.ShowMsg("Could not update digital twin.  Pipe layer is empty.", MessageCategory.Information);
                return false;
            }

            var pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("The digital twin is empty.", MessageCategory.Information);
                return false;
            }

            // The pattern list is created if null, and one pattern with ID "1" and 24 fixed
            // multipliers is added only when the model has no patterns.
            if (pModelInfo.Patterns == null) pModelInfo.Patterns = new List<Pattern>();
            if (pModelInfo.Patterns.Count < 1)
            {
                pModelInfo.Patterns.Add(
                    new Pattern()
                    {
                        ID = "1",
                        Values = new float[] { 1.34f, 1.94f, 1.46f, 1.44f, 0.76f, 0.92f, 0.85f, 1.07f, 0.96f, 1.10f, 1.08f, 1.19f, 1.16f, 1.08f, 0.96f, 0.83f, 0.79f, 0.74f, 0.64f, 0.64f, 0.85f, 0.96f, 1.24f, 1.67f }
                    }
                    );
            }
            string sDefaultPatternID = pModelInfo.Patterns[0].ID;

            // Layer index 0 is the junction layer here. nJunctionIDField stays -1 when that layer
            // or its ID field is missing, and that -1 later turns off the junction search for both
            // pipe ends.
            var pJunctionLayer = AssetModule.GetAssetLayer(0);
            int nJunctionIDField = -1;
            if (pJunctionLayer != null)
            {
                nJunctionIDField = await LayerWrapper.FindFieldAsync(pJunctionLayer, regInfo.LayerMappingInfo(0).IDField);
            }

            FeatureLayer pSystemValveLayer = null;
            int nSystemValveIDField = -1;
            if (!string.IsNullOrEmpty(sSystemValveLayer))
            {
                // Looks up the layer by name in the active map and takes the first feature layer
                // found; with no active map view the valve layer stays null.
                pSystemValveLayer = MapView.Active?.Map.FindLayers(sSystemValveLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            }

            if (pSystemValveLayer != null)
            {
                // The valve search below also needs this index to be non-negative, so a wrong
                // field name turns that search off.
                nSystemValveIDField = await LayerWrapper.FindFieldAsync(pSystemValveLayer, sSystemValveIdFld);
            }

            // This distance is the buffer radius around each pipe end used for the spatial
            // searches; a zero or negative setting is replaced by 0.01.
            var rSearchDist = regInfo.EditConnectivityBuffer;
            if (rSearchDist <= 0) rSearchDist = 0.01;

            if (pModelInfo.Junctions == null) pModelInfo.Junctions = new List<Junction>();
            if (pModelInfo.Pipes == null) pModelInfo.Pipes = new List<Pipe>();


            // One Random instance is shared by both ends of every pipe for generated junction IDs.
            Random pRandom = new Random();
            double rRasterWidth = 0;
            double rRasterHeight = 0;

            ServiceModule.ShowMsg("Updating digital twin...", MessageCategory.Information);

            // ArcGIS Pro requires raster reads, geometry operations and table searches to run on
            // its main CIM thread, so all per-pipe work is queued here. The outer method awaits it
            // before saving.
            await QueuedTask.Run(async () =>
            {

                if (pRaster != null)
                {
                    rRasterWidth = pRaster.GetWidth();
                    rRasterHeight = pRaster.GetHeight();
                }

                foreach (var pAsset in pAssetList)
                {
                    // The Points collection is cast to a List of MapPoint. A pipe with fewer than
                    // two points is skipped without any message, and no node or pipe is created
                    // for it.
                    List<MapPoint> pPts = (List<MapPoint>)pAsset.Points;
                    if (pPts.Count < 2) continue;

                    ArcGIS.Core.Data.RowCursor pRowCursor = null;
                    ArcGIS.Core.Data.Feature pFeature = null;
                    string sFromID = "";
                    string sToID = "";

                    var fromPt = pPts[0];
                    var toPt = pPts[pPts.Count - 1];

                    // Without a raster both ends keep the elevation 100. The raster's width and
                    // height are read once, before the loop, and passed to every lookup.
                    double rFromElv = 100;
                    double rToElv = 100;
                    if (pRaster != null)
                    {
                        rFromElv = AssetModule.GISTools.GetPointElevation(pRaster, fromPt, rRasterWidth, rRasterHeight);
                        rToElv = AssetModule.GISTools.GetPointElevation(pRaster, toPt, rRasterWidth, rRasterHeight);
                    }

                    var pFromBuffer = GeometryEngine.Instance.Buffer(fromPt, rSearchDist);
                    var pToBuffer = GeometryEngine.Instance.Buffer(toPt, rSearchDist);

                    double rDmd = rDemand;
                    // Proportional demand scales by diameter over 6. For example, a demand of 50
                    // on an 8 diameter pipe gives 50*8/6 = 66.67, which rounds to 66.7. A pipe
                    // with a diameter of 0 or less keeps the unscaled demand.
                    if (bPropotionalDemand && pAsset.Diameter > 0)
                    {
                        rDmd = (rDemand * pAsset.Diameter) / 6;
                    }
                    rDmd = Math.Round(rDmd, 1);

                    // The junction layer is searched only when it and its ID field were found.
                    // Without them each pipe end is resolved by the steps that follow.
                    {
                        //From point search junction
                        pRowCursor = pJunctionLayer != null && nJunctionIDField > -1 ? await LayerWrapper.Search(pJunctionLayer, pFromBuffer, ArcGIS.Core.Data.SpatialRelationship.Intersects) : null;
                        if (pRowCursor != null)
                        {
                            // Only the first feature that intersects the buffer is used, and its
                            // ID value is cast straight to string.
                            if (pRowCursor.MoveNext())
                            {
                                pFeature = pRowCursor.Current as ArcGIS.Core.Data.Feature;
                                sFromID = (string)pFeature[nJunctionIDField];
                                if (!string.IsNullOrEmpty(sFromID))
                                {
                                    // A junction found in the junction layer is added with the
                                    // pipe's demand. A junction found in the valve layer is added
                                    // with demand 0.
                                    AddJunction(pModelInfo, fromPt, sFromID, rFromElv, rDmd);
                                }
                            }
                        }

                        if (string.IsNullOrEmpty(sFromID) && pSystemValveLayer != null && nSystemValveIDField > -1)
                        {
                            // The previous cursor is disposed before it is replaced, so no search
                            // cursor is left open.
                            pRowCursor?.Dispose();
                            pRowCursor = await LayerWrapper.Search(pSystemValveLayer, pFromBuffer, ArcGIS.Core.Data.SpatialRelationship.Intersects);
                            if (pRowCursor != null)
                            {
                                if (pRowCursor.MoveNext())
                                {
                                    pFeature = pRowCursor.Current as ArcGIS.Core.Data.Feature;
                                    sFromID = (string)pFeature[nSystemValveIDField];
                                    if (!string.IsNullOrEmpty(sFromID))
                                    {
                                        AddJunction(pModelInfo, fromPt, sFromID, rFromElv, 0);
                                    }
                                }
                            }
                        }

                        if (string.IsNullOrEmpty(sFromID))
                        {
                            // Reuses an existing model junction only when X and Y are exactly
                            // equal. Coordinates that differ even slightly fall through to a
                            // generated ID.
                            var fromJct = pModelInfo.Junctions.FirstOrDefault(p => p.X == fromPt.X && p.Y == fromPt.Y);
                            if(fromJct != null) sFromID = fromJct.AssetId;
                        }


                        if (string.IsNullOrEmpty(sFromID))
                        {
                            // Generated IDs are random in 0..999999, drawn again while an existing
                            // junction has that ID.
                            do { sFromID = "JCT" + pRandom.Next(1000000); } while (pModelInfo.Junctions.Any(p => p.AssetId == sFromID));
                            AddJunction(pModelInfo, fromPt, sFromID, rFromElv, rDmd);

                            // The validation message carries the pipe's asset ID and the
                            // FromNodeId field so the generated junction can be traced back to
                            // this pipe.
                            MsgInfo pMsgInfo = new MsgInfo();
                            pMsgInfo.IsValidation = true;
                            pMsgInfo.ValidationCategory = "Asset";
                            pMsgInfo.Table = "Pipe";
                            pMsgInfo.WarningLevel = "1";
                            pMsgInfo.AssetID = pAsset.AssetID;
                            pMsgInfo.Field = "FromNodeId";
                            pMsgInfo.Description = "Could not find starting node ID. A new junction has been inserted.";
                            ServiceModule.ShowMsg(pMsgInfo);
                        }

                        //To point search junction
                        pRowCursor?.Dispose();
                        // The end point goes through the same four-step resolution as the start
                        // point, using the end buffer and the end elevation.
                        pRowCursor = pJunctionLayer != null && nJunctionIDField > -1 ? await LayerWrapper.Search(pJunctionLayer, pToBuffer, ArcGIS.Core.Data.SpatialRelationship.Intersects) : null;
                        if (pRowCursor != null)
                        {
                            if (pRowCursor.MoveNext())
                            {
                                pFeature = pRowCursor.Current as ArcGIS.Core.Data.Feature;
                                sToID = (string)pFeature[nJunctionIDField];
                                if (!string.IsNullOrEmpty(sToID))
                                {
                                    AddJunction(pModelInfo, toPt, sToID, rToElv, rDmd);
                                }
                            }
                        }

                        if (string.IsNullOrEmpty(sToID) && pSystemValveLayer != null && nSystemValveIDField > -1)
                        {
                            pRowCursor?.Dispose();
                            pRowCursor = await LayerWrapper.Search(pSystemValveLayer, pToBuffer, ArcGIS.Core.Data.SpatialRelationship.Intersects);
                            if (pRowCursor != null)
                            {
                                if (pRowCursor.MoveNext())
                                {
                                    pFeature = pRowCursor.Current as ArcGIS.Core.Data.Feature;
                                    sToID = (string)pFeature[nSystemValveIDField];
                                    if (!string.IsNullOrEmpty(sToID))
                                    {
                                        AddJunction(pModelInfo, toPt, sToID, rToElv, 0);
                                    }
                                }
                            }
                        }

                        if (string.IsNullOrEmpty(sToID))
                        {
                            var toJct = pModelInfo.Junctions.FirstOrDefault(p => p.X == toPt.X && p.Y == toPt.Y);
                            if (toJct != null) sToID = toJct.AssetId;
                        }

                        if (string.IsNullOrEmpty(sToID))
                        {
                            // The ID is generated the same way as for the start point: random
                            // numbers with the JCT prefix are drawn until one is unused.
                            do { sToID = "JCT" + pRandom.Next(1000000); } while (pModelInfo.Junctions.Any(p => p.AssetId == sToID));
                            AddJunction(pModelInfo, toPt, sToID, rToElv, rDmd);

                            MsgInfo pMsgInfo = new MsgInfo();
                            pMsgInfo.IsValidation = true;
                            pMsgInfo.ValidationCategory = "Asset";
                            pMsgInfo.Table = "Pipe";
                            pMsgInfo.WarningLevel = "1";
                            pMsgInfo.AssetID = pAsset.AssetID;
                            pMsgInfo.Field = "ToNodeId";
                            pMsgInfo.Description = "Could not find end node ID. A new junction has been inserted.";
                            ServiceModule.ShowMsg(pMsgInfo);
                        }

                        //Pipe records
                        double rDiameter = pAsset.Diameter;
                        // A diameter of 0 or less is stored as 6 and reported. The demand for this
                        // pipe was already computed earlier, without diameter scaling, because the
                        // scaling also requires a positive diameter.
                        if (rDiameter <= 0)
                        {
                            rDiameter = 6;
                            MsgInfo pPipeMsgInfo = new MsgInfo();
                            pPipeMsgInfo.IsValidation = true;
                            pPipeMsgInfo.ValidationCategory = "Asset";
                            pPipeMsgInfo.Table = "Pipe";
                            pPipeMsgInfo.WarningLevel = "1";
                            pPipeMsgInfo.AssetID = pAsset.AssetID;
                            pPipeMsgInfo.Field = "Diameter";
                            pPipeMsgInfo.Description = "This pipe has invalid diameter. Value 6 is assumed.";
                            ServiceModule.ShowMsg(pPipeMsgInfo);
                        }
                        string sPipeID = pAsset.AssetID;
                        // Pipes are matched by asset ID. An existing pipe keeps its roughness,
                        // minor loss and status; only its node IDs, its length (rounded to 2
                        // decimals), its diameter and its vertices are overwritten.
                        var pPipe = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == pAsset.AssetID);
                        if (pPipe != null)
                        {
                            pPipe.FromNodeId = sFromID;
                            pPipe.ToNodeId = sToID;
                            pPipe.Length = (float)Math.Round(pAsset.Length, 2);
                            pPipe.Diameter = (float)rDiameter;
                            pPipe.Points = AssetModule.GISTools.GetVertixPoints((List<MapPoint>)pAsset.Points);
                        }
                        else
                        {
                            // New pipes start with roughness 120, minor loss 0 and an open status.
                            Pipe pipe = new Pipe()
                            {
                                AssetId = sPipeID,
                                FromNodeId = sFromID,
                                ToNodeId = sToID,
                                Length = (float)Math.Round(pAsset.Length, 2),
                                Diameter = (float)rDiameter,
                                Roughness = 120f,
                                MinorLoss = 0f,
                                InitialStatus = LinkStatus.Open
                            };
                            pipe.Points = AssetModule.GISTools.GetVertixPoints((List<MapPoint>)pAsset.Points);
                            AddPipe(pModelInfo, pipe);
                        }

                    }



                    // The last cursor opened for this pipe is disposed here before the next pipe
                    // is processed.
                    pRowCursor?.Dispose();
                    pRowCursor = null;
                    pFeature = null;
                }

            });


            // Saving happens once, after the queued task has processed every pipe, and only on the
            // success path.
            AssetService.GetInstance().SaveActiveScenarioData(true);
            return true;
        }
    }


}
