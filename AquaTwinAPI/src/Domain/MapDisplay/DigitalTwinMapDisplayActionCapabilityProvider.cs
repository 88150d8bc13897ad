/*
 * Advertises one mutating, approval-gated action capability for creating a map display, built by a
 * single factory method. Live listings take their availability from an optional resolver invoked
 * on each call, and fall back to Available when no resolver was given. Definition listings always
 * report Available.
 */
using System.Collections.Generic;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.MapDisplay;

public sealed class DigitalTwinMapDisplayActionCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider
{
    /// <summary>
    /// Null only when the parameterless constructor was used; GetCapabilities then reports
    /// Available.
    /// </summary>
    private readonly Func<CapabilityAvailability>? _availabilityResolver;

    public DigitalTwinMapDisplayActionCapabilityProvider()
    {
    }

    public DigitalTwinMapDisplayActionCapabilityProvider(Func<CapabilityAvailability> availabilityResolver)
    {
        // Rejecting null here means a non-null field always holds a resolver that was actually
        // supplied.
        _availabilityResolver = availabilityResolver ?? throw new ArgumentNullException(nameof(availabilityResolver));
    }

    public IReadOnlyList<CapabilityInfo> GetCapabilities()
    {
        // A new list is built on every call, so the reported availability reflects the resolver's
        // answer at that moment.
        return CreateCapabilities(_availabilityResolver?.Invoke() ?? CapabilityAvailability.Available());
    }

    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions()
    {
        // Ignores the resolver, so definitions describe the capability independently of current
        // readiness.
        return CreateCapabilities(CapabilityAvailability.Available());
    }

    private static IReadOnlyList<CapabilityInfo> CreateCapabilities(CapabilityAvailability availability)
    {
        return new[]
        {
            new CapabilityInfo
            {
                // The CapabilityId below has the same text as the handler's CapabilityId constant,
                // which the handler's CanHandle compares ordinally, so the two must stay
                // identical.
                SchemaVersion = "2026-10-13",
                CapabilityId = "digitalTwin.mapDisplay.run",
                DisplayName = "Create Digital Twin Map Display",
                Description = "Preview and create the Digital Twin Map Display directly through the host runner without opening the dialog or interaction session.",
                Lane = CapabilityLane.Action,
                Domain = { "model", "digitalTwin", "mapDisplay" },
                ObjectType = "digitalTwinMapDisplay",
                Licenses = { "Asset", "AssetPro", "Water", "WaterPro", "Sewer", "Sewer2D" },
                HostMode = { "arcgis" },
                Risk = CapabilityRisk.MutatingAction,
                RequiresApproval = true,
                Availability = availability,
                ArgumentSchema = DigitalTwinMapDisplayActionArguments.Schema,
                Examples =
                {
                    new CapabilityExample
                    {
                        // The two example argument payloads cover the current-timestep flag and
                        // the saved-selection plus flow-direction arguments.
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
