/*
 * Publishes the single capability record for creating a water contour map through the action lane.
 * It pairs fixed metadata with an availability value: risk, the approval requirement, license and
 * host requirements, the argument schema and sample arguments. Live capability queries take
 * availability from an optional resolver, while definition queries always report it as available.
 * Both go through one builder, so the two views differ only in that value.
 */
using System.Text.Json;

using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.Water;

/// <summary>
/// Capability metadata for run_action with capabilityId model.contourMap.create.
/// </summary>
public sealed class ContourMapActionCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider
{
    /// <summary>
    /// Null when the parameterless constructor is used, in which case live queries fall back to
    /// Available.
    /// </summary>
    private readonly Func<CapabilityAvailability>? _availabilityResolver;

    public ContourMapActionCapabilityProvider()
    {
    }

    public ContourMapActionCapabilityProvider(Func<CapabilityAvailability> availabilityResolver)
    {
        // Rejects a null resolver, so an instance built with this constructor always has a
        // resolver to call.
        _availabilityResolver = availabilityResolver ?? throw new ArgumentNullException(nameof(availabilityResolver));
    }

    public IReadOnlyList<CapabilityInfo> GetCapabilities()
    {
        return CreateCapabilities(_availabilityResolver?.Invoke() ?? CapabilityAvailability.Available());
    }

    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions()
    {
        // Ignores the resolver, so the definition describes the capability regardless of the
        // current host state.
        return CreateCapabilities(CapabilityAvailability.Available());
    }

    /// <summary>
    /// Builds a fresh one-element list on each call; the schema comes from the shared arguments
    /// type.
    /// </summary>
    private static IReadOnlyList<CapabilityInfo> CreateCapabilities(CapabilityAvailability availability)
    {
        return
        [
            new CapabilityInfo
            {
                SchemaVersion = "2026-10-13",
                CapabilityId = "model.contourMap.create",
                DisplayName = "Create Water Contour Map",
                Description = "Preview and create a Water contour raster layer through the shared CyneTra.ModelModule contour map service without opening the WinForms dialog.",
                Lane = CapabilityLane.Action,
                Domain = { "model", "water", "contourMap" },
                ObjectType = "waterContourMap",
                Licenses = { "Water" },
                HostMode = { "arcgis" },
                Risk = CapabilityRisk.MutatingAction,
                RequiresApproval = true,
                Availability = availability,
                ArgumentSchema = ContourMapActionArguments.Schema,
                Examples =
                {
                    new CapabilityExample
                    {
                        // Each sample uses a different scope. The explicit-ID sample uses
                        // junctionIds, the alias the parser reads first.
                        Label = "Preview pressure contour map for all junctions",
                        ArgumentsJson = """{"field":"Pressure","scope":"all"}"""
                    },
                    new CapabilityExample
                    {
                        Label = "Create contour map for selected junctions",
                        ArgumentsJson = """{"field":"Head","scope":"selection","persistField":false}"""
                    },
                    new CapabilityExample
                    {
                        Label = "Create contour map for explicit junction IDs",
                        ArgumentsJson = """{"field":"Available Fire Flow","scope":"junctionIds","junctionIds":["J-100","J-200"]}"""
                    }
                }
            }
        ];
    }
}
