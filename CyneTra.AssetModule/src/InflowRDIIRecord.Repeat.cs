/*
 * Moves RDII settings between the model's node lists and a flat list of rows that each carry the
 * owning asset's id. GetList reads the one RDII object per asset into a row, and SaveData first
 * clears RDII on every asset in the list, then sets it again from the rows whose asset id it can
 * find. Unlike dry-weather flow, each asset holds at most one RDII, so saving replaces rather than
 * appends. The same five list types as the DWF version are accepted; any other list type gets an
 * empty list or no change.
 */
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.SWMM;
using CyneTra.Editor.SWMM;

namespace CyneTra.AssetModule
{
    //RDII
    public class InflowRDIIRecord : RDII
    {
        /// <summary>
        /// Key used by SaveData to find the asset; null or empty ids are skipped on save.
        /// </summary>
        public string AssetId { get; set; }

        public InflowRDIIRecord()
        {
            new InflowRDIIRecord("", new RDII());
        }

        /// <summary>
        /// Copies the three RDII properties that GetRec copies back, so an unchanged row saves the
        /// same values; pRec must not be null.
        /// </summary>
        public InflowRDIIRecord(string sAssetId, RDII pRec)
        {
            AssetId = sAssetId;
            Descript = pRec.Descript;
            UHgroup = pRec.UHgroup;
            SewerArea = pRec.SewerArea; 
        }

        /// <summary>
        /// Returns a copy of the record, so after SaveData the node and the grid row stay apart.
        /// </summary>
        public RDII GetRec()
        {
            return new RDII { Descript = Descript, UHgroup = UHgroup, SewerArea = SewerArea };
        }

        /// <summary>
        /// Dispatches on the runtime type; null or an unlisted type returns an empty list. Each
        /// as-cast selects a typed overload by its static type.
        /// </summary>
        public static List<InflowRDIIRecord> GetList(object pList)
        {
            if (pList == null) return new List<InflowRDIIRecord>();
            if (pList is List<Junction>) return GetList(pList as List<Junction>);
            if (pList is List<Outfall>) return GetList(pList as List<Outfall>);
            if (pList is List<Divider>) return GetList(pList as List<Divider>);
            if (pList is List<Storage>) return GetList(pList as List<Storage>);
            if (pList is List<InflowRec>) return GetList(pList as List<InflowRec>);
            return new List<InflowRDIIRecord>();
        }

        /// <summary>
        /// Gives at most one row per asset, because Inflows.RDII is a single object; assets without
        /// Inflows or RDII add no row. The Junction, Outfall, Divider and Storage overloads below
        /// do the same.
        /// </summary>
        public static List<InflowRDIIRecord> GetList(List<InflowRec> pList)
        {
            var L = new List<InflowRDIIRecord>();
            if (pList == null || pList.Count < 1) return L;
            foreach (var a in pList)
            {
                if (a == null || a.Inflows == null || a.Inflows.RDII == null) continue;
                L.Add(new InflowRDIIRecord(a.AssetId, a.Inflows.RDII));
            }
            return L;
        }

        public static List<InflowRDIIRecord> GetList(List<Junction> pList)
        {
            var L = new List<InflowRDIIRecord>();
            if (pList == null || pList.Count < 1) return L;
            foreach (var a in pList)
            {
                if (a == null || a.Inflows == null || a.Inflows.RDII == null) continue;
                L.Add(new InflowRDIIRecord(a.AssetId, a.Inflows.RDII));
            }
            return L;
        }

        public static List<InflowRDIIRecord> GetList(List<Outfall> pList)
        {
            var L = new List<InflowRDIIRecord>();
            if (pList == null || pList.Count < 1) return L;
            foreach (var a in pList)
            {
                if (a == null || a.Inflows == null || a.Inflows.RDII == null) continue;
                L.Add(new InflowRDIIRecord(a.AssetId, a.Inflows.RDII));
            }
            return L;
        }

        public static List<InflowRDIIRecord> GetList(List<Divider> pList)
        {
            var L = new List<InflowRDIIRecord>();
            if (pList == null || pList.Count < 1) return L;
            foreach (var a in pList)
            {
                if (a == null || a.Inflows == null || a.Inflows.RDII == null) continue;
                L.Add(new InflowRDIIRecord(a.AssetId, a.Inflows.RDII));
            }
            return L;
        }

        public static List<InflowRDIIRecord> GetList(List<Storage> pList)
        {
            var L = new List<InflowRDIIRecord>();
            if (pList == null || pList.Count < 1) return L;
            foreach (var a in pList)
            {
                if (a == null || a.Inflows == null || a.Inflows.RDII == null) continue;
                L.Add(new InflowRDIIRecord(a.AssetId, a.Inflows.RDII));
            }
            return L;
        }

        /// <summary>
        /// Order matters here as in the DWF version: RDII is cleared on all assets first, so assets
        /// without a matching row end with none.
        /// </summary>
        public static void SaveData(object pList, List<InflowRDIIRecord> pRecList)
        {
            if (pList == null) return;
            if (pList is List<Junction>)
            {
                var L = pList as List<Junction>;
                // Sets RDII to null on every asset that has one, so a null or empty pRecList
                // leaves no RDII in the list.
                L.Where(p => p.Inflows != null && p.Inflows.RDII != null).ToList().ForEach(p => p.Inflows.RDII = null); 
                if (pRecList == null || pRecList.Count < 1) return;               
                var _AList = SWMMModelInfo.GetAssetDictionary(pList);
                if (_AList == null) return;
                var AList = (_AList as Dictionary<string, Junction>);
                foreach (var a in pRecList)
                {
                    if (a == null) continue;
                    // Since && binds tighter than ||, a row is skipped when AssetId is empty, or
                    // when UHgroup is empty and SewerArea is at most 0. A row with UHgroup empty
                    // and SewerArea 2.5 is still saved, as is one with UHgroup set and SewerArea
                    // 0.
                    if (string.IsNullOrEmpty(a.AssetId) || string.IsNullOrEmpty(a.UHgroup)&& a.SewerArea <= 0) continue;
                    if (!AList.ContainsKey(a.AssetId)) continue;
                    var T = AList[a.AssetId];
                    if (T == null) continue;
                    if (T.Inflows == null) T.Inflows = new Inflow();
                    // Assigns rather than adds, so when two rows name the same asset the later row
                    // in pRecList wins. GetRec gives a separate object, so the row and the node do
                    // not share it.
                    T.Inflows.RDII = a.GetRec();
                }
            }
            else if (pList is List<Outfall>)
            {
                // Same steps as the junction branch, using the Outfall dictionary; the Divider,
                // Storage and InflowRec branches below repeat them with their own types.
                var L = pList as List<Outfall>;
                L.Where(p => p.Inflows != null && p.Inflows.RDII != null).ToList().ForEach(p => p.Inflows.RDII = null);
                if (pRecList == null || pRecList.Count < 1) return;
                var _AList = SWMMModelInfo.GetAssetDictionary(pList);
                if (_AList == null) return;
                var AList = (_AList as Dictionary<string, Outfall>);
                foreach (var a in pRecList)
                {
                    if (a == null) continue;
                    if (string.IsNullOrEmpty(a.AssetId) || string.IsNullOrEmpty(a.UHgroup) && a.SewerArea <= 0) continue;
                    if (!AList.ContainsKey(a.AssetId)) continue;
                    var T = AList[a.AssetId];
                    if (T == null) continue;
                    if (T.Inflows == null) T.Inflows = new Inflow();
                    T.Inflows.RDII = a.GetRec();
                }
            }
            else if (pList is List<Divider>)
            {
                var L = pList as List<Divider>;
                L.Where(p => p.Inflows != null && p.Inflows.RDII != null).ToList().ForEach(p => p.Inflows.RDII = null);
                if (pRecList == null || pRecList.Count < 1) return;
                var _AList = SWMMModelInfo.GetAssetDictionary(pList);
                if (_AList == null) return;
                var AList = (_AList as Dictionary<string, Divider>);
                foreach (var a in pRecList)
                {
                    if (a == null) continue;
                    if (string.IsNullOrEmpty(a.AssetId) || string.IsNullOrEmpty(a.UHgroup) && a.SewerArea <= 0) continue;
                    if (!AList.ContainsKey(a.AssetId)) continue;
                    var T = AList[a.AssetId];
                    if (T == null) continue;
                    if (T.Inflows == null) T.Inflows = new Inflow();
                    T.Inflows.RDII = a.GetRec();
                }
            }
            else if (pList is List<Storage>)
            {
                var L = pList as List<Storage>;
                L.Where(p => p.Inflows != null && p.Inflows.RDII != null).ToList().ForEach(p => p.Inflows.RDII = null);
                if (pRecList == null || pRecList.Count < 1) return;
                var _AList = SWMMModelInfo.GetAssetDictionary(pList);
                if (_AList == null) return;
                var AList = (_AList as Dictionary<string, Storage>);
                foreach (var a in pRecList)
                {
                    if (a == null) continue;
                    if (string.IsNullOrEmpty(a.AssetId) || string.IsNullOrEmpty(a.UHgroup) && a.SewerArea <= 0) continue;
                    if (!AList.ContainsKey(a.AssetId)) continue;
                    var T = AList[a.AssetId];
                    if (T == null) continue;
                    if (T.Inflows == null) T.Inflows = new Inflow();
                    T.Inflows.RDII = a.GetRec();
                }
            }
            else if (pList is List<InflowRec>)
            {
                var L = pList as List<InflowRec>;
                L.Where(p => p.Inflows != null && p.Inflows.RDII != null).ToList().ForEach(p => p.Inflows.RDII = null);
                if (pRecList == null || pRecList.Count < 1) return;
                var _AList = SWMMModelInfo.GetAssetDictionary(pList);
                if (_AList == null) return;
                var AList = (_AList as Dictionary<string, InflowRec>);
                foreach (var a in pRecList)
                {
                    if (a == null) continue;
                    if (string.IsNullOrEmpty(a.AssetId) || string.IsNullOrEmpty(a.UHgroup) && a.SewerArea <= 0) continue;
                    if (!AList.ContainsKey(a.AssetId)) continue;
                    var T = AList[a.AssetId];
                    if (T == null) continue;
                    if (T.Inflows == null) T.Inflows = new Inflow();
                    T.Inflows.RDII = a.GetRec();
                }
            }
        }
    }
}
