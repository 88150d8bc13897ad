/*
 * Builds a water network model from the pipe layer and writes it as an EPANET input file. Each
 * pipe end is resolved to a node ID in a fixed order: the junction layer, then the optional system
 * valve layer, then a junction already added to the model at the same coordinates, and finally a
 * new random "JCT" ID. Elevations come from the optional raster and demands from a base value that
 * can be scaled by diameter. Fallback diameters, generated node IDs and suffixed pipe IDs are each
 * reported as validation messages. The model is stored in ModelService and its path recorded only
 * after the export succeeds.
 */
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Framework.Input;
using ArcGIS.Desktop.Framework.Threading;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System;
using System.Windows.Baml2006;
using System.Windows.Markup;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using CyneTra.Core.Common;
using CyneTra.Application;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.Water;
using System.Collections.Generic;
using CyneTra.AssetModule;
using CyneTra.Core.Rehab;
using CyneTra.Core.Info;

using CyneTra;
using System.Security.Permissions;
using Prism.Ioc;
using Prism.Modularity;
using Unity;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        /// <summary>
        /// Returns false after showing an error when the pipe layer, its asset ID field or its
        /// asset records are missing, or when the export fails. An empty sSystemValveLayer turns
        /// off the valve lookup, and a null pRaster gives every node an elevation of 100.
        /// </summary>
        public static async Task<bool> CreateModelFromPipeLayerAsync(string sInpFile, Raster pRaster, double rDemand = 50, bool bPropotionalDemand = true, string sSystemValveLayer = "", string sSystemValveIdFld = "")
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;

            FeatureLayer? pActiveAssetLayer = CyneTra.AssetModule.AssetModule.GetPipeLayer();

            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Error);
                return false;
            }

            // FindFieldAsync returns a field index, and a negative value means the field was not
            // found.
            var nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer!, pAssetRegInfo.GetPipeAssetIDField());

            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the pipe asset ID field.", MessageCategory.Error);
                return false;
            }

            ServiceModule.ShowMsg("Retrieving pipe data...");
            var pAssetList = await AssetModule.AssetModule.GetRehabAssetInfoList(pActiveAssetLayer!, nAssetIDField, "", true);

            // Both a null list and an empty list stop the build before any model object is
            // created.
            if (pAssetList == null || pAssetList.Count < 1)
            {
                ServiceModule.ShowMsg("Could not create digital twin.  Pipe layer is empty.", MessageCategory.Error);
                return false;
            }

            WaterModelInfo? pModelInfo = new();

            pModelInfo.Patterns = [];

            // The model holds one demand pattern, ID "1", with 24 multipliers, and no curves are
            // added.
            Pattern pattern = new Pattern();
            pattern.ID = "1";
            pattern.Values = [1.34F, 1.94F, 1.46F, 1.44F, 0.76F, 0.92F, 0.85F, 1.07F, 0.96F, 1.10F, 1.08F, 1.19F, 1.16F, 1.08F, 0.96F, 0.83F, 0.79F, 0.74F, 0.64F, 0.64F, 0.85F, 0.96F, 1.24F, 1.67F];
            pModelInfo.Patterns.Add(pattern);

            pModelInfo.Curves = [];

            // Layer index 0 is used for both the junction layer and its ID field mapping. If the
            // layer is missing, nJunctionIDField stays -1, and the junction searches below are
            // skipped.
            FeatureLayer? pJunctionLayer = AssetModule.AssetModule.GetAssetLayer(0);

            int nJunctionIDField = -1;

            if (pJunctionLayer != null)
            {
                nJunctionIDField = await LayerWrapper.FindFieldAsync(pJunctionLayer, pAssetRegInfo.LayerMappingInfo(0).IDField);
            }

            FeatureLayer? pSystemValveLayer = null;
            int nSystemValveIDField = -1;

            if (!String.IsNullOrEmpty(sSystemValveLayer))
            {
                // The valve layer is looked up by name in the active map, and the first feature
                // layer that matches is used.
                pSystemValveLayer = ArcGIS.Desktop.Mapping.MapView.Active!.Map!.FindLayers(sSystemValveLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            }

            if (pSystemValveLayer != null)
            {
                nSystemValveIDField = await LayerWrapper.FindFieldAsync(pSystemValveLayer, sSystemValveIdFld);
            }

            // Endpoint searches use this buffer distance, and a zero or negative setting is
            // replaced by 0.01 so the buffer keeps a nonzero size.
            double rSearchDist = pAssetRegInfo.EditConnectivityBuffer;
            if (rSearchDist <= 0) rSearchDist = 0.01;

            pModelInfo.Junctions = [];
            pModelInfo.Pipes = [];
            // One unseeded Random supplies both the generated junction IDs and the suffixes for
            // duplicate pipe IDs, so these values differ from run to run.
            var pRandom = new Random();

            double rRasterWidth = 0;
            double rRasterHeight = 0;

            ServiceModule.ShowMsg("Creating digital twin...");

            // The raster reads, geometry buffers and layer searches all run inside QueuedTask.Run,
            // the worker thread ArcGIS Pro requires for such calls. The model lists are filled
            // here, and the export waits until this task completes.
            await QueuedTask.Run(async () =>
            {
                if (pRaster != null)
                {
                    // The raster size is read once and passed to every elevation lookup, so it is
                    // not read again for each pipe.
                    rRasterWidth = pRaster.GetWidth();
                    rRasterHeight = pRaster.GetHeight();
                }

                foreach (RehabAssetInfo pItem in pAssetList)
                {
                    List<MapPoint> pPts = (List<MapPoint>)pItem.Points;

                    // A pipe with fewer than two points has no usable ends, so it is skipped
                    // silently with no validation message.
                    if (pPts.Count < 2)
                    {
                        continue;
                    }

                    RowCursor? pRowCursor = null;
                    Feature? pFeature = null;
                    string sFromID = "";
                    string sToID = "";

                    // Only the first and last vertices become nodes, and the vertices in between
                    // are kept only as pipe geometry.
                    MapPoint? fromPt = pPts[0];
                    var toPt = pPts[pPts.Count - 1];
                    double rFromElv = 100;
                    double rToElv = 100;

                    if (pRaster != null)
                    {
                        rFromElv = GISTools.GetPointElevation(pRaster, fromPt, rRasterWidth, rRasterHeight);
                        rToElv = GISTools.GetPointElevation(pRaster, toPt, rRasterWidth, rRasterHeight);
                    }

                    ArcGIS.Core.Geometry.Geometry pFromBuffer = GeometryEngine.Instance.Buffer(fromPt, rSearchDist);
                    ArcGIS.Core.Geometry.Geometry pToBuffer = GeometryEngine.Instance.Buffer(toPt, rSearchDist);

                    double rDmd = rDemand;

                    // Proportional demand scales by diameter over 6. For example, a base of 50 and
                    // a diameter of 8 give 50 * 8 / 6 = 66.67, which rounds to 66.7. A diameter of
                    // 6 keeps the base demand, and a diameter of 0 or less also leaves it
                    // unscaled.
                    if (bPropotionalDemand && pItem.Diameter > 0)
                    {
                        rDmd = rDemand * pItem.Diameter / 6.0;
                    }

                    rDmd = Math.Round(rDmd, 1);

                    // The junction layer is searched only when it and its ID field were found.
                    // Without them each pipe end is resolved by the steps that follow.
                    {
                        // Only the first feature that intersects the buffer is used, even when
                        // several junctions lie within the search distance.
                        pRowCursor = pJunctionLayer != null && nJunctionIDField > -1 ? await LayerWrapper.Search(pJunctionLayer, pFromBuffer, SpatialRelationship.Intersects, "") : null;

                        if (pRowCursor != null)
                        {
                            if (pRowCursor.MoveNext())
                            {
                                pFeature = (Feature)pRowCursor.Current;
                                sFromID = (string)pFeature[nJunctionIDField];

                                if (!String.IsNullOrEmpty(sFromID))
                                {
                                    // A junction found on the layer gets the pipe's demand. The
                                    // same junction can be reached again from other pipes, and
                                    // AddJunction is called again each time it is matched.
                                    AddJunction(pModelInfo, fromPt, sFromID, rFromElv, rDmd);
                                }
                            }
                        }

                        // The valve layer is searched only when no junction ID was found. Valve
                        // nodes are added with zero demand.
                        if (String.IsNullOrEmpty(sFromID))
                        {
                            if (pSystemValveLayer != null && nSystemValveIDField > -1)
                            {
                                pRowCursor = await LayerWrapper.Search(pSystemValveLayer, pFromBuffer, SpatialRelationship.Intersects, "");
                                if (pRowCursor != null)
                                {
                                    if (pRowCursor.MoveNext())
                                    {
                                        pFeature = (Feature)pRowCursor.Current;
                                        sFromID = (string)pFeature[nSystemValveIDField];
                                        if (!String.IsNullOrEmpty(sFromID))
                                        {
                                            AddJunction(pModelInfo, fromPt, sFromID, rFromElv, 0);
                                        }
                                    }
                                }
                            }
                        }

                        if (String.IsNullOrEmpty(sFromID))
                        {
                            // This step reuses a node that an earlier pipe created or matched, but
                            // only when its coordinates are exactly equal. Ends that are close but
                            // not identical do not match here and fall through to a new generated
                            // junction.
                            var pFromJunction = pModelInfo.Junctions.FirstOrDefault(p => p.X == fromPt.X && p.Y == fromPt.Y);
                            if (pFromJunction != null) sFromID = pFromJunction.AssetId;
                        }

                        if (String.IsNullOrEmpty(sFromID))
                        {
                            // The loop draws "JCT" plus a number from 0 to 999999 and retries
                            // until no junction in the model already has that ID. A warning then
                            // records that the from node was invented.
                            do { sFromID = "JCT" + pRandom.Next(1000000).ToString(); } while (pModelInfo.Junctions.Any(p => p.AssetId == sFromID));
                            AddJunction(pModelInfo, fromPt, sFromID, rFromElv, rDmd);

                            var pMsgInfo = new MsgInfo();
                            pMsgInfo.IsValidation = true;
                            pMsgInfo.ValidationCategory = "Asset";
                            pMsgInfo.Table = "Pipe";
                            pMsgInfo.WarningLevel = "1";
                            pMsgInfo.AssetID = pItem.AssetID;
                            pMsgInfo.Field = "FromNodeId";
                            pMsgInfo.Description = "Could not find starting node ID. A new junction has been inserted.";
                            ServiceModule.ShowMsg(pMsgInfo);
                        }

                        // The to end goes through the same four steps as the from end, using the
                        // end buffer and the end elevation.
                        pRowCursor = pJunctionLayer != null && nJunctionIDField > -1 ? await LayerWrapper.Search(pJunctionLayer, pToBuffer, SpatialRelationship.Intersects, "") : null;
                        if (pRowCursor != null)
                        {
                            if (pRowCursor.MoveNext())
                            {
                                pFeature = (Feature)pRowCursor.Current;
                                sToID = (string)pFeature[nJunctionIDField];

                                if (!String.IsNullOrEmpty(sToID))
                                {
                                    AddJunction(pModelInfo, toPt, sToID, rToElv, rDmd);
                                }
                            }
                        }


                        if (String.IsNullOrEmpty(sToID))
                        {
                            if (pSystemValveLayer != null && nSystemValveIDField > -1)
                            {
                                pRowCursor = await LayerWrapper.Search(pSystemValveLayer, pToBuffer, SpatialRelationship.Intersects, "");
                                if (pRowCursor != null)
                                {
                                    if (pRowCursor.MoveNext())
                                    {
                                        pFeature = (Feature)pRowCursor.Current;
                                        sToID = (string)pFeature[nSystemValveIDField];

                                        if (!String.IsNullOrEmpty(sToID))
                                        {
                                            // As with the from end, a valve node carries zero
                                            // demand.
                                            AddJunction(pModelInfo, toPt, sToID, rToElv, 0);
                                        }
                                    }
                                }
                            }
                        }

                        if (String.IsNullOrEmpty(sToID))
                        {
                            var pToJunction = pModelInfo.Junctions.FirstOrDefault(p => p.X == toPt.X && p.Y == toPt.Y);
                            if (pToJunction != null) sToID = pToJunction.AssetId;
                        }

                        if (String.IsNullOrEmpty(sToID))
                        {
                            // A generated end node gets the same unique-ID retry and its own
                            // validation warning, flagged on the ToNodeId field.
                            do { sToID = "JCT" + pRandom.Next(1000000).ToString(); } while (pModelInfo.Junctions.Any(p => p.AssetId == sToID));
                            AddJunction(pModelInfo, toPt, sToID, rToElv, rDmd);

                            var pMsgInfo = new MsgInfo();
                            pMsgInfo.IsValidation = true;
                            pMsgInfo.ValidationCategory = "Asset";
                            pMsgInfo.Table = "Pipe";
                            pMsgInfo.WarningLevel = "1";
                            pMsgInfo.AssetID = pItem.AssetID;
                            pMsgInfo.Field = "ToNodeId";
                            pMsgInfo.Description = "Could not find end node ID. A new junction has been inserted.";
                            ServiceModule.ShowMsg(pMsgInfo);
                        }

                        double rDiameter = pItem.Diameter;

                        // A diameter of 0 or less is replaced by 6 for the pipe record, with a
                        // warning. The demand above has already been computed using the unscaled
                        // base value.
                        if (rDiameter <= 0)
                        {
                            rDiameter = 6;

                            var pMsgInfo = new MsgInfo();
                            pMsgInfo.IsValidation = true;
                            pMsgInfo.ValidationCategory = "Asset";
                            pMsgInfo.Table = "Pipe";
                            pMsgInfo.WarningLevel = "1";
                            pMsgInfo.AssetID = pItem.AssetID;
                            pMsgInfo.Field = "Diameter";
                            pMsgInfo.Description = "This pipe has invalid diameter. Value 6 is assumed.";
                            ServiceModule.ShowMsg(pMsgInfo);
                        }

                        string sPipeID = pItem.AssetID;

                        // Duplicates are detected by comparing this pipe's asset ID with the pipes
                        // already added. The replacement ID appends an underscore and a random
                        // number from 0 to 99.
                        var pPipe = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == pItem.AssetID);
                        if (pPipe != null)
                        {
                            sPipeID += ("_" + pRandom.Next(100).ToString());

                            var pMsgInfo = new MsgInfo();
                            pMsgInfo.IsValidation = true;
                            pMsgInfo.ValidationCategory = "Asset";
                            pMsgInfo.Table = "Pipe";
                            pMsgInfo.WarningLevel = "1";
                            pMsgInfo.AssetID = pItem.AssetID;
                            pMsgInfo.Field = "AssetID";
                            pMsgInfo.Description = "This pipe has duplicate ID. A new ID '" + sPipeID + "' has been assigned.";
                            ServiceModule.ShowMsg(pMsgInfo);
                        }

                        // Every pipe gets a roughness of 120, no minor loss and an open initial
                        // status. The length is rounded to two decimals.
                        var pipe = new CyneTra.Core.Water.Pipe
                        {
                            AssetId = sPipeID,
                            FromNodeId = sFromID,
                            ToNodeId = sToID,
                            Length = (float)Math.Round(pItem.Length, 2),
                            Diameter = (float)rDiameter,
                            Roughness = 120,
                            MinorLoss = 0,
                            InitialStatus = LinkStatus.Open,
                        };

                        pipe.Points = GISTools.GetVertixPoints((List<MapPoint>)pItem.Points);

                        pModelInfo.Pipes.Add(pipe);
                    }

                    // The cursor and feature are reset after each pipe, so values from one pipe
                    // never carry over to the next.
                    pRowCursor = null;
                    pFeature = null;
                }
            });


            // The export runs only after every pipe has been processed. If it fails, the previous
            // model and model path in the services are left unchanged.
            bool bRet = pModelInfo.ExportEPANETInpFile(sInpFile);

            if (!bRet)
            {
                ServiceModule.ShowMsg("Could not create digital twin input file.", MessageCategory.Error);
                return false;
            }

            // The new model is published only after a successful export, so ModelService and the
            // stored path always describe the same file.
            ModelService.GetInstance().ModelInfo = pModelInfo;

            AssetService.GetInstance().SetModelPath(sInpFile);

            return true;
        }
    }
}
