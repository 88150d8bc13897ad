/*
 * Marks prepared spatial input as temporary when it carries a temporary path.
 */
namespace CyneTra.AssetModule.Risk
{
    public partial class RiskUtl
    {
        private sealed partial class PreparedSpatialInput
        {
            /// <summary>
            /// Null, empty or whitespace-only paths all count as not temporary.
            /// </summary>
            public bool IsTemporary => !string.IsNullOrWhiteSpace(TemporaryPath);
        }
    }
}
