/*
 * Publishes and serves two groups of capabilities: a read that lists scenarios, and three mutating
 * Simple Control actions (create, edit, delete). It also parses the Scenario Manager surface
 * arguments and adds command and value schemas to host interaction elements. The providers build
 * fresh capability descriptors on every call and ask injected delegates for live availability,
 * while their definition lists always report Available. The read handler checks the capability ID
 * and arguments before passing the cancellation token to its adapter. The action handler parses
 * the arguments for both preview and run, and run first has to pass the execution authorization
 * guard. Confirm never confirms a handled action.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.ApiSurface.Read;

namespace AquaTwinAPI.Domain.Model;

/// <summary>Shared, normalized action and host-interaction contracts for ScenarioManager.</summary>
public static class ScenarioManagerInteractionArguments
{
    /// <summary>
    /// Accepts null or an object holding only surfaceKind and surfaceId. The surfaceId pattern is
    /// unanchored and matches any one character outside the whitespace class, so a string passes
    /// only if it contains at least one non-whitespace character. This matches the
    /// IsNullOrWhiteSpace check in TryParseOpenArguments.
    /// </summary>
    internal static readonly JsonElement OpenSchema=JsonSerializer.SerializeToElement(new {type=new[]{"object","null"},additionalProperties=false,properties=new Dictionary<string,object>{["surfaceKind"]=new{type="string",@enum=new[]{"scenarios"},description="Optional exact surface kind, without case or whitespace normalization."},["surfaceId"]=new{type=new[]{"string","null"},pattern="[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]",description="Optional visible native surface ID; null means no requested surface. A supplied nonblank string is trimmed before native resolution."}}});
    /// <summary>
    /// The empty properties map together with additionalProperties=false means the only accepted
    /// shapes are {} and null.
    /// </summary>
    static readonly JsonElement CommandSchema=JsonSerializer.SerializeToElement(new{type=new[]{"object","null"},additionalProperties=false,properties=new Dictionary<string,object?>(),description="No command options. Omitted/null arguments are also accepted. Execution confirmation tokens are owned by the gateway."});

    /// <summary>Normalizes capability arguments: null/omitted is definition-only.</summary>
    public static bool TryParseOpenArguments(JsonElement arguments, out string? surfaceId, out string error)
    => TryParseOpenArguments(arguments, out surfaceId, out error, out _);

    /// <summary>Normalizes capability arguments and returns the exact agent-facing repair.</summary>
    public static bool TryParseOpenArguments(JsonElement arguments, out string? surfaceId, out string error, out ArgumentValidationError? validation)
    {
        // Every output is reset first, and surfaceId is only assigned just before the final
        // success return, so any false result leaves surfaceId null.
        surfaceId=null;error=string.Empty;validation=null;
        // Omitted or null arguments succeed with no surface requested, which is the
        // definition-only case.
        if(arguments.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)return true;
        if(arguments.ValueKind!=JsonValueKind.Object)
        {
            error="Scenario Manager arguments must be a JSON object.";
            validation=ArgumentReader.WrongType("arguments","JSON object or null",arguments);
            return false;
        }

        // Names are collected ordinally because a JSON object can repeat a property. Rejecting
        // repeats means the TryGetProperty lookups below see exactly one value per name.
        var names=new HashSet<string>(System.StringComparer.Ordinal);
        foreach(var p in arguments.EnumerateObject())
        {
            // Matching is ordinal and case-sensitive, so "SurfaceId" is reported as unknown.
            // Properties are checked in document order, and the first unknown or repeated one
            // decides the error.
            if(p.Name is not("surfaceKind" or "surfaceId"))
            {
                error="Unknown Scenario Manager argument '"+p.Name+"'.";
                validation=new ArgumentValidationError{Code="unknown",Path=ArgumentReader.PropertyPath("arguments",p.Name),Expected="surfaceKind or surfaceId",Actual=JsonSerializer.Serialize(p.Name),Message=error,Hint="Use the selected capability's argumentSchema for accepted property names."};
                return false;
            }
            if(!names.Add(p.Name))
            {
                error="Duplicate Scenario Manager argument '"+p.Name+"'.";
                validation=new ArgumentValidationError{Code="duplicate",Path=ArgumentReader.PropertyPath("arguments",p.Name),Expected="one property with this name",Actual="duplicate property",Message=error,Hint="Remove the duplicate property."};
                return false;
            }
        }

        // No trimming or case folding is applied, so " scenarios" fails. A non-string such as 1
        // produces a WrongType error, while a wrong string such as "Scenarios" produces
        // invalidValue with the serialized string as Actual.
        if(arguments.TryGetProperty("surfaceKind",out var kind) &&(kind.ValueKind!=JsonValueKind.String||kind.GetString()!="scenarios"))
        {
            error="surfaceKind must be exactly scenarios.";
            validation=kind.ValueKind==JsonValueKind.String
                ?new ArgumentValidationError{Code="invalidValue",Path="arguments.surfaceKind",Expected="exactly scenarios",Actual=JsonSerializer.Serialize(kind.GetString()),Message=error}
                :ArgumentReader.WrongType("arguments.surfaceKind","string",kind);
            return false;
        }
        // An explicit null surfaceId is treated the same as an omitted one and leaves surfaceId
        // null.
        if(arguments.TryGetProperty("surfaceId",out var id)&&id.ValueKind!=JsonValueKind.Null)
        {
            // A whitespace-only string such as "  " gets the "empty" code. A number or object gets
            // a WrongType error instead.
            if(id.ValueKind!=JsonValueKind.String||string.IsNullOrWhiteSpace(id.GetString()))
            {
                error="surfaceId must be a nonempty string or null.";
                validation=id.ValueKind==JsonValueKind.String
                    ?new ArgumentValidationError{Code="empty",Path="arguments.surfaceId",Expected="nonblank string or null",Actual="blank string",Message=error}
                    :ArgumentReader.WrongType("arguments.surfaceId","nonempty string or null",id);
                return false;
            }
            // Trimming happens only after the value has passed the blank check, so the result is
            // never empty. For example, " S1 " becomes "S1".
            surfaceId=id.GetString()!.Trim();
        }
        return true;
    }

    /// <summary>Commands currently accept no options.</summary>
    public static ArgumentValidationError? ValidateCommand(JsonElement arguments)
    => arguments.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null?null:ArgumentReader.Object(arguments,"arguments");

    /// <summary>Converts a nested typed bounded JSON scalar without culture parsing.</summary>
    public static object? ToSemanticValue(JsonElement value)
    =>value.ValueKind switch
    {
        JsonValueKind.String=>value.GetString(),
        JsonValueKind.True=>true,
        JsonValueKind.False=>false,
        JsonValueKind.Undefined or JsonValueKind.Null=>null,
        _=>value.ToString()
    };

    /// <summary>Adds an invoke command to action elements and a value schema to value elements.</summary>
    public static HostInteractionElement DescribeElement(HostInteractionElement element)
    {
        // Element IDs are compared exactly. Only these eight IDs receive an invoke command.
        bool action=element.ElementId is "create" or "delete" or "applyTwinSetAssignment" or "refresh" or "close" or "confirm" or "cancel" or "makeCurrent";
        // These five IDs receive a set-value schema. The action and value lists share no ID, so an
        // element gets at most one of the two additions.
        bool value=element.ElementId is "selectedScenario" or "selectedAssetType" or "pendingTwinSetAssignment" or "name" or "comment";
        // Any other element is returned as the same instance, unchanged.
        if(!action&&!value)return element;
        // Builds a new element that copies the shown fields and adds the matching extra. An action
        // gets a single "invoke" command whose RequiresConfirmation is true only when Mode is
        // exactly "execute". A value element gets a schema note, and pendingTwinSetAssignment has
        // its own note, which says boolean and null values become empty.
        return new(){ElementId=element.ElementId,DisplayName=element.DisplayName,Description=element.Description,ElementType=element.ElementType,Mode=element.Mode,IsEnabled=element.IsEnabled,IsVisible=element.IsVisible,Value=element.Value,SupportedCommands=element.SupportedCommands,
            CommandDescriptions=action?new[]{new HostInteractionCommand{CommandId="invoke",DisplayName=element.DisplayName,RequiresConfirmation=element.Mode=="execute",ArgumentSchema=CommandSchema}}:null,
            SetValueSchema=value?JsonSerializer.SerializeToElement(new{valueType=new[]{"string","number","boolean","null","object","array"},note=element.ElementId=="pendingTwinSetAssignment"?"Strings are passed unchanged; numeric/object/array values use JSON text. Boolean/null values become empty for the staged assignment. Exact options, selected scenario/type and validation remain native-owned.":"Strings are passed unchanged; numeric/object/array values use JSON text, booleans remain boolean and null becomes null before the native form uses ToString or empty text. Exact identity/options and child field validation remain native-owned."}):null};
    }
}

/// <summary>Read capability provider for <c>model.scenario.list</c>.</summary>
public sealed class ScenarioReadCapabilityProvider:ICapabilityProvider,ICapabilityDefinitionProvider,ICapabilityAvailabilityProvider
{
    /// <summary>
    /// Compared ordinally in GetCapabilityAvailability and in ScenarioReadHandler.CanHandle.
    /// </summary>
    public const string CapabilityId="model.scenario.list";
    /// <summary>
    /// Evaluated on every GetCapabilities and GetCapabilityAvailability call, so results follow the
    /// current availability rather than a value captured at construction.
    /// </summary>
    readonly System.Func<CapabilityAvailability> _availability;
    /// <summary>
    /// A null delegate falls back to "unversioned", and the parameterless constructor supplies
    /// "static".
    /// </summary>
    readonly System.Func<string> _availabilityVersion;

    /// <summary>
    /// Passes the method group CapabilityAvailability.Available as the delegate, so this provider
    /// always reports the capability as available.
    /// </summary>
    public ScenarioReadCapabilityProvider():this(CapabilityAvailability.Available,()=>"static"){}

    /// <param name="availability">Current availability of the capability.</param>
    /// <param name="availabilityVersion">Version of the availability inputs.</param>
    public ScenarioReadCapabilityProvider(System.Func<CapabilityAvailability> availability,System.Func<string>? availabilityVersion=null)
    {_availability=availability??throw new System.ArgumentNullException(nameof(availability));_availabilityVersion=availabilityVersion??(()=>"unversioned");}

    /// <summary>
    /// Returns one descriptor built with the availability as it is at the time of the call.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilities()=>new[]{Create(_availability())};
    /// <summary>
    /// Definitions ignore the live delegate and always report Available, so the definition list
    /// does not change with host state.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions()=>new[]{Create(CapabilityAvailability.Available())};
    /// <summary>
    /// A null version from the delegate is reported as an empty string.
    /// </summary>
    public string GetAvailabilityVersion()=>_availabilityVersion()??string.Empty;
    /// <summary>
    /// Only the exact ID consults the delegate. Any other ID gets Unavailable without invoking it.
    /// </summary>
    public CapabilityAvailability GetCapabilityAvailability(string capabilityId)
    =>string.Equals(capabilityId,CapabilityId,System.StringComparison.Ordinal)?_availability():CapabilityAvailability.Unavailable("Unknown Scenario read capability.");

    /// <summary>
    /// A new descriptor is built on each call. Its argument schema declares only an object with no
    /// properties.
    /// </summary>
    static CapabilityInfo Create(CapabilityAvailability availability)=>new()
    {
        SchemaVersion="2026-10-13",
        CapabilityId=CapabilityId,
        DisplayName="List Scenarios",
        Description="Accepts exactly {}. Returns only activeScenario and scenarios, with native selectable names in flat catalog order, Base first. Pure snapshot; no editor commit or switch. Listing is optional before model.scenario.activate.",
        Lane=CapabilityLane.Read,
        Domain={"model","digitalTwin","water","sewer","storm"},
        ObjectType="scenario",
        Licenses={"Water","Water Pro","Sewer","Sewer 2D"},
        HostMode={"arcgis"},
        Risk=CapabilityRisk.VerifiedRead,
        RequiresApproval=false,
        Availability=availability,
        ArgumentSchema=JsonSerializer.SerializeToElement(new{type="object",additionalProperties=false,properties=new Dictionary<string,object?>()}),
        Examples={new(){Label="List selectable scenarios and active identity",ArgumentsJson="{}"}}
    };
}
/// <summary>Read handler for the scenario list capability.</summary>
public sealed class ScenarioReadHandler:IReadHandler
{
    /// <summary>
    /// Non-null by construction, since the constructor throws on null.
    /// </summary>
    readonly IScenarioReadAdapter _adapter;
    public ScenarioReadHandler(IScenarioReadAdapter adapter)=>_adapter=adapter??throw new System.ArgumentNullException(nameof(adapter));
    public bool CanHandle(string capabilityId)=>string.Equals(capabilityId,ScenarioReadCapabilityProvider.CapabilityId,System.StringComparison.Ordinal);
    public ReadResult Read(ReadRequest request)
    {
        // Unrelated IDs return NotSupported before any argument validation.
        if(!CanHandle(request.CapabilityId))return ReadResult.NotSupported(request.CapabilityId);
        // A non-null result means the arguments failed the object check, and it is returned as the
        // validation detail.
        var invalid=ArgumentReader.Object(request.Arguments,"arguments");
        if(invalid!=null)return ReadResult.InvalidRequest(request.CapabilityId,"Scenario list arguments must be exactly an empty JSON object.",invalid);
        // Cancellation is checked only after validation, so a malformed request is reported as
        // invalid even if the token is already cancelled.
        request.CancellationToken.ThrowIfCancellationRequested();
        // The adapter's result is returned unchanged.
        return _adapter.Read(request.CancellationToken);
    }
}

/// <summary>Snapshot of the active scenario and the selectable scenarios.</summary>
public sealed class ScenarioListResult
{
    /// <summary>
    /// Defaults to empty rather than null, so a default instance serializes to "" and an empty
    /// array.
    /// </summary>
    [JsonPropertyName("activeScenario")]public string ActiveScenario{get;init;}=string.Empty;
    /// <summary>
    /// The property initializer gives an empty array when no list is assigned.
    /// </summary>
    [JsonPropertyName("scenarios")]public IReadOnlyList<string> Scenarios{get;init;}=System.Array.Empty<string>();
}
/// <summary>Versioned model-neutral simple-control action capabilities.</summary>
public sealed class SimpleControlActionCapabilityProvider:ICapabilityProvider,ICapabilityDefinitionProvider,ICapabilityAvailabilityProvider
{
    /// <summary>
    /// Takes the capability ID, so each of the three actions can have its own availability.
    /// </summary>
    readonly System.Func<string,CapabilityAvailability> _availability;
    readonly System.Func<string> _availabilityVersion;

    /// <summary>
    /// The default delegate makes every action available and reports the availability version
    /// "static".
    /// </summary>
    public SimpleControlActionCapabilityProvider():this(_=>CapabilityAvailability.Available(),()=>"static"){}
    public SimpleControlActionCapabilityProvider(System.Func<string,CapabilityAvailability> availability,System.Func<string>? availabilityVersion=null)
    {_availability=availability??throw new System.ArgumentNullException(nameof(availability));_availabilityVersion=availabilityVersion??(()=>"unversioned");}

    /// <summary>
    /// Yields one descriptor per ID in the order of SimpleControlActionIds.All: create, edit,
    /// delete.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilities()=>SimpleControlActionIds.All.Select(id=>Create(id,_availability(id))).ToArray();
    /// <summary>
    /// As with the scenario provider, definitions always carry Available regardless of the
    /// delegate.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions()=>SimpleControlActionIds.All.Select(id=>Create(id,CapabilityAvailability.Available())).ToArray();
    public string GetAvailabilityVersion()=>_availabilityVersion()??string.Empty;
    /// <summary>
    /// Unknown IDs get Unavailable without calling the delegate.
    /// </summary>
    public CapabilityAvailability GetCapabilityAvailability(string capabilityId)
    =>SimpleControlActionIds.Contains(capabilityId)?_availability(capabilityId):CapabilityAvailability.Unavailable("Unknown Simple Control action capability.");

    static CapabilityInfo Create(string capabilityId,CapabilityAvailability availability)
    {
        // Maps the ID to "create", "edit" or "delete". Only IDs from SimpleControlActionIds.All
        // reach this method through the provider's own calls.
        var operation=SimpleControlActionIds.Operation(capabilityId);
        // Only delete is targeted. The targeted flag selects the single-controlUid description,
        // label and example, while create and edit share the full form description.
        var targeted=operation=="delete";
        return new()
        {
            SchemaVersion="2026-10-13",
            CapabilityId=capabilityId,
            DisplayName=operation switch{"create"=>"Create Simple Control","edit"=>"Edit Simple Control",_=>"Delete Simple Control"},
            Description=(targeted?
                "Accepts exactly one string controlUid: a nonempty current native GUID from model.simpleControl.list. Removes exactly the selected statement.":
                "Requires string assetType, assetId, status (Open, Closed, Setting), and controlType (Below, Above, Timer, TimeOfDay). Requires string setting only for Setting; nodeId and level only for Below/Above; time only for Timer; clockTime only for TimeOfDay. "+(operation=="edit"?
                    "Also requires string controlUid: a nonempty current native GUID from model.simpleControl.list. Replaces that statement's complete definition in its existing position, preserving native comment semantics.":
                    "Appends one statement; an asset may already have other controls. controlUid is not accepted for create.")
            )+" Arguments must be one JSON object; reject unknown or duplicate properties, non-string or empty values, irrelevant fields and embedded CR/LF. Native validation owns asset/node resolution, type compatibility and numeric/time syntax. Preview is read-only and describes the actual full native Controls save, including possible UID replacement and Enable effects on other controls. Existing approval is required to apply; this does not save to disk or run hydraulics. Result reports operation, current context, requested/affected/resulting UID when available, observed change and model application completion. Refresh model.simpleControl.list after a native save; UIDs are not persistent.",
            Lane=CapabilityLane.Action,
            Domain={"model","digitalTwin","water"},
            ObjectType="simpleControl",
            Licenses={"Water","Water Pro"},
            HostMode={"arcgis"},
            Risk=CapabilityRisk.MutatingAction,
            RequiresApproval=true,
            Availability=availability,
            ArgumentSchema=SimpleControlActionRequest.ArgumentSchema(operation),
            Examples={new()
            {
                // The example arguments follow the operation. Edit and delete use a placeholder
                // UID that callers are told to replace.
                Label=targeted?"Remove one current statement (replace example UID)":"Native form values (replace example asset IDs and edit UID)",
                ArgumentsJson=operation switch
                {
                    "create"=>"{\"assetType\":\"Pump\",\"assetId\":\"P1\",\"status\":\"Open\",\"controlType\":\"Below\",\"nodeId\":\"T1\",\"level\":\"10\"}",
                    "edit"=>"{\"controlUid\":\"11111111-1111-1111-1111-111111111111\",\"assetType\":\"Pump\",\"assetId\":\"P1\",\"status\":\"Closed\",\"controlType\":\"Timer\",\"time\":\"2\"}",
                    _=>"{\"controlUid\":\"11111111-1111-1111-1111-111111111111\"}"
                }
            }}
        };
    }
}

/// <summary>Capability IDs of the Simple Control actions.</summary>
public static class SimpleControlActionIds
{
    /// <summary>
    /// The three IDs are compared ordinally by Contains and matched exactly by Operation.
    /// </summary>
    public const string Create="model.simpleControl.create";
    public const string Edit="model.simpleControl.edit";
    public const string Delete="model.simpleControl.delete";
    /// <summary>
    /// This order sets the order in which the provider lists capabilities.
    /// </summary>
    public static IReadOnlyList<string> All{get;}=new[]{Create,Edit,Delete};
    /// <summary>
    /// The comparison is ordinal, so the IDs are case-sensitive.
    /// </summary>
    public static bool Contains(string capabilityId)=>All.Contains(capabilityId,System.StringComparer.Ordinal);
    /// <summary>
    /// Any ID outside the three returns an empty string.
    /// </summary>
    public static string Operation(string capabilityId)=>capabilityId switch{Create=>"create",Edit=>"edit",Delete=>"delete",_=>string.Empty};
}

/// <summary>Mutating action selection/confirmation/execution for Simple Control actions.</summary>
public sealed class SimpleControlActionHandler:IActionHandler
{
    /// <summary>
    /// Null when the parameterless constructor is used. In that case Preview and Run still validate
    /// arguments and then return Blocked.
    /// </summary>
    readonly ISimpleControlActionRunner? _runner;
    public SimpleControlActionHandler(){}
    public SimpleControlActionHandler(ISimpleControlActionRunner runner)=>_runner=runner??throw new System.ArgumentNullException(nameof(runner));

    public bool CanHandle(string capabilityId)=>SimpleControlActionIds.Contains(capabilityId);
    public ActionResult Preview(ActionPreviewRequest request)
    {
        // The order of checks is: supported ID, cancellation, argument parse, runner presence,
        // runner preview, success outcome, then payload type.
        if(!CanHandle(request.CapabilityId))return ActionResult.NotSupported(request.CapabilityId);
        request.CancellationToken.ThrowIfCancellationRequested();
        var parsed=SimpleControlActionRequest.Parse(request.CapabilityId,request.Arguments,request.CancellationToken);
        if(!parsed.IsValid)return ActionResult.InvalidRequest(request.CapabilityId,parsed.ErrorMessage,parsed.Validation);
        if(_runner==null)return Blocked(request.CapabilityId);
        var result=_runner.Preview(parsed.Request);
        // Runner results other than an exact "success" outcome are passed through unchanged.
        if(!string.Equals(result.Outcome,"success",System.StringComparison.Ordinal))return result;
        // A success without a SimpleControlActionPreview payload is turned into NotReady, so the
        // caller never sees a success lacking a previewable target.
        if(result.Payload is not SimpleControlActionPreview preview)return ActionResult.NotReady(request.CapabilityId,"Simple Control preview did not resolve an executable target.");
        // The runner's success is rewrapped with this handler's name and the typed preview as the
        // payload.
        return ActionResult.Success(request.CapabilityId,nameof(SimpleControlActionHandler),preview,"Simple Control action is ready. Use the returned short-lived confirmationToken with run_action.");
    }
    /// <summary>
    /// Handled IDs always return Blocked, so confirmation never proceeds through this method.
    /// </summary>
    public ActionResult Confirm(ActionConfirmation request)=>CanHandle(request.CapabilityId)?Blocked(request.CapabilityId):ActionResult.NotSupported(request.CapabilityId);
    public ActionResult Run(ActionRunRequest request)
    {
        if(!CanHandle(request.CapabilityId))return ActionResult.NotSupported(request.CapabilityId);
        // The authorization guard runs before argument parsing. A non-null result stops the run,
        // and on success the guard supplies the expected preview and the authorization passed to
        // the runner.
        var guard=ActionExecutionAuthorizationGuard.Require<SimpleControlActionPreview>(request,request.CapabilityId,out var expected,out var authorization);
        if(guard!=null)return guard;
        request.CancellationToken.ThrowIfCancellationRequested();
        // The arguments are parsed again at run time rather than reused from the preview, so
        // invalid arguments are rejected here as well.
        var parsed=SimpleControlActionRequest.Parse(request.CapabilityId,request.Arguments,request.CancellationToken);
        if(!parsed.IsValid)return ActionResult.InvalidRequest(request.CapabilityId,parsed.ErrorMessage,parsed.Validation);
        // The null-forgiving operator relies on the guard returning null only after it has
        // supplied the expected preview.
        return _runner==null?Blocked(request.CapabilityId):_runner.Run(parsed.Request,expected!,authorization);
    }
    /// <summary>
    /// Shared NotReady result for a missing runner, carrying a fixed payload object of three flags.
    /// </summary>
    static ActionResult Blocked(string capabilityId)=>ActionResult.NotReady(capabilityId,"Simple Control direct action execution requires an ArcGIS host action runner.",new{getsatPreviewToken=false,runsNativeRoutine=true,nativeControlMutated=false});
}
