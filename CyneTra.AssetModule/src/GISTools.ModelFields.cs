/*
 * Builds the ArcGIS field lists for water and sewer model result tables and adds asset-management
 * mapping columns to an existing feature class. GetWaterModelFields and GetSewerModelFields each
 * start from a base list: either the full asset schema from GetNodeFields or GetLinkFields, or a
 * minimal set of ID columns. They then append one column for each browsable model property found
 * by reflection, and finally the custom fields of the asset type's InfoTable, skipping names
 * already present. AddMappingFieldsToGeodatabase reuses AppendMappingFields to extend a layer's
 * underlying feature class through a SchemaBuilder on the QueuedTask thread. The remaining helpers
 * union and buffer the shapes of filtered features, launch a pipe-attribute validation dialog, and
 * compare one field across two features.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.Core.Common;
using ValidationInfo = CyneTra.Core.Info.ValidationInfo;
using ValidationType = CyneTra.Core.Info.ValidationType;
using FieldInfo = CyneTra.Core.Info.FieldInfo;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Editing;
using CyneTra.Core.Info;
using System.Reflection;
using CyneTra.Core.Utl;
using CyneTra.Application;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Core;
using CyneTra.Core.Rehab;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        
        #region Model fields

        /// <summary>
        /// Returns the column list in a fixed order: base columns, an optional Time column,
        /// per-type extras, then reflected model properties and InfoTable fields when
        /// bIncludeModelingField is true. For example, a Pipe with bIncludeAssetFields false and
        /// bIncludeModelingField false yields AssetID, FromNodeId, ToNodeId, FlowDirection, Zone.
        /// </summary>
        private static List<FieldDescription> GetWaterModelFields(WaterAssetType nAssetType, bool bIncludeAssetFields = true, bool bAddTimeStep = false, bool bIncludeModelingField = true)
        {
            // Junction, Storage and Reservoir get node columns; every other water type, valves and
            // pumps included, is treated as a link.
            bool bIsNode = nAssetType == WaterAssetType.Junction || nAssetType == WaterAssetType.Storage || nAssetType == WaterAssetType.Reservoir;
            List<FieldDescription> lstFields;
            // The full asset schema already carries AssetID, Zone, the mapping columns and, for
            // links, FromNodeId, ToNodeId and FlowDirection, so later duplicate checks skip those
            // names.
            if (bIncludeAssetFields)
            {
                if (bIsNode)
                    lstFields = GetNodeFields(true);
                else
                    lstFields = GetLinkFields(true);
            }
            else
            {
                // The minimal branch keeps just enough to identify the asset. For a Junction with
                // bAddTimeStep true, the list so far is AssetID, Zone, Time.
                lstFields = new List<FieldDescription>();
                lstFields.Add(new FieldDescription("AssetID", FieldType.String));
                if (!bIsNode)
                {
                    lstFields.Add(new FieldDescription("FromNodeId", FieldType.String));
                    lstFields.Add(new FieldDescription("ToNodeId", FieldType.String));
                    lstFields.Add(new FieldDescription("FlowDirection", FieldType.Integer));
                }
                lstFields.Add(new FieldDescription("Zone", FieldType.String));
            }

            // Time is appended before any model columns, so it always follows the base columns.
            if (bAddTimeStep)
            {
                lstFields.Add(new FieldDescription("Time", FieldType.Date));
            }

            // BaseDemand and Type are checked by name first, because the full node schema already
            // contains BaseDemand for water and adding it again would give a duplicate column.
            if (nAssetType == WaterAssetType.Junction)
            {
                if (lstFields != null && !lstFields.Any(p => p.Name == "BaseDemand"))
                    lstFields.Add(new FieldDescription("BaseDemand", FieldType.Double));
            }
            else if (nAssetType == WaterAssetType.Valve)
            {
                if (lstFields != null && !lstFields.Any(p => p.Name == "Type"))
                    lstFields.Add(new FieldDescription("Type", FieldType.String));
            }

            // Everything from here on runs only when modeling columns are wanted. With it off, the
            // list holds just the base columns, Time and the per-type extra.
            if (bIncludeModelingField)
            {
                // The first argument selects the water model (the sewer method passes false). The
                // int cast relies on the enum values lining up with the model's asset type codes.
                PropertyInfo[] pInfo = ModelWrapper.GetPropertyInfo(true, (int)nAssetType);
                if (lstFields != null && pInfo != null)
                {
                    foreach (PropertyInfo p in pInfo)
                    {
                        // Properties that IsFieldBrowsable rejects never become columns.
                        if (!p.IsFieldBrowsable())
                            continue;
                        // These names are never turned into columns here, even when the asset part
                        // did not add them. Identifiers such as AssetID and FromNodeId come only
                        // from the base list.
                        if (p.Name == "UID" || p.Name == "AssetID" || p.Name == "FromNodeId" || p.Name == "ToNodeId" || p.Name == "NetworkIndex"
                            || p.Name == "Output" || p.Name == "Summary" || p.Name == "Points" || p.Name == "TimeStep" || p.Name == "FlowUnit"
                            || p.Name == "MsxOutput")
                            continue;
                        // ContainsField guards against a property that shares its name with an
                        // asset or mapping column, such as FireSaftyRating on a water node.
                        if (ContainsField(lstFields, p.Name))
                            continue;
                        FieldDescription pFldDesc = null;
                        // The named checks come before the type checks, so a listed property
                        // becomes a String column whatever its CLR type. For example, an int
                        // property named PumpCurveId still maps to String.
                        if (p.Name == "FFZone")
                        {
                            pFldDesc = new FieldDescription(p.Name, FieldType.String);
                        }
                        else if (p.Name == "Status" || p.Name == "ServiceDisrupted" || p.Name == "FireSaftyRating")
                        {
                            pFldDesc = new FieldDescription(p.Name, FieldType.String);
                        }
                        else if (p.Name == "CJnt" || p.Name == "CPipe" || p.Name == "MinPressTime" || p.Name == "MaxVelTime" || p.Name == "LimitingValue"
                            || p.Name == "LimitExceeded" || p.Name == "PumpCurveId" || p.Name == "SpeedPatternId" || p.Name == "ValveCurveId")
                        {
                            pFldDesc = new FieldDescription(p.Name, FieldType.String);
                        }
                        else if (p.PropertyType == typeof(int))
                        {
                            pFldDesc = new FieldDescription(p.Name, FieldType.Integer);
                        }
                        else if (p.PropertyType == typeof(bool))
                        {
                            // Booleans are stored as SmallInteger. The InfoTable section below
                            // uses the same rule for Boolean fields.
                            pFldDesc = new FieldDescription(p.Name, FieldType.SmallInteger);
                        }
                        else if (p.PropertyType == typeof(string) && !p.IsFieldReadonly())
                        {
                            pFldDesc = new FieldDescription(p.Name, FieldType.String);
                        }
                        else
                        {
                            // Any property not matched above falls to Double. That includes
                            // strings for which IsFieldReadonly is true and any other non-int,
                            // non-bool type.
                            pFldDesc = new FieldDescription(p.Name, FieldType.Double);
                        }

                        if (pFldDesc != null)
                        {
                            // Only reflected model columns get an alias from the property's
                            // display name. Base and InfoTable columns keep the alias the
                            // FieldDescription constructor gives them.
                            string sDisplayName = p.GetFieldDisplayName();
                            pFldDesc.AliasName = sDisplayName;
                            lstFields.Add(pFldDesc);
                        }
                    }
                }

                // MSX is present already when the full water asset schema was used. This adds it
                // only for the minimal base list, unless reflection supplied it.
                if (lstFields != null && !lstFields.Any(p => p.Name == "MSX"))
                {
                    lstFields.Add(new FieldDescription("MSX", FieldType.Double));
                }

                // The InfoTable comes from the shared ModelService instance, so the initialization
                // below changes state that later calls will see.
                InfoTable pInfoTable = ModelService.GetInstance().GetInfoTable((int)nAssetType);
                if (pInfoTable != null)
                {
                    // A missing TableInfo is created once and given the default fields from
                    // AddSeadFields(false). Later calls reuse that stored TableInfo instead of
                    // rebuilding it.
                    if (pInfoTable.TableInfo == null)
                    {
                        pInfoTable.TableInfo = new TableInfo();
                        pInfoTable.TableInfo.AddSeadFields(false);
                    }

                    if (pInfoTable.TableInfo.Fields != null)
                    {
                        foreach (FieldInfo item in pInfoTable.TableInfo.Fields)
                        {
                            // This duplicate test ignores case, so an InfoTable field named
                            // "basedemand" is skipped when "BaseDemand" is already in the list.
                            if (lstFields.Any(p => p.Name.ToUpper() == item.Name.ToUpper()))
                            {
                                continue;
                            }

                            // Integer and Double keep their type and Boolean becomes SmallInteger.
                            // Every other FieldDataType is written as String.
                            if (item.DataType == FieldDataType.Integer)
                            {
                                lstFields.Add(new FieldDescription(item.Name, FieldType.Integer));
                            }
                            else if (item.DataType == FieldDataType.Double)
                            {
                                lstFields.Add(new FieldDescription(item.Name, FieldType.Double));
                            }
                            else if (item.DataType == FieldDataType.Boolean)
                            {
                                lstFields.Add(new FieldDescription(item.Name, FieldType.SmallInteger));
                            }
                            else
                            {
                                lstFields.Add(new FieldDescription(item.Name, FieldType.String));
                            }
                        }
                    }
                }
            }

            return lstFields;
        }
        /// <summary>
        /// The sewer version follows the same order as the water one but has no flag to skip the
        /// modeling part, adds no per-type extra, and never sets aliases on reflected columns.
        /// </summary>
        private static List<FieldDescription> GetSewerModelFields(SewerAssetType nAssetType, bool bIncludeAssetFields = true, bool bAddTimeStep = false)
        {
            // TreatmentPlant and CSO are not in this node set, but both branches below treat them
            // like nodes, so they get node columns and no From/To IDs.
            bool bIsNode = nAssetType == SewerAssetType.Junction || nAssetType == SewerAssetType.Outfall || nAssetType == SewerAssetType.Storage
                 || nAssetType == SewerAssetType.Reservoir;

            List<FieldDescription> lstFields;
            if (bIncludeAssetFields)
            {
                // With bIncludeAssetFields true, the sewer node list gets Load instead of MSX and
                // BaseDemand. The sewer link list gets no MSX.
                if (bIsNode || nAssetType == SewerAssetType.TreatmentPlant || nAssetType == SewerAssetType.CSO)
                    lstFields = GetNodeFields(false);
                else
                    lstFields = GetLinkFields(false);
            }
            else
            {
                lstFields = new List<FieldDescription>();
                lstFields.Add(new FieldDescription("AssetID", FieldType.String));
                // In the minimal sewer branch links get FromNodeId and ToNodeId but, unlike water,
                // no FlowDirection or Zone.
                if (!bIsNode && nAssetType != SewerAssetType.TreatmentPlant && nAssetType != SewerAssetType.CSO)
                {
                    lstFields.Add(new FieldDescription("FromNodeId", FieldType.String));
                    lstFields.Add(new FieldDescription("ToNodeId", FieldType.String));
                }
            }

            if (bAddTimeStep)
            {
                lstFields.Add(new FieldDescription("Time", FieldType.Date));
            }

            PropertyInfo[] pInfo = ModelWrapper.GetPropertyInfo(false, (int)nAssetType);
            if (lstFields != null && pInfo != null)
            {
                foreach (PropertyInfo p in pInfo)
                {
                    if (!p.IsFieldBrowsable())
                        continue;
                    // The exclusion list is matched by exact, case-sensitive name, so "AssetId"
                    // here is compared as written.
                    if (p.Name == "UID" || p.Name == "AssetId" || p.Name == "FromNodeId" || p.Name == "ToNodeId" || p.Name == "NetworkIndex"
                            || p.Name == "Output" || p.Name == "Summary" || p.Name == "Points" || p.Name == "TimeStep" || p.Name == "FlowUnit"
                            || p.Name == "Type" || p.Name == "Shape" || p.Name == "Description" || p.Name == "Tag" || p.Name == "XSection")
                        continue;
                    if (ContainsField(lstFields, p.Name))
                        continue;

                    // Each listed name becomes a String column whatever its property type.
                    if (p.Name == "Status" || p.Name == "Tseries" || p.Name == "OutID" || p.Name == "ShapeType"
                        || p.Name == "MaxDepthTime" || p.Name == "MaxInfolowTime" || p.Name == "MaxFlowTime" || p.Name == "Raingage" || p.Name == "Outlet"
                        || p.Name == "SnowPack")
                    {
                        lstFields.Add(new FieldDescription(p.Name, FieldType.String));
                    }
                    else if (p.Name == "Inflows")
                    {
                        // An Inflows property is not stored as one column. It expands into eleven
                        // fixed inflow columns, and the property name itself is never added.
                        lstFields.Add(new FieldDescription("HasInflows", FieldType.SmallInteger));
                        lstFields.Add(new FieldDescription("Base", FieldType.Double));
                        lstFields.Add(new FieldDescription("Tseries", FieldType.String));
                        lstFields.Add(new FieldDescription("Sfactor", FieldType.Double));
                        lstFields.Add(new FieldDescription("DWF", FieldType.Double));
                        lstFields.Add(new FieldDescription("Pat1", FieldType.String));
                        lstFields.Add(new FieldDescription("Pat2", FieldType.String));
                        lstFields.Add(new FieldDescription("Pat3", FieldType.String));
                        lstFields.Add(new FieldDescription("Pat4", FieldType.String));
                        lstFields.Add(new FieldDescription("UHgroup", FieldType.String));
                        lstFields.Add(new FieldDescription("SewerArea", FieldType.String));
                    }
                    else if (p.PropertyType == typeof(int))
                    {
                        lstFields.Add(new FieldDescription(p.Name, FieldType.Integer));
                    }
                    else if (p.PropertyType == typeof(bool))
                    {
                        lstFields.Add(new FieldDescription(p.Name, FieldType.SmallInteger));
                    }
                    else
                    {
                        // There is no string branch for sewer, so every property not matched
                        // above, strings included, becomes Double.
                        lstFields.Add(new FieldDescription(p.Name, FieldType.Double));
                    }
                }
            }

            InfoTable pInfoTable = ModelService.GetInstance().GetInfoTable((int)nAssetType);
            if (pInfoTable != null)
            {
                if (pInfoTable.TableInfo == null)
                {
                    pInfoTable.TableInfo = new TableInfo();
                    // A fresh TableInfo is seeded with AddSeadFields(true) only for Conduit. Every
                    // other sewer type passes false.
                    pInfoTable.TableInfo.AddSeadFields(nAssetType == SewerAssetType.Conduit);
                }

                if (pInfoTable.TableInfo.Fields != null)
                {
                    foreach (FieldInfo item in pInfoTable.TableInfo.Fields)
                    {
                        // As in the water method, InfoTable fields whose names match an existing
                        // column, ignoring case, are skipped.
                        if (lstFields.Any(p => p.Name.ToUpper() == item.Name.ToUpper()))
                        {
                            continue;
                        }

                        if (item.DataType == FieldDataType.Integer)
                        {
                            lstFields.Add(new FieldDescription(item.Name, FieldType.Integer));
                        }
                        else if (item.DataType == FieldDataType.Double)
                        {
                            lstFields.Add(new FieldDescription(item.Name, FieldType.Double));
                        }
                        else if (item.DataType == FieldDataType.Boolean)
                        {
                            lstFields.Add(new FieldDescription(item.Name, FieldType.SmallInteger));
                        }
                        else
                        {
                            lstFields.Add(new FieldDescription(item.Name, FieldType.String));
                        }
                    }
                }
            }

            return lstFields;
        }
        #endregion

        #region Mapping fields utiliites

        /// <summary>
        /// Builds the node asset schema: seventeen common columns, then MSX and BaseDemand for
        /// water or Load for sewer, then the mapping columns from AppendMappingFields for nodes.
        /// </summary>
        private static List<FieldDescription> GetNodeFields(bool bIsWater)
        {
            List<FieldDescription> lstFields = new List<FieldDescription>()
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
                NewFieldDescription("LifeCycleStatus", FieldType.String, "Life Cycle Status"),
                NewFieldDescription("OwnedBy", FieldType.String, "Owned By"),
                NewFieldDescription("MaintainedBy", FieldType.String, "Maintained By"),
                NewFieldDescription("Manufacturer", FieldType.String),
                NewFieldDescription("Material", FieldType.String),
                NewFieldDescription("Size", FieldType.Double),
                NewFieldDescription("InstallYear", FieldType.Integer, "Install Year"),
                NewFieldDescription("Elevation", FieldType.Double)
            };

            if (bIsWater)
            {
                lstFields.Add(NewFieldDescription("MSX", FieldType.Double));
                lstFields.Add(NewFieldDescription("BaseDemand", FieldType.Double, "Base Demand"));
            }
            else
            {
                lstFields.Add(NewFieldDescription("Load", FieldType.Double));
            }

            // Passing true for bIsNode means no FlowDirection is added, plus FireSaftyRating when
            // bIsWater is true.
            AppendMappingFields(lstFields, true, bIsWater);

            return lstFields;
        }

        /// <summary>
        /// Builds the link asset schema. It matches the node list except that it adds FromNodeId
        /// and ToNodeId with aliases "From" and "To", and Capacity instead of Elevation.
        /// </summary>
        private static List<FieldDescription> GetLinkFields(bool bIsWater)
        {
            List<FieldDescription> lstFields = new List<FieldDescription>()
            {
                NewFieldDescription("AssetID", FieldType.String, "Asset ID"),
                NewFieldDescription("Active", FieldType.SmallInteger),
                NewFieldDescription("Description", FieldType.String),
                NewFieldDescription("FromNodeId", FieldType.String, "From"),
                NewFieldDescription("ToNodeId", FieldType.String, "To"),
                NewFieldDescription("Zone", FieldType.String),
                NewFieldDescription("Location", FieldType.String),
                NewFieldDescription("Paving", FieldType.String),
                NewFieldDescription("PavingSchedule", FieldType.Date, "Paving Schedule"),
                NewFieldDescription("CIPSchedule", FieldType.Date, "CIP Schedule"),
                NewFieldDescription("AssetType", FieldType.String, "Asset Type"),
                NewFieldDescription("LifeCycleStatus", FieldType.String, "Life Cycle Status"),
                NewFieldDescription("OwnedBy", FieldType.String, "Owned By"),
                NewFieldDescription("MaintainedBy", FieldType.String, "Maintained By"),
                NewFieldDescription("Manufacturer", FieldType.String),
                NewFieldDescription("Material", FieldType.String),
                NewFieldDescription("Size", FieldType.Double),
                NewFieldDescription("InstallYear", FieldType.Integer, "Install Year"),
                NewFieldDescription("Capacity", FieldType.Double),
            };

            // Only water links get MSX. Sewer links get no type-specific column before the mapping
            // columns.
            if (bIsWater)
                lstFields.Add(NewFieldDescription("MSX", FieldType.Double));

            // Passing false for bIsNode appends FlowDirection after the ten common mapping
            // columns.
            AppendMappingFields(lstFields, false, bIsWater);

            return lstFields;
        }

        /// <summary>
        /// An alias is set only when sAlias is non-empty. Otherwise the description keeps whatever
        /// alias its constructor assigned.
        /// </summary>
        private static FieldDescription NewFieldDescription(string sName, FieldType nFldType, string sAlias = "")
        {
            FieldDescription pFldDesc = new FieldDescription(sName, nFldType);
            if (!string.IsNullOrEmpty(sAlias))
                pFldDesc.AliasName = sAlias;

            return pFldDesc;
        }

        /// <summary>
        /// This is the single source of mapping columns, shared by the in-memory schemas and by
        /// AddMappingFieldsToGeodatabase, so both stay in step. It appends without checking for
        /// duplicates, so callers must filter themselves.
        /// </summary>
        private static void AppendMappingFields(List<FieldDescription> pList, bool bIsNode, bool bIsWater)
        {
            // A null list is ignored instead of raising an error.
            if (pList == null)
                return;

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

            // Links get FlowDirection, water nodes get FireSaftyRating, and sewer nodes get
            // nothing beyond the ten common fields.
            if (!bIsNode)
            {
                pList.Add(new FieldDescription("FlowDirection", FieldType.Integer));
            }
            else
            {
                if (bIsWater)
                {
                    pList.Add(new FieldDescription("FireSaftyRating", FieldType.String));
                }
            }
        }

        /// <summary>
        /// Adds to the layer's base feature class any mapping column it lacks. It returns true only
        /// when SchemaBuilder.Build succeeds, and false for an unknown datastore or any exception.
        /// </summary>
        private static async Task<bool> AddMappingFieldsToGeodatabase(FeatureLayer featureLayer, bool bIsNode, bool bIsWater)
        {
            // Geodatabase schema calls in ArcGIS Pro must run on the QueuedTask thread, which is
            // why the whole body runs inside QueuedTask.Run.
            return await QueuedTask.Run(async () =>
            {
                try
                {
                    FeatureClass originalFeatureClass = featureLayer.GetFeatureClass();
                    Table originalTable = originalFeatureClass;
                    // A joined layer's table cannot take a schema change, so the join chain is
                    // followed back to the origin table, whose definition and datastore are used
                    // below.
                    while (originalTable.IsJoinedTable())
                    {
                        originalTable = originalTable.GetJoin().GetOriginTable();
                    }

                    // First you must obtain a Datastore object.Traversing to the Datastore
                    // from the the FeatureClass is the simplest approach because a Dataset
                    // exposes its parent Datastore ... which in this case happens to be the Geodatabase
                    using (Datastore datastore = ((Dataset)originalTable).GetDatastore())
                    {
                        // An UnknownDatastore cannot be modified, so the method returns false
                        // before building any schema.
                        if (datastore is UnknownDatastore)
                            return false;

                        Geodatabase geodatabase = datastore as Geodatabase;

                        // Query the definition of the feature class that will be modified
                        FeatureClassDefinition originalFeatureClassDefinition = originalTable.GetDefinition() as FeatureClassDefinition;

                        // Create a Feature Class Description using the original definition.
                        FeatureClassDescription originalFeatureClassDescription = new FeatureClassDescription(originalFeatureClassDefinition);

                        List<FieldDescription> lstMappingFields = new List<FieldDescription>();
                        // This builds the same mapping columns that GetNodeFields and
                        // GetLinkFields add, chosen by the same node and water flags.
                        AppendMappingFields(lstMappingFields, bIsNode, bIsWater);

                        List<FieldDescription> modifiedFieldDescriptions = new List<FieldDescription>(originalFeatureClassDescription.FieldDescriptions);
                        foreach (FieldDescription fldDesc in lstMappingFields)
                        {
                            // Existing fields keep their position and definition. Only missing
                            // mapping columns are appended, so running this twice on the same
                            // class adds nothing the second time.
                            if (!ContainsField(modifiedFieldDescriptions, fldDesc.Name))
                            {
                                modifiedFieldDescriptions.Add(fldDesc);
                            }
                        }

                        // Create a new Feature Class Description for the modified feature class
                        FeatureClassDescription modifiedFeatureClassDescription = new FeatureClassDescription(originalFeatureClassDescription.Name,
                                                                                modifiedFieldDescriptions,
                                                                                originalFeatureClassDescription.ShapeDescription);

                        // Prepare a modify operation using the new feature class description.
                        SchemaBuilder schemaBuilder = new SchemaBuilder(geodatabase);
                        // The new description keeps the original class name and shape description.
                        // Modify therefore changes the existing class in place rather than
                        // creating another one.
                        schemaBuilder.Modify(modifiedFeatureClassDescription);

                        // Build returns false if there is an error.
                        bool modifyStatus = schemaBuilder.Build();
                        if (!modifyStatus)
                        {
                            IReadOnlyList<string> errors = schemaBuilder.ErrorMessages;
                        }

                        // No change is applied unless Build returns true, and that result is
                        // passed straight to the caller.
                        return modifyStatus;
                    }
                }
                catch
                {
                    // Any exception, such as a failed cast or a schema lock, is turned into a
                    // false result instead of being thrown.
                    return false;
                }
            });
        }

        #endregion
        #region BufferClosestPoint

        /// <summary>
        /// Returns the shapes of all features that match sFilter, unioned into one geometry and
        /// then buffered by rDistance. Returns null when the search returns no cursor or finds no
        /// features.
        /// </summary>
        public static async Task<Geometry> GetBufferGeometry(FeatureLayer pLayer, string sFilter, double rDistance)
        {
            return await QueuedTask.Run(async () =>
            {
                // LayerWrapper.Search returns a cursor whose filter is given by sFilter. A null
                // cursor ends the method early with a null result.
                RowCursor pCursor = await LayerWrapper.Search(pLayer, sFilter);
                if (pCursor == null)
                    return null;

                Geometry pGeometry = null;
                List<Geometry> pGeometryList = new List<Geometry>();

                using (pCursor)
                {
                    // Each feature is disposed as soon as its shape is read, while the collected
                    // geometries stay in the list after the cursor is closed.
                    while (pCursor.MoveNext())
                    {
                        using (Feature pFeature = pCursor.Current as Feature)
                        {
                            pGeometryList.Add(pFeature.GetShape());
                        }
                    }
                }
                if (pGeometryList.Count > 0)
                {
                    // The union comes first so that overlapping buffers merge into one geometry,
                    // instead of the method returning one buffer for each feature.
                    pGeometry = GeometryEngine.Instance.Union(pGeometryList.ToArray());
                    // GeometryEngine measures the buffer distance in the units of the unioned
                    // geometry's spatial reference.
                    pGeometry = GeometryEngine.Instance.Buffer(pGeometry, rDistance);
                }
                return pGeometry;
            });
        }
        #endregion
        #region Diff Attribute

        /// <summary>
        /// Starts the pipe-attribute validation: it builds a ValidationInfo from the current asset
        /// registration, shows the dialog, and starts the run only when the user confirms. It does
        /// nothing when no registration info exists.
        /// </summary>
        public static async void ValidateDifferentAttribute()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            ValidationInfo pValInfo = new ValidationInfo(ValidationType.IgnoreOrder);
            // Water networks validate Pipe and sewer networks validate LateralPipe, both compared
            // on the Diameter parameter and read from a file database.
            pValInfo.AssetType = pRegInfo.IsWater() ? (int)WaterAssetType.Pipe : (int)SewerAssetType.LateralPipe;
            pValInfo.DataSourceType = DataSourceType.FileDatabase;
            pValInfo.Title = "Validate Pipe Attributes";
            pValInfo.Parameter = "Diameter";
            pValInfo.Description = "Select pipes with different attributes.";

            frmValidation frm = new frmValidation();
            // The dialog is shown only if Init succeeds. Init may change pValInfo, and the run
            // receives that same instance.
            if (await frm.Init(pValInfo, false))
            {
                frm.ShowDialog();
                if (frm.m_bOK)
                {
                    // RunValidationAsync is not awaited, so this method returns while the
                    // validation is still running.
                    RunValidationAsync(pValInfo);
                }
            }
        }

        /// <summary>
        /// Reads the field at nFldIndex on both features, so the index must refer to the same field
        /// in each feature's schema.
        /// </summary>
        private static bool AttributeMatch(Feature pAssetFeature, Feature pFeature, int nFldIndex)
        {
            string sAssetObjectID = StringHandling.DBObj2Str(pAssetFeature[nFldIndex]);
            string sFeatureObjectID = StringHandling.DBObj2Str(pFeature[nFldIndex]);

            // Both values go through DBObj2Str before the comparison, so they match only when
            // their string forms are equal, with case counting.
            return sAssetObjectID == sFeatureObjectID;
        }
        #endregion
    }
}
