/*
 * Holds the inputs and results of one isolation analysis on a target pipe. The inputs are pressure
 * thresholds, an outage start time, a duration and a saved live model name. The results are lists
 * of pipe and valve IDs plus customer and demand totals. ClearIsolationResults drops most of the
 * results before a new run, and GetDisruptedPipes merges the result lists into one ID list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.Common;
using CyneTra.Core.Water;
using CyneTra.Core.Utl;

namespace CyneTra.Core.Info
{
    public class IsolationInfo
    {
        public double MinPressure { get; set; } = 20;//minimum pressure for disruption identification
        public double MinPressureChange { get; set; } = 0.5;//minimum pressure change compared with normal state for disruption identification
        public string OutageTime { get; set; } = "00:00"; //from time 00:00 hr:min  
        public double Duration { get; set; } = 4; //4 hours
        public string LiveModel { get; set; } = "";//saved live model for disruption identification
        public string TargetPipe { get; set; } //Target pipe asset id
        public List<string> IsolatedPipes { get; set; } //included closed valves
        public List<string> ClosedValves { get; set; }
        public List<string> ClosedPipes { get; set; }
        public List<string> DisconnectedPipes { get; set; }
        public List<string> LowPressurePipes { get; set; }
        public int IsolatedCustomers { get; set; }
        public double IsolatedDemand { get; set; }

        /// <summary>
        /// Only customers and four of the lists are reset. ClosedPipes and IsolatedDemand keep
        /// their values from the previous run.
        /// </summary>
        public void ClearIsolationResults()
        {
            IsolatedCustomers = 0;
            IsolatedPipes = null;
            ClosedValves = null;
            DisconnectedPipes = null;
            LowPressurePipes = null;
        }
        /// <summary>
        /// Merges isolated pipes first, then disconnected pipes, then low-pressure pipes when the
        /// flag is set, skipping IDs already present and skipping null lists. For example, Isolated
        /// [P1,P2] and Disconnected [P2,P3] give [P1,P2,P3]. Duplicates within IsolatedPipes itself
        /// are kept, because the first loop does not check them.
        /// </summary>
        public List<string> GetDisruptedPipes(bool bIncludeLowPressPipes = false)
        {
            List<string> retIDs = new List<string>();
            //upstream isolated pipes
            if(IsolatedPipes != null)
            {
                foreach (string id in IsolatedPipes)
                {
                    retIDs.Add(id);
                }
            }
            //disconnected pipes
            if (DisconnectedPipes != null)
            {
                foreach (string id in DisconnectedPipes)
                {
                    if (retIDs.Contains(id))
                        continue;
                    retIDs.Add(id);
                }
            }
            //low pressure pipes
            if(bIncludeLowPressPipes)
            {
                if (LowPressurePipes != null)
                {
                    foreach (string id in LowPressurePipes)
                    {
                        if (retIDs.Contains(id))
                            continue;
                        retIDs.Add(id);
                    }
                }
            }
            return retIDs;
        }
    }
}
