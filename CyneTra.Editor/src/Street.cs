/*
 * Holds a street cross-section's geometry and roughness, split into a required group and an
 * optional group. The numeric prefixes in the category names fix the order of the groups in a
 * categorised property grid, which sorts categories by name, so "(ID)" comes first. AssetId shows
 * there as read-only.
 */
using System.ComponentModel;

namespace CyneTra.Editor.SWMM
{
	public class Street
	{
		[Category("(ID)")]
		[ReadOnly(true)]
		[DisplayName("Street ID")]
		public string AssetId { get; set; }

		[Category("1: Required")]
		[DisplayName("Road With (Tcrown)")]
		[Description("Distance from street’s curb to its crown (ft or m).")]
		public double Tcrown { get; set; }

		[Category("1: Required")]
		[DisplayName("Curb Height (Hcurb)")]
		[Description("Curb height (ft or m).")]
		public double Hcurb { get; set; }

		[Category("1: Required")]
		[DisplayName("Cross Slope (Sx)")]
		[Description("Street cross slope (%)")]
		public double Sx { get; set; }

		[Category("1: Required")]
		[DisplayName("Road Roughness (nRoad)")]
		[Description("Manning’s roughness coefficient (n) of the road surface")]
		public double nRoad { get; set; }

		/// <summary>
		/// New streets are two-sided unless set otherwise.
		/// </summary>
		[Category("1: Required")]
		[DisplayName("Sides")]
		[Description("Single sided street or two-sided street.")]
		public StreetSides Sides { get; set; } = StreetSides.TwoSided;

		/// <summary>
		/// The optional values start at 0, matching the defaults their descriptions state, so a
		/// street can be saved with only the required group filled.
		/// </summary>
		[Category("2: Optional")]
		[DisplayName("Gutter Depression (a)")]
		[Description("Gutter depression height (in or mm). Default is 0.")]
		public double a { get; set; } = 0;

		[Category("2: Optional")]
		[DisplayName("Gutter Width (W)")]
		[Description("Depressed gutter width (ft or m). Default is 0.")]
		public double W { get; set; } = 0;

		[Category("2: Optional")]
		[DisplayName("Backing Width (TBack)")]
		[Description("Street backing width (ft or m). Default is 0.")]
		public double Tback { get; set; } = 0;

		[Category("2: Optional")]
		[DisplayName("Backing Slope (SBack)")]
		[Description("Street backing slope (%). Default is 0.")]
		public double Sback { get; set; } = 0;

		[Category("2: Optional")]
		[DisplayName("Backing Roughness (nBack)")]
		[Description("Street backing Manning’s roughness coefficient. Default is 0.")]
		public double nBack { get; set; } = 0;
	}
}
