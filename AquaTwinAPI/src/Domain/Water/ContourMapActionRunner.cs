/*
 * Defines the contour map scope strings and a runner that previews a contour map request, then
 * runs it with a prepared preview and an execution-start authorization.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;

namespace AquaTwinAPI.Domain.Water;

/// <summary>
/// There are three scope labels: all, the current selection, or given junction ids.
/// </summary>
public static class ContourMapScopes
{
    public const string All = "all";
    public const string Selection = "selection";
    public const string JunctionIds = "junctionIds";
}

public interface IContourMapActionRunner
{
    ActionResult Preview(ContourMapActionRequest request);

    ActionResult Run(
        ContourMapActionRequest request,
        ContourMapActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart);
}
