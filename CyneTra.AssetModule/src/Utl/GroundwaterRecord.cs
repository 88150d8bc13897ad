using CyneTra.Core.SWMM;
using CyneTra.Editor.SWMM;
using System.Collections.Generic;

namespace CyneTra.AssetModule.Utl
{
    /// <summary>
    /// Groundwater record for input data management
    /// /////// </summary> 
    public class GroundwaterRecord : Groundwater
    {
        /// <summary>
        /// input data
        /// </summary>
        public string AssetId { get; set; }

        /// <summary>
        /// input data
        /// </summary>
        public GroundwaterRecord()
        {
            GroundwaterRecord pRec = new GroundwaterRecord("", new Groundwater());
        }

        /// <summary>
        /// ONLY for "GetList"
        /// created for only get list data
        /// </summary>        
        public GroundwaterRecord(string sAssetId, Groundwater pRec)
        {
            // All 15 settings are copied; since the saved object is built from these settings, a
            // Groundwater field not listed here would reach the area at its default value.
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
        /// ONLY for "Save Data"
        /// get rec groundwater from record
        /// Check SWMM Data Read, Write, Save
        /// </summary>        
        public Groundwater GetRec()
        {
            // The area receives a separate Groundwater holding a copy of this row's settings.
            Groundwater pRec = new Groundwater();
            pRec.Aquifer = Aquifer;
            pRec.Node = Node;
            pRec.Esurf = Esurf;
            pRec.A1 = A1;
            pRec.A2 = A2;
            pRec.A3 = A3;
            pRec.B1 = B1;
            pRec.B2 = B2;
            pRec.Dsw = Dsw;
            pRec.Egwt = Egwt;
            pRec.Ebot = Ebot;
            pRec.Egw = Egw;
            pRec.Umc = Umc;
            pRec.LatExpr = LatExpr;
            pRec.DeepExpr = DeepExpr;
            return pRec;
        }

        /// <summary>
        /// Get List data binding Grid
        /// </summary>     
        public static List<GroundwaterRecord> GetList(List<Subcatchment> pList)
        {
            List<GroundwaterRecord> pResultRecList = new List<GroundwaterRecord>();
            if (pList == null || pList.Count < 1) return pResultRecList;

            foreach (Subcatchment item in pList)
            {
                // Null areas and areas with no groundwater produce no row.
                if (item == null || item.Groundwater == null) continue;
                pResultRecList.Add(new GroundwaterRecord(item.AssetId, item.Groundwater));
            }

            return pResultRecList;
        }


        /// <summary>
        /// Save Data form Grid
        /// </summary>    
        public static void SaveData(List<Subcatchment> pList, List<GroundwaterRecord> pRecList)
        {
            // Nothing is cleared when there are no areas.
            if (pList == null || pList.Count < 1) return;

            Dictionary<string, GroundwaterRecord> pDic = new Dictionary<string, GroundwaterRecord>();
            // With no row list, every area that has an AssetId has its groundwater set to null
            // below.
            if (pRecList != null)
            {
                foreach (GroundwaterRecord item in pRecList)
                {
                    if (string.IsNullOrEmpty(item.AssetId)) continue;
                    // A repeated AssetId replaces the earlier row; matching is exact and
                    // case-sensitive.
                    pDic[item.AssetId] = item;
                }
            }

            foreach (Subcatchment item in pList)
            {
                if (item == null) continue;
                // An area with an empty AssetId is never matched or cleared.
                if (string.IsNullOrEmpty(item.AssetId)) continue;

                // Grid에서 삭제된 항목
                if (!pDic.ContainsKey(item.AssetId))
                {
                    item.Groundwater = null;
                    continue;
                }

                GroundwaterRecord record = pDic[item.AssetId];
                if (record == null) continue;
                item.Groundwater = record.GetRec();
            }
        }
    }
}
