/*
 * Routes the asset manager panel's tool-tree double clicks and data-tree context-menu commands to
 * the add-in's GIS, geoprocessing, model-command and asset-service operations. A tool node is
 * matched by its Name against a fixed chain of checks. The matching branch may first check an
 * asset-category or license gate, then calls a single operation and returns. The menu handlers
 * read the selected node of treeViewData and map its parent's Name to an AssetNameType. They call
 * the AssetService singleton to activate, edit, clone or delete the stored analysis, update the
 * tree nodes to match, and mark the ArcGIS project dirty. The MSX methods show a naming dialog and
 * an editor, and add a node under treeViewModel's "MSX" root when the editor is confirmed.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Utility;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule.Calibrator;
using CyneTra.AssetModule.Calibrator.Prediction;
using CyneTra.AssetModule.Calibrator.Results;
using CyneTra.AssetModule.Risk;
using CyneTra.AssetModule.Skeletonizer;
using CyneTra.AssetModule.Task;
using CyneTra.Client.Model;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Core.Water.MSX;
using CyneTra.Core.Water.Report;
using CyneTra.Editor;
using CyneTra.Service;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// A data asset manager
    /// </summary>
    public partial class DocWinData : UserControl
    {
        #region UIArmor
        /// <summary>
        /// Dispatches on the double-clicked node's Name using C# string equality, which is exact
        /// and case-sensitive. Every matching branch ends in return, so at most one action runs per
        /// double click. A name that matches no branch, such as a category node, falls through to
        /// the end and nothing happens.
        /// </summary>
        private void treeViewTool_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // A double click with the right mouse button is ignored; any other button goes on to
            // the name checks.
            if (e.Button == MouseButtons.Right)
                return;

            if (e.Node == null)
                return;

            TreeNode toolNode = e.Node;
            if (toolNode == null)
                return;

            if (toolNode.Name == "Map3DView")
            {
                // Map nodes call their tool directly with no license or category check.
                GISTools.Create3DView();
                return;
            }

            if (toolNode.Name == "MapDefaultMap")
            {
                MappingTool.ResetMapAsync(-1);
                return;
            }

            if (toolNode.Name == "DataPackageProject")
            {
                AssetModule.PackageProject();
                return;
            }

            if (toolNode.Name == "DataProjectLog")
            {
                AssetModule.ProjectLog();
                return;
            }

            if (toolNode.Name == "DataAddMappingFields")
            {
                GISTools.AddMappingFieldsToAssetLayers();
                return;
            }

            if (toolNode.Name == "GeoBreakHistoryData")
            {
                GISTools.GeoBreakHistoryData();
                return;
            }

            if (toolNode.Name == "GeoFixMapCoordinate")
            {
                GISTools.FixMapCoordinateSystem();
                return;
            }

            if (toolNode.Name == "ExchangeImportNetworkFile")
            {
                // The exchange commands are not run here. Each one builds a ModelCmdInfo that sets
                // only its ModelCmdType and passes it to the ModelService singleton's RunModelCmd.
                // The model service decides what the command does.
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.ExchangeImportNetworkFile });
                return;
            }

            if (toolNode.Name == "ExchangeImportMultipleScenarios")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.ExchangeImportMultipleScenarios });
                return;
            }

            if (toolNode.Name == "ExchangeReflectINPFile")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.ExchangeReflectINPFile });
                return;
            }

            if (toolNode.Name == "ExchangeExportCenter")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.ExchangeExportCenter });
                return;
            }
            if (toolNode.Name == "ExchangeExportSummary")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.ExchangeExportSummary });
                return;
            }

            if (toolNode.Name == "ValidateDifferentAttribute")
            {
                GISTools.ValidateDifferentAttribute();
                return;
            }

            if (toolNode.Name == "TwinBuildingImportManagement")
            {
                // Importing and rainfall data go through GISTools. Populating connectivity goes
                // through the model-command path like the exchange nodes.
                GISTools.LuanchImportManager();
                return;
            }

            if (toolNode.Name == "TwinBuildingImportRainfall")
            {
                GISTools.ImportRainfallData();
                return;
            }

            if (toolNode.Name == "TwinBuildingPopulateConnectivity")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.TwinBuildingPopulateConnectivity });
                return;
            }

            if (toolNode.Name == "TwinBuildingSubcatchmentFillSink")
            {
                // Each subcatchment node runs one GPTools method on its own. Nothing in this
                // handler makes the user run fill sink, flow direction, flow accumulation, pour
                // points, watershed, width, slope and outlet assignment in order. Any sequencing
                // depends on the user or on the GPTools methods.
                GPTools.FillSink();
                return;
            }

            if (toolNode.Name == "TwinBuildingSubcatchmentFlowDirection")
            {
                GPTools.FlowDirection();
                return;
            }

            if (toolNode.Name == "TwinBuildingSubcatchmentFlowAccumulation")
            {
                GPTools.FlowAccumulation();
                return;
            }

            if (toolNode.Name == "TwinBuildingSubcatchmentSnapOutlet")
            {
                GPTools.CreatePourPoints();
                return;
            }

            if (toolNode.Name == "TwinBuildingSubcatchmentWatershed")
            {
                GPTools.Watershed();
                return;
            }

            if (toolNode.Name == "TwinBuildingSubcatchmentCalculateWidth")
            {
                GPTools.CalculateWidth();
                return;
            }

            if (toolNode.Name == "TwinBuildingSubcatchmentCalculateSlope")
            {
                GPTools.CalculateSlope();
                return;
            }

            if (toolNode.Name == "TwinBuildingSubcatchmentAssignOutlet")
            {
                GPTools.AssignOutlet();
                return;
            }

            if (toolNode.Name == "TwinBuildingDemandManagement")
            {
                // The license needed depends on the registered asset category. A water
                // registration needs the water license; any other category needs the sewer
                // license. A failed check shows a warning and returns before the command is
                // queued.
                if (AssetService.GetInstance().AssetRegInfo.IsWater())
                {
                    if (!AssetModule.IsWaterLicenseEligible())
                    {
                        ServiceModule.ShowMsg("It requires an AquaTwin Water license to run this tool.", MessageCategory.Warning);
                        return;
                    }
                }
                else
                {
                    if (!AssetModule.IsSewerLicenseEligible())
                    {
                        ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Warning);
                        return;
                    }
                }
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.TwinBuildingDemandManagement });
                return;
            }

            if (toolNode.Name == "TwinBuildingServiceAreas")
            {
                // Service areas and meter connections go through ToolUtl with no license gate.
                ToolUtl.CreateServiceArea();
                return;
            }

            if (toolNode.Name == "TwinBuildingMeterConnection")
            {
                ToolUtl.CreateMeterConnection();
                return;
            }

            //storage
            if (toolNode.Name == "TwinBuildingStorageCompensation")
            {
                // Storage compensation checks only the sewer license, whatever the registered
                // asset category is.
                if (!AssetModule.IsSewerLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Warning);
                    return;
                }
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.TwinBuildingStorageCompensation });
                return;
            }

            if (toolNode.Name == "TwinBuildingRDIIBuilder")
            {
                if (!AssetModule.IsSewerLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Warning);
                    return;
                }
                // The RDII builder and the calculators and generators below share one pattern. A
                // sewer license check comes first, then a ModelWrapper launch method runs instead
                // of a model command.
                ModelWrapper.LuanchRDIIBuilder();
                return;
            }

            if (toolNode.Name == "TwinBuildingPeakingFactorCalculator")
            {
                if (!AssetModule.IsSewerLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Warning);
                    return;
                }
                ModelWrapper.LuanchPeakingFactorCalculator();
                return;
            }

            if (toolNode.Name == "TwinBuildingTransectCreator")
            {
                if (!AssetModule.IsSewerLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Warning);
                    return;
                }
                ModelWrapper.LuanchTransectCreator();
                return;
            }

            if (toolNode.Name == "TwinBuildingStorageCurveCreator")
            {
                if (!AssetModule.IsSewerLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Warning);
                    return;
                }
                ModelWrapper.LuanchStorageCurveCreator();
                return;
            }

            if (toolNode.Name == "TwinBuildingMinorlossCalculator")
            {
                if (!AssetModule.IsSewerLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Warning);
                    return;
                }
                ModelWrapper.LuanchMinorlossCalculator();
                return;
            }

            if (toolNode.Name == "TwinBuildingDualDrainageGenerator")
            {
                if (!AssetModule.IsSewerLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Warning);
                    return;
                }
                ModelWrapper.LuanchDualDrainageGenerator();
                return;
            }

            if (toolNode.Name == "TwinBuildingElevationManagement")
            {
                // Same water-or-sewer license split as demand management, applied before the
                // elevation-management command is queued.
                if (AssetService.GetInstance().AssetRegInfo.IsWater())
                {
                    if (!AssetModule.IsWaterLicenseEligible())
                    {
                        ServiceModule.ShowMsg("It requires an AquaTwin Water license to run this tool.", MessageCategory.Warning);
                        return;
                    }
                }
                else
                {
                    if (!AssetModule.IsSewerLicenseEligible())
                    {
                        ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Warning);
                        return;
                    }
                }
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.TwinBuildingElevationManagement });
                return;
            }

            if (toolNode.Name == "TwinBuildingCalculateInvert")
            {
                // Calculating inverts is refused outright for a water registration. For any other
                // category it still needs the sewer license.
                if (AssetService.GetInstance().AssetRegInfo.IsWater())
                {
                    ServiceModule.ShowMsg("This tool is for sewer or storm application.", MessageCategory.Warning);
                    return;
                }
                else
                {
                    if (!AssetModule.IsSewerLicenseEligible())
                    {
                        ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Warning);
                        return;
                    }
                }
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.TwinBuildingCalculateInvert });
                return;
            }

            if (toolNode.Name == "TwinBuildingCalculateGeometry")
            {
                if (AssetService.GetInstance().AssetRegInfo.IsWater())
                {
                    // Water registrations pass with either license. The check fails only when both
                    // IsWaterLicenseEligible and IsWaterProLicenseEligible return false. For
                    // example, a user with only the Pro water license gets through here but would
                    // be stopped by the demand-management gate.
                    if (!AssetModule.IsWaterLicenseEligible() && !AssetModule.IsWaterProLicenseEligible())
                    {
                        ServiceModule.ShowMsg("It requires an AquaTwin Water license to run this tool.", MessageCategory.Warning);
                        return;
                    }
                }
                else
                {
                    if (!AssetModule.IsSewerLicenseEligible())
                    {
                        ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Warning);
                        return;
                    }
                }
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.TwinBuildingCalculateGeometry });
                return;
            }

            if (toolNode.Name == "TwinBuildingCalibrationManagement")
            {
                // Calibration opens the calibration manager through AssetModule rather than a
                // model command. It uses the same water-or-sewer license split, though its warning
                // texts are worded differently.
                if (AssetService.GetInstance().AssetRegInfo.IsWater())
                {
                    if (!AssetModule.IsWaterLicenseEligible())
                    {
                        ServiceModule.ShowMsg("This requires an AquaTwin Water license to run.", MessageCategory.Warning);
                        return;
                    }
                }
                else
                {
                    if (!AssetModule.IsSewerLicenseEligible())
                    {
                        ServiceModule.ShowMsg("This tool requires an AquaTwin Sewer license to run.", MessageCategory.Warning);
                        return;
                    }
                }
                AssetModule.LuanchCalibrationManager();
                return;
            }

            if (toolNode.Name == "TwinBuildingChangeID")
            {
                // Changing IDs has no license or category gate.
                AssetModule.ChangeID();
                return;
            }

            if (toolNode.Name == "TwinBuildingUpdateGeometryToTwin")
            {
                if (AssetService.GetInstance().AssetRegInfo.IsWater())
                {
                    if (!AssetModule.IsWaterLicenseEligible())
                    {
                        ServiceModule.ShowMsg("It requires an AquaTwin Water license to run this tool.", MessageCategory.Warning);
                        return;
                    }
                }
                else
                {
                    if (!AssetModule.IsSewerLicenseEligible())
                    {
                        ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Warning);
                        return;
                    }
                }
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.TwinBuildingUpdateGeometryToTwin });
                return;
            }

            if (toolNode.Name == "TwinBuildingRedrawMapFromTwin")
            {
                // This gate reads the category through AssetModule.IsWater() rather than through
                // AssetRegInfo.IsWater() as the neighbouring branches do. Any change to how either
                // reports the category affects only the branches that call it.
                if (AssetModule.IsWater())
                {
                    if (!AssetModule.IsWaterLicenseEligible())
                    {
                        ServiceModule.ShowMsg("This function requires an AquaTwin Water license.", MessageCategory.Warning);
                        return;
                    }
                }
                else
                {
                    if (!AssetModule.IsSewerLicenseEligible())
                    {
                        ServiceModule.ShowMsg("This function requires an AquaTwin Sewer license.", MessageCategory.Warning);
                        return;
                    }
                }
                // This is the only model command in the handler that also sets AssetType, with the
                // value -1.
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.TwinBuildingRedrawMapFromTwin, AssetType = -1 });
                return;
            }

            if (toolNode.Name == "MapContourMap")
            {
                // The contour map is refused only when the category is Sewer. Any other category
                // then still needs the water license.
                if (AssetService.GetInstance().AssetRegInfo.AssetCategory == AssetCategory.Sewer)
                {
                    ServiceModule.ShowMsg("This feature is only availale for water applications.", MessageCategory.Warning);
                    return;
                }
                if (!AssetModule.IsWaterLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Water license to run this tool.", MessageCategory.Warning);
                    return;
                }
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.MapContourMap });
                return;
            }

            if (toolNode.Name == "MapMeterPressureMap")
            {
                ToolUtl.CreateMeterPressureMap();
                return;
            }

            if (toolNode.Name == "MapDrawSubcatchmentOutlet")
            {
                // The outlet and inlet drawings are refused only for the Water category. No
                // license is checked for them.
                if (AssetService.GetInstance().AssetRegInfo.AssetCategory == AssetCategory.Water)
                {
                    ServiceModule.ShowMsg("This feature is only availale for sewer applications.", MessageCategory.Warning);
                    return;
                }
                AssetModule.DrawSubcatchmentOutlets();
                return;
            }

            if (toolNode.Name == "MapDrawInletConnection")
            {
                if (AssetService.GetInstance().AssetRegInfo.AssetCategory == AssetCategory.Water)
                {
                    ServiceModule.ShowMsg("This feature is only availale for sewer applications.", MessageCategory.Warning);
                    return;
                }
                AssetModule.DrawInletConnections();
                return;
            }

            if (toolNode.Name == "MapDrawFlapGate")
            {
                AssetModule.DrawFlapGate();
                return;
            }

            if (toolNode.Name == "MapDrawCheckValve")
            {
                AssetModule.DrawCheckValve();
                return;
            }

            if (toolNode.Name == "MapDrawInlineMeter")
            {
                AssetModule.DrawInlineMeter();
                return;
            }

            if (toolNode.Name == "MapDrawValveTypes")
            {
                AssetModule.DrawValveType();
                return;
            }

            if (toolNode.Name == "MapDrawClosedPipe")
            {
                // Both closed-pipe nodes call DrawClosedLink and differ only in its flag: true for
                // MapDrawClosedPipe, false for MapDrawClosedPipeCurrentTime.
                AssetModule.DrawClosedLink(true);
                return;
            }

            if (toolNode.Name == "MapDrawClosedPipeCurrentTime")
            {
                AssetModule.DrawClosedLink(false);
                return;
            }

            if (toolNode.Name == "MapDrawSensor")
            {
                AssetModule.DrawSensor();
                return;
            }

            if (toolNode.Name == "MapDrawSurgeDevice")
            {
                AssetModule.DrawSurgeDevice();
                return;
            }

            //skeletonize
            if (toolNode.Name == "SkeletonizerReduce")
            {
                // Both skeletonizer nodes call SkeletonizerUtl with no license or category check.
                SkeletonizerUtl.ReduceNetwork();
                return;
            }

            //skeletonize
            if (toolNode.Name == "SkeletonizerMerge")
            {
                SkeletonizerUtl.MergeConduit();
                return;
            }

            if (toolNode.Name == "ConnectNDA")
            {
                ModelWrapper.LuanchNetworkDataAnalysis();
                return;
            }

            if (toolNode.Name == "ConnectSearchPipeSplit")
            {
                // The pipe-split, vicinity-junction and crossing-pipe nodes come in search and fix
                // pairs. Each member of a pair sends its own ModelCmdType, so the search step does
                // not trigger the fix.
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.TwinBuildingConnectSearchPipeSplit });
                return;
            }

            if (toolNode.Name == "ConnectFixPipeSplit")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.TwinBuildingConnectFixPipeSplit });
                return;
            }

            if (toolNode.Name == "ConnectSearchVicinityJunction")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.TwinBuildingConnectSearchVicinityJunction });
                return;
            }

            if (toolNode.Name == "ConnectMergeVicinityJunction")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.TwinBuildingConnectMergeVicinityJunction });
                return;
            }

            if (toolNode.Name == "ConnectSearchCrossingPipe")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.TwinBuildingConnectSearchCrossingPipe });
                return;
            }

            if (toolNode.Name == "ConnectFixCrossingPipe")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.TwinBuildingConnectFixCrossingPipe });
                return;
            }

            if (toolNode.Name == "ConnectSearchPumpValveDirection")
            {
                // The search and fix pump/valve nodes share VerifyPumpValveDirections. The search
                // node passes false and the fix node passes true.
                AssetModule.VerifyPumpValveDirections(false);
                return;
            }

            if (toolNode.Name == "ConnectFixPumpValveDirection")
            {
                AssetModule.VerifyPumpValveDirections(true);
                return;
            }

            if (toolNode.Name == "ConnectReversePipeDirection")
            {
                ToolUtl.ReversePipeDirection();
                return;
            }

            if (toolNode.Name == "ConnectConvertAssetTypeNode")
            {
                // Node conversion passes true to ConvertAssetType and link conversion passes
                // false.
                AssetModule.ConvertAssetType(true);
                return;
            }

            if (toolNode.Name == "ConnectConvertAssetTypeLink")
            {
                AssetModule.ConvertAssetType(false);
                return;
            }

            if (toolNode.Name == "ConnectSearchParallelPipe")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.TwinBuildingConnectSearchParallelPipe });
                return;
            }
            if (toolNode.Name == "ConnectSearchDisconnectedPipe")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.TwinBuildingConnectSearchDisconnectedPipe });
                return;
            }
            if (toolNode.Name == "ConnectSearchDisconnectedJunctions")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.TwinBuildingConnectSearchDisconnectedJunctions });
                return;
            }

            // The trace direction is a number. Downstream passes 1, upstream passes -1 and the
            // both-direction trace passes 0.
            if (toolNode.Name == "ConnectTraceDownstream")
            {
                //is downstream
                GISTools.TraceNetwork(1);
                return;
            }

            if (toolNode.Name == "ConnectTraceUpstream")
            {
                GISTools.TraceNetwork(-1);
                return;
            }

            if (toolNode.Name == "ConnectTraceInBetween")
            {
                GISTools.TraceInBetween();
                return;
            }

            if (toolNode.Name == "ConnectTraceNetwork")
            {
                //both direction
                try
                {
                    // Only the both-direction trace is wrapped in a try block. An exception from
                    // it becomes a warning message instead of escaping the event handler. The
                    // other trace calls are not guarded.
                    GISTools.TraceNetwork(0);
                }
                catch (Exception ex)
                {
                    ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
                }

                return;
            }
        }
        #endregion //UIArmor

        #region Shortcuts
        /// <summary>
        /// Create new asset analysis
        /// </summary>
        private void mnuAssetNew_Click(object sender, EventArgs e)
        {
            // Creates a new analysis of the category chosen in the data tree. Nothing happens when
            // no node is selected.
            TreeNode node = treeViewData.SelectedNode;
            if (node == null)
                return;

            String nodeName = "";
            // The category comes from the selected node itself when it is a root, and from its
            // parent otherwise. So clicking the "AssetRisk" root or any analysis under it both
            // create a Risk analysis. A node two levels deep would use its direct parent's name.
            TreeNode parent = node.Parent;
            if (parent == null)
            {
                nodeName = node.Name;
            }
            else
            {
                nodeName = node.Parent.Name;
            }
            if (String.IsNullOrEmpty(nodeName))
                return;

            // A category name not in this switch creates nothing, but the project is still marked
            // dirty afterwards.
            switch (nodeName)
            {
                case "AssetInspection":
                    CreateNewAssetAnalysis(AssetNameType.Inspection); break;
                case "AssetLOF":
                    CreateNewAssetAnalysis(AssetNameType.Lof); break;
                case "AssetCOF":
                    CreateNewAssetAnalysis(AssetNameType.Cof); break;
                case "AssetRisk":
                    CreateNewAssetAnalysis(AssetNameType.Risk); break;
                case "Project":
                    CreateNewAssetAnalysis(AssetNameType.ProjectList); break;
                case "AssetRehab":
                    CreateNewAssetAnalysis(AssetNameType.Rehab); break;
            }

            //save the project
            Project.Current.SetDirty(true);
        }

        /// <summary>
        /// Make the node active for the specific analysis
        /// </summary>
        private void mnuActivate_Click(object sender, EventArgs e)
        {
            // Marks the selected analysis as the active one in its category, both in the tree text
            // and in the registration.
            TreeNode clickedNode = treeViewData.SelectedNode;
            if (clickedNode == null)
                return;

            TreeNode parentNode = clickedNode.Parent;
            // Root category nodes have no parent and cannot be activated.
            if (parentNode == null)
                return;

            String nodeText = clickedNode.Text;
            if (String.IsNullOrEmpty(nodeText))
                return;

            // A text that already contains "(Active)" after its first character is taken as
            // already active, so nothing changes.
            if (nodeText.IndexOf("(Active)") > 0)
                return;

            // The name passed to the service is the part of the text that
            // StringHandling.GetFirstToken returns before the "(Active)" marker.
            nodeText = StringHandling.GetFirstToken(nodeText, "(Active)");

            AssetRegInfo config = AssetService.GetInstance().AssetRegInfo;
            if (config == null)
                return;

            // assetNameType starts as Inspection and keeps that value for any parent name the
            // switch does not list.
            AssetNameType assetNameType = AssetNameType.Inspection;
            switch (parentNode.Name)
            {
                case "AssetInspection":
                    assetNameType = AssetNameType.Inspection;
                    // Activating an inspection clears the service's inspection data, and
                    // activating a risk analysis clears its risk data. Rehab and the other
                    // categories clear neither.
                    AssetService.GetInstance().ResetInspectionData();
                    break;
                case "AssetRisk":
                    assetNameType = AssetNameType.Risk;
                    AssetService.GetInstance().ResetRiskData();
                    break;
                case "AssetRehab":
                    // A rehab node is activated under the Rehab name type, and neither inspection
                    // nor risk data is reset for it. Changing this changes which stored analysis
                    // becomes active.
                    assetNameType = AssetNameType.Rehab;
                    break;
                default:
                    break;
            }

            // Keeps a single " (Active)" marker among the siblings. The target gets the marker
            // appended and any other sibling carrying it loses it. For example, siblings "A
            // (Active)" and "B" become "A" and "B (Active)" when B is activated.
            foreach (TreeNode child in parentNode.Nodes)
            {
                if (String.IsNullOrEmpty(child.Text))
                    continue;
                if (child.Text == nodeText) //to be activated
                {
                    if (nodeText.IndexOf("(Active)") > 0)
                        continue;

                    child.Text = child.Text + " (Active)";
                }
                else
                {
                    if (child.Text.IndexOf("(Active)") > 0)
                    {
                        // Replace removes the marker text but leaves the space that was added
                        // before it, so Trim is needed. Without it the plain name would no longer
                        // compare equal to the sibling's text.
                        child.Text = child.Text.Replace("(Active)", "");
                        child.Text = child.Text.Trim();
                    }
                }
            }

            // The active analysis is stored under the registration's current active asset type,
            // not under cmbAssetType's selection.
            config.SetActiveAssetAnalysis(config.GetActiveAssetType(), assetNameType, nodeText);
            //save the project
            Project.Current.SetDirty(true);
        }

        /// <summary>
        /// Edit an existing asset analysis
        /// </summary>
        private void mnuAssetEdit_Click(object sender, EventArgs e)
        {
            // Opens the editor that matches the selected analysis's category. The "(Active)"
            // marker is stripped from the name first so the service lookup uses the plain name.
            TreeNode clickedNode = treeViewData.SelectedNode;
            if (clickedNode == null)
                return;

            TreeNode parentNode = clickedNode.Parent;
            if (parentNode == null)
                return;

            String nodeText = clickedNode.Text;
            if (String.IsNullOrEmpty(nodeText))
                return;
            nodeText = StringHandling.GetFirstToken(nodeText, "(Active)");

            AssetRegInfo config = AssetService.GetInstance().AssetRegInfo;
            if (config == null)
                return;

            switch (parentNode.Name)
            {
                case "AssetInspection":
                    {
                        // Inspection editing depends on SewerActiveAssetType. The value 0 opens
                        // the manhole editor and 8 opens the pipe editor. Any other value opens
                        // nothing.
                        if (config.SewerActiveAssetType == 0)
                        {
                            AssetModule.EditManholeInspection(nodeText);
                        }
                        else if (config.SewerActiveAssetType == 8)
                        {
                            AssetModule.EditPipeInspection(nodeText);
                            // Pipe-inspection edits and risk edits both clear the service's risk
                            // data after the editor returns. Manhole, LOF, COF, project and rehab
                            // edits do not.
                            AssetService.GetInstance().ResetRiskData();
                        }
                        break;
                    }
                case "AssetLOF":
                    AssetModule.EditLOFInfo(nodeText); break;
                case "AssetCOF":
                    AssetModule.EditCOFInfo(nodeText); break;
                case "AssetRisk":
                    AssetModule.EditRiskInfo(nodeText);
                    AssetService.GetInstance().ResetRiskData();
                    break;
                case "Project":
                    // The Project category is routed to AssetModule.GroupProject rather than an
                    // Edit method.
                    AssetModule.GroupProject(nodeText); break;
                case "AssetRehab":
                    AssetModule.EditRehabInfo(nodeText); break;
                default:
                    break;
            }

            //save the project
            Project.Current.SetDirty(true);
        }

        /// <summary>
        /// Clone an existing asset analysis
        /// </summary>
        private void mnuAssetClone_Click(object sender, EventArgs e)
        {
            // The asset type comes from cmbAssetType's selected index. The index is -1 when
            // nothing is selected, which stops the clone.
            int assetType = cmbAssetType.SelectedIndex;
            if (assetType < 0)
                return;

            TreeNode clickedNode = treeViewData.SelectedNode;
            if (clickedNode == null)
                return;

            TreeNode parentNode = clickedNode.Parent;
            if (parentNode == null)
                return;

            String nodeText = clickedNode.Text;
            if (String.IsNullOrEmpty(nodeText))
                return;
            nodeText = StringHandling.GetFirstToken(nodeText, "(Active)");

            AssetRegInfo config = AssetService.GetInstance().AssetRegInfo;
            if (config == null)
                return;

            // Maps the parent's Name to the category to clone. Any unlisted parent name keeps the
            // Inspection default.
            AssetNameType assetNameType = AssetNameType.Inspection;
            switch (parentNode.Name)
            {
                case "AssetInspection":
                    assetNameType = AssetNameType.Inspection;
                    break;
                case "AssetLOF":
                    assetNameType = AssetNameType.Lof;
                    break;
                case "AssetCOF":
                    assetNameType = AssetNameType.Cof;
                    break;
                case "AssetRisk":
                    assetNameType = AssetNameType.Risk;
                    break;
                case "Project":
                    assetNameType = AssetNameType.ProjectList;
                    break;
                case "AssetRehab":
                    assetNameType = AssetNameType.Rehab;
                    break;
            }

            // Enter new name
            AssetNameInfo config2 = new AssetNameInfo { AssetNameType = assetNameType, AssetType = assetType };
            frmCreateNewName frmNew = new frmCreateNewName();
            // A false return from Init stops the clone before the dialog is shown.
            if (!frmNew.Init(config2))
                return;

            // The WinForms dialog is shown modally and owned by the ArcGIS main window through its
            // handle, so it stays on top of the application. Dispatcher.Invoke runs synchronously
            // on the UI thread. That is why m_bOK can be read right after it.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                var window = System.Windows.Application.Current.MainWindow;
                var hwnd = new System.Windows.Interop.WindowInteropHelper(window);
                // The Shown handler activates the form so it receives focus as soon as it appears.
                frmNew.Shown += (s, _) => frmNew.Activate();
                frmNew.ShowDialog(new Win32Window(hwnd.Handle));
            });
            
            if (!frmNew.m_bOK)
                return;

            // The new name is read back from config2, which the dialog fills. An empty name ends
            // the clone without calling the service.
            if (String.IsNullOrEmpty(config2.Name))
                return;

            // The service copies the stored analysis first, and only then is the tree node added.
            // A failed clone therefore leaves the tree unchanged, unless the call throws.
            AssetService.GetInstance().CloneAssetAnalysis(assetType, assetNameType, nodeText, config2.Name);

            // The new node's key is a category prefix plus the name, and each category has its own
            // image index. The Project category uses the key prefix "AssetProject" although its
            // parent node is named "Project".
            if (assetNameType == AssetNameType.Inspection)
                parentNode.Nodes.Add("AssetInspection" + config2.Name, config2.Name, 2, 2);
            else if (assetNameType == AssetNameType.Lof)
                parentNode.Nodes.Add("AssetLOF" + config2.Name, config2.Name, 62, 62);
            else if (assetNameType == AssetNameType.Cof)
                parentNode.Nodes.Add("AssetCOF" + config2.Name, config2.Name, 63, 63);
            else if (assetNameType == AssetNameType.Risk)
                parentNode.Nodes.Add("AssetRisk" + config2.Name, config2.Name, 41, 41);
            else if (assetNameType == AssetNameType.ProjectList)
                parentNode.Nodes.Add("AssetProject" + config2.Name, config2.Name, 20, 20);
            else if (assetNameType == AssetNameType.Rehab)
                parentNode.Nodes.Add("AssetRehab" + config2.Name, config2.Name, 42, 42);

            // Log
            Logger.AddLog(assetNameType.ToString(), "Clone", assetNameType.ToString(), config2.Name, "Clone record from " + nodeText + ".");

            //save the project
            Project.Current.SetDirty(true);
        }

        /// <summary>
        /// Delete an existing asset analysis
        /// </summary>
        private void mnuAssetDelete_Click(object sender, EventArgs e)
        {
            // Deletes the selected analysis from the service and from the tree, after the user
            // confirms.
            int assetType = cmbAssetType.SelectedIndex;
            if (assetType < 0)
                return;

            TreeNode clickedNode = treeViewData.SelectedNode;
            if (clickedNode == null)
                return;

            TreeNode parentNode = clickedNode.Parent;
            if (parentNode == null)
                return;

            String nodeText = clickedNode.Text;
            if (String.IsNullOrEmpty(nodeText))
                return;
            nodeText = StringHandling.GetFirstToken(nodeText, "(Active)");

            AssetRegInfo config = AssetService.GetInstance().AssetRegInfo;
            if (config == null)
                return;

            // Maps the parent's Name to the category to delete. Any unlisted parent name keeps the
            // Inspection default.
            AssetNameType assetNameType = AssetNameType.Inspection;
            switch (parentNode.Name)
            {
                case "AssetInspection":
                    assetNameType = AssetNameType.Inspection;
                    break;
                case "AssetLOF":
                    assetNameType = AssetNameType.Lof;
                    break;
                case "AssetCOF":
                    assetNameType = AssetNameType.Cof;
                    break;
                case "AssetRisk":
                    assetNameType = AssetNameType.Risk;
                    break;
                case "Project":
                    assetNameType = AssetNameType.ProjectList;
                    break;
                case "AssetRehab":
                    assetNameType = AssetNameType.Rehab;
                    break;
            }

            // Confirmation
            DialogResult dlgResult = System.Windows.Forms.MessageBox.Show("Do you want to delete " + assetNameType + " " + nodeText + "?", "Confirmation", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            // Only Yes proceeds. No and Cancel both abort without changes.
            if (dlgResult != DialogResult.Yes)
                return;

            // Check whether the record is locked by the other user. 20220929
            if (assetNameType == AssetNameType.Inspection)   
            {
                // Only inspection records are checked for another user's lock. A false result from
                // CheckLocker stops the delete. Otherwise the lock is removed before the record is
                // deleted.
                if (!AssetService.GetInstance().CheckLocker(nodeText, assetType, assetNameType))
                {
                    System.Windows.Forms.MessageBox.Show("Could not delete " + assetNameType + " " + nodeText + ".  It is opened by the other user.", "Warning");
                    return;
                }

                AssetService.GetInstance().RemoveLock(nodeText, assetType, assetNameType); // 20220929
            }

            // The stored record is deleted before the node is removed from the tree.
            // SetAssetActiveFlag is then called for the category, and risk data is cleared after
            // every delete whatever the category.
            AssetService.GetInstance().DeleteAssetAnalysis(assetType, assetNameType, nodeText);
            parentNode.Nodes.Remove(clickedNode);

            SetAssetActiveFlag(assetNameType);
            AssetService.GetInstance().ResetRiskData();

            // Log
            Logger.AddLog(assetNameType.ToString(), "Delete", assetNameType.ToString(), nodeText, "Delete record.");

            //save the project
            Project.Current.SetDirty(true);
        }

        // MSX
        public void EditMSXModel(string sName, bool bClone = false)
        {
            // Opens the MSX model editor for the named model, or for a renamed copy of it when
            // bClone is true. Nothing happens when no model has that name.
            MSXModelInfo config = AssetService.GetInstance().GetMSXModelInfo(sName);
            if (config == null)
                return;

            if (bClone)
            {
                // The naming dialog is given an AssetNameInfo of type Lof, and the name and
                // comment it fills become the copy's Name and Description.
                AssetNameInfo config2 = new AssetNameInfo { AssetNameType = AssetNameType.Lof };
                var frmNew = new MSX.frmCreateNewMSX();
                if (!frmNew.Init(config2))
                    return;

                frmNew.ShowDialog();
                if (!frmNew.m_bOK)
                    return;

                if (String.IsNullOrEmpty(config2.Name))
                    return;

                // Serializing and deserializing with Newtonsoft.Json builds a separate object
                // graph. Renaming the copy therefore leaves the model returned by GetMSXModelInfo
                // unchanged. Only members that Json.NET serializes are carried into the copy.
                config = Newtonsoft.Json.JsonConvert.DeserializeObject<MSXModelInfo>(Newtonsoft.Json.JsonConvert.SerializeObject(config));
                config.Name = config2.Name;
                config.Description = config2.Comment;
            }

            var frmMSXModel = new MSX.frmEditMSXModel();
            if (!frmMSXModel.Init(config))
                return;

            // Unlike the clone dialog above, these forms are shown with ShowDialog and no owner
            // window.
            frmMSXModel.ShowDialog();
            // The tree gets a node only for a clone whose editor was confirmed. A plain edit never
            // changes the tree, and a cancelled clone adds no node.
            if (bClone)
            {
                if (frmMSXModel.m_bOK)
                {
                    // The MSX root is looked up by key in treeViewModel. When it is missing, the
                    // method returns without adding a node.
                    TreeNode rootNode = treeViewModel.Nodes["MSX"];
                    if (rootNode == null)
                        return;

                    rootNode.Nodes.Add("MSX" + config.Name, config.Name, 48, 48);
                }
            }
        }

        /// <summary>
        /// Creates a new MSX model by asking for a name, opening the MSX editor on a fresh
        /// MSXModelInfo, and adding a tree node when the editor is confirmed.
        /// </summary>
        public void CreateNewMSXModel()
        {
            var config = AssetService.GetInstance().AssetRegInfo;
            // Creation stops when no asset registration is loaded, although the registration is
            // not otherwise used here.
            if (config == null)
                return;

            // Enter new name
            AssetNameInfo config2 = new AssetNameInfo { AssetNameType = AssetNameType.Lof };
            var frmNew = new MSX.frmCreateNewMSX();
            if (!frmNew.Init(config2))
                return;

            frmNew.ShowDialog();
            if (!frmNew.m_bOK)
                return;

            if (String.IsNullOrEmpty(config2.Name))
                return;

            // The fresh model starts with only the name and comment entered in the naming dialog.
            MSXModelInfo config3 = new MSXModelInfo { Name = config2.Name, Description = config2.Comment };
            var frmLof = new MSX.frmEditMSXModel();
            // A false return from Init skips the editor entirely, and no node is added.
            if (frmLof.Init(config3))
            {
                frmLof.ShowDialog();
                if (frmLof.m_bOK)
                {
                    TreeNode rootNode = treeViewModel.Nodes["MSX"];
                    if (rootNode == null)
                        return;

                    // The node uses the same "MSX" key prefix and image index 48 as a cloned
                    // model.
                    rootNode.Nodes.Add("MSX" + config2.Name, config2.Name, 48, 48);
                }
            }
        }
        #endregion // Shortcuts
    }
}
