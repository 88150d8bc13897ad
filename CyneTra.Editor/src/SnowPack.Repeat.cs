/*
 * Groups a snow pack's settings into four parts: plowable area, impervious area, pervious area and
 * removal. SnowPack creates all four parts in its constructor, so a new instance has no null
 * parts. Impervious and Pervious share the SPParameter type, so both show the same labels. Each
 * part labels its values for a property grid, and its Description attributes carry the units.
 */
using System.ComponentModel;

namespace CyneTra.Editor.SWMM
{
	public class SnowPack
	{
		/// <summary>
		/// Left null by the constructor; callers must set it.
		/// </summary>
		public string AssetId { get; set; }

		public SPPlowable Plowable { get; set; }

		public SPParameter Impervious { get; set; }

		public SPParameter Pervious { get; set; }

		public SPRemoval Removal { get; set; }

		/// <summary>
		/// Every part starts with all numbers at zero and Scatch null, since none of these classes
		/// set defaults.
		/// </summary>
		public SnowPack()
		{
			Plowable = new SPPlowable();
			Impervious = new SPParameter();
			Pervious = new SPParameter();
			Removal = new SPRemoval();
		}
	}

	/// <summary>
	/// Has the same melt settings as SPParameter except the last, where SNN0, the plowable fraction
	/// of impervious area, takes the place of SD100.
	/// </summary>
	public class SPPlowable
	{
		[Category("Parameters")]
		[DisplayName("Min. Melt Coeff.")]
		[Description("Minimum melt coefficient (in/hr-deg F or mm/hr-deg C).")]
		public double Cmin { get; set; }

		[Category("Parameters")]
		[DisplayName("Max. Melt Coeff.")]
		[Description("Maximum melt coefficient (in/hr-deg F or mm/hr-deg C).")]
		public double Cmax { get; set; }

		[Category("Parameters")]
		[DisplayName("Base Temperature")]
		[Description("Snow melt base temperature (deg F or deg C).")]
		public double Tbase { get; set; }

		[Category("Parameters")]
		[DisplayName("Fraction Free Water Capacity")]
		[Description("Ratio of free water holding capacity to snow depth (fraction).")]
		public double FWF { get; set; }

		[Category("Parameters")]
		[DisplayName("Initial Snow Depth")]
		[Description("Initial snow depth (in or mm water equivalent).")]
		public double SD0 { get; set; }

		[Category("Parameters")]
		[DisplayName("Initial Free Water")]
		[Description("Initial free water in pack (in or mm).")]
		public double FW0 { get; set; }

		[Category("Parameters")]
		[DisplayName("Fraction Plowable Imperv. Area")]
		[Description("Fraction of impervious area that can be plowed.")]
		public double SNN0 { get; set; }
	}

	/// <summary>
	/// SnowPack uses this type twice, once for the impervious area and once for the pervious area.
	/// </summary>
	public class SPParameter
	{
		[Category("Parameters")]
		[DisplayName("Min. Melt Coeff.")]
		[Description("Minimum melt coefficient (in/hr-deg F or mm/hr-deg C).")]
		public double Cmin { get; set; }

		[Category("Parameters")]
		[DisplayName("Max. Melt Coeff.")]
		[Description("Maximum melt coefficient (in/hr-deg F or mm/hr-deg C).")]
		public double Cmax { get; set; }

		[Category("Parameters")]
		[DisplayName("Base Temperature")]
		[Description("Snow melt base temperature (deg F or deg C).")]
		public double Tbase { get; set; }

		[Category("Parameters")]
		[DisplayName("Fraction Free Water Capacity")]
		[Description("Ratio of free water holding capacity to snow depth (fraction).")]
		public double FWF { get; set; }

		[Category("Parameters")]
		[DisplayName("Initial Snow Depth")]
		[Description("Initial snow depth (in or mm water equivalent).")]
		public double SD0 { get; set; }

		[Category("Parameters")]
		[DisplayName("Initial Free Water")]
		[Description("Initial free water in pack (in or mm).")]
		public double FW0 { get; set; }

		[Category("Parameters")]
		[DisplayName("Depth at 100% Cover")]
		[Description("Snow depth above which there is 100% cover (in or mm water equivalent).")]
		public double SD100 { get; set; }
	}

	/// <summary>
	/// Splits snow on the plowable area among several destinations through the F fractions. The
	/// class keeps no rule on their sum.
	/// </summary>
	public class SPRemoval
	{
		[Category("Removal")]
		[DisplayName("Depth at Which Removal Begins")]
		[Description("Depth of snow on plowable areas at which snow removal begins (in or mm).")]
		public double Dplow { get; set; }

		[Category("Removal")]
		[DisplayName("Fraction to Watershed")]
		[Description("Fraction of snow on plowable area transferred out of watershed.")]
		public double Fout { get; set; }

		[Category("Removal")]
		[DisplayName("Fraction to Imperv. Area")]
		[Description("Fraction of snow on plowable area transferred to impervious area by plowing.")]
		public double Fimp { get; set; }

		[Category("Removal")]
		[DisplayName("Fraction to Perv. Area")]
		[Description("Fraction of snow on plowable area transferred to pervious area by plowing.")]
		public double Fperv { get; set; }

		[Category("Removal")]
		[DisplayName("Fraction Immediate Melt")]
		[Description("Fraction of snow on plowable area converted into immediate melt.")]
		public double Fimelt { get; set; }

		[Category("Removal")]
		[DisplayName("Fraction to Other Subcatch.")]
		[Description("Fraction of snow on plowable area transferred to pervious area in another subcatchment.")]
		public double Fsub { get; set; }

		/// <summary>
		/// Pairs with Fsub. The ID is stored as free text, with no check here against existing
		/// subcatchments.
		/// </summary>
		[Category("Removal")]
		[DisplayName("Receiving Subcatch.")]
		[Description("ID of subcatchment receiving the Fsub fraction of transferred snow.")]
		public string Scatch { get; set; }
	}
}
