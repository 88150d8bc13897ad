/*
 * Copies feature geometry from the map's asset layers into the in-memory digital twin model, for
 * either a water network or a SWMM sewer network, and redraws the map from that model in the other
 * direction. The two update methods check for a loaded model, a pipe layer and its datasource.
 * They then run one pass on the ArcGIS worker thread that walks the asset types in enum order,
 * checks each layer's shape type and scans every feature. Each feature with an ID is matched by
 * asset ID, and its X/Y or vertex list is written onto the model object. The active scenario is
 * saved only when that pass returns true. RedrawMapFromTwin checks the model, the geodatabase and
 * the active map, then rebuilds the features through CreateModelFeatures.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using ArcGIS.Core.Data;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;

using CyneTra.Core.Common;
using CyneTra.Core.Water;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Application;

using Prism.Ioc;
using Prism.Modularity;
using Unity;
using CyneTra.AssetModule;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        /// <summary>
        /// Declared async void, so callers cannot await it or observe its exceptions; the user
        /// learns the outcome only through ShowMsg messages.
        /// </summary>
        public static async void UpdateGeometryToTwin()
        {
            // The water model held by ModelService is the target of every write below; without it
            // there is nothing to update, so the method stops before touching any layer.
            WaterModelInfo pWaterModel = ModelService.GetInstance().ModelInfo;
            if (pWaterModel == null)
            {
                ServiceModule.ShowMsg("The digital twin is empty.", MessageCategory.Error);
                return;
            }

            // The pipe layer serves as a guard that the asset layers are loaded; its datasource
            // string is only tested for emptiness here.
            FeatureLayer pActiveAssetLayer = AssetModule.AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Error);
                return;
            }

            string sDatasource = await LayerWrapper.GetDatasource(pActiveAssetLayer);
            if (string.IsNullOrEmpty(sDatasource))
            {
                ServiceModule.ShowMsg("Could not locate pipe layer's datasource.", MessageCategory.Error);
                return;
            }

            // The prompt comes before any model object is changed, so answering No, or closing the
            // box, leaves the twin untouched.
            DialogResult pResult = MessageBox.Show("This tool will update geometry data from map to DB.  Do you want to continue?", "Twin Builder", MessageBoxButtons.YesNo);
            if (pResult != DialogResult.Yes)
                return;

            // The registration info supplies, per asset type, the name of the field that holds the
            // asset ID used to match features to model objects.
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;

            try
            {
                // Geodatabase calls such as reading definitions and iterating cursors must run
                // inside QueuedTask.Run. The lambda returns false when an ID field is missing or a
                // scan throws, and true otherwise; only true leads to the save below.
                bool bResult = await QueuedTask.Run(async () =>
                {
                    // Walks the enum by its numeric order from Junction up to Pipe inclusive, so
                    // the loop depends on those values being contiguous and in this order.
                    for (WaterAssetType i = WaterAssetType.Junction; i <= WaterAssetType.Pipe; i++)
                    {
                        // A type whose model collection is null or empty is skipped before its
                        // layer is read. The continue inside a case skips to the next loop
                        // iteration, not just out of the switch.
                        switch (i)
                        {
                            case WaterAssetType.Junction:
                                if (pWaterModel.Junctions == null || pWaterModel.Junctions.Count < 1)
                                    continue;
                                break;
                            case WaterAssetType.Tank:
                                if (pWaterModel.Tanks == null || pWaterModel.Tanks.Count < 1)
                                    continue;
                                break;
                            case WaterAssetType.Reservoir:
                                if (pWaterModel.Reservoirs == null || pWaterModel.Reservoirs.Count < 1)
                                    continue;
                                break;
                            case WaterAssetType.Pump:
                                if (pWaterModel.Pumps == null || pWaterModel.Pumps.Count < 1)
                                    continue;
                                break;
                            case WaterAssetType.Valve:
                                if (pWaterModel.Valves == null || pWaterModel.Valves.Count < 1)
                                    continue;
                                break;
                            case WaterAssetType.Pipe:
                                if (pWaterModel.Pipes == null || pWaterModel.Pipes.Count < 1)
                                    continue;
                                break;
                        }

                        // The enum value cast to int indexes both the layer mapping and
                        // GetAssetLayer, so both must use the same numbering as WaterAssetType.
                        string sIDField = pAssetReginfo.LayerMappingInfo((int)i).IDField;
                        FeatureLayer? pAssetLayer = AssetModule.AssetModule.GetAssetLayer((int)i);
                        // A missing layer for one type is reported, but the remaining types are
                        // still processed.
                        if (pAssetLayer == null)
                        {
                            ServiceModule.ShowMsg("Could not locate " + i.ToString() + " layer.", MessageCategory.Error);
                            continue;
                        }

                        // A layer whose definition cannot be read is skipped without a message.
                        FeatureClassDefinition? pAssetDefinition = await LayerWrapper.GetFeatureClassDefinition(pAssetLayer);
                        if (pAssetDefinition == null)
                            continue;

                        // Junction, Tank and Reservoir are expected as point layers and the rest
                        // as polylines. A mismatched layer is skipped, because the MapPoint or
                        // Polyline casts further down would otherwise fail on every feature.
                        if (i <= WaterAssetType.Reservoir)
                        {
                            if (pAssetDefinition.GetShapeType() != ArcGIS.Core.Geometry.GeometryType.Point)
                            {
                                ServiceModule.ShowMsg(i.ToString() + " layer is not a point layer.", MessageCategory.Error);
                                continue;
                            }
                        }
                        else
                        {
                            if (pAssetDefinition.GetShapeType() != ArcGIS.Core.Geometry.GeometryType.Polyline)
                            {
                                ServiceModule.ShowMsg(i.ToString() + " layer is not a polyline layer.", MessageCategory.Error);
                                continue;
                            }
                        }


                        using RowCursor pAssetCursor = await LayerWrapper.Search(pAssetLayer);

                        // FindField gives -1 when the field is absent. Unlike a missing layer,
                        // this ends the whole pass with false. Coordinates already written to
                        // earlier types stay in memory, but nothing is saved.
                        int nAssetIDField = pAssetDefinition.FindField(sIDField);
                        if (nAssetIDField < 0)
                        {
                            ServiceModule.ShowMsg("Could not find asset ID field.", MessageCategory.Error);
                            return false;
                        }

                        // Any exception during the scan of one layer ends the whole pass with
                        // false, so later types are not visited.
                        try
                        {
                            // The cursor visits every row of the layer; rows are not filtered
                            // here.
                            while (pAssetCursor.MoveNext())
                            {
                                using Feature pFeature = (Feature)pAssetCursor.Current;
                                // A value in the ID field that is not a string makes this cast
                                // throw, which lands in the catch below and aborts the pass.
                                string sID = "";
                                if (nAssetIDField > -1)
                                    sID = (string)pFeature[nAssetIDField];

                                // Features with a null or empty ID are passed over, so they never
                                // match a model object.
                                if (!string.IsNullOrEmpty(sID))
                                    switch (i)
                                    {
                                        case WaterAssetType.Junction:
                                            // Each feature triggers a linear search of the model
                                            // list, and the first object with an equal AssetId
                                            // wins when IDs repeat. For example, 2,000 junction
                                            // features against 2,000 junctions can cost up to
                                            // 4,000,000 comparisons.
                                            CyneTra.Core.Water.Junction? pJunction = pWaterModel.Junctions.Where(asset => asset.AssetId == sID).FirstOrDefault();
                                            if (pJunction != null)
                                            {
                                                // The shape is copied in the layer's own coordinates
                                                // with no reprojection, so the model takes whatever
                                                // spatial reference the layer uses.
                                                ArcGIS.Core.Geometry.MapPoint? pGeo = (ArcGIS.Core.Geometry.MapPoint?)pFeature.GetShape();
                                                if (pGeo != null)
                                                {
                                                    // Only the planar X and Y are copied; any Z value on
                                                    // the point is not carried into the model.
                                                    pJunction.X = pGeo.X;
                                                    pJunction.Y = pGeo.Y;
                                                }
                                            }

                                            break;
                                        // Tanks follow the same rule as junctions: the first
                                        // matching AssetId receives the point's X and Y.
                                        case WaterAssetType.Tank:
                                            Tank? pTank = pWaterModel.Tanks.Where(asset => asset.AssetId == sID).FirstOrDefault();
                                            if (pTank != null)
                                            {
                                                ArcGIS.Core.Geometry.MapPoint? pGeo = (ArcGIS.Core.Geometry.MapPoint?)pFeature.GetShape();
                                                if (pGeo != null)
                                                {
                                                    pTank.X = pGeo.X;
                                                    pTank.Y = pGeo.Y;
                                                }
                                            }

                                            break;
                                        // Reservoirs are the last point type in the range checked
                                        // above, so their layer must also be a point layer.
                                        case WaterAssetType.Reservoir:
                                            Reservoir? pRes = pWaterModel.Reservoirs.Where(asset => asset.AssetId == sID).FirstOrDefault();
                                            if (pRes != null)
                                            {
                                                ArcGIS.Core.Geometry.MapPoint? pGeo = (ArcGIS.Core.Geometry.MapPoint?)pFeature.GetShape();
                                                if (pGeo != null)
                                                {
                                                    pRes.X = pGeo.X;
                                                    pRes.Y = pGeo.Y;
                                                }
                                            }

                                            break;
                                        case WaterAssetType.Pump:
                                            // For link types, the whole vertex list from
                                            // GetVertixPoints replaces the object's Points. A bent
                                            // pipe with five vertices therefore stores five
                                            // points, not just its two ends.
                                            CyneTra.Core.Water.Pump? pPump = pWaterModel.Pumps.Where(asset => asset.AssetId == sID).FirstOrDefault();
                                            if (pPump != null)
                                            {
                                                ArcGIS.Core.Geometry.Polyline? pGeo = (ArcGIS.Core.Geometry.Polyline?)pFeature.GetShape();
                                                if (pGeo != null)
                                                {
                                                    pPump.Points = AssetModule.GISTools.GetVertixPoints(pGeo);
                                                }
                                            }

                                            break;
                                        case WaterAssetType.Valve:
                                            // Valves are treated as polyline links like pumps, so
                                            // their stored points come from the line's vertices.
                                            Valve? pValve = pWaterModel.Valves.Where(asset => asset.AssetId == sID).FirstOrDefault();
                                            if (pValve != null)
                                            {
                                                ArcGIS.Core.Geometry.Polyline? pGeo = (ArcGIS.Core.Geometry.Polyline?)pFeature.GetShape();
                                                if (pGeo != null)
                                                {
                                                    pValve.Points = AssetModule.GISTools.GetVertixPoints(pGeo);
                                                }
                                            }

                                            break;
                                        case WaterAssetType.Pipe:
                                            // Pipes close the range; their vertex list also
                                            // defines the shape later drawn by the redraw path.
                                            Pipe? pPipe = pWaterModel.Pipes.Where(asset => asset.AssetId == sID).FirstOrDefault();
                                            if (pPipe != null)
                                            {
                                                ArcGIS.Core.Geometry.Polyline? pGeo = (ArcGIS.Core.Geometry.Polyline?)pFeature.GetShape();
                                                if (pGeo != null)
                                                {
                                                    pPipe.Points = AssetModule.GISTools.GetVertixPoints(pGeo);
                                                }
                                            }

                                            break;
                                    }
                            }
                        }
                        catch (Exception ex)
                        {
                            // This inner catch covers only the cursor scan; its false result
                            // prevents the save.
                            ServiceModule.ShowMsg("Could not update geometry data to digital twin. " + ex.Message, MessageCategory.Error);
                            return false;
                        }
                    }

                    return true;
                });

                // The scenario data is saved only after every type either succeeded or was skipped
                // without an abort.
                if (bResult)
                {
                    AssetService.GetInstance().SaveActiveScenarioData();
                    ServiceModule.ShowMsg("Geometry data has been updated to the digital twin.", MessageCategory.Error);
                }
            }
            catch (Exception ex)
            {
                // The outer catch handles exceptions thrown by QueuedTask.Run itself or by the
                // save, after the inner pass has finished.
                ServiceModule.ShowMsg("Could not update geometry data to digital twin. " + ex.Message, MessageCategory.Error);
            }
        }

        /// <summary>
        /// The SWMM counterpart of UpdateGeometryToTwin. It writes into the SWMM model and adds
        /// polygon handling for subcatchments. It asks for no confirmation before changing the
        /// model.
        /// </summary>
        public static async void UpdateSWMMGeometryToTwin()
        {
            // The SWMM model held by ModelService is the target of all writes; a null model stops
            // the method before any layer is read.
            SWMMModelInfo? pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("The digital twin is empty.", MessageCategory.Error);
                return;
            }

            // As in the water version, the pipe layer and its datasource act only as a check that
            // the asset layers are present.
            FeatureLayer pActiveAssetLayer = AssetModule.AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Error);
                return;
            }

            string sDatasource = await LayerWrapper.GetDatasource(pActiveAssetLayer);
            if (string.IsNullOrEmpty(sDatasource))
            {
                ServiceModule.ShowMsg("Could not locate pipe layer's datasource.", MessageCategory.Error);
                return;
            }

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;

            try
            {
                // The scan runs on the ArcGIS worker thread; false from any abort point below
                // skips the save.
                bool bResult = await QueuedTask.Run(async () =>
                {
                    // Covers SewerAssetType values from Junction to Subcatchment inclusive in
                    // numeric order, so the shape-type tests below rely on that ordering.
                    for (SewerAssetType i = SewerAssetType.Junction; i <= SewerAssetType.Subcatchment; i++)
                    {
                        // HasAssets replaces the per-type null and count checks of the water
                        // version; types it reports as empty are never looked up on the map.
                        if (!pModelInfo.HasAssets(i))
                            continue;

                        // The int cast of the sewer enum must match the indexes used by the layer
                        // mapping and by GetAssetLayer.
                        string sIDField = pAssetReginfo.LayerMappingInfo((int)i).IDField;
                        FeatureLayer? pAssetLayer = AssetModule.AssetModule.GetAssetLayer((int)i);
                        if (pAssetLayer == null)
                        {
                            ServiceModule.ShowMsg("Could not locate " + i.ToString() + " layer.", MessageCategory.Error);
                            continue;
                        }

                        FeatureClassDefinition? pAssetDefinition = await LayerWrapper.GetFeatureClassDefinition(pAssetLayer);
                        if (pAssetDefinition == null)
                            continue;

                        // The bands are cumulative. Values up to Storage must be points, those
                        // after Storage up to Conduit must be polylines, and Subcatchment must be
                        // a polygon. A value outside all three bands gets no shape check.
                        if (i <= SewerAssetType.Storage)
                        {
                            if (pAssetDefinition.GetShapeType() != ArcGIS.Core.Geometry.GeometryType.Point)
                            {
                                ServiceModule.ShowMsg(i.ToString() + " layer is not a point layer.", MessageCategory.Error);
                                continue;
                            }
                        }
                        else if (i <= SewerAssetType.Conduit)
                        {
                            if (pAssetDefinition.GetShapeType() != ArcGIS.Core.Geometry.GeometryType.Polyline)
                            {
                                ServiceModule.ShowMsg(i.ToString() + " layer is not a polyline layer.", MessageCategory.Error);
                                continue;
                            }
                        }
                        else if (i == SewerAssetType.Subcatchment)
                        {
                            if (pAssetDefinition.GetShapeType() != ArcGIS.Core.Geometry.GeometryType.Polygon)
                            {
                                ServiceModule.ShowMsg(i.ToString() + " layer is not a polygon layer.", MessageCategory.Error);
                                continue;
                            }
                        }

                        using RowCursor pAssetCursor = await LayerWrapper.Search(pAssetLayer);
                        // A missing ID field aborts the entire pass, not just this type, so
                        // nothing is saved.
                        int nAssetIDField = pAssetDefinition.FindField(sIDField);
                        if (nAssetIDField < 0)
                        {
                            ServiceModule.ShowMsg("Could not find asset ID field.", MessageCategory.Error);
                            return false;
                        }

                        try
                        {
                            // Every row is visited; rows whose ID matches no model object are
                            // simply ignored.
                            while (pAssetCursor.MoveNext())
                            {
                                Feature pFeature = (Feature)pAssetCursor.Current;
                                string sID = "";
                                // A non-string value in the ID field makes the cast throw and ends
                                // the pass through the catch below.
                                if (nAssetIDField > -1)
                                    sID = (string)pFeature[nAssetIDField];

                                if (!string.IsNullOrEmpty(sID))
                                    switch (i)
                                    {
                                        case SewerAssetType.Junction:
                                            // The first junction with an equal AssetId takes the
                                            // point's X and Y; others with the same ID are left
                                            // unchanged.
                                            CyneTra.Core.SWMM.Junction? pJunction = pModelInfo.Junctions.Where(asset => asset.AssetId == sID).FirstOrDefault();
                                            if (pJunction != null)
                                            {
                                                ArcGIS.Core.Geometry.MapPoint? pGeo = (ArcGIS.Core.Geometry.MapPoint?)pFeature.GetShape();
                                                if (pGeo != null)
                                                {
                                                    pJunction.X = pGeo.X;
                                                    pJunction.Y = pGeo.Y;
                                                }
                                            }

                                            break;
                                        case SewerAssetType.Outfall:
                                            // Outfalls, dividers and storages are the remaining
                                            // node types and get point coordinates the same way.
                                            Outfall? pOutfall = pModelInfo.Outfalls.Where(asset => asset.AssetId == sID).FirstOrDefault();
                                            if (pOutfall != null)
                                            {
                                                ArcGIS.Core.Geometry.MapPoint? pGeo = (ArcGIS.Core.Geometry.MapPoint?)pFeature.GetShape();
                                                if (pGeo != null)
                                                {
                                                    pOutfall.X = pGeo.X;
                                                    pOutfall.Y = pGeo.Y;
                                                }
                                            }
                                            break;
                                        case SewerAssetType.Divider:
                                            Divider? pDivider = pModelInfo.Dividers.Where(asset => asset.AssetId == sID).FirstOrDefault();
                                            if (pDivider != null)
                                            {
                                                ArcGIS.Core.Geometry.MapPoint? pGeo = (ArcGIS.Core.Geometry.MapPoint?)pFeature.GetShape();
                                                if (pGeo != null)
                                                {
                                                    pDivider.X = pGeo.X;
                                                    pDivider.Y = pGeo.Y;
                                                }
                                            }
                                            break;
                                        case SewerAssetType.Storage:
                                            Storage? pStorage = pModelInfo.Storages.Where(asset => asset.AssetId == sID).FirstOrDefault();
                                            if (pStorage != null)
                                            {
                                                ArcGIS.Core.Geometry.MapPoint? pGeo = (ArcGIS.Core.Geometry.MapPoint?)pFeature.GetShape();
                                                if (pGeo != null)
                                                {
                                                    pStorage.X = pGeo.X;
                                                    pStorage.Y = pGeo.Y;
                                                }
                                            }
                                            break;
                                        case SewerAssetType.Pump:
                                            // Pumps, orifices, weirs, outlets and conduits are
                                            // links; each takes the full vertex list of its
                                            // polyline.
                                            CyneTra.Core.SWMM.Pump? pPump = pModelInfo.Pumps.Where(asset => asset.AssetId == sID).FirstOrDefault();
                                            if (pPump != null)
                                            {
                                                ArcGIS.Core.Geometry.Polyline? pGeo = (ArcGIS.Core.Geometry.Polyline?)pFeature.GetShape();
                                                if (pGeo != null)
                                                {
                                                    pPump.Points = AssetModule.GISTools.GetVertixPoints(pGeo);
                                                }
                                            }
                                            break;
                                        case SewerAssetType.Orifice:
                                            Orifice? pOrifice = pModelInfo.Orifices.Where(asset => asset.AssetId == sID).FirstOrDefault();
                                            if (pOrifice != null)
                                            {
                                                ArcGIS.Core.Geometry.Polyline? pGeo = (ArcGIS.Core.Geometry.Polyline?)pFeature.GetShape();
                                                if (pGeo != null)
                                                {
                                                    pOrifice.Points = AssetModule.GISTools.GetVertixPoints(pGeo);
                                                }
                                            }
                                            break;
                                        case SewerAssetType.Weir:
                                            Weir? pWeir = pModelInfo.Weirs.Where(asset => asset.AssetId == sID).FirstOrDefault();
                                            if (pWeir != null)
                                            {
                                                ArcGIS.Core.Geometry.Polyline? pGeo = (ArcGIS.Core.Geometry.Polyline?)pFeature.GetShape();
                                                if (pGeo != null)
                                                {
                                                    pWeir.Points = AssetModule.GISTools.GetVertixPoints(pGeo);
                                                }
                                            }
                                            break;
                                        case SewerAssetType.Outlet:
                                            Outlet? pOutlet = pModelInfo.Outlets.Where(asset => asset.AssetId == sID).FirstOrDefault();
                                            if (pOutlet != null)
                                            {
                                                ArcGIS.Core.Geometry.Polyline? pGeo = (ArcGIS.Core.Geometry.Polyline?)pFeature.GetShape();
                                                if (pGeo != null)
                                                {
                                                    pOutlet.Points = AssetModule.GISTools.GetVertixPoints(pGeo);
                                                }
                                            }
                                            break;
                                        case SewerAssetType.Conduit:
                                            // Conduits are the last polyline type; the zoom in
                                            // RedrawMapFromTwin targets their layer for sewer
                                            // networks.
                                            Conduit? pConduit = pModelInfo.Conduits.Where(asset => asset.AssetId == sID).FirstOrDefault();
                                            if (pConduit != null)
                                            {
                                                ArcGIS.Core.Geometry.Polyline? pGeo = (ArcGIS.Core.Geometry.Polyline?)pFeature.GetShape();
                                                if (pGeo != null)
                                                {
                                                    pConduit.Points = AssetModule.GISTools.GetVertixPoints(pGeo);
                                                }
                                            }
                                            break;                                        
                                        case SewerAssetType.Subcatchment:
                                            Subcatchment? pSubcatchment = pModelInfo.Subcatchments.Where(asset => asset.AssetId == sID).FirstOrDefault();
                                            if (pSubcatchment != null)
                                            {
                                                // The subcatchment shape is cast to Polygon, and
                                                // GetVertixPoints is called with that polygon to
                                                // fill the boundary points.
                                                ArcGIS.Core.Geometry.Polygon? pGeo = (ArcGIS.Core.Geometry.Polygon?)pFeature.GetShape();
                                                if (pGeo != null)
                                                {
                                                    pSubcatchment.Points = AssetModule.GISTools.GetVertixPoints(pGeo);
                                                }
                                            }

                                            break;
                                    }
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception while scanning any sewer layer ends the pass with
                            // false, so the save below is skipped.
                            ServiceModule.ShowMsg("Could not update geometry data to digital twin. " + ex.Message, MessageCategory.Error);
                            return false;
                        }
                    }

                    return true;
                });

                // Saving happens only after a pass with no abort.
                if (bResult)
                {
                    AssetService.GetInstance().SaveActiveScenarioData();
                    ServiceModule.ShowMsg("Geometry data has been updated to the digital twin.", MessageCategory.Error);
                }
            }
            catch (Exception ex)
            {
                // Catches failures from the queued task itself or from saving the scenario.
                ServiceModule.ShowMsg("Could not update geometry data to digital twin. " + ex.Message, MessageCategory.Error);
            }
        }
        
        /// <summary>
        /// Rebuilds map features from the twin. bConfirmation controls the prompt, and nAssetType
        /// is passed straight to CreateModelFeatures. When bZoomFullExdent is set, the view zooms
        /// to the main link layer instead of showing a completion message.
        /// </summary>
        public static async void RedrawMapFromTwin(bool bConfirmation = true, int nAssetType = -1, bool bZoomFullExdent=false)
        {
            // Without registration info the network kind is unknown, so the method returns without
            // any message.
            AssetRegInfo? pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // IsWater decides which model must be loaded; only that model's presence is checked,
            // the other kind is ignored.
            if (pRegInfo.IsWater())
            {
                WaterModelInfo? pWaterModel = ModelService.GetInstance().ModelInfo;
                if (pWaterModel == null)
                {
                    ServiceModule.ShowMsg("The digital twin is empty.", MessageCategory.Error);
                    return;
                }
            }
            else
            {
                SWMMModelInfo? pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                {
                    ServiceModule.ShowMsg("The digital twin is empty.", MessageCategory.Error);
                    return;
                }
            }

            // The redraw is refused unless GISTools reports a native digital twin geodatabase.
            if (!await GISTools.IsNativeDigitalTwinAsync())
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.Error);
                return;
            }

            // MapView.Active is null when no map view has focus, which is reported the same way as
            // a map that is missing.
            Map? pMap = null;
            if (MapView.Active!= null)
                pMap = MapView.Active.Map;
            if (pMap == null)
            {
                ServiceModule.ShowMsg("Map is empty.", MessageCategory.Error);
                return;
            }

            // Callers that already confirmed, or that redraw automatically, can pass false to skip
            // this prompt.
            if (bConfirmation)
            {
                DialogResult pResult = MessageBox.Show("This command will redraw the graphics on the map from the database.  Do you want to continue?", "Twin Builder", MessageBoxButtons.YesNo);
                if (pResult != DialogResult.Yes)
                    return;
            }

            // The wait cursor is set before the feature rebuild and restored at the end, whatever
            // CreateModelFeatures returns.
            Cursor.Current = Cursors.WaitCursor;

            // Zooming, redrawing and marking the project dirty happen only when
            // CreateModelFeatures reports success.
            if (await CreateModelFeatures(pMap, true,false,null,nAssetType))
            {
                if (bZoomFullExdent)
                {
                    // Zooms to the pipe layer for water networks and to the conduit layer for
                    // sewer networks, using the same int layer indexes as the update methods.
                    if (pRegInfo.IsWater())
                        MappingTool.ZoomToLayer((int)WaterAssetType.Pipe);
                    else
                        MappingTool.ZoomToLayer((int)SewerAssetType.Conduit);
                }
                else
                {
                    ServiceModule.ShowMsg("Map redraw completed.", MessageCategory.Error);
                }

                // The redraw is started without being awaited, so the method continues straight to
                // SetDirty.
                MapView.Active.RedrawAsync(true);
                // Marks the project as changed so it is treated as having unsaved edits after the
                // rebuild.
                Project.Current.SetDirty(true);
            }

            // Restores the normal cursor on both the success and failure paths of
            // CreateModelFeatures.
            Cursor.Current = Cursors.Default;
        }
    }
}
