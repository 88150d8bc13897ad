/*
 * Declares a cancellable twin sets catalog read that takes options, and a twin sets action runner.
 * The runner reports availability per capability id and a version string. It previews a request,
 * then runs it with a prepared preview and an execution-start authorization.
 */
using System.Text.Json;
using System.Threading;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.Model;

using AquaTwinAPI.ApiSurface.Read;

public interface ITwinSetsCatalogReadAdapter
{
    TwinSetsCatalogReadResult Read(
        TwinSetsCatalogReadOptions options,
        CancellationToken cancellationToken);
}

public interface ITwinSetsActionRunner
{
    CapabilityAvailability GetAvailability(string capabilityId);

    string GetAvailabilityVersion();

    ActionResult Preview(TwinSetsActionRequest request);

    ActionResult Run(
        TwinSetsActionRequest request,
        TwinSetsActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart);
}
