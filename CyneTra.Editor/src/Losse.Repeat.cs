/*
 * Holds entry, exit and average loss coefficients, a flap gate flag and a seepage rate, all
 * starting at zero or false and labelled for a property grid.
 */
using System.ComponentModel;

namespace CyneTra.Editor.SWMM
{
	public class Losse
	{
		[DisplayName("Entry Loss Coeff.")]
		public double Kentry { get; set; } = 0;

		[DisplayName("Exit Loss Coeff.")]
		public double Kexit { get; set; } = 0;

		[DisplayName("Avg. Loss Coeff.")]
		public double Kavg { get; set; } = 0;

		[DisplayName("Flap Gate")]
		public bool Flap { get; set; } = false;

		[DisplayName("Seepage Rate")]
		public double Seepage { get; set; } = 0;
	}
}
