/*
 * Publishes the single capability descriptor for the interactive fire-flow capacity-curve dialog
 * session in the ArcGIS host. It sits in the host-interaction lane and is classed as a host view
 * that still needs approval. Its argument schema comes from
 * FireFlowCapacityCurveInteractionArguments. Availability comes from an optional resolver at
 * runtime, while definitions always report available.
 */
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.Arguments;

namespace AquaTwinAPI.Domain.Water;

public sealed class FireFlowCapacityCurveInteractionCapabilityProvider :
  ICapabilityProvider,
  ICapabilityDefinitionProvider
{
  /// <summary>
  /// Differs from the action handler's model.fireFlow.capacityCurve.run id, so the dialog session
  /// and the direct run are listed as separate capabilities.
  /// </summary>
  public const string CapabilityId =
    "model.fireFlow.capacityCurve.dialog.session";

  private readonly Func<CapabilityAvailability>? _availabilityResolver;

  public FireFlowCapacityCurveInteractionCapabilityProvider()
  {
  }

  public FireFlowCapacityCurveInteractionCapabilityProvider(
    Func<CapabilityAvailability> availabilityResolver)
  {
    _availabilityResolver = availabilityResolver ??
      throw new ArgumentNullException(nameof(availabilityResolver));
  }

  public IReadOnlyList<CapabilityInfo> GetCapabilities()
  {
    // Evaluated on every call; a missing resolver or a null result means Available.
    var availability = _availabilityResolver?.Invoke() ??
      CapabilityAvailability.Available();

    return CreateCapabilities(availability);
  }

  public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions()
  {
    // Ignores the resolver so the definition catalog stays the same whatever the host state.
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
        CapabilityId = CapabilityId,
        DisplayName = "Fire Flow Capacity Curve dialog session",
        Description =
          "Open, fill, and invoke the visible Fire Flow Capacity Curve dialog " +
          "in the running ArcGIS host. Commands include run, " +
          "exportImage, openHydrantCurveReport, " +
          "exportHydrantCurveReport, and close. Hydrant Curve Report " +
          "commands use the native modal report path and expose the report " +
          "through " +
          "model.fireFlow.capacityCurve.hydrantCurveReport.session.",
        Lane = CapabilityLane.HostInteraction,
        Domain = { "model", "water", "fireFlow", "ui" },
        ObjectType = "fireFlowCapacityCurveDialog",
        Licenses = { "Water" },
        HostMode = { "arcgis" },
        InteractionKind = "semanticUi",
        Risk = CapabilityRisk.HostView,
        RequiresApproval = true,
        Availability = availability,
        ArgumentSchema = FireFlowCapacityCurveInteractionArguments
          .CapacityOpenSchema,
        Examples =
        {
          new CapabilityExample
          {
            // The examples show three ways in: open for a given junction, attach to an already
            // visible dialog by surface kind and semantic key, or pass an empty object and leave
            // the junction and options to native defaults.
            Label = "Open Fire Flow Capacity Curve dialog",
            ArgumentsJson = "{\"junctionId\":\"J-100\"}"
          },
          new CapabilityExample
          {
            Label = "Attach to visible Fire Flow Capacity Curve dialog",
            ArgumentsJson =
              "{\"surfaceKind\":\"fireFlowCapacityCurve\"," +
              "\"semanticKey\":\"J-100\"}"
          },
          new CapabilityExample
          {
            Label = "Open with native current-junction and option defaults",
            ArgumentsJson = "{}"
          }
        }
      }
    };
  }
}
