/*
 * Builds a fixed catalog of seven inspection asset update capabilities: five reads and two
 * mutating actions, apply and revert. Both public listings go through one builder, so every entry
 * shares the same object type, domain, license and host-mode tags and carries a single example
 * whose label is the display name. Lane, risk and approval all come from one test on the id, so
 * the two write ids are the only entries marked as approval-gated actions. The two listings differ
 * only in availability: one reflects the runner callback given at construction, and the other
 * reports the static definitions.
 */
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.SecondaryData;

/// <summary>
/// availability is looked up per capability id. When it is null, or returns null, the listing
/// reports that capability as unavailable.
/// </summary>
public sealed class InspectionAssetUpdateCapabilityProvider(
    Func<string, CapabilityAvailability>? availability = null) : ICapabilityProvider, ICapabilityDefinitionProvider
{
    /// <summary>
    /// Live listing: each call builds a new array and invokes the availability callback once per
    /// id, seven times in all, so the result reflects the callback's state at that moment. For
    /// example, a callback that returns a value only for apply leaves that entry with the
    /// callback's value and the other six with the runner-required message.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilities() => Create(false);
    /// <summary>
    /// Static listing: the callback is never called, so this works even when the provider was built
    /// without one. Ids, names, lanes, risks, approval flags and examples match the live listing,
    /// and only Availability differs.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions() => Create(true);

    /// <summary>
    /// definitions=true marks every entry Available without calling availability. false uses the
    /// callback for each id.
    /// </summary>
    private IReadOnlyList<CapabilityInfo> Create(bool definitions)
    {
        (string Id, string Name, string Description, string ExamplesJson)[] items =
        [
            ("asset.inspection.assetUpdate.metadata.read", "Inspection asset update fields", "Read CCTV or MACP source fields, writable registered asset fields, blank rules and suggested mappings.", "{\"inspectionKind\":\"MACP\"}"),
            ("asset.inspection.assetUpdate.preview.rows.read", "Inspection asset update preview rows", "Read a caller/project-scoped, expiring preview. Filter/search/sort the complete result before paging; viewing does not change which Ready rows are applied.", "{\"previewId\":\"<previewId>\",\"status\":\"Invalid\",\"offset\":0,\"limit\":100}"),
            ("asset.inspection.assetUpdate.resolutionOptions.read", "Inspection asset update resolution choices", "Read target type, nullability and subtype-specific domain choices for an invalid preview row.", "{\"previewId\":\"<previewId>\",\"rowKey\":\"<rowKey>\"}"),
            ("asset.inspection.assetUpdate.history.read", "Asset update history", "Read project-wide dialog and MCP inspection asset update batches. Only the latest batch, if successful, can be reverted.", "{\"offset\":0,\"limit\":100}"),
            ("asset.inspection.assetUpdate.history.rows.read", "Asset update history values", "Read original, converted, resolved, previous and written values for a history batch with search, sort and pagination.", "{\"batchId\":\"<batchId>\",\"offset\":0,\"limit\":100}"),
            ("asset.inspection.assetUpdate.apply", "Update assets from inspections", "Preview then apply every Ready field value using the shared CCTV/MACP update workflow. Defaults: update empty asset values only and ignore blank inspection values. Automatically saves all pending ArcGIS Pro edits and records history. Resolutions require basePreviewId and a new preview/token.", "{\"inspectionKind\":\"CCTV\",\"datasetId\":\"<datasetId>\",\"scope\":\"allActive\",\"existingValues\":\"updateEmptyOnly\",\"blankValues\":\"ignore\",\"mappings\":[{\"inspectionField\":\"Height\",\"assetField\":\"<writableField>\",\"factor\":1}]}"),
            ("asset.inspection.assetUpdate.revert", "Revert latest asset update", "Preview then restore recorded previous values regardless of current values. Only the latest successful project-wide batch can be reverted. Saves all pending ArcGIS Pro edits and deletes that history record only after successful restore/save.", "{\"batchId\":\"<latestBatchId>\"}")
        ];
        // Only apply and revert get the asset lane, Risky and RequiresApproval. A new write
        // capability must be added to all three checks, or it will be listed as a read needing no
        // approval.
        return items.Select(d => new CapabilityInfo {
            SchemaVersion = "2026-10-14",
            CapabilityId = d.Id,
            DisplayName = d.Name,
            Description = d.Description,
            Lane = d.Id is "asset.inspection.assetUpdate.apply" or "asset.inspection.assetUpdate.revert" ? CapabilityLane.Action : CapabilityLane.Read,
            Risk = d.Id is "asset.inspection.assetUpdate.apply" or "asset.inspection.assetUpdate.revert" ? CapabilityRisk.MutatingAction : CapabilityRisk.VerifiedRead,
            RequiresApproval = d.Id is "asset.inspection.assetUpdate.apply" or "asset.inspection.assetUpdate.revert",
            ObjectType = "inspectionAssetUpdate",
            Domain = { "asset", "sewer", "inspection" },
            Licenses = { "Asset" },
            HostMode = { "arcgis" },
            Availability = definitions
                ? CapabilityAvailability.Available()
                : availability?.Invoke(d.Id) ?? CapabilityAvailability.Unavailable("An ArcGIS inspection asset update runner is required."),
            Examples = { new CapabilityExample { Label = d.Name, ArgumentsJson = d.ExamplesJson } }
        }).ToArray();
    }
}
