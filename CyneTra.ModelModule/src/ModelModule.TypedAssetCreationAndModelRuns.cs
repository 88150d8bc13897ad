/*
 * Creates network assets from map geometry and starts native Water or SWMM model runs. CreateAsset
 * checks its inputs and, for a hand-placed junction in a native digital twin, may offer to split a
 * pipe or to append the node to picked links. It takes the asset ID either automatically or from a
 * dialog, then passes the asset to another CreateAsset overload, which receives any interpolated
 * elevation. RunModel and RunModelObserved both go through RunModelCore. RunModelCore turns down a
 * run when one is already active, then opens a progress form whose background worker calls
 * DoWorkWaterRun or DoWorkSWMMRun. The static m_bRunning flag and ModelService.ProgressStatusInfo
 * are shared by the launcher and the worker handlers.
 */
using ArcGIS.Desktop.Framework.Contracts;
using Prism.Modularity;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using Unity;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using CyneTra.AssetModule;
using static CyneTra.AssetModule.Utl.CommonUtl;
using Newtonsoft.Json;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        /// <summary>
        /// Returns the described asset, or null when any check, dialog or split step fails. Null
        /// comes back if there is no asset registration, if a pipe has the same from and to node,
        /// if the user cancels a prompt, or if auto ID gets geometry other than a point or
        /// polyline. It is also null when the create dialog is declined or when a pipe split cannot
        /// be done.
        /// </summary>
        public static async Task<CyneTra.Core.Info.AssetInfo> CreateAsset(CyneTra.Core.Info.AssetIDType nIDType, Geometry pGeo, 
            string sFromNodeId = "", string sToNodeId = "", bool bAutoID = false, double rArea = -1)
        {
            CyneTra.Core.Info.AssetRegInfo? pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
            {
                return null;
            }

            // Both node IDs default to "", so a pipe created without either node ID also fails
            // this check and is rejected.
            if (nIDType == AssetIDType.PIPE)
            {
                if (sFromNodeId == sToNodeId)
                {
                    ServiceModule.ShowMsg("Invalid starting and ending nodes.", MessageCategory.Warning);
                    return null;
                }
            }

            // Only junctions without auto ID go through the split and append checks, and only when
            // the native digital twin check returns true.
            bool bPotensialPipeSplit = nIDType == AssetIDType.JUNCTION && bAutoID == false;
            if (bPotensialPipeSplit)
            {
                bPotensialPipeSplit = await GISTools.IsNativeDigitalTwinAsync();
            }

            bool bPipeSplit = false;
            bool bLinkAppend = false;
            double rElevation = 0;

            CyneTra.Core.Info.AssetInfo pSelectAsset = null;
            List<CyneTra.Core.Info.AssetInfo> pSelectAssetList = null;

            if (bPotensialPipeSplit)
            {
                // An existing junction at the picked spot asks for confirmation. Both No and
                // Cancel abort, so creation goes on only on Yes.
                CyneTra.Core.Info.AssetInfo? pNodeAsset = await AssetModule.AssetModule.SelectAsset(AssetIDType.JUNCTION, pGeo, false, true, true);
                if (pNodeAsset != null)
                {
                    DialogResult pResult = System.Windows.Forms.MessageBox.Show("There is already a node at the selected location. Do you want to continue?", "Insert Node", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                    if (pResult != System.Windows.Forms.DialogResult.Yes)
                    {
                        return null;
                    }
                }
                else
                {
                    // No junction was hit, so the pipes under the point are gathered. They are
                    // used for either a link append or a pipe split.
                    pSelectAssetList = await SelectionTools.SelectAssets(
                        AssetIDType.PIPE, pGeo, false, true, false, false, false, false);

                    if (pSelectAssetList != null)
                    {
                        // A picked link whose NodePosition is zero or more leads to the append
                        // prompt instead of the split prompt. Answering No leaves bLinkAppend
                        // false, and the node is still created without being linked.
                        if (pSelectAssetList.Any(p => (int)p.NodePosition > -1))
                        {
                            string sMessage = $"Do you want to append a node to the selected link(s)?";
                            sMessage += Environment.NewLine + Environment.NewLine + "Please select one of the following options.";

                            CyneTra.Core.Info.ConfirmationInfo pConfirmInfo = new CyneTra.Core.Info.ConfirmationInfo();
                            pConfirmInfo.Title = "Append Node"; pConfirmInfo.Message = sMessage;
                            pConfirmInfo.YesText = $"Append node to the selected link(s)";
                            pConfirmInfo.NoText = $"Add the node without appending it to the link(s)";
                            pConfirmInfo.CancelText = "Cancel node appending";
                            CyneTra.Core.Info.ConfirmResult pResult = CyneTra.AssetModule.Utl.CommonUtl.GetConfirmation(pConfirmInfo);
                            if (pResult == CyneTra.Core.Info.ConfirmResult.Cancel)
                            {
                                return null;
                            }
                            else if (pResult == CyneTra.Core.Info.ConfirmResult.Yes)
                            {
                                bLinkAppend = true;
                            }
                        }
                        else
                        {
                            // Only the first picked asset of the registered pipe type can be
                            // split. Answering No still creates the node, just without splitting
                            // the pipe.
                            pSelectAsset = pSelectAssetList.FirstOrDefault(p => p.AssetType == pRegInfo.GetPipeAssetType());

                            if (pSelectAsset != null)
                            {
                                string sMessage = $"Do you want to insert a node and split pipe {pSelectAsset.AssetID}?";
                                sMessage += Environment.NewLine + Environment.NewLine + "Please select one of the following options.";

                                CyneTra.Core.Info.ConfirmationInfo pConfirmInfo = new CyneTra.Core.Info.ConfirmationInfo();
                                pConfirmInfo.Title = "Insert Node"; pConfirmInfo.Message = sMessage;
                                pConfirmInfo.YesText = $"Insert node and split pipe {pSelectAsset.AssetID}";
                                pConfirmInfo.NoText = $"Add the node without splitting the pipe";
                                pConfirmInfo.CancelText = "Cancel node insertion";
                                CyneTra.Core.Info.ConfirmResult pResult = CyneTra.AssetModule.Utl.CommonUtl.GetConfirmation(pConfirmInfo);
                                if (pResult == CyneTra.Core.Info.ConfirmResult.Cancel)
                                {
                                    return null;
                                }
                                else if (pResult == CyneTra.Core.Info.ConfirmResult.Yes)
                                {
                                    bPipeSplit = true;
                                }
                            } 
                        }
                    }
                }
            }

            // pIDInfo keeps the caller's nIDType until the ID type is set again after the dialog
            // or auto ID branch.
            CyneTra.Core.Info.AssetInfo pIDInfo = new CyneTra.Core.Info.AssetInfo(nIDType);

            // With auto ID the asset type comes from the geometry: a MapPoint becomes a junction
            // and a Polyline becomes a pipe. A polygon or any other geometry returns null here,
            // while the dialog path maps it to a subcatchment.
            if (bAutoID)
            {
                if (pGeo is MapPoint)
                {
                    int nAssetType = pRegInfo.GetJunctionAssetType();
                    pIDInfo.AssetID = ModelWrapper.GetNextID(nAssetType, true);
                    pIDInfo.AssetType = nAssetType;

                    pIDInfo.SetGeometry(pGeo);
                }
                else if (pGeo is Polyline)
                {
                    int nAssetType = pRegInfo.GetPipeAssetType();
                    pIDInfo.AssetID = ModelWrapper.GetNextID(nAssetType, true);
                    pIDInfo.AssetType = nAssetType;

                    pIDInfo.SetGeometry(pGeo);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // The asset type follows the geometry, as with auto ID; a polygon is a subcatchment.
                pIDInfo.AssetType = pGeo is Polyline ? pRegInfo.GetPipeAssetType() : pGeo is Polygon ? (int)SewerAssetType.Subcatchment : pRegInfo.GetJunctionAssetType();
                // If the form's Init returns false, nothing is shown and the method returns null.
                frmCreateAsset frm = new frmCreateAsset();
                if (!frm.Init(pIDInfo, pRegInfo.IsWater()))
                {
                    return null;
                }

                // The WinForms dialog is shown modally on the WPF dispatcher, owned by the main
                // window handle through Win32Window. Activating it on Shown brings it to the
                // front; m_bOK is read only after ShowDialog returns.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    Window owner = System.Windows.Application.Current.MainWindow;
                    var helper = new WindowInteropHelper(owner);
                    frm.Shown += (s, e) => frm.Activate();
                    frm.ShowDialog(new CyneTra.AssetModule.Win32Window(helper.Handle));
                });

                if (!frm.m_bOK)
                {
                    return null;
                }
            }
            // The model takes a new asset by how its ID was given: by auto ID or in the dialog.
            if (nIDType != AssetIDType.TempID) pIDInfo.IDType = bAutoID ? AssetIDType.AutoID : AssetIDType.DrawnID;

            // bPipeSplit is only set when pSelectAsset was found, so pSelectAsset is not null in
            // this block. The IDs and end elevations come from the water model (node elevation) or
            // the SWMM model (invert elevation). The JSON round trip makes a separate copy of the
            // pipe or conduit, holding its serializable properties, for the new second pipe.
            if (bPipeSplit)
            {
                Object? pSplitPipe = null;

                string sFromID = "";
                string sToID = "";
                double rElvFrom = 0;
                double rElvTo = 0;

                if (pRegInfo.IsWater())//Water
                {
                    CyneTra.Core.Water.WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                    if (pModelInfo != null)
                    {
                        CyneTra.Core.Water.Pipe pAsset = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == pSelectAsset.AssetID);
                        if (pAsset != null)
                        {
                            sFromID = pAsset.FromNodeId;
                            sToID = pAsset.ToNodeId;
                            rElvFrom = pModelInfo.GetNodeElevation(sFromID);
                            rElvTo = pModelInfo.GetNodeElevation(sToID);
                            pSplitPipe = Newtonsoft.Json.JsonConvert.DeserializeObject<CyneTra.Core.Water.Pipe>(
                                        Newtonsoft.Json.JsonConvert.SerializeObject(pAsset));
                        }
                    }
                }
                else//SWMM
                {
                    CyneTra.Core.SWMM.SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (pModelInfo != null)
                    {
                        CyneTra.Core.SWMM.Conduit pAsset = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == pSelectAsset.AssetID);
                        if (pAsset != null)
                        {
                            sFromID = pAsset.FromNodeId;
                            sToID = pAsset.ToNodeId;
                            rElvFrom = pModelInfo.GetNodeInvertElevation(sFromID);
                            rElvTo = pModelInfo.GetNodeInvertElevation(sToID);
                            pSplitPipe = Newtonsoft.Json.JsonConvert.DeserializeObject<CyneTra.Core.SWMM.Conduit>(
                                        Newtonsoft.Json.JsonConvert.SerializeObject(pAsset));
                        }
                    }
                }

                // The from and to IDs stay empty when there is no model info or the pipe is not in
                // the model, so both cases end with this warning.
                if (string.IsNullOrEmpty(sFromID) || string.IsNullOrEmpty(sToID))
                {
                    ServiceModule.ShowMsg($"Pipe {pSelectAsset.AssetID} is not properly connected.", MessageCategory.Warning);
                    return null;
                }

                Polyline? pLine1 = null, pLine2 = null;
                // The full length is taken from the original geometry before it is reshaped, so it
                // equals the two pieces' lengths when they come from a clean split.
                double rLength = GeometryEngine.Instance.Length((Polyline)pSelectAsset.GetGeometry());
                if (!GISTools.SplitAtPoint((Polyline)pSelectAsset.GetGeometry(), (MapPoint)pGeo, out pLine1, out pLine2, false))
                {
                    return null;
                }

                // pLine1 is the piece on the from side, so the elevation is weighted by the
                // distance to the opposite end. Example: length 100, rLen1 30, rLen2 70, from 10,
                // to 20 gives (70·10 + 30·20)/100 = 13. A zero length falls back to the plain
                // average of the two ends.
                if (rLength > 0)
                {
                    double rLen1 = GeometryEngine.Instance.Length(pLine1);
                    double rLen2 = GeometryEngine.Instance.Length(pLine2);

                    rElevation = (rLen2 * rElvFrom + rLen1 * rElvTo) / rLength;
                }
                else
                {
                    rElevation = (rElvFrom + rElvTo) / 2;
                }

                rElevation = Math.Round(rElevation, 2);

                // The original pipe keeps its ID and is cut down to pLine1, running from its old
                // from node to the new node's ID. That ID must already be set by auto ID or the
                // dialog, because the node itself is only created further down.
                await GISTools.UpdateAssetGeometry(new CyneTra.Core.Info.AssetInfo() { AssetID = pSelectAsset.AssetID, AssetType = pSelectAsset.AssetType }, 
                    pLine1, sFromID, pIDInfo.AssetID);

                // The old feature's GIS attributes are read inside QueuedTask.Run, because ArcGIS
                // Pro row access has to happen on its main CIM thread. If the feature is not
                // found, null fields are passed on.
                Feature? pOldFeature = await AssetModule.AssetModule.SelectAssetByID(AssetService.GetInstance().AssetRegInfo.GetPipeAssetType(), pSelectAsset.AssetID, false, false);

                Dictionary<string, object> pGISDataFields = null;
                if (pOldFeature != null)
                {
                    await QueuedTask.Run(() =>
                    {
                        pGISDataFields = LayerWrapper.GetRowData(pOldFeature);
                    });
                }

                // The second piece gets a new auto ID of the same asset type and runs from the new
                // node to the original to node. It inherits the copied pipe properties and GIS
                // fields, and its elevation argument is 0.
                CyneTra.Core.Info.AssetInfo pNewPipe = await CreateAsset(new CyneTra.Core.Info.AssetInfo(CyneTra.Core.Info.AssetIDType.AutoID) 
                { AssetType = pSelectAsset.AssetType, AssetID = ModelWrapper.GetNextID(pSelectAsset.AssetType, true) }, pLine2, pIDInfo.AssetID, sToID, 0, false, -1, pSplitPipe, pGISDataFields);

                if (pNewPipe != null)
                {
                    // The info table record is copied only when the new pipe was actually created;
                    // on failure the original pipe is left already shortened.
                    CyneTra.AssetModule.Utl.CommonUtl.DuplicateInfoTableRecord(pRegInfo.IsWater(), pRegInfo.GetPipeAssetType(), pSelectAsset.AssetID, pNewPipe.AssetID);
                }
            }

            // The node is created here with rElevation, which stays 0 unless a split interpolated
            // it. The overload's result is ignored, and pIDInfo is returned either way.
            await CreateAsset(pIDInfo, pGeo, sFromNodeId, sToNodeId, rElevation, true, rArea);

            if (bLinkAppend == true && pSelectAssetList != null && pSelectAssetList.Count > 0)
            {
                // Only reached after the user chose Yes at the append prompt; the picked links'
                // from and to IDs are pointed at the new node.
                UpdateLinkFromToID(pIDInfo.AssetID, pSelectAssetList);
            }

            return pIDInfo;
        }

        public static void SystemSafety(FireflowOption pFireflowOption)
        {
        }

        /// <summary>
        /// The active asset's ID is used as the junction only when its type code is 3; otherwise
        /// the form's Init gets an empty string.
        /// </summary>
        public static void RunSystemCurve()
        {
            int nAssetType = 0;
            string sAssetId = "";
            string sJunctionId = "";

            if (DocWinProperty.Instance.GetActiveAsset(out nAssetType, out sAssetId))
            {
                if (nAssetType == 3)
                {
                    sJunctionId = sAssetId;
                }
            }

            frmSystemCurve frm = new frmSystemCurve();
            if (frm.Init(sJunctionId))
            {
                frm.ShowDialog();
            }
        }
        /// <summary>
        /// Same pattern as RunSystemCurve, except the active asset is used only when its type code
        /// is 0.
        /// </summary>
        public static void RunFFCapacityCurve()
        {
            int nAssetType = 0;
            string sAssetId = "";
            string sJunctionId = "";

            if (DocWinProperty.Instance.GetActiveAsset(out nAssetType, out sAssetId))
            {
                if (nAssetType == 0)
                {
                    sJunctionId = sAssetId;
                }
            }

            frmFireflowCapacityCurve frm = new frmFireflowCapacityCurve();
            if (frm.Init(sJunctionId))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// oData must be a boxed int. A null makes the unboxing throw NullReferenceException, and
        /// any other type throws InvalidCastException.
        /// </summary>
        public static async Task SilenceRunSimulation(object oData)
        {
            int nWikid = (int)oData;
            await RunWaterModel(false, false, false, nWikid, true);
        }

        public static void TwinBuilder()
        {
            TwinBuilder(null);
        }

        /// <summary>
        /// The callback runs only after Init succeeds and before the modal ShowDialog, so the
        /// caller can adjust the form before it appears.
        /// </summary>
        public static void TwinBuilder(Action<frmTwinBuilder>? onDialogReady)
        {
            frmTwinBuilder frm = new frmTwinBuilder();
            if (frm.Init())
            {
                onDialogReady?.Invoke(frm);

                frm.ShowDialog();
            }
        }

        public static void ImportGISNetwork()
        {
            frmImportGISNetwork frm = new frmImportGISNetwork();
            if (frm.Init())
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// frmRunMultipleScenarios.Init receives null; if it fails, the dialog is never shown.
        /// </summary>
        public static async void BatchRun()
        {
            frmRunMultipleScenarios frm = new frmRunMultipleScenarios();
            if (!frm.Init(null))
            {
                return;
            }
            frm.ShowDialog();
        }

        /// <summary>
        /// Returns only the Accepted flag. A fault after the run has been accepted is rethrown to
        /// the caller.
        /// </summary>
        public static bool RunModel()
        {
            return RunModelCore(throwOnAcceptedLaunchFault: true, ModelRunTerminalPresentation.NativeInteractive).Accepted;
        }

        /// <summary>
        /// The interactive terminal presentation is used by default.
        /// </summary>
        public static ModelRunLaunchResult RunModelObserved()
        {
            return RunModelObserved(ModelRunTerminalPresentation.NativeInteractive);
        }

        /// <summary>
        /// Returns the full launch result with the observation handle. A fault after acceptance is
        /// recorded in the observation instead of being thrown.
        /// </summary>
        public static ModelRunLaunchResult RunModelObserved(ModelRunTerminalPresentation terminalPresentation)
        {
            return RunModelCore(throwOnAcceptedLaunchFault: false, terminalPresentation);
        }

        /// <summary>
        /// Each rejection below returns a code and a message without opening any UI. The Water and
        /// sewer branches are identical except for the title, the error message and the DoWork
        /// handler.
        /// </summary>
        private static ModelRunLaunchResult RunModelCore(
            bool throwOnAcceptedLaunchFault,
            ModelRunTerminalPresentation terminalPresentation)
        {
            // A run counts as active when the worker's static flag is set or the service's
            // NativeWork is busy. A missing ModelService makes the null-conditional comparison
            // false, so it does not block the run.
            Boolean bRunning = m_bRunning || ModelService.GetInstance()?.NativeWork.IsBusy == true;
            if (bRunning)
                return ModelRunLaunchResult.Reject(
                    "modelRunAlreadyActive",
                    "A native model Run is already active.");

            if (AssetService.GetInstance() == null)
                return ModelRunLaunchResult.Reject(
                    "assetServiceUnavailable",
                    "The active AquaTwin asset service is unavailable.");

            CyneTra.Core.Info.AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return ModelRunLaunchResult.Reject(
                    "assetRegistrationUnavailable",
                    "The active AquaTwin asset registration is unavailable.");

            // The title suffix uses the project key plus ".aprx", reduced to its file name. For
            // example, a key of Projects\Net gives Net.aprx, and the scenario is read only when a
            // key exists.
            string sKey = "";
            string sMdbFile = "";
            string sScenario = "";
            if (ProjectService.GetInstance() != null)
            {
                sKey = ProjectService.GetInstance().GetProjectKey();
                if (!string.IsNullOrEmpty(sKey))
                {
                    sKey = sKey + ".aprx";
                    sMdbFile = System.IO.Path.GetFileName(sKey);
                    sScenario = pRegInfo.ActiveScenario;
                }
            }
            // Any category other than Water, WasteWater or StormWater is labelled "other".
            string sAssetCategory = pRegInfo.AssetCategory switch
            {
                AssetCategory.Water => "water",
                AssetCategory.WasteWater => "sewer",
                AssetCategory.StormWater => "storm",
                _ => "other"
            };

            if (pRegInfo.IsWater())
            {
                var pProgressInfo = new CyneTra.Core.Info.ProgressStatusInfo("Water Analysis Status")
                {
                    Cancelable = true
                };
                var observation = new ModelRunObservationState(
                    pProgressInfo,
                    sAssetCategory,
                    sScenario,
                    terminalPresentation: terminalPresentation);

                // The title gets the file and scenario only when both are non-empty.
                if (!String.IsNullOrEmpty(sMdbFile) && !String.IsNullOrEmpty(sScenario))
                {
                    pProgressInfo.DialogTitle = $"{pProgressInfo.DialogTitle} - {sMdbFile} - {sScenario}";
                }

                var frm = new frmCreateProgressStatus();
                // The handler is attached before Init and Show, so the worker calls it with this
                // run's progress info and observation.
                frm.BackgroundWorker.DoWork += (sender, args) => DoWorkWaterRun(sender, args, pProgressInfo, observation);

                try
                {
                    // A false Init returns a rejection from inside the try. Nothing has been
                    // published or shown at that point, so there is nothing to undo.
                    if (!frm.Init(pProgressInfo, true))
                        return ModelRunLaunchResult.Reject(
                            "nativeProgressInitializationRejected",
                            "The native Water Run progress workflow was not accepted.");

                    // The progress info is published before the form is shown. A worker that
                    // finishes without throwing sets it back to null.
                    CyneTra.Application.ModelService.GetInstance().ProgressStatusInfo = pProgressInfo;
                    frm.Show();
                    observation.CompleteLaunch();
                }
                catch (Exception)
                {
                    // A fault before the worker is busy or native work has started is a plain
                    // launch failure and always rethrows. Otherwise the launch is closed with a
                    // failure note, rethrown only when throwOnAcceptedLaunchFault is set, and else
                    // reported as accepted.
                    if (!frm.BackgroundWorker.IsBusy && !observation.NativeWorkStarted)
                        throw;

                    observation.CompleteLaunch("Native model Run launch failed after acceptance.");
                    if (throwOnAcceptedLaunchFault)
                        throw;
                }

                return ModelRunLaunchResult.Accept(observation.Handle);
            }
            else
            {
                // Sewer and storm runs use this branch, which follows the Water branch step for
                // step but uses the SWMM worker handler.
                var pProgressInfo = new CyneTra.Core.Info.ProgressStatusInfo("Sewer Analysis Status")
                {
                    Cancelable = true
                };
                var observation = new ModelRunObservationState(
                    pProgressInfo,
                    sAssetCategory,
                    sScenario,
                    terminalPresentation: terminalPresentation);

                if (!String.IsNullOrEmpty(sMdbFile) && !String.IsNullOrEmpty(sScenario))
                {
                    pProgressInfo.DialogTitle = $"{pProgressInfo.DialogTitle} - {sMdbFile} - {sScenario}";
                }

                var frm = new frmCreateProgressStatus();
                frm.BackgroundWorker.DoWork += (sender, args) => DoWorkSWMMRun(sender, args, pProgressInfo, observation);

                try
                {
                    if (!frm.Init(pProgressInfo, true))
                        return ModelRunLaunchResult.Reject(
                            "nativeProgressInitializationRejected",
                            "The native SWMM Run progress workflow was not accepted.");

                    CyneTra.Application.ModelService.GetInstance().ProgressStatusInfo = pProgressInfo;
                    frm.Show();
                    observation.CompleteLaunch();
                }
                catch (Exception)
                {
                    // Same rule as the Water branch: rethrow unconditionally only when native work
                    // never got going.
                    if (!frm.BackgroundWorker.IsBusy && !observation.NativeWorkStarted)
                        throw;

                    observation.CompleteLaunch("Native model Run launch failed after acceptance.");
                    if (throwOnAcceptedLaunchFault)
                        throw;
                }

                return ModelRunLaunchResult.Accept(observation.Handle);
            }
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread and waits for the async Water run by blocking on
        /// GetResult. nativeResult stays null if the core throws, and CompleteNative reports that.
        /// </summary>
        private static void DoWorkWaterRun(
            object sender,
            System.ComponentModel.DoWorkEventArgs e,
            CyneTra.Core.Info.ProgressStatusInfo pProgressInfo,
            ModelRunObservationState observation)
        {
            bool? nativeResult = null;
            bool completedWithWarning = false;
            string warningSummary = null;
            string workerFailureSummary = null;
            // m_bRunning is set before anything can fail, and the finally block always clears it.
            // That lets RunModelCore reject overlapping runs for as long as this handler is
            // running.
            m_bRunning = true;
            observation.MarkRunning();
            try
            {
                System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;
                // The worker and its event args are stored on the shared progress info, where the
                // core run can reach them.
                pProgressInfo.Worker = worker;
                pProgressInfo.WorkEventArgs = e;

                bool bSuccess = RunWaterModelCore(
                    observation.TerminalPresentation,
                    false, false, false, 
                    0, false, false, false, false, false, false, false, false, -1, null, false, null, false, pProgressInfo).GetAwaiter().GetResult();
                nativeResult = bSuccess;

                if (bSuccess)
                {
                    // Warning details are collected only when the run succeeded; a failed run
                    // reports no warning.
                    completedWithWarning = pProgressInfo.CompletedWithWarning;
                    warningSummary = pProgressInfo.WarningSummary;

                    // The model tree, time controls, twin data and colour map are refreshed
                    // through the dispatcher because this code runs on the worker thread. The
                    // colour map is redrawn only when auto refresh is on.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        CyneTra.AssetModule.DocWinData.Instance.UpdateModelTree();
                        CyneTra.AssetModule.DocWinData.Instance.UpdateTimeControls();

                        if (CyneTra.AssetModule.DocWinProperty.Instance != null)
                        {
                            CyneTra.AssetModule.DocWinProperty.Instance.RefreshTwinData();
                        }

                        CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
                        if (pRegInfo != null && pRegInfo.MapDisplayAutoRefresh == true)
                        {
                            RefreshColorMap(true);
                        }
                    });
                }

                CyneTra.Application.ModelService.GetInstance().ProgressStatusInfo = null;
            }
            catch (Exception ex)
            {
                // The message is kept for CompleteNative, and the exception is rethrown so it
                // still reaches the BackgroundWorker's completion.
                workerFailureSummary = ex.Message;
                throw;
            }
            finally
            {
                // The flag is cleared and the observation completed even when the run throws, so
                // the next launch is not refused.
                m_bRunning = false;
                observation.CompleteNative(
                    nativeResult,
                    completedWithWarning,
                    warningSummary,
                    workerFailureSummary);
            }
        }

        /// <summary>
        /// Mirrors DoWorkWaterRun for SWMM, except that no warning state is passed to
        /// CompleteNative.
        /// </summary>
        private static void DoWorkSWMMRun(
            object sender,
            System.ComponentModel.DoWorkEventArgs e,
            CyneTra.Core.Info.ProgressStatusInfo pProgressInfo,
            ModelRunObservationState observation)
        {
            bool? nativeResult = null;
            string workerFailureSummary = null;
            m_bRunning = true;
            observation.MarkRunning();
            try
            {
                System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;
                pProgressInfo.Worker = worker;
                pProgressInfo.WorkEventArgs = e;

                // Passes work ID 0 and no temperature, 2D or outage inputs, using the terminal
                // presentation chosen at launch.
                bool bSuccess = RunSWMMModelCore(0, false, null, null, null, "", pProgressInfo, observation.TerminalPresentation).GetAwaiter().GetResult();
                nativeResult = bSuccess;

                if (bSuccess)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        CyneTra.AssetModule.DocWinData.Instance.UpdateModelTree();
                        CyneTra.AssetModule.DocWinData.Instance.UpdateTimeControls();

                        if (CyneTra.AssetModule.DocWinProperty.Instance != null)
                        {
                            CyneTra.AssetModule.DocWinProperty.Instance.RefreshTwinData();
                        }

                        CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
                        if (pRegInfo != null && pRegInfo.MapDisplayAutoRefresh == true)
                        {
                            RefreshColorMap(true);
                        }
                    });
                }
                // This reset is skipped when the core throws, so ModelService keeps the progress
                // info from the failed run.
                CyneTra.Application.ModelService.GetInstance().ProgressStatusInfo = null;
            }
            catch (Exception ex)
            {
                workerFailureSummary = ex.Message;
                throw;
            }
            finally
            {
                m_bRunning = false;
                observation.CompleteNative(nativeResult, false, null, workerFailureSummary);
            }
        }

        /// <summary>
        /// Public entry point for direct SWMM runs, which always use the interactive terminal
        /// presentation.
        /// </summary>
        public static Task<bool> RunSWMMModel(int nWKid = 0, Boolean bSilenceRun = false, 
            CyneTra.Core.Info.TemperatureModelInfo? pTempModelInfo = null, CyneTra.Core.Info.TwoDAreaInfo? p2DAreaInfo = null,
            CyneTra.Core.Info.SWMMOutageInfo? pOutageInfo = null, string s2DModelName = "",
            CyneTra.Core.Info.ProgressStatusInfo? pProgressStatusInfo = null)
        {
            return RunSWMMModelCore(
                nWKid,
                bSilenceRun,
                pTempModelInfo,
                p2DAreaInfo,
                pOutageInfo,
                s2DModelName,
                pProgressStatusInfo,
                ModelRunTerminalPresentation.NativeInteractive);
        }
    }
}
