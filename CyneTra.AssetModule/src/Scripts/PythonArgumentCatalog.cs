/*
 * Holds a fixed table that maps each external Python capability ID to the arguments it accepts.
 * Each argument entry carries four values: its name, a type expression written as text (such as
 * "integer | null" or "unspecified"), a true/false flag that is true for arguments like assetType,
 * and a free-text description of how the value is handled. Each list is wrapped in
 * Array.AsReadOnly, so callers cannot replace its entries. Capabilities that take no arguments map
 * to an empty list rather than being left out. Within each list, entries are sorted by ordinal
 * property name, so a new argument must be inserted in that position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.AssetModule.Scripts;

/// <summary>
/// Immutable argument semantics for every supported external Python capability.
/// Properties are listed by ordinal property name.
/// </summary>
internal static class PythonArgumentCatalog
{
    /// <summary>
    /// The table is built once by this static initializer, and the property exposes it only through
    /// IReadOnlyDictionary. No comparer is passed, so keys use the default ordinal, case-sensitive
    /// string comparison: a lookup must match the exact casing, for example
    /// "asset.digitalTwin.properties.read". The entries use indexer-style initializers, so a
    /// repeated key silently replaces the earlier list instead of throwing. A missing key means the
    /// capability is unknown. A key that maps to an empty list means the capability is known but
    /// accepts no arguments.
    /// </summary>
    internal static IReadOnlyDictionary<string, IReadOnlyList<PythonArgumentProperty>> ByCapability { get; } = new Dictionary<string, IReadOnlyList<PythonArgumentProperty>>
    {
        ["aquaview.dashboard.session"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("dashboardId", "string", true, ""),
        }),
        ["asset.aggregate.read"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("assetDomain", "string | null", false, "Requested asset domain (water or sewer); omitted, null or blank uses the active domain. Existing domain normalization is retained."),
            new PythonArgumentProperty("assetType", "string", true, "Registered asset type name or its existing numeric-string form; not a JSON number."),
            new PythonArgumentProperty("filters", "array", false, ""),
            new PythonArgumentProperty("groupBy", "array", false, ""),
            new PythonArgumentProperty("includeEmptySections", "boolean | null", false, "Accepted shared-reader flag; has no effect on this read. Omitted or null uses the default."),
            new PythonArgumentProperty("includeHidden", "boolean | null", false, "Accepted shared-reader flag; has no effect on this read. Omitted or null uses the default."),
            new PythonArgumentProperty("includeOutputSummary", "boolean | null", false, "Accepted shared-reader flag; has no effect on this read. Omitted or null uses the default."),
            new PythonArgumentProperty("maxGroups", "integer | null", false, "Existing service uses 1000 for nonpositive values and caps groups at 10000. Supply a 32-bit integer without decimal/exponent notation; omitted or null uses the default."),
            new PythonArgumentProperty("maxRows", "integer | null", false, "Existing service uses 50000 for nonpositive values and caps scans at 250000. Supply a 32-bit integer without decimal/exponent notation; omitted or null uses the default."),
            new PythonArgumentProperty("metrics", "array", false, "Omitted/empty metrics retain the service's default count. Operation support and field requirements remain service-owned."),
            new PythonArgumentProperty("scanMode", "string | null", false, "Omitted/null/blank uses bounded. Service supports bounded (case-insensitive); other strings reach its existing not-ready result."),
        }),
        ["asset.attributes.read"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("assetDomain", "string | null", false, "Requested asset domain (water or sewer); omitted, null or blank uses the active domain. Existing domain normalization is retained."),
            new PythonArgumentProperty("assetId", "string | null", false, "Preserve the exact asset ID, including leading zeros, as a quoted string. Omit, null or blank reads matching rows without a single-ID constraint. Existing whitespace trimming is retained."),
            new PythonArgumentProperty("assetType", "string", true, "Registered asset type name or its existing numeric-string form; not a JSON number."),
            new PythonArgumentProperty("fields", "array", false, "Field projection. Empty arrays retain existing behavior; field names are resolved by the existing service."),
            new PythonArgumentProperty("filters", "array", false, ""),
            new PythonArgumentProperty("includeEmptySections", "boolean | null", false, "Accepted shared-reader flag; has no effect on this read. Omitted or null uses the default."),
            new PythonArgumentProperty("includeHidden", "boolean | null", false, "Include hidden fields. Omitted or null uses the default."),
            new PythonArgumentProperty("includeOutputSummary", "boolean | null", false, "Accepted shared-reader flag; has no effect on this read. Omitted or null uses the default."),
            new PythonArgumentProperty("limit", "integer | null", false, "Existing service uses 100 for nonpositive values and caps positive values at 1000. Supply a 32-bit integer without decimal/exponent notation; omitted or null uses the default."),
            new PythonArgumentProperty("offset", "integer | null", false, "Row offset; existing service normalization is retained. Supply a 32-bit integer without decimal/exponent notation; omitted or null uses the default."),
        }),
        ["asset.cof.definition.open"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("name", "string", true, "Exact-case key; trimmed nonblank definition name. Action name aliases and primitive-name conversion do not apply. Definition open can create a missing item; scoring open requires an existing definition."),
            new PythonArgumentProperty("semanticKey", "unspecified", false, "Ignored by these COF routes; its value remains opaque."),
            new PythonArgumentProperty("surfaceId", "null", false, "Omitted/null uses normal open. Nonblank COF surface selectors reach the existing unsupported attachment rejection before name resolution; malformed selectors also reject."),
        }),
        ["asset.cof.result.open"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("datasetId", "string", true, "Exact-case key; trimmed nonblank result dataset ID. Existing single safe file-segment validation remains with the result owner."),
            new PythonArgumentProperty("semanticKey", "unspecified", false, "Ignored by these COF routes; its value remains opaque."),
            new PythonArgumentProperty("surfaceId", "null", false, "Omitted/null uses normal open. Nonblank COF surface selectors reach the existing unsupported attachment rejection before name resolution; malformed selectors also reject."),
        }),
        ["asset.cof.scoring.open"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("name", "string", true, "Exact-case key; trimmed nonblank definition name. Action name aliases and primitive-name conversion do not apply. Definition open can create a missing item; scoring open requires an existing definition."),
            new PythonArgumentProperty("semanticKey", "unspecified", false, "Ignored by these COF routes; its value remains opaque."),
            new PythonArgumentProperty("surfaceId", "null", false, "Omitted/null uses normal open. Nonblank COF surface selectors reach the existing unsupported attachment rejection before name resolution; malformed selectors also reject."),
        }),
        ["asset.cof.scoring.reclassify.run"] = Array.AsReadOnly(Array.Empty<PythonArgumentProperty>()),
        ["asset.digitalTwin.properties.read"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("assetDomain", "string | null", false, "Requested asset domain (water or sewer); omitted, null or blank uses the active domain. Existing domain normalization is retained."),
            new PythonArgumentProperty("assetId", "string", true, "Preserve the exact asset ID, including leading zeros, as a quoted string. Existing whitespace trimming is retained."),
            new PythonArgumentProperty("assetType", "string", true, "Registered asset type name or its existing numeric-string form; not a JSON number."),
            new PythonArgumentProperty("includeEmptySections", "boolean | null", false, "Include empty property sections. Omitted or null uses the default."),
            new PythonArgumentProperty("includeHidden", "boolean | null", false, "Include hidden fields. Omitted or null uses the default."),
            new PythonArgumentProperty("includeOutputSummary", "boolean | null", false, "Include output summary. Omitted or null uses the default."),
            new PythonArgumentProperty("scenario", "string | null", false, "Supported alias for scenarioName. When both are nonblank, scenarioName retains precedence."),
            new PythonArgumentProperty("scenarioName", "string | null", false, "Scenario name. Omitted, null or blank falls back to scenario, then the active scenario."),
            new PythonArgumentProperty("timeStep", "integer | null", false, "Optional model time-step index. Omitted or null retains the existing model default. Supply a 32-bit integer without decimal/exponent notation; omitted or null uses the default."),
        }),
        ["asset.inspection.activeStatus.refresh.run"] = Array.AsReadOnly(Array.Empty<PythonArgumentProperty>()),
        ["asset.inspection.clear.run"] = Array.AsReadOnly(Array.Empty<PythonArgumentProperty>()),
        ["asset.inspection.direction.reverse.run"] = Array.AsReadOnly(Array.Empty<PythonArgumentProperty>()),
        ["asset.inspection.euCctv.import.run"] = Array.AsReadOnly(Array.Empty<PythonArgumentProperty>()),
        ["asset.inspection.itPipes.import.run"] = Array.AsReadOnly(Array.Empty<PythonArgumentProperty>()),
        ["asset.inspection.split.run"] = Array.AsReadOnly(Array.Empty<PythonArgumentProperty>()),
        ["asset.inspection.surveyData.import.run"] = Array.AsReadOnly(Array.Empty<PythonArgumentProperty>()),
        ["asset.inspection.t4Vault.import.run"] = Array.AsReadOnly(Array.Empty<PythonArgumentProperty>()),
        ["asset.lof.definition.open"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("name", "string", true, "Exact-case key; trimmed nonblank definition name. Action name aliases and primitive-name conversion do not apply. Definition open can create a missing item; scoring open requires an existing definition."),
            new PythonArgumentProperty("semanticKey", "unspecified", false, "Ignored by these LOF routes; its value remains opaque."),
            new PythonArgumentProperty("surfaceId", "null", false, "Omitted/null uses normal open. Nonblank LOF surface selectors reach the existing unsupported attachment rejection before name resolution; malformed selectors also reject."),
        }),
        ["asset.lof.result.open"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("datasetId", "string", true, "Exact-case key; trimmed nonblank result dataset ID. Existing single safe file-segment validation remains with the result owner."),
            new PythonArgumentProperty("semanticKey", "unspecified", false, "Ignored by these LOF routes; its value remains opaque."),
            new PythonArgumentProperty("surfaceId", "null", false, "Omitted/null uses normal open. Nonblank LOF surface selectors reach the existing unsupported attachment rejection before name resolution; malformed selectors also reject."),
        }),
        ["asset.lof.scoring.open"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("name", "string", true, "Exact-case key; trimmed nonblank definition name. Action name aliases and primitive-name conversion do not apply. Definition open can create a missing item; scoring open requires an existing definition."),
            new PythonArgumentProperty("semanticKey", "unspecified", false, "Ignored by these LOF routes; its value remains opaque."),
            new PythonArgumentProperty("surfaceId", "null", false, "Omitted/null uses normal open. Nonblank LOF surface selectors reach the existing unsupported attachment rejection before name resolution; malformed selectors also reject."),
        }),
        ["asset.lof.scoring.reclassify.run"] = Array.AsReadOnly(Array.Empty<PythonArgumentProperty>()),
        ["asset.profile.read"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("assetDomain", "string | null", false, "Requested asset domain (water or sewer); omitted, null or blank uses the active domain. Existing domain normalization is retained."),
            new PythonArgumentProperty("assetId", "string", true, "Preserve the exact asset ID, including leading zeros, as a quoted string. Existing whitespace trimming is retained."),
            new PythonArgumentProperty("assetType", "string", true, "Registered asset type name or its existing numeric-string form; not a JSON number."),
            new PythonArgumentProperty("includeEmptySections", "boolean | null", false, "Include empty property sections. Omitted or null uses the default."),
            new PythonArgumentProperty("includeHidden", "boolean | null", false, "Include hidden fields. Omitted or null uses the default."),
            new PythonArgumentProperty("includeOutputSummary", "boolean | null", false, "Accepted shared-reader flag; has no effect on this read. Omitted or null uses the default."),
        }),
        ["asset.propertyMetadata.read"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("assetDomain", "string | null", false, "Requested asset domain (water or sewer); omitted, null or blank uses the active domain. Existing domain normalization is retained."),
            new PythonArgumentProperty("assetType", "string", true, "Registered asset type name or its existing numeric-string form; not a JSON number."),
            new PythonArgumentProperty("includeEmptySections", "boolean | null", false, "Accepted shared-reader flag; has no effect on this read. Omitted or null uses the default."),
            new PythonArgumentProperty("includeHidden", "boolean | null", false, "Include hidden fields. Omitted or null uses the default."),
            new PythonArgumentProperty("includeOutputSummary", "boolean | null", false, "Accepted shared-reader flag; has no effect on this read. Omitted or null uses the default."),
        }),
        ["asset.registryStatus.read"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("assetDomain", "string | null", false, "Requested asset domain (water or sewer); omitted, null or blank uses the active domain. Existing domain normalization is retained."),
            new PythonArgumentProperty("includeEmptySections", "boolean | null", false, "Accepted shared-reader flag; has no effect on this read. Omitted or null uses the default."),
            new PythonArgumentProperty("includeHidden", "boolean | null", false, "Accepted shared-reader flag; has no effect on registry status. Omitted or null uses the default."),
            new PythonArgumentProperty("includeOutputSummary", "boolean | null", false, "Accepted shared-reader flag; has no effect on this read. Omitted or null uses the default."),
            new PythonArgumentProperty("includeSample", "boolean | null", false, "Include a sample for each asset type. Omitted or null uses the default."),
            new PythonArgumentProperty("sampleLimit", "integer | null", false, "Existing service clamps the sample count per asset type to 1..25. Supply a 32-bit integer without decimal/exponent notation; omitted or null uses the default."),
        }),
        ["asset.rehab.result.open"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("datasetId", "string", true, "Exact-case key; trimmed nonblank result dataset ID. Existing single safe file-segment validation remains with the result owner."),
            new PythonArgumentProperty("semanticKey", "unspecified", false, "Ignored by these Rehab/R&R routes; its value remains opaque."),
            new PythonArgumentProperty("surfaceId", "null", false, "Omitted/null uses normal open. Nonblank Rehab/R&R surface selectors reach the existing unsupported attachment rejection before name resolution; malformed selectors also reject."),
        }),
        ["asset.savedQueryRegistry.read"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("assetDomain", "string | null", false, "Requested domain. Omission/null passes null; every string, including blanks, retains raw spelling/whitespace before native domain resolution."),
        }),
        ["asset.savedQueryRows.read"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("assetDomain", "string | null", false, "Requested domain. Omission/null passes null; every string, including blanks, retains raw spelling/whitespace before native domain resolution."),
            new PythonArgumentProperty("filters", "array", false, "Optional filters over resolved saved rows. Empty arrays retain all rows; no inline query grammar or persisted-query parameter overrides."),
            new PythonArgumentProperty("limit", "integer", false, "The existing reader first clamps negative values to zero, then page size to 1..5000. Omission retains the default; supplied null/non-Int32 values are invalid."),
            new PythonArgumentProperty("offset", "integer", false, "The existing reader clamps negative values to zero before paging. Omission retains the default; supplied null/non-Int32 values are invalid."),
            new PythonArgumentProperty("queryName", "string", true, "Stored saved-query name, passed raw without trimming. No selection filename policy is added; existing persisted-query resolution remains authoritative."),
        }),
        ["asset.savedSelectionRegistry.read"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("assetDomain", "string | null", false, "Requested domain. Omission/null passes null; every string, including blanks, retains raw spelling/whitespace before native domain resolution."),
        }),
        ["automation.program.list"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("cursor", "string", false, "Exact opaque nextCursor returned by this caller and generation; omit explicitly to restart. Never put caller or host identity in arguments."),
            new PythonArgumentProperty("limit", "integer", false, "Use a whole JSON integer literal from 1 to 256; null, strings, decimal points and exponent forms are rejected. Effective page size must remain identical on continuation."),
            new PythonArgumentProperty("query", "string", false, "Optional untrimmed OrdinalIgnoreCase name substring; empty matches all. Null is invalid. Omission and explicit empty are distinct continuation settings. Bounded by the existing 1 MiB request envelope."),
        }),
        ["automation.program.run"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("inputs", "object", true, "Required explicit object; {} supplies no values. Saved main declarations define allowed keys, defaults, scalar types and bounds. Unknown/duplicate keys, missing required values, null, arrays and objects fail; validated serialized map is limited to 64 KiB, each string to 4 KiB."),
            new PythonArgumentProperty("programId", "string", true, "Exact lowercase host-issued programId from list/create; names and dashed UUIDs are not storage identities."),
        }),
        ["host.table.csv.register"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("existingTablePolicy", "string | null", false, "Omission/null defaults fail. Existing Trim and invariant lowercase accept fail/reuse; blank strings are invalid. No table existence/reuse policy is duplicated by this metadata."),
            new PythonArgumentProperty("tables", "array", true, "Input order is retained. Existing count check follows file/item parsing; normalized paths and resolved names must be distinct ignoring case. Native file and map/table policies remain with their existing owners."),
        }),
        ["model.runExisting"] = Array.AsReadOnly(Array.Empty<PythonArgumentProperty>()),
        ["model.scenario.activate"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("scenarioName", "string", true, "Exact native scenario name; strings are neither trimmed nor normalized. Native validation and catalog resolution remain authoritative."),
        }),
        ["model.scenario.create"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("comment", "string", false, "Optional exact comment; supplied null is not a string."),
            new PythonArgumentProperty("name", "string", true, "Exact native scenario name; strings are neither trimmed nor normalized. Native validation and catalog resolution remain authoritative."),
            new PythonArgumentProperty("parentScenario", "string", true, "Exact native scenario name; strings are neither trimmed nor normalized. Native validation and catalog resolution remain authoritative."),
        }),
        ["model.scenario.delete"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("name", "string", true, "Exact native scenario name; strings are neither trimmed nor normalized. Native validation and catalog resolution remain authoritative."),
        }),
        ["model.scenario.list"] = Array.AsReadOnly(Array.Empty<PythonArgumentProperty>()),
        ["model.scenario.twinSet.assign"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("scenarioName", "string", true, "Exact native scenario name; strings are neither trimmed nor normalized. Native validation and catalog resolution remain authoritative."),
            new PythonArgumentProperty("twinSetName", "string", true, "Exact native Twin Set name; an empty string clears the assignment."),
            new PythonArgumentProperty("typeId", "string", true, "Exact native type ID; the native Scenario owner resolves supported types."),
        }),
        ["model.simulation.run"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("mode", "string", false, "Optional standard or 2d; supplied values must be strings. Existing .NET outer whitespace trimming and invariant lowercasing are accepted. Native project/domain/license/2D readiness and simulation settings remain authoritative."),
        }),
        ["model.valveCriticality.evaluateValvesList"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("options", "object", false, "Omitted properties inherit saved settings. Supplied null is invalid. Overrides apply to detached request options only; units and conditional source validation remain native-owned."),
            new PythonArgumentProperty("valveIds", "array", true, "Exact quoted IDs; preserve leading zeros, spaces, case and order. Numeric JSON values are invalid. Effective numeric field conversion and alias rejection occur after native source resolution. SQL predicates are chunked at 1,000 IDs; this is not a request limit."),
        }),
        ["model.valveCriticality.run"] = Array.AsReadOnly(new[] {
            new PythonArgumentProperty("options", "object", false, "Omitted properties inherit saved settings. Supplied null is invalid. Overrides apply to detached request options only; units and conditional source validation remain native-owned."),
        }),
    };
}
