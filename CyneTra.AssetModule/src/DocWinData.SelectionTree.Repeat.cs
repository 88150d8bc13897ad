/*
 * Keeps the selection tree view in step with the saved items held by AssetService. The tree's
 * top-level nodes are keyed "SavedSelection", "SavedQuery", "SavedQuerySet", "SavedGraph",
 * "SavedReport" and "SavedMap", and every item node's Name is its item name, matched ignoring
 * case. Remove methods follow one pattern: fetch the stored list, drop the match, remove the node,
 * then write the list back. Report and map items are the exception and are deleted by name. Update
 * methods clear a branch and rebuild it from the service, grouping by parent query or by tag
 * folder. Double-click, context-menu and drop-down handlers find the branch through
 * GetUtilmateParent and then run, open, create or edit the item, persist it and mark the project
 * dirty.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Info;

namespace CyneTra.AssetModule {
    partial class DocWinData {
        /// <summary>
        /// Deletes a saved query together with the queries nested under it. Each node GetAllNodes
        /// returns for the branch is matched by name against the stored list, and matches are
        /// dropped. The subtree is then removed from the tree and the shortened list is saved, so
        /// child queries don't survive as orphans in storage.
        /// </summary>
        private void RemoveQueryItem(System.Windows.Forms.TreeNode pNode) {
            string sName = pNode.Name;
            // An empty Name means the node holds no stored item, so there is nothing to delete and
            // neither tree nor storage changes.
            if (string.IsNullOrEmpty(sName)) return;
            TreeNode pNodeQuery = treeViewSelection.Nodes["SavedQuery"];
            if (pNodeQuery == null) return;
            List<QueryInfo> pItems = AssetService.GetInstance().GetQueryInfos();
            if (pItems == null) return;
            List<TreeNode> pAllNodes = GetAllNodes(pNode);
            foreach (TreeNode pBranch in pAllNodes) {
                // Both sides are upper-cased, so "Main" and "MAIN" name the same query. Only the
                // first match for each node is removed. A node with no stored entry is skipped
                // rather than aborting the loop.
                QueryInfo pQueryInfo = pItems.FirstOrDefault(p => p.Name.ToUpper() == pBranch.Name.ToUpper());
                if (pQueryInfo == null) continue;
                pItems.Remove(pQueryInfo);
            }
            // Removing the node detaches its whole subtree at once, so the tree matches the pruned
            // list before it is written.
            pNode.Remove();
            // save info
            AssetService.GetInstance().SaveQueryInfoToDB(pItems);
        }
        /// <summary>
        /// Query sets have no nesting, so only the single entry whose name matches the node is
        /// removed. If no entry matches, the method returns before touching either the tree or the
        /// database.
        /// </summary>
        private void RemoveQuerySetItem(System.Windows.Forms.TreeNode pNode) {
            string sName = pNode.Name;
            if (string.IsNullOrEmpty(sName)) return;
            TreeNode pNodeQuerySet = treeViewSelection.Nodes["SavedQuerySet"];
            if (pNodeQuerySet == null) return;
            List<QuerySetInfo> pItems = AssetService.GetInstance().GetQuerySetInfos();
            if (pItems == null) return;
            QuerySetInfo pQuerySetInfo = pItems.FirstOrDefault(p => p.Name.ToUpper() == sName.ToUpper());
            if (pQuerySetInfo == null) return;
            pItems.Remove(pQuerySetInfo);
            treeViewSelection.Nodes.Remove(pNode);
            // save info
            AssetService.GetInstance().SaveQuerySetInfoToDB(pItems);
        }
        /// <summary>
        /// Uses the same fetch, remove, save-whole-list pattern as query sets, applied to saved
        /// graphs under the "SavedGraph" root.
        /// </summary>
        private void RemoveGraphItem(System.Windows.Forms.TreeNode pNode) {
            string sName = pNode.Name;
            if (string.IsNullOrEmpty(sName)) return;
            TreeNode pNodeData = treeViewSelection.Nodes["SavedGraph"];
            if (pNodeData == null) return;
            List<GraphInfo> pItems = AssetService.GetInstance().GetGraphInfos();
            if (pItems == null) return;
            GraphInfo pGraphInfo = pItems.FirstOrDefault(p => p.Name.ToUpper() == sName.ToUpper());
            if (pGraphInfo == null) return;
            pItems.Remove(pGraphInfo);
            pNodeData.Nodes.Remove(pNode);
            // save info
            AssetService.GetInstance().SaveGraphInfoToDB(pItems);
        }

        /// <summary>
        /// Reports are deleted by name through the service instead of by re-saving a list. The
        /// existence check means a node whose report can no longer be found is left in the tree and
        /// no delete call is made.
        /// </summary>
        private void RemoveReportItem(System.Windows.Forms.TreeNode pNode) {
            string sName = pNode.Name;
            if (string.IsNullOrEmpty(sName)) return;
            TreeNode pNodeData = treeViewSelection.Nodes["SavedReport"];
            if (pNodeData == null) return;
            ReportInfo pReportInfo = AssetService.GetInstance().GetSavedReportInfo(sName);
            if (pReportInfo == null) return;
            pNodeData.Nodes.Remove(pNode);
            AssetService.GetInstance().DeleteSavedReport(sName);
        }

        /// <summary>
        /// Same as report removal, but for saved map displays: the node goes only when the service
        /// still returns map info for that name, and then the stored map is deleted by name.
        /// </summary>
        private void RemoveSavedMapItem(System.Windows.Forms.TreeNode pNode) {
            string sName = pNode.Name;
            if (string.IsNullOrEmpty(sName)) return;
            TreeNode pNodeData = treeViewSelection.Nodes["SavedMap"];
            if (pNodeData == null) return;
            MapDisplayInfo pMapInfo = AssetService.GetInstance().GetSavedMapInfo(sName);
            if (pMapInfo == null) return;
            pNodeData.Nodes.Remove(pNode);
            AssetService.GetInstance().DeleteSavedMap(sName);
        }

        /// <summary>
        /// Recursively builds one query's subtree. It adds a node keyed by the query name under
        /// pParentNode, then recurses for every query in pAllList whose Parent equals that name,
        /// ignoring case. For example, A with children B and C, and D under B, gives A&gt;B&gt;D
        /// and A&gt;C. Parent links must form a tree, because a query that names itself or an
        /// ancestor as parent would recurse without end.
        /// </summary>
        private void AddBranchNodes(QueryInfo pQueryInfo, List<QueryInfo> pAllList, System.Windows.Forms.TreeNode pParentNode) {
            string sName = pQueryInfo.Name;
            if (string.IsNullOrEmpty(sName)) return;
            TreeNode pNodeQuery = pParentNode.Nodes.Add(sName, pQueryInfo.GetDisplayText(true), 22, 22);
            // Queries with a null Parent are excluded before comparing. An empty result marks a
            // leaf and ends the recursion.
            List<QueryInfo> pItems = pAllList.Where(p => p.Parent != null && p.Parent.ToUpper() == sName.ToUpper()).ToList();
            if (pItems == null || pItems.Count < 1) return;
            foreach (QueryInfo pQueryInfo1 in pItems) {
                AddBranchNodes(pQueryInfo1, pAllList, pNodeQuery);
            }
        }

        /// <summary>
        /// Rebuilds the saved-query branch from scratch. Every query with an empty Parent becomes a
        /// top-level node, and its descendants are attached through AddBranchNodes. A query whose
        /// Parent names no existing query is never reached, so it stays stored but hidden.
        /// </summary>
        private void UpdateQueryItems(System.Windows.Forms.TreeNode pNodeQuery) {
            if (pNodeQuery == null) return;
            // Children are cleared before the service check, so an unavailable service leaves an
            // empty branch rather than stale entries.
            pNodeQuery.Nodes.Clear();
            if (AssetService.GetInstance() == null) return;
            List<QueryInfo> pItems = AssetService.GetInstance().GetQueryInfos();
            if (pItems == null) return;
            List<QueryInfo> pParentItems = pItems.Where(p => string.IsNullOrEmpty(p.Parent)).ToList();
            foreach (QueryInfo QueryInfo in pParentItems) {
                TreeNode pNodeParent = pNodeQuery.Nodes.Add(QueryInfo.Name, QueryInfo.GetDisplayText(true), 22, 22);
                List<QueryInfo> pParentBranch = pItems.Where(p => p.Parent != null && p.Parent.ToUpper() == QueryInfo.Name.ToUpper()).ToList();
                if (pParentBranch != null && pParentBranch.Count > 0) {
                    foreach (QueryInfo pBranch in pParentBranch) {
                        AddBranchNodes(pBranch, pItems, pNodeParent);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the SavedQuerySet root by key and rebuilds it. Callers that only changed stored
        /// data, such as the edit handler, don't need a node reference.
        /// </summary>
        private void UpdateQuerySetItems() {
            TreeNode pNodeQuerySet = treeViewSelection.Nodes["SavedQuerySet"];
            if (pNodeQuerySet == null) return;
            UpdateQuerySetItems(pNodeQuerySet);
        }
        /// <summary>
        /// Rebuilds the query-set branch, placing tagged sets inside per-tag folder nodes and
        /// untagged sets directly under the root. An empty or null list leaves just the cleared
        /// root.
        /// </summary>
        private void UpdateQuerySetItems(System.Windows.Forms.TreeNode pNode) {
            if (pNode == null) return;
            pNode.Nodes.Clear();
            if (AssetService.GetInstance() == null) return;
            List<QuerySetInfo> pItems = AssetService.GetInstance().GetQuerySetInfos();
            if (pItems == null || pItems.Count < 1) return;
            // Sorting in descending order on "has a tag" puts tagged sets first, since true sorts
            // above false. They are then grouped by tag and ordered by name, and untagged sets
            // follow. Example: X (no tag), B (tag T), A (tag T) are added as T>A, T>B, then X.
            // This means each folder is filled alphabetically.
            var pQuerySetInfos = pItems.OrderByDescending(p => !string.IsNullOrEmpty(p.Tag)).ThenBy(p => p.Tag).ThenBy(p => p.Name);
            foreach (QuerySetInfo pQuerySetInfo in pQuerySetInfos) {
                if (!string.IsNullOrEmpty(pQuerySetInfo.Tag)) {
                    TreeNode pTagNode = GetTagNode(pNode, pQuerySetInfo.Tag);
                    // A folder is created only the first time its tag is met, when GetTagNode
                    // finds none. Its key is "ATTAG_SavedQuerySet_" plus the tag, which keeps
                    // folder keys apart from item names.
                    if (pTagNode == null) pTagNode = pNode.Nodes.Add("ATTAG_SavedQuerySet_" + pQuerySetInfo.Tag, pQuerySetInfo.Tag, 65, 65);
                    // Display text is the name, followed by ", " and the comment only when the
                    // comment has visible characters. The key stays the bare name, which the
                    // lookups elsewhere rely on.
                    pTagNode.Nodes.Add(pQuerySetInfo.Name, pQuerySetInfo.Name + (string.IsNullOrWhiteSpace(pQuerySetInfo.Comment) ? "" : ", " + pQuerySetInfo.Comment), 68, 68);
                } else {
                    pNode.Nodes.Add(pQuerySetInfo.Name, pQuerySetInfo.Name + (string.IsNullOrWhiteSpace(pQuerySetInfo.Comment) ? "" : ", " + pQuerySetInfo.Comment), 68, 68);
                }
            }
        }

        /// <summary>
        /// Mirrors the query-set rebuild for saved graphs: the same tag-first ordering, folders
        /// keyed "ATTAG_SavedGraph_" plus the tag, and a different image index for the item nodes.
        /// A null list returns after clearing.
        /// </summary>
        private void UpdateSavedGraphItems(System.Windows.Forms.TreeNode pNodeData) {
            if (pNodeData == null) return;
            pNodeData.Nodes.Clear();
            if (AssetService.GetInstance() == null) return;
            List<GraphInfo> pItems = AssetService.GetInstance().GetGraphInfos();
            if (pItems == null) return;
            var pGraphInfos = pItems.OrderByDescending(p => !string.IsNullOrEmpty(p.Tag)).ThenBy(p => p.Tag).ThenBy(p => p.Name);
            foreach (GraphInfo pGraphInfo in pGraphInfos) {
                if (!string.IsNullOrEmpty(pGraphInfo.Tag)) {
                    TreeNode pTagNode = GetTagNode(pNodeData, pGraphInfo.Tag);
                    if (pTagNode == null) pTagNode = pNodeData.Nodes.Add("ATTAG_SavedGraph_" + pGraphInfo.Tag, pGraphInfo.Tag, 65, 65);
                    pTagNode.Nodes.Add(pGraphInfo.Name, pGraphInfo.Name + (string.IsNullOrWhiteSpace(pGraphInfo.Comment) ? "": ", " + pGraphInfo.Comment), 45, 45);
                } else {
                    pNodeData.Nodes.Add(pGraphInfo.Name, pGraphInfo.Name + (string.IsNullOrWhiteSpace(pGraphInfo.Comment) ? "" : ", " + pGraphInfo.Comment), 45, 45);
                }
            }
        }
        /// <summary>
        /// Handles the save-selection drop-down. "New Selection ..." creates a named selection
        /// through a dialog. Any other item text is taken as the name of an existing saved
        /// selection to overwrite after confirmation. The "-----" separator entry is ignored.
        /// </summary>
        private async void btnSaveSelection_DropDownItemClicked(object sender, System.Windows.Forms.ToolStripItemClickedEventArgs e) {
            if (e == null || e.ClickedItem == null || string.IsNullOrEmpty(e.ClickedItem.Text)) return;
            string sText = e.ClickedItem.Text;
            if (string.IsNullOrEmpty(sText) || sText == "-----") return;
            TreeNode pNodeSelection = treeViewSelection.Nodes["SavedSelection"];
            if (pNodeSelection == null) return;
            bool bIsWater = AssetService.GetInstance().AssetRegInfo.IsWater();
            if (sText == "New Selection ...") {
                SelectionInfo pSelInfo = new SelectionInfo(bIsWater);
                frmCreateSelection frm = new frmCreateSelection();
                if (frm.Init(pSelInfo)) {
                    frm.ShowDialog();
                    // m_bOK is false when the dialog was cancelled, so nothing is saved.
                    if (!frm.m_bOK) return;
                    var pSavedPath = AssetService.GetInstance().GetSavedSelectionPath(true);
                    if (string.IsNullOrEmpty(pSavedPath)) return;
                    bool bAddNew = true;
                    // Checked before SaveSelection runs, so the result reflects the state before
                    // this save. A name with no <name>.json file gets one appended node. An
                    // existing name rebuilds the branch instead, which avoids a duplicate node for
                    // the same selection.
                    if (File.Exists(Path.Combine(pSavedPath, pSelInfo.Name + ".json"))) {
                        bAddNew = false;
                    }
                    // The tree changes only when the save reports success.
                    if (await AssetModule.SaveSelection(pSelInfo.Name, pSelInfo.Comment, pSelInfo.Tag)) {
                        if (bAddNew) AddSelectionItem(pSelInfo);
                        else UpdateSelectionItems(pNodeSelection);
                    }
                }
            } else {
                // Only an explicit Yes continues. No and Cancel both leave the saved selection
                // unchanged.
                var pResult = System.Windows.Forms.MessageBox.Show("Are you sure you want to overwrite saved selection '" + sText + "'?", "Selection", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (pResult != DialogResult.Yes) return;
                // The stored comment and tag are carried over, so overwriting replaces the
                // selection content but keeps its metadata. If no info is found, both become empty
                // strings. No tree refresh follows, because the name already has a node.
                SelectionInfo pSelectionInfo = AssetService.GetInstance().GetSelectionInfo(sText);
                string sComment = "";
                string sTag = "";
                if (pSelectionInfo != null) {
                    sComment = pSelectionInfo.Comment;
                    sTag = pSelectionInfo.Tag;
                }
                await AssetModule.SaveSelection(sText, sComment, sTag);
            }
        }

        /// <summary>
        /// Opens whatever a double-clicked item stands for, chosen by the name of its top-level
        /// ancestor. Right-button double-clicks are ignored. Root nodes do nothing, because
        /// GetUtilmateParent returns null for them.
        /// </summary>
        private async void treeViewSelection_NodeMouseDoubleClick(object sender, System.Windows.Forms.TreeNodeMouseClickEventArgs e) {
            if (e.Button == System.Windows.Forms.MouseButtons.Right) return;
            if (e.Node == null) return;
            var node = e.Node;
            if (node == null) return;
            TreeNode pParenet = GetUtilmateParent(node);
            if (pParenet == null) return;
            string sName = node.Name;
            if (string.IsNullOrEmpty(sName)) return;
            // A saved selection is applied again to the map through AddSelection.
            if (pParenet.Name == "SavedSelection") {
                var pSelectionInfo = AssetService.GetInstance().GetSelectionInfo(sName);
                if (pSelectionInfo == null) return;
                await AssetModule.AddSelection(pSelectionInfo, true);
            } else if (pParenet.Name == "SavedQuery") {
                QueryInfo pQueryInfo = AssetService.GetInstance().GetQueryInfo(sName);
                if (pQueryInfo == null) return;
                // When the map's selection combination method is New, the current selection is
                // cleared first, so the query starts from an empty selection. Other methods keep
                // the existing selection in place before the query runs.
                if (ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod == ArcGIS.Desktop.Mapping.SelectionCombinationMethod.New) {
                    btnClearSelection_Click(null, null);
                }
                await AssetModule.RunSelection(pQueryInfo, true);
            } else if (pParenet.Name == "SavedQuerySet") {
                QuerySetInfo pQuerySetInfo = AssetService.GetInstance().GetQuerySetInfo(sName);
                if (pQuerySetInfo == null) return;
                if (ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod == ArcGIS.Desktop.Mapping.SelectionCombinationMethod.New) {
                    btnClearSelection_Click(null, null);
                }
                await AssetModule.RunSelection(pQuerySetInfo, true);
            } else if (pParenet.Name == "SavedGraph") {
                GraphInfo pGraphInfo = AssetService.GetInstance().GetGraphInfo(sName);
                if (pGraphInfo == null) return;
                // Graph dialogs depend on the model family. Water models use the asset, surge and
                // pump forms, and other models use the SWMM forms. A graph type with no branch for
                // the current family opens nothing.
                AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
                if (pRegInfo == null) return;
                if (pRegInfo.IsWater()) {
                    if (pGraphInfo.GraphType == GraphType.Time) {
                        frmAssetGraph frm = new frmAssetGraph();
                        if (frm.Init(pGraphInfo)) {
                            frm.ShowDialog();
                        }
                    } else if (pGraphInfo.GraphType == GraphType.TimeScatter) {
                        frmAssetScatterGraph frm = new frmAssetScatterGraph();
                        if (frm.Init(pGraphInfo)) {
                            frm.ShowDialog();
                        }
                    } else if (pGraphInfo.GraphType == GraphType.DistMultiple) {
                        frmAssetGraphMultiple frm = new frmAssetGraphMultiple();
                        // Distance-based forms load their data asynchronously. The form is shown
                        // only after InitAsync completes and returns true.
                        if (await frm.InitAsync(pGraphInfo)) {
                            frm.ShowDialog();
                        }
                    } else if (pGraphInfo.GraphType == GraphType.DistSingle) {
                        frmAssetGraphProfile frm = new frmAssetGraphProfile();
                        if (await frm.InitAsync(pGraphInfo)) {
                            frm.ShowDialog();
                        }
                    } else if (pGraphInfo.GraphType == GraphType.SurgeTime) {
                        var frm = new CyneTra.AssetModule.Surge.frmSurgeGraph();
                        if (frm.Init(pGraphInfo)) {
                            frm.ShowDialog();
                        }
                    } else if (pGraphInfo.GraphType == GraphType.SurgeDist) {
                        var frm = new CyneTra.AssetModule.Surge.frmSurgeGraphProfile();
                        if (await frm.InitAsync(pGraphInfo)) {
                            frm.ShowDialog();
                        }
                    } else if (pGraphInfo.GraphType == GraphType.SurgeMultiple) {
                        var frm = new CyneTra.AssetModule.Surge.frmSurgeGraphMultiple();
                        if (await frm.InitAsync(pGraphInfo)) {
                            frm.ShowDialog();
                        }
                    } else if (pGraphInfo.GraphType == GraphType.PumpEfficiency) {
                        frmPumpGraphEfficiency frm = new frmPumpGraphEfficiency();
                        if (frm.Init(pGraphInfo)) {
                            frm.ShowDialog();
                        }
                    }
                } else {
                    if (pGraphInfo.GraphType == GraphType.Time) {
                        var frm = new CyneTra.AssetModule.SWMM.frmAssetSWMMGraph();
                        if (frm.Init(pGraphInfo)) {
                            frm.ShowDialog();
                        }
                    } else if (pGraphInfo.GraphType == GraphType.TimeScatter) {
                        var frm = new CyneTra.AssetModule.SWMM.frmAssetSWMMScatterGraph();
                        if (frm.Init(pGraphInfo)) {
                            frm.ShowDialog();
                        }
                    } else if (pGraphInfo.GraphType == GraphType.DistMultiple) {
                        var frm = new CyneTra.AssetModule.SWMM.frmAssetSWMMGraphMultiple();
                        if (await frm.InitAsync(pGraphInfo)) {
                            frm.ShowDialog();
                        }
                    } else if (pGraphInfo.GraphType == GraphType.DistSingle) {
                        frmAssetSWMMGraphProfile frm = new frmAssetSWMMGraphProfile();
                        if (await frm.InitAsync(pGraphInfo)) {
                            frm.ShowDialog();
                        }
                    } else if (pGraphInfo.GraphType == GraphType.Hydrograph) {
                        // Hydrographs and hyetographs open no dialog here. They are sent as model
                        // commands that carry the GraphInfo as their data object.
                        CyneTra.Application.ModelService.GetInstance().RunModelCmd(new CyneTra.Core.Water.ModelCmdInfo
                        {
                            ModelCmdType = CyneTra.Core.Water.ModelCmdType.Init_Assetation_Hydrograph,
                            DataObject = pGraphInfo
                        });
                    } else if (pGraphInfo.GraphType == GraphType.Hyetograph) {
                        CyneTra.Application.ModelService.GetInstance().RunModelCmd(new CyneTra.Core.Water.ModelCmdInfo
                        {
                            ModelCmdType = CyneTra.Core.Water.ModelCmdType.Init_Assetation_Hyetograph,
                            DataObject = pGraphInfo
                        });
                    } else if (pGraphInfo.GraphType == GraphType.PumpEfficiency) {
                        var frm = new CyneTra.AssetModule.SWMM.frmSWMMPumpOperations();
                        if (frm.Init(pGraphInfo)) {
                            frm.ShowDialog();
                        }
                    }
                }
            } else if (pParenet.Name == "SavedReport") {
                ReportInfo pReportInfo = AssetService.GetInstance().GetSavedReportInfo(sName);
                if (pReportInfo == null) return;
                AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
                if (pRegInfo == null) return;
                // A report that stores a selection applies it first, awaited, so the selection is
                // in place before the presentation command runs.
                if (pReportInfo.SelectionInfo != null) {
                    await AssetModule.AddSelection(pReportInfo.SelectionInfo, true);
                }
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(new CyneTra.Core.Water.ModelCmdInfo() {
                    ModelCmdType = CyneTra.Core.Water.ModelCmdType.InitReportPresentation,
                    AssetType = pReportInfo.AssetType,
                    DataObject = pReportInfo
                });
            } else if (pParenet.Name == "SavedMap") {
                MapDisplayInfo pDataInfo = AssetService.GetInstance().GetSavedMapInfo(sName);
                if (pDataInfo == null) return;
                // The wait cursor is shown for the length of the awaited map-display creation and
                // turned off after it finishes.
                this.UseWaitCursor = true;
                await MapDisplayUtl.CreateDigitalTwinMapDisplay(pDataInfo, true, false);
                this.UseWaitCursor = false;
            }
        }

        /// <summary>
        /// Follows Parent links up to the top-level node. It returns null for a null node or one
        /// that is already top-level, which is how callers tell roots from items. Example: a graph
        /// under a tag folder under "SavedGraph" yields the "SavedGraph" node.
        /// </summary>
        private System.Windows.Forms.TreeNode GetUtilmateParent(System.Windows.Forms.TreeNode node) {
            if (node == null) return null;
            if (node.Parent == null) return null;
            TreeNode pParenet = node.Parent;
            while (pParenet.Parent != null) {
                pParenet = pParenet.Parent;
            }
            return pParenet;
        }

        /// <summary>
        /// Shows the query context menu with items toggled per node. On a root, New and the
        /// separator appear for the query and query-set roots, Edit and Execute Branch appear only
        /// for SavedQuery, and Delete is hidden. On any descendant Delete is always shown, and the
        /// query actions follow the node's root.
        /// </summary>
        private void treeViewSelection_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
            if (e.Button != System.Windows.Forms.MouseButtons.Right) return;
            System.Drawing.Point ClickPoint = new System.Drawing.Point(e.X, e.Y);
            // GetNodeAt takes tree-view client coordinates, which the mouse event already
            // supplies.
            TreeNode pNode = treeViewSelection.GetNodeAt(ClickPoint);
            if (pNode == null) return;
            System.Windows.Forms.TreeNode pParenet = GetUtilmateParent(pNode);
            if (pParenet == null) {
                mnuNewQuery.Visible = pNode.Name == "SavedQuery" || pNode.Name == "SavedQuerySet";
                mnuEditQuery.Visible = pNode.Name == "SavedQuery";
                mnuCloneQuery.Visible = false;
                mnuExecuteBranch.Visible = pNode.Name == "SavedQuery";
                mnuSeparator.Visible = pNode.Name == "SavedQuery" || pNode.Name == "SavedQuerySet";
                mnuDelete.Visible = false;
            } else {
                mnuNewQuery.Visible = pParenet.Name == "SavedQuery" || pParenet.Name == "SavedQuerySet";
                mnuEditQuery.Visible = pParenet.Name == "SavedQuery" || pParenet.Name == "SavedQuerySet";
                mnuCloneQuery.Visible = pParenet.Name == "SavedQuery" || pParenet.Name == "SavedQuerySet";
                mnuExecuteBranch.Visible = pParenet.Name == "SavedQuery";
                mnuSeparator.Visible = pParenet.Name == "SavedQuery" || pParenet.Name == "SavedQuerySet";
                mnuDelete.Visible = true;
            }
            // Required for screen to window coordinate conversion
            System.Drawing.Point ScreenPoint = treeViewSelection.PointToScreen(ClickPoint);
            System.Drawing.Point ControlPoint = this.PointToClient(ScreenPoint);
            // The menu is anchored to this control, so the click point is mapped from tree-view
            // coordinates through screen coordinates into this control's client coordinates.
            contextMenuQuery.Show(this, ControlPoint);
        }

        /// <summary>
        /// Gives the parent name for a new query. It returns the selected node's name only when
        /// that node is an item below the SavedQuery root. With no selection, a root node or
        /// another branch it returns "", which makes the new query top-level.
        /// </summary>
        private string GetParentQueryID() {
            TreeNode pNode = treeViewSelection.SelectedNode;
            if (pNode == null) return "";
            TreeNode pParenet = GetUtilmateParent(pNode);
            if (pParenet == null) return "";
            string sName = pNode.Name;
            if (string.IsNullOrEmpty(sName)) return "";
            if (pParenet.Name != "SavedQuery") return "";
            return sName;
        }
        /// <summary>
        /// The branch type is the node's own name for a root, or its top-level ancestor's name for
        /// an item, so New works from a root or from any item under it.
        /// </summary>
        private async void mnuNewQuery_Click(object sender, System.EventArgs e) {
            TreeNode pNode = treeViewSelection.SelectedNode;
            if (pNode == null) return;
            string sType = "";
            System.Windows.Forms.TreeNode pParenet = pNode.Parent;
            if (pParenet == null) {
                sType = pNode.Name;
            } else {
                sType = GetUtilmateParent(pNode).Name;
            }
            if (string.IsNullOrEmpty(sType)) return;
            var regInfo = AssetService.GetInstance().AssetRegInfo;
            if (regInfo == null) return;
            if (sType == "SavedQuery") {
                // The asset type of a new query defaults to 5 for water models and 8 otherwise. It
                // is passed straight to the QueryInfo constructor.
                int nPipeAssetType = regInfo.IsWater() ? 5 : 8;
                QueryInfo pQueryInfo = new QueryInfo(nPipeAssetType);
                pQueryInfo.Name = AssetModule.GetNextQueryName();
                pQueryInfo.DataSourceType = Core.Rehab.DataSourceType.Existing;
                // Selecting an existing query before choosing New nests the new query under it.
                pQueryInfo.Parent = GetParentQueryID();
                frmCreateQuery frm = new frmCreateQuery();
                // If the dialog's Init fails, nothing is shown. The dialog is owned by the main
                // window.
                if (!await frm.Init(pQueryInfo, true)) return;
                System.Windows.Forms.IWin32Window pMainWin = WinControl.GetMainWindow();
                frm.ShowDialog(pMainWin);
                if (!frm.m_bOK) return;
                // Only after OK is the query added to the tree, the action logged and the project
                // marked modified.
                AddQueryItem(pQueryInfo);
                CyneTra.Application.Logger.AddLog(LogArea.SavedData, LogAction.Add, "Saved Query", pQueryInfo.Name, "Create Saved Query data.");
                ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
            } else if (sType == "SavedQuerySet") {
                QuerySetInfo pQuerySetInfo = new QuerySetInfo();
                pQuerySetInfo.Name = AssetModule.GetNextQuerySetName();
                frmCreateQuerySet frm = new frmCreateQuerySet();
                if (!await frm.Init(pQuerySetInfo, true)) return;
                System.Windows.Forms.IWin32Window pMainWin = WinControl.GetMainWindow();
                frm.ShowDialog(pMainWin);
                if (!frm.m_bOK) return;
                AddQuerySetItem(pQuerySetInfo);
                CyneTra.Application.Logger.AddLog(LogArea.SavedData, LogAction.Add, "Query Set", pQuerySetInfo.Name, "Create Query Set data.");
                ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
            }
        }

        /// <summary>
        /// Edits work on the list returned by the service. The dialog receives the matching object
        /// from that list, and after OK the whole list is saved, which stores the edit. Cancelling
        /// saves nothing.
        /// </summary>
        private async void mnuEditQuery_Click(object sender, System.EventArgs e) {
            TreeNode pNode = treeViewSelection.SelectedNode;
            if (pNode == null) return;
            string sName = pNode.Name;
            if (string.IsNullOrEmpty(sName)) return;
            TreeNode pParenet = GetUtilmateParent(pNode);
            if (pParenet == null) return;
            if (pParenet.Name == "SavedQuery") {
                var pItems = AssetService.GetInstance().GetQueryInfos();
                var pQueryInfo = pItems.FirstOrDefault(p => p.Name.ToUpper() == sName.ToUpper());
                if (pQueryInfo == null) return;
                frmCreateQuery frm = new frmCreateQuery();
                if (!await frm.Init(pQueryInfo, false)) return;
                frm.ShowDialog();
                if (!frm.m_bOK) return;
                AssetService.GetInstance().SaveQueryInfoToDB(pItems);
                // The node text is set from the edited query before the saved-query tree is
                // refreshed.
                pNode.Text = pQueryInfo.GetDisplayText(true);
                RefreshSavedQueryTree();
                ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
                CyneTra.Application.Logger.AddLog(LogArea.SavedData, LogAction.Edit, "Saved Query", sName, "Edit Saved Query data.");
            } else if (pParenet.Name == "SavedQuerySet") {
                var pItems = AssetService.GetInstance().GetQuerySetInfos();
                var pQuerySetInfo = pItems.FirstOrDefault(p => p.Name.ToUpper() == sName.ToUpper());
                if (pQuerySetInfo == null) return;
                frmCreateQuerySet frm = new frmCreateQuerySet();
                if (!await frm.Init(pQuerySetInfo, false)) return;
                frm.ShowDialog();
                if (!frm.m_bOK) return;
                AssetService.GetInstance().SaveQuerySetInfoToDB(pItems);
                // Query sets are rebuilt in full, because an edited tag can move the set into a
                // different folder.
                UpdateQuerySetItems();
                ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
                CyneTra.Application.Logger.AddLog(LogArea.SavedData, LogAction.Edit, "Query Set", sName, "Edit Query Set data.");
            }
        }
    }
}
