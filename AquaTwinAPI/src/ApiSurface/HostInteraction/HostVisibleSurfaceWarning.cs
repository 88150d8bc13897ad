/*
 * Immutable code and message pair for a warning about a host-visible surface.
 */
namespace AquaTwinAPI.ApiSurface.HostInteraction;

public sealed class HostVisibleSurfaceWarning
{
    public string Code { get; init; } = string.Empty;

    public string Message { get; init; } = string.Empty;
}
