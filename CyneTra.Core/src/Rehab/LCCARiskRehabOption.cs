/*
 * Replace is 0 and the default, Repair 1, Rehab 2.
 */
namespace CyneTra.Core.Rehab;

public enum LCCARiskRehabOption
{
    Replace,
    Repair,
    Rehab = 2
}
