/*
 * Holds one network asset's display overrides; viewer-settings normalization trims Id, turns blank
 * PointSymbol or LineStyle into null, and drops entries with no Id.
 */
namespace CyneTra.Core.Info;

public sealed class AquaViewNetworkAssetSettings
{
    public string Id { get; set; } = string.Empty;
    public bool Enabled { get; set; } = true;
    public string Color { get; set; }
    public string OutlineColor { get; set; }
    public string PointSymbol { get; set; }
    public string LineStyle { get; set; }
}
