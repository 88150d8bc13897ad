/*
 * Builds the file-geodatabase schemas used for asset display layers. For each asset level, a
 * method opens or creates a file geodatabase at a folder path and uses a SchemaBuilder to create
 * one feature class. The attribute list for that class comes from a matching private field-list
 * method. The defect and temperature builders run on the ArcGIS Pro worker thread through
 * QueuedTask, while the service-area, connection, lateral, meter and hydrant builders run on the
 * caller's thread and report failures through ServiceModule.ShowMsg. Risk and failure-prediction
 * field lists are derived by reflection, mapping each result property's .NET type to a geodatabase
 * field type.
 */
using CoreGeodatabase = ArcGIS.Core.Data.Geodatabase;
using CoreFeatureClass = ArcGIS.Core.Data.FeatureClass;
using CoreFeatureClassDefinition = ArcGIS.Core.Data.FeatureClassDefinition;
using CoreDatastore = ArcGIS.Core.Data.Datastore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CyneTra.Application;
using CyneTra.Core.Common;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Data.Exceptions;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.Info;
using DevExpress.XtraGrid.Views.Grid;
using System.Threading.Tasks;
using System.Diagnostics;
using CyneTra.Core.Utl;
using ArcGIS.Core.Events;
using System.Data.SqlTypes;
using TelraTec.Model;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;
using FieldType = ArcGIS.Core.Data.FieldType;
using CyneTra.Core.Risk;
using ArcGIS.Desktop.Editing;

namespace CyneTra.AssetModule 
{
    public partial class GISTools
    {      
        /// <summary>
        /// Ensures that a PointDefect feature class exists in the geodatabase at sGeoDBPath with a
        /// spatial reference equal to pSpatialRef. An existing class that matches is kept with its
        /// rows. Otherwise its map layers are removed, it is dropped and it is recreated empty. The
        /// geodatabase is only opened here, never created, so a missing one raises an exception
        /// that ends in false. The optional pMap is used only to unload layers before a drop.
        /// </summary>
        public static async Task<bool> CreateDefectGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef, Map pMap = null)
        {
            // Geodatabase, schema and layer calls below need the worker thread that QueuedTask
            // supplies. The awaited bool is whatever the lambda returns.
            return await QueuedTask.Run(() =>
            {
                try
                {
                    // A spatial reference is needed both for the comparison with the existing
                    // class and for the new shape description, so a null one stops everything
                    // before the geodatabase is opened.
                    if (pSpatialRef == null) return false;

                    using CoreGeodatabase pGeoDB = new CoreGeodatabase(new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath)));

                    // This inner try separates "class absent or unreadable" from real failures.
                    // Any exception here, including GetDefinition failing because PointDefect does
                    // not exist yet, is swallowed, and control moves on to creation.
                    try
                    {
                        using CoreFeatureClassDefinition pExistingFeatureClassDef = pGeoDB.GetDefinition<CoreFeatureClassDefinition>("PointDefect");

                        // If the existing definition has no spatial reference, this yields null,
                        // which is treated like a mismatch and leads to the drop below.
                        SpatialReference existingSpatialRef = pExistingFeatureClassDef?.GetSpatialReference();
                        // When IsEqual reports the same coordinate system, nothing is rebuilt and
                        // the existing features survive.
                        if (existingSpatialRef != null && existingSpatialRef.IsEqual(pSpatialRef))
                        {
                            return true;
                        }

                        // Coordinate system differs from the current map / projection.
                        // Remove any loaded layer referencing this defect FC and fully drop the feature class
                        // so it can be rebuilt with the desired coordinate system.
                        RemoveGeneratedFeatureClassLayers(pMap, sGeoDBPath, "PointDefect");

                        // A builder separate from the create builder commits the delete on its own
                        // before the new class is described.
                        SchemaBuilder pDropBuilder = new SchemaBuilder(pGeoDB);

                        // The delete description is made from the existing definition, which is
                        // still undisposed inside this using scope, so it names exactly the class
                        // to remove.
                        pDropBuilder.Delete(new FeatureClassDescription(pExistingFeatureClassDef));

                        // A failed drop returns false immediately instead of going on to create a
                        // second PointDefect next to the old one.
                        if (!pDropBuilder.Build())
                        {
                            return false;
                        }
                    }
                    catch
                    {
                        // FC may not exist yet; fall through to create.
                    }

                    // Reached when the class was missing, unreadable or has just been dropped.
                    SchemaBuilder pSchemaBuilder = new SchemaBuilder(pGeoDB);

                    // The shape is Multipoint, so a defect at a single location must still be
                    // written as a one-point multipoint. The attributes come from
                    // GetPointDefectFields.
                    FeatureClassDescription pFeatClassDefDesc = new FeatureClassDescription(
                        "PointDefect",
                        GetPointDefectFields(),
                        new ShapeDescription(GeometryType.Multipoint, pSpatialRef));

                    pSchemaBuilder.Create(pFeatClassDefDesc);

                    // Build commits the queued create, and its result becomes the method's result.
                    return pSchemaBuilder.Build();
                }
                catch (Exception ex)
                {
                    // Errors go only to the debug output, so the caller sees nothing but the false
                    // result.
                    System.Diagnostics.Debug.WriteLine("Could not create point-defect feature class: " + ex.Message);
                    return false;
                }
            });
        }

        /// <summary>
        /// Removes from map every feature layer whose feature class is named featureClassName,
        /// ignoring case, and whose datastore connection string contains geodatabasePath as a
        /// case-insensitive substring. Layers nested in group layers are found too, because the
        /// flattened list is searched. It reads layer data sources, so it runs on the worker
        /// thread, as it does when CreateDefectGeodatabase calls it.
        /// </summary>
        private static void RemoveGeneratedFeatureClassLayers(Map map, string geodatabasePath, string featureClassName)
        {
            // A null map or a blank path or name makes the call a no-op, which lets
            // CreateDefectGeodatabase pass its optional Map through without checking it.
            if (map == null || string.IsNullOrWhiteSpace(geodatabasePath) || string.IsNullOrWhiteSpace(featureClassName))
            {
                return;
            }

            // ToList takes a snapshot, so RemoveLayer does not change the sequence that is being
            // enumerated.
            foreach (FeatureLayer layer in map.GetLayersAsFlattenedList().OfType<FeatureLayer>().ToList())
            {
                // Each layer is tried on its own: one that throws, such as a layer with a broken
                // data source, is skipped and the loop carries on with the rest.
                try
                {
                    using CoreFeatureClass pFeatureClass = layer.GetFeatureClass();
                    // Layers with no feature class behind them are passed over.
                    if (pFeatureClass == null)
                    {
                        continue;
                    }

                    // The name test comes before the datastore is opened, so layers of other
                    // classes are rejected without touching their datastores.
                    if (!string.Equals(pFeatureClass.GetName(), featureClassName, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    using CoreDatastore datastore = pFeatureClass.GetDatastore();
                    // The connection string serves as the location test. A null datastore gives a
                    // null string, which the next check treats as no match.
                    string sConnection = datastore?.GetConnectionString();

                    // For example, a PointDefect layer loaded from a different geodatabase folder
                    // has a connection string without this path, so it stays in the map.
                    if (string.IsNullOrWhiteSpace(sConnection) ||
                        sConnection.IndexOf(geodatabasePath, StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        continue;
                    }

                    // Only layers that pass both the name test and the location test reach this
                    // removal.
                    map.RemoveLayer(layer);
                }
                catch
                {
                    // Ignore layers that can no longer be evaluated.
                }
            }
        }

        /// <summary>
        /// Creates a polygon feature class named ServiceAreas in the file geodatabase at
        /// sGeoDBPath, creating the geodatabase first when no folder exists at that path. It runs
        /// synchronously on the caller's thread with no QueuedTask switch. A failed first build on
        /// a new geodatabase, or any exception, is shown through ServiceModule.ShowMsg and gives
        /// false.
        /// </summary>
        public static bool CreateServiceAreaGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            //Asset Level:      Service Area
            //Attributes:       Source ID, Demand, Custom 1, Custom 2, Custom 3, Custom 4
            //Type:             polygon
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;

            // One try covers opening, creating and building, so an exception from any step reaches
            // the single catch below.
            try
            {
                // Uri needs an absolute path. A relative one throws UriFormatException, which the
                // catch shows as a message.
                FileGeodatabaseConnectionPath fileGdbPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                CoreGeodatabase geodatabase = null;

                bool bGeoDBexisted = false;
                // A file geodatabase is a folder, so Directory.Exists chooses between opening and
                // creating. Any existing folder at this path is opened as a geodatabase.
                if (System.IO.Directory.Exists(sGeoDBPath))
                {
                    geodatabase = new CoreGeodatabase(fileGdbPath);
                    // This flag records which branch ran, so the first-build step below runs only
                    // for a newly created geodatabase.
                    bGeoDBexisted = true;
                }
                else
                {
                    //Create the file GDB.
                    geodatabase = SchemaBuilder.CreateGeodatabase(fileGdbPath);
                }

                if (geodatabase != null)
                {
                    SchemaBuilder schemaBuilder = null;
                    FeatureDatasetDescription featDatasetDescription = null;
                    FeatureDatasetToken featDatasetToken = null;
                    FeatureClassDescription featClassDefDesc = null;
                    FeatureClassToken featClassDefToken = null;

                    bool blnResult = false;

                    // 1. create all datasets
                    if (!bGeoDBexisted)
                    {
                        // For a new geodatabase, a builder with nothing queued is built first, and
                        // if Build reports false its error messages are shown and the method
                        // stops.
                        schemaBuilder = new SchemaBuilder(geodatabase);
                        blnResult = schemaBuilder.Build();
                        if (!blnResult)
                        {
                            IReadOnlyList<string> err = schemaBuilder.ErrorMessages;
                            // The builder's error messages are joined one per line into a single
                            // message box text.
                            ServiceModule.ShowMsg(string.Join(Environment.NewLine, err), MessageCategory.Error);
                            return false;
                        }
                    }

                    // 2.create feature classes
                    SchemaBuilder schemaBuilderFClass = new SchemaBuilder(geodatabase);
                    // ServiceAreas stores polygons in pSpatialRef with the fields listed by
                    // GetServiceAreaFields.
                    featClassDefDesc = new FeatureClassDescription("ServiceAreas", GetServiceAreaFields(), new ShapeDescription(GeometryType.Polygon, pSpatialRef));
                    featClassDefToken = schemaBuilderFClass.Create(featClassDefDesc);
                    // This second builder carries only the feature-class create, so its Build
                    // commits just that class.
                    blnResult=schemaBuilderFClass.Build();

                    //Was there an error building the list?
                    if (!blnResult)
                    {
                        return true;
                    }
                }

            }
            catch (Exception e)
            {
                ServiceModule.ShowMsg(e.Message, MessageCategory.Error);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Returns a new list of six fields in order: AssetID as text, Demand, Custom1, Custom2 and
        /// Custom3 as doubles, and Custom4 as text. A fresh list is built on each call, so a caller
        /// may change it without affecting later calls.
        /// </summary>
        private static List<FieldDescription> GetServiceAreaFields()
        {
            List<FieldDescription> pFieldDescs = new List<FieldDescription>
            {
                //Attributes:       Source ID, Demand, Custom 1, Custom 2, Custom 3, Custom 4
                //Type:             polygon
                new FieldDescription("AssetID", FieldType.String)
            };
            pFieldDescs.Add(new FieldDescription("Demand", FieldType.Double));
            pFieldDescs.Add(new FieldDescription("Custom1", FieldType.Double));
            pFieldDescs.Add(new FieldDescription("Custom2", FieldType.Double));
            pFieldDescs.Add(new FieldDescription("Custom3", FieldType.Double));
            pFieldDescs.Add(new FieldDescription("Custom4", FieldType.String));

            return pFieldDescs;
        }
        /// <summary>
        /// Follows the same open-or-create and two-builder sequence as
        /// CreateServiceAreaGeodatabase. It produces a polyline feature class named Connections
        /// with the fields from GetConnectionFields, and it reports errors and returns false in the
        /// same cases.
        /// </summary>
        public static bool CreateServiceConnectionGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            //Asset Level:      Service Connection
            //Attributes: MeterID, Source ID, Custom 1, Custom 2, Custom 3, Custom 4
            //Type:             polyline
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;

            try
            {
                FileGeodatabaseConnectionPath fileGdbPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                CoreGeodatabase geodatabase = null;

                bool bGeoDBexisted = false;
                // The folder test again decides whether the geodatabase is opened or created.
                if (System.IO.Directory.Exists(sGeoDBPath))
                {
                    geodatabase = new CoreGeodatabase(fileGdbPath);
                    bGeoDBexisted = true;
                }
                else
                {
                    //Create the file GDB.
                    geodatabase = SchemaBuilder.CreateGeodatabase(fileGdbPath);
                }

                if (geodatabase != null)
                {
                    SchemaBuilder schemaBuilder = null;
                    FeatureDatasetDescription featDatasetDescription = null;
                    FeatureDatasetToken featDatasetToken = null;
                    FeatureClassDescription featClassDefDesc = null;
                    FeatureClassToken featClassDefToken = null;

                    bool blnResult = false;

                    // 1. create all datasets
                    if (!bGeoDBexisted)
                    {
                        // As in the service-area builder, only a new geodatabase gets this empty
                        // first build and its error check.
                        schemaBuilder = new SchemaBuilder(geodatabase);
                        blnResult = schemaBuilder.Build();
                        if (!blnResult)
                        {
                            IReadOnlyList<string> err = schemaBuilder.ErrorMessages;
                            ServiceModule.ShowMsg(string.Join(Environment.NewLine, err), MessageCategory.Error);
                            return false;
                        }
                    }

                    // 2.create feature classes
                    SchemaBuilder schemaBuilderFClass = new SchemaBuilder(geodatabase);
                    // Connections stores polylines in pSpatialRef.
                    featClassDefDesc = new FeatureClassDescription("Connections", GetConnectionFields(), new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                    featClassDefToken = schemaBuilderFClass.Create(featClassDefDesc);
                    blnResult = schemaBuilderFClass.Build();

                    //Was there an error building the list?
                    if (!blnResult)
                    {
                        return true;
                    }
                }

            }
            catch (Exception e)
            {
                ServiceModule.ShowMsg(e.Message, MessageCategory.Error);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Uses the same open-or-create and two-builder sequence to make a polyline feature class
        /// named HydrantLateral with the fields from GetHydrantLateralFields. Errors are handled
        /// and reported as in the other synchronous builders.
        /// </summary>
        public static bool CreateHydrantLateralGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            //Asset Level:      Hydrant Lateral
            //Attributes:       HydrantID, Source ID, Diameter, Roughness, Minorloss, Custom 1, Custom 2, Custom 3, Custom 4
            //Type:             polyline
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;

            try
            {
                FileGeodatabaseConnectionPath fileGdbPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                CoreGeodatabase geodatabase = null;

                bool bGeoDBexisted = false;
                // An existing folder is opened, and a missing one is created as a new file
                // geodatabase.
                if (System.IO.Directory.Exists(sGeoDBPath))
                {
                    geodatabase = new CoreGeodatabase(fileGdbPath);
                    bGeoDBexisted = true;
                }
                else
                {
                    //Create the file GDB.
                    geodatabase = SchemaBuilder.CreateGeodatabase(fileGdbPath);
                }

                if (geodatabase != null)
                {
                    SchemaBuilder schemaBuilder = null;
                    FeatureDatasetDescription featDatasetDescription = null;
                    FeatureDatasetToken featDatasetToken = null;
                    FeatureClassDescription featClassDefDesc = null;
                    FeatureClassToken featClassDefToken = null;

                    bool blnResult = false;

                    // 1. create all datasets
                    if (!bGeoDBexisted)
                    {
                        schemaBuilder = new SchemaBuilder(geodatabase);
                        blnResult = schemaBuilder.Build();
                        if (!blnResult)
                        {
                            IReadOnlyList<string> err = schemaBuilder.ErrorMessages;
                            ServiceModule.ShowMsg(string.Join(Environment.NewLine, err), MessageCategory.Error);
                            return false;
                        }
                    }

                    // 2.create feature classes
                    SchemaBuilder schemaBuilderFClass = new SchemaBuilder(geodatabase);
                    // HydrantLateral stores polylines, with hydrant and asset identifiers as text
                    // and the hydraulic values as doubles.
                    featClassDefDesc = new FeatureClassDescription("HydrantLateral", GetHydrantLateralFields(), new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                    featClassDefToken = schemaBuilderFClass.Create(featClassDefDesc);
                    blnResult = schemaBuilderFClass.Build();

                    //Was there an error building the list?
                    if (!blnResult)
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                ServiceModule.ShowMsg(e.Message, MessageCategory.Error);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Uses the same open-or-create and two-builder sequence to make a feature class named
        /// MeterDisplay with the fields from GetMeterFields. Its geometry is Multipoint, so a meter
        /// at one location must be written as a one-point multipoint.
        /// </summary>
        public static bool CreateMeterGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            //Asset Level:      Meter
            //Attributes:       MeterID, Source ID, Elevation, Min Pressure, Max Pressure, Avg Pressure, Custom 1, Custom 2, Custom 3, Custom 4
            //Type:             point
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;

            try
            {
                FileGeodatabaseConnectionPath fileGdbPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                CoreGeodatabase geodatabase = null;

                bool bGeoDBexisted = false;
                if (System.IO.Directory.Exists(sGeoDBPath))
                {
                    geodatabase = new CoreGeodatabase(fileGdbPath);
                    bGeoDBexisted = true;
                }
                else
                {
                    //Create the file GDB.
                    geodatabase = SchemaBuilder.CreateGeodatabase(fileGdbPath);
                }

                if (geodatabase != null)
                {
                    SchemaBuilder schemaBuilder = null;
                    FeatureDatasetDescription featDatasetDescription = null;
                    FeatureDatasetToken featDatasetToken = null;
                    FeatureClassDescription featClassDefDesc = null;
                    FeatureClassToken featClassDefToken = null;

                    bool blnResult = false;

                    // 1. create all datasets
                    if (!bGeoDBexisted)
                    {
                        schemaBuilder = new SchemaBuilder(geodatabase);
                        blnResult = schemaBuilder.Build();
                        if (!blnResult)
                        {
                            IReadOnlyList<string> err = schemaBuilder.ErrorMessages;
                            ServiceModule.ShowMsg(string.Join(Environment.NewLine, err), MessageCategory.Error);
                            return false;
                        }
                    }

                    // 2.create feature classes
                    SchemaBuilder schemaBuilderFClass = new SchemaBuilder(geodatabase);
                    // The Multipoint shape type fixes the geometry that every MeterDisplay feature
                    // must carry.
                    featClassDefDesc = new FeatureClassDescription("MeterDisplay", GetMeterFields(), new ShapeDescription(GeometryType.Multipoint, pSpatialRef));
                    featClassDefToken = schemaBuilderFClass.Create(featClassDefDesc);
                    blnResult = schemaBuilderFClass.Build();

                    //Was there an error building the list?
                    if (!blnResult)
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                ServiceModule.ShowMsg(e.Message, MessageCategory.Error);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Uses the same open-or-create and two-builder sequence to make a Multipoint feature class
        /// named HydrantDisplay with the fields from GetHydrantFields. Exceptions and a failed
        /// first build on a new geodatabase are shown and give false.
        /// </summary>
        public static bool CreateHydrantGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            //Asset Level:      Hydrant
            //Type:             point
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;

            try
            {
                FileGeodatabaseConnectionPath fileGdbPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                CoreGeodatabase geodatabase = null;

                bool bGeoDBexisted = false;
                if (System.IO.Directory.Exists(sGeoDBPath))
                {
                    geodatabase = new CoreGeodatabase(fileGdbPath);
                    bGeoDBexisted = true;
                }
                else
                {
                    //Create the file GDB.
                    geodatabase = SchemaBuilder.CreateGeodatabase(fileGdbPath);
                }

                if (geodatabase != null)
                {
                    SchemaBuilder schemaBuilder = null;
                    FeatureDatasetDescription featDatasetDescription = null;
                    FeatureDatasetToken featDatasetToken = null;
                    FeatureClassDescription featClassDefDesc = null;
                    FeatureClassToken featClassDefToken = null;

                    bool blnResult = false;

                    // 1. create all datasets
                    if (!bGeoDBexisted)
                    {
                        schemaBuilder = new SchemaBuilder(geodatabase);
                        blnResult = schemaBuilder.Build();
                        if (!blnResult)
                        {
                            IReadOnlyList<string> err = schemaBuilder.ErrorMessages;
                            ServiceModule.ShowMsg(string.Join(Environment.NewLine, err), MessageCategory.Error);
                            return false;
                        }
                    }

                    // 2.create feature classes
                    SchemaBuilder schemaBuilderFClass = new SchemaBuilder(geodatabase);
                    // HydrantDisplay stores multipoints, so a single hydrant location is written
                    // as a one-point multipoint.
                    featClassDefDesc = new FeatureClassDescription("HydrantDisplay", GetHydrantFields(), new ShapeDescription(GeometryType.Multipoint, pSpatialRef));
                    featClassDefToken = schemaBuilderFClass.Create(featClassDefDesc);
                    blnResult = schemaBuilderFClass.Build();

                    //Was there an error building the list?
                    if (!blnResult)
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                ServiceModule.ShowMsg(e.Message, MessageCategory.Error);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Returns a new list of six fields for Connections: MeterID and AssetID as text, Custom1
        /// to Custom3 as doubles and Custom4 as text.
        /// </summary>
        private static List<FieldDescription> GetConnectionFields()
        {
            List<FieldDescription> pFieldDescs = new List<FieldDescription>
            {
                //Service Connection
                //Attributes    MeterID, Source ID, Custom 1, Custom 2, Custom 3, Custom 4
                //Type          polyline
                new FieldDescription("MeterID", FieldType.String)
            };
            pFieldDescs.Add(new FieldDescription("AssetID", FieldType.String));
            pFieldDescs.Add(new FieldDescription("Custom1", FieldType.Double));
            pFieldDescs.Add(new FieldDescription("Custom2", FieldType.Double));
            pFieldDescs.Add(new FieldDescription("Custom3", FieldType.Double));
            pFieldDescs.Add(new FieldDescription("Custom4", FieldType.String));

            return pFieldDescs;
        }
        /// <summary>
        /// Returns a new list of nine fields for HydrantLateral. HydrantID and AssetID are text.
        /// Diameter, Roughness, Minorloss and Custom1 to Custom3 are doubles, and Custom4 is text.
        /// </summary>
        private static List<FieldDescription> GetHydrantLateralFields()
        {
            List<FieldDescription> pFieldDescs = new List<FieldDescription>
            {
                new FieldDescription("HydrantID", FieldType.String)
            };
            pFieldDescs.Add(new FieldDescription("AssetID", FieldType.String));
            pFieldDescs.Add(new FieldDescription("Diameter", FieldType.Double));
            pFieldDescs.Add(new FieldDescription("Roughness", FieldType.Double));
            pFieldDescs.Add(new FieldDescription("Minorloss", FieldType.Double));
            pFieldDescs.Add(new FieldDescription("Custom1", FieldType.Double));
            pFieldDescs.Add(new FieldDescription("Custom2", FieldType.Double));
            pFieldDescs.Add(new FieldDescription("Custom3", FieldType.Double));
            pFieldDescs.Add(new FieldDescription("Custom4", FieldType.String));

            return pFieldDescs;
        }
        /// <summary>
        /// Returns a new list of eight fields for MeterDisplay. Custom1 to Custom3 keep their
        /// stored names but are labelled Min, Max and Avg Pressure through AliasName, so code that
        /// writes values must use the Custom names. Pressure is a separate double field without an
        /// alias.
        /// </summary>
        private static List<FieldDescription> GetMeterFields()
        {
            List<FieldDescription> pFieldDescs = new List<FieldDescription>
            {
                //Asset Level:      Meter
                //Attributes:       MeterID, Source ID, Elevation, Min Pressure, Max Pressure, Avg Pressure, Custom 1, Custom 2, Custom 3, Custom 4
                //Type:             point
                new FieldDescription("MeterID", FieldType.String)
            };
            pFieldDescs.Add(new FieldDescription("AssetID", FieldType.String));
            pFieldDescs.Add(new FieldDescription("Elevation", FieldType.Double));
            pFieldDescs.Add(new FieldDescription("Pressure", FieldType.Double));
            // AliasName changes only the label shown for the field; the column is still named
            // Custom1.
            FieldDescription Custom1 = new FieldDescription("Custom1", FieldType.Double);
            Custom1.AliasName = "Min Pressure";
            pFieldDescs.Add(Custom1);
            FieldDescription Custom2 = new FieldDescription("Custom2", FieldType.Double);
            Custom2.AliasName = "Max Pressure";
            pFieldDescs.Add(Custom2);
            FieldDescription Custom3 = new FieldDescription("Custom3", FieldType.Double);
            Custom3.AliasName = "Avg Pressure";
            pFieldDescs.Add(Custom3);
            pFieldDescs.Add(new FieldDescription("Custom4", FieldType.String));

            return pFieldDescs;
        }
        /// <summary>
        /// Returns a new list of sixteen fields for HydrantDisplay. Identifier, rating, critical
        /// node and critical pipe fields are text, and the flow, pressure and velocity values are
        /// doubles. Custom3 is text here, unlike in the other asset lists, where it is a double.
        /// </summary>
        private static List<FieldDescription> GetHydrantFields()
        {
            List<FieldDescription> pFieldDescs = new List<FieldDescription>
            {
                //Asset Level:      Hydrant
                //Type:             point
                new FieldDescription("HydrantID", FieldType.String)
            };
            pFieldDescs.Add(new FieldDescription("SafetyRating", FieldType.String));
            pFieldDescs.Add(new FieldDescription("FireflowRequired", FieldType.Double));
            pFieldDescs.Add(new FieldDescription("AvailableFireflow", FieldType.Double));
            pFieldDescs.Add(new FieldDescription("PrecentRequired", FieldType.Double));
            pFieldDescs.Add(new FieldDescription("StaticPressure", FieldType.Double));
            pFieldDescs.Add(new FieldDescription("ResidualPressure", FieldType.Double));
            pFieldDescs.Add(new FieldDescription("MaxFireflow", FieldType.Double));
            pFieldDescs.Add(new FieldDescription("CriticalNode", FieldType.String));
            pFieldDescs.Add(new FieldDescription("CriticalPressure", FieldType.Double));
            pFieldDescs.Add(new FieldDescription("CriticalPipe", FieldType.String));
            pFieldDescs.Add(new FieldDescription("CriticalVelocity", FieldType.Double));
            pFieldDescs.Add(new FieldDescription("Custom1", FieldType.Double));
            pFieldDescs.Add(new FieldDescription("Custom2", FieldType.Double));
            pFieldDescs.Add(new FieldDescription("Custom3", FieldType.String));
            pFieldDescs.Add(new FieldDescription("Custom4", FieldType.String));

            return pFieldDescs;
        }
        #region Temperature
        /// <summary>
        /// Creates a Multipoint feature class named Temperature with the fields from
        /// GetPointTemperatureFields, opening or creating the geodatabase the same way the
        /// synchronous builders do. It runs on the worker thread through QueuedTask. It has no
        /// try/catch and no empty first build, so an exception from opening, creating or building
        /// propagates through the returned task to the awaiting caller.
        /// </summary>
        public static async Task<bool> CreateTemperatureGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            return await QueuedTask.Run(() =>
            {
                FileGeodatabaseConnectionPath fileGdbPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                CoreGeodatabase geodatabase = null;

                // A folder already at the path is opened; otherwise the file geodatabase is
                // created here.
                if (System.IO.Directory.Exists(sGeoDBPath))
                {
                    geodatabase = new CoreGeodatabase(fileGdbPath);
                }
                else
                {
                    //Create the file GDB.
                    geodatabase = SchemaBuilder.CreateGeodatabase(fileGdbPath);
                }

                // 2.create feature classes
                SchemaBuilder schemaBuilderFClass = new SchemaBuilder(geodatabase);
                // Temperature stores multipoints in pSpatialRef.
                var pFeatClassDefDesc = new FeatureClassDescription("Temperature", GetPointTemperatureFields(), new ShapeDescription(GeometryType.Multipoint, pSpatialRef));
                FeatureClassToken pTempTokenSample = schemaBuilderFClass.Create(pFeatClassDefDesc);
                bool sucessBuild = schemaBuilderFClass.Build();

                //Was there an error building the list?
                if (!sucessBuild)
                {
                    return true;
                }
                return true;
            },
             TaskCreationOptions.None);
        }

        #endregion
        #region Risk
        /// <summary>
        /// Builds a field list by reflection over ModelResult's public properties, in the order
        /// GetProperties returns them, so adding a property to ModelResult adds a field here.
        /// </summary>
        private static List<FieldDescription> GetFailurePredictFields()
        {
            List<FieldDescription> pFields = new List<FieldDescription>();

            // The new ModelResult is used only for its Type; none of its property values are read.
            Type type = (new ModelResult()).GetType();
            PropertyInfo[] props = type.GetProperties();

            if (pFields != null)
            {
                foreach (PropertyInfo prop in props)
                {
                    // The ID property never becomes a field.
                    if (prop.Name == "ID") continue;

                    // ContainsField decides whether a description with this name is already in the
                    // list; if so, the property is skipped.
                    if (ContainsField(pFields, prop.Name)) //duplicate
                    {
                        continue;
                    }
                    // Only float maps to Double and bool to SmallInteger. Every other property
                    // type, including int, double and DateTime, becomes a String field.
                    if (prop.PropertyType == typeof(float)) 
                    {
                        pFields.Add(new FieldDescription(prop.Name, FieldType.Double));
                    } 
                    else if (prop.PropertyType == typeof(bool)) 
                    {
                        pFields.Add(new FieldDescription(prop.Name, FieldType.SmallInteger));
                    }
                    else 
                    {
                        pFields.Add(new FieldDescription(prop.Name, FieldType.String));
                    }
                }
            }

            return pFields;
        }
        /// <summary>
        /// Builds the risk-result field list by reflection over RiskResult's public properties.
        /// pRiskInfo supplies display aliases and the counts of configured LOF and COF criteria.
        /// When bRemoveRiskFields is true, numbered LOF and COF float fields beyond those counts
        /// are left out. An extra RiskCategory text field is inserted after RiskLevel.
        /// </summary>
        private static List<FieldDescription> GetRiskFields(RiskInfo pRiskInfo = null, bool bRemoveRiskFields = false)
        {
            List<FieldDescription> pFields = new List<FieldDescription>();

            // The RiskResult instance is used only for its Type, and field order follows the order
            // GetProperties returns.
            PropertyInfo[] props = (new RiskResult()).GetType().GetProperties();

            if (pFields != null)
            {
                // Without pRiskInfo, both maxima stay 0 and no aliases are set. If
                // bRemoveRiskFields is also true, every numbered LOF or COF field whose suffix
                // parses above 0 is dropped.
                int maxLOF = 0;
                int maxCOF = 0;
                Dictionary<string, string> pLOFCOFAlias = null;
                if (pRiskInfo != null)
                {
                    pLOFCOFAlias = pRiskInfo.GetLOFCOFAlias();
                    if (pRiskInfo.LOFList != null) maxLOF = pRiskInfo.LOFList.Count;
                    if (pRiskInfo.COFList != null) maxCOF = pRiskInfo.COFList.Count;
                }

                foreach (PropertyInfo prop in props)
                {
                    // These four properties never become fields.
                    if (prop.Name == "ID" || prop.Name == "COFInputValue" || prop.Name == "LOFInputValue" || prop.Name == "Length") continue;

                    if (ContainsField(pFields, prop.Name)) //duplicate
                    {
                        continue;
                    }
                    if (prop.PropertyType == typeof(float))
                    {
                        FieldDescription pFieldDesc = new FieldDescription(prop.Name, FieldType.Double);
                        // LOF itself is always kept with the fixed alias "Normalized LOF" and
                        // never reaches the numbered-field trimming.
                        if (prop.Name == "LOF")
                        {
                            pFieldDesc.AliasName = "Normalized LOF";
                            pFields.Add(pFieldDesc);
                        }
                        else
                        {
                            // Trimming applies only inside the float branch, so numbered
                            // properties of any other type are never removed.
                            if (bRemoveRiskFields)
                            {
                                // remove LOF1,LOF2..." beyond number"
                                string sField = prop.Name;
                                if (sField.IndexOf("LOF") == 0)
                                {
                                    // The suffix after "LOF" is converted with Str2Int, with 0 as
                                    // the fallback. For example, if it yields 4 and LOFList holds
                                    // 3 entries, LOF4 is left out while LOF3 is kept. An
                                    // unparsable suffix gives 0, which is never above the count,
                                    // so that field stays.
                                    int idxLOF = StringHandling.Str2Int(StringHandling.TrimFirstToken(sField, "LOF"), 0);
                                    if (idxLOF > maxLOF)
                                    {
                                        continue;
                                    }
                                }
                                else if (sField.IndexOf("COF") == 0)
                                {
                                    // The COF fields are trimmed the same way against the COFList
                                    // count. For example, with 2 configured COF entries, a suffix
                                    // of 3 is dropped.
                                    int idxCOF = StringHandling.Str2Int(StringHandling.TrimFirstToken(sField, "COF"), 0);
                                    if (idxCOF > maxCOF)
                                    {
                                        continue;
                                    }
                                }
                            }
                            // An alias is set only when GetLOFCOFAlias returned a dictionary that
                            // has an entry for this exact property name; otherwise the field shows
                            // its own name.
                            if (pLOFCOFAlias != null && pLOFCOFAlias.ContainsKey(prop.Name)) pFieldDesc.AliasName = pLOFCOFAlias[prop.Name];
                            pFields.Add(pFieldDesc);
                        }
                    }
                    else if (prop.PropertyType == typeof(string)) 
                    {
                        // String properties map straight to text fields.
                        pFields.Add(new FieldDescription(prop.Name, FieldType.String));
                    }
                    else if (prop.Name == "LOFLevel" || prop.Name == "COFLevel") //Enum field
                    {
                        // LOFLevel and COFLevel are stored as text rather than as numbers.
                        pFields.Add(new FieldDescription(prop.Name, FieldType.String));
                    }
                    else
                    {
                        // Every remaining property type, for example int, becomes an Integer
                        // field.
                        pFields.Add(new FieldDescription(prop.Name, FieldType.Integer));
                    }

                    // This check runs after the type branches, so RiskCategory lands right after
                    // RiskLevel whichever branch RiskLevel took. It is skipped only when an
                    // earlier continue fires for RiskLevel.
                    if (prop.Name == "RiskLevel")
                    {
                        pFields.Add(new FieldDescription("RiskCategory", FieldType.String));
                    }
                }
            }

            return pFields;
        }
        /// <summary>
        /// Returns a new three-field list: AssetId as text, Score as a double, and OriginalValue as
        /// text with the display alias "Original Value".
        /// </summary>
        private static List<FieldDescription> GetLOFCOFFields()
        {
            return new List<FieldDescription>
            {
                new FieldDescription("AssetId", FieldType.String),
                new FieldDescription("Score", FieldType.Double),
                new FieldDescription("OriginalValue", FieldType.String) { AliasName = "Original Value" }
            };
        }
        #endregion
    }
}
