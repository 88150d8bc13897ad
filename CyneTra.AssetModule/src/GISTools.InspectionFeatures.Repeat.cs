/*
 * Exports asset analysis results into feature classes of a file geodatabase, and creates or opens
 * file geodatabases that hold defect, project-group and risk-group feature classes. Each export
 * method follows the same path. It reads a result dictionary keyed by asset ID from the shared
 * AssetService, finds the asset layer and its ID field, and opens a cursor over either the
 * selected or all features. Then, on the QueuedTask thread, it clears the target feature class and
 * inserts one row per matching result through a reused RowBuffer. ExportToGeodatabase opens the
 * geodatabase once and runs the chosen exports one after another.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Data.Exceptions;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        #region Private Methods
        /// <summary>
        /// Writes one line feature per pipe inspection into "PipeInspection". Each pipe can have
        /// several inspections, and every inspection gets its own survey line cut from the pipe
        /// geometry. Returns false with a message when there are no results, no layer or no ID
        /// field. Returns true once the export has been attempted, even if it stopped partway.
        /// </summary>
        private static async Task<bool> CreatePipeInspectionFeaturesAsync(Geodatabase geodatabase)
        {
            // Create records.
            var regInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            // Each asset ID maps to a list of inspections for that pipe. Asset IDs from the layer
            // are looked up in this dictionary with the same string form.
            Dictionary<string, List<Inspection>> pPipeList = CyneTra.Application.AssetService.GetInstance().GetPipeInspectionDictionary(true);

            // The dictionary must hold at least two entries before anything is exported. With zero
            // or one entry the method shows a message and returns false.
            bool bHasPipes = pPipeList != null && pPipeList.Count > 1;
            if (!bHasPipes)
            {
                ServiceModule.ShowMsg("Pipe inspection results are empty.");
                return false;
            }

            // Any selection on the asset layers switches the export to selected features only. It
            // is not just a selection on the pipe layer that counts.
            bool bApplySelection = await AssetModule.HasSelectionAsync(AssetIDType.AllAsset);

            string sAssetType = regInfo.GetAssetTypeName(regInfo.GetPipeAssetType());
            FeatureLayer pAssetLayer = AssetModule.GetAssetLayer(regInfo.GetPipeAssetType());
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find " + sAssetType + " layer.");
                return false;
            }

            // The index is resolved here, outside the QueuedTask, and reused for every feature
            // read from the cursor later on.
            int nAssetIDField = await LayerWrapper.FindFieldAsync(pAssetLayer, regInfo.LayerMappingInfo(regInfo.GetPipeAssetType()).IDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find " + sAssetType + " asset ID field.");
                return false;
            }

            RowCursor pAssetCursor = null;
            if (bApplySelection)
            {
                // If selection mode is on but this layer's selection is missing or empty, the
                // method returns false without showing a message. That happens, for example, when
                // only features of another layer are selected.
                Selection pSelection = await LayerWrapper.GetSelection(pAssetLayer);
                if (pSelection == null)
                    return false;
                if (await LayerWrapper.GetCount(pSelection) < 1)
                    return false;
                pAssetCursor = await LayerWrapper.Search(pSelection, true);
            }
            else
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);

            if (pAssetCursor == null)
            {
                ServiceModule.ShowMsg(sAssetType + " layer is empty or invalid.");
                return false;
            }

            int nTotal = 0;
            try
            {
                // Geodatabase access in ArcGIS Pro has to run on the QueuedTask thread. The cursor
                // opened above is iterated in here as well.
                await QueuedTask.Run(async () =>
                {
                    FeatureClass pFeatureClass = geodatabase.OpenDataset<FeatureClass>("PipeInspection");
                    if (pFeatureClass is null)
                        return;

                    // An empty filter matches every row, so any earlier export in this feature
                    // class is removed before the new rows are inserted.
                    pFeatureClass.DeleteRows(new QueryFilter { });
                    using (InsertCursor insertCursor = pFeatureClass.CreateInsertCursor())
                    {
                        using (RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer())
                        {
                            // Both indices are looked up once per export. They are -1 when the
                            // target lacks the field, and the writes further down are guarded for
                            // that case.
                            int nIspIDFld = rowBuffer.FindField("InspectionID");
                            int nSurveyLenFld = rowBuffer.FindField("Length_Surveyed");
                            // Features with an empty ID, with no entry in the dictionary, or with
                            // a null or empty inspection list are skipped without being counted.
                            while (pAssetCursor.MoveNext())
                            {
                                var pFeature = pAssetCursor.Current as Feature;
                                var sAssetId = pFeature[nAssetIDField].DBObj2Str();
                                if (string.IsNullOrEmpty(sAssetId))
                                    continue;

                                if (!pPipeList.ContainsKey(sAssetId))
                                {
                                    continue;
                                }

                                var pInspList = pPipeList[sAssetId];
                                if (pInspList == null || pInspList.Count < 1)
                                {
                                    continue;
                                }

                                // The pipe shape, after DisableZAware, must be a polyline.
                                // Features without a usable shape are skipped.
                                Polyline pPipeLine = (Polyline)DisableZAware(pFeature.GetShape());
                                if (pPipeLine == null)
                                {
                                    continue;
                                }

                                // One length reference is built per pipe and shared by all of that
                                // pipe's inspections.
                                LineLengthReference pPipeRef = new LineLengthReference(pPipeLine);
                                foreach (Inspection item in pInspList)
                                {
                                    if (item == null)
                                        continue;
                                    // Only a positive surveyed length can produce a survey line,
                                    // so zero or negative values are skipped.
                                    if (item.Length_Surveyed <= 0)
                                    {
                                        continue;
                                    }

                                    // The direction defaults to downstream. The check ignores
                                    // case: "u" or "Upstream" become "U" or "UPSTREAM" and select
                                    // upstream, while anything else, including null or empty,
                                    // stays downstream.
                                    bool bDownstream = true;
                                    string sDirectin = item.Direction;
                                    if (!string.IsNullOrEmpty(sDirectin))
                                    {
                                        sDirectin = sDirectin.ToUpper();
                                        if (sDirectin == "U" || sDirectin == "UPSTREAM")
                                            bDownstream = false;
                                    }

                                    // The survey line covers Length_Surveyed along the pipe, taken
                                    // from the end that the direction picks. When no line can be
                                    // built, the inspection is skipped.
                                    var pSurveLine = pPipeRef.GetSurveyLine(item.Length_Surveyed, bDownstream);
                                    if (pSurveLine is null)
                                    {
                                        continue;
                                    }
                                    // The same buffer is used for every insert. A field keeps the
                                    // last value written to it until a later row overwrites it.
                                    rowBuffer["Shape"] = pSurveLine;
                                    rowBuffer["AssetId"] = item.PipeID;
                                    // Every public property of the inspection whose name matches a
                                    // field in the target is copied. The try inside the loop means
                                    // a property that fails to read or write is left unset, and
                                    // the row is still inserted.
                                    foreach (PropertyInfo prop in item.GetType().GetProperties())
                                    {
                                        try
                                        {
                                            // These names are excluded from the generic copy.
                                            // Shape and AssetId are set above, InspectionID and
                                            // Length_Surveyed are set by index below, and UID is
                                            // not written at all.
                                            if (prop.Name == "UID" || prop.Name == "Shape" || prop.Name == "InspectionID" || prop.Name == "Length_Surveyed")
                                                continue;
                                            if (rowBuffer.FindField(prop.Name) < 0)
                                                continue;

                                            // Null property values are written as null explicitly,
                                            // so a value left from the previous row is not carried
                                            // over.
                                            if (prop.GetValue(item) == null)
                                            {
                                                rowBuffer[prop.Name] = null;
                                                continue;
                                            }

                                            // A DateTime Time property is stored as its short time
                                            // string, in the current culture's format, not as a
                                            // date value.
                                            if (prop.Name == "Time" && prop.PropertyType == typeof(DateTime))
                                            {
                                                DateTime pDateTime = (DateTime)prop.GetValue(item);
                                                rowBuffer[prop.Name] = pDateTime.ToShortTimeString();
                                            }
                                            else if (prop.Name == "VideoName")
                                            {
                                                var sVideo = prop.GetValue(item).DBObj2Str();
                                                // A relative video name is turned into a full path
                                                // only when full media paths are enabled and both
                                                // the name and the video location are non-empty.
                                                // Otherwise the stored name is written unchanged.
                                                if (regInfo.FullMediaPath && (!string.IsNullOrEmpty(sVideo)) && (!string.IsNullOrEmpty(regInfo.VideoLocation)))
                                                {
                                                    sVideo = StringHandling.GetMediaFullPath(regInfo.VideoLocation, sVideo);
                                                }

                                                rowBuffer[prop.Name] =  sVideo;
                                            }
                                            else
                                                rowBuffer[prop.Name] = prop.GetValue(item);
                                        }
                                        catch { }
                                    }

                                    // These fields are written by the indices found earlier, and
                                    // only when the field exists in the target.
                                    if (nSurveyLenFld >= 0)
                                        rowBuffer[nSurveyLenFld] = item.Length_Surveyed;
                                    if (nIspIDFld >= 0)
                                        rowBuffer[nIspIDFld] = item.InspectionID;
                                    _ = insertCursor.Insert(rowBuffer);
                                    nTotal++;
                                }
                            }

                            // Flushing writes any inserts still buffered in the cursor before the
                            // cursor is disposed.
                            insertCursor.Flush();
                        }
                    }
                }
                );
            }
            catch (Exception ex)
            {
                // An exception anywhere inside the QueuedTask, including while opening the feature
                // class, stops the export at that point. The message is shown, and the count of
                // rows inserted so far is still reported below.
                ServiceModule.ShowMsg(ex.Message);
            }

            ServiceModule.ShowMsg("Total Inspection records exported: " + nTotal.ToString());
            return true;
        }

        /// <summary>
        /// Writes one feature per manhole into "JunctionInspection", using the junction asset
        /// layer. The checks, the selection handling and the return values follow the pipe export.
        /// </summary>
        private static async Task<bool> CreateManholeInspectionFeaturesAsync(Geodatabase geodatabase)
        {
            var regInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            // Unlike the pipe dictionary, each junction ID maps to a single inspection, so each
            // matching feature produces at most one row.
            Dictionary<string, ManholeInspection> pManholeList = CyneTra.Application.AssetService.GetInstance().GetManholeInspectionDictionary(true);

            // As with pipes, fewer than two entries counts as no results.
            bool bHasInspections = pManholeList != null && pManholeList.Count > 1;
            if (!bHasInspections)
            {
                ServiceModule.ShowMsg("Manhole inspection results are empty.");
                return false;
            }

            bool bApplySelection = await AssetModule.HasSelectionAsync(AssetIDType.AllAsset);

            string sAssetType = regInfo.GetAssetTypeName(regInfo.GetJunctionAssetType());
            FeatureLayer pAssetLayer = AssetModule.GetAssetLayer(regInfo.GetJunctionAssetType());
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find " + sAssetType + " layer.");
                return false;
            }

            int nAssetIDField = await LayerWrapper.FindFieldAsync(pAssetLayer, regInfo.LayerMappingInfo(regInfo.GetJunctionAssetType()).IDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find " + sAssetType + " asset ID field.");
                return false;
            }


            RowCursor pAssetCursor = null;
            if (bApplySelection)
            {
                Selection pSelection = await LayerWrapper.GetSelection(pAssetLayer);
                if (pSelection == null)
                    return false;
                if (await LayerWrapper.GetCount(pSelection) < 1)
                    return false;
                pAssetCursor = await LayerWrapper.Search(pSelection, true);
            }
            else
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);

            if (pAssetCursor == null)
            {
                ServiceModule.ShowMsg(sAssetType + " layer is empty or invalid.");
                return false;
            }

            int nTotal = 0;
            try
            {
                await QueuedTask.Run(async () =>
                {
                    FeatureClass pFeatureClass = geodatabase.OpenDataset<FeatureClass>("JunctionInspection");
                    if (pFeatureClass is null)
                        return;

                    pFeatureClass.DeleteRows(new QueryFilter { });
                    using (InsertCursor insertCursor = pFeatureClass.CreateInsertCursor())
                    {
                        using (RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer())
                        {
                            // Only InspectionID is written by index here. There is no
                            // Length_Surveyed handling for junctions.
                            int nIspIDFld = rowBuffer.FindField("InspectionID");
                            while (pAssetCursor.MoveNext())
                            {
                                var pFeature = pAssetCursor.Current as Feature;
                                var sAssetId = pFeature[nAssetIDField].DBObj2Str();
                                if (string.IsNullOrEmpty(sAssetId))
                                    continue;

                                if (!pManholeList.ContainsKey(sAssetId))
                                {
                                    continue;
                                }

                                ManholeInspection item = pManholeList[sAssetId];
                                if (item == null)
                                {
                                    continue;
                                }

                                // The junction keeps its own shape, after DisableZAware; no survey
                                // geometry is derived from it.
                                rowBuffer["Shape"] = DisableZAware(pFeature.GetShape());
                                rowBuffer["AssetId"] = item.AssetId;
                                foreach (PropertyInfo prop in item.GetType().GetProperties())
                                {
                                    try
                                    {
                                        // Shape and InspectionID are set outside the loop and UID
                                        // is not copied. All other matching properties are copied
                                        // as they are, with no special handling for Time or
                                        // VideoName.
                                        if (prop.Name == "UID" || prop.Name == "Shape" || prop.Name == "InspectionID")
                                            continue;
                                        if (rowBuffer.FindField(prop.Name) < 0)
                                            continue;

                                        if (prop.GetValue(item) == null)
                                        {
                                            rowBuffer[prop.Name] = null;
                                            continue;
                                        }

                                        rowBuffer[prop.Name] = prop.GetValue(item);
                                    }
                                    catch { }
                                }

                                // This write happens only if the target has an InspectionID field.
                                // Otherwise the column is left out.
                                if (nIspIDFld >= 0)
                                    rowBuffer[nIspIDFld] = item.InspectionID;
                                _ = insertCursor.Insert(rowBuffer);
                                nTotal++;
                            }

                            insertCursor.Flush();
                        }
                    }
                }
                );
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message);
            }

            ServiceModule.ShowMsg("Total inspection records exported: " + nTotal.ToString());
            return true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Picks the inspection export from the active asset type. Water networks return false
        /// straight away. Node types go to the manhole export, and every other type goes to the
        /// pipe export.
        /// </summary>
        public static async Task<bool> CreateInspectionFeaturesAsync(Geodatabase geodatabase)
        {
            var regInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (regInfo.IsWater()) return false;

            int nAssetType = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.GetActiveAssetType();
            if (regInfo.IsNode(nAssetType, false))
                return await CreateManholeInspectionFeaturesAsync(geodatabase);
            else return await CreatePipeInspectionFeaturesAsync(geodatabase);
        }

        /// <summary>
        /// Writes remaining useful life results for the active asset type into a feature class
        /// named after that type, for example "PipeRUL". It uses the same selection and cursor
        /// handling as the inspection exports.
        /// </summary>
        public static async Task<bool> CreateRULFeaturesAsync(Geodatabase geodatabase)
        {
            var regInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            int nAssetType = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.GetActiveAssetType();

            Dictionary<string, RULResult> pRULList = CyneTra.Application.AssetService.GetInstance().GetRULDictionary();
            // As with the inspection dictionaries, at least two entries are needed before anything
            // is exported.
            bool bHasRUL = pRULList != null && pRULList.Count > 1;
            if (!bHasRUL)
            {
                ServiceModule.ShowMsg("RUL results are empty.");
                return false;
            }

            bool bApplySelection = await AssetModule.HasSelectionAsync(AssetIDType.AllAsset);
            string sAssetType = regInfo.GetAssetTypeName(regInfo.GetActiveAssetType());
            FeatureLayer pAssetLayer = AssetModule.GetAssetLayer(regInfo.GetActiveAssetType());
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find " + sAssetType + " layer.");
                return false;
            }

            int nAssetIDField = await LayerWrapper.FindFieldAsync(pAssetLayer, regInfo.LayerMappingInfo(regInfo.GetActiveAssetType()).IDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find " + sAssetType + " asset ID field.");
                return false;
            }

            RowCursor pAssetCursor = null;
            if (bApplySelection)
            {
                Selection pSelection = await LayerWrapper.GetSelection(pAssetLayer);
                if (pSelection == null)
                    return false;
                if (await LayerWrapper.GetCount(pSelection) < 1)
                    return false;
                pAssetCursor = await LayerWrapper.Search(pSelection, true);
            }
            else
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);

            if (pAssetCursor == null)
            {
                ServiceModule.ShowMsg(sAssetType + " layer is empty or invalid.");
                return false;
            }

            int nTotal = 0;
            try
            {
                await QueuedTask.Run(async () =>
                {
                    // An empty type name, or "Conduit", is mapped to "Pipe". For example,
                    // "Conduit" opens "PipeRUL", and any other name N opens "NRUL".
                    if (string.IsNullOrEmpty(sAssetType) || sAssetType == "Conduit")
                        sAssetType = "Pipe";

                    FeatureClass pFeatureClass = geodatabase.OpenDataset<FeatureClass>(sAssetType + "RUL");
                    if (pFeatureClass is null)
                        return;

                    pFeatureClass.DeleteRows(new QueryFilter { });
                    using (InsertCursor insertCursor = pFeatureClass.CreateInsertCursor())
                    {
                        using (RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer())
                        {
                            while (pAssetCursor.MoveNext())
                            {
                                // Each feature is inside its own try block. A row that fails, for
                                // example because a field is missing from the target, is skipped
                                // and not counted, and the loop moves on to the next feature.
                                try
                                {
                                    var pFeature = pAssetCursor.Current as Feature;
                                    var sAssetId = pFeature[nAssetIDField].DBObj2Str();
                                    if (string.IsNullOrEmpty(sAssetId))
                                        continue;

                                    if (!pRULList.ContainsKey(sAssetId))
                                    {
                                        continue;
                                    }

                                    var item = pRULList[sAssetId];
                                    if (item == null)
                                    {
                                        continue;
                                    }

                                    // These fields are set by name, with no check that they exist.
                                    // A missing field throws, and the catch below skips that
                                    // feature.
                                    rowBuffer["Shape"] = DisableZAware(pFeature.GetShape());
                                    rowBuffer["AssetId"] = item.AssetId;
                                    rowBuffer["RUL"] = item.RUL;
                                    rowBuffer["Expetancy"] = item.Expetancy;
                                    rowBuffer["InstallYear"] = item.InstallYear;
                                    rowBuffer["Age"] = item.Age;
                                    rowBuffer["LOF"] = item.LOF;
                                    _ = insertCursor.Insert(rowBuffer);
                                    nTotal++;
                                }
                                catch (Exception) { }
                            }

                            insertCursor.Flush();
                        }
                    }
                }
                );
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message);
            }

            ServiceModule.ShowMsg("Total RUL records exported: " + nTotal.ToString());
            return true;
        }

        /// <summary>
        /// Opens the file geodatabase at the given path and runs each export whose flag is set. The
        /// order is fixed: failure prediction, risk, LCCA, rehab, inspection, RUL, then digital
        /// twin. The result of each export is ignored, so an export that fails or returns false
        /// does not stop the ones after it.
        /// </summary>
        public static async Task<bool> ExportToGeodatabase(string sGeoDBPath, bool bFailurePredict, bool bRisk, bool bLCCA, 
            bool bRehab, bool bInspection, bool bRUL, bool bDigitalTwin)
        {
            return await QueuedTask.Run(async () =>
            {
                // The path is turned into a Uri for the connection, so sGeoDBPath has to be a form
                // that Uri accepts, such as an absolute file path.
                Geodatabase geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath)));
                if (geodatabase == null) 
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Could not open file geodatabase.");
                    return false; 
                }

                // Each export is awaited before the next one starts. They all share this one
                // Geodatabase instance and run inside this QueuedTask.
                if (bFailurePredict)
                {
                    await CreateFailurePredictFeaturesAsync(geodatabase);
                }
                if (bRisk)
                {
                    await CreateRiskFeaturesAsync(geodatabase);
                }
                if (bLCCA)
                {
                    await CreateLCCAFeaturesAsync(geodatabase);
                }
                if (bRehab)
                {
                    await CreateRehabFeaturesAsync(geodatabase);
                }
                if (bInspection)
                {
                    await CreateInspectionFeaturesAsync(geodatabase);
                }
                if (bRUL)
                {
                    await CreateRULFeaturesAsync(geodatabase);
                }
                if (bDigitalTwin)
                {
                    await CreateTwinFeaturesAsync(geodatabase);
                }

                return true;
            }, TaskCreationOptions.None);
        }

        /// <summary>
        /// Opens the file geodatabase if its folder exists and creates it otherwise. It then adds a
        /// point feature class "DCIDefect" with the fields from GetDDMDefectFields, in the given
        /// spatial reference.
        /// </summary>
        public static async Task<bool> CreateDDMDefectGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            return await QueuedTask.Run(() =>
            {
                Geodatabase geodatabase = null;
                // A file geodatabase is a folder, so the presence of the folder decides between
                // opening the geodatabase and creating a new one.
                if (System.IO.Directory.Exists(sGeoDBPath))
                {
                    geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath)));
                }
                else
                {
                    FileGeodatabaseConnectionPath pConnectProperties = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                    geodatabase = SchemaBuilder.CreateGeodatabase(pConnectProperties);
                }

                SchemaBuilder schemaBuilder = new SchemaBuilder(geodatabase);
                // The point shape uses the caller's spatial reference. The fields come from
                // GetDDMDefectFields.
                FeatureClassDescription forDefect = new FeatureClassDescription("DCIDefect", GetDDMDefectFields(),
                    new ShapeDescription(GeometryType.Point, pSpatialRef));
                // Create only queues the definition. Nothing is written to the geodatabase until
                // Build runs.
                var createDefect = schemaBuilder.Create(forDefect);

                bool isBuilt = schemaBuilder.Build();
                if (!isBuilt)
                {
                    return true;
                }
                return true;

            }, TaskCreationOptions.None);
        }

 
        /// <summary>
        /// Same open-or-create pattern as the defect geodatabase. It adds a polygon feature class
        /// "ProjectGroup" with the fields from GetProjectGroupFields.
        /// </summary>
        public static async Task<bool> CreateProjectGroupGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            return await QueuedTask.Run(() =>
            {
                FileGeodatabaseConnectionPath pConnectProperties = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                Geodatabase geodatabase = null;
                if (System.IO.Directory.Exists(sGeoDBPath))
                {
                    geodatabase = new Geodatabase(pConnectProperties);
                }
                else
                {
                    geodatabase = SchemaBuilder.CreateGeodatabase(pConnectProperties);
                }

                SchemaBuilder schemaBuilder = new SchemaBuilder(geodatabase);
                FeatureClassDescription forProjectGroup = new FeatureClassDescription("ProjectGroup", GetProjectGroupFields(),
                      new ShapeDescription(GeometryType.Polygon, pSpatialRef));

                var createProjectGroup = schemaBuilder.Create(forProjectGroup);
                // Build applies the queued Create to the geodatabase.
                bool isBuilt = schemaBuilder.Build();
                if (!isBuilt)
                {
                    return true;
                }
                return true;

            }, TaskCreationOptions.None);

        }

        /// <summary>
        /// Same open-or-create pattern. It adds a polygon feature class "RiskGroups" with the
        /// fields from GetRiskGroupFields.
        /// </summary>
        public static async Task<bool> CreateRiskGroupGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            return await QueuedTask.Run(() =>
            {
                FileGeodatabaseConnectionPath pConnectProperties = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                Geodatabase geodatabase = null;
                if (System.IO.Directory.Exists(sGeoDBPath))
                {
                    geodatabase = new Geodatabase(pConnectProperties);
                }
                else
                {
                    geodatabase = SchemaBuilder.CreateGeodatabase(pConnectProperties);
                }

                SchemaBuilder schemaBuilder = new SchemaBuilder(geodatabase);
                FeatureClassDescription forProjectGroup = new FeatureClassDescription("RiskGroups", GetRiskGroupFields(),
                      new ShapeDescription(GeometryType.Polygon, pSpatialRef));

                var createProjectGroup = schemaBuilder.Create(forProjectGroup);
                bool isBuilt = schemaBuilder.Build();
                if (!isBuilt)
                {
                    return true;
                }
                return true;

            }, TaskCreationOptions.None);

        }

        /// <summary>
        /// Opens an existing file geodatabase on the QueuedTask thread. Returns null when the
        /// geodatabase cannot be found or opened. Other exceptions reach the caller.
        /// </summary>
        public static async Task<Geodatabase> OpenFileGDB(string sGeoDBPath)
        {
     
            try
            {

                // The exception thrown inside the QueuedTask is rethrown at this await, so the
                // catch below handles it.
                return await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run<Geodatabase>(() => 
                    {
                    Geodatabase geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath)));
                    return geodatabase;
                }, TaskCreationOptions.None);
            }
            catch(GeodatabaseNotFoundOrOpenedException)
            {
                return null;
            }

        }

        #endregion
    }
}
