/*
 * Describes the Water contour map action to the capability catalog as a single entry: a mutating,
 * approval-required action under the handler's capability id. Its availability comes from an
 * optional delegate supplied at construction and is read each time the list is built.
 */
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.Water;

/// <summary>
/// Registers the Contour Map workflow as a mutating action that requires approval.
/// </summary>
public sealed class ContourMapActionCapabilityProvider : ICapabilityProvider
{
    /// <summary>
    /// Null when the parameterless constructor is used; the entry then reports Available.
    /// </summary>
    private readonly Func<CapabilityAvailability>? _availabilityResolver;

    public ContourMapActionCapabilityProvider()
    {
    }

    /// <summary>
    /// Rejects a null delegate, so only the parameterless constructor leaves the resolver unset.
    /// </summary>
    public ContourMapActionCapabilityProvider(Func<CapabilityAvailability> availabilityResolver)
    {
        _availabilityResolver = availabilityResolver ?? throw new ArgumentNullException(nameof(availabilityResolver));
    }

    /// <summary>
    /// Builds a new array on every call, so the resolver runs once per call and its current answer
    /// is reported rather than a cached one.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilities() =>
        new[]
        {
            new CapabilityInfo
            {
                SchemaVersion = "2026-06-16",
                CapabilityId = ContourMapActionHandler.CapabilityId,
                DisplayName = "Create Water Contour Map",
                Description = "Preview and create a Water contour raster layer through the shared CyneTra.ModelModule contour map service without opening the WinForms dialog.",
                Lane = CapabilityLane.Action,
                Domain = { "model", "water", "contourMap" },
                ObjectType = "waterContourMap",
                Licenses = { "Water" },
                HostMode = { "arcgis" },
                Risk = CapabilityRisk.MutatingAction,
                RequiresApproval = true,
                Availability = _availabilityResolver?.Invoke() ?? CapabilityAvailability.Available(),
                Examples =
                {
                    new CapabilityExample
                    {
                        // These argument samples use keys that ContourMapActionRequest.Parse
                        // reads: field, scope, persistField and junctionIds.
                        Label = "Preview pressure contour map for all junctions",
                        ArgumentsJson = "{\"field\":\"Pressure\",\"scope\":\"all\"}"
                    },
                    new CapabilityExample
                    {
                        Label = "Create contour map for selected junctions",
                        ArgumentsJson = "{\"field\":\"Head\",\"scope\":\"selection\",\"persistField\":false}"
                    },
                    new CapabilityExample
                    {
                        Label = "Create contour map for explicit junction IDs",
                        ArgumentsJson = "{\"field\":\"Available Fire Flow\",\"scope\":\"junctionIds\",\"junctionIds\":[\"J-100\",\"J-200\"]}"
                    }
                }
            }
        };
}
