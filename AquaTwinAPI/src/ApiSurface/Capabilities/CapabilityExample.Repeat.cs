/*
 * A labeled example call whose arguments are held as JSON text.
 */
namespace AquaTwinAPI.ApiSurface.Capabilities;

public sealed class CapabilityExample
{
    public string Label { get; set; } = string.Empty;

    public string ArgumentsJson { get; set; } = string.Empty;
}
