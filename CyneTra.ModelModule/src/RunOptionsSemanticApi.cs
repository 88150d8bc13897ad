/*
 * Describes editable run-option fields and the results of changing them. A RunOptionSection pairs
 * a selector over a WaterModelInfo with its list of RunOptionField entries. Each field carries
 * read and write delegates over an untyped object, plus the metadata used to check a candidate
 * value. Validate performs no coercion, so callers must pass the exact native type. Change
 * outcomes are reported as before/after dictionaries, and RunOptionsMutation adds the model, the
 * target object and the recorded assignments.
 */
using CyneTra.AquaView.Contracts;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace CyneTra.ModelModule;

internal sealed class RunOptionSection
{
    public Func<WaterModelInfo, object> Get { get; }
    public IReadOnlyList<RunOptionField> Fields { get; }
    public RunOptionSection(Func<WaterModelInfo, object> get, params RunOptionField[] fields)
    { Get = get; Fields = Array.AsReadOnly(fields); }
}

public sealed class RunOptionField
{
    public string Name { get; }
    public Type NativeType { get; }
    public bool Nullable { get; }
    public string DisplayName { get; }
    public string Description { get; }
    public IReadOnlyList<string> EnumValues { get; }
    public bool IsTime { get; }
    /// <summary>
    /// Text shown as the expected form in validation errors. For an enum it joins the member names,
    /// as "A | B". Otherwise it is the bare type name, with " or null" appended when null is
    /// allowed.
    /// </summary>
    public string Expected => IsTime
        ? "integer hours or H:M[:S], with checked Int32 total seconds"
        : NativeType.IsEnum ? string.Join(" | ", EnumValues) : NativeType.Name + (Nullable ? " or null" : "");
    internal Func<object, object> Read { get; }
    internal Action<object, object> Write { get; }
    internal RunOptionField(string name, Type type, string displayName, string description,
        Func<object, object> read, Action<object, object> write, bool isTime)
    {
        Name = name;
        NativeType = System.Nullable.GetUnderlyingType(type) ?? type;
        // Reference types and Nullable<T> accept null. NativeType is already unwrapped, so an int?
        // field has NativeType Int32 and Nullable true.
        Nullable = !type.IsValueType || System.Nullable.GetUnderlyingType(type) != null;
        DisplayName = displayName;
        Description = description;
        IsTime = isTime;
        // Time fields never accept null, overriding the result computed above.
        if (isTime) Nullable = false;
        EnumValues = Array.AsReadOnly(NativeType.IsEnum ? Enum.GetNames(NativeType) : Array.Empty<string>());
        Read = read; Write = write;
    }

    public bool Validate(object value, out string error)
    {
        error = null;
        // Checks run in order and stop at the first failure. A null value passes only when
        // Nullable is set, and it skips every later check.
        if (value == null)
        {
            if (!Nullable) { error = "Null is not allowed."; return false; }
        }
        else if (!NativeType.IsInstanceOfType(value))
        { error = "Incorrect native value type; no string or numeric coercion is performed."; return false; }
        else if (NativeType.IsEnum && !Enum.IsDefined(NativeType, value)) { error = "Unknown native enum value."; return false; }
        else if (value is float f && (float.IsNaN(f) || float.IsInfinity(f)))
        { error = "A finite native Single value is required."; return false; }
        else if (IsTime && !ValidTime((string)value))
        { error = "Use integer hours or H:M[:S]; every component and the total seconds must fit Int32. Malformed time is not silently replaced with zero."; return false; }
        return true;
    }

    private static bool ValidTime(string value)
    {
        var p = value.Split(':');
        // Split always returns at least one element, so this rejects only input with more than two
        // colons.
        if (p.Length < 1 || p.Length > 3) return false;
        var n = new int[3];
        // Missing trailing components stay zero, so "5" means 5 hours. An empty component such as
        // "1:" fails parsing, and a leading sign is accepted under NumberStyles.Integer.
        for (int i = 0; i < p.Length; i++) if (!int.TryParse(p[i], NumberStyles.Integer, CultureInfo.CurrentCulture, out n[i])) return false;
        // The checked total detects Int32 overflow. For example, "1:30" gives 3600 + 1800 = 5400,
        // while an hour count above 596523 overflows and is rejected.
        try { checked { _ = n[0] * 3600 + n[1] * 60 + n[2]; } return true; }
        catch (OverflowException) { return false; }
    }
}

internal sealed class RunOptionAssignment
{
    public RunOptionField Field { get; }
    public object Value { get; }
    public object Before { get; }
    public RunOptionAssignment(RunOptionField field, object value, object before)
    { Field = field; Value = value; Before = before; }
}

public sealed class RunOptionsValidationError
{
    public string Field { get; }
    public string Message { get; }
    public string Expected { get; }
    public RunOptionsValidationError(string field, string message, string expected)
    { Field = field; Message = message; Expected = expected; }
}

public class RunOptionsUpdateResult
{
    public string Section { get; }
    /// <summary>
    /// True whenever Before holds any entry. Before and After are not compared, so an entry whose
    /// values are equal still counts as a change.
    /// </summary>
    public bool Changed => Before.Count != 0;
    public IReadOnlyDictionary<string, object> Before { get; }
    public IReadOnlyDictionary<string, object> After { get; }
    internal RunOptionsUpdateResult(string section, IDictionary<string, object> before,
        IDictionary<string, object> after)
    { Section = section; Before = new ReadOnlyDictionary<string, object>(before); After = new ReadOnlyDictionary<string, object>(after); }
}

public sealed class RunOptionsMutation : RunOptionsUpdateResult
{
    internal WaterModelInfo Model { get; }
    internal PressureUnit? PressureOverride { get; }
    internal object Target { get; }
    internal IReadOnlyList<RunOptionAssignment> Assignments { get; }
    internal IReadOnlyList<RunOptionAssignment> Observations { get; }
    internal RunOptionsMutation(string section, WaterModelInfo model, object target,
        IReadOnlyList<RunOptionAssignment> assignments, IReadOnlyList<RunOptionAssignment> observations,
        IDictionary<string, object> before, IDictionary<string, object> after)
        : base(section, before, after)
    { Model = model; Target = target; PressureOverride = (target as OptionHydraulic)?.PUnit; Assignments = assignments; Observations = observations; }
}
