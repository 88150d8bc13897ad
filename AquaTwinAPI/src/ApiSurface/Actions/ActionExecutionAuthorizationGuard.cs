/*
 * Checks that a run request carries an authorization receipt that can be consumed for this
 * capability and these arguments, and that the consumed target has the expected preview type. If
 * all three checks pass, it returns null with the typed preview set. If any check fails, it
 * returns an invalidRequest result.
 */
using AquaTwinAPI.ApiSurface.Authorization;

namespace AquaTwinAPI.ApiSurface.Actions;

public static class ActionExecutionAuthorizationGuard
{
    public static ActionResult? Require<TPreview>(
        ActionRunRequest request,
        string capabilityId,
        out TPreview? preparedPreview,
        out ExecutionStartAuthorization? executionStart)
        where TPreview : class, IExecutionAuthorizationTarget
    {
        ArgumentNullException.ThrowIfNull(request);
        preparedPreview = null;
        executionStart = null;

        if (request.AuthorizationReceipt is not { } receipt ||
            !receipt.TryConsume(capabilityId, request.Arguments, out var target, out executionStart) ||
            target is not TPreview typedTarget)
        {
            return ActionResult.InvalidRequest(
                capabilityId,
                "Action execution must be authorized by ActionGateway.");
        }

        // A null return tells the caller to go on with preparedPreview set to the consumed target.
        preparedPreview = typedTarget;
        return null;
    }
}
