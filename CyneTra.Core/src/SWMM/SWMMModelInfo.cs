/*
 * Holds one stormwater model's assets and settings as lists and option objects, with helpers that
 * load it from a SWMM5 input file through SWMMInpReader, save and restore it as JSON, copy it by a
 * JSON round trip, and merge another model's assets into it. Merging shares one ID set across the
 * four node types and another across the five link types, so a junction and an outfall with the
 * same ID collide. Counting helpers tolerate null lists. Unit helpers derive labels from the flow
 * unit, treating any flow unit ordered before CMS as US customary.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Editor.SWMM;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace CyneTra.Core.SWMM
{
    /// <summary>
    /// The stormwater and sewer model: the assets and settings of one SWMM5 input file, filled by
    /// SWMMInpReader, written back by ExportInpFile, and given results from the binary output file.
    /// </summary>
    public partial class SWMMModelInfo
    {
        #region Output layout constants

        /// <summary>Standard SWMM5 result variables per object before the pollutant values.</summary>
        public const int SWMM_Subcatch_Output_Count = 8;
        public const int SWMM_Node_Output_Count = 6;
        public const int SWMM_Link_Output_Count = 5;
        public const int SWMM_System_Output_Count = 15;

        /// <summary>Slots of a conduit's Summary array.</summary>
        public const int SWMM_Summary_Link_Max_Flow_Index = 0;
        public const int SWMM_Summary_Link_Max_FlowTime_Index = 1;
        public const int SWMM_Summary_Link_Max_Velocity_Index = 2;
        public const int SWMM_Summary_Link_Max_CapacityFull_Index = 3;
        public const int SWMM_Summary_Link_Max_Depth_Index = 4;
        public const int SWMM_Summary_Link_Max_DD_Index = 5;
        public const int SWMM_Summary_Link_Remain_Capacity_Index = 6;
        public const int SWMM_Summary_Link_Slope_Index = 7;
        public const int SWMM_Summary_Link_ProposedSize_Index = 8;
        public const int SWMM_Summary_Link_Exceed_DD_Index = 9;
        public const int SWMM_Summary_Link_Avg_Flow_Index = 10;
        public const int SWMM_Summary_Link_Avg_DD_Index = 11;
        public const int SWMM_Summary_Link_TravelTime_Index = 12;
        public const int SWMM_Summary_Link_Avg_Velocity_Index = 13;
        public const int SWMM_Summary_Link_NetVolume_Index = 14;

        #endregion

        /// <summary>
        /// Only OptionSimulation is created here, so Climatology and H2S stay null until a reader
        /// or caller sets them; code using them must check for null.
        /// </summary>
        public SWMMModelInfo()
        {
            OptionSimulation = new OptionSimulation();
        }

        #region Assets and settings

        /// <summary>
        /// Each list starts empty, so a new model counts zero assets. The setters accept null, and
        /// JSON holding a null list yields one, which is why the counting helpers below guard every
        /// list with a null check.
        /// </summary>
        public List<Junction> Junctions { get; set; } = new List<Junction>();
        public List<Outfall> Outfalls { get; set; } = new List<Outfall>();
        public List<Divider> Dividers { get; set; } = new List<Divider>();
        public List<Storage> Storages { get; set; } = new List<Storage>();
        public List<Conduit> Conduits { get; set; } = new List<Conduit>();
        public List<Pump> Pumps { get; set; } = new List<Pump>();
        public List<Orifice> Orifices { get; set; } = new List<Orifice>();
        public List<Weir> Weirs { get; set; } = new List<Weir>();
        public List<Outlet> Outlets { get; set; } = new List<Outlet>();
        public List<Subcatchment> Subcatchments { get; set; } = new List<Subcatchment>();
        public List<Raingage> Raingages { get; set; } = new List<Raingage>();
        public List<Aquifer> Aquifers { get; set; } = new List<Aquifer>();
        public List<SnowPack> SnowPacks { get; set; } = new List<SnowPack>();
        public List<Curve> Curves { get; set; } = new List<Curve>();
        public List<TimeSeries> TimeSeries { get; set; } = new List<TimeSeries>();
        public List<Pattern> Patterns { get; set; } = new List<Pattern>();
        public List<TimeEvent> TimeEvents { get; set; } = new List<TimeEvent>();
        public List<Transect> Transects { get; set; } = new List<Transect>();
        public List<Street> Streets { get; set; } = new List<Street>();
        public List<Inlet> Inlets { get; set; } = new List<Inlet>();
        public List<Pollutant> Pollutants { get; set; } = new List<Pollutant>();
        public List<Landuse> Landuses { get; set; } = new List<Landuse>();
        public List<LIDControl> LIDControls { get; set; } = new List<LIDControl>();
        public List<UHGroup> UHGroups { get; set; } = new List<UHGroup>();
        public List<InterfaceFile> InterfaceFiles { get; set; } = new List<InterfaceFile>();

        public OptionSimulation OptionSimulation { get; set; }
        public Climatology Climatology { get; set; }
        public H2S H2S { get; set; }

        /// <summary>The [CONTROLS] section as plain text.</summary>
        public string RuleBasedControls { get; set; } = "";

        /// <summary>Spatial reference id of the coordinates; 0 when unknown.</summary>
        public int WKid { get; set; } = 0;
        public bool IsWater { get; set; } = false;
        public string TwoDModel { get; set; } = "";

        /// <summary>Continuity errors (percent) of the last run.</summary>
        public float ErrRunoff { get; set; }
        public float ErrFlow { get; set; }
        public float ErrQuality { get; set; }

        /// <summary>
        /// Newtonsoft skips these two members, so SaveData writes no mesh results and ReadData and
        /// CloneModel return models whose MeshResults and MeshSummary are null.
        /// </summary>
        [JsonIgnore]
        public MeshResult[] MeshResults { get; set; }
        [JsonIgnore]
        public List<List<float>> MeshSummary { get; set; }

        #endregion

        #region Load, save and copy

        /// <summary>Reads a SWMM5 .inp file; null when the file is missing or unreadable.</summary>
        public static SWMMModelInfo GetSWMMModelInfo(string sInpFile, ref string sErrMessage)
        {
            // Cleared first so a message left in the caller's variable never survives a successful
            // read.
            sErrMessage = "";
            if (!File.Exists(sInpFile))
            {
                sErrMessage = "Input file doesn't exist.";
                return null;
            }
            SWMMModelInfo pModelInfo = new SWMMInpReader().Read(sInpFile, ref sErrMessage);
            // The reader may fill in its own message; a generic one is added only when it returned
            // null without giving a reason.
            if (pModelInfo == null && string.IsNullOrEmpty(sErrMessage))
                sErrMessage = "Failed to read input file: " + sInpFile;
            return pModelInfo;
        }

        public bool SaveData(string sFile)
        {
            try
            {
                // Formatting.None writes compact single-line JSON. Any exception, such as a bad
                // path, denied access or a serialization failure, becomes false with no message.
                File.WriteAllText(sFile, JsonConvert.SerializeObject(this, Formatting.None));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static SWMMModelInfo ReadData(string sFile)
        {
            // A missing file and malformed JSON both give null, so a caller cannot tell the two
            // cases apart.
            if (!File.Exists(sFile))
                return null;
            try
            {
                return JsonConvert.DeserializeObject<SWMMModelInfo>(File.ReadAllText(sFile));
            }
            catch
            {
                return null;
            }
        }

        public SWMMModelInfo CloneModel()
        {
            try
            {
                // Deep copy through a serialize and deserialize round trip. Every serialized
                // member is copied into new objects, but the JsonIgnore mesh results are not. Null
                // is returned if either step throws.
                return JsonConvert.DeserializeObject<SWMMModelInfo>(JsonConvert.SerializeObject(this));
            }
            catch { return null; }
        }

        /// <summary>
        /// Adds the assets of pModelInfo whose IDs are not yet in this model; the IDs that already
        /// stand here are listed in sDuplicatedList and keep this model's copy.
        /// </summary>
        public bool MergeModel(SWMMModelInfo pModelInfo, ref string sDuplicatedList)
        {
            if (pModelInfo == null) return false;
            List<string> pDuplicated = new List<string>();
            // Each set is passed to every node (or link) MergeList call below, and each accepted
            // ID is added to it. A later list in the merge therefore also sees IDs taken by an
            // earlier node or link type.
            HashSet<string> pNodeIDs = GetIDSet(true);
            HashSet<string> pLinkIDs = GetIDSet(false);

            Junctions = MergeList(Junctions, pModelInfo.Junctions, p => p.AssetId, pNodeIDs, pDuplicated);
            Outfalls = MergeList(Outfalls, pModelInfo.Outfalls, p => p.AssetId, pNodeIDs, pDuplicated);
            Dividers = MergeList(Dividers, pModelInfo.Dividers, p => p.AssetId, pNodeIDs, pDuplicated);
            Storages = MergeList(Storages, pModelInfo.Storages, p => p.AssetId, pNodeIDs, pDuplicated);
            Conduits = MergeList(Conduits, pModelInfo.Conduits, p => p.AssetId, pLinkIDs, pDuplicated);
            Pumps = MergeList(Pumps, pModelInfo.Pumps, p => p.AssetId, pLinkIDs, pDuplicated);
            Orifices = MergeList(Orifices, pModelInfo.Orifices, p => p.AssetId, pLinkIDs, pDuplicated);
            Weirs = MergeList(Weirs, pModelInfo.Weirs, p => p.AssetId, pLinkIDs, pDuplicated);
            Outlets = MergeList(Outlets, pModelInfo.Outlets, p => p.AssetId, pLinkIDs, pDuplicated);
            // Subcatchments and raingages each check against only their own list's IDs, but their
            // duplicates are still reported.
            Subcatchments = MergeList(Subcatchments, pModelInfo.Subcatchments, p => p.AssetId, null, pDuplicated);
            Raingages = MergeList(Raingages, pModelInfo.Raingages, p => p.AssetId, null, pDuplicated);
            // From here on, pDuplicated is null, so clashing IDs among these supporting objects
            // are dropped without being reported.
            Aquifers = MergeList(Aquifers, pModelInfo.Aquifers, p => p.AssetId, null, null);
            SnowPacks = MergeList(SnowPacks, pModelInfo.SnowPacks, p => p.AssetId, null, null);
            Curves = MergeList(Curves, pModelInfo.Curves, p => p.AssetId, null, null);
            TimeSeries = MergeList(TimeSeries, pModelInfo.TimeSeries, p => p.AssetId, null, null);
            Patterns = MergeList(Patterns, pModelInfo.Patterns, p => p.AssetId, null, null);
            Transects = MergeList(Transects, pModelInfo.Transects, p => p.AssetId, null, null);
            Streets = MergeList(Streets, pModelInfo.Streets, p => p.AssetId, null, null);
            Inlets = MergeList(Inlets, pModelInfo.Inlets, p => p.AssetId, null, null);
            Pollutants = MergeList(Pollutants, pModelInfo.Pollutants, p => p.AssetId, null, null);
            Landuses = MergeList(Landuses, pModelInfo.Landuses, p => p.AssetId, null, null);
            LIDControls = MergeList(LIDControls, pModelInfo.LIDControls, p => p.AssetId, null, null);
            UHGroups = MergeList(UHGroups, pModelInfo.UHGroups, p => p.AssetId, null, null);

            // For example, if incoming junction J1 and conduit C5 already stood here, the result
            // is "J1,C5"; it is an empty string when nothing clashed.
            sDuplicatedList = string.Join(",", pDuplicated);
            return true;
        }

        /// <summary>
        /// Appends each source item whose ID is new to pTarget in place and returns that list.
        /// HashSet.Add returns false for an ID already present, so such an item is skipped and its
        /// ID is recorded when pDuplicated is given. This also catches repeats inside pSource: of
        /// two incoming items with ID "N3", only the first is added and the second is reported.
        /// </summary>
        private static List<T> MergeList<T>(List<T> pTarget, List<T> pSource, Func<T, string> pGetID, HashSet<string> pSharedIDs, List<string> pDuplicated)
        {
            // A null target is replaced with a new list, which MergeModel then stores back into
            // the property.
            if (pTarget == null) pTarget = new List<T>();
            if (pSource == null) return pTarget;
            // Without a shared set, one is built from the target's current IDs; accepted IDs are
            // still added to it as the loop runs.
            HashSet<string> pIDs = pSharedIDs ?? new HashSet<string>(pTarget.Select(pGetID));
            foreach (T item in pSource)
            {
                string sID = pGetID(item);
                if (!pIDs.Add(sID))
                {
                    if (pDuplicated != null) pDuplicated.Add(sID);
                    continue;
                }
                pTarget.Add(item);
            }
            return pTarget;
        }

        #endregion

        #region Counts and units

        /// <summary>
        /// Counts only nodes, links, subcatchments and raingages. A model holding only curves, time
        /// series or other supporting objects therefore counts zero here, and IsModelEmpty reports
        /// it as empty.
        /// </summary>
        public int TotalAssets()
        {
            return TotalNodes() + TotalLinks() + (Subcatchments?.Count ?? 0) + (Raingages?.Count ?? 0);
        }

        public int TotalNodes()
        {
            return (Junctions?.Count ?? 0) + (Outfalls?.Count ?? 0) + (Dividers?.Count ?? 0) + (Storages?.Count ?? 0);
        }

        public int TotalLinks()
        {
            return (Conduits?.Count ?? 0) + (Pumps?.Count ?? 0) + (Orifices?.Count ?? 0) + (Weirs?.Count ?? 0) + (Outlets?.Count ?? 0);
        }

        public bool IsModelEmpty()
        {
            return TotalAssets() == 0;
        }

        /// <summary>
        /// Asset types not listed in the switch fall through and return false.
        /// </summary>
        public bool HasAssets(SewerAssetType nAssetType)
        {
            switch (nAssetType)
            {
                case SewerAssetType.Junction: return Junctions != null && Junctions.Count > 0;
                case SewerAssetType.Outfall: return Outfalls != null && Outfalls.Count > 0;
                case SewerAssetType.Divider: return Dividers != null && Dividers.Count > 0;
                case SewerAssetType.Storage: return Storages != null && Storages.Count > 0;
                case SewerAssetType.Pump: return Pumps != null && Pumps.Count > 0;
                case SewerAssetType.Orifice: return Orifices != null && Orifices.Count > 0;
                case SewerAssetType.Weir: return Weirs != null && Weirs.Count > 0;
                case SewerAssetType.Outlet: return Outlets != null && Outlets.Count > 0;
                case SewerAssetType.Conduit: return Conduits != null && Conduits.Count > 0;
                case SewerAssetType.Subcatchment: return Subcatchments != null && Subcatchments.Count > 0;
                case SewerAssetType.Raingage: return Raingages != null && Raingages.Count > 0;
            }
            return false;
        }

        /// <summary>True asks whether the model has any node, false whether it has any link.</summary>
        public bool HasAssets(bool bNode)
        {
            return bNode ? TotalNodes() > 0 : TotalLinks() > 0;
        }

        public SWMMFlowUnit GetFlowUnit()
        {
            // Falls back to CFS when the options or their general section are missing, so IsUSUnit
            // is then true.
            return OptionSimulation?.OptionGeneral?.FlowUnit ?? SWMMFlowUnit.CFS;
        }

        /// <summary>CFS, GPM and MGD are US customary units; CMS, LPS and MLD are SI.</summary>
        public bool IsUSUnit()
        {
            // Relies on the enum order: every US unit is declared before CMS. For example, MGD
            // orders before CMS and gives true, while LPS gives false.
            return (int)GetFlowUnit() < (int)SWMMFlowUnit.CMS;
        }

        public LinkOffsets GetLinkOffsetType()
        {
            // Falls back to depth offsets when the options or their general section are missing.
            return OptionSimulation?.OptionGeneral?.LinkOffsets ?? LinkOffsets.Depth;
        }

        public bool IsDepthOffset()
        {
            return GetLinkOffsetType() == LinkOffsets.Depth;
        }

        public bool ActivateAll()
        {
            // Sets Active on every asset that GetAllAssets returns; the result is always true.
            foreach (IAsset pAsset in GetAllAssets()) pAsset.Active = true;
            return true;
        }

        public void ResetContinuityError()
        {
            ErrRunoff = 0;
            ErrFlow = 0;
            ErrQuality = 0;
        }

        /// <summary>
        /// Which section of the binary output holds results for an asset type: subcatchments,
        /// the four node types or the five link types.
        /// </summary>
        public static SWMMOutputSectionType GetOutputSectionType(int nAssetType)
        {
            // Takes a plain int and casts it, so any value outside the listed asset types, such as
            // a raingage, gives None.
            switch ((SewerAssetType)nAssetType)
            {
                case SewerAssetType.Junction:
                case SewerAssetType.Outfall:
                case SewerAssetType.Divider:
                case SewerAssetType.Storage:
                    return SWMMOutputSectionType.Node;
                case SewerAssetType.Pump:
                case SewerAssetType.Orifice:
                case SewerAssetType.Weir:
                case SewerAssetType.Outlet:
                case SewerAssetType.Conduit:
                    return SWMMOutputSectionType.Link;
                case SewerAssetType.Subcatchment:
                    return SWMMOutputSectionType.Subcatchment;
            }
            return SWMMOutputSectionType.None;
        }

        /// <summary>
        /// The unit of a result parameter. pUnitInfos, when given, holds the project's display
        /// units: slot 0 flow, 1 flow volume, 2 storage volume, 3 flood volume.
        /// </summary>
        public static string GetUnitLabel(SWMMFlowUnit nFlowUnit, string sParameter, List<Pollutant> pPollutants = null, string sBODPollutantName = "", UnitInfo[] pUnitInfos = null, bool bIsNode = false)
        {
            if (string.IsNullOrEmpty(sParameter)) return "";
            // Any parameter name containing an opening parenthesis gets no label.
            if (sParameter.IndexOf("(") >= 0) return "";
            bool bUS = (int)nFlowUnit < (int)SWMMFlowUnit.CMS;
            string sFlow = nFlowUnit.ToString().ToLower();
            // The project's flow display unit overrides the enum name; without one, CMS becomes
            // "cms".
            if (pUnitInfos != null && pUnitInfos.Length > 0 && pUnitInfos[0] != null) sFlow = pUnitInfos[0].Unit;
            string sLength = bUS ? "ft" : "m";
            switch (sParameter)
            {
                case "Flow":
                case "Lateral Inflow":
                case "Total Inflow":
                case "Flooding":
                case "Runoff":
                case "GW Flow":
                case "Rainfall I&I":
                case "GW I&I":
                case "Max Flow":
                case "Avg Flow":
                case "Max Inflow":
                case "Max Lateral Flow":
                case "Max. Flooding":
                case "Dry Weather Inflow":
                case "Groundwater Inflow":
                case "RDII Inflow":
                case "Direct Inflow":
                case "Total Lateral Inflow":
                case "Flow Leaving Outfalls":
                case "Outflow":
                    return sFlow;
                case "Depth":
                case "Head":
                case "GW Elv":
                case "Max. Depth":
                case "Average Depth":
                case "Max. HGL":
                case "Freeboard":
                case "Max Water Depth":
                    return sLength;
                case "Velocity":
                case "Max Velocity":
                case "Avg Velocity":
                    return bUS ? "ft/s" : "m/s";
                case "Volume":
                    // For volume, nodes use the storage volume unit in slot 2 and other objects
                    // the flow volume unit in slot 1. Each falls back to ft3 or m3 when its slot
                    // is missing or null.
                    if (pUnitInfos != null && pUnitInfos.Length > 2 && pUnitInfos[2] != null && bIsNode) return pUnitInfos[2].Unit;
                    if (pUnitInfos != null && pUnitInfos.Length > 1 && pUnitInfos[1] != null && !bIsNode) return pUnitInfos[1].Unit;
                    return bUS ? "ft3" : "m3";
                case "Rainfall":
                case "Evaporation":
                case "Infiltration":
                    return bUS ? "in/hr" : "mm/hr";
                case "Snow Depth":
                    return bUS ? "in" : "mm";
                case "Capacity":
                case "d/D":
                case "q/Q":
                case "Soil Moisture":
                    return "";
                case "Temperature":
                    return bUS ? "deg F" : "deg C";
            }
            // Reached only for names outside the switch. Pollutant IDs are matched by exact,
            // case-sensitive string comparison, and a matching pollutant's unit is used before the
            // BOD name is checked.
            if (pPollutants != null)
            {
                Pollutant pPollutant = pPollutants.FirstOrDefault(p => p.AssetId == sParameter);
                if (pPollutant != null) return pPollutant.Units;
            }
            // The BOD name gets mg/L only when no pollutant in the list carries that same ID.
            if (!string.IsNullOrEmpty(sBODPollutantName) && sParameter == sBODPollutantName) return "mg/L";
            return "";
        }

        /// <summary>Units of the 2D mesh results.</summary>
        public static string GetMeshUnitLabel(SWMMFlowUnit nFlowUnit, string sParameter)
        {
            bool bUS = (int)nFlowUnit < (int)SWMMFlowUnit.CMS;
            switch (sParameter)
            {
                case "Depth":
                case "Max Depth":
                    return bUS ? "ft" : "m";
                case "Velocity":
                    return bUS ? "ft/s" : "m/s";
                case "Area":
                    return bUS ? "ft2" : "m2";
                case "Volume":
                    return bUS ? "ft3" : "m3";
            }
            // Any parameter not listed above gets the lowercased flow unit name. For example, a
            // discharge parameter under LPS is labelled "lps".
            return nFlowUnit.ToString().ToLower();
        }

        /// <summary>The unit of a pollutant, or "" when it isn't in the model.</summary>
        public string GetPollutantUnit(string sPollutant)
        {
            // A null Pollutants list, a missing pollutant or a pollutant with null Units all give
            // "".
            return Pollutants?.FirstOrDefault(p => p.AssetId == sPollutant)?.Units ?? "";
        }

        /// <summary>A SWMM date (days since 12/30/1899) as "MM/dd/yyyy HH:mm:ss".</summary>
        public static string GetSWMMTime(double rDate)
        {
            // FromOADate counts days from 12/30/1899, so 2.5 becomes 01/01/1900 12:00:00. The
            // format drops fractions of a second, so adding half a second rounds to the nearest
            // second instead of truncating: a time of 10:29:59.7 shows as 10:30:00.
            return DateTime.FromOADate(rDate).AddMilliseconds(500).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>The clock time of a SWMM date as "HH:mm" (24-hour).</summary>
        public static string GetSWMM24HrTime(double rDate)
        {
            // The same half-second shift decides the minute at a boundary: 10:29:59.6 shows as
            // "10:30", and 23:59:59.6 rolls over to "00:00".
            return DateTime.FromOADate(rDate).AddMilliseconds(500).ToString("HH:mm", CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
