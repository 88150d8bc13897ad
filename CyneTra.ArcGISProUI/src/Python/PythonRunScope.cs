/*
 * Builds a guard delegate that a Python run can call repeatedly to confirm the project and model
 * scope it started under is still live. CreateOptionalCheck validates a baseline and returns null
 * when it lacks a registration or either model path; otherwise it defers to CreateCheck.
 * CreateCheck normalizes the baseline once. Each call of the returned delegate then captures a new
 * snapshot, normalizes it and compares every field with SameScope. The first mismatch or exception
 * latches the guard closed, so later calls return false even if the scope matches again.
 */
namespace CyneTra.ArcGISProUI.Python;


internal static class PythonRunScope
{
    internal static Func<bool> CreateOptionalCheck(
        PythonRunScopeSnapshot? baseline,
        Func<PythonRunScopeSnapshot> capture)
    {
        if (capture == null) throw new ArgumentNullException(nameof(capture));
        // Category is required only when a registration is present; a baseline without one still
        // passes if the other fields are set.
        if (baseline == null || baseline.Project == null || baseline.ProjectService == null ||
            baseline.AssetService == null || string.IsNullOrWhiteSpace(baseline.Generation) ||
            string.IsNullOrWhiteSpace(baseline.ProjectUri) ||
            (baseline.Registration != null &&
             string.IsNullOrWhiteSpace(baseline.Category)))
            throw new ArgumentException("A live project scope is required.", nameof(baseline));
        foreach (string path in
                 new[] { baseline.ModelFile, baseline.StorageRoot })
        {
            if (string.IsNullOrWhiteSpace(path)) continue;
            if (!Path.IsPathFullyQualified(path))
                throw new ArgumentException(
                    "A supplied model path must be fully qualified.", nameof(baseline));
            // The result is discarded; the call only makes a malformed path throw now rather than
            // during the run.
            _ = Path.GetFullPath(path);
        }
        // For example, a registered baseline with ModelFile set but a blank StorageRoot returns
        // null, meaning no check.
        return baseline.Registration == null ||
               string.IsNullOrWhiteSpace(baseline.ModelFile) ||
               string.IsNullOrWhiteSpace(baseline.StorageRoot)
            ? null
            : CreateCheck(baseline, capture);
    }

    internal static Func<bool> CreateCheck(
        PythonRunScopeSnapshot baseline,
        Func<PythonRunScopeSnapshot> capture)
    {
        if (capture == null) throw new ArgumentNullException(nameof(capture));
        if (!TryNormalize(baseline, out PythonRunScopeSnapshot original))
            throw new ArgumentException(
                "A complete registered model scope is required.", nameof(baseline));
        // The lock and the closed flag are shared by every call of the returned delegate, so
        // concurrent callers observe a single latch, and capture runs under the lock.
        object gate = new();
        bool closed = false;
        return () =>
        {
            lock (gate)
            {
                if (closed) return false;
                try
                {
                    if (TryNormalize(capture(), out PythonRunScopeSnapshot current) &&
                        SameScope(original, current)) return true;
                }
                catch (Exception)
                {
                    // The captured objects or a generational service cannot be read: fail closed.
                }
                closed = true;
                return false;
            }
        };
    }

    /// <summary>
    /// Requires every field, including registration and both paths. It returns a copy with
    /// ModelFile made absolute and StorageRoot made absolute without a trailing separator, so
    /// C:\data\store\ and C:\data\store compare equal.
    /// </summary>
    private static bool TryNormalize(
        PythonRunScopeSnapshot scope, out PythonRunScopeSnapshot normalized)
    {
        normalized = null!;
        if (scope == null || scope.Project == null || scope.ProjectService == null ||
            scope.AssetService == null || scope.Registration == null ||
            string.IsNullOrWhiteSpace(scope.Generation) ||
            string.IsNullOrWhiteSpace(scope.ProjectUri) ||
            string.IsNullOrWhiteSpace(scope.Category)) return false;

        try
        {
            if (string.IsNullOrWhiteSpace(scope.ModelFile) ||
                string.IsNullOrWhiteSpace(scope.StorageRoot) ||
                !Path.IsPathFullyQualified(scope.ModelFile) ||
                !Path.IsPathFullyQualified(scope.StorageRoot)) return false;
            normalized = scope with
            {
                ModelFile = Path.GetFullPath(scope.ModelFile),
                StorageRoot = Path.TrimEndingDirectorySeparator(
                    Path.GetFullPath(scope.StorageRoot))
            };
            return true;
        }
        catch (Exception)
        {
            // The run request cannot retain an unnamed or defective scope.
            return false;
        }
    }

    /// <summary>
    /// Object and revision fields are compared with ==. Generation and Category are compared
    /// ordinally, and the URI and both paths ignore case.
    /// </summary>
    private static bool SameScope(
        PythonRunScopeSnapshot original, PythonRunScopeSnapshot current) =>
        StringComparer.Ordinal.Equals(original.Generation, current.Generation) &&
        original.Project == current.Project &&
        StringComparer.OrdinalIgnoreCase.Equals(
            original.ProjectUri, current.ProjectUri) &&
        original.ProjectService == current.ProjectService &&
        original.ProjectRevision == current.ProjectRevision &&
        original.AssetService == current.AssetService &&
        original.AssetRevision == current.AssetRevision &&
        original.Registration == current.Registration &&
        original.ModelScopeRevision == current.ModelScopeRevision &&
        StringComparer.Ordinal.Equals(
            original.Category, current.Category) &&
        StringComparer.OrdinalIgnoreCase.Equals(
            original.ModelFile, current.ModelFile) &&
        StringComparer.OrdinalIgnoreCase.Equals(
            original.StorageRoot, current.StorageRoot);
}
