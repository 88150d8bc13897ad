/*
 * Defines the create, edit and delete operation names for simple controls, and a runner for them.
 * The runner reports availability per capability id and one availability version string. It
 * previews a request, then runs it with a prepared preview and an execution-start authorization.
 */
using System.Text.Json;
using Unity;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.Model;

public static class SimpleControlOperations
{
    public const string Create = "create";
    public const string Edit = "edit";
    public const string Delete = "delete";
}

public interface ISimpleControlActionRunner
{
    CapabilityAvailability GetAvailability(string capabilityId);

    string GetAvailabilityVersion();

    ActionResult Preview(SimpleControlActionRequest request);

    ActionResult Run(
        SimpleControlActionRequest request,
        SimpleControlActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart);
}
