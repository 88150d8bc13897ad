/*
 * Reads a scenario's simulated results for one network element and draws temporary overlays on the
 * active map view. ReadOutputTSData merges three sources into one list of dictionaries matched by
 * position: the main result file, per-ID multi-trace JSON files and an MSX result file. The
 * drawing methods take layer names and ID fields from the asset registry, open row cursors through
 * LayerWrapper, and add graphics inside QueuedTask.Run. Each overlay handle is stored in the
 * static m_pGraphics list or the m_pSWMMLinkages dictionary. ClearGraphics and ClearSWMMLinkages
 * dispose those handles, and the drawing methods call one of them before adding new overlays, so a
 * new drawing replaces the previous set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using CyneTra.Application;
using CyneTra.ArcGISNative;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Editor.SWMM;
using Prism.Events;

using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Events;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Events;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.Core.Utl;

namespace CyneTra.AssetModule
{
    public partial class AssetModule
    {
        /// <summary>
        /// Returns the list filled by ModelService.ReadOutputTSData, with multi-trace and MSX
        /// values added as extra keys into the same dictionaries. Entry i of data is matched with
        /// column i of the trace arrays and entry i of the MSX list. Returns null when the asset
        /// registry is missing, the output file does not exist or the main read fails.
        /// nNetworkIndex is 1-based, as the trace lookups subtract one from it.
        /// </summary>
        public static List<Dictionary<string, float>> ReadOutputTSData(string sScenario, int nAssetType, int nNetworkIndex, float rLength, float rElevation, bool bReadMultiTrace = false, int nFlowPrecision = 2, int nOutputPrecision = 2, int nMSXPrecision = 2, bool bShowErrMsg = true)
        {
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return null;

            // The output path comes from the asset service for this scenario, with an empty second
            // argument.
            string sModelResultFile = CyneTra.Application.AssetService.GetInstance().GetModelOutputPath(sScenario, "");
            if (!File.Exists(sModelResultFile))
            {
                // bShowErrMsg covers only this missing-file message; a failed main read below
                // shows its message whatever the flag is.
                if ( bShowErrMsg)
                    ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Error);
                return null;
            }

            List<string> pTraceNodeIDs = null;
            // "Quality" is the name passed to the main reader when no trace IDs are found. When
            // they are found, the first trace ID takes its place, so the main file's quality
            // column is keyed by that ID.
            string quality = "Quality";
            // Gets one slot per trace ID after the first, in ID order; a slot stays null when its
            // file is missing or cannot be read.
            List<Core.Water.MultiTraceResult> pMultiTraces = new List<Core.Water.MultiTraceResult>();
            string sTraceFilePath = "";
            // The multi-trace branch needs the model's quality options with a non-empty
            // TraceNodeId; otherwise pTraceNodeIDs stays null and only the main file and the MSX
            // file are read.
            if (bReadMultiTrace)
            {
                Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pModelInfo != null && pModelInfo.OptionQuality != null && !string.IsNullOrEmpty(pModelInfo.OptionQuality.TraceNodeId))
                {
                    // For Multi_Age, the ID list is used only if the first numbered trace file
                    // (prefix + "1.json") exists. For example, with the prefix ".../run_trace" the
                    // check is for ".../run_trace1.json".
                    if (pModelInfo.OptionQuality.QualityType == Core.Water.QualType.Multi_Age)
                    {
                        sTraceFilePath = CyneTra.Application.AssetService.GetInstance().GetModelMultiTraceOutputPath(sScenario);
                        // If this first file is missing, no IDs are kept, the quality name stays
                        // "Quality" and no trace files are read.
                        if (File.Exists(sTraceFilePath + "1.json"))
                        {
                            pTraceNodeIDs = StringHandling.Str2List(pModelInfo.OptionQuality.TraceNodeId, ",");
                        }
                    }
                    else if (pModelInfo.OptionQuality.QualityType == Core.Water.QualType.Multi_TRACE)
                    {
                        // Only the token that GetFirstToken returns is passed to Str2List, and
                        // sTraceFilePath is not set on this branch.
                        pTraceNodeIDs = StringHandling.Str2List(StringHandling.GetFirstToken(pModelInfo.OptionQuality.TraceNodeId, ","), ",");
                    }
                }

                if (pTraceNodeIDs != null && pTraceNodeIDs.Count > 0)
                {
                    quality = pTraceNodeIDs[0];
                }
            }

            List<Dictionary<string, float>> data = new List<Dictionary<string, float>>();
            string sMsg = "";
            // The reader fills data and sMsg by reference. Flow and general output precision, and
            // the registry's water unit settings, are passed through to it.
            if (!CyneTra.Application.ModelService.GetInstance().ReadOutputTSData(sModelResultFile, nAssetType, nNetworkIndex, rLength, rElevation,
                ref data, ref sMsg, quality, nFlowPrecision, nOutputPrecision, pRegInfo.WaterUnitInfos))
            {
                // This error is shown even when bShowErrMsg is false.
                ServiceModule.ShowMsg(sMsg, MessageCategory.Error);
                return null;
            }

            // ID k (k ≥ 1) is read from the file prefix + k + ".json". For IDs [A, B, C], A names
            // the main quality column, B comes from file 1.json into slot 0, and C comes from
            // 2.json into slot 1.
            if (pTraceNodeIDs != null && pTraceNodeIDs.Count > 1)
            {
                for (int i = 1; i < pTraceNodeIDs.Count; ++i)
                {
                    string sTraceFile = sTraceFilePath + i.ToString() + ".json";
                    // A null is added before the file check, so slot i-1 always belongs to ID i
                    // even when earlier files fail.
                    pMultiTraces.Add(null);
                    if (File.Exists(sTraceFile))
                    {
                        Core.Water.MultiTraceResult pMultiTraceResults = Core.Water.MultiTraceResult.ReadData(sTraceFile);
                        // An unreadable file leaves its null placeholder, and that ID is skipped
                        // during the merge.
                        if (pMultiTraceResults == null)
                            continue;
                        pMultiTraces[i - 1] = pMultiTraceResults;
                    }
                }
            }
            if(pMultiTraces.Count > 0)
            {
                // The asset type decides whether the node quality array or the link quality array
                // is read.
                bool bIsNode = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.IsNode(nAssetType);
                // An exception ends the merge for all remaining entries and data is still returned
                // with whatever was added. Such an exception can come from an index outside a
                // trace array's bounds or from Dictionary.Add meeting a key that is already
                // present.
                try
                {
                    for(int i=0; i<data.Count; ++i)
                    {
                        Dictionary<string, float> pMulti_Dict = data[i];
                        for(int j=0; j<pMultiTraces.Count; ++j )
                        {
                            // The trace files are numbered from 1, and pMultiTraces holds one slot
                            // per file in file order, so trace j belongs to ID j+1. A slot is null
                            // when its file was missing or could not be read.
                            if (pMultiTraces[j] == null)
                                continue;
                            // Slot j belongs to ID j+1 because the first ID was used for the main
                            // file's quality column.
                            string sNodeID = pTraceNodeIDs[j + 1];
                            if(bIsNode)
                            {
                                // The array is indexed [element, entry], with the 1-based network
                                // index moved to 0-based. The value is rounded to two decimals
                                // whatever nOutputPrecision is, so 3.14159 becomes 3.14.
                                pMulti_Dict.Add(sNodeID, (float)Math.Round(pMultiTraces[j].NodeQuality[nNetworkIndex - 1, i], 2));
                            }
                            else
                            {
                                pMulti_Dict.Add(sNodeID, (float)Math.Round(pMultiTraces[j].LinkQuality[nNetworkIndex - 1, i], 2));
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            // The MSX result path is the main path with ".out" replaced, so "run.out" becomes
            // "run.msxout". string.Replace changes every occurrence of ".out" in the path.
            string sMSxOutFile = sModelResultFile.Replace(".out", ".msxout");
            if (File.Exists(sMSxOutFile))
            {
                List<Dictionary<string, float>> pMSxData = new List<Dictionary<string, float>>();
                if (CyneTra.Application.ModelService.GetInstance().ReadMSXOutputTSData(sMSxOutFile, nAssetType, nNetworkIndex,
                    ref pMSxData, ref sMsg, nMSXPrecision))
                {
                    // Only the first min(data.Count, MSX count) entries are merged. Extra MSX
                    // entries are ignored, and extra main entries get no MSX keys.
                    int nMSxTotInterval = pMSxData.Count;
                    for (int i = 0; i < data.Count; ++i)
                    {
                        if (i >= nMSxTotInterval)
                            break;

                        Dictionary<string, float> pDictValue = data[i];
                        Dictionary<string, float> pMSxValue = pMSxData[i];

                        Dictionary<string, float>.KeyCollection pKeyCollection = pMSxValue.Keys;
                        foreach(string sKey in pKeyCollection)
                        {
                            // Dictionary.Add throws if an MSX key matches an existing key in the
                            // entry; this loop has no try, so such an exception leaves the method.
                            pDictValue.Add(sKey, pMSxValue[sKey]);
                        }
                    }
                }
                else
                {
                    // A failed MSX read shows its message, but the main data (with any trace
                    // values) is still returned.
                    ServiceModule.ShowMsg(sMsg, MessageCategory.Error);
                }
            }

            return data;
        }
        /// <summary>
        /// Empties SharedMapGraphics, then disposes each handle in m_pGraphics, which removes its
        /// overlay from the map view. The list is then emptied but kept as the same instance.
        /// </summary>
        public static void ClearGraphics()
        {
            SharedMapGraphics.Clear();
            // If a Dispose throws, the empty catch leaves the remaining handles undisposed and the
            // list uncleared.
            try
            {
                if (m_pGraphics == null || m_pGraphics.Count < 1)
                    return;

                foreach (IDisposable pElement in m_pGraphics)
                {
                    pElement.Dispose();
                }
                m_pGraphics.Clear();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Disposes every overlay stored in m_pSWMMLinkages and empties the dictionary. The field
        /// keeps its instance, although the drawing methods replace it with a new dictionary right
        /// after calling this.
        /// </summary>
        public static void ClearSWMMLinkages()
        {
            try
            {
                if (m_pSWMMLinkages == null || m_pSWMMLinkages.Count < 1)
                    return;

                foreach (KeyValuePair<string, IDisposable> pd in m_pSWMMLinkages)
                {
                    pd.Value.Dispose();
                }
                m_pSWMMLinkages.Clear();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Unlike the other clear methods, this one skips null handles and sets m_pVideoLocation to
        /// null after emptying it. A later caller must therefore create the list again before
        /// adding to it.
        /// </summary>
        public static void ClearMapLocation()
        {
            try
            {
                if (m_pVideoLocation == null || m_pVideoLocation.Count < 1)
                    return;

                foreach (IDisposable pd in m_pVideoLocation)
                {
                    if (pd == null)
                        continue;
                    pd.Dispose();
                }
                m_pVideoLocation.Clear();
                m_pVideoLocation = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Draws a green line from every demand feature to its asset, ending at the junction point
        /// or at the pipe's midpoint. When sAssetID is empty, the assets are the layer's selection,
        /// or the whole layer if nothing is selected. Otherwise only the asset with that ID is
        /// used. Demand features are matched by sAssetIDFld equal to the asset's ID value.
        /// </summary>
        public static async Task DrawLinkagesAsync(bool bIsPipe, FeatureLayer pDemandLayer, string sAssetIDFld, string sAssetID="")
        {
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            string sMessageTitle = "";
            // The title is used only for the two message boxes below.
            if (pRegInfo.IsWater())
                sMessageTitle = "Demand Builder";
            else
                sMessageTitle = "Inflow Builder";

            string sAssetLayer = "";
            string sField = "";
            // bIsPipe decides which layer mapping supplies both the layer name and the ID field.
            if (bIsPipe)
            {
                sAssetLayer = pRegInfo.GetPipeLayerMappingInfo().LayerName;
                sField = pRegInfo.GetPipeLayerMappingInfo().IDField;
            }
            else
            {
                sAssetLayer = pRegInfo.GetJunctionLayerMappingInfo().LayerName;
                sField = pRegInfo.GetJunctionLayerMappingInfo().IDField;
            }
            if (string.IsNullOrEmpty(sAssetLayer))
            {
                System.Windows.Forms.MessageBox.Show("Asset layer is empty.", sMessageTitle);
                return;
            }
            if (string.IsNullOrEmpty(sField))
            {
                System.Windows.Forms.MessageBox.Show("Asset ID field is empty.", sMessageTitle);
                return;
            }
            if (MapView.Active == null)
                return;

            // Only the first feature layer found with that name, including layers in groups, is
            // used.
            FeatureLayer pAssetLayer = MapView.Active.Map.FindLayers(sAssetLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the asset layer.", MessageCategory.Error);
                return;
            }
            // A negative index means the ID field is not present on the layer.
            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find asset ID field '" + sField + "'.", MessageCategory.Error);
                return;
            }

            MapView pActiveMapView = MapView.Active;
            if (pActiveMapView == null)
                return;

            long nCount = 0;
            RowCursor pAssetCursor = null;
            if (string.IsNullOrEmpty(sAssetID))
            {
                // GetSelection runs inside QueuedTask.Run. The lambda sets nCount and
                // pAssetCursor, which are read after the await.
                await QueuedTask.Run(async () =>
                {
                    Selection pSelection = pAssetLayer.GetSelection();
                    if (pSelection != null && pSelection.GetCount() > 0)
                    {
                        nCount = pSelection.GetCount();
                        pAssetCursor = await LayerWrapper.Search(pSelection, true);
                    }
                });
                // If there is no selection, or it is empty, every feature of the layer is counted
                // and searched.
                if (pAssetCursor == null)
                {
                    nCount = await LayerWrapper.GetCount(pAssetLayer);
                    pAssetCursor = await LayerWrapper.Search(pAssetLayer);
                }
            }
            else
            {
                // On the single-ID branch, the asset type is chosen only to look up its ID field
                // for the query. nCount stays 0 here, so the 1000 limit below does not apply.
                int nAssetType = -1;
                if (pRegInfo.IsWater())
                    nAssetType = bIsPipe ? (int)WaterAssetType.Pipe : (int)WaterAssetType.Junction;
                else
                    nAssetType = bIsPipe ? (int)SewerAssetType.Conduit : (int)SewerAssetType.Junction;
                string sIDField = pRegInfo.GetAssetIDField(nAssetType);
                // Single quotes in the ID are doubled for the SQL literal, so O'Neil becomes
                // 'O''Neil'.
                pAssetCursor = await LayerWrapper.Search(pAssetLayer, sIDField + "='" + sAssetID.Replace("'", "''") + "'", "");
            }
            if (pAssetCursor == null)
                return;

            // The limit counts assets, not demand features; 1001 selected assets stop the draw
            // before any graphics are cleared.
            if (nCount > 1000)
            {
                ServiceModule.ShowMsg("Too many meters to draw on the map.  Please select less meters and try again.", MessageCategory.Error);
                return;
            }

            try
            {
                // Old overlays are removed before the new list is made, so only this run's lines
                // stay on the map.
                ClearGraphics();
                m_pGraphics = new List<IDisposable>();

                await QueuedTask.Run(async () =>
                {
                    // One green solid 1-point line symbol is shared by every line drawn in this
                    // run.
                    CIMSymbolReference pSymRef = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.GreenRGB, 1, SimpleLineStyle.Solid).MakeSymbolReference();
                    while (pAssetCursor.MoveNext())
                    {
                        Row pRow = pAssetCursor.Current;
                        string sJunctionID = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
                        // Assets with an empty ID are skipped, so no demand query is built for
                        // them.
                        if (string.IsNullOrEmpty(sJunctionID))
                            continue;

                        using RowCursor pDemandCursor = await LayerWrapper.Search(pDemandLayer, sAssetIDFld + "='" + sJunctionID.Replace("'", "''") + "'", "");
                        if (pDemandCursor == null)
                            continue;

                        Feature pAssetFeature = (Feature)pRow;
                        Geometry pGeo = pAssetFeature.GetShape();
                        MapPoint pAssetPt = null;
                        if (bIsPipe)
                        {
                            // A pipe's linking point is the midpoint of its polyline. For a
                            // junction, the shape is cast directly to MapPoint, so another
                            // geometry type throws, and the catch below reports it.
                            pAssetPt = GISTools.GetMidPoint((Polyline)pGeo);
                        }
                        else
                        {
                            pAssetPt = (MapPoint)pGeo;
                        }
                        if (pAssetPt == null)
                            continue;

                        while (pDemandCursor.MoveNext())
                        {
                            using Feature pDemandFeature = (Feature)pDemandCursor.Current;
                            List<MapPoint> pList = new List<MapPoint>();
                            pList.Add((MapPoint)pDemandFeature.GetShape());
                            pList.Add(pAssetPt);
                            // Each line runs from the demand point to the asset point and takes
                            // the asset point's spatial reference.
                            Polyline pLine = PolylineBuilderEx.CreatePolyline(pList, pAssetPt.SpatialReference);
                            // The handle is kept so that ClearGraphics can remove the line later.
                            m_pGraphics.Add(pActiveMapView.AddOverlay(pLine, pSymRef));
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return;
            }
        }
        /// <summary>
        /// Draws green lines from each subcatchment polygon's centroid to every outlet asset listed
        /// for that subcatchment's outlet. Subcatchments come from the layer's selection if there
        /// is one, otherwise from the whole layer. The model's subcatchment list supplies each
        /// subcatchment's outlet.
        /// </summary>
        public static async Task DrawSubcatchmentOutlets()
        {
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            string sMessageTitle = "";

            sMessageTitle = "Subcatchment";
            string sAssetLayer = pRegInfo.GetLayerName((int)SewerAssetType.Subcatchment);
            string sField = pRegInfo.LayerMappingInfo((int)SewerAssetType.Subcatchment).IDField;

            if (string.IsNullOrEmpty(sAssetLayer))
            {
                System.Windows.Forms.MessageBox.Show("Subcatchment layer is empty.", sMessageTitle);
                return;
            }
            if (string.IsNullOrEmpty(sField))
            {
                System.Windows.Forms.MessageBox.Show("Subcatchment ID field is empty.", sMessageTitle);
                return;
            }

            FeatureLayer pAssetLayer = MapView.Active.Map.FindLayers(sAssetLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the subcatchment layer.", MessageCategory.Error);
                return;
            }
            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find subcatchment ID field '" + sField + "'.", MessageCategory.Error);
                return;
            }

            Core.SWMM.SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Subcatchments == null || pModelInfo.Subcatchments.Count < 1)
            {
                ServiceModule.ShowMsg("Subcatchment data is empty.", MessageCategory.Error);
                return;
            }

            MapView pActiveMapView = MapView.Active;
            if (pActiveMapView == null)
                return;

            RowCursor pAssetCursor = null;
            // The selection is tried first; a null cursor falls back to every feature of the
            // layer.
            pAssetCursor = await LayerWrapper.SearchSelection(pAssetLayer);
            if (pAssetCursor == null)
            {
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);
            }
            if (pAssetCursor == null)
                return;

            // Previous linkage overlays are removed before new ones are recorded.
            ClearSWMMLinkages();
            m_pSWMMLinkages = new Dictionary<string, IDisposable>();
            await QueuedTask.Run(async () =>
            {
                CIMSymbolReference pSymRef = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.GreenRGB, 1, SimpleLineStyle.Solid).MakeSymbolReference();
                while (pAssetCursor.MoveNext())
                {
                    Feature pRow = (Feature)pAssetCursor.Current;
                    string sAssetID = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
                    if (string.IsNullOrEmpty(sAssetID))
                        continue;

                    // A key that is already present means this subcatchment ID was drawn, so a
                    // second row with the same ID is not drawn again.
                    if (m_pSWMMLinkages.ContainsKey(sAssetID))
                    {
                        continue;
                    }

                    // The model entry is found by a linear search on AssetId; rows with no model
                    // entry or no outlet draw nothing.
                    Core.SWMM.Subcatchment pAsset = pModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == sAssetID);
                    if (pAsset == null)
                    {
                        continue;
                    }
                    string sOutletID = pAsset.Outlet;
                    if(string.IsNullOrEmpty(sOutletID))
                    {
                        continue;
                    }

                    Geometry pGeo = pRow.GetShape();
                    if (pGeo == null || pGeo.IsEmpty)
                    {
                        continue;
                    }
                    // The line starts at the polygon's centroid, which GeometryEngine computes
                    // from the shape.
                    MapPoint pAssetPt = GeometryEngine.Instance.Centroid(pGeo);
                    if (pAssetPt == null)
                        continue;

                    // The outlet ID is resolved to a list of outlet assets; a null result or an
                    // empty list skips this subcatchment.
                    SubcatchOutlet pSubcatchOutlet = SubcatchOutlet.GetSubcatchOutlet(sOutletID);
                    if (pSubcatchOutlet == null || pSubcatchOutlet.Outelets == null)
                    {
                        continue;
                    }

                    int nOutletCount = pSubcatchOutlet.Outelets.Count;
                    if (nOutletCount == 0)
                    {
                        continue;
                    }

                    for (int i = 0; i < nOutletCount; ++i)
                    {
                        string sID = pSubcatchOutlet.Outelets[i].AssetId;
                        if (string.IsNullOrEmpty(sID))
                            continue;

                        // An outlet whose location GetOuletGeometry cannot resolve is skipped, and
                        // the lines for the other outlets are still drawn.
                        MapPoint pEndPoint = GetOuletGeometry(pModelInfo, sID);
                        if (pEndPoint == null)
                            continue;
                        List<MapPoint> pList = new List<MapPoint>();
                        pList.Add(pAssetPt);
                        pList.Add(pEndPoint);

                        // No spatial reference is passed when this line is built.
                        Polyline pLine = PolylineBuilderEx.CreatePolyline(pList);
                        // The first line drawn for a subcatchment is keyed by its ID, and later
                        // ones by ID + "__" + outlet index. For S1 with outlets 0, 1 and 2 all
                        // drawn, the keys are "S1", "S1__1" and "S1__2". If outlet 0 has no
                        // location, outlet 1 takes the key "S1".
                        if (m_pSWMMLinkages.ContainsKey(sAssetID))
                            m_pSWMMLinkages.Add(sAssetID + "__" + i.ToString(), pActiveMapView.AddOverlay(pLine, pSymRef));
                        else
                            m_pSWMMLinkages.Add(sAssetID, pActiveMapView.AddOverlay(pLine, pSymRef));
                    }
                }
            });
        }
        /// <summary>
        /// Gathers the distinct hydrant IDs and pressure node IDs from the tests. A first pass over
        /// the junction layer computes a box around the hydrant junctions, using model coordinates,
        /// and can zoom the map to it. A second pass marks only the first hydrant feature found:
        /// yellow if that hydrant is also a pressure node, red otherwise. The overlay goes into
        /// m_pSWMMLinkages.
        /// </summary>
        public static async Task DrawHydrantFlowTests(List<Core.Calibration.FireflowTest> pTests, bool bZoom=false)
        {
            if (pTests == null || pTests.Count < 1)
                return;

            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            MapView pActiveMapView = MapView.Active;
            if (pActiveMapView == null)
                return;

            // The sets hold distinct IDs: hydrants come from each test's AssetID, and pressure
            // nodes from each pressure record's NodeID.
            HashSet<string> pHydrantSet = new HashSet<string>();
            HashSet<string> pPressureSet = new HashSet<string>();
            foreach(Core.Calibration.FireflowTest pTest in pTests)
            {
                if (pTest == null)
                    continue;
                if (!string.IsNullOrEmpty(pTest.AssetID))
                {
                    if(!pHydrantSet.Contains(pTest.AssetID))
                    {
                        pHydrantSet.Add(pTest.AssetID);
                    }
                }
                if(pTest.PressureData != null )
                {
                    foreach(Core.Calibration.PressureRecord pPressure in pTest.PressureData)
                    {
                        if (pPressure == null)
                            continue;

                        if(!string.IsNullOrEmpty(pPressure.NodeID) && !pPressureSet.Contains(pPressure.NodeID) )
                        {
                            pPressureSet.Add(pPressure.NodeID);
                        }
                    }
                }
            }
            // Returns when the tests name no hydrant and no pressure node, before any layer or
            // model lookup.
            if (pHydrantSet.Count < 1 && pPressureSet.Count < 1)
                return;

            string sAssetLayer = pRegInfo.GetLayerName((int)WaterAssetType.Junction);
            string sField = pRegInfo.LayerMappingInfo((int)WaterAssetType.Junction).IDField;
            if (string.IsNullOrEmpty(sAssetLayer))
            {
                ServiceModule.ShowMsg("Junction layer is empty.", MessageCategory.Error);
                return;
            }
            if (string.IsNullOrEmpty(sField))
            {
                ServiceModule.ShowMsg("Junction ID field is empty.", MessageCategory.Error);
                return;
            }

            FeatureLayer pAssetLayer = MapView.Active.Map.FindLayers(sAssetLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the Junction layer.", MessageCategory.Error);
                return;
            }
            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find Junction ID field '" + sField + "'.", MessageCategory.Error);
                return;
            }

            Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null || pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
            {
                ServiceModule.ShowMsg("Junction data is empty.", MessageCategory.Error);
                return;
            }

            RowCursor pAssetCursor = null;
            pAssetCursor = await LayerWrapper.Search(pAssetLayer);
            if (pAssetCursor == null)
                return;

            ClearSWMMLinkages();
            m_pSWMMLinkages = new Dictionary<string, IDisposable>();
            // The dictionary gives each junction's model coordinates by ID, for both passes.
            Dictionary<string, Core.Water.Junction> pJunctionDict = pModelInfo.GetJunctionDictionary();

            // The bounds start at zero, and bFirstAsset seeds them with the first matched hydrant.
            // If no hydrant matches, they stay zero, and after the expansion below the box spans
            // -100 to 100 on both axes.
            double rMinX = 0;
            double rMaxX = 0;
            double rMinY = 0;
            double rMaxY = 0;
            bool bFirstAsset = true;
            await QueuedTask.Run(async () =>
            {
                CIMSymbolReference pSymRef = SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.YellowRGB).MakeSymbolReference();
                while (pAssetCursor.MoveNext())
                {
                    Feature pRow = (Feature)pAssetCursor.Current;
                    string sAssetID = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
                    if (string.IsNullOrEmpty(sAssetID))
                        continue;

                    if (m_pSWMMLinkages.ContainsKey(sAssetID))
                        continue;

                    if (!pHydrantSet.Contains(sAssetID))
                        continue;

                    if (!pJunctionDict.ContainsKey(sAssetID))
                        continue;
                    Core.Water.Junction pJunction = pJunctionDict[sAssetID];
                    if (pJunction == null)
                        continue;

                    // The box uses the junction's X and Y from the model, not the feature's shape.
                    MapPoint pAssetPt = MapPointBuilderEx.CreateMapPoint(pJunction.X, pJunction.Y);
                    if (bFirstAsset)
                    {
                        rMinX = pAssetPt.X;
                        rMaxX = pAssetPt.X;
                        rMinY = pAssetPt.Y;
                        rMaxY = pAssetPt.Y;
                        bFirstAsset = false;
                    }
                    else
                    {
                        if (pAssetPt.X < rMinX)
                            rMinX = pAssetPt.X;
                        if (pAssetPt.X > rMaxX)
                            rMaxX = pAssetPt.X;

                        if (pAssetPt.Y < rMinY)
                            rMinY = pAssetPt.Y;
                        if (pAssetPt.Y > rMaxY)
                            rMaxY = pAssetPt.Y;
                    }
                }

                // Each side is pushed out by 100 map units. Hydrants at (1000, 2000) and (1500,
                // 2600) give X 900 to 1600 and Y 1900 to 2700.
                double rExpandDist = 100;
                rMinX -= rExpandDist;
                rMinY -= rExpandDist;

                rMaxX += rExpandDist;
                rMaxY += rExpandDist;

                // The corners are given as top-left (min X, max Y) and bottom-right (max X, min
                // Y).
                Coordinate2D pLT = new Coordinate2D(rMinX, rMaxY);
                Coordinate2D pRB = new Coordinate2D(rMaxX, rMinY);
                Envelope pEnv = EnvelopeBuilderEx.CreateEnvelope(pLT, pRB);

                if (bZoom)
                {
                    // ZoomTo is called with no animation duration; the worker thread then pauses
                    // for 200 ms before the second pass.
                    pActiveMapView.ZoomTo(pEnv, TimeSpan.Zero, true);
                    System.Threading.Thread.Sleep(200);
                }

                // A second cursor is opened because the first was read to its end by the box pass.
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);
                if (pAssetCursor == null)
                    return;

                while (pAssetCursor.MoveNext())
                {
                    Feature pFeature = (Feature)pAssetCursor.Current;
                    string sAssetID = StringHandling.DBObj2Str(pFeature[nAssetIDFld]);
                    if (string.IsNullOrEmpty(sAssetID))
                        continue;
                    if (m_pSWMMLinkages.ContainsKey(sAssetID))
                        continue;

                    if (!pHydrantSet.Contains(sAssetID))
                    {
                        continue;
                    }

                    if (!pJunctionDict.ContainsKey(sAssetID))
                        continue;
                    Core.Water.Junction pJunction = pJunctionDict[sAssetID];
                    if (pJunction == null)
                        continue;

                    Geometry pGeo = pFeature.GetShape();
                    if (pGeo == null || pGeo.IsEmpty)
                    {
                        continue;
                    }
                    // For a point shape, the centroid is the point itself, so the marker sits on
                    // the junction feature.
                    MapPoint pAssetPt = GeometryEngine.Instance.Centroid(pGeo);
                    if (pAssetPt == null)
                        continue;

                    Feature pZoomToFea = pFeature;
                    if (pZoomToFea != null)
                    {
                        Geometry pZoomToGeo = pZoomToFea.GetShape();
                        // new TimeSpan(2) is two ticks, so the zoom to this hydrant is nearly
                        // instant.
                        pActiveMapView.ZoomTo(pZoomToGeo, new TimeSpan(2));
                    }

                    // The overlays in m_pGraphics, such as demand linkage lines, are disposed and
                    // removed from the map before the hydrant marker is added.
                    if (m_pGraphics != null)
                    {
                        foreach (IDisposable pD in m_pGraphics)
                        {
                            pD.Dispose();
                        }
                        m_pGraphics.Clear();
                    }

                    // Yellow marks a hydrant that also appears as a pressure node in the tests;
                    // red marks any other hydrant.
                    if (pPressureSet.Contains(sAssetID))
                        m_pSWMMLinkages.Add(sAssetID, pActiveMapView.AddOverlay(pAssetPt, pSymRef));
                    else
                    {
                        CIMSymbolReference pSymRef1 = SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.RedRGB).MakeSymbolReference();
                        m_pSWMMLinkages.Add(sAssetID, pActiveMapView.AddOverlay(pAssetPt, pSymRef1));
                    }
                    // The loop stops after the first hydrant in cursor order, so at most one
                    // marker is drawn per call.
                    break;
                }
            });
        }
        /// <summary>
        /// For every conduit feature whose ID is in the model, draws a green three-point line from
        /// its from-node, through the feature's centroid, to its to-node. Node positions come from
        /// the model's node coordinates.
        /// </summary>
        public static async Task DrawInletConnections()
        {
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            string sAssetLayer = pRegInfo.GetLayerName((int)SewerAssetType.Conduit);
            string sField = pRegInfo.LayerMappingInfo((int)SewerAssetType.Conduit).IDField;
            if (string.IsNullOrEmpty(sAssetLayer))
            {
                ServiceModule.ShowMsg("Conduit layer is empty.", MessageCategory.Error);
                return;
            }
            if (string.IsNullOrEmpty(sField))
            {
                ServiceModule.ShowMsg("Conduit ID field is empty.", MessageCategory.Error);
                return;
            }

            FeatureLayer pAssetLayer = MapView.Active.Map.FindLayers(sAssetLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the conduit layer.", MessageCategory.Error);
                return;
            }

            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find conduit ID field '" + sField + "'.", MessageCategory.Error);
                return;
            }

            Core.SWMM.SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
            {
                ServiceModule.ShowMsg("conduit data is empty.", MessageCategory.Error);
                return;
            }

            MapView pActiveMapView = MapView.Active;
            if (pActiveMapView == null)
                return;

            RowCursor pAssetCursor = null;
            // Every conduit feature is read; the selection is not used here.
            pAssetCursor = await LayerWrapper.Search(pAssetLayer);
            if (pAssetCursor == null)
                return;

            // Previous linkage overlays are removed, and each conduit line is keyed by the conduit
            // ID.
            ClearSWMMLinkages();
            m_pSWMMLinkages = new Dictionary<string, IDisposable>();

            // The dictionaries give the conduit record and the node positions by ID, so each row
            // needs no search.
            Dictionary<string, Core.SWMM.Conduit> pConduitDict = pModelInfo.GetPipeDictionary();            
            Dictionary<string, Core.GraphTree.Node> pNodeDict = pModelInfo.GetNodeDictionary();

            await QueuedTask.Run(async () =>
            {
                CIMSymbolReference pSymRef = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.GreenRGB, 1, SimpleLineStyle.Solid).MakeSymbolReference();
                while (pAssetCursor.MoveNext())
                {
                    Feature pRow = (Feature)pAssetCursor.Current;
                    string sAssetID = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
                    if (string.IsNullOrEmpty(sAssetID))
                        continue;

                    // A repeated conduit ID is drawn only once.
                    if (m_pSWMMLinkages.ContainsKey(sAssetID))
                    {
                        continue;
                    }

                    if (!pConduitDict.ContainsKey(sAssetID))
                        continue;
                    Core.SWMM.Conduit pAsset = pConduitDict[sAssetID];

                    Geometry pGeo = pRow.GetShape();
                    if (pGeo == null || pGeo.IsEmpty)
                    {
                        continue;
                    }
                    MapPoint pAssetPt = GeometryEngine.Instance.Centroid(pGeo);
                    if (pAssetPt == null)
                        continue;

                    string sFromID = pAsset.FromNodeId;
                    string sToID = pAsset.ToNodeId;
                    // Both end nodes must be in the model's node dictionary, or the conduit is
                    // skipped.
                    if (!pNodeDict.ContainsKey(sFromID) || !pNodeDict.ContainsKey(sToID))
                        continue;

                    Core.GraphTree.Node pFrom = pNodeDict[sFromID];
                    Core.GraphTree.Node pTo = pNodeDict[sToID];

                    // The end points are built from the model nodes' coordinates, so they can
                    // differ from the feature's own end points.
                    MapPoint pStartPoint = MapPointBuilderEx.CreateMapPoint(pFrom.Point.X, pFrom.Point.Y);
                    MapPoint pEndPoint = MapPointBuilderEx.CreateMapPoint(pTo.Point.X, pTo.Point.Y);
                    if (pStartPoint == null || pEndPoint == null)
                        continue;

                    List<MapPoint> pList = new List<MapPoint>();
                    pList.Add(pStartPoint);
                    pList.Add(pAssetPt);
                    pList.Add(pEndPoint);

                    // The middle vertex is the feature centroid, so the line passes through it.
                    Polyline pLine = PolylineBuilderEx.CreatePolyline(pList);
                    m_pSWMMLinkages.Add(sAssetID, pActiveMapView.AddOverlay(pLine, pSymRef));
                }
            });
        }
        /// <summary>
        /// Removes the previous linkage overlays, then calls DrawFlapGateEx for each SewerAssetType
        /// value from FlapGate up to Conduit, inclusive and in enum order. The range depends on the
        /// enums' numeric values; if FlapGate were greater than Conduit, nothing would be drawn.
        /// </summary>
        public static void DrawFlapGate()
        {
            Core.SWMM.SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Error);
                return;
            }

            ClearSWMMLinkages();
            m_pSWMMLinkages = new Dictionary<string, IDisposable>();

            for (SewerAssetType nAssetType = SewerAssetType.FlapGate; nAssetType <= SewerAssetType.Conduit; ++nAssetType)
            {
                DrawFlapGateEx(nAssetType);
            }
        }
    }
}

// Members of AssetModule that only AssetModule.AssetSelected.Repeat.cs holds (the rest of that file repeats this class).
namespace CyneTra.AssetModule
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::System.Windows;
    using global::System.Windows.Controls;
    using global::System.Windows.Forms;
    using global::ArcGIS.Core.CIM;
    using global::ArcGIS.Core.Data;
    using global::ArcGIS.Core.Events;
    using global::ArcGIS.Core.Geometry;
    using global::ArcGIS.Core.Internal.CIM;
    using global::ArcGIS.Desktop.Framework;
    using global::ArcGIS.Desktop.Framework.Contracts;
    using global::ArcGIS.Desktop.Framework.Controls;
    using global::ArcGIS.Desktop.Framework.Threading.Tasks;
    using global::ArcGIS.Desktop.Mapping;
    using global::DevExpress.XtraEditors;
    using global::CyneTra.Application;
    using global::CyneTra.Core.Info;
    using global::CyneTra.Core.SWMM;
    using global::CyneTra.Core.Utl;
    using global::CyneTra.Core.Water;
    using Junction = global::CyneTra.Core.Water.Junction;
    using global::CyneTra.Editor;
    using global::Microsoft.VisualBasic;
    using global::Prism.Modularity;
    using global::Unity;
    public partial class AssetModule
    {
 


        /// <summary>
        /// Reads the whole cursor and adds a green character-marker overlay for each asset whose ID
        /// is in pSensorAssetIDDict. A node's point shape is used directly; for anything else the
        /// midpoint of its polyline is used. Each overlay is stored in m_pSWMMLinkages under the
        /// asset ID, so an ID already present is not drawn twice.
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
            // The marker's polygon symbol gets a 0.5-point solid stroke in place of its first
            // symbol layer.
            CIMPolygonSymbol circleSymbol = tempCircleMarker.Symbol;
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
                if (m_pSWMMLinkages.ContainsKey(sID)) continue;
                // The dictionary value holds the sensor's type flags. For example, with nIDType 2,
                // flags 3 pass (2 & 3 = 2) and flags 4 are skipped (2 & 4 = 0).
                if (!pSensorAssetIDDict.ContainsKey(sID)) continue;
                // Skipped when the sensor's flags share no bit with the requested type.
                if ((nIDType & pSensorAssetIDDict[sID]) == 0) continue;
                var jntGeom = feature.GetShape();
                if (jntGeom == null || jntGeom.IsEmpty) continue;

                MapPoint midPnt = null;
                // A node's shape is cast directly to MapPoint, so a non-point shape throws here.
                if (bIsNode) midPnt = (MapPoint)jntGeom;
                else midPnt = GISTools.GetMidPoint((Polyline)jntGeom);
                if (midPnt == null) continue;

                m_pSWMMLinkages.Add(sID, mapView.AddOverlay(midPnt, pCIMSymbol));

                feature = null;
                sID = null;
                jntGeom = null;
                midPnt = null;
            }
        }

        /// <summary>
        /// Draws each listed pipe as a green dashed 2-point line built from the pipe's stored
        /// points. Each listed valve is then marked with a red character marker at its junction's
        /// model X and Y. All handles go into m_pGraphics, so the list must exist before this is
        /// called, and ClearGraphics removes these overlays.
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
                // A pipe with a null record, null points or an empty point list is skipped.
                if (!(pPipeInfo != null && pPipeInfo.Points != null) || pPipeInfo.Points.Count < 1) continue;

                // The stored points are turned into map points with GISTools, and the polyline is
                // built without a spatial reference.
                var pPLine = (Polyline)PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pPipeInfo.Points));
                if (pPLine == null) continue;
                m_pGraphics.Add(mapView.AddOverlay(pPLine, pSymRef));

                pPipeInfo = null;
                pPLine = null;
            }

            var pCircleMarker = SymbolFactory.Instance
                .ConstructMarker(63, "ESRI Default Marker", "Regular", 12, ColorFactory.Instance.RedRGB) as
                CIMCharacterMarker;
            // As with the junction marker, the first symbol layer is replaced by a 0.5-point red
            // stroke.
            var pCircleSym = pCircleMarker.Symbol;
            pCircleSym.SymbolLayers[0] =
                SymbolFactory.Instance.ConstructStroke(ColorFactory.Instance.RedRGB, 0.5, SimpleLineStyle.Solid);
            var pCIMSymbol = SymbolFactory.Instance.ConstructPointSymbol(pCircleMarker).MakeSymbolReference();
            foreach (string sID in pPoundInfo.ValveIDs)
            {
                // Valve IDs are looked up in the junction dictionary; IDs with no junction record
                // are skipped.
                if (!pJntDict.ContainsKey(sID)) continue;
                var pJunction = pJntDict[sID];
                if (pJunction == null) continue;
                var pPnt = MapPointBuilderEx.CreateMapPoint(pJunction.X, pJunction.Y);
                if (pPnt == null) continue;
                m_pGraphics.Add(mapView.AddOverlay(pPnt, pCIMSymbol));

                pJunction = null;
                pPnt = null;
            }
        }
        
        /// <summary>
        /// Finds one feature of the named visible layer and returns it as an AssetInfo, or null
        /// when nothing suitable is found. With a positive search distance, the single closest
        /// feature within that distance is used. Otherwise the first feature meeting the spatial
        /// relation and the where clause is used, and when several match, ones that
        /// SkipAssetReading rejects are passed over. The method can also read the feature's
        /// attributes, zoom to it and flash it.
        /// </summary>
        public static async Task<AssetInfo> GetClosestAssetInfoAsync(int nAssetType, string sLayerName,
            string sIDField, Geometry pGeo, bool bZoom, bool bFlash,
            bool bReadAttributes,
            bool bReadID, SpatialRelationship nSpatilRelate, double rSrearchDistance, string sWhereClause)
        {
            // Returns null before any map access when the layer name or the ID field is empty.
            if (string.IsNullOrEmpty(sLayerName) || string.IsNullOrEmpty(sIDField)) return null;

            var layer = ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(sLayerName, true)
                .OfType<FeatureLayer>().FirstOrDefault();
            if (layer == null) return null;
            // A hidden layer is never searched, even when it exists.
            if (!layer.IsVisible) return null;

            if (rSrearchDistance > 0)
            {
                // The ID field index is found before the closest-feature search, so a layer
                // without the field returns null.
                var nFldIndex = await LayerWrapper.FindFieldAsync(layer, sIDField);
                if (nFldIndex < 0) return null;
                // A negative ObjectID means no feature lies within the search distance.
                var lObjectID = await LayerWrapper.GetClosestObjectID(pGeo, layer, rSrearchDistance, sWhereClause);
                if (lObjectID < 0) return null;
                var pRowCursor = await LayerWrapper.Search(layer, lObjectID);
                if (pRowCursor == null) return null;

                AssetInfo pAssetInfo = null;
                await QueuedTask.Run(async () =>
                {
                    if (pRowCursor.MoveNext())
                    {
                        var feature = pRowCursor.Current as ArcGIS.Core.Data.Feature;
                        if (feature == null) return;
                        var sID = StringHandling.DBObj2Str(feature[nFldIndex]);
                        if (string.IsNullOrEmpty(sIDField)) return;
                        // Attributes are read through DocWinProperty only on request; the
                        // AssetInfo is built in either case.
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

                // Stays null if the cursor has no row or the row is not a Feature.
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
                    // The match count is taken only when the registry exists; without it,
                    // lAssetCount stays 0 and the skip check below never runs.
                    lAssetCount = await LayerWrapper.GetCount(layer, pGeo, sWhereClause, nSpatilRelate);
                    if (lAssetCount < 1) return null;
                    if (pRegInfo.IsWater())
                    {
                        // Model info is fetched only when more than one feature matches, because
                        // the skip check is used only then.
                        if (lAssetCount > 1)
                            pModelInfo = ModelService.GetInstance().ModelInfo;
                    }
                    else
                    {
                        if (lAssetCount > 1)
                            pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                    }
                }

                var pRowCursor = await LayerWrapper.Search(layer, pGeo, nSpatilRelate, sWhereClause);
                if (pRowCursor == null) return null;

                lAssetIndex = 0L;
                return await QueuedTask.Run(async () =>
                {
                    while (pRowCursor.MoveNext())
                    {
                        lAssetIndex++;
                        var feature = pRowCursor.Current as ArcGIS.Core.Data.Feature;
                        // A row that is not a Feature ends the search with null instead of moving
                        // to the next row.
                        if (feature == null) return null;

                        var pAssetInfo = new AssetInfo();
                        pAssetInfo.AssetType = nAssetType;
                        // If neither flag is set, the first feature is returned with only its
                        // asset type; no ID and no geometry are set.
                        if (bReadAttributes || bReadID)
                        {
                            var sID = "";
                            if (!string.IsNullOrEmpty(sIDField))
                            {
                                var nFldIndex = feature.FindField(sIDField);
                                if (nFldIndex > -1)
                                    sID = StringHandling.DBObj2Str(feature[nFldIndex]);
                            }

                            // Only features before the last counted one can be skipped, so the
                            // last candidate is returned whatever its model data is. With three
                            // matches, rows 1 and 2 may be skipped and row 3 is kept. A feature
                            // with an empty ID is never skipped.
                            if (lAssetIndex < lAssetCount && !string.IsNullOrEmpty(sID))
                            {
                                if (pRegInfo.IsWater())
                                {
                                    // The water or sewer overload of SkipAssetReading is chosen by
                                    // the registry's network kind and decides whether this ID is
                                    // passed over.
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

                        // Returns the first feature that was not skipped. If the cursor ends
                        // before one is returned, the result is null.
                        return pAssetInfo;
                    }

                    return null;
                });
            }
        }
    }
}
