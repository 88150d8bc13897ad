/*
 * Data shapes for a listing of host-visible surfaces with warnings, and for a request that narrows
 * that listing.
 */
namespace AquaTwinAPI.ApiSurface.HostInteraction;

public sealed class HostVisibleSurfaceRegistrySnapshot
{
    public string SchemaVersion { get; init; } = "2026-06-14";

    public string HostKind { get; init; } = string.Empty;

    public IReadOnlyList<HostVisibleSurfaceInfo> Surfaces { get; init; } = Array.Empty<HostVisibleSurfaceInfo>();

    public IReadOnlyList<HostVisibleSurfaceWarning> Warnings { get; init; } = Array.Empty<HostVisibleSurfaceWarning>();
}

public sealed class HostVisibleSurfaceRegistryRequest
{
    /// <summary>
    /// Nullable filters can be left unset, which a reader can tell apart from an empty string or
    /// false.
    /// </summary>
    public string? SurfaceId { get; init; }

    public string? SurfaceKind { get; init; }

    public string? SemanticKey { get; init; }

    public bool? CanAttach { get; init; }

    public bool IncludeUnsupported { get; init; }
}
