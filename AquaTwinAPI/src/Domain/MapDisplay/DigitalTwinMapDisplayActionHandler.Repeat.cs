/*
 * Routes preview and run calls for one capability id to an injected runner. Both paths follow the
 * same order: match the id, require a runner, parse the JSON arguments into a typed request, then
 * call the runner. Without a runner, Preview and Run return a NotReady result instead of touching
 * arguments. Confirm, GetStatus and Cancel always return InvalidRequest because a run finishes in
 * the single Run call.
 */
using AquaTwinAPI.ApiSurface.Actions;

namespace AquaTwinAPI.Domain.MapDisplay;

public sealed class DigitalTwinMapDisplayActionHandler : IActionHandler
{
    /// <summary>
    /// The capability provider also reads this id, so changing it renames the catalog entry as
    /// well.
    /// </summary>
    public const string CapabilityId = "digitalTwin.mapDisplay.run";

    /// <summary>
    /// Null only after the parameterless constructor. Preview and Run then answer with Blocked()
    /// rather than throwing.
    /// </summary>
    private readonly IDigitalTwinMapDisplayActionRunner? _runner;

    public DigitalTwinMapDisplayActionHandler()
    {
    }

    public DigitalTwinMapDisplayActionHandler(IDigitalTwinMapDisplayActionRunner runner)
    {
        _runner = runner ?? throw new ArgumentNullException(nameof(runner));
    }

    public bool CanHandle(string capabilityId)
    {
        // The match is ordinal and case-sensitive, so "DigitalTwin.mapDisplay.run" is not handled.
        return string.Equals(capabilityId, CapabilityId, StringComparison.Ordinal);
    }

    public ActionResult Preview(ActionPreviewRequest request)
    {
        // The id is checked before the runner, so a request for another capability gets
        // NotSupported even when no runner is present.
        if (!CanHandle(request.CapabilityId))
        {
            return ActionResult.NotSupported(request.CapabilityId);
        }

        if (_runner is null)
        {
            return Blocked();
        }

        // Parse tolerates non-object arguments and treats wrongly typed keys as absent. Only
        // out-of-range decimals or arrow sizes make it invalid.
        var parsed = DigitalTwinMapDisplayActionRequest.Parse(request.Arguments);
        if (!parsed.IsValid)
        {
            // The message is Parse's range text, for example "nodeDecimals must be between 0 and
            // 6."
            return ActionResult.InvalidRequest(CapabilityId, parsed.ErrorMessage!);
        }

        return _runner.Preview(parsed.Request!);
    }

    /// <summary>
    /// The confirmation request is ignored; the fixed message points callers to preview and run
    /// instead.
    /// </summary>
    public ActionResult Confirm(ActionConfirmation request)
    {
        return ActionResult.InvalidRequest(
            CapabilityId,
            "Digital Twin Map Display runs synchronously; use preview_action to inspect the target and run_action to execute it.");
    }

    /// <summary>
    /// Keep these steps identical to Preview; the two differ only in the final runner call.
    /// </summary>
    public ActionResult Run(ActionRunRequest request)
    {
        if (!CanHandle(request.CapabilityId))
        {
            return ActionResult.NotSupported(request.CapabilityId);
        }

        if (_runner is null)
        {
            return Blocked();
        }

        var parsed = DigitalTwinMapDisplayActionRequest.Parse(request.Arguments);
        if (!parsed.IsValid)
        {
            return ActionResult.InvalidRequest(CapabilityId, parsed.ErrorMessage!);
        }

        return _runner.Run(parsed.Request!);
    }

    public ActionResult GetStatus(ActionStatusRequest request)
    {
        return ActionResult.InvalidRequest(
            CapabilityId,
            "Digital Twin Map Display runs synchronously; run_action returns the final result.");
    }

    public ActionResult Cancel(ActionCancelRequest request)
    {
        return ActionResult.InvalidRequest(
            CapabilityId,
            "Digital Twin Map Display runs synchronously and cannot be cancelled through get_action_status.");
    }

    /// <summary>
    /// The detail object gives callers fixed flags describing why the action cannot run: no runner,
    /// a desktop host context and no active session.
    /// </summary>
    private static ActionResult Blocked()
    {
        return ActionResult.NotReady(
            CapabilityId,
            "Digital Twin Map Display direct action execution requires a host action runner.",
            new
            {
                runnerAvailable = false,
                desktopHostContext = true,
                sessionActive = false
            });
    }
}
