/*
 * Draws temporary overlays on the active map view for the asset module: closed links from the
 * water model, telemetry sensor locations, video positions along sewer pipes, epicenter rings,
 * arbitrary geometry lists and a single highlighted line; it also writes a selected asset's ID
 * into meter features. Overlay handles are kept in the shared static m_pGraphics list or, for
 * sensors, in m_pSWMMLinkages keyed by asset ID, so later clear calls can remove them. Most
 * drawing methods read the registration info, look up the configured layer and ID field, read rows
 * through LayerWrapper cursors, and add overlays inside QueuedTask.Run after projecting to the
 * map's spatial reference. Several methods clear earlier graphics before drawing, so those calls
 * replace overlays rather than stacking them unless append is requested.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Exceptions;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.ArcGISNative;
using CyneTra.Application;
using CyneTra.AssetModule.Telemetry;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using Prism.Ioc;
using Prism.Modularity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        #region Private method
        /// <summary>
        /// Overlays in red every feature of the pipe, pump or valve layer whose ID belongs to a
        /// closed link in the water model. With bInitStatus true a link counts as closed by its
        /// InitialStatus; with false it must be Active and have the Status string "Closed". Any
        /// other nLinkType leaves pIDSet null, and the method returns without drawing. Overlays are
        /// appended to m_pGraphics without clearing it first.
        /// </summary>
        private static async Task DrawClosedLinkEx(Core.Common.WaterAssetType nLinkType, bool bInitStatus = true)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Warning);
                return;
            }

            HashSet<string> pIDSet = null;

            if (nLinkType == Core.Common.WaterAssetType.WaterPipe)
            {
                if (pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1) return;

                if(bInitStatus)
                    pIDSet = pModelInfo.Pipes.Where(p => p.InitialStatus == LinkStatus.Closed).Select(p => p.AssetId).Distinct().ToHashSet();
                else
                    pIDSet = pModelInfo.Pipes.Where(p => p.Active && p.Status == "Closed").Select(p => p.AssetId).Distinct().ToHashSet();
            }
            else if (nLinkType == Core.Common.WaterAssetType.WaterPump)
            {
                if (pModelInfo.Pumps == null || pModelInfo.Pumps.Count < 1) return;

                if (bInitStatus)
                    pIDSet = pModelInfo.Pumps.Where(p => p.InitialStatus == LinkStatus.Closed).Select(p => p.AssetId).Distinct().ToHashSet();
                else
                    pIDSet = pModelInfo.Pumps.Where(p => p.Active && p.Status == "Closed").Select(p => p.AssetId).Distinct().ToHashSet();
            }
            else if (nLinkType == Core.Common.WaterAssetType.WaterValve)
            {
                if (pModelInfo.Valves == null || pModelInfo.Valves.Count < 1) return;

                if (bInitStatus)
                    pIDSet = pModelInfo.Valves.Where(p => p.InitialStatus == ValveStatus.Closed).Select(p => p.AssetId).Distinct().ToHashSet();
                else
                    pIDSet = pModelInfo.Valves.Where(p => p.Active && p.Status == "Closed").Select(p => p.AssetId).Distinct().ToHashSet();
            }

            // Returns quietly when no link of that type is closed, before any layer lookup, so no
            // warning is shown in that case.
            if (pIDSet == null || pIDSet.Count < 1) return;

            // The asset type's integer value indexes the registration info for both the layer name
            // and the ID field used to match rows.
            string sAssetLayer = pRegInfo.GetLayerName((int)nLinkType);
            string sField = pRegInfo.LayerMappingInfo((int)nLinkType).IDField;

            if (string.IsNullOrEmpty(sAssetLayer))
            {
                ServiceModule.ShowMsg(nLinkType.ToString() + " layer is empty.", MessageCategory.Warning);
                return;
            }

            if (string.IsNullOrEmpty(sField))
            {
                ServiceModule.ShowMsg(nLinkType.ToString() + " ID field is empty.", MessageCategory.Warning);
                return;
            }

            // The layer is found by name in the active map, searching inside group layers as well.
            FeatureLayer pAssetLayer = MapView.Active.Map.FindLayers(sAssetLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the " + nLinkType.ToString() + " layer.", MessageCategory.Warning);
                return;
            }

            // A negative index means the field is absent from the layer.
            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find " + nLinkType.ToString() + " ID field '" + sField + "'.", MessageCategory.Warning);
                return;
            }

            MapView mapView = MapView.Active;

            if (mapView == null) return;

            long nCount = 0;
            RowCursor pAssetCursor = null;

            // The cursor covers the whole layer with no filter; matching against pIDSet happens
            // row by row below.
            pAssetCursor = await LayerWrapper.Search(pAssetLayer);
            if (pAssetCursor == null) return;

            //Create symbol
            await QueuedTask.Run(async () =>
            {
                //Create symbol red
                CIMSymbolReference pSymRef = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.RedRGB, 0.5, SimpleLineStyle.Solid).MakeSymbolReference();

                // Rows are read inside QueuedTask.Run because ArcGIS Pro requires geodatabase and
                // geometry calls on its queued worker thread.
                while (pAssetCursor.MoveNext())
                {
                    Row pRow = pAssetCursor.Current;
                    object oAssetID = pRow[nAssetIDFld];

                    nCount++;

                    // IDs are compared as strings, so a numeric field value 1024 matches a model
                    // AssetId of "1024"; null IDs are skipped.
                    if (oAssetID == null || !pIDSet.Contains(oAssetID.ToString())) continue;

                    Feature pFeature = pRow as Feature;
                    if (pFeature == null) continue;

                    Geometry pFeatGeo = pFeature.GetShape();
                    if (pFeatGeo == null) continue;

                    // Shapes are projected to the map's spatial reference so the overlays line up
                    // with the map whatever the layer's own coordinate system is.
                    Geometry pProjGeo = GeometryEngine.Instance.Project(pFeatGeo, mapView.Map.SpatialReference);
                    if (pProjGeo == null) continue;

                    m_pGraphics.Add(mapView.AddOverlay(pProjGeo, pSymRef));
                }
            },TaskCreationOptions.None);
        }
        #endregion Private method

        #region Public method
        /// <summary>
        /// Draw sensors.
        /// </summary>
        public static void DrawSensor()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // Only the keys of this dictionary, the asset IDs that have telemetry, are used by
            // DrawSensorEx; a null or empty result ends the call without clearing or drawing
            // anything.
            Dictionary<string, int> pSensorAssetIDDict = TMUtl.GetTelemetryAssetIDs();
            if (pSensorAssetIDDict == null || pSensorAssetIDDict.Count < 1) return;

            // This check only confirms that model data is loaded for the network type;
            // DrawSensorEx reads the model again for each link row.
            if (pRegInfo.IsWater())
            {
                WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
                if (pWaterModelInfo == null)
                {
                    ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Warning);
                    return;
                }
            }
            else
            {
                SWMMModelInfo pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModelInfo == null)
                {
                    ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Warning);
                    return;
                }
            }

            // Existing sensor overlays are cleared and a fresh dictionary is created before any
            // layer is drawn, so every DrawSensorEx call below adds to the same new dictionary.
            ClearSWMMLinkages();
            m_pSWMMLinkages = new Dictionary<string, IDisposable>();

            if (pRegInfo.IsWater())
            {
                // Iterates every enum value numerically between WaterJunction and WaterPipe
                // inclusive, so which layers are drawn depends on the enum's ordering. Each
                // DrawSensorEx task is discarded rather than awaited, so DrawSensor returns before
                // drawing finishes and exceptions from those tasks are not observed here.
                for (WaterAssetType nAssetType = WaterAssetType.WaterJunction; nAssetType <= WaterAssetType.WaterPipe; nAssetType++)
                {
                    _ = DrawSensorEx((int)nAssetType, pSensorAssetIDDict);
                }
            }
            else
            {
                // Same pattern for the sewer network, from SewerJunction through SewerPipe
                // inclusive.
                for (SewerAssetType nAssetType = SewerAssetType.SewerJunction; nAssetType <= SewerAssetType.SewerPipe; nAssetType++)
                {
                    _ = DrawSensorEx((int)nAssetType, pSensorAssetIDDict);
                }
            }
        }

        /// <summary>
        /// Draws one overlay for each feature of the given asset layer whose ID has telemetry, and
        /// records each overlay in m_pSWMMLinkages under the asset ID. Node layers use the
        /// feature's own shape, while link layers use the polyline the loaded model builds for that
        /// ID, so link overlays follow model geometry rather than layer geometry. nAssetType is an
        /// integer taken from the water or the sewer enum, depending on the registered network.
        /// </summary>
        private static async Task DrawSensorEx(int nAssetType, Dictionary<string, int> pSensorAssetIDDict)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            string sAssetLayer = pRegInfo.GetLayerName(nAssetType);
            string sField = pRegInfo.LayerMappingInfo(nAssetType).IDField;

            if (string.IsNullOrEmpty(sAssetLayer))
            {
                ServiceModule.ShowMsg(nAssetType.ToString() + " layer is empty.", MessageCategory.Warning);
                return;
            }

            if (string.IsNullOrEmpty(sField))
            {
                ServiceModule.ShowMsg(nAssetType.ToString() + " ID field is empty.", MessageCategory.Warning);
                return;
            }

            FeatureLayer pAssetLayer = MapView.Active.Map.FindLayers(sAssetLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the " + nAssetType.ToString() + " layer.", MessageCategory.Warning);
                return;
            }

            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find " + nAssetType.ToString() + " ID field '" + sField + "'.", MessageCategory.Warning);
                return;
            }

            MapView mapView = MapView.Active;

            if (mapView == null) return;

            long nCount = 0;
            RowCursor pAssetCursor = null;

            pAssetCursor = await LayerWrapper.Search(pAssetLayer);
            if (pAssetCursor == null) return;

            // The ID type is passed with the asset ID to the model's GetPolyline to resolve link
            // geometry.
            Int32 nIDType = pRegInfo.GetIDType(nAssetType);

            //Is node layer
            bool bIsNode = pRegInfo.IsNode(nAssetType);

            //Create symbol
            await QueuedTask.Run(async () =>
            {
                while (pAssetCursor.MoveNext())
                {
                    Row pRow = pAssetCursor.Current;
                    object oAssetID = pRow[nAssetIDFld];

                    nCount++;

                    // Rows without telemetry fail the dictionary key check and are skipped; as
                    // above, field values are compared in string form.
                    if (oAssetID == null || pSensorAssetIDDict.ContainsKey(oAssetID.ToString()) == false) continue;

                    string sID = oAssetID.ToString();
                    Geometry pGeometry = null;

                    if (bIsNode == true)
                    {
                        Feature pFeature = pRow as Feature;
                        if (pFeature == null) continue;

                        pGeometry = pFeature.GetShape();
                        if (pGeometry == null) continue;
                    }
                    else
                    {
                        //SWMM link
                        Polyline pPolyline = null;
                        // The model is looked up again for each link row, and a row is skipped
                        // when the model is null at that point.
                        if (pRegInfo.IsWater())
                        {
                            WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
                            if (pWaterModelInfo == null) continue;

                            pPolyline = pWaterModelInfo.GetPolyline(nIDType, sID);
                        }
                        else
                        {
                            SWMMModelInfo pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                            if (pSWMMModelInfo == null) continue;

                            pPolyline = pSWMMModelInfo.GetPolyline(nIDType, sID);
                        }

                        if (pPolyline == null) continue;

                        pGeometry = pPolyline;
                    }

                    Geometry pProjGeo = GeometryEngine.Instance.Project(pGeometry, mapView.Map.SpatialReference);
                    if (pProjGeo == null) continue;

                    // No symbol reference is passed to AddOverlay here; a null handle skips the
                    // row without storing anything.
                    IDisposable pOverlayObject = mapView.AddOverlay(pProjGeo);
                    if (pOverlayObject == null) continue;

                    //Show tips
                    if (pRegInfo.IsWater())
                    {
                        pOverlayObject.SetTips(sID);

                        // When the asset ID is already a key, the overlay is stored under a new
                        // GUID key instead, so a duplicate ID still keeps its handle tracked for
                        // later clearing.
                        if (!m_pSWMMLinkages.TryAdd(sID, pOverlayObject))
                            m_pSWMMLinkages.TryAdd(Guid.NewGuid().ToString(), pOverlayObject);
                    }
                    else
                    {
                        // For sewer assets, an extra point overlay is placed at the location
                        // GetOuletGeometry finds for the same ID and stored under the ID plus
                        // "TEXT", next to the main overlay stored under the ID.
                        Geometry pOutletGeo = GetOuletGeometry(ModelService.GetInstance().SWMMModelInfo, sID);
                        if (pOutletGeo != null)
                        {
                            IDisposable pOutletOverlay = mapView.AddOverlay(pOutletGeo);
                            if (pOutletOverlay == null) continue;

                            pOverlayObject.SetTips(sID);

                            m_pSWMMLinkages.Add(sID, pOverlayObject);
                            m_pSWMMLinkages.Add(sID + "TEXT", pOutletOverlay);
                        }
                        else
                        {
                            pOverlayObject.SetTips(sID);

                            m_pSWMMLinkages.Add(sID, pOverlayObject);
                        }
                    }
                }
            },TaskCreationOptions.None);
        }

        /// <summary>
        /// Finds a point for a sewer asset ID by searching junctions, outfalls, dividers and
        /// storages in that order and returning the first match's X and Y; failing those, a
        /// matching subcatchment gives the centroid of the polygon built from its vertex list.
        /// Returns null when no collection holds the ID or the matching subcatchment has no points.
        /// The points are created without a spatial reference.
        /// </summary>
        private static MapPoint GetOuletGeometry(SWMMModelInfo pModelInfo, string sID)
        {
            if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
            {
                var entry = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sID);
                if (entry != null)
                {
                    return MapPointBuilderEx.CreateMapPoint(entry.X, entry.Y);
                }
            }

            if (pModelInfo.Outfalls != null && pModelInfo.Outfalls.Count > 0)
            {
                var entry = pModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == sID);
                if (entry != null)
                {
                    return MapPointBuilderEx.CreateMapPoint(entry.X, entry.Y);
                }
            }

            if (pModelInfo.Dividers != null && pModelInfo.Dividers.Count > 0)
            {
                var entry = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == sID);
                if (entry != null)
                {
                    return MapPointBuilderEx.CreateMapPoint(entry.X, entry.Y);
                }
            }

            if (pModelInfo.Storages != null && pModelInfo.Storages.Count > 0)
            {
                var entry = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == sID);
                if (entry != null)
                {
                    return MapPointBuilderEx.CreateMapPoint(entry.X, entry.Y);
                }
            }

            // Because the earlier collections are searched first, an ID shared with a node returns
            // the node's point rather than a subcatchment centroid.
            if (pModelInfo.Subcatchments != null && pModelInfo.Subcatchments.Count > 0)
            {
                var entry = pModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == sID);
                if (entry != null)
                {
                    if (entry.Points != null && entry.Points.Count > 0)
                    {
                        Polygon pPolygon = PolygonBuilderEx.CreatePolygon(GISTools.GetMapPoints(entry.Points));
                        if (pPolygon != null)
                        {
                            return GeometryEngine.Instance.Centroid(pPolygon);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Select link segment on meter layer based on the selected junction or link.
        /// </summary>
        /// <param name="pGeometry"></param>
        /// <returns></returns>
        public static async Task<bool> SelectMeter(Geometry pGeometry)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            DemandManagementInfo pDemandMgrInfo = AssetService.GetInstance().GetDemandManagementInfo();
            if (pDemandMgrInfo == null)
            {
                // Each early exit in this method shows a warning and returns false without
                // selecting or editing anything.
                ServiceModule.ShowMsg("No meter layer has been specified.", MessageCategory.Warning);
                return false;
            }

            if (string.IsNullOrEmpty(pDemandMgrInfo.MeterLayer))
            {
                ServiceModule.ShowMsg("The meter layer is empty.", MessageCategory.Warning);
                return false;
            }

            //Get selected asset
            int nAssetType = 0;
            string sAssetID = "";
            // The active asset in the document window supplies the asset type, which picks the
            // meter field, and the ID that is written into matching meters.
            if (DocWinProperty.Instance.GetActiveAsset(out nAssetType, out sAssetID) == false)
            {
                ServiceModule.ShowMsg("No asset has been selected.", MessageCategory.Warning);
                return false;
            }

            // Only junctions and pipes can take meters, and each needs its own configured meter
            // field, checked before the meter layer is searched.
            if (pRegInfo.IsWater())
            {
                if (nAssetType != (int)WaterAssetType.WaterJunction && nAssetType != (int)WaterAssetType.WaterPipe)
                {
                    ServiceModule.ShowMsg("Meters can only be assigned to a junction or pipe.", MessageCategory.Warning);
                    return false;
                }

                if (nAssetType == (int)WaterAssetType.WaterJunction && string.IsNullOrEmpty(pDemandMgrInfo.MeterJunctionIDField))
                {
                    ServiceModule.ShowMsg("Meter junction ID field is empty.", MessageCategory.Warning);
                    return false;
                }

                if (nAssetType == (int)WaterAssetType.WaterPipe && string.IsNullOrEmpty(pDemandMgrInfo.MeterPipeIDField))
                {
                    ServiceModule.ShowMsg("Meter pipe ID field is empty.", MessageCategory.Warning);
                    return false;
                }
            }
            else
            {
                if (nAssetType != (int)SewerAssetType.SewerJunction && nAssetType != (int)SewerAssetType.SewerPipe)
                {
                    ServiceModule.ShowMsg("Meters can only be assigned to a junction or pipe.", MessageCategory.Warning);
                    return false;
                }

                if (nAssetType == (int)SewerAssetType.SewerJunction && string.IsNullOrEmpty(pDemandMgrInfo.MeterJunctionIDField))
                {
                    ServiceModule.ShowMsg("Meter junction ID field is empty.", MessageCategory.Warning);
                    return false;
                }

                if (nAssetType == (int)SewerAssetType.SewerPipe && string.IsNullOrEmpty(pDemandMgrInfo.MeterPipeIDField))
                {
                    ServiceModule.ShowMsg("Meter pipe ID field is empty.", MessageCategory.Warning);
                    return false;
                }
            }

            FeatureLayer pDemandLayer = MapView.Active.Map.FindLayers(pDemandMgrInfo.MeterLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (pDemandLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the meter layer.", MessageCategory.Warning);
                return false;
            }

            //Find field
            string sField = "";
            // The field chosen here is used both to write the asset ID and, after editing, to draw
            // linkages.
            if (pRegInfo.IsWater())
            {
                if (nAssetType == (int)WaterAssetType.WaterJunction)
                {
                    sField = pDemandMgrInfo.MeterJunctionIDField;
                }
                else
                {
                    sField = pDemandMgrInfo.MeterPipeIDField;
                }
            }
            else
            {
                if (nAssetType == (int)SewerAssetType.SewerJunction)
                {
                    sField = pDemandMgrInfo.MeterJunctionIDField;
                }
                else
                {
                    sField = pDemandMgrInfo.MeterPipeIDField;
                }
            }

            int nAssetIDFld = -1;
            nAssetIDFld = await LayerWrapper.FindFieldAsync(pDemandLayer, sField);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find asset ID field '" + sField + "' in meter layer.", MessageCategory.Warning);
                return false;
            }

            //Geographic matching
            //Search
            if (pGeometry != null)
            {
                Geometry pSearchGeo = null;
                if (pGeometry is MapPoint)
                {
                    // A point is buffered by 3 units of its spatial reference so a click near a
                    // meter can select it; lines and polygons are used as given.
                    pSearchGeo = GeometryEngine.Instance.Buffer(pGeometry, 3);
                }
                else
                {
                    pSearchGeo = pGeometry;
                }

                // The new selection replaces any existing selection on the meter layer; an empty
                // selection returns false before any edit and without drawing.
                Selection pSelection = await LayerWrapper.Select(pDemandLayer, pSearchGeo, "", SelectionCombinationMethod.New, SpatialRelationship.Intersects);
                if (pSelection == null) return false;
                if (pSelection.GetCount() < 1) return false;

                // The object IDs of the selected meters decide which rows the edit callback
                // changes.
                HashSet<long> pIDList = await LayerWrapper.GetSelectionObjectIDs(pDemandLayer);
                if (pIDList == null || pIDList.Count < 1) return false;

                RowCursor pFeatureCursor = await LayerWrapper.Search(pSelection, true);
                if (pFeatureCursor == null) return false;

                // Create a new edit operation and modify the rows
                bool bEditable = true;
                // Editing is switched on when the project has it off; if that throws or returns
                // false, the ID assignment is skipped, but linkages are still drawn below.
                if (Project.Current.IsEditingEnabled == false)
                {
                    try
                    {
                        bEditable = await Project.Current.SetIsEditingEnabledAsync(true);
                    }
                    catch (Exception ex)
                    {
                        bEditable = false;
                        ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
                    }
                }

                if (bEditable == true)
                {
                    // The feature class is fetched on the queued thread and passed to Callback so
                    // the edit operation knows which dataset it modifies.
                    FeatureClass pFeatureClass = await QueuedTask.Run(() => pDemandLayer.GetFeatureClass());

                    EditOperation editOperation = new EditOperation();
                    editOperation.Callback((context) =>
                    {
                        // The callback scans every row of the feature class and updates only those
                        // whose object ID is in the selected set; for selected IDs {12, 40}, only
                        // those two rows change.
                        RowCursor rows = pFeatureClass.Search(null, false);

                        if (rows != null)
                        {
                            while (rows.MoveNext())
                            {
                                Row row = rows.Current;
                                long nObjID = row.GetObjectID();
                                if (!pIDList.Contains(nObjID)) continue;

                                // indicate that the edit operation is modifying this row
                                context.Invalidate(row);

                                // The asset ID string is written into the meter field found
                                // earlier, replacing whatever that meter held before.
                                row[nAssetIDFld] = sAssetID;

                                // Save Changes
                                row.Store();

                                // indicate that the edit operation has completed modification to this row
                                context.Invalidate(row);
                            }
                        }
                    }, pFeatureClass);

                    // Execute the operation
                    string sMsg = "";
                    try
                    {
                        // A false result and a GeodatabaseException both end up as a warning
                        // message; other exception types are not caught here.
                        bool modificationResult = await editOperation.ExecuteAsync();
                        if (!modificationResult) sMsg = editOperation.ErrorMessage;
                    }
                    catch (GeodatabaseException exObj)
                    {
                        sMsg = exObj.Message;
                    }

                    //Show error message
                    if (string.IsNullOrEmpty(sMsg) == false)
                    {
                        ServiceModule.ShowMsg(sMsg, MessageCategory.Warning);
                    }
                }
            }

            //Draw
            ClearGraphics();
            // Drawing runs whether or not pGeometry was given, so a null geometry draws linkages
            // without changing any meter. The first argument is true when the asset is a link.
            await DrawLinkagesAsync(pRegInfo.IsNode(nAssetType) == false, pDemandLayer, sField, sAssetID);

            return true;
        }

        /// <summary>
        /// Draw video point or line.
        /// </summary>
        /// <param name="sPipeID"></param>
        /// <param name="rDistance"></param>
        /// <param name="bDownstream"></param>
        /// <returns></returns>
        public static async Task DrawVideoLocation(string sPipeID, double rDistance, bool bDownstream = true)
        {
            MapView mapView = MapView.Active;
            if (mapView == null) return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // When video locations are switched off in the registration info, ClearMapLocation is
            // called and nothing is drawn.
            if (pRegInfo.ShowVideoMapLocation == false)
            {
                ClearMapLocation();
                return;
            }

            //Get pipe geo
            Geometry pGeo = await GISTools.GetAssetGeometryByIDAsync((int)SewerAssetType.SewerPipe, sPipeID);
            // The pipe geometry is looked up by ID as a sewer pipe; anything that is not a
            // polyline ends the call.
            if (pGeo == null) return;

            if (!(pGeo is Polyline)) return;
            Polyline pPolyline = (Polyline)pGeo;

            double rLength = pPolyline.Length;
            // A distance past the pipe's end draws nothing. With bDownstream false the distance is
            // measured back from the end: a 100-unit pipe with rDistance 30 gives rDist 70.
            if (rDistance > rLength) return;

            double rDist = rDistance;
            if (bDownstream == false) rDist = rLength - rDistance;

            // Clamping keeps rDist on the pipe when rDistance is negative; -5 on a 100-unit pipe
            // gives 0 downstream, and 105 clamped to 100 upstream.
            if (rDist < 0) rDist = 0;
            if (rDist > rLength) rDist = rLength;

            //Draw video location
            await QueuedTask.Run(() =>
            {
                //Create symbol green
                //Create symbol
                CIMSymbol pGreenSym = SymbolFactory.Instance.DefaultLineSymbolNoColor;
                pGreenSym.SetColor(ColorFactory.Instance.GreenRGB);
                CIMSymbolReference pSymRef = pGreenSym.MakeSymbolReference();

                //Video search distance
                double rLinePartDist = pRegInfo.VideoSearchDistance;

                //Create new line
                //Calc from position to downstream nodes
                double rDownstreamDist = rDist + rLinePartDist;
                // A piece that would run past either end of the pipe is not drawn at all rather
                // than shortened, so near an end only one side appears.
                if (rDownstreamDist <= pPolyline.Length)
                {
                    Polyline line_poly = PolylineBuilderEx.CreatePolyline(pPolyline.Cut(rDist, rDownstreamDist)[1]);
                    m_pGraphics.Add(mapView.AddOverlay(line_poly, pSymRef));
                }

                //Calc from position to upstream nodes
                double rUpstreamDist = rDist - rLinePartDist;
                if (rUpstreamDist >= 0)
                {
                    Polyline line_poly = PolylineBuilderEx.CreatePolyline(pPolyline.Cut(rUpstreamDist, rDist)[1]);
                    m_pGraphics.Add(mapView.AddOverlay(line_poly, pSymRef));
                }
            }, TaskCreationOptions.None);
        }

        /// <summary>
        /// Draw 
        /// </summary>
        /// <param name="rX"></param>
        /// <param name="rY"></param>
        /// <param name="rSize">Circle number</param>
        /// <param name="rSymSize">Meter</param>
        /// <returns></returns>
        public static async Task DrawEpicenter(double rX, double rY, double rSize, double rSymSize)
        {
            MapView mapView = MapView.Active;
            if (mapView == null) return;

            ClearGraphics();

            // The new list is assigned after ClearGraphics, so the clear call works on the list
            // holding the previous overlays.
            m_pGraphics = new List<IDisposable>();

            // rSize is rounded to a ring count of at least one; Math.Round rounds halves to even,
            // so 2.5 gives 2 rings and 0.2 gives 1.
            int nSize = (int)Math.Round(rSize);
            if (nSize <= 0) nSize = 1;

            await QueuedTask.Run(async () =>
            {
                //Create symbol red
                CIMSymbolReference pSymRef = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.RedRGB, 1, SimpleLineStyle.Solid).MakeSymbolReference();

                Coordinate2D centerPtCoord = new Coordinate2D(rX, rY);

                for (int i = 0; i < nSize; i++)
                {
                    // Rings are concentric around (rX, rY) with radii rSymSize, 2 × rSymSize and
                    // so on; rSize 3 with rSymSize 50 gives radii 50, 100 and 150. The center is a
                    // bare coordinate with no spatial reference.
                    EllipticArcSegment pCircle = (EllipticArcSegment)EllipticArcBuilderEx.CreateCircle(centerPtCoord, rSymSize * (i + 1), ArcOrientation.ArcClockwise);

                    // Each circle arc is wrapped in a polyline so it is drawn as an outline with
                    // the red line symbol.
                    Polyline circle_poly = PolylineBuilderEx.CreatePolyline(pCircle);
                    m_pGraphics.Add(mapView.AddOverlay(circle_poly, pSymRef));
                }
            },TaskCreationOptions.None);
        }

        /// <summary>
        /// Draws geometries to a map view, replacing existing graphics.
        /// </summary>
        /// <param name="mapView">Target map view.</param>
        /// <param name="geometries">Canonical geometries to draw.</param>
        /// <returns>Number of graphics drawn by this request.</returns>
        public static int DrawGraphics(MapView mapView, IReadOnlyList<Geometry> geometries)
        {
            if (mapView == null) throw new ArgumentNullException(nameof(mapView));
            if (geometries == null) throw new ArgumentNullException(nameof(geometries));
            using JsonDocument request = JsonDocument.Parse("{}");
            var parsed = SharedMapOverlayRequest.Parse(request.RootElement);
            var converted = SharedMapGraphics.Prepare(geometries, parsed, mapView.Map.SpatialReference);
            return DrawGraphics(mapView, converted, false);
        }

        /// <summary>
        /// Draws ArcGIS CIM graphics to a map view with optional append behavior.
        /// </summary>
        /// <param name="mapView">Target map view.</param>
        /// <param name="graphics">ArcGIS CIM graphics to draw.</param>
        /// <param name="append">True to keep existing graphics.</param>
        /// <returns>Number of graphics drawn by this request.</returns>
        public static int DrawGraphics(MapView mapView, IReadOnlyList<CIMGraphic> graphics, bool append)
        {
            if (mapView == null) throw new ArgumentNullException(nameof(mapView));
            if (graphics == null) throw new ArgumentNullException(nameof(graphics));

            // Append validation runs before any overlay is added.
            if (append) SharedMapGraphics.ValidateAppend(mapView.Map);

            var created = new List<IDisposable>();
            // If any AddOverlay throws, the overlays already added by this call are disposed and
            // the exception is rethrown, so a failed request adds nothing and, because clearing
            // happens later, keeps the earlier graphics.
            try
            {
                foreach (CIMGraphic graphic in graphics)
                    created.Add(mapView.AddOverlay(graphic));
            }
            catch
            {
                foreach (IDisposable overlay in created) overlay.Dispose();
                throw;
            }

            // Old graphics are cleared only after all new overlays exist, and the list is created
            // when it is null before the new handles are added.
            if (!append) ClearGraphics();
            if (m_pGraphics == null) m_pGraphics = new List<IDisposable>();
            m_pGraphics.AddRange(created);
            // The drawn graphics are recorded against the map, together with the append flag,
            // after the overlay list is updated.
            SharedMapGraphics.Record(mapView.Map, graphics, append);
            // The return value is the size of m_pGraphics after adding, so with append true it
            // also counts graphics kept from earlier calls.
            return m_pGraphics.Count;
        }

        /// <summary>
        /// Replaces all tracked graphics with one overlay of pGeometry, drawn with the default line
        /// symbol recolored red; the geometry is added without projection.
        /// </summary>
        public static async Task DrawLine(Geometry pGeometry)
        {
            MapView mapView = MapView.Active;
            if (mapView == null) return;

            ClearGraphics();

            m_pGraphics = new List<IDisposable>();

            await QueuedTask.Run(async () =>
            {
                CIMLineSymbol pSym = SymbolFactory.Instance.DefaultLineSymbol;
                pSym.SetColor(ColorFactory.Instance.RedRGB);

                m_pGraphics.Add(mapView.AddOverlay(pGeometry, pSym.MakeSymbolReference()));
            }, TaskCreationOptions.None);
        }
        #endregion Public method
    }
}
