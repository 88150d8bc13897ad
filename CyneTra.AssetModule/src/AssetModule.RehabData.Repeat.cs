/*
 * Evaluates the query steps of a rehab process list and fills each step's YesAssetList with the
 * IDs of the assets that match. The IDs come from the asset layer, risk results, inspections,
 * remaining-life results, the loaded hydraulic model, special queries, or another named layer or
 * table. The two RetrieveRehabDataAsync overloads differ only in whether they take pipe Inspection
 * or ManholeInspection lists, and that type picks the matching inspection and special-query
 * helpers. Attribute searches go through GetAssetListAsync inside QueuedTask.Run, and the ID field
 * is read as text. The Get...Count, Get...Cost and GetSurveyLength helpers total a value per asset
 * ID across all inspections of that asset.
 */
using Prism.Ioc;
using Prism.Modularity;
using System.Collections.Generic;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Editing;
using ArcGIS.Core.Data;
using CyneTra.Application;
using CyneTra.Core.Info;
using System.Linq;
using System;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using System.Threading.Tasks;
using CyneTra.Core.Risk;
using CyneTra.Core.Rehab;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {


        /// <summary>
        /// Pipe-inspection form: it walks pList in order and writes each non-action step's
        /// YesAssetList in place. It returns true once the loop ends. A step whose source layer,
        /// table or field cannot be found is not reported; it keeps its earlier list or is set to
        /// null.
        /// </summary>
        private static async Task<bool> RetrieveRehabDataAsync(bool bIsWater, List<ProcessInfo> pList, FeatureLayer? assetlayer, int nAssetIDField, List<RiskResult>? pRiskResults, List<Inspection>? pInspections, List<RULResult>? pRULResults, List<RehabAssetInfo>? pAssetInfoList, RehabCostOption rehabCostOption, List<RehabCost>? pCostTable, double rBuffer)
        {
            foreach (ProcessInfo pProcessInfo in pList)
            {
                // Action steps carry no selection query, so their YesAssetList is never touched
                // here.
                if (pProcessInfo.IsAction) continue;
                // The step's data source decides which collection the query runs against. A source
                // type not listed falls to default and leaves the step unchanged.
                switch (pProcessInfo.QueryInfo.DataSourceType)
                {
                    case DataSourceType.Asset:
                        // Attribute query on the active asset layer: the statement built by
                        // QueryInfo filters the layer, and IDs are read from nAssetIDField.
                        pProcessInfo.YesAssetList = await GetAttributeYesAssetList(assetlayer, nAssetIDField, pProcessInfo.QueryInfo.GetQueryStatement(true));
                        break;
                    case DataSourceType.Risk:
                        // Unlike most other sources, this yields null rather than an empty list
                        // when no risk results are loaded.
                        pProcessInfo.YesAssetList = GetRiskYesAssetList(pRiskResults, pProcessInfo.QueryInfo);
                        break;
                    case DataSourceType.Inspection:
                        // With a pipe inspection list this binds to the PACP-based overload, which
                        // keys matches by PipeID.
                        pProcessInfo.YesAssetList = GetInspectionYesAssetList(pInspections, pProcessInfo.QueryInfo);
                        break;
                    case DataSourceType.DigitalTwin:
                        // The model is fetched from the ModelService singleton inside the helper,
                        // so only the network flag is passed.
                        pProcessInfo.YesAssetList = GetDigitalTwinYesAssetList(bIsWater, pProcessInfo.QueryInfo);
                        break;
                    case DataSourceType.RUL:
                        pProcessInfo.YesAssetList = GetRULYesAssetList(pRULResults, pProcessInfo.QueryInfo);
                        break;
                    case DataSourceType.SpecialQuery:
                        // Special queries get the inspections plus the rehab cost option, cost
                        // table and buffer distance, which none of the other sources use.
                        pProcessInfo.YesAssetList = GetSpecialQueryYesAssetList(pInspections, pProcessInfo.QueryInfo, pAssetInfoList, rehabCostOption, pCostTable, rBuffer);
                        break;
                    case DataSourceType.OtherLayer:
                    case DataSourceType.OtherTable:
                        string sLayer = "";
                        string sIDFld = "";
                        // For an external source, the layer or table name and the field holding
                        // the asset ID both come from the step's QueryInfo.
                        sLayer = pProcessInfo.QueryInfo.LayerName;
                        sIDFld = pProcessInfo.QueryInfo.IDField;
                        // A missing name or ID field clears the step to null, so a stale match
                        // list from an earlier run is not kept.
                        if (string.IsNullOrEmpty(sLayer) || string.IsNullOrEmpty(sIDFld))
                        {
                            pProcessInfo.YesAssetList = null;
                            break;
                        }
                        if (pProcessInfo.QueryInfo.DataSourceType == DataSourceType.OtherLayer)
                        {
                            // Searches group layers too, and takes the first feature layer with
                            // that name if several share it.
                            FeatureLayer? layer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                            if (layer == null)
                            {
                                // This break only leaves the switch. The step keeps whatever
                                // YesAssetList it already held, and the loop goes on to the next
                                // step.
                                break;
                            }
                            // FindFieldAsync returns the field index, and a negative value means
                            // no field by that name exists on the layer.
                            int nIDFld = await LayerWrapper.FindFieldAsync(layer, sIDFld);
                            if (nIDFld < 0)
                            {
                                break;
                            }
                            pProcessInfo.YesAssetList = await GetAttributeYesAssetList(layer, nIDFld, pProcessInfo.QueryInfo.GetQueryStatement(true));
                        }
                        else
                        {
                            // Standalone tables are looked up by name; the null-conditional guards
                            // a null result from the lookup before taking the first match.
                            StandaloneTable? table = MapView.Active.Map.FindStandaloneTables(sLayer)?.FirstOrDefault();
                            if (table == null)
                            {
                                break;
                            }
                            int nIDFld = await LayerWrapper.FindFieldAsync(table, sIDFld);
                            if (nIDFld < 0)
                            {
                                break;
                            }
                            // The table overload of GetAttributeYesAssetList searches every row of
                            // the table, with no selection handling.
                            pProcessInfo.YesAssetList = await GetAttributeYesAssetList(table, nIDFld, pProcessInfo.QueryInfo.GetQueryStatement(true));
                        }
                        break;
                    default:
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Manhole form of the same walk. Passing ManholeInspection selects the MACP-based
        /// inspection and special-query overloads. The switch body mirrors the pipe form, so a
        /// change to one normally belongs in both.
        /// </summary>
        private static async Task<bool> RetrieveRehabDataAsync(bool bIsWater, List<ProcessInfo> pList, FeatureLayer? assetlayer, int nAssetIDField, List<RiskResult>? pRiskResults, List<ManholeInspection>? pInspections, List<RULResult>? pRULResults, List<RehabAssetInfo>? pAssetInfoList, RehabCostOption rehabCostOption, List<RehabCost>? pCostTable, double rBuffer)
        {
            foreach (ProcessInfo pProcessInfo in pList)
            {
                if (pProcessInfo.IsAction) continue;
                switch (pProcessInfo.QueryInfo.DataSourceType)
                {
                    case DataSourceType.Asset:
                        pProcessInfo.YesAssetList = await GetAttributeYesAssetList(assetlayer, nAssetIDField, pProcessInfo.QueryInfo.GetQueryStatement(true));
                        break;
                    case DataSourceType.Risk:
                        pProcessInfo.YesAssetList = GetRiskYesAssetList(pRiskResults, pProcessInfo.QueryInfo);
                        break;
                    case DataSourceType.Inspection:
                        // This binds to the manhole overload, which keys matches by AssetId and
                        // can also query connection records.
                        pProcessInfo.YesAssetList = GetInspectionYesAssetList(pInspections, pProcessInfo.QueryInfo);
                        break;
                    case DataSourceType.DigitalTwin:
                        pProcessInfo.YesAssetList = GetDigitalTwinYesAssetList(bIsWater, pProcessInfo.QueryInfo);
                        break;
                    case DataSourceType.RUL:
                        pProcessInfo.YesAssetList = GetRULYesAssetList(pRULResults, pProcessInfo.QueryInfo);
                        break;
                    case DataSourceType.SpecialQuery:
                        // Manhole inspections are handed to the special-query helper with the same
                        // cost and buffer settings as the pipe form.
                        pProcessInfo.YesAssetList = GetSpecialQueryYesAssetList(pInspections, pProcessInfo.QueryInfo, pAssetInfoList, rehabCostOption, pCostTable, rBuffer);
                        break;
                    case DataSourceType.OtherLayer:
                    case DataSourceType.OtherTable:
                        string sLayer = "";
                        string sIDFld = "";
                        sLayer = pProcessInfo.QueryInfo.LayerName;
                        sIDFld = pProcessInfo.QueryInfo.IDField;
                        // As in the pipe form, a missing layer or ID field name sets the step to
                        // null.
                        if (string.IsNullOrEmpty(sLayer) || string.IsNullOrEmpty(sIDFld))
                        {
                            pProcessInfo.YesAssetList = null;
                            break;
                        }
                        if (pProcessInfo.QueryInfo.DataSourceType == DataSourceType.OtherLayer)
                        {
                            FeatureLayer? layer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                            if (layer == null)
                            {
                                // An unknown layer name leaves the step's previous list in place,
                                // matching the pipe form.
                                break;
                            }
                            int nIDFld = await LayerWrapper.FindFieldAsync(layer, sIDFld);
                            if (nIDFld < 0)
                            {
                                break;
                            }
                            pProcessInfo.YesAssetList = await GetAttributeYesAssetList(layer, nIDFld, pProcessInfo.QueryInfo.GetQueryStatement(true));
                        }
                        else
                        {
                            StandaloneTable? table = MapView.Active.Map.FindStandaloneTables(sLayer)?.FirstOrDefault();
                            if (table == null)
                            {
                                break;
                            }
                            int nIDFld = await LayerWrapper.FindFieldAsync(table, sIDFld);
                            if (nIDFld < 0)
                            {
                                break;
                            }
                            pProcessInfo.YesAssetList = await GetAttributeYesAssetList(table, nIDFld, pProcessInfo.QueryInfo.GetQueryStatement(true));
                        }
                        break;
                    default:
                        break;
                }
            }
            return true;
        }
        /// <summary>
        /// Returns the non-empty IDs of feature rows that match sQuery. The search set depends on
        /// the flags. If bForceSelection is set and the layer has a selection, only the selected
        /// rows are searched. Otherwise the whole layer is searched, unless bSelectionOnly is set,
        /// in which case the result is empty. For example, bForceSelection=false with
        /// bSelectionOnly=true never creates a cursor and returns an empty list.
        /// </summary>
        public static async Task<List<string>> GetAssetListAsync(FeatureLayer assetlayer, int nAssetIDField, string sQuery = "", bool bForceSelection = false, bool bSelectionOnly = false)
        {
            List<string> pList = new List<string>();
            // Geodatabase cursors must be read on the ArcGIS Pro queued worker thread. pList is
            // filled inside the lambda and is only returned after the awaited run completes.
            await QueuedTask.Run(async () =>
            {
                RowCursor? pAssetCursor = null;
                if (bForceSelection)
                {
                    Selection pSelection = assetlayer.GetSelection();
                    if (pSelection != null && pSelection.GetCount() > 0)
                    {
                        // The query is applied within the current selection, so rows that are
                        // selected but do not match the query are excluded.
                        pAssetCursor = await LayerWrapper.Search(pSelection, sQuery);
                    }
                }
                // When the selection exists but is empty, this falls back to the full layer unless
                // selection-only was asked for.
                if (pAssetCursor == null && !bSelectionOnly)
                {
                    pAssetCursor = await LayerWrapper.Search(assetlayer, sQuery);
                }

                if (pAssetCursor == null) return;

                while (pAssetCursor.MoveNext())
                {
                    Row pRow = pAssetCursor.Current;
                    string sID = "";
                    // The value is read with a direct string cast, so the ID field is expected to
                    // be a text field. A negative index leaves sID empty, so every row is skipped
                    // and the list comes back empty.
                    if (nAssetIDField > -1) sID = (string)pRow[nAssetIDField];
                    // Rows with a blank ID are dropped. Duplicate IDs are kept in cursor order.
                    if (string.IsNullOrEmpty(sID))
                    {
                        continue;
                    }
                    pList.Add(sID);
                }
            }
            );
            return pList;
        }

        /// <summary>
        /// Standalone-table version with the same flag rules as the feature-layer overload:
        /// selection first when forced, whole table unless selection-only, and an empty list when
        /// no cursor is made.
        /// </summary>
        public static async Task<List<string>> GetAssetListAsync(StandaloneTable table, int nAssetIDField, string sQuery = "", bool bForceSelection = false, bool bSelectionOnly = false)
        {
            List<string> pList = new List<string>();
            await QueuedTask.Run(async () =>
            {
                RowCursor? pAssetCursor = null;
                if (bForceSelection)
                {
                    // The table's own selection is used, so this only has effect if rows are
                    // selected in that table view.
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
                    Row pRow = pAssetCursor.Current;
                    string sID = "";
                    // The same text-field rule applies: a negative field index yields no IDs at
                    // all.
                    if (nAssetIDField > -1) sID = (string)pRow[nAssetIDField];
                    if (string.IsNullOrEmpty(sID))
                    {
                        continue;
                    }
                    pList.Add(sID);
                }
            }
            );
            return pList;
        }
        /// <summary>
        /// Builds one RehabAssetInfo per non-empty ID in the matching rows. It returns an empty
        /// list when no asset registration is loaded. The node flag comes once from the active
        /// asset type, not per row. There is no selection-only option: without a usable selection
        /// the whole layer is searched.
        /// </summary>
        public static async Task<List<RehabAssetInfo>?> GetRehabAssetInfoList(FeatureLayer assetlayer, int nAssetIDField, string sQuery = "", bool bPopulateGeometry = false, bool bForceSelection = false)
        {
            List<RehabAssetInfo> pList = new List<RehabAssetInfo>();
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return pList;
            int nAssetType = pRegInfo.GetActiveAssetType();
            // The second argument to IsNode is passed as false; every record in this list shares
            // the resulting flag.
            bool bIsNode = pRegInfo.IsNode(nAssetType, false);
            await QueuedTask.Run(async () =>
            {
                RowCursor? pAssetCursor = null;
                if (bForceSelection)
                {
                    Selection pSelection = assetlayer.GetSelection();
                    if (pSelection != null && pSelection.GetCount() > 0)
                    {
                        pAssetCursor = await LayerWrapper.Search(pSelection, sQuery);
                    }
                }

                // Null-coalescing assignment runs the full-layer search whenever the forced
                // selection was off, null or empty.
                pAssetCursor ??= await LayerWrapper.Search(assetlayer, sQuery);
                while (pAssetCursor.MoveNext())
                {
                    Row pRow = pAssetCursor.Current;
                    string sID = "";
                    if (nAssetIDField > -1) sID = (string)pRow[nAssetIDField];
                    if (string.IsNullOrEmpty(sID))
                    {
                        continue;
                    }

                    // The ID becomes the record's AssetId, which the geometry lookup below uses as
                    // its key.
                    RehabAssetInfo pInfo = new(sID, bIsNode);
                    if (bPopulateGeometry)
                    {
                        // Geometry is fetched per asset by a separate lookup, so bPopulateGeometry
                        // adds one extra layer query for each row.
                        pInfo.Geometry = await LayerWrapper.GetGeometry(assetlayer, pInfo.AssetId);
                    }
                    pList.Add(pInfo);
                }
            }
            );
            return pList;
        }

        /// <summary>
        /// Thin wrapper that always searches the whole layer, because no selection flags are
        /// passed.
        /// </summary>
        private static Task<List<string>> GetAttributeYesAssetList(FeatureLayer assetlayer, int nAssetIDField, string sQuery)
        {
            return GetAssetListAsync(assetlayer, nAssetIDField, sQuery);
        }

        /// <summary>
        /// Table counterpart: the whole standalone table is searched with the step's query.
        /// </summary>
        private static Task<List<string>> GetAttributeYesAssetList(StandaloneTable table, int nAssetIDField, string sQuery)
        {
            return GetAssetListAsync(table, nAssetIDField, sQuery);
        }

        /// <summary>
        /// Matches each risk result against the structured query. It returns null for a null or
        /// empty input, and otherwise a list that may be empty.
        /// </summary>
        private static List<string>? GetRiskYesAssetList(List<RiskResult>? pRiskResult, QueryInfo pQueryInfo)
        {
            if (pRiskResult == null || pRiskResult.Count < 1) return null;
            List<string> pList = new List<string>();

            foreach (RiskResult pResult in pRiskResult)
            {
                if (pQueryInfo.QueryRecoard(pResult))
                {
                    pList.Add(pResult.AssetId);
                }
            }
            return pList;
        }

        /// <summary>
        /// String-based risk filter. It recognises only eight literal forms: thresholds 2 or 3,
        /// with &gt; or &gt;=, each written with or without spaces. Any other text, or a null
        /// result list, gives an empty list. For example, levels 2, 3 and 4 with "RiskLevel&gt;3"
        /// give only the asset at level 4, while "RiskLevel &gt;= 3" gives levels 3 and 4.
        /// </summary>
        private static List<string> GetRiskYesAssetList(List<RiskResult>? pRiskResult, string sQuery)
        {
            List<string> pList = new List<string>();

            List<RiskResult>? pQueryRiskResult = null;

            switch (sQuery)
            {
                case "RiskLevel>=3":
                case "RiskLevel >= 3":
                    pQueryRiskResult = pRiskResult?.Where(s => s.RiskLevel >= 3).ToList();
                    break;
                case "RiskLevel>3":
                case "RiskLevel > 3":
                    pQueryRiskResult = pRiskResult?.Where(s => s.RiskLevel > 3).ToList();
                    break;
                case "RiskLevel>=2":
                case "RiskLevel >= 2":
                    pQueryRiskResult = pRiskResult?.Where(s => s.RiskLevel >= 2).ToList();
                    break;
                case "RiskLevel>2":
                case "RiskLevel > 2":
                    pQueryRiskResult = pRiskResult?.Where(s => s.RiskLevel > 2).ToList();
                    break;
                default:
                    break;
            }
            // Reached with null when the query text was not recognised or no results were
            // supplied.
            if (pQueryRiskResult == null) return pList;
            foreach (RiskResult pResult in pQueryRiskResult)
            {
                pList.Add(pResult.AssetId);
            }

            return pList;
        }

        /// <summary>
        /// Pipe inspections are matched in one of three modes. A DefectCode "contains" query checks
        /// a comma list of PACP codes. Other header queries go through QueryRecoard on the
        /// inspection. A condition-table query passes when any condition row matches. Each matching
        /// inspection adds its PipeID once. A pipe with several matching inspections appears once
        /// per inspection.
        /// </summary>
        private static List<string> GetInspectionYesAssetList(List<Inspection>? pInspections, QueryInfo pQueryInfo)
        {
            List<string> pList = new List<string>();
            if (pInspections != null)
            {
                foreach (Inspection pInspection in pInspections)
                {
                    // Inspections without a pipe ID cannot be tied to an asset and are skipped.
                    if (string.IsNullOrWhiteSpace(pInspection.PipeID)) continue;

                    if (!pQueryInfo.ConditionTable)
                    {
                        // Special case handled here rather than by QueryRecoard: the compare value
                        // is a comma-separated list of defect codes.
                        if (pQueryInfo.Field1 == "DefectCode" && pQueryInfo.FieldOperation1 == CompareFieldOperation.Contain)
                        {
                            if (pInspection.Conditions == null || pInspection.Conditions.Count < 1 || pQueryInfo.CompareValue1 == null) continue;
                            string? sDefectCode = (string?)pQueryInfo.CompareValue1;
                            if (string.IsNullOrWhiteSpace(sDefectCode)) continue;
                            // Tokens are tried one by one. With "A,B", the code first tests "A"
                            // against each condition's PACP_Code. On a hit the pipe is added and
                            // the loop stops; otherwise the list is trimmed to "B" and tested. The
                            // comparison uses string equality, so case must match.
                            while (!string.IsNullOrEmpty(sDefectCode))
                            {
                                string sCode = StringHandling.GetFirstToken(sDefectCode, ",");
                                if (pInspection.Conditions.Any(p => p.PACP_Code == sCode))
                                {
                                    pList.Add(pInspection.PipeID);
                                    break;
                                }
                                sDefectCode = StringHandling.TrimFirstToken(sDefectCode, ",");
                            }
                        }
                        else
                        {
                            if (pQueryInfo.QueryRecoard(pInspection))
                            {
                                pList.Add(pInspection.PipeID);
                            }
                        }
                    }
                    else
                    {
                        // Condition-table mode: an inspection with no condition rows can never
                        // match.
                        if (pInspection.Conditions == null || pInspection.Conditions.Count < 1) continue;
                        foreach (Condition pCondition in pInspection.Conditions)
                        {
                            if (pQueryInfo.QueryRecoard(pCondition))
                            {
                                pList.Add(pInspection.PipeID);
                                // Break keeps one entry per inspection even when several condition
                                // rows match.
                                break;
                            }
                        }
                    }
                }
            }
            return pList;
        }

        /// <summary>
        /// Manhole counterpart, keyed by AssetId. Defect codes are compared to MACP_Code. In
        /// detail-table mode, DetailTableType chooses between connection records and condition
        /// records.
        /// </summary>
        private static List<string> GetInspectionYesAssetList(List<ManholeInspection>? pInspections, QueryInfo pQueryInfo)
        {
            List<string> pList = new List<string>();
            if (pInspections != null)
            {
                foreach (ManholeInspection pInspection in pInspections)
                {
                    if (string.IsNullOrWhiteSpace(pInspection.AssetId)) continue;

                    if (!pQueryInfo.ConditionTable)
                    {
                        if (pQueryInfo.Field1 == "DefectCode" && pQueryInfo.FieldOperation1 == CompareFieldOperation.Contain)
                        {
                            // The contains-code branch needs both condition rows and a compare
                            // value; without either the inspection is skipped.
                            if (pInspection.Conditions == null || pInspection.Conditions.Count < 1 || pQueryInfo.CompareValue1 == null) continue;
                            string? sDefectCode = (string?)pQueryInfo.CompareValue1;
                            if (string.IsNullOrWhiteSpace(sDefectCode)) continue;
                            while (!string.IsNullOrEmpty(sDefectCode))
                            {
                                string sCode = StringHandling.GetFirstToken(sDefectCode, ",");
                                // Same token walk as the pipe form, but matched against MACP codes
                                // on manhole conditions.
                                if (pInspection.Conditions.Any(p => p.MACP_Code == sCode))
                                {
                                    pList.Add(pInspection.AssetId);
                                    break;
                                }
                                sDefectCode = StringHandling.TrimFirstToken(sDefectCode, ",");
                            }
                        }
                        else
                        {
                            if (pQueryInfo.QueryRecoard(pInspection))
                            {
                                pList.Add(pInspection.AssetId);
                            }
                        }
                    }
                    else
                    {
                        // Connection queries test each ManholeConnection. Any other detail type
                        // falls back to the condition rows.
                        if (pQueryInfo.DetailTableType == DetailTableType.Connection)
                        {
                            if (pInspection.Connections == null || pInspection.Connections.Count < 1) continue;
                            foreach (ManholeConnection pCondition in pInspection.Connections)
                            {
                                if (pQueryInfo.QueryRecoard(pCondition))
                                {
                                    pList.Add(pInspection.AssetId);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            if (pInspection.Conditions == null || pInspection.Conditions.Count < 1) continue;
                            foreach (ManholeCondition pCondition in pInspection.Conditions)
                            {
                                if (pQueryInfo.QueryRecoard(pCondition))
                                {
                                    pList.Add(pInspection.AssetId);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return pList;
        }

        /// <summary>
        /// Adds each remaining-life result with a non-empty AssetId that satisfies the query. A
        /// null input gives an empty list.
        /// </summary>
        private static List<string> GetRULYesAssetList(List<RULResult>? pRULResults, QueryInfo pQueryInfo)
        {
            List<string> pList = new List<string>();
            if (pRULResults != null)
            {
                foreach (var pRULResult in pRULResults)
                {
                    if (!string.IsNullOrEmpty(pRULResult.AssetId))
                    {
                        if (pQueryInfo.QueryRecoard(pRULResult))
                        {
                            pList.Add(pRULResult.AssetId);
                        }
                    }
                }
            }
            return pList;
        }
        /// <summary>
        /// Queries the hydraulic model held by ModelService. Water networks test each pipe, and
        /// other networks test SWMM conduits. Each element is passed with its output and summary,
        /// plus a fixed integer that differs between the two branches. With no model loaded the
        /// list is empty. Elements without an AssetId are never matched.
        /// </summary>
        private static List<string> GetDigitalTwinYesAssetList(bool bIsWater, QueryInfo pQueryInfo)
        {

            List<string> pList = new List<string>();
            if (bIsWater)
            {
                WaterModelInfo? pModel = ModelService.GetInstance().ModelInfo;
                if (pModel != null)
                {
                    List<Pipe> lpipes = pModel.Pipes;
                    foreach (Pipe pipe in lpipes)
                    {
                        if (!string.IsNullOrEmpty(pipe.AssetId))
                        {
                            if (pQueryInfo.QueryRecoard(bIsWater, pipe, pipe.Output, 5, pipe.Summary))
                            {
                                pList.Add(pipe.AssetId);
                            }
                        }
                    }
                }
            }
            else
            {
                SWMMModelInfo? pModel = ModelService.GetInstance().SWMMModelInfo;
                if (pModel != null)
                {
                    var conduits = pModel.Conduits;
                    foreach (Conduit conduit in conduits)
                    {
                        if (!string.IsNullOrEmpty(conduit.AssetId))
                        {
                            if (pQueryInfo.QueryRecoard(bIsWater, conduit, conduit.Output, 8, conduit.Summary))
                            {
                                pList.Add(conduit.AssetId);
                            }
                        }
                    }
                }
            }
            return pList;
        }

        /// <summary>
        /// Totals Length_Surveyed per PipeID. For example, two inspections of pipe P1 surveying 100
        /// and 50 give P1 = 150. Keys use the default case-sensitive string comparison, so "P1" and
        /// "p1" are separate entries.
        /// </summary>
        private static Dictionary<string, double> GetSurveyLength(List<Inspection>? pInspections)
        {
            Dictionary<string, double> pLengthList = new Dictionary<string, double>();
            if (pInspections != null)
            {
                foreach (Inspection pInspection in pInspections)
                {
                    if (string.IsNullOrWhiteSpace(pInspection.PipeID)) continue;
                    if (pLengthList.ContainsKey(pInspection.PipeID))
                        pLengthList[pInspection.PipeID] += pInspection.Length_Surveyed;
                    else
                        pLengthList[pInspection.PipeID] = pInspection.Length_Surveyed;
                }
            }
            return pLengthList;
        }

        /// <summary>
        /// Manhole version: sums Rim_to_Invert per AssetId. Repeated inspections of one manhole add
        /// their depths together.
        /// </summary>
        private static Dictionary<string, double> GetSurveyLength(List<ManholeInspection>? pInspections)
        {
            Dictionary<string, double> pLengthList = new Dictionary<string, double>();
            if (pInspections != null)
            {
                foreach (ManholeInspection pInspection in pInspections)
                {
                    if (string.IsNullOrWhiteSpace(pInspection.AssetId)) continue;
                    if (pLengthList.ContainsKey(pInspection.AssetId))
                        pLengthList[pInspection.AssetId] += pInspection.Rim_to_Invert;
                    else
                        pLengthList[pInspection.AssetId] = pInspection.Rim_to_Invert;
                }
            }
            return pLengthList;
        }

        /// <summary>
        /// Sums each pipe inspection's count for the given defect code per PipeID. The first
        /// inspection of a pipe seeds the entry and later ones add to it.
        /// </summary>
        private static Dictionary<string, double> GetDefectCount(List<Inspection>? pInspections, string sDefectCode)
        {
            Dictionary<string, double> pCountList = new Dictionary<string, double>();
            if (pInspections != null)
            {
                foreach (Inspection pInspection in pInspections)
                {
                    if (string.IsNullOrWhiteSpace(pInspection.PipeID)) continue;
                    if (pCountList.ContainsKey(pInspection.PipeID))
                        pCountList[pInspection.PipeID] += pInspection.GetDefectCount(sDefectCode);
                    else
                        pCountList[pInspection.PipeID] = pInspection.GetDefectCount(sDefectCode);
                }
            }
            return pCountList;
        }

        /// <summary>
        /// Manhole counterpart: per-AssetId total of GetDefectCount for the given code across all
        /// inspections.
        /// </summary>
        private static Dictionary<string, double> GetDefectCount(List<ManholeInspection>? pInspections, string sDefectCode)
        {
            Dictionary<string, double> pCountList = new Dictionary<string, double>();
            if (pInspections != null)
            {
                foreach (ManholeInspection pInspection in pInspections)
                {
                    if (string.IsNullOrWhiteSpace(pInspection.AssetId)) continue;
                    if (pCountList.ContainsKey(pInspection.AssetId))
                        pCountList[pInspection.AssetId] += pInspection.GetDefectCount(sDefectCode);
                    else
                        pCountList[pInspection.AssetId] = pInspection.GetDefectCount(sDefectCode);
                }
            }
            return pCountList;
        }

        /// <summary>
        /// Per manhole, adds up the defect counts that each inspection reports for the given
        /// component code.
        /// </summary>
        private static Dictionary<string, double> GetComponentDefectCount(List<ManholeInspection>? pInspections, string sComponentCode)
        {
            Dictionary<string, double> pCountList = new Dictionary<string, double>();
            if (pInspections != null)
            {
                foreach (ManholeInspection pInspection in pInspections)
                {
                    if (string.IsNullOrWhiteSpace(pInspection.AssetId)) continue;
                    if (pCountList.ContainsKey(pInspection.AssetId))
                        pCountList[pInspection.AssetId] += pInspection.GetComponentDefectCount(sComponentCode);
                    else
                        pCountList[pInspection.AssetId] = pInspection.GetComponentDefectCount(sComponentCode);
                }
            }
            return pCountList;
        }
        /// <summary>
        /// Per manhole, adds up the rehab counts that each inspection reports for the given
        /// component code.
        /// </summary>
        private static Dictionary<string, double> GetComponentRehabCount(List<ManholeInspection>? pInspections, string sComponentCode)
        {
            Dictionary<string, double> pCountList = new Dictionary<string, double>();
            if (pInspections != null)
            {
                foreach (ManholeInspection pInspection in pInspections)
                {
                    if (string.IsNullOrWhiteSpace(pInspection.AssetId)) continue;
                    if (pCountList.ContainsKey(pInspection.AssetId))
                        pCountList[pInspection.AssetId] += pInspection.GetComponentRehabCount(sComponentCode);
                    else
                        pCountList[pInspection.AssetId] = pInspection.GetComponentRehabCount(sComponentCode);
                }
            }
            return pCountList;
        }

        /// <summary>
        /// A blank sRehab totals each inspection's overall RehabCount. Otherwise only the count for
        /// that rehab type is summed. Both paths key by PipeID and add across repeat inspections.
        /// </summary>
        private static Dictionary<string, double> GetRehabCount(List<Inspection>? pInspections, string sRehab)
        {
            Dictionary<string, double> pCountList = new Dictionary<string, double>();
            if (pInspections != null)
            {
                foreach (Inspection pInspection in pInspections)
                {
                    if (string.IsNullOrWhiteSpace(pInspection.PipeID)) continue;
                    if (string.IsNullOrWhiteSpace(sRehab))
                    {
                        if (pCountList.ContainsKey(pInspection.PipeID))
                            pCountList[pInspection.PipeID] += pInspection.RehabCount;
                        else
                            pCountList[pInspection.PipeID] = pInspection.RehabCount;
                    }
                    else
                    {
                        if (pCountList.ContainsKey(pInspection.PipeID))
                            pCountList[pInspection.PipeID] += pInspection.GetRehabCount(sRehab);
                        else
                            pCountList[pInspection.PipeID] = pInspection.GetRehabCount(sRehab);
                    }
                }
            }
            return pCountList;
        }
        /// <summary>
        /// Sums each inspection's cost for the named rehab type per PipeID. The cost comes from the
        /// inspection's own GetRehabCost, not from a cost table here.
        /// </summary>
        private static Dictionary<string, double> GetRehabCost(List<Inspection>? pInspections, string sRehab)
        {
            Dictionary<string, double> pCostList = new Dictionary<string, double>();
            if (pInspections != null)
            {
                foreach (Inspection pInspection in pInspections)
                {
                    if (string.IsNullOrWhiteSpace(pInspection.PipeID)) continue;
                    if (pCostList.ContainsKey(pInspection.PipeID))
                        pCostList[pInspection.PipeID] += pInspection.GetRehabCost(sRehab);
                    else
                        pCostList[pInspection.PipeID] = pInspection.GetRehabCost(sRehab);
                }
            }
            return pCostList;
        }
        /// <summary>
        /// Manhole counterpart: the rehab cost for the given type, summed per AssetId across all
        /// inspections.
        /// </summary>
        private static Dictionary<string, double> GetRehabCost(List<ManholeInspection>? pInspections, string sRehab)
        {
            Dictionary<string, double> pCostList = new Dictionary<string, double>();
            if (pInspections != null)
            {
                foreach (ManholeInspection pInspection in pInspections)
                {
                    if (string.IsNullOrWhiteSpace(pInspection.AssetId)) continue;
                    if (pCostList.ContainsKey(pInspection.AssetId))
                        pCostList[pInspection.AssetId] += pInspection.GetRehabCost(sRehab);
                    else
                        pCostList[pInspection.AssetId] = pInspection.GetRehabCost(sRehab);
                }
            }
            return pCostList;
        }
        /// <summary>
        /// Unlike the pipe version, a blank sRehab is not treated specially. The rehab type is
        /// always passed through to each inspection's GetRehabCount.
        /// </summary>
        private static Dictionary<string, double> GetRehabCount(List<ManholeInspection>? pInspections, string sRehab)
        {
            Dictionary<string, double> pCountList = new Dictionary<string, double>();
            if (pInspections != null)
            {
                foreach (ManholeInspection pInspection in pInspections)
                {
                    if (string.IsNullOrWhiteSpace(pInspection.AssetId)) continue;
                    if (pCountList.ContainsKey(pInspection.AssetId))
                        pCountList[pInspection.AssetId] += pInspection.GetRehabCount(sRehab);
                    else
                        pCountList[pInspection.AssetId] = pInspection.GetRehabCount(sRehab);
                }
            }
            return pCountList;
        }
        /// <summary>
        /// Totals PointRepairCost per PipeID. Inspections without a pipe ID are ignored, and a null
        /// list gives an empty dictionary.
        /// </summary>
        private static Dictionary<string, double> GetPointRepairCost(List<Inspection>? pInspections)
        {
            Dictionary<string, double> pCostList = new Dictionary<string, double>();
            if (pInspections != null)
            {
                foreach (Inspection pInspection in pInspections)
                {
                    if (string.IsNullOrWhiteSpace(pInspection.PipeID)) continue;
                    if (pCostList.ContainsKey(pInspection.PipeID))
                        pCostList[pInspection.PipeID] += pInspection.PointRepairCost;
                    else
                        pCostList[pInspection.PipeID] = pInspection.PointRepairCost;
                }
            }
            return pCostList;
        }
    }
}
