/*
 * Extension methods that return changed copies of a ScenarioActionResult. Each builds a new
 * instance, copies the same set of properties from the given result, and overrides only one or two
 * of them. The given result is not modified. Any property not listed in an initializer gets
 * whatever the parameterless construction leaves it with in the copy.
 */
using AquaTwinAPI.Domain.Model;

namespace CyneTra.ArcGISProUI.Mcp;

internal static class ScenarioActionResultExtensions
{
    /// <summary>
    /// Returns a copy with RefreshStatus replaced and both twin-set names kept. It carries over
    /// exactly what withTwinSet sets, so the two calls can be chained in either order.
    /// </summary>
    internal static ScenarioActionResult withRefresh(this ScenarioActionResult result, string refreshStatus)
        => new ScenarioActionResult
        {
            Status = result.Status,
            Operation = result.Operation,
            Domain = result.Domain,
            OpensDialog = result.OpensDialog,
            DirectRunAvailable = result.DirectRunAvailable,
            RollbackAvailable = result.RollbackAvailable,
            AffectedScenarioNames = result.AffectedScenarioNames,
            Warnings = result.Warnings,
            ArtifactDetails = result.ArtifactDetails,
            PartialArtifactsMayRemain = result.PartialArtifactsMayRemain,
            PreviousTwinSetName = result.PreviousTwinSetName,
            NewTwinSetName = result.NewTwinSetName,
            RefreshStatus = refreshStatus,
        };

    /// <summary>
    /// Returns a copy with both twin-set names replaced, even where the source already had values.
    /// previousTwinSetName may be null. RefreshStatus is carried over from the source.
    /// </summary>
    internal static ScenarioActionResult withTwinSet(this ScenarioActionResult result, string? previousTwinSetName, string newTwinSetName)
        => new ScenarioActionResult
        {
            Status = result.Status,
            Operation = result.Operation,
            Domain = result.Domain,
            OpensDialog = result.OpensDialog,
            DirectRunAvailable = result.DirectRunAvailable,
            RollbackAvailable = result.RollbackAvailable,
            AffectedScenarioNames = result.AffectedScenarioNames,
            Warnings = result.Warnings,
            ArtifactDetails = result.ArtifactDetails,
            PartialArtifactsMayRemain = result.PartialArtifactsMayRemain,
            PreviousTwinSetName = previousTwinSetName,
            NewTwinSetName = newTwinSetName,
            RefreshStatus = result.RefreshStatus,
        };
}
