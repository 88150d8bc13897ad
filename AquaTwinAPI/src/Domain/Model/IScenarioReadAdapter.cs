/*
 * Declares a scenario read adapter. It reports availability and an availability version string,
 * and performs a cancellable read.
 */
using System.Threading;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.Read;

namespace AquaTwinAPI.Domain.Model;

public interface IScenarioReadAdapter
{
    CapabilityAvailability GetAvailability();

    string GetAvailabilityVersion();

    ReadResult Read(CancellationToken cancellationToken);
}
