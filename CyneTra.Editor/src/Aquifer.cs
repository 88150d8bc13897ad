/*
 * Holds one aquifer's soil and groundwater parameters for editing in a PropertyGrid, which
 * frmAquifer sets as its selected object. The Category, DisplayName and Description attributes
 * give each property its group, label and help text in the grid. The setters do no validation or
 * range checking, so any double is stored exactly as entered.
 */
using System.ComponentModel;

namespace CyneTra.Editor.SWMM
{
    public class Aquifer
    {
        /// <summary>
        /// ReadOnly(true) only stops editing in the property grid. Code can still assign the
        /// identifier through the public setter.
        /// </summary>
        [Category("(ID)")]
        [ReadOnly(true)]
        [DisplayName("Aquifer ID")]
        public string AssetId { get; set; }

        /// <summary>
        /// Every numeric parameter defaults to 0 until it is set, because no initializers are
        /// given.
        /// </summary>
        [Category("Properties")]
        [DisplayName("Porosity")]
        [Description("Soil porosity (pore space volume / total volume).")]
        public double Por { get; set; }

        [Category("Properties")]
        [DisplayName("Wilting Point")]
        [Description("Soil wilting point (moisture content of a fully dried soil).")]
        public double WP { get; set; }

        [Category("Properties")]
        [DisplayName("Field Capacity")]
        [Description("Soil field capacity (moisture content of a fully drained soil).")]
        public double FC { get; set; }

        [Category("Properties")]
        [DisplayName("Conductivity")]
        [Description("Saturated hydraulic conductivity (in/hr or mm/hr).")]
        public double Ks { get; set; }

        [Category("Properties")]
        [DisplayName("Conductivity Slope")]
        [Description("Slope of the logarithm of hydraulic conductivity versus moisture deficit (porosity minus moisture content) curve (dimensionless).")]
        public double Kslp { get; set; }

        [Category("Properties")]
        [DisplayName("Tension Slope")]
        [Description("Slope of soil tension versus moisture content curve (inches or mm).")]
        public double Tslp { get; set; }

        [Category("Properties")]
        [DisplayName("Upper Evap. Fraction")]
        [Description("Fraction of total evaporation available for evapotranspiration in the upper unsaturated zone.")]
        public double ETu { get; set; }

        [Category("Properties")]
        [DisplayName("Lower Evap. Fraction")]
        [Description("Maximum depth into the lower saturated zone over which evapotranspiration can occur (ft or m).")]
        public double ETs { get; set; }

        [Category("Properties")]
        [DisplayName("Lower GW Loss Rate")]
        [Description("Seepage rate from saturated zone to deep groundwater when water table is at ground surface (in/hr or mm/hr).")]
        public double Seep { get; set; }

        [Category("Properties")]
        [DisplayName("Bottom Elevation")]
        [Description("Elevation of the bottom of the aquifer (ft or m).")]
        public double Ebot { get; set; }

        [Category("Properties")]
        [DisplayName("Water Table Elevation")]
        [Description("Groundwater table elevation at start of simulation (ft or m).")]
        public double Egw { get; set; }

        [Category("Properties")]
        [DisplayName("Unsat. Zone Moisture")]
        [Description("Unsaturated zone moisture content at start of simulation (volumetric fraction).")]
        public double Umc { get; set; }

        /// <summary>
        /// This is nullable because the description calls the pattern optional. Only the name is
        /// stored here; nothing in this class checks that a pattern with that name exists.
        /// </summary>
        [Category("Properties")]
        [DisplayName("Upper Evap. Pattern")]
        [Description("Name of optional monthly time pattern used to adjust the upper zone evaporation fraction for different months of the year.")]
        public string? Epat { get; set; }
    }
}
