/*
 * Imports rows from a map layer or standalone table into an asset type's feature layer and into
 * the in-memory water or sewer model held by `ModelService`. It first checks the settings, the
 * mappings and the target layer. It then opens a cursor on the source and resolves the fields that
 * conversion needs. One `QueuedTask` walks the cursor and does one of two jobs. In insert mode it
 * adds new features through a shared insert cursor and registers each new object in the model. In
 * update mode it changes model objects and target features that already exist. The water or sewer
 * choice from `AssetRegInfo` picks the model type, the ID sets and the conversion overloads used
 * on every path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraPrinting.Native;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using CyneTra.Core.Utl;
using CyneTra.ArcGISNative;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Editing;
using CyneTra.Application;
using ArcGIS.Desktop.Mapping;


namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// Returns false when any check before the edit task fails, and shows a warning for it.
        /// Early exits inside the edit task, such as a missing asset ID field or a cancellation,
        /// leave only the lambda. In those cases the method still shows the count and returns true.
        /// </summary>
        public static async Task<bool> ImportGISDataAsync(ImportSettings pImportSettings, ProgressStatusInfo pStatusInfo = null)
        {

            // The registry info drives every water or sewer choice below, and it supplies each
            // layer mapping and flag such as `InsertLinkJnt` and `EditAutoLength`.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;

            if (string.IsNullOrEmpty(pImportSettings.Table))
            {
                ServiceModule.ShowMsg("Datasource is empty.", MessageCategory.Warning);
                return false;
            }
            if (string.IsNullOrEmpty(pImportSettings.IDField))
            {
                ServiceModule.ShowMsg("ID field is empty.", MessageCategory.Warning);
                return false;
            }

            // This is the ID field on the target asset layer. It is separate from `IDField`, which
            // names the ID column in the source data.
            string sAssetIDField = pRegInfo.LayerMappingInfo(pImportSettings.AssetType).IDField;
            if (string.IsNullOrEmpty(sAssetIDField))
            {
                ServiceModule.ShowMsg("Asset ID field is empty.", MessageCategory.Warning);
                return false;
            }

            Dictionary<string, string> pTwinMapping = pImportSettings.TwinMappings;
            Dictionary<string, string> pAssetMapping = pImportSettings.AssetMappings;
            Dictionary<string, string> pInfoMapping = pImportSettings.InfoMappings;

            // A mapping counts as present only when it is non-null and has at least one entry. A
            // null dictionary and an empty one are treated alike.
            bool bHasTwinMapping = pTwinMapping != null && pTwinMapping.Count > 0;
            bool bHasAssetMapping = pAssetMapping != null && pAssetMapping.Count > 0;
            bool bHasInfoMapping = pInfoMapping != null && pInfoMapping.Count > 0;
            // Geometry can be updated only from a feature layer source (`DatasourceType` 0),
            // because a table source has no shapes to copy.
            bool bUpdateGeometry = pImportSettings.UpdateGeometry && pImportSettings.DatasourceType == 0;
            // In update mode at least one kind of change must be asked for: twin fields, asset
            // fields, info fields or geometry. Otherwise the run would touch nothing.
            if (pImportSettings.UpdateExisting && !bHasTwinMapping && !bUpdateGeometry && !bHasAssetMapping && !bHasInfoMapping)
            {
                ServiceModule.ShowMsg("Nothing to update since there is no data mapping defined.", MessageCategory.Warning);
                return false;
            }
            // New assets need a shape, which a table source (DatasourceType other than 0) lacks.
            if (!pImportSettings.UpdateExisting && pImportSettings.DatasourceType != 0)
            {
                ServiceModule.ShowMsg("Could not insert new assets since the datasource has no geometry.", MessageCategory.Warning);
                return false;
            }

            FeatureLayer pAssetLayer = null;
            FeatureClass pFeatureClass = null;
            pAssetLayer = AssetModule.GetAssetLayer(pImportSettings.AssetType);
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find target layer.", MessageCategory.Warning);
                return false;
            }
            // The feature class is needed later to create the insert cursor and the row buffer
            // that new assets are written through.
            pFeatureClass = await LayerWrapper.GetFeatureClass(pAssetLayer);
            if (pFeatureClass == null)
            {
                ServiceModule.ShowMsg("The target layer is invalid.", MessageCategory.Warning);
                return false;
            }
            // These become true only when the source layer holds points and the target type is a
            // pump or valve. Pump is tested first, so at most one of them is set.
            bool bConvertPump = false;
            bool bConvertValve = false;

            // `nTotal` feeds the progress percentage. It is set only in the feature layer branch
            // and stays 0 for table sources.
            int nTotal = 0;
            RowCursor pGISCursor = null;
            if (pImportSettings.DatasourceType == 0)
            {
                // The source layer is found by name in the active map, searching group layers too.
                // If no feature layer matches, the cursor stays null and the later check reports
                // that the source could not be found.
                FeatureLayer pSFeatureLayer = MapView.Active.Map.FindLayers(pImportSettings.Table, true).OfType<FeatureLayer>().FirstOrDefault();
                if (pSFeatureLayer != null)
                {
                    if (pImportSettings.ConvertPump && pRegInfo.IsPump(pImportSettings.AssetType))
                    {
                        esriGeometryType nShapeType = LayerWrapper.ShapeType(pSFeatureLayer);
                        bConvertPump = nShapeType == esriGeometryType.esriGeometryPoint;
                    }
                    else if (pImportSettings.ConvertValve && pRegInfo.IsValve(pImportSettings.AssetType))
                    {
                        esriGeometryType nShapeType = LayerWrapper.ShapeType(pSFeatureLayer);
                        bConvertValve = nShapeType == esriGeometryType.esriGeometryPoint;
                    }
                    // The shape type check is skipped during conversion, because a point source is
                    // written as a link asset and the types differ on purpose.
                    if (bUpdateGeometry && !bConvertPump && !bConvertValve)
                    {
                        if (LayerWrapper.ShapeType(pSFeatureLayer) != LayerWrapper.ShapeType(pAssetLayer))
                        {
                            ServiceModule.ShowMsg("Could not update geometry since the source layer has a different shape type.", MessageCategory.Warning);
                            return false;
                        }
                    }

                    // Selection and search calls run on the ArcGIS worker thread. If anything is
                    // selected, only the selected features are read, with the query applied to
                    // them, and the count is the selection size.
                    await QueuedTask.Run(async () =>
                    {
                        Selection pSelection = pSFeatureLayer.GetSelection();
                        if (pSelection != null && pSelection.GetCount() > 0)
                        {
                            pGISCursor = await LayerWrapper.Search(pSelection, pImportSettings.Query, "");
                            nTotal = (int)pSelection.GetCount();
                        }
                        else
                        {
                            pGISCursor = await LayerWrapper.Search(pSFeatureLayer, pImportSettings.Query, "");
                            long lTotal = await LayerWrapper.GetCount(pSFeatureLayer, pImportSettings.Query);
                            nTotal = (int)lTotal;
                        }
                    }
                    );
                }
            }
            else
            {
                // Standalone tables are matched by name. A table source gives no count, so
                // progress works from the fallback total.
                StandaloneTable pSTable = (StandaloneTable)(MapView.Active.Map.FindStandaloneTables(pImportSettings.Table).FirstOrDefault());
                if (pSTable != null)
                {
                    pGISCursor = await LayerWrapper.Search(pSTable, pImportSettings.Query, "");
                }
            }
            if (pGISCursor == null)
            {
                ServiceModule.ShowMsg("Could not locate source GIS data.", MessageCategory.Warning);
                return false;
            }

            // The index is resolved once on the cursor and then used to read the ID of every
            // source row.
            int nIDFieldIndex = await LayerWrapper.FindFieldAsync(pGISCursor, pImportSettings.IDField);
            if (nIDFieldIndex < 0)
            {
                ServiceModule.ShowMsg("Could not locate ID field " + pImportSettings.IDField + " in the datasource.", MessageCategory.Warning);
                return false;
            }

            WaterModelInfo pWaterModelInfo = null;
            SWMMModelInfo pSWMMModelInfo = null;
            // Update mode needs an existing model to find objects in. Insert mode creates an empty
            // model when none exists and stores it back in `ModelService`, so later readers see
            // the same instance.
            if (pRegInfo.IsWater())
            {
                pWaterModelInfo = ModelService.GetInstance().ModelInfo;
                if (pImportSettings.UpdateExisting && pWaterModelInfo == null)
                {
                    ServiceModule.ShowMsg("Could not update existing data since the digital twin is empty.", MessageCategory.Warning);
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
                    ServiceModule.ShowMsg("Could not update existing data since the digital twin is empty.", MessageCategory.Warning);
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
            // The conversion routines take the pipe layer and its ID field index. So the model
            // must already hold pipes or conduits, and the pipe layer and its ID field must
            // resolve, before any row is read.
            if (bConvertPump | bConvertValve)
            {

                if (pRegInfo.IsWater())
                {
                    if (pWaterModelInfo.Pipes == null || pWaterModelInfo.Pipes.Count < 1)
                    {
                        ServiceModule.ShowMsg("Could not convert pipes.  No pipe information can be found.", MessageCategory.Warning);
                        return false;
                    }
                }
                else
                {
                    if (pSWMMModelInfo.Conduits == null || pSWMMModelInfo.Conduits.Count < 1)
                    {
                        ServiceModule.ShowMsg("Could not convert pipes.  No conduit information can be found.", MessageCategory.Warning);
                        return false;
                    }
                }
                pPipeLayer = AssetModule.GetPipeLayer();
                if (pPipeLayer == null)
                {
                    ServiceModule.ShowMsg("Could not find pipe layer.", MessageCategory.Warning);
                    return false;
                }
                nPipeIDFldIndex = await LayerWrapper.FindFieldAsync(pPipeLayer, pRegInfo.GetPipeLayerMappingInfo().IDField);

                if (nPipeIDFldIndex < 0)
                {
                    ServiceModule.ShowMsg("Could not locate pipe ID field.", MessageCategory.Warning);
                    return false;
                }

                // With `InsertLinkJnt` set, the conversion overloads also get the junction feature
                // class, so the junction layer, its ID field and its feature class must all
                // resolve.
                if (pRegInfo.InsertLinkJnt)
                {
                    FeatureLayer pJntFeatureLayer = AssetModule.GetJunctionLayer();
                    if (pJntFeatureLayer == null)
                    {
                        ServiceModule.ShowMsg("Could not find junction layer.", MessageCategory.Warning);
                        return false;
                    }
                    nJunctionIDFldIndex = await LayerWrapper.FindFieldAsync(pJntFeatureLayer, pRegInfo.GetJunctionLayerMappingInfo().IDField);
                    if (nJunctionIDFldIndex < 0)
                    {
                        ServiceModule.ShowMsg("Could not locate junction ID field.", MessageCategory.Warning);
                        return false;
                    }
                    pJunctionFeatureClass = await LayerWrapper.GetFeatureClass(pJntFeatureLayer);
                    if (pJunctionFeatureClass == null)
                    {
                        ServiceModule.ShowMsg("Junction layer is invalid.", MessageCategory.Warning);
                        return false;
                    }
                }
            }

            // The ID set is used only in insert mode to reject IDs already in the model. `IsNode`
            // picks the node set or the link set, and sewer rain gages use their own set.
            HashSet<string> pAssetIDSet = null;
            if (!pImportSettings.UpdateExisting)
            {
                if (pRegInfo.IsWater())
                {
                    pAssetIDSet = pWaterModelInfo.GetIDSet(pRegInfo.IsNode(pImportSettings.AssetType));
                }
                else
                {
                    if (pImportSettings.AssetType == (int)SewerAssetType.RainGage)
                        pAssetIDSet = pSWMMModelInfo.GetRaingageIDSet();
                    else
                        pAssetIDSet = pSWMMModelInfo.GetIDSet(pRegInfo.IsNode(pImportSettings.AssetType));
                }
            }

            int nTotalUpdated = 0;
            InfoTable pInfoTable = null;
            // The info table is fetched once and shared by every row's info mapping write.
            if (bHasInfoMapping) pInfoTable = ModelService.GetInstance().GetInfoTable(pImportSettings.AssetType);
            // Every read of the cursor and every edit below runs in this one queued task on the
            // ArcGIS worker thread.
            await QueuedTask.Run(async () =>
            {

                InsertCursor insertCursor = null;
                RowBuffer rowBuffer = null;
                int nAssetIDFldIndex = -1;
                int nAssetActiveFldIndex = -1;
                bool bTwinUpdated = false;
                // One insert cursor and one row buffer are created up front and reused for every
                // new row. Each insert sets the shape, the ID and the mapped fields on the same
                // buffer.
                if (!pImportSettings.UpdateExisting)
                {
                    insertCursor = pFeatureClass.CreateInsertCursor();
                    rowBuffer = pFeatureClass.CreateRowBuffer();
                    nAssetIDFldIndex = rowBuffer.FindField(sAssetIDField);
                    if (nAssetIDFldIndex == -1)
                    {
                        ServiceModule.ShowMsg("Could not locate asset ID field " + sAssetIDField + ".", MessageCategory.Warning);
                        return;
                    }
                    // The `Active` field is optional. When it is absent the index stays -1 and
                    // setting the flag is skipped.
                    nAssetActiveFldIndex = rowBuffer.FindField("Active");
                }

                // The total is padded by about 1% so the percentage stays below 100 while rows
                // remain. For example, 250 rows give 250 + 2 = 252, so row 126 reports 12600 / 252
                // = 50 and row 249 reports 98.
                if (nTotal <= 0) nTotal = 1;
                int p = nTotal / 100;
                nTotal = nTotal + p;
                if (pStatusInfo != null) pStatusInfo.NumberToCompute = nTotal;
                int nCounter = 0;
                while (pGISCursor.MoveNext())
                {
                    if (pStatusInfo != null)
                    {
                        // Check for a cancellation
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            // Flushing before leaving writes the rows already buffered by the
                            // insert cursor, so work done before the cancellation is kept.
                            if (insertCursor != null) insertCursor.Flush();
                            return;
                        }

                        // The percentage is computed before the counter is incremented, and it is
                        // reported only when it rises. So `ReportProgress` fires at most once for
                        // each percent value.
                        int percentComplete = (100 * nCounter) / nTotal;
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }
                        nCounter++;
                    };

                    Row row = pGISCursor.Current;
                    // Rows whose source ID is empty or null are skipped. They still count toward
                    // progress, because the counter has already advanced.
                    string sAssetID = StringHandling.DBObj2Str(row[nIDFieldIndex]);
                    if (string.IsNullOrEmpty(sAssetID)) continue;
                    object pObj;
                    // Update mode looks up the existing model object by type and ID. A missing
                    // object gives a warning and the row is skipped without touching the layer.
                    if (pImportSettings.UpdateExisting)
                    {
                        if (pRegInfo.IsWater())
                        {
                            pObj = pWaterModelInfo.GetModelElmInfo((WaterAssetType)pImportSettings.AssetType, sAssetID);
                        }
                        else
                        {
                            pObj = pSWMMModelInfo.GetModelElmInfo((SewerAssetType)pImportSettings.AssetType, sAssetID);
                        }
                        if (pObj == null)
                        {
                            ServiceModule.ShowMsg("Asset " + sAssetID + " does not exist.", MessageCategory.Warning);
                            continue;
                        }
                    }
                    else
                    {
                        // The set is created here if the model gave none. Each inserted ID is
                        // added, so a repeat within the same source is also rejected. For example,
                        // if two rows carry P1, the first is inserted and the second gives an
                        // "already exists" warning.
                        if (pAssetIDSet == null) pAssetIDSet = new HashSet<string>();
                        if (pAssetIDSet.Contains(sAssetID))
                        {
                            ServiceModule.ShowMsg("Asset " + sAssetID + " already exists.", MessageCategory.Warning);
                            continue;
                        }
                        // A configured default record is preferred as the starting object. When
                        // there is none, a fresh object of the asset type is built.
                        pObj = pRegInfo.GetDefaultAssetRecord(pImportSettings.AssetType);
                        if (pObj == null) pObj = ModelWrapper.GetNewAssetObject(pRegInfo.IsWater(), pImportSettings.AssetType);

                        pAssetIDSet.Add(sAssetID);

                        // The length is the planar length of the source shape, rounded to two
                        // decimals and stored as a float. For example, 12.3456 becomes 12.35. The
                        // cast to `Feature` holds because insert mode accepts only feature layer
                        // sources.
                        if (pRegInfo.EditAutoLength && pRegInfo.IsPipe(pImportSettings.AssetType))
                        {
                            Feature pFeature = (Feature)row;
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
                    // The twin mapping copies source fields onto the model object and may return a
                    // different object, which replaces `pObj`. The info mapping writes into the
                    // shared info table. The row is counted here, and `bTwinUpdated` then stops
                    // the later insert or store step from counting it again.
                    if ((bHasTwinMapping | bHasInfoMapping))
                    {
                        if (bHasTwinMapping) pObj = LayerWrapper.ReadRowObject(row, pObj, pImportSettings.TwinMappings);
                        if (bHasInfoMapping) LayerWrapper.ReadRowInformationRecord(row, sAssetID, pInfoTable, pImportSettings.InfoMappings);
                        nTotalUpdated++;
                        bTwinUpdated = true;
                    }
                    // A null object after mapping means nothing can be inserted or stored for this
                    // row.
                    if (pObj == null)
                    {
                        continue;
                    }

                    if (!pImportSettings.UpdateExisting)
                    {
                        Feature pFeature = (Feature)row;
                        Geometry pGeometry = pFeature.GetShape();
                        // During conversion, each overload decides whether the row goes on.
                        // Without `InsertLinkJnt`, the pipes connected at the point are deleted
                        // after a successful conversion. In both cases the stored shape comes from
                        // the converted model object, not from the source point.
                        if (bConvertPump | bConvertValve)
                        {

                            if (pRegInfo.InsertLinkJnt)
                            {

                                if (pRegInfo.IsWater())
                                {
                                    if (!await ConvertPumpValveAsync(bConvertPump, pWaterModelInfo, pObj, pGeometry, sAssetID, pPipeLayer, nPipeIDFldIndex, pJunctionFeatureClass, nAssetIDFldIndex))
                                    {
                                        ServiceModule.ShowMsg("Could not convert " + (bConvertPump ? "pump " : "valve ") + sAssetID + ".", MessageCategory.Warning);
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (!await ConvertPumpValveAsync(pSWMMModelInfo, pObj, pGeometry, sAssetID, pPipeLayer, nPipeIDFldIndex, pJunctionFeatureClass, nAssetIDFldIndex))
                                    {
                                        ServiceModule.ShowMsg("Could not convert pump " + sAssetID + ".", MessageCategory.Warning);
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
                                        ServiceModule.ShowMsg("Could not convert " + (bConvertPump ? "pump " : "valve ") + sAssetID + ".", MessageCategory.Warning);
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (!await ConvertPumpValveAsync(pSWMMModelInfo, pObj, pGeometry, pPipeLayer, nPipeIDFldIndex))
                                    {
                                        ServiceModule.ShowMsg("Could not convert pump " + sAssetID + ".", MessageCategory.Warning);
                                        continue;
                                    }
                                }

                                DeleteConnectedPipes(pGeometry, pPipeLayer);
                            }
                            rowBuffer["Shape"] = ModelWrapper.GetAssetGeometry(pRegInfo.IsWater(), pObj);
                        }
                        else
                        {
                            // Z values are removed before writing. Points and polygons are rebuilt
                            // with `HasZ` off. Polylines are rebuilt from their vertex list, and a
                            // null list skips the row. A builder exception skips the row with a
                            // warning.
                            if (pGeometry.HasZ)
                            {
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
                                catch (Exception pr)
                                {
                                    ServiceModule.ShowMsg(sAssetID + "'s geometry record is invalid. " + pr.Message, MessageCategory.Warning);
                                    continue;
                                }
                            }
                            else
                            {
                                // Shapes without Z values are written to the buffer unchanged.
                                rowBuffer["Shape"] = pGeometry;
                            }
                        }

                        // The ID is written after the shape. `Active` is set to 1 only when the
                        // target layer has that field.
                        rowBuffer[nAssetIDFldIndex] = sAssetID;
                        if (nAssetActiveFldIndex >= 0) rowBuffer[nAssetActiveFldIndex] = 1;

                        // The vertex list comes from the source shape and is passed to the model
                        // insert, so the model object's geometry follows the source feature.
                        List<Vertix> pVertexList = GetVertixPoints(pGeometry);

                        if (pRegInfo.IsWater())
                        {
                            pWaterModelInfo.InsertAsset((WaterAssetType)pImportSettings.AssetType, pObj, sAssetID, pVertexList);
                        }
                        else
                        {
                            pSWMMModelInfo.InsertAsset((SewerAssetType)pImportSettings.AssetType, pObj, sAssetID, pVertexList);
                        }

                        // The asset field mapping is applied last, after the shape, ID and
                        // `Active` values are in the buffer, and its result replaces the buffer.
                        if (bHasAssetMapping)
                        {
                            rowBuffer = (RowBuffer)LayerWrapper.MapRowObject(row, rowBuffer, pAssetMapping);
                        }
                        // The insert goes through the shared cursor, and rows stay pending until a
                        // flush.
                        insertCursor.Insert(rowBuffer);
                        if (!bTwinUpdated) nTotalUpdated++;
                    }
                    else
                    {
                        // Update mode edits the target feature only when asset fields or geometry
                        // are mapped. A target feature that cannot be found by asset ID is passed
                        // over without a warning.
                        if (bHasAssetMapping || bUpdateGeometry)
                        {
                            Row pUpdateRow = await LayerWrapper.GetFeatureByID(pAssetLayer, sAssetIDField, sAssetID);
                            if (pUpdateRow != null)
                            {
                                if (bHasAssetMapping) pUpdateRow = (Row)LayerWrapper.MapRowObject(row, pUpdateRow, pAssetMapping);
                                if (bUpdateGeometry)
                                {
                                    Feature pFeature = (Feature)pUpdateRow;
                                    Feature pSourceFeature = (Feature)row;
                                    try
                                    {
                                        // The source shape has Z removed before it is set on the
                                        // target feature. The model geometry is refreshed from the
                                        // same shape's vertices. Any exception in this block is
                                        // caught and dropped, so the row is still stored with its
                                        // mapped attributes.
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
                                // `Store` writes the changed target feature. The row is counted
                                // only if the twin or info mapping has not already counted it.
                                pUpdateRow.Store();
                                if (!bTwinUpdated) nTotalUpdated++;
                            }
                        };
                    }
                }
                if (!pImportSettings.UpdateExisting)
                {
                    // The final flush writes any buffered inserts before the edit task ends.
                    // Update mode has no insert cursor, so there is nothing to flush.
                    insertCursor.Flush();
                }
            }
            );
            // The count includes every row that a twin or info mapping updated, every inserted
            // feature and every stored update.
            ServiceModule.ShowMsg("Total imported assets: " + nTotalUpdated, MessageCategory.Warning);
            return true;
        }
    }
}
