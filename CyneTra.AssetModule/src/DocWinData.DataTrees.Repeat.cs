/*
 * Builds and refreshes the three navigation trees of the data panel: treeViewData, treeViewModel
 * and treeViewTool. InitTree clears and fills all three from fixed node lists. It picks the
 * model-tree layout and parts of the tool tree by whether the registered asset info reports water,
 * and it pulls project scenario names from AssetService. Each Update...Tree method then refills
 * the children of one root node of treeViewModel from a list of names that AssetService returns.
 * Those methods only find their root after InitTree has built the layout that contains it. Nodes
 * are found by string key, and dynamic children are keyed by the parent's key followed by the item
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO;
using System.IO.Compression;


using System.Windows;
using System.Windows.Controls;

using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using System.Data;
using UIArmor;


using CyneTra.Core.GIS;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyneTra.Core.Info;
using CyneTra.Application;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyneTra.Model.CyneTraFile;
using DevExpress.XtraCharts;

namespace CyneTra.AssetModule
{
    public partial class DocWinData : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Initial tree controls in the left panel
        /// </summary>
        /// <returns></returns>
        private bool InitTree()
        {
            // Get the option if water
            bool isWater = true;
            // isWater starts as true. When the service instance or its registration info is null,
            // the water layout is therefore built for the model and tool trees.
            AssetService instance = AssetService.GetInstance();
            if (instance != null)
            {
                // Only a non-null AssetRegInfo can change the flag. Its IsWater result then
                // decides every isWater branch in the model and tool trees. The data tree below is
                // the same in both layouts.
                AssetRegInfo info = instance.AssetRegInfo;
                if (info != null)
                    isWater = info.IsWater();
            }
            // Clearing first makes InitTree repeatable: a second call rebuilds the data tree
            // instead of appending a second copy of every node. The model and tool trees are
            // cleared the same way before they are filled.
            treeViewData.Nodes.Clear();
            // Inspection
            TreeNode inspectionNode = treeViewData.Nodes.Add("Inspection", "Inspection", 0, 1);
            // Each Add call passes a key, the display text, an image index and a selected-image
            // index. These leaf children use one index for both, while group nodes such as
            // Inspection pass 0 and 1, so a group shows a different image while selected.
            inspectionNode.Nodes.Add("CCTVInspection", "CCTV Inspection", 2, 2);
            inspectionNode.Nodes.Add("DefectCode", "Defect Code", 3, 3);
            inspectionNode.Nodes.Add("RehabCost", "R&R Cost", 4, 4);

            // AIML
            TreeNode aimlNode = treeViewData.Nodes.Add("AIML", "AI/ML", 0, 1);
            // Failure Prediction is a nested group under AI/ML, so this branch has three levels:
            // AIML, then AIFailurePrediction, then its three result nodes. The last two AI/ML
            // entries sit directly under AIML.
            TreeNode aifpNode = aimlNode.Nodes.Add("AIFailurePrediction", "Failure Prediction", 0, 1);
            aifpNode.Nodes.Add("AIFailurePredictionResults", "Failure Prediction Results", 5, 5);
            aifpNode.Nodes.Add("AIFailurePredictionChart", "Failure Prediction Chart", 8, 8);
            aifpNode.Nodes.Add("AIFailureRootCause", "Failure Root Cause", 6, 6);
            aimlNode.Nodes.Add("AILoadForecast", "Demand Forecast Results", 5, 5);
            aimlNode.Nodes.Add("AIAnomalyDetection", "Anomaly Detection", 6, 6);
            aimlNode.Nodes.Add("AITSForecast", "Timeseries Forecast", 8, 8);

            // LOF
            TreeNode lofMNode = treeViewData.Nodes.Add("LOF", "LOF", 0, 1);

            TreeNode lofManNode = lofMNode;

            // Risk
            TreeNode riskNode = treeViewData.Nodes.Add("Risk", "Risk", 0, 1);
            riskNode.Nodes.Add("RiskResults", "Risk Results", 5, 5);

            // R&R
            TreeNode planNode = treeViewData.Nodes.Add("RehabPlan", "CIP", 0, 1);
            planNode.Nodes.Add("RehabAI", "AI/ML Root Cause", 5, 5);
            planNode.Nodes.Add("RehabDecisionTree", "R&R Diagram", 5, 5);
            planNode.Nodes.Add("RehabLCCA", "LCCA", 5, 5);

            // Project Management
            TreeNode projectNode = treeViewData.Nodes.Add("Project", "Project Management", 0, 1);
            // Get the scenario names based on the scenario category
            string[] scenarioNames = AssetService.GetInstance().GetProjectManagementScenarioNames((int)CyneTra.Core.Common.ScenarioCategory.Project);
            // The scenario names come from the project-management scenario category. A null or
            // empty array leaves the Project group with no children, but the group node itself is
            // still shown.
            if (scenarioNames != null && scenarioNames.Length > 0)
            {
                foreach (string scenarioName in scenarioNames)
                {
                    // Blank names are skipped, so no child gets an empty label or a key that is
                    // only the bare prefix. Each key is 'AssetProject' plus the name: scenario
                    // 'S1' gives key 'AssetProjectS1' and text 'S1'. Two equal names would give
                    // two nodes with the same key, and a lookup by key returns the first of them.
                    if (String.IsNullOrEmpty(scenarioName))
                        continue;

                    // Init the project item
                    projectNode.Nodes.Add("AssetProject" + scenarioName, scenarioName, 20, 20);
                }
            }


            // Report
            TreeNode reportNode = treeViewData.Nodes.Add("Report", "Report", 0, 1);
            reportNode.Nodes.Add("FailurePredictionSummary", "Failure Prediction Summary", 7, 7);
            reportNode.Nodes.Add("RiskSummary", "Risk Summary", 7, 7);

            // Only the data tree is fully expanded here. The model tree opens just its Network and
            // Run Options groups, and the tool tree is expanded at the very end.
            treeViewData.ExpandAll();

            //Initialize model tree
            treeViewModel.Nodes.Clear();

            //Add Model Main Nodes
            if (!isWater)
            {
                //1. DigitalTwinSummary
                TreeNode digitaltwinSummaryNode = treeViewModel.Nodes.Add("DigitalTwinSummary", "System", 26, 26);
                //2. DigitalTwinStatusReport
                TreeNode digitaltwinStatusReportNode = treeViewModel.Nodes.Add("DigitalTwinStatusReport", "Status Report", 56, 56);

                //3. Network
                TreeNode networkNode = treeViewModel.Nodes.Add("Network", "Network", 0, 1);
                // This is the non-water layout. The root keys DigitalTwinSummary,
                // DigitalTwinStatusReport, Network, RunOptions, Pattern and Curve are also used by
                // the water layout, so a lookup by those keys finds a node whichever layout was
                // built. Their children and their order differ between the layouts.
                networkNode.Nodes.Add("NetworkJunction", "Junctions", 5, 5);
                networkNode.Nodes.Add("NetworkOutfall", "Outfalls", 5, 5);
                networkNode.Nodes.Add("NetworkDivider", "Dividers", 5, 5);
                networkNode.Nodes.Add("NetworkStorage", "Storages", 5, 5);
                // Separator nodes have empty text and image index 19. Each one gets its own key,
                // NetworkSeparator1 and NetworkSeparator2 here, so keys within the Network group
                // stay distinct.
                networkNode.Nodes.Add("NetworkSeparator1", "", 19, 19);
                networkNode.Nodes.Add("NetworkPump", "Pumps", 5, 5);
                networkNode.Nodes.Add("NetworkOrifice", "Orifices", 5, 5);
                networkNode.Nodes.Add("NetworkWeir", "Weirs", 5, 5);
                networkNode.Nodes.Add("NetworkOutlet", "Outlets", 5, 5);
                networkNode.Nodes.Add("NetworkConduit", "Conduits", 5, 5);
                networkNode.Nodes.Add("NetworkSeparator2", "", 19, 19);
                networkNode.Nodes.Add("NetworkSubcatchment", "Subcatchments", 5, 5);
                // Expanding right after the children are added shows Network open, even though the
                // model tree as a whole is never expanded.
                networkNode.ExpandAll();

                //4. Run Options
                TreeNode optionNode = treeViewModel.Nodes.Add("RunOptions", "Run Options", 0, 1);
                // All Run Options children use image 17 in both layouts. Only the set of options
                // changes with isWater.
                optionNode.Nodes.Add("OptionGeneral", "General", 17, 17);
                optionNode.Nodes.Add("OptionDates", "Dates", 17, 17);
                optionNode.Nodes.Add("OptionTimeSteps", "Time Steps", 17, 17);
                optionNode.Nodes.Add("OptionDynamicWave", "Dynamic Wave", 17, 17);
                optionNode.Nodes.Add("OptionImplicit", "Implicit FSGI", 17, 17);
                optionNode.Nodes.Add("OptionInterfaceFiles", "Interface Files", 17, 17);
                optionNode.Nodes.Add("OptionTimeEvents", "Events", 17, 17);
                optionNode.ExpandAll();

                //5. ClimateScenarioManager
                TreeNode climateScenarioManagerNode = treeViewModel.Nodes.Add("Climatology", "Climatology", 27, 27);

                //6. Hydrology
                TreeNode hydrologyNode = treeViewModel.Nodes.Add("Hydrology", "Hydrology", 0, 1);
                // NetworkRaingage carries the Network prefix but is a child of Hydrology, not of
                // the Network group. A lookup in networkNode.Nodes would therefore not find it.
                hydrologyNode.Nodes.Add("NetworkRaingage", "Rain Gages", 5, 5);
                hydrologyNode.Nodes.Add("HydrologyAquifer", "Aquifers", 28, 28);
                hydrologyNode.Nodes.Add("HydrologySnowPack", "Snow Packs", 29, 29);
                hydrologyNode.Nodes.Add("HydrologyUnitHydrograph", "Unit Hydrographs", 30, 30);
                hydrologyNode.Nodes.Add("HydrologyLIDControl", "LID Controls", 31, 31);

                //7. Hydraulic
                TreeNode hydraulicNode = treeViewModel.Nodes.Add("Hydraulic", "Hydraulics", 0, 1);
                hydraulicNode.Nodes.Add("HydraulicStreet", "Streets", 32, 32);
                hydraulicNode.Nodes.Add("HydraulicInlet", "Inlets", 33, 33);
                hydraulicNode.Nodes.Add("HydraulicTransect", "Transects", 34, 34);

                // In this layout ControlRuleBased hangs under Hydraulics with the label Controls.
                // The water layout adds the same key under its own Controls group, so the parent
                // of this key depends on isWater.
                TreeNode hydraulicConditionNode = hydraulicNode.Nodes.Add("ControlRuleBased", "Controls", 15, 15);

                //8. Quality
                TreeNode qualityNode = treeViewModel.Nodes.Add("Quality", "Quality", 0, 1);
                qualityNode.Nodes.Add("QualityPollutant", "Pollutants", 35, 35);
                qualityNode.Nodes.Add("QualityLanduse", "Land Uses", 36, 36);
                qualityNode.Nodes.Add("QualityH2S", "H2S", 47, 47);

                //9. Curves
                TreeNode curveNode = treeViewModel.Nodes.Add("Curve", "Curves", 0, 1);

                //10. TimeSeries
                TreeNode timeseriesNode = treeViewModel.Nodes.Add("TimeSeries", "Time Series", 0, 1);

                //11. Pattern
                TreeNode patternNode = treeViewModel.Nodes.Add("Pattern", "Patterns", 0, 1);

                //12. Conduit Capacity
                TreeNode conduitCapacityNode = treeViewModel.Nodes.Add("ConduitCapacity", "Conduit Capacity", 55, 55);

                //13. Design HGL
                TreeNode nodeDesignHGL = treeViewModel.Nodes.Add("DesignHGL", "Design HGL", 57, 57);

                // Root-level separators split the model tree into sections. NetworkSeparator3 and
                // NetworkSeparator4 reuse the Network prefix but are children of the root, not of
                // Network.
                treeViewModel.Nodes.Add("NetworkSeparator3", "", 19, 19);

                //14. RDII Calibration
                TreeNode calibrationNode = treeViewModel.Nodes.Add("RDII", "RDII Calibration", 0, 1);

                //15. Subcatchment Calibration - Sensitivity Analysis
                TreeNode subcatchCalibrationNode = treeViewModel.Nodes.Add("SubcatchCalibration", "Sensitivity Analysis - Subcatchment", 0, 1);

                //16. RDII Sensitivity Analysis
                TreeNode rdiiSensitivityNode = treeViewModel.Nodes.Add("RDIISensitivity", "Sensitivity Analysis - RDII", 0, 1);

                //17. Design Storm Wizard
                TreeNode stormDesignerNode = treeViewModel.Nodes.Add("StormDesigner", "Design Storm Wizard", 54, 54);

                // This second root separator splits the calibration and design entries above from
                // the 2D, temperature and outage entries below.
                treeViewModel.Nodes.Add("NetworkSeparator4", "", 19, 19);

                //18. 2DModeling
                //18.1. 2D Ponding
                TreeNode ponding2D = treeViewModel.Nodes.Add("FloodModeling", "2D Ponding", 46, 46);

                //18.2. Temperature Modeling
                TreeNode temperatureModelNode = treeViewModel.Nodes.Add("TemperatureModel", "Temperature Modeling", 0, 1);

                //18.3. OutageBypassAnalysis
                TreeNode outageBypassNode = treeViewModel.Nodes.Add("OutageAnalysis", "Outage/Bypass Analysis", 58, 58);

                //18.4 1D-2D Connection
                TreeNode connection2DNode = treeViewModel.Nodes.Add("2DModeling", "1D/2D Modeling", 9, 9);
            }
            else
            {
                //1. DigitalTwinSummary
                TreeNode digitaltwinSummaryNode = treeViewModel.Nodes.Add("DigitalTwinSummary", "System", 26, 26);
                //2. DigitalTwinStatusReport
                TreeNode digitaltwinStatusReportNode = treeViewModel.Nodes.Add("DigitalTwinStatusReport", "Status Report", 56, 56);

                //3. DigitalTwinSummaryReport
                TreeNode digitaltwinSummaryReportNode = treeViewModel.Nodes.Add("DigitalTwinSummaryReport", "Summary", 40, 40);

                //4 Network
                TreeNode networkNode = treeViewModel.Nodes.Add("Network", "Network", 0, 1);
                // This is the water layout. It adds a Summary root, and its Network group lists
                // tanks, reservoirs, valves and pipes instead of the non-water link types.
                // NetworkJunction and NetworkPump keep the same keys as in the other layout.
                networkNode.Nodes.Add("NetworkJunction", "Junctions", 5, 5);
                networkNode.Nodes.Add("NetworkTank", "Tanks", 5, 5);
                networkNode.Nodes.Add("NetworkReservoir", "Reservoirs", 5, 5);
                networkNode.Nodes.Add("NetworkPump", "Pumps", 5, 5);
                networkNode.Nodes.Add("NetworkValve", "Valves", 5, 5);
                networkNode.Nodes.Add("NetworkPipe", "Pipes", 5, 5);
                networkNode.ExpandAll();

                //5 Pattern
                TreeNode patternNode = treeViewModel.Nodes.Add("Pattern", "Patterns", 0, 1);

                //6 Curves
                TreeNode curveNode = treeViewModel.Nodes.Add("Curve", "Curves", 0, 1);

                // Control
                TreeNode controlNode = treeViewModel.Nodes.Add("Control", "Controls", 0, 1);
                // Both control kinds sit under the Control group here. ControlRuleBased is the
                // same key that the non-water layout places under Hydraulics.
                controlNode.Nodes.Add("ControlSimple", "Simple Control", 14, 14);
                controlNode.Nodes.Add("ControlRuleBased", "Rule-Based Control", 15, 15);

                //7 Run Options
                TreeNode optionNode = treeViewModel.Nodes.Add("RunOptions", "Run Options", 0, 1);
                // Run Options keeps its key RunOptions, but here it gets a different set of option
                // children than in the non-water layout.
                optionNode.Nodes.Add("OptionHydraulic", "Hydraulics", 17, 17);
                optionNode.Nodes.Add("OptionQuality", "Water Quality", 17, 17);
                optionNode.Nodes.Add("OptionReactions", "Reactions", 17, 17);
                optionNode.Nodes.Add("OptionTimes", "Times", 17, 17);
                optionNode.Nodes.Add("OptionEnergy", "Energy", 17, 17);
                optionNode.ExpandAll();

                // MSX
                TreeNode msxNode = treeViewModel.Nodes.Add("MSX", "MSX", 0, 1);

                // UDF
                TreeNode udfNode = treeViewModel.Nodes.Add("UDF", "UDF", 0, 1);

                // Surge
                TreeNode surgeNode = treeViewModel.Nodes.Add("Surge", "Surge", 0, 1);

                // System safety
                TreeNode systemSafetyNode = treeViewModel.Nodes.Add("SystemSafety", "System Safety/Fire Flow", 0, 1);
                // Simultaneous Fireflow
                TreeNode simultaneousFireflowNode = treeViewModel.Nodes.Add("SimultaneousFireFlow", "Simultaneous Fire Flow", 38, 38);
                // Fireflow Capacity Curve
                TreeNode fireflowCapacityCurveNode = treeViewModel.Nodes.Add("FireflowCapacityCurve", "Fire Flow Capacity Curve", 24, 24);

                // The fire-flow entries added just above are root nodes, siblings of SystemSafety
                // rather than its children. UpdateFireflowTree clears only the children of
                // SystemSafety, so it leaves these entries in place.
                treeViewModel.Nodes.Add("FireflowSeparator1", "", 19, 19);
                // System Capacity Curve
                TreeNode systemCapacityCurveNode = treeViewModel.Nodes.Add("SystemCurve", "System Head Curve", 23, 23);

                // Pipe break analysis
                TreeNode pipeBreakAnalysisNode = treeViewModel.Nodes.Add("BreakAnalysis", "Pipe Break Analysis", 60, 60);

                // The separators IsolationSeparator1, CalibrationSeparator1 and EnergySeparator1
                // group the remaining root entries into isolation, calibration and energy
                // sections.
                treeViewModel.Nodes.Add("IsolationSeparator1", "", 19, 19);
                // Isolation simulation
                TreeNode isolationNode = treeViewModel.Nodes.Add("Isolation", "Isolation Simulation", 51, 51);
                // Valve replacement prioritization
                TreeNode valveReplacementNode = treeViewModel.Nodes.Add("ValvePrioritization", "Valve Replacement Prioritization", 64, 64);
                // SCADA Data
                treeViewModel.Nodes.Add("CalibrationSeparator1", "", 19, 19);
                // The water layout puts SCADA Data Manager at the model root under the key
                // SCADADataManager. The tool tree adds the same label under Twin Builder with a
                // different key, TwinBuildingCalibrationManagement.
                TreeNode SCADADataNode = treeViewModel.Nodes.Add("SCADADataManager", "SCADA Data Manager", 69, 69);
                // Fire hydrant calibration
                TreeNode fireflowTestNode = treeViewModel.Nodes.Add("FireflowTest", "Hydrant Flow Calibration", 0, 1);
                // GA calibration
                TreeNode waterCalibrationNode = treeViewModel.Nodes.Add("WaterCalibration", "Sensitivity Analysis/GA Optimization", 0, 1);
                // ATLive connection
                TreeNode atLiveNode = treeViewModel.Nodes.Add("ATLive", "ATLive", 0, 1);
                treeViewModel.Nodes.Add("EnergySeparator1", "", 19, 19);
                // Energy calculator
                TreeNode energyCalculator = treeViewModel.Nodes.Add("EnergyReport", "Energy Consumption", 43, 43);
                // Pressure Zone analysis
                TreeNode pressureZoneNode = treeViewModel.Nodes.Add("PressureZoneAnalysis", "Pressure Zone Analysis", 50, 50);
            }

            // The tool tree is rebuilt the same way after it is cleared. Unlike the model tree, it
            // shares one set of groups between the layouts and adds or swaps single entries inside
            // each group according to isWater.
            treeViewTool.Nodes.Clear();

            // Map Tools
            TreeNode mapToolNode = treeViewTool.Nodes.Add("MapTools", "Mapping", 10, 10);
            // In the Mapping group, the two view entries, Draw Sensors, the separator and the
            // contour map appear in both layouts. The draw entries in between depend on isWater.
            mapToolNode.Nodes.Add("MapDefaultMap", "Create Default Map View", 9, 9);
            mapToolNode.Nodes.Add("Map3DView", "Create 3D View", 11, 11);
            if (isWater)
            {
                // These draw entries exist only in the water layout. Two separators split them
                // into three blocks.
                mapToolNode.Nodes.Add("MapDrawCheckValve", "Draw Check Valves", 18, 18);
                mapToolNode.Nodes.Add("MapDrawInlineMeter", "Draw In-Line Meters", 18, 18);
                mapToolNode.Nodes.Add("MapDrawValveTypes", "Show Control Valve Types", 18, 18);
                mapToolNode.Nodes.Add("MapDrawSeparator1", "", 19, 19);
                mapToolNode.Nodes.Add("MapDrawClosedPipe", "Draw Closed Links (Initial Status)", 18, 18);
                mapToolNode.Nodes.Add("MapDrawClosedPipeCurrentTime", "Draw Closed Links (Current Time Step)", 18, 18);
                mapToolNode.Nodes.Add("MapDrawSeparator2", "", 19, 19);
                mapToolNode.Nodes.Add("MapDrawSurgeDevice", "Draw Surge Protection Devices", 18, 18);
            }
            else
            {
                // These three draw entries take the place of the water entries in the non-water
                // layout.
                mapToolNode.Nodes.Add("MapDrawSubcatchmentOutlet", "Draw Subcatchment Outlets", 18, 18);
                mapToolNode.Nodes.Add("MapDrawInletConnection", "Draw Inlet Connections", 18, 18);
                mapToolNode.Nodes.Add("MapDrawFlapGate", "Draw Flap Gates", 18, 18);
            }
            mapToolNode.Nodes.Add("MapDrawSensor", "Draw Sensors", 18, 18);
            mapToolNode.Nodes.Add("MapSeparator1", "", 19, 19);
            mapToolNode.Nodes.Add("MapContourMap", "Create Contour Map", 25, 25);
            if (isWater)
            {
                // Create Meter Pressure Map is added last, after the contour map, and only in the
                // water layout.
                mapToolNode.Nodes.Add("MapMeterPressureMap", "Create Meter Pressure Map", 18, 18);
            }

            // Data Management
            TreeNode dataNode = treeViewTool.Nodes.Add("DataTools", "Data Management", 10, 10);
            // The Data Management, Geoprocessing, Exchange and Verification groups are built the
            // same way in both layouts.
            dataNode.Nodes.Add("DataPackageProject", "Package Project", 18, 18);
            dataNode.Nodes.Add("DataProjectLog", "Project Log", 61, 61);
            dataNode.Nodes.Add("DataSeparator1", "", 19, 19);
            dataNode.Nodes.Add("DataAddMappingFields", "Add Asset Mapping Fields", 18, 18);

            // Geoprocessing
            TreeNode geoNode = treeViewTool.Nodes.Add("GeoTools", "Geoprocessing", 10, 10);
            geoNode.Nodes.Add("GeoBreakHistoryData", "Break History Data", 18, 18);
            // Exchange
            TreeNode exchangeNode = treeViewTool.Nodes.Add("ExchangeTools", "Exchange", 10, 10);
            exchangeNode.Nodes.Add("ExchangeReflectINPFile", "Reflect INP File Changes", 18, 18);
            exchangeNode.Nodes.Add("ExchangeImportNetworkFile", "Import Digital Twin Network File", 18, 18);
            exchangeNode.Nodes.Add("ExchangeImportMultipleScenarios", "Import Multiple Scenarios", 74, 74);
            exchangeNode.Nodes.Add("ExchangeSeparator1", "", 19, 19);
            exchangeNode.Nodes.Add("ExchangeExportCenter", "Export to Geodatabase", 18, 18);
            exchangeNode.Nodes.Add("ExchangeExportSummary", "Export to CSV Files", 18, 18);

            // Verification
            TreeNode verificationNode = treeViewTool.Nodes.Add("ValidationTools", "Verification", 10, 10);
            verificationNode.Nodes.Add("ValidateDifferentAttribute", "Different Attribute Pipes", 18, 18);

            // Twin Builder
            TreeNode twinNode = treeViewTool.Nodes.Add("DigitalTwinBuildingTools", "Twin Builder", 10, 10);
            // Twin Builder mixes shared and layout-specific entries. The order of the Add calls
            // and their isWater checks therefore sets the order the user sees.
            twinNode.Nodes.Add("TwinBuildingImportManagement", "Import Center", 72, 72);
            if (!isWater)
                twinNode.Nodes.Add("TwinBuildingImportRainfall", "Import Spatial Rainfall Data", 18, 18);
            twinNode.Nodes.Add("TwinBuildingPopulateConnectivity", "Connectivity Builder", 73, 73);
            twinNode.Nodes.Add("TwinBuildingSeparator1", "", 19, 19);
            if (!isWater)
            {
                // The non-water branch adds a longer builder list and a nested Subcatchment
                // Toolset group. This is the only group in the tool tree that sits below another
                // group.
                twinNode.Nodes.Add("TwinBuildingDemandManagement", "Inflow Builder", 18, 18);
                twinNode.Nodes.Add("TwinBuildingServiceAreas", "Create Service Areas", 18, 18);
                twinNode.Nodes.Add("TwinBuildingMeterConnection", "Create Service Laterals", 18, 18);
                twinNode.Nodes.Add("TwinBuildingStorageCompensation", "Service Lateral Storage Compensation", 18, 18);
                twinNode.Nodes.Add("TwinBuildingSeparator2", "", 19, 19);
                twinNode.Nodes.Add("TwinBuildingRDIIBuilder", "RDII Builder", 18, 18);
                twinNode.Nodes.Add("TwinBuildingPeakingFactorCalculator", "Peaking Factor Calculator", 18, 18);
                // The separator keys TwinBuildingSeparator22 and TwinBuildingSeparator23 are
                // distinct from TwinBuildingSeparator2, which both branches add.
                twinNode.Nodes.Add("TwinBuildingSeparator22", "", 19, 19);
                twinNode.Nodes.Add("TwinBuildingMinorlossCalculator", "Minor Loss Calculator", 18, 18);
                twinNode.Nodes.Add("TwinBuildingTransectCreator", "Transect Creator", 18, 18);
                twinNode.Nodes.Add("TwinBuildingDualDrainageGenerator", "Dual Drainage Generator", 18, 18);
                twinNode.Nodes.Add("TwinBuildingSeparator23", "", 19, 19);
                TreeNode subcatchmentBuildingNode = twinNode.Nodes.Add("TwinBuildingSubcatchment", "Subcatchment Toolset", 10, 10);
                subcatchmentBuildingNode.Nodes.Add("TwinBuildingSubcatchmentFillSink", "Fill Sinks", 18, 18);
                subcatchmentBuildingNode.Nodes.Add("TwinBuildingSubcatchmentFlowDirection", "Flow Direction", 18, 18);
                subcatchmentBuildingNode.Nodes.Add("TwinBuildingSubcatchmentFlowAccumulation", "Flow Accumulation", 18, 18);
                subcatchmentBuildingNode.Nodes.Add("TwinBuildingSubcatchmentSnapOutlet", "Pour Points", 18, 18);
                subcatchmentBuildingNode.Nodes.Add("TwinBuildingSubcatchmentWatershed", "Watershed", 18, 18);
                subcatchmentBuildingNode.Nodes.Add("TwinBuildingSubcatchmentSeparator1", "", 19, 19);
                subcatchmentBuildingNode.Nodes.Add("TwinBuildingSubcatchmentCalculateWidth", "Calculate Width", 18, 18);
                subcatchmentBuildingNode.Nodes.Add("TwinBuildingSubcatchmentCalculateSlope", "Calculate Slope", 18, 18);
                subcatchmentBuildingNode.Nodes.Add("TwinBuildingSubcatchmentAssignOutlet", "Assign Outlet", 18, 18);
            }
            else
            {
                // The water branch reuses the keys TwinBuildingDemandManagement,
                // TwinBuildingServiceAreas and TwinBuildingMeterConnection with different labels.
                // The key stays fixed while the text follows the layout.
                twinNode.Nodes.Add("TwinBuildingDemandManagement", "Demand Builder", 18, 18);
                twinNode.Nodes.Add("TwinBuildingServiceAreas", "Create Service Areas", 18, 18);
                twinNode.Nodes.Add("TwinBuildingMeterConnection", "Create Meter Connections", 18, 18);
                twinNode.Nodes.Add("TwinBuildingSeparator2", "", 19, 19);
            }
            // The shared entries resume here. Calculate Inverts is placed between Elevation
            // Manager and Calculate Geometry only in the non-water layout.
            twinNode.Nodes.Add("TwinBuildingElevationManagement", "Elevation Manager", 18, 18);
            if (!isWater)
                twinNode.Nodes.Add("TwinBuildingCalculateInvert", "Calculate Inverts", 18, 18);
            twinNode.Nodes.Add("TwinBuildingCalculateGeometry", "Calculate Geometry", 18, 18);
            twinNode.Nodes.Add("TwinBuildingSeparator3", "", 19, 19);
            twinNode.Nodes.Add("TwinBuildingCalibrationManagement", "SCADA Data Manager", 69, 69);
            twinNode.Nodes.Add("TwinBuildingChangeID", "Change Asset ID", 18, 18);
            twinNode.Nodes.Add("TwinBuildingSeparator4", "", 19, 19);
            twinNode.Nodes.Add("TwinBuildingUpdateGeometryToTwin", "Update Geometry Data from Map", 18, 18);
            twinNode.Nodes.Add("TwinBuildingRedrawMapFromTwin", "Redraw Map from DB", 18, 18);

            // Network Skeletonization is a whole group that exists only in the non-water layout.
            // It sits between Twin Builder and GIS-Network Cleanup.
            if (!isWater)
            {
                // Skeletonizer
                TreeNode skeletonizerNode = treeViewTool.Nodes.Add("NetworkSkeletonization", "Network Skeletonization", 10, 10);
                skeletonizerNode.Nodes.Add("SkeletonizerReduce", "Reduce Branches", 18, 18);
                skeletonizerNode.Nodes.Add("SkeletonizerMerge", "Merge Conduits", 18, 18);
            }

            // Data Cleanup
            TreeNode connectNode = treeViewTool.Nodes.Add("ConnectTools", "GIS-Network Cleanup", 10, 10);
            connectNode.Nodes.Add("ConnectNDA", "Network Data Analysis", 44, 44);
            connectNode.Nodes.Add("ConnectSeparator0", "", 19, 19);
            connectNode.Nodes.Add("ConnectSearchPipeSplit", "Search Pipe-Splits", 18, 18);
            connectNode.Nodes.Add("ConnectFixPipeSplit", "Split Pipes", 18, 18);
            connectNode.Nodes.Add("ConnectSeparator1", "", 19, 19);
            connectNode.Nodes.Add("ConnectSearchVicinityJunction", "Search Vicinity Junctions", 18, 18);
            connectNode.Nodes.Add("ConnectMergeVicinityJunction", "Merge Vicinity Junctions", 18, 18);
            connectNode.Nodes.Add("ConnectSeparator2", "", 19, 19);
            connectNode.Nodes.Add("ConnectSearchCrossingPipe", "Search Intersecting Pipes", 18, 18);
            connectNode.Nodes.Add("ConnectFixCrossingPipe", "Fix Intersecting Pipes", 18, 18);
            connectNode.Nodes.Add("ConnectSeparator3", "", 19, 19);
            // Both branches add the same three keys; only the labels switch between pipe/valve
            // wording and pump/conduit wording.
            if (isWater)
            {
                connectNode.Nodes.Add("ConnectSearchPumpValveDirection", "Verify Pump/Valve Directions", 18, 18);
                connectNode.Nodes.Add("ConnectFixPumpValveDirection", "Fix Pump/Valve Directions", 18, 18);
                connectNode.Nodes.Add("ConnectReversePipeDirection", "Reverse Directions of Selected Pipes", 18, 18);
            }
            else
            {
                connectNode.Nodes.Add("ConnectSearchPumpValveDirection", "Verify Pump Directions", 18, 18);
                connectNode.Nodes.Add("ConnectFixPumpValveDirection", "Fix Pump Directions", 18, 18);
                connectNode.Nodes.Add("ConnectReversePipeDirection", "Reverse Directions of Selected Conduits", 18, 18);
            }
            if (!isWater)
            {
                // The asset-type conversion entries and their separator ConnectSeparator301 appear
                // only in the non-water layout, between ConnectSeparator3 and ConnectSeparator4.
                connectNode.Nodes.Add("ConnectSeparator301", "", 19, 19);
                connectNode.Nodes.Add("ConnectConvertAssetTypeNode", "Convert Node Asset Type", 18, 18);
                connectNode.Nodes.Add("ConnectConvertAssetTypeLink", "Convert Link Asset Type", 18, 18);
            }
            connectNode.Nodes.Add("ConnectSeparator4", "", 19, 19);
            // The tracing entries and the last separators are shared by both layouts and end the
            // cleanup group.
            connectNode.Nodes.Add("ConnectSearchParallelPipe", "Trace Parallel Pipes", 18, 18);
            connectNode.Nodes.Add("ConnectSearchDisconnectedPipe", "Trace Disconnected Pipes", 18, 18);
            connectNode.Nodes.Add("ConnectSearchDisconnectedJunctions", "Trace Disconnected Junctions", 18, 18);
            connectNode.Nodes.Add("ConnectSeparator5", "", 19, 19);
            connectNode.Nodes.Add("ConnectTraceDownstream", "Trace Downstream", 18, 18);
            connectNode.Nodes.Add("ConnectTraceUpstream", "Trace Upstream", 18, 18);
            connectNode.Nodes.Add("ConnectTraceInBetween", "Trace In-Between", 18, 18);
            connectNode.Nodes.Add("ConnectTraceNetwork", "Trace Network", 18, 18);

            // ExpandAll works on every level, so it also opens the nested Subcatchment Toolset
            // when that group exists.
            treeViewTool.ExpandAll();

            // InitTree returns true whenever it completes. An exception from the service or the
            // tree calls propagates to the caller instead of producing false.
            return true;
        }

        // Update the firflow tree
        private void UpdateFireflowTree()
        {
            // Refills the SystemSafety root's children with one node per fire-flow file name from
            // AssetService. ContainsKey checks only the root collection, and SystemSafety is added
            // only in the water layout, so in the other layout the method returns without changes.
            // Any exception inside is caught and dropped, and the branch keeps the children added
            // before it.
            try
            {
                if (treeViewModel.Nodes.ContainsKey("SystemSafety") == false)
                    return;

                TreeNode safetyNode = treeViewModel.Nodes["SystemSafety"];
                // The key indexer gives null when no root has the key, so this check leads to the
                // same early return as the ContainsKey test above.
                if (safetyNode == null)
                    return;
                // Clearing first means repeated calls replace the list rather than append to it.
                safetyNode.Nodes.Clear();
                // Get the fireflow file names
                List<string> fireflowFileNames = AssetService.GetInstance().GetFireflowFiles();
                // A null or empty list leaves SystemSafety with no children after the Clear above.
                if (fireflowFileNames != null && fireflowFileNames.Count > 0)
                {
                    foreach (string fileName in fireflowFileNames)
                    {
                        if (String.IsNullOrEmpty(fileName))
                            continue;

                        // Init the file item
                        string name = fileName;
                        // The key is the root key followed by the file name: file 'F1' gives key
                        // 'SystemSafetyF1' and text 'F1'.
                        safetyNode.Nodes.Add("SystemSafety" + fileName, name, 16, 16);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        // Update the MSX tree
        private void UpdateMSXTree()
        {
            // Refills the MSX root, which exists only in the water layout, in the same
            // clear-and-add way. The difference is that the active model's label is marked.
            try
            {
                if (treeViewModel.Nodes.ContainsKey("MSX") == false)
                    return;

                TreeNode modelNode = treeViewModel.Nodes["MSX"];
                if (modelNode == null)
                    return;
                modelNode.Nodes.Clear();
                // Get the MSX file names
                List<string> msxFileNames = AssetService.GetInstance().GetMSXFiles();
                if (msxFileNames != null && msxFileNames.Count > 0)
                {
                    // The active model name is fetched once, and only when there are files to
                    // list. It is then compared with each file name using string equality, which
                    // is ordinal and case-sensitive.
                    string activemodel = AssetService.GetInstance().GetActiveMSXModelName();
                    foreach (string fileName in msxFileNames)
                    {
                        if (String.IsNullOrEmpty(fileName))
                            continue;

                        // If the model is an active one
                        string name = fileName;
                        // Only the text gets the ' (Active)' suffix; the key stays 'MSX' plus the
                        // bare file name. With files 'A' and 'B' and active model 'B', the
                        // children show 'A' and 'B (Active)' under the keys 'MSXA' and 'MSXB'. If
                        // no file matches, no node is marked.
                        if (fileName == activemodel)
                            name += " (Active)";
                        modelNode.Nodes.Add("MSX" + fileName, name, 48, 48);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        // Update the surge tree
        private void UpdateSurgeTree()
        {
            // Refills the Surge root, which is present only in the water layout, from the surge
            // file names. It clears the root first and returns early when the root is missing. A
            // null or empty list leaves the root empty.
            try
            {
                if (treeViewModel.Nodes.ContainsKey("Surge") == false)
                    return;

                TreeNode surgeNode = treeViewModel.Nodes["Surge"];
                if (surgeNode == null)
                    return;
                surgeNode.Nodes.Clear();
                // Get the surge file names
                List<string> surgeFileNames = AssetService.GetInstance().GetSurgeFiles();
                if (surgeFileNames != null && surgeFileNames.Count > 0)
                {
                    foreach (string fileName in surgeFileNames)
                    {
                        if (String.IsNullOrEmpty(fileName))
                            continue;

                        // Init the file item
                        string name = fileName;
                        // Each key is 'Surge' plus the name, and every surge child uses image 59.
                        surgeNode.Nodes.Add("Surge" + fileName, name, 59, 59);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        // Update the AT Live tree
        private void UpdateATLiveTree()
        {
            // Refills the ATLive root from the live file names. This root exists only in the water
            // layout, so in the other layout the method returns at the key check.
            try
            {
                if (treeViewModel.Nodes.ContainsKey("ATLive") == false)
                    return;

                TreeNode atLiveNode = treeViewModel.Nodes["ATLive"];
                if (atLiveNode == null)
                    return;
                atLiveNode.Nodes.Clear();
                // Get the live file names
                List<string> atLiveFiles = AssetService.GetInstance().GetLiveFiles();
                if (atLiveFiles != null && atLiveFiles.Count > 0)
                {
                    foreach (string fileName in atLiveFiles)
                    {
                        if (String.IsNullOrEmpty(fileName))
                            continue;

                        // Init the file item
                        string name = fileName;
                        // Each key is 'ATLive' plus the file name. Blank names are skipped above,
                        // so no child is keyed with the bare prefix.
                        atLiveNode.Nodes.Add("ATLive" + fileName, name, 70, 70);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        // Update the UDF tree
        private void UpdateUDFTree()
        {
            // Refills the UDF root from folder names rather than file names. The UDF root is added
            // only in the water layout.
            try
            {
                if (treeViewModel.Nodes.ContainsKey("UDF") == false)
                    return;

                TreeNode udfNode = treeViewModel.Nodes["UDF"];
                if (udfNode == null)
                    return;
                udfNode.Nodes.Clear();
                // Get the UDF folder names
                List<string> udfFolders = AssetService.GetInstance().GetUDFFolders();
                if (udfFolders != null && udfFolders.Count > 0)
                {
                    foreach (string folderName in udfFolders)
                    {
                        if (String.IsNullOrEmpty(folderName))
                            continue;

                        // Init the folder item
                        string name = folderName;
                        // UDF children use image 20, the same image as the project scenario nodes
                        // in the data tree.
                        udfNode.Nodes.Add("UDF" + folderName, name, 20, 20);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        // Update the RDII tree
        private void UpdateRDIITree()
        {
            // Refills the RDII root, which only the non-water layout adds, from the RDII file
            // names. It clears the root first so repeated calls do not pile up children.
            try
            {
                if (treeViewModel.Nodes.ContainsKey("RDII") == false)
                    return;

                TreeNode examNode = treeViewModel.Nodes["RDII"];
                if (examNode == null)
                    return;
                examNode.Nodes.Clear();
                // Get the RDII file names
                List<string> examFileNames = AssetService.GetInstance().GetRDIIFiles();
                if (examFileNames != null && examFileNames.Count > 0)
                {
                    foreach (string fileName in examFileNames)
                    {
                        if (String.IsNullOrEmpty(fileName))
                            continue;

                        // Init the file item
                        string name = fileName;
                        // Each key is 'RDII' plus the name. Image 49 is shared with the RDII
                        // sensitivity children.
                        examNode.Nodes.Add("RDII" + fileName, name, 49, 49);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        // Update the Subcatchment calibration tree
        private void UpdateSubcatchRDIITree()
        {
            // Fills the SubcatchCalibration root from GetSubcatchCalibrationFiles. This root
            // exists only in the non-water layout, so in the water layout the method returns at
            // the key check.
            try
            {
                if (treeViewModel.Nodes.ContainsKey("SubcatchCalibration") == false)
                    return;

                TreeNode examNode = treeViewModel.Nodes["SubcatchCalibration"];
                if (examNode == null)
                    return;
                examNode.Nodes.Clear();
                // Get the subcatchment calibration file names
                List<string> examFileNames = AssetService.GetInstance().GetSubcatchCalibrationFiles();
                if (examFileNames != null && examFileNames.Count > 0)
                {
                    foreach (string fileName in examFileNames)
                    {
                        if (String.IsNullOrEmpty(fileName))
                            continue;

                        // Init the file item
                        string name = fileName;
                        // Each key is 'SubcatchCalibration' plus the name. Image 67 is also used
                        // by the water calibration children.
                        examNode.Nodes.Add("SubcatchCalibration" + fileName, name, 67, 67);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        // Update the RDII sensitivity tree
        private void UpdateRDIISensitivityTree()
        {
            // Refills the RDIISensitivity root, which exists only in the non-water layout, from
            // the RDII sensitivity file names.
            try
            {
                if (treeViewModel.Nodes.ContainsKey("RDIISensitivity") == false)
                    return;

                TreeNode examNode = treeViewModel.Nodes["RDIISensitivity"];
                if (examNode == null)
                    return;
                examNode.Nodes.Clear();
                // Get the RDII sensitivity file names
                List<string> examFileNames = AssetService.GetInstance().GetRDIISensitivityFiles();
                if (examFileNames != null && examFileNames.Count > 0)
                {
                    foreach (string fileName in examFileNames)
                    {
                        if (String.IsNullOrEmpty(fileName))
                            continue;

                        // Init the file item
                        string name = fileName;
                        // Keys use the 'RDIISensitivity' prefix. A file named like one under RDII
                        // still gets a different key here, because the prefixes differ.
                        examNode.Nodes.Add("RDIISensitivity" + fileName, name, 49, 49);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        // Update the Fireflow Test tree
        private void UpdateFireflowTestTree()
        {
            // Refills the FireflowTest root, which exists only in the water layout, from the
            // fire-flow test file names.
            try
            {
                if (treeViewModel.Nodes.ContainsKey("FireflowTest") == false)
                    return;

                TreeNode examNode = treeViewModel.Nodes["FireflowTest"];
                if (examNode == null)
                    return;
                examNode.Nodes.Clear();
                // Get the fireflow test file names
                List<string> examFileNames = AssetService.GetInstance().GetFireflowTestFiles();
                if (examFileNames != null && examFileNames.Count > 0)
                {
                    foreach (string fileName in examFileNames)
                    {
                        if (String.IsNullOrEmpty(fileName))
                            continue;

                        // Init the file item
                        string name = fileName;
                        // Each key is 'FireflowTest' plus the name, and each child uses image 71.
                        examNode.Nodes.Add("FireflowTest" + fileName, name, 71, 71);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        // Update the Water Calibration tree
        private void UpdateWaterCalibrationTree()
        {
            // Refills the WaterCalibration root, which exists only in the water layout, from the
            // water calibration file names. It returns early in the other layout, and any
            // exception inside is swallowed.
            try
            {
                if (treeViewModel.Nodes.ContainsKey("WaterCalibration") == false)
                    return;

                TreeNode examNode = treeViewModel.Nodes["WaterCalibration"];
                if (examNode == null)
                    return;
                examNode.Nodes.Clear();
                // Get the water calibration file names
                List<string> examFileNames = AssetService.GetInstance().GetWaterCalibrationFiles();
                if (examFileNames != null && examFileNames.Count > 0)
                {
                    foreach (string fileName in examFileNames)
                    {
                        if (String.IsNullOrEmpty(fileName))
                            continue;

                        // Init the file item
                        string name = fileName;
                        // Each key is 'WaterCalibration' plus the name: file 'C1' gives key
                        // 'WaterCalibrationC1' and text 'C1'.
                        examNode.Nodes.Add("WaterCalibration" + fileName, name, 67, 67);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
