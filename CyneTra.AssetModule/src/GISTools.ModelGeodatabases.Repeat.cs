/*
 * Creates file geodatabases and their schemas through the ArcGIS SchemaBuilder, and assembles the
 * field lists their feature classes use. CreateWaterGeodatabase, CreateEmptyGeodatabase and
 * CreateDigitalTwinGeodatabase return true without change when the geodatabase folder already
 * exists. The mesh, boundary line and point source methods instead open an existing geodatabase
 * and add one feature class to it. In every method, datasets and classes are only queued as
 * descriptions on a SchemaBuilder and reach disk at Build, whose error messages are shown through
 * ServiceModule. GetWaterModelFields merges fixed asset fields with model properties from
 * ModelWrapper and uses ContainsField to skip names already present.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Model;
using CyneTra.Core.Utl;
using CyneTra.Editor;
using CyneTra.Editor.GIS;
using CyneTra.Utl;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// Creates a new file geodatabase holding a "Network" feature dataset with one feature
        /// class per water or sewer asset value, and picks each class's geometry from its position
        /// in the enum. If the folder already exists it returns true without opening it, so the
        /// schema of an existing geodatabase is never checked or extended. bIncludeModelingFields
        /// only affects water classes; sewer classes take plain GetNodeFields(false) or
        /// GetLinkFields(false). Apart from a failed Build, errors such as a bad path are not
        /// caught here and reach the caller as exceptions.
        /// </summary>
        public static bool CreateWaterGeodatabase(bool bIsWater, string sGeoDBPath, SpatialReference pSpatialRef, bool bIncludeModelingFields = true)
        {
            // A file geodatabase is a folder on disk, so Directory.Exists is the whole existence
            // test, and existence alone counts as success.
            if (System.IO.Directory.Exists(sGeoDBPath))
            {
                return true;
            }
            else
            {
                string filePath = sGeoDBPath;
                // new Uri needs an absolute path; a relative one throws UriFormatException, and
                // with no try block that exception propagates to the caller.
                FileGeodatabaseConnectionPath fileGDBConnectionPath = new FileGeodatabaseConnectionPath(new Uri(filePath));
                // The using block disposes the geodatabase after Build, including on the early
                // return false when Build fails.
                using (Geodatabase geodatabase = SchemaBuilder.CreateGeodatabase(fileGDBConnectionPath))
                {
                    string featureDatasetName = "Network";
                    SchemaBuilder schemaBuilder = new SchemaBuilder(geodatabase);
                    FeatureDatasetDescription featureDatasetDescription = new FeatureDatasetDescription(featureDatasetName, pSpatialRef);
                    // The token stands for a dataset that is only queued; each class below is
                    // placed in it through new FeatureDatasetDescription(dsToken), and nothing is
                    // written until Build.
                    FeatureDatasetToken dsToken = schemaBuilder.Create(featureDatasetDescription);

                    if (bIsWater)
                    {
                        // Walks every enum value from Valve down to Junction inclusive, so it
                        // relies on Junction being the lowest and Valve the highest of these
                        // values; each value in between gets a class named by its ToString.
                        for (WaterAssetType n = WaterAssetType.Valve; n >= WaterAssetType.Junction; --n)
                        {
                            // Values above Tank get polyline classes and Tank and everything below
                            // it get point classes, which matches GetWaterModelFields treating
                            // only Junction, Reservoir and Tank as nodes.
                            if (n > WaterAssetType.Tank)
                            {
                                string sName = n.ToString();
                                // Passing true for asset fields takes the base columns from
                                // GetNodeFields or GetLinkFields, and false leaves out the Time
                                // column that output classes carry.
                                FeatureClassDescription featureClassDescription = new FeatureClassDescription(sName, GetWaterModelFields(n, true, false, bIncludeModelingFields), new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                                FeatureClassToken fcToken = schemaBuilder.Create(new FeatureDatasetDescription(dsToken), featureClassDescription);
                            }
                            else
                            {
                                string sName = n.ToString();
                                FeatureClassDescription featureClassDescription = new FeatureClassDescription(sName, GetWaterModelFields(n, true, false, bIncludeModelingFields), new ShapeDescription(GeometryType.Point, pSpatialRef));
                                FeatureClassToken fcToken = schemaBuilder.Create(new FeatureDatasetDescription(dsToken), featureClassDescription);
                            }
                        }
                    }
                    else
                    {
                        // Same descending walk for sewer values, from PumpStation down to Manhole
                        // inclusive, so the split below depends on that enum ordering.
                        for (SewerAssetType n = SewerAssetType.PumpStation; n >= SewerAssetType.Manhole; --n)
                        {
                            string sName = n.ToString();
                            // Values up to and including OutfallConduit, plus PumpStation itself,
                            // become point classes with node fields.
                            if (n <= SewerAssetType.OutfallConduit || n == SewerAssetType.PumpStation)
                            {
                                FeatureClassDescription featureClassDescription = new FeatureClassDescription(sName, GetNodeFields(false), new ShapeDescription(GeometryType.Point, pSpatialRef));
                                FeatureClassToken fcToken = schemaBuilder.Create(new FeatureDatasetDescription(dsToken), featureClassDescription);
                            }
                            else if (n == SewerAssetType.PumpStationAttribute)
                            {
                                FeatureClassDescription featureClassDescription = new FeatureClassDescription(sName, GetNodeFields(false), new ShapeDescription(GeometryType.Polygon, pSpatialRef));
                                FeatureClassToken fcToken = schemaBuilder.Create(new FeatureDatasetDescription(dsToken), featureClassDescription);
                            }
                            else
                            {
                                // Any remaining value, above OutfallConduit and below PumpStation
                                // other than PumpStationAttribute, becomes a polyline class with
                                // link fields.
                                FeatureClassDescription featureClassDescription = new FeatureClassDescription(sName, GetLinkFields(false), new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                                FeatureClassToken fcToken = schemaBuilder.Create(new FeatureDatasetDescription(dsToken), featureClassDescription);
                            }
                        }


                    }

                    // Build creates the dataset and all queued classes in one call; on failure
                    // ErrorMessages are joined one per line into a single message and false is
                    // returned.
                    bool bSuccess = schemaBuilder.Build();
                    if (!bSuccess)
                    {
                        IReadOnlyList<string> errors = schemaBuilder.ErrorMessages;
                        ServiceModule.ShowMsg(string.Join(Environment.NewLine, errors), MessageCategory.Error);
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Creates a bare file geodatabase with no dataset or feature class, or returns true at
        /// once when the folder already exists.
        /// </summary>
        public static bool CreateEmptyGeodatabase(string sGeoDBPath)
        {
            if (System.IO.Directory.Exists(sGeoDBPath))
            {
                return true;
            }
            else
            {
                string filePath = sGeoDBPath;
                FileGeodatabaseConnectionPath fileGDBConnectionPath = new FileGeodatabaseConnectionPath(new Uri(filePath));
                Geodatabase geodatabase = SchemaBuilder.CreateGeodatabase(fileGDBConnectionPath);
                // Success means only that CreateGeodatabase returned an object, because no schema
                // is built here.
                return geodatabase != null;
            }
        }

        /// <summary>
        /// Adds a polygon "Mesh" class to the geodatabase at sGeoDBPath. When the geodatabase has
        /// to be created first, a "SewerNetwork" dataset of "_Output" classes for the sewer values
        /// is built before the mesh. Water registrations return false before any file is touched.
        /// Any exception, including a bad path or a failed open, is shown to the user and turns
        /// into false.
        /// </summary>
        public static bool CreateMeshGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            // Mesh geodatabases apply only when the asset registration is not water.
            if (assetRegInfo.IsWater()) return false;
            try
            {
                FileGeodatabaseConnectionPath fileGDBConnectionPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                Geodatabase geodatabase = null;
                bool bGdbAlreadyExists = false;
                // An existing folder is opened rather than created, and the flag stops the output
                // classes from being queued again on a geodatabase that may already hold them.
                if (System.IO.Directory.Exists(sGeoDBPath))
                {
                    geodatabase = new Geodatabase(fileGDBConnectionPath);
                    bGdbAlreadyExists = true;
                }
                else
                {
                    geodatabase = SchemaBuilder.CreateGeodatabase(fileGDBConnectionPath);
                }

                if (geodatabase != null)
                {
                    SchemaBuilder schemaBuilder = null;
                    FeatureDatasetDescription featureDatasetDescription = null;
                    FeatureDatasetToken dsToken = null;
                    FeatureClassDescription featureClassDescription = null;
                    FeatureClassToken fcToken = null;
                    bool bSuccess = false;
                    if (!bGdbAlreadyExists)
                    {
                        schemaBuilder = new SchemaBuilder(geodatabase);
                        string featureDatasetName = "SewerNetwork";
                        featureDatasetDescription = new FeatureDatasetDescription(featureDatasetName, pSpatialRef);
                        dsToken = schemaBuilder.Create(featureDatasetDescription);

                        for (SewerAssetType n = SewerAssetType.PumpStation; n >= SewerAssetType.Manhole; --n)
                        {
                            // The "_Output" suffix keeps these names apart from the plain asset
                            // classes, so Manhole becomes "Manhole_Output".
                            string sName = n.ToString() + "_Output";
                            // Same geometry split as CreateWaterGeodatabase's sewer branch, but
                            // every class takes its columns from GetSewerModelFields.
                            if (n <= SewerAssetType.OutfallConduit || n == SewerAssetType.PumpStation)
                            {
                                featureClassDescription = new FeatureClassDescription(sName, GetSewerModelFields(n, false, true), new ShapeDescription(GeometryType.Point, pSpatialRef));
                                fcToken = schemaBuilder.Create(new FeatureDatasetDescription(dsToken), featureClassDescription);
                            }
                            else if (n == SewerAssetType.PumpStationAttribute)
                            {
                                featureClassDescription = new FeatureClassDescription(sName, GetSewerModelFields(n, false, true), new ShapeDescription(GeometryType.Polygon, pSpatialRef));
                                fcToken = schemaBuilder.Create(new FeatureDatasetDescription(dsToken), featureClassDescription);
                            }
                            else
                            {
                                featureClassDescription = new FeatureClassDescription(sName, GetSewerModelFields(n, false, true), new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                                fcToken = schemaBuilder.Create(new FeatureDatasetDescription(dsToken), featureClassDescription);
                            }
                        }

                        // The output schema is built and checked first, so a failure here returns
                        // false before the mesh class is attempted.
                        bSuccess = schemaBuilder.Build();
                        if (!bSuccess)
                        {
                            IReadOnlyList<string> errors = schemaBuilder.ErrorMessages;
                            ServiceModule.ShowMsg(string.Join(Environment.NewLine, errors), MessageCategory.Error);
                            return false;
                        }
                    }

                    // A fresh SchemaBuilder queues only the Mesh class; it runs for both new and
                    // existing geodatabases, and with no dataset token Mesh lands at the
                    // geodatabase root rather than inside SewerNetwork.
                    schemaBuilder = new SchemaBuilder(geodatabase);
                    featureClassDescription = new FeatureClassDescription("Mesh", GetMeshFields(), new ShapeDescription(GeometryType.Polygon, pSpatialRef));
                    fcToken = schemaBuilder.Create(featureClassDescription);
                    bSuccess = schemaBuilder.Build();
                    if (!bSuccess)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Field list for the BoundaryLine class: a string ID, a double Level, string Timeseries
        /// and RatingCurve, then four custom fields, two doubles followed by two strings.
        /// </summary>
        private static List<FieldDescription> Get2DBoundaryLineFields()
        {
            List<FieldDescription> fields = new List<FieldDescription>()
            {
                new FieldDescription("ID", FieldType.String),
            };

            fields.Add(new FieldDescription("Level", FieldType.Double));
            fields.Add(new FieldDescription("Timeseries", FieldType.String));
            fields.Add(new FieldDescription("RatingCurve", FieldType.String));
            fields.Add(new FieldDescription("Custom1", FieldType.Double));
            fields.Add(new FieldDescription("Custom2", FieldType.Double));
            fields.Add(new FieldDescription("Custom3", FieldType.String));
            fields.Add(new FieldDescription("Custom4", FieldType.String));

            return fields;
        }
        /// <summary>
        /// Field list for the PointSource class: the same ID, Timeseries and four custom fields as
        /// the boundary line, without Level and RatingCurve.
        /// </summary>
        private static List<FieldDescription> Get2DPointSourceFields()
        {
            List<FieldDescription> fields = new List<FieldDescription>()
            {
                new FieldDescription("ID", FieldType.String),
            };
            fields.Add(new FieldDescription("Timeseries", FieldType.String));
            fields.Add(new FieldDescription("Custom1", FieldType.Double));
            fields.Add(new FieldDescription("Custom2", FieldType.Double));
            fields.Add(new FieldDescription("Custom3", FieldType.String));
            fields.Add(new FieldDescription("Custom4", FieldType.String));

            return fields;
        }
        /// <summary>
        /// Adds a polyline "BoundaryLine" class at the root of the geodatabase at sGeoDBPath,
        /// opening it if the folder exists and creating it otherwise. Exceptions are shown as
        /// messages and give false.
        /// </summary>
        public static bool Create2DBoundaryLineGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            try
            {
                FileGeodatabaseConnectionPath fileGDBConnectionPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                Geodatabase geodatabase = null;
                bool bGdbAlreadyExists = false;
                if (System.IO.Directory.Exists(sGeoDBPath))
                {
                    geodatabase = new Geodatabase(fileGDBConnectionPath);
                    bGdbAlreadyExists = true;
                }
                else
                {
                    geodatabase = SchemaBuilder.CreateGeodatabase(fileGDBConnectionPath);
                }

                if (geodatabase != null)
                {
                    SchemaBuilder schemaBuilder = null;
                    FeatureDatasetDescription featureDatasetDescription = null;
                    FeatureDatasetToken dsToken = null;
                    FeatureClassDescription featureClassDescription = null;
                    FeatureClassToken fcToken = null;
                    bool bSuccess = false;
                    // For a newly created geodatabase, an empty builder is built first; if that
                    // Build reports errors, they are shown and false is returned before
                    // BoundaryLine is queued.
                    if (!bGdbAlreadyExists)
                    {
                        schemaBuilder = new SchemaBuilder(geodatabase);
                        bSuccess = schemaBuilder.Build();
                        if (!bSuccess)
                        {
                            IReadOnlyList<string> errors = schemaBuilder.ErrorMessages;
                            ServiceModule.ShowMsg(string.Join(Environment.NewLine, errors), MessageCategory.Error);
                            return false;
                        }
                    }

                    // BoundaryLine is queued without a dataset token, so it is created directly at
                    // the geodatabase root.
                    schemaBuilder = new SchemaBuilder(geodatabase);
                    featureClassDescription = new FeatureClassDescription("BoundaryLine", Get2DBoundaryLineFields(), new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                    fcToken = schemaBuilder.Create(featureClassDescription);
                    bSuccess = schemaBuilder.Build();
                    if (!bSuccess)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Adds a point "PointSource" class at the root of the geodatabase at sGeoDBPath, following
        /// the same open-or-create and build steps as Create2DBoundaryLineGeodatabase.
        /// </summary>
        public static bool Create2DPointSourceGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            try
            {
                FileGeodatabaseConnectionPath fileGDBConnectionPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                Geodatabase geodatabase = null;
                bool bGdbAlreadyExists = false;
                if (System.IO.Directory.Exists(sGeoDBPath))
                {
                    geodatabase = new Geodatabase(fileGDBConnectionPath);
                    bGdbAlreadyExists = true;
                }
                else
                {
                    geodatabase = SchemaBuilder.CreateGeodatabase(fileGDBConnectionPath);
                }

                if (geodatabase != null)
                {
                    SchemaBuilder schemaBuilder = null;
                    FeatureDatasetDescription featureDatasetDescription = null;
                    FeatureDatasetToken dsToken = null;
                    FeatureClassDescription featureClassDescription = null;
                    FeatureClassToken fcToken = null;
                    bool bSuccess = false;
                    // A newly created geodatabase first gets an empty Build whose errors, if any,
                    // are shown and end the call with false.
                    if (!bGdbAlreadyExists)
                    {
                        schemaBuilder = new SchemaBuilder(geodatabase);
                        bSuccess = schemaBuilder.Build();
                        if (!bSuccess)
                        {
                            IReadOnlyList<string> errors = schemaBuilder.ErrorMessages;
                            ServiceModule.ShowMsg(string.Join(Environment.NewLine, errors), MessageCategory.Error);
                            return false;
                        }
                    }

                    // PointSource is queued on a fresh builder without a dataset token, so it sits
                    // at the root of the geodatabase.
                    schemaBuilder = new SchemaBuilder(geodatabase);
                    featureClassDescription = new FeatureClassDescription("PointSource", Get2DPointSourceFields(), new ShapeDescription(GeometryType.Point, pSpatialRef));
                    fcToken = schemaBuilder.Create(featureClassDescription);
                    bSuccess = schemaBuilder.Build();
                    if (!bSuccess)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Creates a new geodatabase of "_Output" classes for whichever network the asset
        /// registration selects: "WaterNetwork" for water, otherwise "SewerNetwork". It returns
        /// true without change when the folder already exists, and disposes the geodatabase through
        /// using once Build has run.
        /// </summary>
        public static bool CreateDigitalTwinGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            if (System.IO.Directory.Exists(sGeoDBPath))
            {
                return true;
            }
            else
            {
                string filePath = sGeoDBPath;
                FileGeodatabaseConnectionPath fileGDBConnectionPath = new FileGeodatabaseConnectionPath(new Uri(filePath));
                using (Geodatabase geodatabase = SchemaBuilder.CreateGeodatabase(fileGDBConnectionPath))
                {
                    SchemaBuilder schemaBuilder = new SchemaBuilder(geodatabase);
                    AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
                    if (assetRegInfo.IsWater())
                    {
                        string featureDatasetName = "WaterNetwork";
                        FeatureDatasetDescription featureDatasetDescription = new FeatureDatasetDescription(featureDatasetName, pSpatialRef);
                        FeatureDatasetToken dsToken = schemaBuilder.Create(featureDatasetDescription);

                        // Same descending walk and point/polyline split as CreateWaterGeodatabase,
                        // but with model-output columns: GetWaterModelFields(n, false, true) gives
                        // the minimal AssetID and Zone columns, adds the Time date column, and by
                        // default appends model properties and MSX.
                        for (WaterAssetType n = WaterAssetType.Valve; n >= WaterAssetType.Junction; --n)
                        {
                            string sName = n.ToString() + "_Output";
                            if (n > WaterAssetType.Tank)
                            {
                                FeatureClassDescription featureClassDescription = new FeatureClassDescription(sName, GetWaterModelFields(n, false, true), new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                                FeatureClassToken fcToken = schemaBuilder.Create(new FeatureDatasetDescription(dsToken), featureClassDescription);
                            }
                            else
                            {
                                FeatureClassDescription featureClassDescription = new FeatureClassDescription(sName, GetWaterModelFields(n, false, true), new ShapeDescription(GeometryType.Point, pSpatialRef));
                                FeatureClassToken fcToken = schemaBuilder.Create(new FeatureDatasetDescription(dsToken), featureClassDescription);
                            }
                        }
                    }
                    else
                    {
                        string featureDatasetName = "SewerNetwork";
                        FeatureDatasetDescription featureDatasetDescription = new FeatureDatasetDescription(featureDatasetName, pSpatialRef);
                        FeatureDatasetToken dsToken = schemaBuilder.Create(featureDatasetDescription);

                        // Sewer output classes repeat the point, polygon and polyline split used
                        // by the other sewer walks, each with GetSewerModelFields(n, false, true).
                        for (SewerAssetType n = SewerAssetType.PumpStation; n >= SewerAssetType.Manhole; --n)
                        {
                            string sName = n.ToString() + "_Output";
                            if (n <= SewerAssetType.OutfallConduit || n == SewerAssetType.PumpStation)
                            {
                                FeatureClassDescription featureClassDescription = new FeatureClassDescription(sName, GetSewerModelFields(n, false, true), new ShapeDescription(GeometryType.Point, pSpatialRef));
                                FeatureClassToken fcToken = schemaBuilder.Create(new FeatureDatasetDescription(dsToken), featureClassDescription);
                            }
                            else if (n == SewerAssetType.PumpStationAttribute)
                            {
                                FeatureClassDescription featureClassDescription = new FeatureClassDescription(sName, GetSewerModelFields(n, false, true), new ShapeDescription(GeometryType.Polygon, pSpatialRef));
                                FeatureClassToken fcToken = schemaBuilder.Create(new FeatureDatasetDescription(dsToken), featureClassDescription);
                            }
                            else
                            {
                                FeatureClassDescription featureClassDescription = new FeatureClassDescription(sName, GetSewerModelFields(n, false, true), new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                                FeatureClassToken fcToken = schemaBuilder.Create(new FeatureDatasetDescription(dsToken), featureClassDescription);
                            }
                        }
                    }

                    // One Build creates the chosen dataset and all its classes; error messages are
                    // shown one per line and the method returns false.
                    bool bSuccess = schemaBuilder.Build();
                    if (!bSuccess)
                    {
                        IReadOnlyList<string> errors = schemaBuilder.ErrorMessages;
                        ServiceModule.ShowMsg(string.Join(Environment.NewLine, errors), MessageCategory.Error);
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Compares names case-insensitively by upper-casing both sides, scanning the list in
        /// order, so "assetid" matches an existing "AssetID"; an empty list gives false. The
        /// exact-name Any checks in GetWaterModelFields do not share this case rule.
        /// </summary>
        private static bool ContainsField(List<FieldDescription> pList, string sName)
        {
            foreach (FieldDescription pFieldDescription in pList)
            {
                if (pFieldDescription.Name.ToUpper() == sName.ToUpper()) return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the columns for one water asset type in a fixed order: base fields, an optional
        /// Time column, one type-specific column, the model properties, then MSX. Only Junction,
        /// Reservoir and Tank count as nodes; any other value is treated as a link. The list is
        /// returned to the caller, who passes it to a FeatureClassDescription.
        /// </summary>
        private static List<FieldDescription> GetWaterModelFields(WaterAssetType nAssetType, bool bIncludeAssetFields = true, bool bAddTimeStep = false, bool bIncludeModelingField = true)
        {
            bool bIsNodeElement = nAssetType == WaterAssetType.Junction || nAssetType == WaterAssetType.Reservoir || nAssetType == WaterAssetType.Tank;
            List<FieldDescription>? fields;
            // With asset fields, the base list comes from GetNodeFields(true) or
            // GetLinkFields(true); otherwise a minimal list is built here.
            if (bIncludeAssetFields)
            {
                if (bIsNodeElement) fields = GetNodeFields(true);
                else fields = GetLinkFields(true);
            }
            else
            {
                fields = new List<FieldDescription>();
                fields.Add(new FieldDescription("AssetID", FieldType.String));
                // Only links get FromNodeId, ToNodeId and an integer FlowDirection; both kinds get
                // AssetID first and Zone last.
                if (!bIsNodeElement)
                {
                    fields.Add(new FieldDescription("FromNodeId", FieldType.String));
                    fields.Add(new FieldDescription("ToNodeId", FieldType.String));
                    fields.Add(new FieldDescription("FlowDirection", FieldType.Integer));
                }
                fields.Add(new FieldDescription("Zone", FieldType.String));
            }
            // Output classes pass true here to get a Date column for the time step of each record.
            if (bAddTimeStep)
            {
                fields.Add(new FieldDescription("Time", FieldType.Date));
            }

            // The null checks guard against the base list helpers returning null, which the
            // nullable declaration allows.
            if (nAssetType == WaterAssetType.Junction && fields != null)
            {
                // Junctions get BaseDemand and pipes get Type only when no field with exactly that
                // name is already in the list.
                if (!fields.Any(p => p.Name == "BaseDemand"))
                    fields.Add(new FieldDescription("BaseDemand", FieldType.Double));
            }
            else if (nAssetType == WaterAssetType.Pipe && fields != null)
            {
                if (!fields.Any(p => p.Name == "Type"))
                    fields.Add(new FieldDescription("Type", FieldType.String));
            }
            if (bIncludeModelingField)
            {
                // Model properties for this asset type, looked up by its integer enum value,
                // become extra columns after filtering below.
                PropertyInfo[] propInfos = ModelWrapper.GetPropertyInfo(true, (int)nAssetType);
                if (fields != null)
                {
                    foreach (PropertyInfo pInfo in propInfos)
                    {
                        // Properties not marked browsable never become columns.
                        if (!pInfo.IsFieldBrowsable())
                        {
                            continue;
                        }
                        // These named properties are always skipped, whatever their type or
                        // browsable mark.
                        if (pInfo.Name == "UID" || pInfo.Name == "AssetID" || pInfo.Name == "FromNodeId"
                            || pInfo.Name == "ToNodeId" || pInfo.Name == "NetworkIndex" || pInfo.Name == "Output"
                            || pInfo.Name == "Summary" || pInfo.Name == "Points" || pInfo.Name == "TimeStep"
                            || pInfo.Name == "FlowUnit" || pInfo.Name == "MsxOutput")
                        {
                            continue;
                        }
                        // Skips names already present in any letter case, so a model property
                        // named Zone does not duplicate the Zone column added above.
                        if (ContainsField(fields, pInfo.Name)) continue;
                        // FFZone becomes a string column whose alias, "Fire Flow Scenario", is
                        // what the user sees.
                        if (pInfo.Name == "FFZone")
                        {
                            FieldDescription ffZoneField = new FieldDescription(pInfo.Name, FieldType.String);
                            ffZoneField.AliasName = "Fire Flow Scenario";
                            fields.Add(ffZoneField);
                        }
                        else if (pInfo.Name == "Status" || pInfo.Name == "ServiceDisrupted" || pInfo.Name == "FireSaftyRating")
                        {
                            fields.Add(new FieldDescription(pInfo.Name, FieldType.String));
                        }
                        else if (pInfo.Name == "CJnt" || pInfo.Name == "CPipe" || pInfo.Name == "MinPressTime" || pInfo.Name == "MaxVelTime" || pInfo.Name == "PumpCurveId" || pInfo.Name == "SpeedPatternId" || pInfo.Name == "ValveCurveId")
                        {
                            fields.Add(new FieldDescription(pInfo.Name, FieldType.String));
                        }
                        else if (pInfo.PropertyType == typeof(int))
                        {
                            fields.Add(new FieldDescription(pInfo.Name, FieldType.Integer));
                        }
                        else if (pInfo.PropertyType == typeof(bool))
                        {
                            fields.Add(new FieldDescription(pInfo.Name, FieldType.SmallInteger));
                        }
                        else if (pInfo.PropertyType == typeof(string) && !pInfo.IsFieldReadonly())
                        {
                            fields.Add(new FieldDescription(pInfo.Name, FieldType.String));
                        }
                        else
                        {
                            fields.Add(new FieldDescription(pInfo.Name, FieldType.Double));
                        }
                    }
                }
                // MSX is added once, as a double, whenever modeling fields are requested and no
                // field already has exactly that name.
                if (fields != null && !fields.Any(p => p.Name == "MSX"))
                {
                    fields.Add(new FieldDescription("MSX", FieldType.Double));
                }
            }
            // The result can be null only if the base list helper returned null, in which case
            // every addition above was skipped.
            return fields;
        }
    }
}
