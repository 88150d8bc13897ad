/*
 * Describes the Twin Builder surface's arguments as JSON Schema and checks open-surface arguments
 * in code with the same rules. TryParseOpenArguments uses ArgumentReader for shape and type
 * checks, then reads surfaceId and semanticKey. DescribeElement gives known command elements an
 * "invoke" descriptor and known value elements a set-value schema. ToSemanticValue turns a JSON
 * scalar into a CLR value. The open and command schemas are serialized once into static fields;
 * set-value schemas are serialized again on each call.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.HostInteraction;

namespace AquaTwinAPI.Domain.Model
{
    /// <summary>
    /// Public Twin Builder wrapper schemas that mirror the native aliases and scalar
    /// conversions. Native Twin Builder remains the authoritative validation and
    /// execution owner; this class only describes arguments and preserves JSON values.
    /// </summary>
    public static class TwinBuilderInteractionArguments
    {
        /// <summary>
        /// The three property names handed to ArgumentReader.Object when parsing open arguments;
        /// the same three appear under OpenSchema's properties.
        /// </summary>
        private static readonly string[] OpenFields = { "surfaceKind", "surfaceId", "semanticKey" };
        /// <summary>
        /// Accepts null or an object with only these properties; the allOf below requires
        /// semanticKey to be a string or null only when surfaceId is not a nonblank string, as
        /// TryParseOpenArguments does.
        /// </summary>
        internal static readonly JsonElement OpenSchema = JsonSerializer.SerializeToElement(new
        {
            type = new[] { "object", "null" },
            additionalProperties = false,
            properties = new
            {
                surfaceKind = new { type = "string", @enum = new[] { "twinBuilder" }, description = "Optional exact surface kind." },
                surfaceId = new { type = new[] { "string", "null" }, description = "Optional raw visible surface ID. A nonblank ID takes precedence over semanticKey; native resolution trims it." },
                semanticKey = new { description = "Optional raw native semantic key, nullable string when surfaceId is absent/null/blank. With a nonblank surfaceId this field is ignored; its content is not validated or resolved." }
            },
            allOf = new[]
            {
                new Dictionary<string, object?>
                {
                    // The pattern has no anchors, so it matches any string with at least one
                    // character outside the listed whitespace set: " a " takes the empty "then"
                    // branch, while "   " or a missing surfaceId falls to "else".
                    ["if"] = new
                    {
                        type = "object",
                        required = new[] { "surfaceId" },
                        properties = new { surfaceId = new { type = "string", pattern = @"[^\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]" } }
                    },
                    ["then"] = new Dictionary<string, object?>(),
                    ["else"] = new
                    {
                        properties = new { semanticKey = new { type = new[] { "string", "null" } } }
                    }
                }
            }
        });

        /// <summary>
        /// Shared by every invoke descriptor that DescribeElement builds; with no properties and
        /// additionalProperties false, only null or an empty object fits.
        /// </summary>
        private static readonly JsonElement CommandSchema = JsonSerializer.SerializeToElement(new
        {
            type = new[] { "object", "null" },
            additionalProperties = false,
            properties = new Dictionary<string, object?>(),
            description = "No command options. Omitted/null arguments are accepted. Execution confirmation tokens are owned by the gateway."
        });

        /// <summary>
        /// Returns true with both outputs null for omitted or null arguments; on any false return,
        /// error holds validation.Message or the surfaceKind text, and validation is set.
        /// </summary>
        public static bool TryParseOpenArguments(
            JsonElement arguments,
            out string? surfaceId,
            out string? semanticKey,
            out string error,
            out ArgumentValidationError? validation)
        {
            // Outputs are reset first so every return path leaves them assigned.
            surfaceId = null;
            semanticKey = null;
            error = string.Empty;
            validation = null;
            if (arguments.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
                return true;

            validation = ArgumentReader.Object(arguments, "arguments", OpenFields);
            if (validation is not null)
            {
                error = validation.Message;
                return false;
            }
            // surfaceKind is optional, but when present it must be the exact string "twinBuilder"
            // under ordinal comparison.
            if (arguments.TryGetProperty("surfaceKind", out var kind) &&
                (kind.ValueKind != JsonValueKind.String || kind.GetString() != "twinBuilder"))
            {
                error = "surfaceKind must be exactly twinBuilder.";
                // A wrong string becomes invalidValue with the JSON-quoted actual value, for
                // example "other" gives "\"other\""; a non-string goes to
                // ArgumentReader.WrongType.
                validation = kind.ValueKind == JsonValueKind.String
                    ? new ArgumentValidationError
                    {
                        Code = "invalidValue",
                        Path = "arguments.surfaceKind",
                        Expected = "exactly twinBuilder",
                        Actual = JsonSerializer.Serialize(kind.GetString()),
                        Message = error
                    }
                    : ArgumentReader.WrongType("arguments.surfaceKind", "string", kind);
                return false;
            }
            validation = ArgumentReader.String(arguments, "surfaceId", "arguments", false);
            if (validation is not null)
            {
                error = validation.Message;
                return false;
            }
            // OptionalString yields null both when surfaceId is absent and when it is not a
            // string, for example JSON null.
            surfaceId = OptionalString(arguments, "surfaceId");
            if (string.IsNullOrWhiteSpace(surfaceId))
            {
                validation = ArgumentReader.String(arguments, "semanticKey", "arguments", false);
                if (validation is not null)
                {
                    error = validation.Message;
                    return false;
                }
            }
            semanticKey = OptionalString(arguments, "semanticKey");
            return true;
        }

        /// <summary>
        /// Null means valid; omitted or null arguments pass, and anything else is checked by
        /// ArgumentReader.Object with no field list.
        /// </summary>
        public static ArgumentValidationError? ValidateCommand(JsonElement arguments)
            => arguments.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null
                ? null
                : ArgumentReader.Object(arguments, "arguments");

        /// <summary>
        /// Int32 is tried before double, so 5 gives int 5, 5.5 gives double 5.5 and 3000000000
        /// gives double. Null and Undefined give null, and objects and arrays fall through to
        /// ToString.
        /// </summary>
        public static object? ToSemanticValue(JsonElement value)
            => value.ValueKind switch
            {
                JsonValueKind.String => value.GetString(),
                JsonValueKind.Number when value.TryGetInt32(out var int32) => int32,
                JsonValueKind.Number when value.TryGetDouble(out var number) => number,
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.Null => null,
                JsonValueKind.Undefined => null,
                _ => value.ToString()
            };

        /// <summary>
        /// The two ID lists do not overlap, so an element gets either one invoke command or a
        /// set-value schema. Unrecognized IDs come back as the same instance; recognized ones are
        /// copied with only CommandDescriptions and SetValueSchema replaced.
        /// </summary>
        public static HostInteractionElement DescribeElement(HostInteractionElement element)
        {
            var isCommand = element.ElementId is "back" or "next" or "import" or "cancel" or "finish" or "close" or "refresh";
            var isValue = element.ElementId is "inpPath" or "spatialReferenceMode" or "spatialReferenceWkid" or "existingTwinPolicy";
            if (!isCommand && !isValue) return element;
            return new HostInteractionElement
            {
                ElementId = element.ElementId,
                DisplayName = element.DisplayName,
                Description = element.Description,
                ElementType = element.ElementType,
                Mode = element.Mode,
                IsEnabled = element.IsEnabled,
                IsVisible = element.IsVisible,
                Value = element.Value,
                SupportedCommands = element.SupportedCommands,
                CommandDescriptions = isCommand
                    ? new[]
                    {
                        new HostInteractionCommand
                        {
                            CommandId = "invoke",
                            DisplayName = element.DisplayName,
                            RequiresConfirmation = element.Mode == "execute",
                            ArgumentSchema = CommandSchema
                        }
                    }
                    : null,
                SetValueSchema = isValue ? SetValueSchema(element.ElementId) : null
            };
        }

        private static JsonElement SetValueSchema(string elementId) => elementId switch
        {
            "inpPath" => JsonSerializer.SerializeToElement(new
            {
                type = new[] { "string", "null" },
                description = "Native Convert.ToString then Trim; null/blank clears the path. Otherwise the native wizard requires a fully qualified .inp path and resolves GetFullPath. File, approval and source checks remain native-owned."
            }),
            "spatialReferenceMode" => JsonSerializer.SerializeToElement(new
            {
                type = "string",
                pattern = NativeAliasPattern(false, "activeMap", "wkid", "undefined"),
                description = "Native spelling: activeMap, wkid or undefined. The native wizard removes underscores/hyphens, trims .NET whitespace and lowercases invariantly. Native availability and spatial reference resolution remain authoritative."
            }),
            "existingTwinPolicy" => JsonSerializer.SerializeToElement(new
            {
                type = new[] { "string", "null" },
                pattern = NativeAliasPattern(true, "unset", "overwrite", "append"),
                description = "Native spelling: unset, overwrite or append. Null/blank becomes unset. The native wizard removes underscores/hyphens, trims .NET whitespace and lowercases invariantly. Existing model.gdb decisions and approved target policy remain native-owned."
            }),
            _ => JsonSerializer.SerializeToElement(new
            {
                type = new[] { "number", "string", "boolean" },
                description = "The bridge preserves Int32/double/string/Boolean before native Convert.ToInt32. Doubles use native rounding; true converts to one. The converted result must be a positive Int32 and resolve through native SpatialReferenceBuilder. Conversion format/overflow and native coordinate-system validity remain native-owned; no raw numeric minimum is implied."
            })
        };

        private static string NativeAliasPattern(bool allowBlank, params string[] values)
        {
            // Uses the same whitespace set as the surfaceId pattern, plus underscore and hyphen,
            // repeated any number of times.
            const string separator = @"(?:[\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]|[_-])*";
            // 'k' also admits U+212A, the Kelvin sign, because that character lowercases to 'k'
            // under invariant rules.
            var atom = string.Join("|", values.Select(value => string.Join("[_-]*", value.Select(character =>
                char.ToLowerInvariant(character) == 'k'
                    ? "[kK\\u212a]"
                    : $"[{char.ToLowerInvariant(character)}{char.ToUpperInvariant(character)}]"))));
            return "^" + separator + "(?:" + atom + ")" + (allowBlank ? "?" : "") + separator + "$";
        }

        /// <summary>
        /// Absent properties and non-string values both yield null, so callers cannot tell them
        /// apart.
        /// </summary>
        private static string? OptionalString(JsonElement arguments, string propertyName)
            => arguments.TryGetProperty(propertyName, out var value) && value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : null;
    }
}
