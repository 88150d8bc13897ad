/*
 * Holds outage settings: node and pump selection flags with their IDs, plus defaults of 0 minimum
 * pressure, start "00:00" and 12 duration.
 */
namespace CyneTra.Core.Info
{
    public class OutageInfo
    {
        public bool NodeSelection { get; set; }
        public string NodeSelectionID { get; set; }

        public bool PumpSelection { get; set; }
        public string PumpSelectionID { get; set; }

        public double MinPressure { get; set; } = 0;
        public string OutageTime { get; set; } = "00:00";
        public double Duration { get; set; } = 12;

    }
}
