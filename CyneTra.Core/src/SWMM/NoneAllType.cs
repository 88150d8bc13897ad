/*
 * NONE 0, ALL 1, SOME 2; the numbers do not follow amount.
 */
namespace CyneTra.Core.SWMM;

public enum NoneAllType
{
    NONE,
    ALL,
    SOME
}
