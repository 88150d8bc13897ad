/*
 * Builds or refreshes the SWMM model held by ModelService from the pipe features of the active
 * pipe layer, so that each pipe with at least two vertices becomes a conduit between two
 * junctions. The method first checks every input it needs (pipe layer and ID field, pipe list,
 * model, junction layer and ID field) and stops with an error message at the first one missing. It
 * then walks the pipes inside QueuedTask.Run and resolves each endpoint to a junction ID. It looks
 * in the junction selection, then the whole junction layer, then existing model junctions at the
 * same coordinates, and finally generates a new ID. Conduits are matched by pipe asset ID, so
 * existing ones are updated and new ones added. The scenario data is saved once after the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Prism.Modularity;

using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;

using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.SWMM;
using CyneTra.Application;
using CyneTra.AssetModule;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        /// <summary>
        /// Returns false, after showing an error, when a layer, field, pipe list or model is
        /// missing; otherwise it returns true once every pipe is processed and the data saved.
        /// Elevations come from pRaster when it is given, rDemand drives dry-weather inflow, and
        /// the offsets and rJunctionMaxDepth are applied to the conduits and junctions that are
        /// added.
        /// </summary>
        public static async Task<bool> UpdateSWMMModelFromPipeLayerAsync(Raster pRaster, double rDemand = 50, double rSearchDistance = 5, double rFromOffset = 6,
            double rToOffset = 5, double rJunctionMaxDepth = 10)
        {
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;

            FeatureLayer pActiveAssetLayer = AssetModule.AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Error);
                return false;
            }

            // FindFieldAsync yields a field index, and a negative value is treated as the field
            // not existing.
            int nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, regInfo.GetPipeAssetIDField());
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the pipe asset ID field.", MessageCategory.Error);
                return false;
            }

            ServiceModule.ShowMsg("Retrieving pipe data...");

            // An empty or null list aborts here, before the model is read or changed.
            List<RehabAssetInfo> pAssetList = await AssetModule.AssetModule.GetRehabAssetInfoList(pActiveAssetLayer, nAssetIDField, "", true);
            if (pAssetList == null || pAssetList.Count < 1) 
            {
                ServiceModule.ShowMsg("Could not update digital twin.  Pipe layer is empty.", MessageCategory.Error);
                return false;
            }

            // The model object is changed in place; when there is none, nothing is created and the
            // method stops.
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null) 
            {
                ServiceModule.ShowMsg("The digital twin is empty.", MessageCategory.Error);
                return false;
            }

            // Layer index 0 of the asset registration is used as the junction layer, and its ID
            // field comes from the matching LayerMappingInfo(0).
            FeatureLayer pJunctionLayer = AssetModule.AssetModule.GetAssetLayer(0);
            if (pJunctionLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the junction/manhole layer.", MessageCategory.Error);
                return false;
            }

            int nJunctionIDField = await LayerWrapper.FindFieldAsync(pJunctionLayer, regInfo.LayerMappingInfo(0).IDField);
            if (nJunctionIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the junction asset ID field.", MessageCategory.Error);
                return false;
            }

            // When the junction layer has a selection, endpoint searches try the selected
            // junctions first and fall back to the whole layer.
            Selection pJunctionSelection = null;
            if (await LayerWrapper.HasSelection(pJunctionLayer))
            {
                pJunctionSelection = await LayerWrapper.GetSelection(pJunctionLayer);
            }

            // Both lists are created if missing so the FirstOrDefault and Any lookups in the loop
            // never see null.
            if (pModelInfo.Junctions == null) pModelInfo.Junctions = new List<Junction>();
            if (pModelInfo.Conduits == null) pModelInfo.Conduits = new List<Conduit>();

            CyneTra.Editor.SWMM.Inflow pInflows = null;
            // With rDemand zero or negative pInflows stays null, so junctions are added without
            // dry-weather flow and no pattern is created.
            if (rDemand > 0)
            {
                if (pModelInfo.Patterns == null) pModelInfo.Patterns = new List<CyneTra.Editor.SWMM.Pattern>();
                // The pattern with ID "1" is reused when present, so existing values are kept and
                // the hourly values below are added only when it is missing.
                CyneTra.Editor.SWMM.Pattern pPtn = pModelInfo.Patterns.FirstOrDefault(p => p.AssetId == "1");
                if (pPtn == null ) 
                {
                    pModelInfo.Patterns.Add(new CyneTra.Editor.SWMM.Pattern
                    {
                        AssetId = "1",
                        Type = CyneTra.Editor.SWMM.PatternFormat.Hourly,
                        Values = new float[] { 0.01510f, 0.01373f, 0.01812f, 0.01098f, 0.01098f, 0.01922f,
                                       0.02773f, 0.03789f, 0.03515f, 0.03982f, 0.02059f, 0.02471f,
                                       0.03021f, 0.03789f, 0.03350f, 0.03158f, 0.03954f, 0.02114f,
                                       0.02801f, 0.03680f, 0.02911f, 0.02334f, 0.02499f, 0.02718f }
                    });
                }
               
                // One Inflow instance is built here and the same reference is passed to every
                // AddJunction call that takes inflows.
                pInflows = new CyneTra.Editor.SWMM.Inflow();
                pInflows.DWFs = new List<CyneTra.Editor.SWMM.DWF>();
                // The flow's base is rDemand and Pat1 points at pattern "1", tying every demand to
                // the hourly pattern above.
                pInflows.DWFs.Add(new CyneTra.Editor.SWMM.DWF
                {
                    Base = rDemand,
                    Pollut = "FLOW",
                    Pat1 = "1"
                });
            }

            // The endpoint search radius comes from the registration's connectivity buffer; zero
            // or negative values become 0.01, so Buffer always gets a positive distance.
            double rSearchDist = regInfo.EditConnectivityBuffer;
            if (rSearchDist <= 0) rSearchDist = 0.01;
            // Used only to generate IDs for junctions that cannot be matched by any search.
            Random pRandom = new Random();

            double rRasterWidth = 0;
            double rRasterHeight = 0;

            ServiceModule.ShowMsg("Updating digital twin...");

            // Raster, geometry and cursor calls run inside QueuedTask.Run, ArcGIS Pro's queued
            // worker thread for such calls.
            await QueuedTask.Run(async () =>
            {
                if (pRaster != null)
                {
                    // Width and height are read once here and reused for every elevation lookup in
                    // the loop.
                    rRasterWidth = pRaster.GetWidth();
                    rRasterHeight = pRaster.GetHeight();
                }

                foreach (RehabAssetInfo pItem in pAssetList)
                {
                    // A pipe needs at least two points to have distinct ends; shorter ones are
                    // skipped and produce no conduit.
                    List<MapPoint> pPts = (List<MapPoint>)pItem.Points;
                    if (pPts.Count < 2) continue;

                    RowCursor pRowCursor = null;
                    Feature pFeature = null;
                    string sFromID = "";
                    string sToID = "";

                    // Only the first and last vertices are matched to junctions; the full vertex
                    // list is kept as the conduit's geometry.
                    MapPoint fromPt = pPts[0];
                    MapPoint toPt = pPts[pPts.Count - 1];
                    // Without a raster both ends keep the default elevation of 100.
                    double rFromElv = 100;
                    double rToElv = 100;

                    if (pRaster != null)
                    {
                        rFromElv = GISTools.GetPointElevation(pRaster, fromPt, rRasterWidth, rRasterHeight);
                        rToElv = GISTools.GetPointElevation(pRaster, toPt, rRasterWidth, rRasterHeight);
                    }

                    // The buffers are the search areas around each endpoint; a junction feature
                    // intersecting them counts as that end's node.
                    Geometry pFromBuffer = GeometryEngine.Instance.Buffer(fromPt, rSearchDist);
                    Geometry pToBuffer = GeometryEngine.Instance.Buffer(toPt, rSearchDist);
                    double rDmd = rDemand;

                    if (pJunctionLayer != null && nJunctionIDField > -1)
                    {
                        if (pJunctionSelection != null)
                        {
                            pRowCursor = await LayerWrapper.Search(pJunctionSelection, pFromBuffer, SpatialRelationship.Intersects);
                        }
                        else
                        {
                            pRowCursor = await LayerWrapper.Search(pJunctionLayer, pFromBuffer, SpatialRelationship.Intersects);
                        }
                        if (pRowCursor != null)
                        {
                            // Only the first feature the cursor returns is used; if several
                            // junctions fall inside the buffer, the others are ignored.
                            if (pRowCursor.MoveNext())
                            {
                                pFeature = (Feature)pRowCursor.Current;
                                // The ID field value is cast to string, so the junction ID field
                                // is expected to hold text.
                                sFromID = (string)pFeature[nJunctionIDField];
                                if (!string.IsNullOrEmpty(sFromID))
                                {
                                    AddJunction(pModelInfo, fromPt, sFromID, rFromElv, pInflows, rJunctionMaxDepth);
                                }
                            }
                        }
                        // When the selection gave no ID, the whole layer is searched; junctions
                        // found this way are added with null inflows, so only selected or
                        // generated junctions carry demand.
                        if (string.IsNullOrEmpty(sFromID) && pJunctionSelection != null)
                        {
                            pRowCursor = await LayerWrapper.Search(pJunctionLayer, pFromBuffer, SpatialRelationship.Intersects);
                            if (pRowCursor != null)
                            {
                                if (pRowCursor.MoveNext())
                                {
                                    pFeature = (Feature)pRowCursor.Current;
                                    sFromID = (string)pFeature[nJunctionIDField];
                                    if (!string.IsNullOrEmpty(sFromID))
                                    {
                                        AddJunction(pModelInfo, fromPt, sFromID, rFromElv, null, rJunctionMaxDepth);
                                    }
                                }
                            }
                        }
                        // Third attempt is an exact coordinate match against junctions already in
                        // the model, for example one generated earlier for another pipe sharing
                        // this endpoint.
                        if (string.IsNullOrEmpty(sFromID))
                        {
                            Junction fromJct = pModelInfo.Junctions.FirstOrDefault(p => p.X == fromPt.X && p.Y == fromPt.Y);
                            if (fromJct != null) sFromID = fromJct.AssetId;
                        }
                        // Last resort: "JCT" plus a number from 0 to 999999, such as JCT48213,
                        // redrawn until no model junction has it, then added with inflows.
                        if (string.IsNullOrEmpty(sFromID))
                        {
                            do { sFromID = "JCT" + pRandom.Next(1000000).ToString(); } while (pModelInfo.Junctions.Any(p => p.AssetId == sFromID));
                            AddJunction(pModelInfo, fromPt, sFromID, rFromElv, pInflows, rJunctionMaxDepth);

                            // The validation message ties the generated node to this pipe's asset
                            // ID and the FromNodeId field so the user can review it.
                            MsgInfo pMsgInfo = new MsgInfo();
                            pMsgInfo.IsValidation = true;
                            pMsgInfo.ValidationCategory = "Asset";
                            pMsgInfo.Table = "Pipe";
                            pMsgInfo.WarningLevel = "1";
                            pMsgInfo.AssetID = pItem.AssetID;
                            pMsgInfo.Field = "FromNodeId";
                            pMsgInfo.Description = "Could not find starting node ID. A new junction has been inserted.";
                            ServiceModule.ShowMsg(pMsgInfo);
                        }

                        //end junction
                        if (pJunctionSelection != null)
                        {
                            // The end node goes through the same four steps as the start node,
                            // using toPt, pToBuffer and rToElv.
                            pRowCursor = await LayerWrapper.Search(pJunctionSelection, pToBuffer, SpatialRelationship.Intersects);
                        }
                        else
                        {
                            pRowCursor = await LayerWrapper.Search(pJunctionLayer, pToBuffer, SpatialRelationship.Intersects);
                        }
                        if (pRowCursor != null) 
                        {
                            if (pRowCursor.MoveNext())
                            {
                                pFeature = (Feature)pRowCursor.Current;
                                sToID = (string)pFeature[nJunctionIDField];
                                if (!string.IsNullOrEmpty(sToID)) 
                                {
                                    AddJunction(pModelInfo, toPt, sToID, rToElv, pInflows, rJunctionMaxDepth);
                                }
                            }
                        }
                        // As for the start node, a junction found outside the selection is added
                        // without inflows.
                        if (string.IsNullOrEmpty(sToID) && pJunctionSelection != null) 
                        {
                            pRowCursor = await LayerWrapper.Search(pJunctionLayer, pToBuffer, SpatialRelationship.Intersects);
                            if (pRowCursor != null)
                            {
                                if (pRowCursor.MoveNext())
                                {
                                    pFeature = (Feature)pRowCursor.Current;
                                    sToID = (string)pFeature[nJunctionIDField];
                                    if (!string.IsNullOrEmpty(sToID))
                                    {
                                        AddJunction(pModelInfo, toPt, sToID, rToElv, null, rJunctionMaxDepth);
                                    }
                                }
                            }
                        }
                        if (string.IsNullOrEmpty(sToID))
                        {
                            Junction toJct = pModelInfo.Junctions.FirstOrDefault(p => p.X == toPt.X && p.Y == toPt.Y);
                            if (toJct != null) sToID = toJct.AssetId;
                        }
                        // The generated end node is reported against the ToNodeId field.
                        if (string.IsNullOrEmpty(sToID))
                        {
                            do { sToID = "JCT" + pRandom.Next(1000000).ToString(); } while (pModelInfo.Junctions.Any(p => p.AssetId == sToID));
                            AddJunction(pModelInfo, toPt, sToID, rToElv, pInflows, rJunctionMaxDepth);

                            MsgInfo pMsgInfo = new MsgInfo();
                            pMsgInfo.IsValidation = true;
                            pMsgInfo.ValidationCategory = "Asset";
                            pMsgInfo.Table = "Pipe";
                            pMsgInfo.WarningLevel = "1";
                            pMsgInfo.AssetID = pItem.AssetID;
                            pMsgInfo.Field = "ToNodeId";
                            pMsgInfo.Description = "Could not find end node ID. A new junction has been inserted.";
                            ServiceModule.ShowMsg(pMsgInfo);
                        }

                        // The pipe diameter is divided by 12 and rounded to two places, so 8 gives
                        // 0.67; a result of zero or below falls back to 6 / 12 = 0.5 with a
                        // warning.
                        double rDiameter = Math.Round(pItem.Diameter / 12, 2);
                        if (rDiameter <= 0)
                        {
                            // The fallback value is divided by 12 like other diameter values.
                            rDiameter = Math.Round(6.0 / 12, 2);

                            MsgInfo pMsgInfo = new MsgInfo();
                            pMsgInfo.IsValidation = true;
                            pMsgInfo.ValidationCategory = "Asset";
                            pMsgInfo.Table = "Pipe";
                            pMsgInfo.WarningLevel = "1";
                            pMsgInfo.AssetID = pItem.AssetID;
                            pMsgInfo.Field = "Diameter";
                            pMsgInfo.Description = "This pipe has invalid diameter. Value 6 is assumed.";
                            ServiceModule.ShowMsg(pMsgInfo);
                        }

                        //Add the pipe
                        string sPipeID = pItem.AssetID;

                        // Conduits are matched by pipe asset ID, so rerunning the update refreshes
                        // existing conduits rather than duplicating them.
                        Conduit pPipe = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == pItem.AssetID);
                        if (pPipe != null)
                        {
                            // For an existing conduit only nodes, length, diameter and vertices
                            // are replaced; its offsets, roughness and any existing cross-section
                            // shape stay as they were.
                            pPipe.FromNodeId = sFromID;
                            pPipe.ToNodeId = sToID;
                            pPipe.Length = (float)Math.Round(pItem.Length, 2);
                            // A missing cross-section is created as circular before the diameter
                            // is written into G1.
                            if (pPipe.XSection == null)
                            {
                                pPipe.XSection = new CyneTra.Editor.SWMM.XSection();
                                pPipe.XSection.Shape = CyneTra.Editor.SWMM.XsectType.Circular;
                            }
                            pPipe.XSection.G1 = rDiameter;
                            pPipe.Points = GISTools.GetVertixPoints((List<MapPoint>)pItem.Points);
                        }
                        else
                        {
                            // New conduits get the offsets passed to this method and a fixed
                            // roughness of 0.013.
                            Conduit pipe = new Conduit
                            {
                                AssetId = sPipeID,
                                FromNodeId = sFromID,
                                ToNodeId = sToID,
                                Length = Math.Round(pItem.Length, 2),
                                InletOffset = rFromOffset,
                                OutletOffset = rToOffset,
                                Roughness = 0.013,
                            };

                            pipe.XSection = new CyneTra.Editor.SWMM.XSection();
                            pipe.XSection.Shape = CyneTra.Editor.SWMM.XsectType.Circular;
                            pipe.XSection.G1 = rDiameter;
                            pipe.Points = GISTools.GetVertixPoints((List<MapPoint>)pItem.Points);

                            // The new conduit is handed to AddPipe rather than added to the list
                            // directly.
                            AddPipe(pModelInfo, pipe);
                        }
                    }

                    // The references are cleared at the end of each pipe so the next iteration
                    // starts from nothing.
                    pRowCursor = null;
                    pFeature = null;
                }
            });

            // Saving happens once after the loop and runs even when every pipe was skipped.
            AssetService.GetInstance().SaveActiveScenarioData(true);

            // Per-pipe warnings about generated nodes or diameters do not change the result; true
            // means the update ran to the end.
            return true;
        }
    }
}
