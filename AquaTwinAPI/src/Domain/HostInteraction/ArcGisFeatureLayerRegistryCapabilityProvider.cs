/*
 * Describes the host capability that reads the feature layers of the active ArcGIS map, and parses
 * that capability's read arguments. The provider builds the capability record in one place. The
 * runtime list and the static definition list differ only in the availability they pass in. Read
 * options are parsed in a fixed order. The shared HostReadArguments validation runs first. A
 * missing or null argument element then falls back to defaults. Each field is read with a typed
 * helper, and the first failing helper stops the parse and supplies the error.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.HostInteraction
{
    public sealed class ArcGisFeatureLayerRegistryCapabilityProvider :
        ICapabilityProvider,
        ICapabilityDefinitionProvider
    {
        public const string CapabilityId = "host.map.featureLayers.read";
        /// <summary>
        /// Stays null when the parameterless constructor is used. GetCapabilities then reports the
        /// capability as available.
        /// </summary>
        private readonly Func<CapabilityAvailability> _availabilityResolver;

        public ArcGisFeatureLayerRegistryCapabilityProvider()
        {
        }

        public ArcGisFeatureLayerRegistryCapabilityProvider(Func<CapabilityAvailability> availabilityResolver)
        {
            _availabilityResolver = availabilityResolver ?? throw new ArgumentNullException(nameof(availabilityResolver));
        }

        /// <summary>
        /// Runtime view: calls the resolver on every call, so availability can change between
        /// calls. A null resolver, or a resolver that returns null, falls back to Available.
        /// </summary>
        public IReadOnlyList<CapabilityInfo> GetCapabilities() =>
            new[] { CreateCapability(_availabilityResolver?.Invoke() ?? CapabilityAvailability.Available()) };

        /// <summary>
        /// Definition view: always reports Available, whatever the resolver would return, so the
        /// static catalogue does not depend on host state.
        /// </summary>
        public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions() =>
            new[] { CreateCapability(CapabilityAvailability.Available()) };

        /// <summary>
        /// The single builder behind both lists, so the two lists can only differ in Availability.
        /// The argument schema comes from HostReadArguments under the same CapabilityId that
        /// TryParse validates against.
        /// </summary>
        private static CapabilityInfo CreateCapability(CapabilityAvailability availability)
        {
            return new CapabilityInfo
            {
                SchemaVersion = "2026-10-13",
                CapabilityId = CapabilityId,
                ArgumentSchema = HostReadArguments.Schema(CapabilityId),
                DisplayName = "Read active-map feature layers",
                Description =
                    "Lists ArcGIS feature layers in the active map, including layers that are visible in Contents but are not registered " +
                    "AquaTwin asset types. Returns layer name, geometry type, source, visibility, readability, and optional field and feature-count metadata.",
                Lane = CapabilityLane.Read,
                Domain = { "host", "map", "layer", "arcgis" },
                ObjectType = "arcGisFeatureLayerRegistry",
                HostMode = { "arcgis" },
                Risk = CapabilityRisk.VerifiedRead,
                RequiresApproval = false,
                Availability = availability,
                Examples =
                {
                    new CapabilityExample
                    {
                        Label = "Find lateral or service-connection feature layers",
                        ArgumentsJson = "{\"nameContains\":\"lateral\",\"includeFields\":false,\"includeCount\":false}"
                    }
                }
            };
        }
    }

    public sealed class ArcGisFeatureLayerRegistryReadOptions
    {
        public string NameContains { get; init; }
        public string GeometryType { get; init; }
        public bool IncludeFields { get; init; }
        public bool IncludeCount { get; init; }

        public static bool TryParse(JsonElement arguments, out ArcGisFeatureLayerRegistryReadOptions options, out string error)
        {
            return TryParse(arguments, out options, out error, out _);
        }

        public static bool TryParse(
            JsonElement arguments,
            out ArcGisFeatureLayerRegistryReadOptions options,
            out string error,
            out AquaTwinAPI.ApiSurface.Arguments.ArgumentValidationError validation)
        {
            // Assigns every out value before any early return, so callers always get a non-null
            // options object, even when the parse fails.
            options = new ArcGisFeatureLayerRegistryReadOptions();
            error = string.Empty;
            // Shared schema validation runs before any field is read. When it fails, its message
            // becomes error and the validation object is handed back unchanged.
            validation = HostReadArguments.Validate(ArcGisFeatureLayerRegistryCapabilityProvider.CapabilityId, arguments);
            if (validation is not null)
            {
                error = validation.Message;
                return false;
            }

            // An omitted or JSON-null argument element passes as all defaults: no name filter, no
            // geometry filter, no fields and no count.
            if (arguments.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
            {
                return true;
            }

            // Short-circuit chain in field order. The first helper that fails leaves its message
            // in error and skips the rest. For example, {"includeFields":"yes"} stops at
            // includeFields with "includeFields must be a boolean."
            if (!TryReadOptionalString(arguments, "nameContains", out var nameContains, out error)
                || !TryReadOptionalString(arguments, "geometryType", out var geometryType, out error)
                || !TryReadBool(arguments, "includeFields", false, out var includeFields, out error)
                || !TryReadBool(arguments, "includeCount", false, out var includeCount, out error))
            {
                return false;
            }

            options = new ArcGisFeatureLayerRegistryReadOptions
            {
                NameContains = nameContains,
                GeometryType = geometryType,
                IncludeFields = includeFields,
                IncludeCount = includeCount
            };
            return true;
        }

        private static bool TryReadOptionalString(
            JsonElement arguments,
            string propertyName,
            out string value,
            out string error)
        {
            value = null;
            error = string.Empty;
            // A missing property and an explicit JSON null are treated the same. Both leave value
            // null and succeed.
            if (!arguments.TryGetProperty(propertyName, out var property) ||
                property.ValueKind == JsonValueKind.Null)
            {
                return true;
            }

            if (property.ValueKind != JsonValueKind.String)
            {
                error = $"{propertyName} must be a string.";
                return false;
            }

            // Whitespace is trimmed, and an empty result is turned back into null. So "  lateral "
            // becomes "lateral", while "   " becomes null and does not filter.
            value = property.GetString()?.Trim();
            if (value?.Length == 0)
            {
                value = null;
            }

            return true;
        }

        private static bool TryReadBool(
            JsonElement arguments,
            string propertyName,
            bool defaultValue,
            out bool value,
            out string error)
        {
            value = defaultValue;
            error = string.Empty;
            // As with strings, missing or null keeps defaultValue. Only the JSON literals true and
            // false are accepted, so "true" as a string or 1 is rejected.
            if (!arguments.TryGetProperty(propertyName, out var property) ||
                property.ValueKind == JsonValueKind.Null)
            {
                return true;
            }

            if (property.ValueKind is not JsonValueKind.True and not JsonValueKind.False)
            {
                error = $"{propertyName} must be a boolean.";
                return false;
            }

            value = property.GetBoolean();
            return true;
        }
    }
}
