/*
 * Holds an LID control's drain settings as doubles plus a control curve name. The Category and
 * DisplayName attributes group and label each property when an instance is shown in a property
 * grid.
 */
using System.ComponentModel;

namespace CyneTra.Editor.SWMM
{
	public class LIDDrain
	{
		[Category("Drain")]
		[DisplayName("Flow Coefficient")]
		public double Coeff { get; set; } = 0;

		[Category("Drain")]
		[DisplayName("Flow Exponent")]
		public double Expon { get; set; }

		[Category("Drain")]
		[DisplayName("Offset (in or mm)")]
		public double Offset { get; set; } = 0;

		[Category("Drain")]
		[DisplayName("Drain Delay (hrs)")]
		public double Delay { get; set; } = 0;

		[Category("Drain")]
		[DisplayName("Open Level (in or mm)")]
		public double Hopen { get; set; } = 0;

		[Category("Drain")]
		[DisplayName("Closed Level (in or mm)")]
		public double Hclose { get; set; } = 0;

		/// <summary>
		/// Holds the curve's name as free text. Nothing in this class checks that such a curve
		/// exists.
		/// </summary>
		[Category("Drain")]
		[DisplayName("Control Curve")]
		public string Qcurve { get; set; }
	}
}
