/*
 * Publishes one capability descriptor for the water Profile Graph dialog session, following the
 * same pattern as the Multiple Graph provider. GetCapabilities consults the optional availability
 * resolver, GetCapabilityDefinitions always reports Available, and both build a new one-item
 * array.
 */
namespace AquaTwinAPI.Domain.Water;

using System.Collections.Generic;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Capabilities;

/// <summary>Canonical water Profile Graph capability definition owned by Domain.Water.</summary>
public sealed class WaterProfileGraphInteractionCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider
{
    public const string CapabilityId = "asset.water.profileGraph.dialog.session";

    /// <summary>
    /// Null unless the resolver constructor was used, which rejects null.
    /// </summary>
    private readonly System.Func<CapabilityAvailability>? _availabilityResolver;

    public WaterProfileGraphInteractionCapabilityProvider()
    {
    }

    public WaterProfileGraphInteractionCapabilityProvider(System.Func<CapabilityAvailability> availabilityResolver)
    {
        _availabilityResolver = availabilityResolver ?? throw new System.ArgumentNullException(nameof(availabilityResolver));
    }

    public IReadOnlyList<CapabilityInfo> GetCapabilities()
    {
        // With no resolver the result is Available, so the capability is listed as usable by
        // default.
        return CreateCapabilities(_availabilityResolver?.Invoke() ?? CapabilityAvailability.Available());
    }

    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions()
    {
        // A fixed Available keeps the definition independent of current host state.
        return CreateCapabilities(CapabilityAvailability.Available());
    }

    /// <summary>
    /// Builds a new array on each call. The argument schema is
    /// WaterProfileGraphInteractionArguments.OpenSchema, and the examples cover map selection and
    /// explicit start and end junctions.
    /// </summary>
    private static IReadOnlyList<CapabilityInfo> CreateCapabilities(CapabilityAvailability availability)
    {
        return new[]
        {
        new CapabilityInfo
        {
        SchemaVersion = "2026-10-13",
        CapabilityId = CapabilityId,
        DisplayName = "Water Profile Graph dialog session",
        Description = "Attach to a current visible water Profile Graph or create it from explicit junction IDs/endpoints or current map selection. Read the session for current asset checks, parameters and Find Path/export commands. The GIS adapter reuses frmAssetGraphProfile and its native parameter fallback, path search and export behavior.",
        Lane = CapabilityLane.HostInteraction,
        Domain = { "asset", "water", "graph", "ui" },
        ObjectType = "waterAssetProfileGraphDialog",
        Licenses = { "Water" },
        HostMode = { "arcgis" },
        InteractionKind = "semanticUi",
        Risk = CapabilityRisk.HostView,
        Availability = availability,
        ArgumentSchema = WaterProfileGraphInteractionArguments.OpenSchema,
        Examples =
        {
        new CapabilityExample { Label = "Open water Profile Graph from map selection", ArgumentsJson = "{\"parameter\":\"Head\"}" },
        new CapabilityExample { Label = "Open water Profile Graph and find path", ArgumentsJson = "{\"startJunctionId\":\"J-100\",\"endJunctionId\":\"J-300\",\"parameter\":\"Head\"}" },
        },
    },
        };
    }
}
