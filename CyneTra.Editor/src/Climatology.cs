/*
 * Models the climate settings as plain nested data holders. Climatology groups three optional
 * sections: evaporation, temperature (with an optional snowmelt block) and monthly adjustments.
 * Each option enum is paired with several nullable source fields, such as monthly arrays, a
 * time-series name or a file name. Nothing here ties a field to the selected option or enforces
 * array lengths. Initializers supply defaults for the temperature options and for the snowmelt
 * constants, so a freshly constructed object already holds usable values.
 */
using System;
using System.ComponentModel;

namespace CyneTra.Editor.SWMM
{
    public class Climatology 
	{
        /// <summary>
        /// Each section is nullable, so code reading a Climatology must handle a missing
        /// Evaporation, Temperature or Adjustment.
        /// </summary>
        public Evaporation ? Evaporation { get; set; }

        public Temperature ? Temperature { get; set; }

        public Adjustment ? Adjustment { get; set; }
	}

    public class Evaporation
    {
        public EvapOption Type { get; set; }

        public double evap { get; set; }

        /// <summary>
        /// This defaults to false, so a new Evaporation does not restrict evaporation to dry
        /// periods unless it is set.
        /// </summary>
        public bool DryOnly { get; set; } = false;

        public string? RecoveryPattern { get; set; }

        /// <summary>
        /// The array length is not checked here. Code that indexes by month must verify the length
        /// itself.
        /// </summary>
        public double []? MonthlyAvg { get; set; }

        public string? TimeSeries { get; set; }

        public double []? FileCoeff { get; set; }
    }

    public class Temperature
    {
        /// <summary>
        /// A new Temperature starts with the no-data option, a C10 GHCN unit and file-based wind
        /// speed.
        /// </summary>
        public TempOption Type { get; set; } = TempOption.NO_DATA;

        public string ? TimeSeries { get; set; }

        public string? File { get; set; }

        public string? Start { get; set; }

        public TempGHCNUnit TempUnit { get; set; } = TempGHCNUnit.C10;

        /// <summary>
        /// The snowmelt parameters are optional. When this is null, no snowmelt block exists.
        /// </summary>
        public SnowMelt? SnowMelt { get; set; }

        public WindSpeedOption WindSpeedOption { get; set; } = WindSpeedOption.FILE;

        public double []? WSMothlyAvg { get; set; }

        public double [] ? ADCImpervious { get; set; }
        public double [] ? ADCPervious { get; set; }
    }

    public class SnowMelt
    {
        [Category("Parameter")]
        [DisplayName("Elevation")]
        [Description("Average elevation of study area above mean sea level (ft or m).")]
        public double Elev { get; set; }


        [Category("Parameter")]
        [DisplayName("Latitude (degrees)")]
        [Description("Latitude of the study area in degrees North (default is 50).")]
        public double Lat { get; set; }


        [Category("Parameter")]
        [DisplayName("Longitude Correction (+- minutes)")]
        [Description("Correction, in minutes of time, between true solar time and the standard clock time (default is 0).")]
        public double DTLong { get; set; }

        /// <summary>
        /// The initializers here match the defaults in the descriptions for ATIwt (0.5) and RNM
        /// (0.6). Elev, Lat and DTLong start at 0.
        /// </summary>
        [Category("Parameter")]
        [DisplayName("Dividing Temperature Between Snow and Rain")]
        [Description("Air temperature at which precipitation falls as snow (deg F or C).")]
        public double Stemp { get; set; } = 34.0;

        [Category("Parameter")]
        [DisplayName("ATI Weight")]
        [Description("Antecedent temperature index weight (default is 0.5).")]
        public double ATIwt { get; set; } = 0.5;

        [Category("Parameter")]
        [DisplayName("Negative Melt Ratio")]
        [Description("Negative melt ratio (default is 0.6).")]
        public double RNM { get; set; } = 0.6;
    }  

    public class Adjustment
    {
        /// <summary>
        /// The four adjustment arrays are independent and nullable, and no length is enforced.
        /// </summary>
        public double[]? Temperature { get; set; }

        public double[]? Evaporation { get; set; }

        public double[]? Rainfall { get; set; }

        public double[]? Conductivity { get; set; }
    }
}
