/*
 * Handles mouse events on the document window's data tree. A right-click selects the node under
 * the cursor and shows the shared asset context menu, with each item made visible according to the
 * node's Name and its parent's Name. A double-click opens the manager, editor or report that
 * matches the node. Both handlers identify folders by fixed node Name values such as "DefectCode",
 * "AssetInspection" and "AssetRisk", and read the active asset type from the AssetService
 * singleton's registration info.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using CyneTra.Application;
using CyneTra.AssetModule.Report;
using ArcGIS.Desktop.Core;
using CyneTra.Core;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Editing.Templates;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Core.Geoprocessing;
using TelraTec.Model;
using Convert = System.Convert;
using Path = System.IO.Path;
using Point = System.Drawing.Point;
using Image = System.Drawing.Image;
using TreeNode = System.Windows.Forms.TreeNode;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Core.Events;
using ArcGIS.Desktop.Framework.Threading.Tasks;

namespace CyneTra.AssetModule
{
    public partial class DocWinData : UserControl, IScenarioActivationHost
    {
        private void treeViewData_MouseUp(object sender, MouseEventArgs e)
        {
            // Only a right-button release opens the menu; any other button leaves this handler
            // with no effect.
            if (e.Button != MouseButtons.Right) return;
            Point p = new Point(e.X, e.Y);
            TreeNode node = treeViewData.GetNodeAt(p);
            if (node == null) return;
            // Makes the right-clicked node the tree's current selection, which a right-click does
            // not do on its own.
            treeViewData.SelectedNode = node;

            // The same menu is reused for every node and visibility persists between clicks, so
            // every optional item is first reset to hidden, with New shown. The two score items
            // are null-checked because they may not exist.
            mnuSensibilitySeperator.Visible = false;
            mnuAssetSensitivity.Visible = false;
            mnuRiskGrouping.Visible = false;
            mnuAssetBatchRun.Visible = false;
            if (mnuPipeScore != null) mnuPipeScore.Visible = false;
            if (mnuManholeScore != null) mnuManholeScore.Visible = false;
            mnuDraftRehab.Visible = false;
            mnuAssetNew.Visible = true;

            // The DefectCode folder itself keeps New but hides Edit, Activate, Clone, the
            // separator and Delete.
            if (node.Name == "DefectCode")
            {
                mnuAssetEdit.Visible = false;
                mnuActivate.Visible = false;
                mnuAssetClone.Visible = false;
                mnuAssetSeperator.Visible = false;
                mnuAssetDelete.Visible = false;
            }
            else if (node.Parent?.Name == "DefectCode")
            {
                // For a defect code standard under the DefectCode folder, the node's Tag is the
                // key used to look up the standard for the active asset type.
                int assetType = AssetService.GetInstance().AssetRegInfo.GetActiveAssetType();
                DefectCodeStandard defectCode = AssetService.GetInstance()
                    .GetDefectCodeStandard(assetType, node.Tag?.ToString());
                mnuAssetNew.Visible = false;
                mnuAssetEdit.Visible = true;
                mnuActivate.Visible = false;
                mnuAssetClone.Visible = false;
                mnuAssetSeperator.Visible = true;
                // Delete is offered only for a standard that was found and is not built in. A
                // built-in standard, or a failed lookup returning null, hides it.
                mnuAssetDelete.Visible = defectCode != null && !defectCode.IsBuiltIn;
            }

            var parentNode = node.Parent;
            // Defect code nodes were configured above and must skip the folder rules below, going
            // straight to showing the menu.
            if (node.Name == "DefectCode" || parentNode?.Name == "DefectCode")
            {
                // DefectCode nodes already configured above
            }
            else if (parentNode == null)
            {
                // Root-level folders: Inspection, LOF, COF, Risk, Rehab, Project
                if (node.Name != "AssetInspection"  &&
                    node.Name != "AssetLOF" &&
                    node.Name != "AssetCOF" && 
                    node.Name != "AssetRisk" &&
                    node.Name != "AssetRehab" &&
                    node.Name != "Project"
                    )
                    return;

                // Any root node other than these six folders has already returned, so no menu
                // appears. A folder root offers New only, plus Batch Run for the risk folder.
                mnuAssetEdit.Visible = false;
                mnuActivate.Visible = false;
                mnuAssetClone.Visible = false;
                mnuAssetSeperator.Visible = false;
                mnuAssetDelete.Visible = false;

                mnuAssetBatchRun.Visible = node.Name == "AssetRisk";
            }
            else
            {
                // Any non-root node whose parent is not one of the six folders gets no menu at
                // all.
                if (parentNode.Name != "AssetInspection" &&
                    parentNode.Name != "AssetLOF" &&
                    parentNode.Name != "AssetCOF" &&
                    parentNode.Name != "AssetRisk" &&
                    parentNode.Name != "AssetRehab" &&
                    parentNode.Name != "Project"
                )
                    return;

                mnuAssetEdit.Visible = true;
                // Activate is offered for items under Inspection, Risk and Rehab, but not under
                // LOF, COF or Project.
                mnuActivate.Visible = parentNode.Name != "AssetLOF" &&
                                      parentNode.Name != "AssetCOF" &&
                                      parentNode.Name != "Project";
                mnuAssetClone.Visible = true;
                mnuAssetSeperator.Visible = true;
                mnuAssetDelete.Visible = true;

                // True only for an inspection item while the active sewer asset type is pipe or
                // manhole. If the registration info is null, this flag and the two below are all
                // false.
                bool bInspection = parentNode.Name == "AssetInspection" && 
                                    AssetService.GetInstance().AssetRegInfo != null &&
                                    (AssetService.GetInstance().AssetRegInfo.SewerActiveAssetType == (int)SURVEYED_ASSET_TYPE.PIPE ||
                                     AssetService.GetInstance().AssetRegInfo.SewerActiveAssetType == (int)SURVEYED_ASSET_TYPE.MANHOLE);
                bool bPipeInspection = parentNode.Name == "AssetInspection" &&
                                       AssetService.GetInstance().AssetRegInfo != null &&
                                       AssetService.GetInstance().AssetRegInfo.SewerActiveAssetType == (int)SURVEYED_ASSET_TYPE.PIPE;
                bool bManholeInspection = parentNode.Name == "AssetInspection" &&
                                          AssetService.GetInstance().AssetRegInfo != null &&
                                          AssetService.GetInstance().AssetRegInfo.SewerActiveAssetType == (int)SURVEYED_ASSET_TYPE.MANHOLE;
                // The separator is shown only in the cases where the sensitivity, grouping,
                // scoring or draft rehab items below can appear.
                mnuSensibilitySeperator.Visible = parentNode.Name == "AssetRisk" || bInspection;
                if (mnuPipeScore != null) mnuPipeScore.Visible     = bPipeInspection;
                if (mnuManholeScore != null) mnuManholeScore.Visible = bManholeInspection;
                mnuDraftRehab.Visible = bInspection;
                mnuAssetSensitivity.Visible = parentNode.Name == "AssetRisk";
                mnuRiskGrouping.Visible = parentNode.Name == "AssetRisk";
            }

            // GetNodeAt used tree-relative coordinates, but the menu is shown relative to this
            // control. For example, with the tree at (10,40) inside the control, a click at (5,5)
            // becomes (15,45).
            Point screen = treeViewData.PointToScreen(p);
            Point client = this.PointToClient(screen);
            contextMenuAsset.Show(this, client);
        }

        private void treeViewData_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Right-button double-clicks are ignored.
            if (e.Button == MouseButtons.Right) return;
            if (e.Node == null) return;
            TreeNode node = e.Node;
            if (node == null)
                return;
            string name = node.Name;

            // The display text, not the Name, is used by the default branch to identify the chosen
            // item.
            string title = node.Text;
            string parentName = "";
            if (node.Parent != null)
            {
                parentName = node.Parent.Name;
            }

            // A child of the DefectCode folder opens the defect code editor on its Tag key. The
            // folder node itself passes null further down.
            if (parentName == "DefectCode")
            {
                AssetModule.LuanchDefectCode(node.Tag?.ToString());
            }
            else
            {
                // Fixed tool and report nodes are dispatched by their Name; any other node falls
                // to the default branch.
                switch (name)
                {
                    case "CCTVInspection":
                        AssetModule.LuanchInspectionManager(-1);
                        break;
                    case "DefectCode":
                        AssetModule.LuanchDefectCode(null);
                        break;
                    case "RehabCost":
                        AssetModule.LuanchRehabCost();
                        break;
                    case "AIFailurePredictionResults":
                        AssetModule.AssetRiskDetailReport(DetailReportType.FailurePredictResult);
                        break;
                    case "AIFailurePredictionChart":
                        AssetModule.FailurePrediction();
                        break;
                    case "AIFailureRootCause":
                        AssetModule.LaunchPFI(MLAppType.FailurePrediction);
                        break;
                    case "AIAnomalyDetection":
                        AssetModule.LaunchAnomalyDetectionReport();
                        break;
                    case "AITSForecast":
                        AssetModule.LaunchTSForecastReport();
                        break;
                    case "RiskResults":
                        AssetModule.AssetRiskDetailReport(DetailReportType.RiskResult);
                        break;
                    case "AILoadForecast":
                        AssetModule.AssetRiskDetailReport(DetailReportType.LoadForecastResult);
                        break;
                    case "RehabAI":
                        AssetModule.AssetRiskDetailReport(DetailReportType.MLRootCauseRecommendation);
                        break;
                    case "RehabDecisionTree":
                        AssetModule.AssetRiskDetailReport(DetailReportType.RehabResult);
                        break;
                    case "RehabLCCA":
                        AssetModule.AssetRiskDetailReport(DetailReportType.LCCARehabPlan);
                        break;
                    case "AssetRUL":
                        AssetModule.EditRULInfo("Base");
                        break;
                    case "RULReport":
                        AssetModule.AssetRiskDetailReport(DetailReportType.RULResult);
                        break;
                    // Summary report nodes
                    case "FailurePredictionSummary":
                        AssetModule.LaunchReport(SummaryReportType.FailurePrediction);
                        break;
                    case "RiskSummary":
                        AssetModule.LaunchReport(SummaryReportType.RiskSummary);
                        break;
                    default:
                        // Items under the category folders need registration info and a non-empty
                        // title. Either early return also skips marking the project dirty below.
                        AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
                        if (assetRegInfo == null)
                            return;

                        if (string.IsNullOrEmpty(title)) return;

                        // The name passed on is derived from the display title with the "(Active)"
                        // marker through StringHandling.GetFirstToken, rather than taken from the
                        // node's Name.
                        name = StringHandling.GetFirstToken(title, "(Active)");
                        if (parentName == "AssetInspection")
                        {
                            // An inspection item opens the manhole or the pipe inspection editor,
                            // chosen by the active sewer asset type. Any other type opens nothing.
                            if (assetRegInfo.SewerActiveAssetType == (int)SURVEYED_ASSET_TYPE.MANHOLE)
                                AssetModule.EditManholeInspection(name, -1);
                            else if (assetRegInfo.SewerActiveAssetType == (int)SURVEYED_ASSET_TYPE.PIPE)
                                AssetModule.EditPipeInspection(name);
                        }
                        else if (parentName == "AssetLOF")
                        {
                            // The LOF, COF and Risk items each open the detail report of their own
                            // result type for the named item, passing null as the second argument.
                            AssetModule.AssetRiskDetailReport(DetailReportType.LOFResult, null, name);
                        }
                        else if (parentName == "AssetCOF")
                        {
                            AssetModule.AssetRiskDetailReport(DetailReportType.COFResult, null, name);
                        }
                        else if (parentName == "AssetRisk")
                        {
                            AssetModule.AssetRiskDetailReport(DetailReportType.RiskResult, null, name);
                        }
                        else if (parentName == "AssetRehab")
                        {
                            // Open a detail report for this rehab plan by name
                            AssetModule.AssetRiskDetailReport(DetailReportType.RehabResult, null, name);
                        }
                        else if (parentName == "Project")
                        {
                            // A project item opens the group report for the named project.
                            AssetModule.LuanchProjectGroupReport(name);
                        }

                        break;
                }

                // Reached after every switch case, including a default case that opened nothing,
                // but not for defect code children or early returns. It flags the ArcGIS project
                // as having unsaved changes.
                ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
            }
        }
    }
}
