/*
 * Holds the settings for an outage run: optional node or pump selection IDs, a minimum pressure, a
 * start time given as hours and minutes, and a 12-hour default duration.
 */
using System.Linq;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;

namespace CyneTra.Core.Info
{
    public class OutageInfo
    {
        public bool NodeSelection { get; set; }
        public string NodeSelectionID { get; set; }
        public bool PumpSelection { get; set; }
        public string PumpSelectionID { get; set; }
        public double MinPressure { get; set; } = 0;
        public string OutageTime { get; set; } = "00:00"; //from time 00:00 hr:min  
        public double Duration { get; set; } = 12; //12 hours
    }


}
