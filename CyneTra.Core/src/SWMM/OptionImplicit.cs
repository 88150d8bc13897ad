/*
 * Holds the implicit routing engine's settings for display and editing in a property grid, each
 * property starting at its default value. It repeats several dynamic-wave settings, such as the
 * force main equation, slot ratio, variable step, convergence limits and threads. It keeps its own
 * surcharge enum and adds slot smoothing, force main inertia and momentum weighting. Unlike the
 * dynamic-wave options it also carries its own routing and reporting steps as time strings, which
 * is why the general time-step options point implicit users here for the reporting step.
 */
using System.ComponentModel;
using System.Drawing.Design;

namespace CyneTra.Core.SWMM
{
    public class OptionImplicit
    {
        /// <summary>
        /// Uses the same mapping as the dynamic-wave options: "D-W" for Darcy_Weisbach and "H-W"
        /// for any other value.
        /// </summary>
        public string GetFMEquationString()
        {
            if (FMEquation == ForceMainEquation.Darcy_Weisbach) return "D-W";
            else return "H-W";
        }
        [Category("1: Options")]
        [DisplayName("Force Main Equation")]
        public ForceMainEquation FMEquation { get; set; } = ForceMainEquation.Hazen_Williams;

        [Category("1: Options")]
        [DisplayName("Slot Ratio")]
        [Description("The ratio of the slot width to the conduit’s maximum width, expressed as a percentage.")]
        public double SlotRatio { get; set; } = 0.01;

        /// <summary>
        /// Enabled by default, unlike IgnoreInertia, which leaves force main inertia in the
        /// solution unless it is switched on.
        /// </summary>
        [Category("1: Options")]
        [DisplayName("Slot Smoothing")]
        [Description("Allow smoothing of the Preissmann slot.")]
        public bool SlotSmooth { get; set; } = true;

        [Category("1: Options")]
        [DisplayName("Ignore Force Main Inertia")]
        [Description("Ignore the inertial terms in force main solution.")]
        public bool IgnoreInertia { get; set; } = false;

        /// <summary>
        /// Typed as ImplicitSurchargeMethod, an enum separate from the dynamic-wave
        /// SurchargeMethod, so values are not shared between the two option sets without
        /// conversion.
        /// </summary>
        [Category("1: Options")]
        [DisplayName("Surcharge Method")]
        [Description("Selects the pressurized-flow representation used when closed conduits become full. Options include Slot and Dynamic Preissmann Slot methods.")]
        public ImplicitSurchargeMethod SurchargeMethod { get; set; } = ImplicitSurchargeMethod.Slot;

        [Category("1: Options")]
        [DisplayName("Dynamic Slot Celerity")]
        [Description("Specifies the target pressure-wave celerity (ft/s or m/s) used by the Dynamic Preissmann Slot method. Higher values reduce slot storage and more closely represent incompressible pressurized flow.  It requires Dynamic Slot of surchage method.")]
        public double DPS { get; set; } = 100.0;

        [Category("1: Options")]
        [DisplayName("Momentum Weighting")]
        [Description("Momentum Weighting controls how the solver weights the flow area and hydraulic radius when evaluating momentum terms under transcritical flow conditions. Available options are Central and Upwind. The Upwind option may improve stability for models with extensive mixed-flow or transcritical flow conditions.")]
        public MomentumWeighting Weighting { get; set; } = MomentumWeighting.Upwind;

        // ----- Category 2 -----
        [Category("2: Time Steps")]
        [DisplayName("Routing Step (sec)")]
        public string RoutingStep { get; set; } = "0:00:15";

        /// <summary>
        /// Stored as H:MM:SS text, like RoutingStep, so its format is not checked when it is set;
        /// the defaults are 15 seconds for routing and 15 minutes for reporting.
        /// </summary>
        [Category("2: Time Steps")]
        [DisplayName("Reporting Step")]
        public string ReportStep { get; set; } = "0:15:00";

        [Category("2: Time Steps")]
        [DisplayName("Variable Step Adjusted by")]
        public double VariableStepAdjusted { get; set; } = 0;

        [Category("2: Time Steps")]
        [DisplayName("Min Variable Time Step (sec)")]
        public double VariableMinStep { get; set; } = 0.5;

        [Category("2: Time Steps")]
        [DisplayName("Conduit Lengthening (sec)")]
        public double LengtheningStep { get; set; } = 0;

        // ----- Category 3 -----
        [Category("3: Convergence")]
        [DisplayName("Min Nodal Surface Area")]
        public double MinSurfArea { get; set; } = 12.566;


        [Category("3: Convergence")]
        [DisplayName("Head Tolerance")]
        public double HeadTol { get; set; } = 0.0050;

        [Category("3: Convergence")]
        [DisplayName("Max Trials")]
        public int MaxTrials { get; set; } = 8;


        // ----- Category 4 -----
        [Category("4: Parallel Computing")]
        [DisplayName("Number of Parallel Threads")]
        public int Threads { get; set; } = 1;
    }
}
