/*
 * Publishes one catalog entry that advertises the map display action to callers. It reuses the
 * handler's CapabilityId, so the catalog and the handler's dispatch use the same id. Each call to
 * GetCapabilities builds a fresh one-element list and runs the optional availability resolver
 * again. Without a resolver the entry always reports itself as available.
 */
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.MapDisplay;

public sealed class DigitalTwinMapDisplayActionCapabilityProvider : ICapabilityProvider
{
    /// <summary>
    /// Null only when the parameterless constructor is used. GetCapabilities then skips the
    /// resolver and reports CapabilityAvailability.Available().
    /// </summary>
    private readonly Func<CapabilityAvailability>? _availabilityResolver;

    public DigitalTwinMapDisplayActionCapabilityProvider()
    {
    }

    public DigitalTwinMapDisplayActionCapabilityProvider(Func<CapabilityAvailability> availabilityResolver)
    {
        // A null resolver is rejected here, so a null field always means the parameterless
        // constructor was used and never means a bad argument.
        _availabilityResolver = availabilityResolver ?? throw new ArgumentNullException(nameof(availabilityResolver));
    }

    public IReadOnlyList<CapabilityInfo> GetCapabilities()
    {
        // A new array is built on every call rather than cached, so a resolver whose answer
        // changes over time is reflected in each listing.
        return new[]
        {
            new CapabilityInfo
            {
                // Every value in this entry except Availability is a fixed literal. Edit the
                // catalog text here, and change the id only through the handler's constant.
                SchemaVersion = "2026-06-16",
                CapabilityId = DigitalTwinMapDisplayActionHandler.CapabilityId,
                DisplayName = "Create Digital Twin Map Display",
                Description = "Preview and create the Digital Twin Map Display directly through the host runner without opening the dialog or interaction session.",
                Lane = CapabilityLane.Action,
                Domain =
                {
                    "model",
                    "digitalTwin",
                    "mapDisplay"
                },
                ObjectType = "digitalTwinMapDisplay",
                Licenses =
                {
                    "Asset",
                    "AssetPro",
                    "Water",
                    "WaterPro",
                    "Sewer",
                    "Sewer2D"
                },
                HostMode =
                {
                    "arcgis"
                },
                Risk = CapabilityRisk.MutatingAction,
                RequiresApproval = true,
                Availability = _availabilityResolver?.Invoke() ?? CapabilityAvailability.Available(),
                Examples =
                {
                    new CapabilityExample
                    {
                        // The example JSON uses the first-choice keys that
                        // DigitalTwinMapDisplayActionRequest.Parse looks up ("nodes", "links",
                        // "showCurrentTimeStepOnly", "flowDirections", "savedSelection"). These
                        // examples therefore parse as written.
                        Label = "Create current timestep map display",
                        ArgumentsJson = "{\"nodes\":\"Pressure\",\"links\":\"Flow\",\"showCurrentTimeStepOnly\":true}"
                    },
                    new CapabilityExample
                    {
                        Label = "Create map display for a saved selection",
                        ArgumentsJson = "{\"nodes\":\"Demand\",\"links\":\"Velocity\",\"savedSelection\":\"Downtown\",\"flowDirections\":true}"
                    }
                }
            }
        };
    }
}
