/*
 * Immutable snapshot of a surface the host shows for a capability; its values can be set only at
 * construction, its string fields default to empty, and InteractionId is the one optional field.
 */
namespace AquaTwinAPI.ApiSurface.HostInteraction;

public sealed class HostVisibleSurfaceInfo
{
    public string SurfaceId { get; init; } = string.Empty;

    public string CapabilityId { get; init; } = string.Empty;

    public string SurfaceKind { get; init; } = string.Empty;

    public string SemanticKey { get; init; } = string.Empty;

    public string Title { get; init; } = string.Empty;

    public string FormType { get; init; } = string.Empty;

    public string Modality { get; init; } = string.Empty;

    public string Origin { get; init; } = string.Empty;

    public bool CanAttach { get; init; }

    public bool CanClose { get; init; }

    public bool IsDisposed { get; init; }

    public string? InteractionId { get; init; }
}
