/*
 * Saves, merges and restores single parts of a sewer model as JSON files chosen by
 * SewerAlternativeType, and edits the same in-memory lists: creating and placing assets, renaming
 * IDs along with their references, repointing or clearing link ends, and checking references
 * before a run. GetAlternative and ReadAlternative are the two switch tables that tie each type to
 * its list. SaveAlternative, MregeAlternatives and ReadAlternative all go through them, and the
 * merge parses both files into throwaway SWMMModelInfo instances so the live model is untouched.
 * Data-object lookups go through GetDataList, which calls ForceInit first, so those lists exist
 * after any such call. Queries and the CSV export read asset properties through reflection and
 * TypeDescriptor, matching on the AssetId property name and on category text.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Editor.SWMM;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

namespace CyneTra.Core.SWMM
{
    /// <summary>
    /// Editing the model: new and renamed assets, scenario alternatives, queries over assets and
    /// their connections, and results written to CSV.
    /// </summary>
    public partial class SWMMModelInfo
    {
        #region Alternatives

        /// <summary>Writes one part of the model (an asset list, the climate, rules or options) as JSON.</summary>
        public bool SaveAlternative(SewerAlternativeType nType, string sFile)
        {
            try
            {
                // GetAlternative hands back the model's own object, so the file reflects the
                // current state of that part.
                object pData = GetAlternative(nType);
                // Rules are held as raw text, so they are written without JSON quoting and
                // ReadAlternative reads them back unchanged. A null asset list is serialized as
                // the JSON literal null.
                File.WriteAllText(sFile, pData is string s ? s : JsonConvert.SerializeObject(pData, Formatting.None));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the assets of one list whose IDs are in the selection, in model order. With no
        /// selection, or for a part that is not an asset list, an empty file is written.
        /// </summary>
        public bool SaveAlternative(SewerAlternativeType nType, List<string> pSelectionFilter, string sFile)
        {
            try
            {
                // Stays empty unless every condition below holds. A null or empty selection, a
                // non-list part such as Climate or Rule, or an empty list all give an empty file
                // and still return true.
                string sJson = "";
                if (pSelectionFilter != null && pSelectionFilter.Count > 0 && GetAlternative(nType) is IList pItems && pItems.Count > 0)
                {
                    // AssetId is looked up once on the list's element type, not on each item. A
                    // non-generic list, or an element type without AssetId, leaves the result
                    // empty. The inflow part qualifies too, since its InflowRec items carry
                    // AssetId.
                    var pIDProperty = pItems.GetType().IsGenericType ? pItems.GetType().GetGenericArguments()[0].GetProperty("AssetId") : null;
                    if (pIDProperty != null)
                    {
                        var pIDs = new HashSet<string>(pSelectionFilter);
                        // Filtering the model list rather than the selection keeps model order and
                        // drops selected IDs the list lacks. For selection {B, Z} over assets A,
                        // B, C the file holds just B. Items with a null AssetId never match.
                        var pSelected = pItems.Cast<object>().Where(p => p != null && pIDs.Contains(pIDProperty.GetValue(p) as string)).ToList();
                        sJson = JsonConvert.SerializeObject(pSelected, Formatting.None);
                    }
                }
                File.WriteAllText(sFile, sJson);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Merges the assets of sFile1 into those of sFile2 and writes the result to sFile2: an
        /// asset of sFile1 replaces the one with its ID or is added. An empty sFile2, or a part that
        /// is not an asset list, takes sFile1's text as it is; an empty sFile1 fails.
        /// </summary>
        public bool MregeAlternatives(SewerAlternativeType nType, string sFile1, string sFile2)
        {
            try
            {
                // A missing or empty sFile1 returns false before sFile2 is read. A missing sFile2
                // makes ReadAllText throw, which the catch turns into false.
                if (!File.Exists(sFile1)) return false;
                string sJson1 = File.ReadAllText(sFile1);
                if (string.IsNullOrEmpty(sJson1)) return false;
                string sJson2 = File.ReadAllText(sFile2);

                // The default result is sFile1's text verbatim. It is kept when sFile2 is empty,
                // for Inflow, for parts that are not asset lists, and when either file cannot be
                // read as the part's list.
                string sResult = sJson1;
                if (!string.IsNullOrEmpty(sJson2) && nType != SewerAlternativeType.Inflow)
                {
                    // Fresh instances receive the parsed files, so ReadAlternative, which replaces
                    // whole lists, never overwrites the lists of this model.
                    var pFirst = new SWMMModelInfo();
                    var pSecond = new SWMMModelInfo();
                    if (pFirst.ReadAlternative(nType, sFile1) && pSecond.ReadAlternative(nType, sFile2)
                        && pFirst.GetAlternative(nType) is IList pList1 && pSecond.GetAlternative(nType) is IList pList2
                        && pList1.GetType().IsGenericType && pList1.GetType().GetGenericArguments()[0].GetProperty("AssetId") is { } pIDProperty)
                    {
                        // An sFile1 that parses to an empty list returns false without writing
                        // anything, even when sFile2 holds assets.
                        if (pList1.Count < 1) return false;
                        // When sFile2 parses to an empty list the merge is skipped and sFile1's
                        // text is written as it is.
                        if (pList2.Count > 0)
                        {
                            // ToDictionary throws on a repeated ID in sFile2, which fails the merge.
                            var pMerged = pList2.Cast<object>().ToDictionary(p => (string)pIDProperty.GetValue(p));
                            // Indexer assignment replaces an existing ID or adds a new one. sFile2
                            // holding A, B merged with sFile1 holding B', C gives A, B', C. A
                            // repeated ID within sFile1 lets its later item win.
                            foreach (var pItem in pList1) pMerged[(string)pIDProperty.GetValue(pItem)] = pItem;
                            sResult = JsonConvert.SerializeObject(pMerged.Values.ToList(), Formatting.None);
                        }
                    }
                }

                // sFile2 is overwritten in place. sFile1 is never modified.
                File.WriteAllText(sFile2, sResult);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Replaces one part of the model with the JSON that SaveAlternative wrote.</summary>
        public bool ReadAlternative(SewerAlternativeType nType, string sFile)
        {
            // A missing file returns false before anything changes. Once the switch is reached,
            // the chosen part is replaced outright, not merged with what the model holds.
            if (!File.Exists(sFile)) return false;
            try
            {
                string sJson = File.ReadAllText(sFile);
                switch (nType)
                {
                    case SewerAlternativeType.Junction: Junctions = JsonConvert.DeserializeObject<List<Junction>>(sJson); break;
                    case SewerAlternativeType.Outfall: Outfalls = JsonConvert.DeserializeObject<List<Outfall>>(sJson); break;
                    case SewerAlternativeType.Divider: Dividers = JsonConvert.DeserializeObject<List<Divider>>(sJson); break;
                    case SewerAlternativeType.Storage: Storages = JsonConvert.DeserializeObject<List<Storage>>(sJson); break;
                    case SewerAlternativeType.Pump: Pumps = JsonConvert.DeserializeObject<List<Pump>>(sJson); break;
                    case SewerAlternativeType.Orifice: Orifices = JsonConvert.DeserializeObject<List<Orifice>>(sJson); break;
                    case SewerAlternativeType.Weir: Weirs = JsonConvert.DeserializeObject<List<Weir>>(sJson); break;
                    case SewerAlternativeType.Outlet: Outlets = JsonConvert.DeserializeObject<List<Outlet>>(sJson); break;
                    case SewerAlternativeType.Conduit: Conduits = JsonConvert.DeserializeObject<List<Conduit>>(sJson); break;
                    case SewerAlternativeType.Subcatchment: Subcatchments = JsonConvert.DeserializeObject<List<Subcatchment>>(sJson); break;
                    case SewerAlternativeType.Raingage: Raingages = JsonConvert.DeserializeObject<List<Raingage>>(sJson); break;
                    case SewerAlternativeType.LID: LIDControls = JsonConvert.DeserializeObject<List<LIDControl>>(sJson); break;
                    case SewerAlternativeType.Aquifer: Aquifers = JsonConvert.DeserializeObject<List<Aquifer>>(sJson); break;
                    case SewerAlternativeType.SnowPack: SnowPacks = JsonConvert.DeserializeObject<List<SnowPack>>(sJson); break;
                    case SewerAlternativeType.UH: UHGroups = JsonConvert.DeserializeObject<List<UHGroup>>(sJson); break;
                    case SewerAlternativeType.Street: Streets = JsonConvert.DeserializeObject<List<Street>>(sJson); break;
                    case SewerAlternativeType.Inlet: Inlets = JsonConvert.DeserializeObject<List<Inlet>>(sJson); break;
                    case SewerAlternativeType.Pollutant: Pollutants = JsonConvert.DeserializeObject<List<Pollutant>>(sJson); break;
                    case SewerAlternativeType.Landuse: Landuses = JsonConvert.DeserializeObject<List<Landuse>>(sJson); break;
                    case SewerAlternativeType.Timeseries: TimeSeries = JsonConvert.DeserializeObject<List<TimeSeries>>(sJson); break;
                    case SewerAlternativeType.Curve: Curves = JsonConvert.DeserializeObject<List<Curve>>(sJson); break;
                    case SewerAlternativeType.Pattern: Patterns = JsonConvert.DeserializeObject<List<Pattern>>(sJson); break;
                    case SewerAlternativeType.Climate: Climatology = JsonConvert.DeserializeObject<Climatology>(sJson); break;
                    // The rule text is stored exactly as read, matching how SaveAlternative writes
                    // it.
                    case SewerAlternativeType.Rule: RuleBasedControls = sJson; break;
                    case SewerAlternativeType.Run: OptionSimulation = JsonConvert.DeserializeObject<OptionSimulation>(sJson); break;
                    case SewerAlternativeType.Inflow:
                        {
                            // Records without an ID are dropped, and for repeated IDs the last
                            // record wins. A file that deserializes to null gives an empty map,
                            // which clears every node's inflows below.
                            Dictionary<string, Inflow> pInflows = JsonConvert.DeserializeObject<List<InflowRec>>(sJson)?
                                .Where(p => p.AssetId != null).GroupBy(p => p.AssetId).ToDictionary(g => g.Key, g => g.Last().Inflows) ?? new Dictionary<string, Inflow>();
                            // Every junction, outfall, divider and storage node is assigned. A
                            // node with no record gets null, so inflows absent from the file are
                            // removed rather than kept. Other asset types are not touched.
                            foreach (Junction p in Junctions ?? new List<Junction>()) p.Inflows = pInflows.TryGetValue(p.AssetId, out Inflow f) ? f : null;
                            foreach (Outfall p in Outfalls ?? new List<Outfall>()) p.Inflows = pInflows.TryGetValue(p.AssetId, out Inflow f) ? f : null;
                            foreach (Divider p in Dividers ?? new List<Divider>()) p.Inflows = pInflows.TryGetValue(p.AssetId, out Inflow f) ? f : null;
                            foreach (Storage p in Storages ?? new List<Storage>()) p.Inflows = pInflows.TryGetValue(p.AssetId, out Inflow f) ? f : null;
                        }
                        break;
                    // Types without a case leave the model unchanged and return false.
                    default: return false;
                }
                return true;
            }
            catch (Exception)
            {
                // A JSON error is raised before the assignment, so the part being read keeps its
                // previous value.
                return false;
            }
        }

        /// <summary>
        /// Maps a part to the live object that holds it, so callers serialize or enumerate the
        /// model's own lists. Asset parts may be null when they were never created.
        /// </summary>
        private object GetAlternative(SewerAlternativeType nType)
        {
            switch (nType)
            {
                case SewerAlternativeType.Junction: return Junctions;
                case SewerAlternativeType.Outfall: return Outfalls;
                case SewerAlternativeType.Divider: return Dividers;
                case SewerAlternativeType.Storage: return Storages;
                case SewerAlternativeType.Pump: return Pumps;
                case SewerAlternativeType.Orifice: return Orifices;
                case SewerAlternativeType.Weir: return Weirs;
                case SewerAlternativeType.Outlet: return Outlets;
                case SewerAlternativeType.Conduit: return Conduits;
                case SewerAlternativeType.Subcatchment: return Subcatchments;
                case SewerAlternativeType.Raingage: return Raingages;
                case SewerAlternativeType.LID: return LIDControls;
                case SewerAlternativeType.Aquifer: return Aquifers;
                case SewerAlternativeType.SnowPack: return SnowPacks;
                case SewerAlternativeType.UH: return UHGroups;
                case SewerAlternativeType.Street: return Streets;
                case SewerAlternativeType.Inlet: return Inlets;
                case SewerAlternativeType.Pollutant: return Pollutants;
                case SewerAlternativeType.Landuse: return Landuses;
                case SewerAlternativeType.Timeseries: return TimeSeries;
                case SewerAlternativeType.Curve: return Curves;
                case SewerAlternativeType.Pattern: return Patterns;
                case SewerAlternativeType.Climate: return Climatology;
                // A null rule text becomes empty, so SaveAlternative writes an empty file rather
                // than the literal null.
                case SewerAlternativeType.Rule: return RuleBasedControls ?? "";
                case SewerAlternativeType.Run: return OptionSimulation;
                case SewerAlternativeType.Inflow:
                    // Inflows have no list of their own. They are gathered from nodes through
                    // GetNodeTreatments into new InflowRec items, one for each node whose Inflows
                    // is set.
                    return GetNodeTreatments().Where(n => n.Inflows != null).Select(n => new InflowRec(n.ID, n.Inflows)).ToList();
            }
            // Unknown types give an empty string. SaveAlternative writes it as an empty file, and
            // the selection overload treats it as not a list.
            return "";
        }

        #endregion

        #region New assets and IDs

        /// <summary>An ID-keyed dictionary (Dictionary&lt;string, T&gt;) of a List&lt;T&gt; of assets; null for anything else.</summary>
        public static object GetAssetDictionary(object pList)
        {
            // Works by reflection on any List<T> whose T has an AssetId property. It builds a
            // Dictionary<string, T>, so callers can cast the result to the concrete dictionary
            // type.
            if (!(pList is IList pItems)) return null;
            Type pType = pList.GetType();
            if (!pType.IsGenericType) return null;
            Type pItemType = pType.GetGenericArguments()[0];
            var pIDProperty = pItemType.GetProperty("AssetId");
            if (pIDProperty == null) return null;
            IDictionary pDict = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(typeof(string), pItemType));
            foreach (object item in pItems)
            {
                // Null items and items with a null ID are skipped. A repeated ID keeps the last
                // item, so A, B, A2 with A2 sharing A's ID maps A to A2 and B to B.
                if (item == null) continue;
                string sID = pIDProperty.GetValue(item, null) as string;
                if (sID != null) pDict[sID] = item;
            }
            return pDict;
        }

        /// <summary>
        /// Casts the integer to SewerAssetType. Values without a case give null. GetHiddenFields
        /// relies on this to get an instance to inspect.
        /// </summary>
        public static object GetNewAssetObject(int nAssetType)
        {
            switch ((SewerAssetType)nAssetType)
            {
                case SewerAssetType.Junction: return new Junction();
                case SewerAssetType.Outfall: return new Outfall();
                case SewerAssetType.Divider: return new Divider();
                case SewerAssetType.Storage: return new Storage();
                case SewerAssetType.Pump: return new Pump();
                case SewerAssetType.Orifice: return new Orifice();
                case SewerAssetType.Weir: return new Weir();
                case SewerAssetType.Outlet: return new Outlet();
                case SewerAssetType.Conduit: return new Conduit();
                case SewerAssetType.Subcatchment: return new Subcatchment();
                case SewerAssetType.Raingage: return new Raingage();
            }
            return null;
        }

        /// <summary>A data object (pattern, curve, time series ...) from its JSON; null when it can't be read.</summary>
        public static object ReadObject(AssetIDType nType, string sJson)
        {
            // Malformed JSON and types without a case both end in null, so callers cannot tell the
            // two apart.
            try
            {
                switch (nType)
                {
                    case AssetIDType.Pattern: return JsonConvert.DeserializeObject<Pattern>(sJson);
                    case AssetIDType.Curve: return JsonConvert.DeserializeObject<Curve>(sJson);
                    case AssetIDType.TimeSeries: return JsonConvert.DeserializeObject<TimeSeries>(sJson);
                    case AssetIDType.Street: return JsonConvert.DeserializeObject<Street>(sJson);
                    case AssetIDType.Inlet: return JsonConvert.DeserializeObject<Inlet>(sJson);
                    case AssetIDType.Transect: return JsonConvert.DeserializeObject<Transect>(sJson);
                    case AssetIDType.Pollutant: return JsonConvert.DeserializeObject<Pollutant>(sJson);
                    case AssetIDType.LandUse: return JsonConvert.DeserializeObject<Landuse>(sJson);
                    case AssetIDType.Aquifer: return JsonConvert.DeserializeObject<Aquifer>(sJson);
                    case AssetIDType.SnowPack: return JsonConvert.DeserializeObject<SnowPack>(sJson);
                    case AssetIDType.UH: return JsonConvert.DeserializeObject<UHGroup>(sJson);
                    case AssetIDType.LIDControl: return JsonConvert.DeserializeObject<LIDControl>(sJson);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>Moves a node to the first vertex, or gives a link or subcatchment the vertex list.</summary>
        public static void UpdateGeometry(object oAsset, List<Vertix> pVertixList)
        {
            // With a null or empty vertex list, the asset keeps its current geometry.
            if (oAsset == null || pVertixList == null || pVertixList.Count < 1) return;
            switch (oAsset)
            {
                // Nodes and raingages are points, so only the first vertex is used and any others
                // are ignored.
                case Junction p: p.X = pVertixList[0].X; p.Y = pVertixList[0].Y; break;
                case Outfall p: p.X = pVertixList[0].X; p.Y = pVertixList[0].Y; break;
                case Divider p: p.X = pVertixList[0].X; p.Y = pVertixList[0].Y; break;
                case Storage p: p.X = pVertixList[0].X; p.Y = pVertixList[0].Y; break;
                case Raingage p: p.X = pVertixList[0].X; p.Y = pVertixList[0].Y; break;
                // Links and subcatchments take the whole vertex list as their shape.
                case Conduit p: p.Points = pVertixList; break;
                case Pump p: p.Points = pVertixList; break;
                case Orifice p: p.Points = pVertixList; break;
                case Weir p: p.Points = pVertixList; break;
                case Outlet p: p.Points = pVertixList; break;
                case Subcatchment p: p.Points = pVertixList; break;
            }
        }

        /// <summary>Adds a new asset with the ID and geometry given.</summary>
        public void InsertAsset(SewerAssetType nAssetType, object pAsset, string sAssetID, List<Vertix> pVertixList)
        {
            // These checks match those in UpdateGeometry, so an asset with no geometry is neither
            // renamed nor added.
            if (pAsset == null || pVertixList == null || pVertixList.Count < 1) return;
            // The ID and geometry are set before the type check below. An asset whose runtime type
            // does not match nAssetType is therefore changed but never added to a list.
            SetProperty(pAsset, "AssetId", sAssetID);
            UpdateGeometry(pAsset, pVertixList);
            switch (pAsset)
            {
                // Each list is created on its first insert. The when guard adds only when the
                // object's type and nAssetType agree, so a Junction passed as Outfall is skipped
                // without error.
                case Junction p when nAssetType == SewerAssetType.Junction: (Junctions ??= new List<Junction>()).Add(p); break;
                case Outfall p when nAssetType == SewerAssetType.Outfall: (Outfalls ??= new List<Outfall>()).Add(p); break;
                case Divider p when nAssetType == SewerAssetType.Divider: (Dividers ??= new List<Divider>()).Add(p); break;
                case Storage p when nAssetType == SewerAssetType.Storage: (Storages ??= new List<Storage>()).Add(p); break;
                case Pump p when nAssetType == SewerAssetType.Pump: (Pumps ??= new List<Pump>()).Add(p); break;
                case Orifice p when nAssetType == SewerAssetType.Orifice: (Orifices ??= new List<Orifice>()).Add(p); break;
                case Weir p when nAssetType == SewerAssetType.Weir: (Weirs ??= new List<Weir>()).Add(p); break;
                case Outlet p when nAssetType == SewerAssetType.Outlet: (Outlets ??= new List<Outlet>()).Add(p); break;
                case Conduit p when nAssetType == SewerAssetType.Conduit: (Conduits ??= new List<Conduit>()).Add(p); break;
                case Subcatchment p when nAssetType == SewerAssetType.Subcatchment: (Subcatchments ??= new List<Subcatchment>()).Add(p); break;
                case Raingage p when nAssetType == SewerAssetType.Raingage: (Raingages ??= new List<Raingage>()).Add(p); break;
            }
        }

        /// <summary>
        /// Renames an asset; a renamed node is renamed too where links end at it, subcatchments
        /// drain to it and groundwater flows to it, and a renamed raingage where subcatchments use it.
        /// </summary>
        public bool ChangeAssetID(SewerAssetType nAssetType, string sAssetID, string sNewID)
        {
            // Both IDs must be non-empty. Renaming an ID to itself passes through and returns
            // true.
            if (string.IsNullOrEmpty(sAssetID) || string.IsNullOrEmpty(sNewID)) return false;
            if (nAssetType == SewerAssetType.Raingage)
            {
                // Raingages are handled apart from other assets. Only the first gage with the old
                // ID is renamed, then every subcatchment naming that gage is updated to the new
                // ID.
                Raingage pGage = Raingages?.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pGage == null) return false;
                pGage.AssetId = sNewID;
                foreach (Subcatchment s in Subcatchments ?? new List<Subcatchment>())
                    if (s.Raingage == sAssetID) s.Raingage = sNewID;
                return true;
            }
            // Other types are found through GetAssetList as IAsset, and only the first match is
            // renamed. False means no asset of that type has the old ID.
            IAsset pAsset = GetAssetList(nAssetType)?.FirstOrDefault(p => p.AssetId == sAssetID);
            if (pAsset == null) return false;
            pAsset.AssetId = sNewID;
            // Only node types carry their references along: each link end equal to the old ID,
            // each subcatchment outlet and each groundwater node. For a link or subcatchment only
            // its own ID changes. All matches are exact string comparisons.
            if (GetOutputSectionType((int)nAssetType) == SWMMOutputSectionType.Node)
            {
                foreach (Conduit p in Conduits ?? new List<Conduit>()) { if (p.FromNodeId == sAssetID) p.FromNodeId = sNewID; if (p.ToNodeId == sAssetID) p.ToNodeId = sNewID; }
                foreach (Pump p in Pumps ?? new List<Pump>()) { if (p.FromNodeId == sAssetID) p.FromNodeId = sNewID; if (p.ToNodeId == sAssetID) p.ToNodeId = sNewID; }
                foreach (Orifice p in Orifices ?? new List<Orifice>()) { if (p.FromNodeId == sAssetID) p.FromNodeId = sNewID; if (p.ToNodeId == sAssetID) p.ToNodeId = sNewID; }
                foreach (Weir p in Weirs ?? new List<Weir>()) { if (p.FromNodeId == sAssetID) p.FromNodeId = sNewID; if (p.ToNodeId == sAssetID) p.ToNodeId = sNewID; }
                foreach (Outlet p in Outlets ?? new List<Outlet>()) { if (p.FromNodeId == sAssetID) p.FromNodeId = sNewID; if (p.ToNodeId == sAssetID) p.ToNodeId = sNewID; }
                foreach (Subcatchment s in Subcatchments ?? new List<Subcatchment>())
                {
                    if (s.Outlet == sAssetID) s.Outlet = sNewID;
                    if (s.Groundwater != null && s.Groundwater.Node == sAssetID) s.Groundwater.Node = sNewID;
                }
            }
            return true;
        }

        /// <summary>Points the links' ends named in pLinkAssetList (From or To) at the node.</summary>
        public bool UpdateLinkFromToID(string sNodeID, List<AssetInfo> pLinkAssetList)
        {
            // A null or empty list, or one whose entries all lack an ID or a position, returns
            // false before any link is visited.
            if (pLinkAssetList == null || pLinkAssetList.Count < 1) return false;
            Dictionary<string, NodePosition> pEnds = new Dictionary<string, NodePosition>();
            foreach (AssetInfo p in pLinkAssetList)
                if (!string.IsNullOrEmpty(p.AssetID) && p.NodePosition != NodePosition.None) pEnds[p.AssetID] = p.NodePosition;
            if (pEnds.Count < 1) return false;
            // Shared by all five link lists. It looks the link up by ID, then sets the From end
            // for From and the To end for the only other position the map can hold.
            void Update(string sID, Action<string> pSetFrom, Action<string> pSetTo)
            {
                if (!pEnds.TryGetValue(sID ?? "", out NodePosition nPosition)) return;
                if (nPosition == NodePosition.From) pSetFrom(sNodeID); else pSetTo(sNodeID);
            }
            foreach (Conduit p in Conduits ?? new List<Conduit>()) Update(p.AssetId, s => p.FromNodeId = s, s => p.ToNodeId = s);
            foreach (Pump p in Pumps ?? new List<Pump>()) Update(p.AssetId, s => p.FromNodeId = s, s => p.ToNodeId = s);
            foreach (Orifice p in Orifices ?? new List<Orifice>()) Update(p.AssetId, s => p.FromNodeId = s, s => p.ToNodeId = s);
            foreach (Weir p in Weirs ?? new List<Weir>()) Update(p.AssetId, s => p.FromNodeId = s, s => p.ToNodeId = s);
            foreach (Outlet p in Outlets ?? new List<Outlet>()) Update(p.AssetId, s => p.FromNodeId = s, s => p.ToNodeId = s);
            // True means the request was usable, not that a link was found. IDs that are not in
            // the model are ignored.
            return true;
        }

        /// <summary>
        /// Checks what the engine would stop on: a link or subcatchment pointing at a missing node,
        /// a subcatchment without a known raingage, and the same ID on two nodes or two links.
        /// </summary>
        public bool ValidateModel(ref string sErrorMessage)
        {
            // Checks run in order and stop at the first problem, whose message is left in
            // sErrorMessage. On success the message is empty.
            sErrorMessage = "";
            HashSet<string> pNodes = new HashSet<string>();
            foreach (var n in GetNodes())
            {
                // All node types share one set, so a junction and an outfall with the same ID
                // count as a duplicate.
                if (!pNodes.Add(n.Asset.AssetId))
                {
                    sErrorMessage = "Node " + n.Asset.AssetId + " is duplicated.";
                    return false;
                }
            }
            HashSet<string> pLinks = new HashSet<string>();
            foreach (var l in GetLinks())
            {
                if (!pLinks.Add(l.Asset.AssetId))
                {
                    sErrorMessage = "Link " + l.Asset.AssetId + " is duplicated.";
                    return false;
                }
                // The node set is complete before any link is read, so an end naming a node of any
                // type passes.
                if (!pNodes.Contains(l.From ?? "") || !pNodes.Contains(l.To ?? ""))
                {
                    sErrorMessage = "Link " + l.Asset.AssetId + " refers to a node that doesn't exist.";
                    return false;
                }
            }
            // Each subcatchment is checked against the raingage IDs first, then against its
            // outlet.
            HashSet<string> pGages = GetRaingageIDSet();
            HashSet<string> pSubcatchments = new HashSet<string>((Subcatchments ?? new List<Subcatchment>()).Select(p => p.AssetId));
            foreach (Subcatchment s in Subcatchments ?? new List<Subcatchment>())
            {
                if (!pGages.Contains(s.Raingage ?? ""))
                {
                    sErrorMessage = "Subcatchment " + s.AssetId + " refers to a raingage that doesn't exist.";
                    return false;
                }
                // An outlet may be a node or another subcatchment, so both sets are consulted.
                if (!pNodes.Contains(s.Outlet ?? "") && !pSubcatchments.Contains(s.Outlet ?? ""))
                {
                    sErrorMessage = "Subcatchment " + s.AssetId + " drains to an outlet that doesn't exist.";
                    return false;
                }
            }
            return true;
        }

        #endregion

        /// <summary>Creates the asset and data lists that are missing.</summary>
        public void ForceInit()
        {
            // Each list is created only if it is null, so repeated calls keep existing contents.
            // OptionSimulation is the one non-list object created here; the climate and the rule
            // text are left as they are.
            Junctions ??= new List<Junction>(); Outfalls ??= new List<Outfall>(); Dividers ??= new List<Divider>(); Storages ??= new List<Storage>();
            Conduits ??= new List<Conduit>(); Pumps ??= new List<Pump>(); Orifices ??= new List<Orifice>(); Weirs ??= new List<Weir>(); Outlets ??= new List<Outlet>();
            Subcatchments ??= new List<Subcatchment>(); Raingages ??= new List<Raingage>(); Aquifers ??= new List<Aquifer>(); SnowPacks ??= new List<SnowPack>();
            Curves ??= new List<Curve>(); TimeSeries ??= new List<TimeSeries>(); Patterns ??= new List<Pattern>(); TimeEvents ??= new List<TimeEvent>();
            Transects ??= new List<Transect>(); Streets ??= new List<Street>(); Inlets ??= new List<Inlet>(); Pollutants ??= new List<Pollutant>();
            Landuses ??= new List<Landuse>(); LIDControls ??= new List<LIDControl>(); UHGroups ??= new List<UHGroup>(); InterfaceFiles ??= new List<InterfaceFile>();
            OptionSimulation ??= new OptionSimulation();
        }

        /// <summary>The list of a data object type (pattern, curve, time series ...); null for other types.</summary>
        private IList GetDataList(AssetIDType nType)
        {
            // Because ForceInit runs first, every listed type gets a list rather than null. Any
            // call also creates all the other missing lists as a side effect.
            ForceInit();
            switch (nType)
            {
                case AssetIDType.Pattern: return Patterns;
                case AssetIDType.Curve: return Curves;
                case AssetIDType.TimeSeries: return TimeSeries;
                case AssetIDType.Street: return Streets;
                case AssetIDType.Inlet: return Inlets;
                case AssetIDType.Transect: return Transects;
                case AssetIDType.Pollutant: return Pollutants;
                case AssetIDType.LandUse: return Landuses;
                case AssetIDType.Aquifer: return Aquifers;
                case AssetIDType.SnowPack: return SnowPacks;
                case AssetIDType.UH: return UHGroups;
                case AssetIDType.LIDControl: return LIDControls;
            }
            return null;
        }

        /// <summary>
        /// Reads AssetId by reflection on the runtime type. Null, or an object without that
        /// property, gives null.
        /// </summary>
        private static string GetAssetID(object pObj)
        {
            return pObj?.GetType().GetProperty("AssetId")?.GetValue(pObj, null) as string;
        }

        /// <summary>
        /// A linear search that returns the first object with the ID, or null. An unlisted type
        /// also gives null.
        /// </summary>
        public object GetObjectByID(AssetIDType nType, string sID)
        {
            IList pList = GetDataList(nType);
            if (pList == null) return null;
            foreach (object pObj in pList)
                if (GetAssetID(pObj) == sID) return pObj;
            return null;
        }

        /// <summary>Puts a data object in its list, replacing the one with the same ID.</summary>
        public bool SetObject(AssetIDType nType, object pObj)
        {
            IList pList = GetDataList(nType);
            string sID = GetAssetID(pObj);
            // The object must have a non-empty ID and be an instance of the list's element type. A
            // Curve passed as Pattern is therefore refused rather than making the list's Add
            // throw.
            if (pList == null || string.IsNullOrEmpty(sID) || !pList.GetType().GetGenericArguments()[0].IsInstanceOfType(pObj)) return false;
            // Only the first entry with the ID is replaced, at its position; with no match the
            // object is appended. Writing P2 into P1, P2, P3 replaces the middle entry, and P4
            // goes to the end.
            for (int i = 0; i < pList.Count; i++)
            {
                if (GetAssetID(pList[i]) != sID) continue;
                pList[i] = pObj;
                return true;
            }
            pList.Add(pObj);
            return true;
        }

        /// <summary>Clears the link ends that name a removed node.</summary>
        public bool RemoveNodeReference(HashSet<string> pNodeIDSet)
        {
            // A null set returns false. Any other set returns true whether or not a link changed.
            if (pNodeIDSet == null) return false;
            // Ends naming a removed node are set to an empty string, not null, and the other ends
            // are left alone. Both ends of one link can be cleared.
            void Clear(Func<string> pGetFrom, Action<string> pSetFrom, Func<string> pGetTo, Action<string> pSetTo)
            {
                if (pNodeIDSet.Contains(pGetFrom() ?? "")) pSetFrom("");
                if (pNodeIDSet.Contains(pGetTo() ?? "")) pSetTo("");
            }
            foreach (Conduit p in Conduits ?? new List<Conduit>()) Clear(() => p.FromNodeId, s => p.FromNodeId = s, () => p.ToNodeId, s => p.ToNodeId = s);
            foreach (Pump p in Pumps ?? new List<Pump>()) Clear(() => p.FromNodeId, s => p.FromNodeId = s, () => p.ToNodeId, s => p.ToNodeId = s);
            foreach (Orifice p in Orifices ?? new List<Orifice>()) Clear(() => p.FromNodeId, s => p.FromNodeId = s, () => p.ToNodeId, s => p.ToNodeId = s);
            foreach (Weir p in Weirs ?? new List<Weir>()) Clear(() => p.FromNodeId, s => p.FromNodeId = s, () => p.ToNodeId, s => p.ToNodeId = s);
            foreach (Outlet p in Outlets ?? new List<Outlet>()) Clear(() => p.FromNodeId, s => p.FromNodeId = s, () => p.ToNodeId, s => p.ToNodeId = s);
            return true;
        }

        /// <summary>The first active subcatchment that takes its rain from the gage; null if none.</summary>
        public Subcatchment GetActiveSubcatchmentForRaingage(string sRaingageID)
        {
            // Inactive subcatchments are skipped, and a null list gives null.
            return Subcatchments?.FirstOrDefault(p => p.Active && p.Raingage == sRaingageID);
        }

        #region Queries

        /// <summary>
        /// Only the node, link and subcatchment types listed are supported. Others, raingages
        /// included, give null.
        /// </summary>
        public HashSet<string> GetQueryIDList(SewerAssetType nAssetType, QueryInfo pQueryInfo)
        {
            switch (nAssetType)
            {
                case SewerAssetType.Junction: return QueryIDs(Junctions, pQueryInfo);
                case SewerAssetType.Outfall: return QueryIDs(Outfalls, pQueryInfo);
                case SewerAssetType.Divider: return QueryIDs(Dividers, pQueryInfo);
                case SewerAssetType.Storage: return QueryIDs(Storages, pQueryInfo);
                case SewerAssetType.Pump: return QueryIDs(Pumps, pQueryInfo);
                case SewerAssetType.Orifice: return QueryIDs(Orifices, pQueryInfo);
                case SewerAssetType.Weir: return QueryIDs(Weirs, pQueryInfo);
                case SewerAssetType.Outlet: return QueryIDs(Outlets, pQueryInfo);
                case SewerAssetType.Conduit: return QueryIDs(Conduits, pQueryInfo);
                case SewerAssetType.Subcatchment: return QueryIDs(Subcatchments, pQueryInfo);
            }
            return null;
        }

        private static HashSet<string> QueryIDs<T>(List<T> pList, QueryInfo pQueryInfo) where T : IAsset
        {
            // A missing list gives null, as does a null result from QueryList, so null means no
            // answer and an empty set means no match.
            if (pList == null) return null;
            var pResult = pList.QueryList(pQueryInfo, true, true);
            // The matching assets are reduced to their IDs, and repeated IDs collapse into one.
            return pResult == null ? null : new HashSet<string>(pResult.Select(p => p.AssetId));
        }

        /// <summary>
        /// For a query on the assets joined to nAssetType by nFieldType (SewerNodeFieldType for a
        /// node type, SewerLinkFieldType for a link type): each joined asset's ID mapped to the IDs
        /// of the nAssetType assets it is joined to. Upstream of a node are the links that end at
        /// it; upstream of a link is the node it starts from.
        /// </summary>
        public Dictionary<string, List<string>> GetConnectedDictionary(SewerAssetType nAssetType, int nFieldType, bool bActiveOnly)
        {
            Dictionary<string, List<string>> pConn = new Dictionary<string, List<string>>();
            // Empty keys or values are dropped. A key gets its list on first use and can gather
            // several values.
            void Add(string sKey, string sValue)
            {
                if (string.IsNullOrEmpty(sKey) || string.IsNullOrEmpty(sValue)) return;
                if (!pConn.TryGetValue(sKey, out List<string> pList)) pConn[sKey] = pList = new List<string>();
                pList.Add(sValue);
            }

            // The asset type's output section picks the branch. Types that are neither nodes nor
            // links return null, not an empty map.
            SWMMOutputSectionType nSection = GetOutputSectionType((int)nAssetType);
            if (nSection == SWMMOutputSectionType.Node)
            {
                string sField = ((SewerNodeFieldType)nFieldType).ToString();
                HashSet<string> pBase = GetHashSet(nAssetType, bActiveOnly);
                // For this field, subcatchments are keyed by their own ID with the node they drain
                // to as value. The field names no direction and no link type.
                if (sField == nameof(SewerNodeFieldType.Connected_Subcatchment))
                {
                    foreach (Subcatchment s in Subcatchments ?? new List<Subcatchment>())
                        if ((!bActiveOnly || s.Active) && pBase.Contains(s.Outlet ?? "")) Add(s.AssetId, s.Outlet);
                    return pConn;
                }
                // Other field names have the form Direction_LinkType: Upstream_Conduit splits into
                // Upstream and Conduit. A name without an underscore makes Substring throw.
                string sDirection = sField.Split('_')[0];
                string sLinkType = sField.Substring(sDirection.Length + 1);
                foreach (var l in GetLinks())
                {
                    // The link type is matched by its enumeration name against the text after the
                    // underscore.
                    if (l.Type.ToString() != sLinkType || (bActiveOnly && !l.Asset.Active)) continue;
                    // A link upstream of the node ends at it; a downstream link starts from it.
                    if (sDirection != "Downstream" && pBase.Contains(l.To ?? "")) Add(l.Asset.AssetId, l.To);
                    // Direction text other than Upstream or Downstream adds both ends, so a link
                    // between two base nodes is listed with each of them.
                    if (sDirection != "Upstream" && pBase.Contains(l.From ?? "")) Add(l.Asset.AssetId, l.From);
                }
            }
            else if (nSection == SWMMOutputSectionType.Link)
            {
                // Here the field names a node type, as in Upstream_Junction. The roles flip: keys
                // are node IDs and values are the links of nAssetType joined to them.
                string sField = ((SewerLinkFieldType)nFieldType).ToString();
                string sDirection = sField.Split('_')[0];
                string sNodeType = sField.Substring(sDirection.Length + 1);
                Dictionary<string, SewerAssetType> pNodeTypes = new Dictionary<string, SewerAssetType>();
                // A table of node types by ID lets each link end be checked against the wanted
                // node type. A repeated node ID keeps the type of the last node.
                foreach (var n in GetNodes()) pNodeTypes[n.Asset.AssetId] = n.Type;
                foreach (var l in GetLinks())
                {
                    if (l.Type != nAssetType || (bActiveOnly && !l.Asset.Active)) continue;
                    // The node a link starts from lies upstream of it. With Upstream_Junction, a
                    // conduit starting at junction J1 adds that conduit's ID under J1.
                    if (sDirection != "Downstream" && l.From != null && pNodeTypes.TryGetValue(l.From, out var nFrom) && nFrom.ToString() == sNodeType) Add(l.From, l.Asset.AssetId);
                    if (sDirection != "Upstream" && l.To != null && pNodeTypes.TryGetValue(l.To, out var nTo) && nTo.ToString() == sNodeType) Add(l.To, l.Asset.AssetId);
                }
            }
            else return null;
            return pConn;
        }

        /// <summary>
        /// Property names to hide for an asset type, from the property-grid category groups the
        /// project shows (PropertyVisible: 0 geometry, 1 hydraulic, 2 quality, 5 output, 6 summary).
        /// </summary>
        public static HashSet<string> GetHiddenFields(SewerAssetType nAssetType, bool[] bCatVisible)
        {
            // A fresh instance is inspected, so the result depends only on the type, not on any
            // asset's values. Types GetNewAssetObject does not create, or a null array, give null.
            object pAsset = GetNewAssetObject((int)nAssetType);
            if (pAsset == null || bCatVisible == null) return null;
            HashSet<string> pHidden = new HashSet<string>();
            foreach (PropertyDescriptor pProperty in TypeDescriptor.GetProperties(pAsset))
            {
                int nCat = GetSewerCategoryType(pProperty.Category);
                // Properties whose category maps to no group, or to an index past the array, are
                // never hidden. For {true, false}, only the hydraulic properties are hidden.
                if (nCat < 0 || nCat >= bCatVisible.Length || bCatVisible[nCat]) continue;
                pHidden.Add(pProperty.Name);
            }
            return pHidden;
        }

        private static int GetSewerCategoryType(string sCategory)
        {
            // Order matters. The Summary and Output prefixes are tested before the word searches,
            // so Output Hydraulic maps to 5, and Geometry wins when a category names several
            // groups.
            if (string.IsNullOrEmpty(sCategory)) return -1;
            if (sCategory.StartsWith("Summary", StringComparison.OrdinalIgnoreCase)) return 6;
            if (sCategory.StartsWith("Output", StringComparison.OrdinalIgnoreCase)) return 5;
            if (sCategory.IndexOf("Geometry", StringComparison.OrdinalIgnoreCase) >= 0) return 0;
            // Treatment categories share group 2 with quality.
            if (sCategory.IndexOf("Quality", StringComparison.OrdinalIgnoreCase) >= 0 || sCategory.IndexOf("Treatment", StringComparison.OrdinalIgnoreCase) >= 0) return 2;
            if (sCategory.IndexOf("Hydraulic", StringComparison.OrdinalIgnoreCase) >= 0) return 1;
            return -1;
        }

        #endregion

        #region CSV

        /// <summary>
        /// Writes one CSV per asset type into sFolder: the ID and the current time step's output
        /// properties, and with bIncludeSummary the run summary too.
        /// </summary>
        public bool ExportOutputToCSV(string sFolder, bool bIncludeSummary = false)
        {
            try
            {
                // Creates the folder if it is absent. Existing files with the same names are
                // overwritten.
                Directory.CreateDirectory(sFolder);
                // The && chain stops at the first false, but ExportAssetOutput only returns true
                // or throws. An exception therefore ends the export with false, and files written
                // before it stay on disk.
                return ExportAssetOutput(Junctions, Path.Combine(sFolder, "Junction.csv"), bIncludeSummary) &&
                    ExportAssetOutput(Outfalls, Path.Combine(sFolder, "Outfall.csv"), bIncludeSummary) &&
                    ExportAssetOutput(Dividers, Path.Combine(sFolder, "Divider.csv"), bIncludeSummary) &&
                    ExportAssetOutput(Storages, Path.Combine(sFolder, "Storage.csv"), bIncludeSummary) &&
                    ExportAssetOutput(Conduits, Path.Combine(sFolder, "Conduit.csv"), bIncludeSummary) &&
                    ExportAssetOutput(Pumps, Path.Combine(sFolder, "Pump.csv"), bIncludeSummary) &&
                    ExportAssetOutput(Orifices, Path.Combine(sFolder, "Orifice.csv"), bIncludeSummary) &&
                    ExportAssetOutput(Weirs, Path.Combine(sFolder, "Weir.csv"), bIncludeSummary) &&
                    ExportAssetOutput(Outlets, Path.Combine(sFolder, "Outlet.csv"), bIncludeSummary) &&
                    ExportAssetOutput(Subcatchments, Path.Combine(sFolder, "Subcatchment.csv"), bIncludeSummary);
            }
            catch
            {
                return false;
            }
        }

        private static bool ExportAssetOutput<T>(List<T> pAssets, string sFile, bool bIncludeSummary) where T : IAsset
        {
            // A null list writes no file and counts as success.
            if (pAssets == null) return true;
            // Columns are AssetId plus every property whose category starts with Output, and with
            // bIncludeSummary those starting with Summary, in TypeDescriptor order. The header row
            // uses display names.
            var pProperties = TypeDescriptor.GetProperties(typeof(T)).Cast<PropertyDescriptor>()
                .Where(p => p.Name == "AssetId" || (p.Category ?? "").StartsWith("Output", StringComparison.OrdinalIgnoreCase)
                    || (bIncludeSummary && (p.Category ?? "").StartsWith("Summary", StringComparison.OrdinalIgnoreCase)))
                .ToList();
            // The file is UTF-8 without a byte-order mark and uses invariant culture, so numbers
            // get a dot decimal separator whatever the machine's locale.
            using (var pWriter = new StreamWriter(sFile, false, new UTF8Encoding(false)))
            using (var pCsv = new CsvHelper.CsvWriter(pWriter, System.Globalization.CultureInfo.InvariantCulture, false))
            {
                foreach (var p in pProperties) pCsv.WriteField(p.DisplayName);
                pCsv.NextRecord();
                foreach (T pAsset in pAssets)
                {
                    // Each asset is written with display units turned off, so every row shares the
                    // same units whatever was shown on screen. The finally block restores the
                    // earlier setting even when a write throws.
                    bool bDisplayUnit = pAsset.DisplayUnit;
                    try
                    {
                        pAsset.SetDisplayUnit(false);
                        foreach (var p in pProperties) pCsv.WriteField(p.GetValue(pAsset));
                        pCsv.NextRecord();
                    }
                    finally
                    {
                        pAsset.SetDisplayUnit(bDisplayUnit);
                    }
                }
            }
            return true;
        }

        #endregion
    }
}
