/*
 * Holds the four Twin Sets capability IDs, an ordinal membership test, and a map from each ID to
 * the operation name that the capability provider uses for display text and argument schemas.
 */
namespace AquaTwinAPI.Domain.Model
{
    public static class TwinSetsActionIds
    {
        public const string Create = "model.twinSet.create";
        public const string Clone = "model.twinSet.clone";
        public const string Merge = "model.twinSet.merge";
        public const string Delete = "model.twinSet.delete";
        public static IReadOnlyList<string> All { get; } = new[] { Create, Clone, Merge, Delete };
        public static bool Contains(string? capabilityId) => All.Contains(capabilityId, StringComparer.Ordinal);
        /// <summary>
        /// Unknown IDs map to an empty string.
        /// </summary>
        public static string Operation(string capabilityId) => capabilityId switch
        {
            Create => "create",
            Clone => "clone",
            Merge => "merge",
            Delete => "delete",
            _ => string.Empty
        };
    }
}
