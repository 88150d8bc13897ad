using System;

namespace AquaTwinAPI.ApiSurface.Authorization
{
    /// <summary>
    /// Host-independent fingerprint of the state into which deferred execution
    /// would eventually dispatch. Hosts provide labels for their current project,
    /// scenario, model, license, and application generation; the snapshot binds
    /// those labels together as one authorization context.
    /// </summary>
    public sealed class ExecutionContextSnapshot
    {
        /// <summary>
        /// Trims every label and turns null into empty before hashing, so " g1 " and "g1" give the
        /// same stamp, and a null label matches an empty one.
        /// </summary>
        public static ExecutionContextSnapshot Create(
            string generationId,
            string hostKind,
            string runtimeVersion,
            string hostContext)
        {
            string normalizedGenerationId = generationId?.Trim() ?? string.Empty;
            string normalizedHostKind = hostKind?.Trim() ?? string.Empty;
            string normalizedRuntimeVersion = runtimeVersion?.Trim() ?? string.Empty;
            string normalizedHostContext = hostContext?.Trim() ?? string.Empty;
            // Labels are joined with newlines in a fixed order, so ("g1", "wpf", "6.0", "p")
            // hashes "g1\nwpf\n6.0\np". Reordering the arguments changes every stamp.
            string stamp = ExecutionAuthorizationCanonicalizer.HashText(string.Join(
                "\n",
                normalizedGenerationId,
                normalizedHostKind,
                normalizedRuntimeVersion,
                normalizedHostContext));
            return new ExecutionContextSnapshot
            {
                GenerationId = normalizedGenerationId,
                HostKind = normalizedHostKind,
                RuntimeVersion = normalizedRuntimeVersion,
                HostContext = normalizedHostContext,
                Stamp = stamp
            };
        }

        public string GenerationId { get; init; } = string.Empty;
        public string HostKind { get; init; } = string.Empty;
        public string RuntimeVersion { get; init; } = string.Empty;
        public string HostContext { get; init; } = string.Empty;
        public string Stamp { get; init; } = string.Empty;
    }
}
