/*
 * Static helpers on the AssetModule partial class that connect the active asset registration to
 * the hydraulic model's result files. A field-name builder returns the ordered column names for a
 * water or sewer asset type, and the license checks ask the application's AppInfo which products
 * are valid. The refresh methods resolve the active scenario's output path through AssetService
 * and load either summary or single-time-step results into the WaterModelInfo or SWMMModelInfo
 * held by ModelService. The readers turn a scenario, and sometimes an asset ID, into time
 * information, system flows or per-asset time series, and report failures through ServiceModule
 * warnings.
 */
using ArcGIS.Desktop.Framework;
using CyneTra.ArcGISNative;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.License;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using CyneTra.Editor;
using System;
using System.Collections.Generic;
using System.IO;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : Prism.Modularity.IModule
    {
        /// <summary>
        /// Builds the ordered list of attribute and result names for one asset type. The bIsWater
        /// flag decides whether nType is read as a WaterAssetType or a SewerAssetType. AssetId and
        /// Description always come first. Sewer lists add Tag third, before the type switch.
        /// bAllowSpace only changes a few sewer names. For example, a WaterPipe adds 35 names after
        /// the base two, giving an array of 37.
        /// </summary>
        public static string[] GetDigitalTwinFieldArray(bool bIsWater, int nType/* WaterAssetType/SewerAssetType */
                                                , bool bIncludeOuput = false, bool bAllowSpace = true)
        {
            // The list is built in place and converted at the end, so the order of the Add calls
            // is the order of the returned array.
            List<string> fields = new List<string>();
            fields.Add("AssetId"); fields.Add("Description");

            if (bIsWater == true)
            {
                // The integer is cast to the enum without checks. A value that matches no case
                // falls through the switch and adds nothing, so the result is just AssetId and
                // Description.
                switch ((WaterAssetType)nType)
                {
                    // Junction-style water nodes add 23 names, 25 in total: model inputs,
                    // instantaneous results, then Min/Max/Avg statistics and two fire-flow values
                    // at the end.
                    case WaterAssetType.WaterNode:
                        fields.Add("BaseDemand");
                        fields.Add("Elevation");
                        fields.Add("EmitFlowCoeff");
                        fields.Add("InitQuality");
                        fields.Add("SourceQuality");
                        fields.Add("Demand");
                        fields.Add("Head");
                        fields.Add("Pressure");
                        fields.Add("Quality");
                        fields.Add("MinDemand");
                        fields.Add("MaxDemand");
                        fields.Add("AvgDemand");
                        fields.Add("MinHead");
                        fields.Add("MaxHead");
                        fields.Add("AvgHead");
                        fields.Add("MinPressure");
                        fields.Add("MaxPressure");
                        fields.Add("AvgPressure");
                        fields.Add("MinQuality");
                        fields.Add("MaxQuality");
                        fields.Add("AvgQuality");
                        fields.Add("FireflowDemand");
                        fields.Add("FireAvailableFlow");
                        break;
                    // Tanks add 14 names, 16 in total. Reservoirs below add 7, 9 in total.
                    case WaterAssetType.Tank:
                        fields.Add("Elevation");
                        fields.Add("Diameter");
                        fields.Add("InitLevel");
                        fields.Add("MinLevel");
                        fields.Add("MaxLevel");
                        fields.Add("MinVolume");
                        fields.Add("MixingFraction");
                        fields.Add("BulkReactionCoeff");
                        fields.Add("InitQuality");
                        fields.Add("SourceQuality");
                        fields.Add("Flow");
                        fields.Add("Head");
                        fields.Add("Pressure");
                        fields.Add("Quality");
                        break;
                    case WaterAssetType.Reservoir:
                        fields.Add("Elevation");
                        fields.Add("InitQuality");
                        fields.Add("SourceQuality");
                        fields.Add("Flow");
                        fields.Add("Head");
                        fields.Add("Pressure");
                        fields.Add("Quality");
                        break;
                    // Pumps and valves each add 8 names, 10 in total. Both end with the same Flow,
                    // Headloss and Quality trio.
                    case WaterAssetType.WaterPump:
                        fields.Add("MinorLoss");
                        fields.Add("Power");
                        fields.Add("InitialStatus");
                        fields.Add("SpeedSetting");
                        fields.Add("EnergyPrice");
                        fields.Add("Flow");
                        fields.Add("Headloss");
                        fields.Add("Quality");
                        break;
                    case WaterAssetType.WaterValve:
                        fields.Add("Diameter");
                        fields.Add("ValveType");
                        fields.Add("InitialStatus");
                        fields.Add("InitialSetting");
                        fields.Add("MinorLoss");
                        fields.Add("Flow");
                        fields.Add("Headloss");
                        fields.Add("Quality");
                        break;
                    // The largest water list. Pipes add 35 names, 37 in total. It includes
                    // Min/Max/Avg statistics and impact-analysis names that no other water type
                    // has.
                    case WaterAssetType.WaterPipe:
                        fields.Add("Diameter");
                        fields.Add("Length");
                        fields.Add("Roughness");
                        fields.Add("MinorLoss");
                        fields.Add("CheckValve");
                        fields.Add("InitialStatus");
                        fields.Add("InitialSetting");
                        fields.Add("BulkCoeff");
                        fields.Add("WallCoeff");
                        fields.Add("Flow");
                        fields.Add("Velocity");
                        fields.Add("Headloss");
                        fields.Add("UnitHeadloss");
                        fields.Add("Pressure");
                        fields.Add("MinFlow");
                        fields.Add("MaxFlow");
                        fields.Add("AvgFlow");
                        fields.Add("MinVelocity");
                        fields.Add("MaxVelocity");
                        fields.Add("AvgVelocity");
                        fields.Add("MinUnitHeadloss");
                        fields.Add("MaxUnitHeadloss");
                        fields.Add("AvgUnitHeadloss");
                        fields.Add("MinPressure");
                        fields.Add("MaxPressure");
                        fields.Add("AvgPressure");
                        fields.Add("MinQuality");
                        fields.Add("MaxQuality");
                        fields.Add("AvgQuality");
                        fields.Add("LowPressureNode");
                        fields.Add("HighVelocityPipe");
                        fields.Add("HighHeadlossPipe");
                        fields.Add("ImpactedDmd");
                        fields.Add("ImpactedJunctions");
                        fields.Add("ImpactedPopulation");
                        break;
                }
            }
            else
            {
                // Tag is added before the switch, so every sewer result has three base names, even
                // for LID or an unmatched type.
                fields.Add("Tag");
                switch ((SewerAssetType)nType)
                {
                    // The four node-like sewer types share one list. With DepthMax included this
                    // adds 24 names, 27 in total, and 23 names, 26 in total, when it is left out.
                    case SewerAssetType.Junction:
                    case SewerAssetType.Divider:
                    case SewerAssetType.Storage:
                    case SewerAssetType.Inlet:
                        fields.Add("Elevation");
                        fields.Add("RimElv");
                        // The raw nType is compared with the integer 1 rather than an enum member.
                        // Any of these four types whose numeric value is 1 gets no DepthMax; the
                        // others do.
                        if (nType != 1) fields.Add("DepthMax");
                        fields.Add("Depth");
                        fields.Add("Head");
                        fields.Add("Volume");

                        // Both branches add two names in the same position, so column order stays
                        // the same whichever naming style is chosen; only the spelling changes.
                        if (bAllowSpace == true)
                        {
                            fields.Add("Lateral Inflow");
                            fields.Add("Total Inflow");
                        }
                        else
                        {
                            fields.Add("LateralInflow");
                            fields.Add("TotalInflow");
                        }

                        // The names after Flooding are run statistics: depth and inflow extremes,
                        // volumes, surcharge and flooding totals.
                        fields.Add("Flooding");

                        fields.Add("AvgDepth");
                        fields.Add("MaxDepth");
                        fields.Add("MaxHead");
                        fields.Add("MaxLatInflow");
                        fields.Add("MaxTotalInflow");
                        fields.Add("LatInflowVol");
                        fields.Add("TotalInflowVol");

                        fields.Add("BalanceErr");
                        fields.Add("SurchargedHr");
                        fields.Add("MaxHeightAboveCrown");
                        fields.Add("MinDepthBelowRim");

                        fields.Add("MaxFlooding");
                        fields.Add("FloodedHr");
                        fields.Add("TotalFloodVol");
                        fields.Add("MaxPondDepth");
                        break;
                    // Outfalls add 5 names, 8 in total. None of the node geometry names are
                    // included.
                    case SewerAssetType.Outfall:
                        fields.Add("Flow");
                        fields.Add("Velocity");
                        fields.Add("Volume");
                        fields.Add("MaxFlow");
                        fields.Add("MaxVelocity");
                        break;
                    // Weir, Orifice and Gate share Offset, Gated and the
                    // flow/depth/velocity/volume/capacity results. Weir adds 10 names (13 in
                    // total), Orifice 12 (15) with crest height and width, and Gate 9 (12) without
                    // Coefficient.
                    case SewerAssetType.Weir:
                        fields.Add("Offset");
                        fields.Add("Coefficient");
                        fields.Add("Gated");
                        fields.Add("Flow");
                        fields.Add("Depth");
                        fields.Add("Velocity");
                        fields.Add("Volume");
                        fields.Add("Capacity");
                        fields.Add("MaxFlow");
                        fields.Add("MaxVelocity");
                        break;
                    case SewerAssetType.Orifice:
                        fields.Add("Offset");
                        fields.Add("Coefficient");
                        fields.Add("Gated");
                        fields.Add("CrstHt");
                        fields.Add("Width");
                        fields.Add("Flow");
                        fields.Add("Depth");
                        fields.Add("Velocity");
                        fields.Add("Volume");
                        fields.Add("Capacity");
                        fields.Add("MaxFlow");
                        fields.Add("MaxVelocity");
                        break;
                    case SewerAssetType.Gate:
                        fields.Add("Offset");
                        fields.Add("Gated");
                        fields.Add("Flow");
                        fields.Add("Depth");
                        fields.Add("Velocity");
                        fields.Add("Volume");
                        fields.Add("Capacity");
                        fields.Add("MaxFlow");
                        fields.Add("MaxVelocity");
                        break;
                    // Sewer pipes add 19 attribute and instantaneous names plus 14 peak and
                    // maximum statistics, 36 names in total.
                    case SewerAssetType.SewerPipe:
                        fields.Add("Length");
                        fields.Add("DepthMax");
                        fields.Add("Slope");
                        fields.Add("ShapeType");
                        fields.Add("Roughness");
                        fields.Add("InletOffset");
                        fields.Add("OutletOffset");
                        fields.Add("FlowInit");
                        fields.Add("FlowMax");
                        fields.Add("EntryLoss");
                        fields.Add("ExitLoss");
                        fields.Add("AvgLoss");
                        fields.Add("Gated");
                        fields.Add("Seepage");
                        fields.Add("Flow");
                        fields.Add("Depth");
                        fields.Add("Velocity");
                        fields.Add("Volume");
                        fields.Add("Capacity");

                        fields.Add("MaxFlow");
                        fields.Add("MaxDepth");
                        fields.Add("MaxVelocity");
                        fields.Add("MaxCapacity");
                        fields.Add("RemainCapacity");
                        fields.Add("MaxDD");
                        fields.Add("AvgVelocity");
                        fields.Add("TravelTime");
                        fields.Add("NetVolume");
                        fields.Add("PeakFlow");
                        fields.Add("PeakVelocity");
                        fields.Add("PeakDepth");
                        fields.Add("PeakDD");
                        fields.Add("PeakQQ");
                        break;
                    // Subcatchments add 17 names, 20 in total.
                    case SewerAssetType.Subcatchment:
                        fields.Add("Area");
                        fields.Add("Imperv");
                        fields.Add("Width");
                        fields.Add("Slope");
                        fields.Add("Clength");

                        fields.Add("Rainfall");
                        fields.Add("SnowDepth");
                        fields.Add("Evaporation");

                        // Unlike the node case, these two variants differ by more than a space:
                        // Infiltration becomes Infil and the GW names are expanded. Code that
                        // matches names must use the same bAllowSpace value that was used to build
                        // them. Runoff is spelled the same in both.
                        if (bAllowSpace == true)
                        {
                            fields.Add("Infiltration");
                            fields.Add("Runoff");
                            fields.Add("GW Flow");
                            fields.Add("GW Elv");
                            fields.Add("Soil Moisture");
                        }
                        else
                        {
                            fields.Add("Infil");
                            fields.Add("Runoff");
                            fields.Add("GroundWaterFlow");
                            fields.Add("GroundWaterElv");
                            fields.Add("SoilMoisture");
                        }

                        fields.Add("MaxRunoff");
                        fields.Add("TotalRainfall");
                        fields.Add("TotalEvap");
                        fields.Add("TotalInfil");
                        break;
                    // LID adds nothing, so its array holds only AssetId, Description and Tag.
                    case SewerAssetType.LID:
                        break;
                }
            }


            // A new array is created on each call, so callers can change it without affecting
            // later results.
            return fields.ToArray();
        }

        /// <summary>
        /// Reports whether the active asset registration is a water network. It defaults to true
        /// when either AssetService or its AssetRegInfo is missing, so callers take the water path
        /// before any registration is loaded.
        /// </summary>
        public static bool IsWater()
        {
            if (AssetService.GetInstance() == null) return true;

            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return true;

            return pAssetRegInfo.IsWater();
        }

        /// <summary>
        /// True when either the Asset or the AssetPro product is valid. AssetPro is only checked
        /// when Asset fails. Unlike IsWater, a missing AppService or AppInfo gives false.
        /// </summary>
        public static bool IsAssetLicenseEligible()
        {
            if (AppService.GetInstance() == null) return false;

            AppInfo appInfo = AppService.GetInstance().AppInfo;
            if (appInfo == null) return false;
            bool bValid = appInfo.ProductValid(ProductType.Asset);
            if (bValid == false)
                bValid = appInfo.ProductValid(ProductType.AssetPro);
            return bValid;
        }
        /// <summary>
        /// Checks only AssetPro. A Pro license therefore passes both this check and the base one,
        /// while a base license passes only IsAssetLicenseEligible.
        /// </summary>
        public static bool IsAssetProLicenseEligible()
        {
            if (AppService.GetInstance() == null) return false;

            AppInfo appInfo = AppService.GetInstance().AppInfo;
            if (appInfo == null) return false;
            return appInfo.ProductValid(ProductType.AssetPro);
        }

        /// <summary>
        /// Same two-tier pattern as the asset check: Water or WaterPro is enough.
        /// IsWaterProLicenseEligible below accepts only WaterPro.
        /// </summary>
        public static bool IsWaterLicenseEligible()
        {
            if (AppService.GetInstance() == null) return false;

            AppInfo appInfo = AppService.GetInstance().AppInfo;
            if (appInfo == null) return false;
            bool bValid = appInfo.ProductValid(ProductType.Water);
            if (bValid == false)
                bValid = appInfo.ProductValid(ProductType.WaterPro);
            return bValid;
        }

        public static bool IsWaterProLicenseEligible()
        {
            if (AppService.GetInstance() == null) return false;

            AppInfo appInfo = AppService.GetInstance().AppInfo;
            if (appInfo == null) return false;
            return appInfo.ProductValid(ProductType.WaterPro);
        }

        /// <summary>
        /// Sewer eligibility also accepts Sewer2D, so a 2D license implies the base sewer check.
        /// IsSewer2DLicenseEligible accepts only Sewer2D.
        /// </summary>
        public static bool IsSewerLicenseEligible()
        {
            if (AppService.GetInstance() == null) return false;

            AppInfo appInfo = AppService.GetInstance().AppInfo;
            if (appInfo == null) return false;
            bool bValid = appInfo.ProductValid(ProductType.Sewer);
            if (bValid == false)
                bValid = appInfo.ProductValid(ProductType.Sewer2D);
            return bValid;
        }
        public static bool IsSewer2DLicenseEligible()
        {
            if (AppService.GetInstance() == null) return false;

            AppInfo appInfo = AppService.GetInstance().AppInfo;
            if (appInfo == null) return false;
            return appInfo.ProductValid(ProductType.Sewer2D);
        }

        /// <summary>
        /// Surge has a single product with no higher tier, so this is a direct ProductValid check.
        /// </summary>
        public static bool IsSurgeLicenseEligible()
        {
            if (AppService.GetInstance() == null) return false;

            AppInfo appInfo = AppService.GetInstance().AppInfo;
            if (appInfo == null) return false;
            return appInfo.ProductValid(ProductType.Surge);
        }

        /// <summary>
        /// Loads whole-run summary results for the active scenario into the model info objects.
        /// Only the ModelService instance is null-checked here; AssetService and its AssetRegInfo
        /// are used directly. It returns false when the output path is empty, and true otherwise
        /// unless a main summary read fails. On the sewer side it also requires the file to exist.
        /// </summary>
        public static bool RefreshSummaryOutput()
        {
            if (ModelService.GetInstance() == null) return false;

            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            string outPath = AssetService.GetInstance().GetModelOutputPath(assetRegInfo.ActiveScenario);
            if (string.IsNullOrEmpty(outPath)) return false;

            if (assetRegInfo.IsWater() == true)
            {
                WaterModelInfo waterInfo = ModelService.GetInstance().ModelInfo;
                if (waterInfo == null) return false;

                int nStartTime = -1, nEndTime = -1;
                // When SummaryRange is off, -1 is passed for both the start and end times.
                // Otherwise the registration's stored window is passed to the main and MSX summary
                // readers.
                if (assetRegInfo.SummaryRange == true)
                {
                    nStartTime = assetRegInfo.SummaryStartTime;
                    nEndTime = assetRegInfo.SummaryEndTime;
                }

                string sErrMessage = "";
                // For water, a missing main output file is skipped rather than treated as an
                // error. The surge and MSX files below are still tried, and the method can still
                // return true. A failed main read shows the warning and returns before those files
                // are touched.
                if (File.Exists(outPath))
                {
                    if (waterInfo.ReadOutputSummary(outPath, ref sErrMessage, assetRegInfo.FlowPrecision, assetRegInfo.OutputPrecision, assetRegInfo.WaterUnitInfos, nStartTime, nEndTime) == false)
                    {
                        ServiceModule.ShowMsg(sErrMessage, MessageCategory.Warning);
                        return false;
                    }
                }

                // Sibling result files are found by replacing ".out" in the path: for example,
                // Base.out becomes Base.surgeout. The surge and MSX read results are not checked,
                // so their failures neither warn nor change the return value.
                string surgeOutputPath = outPath.Replace(".out", ".surgeout");
                if (File.Exists(surgeOutputPath))
                {
                    waterInfo.ReadSurgeOutputSummary(surgeOutputPath, ref sErrMessage, assetRegInfo.FlowPrecision, assetRegInfo.OutputPrecision, assetRegInfo.WaterUnitInfos);
                }

                string msxOutputPath = outPath.Replace(".out", ".msxout");
                if (File.Exists(msxOutputPath))
                {
                    waterInfo.ReadMSXOutputSummary(msxOutputPath, ref sErrMessage, assetRegInfo.MSXPrecision, nStartTime, nEndTime);
                }
            }
            else
            {
                // The sewer path, unlike the water path, needs the main output file and returns
                // false without a message when it is missing.
                if (!File.Exists(outPath))
                {
                    return false;
                }

                SWMMModelInfo swmmModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (swmmModelInfo == null) return false;

                string sErrMessage = "";
                if (swmmModelInfo.ReadOutputSummary(outPath, ref sErrMessage, assetRegInfo.FlowPrecision, assetRegInfo.OutputPrecision, assetRegInfo.SWMMUnitInfos) == false)
                {
                    ServiceModule.ShowMsg(sErrMessage, MessageCategory.Warning);
                    return false;
                }

                // Design capacity is updated only after the summary read succeeds. It uses the
                // registration's MaxDD and conduit capacity settings.
                swmmModelInfo.UpdateDesignCapacity(assetRegInfo.MaxDD, assetRegInfo.ConduitCapacities, assetRegInfo.FlowPrecision, assetRegInfo.SWMMUnitInfos);
            }

            return true;
        }


        /// <summary>
        /// Loads the results of a single time step (nTimeStepIndex) from the active scenario's
        /// output into the model info objects. Any exception from the readers is caught and turned
        /// into false with no message. For water, only a failed main binary read returns false; the
        /// multi-trace, MSX and rpt2 reads only warn. For sewer, bUpdate2D adds the optional 2D
        /// result file.
        /// </summary>
        public static bool RefreshTimeStepOutput(int nTimeStepIndex, bool bUpdate2D = false)
        {
            if (ModelService.GetInstance() == null) return false;

            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            string outPath = AssetService.GetInstance().GetModelOutputPath(assetRegInfo.ActiveScenario);
            if (!File.Exists(outPath))
            {
                return false;
            }

            try
            {
                if (assetRegInfo.IsWater() == true)
                {
                    WaterModelInfo waterInfo = ModelService.GetInstance().ModelInfo;
                    if (waterInfo == null) return false;

                    string sErrMessage = "";
                    if (waterInfo.ReadOutputBinary(outPath, nTimeStepIndex, ref sErrMessage, assetRegInfo.FlowPrecision, assetRegInfo.OutputPrecision, assetRegInfo.WaterUnitInfos) == false)
                    {
                        ServiceModule.ShowMsg(sErrMessage, MessageCategory.Warning);
                        return false;
                    }

                    // The multi-trace path comes from its own AssetService lookup rather than from
                    // replacing the extension. A false result is shown only when a message came
                    // back, so a failure with an empty message is silent.
                    string multiTraceOutPath = AssetService.GetInstance().GetModelMultiTraceOutputPath(assetRegInfo.ActiveScenario);
                    if (waterInfo.ReadOutputMultiTraceResults(multiTraceOutPath, nTimeStepIndex, ref sErrMessage) == false)
                    {
                        if (!string.IsNullOrEmpty(sErrMessage))
                            ServiceModule.ShowMsg(sErrMessage, MessageCategory.Warning);
                    }

                    string msxOutputPath = outPath.Replace(".out", ".msxout");
                    if (File.Exists(msxOutputPath))
                    {
                        if (waterInfo.ReadMSXOutputBinary(msxOutputPath, nTimeStepIndex, ref sErrMessage, assetRegInfo.MSXPrecision) == false)
                        {
                            ServiceModule.ShowMsg(sErrMessage, MessageCategory.Warning);
                        }
                    }

                    // The rpt2 file is read for the same time step only when it exists next to the
                    // main output, for example Base.out becomes Base.rpt2.
                    string rpt2Path = "";
                    rpt2Path = outPath.Replace(".out", ".rpt2");
                    if (File.Exists(rpt2Path))
                    {
                        // The disconnected flag is true only when the run came from the Scenario
                        // Manager and the blank-disconnect option is set. Every other run type
                        // passes false.
                        bool bScenarioDisconnected = assetRegInfo.WaterRunType == WaterRunType.ScenarioManager && assetRegInfo.WaterBlankDisconnect;
                        if (waterInfo.ReadAdditionReportTimeStep(rpt2Path, nTimeStepIndex, ref sErrMessage, bScenarioDisconnected, assetRegInfo.WaterUnitInfos) == false)
                        {
                            ServiceModule.ShowMsg(sErrMessage, MessageCategory.Warning);
                        }
                    }
                }
                else
                {
                    SWMMModelInfo swmmModelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (swmmModelInfo == null)
                    {
                        return false;
                    }

                    string sErrMessage = "";
                    if (swmmModelInfo.ReadOutputBinary(outPath, nTimeStepIndex, ref sErrMessage, false, assetRegInfo.FlowPrecision, assetRegInfo.OutputPrecision, assetRegInfo.SWMMUnitInfos) == false)
                    {
                        ServiceModule.ShowMsg(sErrMessage, MessageCategory.Warning);
                        return false;
                    }
                    // The 2D file is found by appending rather than replacing: Run.out becomes
                    // Run.out2D. It is read only when requested and present, and a failed read
                    // warns but still lets the method return true.
                    if (bUpdate2D == true)
                    {
                        string output2dPath = outPath + "2D";
                        if (File.Exists(output2dPath))
                        {
                            if (swmmModelInfo.Read2DOutputBinary(output2dPath, nTimeStepIndex, true, ref sErrMessage) == false)
                                ServiceModule.ShowMsg(sErrMessage, MessageCategory.Warning);
                        }
                    }

                    // The design d/D update runs after the time-step read. It runs even when the
                    // 2D read failed or was skipped.
                    swmmModelInfo.UpdateDesignDD(assetRegInfo.MaxDD, assetRegInfo.ConduitCapacities);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Reads the SWMM output's start time, step length and step count for the given scenario,
        /// not the active one. bShowOutputErr only controls the missing-file message. Errors from
        /// the reader itself come back through sErrMessage without being shown, so the caller must
        /// display them.
        /// </summary>
        public static bool ReadSWMMOutputTimeInfo(string sScenario, ref double nStartTime, ref long nStepTime, ref long nTotalStep, ref string sErrMessage, bool bShowOutputErr = true)
        {
            string outPath = AssetService.GetInstance().GetModelOutputPath(sScenario, "", true);
            if (!File.Exists(outPath))
            {
                if (bShowOutputErr) ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Warning);
                return false;
            }
            return ModelService.GetInstance().ReadSWMMOutputTimeInfo(outPath, ref nStartTime, ref nStepTime, ref nTotalStep, ref sErrMessage);
        }

        /// <summary>
        /// Integer counterpart for water outputs. Unlike the SWMM version, it always shows a
        /// warning, both for a missing file and for the reader's error message.
        /// </summary>
        public static bool ReadOutputTimeInfo(string sScenario, ref int nStartTime, ref int nStepTime, ref int nDuration)
        {
            string outPath = AssetService.GetInstance().GetModelOutputPath(sScenario, "", true);
            if (!File.Exists(outPath))
            {
                ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Warning);
                return false;
            }

            string sErrMessage = "";
            bool bRead = ModelService.GetInstance().ReadOutputTimeInfo(outPath, ref nStartTime, ref nStepTime, ref nDuration, ref sErrMessage);
            if (bRead == false)
            {
                ServiceModule.ShowMsg(sErrMessage, MessageCategory.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills the supply and demand series for the scenario, passing a flow conversion factor to
        /// the reader.
        /// </summary>
        public static bool ReadOutputSystemFlowData(string sScenario,
            ref List<TSPoint> pSupplyPoints, ref List<TSPoint> pDemandPoints)
        {
            string outPath = AssetService.GetInstance().GetModelOutputPath(sScenario, "", true);
            if (!File.Exists(outPath))
            {
                ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Warning);
                return false;
            }

            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (assetRegInfo == null) return false;

            // The factor defaults to 1 when there are no water unit infos. Otherwise the first
            // unit entry's Factor is used, so a Factor of 0.5 halves every value the reader scales
            // by this factor.
            float rFlowFactor = 1;
            if (assetRegInfo.WaterUnitInfos != null)
                rFlowFactor = (float)assetRegInfo.WaterUnitInfos[0].Factor;

            string sErrMessage = "";
            bool bRead = ModelService.GetInstance().ReadOutputSystemFlowData(outPath, ref pSupplyPoints, ref pDemandPoints, ref sErrMessage, rFlowFactor);
            if (bRead == false)
            {
                ServiceModule.ShowMsg(sErrMessage, MessageCategory.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resolves an asset ID to its position in the scenario's output file, then reads that
        /// asset's time series. It returns null after a warning if the file or the ID is missing,
        /// and returns null with no message if there is no AssetRegInfo. The water and sewer
        /// branches accept indexes differently, as noted below.
        /// </summary>
        public static List<Dictionary<string, float>> ReadOutputTSData(string sScenario,
            int nAssetType, string sID, float rLength = 0, float rElevation = 0,
            bool bReadMultiTrace = false, double rMaxDepth = 0, int nFlowPrecision = 2, int nOutputPrecision = 2)
        {
            string outPath = AssetService.GetInstance().GetModelOutputPath(sScenario, "", true);
            if (!File.Exists(outPath))
            {
                ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Warning);
                return null;
            }
            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (assetRegInfo == null) return null;
            if (assetRegInfo.IsWater() == true)
            {
                // Water output is indexed separately for nodes and links. WaterNode, Tank and
                // Reservoir are looked up as nodes, and every other type as a link.
                bool bNode = (nAssetType == (int)WaterAssetType.WaterNode || nAssetType == (int)WaterAssetType.Tank || nAssetType == (int)WaterAssetType.Reservoir);

                string sErrMessage = "";
                int nAssetIndex = ModelService.GetInstance().GetAssetOutputIndex(outPath, bNode, sID, ref sErrMessage);
                // Water indexes are accepted only from 1 upward, while the sewer branch below
                // accepts 0 upward. A returned 0 is therefore a lookup failure here but a valid
                // first item there.
                if (nAssetIndex < 1)
                {
                    ServiceModule.ShowMsg("Could not locate '" + sID + "' in output file. " + sErrMessage, MessageCategory.Warning);
                    return null;
                }

                // The water branch hands off to the index-based ReadOutputTSData overload.
                // rMaxDepth is not forwarded; the precision values are.
                List<Dictionary<string, float>> pPointInfos = ReadOutputTSData(sScenario, nAssetType, nAssetIndex,
                    rLength, rElevation, bReadMultiTrace, nFlowPrecision, nOutputPrecision);

                return pPointInfos;
            }
            else
            {
                // The SWMM output is split into sections, so the asset type is mapped to its
                // section before the ID is searched within it.
                SWMMOutputSectionType sectionType = SWMMModelInfo.GetOutputSectionType(nAssetType);

                string sErrMessage = "";
                int nAssetIndex = ModelService.GetInstance().GetAssetOutputIndex(outPath, sectionType, sID, ref sErrMessage);
                if (nAssetIndex < 0)
                {
                    ServiceModule.ShowMsg("Could not locate '" + sID + "' in output file. " + sErrMessage, MessageCategory.Warning);
                    return null;
                }

                // The sewer branch passes 0 for the maximum-flow argument. ReadSWWMMOutputTSData
                // is the variant that forwards a caller-supplied rMaxQ.
                return ReadSWMMOutputTSData(sScenario, nAssetType, nAssetIndex, rMaxDepth, 0, nFlowPrecision, nOutputPrecision);
            }
        }

        /// <summary>
        /// Same ID-to-index lookup as the sewer branch above. It runs whatever IsWater reports and
        /// forwards rMaxQ, which ReadOutputTSData fixes at 0.
        /// </summary>
        public static List<Dictionary<string, float>> ReadSWWMMOutputTSData(string sScenario,
            int nAssetType, string sID, double rMaxDepth = 0, double rMaxQ = 0, int nFlowPrecision = 2, int nOutputPrecision = 2)
        {
            string outPath = AssetService.GetInstance().GetModelOutputPath(sScenario, "", true);
            if (!File.Exists(outPath))
            {
                ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Warning);
                return null;
            }

            SWMMOutputSectionType sectionType = SWMMModelInfo.GetOutputSectionType(nAssetType);

            string sErrMessage = "";
            int nAssetIndex = ModelService.GetInstance().GetAssetOutputIndex(outPath, sectionType, sID, ref sErrMessage);
            if (nAssetIndex < 0)
            {
                ServiceModule.ShowMsg("Could not locate '" + sID + "' in output file. " + sErrMessage, MessageCategory.Warning);
                return null;
            }

            return ReadSWMMOutputTSData(sScenario, nAssetType, nAssetIndex, rMaxDepth, rMaxQ, nFlowPrecision, nOutputPrecision);
        }

        /// <summary>
        /// Reads one SWMM asset's series by its zero-based output index, with unit conversion from
        /// the registration. It returns null when AssetRegInfo is missing (checked before the
        /// file), when the file is missing, or when the read fails. bShowOutputError silences both
        /// warnings but does not change the null result.
        /// </summary>
        public static List<Dictionary<string, float>> ReadSWMMOutputTSData(string sScenario,
            int nAssetType, int nNetworkIndex, double rMaxDepth = 0, double rMaxQ = 0, int nFlowPrecision = 2, int nOutputPrecision = 2, bool bShowOutputError = true)
        {
            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (assetRegInfo == null) return null;

            string outPath = AssetService.GetInstance().GetModelOutputPath(sScenario, "", true);
            if (!File.Exists(outPath))
            {
                if (bShowOutputError) ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Warning);
                return null;
            }

            // The list is created here and filled by ModelService through the ref argument, so a
            // successful call returns the caller a new list each time.
            List<Dictionary<string, float>> pTSInfos = new List<Dictionary<string, float>>();
            string sErrMessage = "";
            if (ModelService.GetInstance().ReadSWMMOutputTSData(outPath, nAssetType, nNetworkIndex, ref pTSInfos, ref sErrMessage, rMaxDepth, rMaxQ, nFlowPrecision, nOutputPrecision, assetRegInfo.SWMMUnitInfos) == false)
            {
                if (bShowOutputError) ServiceModule.ShowMsg(sErrMessage, MessageCategory.Warning);
                return null;
            }
            return pTSInfos;
        }

        /// <summary>
        /// Reads the system-wide SWMM series for the scenario. Unlike the per-asset readers, it
        /// takes flow and output precision from the registration instead of from parameters. A
        /// missing file or a failed read shows a warning and returns null.
        /// </summary>
        public static List<Dictionary<string, float>> ReadSWMMSystemTSData(string sScenario)
        {
            string outPath = AssetService.GetInstance().GetModelOutputPath(sScenario, "", true);
            if (!File.Exists(outPath))
            {
                ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Warning);
                return null;
            }

            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (assetRegInfo == null) return null;

            List<Dictionary<string, float>> pTSInfos = new List<Dictionary<string, float>>();
            string sErrMessage = "";
            if (ModelService.GetInstance().ReadSWMMsystemOutputTSData(outPath, ref pTSInfos, ref sErrMessage, assetRegInfo.FlowPrecision, assetRegInfo.OutputPrecision, assetRegInfo.SWMMUnitInfos) == false)
            {
                ServiceModule.ShowMsg(sErrMessage, MessageCategory.Warning);
                return null;
            }

            return pTSInfos;
        }
    }
}
