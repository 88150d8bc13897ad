/*
 * Turns the JSON arguments of a host-interaction request into typed values for a water time-series
 * graph. It yields selector strings, a GraphInfo for building a new graph, and values for three
 * writable graph elements. Every read goes through WaterGraphArgumentReader, and bad input is
 * reported as an ArgumentValidationError. The same class builds JSON Schema elements for the open
 * arguments, each element value and the close command, sharing NonblankString,
 * ComparisonProperties and Setters. A second class publishes a single capability descriptor for a
 * native Water UDF workflow, whose availability comes from an optional resolver.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.HostInteraction;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.AssetModule;

namespace AquaTwinAPI.Domain.Water;

public static class WaterTimeSeriesGraphInteractionArguments
{
    public static string ReadSurfaceId(JsonElement arguments)
    {
        // Returns whatever the reader yields for "surfaceId", with no trimming or blank check
        // here.
        return WaterGraphArgumentReader.OptionalString(arguments, "surfaceId");
    }

    /// <summary>
    /// Builds the semantic selector. An explicit "semanticKey" wins, and that includes a blank
    /// string, which is not null. Otherwise both asset fields must be nonblank. For example, " Pipe
    /// " and "P1" become "Pipe:P1", while a missing or whitespace-only field gives null.
    /// </summary>
    public static string ReadSemanticKey(JsonElement arguments)
    {
        var semanticKey = WaterGraphArgumentReader.OptionalString(arguments, "semanticKey");
        // Only null falls through to generation, so an empty or blank explicit key still shadows
        // the asset-based key.
        if (semanticKey is not null)
        {
            return semanticKey;
        }

        var assetType = WaterGraphArgumentReader.OptionalString(arguments, "assetType");
        var assetId = WaterGraphArgumentReader.OptionalString(arguments, "assetId");
        return string.IsNullOrWhiteSpace(assetType) || string.IsNullOrWhiteSpace(assetId)
            ? null
            : assetType.Trim() + ":" + assetId.Trim();
    }

    /// <summary>
    /// Builds the creation GraphInfo. assetType and assetId are mandatory, and the type is parsed
    /// into the water enum before anything else is read. parameter defaults to empty and scenarios
    /// to the reader's list. The comparison fields are filled only when otherNetworkElements is an
    /// object with at least one retained assetId.
    /// </summary>
    public static GraphInfo CreateGraphInfo(JsonElement arguments)
    {
        var assetType = RequiredString(arguments, "assetType", "arguments");
        var assetId = RequiredString(arguments, "assetId", "arguments");
        // The raw assetType string is parsed here, so an unsupported type fails with the
        // "arguments.assetType" path before the GraphInfo exists.
        var parsedAssetType = WaterGraphArgumentReader.ParseWaterAssetType(assetType, "assetType", "arguments.assetType");
        var info = new GraphInfo
        {
            GraphType = GraphType.TimeSeries,
            AssetType = (int)parsedAssetType,
            AssetId = assetId,
            Parameter = WaterGraphArgumentReader.OptionalString(arguments, "parameter") ?? string.Empty,
            Scenarios = WaterGraphArgumentReader.OptionalStringArray(arguments, "scenarios")
        };

        // The ValueKind check must come first, because JsonElement.TryGetProperty throws on
        // anything that is not an object. A non-object arguments value or otherNetworkElements
        // value is simply ignored.
        if (arguments.ValueKind == JsonValueKind.Object &&
            arguments.TryGetProperty("otherNetworkElements", out var other) &&
            other.ValueKind == JsonValueKind.Object)
        {
            var ids = WaterGraphArgumentReader.OptionalStringArray(other, "assetIds");
            // With no retained IDs, the other block's assetType is never required or parsed, so a
            // malformed type there is tolerated and the comparison fields keep their defaults.
            if (ids.Count > 0)
            {
                var otherType = WaterGraphArgumentReader.ParseWaterAssetType(
                    RequiredString(other, "assetType", "arguments.otherNetworkElements"),
                    "otherNetworkElements.assetType",
                    "arguments.otherNetworkElements.assetType");
                info.CompareAssetType = (int)otherType;
                // IDs travel as one semicolon-joined string. For example, ["P1","P2"] becomes
                // "P1;P2", and duplicates the reader kept stay in the string.
                info.CompareAssetId = string.Join(";", ids);
                info.CompareParameter =
                    WaterGraphArgumentReader.OptionalString(other, "parameter") ?? string.Empty;
            }
        }

        return info;
    }

    /// <summary>
    /// Reads the value for the "parameter" element. The reader enforces a string, and the hint text
    /// is returned to the caller on failure.
    /// </summary>
    public static string ReadParameterValue(JsonElement value)
    {
        return WaterGraphArgumentReader.RequiredStringValue(
            value,
            "parameter",
            "Use a string from this graph's availableParameters. The native setter checks availability and refreshes the chart.");
    }

    /// <summary>
    /// Reads the "checkedScenarios" element value as a string array. Per the schema text, an empty
    /// array is passed through rather than rejected.
    /// </summary>
    public static List<string> ReadCheckedScenarios(JsonElement value)
    {
        return WaterGraphArgumentReader.StringArrayValue(
            value,
            "checkedScenarios",
            "scenario array",
            "Supply an array using availableScenarios. Native code retains current-scenario inclusion and model-run-file checks.");
    }

    /// <summary>
    /// Unlike CreateGraphInfo, this keeps assetType as a raw string with no enum parsing and no
    /// requirement. A missing type or parameter becomes empty, so type checks are left to the
    /// native setter.
    /// </summary>
    public static WaterTimeSeriesGraphOtherNetworkElementsState ReadOtherNetworkElements(JsonElement value)
    {
        // Any non-object, including a missing value, fails with "wrongType". Raw reports the
        // literal JSON, or "missing".
        if (value.ValueKind != JsonValueKind.Object)
        {
            throw WaterGraphArgumentReader.Failure(new ArgumentValidationError
            {
                Code = "wrongType",
                Path = "value",
                Expected = "otherNetworkElements object",
                Actual = Raw(value),
                Message = "otherNetworkElements value must be an object.",
                Hint = "Supply assetIds, assetType and optional parameter. No retained IDs clears comparisons before native type/parameter checks; Enabled is ignored."
            });
        }

        return new WaterTimeSeriesGraphOtherNetworkElementsState
        {
            AssetType = WaterGraphArgumentReader.OptionalString(value, "assetType") ?? string.Empty,
            AssetIds = WaterGraphArgumentReader.OptionalStringArray(value, "assetIds"),
            Parameter = WaterGraphArgumentReader.OptionalString(value, "parameter") ?? string.Empty
        };
    }

    /// <summary>
    /// Builds the error for an element ID the caller cannot act on. With command set, only "close"
    /// is expected. Otherwise the expected text lists the setter IDs, e.g. "parameter,
    /// checkedScenarios, otherNetworkElements". The ID is JSON-serialized, so it appears quoted and
    /// escaped.
    /// </summary>
    public static ArgumentValidationError DescribeUnknownElement(string id, bool command, string message)
    {
        return new ArgumentValidationError
        {
            Code = "unknown",
            Path = "elementId",
            Expected = command ? "close" : string.Join(", ", Setters),
            Actual = JsonSerializer.Serialize(id),
            Message = message,
            Hint = "Read the current graph session and use an exact supported elementId; other elements are view-only."
        };
    }

    /// <summary>
    /// Gives the value schema for each writable element, and null for any other ID. The null lets
    /// callers treat the element as having no setter.
    /// </summary>
    public static JsonElement? GetValueSchema(string id)
    {
        return id switch
        {
            "parameter" => JsonSerializer.SerializeToElement(new
            {
                type = "string",
                pattern = @"[^\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]",
                description =
                    "Raw value, without wrapper unwrapping. Trimmed nonblank string from availableParameters. Native combo lookup, parameter selection and RefreshChart remain authoritative."
            }),
            "checkedScenarios" => JsonSerializer.SerializeToElement(new
            {
                type = "array",
                items = new { description = "Prefer a current scenario string. Nonstrings/blanks are dropped; retained strings are trimmed." },
                description =
                    "Raw array; no wrapper unwrapping. Reader preserves retained order/duplicates. Native setter deduplicates case-insensitively, includes currentScenario, checks model-run-file availability, updates checks and refreshes. Empty array retains the current scenario."
            }),
            "otherNetworkElements" => JsonSerializer.SerializeToElement(new
            {
                type = "object",
                properties = ComparisonProperties(),
                description =
                    "Exact-case fields, last exact duplicate wins; extras including Enabled are ignored. Optional nonstring type/parameter become empty; nonarray assetIds becomes empty. IDs drop nonstrings/blanks and trim, preserving duplicates in transport. Empty retained IDs clears before native enum/parameter checks. Nonempty IDs use native supported enum syntax, deduplication, asset loading and current parameter availability. Native comparison changes can precede parameter failure; no atomicity or no-effect guarantee is added."
            }),
            _ => null
        };
    }

    /// <summary>
    /// Only "close" has a command, and it exposes one "invoke" entry that needs no confirmation.
    /// Every other ID gets null instead of an empty list.
    /// </summary>
    public static IReadOnlyList<HostInteractionCommand> DescribeCommand(string id)
    {
        return id != "close"
            ? null
            : new[]
            {
                new HostInteractionCommand
                {
                    CommandId = "invoke",
                    DisplayName = "Close",
                    RequiresConfirmation = false,
                    ArgumentSchema = JsonSerializer.SerializeToElement(new
                    {
                        description =
                            "Arguments are ignored. Existing View-mode close closes the form and unregisters/removes the interaction after native form lookup and UI dispatch/cancellation. No execute authorization requirement is introduced."
                    })
                }
            };
    }

    /// <summary>
    /// Builds the schema for opening a graph. Top-level properties only describe the selectors. The
    /// anyOf lets a request match the creation shape, a nonblank surfaceId, or a nonblank
    /// semanticKey, which mirrors the attach-then-create order described in the text.
    /// </summary>
    private static JsonElement BuildOpenSchema()
    {
        // The creation branch requires assetType and assetId. The other fields carry descriptions
        // only, matching CreateGraphInfo, which tolerates any kind for them.
        var createSchema = new
        {
            type = "object",
            required = new[] { "assetType", "assetId" },
            properties = new
            {
                assetType = WaterGraphArgumentReader.AssetTypeSchema,
                assetId = NonblankString,
                parameter = new
                {
                    description =
                        "Optional raw string; nonstrings become empty. Native graph Init selects its existing parameter/default."
                },
                scenarios = new
                {
                    description =
                        "Prefer an array of current scenario strings. Nonarrays become empty; members drop nonstrings/blanks and trim, retaining order/duplicates. Native graph loading remains authoritative."
                },
                otherNetworkElements = new
                {
                    properties = ComparisonProperties(),
                    @if = new
                    {
                        type = "object",
                        required = new[] { "assetIds" },
                        properties = new
                        {
                            assetIds = new
                            {
                                type = "array",
                                items = NonblankString
                            }
                        }
                    },
                    then = new
                    {
                        required = new[] { "assetType" },
                        properties = new
                        {
                            assetType = WaterGraphArgumentReader.AssetTypeSchema
                        }
                    },
                    description =
                        "Nonobjects or no retained IDs are ignored on creation. assetType is consumed only for retained IDs; optional parameter stays raw or becomes empty. Native graph owns asset lookup/loading."
                }
            }
        };

        return JsonSerializer.SerializeToElement(new
        {
            type = "object",
            properties = new
            {
                surfaceId = new
                {
                    description =
                        "Optional raw string selector; nonstrings become absent. Native resolver trims and gives nonblank surfaceId precedence."
                },
                semanticKey = new
                {
                    description =
                        "Optional raw string selector; nonstrings become absent and generate trimmed assetType:assetId when both are nonblank. Explicit blank string shadows auto-generation. Native resolver trims and compares case-insensitively when no nonblank surfaceId."
                }
            },
            anyOf = new object[]
            {
                createSchema,
                new
                {
                    required = new[] { "surfaceId" },
                    properties = new
                    {
                        surfaceId = NonblankString
                    }
                },
                new
                {
                    required = new[] { "semanticKey" },
                    properties = new
                    {
                        semanticKey = NonblankString
                    }
                }
            },
            description =
                "UI dispatch/cancellation precedes attachment, then creation. Successful attachment bypasses creation fields, including malformed ones; selectors must resolve a current attachable graph. If attachment fails, creation requires assetType then assetId before native enum parsing. Exact-case lookup, ignored extras and last exact duplicates retain their behavior. Schema describes attach-or-create shapes, not native existence/readiness or guaranteed selector resolution. No unconditional creation requirement or new lifecycle policy."
        });
    }

    /// <summary>
    /// Returns a new anonymous object on each call. It is shared by the otherNetworkElements value
    /// schema and the creation schema, so edits here change both.
    /// </summary>
    private static object ComparisonProperties()
    {
        return new
        {
            assetType = new
            {
                description =
                    "Prefer Junction, Tank, Reservoir, Pump, Valve or Pipe; native supported numeric strings/enum syntax remain. Creation consumes this only with retained IDs; setter preserves raw string or empty for native checks."
            },
            assetIds = new
            {
                description =
                    "Prefer string array of existing native IDs. Nonarrays become empty; nonstring/blank entries are dropped and retained strings trimmed."
            },
            parameter = new
            {
                description =
                    "Optional raw parameter string; nonstrings become empty. Native setter retains the prior parameter for blank and checks availability after its existing comparison updates."
            }
        };
    }

    /// <summary>
    /// Wraps the reader's required-string check with fixed hints. The parent argument sets the
    /// reported path prefix, e.g. "arguments" or "arguments.otherNetworkElements".
    /// </summary>
    private static string RequiredString(JsonElement arguments, string name, string parent)
    {
        return WaterGraphArgumentReader.RequiredString(
            arguments,
            name,
            parent,
            "Supply an actual string. Graph creation trims it; successful existing-graph attachment bypasses creation arguments.",
            "Supply a JSON object with creation fields or selectors from current visible surfaces; attachment is attempted before creation.");
    }

    private static string Raw(JsonElement value)
    {
        // JsonElement.GetRawText throws on Undefined, which is what an absent property or a
        // default element holds, so that case is reported as "missing".
        return value.ValueKind == JsonValueKind.Undefined ? "missing" : value.GetRawText();
    }

    /// <summary>
    /// These are the element IDs that have value schemas in GetValueSchema. DescribeUnknownElement
    /// lists them in this order.
    /// </summary>
    private static readonly string[] Setters = new[] { "parameter", "checkedScenarios", "otherNetworkElements" };
    private static readonly object NonblankString = new
    {
        type = "string",
        pattern = @"[^\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]"
    };

    /// <summary>
    /// Static initializers run in textual order, so this property must stay below NonblankString.
    /// BuildOpenSchema reads that field, and moving this line above it would serialize a null
    /// pattern object.
    /// </summary>
    public static JsonElement OpenSchema { get; } = BuildOpenSchema();
}

/// <summary>
/// Publishes one HostInteraction capability descriptor. Runtime availability comes from an injected
/// resolver, while the definitions listing always reports Available.
/// </summary>
public sealed class WaterUdfNativeInteractionCapabilityProvider
    : ICapabilityProvider, ICapabilityDefinitionProvider
{
    public const string CapabilityId = "water.udf.native.open";

    /// <summary>
    /// This stays null when the parameterless constructor is used. GetCapabilities treats that as
    /// always available.
    /// </summary>
    private readonly Func<CapabilityAvailability> _availabilityResolver;

    public WaterUdfNativeInteractionCapabilityProvider()
    {
    }

    public WaterUdfNativeInteractionCapabilityProvider(
        Func<CapabilityAvailability> availabilityResolver)
    {
        // A null resolver is rejected here. Leaving out availability control means using the
        // parameterless constructor instead.
        _availabilityResolver = availabilityResolver
            ?? throw new ArgumentNullException(nameof(availabilityResolver));
    }

    public IReadOnlyList<CapabilityInfo> GetCapabilities()
    {
        // Both a missing resolver and a resolver that returns null fall back to Available.
        return CreateCapabilities(_availabilityResolver?.Invoke()
            ?? CapabilityAvailability.Available());
    }

    /// <summary>
    /// Ignores the resolver, so the definitions listing always reports the capability as Available.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions()
    {
        return CreateCapabilities(CapabilityAvailability.Available());
    }

    /// <summary>
    /// Returns a new one-element array on each call, so callers get a separate descriptor each
    /// time. Only the availability differs between the two public getters.
    /// </summary>
    private static IReadOnlyList<CapabilityInfo> CreateCapabilities(
        CapabilityAvailability availability)
    {
        return new[]
        {
            new CapabilityInfo
            {
                SchemaVersion = "2026-10-13",
                CapabilityId = CapabilityId,
                DisplayName = "Open native Water UDF workflow",
                Description =
                    "Open the native UDF Zone, Sequence, Zone Options, or Batch Run surface through stable semantic controls. Commands reuse the production save, discard, run-all, apply-to-other-zones, and batch-run paths and can capture the visible dialog as PNG evidence.",
                Lane = CapabilityLane.HostInteraction,
                Domain = { "water", "udf", "ui" },
                ObjectType = "waterUdfNativeDialog",
                Licenses = { "Water" },
                HostMode = { "arcgis" },
                InteractionKind = "semanticUi",
                Risk = CapabilityRisk.HostView,
                RequiresApproval = true,
                Availability = availability,
                ArgumentSchema = WaterUdfNativeInteractionArguments.OpenSchema,
                Examples =
                {
                    new CapabilityExample
                    {
                        // The examples are JSON strings embedded as-is, selecting the zone,
                        // sequence and batchRun surfaces.
                        Label = "Open UDF zone",
                        ArgumentsJson = "{\"surface\":\"zone\",\"zoneName\":\"ZONE1\"}"
                    },
                    new CapabilityExample
                    {
                        Label = "Open UDF sequence",
                        ArgumentsJson =
                            "{\"surface\":\"sequence\",\"zoneName\":\"ZONE1\",\"sequenceName\":\"SEQ1\"}"
                    },
                    new CapabilityExample
                    {
                        Label = "Open UDF batch run",
                        ArgumentsJson = "{\"surface\":\"batchRun\"}"
                    }
                }
            }
        };
    }
}
