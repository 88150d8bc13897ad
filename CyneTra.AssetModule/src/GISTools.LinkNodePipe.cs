/*
 * Moves or deletes the link features (pipes, pumps, valves, conduits, orifices, weirs, outlets)
 * attached to one network node, keeping the GIS layers and the in-memory model lists in step. Both
 * methods take the node's AssetID and a ComputationType, and pick the water or sewer model from
 * ModelService. For each link collection they find the links whose FromNodeId or ToNodeId equals
 * that node. They then resolve the link type's feature layer and ID field through the asset
 * registry and fetch each link's feature by its AssetId. LinkNodePipe rewrites each feature's
 * shape toward the node's new point and copies the resulting vertices, and for pipes and conduits
 * the length, into the model entry. RemoveLinkNodePipe deletes those features, drops their
 * info-table rows and removes the entries from the model lists.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// Reshapes every link attached to the node pIDInfo.AssetID so it meets pGeometry, then
        /// writes the new shape to the layer and the model. Only WaterNetwork and SewerNetwork are
        /// handled; any other nType returns without doing anything. Link types are processed one
        /// after another, and each feature lookup is awaited in turn, so features are updated one
        /// at a time.
        /// </summary>
        public async Task LinkNodePipe(CyneTra.Core.Info.AssetInfo pIDInfo, ArcGIS.Core.Geometry.MapPoint pGeometry, Core.ComputationType nType)
        {
            // The registry is read once here and shared by every branch below to map an asset type
            // number to its layer name and ID field.
            CyneTra.Core.Info.AssetRegInfo pRegInfo = ModelService.GetInstance().GetAssetRegInfo();

            if (nType == Core.ComputationType.WaterNetwork)
            {
                // The water model holds separate Pipes, Pumps and Valves lists, and each is
                // checked for null on its own, so a model that lacks one kind of link still has
                // its other kinds handled.
                var pModelInfo = ModelService.GetInstance().GetModelInfo<WaterModelInfo>();
                if (pModelInfo.Pipes != null)
                {
                    // ToList takes a snapshot of the matching links before the awaited loop runs.
                    // A link touches this node if either end names it; for example, with node N7,
                    // a pipe N7→N9 and a pipe N3→N7 both match.
                    var pPipes = pModelInfo.Pipes.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();

                    // With no connected pipes, the layer and field lookups are skipped entirely.
                    if (pPipes.Count > 0)
                    {
                        // The enum is cast to int because the registry's GetLayerName and
                        // LayerMappingInfo take the asset type as a number.
                        int nAssetType = (int)Core.Water.WaterAssetType.Pipe;
                        var pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        var sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        // If the pipe layer is not in the map, or the registry gives no ID field,
                        // no pipe is reshaped and the model entries keep their old Points and
                        // Length.
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (var pInfo in pPipes)
                            {
                                // The feature is found by matching the registry's ID field against
                                // the model entry's AssetId. A null result means the layer has no
                                // such row, and that link is then skipped.
                                ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, pInfo.AssetId);
                                if (pFeature != null)
                                {
                                    //연결선의 끝점정보 도형정보 변경
                                    ArcGIS.Core.Geometry.Geometry pLine;
                                    // The branch decides which end of the line receives the point.
                                    // When the node is the link's from-node, pGeometry goes in
                                    // SnapEndPoints' second argument. Otherwise it goes in the
                                    // third, with null in the second. If both ends name this node,
                                    // only the from-node branch runs.
                                    if (pInfo.FromNodeId == pIDInfo.AssetID)
                                    {
                                        // Example: for pipe N7→N9 with node N7, this call is
                                        // SnapEndPoints(shape, pGeometry).
                                        pLine = SnapEndPoints(pFeature.GetShape(), pGeometry);
                                    }
                                    else
                                    {
                                        // Example: for pipe N3→N7 with node N7, this call is
                                        // SnapEndPoints(shape, null, pGeometry).
                                        pLine = SnapEndPoints(pFeature.GetShape(), null, pGeometry);
                                    }

                                    // A null result leaves both the stored feature and the model
                                    // entry unchanged.
                                    if (pLine != null)
                                    {
                                        // SetShape only changes the feature in memory. Store is
                                        // what writes the edited row back to its table, so both
                                        // calls are needed, in this order.
                                        pFeature.SetShape(pLine);
                                        pFeature.Store();
                                        // Points is taken from pLine, the geometry just stored, so
                                        // the model's vertex list matches the layer exactly.
                                        pInfo.Points = GetVertixPoints(pLine);

                                        // Only pipes get their Length recomputed here, from the
                                        // new geometry; pumps and valves below update only their
                                        // Points.
                                        pInfo.Length = GetPipeLength(pLine);
                                    }
                                }
                            }
                        }
                    }
                }
                // 펌프

                if (pModelInfo.Pumps != null)
                {
                    // Pumps go through the same filter-and-reshape steps as pipes, but against the
                    // pump layer and its own ID field from the registry.
                    var pPumps = pModelInfo.Pumps.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();

                    if (pPumps.Count > 0)
                    {
                        // WaterAssetType.Pump selects the water pump layer. The sewer branch uses
                        // a different enum, SWMMAssetType.Pump, so the two registry entries are
                        // separate.
                        int nAssetType = (int)Core.Water.WaterAssetType.Pump;
                        var pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        var sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (var pInfo in pPumps)
                            {
                                ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, pInfo.AssetId);
                                if (pFeature != null)
                                {
                                    ArcGIS.Core.Geometry.Geometry pLine;
                                    // Same end selection as for pipes: the from-node end takes the
                                    // point in the second argument, the to-node end in the third.
                                    if (pInfo.FromNodeId == pIDInfo.AssetID)
                                    {
                                        pLine = SnapEndPoints(pFeature.GetShape(), pGeometry);
                                    }
                                    else
                                    {
                                        pLine = SnapEndPoints(pFeature.GetShape(), null, pGeometry);
                                    }

                                    // After a reshape, the pump keeps its model length because
                                    // only Points is refreshed.
                                    if (pLine != null)
                                    {
                                        pFeature.SetShape(pLine);
                                        pFeature.Store();
                                        // The vertex list is rebuilt from the new geometry so the
                                        // model and the stored feature hold the same points.
                                        pInfo.Points = GetVertixPoints(pLine);
                                    }
                                }
                            }
                        }
                    }
                }

                // 밸브
                if (pModelInfo.Valves != null)
                {
                    // Valves are matched on either end in the same way and reshaped against the
                    // water valve layer.
                    var pValves = pModelInfo.Valves.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();

                    if (pValves.Count > 0)
                    {
                        // The valve layer and ID field are resolved separately, so a missing valve
                        // layer skips only the valves.
                        int nAssetType = (int)Core.Water.WaterAssetType.Valve;
                        var pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        var sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (var pInfo in pValves)
                            {
                                ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, pInfo.AssetId);
                                if (pFeature != null)
                                {
                                    ArcGIS.Core.Geometry.Geometry pLine;
                                    // The from-node check comes first, so a valve whose two ends
                                    // are both this node gets the point in the from position only.
                                    if (pInfo.FromNodeId == pIDInfo.AssetID)
                                    {
                                        pLine = SnapEndPoints(pFeature.GetShape(), pGeometry);
                                    }
                                    else
                                    {
                                        pLine = SnapEndPoints(pFeature.GetShape(), null, pGeometry);
                                    }

                                    if (pLine != null)
                                    {
                                        pFeature.SetShape(pLine);
                                        pFeature.Store();
                                        // Like pumps, valves store the new geometry and refresh
                                        // Points, but their length is not recalculated.
                                        pInfo.Points = GetVertixPoints(pLine);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (nType == Core.ComputationType.SewerNetwork)
            {
                // The sewer branch reads the SWMM model, whose link collections are Conduits,
                // Pumps, Orifices, Weirs and Outlets. Each is again checked for null separately.
                var pModelInfo = ModelService.GetInstance().GetModelInfo<SWMMModelInfo>();
                if (pModelInfo.Conduits != null)
                {
                    // Conduits are matched on either end; the snapshot list is what the awaited
                    // loop walks.
                    var pPipes = pModelInfo.Conduits.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();

                    if (pPipes.Count > 0)
                    {
                        // SWMMAssetType.Conduit picks the conduit layer and its ID field from the
                        // same registry used for the water branch.
                        int nAssetType = (int)Core.SWMM.SWMMAssetType.Conduit;
                        var pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        var sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (var pInfo in pPipes)
                            {
                                ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, pInfo.AssetId);
                                if (pFeature != null)
                                {
                                    //연결선의 끝점정보 도형정보 변경
                                    ArcGIS.Core.Geometry.Geometry pLine;
                                    // As for water pipes, the node's role on this conduit decides
                                    // whether the point goes in the second or the third
                                    // SnapEndPoints argument.
                                    if (pInfo.FromNodeId == pIDInfo.AssetID)
                                    {
                                        pLine = SnapEndPoints(pFeature.GetShape(), pGeometry);
                                    }
                                    else
                                    {
                                        pLine = SnapEndPoints(pFeature.GetShape(), null, pGeometry);
                                    }

                                    if (pLine != null)
                                    {
                                        pFeature.SetShape(pLine);
                                        pFeature.Store();
                                        pInfo.Points = GetVertixPoints(pLine);

                                        // Unlike the water pipe call, GetPipeLength receives false
                                        // and the conduit's current Length as extra arguments. The
                                        // result is narrowed to float to match the conduit's
                                        // Length. The old Length is read before the assignment
                                        // replaces it.
                                        pInfo.Length = (float)GetPipeLength(pLine, false, pInfo.Length);
                                    }
                                }
                            }
                        }
                    }
                }

                // Sewer pumps are handled with the same steps as water pumps, but they come from
                // the SWMM model's Pumps list.
                if (pModelInfo.Pumps != null)
                {
                    var pPumps = pModelInfo.Pumps.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();

                    if (pPumps.Count > 0)
                    {
                        // The sewer pump type maps to its own layer and ID field, separate from
                        // the water pump entry.
                        int nAssetType = (int)Core.SWMM.SWMMAssetType.Pump;
                        var pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        var sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (var pInfo in pPumps)
                            {
                                ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, pInfo.AssetId);
                                if (pFeature != null)
                                {
                                    ArcGIS.Core.Geometry.Geometry pLine;
                                    // The from-node end takes pGeometry in the second argument,
                                    // and the to-node end takes it in the third.
                                    if (pInfo.FromNodeId == pIDInfo.AssetID)
                                    {
                                        pLine = SnapEndPoints(pFeature.GetShape(), pGeometry);
                                    }
                                    else
                                    {
                                        pLine = SnapEndPoints(pFeature.GetShape(), null, pGeometry);
                                    }

                                    if (pLine != null)
                                    {
                                        pFeature.SetShape(pLine);
                                        pFeature.Store();
                                        // Only the vertex list is refreshed for sewer pumps; no
                                        // length is recomputed.
                                        pInfo.Points = GetVertixPoints(pLine);
                                    }
                                }
                            }
                        }
                    }
                }

                // Orifices go through the same steps. A missing Orifices list leaves the weirs and
                // outlets below unaffected.
                if (pModelInfo.Orifices != null)
                {
                    var pOrifices = pModelInfo.Orifices.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();

                    if (pOrifices.Count > 0)
                    {
                        // The orifice layer and ID field are looked up by SWMMAssetType.Orifice.
                        int nAssetType = (int)Core.SWMM.SWMMAssetType.Orifice;
                        var pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        var sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (var pInfo in pOrifices)
                            {
                                ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, pInfo.AssetId);
                                if (pFeature != null)
                                {
                                    ArcGIS.Core.Geometry.Geometry pLine;
                                    // The end is chosen from the orifice's own FromNodeId, the
                                    // same way as for the other link types.
                                    if (pInfo.FromNodeId == pIDInfo.AssetID)
                                    {
                                        pLine = SnapEndPoints(pFeature.GetShape(), pGeometry);
                                    }
                                    else
                                    {
                                        pLine = SnapEndPoints(pFeature.GetShape(), null, pGeometry);
                                    }

                                    if (pLine != null)
                                    {
                                        pFeature.SetShape(pLine);
                                        pFeature.Store();
                                        // Points is rebuilt from the stored geometry; the orifice
                                        // has no length update.
                                        pInfo.Points = GetVertixPoints(pLine);
                                    }
                                }
                            }
                        }
                    }
                }

                // Weirs are matched on either end and reshaped against the weir layer.
                if (pModelInfo.Weirs != null)
                {
                    var pWeirs = pModelInfo.Weirs.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();

                    if (pWeirs.Count > 0)
                    {
                        // If SWMMAssetType.Weir has no layer in the map or no ID field, only the
                        // weirs are skipped.
                        int nAssetType = (int)Core.SWMM.SWMMAssetType.Weir;
                        var pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        var sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (var pInfo in pWeirs)
                            {
                                ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, pInfo.AssetId);
                                if (pFeature != null)
                                {
                                    ArcGIS.Core.Geometry.Geometry pLine;
                                    // The from-node check first, then the to-node position, same
                                    // as every other link type.
                                    if (pInfo.FromNodeId == pIDInfo.AssetID)
                                    {
                                        pLine = SnapEndPoints(pFeature.GetShape(), pGeometry);
                                    }
                                    else
                                    {
                                        pLine = SnapEndPoints(pFeature.GetShape(), null, pGeometry);
                                    }

                                    if (pLine != null)
                                    {
                                        pFeature.SetShape(pLine);
                                        pFeature.Store();
                                        pInfo.Points = GetVertixPoints(pLine);
                                    }
                                }
                            }
                        }
                    }
                }

                // Outlets are the last sewer link type handled. Their results follow the same null
                // and empty rules as the others.
                if (pModelInfo.Outlets != null)
                {
                    var pOutlets = pModelInfo.Outlets.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();

                    if (pOutlets.Count > 0)
                    {
                        // The outlet layer and ID field come from the registry entry for
                        // SWMMAssetType.Outlet.
                        int nAssetType = (int)Core.SWMM.SWMMAssetType.Outlet;
                        var pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        var sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (var pInfo in pOutlets)
                            {
                                ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, pInfo.AssetId);
                                if (pFeature != null)
                                {
                                    ArcGIS.Core.Geometry.Geometry pLine;
                                    // The outlet's FromNodeId decides whether pGeometry fills the
                                    // second or the third SnapEndPoints argument.
                                    if (pInfo.FromNodeId == pIDInfo.AssetID)
                                    {
                                        pLine = SnapEndPoints(pFeature.GetShape(), pGeometry);
                                    }
                                    else
                                    {
                                        pLine = SnapEndPoints(pFeature.GetShape(), null, pGeometry);
                                    }

                                    if (pLine != null)
                                    {
                                        pFeature.SetShape(pLine);
                                        pFeature.Store();
                                        // After storing the reshaped outlet, only its Points are
                                        // refreshed from the new line.
                                        pInfo.Points = GetVertixPoints(pLine);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every link attached to the node pIDInfo.AssetID from three places: the feature
        /// layer, the info table through RemoveInfoTableELm, and the model's link list. As in
        /// LinkNodePipe, only the water and sewer computation types do anything.
        /// </summary>
        public async Task RemoveLinkNodePipe(CyneTra.Core.Info.AssetInfo pIDInfo, ArcGIS.Core.Geometry.MapPoint pGeometry, Core.ComputationType nType)
        {
            // The registry supplies, for each link type number, the layer name and ID field used
            // to find the features to delete.
            CyneTra.Core.Info.AssetRegInfo pRegInfo = ModelService.GetInstance().GetAssetRegInfo();

            // Only the water and sewer model types are branched on; other values fall through with
            // nothing removed.
            if (nType == Core.ComputationType.WaterNetwork)
            {
                var pModelInfo = ModelService.GetInstance().GetModelInfo<WaterModelInfo>();
                if (pModelInfo.Pipes != null)
                {
                    // The snapshot is taken before anything is deleted, so the loop walks a fixed
                    // list even though Pipes is changed by RemoveAll afterward.
                    var pPipes = pModelInfo.Pipes.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();

                    if (pPipes.Count > 0)
                    {
                        int nAssetType = (int)Core.Water.WaterAssetType.Pipe;
                        var pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        var sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        // When the layer or ID field is missing, the whole removal for this type
                        // is skipped. The features, the info-table rows and the Pipes entries then
                        // all stay in place.
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (var pInfo in pPipes)
                            {
                                // The feature is found by the pipe's AssetId in the registry's ID
                                // field, the same lookup LinkNodePipe uses.
                                ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, pInfo.AssetId);
                                if (pFeature != null)
                                {
                                    // Delete removes the row from the layer's table. If no feature
                                    // is found, nothing is deleted, but the steps below still run.
                                    pFeature.Delete();
                                }
                                // The info-table row is dropped for every matched pipe, whether or
                                // not its feature was found in the layer.
                                ModelService.GetInstance().RemoveInfoTableELm(nAssetType, pInfo.AssetId);
                            }

                            // RemoveAll uses the same predicate as the snapshot, so it removes
                            // exactly the pipes processed above. For example, with node N7, both
                            // N7→N9 and N3→N7 are removed.
                            pModelInfo.Pipes.RemoveAll(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID);
                        }
                    }
                }

                // Pumps are removed with the same three steps: delete the feature, drop the
                // info-table row, then remove the list entries.
                if (pModelInfo.Pumps != null)
                {
                    var pPumps = pModelInfo.Pumps.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();

                    if (pPumps.Count > 0)
                    {
                        // The water pump type number is used both for the layer lookup and as the
                        // table key in RemoveInfoTableELm.
                        int nAssetType = (int)Core.Water.WaterAssetType.Pump;
                        var pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        var sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (var pInfo in pPumps)
                            {
                                ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, pInfo.AssetId);
                                if (pFeature != null)
                                {
                                    pFeature.Delete();
                                }
                                // This runs for every pump in the snapshot, including pumps whose
                                // layer feature was not found.
                                ModelService.GetInstance().RemoveInfoTableELm(nAssetType, pInfo.AssetId);
                            }

                            // The list entries are removed only after the loop, so the snapshot
                            // and the list agree while the features are being deleted.
                            pModelInfo.Pumps.RemoveAll(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID);
                        }
                    }
                }

                // Valves are the last water link type; a null Valves list is skipped without
                // affecting the pipes and pumps above.
                if (pModelInfo.Valves != null)
                {
                    var pValves = pModelInfo.Valves.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();

                    if (pValves.Count > 0)
                    {
                        // The valve type number picks the layer and is passed to
                        // RemoveInfoTableELm as the table key.
                        int nAssetType = (int)Core.Water.WaterAssetType.Valve;
                        var pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        var sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (var pInfo in pValves)
                            {
                                ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, pInfo.AssetId);
                                if (pFeature != null)
                                {
                                    pFeature.Delete();
                                }
                                ModelService.GetInstance().RemoveInfoTableELm(nAssetType, pInfo.AssetId);
                            }

                            // Every valve with this node at either end is dropped from the model
                            // list, matching the snapshot handled in the loop.
                            pModelInfo.Valves.RemoveAll(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID);
                        }
                    }
                }
            }
            else if (nType == Core.ComputationType.SewerNetwork)
            {
                // The sewer branch removes conduits, pumps, orifices, weirs and outlets from the
                // SWMM model in that order, each type independently.
                var pModelInfo = ModelService.GetInstance().GetModelInfo<SWMMModelInfo>();
                if (pModelInfo.Conduits != null)
                {
                    var pPipes = pModelInfo.Conduits.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();

                    if (pPipes.Count > 0)
                    {
                        // The conduit type number drives both the layer lookup and the info-table
                        // removal.
                        int nAssetType = (int)Core.SWMM.SWMMAssetType.Conduit;
                        var pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        var sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (var pInfo in pPipes)
                            {
                                ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, pInfo.AssetId);
                                if (pFeature != null)
                                {
                                    pFeature.Delete();
                                }
                                // The info-table row goes even when no conduit feature exists in
                                // the layer, keeping the table in step with the model list below.
                                ModelService.GetInstance().RemoveInfoTableELm(nAssetType, pInfo.AssetId);
                            }

                            // This is the same predicate as the snapshot, so the conduits removed
                            // here are the ones whose features were just deleted.
                            pModelInfo.Conduits.RemoveAll(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID);
                        }
                    }
                }

                if (pModelInfo.Pumps != null)
                {
                    var pPumps = pModelInfo.Pumps.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();

                    if (pPumps.Count > 0)
                    {
                        // SWMMAssetType.Pump, not the water pump type, is used here, so the sewer
                        // pump layer and table are the ones changed.
                        int nAssetType = (int)Core.SWMM.SWMMAssetType.Pump;
                        var pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        var sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (var pInfo in pPumps)
                            {
                                ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, pInfo.AssetId);
                                if (pFeature != null)
                                {
                                    pFeature.Delete();
                                }
                                // Each sewer pump's info-table row is removed by the same type
                                // number that located its layer.
                                ModelService.GetInstance().RemoveInfoTableELm(nAssetType, pInfo.AssetId);
                            }

                            pModelInfo.Pumps.RemoveAll(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID);
                        }
                    }
                }

                if (pModelInfo.Orifices != null)
                {
                    var pOrifices = pModelInfo.Orifices.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();

                    if (pOrifices.Count > 0)
                    {
                        // The orifice layer, ID field and info-table key all come from
                        // SWMMAssetType.Orifice.
                        int nAssetType = (int)Core.SWMM.SWMMAssetType.Orifice;
                        var pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        var sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (var pInfo in pOrifices)
                            {
                                ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, pInfo.AssetId);
                                if (pFeature != null)
                                {
                                    pFeature.Delete();
                                }
                                // Orifice info-table rows are dropped for every matched orifice,
                                // whether or not its feature was found.
                                ModelService.GetInstance().RemoveInfoTableELm(nAssetType, pInfo.AssetId);
                            }

                            pModelInfo.Orifices.RemoveAll(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID);
                        }
                    }
                }

                if (pModelInfo.Weirs != null)
                {
                    var pWeirs = pModelInfo.Weirs.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();

                    if (pWeirs.Count > 0)
                    {
                        // Weirs follow the same removal order: features first, then info-table
                        // rows, then the model list.
                        int nAssetType = (int)Core.SWMM.SWMMAssetType.Weir;
                        var pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        var sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (var pInfo in pWeirs)
                            {
                                ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, pInfo.AssetId);
                                if (pFeature != null)
                                {
                                    pFeature.Delete();
                                }
                                ModelService.GetInstance().RemoveInfoTableELm(nAssetType, pInfo.AssetId);
                            }

                            // After this call no weir in the model refers to the node at either
                            // end.
                            pModelInfo.Weirs.RemoveAll(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID);
                        }
                    }
                }

                if (pModelInfo.Outlets != null)
                {
                    var pOutlets = pModelInfo.Outlets.Where(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID).ToList();

                    if (pOutlets.Count > 0)
                    {
                        // Outlets are the final link type; a missing outlet layer or ID field
                        // leaves them untouched.
                        int nAssetType = (int)Core.SWMM.SWMMAssetType.Outlet;
                        var pAssetLayer = LayerWrapper.GetFeatureLayer(pRegInfo.GetLayerName(nAssetType));
                        var sIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
                        if (pAssetLayer != null && !string.IsNullOrEmpty(sIDField))
                        {
                            foreach (var pInfo in pOutlets)
                            {
                                ArcGIS.Core.Data.Feature pFeature = await LayerWrapper.GetFeatureByID(pAssetLayer, sIDField, pInfo.AssetId);
                                if (pFeature != null)
                                {
                                    pFeature.Delete();
                                }
                                // The outlet's info-table row is removed by its AssetId under the
                                // outlet type number.
                                ModelService.GetInstance().RemoveInfoTableELm(nAssetType, pInfo.AssetId);
                            }

                            // Removing the list entries last means the loop above never sees the
                            // list change while it runs.
                            pModelInfo.Outlets.RemoveAll(p => p.FromNodeId == pIDInfo.AssetID || p.ToNodeId == pIDInfo.AssetID);
                        }
                    }
                }
            }
        }
    }
}
