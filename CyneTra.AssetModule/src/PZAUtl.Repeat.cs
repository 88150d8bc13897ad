/*
 * Builds network data for a pressure-zone analysis from the loaded water model and writes the
 * zones to an ArcGIS Pro map. CreateTreeMap turns an optional saved selection into two ID sets,
 * one for assets and one for outlets, and passes them to Leafs.Map.BuildModelMap.
 * ComputeZoneResults fills each ZoneInfo with elevation and head ranges, demand, supply, pipe
 * length and flows across its boundary links, using the model's simulation outputs.
 * CreatePressureZoneMapAsync finds or creates the "Pressure Zones" layer, using
 * CreatePressureZoneGeodatabase and GetPressureZoneFields to build a polygon feature class whose
 * fields match ZoneInfo properties. It then replaces all features with one buffered polygon per
 * active zone.
 */
using System.Reflection;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.GraphTree;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using Leafs = CyneTra.Core.GraphTree;

namespace CyneTra.AssetModule
{
    public class PZAUtl
    {
        /// <summary>
        /// Returns null when no model is loaded, or when a scope selection is requested but cannot
        /// be fetched. Without a scope selection, both ID sets stay null when passed to
        /// BuildModelMap.
        /// </summary>
        public static Leafs.Map CreateTreeMap(PZAInfo pZAInfo)
        {
            WaterModelInfo model = ModelService.GetInstance().ModelInfo;

            if (model == null)
                return null;

            HashSet<string> sIds = null;
            HashSet<string> sOutletIds = null;

            // A scope selection is used only when the flag is set and the ID holds non-whitespace
            // text. If the flag is set but the ID is blank, the method falls through with null
            // sets.
            if (pZAInfo.ScopeSelection && !string.IsNullOrWhiteSpace(pZAInfo.ScopeSelectionID))
            {
                SelectionInfo selInfo = AssetService.GetInstance().GetSelectionInfo(pZAInfo.ScopeSelectionID);

                if (selInfo == null)
                {
                    // Only the missing-selection case shows a message. A missing model returns
                    // null silently.
                    ServiceModule.ShowMsg("Could not fetch data from saved selection '" + pZAInfo.ScopeSelectionID + "'.", MessageCategory.Error);
                    return null;
                }

                sIds = new HashSet<string>();
                sOutletIds = new HashSet<string>();

                // Asset-ID categories 0 to 2 of the selection are merged into sIds. Because it is
                // a set, an ID listed under several categories is stored once.
                for (int i=0; i<=2; i++)
                {
                    HashSet<string> hash = selInfo.GetAssetIDs(i);

                    // A category with no IDs returns null and is simply skipped.
                    if (hash == null)
                        continue;

                    foreach (string id in hash)
                    {
                        if (sIds.Contains(id))
                            continue;

                        sIds.Add(id);
                    }
                }

                // Categories 3 to 5 are merged the same way into the separate outlet set
                // sOutletIds.
                for (int i = 3; i <= 5; i++)
                {
                    HashSet<string> hash = selInfo.GetAssetIDs(i);

                    if (hash == null)
                        continue;

                    foreach (string id in hash)
                    {
                        if (sOutletIds.Contains(id))
                            continue;

                        sOutletIds.Add(id);
                    }
                }
            }

            return Leafs.Map.BuildModelMap(model, sIds, sOutletIds, true);
        }

        /// <summary>
        /// Returns false when there is no model or no zones, otherwise true. Results are added onto
        /// the zone's existing Demand, Supply, Length, Inflow and Outflow. They are not cleared
        /// here, so running it twice on the same zones doubles those totals. The min and max fields
        /// are overwritten by the first asset found in each zone.
        /// </summary>
        public static bool ComputeZoneResults(PZAInfo pPZAInfo)
        {
            WaterModelInfo model = ModelService.GetInstance().ModelInfo;

            if (model == null)
                return false;

            if (pPZAInfo == null || pPZAInfo.Zones == null || pPZAInfo.Zones.Count < 1)
                return false;

            // The dictionaries are built once and reused for every zone. Tanks, reservoirs, pumps
            // and valves are instead searched linearly with FirstOrDefault.
            Dictionary<string, Junction> pJunctionDict = model.GetJunctionDictionary();
            Dictionary<string, Pipe> pPipeDict = model.GetPipeDictionary();

            foreach (ZoneInfo zone in pPZAInfo.Zones)
            {
                if (zone.Nodes == null)
                    continue;

                // Stays false until the first junction, tank or reservoir of this zone is found.
                // That first asset seeds all four range values, and later assets only widen them.
                // For example, elevations 10, 5 and 12 give MinElv 5 and MaxElv 12. A zone with no
                // matching assets keeps its previous min and max.
                bool bZoneReset = false;

                foreach (string sID in zone.Nodes)
                {
                    Junction node = null;

                    // IDs that are not junctions in the model are skipped, so nodes of other types
                    // add nothing here.
                    if (pJunctionDict.ContainsKey(sID))
                        node = pJunctionDict[sID];

                    if (node == null)
                        continue;

                    float fHead = node.GetOutputValue("Head");

                    if (bZoneReset)
                    {
                        if (zone.MinElv > node.Elevation)
                            zone.MinElv = node.Elevation;

                        if (zone.MaxElv < node.Elevation)
                            zone.MaxElv = node.Elevation;

                        if (zone.MinHead > fHead)
                            zone.MinHead = fHead;

                        if (zone.MaxHead < fHead)
                            zone.MaxHead = fHead;
                    }
                    else
                    {
                        zone.MinElv = node.Elevation;
                        zone.MaxElv = node.Elevation;
                        zone.MinHead = fHead;
                        zone.MaxHead = fHead;
                    }

                    // A non-negative demand counts as zone demand. A negative demand is treated as
                    // supply with its sign flipped, so -3.5 adds 3.5 to Supply.
                    float fDemand = node.GetOutputValue("Demand");

                    if (fDemand >= 0)
                        zone.Demand += fDemand;
                    else
                        zone.Supply += -1 * fDemand;

                    bZoneReset = true;
                }

                // Tanks are checked after junctions, and bZoneReset carries over. A tank only
                // seeds the ranges if no junction was found first.
                if (zone.Tanks != null && model.Tanks != null)
                {
                    foreach (PZADataPoint point in zone.Tanks)
                    {
                        Tank tank = model.Tanks.FirstOrDefault(p => p.AssetId == point.AssetID);

                        if (tank != null)
                        {
                            float head = tank.GetOutputValue("Head");

                            if (bZoneReset)
                            {
                                if (zone.MinElv > tank.Elevation)
                                    zone.MinElv = tank.Elevation;

                                if (zone.MaxElv < tank.Elevation)
                                    zone.MaxElv = tank.Elevation;

                                if (zone.MinHead > head)
                                    zone.MinHead = head;

                                if (zone.MaxHead < head)
                                    zone.MaxHead = head;
                            }
                            else
                            {
                                zone.MinElv = tank.Elevation;
                                zone.MaxElv = tank.Elevation;
                                zone.MinHead = head;
                                zone.MaxHead = head;
                            }

                            // The tank's output flow is negated before being added to Supply. A
                            // flow of -2 adds 2, and a flow of +2 subtracts 2.
                            zone.Supply += -1 * tank.GetOutputValue("Flow");

                            point.AssetID = tank.AssetId;
                            point.Type = PZADataType.Tank;
                            point.LowerElevation = tank.Elevation;
                            // The top of the tank is its elevation plus MaxLevel, or just its
                            // elevation when MaxLevel is null. For example, 100 plus 8 gives 108.
                            point.UpElevation = tank.Elevation + (tank.MaxLevel ?? 0);
                            point.Head = head;

                            bZoneReset = true;
                        }
                    }
                }

                // Reservoirs are handled like tanks, but their upper elevation equals their lower
                // one, since no level range is applied.
                if (zone.Reservoirs != null && model.Reservoirs != null)
                {
                    foreach (PZADataPoint point in zone.Reservoirs)
                    {
                        Reservoir reservoir = model.Reservoirs.FirstOrDefault(
                            p => p.AssetId == point.AssetID);

                        if (reservoir != null)
                        {
                            float head = reservoir.GetOutputValue("Head");

                            if (bZoneReset)
                            {
                                if (zone.MinElv > reservoir.Elevation)
                                    zone.MinElv = reservoir.Elevation;

                                if (zone.MaxElv < reservoir.Elevation)
                                    zone.MaxElv = reservoir.Elevation;

                                if (zone.MinHead > head)
                                    zone.MinHead = head;

                                if (zone.MaxHead < head)
                                    zone.MaxHead = head;
                            }
                            else
                            {
                                zone.MinElv = reservoir.Elevation;
                                zone.MaxElv = reservoir.Elevation;
                                zone.MinHead = head;
                                zone.MaxHead = head;
                            }

                            // Same sign rule as tanks: the negated reservoir flow is added to
                            // Supply.
                            zone.Supply += -1 * reservoir.GetOutputValue("Flow");

                            point.LowerElevation = reservoir.Elevation;
                            point.UpElevation = reservoir.Elevation;
                            point.Head = head;

                            bZoneReset = true;
                        }
                    }
                }

                // Only link IDs found in the pipe dictionary add to Length. Pump and valve links
                // in the zone contribute nothing.
                if (zone.Links != null)
                {
                    foreach (string sID in zone.Links)
                    {
                        if (!pPipeDict.ContainsKey(sID))
                            continue;

                        Pipe pipe = pPipeDict[sID];
                        zone.Length += pipe.Length;
                    }
                }

                // Each outbound link's flow is looked up as a pipe first, then as a pump. A valve
                // is searched only when no pump matched. An ID matching none of them leaves fFlow
                // at 0, which adds nothing.
                if (zone.OutboundLinks != null)
                {
                    foreach (ZoneLink zLink in zone.OutboundLinks)
                    {
                        float fFlow = 0;

                        if (pPipeDict.ContainsKey(zLink.AssetId))
                        {
                            Pipe pipe = pPipeDict[zLink.AssetId];
                            fFlow = pipe.GetOutputValue("Flow");
                        }
                        else
                        {
                            Pump pump = null;

                            if (model.Pumps != null)
                            {
                                pump = model.Pumps.FirstOrDefault(p => p.AssetId == zLink.AssetId);

                                if (pump != null)
                                    fFlow = pump.GetOutputValue("Flow");
                            }

                            if (pump == null && model.Valves != null)
                            {
                                Valve valve = model.Valves.FirstOrDefault(p => p.AssetId == zLink.AssetId);

                                if (valve != null)
                                    fFlow = valve.GetOutputValue("Flow");
                            }
                        }

                        // On an outbound link, positive flow leaves the zone. Negative flow means
                        // water is entering, so its magnitude goes to Inflow. A flow of -4 adds 4
                        // to Inflow.
                        if (fFlow >= 0)
                            zone.Outflow += fFlow;
                        else
                            zone.Inflow += -1 * fFlow;
                    }
                }

                // Inbound links use the same lookup with the opposite sign rule. Positive flow
                // counts as Inflow, and negative flow is added as Outflow. A flow of -4 adds 4 to
                // Outflow.
                if (zone.InboundLinks != null)
                {
                    foreach (ZoneLink zLink in zone.InboundLinks)
                    {
                        float fFlow = 0;

                        if (pPipeDict.ContainsKey(zLink.AssetId))
                        {
                            Pipe pipe = pPipeDict[zLink.AssetId];
                            fFlow = pipe.GetOutputValue("Flow");
                        }
                        else
                        {
                            Pump pump = null;

                            if (model.Pumps != null)
                            {
                                pump = model.Pumps.FirstOrDefault(p => p.AssetId == zLink.AssetId);

                                if (pump != null)
                                    fFlow = pump.GetOutputValue("Flow");
                            }

                            if (pump == null && model.Valves != null)
                            {
                                Valve valve = model.Valves.FirstOrDefault(p => p.AssetId == zLink.AssetId);

                                if (valve != null)
                                    fFlow = valve.GetOutputValue("Flow");
                            }
                        }

                        if (fFlow >= 0)
                            zone.Inflow += fFlow;
                        else
                            zone.Outflow += -1 * fFlow;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Derives the feature-class schema from the public properties of ZoneInfo by reflection.
        /// Field names equal property names, which lets CreatePressureZoneMapAsync match row fields
        /// to properties by name. UID, properties for which IsFieldBrowsable returns false, and
        /// properties of any other type get no field.
        /// </summary>
        private static List<FieldDescription> GetPressureZoneFields()
        {
            List<FieldDescription> fields = new List<FieldDescription>();

            ZoneInfo obj = new ZoneInfo();
            PropertyInfo[] properties = obj.GetType().GetProperties();

            foreach (PropertyInfo property in properties)
            {
                if (property.Name == "UID")
                    continue;

                if (!property.IsFieldBrowsable())
                {
                    continue;
                }

                if (property.PropertyType == typeof(string))
                {
                    fields.Add(new FieldDescription(property.Name, FieldType.String));
                }
                else if ((property.PropertyType == typeof(long)) || (property.PropertyType == typeof(int)))
                {
                    fields.Add(new FieldDescription(property.Name, FieldType.Integer));
                }
                else if ((property.PropertyType == typeof(float)) || (property.PropertyType == typeof(double)))
                {
                    fields.Add(new FieldDescription(property.Name, FieldType.Double));
                }
                else if (property.PropertyType == typeof(bool))
                {
                    // A bool property is stored as a small integer field, since no boolean field
                    // type is used here.
                    fields.Add(new FieldDescription(property.Name, FieldType.SmallInteger));
                }
            }

            return fields;
        }

        /// <summary>
        /// Runs on the ArcGIS Pro worker thread via QueuedTask.Run, as geodatabase and schema
        /// operations require. An existing folder at the path is opened as a file geodatabase,
        /// otherwise a new one is created there. It then defines a polygon feature class named
        /// "PressureZone" in the given spatial reference, with fields from GetPressureZoneFields.
        /// Returns false only when no geodatabase could be obtained.
        /// </summary>
        private static async Task<bool> CreatePressureZoneGeodatabase(
            string sGeoDBPath, SpatialReference pSpatialRef)
        {
            return await QueuedTask.Run(() =>
            {
                Geodatabase geodatabase = null;

                if (Directory.Exists(sGeoDBPath))
                {
                    geodatabase = new Geodatabase(
                        new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath)));
                }
                else
                {
                    FileGeodatabaseConnectionPath connectionPath =
                        new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));

                    geodatabase = SchemaBuilder.CreateGeodatabase(connectionPath);
                }

                if (geodatabase != null)
                {
                    SchemaBuilder schemaBuilder = new SchemaBuilder(geodatabase);

                    // Create the new Feature Class
                    FeatureClassDescription featureClassDescription = new FeatureClassDescription(
                        "PressureZone", GetPressureZoneFields(),
                        new ShapeDescription(GeometryType.Polygon, pSpatialRef));

                    // Add the creation of the feature class to the schema builder
                    FeatureClassToken featureClassToken = schemaBuilder.Create(featureClassDescription);

                    // Execute the DDL
                    bool success = schemaBuilder.Build();

                    if (!success)
                    {
                        return true;
                    }

                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Each guard returns silently: no zones, no asset registry, no model, or any of the four
        /// lookup dictionaries missing. Errors raised after the guards are caught and shown as a
        /// message instead of propagating.
        /// </summary>
        public static async Task CreatePressureZoneMapAsync(PZAInfo pPZAInfo)
        {
            if (pPZAInfo.Zones == null || pPZAInfo.Zones.Count < 1)
                return;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;

            if (pAssetReginfo == null)
                return;

            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;

            if (pModelInfo == null)
                return;

            Dictionary<string, Pipe> pPipeDict = pModelInfo.GetPipeDictionary();

            if (pPipeDict == null)
                return;

            Dictionary<string, Pump> pPumpDict = pModelInfo.GetPumpDictionary();

            if (pPumpDict == null)
                return;

            Dictionary<string, Valve> pValveDict = pModelInfo.GetValveDictionary();

            if (pValveDict == null)
                return;

            Dictionary<string, Leafs.Node> pNodeDict = pModelInfo.GetNodeDictionary();

            if (pNodeDict == null)
                return;

            try
            {
                // The layer is looked up by its display name. An existing layer with that name is
                // reused as is, and the geodatabase is not touched.
                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer("Pressure Zones");

                if (pLayer == null)
                {
                    // The geodatabase path is the project key with ".gdb" appended. Without a
                    // project key, nothing is drawn.
                    string sPath = ProjectService.GetInstance().GetProjectKey();

                    if (string.IsNullOrEmpty(sPath))
                        return;

                    sPath += ".gdb";

                    // The new feature class takes the spatial reference of the active map view, so
                    // a map view must be active at this point.
                    if (!await PZAUtl.CreatePressureZoneGeodatabase(
                        sPath, MapView.Active.Map.SpatialReference))
                        return;

                    // The layer source path is the geodatabase path joined to the feature class
                    // name created in CreatePressureZoneGeodatabase.
                    pLayer = await LayerWrapper.CreateFeatureLayerAsync(
                        sPath + "\\PressureZone", "Pressure Zones");
                }

                if (pLayer == null)
                    return;

                await QueuedTask.Run(async () =>
                {
                    FeatureClass pFeatureClass = pLayer.GetFeatureClass();

                    if (pFeatureClass == null)
                        return;

                    // An empty QueryFilter matches every row. All existing zone polygons are
                    // deleted, so each run replaces the layer's contents completely.
                    pFeatureClass.DeleteRows(new QueryFilter());

                    // One cursor and one row buffer serve all zones. Each zone overwrites the
                    // Shape and every matching property field before its Insert call.
                    using (InsertCursor insertCursor = pFeatureClass.CreateInsertCursor())
                    using (RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer())
                    {
                        foreach (ZoneInfo pZone in pPZAInfo.Zones)
                        {
                            // Inactive zones, and zones with no link list, get no feature.
                            if (!pZone.Active)
                                continue;

                            Geometry pGeometry = null;
                            List<Geometry> pGeometryList = new List<Geometry>();

                            if (pZone.Links == null)
                                continue;
                            foreach (string sID in pZone.Links)
                            {
                                if (pPipeDict.ContainsKey(sID))
                                {
                                    Pipe pAsset = pPipeDict[sID];
                                    // Called for each link before its Points are read. Pipes,
                                    // pumps and valves are each converted to a polyline from those
                                    // points.
                                    GISTools.InsertNodePoints(pAsset, pModelInfo, pNodeDict);

                                    Polyline pLink = PolylineBuilderEx.CreatePolyline(
                                        GISTools.GetMapPoints(pAsset.Points));

                                    if (pLink != null)
                                        pGeometryList.Add(pLink);
                                }
                                else if (pPumpDict.ContainsKey(sID))
                                {
                                    Pump pAsset = pPumpDict[sID];
                                    GISTools.InsertNodePoints(pAsset, pModelInfo, pNodeDict);

                                    Polyline pLink = PolylineBuilderEx.CreatePolyline(
                                        GISTools.GetMapPoints(pAsset.Points));

                                    if (pLink != null)
                                        pGeometryList.Add(pLink);
                                }
                                else if (pValveDict.ContainsKey(sID))
                                {
                                    Valve pAsset = pValveDict[sID];
                                    GISTools.InsertNodePoints(pAsset, pModelInfo, pNodeDict);

                                    Polyline pLink = PolylineBuilderEx.CreatePolyline(
                                        GISTools.GetMapPoints(pAsset.Points));

                                    if (pLink != null)
                                        pGeometryList.Add(pLink);
                                }
                            }

                            // All link polylines of the zone are merged into one geometry. That
                            // geometry is then buffered by BufferDistance to turn the lines into a
                            // polygon. A zone whose links match none of the three dictionaries has
                            // no geometry and is skipped.
                            if (pGeometryList.Count > 0)
                            {
                                pGeometry = GeometryEngine.Instance.Union(pGeometryList.ToArray());
                                pGeometry = GeometryEngine.Instance.Buffer(pGeometry, pPZAInfo.BufferDistance);
                            }

                            if (pGeometry == null)
                            {
                                continue;
                            }

                            rowBuffer["Shape"] = pGeometry;

                            // Copies each zone property into the field of the same name, skipping
                            // UID and properties with no matching field.
                            foreach (PropertyInfo prop in pZone.GetType().GetProperties())
                            {
                                try
                                {
                                    if (prop.Name == "UID")
                                        continue;

                                    if (rowBuffer.FindField(prop.Name) < 0)
                                        continue;
                                    // Null is written explicitly. Because the row buffer is
                                    // shared, skipping the write would leave the previous zone's
                                    // value in that field.
                                    if (prop.GetValue(pZone) == null)
                                    {
                                        rowBuffer[prop.Name] = null;
                                    }
                                    else
                                    {
                                        // Any exception while setting one field is swallowed. That
                                        // field is left as it was, and the row is still inserted.
                                        rowBuffer[prop.Name] = prop.GetValue(pZone);
                                    }
                                }
                                catch
                                {
                                }
                            }

                            insertCursor.Insert(rowBuffer);
                            pGeometry = null;
                        }

                        // Flush commits the buffered inserts to the feature class before the
                        // renderer is applied.
                        insertCursor.Flush();
                    }

                    // Zones are coloured by unique values of the "Name" field. The layer is made
                    // visible with 30 percent transparency.
                    UniqueValueRendererDefinition uvr = new UniqueValueRendererDefinition
                    {
                        ValueFields = new List<string> { "Name" }
                    };

                    CIMRenderer cimRenderer = pLayer.CreateRenderer(uvr);

                    pLayer.SetRenderer(cimRenderer);
                    pLayer.SetVisibility(true);
                    pLayer.SetTransparency(30);
                });
            }
            catch (Exception e)
            {
                // Only the exception text is shown to the user. The method itself completes
                // without rethrowing.
                ServiceModule.ShowMsg(e.Message, MessageCategory.Error);
            }
        }
    }
}
