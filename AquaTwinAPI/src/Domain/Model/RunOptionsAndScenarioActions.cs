/*
 * Turns JSON arguments for a run-options action into a typed request, and describes the scenario
 * actions as capabilities. ArgumentSchema builds a oneOf schema from RunOptionsService.Sections.
 * Parse checks incoming arguments against the same section and field definitions, converts each
 * change to its field's native type, and returns either a valid request or one structured
 * validation error. RunOptionsActionPreview carries a parsed request plus project and scenario
 * context; its fingerprint serializes that context, and the authorization step stores the
 * envelope, token and expiry back on it. ScenarioActionCapabilityProvider maps each id in
 * ScenarioActionIds to capability metadata and asks a supplied function for availability.
 */
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using CyneTra.ModelModule;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace AquaTwinAPI.Domain.Model;
/// <summary>
/// Changes holds values already converted to native types, keyed by canonical field name.
/// CancellationToken is excluded from JSON, so a serialized request, including the one inside the
/// confirmation fingerprint, carries only operation, section and changes.
/// </summary>
public sealed class RunOptionsActionRequest{public string Operation{get;init;}=string.Empty;public string? Section{get;init;}public IReadOnlyDictionary<string,object?> Changes{get;init;}=new Dictionary<string,object?>();[JsonIgnore]public CancellationToken CancellationToken{get;init;}
 /// <summary>
 /// The first variant is the read form. Only operation is required, and section is limited to the
 /// keys of RunOptionsService.Sections.
 /// </summary>
 internal static JsonElement ArgumentSchema(){var variants=new List<object>{new{type="object",additionalProperties=false,required=new[]{"operation"},properties=new Dictionary<string,object?>{["operation"]=new{type="string",@default="read"},["section"]=new{type="string",@enum=RunOptionsService.Sections.Keys.ToArray(),description="Omit to read all five sections; null is invalid."}}}};
 // Adds one update variant per section, so the section key decides which field set the changes
 // object may hold. minProperties 1 and additionalProperties false match the empty-object and
 // unknown-field checks in Parse.
 foreach(var section in RunOptionsService.Sections){var changes=section.Value.ToDictionary(f=>f.Name,f=>FieldSchema(f),StringComparer.Ordinal);variants.Add(new{type="object",additionalProperties=false,required=new[]{"operation","section","changes"},properties=new Dictionary<string,object?>{["operation"]=new{type="string",@default="update"},["section"]=new{type="string",@default=section.Key},["changes"]=new{type="object",minProperties=1,additionalProperties=false,properties=changes,description="Patch only supplied canonical fields. Omitted native defaults are not inserted. Validate entire patch before mutation."}}});}
 // Anonymous members written as @enum and @default serialize under the names enum and default.
 return JsonSerializer.SerializeToElement(new{oneOf=variants,description="Exact case-sensitive owned keys. No duplicate keys. Read and update both require the existing Action preview/approval route."});}
 /// <summary>
 /// Unwraps Nullable&lt;T&gt;, then maps bool to boolean, int to integer, and float or double to
 /// number. Anything else, enums included, maps to string. A field flagged Nullable gets a
 /// two-entry type, so a Nullable field of native type int? yields ["integer","null"].
 /// </summary>
 static object FieldSchema(RunOptionField field){var underlying=Nullable.GetUnderlyingType(field.NativeType)??field.NativeType;var typeName=underlying==typeof(bool)?"boolean":underlying==typeof(int)?"integer":underlying==typeof(float)||underlying==typeof(double)?"number":"string";var schema=new Dictionary<string,object?>{["type"]=field.Nullable?new[]{typeName,"null"}:typeName,["title"]=field.DisplayName,["description"]=field.Description,["x-nativeType"]=field.NativeType.Name,["x-writable"]=true,["x-nullable"]=field.Nullable};
 // Enum fields list field.EnumValues and also null when the field is nullable, which matches Parse
 // accepting JSON null only for nullable fields. Time fields expose field.Expected as their native
 // format, and int and float fields get a format hint.
 if(underlying.IsEnum)schema["enum"]=field.Nullable?field.EnumValues.Cast<object?>().Append(null).ToArray():field.EnumValues;if(field.IsTime)schema["description"]=field.Description+" Accept integer hours or H:M[:S], with Int32 components and checked Int32 total seconds. Components follow native normalization, not a new 0–59 range. Native time text is converted to seconds and returned canonically; malformed or overflowing time text is rejected, never defaulted.";if(field.IsTime)schema["x-nativeFormat"]=field.Expected;if(underlying==typeof(int))schema["format"]="int32";if(underlying==typeof(float))schema["format"]="float";if(field.Name=="PressureUnit")schema["description"]=field.Description+" Reads the derived FlowUnit default while the native PUnit override is unset; an explicit patch sets that override even when the displayed value is unchanged.";return schema;}
 /// <summary>
 /// Checks run in a fixed order and return at the first failure, so each invalid response reports
 /// exactly one problem with its JSON path. Cancellation is checked once, before any parsing.
 /// </summary>
 internal static RunOptionsActionRequestParseResult Parse(JsonElement arguments,CancellationToken token=default){string message;token.ThrowIfCancellationRequested();
 // Copies top-level properties into an ordinal dictionary. A name that differs only in case counts
 // as unknown, and a repeated name is rejected as a duplicate instead of the later value being
 // used.
 if(arguments.ValueKind!=JsonValueKind.Object)return Invalid("arguments","wrongType","object",ArgumentReader.TypeName(arguments));var top=new Dictionary<string,JsonElement>(StringComparer.Ordinal);foreach(var property in arguments.EnumerateObject()){if(property.Name!="operation"&&property.Name!="section"&&property.Name!="changes")return Invalid("arguments."+property.Name,"unknown","operation, section or changes","unknown property");if(!top.TryAdd(property.Name,property.Value))return Invalid("arguments."+property.Name,"duplicate","one property","duplicate property");}
 // operation must be a JSON string equal to read or update exactly. A wrong value echoes its raw
 // JSON, so "Read" is rejected with the quoted text as actual.
 if(!top.TryGetValue("operation",out var op))return Invalid("arguments.operation","missing","read or update","missing");if(op.ValueKind!=JsonValueKind.String)return Invalid("arguments.operation","wrongType","string read or update",ArgumentReader.TypeName(op));var operation=op.GetString();if(operation!="read"&&operation!="update")return Invalid("arguments.operation","invalidValue","read or update",op.GetRawText());
 // section is optional at this stage. JSON null counts as a wrong type here, not as an omission,
 // and a string must match a section key exactly.
 string? section=null;if(top.TryGetValue("section",out var sectionElement)){if(sectionElement.ValueKind!=JsonValueKind.String)return Invalid("arguments.section","wrongType","section string",ArgumentReader.TypeName(sectionElement));section=sectionElement.GetString()!;if(!RunOptionsService.Sections.ContainsKey(section))return Invalid("arguments.section","invalidValue","hydraulics, quality, reactions, times or energy",sectionElement.GetRawText());}
 // A read takes no changes, so even an empty changes object is rejected as misplaced. Section may
 // stay null, which the schema describes as reading every section.
 if(operation=="read"){if(top.ContainsKey("changes"))return Invalid("arguments.changes","misplaced","omitted for read","supplied property");return Valid(new() {Operation=operation!,Section=section,CancellationToken=token});}
 // An update needs both a section and an object-valued changes property.
 if(section==null)return Invalid("arguments.section","missing","section for update","missing");if(!top.TryGetValue("changes",out var changesElement))return Invalid("arguments.changes","missing","nonempty object","missing");if(changesElement.ValueKind!=JsonValueKind.Object)return Invalid("arguments.changes","wrongType","nonempty object",ArgumentReader.TypeName(changesElement));
 // Each key must exactly match a field of the chosen section. The JSON kind must then fit the
 // unwrapped native type: true or false for bool, a number inside Int32 for int (so 1.5 and
 // 3000000000 fail), finite numbers for float and double, strings as given, and enum names listed
 // in EnumValues, parsed to the member. A mismatch is wrongType, or invalidValue for enums. Every
 // converted value, null included, must pass field.Validate before it is added.
 var result=new Dictionary<string,object?>(StringComparer.Ordinal);foreach(var property in changesElement.EnumerateObject()){var path=ArgumentReader.PropertyPath("arguments.changes",property.Name);if(result.ContainsKey(property.Name))return Invalid(path,"duplicate","one property","duplicate property");var field=RunOptionsService.Sections[section].FirstOrDefault(f=>f.Name==property.Name);if(field is null)return Invalid(path,"unknown","writable canonical field in "+section,"unknown field");var value=property.Value;var underlying=Nullable.GetUnderlyingType(field.NativeType)??field.NativeType;object? converted;if(value.ValueKind==JsonValueKind.Null){if(!field.Nullable)return Invalid(path,"null","non-null "+underlying.Name,"null");converted=null;}else{if(underlying==typeof(bool)&&(value.ValueKind==JsonValueKind.True||value.ValueKind==JsonValueKind.False))converted=value.GetBoolean();else if(underlying==typeof(int)&&value.ValueKind==JsonValueKind.Number&&value.TryGetInt32(out var intValue))converted=intValue;else if(underlying==typeof(float)&&value.ValueKind==JsonValueKind.Number&&value.TryGetSingle(out var single)&&float.IsFinite(single))converted=single;else if(underlying==typeof(double)&&value.ValueKind==JsonValueKind.Number&&value.TryGetDouble(out var doubleValue)&&double.IsFinite(doubleValue))converted=doubleValue;else if(underlying==typeof(string)&&value.ValueKind==JsonValueKind.String)converted=value.GetString()!;else if(underlying.IsEnum&&value.ValueKind==JsonValueKind.String&&field.EnumValues.Contains(value.GetString()!,StringComparer.Ordinal))converted=Enum.Parse(underlying,value.GetString()!);else return Invalid(path,underlying.IsEnum?"invalidValue":"wrongType",underlying.IsEnum?string.Join(", ",field.EnumValues):underlying.Name,ArgumentReader.TypeName(value));}if(!field.Validate(converted,out message))return Invalid(path,"invalidValue",field.Expected,message??"invalid native value");result.Add(property.Name,converted);}
 // An empty changes object leaves the result empty and is rejected here. Otherwise the converted
 // values become the request's Changes.
 if(result.Count==0)return Invalid("arguments.changes","empty","at least one writable field","empty object");return Valid(new(){Operation=operation!,Section=section,Changes=result,CancellationToken=token});
 }
 /// <summary>
 /// A valid result has an empty message and no validation detail.
 /// </summary>
 static RunOptionsActionRequestParseResult Valid(RunOptionsActionRequest request)=>new(true,request,string.Empty,null);
 /// <summary>
 /// Joins path, expected and actual into one sentence. For example, a missing operation gives
 /// "arguments.operation expects read or update; received missing.". The result carries a default
 /// empty request rather than null.
 /// </summary>
 static RunOptionsActionRequestParseResult Invalid(string path,string code,string expected,string actual){var message=path+" expects "+expected+"; received "+actual+".";return new(false,new(),message,new ArgumentValidationError{Code=code,Path=path,Expected=expected,Actual=actual,Message=message,Hint="Use the exact-ID schema and canonical field names; supply JSON booleans/numbers without quotes. Preview again after correcting the field."});}
}
/// <summary>
/// Pairs the validity flag with either the parsed request or the message and structured error built
/// by Invalid.
/// </summary>
internal sealed record RunOptionsActionRequestParseResult(bool IsValid,RunOptionsActionRequest Request,string ErrorMessage,ArgumentValidationError? Validation);
/// <summary>
/// ConfirmationFingerprint is the JSON of Target(). Any change to the request, project, scenario,
/// context version or values fingerprint therefore changes the string. ExpiresAt, ConfirmationToken
/// and ExecutionPreview are not part of it.
/// </summary>
public sealed class RunOptionsActionPreview:IExecutionAuthorizationTarget{public RunOptionsActionRequest Request{get;init;}=new();public string ProjectIdentity{get;init;}=string.Empty;public string ScenarioName{get;init;}=string.Empty;public string ContextVersion{get;init;}=string.Empty;public string ValuesFingerprint{get;init;}=string.Empty;public DateTimeOffset ExpiresAt{get;set;}public ExecutionPreviewEnvelope? ExecutionPreview{get;private set;}public string ConfirmationToken{get;set;}=string.Empty;[JsonIgnore]public string ConfirmationFingerprint=>JsonSerializer.Serialize(Target());
 /// <summary>
 /// Adds fixed host, scope and selection values to the preview fields. The same shape is handed to
 /// the authorization interface.
 /// </summary>
 object Target()=>new{Request,ProjectIdentity,ScenarioName,ContextVersion,ValuesFingerprint,HostMode="arcgis",TargetScope="water",SelectionIdentity="unsaved"};
 /// <summary>
 /// ExecutionPreview has a private setter, so this explicit interface method is the only place in
 /// the class that sets it, together with the token and expiry.
 /// </summary>
 object IExecutionAuthorizationTarget.GetAuthorizationTarget()=>Target();void IExecutionAuthorizationTarget.SetExecutionAuthorization(ExecutionPreviewEnvelope preview,string token,DateTimeOffset expires){ExecutionPreview=preview;ConfirmationToken=token;ExpiresAt=expires;}}
public sealed class ScenarioActionCapabilityProvider:ICapabilityProvider,ICapabilityDefinitionProvider,ICapabilityAvailabilityProvider
{
    /// <summary>
    /// Decides, for each capability id, whether that action is currently available.
    /// </summary>
    private readonly Func<string,CapabilityAvailability> _availability;
    private readonly Func<string?> _availabilityVersion;
    /// <summary>
    /// With no arguments, every action is reported available under the fixed version "static".
    /// </summary>
    public ScenarioActionCapabilityProvider():this(_ => CapabilityAvailability.Available(),()=>"static"){}
    /// <summary>
    /// The availability function is required. When no version function is given, the version is
    /// "unversioned".
    /// </summary>
    public ScenarioActionCapabilityProvider(Func<string,CapabilityAvailability> availability,Func<string?>? availabilityVersion=null){_availability=availability??throw new ArgumentNullException(nameof(availability));_availabilityVersion=availabilityVersion??(()=>"unversioned");}
    /// <summary>
    /// Reports live availability for each id, in ScenarioActionIds.All order.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilities()=>ScenarioActionIds.All.Select(id=>Create(id,_availability(id))).ToArray();
    /// <summary>
    /// Definitions mark every id as Available, so they do not depend on the current state.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions()=>ScenarioActionIds.All.Select(id=>Create(id,CapabilityAvailability.Available())).ToArray();
    /// <summary>
    /// A null version from the supplied function becomes an empty string.
    /// </summary>
    public string GetAvailabilityVersion()=>_availabilityVersion()??string.Empty;
    /// <summary>
    /// Ids outside ScenarioActionIds are reported unavailable without calling the availability
    /// function.
    /// </summary>
    public CapabilityAvailability GetCapabilityAvailability(string capabilityId)=>ScenarioActionIds.Contains(capabilityId)?_availability(capabilityId):CapabilityAvailability.Unavailable("Unknown Scenario action capability.");
    private static CapabilityInfo Create(string capabilityId,CapabilityAvailability availability)
    {
        // Only ids from ScenarioActionIds.All reach this method, so the default switch branches
        // below cover assignTwinSet.
        var operation=ScenarioActionIds.Operation(capabilityId);
        // All scenario actions share the same lane, risk, approval requirement, domains, licenses
        // and host mode. Only the names, descriptions, argument schema and example change with the
        // operation.
        return new() { SchemaVersion="2026-10-13", CapabilityId=capabilityId, DisplayName=operation switch{"create"=>"Create Scenario","delete"=>"Delete Scenario","activate"=>"Activate Scenario",_=>"Assign Scenario Twin Set"}, Description=operation switch{"create"=>"Preview and create a scenario through the existing AquaTwin Scenario service without opening the native dialog.","activate"=>"Preview and activate an exact scenarioName through the shared native owner. Listing is optional; requires execution authorization. Accepts only scenarioName, without normalization.","delete"=>"Preview and delete a scenario through the existing AquaTwin Scenario service without opening the native dialog.",_=>"Preview and assign a Twin Set to a scenario through the existing AquaTwin Scenario service without opening the native dialog."}, Lane=CapabilityLane.Action,Domain={"model","digitalTwin","water","sewer","storm"},ObjectType="scenario",Licenses={"Water","Water Pro","Sewer","Sewer 2D"},HostMode={"arcgis"},Risk=CapabilityRisk.MutatingAction,RequiresApproval=true,Availability=availability,ArgumentSchema=ScenarioActionRequest.ArgumentSchema(operation), Examples={Example(operation)}};
    }
    /// <summary>
    /// Gives one sample argument set per operation. The default branch again stands for
    /// assignTwinSet.
    /// </summary>
    private static CapabilityExample Example(string operation)=>operation switch{"create"=>new(){Label="Create a scenario under Base",ArgumentsJson="{\"parentScenario\":\"Base\",\"name\":\"Proposed Conditions\",\"comment\":\"Planning scenario\"}"},"delete"=>new(){Label="Delete a scenario",ArgumentsJson="{\"name\":\"Proposed Conditions\"}"},"activate"=>new(){Label="Activate a known scenario without listing first",ArgumentsJson="{\"scenarioName\":\"Proposed Conditions\"}"},_=>new(){Label="Assign a Twin Set to a scenario",ArgumentsJson="{\"scenarioName\":\"Proposed Conditions\",\"typeId\":\"Junction\",\"twinSetName\":\"Selected Junctions\"}"}};
}
/// <summary>
/// Operation maps each id to the short name used by the switches above and by
/// ScenarioActionRequest.ArgumentSchema, and returns an empty string for any other id. Contains
/// compares ordinally, so ids are case-sensitive.
/// </summary>
public static class ScenarioActionIds{public const string Create="model.scenario.create";public const string Delete="model.scenario.delete";public const string Activate="model.scenario.activate";public const string AssignTwinSet="model.scenario.twinSet.assign";public static IReadOnlyList<string> All{get;}=new[]{Create,Delete,AssignTwinSet,Activate};public static bool Contains(string capabilityId)=>All.Contains(capabilityId,StringComparer.Ordinal);public static string Operation(string capabilityId)=>capabilityId switch{Create=>"create",Delete=>"delete",AssignTwinSet=>"assignTwinSet",Activate=>"activate",_=>string.Empty};}
