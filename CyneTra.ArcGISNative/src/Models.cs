using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CyneTra.ArcGISNative;

/// <summary>Structured bridge failure for JSON consumers.</summary>
/// <param name="Phase">Pipeline phase that failed.</param>
/// <param name="Code">Error code for programmatic handling.</param>
/// <param name="Message">Human-readable detail.</param>
public sealed record ArcGisBridgeError(string Phase, string Code, string Message);

/// <summary>Native ArcGIS Pro geoprocessing message.</summary>
/// <param name="Type">Message type code from the geoprocessing framework.</param>
/// <param name="ErrorCode">Framework error code.</param>
/// <param name="Text">Message text.</param>
public sealed record ArcGisNativeMessage(int Type, int ErrorCode, string Text);

/// <summary>Normalized ArcGIS Pro geoprocessing result.</summary>
/// <param name="IsFailed">True when the tool reported a failure.</param>
/// <param name="IsCanceled">True when execution was canceled.</param>
/// <param name="ErrorCode">Error code reported by the framework.</param>
/// <param name="HasWarnings">True when warning messages were produced.</param>
/// <param name="ReturnValue">Primary return value of the tool.</param>
/// <param name="Values">Output values of the tool.</param>
/// <param name="Messages">Geoprocessing messages.</param>
public sealed record ArcGisNativeResult(
    bool IsFailed,
    bool IsCanceled,
    int ErrorCode,
    bool HasWarnings,
    string? ReturnValue = null,
    IReadOnlyList<string>? Values = null,
    IReadOnlyList<ArcGisNativeMessage>? Messages = null);

/// <summary>Single bridge execution result.</summary>
/// <param name="Tool">Tool name exactly as passed.</param>
/// <param name="Outcome">Outcome of the execution.</param>
/// <param name="Native">Native geoprocessing result, when available.</param>
/// <param name="Result">Tool-specific normalized payload; shape depends on <see cref="Tool"/>.</param>
/// <param name="BridgeError">Bridge failure, when one occurred.</param>
public sealed record ArcGisBridgeResult(
    string Tool,
    string Outcome,
    ArcGisNativeResult? Native,
    object? Result,
    ArcGisBridgeError? BridgeError)
{
    /// <summary>Raw image bytes; never serialized to JSON.</summary>
    [JsonIgnore]
    public byte[]? ImageBytes { get; init; }

    /// <summary>MIME type when <see cref="ImageBytes"/> is set (e.g. <c>image/png</c>).</summary>
    [JsonIgnore]
    public string? ImageMediaType { get; init; }

    /// <summary>True when the messages were paged.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool MessagesPaged { get; init; }
}

/// <summary>Tool catalog entry.</summary>
/// <param name="Name">Public tool name.</param>
/// <param name="Description">Human-readable one-liner.</param>
/// <param name="InputSchema">JSON Schema for input.</param>
/// <param name="OutputSchema">JSON Schema for output.</param>
public sealed record ArcGisBridgeTool(
    string Name,
    string Description,
    JsonElement InputSchema,
    JsonElement OutputSchema);

/// <summary>Structured value wrapping an opaque JSON element.</summary>
/// <param name="Json">Opaque JSON value.</param>
public sealed record ArcGisBridgeStructuredValue(JsonElement Json);
