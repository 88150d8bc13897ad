/*
 * Static helpers on the module draw temporary overlay graphics, open modal tool dialogs, apply one
 * field calculation to an object property, and build the color-coded asset display layer. The draw
 * methods share m_pGraphics: each calls ClearGraphics, replaces the list, and then fills it with
 * overlay handles inside QueuedTask.Run, where ArcGIS Pro map and symbol calls run.
 * CreateAssetMapDisplay exports the active asset type's data into a geodatabase named from the
 * project key and places its layer under an "Asset Display" group layer. It then picks a renderer
 * from the display's data type and field. RefreshAssetColorMap re-exports through the same method
 * without rebuilding the renderer, and the Hide methods only switch named layers off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Prism.Ioc;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Templates;
using ArcGIS.Desktop.Editing.Events;
using ArcGIS.Core.Data;
using System.Windows.Input;
using Prism.Modularity;
using NetTopologySuite.Geometries;
using NetTopologySuite.Index.Strtree;

using CyneTra.AssetModule.Report;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.Water;

using CyneTra.ArcGISNative;

using System.Windows.Forms;
using CyneTra.AssetModule.Telemetry;
using CyneTra.Core.Calibration;
using static ArcGIS.Desktop.Framework.FrameworkApplication;
using CyneTra.AssetModule.SWMM;
using CyneTra.Core.Rehab;


namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        /// <summary>
        /// Draws every point as its own overlay with one shared 8-point circle symbol. The
        /// IDisposable handles that AddOverlay returns are kept in m_pGraphics so the overlays can
        /// be removed later.
        /// </summary>
        public static async Task DrawPoints(List<MapPoint> pList)
        {
            MapView mapView = MapView.Active;
            // With no active view the method returns before ClearGraphics, so graphics already
            // drawn and m_pGraphics stay as they were.
            if (mapView is null) return;

            ClearGraphics();
            m_pGraphics = new List<IDisposable>();

            // Awaiting the queued task means the caller resumes only after every overlay has been
            // added.
            await QueuedTask.Run(async () =>
            {
                CIMSymbolReference pSymRef = SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.CreateRGBColor(255, 160, 122, 100), 8.0, SimpleMarkerStyle.Circle).MakeSymbolReference();
                foreach (MapPoint point in pList)
                {
                    m_pGraphics.Add(mapView.AddOverlay(point, pSymRef));
                }
            });
        }
        /// <summary>
        /// Draws each polyline as a separate overlay using the default line symbol recoloured red.
        /// A new symbol reference is built for each line from the same symbol.
        /// </summary>
        public static async Task DrawLines(List<Polyline> pList)
        {
            MapView mapView = MapView.Active;
            if (mapView is null) return;

            ClearGraphics();
            m_pGraphics = new List<IDisposable>();

            await QueuedTask.Run(async () =>
            {
                CIMLineSymbol pSym = SymbolFactory.Instance.DefaultLineSymbol;
                pSym.SetColor(ColorFactory.Instance.RedRGB);
                foreach (Polyline pLine in pList)
                {
                    m_pGraphics.Add(mapView.AddOverlay(pLine, pSym.MakeSymbolReference()));
                }
            });
        }
        /// <summary>
        /// Draws one geometry of any type as a single overlay. The symbol has no fill
        /// (SetColor(null)) and a dark red outline, so only the boundary shows.
        /// </summary>
        public static async Task DrawPlygon(ArcGIS.Core.Geometry.Geometry pGeometry)
        {
            MapView mapView = MapView.Active;
            if (mapView is null) return;

            ClearGraphics();
            m_pGraphics = new List<IDisposable>();

            await QueuedTask.Run(async () =>
            {
                CIMPolygonSymbol pSym = SymbolFactory.Instance.DefaultPolygonSymbol;
                pSym.SetColor(null);
                pSym.SetOutlineColor(ColorFactory.Instance.CreateRGBColor(139, 0, 0, 100));
                m_pGraphics.Add(mapView.AddOverlay(pGeometry, pSym.MakeSymbolReference()));
            });
        }

        /// <summary>
        /// Outlines the area covered by the pound's pipes. It gathers the from and to junction
        /// coordinates of each listed pipe, closes them into a ring, and simplifies the ring with
        /// NetTopologySuite. It then rebuilds the result as an ArcGIS polygon, draws it unfilled
        /// with a dark red outline, and zooms to it. Pipe IDs missing from pPipeDict and node IDs
        /// missing from pJntDict are skipped.
        /// </summary>
        public static async Task DrawPoundArea(PoundInfo pPoundInfo, Dictionary<string, Pipe> pPipeDict, Dictionary<string, Junction> pJntDict)
        {
            // A null or empty pipe list returns before any graphics are cleared.
            if (pPoundInfo.PipeIDs == null || pPoundInfo.PipeIDs.Count < 1) return;
            MapView mapView = MapView.Active;
            if (mapView is null) return;

            ClearGraphics();
            m_pGraphics = new List<IDisposable>();

            await QueuedTask.Run(async () =>
            {
                List<Coordinate> ptList = new List<Coordinate>();
                // Points are added in pipe order, one for each endpoint, so a junction shared by
                // two pipes appears twice. For example, pipes A→B and B→C give A, B, B, C.
                foreach (string PipeID in pPoundInfo.PipeIDs)
                {
                    if (!pPipeDict.ContainsKey(PipeID)) continue;
                    Pipe pPipe = pPipeDict[PipeID];

                    if (pJntDict.ContainsKey(pPipe.FromNodeId))
                    {
                        Junction pJnt = pJntDict[pPipe.FromNodeId];
                        Coordinate pt = new Coordinate(pJnt.X, pJnt.Y);
                        ptList.Add(pt);
                    }

                    if (pJntDict.ContainsKey(pPipe.ToNodeId))
                    {
                        Junction pJnt = pJntDict[pPipe.ToNodeId];
                        Coordinate pt = new Coordinate(pJnt.X, pJnt.Y);
                        ptList.Add(pt);
                    }
                }

                // A ring needs at least three points before it is closed. A single pipe gives at
                // most two points, so nothing is drawn and the earlier graphics have already been
                // cleared.
                if (ptList.Count < 3) return;
                // Repeating the first coordinate closes the ring, as LinearRing requires. The
                // three-point minimum therefore gives at least four ring coordinates.
                ptList.Add(ptList[0].Copy());
                Coordinate[] coordArray = ptList.ToArray();
                NetTopologySuite.Simplify.TopologyPreservingSimplifier tps = new NetTopologySuite.Simplify.TopologyPreservingSimplifier(new NetTopologySuite.Geometries.Polygon(new LinearRing(coordArray)));
                // The tolerance is in the units of the junction X/Y values. Vertices that lie
                // within 5 units of the simplified outline are dropped while the topology is kept
                // valid.
                tps.DistanceTolerance = 5;
                NetTopologySuite.Geometries.Polygon poly = (NetTopologySuite.Geometries.Polygon)tps.GetResultGeometry();
                Coordinate[] ptArray = poly.Coordinates;

                if (ptArray.Length < 3) return;
                List<Coordinate2D> ptList1 = new List<Coordinate2D>();
                // The loop stops one short of the end because the last coordinate repeats the
                // first. PolygonBuilderEx closes the ring itself.
                for (int i = 0; i < ptArray.Length - 1; i++)
                {
                    ptList1.Add(new Coordinate2D(ptArray[i].X, ptArray[i].Y));
                }
                // The polygon is built in the active map's spatial reference, so junction X/Y must
                // already be in that reference.
                SpatialReference space = mapView.Map.SpatialReference;
                ArcGIS.Core.Geometry.Polygon pPoly = PolygonBuilderEx.CreatePolygon(ptList1, space);
               
                CIMPolygonSymbol pSym = SymbolFactory.Instance.DefaultPolygonSymbol;
                pSym.SetColor(null);
                pSym.SetOutlineColor(ColorFactory.Instance.CreateRGBColor(139, 0, 0, 100));
                m_pGraphics.Add(mapView.AddOverlay(pPoly, pSym.MakeSymbolReference()));

                // The view animates to the polygon's extent over one second.
                mapView.ZoomTo(pPoly.Extent, new System.TimeSpan(0, 0, 1), false);
            });
        }

        /// <summary>
        /// Opens the package-project dialog only when its Init returns true. The other launchers
        /// below follow the same Init-then-ShowDialog pattern.
        /// </summary>
        public static void PackageProject()
        {
            frmPackageProject frmPackageProject = new frmPackageProject();
            if (frmPackageProject.Init())
            {
                frmPackageProject.ShowDialog();
            }
        }
        /// <summary>
        /// A null result from ReadLogFile is treated as an empty log and reported in a message box.
        /// A non-null but empty list is still passed to the report form.
        /// </summary>
        public static void ProjectLog()
        {
            List<LogItemInfo> pLogInfo = AssetService.GetInstance().ReadLogFile();
            if (pLogInfo == null)
            {
                MessageBox.Show("Project log is empty.", "Project Log");
                return;
            }
            frmLogReport frmLogReport = new frmLogReport();
            if (frmLogReport.Init(pLogInfo))
            {
                frmLogReport.ShowDialog();
            }
        }
        /// <summary>
        /// Passes every telemetry data source from the asset service to the telemetry manager, with
        /// Modeling as the data target. No null check is made here, so the form's Init decides
        /// whether to show.
        /// </summary>
        public static void LuanchCalibrationManager()
        {
            List<TelemetryDataSourceInfo> pTSList = AssetService.GetInstance().GetTelemetryDatasources();

            frmTelemetryManager pfrmManager = new frmTelemetryManager();
            if (pfrmManager.Init(pTSList, TelemetryDataTarget.Modeling))
            {
                pfrmManager.ShowDialog();
            }
        }

        /// <summary>
        /// Returns with no message when the service has no pressure zone analysis info.
        /// </summary>
        public static void LuanchPressureZoneAnalysis()
        {
            PZAInfo pPZAInfo = AssetService.GetInstance().GetPZAInfo();
            if (pPZAInfo is null) return;

            frmPressureZoneAnalysis frmPressureZoneAnalysis = new frmPressureZoneAnalysis();
            if (frmPressureZoneAnalysis.Init(pPZAInfo))
            {
                frmPressureZoneAnalysis.ShowDialog();
            }
        }
        /// <summary>
        /// This method is async void, so callers cannot await it or catch its exceptions. The
        /// dialog opens only after the asynchronous geodatabase check completes.
        /// </summary>
        public static async void ChangeID()
        {
            //check native dtwin
            if (!(await GISTools.IsNativeDigitalTwinAsync()))
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.");
                return;
            }

            frmChangeAssetID frmChangeID = new frmChangeAssetID();
            if (frmChangeID.Init())
            {
                frmChangeID.ShowDialog();
            }
        }
        /// <summary>
        /// Uses the same native digital twin check as ChangeID. bFix is passed to the form's
        /// asynchronous Init, and the dialog opens only when that returns true.
        /// </summary>
        public static async void VerifyPumpValveDirections(bool bFix)
        {
            //check native dtwin
            if (!(await GISTools.IsNativeDigitalTwinAsync()))
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.");
                return;
            }
            frmPumpValveDirection pfrmManager = new frmPumpValveDirection();
            if (await pfrmManager.InitAsync(bFix))
            {
                pfrmManager.ShowDialog();
            }
        }

        /// <summary>
        /// bIsNode chooses whether the selection check looks at node or link assets, and it is
        /// passed on to the conversion form. With nothing selected, a message is shown and no form
        /// is created.
        /// </summary>
        public static async void ConvertAssetType(bool bIsNode)
        {
            bool bHasSelection = await AssetModule.HasSelectionAsync(bIsNode ? AssetIDType.Node : AssetIDType.Link);
            if (!bHasSelection)
            {
                ServiceModule.ShowMsg("No assets have been selected.");
                return;
            }

            frmChangeAssetType frmConvert = new frmChangeAssetType();
            if (frmConvert.Init(bIsNode))
            {
                frmConvert.ShowDialog();
            }
        }

        /// <summary>
        /// Applies a field calculation to the property named sPropName on p, found by reflection on
        /// p's runtime type. sPropName must name a public property there. Numeric fields read the
        /// current value, treating null as 0, and apply Plus, Minus, Multiply or Divide with
        /// CalculateValue. Replace writes CalculateValue directly. Non-numeric fields always get
        /// CalculateValue assigned, whatever the operation.
        /// </summary>
        public static void CalculateRecord(object p, CalculateFieldInfo pCalculateFieldInfo, string sPropName)
        {
            PropertyInfo pi = p.GetType().GetProperty(sPropName);

            if (pCalculateFieldInfo.IsNumaric)
            {
                if (pCalculateFieldInfo.IsDouble)
                {
                    // The double branch rounds results to 6 decimals. For example, 12.3456789
                    // Multiply 2 gives 24.6913578, which is stored as 24.691358.
                    double dOldValue = 0;
                    if (pi.GetValue(p) != null)
                        dOldValue = Convert.ToDouble(pi.GetValue(p));

                    switch (pCalculateFieldInfo.FieldOperation)
                    {
                        case CalculateFieldOperation.Plus:
                            // Dividing by zero does not throw here: the result is Infinity, or NaN
                            // for 0/0, and Math.Round leaves it unchanged.
                            dOldValue += Convert.ToDouble(pCalculateFieldInfo.CalculateValue);
                            break;
                        case CalculateFieldOperation.Minus:
                            dOldValue -= Convert.ToDouble(pCalculateFieldInfo.CalculateValue);
                            break;
                        case CalculateFieldOperation.Multiply:
                            dOldValue *= Convert.ToDouble(pCalculateFieldInfo.CalculateValue);
                            break;
                        case CalculateFieldOperation.Divide:
                            dOldValue /= Convert.ToDouble(pCalculateFieldInfo.CalculateValue);
                            break;
                        // Replace also lands in default, leaving dOldValue untouched. The if
                        // statement after the switch then writes the raw CalculateValue.
                        default:
                            break;
                    }

                    if (pCalculateFieldInfo.FieldOperation == CalculateFieldOperation.Replace)
                    {
                        pi.SetValue(p, pCalculateFieldInfo.CalculateValue);
                    }
                    else
                    {
                        dOldValue = Math.Round(dOldValue, 6);
                        pi.SetValue(p, dOldValue);
                    }
                }
                else
                {
                    // The float branch rounds to 4 decimals. For example, 10 Divide 3 gives
                    // 3.333333, which is stored as 3.3333.
                    float dOldValue = 0;
                    if (pi.GetValue(p) != null)
                        dOldValue = Convert.ToSingle(pi.GetValue(p));

                    switch (pCalculateFieldInfo.FieldOperation)
                    {
                        case CalculateFieldOperation.Plus:
                            // These are explicit (float) casts of CalculateValue rather than
                            // Convert calls, unlike the double branch.
                            dOldValue += (float)pCalculateFieldInfo.CalculateValue;
                            break;
                        case CalculateFieldOperation.Minus:
                            dOldValue -= (float)pCalculateFieldInfo.CalculateValue;
                            break;
                        case CalculateFieldOperation.Multiply:
                            dOldValue *= (float)pCalculateFieldInfo.CalculateValue;
                            break;
                        case CalculateFieldOperation.Divide:
                            dOldValue /= (float)pCalculateFieldInfo.CalculateValue;
                            break;
                        default:
                            break;
                    }

                    if (pCalculateFieldInfo.FieldOperation == CalculateFieldOperation.Replace)
                    {
                        // Replace in the float branch stores CalculateValue cast to float, not the
                        // raw value.
                        pi.SetValue(p, (float)pCalculateFieldInfo.CalculateValue);
                    }
                    else
                    {
                        dOldValue = (float)Math.Round(dOldValue, 4);
                        pi.SetValue(p, dOldValue);
                    }
                }
            }
            else
            {
                pi.SetValue(p, pCalculateFieldInfo.CalculateValue);
            }
        }

        /// <summary>
        /// Returns when no AssetService instance exists. Otherwise it opens the create-asset-map
        /// dialog when its Init succeeds.
        /// </summary>
        public static void LuanchAssetMapDisplay()
        {
            if (AssetService.GetInstance() is null) return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;

            frmCreateAssetMap frmCreateMap = new frmCreateAssetMap();
            if (frmCreateMap.Init())
            {
                frmCreateMap.ShowDialog();
            }
        }
        /// <summary>
        /// Reports whether the current asset display layer is on the map and visible. The layer
        /// name is built the same way as in CreateAssetMapDisplay: an empty or "Conduit" type name
        /// becomes "Pipe", then the DataType name is appended, so Pipe with Risk gives "PipeRisk".
        /// LOF and COF names come from GISTools and include DataName. Both methods must keep this
        /// naming in step.
        /// </summary>
        private static bool HasAssetMapDisplayLayer()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;
            AssetMapDisplayInfo pMapDisplayInfo = pRegInfo.AssetMapDisplayInfo;
            if (pMapDisplayInfo == null) return false;

            int nAssetType = pRegInfo.GetActiveAssetType();
            string sAssetTypeName = pRegInfo.GetAssetTypeName(nAssetType);
            if (String.IsNullOrEmpty(sAssetTypeName) || sAssetTypeName == "Conduit") sAssetTypeName = "Pipe";
            string sLayer = sAssetTypeName + pMapDisplayInfo.DataType;

            if (pMapDisplayInfo.DataType == AssetDataType.LOF || pMapDisplayInfo.DataType == AssetDataType.COF)
            {
                sLayer = GISTools.GetLOFCOFFeatureClassName(sAssetTypeName,
                        pMapDisplayInfo.DataType == AssetDataType.COF, pMapDisplayInfo.DataName);
            }
            FeatureLayer featureLayer = LayerWrapper.GetFeatureLayer(sLayer);
            if (featureLayer is not null && featureLayer.IsVisible)
                return true;
            return false;
        }
        /// <summary>
        /// Hides the first group layer named "Asset Display" found anywhere in the map, including
        /// nested layers. The visibility change is queued but not awaited, so the method returns
        /// before the layer is hidden.
        /// </summary>
        public static void HideAssetMapDisplay()
        {
            Map pMap = MapView.Active?.Map;
            if (pMap == null) return;
            GroupLayer grouplayer = pMap.FindLayers("Asset Display", true).OfType<GroupLayer>().FirstOrDefault();
            if (grouplayer is not null)
            {
                QueuedTask.Run(() =>
                {
                    grouplayer.SetVisibility(false);
                });
            }
        }
        /// <summary>
        /// Same fire-and-forget pattern as HideAssetMapDisplay, applied to the first feature layer
        /// named "Pressure Zones".
        /// </summary>
        public static void HidePressureZoneDisplay()
        {
            Map pMap = MapView.Active?.Map;
            if (pMap == null) return;
            FeatureLayer grouplayer = pMap.FindLayers("Pressure Zones", true).OfType<FeatureLayer>().FirstOrDefault();
            if (grouplayer is not null)
            {
                QueuedTask.Run(() =>
                {
                    grouplayer.SetVisibility(false);
                });
            }
        }
        /// <summary>
        /// Hides the "MeterDisplay" feature layer. Visibility is checked on the queued thread, so a
        /// layer that is already hidden is left alone.
        /// </summary>
        public static void HideMeterDisplay()
        {
            Map pMap = MapView.Active?.Map;
            if (pMap == null) return;
            FeatureLayer pLayer = pMap.FindLayers("MeterDisplay", true).OfType<FeatureLayer>().FirstOrDefault();
            if (pLayer != null)
            {
                QueuedTask.Run(() =>
                {
                    if (pLayer.IsVisible)
                        pLayer.SetVisibility(false);
                });
            }
        }
        /// <summary>
        /// Re-exports the display data only when a visible display layer already exists. It passes
        /// bCreateRender false, so the existing renderer's range is widened instead of rebuilt.
        /// </summary>
        public static async void RefreshAssetColorMap()
        {
            if (MapView.Active is null) return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo is null) return;
            AssetMapDisplayInfo pMapDisplayInfo = pRegInfo.AssetMapDisplayInfo;
            if (pMapDisplayInfo == null) return;
            if (HasAssetMapDisplayLayer() == false) return;

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            await CreateAssetMapDisplay(pMapDisplayInfo, false);
            // The redraw is not awaited, so the cursor goes back to default as soon as the export
            // finishes, possibly before the map has redrawn.
            _ = MapView.Active.RedrawAsync(true);
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        /// <summary>
        /// Builds or refreshes the asset display. It first maps DataType to exactly one export
        /// flag, then works out the layer name. For Risk, LOF and COF it removes the old layer and
        /// feature class when rebuilding. Next it creates the export geodatabase and exports into
        /// it. Finally it either adds the layer and renderer, or only enlarges the current render
        /// range. Any exception is shown as a message and not rethrown.
        /// </summary>
        public static async Task CreateAssetMapDisplay(AssetMapDisplayInfo pMapDisplayInfo, bool bCreateRender = true)
        {
            if (pMapDisplayInfo == null) return;

            Map pMap = null;
            if (MapView.Active != null)
                pMap = MapView.Active.Map;
            if (pMap == null) return;

            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            SpatialReference pSpatialRef = pMap.SpatialReference;

            try
            {
                // The geodatabase path is the project key with "_Asset.gdb" appended, so a key
                // "Proj" gives "Proj_Asset.gdb". With an empty key, the method returns silently.
                string sPath = ProjectService.GetInstance().GetProjectKey();
                if (string.IsNullOrEmpty(sPath)) return;
                sPath += "_Asset.gdb";

                bool bFailPredict = false;
                bool bRisk = false;
                bool bLCCA = false;
                bool bRehab = false;
                bool bInspection = false;
                bool bRUL = false;
                bool bLOF = false;
                bool bCOF = false;
                RiskInfo pRiskInfo = null;
                // Only one flag is set, matching the data type. Data types without a case leave
                // every flag false. Only Risk fetches a RiskInfo for the export.
                switch (pMapDisplayInfo.DataType)
                {
                    case AssetDataType.Risk:
                        bRisk = true;
                        pRiskInfo = AssetService.GetInstance().GetRiskInfo();
                        break;
                    case AssetDataType.Prediction:
                        bFailPredict = true;
                        break;
                    case AssetDataType.LifeCycle:
                        bLCCA = true;
                        break;
                    case AssetDataType.Rehabiliation:
                        bRehab = true;
                        break;
                    case AssetDataType.Inspection:
                        bInspection = true;
                        break;
                    case AssetDataType.RUL:
                        bRUL = true;
                        break;
                    case AssetDataType.LOF:
                        bLOF = true;
                        break;
                    case AssetDataType.COF:
                        bCOF = true;
                        break;
                }

                int nAssetType = regInfo.GetActiveAssetType();
                string sAssetTypeName = regInfo.GetAssetTypeName(nAssetType);
                if (String.IsNullOrEmpty(sAssetTypeName) || sAssetTypeName == "Conduit") sAssetTypeName = "Pipe";
                string sLayer = sAssetTypeName + pMapDisplayInfo.DataType;
                if (bLOF || bCOF)
                {
                    sLayer = GISTools.GetLOFCOFFeatureClassName(sAssetTypeName, bCOF, pMapDisplayInfo.DataName);
                }

                // When rebuilding Risk, LOF or COF, the layer is removed from the map before its
                // feature class is deleted. The export then writes a fresh class. The result of
                // the delete is discarded.
                if ((bRisk || bLOF || bCOF) && bCreateRender)
                {
                    //delete risk featureclass before export
                    FeatureLayer layer = pMap.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                    await QueuedTask.Run(() =>
                    {
                        if (layer != null)
                            pMap.RemoveLayer(layer);
                    });

                    _ = await GISTools.DeleteFeatureClassAsync(sPath, sLayer);
                }

                if (!await GISTools.CreateExportGeodatabase(sPath, pSpatialRef, bFailPredict, bRisk, bLCCA, bRehab, bInspection, bRUL, false, pRiskInfo, true, pMapDisplayInfo.DataName, bLOF, bCOF))
                {
                    ServiceModule.ShowMsg("Could not create the map display geodatabase.");
                    return;
                }

                // If the export returns false, nothing more happens and no message is shown.
                if (await GISTools.ExportToGeodatabase(sPath, bFailPredict, bRisk, bLCCA, bRehab, bInspection, bRUL, false, pMapDisplayInfo.DataName,bLOF,bCOF))
                {
                    //color coding display
                    if (bCreateRender)
                    {
                        await QueuedTask.Run(async () =>
                        {
                            //create a group layer if not existing layer
                            GroupLayer grouplayer = pMap.FindLayers("Asset Display", true).OfType<GroupLayer>().FirstOrDefault();
                            // A missing group layer is created and moved to index 0, the top of
                            // the map. An existing one is switched back on, because the Hide
                            // methods may have turned it off.
                            if (grouplayer == null)
                            {
                                GroupLayerCreationParams groupCreateParams = new GroupLayerCreationParams
                                {
                                    Name = "Asset Display"
                                };
                                grouplayer = LayerFactory.Instance.CreateLayer<GroupLayer>(groupCreateParams, pMap);
                                pMap.MoveLayer(grouplayer, 0);
                            }
                            else
                            {
                                grouplayer.SetVisibility(true);
                            }

                            FeatureLayer layer = pMap.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                            // The layer is looked up by name anywhere in the map. If it is not
                            // found, it is created from the geodatabase path plus "\" plus the
                            // layer name, inside the group layer, or in the map when there is no
                            // group.
                            if (layer == null)
                            {
                                layer = (FeatureLayer)(LayerFactory.Instance.CreateLayer(new System.Uri(sPath + "\\" + sLayer),
                                    grouplayer == null ? (ILayerContainerEdit)pMap : grouplayer));
                                layer.SetName(sLayer);
                            }

                            if (layer == null)
                            {
                                ServiceModule.ShowMsg("Could not find Layer '" + sLayer + "'.");
                                return;
                            }

                            // The renderer depends on both data type and field. Risk RiskLevel and
                            // Prediction Prediction/Label use dedicated color coding. Risk
                            // LOFLevel/COFLevel and Rehabilitation Action use unique values.
                            // Everything else uses graduated colors on GetDBField, with a heat map
                            // only when DisplayHeatMap is set and the active asset type is a node.
                            if (pMapDisplayInfo.DataType == AssetDataType.Risk && pMapDisplayInfo.Field == "RiskLevel")
                            {
                                await ColorCodeRiskLevelAsync(regInfo.IsWater(), nAssetType, layer, "RiskLevel");
                            }
                            else if(pMapDisplayInfo.DataType == AssetDataType.Risk && (pMapDisplayInfo.Field == "LOFLevel" || pMapDisplayInfo.Field == "COFLevel"))
                            {
                                await MappingTool.UniqueValueRendererAsync(layer, pMapDisplayInfo.Field);
                            }
                            else if (pMapDisplayInfo.DataType == AssetDataType.Prediction && pMapDisplayInfo.Field == "Prediction")
                            {
                                await ColorCodeFailurePrictionAsync(regInfo.IsWater(), nAssetType, layer, "Prediction");
                            }
                            else if (pMapDisplayInfo.DataType == AssetDataType.Prediction && pMapDisplayInfo.Field == "Label")
                            {
                                await ColorCodeFailurePrictionAsync(regInfo.IsWater(), nAssetType, layer, "Label");
                            }
                            else if (pMapDisplayInfo.DataType == AssetDataType.Rehabiliation && pMapDisplayInfo.Field == "Action")
                            {
                                await MappingTool.UniqueValueRendererAsync(layer, "Action");
                            }
                            else
                            {
                                await MappingTool.CBRendererGraduatedColors(layer, pMapDisplayInfo.GetDBField(), pMapDisplayInfo.ShowLabel, "",
                                                pMapDisplayInfo.DisplayHeatMap && regInfo.IsNode(nAssetType, false));
                            }
                        });
                    }
                    else
                    {
                        // Without a render rebuild, only the range of the existing renderer on
                        // sLayer is widened for the display field.
                        await MappingTool.EnlargeRenderRange(sLayer, pMapDisplayInfo.GetDBField());
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message);
            }
        }
        
        /// <summary>
        /// Opens the calculate-field dialog on a default of Multiply by 1, so accepting the
        /// defaults leaves numbers unchanged apart from CalculateRecord's rounding. The same object
        /// given to Init is returned. The method returns null if Init fails or the dialog does not
        /// end with m_bOK set.
        /// </summary>
        public static CalculateFieldInfo GetCalculateFieldInfo()
        {
            CalculateFieldInfo pInfo = new CalculateFieldInfo
            {
                FieldOperation = CalculateFieldOperation.Multiply,
                CalculateValue = 1
            };

            frmCalculateField frm = new frmCalculateField();
            if (!frm.Init(pInfo))
                return null;

            frm.ShowDialog();
            if (!frm.m_bOK) return null;

            return pInfo;
        }
        /// <summary>
        /// IsWater selects the water or sewer path, and each path checks its own license. The
        /// active scenario data is saved first, with the result discarded, so the comparison form
        /// can read current values. The sewer path opens the SWMM comparison form instead.
        /// </summary>
        public static void CompareScenario()
        {
            if (IsWater())
            {
                if (!IsWaterLicenseEligible())
                {
                    ServiceModule.ShowMsg("This function requires an AquaTwin Water license.");
                    return;
                }

                _ = AssetService.GetInstance().SaveActiveScenarioData(true);
                frmScenarioComparison pfrmComparison = new frmScenarioComparison();
                if (!pfrmComparison.Init()) return;

                _ = pfrmComparison.ShowDialog();
            }
            else
            {
                if (!IsSewerLicenseEligible())
                {
                    ServiceModule.ShowMsg("This function requires an AquaTwin Sewer license.");
                    return;
                }

                _ = AssetService.GetInstance().SaveActiveScenarioData(true);
                frmSWMMScenarioComparison pfrmComparison = new frmSWMMScenarioComparison();
                if (!pfrmComparison.Init()) return;

                _ = pfrmComparison.ShowDialog();
            }
        }
    }
}
