using System.Security.Cryptography;
using System.Text.Json;

namespace CyneTra.AquaView.WebHost;

public sealed record MapDisplayStyleCleanupResult(bool StylesRestored, int RestoredFileCount, string[] Errors);

public sealed record MapDisplayStyleLibrarySummary(string Name, string UpdatedAtUtc);

/// <summary>
/// Outcome is one of the fixed kebab-case strings set by the factories below; only Success and
/// Conflict carry a payload.
/// </summary>
public sealed record MapDisplayStyleLibraryResult(string Outcome, string? Message, object? Payload)
{
    public static MapDisplayStyleLibraryResult Success(object? payload) => new("success", null, payload);
    public static MapDisplayStyleLibraryResult Conflict(string message, object? payload) => new("conflict", message, payload);
    public static MapDisplayStyleLibraryResult NotFound(string message) => new("not-found", message, null);
    public static MapDisplayStyleLibraryResult Invalid(string message) => new("invalid-request", message, null);
    public static MapDisplayStyleLibraryResult Unavailable(string message) => new("not-ready", message, null);
    public static MapDisplayStyleLibraryResult Error(string message) => new("error", message, null);
}
