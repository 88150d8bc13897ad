/*
 * Holds the hydraulic solver options that a categorized property grid edits: units, headloss
 * formula, fluid properties, convergence controls and demand settings. Category names carry
 * numeric prefixes so that the grid's alphabetical category order lists Hydraulics, Convergence
 * and Demand in that sequence. Properties marked Browsable(false) stay out of the grid but remain
 * public for code and serialization. The pressure unit is kept in a nullable backing value and,
 * while that is unset, is derived from the flow unit each time it is read.
 */
using CsvHelper.Configuration.Attributes;
using CyneTra.Core.Common;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace CyneTra.Core.Water
{
    /// <summary>
    /// same concept as OptionModel (for modeling)
    /// </summary>
    public class OptionHydraulic
    {
        /// <summary>
        /// reserved for UI to update model object within the model based on the UID
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Browsable(false)]
        public virtual Guid UID { get; set; }

        /// <summary>
        /// Hidden from the grid and limited to 64 characters in a mapped schema; the constructor
        /// leaves it null.
        /// </summary>
        [StringLength(64)]
        [Browsable(false)]
        public string ID { get; set; }

        #region Hydraulic

        /// <summary>
        /// Besides choosing the unit system, this value decides the pressure unit whenever no
        /// pressure unit has been set explicitly.
        /// </summary>
        [Category("1: Hydraulics")]
        [DisplayName("Flow Unit")]
        [Description("Units used for flow measurement. The selected flow units determine whether the model's input uses US (imperial) or SI (international) units.")]
        public virtual FlowUnit FlowUnit { get; set; }

        /// <summary>
        /// Raw stored pressure unit, where null means no explicit choice. Because PressureUnit is
        /// ignored by Newtonsoft.Json, this property carries the choice through JSON, so a null
        /// written out stays null on reload and the unit keeps following FlowUnit.
        /// </summary>
        [Browsable(false)]
        public PressureUnit? PUnit { get => pUnit; set => pUnit = value; }

        [Category("1: Hydraulics")]
        [DisplayName("Pressure Unit")]
        [Description("Units used for pressure measurement.")]
        [Newtonsoft.Json.JsonIgnore]
        public PressureUnit PressureUnit
        {
            // Reading never returns null: an explicit PUnit wins, and otherwise the unit is
            // inferred from FlowUnit.
            get
            {
                if (PUnit == null)
                {
                    // Flow-unit enum values 0 through 4 map to psi and every higher value maps to
                    // m. Because of this cast, adding or reordering FlowUnit members changes which
                    // units count as US.
                    if ((int)FlowUnit < 5) // US
                        return PressureUnit.psi;
                    else
                        return PressureUnit.m;
                }
                else
                {
                    return PUnit.Value;
                }
            }
            // Any assignment stores an explicit unit, so later FlowUnit changes no longer alter
            // the pressure unit.
            set => PUnit = value;
        }

        /// <summary>
        /// This and the next three nullable values are hidden from the grid and are not set by the
        /// constructor, so they start as null.
        /// </summary>
        [Browsable(false)]
        public virtual Nullable<Single> HeadTolerance { get; set; }

        [Browsable(false)]
        public virtual Nullable<Single> FlowTolerance { get; set; }

        [Browsable(false)]
        public virtual Nullable<Single> FlowResistTolerance { get; set; }

        [Browsable(false)]
        public virtual Nullable<Single> GlobalRoughness { get; set; }

        /// <summary>The relative convergence tolerance that the run options service reads and sets.</summary>
        [Browsable(false)]
        public virtual Single RelTolerance { get; set; }


        /// <summary>
        /// The constructor leaves this at the enum's zero value, and the three nullable PDA fields
        /// below start as null.
        /// </summary>
        [Category("3: Demand")]
        [DisplayName("Demand Model")]
        [Description("Selects between demand or pressure driven analysis – DDA or PDA, respectively. DDA assumes demands are fixed at a given point in time, while PDA assumes demands are a function of pressure. The PDA option can be used to find a solution when negative pressures are present in a DDA.")]
        public virtual DemandModel DemandModel { get; set; }

        [Category("3: Demand")]
        [DisplayName("Min. Pressure")]
        [Description("In a PDA, the pressure below which demand is assumed to be zero.")]
        public Nullable<Single> MinPressure { get; set; }

        [Category("3: Demand")]
        [DisplayName("Required Pressure")]
        [Description("In a PDA, the pressure required to deliver the full demand.")]
        public Nullable<Single> RequiredPressure { get; set; }

        [Category("3: Demand")]
        [DisplayName("Pressure Exponent")]
        [Description("PDA assumes a pressure demand relation raised to an exponent. Standard value is 0.5.")]
        public Nullable<Single> PressureExponent { get; set; }

        /// <summary>
        /// This and FullStatusReport have no Category attribute, so they fall into the property
        /// grid's default category rather than a numbered one.
        /// </summary>
        [DisplayName("Hydraulic File")]
        [Description("Specifies whether to save a hydraulic file for post-simulation use or to use a previously saved hydraulic file in the next simulation.")]
        public virtual HydFileType UseOrSaveHydFile { get; set; } = HydFileType.NONE;

        [DisplayName("Full Status Report")]
        [Description("If set to true, a full status report will be produced after the analysis. Use full status reporting for debugging purposes only.")]
        public virtual bool FullStatusReport { get; set; } = false;

        /// <summary>
        /// Hidden from the grid and not set by the constructor, so it starts at 0.
        /// </summary>
        [Browsable(false)]
        public virtual int ExtraIteration { get; set; }

        #endregion


        #region Operational

        /// <summary>
        /// Declared in the Operational region but shown under the same grid category as FlowUnit,
        /// because regions do not affect grid categories.
        /// </summary>
        [Category("1: Hydraulics")]
        [DisplayName("Headloss Formula")]
        [Description("Specifies the headloss equation (Hazen-Williams, Darcy-Weisbach, or Chezy-Manning) used in pipes. The selected equation also determines how the pipe Roughness attribute is interpreted.")]
        public virtual HeadLossType HeadlossModel { get; set; }

        [Category("1: Hydraulics")]
        [DisplayName("Specific Gravity")]
        [Description("The ratio of the density of the fluid being modeled to that of water at 4 deg. C (unitless).")]
        public virtual Nullable<Single> SpecificGravity { get; set; }

        [Category("1: Hydraulics")]
        [DisplayName("Relative Viscosity")]
        [Description("The kinematic viscosity of the fluid being modeled relative to that of water at 20 deg. C (1.0 centistoke).")]
        public virtual Nullable<Single> SpecificViscosity { get; set; }

        #endregion

        #region Simulation

        [Category("2: Convergence")]
        [DisplayName("Max. Trials")]
        [Description("The maximum number of trials used to solve network hydraulics at each hydraulic time step of a simulation. The default is 40.")]
        public virtual Int32 MaxTrials { get; set; }

        /// <summary>
        /// No DisplayName is given, so the grid labels this by its property name.
        /// </summary>
        [Category("2: Convergence")]
        [Description("Convergence criterion used to signal that a solution has been found to the nonlinear equations that govern network hydraulics. Trials end when the sum of all flow changes divided by the sum of all link flows is less than this number. Suggested value is 0.001.")]
        public virtual Nullable<Single> Accuracy { get; set; }

        [Category("2: Convergence")]
        [DisplayName("Status Check Frequency")]
        [Description("This sets the number of solution trials that pass during hydraulic balancing before the status of pumps, check valves, flow control valves and pipes connected to tanks are once again updated. The default value is 2, meaning that status checks are made every other trial. A value equal to the maximum number of trials would mean that status checks are made only after a system has converged. (Whenever a status change occurs the trials must continue since the current solution may not be balanced.) The frequency of status checks on pressure reducing and pressure sustaining valves(PRVs and PSVs) is determined by the Damping Limit option.")]
        public virtual Nullable<Int32> CheckFrequency { get; set; }

        [Category("2: Convergence")]
        [DisplayName("Max. Trial Checks")]
        [Description("This is the number of solution trials after which periodic status checks on pumps, check valves, flow control valves and pipes connected to tanks are discontinued. Instead, a status check is made only after convergence is achieved.The default value is 10, meaning that after 10 trials, instead of checking status every Status Check Frequency trials, status is checked only at convergence.")]
        public virtual Nullable<Int32> MaxTrialCheck { get; set; }

        [Category("2: Convergence")]
        [DisplayName("Damping Limit")]
        [Description("This is the accuracy value at which solution damping and status checks on PRVs and PSVs should begin.Damping limits all flow changes to 60 % of what they would otherwise be as future trials unfold.The default is 0 which indicates that no damping should be used and that status checks on control valves are made at every iteration.Damping might be needed on networks that have trouble converging, in which case a limit of 0.01 is suggested.")]
        public virtual Nullable<Single> DampLimit { get; set; }

        [Category("2: Convergence")]
        [DisplayName("If Unbalanced")]
        [Description("Determines what happens if a hydraulic solution cannot be reached within the prescribed number of trails at some hydraulic time step into the simulation. STOP will halt the entire analysis at that point. CONTINUE will continue the analysis with a warning message issued.")]
        public virtual Unbalanced Unbalanced { get; set; }

        /// <summary>
        /// The constructor initializes this to 0.1, independently of Accuracy.
        /// </summary>
        [Category("2: Convergence")]
        [DisplayName("WQ Tolerance")]
        [Description("Prescribes the convergence criterion that determines when a hydraulic solution has been reached. The trials end when the sum of all flow changes from the previous solution divided by the total flow in all links is less than this number. The default is 0.001.")]
        public virtual Nullable<Single> Tolerance { get; set; }

        [Category("1: Hydraulics")]
        [DisplayName("Emitter Exponent")]
        [Description("Specifies the power to which the pressure at a junction is raised when computing the flow issuing from an emitter. The default is 0.5.")]
        public Nullable<Single> EmitterExponent { get; set; }

        /// <summary>
        /// Non-nullable, so an unset value would be 0. The constructor sets it to 1 so that
        /// baseline demands are used unchanged.
        /// </summary>
        [Category("3: Demand")]
        [DisplayName("Demand Multiplier")]
        [Description("Used to adjust the values of baseline demands for all junctions and all demand categories. The default value is 1.0.")]
        public Single DemandMultiplier { get; set; }

        /// <summary>
        /// Holds a pattern ID as plain text, and the constructor points it at pattern "1"; nothing
        /// here checks that such a pattern exists.
        /// </summary>
        [Category("3: Demand")]
        [DisplayName("Default Pattern ID")]
        [Description("ID of a time pattern to be applied to demands at those junctions where no time pattern is specified. If no such pattern exists then demands will not vary at these locations.")]
        public virtual string DefaultDemandPatternId { get; set; }

        /// <summary>
        /// Not set by the constructor, so this and MaxFlowChange start as null.
        /// </summary>
        [Category("2: Convergence")]
        [DisplayName("Max. Head Error")]
        [Description("Augments the Accuracy option. Specifies the maximum head loss error any network link can have for hydraulic convergence to occur (ft or m). The default value of 0 indicates that no head error limit applies.")]
        public virtual Nullable<Single> MaxHeadError { get; set; }

        [Category("2: Convergence")]
        [DisplayName("Max. Flow Change")]
        [Description("Augments the Accuracy option. Specifies the largest change in flow that any network element(link, emitter, or pressure - dependent demand) can have for hydraulic convergence to occur. The default value of 0 indicates that no flow change limit applies.")]
        public virtual Nullable<Single> MaxFlowChange { get; set; }

        #endregion


        #region Network Data

        /// <summary>
        /// Kept in the Network Data region but displayed with the other demand settings under
        /// category 3.
        /// </summary>
        [Category("3: Demand")]
        [DisplayName("Exclude Isolated Demands")]
        [Description("Exclude demands from isolated junctions.")]
        public bool ExcludeIsolatedDmd { get; set; } = false;

        #endregion


        /// <summary>
        /// Each new instance gets a fresh UID and starts in GPM with Hazen-Williams headloss, unit
        /// specific gravity and viscosity, and the convergence and demand values below. Members not
        /// assigned here keep their type defaults, which is null for the nullable ones.
        /// </summary>
        public OptionHydraulic()
        {
            UID = Guid.NewGuid();

            FlowUnit = FlowUnit.GPM;

            HeadlossModel = HeadLossType.Hazen_Williams;
            SpecificGravity = 1;
            SpecificViscosity = 1;

            MaxTrials = 40;
            Accuracy = (float)0.001;

            // Status checks start every 2 trials and become periodic only up to trial 10. A
            // DampLimit of 0 leaves damping off, and Continue lets a run proceed past an
            // unbalanced step.
            CheckFrequency = 2;
            MaxTrialCheck = 10;
            DampLimit = 0;
            Unbalanced = Unbalanced.Continue;

            DefaultDemandPatternId = "1";
            DemandMultiplier = 1;

            EmitterExponent = (float)0.5;
            Tolerance = (float)0.1;

        }

        /// <summary>
        /// Backing value for PUnit, hidden from debugger views so only the property shows there. It
        /// starts null, so a new instance reports psi or m from FlowUnit until a unit is set.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private PressureUnit? pUnit = null;

    }
}
