/*
 * Publishes the four Twin Sets actions as approval-gated, mutating capability descriptors built by
 * Create from each ID's operation name. GetCapabilities applies the injected availability delegate
 * per ID, while GetCapabilityDefinitions reports every ID as available. The parameterless
 * constructor makes everything available and reports the version "static".
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.Model
{
    public sealed class TwinSetsActionCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider, ICapabilityAvailabilityProvider
    {
        private readonly Func<string, CapabilityAvailability> _availability;
        private readonly Func<string> _availabilityVersion;
        public TwinSetsActionCapabilityProvider() : this(_ => CapabilityAvailability.Available(), () => "static") { }
        public TwinSetsActionCapabilityProvider(Func<string, CapabilityAvailability> availability, Func<string>? availabilityVersion = null)
        {
            _availability = availability ?? throw new ArgumentNullException(nameof(availability));
            // Without a version delegate, the reported availability version is "unversioned".
            _availabilityVersion = availabilityVersion ?? (() => "unversioned");
        }
        public IReadOnlyList<CapabilityInfo> GetCapabilities() => TwinSetsActionIds.All.Select(id => Create(id, _availability(id))).ToArray();
        public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions() => TwinSetsActionIds.All.Select(id => Create(id, CapabilityAvailability.Available())).ToArray();
        /// <summary>
        /// A null result from the delegate is returned as an empty string.
        /// </summary>
        public string GetAvailabilityVersion() => _availabilityVersion() ?? string.Empty;
        /// <summary>
        /// Null or unknown IDs get Unavailable without calling the availability delegate.
        /// </summary>
        public CapabilityAvailability GetCapabilityAvailability(string? capabilityId) => TwinSetsActionIds.Contains(capabilityId)
            ? _availability(capabilityId!)
            : CapabilityAvailability.Unavailable("Unknown Twin Sets action capability.");

        private static CapabilityInfo Create(string capabilityId, CapabilityAvailability availability)
        {
            var operation = TwinSetsActionIds.Operation(capabilityId);
            return new CapabilityInfo
            {
                SchemaVersion = "2026-10-13",
                CapabilityId = capabilityId,
                DisplayName = operation switch { "create" => "Create Twin Set", "clone" => "Clone Twin Set", "merge" => "Merge Twin Set", _ => "Delete Twin Set" },
                Description = $"Preview and {operation} Twin Sets through the existing AquaTwin Twin Set service without opening the native dialog.",
                Lane = CapabilityLane.Action,
                Domain = { "model", "digitalTwin", "water", "sewer", "storm" },
                ObjectType = "twinSet",
                Licenses = { "Water", "Water Pro", "Sewer", "Sewer 2D" },
                HostMode = { "arcgis" },
                Risk = CapabilityRisk.MutatingAction,
                RequiresApproval = true,
                Availability = availability,
                ArgumentSchema = TwinSetsActionRequest.ArgumentSchema(operation)
            };
        }
    }
}
