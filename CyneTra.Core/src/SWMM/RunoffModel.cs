/*
 * EPASWMM is 0 and the default; NONE is 11; every value from 0 to 15 is distinct.
 */
namespace CyneTra.Core.SWMM;

public enum RunoffModel
{
    EPASWMM,
    Rational,
    Modified_Rational,
    SCS_Dimensionless,
    SCS_Triangular,
    Delmarva,
    San_Diego,
    Colorado,
    Santa_Barbara,
    EPARET = 9,
    MUSIC = 10,
    NONE = 11,
    PRC = 12,
    RETS = 13,
    SWMM5 = 14,
    USDA = 15
}
