/*
 * Init-only data shapes for a prepared Twin Sets action and its outcome. A plan carries per-type
 * artifact snapshots (hash, length, write time) and layer selections, and a result reports a
 * status per type. JsonIgnore keeps the project key, merge targets and local file paths out of
 * serialized JSON, while identities and digests are still written.
 */
using System.Text.Json.Serialization;

namespace AquaTwinAPI.Domain.Model;

public sealed record TwinSetsObjectIdBinding(long ObjectId, string AssetId);

public sealed class TwinSetsPreparedPlan
{
    public string Domain { get; init; } = string.Empty;
    public string Operation { get; init; } = string.Empty;
    public bool IsWater { get; init; }
    public string CreateMode { get; init; }
    public string TypeId { get; init; }
    public string Name { get; init; }
    /// <summary>
    /// JsonIgnore leaves ProjectKey out of any System.Text.Json output of the plan, though it stays
    /// readable in memory.
    /// </summary>
    [JsonIgnore]
    public string ProjectKey { get; init; } = string.Empty;
    public string ContextVersion { get; init; } = string.Empty;
    public string SourceName { get; init; }
    public string DestinationName { get; init; }
    public bool UseCurrentSelection { get; init; }
    [JsonIgnore]
    public IReadOnlyList<string> MergeTargets { get; init; }
    /// <summary>
    /// Used whenever the initializer does not set a policy.
    /// </summary>
    public string ExistingTargetPolicy { get; init; } = "fail";
    public string ReferencesDigest { get; init; } = string.Empty;
    public IReadOnlyList<TwinSetsPreparedArtifact> Artifacts { get; init; } = [];
    public IReadOnlyList<TwinSetsPreparedSelection> Selections { get; init; } = [];
}

public sealed class TwinSetsPreparedArtifact
{
    public string TypeId { get; init; } = string.Empty;
    public string Role { get; init; } = string.Empty;
    public string FileName { get; init; } = string.Empty;
    /// <summary>
    /// TypeDirectory and FullPath are never serialized; DirectoryIdentity and FileName are what a
    /// serialized artifact exposes about location.
    /// </summary>
    [JsonIgnore]
    public string TypeDirectory { get; init; } = string.Empty;
    [JsonIgnore]
    public string FullPath { get; init; } = string.Empty;
    public string DirectoryIdentity { get; init; } = string.Empty;
    public bool Exists { get; init; }
    /// <summary>
    /// Sha256, Length and LastWriteTimeUtcTicks snapshot the file when the plan is prepared; ticks
    /// are DateTime units of 100 ns.
    /// </summary>
    public string Sha256 { get; init; } = string.Empty;
    public long Length { get; init; }
    public long LastWriteTimeUtcTicks { get; init; }
    public bool Contained { get; init; }
}

public sealed class TwinSetsPreparedSelection
{
    public string TypeId { get; init; } = string.Empty;
    public string LayerName { get; init; } = string.Empty;
    public string LayerIdentity { get; init; } = string.Empty;
    public string IdField { get; init; } = string.Empty;
    public int AssetType { get; init; }
    public bool SelectionWasResolvable { get; init; }
    /// <summary>
    /// Ids and Bindings are nullable with no default, unlike the empty-list defaults elsewhere, so
    /// a selection can hold no list at all.
    /// </summary>
    public IReadOnlyList<string>? Ids { get; init; }
    public IReadOnlyList<TwinSetsObjectIdBinding>? Bindings { get; init; }
}

public sealed class TwinSetsActionResult
{
    public string Status { get; init; } = "unknown";
    public string Operation { get; init; } = string.Empty;
    public string Domain { get; init; } = string.Empty;
    public IReadOnlyList<TwinSetsTypeResult> Types { get; init; } = [];
    public bool RollbackAvailable { get; init; }
}

/// <summary>
/// The before and after flags are nullable, and the last three parameters default to null so
/// callers may omit them.
/// </summary>
public sealed record TwinSetsTypeResult(
    string TypeId,
    string Status,
    bool? ExistedBefore,
    bool? ExistsAfter,
    string? Message,
    bool? LegacyResult = null,
    string? LegacyStatus = null,
    bool? ContentChanged = null);
