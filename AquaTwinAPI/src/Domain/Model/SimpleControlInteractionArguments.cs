/*
 * Parses and describes the arguments for a Simple Control interaction surface. The open-options
 * record checks a JSON object one property at a time, in input order, and stops at the first
 * failure, which it reports as a structured error built by OpenFailure. Its plain error text is
 * cleared only on success. The static helpers publish JSON Schemas for opening, for setting values
 * and for commands, and they check that set values are raw strings and that commands carry no
 * arguments. SimpleControlInteractionContract names the eight commands, builds semantic UI
 * elements that carry these descriptions only on request, and re-checks an approved execution
 * preview against the live session just before Apply.
 */
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.HostInteraction;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
namespace AquaTwinAPI.Domain.Model; public sealed record SimpleControlOpenOptions(string? SurfaceId=null,string? AssetType=null,string? AssetId=null){ public static bool TryParse(JsonElement arguments,out SimpleControlOpenOptions options,out string error)=>TryParse(arguments,out options,out error,out _); public static bool TryParse(JsonElement arguments,out SimpleControlOpenOptions options,out string error,out ArgumentValidationError? validation){ options=new(); error="Simple Control session arguments must be an object with surfaceKind=simpleControl and optional surfaceId or paired assetType/assetId."; validation=null; if(arguments.ValueKind!=JsonValueKind.Object){validation=SimpleControlInteractionArguments.OpenFailure("wrongType","arguments","JSON object",SimpleControlInteractionArguments.Actual(arguments),"Supply an object with surfaceKind=simpleControl and only the optional surfaceId/paired assetType/assetId fields.");return false;} var values=new Dictionary<string,string>(StringComparer.Ordinal);foreach(var property in arguments.EnumerateObject()){var path=ArgumentReader.PropertyPath("arguments",property.Name);if(property.Name is not ("surfaceKind" or "surfaceId" or "assetType" or "assetId")){validation=SimpleControlInteractionArguments.OpenFailure("unknown",path,"surfaceKind, surfaceId, assetType or assetId",JsonSerializer.Serialize(property.Name),"Use an exact field name from this capability's argumentSchema.");return false;} if(property.Value.ValueKind is not JsonValueKind.String){validation=SimpleControlInteractionArguments.OpenFailure("wrongType",path,"nonempty single-line raw string",property.Value.GetRawText(),"Use a string directly; optional supplied nulls and primitive conversion are not accepted.");return false;} var text=property.Value.GetString()!; if(string.IsNullOrEmpty(text)||text.Contains('\r')||text.Contains('\n')){validation=SimpleControlInteractionArguments.OpenFailure(string.IsNullOrEmpty(text)?"empty":"invalidValue",path,"nonempty single-line raw string",property.Value.GetRawText(),"Supply nonempty text without CR/LF. Other spaces and spelling are retained without normalization.");return false;} if(!values.TryAdd(property.Name,text)){validation=SimpleControlInteractionArguments.OpenFailure("duplicate",path,"one exact property with this name",property.Value.GetRawText(),"Remove the duplicate property. Every occurrence is checked in input order before the final surfaceKind/pair checks.");return false;}} if(!values.TryGetValue("surfaceKind",out var kind)||kind!="simpleControl"){validation=SimpleControlInteractionArguments.OpenFailure(kind is null?"missing":"invalidValue","arguments.surfaceKind","exactly simpleControl",kind is null?"missing":JsonSerializer.Serialize(kind),"Use surfaceKind=simpleControl with exact casing and no padding.");return false;} if(values.ContainsKey("assetType")!=values.ContainsKey("assetId")){var missingName=values.ContainsKey("assetType")?"assetId":"assetType";validation=SimpleControlInteractionArguments.OpenFailure("missing","arguments."+missingName,"paired assetType and assetId strings","missing","Supply both assetType and assetId, or omit both. Native scope validation occurs after parsing.");return false;} options=new(get("surfaceId"),get("assetType"),get("assetId")); error=""; return true; string? get(string key)=>values.TryGetValue(key,out var value)?value:null; } }
/// <summary>
/// Static helpers shared by the record's parser and by SimpleControlInteractionContract, which
/// builds its elements' schemas from DescribeValue and DescribeCommand.
/// </summary>
public static class SimpleControlInteractionArguments
{
    /// <summary>
    /// Used as the Message of every open failure. The record's TryParse puts the same text in its
    /// error output, so both failure channels agree.
    /// </summary>
    internal const string OpenError = "Simple Control session arguments must be an object with surfaceKind=simpleControl and optional surfaceId or paired assetType/assetId.";
    /// <summary>
    /// Element IDs that get a single-line string setter schema from DescribeValue. In that method's
    /// switch, every listed ID except clockTime has its own case, so clockTime alone reaches the
    /// default TimeOfDay text.
    /// </summary>
    private static readonly string[] ChildValues = ["assetType","assetId","status","setting","controlType","nodeId","level","time","clockTime"];
    /// <summary>
    /// The negated pattern rejects any string containing CR or LF, and minLength 1 rejects empty
    /// text. Together they mirror the runtime empty/CRLF check for each open field.
    /// </summary>
    private static object OpenText(string description) =>
        new { type = "string", minLength = 1, not = new { pattern = @"[\r\n]" }, description };
    /// <summary>
    /// Serialized once when the class initializes. additionalProperties=false matches the runtime
    /// unknown-name rejection, and the two-way dependentRequired matches the pair check. For
    /// example, {"surfaceKind":"simpleControl","assetType":"Pump"} fails both checks because
    /// assetId is absent.
    /// </summary>
    public static JsonElement OpenSchema { get; } = JsonSerializer.SerializeToElement(new
    {
        type = "object",
        additionalProperties = false,
        required = new[] { "surfaceKind" },
        properties = new
        {
            surfaceKind = new { type = "string", @const = "simpleControl" },
            surfaceId = OpenText("Optional exact returned native surface ID; no trimming, normalization or inferred prefix."),
            assetType = OpenText("Optional native controlled-link type, paired with assetId. Native scope resolution owns exact type/model membership; no action aliases or normalization."),
            assetId = OpenText("Optional exact native controlled-link ID, paired with assetType. Preserve spelling, spaces and leading zeros; native scope resolution remains authoritative.")
        },
        dependentRequired = new Dictionary<string, string[]> { ["assetType"] = ["assetId"], ["assetId"] = ["assetType"] },
        description = "Only four exact fields are admitted. Every supplied value must be a nonempty single-line raw string, including optional fields; whitespace alone is retained. Per-property validation follows input order: unknown name, type, empty/CRLF, duplicate. Duplicate exact keys reject at runtime; JSON Schema cannot describe duplicated JSON members. Final checks require exact surfaceKind=simpleControl and paired assetType/assetId. Parsing precedes cancellation/UI dispatch/native readiness; existing compatible-parent attachment, conflict/ownership checks and native child/modal/save lifecycle remain authoritative."
    });
    /// <summary>
    /// All open failures share the OpenError message; only the code, path, expected, actual and
    /// hint differ, so callers tell failures apart by those fields.
    /// </summary>
    internal static ArgumentValidationError OpenFailure(string code,string path,string expected,string actual,string hint)=>new(){Code=code,Path=path,Expected=expected,Actual=actual,Message=OpenError,Hint=hint};
    /// <summary>
    /// An Undefined element, such as a default JsonElement, is reported as "missing". Anything else
    /// is reported as its raw JSON text, so the number 5 appears as 5 and a string keeps its
    /// quotes.
    /// </summary>
    internal static string Actual(JsonElement value)=>value.ValueKind==JsonValueKind.Undefined?"missing":value.GetRawText();
    /// <summary>
    /// Checks only the JSON kind: any string passes, including an empty or multi-line one, and
    /// returns null. A number 5 returns wrongType with Actual "5". Field availability and
    /// conversion are left to later native steps.
    /// </summary>
    public static ArgumentValidationError? ValidateValue(JsonElement value)=>value.ValueKind is not JsonValueKind.String?new(){Code="wrongType",Path="value",Expected="raw JSON string",Actual=Actual(value),Message="Native Simple Control fields require a string value.",Hint="Supply the string directly, without a value wrapper or primitive conversion. Current native field availability and further validation are unchanged."}:null;
    /// <summary>
    /// Returns null for omitted, null or {} arguments. A non-empty object reports "unknown" for its
    /// first property only: {"a":1,"b":2} yields a path built from "a" and Actual "\"a\"". Any
    /// other kind, such as [] or 3, reports wrongType with its raw text.
    /// </summary>
    public static ArgumentValidationError? ValidateCommandArguments(JsonElement arguments)=>arguments.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null||(arguments.ValueKind==JsonValueKind.Object&&!arguments.EnumerateObject().Any())?null:new(){Code=arguments.ValueKind==JsonValueKind.Object?"unknown":"wrongType",Path=arguments.ValueKind==JsonValueKind.Object?ArgumentReader.PropertyPath("arguments",arguments.EnumerateObject().First().Name):"arguments",Expected="omitted/null arguments or an empty JSON object",Actual=arguments.ValueKind==JsonValueKind.Object?JsonSerializer.Serialize(arguments.EnumerateObject().First().Name):Actual(arguments),Message="Simple Control commands take no arguments.",Hint="Omit arguments or supply null/{}. No command-specific fields are consumed; confirmation-token handling remains with the gateway."};
    /// <summary>
    /// selectedControlUid gets minLength 1 but no CR/LF pattern. IDs listed in ChildValues get the
    /// CR/LF pattern but no minLength, so empty text passes. Any other ID returns null, which
    /// leaves an editable element without a setter schema.
    /// </summary>
    public static JsonElement? DescribeValue(string elementId)=>elementId=="selectedControlUid"?JsonSerializer.SerializeToElement(new{type="string",minLength=1,description="Raw string without wrapper/coercion. Native Guid.TryParse accepts its full supported formats/padding, requires a nonzero GUID and then checks current editor membership. Read current controls/selectedControlUid; do not invent a UID or enforce a canonical UUID format. Existing command/readiness/child routing checks precede native selection and selection-error handling."}):Array.IndexOf(ChildValues,elementId)<0?null:JsonSerializer.SerializeToElement(new{type="string",not=new{pattern=@"[\r\n]"},description="Raw single-line string without wrappers/coercion/trimming; empty text is allowed by this setter. Child closed-state check precedes the single-line check, then native field-specific availability/conversion. "+(elementId switch{"assetType"=>"Use an exact current assetTypeOptions value. Native asset-scoped children lock the controlled link and reject edits before selecting the combo item.","assetId"=>"Retain raw exact asset-ID spelling/spaces; the native asset-scoped child may lock this field. Model lookup belongs to native acceptance.","status"=>"Use an exact current statusOptions value. Setting is accepted only when the native option is enabled; no extra alias/case normalization.","controlType"=>"Use an exact current controlTypeOptions value. The selected native condition controls enabled/visible inputs; no direct-action parser is substituted.","setting"=>"Available only for the currently enabled Setting action. Raw text is assigned without a numeric parser on this setter; native validation/statement construction occurs later.","nodeId"=>"Available only when the native Node control is enabled. Retain raw ID text; native model membership/acceptance occurs later.","level"=>"Available for Below or Above only. Raw text is assigned; numeric meaning/range and statement validation stay native-owned.","time"=>"Available for Timer only. Raw text is assigned; native time parsing/statement validation occurs later.",_=>"Available for TimeOfDay only. Raw text is assigned; native clock-time parsing/statement validation occurs later."})});
    /// <summary>
    /// Each known command maps to one descriptor whose CommandId is always "invoke" and whose
    /// DisplayName carries the command name. RequiresConfirmation is true only for save and close.
    /// The schema admits an object with no properties, or null. Of the eight commands, only discard
    /// falls to the switch default. Unknown IDs return null.
    /// </summary>
    public static IReadOnlyList<HostInteractionCommand>? DescribeCommand(string commandId)=>SimpleControlInteractionContract.Commands.Contains(commandId)?[new(){CommandId="invoke",DisplayName=commandId,RequiresConfirmation=SimpleControlInteractionContract.ExecuteCommands.Contains(commandId),ArgumentSchema=JsonSerializer.SerializeToElement(new{type=new[]{"object","null"},properties=new Dictionary<string,object>(),additionalProperties=false,description="Arguments must be omitted, null or an empty object. The existing command/argument guard precedes binding/UI dispatch; save/close alone are Execute and the other six commands are Assist. "+commandId switch {"add" or "edit"=>"Reserve the existing native child opening and invoke its modal workflow. Availability/selection/reservation and dispatch remain native-owned; acceptance stages text only.","remove"=>"Stage native removal of the currently selected control; applied model controls remain unchanged until the existing parent Apply path.","childAccept" or "childCancel"=>"Use native child acceptance/cancellation. The adapter waits for the existing child completion after modal close before returning parent staging state; validation may retain an open child.","save" or "close"=>"Existing Execute authorization/start, native validation/confirmation and current-target revalidation precede Apply. Save scope, UID replacement/enable behavior, persistence, cancellation and parent close outcomes retain native authority.",_=>"Use the existing parent discard path, retaining native dirty/child/closed/executing checks and leaving applied controls unchanged."}})}]:null;
}
/// <summary>
/// Returns null when Apply may proceed, and otherwise a NotReady or Cancelled result. The checks
/// run in order: an execution start and approved preview must exist, then cancellation is honored,
/// then the element must be enabled, in execute mode, with an unchanged context stamp.
/// SingleOrDefault throws if several elements share the ID. Finally it rebuilds the authorization
/// target from the current session and compares canonical forms, so any change to the pending
/// Controls since approval blocks Apply.
/// </summary>
public static class SimpleControlInteractionContract { public static HostInteractionResult? RevalidateApply(HostInteractionInvokeElementRequest request, HostInteractionSession session, AquaTwinAPI.ApiSurface.Authorization.ExecutionContextSnapshot context) { if(request.ExecutionStart?.HasStarted!=true||request.ApprovedExecutionPreview is null) return HostInteractionResult.NotReady(session.CapabilityId,"Native Apply requires an authorized execution start."); if(request.CancellationToken.IsCancellationRequested)return HostInteractionResult.Cancelled(session.CapabilityId,nameof(SimpleControlInteractionContract),new{applied=false},"Native operation cancelled before Apply."); var element=session.Elements.SingleOrDefault(e=>e.ElementId==request.ElementId);if(element is null||!element.IsEnabled||element.Mode!="execute"||context.Stamp!=request.ApprovedExecutionPreview.Context.Stamp)return HostInteractionResult.NotReady(session.CapabilityId,"The native execution context changed before Apply."); var actual=JsonSerializer.SerializeToElement(HostInteractionGateway.CreateInteractionAuthorizationTarget(session,element));return AquaTwinAPI.ApiSurface.Authorization.ExecutionAuthorizationCanonicalizer.Canonicalize(actual)==AquaTwinAPI.ApiSurface.Authorization.ExecutionAuthorizationCanonicalizer.Canonicalize(request.ApprovedExecutionPreview.Target)?null:HostInteractionResult.NotReady(session.CapabilityId,"The native pending Controls target changed before Apply."); }
    /// <summary>
    /// Ordinal comparison, so "Save" does not match. Membership here alone decides
    /// RequiresConfirmation in DescribeCommand.
    /// </summary>
    public static readonly IReadOnlySet<string> ExecuteCommands=new HashSet<string>(["save","close"],StringComparer.Ordinal);
    /// <summary>
    /// The ordinal set of exactly eight command IDs. DescribeCommand returns null for anything
    /// outside it.
    /// </summary>
    public static readonly IReadOnlySet<string> Commands=new HashSet<string>(["add","edit","remove","childAccept","childCancel","save","close","discard"],StringComparer.Ordinal);
    /// <summary>
    /// The authorization target travels in Value. Command descriptions are computed only when
    /// includeDescriptions is true, so plain listings carry null CommandDescriptions.
    /// </summary>
    public static HostInteractionElement Command(string id,string mode,bool enabled,object? authorizationTarget=null,bool includeDescriptions=false)=>new(){ElementId=id,DisplayName=id,ElementType="semanticUi",Mode=mode,IsEnabled=enabled,IsVisible=true,Value=authorizationTarget,SupportedCommands=["invoke"],CommandDescriptions=includeDescriptions?SimpleControlInteractionArguments.DescribeCommand(id):null};
    /// <summary>
    /// editable maps to mode "assist", and otherwise to "view". A setter schema is attached only
    /// when both flags are true, and it still stays null for IDs DescribeValue does not know.
    /// </summary>
    public static HostInteractionElement Value(string id,object? value,bool editable=false,bool enabled=true,bool includeDescriptions=false)=>new(){ElementId=id,DisplayName=id,ElementType="semanticUi",Mode=editable?"assist":"view",IsEnabled=enabled,IsVisible=true,Value=value,SetValueSchema=includeDescriptions&&editable?SimpleControlInteractionArguments.DescribeValue(id):null};
}
