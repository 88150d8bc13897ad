/*
 * Shows temporary highlight graphics on the active map, opens the module's dialogs, changes object
 * properties by reflection, and builds or refreshes a color-coded asset layer. Every drawing
 * method shares the static m_pGraphics list: it calls ClearGraphics, makes a new list, then fills
 * it with overlay handles from inside QueuedTask.Run, so only the latest drawing stays tracked.
 * CreateAssetMapDisplay exports asset data to a geodatabase named after the project key and adds a
 * layer under an "Asset Display" group. It then picks a renderer from the display's data type and
 * field. RefreshAssetColorMap calls it again without rebuilding the renderer, but only while
 * HasAssetMapDisplayLayer finds that layer visible. GetCalculateFieldInfo collects an operation
 * and value from a dialog in the form that CalculateRecord applies.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using Microsoft.Win32;
using Prism.Ioc;
using Prism.Modularity;
using CyneTra.AssetModule.Analysis;
using CyneTra.AssetModule.API;
using CyneTra.AssetModule.Report;
using CyneTra.AssetModule.SWMM;
using CyneTra.AssetModule.Telemetry;
using CyneTra.AssetModule.TimeVariant;
using CyneTra.Application;
using CyneTra.Calculator;
using CyneTra.Core.Asset;
using CyneTra.Core.Barcode;
using CyneTra.Core.Risk;
using CyneTra.Core.Calibration;
using CyneTra.Core.Common;
using CyneTra.Core.Demand;
using CyneTra.Core.FireflowAnalysis;
using CyneTra.Core.ImportExport;
using CyneTra.Core.Info;
using CyneTra.Core.Inspection;
using CyneTra.Core.LCA;
using CyneTra.Core.PortalService;
using CyneTra.Core.RehabPlan;
using CyneTra.Core.RUL;
using CyneTra.Core.SWMM;
using CyneTra.Core.TimeVariant;
using CyneTra.Core.TwoD;
using CyneTra.Core.ValveIsolation;
using CyneTra.Core.Water;
using CyneTra.Core.Wastewater;
using CyneTra.Editor;
using CyneTra.Scenario;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;
using CyneTra.Core.Capacity;
using CyneTra.Core.PreventiveM;
using CyneTra.AssetModule.Capacity;
using CyneTra.Core.Rainfall;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        /// <summary>
        /// Draws nSize red concentric rings around (rX, rY), where ring i (zero-based) has radius
        /// rSymSize*(i+1). For example, rSize 3.4 and rSymSize 10 round to 3 rings with radii 10,
        /// 20 and 30 in map units.
        /// </summary>
        public static async Task DrawEpicenter(double rX, double rY, double rSize, double rSymSize)
        {
            MapView pMapView = MapView.Active;
            // With no active map view, the method returns before clearing, so any graphics already
            // shown stay on the map.
            if (pMapView == null) return;

            // Earlier overlays are cleared before the shared list is replaced, so the new list
            // tracks only this call's rings.
            ClearGraphics();

            m_pGraphics = new List<System.IDisposable> { };

            int nSize = (int)Math.Round(rSize);
            // Rounding can give zero or less, and at least one ring is always drawn. For example,
            // rSize 0.3 rounds to 0 and becomes 1.
            if (nSize <= 0) nSize = 1;

            // Symbol construction and AddOverlay run on the ArcGIS Pro main CIM thread through
            // QueuedTask.Run, which these SDK calls need.
            await QueuedTask.Run(async () =>
            {
                ArcGIS.Core.CIM.CIMSymbolReference pSymRef = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructLineSymbol(ArcGIS.Desktop.Mapping.ColorFactory.Instance.RedRGB,
                 1.0, SimpleLineStyle.Solid).MakeSymbolReference(); // Red

                ArcGIS.Core.Geometry.Coordinate2D centerPtCoord = new ArcGIS.Core.Geometry.Coordinate2D(rX, rY);
                for (int i = 0; i < nSize; i++)
                {
                    // Each circle is built as an elliptic arc and wrapped in a polyline so the
                    // line symbol draws it as an outline with no fill.
                    EllipticArcSegment pCircle = EllipticArcBuilderEx.CreateCircle(centerPtCoord, rSymSize * (i+1), ArcOrientation.ArcClockwise, null);
                    Polyline circle_poly = PolylineBuilderEx.CreatePolyline(pCircle, null);
                    // AddOverlay returns an IDisposable handle, and keeping it in m_pGraphics lets
                    // the overlay be removed later.
                    m_pGraphics.Add(pMapView.AddOverlay(circle_poly, pSymRef));
                }
            });
        }

        /// <summary>
        /// Replaces the current overlays with one geometry drawn with the default line symbol,
        /// recolored red.
        /// </summary>
        public static async Task DrawLine(Geometry pGeometry)
        {
            MapView pMapView = MapView.Active;
            if (pMapView == null) return;

            ClearGraphics();

            m_pGraphics = new List<System.IDisposable> { };
            await QueuedTask.Run(async () =>
            {
                ArcGIS.Core.CIM.CIMLineSymbol pSym = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.DefaultLineSymbol;
                pSym.SetColor(ArcGIS.Desktop.Mapping.ColorFactory.Instance.RedRGB); // Red
                m_pGraphics.Add(ArcGIS.Desktop.Mapping.MappingExtensions.AddOverlay(pMapView, pGeometry, pSym.MakeSymbolReference()));
            });
        }

        /// <summary>
        /// Draws each point as its own overlay, all sharing one 8-point circle marker in RGB
        /// (255,160,122) at alpha 100. An empty list still clears the earlier graphics but draws
        /// nothing.
        /// </summary>
        public static async Task DrawPoints(List<MapPoint> pList)
        {
            MapView pMapView = MapView.Active;
            if (pMapView == null) return;

            ClearGraphics();

            m_pGraphics = new List<System.IDisposable> { };
            await QueuedTask.Run(async () =>
            {
                ArcGIS.Core.CIM.CIMSymbolReference pSymRef = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructPointSymbol(ArcGIS.Desktop.Mapping.ColorFactory.Instance.CreateRGBColor(255d, 160d, 122d, 100),
                8, SimpleMarkerStyle.Circle).MakeSymbolReference();

                foreach (MapPoint pPoint in pList)
                {
                    m_pGraphics.Add(ArcGIS.Desktop.Mapping.MappingExtensions.AddOverlay(pMapView, pPoint, pSymRef));
                }
            });
        }

        /// <summary>
        /// Draws every polyline in red with the default line symbol, creating a separate symbol
        /// reference from the same symbol for each overlay.
        /// </summary>
        public static async Task DrawLines(List<Polyline> pList)
        {
            MapView pMapView = MapView.Active;
            if (pMapView == null) return;

            ClearGraphics();

            m_pGraphics = new List<System.IDisposable> { };
            await QueuedTask.Run(async () =>
            {
                ArcGIS.Core.CIM.CIMLineSymbol pSym = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.DefaultLineSymbol;
                pSym.SetColor(ArcGIS.Desktop.Mapping.ColorFactory.Instance.RedRGB);

                foreach (Polyline pLine in pList)
                {
                    m_pGraphics.Add(ArcGIS.Desktop.Mapping.MappingExtensions.AddOverlay(pMapView, pLine, pSym.MakeSymbolReference()));
                }
            });
        }

        /// <summary>
        /// Draws a polygon with no fill, because SetColor(null) removes it, and with a dark red
        /// outline at alpha 100, so features underneath stay visible.
        /// </summary>
        public static async Task DrawPlygon(Geometry pGeometry)
        {
            MapView pMapView = MapView.Active;
            if (pMapView == null) return;

            ClearGraphics();

            m_pGraphics = new List<System.IDisposable> { };
            await QueuedTask.Run(async () =>
            {
                ArcGIS.Core.CIM.CIMPolygonSymbol pSym = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.DefaultPolygonSymbol;
                pSym.SetColor(null);

                pSym.SetOutlineColor(ArcGIS.Desktop.Mapping.ColorFactory.Instance.CreateRGBColor(139, 0, 0, 100));

                m_pGraphics.Add(ArcGIS.Desktop.Mapping.MappingExtensions.AddOverlay(pMapView, pGeometry, pSym.MakeSymbolReference()));
            });
        }

        /// <summary>
        /// Highlights the area described by pPoundInfo. Its pipes are drawn red, either whole or as
        /// the part split at a reference junction. Then a hull around pipe midpoints and 5-unit
        /// buffers around its junctions are merged into one outlined polygon.
        /// </summary>
        public static async Task DrawPoundArea(PoundInfo pPoundInfo, Dictionary<string, CyneTra.Core.Water.Pipe> pPipeDict, Dictionary<string, CyneTra.Core.Water.Junction> pJntDict)
        {
            // With no pipe IDs, this returns before ClearGraphics, so whatever was drawn before
            // stays on the map.
            if (pPoundInfo.PipeIDs == null || pPoundInfo.PipeIDs.Count < 1) return;

            MapView pMapView = MapView.Active;
            if (pMapView == null) return;

            ClearGraphics();

            m_pGraphics = new List<System.IDisposable> { };
            await QueuedTask.Run(async () =>
            {
                ArcGIS.Core.CIM.CIMPolygonSymbol pPolygonSym = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.DefaultPolygonSymbol;
                pPolygonSym.SetColor(null);
                pPolygonSym.SetOutlineColor(ArcGIS.Desktop.Mapping.ColorFactory.Instance.CreateRGBColor(139, 0, 0, 100));

                ArcGIS.Core.CIM.CIMLineSymbol pLineSym = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.DefaultLineSymbol;
                pLineSym.SetColor(ArcGIS.Desktop.Mapping.ColorFactory.Instance.RedRGB);

                List<MapPoint> pPointList = new List<MapPoint> { };

                foreach (string sID in pPoundInfo.PipeIDs)
                {
                    // Each ID is expected to contain LogFileService.ID_DELIMITER_CHAR, and the
                    // second delimiter-separated token is used as the dictionary key.
                    string sToken = sID.Split(LogFileService.ID_DELIMITER_CHAR)[1];
                    // Pipes whose key fails the NotEmpty check are skipped entirely, so they add
                    // no line and no midpoint.
                    if (!pPipeDict.NotEmpty(sToken)) continue;
                    CyneTra.Core.Water.Pipe pPipe = pPipeDict[sToken];

                    // An empty reference junction means the whole pipe geometry is drawn;
                    // otherwise only the split piece is drawn.
                    string sRefJnt = pPoundInfo.GetRefJunction(sID);
                    if (string.IsNullOrEmpty(sRefJnt))
                    {
                        m_pGraphics.Add(ArcGIS.Desktop.Mapping.MappingExtensions.AddOverlay(pMapView, pPipe.FeatureInfo.Geometry, pLineSym.MakeSymbolReference()));
                    }
                    else
                    {
                        MapPoint pNullPt = null;
                        // When the reference junction is not found in pJntDict, a null point is
                        // passed to the split.
                        if (pJntDict.NotEmpty(sRefJnt)) pNullPt = pJntDict[sRefJnt].FeatureInfo.Geometry as MapPoint;
                        Polyline pLine1 = GeoProcessingTool.PolylineSplitFromPoint((Polyline)pPipe.FeatureInfo.Geometry, pNullPt, out pLine1, out pNullPt);
                        // Only a non-null split result is drawn, so a failed split leaves this
                        // pipe without a line overlay.
                        if (pLine1 != null) m_pGraphics.Add(ArcGIS.Desktop.Mapping.MappingExtensions.AddOverlay(pMapView, pLine1, pLineSym.MakeSymbolReference()));
                    }

                    // A pipe adds its midpoint to the hull input only when its reference junction
                    // equals its from or its to junction ID.
                    if (sRefJnt == pPipe.FromJunctionID)
                    {
                        pPointList.Add(GeoProcessingTool.PolylineGetMidpoint(pPipe.FeatureInfo.Geometry as Polyline));
                    }
                    else if (sRefJnt == pPipe.ToJunctionID)
                    {
                        pPointList.Add(GeoProcessingTool.PolylineGetMidpoint(pPipe.FeatureInfo.Geometry as Polyline));
                    }
                }

                List<Polygon> pPolygonList = new List<Polygon> { };

                if (pPointList.Count > 0)
                {
                    // The midpoints are gathered into one multipoint so a single convex hull can
                    // enclose all of them.
                    MultipointBuilderEx pMtPointBuilder = new MultipointBuilderEx();
                    foreach (MapPoint pPoint in pPointList)
                    {
                        pMtPointBuilder.AddPoint(pPoint);
                    }

                    Geometry pConvexHull = GeometryEngine.Instance.ConvexHull(pMtPointBuilder.ToGeometry());

                    // Only two hull results are used: a polygon, or a multipoint holding exactly
                    // one point. Any other hull shape adds nothing to the polygon list.
                    if (pConvexHull is Polygon)
                    {
                        pPolygonList.Add((Polygon)pConvexHull);
                    }
                    else if (pConvexHull is ArcGIS.Core.Geometry.Multipoint)
                    {
                        ArcGIS.Core.Geometry.Multipoint pMtPoints = (ArcGIS.Core.Geometry.Multipoint)pConvexHull;
                        ReadOnlyPointCollection pPoint = pMtPoints.Points;
                        if (pPoint.Count == 1)
                        {
                            // A single midpoint has no area, so it is replaced by a buffer of 5
                            // units in its spatial reference to give a visible shape.
                            Geometry pBufferGeom = GeometryEngine.Instance.Buffer(pPoint[0], 5);
                            if (pBufferGeom != null)
                            {
                                if (pPolygonList == null) pPolygonList = new List<Polygon>();
                                pPolygonList.Add((Polygon)pBufferGeom);
                            }
                        }
                    }
                }

                // Every junction ID in the pound is resolved with the same second-token rule, and
                // each junction found adds a 5-unit buffer around its geometry.
                foreach (string sID in pPoundInfo.JuntionIDs)
                {
                    string sToken = sID.Split(LogFileService.ID_DELIMITER_CHAR)[1];
                    if (!pJntDict.NotEmpty(sToken)) continue;
                    CyneTra.Core.Water.Junction pJunction = pJntDict[sToken];

                    Geometry pBufferGeom = GeometryEngine.Instance.Buffer(pJunction.FeatureInfo.Geometry, 5);
                    if (pBufferGeom != null)
                    {
                        if (pPolygonList == null) pPolygonList = new List<Polygon>();
                        pPolygonList.Add((Polygon)pBufferGeom);
                    }
                }

                if (pPolygonList.Count > 0)
                {
                    // Union merges the hull and all buffers into one geometry, so overlapping
                    // pieces draw as a single outline with the unfilled polygon symbol.
                    Geometry pUnionGeom = GeometryEngine.Instance.Union(pPolygonList);
                    if (pUnionGeom != null)
                    {
                        m_pGraphics.Add(ArcGIS.Desktop.Mapping.MappingExtensions.AddOverlay(pMapView, pUnionGeom, pPolygonSym.MakeSymbolReference()));
                    }
                }
            });
        }

        /// <summary>
        /// Like the other launchers, it shows the dialog modally only when Init returns true.
        /// </summary>
        public static void PackageProject()
        {
            frmPackageProject frm = new frmPackageProject();
            if (frm.Init())
            {
                frm.ShowDialog();
            }
        }

        public static void ProjectLog()
        {
            // A null log list is treated as an empty log, and a message box is shown instead of
            // the report form.
            List<LogItemInfo> pLogList = AssetService.GetInstance().ReadLogFile();
            if (pLogList == null)
            {
                MessageBox.Show("Project log is empty.", "Project Log");
            }
            else
            {
                frmLogReport frm = new frmLogReport();
                if (frm.Init(pLogList))
                {
                    frm.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Opens the telemetry manager with every data source returned by AssetService, using
        /// TelemetryDataTarget.HGL as the target.
        /// </summary>
        public static void LuanchCalibrationManager()
        {
            List<TelemetryDataSourceInfo> pDatasources = AssetService.GetInstance().GetTelemetryDatasources();

            frmTelemetryManager frm = new frmTelemetryManager();
            if (frm.Init(pDatasources, TelemetryDataTarget.HGL))
            {
                frm.ShowDialog();
            }
        }

        public static void LuanchPressureZoneAnalysis()
        {
            PZAInfo pPZAInfo = AssetService.GetInstance().GetPZAInfo();
            // With no PZAInfo available, the method returns silently without opening anything.
            if (pPZAInfo == null) return;

            frmPressureZoneAnalysis frm = new frmPressureZoneAnalysis();
            if (frm.Init(pPZAInfo))
            {
                frm.ShowDialog();
            }
        }

        public static async void ChangeID()
        { 
            // Asset IDs can be changed only in a native digital twin geodatabase; otherwise a
            // warning is shown and no dialog opens.
            if (!await GISTools.IsNativeDigitalTwinAsync())
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.Warning);
                return;
            }

            frmChangeAssetID frm = new frmChangeAssetID();
            if (frm.Init())
            {
                frm.ShowDialog();
            }
        }
        
        public static async void VerifyPumpValveDirections(bool bFix)
        {
            if (!await GISTools.IsNativeDigitalTwinAsync())
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.Warning);
                return;
            }

            frmPumpValveDirection pPumpValveDir = new frmPumpValveDirection();
            // bFix is passed to InitAsync, and the dialog opens only when initialization succeeds.
            if (await pPumpValveDir.InitAsync(bFix))
            {
                pPumpValveDir.ShowDialog();
            }
        }

        public static async void ConvertAssetType(bool bIsNode)
        {
            // Nodes are checked for a selection by GISID_OID and links by FromTo_OID, and with
            // nothing selected a warning is shown instead of the dialog.
            bool bHasSelection = await HasSelectionAsync(bIsNode ? AssetIDType.GISID_OID : AssetIDType.FromTo_OID);
            if (!bHasSelection)
            {
                ServiceModule.ShowMsg("No assets have been selected.", MessageCategory.Warning);
                return;
            }

            frmChangeAssetType frm = new frmChangeAssetType();
            if (frm.Init(bIsNode))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Reads the property named sPropName from p by reflection, applies the operation with
        /// CalculateValue, and writes the result back. sPropName must name a public property of p's
        /// runtime type, because prop is used without a null check.
        /// </summary>
        public static void CalculateRecord(Object p, CalculateFieldInfo pCalculateFieldInfo, string sPropName)
        {
            PropertyInfo prop = p.GetType().GetProperty(sPropName);

            // Non-numeric fields skip all arithmetic and receive CalculateValue unchanged.
            if (pCalculateFieldInfo.IsNumaric)
            {
                if (pCalculateFieldInfo.IsDouble)
                {
                    double rValue = 0;
                    // A null current value counts as 0. For example, a null property with Add 5
                    // becomes 5.
                    if (prop.GetValue(p, null) != null) rValue = Convert.ToDouble(prop.GetValue(p, null));
                    switch (pCalculateFieldInfo.FieldOperation)
                    {
                        case CalculateFieldOperation.Add:
                            rValue += Convert.ToDouble(pCalculateFieldInfo.CalculateValue);
                            break;
                        case CalculateFieldOperation.Subtract:
                            rValue -= Convert.ToDouble(pCalculateFieldInfo.CalculateValue);
                            break;
                        case CalculateFieldOperation.Multiply:
                            rValue *= Convert.ToDouble(pCalculateFieldInfo.CalculateValue);
                            break;
                        // Scale divides the current value. For example, 12 with CalculateValue 4
                        // becomes 3.
                        case CalculateFieldOperation.Scale:
                            rValue /= Convert.ToDouble(pCalculateFieldInfo.CalculateValue);
                            break;
                    }

                    // Unspecified matches no case in the switch, so CalculateValue is assigned
                    // directly, without the rounding below.
                    if (pCalculateFieldInfo.FieldOperation == CalculateFieldOperation.Unspecified)
                    {
                        prop.SetValue(p, pCalculateFieldInfo.CalculateValue, null);
                    }
                    else
                    {
                        // Rounding to 6 decimals removes binary noise. For example, 0.1 + 0.2
                        // gives 0.30000000000000004 and is stored as 0.3.
                        rValue = Math.Round(rValue, 6);
                        prop.SetValue(p, rValue, null);
                    }
                }
                else
                {
                    float fValue = 0;
                    if (prop.GetValue(p, null) != null) fValue = Convert.ToSingle(prop.GetValue(p, null));
                    switch (pCalculateFieldInfo.FieldOperation)
                    {
                        case CalculateFieldOperation.Add:
                            // A direct (float) cast of an object is an unboxing conversion, so in
                            // this branch CalculateValue must hold a boxed float. A boxed int or
                            // double would throw InvalidCastException.
                            fValue += (float)pCalculateFieldInfo.CalculateValue;
                            break;
                        case CalculateFieldOperation.Subtract:
                            fValue -= (float)pCalculateFieldInfo.CalculateValue;
                            break;
                        case CalculateFieldOperation.Multiply:
                            fValue *= (float)pCalculateFieldInfo.CalculateValue;
                            break;
                        case CalculateFieldOperation.Scale:
                            fValue /= (float)pCalculateFieldInfo.CalculateValue;
                            break;
                    }

                    if (pCalculateFieldInfo.FieldOperation == CalculateFieldOperation.Unspecified)
                    {
                        prop.SetValue(p, (float)pCalculateFieldInfo.CalculateValue, null);
                    }
                    else
                    {
                        // Float results are rounded to 4 decimals. For example, 1.23456 is stored
                        // as 1.2346.
                        fValue = (float)Math.Round(fValue, 4);
                        prop.SetValue(p, fValue, null);
                    }
                }
            }
            else
            {
                prop.SetValue(p, pCalculateFieldInfo.CalculateValue, null);
            }
        }

        public static void LuanchAssetMapDisplay()
        {
            // Without an AssetService instance, the asset map dialog is not opened.
            if (AssetService.GetInstance() == null) return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;

            frmCreateAssetMap frm = new frmCreateAssetMap();
            if (frm.Init())
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Builds the display layer name from the active asset type name plus the DataType enum
        /// name, mapping an empty name or "Conduit" to "Pipe". For example, Pipe with RiskScore
        /// gives "PipeRiskScore". It returns true only when that feature layer exists and is
        /// visible. This naming must match CreateAssetMapDisplay.
        /// </summary>
        static bool HasAssetMapDisplayLayer() 
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;
            AssetMapDisplayInfo pDisplayInfo = pRegInfo.AssetMapDisplayInfo;
            if (pDisplayInfo == null) return false;

            int nActiveType = pRegInfo.GetActiveAssetType();
            string sActiveTypeName = pRegInfo.GetAssetTypeName(nActiveType);
            if (string.IsNullOrEmpty(sActiveTypeName) || sActiveTypeName == "Conduit") sActiveTypeName = "Pipe";
            string sLayerName = sActiveTypeName + pDisplayInfo.DataType.ToString();

            var pLayer = LayerWrapper.GetFeatureLayer(sLayerName);
            if (pLayer != null && pLayer.IsVisible)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Hides the "Asset Display" group layer and leaves its layers in the map. The visibility
        /// change is queued and not awaited, so the method returns before it takes effect.
        /// </summary>
        public static void HideAssetMapDisplay() 
        {
            Map pMap = null;
            if (MapView.Active != null) pMap = MapView.Active.Map;
            if (pMap == null) return;
            GroupLayer pDisplayGroupLayer = pMap.FindLayers("Asset Display", true).OfType<GroupLayer>().FirstOrDefault();
            if (pDisplayGroupLayer != null)
            {
                QueuedTask.Run(() =>
                {
                    pDisplayGroupLayer.SetVisibility(false);
                });
            }
        }

        public static void HidePressureZoneDisplay()
        {
            Map pMap = null;
            if (MapView.Active != null) pMap = MapView.Active.Map;
            if (pMap == null) return;
            // Only the first feature layer named "Pressure Zones", searched recursively, is
            // hidden.
            var pDisplayGroupLayer = pMap.FindLayers("Pressure Zones", true).OfType<FeatureLayer>().FirstOrDefault();
            if (pDisplayGroupLayer != null)
            {
                QueuedTask.Run(() =>
                {
                    pDisplayGroupLayer.SetVisibility(false);
                });
            }
        }

        public static void HideMeterDisplay()
        {
            Map pMap = null;
            if (MapView.Active != null) pMap = MapView.Active.Map;
            if (pMap == null) return;
            FeatureLayer pLayer = pMap.FindLayers("MeterDisplay", true).OfType<FeatureLayer>().FirstOrDefault();
            if (pLayer != null)
            {
                QueuedTask.Run(() =>
                {
                    // The meter layer is turned off only when it is visible at the time the queued
                    // task runs.
                    if (pLayer.IsVisible) pLayer.SetVisibility(false);
                });
            }
        }

        /// <summary>
        /// Re-exports the data for the current display settings and widens the existing renderer
        /// instead of rebuilding it. This happens only when a display has been defined and its
        /// layer is visible.
        /// </summary>
        public static async void RefreshAssetColorMap()
        {
            if (MapView.Active == null) return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            AssetMapDisplayInfo pMapDisplayInfo = pRegInfo.AssetMapDisplayInfo;
            if (pMapDisplayInfo == null)
            {
                return;
            }

            // Without a visible display layer there is nothing to refresh, so no export happens.
            if (!HasAssetMapDisplayLayer()) return;
            Cursor.Current = Cursors.WaitCursor;
            await CreateAssetMapDisplay(pMapDisplayInfo, false);
            MapView.Active.RedrawAsync(true);
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Exports asset data for one data type into the project's asset geodatabase, then shows it
        /// through a layer under the "Asset Display" group. When bCreateRender is false, only the
        /// existing layer's render range is enlarged.
        /// </summary>
        public static async Task CreateAssetMapDisplay(AssetMapDisplayInfo pMapDisplayInfo, bool bCreateRender = true)
        {
            if (pMapDisplayInfo == null) return;

            Map pMap = null;
            if (MapView.Active != null) pMap = MapView.Active.Map;
            if (pMap == null) return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            ArcGIS.Core.Geometry.SpatialReference pSpatialRef = pMap.SpatialReference;

            try
            {
                string sPath = ProjectService.GetInstance().GetProjectKey();
                if (string.IsNullOrEmpty(sPath)) return;
                // The geodatabase path is the project key with "_Asset.gdb" appended, and a
                // missing key stops the method before anything is created.
                sPath += "_Asset.gdb";

                bool bFailPredict = false;
                bool bRisk = false, bLCCA = false, bRehab = false, bInspection = false, bRUL = false;
                RiskInfo pRiskInfo = null;

                // Each listed DataType sets one export flag; other values leave all flags false.
                // Only RiskScore loads a RiskInfo, which is then passed to geodatabase creation.
                switch (pMapDisplayInfo.DataType)
                {
                    case AssetDataType.RiskScore:
                        bRisk = true;
                        pRiskInfo = AssetService.GetInstance().GetRiskInfo();
                        break;
                    case AssetDataType.Failure:
                        bFailPredict = true;
                        break;
                    case AssetDataType.LCCA:
                        bLCCA = true;
                        break;
                    case AssetDataType.RehabPlan:
                        bRehab = true;
                        break;
                    case AssetDataType.Inspection:
                        bInspection = true;
                        break;
                    case AssetDataType.RUL:
                        bRUL = true;
                        break;
                }

                int nAssetType = pRegInfo.GetActiveAssetType();
                string sAssetTypeName = pRegInfo.GetAssetTypeName(nAssetType);
                // This naming rule matches HasAssetMapDisplayLayer, so the same layer is found by
                // both methods.
                if (string.IsNullOrEmpty(sAssetTypeName) || sAssetTypeName == "Conduit") sAssetTypeName = "Pipe";
                string sLayer = sAssetTypeName + pMapDisplayInfo.DataType.ToString();

                // When a risk display is rebuilt, the existing layer is removed from the map and
                // its feature class deleted, so the class does not already exist when the
                // geodatabase is created.
                if (bRisk && bCreateRender)
                {
                    FeatureLayer pLayer = pMap.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault(); // To remove risk pipe display
                    await QueuedTask.Run(() =>
                    {
                        if (pLayer != null) pMap.RemoveLayer(pLayer);
                    });
                    await GISTools.DeleteFeatureClassAsync(sPath, sLayer);
                }

                // A failure to create the geodatabase is reported and stops the method. A failed
                // export in the next step skips rendering without a message.
                if (!await GISTools.CreateExportGeodatabase(sPath, pSpatialRef, bFailPredict, bRisk, bLCCA, bRehab, bInspection, bRUL, false, pRiskInfo))
                {
                    ServiceModule.ShowMsg("Could not create the map display geodatabase.", MessageCategory.Warning);
                    return;
                }

                if (await GISTools.ExportToGeodatabase(sPath, bFailPredict, bRisk, bLCCA, bRehab, bInspection, bRUL, false))
                {
                    if (bCreateRender)
                    {
                        await QueuedTask.Run(async () =>
                        {
                            GroupLayer pGroupLayer = pMap.FindLayers("Asset Display", true).OfType<GroupLayer>().FirstOrDefault();
                            if (pGroupLayer == null)
                            {
                                // A missing group layer is created and moved to index 0, placing
                                // it at the top of the map's contents.
                                GroupLayerCreationParams groupCreateParams = new GroupLayerCreationParams { Name = "Asset Display" };
                                pGroupLayer = LayerFactory.Instance.CreateLayer<GroupLayer>(groupCreateParams, pMap); 
                                pMap.MoveLayer(pGroupLayer, 0);
                            }
                            else
                            {
                                // An existing group is made visible again, since
                                // HideAssetMapDisplay may have turned it off.
                                pGroupLayer.SetVisibility(true);
                            }

                            FeatureLayer pLayer = pMap.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();

                            if (pLayer == null)
                            {
                                // The new layer is loaded from the feature class at sPath\sLayer
                                // and added to the group, or to the map when no group exists.
                                Uri uri = new Uri(sPath + "\\" + sLayer);
                                pLayer = (FeatureLayer)LayerFactory.Instance.CreateLayer(uri, pGroupLayer != null ? (ILayerContainerEdit)pGroupLayer : (ILayerContainerEdit)pMap);
                                pLayer.SetName(sLayer);
                            }

                            // If the layer still cannot be obtained, a warning names it and
                            // rendering stops.
                            if (pLayer == null)
                            {
                                ServiceModule.ShowMsg("Could not find Layer '" + sLayer + "'.", MessageCategory.Warning);
                                return;
                            }

                            // Risk displays on RiskLevel use risk-level color coding, while
                            // LOFLevel and COFLevel get unique-value renderers.
                            if (pMapDisplayInfo.DataType == AssetDataType.RiskScore && pMapDisplayInfo.Field == "RiskLevel")
                            {
                                await ColorCodeRiskLevelAsync(pRegInfo.IsWater(), nAssetType, pLayer, "RiskLevel");
                            }
                            else if (pMapDisplayInfo.DataType == AssetDataType.RiskScore && (pMapDisplayInfo.Field == "LOFLevel" || pMapDisplayInfo.Field == "COFLevel"))
                            {
                                await MappingTool.UniqueValueRendererAsync(pLayer, pMapDisplayInfo.Field);
                            }
                            else if (pMapDisplayInfo.DataType == AssetDataType.Failure && pMapDisplayInfo.Field == "Prediction")
                            {
                                await ColorCodeFailurePrictionAsync(pRegInfo.IsWater(), nAssetType, pLayer, "Prediction");
                            }
                            else if (pMapDisplayInfo.DataType == AssetDataType.Failure && pMapDisplayInfo.Field == "Label")
                            {
                                await ColorCodeFailurePrictionAsync(pRegInfo.IsWater(), nAssetType, pLayer, "Label");
                            }
                            else if (pMapDisplayInfo.DataType == AssetDataType.RehabPlan && pMapDisplayInfo.Field == "Action")
                            {
                                await MappingTool.UniqueValueRendererAsync(pLayer, "Action");
                            }
                            else
                            {
                                // Every other combination uses graduated colors on GetDBField. A
                                // heat map is requested only when DisplayHeatMap is set and the
                                // active asset type is a node.
                                await MappingTool.CBRendererGraduatedColors(pLayer, pMapDisplayInfo.GetDBField(), pMapDisplayInfo.ShowLabel, "", pMapDisplayInfo.DisplayHeatMap && pRegInfo.IsNode(nAssetType, false));
                            }
                        });
                    }
                    else
                    {
                        // In refresh mode the layer and renderer are kept, and only the render
                        // range is enlarged for the refreshed field values.
                        await MappingTool.EnlargeRenderRange(sLayer, pMapDisplayInfo.GetDBField());
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception in the build is shown as a warning message and is not rethrown to
                // the caller.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
            }
        }

        public static CalculateFieldInfo GetCalculateFieldInfo()
        {
            // The defaults Multiply by 1 leave numeric values unchanged if the user accepts them
            // as they are.
            CalculateFieldInfo pCalculateFieldInfo = new CalculateFieldInfo()
            {
                FieldOperation = CalculateFieldOperation.Multiply,
                CalculateValue = 1
            };

            frmCalculateField frm = new frmCalculateField();

            // Returns null when the dialog fails to initialize or is closed without OK, so callers
            // must check for null before calling CalculateRecord.
            if (!frm.Init(pCalculateFieldInfo)) return null;
            frm.ShowDialog();
            if (!frm.m_bOK) return null;

            return pCalculateFieldInfo;
        }

        public static void CompareScenario()
        {
            // Water projects use the water scenario comparison and sewer projects use the SWMM
            // comparison, and each needs its own license check to pass first.
            if (IsWater())
            {
                if (!IsWaterLicenseEligible())
                {
                    ServiceModule.ShowMsg("This function requires an AquaTwin Water license.", MessageCategory.Warning);
                    return;
                }

                // The active scenario data is saved before the comparison form initializes.
                AssetService.GetInstance().SaveActiveScenarioData();

                frmScenarioComparison frm = new frmScenarioComparison();
                if (!frm.Init()) return;
                frm.ShowDialog();
            }
            else
            {
                if (!IsSewerLicenseEligible())
                {
                    ServiceModule.ShowMsg("This function requires an AquaTwin Sewer license.", MessageCategory.Warning);
                    return;
                }

                // The sewer branch also saves the active scenario data before opening its
                // comparison form.
                AssetService.GetInstance().SaveActiveScenarioData();

                frmSWMMScenarioComparison frm = new frmSWMMScenarioComparison();
                if (!frm.Init()) return;
                frm.ShowDialog();
            }
        }
    }
}
