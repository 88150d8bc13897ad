/*
 * Keeps the link features of a network model in step with one of its nodes, for when that node is
 * deleted or moved. DeleteFeaturesRelateByNode works only on a water model: it finds each pipe,
 * pump and valve whose FromNodeId or ToNodeId equals the node's AssetID, deletes its map feature
 * and info-table entry, and then drops it from the model's list. UpdateFeaturesRelateByNode
 * handles water and SWMM models: it reshapes each connected link's line with SnapEndPoints against
 * the node's new point, stores the feature and refreshes the link's cached vertices. Both methods
 * rebuild an AssetRegInfo from the current layer mapping on every call and turn an integer asset
 * type into a layer name and ID field. Links are processed one at a time, awaiting each feature
 * lookup in turn.
 */
using ArcGIS.Core.Attributes;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Templates;
using ArcGIS.Desktop.Framework.Threading;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.Internal.CIM;
using System.Threading.Tasks;
using CyneTra.Core.SWMM;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// The node is matched by AssetID alone against each link's FromNodeId and ToNodeId, so any
        /// link touching the node on either end is removed. Any model type other than WaterModel
        /// returns without changing anything, including SWMM models.
        /// </summary>
        public static async Task DeleteFeaturesRelateByNode(AssetInfo pIDInfo, CyneTraModel pModel)
        {
            // The model is cast by its declared ModelType, so the cast result is used without a
            // null check.
            if (pModel.ModelType == WaterModelType.WaterModel)
            {
                WaterModel pWaterModel = pModel as WaterModel;
                WaterModelInfo pModelInfo = pWaterModel.Info;
                // Built fresh from the setting's LayerMapping each call, so a mapping change takes
                // effect on the next delete without caching.
                AssetRegInfo pRegInfo = AssetRegInfo.BuildFromAssetRegInfo(ModelService.GetInstance().modelSetting.LayerMapping);
                if (pModelInfo.Pipes != null)
                {
                    // ToList takes a snapshot, so the loop below iterates a separate list while
                    // the model's own Pipes list is only changed afterwards by RemoveAll.
                    List<Pipe> pPipes = pModelInfo.Pipes.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();
                    if (pPipes.Count > 0)
                    {
                        // The code pairs asset type 5 with pipes in the water model; this number
                        // selects both the layer and the info table entry.
                        int nAssetType = 5;
                        FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        // If the layer or its ID field is missing, this link type is skipped
                        // entirely: no features are deleted, no info-table entries removed and the
                        // model list keeps its pipes.
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (Pipe p in pPipes)
                            {
                                // Looks up the feature by the pipe's AssetId in the mapped ID
                                // field; a pipe with no matching feature still has its info-table
                                // entry removed below.
                                Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, p.AssetId);
                                if (pFeature != null)
                                    pFeature.Delete();

                                // Runs whether or not a feature was found, so the model's tables
                                // and the map can end up with the pipe gone from one but never
                                // present in the other.
                                ModelService.GetInstance().RemoveInfoTableELm(nAssetType, p.AssetId);
                            }

                            // Uses the same predicate as the snapshot, so it removes the same
                            // pipes provided the list was not changed during the awaits above.
                            pModelInfo.Pipes.RemoveAll(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID);
                        }
                    }
                    
                }
                // Same three-step pattern as pipes: delete the feature, remove the info-table
                // entry, then drop matching items from the model list.
                if (pModelInfo.Pumps != null)
                {
                    List<CyneTra.Core.Water.Pump> pPumps = pModelInfo.Pumps.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();
                    if (pPumps.Count > 0)
                    {
                        // The water model pairs asset type 3 with pumps.
                        int nAssetType = 3;
                        FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (CyneTra.Core.Water.Pump p in pPumps)
                            {
                                Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, p.AssetId);
                                if (pFeature != null)
                                    pFeature.Delete();

                                ModelService.GetInstance().RemoveInfoTableELm(nAssetType, p.AssetId);
                            }

                            // Removal from the model list happens only after every feature lookup
                            // has been awaited, so a lookup failure partway leaves all pumps still
                            // listed.
                            pModelInfo.Pumps.RemoveAll(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID);
                        }
                    }

                }
                // Valves follow the same pattern as pipes and pumps.
                if (pModelInfo.Valves != null)
                {
                    List<Valve> pValves = pModelInfo.Valves.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();
                    if (pValves.Count > 0)
                    {
                        // The water model pairs asset type 4 with valves; the SWMM branch of
                        // UpdateFeaturesRelateByNode uses 4 for pumps, so the number's meaning
                        // depends on the model type.
                        int nAssetType = 4;
                        FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (Valve p in pValves)
                            {
                                Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, p.AssetId);
                                if (pFeature != null)
                                    pFeature.Delete();

                                ModelService.GetInstance().RemoveInfoTableELm(nAssetType, p.AssetId);
                            }

                            // As with the other link types, valves are dropped from the model even
                            // if their features were not found.
                            pModelInfo.Valves.RemoveAll(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID);
                        }
                    }

                }

            }
        }



        /// <summary>
        /// Takes the node's new location as a MapPoint and moves the matching end of each connected
        /// link. Unlike the delete method it neither removes info-table entries nor changes the
        /// model's link lists; it only rewrites geometry and cached points.
        /// </summary>
        public static async Task UpdateFeaturesRelateByNode(AssetIDInfo pIDInfo, MapPoint pGeometry, CyneTraModel pModel)
        {
            // Water models update pipes, pumps and valves; the SWMM branch below updates conduits,
            // pumps, orifices, weirs and outlets; other model types are left unchanged.
            if (pModel.ModelType == WaterModelType.WaterModel)
            {
                WaterModel pWaterModel = pModel as WaterModel;
                WaterModelInfo pModelInfo = pWaterModel.Info;
                // Rebuilt each call like in the delete method, so the asset type numbers below
                // resolve through the current layer mapping.
                AssetRegInfo pRegInfo = AssetRegInfo.BuildFromAssetRegInfo(ModelService.GetInstance().modelSetting.LayerMapping);
                if (pModelInfo.Pipes != null)
                {
                    // The snapshot is only read here, so iterating it is independent of the model
                    // list.
                    List<Pipe> pPipes = pModelInfo.Pipes.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();
                    if (pPipes.Count > 0)
                    {
                        // Same pipe asset type as in the delete method.
                        int nAssetType = 5;
                        FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        // A missing layer or ID field leaves the pipes' features and cached points
                        // untouched.
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (Pipe p in pPipes)
                            {
                                Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, p.AssetId);
                                if (pFeature != null)
                                {
                                    Geometry line;
                                    // The from end is checked first, so for a link whose
                                    // FromNodeId and ToNodeId both equal the node, only the start
                                    // point is passed to SnapEndPoints. Otherwise the point goes
                                    // as the second argument for the start and the third for the
                                    // end, with null in the other slot.
                                    if (p.FromNodeId == pIDInfo.AssetID)
                                        line = SnapEndPoints(pFeature.GetShape(), pGeometry, null);
                                    else
                                        line = SnapEndPoints(pFeature.GetShape(), null, pGeometry);

                                    // A null result from SnapEndPoints skips the write, leaving
                                    // both the stored feature and the model's cached values as
                                    // before.
                                    if (line != null)
                                    {
                                        pFeature.SetShape(line);
                                        pFeature.Store();

                                        // The feature is stored first, then the model's cached
                                        // vertices and length are recomputed from the same new
                                        // line so the two agree.
                                        p.Points = GetVertixPoints(line);
                                        p.Length = (float)GetPipeLength(line, false);
                                    }
                                }
                            }
                        }
                    }

                }
                // Pumps take the same path as pipes but only refresh Points; no length is computed
                // for them.
                if (pModelInfo.Pumps != null)
                {
                    List<CyneTra.Core.Water.Pump> pPumps = pModelInfo.Pumps.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();
                    if (pPumps.Count > 0)
                    {
                        // Asset type 3 for water-model pumps, matching the delete method.
                        int nAssetType = 3;
                        FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (CyneTra.Core.Water.Pump p in pPumps)
                            {
                                Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, p.AssetId);
                                if (pFeature != null)
                                {
                                    Geometry line;
                                    if (p.FromNodeId == pIDInfo.AssetID)
                                        line = SnapEndPoints(pFeature.GetShape(), pGeometry, null);
                                    else
                                        line = SnapEndPoints(pFeature.GetShape(), null, pGeometry);

                                    if (line != null)
                                    {
                                        pFeature.SetShape(line);
                                        pFeature.Store();

                                        // Only the vertex list is refreshed for pumps; they carry
                                        // no length update here.
                                        p.Points = GetVertixPoints(line);
                                    }
                                }
                            }
                        }
                    }

                }
                if (pModelInfo.Valves != null)
                {
                    // Valves follow the pump pattern: reshape, store, refresh Points only.
                    List<Valve> pValves = pModelInfo.Valves.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();
                    if (pValves.Count > 0)
                    {
                        // Asset type 4 for water-model valves, matching the delete method.
                        int nAssetType = 4;
                        FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (Valve p in pValves)
                            {
                                Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, p.AssetId);
                                if (pFeature != null)
                                {
                                    Geometry line;
                                    if (p.FromNodeId == pIDInfo.AssetID)
                                        line = SnapEndPoints(pFeature.GetShape(), pGeometry, null);
                                    else
                                        line = SnapEndPoints(pFeature.GetShape(), null, pGeometry);

                                    if (line != null)
                                    {
                                        pFeature.SetShape(line);
                                        pFeature.Store();

                                        // As for pumps, only Points is refreshed for valves.
                                        p.Points = GetVertixPoints(line);
                                    }
                                }
                            }
                        }
                    }

                }

            }
            else if(pModel.ModelType == WaterModelType.SWMMModel)
            {
                // The SWMM model has its own info type and link lists, but the per-link steps are
                // the same as in the water branch.
                SWMMModel pSWMMModel = pModel as SWMMModel;
                SWMMModelInfo pModelInfo = pSWMMModel.Info;
                // Same layer mapping source as the water branch; the SWMM asset type numbers below
                // are looked up through it.
                AssetRegInfo pRegInfo = AssetRegInfo.BuildFromAssetRegInfo(ModelService.GetInstance().modelSetting.LayerMapping);
                if (pModelInfo.Conduits != null)
                {
                    // Conduits are the SWMM links whose length is kept, like water pipes.
                    List<Conduit> pPipes = pModelInfo.Conduits.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();
                    if (pPipes.Count > 0)
                    {
                        // The code pairs asset type 8 with conduits.
                        int nAssetType = 8;
                        FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (Conduit p in pPipes)
                            {
                                Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, p.AssetId);
                                if (pFeature != null)
                                {
                                     Geometry line;
                                    if (p.FromNodeId == pIDInfo.AssetID)
                                        line = SnapEndPoints(pFeature.GetShape(), pGeometry, null);
                                    else
                                        line = SnapEndPoints(pFeature.GetShape(), null, pGeometry);

                                    if (line != null)
                                    {
                                        pFeature.SetShape(line);
                                        pFeature.Store();

                                        p.Points = GetVertixPoints(line);
                                        // Length is recomputed only for conduits in this branch,
                                        // as pipes are in the water branch; pumps, orifices, weirs
                                        // and outlets update points only.
                                        p.Length = (float)GetPipeLength(line, false);
                                    }
                                }
                            }
                        }
                    }

                }
                if (pModelInfo.Pumps != null)
                {
                    // Fully qualified because both CyneTra.Core.Water and CyneTra.Core.SWMM are
                    // imported and each declares a Pump type.
                    List<CyneTra.Core.SWMM.Pump> pPumps = pModelInfo.Pumps.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();
                    if (pPumps.Count > 0)
                    {
                        // In the SWMM model pumps use asset type 4, which the water model uses for
                        // valves.
                        int nAssetType = 4;
                        FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (CyneTra.Core.SWMM.Pump p in pPumps)
                            {
                                Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, p.AssetId);
                                if (pFeature != null)
                                {
                                    Geometry line;
                                    if (p.FromNodeId == pIDInfo.AssetID)
                                        line = SnapEndPoints(pFeature.GetShape(), pGeometry, null);
                                    else
                                        line = SnapEndPoints(pFeature.GetShape(), null, pGeometry);

                                    if (line != null)
                                    {
                                        pFeature.SetShape(line);
                                        pFeature.Store();

                                        // Only the vertex list is refreshed for SWMM pumps.
                                        p.Points = GetVertixPoints(line);
                                    }
                                }
                            }
                        }
                    }

                }

                if (pModelInfo.Orifices != null)
                {
                    // Orifices follow the same reshape, store and refresh-points steps.
                    List<Orifice> pOrifices = pModelInfo.Orifices.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();
                    if (pOrifices.Count > 0)
                    {
                        // The code pairs asset type 5 with orifices here, while the water branch
                        // uses 5 for pipes.
                        int nAssetType = 5;
                        FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (Orifice p in pOrifices)
                            {
                                Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, p.AssetId);
                                if (pFeature != null)
                                {
                                    Geometry line;
                                    if (p.FromNodeId == pIDInfo.AssetID)
                                        line = SnapEndPoints(pFeature.GetShape(), pGeometry, null);
                                    else
                                        line = SnapEndPoints(pFeature.GetShape(), null, pGeometry);

                                    if (line != null)
                                    {
                                        pFeature.SetShape(line);
                                        pFeature.Store();

                                        p.Points = GetVertixPoints(line);
                                    }
                                }
                            }
                        }
                    }

                }

                if (pModelInfo.Weirs != null)
                {
                    // Weirs follow the same steps as orifices.
                    List<Weir> pWeirs = pModelInfo.Weirs.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();
                    if (pWeirs.Count > 0)
                    {
                        // The code pairs asset type 6 with weirs.
                        int nAssetType = 6;
                        FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (Weir p in pWeirs)
                            {
                                Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, p.AssetId);
                                if (pFeature != null)
                                {
                                    Geometry line;
                                    if (p.FromNodeId == pIDInfo.AssetID)
                                        line = SnapEndPoints(pFeature.GetShape(), pGeometry, null);
                                    else
                                        line = SnapEndPoints(pFeature.GetShape(), null, pGeometry);

                                    if (line != null)
                                    {
                                        pFeature.SetShape(line);
                                        pFeature.Store();

                                        p.Points = GetVertixPoints(line);
                                    }
                                }
                            }
                        }
                    }
                }

                // Outlets are the last SWMM link type handled; the same steps apply.
                if (pModelInfo.Outlets != null)
                {
                    List<Outlet> pOutlets = pModelInfo.Outlets.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();
                    if (pOutlets.Count > 0)
                    {
                        // The code pairs asset type 7 with outlets.
                        int nAssetType = 7;
                        FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        string sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (Outlet p in pOutlets)
                            {
                                Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, p.AssetId);
                                if (pFeature != null)
                                {
                                    Geometry line;
                                    if (p.FromNodeId == pIDInfo.AssetID)
                                        line = SnapEndPoints(pFeature.GetShape(), pGeometry, null);
                                    else
                                        line = SnapEndPoints(pFeature.GetShape(), null, pGeometry);

                                    if (line != null)
                                    {
                                        pFeature.SetShape(line);
                                        pFeature.Store();

                                        // The cached points are updated only after Store, so they
                                        // reflect the geometry now saved in the layer.
                                        p.Points = GetVertixPoints(line);
                                    }
                                }
                            }
                        }
                    }

                }

            }
        }



    }

}
