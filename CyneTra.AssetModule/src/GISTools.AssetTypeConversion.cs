/*
 * Converts one asset in the in-memory water or sewer model to another type of the same kind, node
 * to node or link to link, keeping its ID. Each conversion finds the asset by ID in its source
 * list and copies out the fields the two types share. It then removes the asset, builds a new
 * object of the target type from those fields and appends it to the target list, creating that
 * list if it is null. When bEditGraphic is set, the old map graphic is deleted first and a new one
 * is added from a point or polyline rebuilt from the saved coordinates. Both conversions end by
 * passing the target type and ID to DocWinProperty. The last method checks whether the pipe
 * layer's data source lies inside the project's own Model.gdb.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// Returns false at the first failure: no loaded water model, a failed graphic delete, a
        /// source type outside the branch chosen by bIsNode, an ID not found, an unknown target
        /// type or a failed graphic add. Water node types are Junction, Tank and Reservoir, and
        /// link types are Pump, Valve and Pipe. Converting a type to itself takes the same
        /// remove-and-add path, so the asset is rebuilt holding only the carried fields.
        /// </summary>
        public static async Task<bool> ConvertWaterAssetTypeAsync(bool bIsNode, int nAssetType, int nToAssetType, string sAssetID, bool bEditGraphic)
        {
            // Read once; every list edit below goes into this object's collections, so the change
            // takes effect as soon as each Remove or Add runs.
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo is null)
            {
                // With no water model loaded nothing is touched, not even the map graphic.
                return false;
            }
            // The graphic is deleted before the model is touched, so a failed delete returns false
            // with the model unchanged, while any later false return leaves the graphic already
            // deleted.
            if (bEditGraphic)
            {
                if (await DeleteAssetGraphicAsync(nAssetType, sAssetID) == false)
                {
                    return false;
                }
            }

            // bIsNode must match nAssetType: a node flag with a link type, or the reverse, reaches
            // the default case of the source switch and returns false.
            if (bIsNode)
            {
                //Remove from original asset collection
                double X = 0, Y = 0;
                // Location and elevation are the only values a water node carries to its new type;
                // every other field of the new object keeps whatever its constructor sets.
                float rElv = 0;
                // Each case takes the first asset whose AssetId equals sAssetID under C# string
                // ==, which is ordinal and case-sensitive, so "J1" does not match "j1".
                switch ((WaterAssetType)(nAssetType))
                {
                    case WaterAssetType.Junction:
                        if (pModelInfo.Junctions != null)
                        {
                            CyneTra.Core.Water.Junction pAsset = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pAsset is null)
                            {
                                return false;
                            }
                            X = pAsset.X;
                            Y = pAsset.Y;
                            rElv = pAsset.Elevation;
                            // The asset leaves its source list here, before the target type is
                            // checked, so an unknown nToAssetType returns false after the removal.
                            pModelInfo.Junctions.Remove(pAsset);
                        }
                        break;
                    case WaterAssetType.Tank:
                        if (pModelInfo.Tanks != null)
                        {
                            Tank pAsset = pModelInfo.Tanks.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pAsset is null)
                            {
                                return false;
                            }
                            X = pAsset.X;
                            Y = pAsset.Y;
                            rElv = pAsset.Elevation;
                            pModelInfo.Tanks.Remove(pAsset);
                        }
                        break;
                    case WaterAssetType.Reservoir:
                        if (pModelInfo.Reservoirs != null)
                        {
                            Reservoir pAsset = pModelInfo.Reservoirs.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pAsset is null)
                            {
                                return false;
                            }
                            X = pAsset.X;
                            Y = pAsset.Y;
                            rElv = pAsset.Elevation;
                            pModelInfo.Reservoirs.Remove(pAsset);
                        }
                        break;
                    default:
                        // Link types and unknown values end here.
                        return false;
                }
                // This point only feeds AddGraphicAssetAsync; the model objects below keep X and Y
                // as plain numbers.
                Geometry pGeo = MapPointBuilderEx.CreateMapPoint(X, Y);

                //Add to cynetra model collection
                switch ((WaterAssetType)(nToAssetType))
                {
                    case WaterAssetType.Junction:
                        // A target list that was never created is made empty first, so the Add
                        // below cannot hit null; e.g. with Junctions null, converting tank T1
                        // leaves a new one-item Junctions list holding a junction T1.
                        if (pModelInfo.Junctions == null)
                            pModelInfo.Junctions = new List<CyneTra.Core.Water.Junction>();
                        CyneTra.Core.Water.Junction pJunction = new CyneTra.Core.Water.Junction();
                        pJunction.AssetId = sAssetID;
                        pJunction.X = X;
                        pJunction.Y = Y;
                        pJunction.Elevation = rElv;

                        // The new asset joins its collection before its graphic is added, so a
                        // failed add returns false with the asset kept in the model.
                        pModelInfo.Junctions.Add(pJunction);
                        if (bEditGraphic)
                        {
                            // The two empty strings and null go to AddGraphicAssetAsync unchanged
                            // for every target type; only the type, ID and geometry differ between
                            // the calls.
                            if (await AddGraphicAssetAsync(nToAssetType, sAssetID, pGeo, "", "", null) == false)
                            {
                                return false;
                            }
                        }
                        break;
                    case WaterAssetType.Tank:

                        if (pModelInfo.Tanks == null)
                            pModelInfo.Tanks = new List<Tank>();

                        // A tank made from a junction or reservoir gets only ID, position and
                        // elevation.
                        Tank pTank = new Tank();
                        pTank.AssetId = sAssetID;
                        pTank.X = X;
                        pTank.Y = Y;
                        pTank.Elevation = rElv;

                        pModelInfo.Tanks.Add(pTank);
                        if (bEditGraphic)
                        {
                            if (await AddGraphicAssetAsync(nToAssetType, sAssetID, pGeo, "", "", null) == false)
                            {
                                return false;
                            }
                        }
                        break;
                    case WaterAssetType.Reservoir:
                        if (pModelInfo.Reservoirs == null)
                            pModelInfo.Reservoirs = new List<Reservoir>();

                        // Same pattern as the other targets: ID, position and elevation come from
                        // the removed node.
                        Reservoir pReservoir = new Reservoir();
                        pReservoir.AssetId = sAssetID;
                        pReservoir.X = X;
                        pReservoir.Y = Y;
                        pReservoir.Elevation = rElv;

                        pModelInfo.Reservoirs.Add(pReservoir);
                        if (bEditGraphic)
                        {
                            if (await AddGraphicAssetAsync(nToAssetType, sAssetID, pGeo, "", "", null) == false)
                            {
                                return false;
                            }
                        }
                        break;

                    default:
                        // The source node has already been removed at this point, so an
                        // unsupported target type leaves it in no list.
                        return false;
                }
            }
            else
            {
                //Remove from original asset collection
                string sFromID = "";
                string sToID = "";
                double rOffset = 0;
                // The vertex list read here serves twice: it becomes the new link's Points and,
                // through GetMapPoints, the polyline used for the graphic and for a pipe's length.
                List<Vertix> pPoints = null;
                switch ((WaterAssetType)(nAssetType))
                {
                    case WaterAssetType.Pump:
                        if (pModelInfo.Pumps != null)
                        {
                            // Only the end node IDs and vertices are read from a water link; no
                            // other field of the source survives the conversion.
                            CyneTra.Core.Water.Pump pAsset = pModelInfo.Pumps.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pAsset is null)
                            {
                                return false;
                            }
                            sFromID = pAsset.FromNodeId;
                            sToID = pAsset.ToNodeId;
                            pPoints = pAsset.Points;
                            pModelInfo.Pumps.Remove(pAsset);
                        }
                        break;
                    case WaterAssetType.Valve:
                        if (pModelInfo.Valves != null)
                        {
                            Valve pAsset = pModelInfo.Valves.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pAsset is null)
                            {
                                return false;
                            }
                            sFromID = pAsset.FromNodeId;
                            sToID = pAsset.ToNodeId;
                            pPoints = pAsset.Points;
                            pModelInfo.Valves.Remove(pAsset);
                        }
                        break;
                    case WaterAssetType.Pipe:
                        if (pModelInfo.Pipes != null)
                        {
                            Pipe pAsset = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pAsset is null)
                            {
                                return false;
                            }
                            sFromID = pAsset.FromNodeId;
                            sToID = pAsset.ToNodeId;
                            pPoints = pAsset.Points;
                            pModelInfo.Pipes.Remove(pAsset);
                        }
                        break;

                    default:
                        // Node types and unknown values end here.
                        return false;
                }
                // The polyline is built even when bEditGraphic is false, because a Pipe target
                // needs it to compute its length.
                Geometry pGeo = PolylineBuilderEx.CreatePolyline(GetMapPoints(pPoints));

                //Add to cynetra model collection
                switch ((WaterAssetType)(nToAssetType))
                {
                    // Pump and Valve targets get only ID, end nodes and vertices; neither receives
                    // a length.
                    case WaterAssetType.Pump:
                        if (pModelInfo.Pumps == null)
                            pModelInfo.Pumps = new List<CyneTra.Core.Water.Pump>();

                        CyneTra.Core.Water.Pump pPump = new CyneTra.Core.Water.Pump();
                        pPump.AssetId = sAssetID;
                        pPump.FromNodeId = sFromID;
                        pPump.ToNodeId = sToID;
                        pPump.Points = pPoints;

                        pModelInfo.Pumps.Add(pPump);
                        if (bEditGraphic)
                        {
                            if (await AddGraphicAssetAsync(nToAssetType, sAssetID, pGeo, "", "", null) == false)
                            {
                                return false;
                            }
                        }
                        break;
                    case WaterAssetType.Valve:
                        if (pModelInfo.Valves == null)
                            pModelInfo.Valves = new List<Valve>();

                        Valve pValve = new Valve();
                        pValve.AssetId = sAssetID;
                        pValve.FromNodeId = sFromID;
                        pValve.ToNodeId = sToID;
                        pValve.Points = pPoints;

                        pModelInfo.Valves.Add(pValve);
                        if (bEditGraphic)
                        {
                            if (await AddGraphicAssetAsync(nToAssetType, sAssetID, pGeo, "", "", null) == false)
                            {
                                return false;
                            }
                        }
                        break;
                    case WaterAssetType.Pipe:
                        if (pModelInfo.Pipes == null)
                            pModelInfo.Pipes = new List<Pipe>();
                        // The length is measured from the polyline in the units of that geometry,
                        // narrowed to float and rounded to two decimals; e.g. 152.346 becomes
                        // 152.35, and since Math.Round defaults to banker's rounding an exact
                        // midpoint such as 0.125 becomes 0.12.
                        float rLength = (float)GeometryEngine.Instance.Length(pGeo);
                        rLength = (float)Math.Round(rLength, 2);

                        Pipe pPipe = new Pipe();
                        pPipe.AssetId = sAssetID;
                        pPipe.FromNodeId = sFromID;
                        pPipe.ToNodeId = sToID;
                        pPipe.Points = pPoints;
                        pPipe.Length = rLength;

                        pModelInfo.Pipes.Add(pPipe);
                        if (bEditGraphic)
                        {
                            if (await AddGraphicAssetAsync(nToAssetType, sAssetID, pGeo, "", "", null) == false)
                            {
                                return false;
                            }
                        }
                        break;
                    default:
                        // As in the node branch, the source link has already been removed when
                        // this returns false.
                        return false;
                }
            }
            // Called only once every step has succeeded, with the target type and the unchanged
            // ID, because the asset now sits in the target type's list.
            await DocWinProperty.Instance.ReadAssetData(nToAssetType, sAssetID, false, false);

            return true;
        }
        /// <summary>
        /// Same remove-then-add flow as the water conversion, run against the SWMM model. Sewer
        /// node types are Junction, Outfall, Divider and Storage, and link types are Pump, Orifice,
        /// Weir, Outlet and Conduit. Sewer nodes also carry inflows, treatment, elevation and depth
        /// values, and some links carry an offset, so more fields are moved than for water assets.
        /// </summary>
        public static async Task<bool> ConvertSWMMAssetTypeAsync(bool bIsNode, int nAssetType, int nToAssetType, string sAssetID, bool bEditGraphic)
        {
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo is null)
            {
                // With no SWMM model loaded the method stops before the graphic or any list is
                // touched.
                return false;
            }
            if (bEditGraphic)
            {
                if (await DeleteAssetGraphicAsync(nAssetType, sAssetID) == false)
                {
                    return false;
                }
            }
            if (bIsNode)
            {
                //Remove from original asset collection
                double X = 0, Y = 0;
                CyneTra.Editor.SWMM.Inflow pInfow = null;
                CyneTra.Editor.SWMM.Treatment pTreatment = null;
                // These locals start at 0 or null, so a field the source type does not provide
                // reaches the target as 0 or null; e.g. converting an outfall to a junction gives
                // DepthMax, DepthInit, DepthSur and PondedArea all 0.
                double rElv = 0, Ymax = 0, Y0 = 0, Ysur = 0, Apond = 0;

                switch ((SewerAssetType)(nAssetType))
                {
                    case SewerAssetType.Junction:
                        if (pModelInfo.Junctions != null)
                        {
                            // The lookup uses ordinal, case-sensitive ID equality, as in the water
                            // conversion.
                            CyneTra.Core.SWMM.Junction pAsset = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pAsset is null)
                            {
                                return false;
                            }
                            X = pAsset.X;
                            Y = pAsset.Y;
                            // Inflows and Treatment are read from every sewer node type, so they
                            // carry across any node-to-node conversion.
                            pInfow = pAsset.Inflows;
                            pTreatment = pAsset.Treatment;
                            rElv = pAsset.Elevation;
                            Ymax = pAsset.DepthMax;
                            Y0 = pAsset.DepthInit;
                            Ysur = pAsset.DepthSur;
                            Apond = pAsset.PondedArea;
                            pModelInfo.Junctions.Remove(pAsset);
                        }
                        break;
                    case SewerAssetType.Outfall:
                        if (pModelInfo.Outfalls != null)
                        {
                            Outfall pAsset = pModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pAsset is null)
                            {
                                return false;
                            }
                            X = pAsset.X;
                            Y = pAsset.Y;
                            pInfow = pAsset.Inflows;
                            pTreatment = pAsset.Treatment;
                            rElv = pAsset.Elevation;
                            // An outfall yields only position, inflows, treatment and elevation;
                            // none of its outfall-only fields are read.
                            pModelInfo.Outfalls.Remove(pAsset);
                        }
                        break;
                    case SewerAssetType.Divider:
                        if (pModelInfo.Dividers != null)
                        {
                            Divider pAsset = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pAsset is null)
                            {
                                return false;
                            }
                            X = pAsset.X;
                            Y = pAsset.Y;
                            pInfow = pAsset.Inflows;
                            pTreatment = pAsset.Treatment;
                            rElv = pAsset.Elevation;
                            // A divider supplies the same depth set and ponded area as a junction,
                            // so junction and divider convert into each other with all these
                            // values kept.
                            Ymax = pAsset.DepthMax;
                            Y0 = pAsset.DepthInit;
                            Ysur = pAsset.DepthSur;
                            Apond = pAsset.PondedArea;
                            pModelInfo.Dividers.Remove(pAsset);
                        }
                        break;
                    case SewerAssetType.Storage:
                        if (pModelInfo.Storages != null)
                        {
                            Storage pAsset = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pAsset is null)
                            {
                                return false;
                            }
                            X = pAsset.X;
                            Y = pAsset.Y;
                            pInfow = pAsset.Inflows;
                            pTreatment = pAsset.Treatment;
                            rElv = pAsset.Elevation;
                            Ymax = pAsset.DepthMax;
                            Y0 = pAsset.DepthInit;
                            Ysur = pAsset.DepthSur;
                            // Ponded area is not read from a storage node, so Apond stays 0 and a
                            // junction or divider made from a storage node gets PondedArea 0.
                            pModelInfo.Storages.Remove(pAsset);
                        }
                        break;
                    default:
                        // Link types and unknown values end here, after the graphic delete when
                        // bEditGraphic is set.
                        return false;
                }
                // This point is needed only for the graphic; the model keeps X and Y as numbers.
                Geometry pGeo = MapPointBuilderEx.CreateMapPoint(X, Y);

                //Add to cynetra model collection
                switch ((SewerAssetType)(nToAssetType))
                {
                    case SewerAssetType.Junction:
                        if (pModelInfo.Junctions == null)
                            pModelInfo.Junctions = new List<CyneTra.Core.SWMM.Junction>();
                        CyneTra.Core.SWMM.Junction pJunction = new CyneTra.Core.SWMM.Junction();
                        pJunction.AssetId = sAssetID;
                        pJunction.X = X;
                        pJunction.Y = Y;
                        pJunction.Inflows = pInfow;
                        pJunction.Treatment = pTreatment;
                        pJunction.Elevation = rElv;
                        pJunction.DepthMax = Ymax;
                        pJunction.DepthSur = Ysur;
                        pJunction.DepthInit = Y0;
                        pJunction.PondedArea = Apond;

                        pModelInfo.Junctions.Add(pJunction);
                        if (bEditGraphic)
                        {
                            if (await AddGraphicAssetAsync(nToAssetType, sAssetID, pGeo, "", "", null) == false)
                            {
                                return false;
                            }
                        }
                        break;
                    case SewerAssetType.Outfall:

                        if (pModelInfo.Outfalls == null)
                            pModelInfo.Outfalls = new List<Outfall>();

                        // An outfall target takes no depths or ponded area, so those values from a
                        // junction, divider or storage node are dropped.
                        Outfall pOutfall = new Outfall();
                        pOutfall.AssetId = sAssetID;
                        pOutfall.X = X;
                        pOutfall.Y = Y;
                        pOutfall.Inflows = pInfow;
                        pOutfall.Treatment = pTreatment;
                        pOutfall.Elevation = rElv;

                        pModelInfo.Outfalls.Add(pOutfall);
                        if (bEditGraphic)
                        {
                            if (await AddGraphicAssetAsync(nToAssetType, sAssetID, pGeo, "", "", null) == false)
                            {
                                return false;
                            }
                        }
                        break;
                    case SewerAssetType.Divider:
                        if (pModelInfo.Dividers == null)
                            pModelInfo.Dividers = new List<Divider>();

                        Divider pDivider = new Divider();
                        pDivider.AssetId = sAssetID;
                        pDivider.X = X;
                        pDivider.Y = Y;
                        pDivider.Inflows = pInfow;
                        pDivider.Treatment = pTreatment;
                        pDivider.Elevation = rElv;
                        pDivider.DepthMax = Ymax;
                        pDivider.DepthSur = Ysur;
                        pDivider.DepthInit = Y0;
                        pDivider.PondedArea = Apond;

                        pModelInfo.Dividers.Add(pDivider);
                        if (bEditGraphic)
                        {
                            if (await AddGraphicAssetAsync(nToAssetType, sAssetID, pGeo, "", "", null) == false)
                            {
                                return false;
                            }
                        }
                        break;
                    case SewerAssetType.Storage:
                        if (pModelInfo.Storages == null)
                            pModelInfo.Storages = new List<Storage>();

                        // A storage target receives no PondedArea, so a ponded area held by a
                        // source junction or divider is not carried over.
                        Storage pStorage = new Storage();
                        pStorage.AssetId = sAssetID;
                        pStorage.X = X;
                        pStorage.Y = Y;
                        pStorage.Inflows = pInfow;
                        pStorage.Treatment = pTreatment;
                        pStorage.Elevation = rElv;
                        pStorage.DepthMax = Ymax;
                        pStorage.DepthSur = Ysur;
                        pStorage.DepthInit = Y0;

                        pModelInfo.Storages.Add(pStorage);
                        if (bEditGraphic)
                        {
                            if (await AddGraphicAssetAsync(nToAssetType, sAssetID, pGeo, "", "", null) == false)
                            {
                                return false;
                            }
                        }
                        break;

                    default:
                        return false;
                }
            }
            else
            {
                //Remove from original asset collection
                string sFromID = "";
                string sToID = "";
                double rOffset = 0;
                // rOffset holds a single offset passed between link types; Pump and Weir sources
                // leave it at 0.
                List<Vertix> pPoints = null;
                switch ((SewerAssetType)(nAssetType))
                {
                    case SewerAssetType.Pump:
                        if (pModelInfo.Pumps != null)
                        {
                            CyneTra.Core.SWMM.Pump pAsset = pModelInfo.Pumps.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pAsset is null)
                            {
                                return false;
                            }
                            sFromID = pAsset.FromNodeId;
                            sToID = pAsset.ToNodeId;
                            pPoints = pAsset.Points;
                            // Like the other link cases, only end nodes and vertices are read from
                            // a pump, so any target made from it gets offset 0.
                            pModelInfo.Pumps.Remove(pAsset);
                        }
                        break;
                    case SewerAssetType.Orifice:
                        if (pModelInfo.Orifices != null)
                        {
                            Orifice pAsset = pModelInfo.Orifices.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pAsset is null)
                            {
                                return false;
                            }
                            sFromID = pAsset.FromNodeId;
                            sToID = pAsset.ToNodeId;
                            pPoints = pAsset.Points;
                            // An orifice supplies its single Offset, which an orifice, outlet or
                            // conduit target then reuses.
                            rOffset = pAsset.Offset;
                            pModelInfo.Orifices.Remove(pAsset);
                        }
                        break;
                    case SewerAssetType.Weir:
                        if (pModelInfo.Weirs != null)
                        {
                            Weir pAsset = pModelInfo.Weirs.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pAsset is null)
                            {
                                return false;
                            }
                            sFromID = pAsset.FromNodeId;
                            sToID = pAsset.ToNodeId;
                            pPoints = pAsset.Points;
                            pModelInfo.Weirs.Remove(pAsset);
                        }
                        break;
                    case SewerAssetType.Outlet:
                        if (pModelInfo.Outlets != null)
                        {
                            Outlet pAsset = pModelInfo.Outlets.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pAsset is null)
                            {
                                return false;
                            }
                            sFromID = pAsset.FromNodeId;
                            sToID = pAsset.ToNodeId;
                            pPoints = pAsset.Points;
                            rOffset = pAsset.Offset;
                            pModelInfo.Outlets.Remove(pAsset);
                        }
                        break;
                    case SewerAssetType.Conduit:
                        if (pModelInfo.Conduits != null)
                        {
                            Conduit pAsset = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sAssetID);
                            if (pAsset is null)
                            {
                                return false;
                            }
                            sFromID = pAsset.FromNodeId;
                            sToID = pAsset.ToNodeId;
                            pPoints = pAsset.Points;
                            // The offset depends on the target, which is why nToAssetType is read
                            // during removal: an orifice takes the inlet offset, any other target
                            // the mean of both ends; e.g. inlet 1.0 and outlet 3.0 give 1.0 for an
                            // orifice and 2.0 for an outlet or a conduit rebuilt from itself.
                            if (nToAssetType == (int)SewerAssetType.Orifice)
                                rOffset = pAsset.InletOffset;
                            else
                                rOffset = (pAsset.InletOffset + pAsset.OutletOffset) / 2;
                            pModelInfo.Conduits.Remove(pAsset);
                        }
                        break;
                    default:
                        // Node types and unknown values end here.
                        return false;
                }
                // Built whether or not bEditGraphic is set, since a Conduit target measures its
                // length from it.
                Geometry pGeo = PolylineBuilderEx.CreatePolyline(GetMapPoints(pPoints));

                //Add to cynetra model collection
                switch ((SewerAssetType)(nToAssetType))
                {
                    case SewerAssetType.Pump:
                        if (pModelInfo.Pumps == null)
                            pModelInfo.Pumps = new List<CyneTra.Core.SWMM.Pump>();

                        // Pump and Weir targets take no offset, so rOffset is dropped for them.
                        CyneTra.Core.SWMM.Pump pPump = new CyneTra.Core.SWMM.Pump();
                        pPump.AssetId = sAssetID;
                        pPump.FromNodeId = sFromID;
                        pPump.ToNodeId = sToID;
                        pPump.Points = pPoints;

                        pModelInfo.Pumps.Add(pPump);
                        if (bEditGraphic)
                        {
                            if (await AddGraphicAssetAsync(nToAssetType, sAssetID, pGeo, "", "", null) == false)
                            {
                                return false;
                            }
                        }
                        break;
                    case SewerAssetType.Orifice:
                        if (pModelInfo.Orifices == null)
                            pModelInfo.Orifices = new List<Orifice>();

                        // The orifice keeps the offset chosen above, e.g. 1.0 from a conduit with
                        // inlet offset 1.0.
                        Orifice pOrifice = new Orifice();
                        pOrifice.AssetId = sAssetID;
                        pOrifice.FromNodeId = sFromID;
                        pOrifice.ToNodeId = sToID;
                        pOrifice.Points = pPoints;
                        pOrifice.Offset = rOffset;

                        pModelInfo.Orifices.Add(pOrifice);
                        if (bEditGraphic)
                        {
                            if (await AddGraphicAssetAsync(nToAssetType, sAssetID, pGeo, "", "", null) == false)
                            {
                                return false;
                            }
                        }
                        break;
                    case SewerAssetType.Weir:
                        if (pModelInfo.Weirs == null)
                            pModelInfo.Weirs = new List<Weir>();

                        Weir pWeir = new Weir();
                        pWeir.AssetId = sAssetID;
                        pWeir.FromNodeId = sFromID;
                        pWeir.ToNodeId = sToID;
                        pWeir.Points = pPoints;

                        pModelInfo.Weirs.Add(pWeir);
                        if (bEditGraphic)
                        {
                            if (await AddGraphicAssetAsync(nToAssetType, sAssetID, pGeo, "", "", null) == false)
                            {
                                return false;
                            }
                        }
                        break;
                    case SewerAssetType.Outlet:
                        if (pModelInfo.Outlets == null)
                            pModelInfo.Outlets = new List<Outlet>();

                        // An outlet made from a conduit receives the mean of the two end offsets.
                        Outlet pOutlet = new Outlet();
                        pOutlet.AssetId = sAssetID;
                        pOutlet.FromNodeId = sFromID;
                        pOutlet.ToNodeId = sToID;
                        pOutlet.Points = pPoints;
                        pOutlet.Offset = rOffset;

                        pModelInfo.Outlets.Add(pOutlet);
                        if (bEditGraphic)
                        {
                            if (await AddGraphicAssetAsync(nToAssetType, sAssetID, pGeo, "", "", null) == false)
                            {
                                return false;
                            }
                        }
                        break;
                    case SewerAssetType.Conduit:
                        if (pModelInfo.Conduits == null)
                            pModelInfo.Conduits = new List<Conduit>();
                        // Unlike the water pipe, the length stays a double throughout and is
                        // rounded to two decimals, e.g. 87.4391 becomes 87.44.
                        double rLength = GeometryEngine.Instance.Length(pGeo);
                        rLength = Math.Round(rLength, 2);

                        Conduit pConduit = new Conduit();
                        pConduit.AssetId = sAssetID;
                        pConduit.FromNodeId = sFromID;
                        pConduit.ToNodeId = sToID;
                        pConduit.Points = pPoints;
                        // Both ends get the same rOffset, so a conduit made from an orifice or
                        // outlet with offset 0.5 has both offsets 0.5, and one made from a pump or
                        // weir has both 0.
                        pConduit.InletOffset = rOffset;
                        pConduit.OutletOffset = rOffset;
                        pConduit.Length = rLength;

                        pModelInfo.Conduits.Add(pConduit);
                        if (bEditGraphic)
                        {
                            if (await AddGraphicAssetAsync(nToAssetType, sAssetID, pGeo, "", "", null) == false)
                            {
                                return false;
                            }
                        }
                        break;
                    default:
                        // The source link has already been removed when this returns false.
                        return false;
                }
            }
            // Called only after a full success, with the new sewer type and the same ID.
            await DocWinProperty.Instance.ReadAssetData(nToAssetType, sAssetID, false, false);

            return true;
        }

        /// <summary>
        /// Determine if the model is Native Digital Twins.
        /// </summary>
        /// <returns>if it is N-DT, return true, or false</returns>
        public static async Task<bool> IsNativeDigitalTwinAsync()
        {
            // Any exception from the layer, data source or project lookups is caught below and
            // reported as false, so callers get the same answer for an error as for a model that
            // is not native.
            try
            {
                // Only the layer returned by GetPipeLayer is checked; its data source decides the
                // answer for the whole model.
                FeatureLayer pActiveAssetLayer = AssetModule.GetPipeLayer();
                if (pActiveAssetLayer == null)
                {
                    return false;
                }
                // A null or empty data source counts as not native.
                string sDatasource = await LayerWrapper.GetDatasource(pActiveAssetLayer);
                if (string.IsNullOrEmpty(sDatasource))
                {
                    return false;
                }
                // A backup copy counts as native: "C:\Proj\.backups\Model.gdb\Pipes" becomes
                // "C:\Proj\Model.gdb\Pipes". IndexOf must be above 0, so a path that starts with
                // the marker is left as it is, while Replace removes every occurrence.
                if (sDatasource.IndexOf("\\.backups") > 0)
                {
                    sDatasource = sDatasource.Replace("\\.backups", "");
                }
                // The native location is the project folder plus "\Model.gdb"; e.g. folder C:\Proj
                // gives C:\Proj\Model.gdb, and the data source above then matches because
                // C:\PROJ\MODEL.GDB\PIPES contains C:\PROJ\MODEL.GDB.
                string sNativeGeodbPath = ProjectService.GetInstance().GetProjectFolder(true) + "\\Model.gdb";
                // The comparison is case-insensitive, by upper-casing both strings, takes '/' as
                // '\\', and checks containment, so a feature class path inside the geodatabase matches.
                if (sDatasource.Replace('/', '\\').ToUpper().IndexOf(sNativeGeodbPath.Replace('/', '\\').ToUpper()) < 0)
                {
                    // A data source outside the project's geodatabase, such as another file
                    // geodatabase or a service, is not native.
                    return false;
                }
                return true;
            }
            catch
            {
                // Returns false for any failure, including a missing project folder.
                return false;
            }
        }
    }
}
