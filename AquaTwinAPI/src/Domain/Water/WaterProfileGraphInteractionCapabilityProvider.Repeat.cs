/*
 * Publishes one host-interaction capability record for the water Profile Graph dialog. Like the
 * other graph providers, it builds the record afresh on each GetCapabilities call and leaves
 * RequiresApproval unset.
 */
using System;
using System.Collections.Generic;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.Water;

public sealed class WaterProfileGraphInteractionCapabilityProvider : ICapabilityProvider
{
    public const string CapabilityId = "asset.water.profileGraph.dialog.session";
    /// <summary>
    /// Optional availability source; if it is absent or returns null, the record reports
    /// Available().
    /// </summary>
    private readonly Func<CapabilityAvailability>? _availabilityResolver;

    public WaterProfileGraphInteractionCapabilityProvider()
    {
    }

    /// <summary>
    /// Rejects null with ArgumentNullException.
    /// </summary>
    public WaterProfileGraphInteractionCapabilityProvider(Func<CapabilityAvailability> availabilityResolver)
    {
        _availabilityResolver = availabilityResolver ?? throw new ArgumentNullException(nameof(availabilityResolver));
    }

    public IReadOnlyList<CapabilityInfo> GetCapabilities()
    {
        return new[]
        {
            new CapabilityInfo
            {
                // The description ties this record to frmAssetGraphProfile and its Find Path
                // behavior, which the second example exercises with start and end junction ids.
                SchemaVersion = "2026-06-12",
                CapabilityId = CapabilityId,
                DisplayName = "Water Profile Graph dialog session",
                Description = "Open and drive the visible water Profile Graph dialog. The ArcGIS host adapter reuses frmAssetGraphProfile and its existing Find Path behavior.",
                Lane = CapabilityLane.HostInteraction,
                Domain = { "asset", "water", "graph", "ui" },
                ObjectType = "waterAssetProfileGraphDialog",
                Licenses = { "Water" },
                HostMode = { "arcgis" },
                InteractionKind = "semanticUi",
                Risk = CapabilityRisk.HostView,
                Availability = _availabilityResolver?.Invoke() ?? CapabilityAvailability.Available(),
                Examples =
                {
                    new CapabilityExample
                    {
                        // Without startJunctionId and endJunctionId, the label says the profile
                        // comes from the map selection. Giving both asks for a path between them,
                        // with Head as the graphed parameter in each case.
                        Label = "Open water Profile Graph from map selection",
                        ArgumentsJson = "{\"parameter\":\"Head\"}"
                    },
                    new CapabilityExample
                    {
                        Label = "Open water Profile Graph and find path",
                        ArgumentsJson = "{\"startJunctionId\":\"J-100\",\"endJunctionId\":\"J-300\",\"parameter\":\"Head\"}"
                    }
                }
            }
        };
    }
}
