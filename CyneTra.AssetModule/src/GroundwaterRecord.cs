/*
 * Lets each subcatchment's groundwater settings be edited as a flat list keyed by the
 * subcatchment's AssetId, then writes the edits back. GetList copies the settings out of the
 * subcatchments into records. SaveData matches the records to the subcatchments by AssetId. Each
 * matched subcatchment gets a new Groundwater built by GetRec, and any subcatchment with an id but
 * no record loses its groundwater.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.SWMM;
using CyneTra.Editor.SWMM;

namespace CyneTra.AssetModule
{
    public class GroundwaterRecord : Groundwater
    {
        public string AssetId { get; set; }

        /// <summary>
        /// The default record has an empty AssetId, so SaveData ignores it until an id is set.
        /// </summary>
        public GroundwaterRecord() : this("", new Groundwater())
        {
        }
        /// <summary>
        /// pRec must not be null. The record is a separate object, so setting its properties later
        /// leaves pRec unchanged.
        /// </summary>
        public GroundwaterRecord(string sAssetId, Groundwater pRec)
        {
            AssetId = sAssetId;

            this.Aquifer = pRec.Aquifer;
            this.Node = pRec.Node;
            this.Esurf = pRec.Esurf;
            this.A1 = pRec.A1;
            this.A2 = pRec.A2;
            this.A3 = pRec.A3;
            this.B1 = pRec.B1;
            this.B2 = pRec.B2;
            this.Dsw = pRec.Dsw;
            this.Egwt = pRec.Egwt;
            this.Ebot = pRec.Ebot;
            this.Egw = pRec.Egw;
            this.Umc = pRec.Umc;
            this.LatExpr = pRec.LatExpr;
            this.DeepExpr = pRec.DeepExpr;
        }

        public Groundwater GetRec()
        {
            // Builds a new Groundwater, so the subcatchment never holds this record object and
            // later edits to the record stay out of it.
            return new Groundwater { Aquifer = Aquifer, Node = Node, Esurf = Esurf, A1 = A1, A2 = A2, A3 = A3, B1 = B1, B2 = B2, Dsw = Dsw, Egwt = Egwt, Ebot = Ebot, Egw = Egw, Umc = Umc, LatExpr = LatExpr, DeepExpr = DeepExpr };
        }

        public static List<GroundwaterRecord> GetList(List<Subcatchment> pList)
        {
            List<GroundwaterRecord> lResults = new List<GroundwaterRecord>();
            // Null or empty input gives an empty list, never null.
            if (pList == null || pList.Count < 1) return lResults;
            foreach (Subcatchment rec in pList)
            {
                // Subcatchments without groundwater yield no record, so the result can be shorter
                // than pList.
                if ((rec == null || rec.Groundwater == null)) continue;
                lResults.Add(new GroundwaterRecord(rec.AssetId, rec.Groundwater));
            }
            return lResults;
        }

        public static void SaveData(List<Subcatchment> pList, List<GroundwaterRecord> pRecList)
        {
            if (pList == null || pList.Count < 1) return;

            Dictionary<string, GroundwaterRecord> dicRec = new Dictionary<string, GroundwaterRecord>();

            //pRecList将编辑内容保存在dictionary中， 键值：ID,
            if (pRecList != null)
            {
                foreach (GroundwaterRecord rec in pRecList)
                {
                    if (rec == null) continue;
                    if (string.IsNullOrEmpty(rec.AssetId)) continue;
                    // The indexer lets a later record with the same AssetId replace an earlier one
                    // rather than throw.
                    dicRec[rec.AssetId] = rec;
                }
            }

            //按照pList（原始列表）中的ID匹配dictionary键值
            foreach (Subcatchment subC in pList)
            {
                if (subC == null) continue;
                // Subcatchments without an id keep their groundwater untouched.
                if (string.IsNullOrEmpty(subC.AssetId)) continue;
                // Example: for subcatchments A, B and C with records for A and C, A and C get new
                // copies and B is set to null. A null pRecList clears groundwater on every
                // subcatchment that has an id.
                if (!dicRec.ContainsKey(subC.AssetId))
                {
                    subC.Groundwater = null;
                }
                else
                {
                    GroundwaterRecord rec = dicRec[subC.AssetId];
                    if (rec == null) continue;
                    subC.Groundwater = rec.GetRec();
                }
            }
        }
    }
}
