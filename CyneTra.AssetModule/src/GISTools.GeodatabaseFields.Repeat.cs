/*
 * Builds and edits the geometry and schema pieces the asset module uses. Two helpers rewrite a
 * polyline's end vertices, and one command asks the user before adding mapping fields to the pipe
 * and junction layers. Several creators define feature classes with ArcGIS Pro's SchemaBuilder
 * DDL: each takes a field list from a private Get...Fields helper, wraps it in a
 * FeatureClassDescription with a point, polyline or polygon shape and the caller's spatial
 * reference, queues it with Create, then applies it with one Build call. Several field lists come
 * from reflection over a model class, so adding a public property there adds a column. The
 * file-geodatabase creators run inside QueuedTask.Run and open the geodatabase from a path URI,
 * while the memory creator runs on the caller's thread.
 */
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Contracts;
using System.Collections.Generic;

using WinPoint = System.Drawing.Point;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Core;
using CyneTra.Application;
using static CyneTra.Application.AssetModule;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using System.Threading.Tasks;
using CoreProject = ArcGIS.Desktop.Core.Project;
using CoreField = ArcGIS.Core.Data.Field;
using AppService = CyneTra.Application.AssetService;
using ArcGIS.Desktop.Framework.Controls;
using CyneTra.Core.Common;
using AppItem = CyneTra.Application.AppItemManager;
using CyneTra.Service.Domain.Invert;
using CyneTra.Application.Service;
using CyneTra.Core.Util;
using CyneTra.Core.Rehab;
using CyneTra.Utility;
using CyneTra.Service.Domain.Wastewater;
using System.Windows.Forms;
using System.Drawing;
using CyneTra.Calculator.Model;
using CyneTra.Calculator.Flow;
using CyneTra.Core.Survey;
using System;
using System.Linq;
using System.Reflection;
using CyneTra.Core.Info;
using CyneTra.Core.DBCore.Request;
using Newtonsoft.Json;
using CyneTra.Core.Risk;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Desktop.Mapping.Internal;
using ArcGIS.Desktop.Editing.Sketch;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Extensions;


namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// change the starting point of a polyline to be pPt
        /// </summary>
        /// <param name="pGeo"></param>
        /// <param name="pPt"></param>
        /// <returns></returns>
        public static Geometry SnapFirstPoint(Geometry pGeo, MapPoint pPt)
        {
            // A null geometry passes straight through as null.
            if (pGeo == null)
                return null;

            // Points, polygons and other shapes come back untouched; only polylines are rebuilt.
            if (pGeo.GeometryType != GeometryType.Polyline)
                return pGeo;

            Polyline pPolyline = pGeo as Polyline;
            List<MapPoint> pPointsList = new List<MapPoint>();

            // Points lists every vertex of all parts in order, and the list overload of
            // CreatePolyline below builds a single path from it, so the parts of a multipart
            // polyline are joined into one path.
            ReadOnlyPointCollection oPointCollection = pPolyline.Points;
            if (oPointCollection.Count < 0)
                return pGeo;

            // Copies every vertex except the first, which is swapped for pPt; for example vertices
            // A, B, C with pPt P give P, B, C. An empty polyline skips the loop and is rebuilt
            // from an empty list.
            for (int ii = 0; ii < oPointCollection.Count; ii++)
            {
                if (ii == 0)
                {
                    pPointsList.Add(pPt);
                }
                else
                {
                    pPointsList.Add(oPointCollection[ii]);
                }
            }

            // A new polyline is built rather than editing pPolyline, since ArcGIS Pro geometries
            // are immutable; the input geometry is left as it was.
            return PolylineBuilderEx.CreatePolyline(pPointsList);
        }

        /// <summary>
        /// change the first/last points of a polyline to be pFromPt and pToPt
        /// </summary>
        /// <param name="pGeo"></param>
        /// <param name="pFromPt"></param>
        /// <param name="pToPt"></param>
        /// <returns></returns>
        public static Geometry SnapEndPoints(Geometry pGeo, MapPoint pFromPt, MapPoint pToPt)
        {
            if (pGeo == null)
                return null;

            if (pGeo.GeometryType != GeometryType.Polyline)
                return pGeo;

            // With neither end point supplied there is nothing to move, so the original geometry
            // is returned as is.
            if (pFromPt == null && pToPt == null)
                return pGeo;

            Polyline pPolyline = pGeo as Polyline;
            List<MapPoint> pPointsList = new List<MapPoint>();
            ReadOnlyPointCollection oPointCollection = pPolyline.Points;

            // A polyline with no vertices becomes a polyline of just the supplied points: one
            // point if only one end is given, two if both are.
            if (oPointCollection.Count < 1)
            {
                if (pFromPt != null)
                {
                    // Only X and Y are copied into a fresh point, here and at each later
                    // CreateMapPoint call, so no other value of the passed point is carried over.
                    pPointsList.Add(MapPointBuilderEx.CreateMapPoint(pFromPt.X, pFromPt.Y));
                }
                if (pToPt != null)
                {
                    pPointsList.Add(MapPointBuilderEx.CreateMapPoint(pToPt.X, pToPt.Y));
                }
                return PolylineBuilderEx.CreatePolyline(pPointsList);
            }

            // The first output vertex is pFromPt when given, otherwise the original first vertex.
            if (pFromPt != null)
            {
                pPointsList.Add(MapPointBuilderEx.CreateMapPoint(pFromPt.X, pFromPt.Y));
            }
            else
                pPointsList.Add(oPointCollection[0]);

            // For two or more vertices the interior vertices 1 to Count-2 are kept and the last is
            // replaced by pToPt when given; for example A, B, C, D with pFromPt F and pToPt null
            // give F, B, C, D, and with both F and T give F, B, C, T.
            if (oPointCollection.Count > 1)
            {
                for (int ii = 1; ii < oPointCollection.Count - 1; ii++)
                {
                    pPointsList.Add(oPointCollection[ii]);
                }
                if (pToPt != null)
                {
                    pPointsList.Add(MapPointBuilderEx.CreateMapPoint(pToPt.X, pToPt.Y));
                }
                else
                    pPointsList.Add(oPointCollection[oPointCollection.Count - 1]);
            }
            else
            {
                // With a single original vertex the result is a two-point line from the chosen
                // start point to pToPt.
                pPointsList.Add(MapPointBuilderEx.CreateMapPoint(pToPt.X, pToPt.Y));
            }

            return PolylineBuilderEx.CreatePolyline(pPointsList);
        }

        /// <summary>
        /// Being async void, callers cannot await this or observe its exceptions; inside, the pipe
        /// layer is processed and awaited before the junction layer.
        /// </summary>
        public static async void AddMappingFieldsToAssetLayers()
        {

            // Nothing changes unless the user answers Yes in this modal WinForms prompt.
            DialogResult result = System.Windows.Forms.MessageBox.Show("This action will append extra fields to your existing geodatabase.  Are you sure?", "Add Mapping Fields", MessageBoxButtons.YesNo);

            if (result != DialogResult.Yes)
                return;

            // Set when either layer reports added fields; it decides whether the active map is
            // redrawn at the end.
            bool bFieldsAdded = false;

            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;

            // Water registrations use the Pipe asset type and sewer ones Link; the same water flag
            // is also passed as the third argument of AddMappingFieldsToGeodatabase.
            int nAssetType = regInfo.IsWater() ? (int)WaterAssetType.Pipe : (int)SewerAssetType.Link;

            // A layer that GetAssetLayer cannot find comes back null and is skipped without any
            // message.
            FeatureLayer pipeLayer = AssetModule.GetAssetLayer(nAssetType);
            if (pipeLayer != null)
            {
                // The second argument is false for the pipe or link layer and true for the
                // junction or node layer below.
                bool pipeFieldsAdded = await AddMappingFieldsToGeodatabase(pipeLayer, false, regInfo.IsWater());

                if (pipeFieldsAdded)
                {
                    ServiceModule.ShowMsg("Mapping fields have been added into pipe layer.");

                    bFieldsAdded = true;
                }

            }

            // Same lookup for the point layer: Junction for water, Node for sewer.
            nAssetType = regInfo.IsWater() ? (int)WaterAssetType.Junction : (int)SewerAssetType.Node;

            FeatureLayer junctionLayer = AssetModule.GetAssetLayer(nAssetType);
            if (junctionLayer != null)
            {
                bool nodeFieldsAdded = await AddMappingFieldsToGeodatabase(junctionLayer, true, regInfo.IsWater());
                if (nodeFieldsAdded)
                {

                    ServiceModule.ShowMsg("Mapping fields have been added into junction layer.");

                    bFieldsAdded = true;
                }
            }


            // The map is redrawn only when some fields were added and a map view is active; the
            // returned redraw task is not awaited.
            if (bFieldsAdded && MapView.Active != null)
            {
                MapView.Active.RedrawAsync(true);
            }
        }



        /// <summary>
        /// Function to create memory geodatabase
        /// </summary>
        /// <param name="bIsWater"></param>
        /// <param name="sGeoDBPath"></param>
        /// <param name="pSpatialRef"></param>
        /// <returns></returns>
        public static bool CreateMemoryGeodatabase(bool bIsWater, string sGeoDBPath, SpatialReference pSpatialRef)
        {
            // Unlike the file-geodatabase creators below, this method is not wrapped in
            // QueuedTask.Run, so it has to be called from ArcGIS Pro's worker thread, where
            // SchemaBuilder calls run.
            MemoryConnectionProperties pMemoryConnectionProperties = new MemoryConnectionProperties();

            // SchemaBuilder.CreateGeodatabase makes the memory geodatabase from default connection
            // properties; the using block disposes this handle after Build succeeds or fails.
            using (Geodatabase oGeodatabase = SchemaBuilder.CreateGeodatabase(pMemoryConnectionProperties))
            {
                SchemaBuilder builder = new SchemaBuilder(oGeodatabase);

                if (bIsWater)
                {
                    // Walks every integer value from Pipe down to 0, creating one feature class
                    // per value named by its ToString; values up to Fire become point classes and
                    // higher ones polyline classes.
                    for (WaterAssetType eAssetType = WaterAssetType.Pipe; eAssetType >= 0; eAssetType--)
                    {
                        string sFeatureClassName = eAssetType.ToString();

                        FeatureClassDescription pNewFeatureClassDescription;
                        if (eAssetType <= WaterAssetType.Fire)
                        {

                            // Both branches request the same water model field list for the asset
                            // type; only the shape type differs.
                            List<FieldDescription> pFieldDescriptions = GetWaterModelFields(eAssetType, true, false, true);
                            pNewFeatureClassDescription = new FeatureClassDescription(sFeatureClassName, pFieldDescriptions,
                                   new ShapeDescription(GeometryType.Point, pSpatialRef));
                        }
                        else
                        {
                            List<FieldDescription> pFieldDescriptions = GetWaterModelFields(eAssetType, true, false, true);
                            pNewFeatureClassDescription = new FeatureClassDescription(sFeatureClassName, pFieldDescriptions,
                            new ShapeDescription(GeometryType.Polyline, pSpatialRef));

                        }
                        // Create only queues the class in the builder; nothing is written until
                        // Build runs.
                        FeatureClassToken featureClassToken = builder.Create(pNewFeatureClassDescription);
                    }
                }
                else
                {
                    // Same walk for sewer types from Link down to 0: values up to IG become point
                    // classes with node fields, higher ones polyline classes with link fields.
                    for (SewerAssetType eAssetType = SewerAssetType.Link; eAssetType >= 0; eAssetType--)
                    {
                        string sFeatureClassName = eAssetType.ToString();

                        FeatureClassDescription pNewFeatureClassDescription;
                        if (eAssetType <= SewerAssetType.IG)
                        {

                            List<FieldDescription> pFieldDescriptions = GetNodeFields(false);
                            pNewFeatureClassDescription = new FeatureClassDescription(sFeatureClassName, pFieldDescriptions,
                                   new ShapeDescription(GeometryType.Point, pSpatialRef));
                        }
                        else
                        {
                            List<FieldDescription> pFieldDescriptions = GetLinkFields(false);
                            pNewFeatureClassDescription = new FeatureClassDescription(sFeatureClassName, pFieldDescriptions,
                            new ShapeDescription(GeometryType.Polyline, pSpatialRef));

                        }
                        FeatureClassToken featureClassToken = builder.Create(pNewFeatureClassDescription);
                    }
                }

                //Build the DDL, applying all of the above to the geodatabase
                bool success = builder.Build();

                // Build applies every queued class in one step; on failure its error messages are
                // joined one per line, shown to the user, and false is returned.
                if (!success)
                {
                    IReadOnlyList<string> errors = builder.ErrorMessages;
                    //Enumerate contents of the errors string listing all errors with building the geodatabase.

                    Application.ServiceModule.ShowMsg(string.Join(Environment.NewLine, errors));
                    return false;
                }
            }
            // Reached only after a successful Build.
            return true;
        }

        /// <summary>
        /// AssetID text plus a DataValue double; shared by the DataPoints and HGLPoints classes.
        /// </summary>
        private static List<FieldDescription> GetDataPointsFields()
        {
            List<FieldDescription> vFieldDescriptions = new List<FieldDescription>() { new FieldDescription("AssetID", FieldType.String),
                 new FieldDescription("DataValue", FieldType.Double)};


            return vFieldDescriptions;


        }
        /// <summary>
        /// AssetID text plus an integer AssetType, used for the PourPoints class.
        /// </summary>
        private static List<FieldDescription> GetPourPointsFields()
        {
            List<FieldDescription> vFieldDescriptions = new List<FieldDescription>() { new FieldDescription("AssetID", FieldType.String),
                 new FieldDescription("AssetType", FieldType.Integer )};


            return vFieldDescriptions;


        }
        /// <summary>
        /// Same two columns as the pour point list, used for the CutRasterPolygon class.
        /// </summary>
        private static List<FieldDescription> GetCutRasterFields()
        {
            List<FieldDescription> vFieldDescriptions = new List<FieldDescription>() { new FieldDescription("AssetID", FieldType.String),
            new FieldDescription("AssetType", FieldType.Integer )};


            return vFieldDescriptions;


        }

        /// <summary>
        /// AssetID plus Temperature, RelativeTemp and Energy doubles, then four generic columns:
        /// Custom1 and Custom2 as doubles, Custom3 and Custom4 as text.
        /// </summary>
        private static List<FieldDescription> GetPointTemperatureFields()
        {
            var vFieldDescriptions = new List<FieldDescription>() { new FieldDescription("AssetID", FieldType.String)};
            vFieldDescriptions.Add(new FieldDescription("Temperature", FieldType.Double));
            vFieldDescriptions.Add(new FieldDescription("RelativeTemp", FieldType.Double));
            vFieldDescriptions.Add(new FieldDescription("Energy", FieldType.Double));
            vFieldDescriptions.Add(new FieldDescription("Custom1", FieldType.Double));
            vFieldDescriptions.Add(new FieldDescription("Custom2", FieldType.Double));
            vFieldDescriptions.Add(new FieldDescription("Custom3", FieldType.String));
            vFieldDescriptions.Add(new FieldDescription("Custom4", FieldType.String));

            return vFieldDescriptions;
        }

        /// <summary>
        /// Integer MeshID with a date column, hydraulic doubles and Rainfall; Custom1 to Custom3
        /// keep generic stored names but get display aliases, and Custom4 is text.
        /// </summary>
        private static List<FieldDescription> GetMeshFields()
        {
            var vFieldDescriptions = new List<FieldDescription>() { new FieldDescription("MeshID", FieldType.Integer)};
            vFieldDescriptions.Add(new FieldDescription("Time", FieldType.Date));
            vFieldDescriptions.Add(new FieldDescription("Depth", FieldType.Double));
            vFieldDescriptions.Add(new FieldDescription("Flow", FieldType.Double));
            vFieldDescriptions.Add(new FieldDescription("Velocity", FieldType.Double));
            vFieldDescriptions.Add(new FieldDescription("Direction", FieldType.Double));
            vFieldDescriptions.Add(new FieldDescription("MaxDepth", FieldType.Double));
            FieldDescription tField = new FieldDescription("Custom1", FieldType.Double);
            tField.AliasName = "Elevation";
            vFieldDescriptions.Add(tField);
            FieldDescription tField1 = new FieldDescription("Custom2", FieldType.Double);
            tField1.AliasName = "Infiltration";
            vFieldDescriptions.Add(tField1);
            FieldDescription tField2 = new FieldDescription("Custom3", FieldType.Double);
            tField2.AliasName = "Evaporation";
            vFieldDescriptions.Add(tField2);
            vFieldDescriptions.Add(new FieldDescription("Rainfall", FieldType.Double));
            vFieldDescriptions.Add(new FieldDescription("Custom4", FieldType.String));


            return vFieldDescriptions;
        }

        /// <summary>
        /// Columns mirror the public properties of the survey Condition model, after fixed AssetID
        /// and InspectionName text columns.
        /// </summary>
        private static List<FieldDescription> GetPointDefectFields()
        {
            var vFieldDescriptions = new List<FieldDescription>() { new FieldDescription("AssetID", FieldType.String),
            new FieldDescription("InspectionName", FieldType.String)};
            CyneTra.Core.Survey.Condition pDefect = new CyneTra.Core.Survey.Condition();

            PropertyInfo[] properties = pDefect.GetType().GetProperties();

            // Type mapping: string to String, int and long to Integer, float and double to Double,
            // bool to SmallInteger. The UID property and any property of another type, such as a
            // date, an enum or a nullable int, get no column; a bool property therefore becomes a
            // SmallInteger column of the same name.
            foreach (PropertyInfo property in properties)
            {
                if (property.Name == "UID")
                {
                    continue;
                }
                if (property.PropertyType == typeof(string))
                {
                    vFieldDescriptions.Add(new FieldDescription(property.Name, FieldType.String));
                }
                else if (property.PropertyType == typeof(long) || property.PropertyType == typeof(int))
                {
                    vFieldDescriptions.Add(new FieldDescription(property.Name, FieldType.Integer));
                }
                else if (property.PropertyType == typeof(float) || property.PropertyType == typeof(double))
                {
                    vFieldDescriptions.Add(new FieldDescription(property.Name, FieldType.Double));
                }
                else if (property.PropertyType == typeof(bool))
                {
                    vFieldDescriptions.Add(new FieldDescription(property.Name, FieldType.SmallInteger));
                }
            }
            return vFieldDescriptions;
        }

        /// <summary>
        /// Same reflection mapping over FaultViewDefect, with only AssetID as a fixed leading
        /// column.
        /// </summary>
        private static List<FieldDescription> GetDDMDefectFields()
        {
            var vFieldDescriptions = new List<FieldDescription>() { new FieldDescription("AssetID", FieldType.String)};
            FaultViewDefect pDefect = new FaultViewDefect();

            PropertyInfo[] properties = pDefect.GetType().GetProperties();

            foreach (PropertyInfo property in properties)
            {
                if (property.Name == "UID")
                {
                    continue;
                }
                if (property.PropertyType == typeof(string))
                {
                    vFieldDescriptions.Add(new FieldDescription(property.Name, FieldType.String));
                }
                else if (property.PropertyType == typeof(long) || property.PropertyType == typeof(int))
                {
                    vFieldDescriptions.Add(new FieldDescription(property.Name, FieldType.Integer));
                }
                else if (property.PropertyType == typeof(float) || property.PropertyType == typeof(double))
                {
                    vFieldDescriptions.Add(new FieldDescription(property.Name, FieldType.Double));
                }
                else if (property.PropertyType == typeof(bool))
                {
                    vFieldDescriptions.Add(new FieldDescription(property.Name, FieldType.SmallInteger));
                }
            }
            return vFieldDescriptions;
        }

        /// <summary>
        /// No fixed columns: every mapped public property of ProjectContainer except UID becomes a
        /// column, by the same type rules as the defect lists.
        /// </summary>
        private static List<FieldDescription> GetProjectGroupFields()
        {
            var vFieldDescriptions = new List<FieldDescription>();

            var pGroup = new ProjectContainer();

            PropertyInfo[] properties = pGroup.GetType().GetProperties();

            foreach (PropertyInfo property in properties)
            {
                if (property.Name == "UID")
                {
                    continue;
                }
                if (property.PropertyType == typeof(string))
                {
                    vFieldDescriptions.Add(new FieldDescription(property.Name, FieldType.String));
                }
                else if (property.PropertyType == typeof(long) || property.PropertyType == typeof(int))
                {
                    vFieldDescriptions.Add(new FieldDescription(property.Name, FieldType.Integer));
                }
                else if (property.PropertyType == typeof(float) || property.PropertyType == typeof(double))
                {
                    vFieldDescriptions.Add(new FieldDescription(property.Name, FieldType.Double));
                }
                else if (property.PropertyType == typeof(bool))
                {
                    vFieldDescriptions.Add(new FieldDescription(property.Name, FieldType.SmallInteger));
                }
            }
            return vFieldDescriptions;
        }
        /// <summary>
        /// Like the project group list, but enum properties are also stored as Integer columns,
        /// which no other list in this file does.
        /// </summary>
        private static List<FieldDescription> GetRiskGroupFields()
        {
            var vFieldDescriptions = new List<FieldDescription>();

            var pGroup = new RiskGroupResult();

            PropertyInfo[] properties = pGroup.GetType().GetProperties();

            foreach (PropertyInfo property in properties)
            {
                if (property.Name == "UID")
                {
                    continue;
                }
                if (property.PropertyType == typeof(string))
                {
                    vFieldDescriptions.Add(new FieldDescription(property.Name, FieldType.String));
                }
                else if (property.PropertyType.IsEnum || property.PropertyType == typeof(long) || property.PropertyType == typeof(int))
                {
                    vFieldDescriptions.Add(new FieldDescription(property.Name, FieldType.Integer));
                }
                else if (property.PropertyType == typeof(float) || property.PropertyType == typeof(double))
                {
                    vFieldDescriptions.Add(new FieldDescription(property.Name, FieldType.Double));
                }
                else if (property.PropertyType == typeof(bool))
                {
                    vFieldDescriptions.Add(new FieldDescription(property.Name, FieldType.SmallInteger));
                }
            }
            return vFieldDescriptions;
        }

        /// <summary>
        /// Opens the file geodatabase at sPath and adds a PointDefect point class; unlike
        /// CreateDefectGeodatabase, a failed Build is shown to the user and gives false even if the
        /// class already exists.
        /// </summary>
        public static async Task<bool> CreatePointDefectFeatureClass(string sPath, SpatialReference pSpatialRef)
        {
            // A null geodatabase from OpenFileGDB ends the call with false before any schema work.
            Geodatabase geodatabase = await OpenFileGDB(sPath);
            if (geodatabase == null)
                return false;

            // SchemaBuilder and Build run inside QueuedTask.Run, ArcGIS Pro's worker thread for
            // geodatabase calls.
            return await QueuedTask.Run(() =>
            {

                SchemaBuilder builder = new SchemaBuilder(geodatabase);
                FeatureClassDescription pNewFeatureClassDescription;


                string sFeatureClassName = "PointDefect";

                // Fields come from reflection over the survey Condition model, so the class layout
                // follows that model's properties.
                var pFieldDescriptions = GetPointDefectFields();
                pNewFeatureClassDescription = new FeatureClassDescription(sFeatureClassName, pFieldDescriptions,
                       new ShapeDescription(GeometryType.Point, pSpatialRef));

                FeatureClassToken featureClassToken = builder.Create(pNewFeatureClassDescription);

                //Build the DDL, applying all of the above to the geodatabase
                bool success = builder.Build();

                // Errors are joined one per line and shown before false is returned.
                if (!success)
                {
                    IReadOnlyList<string> errors = builder.ErrorMessages;
                    //Enumerate contents of the errors string listing all errors with building the geodatabase.

                    Application.ServiceModule.ShowMsg(string.Join(Environment.NewLine, errors));
                    return false;
                }

                return true;
            });
        }


        /// <summary>
        /// Function to check the existence of a feature class in file GDB
        /// </summary>
        /// <param name="geodatabase"> Geodatabase</param>
        /// <param name="featureClassName"> Feature class name which you want to check</param>
        /// <returns></returns>
        public static async Task<bool> FeatureClassExistsAsync(Geodatabase geodatabase, string featureClassName)
        {
            // Any exception, whether from GetDefinition or from the queued task itself, is turned
            // into false, so every failure reads as the class not existing.
            try
            {
                return await QueuedTask.Run(() =>
                {
                    try
                    {
                        // Only whether this call throws matters; the fetched definition is
                        // discarded.
                        var featureClassDefinition = geodatabase.GetDefinition<FeatureClassDefinition>(featureClassName);
                        return true;
                    }
                    catch
                    {
                        // An exception indicates that the feature class doesn't exist
                        return false;
                    }
                });
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Opens an existing file geodatabase at sGeoDBPath and adds a DataPoints point class with
        /// AssetID and DataValue.
        /// </summary>
        public static async Task<bool> CreateContourGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            return await QueuedTask.Run(() =>
            {
                // System.Uri needs an absolute path here; a relative string throws
                // UriFormatException, which surfaces through the awaited task.
                using (Geodatabase geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new System.Uri(sGeoDBPath))))
                {
                    SchemaBuilder builder = new SchemaBuilder(geodatabase);

                    FeatureClassDescription pNewFeatureClassDescription;

                    string sFeatureClassName = "DataPoints";

                    var pFieldDescriptions = GetDataPointsFields();
                    pNewFeatureClassDescription = new FeatureClassDescription(sFeatureClassName, pFieldDescriptions,
                           new ShapeDescription(GeometryType.Point, pSpatialRef));

                    FeatureClassToken featureClassToken = builder.Create(pNewFeatureClassDescription);


                    //Build the DDL, applying all of the above to the geodatabase
                    bool success = builder.Build();

                    // When Build fails but DataPoints is already present, for example from an
                    // earlier call on the same geodatabase, the result is still true; build errors
                    // are never shown.
                    if (!success && !FeatureClassExists(geodatabase, sFeatureClassName))
                    {
                        return false;
                    }
                    return true;
                }
            });
        }

        /// <summary>
        /// Same steps as the contour creator with the DataPoints field list, but the class is named
        /// HGLPoints.
        /// </summary>
        public static async Task<bool> CreateHGLGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            return await QueuedTask.Run(() =>
            {
                using (Geodatabase geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new System.Uri(sGeoDBPath))))
                {
                    SchemaBuilder builder = new SchemaBuilder(geodatabase);

                    string sFeatureClassName = "HGLPoints";

                    var pFieldDescriptions = GetDataPointsFields();
                    FeatureClassDescription pNewFeatureClassDescription = new FeatureClassDescription(sFeatureClassName, pFieldDescriptions,
                           new ShapeDescription(GeometryType.Point, pSpatialRef));

                    FeatureClassToken featureClassToken = builder.Create(pNewFeatureClassDescription);


                    //Build the DDL, applying all of the above to the geodatabase
                    bool success = builder.Build();

                    // Accepts a failed Build when HGLPoints already exists, as the contour creator
                    // does.
                    if (!success && !FeatureClassExists(geodatabase, sFeatureClassName))
                    {
                        return false;
                    }
                    return true;
                }
            });
        }

        /// <summary>
        /// Creates a CutRasterPolygon class with AssetID and AssetType; the only polygon shape made
        /// in this file.
        /// </summary>
        public static async Task<bool> CreateCutRasterPolygonGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            return await QueuedTask.Run(() =>
            {
                using (Geodatabase geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new System.Uri(sGeoDBPath))))
                {
                    SchemaBuilder builder = new SchemaBuilder(geodatabase);

                    string sFeatureClassName = "CutRasterPolygon";

                    var pFieldDescriptions = GetCutRasterFields();
                    FeatureClassDescription pNewFeatureClassDescription = new FeatureClassDescription(sFeatureClassName, pFieldDescriptions,
                           new ShapeDescription(GeometryType.Polygon, pSpatialRef));

                    FeatureClassToken featureClassToken = builder.Create(pNewFeatureClassDescription);

                    //Build the DDL, applying all of the above to the geodatabase
                    bool success = builder.Build();

                    // An existing CutRasterPolygon class turns a failed Build into true.
                    if (!success && !FeatureClassExists(geodatabase, sFeatureClassName))
                    {
                        return false;
                    }
                    return true;
                }
            });
        }
        /// <summary>
        /// Creates a PourPoints point class with AssetID and AssetType, following the same
        /// create-or-accept-existing pattern.
        /// </summary>
        public static async Task<bool> CreatePourPointGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            return await QueuedTask.Run(() =>
            {
                using (Geodatabase geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new System.Uri(sGeoDBPath))))
                {
                    SchemaBuilder builder = new SchemaBuilder(geodatabase);


                    string sFeatureClassName = "PourPoints";

                    var pFieldDescriptions = GetPourPointsFields();
                    FeatureClassDescription pNewFeatureClassDescription = new FeatureClassDescription(sFeatureClassName, pFieldDescriptions,
                           new ShapeDescription(GeometryType.Point, pSpatialRef));

                    FeatureClassToken featureClassToken = builder.Create(pNewFeatureClassDescription);


                    //Build the DDL, applying all of the above to the geodatabase
                    bool success = builder.Build();

                    // Build errors are not reported; only the existence check decides a failed
                    // Build's result.
                    if (!success && !FeatureClassExists(geodatabase, sFeatureClassName))
                    {
                        return false;
                    }
                    return true;
                }
            });
        }

        /// <summary>
        /// Creates the same PointDefect class as CreatePointDefectFeatureClass, but opens the
        /// geodatabase itself, disposes it afterwards, stays silent on errors and accepts an
        /// existing class as success.
        /// </summary>
        public static async Task<bool> CreateDefectGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            return await QueuedTask.Run(() =>
            {
                using (Geodatabase geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new System.Uri(sGeoDBPath))))
                {
                    SchemaBuilder builder = new SchemaBuilder(geodatabase);

                    string sFeatureClassName = "PointDefect";

                    var pFieldDescriptions = GetPointDefectFields();
                    FeatureClassDescription pNewFeatureClassDescription = new FeatureClassDescription(sFeatureClassName, pFieldDescriptions,
                           new ShapeDescription(GeometryType.Point, pSpatialRef));

                    FeatureClassToken featureClassToken = builder.Create(pNewFeatureClassDescription);

                    //Build the DDL, applying all of the above to the geodatabase
                    bool success = builder.Build();

                    // Returns false only when Build fails and PointDefect is still absent.
                    if (!success && !FeatureClassExists(geodatabase, sFeatureClassName))
                    {
                        return false;
                    }
                    return true;
                }
            });
        }
    }
}
