/*
 * Holds the results of a valve criticality analysis: a list of pounds, a valve-to-pound lookup, a
 * pipe-to-pound lookup, and options for GIS export, break consequences and the model. Edit helpers
 * rename pound IDs across all three containers and flatten the lookups into lists. Analysis
 * helpers rebuild each pound's categorized and low-pressure customers from per-pipe customer data,
 * then merge those customers for a comma-separated set of pound IDs. Every field except
 * BreakConsequenceOption starts null, so each method checks its container and returns an empty
 * result, 0 or false when nothing is loaded. GetLowPressureCustomers reads what
 * CalculateLowPressureCustomers stores, so the calculation has to run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core;
using CyneTra.Core.Rehab;
using CyneTra.Core.Utl;
using Newtonsoft.Json;
using CyneTra.Core.Water;

namespace CyneTra.Core.Info
{
    public class ValveCriticalityInfo
    {

        public List<PoundInfo> PoundInfos = null;
        /// <summary>
        /// A valve entry holds a list of pound IDs, whereas a pipe entry in PipePoundInfos holds a
        /// single PoundID.
        /// </summary>
        public Dictionary<string, ValvePoundInfo> ValvePoundInfos = null;
        public Dictionary<string, PipePoundInfo> PipePoundInfos = null;
        public GISExportSettings GISExportSettings = null;
        /// <summary>
        /// Unlike the other fields, this one is created up front. CalculateCategorizedCustomers
        /// reads its AssessDisconnected flag and treats a null option as false.
        /// </summary>
        public OptionBreakConsequence BreakConsequenceOption = new OptionBreakConsequence();
        public WaterModelInfo ModelInfo = null;

        #region 편집 유틸 함수
        /// <summary>
        /// Renames pound IDs from an old-to-new map in PoundInfos, the pipe entries and the valve
        /// entries. Each ID is looked up once, so the map is not chained: with {"A":"B","B":"C"},
        /// pound "A" becomes "B", not "C". The return value counts only renamed PoundInfos entries.
        /// For example, {"A":"B"} with one pound "A" and two pipes in "A" returns 1.
        /// </summary>
        public int ChangePoundedIDs(Dictionary<string, string> pChangeIDs) {
            if (pChangeIDs == null || pChangeIDs.Count < 1) return 0;
            int nChangedCount = 0;
            if (PoundInfos != null)
            {
                foreach (PoundInfo poundInfo in PoundInfos) {
                    if (poundInfo == null) continue;
                    if (!pChangeIDs.ContainsKey(poundInfo.PoundID)) continue;
                    poundInfo.PoundID = pChangeIDs[poundInfo.PoundID];
                    nChangedCount++;
                }
            }
            if (PipePoundInfos != null) { 
                foreach (var de in PipePoundInfos)
                {
                    if (de.Value == null) continue;
                    if (!pChangeIDs.ContainsKey(de.Value.PoundID)) continue;
                    // Setting PoundID on a value is allowed inside the foreach because the
                    // dictionary itself is not modified, only the objects it holds.
                    de.Value.PoundID = pChangeIDs[de.Value.PoundID];
                }
            }
            if (ValvePoundInfos != null) {
                foreach (var de in ValvePoundInfos) {
                    if (de.Value == null || de.Value.PoundIDs == null || de.Value.PoundIDs.Count < 1) continue;
                    // An index loop is needed because list elements are replaced in place, which a
                    // foreach over the same list would reject.
                    for (int i = 0; i < de.Value.PoundIDs.Count; i++) {
                        if (!pChangeIDs.ContainsKey(de.Value.PoundIDs[i])) continue;
                        de.Value.PoundIDs[i] = pChangeIDs[de.Value.PoundIDs[i]];
                    }
                }
            }
            return nChangedCount;
        }
        /// <summary>
        /// Builds a new PoundID-keyed lookup on each call. When two pounds share an ID, the later
        /// one in the list wins.
        /// </summary>
        public Dictionary<string, PoundInfo> GetPoundInfoDict()
        {
            Dictionary<string, PoundInfo> dicPoundInfos = new Dictionary<string, PoundInfo>();
            if(PoundInfos != null && PoundInfos.Count > 0)
            {
                foreach (PoundInfo poundInfo in PoundInfos) {
                    dicPoundInfos[poundInfo.PoundID] = poundInfo;
                }
            }
            return dicPoundInfos;
        }

        /// <summary>
        /// Collects every customer category key found in any pound's categorized or low-pressure
        /// customers. The HashSet keeps each key once, and null PoundInfos gives an empty set.
        /// </summary>
        public HashSet<string> GetCustomerTypes()
        {
            HashSet<string> setCategory = new HashSet<string>();
            if (PoundInfos != null)
            {
                foreach (PoundInfo poundInfo in PoundInfos)
                {
                    if (poundInfo.CatCustomers != null) {
                        foreach (var de in poundInfo.CatCustomers) {
                            if (setCategory.Contains(de.Key)) continue;
                            setCategory.Add(de.Key);
                        }
                    }
                    if (poundInfo.LowPressureCustomers != null) {
                        foreach (var de in poundInfo.LowPressureCustomers) {
                            if (setCategory.Contains(de.Key)) continue;
                            setCategory.Add(de.Key);
                        }
                    }
                }
            }
            return setCategory;
        }
        /// <summary>
        /// Returns the non-null valve entries in dictionary enumeration order. The result is a new
        /// list, so adding or removing items in it leaves the dictionary unchanged.
        /// </summary>
        public List<ValvePoundInfo> GetValvePondInfoList() {
            List<ValvePoundInfo> pLstVal = new List<ValvePoundInfo>();
            if (ValvePoundInfos != null) {
                foreach (var de in ValvePoundInfos) {
                    if (de.Value == null) continue;
                    pLstVal.Add(de.Value);
                }
            }
            return pLstVal;
        }
        /// <summary>
        /// Same as the valve version, applied to the pipe entries.
        /// </summary>
        public List<PipePoundInfo> GetPipePondInfoList()
        {
            List<PipePoundInfo> pLstPi = new List<PipePoundInfo>();
            if (PipePoundInfos != null)
            {
                foreach (var de in PipePoundInfos)
                {
                    if (de.Value == null) continue;
                    pLstPi.Add(de.Value);
                }
            }
            return pLstPi;
        }
        #endregion

        #region 분석 유틸 함수     
        /// <summary>
        /// sPoundID is a comma-separated list, e.g. "P1,P2", and unknown IDs are skipped.
        /// Categories are summed: if P1 and P2 both have "Domestic", their customers form one entry.
        /// </summary>
        public List<CustomerCount> GetCategorizedCustomers(string sPoundID)
        {
            List<CustomerCount> lstCustomers = new List<CustomerCount>();
            if (PoundInfos != null)
            {
                Dictionary<string, CustomerCount> dicCustomers = new Dictionary<string, CustomerCount>();
                string sRemain = sPoundID;
                while (!string.IsNullOrEmpty(sRemain))
                {
                    string sID = StringHandling.GetFirstToken(sRemain, ",");
                    // This is a linear search for each token. When several pounds share an ID,
                    // only the first is used, and a token repeated in sPoundID adds that pound's
                    // names again, since nothing removes duplicates.
                    PoundInfo poundInfo = PoundInfos.FirstOrDefault(p => p.PoundID == sID);
                    if (poundInfo != null && poundInfo.CatCustomers != null)
                    {
                        foreach (var de in poundInfo.CatCustomers)
                        {
                            // Each category gets its own new list, so AddRange copies names out
                            // and leaves the pounds' own Customers lists unchanged.
                            if (!dicCustomers.ContainsKey(de.Key)) dicCustomers[de.Key] = new CustomerCount() { Customers = new List<string>() };
                            if (de.Value.Customers != null) dicCustomers[de.Key].Customers.AddRange(de.Value.Customers);
                        }
                    }
                    sRemain = StringHandling.TrimFirstToken(sRemain, ",");
                }
                foreach (var de in dicCustomers)
                {
                    // Output entries carry only CustomerType and the merged names. A null
                    // PoundInfos or an empty sPoundID gives an empty list.
                    lstCustomers.Add(new CustomerCount() { CustomerType = de.Key, Customers = de.Value.Customers });
                }
            }
            return lstCustomers;
        }
        /// <summary>
        /// Same parsing and merge as GetCategorizedCustomers, applied to low-pressure customers.
        /// </summary>
        public List<CustomerCount> GetLowPressureCustomers(string sPoundID)
        {
            // Reads LowPressureCustomers, which CalculateLowPressureCustomers fills for each pound
            // present in its map.
            List<CustomerCount> lstCustomers = new List<CustomerCount>();
            if (PoundInfos != null)
            {
                Dictionary<string, CustomerCount> dicCustomers = new Dictionary<string, CustomerCount>();
                string sRemain = sPoundID;
                while (!string.IsNullOrEmpty(sRemain))
                {
                    string sID = StringHandling.GetFirstToken(sRemain, ",");
                    PoundInfo poundInfo = PoundInfos.FirstOrDefault(p => p.PoundID == sID);
                    if (poundInfo != null && poundInfo.LowPressureCustomers != null)
                    {
                        foreach (var de in poundInfo.LowPressureCustomers)
                        {
                            if (!dicCustomers.ContainsKey(de.Key)) dicCustomers[de.Key] = new CustomerCount() { Customers = new List<string>() };
                            if (de.Value.Customers != null) dicCustomers[de.Key].Customers.AddRange(de.Value.Customers);
                        }
                    }
                    sRemain = StringHandling.TrimFirstToken(sRemain, ",");
                }
                foreach (var de in dicCustomers)
                {
                    lstCustomers.Add(new CustomerCount() { CustomerType = de.Key, Customers = de.Value.Customers });
                }
            }
            return lstCustomers;
        }
        /// <summary>
        /// 밸브의 관할구역에 포함되는 관로의 고객정보로 밸브의 카테고리별 고객수를 계산한다.
        /// </summary>
        /// <param name="pPipeCustomCatDict"></param>
        /// <returns></returns>
        public bool CalculateCategorizedCustomers(Dictionary<string, Dictionary<string, CustomerCount>> pPipeCustomCatDict) {
            // Returns false without touching any pound when there are no pounds or no per-pipe
            // data. Otherwise, each PoundInfo recomputes its own categories from the pipe map.
            if (PoundInfos == null || PoundInfos.Count < 1 || pPipeCustomCatDict == null || pPipeCustomCatDict.Count < 1) return false;
            bool bAssessDisconnected = false;
            if(BreakConsequenceOption != null) bAssessDisconnected = BreakConsequenceOption.AssessDisconnected;
            foreach (PoundInfo poundInfo in PoundInfos) {
                poundInfo.CalculateCategorizedCustomers(pPipeCustomCatDict, bAssessDisconnected);
            }
            return true;
        }
        /// <summary>
        /// 밸브의 관할구역에 포함되는 관로의 저압정보로 밸브의 저압 고객수를 계산한다.
        /// </summary>
        /// <param name="pPipeCustomCatDict"></param>
        /// <param name="pPoundLowPressPipeDict"></param>
        /// <returns></returns>
        public bool CalculateLowPressureCustomers(Dictionary<string, Dictionary<string, CustomerCount>> pPipeCustomCatDict, Dictionary<string, List<string>> pPoundLowPressPipeDict) {
            // pPoundLowPressPipeDict maps a pound ID to its low-pressure pipe IDs, and
            // pPipeCustomCatDict maps a pipe ID to its customers by category. Returns false if any
            // of the three inputs is null or empty.
            if (PoundInfos == null || PoundInfos.Count < 1 || pPipeCustomCatDict == null || pPipeCustomCatDict.Count < 1 || pPoundLowPressPipeDict == null || pPoundLowPressPipeDict.Count < 1) 
                return false;
            foreach (var poundInfo in PoundInfos) {
                // A pound with no entry or an empty pipe list is skipped, so its earlier
                // LowPressurePipeIDs and LowPressureCustomers stay as they were.
                if (!pPoundLowPressPipeDict.ContainsKey(poundInfo.PoundID)) continue;
                var setPipeIDs = pPoundLowPressPipeDict[poundInfo.PoundID];
                if (setPipeIDs == null || setPipeIDs.Count < 1) continue;
                poundInfo.LowPressurePipeIDs = new HashSet<string>(setPipeIDs);
                // Clearing first makes the rebuild replace, rather than add to, the results of an
                // earlier call.
                if (poundInfo.LowPressureCustomers != null) poundInfo.LowPressureCustomers.Clear();
                else poundInfo.LowPressureCustomers = new Dictionary<string, CustomerCount>();
                // Iterates the list, not the HashSet built from it, so a pipe ID listed twice adds
                // its customers twice.
                foreach (var sPipeID in setPipeIDs) {
                    if (!pPipeCustomCatDict.ContainsKey(sPipeID)) continue;
                    if (pPipeCustomCatDict[sPipeID] == null || pPipeCustomCatDict[sPipeID].Count < 1) continue;
                    foreach (var de in pPipeCustomCatDict[sPipeID]) {
                        if (de.Value.Customers == null) continue;
                        if (poundInfo.LowPressureCustomers.ContainsKey(de.Key)) {
                            if (poundInfo.LowPressureCustomers[de.Key].Customers == null) poundInfo.LowPressureCustomers[de.Key] = new CustomerCount();
                            foreach (var sName in de.Value.Customers) { 
                                poundInfo.LowPressureCustomers[de.Key].Customers.Add(sName);
                            }
                        }
                        else poundInfo.LowPressureCustomers[de.Key] = JsonConvert.DeserializeObject<CustomerCount>(JsonConvert.SerializeObject(de.Value));
                    }
                }
            }
            // Returns true once the inputs pass the checks, even if no pound matched an entry in
            // the map.
            return true;
        }
        
        #endregion
    }
}
