/*
 * Rebuilds the water model's junction and pipe lists from the pipe layer, and opens, hides, checks
 * and refreshes the twin map display. UpdateModelFromPipeLayerAsync reads each pipe with at least
 * two points and resolves an ID for each end point. It tries the junction layer, then an optional
 * valve layer, then a model junction at the same coordinates, and finally generates an ID. It adds
 * junctions and pipes through the AddJunction and AddPipe helpers, then saves scenario data. The
 * model service's ModelInfo is edited in place. The display methods choose the water or SWMM form
 * by AssetRegInfo.IsWater.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraWaitForm;
using CyneTra.Editor.SWMM;
using Prism.Ioc;
using Prism.Modularity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {

        /// <summary>
        /// Returns false, after showing a message, when the pipe layer, its asset ID field, its
        /// features or the model is missing. Otherwise it edits the shared model in place and
        /// returns true. rDemand is the base demand per new junction, scaled by pipe diameter when
        /// bPropotionalDemand is set. The valve layer arguments are optional, and an empty name
        /// skips the valve lookup entirely.
        /// </summary>
        static public async Task<bool> UpdateModelFromPipeLayerAsync(Raster pRaster, double rDemand = 50, 
                                                                     bool bPropotionalDemand = true,
                                                                     string sSystemValveLayer = "",
                                                                     string sSystemValveIdFld = "")
        {
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            FeatureLayer pActiveAssetLayer = CyneTra.AssetModule.AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find the pipe layer.", CyneTra.Core.Common.MessageCategory.INFORMATION);
                return false;
            }
            int nAssetIDField = await CyneTra.AssetModule.LayerWrapper.FindFieldAsync(pActiveAssetLayer, pRegInfo.GetPipeAssetIDField());
            if (nAssetIDField < 0)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find the pipe asset ID field.", CyneTra.Core.Common.MessageCategory.INFORMATION);
                return false;
            }
            CyneTra.Application.ServiceModule.ShowMsg("Retrieving pipe data...", CyneTra.Core.Common.MessageCategory.INFORMATION);
            // Each RehabAssetInfo carries the pipe's points, diameter, length and asset ID, which
            // drive every later step of the loop.
            List<CyneTra.Core.Rehab.RehabAssetInfo> pAssetList = await CyneTra.AssetModule.AssetModule.GetRehabAssetInfoList(pActiveAssetLayer, nAssetIDField, "", true);
            if (pAssetList == null || pAssetList.Count < 1)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not update digital twin.  Pipe layer is empty.", CyneTra.Core.Common.MessageCategory.INFORMATION);
                return false;
            }
            CyneTra.Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
            {
                CyneTra.Application.ServiceModule.ShowMsg("The digital twin is empty.", CyneTra.Core.Common.MessageCategory.INFORMATION);
                return false;
            }
            // When the model has no patterns, a single pattern with ID "1" and 24 values is added.
            // Pattern 0's ID is then read, so the list is never empty at that point.
            if (pModelInfo.Patterns == null) pModelInfo.Patterns = new List<CyneTra.Core.Water.Pattern>();
            if (pModelInfo.Patterns.Count < 1)
            {
                pModelInfo.Patterns.Add(new CyneTra.Core.Water.Pattern()
                {
                    ID = "1",
                    Values = new float[] { 1.34f, 1.94f, 1.46f, 1.44f, 0.76f, 0.92f, 0.85f, 1.07f, 0.96f, 1.10f, 1.08f, 1.19f,
                                           1.16f, 1.08f, 0.96f, 0.83f, 0.79f, 0.74f, 0.64f, 0.64f, 0.85f, 0.96f, 1.24f, 1.67f }
                });
            }
            String sDefaultPatternID = pModelInfo.Patterns[0].ID;

            // A missing junction layer or ID field leaves nJunctionIDField at -1. The loop then
            // skips junction-layer searches rather than failing.
            FeatureLayer pJunctionLayer = CyneTra.AssetModule.AssetModule.GetAssetLayer((int)CyneTra.Core.Common.WaterAssetType.JUNCTION);
            int nJunctionIDField = -1;
            if (pJunctionLayer != null)
            {
                nJunctionIDField = await CyneTra.AssetModule.LayerWrapper.FindFieldAsync(pJunctionLayer, pRegInfo.LayerMappingInfo((int)CyneTra.Core.Common.WaterAssetType.JUNCTION).IDField);
            }
            FeatureLayer pSystemValveLayer = null;
            int nSystemValveIDField = -1;
            if (!String.IsNullOrEmpty(sSystemValveLayer))
            {
                // The valve layer is found by name in the active map, including layers nested in
                // groups. No active map view leaves it null, which disables the valve lookup.
                pSystemValveLayer = MapView.Active?.Map.FindLayers(sSystemValveLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            }
            if (pSystemValveLayer != null)
            {
                nSystemValveIDField = await CyneTra.AssetModule.LayerWrapper.FindFieldAsync(pSystemValveLayer, sSystemValveIdFld);
            }


            //find the nearest vertex or junction
            double rSearchDist = pRegInfo.EditConnectivityBuffer;
            // A non-positive connectivity buffer is replaced with 0.01, so the buffers built
            // around pipe ends always have some area to intersect.
            if (rSearchDist <= 0) rSearchDist = 0.01;


            // Both lists must exist before the loop, because AddJunction, AddPipe and the
            // coordinate lookups read them without null checks.
            if (pModelInfo.Junctions == null) pModelInfo.Junctions = new List<CyneTra.Core.Water.Junction>();
            if (pModelInfo.Pipes == null) pModelInfo.Pipes = new List<CyneTra.Core.Water.Pipe>();

            // One Random instance is shared across all pipes, so IDs generated for consecutive end
            // points draw from a single sequence.
            Random pRandom = new Random();
            double rRasterWidth = 0, rRasterHeight = 0;
            CyneTra.Application.ServiceModule.ShowMsg("Updating digital twin...", CyneTra.Core.Common.MessageCategory.INFORMATION);
            // The raster reads, layer searches and geometry buffering run inside QueuedTask.Run,
            // as ArcGIS Pro requires for these calls.
            await QueuedTask.Run(async () =>
            {
                if (pRaster != null)
                {
                    // The raster size is read once and passed to every elevation lookup instead of
                    // being fetched per point.
                    rRasterWidth = pRaster.GetWidth();
                    rRasterHeight = pRaster.GetHeight();
                }
               
                foreach (var pAssetInfo in pAssetList)
                {
                    List<MapPoint> pPts = pAssetInfo.Points as List<MapPoint>;
                    // A pipe needs two points to have distinct start and end nodes, so shorter
                    // geometries are skipped without a message.
                    if (pPts.Count < 2) continue;

                    RowCursor pRowCursor = null;
                    Feature pFeature = null;
                    string sFromID = "", sToID = "";

                    MapPoint fromPt = pPts[0];
                    MapPoint toPt = pPts[pPts.Count - 1];

                    // 100 is the elevation used for both ends when no raster is supplied.
                    double rFromElv = 100, rToElv = 100;
                    if (pRaster != null)
                    { 
                        rFromElv = CyneTra.AssetModule.GISTools.GetPointElevation(pRaster, fromPt, rRasterWidth, rRasterHeight, 0);
                        rToElv = CyneTra.AssetModule.GISTools.GetPointElevation(pRaster, toPt, rRasterWidth, rRasterHeight, 0);
                    }

                    Geometry pFromBuffer = ArcGIS.Core.Geometry.GeometryEngine.Instance.Buffer(fromPt, rSearchDist);                    
                    Geometry pToBuffer = ArcGIS.Core.Geometry.GeometryEngine.Instance.Buffer(toPt, rSearchDist);
                    double rDmd = rDemand;
                    // Example: rDemand 50 and diameter 8 give 50 * 8 / 6 = 66.67, rounded to 66.7.
                    // A diameter of 6 gives exactly 50. A zero or negative diameter keeps the
                    // plain 50, the same value the later default of 6 would produce.
                    if (bPropotionalDemand && pAssetInfo.Diameter > 0)
                    {
                        rDmd = rDemand * pAssetInfo.Diameter / 6;
                    }
                    rDmd = Math.Round(rDmd, 1);
                    // The junction layer is searched only when it and its ID field were found.
                    // Without them each pipe end is resolved by the steps that follow.
                    {
                        // Only the first feature the cursor returns is used, so with overlapping
                        // junctions inside the buffer the result depends on search order.
                        pRowCursor = pJunctionLayer != null && nJunctionIDField > -1 ? await CyneTra.AssetModule.LayerWrapper.Search(pJunctionLayer, pFromBuffer, SpatialRelationship.Intersects) : null;
                        if (pRowCursor != null)
                        {
                            if (pRowCursor.MoveNext())
                            {
                                pFeature = (Feature)pRowCursor.Current;
                                // The ID is cast directly to string, so the junction ID field must
                                // hold text values.
                                sFromID = (string)pFeature[nJunctionIDField];
                                if (!String.IsNullOrEmpty(sFromID))
                                {
                                    //create a new junction
                                    AddJunction(pModelInfo, fromPt, sFromID, rFromElv, rDmd);
                                }
                            }
                        }
                        //if couldn't find ID from junction, fromID may be in valve layer
                        if (String.IsNullOrEmpty(sFromID) && pSystemValveLayer != null && nSystemValveIDField > -1)
                        {
                            // The previous cursor is disposed before being replaced, so only one
                            // cursor is open per step.
                            pRowCursor?.Dispose();
                            pRowCursor = await CyneTra.AssetModule.LayerWrapper.Search(pSystemValveLayer, pFromBuffer, SpatialRelationship.Intersects);
                            if (pRowCursor != null)
                            {
                                if (pRowCursor.MoveNext())
                                {
                                    pFeature = (Feature)pRowCursor.Current;
                                    sFromID = (string)pFeature[nSystemValveIDField];
                                    if (!String.IsNullOrEmpty(sFromID))
                                    {
                                        //create a new junction
                                        AddJunction(pModelInfo, fromPt, sFromID, rFromElv, 0);
                                    }
                                }
                            }
                        }
                        //if still couldn't find a junction, will create a new one with an ID  
                        if (String.IsNullOrEmpty(sFromID)) 
                        {
                            //check if there is already a junction point there
                            var fromJct = pModelInfo.Junctions.FirstOrDefault(p => p.X == fromPt.X && p.Y == fromPt.Y);
                            // An exact coordinate match reuses a junction generated for an earlier
                            // pipe, so two pipes with an unmatched shared end still connect. No
                            // new junction or message is produced in that case.
                            if (fromJct != null) sFromID = fromJct.AssetId;
                        }
                        if (String.IsNullOrEmpty(sFromID))
                        {
                            // Draws "JCT" plus a number below 1000000, retrying until no model
                            // junction already has that ID. For example, JCT42 is redrawn if it
                            // already exists.
                            do { sFromID = "JCT" + pRandom.Next(1000000); }
                            while (pModelInfo.Junctions.Any(p => p.AssetId == sFromID));
                            AddJunction(pModelInfo, fromPt, sFromID, rFromElv, rDmd);
                            // The validation message records the pipe's asset ID and the
                            // FromNodeId field, so the generated node can be traced back to its
                            // pipe.
                            CyneTra.Core.Info.MsgInfo pMsgInfo = new CyneTra.Core.Info.MsgInfo();
                            pMsgInfo.IsValidation = true;
                            pMsgInfo.ValidationCategory = "Asset";
                            pMsgInfo.Table = "Pipe";
                            pMsgInfo.WarningLevel = "1";
                            pMsgInfo.AssetID = pAssetInfo.AssetID;
                            pMsgInfo.Field = "FromNodeId";
                            pMsgInfo.Description = "Could not find starting node ID. A new junction has been inserted.";
                            CyneTra.Application.ServiceModule.ShowMsg(pMsgInfo);
                        }

                        //now for end node
                        pRowCursor?.Dispose();
                        pRowCursor = pJunctionLayer != null && nJunctionIDField > -1 ? await CyneTra.AssetModule.LayerWrapper.Search(pJunctionLayer, pToBuffer, SpatialRelationship.Intersects) : null;
                        if (pRowCursor != null)
                        {
                            if (pRowCursor.MoveNext())
                            {
                                pFeature = (Feature)pRowCursor.Current;
                                sToID = (string)pFeature[nJunctionIDField];
                                if (!String.IsNullOrEmpty(sToID))
                                {
                                    //create a new junction
                                    AddJunction(pModelInfo, toPt, sToID, rToElv, rDmd);
                                }
                            }
                        }
                        //if couldn't find ID from junction, toID may be in valve layer
                        if (String.IsNullOrEmpty(sToID) && pSystemValveLayer != null && nSystemValveIDField > -1)
                        {
                            pRowCursor?.Dispose();
                            pRowCursor = await CyneTra.AssetModule.LayerWrapper.Search(pSystemValveLayer, pToBuffer, SpatialRelationship.Intersects);
                            if (pRowCursor != null)
                            {
                                if (pRowCursor.MoveNext())
                                {
                                    pFeature = (Feature)pRowCursor.Current;
                                    sToID = (string)pFeature[nSystemValveIDField];
                                    if (!String.IsNullOrEmpty(sToID))
                                    {
                                        //create a new junction
                                        AddJunction(pModelInfo, toPt, sToID, rToElv, 0);
                                    }
                                }
                            }
                        }
                        //if still couldn't find a junction, will create a new one with an ID  
                        if (String.IsNullOrEmpty(sToID))
                        {
                            //check if there is already a junction point there
                            var toJct = pModelInfo.Junctions.FirstOrDefault(p => p.X == toPt.X && p.Y == toPt.Y);
                            // A junction just generated for this pipe's start can match here when
                            // both ends share coordinates.
                            if (toJct != null) sToID = toJct.AssetId;
                        }
                        if (String.IsNullOrEmpty(sToID))
                        {
                            do { sToID = "JCT" + pRandom.Next(1000000); }
                            while (pModelInfo.Junctions.Any(p => p.AssetId == sToID));
                            AddJunction(pModelInfo, toPt, sToID, rToElv, rDmd);
                            CyneTra.Core.Info.MsgInfo pMsgInfo = new CyneTra.Core.Info.MsgInfo();
                            pMsgInfo.IsValidation = true;
                            pMsgInfo.ValidationCategory = "Asset";
                            pMsgInfo.Table = "Pipe";
                            pMsgInfo.WarningLevel = "1";
                            pMsgInfo.AssetID = pAssetInfo.AssetID;
                            pMsgInfo.Field = "ToNodeId";
                            pMsgInfo.Description = "Could not find end node ID. A new junction has been inserted.";
                            CyneTra.Application.ServiceModule.ShowMsg(pMsgInfo);
                        }

                        double rDiameter = pAssetInfo.Diameter;
                        // Any non-positive diameter is stored as 6, and a validation message names
                        // the pipe and the Diameter field.
                        if (rDiameter <= 0)
                        {
                            rDiameter = 6;
                            CyneTra.Core.Info.MsgInfo pMsgInfo = new CyneTra.Core.Info.MsgInfo();
                            pMsgInfo.IsValidation = true;
                            pMsgInfo.ValidationCategory = "Asset";
                            pMsgInfo.Table = "Pipe";
                            pMsgInfo.WarningLevel = "1";
                            pMsgInfo.AssetID = pAssetInfo.AssetID;
                            pMsgInfo.Field = "Diameter";
                            pMsgInfo.Description = "This pipe has invalid diameter. Value 6 is assumed.";
                            CyneTra.Application.ServiceModule.ShowMsg(pMsgInfo);
                        }
                        string sPipeID = pAssetInfo.AssetID;
                        // An existing pipe with the same asset ID is updated in place. Its nodes,
                        // length, diameter and vertices are replaced, while its roughness, minor
                        // loss and status are kept.
                        var pPipe = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                        if (pPipe != null)
                        {
                            pPipe.FromNodeId = sFromID;
                            pPipe.ToNodeId = sToID;
                            // Length is rounded to two decimals before being stored as a float.
                            // For example, 123.456 becomes 123.46.
                            pPipe.Length = (float)Math.Round(pAssetInfo.Length, 2);
                            pPipe.Diameter = (float)rDiameter;
                            pPipe.Points = CyneTra.AssetModule.GISTools.GetVertixPoints(pAssetInfo.Points as List<MapPoint>);
                        }
                        else
                        {
                            // New pipes get roughness 120, minor loss 0 and an open status.
                            CyneTra.Core.Water.Pipe pipe = new CyneTra.Core.Water.Pipe()
                            {
                                AssetId = sPipeID,
                                FromNodeId = sFromID,
                                ToNodeId = sToID,
                                Length = (float)Math.Round(pAssetInfo.Length, 2),
                                Diameter = (float)rDiameter,
                                Roughness = 120,
                                MinorLoss = 0,
                                InitialStatus = CyneTra.Core.Common.LinkStatus.OPEN//default
                            };
                            pipe.Points = CyneTra.AssetModule.GISTools.GetVertixPoints(pAssetInfo.Points as List<MapPoint>);
                            // The lookup above already found no pipe with this ID, so AddPipe
                            // appends here.
                            AddPipe(pModelInfo, pipe);
                        }
                    }
                    // Disposing at the end of each pipe releases the last cursor opened for its
                    // end node before the next pipe starts.
                    pRowCursor?.Dispose();
                    pRowCursor = null;
                    pFeature = null;
                }

            });

            // Scenario data is saved only after the queued work finishes, so every pipe's changes
            // are included.
            CyneTra.Application.AssetService.GetInstance().SaveActiveScenarioData();
            return true;

        }
    

        /// <summary>
        /// Replaces a pipe with the same AssetId at its existing index, keeping list order, or
        /// appends it otherwise. Always returns true.
        /// </summary>
        static bool AddPipe(CyneTra.Core.Water.WaterModelInfo pModelInfo, CyneTra.Core.Water.Pipe pPipe)
        {            
            var exist = pModelInfo.Pipes.FirstOrDefault(p=>p.AssetId == pPipe.AssetId);
            if (exist != null)
            {
                pModelInfo.Pipes[pModelInfo.Pipes.IndexOf(exist)] = pPipe;
                return true;
            }
            pModelInfo.Pipes.Add(pPipe);
            return true;
        }

        /// <summary>
        /// Conduit counterpart of the water AddPipe, with the same replace-at-index or append rule
        /// applied to Conduits.
        /// </summary>
        static bool AddPipe(CyneTra.Core.SWMM.SWMMModelInfo pModelInfo, CyneTra.Core.SWMM.Conduit pPipe)
        {
            var exist = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == pPipe.AssetId);
            if (exist != null)
            {
                pModelInfo.Conduits[pModelInfo.Conduits.IndexOf(exist)] = pPipe;
                return true;
            }
            pModelInfo.Conduits.Add(pPipe);
            return true;
        }

        /// <summary>
        /// Adds a junction only when no junction with the same ID exists. An existing one is left
        /// untouched even if its elevation or demand differ. Elevation and demand are narrowed to
        /// float. Always returns true.
        /// </summary>
        static bool AddJunction(CyneTra.Core.Water.WaterModelInfo pModelInfo, MapPoint pPt, string sID, double rElevation, double rDemand)
        {
            var pJct = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sID);
            if (pJct != null)
            {
                //we could update the junction, but let's not yet.
                return true;
            }
            pJct = new CyneTra.Core.Water.Junction()
            {
                AssetId = sID,
                Elevation = (float)rElevation,
                BaseDemand = (float)rDemand,
                X = pPt.X,
                Y = pPt.Y
            };
            pModelInfo.Junctions.Add(pJct);

            return true;
        }

        /// <summary>
        /// SWMM version that sets maximum depth, which defaults to 10.0, and optional inflows
        /// instead of a base demand. Duplicates by ID are ignored as in the water version.
        /// </summary>
        static bool AddJunction(CyneTra.Core.SWMM.SWMMModelInfo pModelInfo, MapPoint pPt, string sID, double rElevation, Inflow pInflows = null, double rMaxDepth = 10.0)
        {
            var pJct = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sID);
            if (pJct != null)
            {
                //we could update the junction, but let's not yet.
                return true;
            }
            pJct = new CyneTra.Core.SWMM.Junction()
            {
                AssetId = sID,
                Elevation = (float)rElevation,
                X = pPt.X,
                Y = pPt.Y,
                DepthMax = rMaxDepth,                
                Inflows = pInflows   
            };
            pModelInfo.Junctions.Add(pJct);

            return true;
        }

        /// <summary>
        /// Opens the map creation form for the active time step as a modal dialog, picking the
        /// water or SWMM form. The form is shown only when its Init succeeds.
        /// </summary>
        static public void LuanchMapDisplay()
        {
            if (CyneTra.Application.AssetService.GetInstance() == null) return;
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            // Both branches pass this time step to Init.
            int nTimeStep = CyneTra.AssetModule.ModelWrapper.GetActiveTimeStep();
            if (pRegInfo.IsWater())
            {
                frmCreateMap wfrm = new frmCreateMap();
                if (wfrm.Init(nTimeStep))
                {
                    wfrm.ShowDialog();
                }
            }
            else
            {
                SWMM.frmSWMMCreateMap pfrm = new SWMM.frmSWMMCreateMap();
                if (pfrm.Init(nTimeStep))
                {
                    pfrm.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Opens the form modelessly and returns it, or null when the services, registration info
        /// or Init are unavailable.
        /// </summary>
        static public Form OpenDigitalTwinMapDisplay()
        {
            return OpenDigitalTwinMapDisplayCore(false, null);
        }

        /// <summary>
        /// Modal variant. The caller gets the form through onShown, since the form is returned only
        /// after the dialog closes and that return value is discarded here.
        /// </summary>
        static public void OpenDigitalTwinMapDisplayModal(Action<Form> onShown)
        {
            OpenDigitalTwinMapDisplayCore(true, onShown);
        }

        /// <summary>
        /// Shared body for both openers. With showModal the call blocks in ShowDialog until the
        /// form closes; otherwise it shows the form, raises it and returns at once.
        /// </summary>
        static Form OpenDigitalTwinMapDisplayCore(bool showModal, Action<Form> onShown)
        {
            if (CyneTra.Application.AssetService.GetInstance() == null) return null;
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;
            int nTimeStep = CyneTra.AssetModule.ModelWrapper.GetActiveTimeStep();

            if (pRegInfo.IsWater())
            {
                frmCreateMap wfrm = new frmCreateMap();
                if (!wfrm.Init(nTimeStep)) return null;
                // onShown runs after Init succeeds and before the form is displayed, so a handler
                // is in place before the dialog blocks.
                onShown?.Invoke(wfrm); // attach handlers before blocking ShowDialog
                if (showModal)
                    wfrm.ShowDialog();
                else
                {
                    wfrm.Show();
                    wfrm.BringToFront();
                }
                return wfrm;
            }
            else
            {
                SWMM.frmSWMMCreateMap sfrm = new SWMM.frmSWMMCreateMap();
                if (!sfrm.Init(nTimeStep)) return null;
                onShown?.Invoke(sfrm); // attach handlers before blocking ShowDialog
                if (showModal)
                    sfrm.ShowDialog();
                else
                {
                    sfrm.Show();
                    sfrm.BringToFront();
                }
                return sfrm;
            }
        }

        /// <summary>
        /// Hides the "Twin Display" group layer in the active map, if one exists. Without an active
        /// map or that group it does nothing.
        /// </summary>
        static async public Task HideDigitalTwinMapDisplay()
        {
            Map pMap = null;
            if (MapView.Active != null) pMap = MapView.Active.Map;
            if (pMap == null) return;
            GroupLayer grouplayer = pMap.FindLayers("Twin Display", true).OfType<GroupLayer>().FirstOrDefault();
            if (grouplayer != null)
            {
                await QueuedTask.Run(() =>
                {
                    // Changing layer visibility must run on the ArcGIS Pro queued thread, hence
                    // QueuedTask.Run.
                    grouplayer.SetVisibility(false);
                });

            }
        }

        /// <summary>
        /// Returns true when any "&lt;layer name&gt; Output" feature layer for the current asset
        /// type is visible.
        /// </summary>
        static public bool HasMapDisplayLayer(bool bCheckGroupLayer = false)
        {
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;
            
            // When asked to, a hidden "Twin Display" group makes the result false. If the group is
            // absent, the check continues to the output layers.
            if (bCheckGroupLayer)
            {
                if (MapView.Active == null) return false;
                GroupLayer grouplayer = MapView.Active.Map.FindLayers("Twin Display", true).OfType<GroupLayer>().FirstOrDefault();
                if (grouplayer != null)
                {
                    if (!grouplayer.IsVisible) return false;
                }

            }

            if (pRegInfo.IsWater())
            {
                // Walks the water asset types from JUNCTION up to PIPE in enum order and stops at
                // the first visible output layer.
                for (CyneTra.Core.Common.WaterAssetType type = CyneTra.Core.Common.WaterAssetType.JUNCTION; type <= CyneTra.Core.Common.WaterAssetType.PIPE; type++)
                {
                    String sLayerName = pRegInfo.LayerMappingInfo((int)type).LayerName + " Output";
                    FeatureLayer pLayer = CyneTra.AssetModule.LayerWrapper.GetFeatureLayer(sLayerName);
                    if (pLayer != null)
                    {
                        if (pLayer.IsVisible) return true;
                    }
                }
            }
            else
            {
                // The loop covers sewer types from DIRECT_RAIN_AREA (the subcatchment) down to
                // JUNCTION inclusive and has the same dependence on enum order.
                for (CyneTra.Core.Common.SewerAssetType type = CyneTra.Core.Common.SewerAssetType.DIRECT_RAIN_AREA; type >= CyneTra.Core.Common.SewerAssetType.JUNCTION; type--)
                {
                    String sLayerName = pRegInfo.LayerMappingInfo((int)type).LayerName + " Output";
                    FeatureLayer pLayer = CyneTra.AssetModule.LayerWrapper.GetFeatureLayer(sLayerName);
                    if (pLayer != null)
                    {
                        if (pLayer.IsVisible) return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the digital twin renderer only when an active map, registration info, display
        /// settings and a visible output layer all exist.
        /// </summary>
        static public void RefreshColorMap(bool bCheckGroupLayer = false)
        {
            if (MapView.Active == null) return;
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            CyneTra.Core.Info.MapDisplayInfo pRendererInfo = pRegInfo.MapDisplayInfo;
            if (pRendererInfo == null) return;
            if (!HasMapDisplayLayer(bCheckGroupLayer)) return;
            // The wait cursor covers the synchronous renderer rebuild. RedrawAsync is not awaited,
            // so the default cursor returns before the redraw finishes.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            CyneTra.AssetModule.MapDisplayUtl.CreateDigitalTwinMapDisplay(pRendererInfo, false, false);
            MapView.Active.RedrawAsync(true);
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

        }
    }
}
