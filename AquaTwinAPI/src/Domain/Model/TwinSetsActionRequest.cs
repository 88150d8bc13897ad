/*
 * Parses and validates JSON arguments for the Twin Sets create, clone, merge and delete actions,
 * and builds the matching JSON Schema. Each operation has a fixed set of accepted property names,
 * which ArgumentSchema and Parse both use. Parse first rejects unknown or repeated properties,
 * then reads each field with its JSON type checked, applies per-operation requirements and naming
 * rules, and returns either a populated request or a failure. A failure carries a message and a
 * structured validation error whose path points at arguments plus the field name.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Authorization;

namespace AquaTwinAPI.Domain.Model;

public sealed class TwinSetsActionRequest
{
    /// <summary>
    /// Accepted argument names per operation, compared ordinally, so a name differing only in case
    /// counts as unknown.
    /// </summary>
    private static readonly IReadOnlySet<string> CreateProperties = new HashSet<string>(["createMode", "typeId", "name", "useCurrentSelection", "existingTargetPolicy"], StringComparer.Ordinal);
    private static readonly IReadOnlySet<string> CloneProperties = new HashSet<string>(["typeId", "sourceName", "destinationName", "existingTargetPolicy"], StringComparer.Ordinal);
    private static readonly IReadOnlySet<string> MergeProperties = new HashSet<string>(["typeId", "sourceName", "destinationName"], StringComparer.Ordinal);
    private static readonly IReadOnlySet<string> DeleteProperties = new HashSet<string>(["typeId", "name"], StringComparer.Ordinal);
    /// <summary>
    /// Any operation string other than create, clone or merge gets the delete set.
    /// </summary>
    private static IReadOnlySet<string> Properties(string operation) => operation switch { "create" => CreateProperties, "clone" => CloneProperties, "merge" => MergeProperties, _ => DeleteProperties };
    /// <summary>
    /// Builds a closed JSON Schema object (additionalProperties false) whose properties come from
    /// the same set Parse enforces, with a per-operation required list.
    /// </summary>
    internal static JsonElement ArgumentSchema(string operation)
    {
        var propertySchema = Properties(operation).ToDictionary(name => name, name => PropertySchema(name, operation), StringComparer.Ordinal);
        // Clone and merge share one required list; delete, and any other value, require typeId and
        // name.
        string[] required = operation switch { "create" => ["createMode", "name", "existingTargetPolicy"], "clone" or "merge" => ["typeId", "sourceName", "destinationName"], _ => ["typeId", "name"] };
        var schema = new Dictionary<string, object> { ["type"] = "object", ["additionalProperties"] = false, ["properties"] = propertySchema, ["required"] = required };
        // Create only: when createMode is singleType, typeId becomes required; otherwise neither
        // typeId nor useCurrentSelection may be present, matching the checks in Parse.
        if (operation == "create") schema["allOf"] = new Dictionary<string, object>[] { new() { ["if"] = new { properties = new { createMode = new { @const = "singleType" } } }, ["then"] = new { required = new[] { "typeId" } }, ["else"] = new { not = new { anyOf = new[] { new { required = new[] { "typeId" } }, new { required = new[] { "useCurrentSelection" } } } } } } };
        return JsonSerializer.SerializeToElement(schema);
    }
    private static Dictionary<string, object> PropertySchema(string name, string operation)
    {
        // The one Boolean field; TryBool rejects a JSON null, so only true, false or omission
        // pass.
        if (name == "useCurrentSelection") return new() { ["type"] = "boolean", ["default"] = false, ["description"] = "Optional actual Boolean, only for singleType. Omission is false; supplied null is invalid. Selection remains native-owned." };
        // Every other field is a nonempty string.
        var schema = new Dictionary<string, object> { ["type"] = "string", ["minLength"] = 1 };
        if (name == "createMode") schema["enum"] = new[] { "singleType", "global", "selectionAcrossTypes" };
        else if (name == "existingTargetPolicy")
        {
            // A default is advertised only for clone, because create lists this field as required.
            schema["enum"] = new[] { "fail", "overwrite" }; if (operation == "clone") schema["default"] = "fail";
        }
        else
        {
            // Names exclude exactly . and .., plus any value containing slash, backslash, colon or
            // NUL, mirroring IsExistingCatalogName.
            schema["not"] = new { anyOf = new object[] { new { @enum = new[] { ".", ".." } }, new { pattern = @"[/\\:\u0000]" } } };
            bool createOrCloneDestination = (name == "name" && operation == "create") || (name == "destinationName" && operation == "clone");
            // New names allow a comma only at position zero: ",pumps" matches the first branch,
            // "pumps" the second and "a,b" neither, as in IsNewDestinationName.
            if (createOrCloneDestination) schema["anyOf"] = new object[] { new { pattern = "^," }, new { not = new { pattern = "," } } };
            schema["description"] = createOrCloneDestination ? "Exact nonempty storage-safe single segment, unchanged. Existing creation rules allow commas only when the first comma is at position zero. Native destination validation remains authoritative." : "Exact nonempty native catalog/type name, unchanged. Existing single-segment checks exclude dot/dotdot, slash, backslash, colon and NUL; native domain/catalog resolution remains authoritative.";
        }
        return schema;
    }
    public string CapabilityId { get; init; } = string.Empty;
    public string Operation { get; init; } = string.Empty;
    public string? CreateMode { get; init; }
    public string? TypeId { get; init; }
    public string? Name { get; init; }
    public string? SourceName { get; init; }
    public string? DestinationName { get; init; }
    public bool UseCurrentSelection { get; init; }
    public string ExistingTargetPolicy { get; init; } = "fail";
    /// <summary>
    /// Excluded from JSON; Parse copies in the token it receives, which defaults to none.
    /// </summary>
    [JsonIgnore]
    public CancellationToken CancellationToken { get; init; }
    internal static TwinSetsActionRequestParseResult Parse(string capabilityId, JsonElement arguments, CancellationToken cancellationToken = default)
    {
        // An empty operation means the capability id is not a Twin Sets action.
        var operation = TwinSetsActionIds.Operation(capabilityId);
        if (operation.Length == 0) return TwinSetsActionRequestParseResult.Invalid("Unknown Twin Sets action capability.");
        if (arguments.ValueKind != JsonValueKind.Object) return TwinSetsActionRequestParseResult.Invalid("Twin Sets action arguments must be a JSON object.", ArgumentReader.WrongType("arguments", "JSON object", arguments));
        var allowed = Properties(operation);
        var seen = new HashSet<string>(StringComparer.Ordinal);
        // Runs before any value is read: unknown names fail first, then a repeated name fails,
        // since the later lookups by name return only one of the copies.
        foreach (var property in arguments.EnumerateObject())
        {
            if (!allowed.Contains(property.Name)) return InvalidField($"Unknown or caller-authority Twin Sets argument '{property.Name}'.", property.Name, "unknown", "an accepted owned field", ArgumentReader.TypeName(property.Value));
            if (!seen.Add(property.Name)) return InvalidField($"Duplicate Twin Sets argument '{property.Name}'.", property.Name, "duplicate", "one property with this name", "duplicate property");
        }
        // Reads the fields in order and stops at the first one with the wrong JSON type, returning
        // that call's error and validation. Omitted fields come back null or false, while a
        // supplied JSON null counts as the wrong type.
        if (!TryString(arguments, "typeId", out var typeId, out var error, out var validation) || !TryString(arguments, "name", out var actionName, out error, out validation) || !TryString(arguments, "sourceName", out var sourceName, out error, out validation) || !TryString(arguments, "destinationName", out var destinationName, out error, out validation) || !TryString(arguments, "createMode", out var mode, out error, out validation) || !TryString(arguments, "existingTargetPolicy", out var policy, out error, out validation) || !TryBool(arguments, "useCurrentSelection", out var currentSelection, out error, out validation)) return TwinSetsActionRequestParseResult.Invalid(error, validation);
        // Create checks mode, name and the singleType coupling; the other operations require
        // typeId, a catalog name for delete, and for clone or merge an existing source plus a
        // destination that is new for clone and existing for merge.
        if (operation == "create")
        {
            // Both a missing and an empty createMode land here; NameFailure reports them as
            // "missing" or "empty".
            if (string.IsNullOrEmpty(mode)) return NameFailure("createMode is required.", "createMode", mode, "singleType, global, or selectionAcrossTypes");
            if (mode is not ("singleType" or "global" or "selectionAcrossTypes")) return InvalidField("createMode must be singleType, global, or selectionAcrossTypes.", "createMode", "invalidValue", "singleType, global, or selectionAcrossTypes", JsonSerializer.Serialize(mode));
            if (string.IsNullOrEmpty(actionName) || !IsNewDestinationName(actionName)) return NameFailure("name must satisfy native Twin Set creation rules and be a storage-safe single path segment.", "name", actionName, "existing new-destination single-segment rules");
            if (mode == "singleType" && string.IsNullOrEmpty(typeId)) return NameFailure("typeId is required when createMode is singleType.", "typeId", typeId, "nonempty typeId for singleType");
            // Tests for null rather than emptiness, so even an empty typeId is rejected for global
            // or selectionAcrossTypes.
            if (mode != "singleType" && typeId is not null) return InvalidField("typeId is accepted only when createMode is singleType.", "typeId", "invalidValue", "field omitted unless singleType", "supplied field");
            // Presence alone fails, so an explicit false is rejected as well.
            if (mode != "singleType" && arguments.TryGetProperty("useCurrentSelection", out _)) return InvalidField("useCurrentSelection is accepted only when createMode is singleType.", "useCurrentSelection", "invalidValue", "field omitted unless singleType", "supplied Boolean");
        }
        else { if (string.IsNullOrEmpty(typeId)) return NameFailure("typeId is required.", "typeId", typeId, "nonempty typeId"); if (operation == "delete") { if (string.IsNullOrEmpty(actionName) || !IsExistingCatalogName(actionName)) return NameFailure("name must be a native-representable single path segment.", "name", actionName, "existing catalog single-segment rules"); } else { if (string.IsNullOrEmpty(sourceName) || !IsExistingCatalogName(sourceName)) return NameFailure("sourceName must be a storage-safe existing Twin Set name.", "sourceName", sourceName, "existing catalog single-segment rules"); if (string.IsNullOrEmpty(destinationName) || (operation == "clone" ? !IsNewDestinationName(destinationName) : !IsExistingCatalogName(destinationName))) return NameFailure(operation == "clone" ? "destinationName must satisfy native Twin Set creation rules and be a storage-safe single path segment." : "destinationName must be a storage-safe existing Twin Set name.", "destinationName", destinationName, operation == "clone" ? "existing new-destination single-segment rules" : "existing catalog single-segment rules"); } }
        // Applies to every operation after the branch above, so a supplied typeId such as "a:b"
        // fails even for create with singleType.
        if (typeId is not null && !IsExistingCatalogName(typeId)) return NameFailure("typeId must be a native-representable single path segment.", "typeId", typeId, "existing catalog single-segment rules");
        var policySupplied = arguments.TryGetProperty("existingTargetPolicy", out _);
        if (operation == "create" && !policySupplied) return InvalidField("existingTargetPolicy is required for create.", "existingTargetPolicy", "missing", "fail or overwrite", "missing");
        // Omission defaults to fail; create never relies on this because it must supply the field.
        policy = policySupplied ? policy : "fail";
        // An empty string is reported with code "empty"; any other value is echoed as JSON text.
        if (policy is not ("fail" or "overwrite")) return InvalidField("existingTargetPolicy must be fail or overwrite.", "existingTargetPolicy", policy == string.Empty ? "empty" : "invalidValue", "fail or overwrite", policy == string.Empty ? "empty string" : JsonSerializer.Serialize(policy));
        if (operation is "merge" or "delete" && arguments.TryGetProperty("existingTargetPolicy", out _)) return InvalidField("existingTargetPolicy is not accepted for this action.", "existingTargetPolicy", "unknown", "field omitted for this action", "supplied field");
        // Fields the operation does not use stay null, for example SourceName for create.
        return TwinSetsActionRequestParseResult.Valid(new TwinSetsActionRequest { CapabilityId = capabilityId, Operation = operation, CreateMode = mode, TypeId = typeId, Name = actionName, SourceName = sourceName, DestinationName = destinationName, UseCurrentSelection = currentSelection, ExistingTargetPolicy = policy, CancellationToken = cancellationToken });
    }
    /// <summary>
    /// Wraps the message into a validation error whose path is arguments plus the field name,
    /// reusing the message text.
    /// </summary>
    private static TwinSetsActionRequestParseResult InvalidField(string message, string name, string code, string expected, string actual) => TwinSetsActionRequestParseResult.Invalid(message, new() { Code = code, Path = ArgumentReader.PropertyPath("arguments", name), Expected = expected, Actual = actual, Message = message });
    /// <summary>
    /// Null is reported as "missing", empty as "empty" and anything else as "invalidValue"; the
    /// rejected text is never echoed, only a fixed description.
    /// </summary>
    private static TwinSetsActionRequestParseResult NameFailure(string message, string name, string? value, string expected) => InvalidField(message, name, value is null ? "missing" : value.Length == 0 ? "empty" : "invalidValue", expected, value is null ? "missing" : value.Length == 0 ? "empty string" : "string outside the existing naming rules");
    /// <summary>
    /// Absent returns true with a null value; only a present non-string returns false.
    /// </summary>
    private static bool TryString(JsonElement root, string name, out string? value, out string error, out ArgumentValidationError? validation) { value = null; error = string.Empty; validation = null; if (!root.TryGetProperty(name, out var element)) return true; if (element.ValueKind != JsonValueKind.String) { error = $"{name} must be a string."; validation = ArgumentReader.WrongType(ArgumentReader.PropertyPath("arguments", name), "string", element); return false; } value = element.GetString(); return true; }
    /// <summary>
    /// Same contract as TryString, for Booleans: an absent property gives false and success.
    /// </summary>
    private static bool TryBool(JsonElement root, string name, out bool value, out string error, out ArgumentValidationError? validation) { value = false; error = string.Empty; validation = null; if (!root.TryGetProperty(name, out var element)) return true; if (element.ValueKind is not (JsonValueKind.True or JsonValueKind.False)) { error = $"{name} must be Boolean."; validation = ArgumentReader.WrongType(ArgumentReader.PropertyPath("arguments", name), "Boolean", element); return false; } value = element.GetBoolean(); return true; }
    /// <summary>
    /// A plain single segment: not rooted, not . or .., free of slash, backslash, colon and NUL,
    /// and equal to its own Path.GetFileName. For example "mains" passes while "a\b" and "C:" fail.
    /// </summary>
    private static bool IsExistingCatalogName(string value) => !string.IsNullOrEmpty(value) && !Path.IsPathRooted(value) && value != "." && value != ".." && value.IndexOfAny(['/', '\\', ':', '\0']) < 0 && string.Equals(Path.GetFileName(value), value, StringComparison.Ordinal);
    /// <summary>
    /// Adds the comma rule: IndexOf returns -1 when absent and 0 when first, so ",x" and "x" pass
    /// while "x,y" (comma at index 1) fails.
    /// </summary>
    private static bool IsNewDestinationName(string value) => IsExistingCatalogName(value) && value.IndexOf('\\') <= 0 && value.IndexOf('/') <= 0 && value.IndexOf(',') <= 0;
}
/// <summary>
/// Outcome of Parse: either a valid request, or an error message with an optional structured
/// validation error.
/// </summary>
internal sealed class TwinSetsActionRequestParseResult
{
    private TwinSetsActionRequestParseResult(bool isValid, TwinSetsActionRequest request, string errorMessage, ArgumentValidationError? validation = null) { IsValid = isValid; Request = request; ErrorMessage = errorMessage; Validation = validation; }
    public bool IsValid { get; }
    public TwinSetsActionRequest Request { get; }
    public string ErrorMessage { get; }
    public ArgumentValidationError? Validation { get; }
    public static TwinSetsActionRequestParseResult Valid(TwinSetsActionRequest request) => new(true, request, string.Empty);
    /// <summary>
    /// A failure carries a blank request instead of null, so Request is always set; IsValid tells
    /// which case applies.
    /// </summary>
    public static TwinSetsActionRequestParseResult Invalid(string message, ArgumentValidationError? validation = null) => new(false, new(), message, validation);
}
