/*
 * Builds and edits geodatabase schema and line geometry for the asset module. The polyline helpers
 * rebuild a line's vertex list with a replaced start or end point, and they return a new geometry
 * instead of changing the input. The schema methods assemble lists of FieldDescription, some fixed
 * and some generated by reflecting over a domain class's public properties. They queue
 * FeatureClassDescriptions on a SchemaBuilder, call Build once, and show the builder's error
 * messages through ServiceModule on failure. The file-geodatabase creators run inside
 * QueuedTask.Run, and several treat a failed Build as success when the target class already
 * exists, so they can be called again on the same path.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing.Attributes;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.Rehab;
using CyneTra.Core.Survey;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// Wraps one point into a polyline whose only vertex is that point; a null point yields
        /// null rather than an empty line.
        /// </summary>
        public static Geometry GetFirstPointLine(MapPoint pPt)
        {
            if (pPt == null) return null;
            var lstPoints = new List<MapPoint> { pPt };
            return PolylineBuilderEx.CreatePolyline(lstPoints);
        }
        //snap the start of a polyline feature
        public static Geometry SnapFirstPoint(Geometry pGeo, MapPoint pPt)
        {
            // A null input gives null, and any geometry that is not a polyline is handed back
            // unchanged, so callers can pass any feature shape.
            if (pGeo == null) return null;
            if (pGeo.GeometryType != GeometryType.Polyline) return pGeo;

            var pLine = pGeo as Polyline;
            var lstPoints = new List<MapPoint>();
            // Points lists the vertices of every part in order, and the new line is created from
            // this flat list; the input geometry is never modified.
            var pPtCol = pLine.Points; //read only point collection
            if (pPtCol.Count < 0) return pGeo;

            // Only index 0 is swapped: for vertices A, B, C and point P the list becomes P, B, C.
            // With no vertices the loop does not run and the list stays empty.
            for (int i = 0; i < pPtCol.Count; i++)
            {
                if (i == 0)
                    lstPoints.Add(pPt);
                else
                    lstPoints.Add(pPtCol[i]);
            }

            // CreatePolyline returns a new geometry, so callers must keep the result, because pGeo
            // still has its old first vertex.
            return PolylineBuilderEx.CreatePolyline(lstPoints);
        }
        //snap the end points of a polyline feature
        public static Geometry SnapEndPoints(Geometry pGeo, MapPoint pFromPt, MapPoint pToPt)
        {
            if (pGeo == null) return null;
            if (pGeo.GeometryType != GeometryType.Polyline) return pGeo;
            // When both snap points are null there is nothing to replace, so the original object
            // is returned rather than a rebuilt copy.
            if (pFromPt == null && pToPt == null) return pGeo;

            var pLine = pGeo as Polyline;
            var lstPoints = new List<MapPoint>();
            var pPtCol = pLine.Points; //read only point collection
            // A line with no vertices becomes a line made only of the given snap points: both
            // given gives From, To, and only one given gives a single vertex.
            if (pPtCol.Count < 1)
            {
                if (pFromPt != null)
                {
                    // Each snap point is rebuilt from X and Y alone, so any Z or M value on the
                    // passed point is not copied into the line.
                    lstPoints.Add(MapPointBuilderEx.CreateMapPoint(pFromPt.X, pFromPt.Y));
                }
                if (pToPt != null)
                {
                    lstPoints.Add(MapPointBuilderEx.CreateMapPoint(pToPt.X, pToPt.Y));
                }
            }
            else
            {
                // The first vertex is replaced when pFromPt is given and kept otherwise.
                if (pFromPt != null)
                {
                    lstPoints.Add(MapPointBuilderEx.CreateMapPoint(pFromPt.X, pFromPt.Y));
                }
                else
                    lstPoints.Add(pPtCol[0]);

                // With two or more vertices the middle ones are copied unchanged and only the last
                // is swapped: A, B, C, D with From F and To T gives F, B, C, T. With only From
                // given it gives F, B, C, D.
                if (pPtCol.Count > 1)
                {
                    // The bound Count - 1 stops before the last vertex, which is added separately
                    // below so that it can be replaced.
                    for (int i = 1; i < pPtCol.Count - 1; i++) //start to end index -1
                    {
                        lstPoints.Add(pPtCol[i]);
                    }

                    if (pToPt != null)
                    {
                        lstPoints.Add(MapPointBuilderEx.CreateMapPoint(pToPt.X, pToPt.Y));
                    }
                    else
                        lstPoints.Add(pPtCol[pPtCol.Count - 1]);
                }
                else
                {
                    // In a single-vertex line, index 0 is both the first and the last vertex, so
                    // it is read twice. Vertex A with only From F gives F, A; with only To T gives
                    // A, T; with both gives F, T.
                    if (pToPt != null)
                    {
                        lstPoints.Add(MapPointBuilderEx.CreateMapPoint(pToPt.X, pToPt.Y));
                    }
                    else
                        lstPoints.Add(pPtCol[pPtCol.Count - 1]);
                }
            }

            return PolylineBuilderEx.CreatePolyline(lstPoints);
        }

        /// <summary>
        /// Because this is async void, callers cannot await it or catch its exceptions; after the
        /// prompt it runs on by itself.
        /// </summary>
        public static async void AddMappingFieldsToAssetLayers()
        {
            DialogResult result = MessageBox.Show("This action will append extra fields to your existing geodatabase.  Are you sure?",
                                   "Add Mapping Fields",
                                   MessageBoxButtons.YesNoCancel);
            // Only Yes continues; No and Cancel both leave the geodatabase untouched.
            if (result != DialogResult.Yes)
                return;

            bool bFieldsAdded = false;
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            // The registry decides the network kind. Water uses the Pipe and Junction asset types;
            // otherwise Sewer and Node fill the same two roles.
            int nAssetType = regInfo.IsWater() ? (int)WaterAssetType.Pipe : (int)SewerAssetType.Sewer;
            FeatureLayer pipeLayer = AssetModule.GetAssetLayer(nAssetType);
            if (pipeLayer != null)
            {
                // The boolean argument is false for this line layer and true for the point layer
                // below; what it changes is decided inside AddMappingFieldsToGeodatabase.
                if (await AddMappingFieldsToGeodatabase(pipeLayer,false,regInfo.IsWater()))
                {
                    ServiceModule.ShowMsg("Mapping fields have been added into pipe layer.", MessageCategory.Error);
                    bFieldsAdded = true;
                }
            }

            // The junction layer is processed even when the pipe layer was missing or returned
            // false, so each layer succeeds or fails on its own.
            nAssetType = regInfo.IsWater() ? (int)WaterAssetType.Junction : (int)SewerAssetType.Node;
            FeatureLayer junctionLayer = AssetModule.GetAssetLayer(nAssetType);
            if (junctionLayer != null)
            {
                if (await AddMappingFieldsToGeodatabase(junctionLayer, true, regInfo.IsWater()))
                {
                    ServiceModule.ShowMsg("Mapping fields have been added into junction layer.", MessageCategory.Error);
                    bFieldsAdded = true;
                }
            }

            // The map is redrawn only when at least one layer reported added fields and a map view
            // is active; RedrawAsync is started without being awaited.
            if(bFieldsAdded && MapView.Active!=null)
            {
                MapView.Active.RedrawAsync(true);
            }
        }

        /// <summary>
        /// Creates a memory geodatabase from default MemoryConnectionProperties with one feature
        /// class per asset type. The geodatabase is disposed when the using block ends, so the bool
        /// result is all that reaches the caller.
        /// </summary>
        public static bool CreateMemoryGeodatabase(bool bIsWater,string sGeoDBPath, SpatialReference pSpatialRef)
        {
            var memoryConnectionProperties = new MemoryConnectionProperties();
            using (Geodatabase geodatabase = SchemaBuilder.CreateGeodatabase(memoryConnectionProperties))
            {
                SchemaBuilder schemaBuilder = new SchemaBuilder(geodatabase);
                if(bIsWater)
                {
                    // Walks WaterAssetType values downward from Pipe to Junction and names each
                    // class after its enum text. Values at or below Tank get point shapes and
                    // higher ones get polylines, so the split depends on the enum's numeric order.
                    for (WaterAssetType type = WaterAssetType.Pipe; type >= WaterAssetType.Junction; type--)
                    {
                        string s = type.ToString();
                        if (type <= WaterAssetType.Tank)
                        {
                            var lineFeatureClassDescription = new FeatureClassDescription(s, GetWaterModelFields(type, true, false, true), new ShapeDescription(GeometryType.Point, pSpatialRef));
                            var lineFeatureClassToken = schemaBuilder.Create(lineFeatureClassDescription);
                        }
                        else
                        {
                            var lineFeatureClassDescription = new FeatureClassDescription(s, GetWaterModelFields(type, true, false, true), new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                            var lineFeatureClassToken = schemaBuilder.Create(lineFeatureClassDescription);
                        }
                    }
                }
                else
                {
                    // Does the same downward walk for sewer types. Values from Node up to Storage
                    // become point classes with node fields; values above Storage become polyline
                    // classes with link fields.
                    for (SewerAssetType type = SewerAssetType.Sewer; type >= SewerAssetType.Node; type--)
                    {
                        string s = type.ToString();
                        if (type <= SewerAssetType.Storage)
                        {
                            var pointFeatureClassDescription = new FeatureClassDescription(s, GetNodeFields(false), new ShapeDescription(GeometryType.Point, pSpatialRef));
                            var pointFeatureClassToken = schemaBuilder.Create(pointFeatureClassDescription);
                        }
                        else
                        {
                            var lineFeatureClassDescription = new FeatureClassDescription(s, GetLinkFields(false), new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                            var lineFeatureClassToken = schemaBuilder.Create(lineFeatureClassDescription);
                        }
                    }
                }

                // Create only queues each description, and nothing is written until Build runs
                // them all together. On failure, all ErrorMessages are joined with newlines into
                // one message.
                bool bSuccess = schemaBuilder.Build();
                if (!bSuccess)
                {
                    var errorMessage = schemaBuilder.ErrorMessages;
                    ServiceModule.ShowMsg(string.Join(Environment.NewLine, errorMessage), MessageCategory.Error);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// DataPoints and HGLPoints share this schema: a text asset key and one double value per
        /// point.
        /// </summary>
        private static List<FieldDescription> GetDataPointsFields()
        {
            List<FieldDescription> lstFields = new List<FieldDescription>
            {
                new FieldDescription("AssetID", FieldType.String),
                new FieldDescription("DataValue", FieldType.Double)
            };

            return lstFields;
        }
        private static List<FieldDescription> GetPourPointsFields()
        {
            List<FieldDescription> lstFields = new List<FieldDescription>
            {
                new FieldDescription("AssetID", FieldType.String),
                new FieldDescription("AssetType", FieldType.Integer)
            };

            return lstFields;
        }
        /// <summary>
        /// Has the same two fields as the pour point schema and is used for the CutRasterPolygon
        /// polygon class.
        /// </summary>
        private static List<FieldDescription> GetCutRasterFields()
        {
            List<FieldDescription> lstFields = new List<FieldDescription>
            {
                new FieldDescription("AssetID", FieldType.String),
                new FieldDescription("AssetType", FieldType.Integer)
            };

            return lstFields;
        }
        /// <summary>
        /// AssetID comes first, followed by five double measurements and then two text custom
        /// fields, giving eight fields in all.
        /// </summary>
        private static List<FieldDescription> GetPointTemperatureFields()
        {
            List<FieldDescription> lstFields = new List<FieldDescription>
            {
                new FieldDescription("AssetID", FieldType.String)
            };

            lstFields.Add(new FieldDescription("Temperature", FieldType.Double));
            lstFields.Add(new FieldDescription("RelativeTemp", FieldType.Double));
            lstFields.Add(new FieldDescription("Energy", FieldType.Double));
            lstFields.Add(new FieldDescription("Custom1", FieldType.Double));
            lstFields.Add(new FieldDescription("Custom2", FieldType.Double));
            lstFields.Add(new FieldDescription("Custom3", FieldType.String));
            lstFields.Add(new FieldDescription("Custom4", FieldType.String));

            return lstFields;
        }
        /// <summary>
        /// Holds MeshID, a Date field, and then doubles. Custom1 to Custom3 keep their stored names
        /// and only gain display aliases, so queries must still use the Custom names.
        /// </summary>
        private static List<FieldDescription> GetMeshFields()
        {
            List<FieldDescription> lstFields = new List<FieldDescription>
            {
                new FieldDescription("MeshID", FieldType.Integer)
            };

            lstFields.Add(new FieldDescription("Time", FieldType.Date));
            lstFields.Add(new FieldDescription("Depth", FieldType.Double));
            lstFields.Add(new FieldDescription("Flow", FieldType.Double));
            lstFields.Add(new FieldDescription("Velocity", FieldType.Double));
            lstFields.Add(new FieldDescription("Direction", FieldType.Double));
            lstFields.Add(new FieldDescription("MaxDepth", FieldType.Double));
            FieldDescription pField = new FieldDescription("Custom1", FieldType.Double);
            pField.AliasName = "Elevation";
            lstFields.Add(pField);
            pField = new FieldDescription("Custom2", FieldType.Double);
            pField.AliasName = "Infiltration";
            lstFields.Add(pField);
            pField = new FieldDescription("Custom3", FieldType.Double);
            pField.AliasName = "Evaporation";
            lstFields.Add(pField);
            lstFields.Add(new FieldDescription("Rainfall", FieldType.Double));
            lstFields.Add(new FieldDescription("Custom4", FieldType.String));

            return lstFields;
        }
        /// <summary>
        /// Besides the fixed AssetID and InspectionName, one field is generated for each public
        /// property of Condition and named after that property.
        /// </summary>
        private static List<FieldDescription> GetPointDefectFields()
        {
            List<FieldDescription> lstFields = new List<FieldDescription>
            {
                new FieldDescription("AssetID", FieldType.String),
                new FieldDescription("InspectionName", FieldType.String)
            };


            // The Condition instance is created only so its type's properties can be read.
            Condition phyCondition = new Condition();
            // Field order follows GetProperties, which does not promise declaration order, so code
            // should look these fields up by name rather than by position.
            var properties =  phyCondition.GetType().GetProperties();
            foreach (var prop in properties)
            {
                if (prop.Name == "UID")
                    continue;

                // Types map as follows: string to String, int or long to Integer, float or double
                // to Double, and bool to SmallInteger. Properties of any other type, and the one
                // named UID, get no field. For example, a bool property Repaired would become a
                // SmallInteger field named Repaired.
                if (prop.PropertyType == typeof(string))
                {
                    lstFields.Add(new FieldDescription(prop.Name, FieldType.String));
                }
                else if (prop.PropertyType == typeof(long) || prop.PropertyType == typeof(int))
                {
                    lstFields.Add(new FieldDescription(prop.Name, FieldType.Integer));
                }
                else if (prop.PropertyType == typeof(float) || prop.PropertyType == typeof(double))
                {
                    lstFields.Add(new FieldDescription(prop.Name, FieldType.Double));
                }
                else if (prop.PropertyType == typeof(bool))
                {
                    lstFields.Add(new FieldDescription(prop.Name, FieldType.SmallInteger));
                }
            }

            return lstFields;
        }
        /// <summary>
        /// Uses the same reflection scheme as the point defect fields, over FaultViewDefect, with
        /// only AssetID as a fixed leading field.
        /// </summary>
        private static List<FieldDescription> GetDDMDefectFields()
        {
            List<FieldDescription> lstFields = new List<FieldDescription>
            {
                new FieldDescription("AssetID", FieldType.String)
            };


            FaultViewDefect ddmDefect = new FaultViewDefect();
            var properties = ddmDefect.GetType().GetProperties();
            foreach (var prop in properties)
            {
                if (prop.Name == "UID")
                    continue;

                if (prop.PropertyType == typeof(string))
                {
                    lstFields.Add(new FieldDescription(prop.Name, FieldType.String));
                }
                else if (prop.PropertyType == typeof(long) || prop.PropertyType == typeof(int))
                {
                    lstFields.Add(new FieldDescription(prop.Name, FieldType.Integer));
                }
                else if (prop.PropertyType == typeof(float) || prop.PropertyType == typeof(double))
                {
                    lstFields.Add(new FieldDescription(prop.Name, FieldType.Double));
                }
                else if (prop.PropertyType == typeof(bool))
                {
                    lstFields.Add(new FieldDescription(prop.Name, FieldType.SmallInteger));
                }
            }

            return lstFields;
        }
        /// <summary>
        /// Starts with no fixed fields, so the schema is exactly the mapped public properties of
        /// ProjectContainer.
        /// </summary>
        private static List<FieldDescription> GetProjectGroupFields()
        {
            List<FieldDescription> lstFields = new List<FieldDescription>();


            ProjectContainer ddmDefect = new ProjectContainer();
            var properties = ddmDefect.GetType().GetProperties();
            foreach (var prop in properties)
            {
                if (prop.Name == "UID")
                    continue;

                if (prop.PropertyType == typeof(string))
                {
                    lstFields.Add(new FieldDescription(prop.Name, FieldType.String));
                }
                else if (prop.PropertyType == typeof(long) || prop.PropertyType == typeof(int))
                {
                    lstFields.Add(new FieldDescription(prop.Name, FieldType.Integer));
                }
                else if (prop.PropertyType == typeof(float) || prop.PropertyType == typeof(double))
                {
                    lstFields.Add(new FieldDescription(prop.Name, FieldType.Double));
                }
                else if (prop.PropertyType == typeof(bool))
                {
                    lstFields.Add(new FieldDescription(prop.Name, FieldType.SmallInteger));
                }
            }

            return lstFields;
        }

        /// <summary>
        /// Works like the project group fields, except that enum-typed properties are also kept and
        /// mapped to Integer fields.
        /// </summary>
        private static List<FieldDescription> GetRiskGroupFields()
        {
            List<FieldDescription> lstFields = new List<FieldDescription>();


            RiskGroupResult ddmDefect = new RiskGroupResult();
            var properties = ddmDefect.GetType().GetProperties();
            foreach (var prop in properties)
            {
                if (prop.Name == "UID")
                    continue;

                if (prop.PropertyType == typeof(string))
                {
                    lstFields.Add(new FieldDescription(prop.Name, FieldType.String));
                }
                else if (prop.PropertyType.IsEnum || prop.PropertyType == typeof(long) || prop.PropertyType == typeof(int))
                {
                    lstFields.Add(new FieldDescription(prop.Name, FieldType.Integer));
                }
                else if (prop.PropertyType == typeof(float) || prop.PropertyType == typeof(double))
                {
                    lstFields.Add(new FieldDescription(prop.Name, FieldType.Double));
                }
                else if (prop.PropertyType == typeof(bool))
                {
                    lstFields.Add(new FieldDescription(prop.Name, FieldType.SmallInteger));
                }
            }

            return lstFields;
        }
        /// <summary>
        /// Opens the file geodatabase at sPath first and returns false if that gives null, then
        /// queues a single PointDefect point class.
        /// </summary>
        public static async Task<bool> CreatePointDefectFeatureClass(string sPath, SpatialReference pSpatialRef)
        {
            var lstGDB = await OpenFileGDB(sPath);
            var geodatabase = lstGDB;
            if (geodatabase == null) return false;

            // The SchemaBuilder work runs inside QueuedTask.Run, and the bool returned by the
            // lambda becomes the method's result.
            return await QueuedTask.Run(() =>
            {
                SchemaBuilder schemaBuilder = new SchemaBuilder(geodatabase);
                FeatureClassDescription pointFeatureClassDescription = null;
                FeatureClassToken pointFeatureClassToken = null;

                pointFeatureClassDescription = new FeatureClassDescription("PointDefect", GetPointDefectFields(), new ShapeDescription(GeometryType.Point, pSpatialRef));
                pointFeatureClassToken = schemaBuilder.Create(pointFeatureClassDescription);

                // Unlike the contour and pour point creators, this method reports a Build failure
                // even when PointDefect already exists.
                bool bSuccess = schemaBuilder.Build();
                if (!bSuccess)
                {
                    var errorMessage = schemaBuilder.ErrorMessages;
                    ServiceModule.ShowMsg(string.Join(Environment.NewLine, errorMessage), MessageCategory.Error);
                    return false;
                }
                return true;
            });
        }
        /// <summary>
        /// GetDefinition throws when no feature class of that name exists, so the inner catch turns
        /// a missing class into false. The outer catch returns false if the queued task itself
        /// fails.
        /// </summary>
        public static async Task<bool> FeatureClassExistsAsync(Geodatabase geodatabase, string featureClassName)
        {
            try
            {
                return await QueuedTask.Run(() =>
                {
                    try
                    {
                        var definition = geodatabase.GetDefinition<FeatureClassDefinition>(featureClassName);
                        return true;
                    }
                    catch
                    {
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
        /// Opens an existing file geodatabase at sGeoDBPath and adds a DataPoints point class; the
        /// path must already hold a geodatabase, because nothing here creates one.
        /// </summary>
        public static async Task<bool> CreateContourGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            return await QueuedTask.Run(() =>
            {
                // The using block closes the geodatabase before the task returns, so callers must
                // reopen it to write features.
                using (Geodatabase geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath))))
                {
                    SchemaBuilder schemaBuilder = new SchemaBuilder(geodatabase);
                    var dataPointsFeatureClassDescription = new FeatureClassDescription("DataPoints", GetDataPointsFields(), new ShapeDescription(GeometryType.Point, pSpatialRef));
                    var dataPointsFeatureClassToken = schemaBuilder.Create(dataPointsFeatureClassDescription);

                    bool bSuccess = schemaBuilder.Build();
                    // A failed Build counts as success when DataPoints already exists, so calling
                    // this twice on one geodatabase returns true both times.
                    if (!bSuccess && !FeatureClassExists(geodatabase, "DataPoints"))
                    {
                        var errorMessage = schemaBuilder.ErrorMessages;
                        ServiceModule.ShowMsg(string.Join(Environment.NewLine, errorMessage), MessageCategory.Error);
                        return false;
                    }
                    return true;
                }
            });
        }

        /// <summary>
        /// Follows the same flow as the contour method but creates the HGLPoints class, which
        /// reuses the DataPoints field set.
        /// </summary>
        public static async Task<bool> CreateHGLGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            return await QueuedTask.Run(() =>
            {
                using (Geodatabase geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath))))
                {
                    SchemaBuilder schemaBuilder = new SchemaBuilder(geodatabase);
                    var hglFeatureClassDescription = new FeatureClassDescription("HGLPoints", GetDataPointsFields(), new ShapeDescription(GeometryType.Point, pSpatialRef));
                    var hglFeatureClassToken = schemaBuilder.Create(hglFeatureClassDescription);

                    bool bSuccess = schemaBuilder.Build();
                    if (!bSuccess && !FeatureClassExists(geodatabase, "HGLPoints"))
                    {
                        var errorMessage = schemaBuilder.ErrorMessages;
                        ServiceModule.ShowMsg(string.Join(Environment.NewLine, errorMessage), MessageCategory.Error);
                        return false;
                    }
                    return true;
                }
            });
        }

        /// <summary>
        /// Unlike the two methods above, this one creates the file geodatabase when its folder is
        /// missing and opens it otherwise.
        /// </summary>
        public static async Task<bool> CreateCutRasterPolygonGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            return await QueuedTask.Run(() =>
            {
                FileGeodatabaseConnectionPath path = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                Geodatabase geodatabase = null;
                bool bNewDB = false;
                // A file geodatabase is a folder on disk, so Directory.Exists decides between
                // opening and creating.
                if (Directory.Exists(sGeoDBPath))
                {
                    geodatabase = new Geodatabase(path);
                    bNewDB = true;
                }
                else
                {
                    geodatabase = SchemaBuilder.CreateGeodatabase(path);
                }

                if (geodatabase == null) return false;

                SchemaBuilder schemaBuilder = new SchemaBuilder(geodatabase);
                // This is the only polygon class in the file; its fields come from
                // GetCutRasterFields.
                var polyFeatureClassDescription = new FeatureClassDescription("CutRasterPolygon", GetCutRasterFields(), new ShapeDescription(GeometryType.Polygon, pSpatialRef));
                var polyFeatureClassToken = schemaBuilder.Create(polyFeatureClassDescription);

                bool bSuccess = schemaBuilder.Build();
                // As with the other creators, an existing CutRasterPolygon class turns a Build
                // failure into success.
                if (!bSuccess && !FeatureClassExists(geodatabase, "CutRasterPolygon"))
                {
                    var errorMessage = schemaBuilder.ErrorMessages;
                    ServiceModule.ShowMsg(string.Join(Environment.NewLine, errorMessage), MessageCategory.Error);
                    return false;
                }

                return true;
            });
        }
        /// <summary>
        /// Uses the same open-or-create flow as the cut raster method, adding a PourPoints point
        /// class with AssetID and an integer AssetType.
        /// </summary>
        public static async Task<bool> CreatePourPointGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            return await QueuedTask.Run(() =>
            {
                FileGeodatabaseConnectionPath path = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                Geodatabase geodatabase = null;
                bool bNewDB = false;
                if (Directory.Exists(sGeoDBPath))
                {
                    geodatabase = new Geodatabase(path);
                    bNewDB = true;
                }
                else
                {
                    geodatabase = SchemaBuilder.CreateGeodatabase(path);
                }

                if (geodatabase == null) return false;

                SchemaBuilder schemaBuilder = new SchemaBuilder(geodatabase);
                var pointFeatureClassDescription = new FeatureClassDescription("PourPoints", GetPourPointsFields(), new ShapeDescription(GeometryType.Point, pSpatialRef));
                var pointFeatureClassToken = schemaBuilder.Create(pointFeatureClassDescription);

                bool bSuccess = schemaBuilder.Build();
                // Returning true when PourPoints already exists lets repeated runs on the same
                // folder succeed.
                if (!bSuccess && !FeatureClassExists(geodatabase, "PourPoints"))
                {
                    var errorMessage = schemaBuilder.ErrorMessages;
                    ServiceModule.ShowMsg(string.Join(Environment.NewLine, errorMessage), MessageCategory.Error);
                    return false;
                }

                return true;
            });
        }

    }

}
