/*
 * Exposes the ArcGIS graph workspace form as a host interaction session that an external caller
 * can open, inspect and drive through named commands. Open registers the current workspace under a
 * session id and records the active project, and every later call revalidates the id through
 * Require. InvokeElement dispatches each command onto the form or GraphWorkspaceService and
 * returns a fresh session snapshot with any payload. All public entry points except SetElement run
 * through Ui, so form and service calls happen on the WPF dispatcher. Graph creation, restore and
 * source reads pass a domain and license gate first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.Domain.Model;
using CyneTra.AssetModule;
using CyneTra.Core.Info;

namespace CyneTra.ArcGISProUI.Mcp;
/// <summary>
/// Adapter instance state is only touched inside Ui callbacks and the form's FormClosed handler, so
/// the plain dictionaries are never accessed from the caller's thread directly.
/// </summary>
internal sealed class ArcGisGraphWorkspaceInteractionAdapter:IHostInteractionAdapter
{
const string Capability="model.graphWorkspace.dialog.session";
/// <summary>
/// Maps session id to the workspace form; several ids never point at one form because Open reuses
/// an existing id for the same form.
/// </summary>
readonly Dictionary<string,frmAssetGraphWorkspace> _sessions=new();
/// <summary>
/// Project (AssetRegInfo) reference captured when the session was opened; Require compares it by
/// reference so a session dies when the project is switched.
/// </summary>
readonly Dictionary<string,object?> _sessionProjects=new();
/// <summary>
/// Saved workspace names created through saveAs here, mapped to the project they were saved in;
/// case-insensitive so deleteSaved matches regardless of spelling case.
/// </summary>
readonly Dictionary<string,object?> _createdNames=new(StringComparer.OrdinalIgnoreCase);
/// <summary>
/// Advertised command element ids, in the order they appear after the two state elements in each
/// session snapshot.
/// </summary>
static readonly string[] Commands=new[]{"newWorkspace","createGraph","selectGraph","openGraph","activate","float","dock",
"closeGraph","layout","controls","refreshAll","chart","sourceData","screenshot","saveAs","save","openSaved","deleteSaved","context","close"};
public bool CanOpen(string capabilityId,string hostKind)=>capabilityId==Capability&&hostKind.Equals("arcgis",StringComparison.OrdinalIgnoreCase);
public bool CanHandleInteraction(string interactionId)=>interactionId.StartsWith("graphWorkspace:",StringComparison.Ordinal);
/// <summary>
/// Availability only depends on whether an AquaTwin project is loaded, matching the NotReady check
/// inside Open.
/// </summary>
public static CapabilityAvailability GetAvailability()=>CyneTra.Application.AssetService.GetInstance()?.AssetRegInfo==null?
CapabilityAvailability.Unavailable("Open an AquaTwin project first."):CapabilityAvailability.Available();
public HostInteractionResult Open(HostInteractionOpenRequest request)=>Ui(request.CancellationToken,()=>{
if(!CanOpen(request.CapabilityId,request.HostKind))return Task.FromResult(HostInteractionResult.NotSupported(Capability));
if(CyneTra.Application.AssetService.GetInstance()?.AssetRegInfo==null)
return Task.FromResult(HostInteractionResult.NotReady(Capability,"Open an AquaTwin project first."));
// Uses the single current workspace, creating it if needed; if it is already registered its
// existing id is returned rather than a second one.
var workspace=GraphWorkspaceService.GetOrCreateWorkspace();
var existing=_sessions.FirstOrDefault(p=>ReferenceEquals(p.Value,workspace));
// The default KeyValuePair from FirstOrDefault has a null Key, which is how an unregistered
// workspace is detected.
var id=existing.Key??"graphWorkspace:"+Guid.NewGuid().ToString("N");
_sessions[id]=workspace;
// Refreshed on every Open, so reopening after a project switch rebinds the existing id to the new
// project.
_sessionProjects[id]=CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
// The close handler is attached only when the id is new, so repeated Open calls never stack
// duplicate handlers; closing the form removes both map entries and later calls with that id fail
// in Require.
if(existing.Key==null)workspace.FormClosed+=(_,_)=>{_sessions.Remove(id);_sessionProjects.Remove(id);};
return Task.FromResult(Ok(Session(id,workspace,true)));});
public HostInteractionResult GetState(HostInteractionStateRequest request)=>Ui(request.CancellationToken,()=>
Task.FromResult(Ok(Session(request.InteractionId,Require(request.InteractionId),true))));
/// <summary>
/// Direct element setting is always rejected; all changes go through InvokeElement commands.
/// </summary>
public HostInteractionResult SetElement(HostInteractionSetElementRequest request)=>
HostInteractionResult.InvalidRequest(Capability,"Use the advertised commands with invoke_interaction_element.",GraphWorkspaceInteractionArguments.DescribeUnknownElement(request.ElementId,"Use the advertised commands with invoke_interaction_element."));
public HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request)=>Ui(request.CancellationToken,async()=>{
var session=Require(request.InteractionId);
// The guard sees a snapshot without descriptions; a non-null result means the start was refused
// and is returned without running any command.
var start=HostInteractionExecutionGuard.RequireAuthorizedStart(request,Session(request.InteractionId,session));
if(start!=null)return start;
var args=request.Arguments;
object? payload=null;
switch(request.ElementId){
// Refuses while any graph is open so that creating a new workspace cannot drop open documents.
case "newWorkspace":if(session.GraphCount>0)throw new InvalidOperationException("Close graphs before creating a new workspace; existing work is not discarded.");
if(!await GraphWorkspaceService.OpenNewWorkspaceAsync())throw new InvalidOperationException("New workspace could not be opened.");break;
// Scenario is applied before the timestep, so a bad timestep can fail after the scenario has
// already changed.
case "context":
var data=DocWinData.Instance??throw new InvalidOperationException("Open Data Explorer first.");
if(CyneTra.Application.AssetService.GetInstance().IsDigitalTwinDirty)throw new InvalidOperationException("Save or discard your Digital Twin edits before changing test context.");
JsonElement scenarioElement=default,timeStepElement=default;
// A missing scenario argument becomes an empty string, which SetScenarioID then has to accept or
// reject.
if(GraphWorkspaceInteractionArguments.TryProperty(args,"scenario",out scenarioElement)&&!data.SetScenarioID(GraphWorkspaceInteractionArguments.StringValue(scenarioElement,"arguments.scenario")??""))throw GraphWorkspaceInteractionArguments.InputFailure("arguments.scenario","a current project scenario",scenarioElement.GetRawText(),"Scenario not found.","Read the current project scenarios; scenario changes retain their native order before timestep.","invalidValue");
// Valid range is 0 to count minus 1, checked against the count after any scenario change; with 24
// timesteps, 23 is accepted and 24 is rejected.
if(GraphWorkspaceInteractionArguments.TryProperty(args,"timeStep",out timeStepElement)){var timeStep=GraphWorkspaceInteractionArguments.Int32(args,"timeStep");if(timeStep<0||timeStep>=data.GetTimeStepCount())throw GraphWorkspaceInteractionArguments.InputFailure("arguments.timeStep","index within current modelContext.timeStepCount",timeStepElement.GetRawText(),"Timestep is out of range.","Read current timeStepCount. A scenario change may already have occurred; no atomicity is added.","invalidValue");data.SetActiveTimeStep(timeStep);}break;
case "createGraph":
// Enum.TryParse also accepts numeric strings such as "999"; IsDefined rejects those, and the type
// must also be offered for the current water or sewer project.
if(!(Enum.TryParse(GraphWorkspaceInteractionArguments.Text(args,"graphType"),true,out GraphType type)&&Enum.IsDefined(typeof(GraphType),type))||
!GraphWorkspaceService.GetNewGraphTypes(CyneTra.Application.AssetService.GetInstance().AssetRegInfo.IsWater()).Contains(type))throw GraphWorkspaceInteractionArguments.InputFailure("arguments.graphType",
"graphType from modelContext.availableGraphTypes",args.GetProperty("graphType").GetRawText(),"graphType is not available for the active project.","Read current availableGraphTypes; domain and native license/count checks remain authoritative.","invalidValue");
RequireGraphLicense(type);
// The 32-graph cap is checked after licensing and before the native create call.
if(session.GraphCount>=32)throw new InvalidOperationException("Workspace limit of 32 graphs reached.");
// The new graph object is turned into the form's document id so callers can address it in later
// commands.
payload=new{graphType=type.ToString(),documentId=session.GetDocumentId(await GraphWorkspaceService.CreateNewGraphAsync(type))};break;
case "selectGraph":
var documentId=GraphWorkspaceInteractionArguments.Text(args,"documentId");
JsonElement points=default;
// When points are present the call is a path selection and any assetType or assetId is ignored;
// otherwise assetType is mandatory.
if(GraphWorkspaceInteractionArguments.TryProperty(args,"points",out points)){var vertices=GraphWorkspaceInteractionArguments.DecodePoints(points);
payload=await session.SelectDocumentPathAsync(documentId,vertices);}
else{JsonElement assetTypeElement=default;if(!GraphWorkspaceInteractionArguments.TryProperty(args,"assetType",out assetTypeElement))throw GraphWorkspaceInteractionArguments.InputFailure("arguments.assetType","JSON Int32 assetType","missing",
"assetType is required for asset selection.","Supply assetType/assetId, or supply points for path selection.","missing");
var assetType=GraphWorkspaceInteractionArguments.Int32(args,"assetType");
payload=await session.SelectDocumentAssetAsync(documentId,assetType,GraphWorkspaceInteractionArguments.Text(args,"assetId"));}
break;
case "openGraph":
var restoredGraph=GraphWorkspaceInteractionArguments.DecodeGraph(args);
RequireGraphLicense(restoredGraph.GraphType);
if(session.GraphCount>=32)throw new InvalidOperationException("Workspace limit of 32 graphs reached.");
await GraphWorkspaceService.RestoreGraphAsync(session,restoredGraph,Guid.NewGuid().ToString("N"));break;
// All four map onto a per-document command; closeGraph is translated to the form's "close" verb
// and the rest pass through unchanged.
case "activate":case "float":case "dock":case "closeGraph":session.InvokeDocumentCommand(
GraphWorkspaceInteractionArguments.Text(args,"documentId"),request.ElementId==
"closeGraph"?"close":request.ElementId);break;
// Same parsing rule as graphType: case-insensitive names, with undefined numeric or combined
// values rejected by IsDefined.
case "layout":if(!Enum.TryParse(GraphWorkspaceInteractionArguments.Text(args,"layout"),true,out GraphWorkspaceLayout layout)||!Enum.IsDefined(typeof(GraphWorkspaceLayout),layout))throw GraphWorkspaceInteractionArguments.InputFailure("arguments.layout",
"native layout string resolving to Tabs, SideBySide, Stacked or Grid",args.GetProperty("layout").GetRawText(),"Layout must be Tabs, SideBySide, Stacked or Grid.","Use a supported native enum string; numeric/combined-name parsing remains unchanged.","invalidValue");
if(!session.ApplyLayout(layout))throw new InvalidOperationException("Layout could not be applied.");break;
case "controls":session.SetWorkspaceControlsVisible(GraphWorkspaceInteractionArguments.Boolean(args,"visible"));break;
case "refreshAll":await session.RefreshAllGraphsAsync();break;
// Defaults are series 0, offset 0 and 128 values; any range checks on these numbers happen inside
// ReadRenderedChart.
case "chart":payload=session.ReadRenderedChart(GraphWorkspaceInteractionArguments.Text(args,"documentId"),
GraphWorkspaceInteractionArguments.Number(args,"seriesIndex",0),GraphWorkspaceInteractionArguments.Number(args,"offset",0),GraphWorkspaceInteractionArguments.Number(args,"limit",128));break;
case "sourceData":payload=ReadSourceData(args);break;
case "screenshot":payload=session.ExportWorkspaceScreenshots();break;
// The name is recorded only after a successful non-overwriting save, which is what later makes it
// deletable through deleteSaved.
case "saveAs":var requestedName=GraphWorkspaceInteractionArguments.Text(args,"name");if(!session.SaveWorkspaceNamed(requestedName,false))throw new InvalidOperationException("Workspace save failed.");_createdNames[requestedName]=CyneTra.Application.AssetService.GetInstance().AssetRegInfo;break;
// Only saves a workspace that already has a name; the true flag allows overwriting that existing
// save.
case "save":if(string.IsNullOrWhiteSpace(session.SavedWorkspaceName))throw new InvalidOperationException("Use Save As first.");if(!session.SaveWorkspaceNamed(session.SavedWorkspaceName,true))throw new InvalidOperationException("Workspace save failed.");break;
case "openSaved":
if(session.GraphCount>0)throw new InvalidOperationException("Close graphs before loading a saved workspace; existing work is not discarded.");
var savedName=GraphWorkspaceInteractionArguments.WorkspaceName(args);
var saved=CyneTra.Application.AssetService.GetInstance().GetSavedWorkspaceInfo(savedName)??throw new ArgumentException("Saved workspace not found.");
// Validates the whole saved document list before any license checks or restore, so a bad entry
// fails without partly loading the workspace.
if(saved.Documents==null||saved.Documents.Count>32||saved.Documents.Any(e=>e?.Graph==null))throw new ArgumentException("Saved workspace has invalid documents or exceeds the 32-document limit.");
foreach(var entry in saved.Documents)RequireGraphLicense(entry.Graph.GraphType);
// Every document's graph type must pass the license gate before restore begins.
await session.RestoreWorkspaceAsync(saved,-1);break;
case "deleteSaved":var deleteName=GraphWorkspaceInteractionArguments.Text(args,"name");
// Deletion requires the name to have been created by this adapter instance while the same project
// object was active.
if(!_createdNames.TryGetValue(deleteName,out var owner)||!ReferenceEquals(owner,CyneTra.Application.AssetService.GetInstance().AssetRegInfo))throw new InvalidOperationException("Only workspaces created by this adapter instance in this project may be deleted.");
CyneTra.Application.AssetService.GetInstance().DeleteSavedWorkspace(deleteName);
// Deletion is confirmed by looking the name up again; only after it is gone is the name forgotten
// and the saved-workspace list refreshed.
if(CyneTra.Application.AssetService.GetInstance().GetSavedWorkspaceInfo(deleteName)!=null)throw new System.IO.IOException("Workspace deletion failed.");
_createdNames.Remove(deleteName);DocWinData.Instance?.UpdateSavedWorkspaceItems();break;
// Returns early without a session snapshot, since the form may now be disposed; the closed flag
// reports whether it actually was.
case "close":session.Close();return Ok(new{closed=session.IsDisposed});
default:throw GraphWorkspaceInteractionArguments.InputFailure("elementId","an advertised workspace command",
JsonSerializer.Serialize(request.ElementId),"Unknown workspace command.","Read the current session command elements.","unknown");}
// Every other successful command returns the refreshed session state together with its
// command-specific payload, which is null for commands that produce none.
return Ok(new{session=Session(request.InteractionId,session),result=payload});});
/// <summary>
/// A session is usable only if registered, not disposed, still the service's current workspace, and
/// bound to the currently loaded project object.
/// </summary>
frmAssetGraphWorkspace Require(string id)
{if(!_sessions.TryGetValue(id,out var workspace)||workspace.IsDisposed||!ReferenceEquals(workspace,GraphWorkspaceService.CurrentWorkspace)||
!_sessionProjects.TryGetValue(id,out var project)||!ReferenceEquals(project,CyneTra.Application.AssetService.GetInstance()?.AssetRegInfo))
throw new InvalidOperationException("Workspace session is closed or belongs to a previous project.");return workspace;}
/// <summary>
/// Reads raw simulation output for one asset or mesh, independent of any graph, and returns a page
/// of one parameter's values.
/// </summary>
static object ReadSourceData(JsonElement args)
{
var offset=GraphWorkspaceInteractionArguments.Number(args,"offset",0);
var limit=GraphWorkspaceInteractionArguments.Number(args,"limit",128);
// Paging is checked before any lookup; offset -1 reports arguments.offset, while offset 0 with
// limit 600 reports arguments.limit.
if(offset<0||limit<1||limit>512)throw GraphWorkspaceInteractionArguments.InputFailure(offset<0?"arguments.offset":"arguments.limit",
offset<0?"offset >=0":"limit 1..512",JsonSerializer.Serialize(offset<0?offset:limit),
"Use offset >= 0 and limit 1..512.","Use current source paging bounds; validation remains before source lookup.","invalidValue");
var family=GraphWorkspaceInteractionArguments.Text(args,"family");
var scenario=GraphWorkspaceInteractionArguments.Text(args,"scenario");
var parameter=GraphWorkspaceInteractionArguments.Text(args,"parameter");
var project=CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
// Scenario names with invalid file name characters are refused before GetScenarioInfo is
// consulted.
if(scenario.IndexOfAny(System.IO.Path.GetInvalidFileNameChars())>=0||CyneTra.Application.AssetService.GetInstance().GetScenarioInfo(scenario)==null)
throw GraphWorkspaceInteractionArguments.InputFailure("arguments.scenario","a current project scenario without native invalid filename characters",
JsonSerializer.Serialize(scenario),"Scenario was not found in the current project.","Read current project scenarios. Raw spelling is retained.","invalidValue");
var model=CyneTra.Application.ModelService.GetInstance();
List<Dictionary<string,float>>? data;
// Family names are compared exactly, so "twod" or "timeseries" falls through to the unknown family
// error.
if(family=="TwoD"){
if(project.IsWater())throw new ArgumentException("2D source reads require a sewer project.");
RequireGraphLicense(GraphType.TwoD);
double measure=0;data=new();string message="";
// The read reports failure through its message out parameter, which becomes the exception text.
if(!CyneTra.ModelModule.TwoDModelUtl.Read2DOutputTSData(scenario,GraphWorkspaceInteractionArguments.Int64(args,"meshId"),0,
ref measure,ref data,ref message,project.FlowPrecision,project.OutputPrecision))throw new InvalidOperationException(message);
// The Head rejection comes after a successful output read, so an unreadable mesh reports the read
// failure first.
if(parameter=="Head")throw GraphWorkspaceInteractionArguments.InputFailure("arguments.parameter","Depth, Outflow or Velocity for independent 2D checks",
JsonSerializer.Serialize(parameter),"Head requires mesh elevation; use Depth, Outflow or Velocity for independent 2D checks.","Use an independent 2D parameter; this existing check remains after output reading.","invalidValue");}
else{var assetType=GraphWorkspaceInteractionArguments.Int32(args,"assetType");
// Network indexes are resolved only for water projects; for sewer projects both stay 0.
var assetId=GraphWorkspaceInteractionArguments.Text(args,"assetId");float index2=0,index3=0;if(project.IsWater())model.ModelInfo.GetNetworkIndex(assetId,assetType,ref index2,ref index3);
if(family=="Surge"){if(!project.IsWater())throw new ArgumentException("Surge requires a water project.");RequireGraphLicense(GraphType.Surge);
double ignoredFirst=0,ignoredSecond=0;
// Both double reference outputs are discarded; flow and pressure units come from the current model
// settings.
data=CyneTra.AssetModule.Surge.SurgeUtl.ReadSurgeOutputTSData(scenario,assetType,assetId,index2,index3,
ref ignoredFirst,ref ignoredSecond,model.GetFlowUnit(),model.GetPressureUnit(),project.FlowPrecision,2,true);}
else if(family=="TimeSeries"){RequireGraphLicense(GraphType.TimeSeries);
data=CyneTra.AssetModule.AssetModule.ReadOutputTSData(scenario,assetType,assetId,0,index3,false,0,project.FlowPrecision,project.OutputPrecision);}
else throw GraphWorkspaceInteractionArguments.InputFailure("arguments.family","TimeSeries, Surge or TwoD",
JsonSerializer.Serialize(family),"Source family must be TimeSeries, Surge or TwoD.","Use the exact family spelling. Native asset/index reads retain their existing earlier position.","invalidValue");}
// Null or empty output is treated as no results available for the scenario.
if(data==null||data.Count==0)throw new InvalidOperationException("Simulation output is unavailable.");
// Every row must contain the parameter, so a parameter missing from even one timestep is rejected
// rather than paged with gaps.
if(data.Any(row=>!row.ContainsKey(parameter)))throw GraphWorkspaceInteractionArguments
.InputFailure("arguments.parameter","a parameter present in every native source output row",
JsonSerializer.Serialize(parameter),"Parameter is not present in source output.",
"Use an existing output parameter; native reads and output availability remain authoritative.","invalidValue");
// Example: 300 rows, offset 0, limit 128 gives 128 values and hasMore true; offset 256 gives 44
// values and hasMore false. NaN or infinite values become null.
return new{family,scenario,parameter,sourceTimeSteps=data.Count,offset,hasMore=offset+limit<data.Count,
returnedTimeSteps=data.Skip(offset).Take(limit).Select(row=>(double?)(float.IsFinite(row[parameter])?row[parameter]:null)).ToArray()};}
/// <summary>
/// Snapshot order is the workspace state, then model context, then one element per command;
/// descriptions and available graph types are filled only when includeDescriptions is true.
/// </summary>
static HostInteractionSession Session(string id,frmAssetGraphWorkspace workspace,bool includeDescriptions=false)=>new HostInteractionSession{
InteractionId=id,CapabilityId=Capability,HostKind="arcgis",Elements=new[]{
new HostInteractionElement{ElementId="workspace",DisplayName="Workspace state",ElementType="state",Mode="view",Value=workspace.ReadWorkspaceState()},
new HostInteractionElement{ElementId="modelContext",DisplayName="Current model context",ElementType="state",Mode="view",
Value=new{scenarioId=CyneTra.Application.AssetService.GetInstance()?.AssetRegInfo?.ActiveScenario,timeStep=DocWinData.Instance?.GetActiveTimeStep(),timeStepCount=DocWinData.Instance?.GetTimeStepCount(),
hasTestDataChanges=CyneTra.Application.AssetService.GetInstance()?.IsDigitalTwinDirty,scenarios=
CyneTra.Application.AssetService.GetInstance()?.GetGraphInfos()?.Take(100).ToArray(),
availableGraphTypes=includeDescriptions?GraphWorkspaceService.GetNewGraphTypes(CyneTra.Application.AssetService.GetInstance().AssetRegInfo.IsWater()).Select(type=>type.ToString()).ToArray():null}},
}.Concat(Commands.Select(command=>new HostInteractionElement{ElementId=command,DisplayName=command,ElementType="semanticUi",
Description=CommandDescription(command),Mode=command is "newWorkspace"or "saveAs"or "save"or "deleteSaved"or "screenshot"or "openSaved"or "context" ?"execute":"view",
SupportedCommands=new[]{"invoke"},
CommandDescriptions=includeDescriptions?GraphWorkspaceInteractionArguments.DescribeCommand(command,command is "newWorkspace"or "saveAs"or "save"or "deleteSaved"or "screenshot"or "openSaved"or "context"):null})).ToArray()};
/// <summary>
/// Short per-command help shown in every snapshot; unknown names get an empty string.
/// </summary>
static string CommandDescription(string command)=>command switch{
"newWorkspace"=>"No arguments. Requires an empty workspace and resets it to a new, unnamed workspace without discarding open graphs.",
"createGraph"=>"Arguments: graphType. Creates an empty graph available for the active water/sewer project; use its Select button to choose map data.",
"selectGraph"=>"Arguments: documentId and assetType/assetId, or documentId and path points for 2D Profile. Invokes the graph's Select button, completes the live map selection, and requires rendered data.",
"openGraph"=>"Arguments: graph (GraphInfo object with explicit GraphType, asset IDs/mesh IDs/path Points and parameters). Opens one document, maximum 32. Does not run a simulation.",
"activate"or "float"or "dock"or "closeGraph"=>"Arguments: documentId from workspace.documents. Applies to that document only.",
"layout"=>"Arguments: layout = Tabs, SideBySide, Stacked or Grid. Arranges all workspace graphs.",
"controls"=>"Arguments: visible (boolean). Shows/hides controls for all workspace graphs.",
"refreshAll"=>"No arguments. Reloads actual graph data using current scenario/timestep.",
"chart"=>"Arguments: documentId, optional seriesIndex=0, offset=0, limit=128 (maximum 512). Reads plotted values and series metadata without changing data.",
"sourceData"=>"Arguments: family=TimeSeries/Surge/TwoD, scenario, parameter, assetType/assetId (or meshId for TwoD), optional offset=0, limit=128 (maximum 512). Independently reads simulation output.",
"screenshot"=>"No arguments. Exports windowRender PNGs for Workspace and floating windows beneath project mcpExport/graph-workspace. Not desktop/z-order evidence.",
"saveAs"=>"Arguments: name. Creates a new saved workspace; refuses overwrite.",
"save"=>"No arguments. Updates the current saved workspace; Save As is required for a new workspace.",
"openSaved"=>"Arguments: name. Requires an empty workspace. Restores under current scenario; inspect workspace.restoreErrors for partial failures.",
"deleteSaved"=>"Arguments: name. Deletes only a workspace created by this adapter instance in the same project.",
"context"=>"Arguments: optional scenario and timeStep index. Refuses dirty Digital Twin data. Does not refresh graphs or run simulations.",
"close"=>"No arguments. Closes the workspace and its documents.",_=>""};
/// <summary>
/// Surge, Flow and Reservoir need a water project, TwoD and Shaft need a non-water project, and
/// every other type is allowed in either domain.
/// </summary>
static void RequireGraphLicense(GraphType type){var water=CyneTra.Application.AssetService.GetInstance().AssetRegInfo.IsWater();var nativeDomainOk=type is GraphType.Surge or GraphType.Flow or GraphType.Reservoir?water:type is GraphType.TwoD or GraphType.Shaft?!water:true;
// Any one of the four license eligibilities is enough once the domain check passes.
var licensed=nativeDomainOk&&(AssetModule.AssetModule.IsAssetLicenseEligible()||AssetModule.AssetModule.IsWaterLicenseEligible()||AssetModule.AssetModule.IsSewerLicenseEligible()||AssetModule.AssetModule.IsSurgeLicenseEligible());
if(!licensed)throw new InvalidOperationException("The active domain/license does not support this graph family.");}
/// <summary>
/// Wraps the payload as a success for this capability, tagged with the adapter name.
/// </summary>
static HostInteractionResult Ok(object payload)=>HostInteractionResult.Success(Capability,"ArcGisGraphWorkspaceInteractionAdapter",payload);
/// <summary>
/// Runs the action through ArcGisUiDispatcher on the current WPF application's dispatcher at Normal
/// priority and blocks the calling thread until it finishes.
/// </summary>
static HostInteractionResult Ui(CancellationToken cancellationToken,Func<Task<HostInteractionResult>> action)=>
ArcGisUiDispatcher.InvokeAsync(System.Windows.Application.Current?.Dispatcher,cancellationToken,action,System.Windows.Threading.DispatcherPriority.Normal).GetAwaiter().GetResult();
}
