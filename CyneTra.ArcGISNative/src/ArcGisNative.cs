/*
 * Converts JSON tool-call arguments into values for ArcGIS geoprocessing calls and wraps every
 * outcome in one result shape. ArcGisBridge builds a positional argument array either from "args"
 * directly or from named "parameters" placed by the execution order that ArcGisBridgeCatalog
 * derives from tool metadata. Single-key {"ref": ...} objects are resolved through a caller
 * callback, and arrays of arrays become value-table text. ArcGisBridgeArguments checks a JSON
 * object against an optional schema and offers typed accessors. Validation problems are thrown as
 * ArcGisBridgeException, which InvokeAsync turns into a "bridgeFailed" result instead of letting
 * them escape.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace CyneTra.ArcGISNative
{
    /// <summary>
    /// Every member defaults to null, so an update can carry any subset of progress percentage,
    /// progress text and message.
    /// </summary>
    public sealed record ArcGisNativeUpdate(
        int? Progress = null,
        string? ProgressMessage = null,
        ArcGisNativeMessage? Message = null);

    public static class ArcGisBridge
    {
        /// <summary>
        /// A result returned by the delegate passes through unchanged; any exception, including one
        /// thrown synchronously by the delegate itself, becomes a "bridgeFailed" result. The catch
        /// order matters, because the final Exception clause would otherwise also absorb
        /// ArcGisBridgeException and lose its phase and code.
        /// </summary>
        public static async Task<ArcGisBridgeResult> InvokeAsync(string tool, Func<Task<ArcGisBridgeResult>> invoke)
        {
            try
            {
                return await invoke().ConfigureAwait(false);
            }
            catch (ArcGisBridgeException error)
            {
                // Keeps the phase and code chosen where the exception was raised, for example
                // "conversion" and "invalidArguments" from Conversion.
                return Failure(tool, error.Phase, error.Code, error.Message);
            }
            catch (OperationCanceledException error)
            {
                // Cancellation here gets the same phase and code as any other failure; the
                // "cancelled" status only comes from Native when the native result reports it.
                return Failure(tool, "invocation", "nativeResultUnavailable", error.Message);
            }
            catch (Exception error)
            {
                return Failure(tool, "invocation", "nativeResultUnavailable", error.Message);
            }
        }

        /// <summary>
        /// Canceled is tested before failed, so a native result flagged as both reports
        /// "cancelled"; any other result counts as "succeeded".
        /// </summary>
        public static ArcGisBridgeResult Native(string tool, ArcGisNativeResult native) =>
            new(tool, native.IsCanceled ? "cancelled" : native.IsFailed ? "failed" : "succeeded", native, null, null);

        public static ArcGisBridgeResult Success(string tool, object result) => new(tool, "succeeded", null, result, null);

        /// <summary>
        /// Uses status "failed" with a null error field, unlike Failure. The exception's type name,
        /// message and HResult go into the result payload instead.
        /// </summary>
        public static ArcGisBridgeResult NativeFailure(string tool, Exception error) =>
            new(tool, "failed", null, new
            {
                error = new
                {
                    type = error.GetType().FullName,
                    message = error.Message,
                    hResult = error.HResult
                }
            }, null);

        /// <summary>
        /// Only this factory produces "bridgeFailed"; a native result can still be attached when
        /// one exists.
        /// </summary>
        public static ArcGisBridgeResult Failure(string tool, string phase, string code, string message, ArcGisNativeResult? native = null) =>
            new(tool, "bridgeFailed", native, null, new ArcGisBridgeError(phase, code, message));

        /// <summary>
        /// Exactly one of "args" (an array) or "parameters" (an object) is accepted. Positional
        /// values are converted in order without consulting metadata, so they still work when order
        /// is null.
        /// </summary>
        public static object?[] Arguments(
            JsonElement arguments,
            IReadOnlyList<string>? order,
            Func<string, object?> resolveReference,
            Func<object?, string?>? formatNativeValue = null)
        {
            if (arguments.ValueKind != JsonValueKind.Object) throw Conversion("Arguments must be an object.");
            var positional = arguments.TryGetProperty("args", out var args);
            var named = arguments.TryGetProperty("parameters", out var parameters);
            // When neither key is present, control falls through to the check below, which rejects
            // the call.
            if (positional && named) throw Conversion("Supply either args or parameters.");
            if (positional)
            {
                if (args.ValueKind != JsonValueKind.Array) throw Conversion("args must be an array.");
                return args.EnumerateArray().Select(value => Value(value, resolveReference, formatNativeValue)).ToArray();
            }

            if (!named || parameters.ValueKind != JsonValueKind.Object) throw Conversion("Supply parameters as an object or args as an array.");
            // A null order means the catalog has no usable order for the tool: it is unknown, or
            // its schema is marked unavailable with no parameters.
            if (order is null) throw Conversion("Named parameter order is unavailable; use positional args.");
            // Names are matched case-insensitively, so "In_Features" and "in_features" in one
            // request count as a duplicate, and either spelling matches the catalog's name.
            var supplied = new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);
            foreach (var property in parameters.EnumerateObject())
            {
                if (!order.Contains(property.Name, StringComparer.OrdinalIgnoreCase)) throw Conversion($"Unknown parameter: {property.Name}");
                if (!supplied.TryAdd(property.Name, property.Value)) throw Conversion($"Duplicate parameter: {property.Name}");
            }

            // The result is trimmed after the highest supplied index. Example: order [a, b, c, d]
            // with a and c supplied gives values [va, null, vc, null], last = 2, and the returned
            // array [va, null, vc]. An empty parameters object returns an empty array.
            var last = -1;
            var values = new object?[order.Count];
            for (var index = 0; index < order.Count; index++)
            {
                if (supplied.TryGetValue(order[index], out var value))
                {
                    values[index] = Value(value, resolveReference, formatNativeValue);
                    last = index;
                }
            }
            // Omitted parameters deliberately terminate the positional array. This preserves the execution metadata
            // order for later nulls while allowing ArcGIS Pro to apply the tool's remaining defaults.
            return values.Take(last + 1).ToArray();
        }

        /// <summary>
        /// Numbers become long when TryGetInt64 accepts them and double otherwise, so 3 yields 3L
        /// and 3.5 yields 3.5. An object counts as a reference only when its sole property is a
        /// string "ref"; {"ref": 5} or {"ref": "x", "y": 1} becomes a structured value instead.
        /// Clone keeps that element usable after its source JsonDocument is disposed.
        /// </summary>
        public static object? Value(JsonElement value, Func<string, object?> resolveReference, Func<object?, string?>? formatNativeValue = null) =>
            value.ValueKind switch
            {
                JsonValueKind.Null => null,
                JsonValueKind.String => value.GetString(),
                JsonValueKind.Number => value.TryGetInt64(out var integer) ? integer : value.GetDouble(),
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.Array => Collection(value, resolveReference, formatNativeValue),
                JsonValueKind.Object when value.EnumerateObject().Count() == 1 && value.TryGetProperty("ref", out var reference) && reference.ValueKind == JsonValueKind.String => resolveReference(reference.GetString()!),
                JsonValueKind.Object => new ArcGisBridgeStructuredValue(value.Clone()),
                _ => throw Conversion("Unsupported JSON value.")
            };

        /// <summary>
        /// A flat array becomes a List&lt;object?&gt; of converted items, and an empty array counts
        /// as flat. When every item is an array, the result is one string. A mix of arrays and
        /// non-arrays is rejected.
        /// </summary>
        private static object? Collection(
            JsonElement value,
            Func<string, object?> resolveReference,
            Func<object?, string?>? formatNativeValue) =>
            // A single-dimension array remains a multivalue parameter. An array of arrays is a collection of rows, not
            // an independent dimension; the native multidimensional value-table wire form is space-delimited cells
            // inside quoted rows separated by semicolons.
            value.EnumerateArray().Any(item => item.ValueKind == JsonValueKind.Array)
                ? value.EnumerateArray().All(item => item.ValueKind == JsonValueKind.Array)
                    ? string.Join(";", value.EnumerateArray().Select(row => string.Join(" ", row.EnumerateArray().Select(cell =>
                    {
                        // Each cell is converted through Value and then formatNativeValue. When
                        // that formatter is absent or returns null, the invariant-culture text is
                        // used, and a null cell becomes an empty string.
                        var native = formatNativeValue?.Invoke(Value(cell, resolveReference, formatNativeValue))
                            ?? Convert.ToString(Value(cell, resolveReference, formatNativeValue), System.Globalization.CultureInfo.InvariantCulture)
                            ?? "";
                        // Cells are single-quoted with embedded quotes doubled. Example: [["a b",
                        // 1], ["it's", true]] becomes 'a b' '1';'it''s' 'True'.
                        return $"'{native.Replace("'", "''", StringComparison.Ordinal)}'";
                    }))))
                    : throw Conversion("Value-table rows must all be arrays.")
                : value.EnumerateArray().Select(item => Value(item, resolveReference, formatNativeValue)).ToList<object?>();

        /// <summary>
        /// All argument and metadata validation failures in this file share phase "conversion" and
        /// code "invalidArguments".
        /// </summary>
        public static ArcGisBridgeException Conversion(string message) => new("conversion", "invalidArguments", message);
    }

    /// <summary>
    /// Carries the phase and code that InvokeAsync and Describe copy into an ArcGisBridgeError.
    /// </summary>
    public sealed class ArcGisBridgeException : Exception
    {
        public ArcGisBridgeException(string phase, string code, string message) : base(message)
        {
            Phase = phase;
            Code = code;
        }

        public string Phase { get; }
        public string Code { get; }
    }

    public sealed class ArcGisBridgeArguments
    {
        /// <summary>
        /// Keys are case-sensitive here, unlike the case-insensitive matching in
        /// ArcGisBridge.Arguments.
        /// </summary>
        private readonly Dictionary<string, JsonElement> _values = new(StringComparer.Ordinal);

        public ArcGisBridgeArguments(JsonElement json, JsonElement? schema = null)
        {
            if (json.ValueKind != JsonValueKind.Object) throw ArcGisBridge.Conversion("Arguments must be an object.");
            // JsonElement enumeration exposes repeated property names, so duplicates are caught
            // here rather than silently overwritten.
            foreach (var property in json.EnumerateObject())
                if (!_values.TryAdd(property.Name, property.Value)) throw ArcGisBridge.Conversion($"Duplicate argument: {property.Name}");

            // With no schema, any names are accepted and only the typed accessors check the
            // values.
            if (schema is null) return;
            var schemaValue = schema.Value;
            // The schema must contain "properties" and "required"; GetProperty throws
            // KeyNotFoundException, not a conversion error, when either is missing.
            var properties = schemaValue.GetProperty("properties");
            foreach (var (name, value) in _values)
            {
                if (!properties.TryGetProperty(name, out var definition)) throw ArcGisBridge.Conversion($"Unknown argument: {name}");
                // A definition without "type" accepts any value, and an unrecognised type name
                // also passes through the default arm.
                if (!definition.TryGetProperty("type", out var typeValue)) continue;
                var type = typeValue.GetString();
                // "integer" requires Int32 range, so 3000000000 fails. "number" rejects any value
                // that does not read as a finite double.
                var valid = type switch
                {
                    "string" => value.ValueKind == JsonValueKind.String,
                    "number" => value.ValueKind == JsonValueKind.Number && value.TryGetDouble(out var number) && double.IsFinite(number),
                    "integer" => value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out _),
                    "boolean" => value.ValueKind is JsonValueKind.True or JsonValueKind.False,
                    "array" => value.ValueKind == JsonValueKind.Array,
                    "object" => value.ValueKind == JsonValueKind.Object,
                    _ => true
                };
                if (!valid) throw ArcGisBridge.Conversion($"{name} must be a JSON {typeValue.GetString()}.");
            }
            // Presence is the only requirement, so an explicit JSON null satisfies a required
            // argument.
            foreach (var required in schemaValue.GetProperty("required").EnumerateArray())
                if (!_values.ContainsKey(required.GetString()!)) throw ArcGisBridge.Conversion($"{required.GetString()} is required.");
        }

        public bool Has(string name) => _values.ContainsKey(name);

        public JsonElement Get(string name) =>
            _values.TryGetValue(name, out var value) ? value : throw ArcGisBridge.Conversion($"{name} is required.");

        /// <summary>
        /// The fallback applies only when the name is missing. A present non-string value still
        /// throws, and a missing name with no fallback throws "is required" from Get.
        /// </summary>
        public string Text(string name, string? fallback = null)
        {
            if (!Has(name) && fallback is not null) return fallback;
            if (Get(name).ValueKind != JsonValueKind.String) throw ArcGisBridge.Conversion($"{name} must be a string.");
            return Get(name).GetString()!;
        }

        /// <summary>
        /// Number, Integer and Boolean return the fallback only for a missing name; a present null
        /// or a value of the wrong kind throws.
        /// </summary>
        public double Number(string name, double fallback = 0)
        {
            if (!Has(name)) return fallback;
            if (Get(name).ValueKind != JsonValueKind.Number || !Get(name).TryGetDouble(out var value) || !double.IsFinite(value)) throw ArcGisBridge.Conversion($"{name} must be a finite number.");
            return value;
        }

        public int Integer(string name, int fallback = 0)
        {
            if (!Has(name)) return fallback;
            if (Get(name).ValueKind != JsonValueKind.Number || !Get(name).TryGetInt32(out var value)) throw ArcGisBridge.Conversion($"{name} must be an integer.");
            return value;
        }

        public bool Boolean(string name, bool fallback = false)
        {
            if (!Has(name)) return fallback;
            if (Get(name).ValueKind is not (JsonValueKind.True or JsonValueKind.False)) throw ArcGisBridge.Conversion($"{name} must be a boolean.");
            return Get(name).GetBoolean();
        }

        /// <summary>
        /// There is no fallback, so a missing name throws "is required". The elements are copied
        /// into a new array.
        /// </summary>
        public JsonElement[] Array(string name)
        {
            if (Get(name).ValueKind != JsonValueKind.Array) throw ArcGisBridge.Conversion($"{name} must be an array.");
            return Get(name).EnumerateArray().ToArray();
        }
    }

    public sealed class ArcGisBridgeCatalog
    {
        /// <summary>
        /// Tools are keyed by toolId with ordinal comparison. Each element is cloned so it stays
        /// valid after Load disposes its document.
        /// </summary>
        private readonly Dictionary<string, JsonElement> _tools;
        public string? Version { get; }

        /// <summary>
        /// Composes a fixed catalog file location under the local application data folder.
        /// </summary>
        public static string DefaultPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Evrelor", "AquaTwin", "ArcGISGeoprocessing", "catalog-v2.json");

        public ArcGisBridgeCatalog(JsonElement catalog)
        {
            _tools = new Dictionary<string, JsonElement>(StringComparer.Ordinal);
            // catalogVersion is optional, but when it is present GetString throws unless it is a
            // JSON string or null.
            Version = catalog.TryGetProperty("catalogVersion", out var v) ? v.GetString() : null;
            foreach (var tool in catalog.GetProperty("tools").EnumerateArray())
            {
                var id = tool.GetProperty("toolId").GetString()!;
                if (!_tools.TryAdd(id, tool.Clone())) throw new InvalidDataException($"Duplicate tool metadata: {id}");
            }
        }

        public static ArcGisBridgeCatalog Load(string path)
        {
            // Disposing the document straight after construction works because the constructor
            // clones every tool element it keeps.
            using var document = JsonDocument.Parse(File.ReadAllBytes(path));
            return new ArcGisBridgeCatalog(document.RootElement);
        }

        /// <summary>
        /// An exact toolId match wins; otherwise the first tool whose nativeName matches ordinally
        /// is used. The cast to a nullable type lets FirstOrDefault return null rather than a
        /// default JsonElement.
        /// </summary>
        private JsonElement? Find(string name) =>
            _tools.TryGetValue(name, out var tool) ? tool :
            _tools.Values.Cast<JsonElement?>().FirstOrDefault(item => item!.Value.TryGetProperty("nativeName", out var nativeName) && string.Equals(nativeName.GetString(), name, StringComparison.Ordinal));

        /// <summary>
        /// Returns parameter names sorted by executionIndex. A tool with no parameters that is not
        /// marked unavailable returns an empty list, so any named parameter supplied for it is
        /// rejected as unknown.
        /// </summary>
        public IReadOnlyList<string>? Order(string name)
        {
            var tool = Find(name);
            if (tool is null) return null;
            var parameters = tool.Value.GetProperty("schema").GetProperty("parameters").EnumerateArray()
                .OrderBy(item => item.GetProperty("executionIndex").GetInt32()).ToArray();
            if (parameters.Length == 0 && tool.Value.GetProperty("schema").TryGetProperty("status", out var status) && status.GetString() == "unavailable") return null;
            // After sorting, the indexes must be exactly 0 to n-1. For example, [0, 1, 3] fails at
            // position 2, and [0, 0, 1] fails at position 1.
            for (var index = 0; index < parameters.Length; index++)
                if (parameters[index].GetProperty("executionIndex").GetInt32() != index)
                    throw ArcGisBridge.Conversion("Parameter metadata has an incomplete execution order; use positional args.");
            var names = parameters.Select(item => item.GetProperty("name").GetString()!).ToArray();
            // Distinctness is checked case-insensitively because Arguments matches names
            // case-insensitively.
            return names.Distinct(StringComparer.OrdinalIgnoreCase).Count() == names.Length ? names : throw ArcGisBridge.Conversion("Parameter metadata has duplicate names; use positional args.");
        }

        /// <summary>
        /// An unknown tool throws a "description" error. An order error does not throw; it is
        /// reported as invocation.metadataError, with namedConversionAvailable set to false.
        /// </summary>
        public object Describe(string name)
        {
            var tool = Find(name) ?? throw new ArcGisBridgeException("description", "metadataUnavailable", "Tool metadata is unavailable. Positional invocation remains available.");
            var schema = tool.GetProperty("schema");
            IReadOnlyList<string>? order = null;
            ArcGisBridgeError? error = null;
            try { order = Order(name); } catch (ArcGisBridgeException ex) { error = new ArcGisBridgeError(ex.Phase, ex.Code, ex.Message); }
            return new
            {
                toolId = tool.GetProperty("toolId"),
                nativeName = tool.GetProperty("nativeName"),
                displayName = tool.GetProperty("displayName"),
                catalogVersion = Version,
                parameters = schema.GetProperty("parameters").EnumerateArray().Select(item =>
                {
                    // Each field read with GetProperty must exist in the metadata, or
                    // KeyNotFoundException escapes. hasDefaultValue is false when the default has
                    // no "value" or it is null.
                    return new
                    {
                        name = item.GetProperty("name"),
                        executionIndex = item.GetProperty("executionIndex"),
                        displayName = NativeValue(item, "displayName"),
                        direction = item.GetProperty("direction"),
                        parameterType = item.GetProperty("parameterType"),
                        dataType = item.GetProperty("dataType").GetProperty("raw"),
                        multiValue = item.GetProperty("multiValue"),
                        @default = new
                        {
                            hasDefaultValue = item.GetProperty("default").TryGetProperty("value", out var defaultValue) && defaultValue.ValueKind != JsonValueKind.Null,
                            defaultValue = NativeValue(item.GetProperty("default"), "value")
                        },
                        defaultEnvironment = NativeValue(item, "defaultEnvironment"),
                        requirements = item.GetProperty("requirements"),
                        valueTable = item.GetProperty("valueTable")
                    };
                }).ToArray(),
                requirements = schema.GetProperty("requirements"),
                help = schema.GetProperty("help"),
                invocation = new
                {
                    positionalInvocationAvailable = true,
                    namedConversionAvailable = order is not null,
                    metadataError = error
                },
                directGpSchema = ArcGisBridgeTools.DirectGpSchema,
                outputSchema = ArcGisBridgeTools.OutputSchema
            };
        }

        /// <summary>
        /// Unwraps an object that has a "value" property to that inner value, so {"value": "Input"}
        /// yields "Input". Any other value is returned as is, and a missing field gives null.
        /// </summary>
        private static JsonElement? NativeValue(JsonElement item, string field)
        {
            if (!item.TryGetProperty(field, out var wrapped)) return null;
            return wrapped.ValueKind == JsonValueKind.Object && wrapped.TryGetProperty("value", out var value) ? value : wrapped;
        }

        /// <summary>
        /// Filters by case-insensitive substring of toolId only (nativeName and displayName are not
        /// searched), then sorts ordinally by toolId and pages with Skip and Take.
        /// </summary>
        public object[] Discover(string? query, int offset, int limit) =>
            _tools.Values.Where(tool => query is null || tool.GetProperty("toolId").GetString()!.Contains(query, StringComparison.OrdinalIgnoreCase))
                .OrderBy(tool => tool.GetProperty("toolId").GetString(), StringComparer.Ordinal).Skip(offset).Take(limit)
                .Select(tool => new { toolId = tool.GetProperty("toolId"), displayName = tool.GetProperty("displayName"), nativeName = tool.GetProperty("nativeName"), category = "geoprocessing" }).ToArray<object>();

        /// <summary>
        /// Applies the same filter as Discover, so it counts the matching tools before paging.
        /// </summary>
        public int Count(string? query) => _tools.Values.Count(tool => query is null || tool.GetProperty("toolId").GetString()!.Contains(query, StringComparison.OrdinalIgnoreCase));
    }
}
