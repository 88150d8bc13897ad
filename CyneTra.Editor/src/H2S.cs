/*
 * Holds hydrogen-sulfide model inputs for the property grid: the BOD5 pollutant ID, wastewater
 * temperature and pH, and the sulfide flux, loss, soluble-share and ionization coefficients, each
 * starting from the default set by its initializer.
 */
using System.ComponentModel;
using System.Drawing.Design;

namespace CyneTra.Editor.SWMM
{
    public class H2S
    {
        /// <summary>
        /// The pollutant ID is plain text, and its conversion in the grid is delegated to
        /// BaseStringConverter.
        /// </summary>
        [Category("BOD5")]
        [DisplayName("BOD5 Pollutant ID")]
        [Description("BOD5 pollutant definition")]
        [TypeConverter(typeof(BaseStringConverter))]
        public string BOD5 { get; set; }

        [Category("Enviroment")]
        [DisplayName("Temperature (°C)")]
        [Description("Wastewater temperature.")]
        public double Temperature { get; set; } = 25;

        [Category("Enviroment")]
        [DisplayName("pH")]
        [Description("pH value of wastewater. (default is 6.8)")]
        public double pH { get; set; } = 7.0;
        
        /// <summary>
        /// Browsable(false) hides the decay coefficient from the grid, so it keeps 0.23 unless code
        /// or deserialization sets it.
        /// </summary>
        [Category("BOD5")]
        [DisplayName("BOD5 Decay Coefficient (1/day)")]
        [Description("BOD5 decay rate coefficient")]
        [Browsable(false)]
        public double BOD5Decay { get; set; } = 0.23;

        [Category("General")]
        [DisplayName("Sulfide Flux Coefficient (m/hr)")]
        [Description("Effective sulfide flux coefficient (meter/hr).")]
        public double FluxCoeff { get; set; } = 0.00032;

        [Category("General")]
        [DisplayName("Sulfide Loss Coefficient")]
        [Description("Sulfide loss coefficient. (0-1)")]
        public double LossCoeff { get; set; } = 0.96;

        /// <summary>
        /// Sulfide is a percentage on a 0–100 scale (default 80), whereas LossCoeff is a 0–1
        /// fraction.
        /// </summary>
        [Category("General")]
        [DisplayName("Soluble Sulfide (%)")]
        [Description("Soluble sulfide percentage")]
        public double Sulfide { get; set; } = 80;

        [Category("General")]
        [DisplayName("Ionization Constant")]
        [Description("Ionization constant for hydrogen sulfide (pKa)")]
        public double pKa { get; set; } = 6.8;
    }    
}
