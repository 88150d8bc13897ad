/*
 * NORMAL is 0 and the default; MODIFIED is 1.
 */
namespace CyneTra.Core.SWMM;

public enum KinWaveMethodType
{
    NORMAL,
    MODIFIED
}
