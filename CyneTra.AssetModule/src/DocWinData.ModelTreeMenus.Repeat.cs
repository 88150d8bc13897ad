/*
 * Handles the context-menu actions of two tree views in this docking control. On the selection
 * tree it clones a saved query or query set, runs a saved query's branch selection, and deletes
 * saved queries, query sets, selections, graphs, reports and map displays. On the model tree it
 * decides which menu items to show on right-click, then dispatches Clone and Edit to the matching
 * model command or editor. Which case applies is decided by node names and texts: the root
 * ancestor's Name on the selection tree, and the parent node's Text or Name on the model tree.
 * Stored items are found by a case-insensitive name match in the lists from AssetService. Finished
 * actions set the ArcGIS project's dirty flag, the service's IsDigitalTwinDirty flag, or both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Exceptions;
using System.Drawing;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Editing;
using CyneTra.Calculator;
using CyneTra.Core.Resource;
using CyneTra.Core.Water;
using CyneTra.Core.Common;
using CyneTra.Application;
using CyneTra.Core.Utl;
using CyneTra.Editor;
using CyneTra.Core.Info;
using ArcGIS.Desktop.Framework.Contracts;
using static UIArmorDDM.ImageHelpers;
using System.IO.Compression;
using Newtonsoft.Json.Linq;
using ArcGIS.Desktop.Core;
using ArcGIS.Core.Geometry;
using System.Data.OleDb;
using System.Data.Common;
using UIArmorDDM;
using windowsDNS = System.Windows.Forms;

namespace CyneTra.AssetModule
{
   public partial class DocWinData : UserControl
   {
        #region query set
        /// <summary>
        /// Duplicates the selected saved query or query set and lets the user edit the copy before
        /// it is added. The kind of item comes from the node's top-level ancestor, not its
        /// immediate parent. As an async void event handler it awaits the form's Init before
        /// showing the dialog.
        /// </summary>
        private async void mnuCloneQuery_Click(object sender, EventArgs e)
        {
            TreeNode pNode = this.treeViewSelection.SelectedNode;
            if (pNode == null) return;

            // The node Name is the key for finding the stored item, so a node with an empty Name
            // has nothing to clone and the method stops here.
            string sName = pNode.Name;
            if (string.IsNullOrEmpty(sName)) return;
            // Using the ultimate parent means a node nested at any depth under the "SavedQuery" or
            // "SavedQuerySet" root is handled by the same branch.
            TreeNode pParenet = GetUtilmateParent(pNode);
            if (pParenet == null) return;

            if (pParenet.Name == "SavedQuery")
            {
                List<CyneTra.Core.Info.QueryInfo> pItems = AssetService.GetInstance().GetQueryInfos();
                // Both sides are upper-cased, so a node named "Main" matches a stored query named
                // "MAIN". If several stored names differ only in case, FirstOrDefault takes the
                // first one in list order.
                CyneTra.Core.Info.QueryInfo pQueryInfo = pItems.FirstOrDefault(p => p.Name.ToUpper() == sName.ToUpper());
                if (pQueryInfo == null) return;

                // Serializing to JSON and reading it back gives a separate copy, so edits made in
                // the dialog never reach the stored original. The copy holds only the members that
                // survive a JSON round trip.
                CyneTra.Core.Info.QueryInfo pNewQueryInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<CyneTra.Core.Info.QueryInfo>(Newtonsoft.Json.JsonConvert.SerializeObject(pQueryInfo));
                if (pNewQueryInfo == null) return;
                // The copy gets a newly generated name before the dialog opens, so the user sees
                // and can change the proposed name rather than the source's name.
                pNewQueryInfo.Name = AssetModule.GetNextQueryName(); 

                frmCreateQuery frm = new frmCreateQuery();

                // If Init returns false the dialog is never shown and nothing is added.
                bool b = await frm.Init(pNewQueryInfo, true);
                if (!b) return;
                var pMainWin = WinControl.GetMainWindow();
                // ShowDialog blocks until the form closes, with the main window as owner. m_bOK is
                // read afterwards to tell confirmation from cancel, and on cancel the copy is
                // discarded.
                frm.ShowDialog(pMainWin);
                if (!frm.m_bOK) return;

                // The copy is added only after the user confirms.
                AddQueryItem(pNewQueryInfo);
            }
            else if (pParenet.Name == "SavedQuerySet")
            {
                // Same sequence as the saved-query branch: find the set by case-insensitive name,
                // copy it through JSON, rename it, edit it in a modal dialog, and add it only on
                // confirmation.
                List<QuerySetInfo> pItems = AssetService.GetInstance().GetQuerySetInfos();
                QuerySetInfo pQuerySetInfo = pItems.FirstOrDefault(p => p.Name.ToUpper() == sName.ToUpper());
                if (pQuerySetInfo == null) return;

                QuerySetInfo pNewQuerySetInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<CyneTra.Core.Info.QuerySetInfo>(Newtonsoft.Json.JsonConvert.SerializeObject(pQuerySetInfo));
                if (pNewQuerySetInfo == null) return;
                pNewQuerySetInfo.Name = AssetModule.GetNextQuerySetName();
               
                frmCreateQuerySet frm = new frmCreateQuerySet();

                bool b = await frm.Init(pNewQuerySetInfo, true);
                if (!b) return;
                var pMainWin = WinControl.GetMainWindow();
                frm.ShowDialog(pMainWin);
                if (!frm.m_bOK) return;
                AddQuerySetItem(pNewQuerySetInfo);
            }
            // Reached only when no early return fired. That includes a root that matches neither
            // branch, and in that case the project is marked dirty without any change.
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
        
        /// <summary>
        /// Runs the selected saved query's branch selection. Only nodes whose top-level ancestor is
        /// "SavedQuery" are accepted; query sets and other roots return without doing anything.
        /// </summary>
        private async void mnuExecuteBranch_Click(object sender, EventArgs e)
        {
            TreeNode pNode = this.treeViewSelection.SelectedNode;
            if (pNode == null) return;

            string sName = pNode.Name;
            if (string.IsNullOrEmpty(sName)) return;
            TreeNode pParenet = GetUtilmateParent(pNode);
            if (pParenet == null) return;

            if (pParenet.Name != "SavedQuery") return;

            List<QueryInfo> pItems = AssetService.GetInstance().GetQueryInfos();
            QueryInfo pQueryInfo = pItems.FirstOrDefault(p => p.Name.ToUpper() == sName.ToUpper());
            if (pQueryInfo == null) return;
            // With the "New" combination method, the current selection is cleared first by calling
            // the clear button's handler directly with null arguments. Other combination methods
            // keep the existing selection, so the branch result combines with it.
            if (SelectionEnvironment.CombinationMethod == ArcGIS.Desktop.Mapping.SelectionCombinationMethod.New)
            {
                btnClearSelection_Click(null, null);
            }

            // Awaited so that this handler finishes only after the branch selection completes.
            await AssetModule.RunBranchSelection(pQueryInfo, true);
        }

        #endregion

        #region Delete

        /*****************************************************************
         * 
         * Delete Seleciton Set
         * 
         * **************************************************************/
        private void mnuDelete_Click(object sender, EventArgs e)
        {
            TreeNode pNode = this.treeViewSelection.SelectedNode;
            if (pNode == null) return;
            TreeNode pParent = GetUtilmateParent(pNode);
            if (pParent == null) return;
            string sName = pNode.Name;
            if (string.IsNullOrEmpty(sName)) return;
            // Any node whose Name contains "ATTAG_" anywhere is refused, so these tagged nodes
            // cannot be deleted through this menu.
            if(sName.IndexOf("ATTAG_") >= 0) return;

            // Every delete branch asks Yes/No/Cancel. Any answer other than Yes returns before the
            // removal, the log entry and the dirty flag.
            if (pParent.Name == "SavedQuery")
            {
                DialogResult pDialogRes = MessageBox.Show("Are you sure you want to delete saved query '" + sName + "' and its branch?", "Saved Query", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (pDialogRes != DialogResult.Yes) return;

                RemoveQueryItem(pNode);
                // The log entry is written after the removal and records the area, action,
                // category label and item name.
                Logger.AddLog(LogArea.QuerySelect, LogAction.Delete, "Saved Query", sName, "Delete a Saved Query.");
            }

           // This test starts a new if rather than continuing the chain above. Because the root
           // has a single Name, at most one of all these branches still runs.
           if (pParent.Name == "SavedQuerySet")
            {
                DialogResult pDialogRes = MessageBox.Show("Are you sure you want to delete query set '" + sName + "'?", "Query Set", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (pDialogRes != DialogResult.Yes) return;

                RemoveQuerySetItem(pNode);
                Logger.AddLog(LogArea.QuerySelect, LogAction.Delete, "Query Set", sName, "Delete a Query Set.");
            }
            else if (pParent.Name == "SavedSelection")
            {
                DialogResult pDialogRes = MessageBox.Show("Are you sure you want to delete saved selection '" + sName + "'?", "Saved Selection", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (pDialogRes != DialogResult.Yes) return;

                // Each Remove helper receives the tree node itself, not just its name.
                RemoveSelectionItem(pNode);
                Logger.AddLog(LogArea.Selection, LogAction.Delete, "Saved Selection", sName, "Delete a Saved Selection.");
            }

            else if (pParent.Name == "SavedGraph")
            {
                DialogResult pDialogRes = MessageBox.Show("Are you sure you want to delete saved graph '" + sName + "'?", "Saved Graph", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (pDialogRes != DialogResult.Yes) return;

                RemoveGraphItem(pNode);
                Logger.AddLog(LogArea.Graph, LogAction.Delete, "Saved Graph", sName, "Delete a Saved Graph.");
            }

            else if (pParent.Name == "SavedReport")
            {
                DialogResult pDialogRes = MessageBox.Show("Are you sure you want to delete saved report '" + sName + "'?", "Saved Report", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (pDialogRes != DialogResult.Yes) return;

                RemoveReportItem(pNode);
                Logger.AddLog(LogArea.Report, LogAction.Delete, "Saved Report", sName, "Delete a Saved Report.");
            }

            else if (pParent.Name == "SavedMap")
            {
                DialogResult pDialogRes = MessageBox.Show("Are you sure you want to delete saved map display '" + sName + "'?", "Saved Map Display", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (pDialogRes != DialogResult.Yes) return;

                RemoveSavedMapItem(pNode);
                Logger.AddLog(LogArea.Map, LogAction.Delete, "Saved Map", sName, "Delete a Saved Map.");
            }
            // Set after whichever branch ran, and also when the root matched none of the listed
            // names.
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }

        #endregion

        #region Tree view
        /// <summary>
        /// Builds and shows the model tree's context menu for the node under a right-click. Item
        /// visibility depends on whether the node is a root, which root or category it is, and, for
        /// leaf items, whether it has children. Nodes that fit no rule get no menu.
        /// </summary>
        private void treeViewModel_MouseUp(object sender, MouseEventArgs e)
        {
            // Only the right mouse button opens the menu; other buttons return immediately.
            if (e.Button != MouseButtons.Right) return;
            Point pPoint = new Point(e.X, e.Y);
            // e.X and e.Y are relative to the tree view, which is what GetNodeAt expects. A click
            // on empty space finds no node and no menu appears.
            TreeNode pNode = this.treeViewModel.GetNodeAt(pPoint);
            if (pNode == null) return;
            // The menu appears only when the asset service and its registration info both exist.
            if(AssetService.GetInstance() == null) return;
            AssetRegInfo pAssetReg = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReg == null) return;
            // The optional items are hidden first so that items turned on for a previously clicked
            // node do not remain visible. Each branch below then turns on only what it needs, and
            // New, Edit, Clone, Delete and the separator are set in every branch that reaches the
            // Show call.
            this.mnuTwinLoad.Visible = false;
            this.mnuTwinSave.Visible = false;
            this.mnuTwinTable.Visible = false;
            this.mnuTwinHeaderTable.Visible = false;
            this.mnuTwinDetailTable.Visible = false;
            this.mnuTwinRefresh.Visible = false;
            this.mnuTwinBatchRun.Visible = false;
            this.mnuTwinClearResults.Visible = false;

            TreeNode pParent = pNode.Parent;

            // Root nodes: "RunOptions" gets only Load and Save, the listed category roots get New
            // and Refresh, and any other root returns without a menu.
            if (pParent == null)
            {
                if (pNode.Name == "RunOptions")
                {
                    this.mnuTwinNew.Visible = false;
                    this.mnuTwinEdit.Visible = false;
                    this.mnuTwinClone.Visible = false;
                    this.mnuTwinDelete.Visible = false;
                    this.toolStripTwinSeparator.Visible = false;
                    this.mnuTwinLoad.Visible = true;
                    this.mnuTwinSave.Visible = true;
                }

                else if (pNode.Name == "Pattern"
                    || pNode.Name == "Curve"
                    || pNode.Name == "TimeSeries"
                    || pNode.Name == "MSX"
                    || pNode.Name == "Surge"
                    || pNode.Name == "ATLive"
                    || pNode.Name == "UDF"
                    || pNode.Name == "RDII"
                    || pNode.Name == "RDIISensitivity"
                    || pNode.Name == "SubcatchCalibration"
                    || pNode.Name == "FireflowTest"
                    || pNode.Name == "WaterCalibration"
                    || pNode.Name == "TemperatureModel"
                    || pNode.Name == "SystemSafety")
                {
                    this.mnuTwinNew.Visible = true;
                    this.mnuTwinEdit.Visible = false;
                    this.mnuTwinClone.Visible = false;
                    this.mnuTwinDelete.Visible = false;
                    // The separator appears only for some category roots. For example, it is true
                    // for "Pattern" and false for "TimeSeries", even though both get New and
                    // Refresh.
                    this.toolStripTwinSeparator.Visible = (pNode.Name == "Pattern"
                                                        || pNode.Name == "Curve"
                                                        || pNode.Name == "RDII"
                                                        || pNode.Name == "RDIISensitivity"
                                                        || pNode.Name == "MSX"
                                                        || pNode.Name == "SubcatchCalibration"
                                                        || pNode.Name == "FireflowTest"
                                                        || pNode.Name == "WaterCalibration");
                    this.mnuTwinRefresh.Visible = true;
                    // Header Table and Detail Table appear only on the "Pattern" root.
                    this.mnuTwinHeaderTable.Visible = pNode.Name == "Pattern";
                    this.mnuTwinDetailTable.Visible = pNode.Name == "Pattern";
                    // Clear Results appears only on the "MSX" root.
                    this.mnuTwinClearResults.Visible = (pNode.Name == "MSX");

                    // Batch Run appears only on the "SystemSafety" root.
                    if (pNode.Name == "SystemSafety")
                        this.mnuTwinBatchRun.Visible = true;
                }
                else return;
            }
            else
            {
                // A child named "ControlSimple" gets only the Table item, with New, Edit, Clone,
                // Delete and the separator all hidden.
                if(pNode.Name == "ControlSimple")
                {
                    this.mnuTwinNew.Visible = false;
                    this.mnuTwinEdit.Visible = false;
                    this.mnuTwinClone.Visible = false;
                    this.mnuTwinDelete.Visible = false;
                    this.toolStripTwinSeparator.Visible = false;
                    mnuTwinTable.Visible = true;
                }

                else if (pNode.Name == "HydraulicStreet"
                    || pNode.Name == "HydraulicInlet"
                    || pNode.Name == "HydraulicTransect"
                    || pNode.Name == "QualityPollutant"
                       || pNode.Name == "QualityLanduse"
                    || pNode.Name == "HydrologyAquifer"
                    || pNode.Name == "HydrologySnowPack"
                    || pNode.Name == "HydrologyUnitHydrograph"
                    || pNode.Name == "HydrologyLIDControl"
                    || pNode.Name == "RDII"
                    || pNode.Name == "RDIISensitivity"
                    || pNode.Name == "SubcatchCalibration"
                    || pNode.Name == "FireflowTest"
                    || pNode.Name == "WaterCalibration"
                    || pNode.Name == "MSX"
                    || pNode.Name == "Surge"
                    || pNode.Name == "ATLive"
                    || pNode.Name == "UDF"
                    || pNode.Name == "SystemSafety"
                    || pNode.Name == "TemperatureModel")
                {
                    // A child whose own Name is one of these categories is treated as a category
                    // node: it gets New and Refresh but no item actions. Its tables appear only
                    // for "HydrologyUnitHydrograph".
                    this.mnuTwinNew.Visible = true;
                    this.mnuTwinEdit.Visible = false;
                    this.mnuTwinClone.Visible = false;
                    this.mnuTwinDelete.Visible = false;
                    this.toolStripTwinSeparator.Visible = false;
                    this.mnuTwinRefresh.Visible = true;
                    this.mnuTwinHeaderTable.Visible = pNode.Name == "HydrologyUnitHydrograph";
                    this.mnuTwinDetailTable.Visible = pNode.Name == "HydrologyUnitHydrograph";
                }
                else
                {
                    // Any other child counts as an item. Its parent's Name must contain "ATTAG_"
                    // or be one of the listed categories; otherwise no menu is shown.
                    if (pParent.Name.IndexOf("ATTAG_") < 0
                   && pParent.Name != "Pattern"
                    && pParent.Name != "Curve"
                    && pParent.Name != "TimeSeries"
                    && pParent.Name != "HydraulicStreet"
                    && pParent.Name != "HydraulicInlet"
                    && pParent.Name != "HydraulicTransect"
                    && pParent.Name != "QualityPollutant"
                       && pParent.Name != "QualityLanduse"
                    && pParent.Name != "HydrologyAquifer"
                    && pParent.Name != "HydrologySnowPack"
                    && pParent.Name != "HydrologyUnitHydrograph"
                    && pParent.Name != "HydrologyLIDControl"
                    && pParent.Name != "RDII"
                    && pParent.Name != "RDIISensitivity"
                    && pParent.Name != "SubcatchCalibration"
                    && pParent.Name != "FireflowTest"
                    && pParent.Name != "WaterCalibration"
                    && pParent.Name != "MSX"
                    && pParent.Name != "Surge"
                    && pParent.Name != "ATLive"
                    && pParent.Name != "UDF"
                    && pParent.Name != "SystemSafety"
                    && pParent.Name != "TemperatureModel") return;
                    this.mnuTwinNew.Visible = true;
                    // Edit, Clone and Delete need a leaf node. A node with two children shows only
                    // New, the separator and Refresh.
                    this.mnuTwinEdit.Visible = pNode.Nodes.Count < 1;
                    // Clone is also hidden for items under "UDF", even when they are leaves.
                    this.mnuTwinClone.Visible = (pParent.Name != "UDF" && pNode.Nodes.Count < 1);
                    this.mnuTwinDelete.Visible = pNode.Nodes.Count < 1;
                    this.toolStripTwinSeparator.Visible = true;
                    this.mnuTwinRefresh.Visible = true;
                }
            }

            // The point is turned from tree-view coordinates into screen coordinates and then into
            // this control's coordinates, because the menu is shown relative to this control
            // rather than the tree.
            Point pScreen = treeViewModel.PointToScreen(pPoint);
            Point pLocation = this.PointToClient(pScreen);
            this.contextMenuTwin.Show(this, pLocation);
        }

        /// <summary>
        /// Clones the selected model-tree item by sending a clone request for its parent's
        /// category. It works on the tree's SelectedNode, not on the node under the last click
        /// point.
        /// </summary>
        private void mnuTwinClone_Click(object sender, EventArgs e)
        {
            TreeNode pNode = this.treeViewModel.SelectedNode;
            if (pNode == null) return;
            TreeNode pParent = pNode.Parent;
            if (pParent == null) return;
            // The ID comes from the node's display Text through GetNodeID, not from its Name. An
            // empty result aborts the clone.
            string sName = GetNodeID(pNode.Text);
            if (string.IsNullOrEmpty(sName)) return;

            // The branches compare the parent's Text (its display label) for some categories and
            // its Name for others. Pattern, Curve and Time Series also accept parents whose Name
            // contains the matching "ATTAG_" prefix, and the first branch that matches wins.
            if (pNode.Parent.Text == "Patterns" || (pNode.Parent.Name.IndexOf("ATTAG_Pattern_") >= 0))
            {
                // Generic objects go through RunModelCmd. The command type names the object kind,
                // and CloneObject = true marks the request as a clone rather than an edit.
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Pattern, ID = sName, CloneObject = true });
            }
            else if (pNode.Parent.Text == "Curves" || (pNode.Parent.Name.IndexOf("ATTAG_Curve_") >= 0))
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Curve, ID = sName, CloneObject = true });
            }
            else if (pNode.Parent.Name == "SystemSafety")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.SystemSafetyFailure, ID = sName, CloneObject = true });
            }
            else if (pNode.Parent.Text == "MSX")
            {
                // MSX, Surge, ATLive, UDF, RDII and the calibration kinds are cloned through their
                // own edit methods, with true passed in the clone position.
                EditMSXModel(sName, true);
            }
            else if (pNode.Parent.Text == "Surge")
            {
                EditSurgeModel(sName, true);
            }
            else if (pNode.Parent.Text == "ATLive")
            {
                // When the license check fails, an error message is shown and the method returns
                // before the digital-twin dirty flag is set.
                if (!AssetModule.IsWaterProLicenseEligible())
                {
                    ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.", MessageCategory.Error);
                    return;
                }
                EditLiveModel(sName, true);
            }
            else if (pNode.Parent.Text == "UDF")
            {
                UDFUtl.EditUDFZone(sName, true, "");
            }
            else if (pNode.Parent.Text == "RDII Calibration")
            {
                EditRDIICalibration(sName, true);
            }
            else if (pNode.Parent.Name == "SubcatchCalibration")
            {
                CalibUtl.EditSubcatchCalibration(sName, true);
            }
            else if (pNode.Parent.Name == "FireflowTest")
            {
                CalibUtl.EditFireflowTest(sName, true);
            }
            else if (pNode.Parent.Name == "WaterCalibration")
            {
                CalibUtl.EditWaterCalibration(sName, true);
            }
            else if (pNode.Parent.Name == "TemperatureModel")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Temperature, ID = sName, CloneObject = true });
            }
            else if (pNode.Parent.Text == "Time Series" || (pNode.Parent.Name.IndexOf("ATTAG_TimeSeries_") >= 0))
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.TimeSeries, ID = sName, CloneObject = true });
            }
            else if (pNode.Parent.Text == "Streets")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Street, ID = sName, CloneObject = true });
            }
            else if (pNode.Parent.Text == "Inlets")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Inlet, ID = sName, CloneObject = true });
            }
            else if (pNode.Parent.Text == "Transects")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Xsection, ID = sName, CloneObject = true });
            }
            else if (pNode.Parent.Text == "Pollutants")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Pollutant, ID = sName, CloneObject = true });
            }
            else if (pNode.Parent.Text == "Land Uses")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Landuse, ID = sName, CloneObject = true });
            }
            else if (pNode.Parent.Text == "Aquifers")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Aquifer, ID = sName, CloneObject = true });
            }
            else if (pNode.Parent.Text == "Snow Packs")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Snowpack, ID = sName, CloneObject = true });
            }
            else if (pNode.Parent.Text == "Unit Hydrographs")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.UHydrograph, ID = sName, CloneObject = true });
            }
            else if (pNode.Parent.Text == "LID Controls")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.LID, ID = sName, CloneObject = true });
            }
            // Set whenever no early return fired, including when no branch matched. This handler
            // does not set the project dirty flag.
            AssetService.GetInstance().IsDigitalTwinDirty = true;
        }

        /// <summary>
        /// Opens the editor for the selected model-tree item, using the same parent-based dispatch
        /// as Clone but without the clone flag. Several categories are gated by license checks, and
        /// both dirty flags are set at the end.
        /// </summary>
        private void mnuTwinEdit_Click(object sender, EventArgs e)
        {
            TreeNode pNode = this.treeViewModel.SelectedNode;
            if (pNode == null) return;
            TreeNode pParent = pNode.Parent;
            if (pParent == null) return;
            string sName = GetNodeID(pNode.Text);
            if (string.IsNullOrEmpty(sName)) return;

            // These prefix tests ("ATTAG_Pattern", "ATTAG_Curve", "ATTAG_TimeSeries") have no
            // trailing underscore, so they match more parent names than the tests in the Clone
            // handler.
            if (pNode.Parent.Text == "Patterns" 
                || (pNode.Parent.Name.IndexOf("ATTAG_Pattern") >= 0))
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Pattern, ID = sName });
            }
            else if (pNode.Parent.Text == "Curves" 
                || (pNode.Parent.Name.IndexOf("ATTAG_Curve") >= 0))
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Curve, ID = sName });
            }
            else if (pNode.Parent.Name == "SystemSafety")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.SystemSafetyFailure, ID = sName });
            }
            else if (pNode.Parent.Text == "MSX")
            {
                // MSX, ATLive and UDF require the water-pro license check, and Surge requires the
                // surge license check. A failure shows an error and returns before either dirty
                // flag is set.
                if (!AssetModule.IsWaterProLicenseEligible())
                {
                    ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.", MessageCategory.Error);
                    return;
                }

                string sText = pNode.Text;
                if (string.IsNullOrEmpty(sText)) return;
                // For these model kinds, the name is the part of the node Text before the
                // "(Active)" marker, taken by GetFirstToken instead of GetNodeID. This lets the
                // currently active model, which carries the marker in its label, still be found by
                // its plain name.
                string sModelName = StringHandling.GetFirstToken(sText, "(Active)");
                EditMSXModel(sModelName, false);
            }
            else if (pNode.Parent.Text == "Surge")
            {
                if (!AssetModule.IsSurgeLicenseEligible())
                {
                    ServiceModule.ShowMsg("This function requires an AquaTwin Surge license.", MessageCategory.Error);
                    return;
                }

                string sText = pNode.Text;
                if (string.IsNullOrEmpty(sText)) return;
                string sModelName = StringHandling.GetFirstToken(sText, "(Active)");
                EditSurgeModel(sModelName, false);
            }
            else if (pNode.Parent.Text == "ATLive")
            {
                if (!AssetModule.IsWaterProLicenseEligible())
                {
                    ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.", MessageCategory.Error);
                    return;
                }

                string sText = pNode.Text;
                if (string.IsNullOrEmpty(sText)) return;
                string sModelName = StringHandling.GetFirstToken(sText, "(Active)");
                EditLiveModel(sModelName, false);
            }
            else if (pNode.Parent.Text == "UDF")
            {
                if (!AssetModule.IsWaterProLicenseEligible())
                {
                    ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.", MessageCategory.Error);
                    return;
                }
                string sText = pNode.Text;
                if (string.IsNullOrEmpty(sText)) return;
                string sModelName = StringHandling.GetFirstToken(sText, "(Active)");
                UDFUtl.EditUDFZone(sModelName, false, "");
            }
            else if (pNode.Parent.Name == "RDII")
            {
                // RDII and RDII Sensitivity items use the whole node Text unchanged, and their
                // category is matched by the parent's Name rather than its Text.
                string sModelName = pNode.Text;
                if (string.IsNullOrEmpty(sModelName)) return;
                EditRDIICalibration(sModelName, false);
            }
            else if (pNode.Parent.Name == "RDIISensitivity")
            {
                string sModelName = pNode.Text;
                if (string.IsNullOrEmpty(sModelName)) return;
                EditRDIISensitivity(sModelName, false);
            }
            else if (pNode.Parent.Name == "SubcatchCalibration")
            {
                // The calibration editors get the ID from GetNodeID and false to mean edit, where
                // Clone passes true.
                CalibUtl.EditSubcatchCalibration(sName, false);
            }
            else if (pNode.Parent.Name == "FireflowTest")
            {
                CalibUtl.EditFireflowTest(sName, false);
            }
            else if (pNode.Parent.Name == "WaterCalibration")
            {
                CalibUtl.EditWaterCalibration(sName, false);
            }
            else if (pNode.Parent.Name == "TemperatureModel")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Temperature, ID = sName });
            }
            else if (pNode.Parent.Text == "Time Series" || (pNode.Parent.Name.IndexOf("ATTAG_TimeSeries") >= 0))
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.TimeSeries, ID = sName });
            }
            else if (pNode.Parent.Text == "Streets")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Street, ID = sName });
            }
            else if (pNode.Parent.Text == "Inlets")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Inlet, ID = sName });
            }
            else if (pNode.Parent.Text == "Transects")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Xsection, ID = sName });
            }
            else if (pNode.Parent.Text == "Pollutants")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Pollutant, ID = sName });
            }
            else if (pNode.Parent.Text == "Land Uses")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Landuse, ID = sName });
            }
            else if (pNode.Parent.Text == "Aquifers")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Aquifer, ID = sName });
            }
            else if (pNode.Parent.Text == "Snow Packs")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Snowpack, ID = sName });
            }
            else if (pNode.Parent.Text == "Unit Hydrographs")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.UHydrograph, ID = sName });
            }
            else if (pNode.Parent.Text == "LID Controls")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.LID, ID = sName });
            }
            // Both flags are set after any path without an early return, including when no
            // category matched.
            AssetService.GetInstance().IsDigitalTwinDirty = true;
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
        #endregion
   }
}
