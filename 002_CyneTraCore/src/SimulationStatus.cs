using CyneTra.Core;
using CyneTra.Core.Sta.Simulation;
using CyneTra.Core.Water;

namespace CyneTra.Core
{
    /// <summary>
    /// Unknown is 0, so it is the default value.
    /// </summary>
    public enum SimulationStatus
    {
        Unknown, OK, Warning, Error
    }

}
