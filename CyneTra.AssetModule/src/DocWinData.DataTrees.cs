/*
 * Builds and refreshes the three navigation trees of the DocWinData control: treeViewData for
 * inspection, AI/ML, planning, project and report entries, treeViewModel for model objects and
 * analyses, and treeViewTool for tool commands. InitTree reads the asset registration to choose
 * between a water layout and a non-water layout. It then clears each tree and rebuilds it from
 * fixed keyed nodes, so entries are identified by node key rather than display text. The Update
 * methods later refill the children of one top-level treeViewModel node from a name list returned
 * by the AssetService singleton. Each of them needs InitTree to have created that parent first,
 * and each does nothing when the parent belongs to the other layout.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using CyneTra.Application;

namespace CyneTra.AssetModule
{
    public partial class DocWinData : UserControl, IScenarioActivationHost
    {
        /// <summary>
        /// Rebuilds all three trees from scratch and always returns true. Every node is created
        /// with TreeNodeCollection.Add(key, text, imageIndex, selectedImageIndex), so the first
        /// argument becomes the node Name used by later lookups such as Nodes["MSX"]. Group nodes
        /// pass image 0 with selected image 1, while leaves repeat one index for both states. Each
        /// tree is cleared before it is rebuilt, so a second call replaces the nodes rather than
        /// stacking copies. Any children that the Update methods had filled are discarded with
        /// them.
        /// </summary>
        private bool InitTree()
        {
            // Defaults to the water layout. The flag stays true when the service or its
            // registration info is unavailable, so a missing registration produces the water trees
            // everywhere below.
            bool bIsWaterModel = true;
            AssetService assetService = AssetService.GetInstance();
            if (assetService != null)
            {
                var regInfo = assetService.AssetRegInfo;
                if (regInfo != null)
                    bIsWaterModel = regInfo.IsWater();
            }

            // The data tree is the same for both layouts, except for the standard-specific
            // children under Defect Code.
            treeViewData.Nodes.Clear();
            TreeNode tnInspection = treeViewData.Nodes.Add("Inspection", "Inspection", 0, 1);
            tnInspection.Nodes.Add("CCTVInspection", "CCTV Inspection", 2, 2);
            // Kept in a variable so the standard-specific children can be attached under it.
            TreeNode tnDefectCode = tnInspection.Nodes.Add("DefectCode", "Defect Code", 3, 3);

            // Add standard-specific nodes based on active asset type
            var assetServiceForDefectCodes = Application.AssetService.GetInstance();
            // Looks up the registration again using null-conditional access. A null service, a
            // null registration or a water registration all skip the standard nodes, so only a
            // non-water registration reaches AddDefectCodeStandardNodes.
            var regInfoForDefectCodes = assetServiceForDefectCodes?.AssetRegInfo;
            if (regInfoForDefectCodes != null && !regInfoForDefectCodes.IsWater())
            {
                // The active asset type read from the registration is passed on together with the
                // Defect Code node.
                int activeAssetType = regInfoForDefectCodes.GetActiveAssetType();
                AddDefectCodeStandardNodes(tnDefectCode, activeAssetType);
            }

            // Added to Inspection rather than to Defect Code, so it always comes right after
            // Defect Code, whatever children were attached there.
            tnInspection.Nodes.Add("RehabCost", "R&R Cost", 4, 4);
            
            // The AI/ML group holds a nested Failure Prediction group, which uses the same 0/1
            // group images as the top-level groups, followed by three leaves.
            TreeNode tnAIAssetDeterioration = treeViewData.Nodes.Add("AIML", "AI/ML", 0, 1);
            var tnFailurePrediction = tnAIAssetDeterioration.Nodes.Add("AIFailurePrediction", "Failure Prediction", 0, 1);
            tnFailurePrediction.Nodes.Add("AIFailurePredictionResults", "Failure Prediction Results", 5, 5);
            tnFailurePrediction.Nodes.Add("AIFailurePredictionChart", "Failure Prediction Chart", 8, 8);
            tnFailurePrediction.Nodes.Add("AIFailureRootCause", "Failure Root Cause", 6, 6);
            tnAIAssetDeterioration.Nodes.Add("AILoadForecast", "Demand Forecast Results", 5, 5);
            tnAIAssetDeterioration.Nodes.Add("AIAnomalyDetection", "Anomaly Detection", 6, 6);
            tnAIAssetDeterioration.Nodes.Add("AITSForecast", "Timeseries Forecast", 8, 8);

            /////////////////Rehab Planning/////////////////
            TreeNode tnLpofCofNode = treeViewData.Nodes.Add("LOF", "LOF", 0, 1);
            
            TreeNode tnLpofCofNode_ = tnLpofCofNode;

            // The LOF node above gets no children in this method. Risk gets a single results leaf.
            TreeNode tnRiskPlanNode = treeViewData.Nodes.Add("Risk", "Risk", 0, 1); 
            tnRiskPlanNode.Nodes.Add("RiskResults", "Risk Results", 5, 5);

            // The key RehabPlan differs from the shown text CIP, so any code matching this node
            // must use the key.
            TreeNode tnRehabPlanNode = treeViewData.Nodes.Add("RehabPlan", "CIP", 0, 1);
            tnRehabPlanNode.Nodes.Add("RehabAI", "AI/ML Root Cause", 5, 5);
            tnRehabPlanNode.Nodes.Add("RehabDecisionTree", "R&R Diagram", 5, 5);
            tnRehabPlanNode.Nodes.Add("RehabLCCA", "LCCA", 5, 5);

            // Each scenario name from the service becomes a leaf keyed "AssetProject" plus the
            // name, with the bare name as its text. For example, a scenario "Phase1" gives key
            // "AssetProjectPhase1" and text "Phase1".
            TreeNode root = treeViewData.Nodes.Add("Project", "Project Management", 0, 1);
            // A null service or a null or empty array leaves Project Management with no children.
            var slist_ = Application.AssetService.GetInstance()?.GetProjectManagementScenarioNames(5);
            if (slist_ != null && slist_.Length > 0)
            {
                for (int i = 0; i < slist_.Length; i++)
                {
                    var sname_ = slist_[i];
                    // Null or empty names are skipped, so no leaf gets a blank label or a key that
                    // is just the prefix.
                    if (string.IsNullOrEmpty(sname_))
                    {
                        continue;
                    }
                    root.Nodes.Add("AssetProject" + sname_, sname_, 20, 20);
                }
            }

            TreeNode tnReport = treeViewData.Nodes.Add("Report", "Report", 0, 1);
            tnReport.Nodes.Add("FailurePredictionSummary", "Failure Prediction Summary", 7, 7);
            tnReport.Nodes.Add("RiskSummary", "Risk Summary", 7, 7);

            // Expands every data node, including any Defect Code children and project scenarios.
            // This happens before the model tree is built.
            treeViewData.ExpandAll();

            // The model tree layout depends on bIsWaterModel. Both branches start with the
            // DigitalTwinSummary and DigitalTwinStatusReport keys, so code that matches those keys
            // works in either layout.
            treeViewModel.Nodes.Clear();
            if (!bIsWaterModel)
            {
                // Non-water layout. Only Network and Run Options are expanded explicitly; the
                // other groups stay collapsed until treeViewModel is expanded elsewhere.
                TreeNode copy = treeViewModel.Nodes.Add("DigitalTwinSummary", "System", 26, 26);
                TreeNode stateReport = treeViewModel.Nodes.Add("DigitalTwinStatusReport", "Status Report", 56, 56);

                TreeNode tnNetworkNode = treeViewModel.Nodes.Add("Network", "Network", 0, 1);
                tnNetworkNode.Nodes.Add("NetworkJunction", "Junctions", 5, 5);
                tnNetworkNode.Nodes.Add("NetworkOutfall", "Outfalls", 5, 5);
                tnNetworkNode.Nodes.Add("NetworkDivider", "Dividers", 5, 5);
                tnNetworkNode.Nodes.Add("NetworkStorage", "Storages", 5, 5);
                // Entries with empty text and keys like NetworkSeparator1 carry no label. The two
                // of them split the Network children into three runs.
                tnNetworkNode.Nodes.Add("NetworkSeparator1", "", 19, 19);
                tnNetworkNode.Nodes.Add("NetworkPump", "Pumps", 5, 5);
                tnNetworkNode.Nodes.Add("NetworkOrifice", "Orifices", 5, 5);
                tnNetworkNode.Nodes.Add("NetworkWeir", "Weirs", 5, 5);
                tnNetworkNode.Nodes.Add("NetworkOutlet", "Outlets", 5, 5);
                tnNetworkNode.Nodes.Add("NetworkConduit", "Conduits", 5, 5);
                tnNetworkNode.Nodes.Add("NetworkSeparator2", "", 19, 19);
                tnNetworkNode.Nodes.Add("NetworkSubcatchment", "Subcatchments", 5, 5);
                tnNetworkNode.Nodes.Add("Network2DMesh", "2D Meshes", 5, 5);
                tnNetworkNode.ExpandAll();
                TreeNode tnRunOptions = treeViewModel.Nodes.Add("RunOptions", "Run Options", 0, 1);
                tnRunOptions.Nodes.Add("OptionGeneral", "General", 17, 17);
                tnRunOptions.Nodes.Add("OptionDates", "Dates", 17, 17);
                tnRunOptions.Nodes.Add("OptionTimeSteps", "Time Steps", 17, 17);
                tnRunOptions.Nodes.Add("OptionDynamicWave", "Dynamic Wave", 17, 17);
                tnRunOptions.Nodes.Add("OptionImplicit", "Implicit FSGI", 17, 17);
                tnRunOptions.Nodes.Add("OptionInterfaceFiles", "Interface Files", 17, 17);
                tnRunOptions.Nodes.Add("OptionTimeEvents", "Events", 17, 17);
                tnRunOptions.ExpandAll();

                // Climatology Node
                TreeNode tnClimate = treeViewModel.Nodes.Add("Climatology", "Climatology", 27, 27);

                TreeNode tnHydrology = treeViewModel.Nodes.Add("Hydrology", "Hydrology", 0, 1);
                tnHydrology.Nodes.Add("NetworkRaingage", "Rain Gages", 5, 5);
                tnHydrology.Nodes.Add("HydrologyAquifer", "Aquifers", 28, 28);
                tnHydrology.Nodes.Add("HydrologySnowPack", "Snow Packs", 29, 29);
                tnHydrology.Nodes.Add("HydrologyUnitHydrograph", "Unit Hydrographs", 30, 30);
                tnHydrology.Nodes.Add("HydrologyLIDControl", "LID Controls", 31, 31);

                TreeNode tnHydraulic = treeViewModel.Nodes.Add("Hydraulic", "Hydraulics", 0, 1);
                tnHydraulic.Nodes.Add("HydraulicStreet", "Streets", 32, 32);
                tnHydraulic.Nodes.Add("HydraulicInlet", "Inlets", 33, 33);
                tnHydraulic.Nodes.Add("HydraulicTransect", "Transects", 34, 34);
                // Here ControlRuleBased is a child of Hydraulics, while the water layout puts the
                // same key under a Controls group. A lookup by this key must therefore search the
                // right parent.
                TreeNode tnRule = tnHydraulic.Nodes.Add("ControlRuleBased", "Controls", 15, 15);

                TreeNode tnQuality = treeViewModel.Nodes.Add("Quality", "Quality", 0, 1);
                tnQuality.Nodes.Add("QualityPollutant", "Pollutants", 35, 35);
                tnQuality.Nodes.Add("QualityLanduse", "Land Uses", 36, 36);
                tnQuality.Nodes.Add("QualityH2S", "H2S", 47, 47);

                // Curves, Time Series and Patterns are added here as groups with no children.
                TreeNode tnCurve = treeViewModel.Nodes.Add("Curve", "Curves", 0, 1);
                TreeNode tnTimeSeries = treeViewModel.Nodes.Add("TimeSeries", "Time Series", 0, 1);
                TreeNode tnPattern = treeViewModel.Nodes.Add("Pattern", "Patterns", 0, 1);
                // The top-level separators each use a distinct key (NetworkSeparatorDesign,
                // NetworkSeparator3, NetworkSeparator4), because the keyed indexer returns only
                // the first match.
                treeViewModel.Nodes.Add("NetworkSeparatorDesign", "", 19, 19);
                TreeNode tnConduitCapacity = treeViewModel.Nodes.Add("ConduitCapacity", "Conduit Capacity", 55, 55);
                TreeNode tnDesignHGL = treeViewModel.Nodes.Add("DesignHGL", "Design HGL", 57, 57);
                TreeNode tnDesignTractiveForce = treeViewModel.Nodes.Add("TractiveForceDesign", "Tractive Stress Design", 75, 75);
                treeViewModel.Nodes.Add("NetworkSeparator3", "", 19, 19);
                // RDII and SubcatchCalibration start empty. UpdateRDIITree and
                // UpdateSubcatchRDIITree fill them later, and these keys exist only in this
                // layout.
                TreeNode tnRDII = treeViewModel.Nodes.Add("RDII", "RDII Calibration", 0, 1);
                TreeNode tnSubcatchRDII = treeViewModel.Nodes.Add("SubcatchCalibration", "Sensitivity Analysis - Subcatchment", 0, 1);
                TreeNode tnRDIISen = treeViewModel.Nodes.Add("RDIISensitivity", "Sensitivity Analysis - RDII", 0, 1);
                TreeNode tnDSD = treeViewModel.Nodes.Add("StormDesigner", "Design Storm Wizard", 54, 54);
                treeViewModel.Nodes.Add("NetworkSeparator4", "", 19, 19);
                TreeNode tnFloodModeling = treeViewModel.Nodes.Add("FloodModeling", "2D Ponding", 46, 46);
                TreeNode tnOutageAnalysis = treeViewModel.Nodes.Add("OutageAnalysis", "Outage/Bypass Analysis", 58, 58);
                // Temperature Modeling is added as an empty group.
                TreeNode tnIDSet = treeViewModel.Nodes.Add("TemperatureModel", "Temperature Modeling", 0, 1);
                // 2DModeling starts empty and is filled by Update2DModelTree, which finds it only
                // in this layout.
                TreeNode tn2DIDSet = treeViewModel.Nodes.Add("2DModeling", "1D/2D Modeling", 0, 1);
            }
            else
            {
                // digital twin summary
                TreeNode copy = treeViewModel.Nodes.Add("DigitalTwinSummary", "System", 26, 26);
                TreeNode stateReport = treeViewModel.Nodes.Add("DigitalTwinStatusReport", "Status Report", 56, 56);
                // Only the water layout adds this Summary report entry after Status Report.
                TreeNode tnDigitalTwinSummaryReport = treeViewModel.Nodes.Add("DigitalTwinSummaryReport", "Summary", 40, 40);

                // Of the water network children, only the NetworkJunction and NetworkPump keys
                // also appear in the non-water layout.
                TreeNode tnNetworkNode = treeViewModel.Nodes.Add("Network", "Network", 0, 1);
                tnNetworkNode.Nodes.Add("NetworkJunction", "Junctions", 5, 5);
                tnNetworkNode.Nodes.Add("NetworkTank", "Tanks", 5, 5);
                tnNetworkNode.Nodes.Add("NetworkReservoir", "Reservoirs", 5, 5);
                tnNetworkNode.Nodes.Add("NetworkPump", "Pumps", 5, 5);
                tnNetworkNode.Nodes.Add("NetworkValve", "Valves", 5, 5);
                tnNetworkNode.Nodes.Add("NetworkPipe", "Pipes", 5, 5);
                tnNetworkNode.ExpandAll();

                // Patterns and Curves keep the same keys as the non-water layout, but here
                // Patterns comes first.
                treeViewModel.Nodes.Add("Pattern", "Patterns", 0, 1);
                treeViewModel.Nodes.Add("Curve", "Curves", 0, 1);
                // In this layout, rule-based control sits beside a simple-control leaf inside its
                // own Controls group.
                TreeNode tnControl = treeViewModel.Nodes.Add("Control", "Controls", 0, 1);
                tnControl.Nodes.Add("ControlSimple", "Simple Control", 14, 14);
                tnControl.Nodes.Add("ControlRuleBased", "Rule-Based Control", 15, 15);

                // The water run options use keys that differ from the non-water Run Options
                // children, apart from the shared RunOptions parent key.
                TreeNode tnRunOptions = treeViewModel.Nodes.Add("RunOptions", "Run Options", 0, 1);
                tnRunOptions.Nodes.Add("OptionHydraulic", "Hydraulics", 17, 17);
                tnRunOptions.Nodes.Add("OptionQuality", "Water Quality", 17, 17);
                tnRunOptions.Nodes.Add("OptionReactions", "Reactions", 17, 17);
                tnRunOptions.Nodes.Add("OptionTimes", "Times", 17, 17);
                tnRunOptions.Nodes.Add("OptionEnergy", "Energy", 17, 17);
                tnRunOptions.ExpandAll();
                // MSX, UDF and Surge start empty. UpdateMSXTree, UpdateUDFTree and UpdateSurgeTree
                // fill them. Their top-level lookups fail in the non-water layout, which turns
                // those methods into no-ops there.
                treeViewModel.Nodes.Add("MSX", "MSX", 0, 1);
                treeViewModel.Nodes.Add("UDF", "UDF", 0, 1);
                treeViewModel.Nodes.Add("Surge", "Surge", 0, 1);
                // SystemSafety starts empty and is filled by UpdateFireflowTree.
                treeViewModel.Nodes.Add("SystemSafety", "System Safety/Fire Flow", 0, 1);
                TreeNode tnFireFlowPhase = treeViewModel.Nodes.Add("SimultaneousFireFlow", "Simultaneous Fire Flow", 38, 38);
                TreeNode tnHydrantFlowCurve = treeViewModel.Nodes.Add("FireflowCapacityCurve", "Fire Flow Capacity Curve", 24, 24);
                treeViewModel.Nodes.Add("FireflowSeparator1", "", 19, 19);
                TreeNode tnSystemCurve = treeViewModel.Nodes.Add("SystemCurve", "System Head Curve", 23, 23);
                TreeNode tnBreakAnalysis = treeViewModel.Nodes.Add("BreakAnalysis", "Pipe Break Analysis", 60, 60);
                treeViewModel.Nodes.Add("IsolationSeparator1", "", 19, 19);
                TreeNode tnIsolated = treeViewModel.Nodes.Add("Isolation", "Isolation Simulation", 51, 51);
                TreeNode tnValvePrioritization = treeViewModel.Nodes.Add("ValvePrioritization", "Valve Replacement Prioritization", 64, 64);
                treeViewModel.Nodes.Add("CalibrationSeparator1", "", 19, 19);
                TreeNode tnScadaData = treeViewModel.Nodes.Add("SCADADataManager", "SCADA Data Manager", 69, 69);
                TreeNode tnFireFlow = treeViewModel.Nodes.Add("FireflowTest", "Hydrant Flow Calibration", 0, 1);
                TreeNode tnWaterCalibration = treeViewModel.Nodes.Add("WaterCalibration", "Sensitivity Analysis/GA Optimization", 0, 1);
                // This group starts empty and is filled by UpdateATLiveTree from GetLiveFiles.
                TreeNode tnDynamicIDSet = treeViewModel.Nodes.Add("ATLive", "ATLive", 0, 1);
                treeViewModel.Nodes.Add("EnergySeparator1", "", 19, 19);
                TreeNode tnEnergyReporting = treeViewModel.Nodes.Add("EnergyReport", "Energy Consumption", 43, 43);
                TreeNode tnPressureZoneAnalysis = treeViewModel.Nodes.Add("PressureZoneAnalysis", "Pressure Zone Analysis", 50, 50);
            }

            // The tool tree shares its group structure between layouts, with layout-specific
            // entries inserted inside the groups.
            treeViewTool.Nodes.Clear();

            TreeNode tnMapToolsNode = treeViewTool.Nodes.Add("MapTools", "Mapping", 10, 10);
            tnMapToolsNode.Nodes.Add("MapDefaultMap", "Create Default Map View", 9, 9);
            tnMapToolsNode.Nodes.Add("Map3DView", "Create 3D View", 11, 11);
            // The water-only drawing entries and their two separators come before Draw Sensors,
            // which both layouts share.
            if (bIsWaterModel)
            {
                tnMapToolsNode.Nodes.Add("MapDrawCheckValve", "Draw Check Valves", 18, 18);
                tnMapToolsNode.Nodes.Add("MapDrawInlineMeter", "Draw In-Line Meters", 18, 18);
                tnMapToolsNode.Nodes.Add("MapDrawValveTypes", "Show Control Valve Types", 18, 18);
                tnMapToolsNode.Nodes.Add("MapDrawSeparator1", "", 19, 19);
                tnMapToolsNode.Nodes.Add("MapDrawClosedPipe", "Draw Closed Links (Initial Status)", 18, 18);
                tnMapToolsNode.Nodes.Add("MapDrawClosedPipeCurrentTime", "Draw Closed Links (Current Time Step)", 18, 18);
                tnMapToolsNode.Nodes.Add("MapDrawSeparator2", "", 19, 19);
                tnMapToolsNode.Nodes.Add("MapDrawSurgeDevice", "Draw Surge Protection Devices", 18, 18);
            }
            else
            {
                tnMapToolsNode.Nodes.Add("MapDrawSubcatchmentOutlet", "Draw Subcatchment Outlets", 18, 18);
                tnMapToolsNode.Nodes.Add("MapDrawInletConnection", "Draw Inlet Connections", 18, 18);
                tnMapToolsNode.Nodes.Add("MapDrawFlapGate", "Draw Flap Gates", 18, 18);
                tnMapToolsNode.Nodes.Add("MapDrawForceMain", "Draw Force Mains", 18, 18);
            }
            tnMapToolsNode.Nodes.Add("MapDrawSensor", "Draw Sensors", 18, 18);
            tnMapToolsNode.Nodes.Add("MapSeparator1", "", 19, 19);
            tnMapToolsNode.Nodes.Add("MapContourMap", "Create Contour Map", 25, 25);
            // The meter pressure map entry is water-only and is appended after the contour map
            // entry.
            if (bIsWaterModel)
            {
                tnMapToolsNode.Nodes.Add("MapMeterPressureMap", "Create Meter Pressure Map", 18, 18);
            }

            TreeNode tnDataToolsNode = treeViewTool.Nodes.Add("DataTools", "Data Management", 10, 10);
            tnDataToolsNode.Nodes.Add("DataPackageProject", "Package Project", 18, 18);
            tnDataToolsNode.Nodes.Add("DataProjectLog", "Project Log", 61, 61);
            tnDataToolsNode.Nodes.Add("DataSeparator1", "", 19, 19);
            tnDataToolsNode.Nodes.Add("DataAddMappingFields", "Add Asset Mapping Fields", 18, 18);

            TreeNode tnGeoToolsNode = treeViewTool.Nodes.Add("GeoTools", "Utilities", 10, 10);
            // The volume calculator is water-only. Break History Data is added in both layouts.
            if (bIsWaterModel)
            {
                tnGeoToolsNode.Nodes.Add("GeoPipeVolumeCalculator", "Water Volume Calculator", 18, 18);
            }
            tnGeoToolsNode.Nodes.Add("GeoBreakHistoryData", "Break History Data", 18, 18);

            TreeNode tnExchangeNode = treeViewTool.Nodes.Add("ExchangeTools", "Exchange", 10, 10);
            tnExchangeNode.Nodes.Add("ExchangeReflectINPFile", "Reflect INP File Changes", 18, 18);
            tnExchangeNode.Nodes.Add("ExchangeImportNetworkFile", "Import Digital Twin Network File", 18, 18);
            tnExchangeNode.Nodes.Add("ExchangeImportMultipleScenarios", "Import Multiple Scenarios", 74, 74);
            tnExchangeNode.Nodes.Add("ExchangeImportInfoTables", "Import Information Tables", 18, 18);

            tnExchangeNode.Nodes.Add("ExchangeSeparator1", "", 19, 19);
            // Both branches use the key ExchangeExportINPFile and differ only in the label, so a
            // single key match serves either layout.
            if (bIsWaterModel)
            {
                tnExchangeNode.Nodes.Add("ExchangeExportINPFile", "Export to EPANET INP File", 18, 18);
            }
            else
            {
                tnExchangeNode.Nodes.Add("ExchangeExportINPFile", "Export to EPA SWMM5 INP File", 18, 18);
            }
            tnExchangeNode.Nodes.Add("ExchangeExportCenter", "Export to Geodatabase", 18, 18);
            tnExchangeNode.Nodes.Add("ExchangeExportSummary", "Export to CSV Files", 18, 18);

            TreeNode tnValidationToolsNode = treeViewTool.Nodes.Add("ValidationTools", "Verification", 10, 10);
            tnValidationToolsNode.Nodes.Add("ValidateDifferentAttribute", "Different Attribute Pipes", 18, 18);

            TreeNode tnModelBuilderNode = treeViewTool.Nodes.Add("DigitalTwinBuildingTools", "Twin Builder", 10, 10);
            tnModelBuilderNode.Nodes.Add("TwinBuildingImportManagement", "Import Center", 72, 72);
            // Only in the non-water layout is the rainfall import placed between Import Center and
            // Connectivity Builder.
            if (!bIsWaterModel)
                tnModelBuilderNode.Nodes.Add("TwinBuildingImportRainfall", "Import Spatial Rainfall Data", 18, 18);

            tnModelBuilderNode.Nodes.Add("TwinBuildingPopulateConnectivity", "Connectivity Builder", 73, 73);
            tnModelBuilderNode.Nodes.Add("TwinBuildingSeparator1", "", 19, 19);
            // The non-water builder list ends with a nested Subcatchment Toolset group that has
            // its own separator. The final treeViewTool.ExpandAll opens it along with everything
            // else.
            if (!bIsWaterModel)
            {
                tnModelBuilderNode.Nodes.Add("TwinBuildingDemandManagement", "Inflow Builder", 18, 18);
                tnModelBuilderNode.Nodes.Add("TwinBuildingServiceAreas", "Create Service Areas", 18, 18);
                tnModelBuilderNode.Nodes.Add("TwinBuildingMeterConnection", "Create Service Laterals", 18, 18);
                tnModelBuilderNode.Nodes.Add("TwinBuildingStorageCompensation", "Service Lateral Storage Compensation", 18, 18);
                tnModelBuilderNode.Nodes.Add("TwinBuildingSeparator2", "", 19, 19);
                tnModelBuilderNode.Nodes.Add("TwinBuildingRDIIBuilder", "RDII Builder", 18, 18);
                tnModelBuilderNode.Nodes.Add("TwinBuildingPeakingFactorCalculator", "Peaking Factor Calculator", 18, 18);
                tnModelBuilderNode.Nodes.Add("TwinBuildingPeakingPopCoverage", "Population Coverage Calculator", 18, 18);
                tnModelBuilderNode.Nodes.Add("TwinBuildingSeparator22", "", 19, 19);
                tnModelBuilderNode.Nodes.Add("TwinBuildingMinorlossCalculator", "Minor Loss Calculator", 18, 18);
                tnModelBuilderNode.Nodes.Add("TwinBuildingTransectCreator", "Transect Creator", 18, 18);
                tnModelBuilderNode.Nodes.Add("TwinBuildingDualDrainageGenerator", "Dual Drainage Generator", 18, 18);
                tnModelBuilderNode.Nodes.Add("TwinBuildingSeparator23", "", 19, 19);
                TreeNode tnSubcatchment = tnModelBuilderNode.Nodes.Add("TwinBuildingSubcatchment", "Subcatchment Toolset", 10, 10);
                tnSubcatchment.Nodes.Add("TwinBuildingSubcatchmentFillSink", "Fill Sinks", 18, 18);
                tnSubcatchment.Nodes.Add("TwinBuildingSubcatchmentFlowDirection", "Flow Direction", 18, 18);
                tnSubcatchment.Nodes.Add("TwinBuildingSubcatchmentFlowAccumulation", "Flow Accumulation", 18, 18);
                tnSubcatchment.Nodes.Add("TwinBuildingSubcatchmentSnapOutlet", "Pour Points", 18, 18);
                tnSubcatchment.Nodes.Add("TwinBuildingSubcatchmentWatershed", "Watershed", 18, 18);
                tnSubcatchment.Nodes.Add("TwinBuildingSubcatchmentSeparator1", "", 19, 19);
                tnSubcatchment.Nodes.Add("TwinBuildingSubcatchmentCalculateWidth", "Calculate Width", 18, 18);
                tnSubcatchment.Nodes.Add("TwinBuildingSubcatchmentCalculateSlope", "Calculate Slope", 18, 18);
                tnSubcatchment.Nodes.Add("TwinBuildingSubcatchmentAssignOutlet", "Assign Outlet", 18, 18);
            }
            else
            {
                // The water list reuses the keys TwinBuildingDemandManagement,
                // TwinBuildingServiceAreas and TwinBuildingMeterConnection, changing only some
                // labels.
                tnModelBuilderNode.Nodes.Add("TwinBuildingDemandManagement", "Demand Builder", 18, 18);
                tnModelBuilderNode.Nodes.Add("TwinBuildingServiceAreas", "Create Service Areas", 18, 18);
                tnModelBuilderNode.Nodes.Add("TwinBuildingMeterConnection", "Create Meter Connections", 18, 18);
                tnModelBuilderNode.Nodes.Add("TwinBuildingSeparator2", "", 19, 19);
            }
            tnModelBuilderNode.Nodes.Add("TwinBuildingElevationManagement", "Elevation Manager", 18, 18);
            // Calculate Inverts is placed between Elevation Manager and Calculate Geometry only in
            // the non-water layout.
            if (!bIsWaterModel) tnModelBuilderNode.Nodes.Add("TwinBuildingCalculateInvert", "Calculate Inverts", 18, 18);
            tnModelBuilderNode.Nodes.Add("TwinBuildingCalculateGeometry", "Calculate Geometry", 18, 18);
            tnModelBuilderNode.Nodes.Add("TwinBuildingSeparator3", "", 19, 19);
            // Its label matches the model tree's SCADADataManager entry, but the key is different:
            // TwinBuildingCalibrationManagement.
            tnModelBuilderNode.Nodes.Add("TwinBuildingCalibrationManagement", "SCADA Data Manager", 69, 69);
            tnModelBuilderNode.Nodes.Add("TwinBuildingChangeID", "Change Asset ID", 18, 18);
            tnModelBuilderNode.Nodes.Add("TwinBuildingSeparator4", "", 19, 19);
            tnModelBuilderNode.Nodes.Add("TwinBuildingUpdateGeometryToTwin", "Update Geometry Data from Map", 18, 18);
            tnModelBuilderNode.Nodes.Add("TwinBuildingRedrawMapFromTwin", "Redraw Map from DB", 18, 18);

            // The skeletonization group exists only in the non-water layout and sits between Twin
            // Builder and GIS-Network Cleanup.
            if (!bIsWaterModel)
            {
                TreeNode tnCleanupToolsNode = treeViewTool.Nodes.Add("NetworkSkeletonization", "Network Skeletonization", 10, 10);
                tnCleanupToolsNode.Nodes.Add("SkeletonizerReduce", "Reduce Branches", 18, 18);
                tnCleanupToolsNode.Nodes.Add("SkeletonizerMerge", "Merge Conduits", 18, 18);
            }

            TreeNode tnCleanupTool = treeViewTool.Nodes.Add("ConnectTools", "GIS-Network Cleanup", 10, 10);
            tnCleanupTool.Nodes.Add("ConnectNDA", "Network Data Analysis", 44, 44);
            tnCleanupTool.Nodes.Add("ConnectSeparator0", "", 19, 19);
            tnCleanupTool.Nodes.Add("ConnectSearchPipeSplit", "Search Pipe-Splits", 18, 18);
            tnCleanupTool.Nodes.Add("ConnectFixPipeSplit", "Split Pipes", 18, 18);
            tnCleanupTool.Nodes.Add("ConnectSeparator1", "", 19, 19);
            tnCleanupTool.Nodes.Add("ConnectSearchVicinityJunction", "Search Vicinity Junctions", 18, 18);
            tnCleanupTool.Nodes.Add("ConnectMergeVicinityJunction", "Merge Vicinity Junctions", 18, 18);
            tnCleanupTool.Nodes.Add("ConnectSeparator2", "", 19, 19);
            tnCleanupTool.Nodes.Add("ConnectSearchCrossingPipe", "Search Intersecting Pipes", 18, 18);
            tnCleanupTool.Nodes.Add("ConnectFixCrossingPipe", "Fix Intersecting Pipes", 18, 18);
            tnCleanupTool.Nodes.Add("ConnectSeparator3", "", 19, 19);
            // Both branches add the same three keys, so handlers for the direction tools do not
            // depend on the layout; only the labels change.
            if(bIsWaterModel)
            {
                tnCleanupTool.Nodes.Add("ConnectSearchPumpValveDirection", "Verify Pump/Valve Directions", 18, 18);
                tnCleanupTool.Nodes.Add("ConnectFixPumpValveDirection", "Fix Pump/Valve Directions", 18, 18);
                tnCleanupTool.Nodes.Add("ConnectReversePipeDirection", "Reverse Directions of Selected Pipes", 18, 18);
            }
            else
            {
                tnCleanupTool.Nodes.Add("ConnectSearchPumpValveDirection", "Verify Pump Directions", 18, 18);
                tnCleanupTool.Nodes.Add("ConnectFixPumpValveDirection", "Fix Pump Directions", 18, 18);
                tnCleanupTool.Nodes.Add("ConnectReversePipeDirection", "Reverse Directions of Selected Conduits", 18, 18);
            }
            // The non-water conversion entries bring their own separator, ConnectSeparator301. In
            // the water list, the direction entries go straight to ConnectSeparator4.
            if(!bIsWaterModel)
            {
                tnCleanupTool.Nodes.Add("ConnectSeparator301", "", 19, 19);
                tnCleanupTool.Nodes.Add("ConnectConvertAssetTypeNode", "Convert Node Asset Type", 18, 18);
                tnCleanupTool.Nodes.Add("ConnectConvertAssetTypeLink", "Convert Link Asset Type", 18, 18);
            }
            tnCleanupTool.Nodes.Add("ConnectSeparator4", "", 19, 19);
            tnCleanupTool.Nodes.Add("ConnectSearchParallelPipe", "Trace Parallel Pipes", 18, 18);
            tnCleanupTool.Nodes.Add("ConnectSearchDisconnectedPipe", "Trace Disconnected Pipes", 18, 18);
            tnCleanupTool.Nodes.Add("ConnectSearchDisconnectedJunctions", "Trace Disconnected Junctions", 18, 18);
            tnCleanupTool.Nodes.Add("ConnectSeparator5", "", 19, 19);
            tnCleanupTool.Nodes.Add("ConnectTraceDownstream", "Trace Downstream", 18, 18);
            tnCleanupTool.Nodes.Add("ConnectTraceUpstream", "Trace Upstream", 18, 18);
            tnCleanupTool.Nodes.Add("ConnectTraceInBetween", "Trace In-Between", 18, 18);
            tnCleanupTool.Nodes.Add("ConnectTraceNetwork", "Trace Network", 18, 18);

            // Both attach calls receive false while m_bProjectClosing is set and true otherwise.
            // They run after the fixed tool groups are built and before the final expand.
            m_scriptTree.AttachRoot(!m_bProjectClosing);
            m_notebookTree.AttachRoot(!m_bProjectClosing);

            // Expands every tool group, including the nested Subcatchment Toolset.
            treeViewTool.ExpandAll();

            return true;
        }

        /// <summary>
        /// Rebuilds the children of the top-level SystemSafety node from GetFireflowFiles. Each
        /// non-empty name becomes a leaf keyed "SystemSafety" plus the name, with the name as its
        /// text. For example, "Case1" gives key "SystemSafetyCase1". The node exists only in the
        /// water layout, so in the other layout the method returns at once.
        /// </summary>
        private void UpdateFireflowTree()
        {
            // Any exception is caught and ignored, including one raised when the service instance
            // is null. The node can then be left holding only the leaves added before the failure.
            try
            {
                // ContainsKey checks only the top-level collection, so the parent must be a root
                // node of treeViewModel, as InitTree creates it.
                if (!this.treeViewModel.Nodes.ContainsKey("SystemSafety")) return;
                TreeNode bcaseNode = this.treeViewModel.Nodes["SystemSafety"];
                if (bcaseNode == null) return;

                // Clearing before adding lets the method be called repeatedly without duplicate
                // leaves. A null or empty list leaves the node empty.
                bcaseNode.Nodes.Clear();
                List<string> slist = AssetService.GetInstance().GetFireflowFiles();
                if (slist != null && slist.Count > 0 && this.treeViewModel != null)
                {
                    foreach (var s in slist)
                    {
                        var ssname = s;
                        if (string.IsNullOrEmpty(ssname))
                        {
                            continue;
                        }

                        var sname = ssname;
                        bcaseNode.Nodes.Add("SystemSafety" + ssname, sname, 16, 16);
                    }
                }
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Update MSX tree nodes.
        /// </summary>
        private void UpdateMSXTree()
        {
            // Rebuilds the MSX children from GetMSXFiles. The leaf key is "MSX" plus the bare
            // name, and the text gets " (Active)" when the name equals the active model name. For
            // example, with active model "base", the file "base" gives text "base (Active)" but
            // key "MSXbase", so lookups by key are unaffected by the suffix.
            try
            {
                if (!this.treeViewModel.Nodes.ContainsKey("MSX")) return;
                TreeNode bcaseNode = this.treeViewModel.Nodes["MSX"];
                if (bcaseNode == null) return;

                // Old children are removed first, so a refresh after the active model changes
                // moves the " (Active)" marker instead of adding a second entry.
                bcaseNode.Nodes.Clear();

                List<string> slist = AssetService.GetInstance().GetMSXFiles();
                if (slist != null && slist.Count > 0)
                {
                    // The active name is requested once per refresh, and only when the list has
                    // entries. A null active name equals none of the non-empty names, so no entry
                    // is marked.
                    string activeMSXModel = AssetService.GetInstance().GetActiveMSXModelName();
                    foreach (var s in slist)
                    {
                        var ssname = s;
                        if (string.IsNullOrEmpty(ssname))
                        {
                            continue;
                        }

                        var sname = ssname;
                        if(ssname == activeMSXModel)
                            sname += " (Active)";
                        bcaseNode.Nodes.Add("MSX" + ssname, sname, 48, 48);
                    }
                }
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Update Surge tree nodes.
        /// </summary>
        private void UpdateSurgeTree()
        {
            // Rebuilds the Surge children from GetSurgeFiles, keyed "Surge" plus the name. The
            // parent exists only in the water layout. Errors are swallowed the same way as in the
            // other update methods.
            try
            {
                if (!this.treeViewModel.Nodes.ContainsKey("Surge")) return;
                TreeNode bcaseNode = this.treeViewModel.Nodes["Surge"];
                if (bcaseNode == null) return;

                bcaseNode.Nodes.Clear();

                List<string> slist = AssetService.GetInstance().GetSurgeFiles();
                if (slist != null && slist.Count > 0)
                {
                    foreach (var s in slist)
                    {
                        var ssname = s;
                        if (string.IsNullOrEmpty(ssname))
                        {
                            continue;
                        }

                        var sname = ssname;
                        bcaseNode.Nodes.Add("Surge" + ssname, sname, 59, 59);
                    }
                }
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Rebuilds the 2DModeling children from Get2DModelNames, keyed "2DModeling" plus the name.
        /// The parent exists only in the non-water layout. Unlike the other update methods, this
        /// one also skips whitespace-only names. A null list returns after the children have
        /// already been cleared, so the node ends up empty.
        /// </summary>
        private void Update2DModelTree()
        {
            try
            {
                if (!this.treeViewModel.Nodes.ContainsKey("2DModeling")) return;
                TreeNode bcaseNode = this.treeViewModel.Nodes["2DModeling"];
                if (bcaseNode == null) return;

                bcaseNode.Nodes.Clear();
                var slist = AssetService.GetInstance().Get2DModelNames();
                if (slist == null) return;
                foreach (var s in slist)
                {
                    if (string.IsNullOrWhiteSpace(s))
                        continue;
                    bcaseNode.Nodes.Add("2DModeling" + s, s, 9, 9);
                }
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Rebuilds the live-file children from GetLiveFiles under the ATLive root, keyed "ATLive"
        /// plus the name. That root is created only in the water layout.
        /// </summary>
        private void UpdateATLiveTree()
        {
            try
            {
                if (!this.treeViewModel.Nodes.ContainsKey("ATLive")) return;
                TreeNode bcaseNode = this.treeViewModel.Nodes["ATLive"];
                if (bcaseNode == null) return;

                bcaseNode.Nodes.Clear();
                List<string> slist = AssetService.GetInstance().GetLiveFiles();
                if (slist != null && slist.Count > 0)
                {
                    foreach (var s in slist)
                    {
                        var ssname = s;
                        if (string.IsNullOrEmpty(ssname))
                        {
                            continue;
                        }

                        var sname = ssname;
                        bcaseNode.Nodes.Add("ATLive" + ssname, sname, 70, 70);
                    }
                }
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Rebuilds the UDF children from GetUDFFolders, keyed "UDF" plus the folder name. This is
        /// the only public updater here, so it can be called from outside the control. It still
        /// does nothing unless InitTree has built the water layout.
        /// </summary>
        public void UpdateUDFTree()
        {
            try
            {
                if (!this.treeViewModel.Nodes.ContainsKey("UDF")) return;
                TreeNode bcaseNode = this.treeViewModel.Nodes["UDF"];
                if (bcaseNode == null) return;

                bcaseNode.Nodes.Clear();
                List<string> slist = AssetService.GetInstance().GetUDFFolders();
                if (slist != null && slist.Count > 0)
                {
                    foreach (var s in slist)
                    {
                        var ssname = s;
                        if (string.IsNullOrEmpty(ssname))
                        {
                            continue;
                        }

                        var sname = ssname;
                        bcaseNode.Nodes.Add("UDF" + ssname, sname, 20, 20);
                    }
                }
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Rebuilds the RDII children from GetRDIIFiles, keyed "RDII" plus the name. The RDII root
        /// exists only in the non-water layout, so in the water layout the method returns before
        /// calling the service.
        /// </summary>
        private void UpdateRDIITree()
        {
            try
            {
                if (!this.treeViewModel.Nodes.ContainsKey("RDII")) return;
                TreeNode bcaseNode = this.treeViewModel.Nodes["RDII"];
                if (bcaseNode == null) return;

                bcaseNode.Nodes.Clear();
                List<string> slist = AssetService.GetInstance().GetRDIIFiles();
                if (slist != null && slist.Count > 0)
                {
                    foreach (var s in slist)
                    {
                        var ssname = s;
                        if (string.IsNullOrEmpty(ssname))
                        {
                            continue;
                        }

                        var sname = ssname;
                        bcaseNode.Nodes.Add("RDII" + ssname, sname, 49, 49);
                    }
                }
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Rebuilds the SubcatchCalibration children from GetSubcatchCalibrationFiles, keyed
        /// "SubcatchCalibration" plus the name. Like RDII, the root exists only in the non-water
        /// layout. Empty names are skipped, and any exception is discarded.
        /// </summary>
        private void UpdateSubcatchRDIITree()
        {
            try
            {
                if (!this.treeViewModel.Nodes.ContainsKey("SubcatchCalibration")) return;
                TreeNode bcaseNode = this.treeViewModel.Nodes["SubcatchCalibration"];
                if (bcaseNode == null) return;

                bcaseNode.Nodes.Clear();
                List<string> slist = AssetService.GetInstance().GetSubcatchCalibrationFiles();
                if (slist != null && slist.Count > 0)
                {
                    foreach (var s in slist)
                    {
                        var ssname = s;
                        if (string.IsNullOrEmpty(ssname))
                        {
                            continue;
                        }

                        var sname = ssname;
                        bcaseNode.Nodes.Add("SubcatchCalibration" + ssname, sname, 67, 67);
                    }
                }
            }
            catch (System.Exception ex)
            {
            }
        }
    }
}
