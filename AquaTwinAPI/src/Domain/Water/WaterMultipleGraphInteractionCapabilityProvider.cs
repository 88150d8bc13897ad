/*
 * Publishes one capability descriptor for the water Multiple Graph dialog session. GetCapabilities
 * asks the optional availability resolver on every call and defaults to Available when none was
 * given. GetCapabilityDefinitions always reports Available, so the definition does not depend on
 * host state. Both build a new one-item array through CreateCapabilities.
 */
namespace AquaTwinAPI.Domain.Water;

using System.Collections.Generic;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Capabilities;

/// <summary>Canonical water Multiple Graph capability definition owned by Domain.Water.</summary>
public sealed class WaterMultipleGraphInteractionCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider
{
    public const string CapabilityId = "asset.water.multipleGraph.dialog.session";

    /// <summary>
    /// Null when the parameterless constructor is used.
    /// </summary>
    private readonly System.Func<CapabilityAvailability>? _availabilityResolver;

    public WaterMultipleGraphInteractionCapabilityProvider()
    {
    }

    public WaterMultipleGraphInteractionCapabilityProvider(System.Func<CapabilityAvailability> availabilityResolver)
    {
        // A null resolver is rejected; callers with no resolver use the parameterless constructor
        // instead.
        _availabilityResolver = availabilityResolver ?? throw new System.ArgumentNullException(nameof(availabilityResolver));
    }

    public IReadOnlyList<CapabilityInfo> GetCapabilities()
    {
        // The resolver runs on each call, so availability reflects conditions at that moment.
        return CreateCapabilities(_availabilityResolver?.Invoke() ?? CapabilityAvailability.Available());
    }

    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions()
    {
        return CreateCapabilities(CapabilityAvailability.Available());
    }

    /// <summary>
    /// Only the availability differs between calls. The argument schema comes from
    /// WaterMultipleGraphInteractionArguments.OpenSchema, and the examples cover both selected and
    /// explicit assets.
    /// </summary>
    private static IReadOnlyList<CapabilityInfo> CreateCapabilities(CapabilityAvailability availability)
    {
        return new[]
        {
        new CapabilityInfo
        {
        SchemaVersion = "2026-10-13",
        CapabilityId = CapabilityId,
        DisplayName = "Water Multiple Graph dialog session",
        Description = "Attach to a current visible water Multiple Graph or create it for explicit/current selected assets using a native water asset type. Read the session for parameters, checks, absolute-value setting and PNG export. The GIS adapter reuses frmAssetGraphMultiple, native fallback/loading, series-limit warnings and refresh behavior.",
        Lane = CapabilityLane.HostInteraction,
        Domain = { "asset", "water", "graph", "ui" },
        ObjectType = "waterAssetMultipleGraphDialog",
        Licenses = { "Water" },
        HostMode = { "arcgis" },
        InteractionKind = "semanticUi",
        Risk = CapabilityRisk.HostView,
        Availability = availability,
        ArgumentSchema = WaterMultipleGraphInteractionArguments.OpenSchema,
        Examples =
        {
        new CapabilityExample { Label = "Open water Multiple Graph for selected pipes", ArgumentsJson = "{\"assetType\":\"Pipe\",\"parameter\":\"Flow\",\"absoluteValue\":false}" },
        new CapabilityExample { Label = "Open water Multiple Graph for explicit junctions", ArgumentsJson = "{\"assetType\":\"Junction\",\"assetIds\":[\"J-100\",\"J-200\"],\"parameter\":\"Pressure\"}" },
        },
    },
        };
    }
}
