/*
 * Declares a run options action runner. It reports availability per capability id, plus a single
 * availability version string that takes no argument. It previews a request and runs it with a
 * preview and an execution-start authorization.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using Microsoft.Extensions.DependencyInjection;

namespace AquaTwinAPI.Domain.Model;

public interface IRunOptionsActionRunner
{
    CapabilityAvailability GetAvailability(string capabilityId);

    string GetAvailabilityVersion();

    ActionResult Preview(RunOptionsActionRequest request);

    ActionResult Run(
        RunOptionsActionRequest request,
        RunOptionsActionPreview preview,
        ExecutionStartAuthorization executionStart);
}
