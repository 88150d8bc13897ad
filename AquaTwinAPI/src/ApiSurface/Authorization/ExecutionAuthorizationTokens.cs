/*
 * Holds the values an execution authorization is bound to, plus the results of issuing and
 * consuming a confirmation token. ExecutionAuthorizationBinding is a positional record, so two
 * bindings are equal only when all ten values match. ExecutionAuthorizationToken pairs the token
 * string with its expiry.
 */
namespace AquaTwinAPI.ApiSurface.Authorization;

internal sealed record ExecutionAuthorizationBinding(
    string CallerId,
    string AuthorizationScope,
    string OperationId,
    string ContractVersion,
    string Risk,
    string Policy,
    bool RequiresApproval,
    bool IsAvailable,
    string AvailabilityReason,
    string ContextStamp);

internal sealed class ExecutionAuthorizationToken
{
    public string ConfirmationToken { get; init; } = string.Empty;

    public DateTimeOffset ExpiresAt { get; init; }
}

internal sealed class ExecutionAuthorizationTokenConsumption
{
    public bool IsValid { get; init; }

    public string Message { get; init; } = string.Empty;

    public DateTimeOffset ExpiresAt { get; init; }

    public ExecutionPreviewEnvelope? ExecutionPreview { get; init; }

    /// <summary>
    /// Valid sets no message, so Message stays empty.
    /// </summary>
    public static ExecutionAuthorizationTokenConsumption Valid(
        DateTimeOffset expiresAt,
        ExecutionPreviewEnvelope? executionPreview = null) => new()
    {
        IsValid = true,
        ExpiresAt = expiresAt,
        ExecutionPreview = executionPreview
    };

    /// <summary>
    /// ExpiresAt stays at its default and the preview stays null. The message is stored without
    /// trimming or a fallback.
    /// </summary>
    public static ExecutionAuthorizationTokenConsumption Invalid(string message) => new()
    {
        IsValid = false,
        Message = message
    };
}
