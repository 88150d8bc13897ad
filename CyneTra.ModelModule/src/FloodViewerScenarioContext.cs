/*
 * Resolves the scenario identity a flood viewer works with: a trimmed source name that defaults to
 * "Base", a cache name derived from it by FloodViewerAquaViewProjectPaths.NormalizeScenarioName,
 * and the model output file path, either computed through a resolver or given directly.
 */
using System;

namespace CyneTra.ModelModule
{
    internal sealed record FloodViewerScenarioContext(
        string SourceScenarioName,
        string CacheScenarioName,
        string SourceOutputFilePath)
    {
        public static FloodViewerScenarioContext Create(
            string? scenarioName,
            Func<string, string> resolveModelOutputPath)
        {
            if (resolveModelOutputPath == null)
            {
                throw new ArgumentNullException(nameof(resolveModelOutputPath));
            }

            var sourceScenarioName = NormalizeSourceScenarioName(scenarioName);
            // The resolver receives the already normalized name and "2D" is appended to its
            // result; e.g. "out/Base" becomes "out/Base2D".
            var sourceOutputFilePath = resolveModelOutputPath(sourceScenarioName) + "2D";
            return CreateResolved(sourceScenarioName, sourceOutputFilePath);
        }

        public static FloodViewerScenarioContext Create(
            string? scenarioName,
            string? sourceOutputFilePath)
        {
            var sourceScenarioName = NormalizeSourceScenarioName(scenarioName);
            // A null path becomes an empty string, so the record never holds null here.
            return CreateResolved(sourceScenarioName, sourceOutputFilePath ?? string.Empty);
        }

        private static string NormalizeSourceScenarioName(string? scenarioName)
        {
            // Null, empty or whitespace-only names fall back to "Base"; "  Storm " becomes
            // "Storm".
            return string.IsNullOrWhiteSpace(scenarioName) ? "Base" : scenarioName!.Trim();
        }

        private static FloodViewerScenarioContext CreateResolved(
            string sourceScenarioName,
            string sourceOutputFilePath)
        {
            var cacheScenarioName = FloodViewerAquaViewProjectPaths.NormalizeScenarioName(sourceScenarioName);
            return new FloodViewerScenarioContext(sourceScenarioName, cacheScenarioName, sourceOutputFilePath);
        }
    }
}
