/*
 * Static launchers on the partial ModelModule class that open editing dialogs and analysis windows
 * for the current SWMM or water model. The five SWMM record editors share one flow: find the
 * record by AssetId in a list on the SWMMModelInfo from ModelService, then create it, clone it
 * through a JSON round trip, or edit it in place. A new or cloned record joins the model list and
 * the document tree only after its form sets m_bSave. The analysis launchers read AssetRegInfo or
 * model info from the singleton services, create missing option objects, check licenses in some
 * cases, and show a modal form only when its Init returns true.
 */
using Newtonsoft.Json;
using Prism.Ioc;
using Prism.Modularity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using CyneTra.Editor.SWMM;
using CyneTra.ModelModule.SWMM;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        #region SWMM

        /// <summary>
        /// Picks its mode from the arguments: an empty sID creates a new aquifer, a found sID with
        /// bClone copies it under a new id, and a found sID without bClone edits it. For example,
        /// EditAquifer("A1") edits A1, EditAquifer("A1", true) clones A1, and EditAquifer("")
        /// creates a new aquifer.
        /// </summary>
        public static void EditAquifer(string sID, bool bClone = false)
        {
            // With no SWMM model loaded, nothing happens and no message is shown.
            SWMMModelInfo pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo == null) return;
            // Creating the list here lets the lookup and the later Add run without null checks,
            // even on a model that has no aquifers yet.
            if (pSWMMModelInfo.Aquifers == null) pSWMMModelInfo.Aquifers = new List<Aquifer>();

            Aquifer pAquifer = null;

            if (!string.IsNullOrEmpty(sID))
            {
                // Ids are compared exactly, so case matters. If several entries share an id, the
                // first one in list order is used.
                pAquifer = pSWMMModelInfo.Aquifers.FirstOrDefault(p => p.AssetId == sID);

                // An unknown id stops both editing and cloning before any dialog opens, so no
                // record is created from a missing source.
                if (pAquifer == null)
                {
                    ServiceModule.ShowMsg(
                        "Could not find aquifer '" + sID + "'.", MessageCategory.Warning);
                    return;
                }
            }

            // Creating and cloning both need a fresh id, so both go through frmCreateAsset first.
            // Editing in place keeps the existing id.
            if (string.IsNullOrEmpty(sID) || bClone)
            {
                // The AssetInfo is typed as an aquifer, and frmCreateAsset writes the chosen id
                // into pAssetInfo.AssetID, which is read below.
                AssetInfo pAssetInfo = new AssetInfo(AssetIDType.Aquifer);
                frmCreateAsset frmAsset = new frmCreateAsset();
                if (!frmAsset.Init(pAssetInfo, true)) return;
                frmAsset.ShowDialog();
                // Cancelling the id dialog returns before anything is added or logged.
                if (!frmAsset.m_bOK) return;

                if (bClone == true)
                {
                    // Serializing and then deserializing with Json.NET builds a new object graph
                    // from the serialized members. Nested lists are therefore not shared with the
                    // source, and edits to the copy leave the original untouched. Members that
                    // Json.NET skips end up with their default values.
                    Aquifer pNew = JsonConvert.DeserializeObject<Aquifer>(JsonConvert.SerializeObject(pAquifer));
                    // The copy carries the source's id until this line replaces it with the id
                    // picked in the create dialog.
                    pNew.AssetId = pAssetInfo.AssetID;
                    frmAquifer pfrmAquifer = new frmAquifer();
                    // m_bSave is read below whether or not the dialog was shown, so an Init
                    // failure ends the same way as the user not saving.
                    if (pfrmAquifer.Init(pNew, true)) pfrmAquifer.ShowDialog();

                    // An unsaved copy is dropped, and the model list and tree stay as they were.
                    if (!pfrmAquifer.m_bSave) return;

                    // The record goes into the model list before the tree node is added, so the
                    // tree entry always has data behind it.
                    pSWMMModelInfo.Aquifers.Add(pNew);
                    DocWinData.Instance.AddAquiferToTree(pNew.AssetId);

                    // The clone log entry records the source aquifer's id, not the new one.
                    Logger.AddLog(LogArea.SWMM, LogAction.Clone, "Aquifer", pAquifer.AssetId, "Clone Aquifer data.");
                }
                else
                {
                    // A default-constructed aquifer gets only the new id. All other values come
                    // from the form.
                    pAquifer = new Aquifer();
                    pAquifer.AssetId = pAssetInfo.AssetID;
                    frmAquifer pfrmAquifer = new frmAquifer();
                    if (pfrmAquifer.Init(pAquifer, true)) pfrmAquifer.ShowDialog();

                    // If the form is not saved, the new aquifer is discarded and never reaches the
                    // model list.
                    if (!pfrmAquifer.m_bSave) return;

                    pSWMMModelInfo.Aquifers.Add(pAquifer);
                    DocWinData.Instance.AddAquiferToTree(pAquifer.AssetId);

                    Logger.AddLog(LogArea.SWMM, LogAction.Create, "Aquifer", pAquifer.AssetId, "Create Aquifer data.");
                }
            }
            else
            {
                // The object passed to the form is the one held in the model list, so no Add or
                // tree update is needed. Init is called without the second argument used by the
                // create and clone paths.
                if (pAquifer != null)
                {
                    frmAquifer frm = new frmAquifer();
                    if (frm.Init(pAquifer))
                    {
                        frm.ShowDialog();

                        // Only a saved edit is logged, and closing without saving leaves no log
                        // entry.
                        if (frm.m_bSave) Logger.AddLog(LogArea.SWMM, LogAction.Edit, "Aquifer", pAquifer.AssetId,
                            "Edit Aquifer data.");
                    }
                }
            }
        }

        /// <summary>
        /// Snow packs use the same create, clone and edit flow as EditAquifer: an empty sID creates
        /// a record, a found sID with bClone copies it, and otherwise the found record is edited in
        /// place.
        /// </summary>
        public static void EditSnowPack(string sID, bool bClone = false)
        {
            SWMMModelInfo pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo == null) return;
            // The list is created on first use so the lookup and Add below never work on null.
            if (pSWMMModelInfo.SnowPacks == null) pSWMMModelInfo.SnowPacks = new List<SnowPack>();

            SnowPack pSnowPack = null;

            if (!string.IsNullOrEmpty(sID))
            {
                pSnowPack = pSWMMModelInfo.SnowPacks.FirstOrDefault(p => p.AssetId == sID);

                // A missing id warns and returns before any dialog, even when cloning was asked
                // for.
                if (pSnowPack == null)
                {
                    ServiceModule.ShowMsg(
                        "Could not find Snow Pack '" + sID + "'.", MessageCategory.Warning);
                    return;
                }
            }

            // Creating and cloning both need a fresh id from frmCreateAsset, typed here as a snow
            // pack.
            if (string.IsNullOrEmpty(sID) || bClone)
            {
                AssetInfo pAssetInfo = new AssetInfo(AssetIDType.SnowPack);
                frmCreateAsset frmAsset = new frmCreateAsset();
                if (!frmAsset.Init(pAssetInfo, true)) return;
                frmAsset.ShowDialog();
                if (!frmAsset.m_bOK) return;

                if (bClone == true)
                {
                    // The JSON round trip gives an independent copy, and its id is replaced on the
                    // next line so the source and the copy do not share one.
                    SnowPack pNew = JsonConvert.DeserializeObject<SnowPack>(JsonConvert.SerializeObject(pSnowPack));
                    pNew.AssetId = pAssetInfo.AssetID;
                    frmSnowPack frm = new frmSnowPack();
                    if (frm.Init(pNew, true)) frm.ShowDialog();

                    // m_bSave is checked even if Init failed and no dialog was shown. An unsaved
                    // copy is discarded.
                    if (!frm.m_bSave) return;

                    pSWMMModelInfo.SnowPacks.Add(pNew);
                    DocWinData.Instance.AddSnowPackToTree(pNew.AssetId);

                    // The log uses the source snow pack's id rather than the clone's.
                    Logger.AddLog(LogArea.SWMM, LogAction.Clone, "Snow Pack", pSnowPack.AssetId, "Clone Snow Pack data.");
                }
                else
                {
                    pSnowPack = new SnowPack();
                    pSnowPack.AssetId = pAssetInfo.AssetID;
                    frmSnowPack frm = new frmSnowPack();
                    if (frm.Init(pSnowPack, true)) frm.ShowDialog();

                    // A new snow pack enters the list and tree only after the form is saved.
                    if (!frm.m_bSave) return;

                    pSWMMModelInfo.SnowPacks.Add(pSnowPack);
                    DocWinData.Instance.AddSnowPackToTree(pSnowPack.AssetId);

                    Logger.AddLog(LogArea.SWMM, LogAction.Create, "Snow Pack", pSnowPack.AssetId, "Create Snow Pack data.");
                }
            }
            else
            {
                // Editing works on the stored object itself, so saved changes need no re-insert
                // into the list.
                if (pSnowPack != null)
                {
                    frmSnowPack frm = new frmSnowPack();
                    if (frm.Init(pSnowPack))
                    {
                        frm.ShowDialog();

                        // Only a save through the form is logged.
                        if (frm.m_bSave) Logger.AddLog(LogArea.SWMM, LogAction.Edit, "Snow Pack", pSnowPack.AssetId,
                            "Edit Snow Pack data.");
                    }
                }
            }
        }

        /// <summary>
        /// Unit hydrograph groups (UHGroup) use the same create, clone and edit flow as
        /// EditAquifer, with AssetIDType.UnitHydrograph for the new id.
        /// </summary>
        public static void EditUH(string sID, bool bClone = false)
        {
            SWMMModelInfo pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo == null) return;
            // The list is created on first use so the lookup and Add below never work on null.
            if (pSWMMModelInfo.UHGroups == null) pSWMMModelInfo.UHGroups = new List<UHGroup>();

            UHGroup pUH = null;

            if (!string.IsNullOrEmpty(sID))
            {
                pUH = pSWMMModelInfo.UHGroups.FirstOrDefault(p => p.AssetId == sID);

                // An unknown id warns and returns before either the clone or the edit dialog
                // opens.
                if (pUH == null)
                {
                    ServiceModule.ShowMsg(
                        "Could not find unit hydrograph '" + sID + "'.", MessageCategory.Warning);
                    return;
                }
            }

            if (string.IsNullOrEmpty(sID) || bClone)
            {
                AssetInfo pAssetInfo = new AssetInfo(AssetIDType.UnitHydrograph);
                frmCreateAsset frmAsset = new frmCreateAsset();
                if (!frmAsset.Init(pAssetInfo, true)) return;
                frmAsset.ShowDialog();
                if (!frmAsset.m_bOK) return;

                if (bClone == true)
                {
                    // The JSON round trip yields a separate UHGroup whose nested data is not
                    // shared with the source. The new id overwrites the copied one on the next
                    // line.
                    UHGroup pNew = JsonConvert.DeserializeObject<UHGroup>(JsonConvert.SerializeObject(pUH));
                    pNew.AssetId = pAssetInfo.AssetID;
                    frmUH frm = new frmUH();
                    if (frm.Init(pNew, true)) frm.ShowDialog();

                    // Nothing is added if the form was not saved or its Init failed.
                    if (!frm.m_bSave) return;

                    pSWMMModelInfo.UHGroups.Add(pNew);
                    DocWinData.Instance.AddUHToTree(pNew.AssetId);

                    // The clone log records the source group's id.
                    Logger.AddLog(LogArea.SWMM, LogAction.Clone, "Unit Hydrograph", pUH.AssetId, "Clone unit hydrograph data.");
                }
                else
                {
                    // A fresh default UHGroup is filled in only through frmUH, and only a saved
                    // one is kept.
                    pUH = new UHGroup();
                    pUH.AssetId = pAssetInfo.AssetID;
                    frmUH frm = new frmUH();
                    if (frm.Init(pUH, true)) frm.ShowDialog();

                    if (!frm.m_bSave) return;

                    pSWMMModelInfo.UHGroups.Add(pUH);
                    DocWinData.Instance.AddUHToTree(pUH.AssetId);

                    Logger.AddLog(LogArea.SWMM, LogAction.Create, "Unit Hydrograph", pUH.AssetId, "Create unit hydrograph data.");
                }
            }
            else
            {
                // The stored group is edited in place, and a log entry is written only when the
                // form reports a save.
                if (pUH != null)
                {
                    frmUH frm = new frmUH();
                    if (frm.Init(pUH))
                    {
                        frm.ShowDialog();

                        if (frm.m_bSave) Logger.AddLog(LogArea.SWMM, LogAction.Edit, "Unit Hydrograph", pUH.AssetId,
                            "Edit unit hydrograph data.");
                    }
                }
            }
        }

        /// <summary>
        /// LID controls follow the same create, clone and edit flow as EditAquifer, with
        /// AssetIDType.LIDControl for new ids and frmLIDControl as the editor.
        /// </summary>
        public static void EditLIDControl(string sID, bool bClone = false)
        {
            SWMMModelInfo pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo == null) return;
            // The list is created on first use so the lookup and Add below never work on null.
            if (pSWMMModelInfo.LIDControls == null) pSWMMModelInfo.LIDControls = new List<LIDControl>();

            LIDControl pLID = null;

            if (!string.IsNullOrEmpty(sID))
            {
                pLID = pSWMMModelInfo.LIDControls.FirstOrDefault(p => p.AssetId == sID);

                // A missing id warns and returns before any dialog opens.
                if (pLID == null)
                {
                    ServiceModule.ShowMsg(
                        "Could not find LID control '" + sID + "'.", MessageCategory.Warning);
                    return;
                }
            }

            if (string.IsNullOrEmpty(sID) || bClone)
            {
                AssetInfo pAssetInfo = new AssetInfo(AssetIDType.LIDControl);
                frmCreateAsset frmAsset = new frmCreateAsset();
                if (!frmAsset.Init(pAssetInfo, true)) return;
                frmAsset.ShowDialog();
                if (!frmAsset.m_bOK) return;

                if (bClone == true)
                {
                    // The copy is rebuilt from JSON so it shares no nested objects with the
                    // source. It then gets the id chosen in frmCreateAsset.
                    LIDControl pNew = JsonConvert.DeserializeObject<LIDControl>(JsonConvert.SerializeObject(pLID));
                    pNew.AssetId = pAssetInfo.AssetID;
                    frmLIDControl frm = new frmLIDControl();
                    if (frm.Init(pNew, true)) frm.ShowDialog();

                    // Whether the clone is kept depends only on m_bSave, which is read even when
                    // Init returned false.
                    if (!frm.m_bSave) return;

                    pSWMMModelInfo.LIDControls.Add(pNew);
                    DocWinData.Instance.AddLIDControlToTree(pNew.AssetId);

                    // The clone log entry names the source control's id.
                    Logger.AddLog(LogArea.SWMM, LogAction.Clone, "LID", pLID.AssetId, "Clone LID data.");
                }
                else
                {
                    pLID = new LIDControl();
                    pLID.AssetId = pAssetInfo.AssetID;
                    frmLIDControl frm = new frmLIDControl();
                    if (frm.Init(pLID, true)) frm.ShowDialog();

                    // A new LID control is added to the list and tree only after a save.
                    if (!frm.m_bSave) return;

                    pSWMMModelInfo.LIDControls.Add(pLID);
                    DocWinData.Instance.AddLIDControlToTree(pLID.AssetId);

                    Logger.AddLog(LogArea.SWMM, LogAction.Create, "LID", pLID.AssetId, "Create LID data.");
                }
            }
            else
            {
                // Editing modifies the listed object directly, and only a saved edit is logged.
                if (pLID != null)
                {
                    frmLIDControl frm = new frmLIDControl();
                    if (frm.Init(pLID))
                    {
                        frm.ShowDialog();

                        if (frm.m_bSave) Logger.AddLog(LogArea.SWMM, LogAction.Edit, "LID", pLID.AssetId,
                            "Edit LID data.");
                    }
                }
            }
        }

        /// <summary>
        /// Inlets follow the same create, clone and edit flow as EditAquifer, with
        /// AssetIDType.Inlet for new ids and frmInlet as the editor.
        /// </summary>
        public static void EditInlet(string sID, bool bClone = false)
        {
            SWMMModelInfo pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo == null) return;
            // The list is created on first use so the lookup and Add below never work on null.
            if (pSWMMModelInfo.Inlets == null) pSWMMModelInfo.Inlets = new List<Inlet>();

            Inlet pInlet = null;

            if (!string.IsNullOrEmpty(sID))
            {
                pInlet = pSWMMModelInfo.Inlets.FirstOrDefault(p => p.AssetId == sID);

                // An unknown id warns and returns before any dialog opens.
                if (pInlet == null)
                {
                    ServiceModule.ShowMsg(
                        "Could not find inlet '" + sID + "'.", MessageCategory.Warning);
                    return;
                }
            }

            if (string.IsNullOrEmpty(sID) || bClone)
            {
                AssetInfo pAssetInfo = new AssetInfo(AssetIDType.Inlet);
                frmCreateAsset frmAsset = new frmCreateAsset();
                if (!frmAsset.Init(pAssetInfo, true)) return;
                frmAsset.ShowDialog();
                if (!frmAsset.m_bOK) return;

                if (bClone == true)
                {
                    // The JSON round trip gives the clone its own object graph. Its copied id is
                    // replaced by the new one on the next line.
                    Inlet pNew = JsonConvert.DeserializeObject<Inlet>(JsonConvert.SerializeObject(pInlet));
                    pNew.AssetId = pAssetInfo.AssetID;
                    frmInlet frm = new frmInlet();
                    if (frm.Init(pNew, true)) frm.ShowDialog();

                    // An unsaved or uninitialised clone form leaves the inlet list unchanged.
                    if (!frm.m_bSave) return;

                    pSWMMModelInfo.Inlets.Add(pNew);
                    DocWinData.Instance.AddInletToTree(pNew.AssetId);

                    // The clone log uses the source inlet's id.
                    Logger.AddLog(LogArea.SWMM, LogAction.Clone, "Inlet", pInlet.AssetId, "Clone Inlet data.");
                }
                else
                {
                    pInlet = new Inlet();
                    pInlet.AssetId = pAssetInfo.AssetID;
                    frmInlet frm = new frmInlet();
                    if (frm.Init(pInlet, true)) frm.ShowDialog();

                    // A newly created inlet is kept only when the form is saved.
                    if (!frm.m_bSave) return;

                    pSWMMModelInfo.Inlets.Add(pInlet);
                    DocWinData.Instance.AddInletToTree(pInlet.AssetId);

                    Logger.AddLog(LogArea.SWMM, LogAction.Create, "Inlet", pInlet.AssetId, "Create Inlet data.");
                }
            }
            else
            {
                // The stored inlet is edited in place, and only a saved edit is logged.
                if (pInlet != null)
                {
                    frmInlet frm = new frmInlet();
                    if (frm.Init(pInlet))
                    {
                        frm.ShowDialog();

                        if (frm.m_bSave) Logger.AddLog(LogArea.SWMM, LogAction.Edit, "Inlet", pInlet.AssetId, 
                            "Edit Inlet data.");
                    }
                }
            }
        }

        /// <summary>
        /// Opens the conduit capacity form with the current asset registry. If there is no
        /// registry, or Init returns false, no form is shown.
        /// </summary>
        public static void LaunchConduitCapacity()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            frmConduitCapacity frm = new frmConduitCapacity();
            if (!frm.Init(pRegInfo)) return;
            frm.ShowDialog();
        }

        /// <summary>
        /// The registry is checked here even though frmDesignHGL.Init takes no arguments, so the
        /// form only opens when a registry is loaded.
        /// </summary>
        public static void LaunchDesignHGL()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            frmDesignHGL frm = new frmDesignHGL();
            if (!frm.Init()) return;
            frm.ShowDialog();
        }
        #endregion

        #region Water
        /// <summary>
        /// The default arguments, -1 and "", are passed unchanged to frmSimpleControl.Init along
        /// with the water model.
        /// </summary>
        public static void EditSimpleControl(int nAssetType = -1, string sAssetID = "")
        {
            WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
            if (pWaterModelInfo == null) return;

            frmSimpleControl frm = new frmSimpleControl();
            // The dialog is shown only when Init accepts the model and the optional asset filter.
            if (frm.Init(pWaterModelInfo, nAssetType, sAssetID))
            {
                frm.ShowDialog();
            }
        }
        /// <summary>
        /// Hands the water model's FireflowOption to the form. The run is logged once the dialog
        /// closes, whatever the user did in it, as long as Init succeeded.
        /// </summary>
        public static void RunSimultaneousFF()
        {
            WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
            if (pWaterModelInfo == null) return;

            frmSimultaneousFireflow frm = new frmSimultaneousFireflow();
            if (frm.Init(pWaterModelInfo.FireflowOption))
            {
                frm.ShowDialog();
                Logger.AddLog(LogArea.EPANET, LogAction.Run, "Simultaneous Fire Flow", "", "Run Simultaneous Fire Flow.");
            }
        }

        /// <summary>
        /// Uses the same FireflowOption object as RunSimultaneousFF, so settings changed in either
        /// form affect both. The log label for this run reads "Wildfire Simulation".
        /// </summary>
        public static void RunGroupFF()
        {
            WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
            if (pWaterModelInfo == null) return;

            frmGroupFireflow frm = new frmGroupFireflow();
            if (frm.Init(pWaterModelInfo.FireflowOption))
            {
                frm.ShowDialog();
                Logger.AddLog(LogArea.EPANET, LogAction.Run, "Wildfire Simulation", "", "Run Wildfire Simulation.");
            }
        }

        /// <summary>
        /// A water license or an asset license is enough: the warning appears only when both checks
        /// fail. Init is awaited before the dialog is shown.
        /// </summary>
        public static async void RunResilence()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            if (!CyneTra.AssetModule.AssetModule.IsWaterLicenseEligible() &&  !CyneTra.AssetModule.AssetModule.IsAssetLicenseEligible())
            {
                ServiceModule.ShowMsg("It requires an AquaTwin Water or Asset license to launch Pipe Criticality.", MessageCategory.Warning);
                return;
            }

            frmResilence frm = new frmResilence();
            if (await frm.Init(pRegInfo)) frm.ShowDialog();
        }

        /// <summary>
        /// Chooses its report by RunBreakTarget. A non-valve target shows the twin editor with only
        /// category index 4 visible, and a valve target reads the valve resilience file for the
        /// active scenario.
        /// </summary>
        public static async void RunPipeCriticalityReport()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            if (pRegInfo.RunBreakTarget != ResilienceTarget.Valve)
            {
                // Every flag in WaterCategaryVisible is cleared before index 4 is set, so only
                // that entry stays visible when TwinEditor(5) runs. The array must have at least
                // five entries.
                for (int i = 0; i < pRegInfo.WaterCategaryVisible.Length; i++)
                {
                    pRegInfo.WaterCategaryVisible[i] = false;
                }
                pRegInfo.WaterCategaryVisible[4] = true;
                TwinEditor(5);
            }
            else
            {
                // The file path depends on the registry's ActiveScenario, so switching scenarios
                // changes which results are read.
                string sValveResilFile = AssetService.GetInstance().GetModelValveResiliencePath(pRegInfo.ActiveScenario);
                List<ResilienceData> pValveResilLst = ResilienceData.ReadData(sValveResilFile);
                // A null result and an empty list are treated the same way: a warning is shown and
                // no form opens.
                if (pValveResilLst == null || pValveResilLst.Count < 1)
                {
                    ServiceModule.ShowMsg("Valve resilience data is empty", MessageCategory.Warning);
                    return;
                }
               frmValveResilienceReport frm = new frmValveResilienceReport();
                if (!frm.Init(pValveResilLst)) return;
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// License gating matches RunResilence, needing either a water or an asset license. The
        /// valve criticality info is fetched from AssetService and passed as is, even when it is
        /// null.
        /// </summary>
        public static async void RunValveCriticality()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            if (!CyneTra.AssetModule.AssetModule.IsWaterLicenseEligible() && !CyneTra.AssetModule.AssetModule.IsAssetLicenseEligible())
            {
                ServiceModule.ShowMsg("It requires an AquaTwin Water or Asset license to launch Valve Criticality.", MessageCategory.Warning);
                return;
            }
            ValveCriticalityInfo pValveCriticalityInfo = AssetService.GetInstance().GetValveCriticalityInfo();
            frmValveCriticality frm = new frmValveCriticality();
            if (await frm.Init(pRegInfo, pValveCriticalityInfo))  frm.ShowDialog();
        }

        /// <summary>
        /// Needs no registry or license check, only existing valve criticality info. Init receives
        /// true as its second argument.
        /// </summary>
        public static async void RunValveCriticalityReport()
        {
            ValveCriticalityInfo pValveCriticalityInfo = AssetService.GetInstance().GetValveCriticalityInfo();
            if (pValveCriticalityInfo == null)
            {
                ServiceModule.ShowMsg("Valve Criticality report is not available.", MessageCategory.Warning);
                return;
            }
            frmValveCriticalityReport frm = new frmValveCriticalityReport();
            if (!frm.Init(pValveCriticalityInfo, true)) return;
            frm.ShowDialog();
        }

        /// <summary>
        /// The pipe outage report opens only when AssetService returns outage info. Init receives
        /// false as its second argument.
        /// </summary>
        public static async void RunPipeOutageReport()
        {
            PipeOutageInfo pPipeOutageInfo = AssetService.GetInstance().GetPipeOutageInfo();
            if (pPipeOutageInfo == null)
            {
                ServiceModule.ShowMsg("Pipe outage report is not available.", MessageCategory.Warning);
                return;
            }
            frmPipeOutageReport frm = new frmPipeOutageReport();
            if (!frm.Init(pPipeOutageInfo, false)) return;
            frm.ShowDialog();
        }

        /// <summary>
        /// A missing OutageInfo is created and stored on the registry before the form opens, so
        /// settings made in the form stay with the registry object.
        /// </summary>
        public static void RunOutage()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            if (pRegInfo.OutageInfo == null) pRegInfo.OutageInfo = new OutageInfo();
            frmOutage frm = new frmOutage();
            if (frm.Init(pRegInfo.OutageInfo))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Needs a water or asset license. When AssetService returns no pipe outage info, a new
        /// object is passed to the form, but it is not stored back on the service here.
        /// </summary>
        public static void RunPipeOutage()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            if (!CyneTra.AssetModule.AssetModule.IsWaterLicenseEligible() && !CyneTra.AssetModule.AssetModule.IsAssetLicenseEligible())
            {
                ServiceModule.ShowMsg("It requires an AquaTwin Water or Asset license to launch Valve Criticality.", MessageCategory.Warning);
                return;
            }
            PipeOutageInfo pPipeOutageInfo = AssetService.GetInstance().GetPipeOutageInfo();
            if (pPipeOutageInfo == null) pPipeOutageInfo = new PipeOutageInfo();
            frmPipeOutage frm = new frmPipeOutage();
            if (frm.Init(pPipeOutageInfo))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// A missing SWMMOutageInfo is created and attached to the registry, so the form always
        /// receives an object stored on the registry.
        /// </summary>
        public static void RunSWMMOutage()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            if (pRegInfo.SWMMOutageInfo == null) pRegInfo.SWMMOutageInfo = new SWMMOutageInfo();
            frmSWMMOutage frm = new frmSWMMOutage();
            if (frm.Init(pRegInfo.SWMMOutageInfo))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// The isolation form is set up from the registry alone. Init is awaited before the dialog
        /// opens.
        /// </summary>
        public static async void RunIsolation()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            frmIsolation frm = new frmIsolation();
            if (await frm.Init(pRegInfo))  frm.ShowDialog();
        }

        /// <summary>
        /// The prioritization info from AssetService is passed alongside the registry without a
        /// null check, so handling a missing value is up to frmValvePrioritization.Init.
        /// </summary>
        public static async void RunValvePrioritization()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            ValvePrioritizationInfo pValvePrioInfo = AssetService.GetInstance().GetValvePrioritizationInfo();
            frmValvePrioritization frm = new frmValvePrioritization();
            if (await frm.Init(pRegInfo, pValvePrioInfo)) frm.ShowDialog();
        }

        /// <summary>
        /// PipeBreakAnalysisInfo is created on the registry when missing, so the form always edits
        /// a value stored on the registry.
        /// </summary>
        public static void RunPipeBreakAnalysis()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            if (pRegInfo.PipeBreakAnalysisInfo == null) pRegInfo.PipeBreakAnalysisInfo = new PipeBreakAnalysisInfo();
            frmBreakAnalysis frm = new frmBreakAnalysis();
            if (frm.Init(pRegInfo.PipeBreakAnalysisInfo))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// EarthquakeInfo is created on the registry when missing and then passed to frmEarthquake
        /// for editing.
        /// </summary>
        public static void RunEarthquake()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            if (pRegInfo.EarthquakeInfo == null) pRegInfo.EarthquakeInfo = new EarthquakeInfo();
            frmEarthquake frm = new frmEarthquake();
            if (frm.Init(pRegInfo.EarthquakeInfo))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Chooses the rule editor by the registry's IsWater. A water registry edits the
        /// EPANET-side ModelInfo, and any other registry edits the SWMM model info. Either branch
        /// returns quietly if its model is not loaded.
        /// </summary>
        public static void EditRuleControl()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            if (pRegInfo.IsWater())
            {
                WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
                if (pWaterModelInfo == null) return;

                frmRuleControl frm = new frmRuleControl();
                if (frm.Init(pWaterModelInfo))
                {
                    frm.ShowDialog();
                }
            }
            else
            {
                SWMMModelInfo pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModelInfo == null) return;

                frmSWMMRuleControl frm = new frmSWMMRuleControl();
                if (frm.Init(pSWMMModelInfo))
                {
                    frm.ShowDialog();
                }
            }
        }
        #endregion

        #region Twin Editor
        /// <summary>
        /// The same integer nType is cast to WaterAssetType or SewerAssetType depending on IsWater,
        /// so one value means different asset kinds in the two branches. Water needs a water
        /// license and sewer needs a sewer license.
        /// </summary>
        public static async void RangeReport(int nType)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null) return;
                if (!CyneTra.AssetModule.AssetModule.IsWaterLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Water license to launch summary report.", MessageCategory.Warning);
                    return;
                }
                frmTwinEditor frm = new frmTwinEditor();
                // The active time step and the flow and pressure units are read just before Init,
                // so the report reflects the state at launch time.
                int nTimeStep = ModelWrapper.GetActiveTimeStep();
                FlowUnit nFlowUnit = ModelService.GetInstance().GetFlowUnit();
                PressureUnit nPressUnit = ModelService.GetInstance().GetPressureUnit();
                if (await frm.Init((WaterAssetType)nType, pModelInfo, nTimeStep, nFlowUnit, nPressUnit, true))
                {
                    frm.ShowDialog();
                }
            }
            else
            {
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null) return;
                // The sewer branch checks only the sewer license. The water or asset fallback used
                // by other launchers does not apply here.
                if (!CyneTra.AssetModule.AssetModule.IsSewerLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to launch Twin Editor.", MessageCategory.Warning);
                    return;
                }
                CyneTra.ModelModule.SWMM.frmSWMMTwinEditor frm = new CyneTra.ModelModule.SWMM.frmSWMMTwinEditor();
                // The SWMM branch reads its flow unit from ModelWrapper and passes no pressure
                // unit.
                int nTimeStep = ModelWrapper.GetActiveTimeStep();
                SWMMFlowUnit nFlowUnit = ModelWrapper.GetSWMMFlowUnit();
                if (await frm.Init((SewerAssetType)nType, pModelInfo, nTimeStep, nFlowUnit))
                {
                    frm.ShowDialog();
                }
            }
        }
        #endregion
    }
}
