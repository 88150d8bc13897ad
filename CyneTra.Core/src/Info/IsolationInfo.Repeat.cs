/*
 * Holds the inputs and results of an isolation analysis. The inputs are threshold and timing
 * settings with defaults and the target pipe. The results are lists of pipe and valve IDs plus
 * customer and demand totals. ClearIsolationResults resets the result lists, and GetDisruptedPipes
 * merges them into one list without repeating an ID across lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.Core.Info
{
    public class IsolationInfo
    {      
        public double MinPressure { get; set; } = 20;
        public double MinPressureChange { get; set; } = 0.5;
        public string OutageTime { get; set; } = "00:00";
        public double Duration { get; set; } = 4;
        public string LiveModel { get; set; } = "";

        public string TargetPipe { get; set; }

        public List<string> IsolatedPipes { get; set; }
        public List<string> ClosedValves { get; set; }
        public List<string> ClosedPipes { get; set; }

        public List<string> DisconnectedPipes { get; set; }
        public List<string> LowPressurePipes { get; set; }

        public int IsolatedCustomers { get; set; }
        public double IsolatedDemand { get; set; }

        /// <summary>
        /// Sets the customer count to zero and four result lists to null, so a later
        /// GetDisruptedPipes call returns an empty list rather than failing.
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
        /// Copies IsolatedPipes as they are, then adds DisconnectedPipes and, when the flag is set,
        /// LowPressurePipes, skipping IDs already collected. Null lists are passed over. Example:
        /// isolated [A,B], disconnected [B,C] and low [C,D] give [A,B,C], or [A,B,C,D] with the
        /// flag set.
        /// </summary>
        public List<string> GetDisruptedPipes(bool bIncludeLowPressPipes = false)
        {
            List<string> pipes = new List<string>();

            if (IsolatedPipes != null)
            {
                foreach (string s in IsolatedPipes)
                {
                    pipes.Add(s);
                }
            }

            if (DisconnectedPipes != null)
            {
                foreach (string s in DisconnectedPipes)
                {
                    if (pipes.Contains(s)) continue;

                    pipes.Add(s);
                }
            }

            if (bIncludeLowPressPipes)
            {
                if (LowPressurePipes != null)
                {
                    foreach (string s in LowPressurePipes)
                    {
                        if (pipes.Contains(s)) continue;

                        pipes.Add(s);
                    }
                }
            }

            return pipes;

        }


    }
}
