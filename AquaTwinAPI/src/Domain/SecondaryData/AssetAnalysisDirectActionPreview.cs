/*
 * Models a pending asset-analysis save that must be confirmed before it runs. Its confirmation
 * fingerprint serializes the action's identifying fields together with a version entry for each
 * source and target file, so editing any of those files changes the fingerprint. Authorization
 * uses that fingerprint, parsed back into JSON, as its target and stores the preview, token and
 * expiry it is given.
 */
namespace AquaTwinAPI.Domain.SecondaryData;

using System.Text.Json;
using System.Text.Json.Serialization;
using AquaTwinAPI.ApiSurface.Authorization;
using CyneTra.Application;

public sealed class AssetAnalysisDirectActionPreview : IExecutionAuthorizationTarget
{
    public string Action { get; init; } = "assetAnalysisSave";
    public string CapabilityId { get; init; } = "";
    public string TargetName { get; init; } = "";
    public string TargetPath { get; init; } = "";
    public bool DirectRunAvailable { get; init; } = true;
    public string Risk { get; init; } = "mutatingAction";
    public string[] SideEffects { get; init; } = Array.Empty<string>();
    public string[] SourcePaths { get; set; } = Array.Empty<string>();
    public string DefinitionDigest { get; init; } = "";
    public DateTimeOffset ExpiresAt { get; set; }
    public ExecutionPreviewEnvelope? ExecutionPreview { get; private set; }
    public string ConfirmationToken { get; set; } = "";
    [JsonIgnore] public string PreparedDefinitionJson { get; set; } = "";
    [JsonIgnore] internal object? PreparedExecution { get; set; }
    [JsonIgnore] public string? ConfirmationFingerprint => GetConfirmationFingerprint();
    /// <summary>
    /// Each call re-reads and hashes the files, and the anonymous object's member order fixes the
    /// JSON text, so adding or reordering members changes every fingerprint.
    /// </summary>
    public string GetConfirmationFingerprint() => JsonSerializer.Serialize(new
    { Action, CapabilityId, TargetName, TargetPath, DirectRunAvailable, Risk, SourcePaths, DefinitionDigest, FileVersions = GetFileVersions(), SideEffects });
    private IReadOnlyDictionary<string,string> GetFileVersions()
    {
        var results=new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);
        // Whitespace-only paths are dropped, and the rest are trimmed, deduplicated
        // case-insensitively and sorted, so a TargetPath also listed in SourcePaths is hashed once
        // and input order never matters.
        foreach(var path in SourcePaths.Concat(string.IsNullOrWhiteSpace(TargetPath)?Array.Empty<string>():new[]{TargetPath}).Where(path=>!string.IsNullOrWhiteSpace(path)).Select(path=>path.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(path=>path,StringComparer.OrdinalIgnoreCase))
        {
            // A read failure is stored as "unavailable:" plus the exception type name instead of
            // propagating.
            try
            {
                // A relative source file is an asset-root file, never a process
                // current-directory file.
                var full=Path.IsPathRooted(path)?Path.GetFullPath(path):Path.GetFullPath(Path.Combine(ProjectService.GetInstance()?.GetProjectLocation()??string.Empty,path));
                // A missing file gets a marker rather than an error, so it appearing later changes
                // the fingerprint.
                if(!System.IO.File.Exists(full)){results[path]="missing";continue;}
                var info=new FileInfo(full);
                using var stream=System.IO.File.OpenRead(full);
                using var sha=System.Security.Cryptography.SHA256.Create();
                // Entry form is length:lastWriteTicks:SHA256hex.
                results[path]=$"{info.Length}:{info.LastWriteTimeUtc.Ticks}:{Convert.ToHexString(sha.ComputeHash(stream))}";
            }
            catch(Exception exception){results[path]="unavailable:"+exception.GetType().Name;}
        }
        return results;
    }
    object? IExecutionAuthorizationTarget.GetAuthorizationTarget()=>GetAuthorizationTargetForStart();
    /// <summary>
    /// Round-tripping through JsonElement makes the target carry exactly the fingerprint's content.
    /// </summary>
    internal object? GetAuthorizationTargetForStart()=>JsonSerializer.Deserialize<JsonElement>(GetConfirmationFingerprint());
    void IExecutionAuthorizationTarget.SetExecutionAuthorization(ExecutionPreviewEnvelope executionPreview, string confirmationToken, DateTimeOffset expiresAt) { ExecutionPreview = executionPreview; ConfirmationToken = confirmationToken; ExpiresAt = expiresAt; }
}
