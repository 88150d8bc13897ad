/*
 * Estimates a compensated storage volume for a catchment. The inputs are grouped for a property
 * grid into catchment, dwelling and connection categories, and each starts from a default value.
 * GetStorage first runs IsValid, which guards the per-dwelling values that later act as divisors,
 * and returns 0 if any check fails. It then scales area to square feet or square metres and
 * derives a dwelling count. It combines per-area terms over four times the pipe length and
 * multiplies the total by the part-full cross-section of the connection pipe.
 */
using CyneTra.Editor;
using System.ComponentModel;
using System.Linq;

namespace CyneTra.Core.Info
{
    public class CompensatedStorageInfo
    {
        #region Properties

        /// <summary>
        /// Area in acres
        /// </summary>
        [CategoryAttribute("1: Catchment Area"), DisplayName("Area"), DescriptionAttribute("The area to compensate storage volume. (ac or ha)")]
        public double Area { get; set; } = 10;

        /// <summary>
        /// Population within the catchment area
        /// </summary>
        [CategoryAttribute("1: Catchment Area"), DescriptionAttribute("Population within the catchment area.")]
        public double Population { get; set; } = 500;

        /// <summary>
        /// Percentage of the catchment area is paved
        /// </summary>
        [CategoryAttribute("1: Catchment Area"), DisplayName("Paved Area Percentage"), DescriptionAttribute("Percentage of the catchment area is paved."),
            TypeConverter(typeof(PercentageConverter))]
        public double Paved { get; set; } = 0.2;

        /// <summary>
        /// Percentage of the catchment area is roofed
        /// </summary>
        [CategoryAttribute("1: Catchment Area"), DisplayName("Roofed Area Percentage"), DescriptionAttribute("Percentage of the catchment area is roofed."),
            TypeConverter(typeof(PercentageConverter))]
        public double Roofed { get; set; } = 0.1;

        /// <summary>
        /// Extra foul flow within the catchment area
        /// </summary>
        [CategoryAttribute("1: Catchment Area"), DisplayName("Extra Foul Flow"), DescriptionAttribute("Extra foul flow within the catchment. (g/s or l/s)")]
        public double ExtraFlow { get; set; } = 0.15;

        /// <summary>
        /// average modeled pipe length
        /// </summary>
        [CategoryAttribute("1: Catchment Area"), DisplayName("Pipe Length"), DescriptionAttribute("Average modeled pipe length. (ft or m)")]
        public double Length { get; set; } = 800;

        /// <summary>
        /// Average number of persons per dwelling
        /// </summary>
        [CategoryAttribute("2: Dwellings"), DisplayName("Persons per Dwelling"), DescriptionAttribute("Average number of persons per dwelling.")]
        public double Persons { get; set; } = 4;

        /// <summary>
        /// Average area per dwelling (acres)
        /// </summary>
        [CategoryAttribute("2: Dwellings"), DisplayName("Area per Dwelling"), DescriptionAttribute("Average area per dwelling. (ac or ha)")]
        public double DwellingArea { get; set; } = 0.07;

        /// <summary>
        /// Average paved area per dwelling (acres)
        /// </summary>
        [CategoryAttribute("2: Dwellings"), DisplayName("Paved Area per Dwelling"), DescriptionAttribute("Average paved area per dwelling. (ac or ha)")]
        public double PavedArea { get; set; } = 0.07;

        /// <summary>
        /// Average roof area per dwelling (acres)
        /// </summary>
        [CategoryAttribute("2: Dwellings"), DisplayName("Roof Area per Dwelling"), DescriptionAttribute("Average roof area per dwelling. (ac or ha)")]
        public double RoofArea { get; set; } = 0.02;

        /// <summary>
        /// Foul flow from the dwellings per head per day (l or G)
        /// </summary>
        [CategoryAttribute("2: Dwellings"), DisplayName("Foul Flow/head/day"), DescriptionAttribute("Foul flow from the dwellings per head per day. (g or l)")]
        public double FoulFlow { get; set; } = 50;

        /// <summary>
        /// Average diameter of the connections (inch or mm)
        /// </summary>
        [CategoryAttribute("3: Connections"), DisplayName("Diameter"), DescriptionAttribute("Average diameter of the connections. (in or mm)")]
        public double Diameter { get; set; } = 6;

        /// <summary>
        /// Average percentage full of the connections
        /// </summary>
        [CategoryAttribute("3: Connections"), DisplayName("% Full"), DescriptionAttribute("Average percentage full of the connections"), TypeConverter(typeof(PercentageConverter))]
        public double Full { get; set; } = 0.5;

        #endregion

        #region Methods

        /// <summary>
        /// Checks the inputs in a fixed order and stops at the first failure, so only one message
        /// is reported. sMsg is cleared first, so a caller sees an empty string on success.
        /// Persons, FoulFlow, RoofArea and PavedArea are checked because each is used as a divisor
        /// in GetStorage; the other properties are not checked here.
        /// </summary>
        public bool IsValid(ref string sMsg)
        {
            sMsg = "";

            if (Persons <= 0)
            {
                sMsg = "Number of persons per dweling can not be less than 1.";
                return false;
            }

            if (FoulFlow <= 0)
            {
                sMsg = "Invalid foul flow (per dweling) value.";
                return false;
            }

            if (RoofArea <= 0)
            {
                sMsg = "Invalid roofed area value.";
                return false;
            }

            if (PavedArea <= 0)
            {
                sMsg = "Invalid paved area value.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// With the default inputs and bUSUnit true the trace gives y ≈ 0.0023148, z ≈ 125 + 64.8 −
        /// 50 = 139.8, p1 ≈ 133.21, t = 136.125, m ≈ 78.571, m1 ≈ 10695.5, xt ≈ 29318 and a result
        /// of about 2878.
        /// </summary>
        public double GetStorage(bool bUSUnit)
        {
            double rStorage = 0;
            string sMsg = "";

            // An invalid input yields 0 and the message is discarded, so a caller that needs the
            // reason must call IsValid itself.
            if (!IsValid(ref sMsg)) return rStorage;

            double x = bUSUnit ? 43560 : 10000; //square feet per acre
            // 86400 is the number of seconds in a day, so the daily flow per head times persons
            // becomes a per-second rate per dwelling that can be compared with ExtraFlow.
            double y = FoulFlow * Persons / 86400; // bulk foul flow
            // Dwellings from population, plus the dwelling equivalents of ExtraFlow, minus the
            // roofed area expressed in dwellings; z goes negative when the roofed term is large,
            // and nothing clamps it.
            double z = Population / Persons + ExtraFlow / y - Roofed * Area / RoofArea; //number of dwelling allowance for conversion

            double p = z * DwellingArea;//pervious during construction
            // Both per-area terms divide by 4 times Length, so Length must be non-zero for the
            // result to be finite.
            double p1 = p * x / (4.0 * Length); //per-area pervious
            double t = Area * x / (4.0 * Length); //total per-area

            // Paved and roofed shares of Area expressed as dwelling counts, using the per-dwelling
            // paved and roof areas as divisors.
            double m = Area * Paved / PavedArea + Area * Roofed / RoofArea;
            double m1 = m * t;

            double xt = p1 * z + m1;//total compensation

            // pipe size in feet
            double rPipe = Diameter * 0.5 * (bUSUnit ? 0.0833333 : 0.001);

            // Full times the circular area pi·r² (3.1416 approximating pi), where r is half the
            // Diameter scaled by 1/12 from inches to feet or by 0.001 from millimetres to metres;
            // with the default 6 in, r = 0.25 and Full·pi·r² ≈ 0.098.
            rStorage = Full * 3.1416 * rPipe * rPipe * xt;

            return rStorage;
        }
        #endregion
    }
}
