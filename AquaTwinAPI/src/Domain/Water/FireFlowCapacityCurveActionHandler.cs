/*
 * Handles the fire-flow capacity-curve action for the one capability id it owns. Preview parses
 * the arguments and asks a host runner for a preview payload. Run checks execution authorization,
 * parses again and delegates to the runner. Without a runner both paths return not-ready before
 * parsing, and Confirm always does. Runner results pass through unchanged, except that a
 * successful preview must carry a FireFlowCapacityCurveActionPreview.
 */
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;

namespace AquaTwinAPI.Domain.Water;

public sealed class FireFlowCapacityCurveActionHandler : IActionHandler
{
  public const string CapabilityId = "model.fireFlow.capacityCurve.run";

  private readonly IFireFlowCapacityCurveActionRunner? _runner;

  public FireFlowCapacityCurveActionHandler()
  {
  }

  public FireFlowCapacityCurveActionHandler(
    IFireFlowCapacityCurveActionRunner runner)
  {
    _runner = runner ?? throw new ArgumentNullException(nameof(runner));
  }

  public bool CanHandle(string capabilityId)
  {
    // Ordinal comparison, so the id must match case for case.
    return string.Equals(
      capabilityId,
      CapabilityId,
      StringComparison.Ordinal);
  }

  public ActionResult Preview(ActionPreviewRequest request)
  {
    if (!CanHandle(request.CapabilityId))
    {
      return ActionResult.NotSupported(request.CapabilityId);
    }

    if (_runner is null)
    {
      return Blocked();
    }

    var parsed = FireFlowCapacityCurveActionRequest.Parse(
      request.Arguments,
      request.CancellationToken);
    if (!parsed.IsValid)
    {
      return ActionResult.InvalidRequest(CapabilityId, parsed.ErrorMessage,
        parsed.Validation);
    }

    var result = _runner.Preview(parsed.Request);
    // Any non-success outcome from the runner is returned as is, with its own message and payload.
    if (!string.Equals(result.Outcome, "success", StringComparison.Ordinal))
    {
      return result;
    }

    // A success whose payload is not the preview type is reported as not-ready rather than
    // success, so the confirmation-token message is only sent with a real preview.
    if (result.Payload is not FireFlowCapacityCurveActionPreview preview)
    {
      return ActionResult.NotReady(
        CapabilityId,
        "Fire Flow Capacity Curve preview did not resolve an executable target.");
    }

    return ActionResult.Success(
      CapabilityId,
      nameof(FireFlowCapacityCurveActionHandler),
      preview,
      "Fire Flow Capacity Curve is ready. Use the returned short-lived " +
        "confirmationToken with run_action.");
  }

  /// <summary>
  /// Confirmation is not handled by this action; Run relies on the authorization guard instead.
  /// </summary>
  public ActionResult Confirm(ActionConfirmation request)
  {
    return Blocked();
  }

  public ActionResult Run(ActionRunRequest request)
  {
    if (!CanHandle(request.CapabilityId))
    {
      return ActionResult.NotSupported(request.CapabilityId);
    }

    // Authorization is checked first, before the runner or the arguments are looked at. It
    // supplies the validated preview and authorization that are handed to the runner.
    var authorizationBlocked = ActionExecutionAuthorizationGuard.Require<
      FireFlowCapacityCurveActionPreview>(
      request,
      CapabilityId,
      out var validatedPreview,
      out var authorization);
    if (authorizationBlocked is not null)
    {
      return authorizationBlocked;
    }

    if (_runner is null)
    {
      return Blocked();
    }

    // Arguments are parsed again from the run request; the authorized preview is passed alongside
    // them, not in their place.
    var parsed = FireFlowCapacityCurveActionRequest.Parse(
      request.Arguments,
      request.CancellationToken);
    if (!parsed.IsValid)
    {
      return ActionResult.InvalidRequest(CapabilityId, parsed.ErrorMessage,
        parsed.Validation);
    }

    // Last cancellation check before the runner starts; a request already cancelled throws instead
    // of running.
    request.CancellationToken.ThrowIfCancellationRequested();
    return _runner.Run(parsed.Request, validatedPreview!, authorization);
  }

  private static ActionResult Blocked()
  {
    return ActionResult.NotReady(
      CapabilityId,
      "Fire Flow Capacity Curve direct action execution requires a host " +
        "action runner.",
      new
      {
        supports_run = false,
        supports_preview = true
      });
  }
}
