/*
 * Moves a network node to a new map location and reads node and link geometry back out of the
 * hydraulic model. Two model families are handled: a water-distribution model and a SWMM drainage
 * model. The asset registration's IsWater() test picks one of them on every call. MoveNode runs in
 * a fixed order: clean the incoming geometry, snap the connected links, redraw the asset's
 * graphic, and only then write the new X/Y into the model, so a failure at any step stops the
 * later ones. The two Get methods only read the model and build ArcGIS points or polylines from
 * the coordinates stored there.
 */
using ArcGIS.Core.Geometry;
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
        /// 图形MOVE
        /// </summary>
        /// <param name="pAssetInfo"></param>
        /// <param name="pGeo"></param>
        /// <returns></returns>
        public static async Task<AssetInfo?> MoveNode(AssetInfo pAssetInfo, Geometry pGeo)
        {
            // MoveNode returns the same AssetInfo on success and null on any failure. The caller
            // can only tell success from failure by checking for null, not by which step failed.
            if (pAssetInfo == null) return null;
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;
            // Every later step uses the value from DisableZAware, except the model write-back,
            // which casts the original pGeo. If DisableZAware returns null, nothing has been
            // touched yet, so the early return leaves links, graphics and model unchanged.
            if (DisableZAware(pGeo) is not { } pNewLocation) return null;

            //snap 连接线的拓扑,
            if (await SnapLinks(pAssetInfo, pNewLocation) == false)
            {
                // The snap runs before the graphic update and the model write. A failed snap
                // therefore leaves both of them at the old location.
                return null;
            }

            //图形需跟着 更新
            if (await UpdateAssetGraphicAsync(pAssetInfo, pNewLocation, "", "") == false)
            {
                // By this point SnapLinks has already succeeded, and this method does not undo it.
                // A failed graphic update therefore returns null after the connected links have
                // been snapped.
                return null;
            }

            //反写Model
            if (pRegInfo.IsWater())
            {
                // The write-back needs the loaded water model. Without one the method returns
                // null, even though the graphic has already been moved.
                WaterModelInfo pWaterModel = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pWaterModel == null) return null;
                // Only JUNCTION, TANK and RESERVOIR get their coordinates written back. Any other
                // AssetType value falls out of the switch with the model unchanged, yet the method
                // still marks the twin dirty and returns success.
                switch (pAssetInfo.AssetType)
                {
                    case (int)CyneTra.Core.Common.WaterAssetType.JUNCTION:
                        if (pWaterModel.Junctions != null)
                        {
                            // FirstOrDefault takes the first element whose AssetId matches, so any
                            // later duplicates keep their old coordinates. If no element matches,
                            // the write is skipped silently and the move still counts as a
                            // success.
                            var pAsset = pWaterModel.Junctions.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                //修改Water模型节点坐标
                                MapPoint pt = (MapPoint)pGeo;
                                // The explicit cast requires pGeo itself to be a MapPoint; any
                                // other geometry type throws InvalidCastException here. Only X and
                                // Y are copied into the model node.
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }

                        break;
                    case (int)CyneTra.Core.Common.WaterAssetType.TANK:
                        if (pWaterModel.Tanks != null)
                        {
                            var pAsset = pWaterModel.Tanks.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                //修改Water模型节点坐标
                                MapPoint pt = (MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }

                        break;
                    case (int)CyneTra.Core.Common.WaterAssetType.RESERVOIR:
                        if (pWaterModel.Reservoirs != null)
                        {
                            var pAsset = pWaterModel.Reservoirs.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                //修改Water模型节点坐标
                                MapPoint pt = (MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }

                        break;
                }
            }
            else
            {
                // The SWMM branch mirrors the water branch. It has its own null check on the SWMM
                // model and uses SWMMNodeType cases instead of the water asset types.
                SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null) return null;

                switch (pAssetInfo.AssetType)
                {
                    // The SWMM cases cover JUNCTION, OUTFALL, DIVIDER and STORAGE. These are the
                    // node kinds whose X/Y the model stores directly.
                    case (int)SWMMNodeType.JUNCTION:
                        if (pModelInfo.Junctions != null)
                        {
                            var pAsset = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                //修改SWMM模型节点坐标
                                MapPoint pt = (MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }

                        break;
                    case (int)SWMMNodeType.OUTFALL:
                        if (pModelInfo.Outfalls != null)
                        {
                            var pAsset = pModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                //修改SWMM模型节点坐标
                                MapPoint pt = (MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }

                        break;
                    case (int)SWMMNodeType.DIVIDER:
                        if (pModelInfo.Dividers != null)
                        {
                            var pAsset = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                //修改SWMM模型节点坐标
                                MapPoint pt = (MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }
                        break;
                    case (int)SWMMNodeType.STORAGE:
                        if (pModelInfo.Storages != null)
                        {
                            var pAsset = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                //修改SWMM模型节点坐标
                                MapPoint pt = (MapPoint)pGeo;
                                pAsset.X = pt.X;
                                pAsset.Y = pt.Y;
                            }
                        }
                        break;
                }
            }
            // This flag is raised on every path that gets this far, whether or not a model element
            // was actually updated in the switch above.
            CyneTra.Application.AssetService.GetInstance().IsDigitalTwinDirty = true;
            //属性控件数据同步
            await DocWinProperty.Instance.ReadAssetData(pAssetInfo.AssetType, pAssetInfo.AssetID, false, false);//属性控件显示
            // The same AssetInfo instance passed in is returned, as a success marker for the
            // caller.
            return pAssetInfo;
        }

        /// <summary>
        /// 更新同级中的某条Link对应的Shape
        /// </summary>
        /// <param name="pAssetInfo"></param>
        /// <param name="sFromNodeId"></param>
        /// <param name="sToNodeId"></param>
        /// <returns></returns>
        public static bool UpdateLinkGeometry(AssetInfo pAssetInfo, string sFromNodeId, string sToNodeId)
        {
            // Returns false when the asset is null or no asset registration is loaded.
            if (pAssetInfo == null) return false;
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;
            
            // Once both checks pass, the result is true; the node ids passed in are not read
            // before it is returned.
            return true;
        }

        /// <summary>
        /// 获取节点的GIS坐标
        /// </summary>
        /// <param name="sAssetId"></param>
        /// <returns></returns>
        public static Geometry? GetNodeGeometry(string sAssetId)
        {
            // GetNodeGeometry looks up a node by id alone, with no asset type. The model's own
            // GetNodeCoordinates searches by id and fills x and y.
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return null;

            Geometry? pGeo = null;
            // The zero defaults are never returned as a location. When the lookup fails, the
            // method returns null instead of a point at (0, 0).
            double x = 0.0;
            double y = 0.0;
            if (pRegInfo.IsWater())
            {
                WaterModelInfo pWaterModel = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pWaterModel == null) return null;
                // GetNodeCoordinates reports success through its bool result. Only on true have x
                // and y been filled through the ref arguments.
                if (pWaterModel.GetNodeCoordinates(sAssetId, ref x, ref y) == false)
                    return null;
            }
            else
            {
                SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null) return null;
                if (pModelInfo.GetNodeCoordinates(sAssetId, ref x, ref y) == false)
                    return null;
            }

            // The point is two-dimensional and is built from raw model coordinates. No spatial
            // reference is passed to the builder.
            pGeo = MapPointBuilderEx.CreateMapPoint(x, y);

            return pGeo;
        }
        
        /// <summary>
        /// 获取资产Geometry
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <param name="sAssetId"></param>
        /// <returns></returns>
        public static Geometry? GetAssetGeometry(int nAssetType, string sAssetId)
        {
            // GetAssetGeometry returns a MapPoint for node types and a Polyline for link types. It
            // returns null when there is no registration, no model, an unmatched type or an
            // unmatched id.
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return null;

            // pGeometry stays null unless one of the cases below finds a matching asset, so a
            // single return at the end covers all the not-found outcomes.
            Geometry? pGeometry = null;
            if (pRegInfo.IsWater())
            {
                WaterModelInfo pWaterModel = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pWaterModel == null) return null;
                // Node types read their stored X/Y, while PUMP, VALVE and PIPE are treated as
                // links. For example, JUNCTION with id "J1" at X=10, Y=20 returns a MapPoint (10,
                // 20).
                switch (nAssetType)
                {
                    case (int)CyneTra.Core.Common.WaterAssetType.JUNCTION:
                        if (pWaterModel.Junctions != null)
                        {
                            var pAsset = pWaterModel.Junctions.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                pGeometry = MapPointBuilderEx.CreateMapPoint(pAsset.X, pAsset.Y);
                            }
                        }

                        break;
                    case (int)CyneTra.Core.Common.WaterAssetType.TANK:
                        if (pWaterModel.Tanks != null)
                        {
                            var pAsset = pWaterModel.Tanks.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                pGeometry = MapPointBuilderEx.CreateMapPoint(pAsset.X, pAsset.Y);
                            }
                        }

                        break;
                    case (int)CyneTra.Core.Common.WaterAssetType.RESERVOIR:
                        if (pWaterModel.Reservoirs != null)
                        {
                            var pAsset = pWaterModel.Reservoirs.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                pGeometry = MapPointBuilderEx.CreateMapPoint(pAsset.X, pAsset.Y);
                            }
                        }

                        break;
                    // Pumps and valves are drawn like pipes: their stored vertex list is turned
                    // into MapPoints by GetMapPoints and joined into a single polyline.
                    case (int)CyneTra.Core.Common.WaterAssetType.PUMP:
                        if (pWaterModel.Pumps != null)
                        {
                            var pAsset = pWaterModel.Pumps.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                // The polyline follows the order of the Points collection, so its
                                // first and last vertices are the link's two ends as stored in the
                                // model.
                                pGeometry = PolylineBuilderEx.CreatePolyline(GetMapPoints(pAsset.Points));
                            }
                        }

                        break;
                    case (int)CyneTra.Core.Common.WaterAssetType.VALVE:
                        if (pWaterModel.Valves != null)
                        {
                            var pAsset = pWaterModel.Valves.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                pGeometry = PolylineBuilderEx.CreatePolyline(GetMapPoints(pAsset.Points));
                            }
                        }

                        break;
                    case (int)CyneTra.Core.Common.WaterAssetType.PIPE:
                        if (pWaterModel.Pipes != null)
                        {
                            var pAsset = pWaterModel.Pipes.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                pGeometry = PolylineBuilderEx.CreatePolyline(GetMapPoints(pAsset.Points));
                            }
                        }

                        break;
                }
            }
            else
            {
                SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null) return null;

                // Node and link enums share one switch after being cast to int. A C# switch cannot
                // have duplicate case values, so this compiles only while the SWMMNodeType and
                // SWMMLinkType values used here are all distinct.
                switch (nAssetType)
                {
                    case (int)SWMMNodeType.JUNCTION:
                        if (pModelInfo.Junctions != null)
                        {
                            var pAsset = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                pGeometry = MapPointBuilderEx.CreateMapPoint(pAsset.X, pAsset.Y);
                            }
                        }

                        break;
                    case (int)SWMMNodeType.OUTFALL:
                        if (pModelInfo.Outfalls != null)
                        {
                            var pAsset = pModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                pGeometry = MapPointBuilderEx.CreateMapPoint(pAsset.X, pAsset.Y);
                            }
                        }

                        break;
                    case (int)SWMMNodeType.DIVIDER:
                        if (pModelInfo.Dividers != null)
                        {
                            var pAsset = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                pGeometry = MapPointBuilderEx.CreateMapPoint(pAsset.X, pAsset.Y);
                            }
                        }

                        break;
                    case (int)SWMMNodeType.STORAGE:
                        if (pModelInfo.Storages != null)
                        {
                            var pAsset = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                pGeometry = MapPointBuilderEx.CreateMapPoint(pAsset.X, pAsset.Y);
                            }
                        }

                        break;
                    // From CONDUIT onwards the cases are SWMM link types. Each one builds a
                    // polyline from its Points in the same way as the water links.
                    case (int)SWMMLinkType.CONDUIT:
                        if (pModelInfo.Conduits != null)
                        {
                            var pAsset = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                pGeometry = PolylineBuilderEx.CreatePolyline(GetMapPoints(pAsset.Points));
                            }
                        }

                        break;
                    case (int)SWMMLinkType.PUMP:
                        if (pModelInfo.Pumps != null)
                        {
                            var pAsset = pModelInfo.Pumps.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                pGeometry = PolylineBuilderEx.CreatePolyline(GetMapPoints(pAsset.Points));
                            }
                        }

                        break;
                    case (int)SWMMLinkType.ORIFICE:
                        if (pModelInfo.Orifices != null)
                        {
                            var pAsset = pModelInfo.Orifices.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                pGeometry = PolylineBuilderEx.CreatePolyline(GetMapPoints(pAsset.Points));
                            }
                        }

                        break;
                    case (int)SWMMLinkType.WEIR:
                        if (pModelInfo.Weirs != null)
                        {
                            var pAsset = pModelInfo.Weirs.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                pGeometry = PolylineBuilderEx.CreatePolyline(GetMapPoints(pAsset.Points));
                            }
                        }

                        break;
                    case (int)SWMMLinkType.OUTLET:
                        if (pModelInfo.Outlets != null)
                        {
                            var pAsset = pModelInfo.Outlets.FirstOrDefault(p => p.AssetId == sAssetId);
                            if (pAsset != null)
                            {
                                pGeometry = PolylineBuilderEx.CreatePolyline(GetMapPoints(pAsset.Points));
                            }
                        }

                        break;
                }
            }
            // This is reached after every switch arm. It returns null for an unknown type, a null
            // collection or a missing id, and the built geometry otherwise.
            return pGeometry;
        }
    }
}
