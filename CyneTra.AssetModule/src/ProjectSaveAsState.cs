/*
 * Tracks one Save As attempt. Begin records the destination's full path and Complete marks the
 * copy as finished. Fail blocks further attempts until Reset. CanPersist allows writes only when
 * no attempt is pending, or only to the completed destination.
 */
namespace CyneTra.AssetModule;

internal sealed class ProjectSaveAsState
{
  /// <summary>
  /// Set when a Save As attempt fails. The original project must be
  /// reopened before another Save As attempt.
  /// </summary>
  internal bool RecoveryRequired { get; private set; }

  private string destination;
  private bool complete;

  internal void Begin(string destinationProject)
  {
    if (RecoveryRequired)
      throw new InvalidOperationException(
        "Reopen the original project before another Save As attempt.");
    destination = Path.GetFullPath(destinationProject);
    complete = false;
  }

  internal void Complete()
  {
    if (destination == null || RecoveryRequired)
      throw new InvalidOperationException(
        "No pending successful project copy can be completed.");
    complete = true;
  }

  internal void Fail()
  {
    RecoveryRequired = true;
    complete = false;
  }

  internal bool CanPersist(string projectPath)
  {
    // For example, after Begin("out.prj") and before Complete, this returns false for every path.
    // After Complete, only a path that resolves to the same full path, compared without regard to
    // case, returns true.
    return !RecoveryRequired
      && (destination == null
        || (complete && destination.Equals(
          Path.GetFullPath(projectPath),
          StringComparison.OrdinalIgnoreCase)));
  }

  internal void Reset()
  {
    destination = null;
    complete = false;
    RecoveryRequired = false;
  }
}
