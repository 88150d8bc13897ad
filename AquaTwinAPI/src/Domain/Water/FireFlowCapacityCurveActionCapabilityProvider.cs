/*
 * Publishes the single capability descriptor for the fire-flow capacity-curve action. It is tied
 * to the action handler's id and argument schema and marked as a mutating action that needs
 * approval. An optional resolver decides the availability reported at runtime, while definitions
 * always report available.
 */
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.Arguments;

namespace AquaTwinAPI.Domain.Water;

public sealed class FireFlowCapacityCurveActionCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider
{
  private readonly Func<CapabilityAvailability>? _availabilityResolver;

  public FireFlowCapacityCurveActionCapabilityProvider()
  {
  }

  public FireFlowCapacityCurveActionCapabilityProvider(
    Func<CapabilityAvailability> availabilityResolver)
  {
    _availabilityResolver = availabilityResolver ??
      throw new ArgumentNullException(nameof(availabilityResolver));
  }

  public IReadOnlyList<CapabilityInfo> GetCapabilities()
  {
    // Invoked on every call, so availability can follow host state. A missing resolver, or one
    // returning null, yields Available.
    var availability = _availabilityResolver?.Invoke() ??
      CapabilityAvailability.Available();

    return CreateCapabilities(availability);
  }

  public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions()
  {
    // Ignores the resolver so the definition catalog does not depend on host readiness.
    return CreateCapabilities(CapabilityAvailability.Available());
  }

  private static IReadOnlyList<CapabilityInfo> CreateCapabilities(
    CapabilityAvailability availability)
  {
    return new[]
    {
      new CapabilityInfo
      {
        SchemaVersion = "2026-10-13",
        CapabilityId = FireFlowCapacityCurveActionHandler.CapabilityId,
        DisplayName = "Run Fire Flow Capacity Curve",
        Description =
          "Preview and run the Water Fire Flow Capacity Curve workflow through a host-provided runner.",
        Lane = CapabilityLane.Action,
        Domain = { "model", "water", "fireFlow" },
        ObjectType = "fireFlowCapacityCurve",
        Licenses = { "Water" },
        HostMode = { "arcgis" },
        Risk = CapabilityRisk.MutatingAction,
        RequiresApproval = true,
        Availability = availability,
        ArgumentSchema = FireFlowCapacityCurveActionArguments.Schema,
        Examples =
        {
          new CapabilityExample
          {
            // Both examples satisfy the schema's oneOf. The first selects junctionId with a count
            // of 50. The second selects targetJunction, and since intervalMode is absent,
            // increment 500 switches the request to increment mode.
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
}
