/*
 * Turns the single RDII entry that each node may hold under Inflows into a list of records tagged
 * with the owning asset's AssetId, and writes such a list back. GetList(object) selects the typed
 * overload by runtime list type, and each overload yields at most one record per element. SaveData
 * first sets every node's RDII to null, then assigns each valid record to the node found by
 * AssetId through SWMMModelInfo.GetAssetDictionary. A node holds one RDII, so a later record for
 * the same asset replaces an earlier one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.SWMM;
using CyneTra.Editor.SWMM;

namespace CyneTra.AssetModule.Utl
{
    /// <summary>
    /// An RDII entry with the id of its asset, letting one flat list cover many nodes and be routed
    /// back by SaveData.
    /// </summary>
    public class InflowRDIIRecord : RDII
    {
        /// <summary>
        /// Lookup key for SaveData; a null or empty value makes SaveData skip the record.
        /// </summary>
        public string AssetId { get; set; }
        public InflowRDIIRecord()
        {
            new InflowRDIIRecord("", new RDII());
        }

        /// <summary>
        /// Copies Descript, UHgroup and SewerArea from pRec; pRec is not referenced afterwards.
        /// </summary>
        public InflowRDIIRecord(string sAssetId, RDII pRec)
        {
            AssetId = sAssetId;
            Descript = pRec.Descript;
            UHgroup = pRec.UHgroup;
            SewerArea = pRec.SewerArea;
        }

        /// <summary>
        /// Returns this record typed as RDII, so SaveData assigns the record object itself, with
        /// its AssetId, to the node.
        /// </summary>
        public RDII GetRec()
        {
            return this;
        }


        /// <summary>
        /// Dispatches on the runtime list type; null, an array or a list of any other element type
        /// gives an empty list, not null and not an error.
        /// </summary>
        public static List<InflowRDIIRecord> GetList(object pList)
        {
            if (pList == null)
                return new List<InflowRDIIRecord>();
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

            return new List<InflowRDIIRecord>();
        }

        /// <summary>
        /// Adds one record per element whose Inflows.RDII is set, so each input element contributes
        /// at most one record. Null elements and elements without RDII are skipped, and a null or
        /// empty input gives an empty list.
        /// </summary>
        public static List<InflowRDIIRecord> GetList(List<InflowRec> pList)
        {
            List<InflowRDIIRecord> pRecList = new List<InflowRDIIRecord>();

            if (pList == null || pList.Count < 1)
                return pRecList;

            foreach (InflowRec rec in pList)
            {
                if (rec == null || rec.Inflows == null || rec.Inflows.RDII == null)
                    continue;

                pRecList.Add(new InflowRDIIRecord(rec.AssetId, rec.Inflows.RDII));
            }
            return pRecList;
        }
        /// <summary>
        /// Same extraction for junctions; the Outfall, Divider and Storage overloads below repeat
        /// it unchanged, so a change to the rule must be made in all five.
        /// </summary>
        public static List<InflowRDIIRecord> GetList(List<Junction> pList)
        {
            List<InflowRDIIRecord> pRecList = new List<InflowRDIIRecord>();

            if (pList == null || pList.Count < 1)
                return pRecList;

            foreach (Junction rec in pList)
            {
                if (rec == null || rec.Inflows == null || rec.Inflows.RDII == null)
                    continue;

                pRecList.Add(new InflowRDIIRecord(rec.AssetId, rec.Inflows.RDII));
            }
            return pRecList;
        }

        public static List<InflowRDIIRecord> GetList(List<Outfall> pList)
        {
            List<InflowRDIIRecord> pRecList = new List<InflowRDIIRecord>();

            if (pList == null || pList.Count < 1)
                return pRecList;

            foreach (Outfall rec in pList)
            {
                if (rec == null || rec.Inflows == null || rec.Inflows.RDII == null)
                    continue;

                pRecList.Add(new InflowRDIIRecord(rec.AssetId, rec.Inflows.RDII));
            }
            return pRecList;
        }

        public static List<InflowRDIIRecord> GetList(List<Divider> pList)
        {
            List<InflowRDIIRecord> pRecList = new List<InflowRDIIRecord>();

            if (pList == null || pList.Count < 1)
                return pRecList;

            foreach (Divider rec in pList)
            {
                if (rec == null || rec.Inflows == null || rec.Inflows.RDII == null)
                    continue;

                pRecList.Add(new InflowRDIIRecord(rec.AssetId, rec.Inflows.RDII));
            }
            return pRecList;
        }

        public static List<InflowRDIIRecord> GetList(List<Storage> pList)
        {
            List<InflowRDIIRecord> pRecList = new List<InflowRDIIRecord>();

            if (pList == null || pList.Count < 1)
                return pRecList;

            foreach (Storage rec in pList)
            {
                if (rec == null || rec.Inflows == null || rec.Inflows.RDII == null)
                    continue;

                pRecList.Add(new InflowRDIIRecord(rec.AssetId, rec.Inflows.RDII));
            }
            return pRecList;
        }

        /// <summary>
        /// Replaces the RDII of the nodes in pList with the entries in pRecList. The reset to null
        /// runs before pRecList is checked, so a null or empty pRecList removes RDII from every
        /// node in the list. The five branches differ only in node type.
        /// </summary>
        public static void SaveData(object pList, List<InflowRDIIRecord> pRecList)
        {
            if (pList == null)
                return;

            if (pList is List<Junction>)
            {
                List<Junction> list = pList as List<Junction>;
                // Sets RDII to null rather than removing an item, since each node holds a single
                // RDII; ToList fixes the matches before ForEach, and nodes without Inflows are
                // untouched.
                list.Where(p => p.Inflows != null  && p.Inflows.RDII!=null).ToList().ForEach(p => p.Inflows.RDII = null);
                if (pRecList == null || pRecList.Count < 1)
                    return;

                // Lookup from AssetId to node; if it comes back null, the RDII values stay cleared
                // and nothing is assigned.
                var pObj = SWMMModelInfo.GetAssetDictionary(pList);
                if (pObj == null)
                    return;
                Dictionary<string, Junction> dict = pObj as Dictionary<string, Junction>;
             
                foreach (InflowRDIIRecord rec in pRecList)
                {
                    if (rec == null)
                        continue;

                    // A record is kept only when it has an AssetId and either a UHgroup or a
                    // positive SewerArea. Example: UHgroup empty and SewerArea 0 is dropped;
                    // UHgroup empty and SewerArea 12.5 is kept; UHgroup set and SewerArea 0 is
                    // kept.
                    if (string.IsNullOrEmpty(rec.AssetId) || (string.IsNullOrEmpty(rec.UHgroup) && rec.SewerArea <= 0) )
                    {
                        continue;
                    }

                    // Records whose asset is not in this list are skipped without notice.
                    if (!dict.ContainsKey(rec.AssetId))
                        continue;

                    Junction nd = dict[rec.AssetId];
                    if (nd == null)
                        continue;

                    // Only Inflows may need creating here, because RDII is a single value that is
                    // assigned directly.
                    if (nd.Inflows == null)
                        nd.Inflows = new Inflow();

                    // Assignment, not append: if pRecList holds two records for the same asset,
                    // the last one in list order wins.
                    nd.Inflows.RDII = rec.GetRec();
                }
            }
            else if (pList is List<Outfall>)
            {
                List<Outfall> list = pList as List<Outfall>;
                // Outfall branch: same reset-then-assign steps as the junction branch.
                list.Where(p => p.Inflows != null && p.Inflows.RDII != null).ToList().ForEach(p => p.Inflows.RDII = null);
                if (pRecList == null || pRecList.Count < 1)
                    return;

                var pObj = SWMMModelInfo.GetAssetDictionary(pList);
                if (pObj == null)
                    return;
                Dictionary<string, Outfall> dict = pObj as Dictionary<string, Outfall>;

                foreach (InflowRDIIRecord rec in pRecList)
                {
                    if (rec == null)
                        continue;

                    if (string.IsNullOrEmpty(rec.AssetId) || (string.IsNullOrEmpty(rec.UHgroup) && rec.SewerArea <= 0))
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

                    nd.Inflows.RDII = rec.GetRec();
                }
            }
            else if (pList is List<Divider>)
            {
                List<Divider> list = pList as List<Divider>;
                list.Where(p => p.Inflows != null && p.Inflows.RDII != null).ToList().ForEach(p => p.Inflows.RDII = null);
                if (pRecList == null || pRecList.Count < 1)
                    return;

                var pObj = SWMMModelInfo.GetAssetDictionary(pList);
                if (pObj == null)
                    return;
                Dictionary<string, Divider> dict = pObj as Dictionary<string, Divider>;

                foreach (InflowRDIIRecord rec in pRecList)
                {
                    if (rec == null)
                        continue;

                    if (string.IsNullOrEmpty(rec.AssetId) || (string.IsNullOrEmpty(rec.UHgroup) && rec.SewerArea <= 0))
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

                    nd.Inflows.RDII = rec.GetRec();
                }
            }
            else if (pList is List<Storage>)
            {
                List<Storage> list = pList as List<Storage>;
                list.Where(p => p.Inflows != null && p.Inflows.RDII != null).ToList().ForEach(p => p.Inflows.RDII = null);
                if (pRecList == null || pRecList.Count < 1)
                    return;

                var pObj = SWMMModelInfo.GetAssetDictionary(pList);
                if (pObj == null)
                    return;
                Dictionary<string, Storage> dict = pObj as Dictionary<string, Storage>;

                foreach (InflowRDIIRecord rec in pRecList)
                {
                    if (rec == null)
                        continue;

                    if (string.IsNullOrEmpty(rec.AssetId) || (string.IsNullOrEmpty(rec.UHgroup) && rec.SewerArea <= 0 ))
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

                    nd.Inflows.RDII = rec.GetRec();
                }
            }
            else if (pList is List<InflowRec>)
            {
                List<InflowRec> list = pList as List<InflowRec>;
                // InflowRec branch, which GetList(object) also reads, so records taken from such a
                // list can be written back here.
                list.Where(p => p.Inflows != null && p.Inflows.RDII != null).ToList().ForEach(p => p.Inflows.RDII = null);
                if (pRecList == null || pRecList.Count < 1)
                    return;

                var pObj = SWMMModelInfo.GetAssetDictionary(pList);
                if (pObj == null)
                    return;
                Dictionary<string, InflowRec> dict = pObj as Dictionary<string, InflowRec>;

                foreach (InflowRDIIRecord rec in pRecList)
                {
                    if (rec == null)
                        continue;

                    if (string.IsNullOrEmpty(rec.AssetId) || (string.IsNullOrEmpty(rec.UHgroup) && rec.SewerArea <= 0))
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

                    nd.Inflows.RDII = rec.GetRec();
                }
            }
        }
    }
}
