/*
 * Builds the attribute schemas for asset and model layers and adds the shared mapping fields to an
 * existing geodatabase feature class. It also runs three map tasks: buffering a filtered set of
 * features, finding connected pipes whose chosen attribute differs, and tracing the network graph
 * from a node. AppendMappingFields is the single source of the Condition, risk, rehab and value
 * fields. The lists from GetNodeFields and GetLinkFields therefore match what
 * AddMappingFieldsToGeodatabase writes to a table. Reads and schema edits of ArcGIS data run
 * inside QueuedTask.Run, and validation and tracing both end by clearing or extending the map
 * selection with the assets they found.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.GraphTree;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;


namespace CyneTra.AssetModule
{
    public partial class GISTools
    {

        /// <summary>
        /// Returns the field list for a model layer of the given asset type. It holds either the
        /// full asset field set or a bare ID set, then an optional Time field, then one or more
        /// fields per browsable model property. Water types, tanks and subcatchments are handled as
        /// nodes and get no FromNodeId/ToNodeId; every other type is handled as a link.
        /// </summary>
        static private List<FieldDescription> GetSewerModelFields(SewerAssetType nAssetType, bool bIncludeAssetFields = true, bool bAddTimeStep = false)
        {
            // Relies on enum order: every SewerAssetType value up to and including Pump counts as
            // a water type.
            bool bIsWater = nAssetType <= SewerAssetType.Pump;


            List<FieldDescription> pList;
            if (bIncludeAssetFields)
            {
                // Both builders are called with the sewer variant (false), so a water node here
                // gets Load rather than MSX and BaseDemand, and no link gets MSX.
                if (bIsWater || nAssetType == SewerAssetType.Tank || nAssetType == SewerAssetType.SubCatchment)
                    pList = GetNodeFields(false);
                else
                    pList = GetLinkFields(false);

            }
            else
            {
                // Without asset fields the list starts from the ID columns only.
                pList = new List<FieldDescription>();
                pList.Add(new FieldDescription("AssetID", FieldType.String));

                // Link types also need their end node IDs; for example, a Conduit starts with
                // AssetID, FromNodeId and ToNodeId, while a Tank starts with AssetID alone.
                if (!bIsWater && nAssetType != SewerAssetType.Tank && nAssetType != SewerAssetType.SubCatchment)
                {
                    pList.Add(new FieldDescription("FromNodeId", FieldType.String));
                    pList.Add(new FieldDescription("ToNodeId", FieldType.String));
                }
            }

            // Time is added before the model properties, so it follows the ID or asset fields. For
            // example, a Conduit without asset fields but with a time step gives AssetID,
            // FromNodeId, ToNodeId, Time and then the properties.
            if (bAddTimeStep)
            {
                pList.Add(new FieldDescription("Time", FieldType.Date));
            }

            // The property metadata for the asset type drives the rest of the list; each added
            // field is named after its property, except for the Inflows expansion.
            PropertyInfo[] pInfos = ModelWrapper.GetPropertyInfo(false, (int)nAssetType);
            if (pList != null)
            {
                foreach (PropertyInfo pInfo in pInfos)
                {
                    // Properties not reported as browsable never become fields.
                    if (!pInfo.IsFieldBrowsable()) continue;

                    // These names are dropped whatever their type; the ID ones are already covered
                    // by the columns added above.
                    if (pInfo.Name == "UID" || pInfo.Name == "AssetId" || pInfo.Name == "FromNodeId" || pInfo.Name == "ToNodeId" ||
                            pInfo.Name == "NetworkIndex" || pInfo.Name == "Output" || pInfo.Name == "Summary" || pInfo.Name == "Points" || pInfo.Name == "TimeStep" ||
                            pInfo.Name == "FlowUnit" || pInfo.Name == "Type" || pInfo.Name == "Shape" || pInfo.Name == "Description" || pInfo.Name == "Tag" || pInfo.Name == "XSection")
                        continue;

                    // A property whose name ContainsField finds in the list so far is not added a
                    // second time.
                    if (ContainsField(pList, pInfo.Name)) continue;

                    // These named properties become String fields whatever their .NET type. Past
                    // this chain, int maps to Integer, bool to SmallInteger, and any other type to
                    // Double.
                    if (pInfo.Name == "Status" || pInfo.Name == "Tseries" || pInfo.Name == "OutID" || pInfo.Name == "ShapeType" || pInfo.Name == "MaxDepthTime" ||
                        pInfo.Name == "MaxInfolowTime" || pInfo.Name == "MaxFlowTime" || pInfo.Name == "Raingage" || pInfo.Name == "Outlet" || pInfo.Name == "SnowPack")
                        pList.Add(new FieldDescription(pInfo.Name, FieldType.String));
                    else if (pInfo.Name == "Inflows")
                    {
                        // The single Inflows property expands into eleven columns: HasInflows as
                        // SmallInteger, Base, Sfactor and DWF as Double, and Tseries, Pat1 to
                        // Pat4, UHgroup and SewerArea as String. These are appended without the
                        // ContainsField check.
                        pList.Add(new FieldDescription("HasInflows", FieldType.SmallInteger));
                        pList.Add(new FieldDescription("Base", FieldType.Double));
                        pList.Add(new FieldDescription("Tseries", FieldType.String));
                        pList.Add(new FieldDescription("Sfactor", FieldType.Double));
                        pList.Add(new FieldDescription("DWF", FieldType.Double));
                        pList.Add(new FieldDescription("Pat1", FieldType.String));
                        pList.Add(new FieldDescription("Pat2", FieldType.String));
                        pList.Add(new FieldDescription("Pat3", FieldType.String));
                        pList.Add(new FieldDescription("Pat4", FieldType.String));
                        pList.Add(new FieldDescription("UHgroup", FieldType.String));
                        pList.Add(new FieldDescription("SewerArea", FieldType.String));
                    }

                    else if (pInfo.PropertyType == typeof(int))
                        pList.Add(new FieldDescription(pInfo.Name, FieldType.Integer));
                    else if (pInfo.PropertyType == typeof(bool))
                        pList.Add(new FieldDescription(pInfo.Name, FieldType.SmallInteger));
                    else
                        pList.Add(new FieldDescription(pInfo.Name, FieldType.Double));
                }
            }
            return pList;
        }

        /// <summary>
        /// Builds the asset field list for point assets: 17 common fields, with aliases for
        /// compound names, then the demand fields, then the mapping fields. A sewer node ends with
        /// 17 + 1 + 10 = 28 fields, and a water node with 17 + 2 + 10 + 1 = 30, the last being
        /// FireSaftyRating.
        /// </summary>
        static private List<FieldDescription> GetNodeFields(bool bIsWater)
        {
            List<FieldDescription> pList = new List<FieldDescription>()
            {
                NewFieldDescription("AssetID", FieldType.String, "Asset ID"),
                NewFieldDescription("Active", FieldType.SmallInteger),
                NewFieldDescription("Description", FieldType.String),
                NewFieldDescription("Zone", FieldType.String),
                NewFieldDescription("Location", FieldType.String),
                NewFieldDescription("Paving", FieldType.String),
                NewFieldDescription("PavingSchedule", FieldType.Date, "Paving Schedule"),
                NewFieldDescription("CIPSchedule", FieldType.Date, "CIP Schedule"),
                NewFieldDescription("AssetType", FieldType.String, "Asset Type"),
                NewFieldDescription("LifeCycleStatus", FieldType.String,"Life Cycle Status"),
                NewFieldDescription("OwnedBy", FieldType.String, "Owned By"),
                NewFieldDescription("MaintainedBy", FieldType.String, "Maintained By"),
                NewFieldDescription("Manufacturer", FieldType.String),
                NewFieldDescription("Material", FieldType.String),
                NewFieldDescription("Size", FieldType.Double),
                NewFieldDescription("InstallYear", FieldType.Integer, "Install Year"),
                NewFieldDescription("Elevation", FieldType.Double)

            };

            // Water nodes carry MSX and BaseDemand; sewer nodes carry Load instead.
            if (bIsWater)
            {
                pList.Add(NewFieldDescription("MSX", FieldType.Double));
                pList.Add(NewFieldDescription("BaseDemand", FieldType.Double, "Base Demand"));
            }
            else
                pList.Add(NewFieldDescription("Load", FieldType.Double));

            // With the node flag set, no FlowDirection is added; for water the fire rating field
            // is appended instead.
            AppendMappingFields(pList, true, bIsWater);
            return pList;
        }

        /// <summary>
        /// Link counterpart of GetNodeFields: 19 common fields, including FromNodeId and ToNodeId
        /// with the aliases From and To. A sewer link ends with 19 + 10 + 1 = 30 fields, and a
        /// water link with 31 because of MSX. FlowDirection is always the last field.
        /// </summary>
        static private List<FieldDescription> GetLinkFields(bool bIsWater)
        {
            List<FieldDescription> pList = new List<FieldDescription>()
            {
                NewFieldDescription("AssetID", FieldType.String,"Asset ID"),
                NewFieldDescription("Active", FieldType.SmallInteger),
                NewFieldDescription("Description", FieldType.String),
                NewFieldDescription("FromNodeId", FieldType.String,"From"),
                NewFieldDescription("ToNodeId", FieldType.String, "To"),
                NewFieldDescription("Zone", FieldType.String),
                NewFieldDescription("Location", FieldType.String),
                NewFieldDescription("Paving", FieldType.String),
                NewFieldDescription("PavingSchedule",FieldType.Date, "Paving Schedule"),
                NewFieldDescription("CIPSchedule", FieldType.Date, "CIP Schedule"),
                NewFieldDescription("AssetType", FieldType.String,"Asset Type"),
                NewFieldDescription("LifeCycleStatus", FieldType.String,"Life Cycle Status"),
                NewFieldDescription("OwnedBy", FieldType.String, "Owned By"),
                NewFieldDescription("MaintainedBy", FieldType.String, "Maintained By"),
                NewFieldDescription("Manufacturer", FieldType.String),
                NewFieldDescription("Material", FieldType.String),
                NewFieldDescription("Size", FieldType.Double),
                NewFieldDescription("InstallYear", FieldType.Integer,"Install Year"),
                NewFieldDescription("Capacity", FieldType.Double)
            };

            if (bIsWater) pList.Add(NewFieldDescription("MSX", FieldType.Double));

            AppendMappingFields(pList, false, bIsWater);
            return pList;
        }

        /// <summary>
        /// Wraps the FieldDescription constructor. The alias is set only for a non-empty sAlias, so
        /// a call without one keeps the constructor's default alias.
        /// </summary>
        static private FieldDescription NewFieldDescription(string sName, FieldType nFldType, string sAlias = "")
        {
            FieldDescription pFldDescription = new FieldDescription(sName, nFldType);
            if (!string.IsNullOrEmpty(sAlias))
                pFldDescription.AliasName = sAlias;
            return pFldDescription;
        }

        /// <summary>
        /// Appends ten fields in a fixed order: Condition, FailurePredict, FailureProbability, COF,
        /// LOF, Risk, RehabPlan, RehabCost, ValueField and NumValueField. It then adds
        /// FlowDirection for links or FireSaftyRating for water nodes, and nothing for sewer nodes.
        /// A null list is ignored, and names are appended with no duplicate check, so callers
        /// filter afterwards where needed.
        /// </summary>
        static private void AppendMappingFields(List<FieldDescription> pList, bool bIsNode, bool bIsWater)
        {
            if (pList == null) return;
            pList.Add(new FieldDescription("Condition", FieldType.String));
            pList.Add(new FieldDescription("FailurePredict", FieldType.Double));
            pList.Add(new FieldDescription("FailureProbability", FieldType.Double));

            pList.Add(new FieldDescription("COF", FieldType.Double));
            pList.Add(new FieldDescription("LOF", FieldType.Double));
            pList.Add(new FieldDescription("Risk", FieldType.Double));

            pList.Add(new FieldDescription("RehabPlan", FieldType.String));
            pList.Add(new FieldDescription("RehabCost", FieldType.Double));

            pList.Add(new FieldDescription("ValueField", FieldType.String));
            pList.Add(new FieldDescription("NumValueField", FieldType.Double));

            if (!bIsNode)
            {
                pList.Add(new FieldDescription("FlowDirection", FieldType.Integer));
            }
            else if (bIsWater)
            {
                pList.Add(new FieldDescription("FireSaftyRating", FieldType.String));
            }
        }

        /// <summary>
        /// Adds the missing mapping fields to the feature class behind a layer and returns whether
        /// the schema change was applied. Existing fields are kept, and fields already present by
        /// name are skipped, so a second call appends none. Any exception, including an origin
        /// table whose definition is not a FeatureClassDefinition, makes the method return false.
        /// </summary>
        static private async Task<bool> AddMappingFieldsToGeodatabase(FeatureLayer featureLayer, bool bIsNode, bool bIsWater)
        {
            // Geodatabase definitions and SchemaBuilder must be used on the ArcGIS Pro worker
            // thread, hence QueuedTask.Run.
            return await QueuedTask.Run(async () =>
            {
                try
                {
                    FeatureClass featureClass = featureLayer.GetFeatureClass();
                    Table displayTable = featureClass;

                    // A layer may show a joined view; the loop follows each join back to its
                    // origin table, so the schema change targets the stored feature class.
                    while (displayTable.IsJoinedTable())
                    {
                        displayTable = displayTable.GetJoin().GetOriginTable();
                    }

                    using (Datastore datastore = displayTable.GetDatastore())
                    {
                        // A datastore of unknown kind cannot be edited here, so the method returns
                        // false before any schema work.
                        if (datastore is UnknownDatastore)
                            return false;

                        Geodatabase geodatabase = datastore as Geodatabase;

                        // Get the original table's definition.
                        FeatureClassDefinition originalFeatureClassDefinition = (FeatureClassDefinition)displayTable.GetDefinition();

                        //  get the FeatureClassDescription for the original feature class
                        FeatureClassDescription originalFeatureClassDescription = new FeatureClassDescription(originalFeatureClassDefinition);

                        //Add new fields to the FieldDescription collection
                        List<FieldDescription> pList = new List<FieldDescription>();
                        // The same AppendMappingFields used for new layers supplies the fields, so
                        // existing and newly built layers get matching mapping columns.
                        AppendMappingFields(pList, bIsNode, bIsWater);

                        // Create a mutable list for modifying
                        List<FieldDescription> modifiedFieldDescriptions = new List<FieldDescription>(originalFeatureClassDescription.FieldDescriptions);

                        // Append the fields that are not there yet
                        foreach (FieldDescription fieldDesc in pList)
                        {
                            // Only fields whose names are not yet present are appended; the
                            // original descriptions pass through unchanged.
                            if (!ContainsField(modifiedFieldDescriptions, fieldDesc.Name))
                            {
                                modifiedFieldDescriptions.Add(fieldDesc);
                            }
                        }

                        // Create a new description with the modified fields
                        FeatureClassDescription modifiedFeatureClassDescription =
                            new FeatureClassDescription(originalFeatureClassDescription.Name,
                                                        modifiedFieldDescriptions,
                                                        originalFeatureClassDescription.ShapeDescription);

                        //Modify schema based on new fields in modified description
                        SchemaBuilder schemaBuilder = new SchemaBuilder(geodatabase);
                        // The rebuilt description keeps the original name and shape description,
                        // so Modify alters only the field set. Build then applies it and returns
                        // false when the change is rejected.
                        schemaBuilder.Modify(modifiedFeatureClassDescription);

                        //Syncronize schema.
                        bool modifyStatus = schemaBuilder.Build();

                        if (!modifyStatus)
                        {
                            System.Collections.Generic.IReadOnlyList<string> errors = schemaBuilder.ErrorMessages;
                        }

                        // The result is Build's status.
                        return modifyStatus;
                    }
                }
                catch
                {
                    return false;
                }
            });
        }

        #region Tasks
        /// <summary>
        /// Unions the shapes of every feature in pLayer that matches sFilter, then buffers the
        /// union by rDistance in the units of the shapes' spatial reference. Returns null when the
        /// search yields no cursor or no feature matches.
        /// </summary>
        public static async Task<Geometry> GetBufferGeometry(FeatureLayer pLayer, string sFilter, double rDistance)
        {
            return await QueuedTask.Run(async () =>
            {
                RowCursor pCursor = await LayerWrapper.Search(pLayer, sFilter, "");
                if (pCursor == null) return null;

                Geometry pGeometry = null;
                List<Geometry> pGeometryList = new List<Geometry>();

                while (pCursor.MoveNext())
                {
                    Feature pFeature = (Feature)pCursor.Current;
                    pGeometryList.Add(pFeature.GetShape());
                }

                if (pGeometryList.Count > 0)
                {
                    // One union followed by one buffer gives the caller a single geometry that
                    // covers all matches.
                    pGeometry = GeometryEngine.Instance.Union(pGeometryList.ToArray());
                    pGeometry = GeometryEngine.Instance.Buffer(pGeometry, rDistance);
                }

                return pGeometry;
            });

        }

        #endregion



        // select pipes with different diameter
        public static async void ValidateDifferentAttribute()
        {
            // Without registered asset info no dialog is shown.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            ValidationInfo pValInfo = new ValidationInfo(ValidationType.DIFFERENT_ATTRIBUTE);
            // Water registrations check Pipe features and sewer ones check Conduit; Parameter
            // names the field to compare, here Diameter.
            pValInfo.AssetType = (int)(pRegInfo.IsWater() ? SewerAssetType.Pipe : SewerAssetType.Conduit);
            pValInfo.DataSourceType = DataSourceType.ASSET;
            pValInfo.Title = "Validate Pipe Attributes";
            pValInfo.Parameter = "Diameter";
            pValInfo.Description = "Select pipes with different attributes.";

            frmValidation frm = new frmValidation();
            // The dialog appears only if Init succeeds, and the validation starts only when the
            // user confirms with OK.
            if (await frm.Init(pValInfo, false))
            {
                frm.ShowDialog();
                if (frm.m_bOK)
                {
                    // The returned task is not awaited, so this method ends while the scan goes
                    // on; results reach the user through messages and the map selection.
                    RunValidationAsync(pValInfo);
                }
            }

        }

        /// <summary>
        /// Reads the same field index from both features and compares their DBObj2Str text, so both
        /// features must share one layer schema. For example, two pipes with Diameter 300 match,
        /// while 300 and 250 do not.
        /// </summary>
        private static bool AttributeMatch(Feature pAssetFeature, Feature pFeature, int nFldIndex)
        {
            string sContent1 = StringHandling.DBObj2Str(pAssetFeature[nFldIndex]);
            string sContent2 = StringHandling.DBObj2Str(pFeature[nFldIndex]);
            return sContent1 == sContent2;
        }


        /// <summary>
        /// Finds features in the validated layer that touch another feature of the same layer at
        /// either end and differ from it in the Parameter field, then selects them all. Returns
        /// false when setup fails: no registration, layer, object ID field, parameter field or
        /// cursor. Returns true once the scan has run, whether or not anything was found.
        /// </summary>
        private static async Task<bool> RunValidationAsync(ValidationInfo pValInfo)
        {
            if (pValInfo == null) return false;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;

            // The layer is located through the registration's mapping for the asset type, by layer
            // name.
            LayerMappingInfo layerMappingInfo = pAssetReginfo.LayerMappingInfo(pValInfo.AssetType);
            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(layerMappingInfo.LayerName);
            if (pLayer == null) return false;

            string sPipeObjectIDField = await LayerWrapper.GetObjectIDFieldAsync(pLayer);
            if (string.IsNullOrEmpty(sPipeObjectIDField)) return false;

            // A negative index means the Parameter field is not on the layer.
            int nFldIndex = await LayerWrapper.FindFieldAsync(pLayer, pValInfo.Parameter);
            if (nFldIndex < 0) return false;

            RowCursor pCursor = null;
            try
            {
                await QueuedTask.Run(async () =>
                {
                    // When features are selected, a cursor is taken from the selection; if that
                    // gives no cursor, the whole layer is searched instead.
                    Selection pSelection = pLayer.GetSelection();
                    if (pSelection != null && pSelection.GetCount() > 0)
                    {
                        pCursor = await LayerWrapper.Search(pSelection, true);
                    }

                    if (pCursor == null)
                    {
                        pCursor = await LayerWrapper.Search(pLayer);
                    }
                });


                if (pCursor == null) return false;

            }
            catch (Exception exc)
            {
                ServiceModule.ShowMsg(exc.Message, MessageCategory.FORMMSG);
                return false;
            }

            if (pCursor == null) return false;

            // pObjectIDs collects the result, and pCheckedList holds the start features already
            // handled.
            List<long> pObjectIDs = new List<long>();

            List<long> pCheckedList = new List<long>();
            await QueuedTask.Run(async () =>
            {
                while (pCursor.MoveNext())
                {
                    Row pRow = pCursor.Current;
                    long nObjectId = pRow.GetObjectID();
                    // Pipes already examined as start pipes are skipped, so each pipe is
                    // examined from its own ends once per run.
                    if (pCheckedList.Contains(nObjectId))
                        continue;
                    pCheckedList.Add(nObjectId);

                    Feature pPipeFeature = (Feature)pRow;
                    Polyline pPolyline = (Polyline)pPipeFeature.GetShape();
                    // A feature with no polyline or no points is skipped and the scan goes on
                    // with the next row.
                    if (pPolyline == null)
                        continue;

                    ReadOnlyPointCollection pPoints = pPolyline.Points;
                    if (pPoints == null || pPoints.Count < 1)
                        continue;

                    // The first and last vertices are the two ends; a one-point line uses the same
                    // point for both searches.
                    MapPoint pFromPt = pPoints[0];
                    // A 0.1-unit buffer catches features that meet this end. The where clause
                    // keeps the feature out of its own results; for ObjectID 7 and an ID field
                    // OBJECTID it reads "OBJECTID<>7".
                    Geometry pFromPtBuffer = GeometryEngine.Instance.Buffer(pFromPt, 0.1);
                    RowCursor pPipeCursor = await LayerWrapper.Search(pLayer, pFromPtBuffer, sPipeObjectIDField + "<>" + nObjectId.ToString(), SpatialRelationship.Intersects);
                    if (pPipeCursor != null)
                    {
                        while (pPipeCursor.MoveNext())
                        {
                            Feature pPipe = (Feature)pPipeCursor.Current;
                            long nOId = pPipe.GetObjectID();

                            // A neighbour with the same value raises nothing; only a differing
                            // neighbour flags the pair.
                            if (AttributeMatch(pPipe, pPipeFeature, nFldIndex))
                                continue;

                            // Both sides of a mismatch are recorded. For example, pipe 7 (300)
                            // meeting pipe 9 (250) at an end is found from 7 and found again when
                            // 9 is scanned as a start feature.
                            AddToList(pObjectIDs, nObjectId);
                            AddToList(pObjectIDs, nOId);
                        }
                    }

                    // The same search and check are repeated at the far end of the line.
                    MapPoint pToPt = pPoints[pPoints.Count - 1];
                    Geometry pToPtBuffer = GeometryEngine.Instance.Buffer(pToPt, 0.1);
                    pPipeCursor = await LayerWrapper.Search(pLayer, pToPtBuffer, sPipeObjectIDField + "<>" + nObjectId.ToString(), SpatialRelationship.Intersects);
                    if (pPipeCursor != null)
                    {
                        while (pPipeCursor.MoveNext())
                        {
                            Feature pPipe = (Feature)pPipeCursor.Current;
                            long nOId = pPipe.GetObjectID();

                            if (AttributeMatch(pPipe, pPipeFeature, nFldIndex))
                                continue;

                            AddToList(pObjectIDs, nObjectId);
                            AddToList(pObjectIDs, nOId);
                        }
                    }

                }

            });


            // The message reports the number of collected IDs. The selection is cleared before the
            // found features are selected, and it is simply cleared when none are found.
            int nCount = pObjectIDs.Count;
            if (nCount > 0)
            {
                if (nCount == 1)
                    ServiceModule.ShowMsg("1 asset has been found.", MessageCategory.FORMMSG);
                else
                    ServiceModule.ShowMsg(nCount.ToString() + " assets have been found.", MessageCategory.FORMMSG);

                MappingTool.ClearSelection();
                await LayerWrapper.Select(pLayer, pObjectIDs);
            }
            else
            {
                ServiceModule.ShowMsg("No assets have been found.", MessageCategory.FORMMSG);
                MappingTool.ClearSelection();
            }




            return true;
        }




        #region Tracing
        /// <summary>
        /// Interactive entry point: asks the user to pick a start node, then traces from its asset
        /// ID; an empty pick ends without a message.
        /// </summary>
        private static void TraceTwinNetwork(int nTraceDirection)
        {
            ServiceModule.ShowMsg("Please select a start node to trace.", MessageCategory.FORMMSG);
            string sNodeID = AssetModule.GetLiveSelectAsset(null, AssetIDType.AssetID_TANK_ASSET20 | AssetIDType.AssetID_DICTIONARY20);
            if (string.IsNullOrEmpty(sNodeID)) return;

            TraceTwinNetwork(nTraceDirection, sNodeID);
        }
        /// <summary>
        /// Builds a graph from the current water or SWMM model, finds the node named sNodeID and
        /// traces from it in the given direction. The reached nodes and links are then added to the
        /// asset selection. A missing ID or registration ends silently, while a failed graph or
        /// unknown node is reported.
        /// </summary>
        public static void TraceTwinNetwork(int nTraceDirection, string sNodeID)
        {
            if (string.IsNullOrEmpty(sNodeID)) return;
            AssetRegInfo assetInfo = AssetService.GetInstance().AssetRegInfo;
            if (assetInfo is null)
                return;

            CyneTra.Core.GraphTree.Map pMap = null;

            WaterModelInfo waterInfo = ModelService.GetInstance().ModelInfo;
            SWMMModelInfo swmmInfo = ModelService.GetInstance().SWMMModelInfo;

            if (assetInfo.IsWater())
            {
                // Flow-based tracing is requested only for a directed trace; direction 0, both
                // ways, always builds the graph without it.
                bool bFlowBased = (assetInfo.TraceFlowBased && nTraceDirection != 0);
                // Use null backup liva selection sets since this function is invoked with a specific node. 
                pMap = CyneTra.Core.GraphTree.Map.BuildModelMap(waterInfo, null, null, assetInfo.TraceActiveOnly, bFlowBased);
            }
            else
            {
                // Sewer networks are built from the SWMM model, where only the active-only option
                // applies.
                pMap = CyneTra.Core.GraphTree.Map.BuildModelMap(swmmInfo, assetInfo.TraceActiveOnly);
            }

            if (pMap is null || pMap.Nodes is null)
            {
                ServiceModule.ShowMsg("Could not build tracing network.", MessageCategory.FORMMSG);
                return;
            }

            // Graph nodes are matched by Name against the asset ID, and the first match is used.
            Node pStartNode = pMap.Nodes.FirstOrDefault(p => p.Name == sNodeID);
            if (pStartNode is null)
            {
                ServiceModule.ShowMsg("Could not locate node " + sNodeID + ".", MessageCategory.FORMMSG);
                return;
            }

            HashSet<string> visitedNodes = new HashSet<string>();
            HashSet<string> visitedLinks = new HashSet<string>();
            TraceNextNode(nTraceDirection, pStartNode, visitedNodes, visitedLinks);

            // In New selection mode the current selection is cleared first; in other modes the
            // found assets are added to it.
            if (SelectionEnvironment.CombinationMethod == ArcGIS.Desktop.Mapping.SelectionCombinationMethod.New)
            {
                ClearSelection();
            }

            // The start node is always in visitedNodes, so the node selection runs after every
            // trace that reaches this point.
            if (visitedNodes.Count > 0)
            {
                AssetModule.AddAssetListSelection(true, visitedNodes.ToList());
            }
            if (visitedLinks.Count > 0)
            {
                AssetModule.AddAssetListSelection(false, visitedLinks.ToList());
            }
        }

        /// <summary>
        /// Walks the network from the start node and collects the reached nodes and links.
        /// </summary>
        /// <param name="nTraceDirection">
        /// 0: Both Ways
        /// 1: UpStream
        /// 2: DownStream
        /// </param>
        /// <param name="startNode">The root node from which to trace.</param>
        /// <param name="visitedNodes">Receives the names of the reached nodes.</param>
        /// <param name="visitedLinks">Receives the names of the reached links.</param>
        public static void TraceNextNode(int nTraceDirection, Node startNode, HashSet<string> visitedNodes, HashSet<string> visitedLinks)
        {
            // Iterative depth-first walk over an explicit stack, with nodes marked when popped.
            // For example, in triangle A-B-C traced both ways from A, A records AB and AC and
            // pushes B and C. C records CB and pushes B again, and B's two pops add nothing,
            // giving 3 nodes and 3 links.
            Stack<Node> stack = new Stack<Node>();
            stack.Push(startNode);

            while (stack.Count > 0)
            {
                Node pNode = stack.Pop();
                // A node pushed twice is popped twice; adding its name again changes nothing, and
                // its links are already recorded.
                visitedNodes.Add(pNode.Name);

                if (pNode.Connections == null || pNode.Connections.Count < 1) continue;

                // An edge counts only when tracing both ways or when its Direction equals
                // nTraceDirection; each link name is taken once.
                foreach (Edge edge in pNode.Connections)
                {
                    if (!visitedNodes.Contains(edge.ConnectedNode.Name))
                    {
                        if (nTraceDirection == 0 || (edge.Direction == nTraceDirection))
                        {
                            if (!visitedLinks.Contains(edge.Name))
                            {
                                visitedLinks.Add(edge.Name);
                                stack.Push(edge.ConnectedNode);
                            }
                        }
                    }
                    else
                    {
                        // The neighbour is already reached: the link is still recorded, so a link
                        // between two reached nodes is selected, but the node is not pushed again.
                        if (nTraceDirection == 0 || (edge.Direction == nTraceDirection))
                        {
                            if (!visitedLinks.Contains(edge.Name))
                            {
                                visitedLinks.Add(edge.Name);
                                if (!visitedNodes.Contains(edge.ConnectedNode.Name))
                                    stack.Push(edge.ConnectedNode);
                            }
                        }
                    }
                }

            }
        }


        #endregion

    }
}
