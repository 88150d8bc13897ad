/*
 * Parses the fire-flow capacity-curve action arguments into a request, and defines the preview,
 * result and curve-point shapes exchanged with the host runner. Parse reads aliases in a fixed
 * priority and checks the junction, then the interval count, then the mode and increment, stopping
 * at the first failure. Its parse result carries either the request or an ArgumentValidationError.
 * The preview is also the authorization target: its fingerprint covers every descriptive field but
 * not the token, expiry and envelope written back. Doubles use named floating-point literals, so
 * non-finite values do not fail serialization.
 */
using System.Text.Json.Serialization;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Authorization;

namespace AquaTwinAPI.Domain.Water;

/// <summary>
/// When Parse builds it, IntervalMode is numberOfIntervals or flowIncrement. FlowIncrement keeps
/// any parsed value even in numberOfIntervals mode.
/// </summary>
public sealed class FireFlowCapacityCurveActionRequest
{
  public string JunctionId { get; init; } = string.Empty;

  public string IntervalMode { get; init; } = "numberOfIntervals";

  public int IntervalCount { get; init; } = 50;

  /// <summary>
  /// Lets NaN and Infinity serialize as named strings instead of throwing.
  /// </summary>
  [JsonNumberHandling(JsonNumberHandling.AllowNamedFloatingPointLiterals)]
  public double FlowIncrement { get; init; }

  /// <summary>
  /// Kept out of JSON; it only carries the caller's token on to the runner.
  /// </summary>
  [JsonIgnore]
  public CancellationToken CancellationToken { get; init; }

  /// <summary>
  /// Example: {"junctionId":" J-100 ","increment":"1,000"} trims the junction to J-100 and uses
  /// count 50 since no alias gives one. It parses 1000 from increment and, with intervalMode
  /// absent, switches to flowIncrement mode. Adding "intervalMode":null keeps numberOfIntervals,
  /// with FlowIncrement still 1000.
  /// </summary>
  internal static FireFlowCapacityCurveActionRequestParseResult Parse(
    System.Text.Json.JsonElement arguments,
    CancellationToken cancellationToken = default)
  {
    var junctionId = ReadString(arguments, out var junctionIdArgumentName,
      "junctionId", "targetJunction", "junctionID");
    // Only the first present alias is tested, so a blank junctionId fails even when targetJunction
    // holds a valid ID.
    if (string.IsNullOrWhiteSpace(junctionId))
    {
      return FireFlowCapacityCurveActionRequestParseResult.Invalid(
        "junctionId is required.",
        FireFlowCapacityCurveActionArguments.RequiredJunctionFailure(
          arguments,
          junctionIdArgumentName));
    }

    var intervalCount = ReadInt(arguments, out var intervalCountArgumentName,
      "intervalCount", "intervals", "internals") ?? 50;
    // Checked before the mode is read, so an out-of-range count fails even in increment mode.
    if (intervalCount < 1 || intervalCount > 50)
    {
      return FireFlowCapacityCurveActionRequestParseResult.Invalid(
        "intervalCount must be between 1 and 50.",
        FireFlowCapacityCurveActionArguments.IntervalCountFailure(
          arguments,
          intervalCountArgumentName));
    }

    var explicitMode = ReadString(arguments, out _, "intervalMode");
    var flowIncrement = ReadDouble(arguments, out var flowIncrementArgumentName,
      "flowIncrement", "increment");
    var intervalMode = string.IsNullOrWhiteSpace(explicitMode)
      ? "numberOfIntervals"
      : explicitMode.Trim();
    // Auto-selection depends on the key's presence, not its value:
    // {"intervalMode":"","flowIncrement":5} stays numberOfIntervals.
    if (flowIncrement is not null &&
        !HasAny(arguments, "intervalMode"))
    {
      intervalMode = "flowIncrement";
    }

    // Mode text is matched ignoring case and rewritten to a canonical value, e.g. "Increment"
    // becomes flowIncrement and "steps" becomes numberOfIntervals.
    if (IsFlowIncrementMode(intervalMode))
    {
      intervalMode = "flowIncrement";
      // Null covers both an absent and an unparseable increment. Only <= 0 is rejected, so text
      // such as "Infinity", which the invariant culture parses, passes.
      if (flowIncrement is null or <= 0)
      {
        return FireFlowCapacityCurveActionRequestParseResult.Invalid(
          "flowIncrement must be greater than 0.",
          FireFlowCapacityCurveActionArguments.FlowIncrementFailure(
            arguments,
            flowIncrementArgumentName,
            flowIncrement));
      }
    }
    else
    {
      intervalMode = "numberOfIntervals";
    }

    // The junction is trimmed only here, and FlowIncrement becomes 0 when nothing parsed.
    return FireFlowCapacityCurveActionRequestParseResult.Valid(new()
    {
      JunctionId = junctionId.Trim(),
      IntervalMode = intervalMode,
      IntervalCount = intervalCount,
      FlowIncrement = flowIncrement.GetValueOrDefault(),
      CancellationToken = cancellationToken
    });
  }

  private static bool IsFlowIncrementMode(string value)
  {
    return string.Equals(value, "flowIncrement", StringComparison.OrdinalIgnoreCase) ||
           string.Equals(value, "increment", StringComparison.OrdinalIgnoreCase);
  }

  /// <summary>
  /// Presence only: a property whose value is null or blank still counts.
  /// </summary>
  private static bool HasAny(System.Text.Json.JsonElement element, params string[] propertyNames)
  {
    if (element.ValueKind != System.Text.Json.JsonValueKind.Object)
    {
      return false;
    }

    foreach (var propertyName in propertyNames)
    {
      if (element.TryGetProperty(propertyName, out _))
      {
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Unlike ReadDouble, it stops at the first present alias whatever its value, so a null or blank
  /// earlier alias shadows later ones. Strings come back untrimmed. Other kinds use
  /// JsonElement.ToString, so 100 becomes "100" and null becomes an empty string.
  /// </summary>
  private static string? ReadString(
    System.Text.Json.JsonElement element,
    out string? selectedName,
    params string[] propertyNames)
  {
    selectedName = null;
    if (element.ValueKind != System.Text.Json.JsonValueKind.Object)
    {
      return null;
    }

    foreach (var propertyName in propertyNames)
    {
      if (!element.TryGetProperty(propertyName, out var value))
      {
        continue;
      }

      selectedName = propertyName;
      return value.ValueKind == System.Text.Json.JsonValueKind.String
        ? value.GetString()
        : value.ToString();
    }

    return null;
  }

  private static int? ReadInt(
    System.Text.Json.JsonElement element,
    out string? selectedName,
    params string[] propertyNames) =>
    ActionArgumentReader.Int32(element, out selectedName, propertyNames);

  /// <summary>
  /// Unlike ReadString, a value that does not parse falls through to the next alias. Strings use
  /// invariant-culture double.TryParse. Example: {"flowIncrement":"abc","increment":5} yields 5, with
  /// selectedName "increment".
  /// </summary>
  private static double? ReadDouble(
    System.Text.Json.JsonElement element,
    out string? selectedName,
    params string[] propertyNames)
  {
    selectedName = null;
    if (element.ValueKind != System.Text.Json.JsonValueKind.Object)
    {
      return null;
    }

    foreach (var propertyName in propertyNames)
    {
      if (!element.TryGetProperty(propertyName, out var value))
      {
        continue;
      }

      // The first present alias is remembered even if it fails to parse, so a failure can report a
      // property that exists. An alias that parses later overwrites it.
      selectedName ??= propertyName;
      if (value.ValueKind == System.Text.Json.JsonValueKind.Number &&
          value.TryGetDouble(out var numberValue))
      {
        selectedName = propertyName;
        return numberValue;
      }

      if (value.ValueKind == System.Text.Json.JsonValueKind.String &&
          double.TryParse(
            value.GetString(),
            System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands,
            System.Globalization.CultureInfo.InvariantCulture,
            out var textValue))
      {
        selectedName = propertyName;
        return textValue;
      }
    }

    return null;
  }
}

/// <summary>
/// Invalid results still hold a default request, so Request is never null; ErrorMessage is empty
/// for valid results.
/// </summary>
internal sealed class FireFlowCapacityCurveActionRequestParseResult
{
  private FireFlowCapacityCurveActionRequestParseResult(
    bool isValid,
    FireFlowCapacityCurveActionRequest request,
    string errorMessage,
    ArgumentValidationError? validation = null)
  {
    IsValid = isValid;
    Request = request;
    ErrorMessage = errorMessage;
    Validation = validation;
  }

  public bool IsValid { get; }

  public FireFlowCapacityCurveActionRequest Request { get; }

  public string ErrorMessage { get; }

  public ArgumentValidationError? Validation { get; }

  public static FireFlowCapacityCurveActionRequestParseResult Valid(
    FireFlowCapacityCurveActionRequest request)
  {
    return new(true, request, string.Empty);
  }

  public static FireFlowCapacityCurveActionRequestParseResult Invalid(
    string errorMessage,
    ArgumentValidationError? validation = null)
  {
    return new(false, new(), errorMessage, validation);
  }
}

/// <summary>
/// Payload the runner returns from preview and the guard validates before a run. Its defaults
/// describe this action's risk and side effects.
/// </summary>
public sealed class FireFlowCapacityCurveActionPreview :
  IExecutionAuthorizationTarget
{
  public string Action { get; init; } = "fireFlowCapacityCurve";

  public string Domain { get; init; } = "water";

  public string UiRoot { get; init; } = "fireFlow";

  public string Source { get; init; } =
    "CyneTra.ModelModule.Water.FireFlowCapacityCurve";

  public bool DirectRunAvailable { get; init; } = true;

  public string JunctionId { get; init; } = string.Empty;

  public string ActiveScenario { get; init; } = string.Empty;

  public string IntervalMode { get; init; } = "numberOfIntervals";

  public int IntervalCount { get; init; }

  [JsonNumberHandling(JsonNumberHandling.AllowNamedFloatingPointLiterals)]
  public double FlowIncrement { get; init; }

  public string FlowUnit { get; init; } = string.Empty;

  public string ModelInputDigest { get; init; } = string.Empty;

  public string PriorOutputStateDigest { get; init; } = string.Empty;

  public int TargetNetworkIndex { get; init; }

  public string Risk { get; init; } = "mutatingAction";

  public bool RequiresHostApproval { get; init; } = true;

  public string[] SideEffects { get; init; } =
  {
    "runs Fire Flow Capacity Curve model workflow",
    "updates host model result state"
  };

  /// <summary>
  /// Settable, unlike the descriptive fields, because authorization writes the token and expiry
  /// after the preview is built.
  /// </summary>
  public string ConfirmationToken { get; set; } = string.Empty;

  public DateTimeOffset ExpiresAt { get; set; }

  public ExecutionPreviewEnvelope? ExecutionPreview { get; private set; }

  [JsonIgnore]
  public string ConfirmationFingerprint => GetConfirmationFingerprint();

  /// <summary>
  /// Serializes the descriptive fields in a fixed order and leaves out ConfirmationToken, ExpiresAt
  /// and ExecutionPreview, so writing the authorization back leaves the fingerprint unchanged. A
  /// change to any listed field, such as IntervalCount going from 50 to 40, changes it.
  /// </summary>
  public string GetConfirmationFingerprint()
  {
    return FireFlowCapacityCurveJson.Serialize(new
    {
      Action,
      Domain,
      UiRoot,
      Source,
      DirectRunAvailable,
      JunctionId,
      ActiveScenario,
      IntervalMode,
      IntervalCount,
      FlowIncrement,
      FlowUnit,
      ModelInputDigest,
      PriorOutputStateDigest,
      TargetNetworkIndex,
      Risk,
      RequiresHostApproval,
      SideEffects
    });
  }

  /// <summary>
  /// The authorization target is the same fingerprint parsed back into a JsonElement, so both views
  /// hold identical content.
  /// </summary>
  object IExecutionAuthorizationTarget.GetAuthorizationTarget() =>
    System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(
      GetConfirmationFingerprint());

  void IExecutionAuthorizationTarget.SetExecutionAuthorization(
    ExecutionPreviewEnvelope executionPreview,
    string confirmationToken,
    DateTimeOffset expiresAt)
  {
    ExecutionPreview = executionPreview;
    ConfirmationToken = confirmationToken;
    ExpiresAt = expiresAt;
  }
}

/// <summary>
/// Shape of a completed run; Curve is a list of flow/pressure points, empty by default.
/// </summary>
public sealed class FireFlowCapacityCurveActionResult
{
  public string JunctionId { get; init; } = string.Empty;

  public string ActiveScenario { get; init; } = string.Empty;

  public string IntervalMode { get; init; } = "numberOfIntervals";

  public int IntervalCount { get; init; }

  [JsonNumberHandling(JsonNumberHandling.AllowNamedFloatingPointLiterals)]
  public double FlowIncrement { get; init; }

  public string FlowUnit { get; init; } = string.Empty;

  public string PressureUnit { get; init; } = string.Empty;

  public IReadOnlyList<FireFlowCapacityCurvePoint> Curve { get; init; } =
    Array.Empty<FireFlowCapacityCurvePoint>();
}

public sealed class FireFlowCapacityCurvePoint
{
  [JsonNumberHandling(JsonNumberHandling.AllowNamedFloatingPointLiterals)]
  public double Flow { get; init; }

  [JsonNumberHandling(JsonNumberHandling.AllowNamedFloatingPointLiterals)]
  public double Pressure { get; init; }
}

public static class FireFlowCapacityCurveJson
{
  /// <summary>
  /// Reused on every call. It is needed because the anonymous fingerprint object's double members
  /// carry no number-handling attribute of their own.
  /// </summary>
  private static readonly System.Text.Json.JsonSerializerOptions NamedNumbers = new()
  {
    NumberHandling =
      System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals
  };

  public static string Serialize<T>(T value) =>
    System.Text.Json.JsonSerializer.Serialize(value, NamedNumbers);
}
