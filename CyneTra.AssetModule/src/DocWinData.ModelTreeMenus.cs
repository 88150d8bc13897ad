/*
 * Context-menu handlers for the two tree views of the DocWinData control: one deletes saved items
 * from the selection tree, and the others build and act on the model tree's menu. A right-click on
 * the model tree selects the node under the cursor and shows only the menu entries that fit its
 * place in the tree. The Edit and Clone handlers then read that same SelectedNode, turn it into an
 * ID and dispatch on the parent node's Name or Text to a model command or an editor helper, with
 * Clone passing a clone flag. Delete asks for confirmation, removes the item, logs the action and
 * marks the ArcGIS Pro project dirty.
 */
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Mapping;
using DevExpress.Data.Filtering.Exceptions;
using DevExpress.Utils.Win.Hook;
using DevExpress.XtraEditors;
using DevExpress.XtraPrinting.Native;
using DevExpress.XtraReports.UI;
using CyneTra.AssetModule;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using System;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Windows.Forms;
using MessageBox = System.Windows.Forms.MessageBox;
using Application = CyneTra.Application;

namespace CyneTra.AssetModule
{
    public partial class DocWinData : UserControl, IScenarioActivationHost
    {
        /// <summary>
        /// Deletes the item selected in treeViewSelection. The kind of item is decided by the
        /// ancestor that GetUtilmateParent returns, not by the node itself, so a node nested at any
        /// depth under "SavedReport" is handled as a saved report. Each kind asks for Yes/No
        /// confirmation first. Answering No returns before anything is removed, logged or marked
        /// dirty.
        /// </summary>
        private void mnuDelete_Click(object sender, EventArgs e)
        {
            // No selection means there is nothing to delete.
            TreeNode selectedNode = this.treeViewSelection.SelectedNode;
            if (selectedNode == null)
            {
                return;
            }
            // The root ancestor's Name picks the delete routine below, and a node with no root
            // found is ignored.
            TreeNode utilmateParent = GetUtilmateParent(selectedNode);
            if (utilmateParent == null)
            {
                return;
            }
            // The node's Name, not its display text, is used both in the prompts and as the logged
            // item name.
            string name = selectedNode.Name;
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            // Nodes whose Name contains "ATTAG_" are never deleted from this menu, whichever
            // branch they sit in.
            if (name.IndexOf("ATTAG_") >= 0)
            {
                return;
            }
            // This branch is a standalone if, and the else-if chain that follows starts again at
            // "SavedQuerySet". For a saved query none of the later names match, so control goes on
            // to SetDirty.
            if (utilmateParent.Name == "SavedQuery")
            {
                if (MessageBox.Show("Are you sure you want to delete saved query '" + name + "' and its branch?", "Saved Query", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
                {
                    return;
                }
                // The prompt above tells the user that the query's branch goes with it;
                // RemoveQueryItem is handed the node itself.
                RemoveQueryItem(selectedNode);
                CyneTra.Application.Logger.AddLog(LogArea.CMD_BAR, LogAction.DELETE, "Saved Query", name, "Delete a Saved Query.");
            }
            if (utilmateParent.Name == "SavedQuerySet")
            {
                if (MessageBox.Show("Are you sure you want to delete query set '" + name + "'?", "Query Set", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
                {
                    return;
                }
                RemoveQuerySetItem(selectedNode);
                CyneTra.Application.Logger.AddLog(LogArea.CMD_BAR, LogAction.DELETE, "Query Set", name, "Delete a Query Set.");
            }
            else if (utilmateParent.Name == "SavedSelection")
            {
                if (MessageBox.Show("Are you sure you want to delete saved selection '" + name + "'?", "Saved Selection", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
                {
                    return;
                }
                // The removal calls are each paired with a log entry naming the item kind and the
                // node's Name, written only after the user confirms.
                RemoveSelectionItem(selectedNode);
                CyneTra.Application.Logger.AddLog(LogArea.GRID_VIEW, LogAction.DELETE, "Saved Selection", name, "Delete a Saved Selection.");
            }
            else if (utilmateParent.Name == "SavedGraph")
            {
                if (MessageBox.Show("Are you sure you want to delete saved graph '" + name + "'?", "Saved Graph", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
                {
                    return;
                }
                RemoveGraphItem(selectedNode);
                CyneTra.Application.Logger.AddLog(LogArea.GRAPH_VIEW, LogAction.DELETE, "Saved Graph", name, "Delete a Saved Graph.");
            }
            else if (utilmateParent.Name == "SavedReport")
            {
                if (MessageBox.Show("Are you sure you want to delete saved report '" + name + "'?", "Saved Report", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
                {
                    return;
                }
                RemoveReportItem(selectedNode);
                CyneTra.Application.Logger.AddLog(LogArea.REPORT_VIEW, LogAction.DELETE, "Saved Report", name, "Delete a Saved Report.");
            }
            else if (utilmateParent.Name == "SavedMap")
            {
                if (MessageBox.Show("Are you sure you want to delete saved map display '" + name + "'?", "Saved Map Display", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
                {
                    return;
                }

                RemoveSavedMapItem(selectedNode);
                CyneTra.Application.Logger.AddLog(LogArea.MAP_VIEW, LogAction.DELETE, "Saved Map", name, "Delete a Saved Map.");
            }
            else if (utilmateParent.Name == "SavedWorkspace")
            {
                if (MessageBox.Show("Are you sure you want to delete saved workspace '" + name + "'?", "Saved Workspace", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
                {
                    return;
                }

                RemoveSavedWorkspaceItem(selectedNode);
                CyneTra.Application.Logger.AddLog(LogArea.GRAPH_VIEW, LogAction.DELETE, "Saved Workspace", name, "Delete a Saved Workspace.");
            }
            // Reached after any confirmed delete, and also when the root name matches none of the
            // listed kinds, so the project is marked dirty in both cases.
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }

        /// <summary>
        /// Right-click handler for treeViewModel that builds contextMenuTwin for the node under the
        /// cursor. The node is selected first because the Edit, Clone and Delete handlers act on
        /// treeViewModel.SelectedNode rather than on the click position. Top-level nodes get
        /// category actions, and child nodes get either category or item actions. Any node not
        /// listed gets no menu at all.
        /// </summary>
        private void treeViewModel_MouseUp(object sender, MouseEventArgs e)
        {
            // Left and middle clicks leave the selection and the menu untouched.
            if (e.Button != MouseButtons.Right)
            {
                return;
            }
            // e.X and e.Y are in treeViewModel client coordinates, which is what GetNodeAt
            // expects. Clicking empty space below the last node yields null, and no menu appears.
            Point point = new Point(e.X, e.Y);
            TreeNode nodeAt = treeViewModel.GetNodeAt(point);
            if (nodeAt == null)
            {
                return;
            }
            treeViewModel.SelectedNode = nodeAt;

            // Without an asset service instance or its AssetRegInfo no menu is shown, although the
            // clicked node has already been selected.
            if (CyneTra.Application.AssetService.GetInstance() == null)
                return;

            AssetRegInfo assetRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (assetRegInfo == null)
            {
                return;
            }

            // These optional entries are hidden up front so each branch below only switches on the
            // ones it needs. New, Edit, Clone, Delete and the separator are instead set explicitly
            // in every branch that goes on to show the menu.
            mnuTwinLoad.Visible = false;
            mnuTwinSave.Visible = false;
            mnuTwinRefresh.Visible = false;
            mnuTwinBatchRun.Visible = false;
            mnuTwinTable.Visible = false;
            mnuTwinHeaderTable.Visible = false;
            mnuTwinDetailTable.Visible = false;
            mnuTwinClearResults.Visible = false;

            TreeNode parent = nodeAt.Parent;

            if (parent == null)
            {
                // Top-node
                if (nodeAt.Name == "RunOptions")
                {
                    // RunOptions offers only Load and Save, with the editing entries and the
                    // separator hidden.
                    mnuTwinNew.Visible = false;
                    mnuTwinEdit.Visible = false;
                    mnuTwinClone.Visible = false;
                    mnuTwinDelete.Visible = false;
                    toolStripTwinSeparator.Visible = false;
                    mnuTwinLoad.Visible = true;
                    mnuTwinSave.Visible = true;
                }
                else if (nodeAt.Name == "Pattern" || nodeAt.Name == "Curve" || nodeAt.Name == "TimeSeries" ||
                        nodeAt.Name == "MSX" || nodeAt.Name == "Surge" || nodeAt.Name == "ATLive" || nodeAt.Name == "UDF"
                        || nodeAt.Name == "RDII" ||  nodeAt.Name == "RDIISensitivity" || nodeAt.Name == "SubcatchCalibration" || nodeAt.Name == "FireflowTest" || nodeAt.Name == "WaterCalibration" || nodeAt.Name == "SystemSafety"
                        || nodeAt.Name == "TemperatureModel" || nodeAt.Name == "2DModeling")
                {
                    // A category root can gain a new item and be refreshed, but Edit, Clone and
                    // Delete stay hidden because they need a concrete item.
                    mnuTwinNew.Visible = true;
                    mnuTwinEdit.Visible = false;
                    mnuTwinClone.Visible = false;
                    mnuTwinDelete.Visible = false;
                    // The separator is shown only for the categories listed here. For example,
                    // "Surge" shows New and Refresh without a separator.
                    toolStripTwinSeparator.Visible = nodeAt.Name == "Pattern" || nodeAt.Name == "Curve" || nodeAt.Name == "RDII" || 
                        nodeAt.Name == "RDIISensitivity" || nodeAt.Name == "MSX" || nodeAt.Name == "SubcatchCalibration" || nodeAt.Name == "FireflowTest" || nodeAt.Name == "WaterCalibration";
                    mnuTwinRefresh.Visible = true;
                    // Header and detail tables are offered only for Pattern, and Clear Results
                    // only for MSX. Batch Run is offered only for SystemSafety and UDF.
                    mnuTwinHeaderTable.Visible = nodeAt.Name == "Pattern";
                    mnuTwinDetailTable.Visible = nodeAt.Name == "Pattern";
                    mnuTwinClearResults.Visible = nodeAt.Name == "MSX";
                    if (nodeAt.Name == "SystemSafety" || nodeAt.Name == "UDF")
                        mnuTwinBatchRun.Visible = true;
                }
                else
                {
                    // Any other top-level node returns before the menu is shown.
                    return;
                }
            }
            else
            {
                // Sub-node
                if (nodeAt.Name == "ControlSimple")
                {
                    // ControlSimple offers only the Table entry.
                    mnuTwinNew.Visible = false;
                    mnuTwinEdit.Visible = false;
                    mnuTwinClone.Visible = false;
                    mnuTwinDelete.Visible = false;
                    toolStripTwinSeparator.Visible = false;
                    mnuTwinTable.Visible = true;
                }
                else if (nodeAt.Name == "HydraulicStreet" || nodeAt.Name == "HydraulicInlet" || nodeAt.Name == "HydraulicTransect"
                    || nodeAt.Name == "QualityPollutant" || nodeAt.Name == "QualityLanduse"
                    || nodeAt.Name == "HydrologyAquifer" || nodeAt.Name == "HydrologySnowPack" || nodeAt.Name == "HydrologyUnitHydrograph" || nodeAt.Name == "HydrologyLIDControl"
                    || nodeAt.Name == "RDII" ||  nodeAt.Name == "RDIISensitivity" || nodeAt.Name == "SubcatchCalibration" || nodeAt.Name == "FireflowTest" || nodeAt.Name == "WaterCalibration"
                    || nodeAt.Name == "MSX" || nodeAt.Name == "Surge" || nodeAt.Name == "ATLive" || nodeAt.Name == "UDF" || nodeAt.Name == "SystemSafety" || nodeAt.Name == "TemperatureModel"
                    || nodeAt.Name == "2DModeling")
                {
                    // This test on the node's own Name runs before the parent-name test below. A
                    // child node carrying one of these category names therefore gets the category
                    // menu (New, Refresh), even when its parent is also a listed category.
                    mnuTwinNew.Visible = true;
                    mnuTwinEdit.Visible = false;
                    mnuTwinClone.Visible = false;
                    mnuTwinDelete.Visible = false;
                    toolStripTwinSeparator.Visible = false;
                    mnuTwinRefresh.Visible = true;
                    // Header and detail tables appear only for the unit hydrograph group.
                    mnuTwinHeaderTable.Visible = nodeAt.Name == "HydrologyUnitHydrograph";
                    mnuTwinDetailTable.Visible = nodeAt.Name == "HydrologyUnitHydrograph";
                }
                else if (parent.Name.IndexOf("ATTAG_") >= 0 || parent.Name == "Pattern" || parent.Name == "Curve" || parent.Name == "TimeSeries" || 
                    parent.Name == "HydraulicStreet" || parent.Name == "HydraulicInlet" || parent.Name == "HydraulicTransect" || 
                    parent.Name == "QualityPollutant" || parent.Name == "QualityLanduse" ||
                    parent.Name == "HydrologyAquifer" || parent.Name == "HydrologySnowPack" || parent.Name == "HydrologyUnitHydrograph" || parent.Name == "HydrologyLIDControl"
                    || parent.Name == "RDII" || parent.Name == "RDIISensitivity" || parent.Name == "SubcatchCalibration" || parent.Name == "FireflowTest" || parent.Name == "WaterCalibration" ||
                    parent.Name == "MSX" || parent.Name == "Surge" || parent.Name == "ATLive" || parent.Name == "UDF" || parent.Name == "SystemSafety" || parent.Name == "TemperatureModel"
                    || parent.Name == "2DModeling")
                {
                    // Item nodes have a parent that is a listed category or whose Name contains
                    // "ATTAG_". Edit and Delete appear only for leaf nodes, so a node with 3
                    // children shows just New and Refresh. Clone is also withheld for items under
                    // UDF.
                    mnuTwinNew.Visible = true;
                    mnuTwinEdit.Visible = nodeAt.Nodes.Count < 1;
                    mnuTwinClone.Visible = parent.Name != "UDF" && nodeAt.Nodes.Count < 1;
                    mnuTwinDelete.Visible = nodeAt.Nodes.Count < 1;
                    toolStripTwinSeparator.Visible = true;
                    mnuTwinRefresh.Visible = true;
                }
                else
                {
                    // Child nodes under any other parent get no menu.
                    return;
                }
            }
            // The click point goes from tree coordinates to screen coordinates and back to this
            // control's coordinates, because the menu is shown relative to the UserControl rather
            // than the tree view.
            Point screen = this.treeViewModel.PointToScreen(point);
            Point client = PointToClient(screen);
            this.contextMenuTwin.Show(this, client);
        }

        /// <summary>
        /// Clones the item selected in treeViewModel. Each branch either runs a ModelCmdInfo
        /// through the model service with CloneObject set, or calls an editor helper with true as
        /// its second argument. The Edit handler makes that same call with false. Branches are
        /// chosen by the parent node, some by its display Text and some by its Name, and the first
        /// match wins.
        /// </summary>
        private void mnuTwinClone_Click(object sender, EventArgs e)
        {
            TreeNode node = this.treeViewModel.SelectedNode;
            if (node == null)
            {
                return;
            }

            // Top-level nodes are categories rather than items, so they cannot be cloned.
            TreeNode parent = node.Parent;
            if (parent == null)
            {
                return;
            }

            // Items under 2DModeling use their full text as the ID, and every other item's ID
            // comes from GetNodeID applied to the text. An empty result stops the clone.
            string id = (node.Parent.Name == "2DModeling") ? node.Text : GetNodeID(node.Text);
            if (string.IsNullOrEmpty(id))
            {
                return;
            }
            // Parents whose Name contains "ATTAG_Pattern_" are treated like the Patterns category.
            // Curves and Time Series below follow the same tagging rule.
            if (node.Parent.Text == "Patterns" || node.Parent.Name.IndexOf("ATTAG_Pattern_") >= 0)
            {
                // Each ModelCmdInfo branch sets the command type for the category, the item ID and
                // CloneObject = true, then hands the object to the model service singleton.
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_PATTERN;
                info.ID = id;
                info.CloneObject = true;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "Curves" || node.Parent.Name.IndexOf("ATTAG_Curve_") >= 0)
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_CURVE;
                info.ID = id;
                info.CloneObject = true;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Name == "SystemSafety")
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.MODEL_SYSTEMSAFETY;
                info.ID = id;
                info.CloneObject = true;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "MSX")
            {
                EditMSXModel(id, true);
            }
            else if (node.Parent.Text == "Surge")
            {
                EditSurgeModel(id, true);
            }
            else if (node.Parent.Name == "2DModeling")
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.Launch2DModel;
                info.ID = id;
                info.CloneObject = true;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "ATLive")
            {
                // Cloning an ATLive item requires Water Pro eligibility. Without it a Forbidden
                // message is shown and nothing is flagged dirty.
                if (AssetModule.IsWaterProLicenseEligible() == false)
                {
                    Application.ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.", CyneTra.Core.Common.MessageCategory.Forbidden);
                    return;
                }

                EditLiveModel(id, true);
            }
            else if (node.Parent.Text == "UDF")
            {
                UDFUtl.EditUDFZone(id, true);
            }
            else if (node.Parent.Text == "RDII Calibration")
            {
                // This branch matches the parent's display Text "RDII Calibration", while the Edit
                // handler matches the parent's Name "RDII".
                EditRDIICalibration(id, true);
            }
            else if (node.Parent.Name == "RDIISensitivity")
            {
                EditRDIISensitivity(id, true);
            }
            else if (node.Parent.Name == "SubcatchCalibration")
            {
                CalibUtl.EditSubcatchCalibration(id, true);
            }
            else if (node.Parent.Name == "FireflowTest")
            {
                CalibUtl.EditFireflowTest(id, true);
            }
            else if (node.Parent.Name == "WaterCalibration")
            {
                CalibUtl.EditWaterCalibration(id, true);
            }
            else if (node.Parent.Name == "TemperatureModel")
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_TEMPERATUREMODEL;
                info.ID = id;
                info.CloneObject = true;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "Time Series" || node.Parent.Name.IndexOf("ATTAG_TimeSeries_") >= 0)
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_TIMESERIES;
                info.ID = id;
                info.CloneObject = true;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "Streets")
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_STREET;
                info.ID = id;
                info.CloneObject = true;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "Inlets")
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_INLET;
                info.ID = id;
                info.CloneObject = true;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "Transects")
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_TRANSECT;
                info.ID = id;
                info.CloneObject = true;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "Pollutants")
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_HYDQUALITYPOLLUTANT;
                info.ID = id;
                info.CloneObject = true;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "Land Uses")
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_HYDQUALITYLANDUSE;
                info.ID = id;
                info.CloneObject = true;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "Aquifers")
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_HYDLIDAQUIFER;
                info.ID = id;
                info.CloneObject = true;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "Snow Packs")
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_HYDLIDSNOWPACK;
                info.ID = id;
                info.CloneObject = true;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "Unit Hydrographs")
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_HYDLIDUNITHYDROGRAPH;
                info.ID = id;
                info.CloneObject = true;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "LID Controls")
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_HYDLIDCONTROL;
                info.ID = id;
                info.CloneObject = true;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }

            // Set after every branch, including when no parent matched. Unlike Edit, this handler
            // does not mark the ArcGIS project dirty.
            CyneTra.Application.AssetService.GetInstance().IsDigitalTwinDirty = true;
        }

        /// <summary>
        /// Opens the editor for the item selected in treeViewModel. It mirrors Clone's parent-based
        /// dispatch without the clone flag and adds license checks for several model kinds. It ends
        /// by flagging both the digital twin and the ArcGIS project as dirty.
        /// </summary>
        private void mnuTwinEdit_Click(object sender, EventArgs e)
        {
            TreeNode node = this.treeViewModel.SelectedNode;
            if (node == null)
            {
                return;
            }

            TreeNode parent = node.Parent;
            if (parent == null)
            {
                return;
            }

            // Uses the same ID rule as Clone: raw text for 2DModeling items and GetNodeID(text)
            // otherwise. The check runs before any branch, so even branches that ignore id stop
            // when it is empty.
            string id = (node.Parent.Name == "2DModeling") ? node.Text : GetNodeID(node.Text);
            if (string.IsNullOrEmpty(id))
            {
                return;
            }
            // Any parent Name containing "ATTAG_Pattern" counts as a pattern group, in addition to
            // the "Patterns" category.
            if (node.Parent.Text == "Patterns" || node.Parent.Name.IndexOf("ATTAG_Pattern") >= 0)
            {
                // Apart from CloneObject, these command-based branches build the same ModelCmdInfo
                // as the matching Clone branch.
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_PATTERN;
                info.ID = id;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "Curves" || node.Parent.Name.IndexOf("ATTAG_Curve") >= 0)
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_CURVE;
                info.ID = id;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Name == "SystemSafety")
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.MODEL_SYSTEMSAFETY;
                info.ID = id;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "MSX")
            {
                // Editing MSX, Surge, ATLive and UDF first checks license eligibility: Surge
                // checks its own license and the rest check Water Pro. A failed check shows a
                // Forbidden message and returns before either dirty flag is set.
                if (AssetModule.IsWaterProLicenseEligible() == false)
                {
                    Application.ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.", CyneTra.Core.Common.MessageCategory.Forbidden);
                    return;
                }
                string nodeText = node.Text;
                if (string.IsNullOrEmpty(nodeText))
                {
                    return;
                }
                // These model kinds pass the text that StringHandling.GetFirstToken yields with
                // "(Active)" as delimiter, instead of the GetNodeID result.
                string twin = CyneTra.Core.Utl.StringHandling.GetFirstToken(nodeText, "(Active)");
                EditMSXModel(twin, false);
            }
            else if (node.Parent.Text == "Surge")
            {
                if (AssetModule.IsSurgeLicenseEligible() == false)
                {
                    Application.ServiceModule.ShowMsg("This function requires an AquaTwin Surge license.", CyneTra.Core.Common.MessageCategory.Forbidden);
                    return;
                }
                string nodeText = node.Text;
                if (string.IsNullOrEmpty(nodeText))
                {
                    return;
                }
                string twin = CyneTra.Core.Utl.StringHandling.GetFirstToken(nodeText, "(Active)");
                EditSurgeModel(twin, false);
            }
            else if (node.Parent.Name == "2DModeling")
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.Launch2DModel;
                info.ID = id;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "ATLive")
            {
                if (AssetModule.IsWaterProLicenseEligible() == false)
                {
                    Application.ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.", CyneTra.Core.Common.MessageCategory.Forbidden);
                    return;
                }
                string nodeText = node.Text;
                if (string.IsNullOrEmpty(nodeText))
                {
                    return;
                }
                string twin = CyneTra.Core.Utl.StringHandling.GetFirstToken(nodeText, "(Active)");
                EditLiveModel(twin, false);
            }
            else if (node.Parent.Text == "UDF")
            {
                if (AssetModule.IsWaterProLicenseEligible() == false)
                {
                    Application.ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.", CyneTra.Core.Common.MessageCategory.Forbidden);
                    return;
                }
                string nodeText = node.Text;
                if (string.IsNullOrEmpty(nodeText))
                {
                    return;
                }
                string twin = CyneTra.Core.Utl.StringHandling.GetFirstToken(nodeText, "(Active)");
                UDFUtl.EditUDFZone(twin, false);
            }
            else if (node.Parent.Name == "RDII") {
                // RDII and RDII sensitivity items pass the unaltered node text as their name.
                string twin = node.Text;
                if (string.IsNullOrEmpty(twin))
                {
                    return;
                }
                EditRDIICalibration(twin, false);
            }
            else if (node.Parent.Name == "RDIISensitivity")
            {
                string twin = node.Text;
                if (string.IsNullOrEmpty(twin))
                {
                    return;
                }
                EditRDIISensitivity(twin, false);
            }
            else if (node.Parent.Name == "SubcatchCalibration")
            {
                // Calibration and fire-flow items go to CalibUtl with false, the non-clone form of
                // the calls used by Clone.
                CalibUtl.EditSubcatchCalibration(id, false);
            }
            else if (node.Parent.Name == "FireflowTest")
            {
                CalibUtl.EditFireflowTest(id, false);
            }
            else if (node.Parent.Name == "WaterCalibration")
            {
                CalibUtl.EditWaterCalibration(id, false);
            }
            else if (node.Parent.Name == "TemperatureModel")
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_TEMPERATUREMODEL;
                info.ID = id;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "Time Series" || node.Parent.Name.IndexOf("ATTAG_TimeSeries") >= 0)
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_TIMESERIES;
                info.ID = id;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "Streets")
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_STREET;
                info.ID = id;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "Inlets")
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_INLET;
                info.ID = id;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "Transects")
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_TRANSECT;
                info.ID = id;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "Pollutants")
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_HYDQUALITYPOLLUTANT;
                info.ID = id;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "Land Uses")
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_HYDQUALITYLANDUSE;
                info.ID = id;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "Aquifers")
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_HYDLIDAQUIFER;
                info.ID = id;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "Snow Packs")
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_HYDLIDSNOWPACK;
                info.ID = id;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "Unit Hydrographs")
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_HYDLIDUNITHYDROGRAPH;
                info.ID = id;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }
            else if (node.Parent.Text == "LID Controls")
            {
                ModelCmdInfo info = new ModelCmdInfo();
                info.ModelCmdType = ModelCmdType.EDIT_HYDLIDCONTROL;
                info.ID = id;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(info);
            }

            // Both flags are set after any branch, including when the parent matched none of the
            // names above.
            CyneTra.Application.AssetService.GetInstance().IsDigitalTwinDirty = true;
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }
}
