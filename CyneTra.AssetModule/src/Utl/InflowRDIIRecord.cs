/*
 * Converts the RDII settings held by node collections into a flat, editable list in which each
 * entry names its owning asset by AssetId, and writes such a list back. An asset holds at most one
 * RDII object, so GetList yields at most one record per asset and SaveData assigns rather than
 * appends. SaveData first sets RDII to null on every asset in the list, then attaches each
 * accepted record to the asset found under its AssetId. The object-typed overloads pick the branch
 * from the runtime list type, with the same five element types supported in both.
 */
using CyneTra.Core.SWMM;
using CyneTra.Editor.SWMM;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CyneTra.AssetModule.Utl
{
    /// <summary>
    /// An RDII carrying the AssetId of its asset; deriving from RDII lets SaveData assign the
    /// record object itself to Inflows.RDII.
    /// </summary>
    public class InflowRDIIRecord : CyneTra.Editor.SWMM.RDII
    {
        public string AssetId { get; set; }

        /// <summary>
        /// AssetId of the instance being built stays null, so SaveData skips such a record until it
        /// is given an id.
        /// </summary>
        public InflowRDIIRecord()
        {
            var y = new InflowRDIIRecord("", new CyneTra.Editor.SWMM.RDII());
        }
        /// <summary>
        /// Copies Descript, UHgroup and SewerArea from pRec into this new instance; pRec must be
        /// non-null, which the typed GetList overloads check before calling.
        /// </summary>
        public InflowRDIIRecord(string sAssetId, CyneTra.Editor.SWMM.RDII pRec)
        {
            AssetId = sAssetId;

            Descript = pRec.Descript;
            UHgroup = pRec.UHgroup;
            SewerArea = pRec.SewerArea;
        }
        /// <summary>
        /// Returns this instance as RDII, not a copy, so the RDII stored on an asset is the record
        /// object with its AssetId.
        /// </summary>
        public CyneTra.Editor.SWMM.RDII GetRec()
        {
            return this;
        }
        /// <summary>
        /// Same runtime dispatch as the DWF variant: null or any other list type gives an empty
        /// list, never null.
        /// </summary>
        public static List<InflowRDIIRecord> GetList(object pList)
        {
            if (pList == null) return new List<InflowRDIIRecord>();

            if (pList is List<Junction>) return GetList(pList as List<Junction>);
            else if (pList is List<Outfall>) return GetList(pList as List<Outfall>);
            else if (pList is List<Divider>) return GetList(pList as List<Divider>);
            else if (pList is List<Storage>) return GetList(pList as List<Storage>);
            else if (pList is List<InflowRec>) return GetList(pList as List<InflowRec>);
            else return new List<InflowRDIIRecord>();
        }
        /// <summary>
        /// One record per asset that has an RDII, in list order; for three inflows of which only
        /// the second has an RDII, the result holds one record with that inflow's AssetId.
        /// </summary>
        public static List<InflowRDIIRecord> GetList(List<InflowRec> pList)
        {
            List<InflowRDIIRecord> aList = new List<InflowRDIIRecord>();

            if (pList == null || pList.Count < 1) return aList;

            foreach (InflowRec aRec in pList)
            {
                if (aRec == null || aRec.Inflows == null || aRec.Inflows.RDII == null) continue;
                aList.Add(new InflowRDIIRecord(aRec.AssetId, aRec.Inflows.RDII));
            }

            return aList;
        }
        /// <summary>
        /// Same extraction as the InflowRec overload, applied to junctions.
        /// </summary>
        public static List<InflowRDIIRecord> GetList(List<Junction> pList)
        {
            List<InflowRDIIRecord> aList = new List<InflowRDIIRecord>();

            if (pList == null || pList.Count < 1) return aList;

            foreach (Junction aRec in pList)
            {
                if (aRec == null || aRec.Inflows == null || aRec.Inflows.RDII == null) continue;
                aList.Add(new InflowRDIIRecord(aRec.AssetId, aRec.Inflows.RDII));
            }

            return aList;
        }
        /// <summary>
        /// Same extraction as the InflowRec overload, applied to outfalls.
        /// </summary>
        public static List<InflowRDIIRecord> GetList(List<Outfall> pList)
        {
            List<InflowRDIIRecord> aList = new List<InflowRDIIRecord>();

            if (pList == null || pList.Count < 1) return aList;

            foreach (Outfall aRec in pList)
            {
                if (aRec == null || aRec.Inflows == null || aRec.Inflows.RDII == null) continue;
                aList.Add(new InflowRDIIRecord(aRec.AssetId, aRec.Inflows.RDII));
            }

            return aList;
        }
        /// <summary>
        /// Same extraction as the InflowRec overload, applied to dividers.
        /// </summary>
        public static List<InflowRDIIRecord> GetList(List<Divider> pList)
        {
            List<InflowRDIIRecord> aList = new List<InflowRDIIRecord>();

            if (pList == null || pList.Count < 1) return aList;

            foreach (Divider aRec in pList)
            {
                if (aRec == null || aRec.Inflows == null || aRec.Inflows.RDII == null) continue;
                aList.Add(new InflowRDIIRecord(aRec.AssetId, aRec.Inflows.RDII));
            }

            return aList;
        }
        /// <summary>
        /// Same extraction as the InflowRec overload, applied to storage nodes.
        /// </summary>
        public static List<InflowRDIIRecord> GetList(List<Storage> pList)
        {
            List<InflowRDIIRecord> aList = new List<InflowRDIIRecord>();

            if (pList == null || pList.Count < 1) return aList;

            foreach (Storage aRec in pList)
            {
                if (aRec == null || aRec.Inflows == null || aRec.Inflows.RDII == null) continue;
                aList.Add(new InflowRDIIRecord(aRec.AssetId, aRec.Inflows.RDII));
            }

            return aList;
        }

        //Save
        public static void SaveData(object pList, List<InflowRDIIRecord> pRecList)
        {
            // Every asset's RDII is reset to null before pRecList is looked at, so a null or empty
            // record list clears RDII across the whole list; a null pList or an unsupported list
            // type changes nothing.
            if (pList == null) return;

            if (pList is List<Junction>)
            {
                List<Junction> aAssetList = pList as List<Junction>;
                // Resetting first means an asset keeps an RDII only if a record for it is saved in
                // this call.
                aAssetList.Where(p => p.Inflows != null && p.Inflows.RDII != null).ToList().ForEach(p => p.Inflows.RDII = null);

                if (pRecList == null || pRecList.Count < 1) return;

                // A null dictionary returns with every RDII already cleared.
                object oDict = CyneTra.Core.SWMM.SWMMModelInfo.GetAssetDictionary(pList);
                if (oDict == null) return;
                Dictionary<string, Junction> aDict = oDict as Dictionary<string, Junction>;

                foreach (InflowRDIIRecord aRec in pRecList)
                {
                    if (aRec == null) continue;
                    // && binds tighter than ||, so a record is skipped when AssetId is empty, or
                    // when UHgroup is empty and SewerArea is zero or less; an empty UHgroup with
                    // SewerArea 2.5 is still saved, as is a set UHgroup with SewerArea 0.
                    if (string.IsNullOrEmpty(aRec.AssetId) || string.IsNullOrEmpty(aRec.UHgroup) && aRec.SewerArea <= 0) continue;
                    if (!aDict.ContainsKey(aRec.AssetId)) continue;

                    Junction aAsset = aDict[aRec.AssetId];
                    if (aAsset == null) continue;

                    // Only the Inflow holder is created here, since RDII is a single property
                    // rather than a list.
                    if (aAsset.Inflows == null) aAsset.Inflows = new Inflow();

                    // Assignment overwrites, so with duplicate AssetIds the last record in
                    // pRecList wins: records for J1 with areas 3 then 5 leave J1 holding the
                    // area-5 record.
                    aAsset.Inflows.RDII = aRec.GetRec();
                }
            }
            else if (pList is List<Outfall>)
            {
                // Same reset-then-assign sequence as the junction branch, applied to outfalls.
                List<Outfall> aAssetList = pList as List<Outfall>;
                aAssetList.Where(p => p.Inflows != null && p.Inflows.RDII != null).ToList().ForEach(p => p.Inflows.RDII = null);

                if (pRecList == null || pRecList.Count < 1) return;

                object oDict = CyneTra.Core.SWMM.SWMMModelInfo.GetAssetDictionary(pList);
                if (oDict == null) return;
                Dictionary<string, Outfall> aDict = oDict as Dictionary<string, Outfall>;

                foreach (InflowRDIIRecord aRec in pRecList)
                {
                    if (aRec == null) continue;
                    if (string.IsNullOrEmpty(aRec.AssetId) || string.IsNullOrEmpty(aRec.UHgroup) && aRec.SewerArea <= 0) continue;
                    if (!aDict.ContainsKey(aRec.AssetId)) continue;

                    Outfall aAsset = aDict[aRec.AssetId];
                    if (aAsset == null) continue;

                    if (aAsset.Inflows == null) aAsset.Inflows = new Inflow();

                    aAsset.Inflows.RDII = aRec.GetRec();
                }
            }
            else if (pList is List<Divider>)
            {
                // Same reset-then-assign sequence as the junction branch, applied to dividers.
                List<Divider> aAssetList = pList as List<Divider>;
                aAssetList.Where(p => p.Inflows != null && p.Inflows.RDII != null).ToList().ForEach(p => p.Inflows.RDII = null);

                if (pRecList == null || pRecList.Count < 1) return;

                object oDict = CyneTra.Core.SWMM.SWMMModelInfo.GetAssetDictionary(pList);
                if (oDict == null) return;
                Dictionary<string, Divider> aDict = oDict as Dictionary<string, Divider>;

                foreach (InflowRDIIRecord aRec in pRecList)
                {
                    if (aRec == null) continue;
                    if (string.IsNullOrEmpty(aRec.AssetId) || string.IsNullOrEmpty(aRec.UHgroup) && aRec.SewerArea <= 0) continue;
                    if (!aDict.ContainsKey(aRec.AssetId)) continue;

                    Divider aAsset = aDict[aRec.AssetId];
                    if (aAsset == null) continue;

                    if (aAsset.Inflows == null) aAsset.Inflows = new Inflow();

                    aAsset.Inflows.RDII = aRec.GetRec();
                }
            }
            else if (pList is List<Storage>)
            {
                // Same reset-then-assign sequence as the junction branch, applied to storage
                // nodes.
                List<Storage> aAssetList = pList as List<Storage>;
                aAssetList.Where(p => p.Inflows != null && p.Inflows.RDII != null).ToList().ForEach(p => p.Inflows.RDII = null);

                if (pRecList == null || pRecList.Count < 1) return;

                object oDict = CyneTra.Core.SWMM.SWMMModelInfo.GetAssetDictionary(pList);
                if (oDict == null) return;
                Dictionary<string, Storage> aDict = oDict as Dictionary<string, Storage>;

                foreach (InflowRDIIRecord aRec in pRecList)
                {
                    if (aRec == null) continue;
                    if (string.IsNullOrEmpty(aRec.AssetId) || string.IsNullOrEmpty(aRec.UHgroup) && aRec.SewerArea <= 0) continue;
                    if (!aDict.ContainsKey(aRec.AssetId)) continue;

                    Storage aAsset = aDict[aRec.AssetId];
                    if (aAsset == null) continue;

                    if (aAsset.Inflows == null) aAsset.Inflows = new Inflow();

                    aAsset.Inflows.RDII = aRec.GetRec();
                }
            }
            else if (pList is List<InflowRec>)
            {
                // Same reset-then-assign sequence as the junction branch, applied to InflowRec
                // entries.
                List<InflowRec> aAssetList = pList as List<InflowRec>;
                aAssetList.Where(p => p.Inflows != null && p.Inflows.RDII != null).ToList().ForEach(p => p.Inflows.RDII = null);

                if (pRecList == null || pRecList.Count < 1) return;

                object oDict = CyneTra.Core.SWMM.SWMMModelInfo.GetAssetDictionary(pList);
                if (oDict == null) return;
                Dictionary<string, InflowRec> aDict = oDict as Dictionary<string, InflowRec>;

                foreach (InflowRDIIRecord aRec in pRecList)
                {
                    if (aRec == null) continue;
                    if (string.IsNullOrEmpty(aRec.AssetId) || string.IsNullOrEmpty(aRec.UHgroup) && aRec.SewerArea <= 0) continue;
                    if (!aDict.ContainsKey(aRec.AssetId)) continue;

                    InflowRec aAsset = aDict[aRec.AssetId];
                    if (aAsset == null) continue;

                    if (aAsset.Inflows == null) aAsset.Inflows = new Inflow();

                    aAsset.Inflows.RDII = aRec.GetRec();
                }
            }
        }
    }
}
