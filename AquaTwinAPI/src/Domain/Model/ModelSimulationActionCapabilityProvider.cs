/*
 * Publishes a single action capability that runs the active model simulation. It sits behind both
 * the capability listing and the definition listing. Both listings build the entry through one
 * shared factory and differ only in the availability they pass. Live listings ask an optional
 * resolver for availability. Definitions report the entry as available regardless of host state.
 * The argument schema is built once at type initialization and reused by every entry.
 */
using AquaTwinAPI.ApiSurface.Capabilities;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace AquaTwinAPI.Domain.Model
{
    public sealed class ModelSimulationActionCapabilityProvider
        : ICapabilityProvider, ICapabilityDefinitionProvider
    {
        /// <summary>
        /// Optional resolver, null when the parameterless constructor is used; the second
        /// constructor rejects a null delegate.
        /// </summary>
        private readonly Func<CapabilityAvailability>? _availabilityResolver;

        public ModelSimulationActionCapabilityProvider()
        {
        }

        public ModelSimulationActionCapabilityProvider(
            Func<CapabilityAvailability> availabilityResolver)
            => _availabilityResolver = availabilityResolver
               ?? throw new ArgumentNullException(nameof(availabilityResolver));

        /// <summary>
        /// Without a resolver, or when it returns null, the capability is reported as available.
        /// </summary>
        public IReadOnlyList<CapabilityInfo> GetCapabilities()
            => Create(_availabilityResolver?.Invoke()
                ?? CapabilityAvailability.Available());

        /// <summary>
        /// Unlike the live listing, the resolver is never consulted here.
        /// </summary>
        public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions()
            => Create(CapabilityAvailability.Available());

        private static IReadOnlyList<CapabilityInfo> Create(CapabilityAvailability availability)
            => new[]
            {
                new CapabilityInfo
                {
                    SchemaVersion="2026-10-13", CapabilityId="model.simulation.run",
                    DisplayName="Run active model simulation",
                    Description="Preview and run the active scenario through the existing AquaTwin model engine. The 2d mode runs the active Sewer 2D model and produces both 1D and 2D output.",
                    Lane=CapabilityLane.Action, Domain={"model","water","sewer","simulation"},
                    ObjectType="modelSimulation", Licenses={"Water","Water Pro","Sewer","Sewer 2D"},
                    HostMode={"arcgis"}, Risk=CapabilityRisk.MutatingAction, RequiresApproval=true,
                    Availability=availability, ArgumentSchema=ArgumentSchema,
                    Examples={new CapabilityExample{Label="Run the active scenario",ArgumentsJson="{\"mode\":\"standard\"}"},new CapabilityExample{Label="Run the active Sewer 2D scenario",ArgumentsJson="{\"mode\":\"2d\"}"}}
                }
            };

        /// <summary>
        /// The mode pattern accepts surrounding whitespace from a fixed character set and any
        /// letter casing of "standard" or "2d", so inputs such as " Standard " or "2D" pass schema
        /// checks as they do in the request parser's Trim and ToLowerInvariant path.
        /// </summary>
        private static readonly JsonElement ArgumentSchema = JsonSerializer.SerializeToElement(new
        {
            type="object",additionalProperties=false,
            properties=new Dictionary<string,object?>{["mode"]=new
            {
                type="string",
                @default="standard",
                pattern="^[\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]*(?:[sS][tT][aA][nN][dD][aA][rR][dD]|2[dD])[\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]*$",
                description="Optional standard or 2d; supplied values must be strings. Existing .NET outer whitespace trimming and invariant lowercasing are accepted. Native project/domain/license/2D readiness and simulation settings remain authoritative."
            }}
        });
    }
}
