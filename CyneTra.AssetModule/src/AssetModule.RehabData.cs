/*
 * Runs a rehab decision tree over a set of asset IDs and collects the asset data it needs.
 * RetrieveRehabDataAsync first visits every condition node (each ProcessInfo that is not an
 * action) and stores the IDs its query matches in YesAssetList, and can also record a per-node
 * trace map. RunBranch then walks the tree from a start node, splitting its assets into yes and no
 * sets against that list and recursing until it reaches action nodes, where PopulateRehabPlan
 * builds plans, so the retrieval must finish before the walk. The walk also writes Path, Comments
 * and Input onto the shared ProcessInfo objects in pList. GetAssetListAsync and
 * GetRehabAssetInfoList read IDs and attributes from layers or tables on the QueuedTask thread.
 */
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using Prism.Modularity;
using System;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.Data;
using CyneTra.Core;
using System.Threading.Tasks;
using ArcGIS.Core.Geometry;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        /// <summary>
        /// Recursively routes assets through the tree from one node. At an action node the branch's
        /// assets become plans; at a condition node they are split into the assets found in
        /// YesAssetList and the rest, and each part is sent down the matching branch. It returns
        /// false only for a null or empty asset list and true otherwise, so the result does not say
        /// whether any plan was made. The branch lists are passed as both pAssetList and
        /// pBranchList when it recurses.
        /// </summary>
        private static bool RunBranch(ProcessInfo process, List<string> pAssetList, List<string> pBranchList, List<CyneTra.Core.Rehab.RehabPlan> pRehabList, List<ProcessInfo> pList, bool bIsWater, string sParentQuery, List<RehabAssetInfo> rehabAssetInfoList, RehabCostOption nRehabOption, List<RehabCost> pRehabCosts, Dictionary<string, double> pPointRepairCostDict, Dictionary<string, double> pLiningCostDict, bool bIsNode = false, 
            Dictionary<string, Dictionary<string, RehabDecisionTrace>> pTraceDict = null, List<RehabDecisionTrace> pTraceList = null)
        {
            // This ends the recursion: a branch that receives no assets makes no plans, even when
            // it leads to an action.
            if (pAssetList == null || pAssetList.Count < 1) return false;
            if (process.IsAction)
            {
                // The path and reason come from Path and Comments, which the parent node wrote
                // onto this action before recursing, so they describe how the assets reached it.
                string sDecisionPath = GetProcessDecisionPath(process, pList);
                // sParentQuery is only the query of the node directly above, negated on a no
                // branch, not the combined query of the whole path.
                string sDecisionReason = process.Comments;
                PopulateRehabPlan(pBranchList, pRehabList, bIsWater, process.Action, sDecisionPath, sParentQuery, rehabAssetInfoList, nRehabOption, pRehabCosts, pPointRepairCostDict, pLiningCostDict, bIsNode, sDecisionReason);
                return true;
            }

            // pYes stays null when the node matched nothing, so the yes branch gets its path and
            // comments set but is not walked.
            List<string> pYes = null;
            List<string> pNo = null;
            //get yes items
            if (process.YesAssetList==null||process.YesAssetList.Count<1)
            {
                // With no yes list, every asset goes to the no branch, and the list itself is
                // passed on rather than a copy.
                pNo = pAssetList;
            }
            else
            {
                // Both steps ignore case and drop duplicates, and they keep the spelling used in
                // pAssetList. Example: assets [A, b, C] and YesAssetList [B, c] give pYes [b, C]
                // and pNo [A].
                pYes = pAssetList.Intersect(process.YesAssetList, StringComparer.OrdinalIgnoreCase).ToList();
                pNo = pAssetList.Except(pYes, StringComparer.OrdinalIgnoreCase).ToList();
            }

            //find yes branch
            ProcessInfo pYesBranch = pList.FirstOrDefault(p => p.ID == process.YesBranch);
            // A branch ID that matches no node in pList ends that side of the walk quietly.
            if (pYesBranch != null)
            {

                // Paths build up from the root. Node 1 with no path going to yes branch 3 gives
                // "1->3", and from 3 on to 5 gives "1->3->5". A node reached from two parents
                // keeps the path written by whichever parent reached it last.
                if (string.IsNullOrEmpty(process.Path))
                    pYesBranch.Path = process.ID + "->" + pYesBranch.ID;
                else
                    pYesBranch.Path = process.Path + "->" + pYesBranch.ID;

                // The child starts from the parent's comment trail and adds this node's yes note
                // after "->". Example: "Old pipe" plus "Cracked" gives "Old pipe->Cracked".
                pYesBranch.Comments = process.Comments;

                
                if (!string.IsNullOrEmpty(process.YesComments))
                {
                    pYesBranch.Comments = (string.IsNullOrEmpty(pYesBranch.Comments)?"": pYesBranch.Comments + "->") + process.YesComments;
                }

                // Traces and Input are recorded only for assets that actually take this branch.
                if (pYes!=null && pYes.Count>0)
                {
                    AddBranchDecisionTraces(process, pYes, "Yes", pTraceDict, pTraceList);

                    if (pYesBranch.Input == null) pYesBranch.Input = new List<string>();
                    // Input builds up across every visit to the node. The union removes exact
                    // duplicates but, unlike the split above, does not ignore case.
                    pYesBranch.Input = pYesBranch.Input.Union(pYes).ToList();

                    // The node's own query statement goes down as the parent query for whatever
                    // action this branch reaches.
                    string sQuery = process.QueryInfo.GetQueryStatement(true);
                    RunBranch(pYesBranch, pYes, pYes, pRehabList, pList, bIsWater, sQuery, rehabAssetInfoList, nRehabOption, pRehabCosts, pPointRepairCostDict, pLiningCostDict, bIsNode, pTraceDict, pTraceList);
                }
            }

            //find no branch
            ProcessInfo pNoBranch = pList.FirstOrDefault(p => p.ID == process.NoBranch);
            if (pNoBranch != null)
            {

                // The no branch gets its path and comments built the same way as the yes branch,
                // using NoComments.
                if (string.IsNullOrEmpty(process.Path))
                    pNoBranch.Path = process.ID + "->" + pNoBranch.ID;
                else
                    pNoBranch.Path = process.Path + "->" +pNoBranch.ID;

                pNoBranch.Comments = process.Comments;

                
                if (!string.IsNullOrEmpty(process.NoComments))
                {
                    pNoBranch.Comments = (string.IsNullOrEmpty(pNoBranch.Comments) ? "" : pNoBranch.Comments + "->") + process.NoComments;
                }


                if (pNo != null && pNo.Count > 0)
                {
                    AddBranchDecisionTraces(process, pNo, "No", pTraceDict, pTraceList);

                    if (pNoBranch.Input == null) pNoBranch.Input = new List<string>();
                    pNoBranch.Input = pNoBranch.Input.Union(pNo).ToList();

                    string sQuery = process.QueryInfo.GetQueryStatement(true);
                    // Assets on the no branch are the ones that failed the query, so the statement
                    // is negated. Example: "Age>50" becomes "NOT (Age>50)". An empty statement
                    // stays empty.
                    if (!string.IsNullOrEmpty(sQuery)) sQuery = "NOT (" + sQuery + ")";
                    
                    RunBranch(pNoBranch, pNo,  pNo, pRehabList, pList, bIsWater, sQuery, rehabAssetInfoList, nRehabOption, pRehabCosts, pPointRepairCostDict, pLiningCostDict, bIsNode, pTraceDict, pTraceList);
                }

            }

              
            return true;
        }
        /// <summary>
        /// Removes from pList, in place, every asset ID that already has a plan in pRehabList. The
        /// match is case sensitive, and List.Remove drops only the first copy of an ID that appears
        /// more than once.
        /// </summary>
        private static void RemoveFromExistingPlanedAssets(List<string> pList, List<CyneTra.Core.Rehab.RehabPlan> pRehabList)
        {
            if (pList == null || pList.Count < 1) return;
            if (pRehabList == null || pRehabList.Count < 1) return;

            foreach (CyneTra.Core.Rehab.RehabPlan pPlan in pRehabList)
            {
                string sID = pPlan.AssetId;
                if (pList.Contains(sID)) pList.Remove(sID);
            }
        }
        /// <summary>
        /// Evaluates each condition node against its data source for pipe inspections and
        /// overwrites YesAssetList with the matching IDs. When pTraceDict is given, it also stores
        /// a trace map per node under process.ID. Action nodes are skipped. It always returns true;
        /// a node whose source cannot be read is just left out of the results.
        /// </summary>
        private static async Task<bool> RetrieveRehabDataAsync(bool bIsWater, List<ProcessInfo> pList, FeatureLayer assetlayer, int nAssetIDField, List<RiskResult>  pRiskResults, List<Inspection> pInspections, List<RULResult> pRULResults, List<RehabAssetInfo> pAssetInfoList, RehabCostOption rehabCostOption, List<RehabCost>  pCostTable, double rBuffer,
            Dictionary<string, Dictionary<string, RehabDecisionTrace>> pTraceDict = null)
        {
            foreach (ProcessInfo process in pList)
            {
                if (process.IsAction) continue;
                
                // A data source type not listed here, such as QueryLayer, leaves YesAssetList as
                // it was. Such a node can still get a trace below.
                switch (process.QueryInfo.DataSourceType)
                {
                    case DataSourceType.Attribute:
                        process.YesAssetList = await GetAttributeYesAssetList(assetlayer, nAssetIDField, process.QueryInfo.ArcGISWhereClauseRenderer());
                        break;
                    case DataSourceType.RiskAssessment:
                        process.YesAssetList = GetRiskYesAssetList(pRiskResults, process.QueryInfo);
                        break;
                    case DataSourceType.Inspection:
                        process.YesAssetList = GetInspectionYesAssetList(pInspections, process.QueryInfo);
                        break;
                    case DataSourceType.DigitalTwin:
                        process.YesAssetList = GetDigitalTwinYesAssetList(bIsWater, process.QueryInfo);
                        break;
                    case DataSourceType.RUL:
                        process.YesAssetList = GetRULYesAssetList(pRULResults, process.QueryInfo);
                        break;
                    case DataSourceType.SpecialQuery:
                        process.YesAssetList = GetSpecialQueryYesAssetList(pInspections, process.QueryInfo, pAssetInfoList, rehabCostOption, pCostTable,rBuffer);
                        break;
                    case DataSourceType.ExternalLayer:
                    case DataSourceType.ExternalTable:
                        string sLayer = "";
                        string sIDFld = "";
                        sLayer = process.QueryInfo.LayerName;
                        sIDFld = process.QueryInfo.IDField;
                        // With no layer name or ID field, the node's yes list is cleared, so
                        // RunBranch sends every asset to No. The continue goes to the next node,
                        // so no trace is recorded for this one.
                        if (string.IsNullOrEmpty(sLayer) || string.IsNullOrEmpty(sIDFld))
                        {
                            process.YesAssetList = null;
                            continue;
                        }
                        if (process.QueryInfo.DataSourceType == DataSourceType.ExternalLayer)
                        {
                            // The second argument makes the search include layers nested in group
                            // layers. The first feature layer with that name is used.
                            FeatureLayer extlayer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                            if (extlayer == null)
                            {
                                // If the layer is missing from the active map, this node is
                                // skipped, keeping any earlier YesAssetList and recording no
                                // trace.
                                continue;
                            }
                            // A field index below zero means the ID field is not on the layer.
                            // That case is skipped the same way as a missing layer.
                            int nIDFld = await LayerWrapper.FindFieldAsync(extlayer, sIDFld);
                            if (nIDFld < 0)
                            {
                                continue;
                            }
                            process.YesAssetList = await GetAttributeYesAssetList(extlayer, nIDFld, process.QueryInfo.ArcGISWhereClauseRenderer());
                        }
                        else
                        {
                            // Standalone tables are found by name in the active map. Only the
                            // first match is queried.
                            StandaloneTable table = MapView.Active.Map.FindStandaloneTables(sLayer).FirstOrDefault();
                            if (table == null)
                            {
                                continue;
                            }
                            int nIDFld = await LayerWrapper.FindFieldAsync(table, sIDFld);
                            if (nIDFld < 0)
                            {
                                continue;
                            }
                            process.YesAssetList = await GetAttributeYesAssetList(table, nIDFld, process.QueryInfo.ArcGISWhereClauseRenderer());
                        }
                        break;
                        
                }

                // Traces are built after the yes lists so that the inspection trace can be given
                // the YesAssetList just computed.
                if (pTraceDict != null)
                {
                    switch (process.QueryInfo.DataSourceType)
                    {
                        case DataSourceType.Attribute:
                            // Traces stay keyed by node ID. When the same ID appears twice in
                            // pList, the later node's map replaces the earlier one.
                            pTraceDict[process.ID] = await GetFeatureLayerDecisionTraces(process, assetlayer, nAssetIDField, pAssetInfoList);
                            break;
                        case DataSourceType.RiskAssessment:
                            pTraceDict[process.ID] = GetRecordDecisionTraces(process, pRiskResults, pAssetInfoList, p => p.AssetId);
                            break;
                        case DataSourceType.Inspection:
                            pTraceDict[process.ID] = GetInspectionDecisionTraces(process, pInspections, pAssetInfoList, process.YesAssetList);
                            break;
                        case DataSourceType.DigitalTwin:
                            pTraceDict[process.ID] = GetDigitalTwinDecisionTraces(bIsWater, process, pAssetInfoList);
                            break;
                        case DataSourceType.RUL:
                            pTraceDict[process.ID] = GetRecordDecisionTraces(process, pRULResults, pAssetInfoList, p => p.AssetId);
                            break;
                        case DataSourceType.ExternalLayer:
                            pTraceDict[process.ID] = await GetExternalLayerDecisionTraces(process, pAssetInfoList);
                            break;
                        case DataSourceType.ExternalTable:
                            pTraceDict[process.ID] = await GetExternalTableDecisionTraces(process, pAssetInfoList);
                            break;
                        case DataSourceType.SpecialQuery:
                        case DataSourceType.QueryLayer:
                            pTraceDict[process.ID] = GetSpecialQueryDecisionTraces(process, pInspections, pAssetInfoList, rehabCostOption, pCostTable, rBuffer);
                            break;
                        default:
                            pTraceDict[process.ID] = GetBasicDecisionTraces(process, pAssetInfoList);
                            break;
                    }
                }
                
            }
            return true;
        }
        /// <summary>
        /// Same flow as the overload above, but for manhole inspections. The inspection and
        /// special-query lookups are passed List&lt;ManholeInspection&gt; instead of pipe
        /// inspections.
        /// </summary>
        private static async Task<bool> RetrieveRehabDataAsync(bool bIsWater, List<ProcessInfo> pList, FeatureLayer assetlayer, int nAssetIDField, List<RiskResult> pRiskResults, List<ManholeInspection> pInspections, List<RULResult> pRULResults, List<RehabAssetInfo> pAssetInfoList, RehabCostOption rehabCostOption, List<RehabCost> pCostTable, double rBuffer,
            Dictionary<string, Dictionary<string, RehabDecisionTrace>> pTraceDict = null)
        {
            foreach (ProcessInfo process in pList)
            {
                if (process.IsAction) continue;

                switch (process.QueryInfo.DataSourceType)
                {
                    case DataSourceType.Attribute:
                        process.YesAssetList = await GetAttributeYesAssetList(assetlayer, nAssetIDField, process.QueryInfo.ArcGISWhereClauseRenderer());
                        break;
                    case DataSourceType.RiskAssessment:
                        process.YesAssetList = GetRiskYesAssetList(pRiskResults, process.QueryInfo);
                        break;
                    case DataSourceType.Inspection:
                        process.YesAssetList = GetInspectionYesAssetList(pInspections, process.QueryInfo);
                        break;
                    case DataSourceType.DigitalTwin:
                        process.YesAssetList = GetDigitalTwinYesAssetList(bIsWater, process.QueryInfo);
                        break;
                    case DataSourceType.RUL:
                        process.YesAssetList = GetRULYesAssetList(pRULResults, process.QueryInfo);
                        break;
                    case DataSourceType.SpecialQuery:
                        process.YesAssetList = GetSpecialQueryYesAssetList(pInspections, process.QueryInfo, pAssetInfoList, rehabCostOption,pCostTable, rBuffer);
                        break;
                    case DataSourceType.ExternalLayer:
                    case DataSourceType.ExternalTable:
                        string sLayer = "";
                        string sIDFld = "";
                        sLayer = process.QueryInfo.LayerName;
                        sIDFld = process.QueryInfo.IDField;
                        // The same early exits apply as in the pipe overload. Missing settings
                        // clear the yes list, while a missing layer, table or field keeps the old
                        // list, and each case skips the trace.
                        if (string.IsNullOrEmpty(sLayer) || string.IsNullOrEmpty(sIDFld))
                        {
                            process.YesAssetList = null;
                            continue;
                        }
                        if (process.QueryInfo.DataSourceType == DataSourceType.ExternalLayer)
                        {
                            FeatureLayer extlayer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                            if (extlayer == null)
                            {
                                continue;
                            }
                            int nIDFld = await LayerWrapper.FindFieldAsync(extlayer, sIDFld);
                            if (nIDFld < 0)
                            {
                                continue;
                            }
                            process.YesAssetList = await GetAttributeYesAssetList(extlayer, nIDFld, process.QueryInfo.ArcGISWhereClauseRenderer());
                        }
                        else
                        {
                            StandaloneTable table = MapView.Active.Map.FindStandaloneTables(sLayer).FirstOrDefault();
                            if (table == null)
                            {
                                continue;
                            }
                            int nIDFld = await LayerWrapper.FindFieldAsync(table, sIDFld);
                            if (nIDFld < 0)
                            {
                                continue;
                            }
                            process.YesAssetList = await GetAttributeYesAssetList(table, nIDFld, process.QueryInfo.ArcGISWhereClauseRenderer());
                        }
                        break;

                }

                if (pTraceDict != null)
                {
                    switch (process.QueryInfo.DataSourceType)
                    {
                        case DataSourceType.Attribute:
                            pTraceDict[process.ID] = await GetFeatureLayerDecisionTraces(process, assetlayer, nAssetIDField, pAssetInfoList);
                            break;
                        case DataSourceType.RiskAssessment:
                            pTraceDict[process.ID] = GetRecordDecisionTraces(process, pRiskResults, pAssetInfoList, p => p.AssetId);
                            break;
                        case DataSourceType.Inspection:
                            pTraceDict[process.ID] = GetInspectionDecisionTraces(process, pInspections, pAssetInfoList, process.YesAssetList);
                            break;
                        case DataSourceType.DigitalTwin:
                            pTraceDict[process.ID] = GetDigitalTwinDecisionTraces(bIsWater, process, pAssetInfoList);
                            break;
                        case DataSourceType.RUL:
                            pTraceDict[process.ID] = GetRecordDecisionTraces(process, pRULResults, pAssetInfoList, p => p.AssetId);
                            break;
                        case DataSourceType.ExternalLayer:
                            pTraceDict[process.ID] = await GetExternalLayerDecisionTraces(process, pAssetInfoList);
                            break;
                        case DataSourceType.ExternalTable:
                            pTraceDict[process.ID] = await GetExternalTableDecisionTraces(process, pAssetInfoList);
                            break;
                        case DataSourceType.SpecialQuery:
                        case DataSourceType.QueryLayer:
                            pTraceDict[process.ID] = GetSpecialQueryDecisionTraces(process, pInspections, pAssetInfoList, rehabCostOption, pCostTable, rBuffer);
                            break;
                        default:
                            pTraceDict[process.ID] = GetBasicDecisionTraces(process, pAssetInfoList);
                            break;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Reads the asset IDs that match sQuery on the main CIM thread. When bForceSelection is
        /// set and the layer has selected features, only the selection is searched. Otherwise the
        /// whole layer is searched, unless bSelectionOnly forbids that fallback. Example:
        /// bForceSelection and bSelectionOnly set with nothing selected gives an empty list. Rows
        /// with an empty ID are skipped and duplicate IDs are kept.
        /// </summary>
        public static async Task<List<string>> GetAssetListAsync(FeatureLayer assetlayer, int nAssetIDField, string sQuery = "", bool bForceSelection = false, bool bSelectionOnly = false)
        {
            List<string> pList = new List<string>();
            await QueuedTask.Run(async () =>
            {
                //(from selected features/all features)
                RowCursor pAssetCursor = null;
                if (bForceSelection)
                {
                    Selection pSelection = assetlayer.GetSelection();
                    if (pSelection != null && pSelection.GetCount() > 0)
                    {
                        pAssetCursor = await LayerWrapper.Search(pSelection, sQuery);
                    }
                }
                if (pAssetCursor == null && !bSelectionOnly)
                {
                  pAssetCursor = await LayerWrapper.Search(assetlayer, sQuery);
                }
                // When no cursor could be made (nothing selected while bSelectionOnly is set, or
                // the search returned none), the result is an empty list rather than null.
                if (pAssetCursor == null) return;

                while (pAssetCursor.MoveNext())
                {

                    // Each row is disposed after its ID is read, which releases it before the
                    // cursor moves on.
                    using (Row pRow = pAssetCursor.Current)
                    {
                       
                        string sID = "";
                        // With a negative field index, every ID stays empty, so every row is
                        // skipped and the list comes back empty.
                        if (nAssetIDField > -1) sID = StringHandling.DBObj2Str(pRow[nAssetIDField]);
                        if (string.IsNullOrEmpty(sID))
                        {
                            continue;
                        }

                        pList.Add(sID);
                    }
                }
            });
            return pList;
        }
        /// <summary>
        /// Table version of the method above, with the same selection rules. It is used for
        /// external standalone tables.
        /// </summary>
        public static async Task<List<string>> GetAssetListAsync(StandaloneTable table, int nAssetIDField, string sQuery = "", bool bForceSelection = false, bool bSelectionOnly = false)
        {
            List<string> pList = new List<string>();
            await QueuedTask.Run(async () =>
            {
                //(from selected features/all features)
                RowCursor pAssetCursor = null;
                if (bForceSelection)
                {
                    Selection pSelection = table.GetSelection();
                    if (pSelection != null && pSelection.GetCount() > 0)
                    {
                        pAssetCursor = await LayerWrapper.Search(pSelection, sQuery);
                    }
                }
                if (pAssetCursor == null && !bSelectionOnly)
                {
                    pAssetCursor = await LayerWrapper.Search(table, sQuery);
                }
                if (pAssetCursor == null) return;

                while (pAssetCursor.MoveNext())
                {

                    using (Row pRow = pAssetCursor.Current)
                    {

                        string sID = "";
                        if (nAssetIDField > -1) sID = StringHandling.DBObj2Str(pRow[nAssetIDField]);
                        if (string.IsNullOrEmpty(sID))
                        {
                            continue;
                        }

                        pList.Add(sID);
                    }
                }
            });
            return pList;
        }
        /// <summary>
        /// Builds one RehabAssetInfo for each row that has an ID, with length, install year, depth,
        /// and either pipe size, material and diameter or manhole type, plus vertices when asked.
        /// An empty selection, or bForceSelection left unset, falls back to searching the whole
        /// layer; there is no selection-only mode here. It returns an empty list when no asset
        /// register is loaded.
        /// </summary>
        public static async Task<List<RehabAssetInfo>> GetRehabAssetInfoList(FeatureLayer assetlayer, int nAssetIDField, string sQuery="", bool bPopulateGeometry = false, bool bForceSelection = false)
        {
            List<RehabAssetInfo> pList = new List<RehabAssetInfo>();
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return pList;

            int nAssetType = pRegInfo.GetActiveAssetType();
            // The node flag set here decides which attributes are read and whether the geometry
            // length field may be used.
            bool bIsNode = pRegInfo.IsNode(nAssetType, false);
            await QueuedTask.Run(async () =>
            {
                //(from selected features/all features)
                RowCursor pAssetCursor = null;
                if (bForceSelection)
                {
                    Selection pSelection = assetlayer.GetSelection();
                    if (pSelection != null && pSelection.GetCount()>0)
                    {
                        pAssetCursor = await LayerWrapper.Search(pSelection,sQuery);
                    }
                }
                if (pAssetCursor == null)
                {
                    pAssetCursor = await LayerWrapper.Search(assetlayer, sQuery);
                }
                if (pAssetCursor == null) return;

                // The values are read from the fields the register maps for the asset type, and
                // where none is mapped (or the layer lacks it) from the usual field names.
                LayerMappingInfo pMapping = pRegInfo.LayerMappingInfo(nAssetType);
                FeatureClassDefinition pDef = await LayerWrapper.GetFeatureClassDefinition(assetlayer);
                // Returns the first non-empty name that the layer actually has, or "" when none is
                // found. With no definition the comparison is never true, so every field resolves
                // to "". Example: no mapped size field and a layer with "Size" but no "Diameter"
                // gives "Size".
                string Field(params string[] sNames) => sNames.FirstOrDefault(s => !string.IsNullOrEmpty(s) && pDef?.FindField(s) > -1) ?? "";
                string sMaterialFld = Field(pMapping.MaterialField, "Material");
                string sSizeFld = Field(pMapping.SizeField, "Diameter", "Size");
                // For lines the shape's own length field is the last fallback. Nodes get "" there,
                // which Field skips.
                string sLengthFld = Field(pMapping.LengthField, "Length", "SHAPE_Length", bIsNode ? "" : pDef?.GetLengthField());
                string sInstallYearFld = Field(pMapping.InstallYearField, "InstallYear", "InstallationYear", "InstallDate");
                string sDepthFld = Field(pMapping.DepthField, "Depth");

                while (pAssetCursor.MoveNext())
                {
                   
                    using (Row pRow = pAssetCursor.Current)
                    {
                        if (pRow == null) continue;

                        RehabAssetInfo pInfo = null;
                        string sID = "";
                        if (nAssetIDField > -1) sID = StringHandling.DBObj2Str(pRow[nAssetIDField]);
                        if (string.IsNullOrEmpty(sID))
                        {
                            continue;
                        }


                        pInfo = new RehabAssetInfo();
                        
                        if (nAssetIDField > -1) pInfo.AssetID =sID;
                        
                        // A field that could not be resolved leaves the default of 0.
                        pInfo.Length = pRow.find_field_value_as_double(sLengthFld, 0);
                        // A date field gives its year.
                        object pInstall = pRow.find_field_value(sInstallYearFld, null);
                        // A DateTime value gives its Year, and any other value, including a plain
                        // year number, goes through DBObj2Int.
                        pInfo.InstallYear = pInstall is DateTime dtInstall ? dtInstall.Year : pInstall.DBObj2Int();
                        pInfo.Depth = pRow.find_field_value_as_double(sDepthFld, 0);
                        
                        if (!bIsNode)
                        {
                            // Pipe size and manhole type are read from fixed field names rather
                            // than the mapped fields, with "0" as the default.
                            pInfo.PipeSize = StringHandling.DBObj2Str((string)pRow.find_field_value("PIPESIZE", "0"));
                            pInfo.Material = StringHandling.DBObj2Str(pRow.find_field_value(sMaterialFld, "0"));
                            
                            pInfo.Diameter = pRow.find_field_value_as_double(sSizeFld, 0);
                        }
                        else
                        {
                            pInfo.ManholeType = StringHandling.DBObj2Str((string)pRow.find_field_value("MANHOLETYPE", "0"));
                        }
                       
                        
                        // Multipart shapes (lines or polygons) give all their vertices, and a
                        // point gives a one-item list. Rows that are not features, or other
                        // geometry types, leave Points unset.
                        if (bPopulateGeometry)
                        {
                            Geometry pFullGeom = (pRow as Feature)?.GetShape();
                            if (pFullGeom is Multipart pPart)
                            {
                                pInfo.Points = pPart.Points.ToList();
                            }
                            else if (pFullGeom is MapPoint pPoint)
                            {
                                pInfo.Points = new List<MapPoint> { pPoint };
                            }
                        }
                        
                        pList.Add(pInfo);
                    }
                }
            });
            return pList;
        }
        /// <summary>
        /// Searches the whole layer with the node's where clause, ignoring any selection.
        /// </summary>
        private static Task<List<string>> GetAttributeYesAssetList(FeatureLayer assetlayer, int nAssetIDField, string sQuery)
        {
            return GetAssetListAsync(assetlayer, nAssetIDField, sQuery);
        }
        private static Task<List<string>> GetAttributeYesAssetList(StandaloneTable table, int nAssetIDField, string sQuery)
        {
            return GetAssetListAsync(table, nAssetIDField, sQuery);
        }
        /// <summary>
        /// Returns null, not an empty list, when there are no risk results. Either way RunBranch
        /// then sends every asset to the no branch. Otherwise it lists the asset ID of each result
        /// the query accepts.
        /// </summary>
        private static List<string> GetRiskYesAssetList(List<RiskResult> pRiskResult, QueryInfo pQueryInfo)
        {
            if (pRiskResult == null || pRiskResult.Count<1) return null;
            List<string> pList = new List<string>();

            foreach(RiskResult s in pRiskResult)
            {
                if (pQueryInfo.QueryRecoard(s))
                {
                    pList.Add(s.AssetId);
                }
            }

            return pList;

        }
        /// <summary>
        /// Accepts only the risk-level filters spelled exactly as below, with or without spaces.
        /// Any other text gives an empty list. Example: "RiskLevel &gt;= 3" over results with
        /// levels 2, 3 and 4 keeps the assets at levels 3 and 4.
        /// </summary>
        private static List<string> GetRiskYesAssetList(List<RiskResult> pRiskResult, string sQuery)
        {
            
            List<string> pList = new List<string>();
            List<RiskResult> pQueryList = null;
            switch (sQuery)
            {
                case "RiskLevel>=3":
                case "RiskLevel >= 3":
                    pQueryList = pRiskResult.Where(s => (int)s.RiskLevel >=3).ToList();
                    break;
                case "RiskLevel>3":
                case "RiskLevel > 3":
                    pQueryList = pRiskResult.Where(s => (int)s.RiskLevel >3).ToList();
                    break;
                case "RiskLevel>=2":
                case "RiskLevel >= 2":
                    pQueryList = pRiskResult.Where(s => (int)s.RiskLevel >=2).ToList();
                    break;
                case "RiskLevel>2":
                case "RiskLevel > 2":
                    pQueryList = pRiskResult.Where(s => (int)s.RiskLevel >2).ToList();
                    break;
            }

            if (pQueryList == null) return pList;

            foreach (RiskResult r in pQueryList)
            {
                pList.Add(r.AssetId);
            }

            return pList;

        }
       
        /// <summary>
        /// Picks the pipes whose inspection data meets the node's query. For the portable special
        /// condition table, it uses the active pipe score results and ignores pInspections.
        /// Otherwise it tests each inspection, or with a condition table each condition of it. A
        /// pipe can be listed once for each matching inspection; the case-insensitive intersection
        /// in RunBranch removes those repeats.
        /// </summary>
        private static List<string> GetInspectionYesAssetList(List<Inspection> pInspections, QueryInfo pQueryInfo)
        {
            List<string> pPipeList = new List<string>();

            // This is the only check that allows a null pQueryInfo. The later branches read it
            // directly.
            if (pQueryInfo?.ConditionTable==true && pQueryInfo.DetailTableType == DetailTableType.PortableSpecialTable)
            {
                List<PipeScoreResult> pActivePipeScoreResults = GetActivePipeScoreResults();
                if (pActivePipeScoreResults == null || pActivePipeScoreResults.Count < 1) return pPipeList;

                foreach(PipeScoreResult p in pActivePipeScoreResults)
                {
                    if (p == null || string.IsNullOrWhiteSpace(p.PipeID)) continue;
                    if (pQueryInfo.QueryRecoard(p)) pPipeList.Add(p.PipeID);
                }
                return pPipeList;
            }

           
            if (pInspections != null)
            {
                foreach (Inspection p in pInspections)
                {
                    if (string.IsNullOrWhiteSpace(p.PipeID)) continue;

                    // For the standard condition table, each inspection's condition lengths are
                    // filled in before its conditions are tested.
                    if (pQueryInfo.ConditionTable && pQueryInfo.DetailTableType==CyneTra.Core.Info.DetailTableType.Standard) p.PopulateConditionLengths();

                    if (!pQueryInfo.ConditionTable)
                    {
                        // For a "has any of" defect-code test, the compare value is turned into a
                        // list of codes, and the pipe matches if any condition's PACP code is in
                        // that list, ignoring case.
                        if (pQueryInfo.Field1 == "DefectCode" && pQueryInfo.FieldOperation1 == CompareFieldOperation.HasPortableAnyEqual)
                        {
                            // Inspections with no conditions, or a node with no compare value,
                            // cannot match this test.
                            if (p.Conditions == null || p.Conditions.Count < 1 || pQueryInfo.CompareValue1 == null) continue;
                            List<string> pCodes = QueryInfo.NormalizePortableValues(pQueryInfo.GetEvaluationValue1());
                            if (pCodes.Count < 1) continue;

                            if (p.Conditions.Any(p => pCodes.Contains(p.PACP_Code, StringComparer.OrdinalIgnoreCase)))
                            {
                               pPipeList.Add(p.PipeID);
                            }
                        }
                        else
                        {
                            if (pQueryInfo.QueryRecoard(p))
                            {
                               pPipeList.Add(p.PipeID);
                            }
                        }
                    }
                    else
                    {
                        // In condition-table mode one matching condition is enough, and the break
                        // stops the same inspection from adding the pipe twice.
                        if (p.Conditions == null || p.Conditions.Count < 1) continue;
                        foreach (Condition c in p.Conditions)
                        {
                            if (pQueryInfo.QueryRecoard(c))
                            {
                               pPipeList.Add(p.PipeID);
                                break;
                            }
                        }
                    }

                }
            
            }
            
            return pPipeList;
        }
    }
}
