/*
 * Holds one water-network pipe as a record that a property grid, JSON and an entity store read.
 * Input properties such as end nodes, vertices, size, roughness, losses, status and reaction
 * coefficients are plain stored values. Result properties turn simulation data into display
 * strings: per-time-step dictionaries in Output (chosen by TimeStep), a fixed-index Summary array,
 * TraceOutput, MSX dictionaries, surge and earthquake numbers, and resilience metrics. The getters
 * label these using FlowUnit, PUnit, UnitInfos and DisplayUnit, which the Set methods fill in
 * before display. Missing or out-of-range results mostly come back as null, "", 0 or "Open" rather
 * than as exceptions. The clear and blank methods reset groups of results, and ReverseDirection
 * swaps the ends and the vertex order.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using System.Drawing.Design;
using CyneTra.Editor;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Common;
using System.ComponentModel.Design;
using CyneTra.Editor.Water;

namespace CyneTra.Core.Water
{
    /// <summary>
    /// A link that transports water from one node to another.
    /// </summary>
    public class Pipe:ILink
    {
        /// <summary>
        /// Defines the element's property information class.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public ElementInfo ElmInfo { get; set; }

        /// <summary>
        /// A unique id generated for each project database item.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Browsable(false)]
        [JsonIgnore]
        public virtual Guid UID { get; set; }

        /// <summary>
        /// A unique identifier assigned by the user which also maps the item to its corresponding object in a GIS database.
        /// </summary>
        [StringLength(64)]
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Pipe ID")]
        public string AssetId { get; set; }

        /// <summary>
        /// An optional description of the item.
        /// </summary>
        [Category("(ID)")]
        public string Description { get; set; }

        /// <summary>
        /// A network index number for that type of link/node.
        /// </summary>
        [Browsable(false)]
        public int NetworkIndex { get; set; }

        /// <summary>
        /// The node the link starts from.
        /// </summary>
        [Required]
        [Category("1: Geometry")]
        [ReadOnly(true)]
        [DisplayName("From")]
        [Description("Start node of the pipe.")]
        [Editor(typeof(UpstreamPicker), typeof(UITypeEditor))]
        public virtual string FromNodeId { get; set; }

        /// <summary>
        /// The node the link ends at.
        /// </summary>
        [Required]
        [Category("1: Geometry")]
        [ReadOnly(true)]
        [DisplayName("To")]
        [Description("End node of the pipe.")]
        [Editor(typeof(DownstreamPicker), typeof(UITypeEditor))]
        public virtual string ToNodeId { get; set; }

        /// <summary>
        /// A list of simulation result values for each time step. Each item includes Flow, Velocity, Headloss, UHLoss, Quality, Pressure, Status (optional).
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public List<Dictionary<string, float>> Output { get; set; }

        /// <summary>
        /// Analysis result of the EPS. Including minimum/maximum/average flows; minimum/maximum/average velocities;
        /// minimum/maximum/average unit headlosses; minimum/maximum/average pressures; minimum/maximum/average qualities;
        /// number of flow direction changes during EPS; net metered volume.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public double[] Summary { get; set; }

        #region Basic Data
        /// <summary>
        /// An array of X, Y, and Z coordinates for each of the pipe’s vertex points (optional).
        /// </summary>
        [Browsable(false)]
        [Category("2: Hydraulic")]
        public virtual List<Vertix> Points { get; set; }

        /// <summary>
        /// length of pipe.
        /// </summary>
        [Category("2: Hydraulic")]
        [Description("Pipe length (ft or m). This is a required property.")]
        public virtual float Length { get; set; }

        /// <summary>
        /// pipe diameter.
        /// </summary>
        [Category("2: Hydraulic")]
        [Description("Pipe diameter (in or mm). This is a required property.")]
        public virtual float Diameter { get; set; }

        /// <summary>
        /// pipe roughness coefficient.
        /// </summary>
        [Category("2: Hydraulic")]
        [Description("Roughness coefficient for determining headloss. It is unitless for Hazen-Williams or Chezy-Manning roughness " +
            "and has units of millimeter (mm) for Darcy-Weisbach roughness. This is a required property.")]
        public virtual float Roughness { get; set; }

        /// <summary>
        /// 	Unitless minor loss coefficient associated with bends, fittings, etc.
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Minor Loss")]
        [Description("Unitless minor loss coefficient associated with bends, fittings, etc.")]
        public virtual float MinorLoss { get; set; }

        /// <summary>
        /// pipe check valve status.
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Check Valve")]
        [Description("If set to true, flow in the pipe is restricted to the direction from the Start node to the End node.")]
        public virtual bool CheckValve { get; set; }

        /// <summary>
        /// 	Pipe’s status at the start of the simulation.
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("Init. Status")]
        [Description("Pipe’s status at the start of the simulation.")]
        public virtual LinkStatus InitialStatus { get; set; }

        /// <summary>
        /// 	If set to true, the program will compute the Net Metered Volume as a summary output.
        /// </summary>
        [Category("2: Hydraulic")]
        [DisplayName("In-Line Meter")]
        [Description("If set to true, the program will compute the Net Metered Volume as a summary output.")]
        public virtual bool Meter { get; set; }

        // Water Quality
        /// <summary>
        /// The bulk reaction coefficient for the link. Time units are 1/days. Use a positive value for growth and a negative value for decay.
        /// </summary>
        [Category("3: Water Quality")]
        [DisplayName("Bulk Coeff.")]
        [Description("The bulk reaction coefficient for the pipe. Time units are 1/days. Use a positive value for growth and a negative value for decay.")]
        public virtual float? BulkCoeff { get; set; }

        /// <summary>
        /// The wall reaction coefficient for the link. Time units are 1/days. Use a positive value for growth and a negative value for decay.
        /// </summary>
        [Category("3: Water Quality")]
        [DisplayName("Wall Coeff.")]
        [Description("The wall reaction coefficient for the pipe. Time units are 1/days. Use a positive value for growth and a negative value for decay.")]
        public virtual float? WallCoeff { get; set; }
        #endregion

        #region Setting, NOT DB properties
        /// <summary>
        /// Enum for unit system (CFS 0|GPM 1|MGD 2|IMGD 3|AFD 4|LPS 5|LPM 6|MLD 7|CMH 8|CMD 9)
        /// </summary>
        [Browsable(false)]
        public FlowUnit FlowUnit { get; set; }

        /// <summary>
        /// percentage of low presure allowance.
        /// </summary>
        [Browsable(false)]
        public double PerLowPresNode { get; set; }

        /// <summary>
        /// Stores the raw low-pressure node percentage that PercentLowPressureNode rounds and
        /// formats. ClearResilienceResults puts it back to 0.
        /// </summary>
        public void SetPercentageLowPressureNode(double rValue)
        {
            PerLowPresNode = rValue;
        }

        /// <summary>
        /// percentage of high velocity allowance.
        /// </summary>
        [Browsable(false)]
        public double PerHighVelPipe { get; set; }

        /// <summary>
        /// Stores the raw high-velocity pipe percentage that PercentHighVelocityPipe rounds and
        /// formats. ClearResilienceResults resets it to 0.
        /// </summary>
        public void SetPercentageHighVelocityPipe(double rValue)
        {
            PerHighVelPipe = rValue;
        }

        /// <summary>
        /// percentage of high headloss allowance.
        /// </summary>
        [Browsable(false)]
        public double PerHighLossPipe { get; set; }

        /// <summary>
        /// Stores the raw high-headloss pipe percentage that PercentHighHeadlossPipe rounds and
        /// formats. ClearResilienceResults resets it to 0.
        /// </summary>
        public void SetPercentageHighHeadlossPipe(double rValue)
        {
            PerHighLossPipe = rValue;
        }
        #endregion

        #region Inner
        /// <summary>
        /// Define the link is active or not
        /// </summary>
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Active")]
        public bool Active { get; set; } = true;

        /// <summary>
        /// current time step to display Output
        /// </summary>
        [Browsable(false)]
        public int TimeStep { get; set; } = 0;

        /// <summary>
        /// current unit infos
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public UnitInfo[] UnitInfos { get; set; } = null;

        /// <summary>
        /// Set TimeStep
        /// </summary>
        public void SetTimeStep(int nTimeStep)
        {
            TimeStep = 0;
        }

        /// <summary>
        /// Set Flow Unit Enum
        /// </summary>
        public void SetFlowUnit(FlowUnit nFlowUnit)
        {
            // FlowUnit supplies the fallback flow label and picks the US or metric branch of every
            // length, velocity, volume and force label. Changing it relabels all derived strings
            // but does not convert any stored number.
            FlowUnit = nFlowUnit;
        }

        /// <summary>
        /// Display unit or not
        /// </summary>
        [Browsable(false)]
        public bool DisplayUnit { get; set; } = true;

        /// <summary>
        /// Set display unit flage
        /// </summary>
        public void SetDisplayUnit(bool displayUnit)
        {
            // When false, every formatted getter drops its unit suffix or percent sign and returns
            // only the number.
            DisplayUnit = displayUnit;
        }

        /// <summary>
        /// Pressure Unit
        /// </summary>
        [Browsable(false)]
        public PressureUnit PUnit { get; set; }
        /// <summary>
        /// Set Pressure Unit
        /// </summary>
        public void SetPressureUnit(PressureUnit nPressureUnit)
        {
            // The enum member name of PUnit is used as written for the pressure label in Pressure
            // and in the Min, Max and Avg pressure summaries.
            PUnit = nPressureUnit;
        }

        /// <summary>
        /// Get the Output string value with the specified digital number and unit.
        /// </summary>
        public string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {
            // out of output range
            if (Active == false)
                return null;
            else if (TimeStep < 0 || Output == null || Output.Count <= TimeStep)
                return null;

            // The guards above return null for an inactive pipe, a negative TimeStep, a null
            // Output, or a step past the end. For example, with three steps recorded, TimeStep 3
            // gives null. Inside the try, the dictionary indexer throws when that step has no
            // entry for sParameter, and the catch turns that into null as well.
            try
            {
                // Prints the float with its default ToString and no rounding, then a space and the
                // unit when DisplayUnit is on. For example, 12.5 with "gpm" gives "12.5 gpm". An
                // empty sUnit with DisplayUnit on leaves a trailing space.
                return Output[TimeStep][sParameter].ToString() + (DisplayUnit ? " " + sUnit : "");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Get the Output float value.
        /// </summary>
        public float GetOutputValue(string sParameter)
        {
            // out of output range
            if (Active == false)
                return 0;
            else if (TimeStep < 0 || Output == null || Output.Count <= TimeStep)
                return 0;

            // Has the same guards as the string overload, but every failure yields 0. A caller
            // therefore cannot tell a real zero result from a missing step, a missing key or an
            // inactive pipe.
            try
            {
                return Output[TimeStep][sParameter];
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Get Flow from Result
        /// </summary>
        [Category("4: Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Flow
        {
            get
            {
                // The default flow label is the enum name in lower case, so GPM becomes "gpm".
                string sUnit = FlowUnit.ToString().ToLower();
                // A non-null UnitInfos replaces the label with the Unit text of its second entry.
                // UnitInfos must then hold at least two entries, or the index throws.
                if (UnitInfos != null)
                    sUnit = UnitInfos[1].Unit;

                return GetOutputValue("Flow", 2, sUnit);
            }
        }

        /// <summary>
        /// Get Velocity from Result
        /// </summary>
        [Category("4: Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Velocity
        {
            get
            {
                // Ordinals below 5 (CFS through AFD in the FlowUnit listing) give ft/s, and the
                // rest give m/s. Only the label changes; the stored number is shown as it is.
                string sUnit = ((int)FlowUnit < 5 ? "ft/s" : "m/s");
                return GetOutputValue("Velocity", 2, sUnit);
            }
        }

        /// <summary>
        /// Get Headloss from Result
        /// </summary>
        [Category("4: Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Headloss
        {
            get
            {
                // Headloss is labelled in feet or metres by the same FlowUnit ordinal test used
                // for velocity.
                string sUnit = ((int)FlowUnit < 5 ? "ft" : "m");
                return GetOutputValue("Headloss", 2, sUnit);
            }
        }

        /// <summary>
        /// Get Unit Headloss from Result
        /// </summary>
        [Category("4: Output")]
        [ReadOnly(true)]
        [DisplayName("Headloss/1000")]
        [JsonIgnore]
        public virtual string UnitHeadloss
        {
            get
            {
                // Unit headloss is labelled per thousand of the same length unit, for example
                // "ft/1000 ft" for US flow units.
                string sUnit = ((int)FlowUnit < 5 ? "ft/1000 ft" : "m/1000 m");
                return GetOutputValue("UnitHeadloss", 2, sUnit);
            }
        }

        /// <summary>
        /// Get Quality from Result
        /// </summary>
        [Category("4: Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Quality
        {
            get
            {
                // When any trace percentages exist, they replace the Quality value of the current
                // time step entirely.
                if (TraceOutput != null && TraceOutput.Count > 0)
                {
                    string pipeQuality = "";
                    foreach (var kv in TraceOutput)
                    {
                        // Each trace entry is rounded to two decimals, with a percent sign when
                        // DisplayUnit is on. For example, {R1: 33.333, T2: 66.667} becomes "R1:
                        // 33.33% T2: 66.67%".
                        string sTemp = kv.Key + ": " +
                            Math.Round(kv.Value, 2).ToString() + (DisplayUnit ? "%" : "");
                        // The first entry starts the string and later ones are appended after a
                        // single space. The order follows the dictionary's enumeration order.
                        if (string.IsNullOrEmpty(pipeQuality))
                        {
                            pipeQuality = sTemp;
                        }
                        else
                        {
                            pipeQuality = pipeQuality + " " + sTemp;
                        }
                    }

                    return pipeQuality;
                }
                else
                {
                    // With no trace data, falls back to the unitless Quality entry of the current
                    // step, so this returns null when that step is unavailable.
                    return GetOutputValue("Quality", 2, "");
                }
            }
        }

        /// <summary>
        /// percentage for each trace node.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public Dictionary<string, float> TraceOutput { get; set; }

        /// <summary>
        /// Get Pressure from Result
        /// </summary>
        [Category("4: Output")]
        [DisplayName("Average Pressure")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Pressure
        {
            get
            {
                string punit = PUnit.ToString();
                // Goes through the float overload, so an inactive pipe or a missing step shows "0"
                // plus the unit instead of null as Flow does. The value is rounded to two decimals
                // here, unlike the string-overload getters.
                return Math.Round(GetOutputValue("Pressure"), 2).ToString() + (DisplayUnit ? " " + punit : "");
            }
        }

        /// <summary>
        /// Get Status from Result
        /// </summary>
        [Category("4: Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string Status
        {
            get
            {
                // Status starts as "Open" and does not check Active, so an inactive pipe still
                // reports whatever its Output holds.
                string sStatus = "Open";

                // out of output range
                if (TimeStep < 0 || Output == null || Output.Count <= TimeStep)
                    return (sStatus);
                // A stored Status of 2 or below gives "Closed". A missing key or any larger value
                // keeps "Open"; for example, 3 gives "Open" and 2 gives "Closed".
                if (Output[TimeStep].TryGetValue("Status", out float rStatus) && rStatus <= 2f)
                    sStatus = "Closed";

                return sStatus;
            }
        }

        /// <summary>
        /// Clear resilience related results
        /// </summary>
        public void ClearResilienceResults()
        {
            // Nullable metrics are set to null and plain numeric ones to 0. The counts then show
            // blank in the grid, while the percentage and demand strings show "0".
            Resilience = null;
            LowPressureNode = null;
            PerLowPresNode = 0;
            LowPresDmd = 0;
            HighVelocityPipe = null;
            PerHighVelPipe = 0;
            HighHeadlossPipe = null;
            PerHighLossPipe = 0;
            ServiceDisrupted = null;
            ServAvail = 0;
            ImpactedDmd = 0;
            ImpactedJunctions = 0;
            Idle = null;
        }

        public void ClearEarthquakeResults()
        {
            // Nulling both values makes QuakeLeakage return "" and leaves the break-rate row
            // empty.
            QuakeLeak = null;
            QuakeBreak = null;
        }

        /// <summary>
        /// Is user demand disrupted by SrcTank valve close or not.
        /// </summary>
        [Category("Resilience Metrics")]
        [ReadOnly(true)]
        [DisplayName(" Disrupted Service")]
        public virtual bool? ServiceDisrupted { get; set; }

        /// <summary>
        /// Hydraulic Resilience Index
        /// </summary>
        [Category("Resilience Metrics")]
        [ReadOnly(true)]
        [DisplayName("Hydraulic Resilience Index")]
        public virtual double? Resilience { get; set; }

        /// <summary>
        /// Count of low pressure node
        /// </summary>
        [Category("Resilience Metrics")]
        [ReadOnly(true)]
        [DisplayName("Low Pressure Nodes")]
        public virtual int? LowPressureNode { get; set; }

        /// <summary>
        /// Get percentage of low pressure node
        /// </summary>
        [Category("Resilience Metrics")]
        [ReadOnly(true)]
        [DisplayName("Low Pressure Nodes (% of Network)")]
        [JsonIgnore]
        public virtual string PercentLowPressureNode
        {
            get
            {
                // Rounds to two decimals, so 12.3456 shows as "12.35 %" with DisplayUnit on and
                // "12.35" with it off.
                return Math.Round(PerLowPresNode, 2).ToString() + (DisplayUnit ? " %" : "");
            }
        }

        /// <summary>
        /// The low pressure demand from results
        /// </summary>
        [Browsable(false)]
        public virtual double LowPresDmd { get; set; }

        /// <summary>
        /// Get low pressure demand string
        /// </summary>
        [Category("Resilience Metrics")]
        [ReadOnly(true)]
        [DisplayName("Low Pressure Demands")]
        public virtual string LowPressureDemand
        {
            get
            {
                // The demand label always uses the FlowUnit enum name and never UnitInfos, unlike
                // Flow and the flow summaries.
                return Math.Round(LowPresDmd, 2).ToString() + (DisplayUnit ? " " + FlowUnit.ToString().ToLower() : "");
            }
        }

        /// <summary>
        /// Count of high velocity pipe
        /// </summary>
        [Category("Resilience Metrics")]
        [ReadOnly(true)]
        [DisplayName("High Velocity Pipes")]
        public virtual int? HighVelocityPipe { get; set; }

        /// <summary>
        /// Percentage of high velocity pipe
        /// </summary>
        [Category("Resilience Metrics")]
        [ReadOnly(true)]
        [DisplayName("High Velocity Pipes (% of Network)")]
        [JsonIgnore]
        public virtual string PercentHighVelocityPipe
        {
            get
            {
                // Formatted the same way as the low-pressure percentage: rounded to two decimals,
                // then " %" when DisplayUnit is on.
                return Math.Round(PerHighVelPipe, 2).ToString() + (DisplayUnit ? " %" : "");
            }
        }

        /// <summary>
        /// Count of high headloss pipe
        /// </summary>
        [Category("Resilience Metrics")]
        [ReadOnly(true)]
        [DisplayName("High Headloss Pipes")]
        public virtual int? HighHeadlossPipe { get; set; }

        /// <summary>
        /// Percentage of high headloss pipe
        /// </summary>
        [Category("Resilience Metrics")]
        [ReadOnly(true)]
        [DisplayName("High Headloss Pipes (% of Network)")]
        [JsonIgnore]
        public virtual string PercentHighHeadlossPipe
        {
            get
            {
                // Rounded to two decimals, with " %" appended only when units are displayed.
                return Math.Round(PerHighLossPipe, 2).ToString() + (DisplayUnit ? " %" : "");
            }
        }

        /// <summary>
        /// Raw service availability percentage behind WaterServiceAvailability. It is hidden from
        /// the grid and reset to 0 by ClearResilienceResults.
        /// </summary>
        [Browsable(false)]
        public double ServAvail { get; set; }

        /// <summary>
        /// Percentage of water service availability
        /// </summary>
        [Category("Resilience Metrics")]
        [ReadOnly(true)]
        [DisplayName(" Water Service Availability")]
        [JsonIgnore]
        public virtual string WaterServiceAvailability
        {
            get
            {
                // For example, 97.5 shows as "97.5 %". Math.Round drops trailing zeros, since it
                // returns a double and not a fixed-format string.
                return Math.Round(ServAvail, 2).ToString() + (DisplayUnit ? " %" : "");
            }
        }

        /// <summary>
        /// Raw disconnected demand behind ImpactedDemand. It is kept hidden so only the formatted
        /// text appears.
        /// </summary>
        [Browsable(false)]
        [ReadOnly(true)]
        public double ImpactedDmd { get; set; }

        /// <summary>
        /// Get impacted demand
        /// </summary>
        [Category("Resilience Metrics")]
        [ReadOnly(true)]
        [DisplayName("Disconnected Demands")]
        [JsonIgnore]
        public virtual string ImpactedDemand
        {
            get
            {
                // Labelled with the lower-case FlowUnit name, in the same way as
                // LowPressureDemand.
                return Math.Round(ImpactedDmd, 2).ToString() + (DisplayUnit ? " " + FlowUnit.ToString().ToLower() : "");
            }
        }

        /// <summary>
        /// Count of impacted junction
        /// </summary>
        [Category("Resilience Metrics")]
        [ReadOnly(true)]
        [DisplayName("Disconnected Junctions")]
        public virtual int ImpactedJunctions { get; set; }

        /// <summary>
        /// Count of impacted population
        /// </summary>
        [Category("Resilience Metrics")]
        [ReadOnly(true)]
        [DisplayName("Disconnected Population")]
        public virtual int ImpactedPopulation { get; set; }

        /// <summary>
        /// Count of idle pump and valve
        /// </summary>
        [Category("Resilience Metrics")]
        [DisplayName("Idle Facilities")]
        [Description("Number of pumps and control valves in idle status.")]
        public virtual IdleFacility Idle { get; set; }
        #endregion

        #region Summary
        /// <summary>
        /// The summary getters read this Summary layout: 0 and 1 are min and max flow, 2 and 3
        /// velocity, 4 and 5 unit headloss, 6 and 7 pressure, 8 and 9 quality, and 10 to 14 the
        /// averages in that same order.
        /// </summary>
        private string GetSummaryValue(int nIndex, int nDecimal = 2, string sUnit = "")
        {
            // Returns null for an inactive pipe, a null Summary, or an index at or past the
            // length. A negative index passes this check, throws inside the try, and the catch
            // also turns it into null.
            if (Active == false)
                return null;
            else if (Summary == null || Summary.Length <= nIndex)
                return null;
            try
            {
                // No rounding is done despite nDecimal, so 3.14159 with "ft/s" prints as "3.14159
                // ft/s".
                return Summary[nIndex].ToString() + (DisplayUnit ? " " + sUnit : "");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Get double summary value
        /// </summary>
        public double GetSummaryValue(int nIndex)
        {
            // Unlike the private overload, this has no Active check, so an inactive pipe still
            // yields its stored numbers. An out-of-range or negative index gives 0.
            if (Summary == null || Summary.Length <= nIndex)
                return 0;
            try
            {
                return Summary[nIndex];
            }
            catch
            {
                return 0;
            }
        }

        #region Summary : DemandSummary
        /// <summary>
        /// Minimum flow comes from summary slot 0 and uses the same label rules as Flow, including
        /// the UnitInfos override.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Min. Flow")]
        [JsonIgnore]
        public virtual string MinFlow
        {
            get
            {
                string sUnit = FlowUnit.ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[1].Unit;
                return GetSummaryValue(0, 2, sUnit);
            }
        }

        /// <summary>
        /// Maximum flow comes from summary slot 1, with the label chosen as for Flow.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Max. Flow")]
        [JsonIgnore]
        public virtual string MaxFlow
        {
            get
            {
                string sUnit = FlowUnit.ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[1].Unit;
                return GetSummaryValue(1, 2, sUnit);
            }
        }

        /// <summary>
        /// The average flow sits in slot 10 because the averages are stored after all five min/max
        /// pairs.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Avg. Flow")]
        [JsonIgnore]
        public virtual string AvgFlow
        {
            get
            {
                string sUnit = FlowUnit.ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[1].Unit;
                return GetSummaryValue(10, 2, sUnit);
            }
        }

        /// <summary>
        /// Minimum velocity comes from slot 2, labelled ft/s or m/s by the FlowUnit ordinal.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Min. Velocity")]
        [JsonIgnore]
        public virtual string MinVelocity
        {
            get
            {
                string sUnit = ((int)FlowUnit < 5 ? "ft/s" : "m/s");
                return GetSummaryValue(2, 2, sUnit);
            }
        }

        /// <summary>
        /// Maximum velocity comes from slot 3.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Max. Velocity")]
        [JsonIgnore]
        public virtual string MaxVelocity
        {
            get
            {
                string sUnit = ((int)FlowUnit < 5 ? "ft/s" : "m/s");
                return GetSummaryValue(3, 2, sUnit);
            }
        }

        /// <summary>
        /// Average velocity comes from slot 11, the second of the averages.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Avg. Velocity")]
        [JsonIgnore]
        public virtual string AvgVelocity
        {
            get
            {
                string sUnit = ((int)FlowUnit < 5 ? "ft/s" : "m/s");
                return GetSummaryValue(11, 2, sUnit);
            }
        }

        /// <summary>
        /// Minimum unit headloss comes from slot 4.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Min. Headloss/1000")]
        [JsonIgnore]
        public virtual string MinUnitHeadloss
        {
            get
            {
                string sUnit = ((int)FlowUnit < 5 ? "ft/1000 ft" : "m/1000 m");
                return GetSummaryValue(4, 2, sUnit);
            }
        }

        /// <summary>
        /// Maximum unit headloss comes from slot 5.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Max. Headloss/1000")]
        [JsonIgnore]
        public virtual string MaxUnitHeadloss
        {
            get
            {
                string sUnit = ((int)FlowUnit < 5 ? "ft/1000 ft" : "m/1000 m");
                return GetSummaryValue(5, 2, sUnit);
            }
        }

        /// <summary>
        /// Average unit headloss comes from slot 12.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Avg. Headloss/1000")]
        [JsonIgnore]
        public virtual string AvgUnitHeadloss
        {
            get
            {
                string sUnit = ((int)FlowUnit < 5 ? "ft/1000 ft" : "m/1000 m");
                return GetSummaryValue(12, 2, sUnit);
            }
        }

        /// <summary>
        /// Minimum pressure comes from slot 6, labelled with the PUnit name.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Min. Pressure")]
        [JsonIgnore]
        public virtual string MinPressure
        {
            get
            {
                string sUnit = PUnit.ToString();
                return GetSummaryValue(6, 2, sUnit);
            }
        }

        /// <summary>
        /// Maximum pressure comes from slot 7.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Max. Pressure")]
        [JsonIgnore]
        public virtual string MaxPressure
        {
            get
            {
                string sUnit = PUnit.ToString();
                return GetSummaryValue(7, 2, sUnit);
            }
        }

        /// <summary>
        /// Average pressure comes from slot 13.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Avg. Pressure")]
        [JsonIgnore]
        public virtual string AvgPressure
        {
            get
            {
                string sUnit = PUnit.ToString();
                return GetSummaryValue(13, 2, sUnit);
            }
        }

        /// <summary>
        /// Quality carries no unit, so with DisplayUnit on the string ends in a trailing space.
        /// Minimum quality is slot 8.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Min. Quality")]
        [JsonIgnore]
        public virtual string MinQuality
        {
            get
            {
                string sUnit = "";
                return GetSummaryValue(8, 2, sUnit);
            }
        }

        /// <summary>
        /// Maximum quality comes from slot 9.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Max. Quality")]
        [JsonIgnore]
        public virtual string MaxQuality
        {
            get
            {
                string sUnit = "";
                return GetSummaryValue(9, 2, sUnit);
            }
        }

        /// <summary>
        /// Average quality comes from slot 14, the last of the 15 slots that BlankOutputResult
        /// zeroes.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Avg. Quality")]
        [JsonIgnore]
        public virtual string AvgQuality
        {
            get
            {
                string sUnit = "";
                return GetSummaryValue(14, 2, sUnit);
            }
        }

        /// <summary>
        /// Raw earthquake leakage volume. It stays null until set and is nulled again by
        /// ClearEarthquakeResults.
        /// </summary>
        [Browsable(false)]
        public virtual double? QuakeLeak { get; set; }

        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName(" Earthquake: Leakage")]
        [JsonIgnore]
        public virtual string QuakeLeakage
        {
            get
            {
                // A null value shows as an empty cell rather than 0.
                if (QuakeLeak == null)
                    return "";

                string sUnit = "";
                // The volume label is ft3 for FlowUnit ordinals below 5 and m3 otherwise, with a
                // leading space only when units are displayed.
                if (DisplayUnit)
                    sUnit = " " + (((int)FlowUnit < 5 ? "ft3" : "m3"));
                return Math.Round(QuakeLeak.Value, 2).ToString() + sUnit;
            }
        }

        /// <summary>
        /// Shown in the grid as the raw nullable double, with no rounding or unit, unlike
        /// QuakeLeakage.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName(" Earthquake: Break Rate")]
        [Description("BR = 7.362e-7 * PGV * L where PGV is the peak ground velocity and L is the pipe length. PGV is a function of the " +
            "earthquake magnitude and the distance from the epicenter.")]
        public virtual double? QuakeBreak { get; set; }

        /// <summary>
        ///  Clears pipe hydraulic simulation results
        /// </summary>
        public void BlankOutputResult()
        {
            // Nulling Output makes the time-step getters return null, "0" or "Open" until new
            // results arrive.
            Output = null;
            // Summary is zeroed in place, not nulled, and only when it holds at least the 15 slots
            // the getters read. Summary rows then show "0" rather than blank, and a shorter array
            // is left as it is.
            if (Summary != null && Summary.Length >= 15)
            {
                for (int i = 0; i < 15; i++)
                {
                    Summary[i] = 0;
                }
            }
        }

        /// <summary>
        /// net metered volume
        /// </summary>
        [Browsable(false)]
        public virtual double? Vol { get; set; }

        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Net Metered Volume")]
        [Description("Cumulative flow volume for the EPS duration for that pipe. It is calculated as the total forward flow volume minus " +
            "the total reverse flow volume for the duration of the EPS.")]
        [JsonIgnore]
        public virtual string MeteredVol
        {
            get
            {
                // A null net metered volume shows blank.
                if (Vol == null)
                    return "";

                string sUnit = "";
                if (DisplayUnit)
                    sUnit = " " + (((int)FlowUnit < 5 ? "ft3" : "m3"));
                // Rounded to two decimals and labelled ft3 or m3 by the FlowUnit ordinal, for
                // example "1234.57 ft3".
                return Math.Round(Vol.Value, 2).ToString() + sUnit;
            }
        }
        #endregion

        #region MSX output
        /// <summary>
        /// Get msx results
        /// </summary>
        public Dictionary<string, double> GetMSXResults()
        {
            // Returns only the first MSX result dictionary, or null when the list is null or
            // empty.
            if (MsxResults == null || MsxResults.Count < 1)
                return null;
            return MsxResults[0];
        }

        [Category("6: MSX")]
        [JsonIgnore]
        [Browsable(false)]
        public List<Dictionary<string, double>> MsxResults { get; set; }

        /// <summary>
        /// Get msx result for display as property grid item
        /// </summary>
        [Category("6: MSX")]
        [ReadOnly(true)]
        [DisplayName("MSX  Output")]
        [JsonIgnore]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public DictionaryPropertyGridAdapter MsxOutput
        {
            get
            {
                // A missing or empty MSX list gives null, which the grid shows as an empty row.
                if (MsxResults == null || MsxResults.Count < 1)
                    return null;

                // A new adapter around the first dictionary is built on each read, so edits to
                // MsxResults appear on the next refresh.
                return new DictionaryPropertyGridAdapter(MsxResults[0]);
            }
        }

        [Category("6: MSX")]
        [ReadOnly(true)]
        [DisplayName("MSX Summary")]
        [JsonIgnore]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public SummaryDictionaryPropertyGridAdapter MsxOutputSummary
        {
            get
            {
                // Passes MsxSummary as it is, null included, and builds a new adapter on every
                // read.
                return new SummaryDictionaryPropertyGridAdapter(MsxSummary);
            }
        }

        /// <summary>
        /// msx summary for (min, max, avg)
        /// </summary>
        [Category("6: MSX")]
        [JsonIgnore]
        [Browsable(false)]
        public Dictionary<string, (double, double, double)> MsxSummary { get; set; } = null;
        #endregion

        #region Surge
        /// <summary>
        /// Converts a flow in the pipe's display unit into a velocity. It returns null for a null
        /// flow or a non-positive diameter, because the area would be zero or meaningless.
        /// </summary>
        public double? GetVelocity(double? rFlow)
        {
            if (rFlow == null || Diameter <= 0)
                return null;

            double? dVel = null;

            // Get the unit of the flow
            FlowUnit flowUnit = FlowUnit;
            // The source unit for conversion is the UnitType of the second UnitInfos entry when
            // UnitInfos is set, and FlowUnit otherwise.
            if (UnitInfos != null)
                flowUnit = (FlowUnit)UnitInfos[1].UnitType;

            // The branch follows the FlowUnit ordinal. For example, 1 cfs in a 12 in pipe has
            // radius 12/24 = 0.5 ft and area about 0.7854 ft², so about 1.27 ft/s. On the metric
            // side, 360 m³/h divided by 3600 is 0.1 m³/s; with 300 mm the radius is 0.15 m and the
            // area about 0.0707 m², so about 1.41 m/s.
            if ((int)FlowUnit < 5) // CFS
            {
                // convert flow into CFS
                double dflow = ModelUtl.FlowUnitConversion(rFlow.Value, flowUnit, FlowUnit.CFS);

                // Compute area in square feet (diameter is in inches)
                dVel = (float)(dflow / (Math.PI	* Math.Pow(Diameter / 24.0, 2.0)));
            }
            else // CMS
            {
                // convert flow into CMS
                double dflow = ModelUtl.FlowUnitConversion(rFlow.Value, flowUnit, FlowUnit.CMH) / 3600;

                // Compute area in square meters (diameter is in millimeters)
                dVel = (float)(dflow / (Math.PI * Math.Pow(Diameter / 2000.0, 2.0)));
            }

            // The velocity was cast to float before being stored, so it carries only float
            // precision.
            return dVel;
        }

        /// <summary>
        /// Raw surge maximum flow, hidden from the grid and shown through SurgeMaxFlow and
        /// SurgeMaxVelocity.
        /// </summary>
        [Browsable(false)]
        public virtual double? SMaxFlow { get; set; }

        [Category("7: Surge")]
        [ReadOnly(true)]
        [DisplayName("Max Flow")]
        [JsonIgnore]
        public virtual string SurgeMaxFlow
        {
            get
            {
                // A null surge value shows as an empty cell.
                if (SMaxFlow == null)
                    return "";

                string sUnit = "";
                if (DisplayUnit)
                {
                    // The label falls back to the lower-case FlowUnit name, and the second
                    // UnitInfos entry overrides it, as in Flow.
                    sUnit = " " + FlowUnit.ToString().ToLower();
                    if (UnitInfos != null)
                        sUnit = " " + UnitInfos[1].Unit;
                }
                return Math.Round(SMaxFlow.Value, 2).ToString() + sUnit;
            }
        }

        [Category("7: Surge")]
        [ReadOnly(true)]
        [DisplayName("Max Velocity")]
        [JsonIgnore]
        public virtual string SurgeMaxVelocity
        {
            get
            {
                // The velocity is derived from SMaxFlow through GetVelocity, so it is blank when
                // the flow is null or the diameter is not positive.
                var value = GetVelocity(SMaxFlow);
                if (value == null)
                    return "";

                string sUnit = "";
                if (DisplayUnit)
                    sUnit = " " + (((int)FlowUnit < 5 ? "ft/s" : "m/s"));
                return Math.Round(value.Value, 2).ToString() + sUnit;
            }
        }

        /// <summary>
        /// Raw surge minimum flow, shown through SurgeMinFlow and SurgeMinVelocity.
        /// </summary>
        [Browsable(false)]
        public virtual double? SMinFlow { get; set; }

        [Category("7: Surge")]
        [ReadOnly(true)]
        [DisplayName("Min Flow")]
        [JsonIgnore]
        public virtual string SurgeMinFlow
        {
            get
            {
                // A null minimum shows blank.
                if (SMinFlow == null)
                    return "";

                string sUnit = "";
                if (DisplayUnit)
                {
                    sUnit = " " + FlowUnit.ToString().ToLower();
                    if (UnitInfos != null)
                        sUnit = " " + UnitInfos[1].Unit;
                }
                return Math.Round(SMinFlow.Value, 2).ToString() + sUnit;
            }
        }

        [Category("7: Surge")]
        [ReadOnly(true)]
        [DisplayName("Min Velocity")]
        [JsonIgnore]
        public virtual string SurgeMinVelocity
        {
            get
            {
                // The minimum velocity reuses the flow-to-velocity conversion of GetVelocity on
                // SMinFlow.
                var value = GetVelocity(SMinFlow);
                if (value == null)
                    return "";

                string sUnit = "";
                if (DisplayUnit)
                    sUnit = " " + (((int)FlowUnit < 5 ? "ft/s" : "m/s"));
                return Math.Round(value.Value, 2).ToString() + sUnit;
            }
        }

        /// <summary>
        /// Raw surge average flow, shown through SurgeAvgFlow and SurgeAvgVelocity.
        /// </summary>
        [Browsable(false)]
        public virtual double? SAvgFlow { get; set; }

        [Category("7: Surge")]
        [ReadOnly(true)]
        [DisplayName("Avg Flow")]
        [JsonIgnore]
        public virtual string SurgeAvgFlow
        {
            get
            {
                if (SAvgFlow == null)
                    return "";

                string sUnit = "";
                if (DisplayUnit)
                {
                    sUnit = " " + FlowUnit.ToString().ToLower();
                    if (UnitInfos != null)
                        sUnit = " " + UnitInfos[1].Unit;
                }
                return Math.Round(SAvgFlow.Value, 2).ToString() + sUnit;
            }
        }

        [Category("7: Surge")]
        [ReadOnly(true)]
        [DisplayName("Avg Velocity")]
        [JsonIgnore]
        public virtual string SurgeAvgVelocity
        {
            get
            {
                // The average velocity is computed from SAvgFlow in the same way as the maximum.
                var value = GetVelocity(SAvgFlow);
                if (value == null)
                    return "";

                string sUnit = "";
                if (DisplayUnit)
                    sUnit = " " + (((int)FlowUnit < 5 ? "ft/s" : "m/s"));
                return Math.Round(value.Value, 2).ToString() + sUnit;
            }
        }

        /// <summary>
        /// Raw maximum transient force. Its label is lbf for FlowUnit ordinals below 5 and KN
        /// otherwise.
        /// </summary>
        [Browsable(false)]
        public virtual double? SMaxForce { get; set; }

        [Category("7: Surge")]
        [ReadOnly(true)]
        [DisplayName("Max Transient Force")]
        [JsonIgnore]
        public virtual string SurgeMaxForce
        {
            get
            {
                // A null force shows blank. Otherwise the value is rounded to two decimals.
                if (SMaxForce == null)
                    return "";

                string sUnit = "";
                if (DisplayUnit)
                    sUnit = " " + (((int)FlowUnit < 5 ? "lbf" : "KN"));
                return Math.Round(SMaxForce.Value, 2).ToString() + sUnit;
            }
        }

        /// <summary>
        /// Raw minimum transient force behind SurgeMinForce.
        /// </summary>
        [Browsable(false)]
        public virtual double? SMinForce { get; set; }

        [Category("7: Surge")]
        [ReadOnly(true)]
        [DisplayName("Min Transient Force")]
        [JsonIgnore]
        public virtual string SurgeMinForce
        {
            get
            {
                if (SMinForce == null)
                    return "";

                string sUnit = "";
                if (DisplayUnit)
                    sUnit = " " + (((int)FlowUnit < 5 ? "lbf" : "KN"));
                return Math.Round(SMinForce.Value, 2).ToString() + sUnit;
            }
        }

        /// <summary>
        /// Raw average transient force behind SurgeAvgForce.
        /// </summary>
        [Browsable(false)]
        public virtual double? SAvgForce { get; set; }

        [Category("7: Surge")]
        [ReadOnly(true)]
        [DisplayName("Avg Transient Force")]
        [JsonIgnore]
        public virtual string SurgeAvgForce
        {
            get
            {
                if (SAvgForce == null)
                    return "";

                string sUnit = "";
                if (DisplayUnit)
                    sUnit = " " + (((int)FlowUnit < 5 ? "lbf" : "KN"));
                return Math.Round(SAvgForce.Value, 2).ToString() + sUnit;
            }
        }
        #endregion

        /// <summary>
        /// Get number of times flow direction has changed.
        /// </summary>
        [Category("5: Summary")]
        [ReadOnly(true)]
        [DisplayName("Flow Direction Changes")]
        [Description("Number of times the flow direction changes during the EPS.")]
        [JsonIgnore]
        public virtual int DirectionChanges { get; set; } = 0;
        #endregion

        /// <summary>
        /// Reverse the direction of flow
        /// </summary>
        public bool ReverseDirection()
        {
            // Swaps the end node ids only. Results, the check valve and the other properties are
            // left unchanged.
            string sTemp = FromNodeId;
            FromNodeId = ToNodeId;
            ToNodeId = sTemp;

            // A null or empty Points list is left alone. Otherwise a new list of fresh Vertix
            // copies is built back to front, so the first vertex again sits next to the new From
            // node.
            if (Points != null && Points.Count > 0)
            {
                int nCount = Points.Count;

                List<Vertix> reverse_Vertix = new List<Vertix>();

                for(int i = nCount - 1; i >= 0; i--)
                {
                    reverse_Vertix.Add(new Vertix(Points[i].X, Points[i].Y, Points[i].Z));
                }

                Points = reverse_Vertix;
            }

            // There is no other exit, so the method always reports true.
            return true;
        }

        /// <summary>
        /// New pipes start at Length 1000, Diameter 12, Roughness 100, GPM flow units and Open
        /// status, and get a fresh Guid. TraceOutput starts null, so Quality reads the Output
        /// values until trace results are set.
        /// </summary>
        public Pipe()
        {
            Length = 1000;
            Diameter = 12;
            Roughness = 100;
            FlowUnit = FlowUnit.GPM;
            InitialStatus = LinkStatus.Open;
            UID = Guid.NewGuid();
            TraceOutput = null;
        }
    }
}
