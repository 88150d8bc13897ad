/*
 * Validates Scenario action arguments for each operation and publishes a matching JSON schema. The
 * operation taken from the capability id selects one of four allowed name sets. ArgumentSchema and
 * Parse share those sets, so the schema and the validation agree on accepted names. Parse rejects
 * unknown or repeated names, reads each known name as an optional string, and then enforces the
 * requirements of that operation. Every failure yields a result holding a message, a structured
 * error and an empty request.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using AquaTwinAPI.ApiSurface.Arguments;
namespace AquaTwinAPI.Domain.Model;

public sealed class ScenarioActionRequest {
    private static readonly IReadOnlySet<string> CreateProperties = new HashSet<string>(StringComparer.Ordinal) {
        "parentScenario", "name", "comment",
    };
    private static readonly IReadOnlySet<string> DeleteProperties = new HashSet<string>(StringComparer.Ordinal) {
        "name",
    };
    private static readonly IReadOnlySet<string> ActivateProperties = new HashSet<string>(StringComparer.Ordinal) {
        "scenarioName",
    };
    private static readonly IReadOnlySet<string> AssignProperties = new HashSet<string>(StringComparer.Ordinal) {
        "scenarioName", "typeId", "twinSetName",
    };
    /// <summary>
    /// Any operation other than create, delete or activate gets the assign set; Parse reaches this
    /// only after rejecting an empty operation.
    /// </summary>
    private static IReadOnlySet<string> Properties(string operation) => operation switch {
        "create" => CreateProperties,
        "delete" => DeleteProperties,
        "activate" => ActivateProperties,
        _ => AssignProperties,
    };
    internal static JsonElement ArgumentSchema(string operation) {
        // comment is the only optional name, and twinSetName stays required while its minLength of
        // 0 allows an empty string.
        var required = Properties(operation).Where(name => name != "comment").ToArray();
        var properties = Properties(operation).ToDictionary(
            name => name,
            name => (object)new {
                type = "string",
                minLength = name is "comment" or "twinSetName" ? 0 : 1,
                description = name switch {
                    "comment" => "Optional exact comment; supplied null is not a string.",
                    "twinSetName" => "Exact native Twin Set name; an empty string clears the assignment.",
                    "typeId" => "Exact native type ID; the native Scenario owner resolves supported types.",
                    _ => "Exact native scenario name; strings are neither trimmed nor normalized. Native validation and catalog resolution remain authoritative.",
                },
            },
            StringComparer.Ordinal);
        // additionalProperties false matches Parse rejecting any name outside the set.
        return JsonSerializer.SerializeToElement(new {
            type = "object",
            additionalProperties = false,
            required,
            properties,
        });
    }

    public string CapabilityId { get; init; } = string.Empty;
    public string Operation { get; init; } = string.Empty;
    public string? ParentScenario { get; init; }
    public string? Name { get; init; }
    public string? Comment { get; init; }
    public string? ScenarioName { get; init; }
    public string? TypeId { get; init; }
    public string? TwinSetName { get; init; }
    /// <summary>
    /// Not serialized; it carries the caller's token along with the request.
    /// </summary>
    [JsonIgnore] public CancellationToken CancellationToken { get; init; }

    internal static ScenarioActionRequestParseResult Parse(
        string capabilityId,
        JsonElement arguments,
        CancellationToken cancellationToken = default) {
        var operation = ScenarioActionIds.Operation(capabilityId);
        // An empty operation from ScenarioActionIds means the capability id was not recognized.
        if (operation.Length == 0) return ScenarioActionRequestParseResult.Invalid("Unknown Scenario action capability.");
        if (arguments.ValueKind != JsonValueKind.Object) return ScenarioActionRequestParseResult.Invalid(
            "Scenario action arguments must be a JSON object.", ArgumentReader.WrongType("arguments", "JSON object", arguments));
        var properties = Properties(operation);
        var observed = new HashSet<string>(StringComparer.Ordinal);
        // Raw enumeration sees every occurrence of a name, which the later TryGetProperty lookups
        // cannot. Checking here stops a repeated name from silently resolving to one value.
        foreach (var property in arguments.EnumerateObject()) {
            if (!properties.Contains(property.Name)) {
                var message = "Unknown or caller-authority Scenario argument '" + property.Name + "'.";
                return ScenarioActionRequestParseResult.Invalid(message, new ArgumentValidationError {
                    Code = "unknown", Path = ArgumentReader.PropertyPath("arguments", property.Name),
                    Expected = "an accepted Scenario argument", Actual = JsonSerializer.Serialize(property.Name),
                    Message = message, Hint = "Use the selected capability's argumentSchema for accepted property names.",
                });
            }
            // For example, {"name":"A","name":"B"} fails on the second property with code
            // duplicate.
            if (!observed.Add(property.Name)) {
                var message = "Duplicate Scenario argument '" + property.Name + "'.";
                return ScenarioActionRequestParseResult.Invalid(message, new ArgumentValidationError {
                    Code = "duplicate", Path = ArgumentReader.PropertyPath("arguments", property.Name),
                    Expected = "one property with this name", Actual = "duplicate property", Message = message,
                    Hint = "Remove the duplicate property.",
                });
            }
        }
        // All six names are read for every operation; names outside the operation's set were
        // already rejected, so they come back null. Short-circuiting means the first bad property
        // supplies the error.
        if (!TryString(arguments, "parentScenario", out var parent, out var error, out var validation)
            || !TryString(arguments, "name", out var name, out error, out validation)
            || !TryString(arguments, "comment", out var comment, out error, out validation)
            || !TryString(arguments, "scenarioName", out var scenario, out error, out validation)
            || !TryString(arguments, "typeId", out var assignedType, out error, out validation)
            || !TryString(arguments, "twinSetName", out var twinSet, out error, out validation))
            return ScenarioActionRequestParseResult.Invalid(error, validation);
        // IsNullOrEmpty treats "" the same as absent here; a JSON null never gets this far,
        // because TryString rejects non-string kinds.
        if (operation is "create") {
            if (string.IsNullOrEmpty(parent)) return Required(arguments, "parentScenario");
            if (string.IsNullOrEmpty(name)) return Required(arguments, "name");
        } else if (operation is "delete") {
            if (string.IsNullOrEmpty(name)) return Required(arguments, "name");
        } else if (operation is "activate") {
            if (string.IsNullOrEmpty(scenario)) return Required(arguments, "scenarioName");
        } else {
            if (string.IsNullOrEmpty(scenario)) return Required(arguments, "scenarioName");
            if (string.IsNullOrEmpty(assignedType)) return Required(arguments, "typeId");
            // Only absence fails for twinSetName, so "" is accepted and stands for clearing the
            // assignment.
            if (twinSet is null) return Required(arguments, "twinSetName");
        }
        return ScenarioActionRequestParseResult.Valid(new ScenarioActionRequest {
            CapabilityId = capabilityId, Operation = operation, ParentScenario = parent, Name = name, Comment = comment,
            ScenarioName = scenario, TypeId = assignedType, TwinSetName = twinSet, CancellationToken = cancellationToken,
        });
    }

    /// <summary>
    /// Separates present-but-empty from absent in the error. For twinSetName it is reached only
    /// when the name is absent.
    /// </summary>
    private static ScenarioActionRequestParseResult Required(JsonElement root, string name) {
        var present = root.TryGetProperty(name, out _);
        var message = name + " is required.";
        return ScenarioActionRequestParseResult.Invalid(message, new ArgumentValidationError {
            Code = present ? "empty" : "missing", Path = ArgumentReader.PropertyPath("arguments", name),
            Expected = name == "twinSetName" ? "string (may be empty to clear)" : "nonempty string",
            Actual = present ? "empty string" : "missing", Message = message,
        });
    }

    /// <summary>
    /// An absent name returns true with a null value, keeping optional names optional. A JSON null
    /// or number is a non-string kind and fails with a wrong-type error.
    /// </summary>
    private static bool TryString(JsonElement root, string name, out string? value, out string error, out ArgumentValidationError? validation) {
        value = null; error = string.Empty; validation = null;
        if (!root.TryGetProperty(name, out var property)) return true;
        if (property.ValueKind != JsonValueKind.String) {
            error = name + " must be a string.";
            validation = ArgumentReader.WrongType(ArgumentReader.PropertyPath("arguments", name), "string", property);
            return false;
        }
        value = property.GetString();
        return true;
    }
}

internal sealed class ScenarioActionRequestParseResult {
    private ScenarioActionRequestParseResult(bool isValid, ScenarioActionRequest? request, string errorMessage, ArgumentValidationError? validation = null) {
        IsValid = isValid; Request = request; ErrorMessage = errorMessage; Validation = validation;
    }
    public static ScenarioActionRequestParseResult Valid(ScenarioActionRequest request) => new(true, request, string.Empty);
    /// <summary>
    /// The request is empty rather than null, so callers reading Request after a failure get
    /// defaults.
    /// </summary>
    public static ScenarioActionRequestParseResult Invalid(string message, ArgumentValidationError? validation = null) => new(false, new ScenarioActionRequest(), message, validation);
    public bool IsValid { get; }
    public ScenarioActionRequest? Request { get; }
    public string ErrorMessage { get; }
    public ArgumentValidationError? Validation { get; }
}
