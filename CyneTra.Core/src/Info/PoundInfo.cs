/*
 * Plain data records for a valve-shutdown analysis of a pipe network. A PoundInfo groups the pipe
 * IDs, valve IDs, customer groups and stored metrics of one pound. PipePoundInfo, ValvePoundInfo,
 * CustomerCount, CustomerInfo and ValvePipeInfo describe single pipes, valves and customer groups.
 * The component-model attributes decide what a property grid hides, groups or locks, and the
 * JsonProperty names fix the serialized keys. The only step with real logic is
 * PoundInfo.CalculateCategorizedCustomers: it merges per-pipe customer groups into CatCustomers
 * and then recomputes CustomerCount from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Data;
using CyneTra.Core.Utl;
using System.Security.AccessControl;
using System.ComponentModel.Design;
using CyneTra.Core.Rehab;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using CyneTra.Core.Water;

namespace CyneTra.Core.Info
{
    public class PoundInfo
    {
        [DisplayName("Pound ID"), JsonProperty("ID")]
        public string PoundID { get; set; }

        [Browsable(false)]
        public HashSet<string> PipeIDs { get; set; }

        [Browsable(false)]
        public HashSet<string> DemandPipes { get; set; }

        /// <summary>
        /// Returns the union of PipeIDs and DemandPipes as a new set, so callers can change it
        /// without touching either source. With no PipeIDs the result is null, even when
        /// DemandPipes has entries.
        /// </summary>
        public HashSet<string> GetAllClosedPipes()
        {
            if (PipeIDs == null || PipeIDs.Count < 1) return null;

            HashSet<string> myAllClosedPipes = new HashSet<string>();
            myAllClosedPipes.UnionWith(PipeIDs);
            if (DemandPipes != null && DemandPipes.Count > 0) myAllClosedPipes.UnionWith(DemandPipes);
            return myAllClosedPipes;
        }

        /// <summary>
        /// Comma-joined display text of PipeIDs in the set's enumeration order, e.g. {P1, P2} gives
        /// "P1, P2". The value is null when there are no pipes.
        /// </summary>
        [ReadOnly(true)]
        public string Pipes
        {
            get
            {
                if (PipeIDs == null || PipeIDs.Count < 1) return null;
                return string.Join(", ", PipeIDs);
            }
        }
        /// <summary>
        /// Zero when PipeIDs is null; otherwise the set's size.
        /// </summary>
        public int PipeCount
        {
            get
            {
                if (PipeIDs == null || PipeIDs.Count < 1) return 0;
                return PipeIDs.Count;
            }
        }
        /// <summary>
        /// A stored value that is not computed from PipeIDs here, so it stays whatever was last
        /// assigned.
        /// </summary>
        [ReadOnly(true)]
        public double PipeLength { get; set; }

        [Browsable(false)]
        public HashSet<string> DisconnectedLinks { get; set; }

        [Browsable(false)]
        public HashSet<string> ValveIDs { get; set; }

        /// <summary>
        /// Display text for ValveIDs with every "ATVALVE_" substring removed, e.g. "ATVALVE_V7"
        /// shows as "V7". ValveIDs itself keeps the full IDs.
        /// </summary>
        public string Valves
        {
            get
            {
                if (ValveIDs == null || ValveIDs.Count < 1) return null;
                return string.Join(", ", ValveIDs.Select(id => id.Replace("ATVALVE_", "")));
            }
        }
        public int ValveCount
        {
            get
            {
                if (ValveIDs == null || ValveIDs.Count < 1) return 0;
                return ValveIDs.Count;
            }
        }
        /// <summary>
        /// SmallValves and LargeValves are plain counters; nothing in this class sets them or ties
        /// them to ValveIDs or ValveCount.
        /// </summary>
        [Browsable(false)]
        public int SmallValves { get; set; }
        [Browsable(false)]
        public int LargeValves { get; set; }

        /// <summary>
        /// Total of all CatCustomers counts, rewritten by CalculateCategorizedCustomers; the grid
        /// shows it but does not let it be edited.
        /// </summary>
        [ReadOnly(true)]
        public int CustomerCount { get; set; }

        // the impacted customers categoried by demand type
        [Browsable(false), JsonProperty("IsoCustomers")]
        public Dictionary<string, CustomerCount> CatCustomers { get; set; }

        /// <summary>
        /// Customer groups on low-pressure pipes, keyed by customer type and serialized under
        /// "LowPressCustomers"; ValveCriticalityInfo.CalculateLowPressureCustomers fills them.
        /// </summary>
        [Browsable(false), JsonProperty("LowPressCustomers")]
        public Dictionary<string, CustomerCount> LowPressureCustomers { get; set; }
        /// <summary>
        /// Sums Count over every low-pressure group and skips null groups. A group whose Customers
        /// list is null adds 0 through CustomerCount.Count.
        /// </summary>
        public int GetLowPressureCustomCount()
        {
            if (LowPressureCustomers == null || LowPressureCustomers.Count < 0) return 0;
            int nCount = 0;
            foreach (KeyValuePair<string, CustomerCount> myPair in LowPressureCustomers)
            {
                if (myPair.Value == null) continue;
                nCount += myPair.Value.Count;
            }
            return nCount;
        }
        /// <summary>
        /// Pipe IDs whose customers were gathered into LowPressureCustomers.
        /// </summary>
        [Browsable(false)]
        public HashSet<string> LowPressurePipeIDs { get; set; }

        /// <summary>
        /// The result values from here down are stored as given and grouped under one grid
        /// category; nothing in this class computes them.
        /// </summary>
        [Category("Resilience Metrics"), ReadOnly(true), DisplayName(" Disrupted Service")]
        public bool? ServiceDisrupted { get; set; }

        [Category("Resilience Metrics"), ReadOnly(true), DisplayName("Hydraulic Resilience Index")]
        public double? Resilience { get; set; }

        [Category("Resilience Metrics"), ReadOnly(true), DisplayName("Low Pressure Nodes")]
        public int? LowPressureNode { get; set; }

        [Category("Resilience Metrics"), ReadOnly(true), DisplayName("Low Pressure Nodes (% of Network)")]
        public double PerLowPresNode { get; set; }

        [Category("Resilience Metrics"), ReadOnly(true), DisplayName("Low Pressure Demands")]
        public double LowPresDmd { get; set; }

        [Category("Resilience Metrics"), ReadOnly(true), DisplayName("High Velocity Pipes")]
        public int? HighVelocityPipe { get; set; }

        [Category("Resilience Metrics"), ReadOnly(true), DisplayName("High Velocity Pipes (% of Network)")]
        public double PerHighVelPipe { get; set; }

        [Category("Resilience Metrics"), ReadOnly(true), DisplayName("High Headloss Pipes")]
        public int? HighHeadlossPipe { get; set; }

        [Category("Resilience Metrics"), ReadOnly(true), DisplayName("High Headloss Pipes (% of Network)")]
        public double PerHighLossPipe { get; set; }

        [Category("Resilience Metrics"), ReadOnly(true), DisplayName(" Water Service Availability (%)")]
        public double ServAvail { get; set; }

        [Category("Resilience Metrics"), ReadOnly(true), DisplayName(" Disconnected Demands")]
        public double ImpactedDmd { get; set; }

        [Category("Resilience Metrics"), ReadOnly(true), DisplayName(" Disconnected Junctions")]
        public int ImpactedJunctions { get; set; }

        [Category("Resilience Metrics"), ReadOnly(true), DisplayName(" Disconnected Population")]
        public int ImpactedPopulation { get; set; }

        /// <summary>
        /// Rebuilds CatCustomers from pPipeCustomCatDict (pipe ID to customer type to group) for
        /// the pound's pipes, plus its DisconnectedLinks when bIncludeDisconnected is set, then
        /// sums CustomerCount. Example: PipeIDs {P1}, DisconnectedLinks {P2}, P1 has Res {c1, c2}
        /// and P2 has Res {c3}. With the flag, Res holds c1, c2, c3 and CustomerCount is 3; without
        /// it, the count is 2.
        /// </summary>
        public void CalculateCategorizedCustomers(Dictionary<string, Dictionary<string, CustomerCount>> pPipeCustomCatDict, bool bIncludeDisconnected)
        {
            // Reset first, so an early return leaves a zero total instead of the previous run's
            // value.
            CustomerCount = 0;
            if (PipeIDs == null || PipeIDs.Count < 1 || pPipeCustomCatDict == null || pPipeCustomCatDict.Count < 1)
            {
                CatCustomers = null;
                return;
            }

            // Works on a copy of PipeIDs, so adding disconnected links never changes the pound's
            // own set.
            HashSet<string> myAllPipes = new HashSet<string>(PipeIDs);
            if (bIncludeDisconnected && DisconnectedLinks != null)
            {
                foreach (string sLinkID in DisconnectedLinks)
                {
                    if (myAllPipes.Contains(sLinkID)) continue;
                    myAllPipes.Add(sLinkID);
                }
            }
            // A new dictionary on each call, so groups from an earlier run never carry over.
            CatCustomers = new Dictionary<string, CustomerCount>();

            foreach (string sPipeID in myAllPipes)
            {
                // Pipes with no entry, or a null entry, in the map add nothing.
                if (!pPipeCustomCatDict.ContainsKey(sPipeID)) continue;
                if (pPipeCustomCatDict[sPipeID] == null) continue;
                foreach (KeyValuePair<string, CustomerCount> myPair in pPipeCustomCatDict[sPipeID])
                {
                    if (myPair.Value == null) continue;
                    // The first group of each type is stored as a JSON round-trip copy of the
                    // input, so later appends go into the pound's own list and leave
                    // pPipeCustomCatDict unchanged. Customer IDs are appended without
                    // de-duplication, so an ID found under two pipes counts twice.
                    if (CatCustomers.ContainsKey(myPair.Key))
                    {
                        if (CatCustomers[myPair.Key].Customers == null) CatCustomers[myPair.Key].Customers = new List<string>();
                        if (myPair.Value.Customers == null) continue;
                        foreach (string sCustomerID in myPair.Value.Customers)
                        {
                            CatCustomers[myPair.Key].Customers.Add(sCustomerID);
                        }
                    }
                    else CatCustomers[myPair.Key] = JsonConvert.DeserializeObject<CustomerCount>(JsonConvert.SerializeObject(myPair.Value));
                }
            }

            // Sums only after all merging is done; groups with null Customers are skipped, and
            // they would add 0 anyway.
            foreach (KeyValuePair<string, CustomerCount> myPair in CatCustomers)
            {
                if (myPair.Value == null || myPair.Value.Customers == null) continue;
                this.CustomerCount += myPair.Value.Count;
            }
        }
    }

    /// <summary>
    /// One pipe's pound and connected-customer total; ValveCriticalityInfo.ChangePoundedIDs
    /// rewrites PoundID when pounds are renamed.
    /// </summary>
    public class PipePoundInfo
    {
        [DisplayName("Pipe ID")]
        public string AssetID { get; set; }
        public string PoundID { get; set; }

        [DisplayName("Connected Customers")]
        public int ConnectedCustomers { get; set; }
    }
    public class ValvePoundInfo
    {
        [DisplayName("Valve ID")]
        public string AssetID { get; set; }

        [Browsable(false)]
        public List<string> PoundIDs { get; set; }
        /// <summary>
        /// Joins PoundIDs for display, e.g. [A, B] gives "A, B". PipeCount, PipeLength and
        /// CustomerCount below are stored values, not derived from the pounds.
        /// </summary>
        public string Pounds
        {
            get
            {
                if (PoundIDs == null || PoundIDs.Count < 1) return null;
                return string.Join(", ", PoundIDs);
            }
        }
        public int PipeCount { get; set; }
        public double PipeLength { get; set; }
        public int CustomerCount { get; set; }
    }
    /// <summary>
    /// Count has no setter and always reads the current size of Customers, or 0 when Customers is
    /// null. Customers starts null, so assign a list before appending to it.
    /// </summary>
    public class CustomerCount
    {
        public string CustomerType { get; set; }
        public int Count
        {
            get
            {
                if (Customers == null) return 0;
                return Customers.Count;
            }
        }
        public List<string> Customers { get; set; } = null;
    }
    /// <summary>
    /// Ties one customer ID to its pound and customer type, all set through the constructor.
    /// </summary>
    public class CustomerInfo
    {
        public string ID { get; set; }
        public string PoundID { get; set; }
        public string CustomerType { get; set; }
        public CustomerInfo(string sID, string sPoundID, string sType)
        {
            ID = sID;
            PoundID = sPoundID;
            CustomerType = sType;
        }
    }
    /// <summary>
    /// Links a valve ID to the list of pipe IDs recorded as closed for it.
    /// </summary>
    public class ValvePipeInfo
    {
        public string AssetID { get; set; }
        public List<string> ClosedPipes { get; set; }
    }


}
