/*
 * Defines immutable snapshots of a simple-control editor and its child dialog, plus a helper that
 * tags an exception with a structured value diagnostic. The state classes are init-only data
 * carriers. Their string and list properties default to empty rather than null, while Child,
 * LastError and SelectedControlUid stay null unless set. The helper attaches a
 * ScoringInputDiagnostic to the exception's Data and hands the same exception back.
 */
using CyneTra.AssetModule.Risk;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace CyneTra.ModelModule;

public sealed class SimpleControlParentSemanticState
{
    public bool MappingValid { get; init; }
    public string EditorText { get; init; } = "";
    public Guid? SelectedControlUid { get; init; }
    public int SelectionStart { get; init; }
    public int SelectionLength { get; init; }
    public bool Dirty { get; init; }
    public bool Executing { get; init; }
    public bool ChildOpening { get; init; }
    public bool ChildOpen { get; init; }
    public string ChildMode { get; init; } = "";
    /// <summary>
    /// Defaults to an empty array so readers can enumerate without a null check, though an
    /// initializer can still assign null explicitly.
    /// </summary>
    public IReadOnlyList<SimpleControlSemanticControlInfo> Controls { get; init; } = Array.Empty<SimpleControlSemanticControlInfo>();
    public SimpleControlChildSemanticState Child { get; init; }
    public string LastError { get; init; }
    public bool Applied { get; init; }
    public bool Cancelled { get; init; }
    public bool Closed { get; init; }
}

public sealed class SimpleControlSemanticControlInfo
{
    public Guid? ControlUid { get; init; }
    public string AssetId { get; init; } = "";
    public string Statement { get; init; } = "";
}

public sealed class SimpleControlChildSemanticState
{
    public bool LinkLocked { get; init; }
    public string AssetType { get; init; } = "";
    public string AssetId { get; init; } = "";
    public string Status { get; init; } = "";
    public string Setting { get; init; } = "";
    public string ControlType { get; init; } = "";
    public string NodeId { get; init; } = "";
    public string Level { get; init; } = "";
    public string Time { get; init; } = "";
    public string ClockTime { get; init; } = "";
    public string Statement { get; init; } = "";
    public bool SettingEnabled { get; init; }
    public bool SettingVisible { get; init; }
    public bool NodeEnabled { get; init; }
    public bool LevelVisible { get; init; }
    public bool TimeVisible { get; init; }
    public bool ClockTimeVisible { get; init; }
    public bool Accepted { get; init; }
    public bool CloseRequested { get; init; }
    public bool Closed { get; init; }
    public IReadOnlyList<string> AssetTypes { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Statuses { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> ControlTypes { get; init; } = Array.Empty<string>();
}

internal static class SimpleControlSemanticDiagnostic
{
    internal static InvalidOperationException Value(InvalidOperationException exception, string code,
        string expected, string value)
    {
        // Keyed by the diagnostic type, so a second call on the same exception replaces the
        // earlier diagnostic rather than adding another. Actual holds the JSON form of the raw
        // value, so a string is quoted and escaped and null becomes the text null.
        exception.Data[typeof(ScoringInputDiagnostic)] = new ScoringInputDiagnostic
        {
            Code = code,
            Path = "value",
            Expected = expected,
            Actual = JsonSerializer.Serialize(value),
            Hint = "Read the current enabled field and native options. Supply a raw string without a value wrapper; native validation and staging still apply."
        };
        // Returns the same instance, so callers can write throw Value(...) as a single expression.
        return exception;
    }
}
