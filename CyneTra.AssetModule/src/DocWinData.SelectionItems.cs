/*
 * Keeps the saved-item tree in treeViewSelection in step with what AssetService stores for saved
 * maps, workspaces, selections, queries, query sets, graphs and reports. Every category hangs
 * under a root node found by its key, such as "SavedMap" or "SavedQuery". The Update methods clear
 * that root and refill it from the service. The Add methods append one node, placing it under a
 * tag folder node (image 65, key "ATTAG_<category>_<tag>") when the item has a tag. The Remove
 * methods delete the stored data through the service, or the JSON file for selections, and detach
 * the node. Queries nest through their Parent names, and the save-selection drop-down lists the
 * saved selection names after a "-----" separator.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using System.IO;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Internal.Mapping;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using CyneTra.ArcGISNative;
using CyneTra.Core;
using Newtonsoft.Json;
using Threading = System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace CyneTra.AssetModule
{
    public partial class DocWinData : UserControl, IScenarioActivationHost
    {
        #region Update Categories

        /// <summary>
        /// Rebuilds the saved-map branch. Children are cleared before the service check, so with no
        /// service instance the category is left empty rather than stale. Leaf nodes use the item
        /// Name as key and image index 9.
        /// </summary>
        private void UpdateSavedMapItems(TreeNode pNode)
        {
            if (pNode == null) return;

            pNode.Nodes.Clear();
            if (AssetService.GetInstance() == null) return;

            string[]? sFiles = AssetService.GetInstance().GetSavedMapFiles();
            var pInfos = AssetService.GetInstance().GetSavedItemInfos(sFiles);

            // An empty or missing result leaves the cleared category with no children.
            if (pInfos == null || pInfos.Count < 1) return;

            // Orders tagged items first, then by tag and name. The descending bool sort puts true
            // (has a tag) before false. For example, items (X, tag ""), (M, tag "B") and (K, tag
            // "A") come out K, M, X. Tag folders are therefore created alphabetically, ahead of
            // the untagged leaves.
            var pSorted = pInfos
                .OrderByDescending(p => !string.IsNullOrEmpty(p.Tag))
                .ThenBy(p => p.Tag)
                .ThenBy(p => p.Name);

            foreach (var p in pSorted)
            {
                if (!string.IsNullOrEmpty(p.Tag))
                {
                    // Reuses the folder made by an earlier item with the same tag, so each tag
                    // gets one folder node however many items share it.
                    TreeNode? pParent = GetTagNode(pNode, p.Tag);
                    if (pParent == null)
                        pParent = pNode.Nodes.Add("ATTAG_SavedMap_" + p.Tag, p.Tag, 65, 65);

                    // Display text is the name, plus ", comment" when the comment isn't blank. For
                    // example, Name "Pipes" and Comment "north" give "Pipes, north", while the key
                    // stays "Pipes" for later lookups and removal.
                    pParent.Nodes.Add(p.Name, p.Name + (string.IsNullOrWhiteSpace(p.Comment) ? "" : ", " + p.Comment), 9, 9);
                }
                else
                {
                    pNode.Nodes.Add(p.Name, p.Name + (string.IsNullOrWhiteSpace(p.Comment) ? "" : ", " + p.Comment), 9, 9);
                }
            }
        }

        /// <summary>
        /// Public entry point. It does nothing when the tree has no "SavedWorkspace" root.
        /// </summary>
        public void UpdateSavedWorkspaceItems()
        {
            TreeNode? pCategoryNode = treeViewSelection.Nodes["SavedWorkspace"];

            if (pCategoryNode == null) return;

            UpdateSavedWorkspaceItems(pCategoryNode);
        }

        /// <summary>
        /// Same rebuild as the saved-map version. The difference is that leaves use the image key
        /// "SavedWorkspace" instead of an index, while tag folders still use index 65.
        /// </summary>
        private void UpdateSavedWorkspaceItems(TreeNode pNode)
        {
            if (pNode == null)
                return;

            pNode.Nodes.Clear();
            if (AssetService.GetInstance() == null)
                return;

            string[]? sWorkspaceFiles = AssetService.GetInstance().GetSavedWorkspaceFiles();
            List<SavedItemInfo>? pInfos = AssetService.GetInstance().GetSavedItemInfos(sWorkspaceFiles);
            if (pInfos == null || pInfos.Count < 1)
                return;

            var sortedInfos = pInfos
                .OrderByDescending(item => !string.IsNullOrEmpty(item.Tag))
                .ThenBy(item => item.Tag)
                .ThenBy(item => item.Name);

            foreach (var item in sortedInfos)
            {
                // Text is built once per item and shared by the tagged and untagged branches.
                string sNodeText = item.Name + (string.IsNullOrWhiteSpace(item.Comment) ? string.Empty : ", " + item.Comment);
                if (string.IsNullOrEmpty(item.Tag))
                {
                    pNode.Nodes.Add(item.Name, sNodeText, "SavedWorkspace", "SavedWorkspace");
                }
                else
                {
                    TreeNode? pTagNode = GetTagNode(pNode, item.Tag);
                    if (pTagNode == null)
                        pTagNode = pNode.Nodes.Add("ATTAG_SavedWorkspace_" + item.Tag, item.Tag, 65, 65);

                    pTagNode.Nodes.Add(item.Name, sNodeText, "SavedWorkspace", "SavedWorkspace");
                }
            }
        }

        #endregion Update Categories

        /// <summary>
        /// Appends one saved selection to both the tree (image 21) and the save button's drop-down.
        /// The drop-down lets the user pick the name later to overwrite it.
        /// </summary>
        private void AddSelectionItem(SelectionInfo pDataInfo)
        {
            TreeNode? pCategory = this.treeViewSelection.Nodes["SavedSelection"];
            if (pCategory == null) return;

            // Checked before the node is added, so the separator goes into the drop-down only when
            // this is the first saved selection in the category.
            if (pCategory.Nodes.Count < 1)
                btnSaveSelection.DropDownItems.Add("-----");

            btnSaveSelection.DropDownItems.Add(pDataInfo.Name);

            if (string.IsNullOrEmpty(pDataInfo.Tag))
                pCategory.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 21, 21);
            else
            {
                TreeNode? pNode = GetTagNode(pCategory, pDataInfo.Tag);
                if (pNode == null)
                    pNode = pCategory.Nodes.Add("ATTAG_SavedSelection_" + pDataInfo.Tag, pDataInfo.Tag, 65, 65);
                pNode.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 21, 21);
            }

            // Records the creation in the selection log area once the UI has been updated.
            Logger.AddLog(LogArea.Selection, LogAction.Save, "Saved Selection", pDataInfo.Name, "Create Saved Selection data.");
        }

        /// <summary>
        /// Depth-first, pre-order search that returns the first node whose Name equals nodeName
        /// exactly, including startNode itself. It returns null when nothing in the subtree
        /// matches. For example, searching root R with children A and B (B holding C) for "C"
        /// visits R, A, B, then C.
        /// </summary>
        private TreeNode? GetTreeNode(TreeNode startNode, string nodeName)
        {
            if (startNode.Name == nodeName)
            {
                return startNode;
            }
            else
            {
                foreach (TreeNode node in startNode.Nodes)
                {
                    TreeNode? targetNode = GetTreeNode(node, nodeName);
                    if (targetNode != null)
                    {
                        return targetNode;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Stores a new query and refreshes the query tree. When Parent is set, the parent must
        /// already exist somewhere under the SavedQuery root; if it doesn't, the user is told and
        /// nothing is saved.
        /// </summary>
        private void AddQueryItem(QueryInfo pQueryInfo)
        {
            TreeNode? pCategory = this.treeViewSelection.Nodes["SavedQuery"];
            if (pCategory == null) return;
            if (!string.IsNullOrEmpty(pQueryInfo.Parent))
            {
                // The found node is used only as an existence check, because the tree is refreshed
                // as a whole after saving.
                pCategory = GetTreeNode(pCategory, pQueryInfo.Parent);
                if (pCategory == null)
                {
                    ServiceModule.ShowMsg($"Could not find Saved Query {pQueryInfo.Parent}", MessageCategory.NCardGrid);
                    return; //还找不到父级的分组；
                }
            }
            // Reads the full stored list, appends the new query and writes the whole list back.
            // The tree is refreshed only when the save reports success.
            List<QueryInfo>? pList = AssetService.GetInstance()!.GetQueryInfos();
            if (pList == null) return;
            pList.Add(pQueryInfo);
            if (AssetService.GetInstance()!.SaveQueryInfoToDB(pList))
                RefreshSavedQueryTree();
        }

        /// <summary>
        /// Persists first and adds the node (image 68) only if SaveQuerySetInfoToDB returns true,
        /// so a failed save leaves the tree unchanged.
        /// </summary>
        public void AddQuerySetItem(QuerySetInfo pDataInfo)
        {
            TreeNode? pCategory = this.treeViewSelection.Nodes["SavedQuerySet"];
            if (pCategory == null) return;

            List<QuerySetInfo>? pList = AssetService.GetInstance()!.GetQuerySetInfos();
            if (pList == null) return;
            pList.Add(pDataInfo);
            if (AssetService.GetInstance()!.SaveQuerySetInfoToDB(pList))
            {
                if (string.IsNullOrEmpty(pDataInfo.Tag))
                    pCategory.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 68, 68);
                else
                {
                    TreeNode? pNode = GetTagNode(pCategory, pDataInfo.Tag);
                    if (pNode == null)
                        pNode = pCategory.Nodes.Add("ATTAG_SavedQuerySet_" + pDataInfo.Tag, pDataInfo.Tag, 65, 65);
                    pNode.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 68, 68);
                }
            }
        }

        /// <summary>
        /// Adds a graph node (image 45) and logs it. It does not call the service, so it only
        /// reflects data stored by its caller.
        /// </summary>
        public void AddGraphItem(GraphInfo pDataInfo)
        {
            TreeNode? pCategory = this.treeViewSelection.Nodes["SavedGraph"];
            if (pCategory == null) return;

            if (string.IsNullOrEmpty(pDataInfo.Tag))
                pCategory.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 45, 45);
            else
            {
                TreeNode? pNode = GetTagNode(pCategory, pDataInfo.Tag);
                if (pNode == null)
                    pNode = pCategory.Nodes.Add("ATTAG_SavedGraph_" + pDataInfo.Tag, pDataInfo.Tag, 65, 65);

                pNode.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 45, 45);
            }
                
            Logger.AddLog(LogArea.Graph, LogAction.Save, "Saved Graph", pDataInfo.Name, "Create Saved Graph data.");
        }

        /// <summary>
        /// Public wrapper that rebuilds the graph branch if the "SavedGraph" root exists.
        /// </summary>
        public void UpdateGraphItems()
        {
            TreeNode? pNordeGropGraph = this.treeViewSelection.Nodes["SavedGraph"];
            if (pNordeGropGraph == null) return;
            UpdateSavedGraphItems(pNordeGropGraph);
        }

        /// <summary>
        /// Adds a report node with image 5, tagged or untagged, then logs it. Like the graph
        /// version, it writes nothing to storage.
        /// </summary>
        public void AddReportItem(ReportInfo pDataInfo)
        {
            TreeNode? pCategory = this.treeViewSelection.Nodes["SavedReport"];
            if (pCategory == null) return;

            if (string.IsNullOrEmpty(pDataInfo.Tag))
                pCategory.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 5, 5);
            else
            {
                TreeNode? pNode = GetTagNode(pCategory, pDataInfo.Tag);
                if (pNode == null)
                    pNode = pCategory.Nodes.Add("ATTAG_SavedReport_" + pDataInfo.Tag, pDataInfo.Tag, 65, 65);
                pNode.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 5, 5);
            }

            Logger.AddLog(LogArea.Report, LogAction.Save, "Saved Report", pDataInfo.Name, "Create Saved Report data.");
        }

        /// <summary>
        /// Uses image 9 and the same folder key pattern as UpdateSavedMapItems, so a node added
        /// here matches one produced by a rebuild.
        /// </summary>
        public void AddSavedMapItem(MapDisplayInfo pDataInfo)
        {
            TreeNode? pCategory = this.treeViewSelection.Nodes["SavedMap"];
            if (pCategory == null) return;

            if (string.IsNullOrEmpty(pDataInfo.Tag))
                pCategory.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 9, 9);
            else
            {
                TreeNode? pNode = GetTagNode(pCategory, pDataInfo.Tag);
                if (pNode == null)
                    pNode = pCategory.Nodes.Add("ATTAG_SavedMap_" + pDataInfo.Tag, pDataInfo.Tag, 65, 65);

                pNode.Nodes.Add(pDataInfo.Name, pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? "" : ", " + pDataInfo.Comment), 9, 9);
            }

            Logger.AddLog(LogArea.Map, LogAction.Save, "Saved Map", pDataInfo.Name, "Create Saved Map data.");
        }

        /// <summary>
        /// Also returns on a null info, and builds leaf text the same way as the workspace rebuild,
        /// using the "SavedWorkspace" image key.
        /// </summary>
        public void AddSavedWorkspaceItem(GraphWorkspaceInfo pDataInfo)
        {
            TreeNode? pCategory = treeViewSelection.Nodes["SavedWorkspace"];
            if (pCategory == null || pDataInfo == null) return;

            string sNodeText = pDataInfo.Name + (string.IsNullOrWhiteSpace(pDataInfo.Comment) ? string.Empty : ", " + pDataInfo.Comment);
            if (string.IsNullOrEmpty(pDataInfo.Tag))
            {
                pCategory.Nodes.Add(pDataInfo.Name, sNodeText, "SavedWorkspace", "SavedWorkspace");
            }
            else
            {
                TreeNode? pTagNode = GetTagNode(pCategory, pDataInfo.Tag);
                if (pTagNode == null)
                    pTagNode = pCategory.Nodes.Add("ATTAG_SavedWorkspace_" + pDataInfo.Tag, pDataInfo.Tag, 65, 65);
                pTagNode.Nodes.Add(pDataInfo.Name, sNodeText, "SavedWorkspace", "SavedWorkspace");
            }
        }

        #region Remove

        /// <summary>
        /// The node key is the selection name and also the file name, so the file is "&lt;asset
        /// data path&gt;\Selection\&lt;name&gt;.json".
        /// </summary>
        private void RemoveSelectionItem(TreeNode pNode)
        {
            string? sName = pNode.Name;
            if (string.IsNullOrEmpty(sName)) return;
            TreeNode? pCategory = this.treeViewSelection.Nodes["SavedSelection"];
            if (pCategory == null) return;

            string? sPath = AssetService.GetInstance()!.GetAssetDataPath(true) + @"\Selection\" + sName + ".json";

            if (File.Exists(sPath))
            {
                // Delete failures are swallowed, so the node and drop-down entry are removed even
                // if the file stays on disk.
                try
                {
                    File.Delete(sPath);
                }
                catch
                {
                }
            }

            pCategory.Nodes.Remove(pNode);

            // Matches the drop-down text case-insensitively. The break is needed because removing
            // from DropDownItems while the foreach continues would invalidate the enumerator.
            foreach (ToolStripItem pItem in this.btnSaveSelection.DropDownItems)
            {
                if (pItem.Text.ToUpper() == sName.ToUpper())
                {
                    this.btnSaveSelection.DropDownItems.Remove(pItem);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the node and all its descendants in pre-order. For example, A with child B, and
        /// B with child C, gives [A, B, C].
        /// </summary>
        private List<TreeNode> GetAllNodes(TreeNode root)
        {
            List<TreeNode> allNodes = new();
            allNodes.Add(root);

            foreach (TreeNode child in root.Nodes)
            {
                allNodes.AddRange(GetAllNodes(child));
            }

            return allNodes;
        }

        /// <summary>
        /// Deleting a query also deletes every query nested under it in the tree. Each node name is
        /// matched case-insensitively against the stored list.
        /// </summary>
        private void RemoveQueryItem(TreeNode pNode)
        {
            string? sName = pNode.Name;
            if (string.IsNullOrEmpty(sName))
                return;

            TreeNode? pCategory = this.treeViewSelection.Nodes["SavedQuery"];
            if (pCategory == null) 
                return;

            List<QueryInfo>? pList = AssetService.GetInstance()!.GetQueryInfos();
            if (pList == null) 
                return;

            List<TreeNode> allPotentialDelete = GetAllNodes(pNode);
            foreach (var pBranch in allPotentialDelete)
            {
                // Only the first stored query with a matching name is removed per node, and node
                // names with no stored query are skipped.
                QueryInfo? pDelQuery = pList.FirstOrDefault(p => p.Name.ToUpper() == pBranch.Name.ToUpper());
                if (pDelQuery == null)
                    continue;
                pList.Remove(pDelQuery);
            }
            // Detaches the whole subtree at once. The updated list is then written back, and the
            // save result isn't checked.
            pNode.Remove();

            AssetService.GetInstance()!.SaveQueryInfoToDB(pList);
        }

        /// <summary>
        /// Removes a query set only when a stored entry matches the node name case-insensitively.
        /// Otherwise it returns before touching the tree or storage.
        /// </summary>
        private void RemoveQuerySetItem(TreeNode pNode)
        {
            string? sName = pNode.Name;
            if (string.IsNullOrEmpty(sName)) return;
            TreeNode? pCategory = this.treeViewSelection.Nodes["SavedQuerySet"];
            if (pCategory == null) return;

            List<QuerySetInfo>? pList = AssetService.GetInstance()!.GetQuerySetInfos();
            if (pList == null) return;

            QuerySetInfo? pDelInfo = pList.FirstOrDefault(p => p.Name.ToUpper() == sName.ToUpper());
            if (pDelInfo == null) return;
            pList.Remove(pDelInfo);

            this.treeViewSelection.Nodes.Remove(pNode);
            AssetService.GetInstance()!.SaveQuerySetInfoToDB(pList);
        }

        /// <summary>
        /// Same pattern for graphs: find a match by name ignoring case, drop it from the list,
        /// remove the node, and save the reduced list.
        /// </summary>
        private void RemoveGraphItem(TreeNode pNode)
        {
            string? sName = pNode.Name;
            if (string.IsNullOrEmpty(sName)) return;
            TreeNode? pCategory = this.treeViewSelection.Nodes["SavedGraph"];
            if (pCategory == null) return;

            List<GraphInfo>? pList = AssetService.GetInstance()!.GetGraphInfos();
            if (pList == null) return;

            GraphInfo? pDelInfo = pList.FirstOrDefault(p => p.Name.ToUpper() == sName.ToUpper());
            if (pDelInfo == null) return;
            pList.Remove(pDelInfo);

            pCategory.Nodes.Remove(pNode);
            AssetService.GetInstance()!.SaveGraphInfoToDB(pList);
        }

        /// <summary>
        /// Confirms a saved report exists under this name before removing the node, then asks the
        /// service to delete it by name.
        /// </summary>
        private void RemoveReportItem(TreeNode pNode)
        {
            string? sName = pNode.Name;
            if (string.IsNullOrEmpty(sName)) return;
            TreeNode? pCategory = this.treeViewSelection.Nodes["SavedReport"];
            if (pCategory == null) return;

            // A null result means no stored report, so the node is left in place.
            var pSavedInfo = AssetService.GetInstance()!.GetSavedReportInfo(sName);
            if (pSavedInfo == null) return;

            pCategory.Nodes.Remove(pNode);
            AssetService.GetInstance()!.DeleteSavedReport(sName);
        }

        /// <summary>
        /// Mirrors the report removal for saved maps, keyed by the node name.
        /// </summary>
        private void RemoveSavedMapItem(TreeNode pNode)
        {
            string? sName = pNode.Name;
            if (string.IsNullOrEmpty(sName)) return;
            TreeNode? pCategory = this.treeViewSelection.Nodes["SavedMap"];
            if (pCategory == null) return;

            var pSavedInfo = AssetService.GetInstance()!.GetSavedMapInfo(sName);
            if (pSavedInfo == null) return;

            pCategory.Nodes.Remove(pNode);
            AssetService.GetInstance()!.DeleteSavedMap(sName);
        }

        /// <summary>
        /// The null-conditional read lets a null node fall out at the empty-name check.
        /// </summary>
        private void RemoveSavedWorkspaceItem(TreeNode pNode)
        {
            string? sName = pNode?.Name;
            if (string.IsNullOrEmpty(sName)) return;
            TreeNode? pCategory = treeViewSelection.Nodes["SavedWorkspace"];
            if (pCategory == null || AssetService.GetInstance()!.GetSavedWorkspaceInfo(sName) == null) return;

            // pNode cannot be null here because sName was read from it and found non-empty. The
            // node is detached from whatever parent holds it, including a tag folder.
            pNode!.Remove();
            AssetService.GetInstance()!.DeleteSavedWorkspace(sName);
        }

        #endregion Remove

        #region update search grid

        /// <summary>
        /// Adds one query node (image 22) and recurses into every stored query whose Parent equals
        /// this name, ignoring case. For example, with A (no parent), B (parent "a") and C (parent
        /// "B"), calling this for B under A produces A &gt; B &gt; C.
        /// </summary>
        private void AddBranchNodes(QueryInfo pQueryInfo, List<QueryInfo> pAllList, TreeNode pParentNode)
        {
            var sName = pQueryInfo.Name;
            if (string.IsNullOrEmpty(sName)) return;

            // The node key is the query name, which lets GetTreeNode and RemoveQueryItem find it
            // later.
            TreeNode? pNode = pParentNode.Nodes.Add(sName, pQueryInfo.GetDisplayText(true), 22, 22);

            List<QueryInfo>? pBranches = pAllList.Where(p => p.Parent != null && p.Parent.ToUpper() == sName.ToUpper()).ToList() as List<QueryInfo>;
            if (pBranches == null || pBranches.Count < 1) return;

            foreach (QueryInfo pBranch in pBranches)
                AddBranchNodes(pBranch, pAllList, pNode);
        }

        /// <summary>
        /// Rebuilds the query hierarchy. Roots are the queries with a null or empty Parent, and
        /// deeper levels come from AddBranchNodes. A query whose Parent names no stored query is
        /// reachable from no root and is not shown.
        /// </summary>
        private void UpdateQueryItems(TreeNode pNodeQuery)
        {
            if (pNodeQuery == null) return;

            pNodeQuery.Nodes.Clear();
            if (AssetService.GetInstance() == null) return;

            List<QueryInfo>? pList = AssetService.GetInstance()!.GetQueryInfos();
            if (pList == null) return;

            foreach (QueryInfo item in pList.Where(p => string.IsNullOrEmpty(p.Parent)))
            {
                TreeNode pNode = pNodeQuery.Nodes.Add(item.Name, item.GetDisplayText(true), 22, 22);


                // Children are found by case-insensitive name match, the same rule AddBranchNodes
                // uses at deeper levels.
                List<QueryInfo>? pBranches = pList.Where(p => p.Parent != null && p.Parent.ToUpper() == item.Name.ToUpper()).ToList() as List<QueryInfo>;
                if (pBranches == null || pBranches.Count <= 0)
                    continue;

                foreach (QueryInfo pBranch in pBranches)
                    AddBranchNodes(pBranch, pList, pNode);
            }

        }

        #endregion

        #region Queryset

        /// <summary>
        /// Public-facing wrapper that finds the "SavedQuerySet" root and rebuilds it.
        /// </summary>
        private void UpdateQuerySetItems()
        {
            TreeNode? pCategory = this.treeViewSelection.Nodes["SavedQuerySet"];
            if (pCategory == null) return;

            UpdateQuerySetItems(pCategory);
        }

        #endregion

        #region Graph

        /// <summary>
        /// Rebuilds query sets with image 68, using the same tagged-first ordering and tag folders
        /// as the other categories.
        /// </summary>
        private void UpdateQuerySetItems(TreeNode pNode)
        {
            if (pNode == null) return;

            pNode.Nodes.Clear();
            if (AssetService.GetInstance() == null) return;

            List<QuerySetInfo>? pList = AssetService.GetInstance()!.GetQuerySetInfos();
            if (pList == null || pList.Count < 1) return;

            // Tagged sets come first, ordered by tag and then by name, so folders appear
            // alphabetically before the untagged sets.
            IOrderedEnumerable<QuerySetInfo> pSorted = pList.OrderByDescending(p => !string.IsNullOrEmpty(p.Tag))
                .ThenBy(p => p.Tag)
                .ThenBy(p => p.Name);

            foreach (var p in pSorted)
            {
                if (!string.IsNullOrEmpty(p.Tag))
                {
                    TreeNode? pParent = GetTagNode(pNode, p.Tag);
                    if (pParent == null)
                        pParent = pNode.Nodes.Add("ATTAG_SavedQuerySet_" + p.Tag, p.Tag, 65, 65);
                    pParent.Nodes.Add(p.Name, p.Name + (string.IsNullOrWhiteSpace(p.Comment) ? "" : ", " + p.Comment), 68, 68);
                }
                else
                {
                    pNode.Nodes.Add(p.Name, p.Name + (string.IsNullOrWhiteSpace(p.Comment) ? "" : ", " + p.Comment), 68, 68);
                }
            }
        }

        /// <summary>
        /// Rebuilds graphs with image 45. There is no count check here, but an empty list simply
        /// leaves the cleared root empty.
        /// </summary>
        private void UpdateSavedGraphItems(TreeNode pNodeData)
        {
            if (pNodeData == null) return;

            pNodeData.Nodes.Clear();
            if (AssetService.GetInstance() == null) return;

            List<GraphInfo>? pList = AssetService.GetInstance()!.GetGraphInfos();
            if (pList == null) return;

            var pSorted = pList.OrderByDescending(p => !string.IsNullOrEmpty(p.Tag))
                .ThenBy(p => p.Tag)
                .ThenBy(p => p.Name);

            foreach (var p in pSorted)
            {
                if (!string.IsNullOrEmpty(p.Tag))
                {
                    TreeNode? pParent = GetTagNode(pNodeData, p.Tag);
                    if (pParent == null)
                        pParent = pNodeData.Nodes.Add("ATTAG_SavedGraph_" + p.Tag, p.Tag, 65, 65);
                    pParent.Nodes.Add(p.Name, p.Name + (string.IsNullOrWhiteSpace(p.Comment) ? "" : ", " + p.Comment), 45, 45);
                }
                else
                {
                    pNodeData.Nodes.Add(p.Name, p.Name + (string.IsNullOrWhiteSpace(p.Comment) ? "" : ", " + p.Comment), 45, 45);
                }
            }
        }


        #endregion

        #region Save Selection

        /// <summary>
        /// Handles picks from the save-selection drop-down. "New Selection ..." creates a new saved
        /// selection, the "-----" separator is ignored, and any other entry is treated as an
        /// existing selection name to overwrite.
        /// </summary>
        private async void btnSaveSelection_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e == null || e.ClickedItem == null || string.IsNullOrEmpty(e.ClickedItem.Text))
                return;

            string sText = e.ClickedItem.Text;
            if (string.IsNullOrEmpty(sText) || sText == "-----") return;

            TreeNode? pNodeSelection = this.treeViewSelection.Nodes["SavedSelection"];
            if (pNodeSelection == null) return;

            // Passed into the new SelectionInfo, so the selection records whether the asset
            // registration is water.
            bool bIsWater = AssetService.GetInstance().AssetRegInfo.IsWater();

            if (sText == "New Selection ...") //创建新的Selection
            {
                SelectionInfo pSelInfo = new(bIsWater);

                frmCreateSelection frm = new();
                // Init returning false means there is nothing to save.
                if (frm.Init(pSelInfo))
                {
                    frm.ShowDialog();
                    // m_bOK stays false when the dialog is dismissed without confirming, and
                    // nothing is written in that case.
                    if (!frm.m_bOK) return;

                    string? sPath = AssetService.GetInstance().GetSavedSelectionPath(true);
                    if (string.IsNullOrEmpty(sPath))
                        return;

                    bool bAddNew = true;
                    // Checked before saving, because the file will exist once SaveSelection runs.
                    // If the name was already taken, the category is refreshed instead of adding a
                    // second node and drop-down entry with the same name.
                    if (File.Exists(Path.Combine(sPath, pSelInfo.Name + ".json")))
                    {
                        bAddNew = false;
                    }

                    if (await AssetModule.SaveSelection(pSelInfo.Name, pSelInfo.Comment, pSelInfo.Tag))
                    {
                        if (bAddNew)
                            AddSelectionItem(pSelInfo);
                        else
                            UpdateSelectionItems(pNodeSelection);
                    }
                }
                else //没有选择就无法建立新的；
                    return;
            }
            else
            {
                // Both No and Cancel abort the overwrite.
                DialogResult pResult = MessageBox.Show("Are you sure you want to overwrite saved selection '" + sText + "'?", "Selection", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (pResult != DialogResult.Yes)
                    return;

                string sComment = "";
                string sTag = "";

                // Keeps the stored comment and tag when overwriting. If no info is found, the
                // selection is saved with empty ones.
                SelectionInfo? pSelectionInfo = AssetService.GetInstance().GetSelectionInfo(sText);
                if (pSelectionInfo != null)
                {
                    sComment = pSelectionInfo.Comment;
                    sTag = pSelectionInfo.Tag;
                }

                // The tree isn't touched here because the name is already listed, and the save
                // result is ignored.
                await AssetModule.SaveSelection(sText, sComment, sTag);
            }
        }
        #endregion

    }
}
