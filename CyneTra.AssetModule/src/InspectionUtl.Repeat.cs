/*
 * Turns pipe inspection records into defect features placed along pipe features in the active map.
 * CreatePipeDefectsAsync reads the configured pipe layer and groups inspections by pipe ID with
 * GetInspectionDictionary. For each matching pipe, it converts every condition into a point, a
 * continuous line segment or a connection line, using a LineLengthReference built on the pipe's
 * shape. The three output feature classes live in a file geodatabase named after the project key.
 * CreatePipeDefectGroupGeodatabase creates them with the reflection-derived schema from
 * GetLineDefectFields, and they are added under a "Pipe Inspections" group layer. Layers created
 * during a run get unique-value renderers from ColorCodePipeDefect or ColorCodeConnectionDefect,
 * and all geodatabase and layer work runs inside QueuedTask.Run.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Stateless helper class: every member is static and data passes only through parameters,
    /// AssetService, ProjectService and the active map view.
    /// </summary>
    public class InspectionUtl
    {
        /// <summary>
        /// Builds the shared attribute schema for every defect feature class. It starts with the
        /// two fixed string fields, adds one field per public Condition property, and ends with a
        /// Video field, so the column order is AssetID, InspectionName, the reflected properties,
        /// then Video.
        /// </summary>
        static List<FieldDescription> GetLineDefectFields()
        {
            List<FieldDescription> pFieldDescList = new List<FieldDescription>()
            {
                new FieldDescription("AssetID", FieldType.String),
                new FieldDescription("InspectionName", FieldType.String)
            };
            // A throwaway instance is created only to reach its runtime type for reflection; none
            // of its values are read.
            Condition pCond = new Condition();
            PropertyInfo[] prop = pCond.GetType().GetProperties();
            foreach (PropertyInfo pr in prop)
            {
                // UID and PACP_Code are the only Condition properties that never become columns,
                // so any property named PACP_Code cannot be copied later even though the row
                // writer does not skip it by name.
                if (pr.Name == "UID" || pr.Name == "PACP_Code") continue;
                // Only string, long, int, float, double and bool properties map to columns; a
                // property of any other type, such as a nullable number or a date, gets no field
                // and is silently dropped when rows are written. Both long and int map to Integer,
                // and bool is stored as SmallInteger.
                if (pr.PropertyType == typeof(string))
                    pFieldDescList.Add(new FieldDescription(pr.Name, FieldType.String));
                else if (pr.PropertyType == typeof(long) || pr.PropertyType == typeof(Int32))
                    pFieldDescList.Add(new FieldDescription(pr.Name, FieldType.Integer));
                else if (pr.PropertyType == typeof(float) || pr.PropertyType == typeof(double))
                    pFieldDescList.Add(new FieldDescription(pr.Name, FieldType.Double));
                else if (pr.PropertyType == typeof(bool))
                    pFieldDescList.Add(new FieldDescription(pr.Name, FieldType.SmallInteger));
            }
            // Video is appended after the reflected fields so that CreatePipeDefectsAsync can
            // store the inspection's video path per defect row.
            pFieldDescList.Add(new FieldDescription("Video", FieldType.String));
            return pFieldDescList;
        }

        /// <summary>
        /// Opens the file geodatabase at sGeoDBPath if its folder exists, otherwise creates it. It
        /// then defines three feature classes with the same schema from GetLineDefectFields and the
        /// given spatial reference. CreatePipeDefectsAsync later opens these classes by name, so
        /// the names here must match the URIs it builds.
        /// </summary>
        public static async Task<bool> CreatePipeDefectGroupGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            return await QueuedTask.Run(() =>
            {
                bool bExisted = false;
                Geodatabase pGdb = null;
                // A file geodatabase is a directory on disk, which is why Directory.Exists decides
                // between opening and creating it.
                if (System.IO.Directory.Exists(sGeoDBPath))
                {
                    pGdb = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath)));
                    bExisted = true;
                }
                else
                {
                    FileGeodatabaseConnectionPath fileGDBConnectionPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                    pGdb = SchemaBuilder.CreateGeodatabase(fileGDBConnectionPath);
                }
                // Pass 0 makes DefectPoint as a point class; passes 1 and 2 keep the Polyline
                // default and make DefectContinous and DefectConnection.
                for (int i = 0; i < 3; i++)
                {
                    SchemaBuilder schemaBuilder = new SchemaBuilder(pGdb);
                    string sLayer = "";
                    GeometryType pLayerType = GeometryType.Polyline;
                    if (i == 0)
                    {
                        sLayer = "DefectPoint";
                        pLayerType = GeometryType.Point;
                    }
                    else if (i == 1) sLayer = "DefectContinous";
                    else sLayer = "DefectConnection";
                    // All three classes receive a fresh field list from GetLineDefectFields, so
                    // any change to that schema affects point, continuous and connection defects
                    // alike.
                    FeatureClassDescription defectLine = new FeatureClassDescription(sLayer, GetLineDefectFields(), new ShapeDescription(pLayerType, pSpatialRef));
                    FeatureClassToken pFCToken = schemaBuilder.Create(defectLine);
                    // Each pass has its own builder, so Build creates only this pass's class.
                    bool builtStatus = schemaBuilder.Build();
                }
                return true;
            });
        }

        /// <summary>
        /// Same open-or-create logic as CreatePipeDefectGroupGeodatabase, but it defines a single
        /// polyline feature class named by the caller, with the same defect schema.
        /// </summary>
        public static async Task<bool> CreateDraftRehabGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef, string sName)
        {
            return await QueuedTask.Run(() =>
            {
                bool bExisted = false;
                Geodatabase pGdb = null;
                if (System.IO.Directory.Exists(sGeoDBPath))
                {
                    pGdb = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath)));
                    bExisted = true;
                }
                else
                {
                    FileGeodatabaseConnectionPath fileGDBConnectionPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                    pGdb = SchemaBuilder.CreateGeodatabase(fileGDBConnectionPath);
                }
                // One builder holds the single Create request, and Build applies it to the
                // geodatabase.
                SchemaBuilder schemaBuilder = new SchemaBuilder(pGdb);
                FeatureClassDescription defectLine = new FeatureClassDescription(sName, GetLineDefectFields(), new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                FeatureClassToken pFCToken = schemaBuilder.Create(defectLine);
                bool builtStatus = schemaBuilder.Build();
                if (!builtStatus)
                {
                    return true;
                }
                return true;
            });
        }

        /// <summary>
        /// Groups inspections by PipeID so that each pipe feature can find all of its inspections
        /// with one lookup. Input order is kept inside each list, duplicates are kept, and an empty
        /// input yields an empty dictionary.
        /// </summary>
        public static Dictionary<string, List<Inspection>> GetInspectionDictionary(List<Inspection> pInspections)
        {
            Dictionary<string, List<Inspection>> pInspDict = new Dictionary<string, List<Inspection>>();
            foreach (Inspection pInsp in pInspections)
            {
                // Inspections with a null or empty PipeID could never match a pipe feature, so
                // they are left out of the dictionary entirely.
                if (string.IsNullOrEmpty(pInsp.PipeID))
                {
                    continue;
                }
                // Keys are compared with the default case-sensitive string comparer, so "P1" and
                // "p1" land in separate lists.
                if (pInspDict.ContainsKey(pInsp.PipeID)) pInspDict[pInsp.PipeID].Add(pInsp);
                else
                    pInspDict[pInsp.PipeID] = new List<Inspection> { pInsp };
            }
            return pInspDict;
        }

        /// <summary>
        /// Rebuilds the three defect layers from the given inspections. It first validates the pipe
        /// layer configuration and locates the pipe layer and its ID field, then picks the pipes to
        /// scan (the selection, or all features). Inside one QueuedTask it ensures the layers
        /// exist, empties them, and inserts one feature per usable condition. If pStatusInfo is
        /// given, progress and cancellation go through its background worker; sInspName is written
        /// to every row's InspectionName field.
        /// </summary>
        public static async Task CreatePipeDefectsAsync(string sInspName, List<Inspection> pInspections, ProgressStatusInfo pStatusInfo = null)
        {
            // A null or empty inspection list, or a missing asset registration, ends the call with
            // no message and no change to any layer.
            if (pInspections == null || pInspections.Count < 1) return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            string sMessageTitle = "Inspection";
            string sAssetLayer = "";
            string sField = "";
            // The pipe layer name and its ID field both come from the asset registration's pipe
            // mapping, and each must be non-empty before the map is searched.
            sAssetLayer = pRegInfo.GetPipeLayerMappingInfo().LayerName;
            sField = pRegInfo.GetPipeLayerMappingInfo().IDField;
            if (string.IsNullOrEmpty(sAssetLayer))
            {
                System.Windows.Forms.MessageBox.Show("Pipe layer is empty.", sMessageTitle);
                return;
            }
            if (string.IsNullOrEmpty(sField))
            {
                System.Windows.Forms.MessageBox.Show("Pipe ID field is empty.", sMessageTitle);
                return;
            }
            // FindLayers is called with recursion on, so a pipe layer nested inside group layers
            // is still found; if several layers share the name, the first feature layer is used.
            FeatureLayer pAssetLayer = ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(sAssetLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Error);
                return;
            }
            // The field index is kept and used later to read the pipe ID straight from each
            // feature; a negative index means the field is absent.
            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find pipe ID field '" + sField + "'.", MessageCategory.Error);
                return;
            }
            MapView pMapView = MapView.Active;
            if (pMapView == null) return;
            Map pMap = pMapView.Map;

            int nTotal = 0;
            RowCursor pAssetCursor = null;
            // A selection on the pipe layer limits processing to the selected pipes, and its count
            // becomes the progress denominator.
            await QueuedTask.Run(async () =>
            {
                Selection pSelection = pAssetLayer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    nTotal = (int)pSelection.GetCount();
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                }
            });
            // With no selection, the cursor is null after the queued task, so the whole layer is
            // searched instead and its feature count is used as the total.
            if (pAssetCursor == null)
            {
                long nFeatCount = await LayerWrapper.GetCount(pAssetLayer);
                nTotal = (int)nFeatCount;
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);
            }
            // An empty pipe layer leaves nTotal at 0 and ends the call here, which also keeps the
            // later percentage division from seeing a zero total.
            if (nTotal < 1 || pAssetCursor == null) return;

            // "Pipe Defects" is both the name searched for and the name given to a newly created
            // point defect layer.
            Dictionary<string, List<Inspection>> pInspDict = GetInspectionDictionary(pInspections);
            string sLayer = "Pipe Defects";
            try
            {
                int nCounter = 0;
                bool bResetDefectRender = false;
                bool bResetConnectionRender = false;
                bool bResetContinuousRender = false;
                await QueuedTask.Run(async () =>
                {
                    // The group layer is found by name or created and moved to the top of the
                    // map's layer list, so all defect layers sit together above other content.
                    GroupLayer grouplayer = pMap.FindLayers("Pipe Inspections", true).OfType<GroupLayer>().FirstOrDefault();
                    if (grouplayer == null)
                    {
                        var groupCreateParams = new GroupLayerCreationParams() {  Name = "Pipe Inspections" };
                        grouplayer = LayerFactory.Instance.CreateLayer<GroupLayer>(groupCreateParams, pMap);
                        pMap.MoveLayer(grouplayer, 0);
                    }
                    else
                    {
                        grouplayer.SetVisibility(true);
                    }
                    // Only this branch creates the geodatabase. The Connections and Pipe Defects
                    // branches below open DefectConnection and DefectPoint from the same path, so
                    // those classes must already exist from a run of this branch or an earlier
                    // one.
                    FeatureLayer pLayerContinous = LayerWrapper.GetFeatureLayer("Continous");
                    if (pLayerContinous == null)
                    {
                        bResetContinuousRender = true;
                        string sPath = ProjectService.GetInstance().GetProjectKey();
                        if (string.IsNullOrEmpty(sPath)) return;
                        sPath += ".gdb";
                        // The geodatabase path is the project key with ".gdb" appended; if the key
                        // is empty, the whole queued task returns and nothing is cleared or drawn.
                        if (!(await CreatePipeDefectGroupGeodatabase(sPath, MapView.Active.Map.SpatialReference)))
                            return;
                        // The layer is created from a URI of the form geodatabase path, backslash,
                        // class name, placed at index 0 of the group layer, and then renamed so
                        // the next run finds it by name.
                        pLayerContinous = (FeatureLayer)LayerFactory.Instance.CreateLayer((new Uri(sPath + "\\" + "DefectContinous")), ((ILayerContainerEdit)grouplayer ?? pMap), 0, "");
                        pLayerContinous.SetName("Continous");
                    }
                    if (pLayerContinous == null) return;
                    FeatureClass pFeatureClassContinous = pLayerContinous.GetFeatureClass();
                    if (pFeatureClassContinous == null) return;
                    // Each layer lookup is done by its display name, so renaming a layer in the
                    // map makes the next run create a new one.
                    FeatureLayer pLayerConnection = LayerWrapper.GetFeatureLayer("Connections");
                    if (pLayerConnection == null)
                    {
                        bResetConnectionRender = true;
                        string sPath = ProjectService.GetInstance().GetProjectKey();
                        if (string.IsNullOrEmpty(sPath)) return;
                        sPath += ".gdb";
                        pLayerConnection = (FeatureLayer)LayerFactory.Instance.CreateLayer((new Uri(sPath + "\\" + "DefectConnection")), ((ILayerContainerEdit)grouplayer ?? pMap), 0, "");
                        pLayerConnection.SetName("Connections");
                    }
                    if (pLayerConnection == null) return;
                    FeatureClass pFeatureClassConnection = pLayerConnection.GetFeatureClass();
                    if (pFeatureClassConnection == null) return;
                    // The point layer uses the sLayer name rather than a literal, which ties it to
                    // the "Pipe Defects" value set above.
                    FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(sLayer);
                    if (pLayer == null)
                    {
                        bResetDefectRender = true;
                        string sPath = ProjectService.GetInstance().GetProjectKey();
                        if (string.IsNullOrEmpty(sPath)) return;
                        sPath += ".gdb";
                        pLayer = (FeatureLayer)LayerFactory.Instance.CreateLayer((new Uri(sPath + "\\" + "DefectPoint")), ((ILayerContainerEdit)grouplayer ?? pMap), 0, "");
                        pLayer.SetName(sLayer);
                    }
                    if (pLayer == null) return;
                    FeatureClass pFeatureClass = pLayer.GetFeatureClass();
                    if (pFeatureClass == null) return;
                    // Each run first deletes every existing row in all three classes, so the
                    // layers always show only the defects from this call and never accumulate
                    // across runs.
                    pFeatureClass.DeleteRows(new QueryFilter());
                    pFeatureClassContinous.DeleteRows(new QueryFilter());
                    pFeatureClassConnection.DeleteRows(new QueryFilter());
                    // One insert cursor and one row buffer are kept per output class, and every
                    // row of that type reuses the same buffer. Each insert therefore writes
                    // whatever values the buffer holds at that moment.
                    var insertCursorContinous = pFeatureClassContinous.CreateInsertCursor();
                    RowBuffer rowBufferContinous = pFeatureClassContinous.CreateRowBuffer();
                    var insertCursorConnection = pFeatureClassConnection.CreateInsertCursor();
                    RowBuffer rowBufferConnection = pFeatureClassConnection.CreateRowBuffer();
                    using (var insertCursor = pFeatureClass.CreateInsertCursor())
                    using (RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer())
                    {
                        // The pipe cursor drives the loop. Pipes with no ID, no inspections in the
                        // dictionary or an empty shape are skipped before any geometry is built.
                        while (pAssetCursor.MoveNext())
                        {
                            // Progress is reported only when a status object exists, and nCounter
                            // advances only in that case.
                            if (pStatusInfo != null && nTotal > 0)
                            {
                                if (pStatusInfo.Worker.CancellationPending)
                                {
                                    pStatusInfo.WorkEventArgs.Cancel = true;
                                    break;
                                }
                                // Integer percentage, for example 50 of 200 pipes gives 25.
                                // ReportProgress is called only when the value rises, so it fires
                                // at most once per whole percent.
                                int percentComplete = 100 * nCounter / nTotal;
                                if (percentComplete > pStatusInfo.HighestPercentageReached)
                                {
                                    pStatusInfo.HighestPercentageReached = percentComplete;
                                    pStatusInfo.Worker.ReportProgress(percentComplete);
                                }
                                nCounter++;
                            }
                            // The pipe ID is read by field index, converted to a string, and then
                            // used as the dictionary key, so its text must match the inspections'
                            // PipeID exactly.
                            Feature pFeature = (Feature)pAssetCursor.Current;
                            string sAssetId = StringHandling.DBObj2Str(pFeature[nAssetIDFld]);
                            if (string.IsNullOrEmpty(sAssetId))
                            {
                                continue;
                            }
                            if (!pInspDict.ContainsKey(sAssetId))
                            {
                                continue;
                            }
                            // The pipe shape is cast to Polyline, so the pipe layer must be a line
                            // layer.
                            Polyline pPipePolyline = (Polyline)pFeature.GetShape();
                            if (pPipePolyline == null || pPipePolyline.IsEmpty)
                                continue;
                            // Every defect geometry on this pipe is computed from this reference.
                            // Distances are passed in the pipe's length units, measured from the
                            // start of the polyline.
                            LineLengthReference pPipeRef = new LineLengthReference(pPipePolyline);
                            string sVideoPath = "";
                            string sImagePath = "";
                            // Media folders are prefixed to file names only when the registration
                            // asks for full media paths; otherwise sVideoPath and sImagePath stay
                            // empty and names are stored as given.
                            if (pRegInfo.FullMediaPath)
                            {
                                sVideoPath = pRegInfo.VideoLocation;
                                sImagePath = pRegInfo.ImageLocation;
                            }
                            foreach (Inspection pInspection in pInspDict[sAssetId])
                            {
                                // Inactive inspections and inspections without conditions add no
                                // rows for this pipe.
                                if (!pInspection.Active)
                                    continue;
                                List<Condition> pConditions = pInspection.Conditions;
                                if (pConditions == null || pConditions.Count < 1)
                                {
                                    continue;
                                }
                                // The video path is resolved once per inspection and written to
                                // every condition row of that inspection.
                                string sVideo = pInspection.VideoName;
                                if (!string.IsNullOrEmpty(sVideo) && !string.IsNullOrEmpty(sVideoPath))
                                {
                                    sVideo = StringHandling.GetMediaFullPath(sVideoPath, sVideo);
                                }
                                // For an upstream inspection, distances are measured from the far
                                // end, so each one is flipped before it is placed on the pipe.
                                bool bUpstream = pInspection.IsUpstream();
                                foreach (Condition pCondition in pConditions)
                                {
                                    // Point and connection distances are flipped against the
                                    // pipe's geometric length. For example, on a 100-unit pipe a
                                    // condition at 30 upstream is placed at 70.
                                    double rDistance = pCondition.Distance;
                                    if (bUpstream)
                                        rDistance = pPipePolyline.Length - rDistance;
                                    // Negative results, such as a condition beyond the pipe's
                                    // length on an upstream inspection, are clamped to the start
                                    // of the pipe.
                                    if (rDistance < 0) rDistance = 0;

                                    int nDefectType = 0; // DefectPoint
                                    Geometry pGeometry = null;
                                    // A condition with no Continuous marker becomes a point or a
                                    // connection, chosen by its code.
                                    if (string.IsNullOrEmpty(pCondition.Continuous))
                                    {
                                        // Connection codes become a line drawn from the pipe at
                                        // the clock position, using the registration's default
                                        // connection length.
                                        if (Condition.IsConnection(pCondition.PACP_Code))
                                        {
                                            // For upstream inspections, a clock position under 12
                                            // is mirrored as 12 minus the hour, for example 3
                                            // becomes 9. Values of 12 or more are left unchanged.
                                            double rHour = pCondition.GetFromClock();
                                            if (bUpstream)
                                            {
                                                if (pCondition.GetFromClock() < 12)
                                                {
                                                    rHour = 12 - rHour;
                                                    if (rHour > 12) rHour = 12;
                                                }
                                            }
                                            // Type 2 routes the geometry to the connection class,
                                            // type 0 to the point class and type 1 to the
                                            // continuous class.
                                            pGeometry = pPipeRef.GetConnection(rDistance, rHour, pRegInfo.DefaultConnectionLength);
                                            nDefectType = 2;
                                        }
                                        else
                                        {
                                            pGeometry = pPipeRef.GetPointDefect(rDistance);
                                            nDefectType = 0;
                                        }
                                    }
                                    else
                                    {
                                        string sContinues = pCondition.Continuous;
                                        // A marker containing S in either case is a start marker
                                        // and produces no row itself. Only its matching finish
                                        // marker draws the segment.
                                        if (sContinues.ToUpper().IndexOf("S") >= 0)
                                        {
                                            //ContinuousCondition; skip.
                                            continue;
                                        }
                                        else if (sContinues.IndexOf("f") >= 0)
                                        {
                                            // A finish marker is turned into its start marker by
                                            // replacing F with S in the same case. For example,
                                            // "F01" becomes "S01" and "f01" becomes "s01"; any
                                            // marker with neither letter is skipped.
                                            sContinues = sContinues.Replace("f", "s");
                                        }
                                        else if (sContinues.IndexOf("F") >= 0)
                                        {
                                            sContinues = sContinues.Replace("F", "S");
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                        // The start is searched for with an exact string match
                                        // within the same inspection. The first match wins, and a
                                        // finish without a start produces no row.
                                        Condition pStartCondition = pConditions.FirstOrDefault(p => p.Continuous == sContinues);
                                        if (pStartCondition == null)
                                        {
                                            continue;
                                        }
                                        // Continuous ends are flipped against the inspection's
                                        // Length_Surveyed, not the pipe length. For example, with
                                        // 80 surveyed, a start at 10 and a finish at 25 upstream
                                        // become 70 and 55.
                                        double rDistance1 = pStartCondition.Distance;
                                        double rDistance2 = pCondition.Distance;
                                        if (bUpstream)
                                            rDistance1 = pInspection.Length_Surveyed - rDistance1;
                                        if (bUpstream)
                                            rDistance2 = pInspection.Length_Surveyed - rDistance2;
                                        if (rDistance1 < 0) rDistance1 = 0;
                                        if (rDistance2 < 0) rDistance2 = 0;
                                        // The two distances are passed in start, finish order, and
                                        // after an upstream flip the first can be larger than the
                                        // second.
                                        pGeometry = pPipeRef.GetContinousDefect(rDistance1, rDistance2);
                                        nDefectType = 1;
                                    }
                                    // Any branch that could not build a geometry leaves it null,
                                    // and that condition is skipped without a row.
                                    if (pGeometry == null)
                                    {
                                        continue;
                                    }
                                    // The buffer must belong to the class the row is inserted
                                    // into, so it is picked by the same type code used for the
                                    // insert below.
                                    RowBuffer pRowBuffer;
                                    if (nDefectType == 1) 
                                        pRowBuffer = rowBufferContinous;
                                    else if (nDefectType == 2)
                                        pRowBuffer = rowBufferConnection;
                                    else 
                                        pRowBuffer = rowBuffer;
                                    try
                                    {
                                        // Z values are removed from the geometry before it is
                                        // stored. If the assignment throws, for example because of
                                        // a geometry type mismatch, the condition is skipped.
                                        pRowBuffer["Shape"] = GISTools.DisableZAware(pGeometry);
                                    }
                                    catch
                                    {
                                        continue;
                                    }
                                    pRowBuffer["AssetID"] = sAssetId;
                                    // InspectionName is written only if the target class has the
                                    // field, which also lets this code write to classes without
                                    // that column.
                                    if (pRowBuffer.FindField("InspectionName") >= 0)
                                        pRowBuffer["InspectionName"] = sInspName;
                                    // Copies each Condition property into the field of the same
                                    // name. UID, QCCheck and properties without a matching field
                                    // are skipped, and a failure on one property skips only that
                                    // property.
                                    foreach (PropertyInfo prop in pCondition.GetType().GetProperties())
                                    {
                                        try
                                        {
                                            if (prop.Name == "UID")
                                            {
                                                continue;
                                            }
                                            if (prop.Name == "QCCheck")
                                            {
                                                continue;
                                            }
                                            if (pRowBuffer.FindField(prop.Name) < 0)
                                            {
                                                continue;
                                            }
                                            // A null property value is written as an explicit
                                            // null, clearing whatever the reused buffer held from
                                            // the previous row.
                                            if (prop.GetValue(pCondition) == null)
                                            {
                                                pRowBuffer[prop.Name] = null;
                                            }
                                            else
                                            {
                                                pRowBuffer[prop.Name] = prop.GetValue(pCondition);
                                            }
                                        }
                                        catch
                                        {
                                            continue;
                                        }
                                    }
                                    // The video path is written only if the class has a Video
                                    // field.
                                    if (pRowBuffer.FindField("Video") >= 0)
                                    {
                                        // A video path longer than 255 characters is stored as an
                                        // empty string instead of the path.
                                        if (!string.IsNullOrEmpty(sVideo) && sVideo.Length > 255) sVideo = "";
                                        pRowBuffer["Video"] = sVideo;
                                    }
                                    // The Image field is set only when the condition has an image
                                    // name and a media folder is configured, and then it holds the
                                    // full path.
                                    string sImage = pCondition.Image;
                                    if (!string.IsNullOrEmpty(sImage) && !string.IsNullOrEmpty(sImagePath))
                                    {
                                        sImage = StringHandling.GetMediaFullPath(sImagePath, sImage);
                                        pRowBuffer["Image"] = sImage;
                                    }
                                    // The insert goes to the cursor that matches the type code,
                                    // mirroring the buffer choice above.
                                    if (nDefectType == 1)
                                        insertCursorContinous.Insert(pRowBuffer);
                                    else if (nDefectType == 2)
                                        insertCursorConnection.Insert(pRowBuffer);
                                    else
                                        insertCursor.Insert(pRowBuffer);
                                }
                            }
                        }
                        // All three cursors are flushed after the loop, including when
                        // cancellation breaks out early, so rows inserted before cancelling are
                        // kept.
                        insertCursor.Flush();
                        insertCursorContinous.Flush();
                        insertCursorConnection.Flush();
                    }
                    // Renderers are applied only to layers created in this run, so symbology on
                    // layers that already existed is left as it is.
                    if (bResetDefectRender) ColorCodePipeDefect(pLayer, true);
                    if (bResetContinuousRender) ColorCodePipeDefect(pLayerContinous, false);
                    if (bResetConnectionRender) ColorCodeConnectionDefect(pLayerConnection);
                    // The redraw is started without being awaited, so the method can finish before
                    // the map has refreshed.
                    pMapView.RedrawAsync(true);
                });
            }
            catch (Exception ex)
            {
                // Any exception from the queued work is shown to the user as an error message and
                // not rethrown.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }

        /// <summary>
        /// Applies a unique-value renderer keyed on a Score field with classes for "1" through "5",
        /// each with its own color. Any other value uses the default symbol. When bIsPoint is true,
        /// every symbol is a size 8 point; otherwise it is a width 2 line. Exceptions are
        /// swallowed, leaving the layer's current renderer in place.
        /// </summary>
        static void ColorCodePipeDefect(FeatureLayer flyr, bool bIsPoint = false)
        {
            try
            {
                // The five classes differ only in label, value and color. Each class matches
                // exactly one string value, so Score values are compared as text, for example "3"
                // matches the third class.
                CIMUniqueValueClass _defaultClass_1 = new CIMUniqueValueClass
                {
                    Editable = true,
                    Label = "1",
                    Patch = PatchShape.Default,
                    Symbol = bIsPoint
                    ? MappingTool.GetDefaultPointSymbolRef(ColorFactory.Instance.CreateRGBColor(135, 206, 250, 100), 8)
                    : MappingTool.GetDefaultLineSymbolRef(ColorFactory.Instance.CreateRGBColor(135, 206, 250, 100), 2),
                    Visible = true,
                    Values = new List<CIMUniqueValue>() { new CIMUniqueValue() { FieldValues = new string[] { "1" } } }.ToArray()
                };
                CIMUniqueValueClass _defaultClass_2 = new CIMUniqueValueClass
                {
                    Editable = true,
                    Label = "2",
                    Patch = PatchShape.Default,
                    Symbol = bIsPoint
                    ? MappingTool.GetDefaultPointSymbolRef(ColorFactory.Instance.CreateRGBColor(30, 144, 255, 100), 8)
                    : MappingTool.GetDefaultLineSymbolRef(ColorFactory.Instance.CreateRGBColor(30, 144, 255, 100), 2),
                    Visible = true,
                    Values = new List<CIMUniqueValue>() { new CIMUniqueValue() { FieldValues = new string[] { "2" } } }.ToArray()
                };
                CIMUniqueValueClass _defaultClass_3 = new CIMUniqueValueClass
                {
                    Editable = true,
                    Label = "3",
                    Patch = PatchShape.Default,
                    Symbol = bIsPoint
                    ? MappingTool.GetDefaultPointSymbolRef(ColorFactory.Instance.CreateRGBColor(204, 204, 0, 100), 8)
                    : MappingTool.GetDefaultLineSymbolRef(ColorFactory.Instance.CreateRGBColor(204, 204, 0, 100), 2),
                    Visible = true,
                    Values = new List<CIMUniqueValue>() { new CIMUniqueValue() { FieldValues = new string[] { "3" } } }.ToArray()
                };
                CIMUniqueValueClass _defaultClass_4 = new CIMUniqueValueClass
                {
                    Editable = true,
                    Label = "4",
                    Patch = PatchShape.Default,
                    Symbol = bIsPoint
                    ? MappingTool.GetDefaultPointSymbolRef(ColorFactory.Instance.CreateRGBColor(255, 165, 0, 100), 8)
                    : MappingTool.GetDefaultLineSymbolRef(ColorFactory.Instance.CreateRGBColor(255, 165, 0, 100), 2),
                    Visible = true,
                    Values = new List<CIMUniqueValue>() { new CIMUniqueValue() { FieldValues = new string[] { "4" } } }.ToArray()
                };
                CIMUniqueValueClass _defaultClass_5 = new CIMUniqueValueClass
                {
                    Editable = true,
                    Label = "5",
                    Patch = PatchShape.Default,
                    Symbol = bIsPoint
                    ? MappingTool.GetDefaultPointSymbolRef(ColorFactory.Instance.CreateRGBColor(255, 127, 80, 100), 8)
                    : MappingTool.GetDefaultLineSymbolRef(ColorFactory.Instance.CreateRGBColor(255, 127, 80, 100), 2),
                    Visible = true,
                    Values = new List<CIMUniqueValue>() { new CIMUniqueValue() { FieldValues = new string[] { "5" } } }.ToArray()
                };
                // All five classes go into a single group, and the group order sets the legend
                // order 1 to 5.
                List<CIMUniqueValueClass> pValueClassList = new List<CIMUniqueValueClass>() { _defaultClass_1, _defaultClass_2, _defaultClass_3, _defaultClass_4, _defaultClass_5 };
                CIMUniqueValueGroup pValueGroup = new CIMUniqueValueGroup() { Classes = pValueClassList.ToArray() };
                List<CIMUniqueValueGroup> pGroups = new List<CIMUniqueValueGroup>() { pValueGroup };
                // The renderer needs a field named Score in the layer, which exists only if
                // Condition exposes a property of that name.
                CIMUniqueValueRenderer pUVRenderer = new CIMUniqueValueRenderer
                {
                    UseDefaultSymbol = true,
                    DefaultLabel = "all other values",
                    DefaultSymbol = bIsPoint
                        ? MappingTool.GetDefaultPointSymbolRef(ColorFactory.Instance.CreateRGBColor(50, 205, 50, 100), 8)
                        : MappingTool.GetDefaultLineSymbolRef(ColorFactory.Instance.CreateRGBColor(50, 205, 50, 100), 2),
                    Groups = pGroups.ToArray(),
                    Fields = new string[] { "Score" }
                };
                // Applies the renderer to the layer that was passed in.
                flyr.SetRenderer(pUVRenderer);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Applies a unique-value renderer to the connection layer, keyed on a Code field, with one
        /// class for the active codes and one for the defective or inactive codes. Exceptions are
        /// swallowed.
        /// </summary>
        static void ColorCodeConnectionDefect(FeatureLayer flyr)
        {
            try
            {
                // Each listed code becomes its own unique value, and all of them share the class's
                // single green symbol. The defective list below works the same way with red.
                string[] activeCodes = { "TF", "TFA", "TR", "TRA", "TS", "TSA" };
                List<CIMUniqueValue> _activeValues = activeCodes.Select(code => new CIMUniqueValue() { FieldValues = new string[] { code } }).ToList();
                CIMUniqueValueClass activeUVClass = new CIMUniqueValueClass() { Label = "Active", Symbol = MappingTool.GetDefaultLineSymbolRef(ColorFactory.Instance.GreenRGB, 2), Values = _activeValues.ToArray(), Visible = true, Editable = true };

                string[] defectedCodes = { "TFB", "TFC", "TFD", "TFI", "TRB", "TRC", "TRD", "TRI", "TSB", "TSC", "TSD", "TSI" };
                List<CIMUniqueValue> _defectedValues = defectedCodes.Select(code => new CIMUniqueValue() { FieldValues = new string[] { code } }).ToList();
                CIMUniqueValueClass defectedUVClass = new CIMUniqueValueClass() { Label = "Defective/Inactive", Symbol = MappingTool.GetDefaultLineSymbolRef(ColorFactory.Instance.RedRGB, 2), Values = _defectedValues.ToArray(), Visible = true, Editable = true };

                // Codes in neither list fall back to the default symbol, which uses the same green
                // width-2 line as the Active class.
                CIMUniqueValueRenderer pUVRenderer = new CIMUniqueValueRenderer()
                {
                    Fields = new string[] { "Code" },
                    UseDefaultSymbol = true,
                    DefaultLabel = "all other values",
                    DefaultSymbol = MappingTool.GetDefaultLineSymbolRef(ColorFactory.Instance.GreenRGB, 2),
                    Groups = new CIMUniqueValueGroup[] {
                            new CIMUniqueValueGroup()
                            {
                                Classes = new CIMUniqueValueClass[] { activeUVClass, defectedUVClass}
                            }
                        }
                };
                // Applies the finished renderer to the connection layer.
                flyr.SetRenderer(pUVRenderer);
            }
            catch (Exception ex)
            {
            }
        }
    }
}
