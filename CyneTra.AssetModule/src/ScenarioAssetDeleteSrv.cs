/*
 * Removes chosen assets from every scenario other than the active one, doing the work on a
 * progress dialog's background worker. DeleteScenarioAssets stores the per-type ID sets in
 * m_pAssetLists, attaches DoWorkDelete to the dialog's worker and publishes the progress record on
 * ModelService, which DoWorkDelete later reads back. For each other scenario the worker opens a
 * water or a sewer model and visits each asset type whose set is non-empty. It removes the
 * elements whose AssetId is in that set and saves the scenario only when something was removed.
 * Asset types for which the ScenarioUtl checks return true for the active and target scenario are
 * left alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.Core.SWMM;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Carries the deletion request from the calling thread to the worker callback; the field is
    /// overwritten on each call, so one instance holds one request at a time.
    /// </summary>
    public class ScenarioAssetDeleteSrv
    {
        /// <summary>
        /// One ID set per asset type, indexed by the integer value of WaterAlternativeType or
        /// SewerAlternativeType. The array must be long enough to be indexed up to Pipe for water
        /// or Raingage for sewer, while a null or empty entry just skips that type. Membership is
        /// tested with each set's own comparer.
        /// </summary>
        public HashSet<string>[] m_pAssetLists;

        /// <summary>
        /// Runs on the calling thread and only prepares and shows the progress dialog; the removal
        /// itself happens in DoWorkDelete.
        /// </summary>
        public void DeleteScenarioAssets(HashSet<string>[] pAssetLists)
        {
            // DoWorkDelete reads this field rather than a parameter, so it must be stored before
            // the worker can run.
            m_pAssetLists = pAssetLists;
            var psInfo = new ProgressStatusInfo("Delete Assets");

            var frmManager = new frmCreateProgressStatus();
            psInfo.Message = "Deleting assets from scenarios...";
            // DoWorkDelete gets the worker back through its sender argument and the progress
            // record through ModelService.
            frmManager.BackgroundWorker.DoWork += DoWorkDelete;
            // On a false result the method returns before publishing psInfo or showing the dialog.
            if (!frmManager.Init(psInfo, true))
                return;

            // DoWorkDelete fetches this same object from ModelService instead of receiving it, so
            // this assignment must precede any run of the worker.
            ModelService.GetInstance().ProgressStatusInfo = psInfo;

            frmManager.Show();
        }

        /// <summary>
        /// Runs on the background worker. Missing registry info or fewer than two scenarios end it
        /// silently, a missing active scenario ends it with one message, and none of these early
        /// exits shows the closing message.
        /// </summary>
        public void DoWorkDelete(object sender, DoWorkEventArgs e)
        {
            var pARegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pARegInfo is null)
                return;
            var pCurrentScenario = AssetService.GetInstance().GetActiveScenarioInfo();
            if (pCurrentScenario is null)
            {
                ServiceModule.ShowMsg("Could not get current scenario information.");
                return;
            }

            var pScenarios = AssetService.GetInstance().GetScenarioInfos();
            // With fewer than two scenarios nothing is processed; past this check nCount is at
            // least 2, so nCount * 2 below is never zero.
            if (pScenarios is null || pScenarios.Count < 2)
                return;

            var worker = sender as BackgroundWorker;
            var psInfo = ModelService.GetInstance().ProgressStatusInfo;
            // Stored on the shared record so cancellation and progress are read through psInfo for
            // the rest of the loop.
            psInfo.Worker = worker;
            psInfo.WorkEventArgs = e;
            var nCount = pScenarios.Count;
            var nCurr = 0;
            foreach (var pScenario in pScenarios)
            {
                // Checked once per scenario before any work on it; scenarios already saved in
                // earlier iterations stay saved after a cancel.
                if (psInfo.Worker.CancellationPending)
                {
                    psInfo.WorkEventArgs.Cancel = true;
                    return;
                }

                // Maps progress into 50..99 with integer division: with 4 scenarios, nCurr 0, 1,
                // 2, 3 gives 50, 62, 75, 87, and 100 is never reached inside this loop.
                int progressValue = 50 + ((100 * nCurr) / (nCount * 2));
                // Reports only when the value rises above the highest value already recorded on
                // the shared record, so equal or lower values send nothing.
                if (progressValue > psInfo.HighestPercentageReached)
                {
                    psInfo.HighestPercentageReached = progressValue;
                    psInfo.Worker.ReportProgress(progressValue);
                }

                // Incremented before the skip checks, so null, unnamed and active scenarios still
                // advance the progress value.
                nCurr++;

                if (pScenario is null)
                    continue;

                var sName = pScenario.Name;
                if (string.IsNullOrEmpty(sName))
                    continue;
                // The active scenario is excluded by an exact, case-sensitive name match, so only
                // the other scenarios are modified.
                if (sName == pCurrentScenario.Name)
                    continue;
                // Declared per scenario; decides whether this scenario gets saved and reported.
                bool bChanged = false;
                if (pARegInfo.IsWater())
                {
                    // If the target scenario's model cannot be opened, it is reported and skipped
                    // without saving.
                    var pModelInfo = AssetService.GetInstance().OpenModelInfo(sName);
                    if (pModelInfo is null)
                    {
                        ServiceModule.ShowMsg($"Could not open scenario {sName}.");
                        continue;
                    }

                    // Steps through every integer value from Junction to Pipe, each of which also
                    // indexes m_pAssetLists; a value with no case below does nothing.
                    for (var i = WaterAlternativeType.Junction; i <= WaterAlternativeType.Pipe; i++)
                    {
                        // A type with no requested IDs is skipped before its collection is
                        // touched.
                        if (m_pAssetLists[(int)i] is null || m_pAssetLists[(int)i].Count < 1)
                            continue;
                        // Inside this switch, continue applies to the enclosing for loop, so it
                        // moves on to the next asset type rather than just leaving the switch.
                        switch (i)
                        {
                            case WaterAlternativeType.Junction:
                                // Junctions are skipped only when both ScenarioUtl checks return
                                // true; if either returns false, junction removal runs.
                                if (ScenarioUtl.IdenticalTwinSet((int)i, pCurrentScenario, pScenario) &&
                                    ScenarioUtl.IdenticalDemandTwinSet(pCurrentScenario, pScenario))
                                {
                                    continue;
                                }
                                // A null collection skips only this type; the other types of the
                                // same scenario are still processed.
                                if (pModelInfo.Junctions is null) continue;
                                int nCount1 = pModelInfo.Junctions.Count;
                                // Walks backwards because RemoveAt shifts later items down: in [A,
                                // B, C], removing B at index 1 leaves A at index 0, which is still
                                // the next one visited.
                                for (int j = nCount1 - 1; j >= 0; j--)
                                {
                                    var pObj = pModelInfo.Junctions[j];
                                    if (pObj is null)
                                        continue;
                                    // Elements without an AssetId can never match and are always
                                    // kept.
                                    if (string.IsNullOrEmpty(pObj.AssetId))
                                        continue;
                                    // Only IDs in this type's own set count; an ID listed under
                                    // another type does not remove an element here.
                                    if (!m_pAssetLists[(int)i].Contains(pObj.AssetId))
                                        continue;
                                    pModelInfo.Junctions.RemoveAt(j);
                                    bChanged = true;
                                }
                                break;

                            case WaterAlternativeType.Tank:
                                // Tanks, and every type after them, need only the single
                                // ScenarioUtl check keyed by the type's integer value, followed by
                                // the same backward removal.
                                if (ScenarioUtl.IdenticalTwinSet((int)i, pCurrentScenario, pScenario))
                                {
                                    continue;
                                }
                                if (pModelInfo.Tanks is null) continue;
                                int nCount2 = pModelInfo.Tanks.Count;
                                for (int j = nCount2 - 1; j >= 0; j--)
                                {
                                    var pObj = pModelInfo.Tanks[j];
                                    if (pObj is null)
                                        continue;
                                    if (string.IsNullOrEmpty(pObj.AssetId))
                                        continue;
                                    if (!m_pAssetLists[(int)i].Contains(pObj.AssetId))
                                        continue;
                                    pModelInfo.Tanks.RemoveAt(j);
                                    bChanged = true;
                                }
                                break;

                            // Reservoirs follow the tank pattern, matched against the Reservoir
                            // entry of m_pAssetLists.
                            case WaterAlternativeType.Reservoir:
                                if (ScenarioUtl.IdenticalTwinSet((int)i, pCurrentScenario, pScenario))
                                {
                                    continue;
                                }
                                if (pModelInfo.Reservoirs is null) continue;
                                int nCount3 = pModelInfo.Reservoirs.Count;
                                for (int j = nCount3 - 1; j >= 0; j--)
                                {
                                    var pObj = pModelInfo.Reservoirs[j];
                                    if (pObj is null)
                                        continue;
                                    if (string.IsNullOrEmpty(pObj.AssetId))
                                        continue;
                                    if (!m_pAssetLists[(int)i].Contains(pObj.AssetId))
                                        continue;
                                    pModelInfo.Reservoirs.RemoveAt(j);
                                    bChanged = true;
                                }
                                break;

                            // Pumps follow the same pattern, matched against the Pump entry.
                            case WaterAlternativeType.Pump:
                                if (ScenarioUtl.IdenticalTwinSet((int)i, pCurrentScenario, pScenario))
                                {
                                    continue;
                                }
                                if (pModelInfo.Pumps is null) continue;
                                int nCount4 = pModelInfo.Pumps.Count;
                                for (int j = nCount4 - 1; j >= 0; j--)
                                {
                                    var pObj = pModelInfo.Pumps[j];
                                    if (pObj is null)
                                        continue;
                                    if (string.IsNullOrEmpty(pObj.AssetId))
                                        continue;
                                    if (!m_pAssetLists[(int)i].Contains(pObj.AssetId))
                                        continue;
                                    pModelInfo.Pumps.RemoveAt(j);
                                    bChanged = true;
                                }
                                break;

                            // Valves follow the same pattern, matched against the Valve entry.
                            case WaterAlternativeType.Valve:
                                if (ScenarioUtl.IdenticalTwinSet((int)i, pCurrentScenario, pScenario))
                                {
                                    continue;
                                }
                                if (pModelInfo.Valves is null) continue;
                                int nCount5 = pModelInfo.Valves.Count;
                                for (int j = nCount5 - 1; j >= 0; j--)
                                {
                                    var pObj = pModelInfo.Valves[j];
                                    if (pObj is null)
                                        continue;
                                    if (string.IsNullOrEmpty(pObj.AssetId))
                                        continue;
                                    if (!m_pAssetLists[(int)i].Contains(pObj.AssetId))
                                        continue;
                                    pModelInfo.Valves.RemoveAt(j);
                                    bChanged = true;
                                }
                                break;

                            // Pipe is the last water type visited by the loop.
                            case WaterAlternativeType.Pipe:
                                if (ScenarioUtl.IdenticalTwinSet((int)i, pCurrentScenario, pScenario))
                                {
                                    continue;
                                }
                                if (pModelInfo.Pipes is null) continue;
                                int nCount6 = pModelInfo.Pipes.Count;
                                for (int j = nCount6 - 1; j >= 0; j--)
                                {
                                    var pObj = pModelInfo.Pipes[j];
                                    if (pObj is null)
                                        continue;
                                    if (string.IsNullOrEmpty(pObj.AssetId))
                                        continue;
                                    if (!m_pAssetLists[(int)i].Contains(pObj.AssetId))
                                        continue;
                                    pModelInfo.Pipes.RemoveAt(j);
                                    bChanged = true;
                                }
                                break;
                        }
                    }

                    // Saved only when at least one element was removed; unchanged scenarios are
                    // neither written nor reported.
                    if (bChanged)
                    {
                        // Writes the modified model back to the scenario it was opened from.
                        AssetService.GetInstance().SaveScenarioData(pScenario, pModelInfo);
                        ServiceModule.ShowMsg($"Scenario {sName} has been updated.");
                    }
                }
                else
                {
                    // Any registry that is not water is handled as a sewer model.
                    var pModelInfo = AssetService.GetInstance().OpenSWMMModelInfo(sName);
                    if (pModelInfo is null)
                    {
                        ServiceModule.ShowMsg($"Could not open scenario {sName}.");
                        continue;
                    }

                    // Same pattern as the water branch over the sewer types from Junction to
                    // Raingage, each value again indexing m_pAssetLists; no sewer type has the
                    // extra demand check that water junctions have.
                    for (var i = SewerAlternativeType.Junction; i <= SewerAlternativeType.Raingage; i++)
                    {
                        if (m_pAssetLists[(int)i] is null || m_pAssetLists[(int)i].Count < 1)
                            continue;
                        switch (i)
                        {
                            case SewerAlternativeType.Junction:
                                if (ScenarioUtl.IdenticalTwinSet((int)i, pCurrentScenario, pScenario))
                                {
                                    continue;
                                }
                                // As in the water branch, a null collection skips only this type.
                                if (pModelInfo.Junctions is null) continue;
                                int nCount11 = pModelInfo.Junctions.Count;
                                // Backward walk for the same reason as the water loops, keeping
                                // unvisited indices valid after each RemoveAt.
                                for (int j = nCount11 - 1; j >= 0; j--)
                                {
                                    var pObj = pModelInfo.Junctions[j];
                                    if (pObj is null)
                                        continue;
                                    if (string.IsNullOrEmpty(pObj.AssetId))
                                        continue;
                                    if (!m_pAssetLists[(int)i].Contains(pObj.AssetId))
                                        continue;
                                    pModelInfo.Junctions.RemoveAt(j);
                                    bChanged = true;
                                }
                                break;

                            case SewerAlternativeType.Outfall:
                                if (ScenarioUtl.IdenticalTwinSet((int)i, pCurrentScenario, pScenario))
                                {
                                    continue;
                                }
                                if (pModelInfo.Outfalls is null) continue;
                                int nCount12 = pModelInfo.Outfalls.Count;
                                for (int j = nCount12 - 1; j >= 0; j--)
                                {
                                    var pObj = pModelInfo.Outfalls[j];
                                    if (pObj is null)
                                        continue;
                                    if (string.IsNullOrEmpty(pObj.AssetId))
                                        continue;
                                    if (!m_pAssetLists[(int)i].Contains(pObj.AssetId))
                                        continue;
                                    pModelInfo.Outfalls.RemoveAt(j);
                                    bChanged = true;
                                }
                                break;

                            // Dividers, storages, pumps, orifices, weirs and outlets below all
                            // repeat this check-then-remove pattern against their own sets.
                            case SewerAlternativeType.Divider:
                                if (ScenarioUtl.IdenticalTwinSet((int)i, pCurrentScenario, pScenario))
                                {
                                    continue;
                                }
                                if (pModelInfo.Dividers is null) continue;
                                int nCount13 = pModelInfo.Dividers.Count;
                                for (int j = nCount13 - 1; j >= 0; j--)
                                {
                                    var pObj = pModelInfo.Dividers[j];
                                    if (pObj is null)
                                        continue;
                                    if (string.IsNullOrEmpty(pObj.AssetId))
                                        continue;
                                    if (!m_pAssetLists[(int)i].Contains(pObj.AssetId))
                                        continue;
                                    pModelInfo.Dividers.RemoveAt(j);
                                    bChanged = true;
                                }
                                break;

                            case SewerAlternativeType.Storage:
                                if (ScenarioUtl.IdenticalTwinSet((int)i, pCurrentScenario, pScenario))
                                {
                                    continue;
                                }
                                if (pModelInfo.Storages is null) continue;
                                int nCount14 = pModelInfo.Storages.Count;
                                for (int j = nCount14 - 1; j >= 0; j--)
                                {
                                    var pObj = pModelInfo.Storages[j];
                                    if (pObj is null)
                                        continue;
                                    if (string.IsNullOrEmpty(pObj.AssetId))
                                        continue;
                                    if (!m_pAssetLists[(int)i].Contains(pObj.AssetId))
                                        continue;
                                    pModelInfo.Storages.RemoveAt(j);
                                    bChanged = true;
                                }
                                break;

                            case SewerAlternativeType.Pump:
                                if (ScenarioUtl.IdenticalTwinSet((int)i, pCurrentScenario, pScenario))
                                {
                                    continue;
                                }
                                if (pModelInfo.Pumps is null) continue;
                                int nCount15 = pModelInfo.Pumps.Count;
                                for (int j = nCount15 - 1; j >= 0; j--)
                                {
                                    var pObj = pModelInfo.Pumps[j];
                                    if (pObj is null)
                                        continue;
                                    if (string.IsNullOrEmpty(pObj.AssetId))
                                        continue;
                                    if (!m_pAssetLists[(int)i].Contains(pObj.AssetId))
                                        continue;
                                    pModelInfo.Pumps.RemoveAt(j);
                                    bChanged = true;
                                }
                                break;

                            case SewerAlternativeType.Orifice:
                                if (ScenarioUtl.IdenticalTwinSet((int)i, pCurrentScenario, pScenario))
                                {
                                    continue;
                                }
                                if (pModelInfo.Orifices is null) continue;
                                int nCount16 = pModelInfo.Orifices.Count;
                                for (int j = nCount16 - 1; j >= 0; j--)
                                {
                                    var pObj = pModelInfo.Orifices[j];
                                    if (pObj is null)
                                        continue;
                                    if (string.IsNullOrEmpty(pObj.AssetId))
                                        continue;
                                    if (!m_pAssetLists[(int)i].Contains(pObj.AssetId))
                                        continue;
                                    pModelInfo.Orifices.RemoveAt(j);
                                    bChanged = true;
                                }
                                break;

                            case SewerAlternativeType.Weir:
                                if (ScenarioUtl.IdenticalTwinSet((int)i, pCurrentScenario, pScenario))
                                {
                                    continue;
                                }
                                if (pModelInfo.Weirs is null) continue;
                                int nCount17 = pModelInfo.Weirs.Count;
                                for (int j = nCount17 - 1; j >= 0; j--)
                                {
                                    var pObj = pModelInfo.Weirs[j];
                                    if (pObj is null)
                                        continue;
                                    if (string.IsNullOrEmpty(pObj.AssetId))
                                        continue;
                                    if (!m_pAssetLists[(int)i].Contains(pObj.AssetId))
                                        continue;
                                    pModelInfo.Weirs.RemoveAt(j);
                                    bChanged = true;
                                }
                                break;

                            case SewerAlternativeType.Outlet:
                                if (ScenarioUtl.IdenticalTwinSet((int)i, pCurrentScenario, pScenario))
                                {
                                    continue;
                                }
                                if (pModelInfo.Outlets is null) continue;
                                int nCount18 = pModelInfo.Outlets.Count;
                                for (int j = nCount18 - 1; j >= 0; j--)
                                {
                                    var pObj = pModelInfo.Outlets[j];
                                    if (pObj is null)
                                        continue;
                                    if (string.IsNullOrEmpty(pObj.AssetId))
                                        continue;
                                    if (!m_pAssetLists[(int)i].Contains(pObj.AssetId))
                                        continue;
                                    pModelInfo.Outlets.RemoveAt(j);
                                    bChanged = true;
                                }
                                break;

                            // Conduits are matched against the Conduit set here, and again against
                            // the Pipe set in the next case.
                            case SewerAlternativeType.Conduit:
                                if (ScenarioUtl.IdenticalTwinSet((int)i, pCurrentScenario, pScenario))
                                {
                                    continue;
                                }
                                if (pModelInfo.Conduits is null) continue;
                                int nCount19 = pModelInfo.Conduits.Count;
                                for (int j = nCount19 - 1; j >= 0; j--)
                                {
                                    var pObj = pModelInfo.Conduits[j];
                                    if (pObj is null)
                                        continue;
                                    if (string.IsNullOrEmpty(pObj.AssetId))
                                        continue;
                                    if (!m_pAssetLists[(int)i].Contains(pObj.AssetId))
                                        continue;
                                    pModelInfo.Conduits.RemoveAt(j);
                                    bChanged = true;
                                }
                                break;

                            // Pipe IDs are looked up in the Conduits collection, so an element
                            // whose AssetId is in either the Conduit or the Pipe set is removed;
                            // one already removed by the Conduit case is simply no longer there.
                            case SewerAlternativeType.Pipe:
                                if (ScenarioUtl.IdenticalTwinSet((int)i, pCurrentScenario, pScenario))
                                {
                                    continue;
                                }
                                if (pModelInfo.Conduits is null) continue;
                                int nCount20 = pModelInfo.Conduits.Count;
                                for (int j = nCount20 - 1; j >= 0; j--)
                                {
                                    var pObj = pModelInfo.Conduits[j];
                                    if (pObj is null)
                                        continue;
                                    if (string.IsNullOrEmpty(pObj.AssetId))
                                        continue;
                                    if (!m_pAssetLists[(int)i].Contains(pObj.AssetId))
                                        continue;
                                    pModelInfo.Conduits.RemoveAt(j);
                                    bChanged = true;
                                }
                                break;

                            // Raingage is the last sewer type visited by the loop.
                            case SewerAlternativeType.Raingage:
                                if (ScenarioUtl.IdenticalTwinSet((int)i, pCurrentScenario, pScenario))
                                {
                                    continue;
                                }
                                if (pModelInfo.Raingages is null) continue;
                                int nCount21 = pModelInfo.Raingages.Count;
                                for (int j = nCount21 - 1; j >= 0; j--)
                                {
                                    var pObj = pModelInfo.Raingages[j];
                                    if (pObj is null)
                                        continue;
                                    if (string.IsNullOrEmpty(pObj.AssetId))
                                        continue;
                                    if (!m_pAssetLists[(int)i].Contains(pObj.AssetId))
                                        continue;
                                    pModelInfo.Raingages.RemoveAt(j);
                                    bChanged = true;
                                }
                                break;
                        }
                    }

                    // As in the water branch, the scenario is saved and reported only if something
                    // was removed.
                    if (bChanged)
                    {
                        AssetService.GetInstance().SaveScenarioData(pScenario, pModelInfo);
                        ServiceModule.ShowMsg($"Scenario {sName} has been updated.");
                    }
                }
            }

            // Shown once after the loop finishes, even when no scenario changed; a cancel or an
            // early return skips it.
            ServiceModule.ShowMsg("The selection has been deleted.");
        }
    }
}
