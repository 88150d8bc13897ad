/*
 * Adds new model assets and splits subcatchments, keeping the map graphics and the shared water or
 * SWMM model in step. CreateAsset draws the graphic first, then appends a record built from the
 * registry's defaults to the model list for the asset type, advances the ID counter and marks the
 * digital twin dirty. SplitSubcathment cuts a subcatchment polygon with a line and shares its
 * stored area between the two pieces by their geometric areas. It then creates the second piece as
 * a new temporary-ID asset and reshapes the original into the first piece. Both methods use the
 * singleton AssetService and ModelService state, so the asset registration must be loaded first.
 */
using Prism;
using Prism.Ioc;
using Prism.Modularity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Unity;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using CyneTra.Application;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Editing;
using System.Net.Sockets;
using CyneTra.AssetModule;

namespace CyneTra.ModelModule
{
    public partial class ModelModule: IModule
    {
        /// <summary>
        /// Returns pIDInfo on success, or null when no registration is loaded or the graphic cannot
        /// be added. rElevation applies only to point nodes; rArea only to subcatchments, where a
        /// value of zero or less (the default -1) means the area is computed from the polygon.
        /// pSplitPipe, when it is a Pipe or Conduit, is reused as the new link's record in place of
        /// a default one.
        /// </summary>
        public static async Task<AssetInfo> CreateAsset(AssetInfo pIDInfo, Geometry pGeo, string sFromNodeId = "", string sToNodeId = "", double rElevation = 0,
            bool bReadAttributes = true, double rArea = -1, object pSplitPipe = null, Dictionary<string, object> pGISDataFields = null)
        {
            // Nothing is created without a registration, because every new record is built from
            // its defaults.
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            if (regInfo == null) return null;

            //if temp ID, create graphic
            if (pIDInfo.IDType == AssetIDType.AutoID || pIDInfo.IDType == AssetIDType.DrawnID || pIDInfo.IDType == AssetIDType.TempID)
            {
                // The graphic is added before any model change, so a failed graphic leaves the
                // model untouched. Z-awareness is removed from the geometry before it is stored.
                if (!await GISTools.AddGraphicAssetAsync(pIDInfo, GISTools.DisableZAware(pGeo), sFromNodeId, sToNodeId, pGISDataFields))
                {
                    // Returning here also skips the dirty flag and the attribute read.
                    return null;
                }
            }

            // The registration decides the network kind: water assets go to ModelInfo, and
            // everything else goes to SWMMModelInfo.
            if (regInfo.IsWater())
            {
                WaterModelInfo waterModel = ModelService.GetInstance().ModelInfo;
                // A missing water model is created on demand, and the instance is read back from
                // the service so later additions land in the shared object.
                if (waterModel == null)
                {
                    ModelService.GetInstance().ModelInfo = new WaterModelInfo();
                    waterModel = ModelService.GetInstance().ModelInfo;
                }

                // Only AutoID and DrawnID assets get a water model record. A water TempID asset
                // gets a graphic above but no record and no ID increment here.
                if (pIDInfo.IDType == AssetIDType.AutoID || pIDInfo.IDType == AssetIDType.DrawnID)
                {
                    switch (pIDInfo.AssetType)
                    {
                        case (int)WaterAssetType.Junction:
                            // Each asset list is created lazily, so a fresh model with null lists
                            // still accepts its first asset.
                            if (waterModel.Junctions == null) waterModel.Junctions = new List<CyneTra.Core.Water.Junction>();
                            // The geometry must match the asset type. A point type given a
                            // non-MapPoint, or a link given a non-Polyline, throws
                            // InvalidCastException.
                            MapPoint pJunction = (MapPoint)pGeo;
                            // The default record is cast to the concrete class, so the registry
                            // must return that class for this asset type.
                            CyneTra.Core.Water.Junction newJunction = (CyneTra.Core.Water.Junction)regInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
                            newJunction.AssetId = pIDInfo.AssetID;
                            newJunction.Description = pIDInfo.Comment;
                            // Elevation is stored as a float, so large or finely detailed doubles
                            // lose precision.
                            newJunction.Elevation = Convert.ToSingle(rElevation);
                            newJunction.X = pJunction.X;
                            newJunction.Y = pJunction.Y;
                            waterModel.Junctions.Add(newJunction);
                            break;
                        case (int)WaterAssetType.Tank:
                            if (waterModel.Tanks == null) waterModel.Tanks = new List<Tank>();
                            MapPoint pTank = (MapPoint)pGeo;
                            Tank newTank = (Tank)regInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
                            newTank.AssetId = pIDInfo.AssetID;
                            newTank.Description = pIDInfo.Comment;
                            newTank.Elevation = Convert.ToSingle(rElevation);
                            newTank.X = pTank.X;
                            newTank.Y = pTank.Y;
                            waterModel.Tanks.Add(newTank);
                            break;
                        case (int)WaterAssetType.Reservoir:
                            if (waterModel.Reservoirs == null) waterModel.Reservoirs = new List<Reservoir>();
                            MapPoint pRes = (MapPoint)pGeo;
                            Reservoir newRes = (Reservoir)regInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
                            newRes.AssetId = pIDInfo.AssetID;
                            newRes.Description = pIDInfo.Comment;
                            newRes.Elevation = Convert.ToSingle(rElevation);
                            newRes.X = pRes.X;
                            newRes.Y = pRes.Y;
                            waterModel.Reservoirs.Add(newRes);
                            break;
                        case (int)WaterAssetType.Pump:
                            if (waterModel.Pumps == null) waterModel.Pumps = new List<CyneTra.Core.Water.Pump>();
                            Polyline linePump = (Polyline)pGeo;
                            CyneTra.Core.Water.Pump newPump = (CyneTra.Core.Water.Pump)regInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
                            newPump.AssetId = pIDInfo.AssetID;
                            newPump.Description = pIDInfo.Comment;
                            // Links keep their full vertex list as well as their end node IDs;
                            // nothing here checks that the node IDs exist.
                            newPump.Points = GISTools.GetVertixPoints(linePump);
                            newPump.FromNodeId = sFromNodeId;
                            newPump.ToNodeId = sToNodeId;
                            waterModel.Pumps.Add(newPump);
                            break;
                        case (int)WaterAssetType.Valve:
                            if (waterModel.Valves == null) waterModel.Valves = new List<Valve>();
                            Polyline lineValve = (Polyline)pGeo;
                            Valve newValve = (Valve)regInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
                            newValve.AssetId = pIDInfo.AssetID;
                            newValve.Description = pIDInfo.Comment;
                            newValve.Points = GISTools.GetVertixPoints(lineValve);
                            newValve.FromNodeId = sFromNodeId;
                            newValve.ToNodeId = sToNodeId;
                            waterModel.Valves.Add(newValve);
                            break;
                        case (int)WaterAssetType.Pipe:
                            if (waterModel.Pipes == null) waterModel.Pipes = new List<Pipe>();
                            Polyline linePipe = (Polyline)pGeo;
                            Pipe newPipe;
                            // When a split pipe is passed, its existing object keeps its other
                            // attributes and only gets a new ID, description, geometry, length and
                            // end nodes.
                            if (pSplitPipe != null && pSplitPipe is Pipe)
                                newPipe = (Pipe)pSplitPipe;
                            else
                                newPipe = (Pipe)regInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
                            newPipe.AssetId = pIDInfo.AssetID;
                            newPipe.Description = pIDInfo.Comment;
                            newPipe.Points = GISTools.GetVertixPoints(linePipe);
                            // Length is measured from the polyline and narrowed to float for water
                            // pipes. SWMM conduits keep it as a double.
                            newPipe.Length = (float)GISTools.GetPipeLength(linePipe, false);
                            newPipe.FromNodeId = sFromNodeId;
                            newPipe.ToNodeId = sToNodeId;
                            waterModel.Pipes.Add(newPipe);
                            break;
                    }
                    // The counter for this asset type advances after the switch even if the type
                    // matched no case, so an unknown type still uses up an ID number.
                    IncreaseIDNumber(pIDInfo.AssetType);
                }

            }
            else
            {
                // A missing SWMM model is created on demand, the same way as the water model
                // above.
                SWMMModelInfo modelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (modelInfo == null)
                {
                    ModelService.GetInstance().SWMMModelInfo = new SWMMModelInfo();
                    modelInfo = ModelService.GetInstance().SWMMModelInfo;
                }

                // Unlike the water branch, TempID assets also get a SWMM record and advance the ID
                // counter.
                if (pIDInfo.IDType == AssetIDType.AutoID || pIDInfo.IDType == AssetIDType.DrawnID || pIDInfo.IDType == AssetIDType.TempID)
                {
                    switch (pIDInfo.AssetType)
                    {
                        case (int)SewerAssetType.Junction:
                            if (modelInfo.Junctions == null) modelInfo.Junctions = new List<CyneTra.Core.SWMM.Junction>();
                            MapPoint pJunction = (MapPoint)pGeo;
                            CyneTra.Core.SWMM.Junction newJunction = (CyneTra.Core.SWMM.Junction)regInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
                            newJunction.AssetId = pIDInfo.AssetID;
                            newJunction.Description = pIDInfo.Comment;
                            newJunction.Elevation = Convert.ToSingle(rElevation);
                            newJunction.X = pJunction.X;
                            newJunction.Y = pJunction.Y;
                            modelInfo.Junctions.Add(newJunction);
                            break;
                        case (int)SewerAssetType.Outfall:
                            if (modelInfo.Outfalls == null) modelInfo.Outfalls = new List<Outfall>();
                            MapPoint pOutfall = (MapPoint)pGeo;
                            Outfall newOutfall = (Outfall)regInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
                            newOutfall.AssetId = pIDInfo.AssetID;
                            newOutfall.Description = pIDInfo.Comment;
                            newOutfall.Elevation = Convert.ToSingle(rElevation);
                            newOutfall.X = pOutfall.X;
                            newOutfall.Y = pOutfall.Y;
                            modelInfo.Outfalls.Add(newOutfall);
                            break;
                        case (int)SewerAssetType.Divider:
                            if (modelInfo.Dividers == null) modelInfo.Dividers = new List<Divider>();
                            MapPoint pDivider = (MapPoint)pGeo;
                            Divider newDivider = (Divider)regInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
                            newDivider.AssetId = pIDInfo.AssetID;
                            newDivider.Description = pIDInfo.Comment;
                            newDivider.Elevation = Convert.ToSingle(rElevation);
                            newDivider.X = pDivider.X;
                            newDivider.Y = pDivider.Y;
                            modelInfo.Dividers.Add(newDivider);
                            break;
                        case (int)SewerAssetType.Storage:
                            if (modelInfo.Storages == null) modelInfo.Storages = new List<Storage>();
                            MapPoint pStorage = (MapPoint)pGeo;
                            Storage newStorage = (Storage)regInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
                            newStorage.AssetId = pIDInfo.AssetID;
                            newStorage.Description = pIDInfo.Comment;
                            newStorage.Elevation = Convert.ToSingle(rElevation);
                            newStorage.X = pStorage.X;
                            newStorage.Y = pStorage.Y;
                            modelInfo.Storages.Add(newStorage);
                            break;
                        case (int)SewerAssetType.Conduit:
                            if (modelInfo.Conduits == null) modelInfo.Conduits = new List<Conduit>();
                            Polyline lineConduit = (Polyline)pGeo;
                            Conduit newConduit;
                            // Split conduits reuse the passed object, as split water pipes do; any
                            // other object falls back to the registry's default conduit.
                            if (pSplitPipe != null && pSplitPipe is Conduit)
                                newConduit = (Conduit)pSplitPipe;
                            else
                                newConduit = (Conduit)regInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
                            newConduit.AssetId = pIDInfo.AssetID;
                            newConduit.Description = pIDInfo.Comment;
                            newConduit.Points = GISTools.GetVertixPoints(lineConduit);
                            newConduit.Length = GISTools.GetPipeLength(lineConduit, false);
                            newConduit.FromNodeId = sFromNodeId;
                            newConduit.ToNodeId = sToNodeId;
                            modelInfo.Conduits.Add(newConduit);
                            break;
                        case (int)SewerAssetType.Pump:
                            if (modelInfo.Pumps == null) modelInfo.Pumps = new List<CyneTra.Core.SWMM.Pump>();
                            Polyline linePump = (Polyline)pGeo;
                            CyneTra.Core.SWMM.Pump newPump = (CyneTra.Core.SWMM.Pump)regInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
                            newPump.AssetId = pIDInfo.AssetID;
                            newPump.Description = pIDInfo.Comment;
                            newPump.Points = GISTools.GetVertixPoints(linePump);
                            newPump.FromNodeId = sFromNodeId;
                            newPump.ToNodeId = sToNodeId;
                            modelInfo.Pumps.Add(newPump);
                            break;
                        case (int)SewerAssetType.Orifice:
                            if (modelInfo.Orifices == null) modelInfo.Orifices = new List<Orifice>();
                            Polyline lineOrifice = (Polyline)pGeo;
                            Orifice newOrifice = (Orifice)regInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
                            newOrifice.AssetId = pIDInfo.AssetID;
                            newOrifice.Description = pIDInfo.Comment;
                            newOrifice.Points = GISTools.GetVertixPoints(lineOrifice);
                            newOrifice.FromNodeId = sFromNodeId;
                            newOrifice.ToNodeId = sToNodeId;
                            modelInfo.Orifices.Add(newOrifice);
                            break;
                        case (int)SewerAssetType.Weir:
                            if (modelInfo.Weirs == null) modelInfo.Weirs = new List<Weir>();
                            Polyline lineWeir = (Polyline)pGeo;
                            Weir newWeir = (Weir)regInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
                            newWeir.AssetId = pIDInfo.AssetID;
                            newWeir.Description = pIDInfo.Comment;
                            newWeir.Points = GISTools.GetVertixPoints(lineWeir);
                            newWeir.FromNodeId = sFromNodeId;
                            newWeir.ToNodeId = sToNodeId;
                            modelInfo.Weirs.Add(newWeir);
                            break;
                        case (int)SewerAssetType.Outlet:
                            if (modelInfo.Outlets == null) modelInfo.Outlets = new List<Outlet>();
                            Polyline lineOutlet = (Polyline)pGeo;
                            Outlet newOutlet = (Outlet)regInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
                            newOutlet.AssetId = pIDInfo.AssetID;
                            newOutlet.Description = pIDInfo.Comment;
                            newOutlet.Points = GISTools.GetVertixPoints(lineOutlet);
                            newOutlet.FromNodeId = sFromNodeId;
                            newOutlet.ToNodeId = sToNodeId;
                            modelInfo.Outlets.Add(newOutlet);
                            break;
                        case (int)SewerAssetType.Subcatchment:
                            if (modelInfo.Subcatchments == null) modelInfo.Subcatchments = new List<Subcatchment>();
                            // Subcatchments are the only polygon type, and their record stores
                            // ring vertices rather than end nodes.
                            Polygon polygonSubcatchment = (Polygon)pGeo;
                            Subcatchment newSubcatchment = (Subcatchment)regInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
                            newSubcatchment.AssetId = pIDInfo.AssetID;
                            newSubcatchment.Description = pIDInfo.Comment;
                            newSubcatchment.Points = GISTools.GetVertixPoints(polygonSubcatchment);
                            // A positive rArea is taken as given, so a split can pass its share of
                            // the parent's area. Otherwise the area is calculated from the polygon
                            // geometry.
                            newSubcatchment.Area = rArea > 0 ? rArea : ModelWrapper.GetSubcatchArea(polygonSubcatchment, false);
                            modelInfo.Subcatchments.Add(newSubcatchment);
                            break;
                        case (int)SewerAssetType.Raingage:
                            if (modelInfo.Raingages == null) modelInfo.Raingages = new List<Raingage>();
                            MapPoint pRaingage = (MapPoint)pGeo;
                            Raingage newRaingage = (Raingage)regInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
                            newRaingage.AssetId = pIDInfo.AssetID;
                            newRaingage.Description = pIDInfo.Comment;
                            newRaingage.X = pRaingage.X;
                            newRaingage.Y = pRaingage.Y;
                            modelInfo.Raingages.Add(newRaingage);
                            // A new raingage is added to the editor's raingage choice list so
                            // other assets can refer to it at once; no other type updates editor
                            // combo data.
                            Editor.EditorComboData.AppendItem(Editor.ComboDataType.Raingage, pIDInfo.AssetID);
                            break;
                    }
                    IncreaseIDNumber(pIDInfo.AssetType);
                }

            }

            // Set on every successful path, including ID types that add no model record, so any
            // call that got past the graphic step counts as a change.
            AssetService.GetInstance().IsDigitalTwinDirty = true;

            //read asset attribute
            if (bReadAttributes) await DocWinProperty.Instance.ReadAssetData(pIDInfo.AssetType, pIDInfo.AssetID, false, false);
            // The same AssetInfo instance is returned, not a copy.
            return pIDInfo;
        }

        /// <summary>
        /// Splits subcatchment pAssetInfo along the polyline pGeo and returns the new asset made
        /// from the second piece. It returns null, showing a warning where the code has a message,
        /// if any input, registration, split or model lookup fails.
        /// </summary>
        public static async Task<AssetInfo> SplitSubcathment(AssetInfo pAssetInfo, Geometry pGeo)
        {
            if (pAssetInfo == null) return null;

            //get asset registration
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            if (regInfo == null) return null;

            //get subcatch and split
            Polygon pPolygon = (Polygon)pAssetInfo.GetGeometry();
            // The stored geometry must be a non-empty Polygon, or the split is not tried.
            if (pPolygon == null || pPolygon.IsEmpty) return null;
            Polygon newPolygon1 = null;
            Polygon newPolygon2 = null;
            // The split is done before the model lookup, so later failures return null without
            // creating or changing any asset.
            if (!GISTools.SplitAtLine(pPolygon, (Polyline)pGeo, out newPolygon1, out newPolygon2))
            {
                ServiceModule.ShowMsg("Could not split subcatchment '" + pAssetInfo.AssetID + "'.", MessageCategory.Warning, null);
                return null;
            }

            //get attributes of subcatch from model
            SWMMModelInfo modelInfo = ModelService.GetInstance().SWMMModelInfo;
            // The split needs the subcatchment's stored area, so a missing SWMM model or list
            // stops it.
            if (modelInfo == null || modelInfo.Subcatchments == null)
            {
                ServiceModule.ShowMsg("Subcatchment data is empty.", MessageCategory.Warning, null);
                return null;
            }
            // The lookup matches on AssetId, and if IDs repeat the first match is used.
            Subcatchment pSubcatch = modelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
            if (pSubcatch == null)
            {
                ServiceModule.ShowMsg("Could not locate subcatchment '" + pAssetInfo.AssetID + "'.", MessageCategory.Warning, null);
                return null;
            }

            //split area
            //(1) calculate new subcach areas
            double rArea = pSubcatch.Area;
            // Absolute values are used for the stored area and both piece areas so a negative
            // value still gives positive shares.
            rArea = Math.Abs(rArea);
            // -1 stays the original piece's area when no proportional split is possible, that is,
            // when the stored area is zero or both pieces measure zero.
            double rNewArea = -1;
            if (rArea > 0)
            {
                // The geometric areas are used only as weights; the model's stored area is what
                // gets divided.
                double rArea1 = Math.Abs(GeometryEngine.Instance.Area(newPolygon1));
                double rArea2 = Math.Abs(GeometryEngine.Instance.Area(newPolygon2));
                if (rArea1 + rArea2 > 0)
                {
                    // Example: a stored area of 10 and pieces measuring 300 and 100 give
                    // 10*300/400 = 7.5 for the original piece and 10*100/400 = 2.5 for the new
                    // one.
                    rNewArea = rArea * rArea1 / (rArea1 + rArea2);
                    rNewArea = Math.Round(rNewArea, 2);
                    rArea = rArea * rArea2 / (rArea1 + rArea2);
                }
            }
            // The new piece's area is rounded to two decimals even when no split happened, in
            // which case it is the whole stored area.
            rArea = Math.Round(rArea, 2);

            //(2) add a new subcatch with area attribute
            AssetInfo pNewAssetInfo = await CreateAsset(AssetIDType.TempID, newPolygon2, "", "", false, rArea);
            // If creating the new piece fails, the original subcatchment keeps its geometry and
            // area.
            if (pNewAssetInfo == null) return null;

            //(3) update subcatch geometry and area
            await GISTools.UpdateAssetGeometry(new AssetInfo() { AssetID = pAssetInfo.AssetID, AssetType = (int)SewerAssetType.Subcatchment }, newPolygon1, "", "", rNewArea);

            //update flag
            AssetService.GetInstance().IsDigitalTwinDirty = true;

            // refresh 
            await DocWinProperty.Instance.ReadAssetData(pNewAssetInfo.AssetType, pNewAssetInfo.AssetID, false, false);

            // The original asset is updated in place; only the newly created asset is returned.
            return pNewAssetInfo;
        }
    }
}
