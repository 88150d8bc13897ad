/*
 * Holds the time settings of a water network simulation: total duration, hydraulic, quality, rule
 * and report steps, the pattern and report start offsets, and the time of day the run starts. Each
 * value is stored as a whole number of seconds in a private int property. Code reaches these
 * values through Set/Get methods, and a property grid reaches them through public string
 * properties. On read, those strings are formatted by GetTime; on write, the text goes to
 * ModelUtl.GetSeconds. The constructor fills in defaults and gives UID a new Guid.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CyneTra.Core.Water
{
    public class OptionTime
    {
        /// <summary>
        /// Primary key; the constructor assigns a fresh Guid even though the attribute marks it as
        /// database-generated.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Browsable(false)]
        public virtual Guid UID { get; set; }

        [StringLength(64)]
        [Browsable(false)]
        public string ID { get; set; }

        /// <summary>
        /// Seconds, kept private so Json.NET skips it by default; the public Duration string is the
        /// serialized and editable form.
        /// </summary>
        [Browsable(false)]
        int TotalDuration { get; set; }
        public void SetTotalDuration(int nValue)
        {
            this.TotalDuration = nValue;
        }
        public int GetTotalDuration()
        {
            return this.TotalDuration;
        }

        [Browsable(false)]
        int HydraulicTimeStep { get; set; }
        public void SetHydraulicTimeStep(int nValue)
        {
            this.HydraulicTimeStep = nValue;
        }
        public int GetHydraulicTimeStep()
        {
            return this.HydraulicTimeStep;
        }

        /// <summary>
        /// No Get method exists for this value, so outside code reads it only as formatted text
        /// through QualStep.
        /// </summary>
        [Browsable(false)]
        int QualTimeStep { get; set; }
        public void SetQualTimeStep(int nValue)
        {
            this.QualTimeStep = nValue;
        }

        [Browsable(false)]
        int RuleTimeStep { get; set; }
        public void SetRuleTimeStep(int nValue)
        {
            this.RuleTimeStep = nValue;
        }
        public int GetRuleTimeStep()
        {
            return this.RuleTimeStep;
        }

        [Browsable(false)]
        int PatternTimeStep { get; set; }
        public void SetPatternTimeStep(int nValue)
        {
            this.PatternTimeStep = nValue;
        }
        public int GetPatternTimeStep()
        {
            return this.PatternTimeStep;
        }

        /// <summary>
        /// Like QualTimeStep, this is read from outside only through the PatternStart string.
        /// </summary>
        [Browsable(false)]
        int PatternStartTime { get; set; }
        public void SetPatternStartTime(int nValue)
        {
            this.PatternStartTime = nValue;
        }

        [Browsable(false)]
        int ReportTimeStep { get; set; }
        public void SetReportTimeStep(int nValue)
        {
            this.ReportTimeStep = nValue;
        }
        public int GetReportTimeStep()
        {
            return this.ReportTimeStep;
        }

        [Browsable(false)]
        int ReportStartTime { get; set; }
        public int GetReportStartTime()
        {
            return this.ReportStartTime;
        }
        public void SetReportStartTime(int nValue)
        {
            this.ReportStartTime = nValue;
        }

        /// <summary>
        /// Seconds after midnight; 0 means midnight.
        /// </summary>
        [Browsable(false)]
        int StartClockTime { get; set; }
        public void SetStartClockTime(int nValue)
        {
            this.StartClockTime = nValue;
        }
        /// <summary>
        /// Converts to a 12-hour label by subtracting noon (43200 s) for afternoon values. For
        /// example, 9000 becomes "02:30 am", 50400 becomes 7200 and then "02:00 pm", and exactly 0
        /// or 43200 return the fixed "12 am"/"12 pm".
        /// </summary>
        public string GetStartClockTime()
        {
            if (this.StartClockTime == 0)
            {
                return "12 am";
            }
            else if (this.StartClockTime < 43200)
            {
                return GetTime(this.StartClockTime) + " am";
            }
            else if (this.StartClockTime == 43200)
            {
                return "12 pm";
            }
            else
            {
                return GetTime(this.StartClockTime - 43200) + " pm";
            }
        }

        /// <summary>
        /// Hidden from the grid and defaults to None; nothing else in this class reads it.
        /// </summary>
        [Category("Times")]
        [DisplayName("Statistic")]
        [Browsable(false)]
        public virtual StatisticType StatisticType { get; set; } = StatisticType.None;

        /// <summary>
        /// Getter example: the default 86400 s reads as "24:00", because GetTime does not wrap
        /// hours at a day.
        /// </summary>
        [Category("Times")]
        [DisplayName("Total Duration")]
        [Description("Total simulation duration. Enter 0 to run a single-period steady-state analysis.")]
        public virtual string Duration
        {
            get { return GetTime(this.TotalDuration); }
            set
            {
                this.TotalDuration = CyneTra.Core.Utl.ModelUtl.GetSeconds(value);
            }
        }

        /// <summary>
        /// The setter stores whatever GetSeconds returns; no reduction against the pattern or
        /// report step happens here.
        /// </summary>
        [Category("Times")]
        [DisplayName("Hydraulic Time Step")]
        [Description("Determines how often a new hydraulic state of the network is computed. If greater than either the pattern or report time step it will be automatically reduced. The default is 1 hour.")]
        public virtual string HydraulicStep
        {
            get { return GetTime(this.HydraulicTimeStep); }
            set
            {
                this.HydraulicTimeStep = CyneTra.Core.Utl.ModelUtl.GetSeconds(value);
            }
        }

        [Category("Times")]
        [DisplayName("Quality Time Step")]
        [Description("The time step used to track changes in water quality throughout the network.")]
        public virtual string QualStep
        {
            get { return GetTime(this.QualTimeStep); }
            set
            {
                this.QualTimeStep = CyneTra.Core.Utl.ModelUtl.GetSeconds(value);
            }
        }

        [Category("Times")]
        [DisplayName("Rule Time Step")]
        [Description("The time interval used to evaluate rule-based controls.")]
        public virtual string RuleStep
        {
            get { return GetTime(this.RuleTimeStep); }
            set
            {
                this.RuleTimeStep = CyneTra.Core.Utl.ModelUtl.GetSeconds(value);
            }
        }

        [Category("Times")]
        [DisplayName("Pattern Time Step")]
        [Description("The interval between time periods in all time patterns. The default is 1 hour.")]
        public virtual string PatternStep
        {
            get { return GetTime(this.PatternTimeStep); }
            set
            {
                this.PatternTimeStep = CyneTra.Core.Utl.ModelUtl.GetSeconds(value);
            }
        }

        [Category("Times")]
        [DisplayName("Pattern Start Time")]
        [Description("The time offset at which all patterns will start. For example, a value of 6 hours would start the simulation with each pattern in the time period that corresponds to hour 6. The default is 0.")]
        public virtual string PatternStart
        {
            get { return GetTime(this.PatternStartTime); }
            set
            {
                this.PatternStartTime = CyneTra.Core.Utl.ModelUtl.GetSeconds(value);
            }
        }

        [Category("Times")]
        [DisplayName("Report Time Step")]
        [Description("Sets the time interval between which output results are reported. The default is 1 hour.")]
        public virtual string ReportStep
        {
            get { return GetTime(this.ReportTimeStep); }
            set
            {
                this.ReportTimeStep = CyneTra.Core.Utl.ModelUtl.GetSeconds(value);
            }
        }

        [Category("Times")]
        [DisplayName("Report Start Time")]
        [Description("The length of time into the simulation at which output results begin to be reported. The default is 0.")]
        public virtual string ReportStart
        {
            get { return GetTime(this.ReportStartTime); }
            set
            {
                this.ReportStartTime = CyneTra.Core.Utl.ModelUtl.GetSeconds(value);
            }
        }

        [Category("Times")]
        [DisplayName("Simulation Start Time")]
        [Description("The time of day at which the simulation begins.")]
        public virtual string SimStart
        {
            // Reads as elapsed hh:mm, such as "06:00", unlike the am/pm text from
            // GetStartClockTime.
            get { return GetTime(this.StartClockTime); }
            set
            {
                this.StartClockTime = CyneTra.Core.Utl.ModelUtl.GetSeconds(value);
            }
        }
        /// <summary>
        /// Splits seconds into hours, minutes and seconds with integer division and remainder. For
        /// example, 3725 gives 1, 2 and 5, so the result is "01:02:05", while 5400 gives "01:30".
        /// Hours are not limited to two digits, so long durations print as "120:00".
        /// </summary>
        private string GetTime(int nSeconds)
        {
            int nHour = nSeconds / 3600;
            int nMinute = (nSeconds % 3600) / 60;
            int nSecond = nSeconds % 60;
            // The seconds field is shown only when it is non-zero, so whole minutes print as
            // hh:mm.
            if (nSecond > 0) return string.Format("{0:D2}:{1:D2}:{2:D2}", nHour, nMinute, nSecond);
            else return string.Format("{0:D2}:{1:D2}", nHour, nMinute);
        }

        /// <summary>
        /// Defaults in seconds: duration 1 day, hydraulic step 1 h, quality step 5 min, rule step 6
        /// min, pattern and report steps 1 h, and all start offsets 0.
        /// </summary>
        public OptionTime()
        {
            this.UID = Guid.NewGuid();
            this.TotalDuration = 1 * 24 * 3600;
            this.HydraulicTimeStep = 1 * 3600;
            this.QualTimeStep = 5 * 60;
            this.RuleTimeStep = 6 * 60;
            this.PatternTimeStep = 1 * 60 * 60;
            this.PatternStartTime = 0;
            this.ReportTimeStep = 1 * 60 * 60;
            this.ReportStartTime = 0;
            this.StartClockTime = 0;
        }
    }
}
