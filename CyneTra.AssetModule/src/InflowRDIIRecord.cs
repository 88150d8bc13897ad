/*
 * Shows the single RDII entry on each SWMM node as one row tagged with the node's AssetId, and
 * writes edited rows back. GetList(object) dispatches on the list's runtime type to a typed
 * overload. Each overload emits a row for every node whose Inflows.RDII is set. SaveData first
 * sets RDII to null on every node in the list. Then, for each usable row, it finds the node by
 * AssetId in the dictionary from SWMMModelInfo.GetAssetDictionary and assigns a fresh copy from
 * GetRec. A node holds one RDII, so rows replace rather than accumulate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using CyneTra.Core.SWMM;
namespace CyneTra.AssetModule
{
    /// <summary>
    /// 枚举结点RDII属性
    /// </summary>
    public class InflowRDIIRecord : Editor.SWMM.RDII
    {
        /// <summary>
        /// 结点ID
        /// </summary>
        public string AssetId { get; set; }

        public InflowRDIIRecord()
        {
            new InflowRDIIRecord("", new Editor.SWMM.RDII());
        }

        /// <summary>
        /// Copies the three RDII fields into this row instead of keeping pRec, so edits stay on the
        /// row until SaveData. A null pRec throws, because its members are read unchecked.
        /// </summary>
        public InflowRDIIRecord(string sAssetId, Editor.SWMM.RDII pRec)
        {
            AssetId = sAssetId;

            Descript = pRec.Descript;
            UHgroup = pRec.UHgroup;
            SewerArea = pRec.SewerArea;
        }


        /// <summary>
        /// Returns a copy of the row, so after SaveData the node and the grid row stay apart.
        /// </summary>
        public Editor.SWMM.RDII GetRec()
        {
            return new Editor.SWMM.RDII { Descript = Descript, UHgroup = UHgroup, SewerArea = SewerArea };
        }

        /// <summary>
        /// 确定枚举要素列表
        /// </summary>
        public static List<InflowRDIIRecord> GetList(object pList)
        {
            // Null input and unmatched list types give an empty list, never null.
            if (pList == null) return new List<InflowRDIIRecord>();

            // The type tests match only these exact List<T> types; List<T> is not covariant, so a
            // list of another element type falls through to the empty result.
            if (pList is List<Core.SWMM.Junction>)
            {
                var pJuncList = pList as List<Core.SWMM.Junction>;
                return GetList(pJuncList);
            }

            if (pList is List<Core.SWMM.Outfall>)
            {
                var pJuncList = pList as List<Core.SWMM.Outfall>;
                return GetList(pJuncList);
            }

            if (pList is List<Core.SWMM.Divider>)
            {
                var pJuncList = pList as List<Core.SWMM.Divider>;
                return GetList(pJuncList);
            }

            if (pList is List<Core.SWMM.Storage>)
            {
                var pJuncList = pList as List<Core.SWMM.Storage>;
                return GetList(pJuncList);
            }

            if (pList is List<Editor.SWMM.InflowRec>)
            {
                var pJuncList = pList as List<Editor.SWMM.InflowRec>;
                return GetList(pJuncList);
            }

            return new List<InflowRDIIRecord>();
        }


        /// <summary>
        /// 确定枚举要素列表
        /// </summary>
        public static List<InflowRDIIRecord> GetList(List<Editor.SWMM.InflowRec> pList)
        {
            // Each record gives at most one row, because Inflows holds a single RDII. Records that
            // are null or lack Inflows or RDII give none. Example: three records, only one with
            // RDII set, give one row.
            List<InflowRDIIRecord> list = new List<InflowRDIIRecord>();
            if (pList == null || pList.Count < 1) return list;

            foreach (Editor.SWMM.InflowRec pRec in pList)
            {
                if (pRec == null || pRec.Inflows == null || pRec.Inflows.RDII == null)
                {
                    continue;
                }

                list.Add(new InflowRDIIRecord(pRec.AssetId, pRec.Inflows.RDII));
            }

            return list;
        }


        /// <summary>
        /// 确定要素枚举特征行
        /// </summary>
        public static List<InflowRDIIRecord> GetList(List<Core.SWMM.Junction> pList)
        {
            // Junctions are handled the same way: one row per junction that has an RDII, in list
            // order.
            List<InflowRDIIRecord> list = new List<InflowRDIIRecord>();
            if (pList == null || pList.Count < 1) return list;

            foreach (Core.SWMM.Junction pRec in pList)
            {
                if (pRec == null || pRec.Inflows == null || pRec.Inflows.RDII == null)
                {
                    continue;
                }

                list.Add(new InflowRDIIRecord(pRec.AssetId, pRec.Inflows.RDII));
            }

            return list;
        }

        /// <summary>
        /// 确定要素枚举特征行
        /// </summary>
        public static List<InflowRDIIRecord> GetList(List<Core.SWMM.Outfall> pList)
        {
            // Outfalls with no Inflows or no RDII contribute nothing.
            List<InflowRDIIRecord> list = new List<InflowRDIIRecord>();
            if (pList == null || pList.Count < 1) return list;

            foreach (Core.SWMM.Outfall pRec in pList)
            {
                if (pRec == null || pRec.Inflows == null || pRec.Inflows.RDII == null)
                {
                    continue;
                }

                list.Add(new InflowRDIIRecord(pRec.AssetId, pRec.Inflows.RDII));
            }


            return list;
        }

        /// <summary>
        /// 确定要素枚举特征行
        /// </summary>
        public static List<InflowRDIIRecord> GetList(List<Core.SWMM.Divider> pList)
        {
            // Dividers follow the same one-row-per-node rule.
            List<InflowRDIIRecord> list = new List<InflowRDIIRecord>();
            if (pList == null || pList.Count < 1) return list;

            foreach (Core.SWMM.Divider pRec in pList)
            {
                if (pRec == null || pRec.Inflows == null || pRec.Inflows.RDII == null)
                {
                    continue;
                }

                list.Add(new InflowRDIIRecord(pRec.AssetId, pRec.Inflows.RDII));
            }


            return list;
        }

        /// <summary>
        /// 确定要素枚举特征行
        /// </summary>
        public static List<InflowRDIIRecord> GetList(List<Core.SWMM.Storage> pList)
        {
            // Storage nodes follow the same rule; the result is empty, not null, when none carries
            // RDII.
            List<InflowRDIIRecord> list = new List<InflowRDIIRecord>();
            if (pList == null || pList.Count < 1) return list;

            foreach (Core.SWMM.Storage pRec in pList)
            {
                if (pRec == null || pRec.Inflows == null || pRec.Inflows.RDII == null)
                {
                    continue;
                }

                list.Add(new InflowRDIIRecord(pRec.AssetId, pRec.Inflows.RDII));
            }


            return list;
        }




        /// <summary>
        /// 保存列表数据
        /// </summary>
        public static void SaveData(object pList, List<InflowRDIIRecord> pRecList)
        {
            // Returning here leaves every node's RDII as it was, whereas an empty pRecList clears
            // them all.
            if (pList == null) return;

            if (pList is List<Core.SWMM.Junction>)
            {
                var list = pList as List<Core.SWMM.Junction>;
                // RDII is set to null on every node in the list before pRecList is checked, so a
                // null or empty pRecList removes all RDII from these nodes. Nodes no row points at
                // also end up without RDII.
                list.Where(p => p.Inflows != null && p.Inflows.RDII != null)
                    .ToList().ForEach(p => p.Inflows.RDII = null);
                if (pRecList == null || pRecList.Count < 1) return;
                // The result is cast to a dictionary keyed by AssetId. If it is null, the method
                // returns with the nodes already cleared.
                var pClsList = SWMMModelInfo.GetAssetDictionary(pList);
                if (pClsList == null) return;
                var pNodes = pClsList as Dictionary<string, Core.SWMM.Junction>;
                foreach (InflowRDIIRecord pRec in pRecList)
                {
                    if (pRec == null) continue;
                    // Because && binds tighter than ||, a row is skipped when AssetId is empty, or
                    // when UHgroup is empty and SewerArea is also zero or less. Example: empty
                    // UHgroup with SewerArea 2.5 is kept, empty UHgroup with 0 is dropped, and a
                    // set UHgroup with 0 is kept.
                    if (string.IsNullOrEmpty(pRec.AssetId) || string.IsNullOrEmpty(pRec.UHgroup) && pRec.SewerArea <= 0.0) { continue; }
                    // Rows whose AssetId is not among these junctions are ignored.
                    if (!pNodes.ContainsKey(pRec.AssetId)) { continue; }
                    var pNode = pNodes[pRec.AssetId];
                    if (pNode == null) { continue; }

                    // Only Inflows may need creating; RDII is then assigned outright, so when two
                    // rows share an AssetId the later one in pRecList wins.
                    if (pNode.Inflows == null) pNode.Inflows = new Editor.SWMM.Inflow();
                    pNode.Inflows.RDII = pRec.GetRec();
                }
            }
            else if (pList is List<Core.SWMM.Outfall>)
            {
                // Outfalls go through the same clear-then-assign steps, using a dictionary with
                // Outfall values.
                var list = pList as List<Core.SWMM.Outfall>;
                list.Where(p => p.Inflows != null && p.Inflows.RDII != null)
                    .ToList().ForEach(p => p.Inflows.RDII = null);
                if (pRecList == null || pRecList.Count < 1) return;
                var pClsList = SWMMModelInfo.GetAssetDictionary(pList);
                if (pClsList == null) return;
                var pNodes = pClsList as Dictionary<string, Core.SWMM.Outfall>;
                foreach (InflowRDIIRecord pRec in pRecList)
                {
                    if (pRec == null) continue;
                    if (string.IsNullOrEmpty(pRec.AssetId) || string.IsNullOrEmpty(pRec.UHgroup) && pRec.SewerArea <= 0.0) { continue; }
                    if (!pNodes.ContainsKey(pRec.AssetId)) { continue; }
                    var pNode = pNodes[pRec.AssetId];
                    if (pNode == null) { continue; }

                    if (pNode.Inflows == null) pNode.Inflows = new Editor.SWMM.Inflow();
                    pNode.Inflows.RDII = pRec.GetRec();
                }
            }
            else if (pList is List<Core.SWMM.Divider>)
            {
                // Dividers use the same steps and the same skip rule for rows.
                var list = pList as List<Core.SWMM.Divider>;
                list.Where(p => p.Inflows != null && p.Inflows.RDII != null)
                    .ToList().ForEach(p => p.Inflows.RDII = null);
                if (pRecList == null || pRecList.Count < 1) return;
                var pClsList = SWMMModelInfo.GetAssetDictionary(pList);
                if (pClsList == null) return;
                var pNodes = pClsList as Dictionary<string, Core.SWMM.Divider>;
                foreach (InflowRDIIRecord pRec in pRecList)
                {
                    if (pRec == null) continue;
                    if (string.IsNullOrEmpty(pRec.AssetId) || string.IsNullOrEmpty(pRec.UHgroup) && pRec.SewerArea <= 0.0) { continue; }
                    if (!pNodes.ContainsKey(pRec.AssetId)) { continue; }
                    var pNode = pNodes[pRec.AssetId];
                    if (pNode == null) { continue; }

                    if (pNode.Inflows == null) pNode.Inflows = new Editor.SWMM.Inflow();
                    pNode.Inflows.RDII = pRec.GetRec();
                }
            }
            else if (pList is List<Core.SWMM.Storage>)
            {
                // Storage nodes use the same steps; a missing node or a null dictionary entry
                // skips the row.
                var list = pList as List<Core.SWMM.Storage>;
                list.Where(p => p.Inflows != null && p.Inflows.RDII != null)
                    .ToList().ForEach(p => p.Inflows.RDII = null);
                if (pRecList == null || pRecList.Count < 1) return;
                var pClsList = SWMMModelInfo.GetAssetDictionary(pList);
                if (pClsList == null) return;
                var pNodes = pClsList as Dictionary<string, Core.SWMM.Storage>;
                foreach (InflowRDIIRecord pRec in pRecList)
                {
                    if (pRec == null) continue;
                    if (string.IsNullOrEmpty(pRec.AssetId) || string.IsNullOrEmpty(pRec.UHgroup) && pRec.SewerArea <= 0.0) { continue; }
                    if (!pNodes.ContainsKey(pRec.AssetId)) { continue; }
                    var pNode = pNodes[pRec.AssetId];
                    if (pNode == null) { continue; }

                    if (pNode.Inflows == null) pNode.Inflows = new Editor.SWMM.Inflow();
                    pNode.Inflows.RDII = pRec.GetRec();
                }
            }

            // A separate if, but only one List type can match a given object. InflowRec records
            // are cleared and reassigned exactly like the node branches.
            if (pList is List<Editor.SWMM.InflowRec>)
            {
                var list = pList as List<Editor.SWMM.InflowRec>;
                list.Where(p => p.Inflows != null && p.Inflows.RDII != null)
                    .ToList().ForEach(p => p.Inflows.RDII = null);
                if (pRecList == null || pRecList.Count < 1) return;
                var pClsList = SWMMModelInfo.GetAssetDictionary(pList);
                if (pClsList == null) return;
                var pNodes = pClsList as Dictionary<string, Editor.SWMM.InflowRec>;
                foreach (InflowRDIIRecord pRec in pRecList)
                {
                    if (pRec == null) continue;
                    if (string.IsNullOrEmpty(pRec.AssetId) || string.IsNullOrEmpty(pRec.UHgroup) && pRec.SewerArea <= 0.0) { continue; }
                    if (!pNodes.ContainsKey(pRec.AssetId)) { continue; }
                    var pNode = pNodes[pRec.AssetId];
                    if (pNode == null) { continue; }

                    if (pNode.Inflows == null) pNode.Inflows = new Editor.SWMM.Inflow();
                    pNode.Inflows.RDII = pRec.GetRec();
                }
            }
        }

    }
}
