/*
 * Holds measured calibration series for one asset. Each point keeps its date and time as separate
 * strings next to the measured value, and the read-only WWF, DWF and Model columns stay null until
 * filled. GetDateTime rebuilds a DateTime from the two strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CyneTra.Core.Calibration
{
    public class CalibrationData
    {
        public string AssetId { get; set; }
        public List<CalibrationDataPoint> DataPoints { get; set; }
        public double SewershedArea { get; set; }
    }

    public class CalibrationDataPoint
    {
        [ReadOnly(true)]
        public int No { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        [DisplayName("Measurement")]
        public double Value { get; set; }
        [ReadOnly(true)]
        public double? WWF { get; set; }
        [ReadOnly(true)]
        public double? DWF { get; set; }
        [ReadOnly(true)]
        public double? Model { get; set; }

        /// <summary>
        /// Date and Time are joined with one space only when Date is non-empty, so a Time that
        /// already carries the date is passed through alone.
        /// </summary>
        public DateTime GetDateTime()
        {
            string sDateTime = this.Time;
            if (string.IsNullOrEmpty(this.Date) == false) sDateTime = this.Date + " " + this.Time;
            return CyneTra.Core.Utl.StringHandling.ToDateTime(sDateTime);
        }
    }
}
