/*
 * Turns the dry-weather-flow entries held on SWMM node objects into one row per entry, each tagged
 * with its node's AssetId, and writes edited rows back onto the nodes. GetList(object) picks a
 * typed overload from the list's runtime type, and each overload walks the nodes and copies every
 * non-null DWF through the two-argument constructor. SaveData goes the other way: it empties the
 * DWF lists of the nodes it is given, then looks each row's node up by AssetId in the dictionary
 * from SWMMModelInfo.GetAssetDictionary and appends a fresh copy made by GetRec. Rows are matched
 * to nodes only through AssetId, never through object references.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CyneTra.Core.SWMM;
namespace CyneTra.AssetModule
{
    /// <summary>
    /// 枚举结点旱流属性
    /// </summary>
    public class InflowDWFRecord : Editor.SWMM.DWF
    {
        /// <summary>
        /// 结点ID
        /// </summary>
        public string AssetId { get; set; }

        public InflowDWFRecord()
        {
            new InflowDWFRecord("", new Editor.SWMM.DWF());
        }

        /// <summary>
        /// Copies the seven DWF fields of pRec into this row instead of keeping pRec, so edits to
        /// the row do not reach the node until SaveData runs. pRec's members are read with no null
        /// check, so a null pRec throws.
        /// </summary>
        public InflowDWFRecord(string sAssetId, Editor.SWMM.DWF pRec)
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
        /// Returns a copy of the row, so after SaveData the node and the grid row stay apart.
        /// </summary>
        public Editor.SWMM.DWF GetRec()
        {
            return new Editor.SWMM.DWF { Descript = Descript, Pollut = Pollut, Base = Base, Pat1 = Pat1, Pat2 = Pat2, Pat3 = Pat3, Pat4 = Pat4 };
        }

        /// <summary>
        /// 确定枚举要素列表
        /// </summary>
        public static List<InflowDWFRecord> GetList(object pList)
        {
            // A null list, and any list type not matched below, both give an empty list, so
            // callers never receive null.
            if (pList == null) { return new List<InflowDWFRecord>(); }

            // Each check tests the exact closed generic type. List<T> is not covariant, so a list
            // whose element type is some other, even related, type matches none of these checks.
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

            return new List<InflowDWFRecord>();
        }


        /// <summary>
        /// 确定枚举要素列表
        /// </summary>
        public static List<InflowDWFRecord> GetList(List<Editor.SWMM.InflowRec> pList)
        {
            // Yields one row for each non-null DWF in each record's Inflows.DWFs, in list order.
            // Records that are null, lack Inflows, or have a null or empty DWF list add nothing.
            // Example: record A with two DWFs and record B with none give two rows, both carrying
            // A's AssetId.
            List<InflowDWFRecord> list = new List<InflowDWFRecord>();
            if (pList == null || pList.Count < 1) return list;

            foreach (Editor.SWMM.InflowRec pRec in pList)
            {
                if (pRec == null || pRec.Inflows == null || pRec.Inflows.DWFs == null || pRec.Inflows.DWFs.Count < 1)
                {
                    continue;
                }

                foreach (Editor.SWMM.DWF pDWF in pRec.Inflows.DWFs)
                {
                    if (pDWF == null) continue;
                    list.Add(new InflowDWFRecord(pRec.AssetId, pDWF));
                }
            }

            return list;
        }



        /// <summary>
        /// 确定要素枚举特征行
        /// </summary>
        public static List<InflowDWFRecord> GetList(List<Core.SWMM.Junction> pList)
        {
            // Same walk over Junction nodes. A junction with three DWF entries, one of them null,
            // contributes two rows carrying that junction's AssetId.
            List<InflowDWFRecord> list = new List<InflowDWFRecord>();
            if (pList == null || pList.Count < 1) return list;

            foreach (Core.SWMM.Junction pRec in pList)
            {
                if (pRec == null || pRec.Inflows == null || pRec.Inflows.DWFs == null || pRec.Inflows.DWFs.Count < 1)
                {
                    continue;
                }

                foreach (Editor.SWMM.DWF pDWF in pRec.Inflows.DWFs)
                {
                    if (pDWF == null) continue;
                    list.Add(new InflowDWFRecord(pRec.AssetId, pDWF));
                }
            }

            return list;
        }

        /// <summary>
        /// 确定要素枚举特征行
        /// </summary>
        public static List<InflowDWFRecord> GetList(List<Core.SWMM.Outfall> pList)
        {
            // Outfall nodes are filtered the same way: null nodes, missing Inflows, and null or
            // empty DWF lists are skipped.
            List<InflowDWFRecord> list = new List<InflowDWFRecord>();
            if (pList == null || pList.Count < 1) return list;

            foreach (Core.SWMM.Outfall pRec in pList)
            {
                if (pRec == null || pRec.Inflows == null || pRec.Inflows.DWFs == null || pRec.Inflows.DWFs.Count < 1)
                {
                    continue;
                }

                foreach (Editor.SWMM.DWF pDWF in pRec.Inflows.DWFs)
                {
                    if (pDWF == null) continue;
                    list.Add(new InflowDWFRecord(pRec.AssetId, pDWF));
                }
            }

            return list;
        }

        /// <summary>
        /// 确定要素枚举特征行
        /// </summary>
        public static List<InflowDWFRecord> GetList(List<Core.SWMM.Divider> pList)
        {
            // Divider nodes follow the same rules, one row per non-null DWF, in node order and
            // then entry order.
            List<InflowDWFRecord> list = new List<InflowDWFRecord>();
            if (pList == null || pList.Count < 1) return list;

            foreach (Core.SWMM.Divider pRec in pList)
            {
                if (pRec == null || pRec.Inflows == null || pRec.Inflows.DWFs == null || pRec.Inflows.DWFs.Count < 1)
                {
                    continue;
                }

                foreach (Editor.SWMM.DWF pDWF in pRec.Inflows.DWFs)
                {
                    if (pDWF == null) continue;
                    list.Add(new InflowDWFRecord(pRec.AssetId, pDWF));
                }
            }

            return list;
        }

        /// <summary>
        /// 确定要素枚举特征行
        /// </summary>
        public static List<InflowDWFRecord> GetList(List<Core.SWMM.Storage> pList)
        {
            // Storage nodes follow the same rules; the returned list is empty, not null, when no
            // storage node carries dry-weather flow.
            List<InflowDWFRecord> list = new List<InflowDWFRecord>();
            if (pList == null || pList.Count < 1) return list;

            foreach (Core.SWMM.Storage pRec in pList)
            {
                if (pRec == null || pRec.Inflows == null || pRec.Inflows.DWFs == null || pRec.Inflows.DWFs.Count < 1)
                {
                    continue;
                }

                foreach (Editor.SWMM.DWF pDWF in pRec.Inflows.DWFs)
                {
                    if (pDWF == null) continue;
                    list.Add(new InflowDWFRecord(pRec.AssetId, pDWF));
                }
            }

            return list;
        }





        /// <summary>
        /// 保存列表数据
        /// </summary>
        public static void SaveData(object pList, List<InflowDWFRecord> pRecList)
        {
            // Returning here leaves every node's existing DWFs untouched, unlike an empty
            // pRecList, which clears them.
            if (pList == null) return;

            if (pList is List<Core.SWMM.Junction>)
            {
                var list = pList as List<Core.SWMM.Junction>;
                // Every node in the list that has DWF entries is emptied first, so afterwards the
                // nodes hold exactly the rows that survive the checks below. This runs before
                // pRecList is checked, so a null or empty pRecList removes all dry-weather flow
                // from these nodes. ToList materialises the filtered nodes so that List.ForEach
                // can clear each one.
                list.Where(p => p.Inflows != null && p.Inflows.DWFs != null && p.Inflows.DWFs.Count > 0)
                    .ToList().ForEach(p => p.Inflows.DWFs.Clear());
                if (pRecList == null || pRecList.Count < 1) return;
                // The result is cast to a dictionary keyed by AssetId with Junction values. If it
                // is null, the method returns with the nodes already cleared.
                var pClsList = SWMMModelInfo.GetAssetDictionary(pList);
                if (pClsList == null) return;
                var pNodes = pClsList as Dictionary<string, Core.SWMM.Junction>;
                foreach (InflowDWFRecord pRec in pRecList)
                {
                    if (pRec == null) continue;
                    // Rows without an AssetId or a Pollut are dropped, so a row whose pollutant
                    // was left blank is not saved.
                    if (string.IsNullOrEmpty(pRec.AssetId) || string.IsNullOrEmpty(pRec.Pollut)) { continue; }
                    // A row naming a node that is not in this dictionary is skipped; no node is
                    // created for it.
                    if (!pNodes.ContainsKey(pRec.AssetId)) { continue; }
                    var pNode = pNodes[pRec.AssetId];
                    if (pNode == null) { continue; }

                    // A node with no Inflows or no DWF list gets new ones here, so a row can add
                    // dry-weather flow to a node that had none.
                    if (pNode.Inflows == null) pNode.Inflows = new Editor.SWMM.Inflow();
                    if (pNode.Inflows.DWFs == null) pNode.Inflows.DWFs = new List<Editor.SWMM.DWF>();
                    // Rows are appended in pRecList order, so several rows with one AssetId all
                    // land on that node. Example: rows (J1, X) and (J1, Y) leave J1 with two DWFs,
                    // X followed by Y.
                    pNode.Inflows.DWFs.Add(pRec.GetRec());
                }
            }
            else if (pList is List<Core.SWMM.Outfall>)
            {
                // Outfalls go through the same clear-then-append steps, using a dictionary with
                // Outfall values.
                var list = pList as List<Core.SWMM.Outfall>;
                list.Where(p => p.Inflows != null && p.Inflows.DWFs != null && p.Inflows.DWFs.Count > 0)
                    .ToList().ForEach(p => p.Inflows.DWFs.Clear());
                if (pRecList == null || pRecList.Count < 1) return;
                var pClsList = SWMMModelInfo.GetAssetDictionary(pList);
                if (pClsList == null) return;
                var pNodes = pClsList as Dictionary<string, Core.SWMM.Outfall>;
                foreach (InflowDWFRecord pRec in pRecList)
                {
                    if (pRec == null) continue;
                    if (string.IsNullOrEmpty(pRec.AssetId) || string.IsNullOrEmpty(pRec.Pollut)) { continue; }
                    if (!pNodes.ContainsKey(pRec.AssetId)) { continue; }
                    var pNode = pNodes[pRec.AssetId];
                    if (pNode == null) { continue; }

                    if (pNode.Inflows == null) pNode.Inflows = new Editor.SWMM.Inflow();
                    if (pNode.Inflows.DWFs == null) pNode.Inflows.DWFs = new List<Editor.SWMM.DWF>();
                    pNode.Inflows.DWFs.Add(pRec.GetRec());
                }
            }
            else if (pList is List<Core.SWMM.Divider>)
            {
                // Dividers use the same steps; a null dictionary again leaves them cleared.
                var list = pList as List<Core.SWMM.Divider>;
                list.Where(p => p.Inflows != null && p.Inflows.DWFs != null && p.Inflows.DWFs.Count > 0)
                    .ToList().ForEach(p => p.Inflows.DWFs.Clear());
                if (pRecList == null || pRecList.Count < 1) return;
                var pClsList = SWMMModelInfo.GetAssetDictionary(pList);
                if (pClsList == null) return;
                var pNodes = pClsList as Dictionary<string, Core.SWMM.Divider>;
                foreach (InflowDWFRecord pRec in pRecList)
                {
                    if (pRec == null) continue;
                    if (string.IsNullOrEmpty(pRec.AssetId) || string.IsNullOrEmpty(pRec.Pollut)) { continue; }
                    if (!pNodes.ContainsKey(pRec.AssetId)) { continue; }
                    var pNode = pNodes[pRec.AssetId];
                    if (pNode == null) { continue; }

                    if (pNode.Inflows == null) pNode.Inflows = new Editor.SWMM.Inflow();
                    if (pNode.Inflows.DWFs == null) pNode.Inflows.DWFs = new List<Editor.SWMM.DWF>();
                    pNode.Inflows.DWFs.Add(pRec.GetRec());
                }
            }
            else if (pList is List<Core.SWMM.Storage>)
            {
                // Storage nodes use the same steps, with the same skipping of blank AssetId or
                // Pollut rows.
                var list = pList as List<Core.SWMM.Storage>;
                list.Where(p => p.Inflows != null && p.Inflows.DWFs != null && p.Inflows.DWFs.Count > 0)
                    .ToList().ForEach(p => p.Inflows.DWFs.Clear());
                if (pRecList == null || pRecList.Count < 1) return;
                var pClsList = SWMMModelInfo.GetAssetDictionary(pList);
                if (pClsList == null) return;
                var pNodes = pClsList as Dictionary<string, Core.SWMM.Storage>;
                foreach (InflowDWFRecord pRec in pRecList)
                {
                    if (pRec == null) continue;
                    if (string.IsNullOrEmpty(pRec.AssetId) || string.IsNullOrEmpty(pRec.Pollut)) { continue; }
                    if (!pNodes.ContainsKey(pRec.AssetId)) { continue; }
                    var pNode = pNodes[pRec.AssetId];
                    if (pNode == null) { continue; }

                    if (pNode.Inflows == null) pNode.Inflows = new Editor.SWMM.Inflow();
                    if (pNode.Inflows.DWFs == null) pNode.Inflows.DWFs = new List<Editor.SWMM.DWF>();
                    pNode.Inflows.DWFs.Add(pRec.GetRec());
                }
            }

            // This is a plain if, not an else-if, but an object has only one runtime List type, so
            // at most one branch in the method runs. InflowRec records are cleared and refilled
            // exactly like the node branches.
            if (pList is List<Editor.SWMM.InflowRec>)
            {
                var list = pList as List<Editor.SWMM.InflowRec>;
                list.Where(p => p.Inflows != null && p.Inflows.DWFs != null && p.Inflows.DWFs.Count > 0)
                    .ToList().ForEach(p => p.Inflows.DWFs.Clear());
                if (pRecList == null || pRecList.Count < 1) return;
                var pClsList = SWMMModelInfo.GetAssetDictionary(pList);
                if (pClsList == null) return;
                var pNodes = pClsList as Dictionary<string, Editor.SWMM.InflowRec>;
                foreach (InflowDWFRecord pRec in pRecList)
                {
                    if (pRec == null) continue;
                    if (string.IsNullOrEmpty(pRec.AssetId) || string.IsNullOrEmpty(pRec.Pollut)) { continue; }
                    if (!pNodes.ContainsKey(pRec.AssetId)) { continue; }
                    var pNode = pNodes[pRec.AssetId];
                    if (pNode == null) { continue; }

                    if (pNode.Inflows == null) pNode.Inflows = new Editor.SWMM.Inflow();
                    if (pNode.Inflows.DWFs == null) pNode.Inflows.DWFs = new List<Editor.SWMM.DWF>();
                    pNode.Inflows.DWFs.Add(pRec.GetRec());
                }
            }
        }


    }
}
