/*
 * Publishes three approval-gated sewer CCTV inspection actions (score and rehab, validate, draw
 * defects) as capability descriptors that differ only in text, tags, object type and example
 * arguments. GetCapabilities reports each action's availability live through a fallback chain: the
 * draw-defects resolver falls back to validate, validate falls back to default, and default falls
 * back to Available. GetCapabilityDefinitions returns the same descriptors but always marks them
 * Available. The constructors chain from longest to shortest, so each supplied resolver is
 * null-checked once. With the parameterless constructor every action is Available.
 */
using System.Collections.Generic;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.SecondaryData;

/// <summary>
/// Exposes migrated Sewer Inspection workflows through the AquaTwin action surface.
/// </summary>
public sealed class SewerInspectionActionCapabilityProvider :
    ICapabilityProvider,
    ICapabilityDefinitionProvider
{
    /// <summary>
    /// Default resolver for score and rehab, and the base of the fallback chain for the other two
    /// actions; it stays null only with the parameterless constructor.
    /// </summary>
    private readonly System.Func<CapabilityAvailability>? _availabilityResolver;
    /// <summary>
    /// Set only by the two- and three-argument constructors; while null, validate availability
    /// comes from the default chain.
    /// </summary>
    private readonly System.Func<CapabilityAvailability>? _validateAvailabilityResolver;
    /// <summary>
    /// Set only by the three-argument constructor; while null, draw-defects availability comes from
    /// the validate chain.
    /// </summary>
    private readonly System.Func<CapabilityAvailability>? _drawDefectsAvailabilityResolver;

    /// <summary>
    /// Initializes a provider with a default executable availability.
    /// </summary>
    public SewerInspectionActionCapabilityProvider()
    {
    }

    /// <summary>
    /// Initializes a provider with app-owned readiness inspection.
    /// </summary>
    /// <param name="availabilityResolver">Resolver that returns current action availability.</param>
    public SewerInspectionActionCapabilityProvider(System.Func<CapabilityAvailability> availabilityResolver)
    {
        // A null resolver is rejected because a null field means "always Available"; the longer
        // constructors chain here, so their first argument gets the same check.
        _availabilityResolver = availabilityResolver ?? throw new System.ArgumentNullException(nameof(availabilityResolver));
    }

    /// <summary>
    /// Initializes a provider with app-owned readiness inspection for every action surfaced by the provider.
    /// </summary>
    /// <param name="availabilityResolver">Resolver that returns current availability for score/rehab action.</param>
    /// <param name="validateAvailabilityResolver">Resolver that returns current availability for validation action.</param>
    public SewerInspectionActionCapabilityProvider(
        System.Func<CapabilityAvailability> availabilityResolver,
        System.Func<CapabilityAvailability> validateAvailabilityResolver)
        : this(availabilityResolver)
    {
        // Runs after the chained one-argument constructor has already assigned and checked the
        // default resolver.
        _validateAvailabilityResolver = validateAvailabilityResolver ?? throw new System.ArgumentNullException(nameof(validateAvailabilityResolver));
    }

    /// <summary>
    /// Initializes a provider with app-owned readiness inspection for every action surfaced by the provider.
    /// </summary>
    /// <param name="availabilityResolver">Resolver that returns current availability for score/rehab action.</param>
    /// <param name="validateAvailabilityResolver">Resolver that returns current availability for validation action.</param>
    /// <param name="drawDefectsAvailabilityResolver">Resolver that returns current availability for defect drawing action.</param>
    public SewerInspectionActionCapabilityProvider(
        System.Func<CapabilityAvailability> availabilityResolver,
        System.Func<CapabilityAvailability> validateAvailabilityResolver,
        System.Func<CapabilityAvailability> drawDefectsAvailabilityResolver)
        : this(availabilityResolver, validateAvailabilityResolver)
    {
        // Runs after both chained constructors, so all three resolvers are non-null once this
        // completes.
        _drawDefectsAvailabilityResolver = drawDefectsAvailabilityResolver ?? throw new System.ArgumentNullException(nameof(drawDefectsAvailabilityResolver));
    }

    /// <inheritdoc />
    public IReadOnlyList<CapabilityInfo> GetCapabilities()
    {
        // Resolvers are invoked on every call, so the result reflects host readiness at that
        // moment. For example, with only the default resolver set, that resolver is invoked three
        // times here, once per capability. With two resolvers set, the default runs once and the
        // validate resolver runs twice.
        return new[]
        {
            CreateScoreAndRehabCapability(ResolveDefaultAvailability()),
            CreateValidateCapability(ResolveValidateAvailability()),
            CreateDrawDefectsCapability(ResolveDrawDefectsAvailability())
        };
    }

    /// <inheritdoc />
    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions()
    {
        // No resolver is called, so descriptors can be listed without consulting host readiness.
        return new[]
        {
            CreateScoreAndRehabCapability(CapabilityAvailability.Available()),
            CreateValidateCapability(CapabilityAvailability.Available()),
            CreateDrawDefectsCapability(CapabilityAvailability.Available())
        };
    }

    /// <summary>
    /// Builds a new descriptor on each call; the availability argument is the only input that
    /// changes between the two public listing methods.
    /// </summary>
    private static CapabilityInfo CreateScoreAndRehabCapability(CapabilityAvailability availability)
    {
        // The capability id and its argument schema both come from the handler's constant, so the
        // advertised schema stays paired with the handler whose CanHandle matches that id.
        return new CapabilityInfo
        {
            SchemaVersion = "2026-10-13",
            ArgumentSchema = SewerInspectionActionArguments.GetSchema(SewerInspectionScoreAndRehabActionHandler.CapabilityId),
            CapabilityId = SewerInspectionScoreAndRehabActionHandler.CapabilityId,
            DisplayName = "Score and Rehab inspection",
            Description = "Preview and run the Sewer CCTV Inspection Score and Rehab workflow through the extracted CyneTra.AssetModule inspection scoring service. The action links pipe IDs for pipe inspections, saves inspection DB records, and writes DraftRehab JSON.",
            Lane = CapabilityLane.Action,
            Domain = { "asset", "sewer", "inspection", "rehab" },
            ObjectType = "sewerInspectionScoreAndRehab",
            Licenses = { "Asset" },
            HostMode = { "arcgis" },
            Risk = CapabilityRisk.MutatingAction,
            RequiresApproval = true,
            Availability = availability,
            Examples =
            {
                new CapabilityExample
                {
                    // The example arguments are a raw JSON literal passed to callers as-is, so any
                    // change to the argument schema has to be mirrored here by hand.
                    Label = "Preview inspection Score and Rehab",
                    ArgumentsJson = """{"assetDomain":"sewer","assetType":"Sewer Gravity Mains","inspectionName":"Base"}"""
                }
            }
        };
    }

    /// <summary>
    /// Same descriptor shape as score and rehab; it differs in the handler constant, text, domain
    /// tags and object type.
    /// </summary>
    private static CapabilityInfo CreateValidateCapability(CapabilityAvailability availability)
    {
        return new CapabilityInfo
        {
            SchemaVersion = "2026-10-13",
            ArgumentSchema = SewerInspectionActionArguments.GetSchema(SewerInspectionValidateActionHandler.CapabilityId),
            CapabilityId = SewerInspectionValidateActionHandler.CapabilityId,
            DisplayName = "Validate CCTV inspection",
            Description = "Preview and run the Sewer CCTV Inspection Validate workflow without opening the dialog. The action uses the same pipe inspection validation service as the CCTV Inspection toolbar Validate button, links pipe IDs, publishes inspection warnings to the Verification tab, and saves inspection DB records.",
            Lane = CapabilityLane.Action,
            Domain = { "asset", "sewer", "inspection", "validate" },
            ObjectType = "sewerInspectionValidate",
            Licenses = { "Asset" },
            HostMode = { "arcgis" },
            Risk = CapabilityRisk.MutatingAction,
            RequiresApproval = true,
            Availability = availability,
            Examples =
            {
                new CapabilityExample
                {
                    // This example carries the same three argument keys as the score-and-rehab
                    // example, with a different inspection name.
                    Label = "Preview CCTV inspection validation",
                    ArgumentsJson = """{"assetDomain":"sewer","assetType":"Sewer Gravity Mains","inspectionName":"demoImport"}"""
                }
            }
        };
    }

    /// <summary>
    /// Adds "defect" and "map" domain tags, which the other two descriptors do not carry.
    /// </summary>
    private static CapabilityInfo CreateDrawDefectsCapability(CapabilityAvailability availability)
    {
        return new CapabilityInfo
        {
            SchemaVersion = "2026-10-13",
            ArgumentSchema = SewerInspectionActionArguments.GetSchema(SewerInspectionDrawDefectsActionHandler.CapabilityId),
            CapabilityId = SewerInspectionDrawDefectsActionHandler.CapabilityId,
            DisplayName = "Draw CCTV defects",
            Description = "Preview and run the Sewer CCTV Inspection Draw Defects workflow without opening the dialog. The action uses the same pipe defect drawing service as the CCTV Inspection toolbar Draw Defects button and creates or updates Pipe Inspections map layers and defect feature classes. Optional scope controls whether the current map selection is honored.",
            Lane = CapabilityLane.Action,
            Domain = { "asset", "sewer", "inspection", "defect", "map" },
            ObjectType = "sewerInspectionDrawDefects",
            Licenses = { "Asset" },
            HostMode = { "arcgis" },
            Risk = CapabilityRisk.MutatingAction,
            RequiresApproval = true,
            Availability = availability,
            Examples =
            {
                new CapabilityExample
                {
                    // The "scope" value matches
                    // SewerInspectionDrawDefectsActionPreview.AllPipesScope, which is also that
                    // preview's default scope.
                    Label = "Preview CCTV inspection defect drawing",
                    ArgumentsJson = """{"assetDomain":"sewer","assetType":"Sewer Gravity Mains","inspectionName":"demoImport","scope":"allPipes"}"""
                }
            }
        };
    }

    /// <summary>
    /// End of the fallback chain for all three actions.
    /// </summary>
    private CapabilityAvailability ResolveDefaultAvailability()
    {
        // A missing resolver, or a null result from one, yields Available.
        return _availabilityResolver?.Invoke() ?? CapabilityAvailability.Available();
    }

    private CapabilityAvailability ResolveValidateAvailability()
    {
        // With no validate resolver, validate availability equals the default availability.
        return _validateAvailabilityResolver?.Invoke() ?? ResolveDefaultAvailability();
    }

    private CapabilityAvailability ResolveDrawDefectsAvailability()
    {
        // Two-step fallback: with only the default resolver set, draw defects reports the default
        // resolver's result via ResolveValidateAvailability.
        return _drawDefectsAvailabilityResolver?.Invoke() ?? ResolveValidateAvailability();
    }
}
