/*
 * Builds or refreshes the water digital-twin model from the mapped GIS pipe layer, and opens,
 * hides and refreshes the forms and layers that display its results.
 * UpdateModelFromNetworkPipeLayerAsync reads the pipe assets from the layer and resolves each pipe
 * end to a node ID. It tries the junction layer, then an optional system-valve layer, then
 * existing model junctions, and finally generates an ID. It then adds or updates junctions and
 * pipes in the shared model held by ModelService and saves the active scenario. The AddPipe and
 * AddJunction overloads keep asset IDs unique in the water and SWMM models. The display methods
 * pick the water or SWMM map form from the registration settings, and look for output layers named
 * after the mapped layers plus " Output" and for the "Twin Display" group layer.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Editor.SWMM;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using Prism.Modularity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        /// <summary>
        /// Returns false without touching the model when there is no active map view, no mapped or
        /// findable pipe layer or ID field, no pipe assets, or no model; otherwise it returns true
        /// after saving. rDemand is the base demand given to junctions taken from the junction
        /// layer or generated. When bPropotionalDemand is set, that demand is scaled by pipe
        /// diameter. The system valve layer and its ID field are optional and are only used when
        /// both resolve.
        /// </summary>
        public static async Task<bool> UpdateModelFromNetworkPipeLayerAsync(Raster pRaster, double rDemand = 50.0, bool bPropotionalDemand = true, string sSystemValveLayer = "", string sSystemValveIdFld = "")
        {
            if (MapView.Active == null)
                return false;

            // Import settings are created when absent so the LayerMappingInfo lookups below have
            // an object to read; the new instance is stored on the shared registration info.
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            if (regInfo.NetworkImportSettings == null)
                regInfo.NetworkImportSettings = new NetworkImportSettings();

            NetworkImportSettings pImportSettings = regInfo.NetworkImportSettings;
            // These asset type codes index LayerMappingInfo to get the pipe and junction layer
            // names and ID fields.
            int nPipeAssetType = regInfo.GetPipeAssetType();
            int nJunctionAssetType = regInfo.GetJunctionAssetType();

            //Get pipe layer
            string sPipeLayer = pImportSettings.LayerMappingInfo[nPipeAssetType].LayerName;
            if (string.IsNullOrEmpty(sPipeLayer))
            {
                ServiceModule.ShowMsg("Please select a GIS pipe layer.", MessageCategory.Error);
                return false;
            }

            // The second argument makes FindLayers search inside group layers as well; when
            // several feature layers share the name, the first one is used.
            FeatureLayer pGISPipeLayer = MapView.Active.Map.FindLayers(sPipeLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (pGISPipeLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Error);
                return false;
            }

            // A negative index means the mapped ID field is not on the layer.
            int nAssetIDField = await LayerWrapper.FindFieldAsync(pGISPipeLayer, pImportSettings.LayerMappingInfo[nPipeAssetType].IDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the GIS pipe ID field.", MessageCategory.Error);
                return false;
            }

            //Read pipe data
            ServiceModule.ShowMsg("Retrieving pipe data...", MessageCategory.Error);
            // Each returned asset supplies the point list, diameter, length and asset ID used
            // below; an empty or null list ends the update before the model is changed.
            List<RehabAssetInfo> pAssetList = await AssetModule.AssetModule.GetRehabAssetInfoList(pGISPipeLayer, nAssetIDField, "", true, true);
            if (pAssetList == null || pAssetList.Count < 1)
            {
                ServiceModule.ShowMsg("Could not update digital twin.  Pipe layer is empty.", MessageCategory.Error);
                return false;
            }

            // Pipes and junctions are written into this shared model instance, so without it there
            // is nothing to update.
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("The digital twin is empty.", MessageCategory.Error);
                return false;
            }

            if (pModelInfo.Patterns == null)
                pModelInfo.Patterns = new List<Pattern>();

            // An empty pattern list gets one default pattern with ID "1"; an existing pattern list
            // is left as it is.
            if (pModelInfo.Patterns.Count < 1)
            {
                pModelInfo.Patterns.Add(
                    new Pattern { ID = "1", Values = new float[] { 1.34f, 1.94f, 1.46f, 1.44f, 0.76f, 0.92f, 0.85f, 1.07f, 0.96f, 1.1f, 1.08f, 1.19f, 1.16f, 1.08f, 0.96f, 0.83f, 0.79f, 0.74f, 0.64f, 0.64f, 0.85f, 0.96f, 1.24f, 1.67f } });
            }

            string sDefaultPatternID = pModelInfo.Patterns[0].ID;


            // The junction layer is optional: a missing name, layer or field leaves
            // nJunctionIDField at -1. The per-pipe block inside the loop is then skipped for every
            // pipe, so no pipe or junction is added.
            string sJunctionLayer = pImportSettings.LayerMappingInfo[nJunctionAssetType].LayerName;
            FeatureLayer pGISJunctionLayer = null;
            int nJunctionIDField = -1;
            if (!string.IsNullOrEmpty(sJunctionLayer))
            {
                pGISJunctionLayer = MapView.Active.Map.FindLayers(sJunctionLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                if (pGISJunctionLayer != null)
                {
                    nJunctionIDField = await LayerWrapper.FindFieldAsync(pGISJunctionLayer, pImportSettings.LayerMappingInfo[nJunctionAssetType].IDField);
                }
            }

            // System valves are only searched later when the layer is found and its ID field index
            // is not negative.
            FeatureLayer pSystemValveLayer = null;
            int nSystemValveIDField = -1;
            if (!string.IsNullOrEmpty(sSystemValveLayer))
            {
                pSystemValveLayer = MapView.Active.Map.FindLayers(sSystemValveLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            }

            if (pSystemValveLayer != null)
            {
                nSystemValveIDField = await LayerWrapper.FindFieldAsync(pSystemValveLayer, sSystemValveIdFld);
            }

            //Junction layer selection is used to search the pipe ends
            double rSearchDist = regInfo.EditConnectivityBuffer;
            // A zero or negative connectivity buffer is replaced by 0.01 so each end-point search
            // uses a positive buffer distance.
            if (rSearchDist <= 0)
                rSearchDist = 0.01;
            // Null lists are replaced so the lookups and the AddJunction and AddPipe calls in the
            // loop have lists to work on.
            if (pModelInfo.Junctions == null)
                pModelInfo.Junctions = new List<CyneTra.Core.Water.Junction>();
            if (pModelInfo.Pipes == null)
                pModelInfo.Pipes = new List<Pipe>();

            // One generator is shared by all pipes to draw candidate IDs for generated junctions.
            Random pRandom = new Random();

            // These are captured by the lambda and set once inside the queued task; both stay 0
            // when no raster is given.
            double rRasterWidth = 0;
            double rRasterHeight = 0;

            ServiceModule.ShowMsg("Updating digital twin...", MessageCategory.Error);
            // QueuedTask.Run executes the loop on ArcGIS Pro's queued worker thread, where the
            // raster, geometry and cursor calls are made. It is awaited, so saving happens only
            // after every pipe has been processed.
            await QueuedTask.Run(async () =>
            {
                if (pRaster != null)
                {
                    rRasterWidth = pRaster.GetWidth();
                    rRasterHeight = pRaster.GetHeight();
                }

                foreach (var item in pAssetList)
                {
                    // The cast requires Points to hold a List<MapPoint>; the first and last points
                    // become the pipe's from and to ends.
                    List<MapPoint> pPts = (List<MapPoint>)item.Points;
                    // A pipe needs two points to have distinct ends; shorter point lists are
                    // skipped without a message.
                    if (pPts.Count < 2)
                        continue;
                    RowCursor pRowCursor = null;
                    Feature pFeature = null;
                    string sFromID = "";
                    string sToID = "";
                    MapPoint fromPt = pPts.First();
                    MapPoint toPt = pPts.Last();

                    // Without a raster, every node gets elevation 100.0.
                    double rFromElv = 100.0;
                    double rToElv = 100.0;
                    if (pRaster != null)
                    {
                        rFromElv = GISTools.GetPointElevation(pRaster, fromPt, rRasterWidth, rRasterHeight);
                        rToElv = GISTools.GetPointElevation(pRaster, toPt, rRasterWidth, rRasterHeight);
                    }

                    // Each end matches any feature intersecting a buffer of rSearchDist around it,
                    // so ends within that distance of a junction or valve snap to that feature's
                    // ID.
                    Geometry pFromBuffer = GeometryEngine.Instance.Buffer(fromPt, rSearchDist);
                    Geometry pToBuffer = GeometryEngine.Instance.Buffer(toPt, rSearchDist);
                    double rDmd = rDemand;
                    // Example: rDemand 50 with diameter 8 gives 50 * 8 / 6 = 66.67, rounded to
                    // 66.7. A zero or negative diameter keeps 50. The same value applies to both
                    // ends of the pipe.
                    if (bPropotionalDemand && item.Diameter > 0)
                    {
                        rDmd = rDemand * item.Diameter / 6.0;
                    }

                    rDmd = Math.Round(rDmd, 1);

                    //Connect to a junction
                    if (pGISJunctionLayer != null && nJunctionIDField > -1)
                    {
                        // End nodes are resolved in order: junction layer, system valve layer, an
                        // existing model junction at exactly the same X and Y, then a generated
                        // ID. Each later step runs only while the ID is still empty.
                        pRowCursor = await LayerWrapper.Search(pGISJunctionLayer, pFromBuffer, SpatialRelationship.Intersects);
                        if (pRowCursor != null)
                        {
                            // Only the first intersecting feature is used. A null ID value casts
                            // to a null string, which lets the valve and coordinate lookups run
                            // next.
                            if (pRowCursor.MoveNext())
                            {
                                pFeature = (Feature)pRowCursor.Current;
                                sFromID = (string)pFeature[nJunctionIDField];
                                if (!string.IsNullOrEmpty(sFromID))
                                {
                                    // AddJunction ignores an ID already in the model, so a node
                                    // shared by several pipes keeps the elevation and demand of
                                    // the first pipe that added it.
                                    AddJunction(pModelInfo, fromPt, sFromID, rFromElv, rDmd);
                                }
                            }
                        }

                        // Valves are only consulted when the junction layer gave no ID for this
                        // end.
                        if (string.IsNullOrEmpty(sFromID) && pSystemValveLayer != null && nSystemValveIDField > -1)
                        {
                            //Search for a system valve as the first point
                            pRowCursor = await LayerWrapper.Search(pSystemValveLayer, pFromBuffer, SpatialRelationship.Intersects);
                            if (pRowCursor != null)
                            {
                                if (pRowCursor.MoveNext())
                                {
                                    pFeature = (Feature)pRowCursor.Current;
                                    sFromID = (string)pFeature[nSystemValveIDField];
                                    if (!string.IsNullOrEmpty(sFromID))
                                    {
                                        // Nodes taken from the valve layer are added with zero
                                        // demand.
                                        AddJunction(pModelInfo, fromPt, sFromID, rFromElv, 0);
                                    }
                                }
                            }
                        }

                        if (string.IsNullOrEmpty(sFromID))
                        {
                            //Check the existing junctions
                            CyneTra.Core.Water.Junction fromJct = pModelInfo.Junctions.FirstOrDefault(p => p.X == fromPt.X && p.Y == fromPt.Y);
                            if (fromJct != null)
                                sFromID = fromJct.AssetId;

                        }

                        // A random ID, "JCT" plus a number from 0 to 999999, is drawn until no
                        // model junction has it. The node is then added with the pipe's demand,
                        // and a level-1 validation message names the pipe and the FromNodeId
                        // field.
                        if (string.IsNullOrEmpty(sFromID))
                        {
                            //Did not find the asset at this location.
                            //Add a new node
                            do
                                sFromID = "JCT" + pRandom.Next(1000000);
                            while (pModelInfo.Junctions.Any(p => p.AssetId == sFromID));
                            AddJunction(pModelInfo, fromPt, sFromID, rFromElv, rDmd);
                            MsgInfo pMsgInfo = new MsgInfo();
                            pMsgInfo.IsValidation = true;
                            pMsgInfo.ValidationCategory = "Asset";
                            pMsgInfo.Table = "Pipe";
                            pMsgInfo.WarningLevel = "1";
                            pMsgInfo.AssetID = item.AssetID;
                            pMsgInfo.Field = "FromNodeId";
                            pMsgInfo.Description = "Could not find starting node ID. A new junction has been inserted.";
                            ServiceModule.ShowMsg(pMsgInfo);
                        }

                        // The to end repeats the same four-step lookup with the to buffer, the to
                        // elevation and ToNodeId as the message field.
                        pRowCursor = await LayerWrapper.Search(pGISJunctionLayer, pToBuffer, SpatialRelationship.Intersects);
                        if (pRowCursor != null)
                        {
                            if (pRowCursor.MoveNext())
                            {
                                pFeature = (Feature)pRowCursor.Current;
                                sToID = (string)pFeature[nJunctionIDField];
                                if (!string.IsNullOrEmpty(sToID))
                                {
                                    AddJunction(pModelInfo, toPt, sToID, rToElv, rDmd);
                                }
                            }
                        }

                        if (string.IsNullOrEmpty(sToID) && pSystemValveLayer != null && nSystemValveIDField > -1)
                        {
                            //Search for a system valve as the end point
                            pRowCursor = await LayerWrapper.Search(pSystemValveLayer, pToBuffer, SpatialRelationship.Intersects);
                            if (pRowCursor != null)
                            {
                                if (pRowCursor.MoveNext())
                                {
                                    pFeature = (Feature)pRowCursor.Current;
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
                            //Check the existing junctions
                            CyneTra.Core.Water.Junction toJct = pModelInfo.Junctions.FirstOrDefault(p => p.X == toPt.X && p.Y == toPt.Y);
                            if (toJct != null)
                                sToID = toJct.AssetId;
                        }

                        if (string.IsNullOrEmpty(sToID))
                        {
                            //Did not find the asset at this location.
                            //Add a new node
                            do
                                sToID = "JCT" + pRandom.Next(1000000);
                            while (pModelInfo.Junctions.Any(p => p.AssetId == sToID));
                            AddJunction(pModelInfo, toPt, sToID, rToElv, rDmd);
                            MsgInfo pMsgInfo = new MsgInfo();
                            pMsgInfo.IsValidation = true;
                            pMsgInfo.ValidationCategory = "Asset";
                            pMsgInfo.Table = "Pipe";
                            pMsgInfo.WarningLevel = "1";
                            pMsgInfo.AssetID = item.AssetID;
                            pMsgInfo.Field = "ToNodeId";
                            pMsgInfo.Description = "Could not find end node ID. A new junction has been inserted.";
                            ServiceModule.ShowMsg(pMsgInfo);
                        }


                        //Create a new pipe
                        double rDiameter = item.Diameter;
                        // A zero or negative diameter is set to 6 for the pipe and reported. The
                        // demand above was already computed with the unscaled rDemand in that
                        // case.
                        if (rDiameter <= 0)
                        {
                            rDiameter = 6;
                            MsgInfo pPipeMsgInfo = new MsgInfo();
                            pPipeMsgInfo.IsValidation = true;
                            pPipeMsgInfo.ValidationCategory = "Asset";
                            pPipeMsgInfo.Table = "Pipe";
                            pPipeMsgInfo.WarningLevel = "1";
                            pPipeMsgInfo.AssetID = item.AssetID;
                            pPipeMsgInfo.Field = "Diameter";
                            pPipeMsgInfo.Description = "This pipe has invalid diameter. Value 6 is assumed.";
                            ServiceModule.ShowMsg(pPipeMsgInfo);
                        }

                        string sPipeID = item.AssetID;
                        // An existing pipe with the same asset ID keeps its other properties. Only
                        // its end node IDs, length (rounded to two decimals), diameter and
                        // vertices are refreshed.
                        Pipe pPipe = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == item.AssetID);
                        if (pPipe != null)
                        {
                            pPipe.FromNodeId = sFromID;
                            pPipe.ToNodeId = sToID;
                            pPipe.Length = (float)Math.Round(item.Length, 2);
                            pPipe.Diameter = (float)rDiameter;
                            pPipe.Points = GISTools.GetVertixPoints((List<MapPoint>)item.Points);
                        }
                        else
                        {
                            // New pipes get roughness 120, no minor loss and open status.
                            Pipe pipe = new Pipe()
                            {
                                AssetId = sPipeID,
                                FromNodeId = sFromID,
                                ToNodeId = sToID,
                                Length = (float)Math.Round(item.Length, 2),
                                Diameter = (float)rDiameter,
                                Roughness = 120,
                                MinorLoss = 0,
                                InitialStatus = LinkStatus.Open
                            };
                            pipe.Points = GISTools.GetVertixPoints((List<MapPoint>)item.Points);

                            // No pipe with this ID exists at this point, so AddPipe appends it.
                            AddPipe(pModelInfo, pipe);
                        }
                    }

                    pRowCursor = null;
                    pFeature = null;

                }
            });

            //Save the data
            AssetService.GetInstance().SaveActiveScenarioData();
            // True means the loop finished and SaveActiveScenarioData was called; individual pipes
            // may still have been skipped or given generated nodes.
            return true;
        }

        /// <summary>
        /// Replaces an existing pipe with the same AssetId at its current list position, so list
        /// order and count are kept; otherwise it appends. It returns true in both cases.
        /// </summary>
        private static bool AddPipe(WaterModelInfo pModelInfo, Pipe pPipe)
        {
            Pipe pExistPipe = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == pPipe.AssetId);
            if (pExistPipe != null)
            {
                //Replace the pipe with new pipe
                int nIndex = pModelInfo.Pipes.IndexOf(pExistPipe);
                pModelInfo.Pipes[nIndex] = pPipe;
                return true;
            }

            pModelInfo.Pipes.Add(pPipe);
            return true;
        }

        /// <summary>
        /// Applies the same replace-or-append rule to SWMM conduits keyed by AssetId, and returns
        /// true in both cases.
        /// </summary>
        private static bool AddPipe(CyneTra.Core.SWMM.SWMMModelInfo pModelInfo, CyneTra.Core.SWMM.Conduit pPipe)
        {
            Conduit pExistPipe = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == pPipe.AssetId);
            if (pExistPipe != null)
            {
                //Replace the pipe with new pipe
                int nIndex = pModelInfo.Conduits.IndexOf(pExistPipe);
                pModelInfo.Conduits[nIndex] = pPipe;
                return true;
            }

            pModelInfo.Conduits.Add(pPipe);
            return true;
        }


        /// <summary>
        /// Adds a water junction only when no junction has this ID. An existing junction keeps its
        /// elevation, demand and coordinates, and the call still returns true.
        /// </summary>
        private static bool AddJunction(WaterModelInfo pModelInfo, MapPoint pPt, string sID, double rElevation, double rDemand)
        {
            CyneTra.Core.Water.Junction pJunc = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sID);
            if (pJunc != null)
            {
                //exist junction will not be overwritten
                return true;
            }

            //Add a new one
            pJunc = new CyneTra.Core.Water.Junction()
            {
                AssetId = sID,
                Elevation = (float)rElevation,
                BaseDemand = (float)rDemand,
                X = pPt.X,
                Y = pPt.Y
            };

            pModelInfo.Junctions.Add(pJunc);
            return true;
        }

        /// <summary>
        /// SWMM counterpart: the first junction with a given ID is kept. A new junction gets
        /// maximum depth rMaxDepth (10.0 by default) and the given inflows, which may be null.
        /// </summary>
        private static bool AddJunction(SWMMModelInfo pModelInfo, ArcGIS.Core.Geometry.MapPoint pPt, string sID, double rElevation, Inflow pInflows = null, double rMaxDepth = 10.0)
        {
            CyneTra.Core.SWMM.Junction pJunc = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sID);
            if (pJunc != null)
            {
                //exist junction will not be overwritten
                return true;
            }

            //Add a new one
            pJunc = new CyneTra.Core.SWMM.Junction()
            {
                AssetId = sID,
                Elevation = (float)rElevation,
                X = pPt.X,
                Y = pPt.Y,
                DepthMax = rMaxDepth,
                Inflows = pInflows
            };

            pModelInfo.Junctions.Add(pJunc);
            return true;
        }

        /// <summary>
        /// Launch map display form
        /// Different names for different compatible with both command buttons and form remote invoke.
        /// </summary>
        public static void LuanchMapDisplay()
        {
            // Returns silently when the asset service is unavailable.
            if (AssetService.GetInstance() == null)
                return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            // The active time step is passed to the form's Init; a false result means the form is
            // not shown.
            int nTimestep = ModelWrapper.GetActiveTimeStep();
            // Water registrations use frmCreateMap; any other registration uses the SWMM map form.
            if (pRegInfo.IsWater())
            {
                frmCreateMap pMap = new frmCreateMap();
                if (pMap.Init(nTimestep))
                {
                    pMap.ShowDialog();
                }
            }
            else
            {
                SWMM.frmSWMMCreateMap pSWMMMap = new SWMM.frmSWMMCreateMap();
                if (pSWMMMap.Init(nTimestep))
                {
                    pSWMMMap.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Open map display form
        /// Different names for different compatible with both command buttons and form remote invoke.
        /// </summary>
        public static System.Windows.Forms.Form? OpenDigitalTwinMapDisplay()
        {
            // Modeless variant: returns the shown form, or null when the service, the registration
            // info or the form initialization is unavailable.
            return OpenDigitalTwinMapDisplayCore(false, null);
        }

        /// <summary>
        /// Open map display form modally and allow caller to run code after form is shown.
        /// </summary>
        public static void OpenDigitalTwinMapDisplayModal(Action<System.Windows.Forms.Form> onShown)
        {
            OpenDigitalTwinMapDisplayCore(true, onShown);
        }

        /// <summary>
        /// Shared by the modal and modeless entry points. onShown runs after Init succeeds but
        /// before Show or ShowDialog, so it can prepare the form. In modal mode the method returns
        /// only after the dialog closes. In modeless mode the form is shown, brought to the front
        /// and returned at once.
        /// </summary>
        private static System.Windows.Forms.Form? OpenDigitalTwinMapDisplayCore(bool showModal, Action<System.Windows.Forms.Form>? onShown)
        {
            if (AssetService.GetInstance() == null)
                return null;
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            if (regInfo == null)
                return null;

            // The same time-step lookup and water-or-SWMM choice as LuanchMapDisplay decide which
            // form is built.
            int nTimestep = ModelWrapper.GetActiveTimeStep();
            if (regInfo.IsWater())
            {
                frmCreateMap pMap = new frmCreateMap();
                if (!pMap.Init(nTimestep))
                    return null;

                if (onShown != null)
                    onShown(pMap);

                if (showModal)
                {
                    pMap.ShowDialog();
                }
                else
                {
                    pMap.Show();
                    pMap.BringToFront();
                }

                return pMap;
            }
            else
            {
                SWMM.frmSWMMCreateMap pSWMMMap = new SWMM.frmSWMMCreateMap();
                if (!pSWMMMap.Init(nTimestep))
                    return null;

                if (onShown != null)
                    onShown(pSWMMMap);

                if (showModal)
                {
                    pSWMMMap.ShowDialog();
                }
                else
                {
                    pSWMMMap.Show();
                    pSWMMMap.BringToFront();
                }

                return pSWMMMap;
            }
        }

        public  static void HideDigitalTwinMapDisplay()
        {
            // Does nothing without an active map view or when no "Twin Display" group layer
            // exists.
            Map pMap = null;
            if (MapView.Active != null)
                pMap = MapView.Active.Map;
            if (pMap == null)
                return;

            GroupLayer grouplayer = pMap.FindLayers("Twin Display", true).OfType<GroupLayer>().FirstOrDefault();
            if (grouplayer != null)
            {
                // Visibility is changed on the queued task, which is not awaited, so the method
                // returns before the layer is hidden.
                QueuedTask.Run(() =>
                {
                    grouplayer.SetVisibility(false);
                });
            }
        }

        /// <summary>
        /// Check if any digital twin map display layer is visible
        /// </summary>
        /// <param name="bCheckGroupLayer">Whether to check group layer is visible</param>
        /// <returns>True if at least one digital twin result layer is visible</returns>
        public static bool HasMapDisplayLayer(bool bCheckGroupLayer = false)
        {
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            if (regInfo == null)
                return false;
            
            // With bCheckGroupLayer set, a hidden "Twin Display" group layer or no active view
            // returns false. A missing group layer does not stop the checks below.
            if (bCheckGroupLayer)
            {
                // Check if the group layer "Twin Display" is visible
                if (MapView.Active == null)
                    return false;
                
                GroupLayer grouplayer = MapView.Active.Map.FindLayers("Twin Display", true).OfType<GroupLayer>().FirstOrDefault();
                if (grouplayer != null)
                {
                    if (!grouplayer.IsVisible)
                        return false;
                }
            }
            
            // Each asset type from Junction through Reservoir, inclusive, is checked by its mapped
            // layer name plus " Output", and the first visible output layer returns true. The loop
            // steps the enum value by one, so every integer between the two members is checked.
            if (regInfo.IsWater())
            {
                // Check water asset layers
                for (CyneTra.Core.Common.WaterAssetType nAssetType = CyneTra.Core.Common.WaterAssetType.Junction; nAssetType <= CyneTra.Core.Common.WaterAssetType.Reservoir; nAssetType++)
                {
                    string sLayer = regInfo.LayerMappingInfo((int)nAssetType).LayerName + " Output";
                    FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(sLayer);
                    if (pLayer != null && pLayer.IsVisible)
                        return true;
                }
            }
            else
            {
                // Check SWMM asset layers
                for (CyneTra.Core.Common.SewerAssetType nAssetType = CyneTra.Core.Common.SewerAssetType.Junction; nAssetType <= CyneTra.Core.Common.SewerAssetType.Subcatchment; nAssetType++)
                {
                    // Sewer types from Junction through Subcatchment are checked the same way.
                    string sLayer = regInfo.LayerMappingInfo((int)nAssetType).LayerName + " Output";
                    FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(sLayer);
                    if (pLayer != null && pLayer.IsVisible)
                        return true;
                }
            }
            
            // No visible output layer was found.
            return false;
        }
        
        /// <summary>
        /// Refresh digital twin color map
        /// </summary>
        public  static void RefreshColorMap(bool bCheckGroupLayer = false)
        {
            // Each guard returns silently: no active view, no registration info, no display
            // settings, or no visible output layer.
            if (MapView.Active == null)
                return;

            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            if (regInfo == null)
                return;

            MapDisplayInfo pInfo = regInfo.MapDisplayInfo;

            if (pInfo == null)
                return;
            
            // bCheckGroupLayer is passed through, so a hidden "Twin Display" group layer also
            // skips the refresh.
            if (!HasMapDisplayLayer(bCheckGroupLayer))
                return;

            // The wait cursor covers the synchronous rebuild. RedrawAsync is not awaited, so the
            // cursor is reset before the redraw finishes.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            MapDisplayUtl.CreateDigitalTwinMapDisplay(pInfo, false, false);
            MapView.Active.RedrawAsync(true);
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }
    }
}
