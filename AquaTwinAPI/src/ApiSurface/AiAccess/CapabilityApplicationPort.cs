/*
 * Copies a capability discovery command field by field into a CapabilityDiscoveryRequest, queries
 * the catalog synchronously, and returns the result as UTF-8 JSON in a completed ValueTask.
 * Serialization goes through ApplicationJsonSerialization.Serialize with its default, so the
 * options without input descriptions apply.
 */
using CyveVel.Agent.Contracts;
using AquaTwinAPI.ApiSurface.Capabilities;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AquaTwinAPI.ApiSurface.AiAccess
{
    /// <summary>
    /// Translates the library-neutral capability contract into the existing host
    /// discovery catalog without serializing through an agent-owned type.
    /// </summary>
    public sealed class CapabilityApplicationPort : ICapabilityApplicationPort
    {
        private readonly CapabilityCatalog _catalog;

        public CapabilityApplicationPort(CapabilityCatalog catalog)
        {
            _catalog = catalog ?? throw new ArgumentNullException(nameof(catalog));
        }

        public ValueTask<ApplicationJsonResult> DiscoverCapabilitiesAsync(
            CapabilityDiscoveryCommand command,
            ApplicationCallContext context,
            CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(command);
            ApplicationJsonSerialization.ValidateContext(context);
            // No range or null checks happen here; Offset, Limit, the filters and DetailLevel
            // reach the catalog exactly as supplied in the command.
            CapabilityDiscoveryRequest request = new()
            {
                IncludeUnavailable = command.IncludeUnavailable,
                CapabilityIds = command.CapabilityIds,
                Lane = command.Lane,
                Domain = command.Domain,
                Toolset = command.Toolset,
                Query = command.Query,
                DetailLevel = command.DetailLevel,
                Offset = command.Offset,
                Limit = command.Limit
            };
            // The token is checked once, before the call, and is not passed to GetCapabilities, so
            // a catalog query that is already running is not interrupted by it.
            cancellationToken.ThrowIfCancellationRequested();
            CapabilityDiscoveryResult result = _catalog.GetCapabilities(request);
            return new ValueTask<ApplicationJsonResult>(
                ApplicationJsonSerialization.Serialize(result));
        }
    }
}
