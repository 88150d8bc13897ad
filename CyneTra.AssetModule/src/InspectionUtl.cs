/*
 * Builds and fills a file geodatabase of pipe inspection defects for the active ArcGIS map. A
 * field schema is derived from the public properties of `Condition`. Three feature classes (point,
 * continuous polyline, connection polyline) are created or rebuilt to match the pipe layer's
 * spatial reference and are exposed as layers under a "Pipe Inspections" group layer.
 * `CreatePipeDefectsAsync` deletes every defect row, walks the chosen pipe features, matches
 * inspections by pipe ID, turns each condition into geometry along the pipe and inserts it into
 * the class for its type. `RefreshPipeDefectsForPipeAsync` repeats that conversion for one pipe
 * after deleting only that pipe's rows. Geodatabase and layer work runs inside `QueuedTask.Run`.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Dialogs;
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
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{

    /// <summary>
    /// Stateless static helpers: every piece of shared state lives in the geodatabase, the map's
    /// layers or the singletons read through `AssetService` and `ProjectService`.
    /// </summary>
    public class InspectionUtl
    {
        /// <summary>
        /// Converts the storage-type map into geodatabase field descriptions: string to String, int
        /// or long to Integer, float or double to Double, and bool to SmallInteger. Any other type
        /// is skipped. `GetDefectFeatureFieldStorageTypes` only yields those six types, so every
        /// entry produces a field.
        /// </summary>
        private static List<FieldDescription> GetLineDefectFields()
        {
            List<FieldDescription> lstFieldDesc = new List<FieldDescription>();

            foreach (KeyValuePair<string, Type> field in GetDefectFeatureFieldStorageTypes())
            {
                if (field.Value == typeof(string))
                {
                    lstFieldDesc.Add(new FieldDescription(field.Key, FieldType.String));
                }
                else if (field.Value == typeof(long) || field.Value == typeof(int))
                {
                    lstFieldDesc.Add(new FieldDescription(field.Key, FieldType.Integer));
                }
                else if (field.Value == typeof(float) || field.Value == typeof(double))
                {
                    lstFieldDesc.Add(new FieldDescription(field.Key, FieldType.Double));
                }
                else if (field.Value == typeof(bool))
                {
                    lstFieldDesc.Add(new FieldDescription(field.Key, FieldType.SmallInteger));
                }
            }

            return lstFieldDesc;
        }

        /// <summary>
        /// Assembles the defect feature schema. AssetID and InspectionName come first, then the
        /// `Condition`-derived fields, then four fixed entries. The dictionary is case-insensitive,
        /// so a `Condition` property differing from a fixed name only by case is treated as that
        /// same field.
        /// </summary>
        internal static IReadOnlyDictionary<string, Type> GetDefectFeatureFieldStorageTypes()
        {
            var fields = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
            {
                ["AssetID"] = typeof(string),
                ["InspectionName"] = typeof(string)
            };

            // `TryAdd` keeps the first entry, so a `Condition` property can never change the type
            // of AssetID or InspectionName.
            foreach (KeyValuePair<string, Type> field in GetDefectConditionFieldStorageTypes())
                fields.TryAdd(field.Key, field.Value);

            // The indexer overwrites, so these four types win over any same-named `Condition`
            // property. For example, an int Length property would still end up stored as a double.
            fields["ConditionIDs"] = typeof(string);
            fields["Length"] = typeof(double);
            // isConnection is stored as an int, so `GetLineDefectFields` makes it an Integer field
            // rather than SmallInteger.
            fields["isConnection"] = typeof(int);
            fields["Video"] = typeof(string);
            return fields;
        }

        /// <summary>
        /// Reflects over the public properties of `Condition` and keeps those whose type, after
        /// unwrapping `Nullable&lt;T&gt;`, is string, long, int, float, double or bool. UID and
        /// PACP_Code are always excluded, and properties of any other type, such as dates or
        /// collections, get no field.
        /// </summary>
        internal static IReadOnlyDictionary<string, Type> GetDefectConditionFieldStorageTypes()
        {
            var fields = new Dictionary<string, Type>(StringComparer.Ordinal);
            foreach (var property in typeof(CyneTra.Core.Survey.Condition).GetProperties())
            {
                if (property.Name == nameof(CyneTra.Core.Survey.Condition.UID)
                    || property.Name == nameof(CyneTra.Core.Survey.Condition.PACP_Code))
                {
                    continue;
                }

                // `GetUnderlyingType` returns null for non-nullable types, hence the fallback. An
                // `int?` property is recorded as int and a plain double stays double.
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (type == typeof(string) || type == typeof(long) || type == typeof(int)
                    || type == typeof(float) || type == typeof(double) || type == typeof(bool))
                {
                    fields[property.Name] = type;
                }
            }
            return fields;
        }

        #region Create Line Layers
        /// <summary>
        /// Convenience overload that discards the failure details; callers only see the bool.
        /// </summary>
        public static Task<bool> CreatePipeDefectGroupGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef, Map pMap = null, bool rebuildIncompatibleFeatureClasses = true)
        {
            return CreatePipeDefectGroupGeodatabase(sGeoDBPath, pSpatialRef, pMap, rebuildIncompatibleFeatureClasses, null);
        }

        /// <summary>
        /// Runs on the ArcGIS queued task. It opens the geodatabase folder, or creates it if the
        /// folder is missing, then compares each existing defect class's spatial reference with
        /// `pSpatialRef`. On a mismatch it either fails or deletes all three classes, then creates
        /// whichever classes are missing and finally re-checks that all three can be opened. Only
        /// the spatial reference is compared; the field layout of a class that already exists is
        /// left as it is.
        /// </summary>
        public static async Task<bool> CreatePipeDefectGroupGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef, Map pMap, bool rebuildIncompatibleFeatureClasses, Action<string> reportError)
        {
            return await QueuedTask.Run(() =>
            {
                // Single failure path: it formats the message, writes it to debug output, passes
                // it to the optional callback and returns false, so every failing branch can
                // simply `return Fail(...)`.
                bool Fail(string stage, IEnumerable<string> errors = null)
                {
                    string message = FormatPipeDefectSchemaFailure(stage, sGeoDBPath, errors);
                    System.Diagnostics.Debug.WriteLine(message);
                    reportError?.Invoke(message);
                    return false;
                }

                try
                {
                    // Without a spatial reference neither the comparison nor the
                    // `ShapeDescription` below could be built, so nothing on disk is touched.
                    if (pSpatialRef is null) return Fail("Preparing defect feature classes", new[] { "The pipe spatial reference is missing." });

                    Geodatabase geodatabase;
                    // A file geodatabase is a folder, so an existing folder is opened as one. If
                    // that folder is not a geodatabase, the constructor throws and the outer catch
                    // reports it.
                    if (System.IO.Directory.Exists(sGeoDBPath))
                    {
                        geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath)));
                    }
                    else
                    {
                        // `new Uri` needs an absolute path; a relative `sGeoDBPath` throws here
                        // and ends in the outer catch.
                        FileGeodatabaseConnectionPath fileGeodatabaseConnectionPathDestination = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                        geodatabase = SchemaBuilder.CreateGeodatabase(fileGeodatabaseConnectionPathDestination);
                    }

                    // Disposes the geodatabase only after every schema step, including the final
                    // verification, has used it.
                    using (geodatabase)
                    {
                        // The three class names must stay identical to the list in
                        // `RemovePipeDefectLayers` and to the `"\\DefectPoint"`,
                        // `"\\DefectContinous"` and `"\\DefectConnection"` URIs built by the
                        // drawing methods, including the spelling "Continous".
                        var defectFeatureClasses = new[]
                        {
                            new { Name = "DefectPoint", GeometryType = ArcGIS.Core.Geometry.GeometryType.Point },
                            new { Name = "DefectContinous", GeometryType = ArcGIS.Core.Geometry.GeometryType.Polyline },
                            new { Name = "DefectConnection", GeometryType = ArcGIS.Core.Geometry.GeometryType.Polyline }
                        };

                        bool hasIncompatibleFeatureClass = false;
                        // A class that is missing makes `GetDefinition` throw, which is swallowed,
                        // so absence alone never triggers a rebuild. Only a readable class with a
                        // null or different spatial reference does, and the first one found stops
                        // the scan.
                        foreach (var featureClass in defectFeatureClasses)
                        {
                            try
                            {
                                using var featureClassDefinition = geodatabase.GetDefinition<FeatureClassDefinition>(featureClass.Name);
                                var spatialReference = featureClassDefinition?.GetSpatialReference();
                                if (spatialReference is null || !spatialReference.IsEqual(pSpatialRef))
                                {
                                    hasIncompatibleFeatureClass = true;
                                    break;
                                }
                            }
                            catch
                            {
                                // A missing or temporarily inaccessible feature class is handled below.
                            }
                        }

                        if (hasIncompatibleFeatureClass)
                        {
                            // `RefreshPipeDefectsForPipeAsync` passes false here, so a single-pipe
                            // refresh never deletes the whole defect data set because of a
                            // projection change.
                            if (!rebuildIncompatibleFeatureClasses)
                                return Fail("Preparing defect feature classes", new[] { "Existing feature classes use a different spatial reference and rebuilding is disabled." });

                            // Map layers that read these classes from this geodatabase are removed
                            // before the classes are deleted, so the map is not left with layers
                            // whose data has gone.
                            RemovePipeDefectLayers(pMap, sGeoDBPath);
                            // All deletions are queued on one builder and applied by a single
                            // `Build`. A class that cannot be opened is simply not queued.
                            var deleteSchemaBuilder = new SchemaBuilder(geodatabase);
                            foreach (var featureClass in defectFeatureClasses)
                            {
                                try
                                {
                                    using var featureClassDefinition = geodatabase.GetDefinition<FeatureClassDefinition>(featureClass.Name);
                                    deleteSchemaBuilder.Delete(new FeatureClassDescription(featureClassDefinition));
                                }
                                catch
                                {
                                    // A missing or temporarily inaccessible feature class is handled below.
                                }
                            }

                            // If the deletion fails, the builder's own error messages become the
                            // failure details and no class is created.
                            if (!deleteSchemaBuilder.Build())
                                return Fail("Rebuilding existing defect feature classes", deleteSchemaBuilder.ErrorMessages);
                        }

                        // Classes that already exist with a matching spatial reference are skipped
                        // and keep their rows. Each missing class gets its own builder and
                        // `Build`, so a failure names the exact class.
                        foreach (var featureClass in defectFeatureClasses)
                        {
                            if (PipeDefectFeatureClassExists(geodatabase, featureClass.Name))
                                continue;

                            var schemaBuilder = new SchemaBuilder(geodatabase);
                            FeatureClassDescription featureClassDescription =
                                new FeatureClassDescription(
                                    featureClass.Name,
                                    GetLineDefectFields(),
                                    new ShapeDescription(featureClass.GeometryType, pSpatialRef));

                            schemaBuilder.Create(featureClassDescription);
                            if (!schemaBuilder.Build())
                                return Fail("Creating " + featureClass.Name, schemaBuilder.ErrorMessages);
                        }

                        // Re-opens every class after the builds, so a build that reported success
                        // but left a class unreadable still produces a failure listing the missing
                        // names.
                        var missingFeatureClasses = defectFeatureClasses
                            .Where(featureClass => !PipeDefectFeatureClassExists(geodatabase, featureClass.Name))
                            .Select(featureClass => featureClass.Name)
                            .ToArray();
                        // Short-circuits to true when nothing is missing; otherwise `Fail`
                        // supplies the false.
                        return missingFeatureClasses.Length == 0
                            || Fail("Verifying defect feature classes", new[] { "Missing or inaccessible feature classes: " + string.Join(", ", missingFeatureClasses) });
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, for example from opening the geodatabase or building a URI,
                    // becomes a false result carrying the exception message.
                    return Fail("Preparing defect feature classes", new[] { ex.Message });
                }
            }
            );
        }

        /// <summary>
        /// Null errors count as none. Blank entries are dropped, the rest are trimmed and
        /// de-duplicated ordinally, then joined with "; ". For example, stage "Creating
        /// DefectPoint", path "P.gdb" and errors {" x ", "x", ""} give "Creating DefectPoint in
        /// 'P.gdb': x". With no usable errors, the fixed fallback sentence follows the colon.
        /// </summary>
        internal static string FormatPipeDefectSchemaFailure(string stage, string geodatabasePath, IEnumerable<string> errors)
        {
            var details = (errors ?? Array.Empty<string>())
                .Where(error => !string.IsNullOrWhiteSpace(error))
                .Select(error => error.Trim())
                .Distinct(StringComparer.Ordinal)
                .ToArray();
            return $"{stage} in '{geodatabasePath}': {(details.Length > 0 ? string.Join("; ", details) : "ArcGIS did not return additional error details.")}";
        }

        /// <summary>
        /// `GetDefinition` throws for an absent class, so any exception, including an access
        /// failure, is read as "does not exist".
        /// </summary>
        private static bool PipeDefectFeatureClassExists(Geodatabase geodatabase, string featureClassName)
        {
            try
            {
                using var featureClassDefinition = geodatabase.GetDefinition<FeatureClassDefinition>(featureClassName);
                return featureClassDefinition != null;
            }
            catch
            {
                return false;
            }
        }

        private static void RemovePipeDefectLayers(Map map, string geodatabasePath)
        {
            RemoveGeneratedFeatureLayers(map, geodatabasePath, new[] { "DefectPoint", "DefectContinous", "DefectConnection" });
        }

        /// <summary>
        /// Removes feature layers anywhere in the map, including those nested in group layers, when
        /// two tests both pass. The layer's feature class name must be in the list
        /// (case-insensitive), and its datastore connection string must contain `geodatabasePath`
        /// as a case-insensitive substring, so a same-named class from another geodatabase is kept.
        /// Layers that throw while being inspected are left in place.
        /// </summary>
        private static void RemoveGeneratedFeatureLayers(Map map, string geodatabasePath, IEnumerable<string> featureClassNames)
        {
            // A null map is allowed and means there is nothing to clean up;
            // `CreatePipeDefectGroupGeodatabase` passes its optional map straight through.
            if (map == null || string.IsNullOrWhiteSpace(geodatabasePath) || featureClassNames == null)
                return;

            var featureClassNameSet = new HashSet<string>(
                featureClassNames.Where(name => !string.IsNullOrWhiteSpace(name)),
                StringComparer.OrdinalIgnoreCase);
            // If every supplied name was blank there is nothing to match, so no layer is examined.
            if (featureClassNameSet.Count < 1) return;

            // `ToList` takes a snapshot, so removing layers does not disturb the enumeration.
            foreach (var featureLayer in map.GetLayersAsFlattenedList().OfType<FeatureLayer>().ToList())
            {
                try
                {
                    using var featureClass = featureLayer.GetFeatureClass();
                    if (featureClass == null || !featureClassNameSet.Contains(featureClass.GetName()))
                        continue;

                    using var datastore = featureClass.GetDatastore();
                    var connectionString = datastore?.GetConnectionString();
                    if (string.IsNullOrWhiteSpace(connectionString)
                        || connectionString.IndexOf(geodatabasePath, StringComparison.OrdinalIgnoreCase) < 0)
                        continue;

                    map.RemoveLayer(featureLayer);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Ensures a single polyline class named `sName` with the same defect field schema exists
        /// in the geodatabase, opening the folder or creating it if missing. An existing class with
        /// an equal spatial reference is kept as is and the method returns true. An existing class
        /// with a different or null reference has its map layers removed and is deleted before
        /// being recreated.
        /// </summary>
        public static async Task<bool> CreateDraftRehabGeodatabase(
            string sGeoDBPath,
            SpatialReference pSpatialRef,
            string sName,
            Map pMap = null)
        {
            return await QueuedTask.Run(() =>
            {
                try
                {
                    // A missing spatial reference or blank class name returns false before the
                    // geodatabase is opened or created.
                    if (pSpatialRef is null || string.IsNullOrWhiteSpace(sName)) return false;

                    Geodatabase geodatabase;
                    if (System.IO.Directory.Exists(sGeoDBPath))
                    {
                        geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath)));
                    }
                    else
                    {
                        FileGeodatabaseConnectionPath path = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                        geodatabase = SchemaBuilder.CreateGeodatabase(path);
                    }

                    using (geodatabase)
                    {
                        // When the class does not exist, `GetDefinition` throws and the empty
                        // catch skips straight to creation. A failed delete, by contrast, returns
                        // false from inside the try.
                        try
                        {
                            using var existing = geodatabase.GetDefinition<FeatureClassDefinition>(sName);
                            var existingRef = existing?.GetSpatialReference();
                            if (existingRef != null && existingRef.IsEqual(pSpatialRef)) return true;
                            RemoveGeneratedFeatureLayers(pMap, sGeoDBPath, new[] { sName });
                            var deleteBuilder = new SchemaBuilder(geodatabase);
                            deleteBuilder.Delete(new FeatureClassDescription(existing));
                            if (!deleteBuilder.Build()) return false;
                        }
                        catch { }

                        // The class is created empty, with the shared defect fields and a polyline
                        // shape in `pSpatialRef`. The result of `Build` is the method's result.
                        var builder = new SchemaBuilder(geodatabase);
                        var featureClass = new FeatureClassDescription(
                            sName,
                            GetLineDefectFields(),
                            new ShapeDescription(ArcGIS.Core.Geometry.GeometryType.Polyline, pSpatialRef));

                        builder.Create(featureClass);
                        return builder.Build();
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine("Could not create Draft Rehab feature class: " + ex.Message);
                    return false;
                }
            }
            );
        }

        #endregion

        /// <summary>
        /// Adds a string field of `nLength` characters to the layer's feature class. It returns
        /// true when a field with that name already exists, whatever its type, and false for a null
        /// layer, blank name, non-geodatabase datastore or any exception. Otherwise the result is
        /// whether the schema change built.
        /// </summary>
        public static bool AddStringFieldIfMissing(FeatureLayer pLayer, string sFieldName, int nLength = 255)
        {
            if (pLayer == null || string.IsNullOrWhiteSpace(sFieldName)) return false;

            try
            {
                using var featureClass = pLayer.GetFeatureClass();
                if (featureClass == null) return false;

                using var existingDef = featureClass.GetDefinition();
                if (existingDef.FindField(sFieldName) >= 0) return true;

                using var datastore = featureClass.GetDatastore();
                // Data sources that are not geodatabases cannot be changed through
                // `SchemaBuilder`, so both checks return false instead of attempting a modify.
                if (datastore is UnknownDatastore) return false;

                if (datastore is not Geodatabase geodatabase) return false;

                // `Modify` takes the complete new definition, so the existing fields are copied
                // and the new one appended, keeping the class name and shape description.
                var featureClassDesc = new FeatureClassDescription(existingDef);
                var fieldDescriptions = new List<FieldDescription>(featureClassDesc.FieldDescriptions)
                {
                    FieldDescription.CreateStringField(sFieldName, nLength)
                };

                var updatedDesc = new FeatureClassDescription(featureClassDesc.Name, fieldDescriptions, featureClassDesc.ShapeDescription);
                var schemaBuilder = new SchemaBuilder(geodatabase);
                schemaBuilder.Modify(updatedDesc);

                return schemaBuilder.Build();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same flow as `AddStringFieldIfMissing` but for any `FieldType`, using the library's
        /// default field settings; an existing field of a different type still counts as success.
        /// </summary>
        public static bool AddFieldIfMissing(FeatureLayer pLayer, string sFieldName, FieldType nFieldType)
        {
            if (pLayer == null || string.IsNullOrWhiteSpace(sFieldName)) return false;

            try
            {
                using var featureClass = pLayer.GetFeatureClass();
                if (featureClass == null) return false;

                using var existingDef = featureClass.GetDefinition();
                if (existingDef.FindField(sFieldName) >= 0) return true;

                using var datastore = featureClass.GetDatastore();
                if (datastore is UnknownDatastore) return false;

                if (datastore is not Geodatabase geodatabase) return false;

                var featureClassDesc = new FeatureClassDescription(existingDef);
                var fieldDescriptions = new List<FieldDescription>(featureClassDesc.FieldDescriptions)
                {
                    new FieldDescription(sFieldName, nFieldType)
                };

                var updatedDesc = new FeatureClassDescription(featureClassDesc.Name, fieldDescriptions, featureClassDesc.ShapeDescription);
                var schemaBuilder = new SchemaBuilder(geodatabase);
                schemaBuilder.Modify(updatedDesc);

                return schemaBuilder.Build();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Adds Clock_At_From and Clock_To as Double fields to each layer, whether or not the
        /// generated schema already has them; existing fields pass. It stops at the first failure,
        /// so layers already processed keep their new fields, and Clock_To is not attempted on a
        /// layer whose Clock_At_From failed. With no layers it returns true.
        /// </summary>
        private static bool EnsurePipeDefectClockFields(params FeatureLayer[] layers)
        {
            foreach (var layer in layers)
            {
                if (!AddFieldIfMissing(layer, "Clock_At_From", FieldType.Double)
                    || !AddFieldIfMissing(layer, "Clock_To", FieldType.Double))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the named layer only if its feature class can be opened. A layer whose data
        /// source is broken is removed from `map` and null is returned, which makes the callers
        /// recreate it from the geodatabase.
        /// </summary>
        private static FeatureLayer GetUsableFeatureLayer(string layerName, Map map)
        {
            FeatureLayer layer = LayerWrapper.GetFeatureLayer(layerName);
            if (layer == null) return null;

            try
            {
                using var featureClass = layer.GetFeatureClass();
                if (featureClass != null) return layer;
            }
            catch
            {
            }

            map.RemoveLayer(layer);
            return null;
        }

        #region Draw CCTV Problems

        /// <summary>
        /// Groups inspections by PipeID with the default case-sensitive string comparer, dropping
        /// those with a null or empty ID and keeping input order within each group. For example,
        /// IDs "A", "", "A", "B" give A → [1st, 3rd] and B → [4th]. The list itself must not be
        /// null.
        /// </summary>
        public static Dictionary<string, List<Inspection>> GetInspectionDictionary(List<Inspection> pInspections)
        {
            var pDict = new Dictionary<string, List<Inspection>>();
            foreach (var pInspection in pInspections)
            {
                if (string.IsNullOrEmpty(pInspection.PipeID)) continue;

                if (pDict.ContainsKey(pInspection.PipeID))
                    pDict[pInspection.PipeID].Add(pInspection);
                else
                    pDict[pInspection.PipeID] = new List<Inspection>() { pInspection };
            }

            return pDict;
        }

        /// <summary>
        /// Builds a failure result and, unless suppressed, also shows it, either in a modal message
        /// box with `title` or as a critical service message. Several early checks in
        /// `CreatePipeDefectsAsync` return a failure directly and show nothing at that point.
        /// </summary>
        private static PipeDefectDrawResult CreatePipeDefectFailure(
            string message,
            bool suppressUiMessages,
            bool useMessageBox = false,
            string title = "Inspection")
        {
            if (!suppressUiMessages)
            {
                if (useMessageBox)
                {
                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show(message, title);
                }
                else
                {
                    ServiceModule.ShowMsg(message, MessageCategory.Critical);
                }
            }

            return PipeDefectDrawResult.Failure(message);
        }

        /// <summary>
        /// Redraws every pipe defect. It resolves the pipe layer and ID field, picks the pipe set
        /// and ensures the geodatabase and its three layers. It then deletes all existing defect
        /// rows, converts the conditions of every active inspection on each matched pipe into
        /// point, continuous or connection features, and checks the stored counts against what was
        /// inserted. Failures set `Message`, and `Success` is set true only at the very end of the
        /// queued task.
        /// </summary>
        public static async Task<PipeDefectDrawResult> CreatePipeDefectsAsync(string sInspName, List<Inspection> pInspections, ProgressStatusInfo pStatusInfo = null, bool suppressUiMessages = false, bool useSelection = true, IReadOnlyCollection<PipeDefectDrawTarget> explicitTargets = null, bool explicitSelection = false, string explicitAssetIdField = null, bool selectNewFeatures = false)
        {
            if (pInspections == null || pInspections.Count < 1)
            {
                return PipeDefectDrawResult.Failure("Pipe inspection data is empty.");
            }

            // Layer name and ID field come from the asset project's pipe mapping; without that
            // project data nothing can be matched.
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
            {
                return PipeDefectDrawResult.Failure("Asset project data is not available.");
            }

            string sMessageTitle = "Inspection";
            string sAssetLayer = "";
            string sField = "";

            sAssetLayer = pRegInfo.GetPipeLayerMappingInfo().LayerName;
            sField = pRegInfo.GetPipeLayerMappingInfo().IDField;

            if (string.IsNullOrEmpty(sAssetLayer))
            {
                return CreatePipeDefectFailure("Pipe layer is empty.", suppressUiMessages, true, sMessageTitle);
            }

            if (string.IsNullOrEmpty(sField))
            {
                return CreatePipeDefectFailure("Pipe ID field is empty.", suppressUiMessages, true, sMessageTitle);
            }

            // An active map view is needed both to find the pipe layer and to hold the defect
            // layers and group layer.
            var mapView = MapView.Active;
            if (mapView == null || mapView.Map == null)
            {
                return PipeDefectDrawResult.Failure("An active ArcGIS map is required to draw inspection defects.");
            }

            // Takes the first feature layer with the configured name; other layer types with that
            // name are ignored.
            FeatureLayer pAssetLayer = mapView.Map
                .FindLayers(sAssetLayer)
                .OfType<FeatureLayer>()
                .FirstOrDefault();
            if (pAssetLayer == null)
            {
                return CreatePipeDefectFailure("Could not find the pipe layer.", suppressUiMessages);
            }

            // Any non-null `explicitTargets`, even an empty one, selects explicit mode, and
            // `useSelection` is then ignored. A plan with no targets gives `nTotal` 0 and fails at
            // the asset check below.
            bool hasExplicitTarget = explicitTargets != null;
            PipeDefectDrawTargetPlan explicitTargetPlan = null;
            int nAssetIDFld;
            string resolvedAssetIdFieldName;
            if (hasExplicitTarget)
            {
                if (string.IsNullOrWhiteSpace(explicitAssetIdField))
                {
                    return PipeDefectDrawResult.Failure("The explicit pipe target field is empty.");
                }

                // Only `InvalidOperationException` from building the plan or resolving the field
                // is turned into a failure result; other exceptions here propagate to the caller
                // because they occur before the main try block.
                try
                {
                    explicitTargetPlan = PipeDefectDrawTargetPlan.Create(explicitTargets);
                    ArcGisLayerFieldIdentity resolvedField = await QueuedTask.Run(() => ArcGisLayerFieldIdentityResolver.Resolve(pAssetLayer, explicitAssetIdField));
                    nAssetIDFld = resolvedField.Index;
                    resolvedAssetIdFieldName = resolvedField.Name;
                }
                catch (InvalidOperationException ex)
                {
                    return PipeDefectDrawResult.Failure(ex.Message);
                }
            }
            else
            {
                // The configured path returns -1 when the layer has no such field.
                nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
                if (nAssetIDFld < 0)
                {
                    return CreatePipeDefectFailure($"Could not find pipe ID field '{sField}'.", suppressUiMessages);
                }
                resolvedAssetIdFieldName = sField;
            }

            var pMap = mapView.Map;
            int nTotal = 0;
            int nSelectedAssets = 0;
            // In explicit mode `pAssetCursor` stays null; the cursor used there is opened later
            // inside the queued task, after the targets have been re-checked.
            RowCursor pAssetCursor = null;
            QueryFilter explicitTargetFilter = null;
            if (hasExplicitTarget)
            {
                // The same object-ID filter is used twice: once for verification and once for the
                // pass that writes defects.
                explicitTargetFilter = new QueryFilter { ObjectIDs = explicitTargetPlan.ObjectIds.ToList() };
                nTotal = explicitTargetPlan.Targets.Count;
                // `explicitSelection` only changes the reported scope and selected count, not
                // which pipes are processed.
                nSelectedAssets = explicitSelection ? nTotal : 0;
            }
            else if (useSelection)
            {
                // first try selection
                await QueuedTask.Run(async () =>
                {
                    var pSelection = pAssetLayer.GetSelection();
                    if (pSelection != null && pSelection.GetCount() > 0)
                    {
                        nTotal = (int)pSelection.GetCount();
                        nSelectedAssets = nTotal;
                        pAssetCursor = await LayerWrapper.Search(pSelection, true);
                    }
                });
            }

            // Reached when selection is disabled or empty; the count and cursor then cover every
            // pipe in the layer.
            if (!hasExplicitTarget && pAssetCursor == null)
            {
                long nMax = await LayerWrapper.GetCount(pAssetLayer);
                nTotal = (int)nMax;
                RowCursor pAssetRowCursor = await LayerWrapper.Search(pAssetLayer);
                pAssetCursor = pAssetRowCursor;
            }

            // An empty layer or selection fails here even though a cursor exists.
            if (nTotal < 1 || (!hasExplicitTarget && pAssetCursor == null))
            {
                return PipeDefectDrawResult.Failure("No pipe assets are available to draw inspection defects.");
            }

            var pInspDict = GetInspectionDictionary(pInspections);
            string sLayer = "Pipe Defects";
            // Scope reads "selectedPipes" whenever a selection count was recorded; explicit
            // targets without `explicitSelection` report "allPipes".
            var drawResult = new PipeDefectDrawResult
            {
                Scope = nSelectedAssets > 0 ? "selectedPipes" : "allPipes",
                AssetCount = nTotal,
                SelectedAssetCount = nSelectedAssets
            };
            try
            {
                int nCounter = 0;
                bool bResetDefectRender = false;
                bool bResetConnectionRender = false;
                bool bResetContinuousRender = false;
                int nMatchedAssets = 0;
                int nPointDefects = 0;
                int nContinuousDefects = 0;
                int nConnectionDefects = 0;
                // Every geodatabase and layer change below runs in this one queued task, and the
                // outer catch receives exceptions thrown inside it.
                await QueuedTask.Run(async () =>
                {

                    // The group layer is found by name, or created and moved to index 0 so the
                    // defects draw above other layers; an existing one is made visible.
                    GroupLayer grouplayer = pMap
                        .FindLayers("Pipe Inspections")
                        .OfType<GroupLayer>()
                        .FirstOrDefault();

                    if (grouplayer == null)
                    {
                        var groupCreateParams = new GroupLayerCreationParams { Name = "Pipe Inspections" };
                        grouplayer = LayerFactory.Instance.CreateLayer<GroupLayer>(groupCreateParams, pMap);
                        pMap.MoveLayer(grouplayer, 0);
                    }
                    else
                    {
                        grouplayer.SetVisibility(true);
                    }

                    // The geodatabase lives next to the project key: for a key K the folder is
                    // K.gdb.
                    string sGeoDBPath = ProjectService.GetInstance().GetProjectKey();
                    if (string.IsNullOrEmpty(sGeoDBPath))
                    {
                        drawResult.Message = "Project path is not available.";
                        return;
                    }

                    sGeoDBPath += ".gdb";

                    SpatialReference pipeSpatialReference = pAssetLayer.GetSpatialReference();
                    if (pipeSpatialReference is null)
                    {
                        drawResult.Message = "The pipe layer does not have a valid spatial reference.";
                        return;
                    }

                    string schemaError = string.Empty;
                    // Rebuilding is allowed for a full redraw, and the callback copies the
                    // detailed schema error into the result message.
                    if (!await CreatePipeDefectGroupGeodatabase(sGeoDBPath, pipeSpatialReference, pMap, true, message => schemaError = message))
                    {
                        drawResult.Message = "Pipe defect feature classes could not be created. " + schemaError;
                        return;
                    }

                    // The map layers are found by their display names "Continous", "Connections"
                    // and "Pipe Defects". A missing or broken one is recreated from its
                    // geodatabase class inside the group layer and flagged so that its renderer is
                    // applied after drawing.
                    FeatureLayer pLayerContinous = GetUsableFeatureLayer("Continous", pMap);

                    if (pLayerContinous == null)
                    {
                        bResetContinuousRender = true;
                        pLayerContinous = LayerFactory.Instance.CreateLayer(new System.Uri(sGeoDBPath + "\\DefectContinous"), grouplayer ?? (ILayerContainerEdit)pMap) as FeatureLayer;
                        pLayerContinous.SetName("Continous");
                    }
                    if (pLayerContinous == null)
                    {
                        drawResult.Message = "Could not create or find the continuous defect layer.";
                        return;
                    }

                    FeatureLayer pLayerConnection = GetUsableFeatureLayer("Connections", pMap);

                    if (pLayerConnection == null)
                    {
                        bResetConnectionRender = true;
                        pLayerConnection = LayerFactory.Instance.CreateLayer(new System.Uri(sGeoDBPath + "\\DefectConnection"), grouplayer ?? (ILayerContainerEdit)pMap) as FeatureLayer;
                        pLayerConnection.SetName("Connections");
                    }
                    if (pLayerConnection == null)
                    {
                        drawResult.Message = "Could not create or find the connection defect layer.";
                        return;
                    }


                    FeatureLayer pLayer = GetUsableFeatureLayer(sLayer, pMap);
                    if (pLayer == null)
                    {
                        bResetDefectRender = true;
                        pLayer = LayerFactory.Instance.CreateLayer(new System.Uri(sGeoDBPath + "\\DefectPoint"), grouplayer ?? (ILayerContainerEdit)pMap) as FeatureLayer;
                        pLayer.SetName(sLayer);
                    }
                    if (pLayer == null)
                    {
                        drawResult.Message = "Could not create or find the point defect layer.";
                        return;
                    }

                    // Runs after all three layers exist, because the clock fields are added
                    // through each layer's feature class.
                    if (!EnsurePipeDefectClockFields(pLayer, pLayerContinous, pLayerConnection))
                    {
                        drawResult.Message = "Could not add clock-position fields to the pipe defect layers.";
                        return;
                    }

                    FeatureClass pFeatureClassContinous = pLayerContinous.GetFeatureClass();
                    if (pFeatureClassContinous == null)
                    {
                        drawResult.Message = "Could not open the continuous defect feature class.";
                        return;
                    }

                    FeatureClass pFeatureClassConnection = pLayerConnection.GetFeatureClass();
                    if (pFeatureClassConnection == null)
                    {
                        drawResult.Message = "Could not open the connection defect feature class.";
                        return;
                    }

                    FeatureClass pFeatureClass = pLayer.GetFeatureClass();
                    if (pFeatureClass == null)
                    {
                        drawResult.Message = "Could not open the point defect feature class.";
                        return;
                    }

                    // In explicit mode the targets are re-read by object ID before anything is
                    // deleted. If the IDs or asset values no longer match the plan, the method
                    // stops with the data untouched.
                    RowCursor mutationAssetCursor = pAssetCursor;
                    if (hasExplicitTarget)
                    {
                        var resolvedTargets = new List<PipeDefectDrawTarget>();
                        int rowFieldIndex = -1;
                        using (RowCursor verificationCursor = pAssetLayer.Search(explicitTargetFilter))
                        {
                            while (verificationCursor.MoveNext())
                            {
                                using (Row row = verificationCursor.Current)
                                {
                                    // The field index is resolved once, against the first row's
                                    // own field list, and reused for the remaining rows.
                                    rowFieldIndex = rowFieldIndex >= 0 ? rowFieldIndex : ArcGisLayerFieldIdentityResolver.Resolve(row.GetFields(), resolvedAssetIdFieldName).Index;
                                    // A null asset value becomes an empty string, and values are
                                    // trimmed before being compared with the plan.
                                    string assetId = Convert.ToString(row[rowFieldIndex])?.Trim() ?? string.Empty;
                                    resolvedTargets.Add(new PipeDefectDrawTarget(row.GetObjectID(), assetId));
                                }
                            }
                        }

                        if (!explicitTargetPlan.Matches(resolvedTargets))
                        {
                            drawResult.Message = "The explicit pipe target changed or could not be resolved exactly.";
                            return;
                        }

                        // The row-level index replaces the layer-level one so
                        // `pFeature[nAssetIDFld]` below reads from the same field list the
                        // verification used; a fresh cursor is opened because the verification
                        // cursor is already exhausted.
                        nAssetIDFld = rowFieldIndex;
                        mutationAssetCursor = pAssetLayer.Search(explicitTargetFilter);
                    }

                    if (mutationAssetCursor == null)
                    {
                        drawResult.Message = "The pipe target could not be resolved.";
                        return;
                    }

                    // Disposes whichever cursor is used for writing, whether from the selection,
                    // the whole layer or the explicit filter.
                    using (mutationAssetCursor)
                    {
                        // clean-up all the features first
                        pFeatureClass.DeleteRows(new QueryFilter());
                        pFeatureClassContinous.DeleteRows(new QueryFilter());
                        pFeatureClassConnection.DeleteRows(new QueryFilter());

                        // One insert cursor and one reusable row buffer per class; each condition
                        // overwrites the buffer fields it sets and inserts it into its own class.
                        using (InsertCursor insertCursorContinous = pFeatureClassContinous.CreateInsertCursor())
                        using (RowBuffer rowBufferContinous = pFeatureClassContinous.CreateRowBuffer())
                        using (InsertCursor insertCursorConnection = pFeatureClassConnection.CreateInsertCursor())
                        using (RowBuffer rowBufferConnection = pFeatureClassConnection.CreateRowBuffer())
                        using (InsertCursor insertCursor = pFeatureClass.CreateInsertCursor())
                        using (RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer())
                        {
                            while (mutationAssetCursor.MoveNext())
                            {
                                // Progress is integer percent of pipes read, reported only when it
                                // rises. For example, with 200 pipes and `nCounter` 3, it is
                                // 100*3/200 = 1. `nCounter` only advances when status info is
                                // supplied.
                                if (pStatusInfo is not null && nTotal > 0)
                                {
                                    if (pStatusInfo.Worker.CancellationPending)
                                    {
                                        // Cancelling returns from the queued task after the
                                        // deletions above, without renderers, count checks or
                                        // success.
                                        pStatusInfo.WorkEventArgs.Cancel = true;
                                        drawResult.Message = "CCTV defect drawing was canceled.";
                                        return;
                                    }
                                    int percentComplete = (100 * nCounter / nTotal);
                                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                                    {
                                        pStatusInfo.HighestPercentageReached = percentComplete;
                                        pStatusInfo.Worker.ReportProgress(percentComplete);
                                    }
                                    nCounter++;
                                }

                                using (Feature pFeature = (Feature)mutationAssetCursor.Current)
                                {
                                    // Pipes with an empty ID value are skipped and do not count
                                    // toward the progress total in any other way.
                                    string sAssetId = StringHandling.DBObj2Str(pFeature[nAssetIDFld]);
                                    if (string.IsNullOrEmpty(sAssetId))
                                    {
                                        continue;
                                    }

                                    // A pipe counts as matched once its ID has inspections, even
                                    // if its geometry turns out empty below.
                                    if (!pInspDict.ContainsKey(sAssetId)) continue;
                                    nMatchedAssets++;

                                    // The pipe layer must hold polylines; any other shape fails
                                    // this cast and ends in the outer catch.
                                    var pPipePolyline = (ArcGIS.Core.Geometry.Polyline)pFeature.GetShape();
                                    if (pPipePolyline is null || pPipePolyline.IsEmpty)
                                    {
                                        continue;
                                    }

                                    var pPipeRef = new LineLengthReference(pPipePolyline);
                                    string sVideoPath = "";
                                    string sImagePath = "";
                                    // Media base folders are used only when the project asks for
                                    // full media paths; otherwise video and image names are
                                    // written as stored.
                                    if (pRegInfo.FullMediaPath)
                                    {
                                        sVideoPath = pRegInfo.VideoLocation;
                                        sImagePath = pRegInfo.ImageLocation;
                                    }
                                    foreach (var item in pInspDict[sAssetId])
                                    {
                                        if (!item.Active) continue;
                                        var pConditions = item.Conditions;
                                        if (pConditions == null || pConditions.Count < 1) continue;

                                        string sVideo = item.VideoName;
                                        if (!string.IsNullOrEmpty(sVideo) && !string.IsNullOrEmpty(sVideoPath))
                                        {
                                            sVideo = StringHandling.GetMediaFullPath(sVideoPath, sVideo);
                                        }
                                        // Upstream inspections measure from the far end, so point
                                        // and connection distances are mirrored on the pipe's
                                        // geometric length. For a 100-unit pipe, 30 becomes 70,
                                        // and 120 becomes −20, which is clamped to 0.
                                        bool isUpstream = item.IsUpstream();
                                        foreach (var pCondition in pConditions)
                                        {
                                            double rDistance = pCondition.Distance;
                                            if (isUpstream) rDistance = pPipePolyline.Length - rDistance;
                                            if (rDistance < 0) rDistance = 0;

                                            int nDefectType = 0;//0 point, 1 Continuous, 2 Connection
                                            double rDefectLength = 0;
                                            ArcGIS.Core.Geometry.Geometry pGeometry;
                                            if (string.IsNullOrEmpty(pCondition.Continuous))
                                            {
                                                if (Condition.IsConnection(pCondition.PACP_Code))
                                                {
                                                    // For upstream connections the clock hour is
                                                    // mirrored when below 12: 3 becomes 9, while 12 or
                                                    // more is left as is. A negative hour such as −1
                                                    // would give 13, which the next line caps at 12.
                                                    double rHour = pCondition.GetFromClock();
                                                    if (isUpstream && pCondition.GetFromClock() < 12)
                                                    {
                                                        rHour = 12 - rHour;
                                                        if (rHour > 12) rHour = 12;
                                                    }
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
                                                // Continuous codes pair a start and a finish. Any
                                                // code containing S in either case is a start and
                                                // produces nothing by itself. A finish code is
                                                // mapped to its start by turning f into s or F into
                                                // S, for example "F01" to "S01", and the start is
                                                // found by exact equality within the same
                                                // inspection. Codes with neither letter are skipped.
                                                string sContinues = pCondition.Continuous;
                                                int nSIndex = sContinues.ToUpper().IndexOf("S");
                                                if (nSIndex >= 0)
                                                {
                                                    continue;
                                                }
                                                // find the start of the continious defect
                                                if (sContinues.IndexOf("f") >= 0) sContinues = sContinues.Replace("f", "s");
                                                else if (sContinues.IndexOf("F") >= 0) sContinues = sContinues.Replace("F", "S");
                                                else continue;

                                                var pStartCondition = pConditions.FirstOrDefault(p => p.Continuous == sContinues);
                                                if (pStartCondition == null) continue;

                                                // Continuous extents are mirrored on the
                                                // inspection's surveyed length rather than the
                                                // geometric pipe length used for point defects. With
                                                // 50 surveyed, a start at 10 and a finish at 25
                                                // become 40 and 25, and the stored length is 15.0,
                                                // rounded to one decimal.
                                                double rDistance1 = pStartCondition.Distance;
                                                double rDistance2 = pCondition.Distance;
                                                if (isUpstream) rDistance1 = item.Length_Surveyed - rDistance1;
                                                if (isUpstream) rDistance2 = item.Length_Surveyed - rDistance2;
                                                if (rDistance1 < 0) rDistance1 = 0;
                                                if (rDistance2 < 0) rDistance2 = 0;
                                                rDefectLength = Math.Round(Math.Abs(rDistance2 - rDistance1), 1);
                                                pGeometry = pPipeRef.GetContinousDefect(rDistance1, rDistance2);
                                                nDefectType = 1;
                                            }

                                            if (pGeometry == null) continue;
                                            // Picks the row buffer for the defect type: 1
                                            // continuous, 2 connection, otherwise point.
                                            var pRowBuffer = nDefectType == 1 ? rowBufferContinous : nDefectType == 2 ? rowBufferConnection : rowBuffer;
                                            try
                                            {
                                                // If the shape cannot be assigned to the buffer, the
                                                // condition is skipped and is not counted, so the
                                                // count check below still balances.
                                                pRowBuffer["Shape"] = GISTools.DisableZAware(pGeometry);
                                            }
                                            catch
                                            {
                                                continue;
                                            }
                                            // AssetID comes from the pipe feature's own ID value,
                                            // which is also the dictionary key.
                                            pRowBuffer["AssetID"] = sAssetId;
                                            if (pRowBuffer.FindField("InspectionName") >= 0) pRowBuffer["InspectionName"] = sInspName;
                                            // Copies every public `Condition` property that has a
                                            // same-named field in the target class, except UID and
                                            // QCCheck, writing nulls as null. A value the field
                                            // rejects is skipped silently, leaving the other
                                            // fields of the row intact.
                                            foreach (var prop in pCondition.GetType().GetProperties())
                                            {
                                                try
                                                {
                                                    if (prop.Name == "UID") continue;
                                                    if (prop.Name == "QCCheck") continue;
                                                    if (pRowBuffer.FindField(prop.Name) < 0) continue;
                                                    if (prop.GetValue(pCondition) == null)
                                                        pRowBuffer[prop.Name] = null;
                                                    else
                                                        pRowBuffer[prop.Name] = prop.GetValue(pCondition);
                                                }
                                                catch
                                                {
                                                }
                                            }

                                            // Video paths longer than 255 characters are written
                                            // as empty. Once cleared, `sVideo` stays empty for the
                                            // remaining conditions of the same inspection.
                                            if (pRowBuffer.FindField("Video") >= 0)
                                            {
                                                if (!string.IsNullOrEmpty(sVideo) && sVideo.Length > 255) sVideo = "";
                                                pRowBuffer["Video"] = sVideo;
                                            }

                                            // With a base folder, this overwrites any raw Image
                                            // value copied above with the full media path; without
                                            // one, the copied value stands.
                                            string sImage = pCondition.Image;
                                            if (!string.IsNullOrEmpty(sImage) && !string.IsNullOrEmpty(sImagePath))
                                            {
                                                sImage = StringHandling.GetMediaFullPath(sImagePath, sImage);
                                                pRowBuffer["Image"] = sImage;
                                            }

                                            // Only continuous defects get a non-zero length, so
                                            // only they set this field.
                                            if (rDefectLength > 0 && pRowBuffer.FindField("Length") >= 0)
                                            {
                                                pRowBuffer["Length"] = rDefectLength;
                                            }

                                            if (nDefectType == 1)
                                            {
                                                insertCursorContinous.Insert(pRowBuffer);
                                                nContinuousDefects++;
                                            }
                                            else if (nDefectType == 2)
                                            {
                                                insertCursorConnection.Insert(pRowBuffer);
                                                nConnectionDefects++;
                                            }
                                            else
                                            {
                                                insertCursor.Insert(pRowBuffer);
                                                nPointDefects++;
                                            }
                                        }
                                    }
                                }
                            } // End of pipe assets

                            // All three cursors are flushed before the feature counts are read
                            // below.
                            insertCursor.Flush();
                            insertCursorContinous.Flush();
                            insertCursorConnection.Flush();
                        } // End of defect insert cursors
                    }

                    // Renderers are applied only to layers created in this run, so symbology on an
                    // existing layer is preserved; the point layer gets point symbols.
                    if (bResetDefectRender) ColorCodePipeDefect(pLayer, true);
                    if (bResetContinuousRender) ColorCodePipeDefect(pLayerContinous);
                    if (bResetConnectionRender) ColorCodeConnectionDefect(pLayerConnection);

                    // Because every class was emptied first, each stored count should equal its
                    // insert counter. A mismatch ends the run as a failure without selecting or
                    // redrawing, and on success the stored counts are reported.
                    int nActualPointDefects = (int)pFeatureClass.GetCount();
                    int nActualContinuousDefects = (int)pFeatureClassContinous.GetCount();
                    int nActualConnectionDefects = (int)pFeatureClassConnection.GetCount();
                    if (nActualPointDefects != nPointDefects
                        || nActualContinuousDefects != nContinuousDefects
                        || nActualConnectionDefects != nConnectionDefects)
                    {
                        drawResult.Message = "CCTV defect drawing feature-class counts do not match inserted defects. "
                            + $"Expected point/continuous/connection {nPointDefects}/{nContinuousDefects}/{nConnectionDefects} but found {nActualPointDefects}/{nActualContinuousDefects}/{nActualConnectionDefects}.";
                        return;
                    }

                    // The redraw is not awaited, so success is reported before the map finishes
                    // refreshing.
                    // The new defects are selected on request, so the user sees what was drawn.
                    if (selectNewFeatures)
                    {
                        pLayer.Select();
                        pLayerContinous.Select();
                        pLayerConnection.Select();
                    }
                    // Not awaited, as noted above; the queued task finishes while the map view
                    // redraws.
                    mapView.RedrawAsync(true); // Force redraw
                    drawResult.Success = true;
                    drawResult.Message = "CCTV defect drawing completed.";
                    drawResult.MatchedAssetCount = nMatchedAssets;
                    drawResult.PointDefectCount = nActualPointDefects;
                    drawResult.ContinuousDefectCount = nActualContinuousDefects;
                    drawResult.ConnectionDefectCount = nActualConnectionDefects;
                } // End of QueuedTask
                );
            }
            catch (Exception ex)
            {
                // Catches exceptions from the queued task, including the cast and field errors
                // noted above, and turns them into a failed result.
                drawResult.Success = false;
                drawResult.Message = ex.Message;
            }

            // At most one critical message is shown, covering failures recorded inside the queued
            // task and in the catch; `suppressUiMessages` silences it.
            if (!drawResult.Success && !suppressUiMessages && !string.IsNullOrWhiteSpace(drawResult.Message))
            {
                ServiceModule.ShowMsg(drawResult.Message, MessageCategory.Critical);
            }

            return drawResult;
        }

        /// <summary>
        /// Redraws the defects of a single pipe. Missing configuration, map, layer or field makes
        /// it return silently. It never rebuilds the geodatabase, deletes only rows whose AssetID
        /// equals `sPipeId` and re-inserts that pipe's conditions with the same rules as
        /// `CreatePipeDefectsAsync`. Exceptions are shown as a critical message, and no result is
        /// returned.
        /// </summary>
        public static async Task RefreshPipeDefectsForPipeAsync(
            string sInspName,
            string sPipeId,
            List<Inspection> pInspections)
        {
            if (string.IsNullOrWhiteSpace(sPipeId) || pInspections == null)
            {
                return;
            }

            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            string sAssetLayer = pRegInfo.GetPipeLayerMappingInfo().LayerName;
            string sField = pRegInfo.GetPipeLayerMappingInfo().IDField;
            if (string.IsNullOrEmpty(sAssetLayer) || string.IsNullOrEmpty(sField))
            {
                return;
            }

            var mapView = MapView.Active;
            if (mapView == null)
            {
                return;
            }

            var pMap = mapView.Map;
            if (pMap == null)
            {
                return;
            }

            FeatureLayer pAssetLayer = pMap
                .FindLayers(sAssetLayer)
                .OfType<FeatureLayer>()
                .FirstOrDefault();
            if (pAssetLayer == null)
            {
                return;
            }

            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
            if (nAssetIDFld < 0)
            {
                return;
            }

            // Unlike `GetInspectionDictionary`, inspections are matched to the pipe here ignoring
            // case.
            var pipeInspections = pInspections
                .Where(item => item != null && string.Equals(item.PipeID, sPipeId, StringComparison.OrdinalIgnoreCase))
                .ToList();
            // Doubles single quotes for the SQL string literals below: "P'1" becomes "P''1".
            string escapedPipeId = sPipeId.Replace("'", "''");

            try
            {
                bool bResetDefectRender = false;
                bool bResetConnectionRender = false;
                bool bResetContinuousRender = false;
                await QueuedTask.Run(async () =>
                {
                    GroupLayer grouplayer = pMap
                        .FindLayers("Pipe Inspections")
                        .OfType<GroupLayer>()
                        .FirstOrDefault();

                    if (grouplayer == null)
                    {
                        var groupCreateParams = new GroupLayerCreationParams { Name = "Pipe Inspections" };
                        grouplayer = LayerFactory.Instance.CreateLayer<GroupLayer>(groupCreateParams, pMap);
                        pMap.MoveLayer(grouplayer, 0);
                    }
                    else
                    {
                        grouplayer.SetVisibility(true);
                    }

                    string sGeoDBPath = ProjectService.GetInstance().GetProjectKey();
                    if (string.IsNullOrEmpty(sGeoDBPath)) return;

                    sGeoDBPath += ".gdb";

                    SpatialReference pipeSpatialReference = pAssetLayer.GetSpatialReference();
                    if (pipeSpatialReference is null) return;

                    // Rebuilding is disabled, so a spatial-reference mismatch stops the refresh
                    // without deleting any stored defects.
                    if (!await CreatePipeDefectGroupGeodatabase(sGeoDBPath, pipeSpatialReference, pMap, false)) return;

                    // Same layer lookup and recreation as the full draw, but each failure returns
                    // silently.
                    FeatureLayer pLayerContinous = GetUsableFeatureLayer("Continous", pMap);
                    if (pLayerContinous == null)
                    {
                        bResetContinuousRender = true;
                        pLayerContinous = LayerFactory.Instance.CreateLayer(new System.Uri(sGeoDBPath + "\\DefectContinous"), grouplayer ?? (ILayerContainerEdit)pMap) as FeatureLayer;
                        pLayerContinous.SetName("Continous");
                    }
                    if (pLayerContinous == null) return;

                    FeatureLayer pLayerConnection = GetUsableFeatureLayer("Connections", pMap);
                    if (pLayerConnection == null)
                    {
                        bResetConnectionRender = true;
                        pLayerConnection = LayerFactory.Instance.CreateLayer(new System.Uri(sGeoDBPath + "\\DefectConnection"), grouplayer ?? (ILayerContainerEdit)pMap) as FeatureLayer;
                        pLayerConnection.SetName("Connections");
                    }
                    if (pLayerConnection == null) return;

                    FeatureLayer pLayer = GetUsableFeatureLayer("Pipe Defects", pMap);
                    if (pLayer == null)
                    {
                        bResetDefectRender = true;
                        pLayer = LayerFactory.Instance.CreateLayer(new System.Uri(sGeoDBPath + "\\DefectPoint"), grouplayer ?? (ILayerContainerEdit)pMap) as FeatureLayer;
                        pLayer.SetName("Pipe Defects");
                    }
                    if (pLayer == null) return;

                    // Thrown rather than returned so the outer catch shows the reason to the user.
                    if (!EnsurePipeDefectClockFields(pLayer, pLayerContinous, pLayerConnection))
                    {
                        throw new InvalidOperationException("Could not add clock-position fields to the pipe defect layers.");
                    }

                    FeatureClass pFeatureClassContinous = pLayerContinous.GetFeatureClass();
                    if (pFeatureClassContinous == null) return;

                    FeatureClass pFeatureClassConnection = pLayerConnection.GetFeatureClass();
                    if (pFeatureClassConnection == null) return;

                    FeatureClass pFeatureClass = pLayer.GetFeatureClass();
                    if (pFeatureClass == null) return;

                    // Removes this pipe's rows from all three classes before reinserting, so
                    // repeated refreshes do not duplicate defects.
                    var deleteFilter = new QueryFilter
                    {
                        WhereClause = $"AssetID = '{escapedPipeId}'"
                    };

                    pFeatureClass.DeleteRows(deleteFilter);
                    pFeatureClassContinous.DeleteRows(deleteFilter);
                    pFeatureClassConnection.DeleteRows(deleteFilter);

                    // With no inspections for the pipe, the refresh only clears its defects, then
                    // applies renderers to any new layers and redraws.
                    if (pipeInspections.Count < 1)
                    {
                        if (bResetDefectRender) ColorCodePipeDefect(pLayer, true);
                        if (bResetContinuousRender) ColorCodePipeDefect(pLayerContinous);
                        if (bResetConnectionRender) ColorCodeConnectionDefect(pLayerConnection);
                        mapView.RedrawAsync(true);
                        return;
                    }

                    // Looks up the pipe with a string literal on the configured ID field and uses
                    // only the first matching feature; no match leaves the pipe's defects deleted.
                    RowCursor pRowCursor = await LayerWrapper.Search(pAssetLayer, $"{sField}='{escapedPipeId}'", "");
                    if (pRowCursor == null || !pRowCursor.MoveNext())
                    {
                        return;
                    }

                    Feature pFeature = (Feature)pRowCursor.Current;
                    // As in the full draw, the pipe shape must be a polyline for this cast.
                    var pPipePolyline = (ArcGIS.Core.Geometry.Polyline)pFeature.GetShape();
                    if (pPipePolyline is null || pPipePolyline.IsEmpty) return;

                    var pPipeRef = new LineLengthReference(pPipePolyline);
                    string sVideoPath = "";
                    string sImagePath = "";
                    if (pRegInfo.FullMediaPath)
                    {
                        sVideoPath = pRegInfo.VideoLocation;
                        sImagePath = pRegInfo.ImageLocation;
                    }

                    InsertCursor insertCursorContinous = pFeatureClassContinous.CreateInsertCursor();
                    RowBuffer rowBufferContinous = pFeatureClassContinous.CreateRowBuffer();
                    InsertCursor insertCursorConnection = pFeatureClassConnection.CreateInsertCursor();
                    RowBuffer rowBufferConnection = pFeatureClassConnection.CreateRowBuffer();

                    using (InsertCursor insertCursor = pFeatureClass.CreateInsertCursor())
                    using (RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer())
                    {

                        // The inspections were filtered by pipe ID above, so every active one with
                        // conditions is drawn on this pipe.
                        foreach (var item in pipeInspections)
                        {
                            if (item == null || !item.Active) continue;
                            var pConditions = item.Conditions;
                            if (pConditions == null || pConditions.Count < 1) continue;

                            string sVideo = item.VideoName;
                            if (!string.IsNullOrEmpty(sVideo) && !string.IsNullOrEmpty(sVideoPath))
                            {
                                sVideo = StringHandling.GetMediaFullPath(sVideoPath, sVideo);
                            }
                            bool isUpstream = item.IsUpstream();
                            foreach (var pCondition in pConditions)
                            {
                                // Upstream mirroring and clamping match the full draw: the pipe's
                                // geometric length for point and connection defects.
                                double rDistance = pCondition.Distance;
                                if (isUpstream) rDistance = pPipePolyline.Length - rDistance;
                                if (rDistance < 0) rDistance = 0;

                                int nDefectType = 0;//0 point, 1 Continuous, 2 Connection
                                double rDefectLength = 0;
                                ArcGIS.Core.Geometry.Geometry pGeometry;
                                if (string.IsNullOrEmpty(pCondition.Continuous))
                                {
                                    if (Condition.IsConnection(pCondition.PACP_Code))
                                    {
                                        // Same clock mirroring as the full draw: hours below 12
                                        // become 12 minus the hour, capped at 12.
                                        double rHour = pCondition.GetFromClock();
                                        if (isUpstream && pCondition.GetFromClock() < 12)
                                        {
                                            rHour = 12 - rHour;
                                            if (rHour > 12) rHour = 12;
                                        }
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
                                    // Same start/finish pairing as the full draw: start codes are
                                    // skipped and each finish code is drawn from its matching
                                    // start.
                                    string sContinues = pCondition.Continuous;
                                    int nSIndex = sContinues.ToUpper().IndexOf("S");
                                    if (nSIndex >= 0)
                                    {
                                        continue;
                                    }
                                    // find the start of the continious defect
                                    if (sContinues.IndexOf("f") >= 0) sContinues = sContinues.Replace("f", "s");
                                    else if (sContinues.IndexOf("F") >= 0) sContinues = sContinues.Replace("F", "S");
                                    else continue;

                                    var pStartCondition = pConditions.FirstOrDefault(p => p.Continuous == sContinues);
                                    if (pStartCondition == null) continue;

                                    // Continuous extents again use the surveyed length for
                                    // upstream mirroring.
                                    double rDistance1 = pStartCondition.Distance;
                                    double rDistance2 = pCondition.Distance;
                                    if (isUpstream) rDistance1 = item.Length_Surveyed - rDistance1;
                                    if (isUpstream) rDistance2 = item.Length_Surveyed - rDistance2;
                                    if (rDistance1 < 0) rDistance1 = 0;
                                    if (rDistance2 < 0) rDistance2 = 0;
                                    rDefectLength = Math.Round(Math.Abs(rDistance2 - rDistance1), 1);
                                    pGeometry = pPipeRef.GetContinousDefect(rDistance1, rDistance2);
                                    nDefectType = 1;
                                }

                                if (pGeometry == null) continue;
                                var pRowBuffer = nDefectType switch
                                {
                                    1 => rowBufferContinous,
                                    2 => rowBufferConnection,
                                    _ => rowBuffer
                                };
                                try
                                {
                                    pRowBuffer["Shape"] = GISTools.DisableZAware(pGeometry);
                                }
                                catch
                                {
                                    continue;
                                }
                                // The refresh writes the requested pipe ID, not the feature's
                                // stored value, so the AssetID matches the delete filter used
                                // above.
                                pRowBuffer["AssetID"] = sPipeId;
                                if (pRowBuffer.FindField("InspectionName") >= 0) pRowBuffer["InspectionName"] = sInspName;
                                foreach (var prop in pCondition.GetType().GetProperties())
                                {
                                    try
                                    {
                                        if (prop.Name == "UID") continue;
                                        if (prop.Name == "QCCheck") continue;
                                        if (pRowBuffer.FindField(prop.Name) < 0) continue;
                                        if (prop.GetValue(pCondition) == null)
                                            pRowBuffer[prop.Name] = null;
                                        else
                                            pRowBuffer[prop.Name] = prop.GetValue(pCondition);
                                    }
                                    catch
                                    {
                                    }
                                }

                                if (pRowBuffer.FindField("Video") >= 0)
                                {
                                    if (!string.IsNullOrEmpty(sVideo) && sVideo.Length > 255) sVideo = "";
                                    pRowBuffer["Video"] = sVideo;
                                }

                                string sImage = pCondition.Image;
                                if (!string.IsNullOrEmpty(sImage) && !string.IsNullOrEmpty(sImagePath))
                                {
                                    sImage = StringHandling.GetMediaFullPath(sImagePath, sImage);
                                    pRowBuffer["Image"] = sImage;
                                }

                                if (rDefectLength > 0 && pRowBuffer.FindField("Length") >= 0)
                                {
                                    pRowBuffer["Length"] = rDefectLength;
                                }

                                // Nothing is counted here; unlike the full draw, the refresh
                                // performs no count check after inserting.
                                if (nDefectType == 1) insertCursorContinous.Insert(pRowBuffer);
                                else if (nDefectType == 2) insertCursorConnection.Insert(pRowBuffer);
                                else insertCursor.Insert(pRowBuffer);
                            }
                        }

                        insertCursor.Flush();
                        insertCursorContinous.Flush();
                        insertCursorConnection.Flush();
                    }

                    if (bResetDefectRender) ColorCodePipeDefect(pLayer, true);
                    if (bResetContinuousRender) ColorCodePipeDefect(pLayerContinous);
                    if (bResetConnectionRender) ColorCodeConnectionDefect(pLayerConnection);
                    mapView.RedrawAsync(true);
                }
                );
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Critical);
            }
        }

        /// <summary>
        /// Color-code the pipe defects by score
        /// </summary>
        /// <param name="flyr"></param>
        /// <param name="bIsPoint"></param>
        private static void ColorCodePipeDefect(FeatureLayer flyr, bool bIsPoint = false)
        {
            // Applies a unique-value renderer keyed on the Score field. Values "1" to "5" each get
            // a palette colour, and every other value gets the score-0 palette symbol. Points use
            // size-8 markers, lines use width-2 strokes, and any failure leaves the layer's
            // current renderer in place.
            try
            {
                var vClassBreaks = new List<CIMUniqueValueClass>();
                // Labels and match values are the text form of the score, for example "3", so
                // field values must render as that exact text.
                for (int i = 1; i <= 5; i++)
                {
                    DefectScorePaletteDefaults.GetRgb(i, out byte r, out byte g, out byte b);
                    // Alpha 100 is fully opaque in the ArcGIS colour model.
                    CIMColor cimFillColor = ColorFactory.Instance.CreateRGBColor(r, g, b, 100);
                    var vClassBreak =
                        new CIMUniqueValueClass
                        {
                            Editable = true,
                            Label = i.ToString(),
                            Patch = PatchShape.Default,
                            Symbol = bIsPoint ? MappingTool.GetDefaultPointSymbolRef(cimFillColor, rSize: 8) : MappingTool.GetDefaultLineSymbolRef(cimFillColor, 2.0),
                            Visible = true,
                            Values = new[] { new CIMUniqueValue { FieldValues = new[] { i.ToString() } } }
                        };
                    vClassBreaks.Add(vClassBreak);
                }

                var cimUniqueValueGroup = new CIMUniqueValueGroup { Classes = vClassBreaks.ToArray() };
                var vGroups = new List<CIMUniqueValueGroup> { cimUniqueValueGroup};
                var cimUniqueValueRenderer = new CIMUniqueValueRenderer
                {
                    UseDefaultSymbol = true,
                    DefaultLabel = "all other values",
                    DefaultSymbol = GetDefaultDefectScoreSymbolRef(0, bIsPoint),
                    Groups = vGroups.ToArray(),
                    Fields = new[] { "Score" }
                };
                flyr.SetRenderer(cimUniqueValueRenderer);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the symbol for one score from the palette; score 0 is used for the "all other
        /// values" class.
        /// </summary>
        private static CIMSymbolReference GetDefaultDefectScoreSymbolRef(int score, bool isPoint)
        {
            DefectScorePaletteDefaults.GetRgb(score, out byte r, out byte g, out byte b);
            CIMColor cimFillColor = ColorFactory.Instance.CreateRGBColor(r, g, b, 100);
            return isPoint
                ? MappingTool.GetDefaultPointSymbolRef(cimFillColor, rSize: 8)
                : MappingTool.GetDefaultLineSymbolRef(cimFillColor, 2.0);
        }

        /// <summary>
        /// Applies a unique-value renderer keyed on the Code field. The six listed codes are drawn
        /// green as "Active" and the twelve listed codes red as "Defective/Inactive". Any other
        /// value falls back to the green default line, and any failure leaves the current renderer
        /// unchanged.
        /// </summary>
        private static void ColorCodeConnectionDefect(FeatureLayer flyr)
        {
            try
            {
                var activevalues = new[] { "TF", "TFA", "TR", "TRA", "TS", "TSA" }
                    .Select(code => new CIMUniqueValue { FieldValues = new[] { code } })
                    .ToList();
                var activeclass = new CIMUniqueValueClass
                {
                    Label = "Active",
                    Symbol = MappingTool.GetDefaultLineSymbolRef(ColorFactory.Instance.GreenRGB, 2.0),
                    Values = activevalues.ToArray(),
                    Visible = true,
                    Editable = true
                };

                var inactivevalues = new[]
                    {
                        "TFB", "TFC", "TFD", "TFI",
                        "TRB", "TRC", "TRD", "TRI",
                        "TSB", "TSC", "TSD", "TSI"
                    }
                    .Select(code => new CIMUniqueValue { FieldValues = new[] { code } })
                    .ToList();
                var inactiveclass = new CIMUniqueValueClass
                {
                    Label = "Defective/Inactive",
                    Symbol = MappingTool.GetDefaultLineSymbolRef(ColorFactory.Instance.RedRGB, 2.0),
                    Values = inactivevalues.ToArray(),
                    Visible = true,
                    Editable = true
                };

                var uniqueValueRenderer = new CIMUniqueValueRenderer
                {
                    Fields = new[] { "Code" },
                    UseDefaultSymbol = true,
                    DefaultLabel = "all other values",
                    DefaultSymbol = MappingTool.GetDefaultLineSymbolRef(ColorFactory.Instance.GreenRGB, 2.0),
                    Groups = new[]
                    {
                        new CIMUniqueValueGroup
                        {
                            Classes = new[] { activeclass, inactiveclass }
                        }
                    }
                };
                flyr.SetRenderer(uniqueValueRenderer);
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
