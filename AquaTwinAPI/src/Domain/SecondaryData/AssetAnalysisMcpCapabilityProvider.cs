/*
 * Lists every asset analysis capability for agent discovery: the mutating actions in ActionSpecs
 * and the host dialogs in InteractionSpecs. Both public methods go through Create, which turns
 * each action spec and then each interaction spec into a CapabilityInfo via Capability.
 * Availability resolvers run only for GetCapabilities; definitions, and instances built without
 * resolvers, report Available. Argument schemas come from GetSchema, which polls a fixed chain of
 * argument classes and keeps the first match.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Capabilities;
using ActionHandler = AquaTwinAPI.Domain.SecondaryData.AssetAnalysisMcpActionHandler;
using InteractionIds = AquaTwinAPI.Domain.SecondaryData.AssetAnalysisMcpInteractionCapabilityIds;

namespace AquaTwinAPI.Domain.SecondaryData;

/// <summary>
/// Publishes the asset analysis actions that AssetAnalysisMcpActionHandler serves (inspection,
/// likelihood and consequence of failure, risk, rehab, remaining useful life) and the dialogs that
/// open them. Availability comes from the host, per capability id, on every call.
/// </summary>
public sealed class AssetAnalysisMcpCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider
{
    /// <summary>
    /// Stamped on every entry this provider builds, actions and interactions alike.
    /// </summary>
    private const string SchemaVersion = "2026-05-14";

    /// <summary>
    /// Serializes to an empty JSON object, the example for actions that take no arguments.
    /// </summary>
    private static readonly object NoArguments = new { };
    /// <summary>
    /// Serializes to an object whose datasetId is Base, the example for actions aimed at a named
    /// dataset.
    /// </summary>
    private static readonly object BaseDataset = new { datasetId = "Base" };

    /// <summary>
    /// Entries appear in the output in this order. Spec derives each domain, so inspection entries
    /// land in sewer and all others in asset. It is internal rather than private, so the rest of
    /// the assembly can reach it.
    /// </summary>
    internal static readonly IReadOnlyList<AssetAnalysisCapabilitySpec> ActionSpecs =
    [
        Spec(ActionHandler.InspectionOptionsSaveCapabilityId, "Save inspection options", "Save the inspection import and scoring options.", "inspection", NoArguments),
        Spec(ActionHandler.InspectionPacpMdbImportCapabilityId, "Import PACP MDB inspections", "Import pipe or manhole inspections from a PACP MDB file.", "inspection", NoArguments),
        Spec(ActionHandler.InspectionSurveyDataImportCapabilityId, "Import survey data inspections", "Import inspections from survey data.", "inspection", NoArguments),
        Spec(ActionHandler.InspectionT4VaultImportCapabilityId, "Import T4 Vault inspections", "Import inspections from a T4 Vault export.", "inspection", NoArguments),
        Spec(ActionHandler.InspectionITPipesImportCapabilityId, "Import ITpipes inspections", "Import inspections from an ITpipes export.", "inspection", NoArguments),
        Spec(ActionHandler.InspectionEuCctvImportCapabilityId, "Import EU CCTV inspections", "Import inspections from an EU CCTV export.", "inspection", NoArguments),
        Spec(ActionHandler.InspectionActiveStatusRefreshCapabilityId, "Refresh active inspection status", "Recompute which inspection is active per asset.", "inspection", NoArguments),
        Spec(ActionHandler.InspectionActiveSetCapabilityId, "Set the active inspection", "Make one saved inspection dataset the active one.", "inspection", BaseDataset),
        Spec(ActionHandler.InspectionDeleteCapabilityId, "Delete an inspection dataset", "Delete one saved inspection dataset.", "inspection", BaseDataset),
        Spec(ActionHandler.InspectionClearCapabilityId, "Clear inspections", "Clear the inspection records of the active dataset.", "inspection", NoArguments),
        Spec(ActionHandler.InspectionReverseDirectionCapabilityId, "Reverse inspection direction", "Reverse the survey direction of inspections.", "inspection", NoArguments),
        Spec(ActionHandler.InspectionSplitCapabilityId, "Split inspections", "Split inspections across pipe segments.", "inspection", NoArguments),
        Spec(ActionHandler.LofDefinitionSaveCapabilityId, "Save a likelihood of failure definition", "Save the factors of a likelihood of failure dataset.", "lof", BaseDataset),
        Spec(ActionHandler.CofDefinitionSaveCapabilityId, "Save a consequence of failure definition", "Save the factors of a consequence of failure dataset.", "cof", BaseDataset),
        Spec(ActionHandler.LofDeleteCapabilityId, "Delete a likelihood of failure dataset", "Delete one likelihood of failure dataset.", "lof", BaseDataset),
        Spec(ActionHandler.CofDeleteCapabilityId, "Delete a consequence of failure dataset", "Delete one consequence of failure dataset.", "cof", BaseDataset),
        Spec(ActionHandler.LofScoringSaveCapabilityId, "Save likelihood of failure scoring", "Save the scoring classes of a likelihood of failure factor.", "lof", BaseDataset),
        Spec(ActionHandler.CofScoringSaveCapabilityId, "Save consequence of failure scoring", "Save the scoring classes of a consequence of failure factor.", "cof", BaseDataset),
        Spec(ActionHandler.LofScoringReclassifyCapabilityId, "Reclassify likelihood of failure scoring", "Reclassify the scoring of a likelihood of failure factor.", "lof", BaseDataset),
        Spec(ActionHandler.CofScoringReclassifyCapabilityId, "Reclassify consequence of failure scoring", "Reclassify the scoring of a consequence of failure factor.", "cof", BaseDataset),
        Spec(ActionHandler.LofScoringValueRangeApplyCapabilityId, "Apply a likelihood of failure value range", "Build scoring classes from a value range.", "lof", BaseDataset),
        Spec(ActionHandler.CofScoringValueRangeApplyCapabilityId, "Apply a consequence of failure value range", "Build scoring classes from a value range.", "cof", BaseDataset),
        Spec(ActionHandler.LofRunCapabilityId, "Run likelihood of failure", "Compute likelihood of failure scores for a dataset.", "lof", BaseDataset),
        Spec(ActionHandler.CofRunCapabilityId, "Run consequence of failure", "Compute consequence of failure scores for a dataset.", "cof", BaseDataset),
        Spec(ActionHandler.RiskDefinitionSaveCapabilityId, "Save a risk definition", "Save a risk dataset that combines likelihood and consequence.", "risk", BaseDataset),
        Spec(ActionHandler.RiskDeleteCapabilityId, "Delete a risk dataset", "Delete one risk dataset.", "risk", BaseDataset),
        Spec(ActionHandler.RiskActiveSetCapabilityId, "Set the active risk dataset", "Make one risk dataset the active one.", "risk", BaseDataset),
        Spec(ActionHandler.RiskRunCapabilityId, "Run risk", "Compute risk scores for a dataset.", "risk", BaseDataset),
        Spec(ActionHandler.RehabCloneCapabilityId, "Clone a rehab dataset", "Copy a rehab dataset under a new name.", "rehab", BaseDataset),
        Spec(ActionHandler.RehabDeleteCapabilityId, "Delete a rehab dataset", "Delete one rehab dataset.", "rehab", BaseDataset),
        Spec(ActionHandler.RehabActiveSetCapabilityId, "Set the active rehab dataset", "Make one rehab dataset the active one.", "rehab", BaseDataset),
        Spec(ActionHandler.RehabRunCapabilityId, "Run rehab", "Compute rehab recommendations for a dataset.", "rehab", BaseDataset),
        Spec(ActionHandler.RulRunCapabilityId, "Run remaining useful life", "Compute remaining useful life for the Base dataset.", "rul", BaseDataset),
    ];

    /// <summary>
    /// Dialog entries carry no example and no arguments object. Create derives their description
    /// and domain.
    /// </summary>
    private static readonly IReadOnlyList<(string Id, string Title, string ObjectType)> InteractionSpecs =
    [
        (InteractionIds.InspectionOptionsOpen, "Open inspection options", "inspection"),
        (InteractionIds.InspectionPacpMdbImportOpen, "Open PACP MDB inspection import", "inspection"),
        (InteractionIds.InspectionSurveyDataImportOpen, "Open survey data inspection import", "inspection"),
        (InteractionIds.InspectionT4VaultImportOpen, "Open T4 Vault inspection import", "inspection"),
        (InteractionIds.InspectionITPipesImportOpen, "Open ITpipes inspection import", "inspection"),
        (InteractionIds.InspectionEuCctvImportOpen, "Open EU CCTV inspection import", "inspection"),
        (InteractionIds.LofDefinitionOpen, "Open likelihood of failure definition", "lof"),
        (InteractionIds.CofDefinitionOpen, "Open consequence of failure definition", "cof"),
        (InteractionIds.LofScoringOpen, "Open likelihood of failure scoring", "lof"),
        (InteractionIds.CofScoringOpen, "Open consequence of failure scoring", "cof"),
        (InteractionIds.LofResultOpen, "Open likelihood of failure results", "lof"),
        (InteractionIds.CofResultOpen, "Open consequence of failure results", "cof"),
        (InteractionIds.RiskDefinitionOpen, "Open risk definition", "risk"),
        (InteractionIds.RiskResultOpen, "Open risk results", "risk"),
        (InteractionIds.RehabResultOpen, "Open rehab results", "rehab"),
        (InteractionIds.RulDefinitionOpen, "Open remaining useful life definition", "rul"),
    ];

    /// <summary>
    /// Receives an action capability id; null means every action reports Available.
    /// </summary>
    private readonly Func<string, CapabilityAvailability>? _actionAvailability;
    /// <summary>
    /// Receives an interaction capability id and is consulted only for InteractionSpecs entries.
    /// </summary>
    private readonly Func<string, CapabilityAvailability>? _interactionAvailability;

    /// <summary>
    /// Without resolvers every capability reports Available.
    /// </summary>
    public AssetAnalysisMcpCapabilityProvider()
    {
    }

    /// <summary>
    /// Both resolvers are required together; no constructor sets only one of them.
    /// </summary>
    public AssetAnalysisMcpCapabilityProvider(
        Func<string, CapabilityAvailability> actionAvailability,
        Func<string, CapabilityAvailability> interactionAvailability)
    {
        // Null is rejected, so null resolvers only ever come from the parameterless constructor.
        _actionAvailability = actionAvailability ?? throw new ArgumentNullException(nameof(actionAvailability));
        _interactionAvailability = interactionAvailability ?? throw new ArgumentNullException(nameof(interactionAvailability));
    }

    /// <summary>
    /// Runs the resolvers once per capability id on every call, so results track host state at
    /// query time.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilities() => Create(includeAvailability: true);

    /// <summary>
    /// Passing false keeps every resolver from running, so Capability fills in Available for each
    /// entry.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions() => Create(includeAvailability: false);

    /// <summary>
    /// Returns all actions first, then all interactions, in their spec order.
    /// </summary>
    private List<CapabilityInfo> Create(bool includeAvailability)
    {
        // The capacity equals the final count, 33 actions plus 16 interactions, so the list never
        // grows past its initial allocation.
        var capabilities = new List<CapabilityInfo>(ActionSpecs.Count + InteractionSpecs.Count);
        // Every action gets lane Action and risk MutatingAction. Its single example is the spec's
        // example object serialized to JSON, labelled with its DisplayName.
        foreach (var spec in ActionSpecs)
        {
            // When includeAvailability is false or no resolver was given, null is passed on, and
            // Capability substitutes Available.
            capabilities.Add(Capability(
                spec.CapabilityId, spec.DisplayName, spec.Description, spec.Domain, spec.ObjectType,
                CapabilityLane.Action, CapabilityRisk.MutatingAction,
                includeAvailability ? _actionAvailability?.Invoke(spec.CapabilityId) : null,
                new CapabilityExample { Label = spec.DisplayName, ArgumentsJson = JsonSerializer.Serialize(spec.Example) }));
        }

        // Interactions are appended only after every action has been added.
        foreach (var (id, title, objectType) in InteractionSpecs)
        {
            // The domain uses the same inspection-to-sewer rule as Spec. The title is both the
            // display name and, with " in the host." appended, the description: "Open risk
            // results" becomes "Open risk results in the host."
            capabilities.Add(Capability(
                id, title, title + " in the host.", objectType == "inspection" ? "sewer" : "asset", objectType,
                CapabilityLane.HostInteraction, CapabilityRisk.HostView,
                includeAvailability ? _interactionAvailability?.Invoke(id) : null,
                null));
        }

        // The concrete List is exposed only as IReadOnlyList by the public methods.
        return capabilities;
    }

    /// <summary>
    /// Adds the fields shared by every asset capability: schema version, the three licenses and the
    /// arcgis host mode.
    /// </summary>
    private static CapabilityInfo Capability(
        string id,
        string title,
        string description,
        string domain,
        string objectType,
        CapabilityLane lane,
        CapabilityRisk risk,
        CapabilityAvailability? availability,
        CapabilityExample? example)
    {
        // RequiresApproval follows the lane: true for actions, false for host interactions.
        var capability = new CapabilityInfo
        {
            SchemaVersion = SchemaVersion,
            CapabilityId = id,
            DisplayName = title,
            Description = description,
            Lane = lane,
            ObjectType = objectType,
            Licenses = { "Asset", "Asset Pro", "Sewer" },
            HostMode = { "arcgis" },
            Risk = risk,
            RequiresApproval = lane == CapabilityLane.Action,
            Availability = availability ?? CapabilityAvailability.Available(),
            ArgumentSchema = GetSchema(id)
        };
        // Domain always starts with asset.
        capability.Domain.Add("asset");
        // The second domain is added only when it differs, so an inspection entry lists asset then
        // sewer, while a lof entry lists just asset.
        if (domain != "asset")
            capability.Domain.Add(domain);
        // Only actions pass an example; interactions pass null and end up with an empty Examples
        // list.
        if (example is not null)
            capability.Examples.Add(example);
        return capability;
    }

    /// <summary>
    /// Each class returns null for ids it does not know, so the chain stops at the first class that
    /// answers. If no class knows the id, ArgumentSchema stays null. If two classes knew the same
    /// id, the earlier one in this chain would win.
    /// </summary>
    private static JsonElement? GetSchema(string capabilityId) =>
        AssetInspectionImportArguments.GetSchema(capabilityId)
        ?? AssetInspectionManagementArguments.GetSchema(capabilityId)
        ?? AssetInspectionOptionsArguments.GetSchema(capabilityId)
        ?? AssetLofActionArguments.GetSchema(capabilityId)
        ?? AssetLofInteractionArguments.GetSchema(capabilityId)
        ?? AssetRehabActionArguments.GetSchema(capabilityId)
        ?? AssetRiskActionArguments.GetSchema(capabilityId)
        ?? AssetRiskInteractionArguments.GetSchema(capabilityId)
        ?? AssetRulArguments.GetSchema(capabilityId);

    /// <summary>
    /// Maps objectType to domain: inspection gives sewer, anything else gives asset. For example,
    /// objectType risk yields domain asset.
    /// </summary>
    private static AssetAnalysisCapabilitySpec Spec(string id, string title, string description, string objectType, object example) =>
        new(id, title, description, objectType is "inspection" ? "sewer" : "asset", objectType, example);
}
