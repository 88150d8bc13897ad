/*
 * Draws temporary map overlays and labels that show hydraulic-model relationships on top of the
 * asset layers of the active map: subcatchment-to-outlet lines, hydrant flow test and pressure
 * labels, inlet connections, flap gates, check valves, in-line meters, valve types and tanks. Most
 * methods follow the same path. They resolve a layer name and ID field for an asset type from the
 * asset registry, find that feature layer and the field index, and load the matching model data
 * from ModelService. They then walk a row cursor inside QueuedTask.Run, matching each row's ID
 * against the model and adding overlays to the active map view. The static m_pSWMMLinkages
 * dictionary is shared: most methods call ClearSWMMLinkages and assign a fresh dictionary before
 * drawing, and some overlays are kept in it by key while others are added to the view without
 * being stored.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using EU.EDMManagement.Core;
using EU.EDMManagement.Core.Info;
using CyneTra.AssetModule.OperationRecord;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using CyneTra.Editor.SWMM;
using CyneTra.Editor.Water;
using CyneTra.Core.Calibration;
using Prism.Ioc;
using Prism.Modularity;
using System;
using System.Collections.Generic;
using System.Data;
using CyneTra.Core.Utl;
using System.Linq;
using System.Windows;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Info;
using Mapping = ArcGIS.Desktop.Mapping;
using Utils = CyneTra.Core.Utl.Utils;
using CyneTra.Core.Hydrology.SWMM.Options;
using System.IO.Compression;
using UIArmorCore;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Config the initialize load behaviour of asset module
    /// </summary>
    public partial class AssetModule : IModule
    {
        /// <summary>
        /// Draws a green one-pixel line from the centroid of each subcatchment polygon to every
        /// outlet asset registered under that subcatchment's outlet ID, with outlet data read from
        /// the SWMM model. Each line is stored in m_pSWMMLinkages.
        /// </summary>
        public static async System.Threading.Tasks.Task DrawSubcatchmentOutlets()
        {
            //Check subcatchment layer and ID field
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            var sAssetLayer = pRegInfo.GetLayerName((int)CyneTra.Core.Common.SewerAssetType.Subcatchment);
            var sField = pRegInfo.LayerMappingInfo((int)CyneTra.Core.Common.SewerAssetType.Subcatchment).IDField;
            // The layer name and ID field both come from the registry's mapping for the
            // Subcatchment type. Either one empty stops the drawing with a message box, unlike the
            // later checks and methods here, which report through ServiceModule.ShowMsg.
            if (string.IsNullOrEmpty(sAssetLayer))
            {
                System.Windows.Forms.MessageBox.Show("Subcatchment layer is empty.", "Subcatchment");
                return;
            }
            else if (string.IsNullOrEmpty(sField))
            {
                System.Windows.Forms.MessageBox.Show("Subcatchment ID field is empty.", "Subcatchment");
                return;
            }

            //Find the assets in the map
            Mapping.FeatureLayer pAssetLayer = (MapView.Active.Map.FindLayers(sAssetLayer, true)).OfType<Mapping.FeatureLayer>().FirstOrDefault();
            // FindLayers searches nested group layers too, and the first feature layer carrying
            // the registered name is used. If none is found the call ends.
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the subcatchment layer.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            // FindFieldAsync yields the column index used later as pRow[nAssetIDFld]. A negative
            // value means the layer lacks the registered field.
            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg($"Could not find subcatchment ID field '{sField}'.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            // Outlet IDs are read from the SWMM model, so its subcatchment list must be loaded and
            // non-empty before any row is read.
            if (pModelInfo == null || pModelInfo.Subcatchments == null || pModelInfo.Subcatchments.Count < 1)
            {
                ServiceModule.ShowMsg($"Subcatchment data is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            var mapView = ArcGIS.Desktop.Mapping.MapView.Active;
            if (mapView == null) return;

            long nCount = 0;
            RowCursor pAssetCursor = null;
            // SearchSelection is tried first so that a selection limits the drawing. A full Search
            // of the layer is the fallback only when that call returns null.
            pAssetCursor = await LayerWrapper.SearchSelection(pAssetLayer);
            if (pAssetCursor == null)
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);

            if (pAssetCursor == null)
                return;

            // ClearSWMMLinkages runs while the previous dictionary is still referenced. The fresh
            // dictionary assigned next collects the overlays of this drawing.
            ClearSWMMLinkages();
            m_pSWMMLinkages = new Dictionary<string, IDisposable>(); ;
            // Cursor reads, geometry calls and AddOverlay run on the ArcGIS Pro main CIM thread
            // through QueuedTask.Run. The line symbol is built once here and reused for every
            // line.
            await QueuedTask.Run(async () =>
            {
                var pSimpleLineStyle = SimpleLineStyle.Solid;
                var pColor = ColorFactory.Instance.GreenRGB;
                var pSymPoint = SymbolFactory.Instance.ConstructLineSymbol(pColor, 1, pSimpleLineStyle);
                var pSymRef = pSymPoint.MakeSymbolReference();
                while (pAssetCursor.MoveNext())
                {
                    var pRow = (Feature)pAssetCursor.Current;
                    // DBObj2Str turns the ID cell into a string. A row with an empty ID is skipped
                    // here and in every other cursor loop of these methods.
                    string sAssetID = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
                    if (string.IsNullOrEmpty(sAssetID))
                        continue;

                    // A subcatchment whose ID already keys an overlay was drawn earlier in this
                    // pass, so a repeated row with the same ID is skipped.
                    if (m_pSWMMLinkages.ContainsKey(sAssetID))
                        continue;

                    // The match is a linear search of the model's subcatchments by AssetId. Rows
                    // without a model counterpart, or whose model entry has no outlet ID, draw
                    // nothing.
                    var pAsset = pModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == sAssetID);
                    if (pAsset == null)
                        continue;

                    var sOutletID = pAsset.Outlet;
                    if (string.IsNullOrEmpty(sOutletID))
                        continue;

                    var pGeo = pRow.GetShape();
                    if (pGeo == null || pGeo.IsEmpty)
                        continue;

                    // Every line for this subcatchment starts at the polygon centroid computed by
                    // GeometryEngine.
                    var pAssetPt = GeometryEngine.Instance.Centroid(pGeo);

                    if (pAssetPt == null)
                        continue;

                    // One outlet ID can map to several outlet assets, and each one with a usable
                    // geometry gets its own line.
                    var pSubcatchOutlet = SubcatchOutlet.GetSubcatchOutlet(sOutletID);
                    if (pSubcatchOutlet == null || pSubcatchOutlet.Outelets == null)
                        continue;

                    var nOutletCount = pSubcatchOutlet.Outelets.Count;
                    if (nOutletCount == 0) continue;

                    for (int i = 0; i < nOutletCount; i++)
                    {
                        string sID = pSubcatchOutlet.Outelets[i].AssetId;
                        if (string.IsNullOrEmpty(sID))
                            continue;

                        // GetOuletGeometry resolves the end point from the SWMM model by asset ID.
                        // An outlet it cannot place is skipped without affecting the other
                        // outlets.
                        MapPoint pEndPoint = GetOuletGeometry(pModelInfo, sID);
                        if (pEndPoint == null)
                            continue;

                        List<MapPoint> pList = new List<MapPoint>();
                        pList.Add(pAssetPt);
                        pList.Add(pEndPoint);
                        var line = PolylineBuilderEx.CreatePolyline(pList);
                        // The first line drawn for a subcatchment is keyed by its ID alone and
                        // later ones by ID plus the loop index. For S1 with outlets at indexes 0,
                        // 1 and 2 the keys become S1, S1__1 and S1__2; if index 0 was skipped,
                        // index 1 takes the plain key S1.
                        if (m_pSWMMLinkages.ContainsKey(sAssetID))
                            m_pSWMMLinkages.Add(sAssetID + "__" + i.ToString(), mapView.AddOverlay(line, pSymRef));
                        else
                            m_pSWMMLinkages.Add(sAssetID, mapView.AddOverlay(line, pSymRef));
                    }
                }
            });
        }

        /// <summary>
        /// Labels hydrants and pressure-reading junctions named in the given fire flow tests.
        /// Hydrant labels show the ID and are not stored. Pressure labels show the junction's HGL
        /// elevation above its ID and are kept in m_pSWMMLinkages. A null or empty list returns
        /// before anything is cleared.
        /// </summary>
        public static async System.Threading.Tasks.Task DrawHydrantFlowTests(List<FireflowTest> pTests, bool bZoom = false)
        {
            if (pTests == null || pTests.Count < 1)
                return;

            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            var mapView = ArcGIS.Desktop.Mapping.MapView.Active;
            if (mapView == null) return;

            // IDs are gathered into sets first, so each junction row needs only a hash lookup. A
            // junction named by several tests or readings becomes one entry.
            HashSet<string> pHydrantSet = new HashSet<string>();
            HashSet<string> pPressureSet = new HashSet<string>();

            foreach (var pTest in pTests)
            {
                if (pTest == null)
                    continue;

                if (!string.IsNullOrEmpty(pTest.AssetID) && !pHydrantSet.Contains(pTest.AssetID))
                {
                    pHydrantSet.Add(pTest.AssetID);
                }

                if (pTest.PressureData != null)
                {
                    foreach (var pPressure in pTest.PressureData)
                    {
                        if (pPressure == null)                            
                            continue;
                        
                        if (!string.IsNullOrEmpty(pPressure.NodeID) && !pPressureSet.Contains(pPressure.NodeID))
                        {
                            pPressureSet.Add(pPressure.NodeID);
                        }
                    }
                }
            }
            // Tests that name no hydrant and no pressure node leave nothing to draw, so the call
            // returns before the map is touched or earlier overlays are cleared.
            if (pHydrantSet.Count < 1 && pPressureSet.Count < 1)
                return;

            // Hydrants and pressure points are both looked up on the layer registered for the
            // Junction asset type.
            var sAssetLayer = pRegInfo.GetLayerName((int)CyneTra.Core.Common.SewerAssetType.Junction);
            var sField = pRegInfo.LayerMappingInfo((int)CyneTra.Core.Common.SewerAssetType.Junction).IDField;
            if (string.IsNullOrEmpty(sAssetLayer))
            {
                ServiceModule.ShowMsg("Junction layer is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }
            else if (string.IsNullOrEmpty(sField))
            {
                ServiceModule.ShowMsg("Junction ID field is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            //Find the assets in the map
            Mapping.FeatureLayer pAssetLayer = (MapView.Active.Map.FindLayers(sAssetLayer, true)).OfType<Mapping.FeatureLayer>().FirstOrDefault();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the Junction layer.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg($"Could not find Junction ID field '{sField}'.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            // Unlike the SWMM-based methods, this one reads the water model. Its junction
            // dictionary, built once before the loop, supplies the HGL value for each pressure
            // label.
            var pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null || pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
            {
                ServiceModule.ShowMsg($"Junction data is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            long nCount = 0;
            RowCursor pAssetCursor = null;
            // All junction features are searched rather than a selection, because the test IDs
            // decide which rows get labels.
            pAssetCursor = await LayerWrapper.Search(pAssetLayer);

            if (pAssetCursor == null)
                return;

            ClearSWMMLinkages();
            m_pSWMMLinkages = new Dictionary<string, IDisposable>(); ;

            Dictionary<string, Junction> pJunctionDict = pModelInfo.GetJunctionDictionary();

            // Add initialization for min/max variables
            double minX = 0;
            double maxX = 0;
            double minY = 0;
            double maxY = 0;
            // firstAsset makes the first drawn pressure point set all four bounds, so the zero
            // starting values never enter the tracked extent.
            bool firstAsset = true;

            await QueuedTask.Run(async () =>
            {
                while (pAssetCursor.MoveNext())
                {
                    var pRow = (Feature)pAssetCursor.Current;
                    string sAssetID = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
                    if (string.IsNullOrEmpty(sAssetID))
                        continue;

                    // A junction can be both a hydrant and a pressure point. The two checks are
                    // independent and can add two labels at the same location.
                    if (pHydrantSet.Contains(sAssetID))
                    {
                        var pSymRef = CyneTra.Editor.Water.Mapping.GetHydrantSymRef(SymbolStyle.Default);
                        // The cast requires the Junction layer to hold point features; any other
                        // geometry type throws InvalidCastException here.
                        MapPoint pGeo = (MapPoint)pRow.GetShape();
                        if (pGeo == null || pGeo.IsEmpty)
                            continue;
                        // The overlay returned for a hydrant label is not kept in m_pSWMMLinkages.
                        var pTxt = mapView.AddOverlayText(pGeo, sAssetID, pSymRef, TextAlignment.Right, Part.Center, 10, 0, "Hydrant Flow Test");
                    }

                    // A pressure label needs the ID both in a test's readings and in the model's
                    // junction dictionary, since its text comes from the model junction.
                    if (pPressureSet.Contains(sAssetID) && pJunctionDict.TryGetValue(sAssetID, out Junction pWatAsset) && pWatAsset != null)
                    {
                        var pSymRef = CyneTra.Editor.Water.Mapping.GetPressureSymRef(SymbolStyle.Default);
                        MapPoint pGeo = (MapPoint)pRow.GetShape();
                        if (pGeo == null || pGeo.IsEmpty)
                            continue;

                        // The extent of drawn pressure points is widened here. With points at (10,
                        // 5) and then (4, 9), the first sets minX and maxX to 10 and minY and maxY
                        // to 5; the second lowers minX to 4 and raises maxY to 9.
                        if (pGeo.X < minX || firstAsset)
                            minX = pGeo.X;
                        if (pGeo.X > maxX || firstAsset)
                            maxX = pGeo.X;
                        if (pGeo.Y < minY || firstAsset)
                            minY = pGeo.Y;
                        if (pGeo.Y > maxY || firstAsset)
                            maxY = pGeo.Y;

                        firstAsset = false;

                        dynamic currentView = ArcGIS.Desktop.Mapping.MapView.Active;
                        if (currentView == null)
                            continue;

                        double distance = ((maxY - minY) * (maxY - minY) + (maxX - minX) * (maxX - minX));
                        distance /= 4;
                        distance = Math.Sqrt(distance);

                        // The text is the HGL elevation to two decimals, a line break, then the
                        // ID. An elevation of 123.456 at J1 shows 123.46 above J1.
                        var pTxt = mapView.AddOverlayText(pGeo, pWatAsset.ElevationHGL.ToString("F2") + "\n" + sAssetID, pSymRef, TextAlignment.Right, Part.Center, 10, 0, "Pressure");
                        // TryAdd keys the overlay with a PressureLabel_ prefix and leaves an
                        // existing entry in place if the same ID is drawn twice.
                        if (pTxt != null)
                            m_pSWMMLinkages.TryAdd("PressureLabel_" + sAssetID, pTxt);
                    }
                }

                // Zooming happens only when bZoom is set and a pressure point has moved the X
                // bounds off zero.
                if (minX != 0 && maxX != 0)
                {
                    if (bZoom)
                        MapWrapper.ZoomTo((MapView.Active.Extent.Expand(1.5, 1.5, true)));
                }
            });
        }

        /// <summary>
        /// Draws a blue two-pixel line for each inlet conduit whose from node passes
        /// Information.IsPitASend and whose to node passes Information.IsInletData. The line joins
        /// the two node geometries, every conduit feature is searched, and each line is stored in
        /// m_pSWMMLinkages under the conduit ID.
        /// </summary>
        public static async System.Threading.Tasks.Task DrawInletConnections()
        {
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            var sAssetLayer = pRegInfo.GetLayerName((int)CyneTra.Core.Common.SewerAssetType.Conduit);
            var sField = pRegInfo.LayerMappingInfo((int)CyneTra.Core.Common.SewerAssetType.Conduit).IDField;
            if (string.IsNullOrEmpty(sAssetLayer))
            {
                ServiceModule.ShowMsg("Conduit layer is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }
            else if (string.IsNullOrEmpty(sField))
            {
                ServiceModule.ShowMsg("Conduit ID field is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            //Find the assets in the map
            Mapping.FeatureLayer pAssetLayer = (MapView.Active.Map.FindLayers(sAssetLayer, true)).OfType<Mapping.FeatureLayer>().FirstOrDefault();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the conduit layer.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg($"Could not find conduit ID field '{sField}'.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
            {
                ServiceModule.ShowMsg($"conduit data is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            var mapView = ArcGIS.Desktop.Mapping.MapView.Active;
            if (mapView == null) return;

            long nCount = 0;
            RowCursor pAssetCursor = null;
            pAssetCursor = await LayerWrapper.Search(pAssetLayer);

            if (pAssetCursor == null)
                return;

            ClearSWMMLinkages();
            m_pSWMMLinkages = new Dictionary<string, IDisposable>(); ;

            // Conduits and nodes are looked up in dictionaries built once before the loop, so each
            // row costs a keyed lookup instead of a list scan.
            Dictionary<string, Conduit> pConduitDict = pModelInfo.GetPipeDictionary();
            Dictionary<string, Node> pNodeDict = pModelInfo.GetNodeDictionary(false);

            await QueuedTask.Run(async () =>
            {
                while (pAssetCursor.MoveNext())
                {
                    var pRow = (Feature)pAssetCursor.Current;
                    string sAssetID = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
                    if (string.IsNullOrEmpty(sAssetID))
                        continue;

                    // Only conduits flagged IsInlet go further. The line symbol is rebuilt for
                    // each such row.
                    if (pConduitDict.TryGetValue(sAssetID, out Conduit pConduit) && pConduit.IsInlet)
                    {
                        var pSimpleLineStyle = SimpleLineStyle.Solid;
                        var pColor = ColorFactory.Instance.BlueRGB;
                        var pSymPoint = SymbolFactory.Instance.ConstructLineSymbol(pColor, 2, pSimpleLineStyle);
                        var pSymRef = pSymPoint.MakeSymbolReference();

                        // GetRelatedNode picks each end node from the node dictionary using the
                        // conduit's node ID and link-end value. A missing node, or one of the
                        // wrong kind, drops the conduit.
                        var pFromNode = GetRelatedNode(pNodeDict, pConduit.FromNode, pConduit.FromLinkEnd);
                        if (pFromNode == null)
                            continue;

                        if (!Information.IsPitASend(pFromNode.AssetType))
                            continue;

                        var pToNode = GetRelatedNode(pNodeDict, pConduit.ToNode, pConduit.ToLinkEnd);
                        if (pToNode == null)
                            continue;

                        if (!Information.IsInletData(pToNode.AssetType))
                            continue;

                        // Both node geometries must be present and non-empty because they become
                        // the two vertices of the line.
                        if (pFromNode.Geometry == null || pFromNode.Geometry.IsEmpty)
                            continue;

                        if (pToNode.Geometry == null || pToNode.Geometry.IsEmpty)
                            continue;

                        List<MapPoint> pList = new List<MapPoint>();
                        pList.Add(pFromNode.Geometry);
                        pList.Add(pToNode.Geometry);
                        var line = PolylineBuilderEx.CreatePolyline(pList);
                        // A conduit ID already keyed in this pass is not drawn again, which also
                        // keeps Dictionary.Add from throwing on a duplicate key.
                        if (!m_pSWMMLinkages.ContainsKey(sAssetID))
                            m_pSWMMLinkages.Add(sAssetID, mapView.AddOverlay(line, pSymRef));
                    }
                }
            });
        }

        /// <summary>
        /// Labels gated links of every SewerAssetType value from Orifice to Conduit. It prepares
        /// the shared dictionary once, then starts one DrawFlapGateEx task per type without
        /// awaiting it, so the method returns while the labels may still be drawing.
        /// </summary>
        public static void DrawFlapGate()
        {
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg($"Digital twin data is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            ClearSWMMLinkages();
            m_pSWMMLinkages = new Dictionary<string, IDisposable>(); ;

            // The loop walks every enumeration value from Orifice to Conduit inclusive. A value
            // that DrawFlapGateEx does not handle leaves its ID set null, so that task returns
            // without drawing.
            for (CyneTra.Core.Common.SewerAssetType i = CyneTra.Core.Common.SewerAssetType.Orifice; i <= CyneTra.Core.Common.SewerAssetType.Conduit; i++)
            {
                _ = DrawFlapGateEx(i);
            }
        }

        /// <summary>
        /// Labels each gated link of one type at a point on its feature. The model list for the
        /// type yields a distinct set of gated asset IDs, and an empty list or no gated asset ends
        /// the call before any layer lookup. Labels are not stored in m_pSWMMLinkages, and the
        /// dictionary is not cleared here because DrawFlapGate does that once before starting the
        /// per-type tasks.
        /// </summary>
        static async System.Threading.Tasks.Task DrawFlapGateEx(CyneTra.Core.Common.SewerAssetType nLinkType)
        {
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg($"Digital twin data is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            HashSet<string> pIDSet = null;
            if (nLinkType == CyneTra.Core.Common.SewerAssetType.Conduit)
            {
                if (pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
                    return;
                // Distinct removes repeated asset IDs before the set is built. The set then
                // answers each row's membership test.
                pIDSet = pModelInfo.Conduits.Where(p => p.Gated).Select(p => p.AssetId).Distinct().ToHashSet();
            }
            else if (nLinkType == CyneTra.Core.Common.SewerAssetType.Orifice)
            {
                if (pModelInfo.Orifices == null || pModelInfo.Orifices.Count < 1)
                    return;
                pIDSet = pModelInfo.Orifices.Where(p => p.Gated).Select(p => p.AssetId).Distinct().ToHashSet();
            }
            else if (nLinkType == CyneTra.Core.Common.SewerAssetType.Weir)
            {
                if (pModelInfo.Weirs == null || pModelInfo.Weirs.Count < 1)
                    return;
                pIDSet = pModelInfo.Weirs.Where(p => p.Gated).Select(p => p.AssetId).Distinct().ToHashSet();
            }
            else if (nLinkType == CyneTra.Core.Common.SewerAssetType.Outlet)
            {
                if (pModelInfo.Outlets == null || pModelInfo.Outlets.Count < 1)
                    return;
                pIDSet = pModelInfo.Outlets.Where(p => p.Gated).Select(p => p.AssetId).Distinct().ToHashSet();
            }

            if (pIDSet == null || pIDSet.Count < 1)
                return;

            //Check layer and ID field
            var sAssetLayer = pRegInfo.GetLayerName((int)nLinkType);
            var sField = pRegInfo.LayerMappingInfo((int)nLinkType).IDField;
            // The layer name and ID field come from the registry entry for this link type.
            // Messages name the type by its enum text, for example Weir layer is empty.
            if (string.IsNullOrEmpty(sAssetLayer))
            {
                ServiceModule.ShowMsg($"{nLinkType.ToString()} layer is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }
            else if (string.IsNullOrEmpty(sField))
            {
                ServiceModule.ShowMsg($"{nLinkType.ToString()} ID field is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            //Find the assets in the map
            Mapping.FeatureLayer pAssetLayer = (MapView.Active.Map.FindLayers(sAssetLayer, true)).OfType<Mapping.FeatureLayer>().FirstOrDefault();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg($"Could not find the {nLinkType.ToString()} layer.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg($"Could not find {nLinkType.ToString()} ID field '{sField}'.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            var mapView = ArcGIS.Desktop.Mapping.MapView.Active;
            if (mapView == null) return;

            long nCount = 0;
            RowCursor pAssetCursor = null;
            pAssetCursor = await LayerWrapper.Search(pAssetLayer);

            if (pAssetCursor == null)
                return;

            await QueuedTask.Run(async () =>
            {
                while (pAssetCursor.MoveNext())
                {
                    var pRow = (Feature)pAssetCursor.Current;
                    string sAssetID = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
                    if (string.IsNullOrEmpty(sAssetID))
                        continue;

                    if (pIDSet.Contains(sAssetID))
                    {
                        var pSymRef = GetFlapGateSymRef();
                        // A point shape is used as it is. A polyline link shape is labelled at the
                        // midpoint along its length.
                        var pShape = pRow.GetShape();
                        // A point shape is used directly. A non-empty polyline gives the point at
                        // ratio 0.5 of its length, so a 40 m pipe is labelled 20 m from its first
                        // vertex. Any other shape yields null and the row is skipped.
                        MapPoint pGeo = pShape as MapPoint ?? (pShape is Polyline pLine && !pLine.IsEmpty ? GeometryEngine.Instance.MovePointAlongLine(pLine, 0.5, true, 0, SegmentExtensionType.NoExtension) : null);
                        if (pGeo == null || pGeo.IsEmpty)
                            continue;
                        // The label carries the asset ID under the FlapGate name, and its overlay
                        // is not kept in m_pSWMMLinkages.
                        var pTxt = mapView.AddOverlayText(pGeo, sAssetID, pSymRef, TextAlignment.Right, Part.Center, 10, 0, "FlapGate");
                    }
                }
            });
        }

        /// <summary>
        /// Marks each water pipe whose model type is CheckValve with two symbols along the straight
        /// line from its from node toward its to node. Positions come from the model nodes'
        /// geometries, not from the pipe feature's shape, and the overlays are not stored in
        /// m_pSWMMLinkages.
        /// </summary>
        public static async System.Threading.Tasks.Task DrawCheckValve()
        {
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // Check valves are found on the registry's PipeEx layer, and the water model's pipe
            // list must be non-empty.
            var sAssetLayer = pRegInfo.GetLayerName((int)CyneTra.Core.Common.SewerAssetType.PipeEx);
            var sField = pRegInfo.LayerMappingInfo((int)CyneTra.Core.Common.SewerAssetType.PipeEx).IDField;
            if (string.IsNullOrEmpty(sAssetLayer))
            {
                ServiceModule.ShowMsg("Pipe layer is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }
            else if (string.IsNullOrEmpty(sField))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            //Find the assets in the map
            Mapping.FeatureLayer pAssetLayer = (MapView.Active.Map.FindLayers(sAssetLayer, true)).OfType<Mapping.FeatureLayer>().FirstOrDefault();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg($"Could not find pipe ID field '{sField}'.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            var pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null || pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
            {
                ServiceModule.ShowMsg($"Pipe data is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            var mapView = ArcGIS.Desktop.Mapping.MapView.Active;
            if (mapView == null) return;

            long nCount = 0;
            RowCursor pAssetCursor = null;
            pAssetCursor = await LayerWrapper.Search(pAssetLayer);

            if (pAssetCursor == null)
                return;

            ClearSWMMLinkages();
            m_pSWMMLinkages = new Dictionary<string, IDisposable>(); ;

            // The pipe dictionary built once before the loop gives each row a keyed lookup into
            // the water model.
            Dictionary<string, Pipe> pPipeDict = pModelInfo.GetPipeDictionary(false);

            await QueuedTask.Run(async () =>
            {
                while (pAssetCursor.MoveNext())
                {
                    var pRow = (Feature)pAssetCursor.Current;
                    string sAssetID = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
                    if (string.IsNullOrEmpty(sAssetID))
                        continue;

                    if (pPipeDict.TryGetValue(sAssetID, out Pipe pPipeAsset) && pPipeAsset != null)
                    {
                        // Every pipe row is read, but only model pipes typed CheckValve go on to
                        // be drawn.
                        if (pPipeAsset.Type != Core.Common.SewerAssetType.CheckValve)
                        {
                            continue;
                        }

                        Node pFromNode = pPipeAsset.FromNode;
                        Node pToNode = pPipeAsset.ToNode;

                        if (pFromNode == null || pToNode == null)
                            continue;

                        MapPoint pFromGeo = pFromNode.Geometry;
                        MapPoint pToGeo = pToNode.Geometry;

                        if (pFromGeo == null || pFromGeo.IsEmpty)
                            continue;

                        if (pToGeo == null || pToGeo.IsEmpty)
                            continue;

                        // The straight from-to distance sets both marker positions. With nodes at
                        // (0, 0) and (30, 40) the distance is 50, giving 25 for the first marker
                        // and 37.5 for the second.
                        var distance = Math.Sqrt((pFromGeo.X - pToGeo.X) * (pFromGeo.X - pToGeo.X) + (pFromGeo.Y - pToGeo.Y) * (pFromGeo.Y - pToGeo.Y));

                        double nOffsetDist = distance * 0.5;
                        double nEndDist = distance * 0.75;

                        // Offset receives the from-to direction vector and a distance, and its
                        // result is the marker position. A null result for either marker drops
                        // both for that pipe.
                        var sPoint1 = pFromGeo.Offset(pToGeo.X - pFromGeo.X, pToGeo.Y - pFromGeo.Y, nOffsetDist);
                        var sPoint2 = pFromGeo.Offset(pToGeo.X - pFromGeo.X, pToGeo.Y - pFromGeo.Y, nEndDist);

                        if (sPoint1 == null || sPoint2 == null)
                            continue;

                        var pSymRef = GetCheckValveSymRef();
                        mapView.AddOverlay(sPoint1, pSymRef);
                        mapView.AddOverlay(sPoint2, pSymRef);
                    }
                }
            });
        }

        /// <summary>
        /// Marks each water pipe typed Meter with one symbol at half the from-to distance, stopping
        /// after 1,000 markers. A message after the loop reports when that limit was reached.
        /// </summary>
        public static async System.Threading.Tasks.Task DrawInlineMeter()
        {
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            var sAssetLayer = pRegInfo.GetLayerName((int)CyneTra.Core.Common.SewerAssetType.PipeEx);
            var sField = pRegInfo.LayerMappingInfo((int)CyneTra.Core.Common.SewerAssetType.PipeEx).IDField;
            if (string.IsNullOrEmpty(sAssetLayer))
            {
                ServiceModule.ShowMsg("Pipe layer is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }
            else if (string.IsNullOrEmpty(sField))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            //Find the assets in the map
            Mapping.FeatureLayer pAssetLayer = (MapView.Active.Map.FindLayers(sAssetLayer, true)).OfType<Mapping.FeatureLayer>().FirstOrDefault();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg($"Could not find pipe ID field '{sField}'.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            var pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null || pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
            {
                ServiceModule.ShowMsg($"Pipe data is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            var mapView = ArcGIS.Desktop.Mapping.MapView.Active;
            if (mapView == null) return;

            long nCount = 0;
            RowCursor pAssetCursor = null;
            pAssetCursor = await LayerWrapper.Search(pAssetLayer);

            if (pAssetCursor == null)
                return;

            ClearSWMMLinkages();
            m_pSWMMLinkages = new Dictionary<string, IDisposable>(); ;

            Dictionary<string, Pipe> pPipeDict = pModelInfo.GetPipeDictionary(false);

            await QueuedTask.Run(async () =>
            {
                while (pAssetCursor.MoveNext())
                {
                    // Once 1,000 meters have been drawn, each remaining row is skipped, though the
                    // cursor is still read to its end.
                    if (nCount >= 1000)
                        continue;

                    var pRow = (Feature)pAssetCursor.Current;
                    string sAssetID = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
                    if (string.IsNullOrEmpty(sAssetID))
                        continue;

                    if (pPipeDict.TryGetValue(sAssetID, out Pipe pPipeAsset) && pPipeAsset != null)
                    {
                        if (pPipeAsset.Type != Core.Common.SewerAssetType.Meter)
                        {
                            continue;
                        }

                        Node pFromNode = pPipeAsset.FromNode;
                        Node pToNode = pPipeAsset.ToNode;

                        if (pFromNode == null || pToNode == null)
                            continue;

                        MapPoint pFromGeo = pFromNode.Geometry;
                        MapPoint pToGeo = pToNode.Geometry;

                        if (pFromGeo == null || pFromGeo.IsEmpty)
                            continue;

                        if (pToGeo == null || pToGeo.IsEmpty)
                            continue;

                        // With nodes at (0, 0) and (6, 8) the distance is 10, and the marker is
                        // placed with an offset distance of 5.
                        var distance = Math.Sqrt((pFromGeo.X - pToGeo.X) * (pFromGeo.X - pToGeo.X) + (pFromGeo.Y - pToGeo.Y) * (pFromGeo.Y - pToGeo.Y));

                        double nOffsetDist = distance * 0.5;

                        var sPoint1 = pFromGeo.Offset(pToGeo.X - pFromGeo.X, pToGeo.Y - pFromGeo.Y, nOffsetDist);

                        if (sPoint1 == null)
                            continue;

                        var pSymRef = GetInlineMeterSymRef();
                        mapView.AddOverlay(sPoint1, pSymRef);

                        // Only a drawn marker counts toward the limit; pipes skipped for type or
                        // geometry do not.
                        nCount++;
                    }
                }
            });

            // nCount is read after the awaited QueuedTask finishes, so it holds the final number
            // of drawn meters.
            if (nCount >= 1000)
                ServiceModule.ShowMsg($"There are more than 1,000 in-line meters in the system, but not all of them have been drawn.", CyneTra.Core.Common.MessageCategory.Error);
        }

        /// <summary>
        /// Color-codes the Valve layer by its AssetType field through
        /// MappingTool.ColorCodeValveType instead of adding overlays. Only the layer name is
        /// checked, and no ID field, model data or map view is needed. ClearSWMMLinkages is called,
        /// but m_pSWMMLinkages is not given a new dictionary.
        /// </summary>
        public static async System.Threading.Tasks.Task DrawValveType()
        {
            //Check layer
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            var sAssetLayer = pRegInfo.GetLayerName((int)CyneTra.Core.Common.SewerAssetType.Valve);
            if (string.IsNullOrEmpty(sAssetLayer))
            {
                ServiceModule.ShowMsg("Valve layer is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }
            
            ClearSWMMLinkages();

            MappingTool.ColorCodeValveType(sAssetLayer, "AssetType", false, "");
        }

        /// <summary>
        /// Highlights each tank whose ID is in pTankSet and labels it with the model tank's name,
        /// passing the tank's TankCraftPoly to the label call. A tank must be both in the set and
        /// in the water model's tank dictionary.
        /// </summary>
        public static async System.Threading.Tasks.Task DrawEmptyTank(HashSet<string> pTankSet)
        {
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            var pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null || pModelInfo.Tanks == null || pModelInfo.Tanks.Count < 1)
            {
                ServiceModule.ShowMsg($"Tank data is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            var mapView = ArcGIS.Desktop.Mapping.MapView.Active;
            if (mapView == null) return;

            // ClearSWMMLinkages runs before the set is checked, so a null or empty pTankSet still
            // triggers it and then returns without drawing.
            ClearSWMMLinkages();
            if (pTankSet == null || pTankSet.Count < 1)
                return;

            var sAssetLayer = pRegInfo.GetLayerName((int)CyneTra.Core.Common.SewerAssetType.Tank);
            var sField = pRegInfo.LayerMappingInfo((int)CyneTra.Core.Common.SewerAssetType.Tank).IDField;
            if (string.IsNullOrEmpty(sAssetLayer))
            {
                ServiceModule.ShowMsg("Tank layer is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }
            else if (string.IsNullOrEmpty(sField))
            {
                ServiceModule.ShowMsg("Tank ID field is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            //Find the assets in the map
            Mapping.FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(sAssetLayer);
            // The Tank layer is found by name through LayerWrapper.GetFeatureLayer rather than the
            // map's FindLayers, which the other methods use.
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the Tank layer.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg($"Could not find tank ID field '{sField}'.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            long nCount = 0;
            RowCursor pAssetCursor = null;
            pAssetCursor = await LayerWrapper.Search(pAssetLayer);

            if (pAssetCursor == null)
                return;

            // A fresh dictionary is assigned, though the markers and labels below are added
            // without being stored in it.
            m_pSWMMLinkages = new Dictionary<string, IDisposable>(); ;

            Dictionary<string, Tank> pTankDict = pModelInfo.GetTankDictionary();

            await QueuedTask.Run(async () =>
            {
                while (pAssetCursor.MoveNext())
                {
                    var pRow = (Feature)pAssetCursor.Current;
                    string sAssetID = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
                    if (string.IsNullOrEmpty(sAssetID))
                        continue;

                    // A row is drawn only if its ID is both requested and present in the model.
                    // The label's name comes from that model tank.
                    if (pTankSet.Contains(sAssetID) && pTankDict.TryGetValue(sAssetID, out Tank pTankAsset) && pTankAsset != null)
                    {
                        // The cast requires point features on the Tank layer; any other geometry
                        // type throws here.
                        MapPoint pGeo = (MapPoint)pRow.GetShape();
                        if (pGeo == null || pGeo.IsEmpty)
                            continue;

                        mapView.AddHighlightMarker(pGeo);
                        mapView.AddOverlayText(pGeo, pTankAsset.Name, CyneTra.Editor.Water.Mapping.GetDWDDLabelSymRef(), TextAlignment.Center, Part.Middle, 10, 0, "", pTankAsset.TankCraftPoly);
                    }
                }
            });
        }
    }
}
