/*
 * An ArcGIS Pro add-in module that sets up the application services and the script, notebook and
 * Python hosts when it loads, follows project and application lifecycle events, and tears
 * everything down again when it unloads. Opening a project derives a project key from the document
 * path, loads the asset registration and info tables, and sets the ribbon condition states for
 * project category and license. Project close, close-cancel and application close share one static
 * HostTransitionState. Each handler begins an attempt, drains the application host and MCP
 * transport under a deadline, and on cancel resumes the host and, when asked, restarts MCP. A Save
 * As is split over two events: OnProjectSaving copies the project data folders, and OnProjectSaved
 * then rebinds the project paths and persists state, with projectSaveAsState carrying the outcome
 * between them.
 */
using ArcGIS.Desktop.Core.Events;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Events;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using CyneTra.ArcGISProUI.AquaViewHost;
using CyneTra.ArcGISProUI.Mcp;
using CyneTra.AssetModule;
using CyneTra.Mcp.Server;
using CyneTra.ArcGISProUI.Python;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CyneTra.AssetModule.Scripts;

namespace CyneTra.ArcGISProUI
{
   /// <summary>
   /// Framework module looked up by the id "CyneTra_ArcGISProUI_Module". Its lifecycle handlers are
   /// instance methods subscribed in Initialize, while the license and ribbon-state helpers are
   /// static so other code can call them without the instance.
   /// </summary>
   internal class MainModule : Module
   {
      #region Constructors

      public MainModule()
      {
      }
      #endregion

      #region Fields

      /// <summary>
      /// Cache filled lazily by Current; it stays null until FindModule returns the module.
      /// </summary>
      private static MainModule _this = null;
      /// <summary>
      /// Set in OnProjectClosing to whether the MCP service was running. OnProjectCloseCanceled
      /// reads and clears it to decide whether to restart MCP. OnProjectClosed and
      /// OnApplicationClosing clear it so a stale value cannot trigger a restart later.
      /// </summary>
      private bool _restartMcpAfterCanceledProjectClose;
      /// <summary>
      /// Static and shared by every handler here and by outside callers through the three static
      /// members below, so all code sees the same active close or transition attempt.
      /// </summary>
      private static readonly HostTransitionState HostTransitions = new HostTransitionState();
      /// <summary>
      /// Host-stop task started by OnProjectClosing. OnProjectCloseCanceled awaits the same task to
      /// learn whether the host actually released before resuming it, then nulls the field.
      /// </summary>
      private Task<bool> _projectHostStopTask;
      /// <summary>
      /// Attempt begun by the latest OnProjectClosing or OnProjectClosed call.
      /// OnProjectCloseCanceled and OnProjectOpened use it to end exactly that attempt.
      /// </summary>
      private HostTransitionState.Attempt _projectTransition;
      /// <summary>
      /// Sink created in Initialize and installed as the coordinator's explorer output sink;
      /// Uninitialize removes and disposes it.
      /// </summary>
      private ScriptRunOutputSink scriptRunOutputSink;
      /// <summary>
      /// Document path of the last backup save seen by OnProjectSaving, or null. OnProjectSaved
      /// ignores a save event whose path matches it. Opening or closing a project clears it.
      /// </summary>
      private string ignoredBackupProjectPath;

      /// <summary>
      /// True while a transition attempt is active; ApplyMcpServerAgentSettingAsync does nothing
      /// during that window.
      /// </summary>
      internal static bool IsApplicationHostTransitioning => HostTransitions.IsTransitioning;
      /// <summary>
      /// Returns the current attempt object, so a caller can later pass it to
      /// TryRecoverHostTransition and recover only that attempt and not a newer one.
      /// </summary>
      internal static HostTransitionState.Attempt CaptureHostTransition() => HostTransitions.Current;
      /// <summary>
      /// Returns false when HostTransitions rejects recovery of the expected attempt. Script runs
      /// are resumed only when a specific attempt is passed; with null the caller stays responsible
      /// for resuming them, which is how OnProjectCloseCanceled avoids resuming twice.
      /// </summary>
      internal static bool TryRecoverHostTransition(HostTransitionState.Attempt expected = null)
      {
         if (!HostTransitions.TryRecover(expected)) return false;
         if (expected != null) ScriptRunCoordinator.Instance.ResumeAfterCanceledHostTransition();
         return true;
      }
      #endregion


      /// <summary>
      /// Retrieve the singleton instance to this module here
      /// </summary>
      public static MainModule Current
      {
         get
         {
            // When FindModule returns null, _this is assigned null and the lookup is repeated on
            // the next call; after the first non-null result the cached instance is returned.
            return _this ?? (_this = (MainModule)FrameworkApplication.FindModule("CyneTra_ArcGISProUI_Module"));
         }
      }

      #region Overrides
      /// <summary>
      /// Called by Framework when ArcGIS Pro is closing
      /// </summary>
      /// <returns>False to prevent Pro from closing, otherwise True</returns>
      protected override bool CanUnload()
      {
         // Never blocks unloading here; vetoing application close is done in OnApplicationClosing
         // by setting args.Cancel.
         return true;
      }

      /// <summary>
      /// Called by Framework when the add-in is loaded
      /// </summary>
      protected override bool Initialize()
      {
         // Order matters: the bootstrapper runs first, and AppInfo must be read before
         // ConnectToLicenseManager below, which returns early while AppInfo is null.
         Bootstrapper bootstrapper = new Bootstrapper();
         bootstrapper.Run();

         CyneTra.Application.AppService.GetInstance().AppInfo = CyneTra.Core.Info.AppInfo.ReadData();
         CyneTra.Application.AppService.GetInstance().LoadDlls();
         // These coordinator hooks, the run binding factory and both host singletons are cleared
         // again in Uninitialize.
         ScriptRunCoordinator.Instance.PrepareNativeHost = ArcGisAquaTwinApplicationComposition.TryPrepareNativeRun;
         scriptRunOutputSink = new ScriptRunOutputSink();
         ScriptRunCoordinator.Instance.ExplorerOutputSink = scriptRunOutputSink;
         ScriptApiRunBinding.Factory = ArcGisAquaTwinApplicationComposition.StartPythonRun;
         // The Python direct host starts here but only prepares its UI side later, in
         // OnMapInitialized or after a canceled close, through PrepareOnUi.
         AquaTwinPythonDirectHost.Start();
         ScriptPermissionsHost.Current = new ArcGisScriptPermissionsHost();
         CyneTra.AssetModule.Notebooks.NotebookNativeHost.Current = new CyneTra.ArcGISProUI.Notebooks.ArcGisNotebookNativeHost();

         // Every handler subscribed here is unsubscribed in Uninitialize. The closing, saving and
         // application-closing handlers are Task-returning, which lets them await host and script
         // work before deciding on args.Cancel.
         ProjectOpenedEvent.Subscribe(OnProjectOpened, false);
         ActiveMapViewChangedEvent.Subscribe(OnMapInitialized, false);
         ProjectSavedEvent.Subscribe(OnProjectSaved, false);
         ProjectClosingEvent.Subscribe(OnProjectClosing, false);
         ProjectCloseCanceledEvent.Subscribe(OnProjectCloseCanceled, false);
         ProjectClosedEvent.Subscribe(OnProjectClosed, false);
         ProjectSavingEvent.Subscribe(OnProjectSaving, false);
         ApplicationClosingEvent.Subscribe(OnApplicationClosing, false);

         // Reads stored floating-license info and validates the saved token before any project
         // opens, then turns off ArcGIS Pro project backups.
         ConnectToLicenseManager();
         DisableArcGISProBackups();

         return true;
      }

      /// <summary>
      /// Teardown order: hosts and bindings are released first, then the framework base, then event
      /// subscriptions, then license check-in. Application DLLs are unloaded last, and only when
      /// nothing still holds the shared application graph.
      /// </summary>
      protected override void Uninitialize()
      {
         AquaTwinPythonDirectHost.Stop();
         ScriptPermissionsHost.Current = null;
         CyneTra.AssetModule.Notebooks.NotebookNativeHost.Current = null;
         ScriptApiRunBinding.Factory = null;
         ScriptRunCoordinator.Instance.PrepareNativeHost = null;
         if (scriptRunOutputSink != null)
         {
            // Clears the coordinator's sink only if it is still the one installed in Initialize,
            // so a sink set by other code is left in place; this module's own sink is disposed
            // either way.
            if (ReferenceEquals(
               ScriptRunCoordinator.Instance.ExplorerOutputSink, scriptRunOutputSink))
               ScriptRunCoordinator.Instance.ExplorerOutputSink = null;
            scriptRunOutputSink.Dispose();
            scriptRunOutputSink = null;
         }
         base.Uninitialize();
         ProjectOpenedEvent.Unsubscribe(OnProjectOpened);
         ActiveMapViewChangedEvent.Unsubscribe(OnMapInitialized);
         ProjectSavedEvent.Unsubscribe(OnProjectSaved);
         ProjectClosingEvent.Unsubscribe(OnProjectClosing);
         ProjectCloseCanceledEvent.Unsubscribe(OnProjectCloseCanceled);
         ProjectClosedEvent.Unsubscribe(OnProjectClosed);
         ProjectSavingEvent.Unsubscribe(OnProjectSaving);
         ApplicationClosingEvent.Unsubscribe(OnApplicationClosing);
         AutoCheckinLicense();

         // While the MCP service still requires a stop or the host still owns a generation, the
         // DLLs stay loaded and only a debug line is written.
         if (ArcGisAquaTwinMcpService.Instance.RequiresStop
            || ArcGisAquaTwinApplicationComposition.Host.OwnsGeneration)
         {
            System.Diagnostics.Debug.WriteLine(
               "AquaTwin still owns its shared application graph during module unload; "
               + "application DLL unload was suppressed.");
            return;
         }
         CyneTra.Application.AppService.GetInstance().UnloadDlls();
      }

      /// <summary>
      /// Checks licenses back in at unload. Each missing service, AppInfo, user, checkout list or
      /// license info makes it return quietly, and so does AutoCheckin being false. Otherwise
      /// CheckInLincese is called once per checkout entry with the user's Id and that entry's
      /// ProductId. Any exception is swallowed so unloading continues.
      /// </summary>
      private void AutoCheckinLicense() //called during add-in-unload
      {
         try
         {
            if (CyneTra.Application.AppService.GetInstance() == null) return;
            CyneTra.Core.Info.AppInfo appInfo = CyneTra.Application.AppService.GetInstance().AppInfo;
            if (appInfo == null) return;

            CyneTra.Core.License.User user = appInfo.LoginUser;
            if (user == null || user.LicenseCheckOutDetails==null ||
               user.LicenseCheckOutDetails.Count<1) return; //user not checked out

            if (CyneTra.Core.License.LicenseService.GetInstance() == null) return;
            CyneTra.Core.License.FloatingLicenseInfo licenseInfo = CyneTra.Core.License.LicenseService.GetInstance().LicenseInfo;
            if (licenseInfo == null) return;
            if (!licenseInfo.AutoCheckin) return;

            foreach (CyneTra.Core.License.LicenseCheckOutDetails checkOutInfo in
               user.LicenseCheckOutDetails)
            {
               CyneTra.Core.License.LicenseService.GetInstance().CheckInLincese(user.Id, checkOutInfo.ProductId);
            }
         }
         catch (Exception) { }
      }

      /// <summary>
      /// Runs on every active map view change; a null incoming view is ignored. Each real view
      /// refreshes the data window and upgrades the twin database. The property-window refresh and
      /// holo-view hiding happen only on the first view after OnProjectOpened set
      /// m_bProjectOpening. The outer catch stops an exception from leaving this async void
      /// handler.
      /// </summary>
      private async void OnMapInitialized(ActiveMapViewChangedEventArgs args)
      {
         try
         {
            if (args.IncomingView != null)
            {
               if (DocWinData.Instance != null)
               {
                  DocWinData.Instance.UpdateMapData();
               }
               AssetModule.AssetModule.UpgradeTwinDatabase();

               if (m_bProjectOpening)
               {
                  if (DocWinProperty.Instance != null)
                  {
                     DocWinProperty.Instance.UpdateWindow();
                  }
                  HideHoloViewForWaterProject();
               }
               // Cleared before the await below, so a further view change during the MCP start
               // does not repeat the open-only steps.
               m_bProjectOpening = false;
               // Applies the project's auto-start setting for MCP, then prepares the Python host
               // on the UI thread once a map view exists.
               await ApplyMcpServerAgentSettingAsync();
               AquaTwinPythonDirectHost.PrepareOnUi();
            }
         }
         catch { }
      }

      /// <summary>
      /// Runs after the project has closed. It begins its own attempt, stops the host and then
      /// resets every project-bound service and window. The finally completes the attempt's
      /// callback whether the body finishes, returns early or throws.
      /// </summary>
      private async void OnProjectClosed(ProjectEventArgs args)
      {
         _restartMcpAfterCanceledProjectClose = false;
         // The cancel predicate here always answers false, unlike the closing handlers, which read
         // args.Cancel.
         HostTransitionState.Attempt transition = HostTransitions.Begin(() => false);
         _projectTransition = transition;
         try
         {
         ScriptRunCoordinator.Instance.ProjectClosed();
         ScriptRunCoordinator.Instance.CloseStatusFormsForHostTransition();
         // If the host cannot drain, the resets below are skipped; OnProjectOpened resets the
         // asset and project services again before using them.
         if (!await TryStopApplicationHostForTransitionAsync("project close")) return;
         frmDashboardViewer.CloseAllForProjectChange();
         if (DocPaneProfileView.Instance != null)
         {
            //Initialize profile view.
            DocPaneProfileView.Instance.ClearPipeHoloView();
         }
         CyneTra.Application.AssetService pAssetService= CyneTra.Application.AssetService.GetInstance();
         if (pAssetService != null)
         {
            pAssetService.Reset();
         }
         CyneTra.Application.ProjectService.GetInstance()?.Reset();
         // Clears any Save As outcome and backup path from the closed project, so they cannot
         // affect saves of the next project.
         projectSaveAsState.Reset();
         ignoredBackupProjectPath = null;
         CyneTra.Application.ModelService pModelService = CyneTra.Application.ModelService.GetInstance();
         if (pModelService!=null)
         {
            // Drops telemetry and both model infos so nothing from the closed project's models
            // survives into the next project.
            pModelService.ResetTelemetryData();
            CyneTra.Application.ModelService.GetInstance().ModelInfo = null;
            CyneTra.Application.ModelService.GetInstance().SWMMModelInfo = null;
         }

         if (DocWinData.Instance != null)
         {
            DocWinData.Instance.ResetWindow();
         }
         CyneTra.Editor.EditorComboData.Reset();
         }
         finally { HostTransitions.CompleteCallback(transition); }
      }

      /// <summary>
      /// Handles a newly opened project. It first settles the previous transition, then resets
      /// services and derives every project path from the document URI. Two guards abort the open
      /// with an error message: a current attempt that can be neither recovered nor ended as
      /// _projectTransition, and a host that refuses to resume.
      /// </summary>
      private void OnProjectOpened(ProjectEventArgs args)
      {
         HostTransitionState.Attempt transition = HostTransitions.Current;
         if (transition != null && !TryRecoverHostTransition(transition)
            && !HostTransitions.TryEnd(_projectTransition))
         {
            CyneTra.Application.ServiceModule.ShowMsg("AquaTwin cannot initialize the new project while the previous application host or close attempt is still active.",
               CyneTra.Core.Common.MessageCategory.Error);
            return;
         }
         if (!ArcGisAquaTwinApplicationComposition.Host.TryResume())
         {
            CyneTra.Application.ServiceModule.ShowMsg(
               "AquaTwin cannot initialize the new project while the previous application host or close attempt is still active.",
               CyneTra.Core.Common.MessageCategory.Error);
            return;
         }
         // Script runs are resumed only after both guards pass, so a refused open leaves them
         // paused.
         ScriptRunCoordinator.Instance.ResumeAfterCanceledHostTransition();
         m_bProjectOpening = true;
         frmDashboardViewer.CloseAllForProjectChange();
         CyneTra.Application.AssetService pAssetService = CyneTra.Application.AssetService.GetInstance();
         CyneTra.Application.ProjectService projectService = CyneTra.Application.ProjectService.GetInstance();
         pAssetService?.Reset();
         projectService?.Reset();
         projectSaveAsState.Reset();
         ignoredBackupProjectPath = null;

         if (DocPaneProfileView.Instance != null)
         {
            //Initialize profile view.
            DocPaneProfileView.Instance.ClearPipeHoloView();
         }

         // Example: URI "C:\Data\.backups\Net1.aprx" has "\.backups" removed, giving key
         // "C:\Data\Net1", registration file "C:\Data\Net1.ATD" and project path
         // "C:\Data\Net1.Sewer" or ".Water". The stored project file path keeps the unmodified
         // URI. A match at index 0 is not stripped.
         string docFile = ArcGIS.Desktop.Core.Project.Current.URI;
         string sDocFile = docFile;
         if (!string.IsNullOrEmpty(sDocFile))
         {
            int iBackupPos = sDocFile.IndexOf("\\.backups");
            if (iBackupPos > 0)
            {
               sDocFile = sDocFile.Replace("\\.backups", "");
            }
            string sPath = Path.GetDirectoryName(sDocFile);
            string sName = Path.GetFileNameWithoutExtension(sDocFile);
            // The services are checked only after the path parsing. Clearing m_bProjectOpening
            // here keeps OnMapInitialized from running its open-only steps for a project that was
            // not set up.
            if (pAssetService == null || projectService == null) { m_bProjectOpening = false; return; }
            string sProjectKey = Path.Combine(sPath, sName);
            string sAssetRegFile = sProjectKey + ".ATD";

            projectService.SetProjectKey(sProjectKey);
            projectService.SetProjectFilePath(docFile);
            // When the registration file cannot be read, the category, info tables and ribbon
            // states are not touched, and the open stops after the message.
            if (!pAssetService.InitializeAssetRegInfo(sAssetRegFile))
            {
               CyneTra.Application.ServiceModule.ShowMsg(
                  "Could not read the AquaTwin project settings file: " + sAssetRegFile,
                  CyneTra.Core.Common.MessageCategory.Error);
               m_bProjectOpening = false;
               return;
            }
            ComboAssetCategory.SetAssetCategory(pAssetService.AssetRegInfo.AssetCategory);
            // Only the Waster category maps to ".Sewer"; every other category gets ".Water" and
            // has the profile holo view hidden.
            if (pAssetService.AssetRegInfo.AssetCategory == CyneTra.Core.Common.AssetCategory.Waster)
               projectService.SetProjectPath(sProjectKey + ".Sewer");
            else
            {
               projectService.SetProjectPath(sProjectKey + ".Water");
               HideHoloViewForWaterProject();
            }

            // These steps all read the registration loaded above: info tables, ribbon category
            // states, license states, then the database upgrade and window refresh.
            OpenInfoTables();

            SetProjectState();
            RefreshLicenseInterfaceStatus();

            //initialize doc window status.
            DockPaneMessageView.ClearMessage();

            AssetModule.AssetModule.UpgradeAssetDatabase();

            if (DocWinData.Instance != null)
            {
               DocWinData.Instance.UpdateWindow();
               // Failures while refreshing the two combos are ignored, so the data-window update
               // above still stands.
               try
               {
                  ComboUDFZone.UpdateCombo();
                  ComboUDFSequence.UpdateCombo();
               }
               catch { }
            }
         }
      }

      /// <summary>
      /// Only acts for Water projects. It hides the profile view now, queues a second hide at
      /// ApplicationIdle on the WPF dispatcher, and queues a third from a thread-pool continuation
      /// one second later. Each queued hide is skipped when no dispatcher is available.
      /// </summary>
      private static void HideHoloViewForWaterProject()
      {
         var svc = CyneTra.Application.AssetService.GetInstance();
         if (svc == null || svc.AssetRegInfo?.AssetCategory != CyneTra.Core.Common.AssetCategory.Water) return;
         DocPaneProfileViewModel.Hide();
         var dispatcher = System.Windows.Application.Current?.Dispatcher;
         if (dispatcher != null)
            dispatcher.BeginInvoke((Action)DocPaneProfileViewModel.Hide, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
         System.Threading.Tasks.Task.Delay(1000).ContinueWith(_ => {
            var d = System.Windows.Application.Current?.Dispatcher;
            if (d != null)
               d.BeginInvoke((Action)DocPaneProfileViewModel.Hide, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
         });
      }

      /// <summary>
      /// Applies the registration's Agent flag to the MCP service. It does nothing during a host
      /// transition. When the flag is off, it stops a transport that still requires stopping. When
      /// it is on, it starts the service unless it is already running or transitioning. The button
      /// captions are refreshed on every path that does not return at the first check.
      /// </summary>
      private async Task ApplyMcpServerAgentSettingAsync()
      {
         if (IsApplicationHostTransitioning) return;
         var service = ArcGisAquaTwinMcpService.Instance;
         // Comparing with true treats a missing service, missing registration and false alike as
         // "auto-start off".
         if (CyneTra.Application.AssetService.GetInstance()?.AssetRegInfo?.Agent != true)
         {
            if (service.RequiresStop)
               await TryStopMcpTransportAsync("project auto-start setting");
            McpServerButtonText.ApplyRuntimeCaptions();
            return;
         }
         if (service.IsRunning || service.IsTransitioning)
         {
            McpServerButtonText.ApplyRuntimeCaptions();
            return;
         }
         // A transport left requiring a stop is stopped first; if that fails, no start is
         // attempted, and the error has already been shown by TryStopMcpTransportAsync.
         if (service.RequiresStop
            && !await TryStopMcpTransportAsync("MCP auto-start recovery"))
            return;
         var result = await service.TryStartAsync();
         McpServerButtonText.ApplyRuntimeCaptions();
         // The start result is reported as Info on success or Error on failure, and failures also
         // write the error text to the debug output.
         CyneTra.Application.ServiceModule.ShowMsg(ArcGisMcpServerMessageText.ForStartResult(result),
            result.IsSuccess ? CyneTra.Core.Common.MessageCategory.Info : CyneTra.Core.Common.MessageCategory.Error);
         if (!result.IsSuccess)
            System.Diagnostics.Debug.WriteLine($"AquaTwin AI auto-start failed: {result.ErrorMessage}");
      }

      /// <summary>
      /// Can veto a project close by setting args.Cancel. It records whether MCP was running for a
      /// later restart, begins an attempt whose predicate reads args.Cancel, and starts the host
      /// stop at once without awaiting it, so the drain runs alongside script preparation. It then
      /// requires three things in order: script runs prepared, project-bound forms closed, and the
      /// host stopped. Only then are status forms and the graph workspace closed.
      /// </summary>
      private async Task OnProjectClosing(ProjectClosingEventArgs args)
      {
         _restartMcpAfterCanceledProjectClose
            = ArcGisAquaTwinMcpService.Instance.IsRunning;
         HostTransitionState.Attempt transition = HostTransitions.Begin(() => args.Cancel);
         _projectTransition = transition;
         try
         {
         // Kept in a field because OnProjectCloseCanceled awaits this same task to learn whether
         // the host released.
         _projectHostStopTask = TryStopApplicationHostForTransitionAsync("project close");
         if (!await ScriptRunCoordinator.Instance.PrepareHostTransitionAsync("project close"))
         {
            args.Cancel = true;
            return;
         }
         // CloseProjectBoundForms runs synchronously on the UI dispatcher; a false result cancels
         // the close and resumes script runs.
         if (!System.Windows.Application.Current.Dispatcher.Invoke(() => AssetModule.AssetModule.CloseProjectBoundForms()))
         {
            args.Cancel = true;
            ScriptRunCoordinator.Instance.ResumeAfterCanceledHostTransition();
            return;
         }
         // The stop task may already be complete at this point; a false result means the host
         // still owns work.
         if (!await _projectHostStopTask)
         {
            args.Cancel = true;
            ScriptRunCoordinator.Instance.ResumeAfterCanceledHostTransition();
            return;
         }
         ScriptRunCoordinator.Instance.CloseStatusFormsForHostTransition();
         GraphWorkspaceService.CloseWorkspace();
         }
         finally { HostTransitions.CompleteCallback(transition); }
      }

      /// <summary>
      /// Runs when the close was canceled. It snapshots and clears the shared fields first so a
      /// later close starts fresh. It awaits the stored stop task, counting a null task as
      /// released, ends the attempt, resumes script runs and, when the host had released, resumes
      /// it. Example: MCP running and a form refused to close, so Cancel was set; the stop task
      /// returned true, so the attempt is ended and the host resumed with MCP restarted.
      /// </summary>
      private async void OnProjectCloseCanceled(ProjectEventArgs args)
      {
         HostTransitionState.Attempt transition = _projectTransition;
         bool restartHttp = _restartMcpAfterCanceledProjectClose;
         _restartMcpAfterCanceledProjectClose = false;
         Task<bool> stop = _projectHostStopTask;
         _projectHostStopTask = null;
         bool released = stop == null || await stop;
         // If this attempt can no longer be ended, nothing is resumed here.
         if (!HostTransitions.TryEnd(transition)) return;
         ScriptRunCoordinator.Instance.ResumeAfterCanceledHostTransition();
         if (!released) return;
         // Passes a null attempt because the attempt was already ended above and script runs were
         // already resumed, so TryRecoverHostTransition neither recovers nor resumes them again.
         await ResumeApplicationHostAfterCanceledTransitionAsync(
            restartHttp, "project close", null);
      }

      /// <summary>
      /// Both recovery of the expected attempt and the host's TryResume must succeed; otherwise
      /// only the captions are refreshed. On success the Python host is prepared, and MCP is
      /// restarted only when restartHttp is true. A failed result or an exception is reported with
      /// the transition name in the message, and the captions are refreshed on every path.
      /// </summary>
      private static async Task ResumeApplicationHostAfterCanceledTransitionAsync(
         bool restartHttp, string transition, HostTransitionState.Attempt expected)
      {
         if (!TryRecoverHostTransition(expected)
            || !ArcGisAquaTwinApplicationComposition.Host.TryResume())
         {
            McpServerButtonText.ApplyRuntimeCaptions();
            return;
         }
         AquaTwinPythonDirectHost.PrepareOnUi();
         if (!restartHttp)
         {
            McpServerButtonText.ApplyRuntimeCaptions();
            return;
         }
         try
         {
            var result = await ArcGisAquaTwinMcpService.Instance.TryStartAsync();
            McpServerButtonText.ApplyRuntimeCaptions();
            if (!result.IsSuccess)
               CyneTra.Application.ServiceModule.ShowMsg(
                  $"MCP server did not restart after {transition} was canceled: "
                  + result.ErrorMessage,
                  CyneTra.Core.Common.MessageCategory.Error);
         }
         catch (Exception exception)
         {
            McpServerButtonText.ApplyRuntimeCaptions();
            CyneTra.Application.ServiceModule.ShowMsg(
               $"MCP server did not restart after {transition} was canceled: "
               + exception.Message,
               CyneTra.Core.Common.MessageCategory.Error);
         }
      }

      /// <summary>
      /// Can veto application close. It records whether MCP was running, begins an attempt whose
      /// predicate reads args.Cancel, and starts the host stop outside the try so the finally can
      /// await it. The finally completes the attempt first. Then, if Cancel is set and the host had
      /// stopped, it resumes the host with this attempt, which also resumes script runs through
      /// TryRecoverHostTransition.
      /// </summary>
      private async Task OnApplicationClosing(CancelEventArgs args)
      {
         _restartMcpAfterCanceledProjectClose = false;
         bool restartHttp = ArcGisAquaTwinMcpService.Instance.IsRunning;
         HostTransitionState.Attempt transition = HostTransitions.Begin(() => args.Cancel);
         Task<bool> hostStop = TryStopApplicationHostForTransitionAsync("application close");
         try
         {
            // If script preparation refuses, the finally still awaits the host stop, and a
            // successful stop leads to a resume because Cancel is set.
            if (!await ScriptRunCoordinator.Instance.PrepareHostTransitionAsync("application close"))
            {
               args.Cancel = true;
               return;
            }
            // Example: the host cannot drain, so Cancel is set and script runs are resumed here.
            // The finally then sees the stop as false and skips resuming the host.
            if (!await hostStop)
            {
               args.Cancel = true;
               ScriptRunCoordinator.Instance.ResumeAfterCanceledHostTransition();
               return;
            }
            ScriptRunCoordinator.Instance.CloseStatusFormsForHostTransition();
            GraphWorkspaceService.CloseWorkspace();
         }
         finally
         {
            HostTransitions.CompleteCallback(transition);
            if (args.Cancel && await hostStop)
               await ResumeApplicationHostAfterCanceledTransitionAsync(
                  restartHttp, "application close", transition);
         }
      }

      /// <summary>
      /// One 45-second budget covers both the MCP stop and the host shutdown. The shutdown is
      /// started first, then the MCP stop is awaited, then the shutdown is awaited with the same
      /// token. Example: the MCP stop takes 10 s and the shutdown needs 40 s more; at 45 s
      /// WaitAsync throws OperationCanceledException, so the method reports failure. A non-clean
      /// MCP stop still counts as success and only logs its warning.
      /// </summary>
      private static async Task<bool> TryStopApplicationHostForTransitionAsync(string transition)
      {
         // Disposed only when the method returns, after both awaits have finished with the token.
         using var deadline = new CancellationTokenSource(TimeSpan.FromSeconds(45));
         try
         {
            var shutdown = ArcGisAquaTwinApplicationComposition.Host.ShutdownAsync();
            var result = await ArcGisAquaTwinMcpService.Instance.StopAsync(deadline.Token);
            await shutdown.WaitAsync(deadline.Token);
            McpServerButtonText.ApplyRuntimeCaptions();
            if (!result.IsClean)
               Debug.WriteLine($"AquaTwin MCP recovered during {transition}: {result.Warning}");
            return true;
         }
         catch (Exception exception)
         {
            McpServerButtonText.ApplyRuntimeCaptions();
            Debug.WriteLine(
               $"AquaTwin application host could not drain during {transition}: {exception}");
            CyneTra.Application.ServiceModule.ShowMsg(
               $"AquaTwin cannot continue {transition} because its application host still owns active work. Wait for work to settle and try again. {exception.Message}",
               CyneTra.Core.Common.MessageCategory.Error);
            return false;
         }
      }

      /// <summary>
      /// Stops only the MCP transport, without a deadline token. As with the host stop, a non-clean
      /// result counts as success with a logged warning, and an exception yields an error message
      /// and false.
      /// </summary>
      private static async Task<bool> TryStopMcpTransportAsync(string transition)
      {
         var service = ArcGisAquaTwinMcpService.Instance;
         try
         {
            var result = await service.StopAsync();
            McpServerButtonText.ApplyRuntimeCaptions();
            if (!result.IsClean)
            {
               Debug.WriteLine(
                  $"AquaTwin MCP recovered during {transition}: {result.Warning}");
            }
            return true;
         }
         catch (Exception exception)
         {
            McpServerButtonText.ApplyRuntimeCaptions();
            Debug.WriteLine(
               $"AquaTwin MCP could not release its generation during {transition}: {exception}");
            CyneTra.Application.ServiceModule.ShowMsg(
               $"AquaTwin cannot continue {transition} because the MCP server still owns active work. Stop MCP work and try again. {exception.Message}",
               CyneTra.Core.Common.MessageCategory.Error);
            return false;
         }
      }
      /// <summary>
      /// Sets ArcGIS Pro's CreateProjectBackups general option to false. It finds the option by
      /// name through reflection at run time, so a missing or read-only property leaves the setting
      /// unchanged. Any exception is ignored.
      /// </summary>
      private static void DisableArcGISProBackups()
      {
         try
         {
            var generalOptionsType = typeof(ArcGIS.Desktop.Core.ApplicationOptions)
               .GetProperty("GeneralOptions")?.PropertyType;
            if (generalOptionsType != null)
            {
               var generalOptions = ArcGIS.Desktop.Core.ApplicationOptions.GeneralOptions;
               var createBackupsProperty = generalOptionsType.GetProperty("CreateProjectBackups");
               if (createBackupsProperty != null && createBackupsProperty.CanWrite)
                  createBackupsProperty.SetValue(generalOptions, false);
            }
         }
         catch { }
      }

      /// <summary>
      /// Replaces the model service's info tables whenever a registration is loaded: with the data
      /// read from the info table file when it exists, otherwise with an empty InfoTables.
      /// </summary>
      private void OpenInfoTables()
      {
         if (CyneTra.Application.AssetService.GetInstance() == null) return;
         CyneTra.Core.Info.AssetRegInfo assetRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
         if (assetRegInfo == null) return;

         string file = CyneTra.Application.AssetService.GetInstance().GetInfoTablePath(false);
         if (File.Exists(file))
         {
            CyneTra.Application.ModelService.GetInstance().InfoTables = CyneTra.Core.Info.InfoTables.ReadData(file);
         }
         else
         {
            CyneTra.Application.ModelService.GetInstance().InfoTables = new CyneTra.Core.Info.InfoTables();
         }
      }

      /// <summary>
      /// Carries a Save As outcome from OnProjectSaving to OnProjectSaved. It is begun, completed
      /// or failed during saving, checked with CanPersist after saving, and reset after a
      /// successful save or on project open or close.
      /// </summary>
      private readonly CyneTra.AssetModule.ProjectSaveAsState projectSaveAsState = new CyneTra.AssetModule.ProjectSaveAsState();
      /// <summary>
      /// Shown when the copy fails, when a save is attempted while recovery is still required, and
      /// when OnProjectSaved refuses to persist.
      /// </summary>
      private const string SaveAsRecoveryMessage = "Pro's save cannot be cancelled by AquaTwin. The destination may contain partial data or Catalog changes. AquaTwin has kept its original data binding; post-save data writes are blocked. Close this project and reopen the original project before continuing AquaTwin work.";

      /// <summary>
      /// Handles a save before ArcGIS Pro writes it. Backup saves are recorded and skipped, and a
      /// plain save to the current key does nothing. For a Save As it copies the project data,
      /// remaps workspace paths and completes the state. Example: key "C:\Data\Net1" saved as
      /// "D:\Out\Net2.aprx" gives destination key "D:\Out\Net2", copies "C:\Data\Net1.Sewer" to
      /// "D:\Out\Net2.Sewer", and copies "C:\Data\Net1.gdb" to "D:\Out\Net2.gdb" when that folder
      /// exists.
      /// </summary>
      private async Task OnProjectSaving(ProjectEventArgs args)
      {
         ignoredBackupProjectPath = args.IsSavingBackup ? args.ProjectPath : null;
         if (args.IsSavingBackup) return;
         CyneTra.Application.ProjectService projectService = CyneTra.Application.ProjectService.GetInstance();
         CyneTra.Core.Info.AssetRegInfo assetRegInfo = CyneTra.Application.AssetService.GetInstance()?.AssetRegInfo;
         if (projectService == null || assetRegInfo == null
            || string.IsNullOrEmpty(args.ProjectPath)) return;
         if (projectSaveAsState.RecoveryRequired)
         {
            CyneTra.Application.ServiceModule.ShowMsg(SaveAsRecoveryMessage, CyneTra.Core.Common.MessageCategory.Error);
            return;
         }
         string sDocFile = args.ProjectPath;
         string sPath = Path.GetDirectoryName(sDocFile);
         string sFileName = Path.GetFileNameWithoutExtension(sDocFile);
         string sOriProjectKey = projectService.GetProjectKey();
         string destinationKey = Path.Combine(sPath, sFileName);
         // Compared without case, so saving to "c:\data\net1.aprx" counts as a plain save; an
         // unset original key also skips the copy.
         if (string.IsNullOrEmpty(sOriProjectKey) || sOriProjectKey.Equals(destinationKey, StringComparison.OrdinalIgnoreCase))
            return;

         string extension = assetRegInfo.AssetCategory == CyneTra.Core.Common.AssetCategory.Waster ? ".Sewer" : ".Water";
         string sSourcePath = sOriProjectKey + extension;
         string sTargetPath = destinationKey + extension;
         // Begin is recorded before any copying, so any failure below is caught and turned into
         // Fail.
         projectSaveAsState.Begin(sDocFile);
         try
         {
            var scriptLibrary = new CyneTra.Application.Scripts.ScriptLibrary();
            var notebookLibrary = new CyneTra.Application.Notebooks.NotebookLibrary();
            // The captured script context must point at the source data folder; a mismatch aborts
            // before anything is copied.
            var scriptContext = scriptLibrary.CaptureContext();
            if (scriptContext == null || !string.Equals(
               Path.GetFullPath(sSourcePath), scriptContext.DataRoot,
               StringComparison.OrdinalIgnoreCase))
               throw new IOException("Project context changed before Save As. Try again.");
            var notebookHost = CyneTra.AssetModule.Notebooks.NotebookNativeHost.Current
               as CyneTra.ArcGISProUI.Notebooks.ArcGisNotebookNativeHost
               ?? throw new IOException("The native notebook host is unavailable.");
            // The notebook host must be the ArcGIS implementation, and the notebook copy roots
            // must resolve, or the Save As aborts with an IOException.
            var notebookRootsResult = notebookLibrary.GetProjectCopyRoots(scriptContext);
            if (!notebookRootsResult.Succeeded) throw new IOException(
               notebookRootsResult.Message);
            string targetNotebooks = Path.Combine(sTargetPath, "Automation", "Notebooks");
            // Native notebook buffers are protected when the project has notebook copy roots or
            // the target Notebooks path already exists as a folder or file. Otherwise the host is
            // asked whether it owns references to the target. Protection runs the copy on the UI
            // dispatcher after RequireClosed; without it the copy runs on QueuedTask.
            bool protectNative = notebookRootsResult.Value.Count != 0
               || Directory.Exists(targetNotebooks) || File.Exists(targetNotebooks);
            if (!protectNative) protectNative = await notebookHost.HasOwnedReferencesAsync(
               scriptContext, sTargetPath);
            bool protectNativeBuffers = protectNative;
            // Collects each existing notebook main file's path relative to DataRoot, for
            // ReconcileCopiedLibraryAsync after the copy.
            var mainPaths = new List<string>();

            // Runs the copy inside both libraries' copy-root scopes, with script and notebook
            // roots combined into one array passed to CopyFolder. After copying it checks that
            // both libraries still resolve their roots; if not, the destination may be partial.
            void CopyProjectData()
            {
               var scriptRoots = scriptLibrary.WithProjectCopyRoots(scriptContext, roots =>
               {
                  var notebookExistingRoots = notebookLibrary.WithProjectCopyRoots(scriptContext,
                     notebookRoots =>
                     {
                        // On the unprotected path the notebook state is re-checked inside the
                        // scope: the copy is refused if notebook roots now exist, or the target
                        // Notebooks path exists as a folder or file.
                        if (!protectNativeBuffers
                           && (!(notebookRoots.Count == 0
                              && !Directory.Exists(targetNotebooks))
                              || File.Exists(targetNotebooks)))
                           throw new IOException(
                              "The notebook library changed before Save As. The copy was not started.");
                        roots = roots.Concat(notebookRoots).ToArray();
                        var inventory = notebookLibrary.List(scriptContext);
                        // Any inventory warning is treated as failure, so main paths are never
                        // collected from a partial listing.
                        if (!inventory.Succeeded || inventory.Warnings.Count != 0)
                           throw new IOException(
                              "Could not read the notebook inventory for Save As. "
                              + inventory.Message);
                        foreach (var mainFile in inventory.Value.Where(item => item.MainFileExists))
                        {
                           var main = notebookLibrary.GetMainPath(scriptContext, mainFile.NotebookId);
                           if (!main.Succeeded) throw new IOException(main.Message);
                           mainPaths.Add(Path.GetRelativePath(scriptContext.DataRoot, main.Value));
                        }
                        CyneTra.Core.Utl.IOUtl.CopyFolder(sSourcePath, sTargetPath, "", roots);
                        if (Directory.Exists(sOriProjectKey + ".gdb"))
                           CyneTra.Core.Utl.IOUtl.CopyFolder(sOriProjectKey + ".gdb",
                              destinationKey + ".gdb", "");
                        if (!scriptLibrary.GetProjectCopyRoots(scriptContext).Succeeded
                           || !notebookLibrary.GetProjectCopyRoots(scriptContext).Succeeded)
                           throw new IOException(
                              "Project context changed during Save As. The destination may be incomplete: "
                              + sTargetPath);
                     });
                  // Failed results of the outer scope calls become IOExceptions, so the single
                  // catch handles every failure the same way.
                  if (!notebookExistingRoots.Succeeded)
                     throw new IOException(notebookExistingRoots.Message);
               });
               if (!scriptRoots.Succeeded) throw new IOException(scriptRoots.Message);
            }

            if (protectNativeBuffers) await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
               notebookHost.RequireClosed(scriptContext);
               CopyProjectData();
            }).Task;
            else await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(CopyProjectData);
            await notebookHost.ReconcileCopiedLibraryAsync(
               scriptContext, sTargetPath, mainPaths);

            // Workspace paths are remapped only in the active map view's map, on QueuedTask; with
            // no active view this step does nothing.
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
               if (MapView.Active != null)
               {
                  MapView.Active.Map.FindAndReplaceWorkspacePath(sSourcePath, sTargetPath, true);
                  if (Directory.Exists(sOriProjectKey + ".gdb"))
                     MapView.Active.Map.FindAndReplaceWorkspacePath(sOriProjectKey + ".gdb", destinationKey + ".gdb", true);
               }
            });
            // Final check on the UI thread. Native buffers must still be closed when protected,
            // and both libraries must still resolve their roots; Complete runs only when every
            // step succeeded.
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
               if (protectNativeBuffers) notebookHost.RequireClosed(scriptContext);
               if (!scriptLibrary.GetProjectCopyRoots(scriptContext).Succeeded
                  || !notebookLibrary.GetProjectCopyRoots(scriptContext).Succeeded)
                  throw new IOException("The project context changed before Save As completed.");
               projectSaveAsState.Complete();
            }).Task;
         }
         catch (Exception ex)
         {
            // Any exception marks the state failed and shows the recovery message, but does not
            // stop ArcGIS Pro's own save.
            projectSaveAsState.Fail();
            CyneTra.Application.ServiceModule.ShowMsg("AquaTwin could not complete Save As. " + ex.Message
               + " " + SaveAsRecoveryMessage, CyneTra.Core.Common.MessageCategory.Error);
         }
      }

      /// <summary>
      /// Runs after a save finishes. A matching backup path is skipped. When projectSaveAsState
      /// refuses the saved document, the state is failed and nothing is rebound. Otherwise the
      /// project key, file and data path are pointed at the saved document and project state is
      /// written. Example: "D:\Out\Net2.aprx" gives key "D:\Out\Net2" and path "D:\Out\Net2.Water"
      /// for any category other than Waster.
      /// </summary>
      private void OnProjectSaved(ProjectEventArgs args)
      {
         if (CyneTra.AssetModule.Notebooks.NotebookNativeSelection.SamePath(
            ignoredBackupProjectPath, args.ProjectPath)) return;
         CyneTra.Application.AssetService pAssetService = CyneTra.Application.AssetService.GetInstance();
         CyneTra.Application.ProjectService projectService = CyneTra.Application.ProjectService.GetInstance();
         CyneTra.Core.Info.AssetRegInfo assetRegInfo = pAssetService?.AssetRegInfo;
         if (pAssetService == null || projectService == null || assetRegInfo == null) return;
         string docFile = args.ProjectPath;
         if (!string.IsNullOrEmpty(docFile))
         {
            if (!projectSaveAsState.CanPersist(docFile))
            {
               projectSaveAsState.Fail();
               CyneTra.Application.ServiceModule.ShowMsg(SaveAsRecoveryMessage, CyneTra.Core.Common.MessageCategory.Error);
               return;
            }
            string sPath = Path.GetDirectoryName(docFile);
            string sName = Path.GetFileNameWithoutExtension(docFile);
            // Captured before the key changes, so any context revision bump during rebinding or
            // saving triggers a refresh of the script and notebook trees below.
            long notebookLibraryEpoch = projectService.ContextRevision;
            projectService.SetProjectKey(sPath + "\\" + sName);
            projectService.SetProjectFilePath(docFile);
            if (assetRegInfo.AssetCategory == CyneTra.Core.Common.AssetCategory.Waster)
               projectService.SetProjectPath(sPath + "\\" + sName + ".Sewer");
            else
               projectService.SetProjectPath(sPath + "\\" + sName + ".Water");

            pAssetService.SaveActiveScenarioData(false);

            // UI state is copied into AssetRegInfo before SaveAssetRegInfo writes it, so this call
            // must stay ahead of the save.
            SaveProjectStatus();

            pAssetService.SaveInfoTables();
            pAssetService.SaveAssetRegInfo("");

            if (projectService.ContextRevision != notebookLibraryEpoch)
            {
               DocWinData.ExistingInstance?.RefreshScriptTree();
               DocWinData.ExistingInstance?.RefreshNotebookTree();
            }
            projectSaveAsState.Reset();
         }
      }

      /// <summary>
      /// Copies UI state into the loaded registration. A window that does not exist leaves its
      /// fields unchanged. ActiveATTab is true only when the ribbon's active tab id is
      /// "CyneTra_ArcGISProUI_CyneTra".
      /// </summary>
      private void SaveProjectStatus()
      {
         if (CyneTra.Application.AssetService.GetInstance() == null) return;
         CyneTra.Core.Info.AssetRegInfo info = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
         if (info == null) return;

         if (DocWinData.Instance != null)
         {
            info.ActiveTimeStep = DocWinData.Instance.GetActiveTimeStep();
            info.ActiveDataTab = DocWinData.Instance.GetActiveTab();
         }

         if (DocWinProperty.Instance != null)
         {
            info.ActivePropertyTab = DocWinProperty.Instance.GetActiveTab();

            int iAssetType = 0;
            string sID = "";

            DocWinProperty.Instance.GetActiveAsset(out iAssetType, out sID);
            info.ActivePropertyAssetType = iAssetType;
            info.ActivePropertyAssetID = sID;
         }

         info.ActiveATTab = (FrameworkApplication.ActiveTab == "CyneTra_ArcGISProUI_CyneTra");
      }

      #endregion Overrides

      #region private method

      /// <summary>
      /// Set by OnProjectOpened. It is cleared by the first map view after a project opens, and by
      /// an open that stops early.
      /// </summary>
      private bool m_bProjectOpening = false;

      #endregion private method

      /// <summary>
      /// Syncs the ribbon states "CyneTra_IsWastewater" and "CyneTra_IsWater" with the
      /// registration's category. Waster activates only the first, Water activates only the second,
      /// and any other category deactivates both. Each state is switched only when its current
      /// value differs. Without a registration nothing changes.
      /// </summary>
      public static void SetProjectState()
      {
         if(CyneTra.Application.AssetService.GetInstance()==null)return;
         CyneTra.Core.Info.AssetRegInfo assetRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
         if (assetRegInfo != null)
         {
            if (!FrameworkApplication.State.Contains("CyneTra_IsWastewater"))
            {
               if (assetRegInfo.AssetCategory == CyneTra.Core.Common.AssetCategory.Waster)
                  FrameworkApplication.State.Activate("CyneTra_IsWastewater");
            }
            else
            {
               if (assetRegInfo.AssetCategory != CyneTra.Core.Common.AssetCategory.Waster)
                  FrameworkApplication.State.Deactivate("CyneTra_IsWastewater");

            }
            if (!FrameworkApplication.State.Contains("CyneTra_IsWater"))
            {
               if (assetRegInfo.AssetCategory == CyneTra.Core.Common.AssetCategory.Water)
                  FrameworkApplication.State.Activate("CyneTra_IsWater");
            }
            else
            {
               if (assetRegInfo.AssetCategory != CyneTra.Core.Common.AssetCategory.Water)
                  FrameworkApplication.State.Deactivate("CyneTra_IsWater");
            }
         }
      }

      /// <summary>
      /// Optionally revalidates the asset product key with an empty argument first. The state is
      /// active when Asset or Asset_Pro is valid and inactive when neither is.
      /// </summary>
      public static void SetAssetLicenseState(bool bForceValidateLic = false)
      {
         if (CyneTra.Application.AppService.GetInstance() == null) return;
         CyneTra.Core.Info.AppInfo appInfo = CyneTra.Application.AppService.GetInstance().AppInfo;
         if (appInfo == null) return;
         if (bForceValidateLic)
         {
            appInfo.ValidateAssetProductKey("");
         }
         if (!FrameworkApplication.State.Contains("CyneTra_IsTwinAssetLicValid"))
         {
            if (appInfo.ProductValid(CyneTra.Core.License.ProductType.Asset) ||
               appInfo.ProductValid(CyneTra.Core.License.ProductType.Asset_Pro))
               FrameworkApplication.State.Activate("CyneTra_IsTwinAssetLicValid");
         }
         else
         {
            if (!appInfo.ProductValid(CyneTra.Core.License.ProductType.Asset) &&
               !appInfo.ProductValid(CyneTra.Core.License.ProductType.Asset_Pro))
               FrameworkApplication.State.Deactivate("CyneTra_IsTwinAssetLicValid");
         }
      }

      /// <summary>
      /// Same pattern as the asset state, for Water or Water_Pro.
      /// </summary>
      public static void SetWaterLicenseState(bool bForceValidateLic = false)
      {
         if (CyneTra.Application.AppService.GetInstance() == null) return;
         CyneTra.Core.Info.AppInfo appInfo = CyneTra.Application.AppService.GetInstance().AppInfo;
         if (appInfo == null) return;
         if (bForceValidateLic)
         {
            appInfo.ValidateWaterProductKey("");
         }
         if (!FrameworkApplication.State.Contains("CyneTra_IsTwinWaterLicValid"))
         {
            if (appInfo.ProductValid(CyneTra.Core.License.ProductType.Water) ||
               appInfo.ProductValid(CyneTra.Core.License.ProductType.Water_Pro))
               FrameworkApplication.State.Activate("CyneTra_IsTwinWaterLicValid");
         }
         else
         {
            if (!appInfo.ProductValid(CyneTra.Core.License.ProductType.Water) &&
               !appInfo.ProductValid(CyneTra.Core.License.ProductType.Water_Pro))
               FrameworkApplication.State.Deactivate("CyneTra_IsTwinWaterLicValid");
         }
      }
      /// <summary>
      /// Active only for a water project with a valid Water or Water_Pro license; losing either
      /// condition deactivates it.
      /// </summary>
      public static void SetTwinWaterEligibleState()
      {
         if (CyneTra.Application.AppService.GetInstance() == null) return;
         CyneTra.Core.Info.AppInfo appInfo = CyneTra.Application.AppService.GetInstance().AppInfo;
         if (appInfo == null) return;
         CyneTra.Core.Info.AssetRegInfo assetRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
         if (assetRegInfo == null) return;

         if (!FrameworkApplication.State.Contains("CyneTra_IsTwinWaterEligible"))
         {
            if (assetRegInfo.IsWater() &&
               (appInfo.ProductValid(CyneTra.Core.License.ProductType.Water) ||
               appInfo.ProductValid(CyneTra.Core.License.ProductType.Water_Pro)))
               FrameworkApplication.State.Activate("CyneTra_IsTwinWaterEligible");
         }
         else
         {
            if (!assetRegInfo.IsWater() || (!appInfo.ProductValid(CyneTra.Core.License.ProductType.Water) &&
               !appInfo.ProductValid(CyneTra.Core.License.ProductType.Water_Pro)))
               FrameworkApplication.State.Deactivate("CyneTra_IsTwinWaterEligible");
         }
      }
      /// <summary>
      /// Same pattern as the asset state, for Sewer or Sewer_2D.
      /// </summary>
      public static void SetSewerLicenseState(bool bForceValidateLic = false)
      {
         if (CyneTra.Application.AppService.GetInstance() == null) return;
         CyneTra.Core.Info.AppInfo appInfo = CyneTra.Application.AppService.GetInstance().AppInfo;
         if (appInfo == null) return;
         if(bForceValidateLic)
         {
            appInfo.ValidateSewerProductKey("");
         }
         if (!FrameworkApplication.State.Contains("CyneTra_IsTwinSewerLicValid"))
         {
            if (appInfo.ProductValid(CyneTra.Core.License.ProductType.Sewer) ||
               appInfo.ProductValid(CyneTra.Core.License.ProductType.Sewer_2D))
               FrameworkApplication.State.Activate("CyneTra_IsTwinSewerLicValid");
         }
         else
         {
            if (!appInfo.ProductValid(CyneTra.Core.License.ProductType.Sewer) &&
               !appInfo.ProductValid(CyneTra.Core.License.ProductType.Sewer_2D))
               FrameworkApplication.State.Deactivate("CyneTra_IsTwinSewerLicValid");
         }
      }
      /// <summary>
      /// Active only for a non-water project with a valid Sewer or Sewer_2D license; a water
      /// project or losing both licenses deactivates it.
      /// </summary>
      public static void SetTwinSewerEligibleState()
      {
         if (CyneTra.Application.AppService.GetInstance() == null) return;
         CyneTra.Core.Info.AppInfo appInfo = CyneTra.Application.AppService.GetInstance().AppInfo;
         if (appInfo == null) return;
         CyneTra.Core.Info.AssetRegInfo assetRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
         if (assetRegInfo == null) return;
         if (!FrameworkApplication.State.Contains("CyneTra_IsTwinSewerEligible"))
         {
            if (!assetRegInfo.IsWater() &&
               (appInfo.ProductValid(CyneTra.Core.License.ProductType.Sewer) ||
               appInfo.ProductValid(CyneTra.Core.License.ProductType.Sewer_2D)))
               FrameworkApplication.State.Activate("CyneTra_IsTwinSewerEligible");
         }
         else
         {
            if (assetRegInfo.IsWater() || (!appInfo.ProductValid(CyneTra.Core.License.ProductType.Sewer) &&
               !appInfo.ProductValid(CyneTra.Core.License.ProductType.Sewer_2D)))
               FrameworkApplication.State.Deactivate("CyneTra_IsTwinSewerEligible");
         }
      }
      /// <summary>
      /// Activation and deactivation use different license sets. Water projects activate on Asset,
      /// Water or Water_Pro and deactivate only when Water, Water_Pro, Asset and Asset_Pro are all
      /// invalid, so an active state survives with Asset_Pro alone. Other projects activate on
      /// Asset_Pro, Sewer or Sewer_2D and deactivate only when all three are invalid.
      /// </summary>
      public static void SetDigitalTWinEligibleState()
      {
         if (CyneTra.Application.AppService.GetInstance() == null) return;
         CyneTra.Core.Info.AppInfo appInfo = CyneTra.Application.AppService.GetInstance().AppInfo;
         if (appInfo == null) return;
         CyneTra.Core.Info.AssetRegInfo assetRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
         if (assetRegInfo == null) return;

         if (!FrameworkApplication.State.Contains("CyneTra_IsDigitalTwinEligible"))
         {
            if(assetRegInfo.IsWater())
            {
               if (appInfo.ProductValid(CyneTra.Core.License.ProductType.Asset))
               {
                  FrameworkApplication.State.Activate("CyneTra_IsDigitalTwinEligible");
               }
               else if (appInfo.ProductValid(CyneTra.Core.License.ProductType.Water) ||
                  appInfo.ProductValid(CyneTra.Core.License.ProductType.Water_Pro))
               {
                  FrameworkApplication.State.Activate("CyneTra_IsDigitalTwinEligible");
               }
            }
            else
            {
               if (appInfo.ProductValid(CyneTra.Core.License.ProductType.Asset_Pro))
               {
                  FrameworkApplication.State.Activate("CyneTra_IsDigitalTwinEligible");
               }
               else if (appInfo.ProductValid(CyneTra.Core.License.ProductType.Sewer) ||
                  appInfo.ProductValid(CyneTra.Core.License.ProductType.Sewer_2D))
               {
                  FrameworkApplication.State.Activate("CyneTra_IsDigitalTwinEligible");
               }
            }
         }
         else
         {
            if(assetRegInfo.IsWater())
            {
               if (!appInfo.ProductValid(CyneTra.Core.License.ProductType.Water) &&
                  !appInfo.ProductValid(CyneTra.Core.License.ProductType.Water_Pro) &&
                  !appInfo.ProductValid(CyneTra.Core.License.ProductType.Asset) &&
                  !appInfo.ProductValid(CyneTra.Core.License.ProductType.Asset_Pro))
               {
                  FrameworkApplication.State.Deactivate("CyneTra_IsDigitalTwinEligible");
               }
            }
            else
            {
               if (!appInfo.ProductValid(CyneTra.Core.License.ProductType.Sewer) &&
                  !appInfo.ProductValid(CyneTra.Core.License.ProductType.Sewer_2D) &&
                  !appInfo.ProductValid(CyneTra.Core.License.ProductType.Asset_Pro))
               {
                  FrameworkApplication.State.Deactivate("CyneTra_IsDigitalTwinEligible");
               }
            }
         }
      }

      /// <summary>
      /// Active when bActivate is true and the project is not water. Passing false, or a water
      /// project, deactivates it.
      /// </summary>
      public static void SetTwinFaultViewEligibleState(bool bActivate=true)
      {
         if (CyneTra.Application.AppService.GetInstance() == null) return;
         CyneTra.Core.Info.AppInfo appInfo = CyneTra.Application.AppService.GetInstance().AppInfo;
         if (appInfo == null) return;
         CyneTra.Core.Info.AssetRegInfo assetRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
         if (assetRegInfo == null) return;

         if (!FrameworkApplication.State.Contains("CyneTra_IsTwinFaultViewEligible"))
         {
            if (bActivate && !assetRegInfo.IsWater())
               FrameworkApplication.State.Activate("CyneTra_IsTwinFaultViewEligible");
         }
         else
         {
            if (!bActivate || assetRegInfo.IsWater())
               FrameworkApplication.State.Deactivate("CyneTra_IsTwinFaultViewEligible");
         }
      }

      /// <summary>
      /// Recomputes all seven license and eligibility states without revalidating product keys.
      /// </summary>
      public static void RefreshLicenseInterfaceStatus()
      {
         SetAssetLicenseState(false);
         SetWaterLicenseState(false);
         SetTwinWaterEligibleState();
         SetSewerLicenseState(false);
         SetTwinSewerEligibleState();
         SetDigitalTWinEligibleState();
         SetTwinFaultViewEligibleState();
      }

      /// <summary>
      /// Loads stored floating-license info into LicenseService. Only with a non-empty token is
      /// LoginUser replaced by the result of ValidateToken. When AutoCheckin is on, endpoint
      /// authorization must succeed first; otherwise an info message is shown and LoginUser is left
      /// unchanged. Exceptions are swallowed.
      /// </summary>
      public static void ConnectToLicenseManager()
      {
         try
         {
            if (CyneTra.Application.AppService.GetInstance() == null) return;
            CyneTra.Core.Info.AppInfo appInfo = CyneTra.Application.AppService.GetInstance().AppInfo;
            if (appInfo == null) return;

            if (CyneTra.Core.License.LicenseService.GetInstance() == null) return;
            CyneTra.Core.License.LicenseService.GetInstance().LicenseInfo = CyneTra.Core.License.FloatingLicenseInfo.ReadData();
            if (CyneTra.Core.License.LicenseService.GetInstance().LicenseInfo != null
               && !string.IsNullOrEmpty(CyneTra.Core.License.LicenseService.GetInstance().LicenseInfo.Token))
            {
               if (CyneTra.Core.License.LicenseService.GetInstance().LicenseInfo.AutoCheckin)
               {
                  if (!CyneTra.Core.License.LicenseService.GetInstance().AuthorizeEndPoints())
                  {
                     CyneTra.Application.ServiceModule.ShowMsg("Not able to authorize the current user to connect to license server.", CyneTra.Core.Common.MessageCategory.Info);
                     return;
                  }
               }
               appInfo.LoginUser = CyneTra.Core.License.LicenseService.GetInstance().ValidateToken(
                  CyneTra.Core.License.LicenseService.GetInstance().LicenseInfo.Token);
            }
         }
         catch { }
      }

      public static void LogoutLicenseManager()
      {
         if (CyneTra.Application.AppService.GetInstance() == null) return;
         CyneTra.Core.Info.AppInfo appInfo = CyneTra.Application.AppService.GetInstance().AppInfo;
         if (appInfo == null) return;

         // Only Yes continues; No and Cancel both leave the login untouched.
         MessageBoxResult dlgResult = MessageBox.Show("Are you sure you want to logout your License Manager account.", "AquaTwin", MessageBoxButton.YesNoCancel);
         if (dlgResult != MessageBoxResult.Yes) return;

         CyneTra.Core.License.LicenseService.GetInstance().Logout();

         // Without license info after Logout, the method returns before clearing LoginUser or
         // refreshing states; otherwise the token is blanked and saved.
         if (CyneTra.Core.License.LicenseService.GetInstance().LicenseInfo == null) return;
         CyneTra.Core.License.LicenseService.GetInstance().LicenseInfo.Token = "";
         CyneTra.Core.License.LicenseService.GetInstance().LicenseInfo.SaveData();

         appInfo.LoginUser = null;

         RefreshLicenseInterfaceStatus();
      }

      /// <summary>
      /// Re-reads stored license info. The user starts as LoginUser but is replaced by token
      /// validation whenever a token exists. Without a user, the login form must initialize and
      /// close with m_bOK, and then the token is validated again. After the main form closes,
      /// LoginUser is rebuilt from the current token, or set to null without one, and all states
      /// are refreshed.
      /// </summary>
      public static void OpenLicenseManager()
      {
         if (CyneTra.Application.AppService.GetInstance() == null) return;
         CyneTra.Core.Info.AppInfo appInfo = CyneTra.Application.AppService.GetInstance().AppInfo;
         if (appInfo == null) return;

         if (CyneTra.Core.License.LicenseService.GetInstance() == null) return;
         CyneTra.Core.License.LicenseService.GetInstance().LicenseInfo = CyneTra.Core.License.FloatingLicenseInfo.ReadData();
         CyneTra.Core.License.User user = appInfo.LoginUser;
         if (CyneTra.Core.License.LicenseService.GetInstance().LicenseInfo != null
            && !string.IsNullOrEmpty(CyneTra.Core.License.LicenseService.GetInstance().LicenseInfo.Token))
         {
            user = CyneTra.Core.License.LicenseService.GetInstance().ValidateToken(
               CyneTra.Core.License.LicenseService.GetInstance().LicenseInfo.Token);
         }

         if (user == null)
         {
            LicenseMaster.frmLogin frmLogin = new LicenseMaster.frmLogin();
            if (!frmLogin.Init()) return;
            frmLogin.ShowDialog();
            if (!frmLogin.m_bOK) return;

            user = CyneTra.Core.License.LicenseService.GetInstance().ValidateToken(CyneTra.Core.License.LicenseService.GetInstance().LicenseInfo.Token);
         }
         if (user == null)
         {
            CyneTra.Application.ServiceModule.ShowMsg("Could not verify the user login.", CyneTra.Core.Common.MessageCategory.Info);
            return;
         }
         LicenseMaster.frmMain frmMain = new LicenseMaster.frmMain();
         if (!frmMain.Init(user)) return;
         frmMain.ShowDialog();

         if (CyneTra.Core.License.LicenseService.GetInstance().LicenseInfo != null &&
            !string.IsNullOrEmpty(CyneTra.Core.License.LicenseService.GetInstance().LicenseInfo.Token))
         {
            appInfo.LoginUser = CyneTra.Core.License.LicenseService.GetInstance().ValidateToken(
               CyneTra.Core.License.LicenseService.GetInstance().LicenseInfo.Token);
         }
         else
         {
            appInfo.LoginUser = null;
         }

         RefreshLicenseInterfaceStatus();
      }
   }
}
