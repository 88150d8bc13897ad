/*
 * Defines the policy strings for a table that already exists, and a runner that previews a CSV
 * standalone table registration. The runner then runs it with the request, a prepared preview and
 * an execution-start authorization.
 */
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.Clients.AquaView;
using CyneTra.AquaView.Contracts.HostViewer;

namespace AquaTwinAPI.Domain.HostInteraction;

/// <summary>
/// There are two policy values: fail when the table exists, or reuse it.
/// </summary>
public static class ExistingTablePolicies
{
    public const string Fail = "fail";
    public const string Reuse = "reuse";
}

public interface ICsvStandaloneTableRegistrationRunner
{
    ActionResult Preview(CsvStandaloneTableRegistrationRequest request);

    ActionResult Run(
        CsvStandaloneTableRegistrationRequest request,
        CsvStandaloneTableRegistrationPreview preparedPreview,
        ExecutionStartAuthorization executionStart);
}
