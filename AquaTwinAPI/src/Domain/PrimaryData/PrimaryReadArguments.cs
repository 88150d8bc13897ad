/*
 * Describes and checks the JSON arguments for six asset read capabilities, and hands the
 * digital-twin rows capability to DigitalTwinRowsArguments for both jobs. Each capability maps to
 * a list of allowed argument names. BuildSchema turns that list into a JSON schema once, at type
 * load, and Validate walks the same list to check incoming arguments, so the two stay in step.
 * Validation is a chain of checks that returns the first error found, or null when everything
 * passes. The field arrays are declared above the schema fields because static initializers run in
 * text order and BuildSchema reads those arrays.
 */
namespace AquaTwinAPI.Domain.PrimaryData;
using System;using System.Collections.Generic;using System.Linq;
using System.Text.Json;using ArgumentReader=AquaTwinAPI.ApiSurface.Arguments.ArgumentReader;using ArgumentValidationError=AquaTwinAPI.ApiSurface.Arguments.ArgumentValidationError;
internal static class PrimaryReadArguments{
 private const string ExactIdHint="Preserve the exact asset ID, including leading zeros, as a quoted string.";
 /// <summary>
 /// Argument names accepted by every capability here. Each array below extends an earlier one, so
 /// it holds all of that list's names; for example, ProfileFields holds the four common names plus
 /// assetType and assetId.
 /// </summary>
 private static readonly string[] CommonFields=new[]{"assetDomain","includeHidden","includeEmptySections","includeOutputSummary"};
 private static readonly string[] RegistryFields=CommonFields.Concat(new[]{"includeSample","sampleLimit"}).ToArray();
 private static readonly string[] MetadataFields=CommonFields.Concat(new[]{"assetType"}).ToArray();
 private static readonly string[] AttributeFields=MetadataFields.Concat(new[]{"assetId","fields","filters","offset","limit"}).ToArray();
 private static readonly string[] ProfileFields=MetadataFields.Concat(new[]{"assetId"}).ToArray();
 private static readonly string[] DigitalTwinPropertyFields=ProfileFields.Concat(new[]{"scenarioName","scenario","timeStep"}).ToArray();
 private static readonly string[] AggregateFields=MetadataFields.Concat(new[]{"groupBy","filters","metrics","scanMode","maxRows","maxGroups"}).ToArray();
 /// <summary>
 /// Allowed keys inside each filters or metrics element. Split() with no separator splits on
 /// whitespace, which gives three names for each list.
 /// </summary>
 private static readonly string[] FilterFields="field operator value".Split();private static readonly string[] MetricFields="op field alias".Split();
 /// <summary>
 /// Each schema is serialized once here and reused. The rows capability's schema comes from
 /// DigitalTwinRowsArguments instead of BuildSchema, and any unknown id yields null.
 /// </summary>
 private static readonly JsonElement RegistrySchema=BuildSchema("asset.registryStatus.read");private static readonly JsonElement MetadataSchema=BuildSchema("asset.propertyMetadata.read");private static readonly JsonElement AttributeSchema=BuildSchema("asset.attributes.read");private static readonly JsonElement ProfileSchema=BuildSchema("asset.profile.read");private static readonly JsonElement DigitalTwinPropertySchema=BuildSchema("asset.digitalTwin.properties.read");private static readonly JsonElement AggregateSchema=BuildSchema("asset.aggregate.read"); internal static JsonElement? GetSchema(string capabilityId)=>capabilityId switch{"asset.registryStatus.read"=>RegistrySchema,"asset.propertyMetadata.read"=>MetadataSchema,"asset.attributes.read"=>AttributeSchema,"asset.profile.read"=>ProfileSchema,"asset.digitalTwin.properties.read"=>DigitalTwinPropertySchema,"asset.aggregate.read"=>AggregateSchema,"asset.digitalTwin.rows.read"=>DigitalTwinRowsArguments.Schema,_=>null};
 /// <summary>
 /// Returns null for the rows capability and for any unknown id. Validate and BuildSchema both rely
 /// on this mapping.
 /// </summary>
 private static string[]? Fields(string capabilityId)=>capabilityId switch{"asset.registryStatus.read"=>RegistryFields,"asset.propertyMetadata.read"=>MetadataFields,"asset.attributes.read"=>AttributeFields,"asset.profile.read"=>ProfileFields,"asset.digitalTwin.properties.read"=>DigitalTwinPropertyFields,"asset.aggregate.read"=>AggregateFields,_=>null};
 /// <summary>
 /// Checks run in a fixed order, and ?? stops at the first error: object shape and allowed keys,
 /// then assetDomain, then whichever boolean and integer flags this capability allows. Registry
 /// status stops there. For the others, assetType is read as required. The fourth argument to
 /// String is true exactly where the schema marks a string as required, so assetId is optional only
 /// for attributes. Aggregate checks scanMode and metrics before groupBy and filters, so a bad
 /// metric is reported first. An unknown capability returns null rather than an error.
 /// </summary>
 internal static ArgumentValidationError? Validate(string capabilityId,JsonElement arguments)=>capabilityId=="asset.digitalTwin.rows.read"?DigitalTwinRowsArguments.Validate(arguments):Fields(capabilityId) is not {} fields?null:ArgumentReader.Object(arguments,"arguments",fields)??ArgumentReader.String(arguments,"assetDomain","arguments",false)??Required(arguments,fields,new[]{"includeHidden","includeEmptySections","includeOutputSummary","includeSample"},"arguments",ArgumentReader.OptionalBoolean)??Required(arguments,fields,new[]{"sampleLimit","offset","limit","timeStep","maxRows","maxGroups"},"arguments",ArgumentReader.OptionalInt32)??(capabilityId=="asset.registryStatus.read"?null:ArgumentReader.String(arguments,"assetType","arguments",true)??(Exists(fields,"assetId")?(capabilityId=="asset.attributes.read"?ArgumentReader.String(arguments,"assetId","arguments",false,ExactIdHint):ArgumentReader.String(arguments,"assetId","arguments",true,ExactIdHint)):null)??(capabilityId=="asset.digitalTwin.properties.read"?ArgumentReader.String(arguments,"scenarioName","arguments",false)??ArgumentReader.String(arguments,"scenario","arguments",false):null)??(capabilityId=="asset.aggregate.read"?ArgumentReader.String(arguments,"scanMode","arguments",false)??ValidateMetrics(arguments):null)??(capabilityId=="asset.attributes.read"||capabilityId=="asset.aggregate.read"?ArgumentReader.StringArray(arguments,capabilityId=="asset.aggregate.read"?"groupBy":"fields","arguments")??ValidateFilters(arguments):null));
 /// <summary>
 /// Absent filters pass, and a non-array is a type error. Otherwise each element must be an object
 /// whose only keys are field, operator and value, with required field and operator strings; value
 /// is left unchecked. FirstOrDefault stops at the first failing element, and its error path
 /// carries the index, e.g. arguments.filters[2]. An empty array passes.
 /// </summary>
 internal static ArgumentValidationError? ValidateFilters(JsonElement arguments)=>arguments.TryGetProperty("filters",out var filters)?filters.ValueKind!=JsonValueKind.Array?ArgumentReader.WrongType("arguments.filters","array",filters):filters.EnumerateArray().Select((v,i)=>ArgumentReader.Object(v,$"arguments.filters[{i}]",FilterFields)??ArgumentReader.String(v,"field",$"arguments.filters[{i}]",true)??ArgumentReader.String(v,"operator",$"arguments.filters[{i}]",true)).FirstOrDefault(e=>e is not null):null;
 /// <summary>
 /// Same shape as ValidateFilters, except that only op is required; field and alias may be omitted,
 /// null or blank.
 /// </summary>
 private static ArgumentValidationError? ValidateMetrics(JsonElement arguments)=>arguments.TryGetProperty("metrics",out var metrics)?metrics.ValueKind!=JsonValueKind.Array?ArgumentReader.WrongType("arguments.metrics","array",metrics):metrics.EnumerateArray().Select((v,i)=>ArgumentReader.Object(v,$"arguments.metrics[{i}]",MetricFields)??ArgumentReader.String(v,"op",$"arguments.metrics[{i}]",true)??ArgumentReader.String(v,"field",$"arguments.metrics[{i}]",false)??ArgumentReader.String(v,"alias",$"arguments.metrics[{i}]",false)).FirstOrDefault(e=>e is not null):null;
/// <summary>
/// Builds a description for every known argument, then keeps only those listed in
/// Fields(capabilityId). Every name in the field arrays therefore needs an entry here, or the
/// lookup throws KeyNotFoundException. capabilityId must be one of the six ids that Fields maps.
/// </summary>
private static JsonElement BuildSchema(string capabilityId){var properties=new Dictionary<string,object>(StringComparer.Ordinal);
 properties["assetDomain"]=OptionalString("Requested asset domain (water or sewer); omitted, null or blank uses the active domain. Existing domain normalization is retained.");
 // The same flag gets a capability-specific description, and the schema still lists it wherever
 // CommonFields applies.
 properties["includeHidden"]=OptionalBoolean(false,capabilityId=="asset.aggregate.read"?"Accepted shared-reader flag; has no effect on this read.":capabilityId=="asset.registryStatus.read"?"Accepted shared-reader flag; has no effect on registry status.":"Include hidden fields.");
 properties["includeEmptySections"]=OptionalBoolean(false,capabilityId is "asset.profile.read" or "asset.digitalTwin.properties.read"?"Include empty property sections.":"Accepted shared-reader flag; has no effect on this read.");
 properties["includeOutputSummary"]=OptionalBoolean(true,capabilityId=="asset.digitalTwin.properties.read"?"Include output summary.":"Accepted shared-reader flag; has no effect on this read.");
 properties["includeSample"]=OptionalBoolean(false,"Include a sample for each asset type.");
 properties["sampleLimit"]=OptionalInteger(1,"Existing service clamps the sample count per asset type to 1..25.");
 properties["assetType"]=RequiredString("Registered asset type name or its existing numeric-string form; not a JSON number.");
 properties["assetId"]=capabilityId=="asset.attributes.read"?OptionalString(ExactIdHint+" Omit, null or blank reads matching rows without a single-ID constraint. Existing whitespace trimming is retained."):RequiredString(ExactIdHint+" Existing whitespace trimming is retained.");
 properties["fields"]=new{type="array",items=RequiredString("Field name; existing whitespace trimming is retained."),description="Field projection. Empty arrays retain existing behavior; field names are resolved by the existing service."};
 // The @ prefix lets C# use operator and default as member names; the serializer writes them
 // without the @.
 properties["filters"]=new{type="array",items=new{type="object",properties=new{field=RequiredString("Field name, resolved by the existing service."),@operator=RequiredString("Existing filter operator, interpreted by the existing service."),value=new{description="Comparison value. Any JSON value is retained under the existing conversion rules: primitives stay primitives and object/array values become JSON text."}},required=new[]{"field","operator"},additionalProperties=false}};
 properties["groupBy"]=new{type="array",items=RequiredString("Grouping field name; trimmed before use. Empty arrays retain existing service behavior.")};
 properties["metrics"]=new{type="array",description="Omitted/empty metrics retain the service's default count. Operation support and field requirements remain service-owned.",items=new{type="object",additionalProperties=false,required=new[]{"op"},properties=new{op=RequiredString("count, countDistinct, distinct, sum, avg/average, min or max; existing service normalizes case and punctuation."),field=OptionalString("Metric field name; omitted/null/blank means absent. Count can omit a field; other operation requirements are checked by the service."),alias=OptionalString("Optional metric output alias; omitted/null/blank uses the service's generated alias.")}}};
 properties["scanMode"]=new{type=new[]{"string","null"},@default="bounded",description="Omitted/null/blank uses bounded. Service supports bounded (case-insensitive); other strings reach its existing not-ready result."};
 properties["maxRows"]=OptionalInteger(50000,"Existing service uses 50000 for nonpositive values and caps scans at 250000.");
 properties["maxGroups"]=OptionalInteger(1000,"Existing service uses 1000 for nonpositive values and caps groups at 10000.");
 properties["offset"]=OptionalInteger(0,"Row offset; existing service normalization is retained.");
 properties["limit"]=OptionalInteger(100,"Existing service uses 100 for nonpositive values and caps positive values at 1000.");
 properties["scenarioName"]=OptionalString("Scenario name. Omitted, null or blank falls back to scenario, then the active scenario.");
 properties["scenario"]=OptionalString("Supported alias for scenarioName. When both are nonblank, scenarioName retains precedence.");
 properties["timeStep"]=OptionalInteger(null,"Optional model time-step index. Omitted or null retains the existing model default.");
 // Only the properties allowed for this capability are emitted, with additionalProperties set to
 // false. The required list is empty for registry status, assetType plus assetId for profile and
 // digital-twin properties, and assetType alone for metadata, attributes and aggregate.
 return JsonSerializer.SerializeToElement(new{type="object",properties=Fields(capabilityId)!.ToDictionary(n=>n,n=>(object)properties[n],StringComparer.Ordinal),required=capabilityId=="asset.registryStatus.read"?Array.Empty<string>():capabilityId is "asset.profile.read" or "asset.digitalTwin.properties.read"?new[]{"assetType","assetId"}:new[]{"assetType"},additionalProperties=false});}
 /// <summary>
 /// The pattern is unanchored, so it matches when any character falls outside the listed whitespace
 /// set; empty or all-whitespace strings fail it.
 /// </summary>
 private static object RequiredString(string description)=>new{type="string",pattern="[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]",description};
 private static object OptionalString(string description)=>new{type=new[]{"string","null"},description};
 private static object OptionalBoolean(bool value,string description)=>new{type=new[]{"boolean","null"},@default=value,description=description + " Omitted or null uses the default."};
 /// <summary>
 /// Bounds are the Int32 range. A null default, as for timeStep, is serialized as null.
 /// </summary>
 private static object OptionalInteger(int? value,string description)=>new{type=new[]{"integer","null"},minimum=int.MinValue,maximum=int.MaxValue,@default=value,description=description+" Supply a 32-bit integer without decimal/exponent notation; omitted or null uses the default."};
    /// <summary>
    /// Ordinal comparison, so names are case-sensitive.
    /// </summary>
    private static bool Exists(string[] fields,string name)=>fields.Contains(name,StringComparer.Ordinal);
 /// <summary>
 /// Applies read only to the names this capability allows, in the order given, and returns the
 /// first error. For example, profile reads allow none of the integer names, so that call returns
 /// null without reading anything.
 /// </summary>
 private static ArgumentValidationError? Required(JsonElement arguments,string[] allowed,string[] names,string parent,Func<JsonElement,string,string,ArgumentValidationError?> read)=>names.Where(n=>Exists(allowed,n)).Select(n=>read(arguments,n,parent)).FirstOrDefault(e=>e is not null);
 }
