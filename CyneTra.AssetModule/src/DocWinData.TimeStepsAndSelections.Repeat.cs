/*
 * Keeps the time-step combo and track bar in step, wraps the scenario combo and the scenario
 * designer dialogs, and builds the Selection tab tree of saved items. The time-step combo drives
 * the display: a track bar scroll sets the combo index, and the combo's change handler copies it
 * back to the track bar and calls UpdateTimeStep. UpdateSelectionControls creates six fixed root
 * nodes keyed "SavedSelection", "SavedQuery", "SavedQuerySet", "SavedGraph", "SavedReport" and
 * "SavedMap". Every later add, refresh or remove method looks up its root by that key and does
 * nothing if it is missing. Tagged items sit under folder nodes keyed "ATTAG_<root>_<tag>", and
 * the Save Selection drop-down lists the same saved selections as the tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraSplashScreen;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraPrinting.BarCode;

using CyneTra.Core.Utl;
using CyneTra.Core.Info;
using CyneTra.Core.GIS;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Water;
using CyneTra.Core.Water.GIS;
using CyneTra.Editor;
using CyneTra.Editor.Water;

using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Data.Raster;
using System.Xml.Linq;
using CyneTra.AssetModule.SWMM;

namespace CyneTra.AssetModule
{
    public partial class DocWinData : UserControl
    {
        #region Time Step Control

        public DateTime GetEndDateTime()
        {
            // With an empty combo this returns the current clock time instead of failing.
            // Otherwise it returns the last combo entry, parsed by StringHandling.StrToDate.
            DateTime dtStart = DateTime.Now;
            if (cmbTime.Items.Count > 0)
            {
                dtStart = StringHandling.StrToDate(cmbTime.Items[cmbTime.Items.Count - 1].ToString());
            }
            return dtStart;
        }
        
        public int GetActiveTimeStep()
        {
            // Gives -1 when no time step is selected, so callers must handle that before indexing.
            return cmbTime.SelectedIndex;
        }

        public int GetActiveTab()
        {
            return tab.SelectedTabPageIndex;
        }

        public void SetActiveTimeStep(int nTimeIndex)
        {
            // An empty combo, an index that is already active, or an index past the last item
            // leaves the selection unchanged. Skipping the unchanged case avoids reassigning the
            // index and re-running the time-step update.
            if (cmbTime.Items.Count < 1) return;
            if (nTimeIndex == cmbTime.SelectedIndex) return;

            if (nTimeIndex >= cmbTime.Items.Count) return;

            cmbTime.SelectedIndex = nTimeIndex;
        }

        public int GetTimeStepCount()
        {
            return cmbTime.Items.Count;
        }

        public void RefreshActiveTimeStep()
        {
            // Calls the handler directly with null arguments so the current step is applied again
            // even though the index has not changed. The handler reads neither sender nor e.
            cmbTime_SelectedIndexChanged(null, null);
        }

        private void cmbTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            // No selection (-1) is ignored. An index above the track bar's Maximum also returns
            // early, so UpdateTimeStep is not called. For example, with Maximum 9 and index 10
            // nothing updates, so the track bar range must cover every combo item.
            if (cmbTime.SelectedIndex < 0) return;
            if (trackTime.Maximum < cmbTime.SelectedIndex) return;

            trackTime.Value = cmbTime.SelectedIndex;
            UpdateTimeStep(cmbTime.SelectedIndex);
        }

        private void trackTime_Scroll(object sender, EventArgs e)
        {
            // The track bar value is used directly as a combo index. It is applied only while it
            // is below the item count: with 5 items, a value of 5 is ignored.
            if (cmbTime.Items.Count < 1) return;

            if (cmbTime.Items.Count > trackTime.Value)
            {
                cmbTime.SelectedIndex = trackTime.Value;
            }
        }

        #endregion

        #region Scenario Control

        public int GetScenarioCount()
        {
            return cmbScenario.Items.Count;
        }

        public void SetScenarioIndex(int nIndex)
        {
            // Negative indexes, an empty combo and indexes at or past the item count leave the
            // scenario selection unchanged.
            if (nIndex < 0) return;
            if (cmbScenario.Items.Count < 1) return;
            if (nIndex >= cmbScenario.Items.Count) return;

            cmbScenario.SelectedIndex = nIndex;
        }

        public bool SetScenarioID(string sID)
        {
            // Returns whatever WinControl.SelectComboItem reports, passing ", " as the separator
            // for matching the ID against the combo entries.
            return WinControl.SelectComboItem(cmbScenario, sID, ", ");
        }

        /// <summary>
        /// show the scenario manager
        /// </summary>
        public void LuanchScenarioManager()
        {
            string sOldScenarioID = GetNodeID(this.cmbScenario.Text);
            if (string.IsNullOrEmpty(sOldScenarioID)) sOldScenarioID = "Base";
            // Captures the active scenario before the designer runs, so the end of this method can
            // tell whether the active scenario changed.
            string sOldScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;

            //show window
            if (AssetModule.IsWater())
            {
                // The license check comes before anything is saved. A missing license shows a
                // critical message and leaves the scenario data untouched.
                if (!AssetModule.IsWaterLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Water license to create a scenario.", MessageCategory.Critical);
                    return;
                }

                // The same list instance is passed to frm.Init and later to SaveScenarioInfoToDB.
                // The ShowDialog result is not checked, so the list is written back however the
                // dialog closes.
                var lstScenario = AssetService.GetInstance().GetScenarioInfos();

                // Stores the active scenario's data before the designer can change which scenario
                // is active.
                AssetService.GetInstance().SaveActiveScenarioData(true);

                frmScenarioDesigner frm = new frmScenarioDesigner();
                // If Init fails, the method returns without saving, refreshing or redrawing.
                if (!frm.Init(lstScenario)) return;
                frm.ShowDialog();
                AssetService.GetInstance().SaveScenarioInfoToDB(lstScenario);
                // Rebuilds the scenario combo and map data from the scenario list just saved.
                UpdateScenarioCombo();
                UpdateMapData();
            }
            else
            {
                // The sewer branch follows the same steps as the water branch but checks the sewer
                // license and uses the SWMM designer form.
                if (!AssetModule.IsSewerLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to create a scenario.", MessageCategory.Critical);
                    return;
                }

                var lstScenario = AssetService.GetInstance().GetScenarioInfos();

                AssetService.GetInstance().SaveActiveScenarioData(true);

                frmSWMMScenarioDesigner frm = new frmSWMMScenarioDesigner();
                if (!frm.Init(lstScenario)) return;
                frm.ShowDialog();
                AssetService.GetInstance().SaveScenarioInfoToDB(lstScenario);
                UpdateScenarioCombo();
                UpdateMapData();
            }
           

            // The map redraw runs only when the active scenario really changed and
            // ScenarioAutoMapRedraw is set. It then requests a GetScenarioSummary model command
            // with AssetType -1.
            if (sOldScenario != AssetService.GetInstance().AssetRegInfo.ActiveScenario)
            {
                //update map symbol
                if (AssetService.GetInstance().AssetRegInfo.ScenarioAutoMapRedraw)
                {
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.GetScenarioSummary, AssetType = -1 });
                }
            }
        }
        private void btnCreateScenario_Click(object sender, EventArgs e)
        {
            // Both the button and external callers go through LuanchScenarioManager.
            LuanchScenarioManager();
        }

        #endregion

        #region Selection

        private void btnAddSelection_Click(object sender, EventArgs e)
        {
            // Activates an ArcGIS Pro tool by its DAML ID. The returned task is not awaited, so
            // the click returns before the tool switch completes.
            FrameworkApplication.SetCurrentToolAsync("CyneTra_ArcGISProUI_ToolsAssetAddSelection");
        }

        private void btnRemoveSelection_Click(object sender, EventArgs e)
        {
            FrameworkApplication.SetCurrentToolAsync("CyneTra_ArcGISProUI_ToolsAssetRemoveSelection");
        }

        private async void btnClearSelection_Click(object sender, EventArgs e)
        {
            // ArcGIS Pro map selection must be changed on the main CIM thread, hence
            // QueuedTask.Run. Passing null to SetSelection clears the selection, and the
            // null-conditional check covers having no active map view.
            await QueuedTask.Run(() =>
            {
                if (MapView.Active?.Map != null) MapView.Active.Map.SetSelection(null);
            });
        }
        private void RefreshSavedQueryTree()
        {
            // Reloads only the Saved Queries branch. The method returns quietly if the tree has
            // not been built yet.
            TreeNode tnMain = treeViewSelection.Nodes["SavedQuery"];
            if (tnMain == null) return;

            UpdateQueryItems(tnMain);
        }

        private void UpdateSelectionControls()
        {
            // Rebuilds the whole tab from scratch. Clearing the tree drops all roots, which are
            // then re-added in a fixed order with image indexes 0 and 1. Any exception appears as
            // a critical message instead of propagating to the caller.
            try
            {
                UpdateAddAssetSelectionMenu();

                // The root keys added below are the ones every other method in this class uses
                // with treeViewSelection.Nodes[...].
                treeViewSelection.Nodes.Clear();
                TreeNode tnSelection = treeViewSelection.Nodes.Add("SavedSelection", "Saved Selections", 0, 1);
                UpdateSelectionItems(tnSelection);

                TreeNode tnQuery = treeViewSelection.Nodes.Add("SavedQuery", "Saved Queries", 0, 1);
                UpdateQueryItems(tnQuery);

                TreeNode tnQuerySet = treeViewSelection.Nodes.Add("SavedQuerySet", "Query Sets", 0, 1);
                UpdateQuerySetItems(tnQuerySet);

                TreeNode tnGraph = treeViewSelection.Nodes.Add("SavedGraph", "Saved Graphs", 0, 1);
                UpdateSavedGraphItems(tnGraph);

                TreeNode tnReport = treeViewSelection.Nodes.Add("SavedReport", "Saved Reports", 0, 1);
                UpdateSavedReportItems(tnReport);

                TreeNode tnMap = treeViewSelection.Nodes.Add("SavedMap", "Saved Maps", 0, 1);
                UpdateSavedMapItems(tnMap);

                //expand root node
                treeViewSelection.ExpandAll();
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Updating selection tab: " + ex.Message, MessageCategory.Critical);
            }
        }

        /// <summary>
        /// refresh saved queries for refresh command
        /// </summary>
        public void RefreshSavedQueries()
        {
            // Same lookup-and-reload as RefreshSavedQueryTree, exposed publicly for the refresh
            // command.
            TreeNode tnMain = treeViewSelection.Nodes["SavedQuery"];
            if (tnMain == null) return;

            UpdateQueryItems(tnMain);
        }

        private void UpdateAddAssetSelectionMenu()
        {
            // The menu is cleared first so repeated calls do not duplicate entries. Without a
            // service or registration info, the menu stays empty.
            btnAddSelection.DropDownItems.Clear();
            if (AssetService.GetInstance() == null) return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            if (pRegInfo.IsWater())
            {
                // Walks the enum's underlying values from 0 up to and including Node, adding one
                // "All <name>s" entry per value. A member named X becomes "All Xs".
                for (WaterAssetType i = 0; i <= WaterAssetType.Node; i++)
                {
                    btnAddSelection.DropDownItems.Add("All " + i.ToString() + "s");
                }
                btnAddSelection.DropDownItems.Add(new ToolStripSeparator());

                btnAddSelection.DropDownItems.Add("Demand Junctions");
                btnAddSelection.DropDownItems.Add("Junctions with Surge Protection Devices");
                btnAddSelection.DropDownItems.Add(new ToolStripSeparator());

                btnAddSelection.DropDownItems.Add("Dead-End Junctions");
                btnAddSelection.DropDownItems.Add("Disconnected Junctions");
                btnAddSelection.DropDownItems.Add("Junctions with More Than 2 Connections");
                btnAddSelection.DropDownItems.Add(new ToolStripSeparator());

                btnAddSelection.DropDownItems.Add("Dead-End Pipes");
                btnAddSelection.DropDownItems.Add("Disconnected Pipes");
                btnAddSelection.DropDownItems.Add("UnTwin Pipes");
            }
            else
            {
                // Same pattern for sewer networks, from 0 through Outfall inclusive.
                for (SewerAssetType i = 0; i <= SewerAssetType.Outfall; i++)
                {
                    btnAddSelection.DropDownItems.Add("All " + i.ToString() + "s");
                }
                btnAddSelection.DropDownItems.Add(new ToolStripSeparator());
                
                btnAddSelection.DropDownItems.Add("Dead-End Junctions");
                btnAddSelection.DropDownItems.Add("Disconnected Junctions");
                btnAddSelection.DropDownItems.Add("Downstream Junctions");
                btnAddSelection.DropDownItems.Add("Junctions with More Than 2 Connections");
                btnAddSelection.DropDownItems.Add(new ToolStripSeparator());

                btnAddSelection.DropDownItems.Add("Dead-End Conduits");
                btnAddSelection.DropDownItems.Add("Disconnected Conduits");
                btnAddSelection.DropDownItems.Add("UnTwin Conduits");
            }
            
            // These entries are shared by both network types. Only sewer networks also get "Add
            // Connected Subcatchments".
            btnAddSelection.DropDownItems.Add(new ToolStripSeparator());
            btnAddSelection.DropDownItems.Add("Hyperlinks");

            btnAddSelection.DropDownItems.Add(new ToolStripSeparator());
            btnAddSelection.DropDownItems.Add("Add Connected Nodes");
            btnAddSelection.DropDownItems.Add("Add Connected Links");

            if (!pRegInfo.IsWater())
            {
                btnAddSelection.DropDownItems.Add("Add Connected Subcatchments");
            }
            btnAddSelection.DropDownItems.Add("Reverse Selection");
        }

        private void UpdateSelectionItems(TreeNode pNode)
        {
            if (pNode == null) return;

            // Clears both the tree branch and the Save Selection menu, so the menu always starts
            // with "New Selection ..." and the two views are rebuilt together.
            pNode.Nodes.Clear();
            btnSaveSelection.DropDownItems.Clear();
            btnSaveSelection.DropDownItems.Add("New Selection ...");

            if (AssetService.GetInstance() == null) return;

            string[] sFiles = AssetService.GetInstance().GetSelectionFiles();
            List<SavedItemInfo> pItemInfos = AssetService.GetInstance().GetSavedItemInfos(sFiles);
            if (pItemInfos == null || pItemInfos.Count < 1) return;

            // The "-----" separator is added only when at least one saved item exists.
            // AddSelectionItem relies on the same rule.
            btnSaveSelection.DropDownItems.Add("-----");

            // Tagged items come first (true sorts before false when descending), then by tag, then
            // by name. For example, B (no tag), A (tag Z) and C (tag M) come out as C, A, B.
            var sorted = from p in pItemInfos orderby !string.IsNullOrEmpty(p.Tag) descending,
                         p.Tag ascending,
                         p.Name ascending
                         select p;

            foreach (SavedItemInfo pDataInfo in sorted)
            {
                string sName = pDataInfo.Name;

                // Items with an empty name are skipped in both the menu and the tree.
                if (string.IsNullOrEmpty(sName)) continue;
                btnSaveSelection.DropDownItems.Add(sName);

                // Because the sort groups items by tag, each tag folder is created once and
                // folders appear in tag order before untagged items. The node key is the bare
                // name, and the text appends ", comment" when there is one: Name "Mains" with
                // Comment "north" shows "Mains, north".
                if (!string.IsNullOrEmpty(pDataInfo.Tag))
                {
                    TreeNode tnTag = GetTagNode(pNode, pDataInfo.Tag);
                    if (tnTag == null)
                        tnTag = pNode.Nodes.Add("ATTAG_SavedSelection_" + pDataInfo.Tag, pDataInfo.Tag, (int)TreeIconIndex.TAG_FOLDER, (int)TreeIconIndex.TAG_FOLDER);
                    tnTag.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 21, 21);
                }
                else
                {
                    pNode.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 21, 21);
                }
            }
        }

        public void UpdateReportItems()
        {
            TreeNode tnMain = treeViewSelection.Nodes["SavedReport"];
            if (tnMain == null) return;

            UpdateSavedReportItems(tnMain);
        }

        private void UpdateSavedReportItems(TreeNode pNode)
        {
            // Same rebuild and sort as UpdateSelectionItems, but it has no drop-down menu to
            // maintain and uses image index 5.
            if (pNode == null) return;

            pNode.Nodes.Clear();
            if (AssetService.GetInstance() == null) return;

            string[] sFiles = AssetService.GetInstance().GetSavedReportFiles();
            List<SavedItemInfo> pItemInfos = AssetService.GetInstance().GetSavedItemInfos(sFiles);
            if (pItemInfos == null || pItemInfos.Count < 1) return;

            var sorted = from p in pItemInfos orderby !string.IsNullOrEmpty(p.Tag) descending,
                         p.Tag ascending,
                         p.Name ascending
                         select p;

            foreach (SavedItemInfo pDataInfo in sorted)
            {
                if (!string.IsNullOrEmpty(pDataInfo.Tag))
                {
                    TreeNode tnTag = GetTagNode(pNode, pDataInfo.Tag);
                    if (tnTag == null)
                        tnTag = pNode.Nodes.Add("ATTAG_SavedReport_" + pDataInfo.Tag, pDataInfo.Tag, (int)TreeIconIndex.TAG_FOLDER, (int)TreeIconIndex.TAG_FOLDER);
                    tnTag.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 5, 5);
                }
                else
                {
                    pNode.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 5, 5);
                }
            }
        }

        public void UpdateSavedMapItems()
        {
            TreeNode tnMain = treeViewSelection.Nodes["SavedMap"];
            if (tnMain == null) return;

            UpdateSavedMapItems(tnMain);
        }

        private void UpdateSavedMapItems(TreeNode pNode)
        {
            // Same rebuild and sort as the report branch, using image index 9 for saved maps.
            if (pNode == null) return;

            pNode.Nodes.Clear();
            if (AssetService.GetInstance() == null) return;

            string[] sFiles = AssetService.GetInstance().GetSavedMapFiles();
            List<SavedItemInfo> pItemInfos = AssetService.GetInstance().GetSavedItemInfos(sFiles);
            if (pItemInfos == null || pItemInfos.Count < 1) return;

            var sorted = from p in pItemInfos
                         orderby !string.IsNullOrEmpty(p.Tag) descending,
                         p.Tag ascending,
                         p.Name ascending
                         select p;

            foreach (SavedItemInfo pDataInfo in sorted)
            {
                if (!string.IsNullOrEmpty(pDataInfo.Tag))
                {
                    TreeNode tnTag = GetTagNode(pNode, pDataInfo.Tag);
                    if (tnTag == null)
                        tnTag = pNode.Nodes.Add("ATTAG_SavedMap_" + pDataInfo.Tag, pDataInfo.Tag, (int)TreeIconIndex.TAG_FOLDER, (int)TreeIconIndex.TAG_FOLDER);
                    tnTag.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 9, 9);
                }
                else
                {
                    pNode.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 9, 9);
                }
            }
        }

        private void AddSelectionItem(SelectionInfo pDataInfo)
        {
            // Adds one new selection without reloading from disk. The separator is added when the
            // root has no children yet, which matches the rule in UpdateSelectionItems. Tag
            // folders count as children here.
            TreeNode tnMain = treeViewSelection.Nodes["SavedSelection"];
            if (tnMain == null) return;

            if (tnMain.Nodes.Count < 1) btnSaveSelection.DropDownItems.Add("-----");
            btnSaveSelection.DropDownItems.Add(pDataInfo.Name);

            if (string.IsNullOrEmpty(pDataInfo.Tag))
                tnMain.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 21, 21);
            else
            {
                TreeNode tnTag = GetTagNode(tnMain, pDataInfo.Tag);
                if (tnTag == null)
                    tnTag = tnMain.Nodes.Add("ATTAG_SavedSelection_" + pDataInfo.Tag, pDataInfo.Tag, (int)TreeIconIndex.TAG_FOLDER, (int)TreeIconIndex.TAG_FOLDER);
                tnTag.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 21, 21);
            }

            // A log entry is written whenever the root exists, after the node and menu item are
            // added.
            Logger.AddLog(LogArea.SavedSelection, LogAction.Create, "Saved Selection", pDataInfo.Name, "Create Saved Selection data.");
        }

        private TreeNode GetTreeNode(TreeNode startNode, string nodeName)
        {
            // Depth-first, preorder search on node keys (Name, not Text). It returns the first
            // match, which can be startNode itself, or null if none matches. startNode must not be
            // null.
            if (startNode.Name == nodeName)
            {
                return startNode;
            }
            else
            {
                foreach (TreeNode tnChild in startNode.Nodes)
                {
                    TreeNode tn = GetTreeNode(tnChild, nodeName);
                    if (tn != null)
                    {
                        return tn;
                    }
                }
                return null;
            }
        }

    
        private void AddQueryItem(QueryInfo pQueryInfo)
        {
            // When Parent is set, the whole Saved Queries subtree is searched for a node keyed by
            // that parent. If none is found, a message is shown and nothing is saved.
            TreeNode tnMain = treeViewSelection.Nodes["SavedQuery"];
            if (tnMain == null) return;

            //get query node
            if (!string.IsNullOrEmpty(pQueryInfo.Parent))
            {
                tnMain = GetTreeNode(tnMain, pQueryInfo.Parent);
                if (tnMain == null)
                {
                    ServiceModule.ShowMsg("Could not find Saved Query " + pQueryInfo.Parent, MessageCategory.Critical);
                    return;
                }
            }

            // The located parent node only confirms that the parent exists. The new query is
            // appended to the full list from GetQueryInfos, the whole list is saved, and the
            // branch is reloaded only if the save succeeds.
            var lstUIQueryInfo = AssetService.GetInstance().GetQueryInfos();
            if (lstUIQueryInfo == null) return;

            //add saved query
            lstUIQueryInfo.Add(pQueryInfo);
            
            if (AssetService.GetInstance().SaveQueryInfoToDB(lstUIQueryInfo))
            {
                RefreshSavedQueryTree();
            }
        }

        /// <summary>
        /// Query Set
        /// </summary>
        /// <param name="pDataInfo"></param>
        public void AddQuerySetItem(QuerySetInfo pDataInfo)
        {
            // The full query-set list is saved first, and the node (image 68) is inserted directly
            // only if that save succeeds. This differs from AddQueryItem, which reloads the
            // branch.
            TreeNode tnMain = treeViewSelection.Nodes["SavedQuerySet"];
            if (tnMain == null) return;

            var lstQuerySetInfo = AssetService.GetInstance().GetQuerySetInfos();
            if (lstQuerySetInfo == null) return;

            //add query set
            lstQuerySetInfo.Add(pDataInfo);

            if (AssetService.GetInstance().SaveQuerySetInfoToDB(lstQuerySetInfo))
            {
                if (string.IsNullOrEmpty(pDataInfo.Tag))
                    tnMain.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 68, 68);
                else
                {
                    TreeNode tnTag = GetTagNode(tnMain, pDataInfo.Tag);
                    if (tnTag == null)
                        tnTag = tnMain.Nodes.Add("ATTAG_SavedQuerySet_" + pDataInfo.Tag, pDataInfo.Tag, (int)TreeIconIndex.TAG_FOLDER, (int)TreeIconIndex.TAG_FOLDER);
                    tnTag.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 68, 68);
                }
            }
        }

        public void AddGraphItem(GraphInfo pDataInfo)
        {
            // Only adds the node (image 45) and logs the creation. Persisting the graph is not
            // done here.
            TreeNode tnMain = treeViewSelection.Nodes["SavedGraph"];
            if (tnMain == null) return;

            if (string.IsNullOrEmpty(pDataInfo.Tag))
                tnMain.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 45, 45);
            else
            {
                TreeNode tnTag = GetTagNode(tnMain, pDataInfo.Tag);
                if (tnTag == null)
                    tnTag = tnMain.Nodes.Add("ATTAG_SavedGraph_" + pDataInfo.Tag, pDataInfo.Tag, (int)TreeIconIndex.TAG_FOLDER, (int)TreeIconIndex.TAG_FOLDER);
                tnTag.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 45, 45);
            }
            Logger.AddLog(LogArea.SavedGraph, LogAction.Create, "Saved Graph", pDataInfo.Name, "Create Saved Graph data.");
        }

        public void UpdateGraphItems()
        {
            // Reloads the Saved Graphs branch through UpdateSavedGraphItems if the tree exists.
            TreeNode tnMain = treeViewSelection.Nodes["SavedGraph"];
            if (tnMain == null) return;

            UpdateSavedGraphItems(tnMain);
        }

        public void AddReportItem(ReportInfo pDataInfo)
        {
            // Tree-only insert with image 5, followed by a creation log entry. Like AddGraphItem,
            // it saves nothing itself.
            TreeNode tnMain = treeViewSelection.Nodes["SavedReport"];
            if (tnMain == null) return;

            if (string.IsNullOrEmpty(pDataInfo.Tag))
                tnMain.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 5, 5);
            else
            {
                TreeNode tnTag = GetTagNode(tnMain, pDataInfo.Tag);
                if (tnTag == null)
                    tnTag = tnMain.Nodes.Add("ATTAG_SavedReport_" + pDataInfo.Tag, pDataInfo.Tag, (int)TreeIconIndex.TAG_FOLDER, (int)TreeIconIndex.TAG_FOLDER);
                tnTag.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 5, 5);
            }
            Logger.AddLog(LogArea.SavedReport, LogAction.Create, "Saved Report", pDataInfo.Name, "Create Saved Report data.");
        }

        public void AddSavedMapItem(MapDisplayInfo pDataInfo)
        {
            // Tree-only insert with image 9 under the Saved Maps root or its tag folder, then a
            // creation log entry.
            TreeNode tnMain = treeViewSelection.Nodes["SavedMap"];
            if (tnMain == null) return;

            if (string.IsNullOrEmpty(pDataInfo.Tag))
                tnMain.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 9, 9);
            else
            {
                TreeNode tnTag = GetTagNode(tnMain, pDataInfo.Tag);
                if (tnTag == null)
                    tnTag = tnMain.Nodes.Add("ATTAG_SavedMap_" + pDataInfo.Tag, pDataInfo.Tag, (int)TreeIconIndex.TAG_FOLDER, (int)TreeIconIndex.TAG_FOLDER);
                tnTag.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 9, 9);
            }
            Logger.AddLog(LogArea.SavedMap, LogAction.Create, "Saved Map", pDataInfo.Name, "Create Saved Map data.");
        }

        private void RemoveSelectionItem(TreeNode pNode)
        {
            // The node key is the selection name, and the file removed is <asset data
            // path>\Selection\<name>.json.
            string sName = pNode.Name;
            if (string.IsNullOrEmpty(sName)) return;

            TreeNode tnMain = treeViewSelection.Nodes["SavedSelection"];
            if (tnMain == null) return;

            //delete selection file
            string sFile = AssetService.GetInstance().GetAssetDataPath(true) + "\\Selection\\" + sName + ".json";
            if (File.Exists(sFile))
            {
                // A failed delete is ignored, so the node and menu entry are still removed even if
                // the file remains.
                try
                {
                    File.Delete(sFile);
                }
                catch
                { }
            }

            tnMain.Nodes.Remove(pNode);

            //remove from drop down menu
            foreach (ToolStripItem itm in btnSaveSelection.DropDownItems)
            {
                if (itm.Text.ToUpper() == sName.ToUpper())
                {
                    btnSaveSelection.DropDownItems.Remove(itm);
                    break;
                }
            }
        }

        private List<TreeNode> GetAllNodes(TreeNode root)
        {
            // Returns the root followed by all its descendants in depth-first preorder. A leaf
            // root gives a one-item list.
            List<TreeNode> allNodes = new List<TreeNode>();
            allNodes.Add(root);
            foreach (TreeNode child in root.Nodes)
            {
                allNodes.AddRange(GetAllNodes(child));
            }
            return allNodes;
        }

        #endregion
    }
}
