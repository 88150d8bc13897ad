/*
 * Describes a pending asset-analysis save for a caller to confirm, holding a token and an expiry,
 * and derives a JSON fingerprint from the fields that define the action. ConfirmationToken and
 * ExpiresAt are left out of the fingerprint, so reissuing a token keeps it stable. SourcePaths can
 * still be set after construction and is read at call time, so setting it changes the fingerprint.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AquaTwinAPI.Domain.SecondaryData;

public sealed class AssetAnalysisDirectActionPreview
{
    public string Action { get; init; } = "assetAnalysisSave";

    public string CapabilityId { get; init; } = string.Empty;

    public string TargetName { get; init; } = string.Empty;

    public string TargetPath { get; init; } = string.Empty;

    public bool DirectRunAvailable { get; init; } = true;

    public string Risk { get; init; } = "mutatingAction";

    public string[] SideEffects { get; init; } = Array.Empty<string>();

    public string[] SourcePaths { get; set; } = Array.Empty<string>();

    public string ConfirmationToken { get; set; } = string.Empty;

    public DateTimeOffset ExpiresAt { get; set; }

    /// <summary>
    /// JsonIgnore keeps this computed value out of the preview's own serialized form.
    /// </summary>
    [JsonIgnore]
    public string ConfirmationFingerprint => GetConfirmationFingerprint();

    public string GetConfirmationFingerprint()
    {
        return JsonSerializer.Serialize(new
        {
            Action,
            CapabilityId,
            TargetName,
            TargetPath,
            DirectRunAvailable,
            Risk,
            SourcePaths,
            SideEffects
        });
    }
}
