/*
 * Defines the model objects the reader fills and a property-grid host can display. MSXOption
 * carries default values that stay in place for any option the file omits. Its Category,
 * DisplayName, Description and ReadOnly attributes control how each option is grouped, labelled
 * and edited. The other classes are plain records, one per line of the matching input section,
 * linked to each other only through string IDs such as SpecieId and CoeffId.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using System.ComponentModel;

namespace CyneTra.Core.Water.MSX
{
    public class MSXOption
    {
        [Category("Units")]
        [DisplayName("Area Units")]
        [Description("The units used to express pipe wall surface area.")]
        public MsxAreaUnits AreaUnits { get; set; } = MsxAreaUnits.ft2;

        /// <summary>
        /// ReadOptions falls back to SEC, not this HR value, when a time-units entry does not
        /// parse; HR applies only when the entry is absent.
        /// </summary>
        [Category("Units")]
        [DisplayName("Time Units")]
        [Description("The units in which all reaction rate terms are expressed. The default units are hours(HR).")]
        public MsxTimeUnits TimeUnits { get; set; } = MsxTimeUnits.HR;

        [Category("General")]
        [DisplayName("Solver")]
        [Description("Solver is the choice of numerical integration method used to solve the reaction system. (EUL = standard Euler integrator; RK5 = Runge - Kutta 5th; ROS2 = 2 order integrator. The default solver is EUL)")]
        public MsxSolver Solver { get; set; } = MsxSolver.EUL;

        [Category("General")]
        [DisplayName("Full Coupling")]
        [Description("Coupling determines to what degree the solution of any algebraic equilibrium equations is coupled to the integration of the reaction rate equations. The default is false.")]
        public bool FullCoupling { get; set; } = false;

        [Category("Accelerator")]
        [DisplayName("Compiler")]
        [Description("Compiler determines if the chemical reaction system being modeled should first be compiled before the simulation begins to accelerate simulation speed. The default is None.")]
        public MsxCompiler Compiler { get; set; } = MsxCompiler.NONE;

        /// <summary>
        /// The reader stores TIMESTEP as given, so a value that converts to 0 replaces this 300.
        /// </summary>
        [Category("General")]
        [DisplayName("Time Step (sec)")]
        [Description("The time step, in seconds, used to integrate the reaction system. The default is 300.")]
        public double TimeStep { get; set; } = 300;

        [Category("Tolerance")]
        [DisplayName("Absolute Tolerance")]
        [Description("The default absolute tolerance used to determine when two concentration levels of a species are the same. The default is 0.0001.")]
        public double ATol { get; set; } = 0.0001;

        [Category("Tolerance")]
        [DisplayName("Relative Tolerance")]
        [Description("A default relative accuracy level on a species’ concentration used to adjust time steps in the RK5 and ROS2 integration methods. The default is 0.001.")]
        public double RTol { get; set; } = 0.001;

        [Category("General")]
        [DisplayName("Max Segments")]
        [Description("The maximum number of water quality segments any pipe can have. The default setting is 5000. Reducing this number can speed up the simulation time but may lead to more numerical diffusion.")]
        public int MaxSegments { get; set; } = 5000;

        [Category("Dispersion")]
        [DisplayName("Peclet")]
        [Description("The Peclet number above which the dispersion effect is neglected. The default value is 1000.0. Reducing this number excludes more pipes from dispersion modeling.")]
        public double Peclet { get; set; } = 1000;

        /// <summary>
        /// ReadOnly(true) makes the grid show this value without allowing edits; no input keyword
        /// sets it, so a parsed model keeps None.
        /// </summary>
        [Category("General")]
        [ReadOnly(true)]
        [DisplayName("Base Model")]
        [Description("The built-in model it is based on.")]
        public MsxModelSeed BaseModel { get; set; } = MsxModelSeed.None;

        /// <summary>
        /// Virtual, so a subclass can override it. No input keyword sets it or HotstartFile, so a
        /// parsed model keeps NONE and an empty path.
        /// </summary>
        [Category("Hotstart")]
        [DisplayName("Hotstart File Option")]
        [Description("Whether a hot start file is used or saved. Select the USE_SAVE option to continuously use and save a hot start file.")]
        public virtual HotstartOption HotstartOption { get; set; } = HotstartOption.NONE;


        [Category("Hotstart")]
        [DisplayName("Hotstart File")]
        [Description("Location of the hotstart file.")]
        public virtual string HotstartFile { get; set; } = "";

    }

    public class MsxSpecie
    {
        [DisplayName("Species")]
        public string AssetId { get; set; }

        public MsxSpecieType Type { get; set; }

        public string Units { get; set; }

        [DisplayName("Absolute Tolerance")]
        public double ATol { get; set; }

        [DisplayName("Relative Tolerance")]

        public double RTol { get; set; }

        /// <summary>
        /// Stays 0.0 unless a [DIFFUSIVITY] line, placed after the species section, names this
        /// species.
        /// </summary>
        [DisplayName("Relative Diffusivity")]
        public double Diffusivity { get; set; } = 0.0;

        /// <summary>
        /// Description here and on the other records is not filled by the reader.
        /// </summary>
        public string Description { get; set; }


    }

    public class MsxCoefficient
    {
        [DisplayName("Coefficient")]
        public string AssetId { get; set; }
        public MsxCoeffType Type { get; set; }


        [DisplayName("Global Value")]
        public double Coeff { get; set; }

        public string Description { get; set; }


    }

    public class MsxTerm
    {
        [DisplayName("Term")]
        public string AssetId { get; set; }

        public string Exppression { get; set; }
        public string Description { get; set; }

    }

    /// <summary>
    /// Exppression holds the text before the first ';' of the input line. Format records EQUIL,
    /// RATE, or Formula for any other word.
    /// </summary>
    public class MsxPipe
    {
        public MsxExpressFormat Format { get; set; }
        public string SpecieId { get; set; }


        public string Exppression { get; set; }

        public string Description { get; set; }

    }

    public class MsxTank
    {
        public MsxExpressFormat Format { get; set; }
        public string SpecieId { get; set; }


        public string Exppression { get; set; }

        public string Description { get; set; }

    }

    public class MsxSource
    {
        public MsxSourceType Type { get; set; }
        public string NodeId { get; set; }

        public string SpecieId { get; set; }

        public double Strength { get; set; }
        public string PatternId { get; set; }
    }

    /// <summary>
    /// For GLOBAL entries AssetId is never assigned and stays null; node and link entries set it.
    /// </summary>
    public class MsxQuality
    {
        public MsxQualityType Type { get; set; }
        public string AssetId { get; set; }

        public string SpecieId { get; set; }

        [DisplayName("Concentration")]
        public double Concen { get; set; }
    }


    /// <summary>
    /// The DisplayName labels differ from the property names: CoeffId is shown as 'Parameter' and
    /// the numeric Parameter as 'Value'. AssetId names a pipe or a tank depending on Type.
    /// </summary>
    public class MsxParameter
    {
        [DisplayName("Parameter")]
        public string CoeffId { get; set; }
        public MsxParameterType Type { get; set; }

        [DisplayName("Pipe/Tank ID")]
        public string AssetId { get; set; }

        [DisplayName("Value")]
        public double Parameter { get; set; }
    }
}
