/*
 * Turns model results and asset data into feature rows in a geodatabase. CreateTwinFeaturesAsync
 * checks whether the asset registry is water or sewer and reads the active model time step on the
 * UI dispatcher. It then moves to the ArcGIS worker thread, walks the asset types downward, opens
 * each "<type>_Output" class that exists and passes it to the water or sewer twin builder.
 * CreateFailurePredictFeaturesAsync matches ML prediction records to asset-layer features by asset
 * ID and rewrites the PipeFailurePrediction class. GetRiskDictionary turns a risk info's weighted
 * or unweighted results into a lookup keyed by asset ID.
 */
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.AssetModule.Risk;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using TelraTec.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// Both branches end by returning true, so the result does not report whether any output
        /// class was found or filled; a caller learns nothing about missing classes from it.
        /// </summary>
        public static async Task<bool> CreateTwinFeaturesAsync(ArcGIS.Core.Data.Geodatabase geodatabase)
        {
            var regInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (regInfo.IsWater())
            {
                WaterModelInfo pWaterModel = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                int nHydTimeStep = pWaterModel.OptionTime.GetHydraulicTimeStep();
                int nTimeStepCount = ModelWrapper.GetTimeStepCount();
                // The selection check is awaited here, before the work moves to the worker thread,
                // and the flag is passed unchanged to every per-type call.
                var bApplySelection = await AssetModule.HasSelectionAsync(AssetIDType.All);
                int nTimeStep = 0;
                // Dispatcher.Invoke runs synchronously on the UI thread, so nTimeStep already
                // holds the active step when the following code reads it.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    nTimeStep = ModelWrapper.GetActiveTimeStep();
                });
                // These stay null when there is no PZA info, and the nulls are passed on to every
                // CreateWaterTwinFeaturesAsync call.
                Dictionary<String, String> pNodeZoneDict = null;
                Dictionary<String, String> pLinkZoneDict = null;

                var pPZAInfo = CyneTra.Application.AssetService.GetInstance().GetPZAInfo();
                if (pPZAInfo != null)
                {
                    pNodeZoneDict = pPZAInfo.GetNodeZoneDictionary();
                    pLinkZoneDict = pPZAInfo.GetLinkZoneDictionary();
                }

                // Geodatabase access runs inside QueuedTask.Run, ArcGIS Pro's worker thread.
                // Awaiting it means the method returns only after every asset type has been
                // visited.
                await QueuedTask.Run(async () =>
                {
                    // The loop counts the enum down from Pipe to 0 and stops at -1. If Pipe were
                    // 3, the types visited would be 3, 2, 1 and 0; enum values above Pipe are
                    // never visited.
                    for (WaterAssetType nAssetType = WaterAssetType.Pipe; nAssetType >= 0; nAssetType--)
                    {
                        ArcGIS.Core.Data.FeatureClass pClass = null;
                        try
                        {
                            // The class name is the enum member name plus "_Output", for example
                            // "Pipe_Output". A GeodatabaseException (for example, no such class)
                            // is swallowed so that one missing class does not stop the loop.
                            pClass = geodatabase.OpenDataset<ArcGIS.Core.Data.FeatureClass>(nAssetType.ToString() + "_Output");
                        }
                        catch (ArcGIS.Core.Data.Exceptions.GeodatabaseException)
                        {
                        }
                        if (pClass == null) continue;
                        // The water builder gets the time step as an index. The sewer branch
                        // instead turns it into a time string first.
                        await CreateWaterTwinFeaturesAsync(nAssetType, pClass, nTimeStep, pWaterModel, bApplySelection, 2, 2,
                          pNodeZoneDict, pLinkZoneDict);
                    }
                }, TaskCreationOptions.None);
            }
            else
            {
                SWMMModelInfo pSWMMModel = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                int nTimeStepCount = ModelWrapper.GetTimeStepCount();
                var bApplySelection = await AssetModule.HasSelectionAsync(AssetIDType.All);
                int nTimeStep = 0;
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    nTimeStep = ModelWrapper.GetActiveTimeStep();
                });

                // Defaults of 3600 seconds per step and a start time of 0 apply whenever the
                // reader below leaves the ref arguments untouched.
                long nHydTimeStep = 3600;
                double rStartTime = 0;
                double rStepInDay = 0;
                String sScenario = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.ActiveScenario;
                Int64 nTotalStep = 0;
                String sErroMessage = "";
                // The reader fills start time, step length and total step count through the refs.
                // Its return value does not change the flow, so the code always continues with
                // whatever values the refs hold.
                if (!AssetModule.ReadSWMMOutputTimeInfo(sScenario, ref rStartTime, ref nHydTimeStep, ref nTotalStep, ref sErroMessage, true))
                {

                }
                // Converts the step length from seconds to days; the 3600.0 literal forces
                // floating-point division. For example, 900 / 86400.0 = 0.0104167 days, whereas
                // integer arithmetic would give 0.
                rStepInDay = nHydTimeStep / (24 * 3600.0);

                // Absolute time in days. For example, a start of 45000.0, 900-second steps and
                // nTimeStep 4 give 45000.0 + 0.0104167 × 4 = 45000.041667, one hour after the
                // start.
                double rDate = rStartTime + rStepInDay * nTimeStep;

                // The sewer builder receives this formatted time rather than the step index.
                String sTime = SWMMModelInfo.GetSWMMTime(rDate);

                await QueuedTask.Run(async () =>
                {
                    // Same downward walk for sewer types, from Raingage (the last type given an
                    // output class) to 0.
                    for (SewerAssetType nAssetType = SewerAssetType.Raingage; nAssetType >= 0; nAssetType--)
                    {
                        ArcGIS.Core.Data.FeatureClass pClass = null;
                        try
                        {
                            pClass = geodatabase.OpenDataset<ArcGIS.Core.Data.FeatureClass>(nAssetType.ToString() + "_Output");
                        }
                        catch (ArcGIS.Core.Data.Exceptions.GeodatabaseException)
                        {
                        }
                        if (pClass == null) continue;
                        await CreateSewerTwinFeaturesAsync(nAssetType, pClass, sTime, pSWMMModel, bApplySelection, 2, 2, 2, true, true);
                    }
                }, TaskCreationOptions.None);
            }

            return true;
        }

        /// <summary>
        /// Returns false, with a message, when the ML results are empty, the asset layer is
        /// missing, the ID field is missing or no cursor can be opened. It returns false with no
        /// message when a selection applies but is null or empty. Otherwise it returns true, even
        /// if the export threw (that error is shown as a message).
        /// </summary>
        public static async Task<bool> CreateFailurePredictFeaturesAsync(ArcGIS.Core.Data.Geodatabase geodatabase)
        {
            var regInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;

            // The dictionary is keyed by asset ID string and is the only source of the values
            // written to each row.
            Dictionary<String, ModelResult> pPipeList = CyneTra.Application.AssetService.GetInstance().GetMLPredictionDictionary();
            bool bHasPipes = (pPipeList != null && pPipeList.Count > 0);
            if (!bHasPipes)
            {
                CyneTra.Application.ServiceModule.ShowMsg("AI/ML results are empty.", CyneTra.Core.Common.MessageCategory.Error, null);
                return false;
            }
            // Starts from the registry's pipe asset type; FailurePredictionInfo, when present,
            // overrides it, so the prediction export can target another layer.
            int nAssetType = regInfo.GetPipeAssetType();
            if (regInfo.FailurePredictionInfo != null)
            {
                nAssetType = regInfo.FailurePredictionInfo.AssetType;
            }
            bool bApplySelection = await AssetModule.HasSelectionAsync();
            string sAssetType = regInfo.GetAssetTypeName(nAssetType);
            var pAssetLayer = CyneTra.AssetModule.AssetModule.GetAssetLayer(nAssetType);
            if (pAssetLayer == null)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find " + sAssetType + " layer.", CyneTra.Core.Common.MessageCategory.Error, null);
                return false;
            }
            // The result is a field index into the layer's rows, and a negative value means the ID
            // field was not found; pFeature[nAssetIDField] below relies on this index.
            int nAssetIDField = await LayerWrapper.FindFieldAsync(pAssetLayer, regInfo.LayerMappingInfo(nAssetType).IDField);
            if (nAssetIDField < 0)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find " + sAssetType + " asset ID field.", CyneTra.Core.Common.MessageCategory.Error, null);
                return false;
            }

            ArcGIS.Core.Data.RowCursor pAssetCursor = null;
            // When any selection exists, only selected features are exported. Otherwise every
            // feature in the layer is read.
            if (bApplySelection)
            {
                var pSelection = await LayerWrapper.GetSelection(pAssetLayer);
                if (pSelection == null) return false;
                if (await LayerWrapper.GetCount(pSelection) < 1) return false;
                pAssetCursor = await LayerWrapper.Search(pSelection, true);
            }
            else
            {
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);
            }
            if (pAssetCursor == null)
            {
                CyneTra.Application.ServiceModule.ShowMsg(sAssetType + " layer is empty or invalid.", CyneTra.Core.Common.MessageCategory.Error, null);
                return false;
            }

            int nTotal = 0;
            try
            {
                // The cursor opened above is consumed inside the worker-thread task. Exceptions
                // from this block reach the catch below, which leaves nTotal at the number of rows
                // inserted before the failure.
                await QueuedTask.Run(async () =>
                {
                    var pFeatureClass = geodatabase.OpenDataset<ArcGIS.Core.Data.FeatureClass>("PipeFailurePrediction");
                    if (pFeatureClass == null) return;
                    // An empty QueryFilter matches every row, so each run replaces the previous
                    // export instead of appending to it.
                    pFeatureClass.DeleteRows(new ArcGIS.Core.Data.QueryFilter());
                    // One row buffer is reused for all inserts. Each Insert writes the buffer's
                    // current values, so every field is reassigned on every pass.
                    using (var insertCursor = pFeatureClass.CreateInsertCursor())
                    using (var rowBuffer = pFeatureClass.CreateRowBuffer())
                    {
                        while (pAssetCursor.MoveNext())
                        {
                            var pFeature = (ArcGIS.Core.Data.Feature)pAssetCursor.Current;
                            String sAssetId = CyneTra.Core.Utl.StringHandling.DBObj2Str(pFeature[nAssetIDField]);
                            // Features with an empty ID, no entry in the prediction dictionary or
                            // a null entry are skipped and not counted.
                            if (String.IsNullOrEmpty(sAssetId)) continue;
                            if (!pPipeList.ContainsKey(sAssetId)) continue;
                            var pPipeInfo = pPipeList[sAssetId];
                            if (pPipeInfo == null) continue;


                            // The geometry comes from the matching asset feature after passing
                            // through DisableZAware; all other columns come from the prediction
                            // record.
                            rowBuffer["Shape"] = DisableZAware(pFeature.GetShape());

                            rowBuffer["AssetId"] = pPipeInfo.AssetId;
                            rowBuffer["AssetAge"] = pPipeInfo.AssetAge;
                            rowBuffer["Label"] = pPipeInfo.Label;
                            rowBuffer["Prediction"] = pPipeInfo.Prediction;
                            rowBuffer["Score"] = pPipeInfo.Score;
                            // The thirty numbered Prediction columns, and the thirty Score columns
                            // after them, are copied by name one to one from the same-named
                            // properties.
                            rowBuffer["Prediction1"] = pPipeInfo.Prediction1;
                            rowBuffer["Prediction2"] = pPipeInfo.Prediction2;
                            rowBuffer["Prediction3"] = pPipeInfo.Prediction3;
                            rowBuffer["Prediction4"] = pPipeInfo.Prediction4;
                            rowBuffer["Prediction5"] = pPipeInfo.Prediction5;
                            rowBuffer["Prediction6"] = pPipeInfo.Prediction6;
                            rowBuffer["Prediction7"] = pPipeInfo.Prediction7;
                            rowBuffer["Prediction8"] = pPipeInfo.Prediction8;
                            rowBuffer["Prediction9"] = pPipeInfo.Prediction9;
                            rowBuffer["Prediction10"] = pPipeInfo.Prediction10;
                            rowBuffer["Prediction11"] = pPipeInfo.Prediction11;
                            rowBuffer["Prediction12"] = pPipeInfo.Prediction12;
                            rowBuffer["Prediction13"] = pPipeInfo.Prediction13;
                            rowBuffer["Prediction14"] = pPipeInfo.Prediction14;
                            rowBuffer["Prediction15"] = pPipeInfo.Prediction15;
                            rowBuffer["Prediction16"] = pPipeInfo.Prediction16;
                            rowBuffer["Prediction17"] = pPipeInfo.Prediction17;
                            rowBuffer["Prediction18"] = pPipeInfo.Prediction18;
                            rowBuffer["Prediction19"] = pPipeInfo.Prediction19;
                            rowBuffer["Prediction20"] = pPipeInfo.Prediction20;
                            rowBuffer["Prediction21"] = pPipeInfo.Prediction21;
                            rowBuffer["Prediction22"] = pPipeInfo.Prediction22;
                            rowBuffer["Prediction23"] = pPipeInfo.Prediction23;
                            rowBuffer["Prediction24"] = pPipeInfo.Prediction24;
                            rowBuffer["Prediction25"] = pPipeInfo.Prediction25;
                            rowBuffer["Prediction26"] = pPipeInfo.Prediction26;
                            rowBuffer["Prediction27"] = pPipeInfo.Prediction27;
                            rowBuffer["Prediction28"] = pPipeInfo.Prediction28;
                            rowBuffer["Prediction29"] = pPipeInfo.Prediction29;
                            rowBuffer["Prediction30"] = pPipeInfo.Prediction30;
                            rowBuffer["Score1"] = pPipeInfo.Score1;
                            rowBuffer["Score2"] = pPipeInfo.Score2;
                            rowBuffer["Score3"] = pPipeInfo.Score3;
                            rowBuffer["Score4"] = pPipeInfo.Score4;
                            rowBuffer["Score5"] = pPipeInfo.Score5;
                            rowBuffer["Score6"] = pPipeInfo.Score6;
                            rowBuffer["Score7"] = pPipeInfo.Score7;
                            rowBuffer["Score8"] = pPipeInfo.Score8;
                            rowBuffer["Score9"] = pPipeInfo.Score9;
                            rowBuffer["Score10"] = pPipeInfo.Score10;
                            rowBuffer["Score11"] = pPipeInfo.Score11;
                            rowBuffer["Score12"] = pPipeInfo.Score12;
                            rowBuffer["Score13"] = pPipeInfo.Score13;
                            rowBuffer["Score14"] = pPipeInfo.Score14;
                            rowBuffer["Score15"] = pPipeInfo.Score15;
                            rowBuffer["Score16"] = pPipeInfo.Score16;
                            rowBuffer["Score17"] = pPipeInfo.Score17;
                            rowBuffer["Score18"] = pPipeInfo.Score18;
                            rowBuffer["Score19"] = pPipeInfo.Score19;
                            rowBuffer["Score20"] = pPipeInfo.Score20;
                            rowBuffer["Score21"] = pPipeInfo.Score21;
                            rowBuffer["Score22"] = pPipeInfo.Score22;
                            rowBuffer["Score23"] = pPipeInfo.Score23;
                            rowBuffer["Score24"] = pPipeInfo.Score24;
                            rowBuffer["Score25"] = pPipeInfo.Score25;
                            rowBuffer["Score26"] = pPipeInfo.Score26;
                            rowBuffer["Score27"] = pPipeInfo.Score27;
                            rowBuffer["Score28"] = pPipeInfo.Score28;
                            rowBuffer["Score29"] = pPipeInfo.Score29;
                            rowBuffer["Score30"] = pPipeInfo.Score30;


                            insertCursor.Insert(rowBuffer);
                            nTotal++;
                        }
                        // Flush commits the buffered inserts before the cursor and buffer are
                        // disposed.
                        insertCursor.Flush();
                    }
                }, TaskCreationOptions.None);
            }
            catch (Exception exp)
            {
                // The error is shown, and execution still falls through to the count message and
                // the true result.
                CyneTra.Application.ServiceModule.ShowMsg(exp.Message, CyneTra.Core.Common.MessageCategory.Error, null);
            }
            // Reports how many rows were inserted; this counts only features that matched a
            // prediction, not all features read.
            CyneTra.Application.ServiceModule.ShowMsg("Total failure prediction records exported: " + nTotal.ToString(), CyneTra.Core.Common.MessageCategory.Error, null);
            return true;
        }
        /// <summary>
        /// Returns null when the asset type has no risk info or the chosen result list is null or
        /// empty. Weighted mode uses the stored RiskResults. Unweighted mode first rebuilds
        /// LOFItems and COFItems on the shared risk info object (true for LOF, false for COF) and
        /// only then calls GetUnweightedResults, so that call runs after the items are refreshed.
        /// </summary>
        static Dictionary<String, RiskResult> GetRiskDictionary(int nAssetType, bool bWeightedLOFCOF = true)
        {
            var pRiskInfo = CyneTra.Application.AssetService.GetInstance().GetRiskInfo(nAssetType);
            if (pRiskInfo == null) return null;

            List<RiskResult> pRatedAssets = null;
            if (bWeightedLOFCOF)
            {
                pRatedAssets = pRiskInfo.RiskResults;
            }
            else
            {
                pRiskInfo.LOFItems = RiskUtl.GetLOFCOFInfoList(true, pRiskInfo.LOFList);
                pRiskInfo.COFItems = RiskUtl.GetLOFCOFInfoList(false, pRiskInfo.COFList);
                pRatedAssets = pRiskInfo.GetUnweightedResults();
                
            }

            if (pRatedAssets == null || pRatedAssets.Count < 1) return null;
            Dictionary<String, RiskResult> dictRiskList = new Dictionary<String, RiskResult>();

            foreach (RiskResult result in pRatedAssets)
            {
                // The indexer assignment means a duplicate AssetId silently keeps the last result
                // instead of throwing as Add would, while a null AssetId makes Dictionary throw
                // ArgumentNullException.
                dictRiskList[result.AssetId] = result;
            }
            return dictRiskList;
        }
    }
}
