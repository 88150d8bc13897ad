/*
 * Creates model assets, launches the analysis dialogs, runs water and sewer simulations, and
 * builds an outage input section for the water model. CreateAsset can insert a junction into an
 * existing pipe: it shortens the old pipe, creates a second pipe for the remainder, and gives the
 * new node an elevation interpolated from the pipe's two ends. RunModel opens a non-modal progress
 * form whose background worker calls DoWorkWaterRun or DoWorkSWMMRun. It stores a
 * ProgressStatusInfo in ModelService before the form is shown, so the worker and RunSWMMModel can
 * read it. The m_bRunning flag, set and cleared by the worker handlers, makes RunModel refuse to
 * start while a run is in progress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

using Newtonsoft.Json;

using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;

using Prism.Modularity;

using CyneTra.Core.Info;
using CyneTra.Core.Common;
using CyneTra.AssetModule;
using CyneTra.AssetModule.Utl;
using CyneTra.Application;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        #region Create Asset

        /// <summary>
        /// Returns the AssetInfo that was created, or null when the user cancels or a check fails.
        /// With the default arguments a pipe request has "" as both end nodes, so 39 rejects it;
        /// callers must pass two distinct node IDs for pipes.
        /// </summary>
        public static async Task<AssetInfo> CreateAsset(AssetIDType nIDType, Geometry pGeo, string sFromNodeId ="", 
                                                        string sToNodeId ="", bool bAutoID = false, double rArea = -1)
        {
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;
            if (nIDType == AssetIDType.Pipe)
            {
                if (sFromNodeId == sToNodeId)
                {
                    ServiceModule.ShowMsg("Invalid starting and ending nodes.", MessageCategory.Error);
                    return null;
                }
            }
            #region Check and Split Pipe
            // A split or append is considered only for a junction placed by hand (bAutoID false)
            // in a native digital twin. Auto-ID calls never reach the split logic, so their
            // elevation stays 0.
            bool bPotensialPipeSplit = nIDType == AssetIDType.Junction && !bAutoID;
            if (bPotensialPipeSplit)
            {
                bPotensialPipeSplit = await GISTools.IsNativeDigitalTwinAsync();
            }
            bool bPipeSplit = false;
            bool bLinkAppend = false;
            double rElevation = 0;
            AssetInfo pSelectAsset = null;
            List<AssetInfo> pSelectAssetList = null;
            if (bPotensialPipeSplit)
            {
                // If a junction already exists here, a Yes answer continues without looking for
                // pipes. pSelectAssetList then stays null, and neither a split nor an append
                // happens.
                var pNodeAsset = await CyneTra.AssetModule.AssetModule.SelectAsset(AssetIDType.Junction,pGeo, false);
                if (pNodeAsset != null)
                {
                    var pResult = System.Windows.Forms.MessageBox.Show("There is already a node at the selected location. Do you want to continue?", "Insert Node", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                    if (pResult != DialogResult.Yes)
                    {
                        return null;
                    }
                }
                else
                {
                    pSelectAssetList = await SelectionTools.SelectAssets(AssetIDType.Pipe, pGeo, false, true, false, false, false, false);
                    if (pSelectAssetList != null)
                    {
                        // If any selected link has a NodePosition of 0 or more, the user is
                        // offered the append choice for all of the selected links. Otherwise only
                        // the first selected asset with the pipe asset type is offered for
                        // splitting.
                        if (pSelectAssetList.Any(p => (int)p.NodePosition > -1))
                        {
                            string sMessage = "Do you want to append a node to the selected link(s)?";
                            sMessage += Environment.NewLine;
                            sMessage += Environment.NewLine;
                            sMessage += "Please select one of the following options.";

                            ConfirmationInfo pConfirmInfo = new ConfirmationInfo();
                            pConfirmInfo.Title = "Append Node";
                            pConfirmInfo.Message = sMessage;
                            pConfirmInfo.YesText = "Append node to the selected link(s)";
                            pConfirmInfo.NoText = "Add the node without appending it to the link(s)";
                            pConfirmInfo.CancelText = "Cancel node appending";

                            // Cancel aborts the whole creation. No keeps bLinkAppend false, and
                            // the node is still created on its own.
                            var pResult = CommonUtl.GetConfirmation(pConfirmInfo);
                            if (pResult == ConfirmResult.Cancel)
                            {
                                return null;
                            }
                            if (pResult == ConfirmResult.Yes)
                            {
                                bLinkAppend = true;
                            }
                        }
                        else
                        {
                            pSelectAsset = pSelectAssetList.FirstOrDefault(p => p.AssetType == pRegInfo.GetPipeAssetType());
                            if (pSelectAsset != null)
                            {
                                string sMessage = "Do you want to insert a node and split pipe " + pSelectAsset.AssetID + "?";
                                sMessage += Environment.NewLine;
                                sMessage += Environment.NewLine;
                                sMessage += "Please select one of the following options.";

                                ConfirmationInfo pConfirmInfo = new ConfirmationInfo();
                                pConfirmInfo.Title = "Insert Node";
                                pConfirmInfo.Message = sMessage;
                                pConfirmInfo.YesText = "Insert node and split pipe " + pSelectAsset.AssetID;
                                pConfirmInfo.NoText = "Add the node without splitting the pipe";
                                pConfirmInfo.CancelText = "Cancel node insertion";

                                // As with the append prompt, only Yes sets the split flag. No
                                // still creates a stand-alone node.
                                var pResult = CommonUtl.GetConfirmation(pConfirmInfo);
                                if (pResult == ConfirmResult.Cancel)
                                {
                                    return null;
                                }
                                if (pResult == ConfirmResult.Yes)
                                {
                                    bPipeSplit = true;
                                }

                            }
                        }
                    }

                }
            }
            #endregion
            AssetInfo pIDInfo = new AssetInfo(nIDType);
            // In the auto-ID path the geometry decides the asset type, not nIDType. A MapPoint
            // gets the junction type, a Polyline gets the pipe type, and any other geometry
            // returns null before an ID is consumed.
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
               // The manual path fills pIDInfo through the dialog. The split below relies on the
               // dialog having set pIDInfo.AssetID, because that ID becomes the end node of both
               // pipe halves.
               var frm = new frmCreateAsset();
               if (!frm.Init(pIDInfo, pRegInfo.IsWater())) return null;
               // The form is shown modally on the WPF UI thread and owned by the main window's
               // handle, wrapped as a WinForms owner.
               System.Windows.Application.Current.Dispatcher.Invoke(() =>
               {
                    Window wnd = System.Windows.Application.Current.MainWindow;
                    System.Windows.Interop.WindowInteropHelper x = (new System.Windows.Interop.WindowInteropHelper(wnd));
                    // Need to make sure the dialog has the correct z-order
                    frm.Shown += (s, e) => frm.Activate();

                    frm.ShowDialog(new CyneTra.AssetModule.Win32Window(x.Handle));
               });
                if (!frm.m_bOK) return null;
            }
            #region Pipe Split
            if(bPipeSplit)
            {
                object pSplitPipe = null;
                string sFromID = "", sToID = "";
                double rElvFrom = 0, rElvTo = 0;
                // The end nodes and their elevations come from the loaded model, not from GIS.
                // Water uses node elevations; sewer uses invert elevations of the conduit's nodes.
                if (pRegInfo.IsWater())
                {
                    var pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                    if (pModelInfo != null)
                    {
                        var pAsset = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == pSelectAsset.AssetID);
                        if (pAsset != null)
                        {
                            sFromID = pAsset.FromNodeId;
                            sToID = pAsset.ToNodeId;
                            rElvFrom = pModelInfo.GetNodeElevation(sFromID);
                            rElvTo = pModelInfo.GetNodeElevation(sToID);
                            // Serializing and then deserializing gives a new Pipe object with the
                            // old pipe's properties. That object is passed on as the template for
                            // the second half.
                            pSplitPipe = JsonConvert.DeserializeObject<CyneTra.Core.Water.Pipe>(JsonConvert.SerializeObject(pAsset));
                        }
                    }
                }
                else
                {
                    var pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                    if (pModelInfo != null)
                    {
                        var pAsset = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == pSelectAsset.AssetID);
                        if (pAsset != null)
                        {
                            sFromID = pAsset.FromNodeId;
                            sToID = pAsset.ToNodeId;
                            rElvFrom = pModelInfo.GetNodeInvertElevation(sFromID);
                            rElvTo = pModelInfo.GetNodeInvertElevation(sToID);
                            pSplitPipe = JsonConvert.DeserializeObject<CyneTra.Core.SWMM.Conduit>(JsonConvert.SerializeObject(pAsset));
                        }
                    }
                }

                // Empty end IDs mean that no model is loaded or that the pipe is not in it.
                // Nothing has been edited yet, so returning here leaves the network unchanged.
                if (string.IsNullOrEmpty(sFromID) || string.IsNullOrEmpty(sToID))
                {
                    ServiceModule.ShowMsg("Pipe " + pSelectAsset.AssetID+" is not properly connected.", MessageCategory.Error);
                    return null;
                }
                Polyline pLine1 = null, pLine2 = null;
                // The length of the original pipe is used as the divisor for the interpolation
                // below.
                double rLength = GeometryEngine.Instance.Length((Polyline)pSelectAsset.GetGeometry());
                bool bValid = GISTools.SplitAtPoint((Polyline)pSelectAsset.GetGeometry(), (MapPoint)pGeo, out pLine1, out pLine2);
                if (!bValid) return null;
                if(rLength>0)
                {
                    var rLen1 = GeometryEngine.Instance.Length(pLine1);
                    var rLen2 = GeometryEngine.Instance.Length(pLine2);
                    //Linear Interpolation
                    rElevation = (rLen2 * rElvFrom + rLen1 * rElvTo) / rLength;
                }
                else
                {
                    // A zero-length pipe would divide by zero, so the plain average of both ends
                    // is used instead.
                    rElevation = (rElvFrom + rElvTo) / 2;
                }
                rElevation = Math.Round(rElevation, 2);
                // The existing pipe keeps its ID and its from-node but now ends at the new node's
                // ID. That node is created only at 249.
                await GISTools.UpdateAssetGeometry(new AssetInfo()
                {
                    AssetID = pSelectAsset.AssetID,
                    AssetType = pSelectAsset.AssetType
                }, pLine1, sFromID, pIDInfo.AssetID);
                // The old feature is read again after the geometry update, and its attribute row
                // is then read inside QueuedTask.Run. The new pipe half can then inherit the GIS
                // field values.
                var pOldFeature = await CyneTra.AssetModule.AssetModule.SelectAssetByID(CyneTra.Application.AssetService.GetInstance().AssetRegInfo.GetPipeAssetType(), pSelectAsset.AssetID, false, false);
                Dictionary<string, object> pGISDataFields = null;
                if (pOldFeature != null)
                {
                    await QueuedTask.Run(() =>
                    {
                        pGISDataFields = LayerWrapper.GetRowData(pOldFeature);
                    });
                }               
                // The second half gets a fresh ID of the same asset type and runs from the new
                // node to the old to-node. The copied model object and GIS fields are passed along
                // with it.
                await CreateAsset(new AssetInfo(AssetIDType.Pipe)
                {
                    AssetType = pSelectAsset.AssetType,
                    AssetID = ModelWrapper.GetNextID(pSelectAsset.AssetType, true)
                }, pLine2, pIDInfo.AssetID, sToID, 0, false, -1, pSplitPipe, pGISDataFields);
            }

            #endregion
            // The node is created last, with the interpolated elevation when a split happened and
            // 0 otherwise.
            await CreateAsset(pIDInfo, pGeo, sFromNodeId, sToNodeId, rElevation, true, rArea);
            // Only when the user chose to append are the selected links re-pointed to the new
            // node's ID.
            if(bLinkAppend && pSelectAssetList != null && pSelectAssetList.Count>0)
                UpdateLinkFromToID(pIDInfo.AssetID, pSelectAssetList);
            return pIDInfo;
        }

        #endregion

        #region Model

        public static void SystemSafety(CyneTra.Core.Water.FireflowOption pFireflowOption)
        {
        }
        #endregion

        #region System Curve
        /// <summary>
        /// The active asset's ID is passed as the pipe name only when its type code is 3. Otherwise
        /// Init receives an empty name, and the dialog opens only if Init succeeds.
        /// </summary>
        public static void RunSystemCurve()
        {
            int nAssetType = 0;
            string assetID = "";
            string pipeName = "";

            if (DocWinProperty.Instance.GetActiveAsset(out nAssetType, out assetID))
            {
                if (nAssetType == 3)
                {
                    pipeName = assetID;
                }
            }
            var frm = new frmSystemCurve();
            if (frm.Init(pipeName))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Same pattern as RunSystemCurve, with type code 0 selecting the junction that fills
        /// junctionName.
        /// </summary>
        public static void RunFFCapacityCurve()
        {
            int nAssetType = 0;
            string assetID = "";
            string junctionName = "";

            if (DocWinProperty.Instance.GetActiveAsset(out nAssetType, out assetID))
            {
                if (nAssetType == 0)
                {
                    junctionName = assetID;
                }
            }
            var frm = new frmFireflowCapacityCurve();
            if (frm.Init(junctionName))
            {
                frm.ShowDialog();
            }
        }
        #endregion

        #region Run Silence Model
        /// <summary>
        /// oData must be a boxed int holding the WKID; any other object makes the cast throw
        /// InvalidCastException. The run goes straight to RunWaterModel without the progress form
        /// or the m_bRunning guard.
        /// </summary>
        public static async Task SilenceRunSimulation(object oData)
        {
            int nWikid = (int)oData;
            await RunWaterModel(false, false, false, nWikid, true);
            
        }

        #endregion
        /// <summary>
        /// Shows the form modally only when Init succeeds.
        /// </summary>
        public static void TwinBuilder()
        {
            var frm = new frmTwinBuilder();
            if (frm.Init())
            {
                ((Form)frm).ShowDialog();
            }
        }

        public static void ImportGISNetwork()
        {
            var frm = new frmImportGISNetwork();
            if (frm.Init())
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// The scenario form is initialised with null and shown modally; a failed Init returns
        /// without showing anything.
        /// </summary>
        public static async void BatchRun()
        {
            var frm = new frmRunMultipleScenarios();
            if (!frm.Init(null)) return;
            frm.ShowDialog();
        }

        /// <summary>
        /// Returns true once the progress form is shown, not when the run finishes. The form is
        /// non-modal, and its worker does the run.
        /// </summary>
        public static bool RunModel()
        {
            if (m_bRunning) return false;
            if (CyneTra.Application.AssetService.GetInstance() == null) return false;
            var pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;
            string sProject = "";
            string sProjName = "";
            string sScenario = "";
            if (CyneTra.Application.ProjectService.GetInstance() != null)
            {
                // The project key gets ".aprx" appended so that Path.GetFileName gives the project
                // file name for the title. Example: key "C:\Proj\Net" gives "Net.aprx".
                sProject = CyneTra.Application.ProjectService.GetInstance().GetProjectKey();
                if (!string.IsNullOrEmpty(sProject))
                {
                    sProject += ".aprx";
                    sProjName = Path.GetFileName(sProject);
                    sScenario = pRegInfo.ActiveScenario;
                }
            }
            if (pRegInfo.IsWater())
            {
                ProgressStatusInfo pStatusInfo = new ProgressStatusInfo("Water Analysis Status");
                pStatusInfo.Cancelable = true;
                // The project and scenario are added to the title only when both are known, e.g.
                // "Water Analysis Status - Net.aprx - Base".
                if (!string.IsNullOrEmpty(sProjName) && !string.IsNullOrEmpty(sScenario)) pStatusInfo.DialogTitle += " - " + sProjName + " - " + sScenario;
                var frm = new CyneTra.AssetModule.frmCreateProgressStatus();
                frm.BackgroundWorker.DoWork += DoWorkWaterRun;
                if (!frm.Init(pStatusInfo, true)) return false;
                // The status info is published before Show, so the worker and RunSWMMModel's
                // cancel check find it in ModelService.
                CyneTra.Application.ModelService.GetInstance().ProgressStatusInfo = pStatusInfo;
                ((Control)frm).Show();
            }
            else
            {
                ProgressStatusInfo pStatusInfo = new ProgressStatusInfo("Sewer Analysis Status");
                pStatusInfo.Cancelable = true;
                if (!string.IsNullOrEmpty(sProjName) && !string.IsNullOrEmpty(sScenario)) pStatusInfo.DialogTitle += " - " + sProjName + " - " + sScenario;
                var frm = new CyneTra.AssetModule.frmCreateProgressStatus();
                frm.BackgroundWorker.DoWork += DoWorkSWMMRun;
                if (!frm.Init(pStatusInfo, true)) return false;
                CyneTra.Application.ModelService.GetInstance().ProgressStatusInfo = pStatusInfo;
                ((Control)frm).Show();
            };
            return true; 
        }
        /// <summary>
        /// DoWork waits for the run, so the worker completes only when the model run has really
        /// finished, and the finally block then clears the running flag.
        /// </summary>
        private static void DoWorkWaterRun(object sender, DoWorkEventArgs e)
        {
            // The flag is set on the worker thread; the finally block below clears it even if the
            // run throws.
            m_bRunning = true;
            try
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                CyneTra.Application.ModelService.GetInstance().ProgressStatusInfo.Worker = worker;
                CyneTra.Application.ModelService.GetInstance().ProgressStatusInfo.WorkEventArgs = e;
                // GetResult blocks the worker thread until the asynchronous water run completes.
                if (RunWaterModel().GetAwaiter().GetResult())
                {
                    // Tree, time controls, twin data and the color map belong to the UI, so they
                    // are refreshed through the dispatcher, and only after a successful run.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        DocWinData.Instance.UpdateModelTree();
                        DocWinData.Instance.UpdateTimeControls();
                        if (DocWinProperty.Instance != null)
                        {
                            DocWinProperty.Instance.RefreshTwinData();
                        }
                        Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
                        if(pRegInfo != null && pRegInfo.MapDisplayAutoRefresh)
                        {
                            RefreshColorMap(true);

                        }

                    });
                }
                // This line runs only when nothing has thrown. After an exception the status info
                // stays set while the flag is still cleared in finally.
                CyneTra.Application.ModelService.GetInstance().ProgressStatusInfo = null;
            }
            finally
            {
                m_bRunning = false;
            }
        }

        /// <summary>
        /// Mirrors DoWorkWaterRun but drives RunSWMMModel. The UI refresh and the cleanup follow
        /// the same order.
        /// </summary>
        private static void DoWorkSWMMRun(object sender, DoWorkEventArgs e)
        {
            m_bRunning = true;
            try
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                CyneTra.Application.ModelService.GetInstance().ProgressStatusInfo.Worker = worker;
                CyneTra.Application.ModelService.GetInstance().ProgressStatusInfo.WorkEventArgs = e;
                if (RunSWMMModel().GetAwaiter().GetResult())
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        DocWinData.Instance.UpdateModelTree();
                        DocWinData.Instance.UpdateTimeControls();
                        if (DocWinProperty.Instance != null)
                        {
                            DocWinProperty.Instance.RefreshTwinData();
                        }
                        Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
                        if (pRegInfo != null && pRegInfo.MapDisplayAutoRefresh)
                        {
                            RefreshColorMap(true);

                        }

                    });
                }
                CyneTra.Application.ModelService.GetInstance().ProgressStatusInfo = null;
            }
            finally
            {
                m_bRunning = false;
            }
        }
        /// <summary>
        /// Returns true only when the engine run succeeds. Every early return happens before the
        /// wait cursor is set, and exceptions are caught and reported, so the cursor is reset at
        /// 610 on every later path.
        /// </summary>
        public static async Task<bool> RunSWMMModel(int nWKid =0, bool bSilenceRun = false, 
            TemperatureModelInfo pTempModelInfo = null,
            TwoDAreaInfo p2DAreaInfo = null,
            SWMMOutageInfo pOutageInfo = null)
        {
            Core.Info.AssetRegInfo pAssetRegInfo = null;
            bool bResult = false;
            try
            {
                if (CyneTra.Application.AssetService.GetInstance() == null) return false;
                if (!CyneTra.Application.AppService.GetInstance().HasSWMMEngineDllLoaded())
                {
                    ServiceModule.ShowMsg("Error: sewer engine dll hasn't been loaded.", MessageCategory.Error);
                    return false;
                }
                pAssetRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
                string sScenario = pAssetRegInfo.ActiveScenario;
                string sInpFile = CyneTra.Application.AssetService.GetInstance().GetModelPath(sScenario, true);
                if (string.IsNullOrEmpty(sInpFile))
                {
                    // An empty or "BASE" scenario with no input path means the project has no
                    // model at all. A named scenario means only that scenario's input file is
                    // missing.
                    if (string.IsNullOrEmpty(sScenario) || sScenario.ToUpper() == "BASE") ServiceModule.ShowMsg("The project is not associated with any model.", MessageCategory.Error);
                    else ServiceModule.ShowMsg("Could not find the associated input file for scenario '" + sScenario + "'.", MessageCategory.Error);
                    return bResult;
                }
                // Without regeneration the existing INP file is run as it is, so it must already
                // exist.
                if (!pAssetRegInfo.RegenerateInput)
                {
                    if (!System.IO.File.Exists(sInpFile))
                    {
                        ServiceModule.ShowMsg("File '" + sInpFile+ "' doesn't exist. To create an input file, please turn on option 'Re-generate input file before model run' on Digital Twin Options dialog box.", MessageCategory.Error);
                        return bResult;
                    }
                }
                string sScnText = sScenario;
                if (string.IsNullOrEmpty(sScnText)) sScnText = "Base";
                if (bSilenceRun)
                {
                    ServiceModule.ShowMsg("Running simulation of scenario '" + sScnText + "'...", MessageCategory.Error);
                }

                string sErrMessage = "";
                CyneTra.Core.SWMM.SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                bool bReReadModelInfo = true;
                if (pModelInfo != null)
                {
                    string sRunFile = CyneTra.Application.AssetService.GetInstance().GetModelRunPath(sScenario, true);
                    if (!System.IO.File.Exists(sRunFile))
                    {
                        bReReadModelInfo = true;
                    }
                    else
                    {
                        if (!pModelInfo.IsModelEmpty())
                        {
                            bReReadModelInfo = false;
                        }
                    }
                }

                // The cached model info is used unless it is missing or empty. In that case it is
                // read again from the INP file, and a read failure ends the run.
                if ((pModelInfo == null || pModelInfo.IsModelEmpty()) && System.IO.File.Exists(sInpFile))
                {
                    pModelInfo = CyneTra.Core.SWMM.SWMMModelInfo.GetSWMMModelInfo(sInpFile, ref sErrMessage);
                    if (pModelInfo == null)
                    {
                        ServiceModule.ShowMsg(sErrMessage, MessageCategory.Error);
                        return false;
                    }
                }
                if (pModelInfo != null)
                {
                    if (!pModelInfo.ValidateModel(ref sErrMessage))
                    {
                        ServiceModule.ShowMsg(sErrMessage, MessageCategory.Error);
                        return false;
                    }
                }

                // Temperature, 2D or outage data forces regeneration even when the RegenerateInput
                // option is off, because these are passed only to the regenerating save. Without
                // any of them the scenario data is saved without regeneration.
                if ((pAssetRegInfo.RegenerateInput || pTempModelInfo != null|| p2DAreaInfo!=null) || pOutageInfo !=null)
                {
                    if (!CyneTra.Application.AssetService.GetInstance().SaveActiveScenarioData(true, null, null, null, -1, pTempModelInfo, p2DAreaInfo,false,null, pOutageInfo))
                    {
                        ServiceModule.ShowMsg("Could not create INP file '" + sInpFile + "'.", MessageCategory.Error);
                        return false;
                    }

                }
                else
                {
                    CyneTra.Application.AssetService.GetInstance().SaveActiveScenarioData(false, null, null, null, -1, null, null, false,null, null);
                }

                string sOutputFile = CyneTra.Application.AssetService.GetInstance().GetModelOutputPath(sScenario, "", true);
                string s2DDirectory ="";
                int nRainOnMesh = 1;
                if (p2DAreaInfo != null)
                {
                    // The 2D directory always comes from the "Base" scenario. Rain on mesh is 1
                    // when the 2D area enables it, 0 when it does not, and stays at its default of
                    // 1 when there is no 2D area.
                    s2DDirectory = CyneTra.Application.AssetService.GetInstance().Get2DModelDirectory("Base");
                    nRainOnMesh = p2DAreaInfo.Rain2D?1:0;
                }
                // SWEEP is used unless the model's general simulation options specify a
                // steady-state type.
                CyneTra.Core.SWMM.SteadyStateType pSteadyStateType = CyneTra.Core.SWMM.SteadyStateType.SWEEP;
                if (pModelInfo != null && pModelInfo.OptionSimulation != null && pModelInfo.OptionSimulation.OptionGeneral != null)
                {
                    pSteadyStateType = pModelInfo.OptionSimulation.OptionGeneral.SteadyStateType;
                }
                Cursor.Current = Cursors.WaitCursor;
                if (CyneTra.Application.ModelService.GetInstance().RunSWMMModel(sInpFile, sOutputFile, s2DDirectory, nRainOnMesh, pSteadyStateType))
                {
                    // The results are read into the model info in this order: network index,
                    // peaking reset, output summary, design capacity. The updated info is then
                    // stored back in ModelService.
                    pModelInfo.PopulateNetworkIndex(sOutputFile, ref sErrMessage);
                    pModelInfo.ResetPeakingResults();
                    pModelInfo.ReadOutputSummary(sOutputFile, ref sErrMessage, pAssetRegInfo.FlowPrecision, pAssetRegInfo.OutputPrecision, pAssetRegInfo.SWMMUnitInfos);
                    pModelInfo.UpdateDesignCapacity(pAssetRegInfo.MaxDD, pAssetRegInfo.ConduitCapacities, pAssetRegInfo.FlowPrecision, pAssetRegInfo.SWMMUnitInfos);
                    CyneTra.Application.ModelService.GetInstance().SWMMModelInfo = pModelInfo;

                    string outfile = "";
                    string sProjectPath = CyneTra.Application.AssetService.GetInstance().GetAssetDataPath(true);
                    if (string.IsNullOrEmpty(sScenario) || sScenario.ToUpper() == "BASE")
                    {
                        outfile = sProjectPath + "\\Base.run";
                    }
                    else
                    {
                        outfile = sProjectPath + "\\" + sScenario + "\\model.run";
                    }
                    // A WKID greater than 0 from the caller takes priority; otherwise the map's
                    // spatial reference is used.
                    if (nWKid > 0) CyneTra.Application.ModelService.GetInstance().SWMMModelInfo.WKid = nWKid;
                    else CyneTra.Application.ModelService.GetInstance().SWMMModelInfo.WKid = await GISTools.GetSpatialReferenceWkidAsync();
                    CyneTra.Application.AssetService.GetInstance().SaveActiveScenarioData(false, null, null, null, -1, null,null, false, null, null, null);
                    if (!bSilenceRun) {
                        var pStatusInfo = CyneTra.Application.ModelService.GetInstance().ProgressStatusInfo;
                        // A cancelled run still counts as successful; the user is told that
                        // partial results can be viewed.
                        if (pStatusInfo != null && pStatusInfo.Canceled) System.Windows.Forms.MessageBox.Show("The simulation run was interrupted. You can still view the results up to the point you stopped the simulation.", "Run Status", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly);
                        else System.Windows.Forms.MessageBox.Show("Run was successful.", "Run Status", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly);
                    }
                    else ServiceModule.ShowMsg("Run was successful on scenario '" + sScnText + "'.", MessageCategory.Error);
                    bResult = true;
                }
                else
                {
                    if (!bSilenceRun)
                    {
                        // With a progress dialog present the failure is reported through
                        // ServiceModule; otherwise a message box is shown.
                        var pStatusInfo = CyneTra.Application.ModelService.GetInstance().ProgressStatusInfo;
                        if (pStatusInfo != null)
                        {
                            ServiceModule.ShowMsg("Run failed.", MessageCategory.Error);
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show("Run failed.","Run Status");
                        }
                    }
                    else ServiceModule.ShowMsg("Run failed on scenario '" + sScnText + "'.", MessageCategory.Error);
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Error on model run. " + ex.Message, MessageCategory.Error);
            }
            Cursor.Current = Cursors.Default;
            return bResult;
        }

        /// <summary>
        /// Returns null when there is no water model or asset registry. A missing OutageInfo is
        /// created and stored on the registry, so later reads see the defaults.
        /// </summary>
        public static StringBuilder GetOutageInpSection()
        {
            var pModelinfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (pModelinfo == null) return null;
            var pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;
            if(pRegInfo.OutageInfo ==null) pRegInfo.OutageInfo = new OutageInfo();
            var pOutageInfo = pRegInfo.OutageInfo;
            StringBuilder sbResult = new StringBuilder();
            string sRecord = "";
            // One outage start time, in hours, is shared by every pump record.
            double rHour = Core.Utl.ModelUtl.GetHours(pOutageInfo.OutageTime);
            sbResult.AppendLine("[OUTAGE]");

            // The pump records come first. A single "ALL" line is written when pump selection is
            // off or no selection ID is given, e.g. "ALL\t2.5\t4" for a time of 2.5 and a duration
            // of 4.
            if (!pOutageInfo.PumpSelection || string.IsNullOrWhiteSpace(pOutageInfo.PumpSelectionID))
            {
                sRecord = string.Format("{0}\t{1}\t{2}", "ALL", rHour, pOutageInfo.Duration);
                sbResult.AppendLine(sRecord);
            }
            else
            {
                // Otherwise one line is written per model pump whose ID is in the selection, in
                // model order. Selected IDs that are not in the model are dropped, and a missing
                // selection writes no pump line at all.
                SelectionInfo pSelInfo = CyneTra.Application.AssetService.GetInstance().GetSelectionInfo(pOutageInfo.PumpSelectionID);
                if(pSelInfo != null)
                {
                    var sAssetIDs = pSelInfo.GetAssetIDs(3);
                    if(sAssetIDs!=null && pModelinfo.Pumps!=null)
                    {
                        foreach (var item in pModelinfo.Pumps)
                        {
                            if (!sAssetIDs.Contains(item.AssetId)) continue;
                            sRecord = string.Format("{0}\t{1}\t{2}", item.AssetId, rHour, pOutageInfo.Duration);
                            sbResult.AppendLine(sRecord);
                        }
                    }
                }
            }
            // The pressure records follow the same rule: one "ALL" line with the minimum pressure,
            // or one line per selected junction found in the model.
            if (!pOutageInfo.NodeSelection || string.IsNullOrWhiteSpace(pOutageInfo.NodeSelectionID))
            {
                sRecord = string.Format("{0}\t{1}", "ALL", pOutageInfo.MinPressure);
                sbResult.AppendLine(sRecord);
            }
            else
            {
                SelectionInfo pSelInfo = CyneTra.Application.AssetService.GetInstance().GetSelectionInfo(pOutageInfo.NodeSelectionID);
                if (pSelInfo != null)
                {
                    var sAssetIDs = pSelInfo.GetAssetIDs(0);
                    if (sAssetIDs != null && pModelinfo.Junctions != null)
                    {
                        foreach (var item in pModelinfo.Junctions)
                        {
                            if (!sAssetIDs.Contains(item.AssetId)) continue;
                            sRecord = string.Format("{0}\t{1}", item.AssetId, pOutageInfo.MinPressure);
                            sbResult.AppendLine(sRecord);
                        }
                    }
                }
            }
            return sbResult;
        }
    }
}
