/*
 * Turns a JSON valve-criticality request into a typed request, then merges its optional overrides
 * onto saved isolation and consequence settings. Parse checks the capability id, reads the
 * arguments object with ordinal keys that reject duplicates, checks the valve ID list for the
 * evaluation capability, and parses options into ValveCriticalityOptionOverrides. Any
 * ArgumentException during parsing becomes a failed parse result instead of propagating.
 * ResolveOptions later passes the saved AssetRegInfo and OptionBreakConsequence to Resolve, which
 * copies them, overlays each supplied override, re-validates both the request and the merged
 * values with the same parser, and records where each effective value came from.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using AquaTwinAPI.ApiSurface.Arguments;

namespace AquaTwinAPI.Domain.Model;

/// <summary>
/// Parameters for a Valve Criticality capability; <b>not a result envelope</b>.
/// </summary>
public sealed class ValveCriticalityActionRequest
{
    /// <summary>
    /// Defaults to the run capability, so a request built in code without a CapabilityId is never
    /// treated as an evaluation.
    /// </summary>
    public string CapabilityId { get; init; } = "model.valveCriticality.run";
    public IReadOnlyList<string> ValveIds { get; init; } = Array.Empty<string>();
    public ValveCriticalityOptionOverrides Options { get; init; } = new();
    /// <summary>
    /// Exact ordinal string match; any other id, including the default run id, counts as a plain
    /// run.
    /// </summary>
    public bool IsEvaluation => CapabilityId == "model.valveCriticality.evaluateValvesList";
    /// <summary>
    /// Excluded from JSON so the token never appears when the request is serialized; Parse fills it
    /// from its caller.
    /// </summary>
    [JsonIgnore] public CancellationToken CancellationToken { get; init; }

    /// <summary>
    /// Must run after Parse; any override or saved value outside the allowed domains surfaces here
    /// as an ArgumentException from Resolve, not as a parse result.
    /// </summary>
    public ValveCriticalityResolvedOptions ResolveOptions(
        CyneTra.Core.Info.AssetRegInfo savedRegistration,
        CyneTra.Core.Water.OptionBreakConsequence savedConsequence)
    {
        // The check below uses the merged value, so an evaluation request with no isolationMethod
        // override still fails when the saved setting is ClosablePipe.
        var resolved = Options.Resolve(savedRegistration, savedConsequence);
        // Whole-list evaluation requires the native valve-isolation method.
        if (IsEvaluation && resolved.Registration.IsolationMethod != CyneTra.Core.Info.ValveIsolationMethod.SystemValve)
            throw new ArgumentException("evaluateValvesList requires effective isolationMethod SystemValve.");
        return resolved;
    }

    /// <summary>
    /// Returns a result instead of throwing for bad input: Request is null and ErrorMessage and
    /// Validation explain why. Only ArgumentException and its subclasses are converted; other
    /// exceptions propagate.
    /// </summary>
    public static ValveCriticalityActionRequestParseResult Parse(
        string capabilityId, JsonElement arguments, CancellationToken cancellationToken = default)
    {
        // Unknown ids return early without a Validation diagnostic, because nothing was thrown to
        // build one from.
        if (capabilityId is not ("model.valveCriticality.run" or "model.valveCriticality.evaluateValvesList"))
            return new(null, "Unknown Valve Criticality action.");
        try
        {
            var evaluation = capabilityId == "model.valveCriticality.evaluateValvesList";
            // The set of allowed top-level keys depends on the capability: a run request that
            // includes valveIds is passed to ThrowIfInvalid just as an unknown key would be.
            ValveCriticalityArguments.ThrowIfInvalid(ArgumentReader.Object(
                arguments, "arguments", evaluation ? new[] { "options", "valveIds" } : new[] { "options" }));
            // ReadObject rejects a repeated property name such as two "options" keys, which
            // JsonElement itself would accept.
            var values = ValveCriticalityOptionOverrides.ReadObject(arguments, "arguments");
            var ids = new List<string>();
            if (evaluation)
            {
                // valveIds is checked in order: present, an array of strings, not empty, then no
                // duplicates. Each failure reports its own reason and path.
                if (!values.TryGetValue("valveIds", out var valveIds))
                    throw ValveCriticalityArguments.Invalid("missing", "arguments.valveIds", "nonempty array of exact string IDs", "missing", "arguments.valveIds is required.");
                ValveCriticalityArguments.ThrowIfInvalid(ArgumentReader.StringArray(arguments, "valveIds", "arguments"));
                if (valveIds.GetArrayLength() == 0)
                    throw ValveCriticalityArguments.Invalid("empty", "arguments.valveIds", "nonempty array of exact string IDs", "empty array", "arguments.valveIds must not be empty.");
                var seen = new HashSet<string>(StringComparer.Ordinal);
                var index = 0;
                foreach (var item in valveIds.EnumerateArray())
                {
                    // The null-forgiving operator relies on the StringArray check above having run
                    // on this same array.
                    var id = item.GetString()!;
                    // Duplicates are compared ordinally and reported at the later index; for
                    // ["V1","V2","V1"] the error path is arguments.valveIds[2]. "v1" and "V1"
                    // count as distinct.
                    if (!seen.Add(id)) throw ValveCriticalityArguments.Invalid("duplicate", $"arguments.valveIds[{index}]", "an ordinal unique ID", "duplicate string", $"arguments.valveIds[{index}] duplicates valve ID '{id}'.");
                    ids.Add(id);
                    index++;
                }
            }
            // A run request gets an empty ValveIds list. A missing "options" key yields an empty
            // overrides object, so every setting falls back to the saved value.
            return new(new ValveCriticalityActionRequest
            {
                CapabilityId = capabilityId,
                ValveIds = ids.AsReadOnly(),
                Options = values.TryGetValue("options", out var options) ? ValveCriticalityOptionOverrides.Parse(options) : new(),
                CancellationToken = cancellationToken,
            }, string.Empty);
        }
        catch (ArgumentException ex)
        {
            // ReadObject throws plain ArgumentException, so whether Validation is set depends on
            // what GetDiagnostic makes of that exception.
            return new(null, ex.Message) { Validation = ValveCriticalityArguments.GetDiagnostic(ex) };
        }
    }
}

/// <summary>Outcome of parsing a Valve Criticality request.</summary>
public sealed record ValveCriticalityActionRequestParseResult(
    ValveCriticalityActionRequest? Request,
    string ErrorMessage)
{
    /// <summary>
    /// Validity depends only on Request; ErrorMessage is string.Empty on success, never null.
    /// </summary>
    public bool IsValid => Request != null;
    /// <summary>
    /// Serialized as "validation" and left out entirely when null, which is the case on every
    /// successful parse.
    /// </summary>
    [JsonPropertyName("validation")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ArgumentValidationError? Validation { get; init; }
}

/// <summary>Explicit optional overrides; omitted fields inherit saved GNA settings.</summary>
public sealed class ValveCriticalityOptionOverrides
{
    /// <summary>
    /// Human-readable contract for the options object; it must stay in step with the parsing below
    /// and with ValveCriticalityArguments.OptionNames, which it does not affect.
    /// </summary>
    public const string ArgumentDescription =
        "options keys: networkSource (DigitalTwin|GISConnectivity), isolationMethod (SystemValve|ClosablePipe), " +
        "applyPipeSelection (boolean), transmissionSelection, targetSelection, valveLayer, valveIdField, valveWhereClause (existing valve-layer query only), " +
        "valveSizeField, valveSizeCutoff (finite number), closablePipeSelection, customerMethod (WithinDistance|LateralLayer|PipeIDField), customerLayer, customerSearchDistance (finite number; nonpositive retains native unbuffered behavior), lateralLayer, customerPipeIdField, " +
        "categorizeCustomers (boolean), customerCategoryMethod (0 customer|1 lateral), customerCategoryField, time (native time string), " +
        "minPressure, maxVelocity, maxHeadlossPer1000, demandPerCapitaPerDay (finite numbers; nonpositive demand retains native fallback), computeIdleFacilities, assessDisconnected, excludeExistingLowPressurePipes (booleans). " +
        "Other fields are strings. Omitted values inherit saved settings; " +
        "null and unknown fields are rejected. Consequence values use current project units; computeIdleFacilities and assessDisconnected retain native behavior.";

    /// <summary>
    /// Every override is nullable: null means "not supplied", and Resolve leaves the saved setting
    /// untouched for that field.
    /// </summary>
    public string? NetworkSource { get; init; }
    public string? IsolationMethod { get; init; }
    public bool? ApplyPipeSelection { get; init; }
    public string? TransmissionSelection { get; init; }
    public string? TargetSelection { get; init; }
    public string? ValveLayer { get; init; }
    public string? ValveIdField { get; init; }
    public string? ValveWhereClause { get; init; }
    public string? ValveSizeField { get; init; }
    public double? ValveSizeCutoff { get; init; }
    public string? ClosablePipeSelection { get; init; }
    public string? CustomerMethod { get; init; }
    public string? CustomerLayer { get; init; }
    public double? CustomerSearchDistance { get; init; }
    public string? LateralLayer { get; init; }
    public string? CustomerPipeIdField { get; init; }
    public bool? CategorizeCustomers { get; init; }
    public int? CustomerCategoryMethod { get; init; }
    public string? CustomerCategoryField { get; init; }
    public string? Time { get; init; }
    public float? MinPressure { get; init; }
    public float? MaxVelocity { get; init; }
    public float? MaxHeadlossPer1000 { get; init; }
    public float? DemandPerCapitaPerDay { get; init; }
    public bool? ComputeIdleFacilities { get; init; }
    public bool? AssessDisconnected { get; init; }
    public bool? ExcludeExistingLowPressurePipes { get; init; }

    /// <summary>
    /// The public entry point always reports errors under arguments.options; only Resolve uses
    /// another path, through the private overload.
    /// </summary>
    public static ValveCriticalityOptionOverrides Parse(JsonElement json) =>
        Parse(json, "arguments.options");

    /// <summary>
    /// Local functions declared after the return statement capture values and path, so every error
    /// names the full JSON path, such as arguments.options.minPressure.
    /// </summary>
    private static ValveCriticalityOptionOverrides Parse(JsonElement json, string path)
    {
        ValveCriticalityArguments.ThrowIfInvalid(ArgumentReader.Object(
            json, path, ValveCriticalityArguments.OptionNames));
        var values = ReadObject(json, "options");
        int? customerCategoryMethod = null;
        if (values.TryGetValue("customerCategoryMethod", out var method))
        {
            // A non-number such as "1" is reported as a wrong type; a number that is not a whole
            // Int32 equal to 0 or 1, such as 2, falls through to the invalidValue error.
            if (method.ValueKind != JsonValueKind.Number) ValveCriticalityArguments.ThrowIfInvalid(
                ArgumentReader.WrongType(path + ".customerCategoryMethod", "integer 0 or 1", method));
            if (!method.TryGetInt32(out var i) || i is not (0 or 1)) throw ValveCriticalityArguments.Invalid(
                "invalidValue",
                path + ".customerCategoryMethod",
                "whole Int32 JSON token 0 or 1",
                "number",
                path + ".customerCategoryMethod must be 0 (customer) or 1 (lateral).");
            customerCategoryMethod = i;
        }
        // Float-typed properties are bounded by float.MaxValue so the (float?) cast below cannot
        // overflow. For example, 1e39 is a finite double but exceeds about 3.4e38, so D rejects
        // it.
        const float FloatMax = float.MaxValue;
        // Time is read before the initializer so an empty or whitespace string can be rejected; an
        // absent time stays null and inherits the saved value.
        var time = S("time");
        if (time != null && string.IsNullOrWhiteSpace(time))
            throw ValveCriticalityArguments.Invalid("empty", path + ".time", "nonempty native time string", "empty string", path + ".time must be a nonempty native time string.");
        // Each helper returns null when the key is absent, so only supplied keys become non-null
        // properties. Resolve relies on this to tell overrides from saved defaults.
        var result = new ValveCriticalityOptionOverrides
        {
            NetworkSource = E("networkSource", new[] { "DigitalTwin", "GISConnectivity" }),
            IsolationMethod = E("isolationMethod", new[] { "SystemValve", "ClosablePipe" }),
            ApplyPipeSelection = B("applyPipeSelection"),
            TransmissionSelection = S("transmissionSelection"),
            TargetSelection = S("targetSelection"),
            ValveLayer = S("valveLayer"),
            ValveIdField = S("valveIdField"),
            ValveWhereClause = S("valveWhereClause"),
            ValveSizeField = S("valveSizeField"),
            ValveSizeCutoff = D("valveSizeCutoff"),
            ClosablePipeSelection = S("closablePipeSelection"),
            CustomerMethod = E("customerMethod", new[] { "WithinDistance", "LateralLayer", "PipeIDField" }),
            CustomerLayer = S("customerLayer"),
            CustomerSearchDistance = D("customerSearchDistance"),
            LateralLayer = S("lateralLayer"),
            CustomerPipeIdField = S("customerPipeIdField"),
            CategorizeCustomers = B("categorizeCustomers"),
            CustomerCategoryMethod = customerCategoryMethod,
            CustomerCategoryField = S("customerCategoryField"),
            Time = time,
            MinPressure = (float?)D("minPressure", FloatMax),
            MaxVelocity = (float?)D("maxVelocity", FloatMax),
            MaxHeadlossPer1000 = (float?)D("maxHeadlossPer1000", FloatMax),
            DemandPerCapitaPerDay = (float?)D("demandPerCapitaPerDay", FloatMax),
            ComputeIdleFacilities = B("computeIdleFacilities"),
            AssessDisconnected = B("assessDisconnected"),
            ExcludeExistingLowPressurePipes = B("excludeExistingLowPressurePipes"),
        };
        return result;
        // Reads an optional string.
        string? S(string name)
        {
            if (!values.TryGetValue(name, out var element)) return null;
            // A JSON null also takes this branch, because its ValueKind is Null, not String.
            if (element.ValueKind != JsonValueKind.String) ValveCriticalityArguments.ThrowIfInvalid(ArgumentReader.WrongType(path + "." + name, "string", element));
            return element.GetString();
        }
        // Reads an optional string with a closed possible-value list.
        string? E(string name, string[] allowed)
        {
            var value = S(name);
            // Matching is ordinal and case-sensitive, so "systemvalve" is rejected. The error
            // lists the options, e.g. "must be SystemValve or ClosablePipe".
            if (value != null && !allowed.Contains(value, StringComparer.Ordinal)) throw ValveCriticalityArguments.Invalid("invalidValue", path + "." + name, string.Join(" or ", allowed), "string", $"{path}.{name} must be {string.Join(" or ", allowed)}.");
            return value;
        }
        // Reads an optional Boolean.
        bool? B(string name)
        {
            if (!values.TryGetValue(name, out var element)) return null;
            // Strings such as "true" and the numbers 0 or 1 are not accepted as Booleans.
            if (element.ValueKind is not (JsonValueKind.True or JsonValueKind.False)) ValveCriticalityArguments.ThrowIfInvalid(ArgumentReader.WrongType(path + "." + name, "boolean", element));
            return element.GetBoolean();
        }
        // Reads an optional finite JSON number within its native finite domain.
        double? D(string name, double maximum = double.MaxValue)
        {
            if (!values.TryGetValue(name, out var element)) return null;
            if (element.ValueKind != JsonValueKind.Number) ValveCriticalityArguments.ThrowIfInvalid(ArgumentReader.WrongType(path + "." + name, "finite JSON number", element));
            // One condition covers an unreadable number, NaN or infinity, and a value outside
            // ±maximum. For double fields maximum is double.MaxValue; for float fields it is
            // float.MaxValue.
            if (!(element.TryGetDouble(out var value) && double.IsFinite(value) && value >= -maximum && value <= maximum)) throw ValveCriticalityArguments.Invalid("invalidValue", path + "." + name, $"finite number between {-maximum:R} and {maximum:R}", "number", path + "." + name + " must be a finite number in the native numeric range.");
            return value;
        }
    }

    /// <summary>
    /// name appears only in error messages. Keys are compared ordinally, so "Options" and "options"
    /// are separate entries rather than duplicates.
    /// </summary>
    internal static Dictionary<string, JsonElement> ReadObject(JsonElement json, string name)
    {
        if (json.ValueKind != JsonValueKind.Object)
            throw new ArgumentException($"{name} must be a JSON object.");
        var result = new Dictionary<string, JsonElement>(StringComparer.Ordinal);
        foreach (var property in json.EnumerateObject())
            if (!result.TryAdd(property.Name, property.Value))
                throw new ArgumentException($"Duplicate {name} property '{property.Name}'.");
        return result;
    }

    /// <summary>
    /// Applies explicit overrides to detached copies of the saved settings.
    /// </summary>
    public ValveCriticalityResolvedOptions Resolve(
        CyneTra.Core.Info.AssetRegInfo savedRegistration,
        CyneTra.Core.Water.OptionBreakConsequence savedConsequence)
    {
        ArgumentNullException.ThrowIfNull(savedRegistration);
        ArgumentNullException.ThrowIfNull(savedConsequence);
        // Serializing with camelCase names and skipping nulls turns this object back into the JSON
        // it came from, so properties set directly in code, bypassing Parse, get the same checks.
        // The const description is not serialized.
        var normalized = JsonSerializer.SerializeToElement(this, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull });
        // The keys present here are exactly the supplied overrides; they later decide each entry's
        // source.
        var supplied = ReadObject(normalized, "options");
        // The returned object is discarded; the call only validates, so Enum.Parse below sees only
        // allowed names.
        Parse(normalized);
        // The assignments below change only these copies, never the saved objects the caller
        // passed in.
        var registration = Clone(savedRegistration);
        var consequence = Clone(savedConsequence);
        // Each assignment runs only for a supplied override, so the copy keeps every saved value
        // that was not overridden.
        if (NetworkSource is not null) registration.IsolationBasedOn = Enum.Parse<CyneTra.Core.Info.IsolationBased>(NetworkSource);
        if (IsolationMethod is not null) registration.IsolationMethod = Enum.Parse<CyneTra.Core.Info.ValveIsolationMethod>(IsolationMethod);
        if (ApplyPipeSelection.HasValue) registration.IsolationApplyPipeSelection = ApplyPipeSelection.Value;
        if (TransmissionSelection is not null) registration.IsolationTransmSel = TransmissionSelection;
        if (TargetSelection is not null) registration.IsolationTargetSel = TargetSelection;
        if (ValveLayer is not null) registration.IsolationValveLayer = ValveLayer;
        if (ValveIdField is not null) registration.IsolationValveIDFld = ValveIdField;
        if (ValveWhereClause is not null) registration.IsolationValveWhereClause = ValveWhereClause;
        if (ValveSizeField is not null) registration.IsolationValveSizeFld = ValveSizeField;
        if (ValveSizeCutoff.HasValue) registration.IsolationValveSizeCutoff = ValveSizeCutoff.Value;
        if (ClosablePipeSelection is not null) registration.IsolationClosablePipes = ClosablePipeSelection;
        if (CustomerMethod is not null) registration.IsolationCustomerSelectMethod = Enum.Parse<CyneTra.Core.Info.CustomerSelectMethod>(CustomerMethod);
        if (CustomerLayer is not null) registration.IsolationCustomerLayer = CustomerLayer;
        if (CustomerSearchDistance.HasValue) registration.IsolationCustomerSearchDistance = CustomerSearchDistance.Value;
        if (LateralLayer is not null) registration.IsolationLateralLayer = LateralLayer;
        if (CustomerPipeIdField is not null) registration.IsolationPipeIDField = CustomerPipeIdField;
        if (CategorizeCustomers.HasValue) registration.IsolationCustomerCat = CategorizeCustomers.Value;
        if (CustomerCategoryMethod.HasValue) registration.IsolationCustomerCatMethod = CustomerCategoryMethod.Value;
        if (CustomerCategoryField is not null) registration.IsolationCustomerCatFld = CustomerCategoryField;
        if (Time is not null) consequence.Time = Time;
        if (MinPressure.HasValue) consequence.MinPressure = MinPressure.Value;
        if (MaxVelocity.HasValue) consequence.MaxVelocoty = MaxVelocity.Value;
        if (MaxHeadlossPer1000.HasValue) consequence.MinUnitHeadloss = MaxHeadlossPer1000.Value;
        if (DemandPerCapitaPerDay.HasValue) consequence.DemandPerCapital = DemandPerCapitaPerDay.Value;
        if (ComputeIdleFacilities.HasValue) consequence.ComputeIdle = ComputeIdleFacilities.Value;
        if (AssessDisconnected.HasValue) consequence.AssessDisconnected = AssessDisconnected.Value;
        if (ExcludeExistingLowPressurePipes.HasValue) consequence.ExcludeLowPressurePipes = ExcludeExistingLowPressurePipes.Value;
        // The keys mirror the camelCase override names so a request and its effective values line
        // up. customerMethod maps the enum's numeric value by position, e.g. 1 becomes
        // "LateralLayer"; a value with no matching position falls back to the enum's own ToString.
        var effective = new Dictionary<string, object>(StringComparer.Ordinal) {
            ["networkSource"] = registration.IsolationBasedOn.ToString(), ["isolationMethod"] = registration.IsolationMethod.ToString(), ["applyPipeSelection"] = registration.IsolationApplyPipeSelection,
            ["transmissionSelection"] = registration.IsolationTransmSel, ["targetSelection"] = registration.IsolationTargetSel, ["valveLayer"] = registration.IsolationValveLayer,
            ["valveIdField"] = registration.IsolationValveIDFld, ["valveWhereClause"] = registration.IsolationValveWhereClause, ["valveSizeField"] = registration.IsolationValveSizeFld,
            ["valveSizeCutoff"] = registration.IsolationValveSizeCutoff, ["closablePipeSelection"] = registration.IsolationClosablePipes, ["customerMethod"] = new[] { "WithinDistance", "LateralLayer", "PipeIDField" }.ElementAtOrDefault((int)registration.IsolationCustomerSelectMethod) ?? registration.IsolationCustomerSelectMethod.ToString(),
            ["customerLayer"] = registration.IsolationCustomerLayer, ["customerSearchDistance"] = registration.IsolationCustomerSearchDistance, ["lateralLayer"] = registration.IsolationLateralLayer,
            ["customerPipeIdField"] = registration.IsolationPipeIDField, ["categorizeCustomers"] = registration.IsolationCustomerCat, ["customerCategoryMethod"] = registration.IsolationCustomerCatMethod,
            ["customerCategoryField"] = registration.IsolationCustomerCatFld, ["time"] = consequence.Time, ["minPressure"] = consequence.MinPressure,
            ["maxVelocity"] = consequence.MaxVelocoty, ["maxHeadlossPer1000"] = consequence.MinUnitHeadloss, ["demandPerCapitaPerDay"] = consequence.DemandPerCapital,
            ["computeIdleFacilities"] = consequence.ComputeIdle, ["assessDisconnected"] = consequence.AssessDisconnected, ["excludeExistingLowPressurePipes"] = consequence.ExcludeLowPressurePipes
        };
        // Re-runs the option parser on the merged values under the effectiveOptions path, so a
        // saved value out of range, such as a customerCategoryMethod of 2, fails here. Null
        // values, and a time that is null or empty, are left out of this check only; the returned
        // dictionary still holds them.
        Parse(JsonSerializer.SerializeToElement(effective.Where(pair => pair.Value is not null && !(pair.Key == "time" && string.IsNullOrEmpty(consequence.Time))).ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.Ordinal)), "effectiveOptions");
        // OptionSources has one entry per effective key. With only MinPressure supplied,
        // minPressure maps to requestOverride and every other key to savedDefault.
        return new ValveCriticalityResolvedOptions(
            registration,
            consequence,
            effective,
            effective.Keys.ToDictionary(
                key => key,
                key => supplied.ContainsKey(key) ? "requestOverride" : "savedDefault",
                StringComparer.Ordinal));
    }

    /// <summary>
    /// Round-trips the value through Newtonsoft.Json so the copy shares no object instance with the
    /// saved settings. It copies only what that serializer writes and reads back.
    /// </summary>
    private static T Clone<T>(T value) where T : class
    {
        var clone = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(Newtonsoft.Json.JsonConvert.SerializeObject(value));
        // Deserializing can return null, for example when the value serializes to JSON null. That
        // is reported as InvalidOperationException, which Parse's ArgumentException handler would
        // not catch.
        if (clone is null)
        {
            throw new InvalidOperationException("Saved Valve Criticality options could not be detached.");
        }
        return clone;
    }
}

/// <summary>
/// Effective native parameter overlay used by a valve-isolation analysis.
/// </summary>
public sealed class ValveCriticalityResolvedOptions
{
    /// <summary>
    /// Internal, so only Resolve builds instances, after both rounds of validation have passed.
    /// </summary>
    internal ValveCriticalityResolvedOptions(
        CyneTra.Core.Info.AssetRegInfo registration,
        CyneTra.Core.Water.OptionBreakConsequence consequenceOptions,
        Dictionary<string, object> effectiveOptions,
        Dictionary<string, string> optionSources)
    {
        Registration = registration;
        ConsequenceOptions = consequenceOptions;
        // ReadOnlyDictionary wraps the passed dictionaries rather than copying them, so callers of
        // this class cannot add or change entries.
        EffectiveOptions = new System.Collections.ObjectModel.ReadOnlyDictionary<string, object>(effectiveOptions);
        OptionSources = new System.Collections.ObjectModel.ReadOnlyDictionary<string, string>(optionSources);
    }

    /// <summary>
    /// The native settings objects are excluded from JSON; a serialized result holds only
    /// EffectiveOptions and OptionSources.
    /// </summary>
    [JsonIgnore]
    public CyneTra.Core.Info.AssetRegInfo Registration { get; }
    [JsonIgnore]
    public CyneTra.Core.Water.OptionBreakConsequence ConsequenceOptions { get; }
    public IReadOnlyDictionary<string, object> EffectiveOptions { get; }
    /// <summary>
    /// Each value is either "requestOverride" or "savedDefault", keyed like EffectiveOptions.
    /// </summary>
    public IReadOnlyDictionary<string, string> OptionSources { get; }
}
