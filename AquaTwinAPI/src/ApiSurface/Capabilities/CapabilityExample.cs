/*
 * A labelled sample call, with its arguments kept as raw JSON text.
 */
namespace AquaTwinAPI.ApiSurface.Capabilities;

public sealed class CapabilityExample
{
    public string Label { get; set; } = string.Empty;
    public string ArgumentsJson { get; set; } = string.Empty;
}
