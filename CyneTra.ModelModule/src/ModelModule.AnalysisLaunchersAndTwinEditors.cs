/*
 * Opens the editors and analysis dialogs for sewer (SWMM) and water models, and copies junction
 * fire values into a map layer. Each entry point reads the current model or registration info from
 * the shared application services and returns quietly when it is null. Some entry points then
 * check a license. Each one then shows a form modally only when that form's Init reports success.
 * Several launchers create a missing settings object on the registration info before opening the
 * form, so the form works on an object that stays attached to it. TwinEditorAsync, RangeReport,
 * EditRuleControl and EditTable use IsWater to choose between the water and the SWMM model.
 */
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraGrid.Views.Layout.ViewInfo;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using Junction = CyneTra.Core.Water.Junction;
using CyneTra.Editor.SWMM;
using CyneTra.ModelModule.SWMM;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO.Compression;
using System.Linq;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using static System.Windows.Forms.LinkLabel;

namespace CyneTra.ModelModule
{
    /*
     * This code file contains all methods to launch CyneTra tools
     */
    public partial class ModelModule : Prism.Modularity.IModule
    {
        #region SWMM Tools

        /// <summary>
        /// An empty sID creates a new control, a found sID with bClone false edits that control,
        /// and a found sID with bClone true copies it under a new ID. An sID that matches nothing
        /// shows an error and returns before any dialog opens.
        /// </summary>
        public static void EditLIDControl(string sID, bool bClone = false)
        {
            SWMMModelInfo pModelInfo = Application.ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null)
                return;

            // The list is created on demand so that the create and clone paths below can add to
            // it, even for a model that has no LID controls yet.
            if (pModelInfo.LIDControls == null)
                pModelInfo.LIDControls = new List<LIDControl>();

            LIDControl pControl = null;
            if (!string.IsNullOrEmpty(sID))
            {
                // Lookup takes the first control whose AssetId equals sID, so if IDs repeat, only
                // the first one can be edited or cloned from here.
                pControl= pModelInfo.LIDControls.FirstOrDefault(p => p.AssetId == sID);
                if (pControl == null)
                {
                    Application.ServiceModule.ShowMsg($"Could not find LID control '{sID}'.", Core.Common.MessageCategory.Error);
                    return;
                }
            }

            // Creating and cloning both need a fresh ID, so both open the asset-ID dialog first.
            // If that dialog is cancelled (m_bOK false), the model, tree and log are left
            // unchanged.
            if (string.IsNullOrEmpty(sID) || bClone)
            {
                // Create a new LID Control
                Core.Info.AssetInfo pAssetInfo = new Core.Info.AssetInfo(Core.Info.AssetIDType.LIDControl);
                frmCreateAsset pCreateAssetForm = new frmCreateAsset();
                if (!pCreateAssetForm.Init(pAssetInfo, true))
                    return;

                pCreateAssetForm.ShowDialog();
                if (!pCreateAssetForm.m_bOK)
                    return;

                if (bClone)
                {
                    // Clone Data
                    LIDControl pNewControl = JsonConvert.DeserializeObject<LIDControl>(JsonConvert.SerializeObject(pControl));
                    // The JSON serialize/deserialize round-trip above built a separate object
                    // graph. Setting its AssetId to the new ID therefore leaves the source
                    // control's ID as it was.
                    pNewControl.AssetId = pAssetInfo.AssetID;
                    SWMM.frmLIDControl frmLIDControl = new SWMM.frmLIDControl();
                    // The form's Init gets true for a new or cloned control and false in the edit
                    // branch below. If Init fails, the dialog is skipped and m_bSave is then
                    // checked on a form that was never shown.
                    if (frmLIDControl.Init(pNewControl, true)) frmLIDControl.ShowDialog();
                    // Only a save adds the clone to the model list, adds it to the asset tree and
                    // writes a log entry; otherwise the copy is dropped. The log entry records the
                    // source control's ID.
                    if (frmLIDControl.m_bSave)
                    {
                        pModelInfo.LIDControls.Add(pNewControl);
                        AssetModule.DocWinData.Instance.AddLIDControlToTree(pNewControl.AssetId);
                        Application.Logger.AddLog(Core.Info.LogArea.Model, Core.Info.LogAction.Clone, "LID", pControl.AssetId, "Clone LID data.");
                    }
                }
                else
                {
                    // Create New Data
                    pControl = new LIDControl();
                    // A new control starts from the default LIDControl state, with only the ID
                    // taken from the asset-ID dialog.
                    pControl.AssetId = pAssetInfo.AssetID;
                    SWMM.frmLIDControl frmLIDControl = new SWMM.frmLIDControl();
                    if (frmLIDControl.Init(pControl, true)) frmLIDControl.ShowDialog();
                    if (frmLIDControl.m_bSave)
                    {
                        // Adding only after a save keeps cancelled creations out of LIDControls
                        // and out of the asset tree.
                        pModelInfo.LIDControls.Add(pControl);
                        AssetModule.DocWinData.Instance.AddLIDControlToTree(pControl.AssetId);
                        Application.Logger.AddLog(Core.Info.LogArea.Model, Core.Info.LogAction.Add, "LID", pControl.AssetId, "Create LID data.");
                    }
                }
            }
            else if (pControl != null)
            {
                // In the edit branch, the object held in the model list itself is handed to the
                // form. Only a save writes the Edit log entry.
                SWMM.frmLIDControl frmLIDControl = new SWMM.frmLIDControl();
                if (frmLIDControl.Init(pControl, false))
                {
                    frmLIDControl.ShowDialog();
                    if (frmLIDControl.m_bSave)
                        Application.Logger.AddLog(Core.Info.LogArea.Model, Core.Info.LogAction.Edit, "LID", pControl.AssetId, "Edit LID data.");
                }
            }
        }

        /// <summary>
        /// Uses the same create, clone and edit flow as EditLIDControl, applied to the Inlets list
        /// and the inlet tree node. An unknown sID stops with an error.
        /// </summary>
        public static void EditInlet(string sID, bool bClone = false)
        {
            SWMMModelInfo pModelInfo = Application.ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null)
                return;

            // A missing Inlets list is created so that a new or cloned inlet can be added on the
            // first use.
            if (pModelInfo.Inlets == null)
                pModelInfo.Inlets = new List<Inlet>();

            Inlet pInlet = null;
            if (!string.IsNullOrEmpty(sID))
            {
                pInlet = pModelInfo.Inlets.FirstOrDefault(p => p.AssetId == sID);
                if (pInlet == null)
                {
                    Application.ServiceModule.ShowMsg($"Could not find inlet '{sID}'.", Core.Common.MessageCategory.Error);
                    return;
                }
            }

            // An empty sID or a clone request goes through the asset-ID dialog; a cancelled dialog
            // ends the method before any inlet form opens.
            if (string.IsNullOrEmpty(sID) || bClone)
            {
                // Create a new inlet
                Core.Info.AssetInfo pAssetInfo = new Core.Info.AssetInfo(Core.Info.AssetIDType.Inlet);
                frmCreateAsset pCreateAssetForm = new frmCreateAsset();
                if (!pCreateAssetForm.Init(pAssetInfo, true))
                    return;

                pCreateAssetForm.ShowDialog();
                if (!pCreateAssetForm.m_bOK)
                    return;

                if (bClone)
                {
                    // Clone Data
                    Inlet pInletClone = JsonConvert.DeserializeObject<Inlet>(JsonConvert.SerializeObject(pInlet));
                    // The copy from the JSON round-trip gets the new ID from the dialog, so the
                    // source inlet keeps its own ID.
                    pInletClone.AssetId = pAssetInfo.AssetID;
                    SWMM.frmInlet frmInlet = new SWMM.frmInlet();
                    if (frmInlet.Init(pInletClone, true)) frmInlet.ShowDialog();
                    // The clone is added to Inlets and to the tree only on save. The log entry
                    // records the source inlet's ID, as in the LID path.
                    if (frmInlet.m_bSave)
                    {
                        pModelInfo.Inlets.Add(pInletClone);
                        AssetModule.DocWinData.Instance.AddInletToTree(pInletClone.AssetId);
                        Application.Logger.AddLog(Core.Info.LogArea.Model, Core.Info.LogAction.Clone, "Inlet", pInlet.AssetId, "Clone Inlet data.");
                    }
                }
                else
                {
                    // Create New Data
                    pInlet = new Inlet();
                    // A fresh Inlet object takes only its ID from the dialog; its other values are
                    // the Inlet defaults.
                    pInlet.AssetId = pAssetInfo.AssetID;
                    SWMM.frmInlet frmInlet = new SWMM.frmInlet();
                    if (frmInlet.Init(pInlet, true)) frmInlet.ShowDialog();
                    if (frmInlet.m_bSave)
                    {
                        pModelInfo.Inlets.Add(pInlet);
                        AssetModule.DocWinData.Instance.AddInletToTree(pInlet.AssetId);
                        Application.Logger.AddLog(Core.Info.LogArea.Model, Core.Info.LogAction.Add, "Inlet", pInlet.AssetId, "Create Inlet data.");
                    }
                }
            }
            else if (pInlet != null)
            {
                SWMM.frmInlet frmInlet = new SWMM.frmInlet();
                // Editing passes false to Init, which is how this form is told the inlet already
                // exists, as opposed to the true used for new items.
                if (frmInlet.Init(pInlet, false))
                {
                    frmInlet.ShowDialog();
                    if (frmInlet.m_bSave)
                        Application.Logger.AddLog(Core.Info.LogArea.Model, Core.Info.LogAction.Edit, "Inlet", pInlet.AssetId, "Edit Inlet data.");
                }
            }
        }

        /// <summary>
        /// Registration info must exist, and it is the only input handed to the conduit capacity
        /// form.
        /// </summary>
        public static void LaunchConduitCapacity()
        {
            Core.Info.AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            SWMM.frmConduitCapacity frmCapctiy = new SWMM.frmConduitCapacity();
            if (!frmCapctiy.Init(pRegInfo))
                return;
            
            frmCapctiy.ShowDialog();
        }

        public static void LaunchTractiveForceDesign()
        {
            Core.Info.AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // Stored tractive force settings are reused when present. When none exist, a new
            // object gets a default stress chosen by the unit system: 0.25 under US units and 12.0
            // otherwise. That new object is not stored back here.
            Core.Info.TractiveForceDesignInfo pTFDInfo= Application.AssetService.GetInstance().GetTractiveForceDesignInfo();
            if(pTFDInfo==null)
            {
                pTFDInfo= new Core.Info.TractiveForceDesignInfo();
                if(AssetModule.ModelWrapper.IsUSUnit())
                    pTFDInfo.DefaultStress = 0.25;
                else 
                    pTFDInfo.DefaultStress = 12.0;
            }

            SWMM.frmTractiveForceDesign frmDesign = new SWMM.frmTractiveForceDesign();
            if (!frmDesign.Init(pTFDInfo))
                return;

            frmDesign.ShowDialog();
        }

        /// <summary>
        /// Registration info is only checked for presence, because the HGL design form's Init takes
        /// no arguments.
        /// </summary>
        public static void LaunchDesignHGL()
        {
            Core.Info.AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            SWMM.frmDesignHGL frmDesignHGL = new SWMM.frmDesignHGL();
            if (!frmDesignHGL.Init())
                return;

            frmDesignHGL.ShowDialog();
        }
        #endregion

        #region Water Tools

        // The function opens simple control editor
        public static void EditSimpleControl(int nAssetType = -1, string sAssetID = "", string launchToken = "", Action<ISimpleControlSemanticParent> initialized = null)
        {
            // EditSimpleControl needs a water model. The optional asset type, asset ID and launch
            // token are passed straight to the form.
            WaterModelInfo pModelInfo = Application.ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
                return;

            frmSimpleControl frm = new frmSimpleControl();
            if (frm.Init(pModelInfo, nAssetType, sAssetID, launchToken))
            {
                // The callback runs after a successful Init and before the modal dialog opens, so
                // a caller can adjust the initialized form. A failed Init skips both the callback
                // and the dialog.
                initialized?.Invoke(frm);
                frm.ShowDialog();
            }
        }

        public static void RunSimultaneousFF()
        {
            WaterModelInfo pModelInfo = Application.ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
                return;

            frmSimultaneousFireflow frm = new frmSimultaneousFireflow();
            // The form works on the model's FireflowOption object. The Run log entry is written
            // after the dialog closes, whenever Init succeeded.
            if (frm.Init(pModelInfo.FireflowOption))
            {
                frm.ShowDialog();
                Application.Logger.AddLog(Core.Info.LogArea.Hydraulic, Core.Info.LogAction.Run, "Simultaneous Fire Flow", "", "Run Simultaneous Fire Flow.");
            }
        }

        public static void RunGroupFF()
        {
            WaterModelInfo pModelInfo = Application.ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
                return;

            frmGroupFireflow frm = new frmGroupFireflow();
            // This uses the same FireflowOption object as the simultaneous fire flow launcher;
            // only the form and the log label differ.
            if (frm.Init(pModelInfo.FireflowOption))
            {
                frm.ShowDialog();
                Application.Logger.AddLog(Core.Info.LogArea.Hydraulic, Core.Info.LogAction.Run, "Wildfire Simulation", "", "Run Wildfire Simulation.");
            }
        }

    

        /// <summary>
        /// Either a water or an asset license allows this. The form's Init is awaited before the
        /// dialog is shown.
        /// </summary>
        public static async void RunResilence()
        {
            // Check License
            Core.Info.AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            if (!AssetModule.AssetModule.IsWaterLicenseEligible() && !AssetModule.AssetModule.IsAssetLicenseEligible())
            {
                Application.ServiceModule.ShowMsg("It requires an AquaTwin Water or Asset license to launch Pipe Criticality.",
                    Core.Common.MessageCategory.Error);
                return;
            }

            frmResilence frm = new frmResilence();
            if (await frm.Init(pRegInfo))
                frm.ShowDialog();
        }

        public static async void RunPipeCriticalityReport()
        {
            Core.Info.AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // For any target other than valves, all category visibility flags are cleared and only
            // the resilience category is turned back on before the criticality editor opens.
            if (pRegInfo.RunBreakTarget != Core.Water.ResilienceTarget.Valve)
            {
                // Every entry in the visibility array is reset first, so after the next line
                // exactly one category (Resilience) is visible.
                for (int i = 0; i < pRegInfo.WaterCategaryVisible.Length; i++)
                {
                    pRegInfo.WaterCategaryVisible[i] = false;
                }
                pRegInfo.WaterCategaryVisible[(int)Core.Common.WaterAssetCategory.Resilience] = true;

                // TwinEditor is async void and is not awaited, so this method can return before
                // the criticality editor has closed.
                TwinEditor((int)Core.Common.WaterAssetType.PipeCriticality);
            }
            else
            {
                // For the valve target, results are read from the valve resilience file of the
                // active scenario. A null or empty list shows an error instead of opening the
                // report.
                string sValveResilFile = Application.AssetService.GetInstance().GetModelValveResiliencePath(pRegInfo.ActiveScenario);
                List<ResilienceData> pValveResilLst = ResilienceData.ReadData(sValveResilFile);
                if (pValveResilLst == null || pValveResilLst.Count < 1)
                {
                    Application.ServiceModule.ShowMsg("Valve resilience data is empty", Core.Common.MessageCategory.Error);
                    return;
                }

                frmValveResilienceReport frm = new frmValveResilienceReport();
                if (!frm.Init(pValveResilLst))
                    return;
                frm.ShowDialog();
            }
        }

        #region Valve Criticality
        public static async void RunValveCriticality()
        {
            // The null-conditional makes a missing model service give a null comparison, which is
            // not equal to true. The busy check then rests only on IsModelRunning.
            if (Application.ModelService.GetInstance()?.NativeWork.IsBusy == true || IsModelRunning)
            {
                Application.ServiceModule.ShowMsg("A native model simulation is already running.", Core.Common.MessageCategory.Error);
                return;
            }
            // Check License
            Core.Info.AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // Either a water or an asset license is accepted. If both checks fail, the form is
            // never created.
            if (!AssetModule.AssetModule.IsWaterLicenseEligible() && !AssetModule.AssetModule.IsAssetLicenseEligible())
            {
                Application.ServiceModule.ShowMsg("It requires an AquaTwin Water or Asset license to launch Valve Criticality.",
                    Core.Common.MessageCategory.Error);
                return;
            }

            // The stored criticality settings are passed to Init as returned. The report launcher
            // below treats a null result as meaning no results are available.
            Core.Info.ValveCriticalityInfo pValveCriticalityInfo = Application.AssetService.GetInstance().GetValveCriticalityInfo();

            frmValveCriticality frm = new frmValveCriticality();
            if (await frm.Init(pRegInfo,pValveCriticalityInfo))
                frm.ShowDialog();
        }

        public static async void RunValveCriticalityReport()
        {
            // The report opens only from existing criticality info; a null result shows an error
            // and stops.
            Core.Info.ValveCriticalityInfo pValveCriticalityInfo = Application.AssetService.GetInstance().GetValveCriticalityInfo();
            if (pValveCriticalityInfo == null)
            {
                Application.ServiceModule.ShowMsg("Valve Criticality report is not available.", Core.Common.MessageCategory.Error);
                return;
            }

            frmValveCriticalityReport frm = new frmValveCriticalityReport();
            if (!frm.Init(pValveCriticalityInfo, true))
                return;
            frm.ShowDialog();
        }
        #endregion

        #region Pipe Outage
        public static async void RunPipeOutageReport()
        {
            // A null pipe outage info means there is nothing to report, so an error is shown
            // instead.
            Core.Info.PipeOutageInfo pPipeOutageInfo = Application.AssetService.GetInstance().GetPipeOutageInfo();
            if (pPipeOutageInfo == null)
            {
                Application.ServiceModule.ShowMsg("Pipe outage report is not available.", Core.Common.MessageCategory.Error);
                return;
            }

            frmPipeOutageReport frm = new frmPipeOutageReport();
            // The report form is opened with false here, where the valve criticality report passes
            // true.
            if (!frm.Init(pPipeOutageInfo, false))
                return;
            frm.ShowDialog();
        }

        public static void RunOutage()
        {
            Core.Info.AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // The outage settings are created on the registration info when missing, so the form
            // works on an object that stays attached to pRegInfo.
            if (pRegInfo.OutageInfo == null)
                pRegInfo.OutageInfo = new Core.Info.OutageInfo();

            frmOutage frm = new frmOutage();
            if (frm.Init(pRegInfo.OutageInfo))
                frm.ShowDialog();
        }

        public static void RunPipeOutage()
        {
            // Check license
            Core.Info.AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // A failed license check only shows the message; the form is built and shown only in
            // the else branch.
            if (!AssetModule.AssetModule.IsWaterLicenseEligible() && !AssetModule.AssetModule.IsAssetLicenseEligible())
            {
                Application.ServiceModule.ShowMsg("It requires an AquaTwin Water or Asset license to launch Valve Criticality.",
                    Core.Common.MessageCategory.Error);
            }
            else
            {
                // Stored pipe outage settings are reused. When none exist, a new object is passed
                // to the form and is not attached to anything here.
                Core.Info.PipeOutageInfo pPipeOuatgeInfo = Application.AssetService.GetInstance().GetPipeOutageInfo();
                if (pPipeOuatgeInfo == null)
                    pPipeOuatgeInfo = new Core.Info.PipeOutageInfo();

                frmPipeOutage frm = new frmPipeOutage();
                if (frm.Init(pPipeOuatgeInfo))
                    frm.ShowDialog();
            }
        }

        public static void RunSWMMOutage()
        {
            Core.Info.AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // Like the water outage launcher, this creates the SWMM outage settings on the
            // registration info before the form uses them.
            if (pRegInfo.SWMMOutageInfo == null)
                pRegInfo.SWMMOutageInfo = new Core.Info.SWMMOutageInfo();

            frmSWMMOutage frm = new frmSWMMOutage();
            if (frm.Init(pRegInfo.SWMMOutageInfo))
                frm.ShowDialog();
        }
        #endregion
        public static async void RunIsolation()
        {
            Core.Info.AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // The isolation form gets only the registration info, and its Init is awaited before
            // the dialog opens.
            frmIsolation frm = new frmIsolation();
            if (await frm.Init(pRegInfo))
                frm.ShowDialog();
        }

        public static async void RunValvePrioritization()
        {
            Core.Info.AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // The prioritization settings are passed as returned, with no null check before Init.
            Core.Info.ValvePrioritizationInfo pValvePrioInfo = Application.AssetService.GetInstance().GetValvePrioritizationInfo();

            frmValvePrioritization frm = new frmValvePrioritization();
            if (await frm.Init(pRegInfo, pValvePrioInfo))
                frm.ShowDialog();

        }

        public static void RunPipeBreakAnalysis()
        {
            Core.Info.AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // Break analysis settings are created on the registration info when missing, so values
            // set in the form remain on pRegInfo.
            if (pRegInfo.PipeBreakAnalysisInfo == null)
                pRegInfo.PipeBreakAnalysisInfo = new Core.Info.PipeBreakAnalysisInfo();

            frmBreakAnalysis frm = new frmBreakAnalysis();
            if (frm.Init(pRegInfo.PipeBreakAnalysisInfo))
                frm.ShowDialog();
        }

        public static void RunEarthquake()
        {
            Core.Info.AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // Earthquake settings are created on the registration info in the same way before the
            // form opens.
            if (pRegInfo.EarthquakeInfo == null)
                pRegInfo.EarthquakeInfo = new Core.Info.EarthquakeInfo();

            frmEarthquake frm = new frmEarthquake();
            if (frm.Init(pRegInfo.EarthquakeInfo))
                frm.ShowDialog();
        }
        // The function opens rule editor
        public static void EditRuleControl()
        {
            Core.Info.AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // A water registration opens the water rule editor on ModelInfo. Any other
            // registration opens the SWMM rule editor on SWMMModelInfo.
            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = Application.ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                    return;

                frmRuleControl frm = new frmRuleControl();
                if (frm.Init(pModelInfo))
                    frm.ShowDialog();
            }
            else
            {
                SWMMModelInfo pModelInfo = Application.ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                    return;

                frmSWMMRuleControl frm = new frmSWMMRuleControl();
                if (frm.Init(pModelInfo))
                    frm.ShowDialog();
            }
        }

        /// <summary>
        /// nType is cast to WaterAssetType or SewerAssetType depending on the model, so the same
        /// number can mean different asset types in the two branches. The water branch passes true
        /// as Init's last flag, while TwinEditorAsync passes false.
        /// </summary>
        public static async void RangeReport(int nType)
        {
            // Check License
            Core.Info.AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = Application.ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                    return;

                if (!AssetModule.AssetModule.IsWaterLicenseEligible())
                {
                    Application.ServiceModule.ShowMsg("It requires an AquaTwin Water license to launch summary report.",
                        Core.Common.MessageCategory.Error);
                    return;
                }

                frmTwinEditor frm = new frmTwinEditor();
                // The active time step and the unit settings are read at launch and passed to
                // Init.
                int nTimeStep = AssetModule.ModelWrapper.GetActiveTimeStep();
                FlowUnit nFlowUnit = Application.ModelService.GetInstance().GetFlowUnit();
                PressureUnit nPressUnit = Application.ModelService.GetInstance().GetPressureUnit();
                if (await frm.Init((Core.Common.WaterAssetType)nType, pModelInfo, nTimeStep, nFlowUnit, nPressUnit, true))
                    frm.ShowDialog();
            }
            else
            {
                SWMMModelInfo pModelInfo = Application.ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                    return;

                // The sewer branch needs a sewer license instead of a water license.
                if (!AssetModule.AssetModule.IsSewerLicenseEligible())
                {
                    Application.ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to launch Twin Editor.",
                        Core.Common.MessageCategory.Error);
                    return;
                }

                SWMM.frmSWMMTwinEditor frm = new SWMM.frmSWMMTwinEditor();
                int nTimeStep = AssetModule.ModelWrapper.GetActiveTimeStep();
                SWMMFlowUnit nFlowUnit = AssetModule.ModelWrapper.GetSWMMFlowUnit();
                // The sewer report passes false as the last flag, the same value TwinEditorAsync
                // uses for its sewer call.
                if (await frm.Init((Core.Common.SewerAssetType)nType, pModelInfo, nTimeStep, nFlowUnit, false))
                    frm.ShowDialog();
            }
        }

        /// <summary>
        /// This wrapper discards the result of TwinEditorAsync, so callers cannot tell whether the
        /// editor opened or when it closed.
        /// </summary>
        public static async void TwinEditor(int nType, Core.Info.ReportInfo pReportInfo = null)
        {
            await TwinEditorAsync(nType, pReportInfo);
        }

        /// <summary>
        /// Returns false when the registration info or model is missing, or when the license check
        /// fails. Otherwise it returns the result of the form's Init, or true for sewer type 11.
        /// The property window refresh and the Edit log run after the dialog closes, even when Init
        /// failed.
        /// </summary>
        public static async Task<bool> TwinEditorAsync(int nType, Core.Info.ReportInfo pReportInfo = null, string launchToken = null, Action<IModelAttributesSemantic> onFormReady = null)
        {
            // Check License
            Core.Info.AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return false;

            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = Application.ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                    return false;

                if (!AssetModule.AssetModule.IsWaterLicenseEligible())
                {
                    Application.ServiceModule.ShowMsg("It requires an AquaTwin Water license to launch Twin Editor.",
                        Core.Common.MessageCategory.Error);
                    return false;
                }

                frmTwinEditor frm = new frmTwinEditor();
                int nTimeStep = AssetModule.ModelWrapper.GetActiveTimeStep();
                FlowUnit nFlowUnit = Application.ModelService.GetInstance().GetFlowUnit();
                PressureUnit nPressUnit = Application.ModelService.GetInstance().GetPressureUnit();
                // The last two arguments are the report flag, set to false here (RangeReport
                // passes true), and the optional report info forwarded from the caller.
                bool bInitialized = await frm.Init((Core.Common.WaterAssetType)nType, pModelInfo, nTimeStep, nFlowUnit, nPressUnit, false, pReportInfo);
                if (bInitialized)
                {
                    // The launch is bound with the label "water" and the caller's token before
                    // onFormReady runs, so the callback sees a bound form. The water dialog is
                    // owned by the main window; the sewer dialog below is shown without an owner.
                    frm.BindNormalModelAttributesLaunch("water", launchToken);
                    onFormReady?.Invoke(frm);
                    var pMainWin = AssetModule.WinControl.GetMainWindow();
                    frm.ShowDialog(pMainWin);
                }

                // This runs whether or not the form opened, so a failed Init still refreshes the
                // property window and writes an Edit log entry.
                if (AssetModule.DocWinProperty.Instance != null)
                {
                    AssetModule.DocWinProperty.Instance.RefreshTwinData();
                    Application.Logger.AddLog(Core.Info.LogArea.Model, Core.Info.LogAction.Edit, "Attribute", "", "Edit attributes.");
                }

                return bInitialized;
            }
            else
            {
                SWMMModelInfo pModelInfo = Application.ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                    return false;

                if(!AssetModule.AssetModule.IsSewerLicenseEligible())
                {
                    Application.ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to launch Twin Editor.",
                        Core.Common.MessageCategory.Error);
                    return false;
                }

                // Sewer type 11 goes to the 2D mesh attribute routine instead of the twin editor
                // form. True is returned without checking what that routine did.
                if (nType == 11) // 2D Mesh
                {
                    TwoDModelUtl.MeshAttributes();
                    return true;
                }
                else
                {
                    SWMM.frmSWMMTwinEditor frm = new SWMM.frmSWMMTwinEditor();
                    int nTimeStep = AssetModule.ModelWrapper.GetActiveTimeStep();
                    SWMMFlowUnit nFlowUnit = AssetModule.ModelWrapper.GetSWMMFlowUnit();
                    bool bInitialized = await frm.Init((Core.Common.SewerAssetType)nType, pModelInfo, nTimeStep, nFlowUnit, false, pReportInfo);
                    if (bInitialized)
                    {
                        // For sewer models, the launch label is the registration's asset category
                        // name in lower case, not a fixed string.
                        frm.BindNormalModelAttributesLaunch(pRegInfo.AssetCategory.ToString().ToLowerInvariant(), launchToken);
                        onFormReady?.Invoke(frm);
                        frm.ShowDialog();
                    }

                    // As in the water branch, the refresh and the log entry run after the dialog,
                    // whether or not Init succeeded.
                    if (AssetModule.DocWinProperty.Instance != null)
                    {
                        AssetModule.DocWinProperty.Instance.RefreshTwinData();
                        Application.Logger.AddLog(Core.Info.LogArea.Model, Core.Info.LogAction.Edit, "Attribute", "", "Edit attributes.");
                    }

                    return bInitialized;
                }

            }

        }

        /// <summary>
        /// Maps the table type to one model list and opens the shared table form on it. Table types
        /// not handled below, and null models or lists, return without showing anything.
        /// </summary>
        public static void EditTable(Core.Common.EditTableType nTableType)
        {
            Core.Info.AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // The controls table exists only for water models. Descriptions are filled in just
            // before the table opens so they reflect the current controls.
            if (nTableType == Core.Common.EditTableType.SimpleControlsTimed)
            {
                // The check happens before the model is read, so a non-water registration leaves
                // the controls table closed.
                if (!pRegInfo.IsWater())
                    return;

                WaterModelInfo pModelInfo = Application.ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null || pModelInfo.Controls == null)
                    return;

                pModelInfo.PopulateControlDescription();

                // The controls list goes to the private overload as an object, and the table type
                // tells the form how to read it.
                EditTable(nTableType, pModelInfo.Controls);
            }
            else if (nTableType == Core.Common.EditTableType.PatternsHeaders || nTableType == Core.Common.EditTableType.PatternsDetails)
            {
                // The header and detail tables both open the active network's pattern list; only
                // the table type passed in differs.
                if (pRegInfo.IsWater())
                {
                    // For water models the patterns come from ModelInfo; for SWMM models they come
                    // from SWMMModelInfo. Both lists reach the same private overload.
                    WaterModelInfo pModelInfo = Application.ModelService.GetInstance().ModelInfo;
                    if (pModelInfo == null || pModelInfo.Patterns == null)
                        return;

                    EditTable(nTableType, pModelInfo.Patterns);
                }
                else
                {
                    SWMMModelInfo pModelInfo = Application.ModelService.GetInstance().SWMMModelInfo;
                    if (pModelInfo == null || pModelInfo.Patterns == null)
                        return;

                    EditTable(nTableType, pModelInfo.Patterns);
                }
            }
            else if (nTableType == Core.Common.EditTableType.UHHeader || nTableType == Core.Common.EditTableType.UHDetails)
            {
                // Both the unit hydrograph header and detail tables open the SWMM UHGroups list.
                SWMMModelInfo pModelInfo = Application.ModelService.GetInstance().SWMMModelInfo;
                // Unit hydrograph tables are read from the SWMM model without an IsWater check, so
                // a missing SWMM model simply returns.
                if (pModelInfo == null || pModelInfo.UHGroups == null)
                    return;
                EditTable(nTableType, pModelInfo.UHGroups);
            }
        }

        /// <summary>
        /// The data is passed untyped, so the caller must pair each table type with the list shape
        /// the edit table form expects for it.
        /// </summary>
        private static void EditTable(Core.Common.EditTableType nTableType, object pData)
        {
            AssetModule.frmEditTable frm = new AssetModule.frmEditTable();
            if (!frm.Init(nTableType, pData))
                return;

            frm.ShowDialog();
        }

        /// <summary>
        /// The twin set editor receives only the type, ID and demand flag; no model or registration
        /// info is checked here.
        /// </summary>
        public static void TwinSetEditor(int nType, string sTwinSetID, bool bIsDemand = false)
        {
            frmTwinSetEditor frm = new frmTwinSetEditor();
            if (frm.Init(nType, sTwinSetID, bIsDemand))
                frm.ShowDialog();
        }

        /// <summary>
        /// Writes one value per junction feature: nFireField 1 writes FireAvailableFlow and 2
        /// writes ResPress, both into NumValueField. Any other value writes FireSaftyRating into
        /// the FireSaftyRating field. Returns true only when every row has been stored.
        /// </summary>
        public static async Task<bool> UpdateFireSaftyValuesAsync(int nFireField = 0)
        {
            WaterModelInfo pWaterModel = Application.ModelService.GetInstance().ModelInfo;
            if (pWaterModel == null)
                return false;

            FeatureLayer pAssetLayer = AssetModule.AssetModule.GetAssetLayer((int)Core.Common.WaterAssetType.Junction);
            if (pAssetLayer == null)
                return false;

            try
            {
                Core.Info.AssetRegInfo pAssetReginfo = Application.AssetService.GetInstance().AssetRegInfo;
                // The junction ID field name comes from the layer mapping, so the layer's own ID
                // column is matched against the model's AssetId.
                string sIDField = pAssetReginfo.LayerMappingInfo((int)Core.Common.WaterAssetType.Junction).IDField;

                // The layer definition and the row cursor are obtained before entering
                // QueuedTask.Run, where field lookup and row edits run on ArcGIS Pro's worker
                // thread.
                var pAssetDefinition = await AssetModule.LayerWrapper.GetDefinition(pAssetLayer);
                var pAssetCursor = await AssetModule.LayerWrapper.Search(pAssetLayer);
                return await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() => 
                {
                    // FindField returns a negative index when the mapped ID field is absent, which
                    // ends the update before any row is touched.
                    int nIDField = pAssetDefinition.FindField(sIDField);
                    if (nIDField < 0)
                    {
                        Application.ServiceModule.ShowMsg("Could not find asset ID field.", Core.Common.MessageCategory.Error);
                        return false;
                    }

                    int nFireSaftyField = -1;
                    // For example, nFireField 2 selects NumValueField here and later writes each
                    // junction's ResPress into it; nFireField 0 selects FireSaftyRating.
                    if (nFireField == 1 || nFireField == 2) //For both FireAvailableFlow and ResPress
                    {
                        nFireSaftyField = pAssetDefinition.FindField("NumValueField");
                    }
                    else
                    {
                        nFireSaftyField = pAssetDefinition.FindField("FireSaftyRating");
                    }

                    if (nFireSaftyField < 0)
                    {
                        Application.ServiceModule.ShowMsg("Could not find FireSaftyRating field.", Core.Common.MessageCategory.Error);
                        return false;
                    }

                    try
                    {
                        while (pAssetCursor.MoveNext())
                        {
                            var pAssetRow = pAssetCursor.Current;
                            // Each row's target field is cleared before lookup. A row with an
                            // empty ID, or with no junction whose AssetId matches, is stored with
                            // a null value instead of keeping its old one.
                            string sID = "";

                            if (nIDField > -1) sID = (string)pAssetRow[nIDField];

                            // Clear field value
                            pAssetRow[nFireSaftyField] = null;

                            // Update value
                            if (!string.IsNullOrEmpty(sID))
                            {
                                // Matching is a linear scan of Junctions for each row, taking the
                                // first junction with the same AssetId.
                                Junction pJunc = pWaterModel.Junctions.Where(asset => asset.AssetId == sID).FirstOrDefault();

                                if (pJunc != null)
                                {
                                    if (nFireField == 1)
                                    {
                                        pAssetRow[nFireSaftyField] = pJunc.FireAvailableFlow;
                                    }
                                    else if (nFireField == 2)
                                    {
                                        pAssetRow[nFireSaftyField] = pJunc.ResPress;
                                    }
                                    else
                                    {
                                        pAssetRow[nFireSaftyField] = pJunc.FireSaftyRating;
                                    }
                                }
                            }

                            // Store runs for every row, including rows that were only cleared, so
                            // the whole layer is rewritten on each call.
                            pAssetRow.Store();
                        }

                    }
                    catch (Exception ex)
                    {
                        // An exception stops the loop. Rows stored before the failure keep their
                        // new values, and false is returned.
                        Application.ServiceModule.ShowMsg("Could not update fire flow data. " + ex.Message, Core.Common.MessageCategory.Error);
                        return false;
                    }

                    return true;
                }, TaskCreationOptions.None);
            }
            catch (Exception ex)
            {
                // The outer catch covers failures before the worker task, such as reading the
                // registration info, the definition or the cursor, and reports them as a field
                // update error.
                Application.ServiceModule.ShowMsg("Could not update fire flow field. " + ex.Message, Core.Common.MessageCategory.Error);
                return false;
            }
        }

       #endregion
    }

}
