/*
 * Describes and checks argument shapes for the Rehab/R&R clone, active-set, delete and run
 * capabilities. GetSchema returns either the shared name schema or a clone schema derived from it
 * when the type initializes. ValidateEnvelope rejects unknown members and members duplicated
 * case-insensitively. The clone Describe methods turn a failure message into an
 * ArgumentValidationError that names the offending property as the caller spelled it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;

namespace AquaTwinAPI.Domain.SecondaryData;

/// <summary>
/// Public grammar shapes for Rehab/R&amp;R actions that remain separate from
/// the LOF/COF planner views.
/// </summary>
public static class AssetRehabActionArguments
{
    /// <summary>
    /// Case-insensitive allow-list for name-only capabilities. Clone extends it with sourceName and
    /// targetName.
    /// </summary>
    private static readonly string[] NameFields = { "datasetId", "rehabName", "name" };
    private static readonly string[] CloneFields = NameFields.Concat(new[]
    {
        "sourceName", "targetName"
    }).ToArray();

    /// <summary>
    /// Must stay above CloneSchema, because static initializers run in textual order and
    /// BuildCloneSchema reads this field.
    /// </summary>
    private static readonly JsonElement NameSchema =
        AssetAnalysisNameArguments.GetNameSchema("rehab");

    private static readonly JsonElement CloneSchema = BuildCloneSchema();

    internal static JsonElement? GetSchema(string capabilityId) => capabilityId switch
    {
        "asset.rehab.clone" => CloneSchema,
        "asset.rehab.active.set" or "asset.rehab.delete" or "asset.rehab.run" => NameSchema,
        _ => null
    };

    public static ArgumentValidationError? ValidateEnvelope(
        JsonElement arguments, bool forClone)
    {
        // An omitted arguments value passes, because this method checks only member names.
        if (arguments.ValueKind == JsonValueKind.Undefined) return null;
        if (arguments.ValueKind != JsonValueKind.Object)
            return ArgumentReader.WrongType("arguments", "JSON object", arguments);
        var accepted = forClone ? CloneFields : NameFields;
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Reports only the first failure in member order, checking the allow-list before
        // duplicates. For {"name":"a","Name":"b"}, "Name" is reported as the duplicate.
        foreach (var property in arguments.EnumerateObject())
        {
            var path = ArgumentReader.PropertyPath("arguments", property.Name);
            if (!accepted.Contains(property.Name, StringComparer.OrdinalIgnoreCase))
                return new ArgumentValidationError
                {
                    Code = "unknown",
                    Path = path,
                    Expected = string.Join(", ", accepted),
                    Actual = JsonSerializer.Serialize(property.Name),
                    Message = path + " is not a supported Rehab argument.",
                    Hint = "Use the selected capability's argumentSchema for accepted property names."
                };
            if (!seen.Add(property.Name))
                return new ArgumentValidationError
                {
                    Code = "duplicate",
                    Path = path,
                    Expected = "one case-insensitive property with this name",
                    Actual = "duplicate property",
                    Message = path + " is supplied more than once. Remove the duplicate property."
                };
        }
        return null;
    }

    /// <summary>
    /// With no sourceName, a source failure is taken from the shared name validation and given this
    /// message, and null is returned if that validation passes. Otherwise the failure is classified
    /// from the ToString text.
    /// </summary>
    internal static ArgumentValidationError? DescribeCloneNameFailure(
        JsonElement arguments, bool source, string message)
    {
        var key = source ? "sourceName" : "targetName";
        var property = Find(arguments, key);
        if (source && property is null)
            return AssetAnalysisNameArguments.ValidateName(arguments, "rehab", out _) is { } invalid
                ? new ArgumentValidationError
                {
                    Code = invalid.Code,
                    Path = invalid.Path,
                    Expected = invalid.Expected,
                    Actual = invalid.Actual,
                    Message = message,
                    Hint = invalid.Hint
                }
                : null;

        // JsonElement.ToString gives a string's unquoted value and empty text for JSON null, so
        // null reports "empty". Actual uses raw JSON, which keeps the quotes.
        var value = property?.Value.ToString() ?? string.Empty;
        return new ArgumentValidationError
        {
            Code = property is null ? "missing" : string.IsNullOrWhiteSpace(value) ? "empty" : "invalidValue",
            Path = ArgumentReader.PropertyPath("arguments", property?.Name ?? key),
            Expected = "nonblank single safe file name segment obtained through the existing JSON ToString conversion",
            Actual = property?.Value.GetRawText() ?? "missing",
            Message = message,
            Hint = source
                ? "A present sourceName, including null, overrides datasetId/rehabName/name. Spelling is retained; no trimming is added."
                : "Supply targetName; every JSON kind uses the existing ToString conversion, and null becomes empty text."
        };
    }

    /// <summary>
    /// Always returns invalidValue. It does not compare the names itself.
    /// </summary>
    internal static ArgumentValidationError? DescribeCloneEqualNameFailure(
        JsonElement arguments, string message)
    {
        var property = Find(arguments, "targetName");
        return new ArgumentValidationError
        {
            Code = "invalidValue",
            Path = ArgumentReader.PropertyPath("arguments", property?.Name ?? "targetName"),
            Expected = "a target name different from the source using ordinal comparison",
            Actual = property?.Value.GetRawText() ?? "missing",
            Message = message,
            Hint = "Case and spacing are retained; the existing comparison is ordinal and case-sensitive."
        };
    }

    /// <summary>
    /// Returns the first case-insensitive match, so later variants are ignored. Non-object
    /// arguments yield null.
    /// </summary>
    private static JsonProperty? Find(JsonElement arguments, string key)
    {
        if (arguments.ValueKind != JsonValueKind.Object) return null;
        foreach (var property in arguments.EnumerateObject())
            if (string.Equals(property.Name, key, StringComparison.OrdinalIgnoreCase))
                return property;
        return null;
    }

    /// <summary>
    /// Copies the name schema's top-level members and properties, then adds the clone names.
    /// NameSchema must contain properties and allOf, because GetProperty throws otherwise.
    /// </summary>
    private static JsonElement BuildCloneSchema()
    {
        var source = NameSchema.EnumerateObject()
            .ToDictionary(property => property.Name, property => (object)property.Value);
        var properties = NameSchema.GetProperty("properties").EnumerateObject()
            .ToDictionary(property => property.Name, property => (object)property.Value);
        // Null is rejected, strings must satisfy the safe-name schema, and other kinds pass
        // unconstrained here.
        var cloneName = new
        {
            not = new { type = "null" },
            @if = new { type = "string" },
            then = AssetAnalysisNameArguments.GetSafeNameStringSchema(),
            description = "Every supplied JSON kind uses the existing ToString conversion, including numbers, booleans, objects and arrays. Null converts to empty and fails existing safety. Only strings have portable structural safety constraints here; converted nonstring safety remains owner-validated. Names are not trimmed."
        };
        properties["sourceName"] = cloneName;
        properties["targetName"] = cloneName;
        source["properties"] = properties;
        // Every property, shared name fields included, gets a case-insensitive pattern entry, so
        // variants such as "SourceName" follow the same rule.
        source["patternProperties"] = properties.ToDictionary(
            property => AssetAnalysisNameArguments.CasePattern(property.Key),
            property => property.Value);
        // targetName is always required. The shared name rules apply only when no sourceName
        // variant is present, matching the override in DescribeCloneNameFailure.
        source["allOf"] = new object[]
        {
            Present("targetName"),
            new
            {
                @if = Present("sourceName"),
                then = new { },
                @else = new { allOf = NameSchema.GetProperty("allOf").EnumerateArray().ToArray() }
            }
        };
        source["description"] =
            "Rehab clone: a present first case-insensitive sourceName wins even when null or unparseable as a primitive alias; otherwise shared datasetId/rehabName/name selection applies. TargetName is required and also uses any-JSON ToString. Source safety precedes target safety, then exact ordinal inequality. Readiness, source/target path and existence, loading, copied-result clearing and approved execution remain native-owned.";
        return JsonSerializer.SerializeToElement(source);
    }

    /// <summary>
    /// Valid only when the object has a member matching key in any case. The inner schema applies
    /// false to such a member and fails, and not inverts that result. For {} the inner schema
    /// passes, so Present fails, and non-objects fail too.
    /// </summary>
    private static object Present(string key) => new
    {
        not = new
        {
            patternProperties = new Dictionary<string, object>
            {
                [AssetAnalysisNameArguments.CasePattern(key)] = false
            }
        }
    };
}
