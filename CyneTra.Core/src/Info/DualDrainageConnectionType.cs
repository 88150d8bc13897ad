/*
 * Connection kinds numbered 0 to 3 in order, Junction being the default.
 */
namespace CyneTra.Core.Info;

public enum DualDrainageConnectionType
{
    Junction,
    Inlet,
    Parallel = 2,
    Separated = 3
}
