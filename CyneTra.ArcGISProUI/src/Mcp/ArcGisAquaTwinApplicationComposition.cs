/*
 * Builds and owns the ArcGIS Pro side of the application layer. Create wires capability providers,
 * read handlers, action handlers and interaction adapters into gateways that share one generation
 * id, one approval port and one context-stamp function, then wraps them in ports held by a
 * composition that the static Host creates and tears down. PrepareNotebookDirect publishes a
 * binding that notebook requests must match. ExecuteNotebookDirect then answers project status and
 * reads inline and hands other requests to the notebook request channel. Reads and interactions
 * each go through a one-at-a-time semaphore. Teardown runs in three stages: BeginShutdown, then
 * DrainAsync, then Dispose, which refuses to release anything until the work-owning components
 * report drained.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveVel.Agent.Contracts;
namespace CyneTra.ArcGISProUI.Mcp{
/// <summary>
/// Holds every component one host generation owns, so shutdown can signal, drain and dispose them
/// together. _notebookDirectBinding is the only field replaced after construction. It is read and
/// written with Volatile because PrepareNotebookDirect swaps it while notebook calls read it.
/// _pythonProcess is the current process handle, and Dispose releases it.
/// </summary>
sealed class ArcGisAquaTwinApplicationComposition:IDisposable{const string HostKind="arcgis";const string HostDisplayName="ArcGIS Pro";readonly SerializedReadApplicationPort _reads;readonly CoordinatedActionApplicationPort _actions;readonly SerializedInteractionApplicationPort _interactions;readonly ArcGisModalSessionCoordinator _modalSessions;readonly AquaTwinAPI.ApiSurface.Actions.ActionJobRegistry _actionJobs;readonly AquaTwinAPI.Domain.Programs.ProgramRunActionHandler _programRuns;readonly AquaTwinAPI.Domain.Programs.ProgramContentCursorRegistry _programCursors;readonly CyneTra.ArcGISProUI.Python.AquaTwinPythonRunRegistry _pythonRuns=new CyneTra.ArcGISProUI.Python.AquaTwinPythonRunRegistry();readonly System.Diagnostics.Process _pythonProcess=System.Diagnostics.Process.GetCurrentProcess();readonly AquaTwinAPI.ApiSurface.Authorization.ExecutionApprovalCoordinator _approvals;readonly ArcGisAssetTreeRefreshScheduler _assetTreeRefresh;readonly ArcGisBridgeApplicationPort _nativeGis;readonly AquaTwinAPI.ApiSurface.Authorization.IExecutionContextAuthority _executionContext;readonly CyneTra.ArcGISProUI.Python.PythonRequestReceipts _pythonReceipts;readonly AquaTwinAPI.Domain.SecondaryData.InspectionAssetUpdateMcpService _inspectionAssetUpdates;readonly CyneTra.ArcGISProUI.Python.NotebookDirectRequests _notebookRequests;CyneTra.ArcGISProUI.Python.NotebookDirectRequests.Binding _notebookDirectBinding;bool _disposed;ArcGisAquaTwinApplicationComposition(AquaTwinApplicationPorts ports,SerializedReadApplicationPort reads,CoordinatedActionApplicationPort actions,SerializedInteractionApplicationPort interactions,ArcGisModalSessionCoordinator modalSessions,AquaTwinAPI.ApiSurface.Actions.ActionJobRegistry actionJobs,AquaTwinAPI.Domain.Programs.ProgramRunActionHandler programRuns,AquaTwinAPI.Domain.Programs.ProgramContentCursorRegistry programCursors,AquaTwinAPI.ApiSurface.Authorization.ExecutionApprovalCoordinator approvals,ArcGisAssetTreeRefreshScheduler assetTreeRefresh,ArcGisBridgeApplicationPort nativeGis,AquaTwinAPI.ApiSurface.Capabilities.Configuration.AiAutomationMode automationMode,
AquaTwinAPI.ApiSurface.Authorization.IExecutionContextAuthority executionContext,
AquaTwinAPI.Domain.SecondaryData.InspectionAssetUpdateMcpService inspectionAssetUpdates)
{Ports=ports;_reads=reads;_actions=actions;_interactions=interactions;_modalSessions=modalSessions;_actionJobs=actionJobs;_programRuns=programRuns;_programCursors=programCursors;_approvals=approvals;_assetTreeRefresh=assetTreeRefresh;_nativeGis=nativeGis;AutomationMode=automationMode;_executionContext=executionContext;_pythonReceipts=new CyneTra.ArcGISProUI.Python.PythonRequestReceipts(executionContext.Capture().GenerationId);
// Must follow the _pythonReceipts assignment on the line before, because the notebook request
// channel is given that receipts instance. The instance is keyed by the generation id captured
// from the execution context at construction.
_notebookRequests=new CyneTra.ArcGISProUI.Python.NotebookDirectRequests(ports,_pythonReceipts);
_inspectionAssetUpdates=inspectionAssetUpdates;}
internal AquaTwinApplicationPorts Ports{get;}internal AquaTwinAPI.ApiSurface.Capabilities.Configuration.AiAutomationMode AutomationMode{get;}
/// <summary>
/// Null until PrepareNotebookDirect has published a binding. A caller that sees null has nothing to
/// put in a request's Generation field that ExecuteNotebookDirect would accept.
/// </summary>
internal string NotebookDirectGeneration=>Volatile.Read(ref _notebookDirectBinding)?.Generation;
/// <summary>
/// Reports 0 when no binding exists. Otherwise it volatile-reads the binding's own Sequence field,
/// because that field changes independently of which binding is current.
/// </summary>
internal long NotebookDirectSequence{get{var b=Volatile.Read(ref _notebookDirectBinding);return b is null?0:Volatile.Read(ref b.Sequence);}}
/// <summary>
/// Returns without effect whenever the host is transitioning, the configured automation mode is not
/// selectable, or no ArcGIS project is open. Callers get no signal of failure and should read
/// NotebookDirectGeneration to learn whether a binding exists.
/// </summary>
internal static void PrepareNotebookDirect(){var mode=ArcGisMcpAutomationModeSettings.Current;if(MainModule.IsApplicationHostTransitioning||!ArcGisMcpAutomationModeSettings.IsSelectable(mode)||ArcGIS.Desktop.Core.Project.Current is null)return;
// The attachment is released when this method returns, so the binding cannot rely on it. Its
// predicate re-checks host state on each call instead. An existing binding that still reports
// IsCurrent is kept as is, so calling this method again does not change the generation.
using var attachment=Host.TryResumeAndAcquire();if(attachment is null||attachment.Composition.AutomationMode!=mode)return;var composition=attachment.Composition;if(Volatile.Read(ref composition._notebookDirectBinding)?.IsCurrent()==true)return;
// Only execution-context authorities that also implement IPythonRunScopeAuthority can scope
// notebook work. With any other authority, no binding is made.
if(composition._executionContext is not CyneTra.ArcGISProUI.Python.IPythonRunScopeAuthority authority)return;
// A null check delegate means no run scope could be captured. The snapshot's Stamp is stored in
// the new binding.
Func<bool>check=authority.CapturePythonRunScope(out var snapshot);if(check is null)return;
// Publishes a fresh binding and replaces any stale one. The generation and caller id come from
// separate random GUIDs, and the caller id carries the "python-notebook:" prefix. The validity
// predicate is re-evaluated on every use. It turns false once the captured scope check fails, the
// host stops accepting, this composition is disposed, a host transition starts, or the configured
// mode no longer equals this composition's mode.
Volatile.Write(ref composition._notebookDirectBinding,composition._notebookRequests.CreateBinding(
Guid.NewGuid().ToString("N"),"python-notebook:"+Guid.NewGuid().ToString("N"),
()=>check()&&Host.IsAccepting&&!composition._disposed&&!MainModule.IsApplicationHostTransitioning&&ArcGisMcpAutomationModeSettings.Current==composition.AutomationMode,
snapshot.Stamp));
}
/// <summary>
/// Checks run in a fixed order: host state, then binding match, then inline eligibility. Each
/// failure throws NotebookDirectException with implementationStarted "not_submitted", which tells
/// the caller no port was reached. Eligible requests run synchronously on the calling thread.
/// Requests that IsQualifiedInline rejects go to _notebookRequests.Invoke with the same binding.
/// </summary>
internal CyneTra.ArcGISProUI.Python.NotebookDirectResult ExecuteNotebookDirect(CyneTra.ArcGISProUI.Python.NotebookDirectRequest request,CancellationToken token)
{if(_disposed||MainModule.IsApplicationHostTransitioning||ArcGisMcpAutomationModeSettings.Current!=AutomationMode||!ArcGisMcpAutomationModeSettings.IsSelectable(AutomationMode))throw new CyneTra.ArcGISProUI.Python.NotebookDirectException("host_unavailable","The application host is not accepting this notebook binding.",implementationStarted:"not_submitted");
// A request prepared under an older binding fails here. For example, a request carrying Generation
// "a1" is rejected once PrepareNotebookDirect has published "b2", and so is any request while
// IsCurrent reports false.
var binding=Volatile.Read(ref _notebookDirectBinding);if(binding is null||request.Generation!=binding.Generation||!binding.IsCurrent())throw new CyneTra.ArcGISProUI.Python.NotebookDirectException("stale_context","The project binding changed. Run setup again after the project is ready.",implementationStarted:"not_submitted");
if(!CyneTra.ArcGISProUI.Python.AquaTwinPythonDirectProtocol.IsQualifiedInline(request))return _notebookRequests.Invoke(binding,request);
// Cancellation is checked once before any work starts. The dispatch scope receives the binding's
// IsCurrent predicate and the token, and BeforePort runs before any port call so it can refuse the
// call.
token.ThrowIfCancellationRequested();using var scope=new CyneTra.ArcGISProUI.Python.NotebookDispatchScope(binding.IsCurrent,token);CyneTra.ArcGISProUI.Python.NotebookDispatchScope.BeforePort();
// The call context uses the binding's caller id, not a per-request identity. The current
// diagnostics sink is saved first so the finally block can restore it after this request replaces
// it.
var context=new ApplicationCallContext(request.RequestId,binding.CallerId,null);var previousDiagnostic=CyneTra.AssetModule.Service.NotebookReadDiagnostics.Current.Value;
// For the rest of this request, read-stage diagnostics are written through WriteMct, tagged with
// the request's operation and id.
CyneTra.AssetModule.Service.NotebookReadDiagnostics.Current.Value=stage=>CyneTra.ArcGISProUI.Python.AquaTwinPythonDiagnostics.WriteMct(request.Operation,request.RequestId,stage);try
{if(request.Operation=="read_content"){var content=_reads.ReadContentDirect(new ReadCapabilityCommand(request.CapabilityId,request.Arguments),context,token);return new CyneTra.ArcGISProUI.Python.NotebookDirectResult(content.Json,content.ImageAttachment){IsContent=true};}
// Only "project_status" and "read" are answered here. project_status must already be complete when
// it returns, which CompletedDirect enforces. Any other operation throws unsupported_operation
// before a port is called.
ApplicationJsonResult json=request.Operation switch{"project_status"=>CompletedDirect(Ports.ProjectStatus.GetCurrentProjectStatusAsync(context,token)),"read"=>_reads.ReadDirect(new ReadCapabilityCommand(request.CapabilityId,request.Arguments),context,token),_=>throw new CyneTra.ArcGISProUI.Python.NotebookDirectException("unsupported_operation","This request requires queued admission.",implementationStarted:"not_submitted")};return new CyneTra.ArcGISProUI.Python.NotebookDirectResult(json);
}finally{CyneTra.AssetModule.Service.NotebookReadDiagnostics.Current.Value=previousDiagnostic;}
}
/// <summary>
/// Blocking on an unfinished ValueTask would stall the notebook worker, so an incomplete result
/// throws instead. The exception is marked "indeterminate" because the port call has already begun.
/// A completed result is read with GetResult, which returns the value or rethrows the operation's
/// exception.
/// </summary>
static ApplicationJsonResult CompletedDirect(ValueTask<ApplicationJsonResult> result){if(!result.IsCompleted)throw new CyneTra.ArcGISProUI.Python.NotebookDirectException("unsupported_operation","This operation did not finish inline on the notebook worker.",implementationStarted:"indeterminate");return result.GetAwaiter().GetResult();}
/// <summary>
/// Builds the whole object graph for one generation. The runtime gate on the access options
/// re-evaluates capabilities against GetCapabilityRuntimeContextStamp, so a change in project,
/// asset or model context changes what the gate sees.
/// </summary>
internal static ArcGisAquaTwinApplicationComposition Create(){var access=ArcGisAccessOptions.Create();access.RuntimeGate=new AquaTwinAPI.ApiSurface.Capabilities.Configuration.AuthoritativeCapabilityRuntimeGate(GetCapabilityRuntimeContextStamp);
// One generation id, "arcgis-host-" plus a GUID, is shared by the execution context authority, the
// program cursors, and the action and interaction gateways. This lets all of them recognise work
// from the same host generation.
var generationId="arcgis-host-"+Guid.NewGuid().ToString("N");var executionContext=new ArcGisExecutionContextAuthority(generationId,access.RuntimeGate);var nativeGis=new ArcGisBridgeApplicationPort(new CyneTra.ArcGISNative.ArcGisBridgeService());var modalSessions=new ArcGisModalSessionCoordinator();
var modalUiDispatcher=new ArcGisModalUiDispatcher(modalSessions);
var modelAttributesInteraction=new ArcGisModelAttributesInteractionAdapter(ArcGisMcpVisibleSurfaceResolver.Shared,modalUiDispatcher);
var savedQueryInteraction=new ArcGisSavedQueryInteractionAdapter(ArcGisMcpVisibleSurfaceResolver.Shared,modalUiDispatcher);
var twinSetsCatalog=new ArcGisTwinSetsCatalogReadAdapter();
var twinSetsActions=new ArcGisTwinSetsActionRunner();
var scenarioActions=new ArcGisScenarioActionRunner();
var simpleControls=new ArcGisSimpleControlReadAdapter((token,read)=>ArcGisUiDispatcher.Invoke(System.Windows.Application.Current?.Dispatcher,token,read));
// The second delegate reports true if any visible surface in the shared registry is not disposed
// and has a form that implements ISimpleControlSemanticParent.
var simpleControlActions=new ArcGisSimpleControlActionRunner((token,action)=>ArcGisUiDispatcher.Invoke(System.Windows.Application.Current?.Dispatcher,token,action),()=>Enumerable.Any(ArcGisMcpVisibleSurfaceResolver.Shared.Registry.SnapshotRaw(),surface=>!surface.IsDisposed&&surface.Form is CyneTra.ModelModule.ISimpleControlSemanticParent));
var simpleControlInteraction=new ArcGisSimpleControlInteractionAdapter(ArcGisMcpVisibleSurfaceResolver.Shared,modalUiDispatcher,()=>Host.IsAccepting,executionContext);
var modelRunActions=new ArcGisModelRunActionRunner();
var runOptionsActions=new ArcGisRunOptionsActionRunner((token,action)=>ArcGisUiDispatcher.Invoke(System.Windows.Application.Current?.Dispatcher,token,action));
var inspectionAssetUpdates=new AquaTwinAPI.Domain.SecondaryData.InspectionAssetUpdateMcpService(new ArcGisInspectionAssetUpdateRunner());
// The flag passed in is true when the Execute lane's automation decision differs from the default
// AutomationDecision value. The scenario manager adapter on the next line receives the same flag.
var twinSetsInteraction=new ArcGisTwinSetsInteractionAdapter(ArcGisMcpVisibleSurfaceResolver.Shared,modalUiDispatcher,access.GetDecision(AquaTwinAPI.ApiSurface.Capabilities.CapabilityLane.Execute)!=default(AquaTwinAPI.ApiSurface.Capabilities.Configuration.AutomationDecision));
var scenarioManagerInteraction=new ArcGisScenarioManagerInteractionAdapter(ArcGisMcpVisibleSurfaceResolver.Shared,modalUiDispatcher,access.GetDecision(AquaTwinAPI.ApiSurface.Capabilities.CapabilityLane.Execute)!=default(AquaTwinAPI.ApiSurface.Capabilities.Configuration.AutomationDecision));
// A single ScriptLibrary backs program cursors, reads, updates, runs, deletes and exports, as well
// as the availability checks of the three program capability providers. All program features
// therefore see the same library state. Updates and deletes report changes through
// ScriptProgramRefresh.NotifyChanged.
var programLibrary=new CyneTra.Application.Scripts.ScriptLibrary();var programCursors=new AquaTwinAPI.Domain.Programs.ProgramContentCursorRegistry(
programLibrary,generationId);var programReads=new AquaTwinAPI.Domain.Programs.ProgramContentReadHandler(
programLibrary,programCursors);var programUpdates=new AquaTwinAPI.Domain.Programs.ProgramContentUpdateHandler(
programLibrary,CyneTra.AssetModule.Scripts.ScriptProgramRefresh.NotifyChanged);
var programRuns=new AquaTwinAPI.Domain.Programs.ProgramRunActionHandler(programLibrary,CyneTra.AssetModule.Scripts.SavedProgramRunService.Shared);
var programDeletes=new AquaTwinAPI.Domain.Programs.ProgramStructuralDeleteHandler(programLibrary,CyneTra.AssetModule.Scripts.ScriptProgramRefresh.NotifyChanged);
var programExports=new AquaTwinAPI.Domain.Programs.ProgramStructuralExportHandler(programLibrary);
// The catalog combines access options with host providers. The same catalog is later passed to the
// action gateway, the interaction gateway, the read port, the capability port and the API-only
// interaction adapter.
var capabilities=AquaTwinAPI.ApiSurface.Capabilities.CapabilityCatalogFactory.CreateCatalog(access,
CreateHostCapabilityProviders(modelAttributesInteraction,savedQueryInteraction,twinSetsCatalog,twinSetsActions,scenarioActions,simpleControls,simpleControlActions,simpleControlInteraction,modelRunActions,runOptionsActions,twinSetsInteraction,scenarioManagerInteraction,programLibrary));
// hostApproval is one instance shared by the approval coordinator and both gateways, so actions
// and interactions use the same approval port.
var actionJobs=new AquaTwinAPI.ApiSurface.Actions.ActionJobRegistry();var hostApproval=new ArcGisHostApprovalPort();var approvals=new AquaTwinAPI.ApiSurface.Authorization.ExecutionApprovalCoordinator(hostApproval);
var assetTreeRefresh=new ArcGisAssetTreeRefreshScheduler();
// inspectionAssetUpdates is registered here as a read handler and also passed to
// CreateActionHandlers as an action handler. The composition keeps it so it can be disposed.
var reads=AquaTwinAPI.ApiSurface.Read.ReadGatewayFactory.CreateArcGis([new ArcGisVisibleSurfaceReadHandler(ArcGisMcpVisibleSurfaceResolver.Shared),new ArcGisSewerInspectionDrawDefectsOutputReadHandler(),new ArcGisFeatureLayerRegistryReadHandler(),inspectionAssetUpdates,new AquaTwinAPI.Domain.Model.TwinSetsCatalogReadHandler(twinSetsCatalog),
new AquaTwinAPI.Domain.Model.ScenarioReadHandler(scenarioActions),new AquaTwinAPI.Domain.Model.SimpleControlReadHandler(simpleControls),programReads]);
// The action gateway and the interaction gateway below receive the same capabilities, access
// options, approval port, stamp function, approval coordinator, execution context and generation
// id.
var actions=new AquaTwinAPI.ApiSurface.Actions.ActionGateway(CreateActionHandlers(assetTreeRefresh,twinSetsActions,scenarioActions,modelRunActions,simpleControlActions,programUpdates,programRuns,programDeletes,programExports,runOptionsActions,inspectionAssetUpdates),
capabilities,actionJobs,access,hostApproval,GetCapabilityRuntimeContextStamp,approvals,executionContext,generationId);
var interactions=new AquaTwinAPI.ApiSurface.HostInteraction.HostInteractionGateway(CreateInteractionAdapters(capabilities,modalUiDispatcher,modelAttributesInteraction,savedQueryInteraction,twinSetsInteraction,scenarioManagerInteraction,simpleControlInteraction),
capabilities,access,hostApproval,GetCapabilityRuntimeContextStamp,approvals,executionContext,generationId);
// The read and interaction ports are wrapped in the semaphore-gated classes defined below. The
// gateways underneath therefore never see two reads, or two interactions, at the same time through
// these ports.
var serializedReads=new SerializedReadApplicationPort(new AquaTwinAPI.ApiSurface.AiAccess.ReadApplicationPort(reads,capabilities,HostKind));var coordinatedActions=new CoordinatedActionApplicationPort(new AquaTwinAPI.ApiSurface.AiAccess.ActionApplicationPort(actions));
var serializedInteractions=new SerializedInteractionApplicationPort(new AquaTwinAPI.ApiSurface.AiAccess.InteractionApplicationPort(interactions,HostKind));
// The port bundle exposed as Ports holds the project status port, the capability port, the three
// wrapped ports and the native GIS bridge.
var ids=new AquaTwinApplicationPorts(new AquaTwinAPI.ApiSurface.AiAccess.ProjectStatusApplicationPort(new ArcGisProjectContextPort(),HostKind,HostDisplayName,access),new AquaTwinAPI.ApiSurface.AiAccess.CapabilityApplicationPort(capabilities),serializedReads,coordinatedActions,serializedInteractions,nativeGis);
// The wrapped ports are passed a second time, alongside the bundle, so the composition can dispose
// them directly during Dispose.
return new ArcGisAquaTwinApplicationComposition(ids,serializedReads,coordinatedActions,serializedInteractions,modalSessions,actionJobs,programRuns,programCursors,approvals,assetTreeRefresh,nativeGis,access.AutomationMode,executionContext,inspectionAssetUpdates);}
/// <summary>
/// Host.TryResume runs only if the host transition captured now could be recovered. Because of the
/// short-circuit, a failed recovery never resumes the host.
/// </summary>
internal static bool TryPrepareNativeRun()=>MainModule.TryRecoverHostTransition(MainModule.CaptureHostTransition())&&Host.TryResume();
internal static CyneTra.AssetModule.Scripts.ScriptApiRunBinding StartPythonRun(string runId)
{if(!TryPrepareNativeRun())throw new InvalidOperationException("The application host is closing or still owns work from its previous generation.");
// The acquired attachment is handed to the run factory rather than released here. The liveness
// delegate the run receives turns false once the host stops accepting or this composition is
// disposed.
var attachment=Host.Acquire();var composition=attachment.Composition;return CyneTra.ArcGISProUI.Python.AquaTwinPythonRunFactory.Start(runId,attachment,composition.Ports,composition._executionContext,()=>Host.IsAccepting&&!composition._disposed,composition._pythonRuns,composition._pythonProcess,composition._pythonReceipts);}
/// <summary>
/// Throws ObjectDisposedException if Dispose has already completed. Otherwise it signals each owned
/// work component in turn.
/// </summary>
void BeginShutdown(){if(_disposed)throw new ObjectDisposedException(nameof(ArcGisAquaTwinApplicationComposition));List<Exception>? failures=null;
// Every step runs even if an earlier one throws. Failures are collected and rethrown together as
// one AggregateException. The task returned by StopAsync is not awaited here, and DrainAsync
// awaits StopAsync separately.
foreach(var step in new Action[]{()=>_notebookRequests.StopAsync(),()=>_pythonReceipts.Close(),()=>_pythonRuns.BeginShutdown(),()=>_approvals.BeginShutdown(),()=>_actionJobs.BeginShutdown(),()=>_modalSessions.BeginShutdown()}){try{step();}catch(Exception ex){(failures??=[]).Add(ex);}}if(failures is not null)throw new AggregateException(failures);}
/// <summary>
/// Every drain is started before any is awaited, so the six run concurrently. Wrapping each in
/// Shutdown turns a synchronous throw into a faulted task, so one failing start cannot stop the
/// later drains from starting.
/// </summary>
async Task DrainAsync(CancellationToken cancellationToken){var nativeDrain=Shutdown(()=>_nativeGis.ShutdownAsync(cancellationToken));
var approvalDrain=Shutdown(()=>_approvals.ShutdownAsync(cancellationToken));var actionJobDrain=Shutdown(()=>_actionJobs.ShutdownAsync(cancellationToken));
var modalDrain=Shutdown(()=>_modalSessions.ShutdownAsync(System.Windows.Application.Current?.Dispatcher,cancellationToken));var pythonDrain=Shutdown(()=>_pythonRuns.DrainAsync(cancellationToken));
var notebookDrain=Shutdown(()=>_notebookRequests.StopAsync().WaitAsync(cancellationToken));
// WhenAll completes only after every drain has finished. It then surfaces an exception if any
// drain faulted. GeoprocessingStopDiagnostics just passes the native bridge's diagnostics through.
await Task.WhenAll(approvalDrain,actionJobDrain,modalDrain,nativeDrain,pythonDrain,notebookDrain).ConfigureAwait(false);}internal string GeoprocessingStopDiagnostics()=>_nativeGis.Diagnostics();
 /// <summary>
 /// Returns at once if already disposed. While notebook work, Python runs, modal sessions, action
 /// jobs or approvals remain undrained, it throws for the first such component and disposes
 /// nothing, so a later call can succeed once draining has finished.
 /// </summary>
 public void Dispose(){if(_disposed)return;if(!_notebookRequests.IsDrained)throw new InvalidOperationException("The application composition still owns notebook work.");if(!_pythonRuns.IsDrained)throw new InvalidOperationException("The ArcGIS application composition still owns Python channels in this generation.");if(!_modalSessions.IsDrained)throw new InvalidOperationException("The ArcGIS application composition cannot be released while modal interactions are still owned by this application host generation.");if(!_actionJobs.IsDrained)throw new InvalidOperationException("The ArcGIS application composition cannot be released while action jobs are still owned by this application host generation.");if(!_approvals.IsDrained)throw new InvalidOperationException("The ArcGIS application composition cannot be released while execution approvals are still owned by this application host generation.");
// _disposed becomes true only after every release call here has returned. The liveness checks in
// the notebook binding and in Python runs therefore keep seeing this composition as alive until
// disposal has fully finished.
_approvals.Dispose();_actionJobs.Dispose();_programRuns.Dispose();_programCursors.Dispose();_modalSessions.Dispose();_interactions.Dispose();_actions.Dispose();_reads.Dispose();_assetTreeRefresh.Dispose();_nativeGis.Dispose();_pythonProcess.Dispose();_inspectionAssetUpdates.Dispose();_disposed=true;}
/// <summary>
/// Provides the host's capability providers. Most providers are given an availability delegate, and
/// some also a version delegate. Several of these delegates come from the same instances that are
/// later handed to the read, action and interaction handlers. The three program providers all check
/// readiness through GetProgramAvailability on the shared library.
/// </summary>
static IReadOnlyList<AquaTwinAPI.ApiSurface.Capabilities.ICapabilityProvider> CreateHostCapabilityProviders(
ArcGisModelAttributesInteractionAdapter modelAttributesInteraction,
ArcGisSavedQueryInteractionAdapter savedQueryInteraction,
ArcGisTwinSetsCatalogReadAdapter twinSetsCatalog,
ArcGisTwinSetsActionRunner twinSetsActions,
ArcGisScenarioActionRunner scenarioActions,
ArcGisSimpleControlReadAdapter simpleControls,
ArcGisSimpleControlActionRunner simpleControlActions,
ArcGisSimpleControlInteractionAdapter simpleControlInteraction,
ArcGisModelRunActionRunner modelRunActions,
ArcGisRunOptionsActionRunner runOptionsActions,
ArcGisTwinSetsInteractionAdapter twinSetsInteraction,
ArcGisScenarioManagerInteractionAdapter scenarioManagerInteraction,
CyneTra.Application.Scripts.ScriptLibrary programLibrary)=>
[new AquaTwinAPI.Domain.Programs.ProgramContentCapabilityProvider(()=>GetProgramAvailability(programLibrary)),
new AquaTwinAPI.Domain.Programs.ProgramStructuralCapabilityProvider(()=>GetProgramAvailability(programLibrary)),
new AquaTwinAPI.Domain.Programs.ProgramRunActionCapabilityProvider(()=>GetProgramAvailability(programLibrary)),new AquaTwinAPI.Domain.Model.ModelAttributesInteractionCapabilityProvider(modelAttributesInteraction.GetAvailability,modelAttributesInteraction.GetAvailabilityVersion),
new AquaTwinAPI.Domain.SavedItems.SavedQueryInteractionCapabilityProvider(ArcGisSavedQueryInteractionAdapter.GetAvailability,ArcGisSavedQueryInteractionAdapter.GetAvailabilityVersion),
new AquaTwinAPI.Domain.Model.TwinSetsCatalogReadCapabilityProvider(twinSetsCatalog.GetAvailability,twinSetsCatalog.GetAvailabilityVersion),new AquaTwinAPI.Domain.Model.TwinSetsActionCapabilityProvider(twinSetsActions.GetAvailability,twinSetsActions.GetAvailabilityVersion),new AquaTwinAPI.Domain.Model.ScenarioReadCapabilityProvider(scenarioActions.GetAvailability,scenarioActions.GetAvailabilityVersion),new AquaTwinAPI.Domain.Model.SimpleControlReadCapabilityProvider(simpleControls.GetAvailability,simpleControls.GetAvailabilityVersion),new AquaTwinAPI.Domain.Model.SimpleControlActionCapabilityProvider(simpleControlActions.GetAvailability,simpleControlActions.GetAvailabilityVersion),new AquaTwinAPI.Domain.Model.ScenarioActionCapabilityProvider(scenarioActions.GetAvailability,scenarioActions.GetAvailabilityVersion),new AquaTwinAPI.Domain.Model.ModelSimulationActionCapabilityProvider(ArcGisModelSimulationActionRunner.GetAvailability),
new AquaTwinAPI.Domain.Model.ModelRunActionCapabilityProvider(modelRunActions.GetAvailability),new AquaTwinAPI.Domain.Model.RunOptionsActionCapabilityProvider(runOptionsActions.GetAvailability,runOptionsActions.GetAvailabilityVersion),
new AquaTwinAPI.Domain.Model.ValveCriticalityActionCapabilityProvider(ArcGisValveCriticalityActionRunner.GetAvailability),
new AquaTwinAPI.Domain.Model.TwinSetsInteractionCapabilityProvider(twinSetsInteraction.GetAvailability,twinSetsInteraction.GetAvailabilityVersion),new AquaTwinAPI.Domain.Model.ScenarioManagerInteractionCapabilityProvider(scenarioManagerInteraction.GetAvailability,scenarioManagerInteraction.GetAvailabilityVersion),
new AquaTwinAPI.Domain.SecondaryData.SewerInspectionActionCapabilityProvider(ArcGisSewerInspectionScoreAndRehabActionRunner.GetAvailability,ArcGisSewerInspectionValidateActionRunner.GetAvailability,ArcGisSewerInspectionDrawDefectsActionRunner.GetAvailability),new AquaTwinAPI.Domain.SecondaryData.SewerInspectionDrawDefectsOutputCapabilityProvider(ArcGisSewerInspectionDrawDefectsOutputReadHandler.GetAvailability),new AquaTwinAPI.Domain.SecondaryData.InspectionAssetUpdateCapabilityProvider(ArcGisInspectionAssetUpdateRunner.GetAvailability),new AquaTwinAPI.Domain.HostInteraction.ArcGisFeatureLayerRegistryCapabilityProvider(ArcGisFeatureLayerRegistryReadHandler.GetAvailability),new AquaTwinAPI.Domain.SecondaryData.AssetAnalysisMcpCapabilityProvider(ArcGisAssetAnalysisRunActionRunner.GetActionAvailability, ArcGisAssetAnalysisInteractionAdapter.GetAvailability),new AquaTwinAPI.Domain.Water.FireFlowCapacityCurveActionCapabilityProvider(ArcGisFireFlowCapacityCurveActionRunner.GetAvailability),
new AquaTwinAPI.Domain.MapDisplay.DigitalTwinMapDisplayActionCapabilityProvider(ArcGisDigitalTwinMapDisplayActionRunner.GetAvailability),
new AquaTwinAPI.Domain.Water.ContourMapActionCapabilityProvider(ArcGisContourMapActionRunner.GetAvailability),
new AquaTwinAPI.Domain.HostInteraction.CsvStandaloneTableRegistrationCapabilityProvider(ArcGisCsvStandaloneTableRegistrationRunner.GetAvailability),
new AquaTwinAPI.Domain.Model.SimpleControlInteractionCapabilityProvider(simpleControlInteraction.GetAvailability,simpleControlInteraction.GetAvailabilityVersion),new AquaTwinAPI.Domain.Model.TwinBuilderInteractionCapabilityProvider(ArcGisTwinBuilderInteractionAdapter.GetAvailability),
new AquaTwinAPI.Domain.Model.TwinBuilderInpImportActionCapabilityProvider(ArcGisTwinBuilderInpImportActionRunner.GetAvailability),new AquaTwinAPI.Domain.Water.FireFlowSystemSafetyInteractionCapabilityProvider(ArcGisFireFlowCapacityCurveActionRunner.GetAvailability),new AquaTwinAPI.Domain.Water.FireFlowOptionsInteractionCapabilityProvider(ArcGisFireFlowCapacityCurveActionRunner.GetAvailability),new AquaTwinAPI.Domain.Water.FireFlowCapacityCurveInteractionCapabilityProvider(ArcGisFireFlowCapacityCurveActionRunner.GetAvailability),new AquaTwinAPI.Domain.Water.FireFlowHydrantCurveReportInteractionCapabilityProvider(ArcGisFireFlowCapacityCurveActionRunner.GetAvailability),
new AquaTwinAPI.Domain.Water.WaterTimeSeriesGraphInteractionCapabilityProvider(ArcGisWaterTimeSeriesGraphInteractionAdapter.GetAvailability),new AquaTwinAPI.Domain.Water.WaterMultipleGraphInteractionCapabilityProvider(ArcGisWaterTimeSeriesGraphInteractionAdapter.GetAvailability),new AquaTwinAPI.Domain.Water.WaterProfileGraphInteractionCapabilityProvider(ArcGisWaterTimeSeriesGraphInteractionAdapter.GetAvailability),
new AquaTwinAPI.Domain.Model.GraphWorkspaceInteractionCapabilityProvider(ArcGisGraphWorkspaceInteractionAdapter.GetAvailability),
new AquaTwinAPI.Domain.AquaView.WaterUdfDashboardInteractionCapabilityProvider(CyneTra.ArcGISProUI.AquaViewHost.ArcGisAquaViewLauncher.GetDashboardAvailability),new AquaTwinAPI.Domain.Water.WaterUdfNativeInteractionCapabilityProvider(ArcGisWaterUdfNativeInteractionAdapter.GetAvailability),
new AquaTwinAPI.Domain.AquaView.DashboardInteractionCapabilityProvider(CyneTra.ArcGISProUI.AquaViewHost.ArcGisAquaViewLauncher.GetGenericDashboardAvailability),
new AquaTwinAPI.Domain.AquaView.MapDisplayDashboardInteractionCapabilityProvider(CyneTra.ArcGISProUI.AquaViewHost.ArcGisAquaViewLauncher.GetGenericDashboardAvailability),
new AquaTwinAPI.Domain.AquaView.Sewer2DFloodViewerInteractionCapabilityProvider(CyneTra.ArcGISProUI.AquaViewHost.ArcGisAquaViewLauncher.GetFloodViewerAvailability)];
/// <summary>
/// Joins seven context values with "|". Missing services contribute an empty string or 0, so with
/// none present the stamp is "|0|0|0|||0". With project key "P", revisions 3, 5 and 2, scenario
/// "Base", category "Water" and model revision 7, it is "P|3|5|2|Base|Water|7". Any change in one
/// part changes the whole stamp.
/// </summary>
static string GetCapabilityRuntimeContextStamp(){var projectSelection=CyneTra.Application.ProjectService.GetInstance();var assetSelection=CyneTra.Application.AssetService.GetInstance();var assetContext=CyneTra.Application.AssetService.GetInstance()?.AssetRegInfo;var model=CyneTra.Application.ModelService.GetInstance();
return string.Join("|",projectSelection?.GetProjectKey()??string.Empty,projectSelection?.ContextRevision??0,assetSelection?.ContextRevision??0,assetContext?.ContextRevision??0,assetContext?.ActiveScenario??string.Empty,assetContext?.AssetCategory.ToString()??string.Empty,model?.ContextRevision??0);}
/// <summary>
/// Runs CaptureContext on the WPF dispatcher without cancellation. A null context reports that no
/// AquaTwin project is open. Any exception during the check, including one from dispatching,
/// becomes an Unavailable result instead of propagating.
/// </summary>
static AquaTwinAPI.ApiSurface.Capabilities.CapabilityAvailability GetProgramAvailability(CyneTra.Application.Scripts.ScriptLibrary library)
{try{return ArcGisUiDispatcher.Invoke(System.Windows.Application.Current?.Dispatcher,CancellationToken.None,()=>library.CaptureContext()is null?AquaTwinAPI.ApiSurface.Capabilities.CapabilityAvailability.Unavailable("Open an AquaTwin project in ArcGIS Pro to use saved programs."):AquaTwinAPI.ApiSurface.Capabilities.CapabilityAvailability.Available());}
catch{return AquaTwinAPI.ApiSurface.Capabilities.CapabilityAvailability.Unavailable("Saved program readiness could not be evaluated from the current ArcGIS host state.");}}
/// <summary>
/// Some runners, such as twin sets, scenario, model run, simple control and run options, are the
/// same instances used by the capability providers. Others are created new here. The asset tree
/// refresh scheduler is shared by the asset analysis observer and its runner.
/// </summary>
static IReadOnlyList<AquaTwinAPI.ApiSurface.Actions.IActionHandler> CreateActionHandlers(IArcGisAssetTreeRefreshScheduler assetTreeRefresh,
ArcGisTwinSetsActionRunner twinSetsActions,ArcGisScenarioActionRunner scenarioActions,ArcGisModelRunActionRunner modelRunActions,ArcGisSimpleControlActionRunner simpleControlActions,AquaTwinAPI.Domain.Programs.ProgramContentUpdateHandler programUpdates,AquaTwinAPI.Domain.Programs.ProgramRunActionHandler programRuns,AquaTwinAPI.Domain.Programs.ProgramStructuralDeleteHandler programDeletes,AquaTwinAPI.Domain.Programs.ProgramStructuralExportHandler programExports,ArcGisRunOptionsActionRunner runOptionsActions,AquaTwinAPI.Domain.SecondaryData.InspectionAssetUpdateMcpService inspectionAssetUpdates)=>
[programUpdates,programRuns,programDeletes,programExports,
new AquaTwinAPI.Domain.Model.TwinSetsActionHandler(twinSetsActions),
new AquaTwinAPI.Domain.Model.ScenarioActionHandler(scenarioActions),
new AquaTwinAPI.Domain.Model.SimpleControlActionHandler(simpleControlActions),
inspectionAssetUpdates,
new AquaTwinAPI.Domain.Model.ModelSimulationActionHandler(new ArcGisModelSimulationActionRunner()),new AquaTwinAPI.Domain.Model.ModelRunActionHandler(modelRunActions),new AquaTwinAPI.Domain.Model.RunOptionsActionHandler(runOptionsActions),
new AquaTwinAPI.Domain.Model.ValveCriticalityActionHandler(new ArcGisValveCriticalityActionRunner()),new AquaTwinAPI.Domain.SecondaryData.SewerInspectionScoreAndRehabActionHandler(new ArcGisSewerInspectionScoreAndRehabActionRunner()), new AquaTwinAPI.Domain.SecondaryData.SewerInspectionValidateActionHandler(new ArcGisSewerInspectionValidateActionRunner()), new AquaTwinAPI.Domain.SecondaryData.SewerInspectionDrawDefectsActionHandler(new ArcGisSewerInspectionDrawDefectsActionRunner()),new AquaTwinAPI.Domain.SecondaryData.AssetAnalysisMcpActionHandler(new ArcGisAssetAnalysisActionObserver(assetTreeRefresh), new ArcGisAssetAnalysisRunActionRunner(assetTreeRefresh)),
new AquaTwinAPI.Domain.Water.FireFlowCapacityCurveActionHandler(new ArcGisFireFlowCapacityCurveActionRunner()),
new AquaTwinAPI.Domain.MapDisplay.DigitalTwinMapDisplayActionHandler(new ArcGisDigitalTwinMapDisplayActionRunner()),
new AquaTwinAPI.Domain.Water.ContourMapActionHandler(new ArcGisContourMapActionRunner()),
new AquaTwinAPI.Domain.HostInteraction.CsvStandaloneTableRegistrationActionHandler(new ArcGisCsvStandaloneTableRegistrationRunner()),
new AquaTwinAPI.Domain.Model.TwinBuilderInpImportActionHandler(new ArcGisTwinBuilderInpImportActionRunner())];
/// <summary>
/// Adapters are built fresh except the five passed in, which are shared with the capability
/// providers. The API-only adapter comes last and is given the capability resolver.
/// </summary>
static IReadOnlyList<AquaTwinAPI.ApiSurface.HostInteraction.IHostInteractionAdapter> CreateInteractionAdapters(AquaTwinAPI.ApiSurface.Capabilities.ICapabilityResolver capabilityResolver,ArcGisModalUiDispatcher modalUiDispatcher,ArcGisModelAttributesInteractionAdapter modelAttributesInteraction,ArcGisSavedQueryInteractionAdapter savedQueryInteraction,ArcGisTwinSetsInteractionAdapter twinSetsInteraction,ArcGisScenarioManagerInteractionAdapter scenarioManagerInteraction,ArcGisSimpleControlInteractionAdapter simpleControlInteraction)
{var surfaceResolver=ArcGisMcpVisibleSurfaceResolver.Shared;return[new ArcGisSewer2DFloodViewerInteractionAdapter(),new ArcGisWaterUdfDashboardInteractionAdapter(),new ArcGisWaterUdfNativeInteractionAdapter(),new ArcGisDashboardInteractionAdapter(),new ArcGisMapDisplayDashboardInteractionAdapter(),new ArcGisWaterTimeSeriesGraphInteractionAdapter(surfaceResolver),new ArcGisWaterMultipleGraphInteractionAdapter(surfaceResolver),new ArcGisWaterProfileGraphInteractionAdapter(surfaceResolver)
,new ArcGisGraphWorkspaceInteractionAdapter(),modelAttributesInteraction,savedQueryInteraction,twinSetsInteraction,scenarioManagerInteraction,simpleControlInteraction,new ArcGisTwinBuilderInteractionAdapter(surfaceResolver,modalUiDispatcher),new ArcGisFireFlowSystemSafetyInteractionAdapter(surfaceResolver,modalUiDispatcher),new ArcGisFireFlowOptionsInteractionAdapter(surfaceResolver,modalUiDispatcher),new ArcGisFireFlowCapacityCurveInteractionAdapter(surfaceResolver,modalUiDispatcher),new ArcGisHydrantCurveReportInteractionAdapter(surfaceResolver),new ArcGisDigitalTwinMapDisplayInteractionAdapter(surfaceResolver,modalUiDispatcher),new ArcGisAssetHostInteractionAdapter(),new ArcGisAssetAnalysisInteractionAdapter(),new AquaTwinAPI.ApiSurface.HostInteraction.ApiOnlyHostInteractionAdapter(capabilityResolver)];}
/// <summary>
/// A single semaphore with one slot covers both the synchronous notebook reads and the asynchronous
/// reads, so at most one read runs through this port at a time.
/// </summary>
sealed class SerializedReadApplicationPort(AquaTwinAPI.ApiSurface.AiAccess.ReadApplicationPort inner):IReadApplicationContentPort,IDisposable
{readonly AquaTwinAPI.ApiSurface.AiAccess.ReadApplicationPort _inner=inner??throw new ArgumentNullException(nameof(inner));readonly SemaphoreSlim _gate=new(1,1);
/// <summary>
/// Wait(0) never blocks. A notebook read that finds the gate taken fails at once with host_busy and
/// "not_submitted" instead of stalling the worker. The inner ValueTask is then waited on
/// synchronously, while the gate is held.
/// </summary>
internal ApplicationJsonResult ReadDirect(ReadCapabilityCommand command,ApplicationCallContext context,CancellationToken token)
{if(!_gate.Wait(0))throw new CyneTra.ArcGISProUI.Python.NotebookDirectException("host_busy","Another read owns the application read gate.",implementationStarted:"not_submitted");try{CyneTra.ArcGISProUI.Python.NotebookDispatchScope.BeforePort();return _inner.ReadAsync(command,context,token).GetAwaiter().GetResult();}finally{_gate.Release();}}
/// <summary>
/// Same gate and failure rule as ReadDirect, but it calls the content read, which can carry an
/// image attachment.
/// </summary>
internal ApplicationReadResult ReadContentDirect(ReadCapabilityCommand command,ApplicationCallContext context,CancellationToken token)
{if(!_gate.Wait(0))throw new CyneTra.ArcGISProUI.Python.NotebookDirectException("host_busy","Another read owns the application read gate.",implementationStarted:"not_submitted");try{CyneTra.ArcGISProUI.Python.NotebookDispatchScope.BeforePort();return _inner.ReadContentAsync(command,context,token).GetAwaiter().GetResult();}finally{_gate.Release();}}
/// <summary>
/// The diagnostic stages are written before and after the wait so a slow read can be traced to time
/// spent waiting at the gate. If cancellation fires during the wait, an exception is thrown before
/// the try block, so the gate is never released without first being acquired.
/// </summary>
public async ValueTask<ApplicationJsonResult> ReadAsync(ReadCapabilityCommand command,ApplicationCallContext context,CancellationToken cancellationToken){CyneTra.AssetModule.Service.NotebookReadDiagnostics.Write("read_gate_wait_begin");await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);CyneTra.AssetModule.Service.NotebookReadDiagnostics.Write("read_gate_acquired");try{CyneTra.ArcGISProUI.Python.NotebookDispatchScope.BeforePort();return await _inner.ReadAsync(command,context,cancellationToken).ConfigureAwait(false);}finally{_gate.Release();}}
/// <summary>
/// If the inner port cannot return content, the plain JSON read is wrapped in an
/// ApplicationReadResult, so callers always receive the content-shaped result.
/// </summary>
public async ValueTask<ApplicationReadResult> ReadContentAsync(ReadCapabilityCommand command,ApplicationCallContext context,CancellationToken cancellationToken){await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);try{CyneTra.ArcGISProUI.Python.NotebookDispatchScope.BeforePort();if(_inner is IReadApplicationContentPort contentPort)return await contentPort.ReadContentAsync(command,context,cancellationToken).ConfigureAwait(false);return new ApplicationReadResult(await _inner.ReadAsync(command,context,cancellationToken).ConfigureAwait(false));}finally{_gate.Release();}}
/// <summary>
/// Releases the semaphore itself. Calls that arrive after this can no longer use the gate.
/// </summary>
public void Dispose()=>_gate.Dispose();}
/// <summary>
/// All four interaction operations share one semaphore, so open, get-state, set and invoke calls
/// are serialized with respect to one another.
/// </summary>
sealed class SerializedInteractionApplicationPort(AquaTwinAPI.ApiSurface.AiAccess.InteractionApplicationPort inner):IInteractionApplicationPort,IDisposable
{readonly AquaTwinAPI.ApiSurface.AiAccess.InteractionApplicationPort _inner=inner??throw new ArgumentNullException(nameof(inner));readonly SemaphoreSlim _gate=new(1,1);
public ValueTask<ApplicationJsonResult> OpenAsync(OpenInteractionCommand command,ApplicationCallContext context,CancellationToken cancellationToken)=>ExecuteAsync(()=>_inner.OpenAsync(command,context,cancellationToken),cancellationToken);
public ValueTask<ApplicationJsonResult> GetStateAsync(InteractionStateCommand command,ApplicationCallContext context,CancellationToken cancellationToken)=>ExecuteAsync(()=>_inner.GetStateAsync(command,context,cancellationToken),cancellationToken);
public ValueTask<ApplicationJsonResult> SetElementAsync(SetInteractionElementCommand command,ApplicationCallContext context,CancellationToken cancellationToken)=>ExecuteAsync(()=>_inner.SetElementAsync(command,context,cancellationToken),cancellationToken);
public ValueTask<ApplicationJsonResult> InvokeElementAsync(InvokeInteractionElementCommand command,ApplicationCallContext context,CancellationToken cancellationToken)=>ExecuteAsync(()=>_inner.InvokeElementAsync(command,context,cancellationToken),cancellationToken);
public void Dispose()=>_gate.Dispose();
/// <summary>
/// The operation is passed as a delegate, so the inner call starts only after the gate is acquired.
/// Passing an already-created ValueTask would let the call begin before the gate was held.
/// </summary>
async ValueTask<ApplicationJsonResult> ExecuteAsync(Func<ValueTask<ApplicationJsonResult>> operation,CancellationToken cancellationToken){await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);try{CyneTra.ArcGISProUI.Python.NotebookDispatchScope.BeforePort();return await operation().ConfigureAwait(false);}finally{_gate.Release();}}}
/// <summary>
/// The host is given the four lifecycle callbacks in order: create, begin shutdown, drain and
/// dispose. Dispose throws until the components awaited by DrainAsync report drained, so the
/// dispose callback succeeds only after draining has finished.
/// </summary>
internal static SharedApplicationHost<ArcGisAquaTwinApplicationComposition> Host{get;}=new(Create,composition=>composition.BeginShutdown(),(composition,token)=>composition.DrainAsync(token),composition=>composition.Dispose());
/// <summary>
/// Converts a synchronous throw from a drain starter into a faulted task, so Task.WhenAll can still
/// observe every drain.
/// </summary>
internal static Task Shutdown(Func<Task> drain){try{return drain();}catch(Exception exception){return Task.FromException(exception);}}}}
