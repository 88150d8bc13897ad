/*
 * Holds an issued confirmation token with its expiry time, and the result of consuming one: a
 * validity flag plus a message that Valid leaves empty and Invalid fills in.
 */
namespace AquaTwinAPI.ApiSurface.Actions;

public sealed class ActionPreviewToken
{
    public string ConfirmationToken { get; init; } = string.Empty;

    public DateTimeOffset ExpiresAt { get; init; }
}

public sealed class ActionPreviewTokenConsumption
{
    public bool IsValid { get; init; }

    public string Message { get; init; } = string.Empty;

    public static ActionPreviewTokenConsumption Valid() => new()
    {
        IsValid = true
    };

    public static ActionPreviewTokenConsumption Invalid(string message) => new()
    {
        IsValid = false,
        Message = message
    };
}
