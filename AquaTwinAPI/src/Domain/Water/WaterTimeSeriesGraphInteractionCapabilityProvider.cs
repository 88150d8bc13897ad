/*
 * Publishes one host-interaction capability record for the water Time Series graph dialog launched
 * from Asset Properties. The record is rebuilt on each GetCapabilities call, so an injected
 * availability resolver is consulted every time.
 */
using System;
using System.Collections.Generic;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.Water;

public sealed class WaterTimeSeriesGraphInteractionCapabilityProvider : ICapabilityProvider
{
    public const string CapabilityId = "asset.water.timeSeriesGraph.dialog.session";
    /// <summary>
    /// Null after the parameterless constructor; in that case, or when the resolver returns null,
    /// availability is Available().
    /// </summary>
    private readonly Func<CapabilityAvailability>? _availabilityResolver;

    public WaterTimeSeriesGraphInteractionCapabilityProvider()
    {
    }

    /// <summary>
    /// Passing null throws ArgumentNullException.
    /// </summary>
    public WaterTimeSeriesGraphInteractionCapabilityProvider(Func<CapabilityAvailability> availabilityResolver)
    {
        _availabilityResolver = availabilityResolver ?? throw new ArgumentNullException(nameof(availabilityResolver));
    }

    public IReadOnlyList<CapabilityInfo> GetCapabilities()
    {
        return new[]
        {
            new CapabilityInfo
            {
                // No RequiresApproval is set, so the default of CapabilityInfo applies, as for the
                // other graph providers.
                SchemaVersion = "2026-06-11",
                CapabilityId = CapabilityId,
                DisplayName = "Water Time Series Graph dialog",
                Description = "Open and drive the visible water Time Series graph dialog launched from Asset Properties. The adapter reuses frmAssetGraph and its existing graph-refresh behavior.",
                Lane = CapabilityLane.HostInteraction,
                Domain = { "asset", "water", "graph", "ui" },
                ObjectType = "waterAssetTimeSeriesGraphDialog",
                Licenses = { "Water" },
                HostMode = { "arcgis" },
                InteractionKind = "semanticUi",
                Risk = CapabilityRisk.HostView,
                Availability = _availabilityResolver?.Invoke() ?? CapabilityAvailability.Available(),
                Examples =
                {
                    new CapabilityExample
                    {
                        // The single example shows the full argument shape: one primary asset with
                        // its parameter, and a scenarios list. It also has an otherNetworkElements
                        // object carrying its own assetType, assetIds and parameter.
                        Label = "Open water Time Series graph dialog",
                        ArgumentsJson = "{\"assetType\":\"Junction\",\"assetId\":\"J-100\",\"parameter\":\"Pressure\",\"scenarios\":[\"Fire Flow WDD\"],\"otherNetworkElements\":{\"assetType\":\"Junction\",\"assetIds\":[\"J-200\",\"J-300\"],\"parameter\":\"Pressure\"}}"
                    }
                }
            }
        };
    }
}
