/*
 * Exposes a fixed table of Water run-option sections (hydraulics, quality, reactions, times,
 * energy) and reads and writes each field through typed get and set delegates. Changes take two
 * steps. TryPrepare tests a patch on a shallow clone of the live section object and records each
 * touched field's native state. It keeps only fields whose stored state would change. Apply then
 * checks that the live section is still the same object with the same recorded state before
 * writing the kept values to it.
 */
using System; using System.Collections.Generic; using System.Collections.ObjectModel; using System.ComponentModel; using System.Linq; using System.Reflection; using CyneTra.Core.Water;

namespace CyneTra.ModelModule;

/// <summary>Typed access to native Water run options; values are checked by the native property setters.</summary>
public static class RunOptionsService
{
    /// <summary>
    /// Each section pairs a getter that picks the option object off the model with its ordered
    /// field list. Keys and field names are matched ordinally, so lookups are case-sensitive. Time
    /// fields pass isTime true so that their state is compared by stored seconds rather than by
    /// text.
    /// </summary>
    private static IReadOnlyDictionary<string, RunOptionSection> CreateDefinitions() => new ReadOnlyDictionary<string, RunOptionSection>(new Dictionary<string, RunOptionSection>(StringComparer.Ordinal)
    {
        ["hydraulics"] = new(m => m.OptionHydraulic, Field<OptionHydraulic,FlowUnit>(nameof(OptionHydraulic.FlowUnit), v=>v.FlowUnit,(v,x)=>v.FlowUnit=x), Field<OptionHydraulic,PressureUnit>(nameof(OptionHydraulic.PressureUnit), v=>v.PressureUnit,(v,x)=>v.PressureUnit=x), Field<OptionHydraulic,int>(nameof(OptionHydraulic.MaxTrials), v=>v.MaxTrials,(v,x)=>v.MaxTrials=x), Field<OptionHydraulic,float?>(nameof(OptionHydraulic.Accuracy), v=>v.Accuracy,(v,x)=>v.Accuracy=x), Field<OptionHydraulic,float?>(nameof(OptionHydraulic.Tolerance), v=>v.Tolerance,(v,x)=>v.Tolerance=x), Field<OptionHydraulic,float>(nameof(OptionHydraulic.RelTolerance), v=>v.RelTolerance,(v,x)=>v.RelTolerance=x), Field<OptionHydraulic,float?>(nameof(OptionHydraulic.EmitterExponent), v=>v.EmitterExponent,(v,x)=>v.EmitterExponent=x), Field<OptionHydraulic,float>(nameof(OptionHydraulic.DemandMultiplier), v=>v.DemandMultiplier,(v,x)=>v.DemandMultiplier=x), Field<OptionHydraulic,float?>(nameof(OptionHydraulic.MaxHeadError), v=>v.MaxHeadError,(v,x)=>v.MaxHeadError=x), Field<OptionHydraulic,float?>(nameof(OptionHydraulic.MaxFlowChange), v=>v.MaxFlowChange,(v,x)=>v.MaxFlowChange=x), Field<OptionHydraulic,HeadLossType>(nameof(OptionHydraulic.HeadlossModel), v=>v.HeadlossModel,(v,x)=>v.HeadlossModel=x), Field<OptionHydraulic,float?>(nameof(OptionHydraulic.SpecificGravity), v=>v.SpecificGravity,(v,x)=>v.SpecificGravity=x), Field<OptionHydraulic,float?>(nameof(OptionHydraulic.SpecificViscosity), v=>v.SpecificViscosity,(v,x)=>v.SpecificViscosity=x), Field<OptionHydraulic,Unbalanced>(nameof(OptionHydraulic.Unbalanced), v=>v.Unbalanced,(v,x)=>v.Unbalanced=x), Field<OptionHydraulic,int?>(nameof(OptionHydraulic.CheckFrequency), v=>v.CheckFrequency,(v,x)=>v.CheckFrequency=x), Field<OptionHydraulic,int?>(nameof(OptionHydraulic.MaxTrialCheck), v=>v.MaxTrialCheck,(v,x)=>v.MaxTrialCheck=x), Field<OptionHydraulic,float?>(nameof(OptionHydraulic.DampLimit), v=>v.DampLimit,(v,x)=>v.DampLimit=x), Field<OptionHydraulic,HydFileType>(nameof(OptionHydraulic.UseOrSaveHydFile), v=>v.UseOrSaveHydFile,(v,x)=>v.UseOrSaveHydFile=x), Field<OptionHydraulic,string>(nameof(OptionHydraulic.DefaultDemandPatternId), v=>v.DefaultDemandPatternId,(v,x)=>v.DefaultDemandPatternId=x), Field<OptionHydraulic,bool>(nameof(OptionHydraulic.FullStatusReport), v=>v.FullStatusReport,(v,x)=>v.FullStatusReport=x), Field<OptionHydraulic,DemandModel>(nameof(OptionHydraulic.DemandModel), v=>v.DemandModel,(v,x)=>v.DemandModel=x), Field<OptionHydraulic,float?>(nameof(OptionHydraulic.MinPressure), v=>v.MinPressure,(v,x)=>v.MinPressure=x), Field<OptionHydraulic,float?>(nameof(OptionHydraulic.RequiredPressure), v=>v.RequiredPressure,(v,x)=>v.RequiredPressure=x), Field<OptionHydraulic,float?>(nameof(OptionHydraulic.PressureExponent), v=>v.PressureExponent,(v,x)=>v.PressureExponent=x), Field<OptionHydraulic,bool>(nameof(OptionHydraulic.ExcludeIsolatedDmd), v=>v.ExcludeIsolatedDmd,(v,x)=>v.ExcludeIsolatedDmd=x)),
        ["quality"] = new(m => m.OptionQuality, Field<OptionQuality,QualType>(nameof(OptionQuality.QualityType), v=>v.QualityType,(v,x)=>v.QualityType=x), Field<OptionQuality,string>(nameof(OptionQuality.TraceNodeId), v=>v.TraceNodeId,(v,x)=>v.TraceNodeId=x), Field<OptionQuality,string>(nameof(OptionQuality.QualityUnit), v=>v.QualityUnit,(v,x)=>v.QualityUnit=x), Field<OptionQuality,string>(nameof(OptionQuality.QualityName), v=>v.QualityName,(v,x)=>v.QualityName=x), Field<OptionQuality,float?>(nameof(OptionQuality.SpecificDiffusivity), v=>v.SpecificDiffusivity,(v,x)=>v.SpecificDiffusivity=x), Field<OptionQuality,HotstartOption>(nameof(OptionQuality.HotstartOption), v=>v.HotstartOption,(v,x)=>v.HotstartOption=x), Field<OptionQuality,string>(nameof(OptionQuality.HotstartFile), v=>v.HotstartFile,(v,x)=>v.HotstartFile=x)),
        ["reactions"] = new(m => m.OptionReaction, Field<OptionReaction,float?>(nameof(OptionReaction.BulkOrder), v=>v.BulkOrder,(v,x)=>v.BulkOrder=x), Field<OptionReaction,float?>(nameof(OptionReaction.WallOrder), v=>v.WallOrder,(v,x)=>v.WallOrder=x), Field<OptionReaction,float?>(nameof(OptionReaction.GlobalBulk), v=>v.GlobalBulk,(v,x)=>v.GlobalBulk=x), Field<OptionReaction,float?>(nameof(OptionReaction.GlobalWall), v=>v.GlobalWall,(v,x)=>v.GlobalWall=x), Field<OptionReaction,float?>(nameof(OptionReaction.Concenlimit), v=>v.Concenlimit,(v,x)=>v.Concenlimit=x), Field<OptionReaction,float?>(nameof(OptionReaction.WallCoeffCorrelation), v=>v.WallCoeffCorrelation,(v,x)=>v.WallCoeffCorrelation=x)),
        ["times"] = new(m => m.OptionTime, Field<OptionTime,string>("Duration", v=>v.Duration,(v,x)=>v.Duration=x,true), Field<OptionTime,string>("HydraulicStep", v=>v.HydraulicStep,(v,x)=>v.HydraulicStep=x,true), Field<OptionTime,string>("QualStep", v=>v.QualStep,(v,x)=>v.QualStep=x,true), Field<OptionTime,string>("RuleStep", v=>v.RuleStep,(v,x)=>v.RuleStep=x,true), Field<OptionTime,string>("PatternStep", v=>v.PatternStep,(v,x)=>v.PatternStep=x,true), Field<OptionTime,string>("PatternStart", v=>v.PatternStart,(v,x)=>v.PatternStart=x,true), Field<OptionTime,string>("ReportStep", v=>v.ReportStep,(v,x)=>v.ReportStep=x,true), Field<OptionTime,string>("ReportStart", v=>v.ReportStart,(v,x)=>v.ReportStart=x,true), Field<OptionTime,string>("SimStart", v=>v.SimStart,(v,x)=>v.SimStart=x,true)),
        ["energy"] = new(m => m.OptionEnergy, Field<OptionEnergy,float?>(nameof(OptionEnergy.GlobalPumpEfficiency), v=>v.GlobalPumpEfficiency,(v,x)=>v.GlobalPumpEfficiency=x), Field<OptionEnergy,float?>(nameof(OptionEnergy.GlobalEnergyPrice), v=>v.GlobalEnergyPrice,(v,x)=>v.GlobalEnergyPrice=x), Field<OptionEnergy,string>(nameof(OptionEnergy.PricePatternId), v=>v.PricePatternId,(v,x)=>v.PricePatternId=x), Field<OptionEnergy,float?>(nameof(OptionEnergy.DemandCharge), v=>v.DemandCharge,(v,x)=>v.DemandCharge=x), Field<OptionEnergy,string>(nameof(OptionEnergy.DemandChargePattern), v=>v.DemandChargePattern,(v,x)=>v.DemandChargePattern=x))
    });

    /// <summary>
    /// Wraps a strongly typed getter and setter as object-based delegates. Read and Write cast the
    /// target to T and the input to TValue, so passing the wrong section object or value type
    /// throws InvalidCastException.
    /// </summary>
    private static RunOptionField Field<T, TValue>(string name, System.Func<T, TValue> get, System.Action<T, TValue> set, bool isTime = false) where T : class
    {
        // The name must be a public property of T. Otherwise prop is null and building the table
        // throws when the class is first used. The display name and description fall back to the
        // field name and a generic sentence when the attributes are absent.
        var prop = typeof(T).GetProperty(name); return new(name, typeof(TValue), prop.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? name, prop.GetCustomAttribute<DescriptionAttribute>()?.Description ?? $"Native {name} option.",
            value => get((T)value)!, (value,input) => set((T)value,(TValue)input!), isTime);
    }

    /// <summary>Reads the public option values, optionally for one section.</summary>
    public static IReadOnlyDictionary<string, System.Collections.Generic.IReadOnlyDictionary<string, object?>> Read(WaterModelInfo model, string? section = null)
    {
        if (model is null || !model.IsWater) throw new ArgumentException("An active Water model is required.", nameof(model));
        // Section names are checked before any reading, so a typo fails loudly instead of
        // returning an empty result.
        if (section is not null && !Definitions.ContainsKey(section)) throw new ArgumentException("Unknown Run Options section.", nameof(section));
        // With a null section every section is returned; otherwise only the matching one. Values
        // go through PublicValue, so enum options appear as their names.
        return new ReadOnlyDictionary<string, System.Collections.Generic.IReadOnlyDictionary<string, object?>>(Definitions
            .Where(pair => section is null || pair.Key == section)
            .ToDictionary(pair => pair.Key, pair => (System.Collections.Generic.IReadOnlyDictionary<string, object?>)new ReadOnlyDictionary<string, object?>(pair.Value.Fields.ToDictionary(field => field.Name, field => PublicValue(field.Read(pair.Value.Get(model))), StringComparer.Ordinal)), StringComparer.Ordinal));
    }

    /// <summary>Validates and either prepares or rejects the complete touched patch.</summary>
    public static bool TryPrepare(WaterModelInfo model, string section, IReadOnlyDictionary<string, object?> changes, out RunOptionsMutation? mutation, out RunOptionsValidationError? error)
    {
        // Both outputs are cleared first, so on failure mutation stays null, and on success error
        // stays null.
        mutation = null; error = null;
        // Errors about the request as a whole use an empty field name. Errors about one entry
        // carry that entry's key.
        if (model is null || !model.IsWater) return Fail("", "An active Water model is required.", "Water model", out error);
        if (!Definitions.TryGetValue(section, out var definition)) return Fail("", "Unknown Run Options section.", "a supported section", out error);
        if (changes is null || changes.Count == 0) return Fail("", "A nonempty patch is required.", "one or more supported fields", out error);
        // The section getter may yield null for a model that has no such options object; the next
        // check turns that into a validation error instead of a crash.
        var target = definition.Get(model)!;
        if (target is null) return Fail("", "The native option section is unavailable.", section, out error);
        // The clone has the target's exact native type; property writes then perform
        // the same filtering the target would.
        var candidate = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(target, null)!;
        // All entries are looked up and validated before any write, so an unknown key or a
        // rejected value stops the patch before the clone is touched.
        var touched = new List<RunOptionField>();
        foreach (var pair in changes)
        {
            // The lookup is an exact ordinal match, so "flowunit" is rejected as unknown even
            // though "FlowUnit" exists.
            var field = definition.Fields.SingleOrDefault(item => item.Name == pair.Key);
            if (field is null) return Fail(pair.Key, "Unknown or non-writable field.", "a canonical writable field", out error);
            // Validate comes from RunOptionField and supplies the message. The field's Expected
            // text becomes the hint in the error.
            if (!field.Validate(pair.Value, out var message)) return Fail(pair.Key, message!, field.Expected, out error);
            touched.Add(field);
        }
        // current tracks which field was being written, so a setter exception is reported against
        // that field's name.
        var current = "";
        // Writes go to the clone in patch order, so the live options stay untouched even if a
        // setter throws partway through.
        try { foreach (var field in touched) { current = field.Name; field.Write(candidate, changes[field.Name]!); } }
        catch (System.Exception ex) { return Fail(current, "Native candidate validation failed: " + ex.GetBaseException().Message, "values accepted by native option setters", out error); }
        var before = new Dictionary<string, object?>(StringComparer.Ordinal);
        var after = new Dictionary<string, object?>(StringComparer.Ordinal);
        var assignments = new List<RunOptionAssignment>();
        var observed = new List<RunOptionAssignment>();
        // Each touched field is compared between the live target and the clone after all writes,
        // so setters that affect one another are seen in their final combined state.
        foreach (var field in touched)
        {
            var originalValue = field.Read(target);
            var candidateValue = field.Read(candidate);
            // Every touched field is recorded with its live native state, even when unchanged, so
            // that Apply can detect any concurrent edit to it.
            observed.Add(new(field, changes[field.Name], NativeState(field, target)));
            // A PressureUnit write can leave the public value the same while the internal PUnit
            // changes; such a write is kept as an assignment rather than skipped as a no-op.
            var pressureUnitNormalized = field.Name == nameof(OptionHydraulic.PressureUnit)
                && target is OptionHydraulic originalHydraulic && candidate is OptionHydraulic candidateHydraulic
                && originalHydraulic.PUnit != candidateHydraulic.PUnit;
            // Unchanged fields are dropped. For time fields the comparison uses stored seconds, so
            // two strings that store the same seconds count as equal.
            if (Equals(NativeState(field, target), NativeState(field, candidate)) && !pressureUnitNormalized) continue;
            before[field.Name] = PublicValue(originalValue); after[field.Name] = PublicValue(candidateValue);
            // The stored value is the caller's raw input, not the clone's result, so Apply repeats
            // the setter's own filtering on the live object.
            assignments.Add(new(field, changes[field.Name], NativeState(field, target)));
        }
        // Success is returned even when every field was a no-op; the mutation then has an empty
        // assignment list.
        mutation = new(section, model, target, assignments, observed, before, after);
        return true;
    }

    /// <summary>
    /// Static initializers run in textual order, so Definitions must stay above Sections and any
    /// other field built from it.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, RunOptionSection> Definitions = CreateDefinitions();
    /// <summary>
    /// Callers get each section's field list keyed by section name, without the getters that reach
    /// into the model.
    /// </summary>
    public static IReadOnlyDictionary<string, System.Collections.Generic.IReadOnlyList<RunOptionField>> Sections { get; } = new ReadOnlyDictionary<string, System.Collections.Generic.IReadOnlyList<RunOptionField>>(Definitions.ToDictionary(pair => pair.Key, pair => pair.Value.Fields, StringComparer.Ordinal));
    /// <summary>
    /// Maps each public time name to the nonpublic OptionTime property that holds its stored
    /// seconds.
    /// </summary>
    private static readonly IReadOnlyDictionary<string,string> TimeStorage = new Dictionary<string,string>(StringComparer.Ordinal) { ["Duration"]="TotalDuration", ["HydraulicStep"]="HydraulicTimeStep", ["QualStep"]="QualTimeStep", ["RuleStep"]="RuleTimeStep", ["PatternStep"]="PatternTimeStep", ["PatternStart"]="PatternStartTime", ["ReportStep"]="ReportTimeStep", ["ReportStart"]="ReportStartTime", ["SimStart"]="StartClockTime" };
    /// <summary>Native stored seconds keyed by the public time name.</summary>
    public static IReadOnlyDictionary<string,int> ReadTimeSeconds(WaterModelInfo model)
    {
        if (model is null || !model.IsWater) throw new ArgumentException("An active Water model is required.", nameof(model));
        return new ReadOnlyDictionary<string,int>(TimeStorage.Keys.ToDictionary(name => name, name => NativeTimeSeconds(model.OptionTime, name), StringComparer.Ordinal));
    }
    /// <summary>
    /// Reads the mapped nonpublic property by reflection and unboxes it as int. The name must be a
    /// TimeStorage key, or the indexer throws KeyNotFoundException.
    /// </summary>
    private static int NativeTimeSeconds(object target, string name) => (int)typeof(OptionTime).GetProperty(TimeStorage[name], BindingFlags.Instance|BindingFlags.NonPublic)!.GetValue(target)!;
    /// <summary>
    /// This state is used for change detection in both TryPrepare and Apply: stored seconds for
    /// time fields, the property value for all others.
    /// </summary>
    private static object? NativeState(RunOptionField field, object target) => field.IsTime ? NativeTimeSeconds(target, field.Name) : field.Read(target);
    /// <summary>
    /// Enums become their ToString text. Every other value, null included, passes through
    /// unchanged.
    /// </summary>
    private static object? PublicValue(object? value) => value is System.Enum ? value.ToString() : value;
    /// <summary>
    /// Always returns false, so callers can write return Fail(...) and set error in a single
    /// statement.
    /// </summary>
    private static bool Fail(string field, string message, string expected, out RunOptionsValidationError? error) { error = new(field, message, expected); return false; }

    /// <summary>Applies a prepared mutation to the live options; signals dirty once if any assignment was attempted.</summary>
    public static RunOptionsUpdateResult Apply(RunOptionsMutation mutation, System.Action markDirty)
    {
        if (mutation is null) throw new System.ArgumentNullException(nameof(mutation));
        if (markDirty is null) throw new System.ArgumentNullException(nameof(markDirty));
        // The section is fetched again from the model, so a model whose options object was
        // replaced since preparation is caught by the reference check below.
        var liveSection = Definitions[mutation.Section].Get(mutation.Model);
        // Throws when the live section is a different object. For hydraulics it also throws when
        // the live PUnit no longer equals the mutation's PressureOverride.
        if (!ReferenceEquals(liveSection, mutation.Target) || !(mutation.Target is not OptionHydraulic liveHydraulic || liveHydraulic.PUnit == mutation.PressureOverride))
            throw new System.InvalidOperationException("The native Run Options target changed after preparation; prepare again.");
        // Every observed field, including the no-op ones, must still hold its prepared native
        // state, or nothing is written.
        foreach (var assignment in mutation.Observations)
            if (!Equals(NativeState(assignment.Field, mutation.Target), assignment.Before)) throw new System.InvalidOperationException("Run Options changed after preparation; prepare again.");
        // changed is set before each write, so if a later setter throws after earlier writes
        // landed, markDirty still runs once in the finally block.
        bool changed = false;
        try { foreach (var assignment in mutation.Assignments) { changed = true; assignment.Field.Write(mutation.Target, assignment.Value!); } }
        finally { if (changed) markDirty(); }
        // The before and after maps are copied into new dictionaries, so the result does not share
        // the mutation's collections.
        return new(mutation.Section, mutation.Before.ToDictionary(p => p.Key, p => p.Value, StringComparer.Ordinal), mutation.After.ToDictionary(p => p.Key, p => p.Value, StringComparer.Ordinal));
    }
}
