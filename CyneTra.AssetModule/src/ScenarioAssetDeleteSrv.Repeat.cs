/*
 * Removes a caller-supplied set of asset IDs from every stored scenario except the active one,
 * doing the work on a background worker behind a progress form. DeleteScenarioAssets keeps the
 * per-type ID sets in m_pAssetLists, hooks DoWorkDelete to the form's worker and publishes the
 * progress info on ModelService, and DoWorkDelete later reads both back. For each other scenario,
 * DoWorkDelete opens a water or a SWMM model according to the asset register. It then walks the
 * element types in enum order, drops entries whose AssetId is in that type's set, and saves the
 * model only if something was removed.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Layouts.Events;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Events;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Core = ArcGIS.Core;
using DDM = CyneTra.DataModel;
using Mod = ArcGIS.Desktop.Mapping;
using CyneTra.Calculator;
using CyneTra.Core.Common;
using CyneTra.Core.ConnectionManager;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.Core.SWMM;
using CyneTra.Application;
using System.ComponentModel;
using CyneTra.Editor;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Its only state is the ID sets handed to the last DeleteScenarioAssets call, so the same
    /// instance must stay reachable while the worker handler runs, because the handler reads that
    /// field.
    /// </summary>
    public class ScenarioAssetDeleteSrv
    {
        /// <summary>
        /// Holds one ID set per element type, indexed by the int value of WaterAlternativeType or
        /// SewerAlternativeType, so the same slot means a different type depending on the model
        /// kind. The array must reach index (int)WaterAlternativeType.Pipe or
        /// (int)SewerAlternativeType.Raingage. A null or empty slot means nothing of that type is
        /// removed.
        /// </summary>
        public HashSet<string>[] m_pAssetLists;

        /// <summary>
        /// Deletion happens in DoWorkDelete, not here. This method only stores the sets, prepares
        /// the progress form and shows it.
        /// </summary>
        public void DeleteScenarioAssets(HashSet<string>[] pAssetLists)
        {
            // Kept in a field because DoWorkDelete receives only the sender and the event args
            // from the worker, so it reads the sets from here.
            m_pAssetLists = pAssetLists;

            ProgressStatusInfo pPSI = new ProgressStatusInfo("Delete Assets");

            frmCreateProgressStatus pFrm = new frmCreateProgressStatus();
            pPSI.Message = "Deleting assets from scenarios...";
            // Attached before Init and Show, so the form's worker already has its work method by
            // the time the form is set up and displayed.
            pFrm.BackgroundWorker.DoWork += new DoWorkEventHandler(this.DoWorkDelete);

            // Init gets the progress info and a true flag. When it returns false, the method
            // leaves before publishing the progress info or showing the form.
            if (!pFrm.Init(pPSI, true))
                return;

            // DoWorkDelete fetches this same object from ModelService and writes the worker and
            // event args into it, so it has to be published here for the work to report progress
            // or see cancellation.
            ModelService.GetInstance().ProgressStatusInfo = pPSI;
            pFrm.Show();
        }

        /// <summary>
        /// The outcome is reported through ServiceModule messages and the saved scenarios, not
        /// through e.Result. The method leaves early without any message when there is no asset
        /// register, or when there are fewer than two scenarios.
        /// </summary>
        public void DoWorkDelete(object sender, DoWorkEventArgs e)
        {
            // The register decides below whether each scenario is opened as a water model or a
            // SWMM model.
            AssetRegInfo pARI = AssetService.GetInstance().AssetRegInfo;
            if (pARI == null)
                return;

            // The active scenario is both the reference passed to every twin check and the one
            // scenario that is never edited.
            ScenarioInfo pSIBase = AssetService.GetInstance().GetActiveScenarioInfo();
            if (pSIBase == null)
            {
                ServiceModule.ShowMsg("Could not get current scenario information.", MessageCategory.Error);
                return;
            }

            // The list includes the active scenario, which is recognised by name inside the loop
            // rather than being removed from the list.
            List<ScenarioInfo> sInfos = AssetService.GetInstance().GetScenarioInfos();
            // At least two scenarios are needed because the active one is always skipped, so with
            // a null list, 0 or 1 entries there is nothing else to change.
            if (sInfos == null || sInfos.Count < 2)
                return;

            // The worker and args are stored on the shared progress info. From here on,
            // cancellation checks and progress reports both go through pPSI rather than the local
            // variables.
            BackgroundWorker worker = sender as BackgroundWorker;
            ProgressStatusInfo pPSI = ModelService.GetInstance().ProgressStatusInfo;
            pPSI.Worker = worker;
            pPSI.WorkEventArgs = e;

            // nScenarioCount includes the active scenario and any null or unnamed entries, so
            // every entry advances the progress even when it is skipped.
            int nScenarioCount = sInfos.Count;
            int nCount2 = 0;
            foreach (ScenarioInfo pSI in sInfos)
            {
                //프로그래스 상태 갱신...
                if (pPSI.Worker.CancellationPending)
                {
                    // Cancellation is checked once per scenario, before that scenario is opened,
                    // so a scenario already being processed finishes and is saved. Returning here
                    // also skips the final completion message.
                    pPSI.WorkEventArgs.Cancel = true;
                    return;
                }
                else
                {
                    // Progress starts at 50 and rises with integer division, based on how many
                    // entries came before this one. For 4 scenarios, nCount2 = 0, 1, 2, 3 gives
                    // 50, 62, 75, 87, so the loop never reports 100.
                    int nReportProgress = 50 + (100 * nCount2 / (nScenarioCount*2));
                    // Only values above HighestPercentageReached are reported, so the bar never
                    // moves backwards. If the shared info already holds a higher value from
                    // earlier work, nothing is reported until this loop passes it.
                    if(nReportProgress> pPSI.HighestPercentageReached)
                    {
                        pPSI.HighestPercentageReached = nReportProgress;
                        pPSI.Worker.ReportProgress(nReportProgress);
                    }
                    // Counted here, before the null and name checks, so skipped entries still move
                    // the bar.
                    nCount2++;
                }
                //--프로그래스 상태 갱신...

                if (pSI == null)
                    continue;

                // The name is what the scenario is opened by and what the messages show. Entries
                // without one cannot be opened and are passed over.
                string sName = pSI.Name;
                if (String.IsNullOrEmpty(sName))
                    continue;

                // Uses ordinal string equality, so only a scenario whose name matches the active
                // one exactly is left untouched.
                if (sName == pSIBase.Name)
                    continue;

                // Set by any removal of any type and checked once after all types are done, so a
                // scenario is saved at most once and only when it changed.
                bool isUpdated = false;

                // The water and sewer branches have the same shape, but they index m_pAssetLists
                // with different enums.
                if (pARI.IsWater())
                {
                    // A failed open is reported and the scenario is skipped, and the remaining
                    // scenarios are still processed.
                    WaterModelInfo pWMI = AssetService.GetInstance().OpenModelInfo(sName);
                    if (pWMI == null)
                    {
                        ServiceModule.ShowMsg("Could not open scenario " + sName + ".", MessageCategory.Error);
                        continue;
                    }

                    // Visits every integer value from Junction through Pipe. A value with no
                    // matching case falls through the switch and does nothing.
                    for (WaterAlternativeType aAlterType = WaterAlternativeType.Junction; aAlterType <= WaterAlternativeType.Pipe; aAlterType++)
                    {
                        // The same number selects the slot in m_pAssetLists and is passed to
                        // IdenticalTwinSet, so the set and the twin check always refer to the same
                        // type.
                        int nASTAlterType = (int)aAlterType;

                        // A missing or empty set means nothing of this type was selected, so the
                        // model's list is left as is and no twin check is made.
                        if (m_pAssetLists[nASTAlterType]==null || m_pAssetLists[nASTAlterType].Count<1)
                            continue;

                        // Inside this switch, continue applies to the enclosing for loop and moves
                        // on to the next element type, which has the same effect as break here.
                        switch (aAlterType)
                        {
                            #region Junction
                            case WaterAlternativeType.Junction:
                                {
                                    // Junctions are skipped only when both the junction twin check
                                    // and the separate demand twin check return true for the
                                    // active scenario and this one. If either returns false, the
                                    // junction list is scanned.
                                    if (ScenarioUtl.IdenticalTwinSet((int)aAlterType, pSIBase, pSI)
                                        && ScenarioUtl.IdenticalDemandTwinSet(pSIBase, pSI)) continue;

                                    // A model with no junction list has nothing to remove, so the
                                    // loop moves on to the next type.
                                    if (pWMI.Junctions == null) continue;

                                    int nCount = pWMI.Junctions.Count;
                                    // Walking backwards keeps the indices of entries not yet
                                    // visited valid after RemoveAt. With IDs [A, B, C] and the set
                                    // {A, B}, i=2 keeps C, i=1 removes B and i=0 removes A,
                                    // leaving [C].
                                    for (int i = nCount - 1; i >= 0; i--)
                                    {
                                        CyneTra.Core.Water.Junction aAssetInfo = pWMI.Junctions[i];
                                        if (aAssetInfo == null)
                                            continue;

                                        // Entries with a null or empty AssetId are never removed,
                                        // whatever the set holds.
                                        if (String.IsNullOrEmpty(aAssetInfo.AssetId))
                                            continue;

                                        // The lookup uses the HashSet's own comparer, so matching
                                        // follows whatever comparer the caller built the set with.
                                        if (!m_pAssetLists[nASTAlterType].Contains(aAssetInfo.AssetId))
                                            continue;

                                        // Removal only changes the in-memory model, and nothing is
                                        // written until SaveScenarioData runs after all types are
                                        // processed.
                                        pWMI.Junctions.RemoveAt(i);
                                        isUpdated = true;
                                    }
                                }
                                break;
                            #endregion //junction

                            #region tank
                            case WaterAlternativeType.Tank:
                                {
                                    // Unlike junctions, tanks and the remaining water types are
                                    // skipped on the type's own twin check alone, with no demand
                                    // check.
                                    if (ScenarioUtl.IdenticalTwinSet((int)aAlterType, pSIBase, pSI))
                                        continue;

                                    if (pWMI.Tanks == null) continue;

                                    int nCount = pWMI.Tanks.Count;
                                    for (int i = nCount - 1; i >= 0; i--)
                                    {
                                        Tank aAssetInfo = pWMI.Tanks[i];
                                        if (aAssetInfo == null)
                                            continue;

                                        if (String.IsNullOrEmpty(aAssetInfo.AssetId))
                                            continue;

                                        if (!m_pAssetLists[nASTAlterType].Contains(aAssetInfo.AssetId))
                                            continue;

                                        pWMI.Tanks.RemoveAt(i);
                                        isUpdated = true;
                                    }
                                }
                                break;
                            #endregion 

                            #region reservoir
                            // Reservoirs follow the same pattern of twin check, null list check,
                            // then a backwards scan removing matching IDs.
                            case WaterAlternativeType.Reservoir:
                                {
                                    if (ScenarioUtl.IdenticalTwinSet((int)aAlterType, pSIBase, pSI))
                                        continue;

                                    if (pWMI.Reservoirs == null) continue;

                                    int nCount = pWMI.Reservoirs.Count;
                                    for (int i = nCount - 1; i >= 0; i--)
                                    {
                                        Reservoir aAssetInfo = pWMI.Reservoirs[i];
                                        if (aAssetInfo == null)
                                            continue;

                                        if (String.IsNullOrEmpty(aAssetInfo.AssetId))
                                            continue;

                                        if (!m_pAssetLists[nASTAlterType].Contains(aAssetInfo.AssetId))
                                            continue;

                                        pWMI.Reservoirs.RemoveAt(i);
                                        isUpdated = true;
                                    }
                                }
                                break;
                            #endregion 

                            #region pump
                            // Water pumps use CyneTra.Core.Water.Pump, while the sewer branch uses
                            // CyneTra.Core.SWMM.Pump, hence the fully qualified name below.
                            case WaterAlternativeType.Pump:
                                {
                                    if (ScenarioUtl.IdenticalTwinSet((int)aAlterType, pSIBase, pSI))
                                        continue;

                                    if (pWMI.Pumps == null) continue;

                                    int nCount = pWMI.Pumps.Count;
                                    for (int i = nCount - 1; i >= 0; i--)
                                    {
                                        CyneTra.Core.Water.Pump aAssetInfo = pWMI.Pumps[i];
                                        if (aAssetInfo == null)
                                            continue;

                                        if (String.IsNullOrEmpty(aAssetInfo.AssetId))
                                            continue;

                                        if (!m_pAssetLists[nASTAlterType].Contains(aAssetInfo.AssetId))
                                            continue;

                                        pWMI.Pumps.RemoveAt(i);
                                        isUpdated = true;
                                    }
                                }
                                break;
                            #endregion 

                            #region valve
                            case WaterAlternativeType.Valve:
                                {
                                    if (ScenarioUtl.IdenticalTwinSet((int)aAlterType, pSIBase, pSI))
                                        continue;

                                    if (pWMI.Valves == null) continue;

                                    int nCount = pWMI.Valves.Count;
                                    for (int i = nCount - 1; i >= 0; i--)
                                    {
                                        Valve aAssetInfo = pWMI.Valves[i];
                                        if (aAssetInfo == null)
                                            continue;

                                        if (String.IsNullOrEmpty(aAssetInfo.AssetId))
                                            continue;

                                        if (!m_pAssetLists[nASTAlterType].Contains(aAssetInfo.AssetId))
                                            continue;

                                        pWMI.Valves.RemoveAt(i);
                                        isUpdated = true;
                                    }
                                }
                                break;
                            #endregion 

                            #region pipe
                            // Pipe is the last water value visited, so for water models
                            // m_pAssetLists must have a slot at (int)WaterAlternativeType.Pipe.
                            case WaterAlternativeType.Pipe:
                                {
                                    if (ScenarioUtl.IdenticalTwinSet((int)aAlterType, pSIBase, pSI))
                                        continue;

                                    if (pWMI.Pipes == null) continue;

                                    int nCount = pWMI.Pipes.Count;
                                    for (int i = nCount - 1; i >= 0; i--)
                                    {
                                        Pipe aAssetInfo = pWMI.Pipes[i];
                                        if (aAssetInfo == null)
                                            continue;

                                        if (String.IsNullOrEmpty(aAssetInfo.AssetId))
                                            continue;

                                        if (!m_pAssetLists[nASTAlterType].Contains(aAssetInfo.AssetId))
                                            continue;

                                        pWMI.Pipes.RemoveAt(i);
                                        isUpdated = true;
                                    }
                                }
                                break;
                                #endregion //pipe
                        }
                    }

                    // Scenarios with no removals are neither saved nor announced.
                    if (isUpdated)
                    {
                        // The whole edited model is saved for this scenario in one call after
                        // every type has been processed.
                        AssetService.GetInstance().SaveScenarioData(pSI, pWMI);
                        // One message per saved scenario, so the user can see which scenarios were
                        // changed.
                        ServiceModule.ShowMsg("Scenario " + sName + " has been updated.", MessageCategory.Error);
                    }
                }
                else
                {
                    // Any register that is not water is opened as a SWMM model.
                    SWMMModelInfo pSMMI = AssetService.GetInstance().OpenSWMMModelInfo(sName);
                    if (pSMMI == null)
                    {
                        ServiceModule.ShowMsg("Could not open scenario " + sName + ".", MessageCategory.Error);
                        continue;
                    }

                    // Uses the same enumeration scheme as the water branch, here over Junction
                    // through Raingage, and the slots of m_pAssetLists now mean sewer types.
                    for (SewerAlternativeType aAlterType = SewerAlternativeType.Junction; aAlterType <= SewerAlternativeType.Raingage; aAlterType++)
                    {
                        int nASTAlterType = (int)aAlterType;

                        if (m_pAssetLists[nASTAlterType] == null || m_pAssetLists[nASTAlterType].Count < 1)
                            continue;

                        switch (aAlterType)
                        {
                            #region junction

                            // Sewer junctions use only the type twin check, with no demand check
                            // as in the water branch.
                            case SewerAlternativeType.Junction:
                                {
                                    if (ScenarioUtl.IdenticalTwinSet((int)aAlterType, pSIBase, pSI))
                                        continue;

                                    if (pSMMI.Junctions == null) continue;

                                    int nCount = pSMMI.Junctions.Count;
                                    for (int i = nCount - 1; i >= 0; i--)
                                    {
                                        CyneTra.Core.SWMM.Junction aAssetInfo = pSMMI.Junctions[i];
                                        if (aAssetInfo == null)
                                            continue;

                                        if (String.IsNullOrEmpty(aAssetInfo.AssetId))
                                            continue;

                                        if (!m_pAssetLists[nASTAlterType].Contains(aAssetInfo.AssetId))
                                            continue;

                                        pSMMI.Junctions.RemoveAt(i);
                                        isUpdated = true;
                                    }
                                }
                                break;

                            #endregion junction

                            #region outfall

                            // Outfalls and the sewer cases that follow repeat the junction
                            // pattern, each against its own list on the SWMM model.
                            case SewerAlternativeType.Outfall:
                                {
                                    if (ScenarioUtl.IdenticalTwinSet( (int)aAlterType, pSIBase, pSI))
                                        continue;

                                    if (pSMMI.Outfalls == null) continue;

                                    int nCount = pSMMI.Outfalls.Count;
                                    for (int i = nCount - 1; i >= 0; i--)
                                    {
                                        Outfall aAssetInfo = pSMMI.Outfalls[i];
                                        if (aAssetInfo == null)
                                            continue;

                                        if (String.IsNullOrEmpty(aAssetInfo.AssetId))
                                            continue;

                                        if (!m_pAssetLists[nASTAlterType].Contains(aAssetInfo.AssetId))
                                            continue;

                                        pSMMI.Outfalls.RemoveAt(i);
                                        isUpdated = true;
                                    }
                                }
                                break;

                            #endregion

                            #region divider

                            case SewerAlternativeType.Divider:
                                {
                                    if (ScenarioUtl.IdenticalTwinSet( (int)aAlterType, pSIBase, pSI))
                                        continue;

                                    if (pSMMI.Dividers == null) continue;

                                    int nCount = pSMMI.Dividers.Count;
                                    for (int i = nCount - 1; i >= 0; i--)
                                    {
                                        Divider aAssetInfo = pSMMI.Dividers[i];
                                        if (aAssetInfo == null)
                                            continue;

                                        if (String.IsNullOrEmpty(aAssetInfo.AssetId))
                                            continue;

                                        if (!m_pAssetLists[nASTAlterType].Contains(aAssetInfo.AssetId))
                                            continue;

                                        pSMMI.Dividers.RemoveAt(i);
                                        isUpdated = true;
                                    }
                                }
                                break;

                            #endregion

                            #region storage

                            case SewerAlternativeType.Storage:
                                {
                                    if (ScenarioUtl.IdenticalTwinSet( (int)aAlterType, pSIBase, pSI))
                                        continue;

                                    if (pSMMI.Storages == null) continue;

                                    int nCount = pSMMI.Storages.Count;
                                    for (int i = nCount - 1; i >= 0; i--)
                                    {
                                        Storage aAssetInfo = pSMMI.Storages[i];
                                        if (aAssetInfo == null)
                                            continue;

                                        if (String.IsNullOrEmpty(aAssetInfo.AssetId))
                                            continue;

                                        if (!m_pAssetLists[nASTAlterType].Contains(aAssetInfo.AssetId))
                                            continue;


                                        pSMMI.Storages.RemoveAt(i);
                                        isUpdated = true;
                                    }
                                }
                                break;

                            #endregion

                            #region pump

                            case SewerAlternativeType.Pump:
                                {
                                    if (ScenarioUtl.IdenticalTwinSet( (int)aAlterType, pSIBase, pSI))
                                        continue;

                                    if (pSMMI.Pumps == null) continue;

                                    int nCount = pSMMI.Pumps.Count;
                                    for (int i = nCount - 1; i >= 0; i--)
                                    {
                                        CyneTra.Core.SWMM.Pump aAssetInfo = pSMMI.Pumps[i];
                                        if (aAssetInfo == null)
                                            continue;

                                        if (String.IsNullOrEmpty(aAssetInfo.AssetId))
                                            continue;

                                        if (!m_pAssetLists[nASTAlterType].Contains(aAssetInfo.AssetId))
                                            continue;

                                        pSMMI.Pumps.RemoveAt(i);
                                        isUpdated = true;
                                    }
                                }
                                break;

                            #endregion

                            #region orifice

                            case SewerAlternativeType.Orifice:
                                {
                                    if (ScenarioUtl.IdenticalTwinSet( (int)aAlterType, pSIBase, pSI))
                                        continue;

                                    if (pSMMI.Orifices == null) continue;

                                    int nCount = pSMMI.Orifices.Count;
                                    for (int i = nCount - 1; i >= 0; i--)
                                    {
                                        Orifice aAssetInfo = pSMMI.Orifices[i];
                                        if (aAssetInfo == null)
                                            continue;

                                        if (String.IsNullOrEmpty(aAssetInfo.AssetId))
                                            continue;

                                        if (!m_pAssetLists[nASTAlterType].Contains(aAssetInfo.AssetId))
                                            continue;

                                        pSMMI.Orifices.RemoveAt(i);
                                        isUpdated = true;
                                    }
                                }
                                break;

                            #endregion

                            #region weir

                            case SewerAlternativeType.Weir:
                                {
                                    if (ScenarioUtl.IdenticalTwinSet((int)aAlterType, pSIBase, pSI))
                                        continue;

                                    if (pSMMI.Weirs == null) continue;

                                    int nCount = pSMMI.Weirs.Count;
                                    for (int i = nCount - 1; i >= 0; i--)
                                    {
                                        Weir aAssetInfo = pSMMI.Weirs[i];
                                        if (aAssetInfo == null)
                                            continue;

                                        if (String.IsNullOrEmpty(aAssetInfo.AssetId))
                                            continue;

                                        if (!m_pAssetLists[nASTAlterType].Contains(aAssetInfo.AssetId))
                                            continue;

                                        pSMMI.Weirs.RemoveAt(i);
                                        isUpdated = true;
                                    }
                                }
                                break;

                            #endregion

                            #region outlet

                            case SewerAlternativeType.Outlet:
                                {
                                    if (ScenarioUtl.IdenticalTwinSet((int)aAlterType, pSIBase, pSI))
                                        continue;

                                    if (pSMMI.Outlets == null) continue;

                                    int nCount = pSMMI.Outlets.Count;
                                    for (int i = nCount - 1; i >= 0; i--)
                                    {
                                        Outlet aAssetInfo = pSMMI.Outlets[i];
                                        if (aAssetInfo == null)
                                            continue;

                                        if (String.IsNullOrEmpty(aAssetInfo.AssetId))
                                            continue;

                                        if (!m_pAssetLists[nASTAlterType].Contains(aAssetInfo.AssetId))
                                            continue;

                                        pSMMI.Outlets.RemoveAt(i);
                                        isUpdated = true;
                                    }
                                }
                                break;

                            #endregion

                            #region conduit

                            case SewerAlternativeType.Conduit:
                                {
                                    if (ScenarioUtl.IdenticalTwinSet((int)aAlterType, pSIBase, pSI))
                                        continue;

                                    if (pSMMI.Conduits == null) continue;

                                    int nCount = pSMMI.Conduits.Count;
                                    for (int i = nCount - 1; i >= 0; i--)
                                    {
                                        Conduit aAssetInfo = pSMMI.Conduits[i];
                                        if (aAssetInfo == null)
                                            continue;

                                        if (String.IsNullOrEmpty(aAssetInfo.AssetId))
                                            continue;

                                        if (!m_pAssetLists[nASTAlterType].Contains(aAssetInfo.AssetId))
                                            continue;

                                        pSMMI.Conduits.RemoveAt(i);
                                        isUpdated = true;
                                    }
                                }
                                break;

                            #endregion

                            #region swmmconduit

                            // SWMM_Conduit has its own slot and twin check but edits the same
                            // Conduits list as the Conduit case. So a conduit is removed if its ID
                            // is in either set, unless the matching twin check skips that case.
                            case SewerAlternativeType.SWMM_Conduit:
                                {
                                    if (ScenarioUtl.IdenticalTwinSet((int)aAlterType, pSIBase, pSI))
                                        continue;

                                    if (pSMMI.Conduits == null) continue;

                                    int nCount = pSMMI.Conduits.Count;
                                    for (int i = nCount - 1; i >= 0; i--)
                                    {
                                        Conduit aAssetInfo = pSMMI.Conduits[i];
                                        if (aAssetInfo == null)
                                            continue;

                                        if (String.IsNullOrEmpty(aAssetInfo.AssetId))
                                            continue;

                                        if (!m_pAssetLists[nASTAlterType].Contains(aAssetInfo.AssetId))
                                            continue;

                                        pSMMI.Conduits.RemoveAt(i);
                                        isUpdated = true;
                                    }
                                }
                                break;

                            #endregion

                            #region raingage

                            // Raingage is the last sewer value visited, so for sewer models
                            // m_pAssetLists must have a slot at
                            // (int)SewerAlternativeType.Raingage.
                            case SewerAlternativeType.Raingage:
                                {
                                    if (ScenarioUtl.IdenticalTwinSet((int)aAlterType, pSIBase, pSI))
                                        continue;

                                    if (pSMMI.Raingages == null) continue;

                                    int nCount = pSMMI.Raingages.Count;
                                    for (int i = nCount - 1; i >= 0; i--)
                                    {
                                        Raingage aAssetInfo = pSMMI.Raingages[i];
                                        if (aAssetInfo == null)
                                            continue;

                                        if (String.IsNullOrEmpty(aAssetInfo.AssetId))
                                            continue;

                                        if (!m_pAssetLists[nASTAlterType].Contains(aAssetInfo.AssetId))
                                            continue;

                                        pSMMI.Raingages.RemoveAt(i);
                                        isUpdated = true;
                                    }

                                }
                                break;

                                #endregion
                        }
                    }

                    // As in the water branch, a sewer scenario is saved once and only when
                    // something was removed.
                    if (isUpdated)
                    {
                        // Uses the same SaveScenarioData call as the water branch, here given the
                        // SWMM model.
                        AssetService.GetInstance().SaveScenarioData(pSI, pSMMI);
                        ServiceModule.ShowMsg("Scenario " + sName + " has been updated.", MessageCategory.Error);
                    }
                }

            }
            //업데이트 완료...
            ServiceModule.ShowMsg("The selection has been deleted.", MessageCategory.Error);

        }
    }
}
