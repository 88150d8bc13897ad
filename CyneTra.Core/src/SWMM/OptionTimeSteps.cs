/*
 * Holds the general SWMM time-step settings for a property grid: the reporting, dry and wet
 * runoff, control rule and routing steps as H:MM:SS text, plus a switch and percentage tolerances
 * for skipping steady flow periods. The step strings are stored as typed, without parsing or
 * validation.
 */
using System.ComponentModel;
using System.Drawing.Design;

namespace CyneTra.Core.SWMM
{
    public class OptionTimeSteps
    {
        [Category("1: Time Steps")]
        [DisplayName("Reporting Step")]
        [Description("Reporting time step for the SWMM engine. For the implicit engine, please specify the reporting time step in the Implicit FSGI properties.")]
        public string ReportStep { get; set; } = "0:15:00";

        [Category("1: Time Steps")]
        [DisplayName("Runoff Step - Dry Weather")]
        public string DryStep { get; set; } = "1:00:00";

        [Category("1: Time Steps")]
        [DisplayName("Runoff Step - Wet Weather")]
        public string WetStep { get; set; } = "0:05:00";

        /// <summary>
        /// Defaults to zero time and is written with two-digit hours, unlike the other step
        /// strings.
        /// </summary>
        [Category("1: Time Steps")]
        [DisplayName("Control Rule Step")]
        public string RuleStep { get; set; } = "00:00:00";

        [Category("1: Time Steps")]
        [DisplayName("Routing Step (sec)")]
        public string RoutingStep { get; set; } = "0:00:15";

        [Category("2: Steady Flow Periods")]
        [DisplayName("Skip Steady Flow Periods")]
        public bool SkipSteadyFlow { get; set; } = false;

        /// <summary>
        /// Both tolerances are percentages, so the default 5 means five percent rather than a
        /// fraction.
        /// </summary>
        [Category("2: Steady Flow Periods")]
        [DisplayName("System Flow Tolernace (%)")]
        public double SysFlowTol { get; set; } = 5;

        [Category("2: Steady Flow Periods")]
        [DisplayName("Lateral Flow Tolernace (%)")]
        public double LatFlowTol { get; set; } = 5;
    }
}
