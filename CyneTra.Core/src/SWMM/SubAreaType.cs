/*
 * Three subarea kinds: IMPERV0 0, IMPERV1 1 and PERV 2.
 */
namespace CyneTra.Core.SWMM;

public enum SubAreaType
{
    IMPERV0,
    IMPERV1,
    PERV
}
