/*
 * Moves infiltration and groundwater settings between a list of subcatchments and flat record
 * lists that carry each subcatchment's asset id. GetList copies each present section into a
 * record, and SaveData writes the records back by matching asset ids. On save, a subcatchment
 * whose id has no record loses that section, so removing a record from the list removes the
 * section from the model. Both classes follow the same pattern and keep no state beyond their own
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.SWMM;
using CyneTra.Editor.SWMM;
using DevExpress.XtraEditors;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Infiltration settings tagged with the asset id of the subcatchment they were taken from, so
    /// they can be edited apart from it and matched back on save.
    /// </summary>
    public class InfiltrationRecord : Infiltration
    {
        public string AssetId { get; set; }

        public InfiltrationRecord()
        {
            new InfiltrationRecord("", new Infiltration());
        }

        /// <summary>
        /// Copies the type and the five parameters from pRec field by field; pRec must not be null.
        /// </summary>
        public InfiltrationRecord(string sAssetId, Infiltration pRec)
        {
            AssetId = sAssetId;
            InfilType = pRec.InfilType;
            P1 = pRec.P1;
            P2 = pRec.P2;
            P3 = pRec.P3;
            P4 = pRec.P4;
            P5 = pRec.P5;
        }

        /// <summary>
        /// Builds a plain Infiltration from this record's values, leaving the asset id behind.
        /// </summary>
        public Infiltration GetRec()
        {
            return new Infiltration { InfilType = InfilType, P1 = P1, P2 = P2, P3 = P3, P4 = P4, P5 = P5 };
        }

        /// <summary>
        /// Returns an empty list for null or empty input; null subcatchments and those without
        /// infiltration get no record, so the result can be shorter than pList.
        /// </summary>
        public static List<InfiltrationRecord> GetList(List<Subcatchment> pList)
        {
            var outList = new List<InfiltrationRecord>();
            if (pList == null || pList.Count < 1) return outList;

            foreach (var item in pList)
            {
                if (item == null || item.Infiltration == null) continue;
                outList.Add(new InfiltrationRecord(item.AssetId, item.Infiltration));
            }

            return outList;
        }

        public static void SaveData(List<Subcatchment> pList, List<InfiltrationRecord> pRecList)
        {
            if (pList == null || pList.Count < 1) return;

            // Records are indexed by asset id; if two share an id, the later one in the list wins.
            // Records with an empty id are never matched.
            Dictionary<string, InfiltrationRecord> dict = new Dictionary<string, InfiltrationRecord>();
            if (pRecList != null)
            {
                foreach (var item in pRecList)
                {
                    if (string.IsNullOrEmpty(item.AssetId)) continue;

                    dict[item.AssetId] = item;
                }
            }

            foreach (var item in pList)
            {
                if (item == null) continue;

                // A subcatchment with an empty id is left as it is, even when no record matches
                // it.
                if (string.IsNullOrEmpty(item.AssetId)) continue;

                // With no record for this id the section is removed. A null or empty pRecList
                // therefore clears infiltration on every subcatchment with a non-empty id.
                if (!dict.ContainsKey(item.AssetId))
                {
                    item.Infiltration = null;
                    continue;
                }


                var pRec = dict[item.AssetId];
                if (pRec == null) continue;

                // The stored object is a copy of the record, so later edits to the record stay out of
                // the model until saved again.
                item.Infiltration = pRec.GetRec();
            }
        }
    }


    /// <summary>
    /// Groundwater settings tagged with a subcatchment asset id, handled the same way as
    /// InfiltrationRecord.
    /// </summary>
    public class GroundwaterRecord : Groundwater
    {
        public string AssetId { get; set; }

        public GroundwaterRecord()
        {
            new GroundwaterRecord("", new Groundwater());
        }

        /// <summary>
        /// Copies the aquifer, node, elevations, coefficients and the two expressions from pRec;
        /// pRec must not be null.
        /// </summary>
        public GroundwaterRecord(string sAssetId, Groundwater pRec)
        {
            AssetId = sAssetId;
            Aquifer = pRec.Aquifer;
            Node = pRec.Node;
            Esurf = pRec.Esurf;
            A1 = pRec.A1;
            A2 = pRec.A2;
            A3 = pRec.A3;
            B1 = pRec.B1;
            B2 = pRec.B2;
            Dsw = pRec.Dsw;
            Egwt = pRec.Egwt;
            Ebot = pRec.Ebot;
            Egw = pRec.Egw;
            Umc = pRec.Umc;
            LatExpr = pRec.LatExpr;
            DeepExpr = pRec.DeepExpr;
        }

        /// <summary>
        /// Builds a plain Groundwater from this record's values, leaving the asset id behind.
        /// </summary>
        public Groundwater GetRec()
        {
            return new Groundwater { Aquifer = Aquifer, Node = Node, Esurf = Esurf, A1 = A1, A2 = A2, A3 = A3, B1 = B1, B2 = B2, Dsw = Dsw, Egwt = Egwt, Ebot = Ebot, Egw = Egw, Umc = Umc, LatExpr = LatExpr, DeepExpr = DeepExpr };
        }

        /// <summary>
        /// Skips null subcatchments and those without groundwater, so the result can be shorter
        /// than pList.
        /// </summary>
        public static List<GroundwaterRecord> GetList(List<Subcatchment> pList)
        {
            var outList = new List<GroundwaterRecord>();
            if (pList == null || pList.Count < 1) return outList;

            foreach (var item in pList)
            {
                if (item == null || item.Groundwater == null) continue;
                outList.Add(new GroundwaterRecord(item.AssetId, item.Groundwater));
            }

            return outList;
        }

        public static void SaveData(List<Subcatchment> pList, List<GroundwaterRecord> pRecList)
        {
            if (pList == null || pList.Count < 1) return;

            // Later records with the same asset id replace earlier ones, and records with an empty
            // id are skipped.
            Dictionary<string, GroundwaterRecord> dict = new Dictionary<string, GroundwaterRecord>();
            if (pRecList != null)
            {
                foreach (var item in pRecList)
                {
                    if (string.IsNullOrEmpty(item.AssetId)) continue;

                    dict[item.AssetId] = item;
                }
            }

            foreach (var item in pList)
            {
                if (item == null) continue;

                if (string.IsNullOrEmpty(item.AssetId)) continue;

                // A missing id clears groundwater, so a null record list removes it from every
                // subcatchment with a non-empty id.
                if (!dict.ContainsKey(item.AssetId))
                {
                    item.Groundwater = null;
                    continue;
                }

                var pRec = dict[item.AssetId];
                if (pRec == null) continue;

                // Assigns a copy of the record, so the subcatchment and the edited list stay apart.
                item.Groundwater = pRec.GetRec();
            }
        }
    }
}
