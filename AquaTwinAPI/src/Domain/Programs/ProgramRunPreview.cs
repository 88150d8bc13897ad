/*
 * Wraps a prepared saved-program run so the authorization flow can attach a preview, a
 * confirmation token and an expiry to it, and validates the arguments of a run request.
 * ProgramRunPreview captures the preparation's AuthorizationTarget at construction, so Target
 * still answers after Dispose, while Preparation throws ObjectDisposedException.
 * ProgramRunArguments.Parse accepts only programId and inputs, and Schema declares the same shape
 * for callers.
 */
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Authorization;
using CyneTra.AssetModule.Scripts;
using System.Text.Json;

namespace AquaTwinAPI.Domain.Programs;

/// <summary>Host-owned, one-use preparation. Dispose releases its preparation.</summary>
internal sealed class ProgramRunPreview : IExecutionAuthorizationTarget, IDisposable
{
    /// <summary>
    /// Set to null by Dispose, which is how disposal is detected.
    /// </summary>
    private SavedProgramRunPreparation? preparation;
    internal SavedProgramRunPreparation Preparation => preparation
        ?? throw new ObjectDisposedException(nameof(ProgramRunPreview));

    /// <summary>
    /// The target is read once here and held separately, so authorization lookups keep working
    /// after the preparation is released.
    /// </summary>
    internal ProgramRunPreview(SavedProgramRunPreparation preparation)
    { this.preparation = preparation; target = preparation.AuthorizationTarget; }

    private readonly object target;
    public object Target => target;
    public DateTimeOffset ExpiresAt { get; private set; }
    public ExecutionPreviewEnvelope? ExecutionPreview { get; private set; }
    public string ConfirmationToken { get; private set; } = string.Empty;
    public object GetAuthorizationTarget() => target;
    /// <summary>
    /// Until this is called, ConfirmationToken is empty, ExecutionPreview is null and ExpiresAt is
    /// the default value. Each call overwrites all three together.
    /// </summary>
    public void SetExecutionAuthorization(
        ExecutionPreviewEnvelope preview, string token, DateTimeOffset expiresAt)
    { ExecutionPreview = preview; ConfirmationToken = token; ExpiresAt = expiresAt; }
    /// <summary>
    /// Only the reference is dropped; nothing is called on the preparation itself. A second call
    /// has no further effect.
    /// </summary>
    public void Dispose() => preparation = null;
}

internal static class ProgramRunArguments
{
    /// <summary>
    /// The out values are reset first, so a caller never sees values from an earlier call. Checks
    /// run in order: keys, programId presence, identity format, then inputs.
    /// </summary>
    internal static ArgumentValidationError? Parse(
        JsonElement args, out string? programId, out JsonElement inputs)
    {
        programId = null; inputs = default;
        if (ArgumentReader.Object(args, "arguments", "programId", "inputs") is { } unknown) return unknown;
        // Confirms that programId is present as a string before GetProperty and GetString read it.
        if (args.ValueKind == JsonValueKind.Object)
            if (ArgumentReader.String(args, "programId", "arguments", required: true) is { } missing)
                return missing;
        programId = args.GetProperty("programId").GetString();
        // Format "N" accepts 32 hex digits in either case, but ToString("N") writes lowercase, so
        // the round-trip comparison rejects uppercase. For example,
        // "0123456789ABCDEF0123456789ABCDEF" parses but fails the comparison. A dashed UUID fails
        // TryParseExact outright.
        if (!Guid.TryParseExact(programId, "N", out var parsedId) || parsedId.ToString("N") != programId)
            return new ArgumentValidationError
            {
                Code = "invalidValue",
                Path = "arguments.programId",
                Expected = "lowercase 32-hex host-issued programId",
                Actual = "invalid program identity",
                Message = "Copy the exact programId returned by automation.program.list or createProgram."
            };
        // inputs is required even when no values are needed; an empty object {} satisfies it.
        if (!args.TryGetProperty("inputs", out inputs))
            return new ArgumentValidationError
            {
                Code = "missing",
                Path = "arguments.inputs",
                Expected = "explicit JSON object",
                Actual = "missing",
                Message = "inputs is required. Supply {} when no values are needed."
            };
        // An array, string or null for inputs yields WrongType. Only the outer shape is checked
        // here.
        return inputs.ValueKind == JsonValueKind.Object
            ? null
            : ArgumentReader.WrongType("arguments.inputs", "JSON object", inputs);
    }

    /// <summary>
    /// Built once when the type initializes and shared by every caller. The lowercase hex pattern
    /// matches the round-trip check in Parse.
    /// </summary>
    internal static readonly JsonElement Schema = JsonSerializer.SerializeToElement(new
    {
        type = "object",
        additionalProperties = false,
        required = new[] { "programId", "inputs" },
        properties = new
        {
            programId = new
            {
                type = "string",
                pattern = "^[0-9a-f]{32}$",
                description = "Exact lowercase host-issued programId from list/create; names and dashed UUIDs are not storage identities."
            },
            inputs = new
            {
                type = "object",
                description = "Required explicit object; {} supplies no values. Saved main declarations define allowed keys, defaults, scalar types and bounds. Unknown/duplicate keys, missing required values, null, arrays and objects fail; validated serialized map is limited to 64 KiB, each string to 4 KiB."
            }
        }
    });
}
