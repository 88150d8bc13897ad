/*
 * Keeps a stack of dispatch scopes for each async flow. Constructing a scope pushes it onto an
 * AsyncLocal, and Dispose restores whichever scope was current when it was built, so scopes must
 * be disposed in reverse order. Token reads the innermost scope's cancellation. BeforePort checks
 * that scope's cancellation and context predicate, then runs its enter callback.
 */
using System;
using System.Threading;

namespace CyneTra.ArcGISProUI.Python;

/// <summary>Flow-scoped notebook cancellation and synchronous CLR dispatch boundary.</summary>
internal sealed class NotebookDispatchScope : IDisposable
{
  private static readonly AsyncLocal<NotebookDispatchScope> Current = new();
  private readonly NotebookDispatchScope _previous;
  private readonly Func<bool> _current;
  private readonly CancellationToken _token;
  private readonly Action _enter;

  internal NotebookDispatchScope(
    Func<bool> current = null,
    CancellationToken token = default,
    Action enter = null)
  {
    _previous = Current.Value;
    _current = current;
    _token = token;
    _enter = enter;
    Current.Value = this;
  }

  internal static CancellationToken Token => Current.Value?._token ?? CancellationToken.None;

  /// <summary>Revalidates context/cancellation after queueing and before port call/mutation.</summary>
  internal static void BeforePort()
  {
    NotebookDispatchScope scope = Current.Value;
    // A scope built without a context predicate skips every check here, including its token and
    // its enter callback.
    if (scope?._current is null)
      return;
    scope._token.ThrowIfCancellationRequested();
    if (!scope._current())
      throw new NotebookDirectException(
        "stale_context",
        "The notebook project context changed before dispatch.",
        "not_submitted");
    scope._enter?.Invoke();
  }

  public void Dispose() => Current.Value = _previous;
}
