/*
 * Publishes one host-interaction capability record for the Fire Flow Capacity Curve dialog
 * session, with its id, domains, license, host mode, risk and JSON argument examples.
 * GetCapabilities builds a new record on every call, so availability is evaluated then rather than
 * at construction.
 */
using System;
using System.Collections.Generic;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.Water;

public sealed class FireFlowCapacityCurveInteractionCapabilityProvider : ICapabilityProvider
{
    public const string CapabilityId = "model.fireFlow.capacityCurve.dialog.session";
    /// <summary>
    /// Optional; when it is absent, or when it returns null, the record reports
    /// CapabilityAvailability.Available().
    /// </summary>
    private readonly Func<CapabilityAvailability>? _availabilityResolver;

    public FireFlowCapacityCurveInteractionCapabilityProvider()
    {
    }

    /// <summary>
    /// Use this overload to make availability depend on host state; passing null throws
    /// ArgumentNullException instead of falling back to Available.
    /// </summary>
    public FireFlowCapacityCurveInteractionCapabilityProvider(Func<CapabilityAvailability> availabilityResolver)
    {
        _availabilityResolver = availabilityResolver ?? throw new ArgumentNullException(nameof(availabilityResolver));
    }

    /// <summary>
    /// Returns a one-element array, and the resolver, if any, is invoked once per call.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilities()
    {
        return new[]
        {
            new CapabilityInfo
            {
                // The description names model.fireFlow.capacityCurve.hydrantCurveReport.session,
                // the constant of FireFlowHydrantCurveReportInteractionCapabilityProvider, so
                // renaming either leaves this text stale.
                SchemaVersion = "2026-06-11",
                CapabilityId = CapabilityId,
                DisplayName = "Fire Flow Capacity Curve dialog session",
                Description = "Open, fill, and invoke the visible Fire Flow Capacity Curve dialog in the running ArcGIS host. Commands include run, exportImage, openHydrantCurveReport, exportHydrantCurveReport, and close. Hydrant Curve Report commands use the native modal report path and expose the report through model.fireFlow.capacityCurve.hydrantCurveReport.session.",
                Lane = CapabilityLane.HostInteraction,
                Domain = { "model", "water", "fireFlow", "ui" },
                ObjectType = "fireFlowCapacityCurveDialog",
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
                        // Examples are JSON text inside C# literals: each \\\\ becomes \\ in the
                        // string and then one backslash once the JSON is parsed, so C:\\\\Temp
                        // yields C:\Temp. The later examples address the dialog by an
                        // interactionId beginning fireFlowCapacityCurve:, and the export elements
                        // take their output file under arguments.path.
                        Label = "Open Fire Flow Capacity Curve dialog",
                        ArgumentsJson = "{\"junctionId\":\"J-100\"}"
                    },
                    new CapabilityExample
                    {
                        Label = "Attach to visible Fire Flow Capacity Curve dialog",
                        ArgumentsJson = "{\"surfaceKind\":\"fireFlowCapacityCurve\",\"semanticKey\":\"J-100\"}"
                    },
                    new CapabilityExample
                    {
                        Label = "Export visible Fire Flow Capacity Curve chart image",
                        ArgumentsJson = "{\"interactionId\":\"fireFlowCapacityCurve:...\",\"elementId\":\"exportImage\",\"arguments\":{\"path\":\"C:\\\\Temp\\\\capacity-curve.png\"}}"
                    },
                    new CapabilityExample
                    {
                        Label = "Open native Hydrant Curve Report from Capacity Curve dialog",
                        ArgumentsJson = "{\"interactionId\":\"fireFlowCapacityCurve:...\",\"elementId\":\"openHydrantCurveReport\"}"
                    },
                    new CapabilityExample
                    {
                        Label = "Export native Hydrant Curve Report PDF",
                        ArgumentsJson = "{\"interactionId\":\"fireFlowCapacityCurve:...\",\"elementId\":\"exportHydrantCurveReport\",\"arguments\":{\"path\":\"C:\\\\Temp\\\\hydrant-curve.pdf\"}}"
                    },
                    new CapabilityExample
                    {
                        Label = "Close visible Fire Flow Capacity Curve dialog",
                        ArgumentsJson = "{\"interactionId\":\"fireFlowCapacityCurve:...\",\"elementId\":\"close\"}"
                    }
                }
            }
        };
    }
}
