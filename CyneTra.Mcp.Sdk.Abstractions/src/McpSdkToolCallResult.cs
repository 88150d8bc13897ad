/*
 * Models the result of a tool call. A private constructor behind four factories ensures that only
 * Success may carry structured JSON or a PNG image, and that failure text is cut to 2048
 * characters. Byte arrays are copied when stored and again on every read, so callers cannot change
 * stored content. FailureCode maps each outcome to a fixed code string.
 */
using System;

namespace CyneTra.Mcp.Sdk.Abstractions;

public enum McpSdkToolCallOutcome
{
    Success,
    ToolError,
    InvalidArguments,
    InternalFailure
}

public sealed class McpSdkImageContent
{
    /// <summary>
    /// 10 * 1024 * 1024 is 10,485,760 bytes; the constructor accepts lengths from 1 up to and
    /// including that value.
    /// </summary>
    public const int MaximumByteLength = 10 * 1024 * 1024;

    private readonly byte[] _bytes;

    public McpSdkImageContent(byte[] bytes, string mediaType)
    {
        ArgumentNullException.ThrowIfNull(bytes);
        if (bytes.Length == 0 || bytes.Length > MaximumByteLength) {
            throw new ArgumentOutOfRangeException(
                nameof(bytes),
                bytes.Length,
                $"Image content must contain 1..{MaximumByteLength} bytes.");
        }
        // The ordinal comparison is exact and case-sensitive, so "image/PNG" or a null media type
        // throws.
        if (!string.Equals(mediaType, "image/png", StringComparison.Ordinal)) {
            throw new ArgumentException(
                "Only bounded PNG MCP image content is supported.",
                nameof(mediaType));
        }

        // The spread copies the input, so later changes to the caller's array do not reach the
        // stored image; Bytes likewise returns a fresh copy on each read.
        _bytes = [.. bytes];
        MediaType = mediaType;
    }

    public string MediaType { get; }

    public int ByteLength => _bytes.Length;

    public byte[] Bytes => [.. _bytes];
}

public sealed class McpSdkToolCallResult
{
    public const string ToolErrorFailureCode = "toolError";
    public const string InvalidArgumentsFailureCode = "invalidArguments";
    public const string InternalFailureCode = "internalFailure";
    public const string InternalFailureMessage = "Tool execution failed.";
    private const int MaximumFailureTextLength = 2048;

    private readonly byte[]? _structuredContentJson;
    private readonly McpSdkImageContent? _imageContent;

    private McpSdkToolCallResult(
        McpSdkToolCallOutcome outcome,
        string text,
        byte[]? structuredContentJson,
        McpSdkImageContent? imageContent)
    {
        // Enum.IsDefined rejects out-of-range casts such as (McpSdkToolCallOutcome)7, so Outcome
        // holds one of the four named values.
        if (!Enum.IsDefined(typeof(McpSdkToolCallOutcome), outcome)) {
            throw new ArgumentOutOfRangeException(nameof(outcome));
        }
        ArgumentNullException.ThrowIfNull(text);
        if (outcome != McpSdkToolCallOutcome.Success
            && (structuredContentJson is not null || imageContent is not null)) {
            throw new ArgumentException(
                "Only a successful tool call may carry structured or image content.",
                nameof(outcome));
        }

        Outcome = outcome;
        // Success text is kept whole, while failure text is bounded; a 3000-character error
        // message keeps only its first 2048 characters.
        Text = outcome == McpSdkToolCallOutcome.Success ? text : BoundFailureText(text);
        _structuredContentJson = structuredContentJson is null ? null : [.. structuredContentJson];
        _imageContent = imageContent;
    }

    public McpSdkToolCallOutcome Outcome { get; }

    public string Text { get; }

    /// <summary>
    /// Returns null when no structured content was given, otherwise a new copy on each access.
    /// </summary>
    public byte[]? StructuredContentJson => _structuredContentJson is null ? null : [.. _structuredContentJson];

    public McpSdkImageContent? ImageContent => _imageContent;

    public string FailureCode => Outcome switch
    {
        McpSdkToolCallOutcome.Success => string.Empty,
        McpSdkToolCallOutcome.ToolError => ToolErrorFailureCode,
        McpSdkToolCallOutcome.InvalidArguments => InvalidArgumentsFailureCode,
        McpSdkToolCallOutcome.InternalFailure => InternalFailureCode,
        _ => InternalFailureCode
    };

    public bool IsError => Outcome != McpSdkToolCallOutcome.Success;

    public static McpSdkToolCallResult Success(
        string text,
        byte[]? structuredContentJson = null,
        McpSdkImageContent? imageContent = null) => new(
            McpSdkToolCallOutcome.Success,
            text,
            structuredContentJson,
            imageContent);

    /// <summary>
    /// ToolError and InvalidArguments keep the caller's message, subject only to the null check and
    /// the length bound.
    /// </summary>
    public static McpSdkToolCallResult ToolError(string message) => new(
        McpSdkToolCallOutcome.ToolError,
        message,
        null,
        null);

    public static McpSdkToolCallResult InvalidArguments(string message) => new(
        McpSdkToolCallOutcome.InvalidArguments,
        message,
        null,
        null);

    /// <summary>
    /// Takes no message, so its text is always InternalFailureMessage.
    /// </summary>
    public static McpSdkToolCallResult InternalFailure() => new(
        McpSdkToolCallOutcome.InternalFailure,
        InternalFailureMessage,
        null,
        null);

    /// <summary>
    /// Returns the input unchanged when it is 2048 characters or fewer, otherwise a substring of
    /// the first 2048.
    /// </summary>
    private static string BoundFailureText(string text)
        => text.Length <= MaximumFailureTextLength
            ? text
            : text[..MaximumFailureTextLength];
}
