/*
 * Draws temporary overlays on the active ArcGIS Pro map to highlight surge protection devices,
 * closed pipes, pumps and valves, telemetry sensors and a video inspection position, and writes a
 * selected asset's ID into meter features. The surge, closed-link and sensor methods share one
 * path: read registration and model data from the service singletons, resolve a layer name and ID
 * field, find the field index, open a cursor through LayerWrapper.Search, then walk the rows
 * inside QueuedTask.Run and add an overlay for each matching ID. Overlay handles go into the
 * shared m_pSWMMLinkages dictionary keyed by asset ID, which each public entry point empties with
 * ClearSWMMLinkages and replaces before drawing. DrawClosedLink and DrawSensor start one helper
 * task per asset type without awaiting them, so they return before any drawing is done. The video
 * marker has its own m_pVideoLocation handle, created once and moved afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Exceptions;
using ArcGIS.Desktop.Framework.DragDrop;
using CyneTra.Calculator;
using Prism;
using Prism.Ioc;
using Prism.Modularity;
using System.Windows;

using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Core;
using ArcGIS.Core.Data.Raster;

using CyneTra.Core.Common;
using CyneTra.Core.Water;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water.Surge;
using CyneTra.Core.Water.Scada;
using CyneTra.Core.Water.Result;

using CyneTra.Application;

using CyneTra.AssetModule.DocWin;
using CyneTra.AssetModule.DocDialog.Water;
using CyneTra.AssetModule.DocDialog.SWMM;
using CyneTra.AssetModule.DocDialog.Common;
using CyneTra.AssetModule.Telemetry;
using CyneTra.AssetModule.Telemetry.Pages;
using CyneTra.AssetModule.Ribbon;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        /// <summary>
        /// Marks each junction of the active scenario that has a surge protection device with a
        /// short vertical line overlay, stopping with a message at the first missing piece:
        /// junction data, the scenario's surge model name, the loaded surge model, its tanks, the
        /// tank dictionary, the junction layer or its ID field.
        /// </summary>
        public static async Task DrawSurgeDevice()
        {
            AssetRegInfo? pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // Junction data must be present and non-empty before anything else is checked, because
            // the junction dictionary built later supplies each device's length and colour.
            WaterModelInfo? pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null || pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
            {
                ServiceModule.ShowMsg("Junction data is empty.");
                return;
            }

            if (String.IsNullOrEmpty(pModelInfo.SurgeModel))
            {
                // has no surge model
                ServiceModule.ShowMsg("This scenario is not associated to a surge model.");
                return;
            }

            // The surge model is looked up by the name stored on the water scenario, so an empty
            // name is rejected just above rather than passed here.
            SurgeModelInfo? pSugeModel = AssetService.GetInstance().GetSurgeModelInfo(pModelInfo.SurgeModel);
            if (pSugeModel == null)
            {
                // surge model doesn't exist
                ServiceModule.ShowMsg($"Could not read surge model '{pModelInfo.SurgeModel}'.");
                return;
            }

            if (pSugeModel.SurgeTanks == null || pSugeModel.SurgeTanks.Count < 1)
            {
                // surge model doesn't have surge protection device
                ServiceModule.ShowMsg($"Surge model '{pModelInfo.SurgeModel}' doesn't any surge protection devices.");
                return;
            }

            // get surge protection devices of surge model
            Dictionary<string, SurgeTank>? pSurgeTankDict = pSugeModel.GetSurgeTankDictionary();
            if (pSurgeTankDict == null || pSurgeTankDict.Count < 1)
            {
                // surge model doesn't have surge protection device
                ServiceModule.ShowMsg($"Surge model '{pModelInfo.SurgeModel}' doesn't any valid surge protection devices.");
                return;
            }

            // get active map
            MapView? mapView = MapView.Active;
            if (mapView == null)
                return;

            // get junction layer and ID field
            string sAssetLayer = pRegInfo.GetLayerName((int)WaterAssetType.Junction);
            // The junction layer name and its ID field both come from the registration's layer
            // mapping for the Junction asset type; either one being empty stops the drawing with a
            // message.
            string sField = pRegInfo.LayerMappingInfo((int)WaterAssetType.Junction).IDField;
            if (String.IsNullOrEmpty(sAssetLayer))
            {
                ServiceModule.ShowMsg($"Junction layer is empty.");
                return;
            }

            if (String.IsNullOrEmpty(sField))
            {
                ServiceModule.ShowMsg($"Junction ID field is empty.");
                return;
            }

            // find junction layer
            FeatureLayer? pAssetLayer = LayerWrapper.GetFeatureLayer(sAssetLayer);
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg($"Could not find the junction layer.");
                return;
            }

            // get junction ID field index
            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg($"Could not find junction ID field '{sField}'.");
                return;
            }

            // query result
            RowCursor? pAssetCursor = null;
            // A null cursor ends the method silently, before any existing overlays are cleared.
            pAssetCursor = await LayerWrapper.Search(pAssetLayer);
            if (pAssetCursor == null)
                return;

            // delete overlay first
            ClearSWMMLinkages();
            // Overlays from any earlier drawing are removed first and a fresh dictionary is
            // created, so the handles collected below belong only to this drawing.
            m_pSWMMLinkages = new Dictionary<string, IDisposable>();

            // get digital twin junction dictionary
            Dictionary<string, CyneTra.Core.Water.Junction>? pJunctionDict = pModelInfo.GetJunctionDictionary();
            // Row reading, geometry building and AddOverlay all run inside QueuedTask.Run, which
            // keeps the cursor and geometry work on ArcGIS Pro's worker thread; the outer method
            // awaits it, so callers see the overlays in place when the task completes.
            await QueuedTask.Run(async () =>
            {
                // draw surge tank with different color
                RedlineStyle pSurgeStyle = RedlineStyle.Surge_Tank;
                // Two styles are used: the short style for junctions whose model length is zero or
                // negative, the normal style otherwise.
                RedlineStyle pSurgeStyle1 = RedlineStyle.Surge_Tank_Short;

                // enumerate junctions
                while (pAssetCursor.MoveNext())
                {
                    Row row;
                    row = pAssetCursor.Current;

                    // Rows whose ID value is null or not a string are skipped, so numeric ID
                    // fields never match a surge device.
                    object val = row.GetOriginalValue(nAssetIDFld);
                    if (val == null)
                        continue;

                    if (val is not string)
                    {
                        continue;
                    }

                    string sAssetId = (string)val;

                    // get shape of input
                    Geometry? pGeometry = row.GetOriginalValue(row.FindField(row.GetTable().GetDefinition().GetShapeField())) as Geometry;
                    if (pGeometry == null)
                        continue;

                    // Only point junctions are drawn; a row is also skipped when the surge tank
                    // dictionary has no entry for its asset ID or the junction dictionary has none
                    // for it.
                    if (pGeometry is not MapPoint)
                        continue;

                    // if current junction is not in search result
                    if (!pSurgeTankDict.ContainsKey(sAssetId))
                        continue;

                    MapPoint pMapPoint = (MapPoint)pGeometry;

                    // end point of the device line
                    MapPoint pEndPoint = ArcGIS.Core.Geometry.MapPointBuilderEx.CreateMapPoint(pMapPoint.X, pMapPoint.Y, null);
                    // The end point is a copy of the junction's coordinates with no spatial
                    // reference, so the line ends exactly on the junction.
                    if (pEndPoint == null)
                        continue;

                    // get junction information from digital twin dictionary
                    CyneTra.Core.Water.Junction? pJunction;
                    if (!pJunctionDict.TryGetValue(sAssetId, out pJunction)) continue;

                    // highlight surge tank
                    CIMLineSymbol pRedLine;
                    // Example: a junction with Length 0 gets Surge_Tank_Short, one with Length
                    // 12.5 gets Surge_Tank.
                    if (pJunction.Length <= 0d)
                        pRedLine = (CIMLineSymbol)pSurgeStyle1.Style;
                    else
                        pRedLine = (CIMLineSymbol)pSurgeStyle.Style;
                    if (pRedLine == null)
                        continue;

                    // The junction's LineColor is converted by ArcGISHelper.GetColor; when that
                    // yields null the style's own colour is kept.
                    pRedLine.SetColor(ArcGISHelper.GetColor(pJunction.LineColor) ?? pRedLine.Color);

                    // The line starts below the junction by 3.5 times the symbol width in map
                    // units; for a width of 2 the start is at Y minus 7, giving a 7-unit vertical
                    // stroke up to the junction.
                    MapPoint pStartPoint = ArcGIS.Core.Geometry.MapPointBuilderEx.CreateMapPoint(pMapPoint.X, pMapPoint.Y - 3.5 * pRedLine.Width, null);
                    if (pStartPoint == null)
                        continue;

                    // The two-point polyline, start below and end on the junction, is drawn with
                    // the chosen symbol; each handle is stored under the junction's asset ID so
                    // ClearSWMMLinkages can remove it later.
                    Polyline pPolyline = ArcGIS.Core.Geometry.PolylineBuilderEx.CreatePolyline(new MapPoint[] { pStartPoint, pEndPoint }, null);
                    if (pPolyline == null)
                        continue;

                    // draw polyline
                    IDisposable pLinkage = mapView.AddOverlay(pPolyline, pRedLine.MakeSymbolReference());

                    // collect overlay, we need delete them explicitly before reloading scanario
                    m_pSWMMLinkages[sAssetId] = pLinkage;
                }

                // Swallow exception: LayerWrapper.Search has disposed the rowcursor
                try
                {
                    // clean up
                    if (pAssetCursor != null)
                        pAssetCursor.Dispose();
                }
                catch (Exception)
                {
                }
            }, TaskCreationOptions.None);
        }

        /// <summary>
        /// Highlights links that are closed, either at their initial status (bInitStatus true) or
        /// in the current operational state (false), by clearing existing overlays once and then
        /// starting DrawClosedLinkEx for every asset type from Pump through Pipe.
        /// </summary>
        public static void DrawClosedLink(bool bInitStatus = true)
        {
            WaterModelInfo? pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin data is empty.");
                return;
            }

            ClearSWMMLinkages();
            m_pSWMMLinkages = new Dictionary<string, IDisposable>();
            // The enum values are stepped through in order, so the loop covers Pump, Pipe and any
            // WaterAssetType declared between them; types other than Pipe, Pump and Valve leave
            // the helper's ID set null and it returns early.
            for (WaterAssetType i = WaterAssetType.Pump; i <= WaterAssetType.Pipe; i++)
            {
                // The returned tasks are not awaited, so this method returns while the per-type
                // drawing is still running, and all of them add handles into the same
                // m_pSWMMLinkages dictionary created above.
                DrawClosedLinkEx(i, bInitStatus);
            }
        }

        /// <summary>
        /// Builds the set of closed asset IDs for one link type from the model, then overlays the
        /// matching polylines from that type's map layer with the Closed_Link style.
        /// </summary>
        private static async Task DrawClosedLinkEx(WaterAssetType nLinkType, bool bInitStatus = true)
        {
            AssetRegInfo? pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            WaterModelInfo? pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin data is empty.");
                return;
            }

            HashSet<string?>? pIDSet = null;
            if (nLinkType == WaterAssetType.Pipe)
            {
                if (pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
                    return;
                // Initial status compares against the CLOSED enum value; operational status needs
                // Active to be true and Status to equal the exact text "Closed", so "closed" or
                // "CLOSED" would not match.
                if (bInitStatus) // closed at initial status
                    pIDSet = pModelInfo.Pipes.Where(p => p.InitialStatus == LinkStatus.CLOSED).Select(p => p.AssetId).Distinct().ToHashSet();
                else // operationally closed status
                    pIDSet = pModelInfo.Pipes.Where(p => p.Active == true && p.Status == "Closed").Select(p => p.AssetId).Distinct().ToHashSet();
            }
            else if (nLinkType == WaterAssetType.Pump)
            {
                if (pModelInfo.Pumps == null || pModelInfo.Pumps.Count < 1)
                    return;
                if (bInitStatus) // closed at initial status
                    pIDSet = pModelInfo.Pumps.Where(p => p.InitialStatus == LinkStatus.CLOSED).Select(p => p.AssetId).Distinct().ToHashSet();
                else // operationally closed status
                    pIDSet = pModelInfo.Pumps.Where(p => p.Active == true && p.Status == "Closed").Select(p => p.AssetId).Distinct().ToHashSet();
            }
            else if (nLinkType == WaterAssetType.Valve)
            {
                if (pModelInfo.Valves == null || pModelInfo.Valves.Count < 1)
                    return;
                if (bInitStatus) // closed at initial status
                    pIDSet = pModelInfo.Valves.Where(p => p.InitialStatus == ValveStatus.CLOSED).Select(p => p.AssetId).Distinct().ToHashSet();
                else // operationally closed status
                    pIDSet = pModelInfo.Valves.Where(p => p.Active == true && p.Status == "Closed").Select(p => p.AssetId).Distinct().ToHashSet();
            }

            // No closed links of this type means nothing to draw, and no message is shown.
            if (pIDSet == null || pIDSet.Count < 1)
                return;

            // get asset layer
            string sAssetLayer = pRegInfo.GetLayerName((int)nLinkType);
            // Layer name and ID field come from the registration mapping for this link type; the
            // messages print the enum name, such as Pipe or Valve.
            string sField = pRegInfo.LayerMappingInfo((int)nLinkType).IDField;
            if (String.IsNullOrEmpty(sAssetLayer))
            {
                ServiceModule.ShowMsg($"{nLinkType.ToString()} layer is empty.");
                return;
            }

            if (String.IsNullOrEmpty(sField))
            {
                ServiceModule.ShowMsg($"{nLinkType.ToString()} ID field is empty.");
                return;
            }

            // find map layer
            FeatureLayer? pAssetLayer = ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(sAssetLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            // FindLayers searches into group layers and the first feature layer with that name is
            // used.
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg($"Could not find the {nLinkType.ToString()} layer.");
                return;
            }

            // get asset ID in map layer
            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg($"Could not find {nLinkType.ToString()} ID field '{sField}'.");
                return;
            }

            // The active map view is read again here because the overlays must be added to a
            // MapView object.
            MapView? mapView = MapView.Active;
            if (mapView == null)
                return;

            // query result
            RowCursor? pAssetCursor = null;
            pAssetCursor = await LayerWrapper.Search(pAssetLayer);
            if (pAssetCursor == null)
                return;

            // The cursor walk and overlay creation run on the QueuedTask worker; the try block
            // afterwards ignores any error from disposing the cursor so the task still completes.
            await QueuedTask.Run(async () =>
            {
                // enumerate asset
                while (pAssetCursor.MoveNext())
                {
                    Row row;
                    row = pAssetCursor.Current;

                    object val = row.GetOriginalValue(nAssetIDFld);
                    // Rows with a null or non-string ID are skipped, and so is any ID not in the
                    // closed set.
                    if (val == null || val is not string)
                        continue;

                    string sAssetID = (string)val;
                    if (!pIDSet.Contains(sAssetID))
                        continue;

                    Geometry? pGeometry = row.GetOriginalValue(row.FindField(row.GetTable().GetDefinition().GetShapeField())) as Geometry;
                    if (pGeometry == null)
                        continue;

                    // Only polyline shapes are drawn; the feature's own geometry is used unchanged
                    // as the overlay.
                    if (pGeometry is not Polyline)
                        continue;

                    IDisposable pLinkage = mapView.AddOverlay(pGeometry, RedlineStyle.Closed_Link.Style);

                    // collect overlay, we need delete them explicitly before reloading scanario
                    m_pSWMMLinkages[sAssetID] = pLinkage;
                }

                // Swallow exception: LayerWrapper.Search has disposed the rowcursor
                try
                {
                    // clean up
                    if (pAssetCursor != null)
                        pAssetCursor.Dispose();
                }
                catch (Exception)
                {
                }
            }, TaskCreationOptions.None);
        }

        /// <summary>
        /// Shows telemetry sensors by reading the sensor asset ID map from TMUtl, checking that the
        /// scenario's model (water or SWMM, chosen by the registration) is loaded, clearing
        /// overlays, and starting DrawSensorEx for every asset type from 0 through Pipe.
        /// </summary>
        public static void DrawSensor()
        {
            AssetRegInfo? pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // The dictionary maps an asset ID string to an int that TMUtl.GetAssetNameAndID later
            // splits into an installed asset type and ID; an empty or null map ends the method
            // without a message.
            Dictionary<string, int>? pSensorAssetIDDict = TMUtl.GetTelemetryAssetIDs();
            if (pSensorAssetIDDict == null || pSensorAssetIDDict.Count < 1)
                return;

            // check digital twin
            if (pRegInfo.IsWater())
            {
                // The model objects are only checked for presence here; the drawing helpers read
                // the map layers and the telemetry map, not the model.
                WaterModelInfo? pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                {
                    ServiceModule.ShowMsg("Digital twin data is empty.");
                    return;
                }
            }
            else
            {
                SWMMModelInfo? pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                {
                    ServiceModule.ShowMsg("Digital twin data is empty.");
                    return;
                }
            }

            // delete overlay first
            ClearSWMMLinkages();
            m_pSWMMLinkages = new Dictionary<string, IDisposable>();
            // Water and sewer registrations use different enums, but both loops pass the int
            // value, so DrawSensorEx works from the registration's numbering for that network.
            if (pRegInfo.IsWater())
            {
                // As with closed links, the tasks are started and not awaited, and every one
                // writes into the shared m_pSWMMLinkages dictionary.
                for (WaterAssetType i = 0; i <= WaterAssetType.Pipe; i++)
                {
                    DrawSensorEx((int)i, pSensorAssetIDDict);
                }
            }
            else
            {
                for (SewerAssetType i = 0; i <= SewerAssetType.Pipe; i++)
                {
                    DrawSensorEx((int)i, pSensorAssetIDDict);
                }
            }
        }

        /// <summary>
        /// Draws a sensor symbol with a leader line for each feature of one asset type whose ID has
        /// a telemetry entry installed on that same type; nodes get the symbol next to the point,
        /// links next to a point 10 percent along the line.
        /// </summary>
        private static async Task DrawSensorEx(int nAssetType, Dictionary<string, int> pSensorAssetIDDict)
        {
            AssetRegInfo? pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // get asset layer
            string sAssetLayer = pRegInfo.GetLayerName(nAssetType);
            // nAssetType is an int, so the messages below show the number of the type, not its
            // name.
            string sField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
            if (String.IsNullOrEmpty(sAssetLayer))
            {
                ServiceModule.ShowMsg($"{nAssetType.ToString()} layer is empty.");
                return;
            }

            if (String.IsNullOrEmpty(sField))
            {
                ServiceModule.ShowMsg($"{nAssetType.ToString()} ID field is empty.");
                return;
            }

            // find map layer
            FeatureLayer? pAssetLayer = ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(sAssetLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg($"Could not find the {nAssetType.ToString()} layer.");
                return;
            }

            // get asset ID in map layer
            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg($"Could not find {nAssetType.ToString()} ID field '{sField}'.");
                return;
            }

            MapView? mapView = MapView.Active;
            if (mapView == null)
                return;

            // query result
            RowCursor? pAssetCursor = null;
            pAssetCursor = await LayerWrapper.Search(pAssetLayer);
            if (pAssetCursor == null)
                return;

            // The registration's ID type for this asset type is compared with the installed type
            // decoded from the telemetry code, so a sensor is only drawn on the layer of the asset
            // type it was installed on.
            esriTableIDType nIDType = pRegInfo.GetIDType(nAssetType);
            // IsNode decides whether the layer is expected to hold points or polylines.
            bool bIsNode = pRegInfo.IsNode(nAssetType);
            await QueuedTask.Run(async () =>
            {
                // enumerate asset
                while (pAssetCursor.MoveNext())
                {
                    Row row;
                    row = pAssetCursor.Current;

                    object val = row.GetOriginalValue(nAssetIDFld);
                    if (val == null || val is not string)
                        continue;

                    string sAssetID = (string)val;
                    int nInstalledAssetType;
                    int nInstalledAssetID;
                    // Rows are skipped when their ID has no telemetry entry, when the code cannot
                    // be decoded, or when the decoded installed type differs from this layer's ID
                    // type.
                    if (!pSensorAssetIDDict.Keys.Contains(sAssetID))
                        continue;

                    if (!TMUtl.GetAssetNameAndID(pSensorAssetIDDict[sAssetID], out nInstalledAssetType, out nInstalledAssetID))
                        continue;
                    if ((int)nIDType != nInstalledAssetType)
                        continue;

                    if (bIsNode)
                    {
                        Geometry? pGeometry = row.GetOriginalValue(row.FindField(row.GetTable().GetDefinition().GetShapeField())) as Geometry;
                        if (pGeometry == null)
                            continue;

                        if (pGeometry is not MapPoint)
                            continue;

                        MapPoint pMapPoint = (MapPoint)pGeometry;
                        // The symbol sits 5 map units to the left (negative X) of the node and
                        // keeps the node's spatial reference; for a node at (1000, 2000) the
                        // symbol is at (995, 2000).
                        MapPoint pSymbolPoint = ArcGIS.Core.Geometry.MapPointBuilderEx.CreateMapPoint(pMapPoint.X - 5.0, pMapPoint.Y, pMapPoint.SpatialReference);
                        IDisposable pSensorAssetLinkage = mapView.AddOverlay(pSymbolPoint, RedlineStyle.Active_Sensor.Style);
                        // Two handles are stored per sensor: the symbol under the asset ID and the
                        // leader line under the asset ID plus "_Line", so both are removed by the
                        // next ClearSWMMLinkages.
                        m_pSWMMLinkages[sAssetID] = pSensorAssetLinkage;
                        Polyline pLeader = ArcGIS.Core.Geometry.PolylineBuilderEx.CreatePolyline(new MapPoint[] { pMapPoint, pSymbolPoint }, pMapPoint.SpatialReference);
                        IDisposable iDisposable = mapView.AddOverlay(pLeader, RedlineStyle.Active_Sensor_Line.Style);
                        // A repeated asset ID, including one shared by a node layer and a link
                        // layer, replaces the stored handles under the same keys.
                        m_pSWMMLinkages[sAssetID + "_Line"] = iDisposable;
                    }
                    else
                    {
                        // For links the shape must be a polyline; other geometry is skipped.
                        Geometry? pGeometry = row.GetOriginalValue(row.FindField(row.GetTable().GetDefinition().GetShapeField())) as Geometry;
                        if (pGeometry == null)
                            continue;

                        if (pGeometry is not Polyline)
                            continue;

                        Polyline activePath = (pGeometry as Polyline);
                        // The anchor is found by measuring 10 percent of the line's length from
                        // its start without extension; for a 200-unit pipe the anchor is 20 units
                        // along it.
                        MapPoint mapPoint = ArcGIS.Core.Geometry.GeometryEngine.Instance.MovePointAlongLine(activePath, ArcGIS.Core.Geometry.GeometryEngine.Instance.Length(activePath) * 0.1, false, 0.0, SegmentExtensionType.NoExtension);
                        // As for nodes, the symbol is placed 5 map units left of the anchor and
                        // joined to it by a leader line.
                        MapPoint pSymbolPoint2 = ArcGIS.Core.Geometry.MapPointBuilderEx.CreateMapPoint(mapPoint.X - 5.0, mapPoint.Y, mapPoint.SpatialReference);
                        IDisposable pSensorAssetLinkage2 = mapView.AddOverlay(pSymbolPoint2, RedlineStyle.Active_Sensor.Style);
                        m_pSWMMLinkages[sAssetID] = pSensorAssetLinkage2;
                        Polyline pLeader2 = ArcGIS.Core.Geometry.PolylineBuilderEx.CreatePolyline(new MapPoint[] { mapPoint, pSymbolPoint2 }, mapPoint.SpatialReference);
                        IDisposable iDisposable2 = mapView.AddOverlay(pLeader2, RedlineStyle.Active_Sensor_Line.Style);
                        m_pSWMMLinkages[sAssetID + "_Line"] = iDisposable2;
                    }
                }

                // Swallow exception: LayerWrapper.Search has disposed the rowcursor
                try
                {
                    // clean up
                    if (pAssetCursor != null)
                        pAssetCursor.Dispose();
                }
                catch (Exception)
                {
                }
            }, TaskCreationOptions.None);
        }

        /// <summary>
        /// Finds a drawable point for a SWMM object ID by checking junctions, outfalls, dividers,
        /// storages and then subcatchments, returning the first match; points are built from the
        /// model's X and Y with no spatial reference.
        /// </summary>
        private static MapPoint GetOuletGeometry(SWMMModelInfo pModelInfo, string sID)
        {
            // Each collection is skipped when null or empty, and FirstOrDefault takes the first
            // object whose AssetId equals sID, so a duplicate ID resolves to the earliest entry of
            // the earliest collection.
            if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
            {
                CyneTra.Core.SWMM.Junction? pJunction = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sID);
                if (pJunction != null)
                {
                    return MapPointBuilderEx.CreateMapPoint(pJunction.X, pJunction.Y) as MapPoint;
                }
            }

            if (pModelInfo.Outfalls != null && pModelInfo.Outfalls.Count > 0)
            {
                Outfall? pOutfall = pModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == sID);
                if (pOutfall != null)
                {
                    return MapPointBuilderEx.CreateMapPoint(pOutfall.X, pOutfall.Y) as MapPoint;
                }
            }

            if (pModelInfo.Dividers != null && pModelInfo.Dividers.Count > 0)
            {
                Divider? pDivider = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == sID);
                if (pDivider != null)
                {
                    return MapPointBuilderEx.CreateMapPoint(pDivider.X, pDivider.Y) as MapPoint;
                }
            }

            if (pModelInfo.Storages != null && pModelInfo.Storages.Count > 0)
            {
                var pStorage = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == sID);
                if (pStorage != null)
                {
                    return MapPointBuilderEx.CreateMapPoint(pStorage.X, pStorage.Y) as MapPoint;
                }
            }

            if (pModelInfo.Subcatchments != null && pModelInfo.Subcatchments.Count > 0)
            {
                Subcatchment? pSubcatchment = pModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == sID);
                if (pSubcatchment != null)
                {
                    if (pSubcatchment.Points != null && pSubcatchment.Points.Count > 0)
                    {
                        // A subcatchment has no single coordinate, so a polygon is built from its
                        // outline points and its centroid is returned.
                        Polygon? pPolygon = ArcGIS.Core.Geometry.PolygonBuilderEx.CreatePolygon(GISTools.GetMapPoints(pSubcatchment.Points));
                        if (pPolygon != null)
                        {
                            return ArcGIS.Core.Geometry.GeometryEngine.Instance.Centroid(pPolygon) as MapPoint;
                        }
                    }
                }
            }

            // Null is returned when no collection holds the ID or a subcatchment has no points.
            return null;
        }

        /// <summary>
        /// Assigns the active asset's ID to the meters selected by pGeometry in the meter layer,
        /// then redraws the meter linkages; returns false with a message when setup is missing, and
        /// true once the checks pass, even if no geometry is given or the edit reports an error.
        /// </summary>
        public static async Task<bool> SelectMeter(Geometry pGeometry)
        {
            AssetRegInfo? pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return false;

            // The meter layer and the meter fields that hold a junction or pipe ID come from the
            // demand management settings; without them nothing can be assigned.
            DemandManagementInfo? pDemandMgrInfo = AssetService.GetInstance().GetDemandManagementInfo();
            if (pDemandMgrInfo == null)
            {
                ServiceModule.ShowMsg("No meter layer has been specified.");
                return false;
            }

            if (String.IsNullOrEmpty(pDemandMgrInfo.MeterLayer))
            {
                ServiceModule.ShowMsg("The meter layer is empty.");
                return false;
            }

            int nAssetType = 0;
            string sAssetID = "";

            // get active CAD symbol or asset
            if (!DocWinProperty.Instance.GetActiveAsset(out nAssetType, out sAssetID))
            {
                // The target asset is whatever is active in the document window; its type and ID
                // are used for the field choice and the value written below.
                ServiceModule.ShowMsg("No asset has been selected.");
                return false;
            }

            // Meters can be tied only to a junction or a pipe, in both water and sewer networks,
            // and the meter field for that type must be configured.
            if (pRegInfo.IsWater())
            {
                if (nAssetType != (int)WaterAssetType.Junction && nAssetType != (int)WaterAssetType.Pipe)
                {
                    ServiceModule.ShowMsg("Meters can only be assigned to a junction or pipe.");
                    return false;
                }

                if (nAssetType == (int)WaterAssetType.Junction && String.IsNullOrEmpty(pDemandMgrInfo.MeterJunctionIDField))
                {
                    ServiceModule.ShowMsg($"Meter junction ID field is empty.");
                    return false;
                }

                if (nAssetType == (int)WaterAssetType.Pipe && String.IsNullOrEmpty(pDemandMgrInfo.MeterPipeIDField))
                {
                    ServiceModule.ShowMsg($"Meter pipe ID field is empty.");
                    return false;
                }

            }
            else
            {
                if (nAssetType != (int)SewerAssetType.Junction && nAssetType != (int)SewerAssetType.Pipe)
                {
                    ServiceModule.ShowMsg("Meters can only be assigned to a junction or pipe.");
                    return false;
                }

                if (nAssetType == (int)SewerAssetType.Junction && String.IsNullOrEmpty(pDemandMgrInfo.MeterJunctionIDField))
                {
                    ServiceModule.ShowMsg($"Meter junction ID field is empty.");
                    return false;
                }

                if (nAssetType == (int)SewerAssetType.Pipe && String.IsNullOrEmpty(pDemandMgrInfo.MeterPipeIDField))
                {
                    ServiceModule.ShowMsg($"Meter pipe ID field is empty.");
                    return false;
                }
            }

            // The meter layer is found by name in the active map, including inside group layers;
            // the first feature layer match is used.
            FeatureLayer? pDemandLayer = ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(pDemandMgrInfo.MeterLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (pDemandLayer == null)
            {
                ServiceModule.ShowMsg($"Could not find the meter layer.");
                return false;
            }

            // The field written on each meter is the junction ID field when the active asset is a
            // junction, otherwise the pipe ID field.
            string sField = "";
            if (pRegInfo.IsWater())
            {
                if (nAssetType == (int)WaterAssetType.Junction)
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
                if (nAssetType == (int)SewerAssetType.Junction)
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
                ServiceModule.ShowMsg($"Could not find asset ID field '{sField}' in meter layer.");
                return false;
            }

            // With a null geometry the selection and edit are skipped and only the overlays are
            // cleared and redrawn.
            if (pGeometry != null)
            {
                // search geometry
                Geometry? pSearchGeo = pGeometry;
                if (pGeometry is MapPoint)
                {
                    // A clicked point is buffered by 3 units of its spatial reference so a click
                    // near a meter still selects it.
                    pSearchGeo = ArcGIS.Core.Geometry.GeometryEngine.Instance.Buffer(pGeometry, 3);
                }

                // select features by geometry
                Selection? pSelection = await LayerWrapper.Select(pDemandLayer, pSearchGeo);
                // A selection that is null or empty returns false before any edit is made.
                if (pSelection == null)
                    return false;
                if (pSelection.GetCount() < 1)
                    return false;

                // The selected object IDs are read from the layer's selection and later used to
                // pick which rows the edit updates.
                HashSet<long>? pIDList = await LayerWrapper.GetSelectionObjectIDs(pDemandLayer);
                if (pIDList == null || pIDList.Count < 1)
                    return false;

                // get results
                RowCursor? pFeatureCursor = await LayerWrapper.Search(pSelection, true);
                if (pFeatureCursor == null)
                    return false;

                // set is selectable
                bool bEditable = true;
                // Editing is switched on for the project if it is off; a failure or exception
                // leaves bEditable false, shows the message and skips the edit.
                if (!Project.Current.IsEditingEnabled)
                {
                    try
                    {
                        bEditable = await Project.Current.SetIsEditingEnabledAsync(true);
                    }
                    catch (Exception ex)
                    {
                        bEditable = false;
                        ServiceModule.ShowMsg(ex.Message);
                    }
                }

                if (bEditable)
                {
                    // update meters
                    FeatureClass featureClass = pDemandLayer.GetFeatureClass();
                    EditOperation editOperation = new EditOperation();
                    // The callback scans every row of the meter feature class and updates only
                    // those whose object ID is in the selected set; Invalidate before and after
                    // Store makes the map refresh the edited features.
                    editOperation.Callback((EditOperation.IEditContext context) =>
                    {
                        // update link assignment
                        RowCursor? cursor = featureClass.Search(null, false);
                        if (cursor != null)
                        {
                            while (cursor.MoveNext())
                            {
                                Row row;
                                row = cursor.Current;

                                long nOID = row.GetObjectID();
                                if (!pIDList.Contains(nOID))
                                    continue;

                                context.Invalidate(row);
                                // The asset ID string is written into the meter field found
                                // earlier, replacing any earlier assignment.
                                row[nAssetIDFld] = sAssetID;
                                row.Store();
                                context.Invalidate(row);
                            }
                        }

                    }, featureClass);

                    // An unsuccessful Execute yields the operation's ErrorMessage and a
                    // GeodatabaseException yields its message; either is shown but does not change
                    // the return value.
                    string sMsg = "";
                    try
                    {
                        // modification should be done in synchronously mode
                        bool modificationResult = editOperation.Execute(); ;
                        if (!modificationResult)
                            sMsg = editOperation.ErrorMessage;
                    }
                    catch (GeodatabaseException exObj)
                    {
                        sMsg = exObj.Message;
                    }

                    if (!String.IsNullOrEmpty(sMsg))
                    {
                        ServiceModule.ShowMsg(sMsg);
                    }
                }
            }

            // delete overlay first
            ClearGraphics();

            // draw linkage
            await DrawLinkagesAsync(!pRegInfo.IsNode(nAssetType), pDemandLayer, sField, sAssetID);

            // Reached after the linkage overlays are cleared by ClearGraphics and redrawn for the
            // active asset, with the link flag set when the asset type is not a node.
            return true;
        }

        /// <summary>
        /// Places or moves a single red point marker on a sewer pipe at rDistance along it,
        /// measured from the pipe's start when bDownstream is true and from its end otherwise; it
        /// does nothing when the registration turns the video location off.
        /// </summary>
        public static async Task DrawVideoLocation(string sPipeID, double rDistance, bool bDownstream = true)
        {
            MapView? mapView = MapView.Active;
            if (mapView == null)
                return;

            AssetRegInfo? pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            if (!pRegInfo.ShowVideoMapLocation)
                return;

            // The pipe is looked up by ID on the sewer pipe layer; a missing or non-polyline
            // geometry ends the method silently.
            Geometry? pGeo = await GISTools.GetAssetGeometryByIDAsync((int)SewerAssetType.Pipe, sPipeID);
            if (pGeo == null)
                return;
            if (pGeo is not Polyline)
                return;

            Polyline pPolyline = (Polyline)pGeo;
            double rLength = pPolyline.Length;
            // A distance past the pipe's length draws nothing and leaves any existing marker where
            // it was.
            if (rDistance > rLength)
                return;

            double rDist = rDistance;
            // Upstream distances are turned into distances from the start; on a 100-unit pipe, 30
            // upstream becomes 70 from the start.
            if (!bDownstream)
                rDist = rLength - rDistance;

            // The point and a size-10 red point symbol are built on the QueuedTask worker and
            // shown as an overlay.
            await QueuedTask.Run(async () =>
            {
                MapPoint? pt = ArcGIS.Core.Geometry.GeometryEngine.Instance.MovePointAlongLine(pPolyline, rDist, false, 0, SegmentExtensionType.NoExtension);
                CIMSymbolReference pSymRef = ArcGIS.Desktop.Mapping.SymbolExtensionMethods.MakeSymbolReference(ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.RedRGB, 10));

                // The first call creates the overlay and keeps its handle; later calls move the
                // same overlay, so only one video marker is ever shown.
                if (m_pVideoLocation == null)
                    m_pVideoLocation = mapView.AddOverlay(pt, pSymRef);
                else
                    mapView.UpdateOverlay(m_pVideoLocation, pt, pSymRef);
            }, TaskCreationOptions.None);
        }
    }
}
