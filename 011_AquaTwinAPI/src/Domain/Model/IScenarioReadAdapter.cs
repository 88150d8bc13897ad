using System.Threading;
using CyveVel.Agent.Domain.Services.Scenario;
using Microsoft.Extensions.DependencyInjection;
using CyneTra.ModelModule.Domain.Scenario;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.Read;

namespace AquaTwinAPI.Domain.Model;

/// <summary>
/// Reads without request arguments; only the cancellation token shapes the call.
/// </summary>
public interface IScenarioReadAdapter
{
    CapabilityAvailability GetAvailability();

    string GetAvailabilityVersion();

    ReadResult Read(CancellationToken cancellationToken);
}
