using System;
using System.Collections.Generic;
using CyneTra.Editor;
using CyneTra.Editor.SWMM;
using CyneTra.Core.SWMM;
using CyneTra.Core.SWMM.Subcatchments;

namespace CyneTra.AssetModule.Utl
{
    /// <summary> This is a simple record of a Groundwater </summary>
    public class GroundwaterRecord : CyneTra.Editor.SWMM.Groundwater
    {
        /// <summary> Get/Set ID of Asset </summary>
        public string AssetId { get; set; }
        ///<summary> Initializes a new instance of the <see cref="GroundwaterRecord" /> class. </summary>
        public GroundwaterRecord() { new GroundwaterRecord(""
            , new CyneTra.Editor.SWMM.Groundwater()); }
        ///<summary> Initializes a new instance of the <see cref="GroundwaterRecord" /> class. </summary>
        ///<param name ="sAssetId">sAssetId</param>
        ///<param name ="pRec">pRec</param>
        public GroundwaterRecord(string sAssetId, CyneTra.Editor.SWMM.Groundwater pRec)
        {
            AssetId = sAssetId;

            // pRec must not be null. Aquifer and Node are copied as values, and the lateral and
            // deep flow expressions are copied alongside the numeric parameters.
            Aquifer = pRec.Aquifer;
            Node    = pRec.Node;
            Esurf   = pRec.Esurf;
            A1      = pRec.A1;
            A2      = pRec.A2;
            A3      = pRec.A3;
            B1      = pRec.B1;
            B2      = pRec.B2;
            Dsw     = pRec.Dsw;
            Egwt    = pRec.Egwt;
            Ebot    = pRec.Ebot;
            Egw     = pRec.Egw;
            Umc     = pRec.Umc;
                
            LatExpr = pRec.LatExpr;
            DeepExpr = pRec.DeepExpr;
        }

        /// <summary> Get Model Record . </summary>
        /// <returns> CyneTra.Editor.SWMM.Groundwater </returns>
        public CyneTra.Editor.SWMM.Groundwater GetRec()
        {
            return new CyneTra.Editor.SWMM.Groundwater { Aquifer = Aquifer, Node = Node, Esurf = Esurf, A1 = A1, A2 = A2, A3 = A3, B1 = B1, B2 = B2, Dsw = Dsw, Egwt = Egwt, Ebot = Ebot, Egw = Egw, Umc = Umc, LatExpr = LatExpr, DeepExpr = DeepExpr };
        }

        /// <summary> Get a list of groundwater records . </summary>
        /// <param name="pList"> a Subcatchment List </param>
        /// <returns> List(GroundwaterRecord) </returns>
        public static List<GroundwaterRecord> GetList(List<Subcatchment> pList)
        {
            var list = new List<GroundwaterRecord>();
            if (pList == null || pList.Count < 1) return list;

            foreach (var rec in pList)
            {
                // Only areas that already have groundwater produce a row. Passing this list
                // straight to SaveData leaves the others null, as they were.
                if (rec == null || rec.Groundwater == null) continue;
                list.Add(new GroundwaterRecord(rec.AssetId, rec.Groundwater));

            }
            return list;

        }

        /// <summary> Check the list with data , and apply data record changes to the pList </summary>
        /// <param name="pList"> a Subcatchment List </param>
        /// <param name="pRecList"> a List(GroundwaterRecord) </param>
        public static void SaveData(List<Subcatchment> pList, List<GroundwaterRecord> pRecList)
        {
            // An empty or null area list means there is nothing to write back to.
            if (pList == null || pList.Count < 1) return;

            //Save any records that are used to a dictionary for key lookups
            Dictionary<string, GroundwaterRecord> dict = new Dictionary<string, GroundwaterRecord>();
            if (pRecList != null) {
                foreach (GroundwaterRecord rec in pRecList) {
                    // Rows without an asset id cannot be matched and are skipped. If two rows
                    // share an id, the later one overwrites the earlier.
                    if (string.IsNullOrEmpty(rec.AssetId)) continue;
                    dict[rec.AssetId] = rec;
                }
            }

            //Apply any record changes to the model list
            foreach (Subcatchment rec in pList) {
                if (rec == null) continue;
                
                // An area without an asset id is skipped, so its groundwater stays untouched
                // instead of being cleared.
                if (string.IsNullOrEmpty(rec.AssetId)) continue;
                // Any area with an id but no row has its groundwater cleared. A null or empty
                // pRecList therefore clears groundwater for every keyed area.
                if (!dict.ContainsKey(rec.AssetId)) { 
                    //Remove parameter from model if it is not in the dictionary
                    rec.Groundwater = null;
                    continue;
                }

                //Update model with new data 
                var detailRec = dict[rec.AssetId];
                if (detailRec == null) continue;
                // GetRec returns a copy, so later edits to the row stay out of the model until saved.
                rec.Groundwater = detailRec.GetRec();
            }
        }


    }
}
