/*
 * Resolves a path from a scenario manifest against the scenario root and throws when the result
 * falls outside that root.
 */
namespace CyneTra.AquaView;

public static class AquaViewStandaloneScenarioPaths
{
    public static string ResolveContainedPath(string scenarioRoot, string configuredPath, string pathKind)
    {
        var fullScenarioRoot = Path.GetFullPath(scenarioRoot);
        // Rooted paths are taken as they stand and relative ones are joined to the root.
        // GetFullPath collapses '..' segments, so 'data/../../x' lands outside the root and
        // throws.
        var candidatePath = Path.IsPathRooted(configuredPath)
            ? Path.GetFullPath(configuredPath)
            : Path.GetFullPath(Path.Combine(fullScenarioRoot, configuredPath));

        if (!IsPathWithinRoot(fullScenarioRoot, candidatePath))
        {
            throw new InvalidOperationException(
                $"Scenario manifest {pathKind} path '{configuredPath}' must stay inside '{fullScenarioRoot}'.");
        }

        return candidatePath;
    }

    private static bool IsPathWithinRoot(string rootPath, string candidatePath)
    {
        var normalizedRoot = Path.TrimEndingDirectorySeparator(Path.GetFullPath(rootPath));
        var normalizedCandidate = Path.TrimEndingDirectorySeparator(Path.GetFullPath(candidatePath));

        if (string.Equals(normalizedRoot, normalizedCandidate, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // The appended separator stops a sibling such as 'runs2' from passing for root 'runs'.
        // Case is ignored on every platform.
        return normalizedCandidate.StartsWith(
            normalizedRoot + Path.DirectorySeparatorChar,
            StringComparison.OrdinalIgnoreCase);
    }
}
