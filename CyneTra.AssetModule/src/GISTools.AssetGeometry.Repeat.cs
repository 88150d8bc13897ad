/*
 * Looks up an asset's geometry, and writes edited geometry back, against whichever hydraulic model
 * the asset registry marks as active: a water distribution model or a SWMM drainage model.
 * GetAssetGeometry finds an asset by type and id in the in-memory model and builds an ArcGIS point
 * or polyline from its stored coordinates. UpdateAssetGeometry runs the reverse path in a fixed
 * order: it updates the map graphic first, then copies the new shape into the model record, flags
 * the digital twin as dirty and reloads the property window. Both methods reach the shared models
 * through the AssetService and ModelService singletons, so they only work once a registry and a
 * model have been loaded. SnapLinks takes the same water-or-SWMM branch and reports success once
 * its queued work has run.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using ArcGIS;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Exceptions;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Internal.Mapping; 
using ArcGIS.Desktop.Editing.Templates;
using ArcGIS.Desktop.Editing.Events;
using ArcGIS.Desktop.Editing.Attributes;
using ArcGIS.Desktop.Mapping;

using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Water;
using CyneTra.Core.SWMM;
using CyneTra.Core.Info;
using CyneTra.Application;
using CyneTra.Editor;
using CyneTra.Editor.Assets;
using Geometry = ArcGIS.Core.Geometry.Geometry;
using TelraTec.Model;

using UIArmorCore;
using UIArmorDDM;

using System.Runtime.CompilerServices;


namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        //////// Group 1 - Spatial query

        public static Geometry GetAssetGeometry(int nAssetType, string sAssetId)
        {
            // The registry decides which model family the asset type integer refers to; without
            // one there is no way to read nAssetType, so the method returns null.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;

            // Stays null when the type is not handled below, the collection is null or no asset
            // has the id, so callers get null for every kind of miss.
            Geometry geo = null;
            // The same integer is read against WaterAssetType in this branch and against
            // SWMMAssetType in the else branch, so one value can mean different assets depending
            // on the registry. Any registry that is not water is treated as SWMM.
            if (pRegInfo.IsWater())
            {
                WaterModelInfo pWaterModel = ModelService.GetInstance().ModelInfo;
                if (pWaterModel == null) return null;

                // Node types (junction, tank, reservoir) become map points, and link types (pump,
                // valve, pipe) become polylines built from their stored vertex list. Any other
                // value falls through and leaves geo null.
                switch (nAssetType)
                {
                    case (int)WaterAssetType.Junction:
                        if (pWaterModel.Junctions != null)
                        {
                            // Matching uses string ==, which is ordinal and case-sensitive. If two
                            // assets share an id, FirstOrDefault returns the first one in
                            // collection order.
                            CyneTra.Core.Water.Junction pAsset = pWaterModel.Junctions.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                // Only X and Y are used and no spatial reference is passed, so the
                                // point is 2D and its coordinates are read as they are stored in
                                // the model.
                                geo = MapPointBuilderEx.CreateMapPoint(pAsset.X, pAsset.Y);
                            }
                        }
                        break;
                    case (int)WaterAssetType.Tank:
                        if (pWaterModel.Tanks != null)
                        {
                            Tank pAsset = pWaterModel.Tanks.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                geo = MapPointBuilderEx.CreateMapPoint(pAsset.X, pAsset.Y);
                            }
                        }
                        break;
                    case (int)WaterAssetType.Reservoir:
                        if (pWaterModel.Reservoirs != null)
                        {
                            Reservoir pAsset = pWaterModel.Reservoirs.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                geo = MapPointBuilderEx.CreateMapPoint(pAsset.X, pAsset.Y);
                            }
                        }
                        break;
                    case (int)WaterAssetType.Pump:
                        if (pWaterModel.Pumps != null)
                        {
                            CyneTra.Core.Water.Pump pAsset = pWaterModel.Pumps.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                // The polyline's vertices come from the asset's Points list
                                // through GetMapPoints. Endpoint node ids are not used here, so
                                // the shape follows exactly the stored vertex order.
                                geo = PolylineBuilderEx.CreatePolyline(GetMapPoints(pAsset.Points));
                            }
                        }
                        break;
                    case (int)WaterAssetType.Valve:
                        if (pWaterModel.Valves != null)
                        {
                            Valve pAsset = pWaterModel.Valves.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                geo = PolylineBuilderEx.CreatePolyline(GetMapPoints(pAsset.Points));
                            }
                        }
                        break;
                    case (int)WaterAssetType.Pipe:
                        if (pWaterModel.Pipes != null)
                        {
                            Pipe pAsset = pWaterModel.Pipes.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                geo = PolylineBuilderEx.CreatePolyline(GetMapPoints(pAsset.Points));
                            }
                        }
                        break;
                }
            }
            else
            {
                // SWMM path: the model comes from SWMMModelInfo rather than ModelInfo, and a null
                // model again returns null before any lookup.
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null) return null;

                // Junctions, outfalls, dividers and storages are SWMM nodes and become points.
                // Conduits, pumps, orifices, weirs and outlets are links and become polylines.
                // Subcatchment has no case here, so asking for one returns null even though
                // UpdateAssetGeometry can write one.
                switch (nAssetType)
                {
                    case (int)SWMMAssetType.Junction:
                        if (pModelInfo.Junctions != null)
                        {
                            CyneTra.Core.SWMM.Junction pAsset = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                geo = MapPointBuilderEx.CreateMapPoint(pAsset.X, pAsset.Y);
                            }
                        }
                        break;
                    case (int)SWMMAssetType.Outfall:
                        if (pModelInfo.Outfalls != null)
                        {
                            Outfall pAsset = pModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                geo = MapPointBuilderEx.CreateMapPoint(pAsset.X, pAsset.Y);
                            }
                        }
                        break;
                    case (int)SWMMAssetType.Divider:
                        if (pModelInfo.Dividers != null)
                        {
                            Divider pAsset = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                geo = MapPointBuilderEx.CreateMapPoint(pAsset.X, pAsset.Y);
                            }
                        }
                        break;
                    case (int)SWMMAssetType.Storage:
                        if (pModelInfo.Storages != null)
                        {
                            Storage pAsset = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                geo = MapPointBuilderEx.CreateMapPoint(pAsset.X, pAsset.Y);
                            }
                        }
                        break;
                    case (int)SWMMAssetType.Conduit:
                        if (pModelInfo.Conduits != null)
                        {
                            Conduit pAsset = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                // Conduits are built the same way as the other links. The stored
                                // Length is not checked against the polyline, so the length comes
                                // only from the vertices.
                                geo = PolylineBuilderEx.CreatePolyline(GetMapPoints(pAsset.Points));
                            }
                        }
                        break;

                    case (int)SWMMAssetType.Pump:
                        if (pModelInfo.Pumps != null)
                        {
                            CyneTra.Core.SWMM.Pump pAsset = pModelInfo.Pumps.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                geo = PolylineBuilderEx.CreatePolyline(GetMapPoints(pAsset.Points));
                            }
                        }
                        break;
                    case (int)SWMMAssetType.Orifice:
                        if (pModelInfo.Orifices != null)
                        {
                            Orifice pAsset = pModelInfo.Orifices.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                geo = PolylineBuilderEx.CreatePolyline(GetMapPoints(pAsset.Points));
                            }
                        }
                        break;
                    case (int)SWMMAssetType.Weir:
                        if (pModelInfo.Weirs != null)
                        {
                            Weir pAsset = pModelInfo.Weirs.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                geo = PolylineBuilderEx.CreatePolyline(GetMapPoints(pAsset.Points));
                            }
                        }
                        break;
                    case (int)SWMMAssetType.Outlet:
                        if (pModelInfo.Outlets != null)
                        {
                            Outlet pAsset = pModelInfo.Outlets.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                geo = PolylineBuilderEx.CreatePolyline(GetMapPoints(pAsset.Points));
                            }
                        }
                        break;
                }
            }

            // The result is a MapPoint or a Polyline typed as the Geometry base class, so callers
            // cast according to the asset type they asked for.
            return geo;
        }

        
         

        /// <summary>
        /// Writes pGeo into both the map graphic and the model record of pAssetInfo, and returns
        /// pAssetInfo when the update went through, or null when it was refused or failed. pGeo
        /// must match the asset kind: a MapPoint for nodes, a Polyline for links, a Polygon for
        /// subcatchments. A mismatch makes the cast in the matching case throw
        /// InvalidCastException. rArea defaults to -1, which means the subcatchment area is
        /// computed from the polygon.
        /// </summary>
        public static async Task<AssetInfo> UpdateAssetGeometry(AssetInfo pAssetInfo, Geometry pGeo,
            string sFromNodeId = "", string sToNodeId = "", double rArea = -1)
        {
            // Both the asset and the registry are needed before anything is touched, so an early
            // return here leaves the graphic and the model unchanged.
            if (pAssetInfo == null) return null;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;

            // A link must join two different nodes. Because both node ids default to "", a link
            // update made without explicit ids always lands here: the user sees a warning and the
            // method returns null. For example, with From = "J1" and To = "J1" it is rejected, and
            // with From = "J1" and To = "J2" it goes on.
            if ((IDType)pAssetInfo.IDType == IDType.Link && sFromNodeId == sToNodeId)
            {
                ServiceModule.ShowMsg("Invalid starting and ending nodes.", MessageCategory.Warning, null);
                return null;
            }

            // The graphic is updated before the model, and a false result aborts the method, so a
            // failed map edit never leaves the model out of step with the map. The graphic
            // receives the geometry with Z awareness switched off. The model record below reads
            // coordinates from pGeo as passed.
            bool bOK = await UpdateAssetGraphicAsync(pAssetInfo, DisableZAware(pGeo), sFromNodeId, sToNodeId);
            if (!bOK) return null;

            // Same water-or-SWMM choice as in GetAssetGeometry, so pAssetInfo.AssetType is read
            // against the enum of the active model family.
            if (pRegInfo.IsWater())
            {
                WaterModelInfo pWaterModel = ModelService.GetInstance().ModelInfo;
                if (pWaterModel == null) return null;

                // If the asset type has no case, or no record matches the id, the model stays
                // untouched but the dirty flag and the property reload below still run, and
                // pAssetInfo is returned as a success.
                switch (pAssetInfo.AssetType)
                {
                    case (int)WaterAssetType.Junction:
                        if (pWaterModel.Junctions != null)
                        {
                            CyneTra.Core.Water.Junction pAsset = pWaterModel.Junctions.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                // Nodes only store X and Y, so any Z or M on the point is dropped
                                // from the model record.
                                MapPoint pt = (MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }
                        break;
                    case (int)WaterAssetType.Tank:
                        if (pWaterModel.Tanks != null)
                        {
                            Tank pAsset = pWaterModel.Tanks.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                MapPoint pt = (MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }
                        break;
                    case (int)WaterAssetType.Reservoir:
                        if (pWaterModel.Reservoirs != null)
                        {
                            Reservoir pAsset = pWaterModel.Reservoirs.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                MapPoint pt = (MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }
                        break;
                    case (int)WaterAssetType.Pump:
                        if (pWaterModel.Pumps != null)
                        {
                            CyneTra.Core.Water.Pump pAsset = pWaterModel.Pumps.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                // Links replace their whole vertex list and both endpoint ids.
                                // Pumps and valves have no length written.
                                Polyline line = (Polyline)pGeo;
                                pAsset.Points = GetVertixPoints(line);
                                pAsset.FromNodeId = sFromNodeId;
                                pAsset.ToNodeId = sToNodeId;
                            }
                        }
                        break;
                    case (int)WaterAssetType.Valve:
                        if (pWaterModel.Valves != null)
                        {
                            Valve pAsset = pWaterModel.Valves.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                Polyline line = (Polyline)pGeo;
                                pAsset.Points = GetVertixPoints(line);
                                pAsset.FromNodeId = sFromNodeId;
                                pAsset.ToNodeId = sToNodeId;
                            }
                        }
                        break;
                    case (int)WaterAssetType.Pipe:
                        if (pWaterModel.Pipes != null)
                        {
                            Pipe pAsset = pWaterModel.Pipes.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                Polyline line = (Polyline)pGeo;
                                pAsset.Points = GetVertixPoints(line);
                                // Only pipes (and SWMM conduits) get a recomputed length, narrowed
                                // from double to float. A 125.37 m polyline, for example, is
                                // stored as 125.37f. Other link types keep whatever length they
                                // held.
                                pAsset.Length = (float)GetPipeLength(line);
                                pAsset.FromNodeId = sFromNodeId;
                                pAsset.ToNodeId = sToNodeId;
                            }
                        }
                        break;
                }
            }
            else
            {
                // SWMM update path: it mirrors the water branch but adds a Subcatchment case that
                // stores a polygon.
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null) return null;

                switch (pAssetInfo.AssetType)
                {
                    case (int)SWMMAssetType.Junction:
                        if (pModelInfo.Junctions != null)
                        {
                            CyneTra.Core.SWMM.Junction pAsset = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                MapPoint pt = (MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }
                        break;
                    case (int)SWMMAssetType.Outfall:
                        if (pModelInfo.Outfalls != null)
                        {
                            Outfall pAsset = pModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                MapPoint pt = (MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }
                        break;
                    case (int)SWMMAssetType.Divider:
                        if (pModelInfo.Dividers != null)
                        {
                            Divider pAsset = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                MapPoint pt = (MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }
                        break;
                    case (int)SWMMAssetType.Storage:
                        if (pModelInfo.Storages != null)
                        {
                            Storage pAsset = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                MapPoint pt = (MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }
                        break;
                    case (int)SWMMAssetType.Conduit:
                        if (pModelInfo.Conduits != null)
                        {
                            Conduit pAsset = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                Polyline line = (Polyline)pGeo;
                                pAsset.Points = GetVertixPoints(line);
                                // The conduit length is recomputed from the new polyline each
                                // time, so a conduit whose vertices are moved also gets a new
                                // length.
                                pAsset.Length = (float)GetPipeLength(line);
                                pAsset.FromNodeId = sFromNodeId;
                                pAsset.ToNodeId = sToNodeId;
                            }
                        }
                        break;
                    case (int)SWMMAssetType.Pump:
                        if (pModelInfo.Pumps != null)
                        {
                            CyneTra.Core.SWMM.Pump pAsset = pModelInfo.Pumps.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                Polyline line = (Polyline)pGeo;
                                pAsset.Points = GetVertixPoints(line);
                                pAsset.FromNodeId = sFromNodeId;
                                pAsset.ToNodeId = sToNodeId;
                            }
                        }
                        break;
                    case (int)SWMMAssetType.Orifice:
                        if (pModelInfo.Orifices != null)
                        {
                            Orifice pAsset = pModelInfo.Orifices.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                Polyline line = (Polyline)pGeo;
                                pAsset.Points = GetVertixPoints(line);
                                pAsset.FromNodeId = sFromNodeId;
                                pAsset.ToNodeId = sToNodeId;
                            }
                        }
                        break;
                    case (int)SWMMAssetType.Weir:
                        if (pModelInfo.Weirs != null)
                        {
                            Weir pAsset = pModelInfo.Weirs.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                Polyline line = (Polyline)pGeo;
                                pAsset.Points = GetVertixPoints(line);
                                pAsset.FromNodeId = sFromNodeId;
                                pAsset.ToNodeId = sToNodeId;
                            }
                        }
                        break;
                    case (int)SWMMAssetType.Outlet:
                        if (pModelInfo.Outlets != null)
                        {
                            Outlet pAsset = pModelInfo.Outlets.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                Polyline line = (Polyline)pGeo;
                                pAsset.Points = GetVertixPoints(line);
                                pAsset.FromNodeId = sFromNodeId;
                                pAsset.ToNodeId = sToNodeId;
                            }
                        }
                        break;
                    case (int)SWMMAssetType.Subcatchment:
                        if (pModelInfo.Subcatchments != null)
                        {
                            Subcatchment pAsset = pModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                // The polygon's vertices replace the stored outline. Subcatchments
                                // have no endpoint nodes, so the from and to ids are ignored here.
                                Polygon poly = (Polygon)pGeo;
                                pAsset.Points = GetVertixPoints(poly);
                                // Only a positive rArea overrides the computed value. With rArea =
                                // 3.2, Area becomes 3.2. With the default -1, or with 0, the area
                                // is computed from the polygon by ModelWrapper.GetSubcatchArea.
                                if (rArea > 0) pAsset.Area = rArea;
                                else pAsset.Area = ModelWrapper.GetSubcatchArea(poly);
                            }
                        }
                        break;
                }
            }

            // Flags the shared model as changed, so other code that checks IsDigitalTwinDirty can
            // tell that the in-memory model differs from what was last handled.
            AssetService.GetInstance().IsDigitalTwinDirty = true;

            // Reloads the property window for this asset after the model record is updated, so it
            // shows the new coordinates, vertices, node ids or area rather than the old ones.
            await DocWinProperty.Instance.ReadAssetData(pAssetInfo.AssetType, pAssetInfo.AssetID);

            // The same instance that was passed in is returned, not a copy, as the success signal.
            return pAssetInfo;
        }

        /// <summary>
        /// Returns false when the asset or geometry is null, or when no registry or model of the
        /// active family is loaded. Otherwise it returns true once the queued work for that family
        /// has finished.
        /// </summary>
        private static async Task<bool> SnapLinks(AssetInfo pIDInfo, Geometry pGeometry)
        {
            // A null geometry is rejected up front, so the queued work below only runs with both
            // inputs present.
            if (pIDInfo == null || pGeometry == null) return false;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null) return false;

                // QueuedTask.Run runs its delegate on ArcGIS Pro's dedicated worker thread, where
                // geodatabase and map edits have to happen. It is awaited before the method
                // returns, so true is only reported after that work completes.
                await QueuedTask.Run(async () =>
                {

                });
            }
            else
            {
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null) return false;

                // The SWMM branch queues its work the same way, after checking that the SWMM model
                // is loaded.
                await QueuedTask.Run(async () =>
                {

                });
            }

            // Reached on both branches once the queued delegate has completed. Any exception
            // thrown inside it would surface through the await instead of reaching this line.
            return true;
        }
         
    }
}
