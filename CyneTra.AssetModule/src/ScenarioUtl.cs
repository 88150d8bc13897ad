/*
 * Pushes the active scenario's asset data down to all descendant scenarios of a water or sewer
 * network model. PushChangeToScenarios only opens a dialog. UpdateChildScenarios does the work: it
 * reads the active scenario info and the loaded model from the service singletons, collects the
 * names of descendant scenarios with GetChildScenarios and AddBranchNodes, asks for confirmation,
 * and then opens, changes and saves each child in turn. For each asset type, IdenticalTwinSet
 * decides whether the child shares the active data and can be skipped, with IdenticalDemandTwinSet
 * also consulted for water junctions; otherwise the child's collection is replaced (clone) or
 * merged by AssetId. GetAllFieldSet supplies the property names a merge may copy field by field.
 * Descendants are gathered before the confirmation prompt, and each child is fully processed in
 * memory before its single save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// A static helper with no fields of its own. Every method reads scenario and model state
    /// through the AssetService and ModelService singletons, so results depend on what those
    /// services hold at the moment of the call.
    /// </summary>
    public class ScenarioUtl
    {
        /// <summary>
        /// Entry point for the interactive push. It creates the dialog, lets it initialise
        /// asynchronously, and shows it modally. The only value this method inspects is the bool
        /// returned by InitAsync; everything the dialog does happens inside the form.
        /// </summary>
        public static async void PushChangeToScenarios()
        {
            // A new form instance is created on every call, so no dialog state carries over from
            // one push to the next.
            frmPushChangeToScenarios frm = new frmPushChangeToScenarios();
            // If initialisation reports false, no dialog is shown.
            if (!await frm.InitAsync()) return;
            // The dialog is modal, so this method resumes only after it closes. Because the method
            // is async void, an exception after the await does not reach any caller.
            frm.ShowDialog();
        }

        /// <summary>
        /// Returns true only when both scenarios name the same alternative for this type, which
        /// means they share one data set and pushing would change nothing. An empty or null name on
        /// either side returns false, so a type with no alternative assigned is always pushed. The
        /// comparison is ordinal and case-sensitive, unlike the parent-name matching in
        /// GetChildScenarios.
        /// </summary>
        public static bool IdenticalTwinSet(int nAlternativeType, ScenarioInfo pActiveScnInfo, ScenarioInfo pScenarioInfo)
        {
            // The candidate scenario is read first. If it has no alternative for this type, the
            // method returns false without consulting the active scenario at all.
            string sTwin1 = pScenarioInfo.GetAlternativeName(nAlternativeType);
            if (string.IsNullOrEmpty(sTwin1)) return false;

            string sTwin2 = pActiveScnInfo.GetAlternativeName(nAlternativeType);
            if (string.IsNullOrEmpty(sTwin2)) return false;

            // Example: child "Alt1" and active "Alt1" returns true, and the caller skips the type.
            // "Alt1" against "alt1" returns false, so the type is pushed even though the names
            // differ only in case.
            return sTwin1 == sTwin2;
        }

        /// <summary>
        /// Unlike IdenticalTwinSet, this compares the raw names, so two null or two empty names
        /// count as identical. It is only ever used together with IdenticalTwinSet for the base
        /// type, so on its own it never causes a type to be skipped.
        /// </summary>
        public static bool IdenticalDemandTwinSet(ScenarioInfo pActiveScnInfo, ScenarioInfo pScenarioInfo)
        {
            // The alternative type is the fixed value 11 rather than a parameter, so this check
            // always reads the same alternative, whatever asset type the caller is handling.
            string sTwin1 = pScenarioInfo.GetAlternativeName(11);
            string sTwin2 = pActiveScnInfo.GetAlternativeName(11);
            // Plain string equality with ==: two nulls or two empty strings compare equal, but a
            // null on one side against an empty string on the other does not.
            return sTwin1 == sTwin2;
        }

        /// <summary>
        /// Returns every descendant of the active scenario in depth-first order, each parent before
        /// its own children. Example: with Base → A, B and A → A1, the result is A, A1, B. An empty
        /// active scenario name falls back to "Base". Returns null when no scenarios are registered
        /// or the active one has no direct children, never an empty list.
        /// </summary>
        private static List<string> GetChildScenarios()
        {
            string sScenario;
            // The full registered list is read once here, and the same list object is passed down
            // through every level of AddBranchNodes, so the whole tree is built from one read of
            // the service.
            var pScenarioInfos = AssetService.GetInstance().GetScenarioInfos();
            if (pScenarioInfos == null || pScenarioInfos.Count < 1) return null;
            // The starting point is the active scenario name stored in the registry info, not the
            // info returned by GetActiveScenarioInfo. UpdateChildScenarios compares children
            // against the latter, so both must refer to the same scenario for the push to reach
            // the right descendants.
            sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            if (string.IsNullOrEmpty(sScenario)) sScenario = "Base";

            // Parent names are matched case-insensitively, so a child whose parent is stored as
            // "base" still belongs to "Base".
            var Level1Nodes = pScenarioInfos.Where(p => p.Parenent.ToUpper() == sScenario.ToUpper()).ToList();
            // With no direct children this returns null. UpdateChildScenarios treats null and an
            // empty list alike and stops with a message box.
            if (Level1Nodes.Count < 1) return null;

            // The result list is created here and filled in place by AddBranchNodes, which appends
            // to it rather than returning a new list.
            List<string> pChildList = new List<string>();
            AddBranchNodes(pScenarioInfos, Level1Nodes, sScenario, pChildList);
            return pChildList;
        }
        /// <summary>
        /// Appends each scenario name, then recurses into the scenarios whose parent is that name,
        /// which gives the parent-before-children order. A scenario with an empty name is skipped
        /// together with its whole subtree, since its children cannot be found by name.
        /// </summary>
        private static void AddBranchNodes(List<ScenarioInfo> pAllScenarios, List<ScenarioInfo> pList, string sScenario, List<string> pChildList)
        {
            // Siblings are visited in the order they appear in the registered list, because Where
            // keeps the source order. Example: if B is registered before A, the result starts with
            // B and its subtree.
            foreach (ScenarioInfo pInfo in pList)
            {
                string sName = pInfo.Name;
                if (string.IsNullOrEmpty(sName)) continue;
                pChildList.Add(sName);

                // Children are looked up by name across the full list on every level, so the cost
                // grows with the number of scenarios times the depth of the tree.
                var ChildrenNodes = pAllScenarios.Where(p => p.Parenent.ToUpper() == sName.ToUpper()).ToList();
                // A leaf scenario has no matching children, which ends the recursion for that
                // branch and moves on to the next sibling.
                if (ChildrenNodes == null || ChildrenNodes.Count < 1) continue;
                // The child's own name becomes the parent name searched for on the next level.
                // Recursion depth equals the depth of the scenario tree below the active scenario.
                AddBranchNodes(pAllScenarios, ChildrenNodes, sName, pChildList);
            }
        }

        /// <summary>
        /// Builds the set of property names that UpdateFields may copy from an active asset to its
        /// match in a child. Returns null for a null or empty array. It can also return an empty
        /// set when every property is filtered out. Callers skip the field update in both cases.
        /// </summary>
        private static HashSet<string> GetAllFieldSet(PropertyInfo[] pPropInfos)
        {
            if (pPropInfos == null || pPropInfos.Length < 1) return null;

            // A HashSet keeps each property name once, so a name that appears twice in the array
            // is stored only once.
            HashSet<string> pFieldSet = new HashSet<string>();
            foreach (PropertyInfo pProInfo in pPropInfos)
            {
                // Only browsable, writable properties are candidates. Hidden or read-only ones are
                // never pushed.
                if (!pProInfo.IsFieldBrowsable()) continue;
                if (pProInfo.IsFieldReadonly()) continue;
                // These properties are never copied by UpdateFields. The identifiers and link ends
                // define how an asset is matched and connected. X, Y and Points are owned by the
                // geometry step. The remaining names are left as each scenario has them.
                if (pProInfo.Name == "UID" || pProInfo.Name == "AssetID" || pProInfo.Name == "FromNodeId" || pProInfo.Name == "ToNodeId" ||
                    pProInfo.Name == "X" || pProInfo.Name == "Y" ||
                    pProInfo.Name == "Idle" || pProInfo.Name == "NetworkIndex" || pProInfo.Name == "Output" || pProInfo.Name == "Summary" || pProInfo.Name == "MsxOutput" ||
                    pProInfo.Name == "Points" || pProInfo.Name == "TimeStep" || pProInfo.Name == "FlowUnit") continue;

                // Example: browsable, writable properties AssetID, Diameter and X yield a set
                // holding only Diameter, because AssetID and X are both on the exclusion list.
                pFieldSet.Add(pProInfo.Name);
            }

            return pFieldSet;
        }

        /// <summary>
        /// Pushes the active scenario's assets to every descendant scenario. With bClone true, each
        /// asset collection of a child is replaced outright. With false, they are merged: unknown
        /// AssetIds are appended, and existing ones get their geometry updated. Asset types whose
        /// alternative is shared with the active scenario are left alone. Each child is compared
        /// with the active scenario, not with its own parent, so the traversal order only affects
        /// the order of messages, not what is written.
        /// </summary>
        public static async void UpdateChildScenarios(bool bClone)
        {
            // Without registry info the method returns silently, with no message, before anything
            // is checked or shown. From this entry point ApplySelection is false, so none of the
            // awaits below is reached, and the whole push runs on the calling thread before this
            // method returns.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // This scenario info is the comparison base for every IdenticalTwinSet call below, and
            // its Name appears in the confirmation text. It is never saved by this method.
            var pActiveScenarioInfo = AssetService.GetInstance().GetActiveScenarioInfo();
            if (pActiveScenarioInfo == null)
            {
                ServiceModule.ShowMsg("Could not get current scenario information.", MessageCategory.Error);
                return;
            }

            // Exactly one of the two model variables is set below, chosen by the network kind. The
            // other stays null and is never read, because every later access sits inside the
            // matching IsWater branch.
            WaterModelInfo pWaterModelInfo = null;
            SWMMModelInfo pSWMMModelInfo = null;

            // The network kind decides which model must be loaded. Only that one is checked for
            // null, and the other variable stays null for the rest of the method. IsWater() is
            // asked again per scenario below, so both checks must keep agreeing.
            if(pRegInfo.IsWater())
            {
                // The source is the water model currently held by ModelService. It is read once
                // here and reused as the source for every child scenario.
                pWaterModelInfo = ModelService.GetInstance().ModelInfo;
                if (pWaterModelInfo == null)
                {
                    ServiceModule.ShowMsg("Digital twin data of the current scenario is empty.", MessageCategory.Error);
                    return;
                }
            }
            else
            {
                // The sewer counterpart. SWMMModelInfo from the same service is read once and is
                // the source for every child in the sewer branch.
                pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModelInfo == null)
                {
                    ServiceModule.ShowMsg("Digital twin data of the current scenario is empty.", MessageCategory.Error);
                    return;
                }
            }

            // Collected before asking for confirmation, so the user is never asked when there is
            // nothing to update.
            var pNodeList = GetChildScenarios();
            // Both null and an empty list end here. A plain message box is shown instead of a
            // ServiceModule message, and nothing is opened or saved.
            if (pNodeList == null||pNodeList.Count<1)
            {
                MessageBox.Show("There are no child scenarios for the current scenario.", "Scenario");
                return;
            }

            // The question names the active scenario and blocks until the user answers. Nothing
            // has been changed at this point, so declining leaves every scenario as it was.
            DialogResult pResult = MessageBox.Show(
                $"Are you sure you want to update all child scenarios of {pActiveScenarioInfo.Name}?",
                "Scenario", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            // Anything other than Yes, including closing the box, cancels before any scenario is
            // opened.
            if (pResult != DialogResult.Yes) return;

            // Fixed options for this entry point: no selection filter, geometry is updated and new
            // assets are appended. UpdateFields is not set here, so field copying follows the
            // default of ScenarioPushInfo.
            ScenarioPushInfo pPushInfo = new ScenarioPushInfo();
            pPushInfo.ApplySelection = false;
            pPushInfo.UpdateGeometry = true;
            pPushInfo.AppendNew = true;
            // Scenarios are processed and saved one at a time. If a later scenario cannot be
            // resolved or opened, the loop stops, and children handled before it stay saved with
            // the pushed data.
            foreach (string sNode in pNodeList)
            {
                // sScenario holds the same string as the loop value. It is used for lookups and
                // per-scenario messages, while the final message of each pass uses sNode.
                string sScenario = sNode;
                // GetChildScenarios only adds non-empty names, so this guard is not triggered for
                // lists built there.
                if (string.IsNullOrEmpty(sScenario)) continue;
                // The child's info is looked up again by name from the service, because
                // GetChildScenarios returns names only. This info object is what IdenticalTwinSet
                // compares and what SaveScenarioData receives.
                var pScenarioInfo = AssetService.GetInstance().GetScenarioInfo(sScenario);
                if (pScenarioInfo== null)
                {
                    // This break ends the whole foreach, not just this scenario, so the remaining
                    // descendants are not updated.
                    ServiceModule.ShowMsg($"Could not get scenario information of {sScenario}.", MessageCategory.Error);
                    break;
                }

                // Any type that changes the child sets this, and it is kept across all types of
                // this scenario. The child is saved at most once, after every type has been
                // handled.
                bool bUpdateData = false;
                // The selection set is declared once per scenario and reset before each asset
                // type. It is only ever assigned when ApplySelection is true.
                HashSet<string> pSelectedIDSet = null;
                // The network kind is asked again for each child. It decides which model this
                // child is opened as, and it must match the choice made earlier for the source
                // model.
                if (pRegInfo.IsWater())
                {
                    // Each child's model is opened fresh from its own scenario. Changes below stay
                    // in memory until SaveScenarioData is called for this child.
                    var pModelInfo = AssetService.GetInstance().OpenModelInfo(sScenario);
                    if (pModelInfo == null)
                    {
                        // As above, failing to open one child stops the push for every scenario
                        // after it.
                        ServiceModule.ShowMsg($"Could not open scenario {sScenario}.", MessageCategory.Error);
                        break;
                    }

                    // The loop walks the enum by numeric value from Junction to Pipe, and each value
                    // is cast to int for alternative names and property lookups. The water types
                    // must stay contiguous in that range. A value added outside it is never
                    // visited, and a value inside it with no case below is passed over without
                    // notice.
                    for (var i = WaterAlternativeType.Junction; i <= WaterAlternativeType.Pipe; i++)
                    {
                        // Reset for each asset type so that a selection read for one type is never
                        // applied to another.
                        pSelectedIDSet = null;
                        // A break inside a case block leaves only the switch, not the for loop. A
                        // shared data set therefore skips just that asset type, and the next type
                        // is still processed.
                        switch (i)
                        {
                            // Example: active and child both name alternative "A" for junctions,
                            // but their type-11 names are "D1" and "D2". IdenticalTwinSet is true
                            // and IdenticalDemandTwinSet false, so junctions are pushed.
                            case WaterAlternativeType.Junction:
                                {
                                    // Junctions are skipped only when both its own alternative and the
                                    // alternative read with type 11 match the active scenario. If
                                    // either differs, junctions are pushed. IdenticalDemandTwinSet
                                    // counts two empty names as a match and IdenticalTwinSet does
                                    // not, so a child with no base alternative still gets
                                    // junctions pushed, whatever type 11 says.
                                    if (IdenticalTwinSet((int)i, pActiveScenarioInfo, pScenarioInfo) &&
                                        IdenticalDemandTwinSet(pActiveScenarioInfo, pScenarioInfo)) break;
                                    // Clone mode replaces the child's whole collection with the
                                    // active one, even when the active collection is null. Any
                                    // assets that exist only in the child are gone after this
                                    // assignment. The merge branch below never removes anything
                                    // from the child.
                                    if (bClone)
                                    {
                                        // bUpdateData is set whenever a clone assignment runs,
                                        // even if both collections already held the same data. In
                                        // clone mode, a child with at least one type that is not
                                        // shared is therefore always saved.
                                        pModelInfo.Junctions = pWaterModelInfo.Junctions;
                                        bUpdateData = true;
                                    }
                                    else
                                    {
                                        // In merge mode a null active collection leaves the
                                        // child's collection untouched, unlike clone mode.
                                        if (pWaterModelInfo.Junctions != null)
                                        {
                                            // ApplySelection is set to false above, so from this
                                            // entry point the map selection is never read and
                                            // every asset in the active scenario is considered.
                                            if (pPushInfo.ApplySelection) pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)i);
                                            // Built once before the loop and not refreshed when
                                            // assets are appended. If an AssetId appears twice in
                                            // the active list, it is appended twice and never
                                            // treated as an existing asset.
                                            var pDict = pModelInfo.GetJunctionDictionary();
                                            // Property info is fetched for each type using the
                                            // network flag and the enum value as an int. It only
                                            // feeds GetAllFieldSet, so it matters only for the
                                            // field copy, not for appending or geometry.
                                            var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)i);
                                            // This can be null or empty when no property
                                            // qualifies. The field update below checks both before
                                            // calling UpdateFields.
                                            var pFieldSet = GetAllFieldSet(pProInfos);
                                            // The element type is written with its full namespace
                                            // because the sewer namespace, also imported here, has
                                            // a Junction type of its own.
                                            foreach (CyneTra.Core.Water.Junction pAsset in pWaterModelInfo.Junctions)
                                            {
                                                // Assets without an AssetId cannot be matched
                                                // against the child, so they are neither appended
                                                // nor updated.
                                                if (string.IsNullOrEmpty(pAsset.AssetId)) continue;
                                                // A null selection set means no filter, so all
                                                // assets pass. An empty, non-null set would filter
                                                // out every asset.
                                                if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                                {
                                                    // Example: with a selection of {"J1", "J2"}, an
                                                    // active asset "J3" is skipped here and is neither
                                                    // appended to nor updated in the child.
                                                    if (!pSelectedIDSet.Contains(pAsset.AssetId)) continue;
                                                }
                                                // An asset counts as existing in the child only when
                                                // its AssetId is a key of the dictionary built
                                                // above. Otherwise it is treated as new, whatever
                                                // its other values are.
                                                if (!pDict.ContainsKey(pAsset.AssetId))
                                                {
                                                    // With AppendNew false, an asset the child lacks is
                                                    // ignored without any message, so merge mode then
                                                    // only updates assets the child already has.
                                                    if (pPushInfo.AppendNew)
                                                    {
                                                        // The child may have no collection for this type
                                                        // yet. It is created on the first appended asset, so
                                                        // a child that starts with none ends up holding only
                                                        // the appended ones.
                                                        if (pModelInfo.Junctions == null) pModelInfo.Junctions = new List<CyneTra.Core.Water.Junction>();
                                                        // An appended asset brings every value it holds in
                                                        // the active scenario, not only its geometry,
                                                        // because the whole element is added to the child's
                                                        // list.
                                                        pModelInfo.Junctions.Add(pAsset);
                                                        bUpdateData = true;
                                                    }
                                                }
                                                else
                                                {
                                                    // For nodes, geometry means X and Y only. X and Y
                                                    // are excluded from the field set, so this is the
                                                    // only place they are pushed.
                                                    if (pPushInfo.UpdateGeometry)
                                                    {
                                                        // Example: the active junction is at (100, 200) and
                                                        // the child's junction is at (90, 200). After both
                                                        // assignments the child's junction reads (100, 200).
                                                        pDict[pAsset.AssetId].X = pAsset.X;
                                                        pDict[pAsset.AssetId].Y = pAsset.Y;
                                                        bUpdateData = true;
                                                    }

                                                    // The names passed to UpdateFields come from
                                                    // GetAllFieldSet, which leaves out identifiers, link
                                                    // ends, coordinates, Points and the other excluded
                                                    // properties. The field copy therefore does not
                                                    // touch what the geometry step writes.
                                                    if (pPushInfo.UpdateFields&&pFieldSet!=null&&pFieldSet.Count>0)
                                                    {
                                                        // The field set is built once per asset type, above
                                                        // this loop, and the same set is passed for every
                                                        // matched junction.
                                                        pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                        bUpdateData = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Ends the Junction case. Control returns to the for loop, which
                                // moves on to the next water type.
                                break;
                            // Tanks are nodes. They are skipped, cloned or merged like junctions,
                            // and their geometry is limited to X and Y.
                            case WaterAlternativeType.Tank:
                                {
                                    // Tanks, reservoirs, pumps, valves and pipes are decided by
                                    // their own alternative alone. Only the base type has the
                                    // extra type-11 check.
                                    if (IdenticalTwinSet((int)i, pActiveScenarioInfo, pScenarioInfo)) break;
                                    if (bClone)
                                    {
                                        // Clone mode hands the child the active scenario's tank
                                        // collection as a whole, including null when the active
                                        // scenario has no tanks.
                                        pModelInfo.Tanks = pWaterModelInfo.Tanks;
                                        bUpdateData = true;
                                    }
                                    else
                                    {
                                        if (pWaterModelInfo.Tanks != null)
                                        {
                                            if (pPushInfo.ApplySelection) pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)i);
                                            // The child's tanks keyed by AssetId. The dictionary
                                            // is built before any tank is appended, so it only
                                            // reflects the tanks the child held when it was
                                            // opened.
                                            var pDict = pModelInfo.GetTankDictionary();
                                            var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)i);
                                            var pFieldSet = GetAllFieldSet(pProInfos);
                                            // Each tank of the active scenario is handled once, in
                                            // list order. The AssetId and selection filters apply
                                            // exactly as for junctions.
                                            foreach (Tank pAsset in pWaterModelInfo.Tanks)
                                            {
                                                if (string.IsNullOrEmpty(pAsset.AssetId)) continue;
                                                if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                                {
                                                    if (!pSelectedIDSet.Contains(pAsset.AssetId)) continue;
                                                }
                                                if (!pDict.ContainsKey(pAsset.AssetId))
                                                {
                                                    if (pPushInfo.AppendNew)
                                                    {
                                                        // The list is created only when a tank is actually
                                                        // appended, so a child with no tanks and nothing new
                                                        // to add keeps a null collection.
                                                        if (pModelInfo.Tanks == null) pModelInfo.Tanks = new List<Tank>();
                                                        pModelInfo.Tanks.Add(pAsset);
                                                        bUpdateData = true;
                                                    }
                                                }
                                                else
                                                {
                                                    if (pPushInfo.UpdateGeometry)
                                                    {
                                                        // Tank coordinates are pushed only for tanks that
                                                        // already exist in the child. New tanks already
                                                        // carry their coordinates in the appended element.
                                                        pDict[pAsset.AssetId].X = pAsset.X;
                                                        pDict[pAsset.AssetId].Y = pAsset.Y;
                                                        bUpdateData = true;
                                                    }

                                                    if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                                    {
                                                        // Field values are copied only for matched tanks,
                                                        // using the tank property names left after
                                                        // GetAllFieldSet's filtering.
                                                        pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                        bUpdateData = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            // Reservoirs follow the tank pattern exactly: their own alternative
                            // decides the skip, and merged geometry is X and Y.
                            case WaterAlternativeType.Reservoir:
                                {
                                    if (IdenticalTwinSet((int)i, pActiveScenarioInfo, pScenarioInfo)) break;
                                    if (bClone)
                                    {
                                        // Clone mode replaces the child's reservoir collection
                                        // with the active one as a whole.
                                        pModelInfo.Reservoirs = pWaterModelInfo.Reservoirs;
                                        bUpdateData = true;
                                    }
                                    else
                                    {
                                        if (pWaterModelInfo.Reservoirs != null)
                                        {
                                            if (pPushInfo.ApplySelection) pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)i);
                                            // Keyed by AssetId from the child's reservoirs as they
                                            // were opened. Reservoirs appended during this loop
                                            // are not added to it.
                                            var pDict = pModelInfo.GetReservoirDictionary();
                                            var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)i);
                                            var pFieldSet = GetAllFieldSet(pProInfos);
                                            // Active reservoirs without an AssetId, or outside an
                                            // applied selection, are skipped by the checks that
                                            // follow.
                                            foreach (Reservoir pAsset in pWaterModelInfo.Reservoirs)
                                            {
                                                if (string.IsNullOrEmpty(pAsset.AssetId)) continue;
                                                if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                                {
                                                    if (!pSelectedIDSet.Contains(pAsset.AssetId)) continue;
                                                }
                                                if (!pDict.ContainsKey(pAsset.AssetId))
                                                {
                                                    if (pPushInfo.AppendNew)
                                                    {
                                                        // The reservoir list is created on the first
                                                        // reservoir appended, if the child had none.
                                                        if (pModelInfo.Reservoirs == null) pModelInfo.Reservoirs = new List<Reservoir>();
                                                        pModelInfo.Reservoirs.Add(pAsset);
                                                        bUpdateData = true;
                                                    }
                                                }
                                                else
                                                {
                                                    if (pPushInfo.UpdateGeometry)
                                                    {
                                                        // Reservoir X and Y are copied only when
                                                        // UpdateGeometry is set, which this entry point
                                                        // fixes to true.
                                                        pDict[pAsset.AssetId].X = pAsset.X;
                                                        pDict[pAsset.AssetId].Y = pAsset.Y;
                                                        bUpdateData = true;
                                                    }

                                                    if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                                    {
                                                        // Reservoir field copy, guarded by the same null and
                                                        // empty checks on the field set as the other types.
                                                        pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                        bUpdateData = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            // Water pumps are the first link type in the loop. New pumps are
                            // appended like nodes, but an existing pump receives end nodes and a
                            // vertex list instead of coordinates.
                            case WaterAlternativeType.Pump:
                                {
                                    if (IdenticalTwinSet((int)i, pActiveScenarioInfo, pScenarioInfo)) break;
                                    if (bClone)
                                    {
                                        // Clone mode replaces the child's pump collection
                                        // wholesale.
                                        pModelInfo.Pumps = pWaterModelInfo.Pumps;
                                        bUpdateData = true;
                                    }
                                    else
                                    {
                                        if (pWaterModelInfo.Pumps != null)
                                        {
                                            if (pPushInfo.ApplySelection) pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)i);
                                            // The child's pumps keyed by AssetId. Only pumps
                                            // present when the child was opened can be found here.
                                            var pDict = pModelInfo.GetPumpDictionary();
                                            var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)i);
                                            var pFieldSet = GetAllFieldSet(pProInfos);
                                            // The full namespace is needed because the sewer
                                            // namespace also has a Pump type.
                                            foreach (CyneTra.Core.Water.Pump pAsset in pWaterModelInfo.Pumps)
                                            {
                                                if (string.IsNullOrEmpty(pAsset.AssetId)) continue;
                                                if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                                {
                                                    if (!pSelectedIDSet.Contains(pAsset.AssetId)) continue;
                                                }
                                                if (!pDict.ContainsKey(pAsset.AssetId))
                                                {
                                                    if (pPushInfo.AppendNew)
                                                    {
                                                        // The water pump list is created on first append
                                                        // when the child has none, written with its full
                                                        // namespace for the same reason as the loop
                                                        // variable.
                                                        if (pModelInfo.Pumps == null) pModelInfo.Pumps = new List<CyneTra.Core.Water.Pump>();
                                                        pModelInfo.Pumps.Add(pAsset);
                                                        bUpdateData = true;
                                                    }
                                                }
                                                else
                                                {
                                                    // Links are moved by their end nodes and their
                                                    // Points list rather than by X and Y. FromNodeId,
                                                    // ToNodeId and Points are all excluded from the
                                                    // field set, so this block is the only place a
                                                    // link's connectivity or shape is pushed to the
                                                    // child.
                                                    if (pPushInfo.UpdateGeometry)
                                                    {
                                                        // Example: the active pump runs from "N1" to "N2"
                                                        // and its match in the child runs from "N1" to "N3".
                                                        // After these three assignments the child's pump
                                                        // runs from "N1" to "N2" and has the active vertex
                                                        // list.
                                                        pDict[pAsset.AssetId].FromNodeId = pAsset.FromNodeId;
                                                        pDict[pAsset.AssetId].ToNodeId = pAsset.ToNodeId;
                                                        pDict[pAsset.AssetId].Points = pAsset.Points;
                                                        bUpdateData = true;
                                                    }

                                                    if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                                    {
                                                        // Pump field copy, with the pump's own property
                                                        // names as filtered by GetAllFieldSet.
                                                        pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                        bUpdateData = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            // Valves are links and follow the pump pattern: their own alternative
                            // decides the skip, and geometry means end nodes plus Points.
                            case WaterAlternativeType.Valve:
                                {
                                    if (IdenticalTwinSet((int)i, pActiveScenarioInfo, pScenarioInfo)) break;
                                    if (bClone)
                                    {
                                        // Clone mode replaces the child's valve collection
                                        // wholesale.
                                        pModelInfo.Valves = pWaterModelInfo.Valves;
                                        bUpdateData = true;
                                    }
                                    else
                                    {
                                        if (pWaterModelInfo.Valves != null)
                                        {
                                            if (pPushInfo.ApplySelection) pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)i);
                                            // The child's valves keyed by AssetId, built before
                                            // any valve is appended.
                                            var pDict = pModelInfo.GetValveDictionary();
                                            var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)i);
                                            var pFieldSet = GetAllFieldSet(pProInfos);
                                            foreach (Valve pAsset in pWaterModelInfo.Valves)
                                            {
                                                if (string.IsNullOrEmpty(pAsset.AssetId)) continue;
                                                if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                                {
                                                    if (!pSelectedIDSet.Contains(pAsset.AssetId)) continue;
                                                }
                                                if (!pDict.ContainsKey(pAsset.AssetId))
                                                {
                                                    if (pPushInfo.AppendNew)
                                                    {
                                                        // The valve list is created only on the first valve
                                                        // appended.
                                                        if (pModelInfo.Valves == null) pModelInfo.Valves = new List<Valve>();
                                                        pModelInfo.Valves.Add(pAsset);
                                                        bUpdateData = true;
                                                    }
                                                }
                                                else
                                                {
                                                    if (pPushInfo.UpdateGeometry)
                                                    {
                                                        // The three geometry values of a valve are set
                                                        // together, so its end nodes and its vertex list
                                                        // never come from different scenarios.
                                                        pDict[pAsset.AssetId].FromNodeId = pAsset.FromNodeId;
                                                        pDict[pAsset.AssetId].ToNodeId = pAsset.ToNodeId;
                                                        pDict[pAsset.AssetId].Points = pAsset.Points;
                                                        bUpdateData = true;
                                                    }

                                                    if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                                    {
                                                        // Valve field copy for matched valves only.
                                                        pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                        bUpdateData = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            // Pipes are the last water type in the loop and are handled as links.
                            case WaterAlternativeType.Pipe:
                                {
                                    if (IdenticalTwinSet((int)i, pActiveScenarioInfo, pScenarioInfo)) break;
                                    if (bClone)
                                    {
                                        // Clone mode replaces the child's pipe collection
                                        // wholesale.
                                        pModelInfo.Pipes = pWaterModelInfo.Pipes;
                                        bUpdateData = true;
                                    }
                                    else
                                    {
                                        if (pWaterModelInfo.Pipes != null)
                                        {
                                            if (pPushInfo.ApplySelection) pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)i);
                                            // Same merge rules as junctions. The only difference
                                            // for links is which geometry values are copied.
                                            var pDict = pModelInfo.GetPipeDictionary(false);
                                            var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)i);
                                            var pFieldSet = GetAllFieldSet(pProInfos);
                                            // Every active pipe with an AssetId passes through
                                            // here. With ApplySelection false, none is filtered by
                                            // selection.
                                            foreach (Pipe pAsset in pWaterModelInfo.Pipes)
                                            {
                                                if (string.IsNullOrEmpty(pAsset.AssetId)) continue;
                                                if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                                {
                                                    if (!pSelectedIDSet.Contains(pAsset.AssetId)) continue;
                                                }
                                                if (!pDict.ContainsKey(pAsset.AssetId))
                                                {
                                                    if (pPushInfo.AppendNew)
                                                    {
                                                        // The pipe list is created on the first appended
                                                        // pipe if the child had none.
                                                        if (pModelInfo.Pipes == null) pModelInfo.Pipes = new List<Pipe>();
                                                        pModelInfo.Pipes.Add(pAsset);
                                                        bUpdateData = true;
                                                    }
                                                }
                                                else
                                                {
                                                    if (pPushInfo.UpdateGeometry)
                                                    {
                                                        // A matched pipe takes its end node ids and vertices
                                                        // from the active scenario. Example: a child pipe
                                                        // ending at "N7" is reconnected to "N8" when that is
                                                        // the active pipe's ToNodeId.
                                                        pDict[pAsset.AssetId].FromNodeId = pAsset.FromNodeId;
                                                        pDict[pAsset.AssetId].ToNodeId = pAsset.ToNodeId;
                                                        pDict[pAsset.AssetId].Points = pAsset.Points;
                                                        bUpdateData = true;
                                                    }

                                                    if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                                    {
                                                        // Pipe field copy. It runs after the geometry step,
                                                        // and the field set never includes the link ends or
                                                        // Points.
                                                        pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                        bUpdateData = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Ends the Pipe case. The for loop's condition then fails, and the
                                // save decision for this water child follows.
                                break;
                        }
                    }

                    // Saving happens only when some type changed the child. A child that shares
                    // every data set with the active scenario is reported as unchanged and is not
                    // rewritten.
                    if (bUpdateData)
                    {
                        // The child's info and its modified model are saved together. This is the
                        // only write for the child, so an exception before this point leaves the
                        // child's stored data unchanged.
                        AssetService.GetInstance().SaveScenarioData(pScenarioInfo, pModelInfo);
                        ServiceModule.ShowMsg($"Scenario {sScenario} has been updated.", MessageCategory.Error);
                    }
                    else
                    {
                        // Reported when every water type was shared with the active scenario, or
                        // when merging found nothing to append and no existing asset to update.
                        ServiceModule.ShowMsg($"No data needs to be updated in Scenario {sScenario}.", MessageCategory.Error);
                    }
                }
                else
                {
                    // The sewer branch mirrors the water branch with the SWMM model of the child.
                    // The same abort-on-failure rule applies.
                    var pModelInfo = AssetService.GetInstance().OpenSWMMModelInfo(sScenario);
                    if (pModelInfo==null)
                    {
                        ServiceModule.ShowMsg($"Could not open scenario {sScenario}.", MessageCategory.Error);
                        break;
                    }
                    // Same rule as the water loop: sewer types from Junction to Subcatchment are
                    // visited by numeric value and must stay contiguous, or a type is skipped.
                    for (var i = SewerAlternativeType.Junction; i <= SewerAlternativeType.Subcatchment; i++)
                    {
                        // The selection set is cleared before each sewer type, so one type's
                        // selection is never applied to another.
                        pSelectedIDSet = null;
                        switch (i)
                        {
                            case SewerAlternativeType.Junction:
                                {
                                    // Sewer junctions have no extra alternative check; the type's
                                    // own alternative alone decides the skip.
                                    if (IdenticalTwinSet((int)i, pActiveScenarioInfo, pScenarioInfo)) break;
                                    if (bClone)
                                    {
                                        // Clone mode replaces the child's sewer junction
                                        // collection wholesale, including with null.
                                        pModelInfo.Junctions = pSWMMModelInfo.Junctions;
                                        bUpdateData = true;
                                    }
                                    else
                                    {
                                        if (pSWMMModelInfo.Junctions != null)
                                        {
                                            if (pPushInfo.ApplySelection) pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)i);
                                            // The sewer junction dictionary is requested with the
                                            // argument false. Like the other dictionaries, it is
                                            // built before any junction is appended.
                                            var pDict = pModelInfo.GetJunctionDictionary(false);
                                            // IsWater() is false in this branch, so property info
                                            // is requested for the sewer type with the same int
                                            // value used for the alternative name.
                                            var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)i);
                                            var pFieldSet = GetAllFieldSet(pProInfos);
                                            // The SWMM Junction type is named in full to keep it
                                            // apart from the water Junction type, whose namespace
                                            // is imported too.
                                            foreach (CyneTra.Core.SWMM.Junction pAsset in pSWMMModelInfo.Junctions)
                                            {
                                                if (string.IsNullOrEmpty(pAsset.AssetId)) continue;
                                                if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                                {
                                                    if (!pSelectedIDSet.Contains(pAsset.AssetId)) continue;
                                                }
                                                if (!pDict.ContainsKey(pAsset.AssetId))
                                                {
                                                    if (pPushInfo.AppendNew)
                                                    {
                                                        // The sewer junction list is created on the first
                                                        // append when the child has none.
                                                        if (pModelInfo.Junctions == null) pModelInfo.Junctions = new List<CyneTra.Core.SWMM.Junction>();
                                                        pModelInfo.Junctions.Add(pAsset);
                                                        bUpdateData = true;
                                                    }
                                                }
                                                else
                                                {
                                                    if (pPushInfo.UpdateGeometry)
                                                    {
                                                        // Sewer junctions are nodes, so a matched junction
                                                        // receives the active X and Y.
                                                        pDict[pAsset.AssetId].X = pAsset.X;
                                                        pDict[pAsset.AssetId].Y = pAsset.Y;
                                                        bUpdateData = true;
                                                    }

                                                    if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                                    {
                                                        // Sewer junction field copy, using property names
                                                        // taken for the sewer type.
                                                        pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                        bUpdateData = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            // Outfalls are sewer nodes: their own alternative decides the skip,
                            // and their merged geometry is X and Y.
                            case SewerAlternativeType.Outfall:
                                {
                                    if (IdenticalTwinSet((int)i, pActiveScenarioInfo, pScenarioInfo)) break;
                                    if (bClone)
                                    {
                                        // Clone mode replaces the child's outfall collection
                                        // wholesale.
                                        pModelInfo.Outfalls = pSWMMModelInfo.Outfalls;
                                        bUpdateData = true;
                                    }
                                    else
                                    {
                                        if (pSWMMModelInfo.Outfalls != null)
                                        {
                                            if (pPushInfo.ApplySelection) pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)i);
                                            // The child's outfalls keyed by AssetId, as they were
                                            // when the child was opened.
                                            var pDict = pModelInfo.GetOutfallDictionary();
                                            var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)i);
                                            var pFieldSet = GetAllFieldSet(pProInfos);
                                            foreach (Outfall pAsset in pSWMMModelInfo.Outfalls)
                                            {
                                                if (string.IsNullOrEmpty(pAsset.AssetId)) continue;
                                                if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                                {
                                                    if (!pSelectedIDSet.Contains(pAsset.AssetId)) continue;
                                                }
                                                if (!pDict.ContainsKey(pAsset.AssetId))
                                                {
                                                    if (pPushInfo.AppendNew)
                                                    {
                                                        // The outfall list is created on the first appended
                                                        // outfall.
                                                        if (pModelInfo.Outfalls == null) pModelInfo.Outfalls = new List<Outfall>();
                                                        pModelInfo.Outfalls.Add(pAsset);
                                                        bUpdateData = true;
                                                    }
                                                }
                                                else
                                                {
                                                    if (pPushInfo.UpdateGeometry)
                                                    {
                                                        // Outfall coordinates are copied only for outfalls
                                                        // the child already has.
                                                        pDict[pAsset.AssetId].X = pAsset.X;
                                                        pDict[pAsset.AssetId].Y = pAsset.Y;
                                                        bUpdateData = true;
                                                    }

                                                    if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                                    {
                                                        // Outfall field copy for matched outfalls.
                                                        pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                        bUpdateData = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            // Dividers are sewer nodes and follow the outfall pattern.
                            case SewerAlternativeType.Divider:
                                {
                                    if (IdenticalTwinSet((int)i, pActiveScenarioInfo, pScenarioInfo)) break;
                                    if (bClone)
                                    {
                                        // Clone mode replaces the child's divider collection
                                        // wholesale.
                                        pModelInfo.Dividers = pSWMMModelInfo.Dividers;
                                        bUpdateData = true;
                                    }
                                    else
                                    {
                                        if (pSWMMModelInfo.Dividers != null)
                                        {
                                            if (pPushInfo.ApplySelection) pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)i);
                                            // The child's dividers keyed by AssetId, built before
                                            // any divider is appended.
                                            var pDict = pModelInfo.GetDividerDictionary();
                                            var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)i);
                                            var pFieldSet = GetAllFieldSet(pProInfos);
                                            foreach (Divider pAsset in pSWMMModelInfo.Dividers)
                                            {
                                                if (string.IsNullOrEmpty(pAsset.AssetId)) continue;
                                                if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                                {
                                                    if (!pSelectedIDSet.Contains(pAsset.AssetId)) continue;
                                                }
                                                if (!pDict.ContainsKey(pAsset.AssetId))
                                                {
                                                    if (pPushInfo.AppendNew)
                                                    {
                                                        // The divider list is created on the first appended
                                                        // divider.
                                                        if (pModelInfo.Dividers == null) pModelInfo.Dividers = new List<Divider>();
                                                        pModelInfo.Dividers.Add(pAsset);
                                                        bUpdateData = true;
                                                    }
                                                }
                                                else
                                                {
                                                    if (pPushInfo.UpdateGeometry)
                                                    {
                                                        // A matched divider receives the active X and Y.
                                                        pDict[pAsset.AssetId].X = pAsset.X;
                                                        pDict[pAsset.AssetId].Y = pAsset.Y;
                                                        bUpdateData = true;
                                                    }

                                                    if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                                    {
                                                        // Divider field copy for matched dividers.
                                                        pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                        bUpdateData = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            // Storage units are the last sewer node type before the links and
                            // follow the same node pattern.
                            case SewerAlternativeType.Storage:
                                {
                                    if (IdenticalTwinSet((int)i, pActiveScenarioInfo, pScenarioInfo)) break;
                                    if (bClone)
                                    {
                                        // Clone mode replaces the child's storage collection
                                        // wholesale.
                                        pModelInfo.Storages = pSWMMModelInfo.Storages;
                                        bUpdateData = true;
                                    }
                                    else
                                    {
                                        if (pSWMMModelInfo.Storages != null)
                                        {
                                            if (pPushInfo.ApplySelection) pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)i);
                                            // The child's storage units keyed by AssetId.
                                            var pDict = pModelInfo.GetStorageDictionary();
                                            var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)i);
                                            var pFieldSet = GetAllFieldSet(pProInfos);
                                            foreach (Storage pAsset in pSWMMModelInfo.Storages)
                                            {
                                                if (string.IsNullOrEmpty(pAsset.AssetId)) continue;
                                                if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                                {
                                                    if (!pSelectedIDSet.Contains(pAsset.AssetId)) continue;
                                                }
                                                if (!pDict.ContainsKey(pAsset.AssetId))
                                                {
                                                    if (pPushInfo.AppendNew)
                                                    {
                                                        // The storage list is created on the first appended
                                                        // storage unit.
                                                        if (pModelInfo.Storages == null) pModelInfo.Storages = new List<Storage>();
                                                        pModelInfo.Storages.Add(pAsset);
                                                        bUpdateData = true;
                                                    }
                                                }
                                                else
                                                {
                                                    if (pPushInfo.UpdateGeometry)
                                                    {
                                                        // A matched storage unit receives the active X and
                                                        // Y.
                                                        pDict[pAsset.AssetId].X = pAsset.X;
                                                        pDict[pAsset.AssetId].Y = pAsset.Y;
                                                        bUpdateData = true;
                                                    }

                                                    if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                                    {
                                                        // Storage field copy for matched storage units.
                                                        pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                        bUpdateData = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            // Sewer pumps open the run of sewer link types: pumps, orifices,
                            // weirs, outlets and conduits all receive FromNodeId, ToNodeId and
                            // Points when matched.
                            case SewerAlternativeType.Pump:
                                {
                                    if (IdenticalTwinSet((int)i, pActiveScenarioInfo, pScenarioInfo)) break;
                                    if (bClone)
                                    {
                                        // Clone mode replaces the child's sewer pump collection
                                        // wholesale.
                                        pModelInfo.Pumps = pSWMMModelInfo.Pumps;
                                        bUpdateData = true;
                                    }
                                    else
                                    {
                                        if (pSWMMModelInfo.Pumps != null)
                                        {
                                            if (pPushInfo.ApplySelection) pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)i);
                                            // The child's sewer pumps keyed by AssetId.
                                            var pDict = pModelInfo.GetPumpDictionary();
                                            var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)i);
                                            var pFieldSet = GetAllFieldSet(pProInfos);
                                            // The SWMM Pump type is named in full because the
                                            // water namespace also has a Pump type.
                                            foreach (CyneTra.Core.SWMM.Pump pAsset in pSWMMModelInfo.Pumps)
                                            {
                                                if (string.IsNullOrEmpty(pAsset.AssetId)) continue;
                                                if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                                {
                                                    if (!pSelectedIDSet.Contains(pAsset.AssetId)) continue;
                                                }
                                                if (!pDict.ContainsKey(pAsset.AssetId))
                                                {
                                                    if (pPushInfo.AppendNew)
                                                    {
                                                        // The sewer pump list is created on the first
                                                        // append, with the type named in full.
                                                        if (pModelInfo.Pumps == null) pModelInfo.Pumps = new List<CyneTra.Core.SWMM.Pump>();
                                                        pModelInfo.Pumps.Add(pAsset);
                                                        bUpdateData = true;
                                                    }
                                                }
                                                else
                                                {
                                                    if (pPushInfo.UpdateGeometry)
                                                    {
                                                        // A matched sewer pump is reconnected to the active
                                                        // end nodes and takes the active vertex list.
                                                        pDict[pAsset.AssetId].FromNodeId = pAsset.FromNodeId;
                                                        pDict[pAsset.AssetId].ToNodeId = pAsset.ToNodeId;
                                                        pDict[pAsset.AssetId].Points = pAsset.Points;
                                                        bUpdateData = true;
                                                    }

                                                    if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                                    {
                                                        // Sewer pump field copy for matched pumps.
                                                        pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                        bUpdateData = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            // Orifices are sewer links and follow the sewer pump pattern.
                            case SewerAlternativeType.Orifice:
                                {
                                    if (IdenticalTwinSet((int)i, pActiveScenarioInfo, pScenarioInfo)) break;
                                    if (bClone)
                                    {
                                        // Clone mode replaces the child's orifice collection
                                        // wholesale.
                                        pModelInfo.Orifices = pSWMMModelInfo.Orifices;
                                        bUpdateData = true;
                                    }
                                    else
                                    {
                                        if (pSWMMModelInfo.Orifices != null)
                                        {
                                            if (pPushInfo.ApplySelection) pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)i);
                                            // The child's orifices keyed by AssetId.
                                            var pDict = pModelInfo.GetOrificeDictionary();
                                            var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)i);
                                            var pFieldSet = GetAllFieldSet(pProInfos);
                                            foreach (Orifice pAsset in pSWMMModelInfo.Orifices)
                                            {
                                                if (string.IsNullOrEmpty(pAsset.AssetId)) continue;
                                                if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                                {
                                                    if (!pSelectedIDSet.Contains(pAsset.AssetId)) continue;
                                                }
                                                if (!pDict.ContainsKey(pAsset.AssetId))
                                                {
                                                    if (pPushInfo.AppendNew)
                                                    {
                                                        // The orifice list is created on the first appended
                                                        // orifice.
                                                        if (pModelInfo.Orifices == null) pModelInfo.Orifices = new List<Orifice>();
                                                        pModelInfo.Orifices.Add(pAsset);
                                                        bUpdateData = true;
                                                    }
                                                }
                                                else
                                                {
                                                    if (pPushInfo.UpdateGeometry)
                                                    {
                                                        // A matched orifice receives the active end nodes
                                                        // and vertex list.
                                                        pDict[pAsset.AssetId].FromNodeId = pAsset.FromNodeId;
                                                        pDict[pAsset.AssetId].ToNodeId = pAsset.ToNodeId;
                                                        pDict[pAsset.AssetId].Points = pAsset.Points;
                                                        bUpdateData = true;
                                                    }

                                                    if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                                    {
                                                        // Orifice field copy for matched orifices.
                                                        pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                        bUpdateData = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            // Weirs are sewer links and follow the same link pattern.
                            case SewerAlternativeType.Weir:
                                {
                                    if (IdenticalTwinSet((int)i, pActiveScenarioInfo, pScenarioInfo)) break;
                                    if (bClone)
                                    {
                                        // Clone mode replaces the child's weir collection
                                        // wholesale.
                                        pModelInfo.Weirs = pSWMMModelInfo.Weirs;
                                        bUpdateData = true;
                                    }
                                    else
                                    {
                                        if (pSWMMModelInfo.Weirs != null)
                                        {
                                            if (pPushInfo.ApplySelection) pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)i);
                                            // The child's weirs keyed by AssetId.
                                            var pDict = pModelInfo.GetWeirDictionary();
                                            var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)i);
                                            var pFieldSet = GetAllFieldSet(pProInfos);
                                            foreach (Weir pAsset in pSWMMModelInfo.Weirs)
                                            {
                                                if (string.IsNullOrEmpty(pAsset.AssetId)) continue;
                                                if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                                {
                                                    if (!pSelectedIDSet.Contains(pAsset.AssetId)) continue;
                                                }
                                                if (!pDict.ContainsKey(pAsset.AssetId))
                                                {
                                                    if (pPushInfo.AppendNew)
                                                    {
                                                        // The weir list is created on the first appended
                                                        // weir.
                                                        if (pModelInfo.Weirs == null) pModelInfo.Weirs = new List<Weir>();
                                                        pModelInfo.Weirs.Add(pAsset);
                                                        bUpdateData = true;
                                                    }
                                                }
                                                else
                                                {
                                                    if (pPushInfo.UpdateGeometry)
                                                    {
                                                        // A matched weir receives the active end nodes and
                                                        // vertex list.
                                                        pDict[pAsset.AssetId].FromNodeId = pAsset.FromNodeId;
                                                        pDict[pAsset.AssetId].ToNodeId = pAsset.ToNodeId;
                                                        pDict[pAsset.AssetId].Points = pAsset.Points;
                                                        bUpdateData = true;
                                                    }

                                                    if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                                    {
                                                        // Weir field copy for matched weirs.
                                                        pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                        bUpdateData = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            // Outlets are sewer links and follow the same link pattern.
                            case SewerAlternativeType.Outlet:
                                {
                                    if (IdenticalTwinSet((int)i, pActiveScenarioInfo, pScenarioInfo)) break;
                                    if (bClone)
                                    {
                                        // Clone mode replaces the child's outlet collection
                                        // wholesale.
                                        pModelInfo.Outlets = pSWMMModelInfo.Outlets;
                                        bUpdateData = true;
                                    }
                                    else
                                    {
                                        if (pSWMMModelInfo.Outlets != null)
                                        {
                                            if (pPushInfo.ApplySelection) pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)i);
                                            // The child's outlets keyed by AssetId.
                                            var pDict = pModelInfo.GetOutletDictionary();
                                            var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)i);
                                            var pFieldSet = GetAllFieldSet(pProInfos);
                                            foreach (Outlet pAsset in pSWMMModelInfo.Outlets)
                                            {
                                                if (string.IsNullOrEmpty(pAsset.AssetId)) continue;
                                                if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                                {
                                                    if (!pSelectedIDSet.Contains(pAsset.AssetId)) continue;
                                                }
                                                if (!pDict.ContainsKey(pAsset.AssetId))
                                                {
                                                    if (pPushInfo.AppendNew)
                                                    {
                                                        // The outlet list is created on the first appended
                                                        // outlet.
                                                        if (pModelInfo.Outlets == null) pModelInfo.Outlets = new List<Outlet>();
                                                        pModelInfo.Outlets.Add(pAsset);
                                                        bUpdateData = true;
                                                    }
                                                }
                                                else
                                                {
                                                    if (pPushInfo.UpdateGeometry)
                                                    {
                                                        // A matched outlet receives the active end nodes and
                                                        // vertex list.
                                                        pDict[pAsset.AssetId].FromNodeId = pAsset.FromNodeId;
                                                        pDict[pAsset.AssetId].ToNodeId = pAsset.ToNodeId;
                                                        pDict[pAsset.AssetId].Points = pAsset.Points;
                                                        bUpdateData = true;
                                                    }

                                                    if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                                    {
                                                        // Outlet field copy for matched outlets.
                                                        pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                        bUpdateData = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            // Conduits are sewer links. They are stored in the Conduits collection
                            // but looked up through the model's pipe dictionary.
                            case SewerAlternativeType.Conduit:
                                {
                                    if (IdenticalTwinSet((int)i, pActiveScenarioInfo, pScenarioInfo)) break;
                                    if (bClone)
                                    {
                                        // Clone mode replaces the child's conduit collection
                                        // wholesale.
                                        pModelInfo.Conduits = pSWMMModelInfo.Conduits;
                                        bUpdateData = true;
                                    }
                                    else
                                    {
                                        if (pSWMMModelInfo.Conduits != null)
                                        {
                                            if (pPushInfo.ApplySelection) pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)i);
                                            // Matched conduits are found through
                                            // GetPipeDictionary, called here without an argument.
                                            // Whatever it returns must be keyed by conduit AssetId
                                            // for matches to be found.
                                            var pDict = pModelInfo.GetPipeDictionary();
                                            var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)i);
                                            var pFieldSet = GetAllFieldSet(pProInfos);
                                            foreach (Conduit pAsset in pSWMMModelInfo.Conduits)
                                            {
                                                if (string.IsNullOrEmpty(pAsset.AssetId)) continue;
                                                if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                                {
                                                    if (!pSelectedIDSet.Contains(pAsset.AssetId)) continue;
                                                }
                                                if (!pDict.ContainsKey(pAsset.AssetId))
                                                {
                                                    if (pPushInfo.AppendNew)
                                                    {
                                                        // The conduit list is created on the first appended
                                                        // conduit.
                                                        if (pModelInfo.Conduits == null) pModelInfo.Conduits = new List<Conduit>();
                                                        pModelInfo.Conduits.Add(pAsset);
                                                        bUpdateData = true;
                                                    }
                                                }
                                                else
                                                {
                                                    if (pPushInfo.UpdateGeometry)
                                                    {
                                                        // Example: an active conduit from "M1" to "M2" whose
                                                        // child match runs from "M1" to "M5" is reconnected
                                                        // to "M2" and takes the active vertex list.
                                                        pDict[pAsset.AssetId].FromNodeId = pAsset.FromNodeId;
                                                        pDict[pAsset.AssetId].ToNodeId = pAsset.ToNodeId;
                                                        pDict[pAsset.AssetId].Points = pAsset.Points;
                                                        bUpdateData = true;
                                                    }

                                                    if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                                    {
                                                        // Conduit field copy for matched conduits.
                                                        pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                        bUpdateData = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            // Subcatchments are the last type in the sewer range. After this case
                            // the loop ends and the save decision for the sewer child follows.
                            case SewerAlternativeType.Subcatchment:
                                {
                                    if (IdenticalTwinSet((int)i, pActiveScenarioInfo, pScenarioInfo)) break;
                                    if (bClone)
                                    {
                                        // Clone mode replaces the child's subcatchment collection
                                        // wholesale.
                                        pModelInfo.Subcatchments = pSWMMModelInfo.Subcatchments;
                                        bUpdateData = true;
                                    }
                                    else
                                    {
                                        if (pSWMMModelInfo.Subcatchments != null)
                                        {
                                            if (pPushInfo.ApplySelection) pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)i);
                                            // The child's subcatchments keyed by AssetId.
                                            var pDict = pModelInfo.GetSubcatchmentDictionary();
                                            var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)i);
                                            var pFieldSet = GetAllFieldSet(pProInfos);
                                            foreach (Subcatchment pAsset in pSWMMModelInfo.Subcatchments)
                                            {
                                                if (string.IsNullOrEmpty(pAsset.AssetId)) continue;
                                                if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                                {
                                                    if (!pSelectedIDSet.Contains(pAsset.AssetId)) continue;
                                                }
                                                if (!pDict.ContainsKey(pAsset.AssetId))
                                                {
                                                    if (pPushInfo.AppendNew)
                                                    {
                                                        // The subcatchment list is created on the first
                                                        // appended subcatchment.
                                                        if (pModelInfo.Subcatchments == null) pModelInfo.Subcatchments = new List<Subcatchment>();
                                                        pModelInfo.Subcatchments.Add(pAsset);
                                                        bUpdateData = true;
                                                    }
                                                }
                                                else
                                                {
                                                    // Subcatchments carry no end nodes or X and Y here.
                                                    // Their geometry is the Points list alone.
                                                    if (pPushInfo.UpdateGeometry)
                                                    {
                                                        // Example: a child subcatchment whose outline has
                                                        // four vertices takes the active outline, say five
                                                        // vertices. Nothing else about it changes in this
                                                        // step.
                                                        pDict[pAsset.AssetId].Points = pAsset.Points;
                                                        bUpdateData = true;
                                                    }

                                                    if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                                    {
                                                        // Subcatchment field copy. Points is excluded from
                                                        // the field set, so the outline is set only by the
                                                        // geometry step above.
                                                        pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                        bUpdateData = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                        }
                    }

                    // bUpdateData covers every sewer type of this child, so one changed type is
                    // enough to save the whole model.
                    if (bUpdateData)
                    {
                        // One save per child after all sewer types, as in the water branch.
                        AssetService.GetInstance().SaveScenarioData(pScenarioInfo, pModelInfo);
                        ServiceModule.ShowMsg($"Scenario {sScenario} has been updated.", MessageCategory.Error);
                    }
                    else
                    {
                        // Reported when every sewer type was shared with the active scenario, or
                        // when merging changed nothing.
                        ServiceModule.ShowMsg($"No data needs to be updated in Scenario {sScenario}.", MessageCategory.Error);
                    }
                }
                // Written for every scenario that got this far, whether or not anything was saved.
                // A scenario that stopped the loop through a break never reaches this line.
                ServiceModule.ShowMsg($"Scenario updated: {sNode}", MessageCategory.Error);
                // Clearing the selection here, together with the reset before each type, keeps any
                // selection from reaching the next child scenario.
                pSelectedIDSet = null;
            }
        }
    }
}
