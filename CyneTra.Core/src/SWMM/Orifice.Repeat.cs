/*
 * Represents one orifice link of a SWMM network: its identity and topology, the hydraulic and
 * cross-section inputs edited through a property grid, and read-only text views of simulation
 * results. Results come from two sources that are set from outside. Output is a list of
 * per-time-step dictionaries keyed by parameter name, and Summary is an array of maximum values
 * read by position. The output and summary properties format these values as strings, with a unit
 * suffix taken from FlowUnit or, when supplied, from UnitInfos. Result and runtime members are
 * marked JsonIgnore and left out of serialization.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Editor;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;

namespace CyneTra.Core.SWMM
{
    public class Orifice : IAsset
    {
        [Browsable(false), JsonIgnore]
        public ElementInfo ElmInfo { get; set; }

        // ------(ID)------ 
        [Category("(ID)"),ReadOnly(true), DisplayName("Orifice ID")]
        public string AssetId { get; set; }

        [Category("(ID)")]
        public string Description { get; set; }

        [Category("(ID)")]
        public string Tag { get; set; }

        /// <summary>
        /// Holds one dictionary per time step, mapping parameter names such as "Flow" or "Depth" to
        /// values; TimeStep selects which entry the output properties read.
        /// </summary>
        [Browsable(false), JsonIgnore]
        public List<Dictionary<string, float>> Output { get; set; }

        /// <summary>
        /// Read by fixed position: 0 is the maximum flow, 1 its time, 2 the maximum velocity and 4
        /// the maximum depth, as used by the summary properties below.
        /// </summary>
        [Browsable(false), JsonIgnore]
        public double[] Summary { get; set; }

        [Browsable(false)]
        public virtual List<Vertix> Points { get; set; }

        /// <summary>
        /// Stored as an int and cast to SWMMFlowUnit for the flow unit label; values below 3 select
        /// feet-based units for depth, velocity and volume, and any other value selects metric
        /// units.
        /// </summary>
        [Browsable(false)]
        public int FlowUnit { get; set; }

        [Category("(ID)"), ReadOnly(true), DisplayName("Active")]
        public bool Active { get; set; } = true;


        // ------ Network Topology ------

        [Browsable(false)]
        public int NetworkIndex { get; set; } = -1;

        [Browsable(false)]
        public int TimeStep { get; set; } = 0;

        public void SetTimeStep(int nTimeStep)
        {
            TimeStep = 0; // only one time-step for the network
        }
        public void SetFlowUnit(int nFlowUnit)
        {
            FlowUnit = nFlowUnit;
        }

        /// <summary>
        /// When set, its entries override the default unit labels, with index 0 used for flow
        /// values and index 1 for volume; null keeps the labels derived from FlowUnit.
        /// </summary>
        [JsonIgnore, Browsable(false)]
        public UnitInfo[] UnitInfos { get; set; } = null;
        [Browsable(false)]
        public bool DisplayUnit { get; set; } = true;
        public void SetDisplayUnit(bool displayUnit)
        {
            DisplayUnit = displayUnit;
        }

        /// <summary>
        /// Looks up sParameter at the current TimeStep and appends a space and sUnit when
        /// DisplayUnit is true, so a Flow of 1.5 with unit "cfs" gives "1.5 cfs". An inactive
        /// orifice, a TimeStep outside Output, or a missing key gives null, because the
        /// KeyNotFoundException is caught.
        /// </summary>
        public string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
        {
            if (!Active) return null;
            if (TimeStep < 0 || Output == null || Output.Count <= TimeStep) return null;
            try
            {
                return Output[TimeStep][sParameter].ToString() + (DisplayUnit?" " + sUnit:"");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Numeric counterpart of the string lookup: the same checks return 0 instead of null, so
        /// callers cannot tell a missing value from a real zero.
        /// </summary>
        public double GetOutputValue(string sParameter)
        {
            if (!Active) return 0;
            if (TimeStep < 0 || Output == null || Output.Count <= TimeStep) return 0;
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
        /// The three flags are constants: an orifice is always a link, never a node or an area.
        /// </summary>
        [JsonIgnore, Browsable(false)]
        public bool IsNode
        {
            get { return false; }
        }

        [JsonIgnore, Browsable(false)]
        public bool IsArea
        {
            get { return false; }
        }

        [JsonIgnore, Browsable(false)]
        public bool IsLink
        {
            get { return true; }
        }


        // ------ Group 1: Geometry ------
        [Category("1: Geometry"), ReadOnly(true), DisplayName("From")]
        [Editor(typeof(UpstreamPicker), typeof(UITypeEditor))]
        public virtual string FromNodeId { get; set; }

        [Category("1: Geometry"), ReadOnly(true), DisplayName("To")]
        [Editor(typeof(DownstreamPicker), typeof(UITypeEditor))]
        public virtual string ToNodeId { get; set; }

        // ------ Group 2: Hydraulic ------
        [Category("2: Hydraulic"),DisplayName("Type")]
        public OrificeType Type { get; set; }

        [Category("2: Hydraulic"), DisplayName("Discharge Coefficient")]
        [Description("Discharge coefficient (unitless).")]
        public double Coefficient { get; set; } = 0.65;

        [Category("2: Hydraulic"), DisplayName("Inlet Offset")]
        [Description("Amount that a Side Orifice’s bottom or the position of a Bottom Orifice is offset above the invert of inlet node (ft or m).")]
        public double Offset { get; set; }

        [Category("2: Hydraulic"), DisplayName("Flap Gate")]
        [Description("Wether a flap gate prevents reverse flow.")]
        public bool Gated { get; set; } = false;

        [Category("2: Hydraulic"), DisplayName("Time to Open/Close")]
        [Description("Time in decimal hours to open a fully closed orifice (or close a fully open one). Use 0 if the orifice can open/close instantaneously.")]
        public double OpenRate { get; set; } = 0;

        // ------ Group 3: Cross Section ------
        [Category("3: Cross Section"), DisplayName("Shape")]
        public OrificeShape Shape { get; set; } = OrificeShape.CIRCULAR;

        [Category("3: Cross Section")]
        [DisplayName("Height")]
        public double Height { get; set; }

        [Category("3: Cross Section")]
        [DisplayName("Width")]
        public double Width { get; set; }


        // ------ Output ------


        [Category("Output"), ReadOnly(true), JsonIgnore]
        public virtual string Flow
        {
            get {

                // Uses the lowercased SWMMFlowUnit name by default, replaced by UnitInfos[0]
                // whenever unit infos are set.
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return GetOutputValue("Flow", 2, sUnit); }
        }

        [Category("Output"), ReadOnly(true), JsonIgnore]
        public virtual string Depth
        {
            get {
                string sUnit = (FlowUnit < 3) ? "ft" : "m";
                return GetOutputValue("Depth", 2, sUnit); 
            }
        }

        [Category("Output"), ReadOnly(true), JsonIgnore]
        public virtual string Velocity
        {
            get {
                string sUnit = (FlowUnit < 3) ? "ft/s" : "m/s";
                return GetOutputValue("Velocity", 2, sUnit); 
            }
        }

        [Category("Output"), ReadOnly(true), JsonIgnore]
        public virtual string Volume
        {
            get {
                string sUnit = (FlowUnit < 3) ?"ft3" : "m3";
                if (UnitInfos != null) sUnit = UnitInfos[1].Unit;
                return GetOutputValue("Volume", 2, sUnit); 
            }
        }

        [Category("Output"), ReadOnly(true), JsonIgnore]
        public virtual string Capacity
        {
            get {
                string sUnit = "";
                return GetOutputValue("Capacity", 2, sUnit); 
            }
        }

        [Category("Output"), ReadOnly(true), JsonIgnore]
        public virtual string Quality
        {
            get
            {
                if (!Active) return "";
                if (TimeStep < 0 || Output == null || Output.Count <= TimeStep) return "";
                Dictionary<string, float> linkVals = Output[TimeStep];
                // A dictionary with no more entries than SWMM_Link_Output_Count has nothing past
                // the standard link values, so the result is empty.
                if (linkVals == null || linkVals.Count <= SWMMModelInfo.SWMM_Link_Output_Count) return "";
                try
                {
                    string outStr = "";
                    // Keys from position SWMM_Link_Output_Count onward, in the dictionary's
                    // enumeration order, are joined as "name: value" pairs with single spaces
                    // between them, each rounded to two decimals. With a count of 5 and keys A and
                    // B at positions 5 and 6 holding 1.234 and 2.5, the result is "A: 1.23 B:
                    // 2.5".
                    List<string> keys = Enumerable.ToList(linkVals.Keys);
                    for (int i = SWMMModelInfo.SWMM_Link_Output_Count; i < linkVals.Count; i++)
                    {
                        string s = keys[i];
                        if (string.IsNullOrEmpty(outStr))
                            outStr = s + ": " + Math.Round(linkVals[s], 2).ToString();
                        else
                            outStr = outStr + " " + s + ": " + Math.Round(linkVals[s], 2).ToString();
                    }
                    return outStr;

                }
                catch
                {
                    return "";
                }
            }
        }

        // ------ Summary ------
        string GetSummaryValue(int nIndex, int nDecimal = 2, string sUnit = "")
        {
            // Formats Summary[nIndex] with the optional unit suffix and returns null for an
            // inactive orifice or an index past the end. A negative index throws
            // IndexOutOfRangeException, which the catch also turns into null.
            if (!Active) return null;
            if (Summary == null || Summary.Length <= nIndex) return null;
            try
            {
                return Summary[nIndex].ToString() + (DisplayUnit ? " " + sUnit : "");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the string version it does not check Active, so MaxFlowTime reads the stored time
        /// even for an inactive orifice; a missing array or an out-of-range index gives 0.
        /// </summary>
        public double GetSummaryValue(int nIndex)
        {
            if (Summary == null || Summary.Length <= nIndex) return 0;
            try
            {
                return Summary[nIndex];
            }
            catch
            {
                return 0;
            }
        }

        [Category("Summary"), ReadOnly(true), DisplayName("Max Flow"), JsonIgnore]
        public virtual string MaxFlow
        {
            get {
                string sUnit = ((SWMMFlowUnit)FlowUnit).ToString().ToLower();
                if (UnitInfos != null) sUnit = UnitInfos[0].Unit;
                return GetSummaryValue(0, 2, sUnit); 
            }
        }

        [Category("Summary"), ReadOnly(true), DisplayName("Max Flow Time"), JsonIgnore]
        public virtual string MaxFlowTime
        {
            get {
                // Summary slot 1 holds the time of maximum flow; a value of zero or below is shown
                // as null, and any other value is formatted by GetSWMMTime.
                double mfTime = GetSummaryValue(1);
                if (mfTime <= 0) return null;
                return SWMMModelInfo.GetSWMMTime(mfTime);
            }
        }

        [Category("Summary"), ReadOnly(true), DisplayName("Max. Velocity"), JsonIgnore]
        public virtual string MaxVelocity
        {
            get
            {
                string sUnit = (FlowUnit < 3) ? "ft/s" : "m/s";
                return GetSummaryValue(2, 2, sUnit); 
            }
        }

        [Category("Summary"), ReadOnly(true), DisplayName("Max. Water Depth"), JsonIgnore]
        public virtual string MaxDepth
        {
            get {
                string sUnit = (FlowUnit < 3) ? "ft" : "m";
                return GetSummaryValue(4, 2, sUnit);
            }
        }

    }

}
