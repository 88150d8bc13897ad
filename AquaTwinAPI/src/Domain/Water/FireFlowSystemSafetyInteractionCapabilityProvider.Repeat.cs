/*
 * Publishes one host-interaction capability record for opening, or creating, the Fire Flow System
 * Safety dialog in the ArcGIS host. Availability comes from an optional resolver read on every
 * GetCapabilities call.
 */
using System;
using System.Collections.Generic;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.Water;

public sealed class FireFlowSystemSafetyInteractionCapabilityProvider : ICapabilityProvider
{
    public const string CapabilityId = "fireFlow.systemSafety.open";

    /// <summary>
    /// When this is unset, or when it returns null, the record is listed with
    /// CapabilityAvailability.Available().
    /// </summary>
    private readonly Func<CapabilityAvailability>? _availabilityResolver;

    public FireFlowSystemSafetyInteractionCapabilityProvider()
    {
    }

    /// <summary>
    /// Throws ArgumentNullException for null rather than falling back to the default availability.
    /// </summary>
    public FireFlowSystemSafetyInteractionCapabilityProvider(Func<CapabilityAvailability> availabilityResolver)
    {
        _availabilityResolver = availabilityResolver ?? throw new ArgumentNullException(nameof(availabilityResolver));
    }

    public IReadOnlyList<CapabilityInfo> GetCapabilities()
    {
        return new[]
        {
            new CapabilityInfo
            {
                // The description promises that run returns at once with poll guidance and reports
                // progress through get_interaction_state. This text has to change if that run
                // behavior changes.
                SchemaVersion = "2026-06-12",
                CapabilityId = CapabilityId,
                DisplayName = "Open Fire Flow System Safety dialog",
                Description = "Open or create the visible System Safety/Fire Flow dialog through the running ArcGIS host. Element invokes call the same handlers as the dialog buttons and menus; run returns immediately with poll guidance and progress is available through get_interaction_state.",
                Lane = CapabilityLane.HostInteraction,
                Domain = { "model", "water", "fireFlow", "ui" },
                ObjectType = "fireFlowSystemSafetyDialog",
                Licenses = { "Water" },
                HostMode = { "arcgis" },
                InteractionKind = "semanticUi",
                Risk = CapabilityRisk.HostView,
                RequiresApproval = true,
                Availability = _availabilityResolver?.Invoke() ?? CapabilityAvailability.Available(),
                Examples =
                {
                    new CapabilityExample
                    {
                        // The only example sets createIfMissing to true alongside a fireFlowId,
                        // matching the open-or-create wording of the description.
                        Label = "Open or create Fire Flow System Safety",
                        ArgumentsJson = "{\"fireFlowId\":\"DemoFireFlow\",\"createIfMissing\":true}"
                    }
                }
            }
        };
    }
}
