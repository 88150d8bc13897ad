/*
 * Holds the simulation date settings edited in a property grid: analysis start, report start and
 * analysis end, each split into a DateTime day and a separate time string, plus the
 * street-sweeping window as month/day strings and the antecedent dry days. The three days default
 * to the current date at construction, so a new instance spans 00:00:00 to 06:00:00 of that day.
 */
using System;
using System.ComponentModel;

namespace CyneTra.Core.SWMM
{
    public class OptionDates
    {
        #region start analysis datetime
        [Category("1: Analysis Start")]
        [DisplayName("Starting Analysis Date ")]
        public DateTime StartDay { get; set; } = DateTime.Now.Date;

        [Category("1: Analysis Start")]
        [DisplayName("Starting Analysis Time")]
        public string StartTime { get; set; } = "00:00:00";
        #endregion

        #region start report datetime
        [Category("2: Report Start")]
        [DisplayName("Report Analysis Date")]
        public DateTime ReportStartDay { get; set; } = DateTime.Now.Date;

        [Category("2: Report Start")]
        [DisplayName("Report Analysis Time")]
        public string ReportStartTime { get; set; } = "00:00:00";
        #endregion

        #region end report datetime
        [Category("3: Analysis End")]
        [DisplayName("End Analysis Date")]
        public DateTime EndDay { get; set; } = DateTime.Now.Date;

        [Category("3: Analysis End")]
        [DisplayName("End Analysis Time")]
        public string EndTime { get; set; } = "06:00:00";
        #endregion

        #region Time Options
        [Category("4: Street Sweeping")]
        [DisplayName("Sart Sweeping Date")]
        public string SweepingStart { get; set; } = "01/01";

        [Category("4: Street Sweeping")]
        [DisplayName("End Sweeping Date")]
        public string SweepingEnd { get; set; } = "12/31";
        #endregion

        #region Other Options
        [Category("5: Dry Weather")]
        [DisplayName("Antecedent Dry Days")]
        public double DryDays { get; set; } = 0;
        #endregion
    }
}
