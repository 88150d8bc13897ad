/*
 * Publishes one host-interaction capability record for the native Hydrant Curve Report opened from
 * the Fire Flow Capacity Curve dialog. The record is rebuilt on every GetCapabilities call, so an
 * injected availability resolver is consulted each time. Without a resolver, or when it returns
 * null, the report is listed as available.
 */
using System;
using System.Collections.Generic;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.Water;

public sealed class FireFlowHydrantCurveReportInteractionCapabilityProvider : ICapabilityProvider
{
    /// <summary>
    /// The Capacity Curve provider's description names this same id string, so the two must change
    /// together.
    /// </summary>
    public const string CapabilityId = "model.fireFlow.capacityCurve.hydrantCurveReport.session";
    private readonly Func<CapabilityAvailability>? _availabilityResolver;

    public FireFlowHydrantCurveReportInteractionCapabilityProvider()
    {
    }

    /// <summary>
    /// Null is rejected here; use the parameterless constructor for a provider that is always
    /// listed as available.
    /// </summary>
    public FireFlowHydrantCurveReportInteractionCapabilityProvider(Func<CapabilityAvailability> availabilityResolver)
    {
        _availabilityResolver = availabilityResolver ?? throw new ArgumentNullException(nameof(availabilityResolver));
    }

    public IReadOnlyList<CapabilityInfo> GetCapabilities()
    {
        return new[]
        {
            new CapabilityInfo
            {
                SchemaVersion = "2026-06-11",
                CapabilityId = CapabilityId,
                DisplayName = "Hydrant Curve Report session",
                Description = "Attach to the visible native Hydrant Curve Report opened from Fire Flow Capacity Curve, read semantic report state, export the current report to PDF, and close the modal report.",
                Lane = CapabilityLane.HostInteraction,
                Domain = { "water", "fireFlow", "ui", "report" },
                ObjectType = "hydrantCurveReport",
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
                        // Reports can be attached in two ways: by semanticKey, shown with a
                        // junction id, or by a surfaceId starting with hydrantCurveReport:. The
                        // export element here is exportPdf with arguments.filePath, whereas the
                        // Capacity Curve dialog's export elements use arguments.path.
                        Label = "Attach to visible Hydrant Curve Report by junction",
                        ArgumentsJson = "{\"surfaceKind\":\"hydrantCurveReport\",\"semanticKey\":\"J-100\"}"
                    },
                    new CapabilityExample
                    {
                        Label = "Attach to visible Hydrant Curve Report by surface",
                        ArgumentsJson = "{\"surfaceKind\":\"hydrantCurveReport\",\"surfaceId\":\"hydrantCurveReport:...\"}"
                    },
                    new CapabilityExample
                    {
                        Label = "Export Hydrant Curve Report PDF",
                        ArgumentsJson = "{\"interactionId\":\"hydrantCurveReport:...\",\"elementId\":\"exportPdf\",\"arguments\":{\"filePath\":\"C:\\\\Temp\\\\hydrant-curve.pdf\"}}"
                    },
                    new CapabilityExample
                    {
                        Label = "Close Hydrant Curve Report",
                        ArgumentsJson = "{\"interactionId\":\"hydrantCurveReport:...\",\"elementId\":\"close\"}"
                    }
                }
            }
        };
    }
}
