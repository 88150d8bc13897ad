/*
 * Brings the SWMM model held by ModelService into line with the pipe layer. It checks the
 * prerequisites first: registration fields, pipe and junction layers, a non-empty pipe list and an
 * existing model. Then, on the ArcGIS queued thread, it walks every pipe with at least two points.
 * Each pipe end is matched to a junction by a buffer search, first in the junction selection and
 * then in the whole layer; failing that, it reuses a model junction at the same coordinates, or
 * else generates one. The matching conduit is then updated or created, and the active scenario
 * data is saved once after the loop.
 */
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Events;
using ArcGIS.Desktop.Extensions;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;

using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Editing.Attributes;
using ArcGIS.Desktop.Editing.Templates;

using ArcGIS.Desktop.Mapping.CommonControls;
using ArcGIS.Desktop.Framework.Controls;

using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;

using ArcGIS.Desktop.KnowledgeGraph;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks; //for returning Task<T>
using System.Net.Http;
using DevExpress.Drawing;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MaxRev.Gdal.Core;

using CyneTra.Application;
using CyneTra.AquaView.Contracts;
using CyneTra.Core.Common;
using CyneTra.AssetModule;
using CyneTra.Core.DataAccess;
using CyneTra.Core.FCP;
using CyneTra.Core.Info;
using CyneTra.Core.OCR;
using CyneTra.Core.Rehab;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utils;
using CyneTra.Editor;
using CyneTra.Editor.SWMM;
using CyneTra.Editor.Simulation;
using CyneTra.Editor.ReportGeneration;
using CyneTra.ModelModule.FCP;
using CyneTra.ModelModule.Hydraulics;
using CyneTra.Editor.HEC;
using CyneTra.SpatialCore;
using CyneTra.TempScenarioModule;
using CyneTra.Editor.IMD;



namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        /// <summary>
        /// Returns false after showing a message when any prerequisite is missing, and true once
        /// the loop has run. rDemand above zero turns on dry weather flow for junctions.
        /// rFromOffset and rToOffset are applied only to newly created conduits, and
        /// rJunctionMaxDepth is handed to every AddJunction call.
        /// </summary>
        public static async Task<bool> UpdateSWMMModelFromPipeLayerAsync(
            ArcGIS.Core.Data.Raster.Raster pRaster,
            double rDemand = 50.0,
            double rSearchDistance = 5.0,
            double rFromOffset = 6.0,
            double rToOffset = 5.0,
            double rJunctionMaxDepth = 10.0)
        {
            // The registration info supplies the pipe and junction ID field names and the
            // connectivity buffer used later as the search distance.
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;

            //get pipe layer
            ArcGIS.Desktop.Mapping.FeatureLayer pActiveAssetLayer = AssetModule.AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Info);
                return false;
            }
            // FindFieldAsync gives a negative index when the field is missing, which is the
            // condition tested below.
            int nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, regInfo.GetPipeAssetIDField());
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the pipe asset ID field.", MessageCategory.Info);
                return false;
            }

            ServiceModule.ShowMsg("Retrieving pipe data...", MessageCategory.Info);

            List<RehabAssetInfo> pAssetList = await AssetModule.AssetModule.GetRehabAssetInfoList(pActiveAssetLayer, nAssetIDField, "", true, true);
            // A null list and an empty list are both treated as an empty pipe layer.
            if (pAssetList == null || pAssetList.Count < 1)
            {
                ServiceModule.ShowMsg("Could not update digital twin.  Pipe layer is empty.", MessageCategory.Info);
                return false;
            }

            //if the active scenario has any SWMM model, load it
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            // The model must already exist; this method fills it in but never creates it.
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("The digital twin is empty.", MessageCategory.Info);
                return false;
            }

            //get junction layer
            ArcGIS.Desktop.Mapping.FeatureLayer pJunctionLayer = AssetModule.AssetModule.GetAssetLayer(0);
            if (pJunctionLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the junction/manhole layer.", MessageCategory.Info);
                return false;
            }
            int nJunctionIDField = await LayerWrapper.FindFieldAsync(pJunctionLayer, regInfo.LayerMappingInfo(0).IDField);
            if (nJunctionIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the junction asset ID field.", MessageCategory.Info);
                return false;
            }

            // When the junction layer has a selection, each end is searched in that selection
            // first and in the full layer only when the selection yields no ID.
            ArcGIS.Core.Data.Selection pJunctionSelection = null;
            bool bSelection = await LayerWrapper.HasSelection(pJunctionLayer);
            if (bSelection == true) pJunctionSelection = await LayerWrapper.GetSelection(pJunctionLayer);

            //create an empty List to contain junctions
            if (pModelInfo.Junctions == null) pModelInfo.Junctions = new List<Junction>();
            //create an empty List to contain pipes
            if (pModelInfo.Conduits == null) pModelInfo.Conduits = new List<Conduit>();

            //set up junction demand if needed
            Inflow pInflows = null;
            // With rDemand at zero or below, pInflows stays null, so no junction added by this
            // method gets dry weather flow.
            if (rDemand > 0.0)
            {
                //find existing pattern(s) in the model
                if (pModelInfo.Patterns == null) pModelInfo.Patterns = new List<Pattern>();
                // A pattern with AssetId "1" is reused if present, because the DWF below refers to
                // it by that ID through Pat1.
                Pattern? pPtn = pModelInfo.Patterns.FirstOrDefault(p => p.AssetId == "1");
                //if Inflow_Pattern not found, add a default one
                if (pPtn == null)
                {
                    // The default pattern has 24 values, one multiplier for each hour of an HOURLY
                    // pattern.
                    pModelInfo.Patterns.Add(
                    new Pattern
                    {
                        AssetId = "1",
                        Type = PatternFormat.HOURLY,
                        Values = [
                            0.0151f, 0.01373f, 0.01812f, 0.01098f, 0.01098f, 0.01922f, 0.02773f, 0.03789f,
                            0.03515f, 0.03982f, 0.02059f, 0.02471f, 0.03021f, 0.03789f, 0.0335f, 0.03158f,
                            0.03954f, 0.02114f, 0.02801f, 0.0368f, 0.02911f, 0.02334f, 0.02499f, 0.02718f]
                    }
                    );
                }
                //prepare dry weather flow for inserting junctions
                pInflows = new Inflow()
                {
                    DWFs = new List<DWF>()
                    {
                        new DWF()
                        {
                            // The same Inflow object is passed to every AddJunction call that
                            // receives inflows, each with base flow rDemand, constituent FLOW and
                            // pattern "1".
                            Base = rDemand,
                            Pollut = "FLOW",
                            Pat1 = "1"
                        }
                    }
                };
            }

            //get buffer tolerance
            double rSearchDist = regInfo.EditConnectivityBuffer;
            // A zero or negative buffer setting is replaced by 0.01 so that the end-point buffers
            // have a non-zero radius.
            if (rSearchDist <= 0) rSearchDist = 0.01;

            // One Random instance serves all generated junction IDs in this run.
            Random pRandom = new Random();

            double rRasterWidth = 0;
            double rRasterHeight = 0;

            ServiceModule.ShowMsg("Updating digital twin...", MessageCategory.Info);

            // Raster reads, geometry buffering and layer searches run inside QueuedTask.Run, and
            // the outer await keeps the save below from starting until every pipe is processed.
            await QueuedTask.Run(async () =>
            {
                if (pRaster != null)
                {
                    // The raster size is read once and passed to GetPointElevation for every pipe
                    // end.
                    rRasterWidth = pRaster.GetWidth();
                    rRasterHeight = pRaster.GetHeight();
                }

                foreach (RehabAssetInfo item in pAssetList)
                {
                    List<MapPoint> pPts = item.Points;
                    // Pipes with fewer than two points get no junctions and no conduit.
                    if (pPts.Count < 2) continue;

                    RowCursor? pRowCursor = null;
                    Feature? pFeature = null;
                    string sFromID = "";
                    string sToID = "";

                    // Only the first and last vertices are matched to junctions; interior vertices
                    // are used only as the conduit's shape.
                    MapPoint fromPt = pPts[0];
                    MapPoint toPt = pPts[pPts.Count - 1];

                    // Without a raster, both ends get an elevation of 100.
                    double rFromElv = 100;
                    double rToElv = 100;
                    if (pRaster != null)
                    {
                        rFromElv = AssetModule.GISTools.GetPointElevation(pRaster, fromPt, rRasterWidth, rRasterHeight);
                        rToElv = AssetModule.GISTools.GetPointElevation(pRaster, toPt, rRasterWidth, rRasterHeight);
                    }

                    // Each end point is buffered by rSearchDist, and the resulting polygon is the
                    // search area for junction features.
                    Geometry pFromBuffer = GeometryEngine.Instance.Buffer(fromPt, rSearchDist);
                    Geometry pToBuffer = GeometryEngine.Instance.Buffer(toPt, rSearchDist);

                    // The early returns already guarantee both conditions, so every pipe with two
                    // or more points reaches this block.
                    if (pJunctionLayer != null && nJunctionIDField > -1)
                    {
                        //get from ID
                        if (pJunctionSelection != null) pRowCursor = await LayerWrapper.Search(pJunctionSelection, pFromBuffer, SpatialRelationship.Intersects, "");
                        else pRowCursor = await LayerWrapper.Search(pJunctionLayer, pFromBuffer, SpatialRelationship.Intersects, "");
                        if (pRowCursor != null)
                        {
                            // Only the first feature the cursor returns is used, so with several
                            // junctions inside the buffer, the cursor order decides which ID the
                            // pipe end gets.
                            if (pRowCursor.MoveNext())
                            {
                                pFeature = pRowCursor.Current as Feature;
                                sFromID = (string)pFeature[nJunctionIDField];
                                if (!string.IsNullOrEmpty(sFromID))
                                {
                                    //add junction to SWMM model if needed
                                    AddJunction(pModelInfo, fromPt, sFromID, rFromElv, pInflows, rJunctionMaxDepth);
                                }
                            }
                        }
                        // The second search covers the whole layer, and a junction found this way
                        // is added with null inflows. A junction outside the selection therefore
                        // gets no dry weather flow.
                        if (string.IsNullOrEmpty(sFromID) && pJunctionSelection != null) //not found in selected set
                        {
                            pRowCursor = await LayerWrapper.Search(pJunctionLayer, pFromBuffer, SpatialRelationship.Intersects, "");
                            if (pRowCursor != null)
                            {
                                if (pRowCursor.MoveNext())
                                {
                                    pFeature = pRowCursor.Current as Feature;
                                    sFromID = (string)pFeature[nJunctionIDField];
                                    if (!string.IsNullOrEmpty(sFromID))
                                    {
                                        //add junction to SWMM model if needed
                                        AddJunction(pModelInfo, fromPt, sFromID, rFromElv, null, rJunctionMaxDepth);
                                    }
                                }
                            }
                        }
                        // This fallback needs exact equality of X and Y, so a model junction that
                        // is offset even slightly from the pipe end is not matched.
                        if (string.IsNullOrEmpty(sFromID))
                        {
                            //it may have been stored in the SWMM model already
                            Junction? fromJct = pModelInfo.Junctions.FirstOrDefault(p => p.X == fromPt.X && p.Y == fromPt.Y);
                            if (fromJct != null) sFromID = fromJct.AssetId;
                        }
                        if (string.IsNullOrEmpty(sFromID))
                        {
                            // The generated ID is random within 0 to 999999 and is drawn again
                            // while an existing junction has that ID. Each pipe end that lands
                            // here raises a moderate validation warning.
                            do { sFromID = "JCT" + pRandom.Next(1000000); } while (pModelInfo.Junctions.Any(p => p.AssetId == sFromID));
                            // A generated junction does receive the inflows, unlike one found
                            // outside the selection.
                            AddJunction(pModelInfo, fromPt, sFromID, rFromElv, pInflows, rJunctionMaxDepth);
                            MsgInfo pMsgInfo = new MsgInfo();
                            pMsgInfo.IsValidation = true;
                            pMsgInfo.ValidationCategory = "Asset";
                            pMsgInfo.Table = "Pipe";
                            pMsgInfo.WarningLevel = "1"; //moderate
                            pMsgInfo.AssetID = item.AssetID;
                            pMsgInfo.Field = "FromNodeId";
                            pMsgInfo.Description = "Could not find starting node ID. A new junction has been inserted.";
                            ServiceModule.ShowMsg(pMsgInfo);
                        }

                        //get to ID
                        if (pJunctionSelection != null) pRowCursor = await LayerWrapper.Search(pJunctionSelection, pToBuffer, SpatialRelationship.Intersects, "");
                        else pRowCursor = await LayerWrapper.Search(pJunctionLayer, pToBuffer, SpatialRelationship.Intersects, "");
                        if (pRowCursor != null)
                        {
                            if (pRowCursor.MoveNext())
                            {
                                pFeature = pRowCursor.Current as Feature;
                                sToID = (string)pFeature[nJunctionIDField];
                                if (!string.IsNullOrEmpty(sToID))
                                {
                                    //add junction to SWMM model if needed
                                    AddJunction(pModelInfo, toPt, sToID, rToElv, pInflows, rJunctionMaxDepth);
                                }
                            }
                        }
                        // As at the start point, a junction found only in the full layer is added
                        // without inflows.
                        if (string.IsNullOrEmpty(sToID) && pJunctionSelection != null) //not found in selected set
                        {
                            pRowCursor = await LayerWrapper.Search(pJunctionLayer, pToBuffer, SpatialRelationship.Intersects, "");
                            if (pRowCursor != null)
                            {
                                if (pRowCursor.MoveNext())
                                {
                                    pFeature = pRowCursor.Current as Feature;
                                    sToID = (string)pFeature[nJunctionIDField];
                                    if (!string.IsNullOrEmpty(sToID))
                                    {
                                        //add junction to SWMM model if needed
                                        AddJunction(pModelInfo, toPt, sToID, rToElv, null, rJunctionMaxDepth);
                                    }
                                }
                            }
                        }
                        // This uses exact coordinate matching, as for the start point.
                        if (string.IsNullOrEmpty(sToID))
                        {
                            //it may have been stored in the SWMM model already
                            Junction? toJct = pModelInfo.Junctions.FirstOrDefault(p => p.X == toPt.X && p.Y == toPt.Y);
                            if (toJct != null) sToID = toJct.AssetId;
                        }
                        // The generated end-node ID is drawn again while it collides with an
                        // existing junction ID, and the pipe is flagged with a moderate warning on
                        // ToNodeId.
                        if (string.IsNullOrEmpty(sToID))
                        {
                            do { sToID = "JCT" + pRandom.Next(1000000); } while (pModelInfo.Junctions.Any(p => p.AssetId == sToID));
                            AddJunction(pModelInfo, toPt, sToID, rToElv, pInflows, rJunctionMaxDepth);
                            MsgInfo pMsgInfo = new MsgInfo();
                            pMsgInfo.IsValidation = true;
                            pMsgInfo.ValidationCategory = "Asset";
                            pMsgInfo.Table = "Pipe";
                            pMsgInfo.WarningLevel = "1"; //moderate
                            pMsgInfo.AssetID = item.AssetID;
                            pMsgInfo.Field = "ToNodeId";
                            pMsgInfo.Description = "Could not find end node ID. A new junction has been inserted.";
                            ServiceModule.ShowMsg(pMsgInfo);
                        }

                        //add pipe to SWMM model
                        double rDiameter = Math.Round(item.Diameter / 12.0, 2); //in feet
                        // Beyond zero and negative inputs, very small diameters also land here
                        // after rounding; for example, 0.05 in gives about 0.0042 ft, which rounds
                        // to 0.
                        if (rDiameter <= 0)
                        {
                            // The substitute is 6 in, stored as 0.5 in feet to match the
                            // warning text.
                            rDiameter = 0.5;
                            MsgInfo pPipeMsgInfo = new MsgInfo();
                            pPipeMsgInfo.IsValidation = true;
                            pPipeMsgInfo.ValidationCategory = "Asset";
                            pPipeMsgInfo.Table = "Pipe";
                            pPipeMsgInfo.WarningLevel = "1"; //moderate
                            pPipeMsgInfo.AssetID = item.AssetID;
                            pPipeMsgInfo.Field = "Diameter";
                            pPipeMsgInfo.Description = "This pipe has invalid diameter. Value 6 is assumed.";
                            ServiceModule.ShowMsg(pPipeMsgInfo);
                        }

                        //update existing pipe, if any
                        string sPipeID = item.AssetID;
                        // Conduits are matched by AssetId. An existing conduit keeps its offsets
                        // and roughness, and only its nodes, length, diameter and points are
                        // overwritten.
                        Conduit? pPipe = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == item.AssetID);
                        if (pPipe != null)
                        {
                            pPipe.FromNodeId = sFromID;
                            pPipe.ToNodeId = sToID;
                            // Length is rounded to two decimals and stored as float here, while
                            // new conduits take the rounded double directly.
                            pPipe.Length = (float)Math.Round(item.Length, 2);
                            // A circular cross-section is created only when none exists; an
                            // existing shape is kept and only its G1 is set to the diameter.
                            if (pPipe.XSection == null)
                            {
                                pPipe.XSection = new()
                                {
                                    Shape = XsectType.CIRCULAR
                                };
                            }
                            pPipe.XSection.G1 = rDiameter;
                            // The pipe's full vertex list is converted for the conduit, so its
                            // shape follows the GIS geometry, including interior vertices.
                            pPipe.Points = AssetModule.GISTools.GetVertixPoints(item.Points);
                        }
                        else
                        {
                            //create new pipe
                            Conduit pipe = new()
                            {
                                AssetId = sPipeID,
                                FromNodeId = sFromID,
                                ToNodeId = sToID,
                                Length = Math.Round(item.Length, 2),
                                InletOffset = rFromOffset,
                                OutletOffset = rToOffset,
                                Roughness = 0.013
                            };
                            // New conduits are always circular, with roughness 0.013 and the
                            // offsets given by the caller.
                            pipe.XSection = new()
                            {
                                Shape = XsectType.CIRCULAR
                            };
                            pipe.XSection.G1 = rDiameter;
                            pipe.Points = AssetModule.GISTools.GetVertixPoints(item.Points);
                            // The new conduit is added through AddPipe rather than directly to the
                            // Conduits list.
                            AddPipe(pModelInfo, pipe);
                        }
                    }

                    // The cursor and feature references are cleared at the end of each pipe
                    // iteration.
                    pRowCursor = null; pFeature = null;
                }
            });

            // Saving happens once after all pipes, including pipes that raised validation warnings
            // or were skipped for having too few points.
            AssetService.GetInstance().SaveActiveScenarioData();

            // The result is true even when some pipes were skipped or needed generated junctions
            // or an assumed diameter.
            return true; //success
        }
    }
}
