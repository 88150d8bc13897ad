using CyneTra.Core.SWMM;
using CyneTra.Editor.SWMM;
using System.Collections.Generic;

namespace CyneTra.AssetModule.Utl
{
    /// <summary>
    /// Infiltration record for input data management
    /// /////// </summary> 
    public class InfiltrationRecord : Infiltration
    {
        /// <summary>
        /// input data
        /// </summary>
        public string AssetId { get; set; }

        /// <summary>
        /// input data
        /// </summary>
        public InfiltrationRecord()
        {
            InfiltrationRecord pRec = new InfiltrationRecord("", new Infiltration());
        }

        /// <summary>
        /// ONLY for "GetList"
        /// created for only get list data
        /// </summary>        
        public InfiltrationRecord(string sAssetId, Infiltration pRec)
        {
            // Copies each field, so edits in the grid stay apart from the area's Infiltration
            // until SaveData writes the row back.
            AssetId = sAssetId;
            InfilType = pRec.InfilType;
            P1 = pRec.P1;
            P2 = pRec.P2;
            P3 = pRec.P3;
            P4 = pRec.P4;
            P5 = pRec.P5;
        }

        /// <summary>
        /// ONLY for "Save Data"
        /// get rec infiltration from record
        /// Check SWMM Data Read, Write, Save
        /// </summary>        
        public Infiltration GetRec()
        {
            // Returns a copy of the row, so after SaveData the area and the grid row stay apart.
            Infiltration pRec = new Infiltration();
            pRec.InfilType = InfilType;
            pRec.P1 = P1;
            pRec.P2 = P2;
            pRec.P3 = P3;
            pRec.P4 = P4;
            pRec.P5 = P5;
            return pRec;
        }

        /// <summary>
        /// Get List data binding Grid
        /// </summary>     
        public static List<InfiltrationRecord> GetList(List<Subcatchment> pList)
        {
            List<InfiltrationRecord> pResultRecList = new List<InfiltrationRecord>();
            if (pList == null || pList.Count < 1) return pResultRecList;

            foreach (Subcatchment item in pList)
            {
                // Areas without infiltration get no row, so saving this grid leaves them null.
                if (item == null || item.Infiltration == null) continue;
                pResultRecList.Add(new InfiltrationRecord(item.AssetId, item.Infiltration));
            }

            return pResultRecList;
        }


        /// <summary>
        /// Save Data form Grid
        /// </summary>    
        public static void SaveData(List<Subcatchment> pList, List<InfiltrationRecord> pRecList)
        {
            // An empty area list returns before any settings are cleared.
            if (pList == null || pList.Count < 1) return;

            Dictionary<string, InfiltrationRecord> pDic = new Dictionary<string, InfiltrationRecord>();
            // A null row list leaves the map empty, so every area with an AssetId loses its
            // infiltration.
            if (pRecList != null)
            {
                foreach (InfiltrationRecord item in pRecList)
                {
                    if (string.IsNullOrEmpty(item.AssetId)) continue;
                    // With duplicate AssetIds the last row wins; keys compare case-sensitively.
                    pDic[item.AssetId] = item;
                }
            }

            foreach (Subcatchment item in pList)
            {
                if (item == null) continue;
                // Areas without an AssetId match no row and keep their current settings.
                if (string.IsNullOrEmpty(item.AssetId)) continue;

                // Grid에서 삭제된 항목
                if (!pDic.ContainsKey(item.AssetId))
                {
                    item.Infiltration = null;
                    continue;
                }

                InfiltrationRecord record = pDic[item.AssetId];
                if (record == null) continue;
                item.Infiltration = record.GetRec();
            }
        }
    }
}
