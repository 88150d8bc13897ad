/*
 * Creates file geodatabases that hold display feature classes for service areas, connections,
 * meters, hydrants and temperature points, and builds the field lists for those classes and for
 * model result tables. Each Create method opens the geodatabase folder if it exists or creates it
 * otherwise, then queues one feature class on a SchemaBuilder and calls Build. The field lists
 * come from the Get*Fields helpers. Some helpers use fixed names. Others read the public
 * properties of a model class by reflection and turn each CLR type into a geodatabase field type.
 * Errors in the synchronous Create methods go to ServiceModule.ShowMsg rather than being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.Data.DDL;
using Polyline = ArcGIS.Core.Geometry.Polyline;
using GeometryType = ArcGIS.Core.Geometry.GeometryType;
using EditOperation = ArcGIS.Desktop.Editing.EditOperation;
using ArcGIS.Core.Data.Topology;
using ArcGIS.Core.Data.Raster;
using SpatialReference = ArcGIS.Core.Geometry.SpatialReference;
using Table = ArcGIS.Core.Data.Table;
using Coordinate = ArcGIS.Core.Geometry.Coordinate;
using LinearUnit = ArcGIS.Core.Geometry.LinearUnit;
using CIMMetadata = ArcGIS.Core.CIM.CIMMetadata;
using TelraTec.Model;

using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.CyneTraStatus;
using CyneTra.Core.Common;
using CyneTra.Core.Risk;
using CyneTra.Core.Rehab;
using CyneTra.Application;
using CyneTra.Editor;
using CyneTra.Core.Survey;

using PropertyLite = CyneTra.Core.Utl.PropertyLite;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {

        /// <summary>
        /// Adds a polygon feature class named "ServiceAreas" to the file geodatabase at sGeoDBPath,
        /// in pSpatialRef, using the fields from GetServiceAreaFields. The method runs on the
        /// calling thread; unlike CreateTemperatureGeodatabase, it does not wrap its work in
        /// QueuedTask.Run.
        /// </summary>
        public static bool CreateServiceAreaGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;

            try
            {
                // The Uri constructor needs an absolute path. A relative or malformed sGeoDBPath
                // throws here, and the catch block below turns that into a message and a false
                // result.
                FileGeodatabaseConnectionPath fileGeodatabaseConnectionPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                Geodatabase geodatabase = null;
                bool needBuild = false;

                // A file geodatabase is a folder on disk, so an existing folder is opened instead
                // of created. needBuild marks that case, and it makes the method skip the first
                // builder below.
                if (Directory.Exists(sGeoDBPath))
                {
                    geodatabase = new Geodatabase(fileGeodatabaseConnectionPath);
                    needBuild = true;
                }
                else
                {
                    geodatabase = SchemaBuilder.CreateGeodatabase(fileGeodatabaseConnectionPath);
                }

                if (geodatabase != null)
                {
                    SchemaBuilder schemaBuilder = null;
                    FeatureDatasetDescription createFeatureDatasetDescription = null;
                    FeatureDatasetToken createFeatureDatasetToken = null;
                    FeatureClassDescription featureClassDescription = null;
                    FeatureClassToken createPollingFeatureClassToken = null;

                    bool buildSucceeded = false;

                    // The first builder runs only for a geodatabase created just now. If its Build
                    // fails, each error message is joined with a newline; a null error list gives
                    // an empty message. The method then returns false without adding the feature
                    // class.
                    if (!needBuild)
                    {
                        schemaBuilder = new SchemaBuilder(geodatabase);
                        buildSucceeded = schemaBuilder.Build();
                        if (!buildSucceeded)
                        {
                            IReadOnlyList<string> errors = schemaBuilder.ErrorMessages;
                            ServiceModule.ShowMsg(errors == null ? string.Empty : string.Join(Environment.NewLine, errors), MessageCategory.Error);
                            return false;
                        }
                    }

                    // A new SchemaBuilder is used for the feature class. Create only queues the
                    // description and returns a token; nothing is written until Build runs.
                    SchemaBuilder schemaBuilder2 = new SchemaBuilder(geodatabase);
                    featureClassDescription = new FeatureClassDescription("ServiceAreas", GetServiceAreaFields(), new ShapeDescription(GeometryType.Polygon, pSpatialRef));
                    createPollingFeatureClassToken = schemaBuilder2.Create(featureClassDescription);
                    buildSucceeded = schemaBuilder2.Build();

                    if (!buildSucceeded)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from opening, creating or building is shown as an error message,
                // and the method returns false.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Field schema for the "ServiceAreas" class: an AssetID text key, a Demand double, three
        /// numeric Custom slots and a text Custom4. None of these fields has an alias.
        /// </summary>
        private static List<FieldDescription> GetServiceAreaFields()
        {
            List<FieldDescription> fields = new List<FieldDescription>() { new FieldDescription("AssetID", FieldType.String) };
            fields.Add(new FieldDescription("Demand", FieldType.Double));
            fields.Add(new FieldDescription("Custom1", FieldType.Double));
            fields.Add(new FieldDescription("Custom2", FieldType.Double));
            fields.Add(new FieldDescription("Custom3", FieldType.Double));
            fields.Add(new FieldDescription("Custom4", FieldType.String));
            return fields;
        }

        /// <summary>
        /// Same steps as CreateServiceAreaGeodatabase, but adds a polyline feature class named
        /// "Connections" with the fields from GetConnectionFields.
        /// </summary>
        public static bool CreateServiceConnectionGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;

            try
            {
                FileGeodatabaseConnectionPath fileGeodatabaseConnectionPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                Geodatabase geodatabase = null;
                bool needBuild = false;

                // An existing geodatabase folder is reused, and the first empty build is skipped
                // for it, just as in the service area method.
                if (Directory.Exists(sGeoDBPath))
                {
                    geodatabase = new Geodatabase(fileGeodatabaseConnectionPath);
                    needBuild = true;
                }
                else
                {
                    geodatabase = SchemaBuilder.CreateGeodatabase(fileGeodatabaseConnectionPath);
                }

                if (geodatabase != null)
                {
                    SchemaBuilder schemaBuilder = null;
                    FeatureDatasetDescription createFeatureDatasetDescription = null;
                    FeatureDatasetToken createFeatureDatasetToken = null;
                    FeatureClassDescription featureClassDescription = null;
                    FeatureClassToken createPollingFeatureClassToken = null;

                    bool buildSucceeded = false;

                    if (!needBuild)
                    {
                        schemaBuilder = new SchemaBuilder(geodatabase);
                        buildSucceeded = schemaBuilder.Build();
                        if (!buildSucceeded)
                        {
                            IReadOnlyList<string> errors = schemaBuilder.ErrorMessages;
                            ServiceModule.ShowMsg(errors == null ? string.Empty : string.Join(Environment.NewLine, errors), MessageCategory.Error);
                            return false;
                        }
                    }

                    SchemaBuilder schemaBuilder2 = new SchemaBuilder(geodatabase);
                    // Polyline geometry in pSpatialRef. The field list begins with MeterID and
                    // then AssetID.
                    featureClassDescription = new FeatureClassDescription("Connections", GetConnectionFields(), new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                    createPollingFeatureClassToken = schemaBuilder2.Create(featureClassDescription);
                    buildSucceeded = schemaBuilder2.Build();

                    if (!buildSucceeded)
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
        /// Same steps as the other Create methods, but adds a point feature class named
        /// "MeterDisplay" with the fields from GetMeterFields.
        /// </summary>
        public static bool CreateMeterGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;

            try
            {
                FileGeodatabaseConnectionPath fileGeodatabaseConnectionPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                Geodatabase geodatabase = null;
                bool needBuild = false;

                if (Directory.Exists(sGeoDBPath))
                {
                    geodatabase = new Geodatabase(fileGeodatabaseConnectionPath);
                    needBuild = true;
                }
                else
                {
                    geodatabase = SchemaBuilder.CreateGeodatabase(fileGeodatabaseConnectionPath);
                }

                if (geodatabase != null)
                {
                    SchemaBuilder schemaBuilder = null;
                    FeatureDatasetDescription createFeatureDatasetDescription = null;
                    FeatureDatasetToken createFeatureDatasetToken = null;
                    FeatureClassDescription featureClassDescription = null;
                    FeatureClassToken createPollingFeatureClassToken = null;

                    bool buildSucceeded = false;

                    if (!needBuild)
                    {
                        schemaBuilder = new SchemaBuilder(geodatabase);
                        buildSucceeded = schemaBuilder.Build();
                        if (!buildSucceeded)
                        {
                            IReadOnlyList<string> errors = schemaBuilder.ErrorMessages;
                            ServiceModule.ShowMsg(errors == null ? string.Empty : string.Join(Environment.NewLine, errors), MessageCategory.Error);
                            return false;
                        }
                    }

                    SchemaBuilder schemaBuilder2 = new SchemaBuilder(geodatabase);
                    // Point geometry. The pressure aliases set in GetMeterFields travel with these
                    // field descriptions into the schema.
                    featureClassDescription = new FeatureClassDescription("MeterDisplay", GetMeterFields(), new ShapeDescription(GeometryType.Point, pSpatialRef));
                    createPollingFeatureClassToken = schemaBuilder2.Create(featureClassDescription);
                    buildSucceeded = schemaBuilder2.Build();

                    if (!buildSucceeded)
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
        /// Same steps as the other Create methods, but adds a point feature class named
        /// "HydrantDisplay" with the fields from GetHydrantFields.
        /// </summary>
        public static bool CreateHydrantGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;

            try
            {
                FileGeodatabaseConnectionPath fileGeodatabaseConnectionPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                Geodatabase geodatabase = null;
                bool needBuild = false;

                if (Directory.Exists(sGeoDBPath))
                {
                    geodatabase = new Geodatabase(fileGeodatabaseConnectionPath);
                    needBuild = true;
                }
                else
                {
                    geodatabase = SchemaBuilder.CreateGeodatabase(fileGeodatabaseConnectionPath);
                }

                if (geodatabase != null)
                {
                    SchemaBuilder schemaBuilder = null;
                    FeatureDatasetDescription createFeatureDatasetDescription = null;
                    FeatureDatasetToken createFeatureDatasetToken = null;
                    FeatureClassDescription featureClassDescription = null;
                    FeatureClassToken createPollingFeatureClassToken = null;

                    bool buildSucceeded = false;

                    if (!needBuild)
                    {
                        schemaBuilder = new SchemaBuilder(geodatabase);
                        buildSucceeded = schemaBuilder.Build();
                        if (!buildSucceeded)
                        {
                            IReadOnlyList<string> errors = schemaBuilder.ErrorMessages;
                            ServiceModule.ShowMsg(errors == null ? string.Empty : string.Join(Environment.NewLine, errors), MessageCategory.Error);
                            return false;
                        }
                    }

                    SchemaBuilder schemaBuilder2 = new SchemaBuilder(geodatabase);
                    // Point geometry in pSpatialRef, with the hydrant field list that has sixteen
                    // fields.
                    featureClassDescription = new FeatureClassDescription("HydrantDisplay", GetHydrantFields(), new ShapeDescription(GeometryType.Point, pSpatialRef));
                    createPollingFeatureClassToken = schemaBuilder2.Create(featureClassDescription);
                    buildSucceeded = schemaBuilder2.Build();

                    if (!buildSucceeded)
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
        /// Fields for the "Connections" lines: MeterID and AssetID as text, Custom1 to Custom3 as
        /// doubles and Custom4 as text, with no aliases.
        /// </summary>
        private static List<FieldDescription> GetConnectionFields()
        {
            List<FieldDescription> fields = new List<FieldDescription>() { new FieldDescription("MeterID", FieldType.String) };
            fields.Add(new FieldDescription("AssetID", FieldType.String));
            fields.Add(new FieldDescription("Custom1", FieldType.Double));
            fields.Add(new FieldDescription("Custom2", FieldType.Double));
            fields.Add(new FieldDescription("Custom3", FieldType.Double));
            fields.Add(new FieldDescription("Custom4", FieldType.String));
            return fields;
        }

        /// <summary>
        /// Fields for "MeterDisplay". Custom1 to Custom3 keep their generic physical names but get
        /// display aliases. Code that writes by field name must still use "Custom1", "Custom2" and
        /// "Custom3", not the alias text.
        /// </summary>
        private static List<FieldDescription> GetMeterFields()
        {
            List<FieldDescription> fields = new List<FieldDescription>() { new FieldDescription("MeterID", FieldType.String) };
            fields.Add(new FieldDescription("AssetID", FieldType.String));
            fields.Add(new FieldDescription("Elevation", FieldType.Double));
            fields.Add(new FieldDescription("Pressure", FieldType.Double));

            // The alias changes only the label a user sees. The stored column is still named
            // Custom1.
            var min_pressure = new FieldDescription("Custom1", FieldType.Double);
            min_pressure.AliasName = "Min Pressure";
            fields.Add(min_pressure);

            var max_pressure = new FieldDescription("Custom2", FieldType.Double);
            max_pressure.AliasName = "Max Pressure";
            fields.Add(max_pressure);

            var avg_pressure = new FieldDescription("Custom3", FieldType.Double);
            avg_pressure.AliasName = "Avg Pressure";
            fields.Add(avg_pressure);

            fields.Add(new FieldDescription("Custom4", FieldType.String));
            return fields;
        }

        /// <summary>
        /// Fields for "HydrantDisplay". Names are kept exactly as written, including
        /// PrecentRequired, so code that reads or writes these columns has to match them character
        /// for character.
        /// </summary>
        private static List<FieldDescription> GetHydrantFields()
        {
            List<FieldDescription> fields = new List<FieldDescription>() { new FieldDescription("HydrantID", FieldType.String) };
            fields.Add(new FieldDescription("SafetyRating", FieldType.String));
            fields.Add(new FieldDescription("FireflowRequired", FieldType.Double));
            fields.Add(new FieldDescription("AvailableFireflow", FieldType.Double));
            fields.Add(new FieldDescription("PrecentRequired", FieldType.Double));
            fields.Add(new FieldDescription("StaticPressure", FieldType.Double));
            fields.Add(new FieldDescription("ResidualPressure", FieldType.Double));
            fields.Add(new FieldDescription("MaxFireflow", FieldType.Double));
            fields.Add(new FieldDescription("CriticalNode", FieldType.String));
            fields.Add(new FieldDescription("CriticalPressure", FieldType.Double));
            fields.Add(new FieldDescription("CriticalPipe", FieldType.String));
            fields.Add(new FieldDescription("CriticalVelocity", FieldType.Double));
            fields.Add(new FieldDescription("Custom1", FieldType.Double));
            fields.Add(new FieldDescription("Custom2", FieldType.Double));
            // In this list Custom3 is a text field. In the service area, connection and meter
            // lists it is a double.
            fields.Add(new FieldDescription("Custom3", FieldType.String));
            fields.Add(new FieldDescription("Custom4", FieldType.String));
            return fields;
        }
        
        /// <summary>
        /// Asynchronous version for a point class named "Temperature". Its whole body runs inside
        /// QueuedTask.Run. There is no try/catch, so an exception reaches the caller through the
        /// awaited task instead of going to ShowMsg.
        /// </summary>
        public static async Task<bool> CreateTemperatureGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            return await QueuedTask.Run(() =>
            {
                FileGeodatabaseConnectionPath fileGeodatabaseConnectionPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                Geodatabase geodatabase = null;

                // This method has no needBuild flag and no first build. A new or existing
                // geodatabase goes straight to the single builder below.
                if (Directory.Exists(sGeoDBPath))
                {
                    geodatabase = new Geodatabase(fileGeodatabaseConnectionPath);
                }
                else
                {
                    geodatabase = SchemaBuilder.CreateGeodatabase(fileGeodatabaseConnectionPath);
                }

                SchemaBuilder schemaBuilder = new SchemaBuilder(geodatabase);
                // The field list comes from GetPointTemperatureFields, which this file does not
                // define.
                FeatureClassDescription  featureClassDescription = new FeatureClassDescription("Temperature", GetPointTemperatureFields(), new ShapeDescription(GeometryType.Point, pSpatialRef));
                FeatureClassToken createPollingFeatureClassToken = schemaBuilder.Create(featureClassDescription);
                bool buildSucceeded = schemaBuilder.Build();

                if (!buildSucceeded)
                {
                    return true;
                }

                return true;
            });
        }

        /// <summary>
        /// Builds a field list from the public properties of ModelResult, in the order reflection
        /// returns them. .NET does not guarantee that order, so a maintainer should not rely on
        /// field positions.
        /// </summary>
        private static List<FieldDescription> GetFailurePredictFields()
        {
            List<FieldDescription> fields = new List<FieldDescription>();

            var pModelResult = new ModelResult();
            PropertyInfo[] infos = pModelResult.GetType().GetProperties();
            if (fields != null)
            {
                foreach (PropertyInfo prop in infos)
                {
                    // ID is left out, so the table gets no column for it.
                    if (prop.Name == "ID") continue;

                    // Names that ContainsField reports as already present in the list are skipped,
                    // so each property name is added once.
                    if (ContainsField(fields, prop.Name)) continue;

                    // Only float and bool get their own types. float becomes Double and bool
                    // becomes SmallInteger. Every other type, including int and double, becomes a
                    // String field. For example, an int property ends up as text.
                    if (prop.PropertyType == typeof(float))
                    {
                        fields.Add(new FieldDescription(prop.Name, FieldType.Double));
                    }
                    else if (prop.PropertyType == typeof(bool))
                    {
                        fields.Add(new FieldDescription(prop.Name, FieldType.SmallInteger));
                    }
                    else
                    {
                        fields.Add(new FieldDescription(prop.Name, FieldType.String));
                    }
                }
            }

            return fields;
        }

        /// <summary>
        /// Builds the risk result fields from RiskResult by reflection. pRiskInfo supplies the
        /// alias names and the LOF/COF counts. bRemoveRiskFields drops numbered LOF/COF columns
        /// that go past those counts.
        /// </summary>
        private static List<FieldDescription> GetRiskFields(RiskInfo pRiskInfo=null, bool bRemoveRiskFields = false)
        {
            List<FieldDescription> fields = new List<FieldDescription>();

            var pRiskResult = new RiskResult();
            PropertyInfo[] infos = pRiskResult.GetType().GetProperties();
            if (fields != null)
            {
                int nLOFCount = 0;
                int nCOFCount = 0;
                Dictionary<string, string> pFieldDic = null;
                // With no pRiskInfo there are no aliases and both counts stay 0. In that case, if
                // bRemoveRiskFields is set, every LOF or COF field whose parsed number is positive
                // is dropped.
                if (pRiskInfo != null)
                {
                    pFieldDic = pRiskInfo.GetLOFCOFAlias();
                    if (pRiskInfo.LOFList != null) nLOFCount = pRiskInfo.LOFList.Count;
                    if (pRiskInfo.COFList != null) nCOFCount = pRiskInfo.COFList.Count;
                }

                foreach (PropertyInfo prop in infos)
                {
                    // Raw input values and Length are left out, as is ID.
                    if (prop.Name == "ID" || prop.Name == "COFInputValue" || prop.Name == "LOFInputValue" || prop.Name == "Length") continue;

                    if (ContainsField(fields, prop.Name)) continue;

                    if (prop.PropertyType == typeof(float))
                    {
                        var pField = new FieldDescription(prop.Name, FieldType.Double);
                        // The summary LOF field always gets the alias "Normalized LOF" and is
                        // added at once. Because of the continue, the remove filter and the alias
                        // dictionary are never applied to it.
                        if (prop.Name == "LOF")
                        {
                            pField.AliasName = "Normalized LOF";
                            fields.Add(pField);
                            continue;
                        }

                        // This filter applies only to float properties whose names start with LOF
                        // or COF.
                        if (bRemoveRiskFields)
                        {
                            string fieldName = prop.Name;
                            if (fieldName.IndexOf("LOF") == 0)
                            {
                                // The number after the prefix is compared with the LOF count from
                                // pRiskInfo, and 0 is used when it cannot be parsed. For example,
                                // with three LOF entries a parsed 4 is dropped and a parsed 3 is
                                // kept. A fallback of 0 never goes over the count, so those fields
                                // stay.
                                int nCount = StringHandling.Str2Int(StringHandling.TrimFirstToken(fieldName, "LOF"), 0);
                                if (nCount > nLOFCount)
                                {
                                    continue;
                                }
                            }
                            else if (fieldName.IndexOf("COF") == 0)
                            {
                                // Same rule for COF-prefixed names, using the COF count.
                                int nCount = StringHandling.Str2Int(StringHandling.TrimFirstToken(fieldName, "COF"), 0);
                                if (nCount > nCOFCount)
                                {
                                    continue;
                                }
                            }
                        }

                        // Aliases from GetLOFCOFAlias are applied only to float fields, and only
                        // when the property name is a key in the dictionary. Other names keep no
                        // alias.
                        if (pFieldDic!=null)
                            if(pFieldDic.ContainsKey(prop.Name)) pField.AliasName = pFieldDic[prop.Name];

                        fields.Add(pField);
                    }
                    else if (prop.PropertyType == typeof(string))
                    {
                        fields.Add(new FieldDescription(prop.Name, FieldType.String));
                    }
                    else if (prop.Name == "LOFLevel" || prop.Name == "COFLevel")
                    {
                        fields.Add(new FieldDescription(prop.Name, FieldType.String));
                    }
                    else
                    {
                        // Any other type, such as int, enum or bool, is stored as Integer.
                        fields.Add(new FieldDescription(prop.Name, FieldType.Integer));
                    }

                    // After RiskLevel, an extra RiskCategory text column is added. It has no
                    // matching property, so it always comes straight after RiskLevel in the list.
                    if(prop.Name == "RiskLevel")
                    {
                        fields.Add(new FieldDescription("RiskCategory", FieldType.String));
                    }
                }
            }

            return fields;
        }

        /// <summary>
        /// Builds LCCA rehab plan fields from LCCARehabPlan properties, leaving out UID and
        /// LifeCycleCost. Both float and double become Double, string becomes String, and every
        /// other type becomes Integer.
        /// </summary>
        private static List<FieldDescription> GetLCCAFields()
        {
            List<FieldDescription> fields = new List<FieldDescription>();

            var pRehabModel = new LCCARehabPlan();
            PropertyInfo[] infos = pRehabModel.GetType().GetProperties();
            if (fields != null)
            {
                foreach (PropertyInfo prop in infos)
                {
                    // Properties skipped here get no column. Values for them have to be stored
                    // somewhere else, or not at all.
                    if (prop.Name == "UID" || prop.Name == "LifeCycleCost") continue;

                    if (ContainsField(fields, prop.Name)) continue;

                    if (prop.PropertyType == typeof(float) || prop.PropertyType == typeof(double))
                    {
                        fields.Add(new FieldDescription(prop.Name, FieldType.Double));
                    }
                    else if (prop.PropertyType == typeof(string))
                    {
                        fields.Add(new FieldDescription(prop.Name, FieldType.String));
                    }
                    else
                    {
                        fields.Add(new FieldDescription(prop.Name, FieldType.Integer));
                    }
                }
            }

            return fields;
        }

        /// <summary>
        /// Same mapping as GetLCCAFields, but based on RehabPlan, and it leaves out UID and
        /// AssetType.
        /// </summary>
        private static List<FieldDescription> GetRehabFields()
        {
            List<FieldDescription> fields = new List<FieldDescription>();

            var pRehabModel = new RehabPlan();
            PropertyInfo[] infos = pRehabModel.GetType().GetProperties();
            if (fields != null)
            {
                foreach (PropertyInfo prop in infos)
                {
                    if (prop.Name == "UID" || prop.Name == "AssetType") continue;

                    if (ContainsField(fields, prop.Name)) continue;

                    // A bool or DateTime property falls through to the Integer branch, because
                    // only floating-point types and strings are checked.
                    if (prop.PropertyType == typeof(float) || prop.PropertyType == typeof(double))
                    {
                        fields.Add(new FieldDescription(prop.Name, FieldType.Double));
                    }
                    else if (prop.PropertyType == typeof(string))
                    {
                        fields.Add(new FieldDescription(prop.Name, FieldType.String));
                    }
                    else
                    {
                        fields.Add(new FieldDescription(prop.Name, FieldType.Integer));
                    }
                }
            }

            return fields;
        }

        /// <summary>
        /// Manhole inspection fields are built in two parts. First comes a fixed block of fifteen
        /// score and cost fields with no aliases. Then reflection over ManholeInspection adds only
        /// the properties listed in the configured field display infos, and each of those gets its
        /// caption as its alias.
        /// </summary>
        private static List<FieldDescription> GetManholeInspectionFields()
        {
            List<FieldDescription> fields = new List<FieldDescription>();
            // The key column here is spelled AssetId. The name check further down is
            // case-sensitive, so a property spelled differently would be added as a second column.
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

            var pInspection = new ManholeInspection();
            PropertyInfo[] infos = pInspection.GetType().GetProperties();
            List<FieldDisplayInfo> allFields = null;
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            // If the asset registry has no manhole inspection field configuration, the defaults
            // from ManholeInspection are used. Because of this fallback, allFields is never null
            // when it is searched below.
            if (pAssetRegInfo.ManholeInspFldInfos == null)
                    allFields = ManholeInspection.GetDefaultFieldInfos();
            else
                allFields = pAssetRegInfo.ManholeInspFldInfos;

            for (int i = 0; i < infos.Length; i++)
            {
                PropertyInfo prop = infos[i];
                
                // UID, InspectionID and Shape never become reflected columns. InspectionID already
                // comes from the fixed block above.
                if (prop.Name == "UID" || prop.Name == "InspectionID" || prop.Name == "Shape") continue;

                // Any property already covered by a fixed field is skipped, so the fixed
                // definition and its type win.
                if (fields.Any(p=>p.Name == prop.Name)) continue;

                // Only properties that have a display info with the same name are added. This is
                // what lets the configuration limit which inspection attributes become columns.
                FieldDisplayInfo findInfo = allFields.FirstOrDefault(p => p.Name == prop.Name);
                if (findInfo == null) continue;

                FieldDescription fieldDescription = null;
                // string becomes String, int and long become Integer, float and double become
                // Double, and bool becomes SmallInteger.
                if (prop.PropertyType == typeof(string))
                {
                    fieldDescription = new FieldDescription(prop.Name, FieldType.String);
                }
                else if (prop.PropertyType == typeof(long) || prop.PropertyType == typeof(int))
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

                // Any other property type, such as DateTime, gets no column, even if it is listed
                // in the configuration.
                if (fieldDescription == null) continue;

                // The configured caption becomes the alias, so the field shows the same label as
                // the inspection display settings.
                fieldDescription.AliasName = findInfo.Caption;

                fields.Add(fieldDescription);
            }

            return fields;
        }
    }
}
