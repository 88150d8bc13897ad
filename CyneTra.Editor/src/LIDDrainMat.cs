/*
 * Holds three numeric drain mat settings, all grouped under a "Drain Mat" category and labelled
 * for a property grid.
 */
using System.ComponentModel;

namespace CyneTra.Editor.SWMM
{
	public class LIDDrainMat
	{
		[Category("Drain Mat")]
		[DisplayName("Thickness (in or mm)")]
		public double Thick { get; set; }

		[Category("Drain Mat")]
		[DisplayName("Void Fraction")]
		public double Vratio { get; set; }

		[Category("Drain Mat")]
		[DisplayName("Roughness")]
		public double Rough { get; set; }
	}
}
