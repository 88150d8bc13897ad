/*
 * Publishes discovery descriptors for three sewer CCTV inspection actions: Score and Rehab,
 * Validate and Draw Defects. Each descriptor takes its CapabilityId from the matching handler's
 * constant, so the ids advertised here are the ones those handlers' CanHandle accepts.
 * Availability comes from a fallback chain of optional resolvers. Draw Defects falls back to
 * Validate, Validate falls back to the default, and the default falls back to
 * CapabilityAvailability.Available(). The constructor used decides which links exist, and the
 * resolvers run when descriptors are built, not at construction.
 */
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.SecondaryData;

public sealed class SewerInspectionActionCapabilityProvider : ICapabilityProvider
{
    /// <summary>
    /// Optional resolvers, set only by the constructors; a null field makes that capability defer
    /// to the next link of the chain in the Resolve methods below.
    /// </summary>
    private readonly Func<CapabilityAvailability>? _availabilityResolver;
    private readonly Func<CapabilityAvailability>? _validateAvailabilityResolver;
    private readonly Func<CapabilityAvailability>? _drawDefectsAvailabilityResolver;

    /// <summary>
    /// With no resolvers, all three capabilities report Available().
    /// </summary>
    public SewerInspectionActionCapabilityProvider()
    {
    }

    /// <summary>
    /// Sets only the default resolver; because Validate and Draw Defects fall back to it, this one
    /// delegate decides availability for all three. A null delegate throws instead of quietly
    /// meaning Available.
    /// </summary>
    public SewerInspectionActionCapabilityProvider(Func<CapabilityAvailability> availabilityResolver)
    {
        _availabilityResolver = availabilityResolver ?? throw new ArgumentNullException(nameof(availabilityResolver));
    }

    /// <summary>
    /// Chains to the one-delegate constructor, so the default is set and null-checked first; Draw
    /// Defects, still unset, inherits the Validate resolver.
    /// </summary>
    public SewerInspectionActionCapabilityProvider(
        Func<CapabilityAvailability> availabilityResolver,
        Func<CapabilityAvailability> validateAvailabilityResolver)
        : this(availabilityResolver)
    {
        _validateAvailabilityResolver = validateAvailabilityResolver ?? throw new ArgumentNullException(nameof(validateAvailabilityResolver));
    }

    /// <summary>
    /// Gives each capability its own resolver, so none of them falls back.
    /// </summary>
    public SewerInspectionActionCapabilityProvider(
        Func<CapabilityAvailability> availabilityResolver,
        Func<CapabilityAvailability> validateAvailabilityResolver,
        Func<CapabilityAvailability> drawDefectsAvailabilityResolver)
        : this(availabilityResolver, validateAvailabilityResolver)
    {
        _drawDefectsAvailabilityResolver = drawDefectsAvailabilityResolver ?? throw new ArgumentNullException(nameof(drawDefectsAvailabilityResolver));
    }

    /// <summary>
    /// Returns a new array in fixed order: Score and Rehab, Validate, Draw Defects. Each call
    /// invokes the resolvers again, so availability reflects their state at call time.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilities()
    {
        return new CapabilityInfo[]
        {
            CreateScoreAndRehabCapability(),
            CreateValidateCapability(),
            CreateDrawDefectsCapability()
        };
    }

    /// <summary>
    /// All three descriptors are MutatingAction, limited to the arcgis host mode and the Asset
    /// license; ArgumentsJson is an escaped string literal, so edits must keep it valid JSON.
    /// </summary>
    private CapabilityInfo CreateScoreAndRehabCapability()
    {
        var availability = ResolveDefaultAvailability();

        return new CapabilityInfo
        {
            SchemaVersion = "2026-05-18",
            CapabilityId = SewerInspectionScoreAndRehabActionHandler.CapabilityId,
            DisplayName = "Score and Rehab inspection",
            Description = "Preview and run the Sewer CCTV Inspection Score and Rehab workflow through the extracted CyneTra.AssetModule inspection scoring service. The action links pipe IDs for pipe inspections, saves inspection DB records, and writes DraftRehab JSON.",
            Lane = CapabilityLane.Action,
            Domain = { "asset", "sewer", "inspection", "rehab" },
            ObjectType = "sewerInspectionScoreAndRehab",
            Licenses = { "Asset" },
            HostMode = { "arcgis" },
            Risk = CapabilityRisk.MutatingAction,
            Availability = availability,
            Examples =
            {
                new CapabilityExample
                {
                    Label = "Preview inspection Score and Rehab",
                    ArgumentsJson = "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\",\"inspectionName\":\"Base\"}"
                }
            }
        };
    }

    /// <summary>
    /// Uses the Validate resolver, which defers to the default resolver when unset.
    /// </summary>
    private CapabilityInfo CreateValidateCapability()
    {
        var availability = ResolveValidateAvailability();

        return new CapabilityInfo
        {
            SchemaVersion = "2026-05-18",
            CapabilityId = SewerInspectionValidateActionHandler.CapabilityId,
            DisplayName = "Validate CCTV inspection",
            Description = "Preview and run the Sewer CCTV Inspection Validate workflow without opening the dialog. The action uses the same pipe inspection validation service as the CCTV Inspection toolbar Validate button, links pipe IDs, publishes inspection warnings to the Verification tab, and saves inspection DB records.",
            Lane = CapabilityLane.Action,
            Domain = { "asset", "sewer", "inspection", "validate" },
            ObjectType = "sewerInspectionValidate",
            Licenses = { "Asset" },
            HostMode = { "arcgis" },
            Risk = CapabilityRisk.MutatingAction,
            Availability = availability,
            Examples =
            {
                new CapabilityExample
                {
                    Label = "Preview CCTV inspection validation",
                    ArgumentsJson = "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\",\"inspectionName\":\"demoImport\"}"
                }
            }
        };
    }

    /// <summary>
    /// Only this descriptor's example carries a scope argument, matching the Scope field in its
    /// preview payload.
    /// </summary>
    private CapabilityInfo CreateDrawDefectsCapability()
    {
        var availability = ResolveDrawDefectsAvailability();

        return new CapabilityInfo
        {
            SchemaVersion = "2026-06-19",
            CapabilityId = SewerInspectionDrawDefectsActionHandler.CapabilityId,
            DisplayName = "Draw CCTV defects",
            Description = "Preview and run the Sewer CCTV Inspection Draw Defects workflow without opening the dialog. The action uses the same pipe defect drawing service as the CCTV Inspection toolbar Draw Defects button and creates or updates Pipe Inspections map layers and defect feature classes. Optional scope controls whether the current map selection is honored.",
            Lane = CapabilityLane.Action,
            Domain = { "asset", "sewer", "inspection", "defect", "map" },
            ObjectType = "sewerInspectionDrawDefects",
            Licenses = { "Asset" },
            HostMode = { "arcgis" },
            Risk = CapabilityRisk.MutatingAction,
            Availability = availability,
            Examples =
            {
                new CapabilityExample
                {
                    Label = "Preview CCTV inspection defect drawing",
                    ArgumentsJson = "{\"assetDomain\":\"sewer\",\"assetType\":\"Sewer Gravity Mains\",\"inspectionName\":\"demoImport\",\"scope\":\"allPipes\"}"
                }
            }
        };
    }

    /// <summary>
    /// Last link of the chain: with no default resolver the capability is reported available, and a
    /// null result from the resolver also falls through to Available().
    /// </summary>
    private CapabilityAvailability ResolveDefaultAvailability()
    {
        return _availabilityResolver?.Invoke() ?? CapabilityAvailability.Available();
    }

    private CapabilityAvailability ResolveValidateAvailability()
    {
        return _validateAvailabilityResolver?.Invoke() ?? ResolveDefaultAvailability();
    }

    /// <summary>
    /// Example: built with the two-delegate constructor, this invokes the validate delegate; built
    /// with the parameterless one, it walks all three links and returns Available().
    /// </summary>
    private CapabilityAvailability ResolveDrawDefectsAvailability()
    {
        return _drawDefectsAvailabilityResolver?.Invoke() ?? ResolveValidateAvailability();
    }
}
