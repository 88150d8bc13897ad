namespace CyneTra.AquaView;

/// <summary>
/// How the current standalone session was opened: nothing yet, from picked files, or from a project
/// folder's scenario.
/// </summary>
internal enum StandaloneSessionMode
{
    None,
    Manual,
    Project
}
