/*
 * Holds a surge model's settings and its per-asset inputs (operation changes, pipe wave speeds,
 * tanks, valves and leaks) as plain properties that Newtonsoft.Json can serialize. SurgeOption
 * stores the start time and duration as whole seconds in private properties and exposes them as
 * HH:MM:SS strings. SurgeModelInfo.EventTime wraps those two strings in a separate SurgeEventTime
 * copy that is read from, and written back to, Options. SurgeOperationChange carries the fields
 * for every kind of change, and GetObject copies the subset a chosen kind uses into a new
 * OperationPump, OperationValve or OperationDemand. Category, DisplayName, Description and
 * Browsable attributes control how a property grid labels, groups or hides each property.
 */
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Core.Water.Surge;
using CyneTra.Editor;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace CyneTra.Core.Water.Surge
{
    /// <summary>
    /// None of the list properties or Options has an initializer, so any of them may be null on a
    /// new or partly deserialized model, and readers such as EventTime and GetSurgeTankDictionary
    /// check for null first.
    /// </summary>
    public class SurgeModelInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public SurgeOption Options { get; set; }
        public List<SurgeOperationChange> OperationChanges { get; set; }
        public List<PipeWaveSpeed> PipeWaveSpeeds { get; set; }
        public List<SurgeTank> SurgeTanks { get; set; }
        public List<SurgeValve> SurgeValves { get; set; }
        public List<SurgeLeak> SurgeLeaks { get; set; }

        public WaveSpeed WaveSpeedCalculator { get; set; }

        /// <summary>The folder of the pump files written for the last export; empty when none were.</summary>
        public string PumpFileLocation { get; set; } = "";



        /// <summary>
        /// EventTime is derived from Options, so it is not serialized; Start and Duration are kept
        /// only through Options.
        /// </summary>
        [JsonIgnore]
        public SurgeEventTime EventTime 
        {
            get
            {
                // Options stays null until it is assigned, and EventTime reads as null until then.
                if (Options == null)
                    return null;
                else
                    return new SurgeEventTime(Options.Start, Options.Duration);
            }
            set
            {
                // Assigning null, or assigning while Options is null, is ignored without an error.
                if(Options != null && value!=null)
                {
                    // Options.Start parses the string into seconds, so a later read returns the
                    // reformatted HH:MM:SS text, not necessarily the exact string that was
                    // assigned.
                    Options.Start = value.Start;
                    Options.Duration = value.Duration;
                }

            }
        }

        /// <summary>
        /// Returns a new default curve with 8 points of (time, setting). The setting holds at 1
        /// until 10, drops to 0.1 by 11, stays there until 900, rises back to 1 by 1500 and then
        /// holds at 1 to 5000.
        /// </summary>
        public static Curve GetNewOperationChangeCurve()
        {
            Curve curve = new Curve();
            curve.Type = WaterCurveType.Operation;
            curve.ID = "Operation Change Curve";
            // Each row is a two-element array holding time first and setting second, and the rows
            // are in ascending time order.
            curve.Values = new float[8][];

            curve.Values[0] = new float[2];
            curve.Values[0][0] = 0;
            curve.Values[0][1] = 1;
            curve.Values[1] = new float[2];
            curve.Values[1][0] = 10;
            curve.Values[1][1] = 1;
            curve.Values[2] = new float[2];
            curve.Values[2][0] = 11;
            // The cast is required because the literal 0.1 is a double, and C# has no implicit
            // conversion from double to float.
            curve.Values[2][1] = (float)0.1;
            curve.Values[3] = new float[2];
            curve.Values[3][0] = 900;
            curve.Values[3][1] = (float)0.1;

            curve.Values[4] = new float[2];
            curve.Values[4][0] = 1500;
            curve.Values[4][1] = 1;
            curve.Values[5] = new float[2];
            curve.Values[5][0] = 1501;
            curve.Values[5][1] = 1;
            curve.Values[6] = new float[2];
            curve.Values[6][0] = 3000;
            curve.Values[6][1] = 1;
            curve.Values[7] = new float[2];
            curve.Values[7][0] = 5000;
            curve.Values[7][1] = 1;

            return curve;
        }


        /// <summary>
        /// SurgeTanks with a null or empty AssetID are skipped. With duplicate IDs the later entry
        /// wins.
        /// </summary>
        public Dictionary<string,SurgeTank> GetSurgeTankDictionary()
        {
            // An empty dictionary, never null, is returned when SurgeTanks is null or holds no
            // tank with an ID.
            Dictionary<string, SurgeTank> dict = new Dictionary<string, SurgeTank>();
            if(SurgeTanks!=null)
            {
                foreach (SurgeTank st in SurgeTanks)
                {
                    if (string.IsNullOrEmpty(st.AssetID))
                        continue;
                    // Assigning through the indexer instead of Add avoids the ArgumentException
                    // that Add throws on a repeated key, which is what lets the later duplicate
                    // replace the earlier one.
                    dict[st.AssetID] = st;
                }
            }
            return dict;
        }
    }


    public class SurgeOption
    {
        /// <summary>
        /// Seconds since midnight. Json.NET skips private properties by default, so this value is
        /// saved only through the public Start string. Only the Start setter and SetStartClockTime
        /// write it.
        /// </summary>
        [Browsable(false)]
        private int StartClockTime { get; set; } = 0;//12:00:00 AM

        [Category("Times")]
        [DisplayName("Start Time")]
        [Description("Surge simulation start time.")]
        [Browsable(false)]
        public virtual string Start
        {
            get
            {
                // The getter never reads the stored string back; it always formats the seconds
                // again.
                return GetTime(StartClockTime);
            }
            set
            {
                // Both time strings are parsed into seconds by ModelUtl.GetSeconds, and are
                // formatted back with GetTime.
                StartClockTime = ModelUtl.GetSeconds(value);
            }
        }
        [Category("Times")]
        [DisplayName("Total Duration")]
        [Description("Surge simulation duration.")]
        [Browsable(false)]
        public virtual string Duration
        {
            get
            {
                return GetTime(TotalDuration);
            }
            set
            {
                TotalDuration = ModelUtl.GetSeconds(value);
            }
        }
        /// <summary>
        /// Formats seconds as HH:MM:SS; for example 3725 gives "01:02:05". Hours are not wrapped at
        /// 24, so 90000 gives "25:00:00".
        /// </summary>
        private string GetTime(int nSeconds)
        {
            int hours = nSeconds / 3600;
            // The % and / operators have equal precedence and group left to right, so this is
            // (nSeconds % 3600) / 60. For 3725, 3725 % 3600 is 125, and 125 / 60 gives 2 minutes.
            int minutes = nSeconds % 3600 / 60;
            int seconds = nSeconds % 60;

            return string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds);
        }
        /// <summary>
        /// Stores a value in seconds directly and bypasses the string parsing done by the Start
        /// setter. The value is then visible through Start, GetStartTime and GetStartClockTime.
        /// </summary>
        public void SetStartClockTime(int nValue)
        {
            StartClockTime = nValue;
        }
        /// <summary>
        /// Exact midnight and exact noon return "12 am" and "12 pm". Other times return HH:MM:SS
        /// with hours counted from the last midnight or noon, so 46800 (13:00) gives "01:00:00 pm".
        /// Times before noon use hours 00 to 11, so 1800 gives "00:30:00 am".
        /// </summary>
        public string GetStartClockTime()
        {
            if(StartClockTime==0)
            {
                return "12 am";
            }
            else if(StartClockTime<3600*12)
            {
                // Here StartClockTime is between 1 and 43199, so GetTime gives hours 00 to 11 with
                // no change.
                return GetTime(StartClockTime)+" am";
            }
            else if(StartClockTime==3600*12)
            {
                return "12 pm";
            }
            else
            {
                // Noon, which is 43200 seconds, is subtracted before formatting. For example,
                // 45000 becomes 1800 and gives "00:30:00 pm".
                return GetTime(StartClockTime-3600*12)+" pm";
            }
        }
        /// <summary>
        /// Returns the raw seconds, unlike Start and GetStartClockTime, which return formatted
        /// text.
        /// </summary>
        public int GetStartTime()
        {
            return StartClockTime;
        }

        [Category("General")]
        [DisplayName("Global Pipe Wave Speed")]
        [Description("Global pipe wave speed (ft/s or m/s, default is 4000 ft/s or 1220 m/s).")]
        public double PipeWaveSpeed { get; set; } = 4000;
        [Category("General")]
        [DisplayName("Cavitation Head")]
        [Description("The value at which the fluid will cavitate (ft or m, default is -33.2 ft or -9.8 m).")]
        public double CavitationHead { get; set; } = -33.2;
        [Browsable(false)]
        [Category("General")]
        [DisplayName("Air Compressible")]
        [Description("Whether the air is compressible (default is true).")]
        public bool AirCompressible { get; set; } = true;
        [Category("General")]
        [DisplayName("Min. Pipe Length")]
        [Description("Min. pipe length tolerance for surge simulation (ft or m, default is 10 ft or 10 m).")]
        public double MinPipeLength { get; set; } = 50;
        [Category("General")]
        [DisplayName("Default Surge Valve Loss Coefficient")]
        [Description("Default loss coefficient of a surge valve (default is 1.0). This value will only be used if the head loss field is missing or 0 in the target valve.")]
        public double ValveLoss { get; set; } = 1;
        [Category("General")]
        [DisplayName("Curve Interpolation Method")]
        [Description("Interpolation method of a surge operation curve is linear or stepwise (default is linear).")]
        public SurgeCurveMethod CurveMethod { get; set; } = SurgeCurveMethod.Linear;
        [Category("General")]
        [DisplayName("Pump Curve Function")]
        [Description("Pump curve function is power or quadratic (default is power).")]
        public SurgePumpCurveFunctionType PumpCurveFunction { get; set; } = SurgePumpCurveFunctionType.Exponential;

        /// <summary>
        /// Seconds, like StartClockTime, and saved only through the public Duration string. The
        /// default of 90 reads back through Duration as "00:01:30".
        /// </summary>
        [Browsable(false)]
        private int TotalDuration { get; set; } = 90;
        [Category("Time Step")]
        [DisplayName("Surge Time Step")]
        [Description("Maximum surge simulation time step (in seconds - default is 0). If 0, the surge simulation time step is automatically computed by the program. A non-zero value will set the upper limit for the time step. A value of 0 is recommended.")]
        public double MaxTimeStep { get; set; } = 0;

        [Category("Intrusion")]
        [DisplayName("Intrusion Coefficient")]
        [Description("The intrusion coefficient links the pressure difference to the intrusion flow. The intrusion flow equation is: q = c*(pressure difference)^0.5. The intrusion coefficient, c, is unit dependent. Note: a value of zero means that no intrusion calculation will be carried out.")]
        public double Intrusion { get; set; } = 0;

    }
    /// <summary>
    /// Holds the two time strings exactly as given, with no parsing or checks. Parsing happens only
    /// when an instance is assigned to SurgeModelInfo.EventTime and the strings pass into
    /// SurgeOption.
    /// </summary>
    public class SurgeEventTime
    {
        [Category("Times")]
        [DisplayName("Start Time")]
        [Description("Surge simulation start time.")]
        public virtual string Start
        { get; set; }

        [Category("Times")]
        [DisplayName("Total Duration")]
        [Description("Surge simulation duration.")]
        public virtual string Duration
        { get; set; }

        public SurgeEventTime(string sStart, string sDuration)
        {
            Start = sStart;
            Duration = sDuration;
        }
    }
    /// <summary>
    /// Pairs a pipe's AssetID with a wave speed. The SurgeOption.PipeWaveSpeed property holds the
    /// model-wide value.
    /// </summary>
    public class PipeWaveSpeed
    {
        [DisplayName("Pipe ID")]
        public string AssetID { get; set; }
        public double Speed { get; set; }
    }
    /// <summary>
    /// Describes a pipe break. DelayTime is in seconds after the start of the surge analysis, so
    /// the default of 0 means the break occurs at the start.
    /// </summary>
    public class SurgeLeak
    {
        [DisplayName("Pipe ID")]
        public string AssetID { get; set; }
        [DisplayName("Pipe Break Size")]
        public double Size { get; set; } = 1;
        [DisplayName("Delay Time (Seconds)")]
        [Description("Time between the start of the surge analysis and the pipe break.")]
        public double DelayTime { get; set; } = 0;
    }
    /// <summary>
    /// One record type covers pump, valve and demand changes. Type records which kind the change
    /// is, and the fields for every kind stay in the record whichever kind is set. Most fields are
    /// hidden from a property grid here and are shown only through the objects built by GetObject.
    /// </summary>
    public class SurgeOperationChange
    {
        public bool Active { get; set; } = true;
        public SurgeOperationChangeType Type { get; set; }
        public string AssetID { get; set; }
        [DisplayName("Operation's Curve ID")]
        public string CurveID { get; set; }
        [DisplayName("Pump Bypass Installed")]
        [Browsable(false)]
        public bool BypassInstalled { get; set; } = false;
        [Browsable(false)]
        public double BypassDiameter { get; set; } = 6;
        [Browsable(false)]
        public double BypassLossCoeff { get; set; } = 0.5;
        [DisplayName("Pump CV Installed")]
        [Browsable(false)]
        public bool CVInstalled { get; set; } = true;
        [DisplayName("Pump CV Reopen")]
        [Browsable(false)]
        public bool ReopenCV { get; set; } = false;
        [DisplayName("Pump CV Diameter")]
        [Browsable(false)]
        public double CVDiameter { get; set; } = 6;
        [DisplayName("Pump CV Loss Coeff")]
        [Browsable(false)]
        public double CVCoeff { get; set; } = 0.1;
        [DisplayName("Pump CV Open/Close Time")]
        [Browsable(false)]
        public double CVTime { get; set; } = 1;
        [Browsable(false)]
        public ValveOperationType ValveType { get; set; } = ValveOperationType.Gate;
        [Browsable(false)]
        public ValveChangeType ValveChangeType { get; set; } = ValveChangeType.Stem;
        [Browsable(false)]
        public string PCVCurve { get; set; }
        [Browsable(false)]
        public string CVOpenCurve { get; set; }
        [Browsable(false)]
        public string CVCloseCurve { get; set; }
        [Browsable(false)]
        public bool UsePumpFile { get; set; } = false;
        [Browsable(false)]
        public string PumpFile { get; set; }
        [Browsable(false)]
        public bool Ratchet { get; set; } = false;
        [Browsable(false)]
        public double Efficiency { get; set; } = 80;
        [Browsable(false)]
        public double RatedHead { get; set; } = 250;
        [Browsable(false)]
        public double RatedFlow { get; set; } = 2000;
        [Browsable(false)]
        public double RatedSpeed { get; set; } = 1200;
        [Browsable(false)]
        public double Inertia { get; set; } = 87.06;


        /// <summary>
        /// The result type depends on nType rather than on this change's own Type property. Any
        /// value other than Pump or Valve produces a demand change, which carries only AssetID and
        /// CurveID.
        /// </summary>
        public object GetObject(SurgeOperationChangeType nType)
        {
            if (nType == SurgeOperationChangeType.Pump)
            {
                // Each field is copied by value into the new object, so later edits to the
                // returned OperationPump do not flow back into this change.
                OperationPump op = new OperationPump();
                op.AssetID = AssetID;
                op.CurveID = CurveID;
                op.BypassInstalled = BypassInstalled;
                op.BypassDiameter = BypassDiameter;
                op.BypassLossCoeff = BypassLossCoeff;
                op.CVInstalled = CVInstalled;
                op.ReopenCV = ReopenCV;
                op.CVDiameter = CVDiameter;
                op.CVCoeff = CVCoeff;
                op.CVTime = CVTime;
                op.CVOpenCurve = CVOpenCurve;
                op.CVCloseCurve = CVCloseCurve;
                op.UsePumpFile = UsePumpFile;
                op.PumpFile = PumpFile;
                op.Ratchet = Ratchet;
                op.Efficiency = Efficiency;
                op.RatedHead = RatedHead;
                op.RatedFlow = RatedFlow;
                op.RatedSpeed = RatedSpeed;
                op.Inertia = Inertia;
                return op;
            }
            else if (nType == SurgeOperationChangeType.Valve)
            {
                OperationValve valve = new OperationValve();
                valve.AssetID = AssetID;
                valve.CurveID = CurveID;
                valve.ValveType = ValveType;
                valve.ValveChangeType = ValveChangeType;
                valve.PCVCurve = PCVCurve;
                // The valve gets the check valve settings too, but not the bypass fields, because
                // only pumps have a bypass.
                valve.CVInstalled = CVInstalled;
                valve.ReopenCV = ReopenCV;
                valve.CVDiameter = CVDiameter;
                valve.CVCoeff = CVCoeff;
                valve.CVTime = CVTime;
                return valve;
            }
            else
            {
                // A demand change copies only the two IDs. The pump and valve fields of this
                // change are left as they are and are not cleared.
                OperationDemand jn = new OperationDemand();
                jn.AssetID = AssetID;
                jn.CurveID = CurveID;
                return jn;
            }
        }
    }
    /// <summary>
    /// The valve-specific view produced by GetObject. Its properties are separate copies, so edits
    /// made to it must be copied back into the SurgeOperationChange for them to take effect.
    /// </summary>
    public class OperationValve
    {
        [Browsable(false)]
        [DisplayName("Valve ID")]
        [Category("ID")]
        public string AssetID { get; set; }
        [Category("General")]
        [DisplayName("Operation's Curve ID")]
        [TypeConverter(typeof(BaseStringConverter))]
        public string CurveID { get; set; }
        [Category("General")]
        [DisplayName("Valve Type")]
        [Description("Choose a valve type. PCV is used for user-defined Cv% versus stem position.")]
        public ValveOperationType ValveType { get; set; } = ValveOperationType.Gate;
        [Category("General")]
        [DisplayName("Valve Change Type")]
        [Description("Choose between mechanical stem travel and hydraulic opening (flow capacity).")]
        public ValveChangeType ValveChangeType { get; set; } = ValveChangeType.Stem;
        [Category("General")]
        [DisplayName("PCV Curve ID")]
        [Description("The valve characteristic curve specifying the relationship between Cv percent and stem position percent.")]
        [TypeConverter(typeof(BaseStringConverter))]
        public string PCVCurve { get; set; }
        /// <summary>
        /// The default here is false, while SurgeOperationChange defaults to true. Through
        /// GetObject the source value always overwrites this default, so it matters only for
        /// instances created directly.
        /// </summary>
        [Category("Check Valve")]
        [DisplayName("CV Installed")]
        public bool CVInstalled { get; set; } = false;
        [Category("Check Valve")]
        [DisplayName("CV Reopen")]
        public bool ReopenCV { get; set; } = false;
        [Category("Check Valve")]
        [DisplayName("CV Diameter (in or mm)")]
        public double CVDiameter { get; set; } = 6;
        [Category("Check Valve")]
        [DisplayName("CV Loss Coefficient")]
        public double CVCoeff { get; set; } = 0.1;
        [Category("Check Valve")]
        [DisplayName("CV Open/Close Time (sec)")]
        public double CVTime { get; set; } = 1;

    }
    /// <summary>
    /// The demand-specific view produced by GetObject. It has only the junction ID, which is hidden
    /// from a property grid, and the curve ID.
    /// </summary>
    public class OperationDemand
    {
        [Browsable(false)]
        [DisplayName("Junction ID")]
        public string AssetID { get; set; }
        [DisplayName("Operation's Curve ID")]
        [TypeConverter(typeof(BaseStringConverter))]
        public string CurveID { get; set; }
    }
}
