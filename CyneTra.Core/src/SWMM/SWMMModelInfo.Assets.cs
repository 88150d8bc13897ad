/*
 * Answers queries about the model's assets, mostly by scanning the typed asset lists again on
 * every call. GetNodes and GetLinks are the shared path: they walk the node and link lists in a
 * fixed order, skip null lists, and yield tuples that carry the type with either the position and
 * invert or the end-node IDs. Dictionaries and sets are built fresh on each call, so they match
 * the lists as they are at that moment, and each call costs a full pass. Raingages have no entry
 * in GetAssetList, so every method that accepts SewerAssetType.Raingage handles that type before
 * calling it. GetModelElmInfo changes the asset it finds and may also add an entry to the
 * InfoTable passed in.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Editor.SWMM;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.Core.SWMM
{
    /// <summary>
    /// Lookups over the model's assets: by ID, by type, and along the links' end nodes.
    /// </summary>
    public partial class SWMMModelInfo
    {
        #region Enumerations

        /// <summary>A node with its type, map position and invert elevation.</summary>
        private IEnumerable<(IAsset Asset, SewerAssetType Type, double X, double Y, double Invert)> GetNodes()
        {
            // Node lists are walked as junctions, outfalls, dividers, then storages. The
            // first-match scans below therefore resolve an ID found in two lists to the earlier
            // list, for example a junction before an outfall. Each node's Elevation becomes the
            // tuple's Invert.
            if (Junctions != null) foreach (Junction p in Junctions) yield return (p, SewerAssetType.Junction, p.X, p.Y, p.Elevation);
            if (Outfalls != null) foreach (Outfall p in Outfalls) yield return (p, SewerAssetType.Outfall, p.X, p.Y, p.Elevation);
            if (Dividers != null) foreach (Divider p in Dividers) yield return (p, SewerAssetType.Divider, p.X, p.Y, p.Elevation);
            if (Storages != null) foreach (Storage p in Storages) yield return (p, SewerAssetType.Storage, p.X, p.Y, p.Elevation);
        }

        /// <summary>A link with its type and end nodes.</summary>
        private IEnumerable<(IAsset Asset, SewerAssetType Type, string From, string To)> GetLinks()
        {
            // Conduits come first, so a conduit wins over a pump, orifice, weir or outlet with the
            // same ID in FindLink and GetAssetTypeByID. From and To are copied as stored and are
            // not checked against existing node IDs.
            if (Conduits != null) foreach (Conduit p in Conduits) yield return (p, SewerAssetType.Conduit, p.FromNodeId, p.ToNodeId);
            if (Pumps != null) foreach (Pump p in Pumps) yield return (p, SewerAssetType.Pump, p.FromNodeId, p.ToNodeId);
            if (Orifices != null) foreach (Orifice p in Orifices) yield return (p, SewerAssetType.Orifice, p.FromNodeId, p.ToNodeId);
            if (Weirs != null) foreach (Weir p in Weirs) yield return (p, SewerAssetType.Weir, p.FromNodeId, p.ToNodeId);
            if (Outlets != null) foreach (Outlet p in Outlets) yield return (p, SewerAssetType.Outlet, p.FromNodeId, p.ToNodeId);
        }

        /// <summary>
        /// Yields nodes, then links, then subcatchments; raingages are not included.
        /// </summary>
        private IEnumerable<IAsset> GetAllAssets()
        {
            foreach (var n in GetNodes()) yield return n.Asset;
            foreach (var l in GetLinks()) yield return l.Asset;
            if (Subcatchments != null) foreach (Subcatchment p in Subcatchments) yield return p;
        }

        /// <summary>The asset list of one type, or null for a type without a list.</summary>
        private IEnumerable<IAsset> GetAssetList(SewerAssetType nAssetType)
        {
            // Typed lists are returned through IEnumerable covariance, so nothing is copied.
            // Raingage and any other unlisted type fall through to null, and callers must handle
            // that null.
            switch (nAssetType)
            {
                case SewerAssetType.Junction: return Junctions;
                case SewerAssetType.Outfall: return Outfalls;
                case SewerAssetType.Divider: return Dividers;
                case SewerAssetType.Storage: return Storages;
                case SewerAssetType.Pump: return Pumps;
                case SewerAssetType.Orifice: return Orifices;
                case SewerAssetType.Weir: return Weirs;
                case SewerAssetType.Outlet: return Outlets;
                case SewerAssetType.Conduit: return Conduits;
                case SewerAssetType.Subcatchment: return Subcatchments;
            }
            return null;
        }

        #endregion

        #region Dictionaries

        /// <summary>
        /// A null list gives an empty dictionary, never null. Items with a null ID or rejected by
        /// the filter are skipped. A repeated ID keeps the last item, so [J1→A, J1→B] yields {J1:
        /// B}, which is the opposite of the first-match scans. Keys are compared with the default
        /// case-sensitive comparer.
        /// </summary>
        private static Dictionary<string, T> ToDictionary<T>(List<T> pList, Func<T, string> pGetID, Func<T, bool> pFilter = null)
        {
            Dictionary<string, T> pDict = new Dictionary<string, T>();
            if (pList == null) return pDict;
            foreach (T item in pList)
            {
                string sID = pGetID(item);
                if (sID == null || (pFilter != null && !pFilter(item))) continue;
                pDict[sID] = item;
            }
            return pDict;
        }

        public Dictionary<string, Junction> GetJunctionDictionary(bool bActiveOnly = false)
        {
            // With bActiveOnly false the filter passes everything; with true only junctions whose
            // Active is set are kept.
            return ToDictionary(Junctions, p => p.AssetId, p => !bActiveOnly || p.Active);
        }

        public Dictionary<string, Outfall> GetOutfallDictionary() { return ToDictionary(Outfalls, p => p.AssetId); }
        public Dictionary<string, Divider> GetDividerDictionary() { return ToDictionary(Dividers, p => p.AssetId); }
        public Dictionary<string, Storage> GetStorageDictionary() { return ToDictionary(Storages, p => p.AssetId); }
        public Dictionary<string, Conduit> GetPipeDictionary() { return ToDictionary(Conduits, p => p.AssetId); }
        public Dictionary<string, Pump> GetPumpDictionary() { return ToDictionary(Pumps, p => p.AssetId); }
        public Dictionary<string, Orifice> GetOrificeDictionary() { return ToDictionary(Orifices, p => p.AssetId); }
        public Dictionary<string, Weir> GetWeirDictionary() { return ToDictionary(Weirs, p => p.AssetId); }
        public Dictionary<string, Outlet> GetOutletDictionary() { return ToDictionary(Outlets, p => p.AssetId); }
        public Dictionary<string, Subcatchment> GetSubcatchmentDictionary() { return ToDictionary(Subcatchments, p => p.AssetId); }
        public Dictionary<string, Raingage> GetRaingageDictionary() { return ToDictionary(Raingages, p => p.AssetId); }

        /// <summary>
        /// The typed dictionary is copied into a second one whose values are typed as object, so
        /// building it takes two passes.
        /// </summary>
        public Dictionary<string, object> GetCurveDictionary() { return ToDictionary(Curves, p => p.AssetId).ToDictionary(p => p.Key, p => (object)p.Value); }
        public Dictionary<string, object> GetPatternDictionary() { return ToDictionary(Patterns, p => p.AssetId).ToDictionary(p => p.Key, p => (object)p.Value); }
        public Dictionary<string, object> GetTimeSeriesDictionary() { return ToDictionary(TimeSeries, p => p.AssetId).ToDictionary(p => p.Key, p => (object)p.Value); }
        public Dictionary<string, object> GetUHGroupDictionary() { return ToDictionary(UHGroups, p => p.AssetId).ToDictionary(p => p.Key, p => (object)p.Value); }

        /// <summary>All nodes as graph nodes at their map position.</summary>
        public Dictionary<string, GraphTree.Node> GetNodeDictionary(bool bActiveOnly = false)
        {
            // Nodes from later lists overwrite earlier ones with the same ID, so a storage
            // replaces a junction here even though the scans below return the junction.
            Dictionary<string, GraphTree.Node> pDict = new Dictionary<string, GraphTree.Node>();
            foreach (var n in GetNodes())
            {
                if (bActiveOnly && !n.Asset.Active) continue;
                // The node keeps only its ID and map X, Y; type and invert are dropped.
                pDict[n.Asset.AssetId] = new GraphTree.Node(n.Asset.AssetId, n.X, n.Y);
            }
            return pDict;
        }

        public Dictionary<string, bool> GetNodeStatusDictionary()
        {
            Dictionary<string, bool> pDict = new Dictionary<string, bool>();
            // Every node is included, with Active mapped to its value rather than used as a
            // filter.
            foreach (var n in GetNodes()) pDict[n.Asset.AssetId] = n.Asset.Active;
            return pDict;
        }

        public Dictionary<string, bool> GetLinkStatusDictionary()
        {
            Dictionary<string, bool> pDict = new Dictionary<string, bool>();
            // As with nodes, every link is included, and a repeated ID keeps the link from the
            // later list.
            foreach (var l in GetLinks()) pDict[l.Asset.AssetId] = l.Asset.Active;
            return pDict;
        }

        public Dictionary<string, string> GetDescriptionDictionary(SewerAssetType nAssetType)
        {
            Dictionary<string, string> pDict = new Dictionary<string, string>();
            // Raingages are handled first because GetAssetList has no Raingage case and would
            // return null, which would leave the dictionary empty.
            if (nAssetType == SewerAssetType.Raingage)
            {
                if (Raingages != null) foreach (Raingage p in Raingages) pDict[p.AssetId] = p.Description;
                return pDict;
            }
            // A type with no list gives an empty dictionary.
            IEnumerable<IAsset> pList = GetAssetList(nAssetType);
            if (pList != null) foreach (IAsset p in pList) pDict[p.AssetId] = p.Description;
            return pDict;
        }

        public string GetAssetDescription(SewerAssetType nAssetType, string sAssetID)
        {
            // Each call rebuilds the full dictionary for the type. The ?? "" guard keeps a null ID
            // away from TryGetValue, which throws on a null key. An unknown ID leaves sDescription
            // null.
            GetDescriptionDictionary(nAssetType).TryGetValue(sAssetID ?? "", out string sDescription);
            return sDescription;
        }

        /// <summary>IDs of the nodes (true) or of the links (false).</summary>
        public HashSet<string> GetIDSet(bool bIsNode)
        {
            // The ID set is built from the same ordered scan, so an ID repeated across lists
            // appears once.
            if (bIsNode) return new HashSet<string>(GetNodes().Select(n => n.Asset.AssetId));
            return new HashSet<string>(GetLinks().Select(l => l.Asset.AssetId));
        }

        public HashSet<string> GetRaingageIDSet()
        {
            // A null raingage list gives an empty set.
            return new HashSet<string>((Raingages ?? new List<Raingage>()).Select(p => p.AssetId));
        }

        public HashSet<string> GetHashSet(SewerAssetType nAssetType, bool bActiveOnly = false)
        {
            // For raingages, bActiveOnly has no effect.
            if (nAssetType == SewerAssetType.Raingage) return GetRaingageIDSet();
            // A type without a list gives an empty set instead of null.
            IEnumerable<IAsset> pList = GetAssetList(nAssetType) ?? new List<IAsset>();
            return new HashSet<string>(pList.Where(p => !bActiveOnly || p.Active).Select(p => p.AssetId));
        }

        #endregion

        #region Finding assets

        /// <summary>
        /// The asset of a type with its display settings applied: result time step, flow unit,
        /// unit display and, when an InfoTable is given, its element info. Null when not found.
        /// </summary>
        public object GetModelElmInfo(SewerAssetType nAssetType, string sAssetID, int nTimeStep = 0, bool bDisplayUnit = true, InfoTable pInfoTable = null, UnitInfo[] pUnitInfos = null)
        {
            // The raingage is returned as found, without the time step, unit or info settings
            // applied below.
            if (nAssetType == SewerAssetType.Raingage)
                return Raingages?.FirstOrDefault(p => p.AssetId == sAssetID);

            IEnumerable<IAsset> pList = GetAssetList(nAssetType);
            // The ID match is exact and case-sensitive, and the first match wins.
            IAsset pAsset = pList?.FirstOrDefault(p => p.AssetId == sAssetID);
            if (pAsset == null) return null;

            // The settings are applied to the found asset itself before it is returned. The
            // UnitInfos write just below runs even when pUnitInfos is null, so on a class with
            // that property it replaces any earlier value with null.
            pAsset.SetTimeStep(nTimeStep);
            pAsset.SetFlowUnit((int)GetFlowUnit());
            pAsset.SetDisplayUnit(bDisplayUnit);
            // UnitInfos and ElmInfo are not on IAsset, so they are set through the property of
            // that name where the class has one.
            SetProperty(pAsset, "UnitInfos", pUnitInfos);
            // The InfoTable is changed in place: a null ElmInfos gets a new dictionary, and a
            // missing or null entry for the ID gets a new ElementInfo. The table and the asset
            // then hold the same ElementInfo instance.
            if (pInfoTable != null)
            {
                if (pInfoTable.ElmInfos == null) pInfoTable.ElmInfos = new Dictionary<string, ElementInfo>();
                if (!pInfoTable.ElmInfos.TryGetValue(sAssetID, out ElementInfo pElmInfo) || pElmInfo == null)
                    pInfoTable.ElmInfos[sAssetID] = pElmInfo = new ElementInfo();
                SetProperty(pAsset, "ElmInfo", pElmInfo);
            }
            return pAsset;
        }

        private static void SetProperty(object pTarget, string sName, object oValue)
        {
            // GetProperty matches the name case-sensitively among public properties. A missing or
            // read-only property is skipped without error, but a value of the wrong type makes
            // SetValue throw.
            var pProperty = pTarget.GetType().GetProperty(sName);
            if (pProperty != null && pProperty.CanWrite) pProperty.SetValue(pTarget, oValue, null);
        }

        /// <summary>Finds a link by ID (case-insensitive): its type, exact ID and end nodes.</summary>
        public bool FindLink(string sID, ref int nAssetType, ref string sAssetID, ref string sFromID, ref string sToID)
        {
            // The ref outputs are written only when a link matches and are left untouched on
            // false. The match ignores case, but the stored spelling is returned: "c1" finds "C1"
            // and sets sAssetID to "C1".
            if (string.IsNullOrEmpty(sID)) return false;
            foreach (var l in GetLinks())
            {
                if (!string.Equals(l.Asset.AssetId, sID, StringComparison.OrdinalIgnoreCase)) continue;
                nAssetType = (int)l.Type;
                sAssetID = l.Asset.AssetId;
                sFromID = l.From;
                sToID = l.To;
                return true;
            }
            return false;
        }

        /// <summary>Finds a node by ID (case-insensitive): its type and exact ID.</summary>
        public bool FindNode(string sID, ref int nAssetType, ref string sAssetID)
        {
            // Same case-insensitive rule as FindLink. The outputs change only on a match, and
            // coordinates are not returned.
            if (string.IsNullOrEmpty(sID)) return false;
            foreach (var n in GetNodes())
            {
                if (!string.Equals(n.Asset.AssetId, sID, StringComparison.OrdinalIgnoreCase)) continue;
                nAssetType = (int)n.Type;
                sAssetID = n.Asset.AssetId;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike the other FindNode overload, this one matches the ID exactly, because it
        /// delegates to GetNodeCoordinates.
        /// </summary>
        public bool FindNode(string sID, ref double rX, ref double rY)
        {
            return GetNodeCoordinates(sID, ref rX, ref rY);
        }

        public bool GetNodeCoordinates(string sID, ref double rX, ref double rY)
        {
            if (string.IsNullOrEmpty(sID)) return false;
            foreach (var n in GetNodes())
            {
                // The comparison is exact and case-sensitive, so "j1" will not find "J1".
                if (n.Asset.AssetId != sID) continue;
                rX = n.X;
                rY = n.Y;
                return true;
            }
            return false;
        }

        /// <summary>The node's SewerAssetType as int; -1 when no node has the ID.</summary>
        public int GetNodeAssetTypeByID(string sID)
        {
            // The scan follows node list order. A null or unknown ID matches nothing and gives -1.
            foreach (var n in GetNodes())
                if (n.Asset.AssetId == sID) return (int)n.Type;
            return -1;
        }

        /// <summary>The SewerAssetType of any node, link, subcatchment or raingage; -1 if none.</summary>
        public int GetAssetTypeByID(string sID)
        {
            // Lookup order is nodes, then links, then subcatchments, then raingages, and the first
            // hit wins. A non-negative node type is returned immediately.
            int nType = GetNodeAssetTypeByID(sID);
            if (nType >= 0) return nType;
            foreach (var l in GetLinks())
                if (l.Asset.AssetId == sID) return (int)l.Type;
            if (Subcatchments != null && Subcatchments.Any(p => p.AssetId == sID)) return (int)SewerAssetType.Subcatchment;
            if (Raingages != null && Raingages.Any(p => p.AssetId == sID)) return (int)SewerAssetType.Raingage;
            return -1;
        }

        /// <summary>The invert elevation of a node; 0 when not found.</summary>
        public double GetNodeInvertElevation(string sID)
        {
            // Returns the first node's Elevation. A missing node also gives 0, so 0 cannot tell
            // "not found" from a real invert of 0.
            foreach (var n in GetNodes())
                if (n.Asset.AssetId == sID) return n.Invert;
            return 0;
        }

        public double GetNodeElevation(string sID)
        {
            // Returns the same value as GetNodeInvertElevation.
            return GetNodeInvertElevation(sID);
        }

        /// <summary>IDs of the links that start or end at the node.</summary>
        public bool FindAdjacentLinks(string sID, ref List<string> pList)
        {
            // Only a null or empty ID returns false. Otherwise pList is replaced with a new list,
            // not appended to, and a node with no links still returns true with an empty list. A
            // link whose both ends are the node appears once.
            if (string.IsNullOrEmpty(sID)) return false;
            pList = GetLinks().Where(l => l.From == sID || l.To == sID).Select(l => l.Asset.AssetId).ToList();
            return true;
        }

        /// <summary>True when the link starts or ends at the node.</summary>
        public bool IsConnected(string sLinkID, string sNodeID)
        {
            // Both IDs are compared exactly. An unknown link ID, or a node at neither end, gives
            // false.
            return GetLinks().Any(l => l.Asset.AssetId == sLinkID && (l.From == sNodeID || l.To == sNodeID));
        }

        /// <summary>
        /// The zero-based index of the asset in its section of the binary output, and for a conduit
        /// its full depth and full-flow capacity; -1 when not found.
        /// </summary>
        public int GetNetworkIndex(string sID, int nAssetType, ref double rMaxDepth, ref double rMaxQ)
        {
            // A type without a list, such as Raingage, or an unknown ID returns -1 before either
            // ref value is written.
            IAsset pAsset = GetAssetList((SewerAssetType)nAssetType)?.FirstOrDefault(p => p.AssetId == sID);
            if (pAsset == null) return -1;
            // Only conduits write rMaxDepth and rMaxQ, so for other link and node types the
            // caller's values are left as they were.
            if (pAsset is Conduit pConduit)
            {
                rMaxDepth = pConduit.XSection?.G1 ?? 0;
                // The summary value is read only when the array is long enough to hold that index;
                // otherwise 0.
                rMaxQ = pConduit.Summary != null && pConduit.Summary.Length > SWMM_Summary_Link_Max_CapacityFull_Index ? pConduit.Summary[SWMM_Summary_Link_Max_CapacityFull_Index] : 0;
            }
            return pAsset.NetworkIndex;
        }

        /// <summary>Upstream and downstream invert elevations of each conduit.</summary>
        public Dictionary<string, (double, double)> GetLinkInverts(bool bActiveOnly = false)
        {
            Dictionary<string, (double, double)> pDict = new Dictionary<string, (double, double)>();
            if (Conduits == null) return pDict;
            // When offsets are depths, each end's offset is added to its node's invert. For
            // example, an inlet offset of 0.5 at a node with invert 100 gives 100.5. Otherwise the
            // offsets are used as they are. A missing end node adds 0.
            bool bDepth = IsDepthOffset();
            foreach (Conduit p in Conduits)
            {
                if (bActiveOnly && !p.Active) continue;
                double rUp = p.InletOffset, rDown = p.OutletOffset;
                if (bDepth)
                {
                    rUp += GetNodeInvertElevation(p.FromNodeId);
                    rDown += GetNodeInvertElevation(p.ToNodeId);
                }
                // A repeated conduit ID keeps the last conduit's pair.
                pDict[p.AssetId] = (rUp, rDown);
            }
            return pDict;
        }

        /// <summary>Slope of each conduit from its inverts and length; 0 for a zero length.</summary>
        public Dictionary<string, double> GetLinkSlopes(bool bActiveOnly = false)
        {
            Dictionary<string, double> pDict = new Dictionary<string, double>();
            Dictionary<string, (double, double)> pInverts = GetLinkInverts(bActiveOnly);
            foreach (Conduit p in Conduits ?? new List<Conduit>())
            {
                // Conduits dropped by the active filter have no inverts and are skipped here too.
                if (!pInverts.TryGetValue(p.AssetId, out var rInverts)) continue;
                // The slope is upstream minus downstream invert over length: (100.5 − 99.5) / 200
                // = 0.005, positive when the pipe falls toward its To node. A zero or negative
                // length gives 0 instead of dividing.
                pDict[p.AssetId] = p.Length > 0 ? (rInverts.Item1 - rInverts.Item2) / p.Length : 0;
            }
            return pDict;
        }

        #endregion
    }
}
