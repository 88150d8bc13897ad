/*
 * Handles two kinds of input in a dock window: double-clicks on a tool tree, and context-menu
 * actions on an asset data tree. A tool node's Name is the command key. Each key maps to a GIS,
 * geoprocessing or utility call, or to a ModelCmdInfo sent through the ModelService singleton, and
 * many keys are first gated on project category and license. The asset menu handlers share a
 * pattern: the selection in treeViewData names a group through its parent's Name and a record
 * through its Text, which may carry an " (Active)" marker, and cmbAssetType.SelectedIndex serves
 * as the asset type. Each handler calls into the AssetService singleton, updates the tree, and
 * marks the current project dirty.
 */
#region Using Directives
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.AssetModule.Skeletonizer;
using CyneTra.AssetModule.Utl;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Windows;
using System.Windows.Forms;

#endregion

namespace CyneTra.AssetModule
{
    public partial class DocWinData : UserControl, IScenarioActivationHost
    {
        #region private members 
        /// <summary>
        /// Runs the command for a double-clicked tool node, keyed on the node's Name rather than
        /// its displayed Text. The switch has no default branch, so a name with no matching case
        /// does nothing at all. Gated cases show a message and break out of the switch before
        /// reaching the launch call below their checks.
        /// </summary>
        private void treeViewTool_NodeMouseDoubleClick(System.Object sender, System.Windows.Forms.TreeNodeMouseClickEventArgs e)
        {
            // A double-click with the right button is ignored, so only other buttons launch tools.
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
                return;
            if (e.Node == null)
                return;
            System.Windows.Forms.TreeNode tree_node = e.Node;
            if (tree_node == null)
                return;
            // Renaming a tool node where the tree is built needs the matching case label here
            // changed too; otherwise the node silently stops working.
            string strCmd = tree_node.Name;
            switch (strCmd)
            {
                case "Map3DView":
                    GISTools.Create3DView();
                    break;
                case "MapDefaultMap":
                    MappingTool.ResetMapAsync();
                    break;
                case "DataPackageProject":
                    AssetModule.PackageProject();
                    break;
                case "DataProjectLog":
                    AssetModule.ProjectLog();
                    break;
                case "DataAddMappingFields":
                    GISTools.AddMappingFieldsToAssetLayers();
                    break;
                case "GeoBreakHistoryData":
                    ToolUtl.GeoBreakHistoryData();
                    break;
                case "GeoPipeVolumeCalculator":
                    ToolUtl.PipeVolumeCalculator();
                    break;
                case "GeoFixMapCoordinate":
                    GISTools.FixMapCoordinateSystem();
                    break;
                case "ExchangeImportNetworkFile":
                    // Model-side commands go to the ModelService singleton as a ModelCmdInfo with
                    // only ModelCmdType set; what runs is decided by the service for that type.
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.ImportNetwork });
                    break;
                case "ExchangeImportMultipleScenarios":
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.ImportScenario });
                    break;
                case "ExchangeImportInfoTables":
                    CommonUtl.LaunchBatchInfoTableImport();
                    break;
                // The key "ExchangeReflectINPFile" sends ExportNetwork, while
                // "ExchangeExportINPFile" calls CommonUtl.LaunchINPFileExport. These pairings have
                // to be kept as they are when keys or types change.
                case "ExchangeReflectINPFile":
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.ExportNetwork });
                    break;
                case "ExchangeExportINPFile":
                    CommonUtl.LaunchINPFileExport();
                    break;
                case "ExchangeExportCenter":
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.OpenExchangeCenter });
                    break;
                case "ExchangeExportSummary":
                    CommonUtl.LaunchCSVFileExport();
                    break;
                case "ValidateDifferentAttribute":
                    GISTools.ValidateDifferentAttribute();
                    break;
                case "TwinBuildingImportManagement":
                    GISTools.LuanchImportManager();
                    break;
                case "TwinBuildingImportRainfall":
                    GISTools.ImportRainfallData();
                    break;
                case "TwinBuildingPopulateConnectivity":
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.PopulateConnectivity });                 
                    break;
                case "TwinBuildingSubcatchmentFillSink":
                    GPTools.FillSink();
                    break;
                case "TwinBuildingSubcatchmentFlowDirection":
                    GPTools.FlowDirection();
                    break;
                case "TwinBuildingSubcatchmentFlowAccumulation":
                    GPTools.FlowAccumulation();
                    break;
                case "TwinBuildingSubcatchmentSnapOutlet":
                    GPTools.CreatePourPoints();
                    break;
                case "TwinBuildingSubcatchmentWatershed":
                    GPTools.Watershed();
                    break;
                case "TwinBuildingSubcatchmentCalculateWidth":
                    GPTools.CalculateWidth();
                    break;
                case "TwinBuildingSubcatchmentCalculateSlope":
                    GPTools.CalculateSlope();
                    break;
                case "TwinBuildingSubcatchmentAssignOutlet":
                    GPTools.AssignOutlet();
                    break;
                // This is the dual license gate repeated in several cases below.
                // AssetRegInfo.IsWater() picks which license is checked, and a failed check shows
                // a message and breaks. Example: in a sewer project without a sewer license, the
                // sewer message is shown and RunModelCmd is never reached.
                case "TwinBuildingDemandManagement":
                    if (AssetService.GetInstance().AssetRegInfo.IsWater())
                    {
                        if (!AssetModule.IsWaterLicenseEligible())
                        {
                            ServiceModule.ShowMsg("It requires an AquaTwin Water license to run this tool.", MessageCategory.Exclamation);
                            // This break leaves the whole switch statement, not only the if block,
                            // so the DynamicDemand command is skipped.
                            break;
                        }    
                    }
                    else
                    {
                        if (!AssetModule.IsSewerLicenseEligible())
                        {
                            ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Exclamation);
                            break;
                        }     
                    }
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.DynamicDemand });
                    break;
                case "TwinBuildingServiceAreas":
                    ToolUtl.CreateServiceArea();
                    break;
                case "TwinBuildingMeterConnection":
                    ToolUtl.CreateMeterConnection();
                    break;
                // This case and the seven tool cases after it check only the sewer license,
                // whatever the project category. A water project therefore also needs that license
                // to reach them.
                case "TwinBuildingStorageCompensation":
                    if (!AssetModule.IsSewerLicenseEligible())
                    {
                        ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Exclamation);
                        break;
                    }
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.CreateStorageCompensation });
                    break;
                case "TwinBuildingRDIIBuilder":
                    if (!AssetModule.IsSewerLicenseEligible())
                    {
                        ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Exclamation);
                        break;
                    }
                    ModelWrapper.LuanchRDIIBuilder();
                    break;
                case "TwinBuildingPeakingFactorCalculator":
                    if (!AssetModule.IsSewerLicenseEligible())
                    {
                        ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Exclamation);
                        break;
                    }
                    ModelWrapper.LuanchPeakingFactorCalculator();
                    break;
                case "TwinBuildingPeakingPopCoverage":
                    if (!AssetModule.IsSewerLicenseEligible())
                    {
                        ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Exclamation);
                        break;
                    }
                    ModelWrapper.LuanchPopCoverage();
                    break;
                case "TwinBuildingTransectCreator":
                    if (!AssetModule.IsSewerLicenseEligible())
                    {
                        ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Exclamation);
                        break;
                    }
                    ModelWrapper.LuanchTransectCreator();
                    break;
                case "TwinBuildingStorageCurveCreator":
                    if (!AssetModule.IsSewerLicenseEligible())
                    {
                        ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Exclamation);
                        break;
                    }
                    ModelWrapper.LuanchStorageCurveCreator();
                    break;
                case "TwinBuildingMinorlossCalculator":
                    if (!AssetModule.IsSewerLicenseEligible())
                    {
                        ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Exclamation);
                        break;
                    }
                    ModelWrapper.LuanchMinorlossCalculator();
                    break;
                case "TwinBuildingDualDrainageGenerator":
                    if (!AssetModule.IsSewerLicenseEligible())
                    {
                        ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Exclamation);
                        break;
                    }
                    ModelWrapper.LuanchDualDrainageGenerator();
                    break;
                
                // Elevation management uses the same dual gate as demand management: the water
                // license for water projects, and the sewer license for all others.
                case "TwinBuildingElevationManagement":
                    if(AssetService.GetInstance().AssetRegInfo.IsWater())
                    {
                        if (!AssetModule.IsWaterLicenseEligible())
                        {
                            ServiceModule.ShowMsg("It requires an AquaTwin Water license to run this tool.", MessageCategory.Exclamation);
                            break;
                        }    
                    }
                    else
                    {
                        if (!AssetModule.IsSewerLicenseEligible())
                        {
                            ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Exclamation);
                            break;
                        }     
                    }               
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.LuanchElevationManagement });
                    break;

                // A water project is rejected on category before any license is checked, so it
                // gets the application-type message even if it holds a sewer license.
                case "TwinBuildingCalculateInvert":
                    if(AssetService.GetInstance().AssetRegInfo.IsWater())
                    {
                        ServiceModule.ShowMsg("This tool is for sewer or storm application.", MessageCategory.Exclamation);
                        break;
                    }    
                    if (!AssetModule.IsSewerLicenseEligible())
                    {
                        ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Exclamation);
                        break;
                    }    
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.CalculateInvert });
                    break;
                case "TwinBuildingCalculateGeometry":
                    if(AssetService.GetInstance().AssetRegInfo.IsWater())
                    {
                        // For water projects either license type is enough. The message appears
                        // only when both IsWaterLicenseEligible and IsWaterProLicenseEligible
                        // return false.
                        if (!AssetModule.IsWaterLicenseEligible() && !AssetModule.IsWaterProLicenseEligible())
                        {
                            ServiceModule.ShowMsg("It requires an AquaTwin Water license to run this tool.", MessageCategory.Exclamation);
                            break;
                        }    
                    }
                    else
                    {
                        if (!AssetModule.IsSewerLicenseEligible())
                        {
                            ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Exclamation);
                            break;
                        }     
                    }             
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.CalculateGeometry });
                    break;
                // The gate matches the dual pattern above, but the message text differs from the
                // other cases. The launch goes through AssetModule rather than ModelService.
                case "TwinBuildingCalibrationManagement":
                    if(AssetService.GetInstance().AssetRegInfo.IsWater())
                    {
                        if (!AssetModule.IsWaterLicenseEligible())
                        {
                            ServiceModule.ShowMsg("This requires an AquaTwin Water license to run.", MessageCategory.Exclamation);
                            break;
                        }    
                    }
                    else
                    {
                        if (!AssetModule.IsSewerLicenseEligible())
                        {
                            ServiceModule.ShowMsg("This tool requires an AquaTwin Sewer license to run.", MessageCategory.Exclamation);
                            break;
                        }     
                    }   
                    AssetModule.LuanchCalibrationManager();
                    break;
                // Changing IDs has no category or license check.
                case "TwinBuildingChangeID":
                    AssetModule.ChangeID();
                    break;
                case "TwinBuildingUpdateGeometryToTwin":
                    if(AssetService.GetInstance().AssetRegInfo.IsWater())
                    {
                        if (!AssetModule.IsWaterLicenseEligible())
                        {
                            ServiceModule.ShowMsg("It requires an AquaTwin Water license to run this tool.", MessageCategory.Exclamation);
                            break;
                        }    
                    }
                    else
                    {
                        if (!AssetModule.IsSewerLicenseEligible())
                        {
                            ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Exclamation);
                            break;
                        }     
                    }                          
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.ReflectMapUpdate  });
                    break;
                case "TwinBuildingRedrawMapFromTwin":
                    // This case takes the category from AssetModule.IsWater(), while the cases
                    // around it read AssetService's AssetRegInfo.IsWater().
                    if(AssetModule.IsWater())
                    {
                        if (!AssetModule.IsWaterLicenseEligible())
                        {
                            ServiceModule.ShowMsg("This function requires an AquaTwin Water license.", MessageCategory.Exclamation);
                            break;
                        }    
                    }
                    else
                    {
                        if (!AssetModule.IsSewerLicenseEligible())
                        {
                            ServiceModule.ShowMsg("This function requires an AquaTwin Sewer license.", MessageCategory.Exclamation);
                            break;
                        }     
                    }                          
                    // This is the only model command here that also sets AssetType, passing -1
                    // along with RefectModelUpdate.
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.RefectModelUpdate, AssetType = -1 });
                    break;
                case "MapContourMap":
                    // Only the Sewer category is rejected here. Any other category, not only
                    // Water, moves on to the water license check.
                    if(AssetService.GetInstance().AssetRegInfo.AssetCategory == AssetCategory.Sewer)
                    {
                        ServiceModule.ShowMsg("This feature is only availale for water applications.", MessageCategory.Exclamation);
                        break;
                    }    
                    if (!AssetModule.IsWaterLicenseEligible())
                    {
                        ServiceModule.ShowMsg("It requires an AquaTwin Water license to run this tool.", MessageCategory.Exclamation);
                        break;
                    }                        
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.CreateContourMap });
                    break;
                case "MapMeterPressureMap":
                    ToolUtl.CreateMeterPressureMap();
                    break;
                case "MapDrawSubcatchmentOutlet":
                    // Only the Water category is rejected here, so every other category reaches
                    // DrawSubcatchmentOutlets without a license check.
                    if (AssetService.GetInstance().AssetRegInfo.AssetCategory == AssetCategory.Water)
                    {
                        ServiceModule.ShowMsg("This feature is only availale for sewer applications.", MessageCategory.Exclamation);
                        break;
                    }
                    AssetModule.DrawSubcatchmentOutlets();
                    break;
                case "MapDrawInletConnection":
                    if (AssetService.GetInstance().AssetRegInfo.AssetCategory == AssetCategory.Water)
                    {
                        ServiceModule.ShowMsg("This feature is only availale for sewer applications.", MessageCategory.Exclamation);
                        break;
                    }
                    AssetModule.DrawInletConnections();
                    break;
                case "MapDrawFlapGate":
                    AssetModule.DrawFlapGate();
                    break;
                case "MapDrawForceMain":
                    AssetModule.DrawForceMain();
                    break;
                case "MapDrawCheckValve":
                    AssetModule.DrawCheckValve();
                    break;
                case "MapDrawInlineMeter":
                    AssetModule.DrawInlineMeter();
                    break;
                case "MapDrawValveTypes":
                    AssetModule.DrawValveType();
                    break;
                // Both closed-pipe cases share one method: true for "MapDrawClosedPipe" and false
                // for "MapDrawClosedPipeCurrentTime".
                case "MapDrawClosedPipe":
                    AssetModule.DrawClosedLink(true);
                    break;
                case "MapDrawClosedPipeCurrentTime":
                    AssetModule.DrawClosedLink(false);
                    break;
                case "MapDrawSensor":
                    AssetModule.DrawSensor();
                    break;
                case "MapDrawSurgeDevice":
                    AssetModule.DrawSurgeDevice();
                    break;
                // Skeletonizer operations run straight through SkeletonizerUtl with no category or
                // license gate.
                case "SkeletonizerReduce":
                    SkeletonizerUtl.ReduceNetwork();
                    break;
                case "SkeletonizerMerge":
                    SkeletonizerUtl.MergeConduit();
                    break;

                case "ConnectNDA":
                    ModelWrapper.LuanchNetworkDataAnalysis();
                    break;
                case "ConnectSearchPipeSplit":
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.SearchPipeSplit });
                    break;
                case "ConnectFixPipeSplit":
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.FixPipeSplit });
                    break;
                case "ConnectSearchVicinityJunction":
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.SearchVicinityJunction });
                    break;
                case "ConnectMergeVicinityJunction":
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.MergeVicinityJunction });
                    break;
                case "ConnectSearchCrossingPipe":
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.SearchCrossingPipe });
                    break;
                case "ConnectFixCrossingPipe":
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.FixCrossingPipe });
                    break;
                // The search and fix variants differ only in the flag: false for the search case
                // and true for the fix case.
                case "ConnectSearchPumpValveDirection":
                    AssetModule.VerifyPumpValveDirections(false);
                    break;
                case "ConnectFixPumpValveDirection":
                    AssetModule.VerifyPumpValveDirections(true);
                    break;
                case "ConnectReversePipeDirection":
                    ToolUtl.ReversePipeDirection();
                    break;
                // True is passed for the node conversion and false for the link conversion.
                case "ConnectConvertAssetTypeNode":
                    AssetModule.ConvertAssetType(true);
                    break;
                case "ConnectConvertAssetTypeLink":
                    AssetModule.ConvertAssetType(false);
                    break;

                case "ConnectSearchParallelPipe":
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.SearchParallelPipe });
                    break;
                case "ConnectSearchDisconnectedPipe":
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.SearchDisconnectedPipe });
                    break;
                case "ConnectSearchDisconnectedJunctions":
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.SearchDisconnectedJunction });
                    break;
                case "ConnectTraceDownstream":
                    // TraceNetwork's integer picks the trace: 1 for the downstream case, -1 for
                    // the upstream case, and 0 for the whole-network case further down.
                    GISTools.TraceNetwork(1);
                    break;
                case "ConnectTraceUpstream":
                    GISTools.TraceNetwork(-1);
                    break;
                case "ConnectTraceInBetween":
                    GISTools.TraceInBetween();
                    break;
                // Only this case catches exceptions, and it shows their message in a box.
                // Exceptions from every other case propagate out of the event handler.
                case "ConnectTraceNetwork":
                    try
                    {
                        GISTools.TraceNetwork(0);
                    }
                    catch (Exception ex)
                    {
                        ServiceModule.ShowMsg(ex.Message, MessageCategory.Exclamation);
                    }
                    
                    break;
            }
        }
        /// <summary>
        /// Creates a new record in the group tied to the selection. A top-level node supplies its
        /// own Name, and a child node supplies its parent's Name, so the menu works on a group or
        /// on any item in it. Example: with a child of "AssetRisk" selected,
        /// CreateNewAssetAnalysis(AssetNameType.Risk) is called.
        /// </summary>
        private void mnuAssetNew_Click(object sender, EventArgs e)
        {
            TreeNode node = treeViewData.SelectedNode;
            if (node == null)
                return;
            string strAssetNameType = "";
            TreeNode nodeParent = node.Parent;
            // A node without a parent is itself a group node, so its Name is already the group
            // key.
            if (nodeParent == null)
            {
                strAssetNameType = node.Name;
            }
            else
            {
                strAssetNameType = node.Parent.Name;
            }
            // An empty group key ends the handler before the project is marked dirty.
            if (String.IsNullOrEmpty(strAssetNameType))
                return;
            switch (strAssetNameType)
            {
                case "AssetInspection":
                    CreateNewAssetAnalysis(AssetNameType.Inspection);
                    break;
                case "AssetLOF":
                    CreateNewAssetAnalysis(AssetNameType.LOF);
                    break;
                case "AssetCOF":
                    CreateNewAssetAnalysis(AssetNameType.COF);
                    break;
                case "AssetRisk":
                    CreateNewAssetAnalysis(AssetNameType.Risk);
                    break;
                // The Project group's key has no "Asset" prefix, unlike the other analysis groups.
                case "Project":
                    CreateNewAssetAnalysis(AssetNameType.Project);
                    break;
                case "AssetRehab":
                    CreateNewAssetAnalysis(AssetNameType.Rehab);
                    break;
                // Defect code groups take a separate creation path that does not go through
                // CreateNewAssetAnalysis.
                case "DefectCode":
                    CreateNewDefectCodeStandard();
                    break;
                default:
                    break;
            }
            // The project is marked dirty for any non-empty key, including keys that fall to the
            // default branch and create nothing.
            Project.Current.SetDirty(true);
        }
        /// <summary>
        /// Makes the selected record the active one in its group. The marker " (Active)" is
        /// appended to its tree text and stripped from its siblings, and the choice is stored
        /// through AssetRegInfo.SetActiveAssetAnalysis. Only child nodes qualify, because a group
        /// node has no parent and returns early.
        /// </summary>
        private void mnuActivate_Click(object sender, EventArgs e)
        {
            TreeNode node = treeViewData.SelectedNode;
            if (node == null)
                return;
            TreeNode nodeParent = node.Parent;
            if (nodeParent == null)
                return;
            string strName = node.Text;
            if (String.IsNullOrEmpty(strName))
                return;
            // A node whose text already contains the marker after its first character is left as
            // it is, so activating the active record changes nothing.
            if(strName.IndexOf("(Active)") > 0)
                return;
            // GetFirstToken cuts the text at the marker, and the result is the plain record name
            // compared with siblings and passed to SetActiveAssetAnalysis.
            strName = StringHandling.GetFirstToken(strName, "(Active)");
            AssetRegInfo regAsset = AssetService.GetInstance().AssetRegInfo;
            if(regAsset == null)
                return;
            // For any parent name other than the three listed, the default Inspection stays as the
            // type passed to SetActiveAssetAnalysis.
            AssetNameType enumAssetModeType = AssetNameType.Inspection;
            switch (nodeParent.Name)
            {
                case "AssetInspection":
                    enumAssetModeType = AssetNameType.Inspection;
                    // Inspection activation calls ResetInspectionData and risk activation calls
                    // ResetRiskData before the new name is stored. Rehab activation calls neither.
                    AssetService.GetInstance().ResetInspectionData();
                    break;
                case "AssetRisk":
                    enumAssetModeType = AssetNameType.Risk;
                    AssetService.GetInstance().ResetRiskData();
                    break;
                case "AssetRehab":
                    enumAssetModeType = AssetNameType.Rehab;
                    break;
                default:
                    break;
            }
            // Only an exact text match gains the marker, and every other sibling with the marker
            // after index 0 loses it. Example: with nodes "A (Active)" and "B", activating B gives
            // "B (Active)" and "A".
            foreach (TreeNode child_node in nodeParent.Nodes)
            {

                if (String.IsNullOrEmpty(child_node.Text))
                    continue;
                if (child_node.Text == strName)
                {
                    if (strName.IndexOf("(Active)") > 0)
                        continue;
                    child_node.Text = child_node.Text + " (Active)";
                }
                else
                {
                    if (child_node.Text.IndexOf("(Active)") > 0)
                    {
                        // Replace leaves a trailing space ("A (Active)" becomes "A "), so Trim is
                        // needed to get back the exact name that later equality checks compare.
                        child_node.Text = child_node.Text.Replace("(Active)", "");
                        child_node.Text = child_node.Text.Trim();
                    }
                }
            }
            // The asset type comes from regAsset.GetActiveAssetType(), not from cmbAssetType as in
            // the clone and delete handlers.
            regAsset.SetActiveAssetAnalysis(regAsset.GetActiveAssetType(), enumAssetModeType,strName);
            Project.Current.SetDirty(true);
        }
        /// <summary>
        /// Opens the editor for the selected record, based on its parent group. Defect code
        /// standards are identified by the node's Tag. Every other record is identified by its Text
        /// with the active marker removed.
        /// </summary>
        private void mnuAssetEdit_Click(object sender, EventArgs e)
        {
            TreeNode node = treeViewData.SelectedNode;
            if (node == null)
                return;
            TreeNode nodeParent = node.Parent;
            if (nodeParent == null)
                return;
            if (nodeParent.Name == "DefectCode") 
            {
                // Tag may be null, and the conditional access then passes a null name on to
                // LuanchDefectCode.
                string strStandardName = node.Tag?.ToString();
                AssetModule.LuanchDefectCode(strStandardName);
                return;
            }
            string strName = node.Text;
            if (String.IsNullOrEmpty(strName))
                return;
            strName = StringHandling.GetFirstToken(strName, "(Active)");
            AssetRegInfo regAsset = AssetService.GetInstance().AssetRegInfo;
            if (regAsset == null)
                return;
            switch (nodeParent.Name)
            {
                case "AssetInspection":
                    // For inspections the editor depends on SewerActiveAssetType, which selects
                    // manhole or pipe. Any other value opens nothing, although the project is
                    // still marked dirty below.
                    if(regAsset.SewerActiveAssetType == (int)SURVEYED_ASSET_TYPE.MANHOLE)
                    {
                        AssetModule.EditManholeInspection(strName);
                    }
                    else if (regAsset.SewerActiveAssetType == (int)SURVEYED_ASSET_TYPE.PIPE)
                    {
                        // Pipe inspection edits pass -1 and an empty string, and then call
                        // ResetRiskData; manhole edits do not reset risk data.
                        AssetModule.EditPipeInspection(strName, -1, "");
                        AssetService.GetInstance().ResetRiskData();
                    }
                    break;
                case "AssetLOF":
                    AssetModule.EditLOFInfo(strName);
                    break;
                case "AssetCOF":
                    AssetModule.EditCOFInfo(strName);
                    break;
                case "AssetRisk":
                    AssetModule.EditRiskInfo(strName);
                    AssetService.GetInstance().ResetRiskData();
                    break;
                // For the Project group, GroupProject is called instead of an Edit method.
                case "Project":
                    AssetModule.GroupProject(strName);
                    break;
                case "AssetRehab":
                    AssetModule.EditRehabInfo(strName);
                    break;
                default:
                    break;
            }
            Project.Current.SetDirty(true);
        }
        /// <summary>
        /// Copies the selected record under a new name. The name comes from the frmCreateNewName
        /// dialog, the copy is made through AssetService.CloneAssetAnalysis, and a matching tree
        /// node is added under the same parent. Each step returns quietly when a precondition
        /// fails, before anything is changed.
        /// </summary>
        private void mnuAssetClone_Click(object sender, EventArgs e)
        {
            // The combo box's SelectedIndex serves as the asset type, and -1 (no selection) stops
            // the clone.
            int iAssetType = cmbAssetType.SelectedIndex;

            if (iAssetType < 0)
                return;
            TreeNode node = treeViewData.SelectedNode;
            if (node == null)
                return;
            TreeNode nodeParent = node.Parent;
            if (nodeParent == null)
                return;
            string strNameOrigin = node.Text;
            if (String.IsNullOrEmpty(strNameOrigin))
                return;
            strNameOrigin = StringHandling.GetFirstToken(strNameOrigin, "(Active)");
            AssetRegInfo regAsset = AssetService.GetInstance().AssetRegInfo;
            if (regAsset == null)
                return;
            // Any parent name not listed keeps the Inspection default for both the service call
            // and the new node.
            AssetNameType enumAssetModeType = AssetNameType.Inspection;
            switch (nodeParent.Name)
            {
                case "AssetInspection":
                    enumAssetModeType = AssetNameType.Inspection;
                    break;
                case "AssetLOF":
                    enumAssetModeType = AssetNameType.LOF;
                    break;
                case "AssetCOF":
                    enumAssetModeType = AssetNameType.COF;
                    break;
                case "AssetRisk":
                    enumAssetModeType = AssetNameType.Risk;
                    break;
                case "Project":
                    enumAssetModeType = AssetNameType.Project;
                    break;
                case "AssetRehab":
                    enumAssetModeType = AssetNameType.Rehab;
                    break;
                default:
                    break;
            }
            // The dialog fills in newAssetNameinfo, and its Name is read after the dialog closes.
            AssetNameInfo newAssetNameinfo = new AssetNameInfo() { AssetNameType = enumAssetModeType, AssetType = iAssetType };
            frmCreateNewName frmNew = new frmCreateNewName();
            // If Init returns false, the dialog is never shown and nothing is cloned.
            if (!frmNew.Init(newAssetNameinfo))
                return;
            
            // The WinForms dialog is shown modally on the WPF dispatcher. The main window's handle
            // is wrapped for ShowDialog's IWin32Window owner. Invoke waits until the dialog
            // closes, so m_bOK is final when it is read below.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                var mainWin = System.Windows.Application.Current.MainWindow;
                var interopHelper = new System.Windows.Interop.WindowInteropHelper(mainWin);

                // Activating on Shown brings the dialog forward and gives it input focus once it
                // appears.
                frmNew.Shown += (s, args) => frmNew.Activate();
                frmNew.ShowDialog(new Win32Window(interopHelper.Handle));
            });
            // Cancelling or leaving the name empty stops the clone before the service is called.
            if (!frmNew.m_bOK)
                return;
            if (String.IsNullOrEmpty(newAssetNameinfo.Name))
                return;
            // The service copy comes before the tree update. Each new node's key is the group
            // prefix plus the new name, with the group's own image index. Example: cloning a risk
            // record as "R2" adds a node keyed "AssetRiskR2" showing "R2".
            AssetService.GetInstance().CloneAssetAnalysis(iAssetType, enumAssetModeType, strNameOrigin, newAssetNameinfo.Name);
            switch (enumAssetModeType)
            {
                case AssetNameType.Inspection:
                    nodeParent.Nodes.Add("AssetInspection" + newAssetNameinfo.Name, newAssetNameinfo.Name, 2, 2);
                    break;
                case AssetNameType.LOF:
                    nodeParent.Nodes.Add("AssetLOF" + newAssetNameinfo.Name, newAssetNameinfo.Name, 62, 62);
                    break;
                case AssetNameType.COF:
                    nodeParent.Nodes.Add("AssetCOF" + newAssetNameinfo.Name, newAssetNameinfo.Name, 63, 63);
                    break;
                case AssetNameType.Risk:
                    nodeParent.Nodes.Add("AssetRisk" + newAssetNameinfo.Name, newAssetNameinfo.Name, 41, 41);
                    break;
                case AssetNameType.Project:
                    // The key prefix for Project nodes is "AssetProject", although the group's own
                    // Name is "Project".
                    nodeParent.Nodes.Add("AssetProject" + newAssetNameinfo.Name, newAssetNameinfo.Name, 20, 20);
                    break;
                case AssetNameType.Rehab:
                    nodeParent.Nodes.Add("AssetRehab" + newAssetNameinfo.Name, newAssetNameinfo.Name, 42, 42);
                    break;
                default:
                    break;
            }
            // Each clone is logged with the type name, the action "Clone", the new name, and the
            // source record's name.
            Logger.AddLog(enumAssetModeType.ToString(), "Clone", enumAssetModeType.ToString(),
                newAssetNameinfo.Name, "Clone record from " + strNameOrigin + ".");
            Project.Current.SetDirty(true);
        }
        
        /// <summary>
        /// Deletes the selected record after a Yes/No confirmation. Defect code standards take
        /// their own path, keyed by Tag and Id. Analysis records are keyed by name and follow a
        /// fixed order: lock check, service delete, tree removal, active-flag update, risk data
        /// reset, log entry.
        /// </summary>
        private void mnuAssetDelete_Click(object sender, EventArgs e)
        {
            // As in cloning, a negative SelectedIndex means no asset type is chosen, and nothing
            // is deleted.
            int iAssetType = cmbAssetType.SelectedIndex;
            if (iAssetType < 0)
                return;
            TreeNode node = treeViewData.SelectedNode;
            if (node == null)
                return;
            TreeNode nodeParent = node.Parent;
            if (nodeParent == null)
                return;

            // A standard is found by the Tag name within the current asset type. A missing or
            // built-in standard returns without any prompt.
            if (nodeParent.Name == "DefectCode")
            {
                string strStandardName = node.Tag?.ToString();

                var std = AssetService.GetInstance().GetDefectCodeStandard(iAssetType, strStandardName);
                if (std == null || std.IsBuiltIn)
                    return;

                DialogResult confirm = System.Windows.Forms.MessageBox.Show(
                    "Do you want to delete defect code standard " + std.Name + "?",
                    "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (confirm != DialogResult.Yes)
                    return;

                // Deletion goes by the standard's Id. When it returns false, a warning is shown
                // and the tree node stays. Only a true result removes the node and marks the
                // project dirty.
                bool removed = AssetService.GetInstance().DeleteDefectCodeStandard(iAssetType, std.Id);
                if (!removed)
                {
                    System.Windows.Forms.MessageBox.Show(
                        "The standard could not be deleted. It may still be referenced by an inspection dataset.",
                        "Defect Code", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    nodeParent.Nodes.Remove(node);
                    Project.Current.SetDirty(true);
                }
                return;
            }

            string strName = node.Text;
            if(String.IsNullOrEmpty(strName))
                return;
            strName = StringHandling.GetFirstToken(strName, "(Active)");
            AssetRegInfo regAsset = AssetService.GetInstance().AssetRegInfo;
            if(regAsset == null)
                return;
            // Any parent name not listed keeps the Inspection default, which also puts it through
            // the lock check below.
            AssetNameType enumAssetModeType = AssetNameType.Inspection;
            switch (nodeParent.Name)
            {
                case "AssetInspection":
                    enumAssetModeType = AssetNameType.Inspection;
                    break;
                case "AssetLOF":
                    enumAssetModeType = AssetNameType.LOF;
                    break;
                case "AssetCOF":
                    enumAssetModeType = AssetNameType.COF;
                    break;
                case "AssetRisk":
                    enumAssetModeType = AssetNameType.Risk;
                    break;
                case "Project":
                    enumAssetModeType = AssetNameType.Project;
                    break;
                case "AssetRehab":
                    enumAssetModeType = AssetNameType.Rehab;
                    break;
                default:
                    break;
            }
            System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("Do you want to delete " + 
                enumAssetModeType.ToString() + " " + strName + "?", "Confirmation", 
                System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
            if (result != DialogResult.Yes)
                return;
            // Only inspection datasets are lock-checked. A false result from CheckLocker means
            // another user has the dataset open, and the delete stops. Otherwise the lock entry is
            // removed before the dataset is deleted.
            if(enumAssetModeType == AssetNameType.Inspection)
            {
                if(!AssetService.GetInstance().CheckLocker(strName,iAssetType,enumAssetModeType))
                {
                    System.Windows.Forms.MessageBox.Show("Could not delete " + enumAssetModeType.ToString() + " " + strName + ".  It is opened by the other user.", "Warning");
                    return;
                }
                AssetService.GetInstance().RemoveLock(strName, iAssetType, enumAssetModeType);
            } 
             
            // The service deletes the record before its node leaves the tree. SetAssetActiveFlag
            // is then called for the group, and ResetRiskData runs after every analysis delete,
            // whatever its type.
            AssetService.GetInstance().DeleteAssetAnalysis(iAssetType,enumAssetModeType, strName);
            nodeParent.Nodes.Remove(node);
            SetAssetActiveFlag(enumAssetModeType);
            AssetService.GetInstance().ResetRiskData();
            // Each delete is logged with the type name, the action "Delete", and the record name,
            // before the project is marked dirty.
            Logger.AddLog(enumAssetModeType.ToString(), "Delete", enumAssetModeType.ToString(),
                strName, "Delete record.");
            Project.Current.SetDirty(true);
        }

        #endregion 
    }
}
