/*
 * Holds the surge settings for one valve, keyed by asset ID. Its valve type and change type decide
 * how the operation curve is read, and an optional inline check valve can be added. With the enum
 * defaults, a new instance is a gate valve driven by stem travel.
 */
using CyneTra.Editor;

using System.ComponentModel;

namespace CyneTra.Core.Water.Surge
{
    public class OperationValve
    {
        [Category("ID"), DisplayName("Valve ID"), Browsable(false)]
        public string AssetID { get; set; }

        [Category("General"), DisplayName("Valve Operations Curve ID")
            , TypeConverter(typeof(BaseStringConverter))]
        public string CurveID { get; set; }

        /// <summary>
        /// PCVCurve applies to the PCV type, as the description says. Nothing here clears or checks
        /// that curve when another type is chosen.
        /// </summary>
        [Category("General"), DisplayName("Valve Type"), Description("Choose a valve type. PCV is used for user-defined Cv% versus stem position.")]
        public ValveOperationType ValveType { get; set; } = ValveOperationType.Gate;

        [Category("General"), DisplayName("Valve Change Type"), Description("Choose between mechanical stem travel and hydraulic opening (flow capacity).")]
        public ValveChangeType ValveChangeType { get; set; } = ValveChangeType.Stem;

        [Category("General"), DisplayName("PCV Curve ID"), Description("The valve characteristic curve specifying the relationship between Cv percent and stem position percent.")
            , TypeConverter(typeof(BaseStringConverter))]
        public string PCVCurve { get; set; }


        /// <summary>
        /// Off by default here, whereas the pump's check valve defaults to installed. The diameter,
        /// coefficient and time below keep their defaults either way.
        /// </summary>
        [Category("Check Valve"), DisplayName("CV Installed")]
        public bool CVInstalled { get; set; } = false;

        [Category("Check Valve"), DisplayName("CV Reopen")]
        public bool ReopenCV { get; set; } = false;

        [Category("Check Valve"), DisplayName("CV Diameter (in or mm)")]
        public double CVDiameter { get; set; } = 6;

        [Category("Check Valve"), DisplayName("CV Loss Coefficient")]
        public double CVCoeff { get; set; } = 0.1;

        [Category("Check Valve"), DisplayName("CV Open/Close Time (sec)")]
        public double CVTime { get; set; } = 1;

    }
}
