/*
 * Publishes a single action capability entry for the whole-twin INP import, taking its id from the
 * handler and its argument schema from the request type. GetCapabilities reports availability
 * through the optional resolver, while GetCapabilityDefinitions always reports it as available, so
 * the static definition is the same whatever the host's current state.
 */
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.Model
{
    /// <summary>
    /// Provides discovery metadata for the whole-twin INP import action.
    /// </summary>
    public sealed class TwinBuilderInpImportActionCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider
    {
        /// <summary>
        /// Null when the parameterless constructor is used; otherwise it is invoked on every
        /// GetCapabilities call, so availability is never cached here.
        /// </summary>
        private readonly Func<CapabilityAvailability>? _availabilityResolver;

        public TwinBuilderInpImportActionCapabilityProvider() { }

        public TwinBuilderInpImportActionCapabilityProvider(
            Func<CapabilityAvailability> availabilityResolver)
        {
            _availabilityResolver = availabilityResolver ??
                throw new ArgumentNullException(nameof(availabilityResolver));
        }

        public IReadOnlyList<CapabilityInfo> GetCapabilities()
            => CreateCapabilities(_availabilityResolver?.Invoke() ?? CapabilityAvailability.Available());

        public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions()
            => CreateCapabilities(CapabilityAvailability.Available());

        /// <summary>
        /// Builds a new single-element array on each call, so callers never share one list
        /// instance.
        /// </summary>
        private static IReadOnlyList<CapabilityInfo> CreateCapabilities(
            CapabilityAvailability availability) => new[]
        {
            new CapabilityInfo
            {
                SchemaVersion = "2026-10-13",
                CapabilityId = TwinBuilderInpImportActionHandler.CapabilityId,
                DisplayName = "Import INP into Twin Builder",
                Description = "Import an EPANET or EPA SWMM INP file through Twin Builder behavior without opening the wizard.",
                Lane = CapabilityLane.Action,
                Domain = { "model", "digitalTwin", "inp", "water", "sewer", "storm" },
                ObjectType = "twinBuilderInpImport",
                Licenses = { "Water", "Sewer" },
                HostMode = { "arcgis" },
                Risk = CapabilityRisk.MutatingAction,
                RequiresApproval = true,
                Availability = availability,
                ArgumentSchema = TwinBuilderInpImportActionRequest.ArgumentSchema()
            }
        };
    }
}
