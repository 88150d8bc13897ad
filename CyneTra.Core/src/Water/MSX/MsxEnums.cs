/*
 * Enumerations for the options and element kinds of a multi-species water quality model: area and
 * time units, solver and compiler choices, species and coefficient types, expression formats,
 * source and quality kinds, parameter targets, hotstart modes and a MsxModelSeed selection.
 */
namespace CyneTra.Core.Water.MSX;

// Keywords of the multi-species (MSX) input file: ToString (upper-cased) writes them, TryParse reads them.

public enum MsxAreaUnits
{
    /// <summary>
    /// Each member has an explicit number, so a stored integer stays tied to the same name even if
    /// members are reordered.
    /// </summary>
    ft2 = 0,
    m2 = 1,
    cm2 = 2
}

public enum MsxTimeUnits
{
    SEC = 0,
    MIN = 1,
    HR = 2,
    DAY = 3
}

public enum MsxSolver
{
    EUL = 0,
    RK5 = 1,
    ROS2 = 2
}

public enum MsxCompiler
{
    NONE = 0,
    VC = 1,
    GC = 2
}

public enum MsxSpecieType
{
    Bulk = 0,
    Wall = 1
}

public enum MsxCoeffType
{
    Parameter = 0,
    Constant = 1
}

public enum MsxExpressFormat
{
    Rate = 0,
    Formula = 1,
    Equil = 2
}

public enum MsxSourceType
{
    Concen = 0,
    Mass = 1,
    Setpoint = 2,
    Flowpaced = 3
}

public enum MsxQualityType
{
    Global = 0,
    Node = 1,
    Link = 2,
    Nothing = 3
}

public enum MsxParameterType
{
    Pipe = 0,
    Tank = 1
}

public enum HotstartOption
{
    NONE = 0,
    USE = 1,
    SAVE = 2,
    USE_SAVE = 3
}

public enum MsxModelSeed
{
    None = 0,
    Arsenic_Adsorption = 1,
    Bacterial_Regrowth = 2,
    Chloramine_Decomposition = 3,
    Chlorine_Decay_and_Dispersion = 4,
    Multi_Source_Chlorine_Decay = 5
}
