namespace CyneTra.ModelModule;

/// <summary>Status a simple control sets on its link.</summary>
public enum SimpleControlStatus
{
    None,
    Open,
    Closed,
    Setting
}

/// <summary>The GIS network cleanup commands that ModelModule.GISNetworkCleanup runs.</summary>
public enum GISNetworkCleanupCmd
{
    eExtend,
    eSnap,
    eTrim,
    ShortPipes,
    ClosedLoops,
    Overlapping,
    FixIsolatedPipes,
    FixVicinityJunctions,
    FixCrossingPipes
}

/// <summary>
/// How a model run presents its end: the native dialogs, the MCP status (no run status modal) or
/// the add-in's production panel.
/// </summary>
public enum ModelRunTerminalPresentation
{
    NativeInteractive,
    McpStatusOnly,
    ProductionPanel
}
