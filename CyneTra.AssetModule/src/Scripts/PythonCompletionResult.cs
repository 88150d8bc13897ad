/*
 * Carries one Python completion result as settable properties, with non-null defaults for the
 * prefix, suffix and lists so an unset result still reads as empty.
 */
using System.Collections.Generic;

namespace CyneTra.AssetModule.Scripts
{
    internal sealed class PythonCompletionResult
    {
        internal string Prefix { get; set; } = "";
        internal IReadOnlyList<string> Suggestions { get; set; } = System.Array.Empty<string>();
        /// <summary>
        /// Signature, Documentation and ActiveParameter are the only nullable properties and stay
        /// null unless set.
        /// </summary>
        internal string? Signature { get; set; }
        internal string? Documentation { get; set; }
        internal bool SuppressFallback { get; set; }
        /// <summary>
        /// ParameterStart and ParameterEnd default to -1 rather than 0, so an unset range differs
        /// from one at offset 0.
        /// </summary>
        internal int ParameterStart { get; set; } = -1;
        internal int ParameterEnd { get; set; } = -1;
        internal string? ActiveParameter { get; set; }
        internal bool ArgumentValueSlot { get; set; }
        internal bool IsMemberAccess { get; set; }
        internal bool IsArgumentKey { get; set; }
        /// <summary>
        /// CallStart also defaults to -1, unlike ArgumentKeyStart and ArgumentKeyEnd, which default
        /// to 0.
        /// </summary>
        internal int CallStart { get; set; } = -1;
        internal IReadOnlyList<PythonArgumentProperty> ArgumentProperties { get; set; } =
            System.Array.Empty<PythonArgumentProperty>();
        internal int ArgumentKeyStart { get; set; }
        internal int ArgumentKeyEnd { get; set; }
        internal string ArgumentKeySuffix { get; set; } = "";
        internal bool IsCapabilityId { get; set; }
        internal IReadOnlyList<PythonCapability> Capabilities { get; set; } =
            System.Array.Empty<PythonCapability>();
    }
}
