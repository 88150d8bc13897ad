/*
 * Converts the DWF entries held by node collections into a flat, editable list in which each entry
 * carries the AssetId of its owning asset, and writes such a list back. GetList walks a list of
 * Junction, Outfall, Divider, Storage or InflowRec objects and wraps every non-null entry of each
 * asset's Inflows.DWFs in a new InflowDWFRecord. SaveData goes the other way: it empties the DWFs
 * of every asset in the list, then appends each accepted record to the asset found under its
 * AssetId. Records are matched to assets only by AssetId, so a record whose asset is not in the
 * list given to SaveData is dropped.
 */
using CyneTra.Calculator.CommonClass;
using CyneTra.Core.SWMM;
using CyneTra.Editor.SWMM;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CyneTra.AssetModule.Utl
{
    /// <summary>
    /// A DWF that also remembers which asset it belongs to; because it derives from DWF, SaveData
    /// can store the record object itself in an asset's DWFs list.
    /// </summary>
    public class InflowDWFRecord : DWF
    {
        /// <summary>
        /// Key that SaveData uses to find the owning asset; a null or empty value makes SaveData
        /// skip the record.
        /// </summary>
        public string AssetId { get; set; }

        /// <summary>
        /// AssetId of the instance being built stays null, so SaveData ignores it until both
        /// AssetId and Pollut are non-empty.
        /// </summary>
        public InflowDWFRecord()
        {
            var y = new InflowDWFRecord("", new DWF());
        }
        /// <summary>
        /// Copies the seven DWF fields from pRec onto this new object, so the record is a separate
        /// instance from the asset's entry; pRec must not be null, which every typed GetList
        /// overload ensures by skipping null entries.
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
        /// Returns this same object typed as DWF, not a copy, so the entry SaveData adds to an
        /// asset is the record instance itself, AssetId included, and later edits to the record
        /// show up in the asset.
        /// </summary>
        public DWF GetRec()
        {
            return this;
        }
        /// <summary>
        /// Dispatches on the runtime type of pList; because List&lt;T&gt; is not covariant, a
        /// List&lt;object&gt; holding junctions matches none of the tests and, like null, yields an
        /// empty list rather than null.
        /// </summary>
        public static List<InflowDWFRecord> GetList(object pList)
        {
            if (pList == null) return new List<InflowDWFRecord>();

            if (pList is List<Junction>) return GetList(pList as List<Junction>);
            else if (pList is List<Outfall>) return GetList(pList as List<Outfall>);
            else if (pList is List<Divider>) return GetList(pList as List<Divider>);
            else if (pList is List<Storage>) return GetList(pList as List<Storage>);
            else if (pList is List<InflowRec>) return GetList(pList as List<InflowRec>);
            else return new List<InflowDWFRecord>();
        }
        /// <summary>
        /// Flattens the assets' DWF lists into one list, asset order first and then entry order:
        /// for inflows A with two DWFs and B with none, the result is two records, both carrying
        /// A's AssetId.
        /// </summary>
        public static List<InflowDWFRecord> GetList(List<InflowRec> pList)
        {
            List<InflowDWFRecord> aList = new List<InflowDWFRecord>();

            if (pList == null || pList.Count < 1) return aList;

            foreach (InflowRec aRec in pList)
            {
                // Null assets and assets without Inflows or DWFs are skipped; the Count test only
                // avoids entering an inner loop that would add nothing.
                if (aRec == null || aRec.Inflows == null || aRec.Inflows.DWFs == null || aRec.Inflows.DWFs.Count < 1) continue;
                foreach (DWF aInflow in aRec.Inflows.DWFs)
                {
                    if (aInflow == null) continue;
                    // A new wrapper per entry, so editing it leaves the asset untouched until
                    // SaveData stores it.
                    aList.Add(new InflowDWFRecord(aRec.AssetId, aInflow));
                }
            }

            return aList;
        }
        /// <summary>
        /// Same flattening as the InflowRec overload, applied to junctions.
        /// </summary>
        public static List<InflowDWFRecord> GetList(List<Junction> pList)
        {
            List<InflowDWFRecord> aList = new List<InflowDWFRecord>();

            if (pList == null || pList.Count < 1) return aList;

            foreach (Junction aRec in pList)
            {
                if (aRec == null || aRec.Inflows == null || aRec.Inflows.DWFs == null || aRec.Inflows.DWFs.Count < 1) continue;
                foreach (DWF aInflow in aRec.Inflows.DWFs)
                {
                    if (aInflow == null) continue;
                    aList.Add(new InflowDWFRecord(aRec.AssetId, aInflow));
                }
            }

            return aList;
        }
        /// <summary>
        /// Same flattening as the InflowRec overload, applied to outfalls.
        /// </summary>
        public static List<InflowDWFRecord> GetList(List<Outfall> pList)
        {
            List<InflowDWFRecord> aList = new List<InflowDWFRecord>();

            if (pList == null || pList.Count < 1) return aList;

            foreach (Outfall aRec in pList)
            {
                if (aRec == null || aRec.Inflows == null || aRec.Inflows.DWFs == null || aRec.Inflows.DWFs.Count < 1) continue;
                foreach (DWF aInflow in aRec.Inflows.DWFs)
                {
                    if (aInflow == null) continue;
                    aList.Add(new InflowDWFRecord(aRec.AssetId, aInflow));
                }
            }

            return aList;
        }
        /// <summary>
        /// Same flattening as the InflowRec overload, applied to dividers.
        /// </summary>
        public static List<InflowDWFRecord> GetList(List<Divider> pList)
        {
            List<InflowDWFRecord> aList = new List<InflowDWFRecord>();

            if (pList == null || pList.Count < 1) return aList;

            foreach (Divider aRec in pList)
            {
                if (aRec == null || aRec.Inflows == null || aRec.Inflows.DWFs == null || aRec.Inflows.DWFs.Count < 1) continue;
                foreach (DWF aInflow in aRec.Inflows.DWFs)
                {
                    if (aInflow == null) continue;
                    aList.Add(new InflowDWFRecord(aRec.AssetId, aInflow));
                }
            }

            return aList;
        }
        /// <summary>
        /// Same flattening as the InflowRec overload, applied to storage nodes.
        /// </summary>
        public static List<InflowDWFRecord> GetList(List<Storage> pList)
        {
            List<InflowDWFRecord> aList = new List<InflowDWFRecord>();

            if (pList == null || pList.Count < 1) return aList;

            foreach (Storage aRec in pList)
            {
                if (aRec == null || aRec.Inflows == null || aRec.Inflows.DWFs == null || aRec.Inflows.DWFs.Count < 1) continue;
                foreach (DWF aInflow in aRec.Inflows.DWFs)
                {
                    if (aInflow == null) continue;
                    aList.Add(new InflowDWFRecord(aRec.AssetId, aInflow));
                }
            }

            return aList;
        }

        //Save
        public static void SaveData(object pList, List<InflowDWFRecord> pRecList)
        {
            // SaveData replaces rather than merges: a null pList does nothing, but for any
            // supported list type every asset's DWFs are cleared before pRecList is checked, so
            // saving a null or empty record list removes all DWF entries from those assets. An
            // unsupported list type changes nothing.
            if (pList == null) return;

            if (pList is List<Junction>)
            {
                List<Junction> aAssetList = pList as List<Junction>;
                // Clearing must come first so that saving the records obtained from GetList does
                // not append them next to the entries they were built from; ToList materializes
                // the filtered assets so List.ForEach can run on them.
                aAssetList.Where(p => p.Inflows != null && p.Inflows.DWFs != null && p.Inflows.DWFs.Count > 0).ToList().ForEach(p => p.Inflows.DWFs.Clear());

                if (pRecList == null || pRecList.Count < 1) return;

                // The original object is passed on and the result cast to a dictionary keyed by
                // asset id; a null result leaves the assets cleared and empty.
                object oDict = CyneTra.Core.SWMM.SWMMModelInfo.GetAssetDictionary(pList);
                if (oDict == null) return;
                Dictionary<string, Junction> aDict = oDict as Dictionary<string, Junction>;

                foreach (InflowDWFRecord aRec in pRecList)
                {
                    if (aRec == null) continue;
                    // Records without an asset id or a pollutant name are dropped silently, as are
                    // ids not found in the dictionary.
                    if (string.IsNullOrEmpty(aRec.AssetId) || string.IsNullOrEmpty(aRec.Pollut)) continue;
                    if (!aDict.ContainsKey(aRec.AssetId)) continue;

                    Junction aAsset = aDict[aRec.AssetId];
                    if (aAsset == null) continue;

                    // An asset with no inflow data gets a fresh Inflow and DWFs list so that a
                    // record can become its first entry.
                    if (aAsset.Inflows == null) aAsset.Inflows = new Inflow();
                    if (aAsset.Inflows.DWFs == null) aAsset.Inflows.DWFs = new List<DWF>();

                    // Several records with the same AssetId all append in pRecList order: records
                    // J1/a, J2/b, J1/c leave J1 with entries a then c.
                    aAsset.Inflows.DWFs.Add(aRec.GetRec());
                }
            }
            else if (pList is List<Outfall>)
            {
                // Same clear-then-append sequence as the junction branch, applied to outfalls.
                List<Outfall> aAssetList = pList as List<Outfall>;
                aAssetList.Where(p => p.Inflows != null && p.Inflows.DWFs != null && p.Inflows.DWFs.Count > 0).ToList().ForEach(p => p.Inflows.DWFs.Clear());

                if (pRecList == null || pRecList.Count < 1) return;

                object oDict = CyneTra.Core.SWMM.SWMMModelInfo.GetAssetDictionary(pList);
                if (oDict == null) return;
                Dictionary<string, Outfall> aDict = oDict as Dictionary<string, Outfall>;

                foreach (InflowDWFRecord aRec in pRecList)
                {
                    if (aRec == null) continue;
                    if (string.IsNullOrEmpty(aRec.AssetId) || string.IsNullOrEmpty(aRec.Pollut)) continue;
                    if (!aDict.ContainsKey(aRec.AssetId)) continue;

                    Outfall aAsset = aDict[aRec.AssetId];
                    if (aAsset == null) continue;

                    if (aAsset.Inflows == null) aAsset.Inflows = new Inflow();
                    if (aAsset.Inflows.DWFs == null) aAsset.Inflows.DWFs = new List<DWF>();

                    aAsset.Inflows.DWFs.Add(aRec.GetRec());
                }
            }
            else if (pList is List<Divider>)
            {
                // Same clear-then-append sequence as the junction branch, applied to dividers.
                List<Divider> aAssetList = pList as List<Divider>;
                aAssetList.Where(p => p.Inflows != null && p.Inflows.DWFs != null && p.Inflows.DWFs.Count > 0).ToList().ForEach(p => p.Inflows.DWFs.Clear());

                if (pRecList == null || pRecList.Count < 1) return;

                object oDict = CyneTra.Core.SWMM.SWMMModelInfo.GetAssetDictionary(pList);
                if (oDict == null) return;
                Dictionary<string, Divider> aDict = oDict as Dictionary<string, Divider>;

                foreach (InflowDWFRecord aRec in pRecList)
                {
                    if (aRec == null) continue;
                    if (string.IsNullOrEmpty(aRec.AssetId) || string.IsNullOrEmpty(aRec.Pollut)) continue;
                    if (!aDict.ContainsKey(aRec.AssetId)) continue;

                    Divider aAsset = aDict[aRec.AssetId];
                    if (aAsset == null) continue;

                    if (aAsset.Inflows == null) aAsset.Inflows = new Inflow();
                    if (aAsset.Inflows.DWFs == null) aAsset.Inflows.DWFs = new List<DWF>();

                    aAsset.Inflows.DWFs.Add(aRec.GetRec());
                }
            }
            else if (pList is List<Storage>)
            {
                // Same clear-then-append sequence as the junction branch, applied to storage
                // nodes.
                List<Storage> aAssetList = pList as List<Storage>;
                aAssetList.Where(p => p.Inflows != null && p.Inflows.DWFs != null && p.Inflows.DWFs.Count > 0).ToList().ForEach(p => p.Inflows.DWFs.Clear());

                if (pRecList == null || pRecList.Count < 1) return;

                object oDict = CyneTra.Core.SWMM.SWMMModelInfo.GetAssetDictionary(pList);
                if (oDict == null) return;
                Dictionary<string, Storage> aDict = oDict as Dictionary<string, Storage>;

                foreach (InflowDWFRecord aRec in pRecList)
                {
                    if (aRec == null) continue;
                    if (string.IsNullOrEmpty(aRec.AssetId) || string.IsNullOrEmpty(aRec.Pollut)) continue;
                    if (!aDict.ContainsKey(aRec.AssetId)) continue;

                    Storage aAsset = aDict[aRec.AssetId];
                    if (aAsset == null) continue;

                    if (aAsset.Inflows == null) aAsset.Inflows = new Inflow();
                    if (aAsset.Inflows.DWFs == null) aAsset.Inflows.DWFs = new List<DWF>();

                    aAsset.Inflows.DWFs.Add(aRec.GetRec());
                }
            }
            else if (pList is List<InflowRec>)
            {
                // Same clear-then-append sequence as the junction branch, applied to InflowRec
                // entries.
                List<InflowRec> aAssetList = pList as List<InflowRec>;
                aAssetList.Where(p => p.Inflows != null && p.Inflows.DWFs != null && p.Inflows.DWFs.Count > 0).ToList().ForEach(p => p.Inflows.DWFs.Clear());

                if (pRecList == null || pRecList.Count < 1) return;

                object oDict = CyneTra.Core.SWMM.SWMMModelInfo.GetAssetDictionary(pList);
                if (oDict == null) return;
                Dictionary<string, InflowRec> aDict = oDict as Dictionary<string, InflowRec>;

                foreach (InflowDWFRecord aRec in pRecList)
                {
                    if (aRec == null) continue;
                    if (string.IsNullOrEmpty(aRec.AssetId) || string.IsNullOrEmpty(aRec.Pollut)) continue;
                    if (!aDict.ContainsKey(aRec.AssetId)) continue;

                    InflowRec aAsset = aDict[aRec.AssetId];
                    if (aAsset == null) continue;

                    if (aAsset.Inflows == null) aAsset.Inflows = new Inflow();
                    if (aAsset.Inflows.DWFs == null) aAsset.Inflows.DWFs = new List<DWF>();

                    aAsset.Inflows.DWFs.Add(aRec.GetRec());
                }
            }
        }
    }
}
