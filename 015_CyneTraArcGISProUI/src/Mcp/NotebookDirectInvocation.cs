using System;
using System.Threading;

namespace CyneTra.ArcGISProUI.Python;

/// <summary>
/// Marks a notebook direct interaction call. Inside the scope, host steps that the interactive
/// path hands off (such as a map zoom) must complete and report their real outcome.
/// </summary>
internal sealed class NotebookDirectInvocation : IDisposable
{
  private static readonly AsyncLocal<bool> Active = new();
  private readonly bool _previous;

  internal NotebookDirectInvocation()
  {
    _previous = Active.Value;
    Active.Value = true;
  }

  internal static bool RequiresCompletion => Active.Value;

  public void Dispose() => Active.Value = _previous;
}
