using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Events;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Internal.CIM;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraEditors;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.CustomModelSolver;
using CyneTra.Editor;
using Microsoft.VisualBasic;
using Prism.Modularity;
using Unity;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        #region Inner Variables

        public delegate void AfterAssetSelected(int nAssetType, string sAssetID);
 
        #endregion

        #region Inner Method

        /// <summary>
        /// Marks each feature from the cursor whose ID is linked to a sensor with one point
        /// overlay. The cursor is read to its end.
        /// </summary>
        async Task DisplayJunctionAsync(RowCursor pAssetCursor, int nAssetIDFld,
            Dictionary<string, int> pSensorAssetIDDict, int nIDType, bool bIsNode, MapView mapView)
        {
            // Set the symbol of the junction

            var orangeRGB = ColorFactory.Instance.GreenRGB;
            // Make a symbol for the junction
            CIMCharacterMarker tempCircleMarker =
                SymbolFactory.Instance.ConstructMarker(58051, "Segoe UI Symbol", "Regular", 16, orangeRGB) as
                    CIMCharacterMarker;
            CIMPolygonSymbol circleSymbol = tempCircleMarker.Symbol;
            // The first symbol layer of the character marker's polygon is replaced with a thin
            // solid stroke, which outlines the glyph in the same colour.
            circleSymbol.SymbolLayers[0] =
                SymbolFactory.Instance.ConstructStroke(orangeRGB, 0.5, SimpleLineStyle.Solid);
            CIMSymbolReference pCIMSymbol =
                SymbolFactory.Instance.ConstructPointSymbol(tempCircleMarker).MakeSymbolReference();

            // Show the junction
            while (pAssetCursor.MoveNext())
            {
                var feature = (Feature)pAssetCursor.Current;
                var sID = StringHandling.DBObj2Str(feature[nAssetIDFld]);
                if (string.IsNullOrEmpty(sID)) continue;
                // An ID already in m_pSWMMLinkages keeps its first overlay, so a repeated ID never
                // gets a second marker or throws on Add.
                if (m_pSWMMLinkages.ContainsKey(sID)) continue;
                if (!pSensorAssetIDDict.ContainsKey(sID)) continue;
                // The bitwise OR with nIDType makes this zero only when both the requested type
                // and the sensor's flags are zero.
                if ((nIDType|pSensorAssetIDDict[sID]) == 0) continue;
                var jntGeom = feature.GetShape();
                if (jntGeom == null || jntGeom.IsEmpty) continue;

                MapPoint midPnt = null;
                // Node layers are drawn at the point itself, and links at their midpoint, so a
                // pipe's marker sits on the line.
                if (bIsNode) midPnt = (MapPoint)jntGeom;
                else midPnt = GISTools.GetMidPoint((Polyline)jntGeom);
                if (midPnt == null) continue;

                // The overlay handle is kept per ID so the marker can be removed later.
                m_pSWMMLinkages.Add(sID, mapView.AddOverlay(midPnt, pCIMSymbol));

                feature = null;
                sID = null;
                jntGeom = null;
                midPnt = null;
            }
        }

        /// <summary>
        /// Draws the area's pipes as dashed lines, then its valves as red markers. IDs missing from
        /// either dictionary are skipped.
        /// </summary>
        async Task DisplayPipesAsync(PoundInfo pPoundInfo, Dictionary<string, Pipe> pPipeDict,
            Dictionary<string, Junction> pJntDict, MapView mapView)
        {
            //Set the symbol of the link
            var josBlue = ColorFactory.Instance.GreenRGB;

            var pSymRef = SymbolFactory.Instance.ConstructLineSymbol(josBlue, 2.0, SimpleLineStyle.Dash)
                .MakeSymbolReference();
            foreach (string sID in pPoundInfo.PipeIDs)
            {
                //进行标识
                if (!pPipeDict.ContainsKey(sID)) continue;
                var pPipeInfo = pPipeDict[sID];
                // Pipes with no vertex list, or an empty one, are skipped before a polyline is
                // built from them.
                if (!(pPipeInfo != null && pPipeInfo.Points != null) || pPipeInfo.Points.Count < 1) continue;

                var pPLine = (Polyline)PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pPipeInfo.Points));
                if (pPLine == null) continue;
                // Handles go into m_pGraphics so the pipe and valve overlays of one area can be
                // cleared together.
                m_pGraphics.Add(mapView.AddOverlay(pPLine, pSymRef));

                pPipeInfo = null;
                pPLine = null;
            }

            var pCircleMarker = SymbolFactory.Instance
                .ConstructMarker(63, "ESRI Default Marker", "Regular", 12, ColorFactory.Instance.RedRGB) as
                CIMCharacterMarker;
            var pCircleSym = pCircleMarker.Symbol;
            pCircleSym.SymbolLayers[0] =
                SymbolFactory.Instance.ConstructStroke(ColorFactory.Instance.RedRGB, 0.5, SimpleLineStyle.Solid);
            var pCIMSymbol = SymbolFactory.Instance.ConstructPointSymbol(pCircleMarker).MakeSymbolReference();
            foreach (string sID in pPoundInfo.ValveIDs)
            {
                if (!pJntDict.ContainsKey(sID)) continue;
                var pJunction = pJntDict[sID];
                if (pJunction == null) continue;
                // Valves are placed from the junction's X and Y, not from a feature shape.
                var pPnt = MapPointBuilderEx.CreateMapPoint(pJunction.X, pJunction.Y);
                if (pPnt == null) continue;
                m_pGraphics.Add(mapView.AddOverlay(pPnt, pCIMSymbol));

                pJunction = null;
                pPnt = null;
            }
        }
        
        /// <summary>
        /// Returns the asset found at pGeo, or null when the layer is missing or hidden, the name
        /// or ID field is empty, or nothing is found. A positive rSrearchDistance takes the
        /// nearest-feature path, and zero or less takes the spatial-relation path.
        /// </summary>
        public static async Task<AssetInfo> GetClosestAssetInfoAsync(int nAssetType, string sLayerName,
            string sIDField, Geometry pGeo, bool bZoom, bool bFlash,
            bool bReadAttributes,
            bool bReadID, SpatialRelationship nSpatilRelate, double rSrearchDistance, string sWhereClause)
        {
            if (string.IsNullOrEmpty(sLayerName) || string.IsNullOrEmpty(sIDField)) return null;

            var layer = ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(sLayerName, true)
                .OfType<FeatureLayer>().FirstOrDefault();
            if (layer == null) return null;
            if (!layer.IsVisible) return null;

            if (rSrearchDistance > 0)
            {
                var nFldIndex = await LayerWrapper.FindFieldAsync(layer, sIDField);
                if (nFldIndex < 0) return null;
                var lObjectID = await LayerWrapper.GetClosestObjectID(pGeo, layer, rSrearchDistance, sWhereClause);
                // A negative object ID means no feature lies within the search distance.
                if (lObjectID < 0) return null;
                var pRowCursor = await LayerWrapper.Search(layer, lObjectID);
                if (pRowCursor == null) return null;

                AssetInfo pAssetInfo = null;
                // Feature reads, zoom and flash run on the queued task thread that the ArcGIS Pro
                // SDK requires.
                await QueuedTask.Run(async () =>
                {
                    if (pRowCursor.MoveNext())
                    {
                        var feature = pRowCursor.Current as ArcGIS.Core.Data.Feature;
                        if (feature == null) return;
                        var sID = StringHandling.DBObj2Str(feature[nFldIndex]);
                        if (string.IsNullOrEmpty(sIDField)) return;
                        if (bReadAttributes)
                            await DocWinProperty.Instance.ReadAssetData(nAssetType, sID, feature,
                                sLayerName);

                        pAssetInfo = new AssetInfo();
                        pAssetInfo.AssetType = nAssetType;
                        pAssetInfo.AssetID = sID;
                        pAssetInfo.SetGeometry(feature.GetShape());
                        if (bZoom) ZoomToGeometry(feature.GetShape());
                        if (bFlash)
                            ArcGIS.Desktop.Mapping.MapView.Active.FlashFeature(layer, feature.GetObjectID());
                    }
                });

                return pAssetInfo;
            }
            else
            {
                long lAssetIndex = 0L;
                long lAssetCount = 0L;
                var pRegInfo = AssetService.GetInstance().AssetRegInfo;
                WaterModelInfo pModelInfo = null;
                SWMMModelInfo pSWMMModelInfo = null;
                if (pRegInfo != null)
                {
                    // The count is taken only when registration info exists. Otherwise lAssetCount
                    // stays 0, so the skip check below never runs.
                    lAssetCount = await LayerWrapper.GetCount(layer, pGeo, sWhereClause, nSpatilRelate);
                    if (lAssetCount < 1) return null;
                    if (pRegInfo.IsWater())
                    {
                        // Model info is loaded only when more than one feature matches, because
                        // the skip check is the only thing that uses it.
                        if (lAssetCount > 1)
                            pModelInfo = ModelService.GetInstance().ModelInfo;
                    }
                    else
                    {
                        if (lAssetCount > 1)
                            pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                    }
                }

                var pRowCursor = await LayerWrapper.Search(layer, pGeo, nSpatilRelate, "");
                if (pRowCursor == null) return null;

                lAssetIndex = 0L;
                return await QueuedTask.Run(async () =>
                {
                    while (pRowCursor.MoveNext())
                    {
                        lAssetIndex++;
                        var feature = pRowCursor.Current as ArcGIS.Core.Data.Feature;
                        // A row that is not a Feature ends the search with null rather than moving
                        // on to the next row.
                        if (feature == null) return null;

                        var pAssetInfo = new AssetInfo();
                        pAssetInfo.AssetType = nAssetType;
                        if (bReadAttributes || bReadID)
                        {
                            var sID = "";
                            if (!string.IsNullOrEmpty(sIDField))
                            {
                                var nFldIndex = feature.FindField(sIDField);
                                if (nFldIndex > -1)
                                    sID = StringHandling.DBObj2Str(feature[nFldIndex]);
                            }

                            // Every feature but the last may be skipped by the model check, so the
                            // last match is always returned. For example, with 3 matches, the
                            // first two can be passed over and the third comes back.
                            if (lAssetIndex < lAssetCount && !string.IsNullOrEmpty(sID))
                            {
                                if (pRegInfo.IsWater())
                                {
                                    if (SkipAssetReading(pModelInfo, sID, nAssetType))
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (SkipAssetReading(pSWMMModelInfo, sID, nAssetType))
                                    {
                                        continue;
                                    }
                                }
                            }

                            if (bReadAttributes)
                                await DocWinProperty.Instance.ReadAssetData(nAssetType, sID, feature,
                                    sLayerName);
                            pAssetInfo.AssetID = sID;
                            pAssetInfo.SetGeometry(feature.GetShape());
                        }

                        if (bZoom) ZoomToGeometry(feature.GetShape());
                        if (bFlash)
                            ArcGIS.Desktop.Mapping.MapView.Active.FlashFeature(layer, feature.GetObjectID());

                        // Only the first feature that is not skipped is returned; the rest of the
                        // cursor is left unread.
                        return pAssetInfo;
                    }

                    return null;
                });
            }
        }

        #endregion
    }
}
