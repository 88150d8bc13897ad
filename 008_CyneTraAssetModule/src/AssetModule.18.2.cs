using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using Prism.Modularity;
using Conduit = CyneTra.Core.SWMM.Conduit;
using Node = CyneTra.Core.GraphTree.Node;
using ProjectService = CyneTra.Application.ProjectService;
using ServiceModule = CyneTra.Application.ServiceModule;


namespace CyneTra.AssetModule;

public partial class AssetModule : IModule
{
	private static List<IDisposable> m_pGraphics = null;
   private static Dictionary<string, IDisposable> m_pSWMMLinkages = null;
    private static IDisposable m_pVideoLocation = null;
	
	private static string m_sTargetSelectionLayer = "";

    public static bool SkipAssetRegister = false;
    
	/// <summary>
	/// Reads one RehabAssetInfo per matching row into pList. Field lookup takes the mapped name
	/// first, then fixed fallback names; any field still at -1 leaves its value at 0 or "". Rows
	/// that throw during conversion are skipped silently, so pList can hold fewer entries than the
	/// cursor returned.
	/// </summary>
	private async Task BatteryCalculationAddPressurePoints(FeatureLayer assetlayer, AssetRegInfo pRegInfo, int nAssetType, bool bIsNode, bool bForceSelection, string sQuery, int nAssetIDField, bool bPopulateGeometry, List<RehabAssetInfo> pList)
    {
	    FeatureClassDefinition assetDef = await LayerWrapper.GetFeatureClassDefinition(assetlayer);
	    int nMaterialFld = -1;
	    if (!string.IsNullOrEmpty(pRegInfo.LayerMappingInfo(nAssetType).MaterialField)) nMaterialFld = assetDef.FindField(pRegInfo.LayerMappingInfo(nAssetType).MaterialField);
	    if (nMaterialFld < 0) nMaterialFld = assetDef.FindField("Material");
	    int nSizeFld = -1;
	    if (!string.IsNullOrEmpty(pRegInfo.LayerMappingInfo(nAssetType).SizeField)) nSizeFld = assetDef.FindField(pRegInfo.LayerMappingInfo(nAssetType).SizeField);
	    if (nSizeFld < 0) nSizeFld = assetDef.FindField("Diameter");
	    int nLengthFld = -1;
	    if (!string.IsNullOrEmpty(pRegInfo.LayerMappingInfo(nAssetType).LengthField)) nLengthFld = assetDef.FindField(pRegInfo.LayerMappingInfo(nAssetType).LengthField);
	    if (nLengthFld < 0) nLengthFld = assetDef.FindField("Length");
	    // SHAPE_Length is tried before the geometry length field, so a stored column wins over the
	    // one the definition reports.
	    if (nLengthFld < 0) nLengthFld = assetDef.FindField("SHAPE_Length");
	    if (!bIsNode)
	    {
		    try
		    {
			    // Only lines have a geometry length field; the lookup is wrapped because it can
			    // throw on tables without one.
			    if (nLengthFld < 0) nLengthFld = assetDef.FindField(assetDef.GetLengthField());
		    }
		    catch
		    {
		    }
	    }

	    int nYearFld = -1;
	    if (!string.IsNullOrEmpty(pRegInfo.LayerMappingInfo(nAssetType).InstallYearField)) nYearFld = assetDef.FindField(pRegInfo.LayerMappingInfo(nAssetType).InstallYearField);
	    if (nYearFld < 0) nYearFld = assetDef.FindField("InstallYear");
	    if (nYearFld < 0) nYearFld = assetDef.FindField("InstallationYear");
	    if (nYearFld < 0) nYearFld = assetDef.FindField("InstallDate");
	    int nDepthFld = -1;
	    if (!string.IsNullOrEmpty(pRegInfo.LayerMappingInfo(nAssetType).DepthField)) nDepthFld = assetDef.FindField(pRegInfo.LayerMappingInfo(nAssetType).DepthField);
	    if (nDepthFld < 0) nDepthFld = assetDef.FindField("Depth");
	    string sSubtypeFld = "";
	    try
	    {
		    sSubtypeFld = assetDef.GetSubtypeField();
	    }
	    catch
	    {
	    }

	    IReadOnlyList<Subtype> pSubtypeList = null;
	    if (!string.IsNullOrEmpty(sSubtypeFld))
	    {
		    pSubtypeList = assetDef.GetSubtypes();
	    }

	    bool bIsUnixTime = false;
	    // A Date-typed year field is read as a DateTime and reduced to its year; any other type is
	    // treated as an integer year.
	    if (nYearFld > -1) bIsUnixTime = assetDef.GetFields()[nYearFld].FieldType == FieldType.Date;
	    int subtypeCode = -1;
	    int nSubtypeCode = -1;
	    Subtype subtypeDomain = null;
	    CodedValueDomain codedValueMaterialDomain = null;
	    RowCursor assetCursor = null;
	    // With bForceSelection, the current selection is searched only when it has rows; an empty
	    // or missing selection falls back to the whole layer below.
	    if (bForceSelection)
	    {
		    ArcGIS.Core.Data.Selection pAssetSelection = assetlayer.GetSelection();
		    if (pAssetSelection != null && pAssetSelection.GetCount() > 0)
				assetCursor = await LayerWrapper.Search(pAssetSelection, sQuery, "");
	    }

	    if (assetCursor == null)
	    {
		    assetCursor = await LayerWrapper.Search(assetlayer, sQuery, "");
	    }
	    
	    if (assetCursor != null)
	    {
		    while (assetCursor.MoveNext()) {
			    try
			    {
			    
				    Row pAssetRow = assetCursor.Current;
				    string sAssetID = "";
				    if (nAssetIDField > -1) sAssetID = pAssetRow[nAssetIDField].DBObj2Str();
				    // Rows without an asset ID are dropped before any other field is read.
				    if (string.IsNullOrEmpty(sAssetID))
				    {
					    continue;
				    }

				    if (pSubtypeList != null)
				    {
					    subtypeCode = Convert.ToInt32(pAssetRow[sSubtypeFld]);
					    // The subtype is looked up again only when the code differs from the
					    // previous row's. First throws if a row carries a code that is not in the
					    // subtype list, and that row is then skipped by the catch.
					    if (subtypeCode != nSubtypeCode || subtypeDomain == null) subtypeDomain = pSubtypeList.First(x => x.GetCode() == subtypeCode);
				    }

				    string sMaterial = "";
				    if (nMaterialFld > -1)
				    {
					    // The material domain depends on the subtype, so it is refreshed only on a
					    // subtype change. On the first row nSubtypeCode is still -1, so the domain
					    // is always fetched once.
					    if (subtypeDomain != null && subtypeCode != nSubtypeCode)
					    {
						    codedValueMaterialDomain = assetDef.GetFields()[nMaterialFld].GetDomain(subtypeDomain) as CodedValueDomain;
					    }

					    if (codedValueMaterialDomain == null)
					    {
						    sMaterial = Convert.ToString(pAssetRow[nMaterialFld]);
					    }
					    else
					    {
						    // Coded-value domains store codes, so the display name is used as the
						    // material text.
						    sMaterial = codedValueMaterialDomain.GetName(pAssetRow[nMaterialFld]);
					    }
				    }

				    if (sMaterial == null) sMaterial = "";
				    double rSize = 0;
				    if (nSizeFld > -1)
				    {
					    rSize = Convert.ToDouble(pAssetRow[nSizeFld]);
				    }

				    double rLength = 0;
				    if (nLengthFld > -1)
				    {
					    rLength = Convert.ToDouble(pAssetRow[nLengthFld]);
				    }

				    int nYear = 0;
				    if (nYearFld > -1)
				    {
					    if (bIsUnixTime)
					    {
						    // A null date leaves the year at 0. In the integer branch a null value
						    // would throw and drop the row instead.
						    if (pAssetRow[nYearFld] != null) nYear = Convert.ToDateTime(pAssetRow[nYearFld]).Year;
					    }
					    else
					    {
						    nYear = Convert.ToInt32(pAssetRow[nYearFld]);
					    }
				    }

				    double rDepth = 0;
				    if (nDepthFld > -1)
				    {
					    rDepth = Convert.ToDouble(pAssetRow[nDepthFld]);
				    }

				    RehabAssetInfo pAddInfo = new RehabAssetInfo
				    {
					    AssetID = sAssetID,
					    Material = sMaterial,
					    Diameter = rSize,
					    Length = rLength,
					    InstallYear = nYear,
					    Depth = rDepth
				    };
				    if (bPopulateGeometry)
				    {
					    Feature assetFeature = (Feature)pAssetRow;
					    // Geometry is assumed to be a polyline; a point layer with
					    // bPopulateGeometry set fails the cast and loses every row.
					    Polyline pGeometry = (Polyline)assetFeature.GetShape();
					    List<MapPoint> pPointList = new List<MapPoint>();
					    foreach (MapPoint pPoint in pGeometry.Points)
					    {
						    pPointList.Add(pPoint);
					    }
					    pAddInfo.Points = pPointList;
					    assetFeature = null;
					    pGeometry = null;
					    pPointList = null;
				    }

				    pList.Add(pAddInfo);
				    // Remembered only after a successful add, so a failed row forces the subtype
				    // domain lookup again on the next row.
				    nSubtypeCode = subtypeCode;
				    pAssetRow = null;
				    sAssetID = null;
				    sMaterial = null;
				    pAddInfo = null;
			    }
			    catch (Exception ex)
			    {
			    }
		    }
	    }
    }
    
    /// <summary>
    /// Adds hydrant and pressure overlays for junctions found in pJunctionDict. The extent and
    /// bFirstAsset are value parameters, so the bounds computed here are used only for the zoom
    /// below and never reach the caller.
    /// </summary>
    private async Task SetJunctionMappingHelper(RowCursor pAssetCursor, int nAssetIDFld, Dictionary<string, Junction> pJunctionDict, HashSet<string> pHydrantSet, HashSet<string> pPressureSet, bool bFirstAsset, double rMinX, double rMaxX, double rMinY, double rMaxY, MapView mapView, bool bZoom)
    {
	    try
	    {

		    CIMCharacterMarker redpointsymbol = SymbolFactory.Instance.ConstructMarker(40, "ESRI Default Marker", "Regular", 16, ColorFactory.Instance.RedRGB) as CIMCharacterMarker;
		    CIMPolygonSymbol pointlinesymbol = redpointsymbol.Symbol;
		    pointlinesymbol.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(ColorFactory.Instance.RedRGB, 0.5, SimpleLineStyle.Solid);
		    CIMSymbolReference pointsymbolref = SymbolFactory.Instance.ConstructPointSymbol(redpointsymbol).MakeSymbolReference();
		    CIMSymbolReference pHydrantSymbol = UDFMapping.GetDefaultHydrantSymbolRef(ColorFactory.Instance.BlueRGB);
		    while (pAssetCursor.MoveNext())
		    {
			    Feature pAssetFtr = (Feature)pAssetCursor.Current;
			    string sAssetID = ((Row)pAssetFtr)[nAssetIDFld].DBObj2Str();
			    if (string.IsNullOrEmpty(sAssetID))
			    {
				    continue;
			    }

			    // IDs that already have a linkage entry are skipped, so running this again does
			    // not stack overlays.
			    if (m_pSWMMLinkages.ContainsKey(sAssetID))
			    {
				    continue;
			    }
                
			    if (!pJunctionDict.ContainsKey(sAssetID))
			    {
				    continue;
			    }
                
			    Junction pJunction = pJunctionDict[sAssetID];
			    if (pJunction == null)
			    {
				    continue;
			    }
                
			    bool bIsHydrant = pHydrantSet.Contains(sAssetID);
			    bool bIsPressure = pPressureSet.Contains(sAssetID);
			    if (!bIsHydrant && !bIsPressure)
			    {
				    continue;
			    }
                
			    MapPoint pPoint = MapPointBuilderEx.CreateMapPoint(pJunction.X, pJunction.Y, null);
			    if (pPoint == null)
			    {
				    continue;
			    }

			    // The first drawn point seeds the extent. For example, points (10,5) and (4,8)
			    // give an envelope from (4,5) to (10,8).
			    if (bFirstAsset) {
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

				    if (bIsHydrant)
				    {
					    // Suffixed keys let one junction carry both a hydrant and a pressure
					    // overlay without a key clash. Each stored IDisposable removes its overlay
					    // when disposed.
					    if (!m_pSWMMLinkages.ContainsKey(sAssetID + "_Hydrant")) m_pSWMMLinkages.Add(sAssetID + "_Hydrant", mapView.AddOverlay(pPoint, pHydrantSymbol));
				    }
				    if (bIsPressure)
				    {
					    if (!m_pSWMMLinkages.ContainsKey(sAssetID + "_Pressure")) m_pSWMMLinkages.Add(sAssetID + "_Pressure", mapView.AddOverlay(pPoint, pointsymbolref));
				    }
			    pAssetFtr = null;
			    sAssetID = null;
			    pJunction = null;
			    pPoint = null;


		    }
		    // Zooms only when at least one point was drawn, since the bounds are otherwise unset.
		    if (!bFirstAsset & bZoom)
		    {
			    Envelope pEnvelope = EnvelopeBuilderEx.CreateEnvelope(rMinX, rMinY, rMaxX, rMaxY,
				    null);
			    ZoomTo(pEnvelope);
			    pEnvelope = null;
		    }


		    pointsymbolref = null;
		    redpointsymbol = null;
		    pointlinesymbol = null;
		    pHydrantSymbol = null;
	    }
	    catch (Exception ex)
	    {
	    }
    }
    
    /// <summary>
    /// Draws a dashed line between each conduit's inlet node and its to-node, plus a marker at the
    /// feature's midpoint. A conduit is skipped unless both nodes resolve in pNodeDict.
    /// </summary>
    private async Task SetConduitMappingHelper(RowCursor pAssetCursor, int nAssetIDFld, Dictionary<string, Conduit> pConduitDict, Dictionary<string, Node> pNodeDict, MapView mapView)
    {
	    try
	    {
		    CIMSymbolReference highlightSymbol = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.RedRGB, 1, SimpleLineStyle.Dash).MakeSymbolReference();
		    var lightblue = ArcGIS.Desktop.Mapping.ColorFactory.Instance.CreateRGBColor(135, 206, 250, 100);
		    CIMCharacterMarker lightbluemarker = SymbolFactory.Instance.ConstructMarker(87, "ESRI Surveyor", "Regular", 12,
			    lightblue) as CIMCharacterMarker;
		    CIMPolygonSymbol pointlinesymbol = lightbluemarker.Symbol;
		    pointlinesymbol.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(lightblue, 0.5, SimpleLineStyle.Solid);
		    CIMSymbolReference pointsymbolref = SymbolFactory.Instance.ConstructPointSymbol(lightbluemarker).MakeSymbolReference();
		    while (pAssetCursor.MoveNext())
		    {
			    Feature pAssetFtr = (Feature)pAssetCursor.Current;
			    string sAssetID = ((Row)pAssetFtr)[nAssetIDFld].DBObj2Str();
			    if (string.IsNullOrEmpty(sAssetID))
			    {
				    continue;
			    }

			    if (m_pSWMMLinkages.ContainsKey(sAssetID))
			    {
				    continue;
			    }
                
			    if (!pConduitDict.ContainsKey(sAssetID))
			    {
				    continue;
			    }
                
			    Conduit pConduit = pConduitDict[sAssetID];
			    if (pConduit == null)
			    {
				    continue;
			    }

			    if (pConduit.Inlet == null)
			    {
				    continue;
			    }

			    string sToNodeID = pConduit.ToNodeId;
			    if (string.IsNullOrEmpty(sToNodeID) || !pNodeDict.ContainsKey(sToNodeID)) {
				    continue;
			    }
			    string sFromNodeID = pConduit.Inlet.Node;
			    if (string.IsNullOrEmpty(sFromNodeID) || !pNodeDict.ContainsKey(sFromNodeID))
			    {
				    continue;
			    }

			    MapPoint pToPoint = MapPointBuilderEx.CreateMapPoint(pNodeDict[sToNodeID].Point.X, pNodeDict[sToNodeID].Point.Y, null);
			    if (pToPoint == null)
			    {
				    continue;
			    }

			    MapPoint pFromPoint = MapPointBuilderEx.CreateMapPoint(pNodeDict[sFromNodeID].Point.X, pNodeDict[sFromNodeID].Point.Y, null);
			    if (pFromPoint == null)
			    {
				    continue;
			    }

			    List<MapPoint> pMapPointList = new List<MapPoint>();
			    pMapPointList.Add(pToPoint);
			    pMapPointList.Add(pFromPoint);
			    
			    var pNewLine = PolylineBuilderEx.CreatePolyline(pMapPointList);

			    // The line is registered before the midpoint checks, so a conduit with no usable
			    // geometry still gets its line but no inlet marker.
			    m_pSWMMLinkages.Add(sAssetID, mapView.AddOverlay(pNewLine, highlightSymbol));
			    
			    Geometry pGeometry = pAssetFtr.GetShape();
			    if (pGeometry == null||pGeometry.IsEmpty)
			    {
				    continue;
			    }

			    // The shape is cast to Polyline; a non-line geometry throws, and the outer catch
			    // ends the loop for all remaining conduits.
			    MapPoint pMidPoint = GISTools.GetMidPoint((Polyline)pGeometry);
			    if (pMidPoint == null)
			    {
				    continue;
			    }
			    
			    // Add, not a guarded add: an existing "_Inlet" key throws, and the outer catch
			    // stops the whole loop.
			    m_pSWMMLinkages.Add(sAssetID+"_Inlet", mapView.AddOverlay(pMidPoint, pointsymbolref));
			    pAssetFtr = null;
			    sAssetID = null;
			    pConduit = null;
			    sToNodeID = null;
			    sFromNodeID = null;
			    pToPoint = null;
			    pFromPoint = null;
			    pMapPointList = null;
			    pNewLine = null;
			    pGeometry = null;
			    pMidPoint = null;
		    }
	    

		    highlightSymbol = null;
		    lightblue = null;
		    lightbluemarker = null;
		    pointlinesymbol = null;
		    pointsymbolref = null;
	    }
	    catch (Exception ex)
	    {
	    }
    }
    
    /// <summary>
    /// async void: exceptions here are not observed by the caller. The report needs a positive
    /// fire-flow demand and a nonzero residual pressure; each failed check shows a warning or
    /// returns quietly.
    /// </summary>
    public static async void OpenFireflowOnepageReport(FireflowRecord pRecord, FireflowOption pFFOption, Form pParent)
	{
		AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
		if (pRegInfo == null)
		{
			return;
		}

		string sAssetID = pRecord.AssetId;
		if (string.IsNullOrEmpty(sAssetID))
		{
			return;
		}

		// Created on demand so the AutoZoom check below can read it.
		if (pRegInfo.OnePageInfo == null) pRegInfo.OnePageInfo = new OnePageInfo();
		if (pRecord.FireflowDemand <= 0)
		{
			ServiceModule.ShowMsg("Fire flow demand is empty.", MessageCategory.Warning);
			return;
		}

		if (pRecord.ResPress == 0)
		{
			ServiceModule.ShowMsg("Residual pressure is empty.", MessageCategory.Warning);
			return;
		}
		string sPrjLoc = ProjectService.GetInstance().GetProjectLocation();
		if (!Directory.Exists(sPrjLoc)) return;
		// The map is zoomed to the asset before export so the image shows it.
		if (pRegInfo.OnePageInfo.AutoZoom) await DocWinProperty.Instance.ReadAssetData(0, sAssetID, true, true);
		// A fixed file name in the project folder, so each report overwrites the previous map
		// image.
		string sImageFile = Path.Combine(sPrjLoc, "Map.png");
		// Exported at 730 by 850, and the report is not opened if the export fails.
		if (!await MappingTool.ExportActiveMapToPNGAsync(sImageFile, false, 730, 850))
		{
			ServiceModule.ShowMsg("Could not create map image.", MessageCategory.Warning);
			return;
		}
		frmSummaryReport frm = new frmSummaryReport();
		frm.m_sAssetID = sAssetID;
		frm.m_pDataSource = pRecord;
		frm.m_rValue = pFFOption.MinPressure;
		// The dialog is shown only when Init succeeds; otherwise it returns without a message.
		if (frm.Init(SummaryReportType.Fireflow))
		{
			frm.ShowDialog(pParent);
		}
	}
}
