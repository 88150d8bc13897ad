/*
 * Exposes the contour map action as a two-step preview and run flow over an optional host runner
 * and a preview store. Preview parses the arguments, asks the runner for a preview, and has the
 * store issue a token tied to the capability id, the raw arguments and the preview fingerprint.
 * Run repeats the parse and the runner preview, then consumes the token against the new
 * fingerprint before the runner executes. For a matching id with no runner, Preview and Run return
 * the same not-ready result that Confirm and Cancel always return.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Actions;

namespace AquaTwinAPI.Domain.Water;

/// <summary>
/// In-process preview/run action handler for Water Contour Map. Preview and run
/// require a host runner; run consumes the short-lived token issued by preview.
/// </summary>
public sealed class ContourMapActionHandler : IActionHandler
{
    public const string CapabilityId = "model.contourMap.create";
    /// <summary>
    /// Passed to the store as the lifetime of each issued token.
    /// </summary>
    private static readonly TimeSpan PreviewTokenTtl = TimeSpan.FromMinutes(5);
    private readonly IContourMapActionRunner? _runner;
    /// <summary>
    /// Each public constructor supplies a new InMemoryActionPreviewStore, so handler instances
    /// built that way do not share a store.
    /// </summary>
    private readonly IActionPreviewStore _previewStore;

    public ContourMapActionHandler()
        : this(null, new InMemoryActionPreviewStore())
    {
    }

    public ContourMapActionHandler(IContourMapActionRunner? runner)
        : this(runner, new InMemoryActionPreviewStore())
    {
    }

    /// <summary>
    /// Internal so a different store can be injected; a null store throws, while a null runner is
    /// accepted and leaves the handler blocked.
    /// </summary>
    internal ContourMapActionHandler(IContourMapActionRunner? runner, IActionPreviewStore previewStore)
    {
        _runner = runner;
        _previewStore = previewStore ?? throw new ArgumentNullException(nameof(previewStore));
    }

    public bool CanHandle(string capabilityId) =>
        string.Equals(capabilityId, CapabilityId, StringComparison.Ordinal);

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

        var parsed = ContourMapActionRequest.Parse(request.Arguments);
        if (!parsed.IsValid)
        {
            return ActionResult.InvalidRequest(CapabilityId, parsed.ErrorMessage);
        }

        // A runner result whose Outcome is not exactly "success" goes back to the caller
        // unchanged, and no token is issued.
        var previewResult = _runner.Preview(parsed.Request);
        if (!string.Equals(previewResult.Outcome, "success", StringComparison.Ordinal))
        {
            return previewResult;
        }

        if (previewResult.Payload is not ContourMapActionPreview preview)
        {
            return ActionResult.NotReady(CapabilityId, "Contour Map preview did not resolve an executable target.");
        }

        // The fingerprint is computed before the token fields are set and does not include them,
        // so writing the token onto the preview leaves the recorded fingerprint intact.
        var token = _previewStore.Issue(CapabilityId, request.Arguments, preview.GetConfirmationFingerprint(), PreviewTokenTtl);
        preview.ConfirmationToken = token.ConfirmationToken;
        preview.ExpiresAt = token.ExpiresAt;
        return ActionResult.Success(
            CapabilityId,
            nameof(ContourMapActionHandler),
            preview,
            "Contour Map is ready. Use the returned short-lived confirmationToken with run_action.");
    }

    /// <summary>
    /// There is no separate confirm step; the token is checked inside Run.
    /// </summary>
    public ActionResult Confirm(ActionConfirmation request) => Blocked();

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

        var parsed = ContourMapActionRequest.Parse(request.Arguments);
        if (!parsed.IsValid)
        {
            return ActionResult.InvalidRequest(CapabilityId, parsed.ErrorMessage);
        }

        // The preview is rebuilt at run time so Consume receives a fingerprint of current state;
        // parse and preview failures return before the token is touched.
        var previewResult = _runner.Preview(parsed.Request);
        if (!string.Equals(previewResult.Outcome, "success", StringComparison.Ordinal))
        {
            return previewResult;
        }

        if (previewResult.Payload is not ContourMapActionPreview preview)
        {
            return ActionResult.NotReady(CapabilityId, "Contour Map run did not resolve an executable target.");
        }

        var consumption = _previewStore.Consume(
            CapabilityId,
            request.ConfirmationToken,
            request.Arguments,
            preview.GetConfirmationFingerprint());
        if (!consumption.IsValid)
        {
            return ActionResult.InvalidRequest(CapabilityId, consumption.Message);
        }

        // Reached only after the store accepts the token; the runner gets the freshly parsed
        // request.
        return _runner.Run(parsed.Request);
    }

    public ActionResult GetStatus(ActionStatusRequest request) =>
        ActionResult.InvalidRequest(
            CapabilityId,
            "Contour Map creation runs synchronously; run_action returns the final result.");

    public ActionResult Cancel(ActionCancelRequest request) => Blocked();

    private static ActionResult Blocked() =>
        ActionResult.NotReady(
            CapabilityId,
            "Contour Map direct action execution requires a host action runner.",
            new
            {
                promptInjectionSafety = false,
                nativeArcGisState = true
            });
}
