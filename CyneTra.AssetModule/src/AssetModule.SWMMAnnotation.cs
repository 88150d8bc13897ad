/*
 * Places map overlay markers on the active ArcGIS Pro map view for assets picked out by the
 * caller's ID collections. Each method scans every row of a feature layer looked up by name in
 * m_pLayerDict and reads the asset ID field. It keeps only rows whose ID passes that method's own
 * filter, such as an ID set, a Pipe flag, a Tank, SurgeTank or Junction entry, or a sensor
 * dictionary. It then adds a character-marker overlay at a point taken from the row's shape. The
 * handle returned by AddOverlay is stored in m_pSWMMLinkages under the asset ID, a map all these
 * methods share: every method skips IDs already in it, so each asset gets at most one marker and
 * whichever method reaches an ID first decides its symbol.
 */
using CyneTra.Core;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Core.Water.Surge;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core.Events;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Events;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using Geometry = ArcGIS.Core.Geometry.Geometry;
using Prism.Modularity;
using Prism.Ioc;
using Prism.Unity;
using Unity;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// 资产模块
    /// </summary>
    public partial class AssetModule : IModule
    {
        /// <summary>
        /// Marks each feature of the pipe layer whose asset ID is in pIDSet with a red character
        /// marker at the line's midpoint; it does nothing when m_pLayerDict is null or empty.
        /// </summary>
        private async Task AnnoSWMMLinkagesAsync(HashSet<string> pIDSet)
        {
            // 添加label
            if (null == m_pLayerDict || m_pLayerDict.Count == 0)
                return;

            // The view is read once before the loop, and every overlay in this call is added to
            // this same view.
            var mapView = MapView.Active;

            // The layer is fetched by its fixed name, and the cast yields null for a non-feature
            // layer, in which case the method adds nothing.
            var pWaterLayer = m_pLayerDict["供水管线"] as FeatureLayer;
            if (null != pWaterLayer)
            {
                // Table, cursor, geometry and symbol calls run inside QueuedTask.Run because
                // ArcGIS Pro requires them on its worker thread; awaiting it means the method
                // completes only after all markers are added.
                await QueuedTask.Run(async () =>
                {
                    // The using declarations release the table and cursor when the lambda ends; a
                    // null filter makes Search return every row, so the loop visits the whole
                    // layer.
                    using var pAssetTable = pWaterLayer.GetTable();
                    using var pAssetCursor = pAssetTable.Search(null);
                    // The field index is looked up once and reused for every row instead of being
                    // resolved by name per feature.
                    int nAssetIDFld = pAssetTable.GetDefinition().FindField("资产编号");
                    CIMColor pRedColor = ColorFactory.Instance.RedRGB;
                    // The marker is a glyph taken by character code from the named font, at size
                    // 12 in red.
                    CIMCharacterMarker pCharacterMarker = SymbolFactory.Instance.ConstructMarker(64, "ESRI Default Marker", "Regular", 12, pRedColor) as CIMCharacterMarker;
                    CIMPolygonSymbol pTextBackgroundSymbol = pCharacterMarker.Symbol as CIMPolygonSymbol;
                    // The glyph's polygon symbol gets its first layer replaced by a 0.5-wide solid
                    // red stroke, so the glyph is drawn with a red outline.
                    pTextBackgroundSymbol.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pRedColor, 0.5, SimpleLineStyle.Solid);
                    // One symbol reference is built per call and shared by every overlay added in
                    // the loop.
                    CIMSymbolReference pTextSymbol = SymbolFactory.Instance.ConstructPointSymbol(pCharacterMarker).MakeSymbolReference();
                    while (pAssetCursor.MoveNext())
                    {
                        var pWaterFeature = (ArcGIS.Core.Data.Feature)pAssetCursor.Current;
                        // Rows whose ID converts to null or empty are skipped, so unidentified
                        // features never get markers.
                        string strAssetID = StringHandling.DBObj2Str(pWaterFeature[nAssetIDFld]);
                        if (string.IsNullOrEmpty(strAssetID))
                            continue;
                        // Checking the shared map first keeps Add below from receiving a key that
                        // is already present, and keeps markers from earlier calls from being
                        // stacked on the same asset.
                        if (m_pSWMMLinkages.ContainsKey(strAssetID))
                            continue;
                        if (!pIDSet.Contains(strAssetID))
                            continue;

                        // Features with no shape or an empty shape have no place to anchor a
                        // marker and are skipped.
                        Geometry pGeometry = pWaterFeature.GetShape();
                        if (null == pGeometry || pGeometry.IsEmpty)
                            continue;

                        // A non-line shape becomes null through the cast, and any null midpoint
                        // result skips the feature.
                        MapPoint pNewPnt = GISTools.GetMidPoint(pGeometry as Polyline);
                        if (null == pNewPnt)
                            continue;

                        // The overlay handle is kept under the asset ID so the marker can later be
                        // found and removed through m_pSWMMLinkages.
                        m_pSWMMLinkages.Add(strAssetID, mapView.AddOverlay(pNewPnt, pTextSymbol));

                        //
                        pWaterFeature = null;
                        strAssetID = null;
                        pGeometry = null;
                        pNewPnt = null;
                    }
                });
            }
        }
        /// <summary>
        /// Marks pipe-layer features whose asset ID maps in pPipeDict to a non-null Pipe with
        /// CheckValve set, using a red glyph of another character code. It needs a non-empty
        /// m_pLayerDict and a non-null m_pWaterNackDict, otherwise it returns at once.
        /// </summary>
        private async Task AnnoSWMMJunctionsAsync(Dictionary<string, Pipe> pPipeDict)
        {
            // 添加label
            if (null == m_pLayerDict || m_pLayerDict.Count == 0)
                return;
            if (null == m_pWaterNackDict)
                return;
            var mapView = MapView.Active;

            var pWaterLayer = m_pLayerDict["供水管线"] as FeatureLayer;
            if (null != pWaterLayer)
            {
                // Here the table and cursor are opened before the queued task; the using
                // declarations keep them alive until the method returns, after the awaited task
                // has finished.
                using var pAssetTable = pWaterLayer.GetTable();
                using var pAssetCursor = pAssetTable.Search(null);
                int nAssetIDFld = pAssetTable.GetDefinition().FindField("资产编号");
                await QueuedTask.Run(async () =>
                {
                    CIMColor pRedColor = ColorFactory.Instance.RedRGB;
                    CIMCharacterMarker pCharacterMarker = SymbolFactory.Instance.ConstructMarker(63, "ESRI Default Marker", "Regular", 12, pRedColor) as CIMCharacterMarker;
                    CIMPolygonSymbol pTextBackgroundSymbol = pCharacterMarker.Symbol as CIMPolygonSymbol;
                    pTextBackgroundSymbol.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pRedColor, 0.5, SimpleLineStyle.Solid);
                    CIMSymbolReference pTextSymbol = SymbolFactory.Instance.ConstructPointSymbol(pCharacterMarker).MakeSymbolReference();
                    while (pAssetCursor.MoveNext())
                    {
                        var pWaterFeature = (ArcGIS.Core.Data.Feature)pAssetCursor.Current;
                        string strAssetID = StringHandling.DBObj2Str(pWaterFeature[nAssetIDFld]);
                        if (string.IsNullOrEmpty(strAssetID))
                            continue;
                        if (m_pSWMMLinkages.ContainsKey(strAssetID))
                            continue;

                        // The ContainsKey test comes before the indexer so IDs missing from
                        // pPipeDict are skipped rather than raising a lookup error.
                        if (!pPipeDict.ContainsKey(strAssetID))
                            continue;

                        Pipe pPipe = pPipeDict[strAssetID];
                        if (null == pPipe)
                            continue;

                        // Only pipes flagged as check valves get a marker; all other pipes in the
                        // dictionary are passed over.
                        if (!pPipe.CheckValve)
                            continue;

                        Geometry pGeometry = pWaterFeature.GetShape();
                        if (null == pGeometry || pGeometry.IsEmpty)
                            continue;

                        MapPoint pNewPnt = GISTools.GetMidPoint(pGeometry as Polyline);
                        if (null == pNewPnt)
                            continue;
                        // As in the other methods, the handle is stored under the ID so that later
                        // calls skip this asset.
                        m_pSWMMLinkages.Add(strAssetID, mapView.AddOverlay(pNewPnt, pTextSymbol));
                        //
                        pWaterFeature = null;
                        strAssetID = null;
                        pPipe = null;
                        pGeometry = null;
                        pNewPnt = null;
                    }
                });
            }
        }
        /// <summary>
        /// Marks pipe-layer features whose Pipe in pPipeDict has Meter set, using a glyph from a
        /// water-symbol font in a custom RGB color with alpha 100, and stops after a fixed number
        /// of markers.
        /// </summary>
        private async Task AnnoSWMMMetersAsync(Dictionary<string, Pipe> pPipeDict)
        {
            // 添加label
            if (null == m_pLayerDict || m_pLayerDict.Count == 0)
                return;
            if (null == m_pWaterNackDict)
                return;
            var mapView = MapView.Active;

            var pWaterLayer = m_pLayerDict["供水管线"] as FeatureLayer;
            if (null != pWaterLayer)
            {
                using var pAssetTable = pWaterLayer.GetTable();
                using var pAssetCursor = pAssetTable.Search(null);
                int nAssetIDFld = pAssetTable.GetDefinition().FindField("资产编号");

                //
                long nCount = 0;
                // The counter declared just above the task is captured by the lambda and counts
                // only markers actually added in this call.
                await QueuedTask.Run(async () =>
                {
                    // The stroke built below uses this same color, so the outline matches the
                    // glyph fill.
                    CIMColor pPinkColor = ColorFactory.Instance.CreateRGBColor(160, 82, 45, 100);
                    CIMCharacterMarker pCharacterMarker = SymbolFactory.Instance.ConstructMarker(75, "ESRI AMFM Water", "Regular", 14, pPinkColor) as CIMCharacterMarker;
                    CIMPolygonSymbol pTextBackgroundSymbol = pCharacterMarker.Symbol as CIMPolygonSymbol;
                    pTextBackgroundSymbol.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pPinkColor, 0.5, SimpleLineStyle.Solid);
                    CIMSymbolReference pTextSymbol = SymbolFactory.Instance.ConstructPointSymbol(pCharacterMarker).MakeSymbolReference();
                    while (pAssetCursor.MoveNext())
                    {
                        // The limit is checked before a row is read: with 1001 markers added,
                        // nCount is 1001 and the loop ends, so one call adds at most 1001 meter
                        // markers, while rows skipped by the filters do not count.
                        if (nCount > 1000)
                            break;

                        var pWaterFeature = (ArcGIS.Core.Data.Feature)pAssetCursor.Current;
                        string strAssetID = StringHandling.DBObj2Str(pWaterFeature[nAssetIDFld]);
                        if (string.IsNullOrEmpty(strAssetID))
                            continue;
                        if (m_pSWMMLinkages.ContainsKey(strAssetID))
                            continue;

                        if (!pPipeDict.ContainsKey(strAssetID))
                            continue;

                        Pipe pPipe = pPipeDict[strAssetID];
                        if (null == pPipe)
                            continue;

                        // Pipes without the Meter flag are skipped, so the cap applies only to
                        // metered pipes that end up with a marker.
                        if (!pPipe.Meter)
                            continue;

                        Geometry pGeometry = pWaterFeature.GetShape();
                        if (null == pGeometry || pGeometry.IsEmpty)
                            continue;

                        MapPoint pNewPnt = GISTools.GetMidPoint(pGeometry as Polyline);
                        if (null == pNewPnt)
                            continue;
                        m_pSWMMLinkages.Add(strAssetID, mapView.AddOverlay(pNewPnt, pTextSymbol));
                        // Incremented only after a successful Add, so features skipped for missing
                        // IDs, shapes or midpoints never use up the cap.
                        nCount++;
                        //
                        pWaterFeature = null;
                        strAssetID = null;
                        pPipe = null;
                        pGeometry = null;
                        pNewPnt = null;
                    }
                });
            }
        }
        /// <summary>
        /// Marks tanks only when the ID is in both pTankSet and pTankDict with a non-null Tank; a
        /// point shape is used as the marker point, a line shape its midpoint.
        /// </summary>
        private async Task AnnoSWMMTanksAsync(HashSet<string> pTankSet, Dictionary<string, Tank> pTankDict)
        {
            // 添加label
            if (null == m_pLayerDict || m_pLayerDict.Count == 0)
                return;
            // A null m_pWaterNackDict makes the method return before any layer work, as in the
            // pipe-based methods.
            if (null == m_pWaterNackDict)
                return;
            var mapView = MapView.Active;

            var pWaterLayer = m_pLayerDict["供水管线"] as FeatureLayer;
            if (null != pWaterLayer)
            {
                using var pAssetTable = pWaterLayer.GetTable();
                using var pAssetCursor = pAssetTable.Search(null);
                int nAssetIDFld = pAssetTable.GetDefinition().FindField("资产编号");
                await QueuedTask.Run(async () =>
                {
                    CIMColor pRedColor = ColorFactory.Instance.RedRGB;
                    // The glyph comes from a hazard-symbol font at size 13 in red, telling tanks
                    // apart from pipe markers.
                    CIMCharacterMarker pCharacterMarker = SymbolFactory.Instance.ConstructMarker(85, "ESRI Enviro Hazard Sites", "Regular", 13, pRedColor) as CIMCharacterMarker;
                    CIMPolygonSymbol pTextBackgroundSymbol = pCharacterMarker.Symbol as CIMPolygonSymbol;
                    pTextBackgroundSymbol.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pRedColor, 0.5, SimpleLineStyle.Solid);
                    CIMSymbolReference pTextSymbol = SymbolFactory.Instance.ConstructPointSymbol(pCharacterMarker).MakeSymbolReference();
                    while (pAssetCursor.MoveNext())
                    {
                        var pWaterFeature = (ArcGIS.Core.Data.Feature)pAssetCursor.Current;
                        string strAssetID = StringHandling.DBObj2Str(pWaterFeature[nAssetIDFld]);
                        if (string.IsNullOrEmpty(strAssetID))
                            continue;

                        // The set test comes first, so rows outside pTankSet are dropped before
                        // the shared map and the dictionary are consulted.
                        if (!pTankSet.Contains(strAssetID))
                            continue;
                        if (m_pSWMMLinkages.ContainsKey(strAssetID))
                            continue;

                        // Membership in pTankDict is checked separately from pTankSet; an ID in
                        // the set but missing from the dictionary gets no marker.
                        if (!pTankDict.ContainsKey(strAssetID))
                            continue;

                        Tank pTank = pTankDict[strAssetID];
                        if (null == pTank)
                            continue;

                        Geometry pGeometry = pWaterFeature.GetShape();
                        if (null == pGeometry || pGeometry.IsEmpty)
                            continue;

                        // A point shape is used as the anchor point; a line shape falls back to
                        // its midpoint.
                        MapPoint pNewPnt = pGeometry as MapPoint ?? GISTools.GetMidPoint(pGeometry as Polyline);
                        // Both the point cast and the midpoint helper can yield null, for example
                        // for a polygon shape, and such features are skipped.
                        if (null == pNewPnt)
                            continue;
                        // pNewPnt is not cleared below, unlike in the pipe methods; it is
                        // reassigned on the next pass in any case.
                        m_pSWMMLinkages.Add(strAssetID, mapView.AddOverlay(pNewPnt, pTextSymbol));
                        //
                        pWaterFeature = null;
                        strAssetID = null;
                        pTank = null;
                        pGeometry = null;
                    }
                });
            }
        }
        /// <summary>
        /// Marks surge tanks in blue at the feature's point or line midpoint; an ID must be in pSurgeTankDict
        /// and map to a non-null Junction in pJunctionDict.
        /// </summary>
        private async Task AnnoSWMMSurgeTanksAsync(Dictionary<string, SurgeTank> pSurgeTankDict, Dictionary<string, Junction> pJunctionDict)
        {
            // 添加label
            if (null == m_pLayerDict || m_pLayerDict.Count == 0)
                return;
            // Only a null pSurgeTankDict stops the method here; pJunctionDict is not checked
            // before the loop.
            if (null == pSurgeTankDict)
                return;
            var mapView = MapView.Active;

            var pWaterLayer = m_pLayerDict["供水管线"] as FeatureLayer;
            if (null != pWaterLayer)
            {
                using var pAssetTable = pWaterLayer.GetTable();
                using var pAssetCursor = pAssetTable.Search(null);
                int nAssetIDFld = pAssetTable.GetDefinition().FindField("资产编号");
                await QueuedTask.Run(async () =>
                {
                    CIMColor pBlueColor = ColorFactory.Instance.BlueRGB;
                    // Surge tanks use a blue glyph at size 14, with a blue outline built from the
                    // same color.
                    CIMCharacterMarker pCharacterMarker = SymbolFactory.Instance.ConstructMarker(61, "ESRI Default Marker", "Regular", 14, pBlueColor) as CIMCharacterMarker;
                    CIMPolygonSymbol pTextBackgroundSymbol = pCharacterMarker.Symbol as CIMPolygonSymbol;
                    pTextBackgroundSymbol.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pBlueColor, 0.5, SimpleLineStyle.Solid);
                    CIMSymbolReference pTextSymbol = SymbolFactory.Instance.ConstructPointSymbol(pCharacterMarker).MakeSymbolReference();
                    while (pAssetCursor.MoveNext())
                    {
                        var pWaterFeature = (ArcGIS.Core.Data.Feature)pAssetCursor.Current;
                        string strAssetID = StringHandling.DBObj2Str(pWaterFeature[nAssetIDFld]);
                        if (string.IsNullOrEmpty(strAssetID))
                            continue;

                        // An ID must appear as a key in pSurgeTankDict; the SurgeTank value itself
                        // is not read, only the key matters.
                        if (!pSurgeTankDict.ContainsKey(strAssetID))
                            continue;
                        if (m_pSWMMLinkages.ContainsKey(strAssetID))
                            continue;

                        // The second condition needs the same ID as a key of pJunctionDict with a
                        // non-null Junction.
                        if (!pJunctionDict.ContainsKey(strAssetID))
                            continue;

                        Junction pJunction = pJunctionDict[strAssetID];
                        if (null == pJunction)
                            continue;

                        Geometry pGeometry = pWaterFeature.GetShape();
                        if (null == pGeometry || pGeometry.IsEmpty)
                            continue;

                        // Point shapes are used as they are and line shapes fall back to their
                        // midpoint, the same rule as for tanks.
                        MapPoint pNewPnt = pGeometry as MapPoint ?? GISTools.GetMidPoint(pGeometry as Polyline);
                        if (null == pNewPnt)
                            continue;
                        m_pSWMMLinkages.Add(strAssetID, mapView.AddOverlay(pNewPnt, pTextSymbol));
                        //
                        pWaterFeature = null;
                        strAssetID = null;
                        pJunction = null;
                        pGeometry = null;
                    }
                });
            }
        }
        /// <summary>
        /// Marks pipe-layer features whose asset ID is in pIDSet with a red glyph of its own
        /// character code at the line midpoint, like the linkage method but testing the shared map
        /// before the ID set.
        /// </summary>
        private async Task AnnoSWMMValvesAsync(HashSet<string> pIDSet)
        {
            // 添加label
            if (null == m_pLayerDict || m_pLayerDict.Count == 0)
                return;

            var mapView = MapView.Active;

            var pWaterLayer = m_pLayerDict["供水管线"] as FeatureLayer;
            if (null != pWaterLayer)
            {
                using var pAssetTable = pWaterLayer.GetTable();
                using var pAssetCursor = pAssetTable.Search(null);
                int nAssetIDFld = pAssetTable.GetDefinition().FindField("资产编号");
                await QueuedTask.Run(async () =>
                {
                    CIMColor pRedColor = ColorFactory.Instance.RedRGB;
                    CIMCharacterMarker pCharacterMarker = SymbolFactory.Instance.ConstructMarker(66, "ESRI Default Marker", "Regular", 12, pRedColor) as CIMCharacterMarker;
                    CIMPolygonSymbol pTextBackgroundSymbol = pCharacterMarker.Symbol as CIMPolygonSymbol;
                    pTextBackgroundSymbol.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pRedColor, 0.5, SimpleLineStyle.Solid);
                    CIMSymbolReference pTextSymbol = SymbolFactory.Instance.ConstructPointSymbol(pCharacterMarker).MakeSymbolReference();
                    while (pAssetCursor.MoveNext())
                    {
                        var pWaterFeature = (ArcGIS.Core.Data.Feature)pAssetCursor.Current;
                        string strAssetID = StringHandling.DBObj2Str(pWaterFeature[nAssetIDFld]);
                        if (string.IsNullOrEmpty(strAssetID))
                            continue;

                        // Testing the shared map before pIDSet does not change which rows are
                        // marked; the result equals that of the reverse order.
                        if (m_pSWMMLinkages.ContainsKey(strAssetID))
                            continue;

                        if (!pIDSet.Contains(strAssetID))
                            continue;

                        Geometry pGeometry = pWaterFeature.GetShape();
                        if (null == pGeometry || pGeometry.IsEmpty)
                            continue;

                        MapPoint pNewPnt = GISTools.GetMidPoint(pGeometry as Polyline);
                        if (null == pNewPnt)
                            continue;
                        // A valve marker is added only if no earlier call has already stored a
                        // handle for this ID.
                        m_pSWMMLinkages.Add(strAssetID, mapView.AddOverlay(pNewPnt, pTextSymbol));
                        //
                        pWaterFeature = null;
                        strAssetID = null;
                        pGeometry = null;
                        pNewPnt = null;
                    }
                });
            }
        }
        /// <summary>
        /// Marks sensor assets whose ID is a key of pSensorAssetIDDict, reading either the point
        /// layer or the pipe layer depending on bIsNode; only the dictionary's keys are used.
        /// </summary>
        private async Task AnnoSWMMSensorAsync(Dictionary<string, int> pSensorAssetIDDict, int nIDType, bool bIsNode)
        {
            // 添加label
            if (null == m_pLayerDict || m_pLayerDict.Count == 0)
                return;
            // A null sensor dictionary ends the call before any layer is opened.
            if (null == pSensorAssetIDDict)
                return;
            // The layer name is chosen by bIsNode; the chosen name
            // must be a key in m_pLayerDict.
            string strSensorLayerName = bIsNode ? "监测责任点" : "供水管线";

            // A key missing from m_pLayerDict is not guarded here, so the chosen layer name must
            // have been registered before this call.
            var mapView = MapView.Active;

            var pWaterLayer = m_pLayerDict[strSensorLayerName] as FeatureLayer;
            if (null != pWaterLayer)
            {
                using var pAssetTable = pWaterLayer.GetTable();
                using var pAssetCursor = pAssetTable.Search(null);
                int nAssetIDFld = pAssetTable.GetDefinition().FindField("资产编号");
                await QueuedTask.Run(async () =>
                {
                    CIMColor pRedColor = ColorFactory.Instance.RedRGB;
                    // Sensors use the same red glyph code and size as the linkage markers, so the
                    // two kinds are drawn alike.
                    CIMCharacterMarker pCharacterMarker = SymbolFactory.Instance.ConstructMarker(64, "ESRI Default Marker", "Regular", 12, pRedColor) as CIMCharacterMarker;
                    CIMPolygonSymbol pTextBackgroundSymbol = pCharacterMarker.Symbol as CIMPolygonSymbol;
                    pTextBackgroundSymbol.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pRedColor, 0.5, SimpleLineStyle.Solid);
                    CIMSymbolReference pTextSymbol = SymbolFactory.Instance.ConstructPointSymbol(pCharacterMarker).MakeSymbolReference();
                    while (pAssetCursor.MoveNext())
                    {
                        var pWaterFeature = (ArcGIS.Core.Data.Feature)pAssetCursor.Current;
                        string strAssetID = StringHandling.DBObj2Str(pWaterFeature[nAssetIDFld]);
                        if (string.IsNullOrEmpty(strAssetID))
                            continue;

                        // IDs not in the sensor dictionary are dropped before the shared-map
                        // check, so unrelated assets cost only one lookup.
                        if (!pSensorAssetIDDict.ContainsKey(strAssetID))
                            continue;

                        if (m_pSWMMLinkages.ContainsKey(strAssetID))
                            continue;

                        Geometry pGeometry = pWaterFeature.GetShape();
                        if (null == pGeometry || pGeometry.IsEmpty)
                            continue;

                        // The anchor depends on the layer kind: node sensors need a point shape,
                        // and line sensors use the midpoint of a polyline.
                        MapPoint pNewPnt = null;

                        if (bIsNode)
                        {
                            // A node layer row with a non-point shape yields null here and is
                            // skipped below; there is no midpoint fallback on this path.
                            pNewPnt = pGeometry as MapPoint;
                        }
                        else
                        {
                            // For the pipe layer the cast passes null for a non-line shape, and a
                            // null midpoint skips the row.
                            pNewPnt = GISTools.GetMidPoint(pGeometry as Polyline);
                        }

                        if (null == pNewPnt)
                            continue;
                        // Sensor markers share m_pSWMMLinkages with all other kinds, so an asset
                        // already marked as a pipe, valve or tank gets no sensor marker.
                        m_pSWMMLinkages.Add(strAssetID, mapView.AddOverlay(pNewPnt, pTextSymbol));
                        //
                        pWaterFeature = null;
                        strAssetID = null;
                        pGeometry = null;
                        pNewPnt = null;
                    }
                });
            }
        }
    }
}
