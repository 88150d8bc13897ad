/*
 * Describes one pollutant's concentrations, decay, co-pollutant link and settling velocities as
 * property-grid fields, edited through PollutantEditor. Fields without initializers start at 0,
 * while Units, Sflag, CoPoll, Settling and Terminal carry their own defaults.
 */
using System.ComponentModel;
using System.Drawing.Design;

namespace CyneTra.Editor.SWMM;

[Editor(typeof(PollutantEditor), typeof(UITypeEditor))]
public class Pollutant
{

    /// <summary>
    /// Read-only in the grid, so the ID cannot be changed there.
    /// </summary>
    [Category("(ID)")]
    [ReadOnly(true)]
    [DisplayName("Pollutant ID")]
    public string AssetId { get; set; }

    [Category("Properties")]
    [DisplayName("Rain Concen.")]
    [Description("Concentration of the pollutant in rainfall.")]
    public double Crain { get; set; }

    [Category("Properties")]
    [DisplayName("Groundwater Concen.")]
    [Description("Concentration of the pollutant in groundwater.")]
    public double Cgw { get; set; }

    [Category("Properties")]
    [DisplayName("I&I Concen.")]
    [Description("Concentration of the pollutant in inflow/infiltration.")]
    public double Cii { get; set; }

    [Category("Properties")]
    [DisplayName("Decay Coefficient")]
    [Description("First-order decay coefficient (1/days).")]
    public double Kdecay { get; set; }

    /// <summary>
    /// Read together with CoPoll, whose default "*" marks no co-pollutant according to its
    /// Description.
    /// </summary>
    [Category("Properties")]
    [DisplayName("Co-Fraction")]
    [Description("Fraction of the co-pollutant’s concentration (default is 0)")]
    public double CoFract { get; set; }

    [Category("Properties")]
    [DisplayName("DWF Concen.")]
    [Description("Pollutant concentration in dry weather flow (default is 0).")]
    public double Cdwf { get; set; }

    [Category("Properties")]
    [DisplayName("Initial Concen.")]
    [Description("Pollutant concentration throughout the conveyance system at the start of the simulation (default is 0).")]
    public double Cinit { get; set; }

    /// <summary>
    /// A free string, so the grid does not limit it to the three units listed in the Description.
    /// </summary>
    [Category("Properties")]
    [DisplayName("Units")]
    [Description("Concentration units (MG/L for milligrams per liter, UG/L for micrograms per liter, or #/L for direct count per liter.")]
    public string Units { get; set; } = "MG/L";

    /// <summary>
    /// Defaults to false, so buildup is not tied to snow cover unless this is set.
    /// </summary>
    [Category("Properties")]
    [DisplayName("Snow Only")]
    [Description("True if pollutant buildup occurs only when there is snow cover, false otherwise (default is false).")]
    public bool Sflag { get; set; } = false;

    [Category("Properties")]
    [DisplayName("Co-Pollutant")]
    [Description("Name of a co-pollutant (default is no co-pollutant designated by a *)")]
    public string CoPoll { get; set; } = "*";

    /// <summary>
    /// Settling defaults to 0.1 and Terminal to 1, both in ft/s or m/s. The class does not check
    /// the two against each other.
    /// </summary>
    [Category("Sedimentation")]
    [DisplayName("Settling Velocity")]
    [Description("Particles settling velocity (ft/s or m/s).")]
    public double Settling { get; set; } = 0.1;

    [Category("Sedimentation")]
    [DisplayName("Terminal Velocity")]
    [Description("Threshold flow velocity to keep the particles in suspesion (ft/s or m/s).")]
    public double Terminal { get; set; } = 1;
}
