/*
 * Draws point markers on a map view for water-network assets read from a feature cursor, with one
 * nested class per marker kind. The caller fills each class through its public fields, then calls
 * AddOverlaysAsync. That method builds one character-marker symbol reference, walks the cursor,
 * checks each feature's asset ID against the supplied lookups, and adds an overlay at the
 * feature's point or at a polyline's midpoint. Every class shares the static
 * AssetModule.m_pSWMMLinkages map: an ID already in it is skipped, and each new overlay handle is
 * stored under that ID. Across all kinds, one asset ID therefore gets at most one marker, and
 * whichever class runs first claims it.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using CyneTra.ArcGISNative;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Core.Water.Surge;
using Prism.Modularity;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        /// <summary>
        /// Marks pipes whose model record has the CheckValve flag set, at the midpoint of each
        /// pipe's line.
        /// </summary>
        private sealed class CheckValveOverlay
        {
            /// <summary>
            /// Cursor over asset features, read forward by MoveNext, so a cursor already walked by
            /// an earlier call yields no rows.
            /// </summary>
            public RowCursor pAssetCursor;
            /// <summary>
            /// Index of the asset ID column in the cursor's rows; its value, turned into a string,
            /// is the key for every lookup.
            /// </summary>
            public int nAssetIDFld;
            /// <summary>
            /// Model pipes keyed by asset ID; a missing key or a null entry skips the feature.
            /// </summary>
            public Dictionary<string, Pipe> pPipeDict;
            public MapView mapView;

            internal async Task AddOverlaysAsync()
            {
                var pRGB = ColorFactory.Instance.RedRGB;

                // The glyph's polygon symbol is taken next, so the cast to a character marker must
                // succeed for the following lines to work.
                var pCharMarker = SymbolFactory.Instance.ConstructMarker(63, "ESRI Default Marker", "Regular", 12, pRGB) as CIMCharacterMarker;
                var pSymbol = pCharMarker.Symbol;
                // Replaces the first layer of the glyph's symbol with a solid 0.5-wide stroke in
                // the same red.
                pSymbol.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pRGB, 0.5, SimpleLineStyle.Solid);

                // Built once before the loop, so every overlay added in this call shares one
                // symbol reference.
                var symRef = SymbolFactory.Instance.ConstructPointSymbol(pCharMarker).MakeSymbolReference();

                while (pAssetCursor.MoveNext())
                {
                    Feature feature = (Feature)pAssetCursor.Current;
                    string sKey = StringHandling.DBObj2Str(feature[nAssetIDFld]);

                    if (string.IsNullOrEmpty(sKey))
                        continue;
                    // An ID that already has a marker from any overlay class is left alone, which
                    // also keeps the Add below from meeting the same key twice.
                    if (AssetModule.m_pSWMMLinkages.ContainsKey(sKey))
                        continue;

                    if (!pPipeDict.ContainsKey(sKey))
                        continue;
                    var pipe = pPipeDict[sKey];
                    if (pipe == null)
                        continue;

                    if (!pipe.CheckValve)
                        continue;
                    var extShp = feature.GetShape();
                    if (extShp == null || extShp.IsEmpty)
                        continue;

                    // The asset shapes must be polylines here, because the cast throws for any
                    // other geometry.
                    var mp = GISTools.GetMidPoint((Polyline)extShp);
                    if (mp == null)
                        continue;

                    // MapView.AddOverlay returns a disposable handle, and disposing it removes the
                    // marker, so keeping it under the asset ID lets the marker be removed later.
                    AssetModule.m_pSWMMLinkages.Add(sKey, mapView.AddOverlay(mp, symRef));

                    feature = null;
                    sKey = null;
                    pipe = null;
                    extShp = null;
                    mp = null;
                }
            }
        }

        /// <summary>
        /// Marks metered pipes at their line midpoints, with a cap on how many markers one run may
        /// add.
        /// </summary>
        private sealed class MeterOverlay
        {
            /// <summary>
            /// Count of meter markers; it is not reset inside AddOverlaysAsync, so a nonzero
            /// starting value shortens the run.
            /// </summary>
            public long nCount;
            public RowCursor pAssetCursor;
            public int nAssetIDFld;
            public Dictionary<string, Pipe> pPipeDict;
            public MapView mapView;

            internal async Task AddOverlaysAsync()
            {
                var pRGB = ColorFactory.Instance.CreateRGBColor(160.0, 82.0, 45.0, 100.0);

                var pCharMarker = SymbolFactory.Instance.ConstructMarker(75, "ESRI AMFM Water", "Regular", 14, pRGB) as CIMCharacterMarker;
                var pSymbol = pCharMarker.Symbol;
                pSymbol.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pRGB, 0.5, SimpleLineStyle.Solid);

                var symRef = SymbolFactory.Instance.ConstructPointSymbol(pCharMarker).MakeSymbolReference();

                while (pAssetCursor.MoveNext())
                {
                    // The cap is checked after MoveNext and before any filtering. Starting from 0,
                    // the count reaches 1001 after the 1001st marker, and the next row stops the
                    // loop, so at most 1001 markers are added.
                    if (nCount > 1000)
                        break;

                    Feature feature = (Feature)pAssetCursor.Current;
                    string sKey = StringHandling.DBObj2Str(feature[nAssetIDFld]);

                    if (string.IsNullOrEmpty(sKey))
                        continue;
                    if (AssetModule.m_pSWMMLinkages.ContainsKey(sKey))
                        continue;

                    if (!pPipeDict.ContainsKey(sKey))
                        continue;
                    var pipe = pPipeDict[sKey];
                    if (pipe == null)
                        continue;

                    if (!pipe.Meter)
                        continue;
                    var extShp = feature.GetShape();
                    if (extShp == null || extShp.IsEmpty)
                        continue;

                    var mp = GISTools.GetMidPoint((Polyline)extShp);
                    if (mp == null)
                        continue;

                    AssetModule.m_pSWMMLinkages.Add(sKey, mapView.AddOverlay(mp, symRef));
                    // Only rows that actually got a marker raise the count; skipped rows do not.
                    nCount++;

                    feature = null;
                    sKey = null;
                    pipe = null;
                    extShp = null;
                    mp = null;
                }
            }
        }

        /// <summary>
        /// Marks tanks at their feature points, so this asset layer must hold point shapes.
        /// </summary>
        private sealed class TankOverlay
        {
            public RowCursor pAssetCursor;
            public int nAssetIDFld;
            /// <summary>
            /// Membership set tested before the shared map; an ID must be in both this set and
            /// pTankDict, with a non-null tank, to be drawn.
            /// </summary>
            public HashSet<string> pTankSet;
            public Dictionary<string, Tank> pTankDict;
            public MapView mapView;

            internal async Task AddOverlaysAsync()
            {
                var pRGB = ColorFactory.Instance.RedRGB;

                var pCharMarker = SymbolFactory.Instance.ConstructMarker(85, "ESRI Enviro Hazard Sites", "Regular", 13, pRGB) as CIMCharacterMarker;
                var pSymbol = pCharMarker.Symbol;
                pSymbol.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pRGB, 0.5, SimpleLineStyle.Solid);

                var symRef = SymbolFactory.Instance.ConstructPointSymbol(pCharMarker).MakeSymbolReference();

                while (pAssetCursor.MoveNext())
                {
                    Feature feature = (Feature)pAssetCursor.Current;
                    string sKey = StringHandling.DBObj2Str(feature[nAssetIDFld]);

                    if (string.IsNullOrEmpty(sKey))
                        continue;

                    if (!pTankSet.Contains(sKey))
                        continue;
                    if (AssetModule.m_pSWMMLinkages.ContainsKey(sKey))
                        continue;

                    if (!pTankDict.ContainsKey(sKey))
                        continue;
                    var tank = pTankDict[sKey];
                    if (tank == null)
                        continue;

                    var extShp = feature.GetShape();
                    if (extShp == null || extShp.IsEmpty)
                        continue;

                    // The shape is cast straight to MapPoint, so a non-point geometry throws here.
                    AssetModule.m_pSWMMLinkages.Add(sKey, mapView.AddOverlay((MapPoint)extShp, symRef));

                    feature = null;
                    sKey = null;
                    tank = null;
                    extShp = null;
                }
            }
        }

        /// <summary>
        /// Marks surge tanks in blue at their feature points.
        /// </summary>
        private sealed class SurgeTankOverlay
        {
            public RowCursor pAssetCursor;
            public int nAssetIDFld;
            public Dictionary<string, SurgeTank> pSurgeTankDict;
            public Dictionary<string, Junction> pJunctionDict;
            public MapView mapView;

            internal async Task AddOverlaysAsync()
            {
                var pRGB = ColorFactory.Instance.BlueRGB;

                var pCharMarker = SymbolFactory.Instance.ConstructMarker(61, "ESRI Default Marker", "Regular", 14, pRGB) as CIMCharacterMarker;
                var pSymbol = pCharMarker.Symbol;
                pSymbol.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pRGB, 0.5, SimpleLineStyle.Solid);

                var symRef = SymbolFactory.Instance.ConstructPointSymbol(pCharMarker).MakeSymbolReference();

                while (pAssetCursor.MoveNext())
                {
                    Feature feature = (Feature)pAssetCursor.Current;
                    string sKey = StringHandling.DBObj2Str(feature[nAssetIDFld]);

                    if (string.IsNullOrEmpty(sKey))
                        continue;
                    if (!pSurgeTankDict.ContainsKey(sKey))
                        continue;
                    if (AssetModule.m_pSWMMLinkages.ContainsKey(sKey))
                        continue;

                    // A surge tank also needs a non-null junction under the same ID; the junction
                    // itself is only tested for null and not otherwise read.
                    if (!pJunctionDict.ContainsKey(sKey))
                        continue;
                    var junction = pJunctionDict[sKey];
                    if (junction == null)
                        continue;

                    var extShp = feature.GetShape();
                    if (extShp == null || extShp.IsEmpty)
                        continue;

                    AssetModule.m_pSWMMLinkages.Add(sKey, mapView.AddOverlay((MapPoint)extShp, symRef));

                    feature = null;
                    sKey = null;
                    junction = null;
                    extShp = null;
                }
            }
        }

        /// <summary>
        /// Marks link features whose IDs are in a given set, at each line's midpoint.
        /// </summary>
        private sealed class LinkIDOverlay
        {
            public RowCursor pAssetCursor;
            public int nAssetIDFld;
            public HashSet<string> pIDSet;
            public MapView mapView;

            internal async Task AddOverlaysAsync()
            {
                var pRGB = ColorFactory.Instance.RedRGB;

                var pCharMarker = SymbolFactory.Instance.ConstructMarker(66, "ESRI Default Marker", "Regular", 12, pRGB) as CIMCharacterMarker;
                var pSymbol = pCharMarker.Symbol;
                pSymbol.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pRGB, 0.5, SimpleLineStyle.Solid);

                var symRef = SymbolFactory.Instance.ConstructPointSymbol(pCharMarker).MakeSymbolReference();

                while (pAssetCursor.MoveNext())
                {
                    Feature feature = (Feature)pAssetCursor.Current;
                    string sKey = StringHandling.DBObj2Str(feature[nAssetIDFld]);

                    if (string.IsNullOrEmpty(sKey))
                        continue;
                    if (AssetModule.m_pSWMMLinkages.ContainsKey(sKey))
                        continue;

                    // Plain set membership is the only model test; no pipe data is consulted.
                    if (!pIDSet.Contains(sKey))
                        continue;
                    var extShp = feature.GetShape();
                    if (extShp == null || extShp.IsEmpty)
                        continue;

                    var mp = GISTools.GetMidPoint((Polyline)extShp);
                    if (mp == null)
                        continue;

                    AssetModule.m_pSWMMLinkages.Add(sKey, mapView.AddOverlay(mp, symRef));

                    feature = null;
                    sKey = null;
                    extShp = null;
                    mp = null;
                }
            }
        }

        /// <summary>
        /// Marks sensor-bearing assets, either nodes at their point or links at their line
        /// midpoint.
        /// </summary>
        private sealed class SensorOverlay
        {
            public RowCursor pAssetCursor;
            public int nAssetIDFld;
            /// <summary>
            /// Maps asset ID to a stored type value that the loop ANDs with nIDType as a bit mask.
            /// </summary>
            public Dictionary<string, int> pSensorAssetIDDict;
            public int nIDType;
            /// <summary>
            /// Picks the geometry handling: true treats each shape as a MapPoint, false as a
            /// polyline whose midpoint is used.
            /// </summary>
            public bool bIsNode;
            public MapView mapView;

            internal async Task AddOverlaysAsync()
            {
                var pRGB = ColorFactory.Instance.GreenRGB;

                var pCharMarker = SymbolFactory.Instance.ConstructMarker(58051, "Segoe UI Symbol", "Regular", 16, pRGB) as CIMCharacterMarker;
                var pSymbol = pCharMarker.Symbol;
                pSymbol.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pRGB, 0.5, SimpleLineStyle.Solid);

                var symRef = SymbolFactory.Instance.ConstructPointSymbol(pCharMarker).MakeSymbolReference();

                while (pAssetCursor.MoveNext())
                {
                    Feature feature = (Feature)pAssetCursor.Current;
                    string sKey = StringHandling.DBObj2Str(feature[nAssetIDFld]);

                    if (string.IsNullOrEmpty(sKey))
                        continue;
                    if (AssetModule.m_pSWMMLinkages.ContainsKey(sKey))
                        continue;

                    if (!pSensorAssetIDDict.ContainsKey(sKey))
                        continue;
                    // Skipped when the stored type shares no bit with nIDType, because AND is zero
                    // then. With nIDType 2 and a stored 0 the asset is skipped; with nIDType 2 and
                    // a stored 2 the result is 2 and the asset gets a marker.
                    if ((nIDType & pSensorAssetIDDict[sKey]) == 0)
                        continue;

                    var extShp = feature.GetShape();
                    if (extShp == null || extShp.IsEmpty)
                        continue;

                    MapPoint? mp = null;
                    // The direct cast throws if bIsNode is true but the shapes are lines, and the
                    // Polyline cast throws in the reverse case.
                    if (bIsNode)
                        mp = (MapPoint)extShp;
                    else
                        mp = GISTools.GetMidPoint((Polyline)extShp);

                    if (mp == null)
                        continue;

                    // As in the other classes, the marker handle goes into the shared map under
                    // the asset ID.
                    AssetModule.m_pSWMMLinkages.Add(sKey, mapView.AddOverlay(mp, symRef));

                    feature = null;
                    sKey = null;
                    extShp = null;
                    mp = null;
                }
            }
        }

        private sealed partial class PolylineDistanceState
        {
            /// <summary>
            /// Carries a polyline, a distance value and the view it belongs to as one object; the
            /// fields are public and have no defaults beyond the language ones.
            /// </summary>
            public Polyline pPolyline;
            public double rDist;
            public MapView mapView;
        }
    }
}
