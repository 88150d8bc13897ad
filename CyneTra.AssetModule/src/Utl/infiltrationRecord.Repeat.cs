using System;
using System.Collections.Generic;
using CyneTra.Editor;
using CyneTra.Editor.SWMM;
using CyneTra.Core.SWMM;
using CyneTra.Core.SWMM.Subcatchments;

namespace CyneTra.AssetModule.Utl
{
    /// <summary> This is a simple record of a Infiltration </summary>
    public class InfiltrationRecord : CyneTra.Editor.SWMM.Infiltration
    {
        /// <summary> Get/Set ID of Asset </summary>
        public string AssetId { get; set; }
        ///<summary> Initializes a new instance of the <see cref="InfiltrationRecord" /> class. </summary>
        public InfiltrationRecord() { new InfiltrationRecord(""
            , new CyneTra.Editor.SWMM.Infiltration()); }
        ///<summary> Initializes a new instance of the <see cref="InfiltrationRecord" /> class. </summary>
        ///<param name ="sAssetId">sAssetId</param>
        ///<param name ="pRec">pRec</param>
        public InfiltrationRecord(string sAssetId, CyneTra.Editor.SWMM.Infiltration pRec)
        {
            AssetId = sAssetId;
            // pRec must not be null. Only the type and P1 to P5 are copied, so any other state on
            // pRec is not carried into the row.
            InfilType   = pRec.InfilType;
            P1          = pRec.P1;
            P2          = pRec.P2;
            P3          = pRec.P3;
            P4          = pRec.P4;
            P5          = pRec.P5;
        }
        
        /// <summary> Get Model Record . </summary>
        /// <returns> CyneTra.Editor.SWMM.Infiltration </returns>
        public CyneTra.Editor.SWMM.Infiltration GetRec()
        {
            return new CyneTra.Editor.SWMM.Infiltration { InfilType = InfilType, P1 = P1, P2 = P2, P3 = P3, P4 = P4, P5 = P5 };
        }

        /// <summary> Get a list of infiltration records . </summary>
        /// <param name="pList"> a Subcatchment List </param>
        /// <returns> List(infiltrationRecord) </returns>
        public static List<InfiltrationRecord> GetList(List<Subcatchment> pList)
        {
            var list = new List<InfiltrationRecord>();
            if (pList == null || pList.Count < 1) return list;

            foreach (var rec in pList)
            {
                // Areas without infiltration get no row. Saving the list back unchanged therefore
                // leaves them null, and the round trip keeps the model as it was.
                if (rec == null || rec.Infiltration == null) continue;
                list.Add(new InfiltrationRecord(rec.AssetId, rec.Infiltration));
 
            }
            return list;

        }

        /// <summary> Check the list with data , and apply data record changes to the pList </summary>
        /// <param name="pList"> a Subcatchment List </param>
        /// <param name="pRecList"> a List(infiltrationRecord) </param>
        public static void SaveData(List<Subcatchment> pList, List<InfiltrationRecord> pRecList)
        {
            // With no areas there is nothing to update or clear, so the edited rows are ignored.
            if (pList == null || pList.Count < 1) return;

            //Save any records that are used to a dictionary for key lookups
            Dictionary<string, InfiltrationRecord> dict = new Dictionary<string, InfiltrationRecord>();
            if (pRecList != null) {
                foreach (InfiltrationRecord rec in pRecList) {
                    // Rows without an asset id cannot be matched to an area, so they are dropped.
                    // When ids repeat, the last row in the list wins.
                    if (string.IsNullOrEmpty(rec.AssetId)) continue;
                    dict[rec.AssetId] = rec;
                }
            }

            //Apply any record changes to the model list
            foreach (Subcatchment rec in pList) {
                if (rec == null) continue;
                
                // Areas with no asset id cannot be keyed, so their infiltration is left as it is
                // rather than cleared.
                if (string.IsNullOrEmpty(rec.AssetId)) continue;
                // An area with no matching row loses its infiltration. This includes every area
                // when pRecList is null or empty.
                if (!dict.ContainsKey(rec.AssetId)) { 
                    //Remove parameter from model if it is not in the dictionary
                    rec.Infiltration = null;
                    continue;
                }

                //Update model with new data 
                var detailRec = dict[rec.AssetId];
                if (detailRec == null) continue;
                // GetRec returns a copy, so later edits to the row stay out of the model until saved.
                rec.Infiltration = detailRec.GetRec();
            }
        }
    }
}
