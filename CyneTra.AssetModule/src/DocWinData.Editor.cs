/*
 * Adds the dialog-driven create, edit and clone flows to the tree panel for MSX models, UDF zones,
 * RDII calibration and sensitivity sets, surge and ATLive models, asset analysis scenarios and
 * defect code standards. Most flows follow the same path: a name dialog fills an AssetNameInfo,
 * the flow stops unless the dialog's m_bOK is set and the name is non-empty, and a type-specific
 * editor form is then shown. After an accepted editor, a child node is added under a category root
 * found by string key, using the category prefix plus the name as the child key and a fixed image
 * index. Model-type assets go under treeViewModel, while analysis scenarios and defect code
 * standards go under treeViewData. Clones are deep copies made by a JSON round-trip, so the object
 * returned by the service is not renamed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Interop;
using ArcGIS.Desktop.Core;
using CyneTra.Application;
using CyneTra.AssetModule.MSX;
using CyneTra.AssetModule.RDII;
using CyneTra.AssetModule.Surge;
using CyneTra.Core.Calibration;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using CyneTra.Core.Survey;
using CyneTra.Core.UDF;
using CyneTra.Core.Water.MSX;
using CyneTra.Core.Water.Surge;
using Newtonsoft.Json;

namespace CyneTra.AssetModule
{
    public partial class DocWinData : UserControl, IScenarioActivationHost
    {
        public void EditMSXModel(string sName, bool bClone = false)
        {
            // The model is looked up by name, and the method returns quietly if none is found, so
            // no dialog appears for an unknown name.
            MSXModelInfo pInfo = AssetService.GetInstance().GetMSXModelInfo(sName);
            if (pInfo == null) return;
            // In clone mode the name dialog writes the new name and comment into pNameInfo; a
            // cancelled dialog or an empty name ends the flow before anything is copied.
            if (bClone)
            {
                AssetNameInfo pNameInfo = new AssetNameInfo() { AssetNameType = AssetNameType.MSXModel };
                frmCreateNewMSX frm = new frmCreateNewMSX();
                if (!frm.Init(pNameInfo))
                    return;
                frm.ShowDialog();
                if (!frm.m_bOK) return;
                if (string.IsNullOrEmpty(pNameInfo.Name)) return;
                // Serializing and deserializing with Json.NET builds a separate object graph, so
                // renaming and editing the copy leaves the instance returned by GetMSXModelInfo as
                // it was; only members that Json.NET serializes carry over into the clone.
                pInfo = JsonConvert.DeserializeObject<MSXModelInfo>(JsonConvert.SerializeObject(pInfo));
                pInfo.Name = pNameInfo.Name;
                pInfo.Description = pNameInfo.Comment;
            }
            // The same editor handles the original model and the clone; if Init fails, nothing is
            // shown and no node is added.
            frmEditMSXModel frmMSX = new frmEditMSXModel();
            if (!frmMSX.Init(pInfo))
                return;
            frmMSX.ShowDialog();
            // Only a clone gets a new tree node, because an edited existing model already has one;
            // the clone's key is "MSX" plus its name, so a clone named "Copy1" is keyed
            // "MSXCopy1".
            if (bClone && frmMSX.m_bOK)
            {
                TreeNode pAssetNode = treeViewModel.Nodes["MSX"];
                if (pAssetNode == null) return;
                pAssetNode.Nodes.Add("MSX" + pInfo.Name, pInfo.Name, 48, 48);
            }
        }
        public void CreateNewMSXModel()
        {
            // The registration info is only checked for null here, and a null value stops the flow
            // before any dialog opens.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            AssetNameInfo pNameInfo = new AssetNameInfo() { AssetNameType = AssetNameType.MSXModel };
            frmCreateNewMSX frm = new frmCreateNewMSX();
            if (!frm.Init(pNameInfo))
                return;
            frm.ShowDialog();
            if (!frm.m_bOK) return;
            if (string.IsNullOrEmpty(pNameInfo.Name)) return;
            // A new model starts with only a name and description; the rest of its settings come
            // from frmEditMSXModel.
            MSXModelInfo pInfo = new MSXModelInfo() { Name = pNameInfo.Name, Description = pNameInfo.Comment };
            frmEditMSXModel frmMSX = new frmEditMSXModel();
            if (frmMSX.Init(pInfo))
            {
                frmMSX.ShowDialog();
                if (frmMSX.m_bOK)
                {
                    // The node is added only after the editor returns OK, with the same "MSX" key
                    // prefix and image index 48 used by EditMSXModel.
                    TreeNode pAssetNode = treeViewModel.Nodes["MSX"];
                    if (pAssetNode == null) return;
                    pAssetNode.Nodes.Add("MSX" + pNameInfo.Name, pNameInfo.Name, 48, 48);
                }
            }
        }
        public void CreateNewUDFZone()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            // No AssetNameType is set on this name info, unlike the MSX and RDII flows, so it
            // keeps its default value.
            AssetNameInfo pNameInfo = new AssetNameInfo() { };
            frmCreateNewUDFZone frm = new frmCreateNewUDFZone();
            if (!frm.Init(pNameInfo))
                return;
            frm.ShowDialog();
            if (!frm.m_bOK) return;
            if (string.IsNullOrEmpty(pNameInfo.Name)) return;
            UDFZoneInfo pInfo = new UDFZoneInfo() { Name = pNameInfo.Name, Description = pNameInfo.Comment };
            // Unlike the other create flows, the zone is saved to the database before any editing,
            // and a failed save stops the flow before the editor or the tree are touched.
            if (!AssetService.GetInstance().SaveUDFZoneInfoToDB(pInfo))
                return;
            // The editor's outcome is not checked, so the zone keeps its tree node and stays saved
            // even if the user dismisses the editor.
            UDFUtl.EditUDFZone(pInfo, false, "");

            //Add for the new zone
            TreeNode pAssetNode = treeViewModel.Nodes["UDF"];
            if (pAssetNode == null) return;
            pAssetNode.Nodes.Add("UDF" + pNameInfo.Name, pNameInfo.Name, 20, 20);

            // The new zone becomes the active UDF zone only when the "UDF" root exists, because a
            // missing root returns before this assignment.
            pRegInfo.UDFActiveZone = pNameInfo.Name;
        }

        public void EditRDIICalibration(string sName, bool bClone = false)
        {
            RDIICalibrationInfo pInfo = AssetService.GetInstance().GetRDIICalibrationInfo(sName);
            if (pInfo == null) return;
            if (bClone)
            {
                AssetNameInfo pNameInfo = new AssetNameInfo() { AssetNameType = AssetNameType.RDIICalibration };
                frmCreateNewRDIICal frm = new frmCreateNewRDIICal();
                // The same creation dialog serves calibrations and sensitivity sets; the second
                // Init argument is false here and true in the two sensitivity methods.
                if (!frm.Init(pNameInfo,false))
                    return;
                frm.ShowDialog();
                if (!frm.m_bOK) return;
                if (string.IsNullOrEmpty(pNameInfo.Name)) return;
                pInfo = JsonConvert.DeserializeObject<RDIICalibrationInfo>(JsonConvert.SerializeObject(pInfo));
                pInfo.Name = pNameInfo.Name;
                pInfo.Description = pNameInfo.Comment;
            }
            frmEditRDIICal frmEdit = new frmEditRDIICal();
            // A failed Init does not return here as it does in EditMSXModel; the flow falls
            // through to the m_bOK check below without the editor having been shown.
            if (frmEdit.Init(pInfo))
            {
                frmEdit.ShowDialog();
            }

            if (bClone && frmEdit.m_bOK)
            {
                // Clones are placed under the "RDII" root with key "RDII" plus the name and image
                // index 49.
                TreeNode pAssetNode = treeViewModel.Nodes["RDII"];
                if (pAssetNode == null) return;
                pAssetNode.Nodes.Add("RDII" + pInfo.Name, pInfo.Name, 49, 49);
            }
        }

        public void CreateNewRDIICalibration()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            AssetNameInfo pNameInfo = new AssetNameInfo() { AssetNameType = AssetNameType.RDIICalibration };
            frmCreateNewRDIICal frm = new frmCreateNewRDIICal();
            // The name info uses AssetNameType.RDIICalibration, and false selects calibration mode
            // in the shared dialog.
            if (!frm.Init(pNameInfo,false))
                return;
            frm.ShowDialog();
            if (!frm.m_bOK) return;
            if (string.IsNullOrEmpty(pNameInfo.Name)) return;
            RDIICalibrationInfo pInfo = new RDIICalibrationInfo() { Name = pNameInfo.Name, Description = pNameInfo.Comment };
            frmEditRDIICal frmEdit = new frmEditRDIICal();
            if (frmEdit.Init(pInfo))
            {
                frmEdit.ShowDialog();
                if (frmEdit.m_bOK)
                {
                    // The node goes under the "RDII" root only after the editor returns OK; a
                    // missing root ends the method without an error.
                    TreeNode pAssetNode = treeViewModel.Nodes["RDII"];
                    if (pAssetNode == null) return;
                    pAssetNode.Nodes.Add("RDII" + pNameInfo.Name, pNameInfo.Name, 49, 49);
                }
            }
        }

        public void EditRDIISensitivity(string sName, bool bClone = false)
        {
            // Sensitivity sets are loaded as RDIICalibrationInfo objects from their own service
            // lookup, and their name dialog also uses AssetNameType.RDIICalibration.
            RDIICalibrationInfo pInfo = AssetService.GetInstance().GetRDIISensitivityInfo(sName);
            if (pInfo == null) return;
            if (bClone)
            {
                AssetNameInfo pNameInfo = new AssetNameInfo() { AssetNameType = AssetNameType.RDIICalibration };
                frmCreateNewRDIICal frm = new frmCreateNewRDIICal();                
                // True selects sensitivity mode in the shared RDII creation dialog.
                if (!frm.Init(pNameInfo,true))
                    return;
                frm.ShowDialog();
                if (!frm.m_bOK) return;
                if (string.IsNullOrEmpty(pNameInfo.Name)) return;
                pInfo = JsonConvert.DeserializeObject<RDIICalibrationInfo>(JsonConvert.SerializeObject(pInfo));
                pInfo.Name = pNameInfo.Name;
                pInfo.Description = pNameInfo.Comment;
            }
            frmEditRDIISensitivity frmEdit = new frmEditRDIISensitivity();
            if (frmEdit.Init(pInfo))
            {
                frmEdit.ShowDialog();
            }

            if (bClone && frmEdit.m_bOK)
            {
                // Sensitivity clones go under their own "RDIISensitivity" root but reuse image
                // index 49 from the calibration nodes.
                TreeNode pAssetNode = treeViewModel.Nodes["RDIISensitivity"];
                if (pAssetNode == null) return;
                pAssetNode.Nodes.Add("RDIISensitivity" + pInfo.Name, pInfo.Name, 49, 49);
            }
        }

        public void CreateNewRDIISensitivity()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            AssetNameInfo pNameInfo = new AssetNameInfo() { AssetNameType = AssetNameType.RDIICalibration };
            frmCreateNewRDIICal frm = new frmCreateNewRDIICal();
            // The creation dialog is opened in sensitivity mode with the same name type used for
            // calibrations.
            if (!frm.Init(pNameInfo,true))
                return;
            frm.ShowDialog();
            if (!frm.m_bOK) return;
            if (string.IsNullOrEmpty(pNameInfo.Name)) return;
            RDIICalibrationInfo pInfo = new RDIICalibrationInfo() { Name = pNameInfo.Name, Description = pNameInfo.Comment };
            frmEditRDIISensitivity frmEdit = new frmEditRDIISensitivity();
            if (frmEdit.Init(pInfo))
            {
                frmEdit.ShowDialog();
                if (frmEdit.m_bOK)
                {
                    // The key "RDIISensitivity" plus the name matches the key format used for
                    // clones in EditRDIISensitivity.
                    TreeNode pAssetNode = treeViewModel.Nodes["RDIISensitivity"];
                    if (pAssetNode == null) return;
                    pAssetNode.Nodes.Add("RDIISensitivity" + pNameInfo.Name, pNameInfo.Name, 49, 49);
                }
            }
        }

        #region Surge

        public void EditSurgeModel(string sName, bool bClone = false)
        {
            var pInfo = AssetService.GetInstance().GetSurgeModelInfo(sName);
            if (pInfo == null) return;
            if (bClone)
            {
                // The name info is left without an AssetNameType, as in CreateNewSurgeModel.
                var pNameInfo = new AssetNameInfo();
                var frm = new frmCreateNewSurge();
                if (!frm.Init(pNameInfo))
                    return;
                frm.ShowDialog();
                if (!frm.m_bOK) return;
                if (string.IsNullOrEmpty(pNameInfo.Name)) return;
                // The JSON round-trip copies the surge model so that renaming it does not change
                // the stored original.
                pInfo = JsonConvert.DeserializeObject<SurgeModelInfo>(JsonConvert.SerializeObject(pInfo));
                pInfo.Name = pNameInfo.Name;
                pInfo.Description = pNameInfo.Comment;
            }
            var frmSurge = new frmEditSurgeModel();
            if (!frmSurge.Init(pInfo))
                return;
            frmSurge.ShowDialog();

            if (bClone && frmSurge.m_bOK)
            {
                TreeNode pAssetNode = treeViewModel.Nodes["Surge"];
                if (pAssetNode == null) return;
                pAssetNode.Nodes.Add("Surge" + pInfo.Name, pInfo.Name, 59, 59);
                // The copy is logged only after the node is added; if the "Surge" root is missing,
                // the return above skips the log entry as well.
                Logger.AddLog(LogArea.SurgeModel, LogAction.Copy, "Surge", pInfo.Name, "Clone Surge model.");
            }
        }

        public void CreateNewSurgeModel()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            AssetNameInfo pNameInfo = new AssetNameInfo() { };
            frmCreateNewSurge frm = new frmCreateNewSurge();
            if (!frm.Init(pNameInfo))
                return;
            frm.ShowDialog();
            if (!frm.m_bOK) return;
            if (string.IsNullOrEmpty(pNameInfo.Name)) return;
            // A new surge model holds only its name and description until the editor fills in the
            // rest.
            SurgeModelInfo pInfo = new SurgeModelInfo() { Name = pNameInfo.Name, Description = pNameInfo.Comment };
            frmEditSurgeModel frmSurge = new frmEditSurgeModel();
            if (frmSurge.Init(pInfo))
            {
                frmSurge.ShowDialog();
                if (frmSurge.m_bOK)
                {
                    TreeNode pAssetNode = treeViewModel.Nodes["Surge"];
                    if (pAssetNode == null) return;
                    pAssetNode.Nodes.Add("Surge" + pNameInfo.Name, pNameInfo.Name, 59, 59);
                    // Creation is logged only after a successful editor close and node insertion,
                    // under LogArea.SurgeModel.
                    Logger.AddLog(LogArea.SurgeModel, LogAction.Create, "Surge", pInfo.Name, "Create Surge model.");
                }
            }
        }

        #endregion

        #region ATLive

        public void EditLiveModel(string sName, bool bClone = false)
        {
            // ATLive models follow the same clone and edit flow as surge models, with their own
            // dialogs, "ATLive" root key and image index 70.
            var pInfo = AssetService.GetInstance().GetLiveModelInfo(sName);
            if (pInfo == null) return;
            if (bClone)
            {
                var pNameInfo = new AssetNameInfo();
                var frm = new frmCreateNewATLive();
                if (!frm.Init(pNameInfo))
                    return;
                frm.ShowDialog();
                if (!frm.m_bOK) return;
                if (string.IsNullOrEmpty(pNameInfo.Name)) return;
                // The clone is a JSON deep copy, renamed and re-described from the name dialog
                // before the editor opens.
                pInfo = JsonConvert.DeserializeObject<LiveModelInfo>(JsonConvert.SerializeObject(pInfo));
                pInfo.Name = pNameInfo.Name;
                pInfo.Description = pNameInfo.Comment;
            }
            var frmSurge = new frmEditLiveModel();
            if (!frmSurge.Init(pInfo))
                return;
            frmSurge.ShowDialog();

            if (bClone && frmSurge.m_bOK)
            {
                TreeNode pAssetNode = treeViewModel.Nodes["ATLive"];
                if (pAssetNode == null) return;
                pAssetNode.Nodes.Add("ATLive" + pInfo.Name, pInfo.Name, 70, 70);
                // The clone is logged as a Copy action under LogArea.ATLive, after the node is
                // added.
                Logger.AddLog(LogArea.ATLive, LogAction.Copy, "ATLive", pInfo.Name, "Clone ATLive model.");
            }
        }

        public void CreateNewLiveModel()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            AssetNameInfo pNameInfo = new AssetNameInfo() { };
            var frm = new frmCreateNewATLive();
            if (!frm.Init(pNameInfo))
                return;
            frm.ShowDialog();
            if (!frm.m_bOK) return;
            if (string.IsNullOrEmpty(pNameInfo.Name)) return;
            // The new model starts with only name and description; the node and the Create log
            // entry follow only an OK from the editor.
            LiveModelInfo pInfo = new LiveModelInfo() { Name = pNameInfo.Name, Description = pNameInfo.Comment };
            frmEditLiveModel frmSurge = new frmEditLiveModel();
            if (frmSurge.Init(pInfo))
            {
                frmSurge.ShowDialog();
                if (frmSurge.m_bOK)
                {
                    TreeNode pAssetNode = treeViewModel.Nodes["ATLive"];
                    if (pAssetNode == null) return;
                    pAssetNode.Nodes.Add("ATLive" + pNameInfo.Name, pNameInfo.Name, 70, 70);
                    Logger.AddLog(LogArea.ATLive, LogAction.Create, "ATLive", pInfo.Name, "Create ATLive model.");
                }
            }
        }

        #endregion
        //Creates a new asset analysis scenario
		
		public async void CreateNewAssetAnalysis(AssetNameType nNameType)
        {
            // The method is async void, so callers cannot await it; any tree update it makes
            // happens after the awaited form initialization finishes.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            // The name dialog receives the scenario kind and the currently active asset type;
            // AssetType is later used for the project save and its file path.
            AssetNameInfo pNameInfo = new AssetNameInfo() { AssetNameType = nNameType, AssetType = pRegInfo.GetActiveAssetType() };
            frmCreateNewName frmNew = new frmCreateNewName();
            if (!frmNew.Init(pNameInfo))
                return;
            
            // Dispatcher.Invoke runs the dialog synchronously on the WPF application thread, with
            // the main window's handle as the dialog owner so the WinForms dialog stays tied to
            // the WPF host; the Shown handler activates the dialog to give it focus.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {                
                var hwnd = System.Windows.Application.Current.MainWindow;
                var interopHelper = new WindowInteropHelper(hwnd);
                frmNew.Shown += (s, e) => frmNew.Activate();
                frmNew.ShowDialog(new Win32Window(interopHelper.Handle));
            });

            if (!frmNew.m_bOK) return;
            if (string.IsNullOrEmpty(pNameInfo.Name)) return;
            bool bCreated = false;
            switch (nNameType)
            {
                // Inspections are created only for sewer data whose active type is manhole or
                // pipe; for water data, or any other sewer type, the case does nothing after
                // naming.
                case AssetNameType.Inspection:
                case AssetNameType.AssetInspection:
                    if (!pRegInfo.IsWater() && pRegInfo.SewerActiveAssetType == (int)SURVEYED_ASSET_TYPE.MANHOLE)
                    {
                        ManholeInspectionInfo pInspInfo = new ManholeInspectionInfo() { Name = pNameInfo.Name, Comment = pNameInfo.Comment };
                        frmManholeInspection frm = new frmManholeInspection();
                        if (frm.Init(pInspInfo, -1L, false,false))
                        {
                            frm.ShowDialog();
                            if (frm.m_bOK)
                            {
                                // Both manhole and pipe inspections share the "AssetInspection"
                                // root, key prefix and image index 2, and differ only in their log
                                // text.
                                TreeNode pNewNode = treeViewData.Nodes["AssetInspection"];
                                if (pNewNode == null) return;
                                pNewNode.Nodes.Add("AssetInspection" + pNameInfo.Name, pNameInfo.Name, 2, 2);
                                Logger.AddLog(LogArea.Inspection, LogAction.Create, "Manhole Inspection", pNameInfo.Name, "Create new inspection.");
                            }
                        }
                    }
                    else if (!pRegInfo.IsWater() && pRegInfo.SewerActiveAssetType == (int)SURVEYED_ASSET_TYPE.PIPE)
                    {
                        PipeInspectionInfo pInspInfo = new PipeInspectionInfo() { Name = pNameInfo.Name, Comment = pNameInfo.Comment };
                        frmPipeInspection frm = new frmPipeInspection();
                        if (frm.Init(pInspInfo, -1L, false,false,""))
                        {
                            frm.ShowDialog();
                            if (frm.m_bOK)
                            {
                                TreeNode pNewNode = treeViewData.Nodes["AssetInspection"];
                                if (pNewNode == null) return;
                                pNewNode.Nodes.Add("AssetInspection" + pNameInfo.Name, pNameInfo.Name, 2, 2);
                                Logger.AddLog(LogArea.Inspection, LogAction.Create, "Pipe Inspection", pNameInfo.Name, "Create new inspection.");
                            }
                        }
                    }
                    break;
                case AssetNameType.LOF:
                case AssetNameType.AssetLOF:

                    // LOF and COF scenarios share COFItemInfo and frmCreateAssetCOFLOF; the first
                    // InitAsync argument is false for LOF and true for COF.
                    COFItemInfo pLOFInfo = new COFItemInfo() { Name = pNameInfo.Name, Comment = pNameInfo.Comment };
                    frmCreateAssetCOFLOF frmLOF = new frmCreateAssetCOFLOF();

                    // A failed asynchronous initialization returns from the async void method
                    // without any message.
                    if (!await frmLOF.InitAsync(false,false,pLOFInfo,-1))
                        return;
                    frmLOF.ShowDialog();
                        if (frmLOF.m_bOK)
                        {
                            // LOF nodes use the "AssetLOF" root and image index 62, and COF nodes
                            // below use "AssetCOF" and image index 63.
                            TreeNode pNewNode = treeViewData.Nodes["AssetLOF"];
                            if (pNewNode == null) return;
                            pNewNode.Nodes.Add("AssetLOF" + pNameInfo.Name, pNameInfo.Name, 62, 62);
                            Logger.AddLog(LogArea.Risk, LogAction.Create, "LOF", pNameInfo.Name, "Create new LOF.");
                        }
                    break;
                case AssetNameType.COF:
                case AssetNameType.AssetCOF:
                    COFItemInfo pCOFInfo = new COFItemInfo() { Name = pNameInfo.Name, Comment = pNameInfo.Comment };
                    frmCreateAssetCOFLOF frmCOF = new frmCreateAssetCOFLOF();
                    if (!await frmCOF.InitAsync(true,false, pCOFInfo,  -1))
                        return;
                    frmCOF.ShowDialog();
                        if (frmCOF.m_bOK)
                        {
                            TreeNode pNewNode = treeViewData.Nodes["AssetCOF"];
                            if (pNewNode == null) return;
                            pNewNode.Nodes.Add("AssetCOF" + pNameInfo.Name, pNameInfo.Name, 63, 63);
                            Logger.AddLog(LogArea.Risk, LogAction.Create, "COF", pNameInfo.Name, "Create new COF.");
                        }                   
                    break;
                case AssetNameType.Risk:
                case AssetNameType.AssetRisk:
                    RiskInfo pRiskInfo = new RiskInfo() { Name = pNameInfo.Name, Comment = pNameInfo.Comment };
                    frmCreateAssetRisk frmRisk = new frmCreateAssetRisk();
                    // The risk form is initialized with both null arguments and an identifier of
                    // -1, in the same position where the LOF/COF form is also given -1.
                    if (!await frmRisk.InitAsync(pRiskInfo, null, null, -1))
                        return;
                    frmRisk.ShowDialog();
                    if (frmRisk.m_bOK)
                    {
                        TreeNode pNewNode = treeViewData.Nodes["AssetRisk"];
                        if (pNewNode == null) return;
                        pNewNode.Nodes.Add("AssetRisk" + pNameInfo.Name, pNameInfo.Name, 41, 41);
                        Logger.AddLog(LogArea.Risk, LogAction.Create, "Risk", pNameInfo.Name, "Create new risk.");
                    }
                    break;
                case AssetNameType.Rehab:
                case AssetNameType.AssetRehab:
                    RehabInfo pRehabInfo = new RehabInfo() { Name = pNameInfo.Name, Comment = pNameInfo.Comment };
                    // Seed processes depend on the data: water data gets the water decision tree
                    // seed, a sewer manhole type gets an empty list, and any other sewer type gets
                    // the sewer seed built with "FacilityID".
                    if (pRegInfo.IsWater())
                        pRehabInfo.RehabProcesses = ProcessInfo.GetWaterDecisionTreeSeed();
                    else
                    {
                        if (pRegInfo.SewerActiveAssetType == (int)SURVEYED_ASSET_TYPE.MANHOLE)
                            pRehabInfo.RehabProcesses = new List<ProcessInfo>();
                        else
                            pRehabInfo.RehabProcesses = (ProcessInfo.GetSewerDecisionTreeSeed("FacilityID"));
                    }
                    Rehab.frmAssetDecisionTree frmRehab = new Rehab.frmAssetDecisionTree();
                    if (!frmRehab.Init(pRehabInfo, true, -1))
                        return;
                    // The rehab form is modeless, so the tree update is moved into FormClosed; the
                    // handler checks m_bOK, skips if this panel was disposed in the meantime, and
                    // does not add a node whose key already exists.
                    frmRehab.FormClosed += (sender, e) =>
                    {
                        if (!frmRehab.m_bOK) return;
                        if (IsDisposed) return;
                        TreeNode pNewNode = treeViewData.Nodes["AssetRehab"];
                        if (pNewNode == null) return;
                        var nodeKey = "AssetRehab" + pNameInfo.Name;
                        if (pNewNode.Nodes.ContainsKey(nodeKey)) return;
                        pNewNode.Nodes.Add(nodeKey, pNameInfo.Name, 42, 42);
                        Logger.AddLog(LogArea.Rehab, LogAction.Create, "Rehab Plan", pNameInfo.Name, "Create new rehab plan.");
                    };
                    // ShowModeless returns at once, so this method finishes before the user has
                    // accepted or cancelled the plan.
                    frmRehab.ShowModeless();
                    break;
                case AssetNameType.Project:
                case AssetNameType.AssetProject:
                    ProjectManagementInfo pProjectInfo = new ProjectManagementInfo()
                    {
                        Name = pNameInfo.Name, Comment = pNameInfo.Comment, Groupings = ProjectGrouping.GetProjectGroupingSeeds(),
                        Projects = new List<ProjectContainer>()
                    };
                    // The project scenario, with seeded groupings and no projects, is saved before
                    // the grouping dialog opens, keyed by the asset type chosen in the name
                    // dialog.
                    AssetService.GetInstance().SaveProjectManagementInfoToDB(pNameInfo.AssetType, pProjectInfo);
                    frmAssetProjectGrouping frmProject = new frmAssetProjectGrouping();
                    if (!frmProject.Init(pProjectInfo))
                        return;
                    frmProject.ShowDialog();

                    // Success is judged by the project's JSON file existing in the project
                    // management data path rather than by the dialog's result; for example, name
                    // "Phase1" is checked as "Phase1.json".
                    string sProjectFile = Path.Combine(AssetService.GetInstance().GetAssetDataPath(pNameInfo.AssetType, AssetNameType.ProjectManagement, true), pNameInfo.Name + ".json");
                    if (File.Exists(sProjectFile))
                    {
                        TreeNode pNewNode = treeViewData.Nodes["Project"];
                        if (pNewNode == null) return;
                        // The root key is "Project" while children use the "AssetProject" prefix;
                        // the ContainsKey test prevents a second node when the file is found again
                        // for an already-listed name.
                        if (!pNewNode.Nodes.ContainsKey("AssetProject" + pNameInfo.Name))
                            pNewNode.Nodes.Add("AssetProject" + pNameInfo.Name, pNameInfo.Name, 20, 20);
                        Logger.AddLog(LogArea.Rehab, LogAction.Create, "Project", pNameInfo.Name, "Create new project scenario.");
                    }
                    break;
                // As-built and inspection-form names are accepted by the dialog, but nothing
                // further is created for them here.
                case AssetNameType.AssetAsBuilt:
                case AssetNameType.AssetInspectionForm:
                    break;
            }
        }

        private void CreateNewDefectCodeStandard()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            // The active asset type is read once and used for both the name dialog and the new
            // standard, so both refer to the same type.
            int nActType = pRegInfo.GetActiveAssetType();
            AssetNameInfo pNameInfo = new AssetNameInfo() { AssetNameType = AssetNameType.AssetDefectCode, AssetType = nActType };
            frmCreateNewName frmNew = new frmCreateNewName();
            if (!frmNew.Init(pNameInfo))
                return;
            // The name dialog is owned by the WPF main window and activated when shown, in the
            // same way as in CreateNewAssetAnalysis.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                var interopHelper = new WindowInteropHelper(System.Windows.Application.Current.MainWindow);
                frmNew.Shown += (s, e) => frmNew.Activate();
                frmNew.ShowDialog(new Win32Window(interopHelper.Handle));
            });
            if (!frmNew.m_bOK) return;
            // A null result is treated as a name clash and is reported with a warning instead of
            // adding a node.
            var customStandard = AssetService.GetInstance().CreateCustomDefectCodeStandard(nActType, pNameInfo.Name, null);
            if (customStandard == null)
            {
                System.Windows.Forms.MessageBox.Show("A defect code standard with that name already exists.", "Defect Code", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The root is looked up first among the top-level nodes and then by a recursive Find
            // across the whole tree, so a nested "DefectCode" node is also found; if neither
            // lookup matches, no node is added, but the project is still marked dirty.
            TreeNode pTreeNode = treeViewData.Nodes["DefectCode"] ?? treeViewData.Nodes.Find("DefectCode", true).FirstOrDefault();
            if (pTreeNode != null)
                AddDefectCodeStandardNode(pTreeNode, customStandard);
            // Marking the ArcGIS Pro project dirty flags the new standard as an unsaved change.
            Project.Current.SetDirty(true);
        }

        /// <summary>
        /// Adds the defect code standard nodes of an asset type to the tree view
        /// </summary>
        private void AddDefectCodeStandardNodes(TreeNode root, int assetType)
        {
            // A null root is a no-op; otherwise the existing children are cleared first, so
            // repeated calls rebuild the list instead of appending duplicates.
            if (root == null) return;
            root.Nodes.Clear();
            var standards = AssetService.GetInstance().GetDefectCodeStandards(assetType);
            // Standards are added in the order the service returns them, each through
            // AddDefectCodeStandardNode.
            foreach (var t in standards)
                AddDefectCodeStandardNode(root, t);
        }

        /// <summary>
        /// Adds a defect code standard/code set node to the tree view. Nodes are identified by their string formatted integer
        /// identifiers (which are guaranteed unique among other standards in this context) to
        /// differentiate them from other node types when being processed by the various methods.
        /// </summary>
        private static void AddDefectCodeStandardNode(TreeNode root, DefectCodeStandard standard)
        {
            // The key is "DefectCodeStandard_" plus the Id, so Id 7 gives "DefectCodeStandard_7";
            // image index 3 is used for both states.
            var node = root.Nodes.Add("DefectCodeStandard_" + standard.Id, standard.Name, 3, 3);
            // The Tag keeps the numeric Id, so handlers can read it without parsing the key
            // string.
            node.Tag = standard.Id;
        }

    }
}
