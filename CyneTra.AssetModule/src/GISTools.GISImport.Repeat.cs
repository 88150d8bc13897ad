/*
 * Imports records from a map layer or standalone table into an asset layer and into the in-memory
 * water or SWMM model. It first checks the settings, finds the target feature class, and opens a
 * cursor on the source: the selected features if any are selected, otherwise all rows matching the
 * query. It then makes sure a model exists and, for point-to-link pump or valve conversion, finds
 * the pipe and junction layers. A single QueuedTask walks the source cursor. Each row either
 * updates an asset that already exists in the model or inserts a new one through a buffered insert
 * cursor, which is flushed at the end. The row count reported at the end is shared across all of
 * these steps.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static CyneTra.AssetModule.AssetModule;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Import GIS data
    /// Export GIS data
    /// Read record from GIS layers
    /// </summary>
    public partial class GISTools
    {
        /// <summary>
        /// Import GIS data
        /// </summary>
        /// <param name="pImportSettings"></param>
        /// <returns>true if success, otherwise false</returns>
        public static async Task<bool> ImportGISDataAsync(ImportSettings pImportSettings, ProgressStatusInfo pStatusInfo = null)
        {
            // Registry info supplies the target layer mappings and decides whether an asset type
            // is a pump, valve, pipe or node. It also decides whether the water or the SWMM model
            // is used, and it is read on nearly every step below.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;

            // Table is the name used to look up the source layer or standalone table in the active
            // map.
            if (string.IsNullOrEmpty(pImportSettings.Table))
            {
                ServiceModule.ShowMsg("Datasource is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return false;
            }

            if (string.IsNullOrEmpty(pImportSettings.IDField))
            {
                ServiceModule.ShowMsg("ID field is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return false;
            }

            // This ID field belongs to the target asset layer, while pImportSettings.IDField is
            // read from the source rows. The two names can differ.
            string sAssetIDField = pRegInfo.LayerMappingInfo(pImportSettings.AssetType).IDField;

            if (string.IsNullOrEmpty(sAssetIDField))
            {
                ServiceModule.ShowMsg("Asset ID field is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return false;
            }

            Dictionary<string, string> pTwinMapping = pImportSettings.TwinMappings;
            Dictionary<string, string> pAssetMapping = pImportSettings.AssetMappings;
            Dictionary<string, string> pInfoMapping = pImportSettings.InfoMappings;
            // A null mapping dictionary and an empty one are treated the same way: as no mapping.
            bool bHasTwinMapping = pTwinMapping != null && pTwinMapping.Count > 0;
            bool bHasAssetMapping = pAssetMapping != null && pAssetMapping.Count > 0;
            bool bHasInfoMapping = pInfoMapping != null && pInfoMapping.Count > 0;
            // Geometry update is honoured only for feature class sources, because a table row has
            // no shape to copy.
            bool bUpdateGeometry = pImportSettings.UpdateGeometry && pImportSettings.DatasourceType == DatasetType.FeatureClass;

            // In update mode each row is only looked up, so at least one of twin, info or asset
            // mapping, or geometry update, must be active to change anything. Insert mode always
            // writes a shape and an ID, so its mappings are optional.
            if (pImportSettings.UpdateExisting && !bHasTwinMapping && !bUpdateGeometry && !bHasAssetMapping && !bHasInfoMapping)
            {
                ServiceModule.ShowMsg("Nothing to update since there is no data mapping defined.", CyneTra.Core.Common.MessageCategory.Error);
                return false;
            }
            // New assets need a shape, which a table source lacks.
            if (!pImportSettings.UpdateExisting && pImportSettings.DatasourceType != DatasetType.FeatureClass)
            {
                ServiceModule.ShowMsg("Could not insert new assets since the datasource has no geometry.", CyneTra.Core.Common.MessageCategory.Error);
                return false;
            }

            FeatureLayer pAssetLayer = null;
            FeatureClass pFeatureClass = null;

            // The target is the map layer registered for the asset type. Inserts and geometry
            // updates go through its feature class.
            pAssetLayer = GetAssetLayer(pImportSettings.AssetType);

            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find target layer.", CyneTra.Core.Common.MessageCategory.Error);
                return false;
            }

            pFeatureClass = await LayerWrapper.GetFeatureClass(pAssetLayer);

            if (pFeatureClass == null)
            {
                ServiceModule.ShowMsg("The target layer is invalid.", CyneTra.Core.Common.MessageCategory.Error);
                return false;
            }

            // Conversion flags are set only for a point source feeding a pump or valve type.
            // nTotal stays 0 for a standalone table, and that case is handled before the progress
            // is computed.
            bool bConvertPump = false;
            bool bConvertValve = false;
            int nTotal = 0;
            RowCursor pGISCursor = null;

            if (pImportSettings.DatasourceType == DatasetType.FeatureClass)
            {
                // The search includes layers nested in group layers, and the first feature layer
                // with the name is used. If none is found, pGISCursor stays null and the check
                // after this block stops the import.
                FeatureLayer pGISLayer = MapView.Active.Map.FindLayers(pImportSettings.Table, true).OfType<FeatureLayer>().FirstOrDefault();

                if (pGISLayer != null)
                {
                    // The pump case is tested first, so a pump asset type never reaches the valve
                    // branch. For example, a point source with ConvertPump set and a pump asset
                    // type gives bConvertPump = true and bConvertValve = false.
                    if (pImportSettings.ConvertPump && pRegInfo.IsPump(pImportSettings.AssetType))
                    {
                        esriGeometryType nShapeType = LayerWrapper.ShapeType(pGISLayer);
                        bConvertPump = nShapeType == esriGeometryType.esriGeometryPoint;
                    }
                    else if (pImportSettings.ConvertValve && pRegInfo.IsValve(pImportSettings.AssetType))
                    {
                        esriGeometryType nShapeType = LayerWrapper.ShapeType(pGISLayer);
                        bConvertValve = nShapeType == esriGeometryType.esriGeometryPoint;
                    }

                    // With conversion on, the inserted shape comes from the converted object
                    // rather than the source. Only without conversion must the source and target
                    // shape types match.
                    if (bUpdateGeometry && !bConvertPump && !bConvertValve)
                    {
                        if (LayerWrapper.ShapeType(pGISLayer) != LayerWrapper.ShapeType(pAssetLayer))
                        {
                            ServiceModule.ShowMsg("Could not update geometry since the source layer has a different shape type.", CyneTra.Core.Common.MessageCategory.Error);
                            return false;
                        }
                    }

                    // Reading the selection and opening cursors must happen on the queued task
                    // thread. The lambda writes pGISCursor and nTotal into the outer variables,
                    // and both are read only after this await completes.
                    await QueuedTask.Run(async () =>
                    {
                        Selection pSelection = (Selection)pGISLayer.GetSelection();

                        // A non-empty selection limits the import to selected features, with the
                        // query still applied. nTotal is then the selection size, which only
                        // drives progress.
                        if (pSelection != null && pSelection.GetCount() > 0)
                        {
                            pGISCursor = await LayerWrapper.Search(pSelection, pImportSettings.Query, string.Empty);
                            nTotal = (int)pSelection.GetCount();
                        }
                        else
                        {
                            pGISCursor = await LayerWrapper.Search(pGISLayer, pImportSettings.Query, string.Empty);

                            long lCount = await LayerWrapper.GetCount(pGISLayer, pImportSettings.Query);
                            nTotal = (int)lCount;
                        }
                    });
                }
            }
            else
            {
                // A standalone table source leaves nTotal at 0, because no count is taken here.
                StandaloneTable pStandaloneTable = MapView.Active.Map.FindStandaloneTables(pImportSettings.Table).FirstOrDefault();

                if (pStandaloneTable != null)
                {
                    pGISCursor = await LayerWrapper.Search(pStandaloneTable, pImportSettings.Query, string.Empty);
                }
            }

            if (pGISCursor == null)
            {
                ServiceModule.ShowMsg("Could not locate source GIS data.", CyneTra.Core.Common.MessageCategory.Error);
                return false;
            }

            // This index is used for every source row to read the asset ID. Rows without a usable
            // ID are skipped later.
            int nIDFieldIndex = await LayerWrapper.FindFieldAsync(pGISCursor, pImportSettings.IDField);

            if (nIDFieldIndex < 0)
            {
                ServiceModule.ShowMsg("Could not locate ID field " + pImportSettings.IDField + " in the datasouce.", CyneTra.Core.Common.MessageCategory.Error);
                return false;
            }

            /// Start processing
            /// 
            WaterModelInfo pWaterModelInfo = null;
            SWMMModelInfo pSWMMModelInfo = null;

            // Exactly one of the two model variables is set after this block: the water model for
            // a water registry, otherwise the SWMM model.
            if (pRegInfo.IsWater())
            {
                pWaterModelInfo = ModelService.GetInstance().ModelInfo;

                // Updating needs assets already in the model. Inserting can start from an empty
                // model, which is created and stored on the model service so that the inserted
                // assets are kept there.
                if (pImportSettings.UpdateExisting && pWaterModelInfo == null)
                {
                    ServiceModule.ShowMsg("Could not update existing data since the digital twin is empty.", CyneTra.Core.Common.MessageCategory.Error);
                    return false;
                }

                if (pWaterModelInfo == null)
                {
                    ModelService.GetInstance().ModelInfo = new WaterModelInfo();
                    pWaterModelInfo = ModelService.GetInstance().ModelInfo;
                }
            }
            else
            {
                pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;

                if (pImportSettings.UpdateExisting && pSWMMModelInfo == null)
                {
                    ServiceModule.ShowMsg("Could not update existing data since the digital twin is empty.", CyneTra.Core.Common.MessageCategory.Error);
                    return false;
                }

                if (pSWMMModelInfo == null)
                {
                    ModelService.GetInstance().SWMMModelInfo = new SWMMModelInfo();
                    pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                }
            }

            FeatureLayer pPipeLayer = null;
            int nPipeIDFldIndex = -1;

            FeatureClass pJunctionFeatureClass = null;
            int nJunctionIDFldIndex = -1;

            // Converting a point pump or valve into a link depends on pipes or conduits already in
            // the model and on the pipe layer. These are checked once here so the loop can pass
            // them straight to the conversion calls.
            if (bConvertPump || bConvertValve)
            {
                if (pRegInfo.IsWater())
                {
                    if (pWaterModelInfo.Pipes == null || pWaterModelInfo.Pipes.Count < 1)
                    {
                        ServiceModule.ShowMsg("Could not convert pipes.  No pipe information can be found.", CyneTra.Core.Common.MessageCategory.Error);
                        return false;
                    }
                }
                else
                {
                    if (pSWMMModelInfo.Conduits == null || pSWMMModelInfo.Conduits.Count < 1)
                    {
                        ServiceModule.ShowMsg("Could not convert pipes.  No conduit information can be found.", CyneTra.Core.Common.MessageCategory.Error);
                        return false;
                    }
                }

                pPipeLayer = GetPipeLayer();

                if (pPipeLayer == null)
                {
                    ServiceModule.ShowMsg("Could not find pipe layer.", CyneTra.Core.Common.MessageCategory.Error);
                    return false;
                }

                nPipeIDFldIndex = await LayerWrapper.FindFieldAsync(pPipeLayer, pRegInfo.GetPipeLayerMappingInfo().IDField);

                if (nPipeIDFldIndex < 0)
                {
                    ServiceModule.ShowMsg("Could not locate pipe ID field.", CyneTra.Core.Common.MessageCategory.Error);
                    return false;
                }

                // When InsertLinkJnt is set, the conversion calls also need the junction feature
                // class and its ID field. A failure to find any of them stops the import before
                // any row is read.
                if (pRegInfo.InsertLinkJnt)
                {
                    FeatureLayer pJntFeatureLayer = GetJunctionLayer();

                    if (pJntFeatureLayer == null)
                    {
                        ServiceModule.ShowMsg("Could not find junction layer.", CyneTra.Core.Common.MessageCategory.Error);
                        return false;
                    }

                    nJunctionIDFldIndex = await LayerWrapper.FindFieldAsync(pJntFeatureLayer, pRegInfo.GetJunctionLayerMappingInfo().IDField);

                    if (nJunctionIDFldIndex < 0)
                    {
                        ServiceModule.ShowMsg("Could not locate junction ID field.", CyneTra.Core.Common.MessageCategory.Error);
                        return false;
                    }

                    pJunctionFeatureClass = await LayerWrapper.GetFeatureClass(pJntFeatureLayer);

                    if (pJunctionFeatureClass == null)
                    {
                        ServiceModule.ShowMsg("Junction layer is invalid.", CyneTra.Core.Common.MessageCategory.Error);
                        return false;
                    }
                }
            }

            // The ID set is built only for inserts. It holds node IDs or link IDs according to the
            // asset type, and raingages have their own set in the SWMM model.
            HashSet<string> pAssetIDSet = null;

            if (!pImportSettings.UpdateExisting)
            {
                if (pRegInfo.IsWater())
                    pAssetIDSet = pWaterModelInfo.GetIDSet(pRegInfo.IsNode(pImportSettings.AssetType, false));
                else
                    if(pImportSettings.AssetType == (int)SewerAssetType.Raingage)
                    pAssetIDSet = pSWMMModelInfo.GetRaingageIDSet();
                else
                    pAssetIDSet = pSWMMModelInfo.GetIDSet(pRegInfo.IsNode(pImportSettings.AssetType, false));
            }

            int nTotalUpdated = 0;
            InfoTable pInfoTable = null;

            // The info table receives the information records read through InfoMappings for each
            // asset ID.
            if (bHasInfoMapping)
                pInfoTable = ModelService.GetInstance().GetInfoTable(pImportSettings.AssetType);

            // All reading and editing runs inside this one queued task. A return inside the lambda
            // ends only the lambda, so the method still shows the total and returns true
            // afterwards.
            await QueuedTask.Run(async () =>
            {
                InsertCursor insertCursor = null;
                RowBuffer rowBuffer = null;

                int nAssetIDFldIndex = -1;
                int nAssetActiveFldIndex = -1;
                bool bTwinUpdated = false;

                if (!pImportSettings.UpdateExisting)
                {
                    /// Initialize some vars
                    /// 
                    insertCursor = pFeatureClass.CreateInsertCursor();
                    // One row buffer is reused for every inserted row. A value written for one row
                    // stays in the buffer until a later row writes that field again.
                    rowBuffer = pFeatureClass.CreateRowBuffer();
                    nAssetIDFldIndex = rowBuffer.FindField(sAssetIDField);

                    if (nAssetIDFldIndex == -1)
                    {
                        ServiceModule.ShowMsg("Could not locate asset ID field " + sAssetIDField + ".", CyneTra.Core.Common.MessageCategory.Error);
                        return;
                    }

                    // The Active field is optional. FindField gives -1 when it is missing, and the
                    // write below is then skipped.
                    nAssetActiveFldIndex = rowBuffer.FindField("Active");
                }

                /// Doing looping
                /// 
                if (nTotal <= 0)
                    nTotal = 1;

                /// Extra room reserved for saving data
                nTotal += nTotal / 100;

                // nTotal gets a floor of 1 so the percentage never divides by zero, and 1% is
                // added to leave room for saving. For example, 250 rows give nTotal 252, and the
                // last row reports (100*249)/252 = 98 percent.
                if (pStatusInfo != null)
                    pStatusInfo.NumberToCompute = nTotal;

                int nCounter = 0;

                // The loop walks the source cursor to its end. The per-row skips continue with the
                // next row, so one bad record never stops the import.
                while (pGISCursor.MoveNext())
                {
                    if (pStatusInfo != null)
                    {
                        /// Check if user request to cancel
                        /// 
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            // Cancelling marks the background worker's event args as cancelled. It
                            // also ends the lambda, so no further rows are read.
                            pStatusInfo.WorkEventArgs.Cancel = true;

                            if (!pImportSettings.UpdateExisting)
                                insertCursor.Flush();

                            return;
                        }

                        // The percentage uses the counter before it is incremented. It is reported
                        // only when it rises, so each whole percent is sent to the worker once.
                        int percentComplete = (100 * nCounter) / nTotal;

                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }

                        nCounter++;
                    }

                    /// Start read data
                    /// 
                    Row pRow = pGISCursor.Current;
                    // A row whose ID converts to an empty string is skipped without a message and
                    // is not counted.
                    string sAssetID = StringHandling.DBObj2Str(pRow[nIDFieldIndex]);

                    if (!string.IsNullOrEmpty(sAssetID))
                    {
                        object pObj;

                        if (pImportSettings.UpdateExisting)
                        {
                            /// Check if the asset exists
                            /// 
                            if (pRegInfo.IsWater())
                            {
                                // In update mode the model must already hold an element of this
                                // asset type with the same ID. The returned element is the object
                                // that the mappings change in place.
                                pObj = pWaterModelInfo.GetModelElmInfo((WaterAssetType)pImportSettings.AssetType, sAssetID);
                            }
                            else
                            {
                                pObj = pSWMMModelInfo.GetModelElmInfo((SewerAssetType)pImportSettings.AssetType, sAssetID);
                            }

                            if (pObj == null)
                            {
                                /// Just ignore this record
                                /// 
                                ServiceModule.ShowMsg("Asset " + sAssetID + " does not exist.", CyneTra.Core.Common.MessageCategory.Error);
                                continue;
                            }
                        }
                        else
                        {
                            /// Make sure there is no duplication
                            /// 
                            if (pAssetIDSet == null)
                                pAssetIDSet = new HashSet<string>();

                            // The set holds both the IDs already in the model and those inserted
                            // earlier in this run. A repeated ID in the source is therefore
                            // rejected after its first occurrence.
                            if (pAssetIDSet.Contains(sAssetID))
                            {
                                ServiceModule.ShowMsg("Asset " + sAssetID + " already exists.", CyneTra.Core.Common.MessageCategory.Error);
                                continue;
                            }

                            // A registry default record is used as a template when there is one.
                            // Otherwise a blank asset object of the right kind is created.
                            pObj = pRegInfo.GetDefaultAssetRecord(pImportSettings.AssetType);

                            if (pObj == null)
                                pObj = ModelWrapper.GetNewAssetObject(pRegInfo.IsWater(), pImportSettings.AssetType);

                            // The ID is added before geometry processing. A row that fails later
                            // on still blocks the same ID in the rows that follow.
                            pAssetIDSet.Add(sAssetID);

                            /// Is this pipe?
                            /// 
                            if (pRegInfo.EditAutoLength)
                            {
                                // Pipe length comes from the source shape in its spatial reference
                                // units, rounded to two decimals. For example, 123.456 becomes
                                // 123.46 and is stored as a float on the Pipe or Conduit.
                                if (pRegInfo.IsPipe(pImportSettings.AssetType))
                                {
                                    Feature pFeature = (Feature)pRow;
                                    Geometry pGeometry = pFeature.GetShape();
                                    double rLen = GeometryEngine.Instance.Length(pGeometry);
                                    rLen = Math.Round(rLen, 2);

                                    if (pRegInfo.IsWater())
                                    {
                                        Pipe pPipe = (Pipe)pObj;
                                        pPipe.Length = (float)rLen;
                                    }
                                    else
                                    {
                                        Conduit pPipe = (Conduit)pObj;
                                        pPipe.Length = (float)rLen;
                                    }
                                }
                            }
                        }

                        /// Update twin
                        /// 
                        if (bHasTwinMapping || bHasInfoMapping)
                        {
                            // ReadRowObject returns the object to keep using for this row. A null
                            // result is skipped by the check that follows.
                            if (bHasTwinMapping)
                                pObj = LayerWrapper.ReadRowObject(pRow, pObj, pImportSettings.TwinMappings);

                            // Information records are keyed by the asset ID, not by the model
                            // object.
                            if (bHasInfoMapping)
                                LayerWrapper.ReadRowInformationRecord(pRow, sAssetID, pInfoTable, pImportSettings.InfoMappings);

                            // The row counts as updated once the twin or info mapping ran, even if
                            // a later step skips it. bTwinUpdated is never reset, and since the
                            // mapping flags are fixed, the later counting steps do not count the
                            // same row again.
                            nTotalUpdated++;
                            bTwinUpdated = true;
                        }

                        if (pObj == null)
                        {
                            continue;
                        }

                        /// Insert new asset
                        /// 
                        if (!pImportSettings.UpdateExisting)
                        {
                            /// Process geometry
                            Feature pFeature = (Feature)pRow;
                            // The cast to Feature holds because inserts are allowed only for
                            // feature class sources.
                            Geometry pGeometry = pFeature.GetShape();

                            if (bConvertPump || bConvertValve)
                            {
                                if (pRegInfo.InsertLinkJnt)
                                {
                                    if (pRegInfo.IsWater())
                                    {
                                        // With InsertLinkJnt set, the conversion call also gets
                                        // the junction feature class and the asset ID field index.
                                        // If conversion fails, the row is skipped and nothing is
                                        // inserted for it.
                                        if (!await ConvertPumpValveAsync(bConvertPump, pWaterModelInfo, pObj, pGeometry, sAssetID, pPipeLayer, nPipeIDFldIndex, pJunctionFeatureClass, nAssetIDFldIndex))
                                        {
                                            ServiceModule.ShowMsg("Could not convert " + (bConvertPump ? "pump " : "valve ") + sAssetID + ".", CyneTra.Core.Common.MessageCategory.Error);
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        // The SWMM overloads take no pump flag, and their failure
                                        // message always names a pump.
                                        if (!await ConvertPumpValveAsync(pSWMMModelInfo, pObj, pGeometry, sAssetID, pPipeLayer, nPipeIDFldIndex, pJunctionFeatureClass, nAssetIDFldIndex))
                                        {
                                            ServiceModule.ShowMsg("Could not convert pump " + sAssetID + ".", CyneTra.Core.Common.MessageCategory.Error);
                                            continue;
                                        }
                                    }
                                }
                                else
                                {
                                    if (pRegInfo.IsWater())
                                    {
                                        if (!await ConvertPumpValveAsync(bConvertPump, pWaterModelInfo, pObj, pGeometry, pPipeLayer, nPipeIDFldIndex))
                                        {
                                            ServiceModule.ShowMsg("Could not convert " + (bConvertPump ? "pump " : "valve ") + sAssetID + ".", CyneTra.Core.Common.MessageCategory.Error);
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        if (!await ConvertPumpValveAsync(pSWMMModelInfo, pObj, pGeometry, pPipeLayer, nPipeIDFldIndex))
                                        {
                                            ServiceModule.ShowMsg("Could not convert pump " + sAssetID + ".", CyneTra.Core.Common.MessageCategory.Error);
                                            continue;
                                        }
                                    }

                                    // Connected pipes are deleted only in the branch without
                                    // junction insertion, and only after a successful conversion.
                                    DeleteConnectedPipes(pGeometry, pPipeLayer);
                                }

                                // For converted assets, the inserted shape is built from the
                                // converted model object, not from the source point.
                                rowBuffer["Shape"] = ModelWrapper.GetAssetGeometry(pRegInfo.IsWater(), pObj);
                            }
                            else
                            {
                                /// Do I need to convert 3D feature to 2D one?
                                /// 
                                if (pGeometry.HasZ)
                                {
                                    // Z values are dropped before insert. Points and polygons are
                                    // rebuilt with HasZ off, and polylines are rebuilt from their
                                    // vertex list. Any exception skips the row with a message.
                                    try
                                    {
                                        if (pGeometry is MapPoint)
                                        {
                                            MapPointBuilderEx mapPointBuilder = new MapPointBuilderEx((MapPoint)pGeometry);
                                            mapPointBuilder.HasZ = false;
                                            rowBuffer["Shape"] = mapPointBuilder.ToGeometry();
                                        }
                                        else if (pGeometry is Polyline)
                                        {
                                            List<Vertix> pConvertGeo = GetVertixPoints(pGeometry);

                                            if (pConvertGeo == null)
                                            {
                                                // A polyline whose vertex list comes back null is
                                                // skipped without a message.
                                                continue;
                                            }

                                            rowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GetMapPoints(pConvertGeo));

                                        }
                                        else if (pGeometry is Polygon)
                                        {
                                            PolygonBuilderEx polygonBuilder = new PolygonBuilderEx((Polygon)pGeometry);
                                            polygonBuilder.HasZ = false;
                                            rowBuffer["Shape"] = polygonBuilder.ToGeometry();
                                        }
                                    }
                                    catch (Exception frm)
                                    {
                                        ServiceModule.ShowMsg(sAssetID + "'s geometry record is invalid. " + frm.Message, CyneTra.Core.Common.MessageCategory.Error);
                                        continue;
                                    }
                                }
                                else
                                {
                                    rowBuffer["Shape"] = pGeometry;
                                }
                            }
                            

                            /// Write asset ID
                            /// 
                            rowBuffer[nAssetIDFldIndex] = sAssetID;

                            /// Write active field
                            /// 
                            if (nAssetActiveFldIndex >= 0)
                                rowBuffer[nAssetActiveFldIndex] = 1;

                            /// Proceed update asset information
                            /// 
                            List<Vertix> pVertexList = GetVertixPoints(pGeometry);

                            // The model receives the vertex list of the source shape, which for a
                            // converted pump or valve is the source point rather than the shape
                            // written to the buffer.
                            if (pRegInfo.IsWater())
                            {
                                pWaterModelInfo.InsertAsset((WaterAssetType)pImportSettings.AssetType, pObj, sAssetID, pVertexList);
                            }
                            else
                            {
                                pSWMMModelInfo.InsertAsset((SewerAssetType)pImportSettings.AssetType, pObj, sAssetID, pVertexList);
                            }

                            /// Process additional mapping
                            /// 
                            if (bHasAssetMapping)
                            {
                                // Asset mapping copies source fields into the buffer last, after
                                // the shape, the ID and the Active flag are set.
                                rowBuffer = (RowBuffer)LayerWrapper.MapRowObject(pRow, rowBuffer, pAssetMapping);
                            }

                            // Insert only buffers the row. The rows are committed by the Flush
                            // after the loop.
                            insertCursor.Insert(rowBuffer);

                            if (!bTwinUpdated)
                            {
                                nTotalUpdated++;
                            }
                        }
                        else
                        {
                            if (bHasAssetMapping || bUpdateGeometry)
                            {
                                // The target feature is found by its asset ID in the asset layer.
                                // If there is no match, the layer is left alone, although the twin
                                // mapping above has already changed the model.
                                Row pUpdateRow = await LayerWrapper.GetFeatureByID(pAssetLayer, sAssetIDField, sAssetID);

                                if (pUpdateRow != null)
                                {
                                    if (bHasAssetMapping)
                                        pUpdateRow = (Row)LayerWrapper.MapRowObject(pRow, pUpdateRow, pAssetMapping);

                                    if (bUpdateGeometry)
                                    {
                                        /// If the spatial reference of the geometry is different than that of the Feature Class, the geometry will be projected to the FC's spatial reference.
                                        /// Therefore, need to set MSZ again.
                                        /// Also, need to remove z-aware flag
                                        /// 
                                        Feature pFeature = (Feature)pUpdateRow;
                                        Feature pSourceFeature = (Feature)pRow;

                                        try
                                        {
                                            // The source shape is copied without Z, and the model
                                            // element gets the same vertices. An exception in
                                            // these steps is ignored, and the row is still stored.
                                            Geometry pGeometry = DisableZAware(pSourceFeature.GetShape());
                                            pFeature.SetShape(pGeometry);

                                            if (pRegInfo.IsWater())
                                                WaterModelInfo.UpdateGeometry(pObj, GetVertixPoints(pGeometry));
                                            else
                                                SWMMModelInfo.UpdateGeometry(pObj, GetVertixPoints(pGeometry));
                                        }
                                        catch (Exception)
                                        {

                                        }
                                    }

                                    // Each updated row is written right away, unlike the inserts,
                                    // which wait for the flush.
                                    pUpdateRow.Store();

                                    if (!bTwinUpdated)
                                    {
                                        nTotalUpdated++;
                                    }
                                }
                            }
                        }
                    }
                }

                if (!pImportSettings.UpdateExisting)
                {
                    // The inserts are buffered, and Flush commits them. A cancellation flushes
                    // the rows buffered so far before it returns.
                    insertCursor.Flush();
                }
            });

            // The total counts inserted or updated rows plus twin-mapped rows, and it is always
            // shown with the error category. The method returns true whenever it gets past the
            // checks before the processing loop.
            ServiceModule.ShowMsg("Total imported assets: " + nTotalUpdated, CyneTra.Core.Common.MessageCategory.Error);
            return true;
        }
    }
}
