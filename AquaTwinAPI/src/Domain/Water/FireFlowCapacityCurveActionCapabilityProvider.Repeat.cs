/*
 * Publishes one catalog entry for the Water fire flow capacity curve action, marked mutating and
 * approval-required, with availability taken from an optional delegate on each call.
 */
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.Water;

/// <summary>
/// Registers the Water Fire Flow Capacity Curve workflow as a mutating action
/// that requires approval and a host-provided runner.
/// </summary>
public sealed class FireFlowCapacityCurveActionCapabilityProvider : ICapabilityProvider
{
    /// <summary>
    /// Left null by the parameterless constructor, in which case the entry reports Available.
    /// </summary>
    private readonly Func<CapabilityAvailability>? _availabilityResolver;

    public FireFlowCapacityCurveActionCapabilityProvider()
    {
    }

    /// <summary>
    /// A null delegate throws, so this overload always installs a resolver.
    /// </summary>
    public FireFlowCapacityCurveActionCapabilityProvider(Func<CapabilityAvailability> availabilityResolver)
    {
        _availabilityResolver = availabilityResolver ?? throw new ArgumentNullException(nameof(availabilityResolver));
    }

    /// <summary>
    /// The capability id here is a literal rather than the handler's CapabilityId constant; the two
    /// strings must stay identical for the handler's CanHandle to match the advertised entry.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilities() =>
        new[]
        {
            new CapabilityInfo
            {
                SchemaVersion = "2026-06-11",
                CapabilityId = "model.fireFlow.capacityCurve.run",
                DisplayName = "Run Fire Flow Capacity Curve",
                Description = "Preview and run the Water Fire Flow Capacity Curve workflow through a host-provided runner.",
                Lane = CapabilityLane.Action,
                Domain = { "model", "water", "fireFlow" },
                ObjectType = "fireFlowCapacityCurve",
                Licenses = { "Water" },
                HostMode = { "arcgis" },
                Risk = CapabilityRisk.MutatingAction,
                RequiresApproval = true,
                Availability = _availabilityResolver?.Invoke() ?? CapabilityAvailability.Available(),
                Examples =
                {
                    new CapabilityExample
                    {
                        // The two samples name the junction under different keys, junctionId and
                        // targetJunction, and pair it with intervalCount or increment.
                        Label = "Preview Fire Flow Capacity Curve",
                        ArgumentsJson = "{\"junctionId\":\"J-100\",\"intervalCount\":50}"
                    },
                    new CapabilityExample
                    {
                        Label = "Preview Fire Flow Capacity Curve by flow increment",
                        ArgumentsJson = "{\"targetJunction\":\"J-100\",\"increment\":500}"
                    }
                }
            }
        };
}
