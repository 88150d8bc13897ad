/*
 * Describes and reports on the fire-flow capacity-curve action's arguments. A JSON Schema, built
 * once from anonymous objects, documents the junction, interval-count, interval-mode and increment
 * aliases. Three factory methods turn a failed parse into an ArgumentValidationError. The request
 * parser passes the raw arguments and the alias it selected, and every factory funnels through
 * Failure, which fills the path, expected text and actual raw value. The schema only documents and
 * loosely constrains the envelope; acceptance is decided by the parser.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;

namespace AquaTwinAPI.Domain.Water;

public static class FireFlowCapacityCurveActionArguments
{
  /// <summary>
  /// Shared constraint for whichever junction alias a oneOf branch selects. Strings must hold a
  /// visible character, while numbers, booleans, objects and arrays pass. JSON null matches neither
  /// anyOf branch.
  /// </summary>
  private static readonly object JunctionValue = new
  {
    anyOf = new object[]
    {
      new
      {
        // Unanchored, so one character outside the listed whitespace class anywhere is enough: "
        // " fails while " J-100 " passes.
        type = "string",
        pattern =
          "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]"
      },
      new
      {
        type = new[] { "number", "boolean", "object", "array" }
      }
    },
    description =
      "Strings retain contents; other JSON kinds use JsonElement.ToString. " +
      "The effective converted text must be nonblank, then is trimmed. Null " +
      "becomes empty and fails; native current-junction membership remains " +
      "authoritative."
  };

  public static JsonElement Schema { get; } =
    JsonSerializer.SerializeToElement(new
    {
      type = "object",
      additionalProperties = true,
      properties = new Dictionary<string, object?>
      {
        ["junctionId"] = new
        {
          description =
            "Preferred first-present junction alias. Any JSON uses existing " +
            "text conversion; null/blank shadows later aliases and fails " +
            "required-ID validation. Retained text is trimmed; string IDs " +
            "preserve leading zeros. Native model lookup is case-insensitive " +
            "after readiness."
        },
        ["targetJunction"] = new
        {
          description =
            "Used only when junctionId is absent; first presence shadows " +
            "junctionID even when null/blank. Same JSON text conversion and " +
            "final trimming."
        },
        ["junctionID"] = new
        {
          description =
            "Used only when junctionId and targetJunction are absent. Same " +
            "JSON text conversion; no invented ID prefixes or new " +
            "string-only restriction."
        },
        ["intervalCount"] = new
        {
          @default = 50,
          description =
            "First successfully parsed Int32 among intervalCount, intervals " +
            "and internals. JSON numbers require TryGetInt32; strings use " +
            "current-culture int.TryParse. Null/wrong kinds/unparseable " +
            "values fall through, then default 50. Effective count must be " +
            "1..50, checked before mode/increment even in increment mode. " +
            "Lexical decimal/exponent JSON forms may fall through although " +
            "JSON Schema decodes them as integers; native conversion is " +
            "authoritative."
        },
        ["intervals"] = new
        {
          description =
            "Second Int32 alias, considered only when intervalCount does not " +
            "parse; accepted conversion/default/range behavior is the same."
        },
        ["internals"] = new
        {
          description =
            "Final legacy Int32 alias, considered only when earlier aliases " +
            "do not parse. Malformed values are ignored/defaulted, not newly " +
            "rejected."
        },
        ["intervalMode"] = new
        {
          description =
            "Any JSON uses existing text conversion. Missing/blank/null " +
            "defaults numberOfIntervals; nonblank text is trimmed. " +
            "flowIncrement or increment ignoring case selects increment " +
            "mode; every other value selects numberOfIntervals. Presence of " +
            "this exact key, including null/blank, suppresses automatic " +
            "increment selection."
        },
        ["flowIncrement"] = new
        {
          description =
            "First successfully parsed Double among flowIncrement and " +
            "increment. JSON numbers use TryGetDouble; strings use " +
            "current-culture double.TryParse, preserving named nonfinite " +
            "acceptance. Unparseable/wrong kinds/null fall through; omission " +
            "becomes request zero. A parsed value automatically selects " +
            "increment mode only when intervalMode is absent. Selected " +
            "increment mode rejects absent parsed value or value <=0; no new " +
            "finite-number restriction. Native option fallback, float " +
            "conversion, calculation and result delivery remain " +
            "owner-controlled."
        },
        ["increment"] = new
        {
          description =
            "Legacy Double alias used when flowIncrement does not parse. Same " +
            "conversion, auto-mode and positive-increment check; a " +
            "successful canonical value ignores this alias."
        }
      },
      oneOf = new object[]
      {
        new
        {
          // Each later branch excludes the earlier aliases with not/required, so exactly one
          // branch matches when any alias is present, mirroring the parser's first-present order.
          // For example, {"targetJunction":"J","junctionID":""} matches only the second branch and
          // never checks junctionID's blank value. An object with no alias matches none.
          required = new[] { "junctionId" },
          properties = new { junctionId = JunctionValue }
        },
        new
        {
          required = new[] { "targetJunction" },
          not = new { required = new[] { "junctionId" } },
          properties = new { targetJunction = JunctionValue }
        },
        new
        {
          required = new[] { "junctionID" },
          not = new
          {
            anyOf = new object[]
            {
              new { required = new[] { "junctionId" } },
              new { required = new[] { "targetJunction" } }
            }
          },
          properties = new { junctionID = JunctionValue }
        }
      },
      description =
        "Existing flat action envelope: exact-case aliases, ignored extra " +
        "fields and last exact duplicates. These property descriptions " +
        "retain legacy conversion/fallback; the schema does not reparse " +
        "culture-sensitive numbers or enforce constraints on ignored " +
        "aliases. Without a host runner, Preview blocks before parsing. Run " +
        "authorization precedes parsing; native readiness, current-junction " +
        "resolution, input/output fingerprints, execution start and model " +
        "operations retain their existing owner/order."
    });

  /// <summary>
  /// The code is wrongType when arguments is not an object. It is missing when no alias was
  /// present, so selectedName is null and the path falls back to junctionId. It is empty when the
  /// first present alias converted to blank text, e.g. {"junctionId":null} or {"targetJunction":"
  /// "}.
  /// </summary>
  internal static ArgumentValidationError RequiredJunctionFailure(
    JsonElement arguments,
    string? selectedName)
  {
    var expected = "nonblank junction ID after existing JSON text conversion";
    var message = "junctionId is required.";
    return Failure(
      arguments,
      selectedName ?? "junctionId",
      arguments.ValueKind != JsonValueKind.Object
        ? "wrongType"
        : selectedName is null ? "missing" : "empty",
      expected,
      message,
      "Supply a nonblank junctionId, targetJunction or junctionID. The " +
      "first present alias shadows later aliases; retained text is trimmed " +
      "before native lookup.");
  }

  /// <summary>
  /// The code is fixed at outOfRange whichever alias was selected; a null name falls back to
  /// intervalCount for the path.
  /// </summary>
  internal static ArgumentValidationError IntervalCountFailure(
    JsonElement arguments,
    string? selectedName)
  {
    return Failure(
      arguments,
      selectedName ?? "intervalCount",
      "outOfRange",
      "effective Int32 from 1 through 50",
      "intervalCount must be between 1 and 50.",
      "Set the selected intervalCount/intervals/internals alias to 1..50. " +
      "This existing check applies before mode/increment, including " +
      "increment mode.");
  }

  /// <summary>
  /// A non-null value means it parsed but was &lt;= 0, so outOfRange. No value and no present alias
  /// means missing. No value with a present alias means nothing parsed: invalidValue when that
  /// first alias is a string or number such as "abc", and wrongType for other kinds such as true or
  /// null.
  /// </summary>
  internal static ArgumentValidationError FlowIncrementFailure(
    JsonElement arguments,
    string? selectedName,
    double? value)
  {
    // GetProperty cannot miss here, because the parser sets selectedName only for a property it
    // found in an object.
    var selectedValue = arguments.ValueKind == JsonValueKind.Object &&
      selectedName is not null
        ? arguments.GetProperty(selectedName)
        : default;
    var code = value is null
      ? selectedName is null
          ? "missing"
          : selectedValue.ValueKind is JsonValueKind.String or
              JsonValueKind.Number
              ? "invalidValue"
              : "wrongType"
      : "outOfRange";
    return Failure(
      arguments,
      selectedName ?? "flowIncrement",
      code,
      "parsed Double not rejected by the existing positive-increment check",
      "flowIncrement must be greater than 0.",
      "Supply a parseable flowIncrement/increment greater than zero for " +
      "increment mode. Numeric text follows the current culture; aliases " +
      "are considered until one parses.");
  }

  /// <summary>
  /// For object input the path names the property, and Actual is its raw JSON, such as -5 or "abc",
  /// or missing when absent. For non-object input the path is the bare arguments and Expected asks
  /// for an object. Actual is then the whole raw value such as [1], or missing for an Undefined
  /// element, on which GetRawText would throw.
  /// </summary>
  private static ArgumentValidationError Failure(
    JsonElement arguments,
    string name,
    string code,
    string expected,
    string message,
    string hint)
  {
    var objectInput = arguments.ValueKind == JsonValueKind.Object;
    var present = objectInput && arguments.TryGetProperty(name, out _);
    return new()
    {
      Code = code,
      Path = objectInput
        ? ArgumentReader.PropertyPath("arguments", name)
        : "arguments",
      Expected = objectInput ? expected : "JSON object with a junction ID alias",
      Actual = present
        ? arguments.GetProperty(name).GetRawText()
        : objectInput || arguments.ValueKind == JsonValueKind.Undefined
            ? "missing"
            : arguments.GetRawText(),
      Message = message,
      Hint = hint
    };
  }
}
