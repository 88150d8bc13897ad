using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;

namespace CyneTra.Core.SWMM
{
    /// <summary>
    /// Class OptionDates.
    /// </summary>
    public class OptionDates
    {
        /// <summary>
        /// Gets or sets the start day.
        /// </summary>
        /// <value>The start day.</value>
        [Category("1: Analysis Start")]
        [DisplayName("Starting Analysis Date ")]
        public DateTime StartDay { get; set; } = DateTime.Now.Date;

        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        /// <value>The start time.</value>
        [Category("1: Analysis Start")]
        [DisplayName("Starting Analysis Time")]
        public string StartTime { get; set; } = "00:00:00";

        /// <summary>
        /// Gets or sets the report start day.
        /// </summary>
        /// <value>The report start day.</value>
        [Category("2: Report Start")]
        [DisplayName("Report Analysis Date")]
        public DateTime ReportStartDay { get; set; } = DateTime.Now.Date;
        
        /// <summary>
        /// Gets or sets the report start time.
        /// </summary>
        /// <value>The report start time.</value>
        [Category("2: Report Start")]
        [DisplayName("Report Analysis Time")]
        public string ReportStartTime { get; set; } = "00:00:00";

        /// <summary>
        /// Gets or sets the end day.
        /// </summary>
        /// <value>The end day.</value>
        [Category("3: Analysis End")]
        [DisplayName("End Analysis Date")]
        public DateTime EndDay { get; set; } = DateTime.Now.Date;
        
        /// <summary>
        /// Gets or sets the end time.
        /// </summary>
        /// <value>The end time.</value>
        [Category("3: Analysis End")]
        [DisplayName("End Analysis Time")]
        public string EndTime { get; set; } = "06:00:00";

        /// <summary>
        /// Gets or sets the sweeping start.
        /// </summary>
        /// <value>The sweeping start.</value>
        [Category("4: Street Sweeping")]
        [DisplayName("Sart Sweeping Date")]
        public string SweepingStart { get; set; } = "01/01";

        /// <summary>
        /// Gets or sets the sweeping end.
        /// </summary>
        /// <value>The sweeping end.</value>
        [Category("4: Street Sweeping")]
        [DisplayName("End Sweeping Date")]
        public string SweepingEnd { get; set; } = "12/31";

        /// <summary>
        /// Gets or sets the dry days.
        /// </summary>
        /// <value>The dry days.</value>
        [Category("5: Dry Weather")]
        [DisplayName("Antecedent Dry Days")]
        public double DryDays { get; set; } = 0d;
    }

    /// <summary>
    /// Class OptionTimeStep.
    /// </summary>
    public class OptionTimeSteps
    {
        /// <summary>
        /// Gets or sets the report step.
        /// </summary>
        /// <value>The report step.</value>
        [Category("1: Time Steps")]
        [DisplayName("Reporting Step")]
        [Description("Reporting time step for the SWMM engine. For the implicit engine, please specify the reporting " +
            "time step in the Implicit FSGI properties.")]
        public string ReportStep { get; set; } = "0:15:00";

        /// <summary>
        /// Gets or sets the dry step.
        /// </summary>
        /// <value>The dry step.</value>
        [Category("1: Time Steps")]
        [DisplayName("Runoff Step - Dry Weather")]
        public string DryStep { get; set; } = "1:00:00";

        /// <summary>
        /// Gets or sets the wet step.
        /// </summary>
        /// <value>The wet step.</value>
        [Category("1: Time Steps")]
        [DisplayName("Runoff Step - Wet Weather")]
        public string WetStep { get; set; } = "0:05:00";

        /// <summary>
        /// Gets or sets the rule step.
        /// </summary>
        /// <value>The rule step.</value>
        [Category("1: Time Steps")]
        [DisplayName("Control Rule Step")]
        public string RuleStep { get; set; } = "00:00:00";

        /// <summary>
        /// Gets or sets the routing step.
        /// </summary>
        /// <value>The routing step.</value>
        [Category("1: Time Steps")]
        [DisplayName("Routing Step (sec)")]
        public string RoutingStep { get; set; } = "0:00:15";

        /// <summary>
        /// Gets or sets the skip steady flow.
        /// </summary>
        /// <value>The skip steady flow.</value>
        [Category("2: Steady Flow Periods")]
        [DisplayName("Skip Steady Flow Periods")]
        public bool SkipSteadyFlow { get; set; } = false;

        /// <summary>
        /// Gets or sets the sys flow tol.
        /// </summary>
        /// <value>The sys flow tol.</value>
        [Category("2: Steady Flow Periods")]
        [DisplayName("System Flow Tolernace (%)")]
        public double SysFlowTol { get; set; } = 5;

        /// <summary>
        /// Gets or sets the lat flow tol.
        /// </summary>
        /// <value>The lat flow tol.</value>
        [Category("2: Steady Flow Periods")]
        [DisplayName("Lateral Flow Tolernace (%)")]
        public double LatFlowTol { get; set; } = 5;
    }

    /// <summary>
    /// Class OptionDynamicWave.
    /// </summary>
    public class OptionDynamicWave
    {
        /// <summary>
        /// Gets the fm equation string.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetFMEquationString()
        {
            // Any value other than Darcy_Weisbach, including the Hazen_Williams default, falls to
            // the "H-W" branch, so only Darcy_Weisbach yields "D-W".
            if(FMEquation == ForceMainEquation.Darcy_Weisbach)
            {
                // Short code for the Darcy_Weisbach force main equation.
                return "D-W";
            }
            else
            {
                // Fallback for every other ForceMainEquation value; adding a new enum member would
                // also return "H-W" unless a branch is added above.
                return "H-W";
            }
        }

        /// <summary>
        /// Gets or sets the inertial terms.
        /// </summary>
        /// <value>The inertial terms.</value>
        [Category("1: Options")]
        [DisplayName("Inertial Terms")]
        public InertialTerm InertialTerms { get; set; } = InertialTerm.Dampen;

        /// <summary>
        /// Gets or sets the normal flow criterion.
        /// </summary>
        /// <value>The normal flow criterion.</value>
        [Category("1: Options")]
        [DisplayName("Normal Flow Criterion")]
        public NormalFlowCriterion NormalFlowCriterion { get; set; } = NormalFlowCriterion.Both;
        
        /// <summary>
        /// Gets or sets the fm equation.
        /// </summary>
        /// <value>The fm equation.</value>
        [Category("1: Options")]
        [DisplayName("Force Main Equation")]
        public ForceMainEquation FMEquation { get; set; } = ForceMainEquation.Hazen_Williams;

        /// <summary>
        /// Gets or sets the surcharge method.
        /// </summary>
        /// <value>The surcharge method.</value>
        [Category("1: Options")]
        [DisplayName("Surcharge Method")]
        [Description("Selects the pressurized-flow representation used when closed conduits become full. Options include " +
            "the Extran, Slot, and Dynamic Preissmann Slot methods.")]
        public SurchargeMethod SurchargeMethod { get; set; } = SurchargeMethod.Extran;

        /// <summary>
        /// Gets or sets the dps.
        /// </summary>
        /// <value>The dps.</value>
        [Category("1: Options")]
        [DisplayName("Dynamic Slot Celerity")]
        [Description("Specifies the target pressure-wave celerity (ft/s or m/s) used by the Dynamic Preissmann Slot method. Higher values " +
            "reduce slot storage and more closely represent incompressible pressurized flow. It requires Dynamic Slot of surchage method.")]
        public double DPS { get; set; } = 100;

        /// <summary>
        /// Stored as entered with no conversion in this class. With the default 0.01, a conduit 2
        /// wide at its widest gets a slot 0.02 wide, in the same length unit.
        /// </summary>
        [Category("1: Options")]
        [DisplayName("Slot Ratio")]
        [Description("The ratio of the slot width to the conduit’s maximum width.")]
        public double SlotRatio { get; set; } = 0.01;

        /// <summary>
        /// Gets or sets the node continuity.
        /// </summary>
        /// <value>The node continuity.</value>
        [Category("1: Options")]
        [DisplayName("Node Continuity")]
        [Description("Selects the formulation used to solve the junction continuity equation during dynamic-wave routing. Options include " +
            "the legacy Explicit method (SWMM5) and the Semi-Implicit method (SWMM6).")]
        public NodeContinuity NodeContinuity { get; set; } = NodeContinuity.Explicit;

        /// <summary>
        /// Gets or sets the variable step.
        /// </summary>
        /// <value>The variable step.</value>
        [Category("2: Time Steps")]
        [DisplayName("Variable Step Adjusted by")]
        public double VariableStepAdjusted { get; set; } = 0;

        /// <summary>
        /// Gets or sets the min variable time step.
        /// </summary>
        /// <value>The min variable time step.</value>
        [Category("2: Time Steps")]
        [DisplayName("Min Variable Time Step (sec)")]
        public double VariableMinStep { get; set; } = 0.5;

        /// <summary>
        /// Gets or sets the lengthening step.
        /// </summary>
        /// <value>The lengthening step.</value>
        [Category("2: Time Steps")]
        [DisplayName("Conduit Lengthening (sec)")]
        public double LengtheningStep { get; set; } = 0;

        /// <summary>
        /// Gets or sets the min surf area.
        /// </summary>
        /// <value>The min surf area.</value>
        [Category("3: Convergence")]
        [DisplayName("Min Nodal Surface Area")]
        public double MinSurfArea { get; set; } = 12.566;

        /// <summary>
        /// Gets or sets the head tol.
        /// </summary>
        /// <value>The head tol.</value>
        [Category("3: Convergence")]
        [DisplayName("Head Tolerance")]
        public double HeadTol { get; set; } = 0.005;
        
        /// <summary>
        /// Gets or sets the max trials.
        /// </summary>
        /// <value>The max trials.</value>
        [Category("3: Convergence")]
        [DisplayName("Max Trials")]
        public int MaxTrials { get; set; } = 8;
        /// <summary>
        /// Gets or sets a value indicating whether to use Anderson acceleration in computing the dynamic wave solution.
        /// </summary>
        /// <value><c>true</c> if anderson; otherwise, <c>false</c>.</value>
        [Category("3: Convergence")]
        [DisplayName("Anderson Acceleration")]
        [Description("Applies Anderson acceleration to the iterative dynamic-wave solution process. This can improve " +
            "convergence and reduce the number of iterations required per time step.")]
        public bool Anderson { get; set; } = false;

        /// <summary>
        /// Gets or sets the threads.
        /// </summary>
        /// <value>The threads.</value>
        [Category("4: Parallel Computing")]
        [DisplayName("Number of Parallel Threads")]
        public int Threads { get; set; } = 1;
    }

    /// <summary>
    /// Class OptionImplicit.
    /// </summary>
    public class OptionImplicit
    {
        /// <summary>
        /// Same mapping as OptionDynamicWave.GetFMEquationString, so both engines label the force
        /// main equation with the same codes.
        /// </summary>
        public string GetFMEquationString()
        {
            // Only Darcy_Weisbach gives "D-W"; every other value, including the Hazen_Williams
            // default, returns "H-W".
            if (FMEquation == ForceMainEquation.Darcy_Weisbach)
            {
                return "D-W";
            }
            else
            {
                return "H-W";
            }
        }
        /// <summary>
        /// Gets or sets the force main equation.
        /// </summary>
        /// <value>The force main equation.</value>
        [Category("1: Options")]
        [DisplayName("Force Main Equation")]
        public ForceMainEquation FMEquation { get; set; } = ForceMainEquation.Hazen_Williams;

        /// <summary>
        /// Stored and returned exactly as typed in the property grid; this class does not scale the
        /// value.
        /// </summary>
        [Category("1: Options")]
        [DisplayName("Slot Ratio")]
        [Description("The ratio of the slot width to the conduit’s maximum width, expressed as a percentage.")]
        public double SlotRatio { get; set; } = 0.01;

        /// <summary>
        /// Gets or sets a value indicating whether [slot smooth].
        /// </summary>
        /// <value><c>true</c> if [slot smooth]; otherwise, <c>false</c>.</value>
        [Category("1: Options")]
        [DisplayName("Slot Smoothing")]
        [Description("Allow smoothing of the Preissmann slot.")]
        public bool SlotSmooth { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether [ignore inertia].
        /// </summary>
        /// <value><c>true</c> if [ignore inertia]; otherwise, <c>false</c>.</value>
        [Category("1: Options")]
        [DisplayName("Ignore Force Main Inertia")]
        [Description("Ignore the inertial terms in force main solution.")]
        public bool IgnoreInertia { get; set; } = false;

        /// <summary>
        /// Gets or sets the surcharge method.
        /// </summary>
        /// <value>The surcharge method.</value>
        [Category("1: Options")]
        [DisplayName("Surcharge Method")]
        [Description("Selects the pressurized-flow representation used when closed conduits become full. Options include Slot " +
            "and Dynamic Preissmann Slot methods.")]
        public ImplicitSurchargeMethod SurchargeMethod { get; set; } = ImplicitSurchargeMethod.Slot;

        /// <summary>
        /// Gets or sets the dps.
        /// </summary>
        /// <value>The dps.</value>
        [Category("1: Options")]
        [DisplayName("Dynamic Slot Celerity")]
        [Description("Specifies the target pressure-wave celerity (ft/s or m/s) used by the Dynamic Preissmann Slot method. Higher values " +
            "reduce slot storage and more closely represent incompressible pressurized flow.  It requires Dynamic Slot of surchage method.")]
        public double DPS { get; set; } = 100;

        /// <summary>
        /// Gets or sets the weighting factor.
        /// </summary>
        /// <value>The weighting factor.</value>
        [Category("1: Options")]
        [DisplayName("Momentum Weighting")]
        [Description("Momentum Weighting controls how the solver weights the flow area and hydraulic radius when evaluating " +
            "momentum terms under transcritical flow conditions. Available options are Central and Upwind. The Upwind option may " +
            "improve stability for models with extensive mixed-flow or transcritical flow conditions.")]
        public MomentumWeighting Weighting { get; set; } = MomentumWeighting.Upwind;

        /// <summary>
        /// Gets or sets the routing step.
        /// </summary>
        /// <value>The routing step.</value>
        [Category("2: Time Steps")]
        [DisplayName("Routing Step (sec)")]
        public string RoutingStep { get; set; } = "0:00:15";

        /// <summary>
        /// Gets or sets the report step.
        /// </summary>
        /// <value>The report step.</value>
        [Category("2: Time Steps")]
        [DisplayName("Reporting Step")]
        public string ReportStep { get; set; } = "0:15:00";

        /// <summary>
        /// Gets or sets the variable step.
        /// </summary>
        /// <value>The variable step.</value>
        [Category("2: Time Steps")]
        [DisplayName("Variable Step Adjusted by")]
        public double VariableStepAdjusted { get; set; } = 0;

        /// <summary>
        /// Gets or sets the min variable time step.
        /// </summary>
        /// <value>The min variable time step.</value>
        [Category("2: Time Steps")]
        [DisplayName("Min Variable Time Step (sec)")]
        public double VariableMinStep { get; set; } = 0.5;

        /// <summary>
        /// Gets or sets the lengthening step.
        /// </summary>
        /// <value>The lengthening step.</value>
        [Category("2: Time Steps")]
        [DisplayName("Conduit Lengthening (sec)")]
        public double LengtheningStep { get; set; } = 0;

        /// <summary>
        /// Gets or sets the min surf area.
        /// </summary>
        /// <value>The min surf area.</value>
        [Category("3: Convergence")]
        [DisplayName("Min Nodal Surface Area")]
        public double MinSurfArea { get; set; } = 12.566;

        /// <summary>
        /// Gets or sets the head tol.
        /// </summary>
        /// <value>The head tol.</value>
        [Category("3: Convergence")]
        [DisplayName("Head Tolerance")]
        public double HeadTol { get; set; } = 0.005;

        /// <summary>
        /// Gets or sets the max trials.
        /// </summary>
        /// <value>The max trials.</value>
        [Category("3: Convergence")]
        [DisplayName("Max Trials")]
        public int MaxTrials { get; set; } = 8;

        /// <summary>
        /// Gets or sets the threads.
        /// </summary>
        /// <value>The threads.</value>
        [Category("4: Parallel Computing")]
        [DisplayName("Number of Parallel Threads")]
        public int Threads { get; set; } = 1;
    }
}
