/*
 * Pairs a pollutant name with its removal percentage, both labelled for a property grid.
 */
using System.ComponentModel;

namespace CyneTra.Editor.SWMM
{
	public class LIDRemoval
	{
		[Category("Pollutant Removal")]
		[DisplayName("Pollutant")]
		public string Pollut { get; set; }

		[Category("Pollutant Removal")]
		[DisplayName("Removal %")]
		public double Rmv { get; set; }
	}
}
