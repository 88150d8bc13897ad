/*
 * Reads pattern, curve and time-series records from a feature layer or standalone table in the
 * active map and writes them into the in-memory water or SWMM model. The settings are checked
 * first, then a row cursor is opened (limited to the layer selection when one exists) and the ID
 * column is located. A working dictionary keyed by asset ID is built: the model's existing objects
 * for header types in update mode, otherwise an empty one. Each row then creates or edits an entry
 * there or appends a point to it. A final merge copies the result into the model's lists. Progress
 * and cancellation go through the optional status object.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Framework.Dialogs;

using CyneTra.Core;
using CyneTra.Core.Utl;
using CyneTra.Application;
using CyneTra.Editor.SWMM;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        #region IMPORT DATA

        /// <summary>
        /// Imports supplementary data from GIS to digital twin. 
        /// </summary>
        public async static Task<bool> ImportAdditionalGISDataAsync(
            Core.Info.ImportSettings pImportSettings, Core.Info.ProgressStatusInfo pStatusInfo = null)
        {
            // The registration info decides whether the twin is a water model or a SWMM model, and
            // every later step branches on IsWater() in the same way.
            Core.Info.AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            // Table holds the layer or table name that is looked up in the active map below, so it
            // cannot be empty.
            if (string.IsNullOrEmpty(pImportSettings.Table))
            {
                ServiceModule.ShowMsg("Datasource is empty.", Core.Common.MessageCategory.Error);
                return false;
            }
            // IDField names the source column whose value becomes the asset ID that groups rows
            // into pattern, curve or time-series objects.
            if (string.IsNullOrEmpty(pImportSettings.IDField))
            {
                ServiceModule.ShowMsg("ID field is empty.", Core.Common.MessageCategory.Error);
                return false;
            }

            // Keys of this mapping are twin attribute names such as "Description", "Multiplier",
            // "X" or "Date"; values are source field names passed to the row's name indexer. A
            // null mapping is treated as empty.
            Dictionary<string, string> pTwinMapping = pImportSettings.TwinMappings ?? new Dictionary<string, string>();
            bool bHasTwinMapping = (pTwinMapping != null && pTwinMapping.Count > 0);
            // Update mode only changes attributes that have a mapping entry, so with no mapping an
            // update could not change anything and is refused before any data is read.
            if (pImportSettings.UpdateExisting && !bHasTwinMapping)
            {
                ServiceModule.ShowMsg("Nothing to update since there is no data mapping defined.", Core.Common.MessageCategory.Error);
                return false;
            }

            // nTotal is the expected row count used only for progress reporting; it stays 0 for
            // standalone tables, which have no count step.
            int nTotal = 0;
            // The cursor is assigned inside the QueuedTask lambda and read after it, so it is
            // declared here to be captured by the closure.
            RowCursor pGISCursor = null;
            // FEATURE DATA
            if (pImportSettings.DatasourceType == 0)
            {
                // FindLayers with true also searches inside group layers; the first feature layer
                // with that name is used, and any other layer type with the name is ignored.
                FeatureLayer pGISLayer = MapView.Active.Map.FindLayers(pImportSettings.Table, true).OfType<FeatureLayer>().FirstOrDefault();
                if (pGISLayer != null)
                {
                    // Selection and cursor calls on ArcGIS layers must run on the main CIM thread,
                    // so this block is queued there and awaited.
                    await QueuedTask.Run(async () =>
                    {
                        ArcGIS.Core.Data.Selection pSelection = pGISLayer.GetSelection();
                        // A non-empty selection restricts the import to the selected features;
                        // with no selection the whole layer is searched with the query.
                        if (pSelection != null && pSelection.GetCount() > 0)
                        {
                            if (string.IsNullOrEmpty(pImportSettings.Query))
                            {
                                pGISCursor = await LayerWrapper.Search(pSelection, true);
                                // The total is the selection size even when a query narrows the
                                // rows, so progress may stop short of 100 percent if the query
                                // removes features.
                                nTotal = (int)pSelection.GetCount();
                            }
                            else
                            {
                                pGISCursor = await LayerWrapper.Search(pSelection, pImportSettings.Query, "");
                                nTotal = (int)pSelection.GetCount();
                            }
                        }
                        else
                        {
                            pGISCursor = await LayerWrapper.Search(pGISLayer, pImportSettings.Query, "");
                            // With no selection the count is taken with the same query as the
                            // search, so it matches the rows the cursor will return. The long
                            // count is cast to int.
                            long lTotal = await LayerWrapper.GetCount(pGISLayer, pImportSettings.Query);
                            nTotal = (int)lTotal;
                        }
                    });
                }
            }
            else
            {
                // Any DatasourceType other than 0 is treated as a standalone table found by name
                // in the active map.
                StandaloneTable pTable = MapView.Active.Map.FindStandaloneTables(pImportSettings.Table).FirstOrDefault();
                if (pTable != null)
                {
                    pGISCursor = await LayerWrapper.Search(pTable, pImportSettings.Query, "");
                }
            }
            // The cursor is still null when no layer or table with that name exists, so this
            // single check covers both lookup paths.
            if (pGISCursor == null)
            {
                ServiceModule.ShowMsg("Could not locate source GIS data.", Core.Common.MessageCategory.Error);
                return false;
            }

            //find id field
            int nIDFieldIndex = await LayerWrapper.FindFieldAsync(pGISCursor, pImportSettings.IDField);
            // FindFieldAsync gives a negative index when the column is not present in the cursor's
            // fields.
            if (nIDFieldIndex < 0)
            {
                ServiceModule.ShowMsg("Could not locate ID field " + pImportSettings.IDField + " in the datasouce.", Core.Common.MessageCategory.Error);
                return false;
            }

            // Get existing datadictionary
            Core.Water.WaterModelInfo pWaterModelInfo = null;
            Core.SWMM.SWMMModelInfo pSWMMModelInfo = null;
            // Both branches refuse to continue without a model, because header updates read its
            // dictionaries and the merge step writes into its lists.
            if (pRegInfo.IsWater())
            {
                // Only the model for the active branch is fetched; the other reference stays null
                // and is never read later.
                pWaterModelInfo = ModelService.GetInstance().ModelInfo;
                if (pWaterModelInfo == null)
                {
                    ServiceModule.ShowMsg("Could not update data since the digital twin is empty.", Core.Common.MessageCategory.Error);
                    return false;
                }
            }
            else
            {
                pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                // Both adding and updating records require a SWMM model, since the merge writes
                // into it.
                if (pSWMMModelInfo == null)
                {
                    ServiceModule.ShowMsg("Could not update data since the digital twin is empty.", Core.Common.MessageCategory.Error);
                    return false;
                }
            }

            //read GIS data and add / update / merge
            int nTotalUpdated = 0;
            // pDataDict is the shared working set for the row loop and the merge: each key is an
            // asset ID and each value is a Pattern, Curve or TimeSeries object of the current
            // branch.
            Dictionary<string, object> pDataDict = null;
            // In update mode, header types start from the model's own dictionary, so rows can only
            // edit IDs already in the model. The switches fill it only for Pattern and Curve
            // (water) and WPattern, WCurve and WTimeseries (SWMM).
            if (pImportSettings.UpdateExisting &&
                IsAdditionalHeaderType(pRegInfo.IsWater(), pImportSettings.AssetType))
            {
                if (pRegInfo.IsWater())
                {
                    switch (pImportSettings.AssetType)
                    {
                        case Core.Common.AssetType.Pattern: pDataDict = pWaterModelInfo.GetPatternDictionary(); break;
                        case Core.Common.AssetType.Curve: pDataDict = pWaterModelInfo.GetCurveDictionary(); break;
                    }
                }
                else
                {
                    switch (pImportSettings.AssetType)
                    {
                        case Core.Common.AssetType.WPattern: pDataDict = pSWMMModelInfo.GetPatternDictionary(); break;
                        case Core.Common.AssetType.WCurve: pDataDict = pSWMMModelInfo.GetCurveDictionary(); break;
                        case Core.Common.AssetType.WTimeseries: pDataDict = pSWMMModelInfo.GetTimeSeriesDictionary(); break;
                    }
                }
            }
            else
            {
                // In add mode, and for value-row types, the dictionary starts empty, so an ID
                // counts as existing only after an earlier row of this import has created it.
                pDataDict = new Dictionary<string, object>();
            }

            await QueuedTask.Run(async () =>
            {
                // A zero count (the standalone-table path, or an empty selection count) is raised
                // to 1 so the percentage below never divides by zero.
                if (nTotal <= 0) nTotal = 1;
                // Adds one percent of headroom to the total. With 500 rows, nTotal becomes 505,
                // and the last row reports 100 * 499 / 505 = 98 percent, so the loop never reports
                // 100 itself.
                nTotal += nTotal / 100;
                if (pStatusInfo != null)
                    pStatusInfo.NumberToCompute = nTotal;
                int nCounter = 0;
                // The loop, like the setup above, runs on the main CIM thread because MoveNext and
                // Current read from the ArcGIS cursor.
                while (pGISCursor.MoveNext())
                {
                    if (pStatusInfo != null)
                    {
                        // Cancellation is checked before each row. Leaving the lambda here also
                        // skips the merge step at its end, so objects built so far are not added
                        // to the model's lists.
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            return;
                        }

                        // Integer arithmetic: with nTotal 505, row 250 gives 100 * 250 / 505 = 49.
                        var percentComplete = 100 * nCounter / nTotal;
                        // Progress is reported only when the whole percentage rises, so at most
                        // one report is made per percentage point however many rows there are.
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }

                        // nCounter only advances when a status object exists, since it is used for
                        // nothing but the percentage.
                        nCounter++;
                    }

                    Row pRow = pGISCursor.Current;
                    // The asset ID is read by the column index found earlier; DBObj2Str turns the
                    // raw field value into a string.
                    string sAssetID = pRow[nIDFieldIndex].DBObj2Str();
                    // Rows with an empty ID are skipped before any object is touched and are not
                    // counted in the total.
                    if (string.IsNullOrEmpty(sAssetID))
                        continue;

                    // bRecExist is taken before this row inserts anything, so it tells whether the
                    // ID came from the model (update mode) or from an earlier row of this import.
                    bool bRecExist = pDataDict.ContainsKey(sAssetID);
                    object pObj = null;
                    string sDescript = "";
                    // These defaults are what gets stored when a value column is not mapped: a
                    // missing Multiplier appends 0, and a missing X or Y gives 0 for that
                    // coordinate.
                    float rValue = 0;
                    float rX = 0, rY = 0;

                    if (pRegInfo.IsWater())
                    {
                        switch (pImportSettings.AssetType)
                        {
                            case Core.Common.AssetType.Pattern:
                                // In update mode an unknown ID is reported once per row and
                                // skipped, so a source with three rows for a missing pattern
                                // produces three messages and adds nothing.
                                if (pImportSettings.UpdateExisting && !bRecExist)
                                {
                                    ServiceModule.ShowMsg("Pattern " + sAssetID + " doesn't exist.", Core.Common.MessageCategory.Error);
                                    continue;
                                }
                                // When Description is not mapped, sDescript stays empty, and an
                                // existing object matched here keeps its description.
                                if (pTwinMapping.ContainsKey("Description"))
                                {
                                    sDescript = pRow[pTwinMapping["Description"]].DBObj2Str();
                                }
                                // Existing entries keep their object and only get the mapped
                                // description; new IDs get a fresh pattern whose description is
                                // empty when no Description mapping exists.
                                if (pDataDict.ContainsKey(sAssetID))
                                {
                                    pObj = pDataDict[sAssetID];
                                    if (pTwinMapping.ContainsKey("Description"))
                                        ((Core.Water.Pattern)pObj).Description = sDescript;
                                }
                                else
                                {
                                    pObj = new Core.Water.Pattern { ID = sAssetID, Description = sDescript };
                                    pDataDict[sAssetID] = pObj;
                                }
                                break;
                            case Core.Common.AssetType.PatternDefinition:
                                // Value rows never check UpdateExisting here; an ID new to the
                                // dictionary always gets a fresh pattern, and the merge step
                                // decides whether it reaches the model.
                                if (bRecExist)
                                {
                                    pObj = pDataDict[sAssetID];
                                }
                                else
                                {
                                    pObj = new Core.Water.Pattern { ID = sAssetID };
                                    pDataDict[sAssetID] = pObj;
                                }
                                Core.Water.Pattern pPattern = (Core.Water.Pattern)pObj;
                                if (pTwinMapping.ContainsKey("Multiplier"))
                                {
                                    rValue = pRow[pTwinMapping["Multiplier"]].DBObj2Float();
                                }
                                // Each row appends one multiplier, so rows for the same ID
                                // accumulate in cursor order. For example, three rows for P1 with
                                // 1.0, 1.2 and 0.8 make three AddPoint calls on one object.
                                pPattern.AddPoint(rValue);
                                break;
                            case Core.Common.AssetType.Curve:
                                // Same rule as for patterns: in update mode a curve header must
                                // already be in the model's curve dictionary.
                                if (pImportSettings.UpdateExisting && !bRecExist)
                                {
                                    ServiceModule.ShowMsg("Curve " + sAssetID + " doesn't exist.", Core.Common.MessageCategory.Error);
                                    continue;
                                }
                                if (pTwinMapping.ContainsKey("Description"))
                                {
                                    sDescript = pRow[pTwinMapping["Description"]].DBObj2Str();
                                }
                                // An existing curve keeps its description unless Description is
                                // mapped; a new curve takes the mapped value or an empty string.
                                if (pDataDict.ContainsKey(sAssetID))
                                {
                                    pObj = pDataDict[sAssetID];
                                    if (pTwinMapping.ContainsKey("Description"))
                                        ((Core.Water.Curve)pObj).Description = sDescript;
                                }
                                else
                                {
                                    pObj = new Core.Water.Curve { ID = sAssetID, Description = sDescript };
                                    pDataDict[sAssetID] = pObj;
                                }
                                break;
                            case Core.Common.AssetType.CurveValue:
                                // Curve points are grouped by ID in the same way as pattern
                                // multipliers, one point per row in cursor order.
                                if (bRecExist)
                                {
                                    pObj = pDataDict[sAssetID];
                                }
                                else
                                {
                                    pObj = new Core.Water.Curve { ID = sAssetID };
                                    pDataDict[sAssetID] = pObj;
                                }
                                Core.Water.Curve pCurve = (Core.Water.Curve)pObj;
                                if (pTwinMapping.ContainsKey("X"))
                                {
                                    rX = pRow[pTwinMapping["X"]].DBObj2Float();
                                }
                                if (pTwinMapping.ContainsKey("Y"))
                                {
                                    rY = pRow[pTwinMapping["Y"]].DBObj2Float();
                                }
                                // X and Y are read independently, so mapping only Y yields points
                                // with X = 0.
                                pCurve.AddPoint(rX, rY);
                                break;
                        }
                    }
                    else
                    {

                        // Type codes are reset for every row so a value from a previous row cannot
                        // leak into a row that lacks the mapping.
                        int nType = 0;
                        int nPumpType = 0;
                        switch (pImportSettings.AssetType)
                        {
                            case Core.Common.AssetType.WPattern:
                                // SWMM patterns follow the water rule: in update mode an ID
                                // missing from the model's pattern dictionary is reported and
                                // skipped.
                                if (pImportSettings.UpdateExisting && !bRecExist)
                                {
                                    ServiceModule.ShowMsg("Pattern " + sAssetID + " doesn't exist.", Core.Common.MessageCategory.Error);
                                    continue;
                                }
                                if (pTwinMapping.ContainsKey("Description"))
                                {
                                    sDescript = pRow[pTwinMapping["Description"]].DBObj2Str();
                                }
                                if (pTwinMapping.ContainsKey("Type"))
                                {
                                    // The type column is read as an integer and cast straight to
                                    // PatternFormat, so an unmapped type gives the enum member
                                    // with value 0.
                                    nType = pRow[pTwinMapping["Type"]].DBObj2Int();
                                }
                                // For an existing pattern, only mapped attributes are overwritten;
                                // a new pattern takes the read values or the zero defaults.
                                if (pDataDict.ContainsKey(sAssetID))
                                {
                                    pObj = pDataDict[sAssetID];
                                    if (pTwinMapping.ContainsKey("Description"))
                                        ((Pattern)pObj).Description = sDescript;
                                    if (pTwinMapping.ContainsKey("Type"))
                                        ((Pattern)pObj).Type = (PatternFormat)nType;
                                }
                                else
                                {
                                    pObj = new Pattern { AssetId = sAssetID, Description = sDescript, Type = (PatternFormat)nType };
                                    pDataDict[sAssetID] = pObj;
                                }
                                break;
                            case Core.Common.AssetType.WPatternDefinition:
                                // SWMM pattern definitions ignore UpdateExisting here as the water
                                // ones do; unknown IDs are filtered only in the merge step.
                                if (bRecExist)
                                {
                                    pObj = pDataDict[sAssetID];
                                }
                                else
                                {
                                    pObj = new Pattern { AssetId = sAssetID };
                                    pDataDict[sAssetID] = pObj;
                                }
                                Pattern pPattern = (Pattern)pObj;
                                if (pTwinMapping.ContainsKey("Multiplier"))
                                {
                                    rValue = pRow[pTwinMapping["Multiplier"]].DBObj2Float();
                                }
                                // One multiplier per row is appended to the pattern for this ID, 0
                                // when Multiplier is unmapped.
                                pPattern.AddPoint(rValue);
                                break;
                            case Core.Common.AssetType.WCurve:
                                // In update mode a SWMM curve header must already exist in the
                                // model's curve dictionary; otherwise the row is reported and
                                // skipped.
                                if (pImportSettings.UpdateExisting && !bRecExist)
                                {
                                    ServiceModule.ShowMsg("Curve " + sAssetID + " doesn't exist.", Core.Common.MessageCategory.Error);
                                    continue;
                                }
                                if (pTwinMapping.ContainsKey("Description"))
                                {
                                    sDescript = pRow[pTwinMapping["Description"]].DBObj2Str();
                                }
                                if (pTwinMapping.ContainsKey("Type"))
                                {
                                    nType = pRow[pTwinMapping["Type"]].DBObj2Int();
                                }
                                // PumpType is read separately from Type, and both are integer
                                // codes cast to their enums, so each defaults to the value-0
                                // member when unmapped.
                                if (pTwinMapping.ContainsKey("PumpType"))
                                {
                                    nPumpType = pRow[pTwinMapping["PumpType"]].DBObj2Int();
                                }
                                // Existing curves change only the mapped attributes; new curves
                                // take all three values, unmapped ones at 0.
                                if (pDataDict.ContainsKey(sAssetID))
                                {
                                    pObj = pDataDict[sAssetID];
                                    if (pTwinMapping.ContainsKey("Description"))
                                        ((Curve)pObj).Description = sDescript;
                                    if (pTwinMapping.ContainsKey("Type"))
                                        ((Curve)pObj).Type = (CurveType)nType;
                                    if (pTwinMapping.ContainsKey("PumpType"))
                                        ((Curve)pObj).PumpType = (PumpCurveType)nPumpType;
                                }
                                else
                                {
                                    pObj = new Curve { AssetId = sAssetID, Description = sDescript, Type = (CurveType)nType, PumpType = (PumpCurveType)nPumpType };
                                    pDataDict[sAssetID] = pObj;
                                }
                                break;
                            case Core.Common.AssetType.WCurveValue:
                                // Curve value rows share one object per ID, so several rows with
                                // the same ID build one curve point by point.
                                if (bRecExist)
                                {
                                    pObj = pDataDict[sAssetID];
                                }
                                else
                                {
                                    pObj = new Curve { AssetId = sAssetID };
                                    pDataDict[sAssetID] = pObj;
                                }
                                Curve pCurve = (Curve)pObj;
                                if (pTwinMapping.ContainsKey("X"))
                                {
                                    rX = pRow[pTwinMapping["X"]].DBObj2Float();
                                }
                                if (pTwinMapping.ContainsKey("Y"))
                                {
                                    rY = pRow[pTwinMapping["Y"]].DBObj2Float();
                                }
                                // Unmapped X or Y columns leave that coordinate at 0 for every
                                // point.
                                pCurve.AddPoint(rX, rY);
                                break;
                            case Core.Common.AssetType.WTimeseries:
                                // In update mode a time series must already be in the model's
                                // time-series dictionary, or the row is reported and skipped.
                                if (pImportSettings.UpdateExisting && !bRecExist)
                                {
                                    ServiceModule.ShowMsg("Timeseries " + sAssetID + " doesn't exist.", Core.Common.MessageCategory.Error);
                                    continue;
                                }
                                // When File or UseFile is not mapped, an existing time series keeps
                                // its value.
                                string sFile = "";
                                bool bUseFile = false;
                                // A missing File mapping leaves sFile empty and a missing UseFile
                                // mapping leaves bUseFile false, which is what a new series
                                // receives.
                                if (pTwinMapping.ContainsKey("File"))
                                {
                                    sFile = pRow[pTwinMapping["File"]].DBObj2Str();
                                }
                                if (pTwinMapping.ContainsKey("UseFile"))
                                {
                                    bUseFile = pRow[pTwinMapping["UseFile"]].DBObj2Bool();
                                }
                                // Existing series change File and UseFile only when each one is
                                // mapped; new series are created with the values read above.
                                if (pDataDict.ContainsKey(sAssetID))
                                {
                                    pObj = pDataDict[sAssetID];
                                    if (pTwinMapping.ContainsKey("File"))
                                        ((TimeSeries)pObj).File = sFile;
                                    if (pTwinMapping.ContainsKey("UseFile"))
                                        ((TimeSeries)pObj).UseFile = bUseFile;
                                }
                                else
                                {
                                    pObj = new TimeSeries { AssetId = sAssetID, File = sFile, UseFile = bUseFile };
                                    pDataDict[sAssetID] = pObj;
                                }
                                break;
                            case Core.Common.AssetType.WTimeseriesValue:
                                // Time-series value rows are grouped by ID like the other value
                                // types, so every row adds one point to its series.
                                if (bRecExist)
                                {
                                    pObj = pDataDict[sAssetID];
                                }
                                else
                                {
                                    pObj = new TimeSeries { AssetId = sAssetID };
                                    pDataDict[sAssetID] = pObj;
                                }
                                TimeSeries pTS = (TimeSeries)pObj;
                                string sDate = "";
                                string sTime = "";
                                string sValue = "";
                                if (pTwinMapping.ContainsKey("Date"))
                                {
                                    sDate = pRow[pTwinMapping["Date"]].DBObj2Str();
                                    // When only Date is mapped and the value contains a space, the
                                    // combined text is split at the space with GetFirstToken and
                                    // TrimFirstToken to fill both sDate and sTime.
                                    if (!string.IsNullOrEmpty(sDate) && !pTwinMapping.ContainsKey("Time") &&
                                        sDate.IndexOf(" ") >=0)
                                    {
                                        string sDateTime = sDate;
                                        sDate = sDateTime.GetFirstToken(" ");
                                        sTime = sDateTime.TrimFirstToken(" ");
                                    }
                                }
                                // If Time is also mapped, it is read directly and replaces any
                                // time taken from the Date text; it is split the same way only
                                // when Date is not mapped.
                                if (pTwinMapping.ContainsKey("Time"))
                                {
                                    sTime = pRow[pTwinMapping["Time"]].DBObj2Str();
                                    if (!string.IsNullOrEmpty(sTime) && !pTwinMapping.ContainsKey("Date") &&
                                        sTime.IndexOf(" ") >= 0)
                                    {
                                        string sDateTime = sTime;
                                        sDate = sDateTime.GetFirstToken(" ");
                                        sTime = sDateTime.TrimFirstToken(" ");
                                    }
                                }
                                if (pTwinMapping.ContainsKey("Value"))
                                    sValue = pRow[pTwinMapping["Value"]].DBObj2Float().ToString();
                                // ConvertToDate runs on a non-empty date whenever sTime contains
                                // no "/"; an empty sTime also passes this test, because IndexOf
                                // then returns -1.
                                if (!string.IsNullOrEmpty(sDate) && sTime.IndexOf("/") < 0)
                                {
                                    sDate = sDate.ConvertToDate();
                                }
                                // Date, time and value are passed as strings, in that order, for
                                // one point of the series.
                                pTS.AddPoint(sDate, sTime, sValue);
                                break;
                        }
                    }
                    // The count is of processed rows, not of distinct objects: three value rows
                    // for one pattern add 3. Skipped rows (empty ID or unknown in update mode) are
                    // not counted.
                    nTotalUpdated++;

                    pObj = null;
                }

                // The merge runs only when the loop finished without cancellation, and it picks
                // one branch by model kind and asset type. Header types add new objects only;
                // value types replace point lists.
                if (pRegInfo.IsWater())
                {
                    if (pImportSettings.AssetType == Core.Common.AssetType.Pattern)
                    {
                        // In update mode the header edits were made on the entries from the
                        // model's own pattern dictionary, and nothing is added here.
                        if (!pImportSettings.UpdateExisting)
                        {
                            Dictionary<string, object> pPatternDict = pWaterModelInfo.GetPatternDictionary();
                            foreach (KeyValuePair<string, object> pInfo in pDataDict)
                            {
                                // In add mode an ID already in the model is dropped, so its
                                // description from the source is not applied to the model's
                                // pattern.
                                if (pPatternDict.ContainsKey(pInfo.Key))
                                    continue;
                                // The model's pattern list may be null on an empty model and is
                                // created only when something is about to be added.
                                if (pWaterModelInfo.Patterns == null) pWaterModelInfo.Patterns = new List<Core.Water.Pattern>();
                                pWaterModelInfo.Patterns.Add((Core.Water.Pattern)pInfo.Value);
                            }
                        }
                    }
                    else if (pImportSettings.AssetType == Core.Common.AssetType.PatternDefinition)
                    {
                        if (pWaterModelInfo.Patterns == null) pWaterModelInfo.Patterns = new List<Core.Water.Pattern>();
                        foreach (KeyValuePair<string, object> pInfo in pDataDict)
                        {
                            // Each imported ID is matched against the model's list by ID with a
                            // linear search, and the first match wins.
                            Core.Water.Pattern pPattern = pWaterModelInfo.Patterns.FirstOrDefault(p => p.ID == pInfo.Key);
                            if (pPattern != null)
                            {
                                // Values is assigned, not appended: a model pattern with 24 values
                                // that gets 3 imported rows ends with the 3 imported values only.
                                pPattern.Values = ((Core.Water.Pattern)pInfo.Value).Values;
                            }
                            else
                            {
                                // In update mode, value rows for IDs not in the model are dropped.
                                // In add mode they become new patterns with only an ID and values.
                                if (pImportSettings.UpdateExisting) continue;
                                pWaterModelInfo.Patterns.Add((Core.Water.Pattern)pInfo.Value);
                            }
                        }
                    }
                    else if (pImportSettings.AssetType == Core.Common.AssetType.Curve)
                    {
                        // As with pattern headers, curve updates were already applied to the
                        // dictionary entries, so only add mode touches the list.
                        if (!pImportSettings.UpdateExisting)
                        {
                            Dictionary<string, object> pCurveDict = pWaterModelInfo.GetCurveDictionary();
                            foreach (KeyValuePair<string, object> pInfo in pDataDict)
                            {
                                // Curves whose ID is already in the model are skipped in add mode,
                                // leaving the model's existing curve unchanged.
                                if (pCurveDict.ContainsKey(pInfo.Key))
                                    continue;
                                if (pWaterModelInfo.Curves == null) pWaterModelInfo.Curves = new List<Core.Water.Curve>();
                                pWaterModelInfo.Curves.Add((Core.Water.Curve)pInfo.Value);
                            }
                        }
                    }
                    else if (pImportSettings.AssetType == Core.Common.AssetType.CurveValue)
                    {
                        // The curve list is created before the search so FirstOrDefault is never
                        // called on null.
                        if (pWaterModelInfo.Curves == null) pWaterModelInfo.Curves = new List<Core.Water.Curve>();
                        foreach (KeyValuePair<string, object> pInfo in pDataDict)
                        {
                            Core.Water.Curve pCurve = pWaterModelInfo.Curves.FirstOrDefault(p => p.ID == pInfo.Key);
                            if (pCurve != null)
                            {
                                // The model curve's Values is replaced by the imported points, not
                                // merged with the points it already had.
                                pCurve.Values = ((Core.Water.Curve)pInfo.Value).Values;
                            }
                            else
                            {
                                // Unknown curve IDs are dropped in update mode and appended as new
                                // curves in add mode.
                                if (pImportSettings.UpdateExisting) continue;
                                pWaterModelInfo.Curves.Add((Core.Water.Curve)pInfo.Value);
                            }
                        }
                    }
                }
                else
                {
                    // The SWMM merge mirrors the water one but matches by AssetId and also covers
                    // time-series headers and values.
                    if (pImportSettings.AssetType == Core.Common.AssetType.WPattern)
                    {
                        if (!pImportSettings.UpdateExisting)
                        {
                            Dictionary<string, object> pPatternDict = pSWMMModelInfo.GetPatternDictionary();
                            foreach (KeyValuePair<string, object> pInfo in pDataDict)
                            {
                                // Only new IDs are appended; existing SWMM patterns keep their
                                // model state in add mode.
                                if (pPatternDict.ContainsKey(pInfo.Key))
                                    continue;
                                if (pSWMMModelInfo.Patterns == null) pSWMMModelInfo.Patterns = new List<Editor.SWMM.Pattern>();
                                pSWMMModelInfo.Patterns.Add((Editor.SWMM.Pattern)pInfo.Value);
                            }
                        }
                    }
                    else if (pImportSettings.AssetType == Core.Common.AssetType.WPatternDefinition)
                    {
                        if (pSWMMModelInfo.Patterns == null) pSWMMModelInfo.Patterns = new List<Editor.SWMM.Pattern>();
                        foreach (KeyValuePair<string, object> pInfo in pDataDict)
                        {
                            // Imported pattern values are matched to model patterns by AssetId,
                            // and the first match gets them.
                            Pattern pPattern = pSWMMModelInfo.Patterns.FirstOrDefault(p => p.AssetId == pInfo.Key);
                            if (pPattern != null)
                            {
                                // The whole multiplier list is swapped for the imported one.
                                pPattern.Values = ((Pattern)pInfo.Value).Values;
                            }
                            else
                            {
                                // In update mode a pattern ID missing from the model is ignored;
                                // in add mode its imported object is appended.
                                if (pImportSettings.UpdateExisting) continue;
                                pSWMMModelInfo.Patterns.Add((Pattern)pInfo.Value);
                            }
                        }
                    }
                    else if (pImportSettings.AssetType == Core.Common.AssetType.WCurve)
                    {
                        if (!pImportSettings.UpdateExisting)
                        {
                            // In add mode curves are looked up in the model's curve dictionary so
                            // duplicates by ID are not appended.
                            Dictionary<string, object> pCurveDict = pSWMMModelInfo.GetCurveDictionary();
                            foreach (KeyValuePair<string, object> pInfo in pDataDict)
                            {
                                if (pCurveDict.ContainsKey(pInfo.Key))
                                    continue;
                                if (pSWMMModelInfo.Curves == null) pSWMMModelInfo.Curves = new List<Editor.SWMM.Curve>();
                                pSWMMModelInfo.Curves.Add((Editor.SWMM.Curve)pInfo.Value);
                            }
                        }
                    }
                    else if (pImportSettings.AssetType == Core.Common.AssetType.WCurveValue)
                    {
                        if (pSWMMModelInfo.Curves == null) pSWMMModelInfo.Curves = new List<Editor.SWMM.Curve>();
                        foreach (KeyValuePair<string, object> pInfo in pDataDict)
                        {
                            Curve pCurve = pSWMMModelInfo.Curves.FirstOrDefault(p => p.AssetId == pInfo.Key);
                            if (pCurve != null)
                            {
                                // The imported point list replaces the model curve's values
                                // entirely.
                                pCurve.Values = ((Curve)pInfo.Value).Values;
                            }
                            else
                            {
                                // Update mode drops curve IDs the model does not have; add mode
                                // appends them as new curves.
                                if (pImportSettings.UpdateExisting) continue;
                                pSWMMModelInfo.Curves.Add((Curve)pInfo.Value);
                            }
                        }
                    }
                    else if (pImportSettings.AssetType == Core.Common.AssetType.WTimeseries)
                    {
                        if (!pImportSettings.UpdateExisting)
                        {
                            // New time-series headers are appended only when the model's
                            // time-series dictionary lacks their ID.
                            Dictionary<string, object> pTSDict = pSWMMModelInfo.GetTimeSeriesDictionary();
                            foreach (KeyValuePair<string, object> pInfo in pDataDict)
                            {
                                if (pTSDict.ContainsKey(pInfo.Key))
                                    continue;
                                // The time-series list is created lazily, only when the first new
                                // series is about to be added.
                                if (pSWMMModelInfo.TimeSeries == null) pSWMMModelInfo.TimeSeries = new List<Editor.SWMM.TimeSeries>();
                                pSWMMModelInfo.TimeSeries.Add((Editor.SWMM.TimeSeries)pInfo.Value);
                            }
                        }
                    }
                    else if (pImportSettings.AssetType == Core.Common.AssetType.WTimeseriesValue)
                    {
                        if (pSWMMModelInfo.TimeSeries == null) pSWMMModelInfo.TimeSeries = new List<Editor.SWMM.TimeSeries>();
                        foreach (KeyValuePair<string, object> pInfo in pDataDict)
                        {
                            // Series are matched by AssetId with a linear search of the model's
                            // list.
                            Editor.SWMM.TimeSeries pTimeSeries = pSWMMModelInfo.TimeSeries.FirstOrDefault(p => p.AssetId == pInfo.Key);
                            if (pTimeSeries != null)
                            {
                                // The matched series gets the imported values in place of its old
                                // ones, so re-importing the same rows replaces them rather than
                                // duplicating them.
                                pTimeSeries.Values = ((Editor.SWMM.TimeSeries)pInfo.Value).Values;
                            }
                            else
                            {
                                // Unmatched series are dropped in update mode and appended with
                                // their imported points in add mode.
                                if (pImportSettings.UpdateExisting) continue;
                                pSWMMModelInfo.TimeSeries.Add((Editor.SWMM.TimeSeries)pInfo.Value);
                            }
                        }
                    }
                }
            });

            // The reported number is the processed row count from the loop, not the number of
            // objects added or changed in the model.
            ServiceModule.ShowMsg("Total imported records: " + nTotalUpdated.ToString(), Core.Common.MessageCategory.Error, null);
            // Returns true once the data source was read, including when the loop was cancelled
            // and the merge step was skipped.
            return true;
        }
        #endregion
    }
}
