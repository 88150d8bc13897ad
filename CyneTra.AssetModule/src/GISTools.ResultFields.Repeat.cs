/*
 * Builds the schema that analysis results are exported into: a file geodatabase holding one
 * feature class per requested result kind. CreateExportGeodatabase opens or creates the
 * geodatabase and queues every requested feature class on a single SchemaBuilder, then commits
 * them all with one Build call. Field lists come either from fixed column sets or from reflection
 * over the public properties of a result class, mapped to geodatabase field types.
 * DeleteFeatureClassAsync removes a single feature class. All geodatabase work runs inside
 * QueuedTask.Run, the ArcGIS Pro worker thread that the Core data API calls need.
 */
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Data.Exceptions;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.CIM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.Core.Survey;
using CyneTra.Core.Common;
using System.Threading.Tasks;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Rehab;
using ArcGIS.Core.Data.Raster;
using CyneTra.Calculator;
using CyneTra.Calculator.Sewer;
using CyneTra.Calculator.Water;
namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// Returns the fixed score, cost and length columns first. It then adds one column for each
        /// public property of Inspection that also has an entry in the display settings, so the
        /// order is the fixed list followed by reflection order.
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
            
            // Inspection column
            Inspection pInspection = new Inspection();
            // The property list comes from a fresh Inspection instance, so its runtime type is
            // Inspection.
            PropertyInfo[] propertys = pInspection.GetType().GetProperties();
            List<FieldDisplayInfo> fieldDisplayInfos = null;
            AssetRegInfo pAssetInfo = AssetService.GetInstance().AssetRegInfo;
            // Falls back to Inspection's default field infos when the registry holds no customised
            // list, so fieldDisplayInfos is set before FirstOrDefault is called on it below.
            if (pAssetInfo.PipeInspFldInfos == null)
                fieldDisplayInfos = Inspection.GetDefaultFieldInfos();
            else
                fieldDisplayInfos = pAssetInfo.PipeInspFldInfos;

            foreach (PropertyInfo prop in propertys)
            {
                // InspectionID is already among the fixed columns, and the feature class geometry
                // comes from the ShapeDescription, so these property names never become extra
                // columns.
                if (prop.Name== "UID" || prop.Name=="InspectionID" || prop.Name == "Shape")
                    continue;
                // If a property shares its name with a fixed column, the fixed column and its type
                // are kept, and no duplicate field name is queued.
                if (fields.Any(p => p.Name == prop.Name))
                    continue;
                // Only properties named in the display infos are exported; the name match is exact
                // and case-sensitive.
                FieldDisplayInfo fieldDisplayInfo = fieldDisplayInfos.FirstOrDefault(p => p.Name == prop.Name);
                if (fieldDisplayInfo == null)
                    continue;
                FieldDescription fieldDescription = null;
                // Maps the CLR type to a field type. Any type not listed, such as an enum, decimal
                // or Nullable<int>, leaves fieldDescription null, and the property is skipped by
                // the check further down.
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
                    // Boolean properties are stored as SmallInteger columns.
                    fieldDescription = new FieldDescription(prop.Name, FieldType.SmallInteger);
                }
                else if (prop.PropertyType == typeof(DateTime))
                {
                    // A DateTime property named "Time" gets a String column, and every other
                    // DateTime property gets a Date column.
                    if (prop.Name == "Time")
                        fieldDescription = new FieldDescription(prop.Name, FieldType.String);
                    else
                        fieldDescription = new FieldDescription(prop.Name, FieldType.Date);
                }
                if (fieldDescription == null)
                    continue;
                // The column keeps the property name as its field name and shows the configured
                // caption as its alias.
                fieldDescription.AliasName = fieldDisplayInfo.Caption;
                fields.Add(fieldDescription);
            }
            return fields;
        }

        /// <summary>
        /// Builds one column for each public property of RULResult except UID and AssetType. float
        /// and double map to Double, string maps to String, and any other type, such as int, long
        /// or bool, gets an Integer column.
        /// </summary>
        private static List<FieldDescription> GetRULFields()
        {
            var fields = new List<FieldDescription>();

            RULResult pRULResult = new RULResult();
            PropertyInfo[] propertys = pRULResult.GetType().GetProperties();

            if (fields != null)
            {
                foreach (PropertyInfo prop in propertys)
                {
                    if (prop.Name == "UID" || prop.Name == "AssetType")
                        continue;

                    // Skips a property when ContainsField reports that its name is already in the
                    // list.
                    if (ContainsField(fields, prop.Name))
                        continue;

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
        /// Returns true when there is nothing to delete, either because the folder or the feature
        /// class is missing. It returns false only when Build fails or an exception is caught, and
        /// the exception message goes to debug output only.
        /// </summary>
        public static async Task<bool> DeleteFeatureClassAsync(string sGeoDBPath, string featureClassName)
        {
            // A file geodatabase is a folder on disk, so a missing folder means there is no
            // feature class to remove, and the call reports success.
            if (!Directory.Exists(sGeoDBPath)) return true;

            return await QueuedTask.Run(() =>
            {
                try
                {
                    Geodatabase geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath)));
                    // FeatureClassExists turns any lookup exception into false, so an unknown name
                    // leads to the early true return here rather than to the catch block.
                    if (!FeatureClassExists(geodatabase, featureClassName))
                        return true;

                    using (FeatureClassDefinition existingFeatureClass = geodatabase.GetDefinition<FeatureClassDefinition>(featureClassName))
                    {
                        if (existingFeatureClass == null)
                            return true;

                        SchemaBuilder schemaBuilder = new SchemaBuilder(geodatabase);
                        // Δημιουργία του αντικειμένου FeatureClassDescription από το υπάρχον feature class
                        FeatureClassDescription featureClassDescription = new FeatureClassDescription(existingFeatureClass);

                        // Διαγραφή του υπάρχοντος feature class
                        schemaBuilder.Delete(featureClassDescription);
                        // Delete only queues the removal, and the geodatabase changes when Build
                        // runs. A false result from Build is returned to the caller.
                        bool schemaResult = schemaBuilder.Build();
                        if (!schemaResult)
                        {
                            return false;
                        }
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine("Error: " + ex.Message);
                    return false;
                }
            });

        }

        /// <summary>
        /// Any exception from GetDefinition, including the one raised for a name that is not in the
        /// geodatabase, reads as "does not exist". The definition handle is disposed by the using
        /// block.
        /// </summary>
        private static bool FeatureClassExists(Geodatabase geodatabase, string featureClassName)
        {
            try
            {
                using (FeatureClassDefinition featureClass = geodatabase.GetDefinition<FeatureClassDefinition>(featureClassName))
                {
                    return featureClass != null;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Creates the export geodatabase and its feature classes.
        /// </summary>
        /// <param name="sGeoDBPath">Path to DB</param>
        /// <param name="pSpatialRef">Spatial ref</param>
        public static async Task<bool> CreateExportGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef, bool bFailurePredict, bool bRisk, bool bLCCA, bool bRehab, bool bInspection, 
            bool bRUL, bool bDigitalTwin, RiskInfo pRiskInfo=null, bool bRemoveRiskFields = false)
        {
           // Each boolean flag adds one feature class, or one feature dataset for the digital
           // twin, to the same SchemaBuilder. Nothing is written until the single Build call at
           // the end.
           return await QueuedTask.Run(() =>
           {
               bool isExist = false;
               Geodatabase geodatabase = null;
               try
               {
                   // Opens an existing geodatabase folder or creates a new one. Any exception
                   // here, such as a malformed path, is shown to the user and returns false before
                   // any schema work starts.
                   if (Directory.Exists(sGeoDBPath))
                   {
                       geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath)));
                       isExist = true;
                   }
                   else
                   {
                       var connection = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                       geodatabase = SchemaBuilder.CreateGeodatabase(connection);
                   }
               }
               catch (Exception ex)
               {
                   ServiceModule.ShowMsg(ex.Message, MessageCategory.Error, null);
                   return false;
               }

               // One builder collects every Create call below, so all requested classes are
               // committed together by the final Build.
               SchemaBuilder builder = new SchemaBuilder(geodatabase);

               //Create the Import Table 
               if (bFailurePredict)
               {
                  // The failure prediction class is always named PipeFailurePrediction with
                  // polyline geometry, whatever the active asset type.
                  FeatureClassDescription importTableDescription = new FeatureClassDescription("PipeFailurePrediction", GetFailurePredictFields(),
                       new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                  FeatureClassToken token1 = builder.Create(importTableDescription);
               }
               if (bRisk)
               {
                    // The class name comes from the active asset type. An empty name or "Conduit"
                    // becomes "Pipe", so "Conduit" yields "PipeRisk", and a node type named
                    // "Manhole" would yield "ManholeRisk". Node types get Point geometry and all
                    // others get Polyline.
                    int iType = AssetService.GetInstance().AssetRegInfo.GetActiveAssetType();
                    string assetName = AssetService.GetInstance().AssetRegInfo.GetActiveAssetTypeName();
                    if (string.IsNullOrEmpty(assetName) || assetName == "Conduit")
                        assetName = "Pipe";
                    FeatureClassDescription importTableDescription = null;
                    if (AssetService.GetInstance().AssetRegInfo.IsNode(iType))
                    {
                        // pRiskInfo and bRemoveRiskFields are passed straight to GetRiskFields,
                        // which decides the risk columns.
                        importTableDescription = new FeatureClassDescription(assetName+"Risk", GetRiskFields(pRiskInfo, bRemoveRiskFields),
                              new ShapeDescription(GeometryType.Point, pSpatialRef));
                    }
                    else
                    {
                        importTableDescription = new FeatureClassDescription(assetName + "Risk", GetRiskFields(pRiskInfo, bRemoveRiskFields),
                          new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                    }
                    FeatureClassToken token2 = builder.Create(importTableDescription);
               }
               if (bLCCA)
               {
                  // The LCCA and rehab classes are always fixed "Pipe" polyline classes.
                  FeatureClassDescription importTableDescription = new FeatureClassDescription("PipeLCCA", GetLCCAFields(),
                       new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                  FeatureClassToken token3 = builder.Create(importTableDescription);
               }
               if (bRehab)
               {
                   FeatureClassDescription importTableDescription = new FeatureClassDescription("PipeRehab", GetRehabFields(),
                       new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                   FeatureClassToken token1 = builder.Create(importTableDescription);
               }
               if (bInspection)
               {
                   // Node asset types use GetManholeInspectionFields, while all other types use
                   // the reflection-built pipe inspection fields above. The naming follows the
                   // same "Conduit" to "Pipe" rule used for risk.
                   int iType = AssetService.GetInstance().AssetRegInfo.GetActiveAssetType();
                   string assetName = AssetService.GetInstance().AssetRegInfo.GetActiveAssetTypeName();
                   if (string.IsNullOrEmpty(assetName) || assetName == "Conduit")
                       assetName = "Pipe";
                   FeatureClassDescription importTableDescription = null;
                   if (AssetService.GetInstance().AssetRegInfo.IsNode(iType))
                   {
                       importTableDescription = new FeatureClassDescription(assetName + "Inspection", GetManholeInspectionFields(),
                             new ShapeDescription(GeometryType.Point, pSpatialRef));
                   }
                   else
                   {
                       importTableDescription = new FeatureClassDescription(assetName+"Inspection", GetPipeInspectionFields(),
                            new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                   }
                   FeatureClassToken token3 = builder.Create(importTableDescription);
               }
               if (bRUL)
               {
                    // Node and non-node RUL classes share the same field list from GetRULFields
                    // and differ only in geometry type.
                    int iType = AssetService.GetInstance().AssetRegInfo.GetActiveAssetType();
                    string assetName = AssetService.GetInstance().AssetRegInfo.GetActiveAssetTypeName();
                    if (string.IsNullOrEmpty(assetName) || assetName == "Conduit")
                        assetName = "Pipe";
                    FeatureClassDescription importTableDescription = null;
                    if (AssetService.GetInstance().AssetRegInfo.IsNode(iType))
                    {
                        importTableDescription = new FeatureClassDescription(assetName+"RUL", GetRULFields(),
                              new ShapeDescription(GeometryType.Point, pSpatialRef));
                    }
                    else
                    {
                        importTableDescription = new FeatureClassDescription(assetName+"RUL", GetRULFields(),
                              new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                    }
                    FeatureClassToken token2 = builder.Create(importTableDescription);
               }
               if (bDigitalTwin)
               {
                    // Creates a network feature dataset named WaterNetwork or SewerNetwork and
                    // then one class inside it per asset enum value, named after that value with
                    // "_Output" appended.
                    AssetRegInfo info = AssetService.GetInstance().AssetRegInfo;

                    if (info.IsWater())
                    {
                        string name = "WaterNetwork";
                        FeatureDatasetDescription featureDatasetDescription = new FeatureDatasetDescription(name, pSpatialRef);
                        FeatureDatasetToken token = builder.Create(featureDatasetDescription);
                        // Walks the enum downward from PipeLink to Hydrant. Values up to
                        // JunctionNode become point classes, and values above it become polyline
                        // classes.
                        for (WaterAssetType idx = WaterAssetType.PipeLink; idx >= WaterAssetType.Hydrant; idx--)
                        {
                            string strName =idx.ToString()+ "_Output";

                            if (idx <= WaterAssetType.JunctionNode)
                            {
                                FeatureClassDescription importTableDescription = new FeatureClassDescription(strName, GetWaterModelFields(idx, false, true, true),
                                    new ShapeDescription(GeometryType.Point, pSpatialRef));
                                // Passing a FeatureDatasetDescription built from the token places
                                // the class inside the dataset. Classes in a feature dataset share
                                // its spatial reference, and here both use pSpatialRef.
                                FeatureClassToken token1 = builder.Create(
                                    new FeatureDatasetDescription(token),
                                    importTableDescription);
                            }
                            else
                            {
                                FeatureClassDescription importTableDescription = new FeatureClassDescription(strName, GetWaterModelFields(idx, false, true, true),
                                     new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                                FeatureClassToken token1 = builder.Create(
                                    new FeatureDatasetDescription(token),
                                    importTableDescription);
                            }
                        }
                    }
                    else
                    {
                        string name = "SewerNetwork";
                        FeatureDatasetDescription featureDatasetDescription = new FeatureDatasetDescription(name, pSpatialRef);
                        FeatureDatasetToken token = builder.Create(featureDatasetDescription);

                        // Walks the enum downward from OutputNode to Manhole. Values up to Weir,
                        // and OutputNode itself, become point classes. Pumps becomes a polygon
                        // class only when it sorts above Weir, because the first test runs first.
                        // Every other value becomes a polyline class.
                        for (SewerAssetType idx = SewerAssetType.OutputNode; idx >= SewerAssetType.Manhole; idx--)
                        {
                            string strName = idx.ToString()+ "_Output";
                            if (idx <= SewerAssetType.Weir || idx == SewerAssetType.OutputNode)
                            {
                                FeatureClassDescription importTableDescription = new FeatureClassDescription(strName, GetSewerModelFields(idx, false, true),
                                    new ShapeDescription(GeometryType.Point, pSpatialRef));
                                FeatureClassToken token1 = builder.Create(
                                    new FeatureDatasetDescription(token),
                                    importTableDescription);
                            }
                            else if (idx == SewerAssetType.Pumps)
                            {
                                FeatureClassDescription importTableDescription = new FeatureClassDescription(strName, GetSewerModelFields(idx, false, true),
                                     new ShapeDescription(GeometryType.Polygon, pSpatialRef));
                                FeatureClassToken token1 = builder.Create(
                                    new FeatureDatasetDescription(token),
                                    importTableDescription);
                            }
                            else
                            {
                                FeatureClassDescription importTableDescription = new FeatureClassDescription(strName, GetSewerModelFields(idx, false, true),
                                     new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                                FeatureClassToken token1 = builder.Create(
                                    new FeatureDatasetDescription(token),
                                    importTableDescription);
                            }
                        }
                    }
               }
               // Build commits every queued create at once. Error messages are shown only when the
               // geodatabase was newly created; if it already existed, a failed Build still
               // returns true and shows nothing.
               if (!builder.Build())
               {
                   if (!isExist)
                   {
                       IReadOnlyList<string> errors = builder.ErrorMessages;
                       if (errors != null)
                       {
                           foreach (var error in errors)
                           {
                               ServiceModule.ShowMsg(error, MessageCategory.Error, null);
                           }
                       }
                       return false;
                   }
               }
               return true;
           });
        }
    }
}
