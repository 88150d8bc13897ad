/*
 * Holds the options and resulting zones of a zone analysis, and turns the zone list into lookups
 * and rows. PZAInfo's methods read only Zones. They flatten it into ID-to-zone-name dictionaries,
 * a zone-name-to-description dictionary, a first-match search, or one AssetZoneInfo row per zone
 * member. QueryExpressionInfo is one node of a query tree: either a condition or a group of child
 * nodes, built through its two factory methods. DigitalTwinQueryFieldHelper sorts field names into
 * output fields and summary fields, and maps summary fields to an index that depends on the
 * network kind and asset type. It also picks a display unit by reading named properties from any
 * record object through reflection.
 */
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace CyneTra.Core.Info
{
    public class PZAInfo
    {
        public bool ScopeSelection { get; set; } = false;
        public string ScopeSelectionID { get; set; }
        public string BoundarySelectionID { get; set; }
        public string ZonePrefix { get; set; } = "ZONE";
        public bool Reservoirs { get; set; } = false;
        public bool Tanks { get; set; } = false;
        public bool ClosedPipes { get; set; } = true;
        /// <summary>
        /// Ten flags, all false by default; any code indexing this array must stay within 0 to 9.
        /// </summary>
        public bool[] Valves { get; set; } = new bool[10];
        public bool ClosedTCVOnly { get; set; } = false;
        public bool Pumps { get; set; } 
        public bool ClosedInitStatus { get; set; } = true;
        public bool CheckValve { get; set; } = false;
        public bool ShowHeadRange { get; set; } = false;
        public bool ShowConnected { get; set; } = true;
        public bool LabelZone { get; set; } = true;        
        public bool LabelReservoir { get; set; } = true;
        public bool LabelTank { get; set; } = true;
        public double BufferDistance {get;set;} = 200;
        public int TimeStep { get; set; }
        public bool SaveDescription { get; set; } = false;
        /// <summary>When set, saving the zones also writes each asset's zone into the info tables.</summary>
        public bool InfoTableUpdate { get; set; } = false;
        /// <summary>
        /// May be null or empty, and every method below checks for that first, but they answer
        /// differently: the two ID dictionaries and the two row lists return null, the description
        /// dictionary returns an empty dictionary, and GetZoneName returns "".
        /// </summary>
        public List<ZoneInfo> Zones { get; set; }

        /// <summary>
        /// These are public fields rather than properties and start as null, so readers must check
        /// them before use.
        /// </summary>
        public GISExportSettings NodeGISExportSettings = null;
        public GISExportSettings LinkGISExportSettings = null;

        public PZAInfo()
        { 
        
        }

        /// <summary>
        /// Zones whose Nodes is null or empty are skipped. Because the indexer overwrites, a node
        /// listed in two zones maps to the later zone in list order. For example, N1 in Z1 and then
        /// in Z2 gives N1 → Z2. Zones with an empty name are not skipped here, so their nodes map
        /// to that empty or null name.
        /// </summary>
        public Dictionary<string, string> GetNodeZoneDictionary()
        {
            if (Zones==null||Zones.Count<1)
                return null;

            Dictionary<string, string> dicZone = new Dictionary<string, string>();
            foreach (var pZone in Zones)
            {
                if (pZone.Nodes == null || pZone.Nodes.Count < 1)
                    continue;

                foreach (var pID in pZone.Nodes)
                    dicZone[pID]=pZone.Name;
            }

            return dicZone;
        }

        /// <summary>
        /// Mirrors GetNodeZoneDictionary for Links: the same null return, the same skipping of
        /// empty zones, and the same rule that the last zone listing an ID wins.
        /// </summary>
        public Dictionary<string, string> GetLinkZoneDictionary()
        {
            if (Zones == null || Zones.Count < 1)
                return null;

            Dictionary<string, string> dicZone = new Dictionary<string, string>();
            foreach (var pZone in Zones)
            {
                if (pZone.Links == null || pZone.Links.Count < 1)
                    continue;

                foreach (var pID in pZone.Links)
                    dicZone[pID] = pZone.Name;
            }

            return dicZone;
        }

        /// <summary>
        /// Zones without a name are skipped because a name is the key. If two zones share a name,
        /// the later zone's Description replaces the earlier one, and a null Description is stored
        /// as null.
        /// </summary>
        public Dictionary<string, string> GetZoneDesciptDictionary()
        {
            Dictionary<string, string> dicZone = new Dictionary<string, string>();
            if (Zones != null)
            {
                foreach (var pZone in Zones)
                {
                    if (string.IsNullOrEmpty(pZone.Name))
                        continue;

                    dicZone[pZone.Name] = pZone.Description;
                }
            }

            return dicZone;
        }


        //find zone contains the nodeid
        public String GetZoneName(string sNodeID)
        { 
            // Scans the zones in list order and returns the first one whose Nodes contains the ID,
            // so a node in Z1 and Z2 yields Z1. GetNodeZoneDictionary would give Z2 for the same
            // node. When no zone holds the ID, the result is "" and not null.
            if (Zones==null||Zones.Count<1)
                return "";

            foreach (var pZone in Zones)
            {
                if (pZone.Nodes == null || pZone.Nodes.Count < 1)
                    continue;

                if (pZone.Nodes.Contains(sNodeID))
                    return pZone.Name;
            }

            return "";
        }


        /// <summary>
        /// Builds one row per zone-and-node pair, skipping zones with an empty name and blank IDs,
        /// which the dictionary methods do not skip. A node listed in two zones gives two rows. The
        /// result is null when there are no zones, but an empty list when zones exist and none has
        /// usable nodes.
        /// </summary>
        public List<AssetZoneInfo> GetNodeAssetZoneInfos()
        { 
            if(Zones==null||Zones.Count<1)
                return null;

            List<AssetZoneInfo> xInfos = new List<AssetZoneInfo>();
            foreach(ZoneInfo pZone in Zones)
            { 
                if (string.IsNullOrEmpty(pZone.Name))
                    continue;
                if (pZone.Nodes == null || pZone.Nodes.Count < 1)
                    continue;

                foreach (var id in pZone.Nodes)
                {
                    if(string.IsNullOrEmpty(id))
                        continue;

                   xInfos.Add(new AssetZoneInfo()
                   {
                        AssetID = id,
                        Zone=pZone.Name,
                   });
                }
            }

            return xInfos;
        }
        /// <summary>
        /// Same rules as GetNodeAssetZoneInfos, applied to each zone's Links.
        /// </summary>
        public List<AssetZoneInfo> GetLinkAssetZoneInfos()
        {
            if (Zones == null || Zones.Count < 1)
                return null;

            List<AssetZoneInfo> xInfos = new List<AssetZoneInfo>();
            foreach (ZoneInfo pZone in Zones)
            {
                if (string.IsNullOrEmpty(pZone.Name))
                    continue;
                if (pZone.Links == null || pZone.Links.Count < 1)
                    continue;

                foreach (var id in pZone.Links)
                {
                    if (string.IsNullOrEmpty(id))
                        continue;

                    xInfos.Add(new AssetZoneInfo()
                    {
                        AssetID =id,
                        Zone = pZone.Name,
                    });
                }
            }

            return xInfos;
        }
    }

    /// <summary>
    /// One asset-to-zone pair as produced by GetNodeAssetZoneInfos and GetLinkAssetZoneInfos.
    /// </summary>
    public class AssetZoneInfo
    { 
        public string AssetID { get; set; }
        public string Zone { get; set; }
    }

    //Query expression node. It could group node of condition node.
    public class QueryExpressionInfo
    {
            /// <summary>
            /// The type of the node: Condition or Group.
            /// </summary>
            public QueryExpressionType NodeType { get; set; } = QueryExpressionType.Condition;

            /// <summary>
            /// Logical operator used to relate this node to its siblings (for conditions) or different children (for groups).
            /// </summary>
            public QueryLogicalOperator LogicalOperator {  get; set; } = QueryLogicalOperator.And;

            // --- Only for Condition Nodes ---

            public System.Nullable<CyneTra.Core.Rehab.DataSourceType> DataSourceType { get; set; }

            /// <summary>
            /// These condition-only settings are nullable, so null here means not set rather than a
            /// default value.
            /// </summary>
            public System.Nullable<int> FieldType { get; set; }
            
            public System.Nullable<bool> ConditionTable { get; set; }
            
            public System.Nullable<DetailTableType> DetailTableType { get; set; }

            /// <summary>
            /// Name of the layer, dataframe or object the condition applies to.
            /// </summary>
            public string LayerName { get; set; }
            /// <summary>
            /// IDField for layers or tables
            /// </summary>
            public string IDField { get; set; }
            

            /// <summary>
            /// Name of the DataFrame Field the condition applies to.
            /// </summary>
            public string Field { get; set; }

            /// <summary>
            /// Comparison operator for the condition.
            /// </summary>
            public CompareFieldOperation Operation {  get; set; }


            /// <summary>
            /// Name of the DataFrame Field the condition applies to.
            /// </summary>
            public string CompareField { get; set; }

            /// <summary>
            /// Value to compare against (for '=', '<>', '<', '<=', '>', '>=').
            /// </summary>
            public object? CompareValue { get; set; }

            /// <summary>
            /// Value to compare against (for '=', '<>', '<', '<=', '>', '>=').
            /// </summary>
            public string? Value { get; set; }

            /// <summary>
            /// Type of right operand/value.
            /// </summary>
            public QueryRightOperandType RightOperandType { get; set; } = QueryRightOperandType.Value;


            /// <summary>
            /// Object type of value/Values.
            /// </summary>
            public QueryValueType ValueType { get; set; } = QueryValueType.Unknown;


            /// <summary>
            /// List of values to compare against (for 'IN' operator).
            /// </summary>
            public List<string>? Values {  get; set; }

            /// <summary>
            /// List of child nodes (for 'Group' nodes).
            /// </summary>
            public System.Collections.Generic.List<QueryExpressionInfo>? Children { get; set; }

            /// <summary>
            /// IsGroup and IsCondition are derived from NodeType and left out of Newtonsoft.Json
            /// output, so only NodeType is stored and the flags are recomputed after loading.
            /// </summary>
            [Newtonsoft.Json.JsonIgnore]
            public bool IsGroup => NodeType == QueryExpressionType.Group;
            [Newtonsoft.Json.JsonIgnore]
            public bool IsCondition => NodeType == QueryExpressionType.Condition;

            public QueryExpressionInfo() { }


            /// <summary>
            /// Sets only the field, operation, compare values and value type. LayerName, IDField,
            /// CompareField and the data-source settings stay null, RightOperandType stays Value,
            /// LogicalOperator stays And, and Children stays null.
            /// </summary>
            public static QueryExpressionInfo Condition(string sField,
                                           CompareFieldOperation nOperation, object? pCompareValue,
                                           string? sValue,
                                           List<string>? pValues,
                                           QueryValueType nValueType )
            {
                return new QueryExpressionInfo
                {
                    NodeType = QueryExpressionType.Condition,
                    Field = sField,
                    Operation = nOperation,
                    CompareValue = pCompareValue,    
                    Value = sValue,
                    Values = pValues,   
                    ValueType = nValueType,
                };
            }

            /// <summary>
            /// Drops null entries from the given children and copies the rest into a new list. A
            /// null argument gives an empty list, so a group made here never has null Children. The
            /// condition-only properties stay unset.
            /// </summary>
            public static QueryExpressionInfo Group(QueryLogicalOperator nLogicalOperator,
                                          IEnumerable<QueryExpressionInfo>? pChildren)
            {
                return new QueryExpressionInfo
                {
                    NodeType = QueryExpressionType.Group,
                    LogicalOperator = nLogicalOperator,
                    Children = pChildren?.Where(p => p != null).ToList() ?? new List<QueryExpressionInfo>()
                };
            }
    }

    public static class DigitalTwinQueryFieldHelper
    {
        /// <summary>
        /// Matches exact, case-sensitive names against a fixed set that includes both spaced and
        /// joined spellings, so "Lateral Inflow" and "LateralInflow" both count. Any other name,
        /// including null, falls to the discard and gives false.
        /// </summary>
        public static bool IsOutputField(string sField)
        {
            return sField switch
            {
                "Demand" or "Head" or "Pressure" or "Quality" or "Flow"
                    or "UnitHeadloss" or "Headloss" or "Velocity"
                    or "Depth" or "Volume" or "Capacity"
                    or "Lateral Inflow" or "Total Inflow"
                    or "LateralInflow" or "TotalInflow"
                    or "Flooding" or "Rainfall" or "SnowDepth" or "Evaporation"
                    or "Infiltration" or "Infil" or "Runoff"
                    or "GW Flow" or "GW Elv" or "Soil Moisture"
                    or "GroundWaterFlow" or "GroundWaterElv" or "SoilMoisture"
                    => true,
                _ => false
            };
        }

        /// <summary>
        /// True exactly when GetSummaryFieldIndex finds a mapping, that is, returns 0 or more.
        /// </summary>
        public static bool IsSummaryField(bool bIsWater, int nAssetType, string sField)
        {
            return GetSummaryFieldIndex(bIsWater, nAssetType, sField) >= 0;
        }

        /// <summary>
        /// Returns -1 for an unknown name. The same name can map differently by network: "MaxFlow"
        /// is 1 when bIsWater is true and 0 otherwise. In the water table, pressure fields depend
        /// on asset type. MinPressure gives 4 for a junction, tank or reservoir but 6 for other
        /// assets. So 4 also names MinUnitHeadloss, and an index is meaningful only together with
        /// its asset type.
        /// </summary>
        public static int GetSummaryFieldIndex(bool bIsWater, int nAssetType, string sField)
        {
            if (bIsWater)
            {
                return sField switch
                {
                    "MinFlow" => 0,
                    "MaxFlow" => 1,
                    "MinVelocity" => 2,
                    "MaxVelocity" => 3,
                    "MinUnitHeadloss" => 4,
                    "MaxUnitHeadloss" => 5,
                    "AvgUnitHeadloss" => 12,
                    "MinPressure" => (nAssetType == (int)Common.WaterAssetType.Junction || nAssetType == (int)Common.WaterAssetType.Tank || nAssetType == (int)Common.WaterAssetType.Reservoir) ? 4 : 6,
                    "MaxPressure" => (nAssetType == (int)Common.WaterAssetType.Junction || nAssetType == (int)Common.WaterAssetType.Tank || nAssetType == (int)Common.WaterAssetType.Reservoir) ? 5 : 7,
                    "AvgPressure" => (nAssetType == (int)Common.WaterAssetType.Junction || nAssetType == (int)Common.WaterAssetType.Tank || nAssetType == (int)Common.WaterAssetType.Reservoir) ? 10 : 13,
                    "MinDemand" => 0,
                    "MaxDemand" => 1,
                    "AvgDemand" => 8,
                    "MinHead" => 2,
                    "MaxHead" => 3,
                    "AvgHead" => 9,
                    "MinQuality" => CyneTra.Core.Utl.ModelUtl.IsNode(bIsWater, nAssetType) ? 6 : 8,
                    "MaxQuality" => CyneTra.Core.Utl.ModelUtl.IsNode(bIsWater, nAssetType) ? 7 : 9,
                    "AvgQuality" => CyneTra.Core.Utl.ModelUtl.IsNode(bIsWater, nAssetType) ? 11 : 14,
                    "AvgFlow" => 10,
                    "AvgVelocity" => 11,
                    _ => -1
                };
            }

            // For the non-water table, several names share an index; MaxFlow, AvgDepth and
            // TotalRainfall all give 0. MaxDepth gives 1 when ModelUtl.IsNode reports a node, and
            // 4 otherwise.
            return sField switch
            {
                "MaxFlow" => 0,
                "MaxVelocity" => 2,
                "MaxCapacity" => 3,
                "MaxDD" => 5,
                "RemainCapacity" => 6,
                "MaxHead" => 2,
                "AvgDepth" => 0,
                "MaxDepth" => CyneTra.Core.Utl.ModelUtl.IsNode(bIsWater, nAssetType) ? 1 : 4,
                "MaxLatInflow" => 4,
                "MaxTotalInflow" => 5,
                "MaxFlooding" => 11,
                "LatInflowVol" => 7,
                "TotalInflowVol" => 8,
                "BalanceErr" => 9,
                "FloodedHr" => 10,
                "SurchargedHr" => 15,
                "MaxHeightAboveCrown" => 16,
                "MinDepthBelowRim" => 17,
                "TotalFloodVol" => 13,
                "MaxPondDepth" => 14,
                "MaxRunoff" => 3,
                "TotalRainfall" => 0,
                "TotalEvap" => 1,
                "TotalInfil" => 2,
                _ => -1
            };
        }
        /// <summary>
        /// The record can be of any type, because its unit properties are read by name through
        /// reflection. A null record or blank field gives "". Only the demand and flow, head,
        /// pressure and velocity names listed here get a unit; every other name, such as Quality or
        /// UnitHeadloss, gives "".
        /// </summary>
        public static string GetUnit(
            object pRecord,
            string sField)
        {
            if (pRecord == null || string.IsNullOrWhiteSpace(sField))
                return "";

            switch (sField)
            {
                case "Demand":
                case "MinDemand":
                case "MaxDemand":
                case "AvgDemand":
                case "Flow":
                case "MinFlow":
                case "MaxFlow":
                case "AvgFlow":
                    return GetDemandUnit(pRecord);

                case "Head":
                case "MinHead":
                case "MaxHead":
                case "AvgHead":
                case "Headloss":
                    // Headloss is reported in the same length unit as head. The unit system is
                    // decided by IsUsWaterUnit.
                    return IsUsWaterUnit(pRecord) ? "ft" : "m";

                case "Pressure":
                case "MinPressure":
                case "MaxPressure":
                case "AvgPressure":
                    return GetPressureUnit(pRecord);

                case "Velocity":
                case "MinVelocity":
                case "MaxVelocity":
                case "AvgVelocity":
                    return IsUsWaterUnit(pRecord) ? "ft/s" : "m/s";

                default:
                    return "";
            }
        }

        /// <summary>
        /// Reflection is used here, so UnitInfos counts only when it is an array with at least one
        /// element. The first element's Unit text wins when it is not blank. Otherwise the method
        /// falls back to the FlowUnit property's text in lower case, or "" when that property is
        /// missing or null.
        /// </summary>
        private static string GetDemandUnit(object pRecord)
        {
            var oUnitInfos = pRecord.GetType().GetProperty("UnitInfos")?.GetValue(pRecord);
            if (oUnitInfos is Array pArray && pArray.Length > 0)
            {
                var oFirst = pArray.GetValue(0);
                string sUnit = oFirst?.GetType().GetProperty("Unit")?.GetValue(oFirst)?.ToString();
                if (!string.IsNullOrWhiteSpace(sUnit))
                    return sUnit;
            }

            return pRecord.GetType().GetProperty("FlowUnit")?.GetValue(pRecord)?.ToString()?.ToLowerInvariant() ?? "";
        }

        /// <summary>
        /// Returns the PUnit property's text unchanged, or "" when the record has no such property
        /// or its value is null.
        /// </summary>
        private static string GetPressureUnit(object pRecord)
        {
            return pRecord.GetType().GetProperty("PUnit")?.GetValue(pRecord)?.ToString() ?? "";
        }

        /// <summary>
        /// A missing or null FlowUnit counts as US units. Otherwise the value is converted to an
        /// integer and anything below 5 counts as US. For example, 2 gives "ft" and "ft/s", while 5
        /// gives "m" and "m/s".
        /// </summary>
        private static bool IsUsWaterUnit(object pRecord)
        {
            var oFlowUnit = pRecord.GetType().GetProperty("FlowUnit")?.GetValue(pRecord);
            if (oFlowUnit == null)
                return true;

            return Convert.ToInt32(oFlowUnit, System.Globalization.CultureInfo.InvariantCulture) < 5;
        }
    }
}
