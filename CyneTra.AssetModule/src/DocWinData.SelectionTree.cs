/*
 * Drives the saved-items tree: double-clicking an item opens or runs it, right-clicking builds a
 * context menu, and the menu handlers create, edit, clone or run queries and query sets. Each item
 * belongs to a category given by the Name of its top-level ancestor, found by GetUtilmateParent,
 * such as "SavedQuery", "SavedGraph" or "SavedWorkspace". The item's own node Name is the key used
 * to look up its saved data. The right-click handler sets treeViewSelection.SelectedNode, and the
 * menu handlers then read it, so a menu action always targets the node that was last
 * right-clicked. Create and edit paths share one sequence: check the map with CanOpenQueryForm,
 * Init the form, show it modally, continue only when m_bOK is set, then store the result and mark
 * the ArcGIS Pro project dirty.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Exceptions;
using ArcGIS.Core.Data.UtilityNetwork.Trace;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using CsvHelper;
using DevExpress.XtraCharts;
using DevExpress.XtraLayout.Utils;
using DevExpress.XtraPrinting.Native;
using DevExpress.XtraTreeList;
using CyneTra.ArcGISNative;
using CyneTra.Application;
using CyneTra.AssetModule.Surge;
using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Water;
using CyneTra.Editor;
using Microsoft.VisualBasic.FileIO;
using Microsoft.Win32;
using Newtonsoft.Json;
using OfficeOpenXml;
using Path = System.IO.Path;
using Point = System.Drawing.Point;
using Process = System.Diagnostics.Process;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using MessageBox = System.Windows.Forms.MessageBox;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Authored Query Data: user can create his queries to select valve, hydrants, water pipes...
    /// </summary>
    public partial class DocWinData : UserControl, IScenarioActivationHost
    {
        /// <summary>
        /// Runs or opens a saved item according to its category. Category header nodes do nothing,
        /// because GetUtilmateParent returns null for a top-level node. Graphs pick a form by
        /// network type and GraphType, and a graph type with no matching branch does nothing.
        /// </summary>
        private async void treeViewSelection_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // A right-button double-click is ignored here; the right button is handled by
            // treeViewSelection_MouseUp, which shows the context menu.
            if (e.Button == MouseButtons.Right) return;

            if (e.Node == null) return;
            TreeNode pNode = e.Node;
            if (pNode == null) return;
            // Null means the clicked node is itself a category header, so only nodes below a
            // header get past this check.
            TreeNode pParenet = GetUtilmateParent(pNode);
            if (pParenet == null) return;

            // The node Name, not its displayed Text, is the lookup key for the saved item;
            // mnuEditQuery_Click can later change Text without changing Name.
            string sName = pNode.Name;
            if (string.IsNullOrEmpty(sName)) return;

            if (pParenet.Name == "SavedSelection")
            {
                // Resolves the selection through the saved-item service, passing null as the first
                // argument. A failed result or a null value ends the handler silently.
                SavedItems.SavedAssetItemResult<SelectionInfo> pSelectionResult = new SavedItems.SavedAssetItemService().ResolveSavedSelectionInfo(null, sName);
                if (!pSelectionResult.IsSuccess || pSelectionResult.Value == null) return;
                SelectionInfo pSelectionInfo = pSelectionResult.Value;

                // Unlike the query branches below, the current selection is not cleared here
                // first, whatever the combination method.
                await AssetModule.AddSelection(pSelectionInfo);
            }
            else if (pParenet.Name == "SavedQuery")
            {
                SavedItems.SavedAssetItemResult<QueryInfo> pQueryResult = new SavedItems.SavedAssetItemService().ResolveSavedQueryInfo(null, sName);
                if (!pQueryResult.IsSuccess || pQueryResult.Value == null) return;
                QueryInfo pQueryInfo = pQueryResult.Value;

                // In New combination mode the existing selection is cleared first, so the query's
                // result replaces it. In the other modes the existing selection is kept for
                // RunSelection to work with.
                if (EffectiveSelectionCombinationMethod() == SelectionCombinationMethod.New)
                {
                    // The clear button's handler is called directly with null sender and args.
                    btnClearSelection_Click(null, null);
                }

                await AssetModule.RunSelection(pQueryInfo);
            }
            else if (pParenet.Name == "SavedQuerySet")
            {
                // Query sets are looked up by name through AssetService, not through the
                // saved-item service used for selections and queries.
                QuerySetInfo pQuerySetInfo = AssetService.GetInstance().GetQuerySetInfo(sName);
                if (pQuerySetInfo == null) return;

                if (EffectiveSelectionCombinationMethod() == SelectionCombinationMethod.New)
                {
                    btnClearSelection_Click(null, null);
                }

                await AssetModule.RunSelection(pQuerySetInfo);
            }
            else if (pParenet.Name == "SavedGraph")
            {
                GraphInfo pGraphInfo = AssetService.GetInstance().GetGraphInfo(sName);
                if (pGraphInfo == null) return;

                // The network type comes from the registration info. Without it, no graph form can
                // be chosen, so the handler stops.
                AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
                if (pRegInfo == null) return;

                // Water networks use the asset graph forms; every other network type goes to the
                // SWMM forms in the else branch.
                if (pRegInfo.IsWater())
                {
                    if (pGraphInfo.GraphType == GraphType.Time)
                    {
                        // Each graph branch follows the same pattern. Build the form and Init it
                        // with the graph info. On success, hand the form to
                        // GraphWorkspaceService.OpenGraph; on failure, dispose it here, since
                        // nothing else holds it.
                        frmAssetGraph frm = new frmAssetGraph();
                        if (frm.Init(pGraphInfo))
                        {
                            GraphWorkspaceService.OpenGraph(frm, pGraphInfo);
                        }
                        else
                        {
                            frm.Dispose();
                        }
                    }
                    else if (pGraphInfo.GraphType == GraphType.Scatter)
                    {
                        frmAssetScatterGraph frm = new frmAssetScatterGraph();
                        if (frm.Init(pGraphInfo))
                        {
                            GraphWorkspaceService.OpenGraph(frm, pGraphInfo);
                        }
                        else
                        {
                            frm.Dispose();
                        }
                    }
                    else if (pGraphInfo.GraphType == GraphType.Multiple)
                    {
                        frmAssetGraphMultiple frm = new frmAssetGraphMultiple();
                        // Multiple, profile and surge-profile forms initialise asynchronously, and
                        // the handler awaits them before deciding between open and dispose.
                        if (await frm.InitAsync(pGraphInfo))
                        {
                            GraphWorkspaceService.OpenGraph(frm, pGraphInfo);
                        }
                        else
                        {
                            frm.Dispose();
                        }
                    }
                    else if (pGraphInfo.GraphType == GraphType.TimeProfile)
                    {
                        frmAssetGraphProfile frm = new frmAssetGraphProfile();
                        if (await frm.InitAsync(pGraphInfo))
                        {
                            GraphWorkspaceService.OpenGraph(frm, pGraphInfo);
                        }
                        else
                        {
                            frm.Dispose();
                        }
                    }
                    else if (pGraphInfo.GraphType == GraphType.Surge)
                    {
                        //Surge
                        frmSurgeGraph frm = new frmSurgeGraph();
                        if (frm.Init(pGraphInfo))
                        {
                            GraphWorkspaceService.OpenGraph(frm, pGraphInfo);
                        }
                        else
                        {
                            frm.Dispose();
                        }
                    }
                    else if (pGraphInfo.GraphType == GraphType.SurgeProfile)
                    {
                        //Profile graph for surge
                        frmSurgeGraphProfile frm = new frmSurgeGraphProfile();
                        if (await frm.InitAsync(pGraphInfo))
                        {
                            GraphWorkspaceService.OpenGraph(frm, pGraphInfo);
                        }
                        else
                        {
                            frm.Dispose();
                        }
                    }
                    else if (pGraphInfo.GraphType == GraphType.SurgeMultiple)
                    {
                        frmSurgeGraphMultiple frm = new frmSurgeGraphMultiple();
                        if (await frm.InitAsync(pGraphInfo))
                        {
                            GraphWorkspaceService.OpenGraph(frm, pGraphInfo);
                        }
                        else
                        {
                            frm.Dispose();
                        }
                    }
                    else if (pGraphInfo.GraphType == GraphType.EnergyEff)
                    {
                        frmPumpGraphEfficiency frm = new frmPumpGraphEfficiency();
                        if (frm.Init(pGraphInfo))
                        {
                            GraphWorkspaceService.OpenGraph(frm, pGraphInfo);
                        }
                        else
                        {
                            frm.Dispose();
                        }
                    }
                }
                else
                {
                    // Non-water branch: Time, Scatter, Multiple, TimeProfile and EnergyEff use
                    // SWMM-specific forms. The two SWMM surge types are sent as model commands
                    // instead.
                    if (pGraphInfo.GraphType == GraphType.Time)
                    {
                        SWMM.frmAssetSWMMGraph frm = new SWMM.frmAssetSWMMGraph();
                        if (frm.Init(pGraphInfo))
                        {
                            GraphWorkspaceService.OpenGraph(frm, pGraphInfo);
                        }
                        else
                        {
                            frm.Dispose();
                        }
                    }
                    else if (pGraphInfo.GraphType == GraphType.Scatter)
                    {
                        SWMM.frmAssetSWMMScatterGraph frm = new SWMM.frmAssetSWMMScatterGraph();
                        if (frm.Init(pGraphInfo))
                        {
                            GraphWorkspaceService.OpenGraph(frm, pGraphInfo);
                        }
                        else
                        {
                            frm.Dispose();
                        }
                    }
                    else if (pGraphInfo.GraphType == GraphType.Multiple)
                    {
                        SWMM.frmAssetSWMMGraphMultiple frm = new SWMM.frmAssetSWMMGraphMultiple();
                        if (await frm.InitAsync(pGraphInfo))
                        {
                            GraphWorkspaceService.OpenGraph(frm, pGraphInfo);
                        }
                        else
                        {
                            frm.Dispose();
                        }
                    }
                    else if (pGraphInfo.GraphType == GraphType.TimeProfile)
                    {
                        frmAssetSWMMGraphProfile frm = new frmAssetSWMMGraphProfile();
                        if (await frm.InitAsync(pGraphInfo))
                        {
                            GraphWorkspaceService.OpenGraph(frm, pGraphInfo);
                        }
                        else
                        {
                            frm.Dispose();
                        }
                    }
                    else if (pGraphInfo.GraphType == GraphType.SWMMSurge)
                    {
                        // No form is built here; ModelService receives the graph info as the
                        // command's DataObject and handles the display.
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.ShowSWMMSurgeGraph, DataObject = pGraphInfo });
                    }
                    else if (pGraphInfo.GraphType == GraphType.SWMMSurgeProfile)
                    {
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.ShowSWMMSurgeProfile, DataObject = pGraphInfo });
                    }
                    else if (pGraphInfo.GraphType == GraphType.EnergyEff)
                    {
                        SWMM.frmSWMMPumpOperations frm = new SWMM.frmSWMMPumpOperations();
                        if (frm.Init(pGraphInfo))
                        {
                            GraphWorkspaceService.OpenGraph(frm, pGraphInfo);
                        }
                        else
                        {
                            frm.Dispose();
                        }
                    }
                }
            }
            else if (pParenet.Name == "SavedReport")
            {
                ReportInfo pReportInfo = AssetService.GetInstance().GetSavedReportInfo(sName);
                if (pReportInfo == null) return;

                // The report path also stops when no registration info is loaded.
                AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
                if (pRegInfo == null) return;

                // The report's stored selection is added and awaited before the load command, so
                // the selection is in place when the report loads.
                if (pReportInfo.SelectionInfo != null)
                {
                    await AssetModule.AddSelection(
                        pReportInfo.SelectionInfo);
                }
                // The report is loaded through a model command that carries both the report's
                // asset type and the report itself.
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.LoadReport, AssetType = pReportInfo.AssetType, DataObject = pReportInfo });
            }
            else if (pParenet.Name == "SavedMap")
            {
                MapDisplayInfo pDataInfo = AssetService.GetInstance().GetSavedMapInfo(sName);
                if (pDataInfo == null) return;

                // The wait cursor covers the awaited map-display build and is reset once the await
                // completes.
                UseWaitCursor = true;
                await MapDisplayUtl.CreateDigitalTwinMapDisplay(pDataInfo);
                UseWaitCursor = false;
            }
            else if (pParenet.Name == "SavedWorkspace")
            {
                GraphWorkspaceInfo workspaceInfo =
                    AssetService.GetInstance().GetSavedWorkspaceInfo(sName);

                if (workspaceInfo == null) return;

                // The try/finally resets the wait cursor even when opening the saved workspace
                // throws.
                UseWaitCursor = true;
                try
                {
                    await GraphWorkspaceService.OpenSavedWorkspaceAsync(workspaceInfo);
                }
                finally
                {
                    UseWaitCursor = false;
                }
            }
        }

        /// <summary>
        /// Returns the top-level ancestor by walking Parent links, or null when the node is null or
        /// is itself top-level. Example: for item "Q1" in folder "F" under "SavedQuery", the loop
        /// climbs F and then SavedQuery, which has no parent, and returns SavedQuery. For
        /// SavedQuery itself the result is null, which the callers treat as "this is a category
        /// header".
        /// </summary>
        private TreeNode GetUtilmateParent(TreeNode node)
        {
            if (node == null)
            {
                return null;
            }
            // Top-level nodes return null here rather than themselves. Callers rely on this to
            // tell headers apart from items.
            if (node.Parent == null) return null;

            TreeNode pEnd = node.Parent;
            while (pEnd.Parent != null)
            {
                pEnd = pEnd.Parent;
            }

            return pEnd;
        }

        private void treeViewSelection_MouseUp(object sender, MouseEventArgs e)
        {
            // Only the right button opens the menu; double-clicks are handled by
            // treeViewSelection_NodeMouseDoubleClick.
            if (e.Button != MouseButtons.Right) return;

            Point loc = new Point(e.X, e.Y);
            // The hit test uses tree-relative coordinates. Right-clicking empty space finds no
            // node, and no menu is shown.
            TreeNode pNode = treeViewSelection.GetNodeAt(loc);
            if (pNode == null) return;

            //Select the node the user has clicked.
            //The node appears selected until the menu is displayed on the screen.
            treeViewSelection.SelectedNode = pNode;
            // From here, a null root means the clicked node is a category header, and a non-null
            // root gives the category of an item node.
            TreeNode pParenet = GetUtilmateParent(pNode);

            if (pParenet == null)
            {
                // Header menu: New appears on the workspace, query and query-set headers. The
                // workspace entry has a different caption and AccessibleName from the query
                // entries.
                bool bSavedWorkspace = pNode.Name == "SavedWorkspace";
                mnuNewQuery.Visible = (
                    bSavedWorkspace
                    || pNode.Name == "SavedQuery"
                    || pNode.Name == "SavedQuerySet");
                mnuNewQuery.Text = bSavedWorkspace ? "New" : "New ...";
                mnuNewQuery.AccessibleName = bSavedWorkspace
                    ? "SavedWorkspaceNewMenuItem"
                    : "SavedQueryNewMenuItem";
                mnuEditQuery.Visible = pNode.Name == "SavedQuery";
                // Clone and Delete are hidden on headers, because mnuCloneQuery_Click needs an
                // existing item to copy.
                mnuCloneQuery.Visible = false;
                mnuExecuteBranch.Visible = pNode.Name == "SavedQuery";
                mnuSeparator.Visible = pNode.Name == "SavedQuery" || pNode.Name == "SavedQuerySet";
                mnuDelete.Visible = false;
            }
            else
            {
                // Item menu: New, Edit and Clone appear for query and query-set items, Execute
                // Branch only for query items, and Delete for an item in any category.
                mnuNewQuery.Visible = pParenet.Name == "SavedQuery" || pParenet.Name == "SavedQuerySet";
                // Caption and AccessibleName are reset here because the header branch may have
                // left the workspace values in place from an earlier right-click.
                mnuNewQuery.Text = "New ...";
                mnuNewQuery.AccessibleName = "SavedQueryNewMenuItem";
                mnuEditQuery.Visible = pParenet.Name == "SavedQuery" || pParenet.Name == "SavedQuerySet";
                mnuCloneQuery.Visible = pParenet.Name == "SavedQuery" || pParenet.Name == "SavedQuerySet";
                mnuExecuteBranch.Visible = pParenet.Name == "SavedQuery";
                mnuSeparator.Visible = pParenet.Name == "SavedQuery" || pParenet.Name == "SavedQuerySet";
                mnuDelete.Visible = true;
            }

            // The click point is converted from tree coordinates to screen coordinates and then to
            // this control's coordinates, because the menu is shown relative to this control.
            Point Pnt = treeViewSelection.PointToScreen(loc);
            Point pPnt = PointToClient(Pnt);
            contextMenuQuery.Show(this, pPnt);
        }

        /// <summary>
        /// Returns the selected node's Name when it is an item under SavedQuery, and "" otherwise.
        /// A new query is therefore parented to the query item that was right-clicked. Example:
        /// choosing New on item "Q1" gives Parent "Q1", while choosing it on the SavedQuery header
        /// gives "".
        /// </summary>
        private string GetParentQueryID()
        {
            TreeNode pSelected = treeViewSelection.SelectedNode;
            if (pSelected == null) return "";

            TreeNode pParenet = GetUtilmateParent(pSelected);
            if (pParenet == null) return "";

            string sName = pSelected.Name;
            if (string.IsNullOrEmpty(sName)) return "";

            if (pParenet.Name != "SavedQuery") return "";

            return sName;
        }

        /// <summary>
        /// Opening a query form requires an active map, plus the layer or table the query reads
        /// from, loaded in that map. If either is missing, it warns and returns false, and the
        /// caller then skips the form. Data source types not listed below pass once a map exists.
        /// </summary>
        private bool CanOpenQueryForm(QueryInfo pQueryInfo)
        {
            if (pQueryInfo == null) return false;

            // With no active map view there is no layer name to report, so the warning shows only
            // the general text.
            Map pMap = MapView.Active?.Map;
            if (pMap == null)
            {
                ShowQueryMapNotReadyWarning();
                return false;
            }

            // For LayerOrTable queries the layer name comes from the registration's layer mapping
            // for the query's asset type. A missing mapping, an empty name, or no FeatureLayer of
            // that name in the map all fail the check.
            if (pQueryInfo.DataSourceType == DataSourceType.LayerOrTable)
            {
                AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
                LayerMappingInfo pLayerInfo = pRegInfo?.LayerMappingInfo(pQueryInfo.AssetType);
                string sLayer = pLayerInfo?.LayerName;
                // FindLayers is called with recursion on, so a feature layer nested in a group
                // layer also counts as present.
                if (string.IsNullOrEmpty(sLayer) || !pMap.FindLayers(sLayer, true).OfType<FeatureLayer>().Any())
                {
                    ShowQueryMapNotReadyWarning(sLayer);
                    return false;
                }
            }
            else if (pQueryInfo.DataSourceType == DataSourceType.AquaTwinLayer)
            {
                // An empty LayerName passes this check; only a named layer that is not loaded as a
                // FeatureLayer fails it.
                if (!string.IsNullOrEmpty(pQueryInfo.LayerName) && !pMap.FindLayers(pQueryInfo.LayerName, true).OfType<FeatureLayer>().Any())
                {
                    ShowQueryMapNotReadyWarning(pQueryInfo.LayerName);
                    return false;
                }
            }
            else if (pQueryInfo.DataSourceType == DataSourceType.AquaTwinTable)
            {
                // Table sources are checked against the map's standalone tables rather than its
                // layers.
                if (!string.IsNullOrEmpty(pQueryInfo.LayerName) && !pMap.FindStandaloneTables(pQueryInfo.LayerName).Any())
                {
                    ShowQueryMapNotReadyWarning(pQueryInfo.LayerName);
                    return false;
                }
            }

            return true;
        }

        private void ShowQueryMapNotReadyWarning(string sLayer = "")
        {
            string sMsg = "ArcGIS Pro is still loading the map and AquaTwin layers. Please wait until the project is fully loaded, then open the query again.";
            // The layer or table name is appended after a blank line only when one is known.
            if (!string.IsNullOrEmpty(sLayer)) sMsg += Environment.NewLine + Environment.NewLine + "Waiting for layer/table: " + sLayer;
            MessageBox.Show(this, sMsg, "Saved Query", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Creates a new item in the category of the right-clicked node. The node's own Name is
        /// used when it is a header, and its root's Name when it is an item.
        /// </summary>
        private async void mnuNewQuery_Click(object sender, System.EventArgs e)
        {
            TreeNode pNode = treeViewSelection.SelectedNode;
            if (pNode == null) return;

            string sType = "";
            // The category is the node's own name when it is top-level, otherwise its top-level
            // ancestor's name.
            TreeNode pParenet = GetUtilmateParent(pNode);
            if (pParenet == null)
            {
                sType = pNode.Name;
            }
            else
            {
                sType = pParenet.Name;
            }

            if (string.IsNullOrEmpty(sType)) return;

            // Workspaces are opened straight away, before the registration-info check below, so
            // this path works even when no registration is loaded.
            if (sType == "SavedWorkspace")
            {
                await GraphWorkspaceService.OpenNewWorkspaceAsync();
                return;
            }

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            if (sType == "SavedQuery")
            {
                int nPipeAssetType = pRegInfo.IsWater() ? 5 : 8;

                // The new query starts as a LayerOrTable query with a generated name, and its
                // Parent is taken from the selected node.
                QueryInfo pQueryInfo = new QueryInfo(nPipeAssetType);
                pQueryInfo.Name = AssetModule.GetNextQueryName();
                pQueryInfo.DataSourceType = DataSourceType.LayerOrTable;
                pQueryInfo.Parent = GetParentQueryID();

                // The map check runs before the form is built, so an unloaded map or missing layer
                // stops the action with only a warning.
                if (!CanOpenQueryForm(pQueryInfo))
                {
                    return;
                }

                frmCreateQuery frm = new frmCreateQuery();
                // Init with true opens the form for a new item. If Init returns false, nothing is
                // shown and nothing is saved.
                if (!await frm.Init(pQueryInfo, true))
                {
                    return;
                }
                IWin32Window pMainWin = WinControl.GetMainWindow();
                // The dialog is modal and owned by the application's main window.
                frm.ShowDialog(pMainWin);
                // m_bOK false means the dialog was not accepted, so nothing is added, logged or
                // marked dirty.
                if (!frm.m_bOK) return;

                AddQueryItem(pQueryInfo);
                Logger.AddLog(LogArea.SavedQuery, LogAction.Create, "Saved Query", pQueryInfo.Name, "Create Saved Query data.");

                ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
            }
            else if (sType == "SavedQuerySet")
            {
                // Query sets skip CanOpenQueryForm; their form is opened without a map check.
                QuerySetInfo pQuerySetInfo = new QuerySetInfo();
                pQuerySetInfo.Name = AssetModule.GetNextQuerySetName();

                frmCreateQuerySet frm = new frmCreateQuerySet();
                if (!await frm.Init(pQuerySetInfo, true))
                {
                    return;
                }
                IWin32Window pMainWin = WinControl.GetMainWindow();
                frm.ShowDialog(pMainWin);
                if (!frm.m_bOK) return;

                AddQuerySetItem(pQuerySetInfo);
                Logger.AddLog(LogArea.SavedQuery, LogAction.Create, "Query Set", pQuerySetInfo.Name, "Create Query Set data.");
                ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
            }
        }

        /// <summary>
        /// Edits the selected query or query set in place. The item is found in the full list from
        /// AssetService, passed to the form for editing, and the whole list is saved afterwards.
        /// </summary>
        private async void mnuEditQuery_Click(object sender, System.EventArgs e)
        {
            TreeNode pNode = treeViewSelection.SelectedNode;
            if (pNode == null) return;
            string sName = pNode.Name;
            if (string.IsNullOrEmpty(sName)) return;

            TreeNode pParenet = GetUtilmateParent(pNode);
            if (pParenet == null) return;

            if (pParenet.Name == "SavedQuery")
            {
                List<QueryInfo> pItems = AssetService.GetInstance().GetQueryInfos();
                // Names are matched case-insensitively by upper-casing both sides. If several
                // names differ only by case, the first one in the list is edited.
                QueryInfo pQueryInfo = pItems.FirstOrDefault(p => p.Name.ToUpper() == sName.ToUpper());
                if (pQueryInfo == null) return;

                if (!CanOpenQueryForm(pQueryInfo))
                {
                    return;
                }

                frmCreateQuery frm = new frmCreateQuery();
                // Init with false opens the form to edit the existing object, not a new one.
                if (!await frm.Init(pQueryInfo, false))
                {
                    return;
                }
                // Unlike the create and clone paths, this dialog is shown with no owner window.
                frm.ShowDialog();
                if (!frm.m_bOK) return;

                // pQueryInfo is an element of pItems, so any change the dialog made to it is
                // persisted by saving the whole list.
                AssetService.GetInstance().SaveQueryInfoToDB(pItems);

                // The node Text is refreshed from the query, but its Name keeps the old key.
                // RefreshSavedQueryTree then rebuilds the query tree.
                pNode.Text = pQueryInfo.GetDisplayText();
                RefreshSavedQueryTree();
                ArcGIS.Desktop.Core.Project.Current.SetDirty(true);

                // The log entry uses sName, the name read before the dialog opened.
                Logger.AddLog(LogArea.SavedQuery, LogAction.Modify, "Saved Query", sName, "Edit Saved Query data.");
            }
            else if (pParenet.Name == "SavedQuerySet")
            {
                List<QuerySetInfo> pItems = AssetService.GetInstance().GetQuerySetInfos();
                QuerySetInfo pQuerySetInfo = pItems.FirstOrDefault(p => p.Name.ToUpper() == sName.ToUpper());
                if (pQuerySetInfo == null) return;

                frmCreateQuerySet frm = new frmCreateQuerySet();
                if (!await frm.Init(pQuerySetInfo, false))
                {
                    return;
                }
                frm.ShowDialog();
                if (!frm.m_bOK) return;
                AssetService.GetInstance().SaveQuerySetInfoToDB(pItems);

                // Query sets are refreshed through UpdateQuerySetItems instead of having their
                // node text updated directly.
                UpdateQuerySetItems();

                ArcGIS.Desktop.Core.Project.Current.SetDirty(true);

                Logger.AddLog(LogArea.SavedQuery, LogAction.Modify, "Query Set", sName, "Edit Query Set data.");
            }
        }

        /// <summary>
        /// Clones the selected query or query set. The copy gets a fresh generated name and opens
        /// in the create form, and it is added only if the dialog is accepted; the original item is
        /// never modified.
        /// </summary>
        private async void mnuCloneQuery_Click(object sender, System.EventArgs e)
        {
            TreeNode pNode = treeViewSelection.SelectedNode;
            if (pNode == null) return;
            string sName = pNode.Name;
            if (string.IsNullOrEmpty(sName)) return;

            TreeNode pParenet = GetUtilmateParent(pNode);
            if (pParenet == null) return;

            if (pParenet.Name == "SavedQuery")
            {
                List<QueryInfo> pItems = AssetService.GetInstance().GetQueryInfos();
                QueryInfo pQueryInfo = pItems.FirstOrDefault(p => p.Name.ToUpper() == sName.ToUpper());
                if (pQueryInfo == null) return;

                // The JSON round trip makes an independent deep copy, so edits made in the form do
                // not reach the original. Only members that Newtonsoft.Json serializes are carried
                // over.
                QueryInfo pNewQueryInfo = JsonConvert.DeserializeObject<QueryInfo>(JsonConvert.SerializeObject(pQueryInfo));
                if (pNewQueryInfo == null) return;
                pNewQueryInfo.Name = AssetModule.GetNextQueryName();

                // The map check runs against the copy, whose data source is the same as the
                // original's.
                if (!CanOpenQueryForm(pNewQueryInfo))
                {
                    return;
                }

                frmCreateQuery frm = new frmCreateQuery();
                if (!await frm.Init(pNewQueryInfo, true))
                {
                    return;
                }
                IWin32Window pMainWin = WinControl.GetMainWindow();
                frm.ShowDialog(pMainWin);
                if (!frm.m_bOK) return;

                // Unlike mnuNewQuery_Click, an accepted clone is not logged.
                AddQueryItem(pNewQueryInfo);
            }
            else if (pParenet.Name == "SavedQuerySet")
            {
                List<QuerySetInfo> pItems = AssetService.GetInstance().GetQuerySetInfos();
                QuerySetInfo pQuerySetInfo = pItems.FirstOrDefault(p => p.Name.ToUpper() == sName.ToUpper());
                if (pQuerySetInfo == null) return;

                QuerySetInfo pNewQuerySetInfo = JsonConvert.DeserializeObject<QuerySetInfo>(JsonConvert.SerializeObject(pQuerySetInfo));
                if (pNewQuerySetInfo == null) return;
                pNewQuerySetInfo.Name = AssetModule.GetNextQuerySetName();

                frmCreateQuerySet frm = new frmCreateQuerySet();
                if (!await frm.Init(pNewQuerySetInfo, true))
                {
                    return;
                }
                IWin32Window pMainWin = WinControl.GetMainWindow();
                frm.ShowDialog(pMainWin);
                if (!frm.m_bOK) return;

                AddQuerySetItem(pNewQuerySetInfo);
            }

            // Reached after an accepted clone, and also when the category is neither SavedQuery
            // nor SavedQuerySet. Every early return above skips it.
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }

        /// <summary>
        /// Runs the branch rooted at the selected query item through RunBranchSelection. Headers
        /// and items from other categories are ignored.
        /// </summary>
        private async void mnuExecuteBranch_Click(object sender, System.EventArgs e)
        {
            TreeNode pNode = treeViewSelection.SelectedNode;
            if (pNode == null) return;
            string sName = pNode.Name;
            if (string.IsNullOrEmpty(sName)) return;

            TreeNode pParenet = GetUtilmateParent(pNode);
            if (pParenet == null) return;
            if (pParenet.Name != "SavedQuery") return;

            List<QueryInfo> pItems = AssetService.GetInstance().GetQueryInfos();
            QueryInfo pQueryInfo = pItems.FirstOrDefault(p => p.Name.ToUpper() == sName.ToUpper());
            if (pQueryInfo == null) return;

            // As on double-click, New combination mode clears the current selection before the
            // branch runs.
            if (EffectiveSelectionCombinationMethod() == SelectionCombinationMethod.New)
            {
                btnClearSelection_Click(null, null);
            }

            await AssetModule.RunBranchSelection(pQueryInfo);
        }
    }
}
