/*
 * Describes a land use: street-sweeping settings shown in the property grid, plus per-pollutant
 * buildup and washoff lists that the grid hides. Buildup and Washoff each pair a pollutant name
 * with a function type and its coefficients.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace CyneTra.Editor.SWMM
{
    public class Landuse
    {
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Land Use ID")]
        public string AssetId { get; set; }

        [Category("Street Sweeping")]
        [DisplayName("Interval")]
        [Description("Days between street sweeping.")]
        public double SweepInterval { get; set; }

        [Category("Street Sweeping")]
        [DisplayName("Availability")]
        [Description("Fraction of pollutant buildup available for removal by street sweeping.")]
        public double Availability { get; set; }

        [Category("Street Sweeping")]
        [DisplayName("Last Sweep")]
        [Description("Days since last sweeping at the start of the simulation.")]
        public double LastSweep { get; set; }

        /// <summary>
        /// Browsable(false) keeps both lists out of the grid, and either may be null when no
        /// pollutant is set.
        /// </summary>
        [Browsable(false)]
        public List<Buildup>? Buildups { get; set; }

        [Browsable(false)]
        public List<Washoff>? Washoffs { get; set; }
    }

    public class Buildup
    {
        public string Pollutant { get; set; }

        [DisplayName("Function")]
        public BuildupFunctionType FuncType { get; set; }

        [DisplayName("Max. Buildup (C1)")]
        public double C1 { get; set; }

        [DisplayName("C2")]
        public double C2 { get; set; }

        /// <summary>
        /// C3 is a string so it can hold the time series ID that the EXT function uses, per its
        /// display name.
        /// </summary>
        [DisplayName("C3 (Time Series ID for EXT)")]
        public string C3 { get; set; }

        [DisplayName("Normalizer")]
        public BuildupNormalizer PerUnit { get; set; }
    }

    public class Washoff
    {
        public string Pollutant { get; set; }

        [DisplayName("Function")]
        public WashoffFunctionType FuncType { get; set; }

        /// <summary>
        /// C1 and C2 have no display names, so the grid shows them under their property names.
        /// </summary>
        public double C1 { get; set; }

        public double C2 { get; set; }

        [DisplayName("Cleaning Effic.")]
        public double SweepRmvl { get; set; }

        [DisplayName("BMP Effic.")]
        public double BmpRmvl { get; set; }
    }
}
