/*
 * Publishes one host-interaction capability record for the Fire Flow run options dialog reached
 * from System Safety. Availability comes from an optional resolver invoked on each GetCapabilities
 * call. Its id has neither the model. prefix nor the .dialog.session suffix used by several
 * sibling providers.
 */
using System;
using System.Collections.Generic;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.Water;

public sealed class FireFlowOptionsInteractionCapabilityProvider : ICapabilityProvider
{
    public const string CapabilityId = "fireFlow.options.open";

    /// <summary>
    /// Null unless set through the second constructor; a null result from the resolver also falls
    /// back to Available().
    /// </summary>
    private readonly Func<CapabilityAvailability>? _availabilityResolver;

    public FireFlowOptionsInteractionCapabilityProvider()
    {
    }

    public FireFlowOptionsInteractionCapabilityProvider(Func<CapabilityAvailability> availabilityResolver)
    {
        _availabilityResolver = availabilityResolver ?? throw new ArgumentNullException(nameof(availabilityResolver));
    }

    public IReadOnlyList<CapabilityInfo> GetCapabilities()
    {
        return new[]
        {
            new CapabilityInfo
            {
                // The description carries the rule for the category elements: four are writable
                // normalized ratios, and highRiskCategory is derived from poorCategory. It is the
                // text to update if that rule changes.
                SchemaVersion = "2026-06-15",
                CapabilityId = CapabilityId,
                DisplayName = "Open Fire Flow Options dialog",
                Description = "Attach to or open the visible Run Options - System Safety dialog through the native Fire Flow UI path. Semantic elements expose settings, System Safety categories, hydrant target options, and lateral-loss fields. The category elements use named thresholds: excellentCategory, goodCategory, fairCategory, and poorCategory are writable normalized ratios; highRiskCategory is derived because current AquaTwin rating logic treats anything below poorCategory as High Risk.",
                Lane = CapabilityLane.HostInteraction,
                Domain = { "model", "water", "fireFlow", "ui" },
                ObjectType = "fireFlowOptionsDialog",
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
                        // The second example opens the dialog through a parent System Safety
                        // interaction given as parentInteractionId, instead of by surfaceKind and
                        // semanticKey.
                        Label = "Attach to visible Fire Flow Options",
                        ArgumentsJson = "{\"surfaceKind\":\"fireFlowOptions\",\"semanticKey\":\"DemoFireFlow\"}"
                    },
                    new CapabilityExample
                    {
                        Label = "Open Options from parent System Safety dialog",
                        ArgumentsJson = "{\"parentInteractionId\":\"fireFlowSystemSafety:active\"}"
                    }
                }
            }
        };
    }
}
