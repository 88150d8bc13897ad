/*
 * Data carriers for a map display action: the outcome of parsing its request, and what a preview
 * or a run reports back. Only the parse result has logic, in two factories that build its success
 * form and its failure form.
 */
using System.Text.Json;

namespace AquaTwinAPI.Domain.MapDisplay;

internal sealed class DigitalTwinMapDisplayActionRequestParseResult
{
    public bool IsValid { get; init; }

    /// <summary>
    /// Defaults to a fresh request rather than null, so even an invalid result exposes an empty
    /// Request object.
    /// </summary>
    public DigitalTwinMapDisplayActionRequest Request { get; init; } = new();

    public string ErrorMessage { get; init; } = string.Empty;

    public static DigitalTwinMapDisplayActionRequestParseResult Valid(
        DigitalTwinMapDisplayActionRequest request)
    {
        return new DigitalTwinMapDisplayActionRequestParseResult
        {
            IsValid = true,
            Request = request
        };
    }

    /// <summary>
    /// Leaves Request at its default instance, so IsValid, not Request, is what tells failure apart
    /// from success.
    /// </summary>
    public static DigitalTwinMapDisplayActionRequestParseResult Invalid(string errorMessage)
    {
        return new DigitalTwinMapDisplayActionRequestParseResult
        {
            IsValid = false,
            ErrorMessage = errorMessage
        };
    }
}

public sealed class DigitalTwinMapDisplayActionPreview
{
    public bool DirectRunAvailable { get; init; }
    public bool OpensDialog { get; init; }
    public string Domain { get; init; } = string.Empty;
    public string ActiveScenario { get; init; } = string.Empty;
    public string NodeField { get; init; } = string.Empty;
    public string LinkField { get; init; } = string.Empty;
    public string SubcatchField { get; init; } = string.Empty;
    public bool ShowCurrentTimeStepOnly { get; init; }
    public bool CreateRender { get; init; }
    public bool ForceAddField { get; init; }
}

public sealed class DigitalTwinMapDisplayActionResult
{
    public bool Created { get; init; }
    public bool DirectRun { get; init; }
    public bool OpensDialog { get; init; }
    public string Domain { get; init; } = string.Empty;
    public string ActiveScenario { get; init; } = string.Empty;
}
