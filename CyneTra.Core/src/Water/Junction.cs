/*
 * Models one junction node of a water network: its identity, position, hydraulic and water-quality
 * inputs, up to ten demand/pattern pairs, and the results later attached to it from hydraulic,
 * fire-flow, isolation, MSX and surge runs. Demand categories loaded into the Category list are
 * folded into the flat Demand2..Demand10 slots by ConvertDemand, and those flat slots are what
 * HasDemand, AllDemand and JSON serialization see. Results are kept as raw numbers (Output per
 * time step, the 12-slot Summary, the fire-flow and surge fields). Read-only string properties
 * show them and append a unit chosen from FlowUnit, PUnit, UnitInfos and DisplayUnit. Active,
 * TimeStep and the unit fields must be set before those strings are read, because every getter
 * recomputes from them.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using CyneTra.Core.Water;

namespace CyneTra.Core.Water
{
    /// <summary>
    /// The attributes serve two consumers. ComponentModel attributes (Category, DisplayName,
    /// Browsable, ReadOnly, TypeConverter) shape how a property grid shows the node, and the
    /// numeric prefixes in the category names make the groups sort in order. Json attributes decide
    /// which members are serialized and under which keys.
    /// </summary>
    public class Junction : CyneTra.Core.Common.INode
    {
        #region Navigation


        [Browsable(false), JsonIgnore]
        public CyneTra.Core.Info.ElementInfo ElmInfo { get; set; }


        #endregion

        /// <summary>
        /// The key is a Guid assigned in the constructor, so every new junction already has a
        /// unique UID before it is stored anywhere.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity), Browsable(false), JsonIgnore]
        public virtual System.Guid UID { get; set; }
        /// <summary>
        /// The grid shows the ID as read-only, and its length is limited to 64 characters by the
        /// data annotation.
        /// </summary>
        [Category("(ID)"), DisplayName("Junction ID"), StringLength(64), ReadOnly(true)]
        public string AssetId { get; set; }
        [Category("(ID)")]
        public string Description { get; set; }

		[Browsable(false)]
		public int NetworkIndex { get; set; }

		#region Input

		/// <summary>
		/// Coordinates are displayed but read-only in the grid.
		/// </summary>
		[Category("1: Geometry"), ReadOnly(true)]
		public double X { get; set; }

		[Category("1: Geometry"), ReadOnly(true)]
        public double Y { get; set; }

		/// <summary>
		/// Holds one dictionary per simulated time step, keyed by result name. GetOutputValue reads
		/// entry [TimeStep] with the keys Demand, Head, Pressure and Quality. It is not serialized,
		/// so results exist only while attached in memory.
		/// </summary>
		[Browsable(false), JsonIgnore]
		public List<Dictionary<string, float>> Output { get; set; } //nTimeStep, amount

		/// <summary>
		/// Read by fixed index: 0/1 are min/max demand, 2/3 min/max head, 4/5 min/max pressure, 6/7
		/// min/max quality, and 8 to 11 are the averages of demand, head, pressure and quality.
		/// </summary>
		[Browsable(false), JsonIgnore]
		public double[] Summary { get; set; } //12 items

		#region [1] - Hydraulic Static Section(@[Category("2: Hydraulic")])

		/// <summary>
		/// junction or tank elevation.
		/// </summary>
		[Category("2: Hydraulic")]
		[Description("Elevation of the junction (ft or m).")]
		virtual public float Elevation { get; set; }

		/// <summary>
		/// EmitFlowCoeff.
		/// </summary>
		[Category("2: Hydraulic")]
		[DisplayName("Emitter Coefficient")]
		[Description("Flow coefficient, flow units at 1 psi (1 meter) pressure drop.")]
		virtual public float EmitFlowCoeff { get; set; }

		#endregion


		#region [1] - Demand DB Section
		/// <summary>
		/// Alias of Demand1. It is JsonIgnore and hidden, so the value is serialized once, through
		/// Demand1 under the key BaseDemand, without a duplicate key.
		/// </summary>
		[Category("3: Demand")]
		[DisplayName("Base Demand"), JsonIgnore, Browsable(false)]
		virtual public float BaseDemand { get => Demand1; set => Demand1 = value; }

		/// <summary>
		/// Sums all ten slots. For example, Demand1 = 5 and Demand2 = 2.5 with the rest at zero
		/// gives 7.5. Negative slot values reduce the total.
		/// </summary>
		[Category("3: Demand"), Browsable(false), JsonIgnore]
		virtual public float AllDemand 
		{
			get 
			{
				return Demand1 + Demand2 + Demand3 + Demand4 + Demand5 + Demand6 + Demand7 + Demand8 + Demand9 + Demand10;
			}
		}

		/// <summary>
		/// Resets the node to no demand. All ten demand slots become 0, all patterns and the base
		/// demand name become empty strings (not null), and the category list is emptied.
		/// </summary>
		public void ClearDemand()
        {
            // The list is emptied but kept, so a non-null Category stays non-null after this call.
            if (this.Category != null)
                this.Category.Clear();

			BaseDemandName = "";
			Demand1 = 0;
			Pattern1 = "";
            Demand2 = 0;
            Pattern2 = "";
            Demand3 = 0;
            Pattern3 = "";
            Demand4 = 0;
            Pattern4 = "";
            Demand5 = 0;
            Pattern5 = "";
            Demand6 = 0;
            Pattern6 = "";
            Demand7 = 0;
            Pattern7 = "";
            Demand8 = 0;
            Pattern8 = "";
            Demand9 = 0;
            Pattern9 = "";
            Demand10 = 0;
            Pattern10 = "";
        }

        /// <summary>
        /// Moves the loaded demand categories into the flat slots 2 to 10 and then drops the list.
        /// Demand1/Pattern1, the base demand, is never touched here.
        /// </summary>
        public void ConvertDemand()
        {
            // A null list means there is nothing to convert, which is also the state this method
            // leaves behind, so calling it twice is harmless.
            if (this.Category == null)
                return;

            int vCount = this.Category.Count;
            // An empty list is set to null so that it ends in the same state as after a real
            // conversion.
            if (vCount < 1)
            {
                this.Category = null;
                return;
            }

            // Entry i goes to slot i + 2, so three categories fill Demand2..Demand4 and leave
            // Demand5..Demand10 with whatever they held before. Entries from index 9 on match no
            // branch, and they are lost when the list is cleared below.
            for (int i = 0; i < vCount; i++)
            {
                if (i == 0)
                {
                    Demand2 = this.Category[i].Demand;
                    Pattern2 = this.Category[i].Pattern;
                }
                else if (i == 1)
                {
                    Demand3 = this.Category[i].Demand;
                    Pattern3 = this.Category[i].Pattern;
                }
                else if (i == 2)
                {
                    Demand4 = this.Category[i].Demand;
                    Pattern4 = this.Category[i].Pattern;
                }
                else if (i == 3)
                {
                    Demand5 = this.Category[i].Demand;
                    Pattern5 = this.Category[i].Pattern;
                }
                else if (i == 4)
                {
                    Demand6 = this.Category[i].Demand;
                    Pattern6 = this.Category[i].Pattern;
                }
                else if (i == 5)
                {
                    Demand7 = this.Category[i].Demand;
                    Pattern7 = this.Category[i].Pattern;
                }
                else if (i == 6)
                {
                    Demand8 = this.Category[i].Demand;
                    Pattern8 = this.Category[i].Pattern;
                }
                else if (i == 7)
                {
                    Demand9 = this.Category[i].Demand;
                    Pattern9 = this.Category[i].Pattern;
                }
                else if (i == 8)
                {
                    Demand10 = this.Category[i].Demand;
                    Pattern10 = this.Category[i].Pattern;
                }
            }
            // The list is cleared and then released, so after conversion only the flat fields
            // carry the category data.
            this.Category.Clear();
            this.Category = null;
        }

        /// <summary>
        /// Only a strictly positive slot counts. A junction whose slots are all zero or negative
        /// reports no demand.
        /// </summary>
        public bool HasDemand()
        {
            if (Demand1 > 0)
                return true;
            else if (Demand2 > 0)
                return true;
            else if (Demand3 > 0)
                return true;
            else if (Demand4 > 0)
                return true;
            else if (Demand5 > 0)
                return true;
            else if (Demand6 > 0)
                return true;
            else if (Demand7 > 0)
                return true;
            else if (Demand8 > 0)
                return true;
            else if (Demand9 > 0)
                return true;
            else if (Demand10 > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Returns the property names of the demand slots beyond the categories in use, presumably
        /// for the editor to hide. Slot 1 is the base demand, so a category count of n keeps slots
        /// 1 to n + 1 visible.
        /// </summary>
        public static HashSet<string> GetHiddenFields(int nDmdCatCount)
        {
            // At ten or more nothing is hidden, and the result is null rather than an empty set,
            // so callers must check for null.
            if (nDmdCatCount >= 10)
                return null;

            HashSet<string> set = new HashSet<string>();
            // With nDmdCatCount = 3 the loop runs i = 4..10 and adds Demand4..Demand10 and
            // Pattern4..Pattern10, 14 names in total. With 0 it adds all 20 names.
            for (int i = nDmdCatCount + 1; i <= 10; i++)
            {
                set.Add("Demand" + i.ToString());
                set.Add("Pattern" + i.ToString());
            }

            return set;
        }

        /// <summary>
        /// Alias of Pattern1. It is JsonIgnore, so the pattern is serialized once, via Pattern1
        /// under the key Pattern.
        /// </summary>
        [Category("3: Demand"), DisplayName("Base Demand Pattern"), JsonIgnore, Browsable(false)]
		virtual public string Pattern { get => Pattern1; set => Pattern1 = value; }


        /// <summary>
        /// Cleared to an empty string by ClearDemand.
        /// </summary>
        [Category("3: Demand"), DisplayName("Base Demand Name"), Browsable(false)]
        virtual public string BaseDemandName { get; set; }

        /// <summary>
        /// Demand Category.
        /// </summary>
        [Category("3: Demand"), DisplayName("Demand Categories"), Browsable(false), TypeConverter(typeof(CategoryListConverter))]
		virtual public List<Category> Category { get; set; }


        /// <summary>
        /// Base Demand.
        /// </summary>
        [Category("3: Demand"), DisplayName("Demand  1"), JsonProperty("BaseDemand"), Description("Water demand in flow units.")]
		public float Demand1 { get; set; }

		/// <summary>
		/// Base Demand Pattern.
		/// </summary>
		[Category("3: Demand"), DisplayName("Demand  1 Pattern"), JsonProperty("Pattern"), Description("Water demand pattern.")]
		[TypeConverter(typeof(CyneTra.Editor.BaseStringConverter))]
		public string Pattern1 { get; set; }


		/// <summary>
		/// Demand Category 1.
		/// </summary>
		[Category("3: Demand"), DisplayName("Demand  2"), JsonProperty("D2")]
		public float Demand2 { get; set; }
		/// <summary>
		/// Slots 2 to 10 are serialized under the short keys D2/P2 through D10/P10. Renaming these
		/// properties leaves stored JSON readable, but changing the JsonProperty names does not.
		/// </summary>
		[Category("3: Demand"), DisplayName("Demand  2 Pattern"), JsonProperty("P2")]
		[TypeConverter(typeof(CyneTra.Editor.BaseStringConverter))]
		public string Pattern2 { get; set; }



		/// <summary>
		/// Demand Category 2.
		/// </summary>
		[Category("3: Demand"), DisplayName("Demand  3"), JsonProperty("D3")]
		public float Demand3 { get; set; }
		[Category("3: Demand"), DisplayName("Demand  3 Pattern"), JsonProperty("P3")]
		[TypeConverter(typeof(CyneTra.Editor.BaseStringConverter))]
		public string Pattern3 { get; set; }



		/// <summary>
		/// Demand Category 3.
		/// </summary>
		[Category("3: Demand"), DisplayName("Demand  4"), JsonProperty("D4")]
		public float Demand4 { get; set; }
		[Category("3: Demand"), DisplayName("Demand  4 Pattern"), JsonProperty("P4")]
		[TypeConverter(typeof(CyneTra.Editor.BaseStringConverter))]
		public string Pattern4 { get; set; }



		/// <summary>
		/// Demand Category 4.
		/// </summary>
		[Category("3: Demand"), DisplayName("Demand  5"), JsonProperty("D5")]
		public float Demand5 { get; set; }
		[Category("3: Demand"), DisplayName("Demand  5 Pattern"), JsonProperty("P5")]
		[TypeConverter(typeof(CyneTra.Editor.BaseStringConverter))]
		public string Pattern5 { get; set; }



		/// <summary>
		/// Demand Category 5.
		/// </summary>
		[Category("3: Demand"), DisplayName("Demand  6"), JsonProperty("D6")]
		public float Demand6 { get; set; }
		[Category("3: Demand"), DisplayName("Demand  6 Pattern"), JsonProperty("P6")]
		[TypeConverter(typeof(CyneTra.Editor.BaseStringConverter))]
		public string Pattern6 { get; set; }


		/// <summary>
		/// Demand Category 6.
		/// </summary>
		[Category("3: Demand"), DisplayName("Demand  7"), JsonProperty("D7")]
		public float Demand7 { get; set; }
		[Category("3: Demand"), DisplayName("Demand  7 Pattern"), JsonProperty("P7")]
		[TypeConverter(typeof(CyneTra.Editor.BaseStringConverter))]
		public string Pattern7 { get; set; }


		/// <summary>
		/// Demand Category 7.
		/// </summary>
		[Category("3: Demand"), DisplayName("Demand  8"), JsonProperty("D8")]
		public float Demand8 { get; set; }
		[Category("3: Demand"), DisplayName("Demand  8 Pattern"), JsonProperty("P8")]
		[TypeConverter(typeof(CyneTra.Editor.BaseStringConverter))]
		public string Pattern8 { get; set; }



		/// <summary>
		/// Demand Category 8.
		/// </summary>
		[Category("3: Demand"), DisplayName("Demand  9"), JsonProperty("D9")]
		public float Demand9 { get; set; }
		[Category("3: Demand"), DisplayName("Demand  9 Pattern"), JsonProperty("P9")]
		[TypeConverter(typeof(CyneTra.Editor.BaseStringConverter))]
		public string Pattern9 { get; set; }



		/// <summary>
		/// Demand Category 9.
		/// </summary>
		[Category("3: Demand"), DisplayName("Demand 10"), JsonProperty("D10")]
		public float Demand10 { get; set; }
		[Category("3: Demand"), DisplayName("Demand 10 Pattern"), JsonProperty("P10")]
		[TypeConverter(typeof(CyneTra.Editor.BaseStringConverter))]
		public string Pattern10 { get; set; }
		#endregion

		#region [1] - Water Quality Section
		
		/// <summary>
		/// Initial water quality condition at the junction.
		/// </summary>      
		[Category("4: Water Quality"), DisplayName("Init. Quality"), Description("Water quality level at the junction at the start of the simulation period. Can be left blank if no water quality analysis is being made or if the level is zero.")]
		virtual public float? InitQuality { get; set; }

			/// <summary>
			/// Source type.
			/// </summary>      
		[Category("4: Water Quality"), DisplayName("Source Type"), Description("A modifier for Source Quality in the Water Quality Simulation Model to indicate that it's value is a Concentration, a Mass booster, a SetPoint, or FlowPaced.")]
		virtual public SourceType? SourceType { get; set; }

		/// <summary>
		/// Source quality.
		/// </summary>      
		[Category("4: Water Quality"), DisplayName("Source Quality"), Description("Quality of any water entering the network at this location.")]
		virtual public float? SourceQuality { get; set; }

    	/// <summary>
    	/// Source quality pattern.
    	/// </summary>      
		[Category("4: Water Quality"), DisplayName("Source Pattern"), Description("The ID of the time pattern used to characterize time variation in Water Quality.")]
		virtual public string SourcePatternId { get; set; }


		#endregion

		#endregion


		#region Output

		/// <summary>
		/// FlowUnit also selects the length units. Values ordered before L_S give ft and ft/s, and
		/// all others give m and m/s. Its lowercased enum name is used as the flow unit text.
		/// </summary>
		[Browsable(false)]
		public FlowUnit FlowUnit { get; set; }
		public void SetTimeStep(int nTimeStep)
		{
			TimeStep = 0;
		}
		/// <summary>
		/// These setters are plain assignments. The display getters read the fields on every get,
		/// so a new unit shows on the next read.
		/// </summary>
		public void SetFlowUnit(FlowUnit nFlowUnit)
		{
			FlowUnit = nFlowUnit;
		}
		public void SetDisplayUnit(bool displayUnit)
		{
			DisplayUnit = displayUnit;
		}

		[Browsable(false)]
		public PressureUnit PUnit { get; set; }
		public void SetPressureUnit(PressureUnit nPressureUnit)
		{
			PUnit = nPressureUnit;
		}
		/// <summary>
		/// Formats the value of one result at the current TimeStep, appending sUnit after a space
		/// when DisplayUnit is true, for example "52.3 psi". It returns null whenever no value can
		/// be read.
		/// </summary>
		public string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "")
		{
			// Inactive junctions show no result.
			if (!Active)
				return null;
			// TimeStep must index an existing step. With 25 steps, TimeStep 24 reads the last one
			// and TimeStep 25 falls through to null.
			if (TimeStep >= 0 && Output != null && Output.Count > TimeStep)
			{
				try
				{
					// A missing key throws KeyNotFoundException inside the dictionary indexer, and
					// the catch turns that into null.
					return Output[TimeStep][sParameter].ToString() + (DisplayUnit ? " " + sUnit : "");
				}
				catch
				{
					return null;
				}
			}
			return null;
		}
		/// <summary>
		/// Numeric twin of the string overload. It returns 0 for an inactive node, an out-of-range
		/// step or a missing key, so callers cannot tell 0 from "no result".
		/// </summary>
		public float GetOutputValue(string sParameter)
        {
			if (!Active)
				return 0;
			if (TimeStep >= 0 && Output != null && Output.Count > TimeStep)
			{
				try
				{
					return Output[TimeStep][sParameter];
				}
				catch
				{
					return 0;
				}
			}
			return 0;
		}
		#region Fire flow

		/// <summary>
		/// Copies every result field of the record onto the node and stores the scenario name in
		/// FFZone. The display properties below format these fields.
		/// </summary>
		public void SetFireflowResult(string sZone, CyneTra.Core.Info.FireflowRecord pRec)
		{
			FFZone = sZone;
			FireflowDemand = pRec.FireflowDemand;
			FireAvailableFlow = pRec.FireAvailableFlow;
			StaticPress = pRec.StaticPressure;
			ResPress = pRec.ResPress;
			MFFlow = pRec.MFFlow;
			FireSaftyRating = pRec.FireSaftyRating;
			CJnt = pRec.CJnt;
			CPress = pRec.CPress;
			MaxFFCPress = pRec.MaxFFCPress;
			MinPressTime = pRec.MinPressTime;
			CPipe = pRec.CPipe;
			CVel = pRec.CVel;
			MaxFFCVel = pRec.MaxFFCVel;
			MaxVelTime = pRec.MaxVelTime;
			LimitingValue = pRec.LimitingValue;
			LimitExceeded = pRec.LimitExceeded;
		}
		/// <summary>
		/// Numbers go to 0, strings to "", and MFFlow to null, so the display properties show
		/// blanks. FireflowDemand becomes 0 rather than the constructor's 1000, so SatisfyRequire
		/// is false and FFPercent is 0 until a new result is set.
		/// </summary>
		public void ClearFireflowResult()
		{
			FFZone = "";
			FireflowDemand = 0;
			FireAvailableFlow = 0;
			CJnt = "";
			MFFlow = null;
			FireSaftyRating = "";
			StaticPress = 0;
			ResPress = 0;
			CPress = 0;
			MaxFFCPress = 0;
			MinPressTime = "";
			CPipe = "";
			CVel = 0;
			MaxFFCVel = 0;
			MaxVelTime = "";
			LimitingValue = "";
			LimitExceeded = "";
		}
		// isolate
		public void ClearIsolationResult()
		{
			// Null makes IsolationChange display an empty string.
			IsolatePressChange = null;
		}

		// System Safety 
		[Category("System Safety"), DisplayName("Fire Flow Scenario"), ReadOnly(true), Description("Specifies the fire flow scenario to which this result belongs.")]
		virtual public string FFZone { get; set; }

		/// <summary>
		/// Raw value, hidden in the grid. StaticPressure is its formatted view.
		/// </summary>
		[Browsable(false)]
		virtual public float StaticPress { get; set; }

		[Category("System Safety"), DisplayName("Static Pressure"), ReadOnly(true), Description("The pressure calculated for the system demand at the fire flow simulation timestep.")]
		[JsonIgnore]
		virtual public string StaticPressure
        {
            get
            {
                // Zero is shown as blank, so an actual zero pressure looks the same as no result.
                if (StaticPress == 0)
                    return "";
                else
				{
					// The PUnit enum name is used verbatim as the unit label.
					var pu = PUnit.ToString();
					return StaticPress.ToString() + (DisplayUnit ? " " + pu : "");
                }
			}
        }

		[Browsable(false)]
		virtual public float FireflowDemand { get; set; }

		[Category("System Safety"), DisplayName("Required Fire Flow"), ReadOnly(true), Description("Fire flow demand required during a fire event.")]
		[JsonIgnore]
		virtual public string FireflowDmd
        {
            get
            {
				// Unlike the pressure views, this always shows a number, including "0" after
				// ClearFireflowResult.
				var u = FlowUnit.ToString().ToLower();
				return FireflowDemand.ToString() + (DisplayUnit ? " " + u : "");
			}
        }

		[Browsable(false)]
		virtual public float ResPress { get; set; }

		[Category("System Safety"), DisplayName("Residual Pressure"), ReadOnly(true), Description("The pressure calculated for the Required Fire Flow at the current junction or hydrant.")]
		[JsonIgnore]
		virtual public string FireResPressure
		{
			get
			{
				if (ResPress == 0)
					return "";
				else
				{
					var pu = PUnit.ToString();
					return ResPress.ToString() + (DisplayUnit ? " " + pu : "");
				}
			}
		}

		[Browsable(false)]
		virtual public float FireAvailableFlow { get; set; }
		
		[Category("System Safety"), DisplayName("Available Fire Flow"), ReadOnly(true), Description("The maximum flow available while maintaining the specified minimum pressure.")]
		[JsonIgnore]
		virtual public string AvailableFireflow
        {
            get
            {
				var u = FlowUnit.ToString().ToLower();
				return FireAvailableFlow.ToString() + (DisplayUnit ? " " + u : "");
			}
        }

		[Category("System Safety"), DisplayName("Satisfies Required Fire Flow"), ReadOnly(true), Description("Indicates whether the Available Fire Flow meets the Required Fire Flow. The calculated maximum fire flow is used as the available fire flow.")]
		[JsonIgnore]
		virtual public bool SatisfyRequire
        {
            // The required flow must be positive, the available flow must reach it, and MFFlow
            // must be non-zero and not below it. For example, demand 1000, available 1200 and
            // MFFlow 900 fail the third test. When MFFlow is null, both lifted comparisons are
            // false, so only the first two tests decide.
            get
            {
				if (FireflowDemand <= 0)
					return false;
				if (FireAvailableFlow < FireflowDemand)
					return false;
				if (MFFlow == 0 || MFFlow < FireflowDemand)
					return false;
				return true;
            }
        }

		[Category("System Safety"), DisplayName("% of Required Fire Flow"), ReadOnly(true), Description("Percentage of the Required Fire Flow met by the available fire flow. The calculated maximum fire flow is used as the available fire flow.")]
		[JsonIgnore]
		virtual public float FFPercent
        {
            // MFFlow, when present, replaces FireAvailableFlow as the available flow. For example,
            // MFFlow 850 and demand 1000 give 100 × 850 / 1000 = 85.0. A non-positive flow or
            // demand gives 0.
            get
            {
				var m_flow = FireAvailableFlow;
				if (MFFlow != null) m_flow = (float)MFFlow;

				if (m_flow <= 0 || FireflowDemand <= 0)
					return 0;

				var p = 100.0f * m_flow / FireflowDemand;
				// The float converts to double for Math.Round to one decimal, so 66.666 becomes
				// 66.7.
				return (float)Math.Round(p,1);
            }
        }

		[Category("System Safety"), DisplayName("Safety Rating"), ReadOnly(true), Description("The safety rating based on fire flow availability. See the System Safety Categories tab in the Fire Flow Options dialog.")]
		virtual public string FireSaftyRating { get; set; }

		/// <summary>
		/// Holds the critical junction's identifier as text, not a reference to a node.
		/// </summary>
		[Category("System Safety"), DisplayName("Critical Junction"), ReadOnly(true), Description("The junction with the lowest pressure among the monitoring junctions.")]
		virtual public string CJnt { get; set; }

		[Browsable(false)]
		virtual public float CPress { get; set; }
		
		[Category("System Safety"), DisplayName("Critical Pressure @ Avail. FF"), ReadOnly(true), Description("The minimum pressure among the monitoring junctions at available flow.")]
		[JsonIgnore]
		virtual public string CPressure
        {
            get
            {
				// As with the other pressures, zero displays as blank.
				if (CPress == 0)
					return "";
				else
				{
					var pu = PUnit.ToString();
					return CPress.ToString() + (DisplayUnit ? " " + pu : "");
				}
			}
        }

		[Category("System Safety"), DisplayName("Critical Pipe"), ReadOnly(true), Description("The pipe with the highest velocity at available flow among the monitoring pipes.")]
		virtual public string CPipe { get; set; }

		[Browsable(false)]
		virtual public float CVel { get; set; }
		
		[Category("System Safety"), DisplayName("Critical Velocity @ Avail. FF"), ReadOnly(true), Description("The maximum velocity among the monitoring pipes at available flow.")]
		[JsonIgnore]
		virtual public string CVelocity
        {
            get
            {
				if (CVel == 0)
					return "";
				else
				{
					// The velocity unit follows the same FlowUnit ordering as head: ft/s before
					// L_S, m/s from L_S on.
					var u = (FlowUnit < FlowUnit.L_S) ? "ft/s" : "m/s";
					return CVel.ToString() + (DisplayUnit ? " " + u : "");
				}
			}
        }

		[Browsable(false)]
		virtual public float? MFFlow { get; set; }
		
		[Category("System Safety"), DisplayName("Maximum Fire Flow"), ReadOnly(true), Description("The maximum flow available while satisfying pressure or velocity constraints specified in the Fire Flow Options dialog.")]
		[JsonIgnore]
		virtual public string MaxFFlow
        {
            get
            {
                // Only null is blank here. A maximum fire flow of 0 still displays as "0" plus the
                // unit.
                if (MFFlow == null)
					return "";
				else
                {
					var u = FlowUnit.ToString().ToLower();
					return MFFlow.ToString() + (DisplayUnit ? " " + u : "");
				}
			}
        }

		[Browsable(false)]
		virtual public float MaxFFCPress { get; set; }
		
		[Category("System Safety"), DisplayName("Critical Pressure @ Max FF"), ReadOnly(true), Description("The minimum pressure among the monitoring junctions at maximum fire flow.")]
		[JsonIgnore]
		virtual public string MaxFFCritialPressure
        {
            get
            {
				if (MaxFFCPress == 0)
					return "";
				else
				{
					var pu = PUnit.ToString();
					return MaxFFCPress.ToString() + (DisplayUnit ? " " + pu : "");
				}
			}
        }

		[Browsable(false)]
		virtual public float MaxFFCVel { get; set; }

		[Category("System Safety"), DisplayName("Critical Velocity @ Max. FF"), ReadOnly(true), Description("The maximum velocity among the monitoring pipes at maximum fire flow.")]
		[JsonIgnore]
		virtual public string MaxFFCriticalVel
        {
            get
            {
				if (MaxFFCVel == 0)
					return "";
				else
				{
					var u = (FlowUnit < FlowUnit.L_S) ? "ft/s" : "m/s";
					return MaxFFCVel.ToString() + (DisplayUnit ? " " + u : "");
				}
			}
        }

		[Category("System Safety"), DisplayName("Min Pressure Time"), ReadOnly(true), Description("The timestep when the critical junction has the minimum pressure. Only available for the extended fire flow.")]
		virtual public string MinPressTime { get; set; }
		
		[Category("System Safety"), DisplayName("Max Velocity Time"), ReadOnly(true), Description("The timestep when the critical pipe has the maximum velocity. Only available for the extended fire flow.")]
		virtual public string MaxVelTime { get; set; }

		[Category("System Safety"), DisplayName("Limit Exceeded"), ReadOnly(true), Description("Indicates whether any monitoring pipes exceed the limiting velocity or any monitoring junctions fall below the limiting pressure.")]
		virtual public string LimitExceeded { get; set; }

		/// <summary>
		/// Initialized to "", so a new junction shows an empty value instead of null.
		/// </summary>
		[Category("System Safety"), DisplayName("Limiting Value"), ReadOnly(true), Description("Limiting velocity or pressure used when computing the maximum fire flow.")]
		virtual public string LimitingValue { get; set; } = "";
		#endregion

		#region Summary Result
		/// <summary>
		/// Reads the Demand entry of the current time step.
		/// </summary>
		[Category("5: Output"), ReadOnly(true), JsonIgnore]
		virtual public string Demand
		{
			get
			{
				var u = FlowUnit.ToString().ToLower();
				// When UnitInfos is set, its first entry's Unit overrides the FlowUnit name, so a
				// non-null array must hold at least one element.
				if (UnitInfos != null) u = UnitInfos[0].Unit;
				return GetOutputValue("Demand", 2, u);
			}
		}
		[Category("5: Output"), ReadOnly(true), JsonIgnore]
		virtual public string Head
		{
			get
			{ 
				// Head is a length, so its unit depends only on whether FlowUnit is ordered before
				// L_S.
				var u = (FlowUnit < FlowUnit.L_S) ? "ft" : "m"; 
				return GetOutputValue("Head", 2, u); 
			}
		}
		[Category("5: Output"), ReadOnly(true), JsonIgnore]
		virtual public string Pressure 
		{
			get
			{
				var u = PUnit.ToString();
				return GetOutputValue("Pressure", 2, u);
			}
		}
		[Category("5: Output"), ReadOnly(true), JsonIgnore]
		virtual public string Quality 
		{
			get
			{
				// When a trace result exists, it replaces the plain quality value entirely.
				if (TraceOutput != null && TraceOutput.Count > 0)
				{
					string rt = "";
					foreach (var v in TraceOutput)
					{
						// Each source is shown as "name: percent". For example, {R1: 60.5, T2:
						// 39.5} becomes "R1: 60.5% T2: 39.5%", with entries joined by single
						// spaces in dictionary order.
						var s = v.Key + ": " + Math.Round(v.Value, 2).ToString() + (DisplayUnit? "%" : "");
                        if (string.IsNullOrEmpty(rt))
                        {
							rt = s;
                        }
                        else
                        {
							rt = rt + " " + s;
                        }
					}
					return rt;
				}
				else
					return GetOutputValue("Quality", 2, "");
			}
		}
        #endregion

        #region Summary Result

        /// <summary>
        /// Formats Summary[nIndex] with the same null rules as GetOutputValue. A negative index
        /// throws IndexOutOfRangeException, which the catch turns into null.
        /// </summary>
        private string GetSummaryValue(int nIndex, int nDecimal = 2, string sUnit = "")
        {
			if (!Active)
				return null;
			if (Summary != null && Summary.Length > nIndex)
            {
                try
                {
					return Summary[nIndex].ToString() + (DisplayUnit ? " " + sUnit : "");
				}
                catch
				{
					return null;
				}
            }
			return null;
		}
		/// <summary>
		/// Numeric reader used by PressureDelta. It does not check Active and returns 0 when the
		/// slot is absent.
		/// </summary>
		public double GetSummaryValue(int nIndex)
        {
            if (Summary != null && Summary.Length > nIndex)
            {
                try
                {
                    return Summary[nIndex];
                }
                catch
                {
                    return 0;
                }
            }
            return 0.0;
        }
        /// <summary>
        /// The Min and Max views read slots 0 to 7, and the Avg views read slots 8 to 11. See the
        /// Summary slot layout.
        /// </summary>
        [Category("6: Summary"), DisplayName("Min. Demand"), JsonIgnore, ReadOnly(true)]
		virtual public string MinDemand
		{
			get
			{
				var u = FlowUnit.ToString().ToLower();
				if (UnitInfos != null) u = UnitInfos[0].Unit;
				return GetSummaryValue(0, 2, u);
			}
		}

		[Category("6: Summary"), DisplayName("Max. Demand"), JsonIgnore, ReadOnly(true)]
		virtual public string MaxDemand
		{
			get
			{
				var u = FlowUnit.ToString().ToLower();
				if (UnitInfos != null) u = UnitInfos[0].Unit;
				return GetSummaryValue(1, 2, u);
			}
		}

		[Category("6: Summary"), DisplayName("Avg. Demand"), JsonIgnore, ReadOnly(true)]
		virtual public string AvgDemand
		{
			get
			{
				var u = FlowUnit.ToString().ToLower();
				if (UnitInfos != null) u = UnitInfos[0].Unit;
				// Averages come after all min/max pairs, so average demand is slot 8, not slot 2.
				return GetSummaryValue(8, 2, u);
			}
		}

		[Category("6: Summary"), DisplayName("Min. Head"), JsonIgnore, ReadOnly(true)]
		virtual public string MinHead
		{
			get
			{
				var u = (FlowUnit < FlowUnit.L_S) ? "ft" : "m";
				return GetSummaryValue(2, 2, u);
			}
		}

		[Category("6: Summary"), DisplayName("Max. Head"), JsonIgnore, ReadOnly(true)]
		virtual public string MaxHead
		{
			get
			{
				var u = (FlowUnit < FlowUnit.L_S) ? "ft" : "m";
				return GetSummaryValue(3, 2, u);
			}
		}

		[Category("6: Summary"), DisplayName("Avg. Head"), JsonIgnore, ReadOnly(true)]
		virtual public string AvgHead
		{
			get
			{
				var u = (FlowUnit < FlowUnit.L_S) ? "ft" : "m";
				return GetSummaryValue(9, 2, u);
			}
		}

		[Category("6: Summary"), DisplayName("Min. Pressure"), JsonIgnore, ReadOnly(true)]
		virtual public string MinPressure
		{
			get
			{
				var u = PUnit.ToString();
				return GetSummaryValue(4, 2, u);
			}
		}

		[Category("6: Summary"), DisplayName("Max. Pressure"), JsonIgnore, ReadOnly(true)]
		virtual public string MaxPressure
		{
			get
			{
				var u = PUnit.ToString();
				return GetSummaryValue(5, 2, u);
			}
		}

		[Category("6: Summary"), DisplayName("Avg. Pressure"), JsonIgnore, ReadOnly(true)]
		virtual public string AvgPressure
		{
			get
			{
				var u = PUnit.ToString();
				return GetSummaryValue(10, 2, u);
			}
		}

		[Category("6: Summary"), DisplayName("Pressure Delta"), JsonIgnore, ReadOnly(true), Description("Calculated as Max Pressure − Min Pressure.")]
		virtual public string PressureDelta
        {
            get
            {
				var u = PUnit.ToString();
				// Uses slots 5 and 4. For example, max 65.4 and min 40.1 give 25.3. With no
				// Summary, both reads return 0 and the result is "0" plus the unit, even for an
				// inactive node.
				var d = GetSummaryValue(5) - GetSummaryValue(4);
				return Math.Round(d,2).ToString() + (DisplayUnit ? " " + u : ""); 
			}
        }

		[Category("6: Summary"), DisplayName("Min. Quality"), JsonIgnore, ReadOnly(true)]
		virtual public string MinQuality
		{
			// Quality values carry no unit text.
			get { var u = ""; return GetSummaryValue(6, 2, u); }
		}

		[Category("6: Summary"), DisplayName("Max. Quality"), JsonIgnore, ReadOnly(true)]
		virtual public string MaxQuality
		{
			get { var u = ""; return GetSummaryValue(7, 2, u); }
		}

		[Category("6: Summary"), DisplayName("Avg. Quality"), JsonIgnore, ReadOnly(true)]
		virtual public string AvgQuality
		{
			get { var u = ""; return GetSummaryValue(11, 2, u); }
		}


		/// <summary>
		/// Null means no isolation result. ClearIsolationResult sets it back to null.
		/// </summary>
		[Browsable(false)]
		virtual public double? IsolatePressChange { get; set; }
		
		[Category("6: Summary"), DisplayName(" Isolation: Pressure Change"), JsonIgnore, ReadOnly(true)]
		virtual public string IsolationChange
        {
            get
            {
				if (IsolatePressChange == null)
					return "";
				else
				{
					string u = "";
					if (DisplayUnit)
						u = " " + PUnit.ToString();

                    // Rounded to two decimals, so 3.456 shows as "3.46".
                    return Math.Round((double)IsolatePressChange, 2).ToString() + u;
				}
			}
        }
		#endregion

		#region Output Reset
		/// <summary>
		/// Drops the per-step output and zeroes the 12 summary slots in place, keeping the same
		/// array. An array shorter than 12 is left unchanged. Fire-flow, isolation, surge, trace
		/// and MSX results are not touched, and those have their own clear methods or setters.
		/// </summary>
		public void BlankOutputResult()
		{
			Output = null;
			if (Summary != null && Summary.Length >= 12)
			{
				for (int i = 0; i < 12; i++)
				{
					Summary[i] = 0;
				}
			}
		}
		#endregion
	#endregion


	#region Trace Output
	/// <summary>
	/// Maps a source name to a percentage. When non-empty, it replaces the Quality display, and it
	/// is not serialized.
	/// </summary>
	[Browsable(false), JsonIgnore]
		public Dictionary<string, float> TraceOutput { get; set; } = null;
		#endregion


		#region MSX
		/// <summary>
		/// Only the first dictionary is used, both by MsxOutput and by GetMSXResults.
		/// </summary>
		[Category("7: MSX"), JsonIgnore, Browsable(false)]
		public List<Dictionary<string, double>> MsxResults { get; set; }
		[Category("7: MSX"), DisplayName("MSX  Output"), JsonIgnore, ReadOnly(true), TypeConverter(typeof(ExpandableObjectConverter))]
		public CyneTra.Editor.DictionaryPropertyGridAdapter MsxOutput
		{
			get
			{
				if (MsxResults == null || MsxResults.Count<1)
					return null;

				// Only the first MSX result set is shown. It converts implicitly because
				// Dictionary<string,double> implements IDictionary.
				return new CyneTra.Editor.DictionaryPropertyGridAdapter(MsxResults[0]);
			}
		}
		[Category("7: MSX"), DisplayName("MSX Summary"), JsonIgnore, ReadOnly(true), TypeConverter(typeof(ExpandableObjectConverter))]
		public CyneTra.Editor.SummaryDictionaryPropertyGridAdapter MsxOutputSummary
		{
			get
			{
				// Builds a new adapter around MsxSummary on every read.
				return new CyneTra.Editor.SummaryDictionaryPropertyGridAdapter(MsxSummary);
			}
		}
		/// <summary>
		/// Returns the first MSX result set, or null when there is none, the same rule MsxOutput
		/// uses.
		/// </summary>
		public Dictionary<string, double> GetMSXResults()
		{
			if (MsxResults == null || MsxResults.Count<1)
				return null;

			return MsxResults[0];
		}

		/// <summary>
		/// Each name maps to a tuple of three numbers.
		/// </summary>
		[Category("7: MSX"), JsonIgnore, Browsable(false)]
		public Dictionary<string, (double, double, double)> MsxSummary { get; set; } = null;
		#endregion

		#region Surge
		/// <summary>
		/// Converts a head to a pressure at this junction's elevation. Before L_S the difference is
		/// divided by 2.308. For example, head 150 and elevation 100 give 50 / 2.308 ≈ 21.66. From
		/// L_S on the difference itself is returned. A null head gives null.
		/// </summary>
		public double? GetPressure(double? rHead)
		{
			if (rHead == null)
				return null;

			double? rt = 0;
			if (FlowUnit < FlowUnit.L_S)
				rt = ((double)rHead - Elevation) / 2.308;
			else
				rt = (double)rHead - Elevation;

			return rt;
		}
		/// <summary>
		/// Raw surge head, and null means no surge result. The Surge string views format it.
		/// </summary>
		[Browsable(false)]
		virtual public double? SMaxHead { get; set; }
		
		[Category("8: Surge"), DisplayName("Max Head"), JsonIgnore, ReadOnly(true)]
		virtual public string SurgeMaxHead
        {
            get
            {
				if (SMaxHead == null)
					return "";
				else
				{
					string u = "";
					if (DisplayUnit)
						u = " " + ((FlowUnit < FlowUnit.L_S) ? "ft" : "m");

					return Math.Round((double)SMaxHead, 2).ToString() + u;
				}
			}
        }

		[Category("8: Surge"), DisplayName("Max Pressure"), JsonIgnore, ReadOnly(true)]
		virtual public string SurgeMaxPressure
        {
            get
            {
				// Surge pressures are not stored. They are derived from the stored head, so
				// changing Elevation or FlowUnit changes what is shown.
				var d = GetPressure(SMaxHead);
				if (d == null)
					return "";
				else
				{
					string u = "";
					if (DisplayUnit)
						u = " " + PUnit.ToString();

					return Math.Round((double)d, 2).ToString() + u;
				}
			}
        }

		[Browsable(false)]
		virtual public double? SMinHead { get; set; }

		/// <summary>
		/// Same pattern as Max Head: blank for null, otherwise rounded to two decimals with ft or
		/// m.
		/// </summary>
		[Category("8: Surge"), DisplayName("Min Head"), JsonIgnore, ReadOnly(true)]
		virtual public string SurgeMinHead
        {
            get
            {
				if (SMinHead == null)
					return "";
				else
				{
					string u = "";
					if (DisplayUnit)
						u = " " + ((FlowUnit < FlowUnit.L_S) ? "ft" : "m");

					return Math.Round((double)SMinHead, 2).ToString() + u;
				}
			}
		}

		[Category("8: Surge"), DisplayName("Min Pressure"), JsonIgnore, ReadOnly(true)]
		virtual public string SurgeMinPressure
		{
			get
			{
				// Derived through GetPressure from the minimum head, with null giving blank.
				var d = GetPressure(SMinHead);
				if (d == null)
					return "";
				else
				{
					string u = "";
					if (DisplayUnit)
						u = " " + PUnit.ToString();

					return Math.Round((double)d, 2).ToString() + u;
				}
			}
		}

		[Browsable(false)]
		virtual public double? SAvgHead { get; set; }

		[Category("8: Surge"), DisplayName("Avg Head"), JsonIgnore, ReadOnly(true)]
		virtual public string SurgeAvgHead
		{
			get
			{
				if (SAvgHead == null)
					return "";
				else
				{
					string u = "";
					if (DisplayUnit)
						u = " " + ((FlowUnit < FlowUnit.L_S) ? "ft" : "m");

					return Math.Round((double)SAvgHead, 2).ToString() + u;
				}
			}
		}

		[Category("8: Surge"), DisplayName("Avg Pressure"), JsonIgnore, ReadOnly(true)]
		virtual public string SurgeAvgPressure
		{
			get
			{
				// Derived through GetPressure from the average head, with null giving blank.
				var d = GetPressure(SAvgHead);
				if (d == null)
					return "";
				else
				{
					string u = "";
					if (DisplayUnit)
						u = " " + PUnit.ToString();

					return Math.Round((double)d, 2).ToString() + u;
				}
			}
		}
		#endregion
		#region System Variable
		/// <summary>
		/// When false, GetOutputValue and the string GetSummaryValue return null, so output and
		/// summary views go blank.
		/// </summary>
		[Category("(ID)"), DisplayName("Active"), ReadOnly(true)]
		public bool Active { get; set; } = true;
		/// <summary>
		/// Index into Output, starting at 0 for the first step. Values outside Output give blank or
		/// zero results.
		/// </summary>
		[Browsable(false)]
		public int TimeStep { get; set; } = 0;
		/// <summary>
		/// Not serialized. When set, its first entry's Unit labels demand values in place of the
		/// FlowUnit name.
		/// </summary>
		[Browsable(false), JsonIgnore]
		public CyneTra.Core.Info.UnitInfo[] UnitInfos { get; set; } = null;
		/// <summary>
		/// Controls whether a space and a unit label are appended to displayed values. It defaults
		/// to true.
		/// </summary>
		[Browsable(false)]
		public bool DisplayUnit { get; set; } = true;
		#endregion


		/// <summary>
		/// A new junction starts in GPM with a fresh UID and no trace output.
		/// </summary>
		public Junction() 
		{
			FlowUnit = FlowUnit.GPM;
			UID = Guid.NewGuid();
			// The required fire flow defaults to 1000 in the flow unit set above.
			// ClearFireflowResult resets it to 0, not back to 1000.
			FireflowDemand = 1000;
			TraceOutput = null;
		} 
	}
}
