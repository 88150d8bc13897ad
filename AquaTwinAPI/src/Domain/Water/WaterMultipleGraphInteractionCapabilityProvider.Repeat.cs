/*
 * Publishes one host-interaction capability record for the water Multiple Graph dialog, with
 * availability from an optional resolver invoked on each GetCapabilities call and defaulting to
 * available. Unlike the fire flow providers, it does not set RequiresApproval, so the record keeps
 * whatever default CapabilityInfo gives that property.
 */
using System;
using System.Collections.Generic;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.Water;

public sealed class WaterMultipleGraphInteractionCapabilityProvider : ICapabilityProvider
{
    public const string CapabilityId = "asset.water.multipleGraph.dialog.session";
    /// <summary>
    /// Stays null after the parameterless constructor; a null result from the resolver also falls
    /// back to Available().
    /// </summary>
    private readonly Func<CapabilityAvailability>? _availabilityResolver;

    public WaterMultipleGraphInteractionCapabilityProvider()
    {
    }

    /// <summary>
    /// Null is rejected with ArgumentNullException.
    /// </summary>
    public WaterMultipleGraphInteractionCapabilityProvider(Func<CapabilityAvailability> availabilityResolver)
    {
        _availabilityResolver = availabilityResolver ?? throw new ArgumentNullException(nameof(availabilityResolver));
    }

    public IReadOnlyList<CapabilityInfo> GetCapabilities()
    {
        return new[]
        {
            new CapabilityInfo
            {
                SchemaVersion = "2026-06-12",
                CapabilityId = CapabilityId,
                DisplayName = "Water Multiple Graph dialog session",
                Description = "Open and drive the visible water Multiple Graph dialog. The ArcGIS host adapter reuses frmAssetGraphMultiple and its existing graph refresh behavior.",
                Lane = CapabilityLane.HostInteraction,
                Domain = { "asset", "water", "graph", "ui" },
                ObjectType = "waterAssetMultipleGraphDialog",
                Licenses = { "Water" },
                HostMode = { "arcgis" },
                InteractionKind = "semanticUi",
                Risk = CapabilityRisk.HostView,
                Availability = _availabilityResolver?.Invoke() ?? CapabilityAvailability.Available(),
                Examples =
                {
                    new CapabilityExample
                    {
                        // The first example gives no assetIds and is labelled for selected pipes,
                        // while the second lists junction ids explicitly. absoluteValue appears
                        // only in the first.
                        Label = "Open water Multiple Graph for selected pipes",
                        ArgumentsJson = "{\"assetType\":\"Pipe\",\"parameter\":\"Flow\",\"absoluteValue\":false}"
                    },
                    new CapabilityExample
                    {
                        Label = "Open water Multiple Graph for explicit junctions",
                        ArgumentsJson = "{\"assetType\":\"Junction\",\"assetIds\":[\"J-100\",\"J-200\"],\"parameter\":\"Pressure\"}"
                    }
                }
            }
        };
    }
}
