/*
 * Parses and validates JSON arguments for a fire flow capacity curve run, and defines the preview,
 * result and curve point shapes around that run. Parse reads each field under several alias names,
 * checks the junction id and interval count, and settles the interval mode. It returns a parse
 * result instead of throwing. The preview's fingerprint covers its descriptive fields but not
 * ConfirmationToken or ExpiresAt.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AquaTwinAPI.Domain.Water;

/// <summary>
/// The defaults here match the ones Parse applies: 50 intervals in numberOfIntervals mode.
/// </summary>
public sealed class FireFlowCapacityCurveActionRequest
{
    public string JunctionId { get; init; } = string.Empty;

    public string IntervalMode { get; init; } = "numberOfIntervals";

    public int IntervalCount { get; init; } = 50;

    public double FlowIncrement { get; init; }

    /// <summary>
    /// Worked case: {"junctionId":" J-100 ","flowIncrement":"250"} has no interval count, so 50 is
    /// used. Because intervalMode is absent, the flowIncrement value switches the mode to
    /// flowIncrement. The value 250 &gt; 0 passes, and the request holds the trimmed J-100. A
    /// non-object argument yields no junction id and so fails with the junctionId error.
    /// </summary>
    internal static FireFlowCapacityCurveActionRequestParseResult Parse(JsonElement arguments)
    {
        // ReadString returns the first alias present even if its value is blank, so a blank
        // junctionId is rejected without consulting later aliases.
        var junctionId = ReadString(arguments, "junctionId", "targetJunction", "junctionID");
        if (string.IsNullOrWhiteSpace(junctionId))
        {
            return FireFlowCapacityCurveActionRequestParseResult.Invalid("junctionId is required.");
        }

        // When no alias holds a whole number, 50 is used, which is also the upper limit; for
        // example, 2.5 becomes 50.
        var intervalCount = ReadInt(arguments, "intervalCount", "intervals", "internals") ?? 50;
        if (intervalCount < 1 || intervalCount > 50)
        {
            return FireFlowCapacityCurveActionRequestParseResult.Invalid("intervalCount must be between 1 and 50.");
        }

        var intervalMode = ReadString(arguments, "intervalMode");
        var flowIncrement = ReadDouble(arguments, "flowIncrement", "increment");
        var normalizedIntervalMode = string.IsNullOrWhiteSpace(intervalMode) ? "numberOfIntervals" : intervalMode.Trim();
        // Only a wholly absent intervalMode property lets flowIncrement choose the mode. An
        // intervalMode key with a blank value counts as present, so the mode stays
        // numberOfIntervals and the increment is just carried along.
        if (flowIncrement.HasValue && !HasAny(arguments, "intervalMode"))
        {
            normalizedIntervalMode = "flowIncrement";
        }

        // Both flowIncrement and increment, in any letter case, are stored as flowIncrement. Any
        // other mode text, including unknown words, becomes numberOfIntervals without an error.
        if (IsFlowIncrementMode(normalizedIntervalMode))
        {
            normalizedIntervalMode = "flowIncrement";
            // Zero, negative or missing increments fail only in increment mode.
            if (!flowIncrement.HasValue || flowIncrement.Value <= 0)
            {
                return FireFlowCapacityCurveActionRequestParseResult.Invalid("flowIncrement must be greater than 0.");
            }
        }
        else
        {
            normalizedIntervalMode = "numberOfIntervals";
        }

        // IntervalCount is kept even in flowIncrement mode, and FlowIncrement is 0 when none was
        // given.
        return FireFlowCapacityCurveActionRequestParseResult.Valid(new FireFlowCapacityCurveActionRequest
        {
            JunctionId = junctionId.Trim(),
            IntervalMode = normalizedIntervalMode,
            IntervalCount = intervalCount,
            FlowIncrement = flowIncrement ?? 0
        });
    }

    private static bool IsFlowIncrementMode(string value)
    {
        return string.Equals(value, "flowIncrement", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(value, "increment", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Tests presence only, so a property whose value is JSON null still counts.
    /// </summary>
    private static bool HasAny(JsonElement element, params string[] propertyNames)
    {
        if (element.ValueKind != JsonValueKind.Object)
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

    private static string? ReadString(JsonElement element, params string[] propertyNames)
    {
        if (element.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        foreach (var propertyName in propertyNames)
        {
            // Aliases are tried in order, and the first one present decides the result.
            if (!element.TryGetProperty(propertyName, out var property)) continue;

            // Non-string values are turned into their JSON text, so a numeric id 100 gives "100".
            return property.ValueKind == JsonValueKind.String
                ? property.GetString()
                : property.ToString();
        }

        return null;
    }

    private static int? ReadInt(JsonElement element, params string[] propertyNames)
    {
        if (element.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        foreach (var propertyName in propertyNames)
        {
            // An alias whose value cannot be read as an int is skipped and the next alias is
            // tried; for example, {"intervalCount":"abc","intervals":10} gives 10.
            if (!element.TryGetProperty(propertyName, out var property)) continue;

            if (property.ValueKind == JsonValueKind.Number && property.TryGetInt32(out var value)) return value;
            // String numbers are parsed with the current culture; doubles in ReadDouble below use
            // the invariant culture.
            if (property.ValueKind == JsonValueKind.String && int.TryParse(property.GetString(), out var parsed)) return parsed;
        }

        return null;
    }

    private static double? ReadDouble(JsonElement element, params string[] propertyNames)
    {
        if (element.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        foreach (var propertyName in propertyNames)
        {
            if (!element.TryGetProperty(propertyName, out var property)) continue;

            if (property.ValueKind == JsonValueKind.Number && property.TryGetDouble(out var value)) return value;
            // Thousands separators are accepted, so "1,250.5" reads as 1250.5 whatever the machine
            // culture.
            if (property.ValueKind == JsonValueKind.String && double.TryParse(property.GetString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var parsed)) return parsed;
        }

        return null;
    }
}

/// <summary>
/// Invalid results still carry an empty default request, so Request is never null; check IsValid
/// before using it.
/// </summary>
internal sealed class FireFlowCapacityCurveActionRequestParseResult
{
    private FireFlowCapacityCurveActionRequestParseResult(
        bool isValid,
        FireFlowCapacityCurveActionRequest request,
        string errorMessage)
    {
        IsValid = isValid;
        Request = request;
        ErrorMessage = errorMessage;
    }

    public bool IsValid { get; }

    public FireFlowCapacityCurveActionRequest Request { get; }

    public string ErrorMessage { get; }

    public static FireFlowCapacityCurveActionRequestParseResult Valid(FireFlowCapacityCurveActionRequest request)
    {
        return new FireFlowCapacityCurveActionRequestParseResult(true, request, string.Empty);
    }

    public static FireFlowCapacityCurveActionRequestParseResult Invalid(string errorMessage)
    {
        return new FireFlowCapacityCurveActionRequestParseResult(false, new FireFlowCapacityCurveActionRequest(), errorMessage);
    }
}

/// <summary>
/// Describes a capacity curve run for confirmation. ConfirmationToken and ExpiresAt are set after
/// construction and stay out of the fingerprint.
/// </summary>
public sealed class FireFlowCapacityCurveActionPreview
{
    public string Action { get; init; } = "fireFlowCapacityCurve";

    public string Domain { get; init; } = "water";

    public string UiRoot { get; init; } = "fireFlow";

    public string Source { get; init; } = "CyneTra.ModelModule.Water.FireFlowCapacityCurve";

    public bool DirectRunAvailable { get; init; } = true;

    public string JunctionId { get; init; } = string.Empty;

    public string ActiveScenario { get; init; } = string.Empty;

    public string IntervalMode { get; init; } = "numberOfIntervals";

    public int IntervalCount { get; init; }

    public double FlowIncrement { get; init; }

    public string FlowUnit { get; init; } = string.Empty;

    public string Risk { get; init; } = "mutatingAction";

    public bool RequiresHostApproval { get; init; } = true;

    public string[] SideEffects { get; init; } =
    {
        "runs Fire Flow Capacity Curve model workflow",
        "updates host model result state"
    };

    public string ConfirmationToken { get; set; } = string.Empty;

    public DateTimeOffset ExpiresAt { get; set; }

    [JsonIgnore]
    public string ConfirmationFingerprint => GetConfirmationFingerprint();

    /// <summary>
    /// The member order of the anonymous type fixes the JSON property order, so reordering these
    /// members changes the fingerprint string. SideEffects is serialized as its array contents.
    /// </summary>
    public string GetConfirmationFingerprint()
    {
        return JsonSerializer.Serialize(new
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
            Risk,
            RequiresHostApproval,
            SideEffects
        });
    }
}

/// <summary>
/// Curve defaults to an empty list. FlowUnit and PressureUnit are text held here, not on each
/// point.
/// </summary>
public sealed class FireFlowCapacityCurveActionResult
{
    public string JunctionId { get; init; } = string.Empty;

    public string ActiveScenario { get; init; } = string.Empty;

    public string IntervalMode { get; init; } = "numberOfIntervals";

    public int IntervalCount { get; init; }

    public double FlowIncrement { get; init; }

    public string FlowUnit { get; init; } = string.Empty;

    public string PressureUnit { get; init; } = string.Empty;

    public IReadOnlyList<FireFlowCapacityCurvePoint> Curve { get; init; } = Array.Empty<FireFlowCapacityCurvePoint>();
}

public sealed class FireFlowCapacityCurvePoint
{
    public double Flow { get; init; }

    public double Pressure { get; init; }
}
