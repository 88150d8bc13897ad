/*
 * Holds an LID control's storage layer settings, each shown under a "Storage" category in a
 * property grid. Every numeric value starts at zero, and Covrd starts true.
 */
using System.ComponentModel;

namespace CyneTra.Editor.SWMM
{
	public class LIDStorage
	{
		[Category("Storage")]
		[DisplayName("Thickness/Height (in or mm)")]
		public double Height { get; set; } = 0;

		[Category("Storage")]
		[DisplayName("Void Ratio (Voids/Solids)")]
		public double Vratio { get; set; } = 0;

		[Category("Storage")]
		[DisplayName("Seepage Rate (in/hr or mm/hr)")]
		public double Seepage { get; set; } = 0;

		[Category("Storage")]
		[DisplayName("Clogging Factor")]
		public double Vclog { get; set; } = 0;

		[Category("Storage")]
		[DisplayName("Covered (for rain barrel only)")]
		public bool Covrd { get; set; } = true;
	}
}
