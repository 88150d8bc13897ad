/*
 * Declares a model simulation action runner. It previews a request, then runs it with a prepared
 * preview and an execution-start authorization.
 */
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;

namespace AquaTwinAPI.Domain.Model;

public interface IModelSimulationActionRunner
{
    ActionResult Preview(ModelSimulationActionRequest request);

    ActionResult Run(
        ModelSimulationActionRequest request,
        ModelSimulationActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart);
}
