/*
 * Holds the dynamic-wave routing settings as a flat set of auto-properties, each preset to its
 * default and tagged for display in a property grid. The numbered category prefixes make the grid,
 * which sorts categories by name, list Options, Time Steps, Convergence and Parallel Computing in
 * that order. No setter validates its value, so any range checking has to happen where these
 * settings are consumed. GetFMEquationString is the only behavior, and it reduces the force main
 * choice to a short code.
 */
using System.ComponentModel;
using System.Drawing.Design;

namespace CyneTra.Core.SWMM
{
    /// <summary>
    /// Every property is an auto-property with an initializer, so a new instance already carries a
    /// full default configuration and can be shown or saved without further setup.
    /// </summary>
    public class OptionDynamicWave
    {
        /// <summary>
        /// Returns "D-W" only for Darcy_Weisbach; every other value, including the Hazen_Williams
        /// default, yields "H-W".
        /// </summary>
        public string GetFMEquationString()
        {
            if (FMEquation == ForceMainEquation.Darcy_Weisbach) return "D-W";
            else return "H-W";
        }
        // ----- Category 1 -----       
        [Category("1: Options")]
        [DisplayName("Inertial Terms")]
        public InertialTerm InertialTerms { get; set; } = InertialTerm.Dampen;

        [Category("1: Options")]
        [DisplayName("Normal Flow Criterion")]
        public NormalFlowCriterion NormalFlowCriterion { get; set; } = NormalFlowCriterion.Both;

        /// <summary>
        /// Defaults to Hazen_Williams, which GetFMEquationString reports as "H-W".
        /// </summary>
        [Category("1: Options")]
        [DisplayName("Force Main Equation")]
        public ForceMainEquation FMEquation { get; set; } = ForceMainEquation.Hazen_Williams;

        [Category("1: Options")]
        [DisplayName("Surcharge Method")]
        [Description("Selects the pressurized-flow representation used when closed conduits become full. Options include the Extran, Slot, and Dynamic Preissmann Slot methods.")]
        public SurchargeMethod SurchargeMethod { get; set; } = SurchargeMethod.Extran;

        /// <summary>
        /// Read alongside SurchargeMethod; the property itself does not check that method, so it
        /// keeps its value whichever surcharge method is selected.
        /// </summary>
        [Category("1: Options")]
        [DisplayName("Dynamic Slot Celerity")]
        [Description("Specifies the target pressure-wave celerity (ft/s or m/s) used by the Dynamic Preissmann Slot method. Higher values reduce slot storage and more closely represent incompressible pressurized flow. It requires Dynamic Slot of surchage method.")]
        public double DPS { get; set; } = 100.0;

        /// <summary>
        /// A fraction, not a percentage: the default 0.010 means a slot one hundredth of the
        /// conduit's maximum width.
        /// </summary>
        [Category("1: Options")]
        [DisplayName("Slot Ratio")]
        [Description("The ratio of the slot width to the conduit’s maximum width.")]
        public double SlotRatio { get; set; } = 0.010;

        [Category("1: Options")]
        [DisplayName("Node Continuity")]
        [Description("Selects the formulation used to solve the junction continuity equation during dynamic-wave routing. Options include the legacy Explicit method (SWMM5) and the Semi-Implicit method (SWMM6).")]
        public NodeContinuity NodeContinuity { get; set; } = NodeContinuity.Explicit;

        // ----- Category 2 -----
        [Category("2: Time Steps")]
        [DisplayName("Variable Step Adjusted by")]
        public double VariableStepAdjusted { get; set; } = 0;

        /// <summary>
        /// Held in seconds as a double, so fractional values such as the 0.5 default are allowed.
        /// </summary>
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

        [Category("3: Convergence")]
        [DisplayName("Anderson Acceleration")]
        [Description("Applies Anderson acceleration to the iterative dynamic-wave solution process. This can improve convergence and reduce the number of iterations required per time step.")]
        public bool Anderson { get; set; } = false;

        // ----- Category 4 -----
        [Category("4: Parallel Computing")]
        [DisplayName("Number of Parallel Threads")]
        public int Threads { get; set; } = 1;
    }
}
