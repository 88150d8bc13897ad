/*
 * Per-asset network display options: an id, an enabled flag defaulting to true, and optional
 * colour, symbol and line-style overrides.
 */
namespace CyneTra.AquaView.Contracts.HostViewer;

public sealed class AquaViewNetworkAssetSettings
{
    public string Id { get; set; } = string.Empty;
    public bool Enabled { get; set; } = true;
    public string? Color { get; set; }
    public string? OutlineColor { get; set; }
    public string? PointSymbol { get; set; }
    public string? LineStyle { get; set; }
}
