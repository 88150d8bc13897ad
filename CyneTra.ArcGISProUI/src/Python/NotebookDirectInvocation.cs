using System;
using System.Threading;

namespace CyneTra.ArcGISProUI.Python;

/// <summary>
/// Marks a notebook interaction call on the flow it runs on. While one is open, host adapters finish
/// their map work themselves and report its real outcome (RequiresCompletion).
/// </summary>
internal sealed class NotebookDirectInvocation : IDisposable
{
  private static readonly AsyncLocal<NotebookDirectInvocation> Current = new();
  private readonly NotebookDirectInvocation _previous = Current.Value;

  internal NotebookDirectInvocation() => Current.Value = this;

  internal static bool RequiresCompletion => Current.Value != null;

  /// <summary>
  /// Nested invocations must be disposed innermost first.
  /// </summary>
  public void Dispose() => Current.Value = _previous;
}
