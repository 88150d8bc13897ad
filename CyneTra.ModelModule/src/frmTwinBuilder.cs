/*
 * Builds a model either from an EPANET or EPA SWMM .inp file or from the project's pipe layers,
 * through a wizard that a person clicks through or that an external driver operates with
 * string-keyed values, commands and a state snapshot. For INP imports, the file is first captured
 * on a background task, then prepared into an execution plan and validated. The plan is then
 * begun, and a progress form's BackgroundWorker completes it. Fields shared by the UI thread, the
 * capture task and the worker are guarded by m_semanticStateGate. The plan and the capture must be
 * released before an owner change, a refresh or closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using System.IO;
using DevExpress.XtraEditors;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core;
using CyneTra.AssetModule;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using ArcGIS.Desktop.Framework;
using System.Threading.Tasks;
using System.Security.Cryptography;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// m_projectProfile and m_bIsWater choose between the water and SWMM variants. The members
    /// after InitializeComponent serve the external driver, while the wizard handlers serve
    /// mouse-driven use; both INP routes meet in StartInpImportFromResolvedIntentAsync.
    /// </summary>
    public class frmTwinBuilder : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Result of trying to start an INP import. Started carries the progress form with an empty
        /// message. Failed carries a null form plus the text and the channel for showing it. Only
        /// these two factories construct it.
        /// </summary>
        private sealed class TwinBuilderInpStartResult
        {
            private TwinBuilderInpStartResult(AssetModule.frmCreateProgressStatus progressForm, string failureMessage, TwinBuilderInpFailurePresentation failurePresentation)
            {
                ProgressForm = progressForm;
                FailureMessage = failureMessage;
                FailurePresentation = failurePresentation;
            }

            public AssetModule.frmCreateProgressStatus ProgressForm { get; }

            public string FailureMessage { get; }

            public TwinBuilderInpFailurePresentation FailurePresentation { get; }

            public static TwinBuilderInpStartResult Started(AssetModule.frmCreateProgressStatus progressForm)
            {
                // The presentation value of a started result is never read, because
                // PresentNativeInpStartFailure returns as soon as ProgressForm is set.
                return new TwinBuilderInpStartResult(progressForm, string.Empty, TwinBuilderInpFailurePresentation.ServiceMessage);
            }

            public static TwinBuilderInpStartResult Failed(string message, TwinBuilderInpFailurePresentation presentation)
            {
                return new TwinBuilderInpStartResult(null, message, presentation);
            }
        }

        /// <summary>
        /// Selects how PresentNativeInpStartFailure shows a start failure: through
        /// ServiceModule.ShowMsg, or through a WinForms message box titled "Twin Builder".
        /// </summary>
        private enum TwinBuilderInpFailurePresentation
        {
            ServiceMessage,
            SpatialReferenceMessageBox
        }

        /// <summary>
        /// Copied from m_projectProfile in Init. It selects the EPANET or EPA SWMM labels, the
        /// summary layout and which network import runs from the attribute page.
        /// </summary>
        Boolean m_bIsWater = true;
        /// <summary>
        /// Resolved for the geodatabase category at construction, so the form has a profile even
        /// when Init returns early. Init replaces it with the profile of the registered asset
        /// category.
        /// </summary>
        TwinBuilderProjectProfile m_projectProfile = TwinBuilderProjectProfile.Resolve(Core.Common.AssetCategory.Geodatabase);
        /// <summary>
        /// Command that begins, records and completes the prepared import.
        /// TryEnsureSemanticExecutionPlan builds its own separate instance only to call Prepare.
        /// </summary>
        readonly TwinBuilderInpImportCommand m_inpImportCommand = new TwinBuilderInpImportCommand();
        /// <summary>
        /// Re-entrancy guard for the Next button. While an awaited native start is still running, a
        /// second click is marked handled and ignored.
        /// </summary>
        bool m_nativeInpPreparationActive = false;
        /// <summary>
        /// Reported to the driver as CancellationRequested. RequestSemanticImportCancellation sets
        /// it, and every begin, completion or reset clears it.
        /// </summary>
        bool m_semanticCancellationRequested = false;
        /// <summary>
        /// Owner id written into each preparation request. It starts as a random "manual:" id,
        /// BindSemanticInteractionOwner replaces it, and ReleaseSemanticInteractionOwner issues a
        /// new random one.
        /// </summary>
        string m_semanticInteractionOwner = "manual:" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// The plan and its prepared import are always stored together and cleared together under
        /// the gate. GetPreparedImport and TryValidateSemanticExecutionPlan pair them by reference
        /// identity, not by value.
        /// </summary>
        TwinBuilderInpExecutionPlan m_semanticExecutionPlan = null;
        TwinBuilderInpPreparedImport m_semanticPreparedImport = null;
        /// <summary>
        /// Background capture of the INP file, with the normalized path it was started for. At most
        /// one capture is held; asking for another path throws until this one is released or the
        /// plan takes it over.
        /// </summary>
        Task<TwinBuilderInpSourceLease> m_semanticSourceCaptureTask = null;
        string m_semanticSourceCapturePath = string.Empty;
        readonly object m_semanticStateGate = new object();
        /// <summary>
        /// Policy for an existing Model.gdb, held as "unset", "overwrite" or "append". While it is
        /// "unset" and Model.gdb exists, no plan is prepared and import is refused.
        /// </summary>
        string m_semanticExistingTwinPolicy = "unset";
        /// <summary>
        /// Import outcome string. "running" is what IsSemanticImportInProgress tests, and it blocks
        /// value changes, refresh, owner changes and closing.
        /// </summary>
        string m_semanticImportOutcome = "notStarted";
        string m_semanticImportMessage = string.Empty;
        /// <summary>
        /// Lifecycle string reported to the driver. The code moves it through preparing, prepared,
        /// waitingForApproval and running to a terminal value, or to cleanupPending.
        /// </summary>
        string m_semanticLifecycleState = "preparing";
        /// <summary>
        /// Progress info and progress form of the current run. ReadSemanticState reads progress
        /// text from them, and cancellation is sent through the form's worker.
        /// </summary>
        ProgressStatusInfo m_semanticProgressInfo = null;
        AssetModule.frmCreateProgressStatus m_semanticProgressForm = null;
        /// <summary>
        /// Completion source awaited by WaitForSemanticImportCompletionAsync. It is created with
        /// RunContinuationsAsynchronously, so TrySetResult does not run the waiting driver code
        /// inline on the thread that completes the import.
        /// </summary>
        TaskCompletionSource<ProgressOperationCompletion> m_semanticImportCompletion = null;
        /// <summary>
        /// Summary of the last plan. ReadSemanticState falls back on it after the live plan has
        /// been released, so a finished run can still report its approved paths and hashes.
        /// </summary>
        TwinBuilderSemanticPlanSummary m_semanticPlanSummary = null;
        /// <summary>
        /// Runtime validation messages, at most one per code, because AddSemanticValidationMessage
        /// replaces any entry with the same code.
        /// </summary>
        readonly List<TwinBuilderSemanticValidationMessage> m_semanticValidationMessages = new List<TwinBuilderSemanticValidationMessage>();

        public frmTwinBuilder()
        {
            InitializeComponent();
            // Closing is intercepted so that a running import, or a plan that cannot yet be
            // dropped, can refuse the close.
            this.FormClosing += HandleSemanticFormClosing;
        }

        /// <summary>
        /// True while Init fills the controls. It stops cmbSystemValve_SelectedIndexChanged from
        /// loading fields during population; Init then clears it and calls the handler once itself.
        /// </summary>
        bool m_bInit = true;
        Map m_pMap = null;
        /// <summary>
        /// Set by the coordinate-system dialog or by an explicit WKID. GetSpatialRef returns it
        /// only when optImport is checked, so it may be null in that mode if nothing was chosen.
        /// </summary>
        SpatialReference m_pSpatialRef = null;
        /// <summary>
        /// Reported as the spatial reference source in wkid mode. It records whether m_pSpatialRef
        /// came from the dialog ("coordinateSystemDialog") or from SetSemanticValue
        /// ("explicitWkid").
        /// </summary>
        string m_semanticSpatialReferenceSource = "coordinateSystemDialog";

        /// <summary>
        /// Prepares the controls from the registered asset info. Without asset info it returns
        /// false and leaves the form unchanged. The defaults are: active-map reference, all four
        /// options checked, default demand "20" for water or "1" otherwise, and search distance
        /// "5".
        /// </summary>
        public bool Init()
        {
            m_bInit = true;

            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return false;

            m_projectProfile = TwinBuilderProjectProfile.Resolve(pAssetRegInfo.AssetCategory);
            m_bIsWater = m_projectProfile.IsWater;
            
            if (m_bIsWater) optEPA.Text = "EPANET";
            else optEPA.Text = "EPA SWMM";

            optActiveMap.Checked = true;
            chkSystemValve.Checked = true;
            chkAssignElevation.Checked = true;
            chkProportionalDemand.Checked = true;
            chkInsertJunction.Checked = true;

            txtDefaultDemand.Text = pAssetRegInfo.IsWater() ? "20" : "1";
            PopulateSystemValveLayerCombo();
            PopulateElevationDataCombo();
            // m_bInit is cleared before the two explicit handler calls. The valve handler then
            // loads ID fields for the layer preselected during population, and the EPA handler
            // syncs page visibility with the checked source.
            m_bInit = false;
            cmbSystemValve_SelectedIndexChanged(null, null);
            optEPA_CheckedChanged(null, null);

            // Valve import, the ID field and proportional demand apply only to water projects. The
            // search distance and its unit label apply only to the other domain.
            chkSystemValve.Visible = pAssetRegInfo.IsWater();
            cmbSystemValve.Visible = pAssetRegInfo.IsWater();
            lblIDFld.Visible = pAssetRegInfo.IsWater();
            cmbSysteValveIDFld.Visible = pAssetRegInfo.IsWater();
            chkProportionalDemand.Visible = pAssetRegInfo.IsWater();
            lblDefaultDemand.Text = pAssetRegInfo.IsWater() ? "Default demand:" : "Default DWF:";

            txtSearchDistance.Text = "5";
            lblSearchDistance.Visible = (pAssetRegInfo.IsWater() == false);
            txtSearchDistance.Visible = (pAssetRegInfo.IsWater() == false);
            lblMapUnit.Visible = (pAssetRegInfo.IsWater() == false);

            return true;
        }

        /// <summary>
        /// Only the INP source needs the path box and browse button. The update-existing option
        /// only makes sense for the asset-network source.
        /// </summary>
        void SetControlStatus()
        {
            txtEPA.Enabled = optEPA.Checked;
            btnEPANET.Enabled = optEPA.Checked;
            chkUpdateExisiting.Visible = optAssetData.Checked;
        }

        /// <summary>
        /// Lists every feature layer of the active map and preselects a valve layer by name,
        /// ignoring case. A name matches if it equals SYSTEM VALVES or SYSTEMVALVES, or contains
        /// either form at a position after the first character. For example, "Water System Valves"
        /// matches, but "System Valves 2" does not, since IndexOf returns 0 there. When several
        /// layers match, the last one wins.
        /// </summary>
        private void PopulateSystemValveLayerCombo()
        {
            // Without an active map view, the combo keeps whatever items it already had.
            if (MapView.Active == null) return;
            IEnumerable<FeatureLayer> featureLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();
            cmbSystemValve.Items.Clear();
            foreach (FeatureLayer pMapLayer in featureLayers)
            {
                cmbSystemValve.Items.Add(pMapLayer.Name);
                if (pMapLayer.Name.ToUpper() == ("SYSTEM VALVES") || pMapLayer.Name.ToUpper() == ("SYSTEMVALVES") || pMapLayer.Name.ToUpper().IndexOf("SYSTEM VALVE") > 0
                    || pMapLayer.Name.ToUpper().IndexOf("SYSTEMVALVE") > 0)
                {
                    cmbSystemValve.SelectedIndex = cmbSystemValve.Items.Count - 1;
                }
            }
        }

        /// <summary>
        /// Lists every raster layer of the active map as a possible elevation source and selects
        /// the first one, if any.
        /// </summary>
        private void PopulateElevationDataCombo()
        {
            if (MapView.Active == null) return;
            IEnumerable<RasterLayer> rasterLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<RasterLayer>();
            cmbElevationData.Items.Clear();
            foreach (RasterLayer pMapLayer in rasterLayers)
            {
                cmbElevationData.Items.Add(pMapLayer.Name);
            }
            if (cmbElevationData.Items.Count > 0) cmbElevationData.SelectedIndex = 0;
        }

        /// <summary>
        /// Creates the progress form whose BackgroundWorker runs DoWorkImportInpfile, starts the
        /// work, and shows the form. It returns null when the form cannot initialise, which is
        /// before any tracking begins. If StartWork throws, tracking is completed as failed so any
        /// waiter is released, and the exception still propagates.
        /// </summary>
        AssetModule.frmCreateProgressStatus ImportInpFile()
        {
            ProgressStatusInfo pProgressInfo = new ProgressStatusInfo("INP File Importing Status");

            AssetModule.frmCreateProgressStatus pProgressForm = new AssetModule.frmCreateProgressStatus();
            pProgressForm.BackgroundWorker.DoWork += new DoWorkEventHandler(DoWorkImportInpfile);
            if (!pProgressForm.Init(pProgressInfo, false)) return null;
            // Tracking must begin before StartWork, so that the worker's completion call finds
            // outcome "running" and a completion source to resolve.
            BeginSemanticImportTracking(pProgressInfo, pProgressForm);
            try
            {
                pProgressForm.StartWork(pProgressInfo);
            }
            catch (Exception exception)
            {
                CompleteSemanticImportTracking(ProgressOperationCompletion.Failed(
                    "The INP import progress operation could not be started. " + exception.Message, exception));
                throw;
            }
            pProgressForm.Show();
            return pProgressForm;
        }

        /// <summary>
        /// Runs on the worker thread. It reads the approved plan and its exact prepared import,
        /// attaches this worker to the shared status object, and then blocks on CompleteAsync. The
        /// result status string selects the finish text and a completed, cancelled or failed
        /// tracking outcome. Any status other than "completed" or "cancelled" counts as failed.
        /// </summary>
        private void DoWorkImportInpfile(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker pWorker = sender as BackgroundWorker;
            // If the plan was released between starting the worker and this point, the worker
            // fails at once instead of importing without approval.
            TwinBuilderInpExecutionPlan executionPlan = ReadSemanticExecutionPlan()
                ?? throw new InvalidOperationException("The approved Twin Builder execution plan is unavailable.");
            TwinBuilderInpPreparedImport preparedImport = GetPreparedImport(executionPlan);
            if (pWorker != null)
            {
                // The worker and its event args go onto the singleton's StatusInfo, which is the
                // same object passed to CompleteAsync below.
                AssetModule.frmCreateProgressStatus.GetInstance().StatusInfo.Worker = pWorker;
                AssetModule.frmCreateProgressStatus.GetInstance().StatusInfo.WorkEventArgs = e;
                string s = executionPlan.IsWater ? "Importing EPANET model..." : "Importing EPA SWMM model...";
                AssetModule.frmCreateProgressStatus.GetInstance().StatusInfo.Message = s;
            }

            // FillSummary is handed over as a callback so the import can write the model counts
            // into the completion page.
            TwinBuilderInpImportExecutionResult result = m_inpImportCommand.CompleteAsync(
                preparedImport,
                AssetModule.frmCreateProgressStatus.GetInstance().StatusInfo,
                FillSummary).GetAwaiter().GetResult();
            // The completion page controls and the completion tracking are updated through the WPF
            // application dispatcher rather than from the worker thread.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                if (string.Equals(result.Status, "completed", StringComparison.Ordinal))
                {
                    completionWizardPage1.FinishText = "You have successfully created the digital twin.";
                    CompleteSemanticImportTracking(ProgressOperationCompletion.Completed(result.Message));
                }
                else if (string.Equals(result.Status, "cancelled", StringComparison.Ordinal))
                {
                    // Setting e.Cancel makes the BackgroundWorker report the run as cancelled to
                    // its completion handler.
                    e.Cancel = true;
                    completionWizardPage1.FinishText = "The digital twin creation was imcomplete.";
                    CompleteSemanticImportTracking(ProgressOperationCompletion.Cancelled(result.Message));
                }
                else
                {
                    completionWizardPage1.FinishText = "The digital twin creation was imcomplete.";
                    CompleteSemanticImportTracking(ProgressOperationCompletion.Failed(result.Message, null));
                }
            });
        }

        /// <summary>
        /// On the spatial reference page with the INP source, it suppresses the default step and
        /// starts the import itself. It jumps to the completion page only if a progress form came
        /// back. On the attribute page with the asset source, it runs the water or SWMM network
        /// build and logs it. On the completion page, Back is disabled.
        /// </summary>
        async private void wizardControl1_NextClickAsync(object sender, DevExpress.XtraWizard.WizardCommandButtonClickEventArgs e)
        {
            if (e.Page.Name == "wizardPageSpatialReference")
            {
                if (optEPA.Checked == true)
                {
                    e.Handled = true;
                    // The guard is reset in finally, so a failed or cancelled start still allows
                    // another try.
                    if (m_nativeInpPreparationActive) return;
                    m_nativeInpPreparationActive = true;
                    try
                    {
                        AssetModule.frmCreateProgressStatus progressForm = await StartNativeInpImportFromWizardAsync();
                        if (progressForm != null)
                        {
                            wizardControl1.SelectedPage = completionWizardPage1;
                        }
                    }
                    finally
                    {
                        m_nativeInpPreparationActive = false;
                    }
                }
            }
            else if (e.Page.Name == "wizardPageAssignAttribute")
            {
                if (optAssetData.Checked == true)
                {
                    if (m_bIsWater)
                    {
                        ImportWaterNetwork();
                    }
                    else
                    {
                        ImportSWMMNetwork();
                    }
                    Application.Logger.AddLog(LogArea.Model, LogAction.Create, "GIS Network", "", "Import GIS network.");
                }
            }
            else if (e.Page.Name == "completionWizardPage1")
            {
                e.Page.AllowBack = false;
            }
        }

        /// <summary>
        /// Mouse-driven start. It clears any earlier plan and capture, asks about an existing
        /// Model.gdb, records the answer, waits for the source capture, and lets ReadSemanticState
        /// prepare and validate the plan before starting. Cancelling the prompt returns null
        /// without a message. Any other non-fatal failure becomes a failed result shown to the
        /// user.
        /// </summary>
        async private Task<AssetModule.frmCreateProgressStatus> StartNativeInpImportFromWizardAsync()
        {
            string resetFailure;
            if (!TryResetNativeInpPreparation(out resetFailure))
            {
                TwinBuilderInpStartResult resetResult = TwinBuilderInpStartResult.Failed(resetFailure, TwinBuilderInpFailurePresentation.ServiceMessage);
                PresentNativeInpStartFailure(resetResult);
                return null;
            }

            TwinBuilderInpStartResult result;
            try
            {
                bool modelGdbExists = DoesModelGdbExist();
                string existingTwinPolicy;
                if (!TryResolveNativeExistingTwinPolicy(modelGdbExists, out existingTwinPolicy))
                {
                    return null;
                }

                // The wizard's own choices prepare the plan that the import requires: the chosen
                // policy, the captured source, then a state read that prepares and validates it.
                lock (m_semanticStateGate) m_semanticExistingTwinPolicy = existingTwinPolicy;
                await EnsureSemanticSourceCaptureReadyAsync(txtEPA.Text.Trim());
                // The returned snapshot is discarded. If preparation did not yield a valid plan,
                // RequireSemanticExecutionPlan throws in the next call, and that surfaces as a
                // start failure.
                ReadSemanticState();
                result = await StartInpImportFromResolvedIntentAsync(modelGdbExists, existingTwinPolicy);
            }
            catch (Exception ex) when (!IsFatalClrException(ex))
            {
                string message = "Twin Builder INP import preparation failed. " + ex.Message;
                message = FailInpImportPreparation("inpImportPreparationFailed", message);
                result = TwinBuilderInpStartResult.Failed(message, TwinBuilderInpFailurePresentation.ServiceMessage);
            }

            // Reached on both success and failure; for a started result it shows nothing.
            PresentNativeInpStartFailure(result);
            return result.ProgressForm;
        }

        /// <summary>
        /// Refuses when the current plan forbids changes, which EnsureSemanticMutationAllowed
        /// signals by throwing. Otherwise it tries to release the plan and the pending capture
        /// without throwing. If either release reports failure, the session ends as failed and
        /// cleanupPending with a message. On success, the session returns to preparing with policy
        /// "unset", keeping the owner id.
        /// </summary>
        private bool TryResetNativeInpPreparation(out string failureMessage)
        {
            failureMessage = string.Empty;
            ClearSemanticValidationMessages();
            TwinBuilderInpExecutionPlan activeExecutionPlan = ReadSemanticExecutionPlan();
            try
            {
                // With no plan there is nothing to protect, so the null-conditional call simply
                // skips the check.
                activeExecutionPlan?.EnsureSemanticMutationAllowed();
            }
            catch (Exception exception) when (!IsFatalClrException(exception))
            {
                failureMessage = "Twin Builder cannot prepare another INP import while the current import owns its execution plan. "
                    + exception.Message;
                AddSemanticValidationMessage("inpImportAlreadyRunning", failureMessage);
                return false;
            }

            bool planCleanupOK = ReleaseSemanticExecutionPlan(false);
            bool sourceCleanupOK = ReleasePendingSourceCapture(false);
            if (!planCleanupOK || !sourceCleanupOK)
            {
                failureMessage = "Twin Builder source cleanup is pending. After the approved source can be released, refresh or close will retry cleanup.";
                AddSemanticValidationMessage("approvedSourceCleanupPending", failureMessage);
                CompleteSemanticImportPreparationFailure(failureMessage, true);
                return false;
            }

            ResetSemanticSessionForOwnerTransfer();
            return true;
        }

        /// <summary>
        /// Shows a start failure through the channel the result names. A started result, or a blank
        /// message, produces nothing.
        /// </summary>
        private static void PresentNativeInpStartFailure(TwinBuilderInpStartResult result)
        {
            if (result.ProgressForm != null || string.IsNullOrWhiteSpace(result.FailureMessage))
            {
                return;
            }

            if (result.FailurePresentation == TwinBuilderInpFailurePresentation.SpatialReferenceMessageBox)
            {
                System.Windows.Forms.MessageBox.Show(result.FailureMessage, "Twin Builder");
            }
            else
            {
                ServiceModule.ShowMsg(result.FailureMessage);
            }
        }

        private static bool IsFatalClrException(Exception exception)
        {
            return TwinBuilderSemanticStartupBoundary.IsFatalException(exception);
        }

        /// <summary>
        /// Records the code, then tries both releases without throwing. If either release fails, a
        /// cleanup-pending note is added as its own message and appended to the text. The session
        /// then ends as failed, or cleanupPending, which resolves any waiter with a failed
        /// completion. Returns the possibly extended message for display.
        /// </summary>
        private string FailInpImportPreparation(string code, string message)
        {
            AddSemanticValidationMessage(code, message);
            bool planCleanupOK = ReleaseSemanticExecutionPlan(false);
            bool sourceCleanupOK = ReleasePendingSourceCapture(false);
            bool cleanupPending = !planCleanupOK || !sourceCleanupOK;
            if (cleanupPending)
            {
                AddSemanticValidationMessage("approvedSourceCleanupPending", "Twin Builder source cleanup is pending. Use refresh or close to retry releasing the approved source.");
                message = message + " Twin Builder source cleanup is pending. Use refresh or close to retry releasing the approved source.";
            }

            CompleteSemanticImportPreparationFailure(message, cleanupPending);
            return message;
        }

        /// <summary>
        /// Used once a plan may exist. It first asks the plan to complete any target mutation still
        /// active against its Model.gdb path. If that reconciliation throws, the message gains a
        /// pending note, and the terminal exception becomes the reconciliation exception or an
        /// AggregateException of both. Then tracking completes as failed, which also reconciles and
        /// releases the plan.
        /// </summary>
        private string FailInpImportStartup(TwinBuilderInpExecutionPlan executionPlan, string code, string message, Exception startupException)
        {
            Exception terminalException = startupException;
            try
            {
                executionPlan?.CompleteTargetMutationIfActive(executionPlan.ModelGdbPath);
            }
            catch (Exception completionException) when (!IsFatalClrException(completionException))
            {
                message = message + " Target-mutation reconciliation remains pending. " + completionException.Message;
                AddSemanticValidationMessage(
                    "targetMutationReconciliationPending",
                    " Target-mutation reconciliation remains pending. ".Trim() + " " + completionException.Message);
                terminalException = startupException == null
                    ? completionException
                    : new AggregateException(startupException, completionException);
            }

            AddSemanticValidationMessage(code, message);
            CompleteSemanticImportTracking(ProgressOperationCompletion.Failed(message, terminalException));
            return message;
        }

        /// <summary>
        /// Builds or updates a water model from the pipe layer. The raster is used only when
        /// elevation is enabled and the named layer exists, and the valve layer and ID field only
        /// when the valve option is checked. Without the update option it prompts before
        /// overwriting an existing Base.inp, creates the model there, stores the map WKID in the
        /// model info and saves the scenario. With the update option, UpdateModelFromPipeLayerAsync
        /// changes the existing model.
        /// </summary>
        async private void ImportWaterNetwork()
        {
            completionWizardPage1.AllowFinish = false;
            Cursor.Current = Cursors.WaitCursor;

            String sRasterLayer = cmbElevationData.Text;
            Raster pRaster = null;
            if (chkAssignElevation.Checked && !String.IsNullOrEmpty(sRasterLayer))
            {
                RasterLayer pRasterLayer = MapView.Active.Map.FindLayers(sRasterLayer, true).OfType<RasterLayer>().FirstOrDefault();
                if (pRasterLayer != null)
                {
                    // GetRaster runs inside QueuedTask.Run, the ArcGIS worker thread on which
                    // raster access is performed. The UI thread awaits it.
                    await QueuedTask.Run(() =>
                    {
                        pRaster = pRasterLayer.GetRaster();
                    });
                }
            }

            String sSystemValveLayer = "";
            String sSystemValveIDFld = "";
            if (chkSystemValve.Checked == true)
            {
                sSystemValveLayer = cmbSystemValve.Text;
                sSystemValveIDFld = cmbSysteValveIDFld.Text;
            }

            double rDefaultDemand = StringHandling.Str2Dbl(txtDefaultDemand.Text);
            if (!chkUpdateExisiting.Checked)
            {
                string sProjectFolder = AssetService.GetInstance().GetAssetDataPath(true);
                // The overwrite prompt appears only when Base.inp already exists in the asset data
                // folder; OK continues and Cancel leaves the method.
                Boolean bGeoDBExists = File.Exists(sProjectFolder + "\\Base.inp");
                if (bGeoDBExists)
                {
                    DialogResult msgResult = System.Windows.Forms.MessageBox.Show("An existing digital twin network has been found in this project.  Do you want to overwrite it?", "Twin Builder", MessageBoxButtons.OKCancel);
                    if (msgResult == DialogResult.Cancel || msgResult == DialogResult.No) return;
                }

                if (!await ModelModule.CreateModelFromPipeLayerAsync(sProjectFolder + "\\Base.inp", pRaster, rDefaultDemand, chkProportionalDemand.Checked, sSystemValveLayer, sSystemValveIDFld))
                {
                    ServiceModule.ShowMsg("Could not create digital twin from asset data.", MessageCategory.Normal);
                    return;
                }

                FillSummary();

                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                // The stored WKID comes from GISTools and not from GetSpatialRef. The spatial
                // reference page is hidden for the asset source, so its choice plays no part here.
                pModelInfo.WKid = await GISTools.GetSpatialReferenceWkidAsync();

                AssetService.GetInstance().SaveActiveScenarioData(false);

                ServiceModule.ShowMsg("The digital twin has been created at '" + AssetService.GetInstance().GetAssetDataPath(true) + "\\Base.inp" + "'.");
            }
            else
            {
                if (!await ModelModule.UpdateModelFromPipeLayerAsync(pRaster, rDefaultDemand, chkProportionalDemand.Checked, sSystemValveLayer, sSystemValveIDFld))
                {
                    ServiceModule.ShowMsg("Could not update digital twin from asset data.", MessageCategory.Normal);
                    return;
                }

                FillSummary();
                ServiceModule.ShowMsg("The digital twin has been updated.");
            }

            Cursor.Current = Cursors.Default;
            completionWizardPage1.AllowFinish = true;
        }
        /// <summary>
        /// Same flow as the water build, using the SWMM calls. Creation passes the search distance
        /// from the text box, and the valve fields read above are not passed on. Update instead
        /// uses fixed land-surface, flow-path, end-node and conduit-length values.
        /// </summary>
        async private void ImportSWMMNetwork()
        {
            completionWizardPage1.AllowFinish = false;
            Cursor.Current = Cursors.WaitCursor;

            String sRasterLayer = cmbElevationData.Text;
            Raster pRaster = null;
            if (chkAssignElevation.Checked && !String.IsNullOrEmpty(sRasterLayer))
            {
                RasterLayer pRasterLayer = MapView.Active.Map.FindLayers(sRasterLayer, true).OfType<RasterLayer>().FirstOrDefault();
                if (pRasterLayer != null)
                {
                    await QueuedTask.Run(() =>
                    {
                        pRaster = pRasterLayer.GetRaster();
                    });
                }
            }

            String sSystemValveLayer = "";
            String sSystemValveIDFld = "";
            if (chkSystemValve.Checked == true)
            {
                sSystemValveLayer = cmbSystemValve.Text;
                sSystemValveIDFld = cmbSysteValveIDFld.Text;
            }

            double rDefaultDemand = StringHandling.Str2Dbl(txtDefaultDemand.Text);
            if (!chkUpdateExisiting.Checked)
            {
                string sProjectFolder = AssetService.GetInstance().GetAssetDataPath(true);
                Boolean bGeoDBExists = File.Exists(sProjectFolder + "\\Base.inp");
                if (bGeoDBExists)
                {
                    DialogResult msgResult = System.Windows.Forms.MessageBox.Show("An existing digital twin network has been found in this project.  Do you want to overwrite it?", "Twin Builder", MessageBoxButtons.OKCancel);
                    if (msgResult == DialogResult.Cancel || msgResult == DialogResult.No) return;
                }

                // A distance of zero or below becomes 0.01. For example, "-3" gives 0.01, while
                // "5" stays 5.
                double rSearchDistance = StringHandling.Str2Dbl(txtSearchDistance.Text);
                if (rSearchDistance <= 0) rSearchDistance = 0.01;

                if (!await ModelModule.CreateSWMMModelFromPipeLayerAsync(sProjectFolder + "\\Base.inp", pRaster, rDefaultDemand, rSearchDistance))
                {
                    ServiceModule.ShowMsg("Could not create digital twin from asset data.", MessageCategory.Normal);
                    return;
                }

                FillSummary();

                CyneTra.Core.SWMM.SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                pModelInfo.WKid = await GISTools.GetSpatialReferenceWkidAsync();

                AssetService.GetInstance().SaveActiveScenarioData(false);

                ServiceModule.ShowMsg("The digital twin has been created at '" + AssetService.GetInstance().GetAssetDataPath(true) + "\\Base.inp" + "'.");
            }
            else
            {
                // These fixed values are used for every update, independent of what the search
                // distance box holds.
                double rLandSurfaceDistance = 5;
                double rMinFlowPathLength = 6;
                double rEndNodeSearchDistance = 5;
                double rMinConduitLength = 10;
                if (!await ModelModule.UpdateSWMMModelFromPipeLayerAsync(pRaster, rDefaultDemand, rLandSurfaceDistance, rMinFlowPathLength, rEndNodeSearchDistance, rMinConduitLength))
                {
                    ServiceModule.ShowMsg("Could not update digital twin from asset data.", MessageCategory.Normal);
                    return;
                }

                FillSummary();
                ServiceModule.ShowMsg("The digital twin has been updated.");
            }

            Cursor.Current = Cursors.Default;
            completionWizardPage1.AllowFinish = true;
        }

        /// <summary>
        /// Resolves the reference used for an INP import. Active Map gives the map's reference, or
        /// WKID 3857 when no map view is open. optImport gives m_pSpatialRef, which may be null.
        /// Anything else, including Undefined, gives WKID 3857. ReadSemanticState flags a 3857
        /// result with no selected reference as the legacy fallback.
        /// </summary>
        SpatialReference GetSpatialRef()
        {
            if (optActiveMap.Checked)
            {
                if (MapView.Active == null) return SpatialReferenceBuilder.CreateSpatialReference(3857);
                return MapView.Active.Map.SpatialReference;
            }
            else if (optImport.Checked)
            {
                return m_pSpatialRef;
            }

            return SpatialReferenceBuilder.CreateSpatialReference(3857);
        }

        /// <summary>
        /// Writes the element counts of the current SWMM or water model into the summary box, with
        /// bold labels and regular numbers. Nothing is written when that model info is null. Most
        /// optional collections print 0 when absent. Text is appended, not replaced, so each call
        /// adds another block after the existing text.
        /// </summary>
        void FillSummary()
        {
            if (m_bIsWater == false)
            {
                CyneTra.Core.SWMM.SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null) return;
                txtSummary.DeselectAll();

                // Setting SelectionFont before each AppendText styles the text appended after it.
                // The label is therefore bold and the count that follows is regular.
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText("Junctions: ");
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
                txtSummary.AppendText(pModelInfo.Junctions.Count().ToString());

                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Outfalls: ");
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pModelInfo.Outfalls != null) txtSummary.AppendText(pModelInfo.Outfalls.Count().ToString());
                else txtSummary.AppendText("0");

                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Dividers: ");
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pModelInfo.Dividers != null) txtSummary.AppendText(pModelInfo.Dividers.Count().ToString());
                else txtSummary.AppendText("0");

                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Storages: ");
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pModelInfo.Storages != null) txtSummary.AppendText(pModelInfo.Storages.Count().ToString());
                else txtSummary.AppendText("0");

                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Pumps: ");
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pModelInfo.Pumps != null) txtSummary.AppendText(pModelInfo.Pumps.Count().ToString());
                else txtSummary.AppendText("0");

                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Orifices: ");
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pModelInfo.Orifices != null) txtSummary.AppendText(pModelInfo.Orifices.Count().ToString());
                else txtSummary.AppendText("0");

                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Weirs: ");
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pModelInfo.Weirs != null) txtSummary.AppendText(pModelInfo.Weirs.Count().ToString());
                else txtSummary.AppendText("0");

                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Outlets: ");
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pModelInfo.Outlets != null) txtSummary.AppendText(pModelInfo.Outlets.Count().ToString());
                else txtSummary.AppendText("0");

                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Conduits: ");
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pModelInfo.Conduits != null) txtSummary.AppendText(pModelInfo.Conduits.Count().ToString());
                else txtSummary.AppendText("0");

                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Subcatchments: ");
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pModelInfo.Subcatchments != null) txtSummary.AppendText(pModelInfo.Subcatchments.Count().ToString());
                else txtSummary.AppendText("0");
            }
            else
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null) return;
                txtSummary.DeselectAll();

                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText("Junctions: ");
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
                txtSummary.AppendText(pModelInfo.Junctions.Count().ToString());

                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Tanks: ");
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pModelInfo.Tanks != null) txtSummary.AppendText(pModelInfo.Tanks.Count().ToString());
                else txtSummary.AppendText("0");

                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Reservoirs: ");
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pModelInfo.Reservoirs != null) txtSummary.AppendText(pModelInfo.Reservoirs.Count().ToString());
                else txtSummary.AppendText("0");

                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Pumps: ");
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pModelInfo.Pumps != null) txtSummary.AppendText(pModelInfo.Pumps.Count().ToString());
                else txtSummary.AppendText("0");

                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Valves: ");
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
                if (pModelInfo.Valves != null) txtSummary.AppendText(pModelInfo.Valves.Count().ToString());
                else txtSummary.AppendText("0");

                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Pipes: ");
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
                txtSummary.AppendText(pModelInfo.Pipes.Count().ToString());

                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Patterns: ");
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
                txtSummary.AppendText(pModelInfo.Patterns.Count().ToString());

                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Curves: ");
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
                txtSummary.AppendText(pModelInfo.Curves.Count().ToString());
            }
        }

        /// <summary>
        /// Only the dialog filter text changes with the domain; both variants accept *.inp. The
        /// path is copied into txtEPA only when the user confirms with OK.
        /// </summary>
        private void btnEPANET_Click(object sender, EventArgs e)
        {
            OpenFileDialog opd = new OpenFileDialog();
            opd.DefaultExt = ".inp";
            if (m_bIsWater) opd.Filter = "EPANET Input Files (*.inp)|*.inp";
            else opd.Filter = "EPA SWMM Input Files (*.inp)|*.inp";

            if (opd.ShowDialog() == DialogResult.OK)
            {
                txtEPA.Text = opd.FileName;
            }
        }

        /// <summary>
        /// Enables the selector button only for optImport, and redraws the details for the
        /// reference the current option implies. No map view, or the Undefined option, shows
        /// "Undefined Coordinate System", whereas GetSpatialRef would return WKID 3857 in those
        /// cases.
        /// </summary>
        void SetSpatialRefControls()
        {
            btnSelect.Enabled = optImport.Checked;
            if (optActiveMap.Checked)
            {
                if (MapView.Active == null)
                {
                    SetSpatilRefDetails(null);
                }
                else
                {
                    SetSpatilRefDetails(MapView.Active.Map.SpatialReference);
                }
            }
            else if (optImport.Checked)
            {
                SetSpatilRefDetails(m_pSpatialRef);
            }
            else
            {
                SetSpatilRefDetails(null);
            }
        }

        /// <summary>
        /// Clears the box and writes name, WKID and unit lines. Each line starts with a newline, so
        /// the text begins with an empty line.
        /// </summary>
        void SetSpatilRefDetails(SpatialReference pSpatRef)
        {
            txtSpatialRef.Text = "";
            if (pSpatRef == null)
            {
                txtSpatialRef.Text = "Undefined Coordinate System";
            }
            else
            {
                txtSpatialRef.SelectionFont = new Font(txtSpatialRef.SelectionFont, FontStyle.Bold);
                txtSpatialRef.AppendText(Environment.NewLine + "Coordinate System Name: ");
                txtSpatialRef.SelectionFont = new Font(txtSpatialRef.SelectionFont, FontStyle.Regular);
                txtSpatialRef.AppendText(pSpatRef.Name);

                txtSpatialRef.SelectionFont = new Font(txtSpatialRef.SelectionFont, FontStyle.Bold);
                txtSpatialRef.AppendText(Environment.NewLine + "Wkid: ");
                txtSpatialRef.SelectionFont = new Font(txtSpatialRef.SelectionFont, FontStyle.Regular);
                txtSpatialRef.AppendText(pSpatRef.Wkid.ToString());

                txtSpatialRef.SelectionFont = new Font(txtSpatialRef.SelectionFont, FontStyle.Bold);
                txtSpatialRef.AppendText(Environment.NewLine + "Unit: ");
                txtSpatialRef.SelectionFont = new Font(txtSpatialRef.SelectionFont, FontStyle.Regular);
                txtSpatialRef.AppendText(pSpatRef.Unit + "");
            }
        }

        /// <summary>
        /// The dialog's SpatialReference replaces m_pSpatialRef, and the source is reset to the
        /// dialog, so an earlier explicit WKID is no longer reported as the source.
        /// </summary>
        private void btnSelect_Click(object sender, EventArgs e)
        {
            CoordSysDialog csd = new CoordSysDialog();
            csd.ShowDialog();

            m_pSpatialRef = csd.SpatialReference;
            m_semanticSpatialReferenceSource = "coordinateSystemDialog";
            SetSpatialRefControls();
        }

        private void optActiveMap_CheckedChanged(object sender, EventArgs e)
        {
            SetSpatialRefControls();
        }

        private void optUndefined_CheckedChanged(object sender, EventArgs e)
        {
            SetSpatialRefControls();
        }

        /// <summary>
        /// Both source radio handlers do the same work: the spatial reference page is visible only
        /// for the INP source, and the attribute page only for the asset source.
        /// </summary>
        private void optEPA_CheckedChanged(object sender, EventArgs e)
        {
            wizardPageSpatialReference.Visible = optEPA.Checked;
            wizardPageAssignAttribute.Visible = optAssetData.Checked;
            SetControlStatus();
        }

        private void optAssetData_CheckedChanged(object sender, EventArgs e)
        {
            wizardPageSpatialReference.Visible = optEPA.Checked;
            wizardPageAssignAttribute.Visible = optAssetData.Checked;
            SetControlStatus();
        }

        /// <summary>
        /// Returns before clearing anything when no layer is selected. Otherwise it clears the ID
        /// field combo and, for a non-empty layer name, refills it through LayerWrapper with
        /// "FacilityID" passed along.
        /// </summary>
        async private Task ResetSystemValveLayerControls()
        {
            if (cmbSystemValve.SelectedIndex < 0) return;

            cmbSysteValveIDFld.Items.Clear();

            String sLayer = cmbSystemValve.Text;
            if (String.IsNullOrEmpty(sLayer)) return;

            await LayerWrapper.PopulateFieldCombo(sLayer, cmbSysteValveIDFld, "FacilityID");
        }

        /// <summary>
        /// Skipped while Init is populating the combos; Init calls it once afterwards.
        /// </summary>
        private async void cmbSystemValve_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            await ResetSystemValveLayerControls();
        }

        private void chkSystemValve_CheckedChanged(object sender, EventArgs e)
        {
            cmbSystemValve.Enabled = chkSystemValve.Checked;
            lblIDFld.Enabled = chkSystemValve.Checked;
            cmbSysteValveIDFld.Enabled = chkSystemValve.Checked;
        }

        private void chkAssignElevation_CheckedChanged(object sender, EventArgs e)
        {
            cmbElevationData.Enabled = chkAssignElevation.Checked;
        }

        private void optImport_CheckedChanged(object sender, EventArgs e)
        {
            SetSpatialRefControls();
        }

        /// <summary>
        /// Checks the target page before the wizard shows it. The spatial reference page with the
        /// INP source needs an existing file. The attribute page with the asset source needs a
        /// non-empty existing model when updating (pipes for water, conduits for SWMM) and always a
        /// pipe layer. Without a pipe selection, update is refused and a full import needs an
        /// explicit Yes. Attribute-page refusals also send the wizard back to the welcome page.
        /// </summary>
        private async void wizardControl1_SelectedPageChanging(object sender, DevExpress.XtraWizard.WizardPageChangingEventArgs e)
        {
            String sInpFile = "";
            if (e.Page.Name == "wizardPageSpatialReference")
            {
                if (optEPA.Checked)
                {
                    sInpFile = txtEPA.Text;
                    if (!File.Exists(sInpFile))
                    {
                        ServiceModule.ShowMsg("Could not find the inp file.");
                        e.Cancel = true;
                        return;
                    }
                }
            }
            else if ( e.Page.Name == "wizardPageAssignAttribute")
            {
                if (optAssetData.Checked == true)
                {
                    if (chkUpdateExisiting.Checked)
                    {
                        if (m_bIsWater)
                        {
                            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                            if (pModelInfo == null || pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
                            {
                                ServiceModule.ShowMsg("Could not update to existing digital twin.  The digital twin of this project is empty.");
                                e.Cancel = true;
                                wizardControl1.SelectedPage = welcomeWizardPage1;
                                return;
                            }
                        }
                        else
                        {
                            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                            if (pModelInfo == null || pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
                            {
                                ServiceModule.ShowMsg("Could not update to existing digital twin.  The digital twin of this project is empty.");
                                e.Cancel = true;
                                wizardControl1.SelectedPage = welcomeWizardPage1;
                                return;
                            }
                        }
                    }

                    FeatureLayer pActiveAssetLayer = AssetModule.AssetModule.GetPipeLayer();
                    if (pActiveAssetLayer == null)
                    {
                        ServiceModule.ShowMsg("Could not find the pipe layer.");
                        e.Cancel = true;
                        wizardControl1.SelectedPage = welcomeWizardPage1;
                        return;
                    }
                    if (!await LayerWrapper.HasSelection(pActiveAssetLayer))
                    {
                        if (chkUpdateExisiting.Checked)
                        {
                            ServiceModule.ShowMsg("Could not update to existing digital twin.  This option requires a selection on the pipe layer.");
                            e.Cancel = true;
                            wizardControl1.SelectedPage = welcomeWizardPage1;
                            return;
                        }
                        else
                        {
                            DialogResult pResult = System.Windows.Forms.MessageBox.Show("No pipe selection has been detected.  This action will import everything on the network including laterals, fittings, etc.  Are you you want to do so?", "Twin Builder", MessageBoxButtons.YesNoCancel);
                            // Only Yes proceeds; No and Cancel both abandon the step.
                            if (pResult != System.Windows.Forms.DialogResult.Yes)
                            {
                                e.Cancel = true;
                                wizardControl1.SelectedPage = welcomeWizardPage1;
                                return;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// KeyPreview is set in InitializeComponent, so F1 reaches the form from any control. The
        /// help topic depends on whether the project is water.
        /// </summary>
        private void frmTwinBuilder_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
            {
                AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
                if (pRegInfo == null) return;
                if (pRegInfo.IsWater()) AssetModule.AssetModule.ShowHelp(this, 19);
                else AssetModule.AssetModule.ShowHelp(this, 7);
            }
        }

        /// <summary>
        /// Designer-style disposal of the components container; the semantic plan and capture are
        /// released in HandleSemanticFormClosing instead.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraWizard.WizardControl wizardControl1;
        private DevExpress.XtraWizard.WelcomeWizardPage welcomeWizardPage1;
        private DevExpress.XtraWizard.WizardPage wizardPageSpatialReference;
        private DevExpress.XtraWizard.CompletionWizardPage completionWizardPage1;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.RichTextBox txtSummary;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnEPANET;
        private System.Windows.Forms.TextBox txtEPA;
        private System.Windows.Forms.RadioButton optAssetData;
        private System.Windows.Forms.RadioButton optEPA;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RichTextBox txtSpatialRef;
        private System.Windows.Forms.Button btnSelect;
        private System.Windows.Forms.RadioButton optImport;
        private System.Windows.Forms.RadioButton optActiveMap;
        private System.Windows.Forms.RadioButton optUndefined;
        private DevExpress.XtraWizard.WizardPage wizardPageAssignAttribute;
        private System.Windows.Forms.ComboBox cmbElevationData;
        private System.Windows.Forms.CheckBox chkAssignElevation;
        private System.Windows.Forms.CheckBox chkProportionalDemand;
        private System.Windows.Forms.TextBox txtDefaultDemand;
        private System.Windows.Forms.Label lblDefaultDemand;
        private System.Windows.Forms.CheckBox chkInsertJunction;
        private System.Windows.Forms.ComboBox cmbSysteValveIDFld;
        private System.Windows.Forms.Label lblIDFld;
        private System.Windows.Forms.ComboBox cmbSystemValve;
        private System.Windows.Forms.CheckBox chkSystemValve;
        private System.Windows.Forms.CheckBox chkUpdateExisiting;
        private System.Windows.Forms.Label lblMapUnit;
        private System.Windows.Forms.TextBox txtSearchDistance;
        private System.Windows.Forms.Label lblSearchDistance;

        /// <summary>
        /// Designer layout. Pages are ordered welcome, spatial reference, attributes, completion,
        /// and the Next, page-changing, radio, button, check and key handlers are wired here.
        /// optEPA starts checked, and chkInsertJunction starts hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.wizardControl1 = new DevExpress.XtraWizard.WizardControl();
            this.welcomeWizardPage1 = new DevExpress.XtraWizard.WelcomeWizardPage();
            this.chkUpdateExisiting = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btnEPANET = new System.Windows.Forms.Button();
            this.txtEPA = new System.Windows.Forms.TextBox();
            this.optAssetData = new System.Windows.Forms.RadioButton();
            this.optEPA = new System.Windows.Forms.RadioButton();
            this.wizardPageSpatialReference = new DevExpress.XtraWizard.WizardPage();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.txtSpatialRef = new System.Windows.Forms.RichTextBox();
            this.btnSelect = new System.Windows.Forms.Button();
            this.optImport = new System.Windows.Forms.RadioButton();
            this.optActiveMap = new System.Windows.Forms.RadioButton();
            this.optUndefined = new System.Windows.Forms.RadioButton();
            this.completionWizardPage1 = new DevExpress.XtraWizard.CompletionWizardPage();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.txtSummary = new System.Windows.Forms.RichTextBox();
            this.wizardPageAssignAttribute = new DevExpress.XtraWizard.WizardPage();
            this.lblMapUnit = new System.Windows.Forms.Label();
            this.txtSearchDistance = new System.Windows.Forms.TextBox();
            this.lblSearchDistance = new System.Windows.Forms.Label();
            this.cmbElevationData = new System.Windows.Forms.ComboBox();
            this.chkAssignElevation = new System.Windows.Forms.CheckBox();
            this.chkProportionalDemand = new System.Windows.Forms.CheckBox();
            this.txtDefaultDemand = new System.Windows.Forms.TextBox();
            this.lblDefaultDemand = new System.Windows.Forms.Label();
            this.chkInsertJunction = new System.Windows.Forms.CheckBox();
            this.cmbSysteValveIDFld = new System.Windows.Forms.ComboBox();
            this.lblIDFld = new System.Windows.Forms.Label();
            this.cmbSystemValve = new System.Windows.Forms.ComboBox();
            this.chkSystemValve = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl1)).BeginInit();
            this.wizardControl1.SuspendLayout();
            this.welcomeWizardPage1.SuspendLayout();
            this.wizardPageSpatialReference.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.completionWizardPage1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.wizardPageAssignAttribute.SuspendLayout();
            this.SuspendLayout();

            this.wizardControl1.Controls.Add(this.welcomeWizardPage1);
            this.wizardControl1.Controls.Add(this.wizardPageSpatialReference);
            this.wizardControl1.Controls.Add(this.completionWizardPage1);
            this.wizardControl1.Controls.Add(this.wizardPageAssignAttribute);
            this.wizardControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizardControl1.ImageOptions.ImageWidth = 216;
            this.wizardControl1.Margin = new System.Windows.Forms.Padding(4);
            this.wizardControl1.MinimumSize = new System.Drawing.Size(117, 123);
            this.wizardControl1.Name = "wizardControl1";
            this.wizardControl1.Pages.AddRange(new DevExpress.XtraWizard.BaseWizardPage[] {
            this.welcomeWizardPage1,
            this.wizardPageSpatialReference,
            this.wizardPageAssignAttribute,
            this.completionWizardPage1});
            this.wizardControl1.Size = new System.Drawing.Size(795, 532);
            this.wizardControl1.SelectedPageChanging += new DevExpress.XtraWizard.WizardPageChangingEventHandler(this.wizardControl1_SelectedPageChanging);
            this.wizardControl1.NextClick += new DevExpress.XtraWizard.WizardCommandButtonClickEventHandler(this.wizardControl1_NextClickAsync);

            this.welcomeWizardPage1.Controls.Add(this.chkUpdateExisiting);
            this.welcomeWizardPage1.Controls.Add(this.label2);
            this.welcomeWizardPage1.Controls.Add(this.btnEPANET);
            this.welcomeWizardPage1.Controls.Add(this.txtEPA);
            this.welcomeWizardPage1.Controls.Add(this.optAssetData);
            this.welcomeWizardPage1.Controls.Add(this.optEPA);
            this.welcomeWizardPage1.IntroductionText = "This wizard will guide you through the process of creating a digital twin.";
            this.welcomeWizardPage1.Margin = new System.Windows.Forms.Padding(4);
            this.welcomeWizardPage1.Name = "welcomeWizardPage1";
            this.welcomeWizardPage1.Size = new System.Drawing.Size(539, 368);
            this.welcomeWizardPage1.Text = "Welcome to Twin Builder";

            this.chkUpdateExisiting.AutoSize = true;
            this.chkUpdateExisiting.Location = new System.Drawing.Point(136, 165);
            this.chkUpdateExisiting.Name = "chkUpdateExisiting";
            this.chkUpdateExisiting.Size = new System.Drawing.Size(219, 20);
            this.chkUpdateExisiting.TabIndex = 10;
            this.chkUpdateExisiting.Text = "Update to the existing digital twin";
            this.chkUpdateExisiting.UseVisualStyleBackColor = true;

            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 41);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(282, 16);
            this.label2.TabIndex = 9;
            this.label2.Text = "Please specify a data source for the digital twin:";

            this.btnEPANET.Location = new System.Drawing.Point(438, 73);
            this.btnEPANET.Name = "btnEPANET";
            this.btnEPANET.Size = new System.Drawing.Size(89, 23);
            this.btnEPANET.TabIndex = 7;
            this.btnEPANET.Text = "Browse...";
            this.btnEPANET.UseVisualStyleBackColor = true;
            this.btnEPANET.Click += new System.EventHandler(this.btnEPANET_Click);

            this.txtEPA.Location = new System.Drawing.Point(136, 72);
            this.txtEPA.Name = "txtEPA";
            this.txtEPA.Size = new System.Drawing.Size(296, 23);
            this.txtEPA.TabIndex = 6;

            this.optAssetData.AutoSize = true;
            this.optAssetData.Location = new System.Drawing.Point(16, 128);
            this.optAssetData.Name = "optAssetData";
            this.optAssetData.Size = new System.Drawing.Size(310, 20);
            this.optAssetData.TabIndex = 5;
            this.optAssetData.Text = "Network (Utility Network, Local Government, etc.)";
            this.optAssetData.UseVisualStyleBackColor = true;
            this.optAssetData.CheckedChanged += new System.EventHandler(this.optAssetData_CheckedChanged);

            this.optEPA.AutoSize = true;
            this.optEPA.Checked = true;
            this.optEPA.Location = new System.Drawing.Point(16, 73);
            this.optEPA.Name = "optEPA";
            this.optEPA.Size = new System.Drawing.Size(73, 20);
            this.optEPA.TabIndex = 4;
            this.optEPA.TabStop = true;
            this.optEPA.Text = "EPANET";
            this.optEPA.UseVisualStyleBackColor = true;
            this.optEPA.CheckedChanged += new System.EventHandler(this.optEPA_CheckedChanged);

            this.wizardPageSpatialReference.Controls.Add(this.groupBox2);
            this.wizardPageSpatialReference.Controls.Add(this.btnSelect);
            this.wizardPageSpatialReference.Controls.Add(this.optImport);
            this.wizardPageSpatialReference.Controls.Add(this.optActiveMap);
            this.wizardPageSpatialReference.Controls.Add(this.optUndefined);
            this.wizardPageSpatialReference.DescriptionText = "Specify the spatial reference of the digital twin";
            this.wizardPageSpatialReference.Margin = new System.Windows.Forms.Padding(4);
            this.wizardPageSpatialReference.Name = "wizardPageSpatialReference";
            this.wizardPageSpatialReference.Size = new System.Drawing.Size(755, 354);
            this.wizardPageSpatialReference.Text = "Specify spatial reference";

            this.groupBox2.Controls.Add(this.txtSpatialRef);
            this.groupBox2.Location = new System.Drawing.Point(36, 123);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(701, 214);
            this.groupBox2.TabIndex = 12;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Spatial reference";

            this.txtSpatialRef.Location = new System.Drawing.Point(7, 22);
            this.txtSpatialRef.Name = "txtSpatialRef";
            this.txtSpatialRef.Size = new System.Drawing.Size(688, 176);
            this.txtSpatialRef.TabIndex = 5;
            this.txtSpatialRef.Text = "";

            this.btnSelect.Location = new System.Drawing.Point(294, 48);
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(39, 26);
            this.btnSelect.TabIndex = 11;
            this.btnSelect.Text = "...";
            this.btnSelect.UseVisualStyleBackColor = true;
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);

            this.optImport.AutoSize = true;
            this.optImport.Location = new System.Drawing.Point(36, 51);
            this.optImport.Name = "optImport";
            this.optImport.Size = new System.Drawing.Size(160, 20);
            this.optImport.TabIndex = 10;
            this.optImport.TabStop = true;
            this.optImport.Text = "Select from ArcGIS Pro";
            this.optImport.UseVisualStyleBackColor = true;
            this.optImport.CheckedChanged += new System.EventHandler(this.optImport_CheckedChanged);

            this.optActiveMap.AutoSize = true;
            this.optActiveMap.Location = new System.Drawing.Point(36, 19);
            this.optActiveMap.Name = "optActiveMap";
            this.optActiveMap.Size = new System.Drawing.Size(90, 20);
            this.optActiveMap.TabIndex = 9;
            this.optActiveMap.TabStop = true;
            this.optActiveMap.Text = "Active Map";
            this.optActiveMap.UseVisualStyleBackColor = true;
            this.optActiveMap.CheckedChanged += new System.EventHandler(this.optActiveMap_CheckedChanged);

            this.optUndefined.AutoSize = true;
            this.optUndefined.Location = new System.Drawing.Point(36, 86);
            this.optUndefined.Name = "optUndefined";
            this.optUndefined.Size = new System.Drawing.Size(85, 20);
            this.optUndefined.TabIndex = 7;
            this.optUndefined.TabStop = true;
            this.optUndefined.Text = "Undefined";
            this.optUndefined.UseVisualStyleBackColor = true;
            this.optUndefined.CheckedChanged += new System.EventHandler(this.optUndefined_CheckedChanged);

            this.completionWizardPage1.Controls.Add(this.groupBox3);
            this.completionWizardPage1.FinishText = "You have successfully created the digital twin.";
            this.completionWizardPage1.Margin = new System.Windows.Forms.Padding(4);
            this.completionWizardPage1.Name = "completionWizardPage1";
            this.completionWizardPage1.Size = new System.Drawing.Size(539, 368);

            this.groupBox3.Controls.Add(this.txtSummary);
            this.groupBox3.Location = new System.Drawing.Point(18, 34);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(513, 303);
            this.groupBox3.TabIndex = 1;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Model Summary";

            this.txtSummary.Location = new System.Drawing.Point(18, 34);
            this.txtSummary.Name = "txtSummary";
            this.txtSummary.Size = new System.Drawing.Size(481, 259);
            this.txtSummary.TabIndex = 1;
            this.txtSummary.Text = "";

            this.wizardPageAssignAttribute.Controls.Add(this.lblMapUnit);
            this.wizardPageAssignAttribute.Controls.Add(this.txtSearchDistance);
            this.wizardPageAssignAttribute.Controls.Add(this.lblSearchDistance);
            this.wizardPageAssignAttribute.Controls.Add(this.cmbElevationData);
            this.wizardPageAssignAttribute.Controls.Add(this.chkAssignElevation);
            this.wizardPageAssignAttribute.Controls.Add(this.chkProportionalDemand);
            this.wizardPageAssignAttribute.Controls.Add(this.txtDefaultDemand);
            this.wizardPageAssignAttribute.Controls.Add(this.lblDefaultDemand);
            this.wizardPageAssignAttribute.Controls.Add(this.chkInsertJunction);
            this.wizardPageAssignAttribute.Controls.Add(this.cmbSysteValveIDFld);
            this.wizardPageAssignAttribute.Controls.Add(this.lblIDFld);
            this.wizardPageAssignAttribute.Controls.Add(this.cmbSystemValve);
            this.wizardPageAssignAttribute.Controls.Add(this.chkSystemValve);
            this.wizardPageAssignAttribute.DescriptionText = "Specify the options to assign elevation, demand/inflow and other attributes";
            this.wizardPageAssignAttribute.Name = "wizardPageAssignAttribute";
            this.wizardPageAssignAttribute.Size = new System.Drawing.Size(755, 354);
            this.wizardPageAssignAttribute.Text = "Assign digital twin attributes";

            this.lblMapUnit.AutoSize = true;
            this.lblMapUnit.Location = new System.Drawing.Point(423, 139);
            this.lblMapUnit.Name = "lblMapUnit";
            this.lblMapUnit.Size = new System.Drawing.Size(67, 16);
            this.lblMapUnit.TabIndex = 49;
            this.lblMapUnit.Text = "(Map Unit)";

            this.txtSearchDistance.Location = new System.Drawing.Point(252, 136);
            this.txtSearchDistance.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtSearchDistance.Name = "txtSearchDistance";
            this.txtSearchDistance.Size = new System.Drawing.Size(166, 23);
            this.txtSearchDistance.TabIndex = 48;

            this.lblSearchDistance.AutoSize = true;
            this.lblSearchDistance.Location = new System.Drawing.Point(14, 139);
            this.lblSearchDistance.Name = "lblSearchDistance";
            this.lblSearchDistance.Size = new System.Drawing.Size(207, 16);
            this.lblSearchDistance.TabIndex = 47;
            this.lblSearchDistance.Text = "Junction/Manhole Search Distance:";

            this.cmbElevationData.FormattingEnabled = true;
            this.cmbElevationData.Location = new System.Drawing.Point(252, 57);
            this.cmbElevationData.Name = "cmbElevationData";
            this.cmbElevationData.Size = new System.Drawing.Size(166, 24);
            this.cmbElevationData.TabIndex = 9;

            this.chkAssignElevation.AutoSize = true;
            this.chkAssignElevation.Location = new System.Drawing.Point(17, 59);
            this.chkAssignElevation.Name = "chkAssignElevation";
            this.chkAssignElevation.Size = new System.Drawing.Size(155, 20);
            this.chkAssignElevation.TabIndex = 8;
            this.chkAssignElevation.Text = "Assign elevation data:";
            this.chkAssignElevation.UseVisualStyleBackColor = true;
            this.chkAssignElevation.CheckedChanged += new System.EventHandler(this.chkAssignElevation_CheckedChanged);

            this.chkProportionalDemand.AutoSize = true;
            this.chkProportionalDemand.Location = new System.Drawing.Point(487, 102);
            this.chkProportionalDemand.Name = "chkProportionalDemand";
            this.chkProportionalDemand.Size = new System.Drawing.Size(167, 20);
            this.chkProportionalDemand.TabIndex = 7;
            this.chkProportionalDemand.Text = "Proportional to pipe size";
            this.chkProportionalDemand.UseVisualStyleBackColor = true;

            this.txtDefaultDemand.Location = new System.Drawing.Point(252, 99);
            this.txtDefaultDemand.Name = "txtDefaultDemand";
            this.txtDefaultDemand.Size = new System.Drawing.Size(166, 23);
            this.txtDefaultDemand.TabIndex = 6;

            this.lblDefaultDemand.AutoSize = true;
            this.lblDefaultDemand.Location = new System.Drawing.Point(14, 102);
            this.lblDefaultDemand.Name = "lblDefaultDemand";
            this.lblDefaultDemand.Size = new System.Drawing.Size(102, 16);
            this.lblDefaultDemand.TabIndex = 5;
            this.lblDefaultDemand.Text = "Default demand:";

            this.chkInsertJunction.AutoSize = true;
            this.chkInsertJunction.Location = new System.Drawing.Point(17, 220);
            this.chkInsertJunction.Name = "chkInsertJunction";
            this.chkInsertJunction.Size = new System.Drawing.Size(393, 20);
            this.chkInsertJunction.TabIndex = 4;
            this.chkInsertJunction.Text = "Insert new junction when the connecting node can not be found";
            this.chkInsertJunction.UseVisualStyleBackColor = true;
            this.chkInsertJunction.Visible = false;

            this.cmbSysteValveIDFld.FormattingEnabled = true;
            this.cmbSysteValveIDFld.Location = new System.Drawing.Point(557, 15);
            this.cmbSysteValveIDFld.Name = "cmbSysteValveIDFld";
            this.cmbSysteValveIDFld.Size = new System.Drawing.Size(166, 24);
            this.cmbSysteValveIDFld.TabIndex = 3;

            this.lblIDFld.AutoSize = true;
            this.lblIDFld.Location = new System.Drawing.Point(484, 17);
            this.lblIDFld.Name = "lblIDFld";
            this.lblIDFld.Size = new System.Drawing.Size(52, 16);
            this.lblIDFld.TabIndex = 2;
            this.lblIDFld.Text = "ID field:";

            this.cmbSystemValve.FormattingEnabled = true;
            this.cmbSystemValve.Location = new System.Drawing.Point(252, 15);
            this.cmbSystemValve.Name = "cmbSystemValve";
            this.cmbSystemValve.Size = new System.Drawing.Size(166, 24);
            this.cmbSystemValve.TabIndex = 1;
            this.cmbSystemValve.SelectedIndexChanged += new System.EventHandler(this.cmbSystemValve_SelectedIndexChanged);

            this.chkSystemValve.AutoSize = true;
            this.chkSystemValve.Location = new System.Drawing.Point(17, 17);
            this.chkSystemValve.Name = "chkSystemValve";
            this.chkSystemValve.Size = new System.Drawing.Size(181, 20);
            this.chkSystemValve.TabIndex = 0;
            this.chkSystemValve.Text = "Import system valve layer:";
            this.chkSystemValve.UseVisualStyleBackColor = true;
            this.chkSystemValve.CheckedChanged += new System.EventHandler(this.chkSystemValve_CheckedChanged);

            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(795, 532);
            this.Controls.Add(this.wizardControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmTwinBuilder";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Twin Builder";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmTwinBuilder_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl1)).EndInit();
            this.wizardControl1.ResumeLayout(false);
            this.welcomeWizardPage1.ResumeLayout(false);
            this.welcomeWizardPage1.PerformLayout();
            this.wizardPageSpatialReference.ResumeLayout(false);
            this.wizardPageSpatialReference.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.completionWizardPage1.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.wizardPageAssignAttribute.ResumeLayout(false);
            this.wizardPageAssignAttribute.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Makes an external interaction the owner. A blank id throws, and the same id again,
        /// compared after trimming, changes nothing. A different id throws while an import runs;
        /// otherwise the plan and the capture must both release, or the call throws, before the
        /// session resets and the new id takes over.
        /// </summary>
        public void BindSemanticInteractionOwner(string interactionId)
        {
            string normalized = interactionId?.Trim() ?? string.Empty;
            if (normalized.Length == 0)
            {
                throw new InvalidOperationException("Twin Builder interaction ownership is required.");
            }

            if (string.Equals(m_semanticInteractionOwner, normalized, StringComparison.Ordinal))
            {
                return;
            }

            if (IsSemanticImportInProgress())
            {
                throw new InvalidOperationException("Twin Builder interaction ownership cannot change while an import is running.");
            }

            ReleaseSemanticExecutionPlan(true);
            ReleasePendingSourceCapture(true);
            ResetSemanticSessionForOwnerTransfer();
            m_semanticInteractionOwner = normalized;
        }

        /// <summary>
        /// Returns true without changes for an id that is not the owner. For the owner, both
        /// releases are tried without throwing; if the plan release fails, the capture release is
        /// not attempted and false is returned. Ownership then stays in place so the caller can
        /// retry. On success, the session resets and a new random "manual:" id becomes the owner.
        /// </summary>
        public bool ReleaseSemanticInteractionOwner(string interactionId)
        {
            string normalized = interactionId?.Trim() ?? string.Empty;
            if (!string.Equals(m_semanticInteractionOwner, normalized, StringComparison.Ordinal))
            {
                return true;
            }

            bool released = ReleaseSemanticExecutionPlan(false) && ReleasePendingSourceCapture(false);
            if (!released)
            {
                return false;
            }

            ResetSemanticSessionForOwnerTransfer();
            m_semanticInteractionOwner = "manual:" + Guid.NewGuid().ToString("N");
            return true;
        }

        /// <summary>
        /// Refuses to close while an import runs, or when the plan reports that closing would
        /// invalidate its execution, and shows the reason. Otherwise it releases the plan and the
        /// capture, both required to succeed; an InvalidOperationException from either becomes a
        /// refusal with a retry hint.
        /// </summary>
        void HandleSemanticFormClosing(object sender, FormClosingEventArgs e)
        {
            TwinBuilderInpExecutionPlan executionPlan = ReadSemanticExecutionPlan();
            string closureMessage = string.Empty;
            if (IsSemanticImportInProgress() || (executionPlan != null && !executionPlan.CanCloseWithoutInvalidatingExecution(out closureMessage)))
            {
                e.Cancel = true;
                // With no plan, the condition can only have been true because an import is
                // running, so the running message is shown; otherwise the plan's own reason is
                // shown.
                ServiceModule.ShowMsg(executionPlan == null
                    ? "Twin Builder cannot close while an INP import is running. Request cancellation and wait for completion."
                    : closureMessage);
                return;
            }

            try
            {
                ReleaseSemanticExecutionPlan(true);
                ReleasePendingSourceCapture(true);
            }
            catch (InvalidOperationException ex)
            {
                e.Cancel = true;
                ServiceModule.ShowMsg("Twin Builder could not close because approved execution cleanup is pending. " + ex.Message + " Retry closing after the resource is released.");
            }
        }

        TwinBuilderInpExecutionPlan ReadSemanticExecutionPlan()
        {
            lock (m_semanticStateGate)
            {
                return m_semanticExecutionPlan;
            }
        }

        /// <summary>
        /// Returns the stored plan after validating it, allowing planned changes while it executes,
        /// or tries to create one. Creation needs all of these: no terminal summary, INP mode, an
        /// absolute .inp path, a resolved reference, a finished capture for that path, and a set
        /// policy when Model.gdb exists. Unmet conditions return false, with error text only for
        /// capture or preparation problems. I/O, access, argument and invalid-operation exceptions
        /// are reported as errors; others propagate.
        /// </summary>
        bool TryEnsureSemanticExecutionPlan(string sourceMode, string spatialReferenceMode, SpatialReference resolvedSpatialReference, bool modelGdbExists, string policy, out TwinBuilderInpExecutionPlan plan, out string error)
        {
            plan = ReadSemanticExecutionPlan();
            if (plan != null)
            {
                return TryValidateSemanticExecutionPlan(plan, out error, plan.ExecutionActive);
            }

            error = string.Empty;
            // After a terminal outcome, the summary stays for display and no new plan is prepared
            // until a refresh or an edit clears it.
            if (HasTerminalSemanticSummary())
            {
                return false;
            }

            string inpPath = txtEPA.Text?.Trim() ?? string.Empty;
            if (!string.Equals(sourceMode, "inp", StringComparison.Ordinal)
                || !TwinBuilderSemanticContract.IsAbsoluteInpPath(inpPath)
                || resolvedSpatialReference == null)
            {
                return false;
            }

            if (!TryGetCompletedSourceCapture(inpPath, out TwinBuilderInpSourceLease sourceLease, out error))
            {
                return false;
            }

            if (modelGdbExists && string.Equals(policy, "unset", StringComparison.Ordinal))
            {
                return false;
            }

            try
            {
                TwinBuilderInpImportCommand command = new TwinBuilderInpImportCommand();
                Map targetMap = MapView.Active?.Map;
                string targetMapName = targetMap == null
                    ? string.Empty
                    : QueuedTask.Run(() => targetMap.Name).GetAwaiter().GetResult();
                TwinBuilderInpImportPreparationRequest request = new TwinBuilderInpImportPreparationRequest
                {
                    SourcePath = inpPath,
                    SourceDisplayPath = inpPath,
                    OwnerId = m_semanticInteractionOwner,
                    ProjectProfile = m_projectProfile,
                    SpatialReferenceMode = spatialReferenceMode,
                    SpatialReferenceSource = GetResolvedSpatialReferenceSource(spatialReferenceMode),
                    SpatialReference = resolvedSpatialReference,
                    ExistingTwinPolicy = policy,
                    TargetMap = targetMap,
                    TargetMapName = targetMapName,
                    TargetMapIdentity = targetMap == null ? string.Empty : "runtime:" + System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(targetMap)
                };
                request.AllowCreateTargetMap = true;

                TwinBuilderInpPreparedImport preparedImport = command.Prepare(request, sourceLease);
                TwinBuilderInpExecutionPlan preparedPlan = preparedImport.Plan;
                // If another plan was stored while this one was being prepared, the new prepared
                // import is disposed and the stored plan wins. Otherwise the capture fields are
                // cleared without releasing the lease, which from now on is cleaned up through the
                // plan's CleanupOwnedSource.
                lock (m_semanticStateGate)
                {
                    if (m_semanticExecutionPlan != null)
                    {
                        preparedImport.Dispose();
                    }
                    else
                    {
                        m_semanticExecutionPlan = preparedPlan;
                        m_semanticPreparedImport = preparedImport;
                        m_semanticExistingTwinPolicy = preparedPlan.ExistingTwinPolicy;
                        m_semanticSourceCaptureTask = null;
                        m_semanticSourceCapturePath = string.Empty;
                        UpdateSemanticPlanSummary(preparedPlan, null);
                    }

                    plan = m_semanticExecutionPlan;
                }

                SetSemanticLifecyclePrepared();
                // Storing a plan and then failing validation still leaves the plan in place; the
                // caller sees false with the validation error.
                return plan != null && TryValidateSemanticExecutionPlan(plan, out error, false);
            }
            catch (Exception exception) when (exception is IOException
                || exception is UnauthorizedAccessException
                || exception is ArgumentException
                || exception is InvalidOperationException)
            {
                // Forgets the finished capture only if it is still the one that was used, so the
                // next read starts a fresh capture of the file.
                ClearCompletedSourceCapture(inpPath, sourceLease);
                error = exception.Message;
                return false;
            }
        }

        /// <summary>
        /// A faulted capture rethrows here. ConfigureAwait(true) resumes on the UI context, because
        /// the caller goes on to read controls.
        /// </summary>
        async Task EnsureSemanticSourceCaptureReadyAsync(string sourcePath)
        {
            Task<TwinBuilderInpSourceLease> captureTask = GetOrStartSourceCaptureTask(sourcePath);
            await captureTask.ConfigureAwait(true);
        }

        /// <summary>
        /// Returns the existing capture when its path matches the normalized path ignoring case. It
        /// throws when a capture for a different path is held. Otherwise it starts
        /// TwinBuilderInpSourceLease.Capture on the thread pool and moves the lifecycle to
        /// preparing. For example, after capturing C:\a\x.inp, a request that normalizes to
        /// c:\A\X.INP reuses the task, while C:\b\y.inp throws.
        /// </summary>
        Task<TwinBuilderInpSourceLease> GetOrStartSourceCaptureTask(string sourcePath)
        {
            string normalized = TwinBuilderInpExecutionPlan.NormalizeApprovedSourcePath(sourcePath);
            lock (m_semanticStateGate)
            {
                if (m_semanticSourceCaptureTask != null
                    && string.Equals(m_semanticSourceCapturePath, normalized, StringComparison.OrdinalIgnoreCase))
                {
                    return m_semanticSourceCaptureTask;
                }

                if (m_semanticSourceCaptureTask != null)
                {
                    throw new InvalidOperationException("A different Twin Builder INP source capture is still owned by this interaction.");
                }

                m_semanticSourceCapturePath = normalized;
                m_semanticSourceCaptureTask = Task.Run(() => TwinBuilderInpSourceLease.Capture(normalized));
                SetSemanticLifecyclePreparing();
                return m_semanticSourceCaptureTask;
            }
        }

        /// <summary>
        /// Non-blocking check. It starts a capture if none exists and reports "preparing" while it
        /// is still running. A cancelled or faulted capture gives an error, and the lease is
        /// returned only after successful completion.
        /// </summary>
        bool TryGetCompletedSourceCapture(string sourcePath, out TwinBuilderInpSourceLease sourceLease, out string error)
        {
            sourceLease = null;
            error = string.Empty;
            Task<TwinBuilderInpSourceLease> captureTask;
            try
            {
                captureTask = GetOrStartSourceCaptureTask(sourcePath);
            }
            catch (Exception exception)
            {
                error = exception.Message;
                return false;
            }

            if (!captureTask.IsCompleted)
            {
                error = "The INP source capture is preparing on a background thread.";
                return false;
            }

            if (captureTask.IsCanceled)
            {
                error = "The INP source capture was cancelled.";
                return false;
            }

            if (captureTask.IsFaulted)
            {
                // A faulted capture is forgotten so that the next read starts a new one; a
                // cancelled capture is kept.
                error = captureTask.Exception?.GetBaseException().Message ?? "The INP source capture failed.";
                lock (m_semanticStateGate)
                {
                    if (ReferenceEquals(m_semanticSourceCaptureTask, captureTask))
                    {
                        m_semanticSourceCaptureTask = null;
                        m_semanticSourceCapturePath = string.Empty;
                    }
                }

                return false;
            }

            sourceLease = captureTask.Result;
            return true;
        }

        void ClearCompletedSourceCapture(string sourcePath, TwinBuilderInpSourceLease expectedLease)
        {
            lock (m_semanticStateGate)
            {
                if (m_semanticSourceCaptureTask?.IsCompletedSuccessfully == true
                    && ReferenceEquals(m_semanticSourceCaptureTask.Result, expectedLease)
                    && string.Equals(m_semanticSourceCapturePath, Path.GetFullPath(sourcePath), StringComparison.OrdinalIgnoreCase))
                {
                    m_semanticSourceCaptureTask = null;
                    m_semanticSourceCapturePath = string.Empty;
                }
            }
        }

        /// <summary>
        /// Throws with guidance to refresh when there is no plan, or when the plan no longer
        /// validates without allowing planned changes.
        /// </summary>
        TwinBuilderInpExecutionPlan RequireSemanticExecutionPlan()
        {
            TwinBuilderInpExecutionPlan plan = ReadSemanticExecutionPlan() ?? throw new InvalidOperationException(
                "Twin Builder has no approved executable plan. Explicitly refresh the flow to create one.");
            if (!TryValidateSemanticExecutionPlan(plan, out string error, false))
            {
                throw new InvalidOperationException("The approved Twin Builder execution plan is stale. "
                    + error + " Explicitly refresh the flow to create a new plan.");
            }

            return plan;
        }

        /// <summary>
        /// Validates through the prepared import stored with this exact plan object. A plan that
        /// has since been replaced or released fails with a fixed message, without contacting the
        /// prepared import.
        /// </summary>
        bool TryValidateSemanticExecutionPlan(
            TwinBuilderInpExecutionPlan plan,
            out string error,
            bool allowPlannedMutations = false)
        {
            TwinBuilderInpPreparedImport preparedImport;
            lock (m_semanticStateGate)
            {
                preparedImport = ReferenceEquals(m_semanticExecutionPlan, plan) ? m_semanticPreparedImport : null;
            }

            if (preparedImport == null)
            {
                error = "The exact approved Twin Builder execution resources are unavailable.";
                return false;
            }

            return preparedImport.TryValidateCurrent(allowPlannedMutations, out error);
        }

        /// <summary>
        /// Throws before releasing anything if the plan forbids changes. Both releases then run
        /// with requireSuccess, so a cleanup that cannot finish throws to the caller.
        /// </summary>
        void InvalidateSemanticExecutionPlan()
        {
            TwinBuilderInpExecutionPlan plan = ReadSemanticExecutionPlan();
            plan?.EnsureSemanticMutationAllowed();
            ReleaseSemanticExecutionPlan(true);
            ReleasePendingSourceCapture(true);
        }

        /// <summary>
        /// Asks the plan to clean up the source it owns and records the result in the summary. On
        /// failure it adds a deferred or pending message and sets cleanupPending, except for a
        /// deferred cleanup while the plan still executes. It then throws or returns false as
        /// requireSuccess asks, leaving the plan owned for a later retry. On success, the plan and
        /// its prepared import are dropped.
        /// </summary>
        bool ReleaseSemanticExecutionPlan(bool requireSuccess)
        {
            TwinBuilderInpExecutionPlan plan = ReadSemanticExecutionPlan();
            if (plan == null)
            {
                return true;
            }

            TwinBuilderInpSourceCleanupResult cleanup = plan.CleanupOwnedSource();
            UpdateSemanticPlanSummary(plan, cleanup);
            if (!cleanup.Succeeded)
            {
                AddSemanticValidationMessage(cleanup.Deferred ? "approvedSourceCleanupDeferred" : "approvedSourceCleanupPending", "Twin Builder source cleanup is pending. " + cleanup.Message);
                if (!cleanup.Deferred || !plan.ExecutionActive)
                {
                    SetSemanticLifecycleCleanupPending();
                }
                if (requireSuccess)
                {
                    throw new InvalidOperationException("The previous Twin Builder source ownership could not be released. " + cleanup.Message);
                }

                return false;
            }

            ClearExecutablePlanOwnership(plan);
            return true;
        }

        /// <summary>
        /// Blocks on a capture that is still running, then releases its lease. A failed release
        /// throws or returns false and keeps the task. A successful release forgets the task if it
        /// is still current. If the capture itself threw, the task is forgotten only when faulted,
        /// and true is returned for a faulted or cancelled capture, since no lease exists to
        /// release.
        /// </summary>
        bool ReleasePendingSourceCapture(bool requireSuccess)
        {
            Task<TwinBuilderInpSourceLease> captureTask;
            lock (m_semanticStateGate)
            {
                captureTask = m_semanticSourceCaptureTask;
            }

            if (captureTask == null)
            {
                return true;
            }

            try
            {
                TwinBuilderInpSourceLease lease = captureTask.GetAwaiter().GetResult();
                TwinBuilderInpSourceCleanupResult release = lease.Release();
                if (!release.Succeeded)
                {
                    if (requireSuccess)
                    {
                        throw new InvalidOperationException(release.Message);
                    }

                    return false;
                }

                lock (m_semanticStateGate)
                {
                    if (ReferenceEquals(m_semanticSourceCaptureTask, captureTask))
                    {
                        m_semanticSourceCaptureTask = null;
                        m_semanticSourceCapturePath = string.Empty;
                    }
                }

                return true;
            }
            catch (Exception exception)
            {
                lock (m_semanticStateGate)
                {
                    if (ReferenceEquals(m_semanticSourceCaptureTask, captureTask) && captureTask.IsFaulted)
                    {
                        m_semanticSourceCaptureTask = null;
                        m_semanticSourceCapturePath = string.Empty;
                    }
                }

                if (requireSuccess)
                {
                    throw new InvalidOperationException("The pending INP source capture could not be released. " + exception.GetBaseException().Message, exception);
                }

                return captureTask.IsFaulted || captureTask.IsCanceled;
            }
        }

        /// <summary>
        /// Drops the plan only if it is still the stored one, so a newer plan stored meanwhile is
        /// never cleared by a stale call.
        /// </summary>
        void ClearExecutablePlanOwnership(TwinBuilderInpExecutionPlan plan)
        {
            lock (m_semanticStateGate)
            {
                if (!ReferenceEquals(m_semanticExecutionPlan, plan))
                {
                    return;
                }

                m_semanticExecutionPlan = null;
                m_semanticPreparedImport = null;
            }
        }

        /// <summary>
        /// Throws unless the given plan is the stored one and its prepared import is present, so
        /// work never runs against a replaced plan.
        /// </summary>
        TwinBuilderInpPreparedImport GetPreparedImport(TwinBuilderInpExecutionPlan plan)
        {
            lock (m_semanticStateGate)
            {
                if (!ReferenceEquals(m_semanticExecutionPlan, plan) || m_semanticPreparedImport == null)
                {
                    throw new InvalidOperationException("The exact approved Twin Builder execution resources are unavailable.");
                }

                return m_semanticPreparedImport;
            }
        }

        /// <summary>
        /// Shows a path relative to the project folder, or just the file name when it lies outside
        /// the folder. For example, with folder C:\p, C:\p\Model.gdb gives "Model.gdb", while
        /// C:\other\a.inp gives "..\other\a.inp", which starts with "..", so "a.inp" is shown.
        /// </summary>
        static string ProjectRelativeDisplay(string projectFolder, string path)
        {
            string relative = System.IO.Path.GetRelativePath(projectFolder, path);
            return relative.StartsWith("..", StringComparison.Ordinal) ? System.IO.Path.GetFileName(path) : relative;
        }

        public string ReadSemanticProjectDomain()
        {
            return m_projectProfile.Domain;
        }

        /// <summary>
        /// Builds the snapshot the driver reads, and it is not a pure read. It collects the UI
        /// choices, copies the shared fields under the lock, and ensures a plan unless the
        /// lifecycle is terminal, which may start a capture or prepare a plan. It then rereads the
        /// summary and lifecycle, derives validation and the allowed commands, and fills the state
        /// from the live plan, falling back to the summary.
        /// </summary>
        public TwinBuilderSemanticState ReadSemanticState()
        {
            string sourceMode = optEPA.Checked ? "inp" : "assetNetwork";
            string spatialReferenceMode = GetSemanticSpatialReferenceMode();
            SpatialReference selectedSpatialReference = GetSelectedSemanticSpatialReference(spatialReferenceMode);
            SpatialReference resolvedSpatialReference = null;

            // Any exception while resolving leaves the resolved reference null, which in turn
            // keeps import unavailable.
            try
            {
                resolvedSpatialReference = GetSpatialRef();
            }
            catch
            {
            }

            string projectFolder = ProjectService.GetInstance()?.GetProjectFolder(true) ?? string.Empty;
            bool modelGdbExists = !string.IsNullOrWhiteSpace(projectFolder) && Directory.Exists(Path.Combine(projectFolder, "Model.gdb"));
            string policy;
            string outcome;
            string importMessage;
            string lifecycleState;
            bool cancellationRequested;
            ProgressStatusInfo progressInfo;
            AssetModule.frmCreateProgressStatus progressForm;
            TwinBuilderSemanticPlanSummary planSummary;
            IReadOnlyList<TwinBuilderSemanticValidationMessage> runtimeValidation;
            lock (m_semanticStateGate)
            {
                policy = m_semanticExistingTwinPolicy;
                outcome = m_semanticImportOutcome;
                importMessage = m_semanticImportMessage;
                lifecycleState = m_semanticLifecycleState;
                cancellationRequested = m_semanticCancellationRequested;
                progressInfo = m_semanticProgressInfo;
                progressForm = m_semanticProgressForm;
                planSummary = m_semanticPlanSummary;
                runtimeValidation = m_semanticValidationMessages.ToArray();
            }

            bool importInProgress = string.Equals(outcome, "running", StringComparison.Ordinal);
            string inpPath = txtEPA.Text?.Trim() ?? string.Empty;
            bool planTerminal = TwinBuilderSemanticContract.IsTerminalLifecycle(lifecycleState);
            bool sourceFresh = false;
            TwinBuilderInpExecutionPlan executionPlan = ReadSemanticExecutionPlan();
            string fingerprintError = string.Empty;
            if (!planTerminal)
            {
                sourceFresh = TryEnsureSemanticExecutionPlan(
                    sourceMode,
                    spatialReferenceMode,
                    resolvedSpatialReference,
                    modelGdbExists,
                    policy,
                    out executionPlan,
                    out fingerprintError);
            }

            // The ensure step above may have stored a plan or summary and changed the lifecycle,
            // so both are read again before being used.
            lock (m_semanticStateGate)
            {
                planSummary = m_semanticPlanSummary;
                lifecycleState = m_semanticLifecycleState;
            }

            bool hasApprovedPlan = executionPlan != null || planSummary != null;
            // Once a plan or summary exists, its approved content counts as the source, so the
            // file on disk is not checked again.
            bool inpFileExists = hasApprovedPlan || File.Exists(inpPath);
            long fileLength = executionPlan?.SourceLengthBytes ?? planSummary?.SourceLengthBytes ?? 0;
            string fileFingerprint = executionPlan?.SourceSha256 ?? planSummary?.SourceSha256 ?? string.Empty;

            var validationMessages = BuildSemanticValidationMessages(
                sourceMode,
                spatialReferenceMode,
                selectedSpatialReference,
                modelGdbExists,
                policy,
                hasApprovedPlan,
                planTerminal ? string.Empty : fingerprintError,
                runtimeValidation);
            string pageId = GetSemanticPageId();
            bool inpValidationReady = TwinBuilderSemanticContract.IsAbsoluteInpPath(inpPath)
                && inpFileExists
                && hasApprovedPlan;
            // wkid mode also needs a selected reference. Active-map and undefined modes are
            // satisfied by GetSpatialRef, which falls back to WKID 3857 when there is no map view
            // or the mode is undefined.
            bool spatialReferenceReady = resolvedSpatialReference != null
                && (!string.Equals(spatialReferenceMode, "wkid", StringComparison.Ordinal) || selectedSpatialReference != null);
            bool existingTwinPolicyReady = !modelGdbExists || !string.Equals(policy, "unset", StringComparison.Ordinal);
            bool canBack = string.Equals(pageId, "spatialReference", StringComparison.Ordinal)
                && !importInProgress;
            bool canNext = string.Equals(pageId, "welcome", StringComparison.Ordinal)
                && string.Equals(sourceMode, "inp", StringComparison.Ordinal)
                && !importInProgress;
            // sourceFresh is the result of the ensure step. Import is therefore offered only when
            // a live plan exists and still validates against its captured source, on the spatial
            // reference page, in INP mode, with no run in progress.
            bool canImport = executionPlan != null
                && string.Equals(pageId, "spatialReference", StringComparison.Ordinal)
                && string.Equals(sourceMode, "inp", StringComparison.Ordinal)
                && inpValidationReady
                && spatialReferenceReady
                && existingTwinPolicyReady
                && sourceFresh
                && !importInProgress;
            bool canFinish = string.Equals(pageId, "completion", StringComparison.Ordinal)
                && !importInProgress;
            bool canClose = !importInProgress;
            // Refresh is offered only after a terminal outcome or a released plan, never while a
            // run is active.
            bool canRefresh = !importInProgress && (planTerminal || string.Equals(lifecycleState, "released", StringComparison.Ordinal));
            bool cancelAvailable = TwinBuilderSemanticContract.CanAdvertiseCancel(IsDisposed, importInProgress, planTerminal, progressForm?.BackgroundWorker.IsBusy ?? false);
            var availableCommands = new List<string>();
            if (canBack) availableCommands.Add("back");
            if (canNext) availableCommands.Add("next");
            if (canImport) availableCommands.Add("import");
            if (cancelAvailable) availableCommands.Add("cancel");
            if (canFinish) availableCommands.Add("finish");
            if (canClose) availableCommands.Add("close");
            if (canRefresh) availableCommands.Add("refresh");

            // Offering import moves the lifecycle to waitingForApproval, but never overwrites
            // "running" if a start has set it in the meantime.
            if (canImport)
            {
                lifecycleState = "waitingForApproval";
                lock (m_semanticStateGate)
                {
                    if (!string.Equals(m_semanticLifecycleState, "running", StringComparison.Ordinal))
                    {
                        m_semanticLifecycleState = lifecycleState;
                    }
                }
            }

            TwinBuilderSpatialReferenceDescriptor descriptor = executionPlan?.SpatialReference ?? planSummary?.SpatialReference;
            bool cleanupPending = executionPlan?.CleanupPending ?? planSummary?.CleanupPending ?? false;
            string lastCleanupError = executionPlan?.LastCleanupError ?? planSummary?.CleanupMessage ?? string.Empty;
            // In cleanupPending with no recorded cleanup error, the import message, which holds
            // the cleanup note, is reported as the cleanup message instead.
            if (string.Equals(lifecycleState, "cleanupPending", StringComparison.Ordinal)
                && (!cleanupPending || string.IsNullOrWhiteSpace(lastCleanupError)))
            {
                lastCleanupError = importMessage;
            }
            // Approved paths are shown relative to the project folder. The legacy-fallback flag is
            // set when the resolved WKID is 3857 and nothing was selected. The policy shown is the
            // plan's or summary's, not the form's, once either exists.
            var state = new TwinBuilderSemanticState
            {
                LifecycleState = lifecycleState,
                CurrentPage = pageId,
                AvailablePageCommands = availableCommands,
                ProjectDomain = m_projectProfile.Domain,
                InpImplementationType = m_projectProfile.InpImplementationType,
                InpImplementationDisplayText = optEPA.Text,
                SourceMode = sourceMode,
                InpPath = inpPath,
                InpFileExists = inpFileExists,
                InpFileLengthBytes = hasApprovedPlan ? fileLength : null,
                InpFileSha256 = hasApprovedPlan ? fileFingerprint : string.Empty,
                SpatialReferenceMode = spatialReferenceMode,
                SpatialReferenceWkid = string.Equals(spatialReferenceMode, "wkid", StringComparison.Ordinal) ? selectedSpatialReference?.Wkid : null,
                SelectedSpatialReferenceName = selectedSpatialReference?.Name ?? string.Empty,
                SelectedSpatialReferenceWkid = selectedSpatialReference?.Wkid,
                SelectedSpatialReferenceUnit = Convert.ToString(selectedSpatialReference?.Unit) ?? string.Empty,
                ResolvedSpatialReferenceName = resolvedSpatialReference?.Name ?? string.Empty,
                ResolvedSpatialReferenceWkid = resolvedSpatialReference?.Wkid,
                ResolvedSpatialReferenceUnit = Convert.ToString(resolvedSpatialReference?.Unit) ?? string.Empty,
                ResolvedSpatialReferenceSource = descriptor?.Source ?? string.Empty,
                ResolvedSpatialReferenceDefinitionSha256 = descriptor?.DefinitionSha256 ?? string.Empty,
                UsesLegacyFallbackWkid = resolvedSpatialReference?.Wkid == 3857
                    && selectedSpatialReference == null,
                ModelGdbExists = modelGdbExists,
                ExistingTwinDecisionRequired = modelGdbExists && string.Equals(policy, "unset", StringComparison.Ordinal),
                ExistingTwinPolicy = executionPlan?.ExistingTwinPolicy ?? planSummary?.ExistingTwinPolicy ?? policy,
                ExistingTwinPolicyOptions = new[] { "overwrite", "append" },
                ValidationMessages = validationMessages,
                CanBack = canBack,
                CanNext = canNext,
                CanImport = canImport,
                CanCancel = cancelAvailable,
                CanFinish = canFinish,
                CanClose = canClose,
                CanRefresh = canRefresh,
                ImportInProgress = importInProgress,
                ImportOutcome = outcome,
                CancellationRequested = cancellationRequested,
                ProgressMessage = progressInfo?.Message ?? importMessage,
                ProgressStatus = progressInfo?.Status ?? string.Empty,
                ProgressPercentage = progressInfo?.HighestPercentageReached,
                ProgressCancelable = progressInfo?.Cancelable == true && (progressForm?.BackgroundWorker.IsBusy ?? false),
                CompletionSucceeded = string.Equals(outcome, "completed", StringComparison.Ordinal),
                CompletionFailed = string.Equals(outcome, "failed", StringComparison.Ordinal),
                CompletionCancelled = string.Equals(outcome, "cancelled", StringComparison.Ordinal),
                CompletionMessage = importMessage,
                CompletionText = completionWizardPage1.FinishText,
                ModelSummaryText = txtSummary.Text,
                ExecutionPlanId = executionPlan?.PlanId ?? planSummary?.PlanId ?? string.Empty,
                TargetProjectKey = executionPlan?.ProjectKey ?? planSummary?.ProjectKey ?? string.Empty,
                TargetProjectName = executionPlan?.ProjectName ?? planSummary?.ProjectName ?? string.Empty,
                TargetScenario = executionPlan?.Scenario ?? planSummary?.Scenario ?? string.Empty,
                TargetDomain = executionPlan?.Domain ?? planSummary?.Domain ?? m_projectProfile.Domain,
                TargetMapName = executionPlan?.TargetMapName ?? planSummary?.TargetMapName ?? string.Empty,
                TargetMapMode = executionPlan?.TargetMapMode ?? planSummary?.TargetMapMode ?? string.Empty,
                ModelGdbRelativePath = "Model.gdb",
                SourceDisplayPath = executionPlan?.SourceDisplayPath ?? planSummary?.SourceDisplayPath ?? inpPath,
                ApprovedLengthBytes = executionPlan?.SourceLengthBytes ?? planSummary?.SourceLengthBytes,
                ApprovedSha256 = executionPlan?.SourceSha256 ?? planSummary?.SourceSha256 ?? string.Empty,
                ApprovedOutputPaths = executionPlan?.ApprovedOutputPaths.Select(path => ProjectRelativeDisplay(executionPlan.ProjectFolder, path)).ToArray()
                    ?? planSummary?.ApprovedOutputPaths ?? Array.Empty<string>(),
                ApprovedDestinationPaths = executionPlan?.ApprovedDestinationPaths.Select(path => ProjectRelativeDisplay(executionPlan.ProjectFolder, path)).ToArray()
                    ?? planSummary?.ApprovedDestinationPaths ?? Array.Empty<string>(),
                ApprovedArtifactPreconditions = executionPlan?.ApprovedTargetPreconditions.Select(target => target.HumanSummary).ToArray()
                    ?? planSummary?.ApprovedArtifactPreconditions ?? Array.Empty<string>(),
                MaximumInpSizeBytes = null,
                AppendTargetIdentity = executionPlan?.AppendTargetIdentity ?? planSummary?.AppendTargetIdentity ?? string.Empty,
                AppendTargetFingerprint = executionPlan?.AppendTargetFingerprint ?? planSummary?.AppendTargetFingerprint ?? string.Empty,
                ExpectedMutations = executionPlan?.ExpectedMutations ?? planSummary?.ExpectedMutations ?? Array.Empty<string>(),
                ExpectedArtifacts = executionPlan?.ExpectedArtifacts ?? planSummary?.ExpectedArtifacts ?? Array.Empty<string>(),
                RollbackAvailable = executionPlan?.RollbackAvailable ?? planSummary?.RollbackAvailable ?? false,
                RollbackMessage = executionPlan?.RollbackMessage ?? planSummary?.RollbackMessage ?? string.Empty,
                SnapshotCleanupPending = string.Equals(lifecycleState, "cleanupPending", StringComparison.Ordinal) || cleanupPending,
                SnapshotCleanupMessage = lastCleanupError,
                ExecutionPlanReleased = executionPlan?.IsReleased ?? planSummary?.Released ?? false
            };

            return state;
        }

        /// <summary>
        /// Applies one driver input. Each change first discards the current plan, throwing if that
        /// is impossible, then clears the summary and returns the lifecycle to preparing; a
        /// terminal session is fully reset first. The next state read therefore captures and
        /// prepares again. Validation messages are cleared only after the value is applied, so a
        /// rejected value keeps them.
        /// </summary>
        public void SetSemanticValue(string elementId, object value)
        {
            if (IsSemanticImportInProgress())
            {
                throw new InvalidOperationException("Twin Builder semantic values cannot change while the approved import is running.");
            }

            ReadSemanticExecutionPlan()?.EnsureSemanticMutationAllowed();
            if (HasTerminalSemanticSummary())
            {
                ResetSemanticFlowForExplicitRefresh();
            }

            InvalidateSemanticExecutionPlan();
            ClearSemanticPlanSummaryForRefresh();

            switch (elementId)
            {
                case "inpPath":
                    txtEPA.Text = TwinBuilderSemanticContract.NormalizeInpPath(Convert.ToString(value) ?? string.Empty);
                    break;
                case "spatialReferenceMode":
                    SetSemanticSpatialReferenceMode(TwinBuilderSemanticContract.NormalizeSpatialReferenceMode(Convert.ToString(value) ?? string.Empty));
                    break;
                case "spatialReferenceWkid":
                    // Convert.ToInt32 throws for values it cannot convert, and WKIDs of zero or
                    // below are rejected before a reference is built. A valid WKID also switches
                    // the mode to wkid.
                    int wkid = Convert.ToInt32(value);
                    if (wkid <= 0)
                    {
                        throw new InvalidOperationException("Spatial reference WKID must be greater than zero.");
                    }

                    m_pSpatialRef = SpatialReferenceBuilder.CreateSpatialReference(wkid);
                    m_semanticSpatialReferenceSource = "explicitWkid";
                    optImport.Checked = true;
                    SetSpatialRefControls();
                    break;
                case "existingTwinPolicy":
                    lock (m_semanticStateGate)
                    {
                        m_semanticExistingTwinPolicy = TwinBuilderSemanticContract.NormalizeExistingTwinPolicy(Convert.ToString(value) ?? string.Empty);
                    }
                    break;
                default:
                    throw new InvalidOperationException($"Unknown Twin Builder semantic element '{elementId}'.");
            }

            ClearSemanticValidationMessages();
        }

        /// <summary>
        /// Runs one command after checking it against a fresh state snapshot, which may itself
        /// prepare a plan. Disallowed commands throw with a reason. Navigation commands check that
        /// the wizard actually moved. Import starts through the driver route, shows the completion
        /// page and waits for the outcome. Cancel asks the worker to stop while running, and closes
        /// the form otherwise.
        /// </summary>
        public async Task InvokeSemanticCommandAsync(string elementId)
        {
            TwinBuilderSemanticState state = ReadSemanticState();

            switch (elementId)
            {
                case "back":
                    if (!state.CanBack)
                    {
                        throw new InvalidOperationException("Twin Builder cannot navigate back from the current page.");
                    }

                    // SelectedPageChanging can refuse the move, for example when the INP file is
                    // missing, so the resulting page is checked explicitly.
                    wizardControl1.SelectedPage = welcomeWizardPage1;
                    if (wizardControl1.SelectedPage != welcomeWizardPage1)
                    {
                        throw new InvalidOperationException("Twin Builder did not navigate back to the welcome page.");
                    }
                    break;

                case "next":
                    if (!state.CanNext)
                    {
                        throw new InvalidOperationException("Twin Builder cannot navigate next from the current page.");
                    }

                    wizardControl1.SelectedPage = wizardPageSpatialReference;
                    if (wizardControl1.SelectedPage != wizardPageSpatialReference)
                    {
                        throw new InvalidOperationException("Twin Builder did not navigate to the spatial-reference page.");
                    }
                    break;

                case "import":
                    // Checked before CanImport so that a missing policy gets its own specific
                    // message instead of the first validation message.
                    if (state.ExistingTwinDecisionRequired)
                    {
                        throw new InvalidOperationException("Model.gdb exists. Set existingTwinPolicy to overwrite or append before importing.");
                    }

                    if (!state.CanImport)
                    {
                        throw new InvalidOperationException(
                            state.ValidationMessages.FirstOrDefault()?.Message
                            ?? "Twin Builder is not ready to import the INP file.");
                    }

                    {
                        AssetModule.frmCreateProgressStatus progressForm = await StartSemanticInpImportFromWizardAsync();
                        if (progressForm == null)
                        {
                            // A fresh snapshot is read so the thrown message carries the
                            // validation recorded by the failed start.
                            TwinBuilderSemanticState failedState = ReadSemanticState();
                            throw new InvalidOperationException(failedState.ValidationMessages.FirstOrDefault()?.Message ?? "Twin Builder did not start the INP import.");
                        }

                        wizardControl1.SelectedPage = completionWizardPage1;
                        // Throws when the outcome is not success, or when the run completed but
                        // source cleanup is still pending.
                        await WaitForSemanticImportCompletionAsync().ConfigureAwait(true);
                        break;
                    }

                case "cancel":
                    if (state.ImportInProgress)
                    {
                        RequestSemanticImportCancellation();
                    }
                    else
                    {
                        Close();
                    }
                    break;

                case "finish":
                    if (!state.CanFinish)
                    {
                        throw new InvalidOperationException("Twin Builder cannot finish from the current page.");
                    }

                    Close();
                    break;

                case "close":
                    if (!state.CanClose)
                    {
                        throw new InvalidOperationException("Twin Builder is importing. Use cancel to request cancellation.");
                    }

                    Close();
                    break;

                case "refresh":
                    if (!state.CanRefresh)
                    {
                        throw new InvalidOperationException("Twin Builder cannot refresh its execution plan from the current state.");
                    }

                    ResetSemanticFlowForExplicitRefresh();
                    wizardControl1.SelectedPage = wizardPageSpatialReference;
                    break;

                default:
                    throw new InvalidOperationException($"Unknown Twin Builder semantic command '{elementId}'.");
            }
        }

        /// <summary>
        /// Driver route for starting an import. It never prompts: an existing Model.gdb needs a
        /// policy already set through SetSemanticValue, otherwise a validation message is added and
        /// null is returned.
        /// </summary>
        async Task<AssetModule.frmCreateProgressStatus> StartSemanticInpImportFromWizardAsync()
        {
            ClearSemanticValidationMessages();
            bool modelGdbExists = DoesModelGdbExist();
            string existingTwinPolicy;
            if (!TryResolveSemanticExistingTwinPolicy(modelGdbExists, out existingTwinPolicy))
            {
                return null;
            }

            TwinBuilderInpStartResult result = await StartInpImportFromResolvedIntentAsync(modelGdbExists, existingTwinPolicy);
            return result.ProgressForm;
        }

        /// <summary>
        /// Shared start for both routes. It requires a valid plan and its prepared import, begins
        /// the import, shows any warnings, records the target map, opens the progress form, and
        /// records the start. A LicenseException before the form exists becomes a preparation
        /// failure with a license message. Other non-fatal exceptions go through the startup
        /// failure path, so any active target change is reconciled.
        /// </summary>
        async Task<TwinBuilderInpStartResult> StartInpImportFromResolvedIntentAsync(
            bool modelGdbExists,
            string existingTwinPolicy)
        {
            TwinBuilderInpExecutionPlan executionPlan = null;
            TwinBuilderInpPreparedImport preparedImport;
            TwinBuilderInpImportBeginResult beginResult;
            try
            {
                executionPlan = RequireSemanticExecutionPlan();
                preparedImport = GetPreparedImport(executionPlan);
                beginResult = await m_inpImportCommand.BeginAsync(preparedImport);
            }
            catch (LicenseException exception)
            {
                string notificationMessage = TwinBuilderInpCreateget.GetLicenseExceptionMessage(exception);
                string message = FailInpImportPreparation("inpImportLicenseUnavailable", notificationMessage);
                return TwinBuilderInpStartResult.Failed(
                    message,
                    TwinBuilderInpFailurePresentation.ServiceMessage);
            }
            catch (Exception ex) when (!IsFatalClrException(ex))
            {
                string message = "Twin Builder INP import could not start. " + ex.Message;
                // executionPlan is still null here if RequireSemanticExecutionPlan itself threw;
                // FailInpImportStartup then skips reconciliation.
                string failureMessage = FailInpImportStartup(executionPlan, "inpImportStartFailed", message, ex);
                return TwinBuilderInpStartResult.Failed(
                    failureMessage,
                    TwinBuilderInpFailurePresentation.ServiceMessage);
            }

            foreach (string warning in beginResult.Warnings)
            {
                ServiceModule.ShowMsg(warning);
            }

            m_pMap = preparedImport.TargetMap;

            // ImportInpFile begins the tracking and the worker run that completes the import begun
            // above.
            AssetModule.frmCreateProgressStatus progressForm = ImportInpFile();
            if (progressForm == null)
            {
                completionWizardPage1.FinishText = "The digital twin creation was imcomplete.";
                string failureMessage = FailInpImportStartup(
                    executionPlan,
                    "importProgressNotReady",
                    "The INP import progress operation could not be started.",
                    null);
                return TwinBuilderInpStartResult.Failed(
                    failureMessage,
                    TwinBuilderInpFailurePresentation.ServiceMessage);
            }

            m_inpImportCommand.RecordImportStarted(preparedImport);
            completionWizardPage1.FinishText = "You have successfully created the digital twin.";
            return TwinBuilderInpStartResult.Started(progressForm);
        }

        /// <summary>
        /// Model.gdb is looked for directly inside the project folder returned by ProjectService.
        /// </summary>
        static bool DoesModelGdbExist()
        {
            string projectFolder = ProjectService.GetInstance().GetProjectFolder(true);
            return Directory.Exists(Path.Combine(projectFolder, "Model.gdb"));
        }

        /// <summary>
        /// Without Model.gdb the policy is "overwrite" and no prompt is shown. Otherwise Yes means
        /// overwrite, No means append, and Cancel, including closing the box, stops the import.
        /// </summary>
        bool TryResolveNativeExistingTwinPolicy(bool modelGdbExists, out string existingTwinPolicy)
        {
            existingTwinPolicy = "overwrite";
            if (!modelGdbExists)
            {
                return true;
            }

            string message = "An existing digital twin GeoDatabase has been found in this project.  Do you want to overwrite it?";
            message += "\n\nChoose Yes to overwrite;";
            message += "\nChoose No to append to the existing digital twin;";
            message += "\nChoose Cancel to cancel the importing.";
            DialogResult result = System.Windows.Forms.MessageBox.Show(message, "Twin Builder", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (result == DialogResult.Cancel)
            {
                return false;
            }

            existingTwinPolicy = result == DialogResult.No
                ? "append"
                : "overwrite";
            return true;
        }

        /// <summary>
        /// Accepts only "overwrite" or "append" when Model.gdb exists. Any other value, such as
        /// "unset", adds the existingTwinPolicyRequired message and returns false.
        /// </summary>
        bool TryResolveSemanticExistingTwinPolicy(bool modelGdbExists, out string existingTwinPolicy)
        {
            if (!modelGdbExists)
            {
                existingTwinPolicy = "overwrite";
                return true;
            }

            lock (m_semanticStateGate)
            {
                existingTwinPolicy = m_semanticExistingTwinPolicy;
            }

            if (string.Equals(existingTwinPolicy, "overwrite", StringComparison.Ordinal)
                || string.Equals(existingTwinPolicy, "append", StringComparison.Ordinal))
            {
                return true;
            }

            AddSemanticValidationMessage("existingTwinPolicyRequired", "Model.gdb exists. Set existingTwinPolicy to overwrite or append before importing.");
            return false;
        }

        /// <summary>
        /// Marks the run as running and clears the cancellation flag. An existing completion source
        /// is kept rather than replaced, and a new one is created only when none exists.
        /// </summary>
        void BeginSemanticImportTracking(ProgressStatusInfo progressInfo, AssetModule.frmCreateProgressStatus progressForm)
        {
            lock (m_semanticStateGate)
            {
                m_semanticProgressInfo = progressInfo;
                m_semanticProgressForm = progressForm;
                m_semanticImportOutcome = "running";
                m_semanticImportMessage = progressInfo.Message;
                m_semanticCancellationRequested = false;
                m_semanticLifecycleState = "running";
                m_semanticImportCompletion ??= new TaskCompletionSource<ProgressOperationCompletion>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
        }

        /// <summary>
        /// Ends a run that never reached the worker. The completion source is detached under the
        /// lock and resolved as failed outside it, so the next run gets a new source.
        /// </summary>
        void CompleteSemanticImportPreparationFailure(string message, bool cleanupPending)
        {
            TaskCompletionSource<ProgressOperationCompletion> completion;
            lock (m_semanticStateGate)
            {
                m_semanticProgressInfo = null;
                m_semanticProgressForm = null;
                m_semanticImportOutcome = "failed";
                m_semanticImportMessage = message;
                m_semanticCancellationRequested = false;
                m_semanticLifecycleState = cleanupPending
                    ? "cleanupPending"
                    : "failed";
                completion = m_semanticImportCompletion;
                m_semanticImportCompletion = null;
            }

            completion?.TrySetResult(ProgressOperationCompletion.Failed(message, null));
        }

        /// <summary>
        /// Like BeginSemanticImportTracking but without a progress form, and it always replaces the
        /// completion source with a new one.
        /// </summary>
        void BeginSemanticExecutionLifecycle()
        {
            lock (m_semanticStateGate)
            {
                m_semanticProgressInfo = null;
                m_semanticProgressForm = null;
                m_semanticImportOutcome = "running";
                m_semanticImportMessage = "The approved Twin Builder INP import is starting.";
                m_semanticCancellationRequested = false;
                m_semanticLifecycleState = "running";
                m_semanticImportCompletion = new TaskCompletionSource<ProgressOperationCompletion>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
        }

        /// <summary>
        /// Sets the outcome and lifecycle from the completion, with unknown outcomes counted as
        /// failed. Outside the lock it reconciles the plan, drops it only if cleanup succeeded, and
        /// releases any pending capture without throwing. A cleanup failure turns the lifecycle
        /// into cleanupPending. The source is resolved last and left in place, so a later wait
        /// returns the same result at once.
        /// </summary>
        void CompleteSemanticImportTracking(ProgressOperationCompletion completion)
        {
            TaskCompletionSource<ProgressOperationCompletion> importCompletion;
            string terminalLifecycleState;
            TwinBuilderInpExecutionPlan executionPlan;
            bool cleanupPending = false;
            lock (m_semanticStateGate)
            {
                m_semanticImportOutcome = completion.Outcome switch
                {
                    ProgressOperationOutcome.Completed => "completed",
                    ProgressOperationOutcome.Cancelled => "cancelled",
                    ProgressOperationOutcome.Failed => "failed",
                    _ => "failed"
                };
                terminalLifecycleState = m_semanticLifecycleState = completion.Outcome switch
                {
                    ProgressOperationOutcome.Completed => "completed",
                    ProgressOperationOutcome.Cancelled => "cancelled",
                    ProgressOperationOutcome.Failed => "failed",
                    _ => "failed"
                };
                m_semanticImportMessage = completion.Message;
                m_semanticCancellationRequested = false;
                importCompletion = m_semanticImportCompletion;
            }

            executionPlan = ReadSemanticExecutionPlan();
            if (executionPlan != null)
            {
                TwinBuilderInpSourceCleanupResult cleanup = TwinBuilderSemanticStartupBoundary
                    .ReconcilePlanAfterTerminalOutcome(executionPlan);
                UpdateSemanticPlanSummary(executionPlan, cleanup);
                if (!cleanup.Succeeded)
                {
                    AddSemanticValidationMessage("approvedSourceCleanupPending", "Twin Builder source cleanup is pending. " + cleanup.Message);
                    cleanupPending = true;
                }
                else
                {
                    ClearExecutablePlanOwnership(executionPlan);
                }
            }

            if (!ReleasePendingSourceCapture(false))
            {
                AddSemanticValidationMessage("approvedSourceCleanupPending", "Twin Builder pending source capture cleanup is still pending. Use refresh or close to retry.");
                lock (m_semanticStateGate)
                {
                    m_semanticImportMessage = completion.Message + " Twin Builder pending source capture cleanup is still pending. Use refresh or close to retry.";
                }

                cleanupPending = true;
            }

            if (cleanupPending)
            {
                SetSemanticLifecycleCleanupPending();
            }
            else
            {
                lock (m_semanticStateGate)
                {
                    m_semanticLifecycleState = terminalLifecycleState;
                }
            }

            importCompletion?.TrySetResult(completion);
        }

        /// <summary>
        /// Throws when no completion source exists, for example before any import started or after
        /// a reset.
        /// </summary>
        public async Task WaitForSemanticImportCompletionAsync()
        {
            Task<ProgressOperationCompletion> completionTask;
            lock (m_semanticStateGate)
            {
                completionTask = m_semanticImportCompletion?.Task;
            }

            if (completionTask == null)
            {
                throw new InvalidOperationException("Twin Builder import completion is not available.");
            }

            ProgressOperationCompletion completion = await completionTask;
            completion.ThrowIfNotSuccessful();
            lock (m_semanticStateGate)
            {
                if (string.Equals(m_semanticLifecycleState, "cleanupPending", StringComparison.Ordinal))
                {
                    throw new ProgressOperationFailedException("The Twin Builder import completed, but approved source cleanup is still pending.", null);
                }
            }
        }

        /// <summary>
        /// Only a busy worker can be asked to stop. CancelAsync just sets the worker's
        /// pending-cancellation flag, and the running import decides when to stop.
        /// </summary>
        void RequestSemanticImportCancellation()
        {
            AssetModule.frmCreateProgressStatus progressForm;
            lock (m_semanticStateGate)
            {
                progressForm = m_semanticProgressForm;
            }

            if (progressForm?.BackgroundWorker.IsBusy != true)
            {
                throw new InvalidOperationException("Twin Builder import is not currently cancellable.");
            }

            lock (m_semanticStateGate)
            {
                m_semanticCancellationRequested = true;
            }

            progressForm.BackgroundWorker.CancelAsync();
        }

        /// <summary>
        /// Replaces any earlier message with the same code and always stores it with severity
        /// "error".
        /// </summary>
        void AddSemanticValidationMessage(string code, string message)
        {
            lock (m_semanticStateGate)
            {
                m_semanticValidationMessages.RemoveAll(item => string.Equals(item.Code, code, StringComparison.Ordinal));
                m_semanticValidationMessages.Add(new TwinBuilderSemanticValidationMessage { Severity = "error", Code = code, Message = message });
            }
        }

        void ClearSemanticValidationMessages()
        {
            lock (m_semanticStateGate)
            {
                m_semanticValidationMessages.Clear();
            }
        }

        bool IsSemanticImportInProgress()
        {
            lock (m_semanticStateGate)
            {
                return string.Equals(m_semanticImportOutcome, "running", StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// True only when a summary exists and the lifecycle is one the contract calls terminal;
        /// this blocks automatic re-preparation.
        /// </summary>
        bool HasTerminalSemanticSummary()
        {
            lock (m_semanticStateGate)
            {
                return m_semanticPlanSummary != null
                    && TwinBuilderSemanticContract.IsTerminalLifecycle(m_semanticLifecycleState);
            }
        }

        /// <summary>
        /// Neither this helper nor SetSemanticLifecyclePrepared overwrites a terminal or "running"
        /// lifecycle, so a late capture or preparation cannot hide a result or an active run.
        /// </summary>
        void SetSemanticLifecyclePreparing()
        {
            lock (m_semanticStateGate)
            {
                if (!TwinBuilderSemanticContract.IsTerminalLifecycle(m_semanticLifecycleState)
                    && !string.Equals(m_semanticLifecycleState, "running", StringComparison.Ordinal))
                {
                    m_semanticLifecycleState = "preparing";
                }
            }
        }

        void SetSemanticLifecyclePrepared()
        {
            lock (m_semanticStateGate)
            {
                if (!TwinBuilderSemanticContract.IsTerminalLifecycle(m_semanticLifecycleState)
                    && !string.Equals(m_semanticLifecycleState, "running", StringComparison.Ordinal))
                {
                    m_semanticLifecycleState = "prepared";
                }
            }
        }

        /// <summary>
        /// Set unconditionally, because a pending cleanup must stay visible over any other state.
        /// </summary>
        void SetSemanticLifecycleCleanupPending()
        {
            lock (m_semanticStateGate)
            {
                m_semanticLifecycleState = "cleanupPending";
            }
        }

        /// <summary>
        /// Snapshots the plan, together with the last cleanup result if any, so the state can still
        /// be reported after the plan is dropped.
        /// </summary>
        void UpdateSemanticPlanSummary(TwinBuilderInpExecutionPlan plan, TwinBuilderInpSourceCleanupResult cleanup)
        {
            TwinBuilderSemanticPlanSummary summary = TwinBuilderSemanticPlanSummary.FromPlan(plan, cleanup);
            lock (m_semanticStateGate)
            {
                m_semanticPlanSummary = summary;
            }
        }

        /// <summary>
        /// Clears the summary and outcome but keeps the policy, owner and validation messages,
        /// unlike a full session reset.
        /// </summary>
        void ClearSemanticPlanSummaryForRefresh()
        {
            lock (m_semanticStateGate)
            {
                m_semanticPlanSummary = null;
                m_semanticImportOutcome = "notStarted";
                m_semanticImportMessage = string.Empty;
                m_semanticLifecycleState = "preparing";
            }
        }

        /// <summary>
        /// Returns every session field to its initial value, including policy "unset" and the
        /// validation messages. It does not touch the plan, the capture or the owner id; callers
        /// release those first.
        /// </summary>
        void ResetSemanticSessionForOwnerTransfer()
        {
            lock (m_semanticStateGate)
            {
                m_semanticExistingTwinPolicy = "unset";
                m_semanticImportOutcome = "notStarted";
                m_semanticImportMessage = string.Empty;
                m_semanticCancellationRequested = false;
                m_semanticProgressInfo = null;
                m_semanticProgressForm = null;
                m_semanticImportCompletion = null;
                m_semanticLifecycleState = "preparing";
                m_semanticPlanSummary = null;
                m_semanticValidationMessages.Clear();
            }
        }

        /// <summary>
        /// Requires that no run is active, and that both releases succeed, since they throw
        /// otherwise, before the session is reset.
        /// </summary>
        void ResetSemanticFlowForExplicitRefresh()
        {
            if (IsSemanticImportInProgress())
            {
                throw new InvalidOperationException("Twin Builder cannot refresh while the approved import is running.");
            }

            ReleaseSemanticExecutionPlan(true);
            ReleasePendingSourceCapture(true);
            ResetSemanticSessionForOwnerTransfer();
        }

        /// <summary>
        /// Starts from the runtime messages. The asset source ends with a single out-of-scope
        /// message. For INP, only the first failing path check is added: empty path, then
        /// non-absolute path, then missing file when no plan exists, then a fingerprint error. A
        /// fingerprint error containing "preparing" is reported as info. The wkid and policy checks
        /// follow, and codes already present from runtime are not duplicated.
        /// </summary>
        IReadOnlyList<TwinBuilderSemanticValidationMessage> BuildSemanticValidationMessages(string sourceMode, string spatialReferenceMode, SpatialReference selectedSpatialReference, bool modelGdbExists, string existingTwinPolicy, bool approvedPlanExists, string inpFingerprintError, IReadOnlyList<TwinBuilderSemanticValidationMessage> runtimeValidation)
        {
            var messages = new List<TwinBuilderSemanticValidationMessage>(runtimeValidation);
            if (!string.Equals(sourceMode, "inp", StringComparison.Ordinal))
            {
                AddValidation(messages, "assetNetworkOutOfScope", "The selected asset-network source is outside model.twinBuilder.open Checkpoint 1.");
                return messages;
            }

            string path = txtEPA.Text?.Trim() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(path))
            {
                AddValidation(messages, "inpPathRequired", "Set an absolute .inp path.");
            }
            else if (!TwinBuilderSemanticContract.IsAbsoluteInpPath(path))
            {
                AddValidation(messages, "inpPathInvalid", "The INP path must be an absolute .inp path.");
            }
            else if (!approvedPlanExists && !File.Exists(path))
            {
                AddValidation(messages, "inpFileNotFound", "Could not find the inp file.");
            }
            else if (!string.IsNullOrWhiteSpace(inpFingerprintError))
            {
                if (inpFingerprintError.Contains("preparing", StringComparison.OrdinalIgnoreCase))
                {
                    AddValidation(messages, "inpSourceCapturePreparing", inpFingerprintError, "info");
                }
                else
                {
                    AddValidation(messages, "inpFileFingerprintUnavailable", "Could not bind the INP file contents for authorization. " + inpFingerprintError);
                }
            }

            if (string.Equals(spatialReferenceMode, "wkid", StringComparison.Ordinal) && selectedSpatialReference == null)
            {
                AddValidation(messages, "spatialReferenceWkidRequired", "Set spatialReferenceWkid when spatialReferenceMode is wkid.");
            }

            if (modelGdbExists && string.Equals(existingTwinPolicy, "unset", StringComparison.Ordinal))
            {
                AddValidation(messages, "existingTwinPolicyRequired", "Model.gdb exists. Set existingTwinPolicy to overwrite or append before importing.");
            }

            return messages;
        }

        /// <summary>
        /// Keeps the first message per code. A runtime message with the same code therefore wins
        /// over the one computed here.
        /// </summary>
        static void AddValidation(List<TwinBuilderSemanticValidationMessage> messages, string code, string message, string severity = "error")
        {
            if (messages.Any(item => string.Equals(item.Code, code, StringComparison.Ordinal)))
            {
                return;
            }

            messages.Add(new TwinBuilderSemanticValidationMessage { Severity = severity, Code = code, Message = message });
        }

        /// <summary>
        /// Maps the wizard's current page to the ids used in the state and in command checks; any
        /// other page gives "unknown".
        /// </summary>
        string GetSemanticPageId()
        {
            if (wizardControl1.SelectedPage == welcomeWizardPage1)
            {
                return "welcome";
            }

            if (wizardControl1.SelectedPage == wizardPageSpatialReference)
            {
                return "spatialReference";
            }

            if (wizardControl1.SelectedPage == completionWizardPage1)
            {
                return "completion";
            }

            if (wizardControl1.SelectedPage == wizardPageAssignAttribute)
            {
                return "assetNetwork";
            }

            return "unknown";
        }

        string GetSemanticSpatialReferenceMode()
        {
            if (optActiveMap.Checked)
            {
                return "activeMap";
            }

            if (optImport.Checked)
            {
                return "wkid";
            }

            return "undefined";
        }

        /// <summary>
        /// Returns the reference the user picked, as opposed to GetSpatialRef's resolved one;
        /// undefined mode returns null here rather than the 3857 fallback.
        /// </summary>
        SpatialReference GetSelectedSemanticSpatialReference(string spatialReferenceMode)
        {
            return spatialReferenceMode switch
            {
                "activeMap" => MapView.Active?.Map?.SpatialReference,
                "wkid" => m_pSpatialRef,
                _ => null
            };
        }

        /// <summary>
        /// Only wkid mode reports the stored source, which is either the dialog or an explicit
        /// WKID; the other modes have fixed source labels.
        /// </summary>
        string GetResolvedSpatialReferenceSource(string spatialReferenceMode)
        {
            if (string.Equals(spatialReferenceMode, "activeMap", StringComparison.Ordinal))
            {
                return "activeMap";
            }

            if (string.Equals(spatialReferenceMode, "undefined", StringComparison.Ordinal))
            {
                return "legacyUndefined";
            }

            return m_semanticSpatialReferenceSource;
        }

        /// <summary>
        /// An unrecognised mode leaves all three options unchecked, so GetSpatialRef then falls
        /// back to WKID 3857.
        /// </summary>
        void SetSemanticSpatialReferenceMode(string mode)
        {
            optActiveMap.Checked = string.Equals(mode, "activeMap", StringComparison.Ordinal);
            optImport.Checked = string.Equals(mode, "wkid", StringComparison.Ordinal);
            optUndefined.Checked = string.Equals(mode, "undefined", StringComparison.Ordinal);
            SetSpatialRefControls();
        }
    }
}
