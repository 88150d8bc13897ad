using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Editor;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Drawing.Design;

namespace CyneTra.Core.SWMM
{
    /// <summary>
    /// Link asset: IsLink is true, and IsNode and IsArea are false. Input properties are edited in
    /// the property grid and written by Json. Results (Output, Summary) and unit labels (UnitInfos)
    /// are JsonIgnore, so they are not saved and must be reloaded after a run. Points, FlowUnit,
    /// TimeStep, DisplayUnit and NetworkIndex are hidden from the grid but still serialized.
    /// </summary>
    public class Orifice : IAsset
    {
        /// <summary>
        /// Hidden from the grid and not serialized, so it is null after loading until it is
        /// assigned again.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public ElementInfo? ElmInfo { get; set; }

        /// <summary>
        /// Gets or sets the orifice identifier.
        /// </summary>
        /// <value>The orifice identifier.</value>
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Orifice ID")]
        public string? AssetId { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [Category("(ID)")]
        public string? Description { get; set; }

        /// <summary>
        /// Gets or sets the tag.
        /// </summary>
        /// <value>The tag.</value>
        [Category("(ID)")]
        public string? Tag { get; set; }

        /// <summary>
        /// Gets or sets the output.
        /// </summary>
        /// <value>The output.</value>
        [Browsable(false)]
        [JsonIgnore]
        public List<Dictionary<string, float>>? Output { get; set; }

        /// <summary>
        /// Gets or sets the summary.
        /// </summary>
        /// <value>The summary.</value>
        [Browsable(false)]
        [JsonIgnore]
        public double[]? Summary { get; set; }

        /// <summary>
        /// Gets or sets the points.
        /// </summary>
        /// <value>The points.</value>
        [Browsable(false)]
        public virtual List<Vertix>? Points { get; set; }

        /// <summary>
        /// Gets or sets the flow unit.
        /// </summary>
        /// <value>The flow unit.</value>
        [Browsable(false)]
        public int FlowUnit { get; set; }

        /// <summary>
        /// Sets the time step.
        /// </summary>
        /// <param name="nTimeStep">The n time step.</param>
        public void SetTimeStep(int nTimeStep)
        {
            // Output holds only the loaded period (the callers read one step into Output[0] before
            // calling this), so every step shows Output[0].
            TimeStep = 0;
        }
        /// <summary>
        /// Sets the flow unit.
        /// </summary>
        /// <param name="nFlowUnit">The n flow unit.</param>
        public void SetFlowUnit(int nFlowUnit)
        {
            // Codes below 3 make the Depth, Velocity, Volume and summary labels use feet-based
            // units, and 3 or more use metric ones.
            FlowUnit = nFlowUnit;
        }
        /// <summary>
        /// Sets the display unit.
        /// </summary>
        /// <param name="displayUnit">if set to <c>true</c> [display unit].</param>
        public void SetDisplayUnit(bool displayUnit)
        {
            // When false, output and summary strings are the bare number with no trailing unit.
            DisplayUnit = displayUnit;
        }

        /// <summary>
        /// Gets the output value.
        /// </summary>
        /// <param name="sParameter">The s parameter.</param>
        /// <param name="nDecimal">The n decimal.</param>
        /// <param name="sUnit">The s unit.</param>
        /// <returns>System.String.</returns>
        public string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {
            // Every failure returns null rather than an empty string, so callers must handle null.
            // Quality is the exception and returns "".
            if (!Active)
            {
                return null;
            }

            // A negative step would make Output[TimeStep] throw, so it is rejected before
            // indexing.
            if (TimeStep < 0 || Output == null)
            {
                return null;
            }

            // Valid steps run from 0 to Output.Count - 1. With Count 0 every step returns null.
            if (Output.Count <= TimeStep)
            {
                return null;
            }

            // A parameter name missing from that step's dictionary raises KeyNotFoundException,
            // and the catch below turns it into null.
            try
            {
                // The float is formatted with the current culture's default ToString, and nDecimal
                // does not round it here. With value 1.5, unit "cfs" and DisplayUnit true, the
                // result is "1.5 cfs".
                return $"{Output[TimeStep][sParameter]}{(DisplayUnit ? " " + sUnit : "")}";
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the output value.
        /// </summary>
        /// <param name="sParameter">The s parameter.</param>
        /// <returns>System.Double.</returns>
        public double GetOutputValue(string sParameter)
        {
            // Numeric overload with the same guards, but it returns 0. A real zero result can't be
            // told apart from a missing step, key or inactive asset.
            if (!Active)
            {
                return 0;
            }

            if (TimeStep < 0 || Output == null)
            {
                return 0;
            }

            if (Output.Count <= TimeStep)
            {
                return 0;
            }

            try
            {
                // The stored float is widened to double. A missing key is caught below and gives
                // 0.
                return Output[TimeStep][sParameter];
            }
            catch
            {
                return 0;
            }
        }

        #region Propeties for show

        /// <summary>
        /// Gets a value indicating whether this instance is node.
        /// </summary>
        /// <value><c>true</c> if this instance is node; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        [JsonIgnore]
        public bool IsNode => false;

        /// <summary>
        /// Gets a value indicating whether this instance is area.
        /// </summary>
        /// <value><c>true</c> if this instance is area; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        [JsonIgnore]
        public bool IsArea => false;

        /// <summary>
        /// Gets a value indicating whether this instance is link.
        /// </summary>
        /// <value><c>true</c> if this instance is link; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        [JsonIgnore]
        public bool IsLink => true;

        /// <summary>
        /// Gets or sets from node identifier.
        /// </summary>
        /// <value>The upstream node identifier.</value>
        [Category("1: Geometry")]
        [ReadOnly(true)]
        [DisplayName("From")]
        [Editor(typeof(UpstreamPicker), typeof(UITypeEditor))]
        public virtual string? FromNodeId { get; set; }

        /// <summary>
        /// Gets or sets to node identifier.
        /// </summary>
        /// <value>The downstream node identifier.</value>
        [Category("1: Geometry")]
        [ReadOnly(true)]
        [DisplayName("To")]
        [Editor(typeof(DownstreamPicker), typeof(UITypeEditor))]
        public virtual string? ToNodeId { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        [Category("2: Hydraulic")]
        [DisplayName("Type")]
        public OrificeType Type { get; set; }

        /// <summary>
        /// Gets or sets the offset.
        /// </summary>
        /// <value>The offset.</value>
        [Category("2: Hydraulic")]
        [DisplayName("Inlet Offset")]
        [Description("Amount that a Side Orifice’s bottom or the position of a Bottom Orifice is offset above the invert of inlet node (ft or m).")]
        public double Offset { get; set; }

        /// <summary>
        /// Gets or sets the coefficient.
        /// </summary>
        /// <value>The coefficient.</value>
        [Category("2: Hydraulic")]
        [DisplayName("Discharge Coefficient")]
        [Description("Discharge coefficient (unitless).")]
        public double Coefficient { get; set; } = 0.65;

        /// <summary>
        /// Gets or sets a value indicating whether [gated].
        /// </summary>
        /// <value><c>true</c> if [gated]; otherwise, <c>false</c>.</value>
        [Category("2: Hydraulic")]
        [DisplayName("Flap Gate")]
        [Description("Wether a flap gate prevents reverse flow.")]
        public bool Gated { get; set; } = false;

        /// <summary>
        /// Gets or sets the open rate.
        /// </summary>
        /// <value>The open rate.</value>
        [Category("2: Hydraulic")]
        [DisplayName("Time to Open/Close")]
        [Description("Time in decimal hours to open a fully closed orifice (or close a fully open one). Use 0 if the orifice can open/close instantaneously.")]
        public double OpenRate { get; set; } = 0;

        /// <summary>
        /// Gets or sets the shape.
        /// </summary>
        /// <value>The shape.</value>
        [Category("3: Cross Section")]
        [DisplayName("Shape")]
        public OrificeShape Shape { get; set; } = OrificeShape.CIRCULAR;

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>The height.</value>
        [Category("3: Cross Section")]
        [DisplayName("Height")]
        public double Height { get; set; }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>The width.</value>
        [Category("3: Cross Section")]
        [DisplayName("Width")]
        public double Width { get; set; }


        /// <summary>
        /// Gets the flow.
        /// </summary>
        /// <value>The flow.</value>
        [Category("Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string? Flow
        {
            get
            {
                // By default the unit label is the SWMMFlowUnit enum name in lower case. A
                // non-null UnitInfos overrides it with entry 0, so that array needs at least one
                // element. The index is outside the try block, so an empty array throws from this
                // getter.
                string? sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;
                return GetOutputValue("Flow", 2, sUnit);
            }
        }

        /// <summary>
        /// Gets the depth.
        /// </summary>
        /// <value>The depth.</value>
        [Category("Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string? Depth
        {
            get
            {
                // Codes 0 to 2 get feet and everything else gets metres; the same split is used by
                // every length-based label below.
                string? sUnit = FlowUnit < 3 ? "ft" : "m";
                return GetOutputValue("Depth", 2, sUnit);
            }
        }

        /// <summary>
        /// Gets the velocity.
        /// </summary>
        /// <value>The velocity.</value>
        [Category("Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string? Velocity
        {
            get
            {
                // Follows the same split as Depth: codes below 3 give "ft/s" and the rest "m/s".
                string? sUnit = FlowUnit < 3 ? "ft/s" : "m/s";
                return GetOutputValue("Velocity", 2, sUnit);
            }
        }

        /// <summary>
        /// Gets the volume.
        /// </summary>
        /// <value>The volume.</value>
        [Category("Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string? Volume
        {
            get
            {
                string? sUnit = FlowUnit < 3 ? "ft3" : "m3";

                // Volume uses UnitInfos entry 1, so a non-null UnitInfos must hold at least two
                // entries or this getter throws.
                if (UnitInfos != null)
                    sUnit = UnitInfos[1].Unit;
                return GetOutputValue("Volume", 2, sUnit);
            }
        }

        /// <summary>
        /// Gets the capacity.
        /// </summary>
        /// <value>The capacity.</value>
        [Category("Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string? Capacity
        {
            get
            {
                // Capacity carries no unit label.
                string? sUnit = "";
                return GetOutputValue("Capacity", 2, sUnit);
            }
        }

        /// <summary>
        /// Gets the quality.
        /// </summary>
        /// <value>The quality.</value>
        [Category("Output")]
        [ReadOnly(true)]
        [JsonIgnore]
        public virtual string? Quality
        {
            get
            {
                // Unlike the other outputs, every failure here returns an empty string, never
                // null.
                if (!Active)
                {
                    return "";
                }

                if (TimeStep < 0 || Output == null)
                {
                    return "";
                }

                if (Output.Count <= TimeStep)
                {
                    return "";
                }

                // A step entry can be null, and that is checked before Count is read.
                Dictionary<string, float> oTimeData = Output[TimeStep];
                // The first SWMM_Link_Output_Count entries of each step are the fixed link
                // outputs. Only keys past them are listed here, so a step with exactly that many
                // entries shows nothing.
                if (oTimeData == null || oTimeData.Count <= SWMMModelInfo.SWMM_Link_Output_Count)
                {
                    return "";
                }

                try
                {
                    string sOutput = "";
                    // Splitting fixed outputs from the rest by position relies on Keys enumerating
                    // in insertion order. The dictionaries must be filled with the fixed outputs
                    // first.
                    List<string> keyList = oTimeData.Keys.ToList();
                    // With a count of 5 and 7 entries, keys 5 and 6 are printed, e.g. "Q1: 12.35
                    // Q2: 0.1" for values 12.3456 and 0.1.
                    for (int i = SWMMModelInfo.SWMM_Link_Output_Count; i < oTimeData.Count; i++)
                    {
                        string sVarType = keyList[i];
                        // The first item has no leading space, and later items are joined with a
                        // single space.
                        if (string.IsNullOrEmpty(sOutput))
                        {
                            // The float is widened to double and rounded to 2 places. Unlike
                            // GetOutputValue, this appends no unit.
                            sOutput = sVarType + ": " + Math.Round(oTimeData[sVarType], 2).ToString();
                        }
                        else
                        {
                            sOutput = sOutput + " " + sVarType + ": " + Math.Round(oTimeData[sVarType], 2).ToString();
                        }
                    }

                    return sOutput;
                }
                catch
                {
                    // A failure while building the text drops the whole list, not just one entry.
                    return "";
                }
            }
        }

        /// <summary>
        /// Gets the summary value.
        /// </summary>
        /// <param name="nIndex">The summary index.</param>
        /// <param name="nDecimal">The n decimal.</param>
        /// <param name="sUnit">The s unit.</param>
        /// <returns>System.String.</returns>
        private string GetSummaryValue(int nIndex, int nDecimal = 2, string sUnit = "")
        {
            // Private string form: it returns null when inactive, when Summary is missing, or when
            // the index is past the end.
            if (!Active)
            {
                return null;
            }

            // A negative index passes this check and then throws on access, and the catch below
            // turns that into null.
            if (Summary == null || Summary.Length <= nIndex)
            {
                return null;
            }

            try
            {
                // Printed with default formatting, and nDecimal is not applied. With 3.2, unit
                // "ft" and DisplayUnit true, the result is "3.2 ft".
                return $"{Summary[nIndex]}{(DisplayUnit ? " " + sUnit : "")}";
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the summary value.
        /// </summary>
        /// <param name="nIndex">The summary index.</param>
        /// <returns>System.Double.</returns>
        public double GetSummaryValue(int nIndex)
        {
            // Unlike the string form, this ignores Active, so values derived from it (MaxFlowTime)
            // still show for an inactive orifice.
            if (Summary == null || Summary.Length <= nIndex)
            {
                return 0;
            }

            // A negative index throws inside the try and comes back as 0.
            try
            {
                return Summary[nIndex];
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the maximum flow.
        /// </summary>
        /// <value>The maximum flow.</value>
        [Category("Summary")]
        [ReadOnly(true)]
        [DisplayName("Max Flow")]
        [JsonIgnore]
        public virtual string? MaxFlow
        {
            get
            {
                // Same unit choice as Flow, with UnitInfos entry 0 taking precedence over the enum
                // name.
                string? sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null)
                    sUnit = UnitInfos[0].Unit;
                // The Summary layout used by these properties is: 0 max flow, 1 time of max flow,
                // 2 max velocity, 4 max depth, 14 net volume. Any change to how Summary is filled
                // must keep these positions.
                return GetSummaryValue(0, 2, sUnit);
            }
        }

        /// <summary>
        /// Gets the maximum flow time.
        /// </summary>
        /// <value>The maximum flow time.</value>
        [Category("Summary")]
        [ReadOnly(true)]
        [DisplayName("Max Flow Time")]
        [JsonIgnore]
        public virtual string? MaxFlowTime
        {
            get
            {
                // The string overload returns null for a missing value, and this numeric one gives
                // 0 instead, so 0 can be tested here.
                double nValue = GetSummaryValue(1);
                // Zero or negative, which also covers a missing Summary, is shown as blank instead
                // of being passed on as a time.
                if (nValue <= 0)
                {
                    return null;
                }

                return SWMMModelInfo.GetSWMMTime(nValue);
            }
        }

        /// <summary>
        /// Gets the maximum velocity.
        /// </summary>
        /// <value>The maximum velocity.</value>
        [Category("Summary")]
        [ReadOnly(true)]
        [DisplayName("Max. Velocity")]
        [JsonIgnore]
        public virtual string? MaxVelocity
        {
            get
            {
                string? sUnit = FlowUnit < 3 ? "ft/s" : "m/s";
                // Summary slot 2, labelled with the same feet/metre split as Depth.
                return GetSummaryValue(2, 2, sUnit);
            }
        }

        /// <summary>
        /// Gets the maximum depth.
        /// </summary>
        /// <value>The maximum depth.</value>
        [Category("Summary")]
        [ReadOnly(true)]
        [DisplayName("Max. Water Depth")]
        [JsonIgnore]
        public virtual string? MaxDepth
        {
            get
            {
                string? sUnit = FlowUnit < 3 ? "ft" : "m";
                // Summary slot 4. Slot 3 is skipped by these properties.
                return GetSummaryValue(4, 2, sUnit);
            }
        }

        /// <summary>
        /// Gets the net volume.
        /// </summary>
        /// <value>The net volume.</value>
        [Category("Summary")]
        [ReadOnly(true)]
        [DisplayName("Net Volume")]
        [JsonIgnore]
        public virtual string? NetVolume
        {
            get
            {
                // Codes below 3 label the volume "Mgal", and others "Mltrs". UnitInfos does not
                // override this label, unlike Volume.
                string? sUnit = FlowUnit < 3 ? "Mgal" : "Mltrs";
                // Summary slot 14. This needs a Summary of at least 15 entries, otherwise the
                // result is null.
                return GetSummaryValue(14, 2, sUnit);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Orifice"/> is active.
        /// </summary>
        /// <value><c>true</c> if active; otherwise, <c>false</c>.</value>
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Active")]
        public bool Active { get; set; } = true;

        /// <summary>
        /// Gets or sets the index of the network.
        /// </summary>
        /// <value>The index of the network.</value>
        [Browsable(false)]
        public int NetworkIndex { get; set; } = -1;

        /// <summary>
        /// Gets or sets the time step.
        /// </summary>
        /// <value>The time step.</value>
        [Browsable(false)]
        public int TimeStep { get; set; } = 0;

        /// <summary>
        /// Gets or sets the unit infos.
        /// </summary>
        /// <value>The unit infos.</value>
        [JsonIgnore]
        [Browsable(false)]
        public UnitInfo[]? UnitInfos { get; set; } = null;

        /// <summary>
        /// Gets or sets a value indicating whether [display unit].
        /// </summary>
        /// <value><c>true</c> if [display unit]; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        public bool DisplayUnit { get; set; } = true;

        #endregion
    }
}
