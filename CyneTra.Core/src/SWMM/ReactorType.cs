/*
 * CSTR is 0 and the default; PLUG is 1.
 */
namespace CyneTra.Core.SWMM;

public enum ReactorType
{
    CSTR,
    PLUG
}
