/*
 * Connection side: Left is 0 and the default, Right 1, Downstream 2.
 */
namespace CyneTra.Core.Info;

public enum DualDrainageSide
{
    Left,
    Right,
    Downstream = 2
}
