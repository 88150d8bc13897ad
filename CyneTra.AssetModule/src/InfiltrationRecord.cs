/*
 * Gives subcatchment infiltration settings the same round trip as groundwater. GetList turns each
 * subcatchment's Infiltration into a record tagged with the subcatchment's AssetId. SaveData
 * writes the edited records back by AssetId through GetRec copies. It clears Infiltration on any
 * subcatchment with an id that has no matching record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.SWMM;
using CyneTra.Editor.SWMM;

namespace CyneTra.AssetModule
{
    public class InfiltrationRecord : Infiltration
    {
        public string AssetId { get; set; }

        /// <summary>
        /// An empty AssetId means SaveData skips this record.
        /// </summary>
        public InfiltrationRecord() : this("", new Infiltration())
        {
        }
        /// <summary>
        /// pRec must not be null. The record is a separate object, so its values can change without
        /// touching pRec.
        /// </summary>
        public InfiltrationRecord(string sAssetId, Infiltration pRec)
        {
            AssetId = sAssetId;

            this.InfilType = pRec.InfilType;
            this.P1 = pRec.P1;
            this.P2 = pRec.P2;
            this.P3 = pRec.P3;
            this.P4 = pRec.P4;
            this.P5 = pRec.P5;
        }

        /// <summary>
        /// Returns a copy of the record, so after SaveData later edits to it stay out of the
        /// subcatchment.
        /// </summary>
        public Infiltration GetRec()
        {
            return new Infiltration { InfilType = InfilType, P1 = P1, P2 = P2, P3 = P3, P4 = P4, P5 = P5 };
        }

        public static List<InfiltrationRecord> GetList(List<Subcatchment> pList)
        {
            List<InfiltrationRecord> lResults = new List<InfiltrationRecord>();
            // Gives an empty list, not null, for null or empty input.
            if (pList == null || pList.Count < 1) return lResults;
            foreach (Subcatchment rec in pList)
            {
                // Subcatchments without infiltration are left out of the list.
                if ((rec == null || rec.Infiltration == null)) continue;
                lResults.Add(new InfiltrationRecord(rec.AssetId, rec.Infiltration));
            }
            return lResults;
        }

        public static void SaveData(List<Subcatchment> pList, List<InfiltrationRecord> pRecList)
        {
            if (pList == null || pList.Count < 1) return;

            Dictionary<string, InfiltrationRecord> dicRec = new Dictionary<string, InfiltrationRecord>();

            //pRecList将编辑内容保存在dictionary中， 键值：ID,
            if (pRecList != null)
            {
                foreach (InfiltrationRecord rec in pRecList)
                {
                    if (rec == null) continue;
                    if (string.IsNullOrEmpty(rec.AssetId)) continue;
                    // Duplicate AssetIds resolve to the last record in pRecList.
                    dicRec[rec.AssetId] = rec;
                }
            }

            //按照pList（原始列表）中的ID匹配dictionary键值
            foreach (Subcatchment subC in pList)
            {
                if (subC == null) continue;
                // A subcatchment with no id is never matched, so its Infiltration is left as it
                // was.
                if (string.IsNullOrEmpty(subC.AssetId)) continue;
                if (!dicRec.ContainsKey(subC.AssetId))
                {
                    // A missing record counts as a removal. With pRecList null or empty, every
                    // subcatchment that has an id loses its infiltration.
                    subC.Infiltration = null;
                }
                else
                {
                    InfiltrationRecord rec = dicRec[subC.AssetId];
                    if (rec == null) continue;
                    subC.Infiltration = rec.GetRec();
                }
            }
        }
    }
}
