/*
 * Defines the scenario operation names (activate, create, delete, assign a twin set) and a
 * scenario action runner. The runner reports availability per capability id and one availability
 * version string. It previews a request, then runs it with a prepared preview and an
 * execution-start authorization.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.Read;
using Microsoft.Extensions.DependencyInjection;

namespace AquaTwinAPI.Domain.Model;

public static class ScenarioOperations
{
    public const string Activate = "activate";
    public const string Create = "create";
    public const string Delete = "delete";
    public const string AssignTwinSet = "assignTwinSet";
}

public interface IScenarioActionRunner
{
    CapabilityAvailability GetAvailability(string capabilityId);

    string GetAvailabilityVersion();

    ActionResult Preview(ScenarioActionRequest request);

    ActionResult Run(
        ScenarioActionRequest request,
        ScenarioActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart);
}
