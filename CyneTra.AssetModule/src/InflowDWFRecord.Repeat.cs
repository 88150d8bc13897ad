/*
 * Moves dry-weather-flow entries between the model's node lists and a flat list of rows that each
 * carry the owning asset's id. GetList reads every non-null DWF of every asset into rows that are
 * separate objects from the node's entries. SaveData writes rows back the other way: it first
 * empties the DWF lists of the assets in the list, then appends a separate copy of each usable row
 * to the asset whose id it names. Both accept junctions, outfalls, dividers, storage units or
 * InflowRec items. GetList feeds the rows and SaveData writes them back; any other list type makes
 * GetList return an empty list and SaveData do nothing.
 */
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.SWMM;
using CyneTra.Editor.SWMM;

namespace CyneTra.AssetModule
{
    //DWF Summary
    public class InflowDWFRecord : DWF
    {
        /// <summary>
        /// Ties the row to its asset; SaveData uses it as the key into the asset dictionary, and
        /// rows whose id is null or empty are skipped there.
        /// </summary>
        public string AssetId { get; set; }

        public InflowDWFRecord()
        {
            new InflowDWFRecord("", new DWF());
        }

        /// <summary>
        /// Copies the seven DWF properties that GetRec copies back, so a row read by GetList and
        /// saved unchanged gives the same values; pRec is dereferenced, so it must not be null.
        /// </summary>
        public InflowDWFRecord(string sAssetId, DWF pRec)
        {
            AssetId = sAssetId;
            Descript = pRec.Descript;
            Pollut = pRec.Pollut;
            Base = pRec.Base;
            Pat1 = pRec.Pat1;
            Pat2 = pRec.Pat2;
            Pat3 = pRec.Pat3;
            Pat4 = pRec.Pat4;
        }

        /// <summary>
        /// Returns a copy of the record, so after SaveData the node and the grid row stay apart.
        /// </summary>
        public DWF GetRec()
        {
            return new DWF { Descript = Descript, Pollut = Pollut, Base = Base, Pat1 = Pat1, Pat2 = Pat2, Pat3 = Pat3, Pat4 = Pat4 };
        }

        /// <summary>
        /// Picks the typed overload from the runtime type of pList; null or any type not listed
        /// gives an empty list rather than an exception.
        /// </summary>
        public static List<InflowDWFRecord> GetList(object pList)
        {
            if (pList == null)  return new List<InflowDWFRecord>();
            // The as-cast gives the argument a static type of List<Junction>, so overload
            // resolution calls the typed overload, not this object overload again.
            if (pList is List<Junction>) return GetList(pList as List<Junction>);
            if (pList is List<Outfall>) return GetList(pList as List<Outfall>);
            if (pList is List<Divider>) return GetList(pList as List<Divider>);
            if (pList is List<Storage>) return GetList(pList as List<Storage>);
            if (pList is List<InflowRec>) return GetList(pList as List<InflowRec>);
            return new List<InflowDWFRecord>();
        }

        /// <summary>
        /// Flattens nested entries into one row per non-null DWF, in list order: an asset with
        /// three DWFs gives three rows with the same AssetId. Assets that are null or have no
        /// Inflows or no DWFs add nothing.
        /// </summary>
        public static List<InflowDWFRecord> GetList(List<InflowRec> pList)
        {
            var L = new List<InflowDWFRecord>();
            if (pList == null || pList.Count < 1) return L; 
            foreach (var a in pList)
            {
                if (a == null || a.Inflows == null || a.Inflows.DWFs == null || a.Inflows.DWFs.Count < 1) continue; 
                foreach (var T in a.Inflows.DWFs)
                {
                    if (T == null) continue; 
                    L.Add(new InflowDWFRecord(a.AssetId, T));
                }
            }
            return L;
        }

        /// <summary>
        /// Same flattening as the InflowRec overload, here over junctions; the Outfall, Divider and
        /// Storage overloads below follow it line for line.
        /// </summary>
        public static List<InflowDWFRecord> GetList(List<Junction> pList)
        {
            var L = new List<InflowDWFRecord>();
            if (pList == null || pList.Count < 1) return L;
            foreach (var a in pList)
            {
                if (a == null || a.Inflows == null || a.Inflows.DWFs == null || a.Inflows.DWFs.Count < 1) continue;
                foreach (var T in a.Inflows.DWFs)
                {
                    if (T == null) continue; 
                    L.Add(new InflowDWFRecord(a.AssetId, T));
                }
            }
            return L;
        }

        public static List<InflowDWFRecord> GetList(List<Outfall> pList)
        {
            var L = new List<InflowDWFRecord>();
            if (pList == null || pList.Count < 1) return L;
            foreach (var a in pList)
            {
                if (a == null || a.Inflows == null || a.Inflows.DWFs == null || a.Inflows.DWFs.Count < 1) continue;
                foreach (var T in a.Inflows.DWFs)
                {
                    if (T == null) continue;
                    L.Add(new InflowDWFRecord(a.AssetId, T));
                }
            }
            return L;
        }

        public static List<InflowDWFRecord> GetList(List<Divider> pList)
        {
            var L = new List<InflowDWFRecord>();
            if (pList == null || pList.Count < 1) return L;
            foreach (var a in pList)
            {
                if (a == null || a.Inflows == null || a.Inflows.DWFs == null || a.Inflows.DWFs.Count < 1) continue;
                foreach (var T in a.Inflows.DWFs)
                {
                    if (T == null) continue;
                    L.Add(new InflowDWFRecord(a.AssetId, T));
                }
            }
            return L;
        }

        public static List<InflowDWFRecord> GetList(List<Storage> pList)
        {
            var L = new List<InflowDWFRecord>();
            if (pList == null || pList.Count < 1) return L;
            foreach (var a in pList)
            {
                if (a == null || a.Inflows == null || a.Inflows.DWFs == null || a.Inflows.DWFs.Count < 1) continue;
                foreach (var T in a.Inflows.DWFs)
                {
                    if (T == null) continue;
                    L.Add(new InflowDWFRecord(a.AssetId, T));
                }
            }
            return L;
        }

        /// <summary>
        /// Writes edited rows back into the node list. The clear-then-append order matters: a row
        /// removed in the grid leaves nothing behind on its asset.
        /// </summary>
        public static void SaveData(object pList, List<InflowDWFRecord> pRecList)
        {
            if (pList == null) return;
            if (pList is List<Junction>)
            {
                var L = pList as List<Junction>;
                // Empties the DWF list of every asset that has one, before any row is looked at,
                // so existing entries are replaced rather than merged with the rows. ToList is
                // there so List.ForEach can be used on the filtered sequence.
                L.Where(p => p.Inflows != null && p.Inflows.DWFs != null && p.Inflows.DWFs.Count > 0).ToList().ForEach(p => p.Inflows.DWFs.Clear());
                // Runs after the clearing, so a null or empty pRecList leaves every asset in the
                // list with no DWF entries.
                if (pRecList == null || pRecList.Count < 1) return; 
                // Each row is matched to its asset by AssetId through this dictionary, so rows
                // whose id is not a key in it are dropped.
                var  _AList = SWMMModelInfo.GetAssetDictionary(pList);
                if (_AList == null) return; 
                var AList = (_AList as Dictionary<string, Junction>);
                foreach (var a in pRecList)
                {
                    if (a == null) continue;
                    // A row also needs a non-empty Pollut; a blank row in the grid is ignored
                    // instead of saved.
                    if (string.IsNullOrEmpty(a.AssetId) || string.IsNullOrEmpty(a.Pollut)) continue; 
                    if (!AList.ContainsKey(a.AssetId)) continue; 
                    var T = AList[a.AssetId];
                    if (T == null) continue;
                    // Creates the Inflow and the DWF list when missing, so an asset that had no
                    // inflow data before can still receive a row.
                    if (T.Inflows == null) T.Inflows = new Inflow();
                    if (T.Inflows.DWFs == null) T.Inflows.DWFs = new List<DWF>();
                    // Appends rather than replaces: two rows for asset J1 with pollutants FLOW and
                    // TSS leave J1 with two DWF entries in row order. GetRec adds a separate
                    // object, so later edits to the row do not reach the node.
                    T.Inflows.DWFs.Add(a.GetRec());
                }
            }
            else if (pList is List<Outfall>)
            {
                // Same steps as the junction branch, using the Outfall dictionary; the Divider,
                // Storage and InflowRec branches below repeat them with their own types.
                var L = pList as List<Outfall>;
                L.Where(p => p.Inflows != null && p.Inflows.DWFs != null && p.Inflows.DWFs.Count > 0).ToList().ForEach(p => p.Inflows.DWFs.Clear());
                if (pRecList == null || pRecList.Count < 1) return;
                var _AList = SWMMModelInfo.GetAssetDictionary(pList);
                if (_AList == null) return;
                var AList = (_AList as Dictionary<string, Outfall>);
                foreach (var a in pRecList)
                {
                    if (a == null) continue;
                    if (string.IsNullOrEmpty(a.AssetId) || string.IsNullOrEmpty(a.Pollut)) continue;
                    if (!AList.ContainsKey(a.AssetId)) continue;
                    var T = AList[a.AssetId];
                    if (T == null) continue;
                    if (T.Inflows == null) T.Inflows = new Inflow();
                    if (T.Inflows.DWFs == null) T.Inflows.DWFs = new List<DWF>();
                    T.Inflows.DWFs.Add(a.GetRec());
                }
            }
            else if (pList is List<Divider>)
            {
                var L = pList as List<Divider>;
                L.Where(p => p.Inflows != null && p.Inflows.DWFs != null && p.Inflows.DWFs.Count > 0).ToList().ForEach(p => p.Inflows.DWFs.Clear());
                if (pRecList == null || pRecList.Count < 1) return;
                var _AList = SWMMModelInfo.GetAssetDictionary(pList);
                if (_AList == null) return;
                var AList = (_AList as Dictionary<string, Divider>);
                foreach (var a in pRecList)
                {
                    if (a == null) continue;
                    if (string.IsNullOrEmpty(a.AssetId) || string.IsNullOrEmpty(a.Pollut)) continue;
                    if (!AList.ContainsKey(a.AssetId)) continue;
                    var T = AList[a.AssetId];
                    if (T == null) continue;
                    if (T.Inflows == null) T.Inflows = new Inflow();
                    if (T.Inflows.DWFs == null) T.Inflows.DWFs = new List<DWF>();
                    T.Inflows.DWFs.Add(a.GetRec());
                }
            }
            else if (pList is List<Storage>)
            {
                var L = pList as List<Storage>;
                L.Where(p => p.Inflows != null && p.Inflows.DWFs != null && p.Inflows.DWFs.Count > 0).ToList().ForEach(p => p.Inflows.DWFs.Clear());
                if (pRecList == null || pRecList.Count < 1) return;
                var _AList = SWMMModelInfo.GetAssetDictionary(pList);
                if (_AList == null) return;
                var AList = (_AList as Dictionary<string, Storage>);
                foreach (var a in pRecList)
                {
                    if (a == null) continue;
                    if (string.IsNullOrEmpty(a.AssetId) || string.IsNullOrEmpty(a.Pollut)) continue;
                    if (!AList.ContainsKey(a.AssetId)) continue;
                    var T = AList[a.AssetId];
                    if (T == null) continue;
                    if (T.Inflows == null) T.Inflows = new Inflow();
                    if (T.Inflows.DWFs == null) T.Inflows.DWFs = new List<DWF>();
                    T.Inflows.DWFs.Add(a.GetRec());
                }
            }
            else if (pList is List<InflowRec>)
            {
                var L = pList as List<InflowRec>;
                L.Where(p => p.Inflows != null && p.Inflows.DWFs != null && p.Inflows.DWFs.Count > 0).ToList().ForEach(p => p.Inflows.DWFs.Clear());
                if (pRecList == null || pRecList.Count < 1) return;
                var _AList = SWMMModelInfo.GetAssetDictionary(pList);
                if (_AList == null) return;
                var AList = (_AList as Dictionary<string, InflowRec>);
                foreach (var a in pRecList)
                {
                    if (a == null) continue;
                    if (string.IsNullOrEmpty(a.AssetId) || string.IsNullOrEmpty(a.Pollut)) continue;
                    if (!AList.ContainsKey(a.AssetId)) continue;
                    var T = AList[a.AssetId];
                    if (T == null) continue;
                    if (T.Inflows == null) T.Inflows = new Inflow();
                    if (T.Inflows.DWFs == null) T.Inflows.DWFs = new List<DWF>();
                    T.Inflows.DWFs.Add(a.GetRec());
                }
            }
        }
    }
}
