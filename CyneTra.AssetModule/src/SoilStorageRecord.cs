/*
 * Gives each subcatchment's soil storage settings a round trip through a flat list keyed by
 * AssetId. GetList copies the settings into records. SaveData assigns records back to
 * subcatchments by AssetId and clears SoilStorage where no record matches. GetRec returns the
 * record object itself, not a new SoilStorage. After SaveData the subcatchment therefore holds the
 * record, and later edits to that record show in the subcatchment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.SWMM;
using CyneTra.Editor.SWMM;

namespace CyneTra.AssetModule
{
    public class SoilStorageRecord: SoilStorage
    {
        public string AssetId { get; set; }

        /// <summary>
        /// The default record has an empty AssetId and is skipped by SaveData until one is set.
        /// </summary>
        public SoilStorageRecord() : this("", new SoilStorage())
        {
        }
        /// <summary>
        /// pRec must not be null. Its values are assigned property by property onto this new
        /// object.
        /// </summary>
        public SoilStorageRecord(string sAssetId, SoilStorage pRec)
        {
            AssetId = sAssetId;
            this.Node = pRec.Node;
            this.SoilDepth = pRec.SoilDepth;
            this.PercCoeff = pRec.PercCoeff ;
            this.BaseCoeff = pRec.BaseCoeff;
            this.InfilCoeff = pRec.InfilCoeff;
            this.PercThreshold = pRec.PercThreshold;
            this.PercPct= pRec.PercPct;
            this.SoilPor = pRec.SoilPor;
            this.GroundPor = pRec.GroundPor;
            this.BaseThreshold = pRec.BaseThreshold;
            this.BaseType= pRec.BaseType;   
            this.InfilThreshold = pRec.InfilThreshold;
            this.InfilType= pRec.InfilType; 
            this.InitialSoilSat = pRec.InitialSoilSat;  
            this.InitialGroundLevel = pRec.InitialGroundLevel;
        }

        /// <summary>
        /// No copy is made. The caller receives this SoilStorageRecord typed as SoilStorage, and
        /// the AssetId stays with it.
        /// </summary>
        public SoilStorage GetRec()
        {
            return this;
        }

        public static List<SoilStorageRecord> GetList(List<Subcatchment> pList)
        {
            List<SoilStorageRecord> lResults = new List<SoilStorageRecord>();
            // Null or empty input gives an empty list, never null.
            if (pList == null || pList.Count < 1) return lResults;
            foreach (Subcatchment rec in pList)
            {
                // A subcatchment with null SoilStorage adds no record.
                if ((rec == null || rec.SoilStorage == null)) continue;
                lResults.Add(new SoilStorageRecord(rec.AssetId, rec.SoilStorage));
            }
            return lResults;
        }

        public static void SaveData(List<Subcatchment> pList, List<SoilStorageRecord> pRecList)
        {
            if (pList == null || pList.Count < 1) return;

            Dictionary<string, SoilStorageRecord> dicRec = new Dictionary<string, SoilStorageRecord>();

            //pRecList将编辑内容保存在dictionary中， 键值：ID,
            if (pRecList != null)
            {
                foreach(SoilStorageRecord rec in pRecList)
                {
                    if (rec == null) continue;
                    if (string.IsNullOrEmpty(rec.AssetId)) continue;
                    // When AssetIds repeat, the last record wins.
                    dicRec[rec.AssetId] = rec;
                }
            }

            //按照pList（原始列表）中的ID匹配dictionary键值
            foreach (Subcatchment subC in pList)
            {
                if (subC == null) continue;
                // Subcatchments lacking an id are skipped and keep their current SoilStorage.
                if (string.IsNullOrEmpty(subC.AssetId)) continue;
                if (!dicRec.ContainsKey(subC.AssetId))
                {
                    // Example: subcatchments A and B with only a record for A leave A pointing at
                    // that record and B with null SoilStorage.
                    subC.SoilStorage = null;
                }
                else
                {
                    SoilStorageRecord rec = dicRec[subC.AssetId];
                    if (rec == null) continue;
                    subC.SoilStorage = rec.GetRec();
                }
            }
        }
    }
}
