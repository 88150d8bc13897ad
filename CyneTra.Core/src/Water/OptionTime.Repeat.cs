/*
 * Holds a simulation's time options as whole seconds in private integer properties, reached in
 * code through the Get/Set methods and shown to a property grid as clock-style text through the
 * string properties under the "Times" category. Each string property formats its seconds with
 * GetTime on read and stores what the GetSeconds string extension returns on write, so both views
 * always share the same underlying value. The constructor fills in defaults, and GetStartClockTime
 * turns the start time of day into a 12-hour clock reading.
 */
using CyneTra.Core.Utl;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CyneTra.Core.Water
{
	public class OptionTime
	{
		[Key, DatabaseGenerated(DatabaseGeneratedOption.Identity), Browsable(false)]
		public virtual Guid UID { get; set; }

		[StringLength(64), Browsable(false)]
		public string ID { get; set; }

		/// <summary>
		/// Seconds in the whole run. It is private, so code reads and writes it through the methods
		/// below and users edit it through the Duration text property.
		/// </summary>
		[Browsable(false)]
		int TotalDuration { get; set; }
		public void SetTotalDuration(int nValue) { TotalDuration = nValue; }

		public int GetTotalDuration() { return TotalDuration; }

		[Browsable(false)]
		int HydraulicTimeStep { get; set; }
		public void SetHydraulicTimeStep(int nValue) { HydraulicTimeStep = nValue; }

		public int GetHydraulicTimeStep() { return HydraulicTimeStep; }

		[Browsable(false)]
		int QualTimeStep { get; set; }
		public void SetQualTimeStep(int nValue) { QualTimeStep = nValue; }

		[Browsable(false)]
		int RuleTimeStep { get; set; }
		public void SetRuleTimeStep(int nValue) { RuleTimeStep = nValue; }

		[Browsable(false)]
		int PatternTimeStep { get; set; }
		public void SetPatternTimeStep(int nValue) { PatternTimeStep = nValue; }

		public int GetPatternTimeStep() { return PatternTimeStep; }

		[Browsable(false)]
		int PatternStartTime { get; set; }
		public void SetPatternStartTime(int nValue) { PatternStartTime = nValue; }

		[Browsable(false)]
		int ReportTimeStep { get; set; }
		public void SetReportTimeStep(int nValue) { ReportTimeStep = nValue; }

		public int GetReportTimeStep() { return ReportTimeStep; }

		[Browsable(false)]
		int ReportStartTime { get; set; }
		public int GetReportStartTime() { return ReportStartTime; }
		public void SetReportStartTime(int nValue) { ReportStartTime = nValue; }

		[Browsable(false)]
		int StartClockTime { get; set; }
		public void SetStartClockTime(int nValue) { StartClockTime = nValue; }

		/// <summary>
		/// Returns a 12-hour reading of the start time of day. Exactly 0 and exactly 43200 (noon)
		/// are special-cased; later afternoon times subtract 43200 before formatting, so 50400
		/// gives "02:00 pm" and 30600 gives "08:30 am".
		/// </summary>
		public string GetStartClockTime()
		{
			if (StartClockTime == 0)
				return "12 am";
			else if (StartClockTime < 43200)
				return GetTime(StartClockTime) + " am";
			else if (StartClockTime == 43200)
				return "12 pm";
			else
				return GetTime(StartClockTime - 43200) + " pm";
		}

		/// <summary>
		/// Hidden from the grid despite its category, so it is only set in code; the constructor
		/// starts it at None.
		/// </summary>
		[Category("Times"), DisplayName("Statistic"), Browsable(false)]
		public virtual StatisticType StatisticType { get; set; }

		[Category("Times"), DisplayName("Total Duration")
			, Description("Total simulation duration. Enter 0 to run a single-period steady-state analysis.")]
		public virtual string Duration 
		{ 
			get { return GetTime(TotalDuration); }
			// Whatever GetSeconds returns for the text is stored as-is; the other text properties
			// below follow the same pattern.
			set { TotalDuration = value.GetSeconds(); } 
		}


		[Category("Times"), DisplayName("Hydraulic Time Step")
			, Description("Determines how often a new hydraulic state of the network is computed. If greater than either the pattern or report time step it will be automatically reduced. The default is 1 hour.")]
		public virtual string HydraulicStep 
		{ 
			get { return GetTime(HydraulicTimeStep); }
			set { HydraulicTimeStep = value.GetSeconds(); } 
		}


		[Category("Times"), DisplayName("Quality Time Step")
			, Description("The time step used to track changes in water quality throughout the network.")]
		public virtual string QualStep 
		{ 
			get { return GetTime(QualTimeStep); }
			set { QualTimeStep = value.GetSeconds(); } 
		}


		[Category("Times"), DisplayName("Pattern Time Step")
			, Description("The interval between time periods in all time patterns. The default is 1 hour.")]
		public virtual string PatternStep 
		{ 
			get { return GetTime(PatternTimeStep); }
			set { PatternTimeStep = value.GetSeconds(); } 
		}


		[Category("Times"), DisplayName("Pattern Start Time")
			, Description("The time offset at which all patterns will start. For example, a value of 6 hours would start the simulation with each pattern in the time period that corresponds to hour 6. The default is 0.")]
		public virtual string PatternStart 
		{ 
			get { return GetTime(PatternStartTime); }
			set { PatternStartTime = value.GetSeconds(); } 
		}


		[Category("Times"), DisplayName("Report Time Step")
			, Description("Sets the time interval between which output results are reported. The default is 1 hour.")]
		public virtual string ReportStep 
		{ 
			get { return GetTime(ReportTimeStep); }
			set { ReportTimeStep = value.GetSeconds(); } 
		}


		[Category("Times"), DisplayName("Report Start Time")
			, Description("The length of time into the simulation at which output results begin to be reported. The default is 0.")]
		public virtual string ReportStart 
		{ 
			get { return GetTime(ReportStartTime); }
			set { ReportStartTime = value.GetSeconds(); } 
		}


		[Category("Times"), DisplayName("Simulation Start Time")
			, Description("The time of day at which the simulation begins.")]
		public virtual string SimStart 
		{  
			get { return GetTime(StartClockTime); }
			set { StartClockTime = value.GetSeconds(); } 
		}


		/// <summary>
		/// Splits seconds into hours, minutes and seconds without wrapping at a day, so 90000 gives
		/// "25:00". Seconds appear only when nonzero: 3725 gives "01:02:05" and 5400 gives "01:30".
		/// </summary>
		private string GetTime(int nSeconds)
		{
			int h = nSeconds / 3600;
			int m = (nSeconds % 3600) / 60;
			int s = nSeconds % 60;
			if (s > 0)
				return string.Format("{0:D2}:{1:D2}:{2:D2}", h, m, s);
			else
				return string.Format("{0:D2}:{1:D2}", h, m);
		}

		public OptionTime()
		{
            UID = Guid.NewGuid();

			// Defaults are a 24-hour run (86400 s), hourly hydraulic, pattern and report steps, a
			// 5-minute quality step, and pattern, report and clock starts at zero.
			TotalDuration = 3600 * 24;
			HydraulicTimeStep = 3600;
			QualTimeStep = 300;
			PatternTimeStep = 3600;
			PatternStartTime = 0;
			ReportTimeStep = 3600;
			ReportStartTime = 0;
			StartClockTime = 0;
            StatisticType = StatisticType.None;
        }
	}
}
