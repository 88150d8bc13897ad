/*
 * Reads asset attributes from a feature layer into rehab records and draws temporary map overlays
 * for hydrant and pressure junctions, conduit connections and outfalls. AddConnections works out
 * each attribute column from the registry's layer mapping, with fixed fallback names. It then
 * walks either the current selection or the whole layer and appends one RehabAssetInfo per row
 * that has an asset ID. The static overlay helpers each consume a caller-supplied RowCursor and
 * register every overlay they add in the shared m_pSWMMLinkages dictionary, keyed by asset ID or
 * by ID plus a suffix, so a repeated call skips assets that are already drawn. All geodatabase and
 * map work runs inside QueuedTask.Run, and the hydrant helper finishes by zooming to the extent of
 * what it drew.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core;
using CyneTra.Core.GraphTree;
using CyneTra.Core.Rehab;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using Prism.Modularity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Row = ArcGIS.Core.Data.Row;
using Junction = CyneTra.Core.Water.Junction;

namespace CyneTra.AssetModule;




public partial class AssetModule : IModule
{
    #region    .......Subroutines.......



    /// <summary>
    /// Appends to pList and never clears it, so repeated calls accumulate records. nAssetIDField
    /// must be a valid column index: with -1 every row's ID stays empty and every row is skipped.
    /// bIsNode only turns off the geometry-length fallback. bPopulateGeometry assumes polyline
    /// features.
    /// </summary>
    private async Task AddConnections(RegInfo pRegInfo, List<RehabAssetInfo> pList, MapMember assetlayer, string sQuery, int nAssetType, int nAssetIDField,
        bool bForceSelection, bool bPopulateGeometry, bool bIsNode)
    {
        // The whole read runs on the CIM thread, because layer definitions, selections and cursors
        // must be accessed there.
        await QueuedTask.Run(async () =>
        {

            var lyrDef = await LayerWrapper.GetFeatureClassDefinition(assetlayer);


            // Each attribute column is resolved the same way: the mapped name is tried first, then
            // the fixed fallback names in order. FindField returns -1 when a name is absent, and
            // -1 later means "leave the default". For example, with an empty MaterialField and a
            // layer that has a "Material" column, that column is used.
            var nMaterialFld = -1;
            if (!string.IsNullOrEmpty(pRegInfo.LayerMappingInfo(nAssetType).MaterialField))
            {
                nMaterialFld = lyrDef.FindField(pRegInfo.LayerMappingInfo(nAssetType).MaterialField);
            }
            if (nMaterialFld < 0) nMaterialFld = lyrDef.FindField("Material");

            var nSizeFld = -1;
            if (!string.IsNullOrEmpty(pRegInfo.LayerMappingInfo(nAssetType).SizeField))
            {
                nSizeFld = lyrDef.FindField(pRegInfo.LayerMappingInfo(nAssetType).SizeField);
            }
            if (nSizeFld < 0) nSizeFld = lyrDef.FindField("Diameter");

            var nLengthFld = -1;
            if (!string.IsNullOrEmpty(pRegInfo.LayerMappingInfo(nAssetType).LengthField))
            {
                nLengthFld = lyrDef.FindField(pRegInfo.LayerMappingInfo(nAssetType).LengthField);
            }
            if (nLengthFld < 0) nLengthFld = lyrDef.FindField("Length");
            // For lines, the length can also come from the geometry's own length field. The
            // try/catch keeps a layer without one at -1 instead of aborting the whole read.
            if (nLengthFld < 0) nLengthFld = lyrDef.FindField("SHAPE_Length"); // for compatibility with file geo database
            if (!bIsNode)
            {
                try
                {
                    // Skipped for node layers, so point assets get a length only from an attribute
                    // column.
                    if (nLengthFld < 0) nLengthFld = lyrDef.FindField(lyrDef.GetLengthField());
                }
                catch (Exception e)
                {

                }
            }


            var nInstallYearFld = -1;
            if (!string.IsNullOrEmpty(pRegInfo.LayerMappingInfo(nAssetType).InstallYearField))
            {
                nInstallYearFld = lyrDef.FindField(pRegInfo.LayerMappingInfo(nAssetType).InstallYearField);
            }
            if (nInstallYearFld < 0)
                nInstallYearFld = lyrDef.FindField("InstallYear");
            if (nInstallYearFld < 0)
                nInstallYearFld = lyrDef.FindField("InstallationYear");
            // The install-year candidates are tried in order: the mapped name, then InstallYear,
            // then InstallationYear, then InstallDate.
            if (nInstallYearFld < 0)
                nInstallYearFld = lyrDef.FindField("InstallDate");

            var nDepthFld = -1;
            if (!string.IsNullOrEmpty(pRegInfo.LayerMappingInfo(nAssetType).DepthField))
            {
                nDepthFld = lyrDef.FindField(pRegInfo.LayerMappingInfo(nAssetType).DepthField);
            }
            if (nDepthFld < 0) nDepthFld = lyrDef.FindField("Depth");





            // A failure to read the subtype field leaves the name empty, so subtypes stay null and
            // materials are read without subtype-specific domains.
            string sSubFld = "";
            try
            {
                sSubFld = lyrDef.GetSubtypeField();
            }
            catch { }


            IReadOnlyList<Subtype> subtypes = null;
            if (!string.IsNullOrEmpty(sSubFld))
            {
                subtypes = lyrDef.GetSubtypes();
            }


            // Decides once per call whether the install field holds dates, so the year can be
            // taken from a date. Any other field type is converted directly to an int.
            var isDateTimeInstallationYear = false;
            if (nInstallYearFld > -1)
            {
                isDateTimeInstallationYear = lyrDef.GetFields()[nInstallYearFld].FieldType == FieldType.Date;
            }

            // State carried from row to row so that the subtype and its material domain are looked
            // up again only when the subtype code changes. nCurrSubtypeCode starts at int.MinValue
            // so the first row always triggers a lookup.
            int subtypeCode = -1;
            int nCurrSubtypeCode = int.MinValue;
            Subtype pCurrSubType = null;
            CodedValueDomain pMatDomain = null;




            // initially the plan for rehab prioritization was that planners would select assets on the map, but 
            // we found that if they cannot do consistent selections, we are better off automatically selecting all 
            // pipes that meet the established requirements.
            RowCursor pAssetCursor = null;
            // With bForceSelection, only the selected features that match sQuery are read. An
            // empty or missing selection, or a null cursor from the search, falls back to querying
            // the whole layer.
            if (bForceSelection)
            {
                Selection pSelection = ((BasicFeatureLayer)assetlayer).GetSelection();
                if (pSelection != null)
                {
                    if (pSelection.GetCount() <= 0) pSelection = null;
                }
                if (pSelection != null)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, sQuery);
                }
                pSelection = null;

            }
            if (pAssetCursor == null)
                pAssetCursor = await LayerWrapper.Search(assetlayer, sQuery);


            if (pAssetCursor != null)
            {
                // Any exception inside a row, such as a value that cannot be converted, drops only
                // that row. The loop then continues.
                while (pAssetCursor.MoveNext())
                {
                    try
                    {
                        var pAssetRow = pAssetCursor.Current;

                        var sAssetID = "";
                        if (nAssetIDField > -1) sAssetID = pAssetRow[nAssetIDField].DBObj2Str();
                        // Rows without an asset ID are never added.
                        if (string.IsNullOrEmpty(sAssetID)) continue;

                        string sMaterial = "";
                        string sSize = "";
                        double rDiameter = 0;
                        double rLength = 0;
                        int nInstallYear = 0;
                        double rDepth = 0;

                        if (subtypes != null)
                        {
                            // First throws when a row's code matches no defined subtype, and the
                            // catch then drops that row.
                            subtypeCode = Convert.ToInt32(pAssetRow[sSubFld]);
                            if (subtypeCode != nCurrSubtypeCode || (pCurrSubType == null))
                                pCurrSubType = subtypes.First(x => x.GetCode() == subtypeCode);
                        }

                        if (nMaterialFld > -1)
                        {
                            if (pCurrSubType != null)
                            {
                                // The domain is refreshed only on a subtype change. For rows with
                                // subtypes 1, 1, 2, the domain is fetched for the first row,
                                // reused for the second and fetched again for the third. Without
                                // subtypes, pMatDomain stays null.
                                if (!(subtypeCode == nCurrSubtypeCode))
                                {
                                    pMatDomain = lyrDef.GetFields()[nMaterialFld].GetDomain(pCurrSubType) as CodedValueDomain;
                                }
                            }

                            // With no coded-value domain, the stored value is used as the material
                            // text. Otherwise the code is translated to its domain description.
                            if (pMatDomain == null)
                            {

                                sMaterial = Convert.ToString(pAssetRow[nMaterialFld]);
                            }
                            else
                            {

                                sMaterial = pMatDomain.GetName(pAssetRow[nMaterialFld]);
                            }
                        }
                        // Keeps Material non-null even when the domain lookup yields no name.
                        if (sMaterial == null) sMaterial = "";

                        if (nSizeFld > -1)
                        {
                            rDiameter = Convert.ToDouble(pAssetRow[nSizeFld]);
                        }

                        if (nLengthFld > -1)
                        {
                            rLength = Convert.ToDouble(pAssetRow[nLengthFld]);
                        }

                        if (nInstallYearFld > -1)
                        {
                            if (isDateTimeInstallationYear)
                            {
                                // Only the year is kept from a date value, for example a value in
                                // March 1987 becomes 1987.
                                if ((pAssetRow[nInstallYearFld] != null)) nInstallYear = Convert.ToDateTime(pAssetRow[nInstallYearFld]).Year;
                            }
                            else
                            {
                                nInstallYear = Convert.ToInt32(pAssetRow[nInstallYearFld]);
                            }
                        }

                        if (nDepthFld > -1)
                        {
                            rDepth = Convert.ToDouble(pAssetRow[nDepthFld]);
                        }

                        var pAsset = new RehabAssetInfo();
                        pAsset.AssetID = sAssetID;
                        pAsset.Material = sMaterial;
                        pAsset.Diameter = rDiameter;
                        pAsset.Length = rLength;
                        pAsset.InstallYear = nInstallYear;
                        pAsset.Depth = rDepth;
                        // Copies the feature's vertices into a list of MapPoints, in the
                        // polyline's point order. A non-polyline shape makes the cast throw, and
                        // the row is dropped.
                        if (bPopulateGeometry)
                        {
                            var pFeature = (Feature)pAssetRow;
                            var pMPLine = (ArcGIS.Core.Geometry.Polyline)pFeature.GetShape();
                            var pPoints = new List<MapPoint>();
                            foreach (var pPoint in pMPLine.Points)
                            {
                                pPoints.Add(pPoint);
                            }
                            pAsset.Points = pPoints;
                            pFeature = null;
                            pMPLine = null;
                            pPoints = null;

                        }
                        pList.Add(pAsset);
                        // Records this row's subtype so the next row can tell whether it must
                        // fetch the domain again. This runs only after a successful add.
                        nCurrSubtypeCode = subtypeCode;

                        pAssetRow = null;
                        sAssetID = null;
                        sMaterial = null;
                        pAsset = null;
                    }
                    catch (Exception e)
                    {

                    }
                }
            }

        });

    }


    /// <summary>
    /// async void, so callers cannot await the zoom and it finishes after they return. It does
    /// nothing without an active map view or with a null layer. The zoom is animated over one
    /// second.
    /// </summary>
    public static async void ZoomTo(Layer pLayer)
    {
        await QueuedTask.Run(() =>
        {
            MapView mapView = MapView.Active;
            if (mapView != null && pLayer != null)
            {
                mapView.ZoomTo(pLayer, new TimeSpan(0, 0, 1));
            }
        });
    }
    /// <summary>
    /// Same as the layer overload but for an envelope. It is used by AddHydrantsToMap to frame the
    /// overlays it drew.
    /// </summary>
    public static async void ZoomTo(ArcGIS.Core.Geometry.Envelope pEnv)
    {
        await QueuedTask.Run(() =>
        {
            MapView mapView = MapView.Active;
            if (mapView != null && pEnv != null)
            {
                mapView.ZoomTo(pEnv, new System.TimeSpan(0, 0, 1));
            }
        });
    }






    /// <summary>
    /// Draws a blue hydrant symbol and/or a red pressure marker at each junction whose ID is in
    /// pHydrantSet or pPressureSet. The coordinates come from pJunctionDict, not from the feature
    /// geometry. The cursor is read to its end. When bZoom is set and at least one point was
    /// placed, the map zooms to their bounding box.
    /// </summary>
    public static async Task AddHydrantsToMap(MapView mapView, Dictionary<string, Junction> pJunctionDict, HashSet<string> pHydrantSet, HashSet<string> pPressureSet, RowCursor pAssetCursor, int nAssetIDFld, bool bZoom = true)
    {

        await QueuedTask.Run(async () =>
        {
            var bFirstAsset = true;
            var rMinX = 0.0;
            var rMaxX = 0.0;
            var rMinY = 0.0;
            var rMaxY = 0.0;

            // The pressure marker and the hydrant symbol are built once and shared by every
            // overlay in this call. The red character marker gets its glyph's first symbol layer
            // replaced by a 0.5 red solid stroke.
            var pPressureCharMarkerSym = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructMarker(40, "ESRI Default Marker", "Regular", 16, ArcGIS.Desktop.Mapping.ColorFactory.Instance.RedRGB) as CIMCharacterMarker;
            var pPressureCharSym = pPressureCharMarkerSym.Symbol;
            ((CIMMultiLayerSymbol)pPressureCharSym).SymbolLayers[0] = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructStroke(ArcGIS.Desktop.Mapping.ColorFactory.Instance.RedRGB, 0.5, SimpleLineStyle.Solid);
            var pPressureOverlay = ArcGIS.Desktop.Mapping.SymbolExtensionMethods.MakeSymbolReference(ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructPointSymbol(pPressureCharMarkerSym));

            var pHydrantJuncSym = UDFMapping.GetDefaultHydrantSymbolRef(ColorFactory.Instance.BlueRGB);
            while (pAssetCursor.MoveNext())
            {
                try
                {


                    var pFeature = (Feature)pAssetCursor.Current;
                    var sAssetID = ((Row)pFeature)[nAssetIDFld].DBObj2Str();
                    if (string.IsNullOrEmpty(sAssetID)) continue;

                    // A plain-ID key already in the shared dictionary means another overlay
                    // routine has drawn this asset, so it is skipped here.
                    var pLastOverlay = m_pSWMMLinkages.ContainsKey(sAssetID) ? m_pSWMMLinkages[sAssetID] : null;
                    if (pLastOverlay != null) continue;

                    Junction pJunc = null;
                    // Only assets with a junction entry that is also flagged as a hydrant or a
                    // pressure point get a symbol.
                    if (!pJunctionDict.ContainsKey(sAssetID))
                        continue;
                    pJunc = pJunctionDict[sAssetID];
                    if (pJunc == null) continue;

                    var bHasHydrant = pHydrantSet.Contains(sAssetID);
                    var bHasPressure = pPressureSet.Contains(sAssetID);
                    if (!bHasHydrant && !bHasPressure) continue;


                    var pPoint = MapPointBuilderEx.CreateMapPoint(pJunc.X, pJunc.Y);
                    if (pPoint == null) continue;

                    // Running bounding box of the drawn points. For points (10,5) and (4,8), the
                    // box is X 4..10 and Y 5..8. A single point gives a zero-size envelope.
                    if (bFirstAsset)
                    {
                        rMinX = pPoint.X;
                        rMaxX = pPoint.X;
                        rMinY = pPoint.Y;
                        rMaxY = pPoint.Y;
                        bFirstAsset = false;
                    }
                    else
                    {
                        if (pPoint.X < rMinX) rMinX = pPoint.X;
                        if (pPoint.X > rMaxX) rMaxX = pPoint.X;
                        if (pPoint.Y < rMinY) rMinY = pPoint.Y;
                        if (pPoint.Y > rMaxY) rMaxY = pPoint.Y;
                    }


                    if (bHasHydrant)
                    {
                        // Hydrant and pressure overlays use suffixed keys, so one junction can
                        // carry both symbols. The ContainsKey checks stop a repeated call from
                        // adding either one twice.
                        if (!m_pSWMMLinkages.ContainsKey(sAssetID + "_Hydrant"))
                            m_pSWMMLinkages.Add(sAssetID + "_Hydrant", mapView.AddOverlay(pPoint, pHydrantJuncSym));
                    }

                    if (bHasPressure)
                    {
                        if (!m_pSWMMLinkages.ContainsKey(sAssetID + "_Pressure"))
                            m_pSWMMLinkages.Add(sAssetID + "_Pressure", mapView.AddOverlay(pPoint, pPressureOverlay));

                    }


                    pFeature = null;
                    sAssetID = null;
                    pJunc = null;
                    pPoint = null;
                }
                catch (Exception e)
                { }

            }

            // bFirstAsset still being true means no point was drawn, so there is no extent to zoom
            // to.
            if (!(bFirstAsset) & bZoom)
            {
                ArcGIS.Core.Geometry.Envelope pEnv = ArcGIS.Core.Geometry.EnvelopeBuilderEx.CreateEnvelope(rMinX, rMinY, rMaxX, rMaxY, null);

                // ZoomTo is async void and uses MapView.Active, not the mapView passed in.
                ZoomTo(pEnv);
                pEnv = null;


            }



        });
    }


    /// <summary>
    /// For each conduit in pConduitDict that has an inlet, it draws a dashed red straight line
    /// between the ToNodeId node and the Inlet.Node node, using the node points in pNodeDict. It
    /// also places a light-blue marker at the midpoint of the feature's own polyline.
    /// </summary>
    public static async Task AddConduitsToMap(MapView mapView, Dictionary<string, Conduit> pConduitDict, RowCursor pAssetCursor, int nAssetIDFld, Dictionary<string, Node> pNodeDict)
    {

        await QueuedTask.Run(async () =>
        {


            // The symbols are built once per call. The line is dashed red at width 1, and the
            // marker uses RGB 135,206,250 with alpha 100, with its glyph layer replaced by a
            // matching 0.5 stroke.
            var pDownstreamOvly = ArcGIS.Desktop.Mapping.SymbolExtensionMethods.MakeSymbolReference(ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructLineSymbol(ArcGIS.Desktop.Mapping.ColorFactory.Instance.RedRGB, 1.0, SimpleLineStyle.Dash));


            var pClrOutletFlow = ArcGIS.Desktop.Mapping.ColorFactory.Instance.CreateRGBColor(135, 206, 250, 100);

            var pOutletCharMarkerSym = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructMarker(87, "ESRI Surveyor", "Regular", 12, pClrOutletFlow) as CIMCharacterMarker;
            var pOutletCharSym = pOutletCharMarkerSym.Symbol;
            ((CIMMultiLayerSymbol)pOutletCharSym).SymbolLayers[0] = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructStroke(pClrOutletFlow, 0.5, SimpleLineStyle.Solid);
            var pOutletOverlay = ArcGIS.Desktop.Mapping.SymbolExtensionMethods.MakeSymbolReference(ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructPointSymbol(pOutletCharMarkerSym));





            while (pAssetCursor.MoveNext())
            {
                try
                {

                    var pFeature = (Feature)pAssetCursor.Current;
                    var sAssetID = ((Row)pFeature)[nAssetIDFld].DBObj2Str();
                    if (string.IsNullOrEmpty(sAssetID)) continue;

                    var pLastOverlay = m_pSWMMLinkages.ContainsKey(sAssetID) ? m_pSWMMLinkages[sAssetID] : null;
                    // Skips conduits already registered under their plain ID, which includes IDs
                    // drawn earlier by AddOutfallsToMap.
                    if (pLastOverlay != null) continue;

                    var pCond = pConduitDict.ContainsKey(sAssetID) ? pConduitDict[sAssetID] : null;

                    if (pCond == null) continue;
                    // A conduit with no inlet, or whose outlet or inlet node ID is empty or absent
                    // from pNodeDict, gets no overlay.
                    if (pCond.Inlet == null) continue;


                    var sNodeID = pCond.ToNodeId;
                    if (string.IsNullOrEmpty(sNodeID)) continue;
                    if (!pNodeDict.ContainsKey(sNodeID)) continue;


                    var sJunctionID = pCond.Inlet.Node;
                    if (string.IsNullOrEmpty(sJunctionID)) continue;
                    if (!pNodeDict.ContainsKey(sJunctionID)) continue;

                    // outlet node
                    var pPoint0 = MapPointBuilderEx.CreateMapPoint(pNodeDict[sNodeID].Point.X, pNodeDict[sNodeID].Point.Y);
                    if (pPoint0 == null) continue;

              

                    // inlet node
                    var pPoint1 = MapPointBuilderEx.CreateMapPoint(pNodeDict[sJunctionID].Point.X, pNodeDict[sJunctionID].Point.Y);
                    if (pPoint1 == null) continue;


                    // Making line geometry
                    var pV = new List<MapPoint> { pPoint0, pPoint1 };
                    var pLine = PolylineBuilderEx.CreatePolyline(pV);
                    // The line is registered under the plain asset ID before the midpoint marker
                    // is attempted. If the midpoint step fails or is skipped, the line remains and
                    // a later call still skips this conduit.
                    m_pSWMMLinkages.Add(sAssetID, mapView.AddOverlay(pLine, pDownstreamOvly));





                    var pPolyline1 = (ArcGIS.Core.Geometry.Polyline)pFeature.GetShape();
                    if (pPolyline1 == null || pPolyline1.IsEmpty) continue;

                    // The marker sits at the midpoint of the actual feature geometry, not of the
                    // straight node-to-node line drawn above.
                    var pMidPoint = GISTools.GetMidPoint(pPolyline1);
                    if (pMidPoint == null) continue;

                    // Registered under the "_Inlet" suffix so it does not collide with the line's
                    // plain-ID key.
                    m_pSWMMLinkages.Add(sAssetID + "_Inlet", mapView.AddOverlay(pMidPoint, pOutletOverlay));




                    pFeature = null;
                    sAssetID = null;
                    pCond = null;
                    sNodeID = null;
                    sJunctionID = null;
                    pPoint0 = null;
                    pPoint1 = null;
                    pV = null;
                    pLine = null;
                    pPolyline1 = null;
                    pMidPoint = null;
                }
                catch (Exception e)
                { }
            }

        });
    }


    /// <summary>
    /// Places a red character marker at the midpoint of each polyline feature whose ID is in
    /// pIDSet. The overlay is registered under the plain asset ID, so IDs already used by
    /// AddConduitsToMap are skipped here, and IDs drawn here are skipped there.
    /// </summary>
    public static async Task AddOutfallsToMap(MapView mapView, HashSet<string> pIDSet, RowCursor pAssetCursor, int nAssetIDFld)
    {

        await QueuedTask.Run(async () =>
        {
            var pClrOutletFlow = ArcGIS.Desktop.Mapping.ColorFactory.Instance.RedRGB;


            // Built once per call. Its glyph's first symbol layer is replaced by a red 0.5 solid
            // stroke, as in the other marker symbols.
            var pOutletCharMarkerSym = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructMarker(64, "ESRI Default Marker", "Regular", 12, pClrOutletFlow) as CIMCharacterMarker;
            var pOutletCharSym = pOutletCharMarkerSym.Symbol;
            ((CIMMultiLayerSymbol)pOutletCharSym).SymbolLayers[0] = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructStroke(pClrOutletFlow, 0.5, SimpleLineStyle.Solid);
            var pOutletOverlay = ArcGIS.Desktop.Mapping.SymbolExtensionMethods.MakeSymbolReference(ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructPointSymbol(pOutletCharMarkerSym));






            while (pAssetCursor.MoveNext())
            {
                try
                {


                    var pFeature = (Feature)pAssetCursor.Current;
                    var sAssetID = ((Row)pFeature)[nAssetIDFld].DBObj2Str();
                    if (string.IsNullOrEmpty(sAssetID)) continue;

                    var pLastOverlay = m_pSWMMLinkages.ContainsKey(sAssetID) ? m_pSWMMLinkages[sAssetID] : null;
                    if (pLastOverlay != null) continue;

                    // Features whose ID is not in the supplied set get no outfall marker.
                    if (!pIDSet.Contains(sAssetID)) continue;


                    var pPolyline2 = (ArcGIS.Core.Geometry.Polyline)pFeature.GetShape();
                    // A null or empty shape, or a midpoint that cannot be computed, means no
                    // marker is drawn and nothing is registered for that ID.
                    if (pPolyline2 == null || pPolyline2.IsEmpty) continue;

                    var pMidPoint = GISTools.GetMidPoint(pPolyline2);
                    if (pMidPoint == null) continue;

                    m_pSWMMLinkages.Add(sAssetID, mapView.AddOverlay(pMidPoint, pOutletOverlay));


                    pFeature = null;
                    sAssetID = null;
                    pPolyline2 = null;
                    pMidPoint = null;
                }
                catch (Exception e)
                { }

            }

        });
    }






    #endregion
}
