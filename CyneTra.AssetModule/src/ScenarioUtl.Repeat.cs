/*
 * Pushes the active scenario's network data down to every scenario below it in the parent tree.
 * Each differing asset list is either replaced whole or merged asset by asset.
 * UpdateChildScenarios reads the active model from ModelService and gets the descendant names from
 * GetChildScenarios and its recursive helper AddBranchNodes. It then opens, edits and saves each
 * descendant in turn. For each asset type it calls IdenticalTwinSet, plus IdenticalDemandTwinSet
 * for water junctions, and skips the type when both scenarios name the same alternative. In merge
 * mode GetAllFieldSet turns the type's reflected properties into the field names passed to each
 * asset's UpdateFields, and a per-child bUpdateData flag decides whether SaveScenarioData runs.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using CyneTra.Core.Utl;
using Prism.Unity.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Holds only static methods and no fields. Every call works from whatever
    /// AssetService.GetInstance() and ModelService.GetInstance() return at the moment it runs, so
    /// the active scenario must already be loaded before UpdateChildScenarios is called.
    /// </summary>
    public class ScenarioUtl
    {
        /*
         * Push current scenario's changes to child scenarios
         */
        public static async void PushChangeToScenarios()
        {
            // Because the method is async void, the caller gets no task back. Control returns to
            // the caller at the first await that does not finish at once, and an exception thrown
            // after that point never reaches the caller.
            var frm = new frmPushChangeToScenarios();
            // InitAsync has to report success before the form is shown. A false result ends the
            // method with no message and the form never appears.
            if (! await frm.InitAsync())
                return;

            // ShowDialog is modal, so this call blocks until the user closes the form. Its dialog
            // result is not read.
            frm.ShowDialog();
        }

        /// <summary>
        /// Tells whether a child scenario uses the same named alternative as the active scenario
        /// for one asset type, in which case pushing that type would change nothing the two do not
        /// already share. Names are compared with ordinal, case-sensitive equality. Example: active
        /// "Alt1" and child "Alt1" give true, active "Alt1" and child "alt1" give false, and a null
        /// or empty name on either side gives false, so an unnamed alternative is always treated as
        /// different and gets updated.
        /// </summary>
        public static bool IdenticalTwinSet(int nAlternativeType, ScenarioInfo pActiveScnInfo, ScenarioInfo pScenarioInfo)
        {
            // The child's name is checked first. An empty child name returns false before the
            // active scenario is queried at all.
            var sAlternativeName = pScenarioInfo.GetAlternativeName(nAlternativeType);
            if (string.IsNullOrEmpty(sAlternativeName))
                return false;
            
            // The same empty rule applies to the active side: a named child against an unnamed
            // active alternative is still reported as different.
            var sBaseAlternativeName = pActiveScnInfo.GetAlternativeName(nAlternativeType);
            if (string.IsNullOrEmpty(sBaseAlternativeName))
                return false;

            return sAlternativeName == sBaseAlternativeName;
        }

        /// <summary>
        /// Unlike IdenticalTwinSet, this has no empty check, so two missing demand-pattern names
        /// count as equal. null against null and "" against "" both give true, while null against
        /// "" gives false. The water Junction case needs both this result and the junction
        /// alternative check to be true before it skips junctions.
        /// </summary>
        public static bool IdenticalDemandTwinSet( ScenarioInfo pActiveScnInfo, ScenarioInfo pScenarioInfo)
        {
            var sAlternativeName = pScenarioInfo.GetAlternativeName((int)WaterAlternativeType.DemandPattern);
            var sBaseAlternativeName = pActiveScnInfo.GetAlternativeName((int)WaterAlternativeType.DemandPattern);
            return sAlternativeName == sBaseAlternativeName;
        }

        /// <summary>
        /// Returns the names of all scenarios below the active one, at every depth, in depth-first
        /// order with each parent ahead of its descendants. Returns null when there are no
        /// scenarios or the active one has no direct children. Example: Base has children A and B,
        /// and A has child A1; with Base active the result is [A, A1, B].
        /// </summary>
        private static List<string> GetChildScenarios()
        {
            // A null or empty scenario list gives null rather than an empty list. The caller
            // treats null and an empty list the same way.
            var pList = AssetService.GetInstance().GetScenarioInfos();
            if (pList == null || pList.Count < 1)
                return null;
               
            // An unset active scenario name is taken as the literal "Base", so the root scenario's
            // children are found by that name.
            var sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            if (string.IsNullOrEmpty(sScenario))
                sScenario = "Base";
            
            // Both sides are upper-cased, so the parent match ignores case and a parent stored as
            // "BASE" still matches "Base". Only direct children are found here; deeper levels come
            // from AddBranchNodes.
            var pSubs = pList.Where(p => p.Parenent.ToUpper() == sScenario.ToUpper()).ToList();
            if (pSubs.Count < 1 )
                return null;

            var ret = new List<string>();
            // The full scenario list is passed down so that every recursion level searches all
            // scenarios for the current node's children, not just the siblings in pSubs.
            AddBranchNodes(pList, pSubs, sScenario, ret);

            return ret;

        }
        /// <summary>
        /// Appends each named item of pList to pChildList, then recurses into that item's own
        /// children before moving to the next sibling, which produces the pre-order sequence. An
        /// item with an empty name is skipped together with its whole subtree, because its children
        /// cannot be looked up by name.
        /// </summary>
        private static void AddBranchNodes(List<ScenarioInfo> pAllScenarios,List<ScenarioInfo> pList, string sScenario, List<string> pChildList)
        {
            foreach (var pItem in pList)
            {
                var sName = pItem.Name;
                if (string.IsNullOrEmpty(sName))
                    continue;

                // The name is added before its descendants are visited, so a parent always appears
                // ahead of its children in the output. UpdateChildScenarios relies on that order
                // when it walks the list.
                pChildList.Add(sName);

                // Children are matched with the same upper-casing rule as in GetChildScenarios, so
                // the tree is read the same way at every depth.
                var pSubs = pAllScenarios.Where(p => p.Parenent.ToUpper() == sName.ToUpper()).ToList();
                if (pSubs == null || pSubs.Count < 1)
                {
                    continue;
                }

                // Recursion depth equals the depth of the scenario tree below the active scenario.
                // Each level adds its names to the single shared pChildList.
                AddBranchNodes(pAllScenarios, pSubs, sName, pChildList);

            }
        }

        /// <summary>
        /// Builds the set of property names that UpdateFields may carry from an active-scenario
        /// asset to its match in a child. A property is kept only when it is browsable, not
        /// read-only and not one of a fixed list of names. A null or empty array returns null,
        /// while an array whose properties are all filtered out returns an empty set; every caller
        /// checks for both before using the result.
        /// </summary>
        private static HashSet<string> GetAllFieldSet(PropertyInfo[] pPropInfos)
        {
            if (pPropInfos == null || pPropInfos.Length < 1)
                return null;

            var ret = new HashSet<string>();

            foreach (var pInfo in pPropInfos)
            {
                // IsFieldBrowsable and IsFieldReadonly come from ExtensionMethod. A property that
                // fails either test never reaches the name check below.
                if (!ExtensionMethod.IsFieldBrowsable(pInfo))
                    continue;

                if (ExtensionMethod.IsFieldReadonly(pInfo))
                    continue;

                // These names are dropped even when they are browsable and writable. X, Y,
                // FromNodeId, ToNodeId and Points are the members the geometry step in
                // UpdateChildScenarios sets by itself, so field copying never touches them. The
                // comparison is case-sensitive, so a property named "Uid" would pass through.
                if (pInfo.Name == "UID" || pInfo.Name == "AssetID"
                    || pInfo.Name == "FromNodeId"
                    || pInfo.Name == "ToNodeId"
                    || pInfo.Name == "X"
                    || pInfo.Name == "Y"
                    || pInfo.Name == "Idle"
                    || pInfo.Name == "NetworkIndex"
                    || pInfo.Name == "Output"
                    || pInfo.Name == "Summary"
                    || pInfo.Name == "Points"
                    || pInfo.Name == "TimeStep"
                    || pInfo.Name == "FlowUnit"
                    || pInfo.Name == "MsxOutput"
                    )
                    continue;


                // HashSet ignores duplicates, so a name that appears twice in the array is stored
                // once.
                ret.Add(pInfo.Name);

            }

            return ret;

        }

        /// <summary>
        /// With bClone true, each asset list that differs in the child is replaced whole by the
        /// active scenario's list. With bClone false, assets are merged one by one using the flags
        /// on pPushInfo. Water and sewer models go through separate branches chosen by
        /// pRegInfo.IsWater(). Children are handled in the order GetChildScenarios returns. Failing
        /// to get or open a child stops the whole run there, while earlier children stay saved.
        /// </summary>
        public static async void UpdateChildScenarios(bool bClone)
        {
            // Without registration info the model kind is unknown, so the method ends without
            // showing any message.
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // The active scenario's info supplies the alternative names that IdenticalTwinSet
            // compares against each child's names.
            var pActiveScenarioInfo = AssetService.GetInstance().GetActiveScenarioInfo();
            if (pActiveScenarioInfo == null)
            {
                ServiceModule.ShowMsg("Could not get current scenario information.", MessageCategory.Warning);
                return;
            }

            // Only one of these two is filled, depending on the model kind. The other stays null
            // and is not read in the branch that follows.
            WaterModelInfo pWaterModelInfo = null;
            SWMMModelInfo pSWMMModelInfo = null;

            if (pRegInfo.IsWater())
            {
                // The in-memory water model of the active scenario is the source for every child.
                // Its lists are what gets assigned or merged below.
                pWaterModelInfo = ModelService.GetInstance().ModelInfo;
                if (pWaterModelInfo == null)
                {
                    ServiceModule.ShowMsg("Digital twin data of the current scenario is empty.", MessageCategory.Warning);
                    return;
                }

            }
            else
            {
                // This is the sewer source model. From here on, the sewer branches read only this
                // object.
                pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModelInfo == null)
                {
                    ServiceModule.ShowMsg("Digital twin data of the current scenario is empty.", MessageCategory.Warning);
                    return;
                }

            }


            // Descendants at every depth are included, not only direct children. A grandchild
            // therefore receives data straight from the active scenario, not from its own parent.
            var pNodeList = GetChildScenarios();
            if (pNodeList == null || pNodeList.Count < 1)
            {
                MessageBox.Show("There are no child scenarios for the current scenario.", "Scenario");
                return;
            }

            // No and Cancel both end the method; only an explicit Yes goes on.
            var pResult = MessageBox.Show("Are you sure you want to update all child scenarios of " + pActiveScenarioInfo.Name + "?", "Scenario", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
            if (pResult != DialogResult.Yes)
                return;

            // Settings for merge mode. ApplySelection false means no GIS selection is queried and
            // every asset with an id is considered. UpdateGeometry true copies coordinates or link
            // geometry, and AppendNew true adds assets the child lacks. UpdateFields is not set
            // here, so field copying depends on the value ScenarioPushInfo starts with.
            var pPushInfo = new ScenarioPushInfo();
            pPushInfo.ApplySelection = false;
            pPushInfo.UpdateGeometry = true;
            pPushInfo.AppendNew = true;
            

            // Each descendant is opened, changed in memory and saved before the next one is
            // touched. Changes saved to one child are never read back while another child is
            // processed.
            foreach (var sScenario in pNodeList)
            {
               
                // A null or empty name is skipped silently, unlike the failures below, which stop
                // the loop.
                if (string.IsNullOrEmpty(sScenario))
                    continue;

                // Per-child scenario info is needed for its alternative names and as the target
                // passed to SaveScenarioData.
                var pScenarioInfo = AssetService.GetInstance().GetScenarioInfo(sScenario );
                if (pScenarioInfo == null)
                {
                    ServiceModule.ShowMsg("Could not get scenario information of " + sScenario + ".",MessageCategory.Warning);
                    // break leaves the foreach, so every descendant after this one is left
                    // untouched. Those already processed keep their saved changes.
                    break;
                }

                // bUpdateData gathers results across all asset types of this child and decides the
                // single save after the type loop. It starts false again for every child.
                var bUpdateData = false;
                // pSelectedIDSet is filled separately for each asset type, because
                // GetSelectedAssetIDSet is called with that type's integer value.
                HashSet<string> pSelectedIDSet = null;
                

                if (pRegInfo.IsWater())
                {
                    //open scenario model
                    var pModelInfo = AssetService.GetInstance().OpenModelInfo(sScenario);
                    // A child model that cannot be opened stops the whole run, the same way
                    // missing scenario info does.
                    if (pModelInfo == null)
                    {
                        ServiceModule.ShowMsg("Could not open scenario " + sScenario  + ".", MessageCategory.Warning);
                        break;
                    }

                    
                    // The loop increments the enum from Junction up to Pipe inclusive. The types
                    // handled are exactly the values in that numeric range, in numeric order, and
                    // any value in the range without a case passes through the switch and does
                    // nothing.
                    for (var nTwinType = WaterAlternativeType.Junction; nTwinType <= WaterAlternativeType.Pipe; nTwinType++)
                    {
                        // Reset so that a set fetched for an earlier type is never used to filter
                        // this type's ids.
                        pSelectedIDSet = null;
                        switch (nTwinType)
                        {

                            case WaterAlternativeType.Junction:

                                // Junctions are skipped only when both the junction alternative
                                // and the demand-pattern alternative are shared. Example: with the
                                // same junction alternative but child demand "D2" against active
                                // "D1", junctions are still pushed, so a demand difference alone
                                // is enough.
                                if (IdenticalTwinSet((int)nTwinType, pActiveScenarioInfo, pScenarioInfo) && IdenticalDemandTwinSet(pActiveScenarioInfo, pScenarioInfo))
                                    break;

                                // In clone mode the child's junction list becomes the active list,
                                // null included when the active model has none. bUpdateData is set
                                // even if both lists already held the same data.
                                if (bClone)
                                {
                                    pModelInfo.Junctions = pWaterModelInfo.Junctions;
                                    bUpdateData = true;
                                }
                                else
                                {

                                    // Merge mode needs a source list. When the active junction
                                    // list is null, this type changes nothing and bUpdateData
                                    // keeps its earlier value.
                                    if (pWaterModelInfo.Junctions != null)
                                    {
                                     
                                        // The selection is queried only when ApplySelection is
                                        // set. This await hands control back to the caller of this
                                        // async void method.
                                        if ( pPushInfo.ApplySelection)
                                            pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)nTwinType);

                                        // The child's junctions keyed by asset id, so each active
                                        // junction finds its counterpart in one lookup instead of
                                        // a scan of the list.
                                        var pDict = pModelInfo.GetJunctionDictionary();

                                        // The reflected properties of the junction type feed
                                        // GetAllFieldSet. Every merge branch makes the same pair
                                        // of calls with its own type value.
                                        var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)nTwinType);
                                        var pFieldSet = GetAllFieldSet(pProInfos);

                                        // Worked example: the active model has J1 at (1,2) and J2,
                                        // and the child has J1 at (0,0) and J3. After this loop
                                        // the child's J1 is at (1,2), J2 is appended, and J3 is
                                        // kept untouched, because nothing here removes child
                                        // assets.
                                        foreach (var pAsset in pWaterModelInfo.Junctions)
                                        {
                                            // An asset without an id cannot be matched or
                                            // appended, so it is skipped.
                                            if (string.IsNullOrEmpty(pAsset.AssetId))
                                                continue;

                                            // With ApplySelection on but a null selection set,
                                            // every asset passes instead of none.
                                            if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                            {
                                                if ( !pSelectedIDSet.Contains(pAsset.AssetId))
                                                    continue;
                                            }

                                            // An id that is missing from the child is a new asset.
                                            // It is appended when AppendNew is set and ignored
                                            // otherwise; either way the geometry and field steps
                                            // below are skipped for it.
                                            if ( ! pDict.ContainsKey(pAsset.AssetId))
                                            {
                                                if ( pPushInfo.AppendNew )
                                                {
                                                    // A child with no junction list gets a new one
                                                    // before its first addition.
                                                    if (pModelInfo.Junctions == null)
                                                        pModelInfo.Junctions = new List<CyneTra.Core.Water.Junction>();

                                                    // The active junction is added as it is, without any
                                                    // field filtering, so the new child asset carries
                                                    // all of its values.
                                                    pModelInfo.Junctions.Add(pAsset);
                                                    bUpdateData = true;
                                                }
                                               
                                                continue;
                                            }
                                                
                                            // For node types, geometry means only the X and Y
                                            // coordinates.
                                            if (pPushInfo.UpdateGeometry)
                                            {
                                                pDict[pAsset.AssetId].X = pAsset.X;
                                                pDict[pAsset.AssetId].Y = pAsset.Y;
                                                bUpdateData = true;
                                            }

                                            // Runs after the geometry step on the same matched
                                            // asset. A null or empty pFieldSet skips it.
                                            if ( pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count>0 )
                                            {
                                                // UpdateFields is called on the active asset with
                                                // the child's matching asset and the allowed names.
                                                // X, Y and the other excluded names are never in
                                                // that set.
                                                pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                bUpdateData = true;
                                            }
                                           
                                        }
                                    }
                                   
                                }
                                break;
                           
                            case WaterAlternativeType.Tank:

                                // From tanks onward, and in every sewer type, a type is skipped on
                                // its own alternative name alone, with no demand-pattern check.
                                if (IdenticalTwinSet((int)nTwinType, pActiveScenarioInfo, pScenarioInfo))
                                    break;

                                if (bClone)
                                {
                                    // Clone replaces the whole tank list. Tanks that only the
                                    // child had are gone once it is saved.
                                    pModelInfo.Tanks = pWaterModelInfo.Tanks;
                                    bUpdateData = true;
                                }
                                else
                                {
                                    // A null active tank list leaves the child's tanks as they are
                                    // in merge mode.
                                    if (pWaterModelInfo.Tanks != null)
                                    {
                                        if (pPushInfo.ApplySelection)
                                            pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)nTwinType);

                                        // Child tanks keyed by asset id. An id found here is
                                        // updated in place rather than appended a second time.
                                        var pDict = pModelInfo.GetTankDictionary();

                                        var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)nTwinType);
                                        var pFieldSet = GetAllFieldSet(pProInfos);

                                        // Tanks follow the same three-way outcome as junctions:
                                        // skipped without an id, appended or ignored when new, and
                                        // updated when matched.
                                        foreach (var pAsset in pWaterModelInfo.Tanks)
                                        {
                                            if (string.IsNullOrEmpty(pAsset.AssetId))
                                                continue;

                                            if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                            {
                                                if (!pSelectedIDSet.Contains(pAsset.AssetId))
                                                    continue;
                                            }

                                            if (!pDict.ContainsKey(pAsset.AssetId))
                                            {
                                                if (pPushInfo.AppendNew)
                                                {

                                                    // The list is created on demand so that the Add
                                                    // below never runs against a null list.
                                                    if (pModelInfo.Tanks == null)
                                                        pModelInfo.Tanks = new List<Tank>();

                                                    pModelInfo.Tanks.Add(pAsset);
                                                    bUpdateData = true;
                                                }

                                                continue;
                                            }

                                            if (pPushInfo.UpdateGeometry)
                                            {
                                                // Tank geometry is the X and Y pair, the same as for
                                                // junctions.
                                                pDict[pAsset.AssetId].X = pAsset.X;
                                                pDict[pAsset.AssetId].Y = pAsset.Y;
                                                bUpdateData = true;
                                            }

                                            if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                            {
                                                // Tank field names come from the Tank type's own
                                                // reflected properties, computed once per child
                                                // before the loop.
                                                pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                bUpdateData = true;
                                            }

                                        }

                                    }
                                }
                                break;
                            
                            case WaterAlternativeType.Reservoir:
                                // Reservoirs are compared by alternative name only. Matching names
                                // leave the child's reservoirs exactly as stored.
                                if (IdenticalTwinSet((int)nTwinType, pActiveScenarioInfo, pScenarioInfo))
                                    break;

                                if (bClone)
                                {
                                    // A whole-list replacement that also drops child-only
                                    // reservoirs.
                                    pModelInfo.Reservoirs = pWaterModelInfo.Reservoirs;
                                    bUpdateData = true;
                                }
                                else
                                {
                                    // Merge mode runs only when the active scenario has a
                                    // reservoir list.
                                    if (pWaterModelInfo.Reservoirs != null)
                                    {
                                        if (pPushInfo.ApplySelection)
                                            pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)nTwinType);

                                        // Child reservoirs keyed by asset id for matching.
                                        var pDict = pModelInfo.GetReservoirDictionary();

                                        var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)nTwinType);
                                        var pFieldSet = GetAllFieldSet(pProInfos);

                                        // Each active reservoir is checked against the child
                                        // dictionary in the order of the active list, which is
                                        // also the order in which new ones are appended.
                                        foreach (var pAsset in pWaterModelInfo.Reservoirs)
                                        {
                                            if (string.IsNullOrEmpty(pAsset.AssetId))
                                                continue;

                                            if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                            {
                                                if (!pSelectedIDSet.Contains(pAsset.AssetId))
                                                    continue;
                                            }

                                            if (!pDict.ContainsKey(pAsset.AssetId))
                                            {
                                                if (pPushInfo.AppendNew)
                                                {

                                                    // A null child list is replaced by a new one at the
                                                    // first reservoir that has to be added.
                                                    if (pModelInfo.Reservoirs == null)
                                                        pModelInfo.Reservoirs = new List<Reservoir>();

                                                    pModelInfo.Reservoirs.Add(pAsset);
                                                    bUpdateData = true;
                                                }

                                                continue;
                                            }

                                            if (pPushInfo.UpdateGeometry)
                                            {
                                                // Node geometry again: only the coordinates are set,
                                                // from the active reservoir.
                                                pDict[pAsset.AssetId].X = pAsset.X;
                                                pDict[pAsset.AssetId].Y = pAsset.Y;
                                                bUpdateData = true;
                                            }

                                            if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                            {
                                                // Field copying for reservoirs uses the same
                                                // exclusion rules from GetAllFieldSet as the other
                                                // types.
                                                pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                bUpdateData = true;
                                            }

                                        }

                                    }
                                }
                                break;
                            // Pumps are links, so the geometry step below copies the endpoint ids
                            // and vertex points instead of coordinates.
                            case WaterAlternativeType.Pump:
                                if (IdenticalTwinSet((int)nTwinType, pActiveScenarioInfo, pScenarioInfo))
                                    break;

                                if (bClone)
                                {
                                    // Clone assigns the active pump list to the child whole.
                                    pModelInfo.Pumps = pWaterModelInfo.Pumps;
                                    bUpdateData = true;
                                }
                                else
                                {
                                    // No active pump list means no pump changes in merge mode.
                                    if (pWaterModelInfo.Pumps != null)
                                    {
                                        if (pPushInfo.ApplySelection)
                                            pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)nTwinType);

                                        // Child pumps keyed by asset id.
                                        var pDict = pModelInfo.GetPumpDictionary();

                                        var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)nTwinType);
                                        var pFieldSet = GetAllFieldSet(pProInfos);

                                        // Pump matching follows the same id rules as the node
                                        // types.
                                        foreach (var pAsset in pWaterModelInfo.Pumps)
                                        {
                                            if (string.IsNullOrEmpty(pAsset.AssetId))
                                                continue;

                                            if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                            {
                                                if (!pSelectedIDSet.Contains(pAsset.AssetId))
                                                    continue;
                                            }

                                            if (!pDict.ContainsKey(pAsset.AssetId))
                                            {
                                                if (pPushInfo.AppendNew)
                                                {

                                                    // A new list is created at the first appended pump
                                                    // when the child has none.
                                                    if (pModelInfo.Pumps == null)
                                                        pModelInfo.Pumps = new List<CyneTra.Core.Water.Pump>();

                                                    pModelInfo.Pumps.Add(pAsset);
                                                    bUpdateData = true;
                                                }

                                                continue;
                                            }

                                            if (pPushInfo.UpdateGeometry)
                                            {
                                                // FromNodeId and ToNodeId are copied as they are.
                                                // The child's node list is not checked here for
                                                // those ids.
                                                pDict[pAsset.AssetId].FromNodeId = pAsset.FromNodeId;
                                                pDict[pAsset.AssetId].ToNodeId = pAsset.ToNodeId;
                                                // Points is assigned as one value, not point by
                                                // point.
                                                pDict[pAsset.AssetId].Points = pAsset.Points;
                                                bUpdateData = true;
                                            }

                                            if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                            {
                                                // FromNodeId, ToNodeId and Points are excluded from
                                                // the field set, so UpdateFields never overwrites
                                                // the link geometry set just above.
                                                pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                bUpdateData = true;
                                            }

                                        }

                                    }
                                }
                                break;
                                
                            case WaterAlternativeType.Valve:
                                // Valves are skipped when the child uses the same valve
                                // alternative as the active scenario.
                                if (IdenticalTwinSet((int)nTwinType, pActiveScenarioInfo, pScenarioInfo))
                                    break;

                                if (bClone)
                                {
                                    // Clone mode hands the child the active valve list.
                                    pModelInfo.Valves = pWaterModelInfo.Valves;
                                    bUpdateData = true;
                                }
                                else
                                {
                                    // Merge runs only with an active valve list present.
                                    if (pWaterModelInfo.Valves != null)
                                    {
                                        if (pPushInfo.ApplySelection)
                                            pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)nTwinType);

                                        // Child valves keyed by asset id.
                                        var pDict = pModelInfo.GetValveDictionary();

                                        var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)nTwinType);
                                        var pFieldSet = GetAllFieldSet(pProInfos);

                                        // New valves are appended and matched valves updated, in
                                        // the order of the active list.
                                        foreach (var pAsset in pWaterModelInfo.Valves)
                                        {
                                            if (string.IsNullOrEmpty(pAsset.AssetId))
                                                continue;

                                            if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                            {
                                                if (!pSelectedIDSet.Contains(pAsset.AssetId))
                                                    continue;
                                            }

                                            if (!pDict.ContainsKey(pAsset.AssetId))
                                            {
                                                if (pPushInfo.AppendNew)
                                                {

                                                    // The child's valve list is created only when the
                                                    // first new valve needs it.
                                                    if (pModelInfo.Valves == null)
                                                        pModelInfo.Valves = new List<Valve>();

                                                    pModelInfo.Valves.Add(pAsset);
                                                    bUpdateData = true;
                                                }

                                                continue;
                                            }

                                            if (pPushInfo.UpdateGeometry)
                                            {
                                                // Valves, like pumps, take endpoints and vertex
                                                // points as their geometry.
                                                pDict[pAsset.AssetId].FromNodeId = pAsset.FromNodeId;
                                                pDict[pAsset.AssetId].ToNodeId = pAsset.ToNodeId;
                                                pDict[pAsset.AssetId].Points = pAsset.Points;
                                                bUpdateData = true;
                                            }

                                            if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                            {
                                                // Valve fields are filtered by the Valve type's
                                                // reflected properties.
                                                pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                bUpdateData = true;
                                            }

                                        }

                                    }
                                }
                                break;

                            case WaterAlternativeType.Pipe:
                                // Pipes are the last water type in the loop's range.
                                if (IdenticalTwinSet((int)nTwinType, pActiveScenarioInfo, pScenarioInfo))
                                    break;

                                if (bClone)
                                {
                                    // Clone mode replaces the pipe list, dropping child-only
                                    // pipes.
                                    pModelInfo.Pipes = pWaterModelInfo.Pipes;
                                    bUpdateData = true;
                                }
                                else
                                {
                                    // Merge runs only when the active pipe list exists.
                                    if (pWaterModelInfo.Pipes != null)
                                    {
                                        if (pPushInfo.ApplySelection)
                                            pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)nTwinType);

                                        // Pipe lookup passes false to GetPipeDictionary, unlike
                                        // most other lookups, which take no argument.
                                        var pDict = pModelInfo.GetPipeDictionary(false);

                                        var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)nTwinType);
                                        var pFieldSet = GetAllFieldSet(pProInfos);

                                        // Each active pipe is matched against the child by asset
                                        // id.
                                        foreach (var pAsset in pWaterModelInfo.Pipes)
                                        {
                                            if (string.IsNullOrEmpty(pAsset.AssetId))
                                                continue;

                                            if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                            {
                                                if (!pSelectedIDSet.Contains(pAsset.AssetId))
                                                    continue;
                                            }

                                            if (!pDict.ContainsKey(pAsset.AssetId))
                                            {
                                                if (pPushInfo.AppendNew)
                                                {

                                                    // The list is created at the first appended pipe
                                                    // when the child has none.
                                                    if (pModelInfo.Pipes == null)
                                                        pModelInfo.Pipes = new List<Pipe>();

                                                    pModelInfo.Pipes.Add(pAsset);
                                                    bUpdateData = true;
                                                }

                                                continue;
                                            }

                                            if (pPushInfo.UpdateGeometry)
                                            {
                                                // Pipe geometry is the two endpoint ids plus the
                                                // vertex points.
                                                pDict[pAsset.AssetId].FromNodeId = pAsset.FromNodeId;
                                                pDict[pAsset.AssetId].ToNodeId = pAsset.ToNodeId;
                                                pDict[pAsset.AssetId].Points = pAsset.Points;
                                                bUpdateData = true;
                                            }

                                            if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                            {
                                                // Pipe fields use the Pipe type's property set.
                                                pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                bUpdateData = true;
                                            }

                                        }

                                    }
                                }
                                break;

                                
                        }

                    }

                    // One save per child, after all types, and only when at least one type set
                    // bUpdateData. Both outcomes are reported in the Warning category.
                    if ( bUpdateData)
                    {
                        // The child's own scenario info and its edited model are what get saved.
                        AssetService.GetInstance().SaveScenarioData(pScenarioInfo, pModelInfo);
                        ServiceModule.ShowMsg("Scenario " + sScenario + " has been updated.", MessageCategory.Warning);
                    }
                    else
                        ServiceModule.ShowMsg("No data needs to be updated in Scenario " + sScenario + ".", MessageCategory.Warning);

                }
                else
                {
                    //open scenario model
                    var pModelInfo = AssetService.GetInstance().OpenSWMMModelInfo(sScenario);
                    // A sewer child that cannot be opened stops the whole run, the same as on the
                    // water side.
                    if (pModelInfo == null)
                    {
                        ServiceModule.ShowMsg("Could not open scenario " + sScenario + ".", MessageCategory.Warning);
                        break;
                    }

                    // The loop walks every SewerAlternativeType value from Junction to
                    // SubCatchment inclusive in numeric order. Values with no case pass through
                    // without effect.
                    for (var nTwinType = SewerAlternativeType.Junction; nTwinType <= SewerAlternativeType.SubCatchment; nTwinType++)
                    {
                        // Cleared for each sewer type, so one type's selection never filters the
                        // next.
                        pSelectedIDSet = null;
                        switch (nTwinType)
                        {

                            case SewerAlternativeType.Junction:

                                // Sewer junctions have no demand-pattern check and are skipped on
                                // the junction alternative name alone.
                                if (IdenticalTwinSet((int)nTwinType, pActiveScenarioInfo, pScenarioInfo))
                                    break;

                                if (bClone)
                                {
                                    // Clone mode replaces the child's sewer junction list with the
                                    // active one.
                                    pModelInfo.Junctions = pSWMMModelInfo.Junctions;
                                    bUpdateData = true;
                                }
                                else
                                {

                                    // Merge needs an active junction list; without one this type
                                    // is left unchanged.
                                    if (pSWMMModelInfo.Junctions != null)
                                    {

                                        if (pPushInfo.ApplySelection)
                                            pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)nTwinType);

                                        // The sewer junction lookup passes false to
                                        // GetJunctionDictionary, unlike the water junction lookup.
                                        var pDict = pModelInfo.GetJunctionDictionary(false);

                                        // IsWater() is false on this branch, so GetPropertyInfo
                                        // returns sewer property info for the type value.
                                        var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)nTwinType);
                                        var pFieldSet = GetAllFieldSet(pProInfos);

                                        // Sewer junctions follow the same id matching, append and
                                        // update rules as the water ones.
                                        foreach (var pAsset in pSWMMModelInfo.Junctions)
                                        {
                                            if (string.IsNullOrEmpty(pAsset.AssetId))
                                                continue;

                                            if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                            {
                                                if (!pSelectedIDSet.Contains(pAsset.AssetId))
                                                    continue;
                                            }

                                            if (!pDict.ContainsKey(pAsset.AssetId))
                                            {
                                                if (pPushInfo.AppendNew)
                                                {
                                                    // The list is created at the first junction that has
                                                    // to be appended.
                                                    if (pModelInfo.Junctions == null)
                                                        pModelInfo.Junctions = new List<CyneTra.Core.SWMM.Junction>();

                                                    pModelInfo.Junctions.Add(pAsset);
                                                    bUpdateData = true;
                                                }

                                                continue;
                                            }

                                            if (pPushInfo.UpdateGeometry)
                                            {
                                                // Sewer junction geometry is the X and Y pair.
                                                pDict[pAsset.AssetId].X = pAsset.X;
                                                pDict[pAsset.AssetId].Y = pAsset.Y;
                                                bUpdateData = true;
                                            }

                                            if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                            {
                                                // Field copying is limited to the names
                                                // GetAllFieldSet allowed for sewer junctions.
                                                pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                bUpdateData = true;
                                            }

                                        }
                                    }

                                }
                                break;
                               
                            case SewerAlternativeType.Outfall:
                                // Outfalls are compared by alternative name, the same as the other
                                // sewer types.
                                if (IdenticalTwinSet((int)nTwinType, pActiveScenarioInfo, pScenarioInfo))
                                    break;

                                if (bClone)
                                {
                                    // Clone mode hands the active outfall list to the child.
                                    pModelInfo.Outfalls = pSWMMModelInfo.Outfalls;
                                    bUpdateData = true;
                                }
                                else
                                {
                                    // No active outfall list means no outfall changes in merge
                                    // mode.
                                    if (pSWMMModelInfo.Outfalls != null)
                                    {
                                        if (pPushInfo.ApplySelection)
                                            pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)nTwinType);

                                        // Child outfalls keyed by asset id.
                                        var pDict = pModelInfo.GetOutfallDictionary();

                                        var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)nTwinType);
                                        var pFieldSet = GetAllFieldSet(pProInfos);

                                        // Each active outfall is matched, appended or skipped by
                                        // its id.
                                        foreach (var pAsset in pSWMMModelInfo.Outfalls)
                                        {
                                            if (string.IsNullOrEmpty(pAsset.AssetId))
                                                continue;

                                            if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                            {
                                                if (!pSelectedIDSet.Contains(pAsset.AssetId))
                                                    continue;
                                            }

                                            if (!pDict.ContainsKey(pAsset.AssetId))
                                            {
                                                if (pPushInfo.AppendNew)
                                                {

                                                    // The list is created at the first appended outfall.
                                                    if (pModelInfo.Outfalls == null)
                                                        pModelInfo.Outfalls = new List<Outfall>();

                                                    pModelInfo.Outfalls.Add(pAsset);
                                                    bUpdateData = true;
                                                }

                                                continue;
                                            }

                                            if (pPushInfo.UpdateGeometry)
                                            {
                                                // Outfalls are nodes, so their geometry is the
                                                // coordinates.
                                                pDict[pAsset.AssetId].X = pAsset.X;
                                                pDict[pAsset.AssetId].Y = pAsset.Y;
                                                bUpdateData = true;
                                            }

                                            if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                            {
                                                // Outfall fields come from the Outfall type's
                                                // property set.
                                                pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                bUpdateData = true;
                                            }

                                        }

                                    }
                                }
                                break;
                                
                            case SewerAlternativeType.Divider:
                                // Dividers are skipped when the child uses the same divider
                                // alternative.
                                if (IdenticalTwinSet((int)nTwinType, pActiveScenarioInfo, pScenarioInfo))
                                    break;

                                if (bClone)
                                {
                                    // Clone mode replaces the divider list whole.
                                    pModelInfo.Dividers = pSWMMModelInfo.Dividers;
                                    bUpdateData = true;
                                }
                                else
                                {
                                    // Merge runs only with an active divider list.
                                    if (pSWMMModelInfo.Dividers != null)
                                    {
                                        if (pPushInfo.ApplySelection)
                                            pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)nTwinType);

                                        // Child dividers keyed by asset id.
                                        var pDict = pModelInfo.GetDividerDictionary();

                                        var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)nTwinType);
                                        var pFieldSet = GetAllFieldSet(pProInfos);

                                        // Divider ids drive matching exactly as for the other node
                                        // types.
                                        foreach (var pAsset in pSWMMModelInfo.Dividers)
                                        {
                                            if (string.IsNullOrEmpty(pAsset.AssetId))
                                                continue;

                                            if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                            {
                                                if (!pSelectedIDSet.Contains(pAsset.AssetId))
                                                    continue;
                                            }

                                            if (!pDict.ContainsKey(pAsset.AssetId))
                                            {
                                                if (pPushInfo.AppendNew)
                                                {

                                                    // A missing child list is created at the first
                                                    // appended divider.
                                                    if (pModelInfo.Dividers == null)
                                                        pModelInfo.Dividers = new List<Divider>();

                                                    pModelInfo.Dividers.Add(pAsset);
                                                    bUpdateData = true;
                                                }

                                                continue;
                                            }

                                            if (pPushInfo.UpdateGeometry)
                                            {
                                                // Divider geometry is X and Y.
                                                pDict[pAsset.AssetId].X = pAsset.X;
                                                pDict[pAsset.AssetId].Y = pAsset.Y;
                                                bUpdateData = true;
                                            }

                                            if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                            {
                                                // Divider fields are filtered through the Divider
                                                // type's property set.
                                                pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                bUpdateData = true;
                                            }

                                        }

                                    }
                                }
                                break;
                            case SewerAlternativeType.Storage:
                                // Storage units are skipped when the child shares their
                                // alternative.
                                if (IdenticalTwinSet((int)nTwinType, pActiveScenarioInfo, pScenarioInfo))
                                    break;

                                if (bClone)
                                {
                                    // Clone mode replaces the child's storage list.
                                    pModelInfo.Storages = pSWMMModelInfo.Storages;
                                    bUpdateData = true;
                                }
                                else
                                {
                                    // Merge runs only when the active model has storage units.
                                    if (pSWMMModelInfo.Storages != null)
                                    {
                                        if (pPushInfo.ApplySelection)
                                            pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)nTwinType);

                                        // Child storage units keyed by asset id.
                                        var pDict = pModelInfo.GetStorageDictionary();

                                        var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)nTwinType);
                                        var pFieldSet = GetAllFieldSet(pProInfos);

                                        // Storage units are matched, appended or updated by id.
                                        foreach (var pAsset in pSWMMModelInfo.Storages)
                                        {
                                            if (string.IsNullOrEmpty(pAsset.AssetId))
                                                continue;

                                            if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                            {
                                                if (!pSelectedIDSet.Contains(pAsset.AssetId))
                                                    continue;
                                            }

                                            if (!pDict.ContainsKey(pAsset.AssetId))
                                            {
                                                if (pPushInfo.AppendNew)
                                                {

                                                    // The list is created at the first appended storage
                                                    // unit.
                                                    if (pModelInfo.Storages == null)
                                                        pModelInfo.Storages = new List<Storage>();

                                                    pModelInfo.Storages.Add(pAsset);
                                                    bUpdateData = true;
                                                }

                                                continue;
                                            }

                                            if (pPushInfo.UpdateGeometry)
                                            {
                                                // Storage geometry is the coordinate pair.
                                                pDict[pAsset.AssetId].X = pAsset.X;
                                                pDict[pAsset.AssetId].Y = pAsset.Y;
                                                bUpdateData = true;
                                            }

                                            if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                            {
                                                // Storage fields use the Storage type's allowed
                                                // names.
                                                pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                bUpdateData = true;
                                            }

                                        }

                                    }
                                }
                                break;

                            case SewerAlternativeType.Pump:
                                // Sewer pumps are links and take the link form of the geometry
                                // step.
                                if (IdenticalTwinSet((int)nTwinType, pActiveScenarioInfo, pScenarioInfo))
                                    break;

                                if (bClone)
                                {
                                    // Clone mode assigns the active sewer pump list.
                                    pModelInfo.Pumps = pSWMMModelInfo.Pumps;
                                    bUpdateData = true;
                                }
                                else
                                {
                                    // Merge requires an active sewer pump list.
                                    if (pSWMMModelInfo.Pumps != null)
                                    {
                                        if (pPushInfo.ApplySelection)
                                            pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)nTwinType);

                                        // Child sewer pumps keyed by asset id.
                                        var pDict = pModelInfo.GetPumpDictionary();

                                        var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)nTwinType);
                                        var pFieldSet = GetAllFieldSet(pProInfos);

                                        // Each active sewer pump is matched by id against the
                                        // child.
                                        foreach (var pAsset in pSWMMModelInfo.Pumps)
                                        {
                                            if (string.IsNullOrEmpty(pAsset.AssetId))
                                                continue;

                                            if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                            {
                                                if (!pSelectedIDSet.Contains(pAsset.AssetId))
                                                    continue;
                                            }

                                            if (!pDict.ContainsKey(pAsset.AssetId))
                                            {
                                                if (pPushInfo.AppendNew)
                                                {

                                                    // The list is created at the first appended pump.
                                                    if (pModelInfo.Pumps == null)
                                                        pModelInfo.Pumps = new List<CyneTra.Core.SWMM.Pump>();

                                                    pModelInfo.Pumps.Add(pAsset);
                                                    bUpdateData = true;
                                                }

                                                continue;
                                            }

                                            if (pPushInfo.UpdateGeometry)
                                            {
                                                // The endpoint ids and vertex points are copied from
                                                // the active pump.
                                                pDict[pAsset.AssetId].FromNodeId = pAsset.FromNodeId;
                                                pDict[pAsset.AssetId].ToNodeId = pAsset.ToNodeId;
                                                pDict[pAsset.AssetId].Points = pAsset.Points;
                                                bUpdateData = true;
                                            }

                                            if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                            {
                                                // The excluded names keep UpdateFields from touching
                                                // the link geometry just copied.
                                                pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                bUpdateData = true;
                                            }

                                        }

                                    }
                                }
                                break;

                            case SewerAlternativeType.Orifice:
                                // Orifices are skipped on a shared orifice alternative.
                                if (IdenticalTwinSet((int)nTwinType, pActiveScenarioInfo, pScenarioInfo))
                                    break;

                                if (bClone)
                                {
                                    // Clone mode replaces the orifice list.
                                    pModelInfo.Orifices = pSWMMModelInfo.Orifices;
                                    bUpdateData = true;
                                }
                                else
                                {
                                    // Merge needs an active orifice list.
                                    if (pSWMMModelInfo.Orifices != null)
                                    {
                                        if (pPushInfo.ApplySelection)
                                            pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)nTwinType);

                                        // Child orifices keyed by asset id.
                                        var pDict = pModelInfo.GetOrificeDictionary();

                                        var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)nTwinType);
                                        var pFieldSet = GetAllFieldSet(pProInfos);

                                        // Orifices are matched by id, the same as the other links.
                                        foreach (var pAsset in pSWMMModelInfo.Orifices)
                                        {
                                            if (string.IsNullOrEmpty(pAsset.AssetId))
                                                continue;

                                            if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                            {
                                                if (!pSelectedIDSet.Contains(pAsset.AssetId))
                                                    continue;
                                            }

                                            if (!pDict.ContainsKey(pAsset.AssetId))
                                            {
                                                if (pPushInfo.AppendNew)
                                                {

                                                    // The list is created at the first appended orifice.
                                                    if (pModelInfo.Orifices == null)
                                                        pModelInfo.Orifices = new List<Orifice>();

                                                    pModelInfo.Orifices.Add(pAsset);
                                                    bUpdateData = true;
                                                }

                                                continue;
                                            }

                                            if (pPushInfo.UpdateGeometry)
                                            {
                                                // Orifice geometry is the two endpoint ids plus the
                                                // vertex points.
                                                pDict[pAsset.AssetId].FromNodeId = pAsset.FromNodeId;
                                                pDict[pAsset.AssetId].ToNodeId = pAsset.ToNodeId;
                                                pDict[pAsset.AssetId].Points = pAsset.Points;
                                                bUpdateData = true;
                                            }

                                            if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                            {
                                                // Orifice fields come from the Orifice type's
                                                // property set.
                                                pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                bUpdateData = true;
                                            }

                                        }

                                    }
                                }
                                break;
                           
                            case SewerAlternativeType.Weir:
                                // Weirs are skipped when the child shares the weir alternative.
                                if (IdenticalTwinSet((int)nTwinType, pActiveScenarioInfo, pScenarioInfo))
                                    break;

                                if (bClone)
                                {
                                    // Clone mode replaces the weir list.
                                    pModelInfo.Weirs = pSWMMModelInfo.Weirs;
                                    bUpdateData = true;
                                }
                                else
                                {
                                    // Merge runs only with an active weir list.
                                    if (pSWMMModelInfo.Weirs != null)
                                    {
                                        if (pPushInfo.ApplySelection)
                                            pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)nTwinType);

                                        // Child weirs keyed by asset id.
                                        var pDict = pModelInfo.GetWeirDictionary();

                                        var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)nTwinType);
                                        var pFieldSet = GetAllFieldSet(pProInfos);

                                        // Weirs are matched, appended or updated by id.
                                        foreach (var pAsset in pSWMMModelInfo.Weirs)
                                        {
                                            if (string.IsNullOrEmpty(pAsset.AssetId))
                                                continue;

                                            if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                            {
                                                if (!pSelectedIDSet.Contains(pAsset.AssetId))
                                                    continue;
                                            }

                                            if (!pDict.ContainsKey(pAsset.AssetId))
                                            {
                                                if (pPushInfo.AppendNew)
                                                {

                                                    // The list is created at the first appended weir.
                                                    if (pModelInfo.Weirs == null)
                                                        pModelInfo.Weirs = new List<Weir>();

                                                    pModelInfo.Weirs.Add(pAsset);
                                                    bUpdateData = true;
                                                }

                                                continue;
                                            }

                                            if (pPushInfo.UpdateGeometry)
                                            {
                                                // Weir geometry is the endpoint ids and points.
                                                pDict[pAsset.AssetId].FromNodeId = pAsset.FromNodeId;
                                                pDict[pAsset.AssetId].ToNodeId = pAsset.ToNodeId;
                                                pDict[pAsset.AssetId].Points = pAsset.Points;
                                                bUpdateData = true;
                                            }

                                            if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                            {
                                                // Weir fields use the Weir type's allowed names.
                                                pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                bUpdateData = true;
                                            }

                                        }

                                    }
                                }
                                break;
                            case SewerAlternativeType.Outlet:
                                // Outlets are skipped on a shared outlet alternative.
                                if (IdenticalTwinSet((int)nTwinType, pActiveScenarioInfo, pScenarioInfo))
                                    break;

                                if (bClone)
                                {
                                    // Clone mode replaces the outlet list.
                                    pModelInfo.Outlets = pSWMMModelInfo.Outlets;
                                    bUpdateData = true;
                                }
                                else
                                {
                                    // Merge needs an active outlet list.
                                    if (pSWMMModelInfo.Outlets != null)
                                    {
                                        if (pPushInfo.ApplySelection)
                                            pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)nTwinType);

                                        // Child outlets keyed by asset id.
                                        var pDict = pModelInfo.GetOutletDictionary();

                                        var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)nTwinType);
                                        var pFieldSet = GetAllFieldSet(pProInfos);

                                        // Outlets are matched by id like the other links.
                                        foreach (var pAsset in pSWMMModelInfo.Outlets)
                                        {
                                            if (string.IsNullOrEmpty(pAsset.AssetId))
                                                continue;

                                            if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                            {
                                                if (!pSelectedIDSet.Contains(pAsset.AssetId))
                                                    continue;
                                            }

                                            if (!pDict.ContainsKey(pAsset.AssetId))
                                            {
                                                if (pPushInfo.AppendNew)
                                                {

                                                    // The list is created at the first appended outlet.
                                                    if (pModelInfo.Outlets == null)
                                                        pModelInfo.Outlets = new List<Outlet>();

                                                    pModelInfo.Outlets.Add(pAsset);
                                                    bUpdateData = true;
                                                }

                                                continue;
                                            }

                                            if (pPushInfo.UpdateGeometry)
                                            {
                                                // Outlet geometry is the endpoint ids and vertex
                                                // points.
                                                pDict[pAsset.AssetId].FromNodeId = pAsset.FromNodeId;
                                                pDict[pAsset.AssetId].ToNodeId = pAsset.ToNodeId;
                                                pDict[pAsset.AssetId].Points = pAsset.Points;
                                                bUpdateData = true;
                                            }

                                            if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                            {
                                                // Outlet fields come from the Outlet type's property
                                                // set.
                                                pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                bUpdateData = true;
                                            }

                                        }

                                    }
                                }
                                break;
                            case SewerAlternativeType.Conduit:
                                // Conduits are skipped when the child uses the same conduit
                                // alternative.
                                if (IdenticalTwinSet((int)nTwinType, pActiveScenarioInfo, pScenarioInfo))
                                    break;

                                if (bClone)
                                {
                                    // Clone mode replaces the conduit list.
                                    pModelInfo.Conduits = pSWMMModelInfo.Conduits;
                                    bUpdateData = true;
                                }
                                else
                                {
                                    // Merge runs only with an active conduit list.
                                    if (pSWMMModelInfo.Conduits != null)
                                    {
                                        if (pPushInfo.ApplySelection)
                                            pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)nTwinType);

                                        // Conduits are looked up through GetPipeDictionary, with
                                        // no argument, on the sewer model.
                                        var pDict = pModelInfo.GetPipeDictionary();

                                        var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)nTwinType);
                                        var pFieldSet = GetAllFieldSet(pProInfos);

                                        // Each active conduit is matched by id against that
                                        // dictionary.
                                        foreach (var pAsset in pSWMMModelInfo.Conduits)
                                        {
                                            if (string.IsNullOrEmpty(pAsset.AssetId))
                                                continue;

                                            if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                            {
                                                if (!pSelectedIDSet.Contains(pAsset.AssetId))
                                                    continue;
                                            }

                                            if (!pDict.ContainsKey(pAsset.AssetId))
                                            {
                                                if (pPushInfo.AppendNew)
                                                {

                                                    // The list is created at the first appended conduit.
                                                    if (pModelInfo.Conduits == null)
                                                        pModelInfo.Conduits = new List<Conduit>();

                                                    pModelInfo.Conduits.Add(pAsset);
                                                    bUpdateData = true;
                                                }

                                                continue;
                                            }

                                            if (pPushInfo.UpdateGeometry)
                                            {
                                                // Conduit geometry is the endpoint ids plus the
                                                // vertex points.
                                                pDict[pAsset.AssetId].FromNodeId = pAsset.FromNodeId;
                                                pDict[pAsset.AssetId].ToNodeId = pAsset.ToNodeId;
                                                pDict[pAsset.AssetId].Points = pAsset.Points;
                                                bUpdateData = true;
                                            }

                                            if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                            {
                                                // Conduit fields use the Conduit type's property
                                                // set.
                                                pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                bUpdateData = true;
                                            }

                                        }

                                    }
                                }
                                break;
                            case SewerAlternativeType.SubCatchment:
                                // Subcatchments are the last sewer type in the loop's range.
                                if (IdenticalTwinSet((int)nTwinType, pActiveScenarioInfo, pScenarioInfo))
                                    break;

                                if (bClone)
                                {
                                    // Clone mode replaces the subcatchment list.
                                    pModelInfo.Subcatchments = pSWMMModelInfo.Subcatchments;
                                    bUpdateData = true;
                                }
                                else
                                {
                                    // Merge runs only with an active subcatchment list.
                                    if (pSWMMModelInfo.Subcatchments != null)
                                    {
                                        if (pPushInfo.ApplySelection)
                                            pSelectedIDSet = await GISTools.GetSelectedAssetIDSet((int)nTwinType);

                                        // Child subcatchments keyed by asset id.
                                        var pDict = pModelInfo.GetSubcatchmentDictionary();

                                        var pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), (int)nTwinType);
                                        var pFieldSet = GetAllFieldSet(pProInfos);

                                        // Subcatchments are matched, appended or updated by id.
                                        foreach (var pAsset in pSWMMModelInfo.Subcatchments)
                                        {
                                            if (string.IsNullOrEmpty(pAsset.AssetId))
                                                continue;

                                            if (pPushInfo.ApplySelection && pSelectedIDSet != null)
                                            {
                                                if (!pSelectedIDSet.Contains(pAsset.AssetId))
                                                    continue;
                                            }

                                            if (!pDict.ContainsKey(pAsset.AssetId))
                                            {
                                                if (pPushInfo.AppendNew)
                                                {

                                                    // The list is created at the first appended
                                                    // subcatchment.
                                                    if (pModelInfo.Subcatchments == null)
                                                        pModelInfo.Subcatchments = new List<Subcatchment>();

                                                    pModelInfo.Subcatchments.Add(pAsset);
                                                    bUpdateData = true;
                                                }

                                                continue;
                                            }


                                            // Subcatchment geometry is Points alone, with no
                                            // coordinates and no endpoint ids.
                                            if (pPushInfo.UpdateGeometry)
                                            {
                                                pDict[pAsset.AssetId].Points = pAsset.Points;
                                                bUpdateData = true;
                                            }

                                            if (pPushInfo.UpdateFields && pFieldSet != null && pFieldSet.Count > 0)
                                            {
                                                // Points is excluded from the field set, so
                                                // UpdateFields leaves the shape just copied alone.
                                                pAsset.UpdateFields(pDict[pAsset.AssetId], pFieldSet);
                                                bUpdateData = true;
                                            }

                                        }

                                    }
                                }
                                break;
                        }

                    }

                    // As on the water side, the child is saved once, and only when some sewer type
                    // changed it.
                    if (bUpdateData)
                    {
                        AssetService.GetInstance().SaveScenarioData(pScenarioInfo, pModelInfo);
                        ServiceModule.ShowMsg("Scenario " + sScenario + " has been updated.", MessageCategory.Warning);
                    }
                    else
                        ServiceModule.ShowMsg("No data needs to be updated in Scenario " + sScenario + ".", MessageCategory.Warning);

                }


                // Shown for every child that reaches this point, after the branch's own message,
                // whether or not anything was saved.
                ServiceModule.ShowMsg("Scenario updated: " + sScenario, MessageCategory.Warning);

                // Cleared at the end of each child, so no selection set carries over to the next
                // child.
                pSelectedIDSet = null;
            }


        }


    }



}
