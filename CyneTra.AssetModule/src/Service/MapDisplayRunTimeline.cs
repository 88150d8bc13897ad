/*
 * Immutable record holding run timestamps, labels and an artifact token.
 */
namespace CyneTra.AssetModule.Service;

public sealed record MapDisplayRunTimeline(
    IReadOnlyList<DateTimeOffset> Timestamps,
    IReadOnlyList<string> Labels,
    string ArtifactToken);
