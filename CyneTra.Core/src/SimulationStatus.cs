/*
 * Simulation outcome codes; Failed, Successful and Unbalanced continue the implicit 0 to 3 as 4 to
 * 6.
 */
using CyneTra.Core;
using CyneTra.Core.Water;

namespace CyneTra.Core
{
    public enum SimulationStatus
    {
        Unknown, OK, Warning, Error,
        Failed = 4,
        Successful = 5,
        Unbalanced = 6
    }

}
