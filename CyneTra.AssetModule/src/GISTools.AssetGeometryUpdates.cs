/*
 * Writes an edited map geometry for a water-network or SWMM asset to its feature layer, then
 * copies the same change into the in-memory hydraulic model. UpdateAssetGeometry is the main entry
 * point: it stores the feature through UpdateAssetGraphicAsync, updates the matching model
 * object's coordinates, vertices, length or area, and marks the asset service dirty. SnapLinks and
 * SwitchNode keep link features attached to nodes by moving a link's end vertex with SnapEndPoints
 * and saving the result. Which branch runs depends on AssetRegInfo.IsWater(). Feature reads and
 * writes run inside QueuedTask.Run, and lengths come from GetPipeLength.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// Update asset graphic
        /// </summary>
        public static async Task<Core.Info.AssetInfo> UpdateAssetGeometry(Core.Info.AssetInfo pAssetInfo, ArcGIS.Core.Geometry.Geometry pGeo, string sFromNodeId = "", string sToNodeId = "",double rArea=-1)
        {
            // Returns the same pAssetInfo object on success and null on any early failure: missing
            // input or registry, a conduit with equal end nodes, a failed feature write, or a
            // missing model. The feature is written first and the model second, so a null model
            // returns null after the feature has already been stored. If no model object has this
            // AssetID, the method still succeeds and only the feature changes.
            if (null == pAssetInfo) return null;
            // The registry decides which layer and ID field belong to each asset type, and whether
            // the water or the SWMM model is used.
            Core.Info.AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (null == pRegInfo) return null;

            // An enum's GetHashCode returns its underlying integer, so this compares the asset's
            // IDType with the conduit link id. Both node ids default to "", so a conduit call that
            // passes neither node id also matches and is rejected here.
            if ((int)pAssetInfo.IDType == Core.DomainLinkId.LINK_CONDUIT.GetHashCode() && sFromNodeId == sToNodeId)
            {
                Application.ServiceModule.ShowMsg($"Invalid starting and ending nodes.");
                return null;
            }

            // The feature gets the geometry returned by DisableZAware, while the model updates
            // below read coordinates from the original pGeo. That call also writes the from and to
            // node ids into the feature when they are not empty.
            if (!await UpdateAssetGraphicAsync(pAssetInfo, DisableZAware(pGeo), sFromNodeId, sToNodeId))
            {
                return null;
            }

            #region  
            // Water-network asset types use the numeric codes 0 to 5 below. SWMM types in the else
            // branch use their own numbering, where 0 to 3 are nodes, 4 to 8 are links and 9 is a
            // subcatchment.
            if (pRegInfo.IsWater())
            {
                // A missing water model returns null even though the feature edit above has
                // already been stored.
                Core.Water.WaterModelInfo pWaterModel = Application.ModelService.GetInstance().ModelInfo;
                if (null == pWaterModel) return null;
                // Each case looks up the model object by AssetID with FirstOrDefault, so only the
                // first match changes and a missing list or match skips the update. Any code not
                // listed here changes only the feature.
                switch (pAssetInfo.AssetType)
                {
                    case 0: //junction
                        if (null != pWaterModel.Junctions)
                        {
                            Core.Water.Junction pAsset = pWaterModel.Junctions.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (null != pAsset)
                            {
                                // Node types must come with a MapPoint; any other geometry type
                                // makes this cast throw InvalidCastException.
                                ArcGIS.Core.Geometry.MapPoint pt = (ArcGIS.Core.Geometry.MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }
                        break;
                    case 1: //Tank
                        if (null != pWaterModel.Tanks)
                        {
                            Core.Water.Tank pAsset = pWaterModel.Tanks.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (null != pAsset)
                            {
                                ArcGIS.Core.Geometry.MapPoint pt = (ArcGIS.Core.Geometry.MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }
                        break;
                    case 2: //Reservoir
                        if (null != pWaterModel.Reservoirs)
                        {
                            Core.Water.Reservoir pAsset = pWaterModel.Reservoirs.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (null != pAsset)
                            {
                                ArcGIS.Core.Geometry.MapPoint pt = (ArcGIS.Core.Geometry.MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }
                        break;
                    case 3: //Pump
                        if (null != pWaterModel.Pumps)
                        {
                            Core.Water.Pump pAsset = pWaterModel.Pumps.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (null != pAsset)
                            {
                                ArcGIS.Core.Geometry.Polyline line = (ArcGIS.Core.Geometry.Polyline)pGeo;
                                // Link types must come with a Polyline. The model keeps its own
                                // vertex list built by GetVertixPoints, so it has to be rebuilt
                                // after every shape change.
                                pAsset.Points = GetVertixPoints(line);
                                // The node ids are copied as given, including empty strings, so a
                                // pump call without node ids clears the model's connectivity.
                                pAsset.FromNodeId = sFromNodeId;
                                pAsset.ToNodeId = sToNodeId;
                            }
                        }
                        break;
                    case 4: //Valve
                        if (null != pWaterModel.Valves)
                        {
                            Core.Water.Valve pAsset = pWaterModel.Valves.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (null != pAsset)
                            {
                                ArcGIS.Core.Geometry.Polyline line = (ArcGIS.Core.Geometry.Polyline)pGeo;
                                pAsset.Points = GetVertixPoints(line);
                                pAsset.FromNodeId = sFromNodeId;
                                pAsset.ToNodeId = sToNodeId;
                            }
                        }
                        break;
                    case 5: //pipe
                        if (null != pWaterModel.Pipes)
                        {
                            Core.Water.Pipe pAsset = pWaterModel.Pipes.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (null != pAsset)
                            {
                                ArcGIS.Core.Geometry.Polyline line = (ArcGIS.Core.Geometry.Polyline)pGeo;
                                pAsset.Points = GetVertixPoints(line);
                                // Passing the current length lets GetPipeLength return it
                                // unchanged when automatic length is off. With it on, the length
                                // is measured from the line, scaled and rounded; the cast stores
                                // the value as a float.
                                pAsset.Length = (float)GetPipeLength(line, false, pAsset.Length);
                                pAsset.FromNodeId = sFromNodeId;
                                pAsset.ToNodeId = sToNodeId;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // SWMM branch: the same pattern as the water branch, using the SWMM model and its
                // own type codes.
                Core.SWMM.SWMMModelInfo pModelInfo = Application.ModelService.GetInstance().SWMMModelInfo;
                if (null == pModelInfo) return null;
                switch (pAssetInfo.AssetType)
                {
                    case 0: //Junction
                        if (null != pModelInfo.Junctions)
                        {
                            Core.SWMM.Junction pAsset = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (null != pAsset)
                            {
                                ArcGIS.Core.Geometry.MapPoint pt = (ArcGIS.Core.Geometry.MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }
                        break;
                    case 1: //Outfall
                        if (null != pModelInfo.Outfalls)
                        {
                            Core.SWMM.Outfall pAsset = pModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (null != pAsset)
                            {
                                ArcGIS.Core.Geometry.MapPoint pt = (ArcGIS.Core.Geometry.MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }
                        break;
                    case 2: //Divider
                        if (null != pModelInfo.Dividers)
                        {
                            Core.SWMM.Divider pAsset = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (null != pAsset)
                            {
                                ArcGIS.Core.Geometry.MapPoint pt = (ArcGIS.Core.Geometry.MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }
                        break;
                    case 3: //Storage
                        if (null != pModelInfo.Storages)
                        {
                            Core.SWMM.Storage pAsset = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (null != pAsset)
                            {
                                ArcGIS.Core.Geometry.MapPoint pt = (ArcGIS.Core.Geometry.MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }
                        break;
                    // Conduits are code 8 and sit after storage in this switch. Of the SWMM links,
                    // only conduits get a recalculated length.
                    case 8: //Conduit
                        if (null != pModelInfo.Conduits)
                        {
                            Core.SWMM.Conduit pAsset = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (null != pAsset)
                            {
                                // A conduit edit replaces the whole vertex list and both node ids,
                                // then updates the length.
                                ArcGIS.Core.Geometry.Polyline line = (ArcGIS.Core.Geometry.Polyline)pGeo;
                                pAsset.Points = GetVertixPoints(line);
                                pAsset.Length = (float)GetPipeLength(line, false, pAsset.Length);
                                pAsset.FromNodeId = sFromNodeId;
                                pAsset.ToNodeId = sToNodeId;
                            }
                        }
                        break;
                    case 4: //Pump
                        if (null != pModelInfo.Pumps)
                        {
                            Core.SWMM.Pump pAsset = pModelInfo.Pumps.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (null != pAsset)
                            {
                                ArcGIS.Core.Geometry.Polyline line = (ArcGIS.Core.Geometry.Polyline)pGeo;
                                pAsset.Points = GetVertixPoints(line);
                                pAsset.FromNodeId = sFromNodeId;
                                pAsset.ToNodeId = sToNodeId;
                            }
                        }
                        break;
                    case 5: //Orifice
                        if (null != pModelInfo.Orifices)
                        {
                            Core.SWMM.Orifice pAsset = pModelInfo.Orifices.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (null != pAsset)
                            {
                                ArcGIS.Core.Geometry.Polyline line = (ArcGIS.Core.Geometry.Polyline)pGeo;
                                pAsset.Points = GetVertixPoints(line);
                                pAsset.FromNodeId = sFromNodeId;
                                pAsset.ToNodeId = sToNodeId;
                            }
                        }
                        break;
                    case 6: //Weir
                        if (null != pModelInfo.Weirs)
                        {
                            Core.SWMM.Weir pAsset = pModelInfo.Weirs.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (null != pAsset)
                            {
                                ArcGIS.Core.Geometry.Polyline line = (ArcGIS.Core.Geometry.Polyline)pGeo;
                                pAsset.Points = GetVertixPoints(line);
                                pAsset.FromNodeId = sFromNodeId;
                                pAsset.ToNodeId = sToNodeId;
                            }
                        }
                        break;
                    case 7: //Outlet
                        if (null != pModelInfo.Outlets)
                        {
                            Core.SWMM.Outlet pAsset = pModelInfo.Outlets.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (null != pAsset)
                            {
                                ArcGIS.Core.Geometry.Polyline line = (ArcGIS.Core.Geometry.Polyline)pGeo;
                                pAsset.Points = GetVertixPoints(line);
                                pAsset.FromNodeId = sFromNodeId;
                                pAsset.ToNodeId = sToNodeId;
                            }
                        }
                        break;
                    // Subcatchments are polygons, so code 9 must come with a Polygon or the cast
                    // throws.
                    case 9: //Subcatchment
                        if (null != pModelInfo.Subcatchments)
                        {
                            Core.SWMM.Subcatchment pAsset = pModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (null != pAsset)
                            {
                                ArcGIS.Core.Geometry.Polygon poly = (ArcGIS.Core.Geometry.Polygon)pGeo;
                                pAsset.Points = GetVertixPoints(poly);
                                // A positive rArea, such as 2.5, is stored as given. The default
                                // -1, or zero, makes ModelWrapper.GetSubcatchArea compute the area
                                // from the polygon.
                                if (rArea > 0) pAsset.Area = rArea;
                                else pAsset.Area = ModelWrapper.GetSubcatchArea(poly);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            #endregion;

            // Marks the shared asset-service state as changed after any successful edit, whether
            // or not a model object was found.
            Application.AssetService.GetInstance().IsDigitalTwinDirty = true;

            // Has the property window read this asset again so that it shows the updated values,
            // and waits for it before returning.
            await DocWinProperty.Instance.ReadAssetData(pAssetInfo.AssetType, pAssetInfo.AssetID);
            return pAssetInfo;
        }

        /// <summary>
        /// Pulls every link attached to a moved node onto its new location. For each pipe, pump and
        /// valve (water) or conduit, pump, orifice, weir and outlet (SWMM) whose from or to id
        /// equals the node's AssetID, it reads the link feature, moves the matching end vertex to
        /// pGeometry with SnapEndPoints, and stores both the feature and the model's vertex list.
        /// It returns false only for null input or a missing registry or model; any other asset
        /// type returns true after doing nothing.
        /// </summary>
        private static async Task<bool> SnapLinks(Core.Info.AssetInfo pIDInfo, ArcGIS.Core.Geometry.Geometry pGeometry)
        {
            // A null geometry stops here. A geometry that is not a MapPoint gets past this check,
            // because the `as` casts below give null instead of throwing.
            if (null == pIDInfo || null == pGeometry) return false;
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (null == pRegInfo) return false;

            if (pRegInfo.IsWater())
            {
                CyneTra.Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (null == pModelInfo) return false;
                // Feature reads and writes must run on the ArcGIS worker thread, so the whole
                // sweep runs in one queued task and the method waits for it to finish.
                await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
                {
                    // Only node types start a sweep; moving a link, or any other type, leaves
                    // attached features unchanged.
                    switch (pIDInfo.AssetType)
                    {
                        //refresh links geometry
                        case CyneTra.Core.AssetType.JUNCTION:
                        case CyneTra.Core.AssetType.TANK:
                        case CyneTra.Core.AssetType.RESERVOIR:
                            // Links name their end nodes by asset id, so the node's AssetID is the
                            // key that is matched against every link's FromNodeId and ToNodeId.
                            string sNodeId = pIDInfo.AssetID;
                            if (pModelInfo.Pipes != null)
                            {
                                foreach (Core.Water.Pipe pPipe in pModelInfo.Pipes)
                                {
                                    if (pPipe.FromNodeId == sNodeId || pPipe.ToNodeId == sNodeId)
                                    {
                                        // The layer and id field are looked up per attached link.
                                        // A missing layer or field skips only that link.
                                        ArcGIS.Desktop.Mapping.FeatureLayer pPipeLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(CyneTra.Core.AssetType.ASSET_WATER_PIPE));
                                        string sField = pRegInfo.LayerMappingInfo(CyneTra.Core.AssetType.ASSET_WATER_PIPE).IDField;
                                        if (null == pPipeLayer || string.IsNullOrEmpty(sField)) continue;
                                        ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pPipeLayer, sField, pPipe.AssetId);
                                        if (null != pFeature)
                                        {
                                            ArcGIS.Core.Geometry.Geometry pNewPipeGeo = null;
                                            // A link whose from and to ids are both this node only
                                            // has its from end moved, because the else branch is
                                            // skipped.
                                            if (pPipe.FromNodeId == sNodeId)
                                            {
                                                ArcGIS.Core.Geometry.MapPoint pPt = pGeometry as ArcGIS.Core.Geometry.MapPoint;
                                                pNewPipeGeo = SnapEndPoints(pFeature.GetShape(), pPt, null);
                                            }
                                            else
                                            {
                                                ArcGIS.Core.Geometry.MapPoint pPt = pGeometry as ArcGIS.Core.Geometry.MapPoint;
                                                pNewPipeGeo = SnapEndPoints(pFeature.GetShape(), null, pPt);
                                            }
                                            // A null result from SnapEndPoints leaves both the
                                            // feature and the model object unchanged for this
                                            // link.
                                            if (null != pNewPipeGeo)
                                            {
                                                pPipe.Points = GetVertixPoints(pNewPipeGeo);
                                                // Of the water links, only pipes carry a length, so
                                                // pumps and valves below update their vertices only.
                                                pPipe.Length = (float)GetPipeLength(pNewPipeGeo, false, pPipe.Length);
                                                pFeature.SetShape(pNewPipeGeo);
                                                pFeature.Store();
                                            }
                                        }
                                    }
                                }
                            }
                            // Pumps and valves follow the same steps as pipes, with their own
                            // layer type and ID field.
                            if (pModelInfo.Pumps != null)
                            {
                                foreach (Core.Water.Pump pPump in pModelInfo.Pumps)
                                {
                                    if (pPump.FromNodeId == sNodeId || pPump.ToNodeId == sNodeId)
                                    {
                                        ArcGIS.Desktop.Mapping.FeatureLayer pPumpLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(CyneTra.Core.AssetType.ASSET_WATER_PUMP));
                                        string sField = pRegInfo.LayerMappingInfo(CyneTra.Core.AssetType.ASSET_WATER_PUMP).IDField;
                                        if (null == pPumpLayer || string.IsNullOrEmpty(sField)) continue;
                                        ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pPumpLayer, sField, pPump.AssetId);
                                        if (null != pFeature)
                                        {
                                            ArcGIS.Core.Geometry.Geometry pNewPumpGeo = null;
                                            if (pPump.FromNodeId == sNodeId)
                                            {
                                                ArcGIS.Core.Geometry.MapPoint pPt = pGeometry as ArcGIS.Core.Geometry.MapPoint;
                                                pNewPumpGeo = SnapEndPoints(pFeature.GetShape(), pPt, null);
                                            }
                                            else
                                            {
                                                ArcGIS.Core.Geometry.MapPoint pPt = pGeometry as ArcGIS.Core.Geometry.MapPoint;
                                                pNewPumpGeo = SnapEndPoints(pFeature.GetShape(), null, pPt);
                                            }
                                            if (null != pNewPumpGeo)
                                            {
                                                pPump.Points = GetVertixPoints(pNewPumpGeo);
                                                pFeature.SetShape(pNewPumpGeo);
                                                pFeature.Store();
                                            }
                                        }
                                    }
                                }
                            }
                            if (pModelInfo.Valves != null)
                            {
                                foreach (Core.Water.Valve pValve in pModelInfo.Valves)
                                {
                                    if (pValve.FromNodeId == sNodeId || pValve.ToNodeId == sNodeId)
                                    {
                                        ArcGIS.Desktop.Mapping.FeatureLayer pValveLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(CyneTra.Core.AssetType.VALVE));
                                        string sField = pRegInfo.LayerMappingInfo(CyneTra.Core.AssetType.VALVE).IDField;
                                        if (null == pValveLayer || string.IsNullOrEmpty(sField)) continue;
                                        ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pValveLayer, sField, pValve.AssetId);
                                        if (null != pFeature)
                                        {
                                            ArcGIS.Core.Geometry.Geometry pNewValveGeo = null;
                                            if (pValve.FromNodeId == sNodeId)
                                            {
                                                ArcGIS.Core.Geometry.MapPoint pPt = pGeometry as ArcGIS.Core.Geometry.MapPoint;
                                                pNewValveGeo = SnapEndPoints(pFeature.GetShape(), pPt, null);
                                            }
                                            else
                                            {
                                                ArcGIS.Core.Geometry.MapPoint pPt = pGeometry as ArcGIS.Core.Geometry.MapPoint;
                                                pNewValveGeo = SnapEndPoints(pFeature.GetShape(), null, pPt);
                                            }
                                            if (null != pNewValveGeo)
                                            {
                                                pValve.Points = GetVertixPoints(pNewValveGeo);
                                                pFeature.SetShape(pNewValveGeo);
                                                pFeature.Store();
                                            }
                                        }
                                    }
                                }
                            }
                            // Every matching link of each kind has now been snapped and stored one
                            // by one; a link already stored stays saved even if a later one fails.
                            break;
                        default:
                            break;
                    }
                });
            }
            else
            {
                Core.SWMM.SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (null == pModelInfo) return false;
                // SWMM branch: the same sweep over conduits, pumps, orifices, weirs and outlets,
                // with divider and storage nodes included in the node types.
                await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
                {
                    switch (pIDInfo.AssetType)
                    {
                        //refresh links geometry
                        case CyneTra.Core.AssetType.JUNCTION:
                        case CyneTra.Core.AssetType.OUTFALL:
                        case CyneTra.Core.AssetType.DIVIDER:
                        case CyneTra.Core.AssetType.STORAGE:
                            // As in the water branch, links match on the node's AssetID at either
                            // end.
                            string sNodeId = pIDInfo.AssetID;
                            if (pModelInfo.Conduits != null)
                            {
                                foreach (Core.SWMM.Conduit pPipe in pModelInfo.Conduits)
                                {
                                    if (pPipe.FromNodeId == sNodeId || pPipe.ToNodeId == sNodeId)
                                    {
                                        ArcGIS.Desktop.Mapping.FeatureLayer pPipeLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(CyneTra.Core.AssetType.CONDUIT));
                                        string sField = pRegInfo.LayerMappingInfo(CyneTra.Core.AssetType.CONDUIT).IDField;
                                        if (null == pPipeLayer || string.IsNullOrEmpty(sField)) continue;
                                        ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pPipeLayer, sField, pPipe.AssetId);
                                        if (null != pFeature)
                                        {
                                            ArcGIS.Core.Geometry.Geometry pNewPipeGeo = null;
                                            if (pPipe.FromNodeId == sNodeId)
                                            {
                                                ArcGIS.Core.Geometry.MapPoint pPt = pGeometry as ArcGIS.Core.Geometry.MapPoint;
                                                pNewPipeGeo = SnapEndPoints(pFeature.GetShape(), pPt, null);
                                            }
                                            else
                                            {
                                                ArcGIS.Core.Geometry.MapPoint pPt = pGeometry as ArcGIS.Core.Geometry.MapPoint;
                                                pNewPipeGeo = SnapEndPoints(pFeature.GetShape(), null, pPt);
                                            }
                                            if (null != pNewPipeGeo)
                                            {
                                                pPipe.Points = GetVertixPoints(pNewPipeGeo);
                                                // Conduits are the only SWMM links whose length is
                                                // recalculated here; GetPipeLength keeps the old
                                                // value unless automatic length is enabled.
                                                pPipe.Length = GetPipeLength(pNewPipeGeo, false, pPipe.Length);
                                                pFeature.SetShape(pNewPipeGeo);
                                                pFeature.Store();
                                            }
                                        }
                                    }
                                }
                            }
                            if (pModelInfo.Pumps != null)
                            {
                                foreach (Core.SWMM.Pump pPump in pModelInfo.Pumps)
                                {
                                    if (pPump.FromNodeId == sNodeId || pPump.ToNodeId == sNodeId)
                                    {
                                        ArcGIS.Desktop.Mapping.FeatureLayer pPumpLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(CyneTra.Core.AssetType.PUMP));
                                        string sField = pRegInfo.LayerMappingInfo(CyneTra.Core.AssetType.PUMP).IDField;
                                        if (null == pPumpLayer || string.IsNullOrEmpty(sField)) continue;
                                        ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pPumpLayer, sField, pPump.AssetId);
                                        if (null != pFeature)
                                        {
                                            ArcGIS.Core.Geometry.Geometry pNewPumpGeo = null;
                                            if (pPump.FromNodeId == sNodeId)
                                            {
                                                ArcGIS.Core.Geometry.MapPoint pPt = pGeometry as ArcGIS.Core.Geometry.MapPoint;
                                                pNewPumpGeo = SnapEndPoints(pFeature.GetShape(), pPt, null);
                                            }
                                            else
                                            {
                                                ArcGIS.Core.Geometry.MapPoint pPt = pGeometry as ArcGIS.Core.Geometry.MapPoint;
                                                pNewPumpGeo = SnapEndPoints(pFeature.GetShape(), null, pPt);
                                            }
                                            if (null != pNewPumpGeo)
                                            {
                                                pPump.Points = GetVertixPoints(pNewPumpGeo);
                                                pFeature.SetShape(pNewPumpGeo);
                                                pFeature.Store();
                                            }
                                        }
                                    }
                                }
                            }
                            // Orifices, weirs and outlets repeat the conduit steps with their own
                            // layers and do not update a length.
                            if (pModelInfo.Orifices != null)
                            {
                                foreach (Core.SWMM.Orifice pLink in pModelInfo.Orifices)
                                {
                                    if (pLink.FromNodeId == sNodeId || pLink.ToNodeId == sNodeId)
                                    {
                                        ArcGIS.Desktop.Mapping.FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(CyneTra.Core.AssetType.ORIFICE));
                                        string sField = pRegInfo.LayerMappingInfo(CyneTra.Core.AssetType.ORIFICE).IDField;
                                        if (null == pLayer || string.IsNullOrEmpty(sField)) continue;
                                        ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pLayer, sField, pLink.AssetId);
                                        if (null != pFeature)
                                        {
                                            ArcGIS.Core.Geometry.Geometry pNewLinkGeo = null;
                                            if (pLink.FromNodeId == sNodeId)
                                            {
                                                ArcGIS.Core.Geometry.MapPoint pPt = pGeometry as ArcGIS.Core.Geometry.MapPoint;
                                                pNewLinkGeo = SnapEndPoints(pFeature.GetShape(), pPt, null);
                                            }
                                            else
                                            {
                                                ArcGIS.Core.Geometry.MapPoint pPt = pGeometry as ArcGIS.Core.Geometry.MapPoint;
                                                pNewLinkGeo = SnapEndPoints(pFeature.GetShape(), null, pPt);
                                            }
                                            if (null != pNewLinkGeo)
                                            {
                                                pLink.Points = GetVertixPoints(pNewLinkGeo);
                                                pFeature.SetShape(pNewLinkGeo);
                                                pFeature.Store();
                                            }
                                        }
                                    }
                                }
                            }
                            if (pModelInfo.Weirs != null)
                            {
                                foreach (Core.SWMM.Weir pLink in pModelInfo.Weirs)
                                {
                                    if (pLink.FromNodeId == sNodeId || pLink.ToNodeId == sNodeId)
                                    {
                                        ArcGIS.Desktop.Mapping.FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(CyneTra.Core.AssetType.WEIR));
                                        string sField = pRegInfo.LayerMappingInfo(CyneTra.Core.AssetType.WEIR).IDField;
                                        if (null == pLayer || string.IsNullOrEmpty(sField)) continue;
                                        ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pLayer, sField, pLink.AssetId);
                                        if (null != pFeature)
                                        {
                                            ArcGIS.Core.Geometry.Geometry pNewLinkGeo = null;
                                            if (pLink.FromNodeId == sNodeId)
                                            {
                                                ArcGIS.Core.Geometry.MapPoint pPt = pGeometry as ArcGIS.Core.Geometry.MapPoint;
                                                pNewLinkGeo = SnapEndPoints(pFeature.GetShape(), pPt, null);
                                            }
                                            else
                                            {
                                                ArcGIS.Core.Geometry.MapPoint pPt = pGeometry as ArcGIS.Core.Geometry.MapPoint;
                                                pNewLinkGeo = SnapEndPoints(pFeature.GetShape(), null, pPt);
                                            }
                                            if (null != pNewLinkGeo)
                                            {
                                                pLink.Points = GetVertixPoints(pNewLinkGeo);
                                                pFeature.SetShape(pNewLinkGeo);
                                                pFeature.Store();
                                            }
                                        }
                                    }
                                }
                            }
                            if (pModelInfo.Outlets != null)
                            {
                                foreach (Core.SWMM.Outlet pLink in pModelInfo.Outlets)
                                {
                                    if (pLink.FromNodeId == sNodeId || pLink.ToNodeId == sNodeId)
                                    {
                                        ArcGIS.Desktop.Mapping.FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(CyneTra.Core.AssetType.OUTLET));
                                        string sField = pRegInfo.LayerMappingInfo(CyneTra.Core.AssetType.OUTLET).IDField;
                                        if (null == pLayer || string.IsNullOrEmpty(sField)) continue;
                                        ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pLayer, sField, pLink.AssetId);
                                        if (null != pFeature)
                                        {
                                            ArcGIS.Core.Geometry.Geometry pNewLinkGeo = null;
                                            if (pLink.FromNodeId == sNodeId)
                                            {
                                                ArcGIS.Core.Geometry.MapPoint pPt = pGeometry as ArcGIS.Core.Geometry.MapPoint;
                                                pNewLinkGeo = SnapEndPoints(pFeature.GetShape(), pPt, null);
                                            }
                                            else
                                            {
                                                ArcGIS.Core.Geometry.MapPoint pPt = pGeometry as ArcGIS.Core.Geometry.MapPoint;
                                                pNewLinkGeo = SnapEndPoints(pFeature.GetShape(), null, pPt);
                                            }
                                            if (null != pNewLinkGeo)
                                            {
                                                pLink.Points = GetVertixPoints(pNewLinkGeo);
                                                pFeature.SetShape(pNewLinkGeo);
                                                pFeature.Store();
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        default:
                            break;
                    }
                });
            }
            // True means the sweep ran, or that the asset type needed no sweep; it does not report
            // how many links were changed.
            return true;
        }

        /// <summary>
        /// Reconnects one link to new end nodes. A non-empty sFromID or sToID moves that end of the
        /// link feature onto the node's model coordinates and sets that end's id on pAsset; an
        /// empty id leaves that end alone. The feature is looked up by sLinkID on the layer for
        /// nAssetType, and pAsset is updated separately, so the stored shape and the model object
        /// are tied only by these arguments. It returns true once the queued work finishes, even
        /// when that work changed nothing.
        /// </summary>
        public static async Task<bool> SwitchNode(object pAsset, int nAssetType, string sLinkID, string sFromID, string sToID)
        {
            // Returns false only for a null asset, a missing registry or a missing model.
            if (null == pAsset) return false;
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (null == pRegInfo) return false;

            if (pRegInfo.IsWater())
            {
                CyneTra.Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (null == pModelInfo) return false;

                #region read node location
                // Node coordinates are read before entering the queued task. They start at 0 and
                // stay there unless FindNode writes them through the ref arguments.
                System.Double rFromX = 0, rFromY = 0;
                if (!string.IsNullOrEmpty(sFromID))
                    pModelInfo.FindNode(sFromID, ref rFromX, ref rFromY);
                //get to node location
                System.Double rToX = 0, rToY = 0;
                if (!string.IsNullOrEmpty(sToID))
                    pModelInfo.FindNode(sToID, ref rToX, ref rToY);
                #endregion;

                // The layer lookup, feature read and store all run on the ArcGIS worker thread;
                // the method waits for them.
                await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
                {
                    // A missing layer or ID field skips all changes silently, and SwitchNode still
                    // returns true.
                    ArcGIS.Desktop.Mapping.FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                    string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                    if (null != pAssetLayer && !string.IsNullOrEmpty(sIDField))
                    {
                        ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, sLinkID);
                        if (null != pFeature)
                        {
                            // With both ids empty, the shape stays the current one and is stored
                            // again unchanged, while the model keeps its node ids.
                            ArcGIS.Core.Geometry.Geometry line = pFeature.GetShape();
                            if (!string.IsNullOrEmpty(sFromID))
                            {
                                // A null spatial reference is passed when the point is built from
                                // the model's X and Y.
                                ArcGIS.Core.Geometry.MapPoint pPt = ArcGIS.Core.Geometry.MapPointBuilderEx.CreateMapPoint(rFromX, rFromY, null);
                                line = SnapEndPoints(pFeature.GetShape(), pPt, null);
                            }
                            if (!string.IsNullOrEmpty(sToID))
                            {
                                ArcGIS.Core.Geometry.MapPoint pPt = ArcGIS.Core.Geometry.MapPointBuilderEx.CreateMapPoint(rToX, rToY, null);
                                // The to-end snap starts from `line`, which may already have its
                                // from end moved, so giving both ids moves both ends. For example,
                                // sFromID "J1" and sToID "J2" put the first vertex on J1 and the
                                // last on J2.
                                line = SnapEndPoints(line, null, pPt);
                            }
                            // A null result from SnapEndPoints skips the model and feature
                            // updates.
                            if (null != line)
                            {
                                // The model object's runtime type picks the branch; water pipes,
                                // pumps and valves are handled here.
                                if (pAsset is CyneTra.Core.Water.Pipe)
                                {
                                    Core.Water.Pipe pLink = (Core.Water.Pipe)pAsset;
                                    // If either new id already equals either current end id, the
                                    // work stops before anything is stored. For example, a link
                                    // J1→J2 asked to move its from end to J2 is left unchanged.
                                    // This `return` only leaves the lambda, so SwitchNode still
                                    // returns true.
                                    if (pLink.FromNodeId == sFromID || pLink.FromNodeId == sToID
                                        || pLink.ToNodeId == sFromID || pLink.ToNodeId == sToID) return;
                                    // The model's vertices and length are rebuilt from the snapped
                                    // line before the node ids change, so that both describe the
                                    // new connection.
                                    pLink.Points = GetVertixPoints(line);
                                    pLink.Length = (float)GetPipeLength(line, false, pLink.Length);
                                    if (!string.IsNullOrEmpty(sFromID))
                                    {
                                        pLink.FromNodeId = sFromID;
                                    }
                                    if (!string.IsNullOrEmpty(sToID))
                                    {
                                        pLink.ToNodeId = sToID;
                                    }
                                }
                                else if (pAsset is CyneTra.Core.Water.Pump)
                                {
                                    Core.Water.Pump pLink = (Core.Water.Pump)pAsset;
                                    if (pLink.FromNodeId == sFromID || pLink.FromNodeId == sToID
                                        || pLink.ToNodeId == sFromID || pLink.ToNodeId == sToID) return;
                                    pLink.Points = GetVertixPoints(line);
                                    if (!string.IsNullOrEmpty(sFromID))
                                    {
                                        pLink.FromNodeId = sFromID;
                                    }
                                    if (!string.IsNullOrEmpty(sToID))
                                    {
                                        pLink.ToNodeId = sToID;
                                    }
                                }
                                else if (pAsset is CyneTra.Core.Water.Valve)
                                {
                                    Core.Water.Valve pLink = (Core.Water.Valve)pAsset;
                                    if (pLink.FromNodeId == sFromID || pLink.FromNodeId == sToID
                                        || pLink.ToNodeId == sFromID || pLink.ToNodeId == sToID) return;
                                    pLink.Points = GetVertixPoints(line);
                                    if (!string.IsNullOrEmpty(sFromID))
                                    {
                                        pLink.FromNodeId = sFromID;
                                    }
                                    if (!string.IsNullOrEmpty(sToID))
                                    {
                                        pLink.ToNodeId = sToID;
                                    }
                                }
                                else
                                {
                                    // Any other model object type leaves the feature unstored,
                                    // even though the line was already snapped.
                                    return;
                                }
                                // The feature is saved only after the model object has been
                                // updated.
                                pFeature.SetShape(line);
                                pFeature.Store();
                            }
                        }
                    }
                });
            }
            else
            {
                // SWMM branch: the same steps as the water branch, with conduits, pumps, orifices,
                // weirs and outlets as the link types.
                CyneTra.Core.SWMM.SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (null == pModelInfo) return false;

                #region read node location
                System.Double rFromX = 0, rFromY = 0;
                if (!string.IsNullOrEmpty(sFromID))
                    pModelInfo.FindNode(sFromID, ref rFromX, ref rFromY);
                //get to node location
                System.Double rToX = 0, rToY = 0;
                if (!string.IsNullOrEmpty(sToID))
                    pModelInfo.FindNode(sToID, ref rToX, ref rToY);
                #endregion;

                // As in the water branch, node coordinates were read before this queued task, and
                // a missing layer or feature leaves everything unchanged.
                await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
                {
                    ArcGIS.Desktop.Mapping.FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                    string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                    if (null != pAssetLayer && !string.IsNullOrEmpty(sIDField))
                    {
                        ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, sLinkID);
                        if (null != pFeature)
                        {
                            ArcGIS.Core.Geometry.Geometry line = pFeature.GetShape();
                            if (!string.IsNullOrEmpty(sFromID))
                            {
                                ArcGIS.Core.Geometry.MapPoint pPt = ArcGIS.Core.Geometry.MapPointBuilderEx.CreateMapPoint(rFromX, rFromY, null);
                                line = SnapEndPoints(pFeature.GetShape(), pPt, null);
                            }
                            if (!string.IsNullOrEmpty(sToID))
                            {
                                ArcGIS.Core.Geometry.MapPoint pPt = ArcGIS.Core.Geometry.MapPointBuilderEx.CreateMapPoint(rToX, rToY, null);
                                line = SnapEndPoints(line, null, pPt);
                            }
                            if (null != line)
                            {
                                // Only conduits have their length recalculated in this branch; the
                                // other SWMM links update vertices and node ids only.
                                if (pAsset is Core.SWMM.Conduit)
                                {
                                    Core.SWMM.Conduit pLink = (Core.SWMM.Conduit)pAsset;
                                    // A new id that matches either current end stops the work for
                                    // this link, with no store; the method still returns true.
                                    if (pLink.FromNodeId == sFromID || pLink.FromNodeId == sToID
                                        || pLink.ToNodeId == sFromID || pLink.ToNodeId == sToID) return;
                                    pLink.Points = GetVertixPoints(line);
                                    pLink.Length = (float)GetPipeLength(line, false, pLink.Length);
                                    if (!string.IsNullOrEmpty(sFromID))
                                    {
                                        pLink.FromNodeId = sFromID;
                                    }
                                    if (!string.IsNullOrEmpty(sToID))
                                    {
                                        pLink.ToNodeId = sToID;
                                    }
                                }
                                else if (pAsset is Core.SWMM.Pump)
                                {
                                    Core.SWMM.Pump pLink = (Core.SWMM.Pump)pAsset;
                                    if (pLink.FromNodeId == sFromID || pLink.FromNodeId == sToID
                                        || pLink.ToNodeId == sFromID || pLink.ToNodeId == sToID) return;
                                    pLink.Points = GetVertixPoints(line);
                                    if (!string.IsNullOrEmpty(sFromID))
                                    {
                                        pLink.FromNodeId = sFromID;
                                    }
                                    if (!string.IsNullOrEmpty(sToID))
                                    {
                                        pLink.ToNodeId = sToID;
                                    }
                                }
                                else if (pAsset is Core.SWMM.Orifice)
                                {
                                    Core.SWMM.Orifice pLink = (Core.SWMM.Orifice)pAsset;
                                    if (pLink.FromNodeId == sFromID || pLink.FromNodeId == sToID
                                        || pLink.ToNodeId == sFromID || pLink.ToNodeId == sToID) return;
                                    pLink.Points = GetVertixPoints(line);
                                    if (!string.IsNullOrEmpty(sFromID))
                                    {
                                        pLink.FromNodeId = sFromID;
                                    }
                                    if (!string.IsNullOrEmpty(sToID))
                                    {
                                        pLink.ToNodeId = sToID;
                                    }
                                }
                                else if (pAsset is Core.SWMM.Weir)
                                {
                                    Core.SWMM.Weir pLink = (Core.SWMM.Weir)pAsset;
                                    if (pLink.FromNodeId == sFromID || pLink.FromNodeId == sToID
                                        || pLink.ToNodeId == sFromID || pLink.ToNodeId == sToID) return;
                                    pLink.Points = GetVertixPoints(line);
                                    if (!string.IsNullOrEmpty(sFromID))
                                    {
                                        pLink.FromNodeId = sFromID;
                                    }
                                    if (!string.IsNullOrEmpty(sToID))
                                    {
                                        pLink.ToNodeId = sToID;
                                    }
                                }
                                else if (pAsset is Core.SWMM.Outlet)
                                {
                                    Core.SWMM.Outlet pLink = (Core.SWMM.Outlet)pAsset;
                                    if (pLink.FromNodeId == sFromID || pLink.FromNodeId == sToID
                                        || pLink.ToNodeId == sFromID || pLink.ToNodeId == sToID) return;
                                    pLink.Points = GetVertixPoints(line);
                                    if (!string.IsNullOrEmpty(sFromID))
                                    {
                                        pLink.FromNodeId = sFromID;
                                    }
                                    if (!string.IsNullOrEmpty(sToID))
                                    {
                                        pLink.ToNodeId = sToID;
                                    }
                                }
                                else
                                {
                                    // Any model type not listed here leaves the snapped line
                                    // unstored.
                                    return;
                                }
                                pFeature.SetShape(line);
                                pFeature.Store();
                            }
                        }
                    }
                });
            }
            // Returns true after the queued work ends, whether or not a feature was found or
            // stored.
            return true;
        }
        /// <summary>
        /// Update asset graphic
        /// </summary>
        public static async Task<bool> UpdateAssetGraphicAsync(int nAssetType, string sAssetID, ArcGIS.Core.Geometry.Geometry pGeometry, string sFromNodeID = "", string sToNodeID = "")
        {
            // Builds a minimal AssetInfo holding only the type and id, which is all the other
            // overload reads.
            return await UpdateAssetGraphicAsync(new CyneTra.Core.Info.AssetInfo() { AssetType = nAssetType, AssetID = sAssetID }, pGeometry, sFromNodeID, sToNodeID);
        }

        /// <summary>
        /// Writes pGeometry to the asset's feature, along with any non-empty node ids, and saves
        /// it. It returns false, with a message for the layer and ID-field cases, when the input,
        /// registry, layer or ID field is missing. Once past those checks it returns true even if
        /// no feature has the asset id, so true does not confirm that a feature was written.
        /// </summary>
        public static async Task<bool> UpdateAssetGraphicAsync(Core.Info.AssetInfo pIDInfo, ArcGIS.Core.Geometry.Geometry pGeometry, string sFromNodeID = "", string sToNodeID = "")
        {
            if (null == pIDInfo || null == pGeometry) return false;
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (null == pRegInfo) return false;
            // The registry maps the asset type to a layer name; the message is shown only for a
            // missing layer, not for a null input.
            ArcGIS.Desktop.Mapping.FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(pIDInfo.AssetType));
            if (null == pAssetLayer)
            {
                Application.ServiceModule.ShowMsg("Could not find the asset layer.");
                return false;
            }
            // The ID field is the attribute used to find the feature by its asset id.
            string sIDField = pRegInfo.LayerMappingInfo(pIDInfo.AssetType).IDField;
            if (string.IsNullOrEmpty(sIDField))
            {
                Application.ServiceModule.ShowMsg("ID field is empty.");
                return false;
            }
            // The feature is read, edited and saved on the ArcGIS worker thread; the method waits
            // for this before returning.
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
            {
                ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, pIDInfo.AssetID);
                if (null != pFeature)
                {
                    // An empty node id leaves the existing attribute unchanged; it does not clear
                    // it.
                    if (!string.IsNullOrEmpty(sFromNodeID))
                    {
                        // The configured from-id field is tried first. FindField returns -1 when a
                        // name is missing, so an unset or unknown name falls back to a field
                        // literally named "FromNodeId".
                        string sField = pRegInfo.LayerMappingInfo(pIDInfo.AssetType).FromIDField;
                        int nFld = -1;
                        if (!string.IsNullOrEmpty(sField))
                        {
                            nFld = pFeature.FindField(sField);
                        }
                        if (nFld < 0) nFld = pFeature.FindField("FromNodeId");
                        // If neither field exists, the node id is not written, and the shape is
                        // still saved.
                        if (nFld > -1) pFeature[nFld] = sFromNodeID;
                    }
                    if (!string.IsNullOrEmpty(sToNodeID))
                    {
                        string sField = pRegInfo.LayerMappingInfo(pIDInfo.AssetType).ToIDField;
                        int nFld = -1;
                        if (!string.IsNullOrEmpty(sField))
                        {
                            nFld = pFeature.FindField(sField);
                        }
                        if (nFld < 0) nFld = pFeature.FindField("ToNodeId");
                        if (nFld > -1) pFeature[nFld] = sToNodeID;
                    }
                    // The shape and any node-id attributes are saved together by this single Store
                    // call.
                    pFeature.SetShape(pGeometry);
                    pFeature.Store();
                    // Redraws the active map view so the edited feature appears straight away.
                    ArcGIS.Desktop.Mapping.MapView.Active.Redraw(false);
                }
            });
            // Reaches here whether or not the feature was found.
            return true;
        }

        /// <summary>
        /// Converts the active map into a local scene when ArcGIS reports that the conversion is
        /// allowed. The queued task is not awaited, so the method returns before the conversion
        /// finishes and no failure inside it reaches the caller.
        /// </summary>
        public static void Create3DView()
        {
            // With no map on the active view, nothing happens.
            ArcGIS.Desktop.Mapping.Map pMap = ArcGIS.Desktop.Mapping.MapView.Active.Map;
            if (null == pMap) return;

            ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                // CanConvertMap is checked first so that maps that cannot become a local scene are
                // left as they are.
                bool bCanConvert = ArcGIS.Desktop.Mapping.MapFactory.Instance.CanConvertMap(pMap, ArcGIS.Desktop.Mapping.MapConversionType.SceneLocal);
                if (bCanConvert) ArcGIS.Desktop.Mapping.MapFactory.Instance.ConvertMap(pMap, ArcGIS.Desktop.Mapping.MapConversionType.SceneLocal, true);
            });
        }


        /// <summary>
        /// 计算管段的长度
        /// </summary>
        public static double GetPipeLength(ArcGIS.Core.Geometry.Geometry pPipeGeo, bool bForceAutoLen = false, double rOriginalLen = 1000)
        {
            // Returns a link length in model units. Unless the registry's EditAutoLength is on or
            // bForceAutoLen is true, rOriginalLen comes back unchanged; the default is 1000.
            // Otherwise the geometry's length is multiplied by LengthScale and rounded to two
            // decimals.
            try
            {
                double rLen = rOriginalLen;
                CyneTra.Core.Info.AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
                // Callers pass the model's current length so that turning automatic length off
                // keeps the value stored in the model.
                if (!pRegInfo.EditAutoLength && !bForceAutoLen) return rLen;
                // Example: a 250.456 unit line with LengthScale 1 gives 250.456, which rounds to
                // 250.46; with LengthScale 0.5 it gives 125.228, which rounds to 125.23.
                rLen = ArcGIS.Core.Geometry.GeometryEngine.Instance.Length(pPipeGeo) * CyneTra.Application.AssetService.GetInstance().AssetRegInfo.LengthScale;
                // Math.Round uses banker's rounding here, so 1.005 stored as a double may round to
                // 1 rather than 1.01.
                return Math.Round(rLen, 2);
            }
            catch
            {
                // Any exception, including a null registry or a geometry that the engine rejects,
                // returns 0 instead of the original length.
                return 0;
            }
        }

    }
}
