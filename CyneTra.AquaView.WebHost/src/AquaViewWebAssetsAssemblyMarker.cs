namespace CyneTra.AquaView.WebAssets;

/// <summary>
/// Names the assembly that embeds the AquaView web page (CyneTra.AquaView.WebAssets.* resources),
/// so the export services can find the shell without a path on disk.
/// </summary>
public static class AquaViewWebAssetsAssemblyMarker
{
}
