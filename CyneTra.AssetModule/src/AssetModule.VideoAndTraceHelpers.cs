/*
 * Draws map overlays and finds rehab decision traces for the asset module. ShowVideoLocation
 * clears the previous video marker and then puts one translucent circle at a distance along a
 * polyline, keeping its overlay handle in m_pVideoLocation. DrawPoundGraphicsAsync adds dashed
 * green lines for a pound's pipes and red markers for its valves, appending each handle to the
 * shared m_pGraphics. Three small predicates match open forms by inspection name, ignoring case.
 * The two trace routines find a feature layer or standalone table and its ID field from the
 * process query info, and fall back to GetBasicDecisionTraces as soon as any piece is missing.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Water;
using CyneTra.Editor;
using TelraTec;
using TelraTec.Model;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Modularity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        private static void ShowVideoLocation(MapView mapView, Polyline pPolyline, double rDist)
        {
            // asRatio is false, so rDist is a distance along the line in its own units, not a
            // fraction of its length, and the line is not extended past its ends.
            MapPoint pPoint = GeometryEngine.Instance.MovePointAlongLine(pPolyline, rDist, false, 0, SegmentExtensionType.NoExtension);
            if (pPoint == null)
                return;

            // The old marker is cleared before m_pVideoLocation is replaced, so the new list holds
            // only the one overlay created below.
            ClearMapLocation();
            m_pVideoLocation = new List<IDisposable>();

            // The fourth argument is the alpha, which makes the orange-red circle partly
            // see-through.
            CIMColor pColor = ColorFactory.Instance.CreateRGBColor(255, 69, 0, 65);
            CIMPointSymbol pPointSymbol = SymbolFactory.Instance.ConstructPointSymbol(pColor, 14, SimpleMarkerStyle.Circle);
            if (pPointSymbol?.SymbolLayers != null)
            {
                // Each vector marker layer keeps only the solid fills of its first graphic's
                // polygon symbol, for example dropping an outline stroke, so the circle is drawn
                // as a fill alone.
                for (int i = 0; i < pPointSymbol.SymbolLayers.Length; i++)
                {
                    CIMVectorMarker pMarker = pPointSymbol.SymbolLayers[i] as CIMVectorMarker;
                    if (pMarker?.MarkerGraphics != null && pMarker.MarkerGraphics.Length > 0
                        && pMarker.MarkerGraphics[0]?.Symbol is CIMPolygonSymbol pPolySymbol
                        && pPolySymbol.SymbolLayers != null)
                    {
                        pPolySymbol.SymbolLayers = pPolySymbol.SymbolLayers.Where(layer => layer is CIMSolidFill).ToArray();
                        // The filtered symbol is written back into the marker and the marker into
                        // the point symbol, so the reference made below has the change.
                        pMarker.MarkerGraphics[0].Symbol = pPolySymbol;
                        pPointSymbol.SymbolLayers[i] = pMarker;
                    }
                }
            }

            CIMSymbolReference pSymbolRef = pPointSymbol.MakeSymbolReference();
            m_pVideoLocation.Add(mapView.AddOverlay(pPoint, pSymbolRef));
        }

        private static async Task DrawPoundGraphicsAsync(MapView mapView, PoundInfo pPoundInfo, Dictionary<string, Pipe> pPipeDict, Dictionary<string, Junction> pJntDict)
        {
            // One dashed green line symbol, 2 points wide, is built once and shared by every pipe
            // overlay.
            CIMSymbolReference pLineSymbol = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.GreenRGB, 2, SimpleLineStyle.Dash).MakeSymbolReference();

            foreach (string sPipeID in pPoundInfo.PipeIDs)
            {
                // Pipe IDs that are not in the dictionary, or that map to null, are skipped
                // without any message.
                if (!pPipeDict.ContainsKey(sPipeID))
                    continue;

                Pipe pPipe = pPipeDict[sPipeID];
                if (pPipe == null)
                    continue;

                Polyline pLine = null;
                // Stored vertices are used when there are at least two. A pipe with zero or one
                // point falls back to a straight segment between its from and to junctions at z 0,
                // and is skipped if either node ID is empty or unknown.
                if (pPipe.Points != null && pPipe.Points.Count > 1)
                {
                    pLine = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pPipe.Points));
                }
                else
                {
                    List<Vertix> pVertices = new List<Vertix>();
                    if (string.IsNullOrEmpty(pPipe.FromNodeId) || string.IsNullOrEmpty(pPipe.ToNodeId))
                        continue;
                    if (!pJntDict.ContainsKey(pPipe.FromNodeId) || !pJntDict.ContainsKey(pPipe.ToNodeId))
                        continue;

                    pVertices.Add(new Vertix(pJntDict[pPipe.FromNodeId].X, pJntDict[pPipe.FromNodeId].Y, 0));
                    pVertices.Add(new Vertix(pJntDict[pPipe.ToNodeId].X, pJntDict[pPipe.ToNodeId].Y, 0));
                    pLine = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pVertices));
                }

                if (pLine == null)
                    continue;

                // This method only appends to m_pGraphics and never clears graphics drawn earlier.
                m_pGraphics.Add(mapView.AddOverlay(pLine, pLineSymbol));
            }

            // Character 63 of the named marker font, at size 12 in red, is the valve glyph.
            CIMCharacterMarker pMarker = SymbolFactory.Instance.ConstructMarker(63, "ESRI Default Marker", "Regular", 12, ColorFactory.Instance.RedRGB) as CIMCharacterMarker;
            CIMPolygonSymbol pMarkerPolygon = pMarker.Symbol;
            // The first layer of the glyph polygon is replaced with a 0.5-wide solid red stroke.
            pMarkerPolygon.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(ColorFactory.Instance.RedRGB, 0.5, SimpleLineStyle.Solid);
            CIMSymbolReference pValveSymbol = SymbolFactory.Instance.ConstructPointSymbol(pMarker).MakeSymbolReference();

            // Valve IDs are looked up in the junction dictionary, and each valve is drawn at the X
            // and Y of its junction.
            foreach (string sValveID in pPoundInfo.ValveIDs)
            {
                if (!pJntDict.ContainsKey(sValveID))
                    continue;

                Junction pJunction = pJntDict[sValveID];
                if (pJunction == null)
                    continue;

                MapPoint pPoint = MapPointBuilderEx.CreateMapPoint(pJunction.X, pJunction.Y);
                if (pPoint == null)
                    continue;

                m_pGraphics.Add(mapView.AddOverlay(pPoint, pValveSymbol));
            }
        }

        /// <summary>
        /// The match ignores case, so "Insp1" and "INSP1" name the same form.
        /// </summary>
        private static bool IsPipeScoreForm(frmPipeScore p, string sName)
        {
            return string.Equals(p.InspectionName, sName, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsManholeScoreForm(frmManholeScore p, string sName)
        {
            return string.Equals(p.InspectionName, sName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Unlike the two score-form checks, this one also needs the asset type to match.
        /// </summary>
        private static bool IsPipeDraftRehabForm(frmPipeDraftRehab p, int nAssetType, string sName)
        {
            return p.AssetType == nAssetType && string.Equals(p.InspectionName, sName, StringComparison.OrdinalIgnoreCase);
        }

        private static async Task<Dictionary<string, RehabDecisionTrace>> GetLayerDecisionTracesAsync(ProcessInfo process, List<RehabAssetInfo> pAssetInfoList)
        {
            // Without a query, a layer name or an ID field there is nothing to look up, so only
            // basic traces are returned.
            if (process?.QueryInfo == null || string.IsNullOrWhiteSpace(process.QueryInfo.LayerName) || string.IsNullOrWhiteSpace(process.QueryInfo.IDField))
                return GetBasicDecisionTraces(process, pAssetInfoList);

            // The search recurses into group layers and takes the first feature layer with that
            // name in the active map.
            FeatureLayer pLayer = MapView.Active?.Map?.FindLayers(process.QueryInfo.LayerName, true).OfType<FeatureLayer>().FirstOrDefault();
            if (pLayer == null)
                return GetBasicDecisionTraces(process, pAssetInfoList);

            // A negative index means the ID field does not exist on the layer.
            int nIDField = await LayerWrapper.FindFieldAsync(pLayer, process.QueryInfo.IDField);
            if (nIDField < 0)
                return GetBasicDecisionTraces(process, pAssetInfoList);

            return await GetFeatureLayerDecisionTraces(process, pLayer, nIDField, pAssetInfoList);
        }

        private static async Task<Dictionary<string, RehabDecisionTrace>> GetTableDecisionTracesAsync(ProcessInfo process, List<RehabAssetInfo> pAssetInfoList)
        {
            if (process?.QueryInfo == null || string.IsNullOrWhiteSpace(process.QueryInfo.LayerName) || string.IsNullOrWhiteSpace(process.QueryInfo.IDField))
                return GetBasicDecisionTraces(process, pAssetInfoList);

            // Standalone tables are searched by name in the active map, and the first match is
            // used.
            StandaloneTable pTable = MapView.Active?.Map?.FindStandaloneTables(process.QueryInfo.LayerName).FirstOrDefault();
            if (pTable == null)
                return GetBasicDecisionTraces(process, pAssetInfoList);

            int nIDField = await LayerWrapper.FindFieldAsync(pTable, process.QueryInfo.IDField);
            if (nIDField < 0)
                return GetBasicDecisionTraces(process, pAssetInfoList);

            return await GetStandaloneTableDecisionTraces(process, pTable, nIDField, pAssetInfoList);
        }
    }
}
