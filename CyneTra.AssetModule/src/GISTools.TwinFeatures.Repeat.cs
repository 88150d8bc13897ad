/*
 * Exports model results and predictions into feature classes of a geodatabase.
 * CreateTwinFeaturesAsync takes the water or the sewer branch based on the asset registry. It
 * reads the active time step and the selection state before entering QueuedTask, then walks each
 * asset type's "<type>_Output" class and passes it to a per-type writer.
 * CreateFailurePredictFeaturesAsync matches asset-layer features by ID against the ML prediction
 * dictionary and rewrites the PipeFailurePrediction class with one row per match.
 * GetRiskDictionary indexes risk results by asset ID, either as stored or with unweighted LOF and
 * COF.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule.Risk;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using TelraTec.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static CyneTra.AssetModule.LayerWrapper;


namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// Exports results for the active time step into the per-type output classes. Both branches
        /// return true whether or not any output class was found or written.
        /// </summary>
        public static async Task<bool> CreateTwinFeaturesAsync(ArcGIS.Core.Data.Geodatabase geodatabase)
        {
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            // Water networks take this branch; any other registry is handled as a sewer (SWMM)
            // model.
            if (regInfo.IsWater())
            {
                WaterModelInfo pWaterModel = ModelService.GetInstance().ModelInfo;
                int nHydTimeStep = pWaterModel.OptionTime.GetHydraulicTimeStep();
                int nTimeStepCount = ModelWrapper.GetTimeStepCount();
                bool bApplySelection = await AssetModule.HasSelectionAsync(AssetIDType.All);
                int nTimeStep = 0;
                // The active step is read through the WPF dispatcher, on the UI thread. It is
                // captured in nTimeStep before the QueuedTask starts, so the worker loop uses one
                // fixed step for every asset type.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    nTimeStep = ModelWrapper.GetActiveTimeStep();
                });
                Dictionary<string, string> pNodeZoneDict = null;
                Dictionary<string, string> pLinkZoneDict = null;
                // Without PZA info both zone dictionaries stay null and are passed to the water
                // writer as null.
                PZAInfo pPZAInfo = AssetService.GetInstance().GetPZAInfo();
                if (pPZAInfo != null)
                {
                    pNodeZoneDict = pPZAInfo.GetNodeZoneDictionary();
                    pLinkZoneDict = pPZAInfo.GetLinkZoneDictionary();
                }
                await QueuedTask.Run(async () =>
                {
                    // The loop counts the enum down from Valve to Junction, so it relies on
                    // Junction having the lower value. Every enum value between the two is visited
                    // in turn.
                    for (WaterAssetType type = WaterAssetType.Valve; type >= WaterAssetType.Junction; type--)
                    {
                        FeatureClass pFeatureClass = null;
                        try
                        {
                            // The class name is the enum text plus "_Output", for example
                            // "Valve_Output".
                            pFeatureClass = geodatabase.OpenDataset<FeatureClass>(type.ToString() + "_Output");
                        }
                        catch (ArcGIS.Core.Data.Exceptions.GeodatabaseException)
                        {
                        }
                        // A GeodatabaseException from opening the class is swallowed above and
                        // leaves null. A type with no output class is therefore skipped, and the
                        // remaining types are still processed.
                        if (pFeatureClass == null) continue;
                        // The call is awaited, so each type finishes before the next class
                        // is opened.
                        await CreateWaterTwinFeaturesAsync(type, pFeatureClass, nTimeStep, pWaterModel, bApplySelection, 2, 2, pNodeZoneDict, pLinkZoneDict);
                    }
                });
            }
            else
            {
                SWMMModelInfo pSWMMModel = ModelService.GetInstance().SWMMModelInfo;
                int nTimeStepCount = ModelWrapper.GetTimeStepCount();
                bool bApplySelection = await AssetModule.HasSelectionAsync(AssetIDType.All);
                int nTimeStep = 0;
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    nTimeStep = ModelWrapper.GetActiveTimeStep();
                });
                // Default reporting step in seconds (one hour). It is handed to
                // ReadSWMMOutputTimeInfo by reference, together with the start time and the step
                // count.
                long nHydTimeStep = 3600;
                double rStartTime = 0;
                double rStepInDay = 0;
                string sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
                long nTotalStep = 0;
                string sErroMessage = "";
                // The result of this call only selects an empty block. Whatever the call leaves in
                // the ref arguments is used whether or not it succeeds.
                if (!AssetModule.ReadSWMMOutputTimeInfo(sScenario, ref rStartTime, ref nHydTimeStep, ref nTotalStep, ref sErroMessage, true))
                {
                }
                // Converts the step from seconds to days. The 86400.0 literal forces
                // floating-point division, because the long 3600 / 86400 would give 0. With 3600 s
                // the result is about 0.041667 day.
                rStepInDay = (double)(nHydTimeStep / 86400.0);
                // Absolute time of the active step, in days. With a start of 45000.0, a 3600 s
                // step and nTimeStep 6, rDate = 45000.0 + 0.041667 * 6 = 45000.25, six hours after
                // the start.
                double rDate = rStartTime + rStepInDay * nTimeStep;
                // Computed once, outside the loop, so every sewer type is written for the same
                // instant.
                string sTime = SWMMModelInfo.GetSWMMTime(rDate);
                await QueuedTask.Run(async () =>
                {
                    // Same countdown pattern as the water loop, here from Weir down to Junction.
                    for (SewerAssetType type = SewerAssetType.Weir; type >= SewerAssetType.Junction; type--)
                    {
                        FeatureClass pFeatureClass = null;
                        try
                        {
                            pFeatureClass = geodatabase.OpenDataset<FeatureClass>(type.ToString() + "_Output");
                        }
                        catch (ArcGIS.Core.Data.Exceptions.GeodatabaseException)
                        {
                        }
                        if (pFeatureClass == null) continue;
                        // Also awaited. Sewer results are keyed by the formatted SWMM time
                        // string, not by the step index.
                        await CreateSewerTwinFeaturesAsync(type, pFeatureClass, sTime, pSWMMModel, bApplySelection, 2, 2, 2, true, true, null);
                    }
                });
            }
            return true;
        }


        /// <summary>
        /// Writes ML failure predictions onto copies of asset features. It returns false with a
        /// warning when inputs are missing, and false with no message when selection mode finds
        /// nothing selected on this layer. Otherwise it returns true, including after an exception
        /// while writing.
        /// </summary>
        public static async Task<bool> CreateFailurePredictFeaturesAsync(ArcGIS.Core.Data.Geodatabase geodatabase)
        {
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            Dictionary<string, ModelResult> pPipeList = AssetService.GetInstance().GetMLPredictionDictionary();
            // The dictionary needs at least two entries to count. A dictionary with a single entry
            // gets the same "empty" warning as a null one.
            bool bHasPipes = pPipeList != null && pPipeList.Count > 1;
            if (!bHasPipes)
            {
                ServiceModule.ShowMsg("AI/ML results are empty.", MessageCategory.Warning);
                return false;
            }

            // The pipe asset type is the default; a FailurePredictionInfo, when present, overrides
            // it.
            int nAssetType = regInfo.GetPipeAssetType();
            if (regInfo.FailurePredictionInfo != null)
            {
                nAssetType = regInfo.FailurePredictionInfo.AssetType;
            }
            bool bApplySelection = await AssetModule.HasSelectionAsync(AssetIDType.All);
            string sAssetType = regInfo.GetAssetTypeName(nAssetType);
            FeatureLayer pAssetLayer = AssetModule.GetAssetLayer(nAssetType);
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find " + sAssetType + " layer.", MessageCategory.Warning);
                return false;
            }
            // The ID field name comes from the layer mapping of the chosen type; a negative index
            // means the layer lacks that field.
            int nAssetIDField = await pAssetLayer.FindFieldAsync(regInfo.LayerMappingInfo(nAssetType).IDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find " + sAssetType + " asset ID field.", MessageCategory.Warning);
                return false;
            }
            RowCursor pAssetCursor = null;
            // When selection mode is on, only the selected features of this layer are exported. A
            // null or empty selection ends the method with false and no message.
            if (bApplySelection)
            {
                Selection pSelection = await pAssetLayer.GetSelection();
                if (pSelection == null) return false;
                if (await pSelection.GetCount() < 1) return false;
                pAssetCursor = await pSelection.Search(true);
            }
            else
            {
                pAssetCursor = await pAssetLayer.Search();
            }
            if (pAssetCursor == null)
            {
                ServiceModule.ShowMsg(sAssetType + " layer is empty or invalid.", MessageCategory.Warning);
                return false;
            }
            int nTotal = 0;
            try
            {
                // nTotal is captured by the lambda and updated inside the worker, then read after
                // the await for the summary message.
                await QueuedTask.Run(async () =>
                {
                    FeatureClass pFeatureClass = geodatabase.OpenDataset<FeatureClass>("PipeFailurePrediction");
                    if (pFeatureClass == null) return;
                    // An empty QueryFilter matches every row. The class is cleared, so afterwards
                    // it holds only this run's output.
                    pFeatureClass.DeleteRows(new QueryFilter()); // remove old records first.
                    using (var insertCursor = pFeatureClass.CreateInsertCursor())
                    {
                        // One row buffer is reused for every insert. Each field below is assigned
                        // on every pass, so no value carries over from the previous asset.
                        using (var rowBuffer = pFeatureClass.CreateRowBuffer())
                        {
                            while (pAssetCursor.MoveNext())
                            {
                                Feature pFeature = (Feature)pAssetCursor.Current;
                                string sAssetId = StringHandling.DBObj2Str(pFeature[nAssetIDField]);
                                if (string.IsNullOrEmpty(sAssetId)) continue; //must have an assetId
                                // A feature whose ID is absent from the dictionary, or maps to a
                                // null result, produces no row.
                                if (!pPipeList.ContainsKey(sAssetId))
                                {
                                    continue;
                                }
                                ModelResult pPredictItem = pPipeList[sAssetId];
                                if (pPredictItem == null)
                                {
                                    continue;
                                }
                                //assign values..
                                rowBuffer["Shape"] = DisableZAware(pFeature.GetShape());
                                rowBuffer["AssetId"] = pPredictItem.AssetId;
                                rowBuffer["AssetAge"] = pPredictItem.AssetAge;
                                rowBuffer["Label"] = pPredictItem.Label;
                                rowBuffer["Prediction"] = pPredictItem.Prediction;
                                rowBuffer["Score"] = pPredictItem.Score;
                                rowBuffer["Prediction1"] = pPredictItem.Prediction1;
                                rowBuffer["Prediction2"] = pPredictItem.Prediction2;
                                rowBuffer["Prediction3"] = pPredictItem.Prediction3;
                                rowBuffer["Prediction4"] = pPredictItem.Prediction4;
                                rowBuffer["Prediction5"] = pPredictItem.Prediction5;
                                rowBuffer["Prediction6"] = pPredictItem.Prediction6;
                                rowBuffer["Prediction7"] = pPredictItem.Prediction7;
                                rowBuffer["Prediction8"] = pPredictItem.Prediction8;
                                rowBuffer["Prediction9"] = pPredictItem.Prediction9;
                                rowBuffer["Prediction10"] = pPredictItem.Prediction10;
                                rowBuffer["Prediction11"] = pPredictItem.Prediction11;
                                rowBuffer["Prediction12"] = pPredictItem.Prediction12;
                                rowBuffer["Prediction13"] = pPredictItem.Prediction13;
                                rowBuffer["Prediction14"] = pPredictItem.Prediction14;
                                rowBuffer["Prediction15"] = pPredictItem.Prediction15;
                                rowBuffer["Prediction16"] = pPredictItem.Prediction16;
                                rowBuffer["Prediction17"] = pPredictItem.Prediction17;
                                rowBuffer["Prediction18"] = pPredictItem.Prediction18;
                                rowBuffer["Prediction19"] = pPredictItem.Prediction19;
                                rowBuffer["Prediction20"] = pPredictItem.Prediction20;
                                rowBuffer["Prediction21"] = pPredictItem.Prediction21;
                                rowBuffer["Prediction22"] = pPredictItem.Prediction22;
                                rowBuffer["Prediction23"] = pPredictItem.Prediction23;
                                rowBuffer["Prediction24"] = pPredictItem.Prediction24;
                                rowBuffer["Prediction25"] = pPredictItem.Prediction25;
                                rowBuffer["Prediction26"] = pPredictItem.Prediction26;
                                rowBuffer["Prediction27"] = pPredictItem.Prediction27;
                                rowBuffer["Prediction28"] = pPredictItem.Prediction28;
                                rowBuffer["Prediction29"] = pPredictItem.Prediction29;
                                rowBuffer["Prediction30"] = pPredictItem.Prediction30;
                                rowBuffer["Score1"] = pPredictItem.Score1;
                                rowBuffer["Score2"] = pPredictItem.Score2;
                                rowBuffer["Score3"] = pPredictItem.Score3;
                                rowBuffer["Score4"] = pPredictItem.Score4;
                                rowBuffer["Score5"] = pPredictItem.Score5;
                                rowBuffer["Score6"] = pPredictItem.Score6;
                                rowBuffer["Score7"] = pPredictItem.Score7;
                                rowBuffer["Score8"] = pPredictItem.Score8;
                                rowBuffer["Score9"] = pPredictItem.Score9;
                                rowBuffer["Score10"] = pPredictItem.Score10;
                                rowBuffer["Score11"] = pPredictItem.Score11;
                                rowBuffer["Score12"] = pPredictItem.Score12;
                                rowBuffer["Score13"] = pPredictItem.Score13;
                                rowBuffer["Score14"] = pPredictItem.Score14;
                                rowBuffer["Score15"] = pPredictItem.Score15;
                                rowBuffer["Score16"] = pPredictItem.Score16;
                                rowBuffer["Score17"] = pPredictItem.Score17;
                                rowBuffer["Score18"] = pPredictItem.Score18;
                                rowBuffer["Score19"] = pPredictItem.Score19;
                                rowBuffer["Score20"] = pPredictItem.Score20;
                                rowBuffer["Score21"] = pPredictItem.Score21;
                                rowBuffer["Score22"] = pPredictItem.Score22;
                                rowBuffer["Score23"] = pPredictItem.Score23;
                                rowBuffer["Score24"] = pPredictItem.Score24;
                                rowBuffer["Score25"] = pPredictItem.Score25;
                                rowBuffer["Score26"] = pPredictItem.Score26;
                                rowBuffer["Score27"] = pPredictItem.Score27;
                                rowBuffer["Score28"] = pPredictItem.Score28;
                                rowBuffer["Score29"] = pPredictItem.Score29;
                                rowBuffer["Score30"] = pPredictItem.Score30;

                                // nTotal rises only after Insert returns, so it counts the rows
                                // handed to the cursor.
                                insertCursor.Insert(rowBuffer);
                                nTotal += 1;
                            }
                            // Flush writes the buffered inserts to the class before the cursors
                            // are disposed.
                            insertCursor.Flush();
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // An exception from opening the class or writing rows is shown as a warning, and
                // execution continues to the summary.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
            }
            // The reported count includes rows inserted before any exception, and the method still
            // returns true.
            ServiceModule.ShowMsg("Total failure prediction records exported: " + nTotal, MessageCategory.Warning);
            return true;
        }

        /// <summary>
        /// Get calculated risk records in a dictionary for referencing.
        /// </summary>
        /// <param name="bWeightedLOFCOF">If weighted LOF and COF is True, otherwise use unweighted LOF and COF.</param>
        private static Dictionary<string, RiskResult> GetRiskDictionary(int nAssetType, bool bWeightedLOFCOF = true)
        {
            // A type with no RiskInfo yields null.
            RiskInfo pRiskInfo = AssetService.GetInstance().GetRiskInfo(nAssetType);
            if (pRiskInfo == null) return null;
            List<RiskResult> pRiskResults = null;
            if (bWeightedLOFCOF)
            {
                pRiskResults = pRiskInfo.RiskResults;
            }
            else
            {
                // The unweighted path rebuilds LOFItems and COFItems immediately before
                // GetUnweightedResults is called. These assignments persist on the returned
                // RiskInfo object afterwards.
                pRiskInfo.LOFItems = RiskUtl.GetLOFCOFInfoList(true, pRiskInfo.LOFList);
                pRiskInfo.COFItems = RiskUtl.GetLOFCOFInfoList(false, pRiskInfo.COFList);
                pRiskResults = pRiskInfo.GetUnweightedResults();
            }
            // Null or empty results also give null, so callers must handle null rather than an
            // empty dictionary.
            if (pRiskResults == null || pRiskResults.Count < 1) return null;
            Dictionary<string, RiskResult> pDictionary = new Dictionary<string, RiskResult>();
            foreach (var pRiskResult in pRiskResults)
            {
                // The indexer overwrites duplicates, whereas Add would throw. Two results with
                // AssetId "P1" leave only the later one in the dictionary.
                pDictionary[pRiskResult.AssetId] = pRiskResult;
            }
            return pDictionary;
        }
    }
}
