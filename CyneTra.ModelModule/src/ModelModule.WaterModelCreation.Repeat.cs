/*
 * Builds an EPANET hydraulic model from the pipe layer and writes it to an input file. Each pipe's
 * end points get node IDs from the junction layer, then from an optional system valve layer, then
 * from a junction already placed at the same coordinates. If none of these gives an ID, a random
 * junction ID is generated and a validation message is raised. Elevations come from an optional
 * raster and demands from a base value, optionally scaled by diameter. The finished model is
 * stored on the model service only after the file has been written.
 */
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Water;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyneTra.Core;
using ArcGIS.Desktop.Core;
using CyneTra.Core.Calibration;
using Newtonsoft.Json;
using ArcGIS.Desktop.Editing.Templates;
using ArcGIS.Desktop.Editing.Events;
using ArcGIS.Desktop.Editing.Properties;
using ArcGIS.Desktop.Editing.Utilities;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.Data;
using CyneTra.Core.Water.Surge;
using ArcGIS.Core.Data.Raster;

namespace CyneTra.ModelModule;


public partial class ModelModule : IModule
{
    /// <summary>
    /// Returns false if the pipe layer, its asset ID field or its pipes are missing, or if the
    /// export fails. sSystemValveLayer is a layer name looked up in the active map, and
    /// sSystemValveIdFld is the ID field on that layer. rDemand is the demand given to each new
    /// junction.
    /// </summary>
    public static async Task<bool> CreateModelFromPipeLayerAsync(string sInpFile, Raster pRaster, double rDemand = 50, bool bPropotionalDemand = true, string sSystemValveLayer = "", string sSystemValveIdFld="")
    {
        AssetRegInfo pAssetRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
        FeatureLayer pActiveAssetLayer = CyneTra.AssetModule.AssetModule.GetPipeLayer();
        if(pActiveAssetLayer==null)
        {
            CyneTra.Application.ServiceModule.ShowMsg("Could not find the pipe layer.", CyneTra.Core.Common.MessageCategory.Warning);
            return false;
        }

        

        int nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, pAssetRegInfo.GetPipeAssetIDField());
        if(nAssetIDField < 0)
        {
            CyneTra.Application.ServiceModule.ShowMsg("Could not find the pipe asset ID field.", CyneTra.Core.Common.MessageCategory.Warning);
            return false;
        }

        Application.ServiceModule.ShowMsg("Retrieving pipe data...", MessageCategory.Warning);
        // Every pipe's points, diameter, length and asset ID are read here, before any model
        // objects are created.
        List<RehabAssetInfo> pAssetList = await CyneTra.AssetModule.AssetModule.GetRehabAssetInfoList(pActiveAssetLayer, nAssetIDField, "",true, true);
        if (pAssetList == null || pAssetList.Count < 1)
        {
            CyneTra.Application.ServiceModule.ShowMsg("Could not create digital twin.  Pipe layer is empty.", CyneTra.Core.Common.MessageCategory.Warning);
            return false;
        }

        WaterModelInfo pModelInfo = new WaterModelInfo();

        pModelInfo.Patterns = new List<Pattern>();
        // A single pattern with ID "1" and 24 multipliers is the only pattern the model contains.
        pModelInfo.Patterns.Add(new Pattern { ID = "1", Values = new float[] { 1.34f, 1.94f, 1.46f, 1.44f, 0.76f, 0.92f, 0.85f, 1.07f, 0.96f, 1.1f, 1.08f, 1.19f, 1.16f, 1.08f, 0.96f, 0.83f, 0.79f, 0.74f, 0.64f, 0.64f, 0.85f, 0.96f, 1.24f, 1.67f } });

        pModelInfo.Curves = new List<Curve>();
        
        // If the layer at index 0 is missing or lacks its mapped ID field, nJunctionIDField stays
        // -1. That turns off every junction-layer search below.
        FeatureLayer pJunctionLayer = AssetModule.AssetModule.GetAssetLayer(0);
        int nJunctionIDField = -1;
        if (pJunctionLayer != null)
        {
            int nFld = await LayerWrapper.FindFieldAsync(pJunctionLayer, pAssetRegInfo.LayerMappingInfo(0).IDField);
            nJunctionIDField = nFld;
        }
        FeatureLayer pSystemValveLayer = null;
        int nSystemValveIDField = -1;
        if (!string.IsNullOrEmpty(sSystemValveLayer))
        {
            // FindLayers searches the active map by name, including inside group layers. The first
            // feature layer found is used. If none is found, the valve fallback is skipped.
            pSystemValveLayer = ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(sSystemValveLayer, true).OfType<FeatureLayer>().FirstOrDefault();
        }
        if (pSystemValveLayer != null)
        {
            int nFld = await LayerWrapper.FindFieldAsync(pSystemValveLayer, sSystemValveIdFld);
            nSystemValveIDField = nFld;
        }
        // Pipe ends are matched to point features inside a buffer of this radius. A zero or
        // negative buffer setting falls back to 0.01 map units, so the buffer always has an area.
        double rSearchDist = pAssetRegInfo.EditConnectivityBuffer;
        if (rSearchDist <= 0.0) rSearchDist = 0.01;

        pModelInfo.Junctions = new List<Junction>();
        pModelInfo.Pipes = new List<Core.Water.Pipe>();

        Random pRandom = new Random();

        double rRasterWidth = 0.0, rRasterHeight = 0.0;

        Application.ServiceModule.ShowMsg("Creating digital twin...", MessageCategory.Warning);
        // Raster reads, buffering and layer searches run inside QueuedTask.Run because ArcGIS Pro
        // requires these calls on its worker thread. Junctions and pipes are added to pModelInfo
        // from inside this lambda.
        await QueuedTask.Run(async () =>
        {
            if (pRaster != null)
            {
                rRasterWidth = pRaster.GetWidth();
                rRasterHeight = pRaster.GetHeight();
            }
            foreach (RehabAssetInfo pInfo in pAssetList)
            {
                List<MapPoint> pPts = (List<MapPoint>)pInfo.Points;

                // A pipe with fewer than two points has no distinct ends, so it is skipped
                // silently. No pipe and no message is produced for it.
                if (pPts.Count < 2) continue;

                RowCursor pRowCursor = null;
                Feature pFeature = null;

                string sFromID = "", sToID = "";
                MapPoint fromPt = pPts[0];
                MapPoint toPt = pPts[pPts.Count - 1];

                // Without a raster, both end elevations default to 100.
                double rFromElv = 100.0, rToElv = 100.0;
                if (pRaster != null)
                {
                    rFromElv = GISTools.GetPointElevation(pRaster, fromPt, rRasterWidth, rRasterHeight);
                    rToElv = GISTools.GetPointElevation(pRaster, toPt, rRasterWidth, rRasterHeight);
                }

                ArcGIS.Core.Geometry.Geometry pFromBuffer = ArcGIS.Core.Geometry.GeometryEngine.Instance.Buffer(fromPt, rSearchDist);
                ArcGIS.Core.Geometry.Geometry pToBuffer = ArcGIS.Core.Geometry.GeometryEngine.Instance.Buffer(toPt, rSearchDist);
                double rDmd = rDemand;
                // Proportional demand scales by diameter relative to 6. For example, rDemand 50
                // and a diameter of 8 give 50 * 8 / 6 = 66.67, which rounds to 66.7. A diameter of
                // zero or less keeps the base demand.
                if (bPropotionalDemand && pInfo.Diameter > 0.0)
                {
                    rDmd = rDemand * pInfo.Diameter / 6.0;
                }
                rDmd = Math.Round(rDmd, 1);

                // The junction layer is searched only when it and its ID field were found.
                // Without them each pipe end is resolved by the steps that follow.
                {
                    // Both handles are still null here. The same dispose-then-reassign pattern
                    // comes before every search, so the previous cursor and feature are released
                    // before they are replaced.
                    pRowCursor?.Dispose(); pFeature?.Dispose();
                    pRowCursor = pJunctionLayer != null && nJunctionIDField > -1 ? await LayerWrapper.Search(pJunctionLayer, pFromBuffer, ArcGIS.Core.Data.SpatialRelationship.Intersects) : null;
                    if (pRowCursor != null)
                    {
                        // Only the first feature that intersects the buffer is used, even if
                        // several junctions fall inside it.
                        if (pRowCursor.MoveNext())
                        {
                            pFeature = (ArcGIS.Core.Data.Feature)pRowCursor.Current;
                            // The ID value is cast to string. A null field value leaves sFromID
                            // empty, so the valve search and the later fallbacks still run.
                            sFromID = (string)pFeature[nJunctionIDField];
                            
                            if (!string.IsNullOrEmpty(sFromID))
                            {
                                AddJunction(pModelInfo, fromPt, sFromID, rFromElv, rDmd);
                            }
                        }
                    }
                    // The valve layer is searched only when no junction gave an ID.
                    if (string.IsNullOrEmpty(sFromID) && pSystemValveLayer != null && nSystemValveIDField > -1)
                    {
                        pRowCursor?.Dispose(); pFeature?.Dispose();
                        pRowCursor = await LayerWrapper.Search(pSystemValveLayer, pFromBuffer, ArcGIS.Core.Data.SpatialRelationship.Intersects);
                        if (pRowCursor != null)
                        {
                            if (pRowCursor.MoveNext())
                            {
                                pFeature = (ArcGIS.Core.Data.Feature)pRowCursor.Current;
                                sFromID = (string)pFeature[nSystemValveIDField];

                                if (!string.IsNullOrEmpty(sFromID))
                                {
                                    // A junction taken from a valve feature gets zero demand
                                    // instead of rDmd.
                                    AddJunction(pModelInfo, fromPt, sFromID, rFromElv, 0.0);
                                }
                            }
                        }
                    }
                    if (string.IsNullOrEmpty(sFromID))
                    {
                        // Coordinates are compared exactly. This reuses a node created earlier at
                        // the same point, so connected pipes share it even when no layer feature
                        // was found.
                        Junction fromJct = pModelInfo.Junctions.FirstOrDefault(p => p.X == fromPt.X && p.Y == fromPt.Y);
                        if (fromJct != null) sFromID = fromJct.AssetId;
                    }
                    // This is the last resort for the start point. A new junction is created with
                    // the full demand, and a validation message on the pipe's FromNodeId flags it.
                    if (string.IsNullOrEmpty(sFromID))
                    {
                        // The generated ID is random and is redrawn until no existing junction
                        // uses it.
                        do { sFromID = "JCT" + pRandom.Next(1000000).ToString(); } while (pModelInfo.Junctions.Any(j => j.AssetId == sFromID));
                        AddJunction(pModelInfo, fromPt, sFromID, rFromElv, rDmd);
                        MsgInfo pMsgInfo = new MsgInfo();
                        pMsgInfo.IsValidation = true;
                        pMsgInfo.ValidationCategory = "Asset";
                        pMsgInfo.Table = "Pipe";
                        pMsgInfo.WarningLevel = "1";
                        pMsgInfo.AssetID = pInfo.AssetID;
                        pMsgInfo.Field = "FromNodeId";
                        pMsgInfo.Description = "Could not find starting node ID. A new junction has been inserted.";
                        Application.ServiceModule.ShowMsg(pMsgInfo);

                    }

                    pRowCursor?.Dispose(); pFeature?.Dispose();
                    // The end point goes through the same order as the start point. The junction
                    // layer is searched first, then the valve layer with zero demand, then an
                    // exact coordinate match. A generated ID is used last.
                    pRowCursor = pJunctionLayer != null && nJunctionIDField > -1 ? await LayerWrapper.Search(pJunctionLayer, pToBuffer, ArcGIS.Core.Data.SpatialRelationship.Intersects) : null;
                    if (pRowCursor != null)
                    {
                        if (pRowCursor.MoveNext())
                        {
                            pFeature = (ArcGIS.Core.Data.Feature)pRowCursor.Current;
                            sToID = (string)pFeature[nJunctionIDField];

                            if (!string.IsNullOrEmpty(sToID))
                            {
                                AddJunction(pModelInfo, toPt, sToID, rToElv, rDmd);
                            }
                        }
                    }
                    if (string.IsNullOrEmpty(sToID) && pSystemValveLayer != null && nSystemValveIDField > -1)
                    {
                        pRowCursor?.Dispose(); pFeature?.Dispose();
                        pRowCursor = await LayerWrapper.Search(pSystemValveLayer, pToBuffer, ArcGIS.Core.Data.SpatialRelationship.Intersects);
                        if (pRowCursor != null)
                        {
                            if (pRowCursor.MoveNext())
                            {
                                pFeature = (ArcGIS.Core.Data.Feature)pRowCursor.Current;
                                sToID = (string)pFeature[nSystemValveIDField];

                                if (!string.IsNullOrEmpty(sToID))
                                {
                                    AddJunction(pModelInfo, toPt, sToID, rToElv, 0.0);
                                }
                            }
                        }
                    }
                    if (string.IsNullOrEmpty(sToID))
                    {
                        Junction toJct = pModelInfo.Junctions.FirstOrDefault(p => p.X == toPt.X && p.Y == toPt.Y);
                        if (toJct != null) sToID = toJct.AssetId;
                    }
                    // The random ID loop works as it does at the start point. It redraws the
                    // number until no existing junction has the ID. Here the validation message is
                    // raised on ToNodeId.
                    if (string.IsNullOrEmpty(sToID))
                    {
                        do { sToID = "JCT" + pRandom.Next(1000000).ToString(); } while (pModelInfo.Junctions.Any(j => j.AssetId == sToID));
                        AddJunction(pModelInfo, toPt, sToID, rToElv, rDmd);
                        MsgInfo pMsgInfo = new MsgInfo();
                        pMsgInfo.IsValidation = true;
                        pMsgInfo.ValidationCategory = "Asset";
                        pMsgInfo.Table = "Pipe";
                        pMsgInfo.WarningLevel = "1";
                        pMsgInfo.AssetID = pInfo.AssetID;
                        pMsgInfo.Field = "ToNodeId";
                        pMsgInfo.Description = "Could not find end node ID. A new junction has been inserted.";
                        Application.ServiceModule.ShowMsg(pMsgInfo);

                    }
                    // A missing or non-positive diameter is replaced with 6. This is the same base
                    // that the proportional demand divides by, and a validation message is raised
                    // for the pipe.
                    double rDiameter = pInfo.Diameter;
                    if (rDiameter <= 0.0)
                    {
                        rDiameter = 6.0;
                        MsgInfo pPipeMsgInfo = new MsgInfo();
                        pPipeMsgInfo.IsValidation = true;
                        pPipeMsgInfo.ValidationCategory = "Asset";
                        pPipeMsgInfo.Table = "Pipe";
                        pPipeMsgInfo.WarningLevel = "1";
                        pPipeMsgInfo.AssetID = pInfo.AssetID;
                        pPipeMsgInfo.Field = "Diameter";
                        pPipeMsgInfo.Description = "This pipe has invalid diameter. Value 6 is assumed.";
                        Application.ServiceModule.ShowMsg(pPipeMsgInfo);
                    }
                    
                    string sPipeID = pInfo.AssetID;
                    // Duplicates are checked only against pipes already added in this loop. For
                    // example, a second pipe with asset ID "P1" becomes something like "P1_37",
                    // using a suffix from 0 to 99, and a message reports the new ID.
                    Core.Water.Pipe pPipe = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == pInfo.AssetID);
                    if (pPipe!=null)
                    {
                        sPipeID = sPipeID+"_" + pRandom.Next(100).ToString();
                        MsgInfo pPipeMsgInfo = new MsgInfo();
                        pPipeMsgInfo.IsValidation = true;
                        pPipeMsgInfo.ValidationCategory = "Asset";
                        pPipeMsgInfo.Table = "Pipe";
                        pPipeMsgInfo.WarningLevel = "1";
                        pPipeMsgInfo.AssetID = pInfo.AssetID;
                        pPipeMsgInfo.Field = "AssetID";
                        pPipeMsgInfo.Description = "This pipe has duplicate ID. A new ID '"+sPipeID+"' has been assigned.";
                        Application.ServiceModule.ShowMsg(pPipeMsgInfo);
                    }
                    
                    // Every pipe gets a fixed roughness of 120, zero minor loss and an open
                    // status. Its length is rounded to two decimals.
                    Core.Water.Pipe pipe = new Core.Water.Pipe
                    {
                        AssetId = sPipeID,
                        FromNodeId = sFromID,
                        ToNodeId = sToID,
                        Length = (float)Math.Round(pInfo.Length, 2),
                        Diameter = (float)rDiameter,
                        Roughness = 120,
                        MinorLoss = 0,
                        InitialStatus = LinkStatus.Open
                    };

                    // The pipe's vertex list is built from the full point list, so the model keeps
                    // the pipe's shape and not just its two ends.
                    pipe.Points = GISTools.GetVertixPoints((List<MapPoint>)pInfo.Points);
                    pModelInfo.Pipes.Add(pipe);
                }

                // The cursor and feature left by the last search are disposed after each pipe and
                // reset to null.
                pRowCursor?.Dispose(); pFeature?.Dispose();
                pRowCursor = null;
                pFeature = null;
            }
        }
            );

        // If the export fails, the method returns before the model service or model path is
        // updated. Nothing built in this run is kept.
        if (!pModelInfo.ExportEPANETInpFile(sInpFile))
        {
            Application.ServiceModule.ShowMsg("Could not create digital twin input file.", MessageCategory.Warning);
            return false;
        }

        // The in-memory model and the input file path are stored together, so the service's model
        // matches the file that was just written.
        CyneTra.Application.ModelService.GetInstance().ModelInfo = pModelInfo;
        CyneTra.Application.AssetService.GetInstance().SetModelPath(sInpFile);

        return true;
    }
}
