/*
 * Reads rows from a feature layer or standalone table in the active ArcGIS map and turns them into
 * patterns, curves, time series or unit hydrograph groups of the loaded water or stormwater model,
 * either adding new records or updating ones already there. ImportAdditionalGISDataAsync checks
 * the settings, opens a cursor over the source, resolves the ID field and picks a working
 * dictionary. It then walks the cursor on the QueuedTask thread, building or amending one object
 * per ID in that dictionary. A second pass on the same thread merges the dictionary into the
 * model's lists, adding missing header records or replacing the point lists of existing ones.
 * Source columns are reached through TwinMappings, which pairs each model attribute name with a
 * source field name, and GeoBreakHistoryData opens a separate break-history dialog.
 */
using ArcGIS.Core.Data;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using TelraTec.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// Returns false with a message when a setting or lookup fails before the read loop. Once
        /// the loop has run it returns true, even after a cancellation, and shows how many rows
        /// were applied. pStatusInfo is optional: without it there is no progress reporting and no
        /// way to cancel.
        /// </summary>
        public static async Task<bool> ImportAdditionalGISDataAsync(ImportSettings pImportSettings, ProgressStatusInfo pStatusInfo = null)
        {
            // IsWater() on this object chooses between the water and the stormwater branches at
            // every stage below.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            // Table is the name looked up in the map, and IDField is the source column whose value
            // keys every record. Both are only checked for null or empty here; whether the field
            // exists is checked after the cursor is opened.
            if (string.IsNullOrEmpty(pImportSettings.Table))
            {
                ServiceModule.ShowMsg("Datasource is empty.", MessageCategory.Information);
                return false;
            }
            if (string.IsNullOrEmpty(pImportSettings.IDField))
            {
                ServiceModule.ShowMsg("ID field is empty.", MessageCategory.Information);
                return false;
            }
            Dictionary<string, string> pTwinMapping = pImportSettings.TwinMappings;
            // bHasTwinMapping is read from the caller's dictionary before the null replacement
            // below, so a null mapping counts as no mapping.
            bool bHasTwinMapping = pTwinMapping != null && pTwinMapping.Count > 0;
            // Replacing a null mapping with an empty one lets every later ContainsKey call on
            // TwinMappings run without a null check; with an empty mapping each row creates
            // records with default values only. The replacement is written back into
            // pImportSettings.
            if (pImportSettings.TwinMappings == null)
                pImportSettings.TwinMappings = new Dictionary<string, string>();
            // An update can only change mapped attributes, so with no mapping there is nothing it
            // could write, and the import stops before touching the map.
            if (pImportSettings.UpdateExisting)
            {
                if (!bHasTwinMapping)
                {
                    ServiceModule.ShowMsg("Nothing to update since there is no data mapping defined.", MessageCategory.Information);
                    return false;
                }
            }

            //locate the layer
            int nTotal = 0;
            // The cursor is assigned inside the QueuedTask lambda and read after it. Awaiting
            // QueuedTask.Run makes sure that assignment has happened before the null check below.
            ArcGIS.Core.Data.RowCursor pGISCursor = null;
            // DatasourceType 0 means a feature layer found by name, and the true argument makes
            // FindLayers also search inside group layers; any other value means a standalone
            // table.
            if (pImportSettings.DatasourceType == 0)
            {
                // Only the first FeatureLayer with that name is used, and a name that matches
                // nothing leaves the cursor null.
                ArcGIS.Desktop.Mapping.FeatureLayer pLayer = ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(pImportSettings.Table, true).OfType<ArcGIS.Desktop.Mapping.FeatureLayer>().FirstOrDefault();
                if (pLayer != null)
                {
                    // GetSelection and the cursor calls have to run on the ArcGIS Pro main CIM
                    // thread, which is why this block is wrapped in QueuedTask.Run.
                    await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
                    {
                        ArcGIS.Core.Data.Selection pSelection = pLayer.GetSelection();
                        // When the layer has a selection, only selected rows are read. nTotal
                        // takes the selection count in both branches, with or without a query, and
                        // only feeds the progress bar.
                        if (pSelection != null && pSelection.GetCount() > 0)
                        {
                            if (string.IsNullOrEmpty(pImportSettings.Query))
                            {
                                pGISCursor = await LayerWrapper.Search(pSelection, true);
                                nTotal = (int)pSelection.GetCount();
                            }
                            else
                            {
                                pGISCursor = await LayerWrapper.Search(pSelection, pImportSettings.Query);
                                nTotal = (int)pSelection.GetCount();
                            }
                        }
                        else
                        {
                            // With no selection the whole layer is searched with the query, and
                            // GetCount with the same query supplies the progress total.
                            pGISCursor = await LayerWrapper.Search(pLayer, pImportSettings.Query);
                            long nCount = await LayerWrapper.GetCount(pLayer, pImportSettings.Query);
                            nTotal = (int)nCount;
                        }
                    }, System.Threading.Tasks.TaskCreationOptions.None);
                }
            }
            else
            {
                // A standalone table gets no count, so nTotal stays 0 here and the progress total
                // falls back to the minimum set in the read loop.
                ArcGIS.Desktop.Mapping.StandaloneTable pStandloneTable = ArcGIS.Desktop.Mapping.MapView.Active.Map.FindStandaloneTables(pImportSettings.Table).FirstOrDefault();
                if (pStandloneTable != null)
                {
                    pGISCursor = await LayerWrapper.Search(pStandloneTable, pImportSettings.Query);
                }
            }

            // Null here covers a layer or table that was not found as well as a search that
            // returned no cursor.
            if (pGISCursor == null)
            {
                ServiceModule.ShowMsg("Could not locate source GIS data.", MessageCategory.Information);
                return false;
            }

            // The ID field index is resolved once against the cursor and reused for every row; a
            // negative result means the field is absent.
            int nIDFieldIndex = await LayerWrapper.FindFieldAsync(pGISCursor, pImportSettings.IDField);
            if (nIDFieldIndex < 0)
            {
                ServiceModule.ShowMsg("Could not locate ID field " + pImportSettings.IDField + " in the datasource.", MessageCategory.Information);
                return false;
            }

            //get model data
            WaterModelInfo pWaterModelInfo = null;
            SWMMModelInfo pSWMMModelInfo = null;
            // A water import always needs the loaded water model, and a stormwater import always
            // needs the loaded stormwater model.
            if (pRegInfo.IsWater())
            {
                pWaterModelInfo = ModelService.GetInstance().ModelInfo;
                if (pWaterModelInfo == null)
                {
                    ServiceModule.ShowMsg("Could not update data since the digital twin is empty.", MessageCategory.Information);
                    return false;
                }
            }
            else
            {
                pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModelInfo == null)
                {
                    ServiceModule.ShowMsg("Could not update data since the digital twin is empty.", MessageCategory.Information);
                    return false;
                }
            }

            // nTotalUpdated counts rows that reach the end of the loop body; rows skipped by
            // continue are not counted.
            int nTotalUpdated = 0;
            Dictionary<string, object> pDataDict = null;
            // In update mode, when IsAdditionalHeaderType holds for the asset type, the working
            // dictionary comes from the model's own dictionary getter, so bRecExist reflects
            // records already in the model. Everywhere else the dictionary starts empty and every
            // ID is new to it.
            if (pImportSettings.UpdateExisting && IsAdditionalHeaderType(pRegInfo.IsWater(), pImportSettings.AssetType))
            {
                if (pRegInfo.IsWater())
                {
                    switch (pImportSettings.AssetType)
                    {
                        case (int)CyneTra.Core.Common.WaterAssetType.Pattern:
                            pDataDict = pWaterModelInfo.GetPatternDictionary();
                            break;
                        case (int)CyneTra.Core.Common.WaterAssetType.Curve:
                            pDataDict = pWaterModelInfo.GetCurveDictionary();
                            break;
                    }
                }
                else
                {
                    switch (pImportSettings.AssetType)
                    {
                        case (int)CyneTra.Core.Common.SewerAssetType.Pattern:
                            pDataDict = pSWMMModelInfo.GetPatternDictionary();
                            break;
                        case (int)CyneTra.Core.Common.SewerAssetType.Curve:
                            pDataDict = pSWMMModelInfo.GetCurveDictionary();
                            break;
                        case (int)CyneTra.Core.Common.SewerAssetType.TSHeader:
                            pDataDict = pSWMMModelInfo.GetTimeSeriesDictionary();
                            break;
                        case (int)CyneTra.Core.Common.SewerAssetType.UHGroup:
                            pDataDict = pSWMMModelInfo.GetUHGroupDictionary();
                            break;
                    }
                }
            } else
            {
                // With an empty dictionary, header rows always build fresh objects, which the
                // merge step adds only for IDs the model lacks. Detail rows collect their points
                // into fresh objects whose lists later replace the model's.
                pDataDict = new Dictionary<string, object>();
            }

            // Reading the cursor and changing the model both happen inside this QueuedTask call,
            // and the method waits for it before reporting the count.
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
            {
                int nAssetIDFldIndex = -1;
                bool bTwinUpdated = false;
                // The floor of 1 keeps the percentage division below from dividing by zero when no
                // count was obtained, as with a standalone table.
                if (nTotal <= 0)
                    nTotal = 1;
                // Adding one percent keeps the computed percentage under 100 while rows are read.
                // For example, 250 rows give 252, and the last row (counter 249) reports
                // 100*249/252 = 98.
                nTotal += nTotal / 100;
                if (pStatusInfo != null)
                    pStatusInfo.NumberToCompute = nTotal;
                int nCounter = 0;
                // The loop ends when the cursor runs out of rows or when a cancellation returns
                // from the lambda.
                while (pGISCursor.MoveNext())
                {
                    if (pStatusInfo != null)
                    {
                        // Cancel is set on the worker's event arguments and the lambda returns, so
                        // the merge step below is skipped. The outer method still shows the count
                        // and returns true.
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            return;
                        }
                        // This is integer arithmetic. With nTotal 252, counters 0 to 2 give 0 and
                        // counter 3 gives 1, and ReportProgress is only called when the
                        // whole-number percentage rises, not on every row.
                        int percentComplete = 100 * nCounter / nTotal;
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }
                        nCounter++;
                    }

                    ArcGIS.Core.Data.Row pRow = pGISCursor.Current;
                    // Rows whose ID converts to null or empty are skipped silently and are not
                    // counted.
                    string sAssetID = StringHandling.DBObj2Str(pRow[nIDFieldIndex]);
                    if (string.IsNullOrEmpty(sAssetID))
                        continue;

                    // bRecExist is taken before the switch. For detail rows it is also true for
                    // IDs created by an earlier row of this same import, so rows that share an ID
                    // build one object together.
                    bool bRecExist = pDataDict.ContainsKey(sAssetID);
                    object pObj = null;
                    string sDescript = "";
                    int nSeq = 0;
                    float rValue = 0;
                    float rX = 0;
                    float rY = 0;

                    if (pRegInfo.IsWater())
                    {
                        switch (pImportSettings.AssetType)
                        {
                            case (int)CyneTra.Core.Common.WaterAssetType.Pattern:
                                // In update mode a header row may only change a record that is
                                // already in the working dictionary; an unknown ID gets a message
                                // and is skipped.
                                if (pImportSettings.UpdateExisting && !bRecExist)
                                {
                                    ServiceModule.ShowMsg("Pattern " + sAssetID + " doesn't exist.", MessageCategory.Information);
                                    continue;
                                }
                                // A field that is not mapped is left as it is on an existing
                                // record; a new record gets "" or 0 for it.
                                if (pImportSettings.TwinMappings.ContainsKey("Description"))
                                {
                                    // pRow is indexed by the source field name stored under the
                                    // attribute key, not by the attribute name itself.
                                    sDescript = StringHandling.DBObj2Str(pRow[pImportSettings.TwinMappings["Description"]]);
                                }
                                if (pDataDict.ContainsKey(sAssetID))
                                {
                                    pObj = pDataDict[sAssetID];
                                    if (pImportSettings.TwinMappings.ContainsKey("Description"))
                                        ((CyneTra.Core.Water.Pattern)pObj).Description = sDescript;
                                }
                                else
                                {
                                    pObj = new CyneTra.Core.Water.Pattern() { ID = sAssetID, Description = sDescript };
                                    pDataDict[sAssetID] = pObj;
                                }
                                break;
                            // Detail rows never check UpdateExisting here: a missing ID always
                            // gets a new Pattern in the dictionary, and the merge step decides
                            // whether it reaches the model. Each row calls AddPoint once, so rows
                            // that share an ID add their multipliers to one pattern in cursor
                            // order, and an unmapped Multiplier adds 0.
                            case (int)CyneTra.Core.Common.WaterAssetType.PatDetail:
                                if (bRecExist)
                                {
                                    pObj = pDataDict[sAssetID];
                                }
                                else
                                {
                                    pObj = new CyneTra.Core.Water.Pattern() { ID = sAssetID };
                                    pDataDict[sAssetID] = pObj;
                                }
                                CyneTra.Core.Water.Pattern pPattern = (CyneTra.Core.Water.Pattern)pObj;
                                if (pImportSettings.TwinMappings.ContainsKey("Multiplier"))
                                {
                                    rValue = StringHandling.DBObj2Float(pRow[pImportSettings.TwinMappings["Multiplier"]]);
                                }
                                ((CyneTra.Core.Water.Pattern)pObj).AddPoint(rValue);
                                break;
                            // Curve headers follow the same rules as pattern headers: an update
                            // skips unknown IDs, and only a mapped Description is written to an
                            // existing curve.
                            case (int)CyneTra.Core.Common.WaterAssetType.Curve:
                                if (pImportSettings.UpdateExisting && !bRecExist)
                                {
                                    ServiceModule.ShowMsg("Curve " + sAssetID + " doesn't exist.", MessageCategory.Information);
                                    continue;
                                }
                                if (pImportSettings.TwinMappings.ContainsKey("Description"))
                                {
                                    sDescript = StringHandling.DBObj2Str(pRow[pImportSettings.TwinMappings["Description"]]);
                                }
                                if (pDataDict.ContainsKey(sAssetID))
                                {
                                    pObj = pDataDict[sAssetID];
                                    if (pImportSettings.TwinMappings.ContainsKey("Description"))
                                        ((CyneTra.Core.Water.Curve)pObj).Description = sDescript;
                                }
                                else
                                {
                                    pObj = new CyneTra.Core.Water.Curve() { ID = sAssetID, Description = sDescript };
                                    pDataDict[sAssetID] = pObj;
                                }
                                break;
                            // Each row adds one (X, Y) pair to the curve for its ID. An unmapped X
                            // or Y stays 0 for that point, so mapping only Y gives points (0, y)
                            // in cursor order.
                            case (int)CyneTra.Core.Common.WaterAssetType.CurveDetail:
                                if (bRecExist)
                                {
                                    pObj = pDataDict[sAssetID];
                                }
                                else
                                {
                                    pObj = new CyneTra.Core.Water.Curve() { ID = sAssetID };
                                    pDataDict[sAssetID] = pObj;
                                }
                                CyneTra.Core.Water.Curve pCurve = (CyneTra.Core.Water.Curve)pObj;
                                if (pImportSettings.TwinMappings.ContainsKey("X"))
                                {
                                    rX = StringHandling.DBObj2Float(pRow[pImportSettings.TwinMappings["X"]]);
                                }
                                if (pImportSettings.TwinMappings.ContainsKey("Y"))
                                {
                                    rY = StringHandling.DBObj2Float(pRow[pImportSettings.TwinMappings["Y"]]);
                                }
                                pCurve.AddPoint(rX, rY);
                                break;
                        }
                    }
                    else
                    {
                        // nType and nPumpType default to 0, so when they are unmapped a new record
                        // gets enum value 0 through the casts below.
                        int nType = 0;
                        int nPumpType = 0;
                        switch (pImportSettings.AssetType)
                        {
                            case (int)CyneTra.Core.Common.SewerAssetType.Pattern:
                                if (pImportSettings.UpdateExisting && !bRecExist)
                                {
                                    ServiceModule.ShowMsg("Pattern " + sAssetID + " doesn't exist.", MessageCategory.Information);
                                    continue;
                                }
                                if (pImportSettings.TwinMappings.ContainsKey("Description"))
                                {
                                    sDescript = StringHandling.DBObj2Str(pRow[pImportSettings.TwinMappings["Description"]]);
                                }
                                if (pImportSettings.TwinMappings.ContainsKey("Type"))
                                {
                                    nType = StringHandling.DBObj2Int(pRow[pImportSettings.TwinMappings["Type"]]);
                                }
                                if (pDataDict.ContainsKey(sAssetID))
                                {
                                    // Only mapped fields are written, so an unmapped Type keeps
                                    // its value.
                                    pObj = pDataDict[sAssetID];
                                    if (pImportSettings.TwinMappings.ContainsKey("Description"))
                                        ((CyneTra.Editor.SWMM.Pattern)pObj).Description = sDescript;
                                    if (pImportSettings.TwinMappings.ContainsKey("Type"))
                                        ((CyneTra.Editor.SWMM.Pattern)pObj).Type = (CyneTra.Editor.SWMM.PatternFormat)nType;
                                }
                                else
                                {
                                    pObj = new CyneTra.Editor.SWMM.Pattern() { AssetId = sAssetID, Description = sDescript, Type = (CyneTra.Editor.SWMM.PatternFormat)nType };
                                    pDataDict[sAssetID] = pObj;
                                }
                                break;
                            // This accumulates rows the same way as the water detail case, keyed
                            // on the AssetId of the stormwater Pattern type.
                            case (int)CyneTra.Core.Common.SewerAssetType.PatDetail:
                                if (bRecExist)
                                {
                                    pObj = pDataDict[sAssetID];
                                }
                                else
                                {
                                    pObj = new CyneTra.Editor.SWMM.Pattern() { AssetId = sAssetID };
                                    pDataDict[sAssetID] = pObj;
                                }
                                CyneTra.Editor.SWMM.Pattern pPattern = (CyneTra.Editor.SWMM.Pattern)pObj;
                                if (pImportSettings.TwinMappings.ContainsKey("Multiplier"))
                                {
                                    rValue = StringHandling.DBObj2Float(pRow[pImportSettings.TwinMappings["Multiplier"]]);
                                }
                                pPattern.AddPoint(rValue);
                                break;
                            // Description, Type and PumpType are each read only when mapped, then
                            // written to an existing curve one by one under the same mapping
                            // checks.
                            case (int)CyneTra.Core.Common.SewerAssetType.Curve:
                                if (pImportSettings.UpdateExisting && !bRecExist)
                                {
                                    ServiceModule.ShowMsg("Curve " + sAssetID + " doesn't exist.", MessageCategory.Information);
                                    continue;
                                }
                                if (pImportSettings.TwinMappings.ContainsKey("Description"))
                                {
                                    sDescript = StringHandling.DBObj2Str(pRow[pImportSettings.TwinMappings["Description"]]);
                                }
                                if (pImportSettings.TwinMappings.ContainsKey("Type"))
                                {
                                    nType = StringHandling.DBObj2Int(pRow[pImportSettings.TwinMappings["Type"]]);
                                }
                                if (pImportSettings.TwinMappings.ContainsKey("PumpType"))
                                {
                                    nPumpType = StringHandling.DBObj2Int(pRow[pImportSettings.TwinMappings["PumpType"]]);
                                }
                                if (pDataDict.ContainsKey(sAssetID))
                                {
                                    pObj = pDataDict[sAssetID];
                                    if (pImportSettings.TwinMappings.ContainsKey("Description"))
                                        ((CyneTra.Editor.SWMM.Curve)pObj).Description = sDescript;
                                    if (pImportSettings.TwinMappings.ContainsKey("Type"))
                                        ((CyneTra.Editor.SWMM.Curve)pObj).Type = (CyneTra.Editor.SWMM.CurveType)nType;
                                    if (pImportSettings.TwinMappings.ContainsKey("PumpType"))
                                        ((CyneTra.Editor.SWMM.Curve)pObj).PumpType = (CyneTra.Editor.SWMM.PumpCurveType)nPumpType;
                                }
                                else
                                {
                                    pObj = new CyneTra.Editor.SWMM.Curve() { AssetId = sAssetID, Description = sDescript, Type = (CyneTra.Editor.SWMM.CurveType)nType, PumpType = (CyneTra.Editor.SWMM.PumpCurveType)nPumpType };
                                    pDataDict[sAssetID] = pObj;
                                }
                                break;
                            // Each row adds one X, Y point to the stormwater curve for its ID, and
                            // unmapped coordinates are left at 0.
                            case (int)CyneTra.Core.Common.SewerAssetType.CurveDetail:
                                if (bRecExist)
                                {
                                    pObj = pDataDict[sAssetID];
                                }
                                else
                                {
                                    pObj = new CyneTra.Editor.SWMM.Curve() { AssetId = sAssetID };
                                    pDataDict[sAssetID] = pObj;
                                }
                                CyneTra.Editor.SWMM.Curve pCurve = (CyneTra.Editor.SWMM.Curve)pObj;
                                if (pImportSettings.TwinMappings.ContainsKey("X"))
                                {
                                    rX = StringHandling.DBObj2Float(pRow[pImportSettings.TwinMappings["X"]]);
                                }
                                if (pImportSettings.TwinMappings.ContainsKey("Y"))
                                {
                                    rY = StringHandling.DBObj2Float(pRow[pImportSettings.TwinMappings["Y"]]);
                                }
                                pCurve.AddPoint(rX, rY);
                                break;
                            // A time series header carries only File and UseFile, and an unknown
                            // ID in update mode is reported and skipped.
                            case (int)CyneTra.Core.Common.SewerAssetType.TSHeader:
                                if (pImportSettings.UpdateExisting && !bRecExist)
                                {
                                    ServiceModule.ShowMsg("Timeseries " + sAssetID + " doesn't exist.", MessageCategory.Information);
                                    continue;
                                }
                                // sFile and bUseFile keep their empty and false defaults for a new
                                // record when their columns are unmapped.
                                string sFile = "";
                                bool bUseFile = false;
                                if (pImportSettings.TwinMappings.ContainsKey("File"))
                                {
                                    sFile = StringHandling.DBObj2Str(pRow[pImportSettings.TwinMappings["File"]]);
                                }
                                // UseFile is converted with DBObj2Bool.
                                if (pImportSettings.TwinMappings.ContainsKey("UseFile"))
                                {
                                    bUseFile = StringHandling.DBObj2Bool(pRow[pImportSettings.TwinMappings["UseFile"]]);
                                }
                                if (pDataDict.ContainsKey(sAssetID))
                                {
                                    pObj = pDataDict[sAssetID];
                                    if (pImportSettings.TwinMappings.ContainsKey("File"))
                                        ((CyneTra.Editor.SWMM.TimeSeries)pObj).File = sFile;
                                    if (pImportSettings.TwinMappings.ContainsKey("UseFile"))
                                        ((CyneTra.Editor.SWMM.TimeSeries)pObj).UseFile = bUseFile;
                                }
                                else
                                {
                                    pObj = new CyneTra.Editor.SWMM.TimeSeries() { AssetId = sAssetID, File = sFile, UseFile = bUseFile};
                                    pDataDict[sAssetID] = pObj;
                                }
                                break;
                            // Each row adds one date, time and value triple to the series for its
                            // ID; a row whose fields are all unmapped adds three empty strings.
                            case (int)CyneTra.Core.Common.SewerAssetType.TSDetail:
                                if (bRecExist)
                                {
                                    pObj = pDataDict[sAssetID];
                                }
                                else
                                {
                                    pObj = new CyneTra.Editor.SWMM.TimeSeries() { AssetId = sAssetID };
                                    pDataDict[sAssetID] = pObj;
                                }
                                CyneTra.Editor.SWMM.TimeSeries pTimeSeries = (CyneTra.Editor.SWMM.TimeSeries)pObj;
                                string sDate = "";
                                string sTime = "";
                                string sValue = "";
                                // Date and Time can come from separate columns, or from one
                                // combined column mapped as either Date or Time.
                                if (pImportSettings.TwinMappings.ContainsKey("Date"))
                                {
                                    sDate = StringHandling.DBObj2Str(pRow[pImportSettings.TwinMappings["Date"]]);
                                    // The value is only split when Time is not mapped and the Date
                                    // value contains a space. GetFirstToken on the space supplies
                                    // sDate and TrimFirstToken supplies sTime. sDateTime keeps the
                                    // original text because sDate is reassigned before
                                    // TrimFirstToken needs it.
                                    if (!string.IsNullOrEmpty(sDate) &&
                                        !pImportSettings.TwinMappings.ContainsKey("Time") &&
                                        sDate.IndexOf(" ") >= 0)
                                    {
                                        string sDateTime = sDate;
                                        sDate = StringHandling.GetFirstToken(sDate, " ");
                                        sTime = StringHandling.TrimFirstToken(sDateTime, " ");
                                    }
                                }
                                if (pImportSettings.TwinMappings.ContainsKey("Time"))
                                {
                                    sTime = StringHandling.DBObj2Str(pRow[pImportSettings.TwinMappings["Time"]]);
                                    // In the mirror case, a Time value with a space and no Date
                                    // mapping is split the same way. When both are mapped neither
                                    // is split, and each column is taken as it is.
                                    if (!string.IsNullOrEmpty(sTime) &&
                                        !pImportSettings.TwinMappings.ContainsKey("Date") &&
                                        sTime.IndexOf(" ") >= 0)
                                    {
                                        string sDateTime = sTime;
                                        sDate = StringHandling.GetFirstToken(sDateTime, " ");
                                        sTime = StringHandling.TrimFirstToken(sDateTime, " ");
                                    }
                                }
                                // The value is parsed to float and written back as text, so it is
                                // stored in the float's ToString form under the current culture
                                // rather than as the source's original text.
                                if (pImportSettings.TwinMappings.ContainsKey("Value"))
                                    sValue = StringHandling.DBObj2Float(pRow[pImportSettings.TwinMappings["Value"]]).ToString();
                                // Reformatting to MM/dd/yyyy with the invariant culture makes the
                                // stored date text independent of the machine's regional settings.
                                // It is applied only when sTime contains no slash, and an empty
                                // sDate is left empty.
                                if (!string.IsNullOrEmpty(sDate) && sTime.IndexOf("/") < 0)
                                {
                                    sDate = StringHandling.ConvertToDate(sDate).ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                                }
                                pTimeSeries.AddPoint(sDate, sTime, sValue);
                                break;
                            // UH group headers carry only Raingage. As with other headers, an
                            // update skips unknown IDs and only a mapped Raingage is written.
                            case (int)CyneTra.Core.Common.SewerAssetType.UHGroup:
                                if (pImportSettings.UpdateExisting && !bRecExist)
                                {
                                    ServiceModule.ShowMsg("UH Group " + sAssetID + " doesn't exist.", MessageCategory.Information);
                                    continue;
                                }
                                string sRaingage = "";
                                if (pImportSettings.TwinMappings.ContainsKey("Raingage"))
                                {
                                    sRaingage = StringHandling.DBObj2Str(pRow[pImportSettings.TwinMappings["Raingage"]]);
                                }
                                if (pDataDict.ContainsKey(sAssetID))
                                {
                                    pObj = pDataDict[sAssetID];
                                    if (pImportSettings.TwinMappings.ContainsKey("Raingage"))
                                        ((CyneTra.Editor.SWMM.UHGroup)pObj).Raingage = sRaingage;
                                }
                                else
                                {
                                    pObj = new CyneTra.Editor.SWMM.UHGroup() { AssetId = sAssetID, Raingage = sRaingage};
                                    pDataDict[sAssetID] = pObj;
                                }
                                break;
                            // Each UH row creates one new UnitHydrograph and appends it to its
                            // group's UHs list, creating the list on first use. Mapped Month and
                            // Term are cast from integers to their enums, and unmapped fields keep
                            // the UnitHydrograph defaults.
                            case (int)CyneTra.Core.Common.SewerAssetType.UH:
                                if (bRecExist)
                                {
                                    pObj = pDataDict[sAssetID];
                                }
                                else
                                {
                                    pObj = new CyneTra.Editor.SWMM.UHGroup() { AssetId = sAssetID };
                                    pDataDict[sAssetID] = pObj;
                                }
                                CyneTra.Editor.SWMM.UHGroup pUHGroups = (CyneTra.Editor.SWMM.UHGroup)pObj;
                                CyneTra.Editor.SWMM.UnitHydrograph new_pUH = new CyneTra.Editor.SWMM.UnitHydrograph();
                                if (pImportSettings.TwinMappings.ContainsKey("Month"))
                                {
                                    new_pUH.Month = (CyneTra.Editor.SWMM.UHMonth)StringHandling.DBObj2Int(pRow[pImportSettings.TwinMappings["Month"]]);
                                }
                                if (pImportSettings.TwinMappings.ContainsKey("Term"))
                                {
                                    new_pUH.Term = (CyneTra.Editor.SWMM.UHTerm)StringHandling.DBObj2Int(pRow[pImportSettings.TwinMappings["Term"]]);
                                }
                                if (pImportSettings.TwinMappings.ContainsKey("R"))
                                {
                                    new_pUH.R = StringHandling.DBObj2Dbl(pRow[pImportSettings.TwinMappings["R"]]);
                                }
                                if (pImportSettings.TwinMappings.ContainsKey("T"))
                                {
                                    new_pUH.T = StringHandling.DBObj2Dbl(pRow[pImportSettings.TwinMappings["T"]]);
                                }
                                if (pImportSettings.TwinMappings.ContainsKey("K"))
                                {
                                    new_pUH.K = StringHandling.DBObj2Dbl(pRow[pImportSettings.TwinMappings["K"]]);
                                }
                                if (pImportSettings.TwinMappings.ContainsKey("Dmax"))
                                {
                                    new_pUH.Dmax = StringHandling.DBObj2Dbl(pRow[pImportSettings.TwinMappings["Dmax"]]);
                                }
                                if (pImportSettings.TwinMappings.ContainsKey("Drec"))
                                {
                                    new_pUH.Drec = StringHandling.DBObj2Dbl(pRow[pImportSettings.TwinMappings["Drec"]]);
                                }
                                if (pImportSettings.TwinMappings.ContainsKey("D0"))
                                {
                                    new_pUH.D0 = StringHandling.DBObj2Dbl(pRow[pImportSettings.TwinMappings["D0"]]);
                                }
                                if (pUHGroups.UHs == null)
                                    pUHGroups.UHs = new List<CyneTra.Editor.SWMM.UnitHydrograph>();
                                // Appending means a group's hydrographs build up across rows in
                                // cursor order.
                                pUHGroups.UHs.Add(new_pUH);
                                break;
                        }
                    }

                    bTwinUpdated = true;
                    // Every row that reaches here is counted, including one whose asset type
                    // matched no case above.
                    nTotalUpdated++;
                    pObj = null;
                }

                // The merge runs once after all rows are read, so each ID is merged once no matter
                // how many rows fed it.
                if (pRegInfo.IsWater())
                {
                    if (pImportSettings.AssetType == (int)CyneTra.Core.Common.WaterAssetType.Pattern)
                    {
                        // New patterns are only added on a new import, and IDs already in the
                        // model's pattern dictionary are skipped, so header rows for those IDs
                        // change nothing in this mode. In update mode nothing is added, and the
                        // loop's edits to the dictionary objects are the only changes.
                        if (!pImportSettings.UpdateExisting)
                        {
                            Dictionary<string, object> pPatternDict = pWaterModelInfo.GetPatternDictionary();
                            foreach (var item in pDataDict)
                            {
                                if (pPatternDict.ContainsKey(item.Key))
                                    continue;
                                // The list is created on the first addition, so a model without
                                // patterns can still receive new ones.
                                if (pWaterModelInfo.Patterns == null)
                                    pWaterModelInfo.Patterns = new List<Pattern>();
                                pWaterModelInfo.Patterns.Add((Pattern)item.Value);
                            }
                        }
                    }
                    else if (pImportSettings.AssetType == (int)CyneTra.Core.Common.WaterAssetType.PatDetail)
                    {
                        // For each collected ID, a model pattern with the same ID gets its Values
                        // replaced by the collected list. An ID with no model pattern is added as
                        // a new pattern on a new import and dropped in an update.
                        if (pWaterModelInfo.Patterns == null)
                            pWaterModelInfo.Patterns = new List<Pattern>();
                        foreach (var item in pDataDict)
                        {
                            // FirstOrDefault takes the first pattern with this ID, using a linear
                            // search for each collected ID.
                            Pattern pPattern = pWaterModelInfo.Patterns.FirstOrDefault(p => p.ID == item.Key);
                            if (pPattern != null)
                            {
                                // Values is replaced as a whole rather than appended to, so points
                                // the model pattern had before are gone after the import.
                                pPattern.Values = ((Pattern)item.Value).Values;
                            }
                            else
                            {
                                if (pImportSettings.UpdateExisting)
                                    continue;
                                pWaterModelInfo.Patterns.Add((Pattern)item.Value);
                            }
                        }
                    }
                    else if (pImportSettings.AssetType == (int)CyneTra.Core.Common.WaterAssetType.Curve)
                    {
                        // Curve headers merge like pattern headers: new IDs are added on a new
                        // import, existing IDs are skipped, and an update adds nothing.
                        if (!pImportSettings.UpdateExisting)
                        {
                            Dictionary<string, object> pCurveDict = pWaterModelInfo.GetCurveDictionary();
                            foreach (var item in pDataDict)
                            {
                                if (pCurveDict.ContainsKey(item.Key))
                                    continue;
                                if (pWaterModelInfo.Curves == null)
                                    pWaterModelInfo.Curves = new List<CyneTra.Core.Water.Curve>();
                                pWaterModelInfo.Curves.Add((CyneTra.Core.Water.Curve)item.Value);
                            }
                        }
                    }
                    else if (pImportSettings.AssetType == (int)CyneTra.Core.Common.WaterAssetType.CurveDetail)
                    {
                        // Curve details merge like pattern details: the matched curve's Values are
                        // replaced by the collected points, and an unmatched ID is only added on a
                        // new import.
                        if (pWaterModelInfo.Curves == null)
                            pWaterModelInfo.Curves = new List<CyneTra.Core.Water.Curve>();
                        foreach (var item in pDataDict)
                        {
                            CyneTra.Core.Water.Curve pCurve = pWaterModelInfo.Curves.FirstOrDefault(p => p.ID == item.Key);
                            if (pCurve != null)
                            {
                                pCurve.Values = ((CyneTra.Core.Water.Curve)item.Value).Values;
                            }
                            else
                            {
                                if (pImportSettings.UpdateExisting)
                                    continue;
                                pWaterModelInfo.Curves.Add((CyneTra.Core.Water.Curve)item.Value);
                            }
                        }
                    }
                }
                else
                {
                    // The stormwater merge repeats the water rules for patterns and curves,
                    // matching on AssetId instead of ID, and applies the same two rules to time
                    // series and UH groups.
                    if (pImportSettings.AssetType == (int)CyneTra.Core.Common.SewerAssetType.Pattern)
                    {
                        if (!pImportSettings.UpdateExisting)
                        {
                            Dictionary<string, object> pPatternDict = pSWMMModelInfo.GetPatternDictionary();
                            foreach (var item in pDataDict)
                            {
                                if (pPatternDict.ContainsKey(item.Key))
                                    continue;
                                if (pSWMMModelInfo.Patterns == null)
                                    pSWMMModelInfo.Patterns = new List<CyneTra.Editor.SWMM.Pattern>();
                                pSWMMModelInfo.Patterns.Add((CyneTra.Editor.SWMM.Pattern)item.Value);
                            }
                        }
                    }
                    else if (pImportSettings.AssetType == (int)CyneTra.Core.Common.SewerAssetType.PatDetail)
                    {
                        if (pSWMMModelInfo.Patterns == null)
                            pSWMMModelInfo.Patterns = new List<CyneTra.Editor.SWMM.Pattern>();
                        foreach (var item in pDataDict)
                        {
                            CyneTra.Editor.SWMM.Pattern pPattern = pSWMMModelInfo.Patterns.FirstOrDefault(p => p.AssetId == item.Key);
                            if (pPattern != null)
                            {
                                pPattern.Values = ((CyneTra.Editor.SWMM.Pattern)item.Value).Values;
                            }
                            else
                            {
                                if (pImportSettings.UpdateExisting)
                                    continue;
                                pSWMMModelInfo.Patterns.Add((CyneTra.Editor.SWMM.Pattern)item.Value);
                            }
                        }
                    }
                    else if (pImportSettings.AssetType == (int)CyneTra.Core.Common.SewerAssetType.Curve)
                    {
                        if (!pImportSettings.UpdateExisting)
                        {
                            Dictionary<string, object> pCurveDict = pSWMMModelInfo.GetCurveDictionary();
                            foreach (var item in pDataDict)
                            {
                                if (pCurveDict.ContainsKey(item.Key))
                                    continue;
                                if (pSWMMModelInfo.Curves == null)
                                    pSWMMModelInfo.Curves = new List<CyneTra.Editor.SWMM.Curve>();
                                pSWMMModelInfo.Curves.Add((CyneTra.Editor.SWMM.Curve)item.Value);
                            }
                        }
                    }
                    else if (pImportSettings.AssetType == (int)CyneTra.Core.Common.SewerAssetType.CurveDetail)
                    {
                        if (pSWMMModelInfo.Curves == null)
                            pSWMMModelInfo.Curves = new List<CyneTra.Editor.SWMM.Curve>();
                        foreach (var item in pDataDict)
                        {
                            CyneTra.Editor.SWMM.Curve pCurve = pSWMMModelInfo.Curves.FirstOrDefault(p => p.AssetId == item.Key);
                            if (pCurve != null)
                            {
                                pCurve.Values = ((CyneTra.Editor.SWMM.Curve)item.Value).Values;
                            }
                            else
                            {
                                if (pImportSettings.UpdateExisting)
                                    continue;
                                pSWMMModelInfo.Curves.Add((CyneTra.Editor.SWMM.Curve)item.Value);
                            }
                        }
                    }
                    else if (pImportSettings.AssetType == (int)CyneTra.Core.Common.SewerAssetType.TSHeader)
                    {
                        // Time series headers are only added on a new import, and only for IDs
                        // that the model's time series dictionary lacks.
                        if (!pImportSettings.UpdateExisting)
                        {
                            Dictionary<string, object> pTSDict = pSWMMModelInfo.GetTimeSeriesDictionary();
                            foreach (var item in pDataDict)
                            {
                                if (pTSDict.ContainsKey(item.Key))
                                    continue;
                                if (pSWMMModelInfo.TimeSeries == null)
                                    pSWMMModelInfo.TimeSeries = new List<CyneTra.Editor.SWMM.TimeSeries>();
                                pSWMMModelInfo.TimeSeries.Add((CyneTra.Editor.SWMM.TimeSeries)item.Value);
                            }
                        }
                    }
                    else if (pImportSettings.AssetType == (int)CyneTra.Core.Common.SewerAssetType.TSDetail)
                    {
                        if (pSWMMModelInfo.TimeSeries == null)
                            pSWMMModelInfo.TimeSeries = new List<CyneTra.Editor.SWMM.TimeSeries>();
                        foreach (var item in pDataDict)
                        {
                            CyneTra.Editor.SWMM.TimeSeries pTimeSeries = pSWMMModelInfo.TimeSeries.FirstOrDefault(p => p.AssetId == item.Key);
                            if (pTimeSeries != null)
                            {
                                // Replacing Values drops every earlier date, time and value triple
                                // of the matched series.
                                pTimeSeries.Values = ((CyneTra.Editor.SWMM.TimeSeries)item.Value).Values;
                            }
                            else
                            {
                                if (pImportSettings.UpdateExisting)
                                    continue;
                                pSWMMModelInfo.TimeSeries.Add((CyneTra.Editor.SWMM.TimeSeries)item.Value);
                            }
                        }
                    }
                    else if (pImportSettings.AssetType == (int)CyneTra.Core.Common.SewerAssetType.UHGroup)
                    {
                        // UH group headers follow the header rule: they are added only on a new
                        // import and only when the ID is new.
                        if (!pImportSettings.UpdateExisting)
                        {
                            Dictionary<string, object> pUHGroupDict = pSWMMModelInfo.GetUHGroupDictionary();
                            foreach (var item in pDataDict)
                            {
                                if (pUHGroupDict.ContainsKey(item.Key))
                                    continue;
                                if (pSWMMModelInfo.UHGroups == null)
                                    pSWMMModelInfo.UHGroups = new List<CyneTra.Editor.SWMM.UHGroup>();
                                pSWMMModelInfo.UHGroups.Add((CyneTra.Editor.SWMM.UHGroup)item.Value);
                            }
                        }
                    }
                    else if (pImportSettings.AssetType == (int)CyneTra.Core.Common.SewerAssetType.UH)
                    {
                        if (pSWMMModelInfo.UHGroups == null)
                            pSWMMModelInfo.UHGroups = new List<CyneTra.Editor.SWMM.UHGroup>();
                        foreach (var item in pDataDict)
                        {
                            CyneTra.Editor.SWMM.UHGroup pUHGroups = pSWMMModelInfo.UHGroups.FirstOrDefault(p => p.AssetId == item.Key);
                            if (pUHGroups != null)
                            {
                                // The matched group's UHs list is replaced by the one built from
                                // the rows, so its previous unit hydrographs are dropped; a new
                                // import adds groups whose ID the model lacks.
                                pUHGroups.UHs = ((CyneTra.Editor.SWMM.UHGroup)item.Value).UHs;
                            } else
                            {
                                if (pImportSettings.UpdateExisting)
                                    continue;
                                pSWMMModelInfo.UHGroups.Add((CyneTra.Editor.SWMM.UHGroup)item.Value);
                            }
                        }
                    }
                }
            }, System.Threading.Tasks.TaskCreationOptions.None);

            // The count is of rows processed, not of records changed: several detail rows can feed
            // one record, and header rows skipped at the merge still count.
            ServiceModule.ShowMsg("Total imported records: " + nTotalUpdated.ToString(), MessageCategory.Information);
            return true;
        }
    }
}

// Members of GISTools that only GISTools.MapPointsAndZoom.Repeat.cs holds (the rest of that file repeats this class).
namespace CyneTra.AssetModule
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Threading.Tasks;
    using global::System.Windows.Forms;
    using global::ArcGIS.Core.Data;
    using global::ArcGIS.Core.Geometry;
    using global::ArcGIS.Desktop.Framework.Threading.Tasks;
    using global::ArcGIS.Desktop.Mapping;
    using global::ArcGIS.Desktop.Editing.Attributes;
    using global::ArcGIS.Desktop.Editing;
    using global::CyneTra.Core.Info;
    using VB = global::Microsoft.VisualBasic;
    using global::CyneTra.Core.Water;
    using global::System.Linq;
    using global::CyneTra.Core.SWMM;
    using global::CyneTra.Application;
    using global::CyneTra.Core.Common;
    using global::CyneTra.Core.Utl;
    public partial class GISTools
    {
        /// <summary>
        /// Builds the break-history form and shows it modally only when InitAsync returns true.
        /// Because this is async void it cannot be awaited, so callers regain control at the first
        /// await, and exceptions thrown after that point are not returned to them.
        /// </summary>
        public static async void GeoBreakHistoryData()
        {
            var frm = new frmGeoBreakHistory();
            if (await frm.InitAsync())
            {
                frm.ShowDialog();
            }
        }
    }
}
