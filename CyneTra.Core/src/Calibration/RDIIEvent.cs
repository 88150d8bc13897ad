/*
 * Defines the series kinds an RDII chart can plot. RDIIEvent is an event row with start and end
 * kept as separate date and time strings, rainfall depth, RDII depth and a Ratio value.
 */
namespace CyneTra.Core.Calibration
{
    public enum RDIIGraph
    {
        SCADA,
        DWF,
        WWF,
        OriginalRTK,
        CalibratedRTK,
        Rainfall,
        RainfallEvent
    }

    public class RDIIEvent
    {
        [System.ComponentModel.DisplayName("Event No.")]
        public string ID { get; set; }
        public string StartDate { get; set; }
        public string StartTime { get; set; }

        public string EndDate { get; set; }
        public string EndTime { get; set; }
        public double RainfallDepth { get; set; }
        public double RDIIDepth { get; set; }

        public double Ratio { get; set; }
    }
}
