/*
 * Holds the settings of a multi-species water quality model, each with a default value that stays
 * in place until something assigns it. The Category, DisplayName, Description and ReadOnly
 * attributes from System.ComponentModel group and label the properties for a property grid.
 * MSXReader fills most of these properties from an [OPTIONS] section. When a value in the file
 * cannot be parsed, the reader's fallback can differ from the default declared here, so a bad
 * entry and an absent entry do not always give the same result.
 */
using System.ComponentModel;
using System.Linq;

namespace CyneTra.Core.Water.MSX
{
    public class MSXOption
    {

        [Category("Units")]
        [DisplayName("Area Units")]
        [Description("The units used to express pipe wall surface area.")]
        public MsxAreaUnits AreaUnits { get; set; } = MsxAreaUnits.ft2;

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

        [Category("General")]
        [DisplayName("Time Step (sec)")]
        [Description("The time step, in seconds, used to integrate the reaction system. The default is 300.")]
        public double TimeStep { get; set; } = 300D;       

        [Category("Tolerance")]
        [DisplayName("Absolute Tolerance")]
        [Description("The default absolute tolerance used to determine when two concentration levels of a species are the same. The default is 0.0001.")]
        public double ATol { get; set; } = 0.0001D;

        [Category("Tolerance")]
        [DisplayName("Relative Tolerance")]
        [Description("A default relative accuracy level on a species’ concentration used to adjust time steps in the RK5 and ROS2 integration methods. The default is 0.001.")]
        public double RTol { get; set; } = 0.001D;

        [Category("General")]
        [DisplayName("Max Segments")]
        [Description("The maximum number of water quality segments any pipe can have. The default setting is 5000. Reducing this number can speed up the simulation time but may lead to more numerical diffusion.")]
        public int MaxSegments { get; set; } = 5000;

        [Category("Dispersion")]
        [DisplayName("Peclet")]
        [Description("The Peclet number above which the dispersion effect is neglected. The default value is 1000.0. Reducing this number excludes more pipes from dispersion modeling.")]
        public double Peclet { get; set; } = 1000D;

        [Category("General")]
        [DisplayName("Base Model")]
        [Description("The built-in model it is based on.")]
        [ReadOnly(true)]
        public MsxModelSeed BaseModel { get; set; } = MsxModelSeed.None;

        [Category("Hotstart")]
        [DisplayName("Hotstart File Option")]
        [Description("Whether a hot start file is used or saved. Select the USE_SAVE option to continuously use and save a hot start file.")]
        public virtual HotstartOption HotstartOption { get; set; } = HotstartOption.NONE;

        [Category("Hotstart")]
        [DisplayName("Hotstart File")]
        [Description("Location of the hotstart file.")]
        public virtual string HotstartFile { get; set; } = "";
    }
}
