/*
 * Summarizes the result for one outage pipe: the low-pressure junction count, the critical
 * junction and its pressure, and per-tank results keyed by tank ID. The empty-tank count and ID
 * text are recomputed from that dictionary on every read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CyneTra.Core.Info
{
    public class OutagePipeInfo
    {
        [DisplayName("Outage Pipe ID")]
        public string AssetID { get; set; }

        public int EmptyTanks
        {
            get
            {
                List<string> list = GetEmptyTankList();
                if (list == null) return 0;

                return list.Count;
            }
        }
        public string EmptyTankIDs
        {
            get
            {
                List<string> list = GetEmptyTankList();
                if (list == null || !list.Any()) return "";

                return String.Join(", ", list);
            }
        }
        [DisplayName("Low Pressure Junctions")]
        public int LowPressNode { get; set; }

        [DisplayName("Critical Junction ID")]
        public string CriticalNodeID { get; set; }
        [DisplayName("Critical Junction Pressure")]
        public double CriticalPressure { get; set; }

        /// <summary>
        /// Hidden from property grids; PipeOutageInfo.ReadOutputFile fills it one tank at a time.
        /// </summary>
        [Browsable(false)]
        public Dictionary<string, TankOutageInfo> OutageTankDict { get; set; }


        public List<TankOutageInfo> GetOutageTanks()
        {
            if (OutageTankDict == null) return null;

            return OutageTankDict.Values.ToList();
        }
        /// <summary>
        /// Returns null when there is no tank dictionary, otherwise a new list of IDs of tanks
        /// whose Empty flag is set. With T1 and T3 empty and T2 not, EmptyTanks is 2 and
        /// EmptyTankIDs joins T1 and T3 with ", ".
        /// </summary>
        public List<string> GetEmptyTankList()
        {
            List<TankOutageInfo> pOutageTanks = GetOutageTanks();
            if (pOutageTanks == null) return null;

            return pOutageTanks.Where(p => p.Empty).Select(p => p.AssetId).ToList();            
        }
    }
}
