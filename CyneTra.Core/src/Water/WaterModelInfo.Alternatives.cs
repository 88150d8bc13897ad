/*
 * Saves and restores parts of a water network model as JSON files. It also supplies lookups, unit
 * labels and checks built on the same asset lists. Saving picks one asset collection, option group
 * or text block by alternative type, optionally narrows it to a set of asset ids, serializes it
 * with Newtonsoft.Json and writes it to a file. Reading parses such a file and replaces the
 * matching collection, except that demand files are merged into the existing junctions by asset id
 * through the demand list helpers. The whole model can also be saved and loaded as a single file.
 * Static helpers build display titles and unit labels for result parameters from flow, pressure
 * and quality settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.Json;
using System.Diagnostics;
using Newtonsoft.Json;
using System.Windows.Forms;

namespace CyneTra.Core.Water
{
    public partial class WaterModelInfo
    {
        /// <summary>
        /// Builds one Demand per junction, in list order, from the model's own junctions. It
        /// returns null rather than an empty list when there are no junctions, so a caller that
        /// serializes the result gets JSON null.
        /// </summary>
        public List<Demand> GetDemandList()
        {
            if (Junctions == null || Junctions.Count < 1)
                return null;
            else
            {
                List<Demand> list = new List<Demand>();
                foreach (Junction junction in Junctions)
                {
                    list.Add(new Demand(junction));
                }

                return list;
            }
        }

        /// <summary>
        /// Works like the parameterless version, but for a subset the caller supplies; null or
        /// empty input returns null. The filtered demand save passes a joined subset here, so a
        /// filter that matches nothing yields null.
        /// </summary>
        public List<Demand> GetDemandList(List<Junction> pJunctionList)
        {
            if (pJunctionList == null || pJunctionList.Count < 1)
                return null;
            else
            {
                List<Demand> list = new List<Demand>();
                foreach (Junction junction in pJunctionList)
                {
                    list.Add(new Demand(junction));
                }

                return list;
            }
        }

        /// <summary>
        /// Merges demand records back into the existing junctions by AssetId. Junctions with no
        /// matching record keep their values, and records with no matching junction are dropped.
        /// Nothing happens when either list is null or empty.
        /// </summary>
        public void ReadDemands(List<Demand> pDemandList)
        {
            if (pDemandList == null || pDemandList.Count < 1)
                return;

            if (Junctions == null || Junctions.Count < 1)
                return;

            // ToDictionary throws if two junctions share an AssetId or a junction has a null
            // AssetId. The exception is not caught here, so the catch in ReadAlternative turns it
            // into a false result.
            Dictionary<string, Junction> map = Junctions.ToDictionary(junction => junction.AssetId);
            foreach (Demand demand in pDemandList)
            {
                // The conversion runs before the lookup, so records that match no junction are
                // still converted in place.
                demand.ConvertDemand();

                // When several records carry the same AssetId, each is applied in turn and the
                // last one in the list wins.
                if (!map.ContainsKey(demand.AssetId)) continue;
                // Copies the base demand name plus ten demand/pattern pairs; other junction fields
                // are left as they were.
                map[demand.AssetId].BaseDemandName = demand.BaseDemandName;
                map[demand.AssetId].Demand1 = demand.Demand1;
                map[demand.AssetId].Pattern1 = demand.Pattern1;
                map[demand.AssetId].Demand2 = demand.Demand2;
                map[demand.AssetId].Pattern2 = demand.Pattern2;
                map[demand.AssetId].Demand3 = demand.Demand3;
                map[demand.AssetId].Pattern3 = demand.Pattern3;
                map[demand.AssetId].Demand4 = demand.Demand4;
                map[demand.AssetId].Pattern4 = demand.Pattern4;
                map[demand.AssetId].Demand5 = demand.Demand5;
                map[demand.AssetId].Pattern5 = demand.Pattern5;
                map[demand.AssetId].Demand6 = demand.Demand6;
                map[demand.AssetId].Pattern6 = demand.Pattern6;
                map[demand.AssetId].Demand7 = demand.Demand7;
                map[demand.AssetId].Pattern7 = demand.Pattern7;
                map[demand.AssetId].Demand8 = demand.Demand8;
                map[demand.AssetId].Pattern8 = demand.Pattern8;
                map[demand.AssetId].Demand9 = demand.Demand9;
                map[demand.AssetId].Pattern9 = demand.Pattern9;
                map[demand.AssetId].Demand10 = demand.Demand10;
                map[demand.AssetId].Pattern10 = demand.Pattern10;
            }
        }

        /// <summary>
        /// Writes only the assets whose AssetId appears in pSelectionFilter, for the six asset
        /// types and for demands. It returns false only when an exception is raised, for example on
        /// an unwritable path; every other path writes the file and returns true.
        /// </summary>
        public bool SaveAlternative(CyneTra.Core.Info.WaterAlternativeType nType, List<string> pSelectionFilter, string sFile)
        {
            try
            {
                // An empty file is still written when the filter is null or empty or the source
                // list is null or empty, because the break inside the if leaves the whole switch.
                // The same happens for any type without a case here, such as Pattern, Curve,
                // Control, Rule or Run.
                string json = "";
                switch (nType)
                {
                    case CyneTra.Core.Info.WaterAlternativeType.Junction:
                        {
                            if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                            {
                                var assetList = Junctions;
                                if (assetList == null || assetList.Count < 1)
                                    break;

                                // The join keeps the asset list's order and repeats an asset once
                                // for each matching filter entry. With junctions J1, J2 and J3 and
                                // the filter [J3, J1], the output is [J1, J3]. The filter [J1, J1]
                                // gives J1 twice, and ids not in the model are ignored.
                                assetList = (from up in assetList
                                             join id in pSelectionFilter on up.AssetId equals id
                                             select up).ToList();

                                // Formatting.None writes compact single-line JSON, which
                                // ReadAlternative reads back into the same list type.
                                json = JsonConvert.SerializeObject(assetList, Newtonsoft.Json.Formatting.None);
                            }
                        }
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Tank:
                        {
                            if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                            {
                                var assetList = Tanks;
                                if (assetList == null || assetList.Count < 1)
                                    break;

                                assetList = (from up in assetList
                                             join id in pSelectionFilter on up.AssetId equals id
                                             select up).ToList();

                                json = JsonConvert.SerializeObject(assetList, Newtonsoft.Json.Formatting.None);
                            }
                        }
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Reservoir:
                        {
                            if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                            {
                                var assetList = Reservoirs;
                                if (assetList == null || assetList.Count < 1)
                                    break;

                                assetList = (from up in assetList
                                             join id in pSelectionFilter on up.AssetId equals id
                                             select up).ToList();

                                json = JsonConvert.SerializeObject(assetList, Newtonsoft.Json.Formatting.None);
                            }
                        }
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Pump:
                        {
                            if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                            {
                                var assetList = Pumps;
                                if (assetList == null || assetList.Count < 1)
                                    break;

                                assetList = (from up in assetList
                                             join id in pSelectionFilter on up.AssetId equals id
                                             select up).ToList();

                                json = JsonConvert.SerializeObject(assetList, Newtonsoft.Json.Formatting.None);
                            }
                        }
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Valve:
                        {
                            if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                            {
                                var assetList = Valves;
                                if (assetList == null || assetList.Count < 1)
                                    break;

                                assetList = (from up in assetList
                                             join id in pSelectionFilter on up.AssetId equals id
                                             select up).ToList();

                                json = JsonConvert.SerializeObject(assetList, Newtonsoft.Json.Formatting.None);
                            }
                        }
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Pipe:
                        {
                            if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                            {
                                var assetList = Pipes;
                                if (assetList == null || assetList.Count < 1)
                                    break;

                                assetList = (from up in assetList
                                             join id in pSelectionFilter on up.AssetId equals id
                                             select up).ToList();

                                json = JsonConvert.SerializeObject(assetList, Newtonsoft.Json.Formatting.None);
                            }
                        }
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Demand:
                        {
                            if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                            {
                                var junList = Junctions;
                                if (junList == null || junList.Count < 1)
                                    break;

                                // Filters the junctions first and then converts the matches to
                                // Demand records, so the file has the shape that the Demand case
                                // of ReadAlternative expects.
                                junList = (from up in junList
                                           join id in pSelectionFilter on up.AssetId equals id
                                           select up).ToList();

                                // If no junction matched, GetDemandList returns null and the file
                                // holds the JSON text null. Reading that back gives a null list,
                                // which ReadDemands ignores.
                                List<Demand> list = GetDemandList(junList);
                                json = JsonConvert.SerializeObject(list, Newtonsoft.Json.Formatting.None);
                            }
                        }
                        break;
                }

                File.WriteAllText(sFile, json);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes a whole collection or option group for the given type. A null collection is
        /// serialized as the text null, which ReadAlternative later reads back as a null list. Any
        /// exception gives false.
        /// </summary>
        public bool SaveAlternative(CyneTra.Core.Info.WaterAlternativeType nType, string sFile)
        {
            try
            {
                string json = "";
                switch (nType)
                {
                    case CyneTra.Core.Info.WaterAlternativeType.Junction:
                        json = JsonConvert.SerializeObject(Junctions, Newtonsoft.Json.Formatting.None);
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Tank:
                        json = JsonConvert.SerializeObject(Tanks, Newtonsoft.Json.Formatting.None);
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Reservoir:
                        json = JsonConvert.SerializeObject(Reservoirs, Newtonsoft.Json.Formatting.None);
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Pump:
                        json = JsonConvert.SerializeObject(Pumps, Newtonsoft.Json.Formatting.None);
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Valve:
                        json = JsonConvert.SerializeObject(Valves, Newtonsoft.Json.Formatting.None);
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Pipe:
                        json = JsonConvert.SerializeObject(Pipes, Newtonsoft.Json.Formatting.None);
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Pattern:
                        json = JsonConvert.SerializeObject(Patterns, Newtonsoft.Json.Formatting.None);
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Curve:
                        json = JsonConvert.SerializeObject(Curves, Newtonsoft.Json.Formatting.None);
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Control:
                        json = JsonConvert.SerializeObject(Controls, Newtonsoft.Json.Formatting.None);
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Rule:
                        // Rule-based controls are kept as raw text and written unchanged rather
                        // than as JSON, matching the raw assignment in ReadAlternative.
                        json = RuleBasedControls;
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Run:
                        // Bundles the five option groups into one object so the Run alternative is
                        // a single file; ReadAlternative copies the same five groups back.
                        RunOptions pRun = new RunOptions(OptionHydraulic, OptionQuality, OptionReaction, OptionTime, OptionEnergy);
                        json = JsonConvert.SerializeObject(pRun, Newtonsoft.Json.Formatting.None);
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Demand:
                        // With no junctions, GetDemandList returns null; json then stays empty and
                        // an empty file is written.
                        List<Demand> list = GetDemandList();
                        if (list != null)
                            json = JsonConvert.SerializeObject(list, Newtonsoft.Json.Formatting.None);
                        break;
                }

                // Creates the file, or overwrites an existing one, with whatever json holds at
                // this point, including an empty string.
                File.WriteAllText(sFile, json);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Collects the AssetIds of tanks and reservoirs into one set. An id shared by a tank and a
        /// reservoir appears once. When both lists are absent, an empty set is returned, never
        /// null.
        /// </summary>
        public HashSet<string> GetWaterSourceNodeSet()
        {
            HashSet<string> set = new HashSet<string>();
            if (Tanks != null && Tanks.Count > 0)
            {
                // Replaces the empty starting set; duplicate tank ids collapse into one entry
                // here.
                set = new HashSet<string>(Tanks.Select(p => p.AssetId));
            }
            if (Reservoirs != null && Reservoirs.Count > 0)
            {
                foreach (var reservoir in Reservoirs)
                {
                    if (!set.Contains(reservoir.AssetId))
                        set.Add(reservoir.AssetId);
                }
            }

            return set;
        }
        /// <summary>
        /// Returns the AssetIds of one asset type, optionally only those with Active set. It
        /// returns null, not an empty set, when the list is null or empty or the type has no case.
        /// With bActiveOnly and no active assets, it returns an empty set. Duplicate ids collapse
        /// into one entry.
        /// </summary>
        public HashSet<string> GetHashSet(CyneTra.Core.Common.WaterAssetType nType, bool bActiveOnly = false)
        {
            HashSet<string> pList = null;
            switch (nType)
            {
                case CyneTra.Core.Common.WaterAssetType.Junction:
                    {
                        if (Junctions != null && Junctions.Count > 0)
                        {
                            if (bActiveOnly)
                                pList = new HashSet<string>(Junctions.Where(p => p.Active).Select(
                                    p => p.AssetId));
                            else
                                pList = new HashSet<string>(Junctions.Select(
                                    p => p.AssetId));
                        }
                    }
                    break;
                case CyneTra.Core.Common.WaterAssetType.Tank:
                    {
                        if (Tanks != null && Tanks.Count > 0)
                        {
                            if (bActiveOnly)
                                pList = new HashSet<string>(Tanks.Where(p => p.Active).Select(
                                    p => p.AssetId));
                            else
                                pList = new HashSet<string>(Tanks.Select(
                                    p => p.AssetId));
                        }
                    }
                    break;
                case CyneTra.Core.Common.WaterAssetType.Reservoir:
                    {
                        if (Reservoirs != null && Reservoirs.Count > 0)
                        {
                            if (bActiveOnly)
                                pList = new HashSet<string>(Reservoirs.Where(p => p.Active).Select(
                                    p => p.AssetId));
                            else
                                pList = new HashSet<string>(Reservoirs.Select(
                                    p => p.AssetId));
                        }
                    }
                    break;
                case CyneTra.Core.Common.WaterAssetType.Pump:
                    {
                        if (Pumps != null && Pumps.Count > 0)
                        {
                            if (bActiveOnly)
                                pList = new HashSet<string>(Pumps.Where(p => p.Active).Select(
                                    p => p.AssetId));
                            else
                                pList = new HashSet<string>(Pumps.Select(
                                    p => p.AssetId));
                        }
                    }
                    break;
                case CyneTra.Core.Common.WaterAssetType.Valve:
                    {
                        if (Valves != null && Valves.Count > 0)
                        {
                            if (bActiveOnly)
                                pList = new HashSet<string>(Valves.Where(p => p.Active).Select(
                                    p => p.AssetId));
                            else
                                pList = new HashSet<string>(Valves.Select(
                                    p => p.AssetId));
                        }
                    }
                    break;
                case CyneTra.Core.Common.WaterAssetType.Pipe:
                    {
                        if (Pipes != null && Pipes.Count > 0)
                        {
                            if (bActiveOnly)
                                pList = new HashSet<string>(Pipes.Where(p => p.Active).Select(
                                    p => p.AssetId));
                            else
                                pList = new HashSet<string>(Pipes.Select(
                                    p => p.AssetId));
                        }
                    }
                    break;
            }

            return pList;
        }
        /// <summary>
        /// Loads one alternative file and replaces the matching part of the model, or merges into
        /// it for demands. Returns false when the file is missing or when reading, parsing or
        /// merging throws. A parse failure leaves the target unchanged because the assignment never
        /// runs.
        /// </summary>
        public bool ReadAlternative(CyneTra.Core.Info.WaterAlternativeType nType, string sFile)
        {
            if (!File.Exists(sFile))
                return false;

            try
            {
                // The whole file is read into memory before the switch, so the stream is closed
                // before any model state changes.
                string json = "";
                using (StreamReader stjs = new StreamReader(sFile))
                {
                    json = stjs.ReadToEnd();
                }

                switch (nType)
                {
                    case CyneTra.Core.Info.WaterAlternativeType.Junction:
                        // Replaces the whole junction list, so junctions absent from the file are
                        // removed. ConvertDemand is then called, the same step ReadData takes
                        // after a full load.
                        Junctions = JsonConvert.DeserializeObject<List<Junction>>(json);
                        ConvertDemand();
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Tank:
                        Tanks = JsonConvert.DeserializeObject<List<Tank>>(json);
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Reservoir:
                        Reservoirs = JsonConvert.DeserializeObject<List<Reservoir>>(json);
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Pump:
                        Pumps = JsonConvert.DeserializeObject<List<Pump>>(json);
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Valve:
                        Valves = JsonConvert.DeserializeObject<List<Valve>>(json);
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Pipe:
                        Pipes = JsonConvert.DeserializeObject<List<Pipe>>(json);
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Pattern:
                        // Pattern, Curve and Control files replace their lists outright, like the
                        // asset types above; a file holding JSON null sets the list to null.
                        Patterns = JsonConvert.DeserializeObject<List<Pattern>>(json);
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Curve:
                        Curves = JsonConvert.DeserializeObject<List<Curve>>(json);
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Control:
                        Controls = JsonConvert.DeserializeObject<List<Control>>(json);
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Rule:
                        // The text is stored exactly as read, with no parsing, mirroring the Rule
                        // case in SaveAlternative.
                        RuleBasedControls = json;
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Run:
                        RunOptions pRun = JsonConvert.DeserializeObject<RunOptions>(json);
                        // A file holding JSON "null" leaves the current options untouched. Only
                        // the hydraulic, quality, reaction, time and energy groups are copied over.
                        if (pRun != null)
                        {
                            OptionHydraulic = pRun.OptionHydraulic;
                            OptionQuality = pRun.OptionQuality;
                            OptionReaction = pRun.OptionReaction;
                            OptionTime = pRun.OptionTime;
                            OptionEnergy = pRun.OptionEnergy;
                        }
                        break;
                    case CyneTra.Core.Info.WaterAlternativeType.Demand:
                        // Unlike the other cases, this one merges: ReadDemands updates the
                        // matching junctions and leaves the rest, so a demand file can be applied
                        // on top of any loaded junction list.
                        List<Demand> list = JsonConvert.DeserializeObject<List<Demand>>(json);
                        ReadDemands(list);
                        break;
                }

                // Also reached for a type with no case; the file is then read but nothing in the
                // model changes.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Serializes the entire model object into one compact file, with the members that
        /// Newtonsoft.Json includes by default; any exception yields false.
        /// </summary>
        public bool SaveData(string sFile)
        {
            try
            {
                string json = JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.None);
                File.WriteAllText(sFile, json);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Loads a model written by SaveData. Returns null for a missing file, a JSON null document
        /// or any read or parse error, so callers must check for null rather than catch.
        /// </summary>
        public static WaterModelInfo ReadData(string sFile)
        {
            if (!File.Exists(sFile))
                return null;

            try
            {
                using (StreamReader jsonFile = new StreamReader(sFile))
                {
                    string json = jsonFile.ReadToEnd();
                    WaterModelInfo item = JsonConvert.DeserializeObject<WaterModelInfo>(json);
                    if (item != null)
                        item.ConvertDemand();
                    return item;
                }
            }
            catch
            {
                return null;
            }
        }

        // 수질 단위/제목 가져오기
        public static string GetParameterTitle(string sParameter, OptionQuality pQuality = null)
        {
            // Only the Quality parameter is retitled. Any other name, or Quality with no quality
            // settings or with QualType.None, comes back unchanged.
            if ((sParameter != "Quality")
                || pQuality == null || (pQuality.QualityType == QualType.None))
                return sParameter;

            if (sParameter.IndexOf("(") >= 0)
                return sParameter;

            // Starts as Quality, which is also the result for quality types not listed below. For
            // example, Chem with QualityName "Chlorine" gives "Chlorine", Chem with an empty name
            // gives "Quality", Trace or Multi_Trace gives an empty title, and Age gives "Age".
            string sTitle = sParameter;
            if (pQuality.QualityType == QualType.Chem)
            {
                if (!string.IsNullOrEmpty(pQuality.QualityName))
                    sTitle = pQuality.QualityName;
            }
            else if (pQuality.QualityType == QualType.Trace
                || pQuality.QualityType == QualType.Multi_Trace)
            {
                sTitle = "";
            }
            else if (pQuality.QualityType == QualType.Age)
            {
                sTitle = "Age";
            }

            return sTitle;
        }
        /// <summary>
        /// Tank and reservoir flow is relabelled Net Flow, so it then takes the Net Flow unit.
        /// Other asset types and parameters pass through unchanged.
        /// </summary>
        private static string GetLabelParameter(int nAssetType, string sParameter)
        {
            if ((nAssetType == (int)Common.WaterAssetType.Tank
                || nAssetType == (int)Common.WaterAssetType.Reservoir)
                && sParameter == "Flow")
                return "Net Flow";
            else
                return sParameter;
        }
        /// <summary>
        /// Returns a unit string for a result parameter, or an empty string when none applies. When
        /// pUnitInfos is given it must hold at least three entries: entry 0 overrides demand and
        /// net flow, entry 1 other flows, and entry 2 volume and overflow. The default nAssetType
        /// of -1 matches neither Tank nor Reservoir, so Flow stays Flow.
        /// </summary>
        public static string GetUnitLabel(FlowUnit nFlowUnit, PressureUnit nPressUnit, string sParameter, OptionQuality pQuality = null, CyneTra.Core.Info.UnitInfo[] pUnitInfos = null, int nAssetType = -1)
        {
            string sUnit = "";
            // A parameter whose name already contains an opening parenthesis gets no separate
            // unit.
            if (sParameter.IndexOf("(") >= 0) return "";
            string sParam = GetLabelParameter(nAssetType, sParameter);
            switch (sParam)
            {
                case "Demand":
                case "Net Flow":
                    // Flow units are shown as the enum name in lower case. For example, a tank's
                    // Flow arrives here as Net Flow, and when pUnitInfos is given the label
                    // becomes pUnitInfos[0].Unit instead.
                    sUnit = nFlowUnit.ToString().ToLower();
                    if (pUnitInfos != null)
                        sUnit = pUnitInfos[0].Unit;
                    break;
                case "Base Demand":
                    // Base demand never takes the pUnitInfos override.
                    sUnit = nFlowUnit.ToString().ToLower();
                    break;
                case "Flow":
                case "External Flow":
                case "Leakage Flow":
                    sUnit = nFlowUnit.ToString().ToLower();
                    if (pUnitInfos != null)
                        sUnit = pUnitInfos[1].Unit;
                    break;
                case "Head":
                case "Elevation":
                case "Level":
                case "Internal Head":
                case "External Head":
                    // The flow unit's integer value picks the label: values below 5 give
                    // feet-based labels, and 5 and above give metre-based ones. The same split is
                    // used for velocity, headloss, force and volume below.
                    sUnit = (int)(nFlowUnit) < 5 ? "ft" : "m";
                    break;
                case "Pressure":
                case "Internal Pressure":
                case "External Pressure":
                    // Pressure uses the pressure unit enum's name as it is, without lower-casing.
                    sUnit = nPressUnit.ToString();
                    break;
                case "Velocity":
                    sUnit = (int)(nFlowUnit) < 5 ? "ft/s" : "m/s";
                    break;
                case "Headloss":
                    sUnit = (int)(nFlowUnit) < 5 ? "ft" : "m";
                    break;
                case "UnitHeadloss":
                    sUnit = (int)(nFlowUnit) < 5 ? "ft/1000 ft" : "m/1000 m";
                    break;
                case "Force":
                    sUnit = (int)(nFlowUnit) < 5 ? "lbf" : "KN";
                    break;
                case "Volume":
                case "Overflow":
                    sUnit = (int)(nFlowUnit) < 5 ? "ft3" : "m3";
                    if (pUnitInfos != null)
                        sUnit = pUnitInfos[2].Unit;
                    break;
                case "Air Volume":
                case "Intrusion":
                    sUnit = (int)(nFlowUnit) < 5 ? "ft3" : "m3";
                    break;
                case "Leakage":
                case "Leakage Vol.":
                case "Total Leakage Vol.":
                    sUnit = (int)(nFlowUnit) < 5 ? "ft3" : "m3";
                    break;
                case "Quality":
                    // Quality units follow the quality type: Chem uses the configured unit text,
                    // Trace and Multi_Trace use percent, Age uses hours, and any other type leaves
                    // the label empty.
                    if (pQuality == null || (pQuality.QualityType == QualType.None))
                    {
                        sUnit = "";
                    }
                    else
                    {
                        if (pQuality.QualityType == QualType.Chem)
                        {
                            sUnit = pQuality.QualityUnit;
                        }
                        else if (pQuality.QualityType == QualType.Trace
                            || pQuality.QualityType == QualType.Multi_Trace)
                        {
                            sUnit = "%";
                        }
                        else if (pQuality.QualityType == QualType.Age)
                        {
                            sUnit = "hrs";
                        }
                    }
                    break;
                case "Status":
                case "Speed":
                    sUnit = "";
                    break;
                case "Cost":
                    // The currency symbol comes from a shared string helper, not from the flow or
                    // pressure settings.
                    sUnit = CyneTra.Core.Utl.StringHandling.GetCurrencySymbol();
                    break;
                default:
                    // Unrecognised parameters get percent only under a trace quality setting;
                    // otherwise the label is empty.
                    if (pQuality != null)
                    {
                        if (pQuality.QualityType == QualType.Multi_Trace
                            || pQuality.QualityType == QualType.Trace)
                            sUnit = "%";
                    }
                    break;
            }

            return sUnit;
        }
        /// <summary>
        /// Returns true as soon as one active pump has FixedPressurePump set. Inactive pumps are
        /// skipped, and a null or empty pump list gives false.
        /// </summary>
        public bool HasVSPumps()
        {
            if (Pumps == null || Pumps.Count < 1)
                return false;

            foreach (Pump pump in Pumps)
            {
                if (!pump.Active)
                    continue;

                if (pump.FixedPressurePump)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks the fixed-pressure pump setup and reports the first problem found in
        /// sErrorMessage, returning false. With no pumps, or no fixed-pressure pumps, it returns
        /// true with an empty message.
        /// </summary>
        public bool ValidateModel(ref string sErrorMessage)
        {
            sErrorMessage = "";

            if (Pumps != null && Pumps.Count > 0)
            {
                // A null or empty list from GetFixedPressurePumps skips every check below.
                List<FixedPressurePump> list = GetFixedPressurePumps();
                if (list != null && list.Count > 0)
                {
                    // Target junctions are looked up in Junctions, so when there are no junctions
                    // the check fails before any per-pump test.
                    if (Junctions == null || Junctions.Count < 1)
                    {
                        sErrorMessage = "Junction data is empty.";
                        return false;
                    }

                    // Per-pump checks run in list order and stop at the first failure: a missing
                    // target node first, then a target pressure of zero or below, then a target
                    // node that matches no junction AssetId.
                    foreach (FixedPressurePump pump in list)
                    {
                        if (string.IsNullOrEmpty(pump.TargetNode))
                        {
                            sErrorMessage = "Fixed pressure pump " + pump.AssetID + "'s target junction is invalid.";
                            return false;
                        }

                        if (pump.TargetPressure <= 0)
                        {
                            sErrorMessage = "Fixed pressure pump " + pump.AssetID + "'s target pressure is invalid.";
                            return false;
                        }

                        if (!Junctions.Any(p => p.AssetId == pump.TargetNode))
                        {
                            sErrorMessage = "Could not find target junction " + pump.TargetNode + ".";
                            return false;
                        }
                    }

                    // Groups the pumps by target node and keeps the keys seen more than once. For
                    // example, pumps P1 and P2 both targeting J5 produce [J5], and validation
                    // fails.
                    var pressurePump_TargetNodes = list.GroupBy(x => x.TargetNode)
                        .Where(g => g.Count() > 1)
                        .Select(y => y.Key)
                        .ToList();

                    if (pressurePump_TargetNodes.Count > 0)
                    {
                        sErrorMessage = "Invalid fixed pressure/flow pump settings.  At least two fixed pressure/flow pumps have duplicated target junctions.";
                        return false;
                    }

                    // Applies the same duplicate check to the downstream node, and runs only after
                    // the target nodes are unique. Two pumps feeding the same DSNode fail even
                    // when their targets differ.
                    var flowPump_TargetNodes = list.GroupBy(x => x.DSNode)
                        .Where(g => g.Count() > 1)
                        .Select(y => y.Key)
                        .ToList();

                    if (flowPump_TargetNodes.Count > 0)
                    {
                        sErrorMessage = "Invalid fixed pressure/flow pump settings.  At least two fixed pressure/flow pumps have a same downstream node.";
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Extracts the block under a [RULES] header from a text file and stores it as
        /// RuleBasedControls. Returns false for a missing file or a read error. A file with no such
        /// header still returns true and stores an empty string.
        /// </summary>
        public bool ReadRuleBasedControls(string sFile)
        {
            if (!File.Exists(sFile))
            {
                return false;
            }

            WaterModelInfo pWater = this;
            if (pWater == null)
                return false;

            StringBuilder strblder = new StringBuilder();
            try
            {
                using (StreamReader reader = new StreamReader(sFile))
                {
                    string Line = "";
                    bool bAdded = false;

                    // Lines are trimmed and blank ones skipped before any test. The header test
                    // comes after the append step, so the header line itself is never copied. The
                    // header match ignores case.
                    while ((Line = reader.ReadLine()) != null)
                    {
                        Line = Line.Trim();
                        if (Line.Length < 1)
                            continue;

                        if (bAdded)
                        {
                            if (Line.Contains("["))
                            {
                                // Any later line containing an opening bracket ends the block,
                                // normally the next section header. For example, the lines
                                // [RULES], RULE 1, IF ..., [ENERGY] store only the two rule lines.
                                break;
                            }

                            strblder.AppendLine(Line);
                        }

                        if (Line.ToUpper().Contains("[RULES]"))
                        {
                            bAdded = true;
                        }
                    }
                }

                // Each kept line ends with the newline that AppendLine adds. This replaces any
                // earlier rule text, including text set by ReadAlternative.
                pWater.RuleBasedControls = strblder.ToString();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
