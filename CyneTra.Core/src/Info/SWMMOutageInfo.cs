/*
 * Describes an outage of one SWMM conduit and turns it into control rule text. The rules close the
 * pipe at the outage start and, when a positive duration is given, reopen it at start plus
 * duration.
 */
using CyneTra.Core.Utl;
using System;

namespace CyneTra.Core.Info
{
    public class SWMMOutageInfo
    {
        public string TargetPipe { get; set; } = "";
        public string OutageTime { get; set; } = "00:00";
        public double Duration { get; set; } = 12;

        public SWMMOutageInfo()
        {

        }


        /// <summary>
        /// Returns "" when no pipe is named. If GetHours gives 2 and Duration is 12, rule 1 closes
        /// the conduit while the time is at least 2 and less than 14, and rule 2 opens it once the
        /// time reaches 14.
        /// </summary>
        public string GetControlStatement()
        {
            string sControl = "";
            if (string.IsNullOrEmpty(TargetPipe))
                return sControl;

            double dStartTime = CyneTra.Core.Utl.ModelUtl.GetHours(OutageTime);
            double dEndTime = dStartTime;
            // A zero or negative Duration leaves the end equal to the start, and the checks below
            // then omit the upper bound and the reopening rule, so the pipe stays closed from the
            // start on.
            if(Duration>0)
                dEndTime = dStartTime + Duration;

            sControl = "RULE OUTAGE_RULE1" + Environment.NewLine;
            // Times are written with the invariant culture, so the rule text always uses a point.
            sControl += "IF SIMULATION TIME >= " + dStartTime.ToString(System.Globalization.CultureInfo.InvariantCulture) + Environment.NewLine;
            if (Duration>0)
            {
                sControl += "AND SIMULATION TIME < " + dEndTime.ToString(System.Globalization.CultureInfo.InvariantCulture) + Environment.NewLine;
            }
            sControl += "THEN CONDUIT " + TargetPipe + " STATUS = CLOSED" + Environment.NewLine;
            if (Duration>0)
            { 

                sControl += "RULE OUTAGE_RULE2" + Environment.NewLine;
                sControl += "IF SIMULATION TIME >= " + dEndTime.ToString(System.Globalization.CultureInfo.InvariantCulture) + Environment.NewLine;
                sControl += "THEN CONDUIT " + TargetPipe + " STATUS = OPEN" + Environment.NewLine;
            }

            return sControl;
        }

    }
}
