/*
 * Exposes the model.runExisting action, which takes an empty argument object and runs the active
 * model with its current native settings through an IModelRunActionRunner. The capability provider
 * advertises the action, and the handler validates each request before passing it to the runner.
 * Execution takes two steps. Preview returns a ModelRunActionPreview from the runner, and Run
 * needs the execution authorization that ActionExecutionAuthorizationGuard checks for that preview
 * before it starts a job. Without a runner, status, cancel and any request that passes validation
 * end in the same not-ready result.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.Arguments;

namespace AquaTwinAPI.Domain.Model;

public sealed class ModelRunActionCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider
{
    /// <summary>
    /// Null when the parameterless constructor is used, in which case the capability is reported as
    /// available.
    /// </summary>
    private readonly Func<CapabilityAvailability>? _availabilityResolver;

    public ModelRunActionCapabilityProvider()
    {
    }

    public ModelRunActionCapabilityProvider(Func<CapabilityAvailability> availabilityResolver)
    {
        _availabilityResolver = availabilityResolver ?? throw new ArgumentNullException(nameof(availabilityResolver));
    }

    public IReadOnlyList<CapabilityInfo> GetCapabilities() => CreateCapabilities(_availabilityResolver?.Invoke() ?? CapabilityAvailability.Available());

    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions() => CreateCapabilities(CapabilityAvailability.Available());

    /// <summary>
    /// Returns a new one-element list on each call. The availability argument is the only part that
    /// varies.
    /// </summary>
    private static IReadOnlyList<CapabilityInfo> CreateCapabilities(CapabilityAvailability availability) =>
    [
        new CapabilityInfo
        {
            SchemaVersion = "2026-10-13",
            CapabilityId = "model.runExisting",
            DisplayName = "Run Existing Model",
            Description = "Run the active Water, Sewer, or Storm model and scenario with the current native settings.",
            Lane = CapabilityLane.Action,
            Domain = { "model", "water", "sewer", "storm" },
            ObjectType = "modelRun",
            Licenses = { "Asset", "Asset Pro", "Water", "Water Pro", "Sewer", "Sewer 2D" },
            HostMode = { "arcgis" },
            Risk = CapabilityRisk.MutatingAction,
            RequiresApproval = true,
            Availability = availability,
            ArgumentSchema = ArgumentSchema,
            Examples =
            {
                new CapabilityExample
                {
                    Label = "Run the active model with current settings",
                    ArgumentsJson = "{}"
                }
            }
        }
    ];

    /// <summary>
    /// An object with no properties and additionalProperties false, so the schema admits only {}.
    /// </summary>
    private static readonly JsonElement ArgumentSchema = JsonSerializer.SerializeToElement(new
    {
        type = "object",
        additionalProperties = false,
        properties = new Dictionary<string, object?>(),
        description = "Explicit empty object. Runs the current native model/scenario/settings; no caller-selected targets or options."
    });
}

public sealed class ModelRunActionHandler : IActionJobHandler, IActionHandler
{
    public const string CapabilityId = "model.runExisting";

    /// <summary>
    /// Null when the handler is built without a runner. Preview, Run, GetStatus and Cancel then
    /// answer with Blocked.
    /// </summary>
    private readonly IModelRunActionRunner? _runner;

    public ModelRunActionHandler()
    {
    }

    public ModelRunActionHandler(IModelRunActionRunner runner)
    {
        _runner = runner ?? throw new ArgumentNullException(nameof(runner));
    }

    /// <summary>
    /// Exact ordinal match. Differently cased IDs are not handled.
    /// </summary>
    public bool CanHandle(string capabilityId) => string.Equals(capabilityId, CapabilityId, StringComparison.Ordinal);

    /// <summary>
    /// Steps run in this order: capability check, argument parse, runner check, then the runner's
    /// own preview. A runner result other than success is returned as is. A success whose payload
    /// is not a ModelRunActionPreview becomes NotReady, so a successful response always carries a
    /// preview.
    /// </summary>
    public ActionResult Preview(ActionPreviewRequest request)
    {
        if (!CanHandle(request.CapabilityId))
        {
            return ActionResult.NotSupported(request.CapabilityId);
        }

        ModelRunActionRequestParseResult parsed = ModelRunActionRequest.Parse(request.Arguments, request.CancellationToken);
        if (!parsed.IsValid)
        {
            return ActionResult.InvalidRequest(CapabilityId, parsed.ErrorMessage, parsed.Validation);
        }

        if (_runner is null)
        {
            return Blocked();
        }

        ActionResult result = _runner.Preview(parsed.Request);
        if (!string.Equals(result.Outcome, "success", StringComparison.Ordinal))
        {
            return result;
        }

        if (result.Payload is not ModelRunActionPreview preview)
        {
            return ActionResult.NotReady(CapabilityId, "Model Run preview did not resolve an executable target.");
        }

        return ActionResult.Success(
            CapabilityId,
            nameof(ModelRunActionHandler),
            preview,
            "Model Run is ready. Use the returned short-lived confirmationToken with run_action.");
    }

    /// <summary>
    /// Always rejected, because this action has no separate confirm step. The token returned by
    /// Preview is presented to Run instead.
    /// </summary>
    public ActionResult Confirm(ActionConfirmation request) => ActionResult.InvalidRequest(
        CapabilityId,
        "Model Run requires preview_action followed by run_action with the returned confirmation token.");

    /// <summary>
    /// Authorization is checked before the job context, the runner and the arguments, so an
    /// unauthorized request is rejected even when other inputs are also wrong. The arguments are
    /// parsed again here instead of being taken from Preview. Cancellation is checked a last time
    /// just before the runner starts the job.
    /// </summary>
    public ActionResult Run(ActionRunRequest request)
    {
        if (!CanHandle(request.CapabilityId))
        {
            return ActionResult.NotSupported(request.CapabilityId);
        }

        // A non-null result is the failure to return. Otherwise the authorized preview and
        // authorization are handed on to the runner.
        ActionResult? executionFailure = ActionExecutionAuthorizationGuard.Require<ModelRunActionPreview>(
            request,
            CapabilityId,
            out ModelRunActionPreview preview,
            out ExecutionStartAuthorization authorization);
        if (executionFailure is not null)
        {
            return executionFailure;
        }

        if (request.JobContext is null)
        {
            return ActionResult.InvalidRequest(CapabilityId, "Model Run requires an action job context.");
        }

        if (_runner is null)
        {
            return Blocked();
        }

        ModelRunActionRequestParseResult parsed = ModelRunActionRequest.Parse(request.Arguments, request.CancellationToken);
        if (!parsed.IsValid)
        {
            return ActionResult.InvalidRequest(CapabilityId, parsed.ErrorMessage, parsed.Validation);
        }

        request.CancellationToken.ThrowIfCancellationRequested();
        return _runner.Run(parsed.Request, preview, authorization, request.JobContext);
    }

    /// <summary>
    /// Both calls go straight to the runner without a capability check. Without a runner they
    /// report Blocked.
    /// </summary>
    public ActionResult GetStatus(ActionStatusRequest request) => _runner?.GetStatus(request) ?? Blocked();

    public ActionResult Cancel(ActionCancelRequest request) => _runner?.Cancel(request) ?? Blocked();

    /// <summary>
    /// The payload states that no workflow was started and no files or projects were changed.
    /// </summary>
    private static ActionResult Blocked() => ActionResult.NotReady(
        CapabilityId,
        "Model Run requires an ArcGIS host action runner.",
        new
        {
            startsWorkflow = false,
            localFilesChanged = false,
            projectsChanged = false
        });
}

public sealed class ModelRunActionRequest
{
    /// <summary>
    /// Excluded from JSON, so the request can be serialized without the token.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public CancellationToken CancellationToken { get; init; }

    /// <summary>
    /// Accepts only a JSON object with no properties. Non-objects fail as wrongType. For an object,
    /// the first property found ends the loop with an error, so {"a":1} is rejected while {}
    /// succeeds.
    /// </summary>
    internal static ModelRunActionRequestParseResult Parse(
        JsonElement arguments,
        CancellationToken cancellationToken = default)
    {
        if (arguments.ValueKind != JsonValueKind.Object)
        {
            return ModelRunActionRequestParseResult.Invalid(
                "model.runExisting arguments must be an empty JSON object.",
                ArgumentReader.WrongType("arguments", "empty JSON object", arguments));
        }

        foreach (JsonProperty property in arguments.EnumerateObject())
        {
            return ModelRunActionRequestParseResult.Invalid(
                $"model.runExisting accepts no arguments; property '{property.Name}' is not allowed.",
                ArgumentReader.Object(arguments, "arguments"));
        }

        return ModelRunActionRequestParseResult.Valid(new ModelRunActionRequest
        {
            CancellationToken = cancellationToken
        });
    }
}

internal sealed class ModelRunActionRequestParseResult
{
    private ModelRunActionRequestParseResult(
        bool isValid,
        ModelRunActionRequest request,
        string errorMessage,
        ArgumentValidationError? validation = null)
    {
        IsValid = isValid;
        Request = request;
        ErrorMessage = errorMessage;
        Validation = validation;
    }

    public bool IsValid { get; }

    public ModelRunActionRequest Request { get; }

    public string ErrorMessage { get; }

    public ArgumentValidationError? Validation { get; }

    public static ModelRunActionRequestParseResult Valid(ModelRunActionRequest request) => new(true, request, string.Empty);

    /// <summary>
    /// An invalid result still carries an empty request, so Request is never null.
    /// </summary>
    public static ModelRunActionRequestParseResult Invalid(string message, ArgumentValidationError? validation = null)
        => new(false, new ModelRunActionRequest(), message, validation);
}
