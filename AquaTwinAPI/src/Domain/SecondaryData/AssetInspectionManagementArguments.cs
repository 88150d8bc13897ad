/*
 * Supplies argument schemas and root validation for inspection management capabilities. GetSchema
 * sends the two name-based capabilities to a schema built from the shared inspection name schema
 * and sends four runner capabilities to a fixed blocked schema. Any other id gets null.
 * ValidateEnvelope accepts omitted arguments, reports non-object roots through DescribeRoot, and
 * otherwise checks the object's field names against Fields through CaseInsensitiveObject.
 */
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;

namespace AquaTwinAPI.Domain.SecondaryData;

public static class AssetInspectionManagementArguments
{
    /// <summary>
    /// Ids are matched exactly and case-sensitively by the switch. An unmatched id yields null
    /// rather than an error, so callers must treat null as "no schema from this class".
    /// </summary>
    internal static JsonElement? GetSchema(string capabilityId) => capabilityId switch
    {
        "asset.inspection.active.set" or "asset.inspection.delete" => NameSchema,
        "asset.inspection.activeStatus.refresh.run" or "asset.inspection.clear.run" or
        "asset.inspection.direction.reverse.run" or "asset.inspection.split.run" => BlockedSchema,
        _ => null,
    };

    internal static ArgumentValidationError? DescribeRoot(JsonElement arguments) =>
        ArgumentReader.WrongType("arguments",
            "JSON object; omitted arguments retain existing readiness/name or blocked-runner checks",
            arguments);

    internal static ArgumentValidationError? ValidateEnvelope(JsonElement arguments)
    {
        // Undefined is the default JsonElement kind, so omitted arguments pass with no error. An
        // explicit JSON null is not Undefined and falls to the non-object branch.
        if (arguments.ValueKind == JsonValueKind.Undefined) return null;
        if (arguments.ValueKind is not JsonValueKind.Object)
            return DescribeRoot(arguments);

        return ArgumentReader.CaseInsensitiveObject(arguments, "arguments",
            Fields, "inspection management");
    }

    /// <summary>
    /// These are the root names this envelope allows. Both inspectionName and name are listed, and
    /// the comparison against them is left to CaseInsensitiveObject.
    /// </summary>
    private static readonly string[] Fields = ["datasetId", "inspectionName", "name", "assetKind"];

    private static JsonElement BuildNameSchema()
    {
        var baseSchema = AssetAnalysisNameArguments.GetNameSchema("inspection");
        // The base description is read before the copied dictionary's description entry is
        // replaced below, so the appended text extends the original text.
        var description = baseSchema.GetProperty("description").GetString();
        var schema = baseSchema.EnumerateObject()
            .ToDictionary(property => property.Name, property => (object)property.Value);
        var properties = baseSchema.GetProperty("properties").EnumerateObject()
            .ToDictionary(property => property.Name, property => (object)property.Value);
        properties["assetKind"] =
            new { description = "Optional first case-insensitive match using any JSON ToString. After removing nonalphanumeric characters, manhole/junction selects the native Junction dataset folder; every other value, including null/blank/unknown, selects Conduit (pipe). Omission defaults to pipe. No added enum, type restriction or sewer-only gate." };
        schema["properties"] = properties;
        // This is built after assetKind is added, so every declared property, assetKind included,
        // also gets a pattern key that CasePattern produces from its name.
        schema["patternProperties"] = properties.ToDictionary(
            pair => AssetAnalysisNameArguments.CasePattern(pair.Key), pair => pair.Value);
        schema["description"] = description +
            " Active/delete retain registry readiness, selected-name safety, native folder/containment and dataset existence checks. Dataset contents are not parsed during preview. Active requires the current project key; delete retains native locker checks and optional companion XML. Execution requires the exact preview confirmation token and unchanged fingerprints; native cache/settings persistence and deletion remain unchanged.";
        return JsonSerializer.SerializeToElement(schema);
    }

    private static readonly JsonElement NameSchema = BuildNameSchema();

    private static readonly JsonElement BlockedSchema = JsonSerializer.SerializeToElement(
        new { type = "object", description = "Registered source-backed action with no executable shared runner. Object or omitted arguments pass the existing root check, then return NotReady before any fields are read. Example fields describe dormant native workflows, not an executable input grammar. Native selection, confirmation and child dialogs remain authoritative; no runner is added." });
}
