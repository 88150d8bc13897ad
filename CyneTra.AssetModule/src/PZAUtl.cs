/*
 * Derives pressure-zone data from the loaded water model and presents it in three ways.
 * CreateTreeMap builds a graph map. It can restrict sources and sinks to a saved selection.
 * ComputeZoneResults fills each zone's elevation and head ranges, demand, supply, length and
 * boundary flows from model output values. CreatePressureZoneMapAsync buffers each active zone's
 * links into a polygon and writes zone properties as attributes into a "Pressure Zones" layer,
 * creating a file geodatabase when that layer is missing. PopulateInfoTables stores each asset's
 * zone in a ZONE field of the model's info tables. Every method reads the shared model through
 * ModelService.GetInstance().ModelInfo and exits early when it is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Geometry;

using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.GraphTree;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.Core.Utl;
using CyneTra.Application;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Stateless helpers: every member is static and works only on the arguments and the service
    /// singletons it fetches.
    /// </summary>
    public class PZAUtl
    {
        /// <summary>
        /// Returns null when no model is loaded or the saved selection cannot be read. When the
        /// scope selection is off or its ID is blank, both sets stay null and are passed to
        /// BuildModelMap as null.
        /// </summary>
        public static CyneTra.Core.GraphTree.Map CreateTreeMap(PZAInfo pZAInfo)
        {
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return null;

            HashSet<string> pSourceSet;
            HashSet<string> pSinkSet;

            pSourceSet = null;
            pSinkSet = null;

            // A scope selection is used only when the flag is set and an ID is given; a flag
            // without an ID falls through to the unrestricted call.
            if (pZAInfo.ScopeSelection && !string.IsNullOrWhiteSpace(pZAInfo.ScopeSelectionID))
            {
                SelectionInfo pSelectionInfo = AssetService.GetInstance().GetSelectionInfo(pZAInfo.ScopeSelectionID);
                if (pSelectionInfo == null)
                {
                    // The user is told which saved selection failed before the method gives up
                    // with null.
                    ServiceModule.ShowMsg("Could not fetch data from saved selection '" + pZAInfo.ScopeSelectionID + "'.");
                    return null;
                }

                pSourceSet = new HashSet<string>();
                pSinkSet = new HashSet<string>();

                // Asset IDs of selection types 0 through 2 are merged into the source set. An ID
                // listed under more than one of these types is stored once.
                for (int nType = 0; nType <= 2; nType++)
                {
                    HashSet<string> pSelectedSet = pSelectionInfo.GetAssetIDs(nType);
                    if (pSelectedSet != null)
                    {
                        foreach (string sID in pSelectedSet)
                        {
                            if (pSourceSet.Contains(sID))
                            {
                                // Already added
                            }
                            else pSourceSet.Add(sID);
                        }
                    }
                }

                // Types 3 through 5 fill the sink set the same way. An ID present in both ranges
                // ends up in both sets.
                for (int nType = 3; nType <= 5; nType++)
                {
                    HashSet<string> pSelectedSet = pSelectionInfo.GetAssetIDs(nType);
                    if (pSelectedSet != null)
                    {
                        foreach (string sID in pSelectedSet)
                        {
                            if (pSinkSet.Contains(sID))
                            {
                                // Already added
                            }
                            else pSinkSet.Add(sID);
                        }
                    }
                }
            }

            return CyneTra.Core.GraphTree.Map.BuildModelMap(pModelInfo, pSourceSet, pSinkSet, true);
        }

        /// <summary>
        /// Returns false only for a missing model or an empty zone list. Otherwise it returns true
        /// even if no zone matched any model element. Demand, Supply, Length, Inflow and Outflow
        /// are added to, not reset, so they build on whatever the zone already holds.
        /// </summary>
        public static bool ComputeZoneResults(PZAInfo pPZAInfo)
        {
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return false;

            if (pPZAInfo == null || pPZAInfo.Zones == null || pPZAInfo.Zones.Count < 1) return false;

            // Junctions and pipes are found by dictionary key. Tanks, reservoirs, pumps and valves
            // are found by a linear search over the model lists further down.
            Dictionary<string, Junction> pJunctionDict = pModelInfo.GetJunctionDictionary();
            Dictionary<string, Pipe> pPipeDict = pModelInfo.GetPipeDictionary();

            foreach (ZoneInfo pZone in pPZAInfo.Zones)
            {
                // A zone with no node list is skipped entirely, including its tanks, reservoirs
                // and links.
                if (pZone.Nodes == null) continue;

                // Shared by junctions, tanks and reservoirs of one zone. The first element found
                // seeds the min/max values, and later ones only widen them. Example: elevations
                // 10, 25, 5 give MinElv 5 and MaxElv 25. If nothing is found, the ranges keep
                // their earlier values.
                bool bDataAdded = false;

                foreach (string sID in pZone.Nodes)
                {
                    // Node IDs that are not junctions are ignored here. Tanks and reservoirs
                    // contribute only through the zone's own Tanks and Reservoirs lists.
                    if (pJunctionDict.ContainsKey(sID))
                    {
                        Junction pJunction = pJunctionDict[sID];
                        float dHead = pJunction.GetOutputValue("Head");

                        if (bDataAdded)
                        {
                            if (pZone.MinElv > pJunction.Elevation)
                                pZone.MinElv = pJunction.Elevation;
                            if (pZone.MaxElv < pJunction.Elevation)
                                pZone.MaxElv = pJunction.Elevation;
                            if (pZone.MinHead > dHead)
                                pZone.MinHead = dHead;
                            if (pZone.MaxHead < dHead) 
                                pZone.MaxHead = dHead;
                        }
                        else
                        {
                            pZone.MinElv = pJunction.Elevation;
                            pZone.MaxElv = pJunction.Elevation;
                            pZone.MinHead = dHead;
                            pZone.MaxHead = dHead;
                        }

                        // The demand sign splits the flow. Zero or positive demand adds to Demand,
                        // and negative demand counts as supply: a demand of -3.5 adds 3.5 to
                        // Supply.
                        float dFlow = pJunction.GetOutputValue("Demand");
                        if (dFlow >= 0)
                            pZone.Demand += dFlow;
                        else pZone.Supply += -1 * dFlow;
                        bDataAdded = true;
                    }
                }

                // Both the zone's tank list and the model's tank list must exist. Data points
                // whose ID matches no model tank are left untouched.
                if (pZone.Tanks != null && pModelInfo.Tanks != null)
                {
                    foreach (PZADataPoint pDataPt in pZone.Tanks)
                    {
                        Tank pTank = pModelInfo.Tanks.FirstOrDefault(p => p.AssetId == pDataPt.AssetID);
                        if (pTank != null)
                        {
                            float dHead = pTank.GetOutputValue("Head");

                            if (bDataAdded)
                            {
                                if (pZone.MinElv > pTank.Elevation)
                                    pZone.MinElv = pTank.Elevation;
                                if (pZone.MaxElv < pTank.Elevation)
                                    pZone.MaxElv = pTank.Elevation;
                                if (pZone.MinHead > dHead)
                                    pZone.MinHead = dHead;
                                if (pZone.MaxHead < dHead)
                                    pZone.MaxHead = dHead;
                            }
                            else
                            {
                                pZone.MinElv = pTank.Elevation;
                                pZone.MaxElv = pTank.Elevation;
                                pZone.MinHead = dHead;
                                pZone.MaxHead = dHead;
                            }

                            // Tank flow is negated into Supply. A flow of -12 adds 12, and a
                            // positive (filling) flow lowers Supply.
                            pZone.Supply += -1 * pTank.GetOutputValue("Flow");

                            // The data point is marked as a tank level, and its elevation band
                            // runs from the tank elevation up by MaxLevel, or 0 when MaxLevel is
                            // null. Example: elevation 100 with MaxLevel 8 gives 100 to 108.
                            pDataPt.AssetID = pTank.AssetId;
                            pDataPt.Type = PZADataType.TankLevel;
                            pDataPt.LowerElevation = pTank.Elevation;
                            pDataPt.UpElevation = pTank.Elevation + (pTank.MaxLevel ?? 0);
                            pDataPt.Head = dHead;

                            bDataAdded = true;
                        }
                    }
                }

                // Reservoirs follow the tank steps, but their data point keeps its Type, and its
                // lower and upper elevations are both the reservoir elevation.
                if (pZone.Reservoirs != null && pModelInfo.Reservoirs != null)
                {
                    foreach (PZADataPoint pDataPt in pZone.Reservoirs)
                    {
                        Reservoir pReservoir = pModelInfo.Reservoirs.FirstOrDefault(p => p.AssetId == pDataPt.AssetID);
                        if (pReservoir != null)
                        {
                            float dHead = pReservoir.GetOutputValue("Head");

                            if (bDataAdded)
                            {
                                if (pZone.MinElv > pReservoir.Elevation)
                                    pZone.MinElv = pReservoir.Elevation;
                                if (pZone.MaxElv < pReservoir.Elevation)
                                    pZone.MaxElv = pReservoir.Elevation;
                                if (pZone.MinHead > dHead)
                                    pZone.MinHead = dHead;
                                if (pZone.MaxHead < dHead)
                                    pZone.MaxHead = dHead;
                            }
                            else
                            {
                                pZone.MinElv = pReservoir.Elevation;
                                pZone.MaxElv = pReservoir.Elevation;
                                pZone.MinHead = dHead;
                                pZone.MaxHead = dHead;
                            }
                            
                            pZone.Supply += -1 * pReservoir.GetOutputValue("Flow");

                            pDataPt.LowerElevation = pReservoir.Elevation;
                            pDataPt.UpElevation = pReservoir.Elevation;
                            pDataPt.Head = dHead;

                            bDataAdded = true;
                        }
                    }
                }

                // Only pipes add length. Pump or valve IDs in the link list contribute nothing.
                if (pZone.Links != null)
                {
                    foreach (string sID in pZone.Links)
                    {
                        if (pPipeDict.ContainsKey(sID))
                        {
                            Pipe pPipe = pPipeDict[sID];
                            pZone.Length += pPipe.Length;
                        }
                    }
                }

                // A boundary link is looked up as a pipe first, then as a pump, then as a valve.
                // An unknown ID keeps a flow of 0, which adds nothing to Outflow.
                if (pZone.OutboundLinks != null)
                {
                    foreach (ZoneLink pLink in pZone.OutboundLinks)
                    {
                        float dFlow = 0;
                        if (pPipeDict.ContainsKey(pLink.AssetId))
                        {
                            Pipe pPipe = pPipeDict[pLink.AssetId];
                            dFlow = pPipe.GetOutputValue("Flow");
                        }
                        else
                        {
                            Pump pPump = null;
                            if (pModelInfo.Pumps != null)
                            {
                                pPump = pModelInfo.Pumps.FirstOrDefault(p => p.AssetId == pLink.AssetId);
                                if (pPump != null)
                                    dFlow = pPump.GetOutputValue("Flow");
                            }

                            // Valves are searched only when no pump matched the ID.
                            if (pPump == null && pModelInfo.Valves != null)
                            {
                                Valve pValve = pModelInfo.Valves.FirstOrDefault(p => p.AssetId == pLink.AssetId);
                                if (pValve != null)
                                    dFlow = pValve.GetOutputValue("Flow");
                            }
                        }

                        // For outbound links, flow in the positive direction leaves the zone. A
                        // negative flow is reversed, so -5 adds 5 to Inflow.
                        if (dFlow >= 0)
                            pZone.Outflow += dFlow;
                        else pZone.Inflow += -1 * dFlow;
                    }
                }

                // Inbound links mirror the outbound case. Positive flow adds to Inflow, and a flow
                // of -4 adds 4 to Outflow.
                if (pZone.InboundLinks != null)
                {
                    foreach (ZoneLink pLink in pZone.InboundLinks)
                    {
                        float dFlow = 0;
                        if (pPipeDict.ContainsKey(pLink.AssetId))
                        {
                            Pipe pPipe = pPipeDict[pLink.AssetId];
                            dFlow = pPipe.GetOutputValue("Flow");
                        }
                        else
                        {
                            Pump pPump = null;
                            if (pModelInfo.Pumps != null)
                            {
                                pPump = pModelInfo.Pumps.FirstOrDefault(p => p.AssetId == pLink.AssetId);
                                if (pPump != null)
                                    dFlow = pPump.GetOutputValue("Flow");
                            }

                            if (pPump == null && pModelInfo.Valves != null)
                            {
                                Valve pValve = pModelInfo.Valves.FirstOrDefault(p => p.AssetId == pLink.AssetId);
                                if (pValve != null)
                                    dFlow = pValve.GetOutputValue("Flow");
                            }
                        }

                        if (dFlow >= 0)
                            pZone.Inflow += dFlow;
                        else pZone.Outflow += -1 * dFlow;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the feature class schema by reflection over ZoneInfo's public properties,
        /// skipping UID and properties that are not field-browsable. Strings map to String,
        /// Int32/Int64 to Integer, Single/Double to Double, and Boolean to SmallInteger. Other
        /// property types get no field. Field names equal property names, which lets
        /// CreatePressureZoneMapAsync fill attributes by property name.
        /// </summary>
        private static List<ArcGIS.Core.Data.DDL.FieldDescription> GetPressureZoneFields()
        {
            List<ArcGIS.Core.Data.DDL.FieldDescription> pFieldDescList = new List<ArcGIS.Core.Data.DDL.FieldDescription>();

            ZoneInfo pNewElement = new ZoneInfo();
            System.Reflection.PropertyInfo[] pPropInfoArr = pNewElement.GetType().GetProperties();

            foreach(System.Reflection.PropertyInfo pPropInfo in pPropInfoArr)
            {
                if (pPropInfo.Name == "UID")
                    continue;

                if (!pPropInfo.IsFieldBrowsable()) 
                    continue;

                if (pPropInfo.PropertyType == typeof(string))
                {
                    pFieldDescList.Add(new ArcGIS.Core.Data.DDL.FieldDescription(pPropInfo.Name, ArcGIS.Core.Data.FieldType.String));
                }
                else if (pPropInfo.PropertyType == typeof(System.Int64) || pPropInfo.PropertyType == typeof(System.Int32))
                {
                    pFieldDescList.Add(new ArcGIS.Core.Data.DDL.FieldDescription(pPropInfo.Name, ArcGIS.Core.Data.FieldType.Integer));
                }
                else if (pPropInfo.PropertyType == typeof(System.Single) || pPropInfo.PropertyType == typeof(System.Double))
                {
                    pFieldDescList.Add(new ArcGIS.Core.Data.DDL.FieldDescription(pPropInfo.Name, ArcGIS.Core.Data.FieldType.Double));
                }
                else if (pPropInfo.PropertyType == typeof(System.Boolean))
                {
                    pFieldDescList.Add(new ArcGIS.Core.Data.DDL.FieldDescription(pPropInfo.Name, ArcGIS.Core.Data.FieldType.SmallInteger));
                }
            }
            return pFieldDescList;
        }

        /// <summary>
        /// Runs on QueuedTask because geodatabase and schema calls in ArcGIS Pro must run on its
        /// worker thread. It returns false when no geodatabase object is obtained.
        /// </summary>
        private static async Task<bool> CreatePressureZoneGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            return await QueuedTask.Run(() =>
            {
                Geodatabase pGeoDatabase = null;
                // An existing folder at the path is opened as a file geodatabase; otherwise a new
                // one is created there.
                if (System.IO.Directory.Exists(sGeoDBPath))
                {
                    pGeoDatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath)));
                }
                else
                {
                    FileGeodatabaseConnectionPath pFileGeoDBConnectionPath =
                    new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));

                    // Create the file geodatabase.
                    pGeoDatabase = SchemaBuilder.CreateGeodatabase(pFileGeoDBConnectionPath);
                }
                
                if (pGeoDatabase != null)
                {
                    // SchemaBuilder only queues the feature class definition on Create; nothing is
                    // written until Build runs. The class is named "PressureZone" with polygon
                    // shapes in the given spatial reference.
                    SchemaBuilder pSchemaBld = new SchemaBuilder(pGeoDatabase);

                    // Define the new feature class, its geometry and spatial reference.
                    FeatureClassDescription pFDesc_PressureZone =
                        new FeatureClassDescription("PressureZone", 
                            GetPressureZoneFields(),
                            new ShapeDescription(ArcGIS.Core.Geometry.GeometryType.Polygon, pSpatialRef));

                    // Create the feature class in the geodatabase.
                    FeatureClassToken pFClassToken = pSchemaBld.Create(pFDesc_PressureZone);

                    //try to build.
                    bool bStatus = pSchemaBld.Build();

                    if (!bStatus)
                    {
                        return true;
                    }
                    return true;
                }
                else return false;
            });
        }

        /// <summary>
        /// Returns silently when there are no zones, or when the asset register, the model or any
        /// of the pipe, pump, valve or node dictionaries is missing. Exceptions raised later are
        /// reported to the user and not rethrown.
        /// </summary>
        public static async Task CreatePressureZoneMapAsync(PZAInfo pPZAInfo)
        {
            if (pPZAInfo.Zones == null || pPZAInfo.Zones.Count < 1)
                return;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return;
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return;
            Dictionary<string, Pipe> pPipeDict = pModelInfo.GetPipeDictionary();
            if (pPipeDict == null) return;
            Dictionary<string, Pump> pPumpDict = pModelInfo.GetPumpDictionary();
            if (pPumpDict == null) return;
            Dictionary<string, Valve> pValveDict = pModelInfo.GetValveDictionary();
            if (pValveDict == null) return;
            Dictionary<string, Node> pNodeDict = pModelInfo.GetNodeDictionary(false);
            if (pNodeDict == null) return;

            try
            {
                // The target layer is found by its display name. A layer present under that name
                // is reused whatever its source.
                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer("Pressure Zones");

                // If no layer is found, create a file geodatabase in the project folder and add the layer
                if (pLayer == null)
                {
                    // The project key is the base of the geodatabase path. A key "X" gives
                    // "X.gdb", and the feature class path "X.gdb\PressureZone" matches the name
                    // used in the schema.
                    string sPath = ProjectService.GetInstance().GetProjectKey();
                    if (string.IsNullOrEmpty(sPath))
                        return;
                    sPath = sPath + ".gdb";
                    // The new feature class takes the spatial reference of the active map view's
                    // map.
                    if (!await CreatePressureZoneGeodatabase(sPath, MapView.Active.Map.SpatialReference))
                        return;

                    pLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + "\\PressureZone", "Pressure Zones"); 
                }

                if (pLayer == null)
                    return;

                // Row deletion, inserts and renderer changes all run on QueuedTask, the worker
                // thread ArcGIS Pro requires for these calls.
                await QueuedTask.Run(async () =>
                {
                    FeatureClass pFeatureClass = pLayer.GetFeatureClass();
                    if (pFeatureClass == null)
                        return;
                    // An empty QueryFilter deletes every row, so each run replaces the previous
                    // zone polygons rather than appending to them.
                    pFeatureClass.DeleteRows(new ArcGIS.Core.Data.QueryFilter());

                    using (InsertCursor insertCursor = pFeatureClass.CreateInsertCursor())
                    {
                        // One row buffer is reused for all zones. Any field not assigned for a
                        // zone keeps the value written for the previous zone.
                        using (RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer())
                        {
                            foreach (ZoneInfo pZone in pPZAInfo.Zones)
                            {
                                // Inactive zones and zones without a link list produce no feature.
                                if (!pZone.Active)
                                    continue;

                                Geometry pGeometry = null;

                                List<Geometry> pGeometryList = new List<Geometry>();

                                if (pZone.Links == null)
                                    continue;
                                // Each link ID is tried as a pipe, then a pump, then a valve. IDs
                                // found in none of them add no geometry.
                                foreach (string sID in pZone.Links)
                                {
                                    if (pPipeDict.ContainsKey(sID))
                                    {
                                        Pipe pAsset = pPipeDict[sID];
                                        // The asset's point list goes through
                                        // GISTools.InsertNodePoints with the node dictionary. It
                                        // is then turned into a polyline with no spatial reference
                                        // of its own.
                                        GISTools.InsertNodePoints(pAsset, pModelInfo, pNodeDict);
                                        var pLink = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pAsset.Points), null);
                                        if (pLink != null)
                                            pGeometryList.Add(pLink);
                                    }
                                    else if (pPumpDict.ContainsKey(sID))
                                    {
                                        Pump pAsset = pPumpDict[sID];
                                        GISTools.InsertNodePoints(pAsset, pModelInfo, pNodeDict);
                                        var pLink = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pAsset.Points), null);
                                        if (pLink != null)
                                            pGeometryList.Add(pLink);
                                    }
                                    else if (pValveDict.ContainsKey(sID))
                                    {
                                        Valve pAsset = pValveDict[sID];
                                        GISTools.InsertNodePoints(pAsset, pModelInfo, pNodeDict);
                                        var pLink = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pAsset.Points), null);
                                        if (pLink != null)
                                            pGeometryList.Add(pLink);
                                    }
                                }

                                if (pGeometryList.Count > 0)
                                {
                                    // All link polylines are merged into one geometry and then
                                    // buffered by BufferDistance. The result is the zone's shape,
                                    // and a zone whose links give no polyline is skipped.
                                    pGeometry = GeometryEngine.Instance.Union(pGeometryList.ToArray());
                                    pGeometry = GeometryEngine.Instance.Buffer(pGeometry, pPZAInfo.BufferDistance);
                                }

                                if (pGeometry == null)
                                {
                                    continue;
                                }

                                rowBuffer["Shape"] = pGeometry;

                                // Copies every ZoneInfo property whose name matches a field in the
                                // buffer. These are the names GetPressureZoneFields produced,
                                // minus UID.
                                foreach (System.Reflection.PropertyInfo prop in pZone.GetType().GetProperties())
                                {
                                    try
                                    {
                                        if (prop.Name == "UID")
                                            continue;

                                        if (rowBuffer.FindField(prop.Name) < 0)
                                            continue;

                                        // Null property values are written as null.
                                        if (prop.GetValue(pZone) == null)
                                        {
                                            rowBuffer[prop.Name] = null;
                                        }
                                        else
                                        {
                                            rowBuffer[prop.Name] = prop.GetValue(pZone);
                                        }
                                    }
                                    catch
                                    {
                                        // this is done to make it load default value
                                    }
                                }

                                // Each zone becomes one row. The cursor is flushed once after all
                                // zones are inserted.
                                insertCursor.Insert(rowBuffer);
                                
                                pGeometry = null;
                            }
                            insertCursor.Flush();
                        }
                    }

                    // Zones are symbolized by unique values of the "Name" field. That field exists
                    // only if ZoneInfo's properties produced it.
                    UniqueValueRendererDefinition uvr = new UniqueValueRendererDefinition
                    {
                        ValueFields = new[] { "Name" }.ToList()
                    };

                    var cimRenderer = pLayer.CreateRenderer(uvr);
                    pLayer.SetRenderer(cimRenderer);
                    pLayer.SetVisibility(true);
                    // The layer is made visible at 30 percent transparency so the underlying
                    // network shows through.
                    pLayer.SetTransparency(30);
                });
            }
            catch(Exception ex)
            {
                // Any failure in layer creation, editing or rendering ends up here as a message to
                // the user.
                ServiceModule.ShowMsg(ex.Message);
            }
        }

        /// <summary>
        /// Returns false when there is no model or no zones, or when either the node-to-zone or the
        /// link-to-zone dictionary is empty. A true result therefore needs at least one mapped node
        /// and one mapped link. The shared InfoTables object is created if absent.
        /// </summary>
        public static bool PopulateInfoTables(PZAInfo pPZAInfo)
        {
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return false;
            if (pPZAInfo == null || pPZAInfo.Zones == null || pPZAInfo.Zones.Count < 1)
                return false;

            Dictionary<string, string> pNodeZoneDict = pPZAInfo.GetNodeZoneDictionary();
            if (pNodeZoneDict == null || pNodeZoneDict.Count < 1) return false;
            Dictionary<string, string> pLinkZoneDict = pPZAInfo.GetLinkZoneDictionary();
            if (pLinkZoneDict == null || pLinkZoneDict.Count < 1) return false;

            if (ModelService.GetInstance().InfoTables == null)
                ModelService.GetInstance().InfoTables = new InfoTables();

            // Walks every asset type from Junction to Valve in enum order. Junctions, tanks and
            // reservoirs use the node-to-zone map; every other type uses the link-to-zone map.
            for (WaterAssetType enType = WaterAssetType.Junction; enType <= WaterAssetType.Valve; enType++)
            {
                InfoTable pInfoTable = ModelService.GetInstance().GetInfoTable((int)enType);
                if (pInfoTable == null) continue;
                bool bIsNodeType = (enType == WaterAssetType.Junction || enType == WaterAssetType.Tank || enType == WaterAssetType.Reservoir);
                // Missing table metadata is created, and an absent field list is filled by
                // AddSeadFields before the ZONE field is sought.
                if (pInfoTable.TableInfo == null)
                    pInfoTable.TableInfo = new TableInfo();
                if (pInfoTable.TableInfo.Fields == null)
                {
                    pInfoTable.TableInfo.AddSeadFields();
                }

                // The ZONE field is matched ignoring case and its existing spelling is kept. A
                // table already holding "Zone" reuses that column instead of gaining a second one.
                string sZoneField = "ZONE";
                FieldInfo pFieldInfo = pInfoTable.TableInfo.Fields.FirstOrDefault(p => string.Equals(p.Name, sZoneField, StringComparison.OrdinalIgnoreCase));
                if (pFieldInfo != null) sZoneField = pFieldInfo.Name;
                else
                {
                    pInfoTable.TableInfo.Fields.Add(new FieldInfo { Name = sZoneField, Alias="Zone", DataType = FieldDataType.Text });
                }

                // A type with no asset IDs is skipped after its ZONE field has been ensured, so
                // the field exists even when no rows are written.
                HashSet<string> pAssetIDs = pModelInfo.GetIDSet(enType);
                if (pAssetIDs == null || pAssetIDs.Count < 1) continue;
                if (pInfoTable.ElmInfos == null)
                    pInfoTable.ElmInfos = new Dictionary<string, ElementInfo>();
                Dictionary<string, ElementInfo> pElmInfos = pInfoTable.ElmInfos;
                foreach (string sID in pAssetIDs)
                {
                    if (bIsNodeType)
                    {
                        // Assets outside every zone get no entry, and any existing entry for them
                        // is left as it was.
                        if (!pNodeZoneDict.ContainsKey(sID)) continue;
                    }
                    else
                    {
                        if (!pLinkZoneDict.ContainsKey(sID)) continue;
                    }
                    // Element entries and their value dictionaries are created on demand. An
                    // asset's zone value overwrites any earlier value under the same field name.
                    if (!pElmInfos.ContainsKey(sID))
                        pElmInfos[sID] = new ElementInfo();
                    if (pElmInfos[sID].ElmInfo == null)
                        pElmInfos[sID].ElmInfo = new Dictionary<string, object>();
                    if (bIsNodeType)
                        pElmInfos[sID].ElmInfo[sZoneField] = pNodeZoneDict[sID];
                    else pElmInfos[sID].ElmInfo[sZoneField] = pLinkZoneDict[sID];
                }
            }

            return true;
        }
    }
}
