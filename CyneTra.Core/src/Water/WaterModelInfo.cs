/*
 * Holds a whole water network model: node and link asset lists, patterns, curves, controls and the
 * option blocks for hydraulics, quality, time, energy, fire flow and related analyses, plus
 * lookups and edits over them. Asset IDs are the shared key. SetInfoTables attaches info records
 * to assets by AssetId, the search and type lookups scan the lists by it, and links name their end
 * nodes through FromNodeId and ToNodeId, which RemoveNodeReference and UpdateLinkFromToID rewrite.
 * Patterns and curves are read, stored and tested by ID through methods switched on AssetIDType,
 * and Clone and ReadObject go through Newtonsoft.Json.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using Newtonsoft.Json;
using CyneTra.Core.Common;
using Prism.Mvvm;

namespace CyneTra.Core.Water
{
    public partial class WaterModelInfo
    {
        /// <summary>
        /// Starts every asset list and option block as an empty instance, so a new model can be
        /// used without null checks. SystemSupply, SystemDemand, RuleBasedControls and
        /// SimulationStatus are not set here and stay null or default. Setters and JSON
        /// deserialization can still replace any member with null, which is why the methods below
        /// keep their own null guards.
        /// </summary>
        public WaterModelInfo()
        {
            Junctions = new List<Junction>();
            Tanks = new List<Tank>();
            Reservoirs = new List<Reservoir>();
            Pipes = new List<Pipe>();
            Pumps = new List<Pump>();
            Valves = new List<Valve>();
            Patterns = new List<Pattern>();
            Curves = new List<Curve>();
            Controls = new List<Control>();
            OptionHydraulic = new OptionHydraulic();
            OptionQuality = new OptionQuality();
            OptionReaction = new OptionReaction();
            OptionTime = new OptionTime();
            OptionEnergy = new OptionEnergy();
            OptionBreakConsequence = new OptionBreakConsequence();
            FireflowDemands = new List<FireflowDemand>();
            SimuFFDmds = new List<SimuFFDemand>();
            FireflowOption = new FireflowOption();
            OptionSystemCurve = new OptionSystemCurve();
            OptionFireflowCapacityCurve = new OptionFireflowCapacityCurve();
        }
        public List<Junction> Junctions { get; set; }
        public List<Tank> Tanks { get; set; }
        public List<Reservoir> Reservoirs { get; set; }
        public List<Pipe> Pipes { get; set; }
        public List<Valve> Valves { get; set; }
        public List<Pump> Pumps { get; set; }
        public List<Pattern> Patterns { get; set; }
        public List<Curve> Curves { get; set; }
        public List<Control> Controls { get; set; }
        /// <summary>
        /// A single string rather than a list, so rule-based controls are kept as one block of
        /// text.
        /// </summary>
        public String RuleBasedControls { get; set; }
        public List<TSPoint> SystemSupply { get; set; }
        public List<TSPoint> SystemDemand { get; set; }
        public OptionHydraulic OptionHydraulic { get; set; }
        public OptionQuality OptionQuality { get; set; }
        /// <summary>
        /// Gives the label for the quality result. When the quality type is Trace and a trace node
        /// ID is set, that node ID is the label; in every other case, including a null
        /// OptionQuality, it is the fixed text "Quality".
        /// </summary>
        public string GetQualityName()
        {
            if(this.OptionQuality!=null && this.OptionQuality.QualityType == QualType.Trace && !string.IsNullOrEmpty(this.OptionQuality.TraceNodeId))
            {//Tracer
                return this.OptionQuality.TraceNodeId;
            }
            else
            {
                return "Quality";
            }
        }
        public OptionReaction OptionReaction { get; set; }
        public OptionTime OptionTime { get; set; }
        public OptionEnergy OptionEnergy { get; set; }
        public OptionBreakConsequence OptionBreakConsequence { get; set; }
        public List<FireflowDemand> FireflowDemands { get; set; }
        public List<SimuFFDemand> SimuFFDmds { get; set; }
        public FireflowOption FireflowOption { get; set; } = new FireflowOption();
        public OptionSystemCurve OptionSystemCurve { get; set; }
        public OptionFireflowCapacityCurve OptionFireflowCapacityCurve { get; set; }
        public SimulationStatus SimulationStatus { get; set; }
        public bool IsWater { get; set; } = true;
        public int WKid { get; set; } = 0;
        public string MsxModel { get; set; } = "";
        public string SurgeModel { get; set; } = "";
        public string LiveModel { get; set;} = "";
        public double? OutageMinPressTime { get; set; }
        /// <summary>
        /// Gives each junction, tank, reservoir, pipe, pump and valve a reference to its
        /// ElementInfo record. Each type uses its own table index: 0 junction, 1 tank, 2 reservoir,
        /// 3 pump, 4 valve, 5 pipe, which matches the codes returned by GetAssetTypeByID. A missing
        /// record is created and stored in the table, so after the call the asset and the table
        /// share the same instance, and edits made through either side are seen by the other.
        /// </summary>
        public void SetInfoTables(InfoTables pInfoTables)
        {
            // A null table set is a no-op. A null or empty asset list, or a missing table, skips
            // only that asset type.
            if (pInfoTables == null) return;
            if (Junctions != null && Junctions.Count>0)
            {
                InfoTable pIT = pInfoTables.InfoTable(0);
                if (pIT != null && pIT.ElmInfos!=null)
                {
                    foreach(Junction pJunction in Junctions)
                    {
                        // Assets without an AssetId cannot be keyed into the dictionary, so they
                        // keep whatever ElmInfo they already had.
                        if (string.IsNullOrEmpty(pJunction.AssetId)) continue;
                        // Adds an empty record before the read on the next line, so the indexer
                        // never meets a missing key and every keyed asset ends up with a non-null
                        // ElmInfo.
                        if (!pIT.ElmInfos.ContainsKey(pJunction.AssetId)) pIT.ElmInfos[pJunction.AssetId] = new ElementInfo();
                        pJunction.ElmInfo = pIT.ElmInfos[pJunction.AssetId];
                    }
                }
            }

            if (Tanks != null && Tanks.Count>0)
            {
                InfoTable pIT = pInfoTables.InfoTable(1);
                if (pIT != null && pIT.ElmInfos != null)
                {
                    foreach (Tank pElement in Tanks)
                    {
                        if (string.IsNullOrEmpty(pElement.AssetId)) continue;
                        if (!pIT.ElmInfos.ContainsKey(pElement.AssetId)) pIT.ElmInfos[pElement.AssetId] = new ElementInfo();
                        pElement.ElmInfo = pIT.ElmInfos[pElement.AssetId];
                    }
                }
            }

            if (Reservoirs != null && Reservoirs.Count>0)
            {
                InfoTable pIT = pInfoTables.InfoTable(2);
                if (pIT != null && pIT.ElmInfos != null)
                {
                    foreach (Reservoir pElement in Reservoirs)
                    {
                        if (string.IsNullOrEmpty(pElement.AssetId)) continue;
                        if (!pIT.ElmInfos.ContainsKey(pElement.AssetId)) pIT.ElmInfos[pElement.AssetId] = new ElementInfo();
                        pElement.ElmInfo = pIT.ElmInfos[pElement.AssetId];
                    }
                }
            }

            if (Pipes != null && Pipes.Count>0)
            {
                InfoTable pIT = pInfoTables.InfoTable(5);
                if (pIT != null && pIT.ElmInfos != null)
                {
                    foreach (Pipe pPipe in Pipes)
                    {
                        if (string.IsNullOrEmpty(pPipe.AssetId)) continue;
                        if (!pIT.ElmInfos.ContainsKey(pPipe.AssetId)) pIT.ElmInfos[pPipe.AssetId] = new ElementInfo();
                        pPipe.ElmInfo = pIT.ElmInfos[pPipe.AssetId];
                    }
                }
            }

            if (Pumps != null && Pumps.Count>0)
            {
                InfoTable pIT = pInfoTables.InfoTable(3);
                if (pIT != null && pIT.ElmInfos != null)
                {
                    foreach (Pump pElement in Pumps)
                    {
                        if (string.IsNullOrEmpty(pElement.AssetId)) continue;
                        if (!pIT.ElmInfos.ContainsKey(pElement.AssetId)) pIT.ElmInfos[pElement.AssetId] = new ElementInfo();
                        pElement.ElmInfo = pIT.ElmInfos[pElement.AssetId];
                    }
                }
            }

            if (Valves != null && Valves.Count>0)
            {
                InfoTable pIT = pInfoTables.InfoTable(4);
                if (pIT != null && pIT.ElmInfos != null)
                {
                    foreach (Valve pElement in Valves)
                    {
                        if (string.IsNullOrEmpty(pElement.AssetId)) continue;
                        if (!pIT.ElmInfos.ContainsKey(pElement.AssetId)) pIT.ElmInfos[pElement.AssetId] = new ElementInfo();
                        pElement.ElmInfo = pIT.ElmInfos[pElement.AssetId];
                    }
                }
            }
        }
        /// <summary>
        /// Counts only assets whose Active flag is set, so inactive elements do not show up in
        /// totals. A null list, or a type not handled here, gives 0.
        /// </summary>
        public int AssetCount(WaterAssetType nType)
        {
            if (nType == WaterAssetType.Junction)
            {
                if (Junctions != null) return Junctions.Count(p => p.Active);
            }
            else if (nType == WaterAssetType.Tank)
            {
                if (Tanks != null) return Tanks.Count(p => p.Active);
            }
            else if (nType == WaterAssetType.Reservoir)
            {
                if (Reservoirs != null) return Reservoirs.Count(p => p.Active);
            }
            else if (nType == WaterAssetType.Pump)
            {
                if (Pumps != null) return Pumps.Count(p => p.Active);
            }
            else if (nType == WaterAssetType.Valve)
            {
                if (Valves != null) return Valves.Count(p => p.Active);
            }
            else if (nType == WaterAssetType.Pipe)
            {
                if (Pipes != null) return Pipes.Count(p => p.Active);
            }
            return 0;
        }
        /// <summary>
        /// Finds a pattern or curve by exact, case-sensitive ID and returns the first match as
        /// object. It gives null when nothing matches, when the list is null, or for any other
        /// asset ID type.
        /// </summary>
        public object GetObjectByID(AssetIDType nType , string sID)
        {
            object pObj = null;
            switch (nType)
            {
                case AssetIDType.Pattern:
                    if (Patterns != null) pObj = Patterns.FirstOrDefault(p => p.ID == sID);
                    break;
                case AssetIDType.Curve:
                    if (Curves != null) pObj = Curves.FirstOrDefault(p => p.ID == sID);
                    break;
            }
            return pObj;
        }
        /// <summary>
        /// Lists the active pipes that share an end node with the given pipe. nDirection 1 checks
        /// only the pipe's ToNodeId, -1 only its FromNodeId, and 0 checks both, adding the ToNodeId
        /// matches first. Any other value returns an empty list. Null means the pipe list is null,
        /// the ID is not found, or the pipe is inactive. Only Pipes are searched, so a pump or
        /// valve at the shared node is not returned.
        /// </summary>
        public List<string> GetConnectedPipes(string sPipeID , int nDirection)
        {
            if (Pipes == null) return null;
            Pipe pF = Pipes.FirstOrDefault(p => p.AssetId == sPipeID);
            if (pF == null) return null;
            if (!pF.Active) return null;
            List<string> pAssetIDList = new List<string>();
            if (nDirection == 0 || nDirection == 1)
            {
                string sNodeID = pF.ToNodeId;
                if (!string.IsNullOrEmpty(sNodeID))
                {
                    // A neighbour counts whichever end touches the node. For example, if pipe P1
                    // runs A→B and P2 runs C→B, then direction 1 on P1 returns P2 even though both
                    // flow into B. The start pipe itself is left out.
                    List<string> pAssetList = Pipes.Where(p => p.Active && p.AssetId != sPipeID && (p.FromNodeId == sNodeID || p.ToNodeId == sNodeID)).Select(p => p.AssetId).ToList();
                    if (pAssetList != null && pAssetList.Count > 0) pAssetIDList.AddRange(pAssetList);
                }

            }
            if (nDirection == 0 || nDirection == -1)
            {
                string sNodeID = pF.FromNodeId;
                if (!string.IsNullOrEmpty(sNodeID))
                {
                    // Same test as the downstream branch, run against the start pipe's FromNodeId.
                    List<string> pAssetList = Pipes.Where(p => p.Active && p.AssetId != sPipeID && (p.FromNodeId == sNodeID || p.ToNodeId == sNodeID)).Select(p => p.AssetId).ToList();
                    if (pAssetList != null && pAssetList.Count > 0) pAssetIDList.AddRange(pAssetList);
                }
            }

            return pAssetIDList;
        }
        /// <summary>
        /// Adds a pattern or curve, or replaces the entry that has the same ID in place, so its
        /// list position does not change. It returns false only for a null object or one whose type
        /// does not match nType. An object with an empty ID, or an nType other than Pattern or
        /// Curve, leaves the lists unchanged and still returns true.
        /// </summary>
        public bool SetObject(AssetIDType nType, object obj)
        {
            if (obj == null) return false;
            string sID = "";
            switch (nType)
            {
                case AssetIDType.Pattern:
                    if (!(obj is Pattern)) return false;
                    sID = ((Pattern)obj).ID;
                    if (!string.IsNullOrEmpty(sID))
                    {
                        // Recreates the list when it is null, for example after deserialization,
                        // so the first stored pattern has somewhere to go.
                        if (Patterns == null) Patterns = new List<Pattern>();
                        Pattern pF = Patterns.FirstOrDefault(p => p.ID == sID);
                        // Replacing by index keeps the pattern's place in the list, and with it
                        // any order-based output.
                        if (pF != null)
                            Patterns[Patterns.IndexOf(pF)] = obj as Pattern;
                        else
                            Patterns.Add(obj as Pattern);
                    }
                    break;
                case AssetIDType.Curve:
                    if (!(obj is Curve)) return false;
                    sID = ((Curve)obj).ID;
                    if (!string.IsNullOrEmpty(sID))
                    {
                        if (Curves == null) Curves = new List<Curve>();
                        Curve pF = Curves.FirstOrDefault(p => p.ID == sID);
                        if (pF != null)
                            Curves[Curves.IndexOf(pF)] = obj as Curve;
                        else
                            Curves.Add(obj as Curve);
                    }
                    break;
            }
            return true;
        }
        /// <summary>
        /// Exact, case-sensitive ID test for patterns or curves. It gives false for a null list or
        /// any other nType.
        /// </summary>
        public bool IDExists(AssetIDType nType, string sID)
        {
            bool bRet = false;
            switch (nType)
            {
                case AssetIDType.Pattern:
                    if (Patterns != null) bRet = Patterns.Any(p => p.ID == sID);
                    break;
                case AssetIDType.Curve:
                    if (Curves != null) bRet = Curves.Any(p => p.ID == sID);
                    break;
            }
            return bRet;
        }
        /// <summary>
        /// Deserializes a Pattern or Curve from JSON text. Any parse or conversion exception is
        /// caught, so bad input comes back as null, the same result as an unsupported nType.
        /// </summary>
        public static object ReadObject(AssetIDType nType, string sJson)
        {
            object pObj = null;
            try
            {
                switch (nType)
                {
                    case AssetIDType.Pattern:
                        pObj = JsonConvert.DeserializeObject<Pattern>(sJson);
                        break;
                    case AssetIDType.Curve:
                        pObj = JsonConvert.DeserializeObject<Curve>(sJson);
                        break;
                }
            }
            catch (Exception)
            {

            }
            return pObj;
        }
        /// <summary>
        /// Calls ConvertDemand on each junction in list order. The catch covers the whole loop, so
        /// an exception from one junction silently stops the pass, and the junctions after it are
        /// not converted.
        /// </summary>
        public void ConvertDemand()
        {
            try
            {
                if (Junctions == null || Junctions.Count < 1) return;
                foreach(Junction pJ in Junctions)
                {
                    pJ.ConvertDemand();
                }
            }
            catch { }
        }
        /// <summary>
        /// Falls back to GPM when there is no hydraulic option block. The PressureUnit getter below
        /// works the same way with psi.
        /// </summary>
        public FlowUnit GetFlowUnit()
        {
            FlowUnit nRet = FlowUnit.GPM;
            if (OptionHydraulic == null) return nRet;
            nRet = OptionHydraulic.FlowUnit;
            return nRet;
        }
        public PressureUnit GetPressureUnit()
        {
            PressureUnit nRet = PressureUnit.psi;
            if (OptionHydraulic == null) return nRet;
            nRet = OptionHydraulic.PressureUnit;
            return nRet;
        }
        public bool IsUSUnit()
        {
            FlowUnit nUnit = GetFlowUnit();
            // Compares the enum's underlying integer with 4, so the answer depends on the
            // declaration order of FlowUnit members. Reordering that enum changes which units
            // count as US units.
            return ((int)nUnit <= 4);
        }
        /// <summary>
        /// Returns the pattern factor that applies at simulation time nTime in seconds. The default
        /// multiplier is used only when the pattern ID is empty, the pattern is not found, or the
        /// pattern has no values.
        /// </summary>
        public float GetDemandMultiplier(string sPatternID, int nTime, float rDefaultMuiplier = 1f)
        {
            float rRet = rDefaultMuiplier;
            if (string.IsNullOrEmpty(sPatternID)) return rRet;
            if (Patterns == null) return rRet;
            Pattern pPattern = Patterns.FirstOrDefault(p => p.ID == sPatternID);
            if (pPattern == null) return rRet;
            if (pPattern.Values.Count() < 1) return rRet;
            // Seeds the result with the first value. A time past the last pattern step keeps this
            // first value, not the default and not the last value.
            rRet = pPattern.Values[0];
            //get pattern step
            int nStep = 3600;//1 hour
            if (OptionTime != null)
            {
                // Converts the PatternStep setting to seconds. A non-positive result falls back to
                // one hour on the next line, which also prevents division by zero.
                nStep = ModelUtl.GetSeconds(OptionTime.PatternStep);
            }
            if (nStep <= 0) nStep = 3600;

            // Integer division picks the step. For example, with a 3600-second step and nTime
            // 7200, nPos is 2 and Values[2] is used. With values {1.0, 0.8} and nTime 9000, nPos
            // is 2, which is out of range, so 1.0 is returned.
            int nPos = nTime / nStep;
            if (nPos < pPattern.Values.Count()) rRet = pPattern.Values[nPos];
            return rRet;
        }

        /// <summary>
        /// Makes a deep copy through a JSON round trip, so only what Newtonsoft serializes reaches
        /// the copy. Any failure returns null rather than throwing.
        /// </summary>
        public WaterModelInfo Clone()
        {
            try
            {
                return JsonConvert.DeserializeObject<WaterModelInfo>(JsonConvert.SerializeObject(this));
            }
            catch { return null; }
        }
        /// <summary>
        /// -1 not found
        /// 0 Junction
        /// 1 Tank
        /// 2 Reservoir
        /// </summary>
        /// <param name="sID"></param>
        /// <returns></returns>
        public int GetNodeAssetTypeByID(string sID)
        {
            // Checks tanks first, then reservoirs, then junctions, and returns the first list that
            // holds the ID. An ID that exists as both a tank and a junction therefore reports 1.
            if (string.IsNullOrEmpty(sID)) return -1;
            if (Tanks != null && Tanks.Count > 0)
            {
                if (Tanks.Any(p => p.AssetId == sID)) return 1;
            }

            if (Reservoirs != null && Reservoirs.Count > 0)
            {
                if (Reservoirs.Any(p => p.AssetId == sID)) return 2;
            }

            if (Junctions != null && Junctions.Count > 0)
            {
                if (Junctions.Any(p => p.AssetId == sID)) return 0;
            }
            return -1;
        }
        /// <summary>
        /// -1 not found
        /// 1 Tank
        /// 2 Reservoir
        /// 3 Pump
        /// 4 Valve
        /// 0 Junction
        /// 5 pipe
        /// </summary>
        /// <param name="sID"></param>
        /// <returns></returns>
        public int GetAssetTypeByID(string sID)
        {
            // Same first-match order as GetNodeAssetTypeByID, with pumps and valves checked before
            // junctions and pipes checked last. For example, an ID used by both a valve and a pipe
            // gives 4.
            if (string.IsNullOrEmpty(sID)) return -1;
            if (Tanks != null && Tanks.Count > 0)
            {
                if (Tanks.Any(p => p.AssetId == sID)) return 1;
            }

            if (Reservoirs != null && Reservoirs.Count > 0)
            {
                if (Reservoirs.Any(p => p.AssetId == sID)) return 2;
            }

            if (Pumps != null && Pumps.Count > 0)
            {
                if (Pumps.Any(p => p.AssetId == sID)) return 3;
            }

            if (Valves != null && Valves.Count > 0)
            {
                if (Valves.Any(p => p.AssetId == sID)) return 4;
            }

            if (Junctions != null && Junctions.Count > 0)
            {
                if (Junctions.Any(p => p.AssetId == sID)) return 0;
            }

            if (Pipes != null && Pipes.Count > 0)
            {
                if (Pipes.Any(p => p.AssetId == sID)) return 5;
            }

            return -1;
        }

        /// <summary>
        /// Finds assets whose AssetId equals sID, or matches it as a pattern when sID contains '%'.
        /// Each hit records its ID, type name and description. Results come in a fixed order:
        /// tanks, reservoirs, pumps, valves, junctions, then pipes, each in list order. An empty
        /// sID gives null, and no match gives an empty list.
        /// </summary>
        public List<IDDescription> SearchID(string sID)
        {
            if (string.IsNullOrEmpty(sID)) return null;
            // Without '%', matching is exact and case-sensitive, so at most one entry per asset
            // list is expected when IDs are unique.
            bool bWildCard = sID.IndexOf("%") >= 0;
            List<IDDescription> pRetList = new List<IDDescription>();
            if (Tanks != null && Tanks.Count > 0)
            {
                foreach (Tank pAseet in Tanks)
                {
                    string sAssetID = pAseet.AssetId;
                    // Assets without an ID can never match and are skipped.
                    if (string.IsNullOrEmpty(sAssetID)) continue;
                    bool bFound = false;
                    if (bWildCard)
                        bFound = StringHandling.IsPatternMatch(sAssetID, sID);
                    else
                        bFound = sAssetID == sID;
                    if (bFound) pRetList.Add(new IDDescription(sAssetID, "Tank", pAseet.Description));
                }
            }

            if (Reservoirs != null && Reservoirs.Count > 0)
            {
                foreach (Reservoir pAsset in Reservoirs)
                {
                    string sAssetID = pAsset.AssetId;
                    if (string.IsNullOrEmpty(sAssetID)) continue;
                    bool bFound = false;
                    if (bWildCard)
                        bFound = StringHandling.IsPatternMatch(sAssetID, sID);
                    else
                        bFound = sAssetID == sID;
                    if (bFound) pRetList.Add(new IDDescription(sAssetID, "Reservoir", pAsset.Description));
                }
            }

            if (Pumps != null && Pumps.Count > 0)
            {
                foreach (Pump pAsset in Pumps)
                {
                    string sAssetID = pAsset.AssetId;
                    if (string.IsNullOrEmpty(sAssetID)) continue;
                    bool bFound = false;
                    if (bWildCard)
                        bFound = StringHandling.IsPatternMatch(sAssetID, sID);
                    else
                        bFound = sAssetID == sID;
                    if (bFound) pRetList.Add(new IDDescription(sAssetID, "Pump", pAsset.Description));
                }
            }

            if (Valves != null && Valves.Count > 0)
            {
                foreach (Valve pElement in Valves)
                {
                    string sAssetID = pElement.AssetId;
                    if (string.IsNullOrEmpty(sAssetID)) continue;
                    bool bFound = false;
                    if (bWildCard)
                        bFound = StringHandling.IsPatternMatch(sAssetID, sID);
                    else
                        bFound = sAssetID == sID;
                    if (bFound) pRetList.Add(new IDDescription(sAssetID, "Valve", pElement.Description));
                }
            }

            if (Junctions != null && Junctions.Count > 0)
            {
                foreach (Junction pAsset in Junctions)
                {
                    string sAssetID = pAsset.AssetId;
                    if (string.IsNullOrEmpty(sAssetID)) continue;
                    bool bFound = false;
                    if (bWildCard)
                        bFound = StringHandling.IsPatternMatch(sAssetID, sID);
                    else
                        bFound = sAssetID == sID;
                    if (bFound) pRetList.Add(new IDDescription(sAssetID, "Junction", pAsset.Description));
                }
            }

            if (Pipes != null && Pipes.Count > 0)
            {
                foreach (Pipe pAsset in Pipes)
                {
                    string sAssetID = pAsset.AssetId;
                    if (string.IsNullOrEmpty(sAssetID)) continue;
                    bool bFound = false;
                    if (bWildCard)
                        bFound = StringHandling.IsPatternMatch(sAssetID, sID);
                    else
                        bFound = sAssetID == sID;
                    if (bFound) pRetList.Add(new IDDescription(sAssetID, "Pipe", pAsset.Description));
                }
            }

            return pRetList;
        }


        /// <summary>
        /// Clears the FromNodeId and ToNodeId of every pipe, pump and valve that points to a node
        /// in pNodeIDSet, using an empty string rather than null. This leaves the links in place
        /// with open ends once those nodes are gone. pNodeIDSet must be non-null whenever any link
        /// list has entries. The method always returns true.
        /// </summary>
        public bool RemoveNodeReference(HashSet<string> pNodeIDSet)
        {
            if (Pipes != null)
            {
                foreach (Pipe pF in Pipes)
                {
                    if (!string.IsNullOrEmpty(pF.FromNodeId))
                    {
                        if (pNodeIDSet.Contains(pF.FromNodeId))
                        {
                            pF.FromNodeId = "";
                        }
                    }
                    if (!string.IsNullOrEmpty(pF.ToNodeId))
                    {
                        if (pNodeIDSet.Contains(pF.ToNodeId))
                        {
                            pF.ToNodeId = "";
                        }
                    }
                }
            }

            if (Pumps != null)
            {
                foreach (Pump pF in Pumps)
                {
                    if (!string.IsNullOrEmpty(pF.FromNodeId))
                    {
                        if (pNodeIDSet.Contains(pF.FromNodeId))
                        {
                            pF.FromNodeId = "";
                        }
                    }
                    if (!string.IsNullOrEmpty(pF.ToNodeId))
                    {
                        if (pNodeIDSet.Contains(pF.ToNodeId))
                        {
                            pF.ToNodeId = "";
                        }
                    }
                }
            }

            if (Valves != null)
            {
                foreach (Valve pF in Valves)
                {
                    if (!string.IsNullOrEmpty(pF.FromNodeId))
                    {
                        if (pNodeIDSet.Contains(pF.FromNodeId))
                        {
                            pF.FromNodeId = "";
                        }
                    }
                    if (!string.IsNullOrEmpty(pF.ToNodeId))
                    {
                        if (pNodeIDSet.Contains(pF.ToNodeId))
                        {
                            pF.ToNodeId = "";
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Reconnects the listed links to node sNodeID. Each AssetInfo gives a link ID and which
        /// end to attach. It returns false when the input has no usable entry; otherwise it returns
        /// true, even if none of the IDs exist among the pipes, pumps or valves.
        /// </summary>
        public bool UpdateLinkFromToID(string sNodeID, List<AssetInfo> pLinkAssetList)
        {
            if (pLinkAssetList == null || pLinkAssetList.Count < 1) return false;
            Dictionary<string, NodePosition> pLinkEndDict = new Dictionary<string, NodePosition>();

            foreach (AssetInfo pAI in pLinkAssetList)
            {
                // Entries without an ID, or with a NodePosition whose integer value is negative,
                // are left out.
                if (string.IsNullOrEmpty(pAI.AssetID) || (int)pAI.NodePosition <= -1) continue;
                // The indexer overwrites, so if the same link appears twice, the last entry's end
                // wins.
                pLinkEndDict[pAI.AssetID] = pAI.NodePosition;
            }
            if (pLinkEndDict.Count < 1) return false;
            if (Pipes != null)
            {
                foreach (Pipe pP in Pipes)
                {
                    if (!pLinkEndDict.ContainsKey(pP.AssetId)) continue;
                    // Every position other than From, not only To, sets the ToNodeId. Pumps and
                    // valves below follow the same rule.
                    if (pLinkEndDict[pP.AssetId] == NodePosition.From)
                        pP.FromNodeId = sNodeID;
                    else
                        pP.ToNodeId = sNodeID;
                }
            }
            if (Pumps != null)
            {
                foreach (Pump pP in Pumps)
                {
                    if (!pLinkEndDict.ContainsKey(pP.AssetId)) continue;
                    if (pLinkEndDict[pP.AssetId] == NodePosition.From)
                        pP.FromNodeId = sNodeID;
                    else
                        pP.ToNodeId = sNodeID;
                }
            }
            if (Valves != null)
            {
                foreach (Valve pP in Valves)
                {
                    if (!pLinkEndDict.ContainsKey(pP.AssetId)) continue;
                    if (pLinkEndDict[pP.AssetId] == NodePosition.From)
                        pP.FromNodeId = sNodeID;
                    else
                        pP.ToNodeId = sNodeID;
                }
            }
            return true;
        }
    }
}
