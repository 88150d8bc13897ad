/*
 * Flattens the inflow lists held by junctions, outfalls, dividers, storage units and inflow
 * records into one list of items tagged with their owner's asset id, and writes such a list back.
 * GetList(object) picks a typed overload by the list's runtime type, and each overload copies
 * every non-null inflow item into a new record carrying the owner's AssetId. SaveData first
 * empties the existing inflow lists of the given assets, then looks each record up by AssetId in
 * the dictionary from SWMMModelInfo.GetAssetDictionary and appends it to that asset. Reading with
 * GetList, editing, and passing the result to SaveData with the same model list therefore replaces
 * that list's inflows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.SWMM;
using CyneTra.Editor.SWMM;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// An inflow item plus the id of the asset it belongs to; being an InflowItem itself, the same
    /// instance can be stored directly in an asset's inflow list.
    /// </summary>
    public class InflowDirectRecord : InflowItem
    {
        /// <summary>
        /// Used as the lookup key in SaveData; records whose id is null or empty are dropped there.
        /// </summary>
        public string AssetId { get; set; }

        /// <summary>
        /// Chains to the copying constructor with an empty id and a fresh InflowItem, so the
        /// properties start from InflowItem's own defaults; SaveData skips such a record until
        /// AssetId is set.
        /// </summary>
        public InflowDirectRecord() : this("", new InflowItem())
        {
        }

        /// <summary>
        /// Copies eight properties by assignment, so assigning new values to this record's
        /// properties later does not change pRec, and edits to a GetList result stay out of the
        /// model until SaveData runs.
        /// </summary>
        public InflowDirectRecord(string sAssetId, InflowItem pRec)
        {
            AssetId = sAssetId;
            Descript = pRec.Descript;
            Pollut = pRec.Pollut;
            Tseries = pRec.Tseries;
            Type = pRec.Type;
            Mfactor = pRec.Mfactor;
            Sfactor = pRec.Sfactor;
            Base = pRec.Base;
            Pat = pRec.Pat;
        }

        /// <summary>
        /// Returns this same instance, not a copy, so the object SaveData adds to a node is the
        /// record itself and still carries its AssetId.
        /// </summary>
        public InflowItem GetRec()
        {
            return this;
        }

        /// <summary>
        /// The as-casts give each call a static list type, so overload resolution picks the typed
        /// overload; passing pList as object would call this method again. Any other type,
        /// including a List&lt;InflowDirectRecord&gt;, yields an empty list.
        /// </summary>
        public static List<InflowDirectRecord> GetList(object pList)
        {
            if (pList == null) return new List<InflowDirectRecord>();
            if (pList is List<Junction>) return GetList(pList as List<Junction>);
            if (pList is List<Outfall>) return GetList(pList as List<Outfall>);
            if (pList is List<Divider>) return GetList(pList as List<Divider>);
            if (pList is List<Storage>) return GetList(pList as List<Storage>);
            if (pList is List<InflowRec>) return GetList(pList as List<InflowRec>);

            return new List<InflowDirectRecord>();
        }

        /// <summary>
        /// Walks the elements in order and each element's inflow items in order; for example, J1
        /// holding items A and B and J2 with null Inflows give [J1/A, J1/B].
        /// </summary>
        public static List<InflowDirectRecord> GetList(List<InflowRec> pList)
        {
            var list = new List<InflowDirectRecord>();
            if (pList == null || pList.Count < 1) return list;
            foreach (var rec in pList)
            {
                // A null element, a missing container or an empty item list contributes nothing.
                if (rec?.Inflows == null ||
                    rec.Inflows.Inflows == null ||
                    rec.Inflows.Inflows.Count < 1)
                    continue;
                foreach (var inflow in rec.Inflows.Inflows)
                {
                    // Null items are skipped, so the result never holds a record for them.
                    if (inflow == null) continue;
                    list.Add(new InflowDirectRecord(rec.AssetId, inflow));
                }
            }
            return list;
        }

        /// <summary>
        /// Same flattening as the InflowRec overload, applied to junctions.
        /// </summary>
        public static List<InflowDirectRecord> GetList(List<Junction> pList)
        {
            var list = new List<InflowDirectRecord>();
            if (pList == null || pList.Count < 1) return list;
            foreach (var rec in pList)
            {
                if (rec?.Inflows == null ||
                    rec.Inflows.Inflows == null ||
                    rec.Inflows.Inflows.Count < 1)
                    continue;
                foreach (var inflow in rec.Inflows.Inflows)
                {
                    if (inflow == null) continue;
                    list.Add(new InflowDirectRecord(rec.AssetId, inflow));
                }
            }
            return list;
        }

        /// <summary>
        /// Same flattening, applied to outfalls.
        /// </summary>
        public static List<InflowDirectRecord> GetList(List<Outfall> pList)
        {
            var list = new List<InflowDirectRecord>();
            if (pList == null || pList.Count < 1) return list;
            foreach (var rec in pList)
            {
                if (rec?.Inflows == null ||
                    rec.Inflows.Inflows == null ||
                    rec.Inflows.Inflows.Count < 1)
                    continue;
                foreach (var inflow in rec.Inflows.Inflows)
                {
                    if (inflow == null) continue;
                    list.Add(new InflowDirectRecord(rec.AssetId, inflow));
                }
            }
            return list;
        }

        /// <summary>
        /// Same flattening, applied to dividers.
        /// </summary>
        public static List<InflowDirectRecord> GetList(List<Divider> pList)
        {
            var list = new List<InflowDirectRecord>();
            if (pList == null || pList.Count < 1) return list;
            foreach (var rec in pList)
            {
                if (rec?.Inflows == null ||
                    rec.Inflows.Inflows == null ||
                    rec.Inflows.Inflows.Count < 1)
                    continue;
                foreach (var inflow in rec.Inflows.Inflows)
                {
                    if (inflow == null) continue;
                    list.Add(new InflowDirectRecord(rec.AssetId, inflow));
                }
            }
            return list;
        }

        /// <summary>
        /// Same flattening, applied to storage units.
        /// </summary>
        public static List<InflowDirectRecord> GetList(List<Storage> pList)
        {
            var list = new List<InflowDirectRecord>();
            if (pList == null || pList.Count < 1) return list;
            foreach (var rec in pList)
            {
                if (rec?.Inflows == null ||
                    rec.Inflows.Inflows == null ||
                    rec.Inflows.Inflows.Count < 1)
                    continue;
                foreach (var inflow in rec.Inflows.Inflows)
                {
                    if (inflow == null) continue;
                    list.Add(new InflowDirectRecord(rec.AssetId, inflow));
                }
            }
            return list;
        }

        /// <summary>
        /// Dispatches on pList's runtime type like GetList(object); a null list or a type without a
        /// branch returns without changing anything.
        /// </summary>
        public static void SaveData(object pList, List<InflowDirectRecord> pRecList)
        {
            if (pList == null) return;
            if (pList is List<Junction>)
            {
                var list = pList as List<Junction>;
                // Clearing runs before the check on pRecList, so a null or empty pRecList removes
                // every inflow item from the listed junctions; it also keeps a save of previously
                // read items from appending duplicates.
                list.Where(p => p.Inflows != null && p.Inflows.Inflows != null && p.Inflows.Inflows.Count > 0).ToList()
                    .ForEach(p => p.Inflows.Inflows.Clear());
                if (pRecList == null || pRecList.Count < 1) return;
                // The dictionary is built from the same list that was just cleared, so the
                // appended items land on those same junctions.
                var pAssetDict = SWMMModelInfo.GetAssetDictionary(pList);
                if (pAssetDict == null) return;
                var pNodes = pAssetDict as Dictionary<string, Junction>;
                foreach (var inflow in pRecList)
                {
                    if (inflow == null) continue;
                    // Records without an asset id or a pollutant are dropped; a record for J1 with
                    // an empty Pollut is not saved, and J1 stays without it.
                    if (string.IsNullOrEmpty(inflow.AssetId) || string.IsNullOrEmpty(inflow.Pollut)) continue;
                    // Ids with no matching asset are skipped silently.
                    if (!pNodes.ContainsKey(inflow.AssetId)) continue;
                    var pNode = pNodes[inflow.AssetId];
                    if (pNode == null) continue;
                    // Creates the containers for a junction that had none, since the clear step
                    // only empties lists that already exist.
                    pNode.Inflows ??= new Inflow();
                    pNode.Inflows.Inflows ??= new List<InflowItem>();
                    // There is no de-duplication: a record appearing twice in pRecList is added
                    // twice.
                    pNode.Inflows.Inflows.Add(inflow.GetRec());
                }
                return;
            }

            if (pList is List<Outfall>)
            {
                var list = pList as List<Outfall>;
                // Same clear-then-append steps as the junction branch, for outfalls.
                list.Where(p => p.Inflows != null && p.Inflows.Inflows != null && p.Inflows.Inflows.Count > 0).ToList()
                    .ForEach(p => p.Inflows.Inflows.Clear());
                if (pRecList == null || pRecList.Count < 1) return;
                var pAssetDict = SWMMModelInfo.GetAssetDictionary(pList);
                if (pAssetDict == null) return;
                var pNodes = pAssetDict as Dictionary<string, Outfall>;
                foreach (var inflow in pRecList)
                {
                    if (inflow == null) continue;
                    // The same asset id and pollutant requirements apply to outfalls.
                    if (string.IsNullOrEmpty(inflow.AssetId) || string.IsNullOrEmpty(inflow.Pollut)) continue;
                    if (!pNodes.ContainsKey(inflow.AssetId)) continue;
                    var pNode = pNodes[inflow.AssetId];
                    if (pNode == null) continue;
                    pNode.Inflows ??= new Inflow();
                    pNode.Inflows.Inflows ??= new List<InflowItem>();
                    pNode.Inflows.Inflows.Add(inflow.GetRec());
                }
                return;
            }

            if (pList is List<Divider>)
            {
                var list = pList as List<Divider>;
                // Same clear-then-append steps, for dividers.
                list.Where(p => p.Inflows != null && p.Inflows.Inflows != null && p.Inflows.Inflows.Count > 0).ToList()
                    .ForEach(p => p.Inflows.Inflows.Clear());
                if (pRecList == null || pRecList.Count < 1) return;
                var pAssetDict = SWMMModelInfo.GetAssetDictionary(pList);
                if (pAssetDict == null) return;
                var pNodes = pAssetDict as Dictionary<string, Divider>;
                foreach (var inflow in pRecList)
                {
                    if (inflow == null) continue;
                    if (string.IsNullOrEmpty(inflow.AssetId) || string.IsNullOrEmpty(inflow.Pollut)) continue;
                    if (!pNodes.ContainsKey(inflow.AssetId)) continue;
                    var pNode = pNodes[inflow.AssetId];
                    if (pNode == null) continue;
                    // Missing containers on a divider are created before the append.
                    pNode.Inflows ??= new Inflow();
                    pNode.Inflows.Inflows ??= new List<InflowItem>();
                    pNode.Inflows.Inflows.Add(inflow.GetRec());
                }
                return;
            }

            if (pList is List<Storage>)
            {
                var list = pList as List<Storage>;
                // Same clear-then-append steps, for storage units.
                list.Where(p => p.Inflows != null && p.Inflows.Inflows != null && p.Inflows.Inflows.Count > 0).ToList()
                    .ForEach(p => p.Inflows.Inflows.Clear());
                if (pRecList == null || pRecList.Count < 1) return;
                var pAssetDict = SWMMModelInfo.GetAssetDictionary(pList);
                if (pAssetDict == null) return;
                var pNodes = pAssetDict as Dictionary<string, Storage>;
                foreach (var inflow in pRecList)
                {
                    if (inflow == null) continue;
                    if (string.IsNullOrEmpty(inflow.AssetId) || string.IsNullOrEmpty(inflow.Pollut)) continue;
                    if (!pNodes.ContainsKey(inflow.AssetId)) continue;
                    var pNode = pNodes[inflow.AssetId];
                    if (pNode == null) continue;
                    pNode.Inflows ??= new Inflow();
                    pNode.Inflows.Inflows ??= new List<InflowItem>();
                    // Appends the record instance itself to the storage unit's list.
                    pNode.Inflows.Inflows.Add(inflow.GetRec());
                }
                return;
            }

            if (pList is List<InflowRec>)
            {
                var list = pList as List<InflowRec>;
                // Same clear-then-append steps, for inflow records keyed by their AssetId.
                list.Where(p => p.Inflows != null && p.Inflows.Inflows != null && p.Inflows.Inflows.Count > 0).ToList()
                    .ForEach(p => p.Inflows.Inflows.Clear());
                if (pRecList == null || pRecList.Count < 1) return;
                var pAssetDict = SWMMModelInfo.GetAssetDictionary(pList);
                if (pAssetDict == null) return;
                var pNodes = pAssetDict as Dictionary<string, InflowRec>;
                foreach (var inflow in pRecList)
                {
                    if (inflow == null) continue;
                    if (string.IsNullOrEmpty(inflow.AssetId) || string.IsNullOrEmpty(inflow.Pollut)) continue;
                    if (!pNodes.ContainsKey(inflow.AssetId)) continue;
                    var pNode = pNodes[inflow.AssetId];
                    if (pNode == null) continue;
                    pNode.Inflows ??= new Inflow();
                    pNode.Inflows.Inflows ??= new List<InflowItem>();
                    // As in the other branches, items keep the order of pRecList within each
                    // asset.
                    pNode.Inflows.Inflows.Add(inflow.GetRec());
                }
                return;
            }
        }
    }
}
