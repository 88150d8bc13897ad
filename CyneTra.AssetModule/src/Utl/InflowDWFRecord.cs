/*
 * Flattens the DWF entries held under each node's Inflows into one list of records, each tagged
 * with the owning asset's AssetId, and writes such a list back onto the nodes. GetList(object)
 * picks the typed overload by the runtime list type, and each overload walks every element and
 * every DWF under it. SaveData first empties each node's DWF list, then adds the records back to
 * nodes found by AssetId through SWMMModelInfo.GetAssetDictionary. Records whose AssetId matches
 * no node are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.SWMM;
using CyneTra.Editor.SWMM;

namespace CyneTra.AssetModule.Utl
{
    /// <summary>
    /// A DWF entry that carries the id of the asset it belongs to, so entries from many nodes can
    /// sit in one flat list and later be sent back to the right node.
    /// </summary>
    public class InflowDWFRecord : DWF
    {
        /// <summary>
        /// Key that SaveData uses to find the owning node; a null or empty value makes SaveData
        /// drop the record.
        /// </summary>
        public string AssetId { get; set; }
        public InflowDWFRecord()
        {
            new InflowDWFRecord("", new DWF());
        }

        /// <summary>
        /// Copies Descript, Pollut, Base and the four pattern fields from pRec; pRec itself is not
        /// referenced afterwards, so edits to the record do not reach the source entry until
        /// SaveData stores the record.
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
        /// Returns the record itself typed as DWF, so SaveData stores this very object, AssetId
        /// included, in the node's DWF list rather than a fresh copy; later edits to the record are
        /// seen through the node.
        /// </summary>
        public DWF GetRec ()
        {
            return this;
        }

        /// <summary>
        /// Chooses the overload by the runtime type of pList; null, an array or a list of any other
        /// element type gives an empty list rather than an error.
        /// </summary>
        public static List<InflowDWFRecord> GetList(object pList)
        {
            if (pList == null)
                return new List<InflowDWFRecord>();
            else if (pList is List<Junction>)
                return GetList(pList as List<Junction>);
            else if (pList is List<Outfall>)
                return GetList(pList as List<Outfall>);
            else if (pList is List<Divider>)
                return GetList(pList as List<Divider>);
            else if (pList is List<Storage>)
                return GetList(pList as List<Storage>);
            else if (pList is List<InflowRec>)
                return GetList(pList as List<InflowRec>);

            return new List<InflowDWFRecord>();
        }

        /// <summary>
        /// Produces one record per non-null DWF under each element, so the result can hold several
        /// records with the same AssetId. Example: element A with two DWFs and element B with
        /// Inflows null give two records, both tagged A. A null or empty input gives an empty list,
        /// never null.
        /// </summary>
        public static List<InflowDWFRecord> GetList(List<InflowRec> pList)
        {
            List<InflowDWFRecord> pRecList = new List<InflowDWFRecord>();

            if (pList == null || pList.Count < 1)
                return pRecList;

            foreach (InflowRec rec in pList)
            {
                // Each level of the chain is checked because the element, its Inflows or its DWFs
                // may be missing on a node that has no entries.
                if (rec == null || rec.Inflows == null || rec.Inflows.DWFs == null || rec.Inflows.DWFs.Count < 1)
                    continue;

                foreach (DWF Inflow in rec.Inflows.DWFs)
                {
                    if (Inflow == null)
                        continue;

                    pRecList.Add(new InflowDWFRecord(rec.AssetId, Inflow));
                }
            }
            return pRecList;
        }
        /// <summary>
        /// Same flattening as the InflowRec overload, applied to junctions; the Outfall, Divider
        /// and Storage overloads below repeat it unchanged, so a change to the rule must be made in
        /// all five.
        /// </summary>
        public static List<InflowDWFRecord> GetList(List<Junction> pList)
        {
            List<InflowDWFRecord> pRecList = new List<InflowDWFRecord>();

            if (pList == null || pList.Count < 1)
                return pRecList;

            foreach (Junction rec in pList)
            {
                if (rec == null || rec.Inflows == null || rec.Inflows.DWFs == null || rec.Inflows.DWFs.Count < 1)
                    continue;

                foreach (DWF Inflow in rec.Inflows.DWFs)
                {
                    if (Inflow == null)
                        continue;

                    pRecList.Add(new InflowDWFRecord(rec.AssetId, Inflow));
                }
            }
            return pRecList;
        }

        public static List<InflowDWFRecord> GetList(List<Outfall> pList)
        {
            List<InflowDWFRecord> pRecList = new List<InflowDWFRecord>();

            if (pList == null || pList.Count < 1)
                return pRecList;

            foreach (Outfall rec in pList)
            {
                if (rec == null || rec.Inflows == null || rec.Inflows.DWFs == null || rec.Inflows.DWFs.Count < 1)
                    continue;

                foreach (DWF Inflow in rec.Inflows.DWFs)
                {
                    if (Inflow == null)
                        continue;

                    pRecList.Add(new InflowDWFRecord(rec.AssetId, Inflow));
                }
            }
            return pRecList;
        }

        public static List<InflowDWFRecord> GetList(List<Divider> pList)
        {
            List<InflowDWFRecord> pRecList = new List<InflowDWFRecord>();

            if (pList == null || pList.Count < 1)
                return pRecList;

            foreach (Divider rec in pList)
            {
                if (rec == null || rec.Inflows == null || rec.Inflows.DWFs == null || rec.Inflows.DWFs.Count < 1)
                    continue;

                foreach (DWF Inflow in rec.Inflows.DWFs)
                {
                    if (Inflow == null)
                        continue;

                    pRecList.Add(new InflowDWFRecord(rec.AssetId, Inflow));
                }
            }
            return pRecList;
        }

        public static List<InflowDWFRecord> GetList(List<Storage> pList)
        {
            List<InflowDWFRecord> pRecList = new List<InflowDWFRecord>();

            if (pList == null || pList.Count < 1)
                return pRecList;

            foreach (Storage rec in pList)
            {
                if (rec == null || rec.Inflows == null || rec.Inflows.DWFs == null || rec.Inflows.DWFs.Count < 1)
                    continue;

                foreach (DWF Inflow in rec.Inflows.DWFs)
                {
                    if (Inflow == null)
                        continue;

                    pRecList.Add(new InflowDWFRecord(rec.AssetId, Inflow));
                }
            }
            return pRecList;
        }

        /// <summary>
        /// Replaces the DWF entries of the nodes in pList with pRecList. The clearing runs before
        /// pRecList is checked, so passing null or an empty list removes every DWF from every node
        /// in pList. Each branch below follows the same steps for its own node type.
        /// </summary>
        public static void SaveData(object pList, List<InflowDWFRecord> pRecList)
        {
            if (pList == null)
                return;

            if (pList is List<Junction>)
            {
                List<Junction> list = pList as List<Junction>;
                // Empties each list in place instead of assigning a new one, so any other holder
                // of the same DWFs list sees it emptied too; ToList fixes the set of matches
                // before ForEach runs. Nodes without Inflows or DWFs are left as they are.
                list.Where(p => p.Inflows != null && p.Inflows.DWFs != null && p.Inflows.DWFs.Count > 0).ToList().ForEach(p => p.Inflows.DWFs.Clear());
                if (pRecList == null || pRecList.Count < 1)
                    return;

                // Lookup from AssetId to node; if it comes back null the nodes stay cleared and
                // nothing is added back.
                var pObj = SWMMModelInfo.GetAssetDictionary(pList);
                if (pObj == null)
                    return;
                Dictionary<string, Junction> dict = pObj as Dictionary<string, Junction>;

                foreach (InflowDWFRecord rec in pRecList)
                {
                    if (rec == null)
                        continue;

                    // A record needs both an AssetId to find its node and a Pollut value; for
                    // example AssetId J1 with an empty Pollut is discarded, so that DWF is gone
                    // after the clearing above.
                    if (string.IsNullOrEmpty(rec.AssetId) || string.IsNullOrEmpty(rec.Pollut))
                    {
                        continue;
                    }

                    // Records naming an asset that is not in this list are skipped without notice.
                    if (!dict.ContainsKey(rec.AssetId))
                        continue;

                    Junction nd = dict[rec.AssetId];
                    if (nd == null)
                        continue;

                    // Creates the containers on demand, since a node that had no entries may have
                    // Inflows or DWFs unset.
                    if (nd.Inflows == null)
                        nd.Inflows = new Inflow();
                    if (nd.Inflows.DWFs == null)
                        nd.Inflows.DWFs = new List<DWF>();

                    // Appends in pRecList order, so a node's DWFs end up in the order its records
                    // appear; duplicate records are not merged.
                    nd.Inflows.DWFs.Add(rec.GetRec());
                }
            }
            else if (pList is List<Outfall>)
            {
                List<Outfall> list = pList as List<Outfall>;
                // Outfall branch: same clear-then-refill steps as the junction branch.
                list.Where(p => p.Inflows != null && p.Inflows.DWFs != null && p.Inflows.DWFs.Count > 0).ToList().ForEach(p => p.Inflows.DWFs.Clear());
                if (pRecList == null || pRecList.Count < 1)
                    return;

                var pObj = SWMMModelInfo.GetAssetDictionary(pList);
                if (pObj == null)
                    return;
                Dictionary<string, Outfall> dict = pObj as Dictionary<string, Outfall>;

                foreach (InflowDWFRecord rec in pRecList)
                {
                    if (rec == null)
                        continue;

                    if (string.IsNullOrEmpty(rec.AssetId) || string.IsNullOrEmpty(rec.Pollut))
                    {
                        continue;
                    }

                    if (!dict.ContainsKey(rec.AssetId))
                        continue;

                    Outfall nd = dict[rec.AssetId];
                    if (nd == null)
                        continue;

                    if (nd.Inflows == null)
                        nd.Inflows = new Inflow();
                    if (nd.Inflows.DWFs == null)
                        nd.Inflows.DWFs = new List<DWF>();

                    nd.Inflows.DWFs.Add(rec.GetRec());
                }
            }
            else if (pList is List<Divider>)
            {
                List<Divider> list = pList as List<Divider>;
                list.Where(p => p.Inflows != null && p.Inflows.DWFs != null && p.Inflows.DWFs.Count > 0).ToList().ForEach(p => p.Inflows.DWFs.Clear());
                if (pRecList == null || pRecList.Count < 1)
                    return;

                var pObj = SWMMModelInfo.GetAssetDictionary(pList);
                if (pObj == null)
                    return;
                Dictionary<string, Divider> dict = pObj as Dictionary<string, Divider>;

                foreach (InflowDWFRecord rec in pRecList)
                {
                    if (rec == null)
                        continue;

                    if (string.IsNullOrEmpty(rec.AssetId) || string.IsNullOrEmpty(rec.Pollut))
                    {
                        continue;
                    }

                    if (!dict.ContainsKey(rec.AssetId))
                        continue;

                    Divider nd = dict[rec.AssetId];
                    if (nd == null)
                        continue;

                    if (nd.Inflows == null)
                        nd.Inflows = new Inflow();
                    if (nd.Inflows.DWFs == null)
                        nd.Inflows.DWFs = new List<DWF>();

                    nd.Inflows.DWFs.Add(rec.GetRec());
                }
            }
            else if (pList is List<Storage>)
            {
                List<Storage> list = pList as List<Storage>;
                list.Where(p => p.Inflows != null && p.Inflows.DWFs != null && p.Inflows.DWFs.Count > 0).ToList().ForEach(p => p.Inflows.DWFs.Clear());
                if (pRecList == null || pRecList.Count < 1)
                    return;

                var pObj = SWMMModelInfo.GetAssetDictionary(pList);
                if (pObj == null)
                    return;
                Dictionary<string, Storage> dict = pObj as Dictionary<string, Storage>;

                foreach (InflowDWFRecord rec in pRecList)
                {
                    if (rec == null)
                        continue;

                    if (string.IsNullOrEmpty(rec.AssetId) || string.IsNullOrEmpty(rec.Pollut))
                    {
                        continue;
                    }

                    if (!dict.ContainsKey(rec.AssetId))
                        continue;

                    Storage nd = dict[rec.AssetId];
                    if (nd == null)
                        continue;

                    if (nd.Inflows == null)
                        nd.Inflows = new Inflow();
                    if (nd.Inflows.DWFs == null)
                        nd.Inflows.DWFs = new List<DWF>();

                    nd.Inflows.DWFs.Add(rec.GetRec());
                }
            }
            else if (pList is List<InflowRec>)
            {
                List<InflowRec> list = pList as List<InflowRec>;
                // InflowRec branch, which GetList(object) also reads, so records taken from such a
                // list can be written back here.
                list.Where(p => p.Inflows != null && p.Inflows.DWFs != null && p.Inflows.DWFs.Count > 0).ToList().ForEach(p => p.Inflows.DWFs.Clear());
                if (pRecList == null || pRecList.Count < 1)
                    return;

                var pObj = SWMMModelInfo.GetAssetDictionary(pList);
                if (pObj == null)
                    return;
                Dictionary<string, InflowRec> dict = pObj as Dictionary<string, InflowRec>;

                foreach (InflowDWFRecord rec in pRecList)
                {
                    if (rec == null)
                        continue;

                    if (string.IsNullOrEmpty(rec.AssetId) || string.IsNullOrEmpty(rec.Pollut))
                    {
                        continue;
                    }

                    if (!dict.ContainsKey(rec.AssetId))
                        continue;

                    InflowRec nd = dict[rec.AssetId];
                    if (nd == null)
                        continue;

                    if (nd.Inflows == null)
                        nd.Inflows = new Inflow();
                    if (nd.Inflows.DWFs == null)
                        nd.Inflows.DWFs = new List<DWF>();

                    nd.Inflows.DWFs.Add(rec.GetRec());
                }
            }
        }
    }
}
