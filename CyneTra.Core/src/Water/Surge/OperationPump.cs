/*
 * Holds the surge settings for one pump, keyed by its asset ID, as properties grouped by category
 * for a property grid. Curve and pump-file references are string IDs edited through
 * BaseStringConverter, and each starts null. Flags and numbers start at fixed defaults, and no
 * setter checks ranges or links one setting to another.
 */
using CyneTra.Editor;

using System.ComponentModel;

namespace CyneTra.Core.Water.Surge
{
    public class OperationPump
    {
        /// <summary>
        /// Browsable(false) keeps the ID out of the property grid, so it is set in code rather than
        /// by the user.
        /// </summary>
        [Category("ID"), DisplayName("Pump ID"), Browsable(false)]
        public string AssetID { get; set; }

        [Category("General"), DisplayName("Pump Operations Curve ID"), Description("Pump Operations Curve ID describing pump startup/shutdown (speed ratio versus time) operations.")
            , TypeConverter(typeof(BaseStringConverter))]
        public string CurveID { get; set; }

        [Category("Bypass"), DisplayName("Pump Bypass Installed")]
        public bool BypassInstalled { get; set; } = false;

        /// <summary>
        /// The default of 6 has no unit of its own; the display name says it is read as inches or
        /// millimetres, so the same number means a different size under each.
        /// </summary>
        [Category("Bypass"), DisplayName("Pump Bypass Diameter (in or mm)")]
        public double BypassDiameter { get; set; } = 6;

        [Category("Check Valve"), DisplayName("Pump Bypass Loss Coefficient")]
        public double BypassLossCoeff { get; set; } = 0.5;

        /// <summary>
        /// Unlike the bypass, the check valve is treated as present by default.
        /// </summary>
        [Category("Check Valve"), DisplayName("Pump CV Installed")]
        public bool CVInstalled { get; set; } = true;

        [Category("Check Valve"), DisplayName("CV Opening Curve ID"), Description("Opening curve ID of the pump check-valve."),
            TypeConverter(typeof(BaseStringConverter))]
        public string CVOpenCurve { get; set; }

        [Category("Check Valve"), DisplayName("CV Closure Curve ID"), Description("Closure curve ID of the pump check-valve."),
            TypeConverter(typeof(BaseStringConverter))]
        public string CVCloseCurve { get; set; }

        [Category("Check Valve"), DisplayName("Pump CV Reopen")]
        public bool ReopenCV { get; set; } = false;

        [Category("Check Valve"), DisplayName("Pump CV Diameter (in or mm)")]
        public double CVDiameter { get; set; } = 6;

        [Category("Check Valve"), DisplayName("Pump CV Loss Coefficient")]
        public double CVCoeff { get; set; } = 0.1;

        /// <summary>
        /// Defaults to one second; the setter accepts any value, including zero or a negative one.
        /// </summary>
        [Category("Check Valve"), DisplayName("Pump CV Open/Close Time (sec)")]
        public double CVTime { get; set; } = 1;

        [Category("Pump File"), DisplayName("Pump File"), Description("Select a pump file ID. The four-quadrant pump characteristics are determined by the pump's Shape Number (K_n).")
            , TypeConverter(typeof(BaseStringConverter))]
        public string PumpFile { get; set; }

        /// <summary>
        /// Off by default. Nothing here clears or requires PumpFile when this flag changes, so a
        /// file ID can be set while the flag is false.
        /// </summary>
        [Category("Pump File"), DisplayName("Use Pump File"), Description("Wether to use a defined pump file.")]
        public bool UsePumpFile { get; set; } = false;

        [Category("Pump File"), DisplayName("Ratchet Installed"), Description("Indicates whether a ratchet is installed to prevent reverse rotation of the pump during a trip.")]
        public bool Ratchet { get; set; } = false;

        /// <summary>
        /// Stored as a whole percentage, so the default 80 means 80 percent, not 0.80. The 0 to 100
        /// range is not enforced here.
        /// </summary>
        [Category("Pump File"), DisplayName("Efficiency (%)"), Description("Pump efficiency at the rated/reference operating point, entered as a percentage from 0 to 100 (for example, enter 85 for 85%).")]
        public double Efficiency { get; set; } = 80;

        [Category("Pump File"), DisplayName("Rated Head"), Description("Pump head at the manufacturer’s rated/reference operating point.")]
        public double RatedHead { get; set; } = 250;

        [Category("Pump File"), DisplayName("Rated Flow"), Description("Pump flow rate at the manufacturer’s rated/reference operating point.")]
        public double RatedFlow { get; set; } = 2000;

        [Category("Pump File"), DisplayName("Rated Speed"), Description("Pump rotational speed corresponding to the rated/reference condition.")]
        public double RatedSpeed { get; set; } = 1200;

        /// <summary>
        /// Like the rated values above, this is a fixed starting number with no unit stated in this
        /// class.
        /// </summary>
        [Category("Pump File"), DisplayName("Inertia")]
        public double Inertia { get; set; } = 87.06;
    }
}
