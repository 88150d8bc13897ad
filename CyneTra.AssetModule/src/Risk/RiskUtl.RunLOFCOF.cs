/*
 * Scores the assets in a scoped set of one asset layer for a single likelihood or consequence
 * category, and builds one result per scored asset. It first resolves the registry, asset type and
 * layer, and snapshots the scoped object IDs. It then prepares lookup data for the category: model
 * values, saved selections or queries, crossing or proximity results, external layers or tables,
 * inspection or DCI lists, or a field index on the asset table. This data is written onto the
 * passed category item (SpatialFeatures, ExternalData, FieldIndex, sorted Classes), so the item is
 * both input and shared state for scoring. One cursor pass on ArcGIS Pro's queued worker thread
 * then scores each in-scope asset ID, and the list goes through CollapseLOFCOFResults before it is
 * returned.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.AssetModule.Utl;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.Utl;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using CyneTra.Core.Survey;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace CyneTra.AssetModule.Risk
{
    public partial class RiskUtl
    {
        // build the LOF/COF result list for one category
        public static async Task<List<COFResult>> RunLOFCOFAsync(BackgroundWorker worker, DoWorkEventArgs e, COFItemInfo pLOFCOFItem, bool bIsLOF = false, int nAssetType = -1)
        {
            // Without the asset registry nothing can be mapped, so the method returns null rather
            // than an empty list, and callers must handle both outcomes.
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo is null) return null;
            // A negative asset type, including the default -1, means the registry's active asset
            // type drives every layer, field mapping and query lookup below.
            if (nAssetType < 0) nAssetType = pAssetReginfo.GetActiveAssetType();
            // Peaks categories return whatever RunPeakLOFCOFAsync produces, before any
            // classification, scope snapshot or item state below is touched.
            if (pLOFCOFItem.COFType == COFType.Peaks) { return await RunPeakLOFCOFAsync(worker, e, pLOFCOFItem, bIsLOF, nAssetType); } // Peaks scoring has its own runner
            // Null or empty classes get five classes from this awaited overload; the ModelValue
            // branch further down has its own min/max fallback, which only runs if classes are
            // still empty after this call.
            if (pLOFCOFItem.Classes == null || pLOFCOFItem.Classes.Count == 0) { await CreateClassification(pAssetReginfo.IsWater(), pLOFCOFItem, 5, nAssetType); } // no classes yet, so derive 5 classes
            FeatureLayer pAssetLayer = AssetModule.GetAssetLayer(nAssetType);
            // A layer that cannot be opened shows a message box and returns null, the same outcome
            // as an absent registry.
            if (pAssetLayer is null) { System.Windows.Forms.MessageBox.Show("Could not open asset data."); return null; }
            // The snapshot is taken once, before any lookup data is built; the spatial helpers
            // receive it, and the cursor loop filters rows by its ObjectIds and uses its Count as
            // the progress denominator.
            AssetScopeSnapshot assetScope = await ResolveAssetScopeAsync(pAssetLayer, pAssetReginfo.LayerMappingInfo(nAssetType).IDField, nAssetType, pLOFCOFItem); // snapshot the scoped asset IDs once; every row below is checked against this set
            bool bHasModelData = false;
            WaterModelInfo pModelInfo = null;
            SWMMModelInfo pSWMMModelInfo = null;
            bool bHasSavedSelections = false;
            List<SelectionInfo> pSelectionInfos = new List<SelectionInfo>();
            bool bHasSavedQuery = false;
            List<QueryInfo> pQueryInfos = null;
            if (pLOFCOFItem.COFType == COFType.ModelValue) // see if we have loaded model data...
            {
                if (pAssetReginfo.IsWater())
                {
                    // The model object is kept in a local so the preparation step inside the
                    // worker lambda can read it later; the flag becomes true only when the model
                    // holds at least one pipe, or for sewers at least one conduit.
                    pModelInfo = ModelService.GetInstance().ModelInfo;
                    if (pModelInfo != null) if (pModelInfo.Pipes != null) { bHasModelData = pModelInfo.Pipes.Count > 0; }

                }
                else
                {
                    pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (pSWMMModelInfo != null) if (pSWMMModelInfo.Conduits != null) { bHasModelData = pSWMMModelInfo.Conduits.Count > 0; }
                }
            }
            else if (pLOFCOFItem.COFType == COFType.Selection) // see if we have saved selections
            {
                // Each file name without extension is used as a selection name; empty names and
                // names for which no SelectionInfo comes back are skipped, so pSelectionInfos can
                // be shorter than pFiles.
                string[] pFiles = AssetService.GetInstance().GetSelectionFiles();
                if (pFiles != null && pFiles.Length > 0)
                {
                    // load every stored selection once
                    foreach (string sFile in pFiles)
                    {
                        string sName = System.IO.Path.GetFileNameWithoutExtension(sFile);
                        if (string.IsNullOrEmpty(sName)) continue;
                        SelectionInfo pSelInfo = AssetService.GetInstance().GetSelectionInfo(sName); if (pSelInfo != null) { pSelectionInfos.Add(pSelInfo); }
                    }
                    bHasSavedSelections = pSelectionInfos.Count > 0;
                    // Once at least one selection is loaded, the classes are replaced by a copy
                    // ordered by score, highest first, so scores 1, 5, 3 become 5, 3, 1 before any
                    // per-asset selection lookup runs.
                    if (bHasSavedSelections) { if (pLOFCOFItem.Classes != null && pLOFCOFItem.Classes.Count > 0) { pLOFCOFItem.Classes = pLOFCOFItem.Classes.OrderByDescending(p => p.Score).ToList(); } }
                }
            }
            else if (pLOFCOFItem.COFType == COFType.Query) // see if we have saved queries
            {
                pQueryInfos = AssetService.GetInstance().GetQueryInfos(nAssetType);
                bHasSavedQuery = pQueryInfos != null && pQueryInfos.Count > 0;
                if (bHasSavedQuery)
                {
                    // Only queries whose names appear in this category's query list get a freshly
                    // resolved AssetIDSet; when the list is null, no set is resolved here and each
                    // query keeps the AssetIDSet it already had.
                    HashSet<string> pQueryIDList = GetLOFCOFQueryList(pLOFCOFItem);
                    if (pQueryIDList != null)
                    {
                        foreach (QueryInfo pQueryInfo in pQueryInfos)
                        {
                            if (pQueryIDList != null) { if (!pQueryIDList.Contains(pQueryInfo.Name)) continue; }
                            // resolve each used query's (possibly nested) ID set once and store it on the query
                            pQueryInfo.AssetIDSet = await AssetModule.GetNestedQueryIDSet(pQueryInfo, "");
                        }
                    }
                    // Classes are sorted highest score first whenever saved queries exist, whether
                    // or not any ID set was resolved above.
                    if (pLOFCOFItem.Classes != null && pLOFCOFItem.Classes.Count > 0) { pLOFCOFItem.Classes = pLOFCOFItem.Classes.OrderByDescending(p => p.Score).ToList(); }
                }
            }
            // The definition is read once, before the worker lambda, and supplies every field
            // index used in the cursor pass.
            FeatureClassDefinition pAssetDefinition = await LayerWrapper.GetFeatureClassDefinition(pAssetLayer); // get the attribute fields of the asset
            List<COFResult> pRiskList = new List<COFResult>();
            // First, load the supporting data for each category (eg calculate the asset proximity and read the corresponding fields)
            if (pLOFCOFItem.COFType == COFType.Crossing) // crossing: collect the IDs of assets that cross each candidate feature
            {
                try
                {
                    // The crossing helper gets the worker and event args for progress and
                    // cancellation, and its result replaces SpatialFeatures on the item; the
                    // Crossing case in the loop looks it up by asset ID.
                    pLOFCOFItem.SpatialFeatures = await GetCrossingAssetsBatchedAsync(worker, e, assetScope, pAssetReginfo.LayerMappingInfo(nAssetType).IDField, pLOFCOFItem);
                }
                catch (System.OperationCanceledException)
                {
                    // Cancellation marks the DoWork args as cancelled when they exist and returns
                    // null, so spatial categories yield no partial result list.
                    if (e != null) e.Cancel = true;
                    return null; // cancelled
                }
                catch (Exception ex)
                {
                    // wrap with context
                    throw new InvalidOperationException($"Crossing calculation for '{pLOFCOFItem.Name}' failed. {ex.Message}", ex);
                }
            }
            else if (pLOFCOFItem.COFType == COFType.Proximity) // proximity: compute asset distance to each candidate feature
            {
                try
                {
                    // The proximity result replaces SpatialFeatures; per asset ID it carries the
                    // Distance and, optionally, a FeatureValue list that the Proximity case reads.
                    pLOFCOFItem.SpatialFeatures = await GetProximityAssetsBatchedAsync(worker, e, assetScope, pAssetReginfo.LayerMappingInfo(nAssetType).IDField, pLOFCOFItem);
                }
                catch (System.OperationCanceledException)
                {
                    if (e != null) e.Cancel = true;
                    return null; // cancelled
                }
                catch (Exception ex)
                {
                    // Other failures are rethrown with the category name in the message, and the
                    // original exception is kept as InnerException.
                    throw new InvalidOperationException($"Proximity calculation for '{pLOFCOFItem.Name}' failed. {ex.Message}", ex);
                }
            }
            // This flag is set only inside the worker lambda, when the Age fallback to the
            // install-year field succeeds; it then makes the Attribute case turn install years
            // into ages.
            bool bCalculateAgeValue = false;
            // Ages are measured against the registry's reference year, not the system clock.
            int nCurrentYear = pAssetReginfo.ReferenceYear;
            string sInstallYrFld = pAssetReginfo.LayerMappingInfo(nAssetType).InstallYearField;
            // Then walk the asset layer and look each feature up in the prepared data
            try
            {
                // Cursor and geodatabase work runs on ArcGIS Pro's queued worker thread. A return
                // inside this lambda only leaves the lambda, so when a layer, table or list cannot
                // be found, the method still reaches the final collapse with the results gathered
                // so far, usually an empty list, instead of null.
                await QueuedTask.Run(async () => // Now read the asset table
                {
                    int nAssetIDField = pAssetDefinition.FindField(pAssetReginfo.LayerMappingInfo(nAssetType).IDField);
                    int nLengthField = -1;
                    // Length is looked up only for COF scoring. The mapped field wins, then
                    // "Length", then "SHAPE_Length", then the definition's own length field. If
                    // that last lookup throws, the index stays -1 and rows read a length of 0.
                    if (!bIsLOF)
                    {
                        if (!string.IsNullOrEmpty(pAssetReginfo.LayerMappingInfo(nAssetType).LengthField)) // use the mapped length field if set
                        {
                            nLengthField = pAssetDefinition.FindField(pAssetReginfo.LayerMappingInfo(nAssetType).LengthField);
                        }
                        if (nLengthField < 0) nLengthField = pAssetDefinition.FindField("Length"); // fallbacks when no mapped length field is found
                        if (nLengthField < 0) nLengthField = pAssetDefinition.FindField("SHAPE_Length");
                        try
                        {
                            if (nLengthField < 0) nLengthField = pAssetDefinition.FindField(pAssetDefinition.GetLengthField());
                        }
                        catch
                        {
                            // keep scoring without an asset length when no length field is available
                        }
                    }
                    // read external data
                    pLOFCOFItem.FieldIndex = -1;
                    // FieldIndex is reset to -1 and the amounts are reset so a rerun of the same
                    // item does not reuse the previous run's field or totals; only the final
                    // fallback branch of this chain sets FieldIndex again.
                    pLOFCOFItem.ResetAmountInfo(); // reset amount in case of recalculation
                    if (pLOFCOFItem.COFType == COFType.ModelValue) // model values
                    {
                        if (pAssetReginfo.IsWater())
                        {
                            // The integer asset type is cast to the water or sewer asset enum,
                            // matching the model picked earlier, and the field/value pairs become
                            // ExternalData, looked up later by asset ID.
                            pLOFCOFItem.ExternalData = ModelWrapper.GetModelFieldValuePairs(pModelInfo, (WaterAssetType)nAssetType, pLOFCOFItem.FieldName);
                        }
                        else
                        {
                            pLOFCOFItem.ExternalData = ModelWrapper.GetModelFieldValuePairs(pSWMMModelInfo, (SewerAssetType)nAssetType, pLOFCOFItem.FieldName);
                        }
                        // no classes yet, so derive them from the value range
                        if (pLOFCOFItem.Classes == null || pLOFCOFItem.Classes.Count < 1)
                        {
                            if (pLOFCOFItem.ExternalData != null)
                            {
                                if (pLOFCOFItem.ExternalData.Count > 0)
                                {
                                    // The values are unboxed as double, so a non-double value
                                    // throws and surfaces through the outer wrapper. For values
                                    // 2.5, 8 and 4 the range 2.5 to 8 is passed with 5 as the
                                    // class count; a null or empty ExternalData leaves the classes
                                    // empty.
                                    double rMin = pLOFCOFItem.ExternalData.Values.Cast<double>().Min();
                                    double rMax = pLOFCOFItem.ExternalData.Values.Cast<double>().Max();
                                    CreateClassification(pLOFCOFItem, rMin, rMax, 5);
                                }
                            }
                        }
                    }
                    else if (pLOFCOFItem.COFType == COFType.Selection) // selections
                    {
                        // will process directly from the Asset computation
                    }
                    else if (pLOFCOFItem.COFType == COFType.External) // external data - importable
                    {
                        if (!string.IsNullOrEmpty(pLOFCOFItem.LayerName))
                        {
                            // Searches the active map, including nested layers, for the first
                            // feature layer with the item's layer name; if none is found, a
                            // warning is shown and the lambda ends before any asset is scored.
                            FeatureLayer pExternalLayer = MapView.Active.Map.FindLayers(pLOFCOFItem.LayerName, true).OfType<FeatureLayer>().FirstOrDefault();
                            if (pExternalLayer == null)
                            {
                                ServiceModule.ShowMsg($"Could not find layer '{pLOFCOFItem.LayerName}'.", MessageCategory.Warning);
                                return;
                            }
                            // The pairs map the external layer's IDField values to its FieldName
                            // values; an asset is only matched when one of these keys equals its
                            // trimmed ID.
                            pLOFCOFItem.ExternalData = await LayerWrapper.GetFieldValuePairs(pExternalLayer, pLOFCOFItem.IDField, pLOFCOFItem.FieldName); // get the field value pair
                        }
                    }
                    else if (pLOFCOFItem.COFType == COFType.Extra) // Extra input field
                    {
                        if (!string.IsNullOrEmpty(pLOFCOFItem.LayerName))
                        {
                            // Same as the external layer case, but the name is looked up among the
                            // map's standalone tables.
                            StandaloneTable pExternalTable = MapView.Active.Map.FindStandaloneTables(pLOFCOFItem.LayerName).FirstOrDefault();
                            if (pExternalTable == null)
                            {
                                ServiceModule.ShowMsg($"Could not find table '{pLOFCOFItem.LayerName}'.", MessageCategory.Warning);
                                return;
                            }
                            pLOFCOFItem.ExternalData = await LayerWrapper.GetFieldValuePairs(pExternalTable, pLOFCOFItem.IDField, pLOFCOFItem.FieldName); // get the field value pair
                        }
                    }
                    else if (pLOFCOFItem.COFType == COFType.Inspection) // inspection data
                    {
                        if (!string.IsNullOrEmpty(pLOFCOFItem.FieldName))
                        {
                            // Asset type 8 reads pipe inspection records keyed by PipeID, and type
                            // 0 reads manhole inspection records keyed by AssetId; this branch
                            // loads nothing for any other asset type.
                            if (nAssetType == 8) // pipe inspection data
                            {
                                List<Inspection> pIspList = AssetService.GetInstance().GetPipeInspectionData(true);
                                if (pIspList == null) { ServiceModule.ShowMsg("Inspection data is empty.", MessageCategory.Warning); return; }
                                pLOFCOFItem.ExternalData = ExtensionMethod.GetListFieldValuePairs(pIspList, "PipeID", pLOFCOFItem.FieldName, true);
                            }
                            else if (nAssetType == 0) // manhole inspection data
                            {
                                List<ManholeInspection> pIspList = AssetService.GetInstance().GetManholeInspectionData(true);
                                if (pIspList == null) { ServiceModule.ShowMsg("Inspection data is empty.", MessageCategory.Warning); return; }
                                pLOFCOFItem.ExternalData = ExtensionMethod.GetListFieldValuePairs(pIspList, "AssetId", pLOFCOFItem.FieldName, true);
                            }
                        }
                    }
                    else if (pLOFCOFItem.COFType == COFType.Dci) // DCI data from the fault view pipes
                    {
                        if (!string.IsNullOrEmpty(pLOFCOFItem.FieldName))
                        {
                            // The DCI field comes from the fault view pipe list keyed by PipeID; a
                            // null list shows a warning and ends preparation with no results.
                            List<FaultViewPipe> pFVPipeList = AssetService.GetInstance().GetFaultViewPipes();
                            if (pFVPipeList == null) { ServiceModule.ShowMsg("DCI data is empty.", MessageCategory.Warning); return; }
                            pLOFCOFItem.ExternalData = ExtensionMethod.GetListFieldValuePairs(pFVPipeList, "PipeID", pLOFCOFItem.FieldName, true);
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(pLOFCOFItem.FieldName))
                        {
                            // Attribute and any remaining category types read straight from the
                            // asset table; an empty FieldName leaves FieldIndex at -1.
                            pLOFCOFItem.FieldIndex = pAssetDefinition.FindField(pLOFCOFItem.FieldName);
                            // When the table has no "Age" column but an install-year field is
                            // mapped, that field is read instead, and age conversion is switched
                            // on only if the field exists.
                            if (pLOFCOFItem.FieldIndex < 0 && pLOFCOFItem.FieldName == "Age" && !String.IsNullOrEmpty(sInstallYrFld)) { pLOFCOFItem.FieldIndex = pAssetDefinition.FindField(sInstallYrFld); bCalculateAgeValue = pLOFCOFItem.FieldIndex >= 0; }
                        }
                    }
                    // now loop thought the asset data and get prepared for the selected data
                    int nCount = (int)assetScope.Count;
                    // An empty scope leaves the lambda before a cursor opens, so an empty list is
                    // collapsed and returned.
                    if (nCount < 1) return;
                    // The whole feature class is searched with no filter and a non-recycling
                    // cursor; scope filtering happens per row below.
                    using (FeatureClass pAssetFeatureClass = pAssetLayer.GetFeatureClass())
                    using (RowCursor pAssetCursor = pAssetFeatureClass.Search(null, false))
                    {
                        int nCounter = 0;
                        while (pAssetCursor.MoveNext())
                        {
                            // Cancellation stops the pass but keeps the rows already scored, and
                            // those are still collapsed and returned.
                            if (IsCancellationPending(worker, e)) break;
                            Row pRow = pAssetCursor.Current;
                            // nCounter counts only in-scope rows, so progress is relative to the
                            // scope: with 400 scoped assets, the 100th reports 25.
                            if (!assetScope.ObjectIds.Contains(pRow.GetObjectID())) continue; // outside the scoped asset set
                            nCounter++;
                            ReportProgress(worker, "Calculating " + pLOFCOFItem.Name + "...", 100 * nCounter / nCount);
                            // field ID
                            string sID = ""; if (nAssetIDField > -1) sID = Convert.ToString(pRow[nAssetIDField]);
                            // Rows with no ID field or a blank ID are skipped after being counted
                            // for progress, so no result is made for them.
                            if (string.IsNullOrWhiteSpace(sID)) { continue; }
                            // The trimmed ID is the key for every SpatialFeatures, ExternalData,
                            // selection and query lookup below.
                            sID = sID.Trim(); // remove surrounding spaces

                            // get the length
                            double rLength = 0;
                            if (nLengthField > -1) { rLength = pRow[nLengthField].DBObj2Dbl(); }

                            // now add the risk result - start with the ID, age will be calculated too!
                            COFResult pRiskResult = new COFResult();
                            pRiskResult.AssetId = sID;

                            // now calculate the COF
                            float rCOF = 0;
                            switch (pLOFCOFItem.COFType) // score by category type
                            {
                                // Get COF value
                                case COFType.Attribute: // attribute values
                                    if (pLOFCOFItem.FieldIndex > -1)
                                    {
                                        // With ApplyNullValue set, a null cell keeps a null Value
                                        // that GetCOFValue receives; without it, the cell goes
                                        // through DBObj2Dbl like any other value.
                                        if (pLOFCOFItem.ApplyNullValue && pRow[pLOFCOFItem.FieldIndex] == null) { pRiskResult.Value = null; }
                                        else
                                        {
                                            // Unique-value categories score the cell as text
                                            // instead of as a number.
                                            if (pLOFCOFItem.UniqueValue) { pRiskResult.Value = Convert.ToString(pRow[pLOFCOFItem.FieldIndex]); }
                                            else
                                            {
                                                double rValue = pRow[pLOFCOFItem.FieldIndex].DBObj2Dbl();
                                                pRiskResult.Value = rValue;
                                                // Age is the reference year minus the install year,
                                                // so an install year 35 below the reference gives
                                                // 35; an install year after the reference would give
                                                // a negative age and is clamped to 0.
                                                if (bCalculateAgeValue) { pRiskResult.Value = nCurrentYear - rValue; if ((double)pRiskResult.Value < 0) pRiskResult.Value = 0; } // check for data errors...
                                            }
                                        }
                                    }
                                    rCOF = GetCOFValue(pLOFCOFItem, pRiskResult.Value); // default method - do for each class
                                    break;
                                // Assets absent from SpatialFeatures are still added, with a null
                                // Value and NullValueScore times Weight when ApplyNullValue is set
                                // (score 3, weight 0.5 gives 1.5), otherwise with 0.
                                case COFType.Proximity: // asset proximity
                                    // When FieldName is set, the asset is scored from the list of
                                    // nearby feature values, and the ref overload also hands back
                                    // the value to store; otherwise the distance itself is the
                                    // scored value.
                                    if (pLOFCOFItem.SpatialFeatures.ContainsKey(sID)) // feature is there
                                    {
                                        if (!String.IsNullOrEmpty(pLOFCOFItem.FieldName))
                                        {
                                            List<object> pValueList = null; object pValue = null;
                                            if (pLOFCOFItem.SpatialFeatures[sID].FeatureValue != null) if (pLOFCOFItem.SpatialFeatures[sID].FeatureValue is List<object>) pValueList = (List<object>)pLOFCOFItem.SpatialFeatures[sID].FeatureValue;
                                            rCOF = GetCOFValue(pLOFCOFItem, pValueList, ref pValue); // score from the field values of the nearby features
                                            pRiskResult.Value = pValue; pValueList = null; pValue = null;
                                        }
                                        else { pRiskResult.Value = pLOFCOFItem.SpatialFeatures[sID].Distance; rCOF = GetCOFValue(pLOFCOFItem, pRiskResult.Value); }
                                    }
                                    else { pRiskResult.Value = null; if (pLOFCOFItem.ApplyNullValue) rCOF = pLOFCOFItem.NullValueScore * pLOFCOFItem.Weight; else rCOF = 0; }
                                    break;
                                case COFType.Crossing: // crossing assets
                                    // Without a FieldName, a crossing asset gets Value 1 as a
                                    // plain presence flag before scoring; absent assets get the
                                    // same null handling as in the proximity case.
                                    if (pLOFCOFItem.SpatialFeatures.ContainsKey(sID)) // value is there
                                    {
                                        if (!String.IsNullOrEmpty(pLOFCOFItem.FieldName))
                                        {
                                            List<object> pValueList = null; object pValue = null;
                                            if (pLOFCOFItem.SpatialFeatures[sID].FeatureValue != null) if (pLOFCOFItem.SpatialFeatures[sID].FeatureValue is List<object>) pValueList = (List<object>)pLOFCOFItem.SpatialFeatures[sID].FeatureValue;
                                            rCOF = GetCOFValue(pLOFCOFItem, pValueList, ref pValue); // score from the field values of the crossing features
                                            pRiskResult.Value = pValue; pValueList = null; pValue = null;
                                        }
                                        else { pRiskResult.Value = 1; rCOF = GetCOFValue(pLOFCOFItem, pRiskResult.Value); } // just crossing
                                    }
                                    else { pRiskResult.Value = null; if (pLOFCOFItem.ApplyNullValue) rCOF = pLOFCOFItem.NullValueScore * pLOFCOFItem.Weight; else rCOF = 0; }
                                    break;
                                case COFType.Selection: // selection data  
                                    // This continue moves to the next cursor row, not just out of
                                    // the switch, so no result is added for any asset when no
                                    // selections were loaded.
                                    if (!bHasSavedSelections) { continue; } // jump over this - just skip
                                    // The lookup works against the selections loaded before the
                                    // pass and the item's classes, which were reordered by score
                                    // at that point.
                                    pRiskResult.Value = GetSelectionNameByAssetID(nAssetType, sID, pSelectionInfos, pLOFCOFItem); // see if the asset is there!
                                    rCOF = GetCOFValue(pLOFCOFItem, pRiskResult.Value);
                                    break;
                                case COFType.Query: // query data 
                                    // Same skip rule as selections; the lookup relies on the
                                    // AssetIDSet values resolved for the listed queries before the
                                    // pass.
                                    if (!bHasSavedQuery) { continue; } // jump over this - just skip
                                    pRiskResult.Value = GetQueryNameByAssetID(sID, pQueryInfos, pLOFCOFItem); // see if the asset is there!
                                    rCOF = GetCOFValue(pLOFCOFItem, pRiskResult.Value);
                                    break;
                                case COFType.ModelValue: // from model values
                                case COFType.External: // from external data
                                case COFType.Extra: // extra input fields
                                case COFType.Inspection: // from inspection
                                case COFType.Dci: // from fault view inspection
                                    // With no ExternalData, these five types add no results at
                                    // all. An asset absent from the data is dropped unless
                                    // ApplyNullValue is set; then it gets a null Value and
                                    // NullValueScore times Weight, bypassing GetCOFValue.
                                    if (pLOFCOFItem.ExternalData == null) { continue; } // just skip
                                    if (!pLOFCOFItem.ExternalData.ContainsKey(sID))
                                    {
                                        if (!pLOFCOFItem.ApplyNullValue) continue; // skip
                                        pRiskResult.Value = null; // make it null - processed separately
                                        rCOF = pLOFCOFItem.NullValueScore * pLOFCOFItem.Weight;
                                    }
                                    else
                                    {
                                        // A found asset ID stores the prepared value itself and
                                        // scores it through GetCOFValue.
                                        pRiskResult.Value = pLOFCOFItem.ExternalData[sID]; // get the value
                                        rCOF = GetCOFValue(pLOFCOFItem, pRiskResult.Value);

                                    }
                                    break;
                            }
                            // Every row that gets here is added; only the Selection, Query and
                            // external-data cases can drop a row with continue.
                            pRiskResult.Score = rCOF;
                            pRiskList.Add(pRiskResult);
                        }
                    }
                }); // end of QueuedTask.Run
            }
            catch (Exception ex)
            {
                // Errors from the worker pass, including unboxing failures during classification,
                // are rethrown labelled LOF or COF with the category name.
                throw new InvalidOperationException($"{(bIsLOF ? "LOF" : "COF")} scoring for '{pLOFCOFItem.Name}' failed. {ex.Message}", ex); // preserve the original exception as InnerException
            }
            // The list passed here holds one entry per scored row in cursor order, and the
            // collapsed list, not pRiskList itself, is what the caller receives.
            return CollapseLOFCOFResults(pRiskList);

        }
    }
}
