/*
 * Builds a preview of adding CSV files as standalone tables to an ArcGIS map, the result of that
 * registration, and a per-file snapshot taken when the request is prepared. Create opens each
 * file, hashes its bytes with SHA-256 and records the full path, length, last-write ticks and
 * hash. The preview serializes its descriptive fields into a JSON fingerprint and exposes that
 * fingerprint as the authorization target. SetExecutionAuthorization then stores the token, expiry
 * and envelope. Those three values are left out of the fingerprint, so storing them does not
 * change it.
 */
using System.Security.Cryptography;
using AquaTwinAPI.ApiSurface.Authorization;
using System.Text.Json.Serialization;

namespace AquaTwinAPI.Domain.HostInteraction;

/// <summary>
/// Sha256 is upper-case hex from Convert.ToHexString, so two snapshots of unchanged bytes compare
/// equal as strings.
/// </summary>
public sealed record CsvStandaloneTablePreparedItem(
    string Path,
    string Name,
    long FileLength,
    long LastWriteTimeUtcTicks,
    string Sha256,
    bool AlreadyRegistered);

public sealed class CsvStandaloneTableRegistrationPreview
    : IExecutionAuthorizationTarget
{
    public string Action { get; init; } = "registerCsvStandaloneTables";
    public string HostKind { get; init; } = "arcgis";
    public string MapName { get; init; } = string.Empty;
    public string ExistingTablePolicy { get; init; } = "fail";
    public IReadOnlyList<CsvStandaloneTablePreparedItem> Tables { get; init; } =
        [];
    public int AddCount { get; init; }
    public int ReuseCount { get; init; }
    public string Risk { get; init; } = "mutatingAction";
    public bool RequiresHostApproval { get; init; } = true;
    public string[] SideEffects { get; init; } =
    [
        "adds CSV standalone tables to the active ArcGIS map",
    ];
    public string ConfirmationToken { get; set; } = string.Empty;
    public DateTimeOffset ExpiresAt { get; set; }

    [JsonIgnore]
    public string ConfirmationFingerprint => GetConfirmationFingerprint();

    /// <summary>
    /// The anonymous object fixes the member order of the JSON. Tables holds the per-file records,
    /// so any change in a file's length, write time or hash gives a different fingerprint.
    /// </summary>
    public string GetConfirmationFingerprint()
    {
        return System.Text.Json.JsonSerializer.Serialize(new
        {
            Action,
            HostKind,
            MapName,
            ExistingTablePolicy,
            Tables,
            AddCount,
            ReuseCount,
            Risk,
            RequiresHostApproval,
            SideEffects,
        });
    }

    /// <summary>
    /// Round-tripping through JSON text gives the authorization code a JsonElement with exactly the
    /// fingerprint's content, not the live object.
    /// </summary>
    object IExecutionAuthorizationTarget.GetAuthorizationTarget() =>
        System.Text.Json.JsonSerializer.Deserialize<
            System.Text.Json.JsonElement>(GetConfirmationFingerprint());

    void IExecutionAuthorizationTarget.SetExecutionAuthorization(
        ExecutionPreviewEnvelope executionPreview,
        string confirmationToken,
        DateTimeOffset expiresAt)
    {
        ExecutionPreview = executionPreview;
        ConfirmationToken = confirmationToken;
        ExpiresAt = expiresAt;
    }

    public ExecutionPreviewEnvelope? ExecutionPreview { get; private set; }
}

public sealed class CsvStandaloneTableRegistrationResult
{
    public string MapName { get; init; } = string.Empty;
    public IReadOnlyList<CsvStandaloneTableRegistrationResultItem> Tables { get; init; } =
        [];
    public int AddedCount { get; init; }
    public int ReusedCount { get; init; }
}

public sealed record CsvStandaloneTableRegistrationResultItem(
    string Path,
    string Name,
    bool AlreadyRegistered);

public static class CsvStandaloneTableFileFingerprint
{
    public static CsvStandaloneTablePreparedItem Create(
        CsvStandaloneTableRequestItem item,
        bool alreadyRegistered,
        CancellationToken cancellationToken)
    {
        // Checked before the file is opened, so a request that is already cancelled does no I/O.
        cancellationToken.ThrowIfCancellationRequested();
        var initial = new FileInfo(item.Path);
        if (!initial.Exists)
        {
            throw new InvalidOperationException(
                "CSV file no longer exists: " + item.Path);
        }

        // FileShare.Read lets other readers open the file but refuses writers while the hash is
        // computed.
        using var stream = new FileStream(
            item.Path,
            FileMode.Open,
            FileAccess.Read,
            FileShare.Read);
        using var sha256 = SHA256.Create();
        // The stream is freshly opened at position zero, so the hash covers the whole file.
        var hash = sha256.ComputeHash(stream);
        cancellationToken.ThrowIfCancellationRequested();

        // FileInfo caches its data from the Exists check. Refresh makes Length and
        // LastWriteTimeUtc describe the file as it is after hashing, not before.
        initial.Refresh();
        return new CsvStandaloneTablePreparedItem(
            initial.FullName,
            item.Name,
            initial.Length,
            initial.LastWriteTimeUtc.Ticks,
            Convert.ToHexString(hash),
            alreadyRegistered);
    }
}
