namespace CyneTra.AquaView;

/// <summary>
/// Command groups that AquaViewHostCommandClassifier sorts web-view message types into.
/// </summary>
public enum AquaViewHostCommandCapability
{
    Unknown,
    ProjectSession,
    ViewerSettings,
    Frame,
    NetworkAssets,
    Terrain,
    Graph,
    Export,
    Diagnostics,
    ReadData,
    WriteData
}
