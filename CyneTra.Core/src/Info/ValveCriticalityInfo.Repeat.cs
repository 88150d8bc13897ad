/*
 * Holds the results of a valve criticality run: a list of pound records, lookups from pipe and
 * valve keys to their pound data, and export, break-consequence and model settings.
 * ChangePoundedIDs keeps the three collections consistent when pounds are renamed, and the list
 * getters flatten the lookups while skipping null entries. CalculateCategorizedCustomers and
 * CalculateLowPressureCustomers fill each pound's customer groups from a shared
 * pipe-to-type-to-customers map. The first reads BreakConsequenceOption, so that option should be
 * set before calling it. GetCategorizedCustomers and GetLowPressureCustomers then merge those
 * groups across a comma-separated list of pound IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Editor.Controls;
using CyneTra.Editor.Utl;
using GPU.Metro;
using CyneTra.Core.UI;
using CyneTra.Core.Water;
using CyneTra.Core.Utl;
using CyneTra.Core.Utility;
using Newtonsoft.Json;

namespace CyneTra.Core.Info
{
    /// <summary>
    /// Contains the info for valve criticality analysis
    /// </summary>
    public class ValveCriticalityInfo
    {
        /// <summary>
        /// A public field that is null until filled; every method here checks it for null before
        /// use.
        /// </summary>
        public List<PoundInfo> PoundInfos = null;

        /// <summary>
        /// Renames pounds using pChangeIDs (old ID to new ID) in PoundInfos, PipePoundInfos and
        /// each ValvePoundInfo's PoundIDs, but returns only how many PoundInfos changed. Each ID is
        /// looked up once, so the map {A: B, B: C} turns A into B, not C.
        /// </summary>
        public int ChangePoundedIDs(Dictionary<string, string> pChangeIDs)
        {
            if (pChangeIDs == null || pChangeIDs.Count < 1) return 0;

            int nChangedCount = 0;
            if (PoundInfos != null)
            {
                foreach (PoundInfo myInfo in PoundInfos)
                {
                    if (myInfo == null) continue;
                    if (!pChangeIDs.ContainsKey(myInfo.PoundID)) continue;

                    myInfo.PoundID = pChangeIDs[myInfo.PoundID];
                    nChangedCount++;
                }
            }
            // Pipe records are renamed too, so pipe-to-pound links still match the renamed pounds,
            // but they add nothing to the returned count.
            if (PipePoundInfos != null)
            {
                foreach (KeyValuePair<string, PipePoundInfo> myPair in PipePoundInfos)
                {
                    if (myPair.Value == null) continue;
                    if (!pChangeIDs.ContainsKey(myPair.Value.PoundID)) continue;

                    myPair.Value.PoundID = pChangeIDs[myPair.Value.PoundID];
                }
            }
            if(ValvePoundInfos != null)
            {
                foreach(KeyValuePair<string, ValvePoundInfo> myPair in ValvePoundInfos)
                {
                    if (myPair.Value == null || myPair.Value.PoundIDs == null || myPair.Value.PoundIDs.Count < 1) continue;

                    // An index loop lets list entries be replaced in place, so a valve that
                    // touches two pounds can have both IDs renamed.
                    for(int i = 0; i < myPair.Value.PoundIDs.Count; i++)
                    {
                        if (!pChangeIDs.ContainsKey(myPair.Value.PoundIDs[i])) continue;
                        myPair.Value.PoundIDs[i] = pChangeIDs[myPair.Value.PoundIDs[i]];
                    }
                }
            }

            return nChangedCount;
        }
        /// <summary>
        /// Never returns null. Keys are PoundID values, and a later pound with the same ID replaces
        /// an earlier one.
        /// </summary>
        public Dictionary<string, PoundInfo> GetPoundInfoDict()
        {
            Dictionary<string, PoundInfo> myDict = new Dictionary<string, PoundInfo>();
            if(PoundInfos != null && PoundInfos.Count > 0)
            {
                foreach(PoundInfo myInfo in PoundInfos)
                {
                    myDict[myInfo.PoundID] = myInfo;
                }
            }
            return myDict;
        }
        /// <summary>
        /// Collects every customer-type key from both CatCustomers and LowPressureCustomers across
        /// all pounds, so a type that appears only in low-pressure groups is still included.
        /// </summary>
        public HashSet<string> GetCustomerTypes()
        {
            HashSet<string> myTypes = new HashSet<string>();
            if (PoundInfos != null)
            {
                foreach (PoundInfo myInfo in PoundInfos)
                {
                    if (myInfo.CatCustomers != null)
                    {
                        foreach (KeyValuePair<string, CustomerCount> myPair in myInfo.CatCustomers)
                        {
                            if (myTypes.Contains(myPair.Key)) continue;

                            myTypes.Add(myPair.Key);
                        }
                    }
                    if (myInfo.LowPressureCustomers != null)
                    {
                        foreach (KeyValuePair<string, CustomerCount> myPair in myInfo.LowPressureCustomers)
                        {
                            if (myTypes.Contains(myPair.Key)) continue;

                            myTypes.Add(myPair.Key);
                        }
                    }
                }
            }
            return myTypes;
        }
        public Dictionary<string, ValvePoundInfo> ValvePoundInfos = null;
        /// <summary>
        /// Returns the dictionary's values without their keys, skipping nulls, in enumeration
        /// order; a new list is built on each call.
        /// </summary>
        public List<ValvePoundInfo> GetValvePondInfoList()
        {
            List<ValvePoundInfo> myInfos = new List<ValvePoundInfo>();
            if (ValvePoundInfos != null)
            {
                foreach (KeyValuePair<string, ValvePoundInfo> myPair in ValvePoundInfos)
                {
                    if (myPair.Value == null) continue;
                    myInfos.Add(myPair.Value);
                }
            }
            return myInfos;
        }

        public Dictionary<string, PipePoundInfo> PipePoundInfos = null;
        /// <summary>
        /// Same flattening as GetValvePondInfoList, applied to the pipe records.
        /// </summary>
        public List<PipePoundInfo> GetPipePondInfoList()
        {
            List<PipePoundInfo> myInfos = new List<PipePoundInfo>();
            if (PipePoundInfos != null)
            {
                foreach (KeyValuePair<string, PipePoundInfo> myPair in PipePoundInfos)
                {
                    if (myPair.Value == null) continue;
                    myInfos.Add(myPair.Value);
                }
            }
            return myInfos;
        }
        /// <summary>
        /// sPoundID may hold several IDs separated by commas, e.g. "P1,P2". Each token is matched
        /// to a pound by a linear search, and unknown IDs add nothing. A null or empty argument
        /// yields an empty list.
        /// </summary>
        public List<CustomerCount> GetCategorizedCustomers(string sPoundID)
        {
            List<CustomerCount> myCounts = new List<CustomerCount>();
            if (PoundInfos != null)
            {
                string sTemp = sPoundID;
                Dictionary<string, CustomerCount> myDict = new Dictionary<string, CustomerCount>();

                // The loop stops only when the remaining text is null or empty, so it depends on
                // TrimFirstToken removing one token per pass.
                while (!string.IsNullOrEmpty(sTemp))
                {
                    string sID = StringHandling.GetFirstToken(sTemp, ",");
                    PoundInfo myInfo = PoundInfos.FirstOrDefault(p => p.PoundID == sID);
                    if (myInfo != null && myInfo.CatCustomers != null)
                    {
                        foreach(KeyValuePair<string, CustomerCount> myPair in myInfo.CatCustomers)
                        {
                            // When two segments share a type, the later segment's customers are
                            // added to the earlier group. For example, type "Res" in P1 with 3
                            // customers and in P2 with 2 gives 5.
                            if (!myDict.ContainsKey(myPair.Key)) myDict[myPair.Key] = new CustomerCount() { Customers = new List<string>() };
                            if (myPair.Value.Customers != null) myDict[myPair.Key].Customers.AddRange(myPair.Value.Customers);
                        }
                    }

                    sTemp = StringHandling.TrimFirstToken(sTemp, ",");
                }

                foreach(KeyValuePair<string, CustomerCount> myPair in myDict)
                {
                    // Builds new CustomerCount objects around the merged Customers lists, which
                    // are copies rather than the lists stored on the segments.
                    myCounts.Add(new CustomerCount() { CustomerType = myPair.Key, Customers = myPair.Value.Customers });
                }
            }
            // Empty, never null, when PoundInfos is null or no token matches a pound that has
            // groups.
            return myCounts;
        }
        /// <summary>
        /// Same token walk and same merge as GetCategorizedCustomers, but over the low-pressure
        /// groups.
        /// </summary>
        public List<CustomerCount> GetLowPressureCustomers(string sPoundID)
        {
            List<CustomerCount> myCounts = new List<CustomerCount>();
            if (PoundInfos != null)
            {
                string sTemp = sPoundID;
                Dictionary<string, CustomerCount> myDict = new Dictionary<string, CustomerCount>();

                while (!string.IsNullOrEmpty(sTemp))
                {
                    string sID = StringHandling.GetFirstToken(sTemp, ",");
                    PoundInfo myInfo = PoundInfos.FirstOrDefault(p => p.PoundID == sID);
                    // Only pounds whose LowPressureCustomers were filled, for example by
                    // CalculateLowPressureCustomers, contribute here.
                    if (myInfo != null && myInfo.LowPressureCustomers != null)
                    {
                        foreach (KeyValuePair<string, CustomerCount> myPair in myInfo.LowPressureCustomers)
                        {
                            if (!myDict.ContainsKey(myPair.Key)) myDict[myPair.Key] = new CustomerCount() { Customers = new List<string>() };
                            if (myPair.Value.Customers != null) myDict[myPair.Key].Customers.AddRange(myPair.Value.Customers);
                        }
                    }

                    sTemp = StringHandling.TrimFirstToken(sTemp, ",");
                }

                foreach (KeyValuePair<string, CustomerCount> myPair in myDict)
                {
                    myCounts.Add(new CustomerCount() { CustomerType = myPair.Key, Customers = myPair.Value.Customers });
                }
            }
            return myCounts;
        }

        /// <summary>
        /// Settings objects carried along with the results; of these, only BreakConsequenceOption
        /// is read by code in this class.
        /// </summary>
        public GISExportSettings GISExportSettings = null;
        /// <summary>
        /// Starts as a fresh instance, so AssessDisconnected can be read without a null check. If
        /// the field is set to null, disconnected links are left out of the customer counts.
        /// </summary>
        public OptionBreakConsequence BreakConsequenceOption = new OptionBreakConsequence();

        public WaterModelInfo ModelInfo = null;

        /// <summary>
        /// Calculate the categorized customers for each Pound based on pPipeCustomCatDict
        /// </summary>
        public bool CalculateCategorizedCustomers(Dictionary<string, Dictionary<string, CustomerCount>> pPipeCustomCatDict)
        {
            // Returns false and changes nothing when there are no pounds or the map is empty.
            // Otherwise each pound rebuilds its own CatCustomers and CustomerCount, and the method
            // returns true.
            if (PoundInfos == null || PoundInfos.Count < 1 || pPipeCustomCatDict == null || pPipeCustomCatDict.Count < 1) return false;

            // Defaults to false, so without an option object only each pound's PipeIDs are
            // counted.
            bool bConsiderDisconnected = false;
            if (BreakConsequenceOption != null) bConsiderDisconnected = BreakConsequenceOption.AssessDisconnected;

            foreach (PoundInfo myInfo in PoundInfos)
            {
                myInfo.CalculateCategorizedCustomers(pPipeCustomCatDict, bConsiderDisconnected);
            }
            return true;
        }
        /// <summary>
        /// Refreshes LowPressurePipeIDs and LowPressureCustomers only for pounds with a non-empty
        /// entry in pPoundLowPressPipeDict; other pounds keep their previous values. Low-pressure
        /// pipe IDs are used as given and need not be in the pound's PipeIDs. Example: pipe L1 with
        /// Res {c1, c2} and pipe L2 with Res {c3} give a Res group of c1, c2, c3.
        /// </summary>
        public bool CalculateLowPressureCustomers(Dictionary<string, Dictionary<string, CustomerCount>> pPipeCustomCatDict,
            Dictionary<string, List<string>> pPoundLowPressPipeDict)
        {
            if (PoundInfos == null || PoundInfos.Count < 1 || pPipeCustomCatDict == null || pPipeCustomCatDict.Count < 1 || 
                pPoundLowPressPipeDict == null || pPoundLowPressPipeDict.Count < 1) return false;

            foreach (PoundInfo myInfo in PoundInfos)
            {
                if (!pPoundLowPressPipeDict.ContainsKey(myInfo.PoundID)) continue;

                List<string> myAllLowPressPipes = pPoundLowPressPipeDict[myInfo.PoundID];
                if (myAllLowPressPipes == null || myAllLowPressPipes.Count < 1) continue;

                myInfo.LowPressurePipeIDs = new HashSet<string>(myAllLowPressPipes);

                // An existing dictionary is cleared and reused, so groups from an earlier run do
                // not add to this one.
                if (myInfo.LowPressureCustomers != null) myInfo.LowPressureCustomers.Clear();
                else myInfo.LowPressureCustomers = new Dictionary<string, CustomerCount>();

                foreach (string sLowPressPipeID in myAllLowPressPipes)
                {
                    if (!pPipeCustomCatDict.ContainsKey(sLowPressPipeID)) continue;
                    if (pPipeCustomCatDict[sLowPressPipeID] == null || pPipeCustomCatDict[sLowPressPipeID].Count < 1) continue;

                    foreach (KeyValuePair<string, CustomerCount> myPair in pPipeCustomCatDict[sLowPressPipeID])
                    {
                        if (myPair.Value.Customers == null) continue;

                        // Later pipes append to an existing group. The first pipe of each type is
                        // stored as a JSON round-trip copy, so these appends never change the
                        // lists inside pPipeCustomCatDict.
                        if (myInfo.LowPressureCustomers.ContainsKey(myPair.Key))
                        {
                            if (myInfo.LowPressureCustomers[myPair.Key].Customers == null) myInfo.LowPressureCustomers[myPair.Key] = new CustomerCount();
                            foreach (string sCustomerID in myPair.Value.Customers)
                            {
                                myInfo.LowPressureCustomers[myPair.Key].Customers.Add(sCustomerID);
                            }
                        }
                        else myInfo.LowPressureCustomers[myPair.Key] = JsonConvert.DeserializeObject<CustomerCount>(JsonConvert.SerializeObject(myPair.Value));
                    }
                }
            }
            // True means the inputs were present, not that any pound had low-pressure pipes.
            return true;
        }

    }
}
