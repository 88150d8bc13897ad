/*
 * NO is 0 and the default; YES is 1.
 */
namespace CyneTra.Core.SWMM;

public enum NoYesType
{
    NO,
    YES
}
