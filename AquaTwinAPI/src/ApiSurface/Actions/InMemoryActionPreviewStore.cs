/*
 * Implements IActionPreviewStore on top of ExecutionAuthorizationTokenService by turning
 * capability-level issue and consume calls into that service's binding and preview model. Issue
 * and Consume build the binding and the preview envelope the same way from the capability ID, the
 * arguments and the target fingerprint. The token service therefore compares inputs that were
 * built alike. Each store creates its own token service instance.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Authorization;

namespace AquaTwinAPI.ApiSurface.Actions;

public sealed class InMemoryActionPreviewStore : IActionPreviewStore
{
    private const string LegacyAuthorizationScope = "legacyActionPreview";
    private readonly ExecutionAuthorizationTokenService _tokens;

    /// <summary>
    /// The public constructor uses the system UTC clock. The internal one lets callers supply the
    /// clock that the token service uses for expiry.
    /// </summary>
    public InMemoryActionPreviewStore()
        : this(static () => DateTimeOffset.UtcNow)
    {
    }

    internal InMemoryActionPreviewStore(Func<DateTimeOffset> utcNow) =>
        _tokens = new ExecutionAuthorizationTokenService(utcNow, 256, 16);

    public ActionPreviewToken Issue(
        string capabilityId,
        JsonElement arguments,
        string targetFingerprint,
        TimeSpan ttl)
    {
        // The context snapshot is fixed to "legacy" with empty strings, so the binding, arguments
        // and fingerprint are the only values that differ between previews.
        var binding = CreateLegacyBinding(capabilityId);
        var preview = ExecutionPreviewEnvelope.Create(
            binding,
            ExecutionContextSnapshot.Create("legacy", string.Empty, string.Empty, string.Empty),
            arguments,
            new Optional<string>(targetFingerprint));
        var token = _tokens.Issue(binding, preview, ttl);
        return new ActionPreviewToken
        {
            ConfirmationToken = token.ConfirmationToken,
            ExpiresAt = token.ExpiresAt
        };
    }

    public ActionPreviewTokenConsumption Consume(
        string capabilityId,
        string confirmationToken,
        JsonElement arguments,
        string? targetFingerprint)
    {
        var binding = CreateLegacyBinding(capabilityId);
        var preview = ExecutionPreviewEnvelope.Create(
            binding,
            ExecutionContextSnapshot.Create("legacy", string.Empty, string.Empty, string.Empty),
            arguments,
            new Optional<string>(targetFingerprint));
        // Only the validity flag and the message are passed back from the token service's result.
        var consumption = _tokens.Consume(binding, confirmationToken, preview);
        return consumption.IsValid
            ? ActionPreviewTokenConsumption.Valid()
            : ActionPreviewTokenConsumption.Invalid(consumption.Message);
    }

    /// <summary>
    /// The binding uses the in-process caller ID, a fixed scope and the trimmed capability ID, with
    /// null becoming an empty string. All other string fields are empty.
    /// </summary>
    private static ExecutionAuthorizationBinding CreateLegacyBinding(string capabilityId) =>
        new(
            ActionInvocationContext.TrustedInProcessCallerId,
            LegacyAuthorizationScope,
            capabilityId?.Trim() ?? string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            runActionAuthorized: true,
            safeInspectionExempt: true,
            execution: string.Empty,
            riskClass: string.Empty);
}
