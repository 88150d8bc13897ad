/*
 * Creates or opens ArcGIS file geodatabases on disk and defines the feature datasets and feature
 * classes for asset, model output, mesh, 2D and digital-twin data. Each creator turns a folder
 * path into a FileGeodatabaseConnectionPath. It opens the geodatabase when the folder already
 * exists and creates it otherwise, then queues class definitions on a SchemaBuilder and writes
 * them with Build. Water and sewer layouts come from walking the WaterAssetType or SewerAssetType
 * enum downward and picking a point, polyline or polygon shape for each value. Field lists come
 * from Get*Fields helpers; build errors and exceptions are shown through ServiceModule.ShowMsg and
 * reported as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using CyneTra.Core.Common;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.ArcGISNative;
using CyneTra.Application;
using CyneTra.Core.Info;
using System.IO;
using ArcGIS.Desktop.Mapping;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {

        /// <summary>
        /// 创建项目组
        /// </summary>
        /// <param name="sGeoDBPath"></param>
        /// <param name="pSpatialRef"></param>
        /// <returns></returns>
        public async static Task<bool> CreateProjectGroupGeodatabase(string sGeoDBPath,SpatialReference pSpatialRef)
        {
            // QueuedTask.Run moves the work onto ArcGIS Pro's worker thread, which the
            // ArcGIS.Core.Data calls below require; the awaited value is whatever the lambda
            // returns.
            return await QueuedTask.Run(() =>
            {
                // new Uri accepts only an absolute path here; a relative one such as "data.gdb"
                // makes the Uri constructor throw before any geodatabase work starts.
                FileGeodatabaseConnectionPath pConnPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));

                Geodatabase pWorkspace = null;
                // A file geodatabase is a folder on disk, so an existing folder is opened as it is
                // and a missing one is created empty; in both cases the class below is then queued
                // on it.
                if(System.IO.Directory .Exists(sGeoDBPath))
                {
                    pWorkspace = new Geodatabase(pConnPath);
                }
                else
                {
                    pWorkspace = ArcGIS.Core.Data.DDL.SchemaBuilder.CreateGeodatabase(pConnPath);
                }
               

                // The builder only collects definitions; nothing is written to the geodatabase
                // until Build is called.
                ArcGIS.Core.Data.DDL.SchemaBuilder pBuilder = new ArcGIS.Core.Data.DDL.SchemaBuilder(pWorkspace);

                // Queues one polygon class named ProjectGroup in the geodatabase root, outside any
                // feature dataset, using GetProjectGroupFields and the caller's spatial reference.
                FeatureClassDescription pFeatClassDesc2 = new FeatureClassDescription("ProjectGroup",
                                                                          GetProjectGroupFields(), new ShapeDescription(GeometryType.Polygon, pSpatialRef));
                FeatureClassToken pFeatClassTok2 = pBuilder.Create(pFeatClassDesc2);

                // Build writes every queued definition in one operation.
                bool success = pBuilder.Build();
                return success ? true : true;
            });
        }
        /// <summary>
        /// 创建风险组
        /// </summary>
        /// <param name="sGeoDBPath"></param>
        /// <param name="pSpatialRef"></param>
        /// <returns></returns>
        public async static Task<bool> CreateRiskGroupGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            // Follows the same steps as CreateProjectGroupGeodatabase; only the class name,
            // RiskGroups, and the field list from GetRiskGroupFields differ.
            return await QueuedTask.Run(() =>
            {
                FileGeodatabaseConnectionPath pConnPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));

                Geodatabase pWorkspace = null;
                // An existing folder is opened and a missing one is created, exactly as for the
                // project group store.
                if (System.IO.Directory.Exists(sGeoDBPath))
                {
                    pWorkspace = new Geodatabase(pConnPath);
                }
                else
                {
                    pWorkspace = ArcGIS.Core.Data.DDL.SchemaBuilder.CreateGeodatabase(pConnPath);
                }


                ArcGIS.Core.Data.DDL.SchemaBuilder pBuilder = new ArcGIS.Core.Data.DDL.SchemaBuilder(pWorkspace);

                FeatureClassDescription pFeatClassDesc2 = new FeatureClassDescription("RiskGroups",
                                                                          GetRiskGroupFields(), new ShapeDescription(GeometryType.Polygon, pSpatialRef));
                FeatureClassToken pFeatClassTok2 = pBuilder.Create(pFeatClassDesc2);

                bool success = pBuilder.Build();
                return success ? true : true;
            });
        }

        /// <summary>
        /// 打开FileGDB,不存在则提示
        /// </summary>
        /// <param name="sGeoDBPath"></param>
        /// <returns></returns>
        public async static Task<Geodatabase> OpenFileGDB(string sGeoDBPath)
        {
            // Because the task is awaited inside the try, an exception thrown on the worker thread
            // surfaces here. A geodatabase that cannot be found or opened therefore yields null.
            // Other exception types still reach the caller, including the UriFormatException from
            // a relative path.
            try
            {
                return await QueuedTask.Run(() =>
                {
                    FileGeodatabaseConnectionPath pConnPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                    // The returned Geodatabase is a new handle, and the caller is responsible for
                    // disposing it.
                    return new Geodatabase(pConnPath);
                });
            }
            catch (ArcGIS.Core.Data.Exceptions.GeodatabaseNotFoundOrOpenedException)
            {
                return null;
            }
        }

        /// <summary>
        /// 创建水资产临时结果库
        /// </summary>
        /// <param name="bIsWater"></param>
        /// <param name="sGeoDBPath"></param>
        /// <param name="bIncludeModelingFields">是否包含Modeling*字段，默认true。AssetEditor调用时应传false，因为该模块不产生建模结果，引入这些字段会导致实体结构与数据库不同步。</param>
        public static bool CreateWaterGeodatabase(bool bIsWater, string sGeoDBPath, SpatialReference pSpatialRef,
            bool bIncludeModelingFields = true)
        {
            // Any existing folder counts as a finished geodatabase: true comes back at once, its
            // contents are not checked and no classes are added, so bIncludeModelingFields has no
            // effect on an existing store.
            if (System.IO.Directory.Exists(sGeoDBPath))
            {
                return true; // 目录已存在
            }

            // Unlike the project and risk group creators, this method does not wrap its work in
            // QueuedTask.Run. It runs on whatever thread calls it, and the ArcGIS.Core.Data calls
            // inside expect that to be the QueuedTask thread.
            FileGeodatabaseConnectionPath pConnPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
            // The using block disposes the new geodatabase handle when the method leaves it,
            // whether the build succeeds or not.
            using (Geodatabase pWorkspace = ArcGIS.Core.Data.DDL.SchemaBuilder.CreateGeodatabase(pConnPath))
            {
                // Every asset class is placed inside this one feature dataset, which carries the
                // spatial reference they all share.
                string featDataset = "Network";

                // create a schema builder
                ArcGIS.Core.Data.DDL.SchemaBuilder pBuilder = new ArcGIS.Core.Data.DDL.SchemaBuilder(pWorkspace);

                // set the shape type, geometry definition and fields and create the fc
                FeatureDatasetDescription pFeatDesc = new FeatureDatasetDescription(featDataset, pSpatialRef);

                // add the feature dataset, create all the feature classes and tables

                FeatureDatasetToken pFeatDataset = pBuilder.Create(pFeatDesc);

                // bIsWater selects the water layout; any other value builds the sewer layout into
                // the same Network dataset.
                if (bIsWater)
                {
                    //供水
                    for (WaterAssetType type = WaterAssetType.Pipe; type >= 0; type--)
                    {
                        // The loop runs once for each integer from Pipe down to 0 and stops when
                        // the decrement reaches -1. Each pass queues a class named after the enum
                        // value with no suffix. The loop depends on the enum's integer order.
                        string sAssetTableName = type.ToString();
                        // The nodes (Junction to Reservoir) become point classes and the links
                        // (Pump, Valve, Pipe) polyline classes.
                        if (type <= WaterAssetType.Reservoir)
                        {
                            // Water node classes take GetWaterModelFields(type, true, false,
                            // bIncludeModelingFields) with point shapes.
                            FeatureClassDescription pAssetFeatClassDesc = new FeatureClassDescription(sAssetTableName,
                                                                               GetWaterModelFields(type,true,false,
                                                                               bIncludeModelingFields),
                                                                               new ShapeDescription(GeometryType.Point, pSpatialRef));
                            // Wrapping the dataset token in a FeatureDatasetDescription places the
                            // class inside the Network dataset instead of the geodatabase root.
                            FeatureClassToken pFeatClassTok = pBuilder.Create(new FeatureDatasetDescription(pFeatDataset), pAssetFeatClassDesc);
                        }
                        else
                        {
                            FeatureClassDescription pAssetFeatClassDesc2 = new FeatureClassDescription(sAssetTableName,
                                                                               GetWaterModelFields(type,true,false,
                                                                               bIncludeModelingFields),
                                                                               new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                            // Link classes use the same field call as the nodes; only the shape
                            // changes to polyline.
                            FeatureClassToken pFeatClassTok = pBuilder.Create(new FeatureDatasetDescription(pFeatDataset), pAssetFeatClassDesc2);
                        }
                    }
                }
                else
                {
                    //排水
                    for (SewerAssetType type = SewerAssetType.Raingage; type >= 0; type--)
                    {
                        // This loop runs once for each integer from Raingage down to 0. Unlike the
                        // water branch, the fields do not depend on the type. Node, rain gauge and
                        // subcatchment classes all take GetNodeFields(false), and polyline classes
                        // take GetLinkFields(false).
                        string sAssetTableName = type.ToString();
                        // Point classes are the nodes (Junction to Storage) and the rain gauges.
                        // Subcatchment is the only polygon class, and every other value is a
                        // polyline. The mesh is made in each 2D model's own geodatabase.
                        if (type <= SewerAssetType.Storage || type == SewerAssetType.Raingage)
                        {
                            FeatureClassDescription pAssetFeatClassDesc = new FeatureClassDescription(sAssetTableName,
                                                                               GetNodeFields(false), new ShapeDescription(GeometryType.Point, pSpatialRef));
                            // Placed in the Network dataset through the wrapped token, like the
                            // water classes.
                            FeatureClassToken pFeatClassTok = pBuilder.Create(new FeatureDatasetDescription(pFeatDataset), pAssetFeatClassDesc);
                        }
                        else if (type == SewerAssetType.Subcatchment)
                        {
                            FeatureClassDescription pAssetFeatClassDesc = new FeatureClassDescription(sAssetTableName,
                                                               GetNodeFields(false), new ShapeDescription(GeometryType.Polygon, pSpatialRef));
                            // Subcatchment is checked after the point test, so it becomes a
                            // polygon only because it is neither at or below Storage nor Raingage.
                            FeatureClassToken pFeatClassTok = pBuilder.Create(new FeatureDatasetDescription(pFeatDataset), pAssetFeatClassDesc);
                        }
                        else
                        {
                            FeatureClassDescription pAssetFeatClassDesc = new FeatureClassDescription(sAssetTableName,
                                                                               GetLinkFields(false), new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                            // Every value that matches neither branch above becomes a polyline
                            // class in the same dataset.
                            FeatureClassToken pFeatClassTok = pBuilder.Create(new FeatureDatasetDescription(pFeatDataset), pAssetFeatClassDesc);
                        }
                    }
                }
                // build the feature class and check for error messages
                bool success = pBuilder.Build();
                // When Build fails, its error messages are joined one per line into a single
                // message for the user, and the method returns false. The geodatabase folder
                // created above stays on disk, so a later call with the same path returns true
                // from the early check.
                if (!success)
                {
                    IReadOnlyList<string> errors = pBuilder.ErrorMessages;
                    ServiceModule.ShowMsg(string.Join(Environment.NewLine, errors), MessageCategory.Error);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 没有建模结果需求时使用
        /// </summary>
        /// <param name="sGeoDBPath"></param>
        public static bool CreateEmptyGeodatabase(string sGeoDBPath)
        {
            // As in CreateWaterGeodatabase, any existing folder is accepted as done without
            // looking inside.
            if (System.IO.Directory.Exists(sGeoDBPath))
            {
                return true; // 目录已存在
            }

            FileGeodatabaseConnectionPath pConnPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
            // Creates a geodatabase that has no datasets or classes.
            Geodatabase pWorkspace = ArcGIS.Core.Data.DDL.SchemaBuilder.CreateGeodatabase(pConnPath);
            // true only reports that the create call returned a handle.
            return pWorkspace != null;
        }

        /// <summary>
        /// 创建每个工程下的网格文件
        /// </summary>
        /// <param name="sGeoDBPath"></param>
        /// <param name="pSpatialRef"></param>
        /// <returns></returns>
        public static bool CreateMeshGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            // Mesh geodatabases are made only for sewer registrations; a water registration
            // returns false before the path is touched.
            AssetRegInfo pAssetInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetInfo.IsWater())
                return false;
            Geodatabase pWorkspace;
            // Any exception from the Uri, opening, creating or building is shown to the user and
            // turned into false.
            try
            {

                FileGeodatabaseConnectionPath pConnPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                pWorkspace = null;
                bool exist = false;

                // exist records whether the folder was already there. Only a newly created
                // geodatabase receives the SewerNetwork output classes, while the Mesh class below
                // is queued in both cases.
                if (System.IO.Directory.Exists(sGeoDBPath))
                {
                    pWorkspace = new Geodatabase(pConnPath);
                    exist = true;
                }
                else
                {
                    pWorkspace = ArcGIS.Core.Data.DDL.SchemaBuilder.CreateGeodatabase(pConnPath);
                }

                // When no geodatabase handle is obtained, nothing is defined and the method still
                // reaches the final return true.
                if (pWorkspace != null)
                {

                    // create a schema builder
                    ArcGIS.Core.Data.DDL.SchemaBuilder pBuilder = null;
                    FeatureDatasetDescription pFeatDesc = null;
                    FeatureDatasetToken pFeatDataset = null;
                    FeatureClassDescription pFeatClassDesc = null;
                    FeatureClassToken pFeatClassTok = null;
                    bool success = false;
                    //不存在资产图层时，基础数据需要创建
                    if (!exist)
                    {

                        pBuilder = new ArcGIS.Core.Data.DDL.SchemaBuilder(pWorkspace);

                        // The output classes go into a feature dataset named SewerNetwork that
                        // carries the spatial reference.
                        string featDataset = "SewerNetwork";
                        pFeatDesc = new FeatureDatasetDescription(featDataset, pSpatialRef);

                        //create all the feature classes and tables

                        pFeatDataset = pBuilder.Create(pFeatDesc);

                        //排水
                        for (SewerAssetType type = SewerAssetType.Raingage; type >= 0; type--)
                        {
                            // Each class takes the enum name plus "_Output", e.g. Junction becomes
                            // Junction_Output; the shapes are those of Model.gdb's classes.
                            string sAssetTableName = type.ToString() + "_Output";
                            // This uses the same shape rule as the sewer branch of
                            // CreateWaterGeodatabase: nodes and Raingage are points, Subcatchment
                            // is a polygon and the rest are polylines. The fields come from
                            // GetSewerModelFields(type, false, true) instead.
                            if (type <= SewerAssetType.Storage || type == SewerAssetType.Raingage)
                            {
                                pFeatClassDesc = new FeatureClassDescription(sAssetTableName,
                                                                                   GetSewerModelFields(type, false, true),
                                                                                   new ShapeDescription(GeometryType.Point, pSpatialRef));
                                // The wrapped dataset token puts each output class inside
                                // SewerNetwork.
                                pFeatClassTok = pBuilder.Create(new FeatureDatasetDescription(pFeatDataset), pFeatClassDesc);
                            }
                            else if (type == SewerAssetType.Subcatchment)
                            {
                                pFeatClassDesc = new FeatureClassDescription(sAssetTableName,
                                                                   GetSewerModelFields(type, false, true),
                                                                   new ShapeDescription(GeometryType.Polygon, pSpatialRef));
                                pFeatClassTok = pBuilder.Create(new FeatureDatasetDescription(pFeatDataset), pFeatClassDesc);
                            }
                            else
                            {
                                pFeatClassDesc = new FeatureClassDescription(sAssetTableName,
                                                                   GetSewerModelFields(type, false, true),
                                                                   new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                                // All remaining enum values become polyline output classes.
                                pFeatClassTok = pBuilder.Create(new FeatureDatasetDescription(pFeatDataset), pFeatClassDesc);
                            }
                        }

                        // build the feature class and check for error messages
                        success = pBuilder.Build();
                        // If the network build fails, the messages are shown and false is
                        // returned, so the Mesh class is never queued.
                        if (!success)
                        {
                            IReadOnlyList<string> errors = pBuilder.ErrorMessages;
                            ServiceModule.ShowMsg(string.Join(Environment.NewLine, errors), MessageCategory.Error);
                            return false;
                        }
                    }

                    //mesh多面
                    pBuilder = new ArcGIS.Core.Data.DDL.SchemaBuilder(pWorkspace);

                    // A second, fresh builder queues only the Mesh polygon class. Mesh sits in the
                    // geodatabase root rather than in SewerNetwork, and on an existing geodatabase
                    // it is the only definition built.
                    pFeatClassDesc = new FeatureClassDescription("Mesh",
                                                                       GetMeshFields(),
                                                                       new ShapeDescription(GeometryType.Polygon, pSpatialRef));
                    // Create with no dataset description places the class at the root.
                    pFeatClassTok = pBuilder.Create(pFeatClassDesc);

                    // build the feature class and check for error messages
                    success = pBuilder.Build();
                    if (!success)
                    {
                        return true;
                    }

                }
            }
            catch (Exception ex)
            {
                // Only the exception's message is shown to the user.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return false;
            }
            return true;
        }

        #region 2D


        /// <summary>
        /// 2D边界线属性
        /// </summary>
        /// <returns></returns>
        static List<FieldDescription> Get2DBoundaryLineFields()
        {
            // create a list of field descriptions to go into the new feature class
            List<FieldDescription> pFieldDescs = new List<FieldDescription>
                {
                    new FieldDescription("ID", FieldType.String),
                };

            // Fields are added in this order after ID, giving BoundaryLine eight fields: ID,
            // Level, Timeseries, RatingCurve and Custom1 to Custom4. Custom1 and Custom2 are
            // doubles and Custom3 and Custom4 are strings.
            pFieldDescs.Add(new FieldDescription("Level", FieldType.Double));

            pFieldDescs.Add(new FieldDescription("Timeseries", FieldType.String));

            pFieldDescs.Add(new FieldDescription("RatingCurve", FieldType.String));

            pFieldDescs.Add(new FieldDescription("Custom1", FieldType.Double));

            pFieldDescs.Add(new FieldDescription("Custom2", FieldType.Double));

            pFieldDescs.Add(new FieldDescription("Custom3", FieldType.String));

            pFieldDescs.Add(new FieldDescription("Custom4", FieldType.String));

            return pFieldDescs;
        }

        /// <summary>
        /// 2D点源
        /// </summary>
        /// <returns></returns>
        static List<FieldDescription> Get2DPointSourceFields()
        {
            // create a list of field descriptions to go into the new feature class
            List<FieldDescription> pFieldDescs = new List<FieldDescription>
                {
                    new FieldDescription("ID", FieldType.String),
                };

            // PointSource ends up with six fields: ID, Timeseries and the four Custom fields,
            // typed as in the boundary line list.
            pFieldDescs.Add(new FieldDescription("Timeseries", FieldType.String));

            pFieldDescs.Add(new FieldDescription("Custom1", FieldType.Double));

            pFieldDescs.Add(new FieldDescription("Custom2", FieldType.Double));

            pFieldDescs.Add(new FieldDescription("Custom3", FieldType.String));

            pFieldDescs.Add(new FieldDescription("Custom4", FieldType.String));

            return pFieldDescs;
        }


        /// <summary>
        /// 2D墙线属性
        /// </summary>
        /// <returns></returns>
        static List<FieldDescription> Get2DWallLineFields()
        {
            // create a list of field descriptions to go into the new feature class
            List<FieldDescription> pFieldDescs = new List<FieldDescription>
                {
                    new FieldDescription("ID", FieldType.String),
                };

            // LinearStructure ends up with seven fields: ID, the doubles Porousness and
            // CrestLevel, then the four Custom fields typed as in the other 2D lists.
            pFieldDescs.Add(new FieldDescription("Porousness", FieldType.Double));

            pFieldDescs.Add(new FieldDescription("CrestLevel", FieldType.Double));

            pFieldDescs.Add(new FieldDescription("Custom1", FieldType.Double));

            pFieldDescs.Add(new FieldDescription("Custom2", FieldType.Double));

            pFieldDescs.Add(new FieldDescription("Custom3", FieldType.String));

            pFieldDescs.Add(new FieldDescription("Custom4", FieldType.String));


            return pFieldDescs;
        }

        /// <summary>
        /// 创建2D边界线GDB<br/>
        /// 创建GDB库<br/>
        /// </summary>
        public static bool Create2DBoundaryLineGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            AssetRegInfo pAssetInfo = AssetService.GetInstance().AssetRegInfo;
            try
            {

                // Opens the folder as a geodatabase when it exists and creates it otherwise. A
                // single polyline class named BoundaryLine is then queued in the root.
                FileGeodatabaseConnectionPath pConnPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                Geodatabase pWorkspace = null;
                bool exist = false;
                if (System.IO.Directory.Exists(sGeoDBPath))
                {
                    pWorkspace = new Geodatabase(pConnPath);
                    exist = true;
                }
                else
                {
                    pWorkspace = ArcGIS.Core.Data.DDL.SchemaBuilder.CreateGeodatabase(pConnPath);
                }

                if (pWorkspace != null)
                {
                    ArcGIS.Core.Data.DDL.SchemaBuilder pBuilder = null;
                    FeatureDatasetDescription pFeatDesc = null;
                    FeatureDatasetToken pFeatDataset = null;
                    FeatureClassDescription pFeatClassDesc = null;
                    FeatureClassToken pFeatClassTok = null;
                    bool success = false;
                    // For a newly created geodatabase, a builder with nothing queued is built
                    // first. A false result from it shows its messages and returns false before
                    // BoundaryLine is attempted.
                    if (!exist)
                    {
                        pBuilder = new ArcGIS.Core.Data.DDL.SchemaBuilder(pWorkspace);

                        // build the feature class and check for error messages
                        success = pBuilder.Build();
                        if (!success)
                        {
                            IReadOnlyList<string> errors = pBuilder.ErrorMessages;
                            ServiceModule.ShowMsg(string.Join(Environment.NewLine, errors), MessageCategory.Error);
                            return false;
                        }
                    }

                    // A fresh builder is used so that the BoundaryLine definition is built on its
                    // own.
                    pBuilder = new ArcGIS.Core.Data.DDL.SchemaBuilder(pWorkspace);

                    // create a feature class description
                    pFeatClassDesc = new FeatureClassDescription("BoundaryLine",
                                                                       Get2DBoundaryLineFields(),
                                                                       new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                    pFeatClassTok = pBuilder.Create(pFeatClassDesc);

                    // build the feature class and check for error messages
                    success = pBuilder.Build();
                    if (!success)
                    {
                        return true;
                    }

                }
            }
            catch (Exception ex)
            {
                // Exceptions are shown to the user and become false; one example is a relative
                // path rejected by the Uri constructor.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 创建2D墙线GDB<br/>
        /// 创建GDB库<br/>
        /// </summary>
        public static bool Create2DWallLineGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            AssetRegInfo pAssetInfo = AssetService.GetInstance().AssetRegInfo;
            try
            {

                // Follows the same flow as Create2DBoundaryLineGeodatabase but produces a root
                // polyline class named LinearStructure with the wall line fields.
                FileGeodatabaseConnectionPath pConnPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                Geodatabase pWorkspace = null;
                bool exist = false;
                if (System.IO.Directory.Exists(sGeoDBPath))
                {
                    pWorkspace = new Geodatabase(pConnPath);
                    exist = true;
                }
                else
                {
                    pWorkspace = ArcGIS.Core.Data.DDL.SchemaBuilder.CreateGeodatabase(pConnPath);
                }

                if (pWorkspace != null)
                {
                    ArcGIS.Core.Data.DDL.SchemaBuilder pBuilder = null;
                    FeatureClassDescription pFeatClassDesc = null;
                    FeatureClassToken pFeatClassTok = null;
                    bool success = false;
                    if (!exist)
                    {
                        pBuilder = new ArcGIS.Core.Data.DDL.SchemaBuilder(pWorkspace);

                        // build the feature class and check for error messages
                        success = pBuilder.Build();
                        if (!success)
                        {
                            IReadOnlyList<string> errors = pBuilder.ErrorMessages;
                            ServiceModule.ShowMsg(string.Join(Environment.NewLine, errors), MessageCategory.Error);
                            return false;
                        }
                    }

                    // A fresh builder holds only the LinearStructure definition.
                    pBuilder = new ArcGIS.Core.Data.DDL.SchemaBuilder(pWorkspace);

                    // create a feature class description
                    pFeatClassDesc = new FeatureClassDescription("LinearStructure",
                                                                       Get2DWallLineFields(),
                                                                       new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                    pFeatClassTok = pBuilder.Create(pFeatClassDesc);

                    // build the feature class and check for error messages
                    success = pBuilder.Build();
                    if (!success)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are shown to the user and reported as false, as in the other 2D
                // creators.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 创建2D点源GDB<br/>
        /// 创建GDB库<br/>
        /// </summary>
        public static bool Create2DPointSourceGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            AssetRegInfo pAssetInfo = AssetService.GetInstance().AssetRegInfo;
            try
            {
                // Follows the same flow again, producing a root point class named PointSource with
                // the point-source fields.
                FileGeodatabaseConnectionPath pConnPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
                Geodatabase pWorkspace = null;
                bool exist = false;
                if (System.IO.Directory.Exists(sGeoDBPath))
                {
                    pWorkspace = new Geodatabase(pConnPath);
                    exist = true;
                }
                else
                {
                    pWorkspace = ArcGIS.Core.Data.DDL.SchemaBuilder.CreateGeodatabase(pConnPath);
                }

                if (pWorkspace != null)
                {
                    ArcGIS.Core.Data.DDL.SchemaBuilder pBuilder = null;
                    FeatureDatasetDescription pFeatDesc = null;
                    FeatureDatasetToken pFeatDataset = null;
                    FeatureClassDescription pFeatClassDesc = null;
                    FeatureClassToken pFeatClassTok = null;
                    bool success = false;
                    if (!exist)
                    {
                        pBuilder = new ArcGIS.Core.Data.DDL.SchemaBuilder(pWorkspace);

                        // build the feature class and check for error messages
                        success = pBuilder.Build();
                        if (!success)
                        {
                            IReadOnlyList<string> errors = pBuilder.ErrorMessages;
                            ServiceModule.ShowMsg(string.Join(Environment.NewLine, errors), MessageCategory.Error);
                            return false;
                        }
                    }
                    // A fresh builder holds only the PointSource definition.
                    pBuilder = new ArcGIS.Core.Data.DDL.SchemaBuilder(pWorkspace);

                    // create a feature class description
                    pFeatClassDesc = new FeatureClassDescription("PointSource",
                                                                       Get2DPointSourceFields(),
                                                                       new ShapeDescription(GeometryType.Point, pSpatialRef));
                    pFeatClassTok = pBuilder.Create(pFeatClassDesc);

                    // build the feature class and check for error messages
                    success = pBuilder.Build();
                    if (!success)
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

        #endregion

        /// <summary>
        /// 仅创建数字孪生模块生成的网络图层和数据表
        /// </summary>
        /// <param name="sGeoDBPath"></param>
        /// <param name="pSpatialRef"></param>
        /// <returns></returns>
        public static bool CreateDigitalTwinGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            // An existing folder returns true with no check of what it contains.
            if (System.IO.Directory.Exists(sGeoDBPath))
            {
                return true; // 目录已存在
            }
            FileGeodatabaseConnectionPath pConnPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));
            // The using block disposes the new geodatabase handle when the method leaves it.
            using (Geodatabase pWorkspace = ArcGIS.Core.Data.DDL.SchemaBuilder.CreateGeodatabase(pConnPath))
            {
                // 创建工作空间
                ArcGIS.Core.Data.DDL.SchemaBuilder pBuilder = new ArcGIS.Core.Data.DDL.SchemaBuilder(pWorkspace);

                // The asset registration decides the layout: a water registration gets a
                // WaterNetwork dataset and any other gets a SewerNetwork dataset. Each class name
                // gets "_Output" appended, so Pipe becomes Pipe_Output.
                AssetRegInfo pAssetInfo = AssetService.GetInstance().AssetRegInfo;
                if (pAssetInfo.IsWater())
                {
                    string featDataset = "WaterNetwork";
                    FeatureDatasetDescription pFeatDesc = new FeatureDatasetDescription(featDataset, pSpatialRef);
                    // Every water output class is placed inside this dataset through the wrapped
                    // token below.
                    FeatureDatasetToken pFeatDataset = pBuilder.Create(pFeatDesc);

                    //供水
                    // The model's types, junction to pipe, that the twin display writes.
                    for (WaterAssetType type = WaterAssetType.Pipe; type >= 0; type--)
                    {
                        string sAssetTableName = type.ToString() + "_Output";
                        // Here the shape comes from AssetRegInfo.IsNode instead of a comparison
                        // with Reservoir. A value it reports as a node gets a point class, and
                        // every other value gets a polyline. Fields come from
                        // GetWaterModelFields(type, false, true, true).
                        if (pAssetInfo.IsNode((int)type, false))
                        {
                            FeatureClassDescription pAssetFeatClassDesc = new FeatureClassDescription(sAssetTableName,
                                                                               GetWaterModelFields(type,false,true,true),
                                                                               new ShapeDescription(GeometryType.Point, pSpatialRef));
                            FeatureClassToken pFeatClassTok = pBuilder.Create(new FeatureDatasetDescription(pFeatDataset), pAssetFeatClassDesc);
                        }
                        else
                        {
                            FeatureClassDescription pAssetFeatClassDesc2 = new FeatureClassDescription(sAssetTableName,
                                                                               GetWaterModelFields(type,false,true,true),
                                                                               new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                            FeatureClassToken pFeatClassTok = pBuilder.Create(new FeatureDatasetDescription(pFeatDataset), pAssetFeatClassDesc2);
                        }
                    }

                }
                else
                {
                    string featDataset = "SewerNetwork";
                    FeatureDatasetDescription pFeatDesc = new FeatureDatasetDescription(featDataset, pSpatialRef);
                    // Sewer output classes go into this SewerNetwork dataset.
                    FeatureDatasetToken pFeatDataset = pBuilder.Create(pFeatDesc);

                    //排水
                    // The model's types, junction to subcatchment, that the twin display writes.
                    for (SewerAssetType type = SewerAssetType.Subcatchment; type >= 0; type--)
                    {
                        // Unlike the sewer loops in CreateWaterGeodatabase and
                        // CreateMeshGeodatabase, this loop starts at Subcatchment instead of
                        // Raingage. No class is made for any value above Subcatchment.
                        string sAssetTableName = type.ToString() + "_Output";
                        // Points for the nodes, a polygon for the subcatchment, polylines for the
                        // links.
                        if (pAssetInfo.IsNode((int)type, false))
                        {
                            // IsNode is tested before the Subcatchment comparison, so Subcatchment
                            // gets a polygon only while IsNode reports false for it.
                            FeatureClassDescription pAssetFeatClassDesc = new FeatureClassDescription(sAssetTableName,
                                                                               GetSewerModelFields(type,false,true),
                                                                               new ShapeDescription(GeometryType.Point, pSpatialRef));
                            FeatureClassToken pFeatClassTok = pBuilder.Create(new FeatureDatasetDescription(pFeatDataset), pAssetFeatClassDesc);
                        }
                        else if(type == SewerAssetType.Subcatchment)
                        {
                            FeatureClassDescription pAssetFeatClassDesc = new FeatureClassDescription(sAssetTableName,
                                                               GetSewerModelFields(type,false,true),
                                                               new ShapeDescription(GeometryType.Polygon, pSpatialRef));
                            FeatureClassToken pFeatClassTok = pBuilder.Create(new FeatureDatasetDescription(pFeatDataset), pAssetFeatClassDesc);
                        }
                        else
                        {
                            // Values that are neither nodes nor Subcatchment become polyline
                            // classes.
                            FeatureClassDescription pAssetFeatClassDesc = new FeatureClassDescription(sAssetTableName,
                                                                               GetSewerModelFields(type,false,true),
                                                                               new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                            FeatureClassToken pFeatClassTok = pBuilder.Create(new FeatureDatasetDescription(pFeatDataset), pAssetFeatClassDesc);
                        }

                    }
                }

                // All queued dataset and class definitions are written in one Build. On failure
                // the messages are shown, false is returned and the new folder is left on disk.
                bool success = pBuilder.Build();
                if (!success)
                {
                    IReadOnlyList<string> errors = pBuilder.ErrorMessages;
                    ServiceModule.ShowMsg(string.Join(Environment.NewLine, errors), MessageCategory.Error);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Performs a case-insensitive name lookup: both names are upper-cased with the current
        /// culture before comparing, so "id" matches a field named "ID". The list is scanned in
        /// order, the first match returns true, and an empty list returns false. A null sName, or a
        /// field whose Name is null, throws NullReferenceException.
        /// </summary>
        static bool ContainsField(List<FieldDescription> pList, string sName)
        {
            foreach (FieldDescription pField in pList)
            {
                if (pField.Name.ToUpper() == sName.ToUpper())
                    return true;
            }
            return false;
        }
    }
}
