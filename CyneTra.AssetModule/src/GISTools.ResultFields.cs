/*
 * Builds the ArcGIS file-geodatabase schema that analysis results are exported into, and deletes
 * single feature classes from it. CreateExportGeodatabase opens or creates the geodatabase at a
 * folder path, queues one feature class for each requested result kind on a SchemaBuilder, and
 * applies them all with a single Build at the end. The field lists come from helper methods that
 * either hard-code column names or reflect over the public properties of a result class and map
 * each CLR type to a geodatabase field type. Class names and geometry follow the active asset type
 * in the shared AssetService registry, with an empty or "Conduit" name treated as "Pipe". Both
 * public async methods run their geodatabase work inside QueuedTask.Run, which the ArcGIS Pro SDK
 * requires for ArcGIS.Core data and DDL calls.
 */
using CyneTra.Core;
using CyneTra.Core.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.Core.Info;
using System.Diagnostics;
using CyneTra.Core.Survey;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using CyneTra.Application;
using CyneTra.Core.Rehab;
using System.Reflection;
using CyneTra.Core.Risk;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// Builds a likelihood- or consequence-of-failure class name as asset type plus "LOF" or
        /// "COF", with an optional suffix taken from sName. For example ("Conduit", true, "Run
        /// 2-b") maps the type to "Pipe", turns the space and hyphen into underscores to get
        /// "Run_2_b", and returns "PipeCOF_Run_2_b". CreateExportGeodatabase names its LOF and COF
        /// classes through this method.
        /// </summary>
        public static string GetLOFCOFFeatureClassName(string sAssetType, bool bIsCOF, string sName)
        {
            // An empty type and "Conduit" both fall back to "Pipe", the same rule
            // CreateExportGeodatabase applies to the active asset type name.
            if (string.IsNullOrEmpty(sAssetType) || sAssetType == "Conduit") sAssetType = "Pipe";
            string sFCName = sAssetType + (bIsCOF ? "COF" : "LOF");;
            if (string.IsNullOrEmpty(sName))
                return sFCName;
            else
            {
                // Every character that is not a letter or digit becomes an underscore, and leading
                // or trailing underscores are then trimmed. Interior runs are kept, so "a  b"
                // gives "a__b", while "--" trims to empty and the bare "PipeLOF" style name is
                // returned.
                string s = new string(sName.Select(p => char.IsLetterOrDigit(p) ? p : '_').ToArray()).Trim('_');
                if (string.IsNullOrEmpty(s))
                    return sFCName;
                else return sFCName + "_" + s;
            }
        }

        /// <summary>
        /// Derives the PipeLCCA schema by reflection over the public properties of a new
        /// LCCARehabPlan, so a property added to that class becomes a column. UID and LifeCycleCost
        /// are left out, and names that ContainsField reports as already present are skipped. float
        /// and double map to Double and string to String; every other property type, bool and
        /// DateTime included, becomes Integer.
        /// </summary>
        private static List<FieldDescription> GetLCCAFields()
        {
            List<FieldDescription> fields = new List<FieldDescription>();
            // An instance is created only to reach its type; GetType on a new object gives the
            // same PropertyInfo list as typeof(LCCARehabPlan).
            PropertyInfo[] properties = new LCCARehabPlan().GetType().GetProperties();
            if (fields != null)
            {
                foreach (PropertyInfo p in properties)
                {
                    if (p.Name == "UID" ||
                        p.Name == "LifeCycleCost")
                    {
                        continue;
                    }

                    // Keeps each field name at most once in the returned list.
                    if (ContainsField(fields, p.Name))
                    {
                        continue;
                    }

                    if (p.PropertyType == typeof(float) || p.PropertyType == typeof(double))
                    {
                        fields.Add(new FieldDescription(p.Name, FieldType.Double));
                    }
                    else if (p.PropertyType == typeof(string))
                    {
                        fields.Add(new FieldDescription(p.Name, FieldType.String));
                    }
                    else
                    {
                        fields.Add(new FieldDescription(p.Name, FieldType.Integer));
                    }
                }
            }
            return fields;
        }

        /// <summary>
        /// Applies the GetLCCAFields scheme to RehabPlan, feeding the PipeRehab class. Here UID and
        /// AssetType are the excluded names, and any property that is not float, double or string
        /// is stored as Integer.
        /// </summary>
        private static List<FieldDescription> GetRehabFields()
        {
            List<FieldDescription> fields = new List<FieldDescription>();
            PropertyInfo[] properties = new RehabPlan().GetType().GetProperties();
            if (fields != null)
            {
                foreach (PropertyInfo p in properties)
                {
                    if (p.Name == "UID" ||
                        p.Name == "AssetType")
                    {
                        continue;
                    }

                    if (ContainsField(fields, p.Name))
                    {
                        continue;
                    }

                    if (p.PropertyType == typeof(float) || p.PropertyType == typeof(double))
                    {
                        fields.Add(new FieldDescription(p.Name, FieldType.Double));
                    }
                    else if (p.PropertyType == typeof(string))
                    {
                        fields.Add(new FieldDescription(p.Name, FieldType.String));
                    }
                    else
                    {
                        fields.Add(new FieldDescription(p.Name, FieldType.Integer));
                    }
                }
            }
            return fields;
        }

        /// <summary>
        /// Schema for node (manhole) inspection export. Fifteen fixed score, cost and
        /// surveyed-length columns come first, then ManholeInspection properties are appended by
        /// reflection. A property is appended only if it is not UID, InspectionID or Shape, does
        /// not repeat a fixed name, and has an entry in the field display list; that entry's
        /// caption becomes the column alias.
        /// </summary>
        private static List<FieldDescription> GetManholeInspectionFields()
        {
            List<FieldDescription> fields = new List<FieldDescription>();

            fields.Add(new FieldDescription("AssetId", FieldType.String));
            fields.Add(new FieldDescription("InspectionID", FieldType.String));
            fields.Add(new FieldDescription("PeakScore", FieldType.Double));
            fields.Add(new FieldDescription("QuickScore", FieldType.String));
            fields.Add(new FieldDescription("TotalScore", FieldType.Double));
            fields.Add(new FieldDescription("MeanScore", FieldType.Double));
            fields.Add(new FieldDescription("StructuralPeakScore", FieldType.Double));
            fields.Add(new FieldDescription("StructuralQuickScore", FieldType.String));
            fields.Add(new FieldDescription("StructuralTotalScore", FieldType.Double));
            fields.Add(new FieldDescription("StructuralMeanScore", FieldType.Double));
            fields.Add(new FieldDescription("OMPeakScore", FieldType.Double));
            fields.Add(new FieldDescription("OMQuickScore", FieldType.String));
            fields.Add(new FieldDescription("OMTotalScore", FieldType.Double));
            fields.Add(new FieldDescription("TotalCost", FieldType.Double));
            fields.Add(new FieldDescription("Length_Surveyed", FieldType.Double));

            ManholeInspection inspection = new ManholeInspection();
            var properties = inspection.GetType().GetProperties();
            List<FieldDisplayInfo> fldInfos = null;
            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            // Uses the display list configured in the registry when one is set, otherwise the
            // class defaults, so the exported columns follow the configured fields.
            if (assetRegInfo.ManholeInspFldInfos == null)
                fldInfos = ManholeInspection.GetDefaultFieldInfos();
            else fldInfos = assetRegInfo.ManholeInspFldInfos;
            foreach (PropertyInfo prop in properties)
            {
                if (prop.Name == "UID" || prop.Name == "InspectionID" || prop.Name == "Shape")
                    continue;
                // Skips properties whose names match the fixed columns above, such as AssetId or
                // TotalScore, so each appears once with the fixed type.
                if (fields.Any(p => p.Name == prop.Name))
                    continue;
                var fd = fldInfos.FirstOrDefault(p => p.Name == prop.Name);
                // A property with no display entry is not exported at all; this is how the
                // configured list narrows the schema.
                if (fd == null) continue;
                // Only string, int, long, float, double and bool are mapped; any other property
                // type leaves this null and is dropped at the null check. bool is stored as
                // SmallInteger.
                FieldDescription fieldDescription = null;
                if (prop.PropertyType == typeof(string))
                {
                    fieldDescription = new FieldDescription(prop.Name, FieldType.String);
                }
                else if (prop.PropertyType == typeof(int) || prop.PropertyType == typeof(long))
                {
                    fieldDescription = new FieldDescription(prop.Name, FieldType.Integer);
                }
                else if (prop.PropertyType == typeof(float) || prop.PropertyType == typeof(double))
                {
                    fieldDescription = new FieldDescription(prop.Name, FieldType.Double);
                }
                else if (prop.PropertyType == typeof(bool))
                {
                    fieldDescription = new FieldDescription(prop.Name, FieldType.SmallInteger);
                }
                if (fieldDescription == null) continue;
                // The caption from the display entry becomes the alias shown for the column, while
                // the field name stays the property name.
                fieldDescription.AliasName = fd.Caption;
                fields.Add(fieldDescription);
            }
            return fields;
        }

        /// <summary>
        /// Pipe (link) counterpart of GetManholeInspectionFields with the same fixed columns and
        /// filtering, driven by Inspection and PipeInspFldInfos. It also maps DateTime properties,
        /// which the manhole version drops.
        /// </summary>
        private static List<FieldDescription> GetPipeInspectionFields()
        {
            List<FieldDescription> fields = new List<FieldDescription>();

            fields.Add(new FieldDescription("AssetId", FieldType.String));
            fields.Add(new FieldDescription("InspectionID", FieldType.String));
            fields.Add(new FieldDescription("PeakScore", FieldType.Double));
            fields.Add(new FieldDescription("QuickScore", FieldType.String));
            fields.Add(new FieldDescription("TotalScore", FieldType.Double));
            fields.Add(new FieldDescription("MeanScore", FieldType.Double));
            fields.Add(new FieldDescription("StructuralPeakScore", FieldType.Double));
            fields.Add(new FieldDescription("StructuralQuickScore", FieldType.String));
            fields.Add(new FieldDescription("StructuralTotalScore", FieldType.Double));
            fields.Add(new FieldDescription("StructuralMeanScore", FieldType.Double));
            fields.Add(new FieldDescription("OMPeakScore", FieldType.Double));
            fields.Add(new FieldDescription("OMQuickScore", FieldType.String));
            fields.Add(new FieldDescription("OMTotalScore", FieldType.Double));
            fields.Add(new FieldDescription("TotalCost", FieldType.Double));
            fields.Add(new FieldDescription("Length_Surveyed", FieldType.Double));

            Inspection inspection = new Inspection();
            var properties = inspection.GetType().GetProperties();
            List<FieldDisplayInfo> fldInfos = null;
            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            // A null PipeInspFldInfos falls back to Inspection's defaults, so the schema never
            // depends on the registry having been configured.
            if (assetRegInfo.PipeInspFldInfos == null)
                fldInfos = Inspection.GetDefaultFieldInfos();
            else fldInfos = assetRegInfo.PipeInspFldInfos;
            foreach (PropertyInfo prop in properties)
            {
                if (prop.Name == "UID" || prop.Name == "InspectionID" || prop.Name == "Shape")
                    continue;
                if (fields.Any(p => p.Name == prop.Name))
                    continue;
                var fd = fldInfos.FirstOrDefault(p => p.Name == prop.Name);
                if (fd == null) continue;
                FieldDescription fieldDescription = null;
                if (prop.PropertyType == typeof(string))
                {
                    fieldDescription = new FieldDescription(prop.Name, FieldType.String);
                }
                else if (prop.PropertyType == typeof(int) || prop.PropertyType == typeof(long))
                {
                    fieldDescription = new FieldDescription(prop.Name, FieldType.Integer);
                }
                else if (prop.PropertyType == typeof(float) || prop.PropertyType == typeof(double))
                {
                    fieldDescription = new FieldDescription(prop.Name, FieldType.Double);
                }
                else if (prop.PropertyType == typeof(bool))
                {
                    fieldDescription = new FieldDescription(prop.Name, FieldType.SmallInteger);
                }
                else if (prop.PropertyType == typeof(DateTime))
                {
                    // The DateTime property named "Time" becomes a String column; every other
                    // DateTime property becomes a Date column.
                    if (prop.Name == "Time")
                        fieldDescription = new FieldDescription(prop.Name, FieldType.String);
                    else fieldDescription = new FieldDescription(prop.Name, FieldType.Date);
                }
                // Types outside the mapped set still leave this null and the property is skipped.
                if (fieldDescription == null) continue;
                fieldDescription.AliasName = fd.Caption;
                fields.Add(fieldDescription);
            }
            return fields;
        }

        /// <summary>
        /// Applies the GetRehabFields scheme to RULResult for the "&lt;type&gt;RUL" class: UID and
        /// AssetType skipped, float and double to Double, string to String, all else Integer.
        /// </summary>
        private static List<FieldDescription> GetRULFields()
        {
            List<FieldDescription> fields = new List<FieldDescription>();
            PropertyInfo[] properties = new RULResult().GetType().GetProperties();
            if (fields != null)
            {
                foreach (PropertyInfo p in properties)
                {
                    if (p.Name == "UID" ||
                        p.Name == "AssetType")
                    {
                        continue;
                    }

                    if (ContainsField(fields, p.Name))
                    {
                        continue;
                    }

                    if (p.PropertyType == typeof(float) || p.PropertyType == typeof(double))
                    {
                        fields.Add(new FieldDescription(p.Name, FieldType.Double));
                    }
                    else if (p.PropertyType == typeof(string))
                    {
                        fields.Add(new FieldDescription(p.Name, FieldType.String));
                    }
                    else
                    {
                        fields.Add(new FieldDescription(p.Name, FieldType.Integer));
                    }
                }
            }
            return fields;
        }

        /// <summary>
        /// Deletes one feature class from a file geodatabase and reports success. A missing
        /// geodatabase folder or a missing class both count as success, since there is nothing to
        /// delete. False comes back only when the schema build fails or an exception is thrown,
        /// whose message is written to debug output.
        /// </summary>
        public static async Task<bool> DeleteFeatureClassAsync(string sGeoDBPath, string featureClassName)
        {
            // Returns before any geodatabase work is queued when the folder is absent.
            if (!Directory.Exists(sGeoDBPath))
                return true;
            // The open, lookup, delete and Build all run on the Pro worker thread through
            // QueuedTask.Run.
            return await QueuedTask.Run(() =>
            {
                try
                {
                    var geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath)));
                    // FeatureClassExists turns a failed lookup into false, so the GetDefinition
                    // call that follows is reached only for a name that resolved.
                    if (!FeatureClassExists(geodatabase, featureClassName)) return true; // FC doesn't exist yet
                    using (var fcDefinition = geodatabase.GetDefinition<FeatureClassDefinition>(featureClassName))
                    {
                        if (fcDefinition == null) return true; // FC doesn't exist yet

                        // SchemaBuilder only records the delete here; Build applies it, and a
                        // false result from Build is returned as is.
                        SchemaBuilder schemaBuilder = new SchemaBuilder(geodatabase);
                        var fcDescription = new FeatureClassDescription(fcDefinition);
                        schemaBuilder.Delete(fcDescription);
                        bool bSucceed = schemaBuilder.Build();
                        if (!bSucceed)
                        {
                            return false;
                        }
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // Errors go to debug output only and are not shown to the user; the caller
                    // sees only false.
                    Debug.WriteLine($"Error: {ex.Message}");
                    return false;
                }
            });
        }
        /// <summary>
        /// Any exception from the definition lookup is taken as the class being absent, so callers
        /// get a plain bool without handling the lookup error.
        /// </summary>
        private static bool FeatureClassExists(Geodatabase geodatabase, string featureClassName)
        {
            try
            {
                using (var fcDef = geodatabase.GetDefinition<FeatureClassDefinition>(featureClassName))
                {
                    return fcDef != null;
                }
            }
            catch { return false; }
        }
        /// <summary>
        /// Creates or extends the export geodatabase with one feature class per flag set. Each
        /// class is only queued on the SchemaBuilder, and nothing is written until the single Build
        /// at the end. Returns false when the geodatabase cannot be opened or created, or when
        /// Build fails on a geodatabase this call created.
        /// </summary>
        public static async Task<bool> CreateExportGeodatabase(string sGeoDBPath, ArcGIS.Core.Geometry.SpatialReference pSpatialRef,
            bool bFailurePredict, bool bRisk, bool bLCCA, bool bRehab, bool bInspection, bool bRUL,
            bool bDigitalTwin, RiskInfo pRiskInfo = null, bool bRemoveRiskFields = false,
            string sDataName = "", bool bLOF = false, bool bCOF = false)
        {
            return await QueuedTask.Run(() =>
            {
                // Records that the geodatabase existed before this call; it is read only when
                // deciding whether a failed Build is reported.
                bool bDeleteIfExist = false;
                Geodatabase geodatabase = null;
                try
                {
                    // An existing folder is opened as is; otherwise a new file geodatabase is
                    // created at the path. An error in either case is shown to the user and ends
                    // the call with false before any schema work.
                    if (Directory.Exists(sGeoDBPath))
                    {
                        geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath)));
                        bDeleteIfExist = true;
                    }
                    else
                    {
                        FileGeodatabaseConnectionPath gdbPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                        geodatabase = SchemaBuilder.CreateGeodatabase(gdbPath);
                    }
                }
                catch (Exception ex)
                {
                    ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                    return false;
                }
                // One builder collects every Create below, so all of them are applied together by
                // the final Build.
                SchemaBuilder schemaBuilder = new SchemaBuilder(geodatabase);

                // Failure prediction is always a polyline class named PipeFailurePrediction,
                // whatever the active asset type.
                if (bFailurePredict)
                {
                    var fdDescription = new FeatureClassDescription(
                        "PipeFailurePrediction",
                        GetFailurePredictFields(),
                        new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                    var token = schemaBuilder.Create(fdDescription);
                }
                if (bRisk)
                {
                    // The risk class name and geometry follow the active asset type: node types
                    // get points, others polylines, and the name is the type name plus "Risk", so
                    // an active "Conduit" type yields "PipeRisk".
                    var assetType = AssetService.GetInstance().AssetRegInfo.GetActiveAssetType();
                    var assetTypeName = AssetService.GetInstance().AssetRegInfo.GetActiveAssetTypeName();
                    if (string.IsNullOrEmpty(assetTypeName) || assetTypeName == "Conduit") assetTypeName = "Pipe";

                    FeatureClassDescription fcDescription = null;
                    if (AssetService.GetInstance().AssetRegInfo.IsNode(assetType))
                    {
                        fcDescription = new FeatureClassDescription(
                            assetTypeName + "Risk",
                            GetRiskFields(pRiskInfo, bRemoveRiskFields),
                            new ShapeDescription(GeometryType.Point, pSpatialRef));
                    }
                    else
                    {
                        fcDescription = new FeatureClassDescription(
                            assetTypeName + "Risk",
                            GetRiskFields(pRiskInfo, bRemoveRiskFields),
                            new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                    }
                    var token = schemaBuilder.Create(fcDescription);
                }
                // LOF and COF share one field list and one geometry choice; each requested flag
                // gets its own class. For example with both flags, a link type named "Conduit" and
                // sDataName "Run 1", the classes are "PipeLOF_Run_1" and "PipeCOF_Run_1".
                if (bLOF|bCOF)
                {
                    var assetType = AssetService.GetInstance().AssetRegInfo.GetActiveAssetType();
                    var assetTypeName = AssetService.GetInstance().AssetRegInfo.GetActiveAssetTypeName();
                    if (string.IsNullOrEmpty(assetTypeName) || assetTypeName == "Conduit") assetTypeName = "Pipe";
                  
                    // Node types get point geometry and every other type polylines, the same split
                    // used for the risk class.
                    var shapeType = AssetService.GetInstance().AssetRegInfo.IsNode(assetType) ? GeometryType.Point : GeometryType.Polyline;
                    if (bLOF)
                    {
                        FeatureClassDescription fcDescription = new FeatureClassDescription(
                                 GetLOFCOFFeatureClassName(assetTypeName, false, sDataName),
                                 GetLOFCOFFields(),
                                 new ShapeDescription(shapeType, pSpatialRef));
                        var token = schemaBuilder.Create(fcDescription);
                    }
                    if (bCOF)
                    {
                        FeatureClassDescription fcDescription = new FeatureClassDescription(
                                 GetLOFCOFFeatureClassName(assetTypeName, true, sDataName),
                                 GetLOFCOFFields(),
                                 new ShapeDescription(shapeType, pSpatialRef));
                        var token = schemaBuilder.Create(fcDescription);
                    }
                }
                // The LCCA and rehab classes are fixed polyline classes with pipe names,
                // independent of the active asset type.
                if (bLCCA)
                {
                    var fdDescription = new FeatureClassDescription(
                        "PipeLCCA",
                        GetLCCAFields(),
                        new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                    var token = schemaBuilder.Create(fdDescription);
                }
                if (bRehab)
                {
                    var fdDescription = new FeatureClassDescription(
                        "PipeRehab",
                        GetRehabFields(),
                        new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                    var token = schemaBuilder.Create(fdDescription);
                }
                // Node asset types take the manhole inspection schema as points; all others take
                // the pipe inspection schema as polylines, both named "<type>Inspection".
                if (bInspection)
                {
                    var assetType = AssetService.GetInstance().AssetRegInfo.GetActiveAssetType();
                    var assetTypeName = AssetService.GetInstance().AssetRegInfo.GetActiveAssetTypeName();
                    if (string.IsNullOrEmpty(assetTypeName) || assetTypeName == "Conduit") assetTypeName = "Pipe";

                    FeatureClassDescription fcDescription = null;
                    if (AssetService.GetInstance().AssetRegInfo.IsNode(assetType))
                    {
                        fcDescription = new FeatureClassDescription(
                            assetTypeName + "Inspection",
                            GetManholeInspectionFields(),
                            new ShapeDescription(GeometryType.Point, pSpatialRef));
                    }
                    else
                    {
                        fcDescription = new FeatureClassDescription(
                            assetTypeName + "Inspection",
                            GetPipeInspectionFields(),
                            new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                    }
                    var token = schemaBuilder.Create(fcDescription);
                }
                // RUL follows the same naming and geometry rule as the risk class, with one field
                // list for nodes and links.
                if (bRUL)
                {
                    var assetType = AssetService.GetInstance().AssetRegInfo.GetActiveAssetType();
                    var assetTypeName = AssetService.GetInstance().AssetRegInfo.GetActiveAssetTypeName();
                    if (string.IsNullOrEmpty(assetTypeName) || assetTypeName == "Conduit") assetTypeName = "Pipe";

                    FeatureClassDescription fcDescription = null;
                    if (AssetService.GetInstance().AssetRegInfo.IsNode(assetType))
                    {
                        fcDescription = new FeatureClassDescription(
                            assetTypeName + "RUL",
                            GetRULFields(),
                            new ShapeDescription(GeometryType.Point, pSpatialRef));
                    }
                    else
                    {
                        fcDescription = new FeatureClassDescription(
                            assetTypeName + "RUL",
                            GetRULFields(),
                            new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                    }
                    var token = schemaBuilder.Create(fcDescription);
                }

                // The digital twin goes into one feature dataset sharing pSpatialRef, water or
                // sewer depending on the registry; each class is created inside it through the
                // dataset token.
                if (bDigitalTwin)
                {
                    AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
                    if (assetRegInfo.IsWater())
                    {
                        // WaterNetwork - FeatureDataset
                        var sWaterFeatureName = "WaterNetwork";
                        var waterFdDescription = new FeatureDatasetDescription(sWaterFeatureName, pSpatialRef);
                        // The dataset must be queued before the loop, because each class below is
                        // placed under the token it returns.
                        FeatureDatasetToken waterFdDatasetToken = schemaBuilder.Create(waterFdDescription);

                        // Decrementing from Pipe down to Junction visits every model type, each
                        // getting a class named "<member>_Output", the names the twin export
                        // (CreateTwinFeaturesAsync) opens.
                        for (var assetType = WaterAssetType.Pipe; assetType >= WaterAssetType.Junction; assetType--)
                        {
                            var fcWaterName = assetType.ToString() + "_Output";
                            // Members ordered before Pump are nodes stored as points; pumps,
                            // valves and pipes are links stored as polylines.
                            if (assetType < WaterAssetType.Pump) // Nodes
                            {
                                var fcDescription = new FeatureClassDescription(fcWaterName,
                                GetWaterModelFields(assetType, false, true, true),
                                new ShapeDescription(GeometryType.Point, pSpatialRef));
                                var token = schemaBuilder.Create(new FeatureDatasetDescription(waterFdDatasetToken), fcDescription);
                            }
                            else // Links
                            {
                                var fcDescription = new FeatureClassDescription(fcWaterName,
                                GetWaterModelFields(assetType, false, true, true),
                                new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                                var token = schemaBuilder.Create(new FeatureDatasetDescription(waterFdDatasetToken), fcDescription);
                            }
                        }
                    }
                    else
                    {
                        // SewerNetwork - FeatureDataset
                        var sSewerFeatureName = "SewerNetwork";
                        var sewerFdDescription = new FeatureDatasetDescription(sSewerFeatureName, pSpatialRef);
                        // Same ordering need as the water dataset: the token must exist before the
                        // sewer classes are queued under it.
                        FeatureDatasetToken sewerFdDatasetToken = schemaBuilder.Create(sewerFdDescription);

                        // Decrementing from OutletsIASWSWVirtual (the rain gage) down to Junctions
                        // (the junction) visits every integer in between; Outlets is the storage. The SewerAssetType members in that range must
                        // therefore be contiguous, or ToString yields a bare number as a class
                        // name.
                        for (var assetType = SewerAssetType.OutletsIASWSWVirtual; assetType >= SewerAssetType.Junctions; assetType--)
                        {
                            // Sewer classes use the same "<member>_Output" naming as the water
                            // classes.
                            var fcSewerName = assetType.ToString() + "_Output";
                            // The node test runs first, so Storage gets polygons only if it orders
                            // above Outlets; OutletsIASWSWVirtual, where the loop starts, is also
                            // a point class.
                            if (assetType <= SewerAssetType.Outlets || assetType == SewerAssetType.OutletsIASWSWVirtual) // Nodes
                            {
                                var fcDescription = new FeatureClassDescription(fcSewerName,
                                GetSewerModelFields(assetType, false, true),
                                new ShapeDescription(GeometryType.Point, pSpatialRef));
                                var token = schemaBuilder.Create(new FeatureDatasetDescription(sewerFdDatasetToken), fcDescription);
                            }
                            else if (assetType == SewerAssetType.Storage) // Polygons
                            {
                                var fcDescription = new FeatureClassDescription(fcSewerName,
                                GetSewerModelFields(assetType, false, true),
                                new ShapeDescription(GeometryType.Polygon, pSpatialRef));
                                var token = schemaBuilder.Create(new FeatureDatasetDescription(sewerFdDatasetToken), fcDescription);
                            }
                            else // Links
                            {
                                var fcDescription = new FeatureClassDescription(fcSewerName,
                                GetSewerModelFields(assetType, false, true),
                                new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                                var token = schemaBuilder.Create(new FeatureDatasetDescription(sewerFdDatasetToken), fcDescription);
                            }
                        }
                    }
                }

                // Build applies every queued dataset and class.
                var bSuceed = schemaBuilder.Build();
                // Errors are shown and false returned only for a newly created geodatabase; when
                // it already existed, the method returns true whatever Build reported.
                if (!bSuceed && !bDeleteIfExist)
                {
                    var msgs = schemaBuilder.ErrorMessages;
                    // ErrorMessages is checked for null before each message is shown to the user.
                    if (msgs != null)
                    {
                        foreach (var msg in msgs)
                        {
                            ServiceModule.ShowMsg(msg, MessageCategory.Error);
                        }
                    }
                    return false;
                }
                return true;
            });
        }
    }
}
