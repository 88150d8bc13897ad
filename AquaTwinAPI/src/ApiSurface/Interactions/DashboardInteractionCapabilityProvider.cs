/*
 * Describes one host-interaction capability for opening or attaching to a live dashboard session,
 * in two forms. GetCapabilities reports it with the current availability, taken from an optional
 * resolver at each call. GetCapabilityDefinitions always reports it as available, so the static
 * definition does not depend on host state. Both delegate to CreateCapabilities, which builds a
 * fresh one-element list on every call, so callers never share an instance.
 */
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.AquaView
{
    /// <summary>
    /// Publishes the public, schema-constrained semantic UI command for opening
    /// a live dashboard session.
    /// </summary>
    public sealed class DashboardInteractionCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider
    {
        /// <summary>
        /// Public so other code can match on it; the entry built below reads the same constant.
        /// </summary>
        public const string CapabilityId = "aquaview.dashboard.session";
        /// <summary>
        /// Null only when the parameterless constructor is used; GetCapabilities then falls back to
        /// Available.
        /// </summary>
        private readonly Func<CapabilityAvailability>? _availabilityResolver;

        public DashboardInteractionCapabilityProvider()
        {
        }

        /// <summary>
        /// Rejects a null resolver, so a null field can only come from the parameterless
        /// constructor.
        /// </summary>
        public DashboardInteractionCapabilityProvider(Func<CapabilityAvailability>? availabilityResolver)
            => _availabilityResolver = availabilityResolver
                ?? throw new ArgumentNullException(nameof(availabilityResolver));

        /// <summary>
        /// Invokes the resolver on every call rather than caching, so availability reflects the
        /// moment of the query.
        /// </summary>
        public IReadOnlyList<CapabilityInfo> GetCapabilities()
            => CreateCapabilities(_availabilityResolver?.Invoke()
                ?? CapabilityAvailability.Available());

        /// <summary>
        /// Ignores the resolver entirely, even when one was supplied.
        /// </summary>
        public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions()
            => CreateCapabilities(CapabilityAvailability.Available());

        private static IReadOnlyList<CapabilityInfo> CreateCapabilities(
            CapabilityAvailability availability)
        {
            return new[]
            {
                new CapabilityInfo
                {
                    SchemaVersion = "2026-10-13",
                    CapabilityId = CapabilityId,
                    DisplayName = "Open live AquaView Dashboard session",
                    Description = "Open or attach to CCTV Drilldown, Valve Criticality, or Sewer System " +
                        "Performance and expose explicit semantic state, filters, selections, " +
                        "refresh, package export, and native screenshot operations without DOM " +
                        "scraping or coordinate clicks.",
                    Lane = CapabilityLane.HostInteraction,
                    Domain = { "water", "sewer", "dashboard", "ui" },
                    ObjectType = "dashboard",
                    HostMode = { "arcgis" },
                    InteractionKind = "semanticUi",
                    Risk = CapabilityRisk.HostView,
                    RequiresApproval = true,
                    ArgumentSchema = DashboardInteractionArguments.OpenSchema,
                    Availability = availability,
                    Examples =
                    {
                        new CapabilityExample
                        {
                            // Each example's ArgumentsJson carries only a dashboardId, one per
                            // dashboard named in the description.
                            Label = "Open the CCTV Drilldown Dashboard",
                            ArgumentsJson = "{\"dashboardId\":\"sewer-cctv-drilldown\"}"
                        },
                        new CapabilityExample
                        {
                            Label = "Open the Valve Criticality Dashboard",
                            ArgumentsJson = "{\"dashboardId\":\"water-valve-criticality\"}"
                        },
                        new CapabilityExample
                        {
                            Label = "Open the Sewer System Performance Dashboard",
                            ArgumentsJson = "{\"dashboardId\":\"sewer-system-performance\"}"
                        }
                    }
                }
            };
        }
    }
}
