/*
 * Flattens the inflow lists held by SWMM junctions, outfalls, dividers, storage units and
 * InflowRec entries into one list of records, each tagged with the ID of the asset that owns it,
 * and writes such a list back onto the assets. GetList reads: for each asset it copies every
 * non-null InflowItem into a new InflowDirectRecord that carries that asset's AssetId. SaveData
 * writes: it first empties every asset's existing inflow list, then looks up each record's AssetId
 * in the dictionary from SWMMModelInfo.GetAssetDictionary and appends the record to that asset.
 * The Object overloads choose the typed branch by testing the list's runtime type. Passing a
 * GetList result back to SaveData with the same asset list replaces the assets' inflows with the
 * records that pass SaveData's checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.AssetModule.Utl
{
    using CyneTra.Editor.SWMM;

    /// <summary>
    /// 历时出流数据
    /// </summary>
    public class InflowDirectRecord : InflowItem
    {
        /// <summary>
        /// 资产ID
        /// </summary>
        public string AssetId
        {
            // SaveData uses this value as the key to find the owning asset, and skips records
            // where it is null or empty.
            get;
            set;
        }

        public InflowDirectRecord()
        {
            new InflowDirectRecord("",new InflowItem());
        }

        /// <summary>
        /// Copies each InflowItem field of pRec onto this record by assignment and does not keep
        /// pRec itself, so the new record holds pRec's values plus the owning asset's ID.
        /// </summary>
        public InflowDirectRecord(string sAssetId,InflowItem pRec)
        {
            AssetId = sAssetId;
            Descript=pRec.Descript ;
            Pollut = pRec.Pollut;
            Tseries = pRec.Tseries;
            Type = pRec.Type;
            Mfactor = pRec.Mfactor;
            Sfactor = pRec.Sfactor;
            Base = pRec.Base;
            Pat = pRec.Pat;
        }

        /// <summary>
        /// 获取直接出流数据
        /// </summary>
        /// <returns></returns>
        public InflowItem GetRec()
        {
             // Returns this object rather than a new InflowItem, so SaveData stores the record
             // itself in the asset's list. Later changes to the record show up in the asset, and
             // the stored element's runtime type stays InflowDirectRecord.
             return this ;
        }

        /// <summary>
        /// 获取直接出流数据
        /// </summary>
        /// <param name="pList"></param>
        /// <returns></returns>
        public static List<InflowDirectRecord> GetList(Object pList)
        {
            // A null argument yields an empty list rather than null, so callers can iterate the
            // result directly.
            if (pList == null) return new List<InflowDirectRecord>();
            // The type tests need the exact generic list type, so a List of any other element
            // type, such as List<object>, falls through to the empty list at the end.
            if(pList is List<CyneTra.Core.SWMM.Junction>)
            {
                return GetList(pList as List<CyneTra.Core.SWMM.Junction>);
            }
            else if (pList is List<CyneTra.Core.SWMM.Outfall>)
            {
                return GetList(pList as List<CyneTra.Core.SWMM.Outfall>);
            }
            else if (pList is List<CyneTra.Core.SWMM.Divider>)
            {
                return GetList(pList as List<CyneTra.Core.SWMM.Divider>);
            }
            else if (pList is List<CyneTra.Core.SWMM.Storage>)
            {
                return GetList(pList as List<CyneTra.Core.SWMM.Storage>);
            }
            else  if (pList is List<InflowRec>)
            {
                return GetList(pList as List<InflowRec>);
            }
            // Reached for any object that is not one of the five handled list types.
            return new List<InflowDirectRecord>();
        }

        /// <summary>
        /// 获取直接出流数据
        /// </summary>
        /// <param name="pList"></param>
        /// <returns></returns>
        public static List<InflowDirectRecord> GetList(List<InflowRec> pList)
        {
            List<InflowDirectRecord> llRecords = new List<InflowDirectRecord>();
            // Null or empty input returns the empty list created above.
            if (pList == null || pList.Count < 1) return llRecords;
            foreach (InflowRec pItem in pList)
            {
                // An asset with no inflow container, or with an empty list, adds no records. An
                // asset with N non-null items adds N records, in list order.
                if (pItem == null
                    || pItem.Inflows == null
                    || pItem.Inflows.Inflows == null || pItem.Inflows.Inflows.Count < 1) continue;

                foreach (InflowItem subItem in pItem.Inflows.Inflows)
                {
                    if (subItem == null) continue;
                    // For example, an asset "A1" that holds items X and Y yields two records, both
                    // tagged "A1", ahead of the records of the next asset.
                    llRecords.Add(new InflowDirectRecord(pItem.AssetId, subItem));
                }
            }
            return llRecords;
        }

        /// <summary>
        /// 获取直接出流数据
        /// </summary>
        /// <param name="pList"></param>
        /// <returns></returns>
        public static List<InflowDirectRecord> GetList(List<CyneTra.Core.SWMM.Junction> pList)
        {
            // Same flattening as the InflowRec overload, reading AssetId from each junction.
            List<InflowDirectRecord> llRecords = new List<InflowDirectRecord>();
            if (pList == null || pList.Count < 1) return llRecords;
            foreach (CyneTra.Core.SWMM.Junction pItem in pList)
            {
                if (pItem == null
                    || pItem.Inflows == null
                    || pItem.Inflows.Inflows == null || pItem.Inflows.Inflows.Count < 1) continue;

                foreach (InflowItem subItem in pItem.Inflows.Inflows)
                {
                    if (subItem == null) continue;
                    llRecords.Add(new InflowDirectRecord(pItem.AssetId , subItem));
                }
            }
            return llRecords;
        }

        /// <summary>
        /// 获取直接出流数据
        /// </summary>
        /// <param name="pList"></param>
        /// <returns></returns>
        public static List<InflowDirectRecord> GetList(List<CyneTra.Core.SWMM.Outfall> pList)
        {
            // Same flattening as the junction overload, applied to outfalls.
            List<InflowDirectRecord> llRecords = new List<InflowDirectRecord>();
            if (pList == null || pList.Count < 1) return llRecords;
            foreach (CyneTra.Core.SWMM.Outfall pItem in pList)
            {
                if (pItem == null
                    || pItem.Inflows == null
                    || pItem.Inflows.Inflows == null || pItem.Inflows.Inflows.Count < 1) continue;

                foreach (InflowItem subItem in pItem.Inflows.Inflows)
                {
                    if (subItem == null) continue;
                    llRecords.Add(new InflowDirectRecord(pItem.AssetId, subItem));
                }
            }
            return llRecords;
        }

        /// <summary>
        /// 获取直接出流数据
        /// </summary>
        /// <param name="pList"></param>
        /// <returns></returns>
        public static List<InflowDirectRecord> GetList(List<CyneTra.Core.SWMM.Divider> pList)
        {
            // Same flattening as the junction overload, applied to dividers.
            List<InflowDirectRecord> llRecords = new List<InflowDirectRecord>();
            if (pList == null || pList.Count < 1) return llRecords;
            foreach (CyneTra.Core.SWMM.Divider pItem in pList)
            {
                if (pItem == null
                    || pItem.Inflows == null
                    || pItem.Inflows.Inflows == null || pItem.Inflows.Inflows.Count < 1) continue;

                foreach (InflowItem subItem in pItem.Inflows.Inflows)
                {
                    if (subItem == null) continue;
                    llRecords.Add(new InflowDirectRecord(pItem.AssetId, subItem));
                }
            }
            return llRecords;
        }

        /// <summary>
        /// 获取直接出流数据
        /// </summary>
        /// <param name="pList"></param>
        /// <returns></returns>
        public static List<InflowDirectRecord> GetList(List<CyneTra.Core.SWMM.Storage> pList)
        {
            // Same flattening as the junction overload, applied to storage units.
            List<InflowDirectRecord> llRecords = new List<InflowDirectRecord>();
            if (pList == null || pList.Count < 1) return llRecords;
            foreach (CyneTra.Core.SWMM.Storage pItem in pList)
            {
                if (pItem == null
                    || pItem.Inflows == null
                    || pItem.Inflows.Inflows == null || pItem.Inflows.Inflows.Count < 1) continue;

                foreach (InflowItem subItem in pItem.Inflows.Inflows)
                {
                    if (subItem == null) continue;
                    llRecords.Add(new InflowDirectRecord(pItem.AssetId, subItem));
                }
            }
            return llRecords;
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="pList">端点要素</param>
        /// <param name="pRecList">直接入流记录</param>
        public static void SaveData(Object pList, List<InflowDirectRecord> pRecList)
        {
            // A null asset list returns without reading pRecList or changing any asset.
            if (pList == null) return;
            // Only the five list types tested below are handled. Any other object leaves every
            // asset unchanged.
            if (pList is List<CyneTra.Core.SWMM.Junction>)
            {
                List<CyneTra.Core.SWMM.Junction> pJList = pList as List<CyneTra.Core.SWMM.Junction>;
                // Clearing runs before the pRecList check, so a null or empty pRecList leaves
                // every junction with an empty inflow list. Clear empties each existing list in
                // place rather than assigning a new one.
                pJList.Where(p => p.Inflows!=null && p.Inflows.Inflows!=null && p.Inflows.Inflows.Count>0).ToList().ForEach(p => p.Inflows.Inflows.Clear());

                if (pRecList == null || pRecList.Count < 1) return;
                // Records are matched by looking up rec.AssetId in this dictionary. If the call
                // returns null, the lists stay cleared and nothing is added.
                Object pObj = CyneTra.Core.SWMM.SWMMModelInfo.GetAssetDictionary(pList);
                if (pObj == null) return;
                Dictionary<string, CyneTra.Core.SWMM.Junction> pDic = pObj as Dictionary<string, CyneTra.Core.SWMM.Junction>;
                foreach (InflowDirectRecord rec in pRecList)
                {
                    if (rec == null) continue;
                    // 污染物为空，资产ID为空，则继续
                    if (string.IsNullOrEmpty(rec.AssetId)|| string.IsNullOrEmpty(rec.Pollut)) continue;
                    //是否包含当前键
                    if (!pDic.ContainsKey(rec.AssetId)) continue;
                     
                    CyneTra.Core.SWMM.Junction pItem = pDic[rec.AssetId];
                    if (pItem == null) continue;
                    // Assets whose container or list is null get new ones here, because the
                    // clearing step only touched assets that already had a non-empty list.
                    if (pItem.Inflows == null) pItem.Inflows = new CyneTra.Editor.SWMM.Inflow();
                    if (pItem.Inflows.Inflows == null) pItem.Inflows.Inflows = new List<CyneTra.Editor.SWMM.InflowItem>();
                    // Several records with the same AssetId are each appended, in pRecList order.
                    // For example, two records for "A1" give A1 two inflow items.
                    pItem.Inflows.Inflows.Add(rec.GetRec());

                }
            }
            else if (pList is List<CyneTra.Core.SWMM.Outfall>)
            {
                List<CyneTra.Core.SWMM.Outfall> pJList = pList as List<CyneTra.Core.SWMM.Outfall>;
                // Same clear-then-append steps as the junction branch, applied to outfalls.
                pJList.Where(p => p.Inflows != null && p.Inflows.Inflows != null && p.Inflows.Inflows.Count > 0).ToList().ForEach(p => p.Inflows.Inflows.Clear());

                if (pRecList == null || pRecList.Count < 1) return;
                Object pObj = CyneTra.Core.SWMM.SWMMModelInfo.GetAssetDictionary(pList);
                if (pObj == null) return;
                Dictionary<string, CyneTra.Core.SWMM.Outfall> pDic = pObj as Dictionary<string, CyneTra.Core.SWMM.Outfall>;
                foreach (InflowDirectRecord rec in pRecList)
                {
                    if (rec == null) continue;
                    // 污染物为空，资产ID为空，则继续
                    if (string.IsNullOrEmpty(rec.AssetId) || string.IsNullOrEmpty(rec.Pollut)) continue;
                    //是否包含当前键
                    if (!pDic.ContainsKey(rec.AssetId)) continue;

                    // A record whose AssetId is not in the dictionary is dropped, so its inflow is
                    // not restored to any outfall.
                    CyneTra.Core.SWMM.Outfall pItem = pDic[rec.AssetId];
                    if (pItem == null) continue;
                    if (pItem.Inflows == null) pItem.Inflows = new CyneTra.Editor.SWMM.Inflow();
                    if (pItem.Inflows.Inflows == null) pItem.Inflows.Inflows = new List<CyneTra.Editor.SWMM.InflowItem>();
                    pItem.Inflows.Inflows.Add(rec.GetRec());

                }
            }
            else if (pList is List<CyneTra.Core.SWMM.Divider>)
            {
                List<CyneTra.Core.SWMM.Divider> pJList = pList as List<CyneTra.Core.SWMM.Divider>;
                // Same clear-then-append steps as the junction branch, applied to dividers.
                pJList.Where(p => p.Inflows != null && p.Inflows.Inflows != null && p.Inflows.Inflows.Count > 0).ToList().ForEach(p => p.Inflows.Inflows.Clear());

                if (pRecList == null || pRecList.Count < 1) return;
                Object pObj = CyneTra.Core.SWMM.SWMMModelInfo.GetAssetDictionary(pList);
                if (pObj == null) return;
                Dictionary<string, CyneTra.Core.SWMM.Divider> pDic = pObj as Dictionary<string, CyneTra.Core.SWMM.Divider>;
                foreach (InflowDirectRecord rec in pRecList)
                {
                    if (rec == null) continue;
                    // 污染物为空，资产ID为空，则继续
                    if (string.IsNullOrEmpty(rec.AssetId) || string.IsNullOrEmpty(rec.Pollut)) continue;
                    //是否包含当前键
                    if (!pDic.ContainsKey(rec.AssetId)) continue;

                    CyneTra.Core.SWMM.Divider pItem = pDic[rec.AssetId];
                    if (pItem == null) continue;
                    if (pItem.Inflows == null) pItem.Inflows = new CyneTra.Editor.SWMM.Inflow();
                    if (pItem.Inflows.Inflows == null) pItem.Inflows.Inflows = new List<CyneTra.Editor.SWMM.InflowItem>();
                    // The record object is appended directly, through GetRec, rather than a copy.
                    pItem.Inflows.Inflows.Add(rec.GetRec());

                }
            }
            else if (pList is List<CyneTra.Core.SWMM.Storage>)
            {
                List<CyneTra.Core.SWMM.Storage> pJList = pList as List<CyneTra.Core.SWMM.Storage>;
                // Same clear-then-append steps as the junction branch, applied to storage units.
                pJList.Where(p => p.Inflows != null && p.Inflows.Inflows != null && p.Inflows.Inflows.Count > 0).ToList().ForEach(p => p.Inflows.Inflows.Clear());

                if (pRecList == null || pRecList.Count < 1) return;
                Object pObj = CyneTra.Core.SWMM.SWMMModelInfo.GetAssetDictionary(pList);
                if (pObj == null) return;
                Dictionary<string, CyneTra.Core.SWMM.Storage> pDic = pObj as Dictionary<string, CyneTra.Core.SWMM.Storage>;
                foreach (InflowDirectRecord rec in pRecList)
                {
                    if (rec == null) continue;
                    // 污染物为空，资产ID为空，则继续
                    if (string.IsNullOrEmpty(rec.AssetId) || string.IsNullOrEmpty(rec.Pollut)) continue;
                    //是否包含当前键
                    if (!pDic.ContainsKey(rec.AssetId)) continue;

                    CyneTra.Core.SWMM.Storage pItem = pDic[rec.AssetId];
                    if (pItem == null) continue;
                    if (pItem.Inflows == null) pItem.Inflows = new CyneTra.Editor.SWMM.Inflow();
                    if (pItem.Inflows.Inflows == null) pItem.Inflows.Inflows = new List<CyneTra.Editor.SWMM.InflowItem>();
                    // Each storage unit's list is rebuilt only from records whose pollutant and
                    // asset ID are both non-empty.
                    pItem.Inflows.Inflows.Add(rec.GetRec());

                }
            }
            else if (pList is List<InflowRec>)
            {
                List<InflowRec> pJList = pList as List<InflowRec>;
                // InflowRec entries are cleared and refilled the same way as the asset branches.
                // Here the dictionary is cast to Dictionary<string, InflowRec>.
                pJList.Where(p => p.Inflows != null && p.Inflows.Inflows != null && p.Inflows.Inflows.Count > 0).ToList().ForEach(p => p.Inflows.Inflows.Clear());

                if (pRecList == null || pRecList.Count < 1) return;
                Object pObj = CyneTra.Core.SWMM.SWMMModelInfo.GetAssetDictionary(pList);
                if (pObj == null) return;
                Dictionary<string, InflowRec> pDic = pObj as Dictionary<string, InflowRec>;
                foreach (InflowDirectRecord rec in pRecList)
                {
                    if (rec == null) continue;
                    // 污染物为空，资产ID为空，则继续
                    if (string.IsNullOrEmpty(rec.AssetId) || string.IsNullOrEmpty(rec.Pollut)) continue;
                    //是否包含当前键
                    if (!pDic.ContainsKey(rec.AssetId)) continue;

                    InflowRec pItem = pDic[rec.AssetId];
                    if (pItem == null) continue;
                    if (pItem.Inflows == null) pItem.Inflows = new CyneTra.Editor.SWMM.Inflow();
                    if (pItem.Inflows.Inflows == null) pItem.Inflows.Inflows = new List<CyneTra.Editor.SWMM.InflowItem>();
                    // After this loop, each InflowRec holds exactly the accepted records that
                    // carry its ID, in pRecList order.
                    pItem.Inflows.Inflows.Add(rec.GetRec());

                }
            }
        }
    }
}
