/*
 * Selects or deselects water or sewer network features that meet a model or topology condition,
 * and routes the add-selection drop-down menu to the code that does this. Each selection builder
 * first reads the asset registry and the active model from the application services. It then
 * derives a list of asset IDs, reads object ID and asset ID pairs from the mapped feature layer,
 * and matches the two by ID to get object IDs. Those object IDs are then removed from, or merged
 * into, the layer selection. When the selection environment is set to New, the clear-selection
 * handler runs first. The model-tree context menu handlers at the end refresh the tree, start a
 * batch run, or issue a model command and then mark the twin and the project dirty.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics.Arm;
using System.Runtime.Versioning;
using System.Security;
using System.Windows.Forms;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Templates;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using CyneTra.Calculator;
using CyneTra.Core.GraphTree;
using CyneTra.Core.Info;
using CyneTra.Core.Interface;
using CyneTra.Core.Model;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using Global = CyneTraData.Global;
using DevExpress.Charts.Model;
using DevExpress.XtraEditors;
using CyneTra.AssetModule.Property.Water;
using CyneTra.AssetModule.Report.Water;
using Newtonsoft.Json;
using Microsoft.Win32;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Reports;
using DevExpress.XtraReports.UI;

namespace CyneTra.AssetModule
{
    public partial class DocWinData : UserControl
    {

        #region Selection Sets

        /// <summary>
        /// Finds the pipe or conduit features whose IDs ModelWrapper.GetDeadEndPipeList reports for
        /// the current network type. With bRemove true they are removed from the selection. With
        /// bRemove false they are selected using the current selection combination method. Any
        /// guard that fails returns silently and leaves the selection unchanged. The method is
        /// async void, so callers such as the drop-down handler return before the selection is
        /// applied.
        /// </summary>
        private async void AddAllDeadEndPipeToSelection(bool bRemove)
        {
            // The registry decides the network type through IsWater and supplies the layer
            // mapping. Every later step depends on it.
            AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return;

            LayerMappingInfo pPipeLayerInfo = pAssetReginfo.GetPipeLayerMappingInfo();
            if (pPipeLayerInfo == null)
                return;

            // The model is only checked here, not read. For water the pipe list must be non-empty,
            // otherwise the SWMM conduit list must be. An empty or missing model ends the method
            // before any layer work.
            if(pAssetReginfo.IsWater())
            {
                WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                    return;

                if (pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
                    return;
            }      
            else
            {
                SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                    return;

                if (pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
                    return;
            }
  

            string sIDField = pPipeLayerInfo.IDField;
            if (string.IsNullOrEmpty(sIDField))
                return;

            // The layer is looked up by the mapped name. If no feature layer has that name,
            // nothing is selected.
            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pPipeLayerInfo.LayerName);
            if (pLayer == null)
                return;

            List<string> pAssetIDList = ModelWrapper.GetDeadEndPipeList(pAssetReginfo.IsWater());
            if (pAssetIDList == null || pAssetIDList.Count < 1)
                return;

            // Each pair holds a feature's object ID and the value of its ID field. Only these
            // pairs can take part in the match, so an empty list ends the method.
            List<(long oid, string ID)> pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
            if (pAssetSelection == null || pAssetSelection.Count < 1)
                return;

            // This is an inner join on the ID text, so layer rows with no dead-end match are
            // dropped. A row whose ID appears twice in the dead-end list yields its object ID
            // twice. Example: rows (1,"P1") and (2,"P2") with dead-end list ["P2"] give [2].
            List<long> pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.ID, id => id, (up, id) => up).Select(p => p.oid).ToList();
            if (pObjectIDList == null || pObjectIDList.Count < 1)
                return;

            // Removing always uses the Remove method, whatever the environment is set to, so it
            // only subtracts from the existing selection.
            if (bRemove)
            {
                await LayerWrapper.Select(pLayer, pObjectIDList, SelectionCombinationMethod.Remove);
            }
            else
            {
                // Under New the clear-selection handler is called with null sender and arguments,
                // and the Select call below still passes New.
                if (ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod == SelectionCombinationMethod.New)
                {
                    btnClearSelection_Click(null, null);
                }

                await LayerWrapper.Select(pLayer, pObjectIDList, ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod);
            }
        }

        /// <summary>
        /// Finds junction features that have no links in the model graph. A graph map is built from
        /// the water model or the SWMM model, each with its own BuildModelMap overload and flags.
        /// Every node with no connections is taken, and its Name is used as an asset ID to match
        /// the junction layer's ID field. A node that is not a junction can only be selected if its
        /// name also occurs in the junction layer.
        /// </summary>
        private async void AddAllDisconnectedJunctionToSelection(bool bRemove)
        {
            AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return;

            LayerMappingInfo pJunctionLayerInfo = pAssetReginfo.GetJunctionLayerMappingInfo();
            if (pJunctionLayerInfo == null)
                return;

            string sIDField = pJunctionLayerInfo.IDField;
            if (string.IsNullOrEmpty(sIDField))
                return;

            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pJunctionLayerInfo.LayerName);
            if (pLayer == null)
                return;

            List<string> pAssetIDList;
            if(pAssetReginfo.IsWater())
            {
                WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                    return;

                if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
                    return;

                // The water overload is given two nulls and the flags true and false. These
                // arguments must stay as they are to produce the same graph.
                Core.GraphTree.Map pGraphMap = Core.GraphTree.Map.BuildModelMap(pModelInfo, null, null, true, false);
                if (pGraphMap == null)
                    return;

                if (pGraphMap.Nodes == null || pGraphMap.Nodes.Count < 1)
                    return;

                // A node counts as disconnected when Connections is null or holds no items.
                // Example: nodes J1 (two connections) and J2 (null connections) give ["J2"].
                pAssetIDList = pGraphMap.Nodes.Where(p => p.Connections == null || p.Connections.Count < 1).Select(x => x.Name).ToList();
            }
            else
            {
                SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                    return;

                if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
                    return;

                Core.GraphTree.Map pGraphMap = Core.GraphTree.Map.BuildModelMap(pModelInfo, true, null);
                if (pGraphMap == null)
                    return;

                if (pGraphMap.Nodes == null || pGraphMap.Nodes.Count < 1)
                    return;

                pAssetIDList = pGraphMap.Nodes.Where(p => p.Connections == null || p.Connections.Count < 1).Select(x => x.Name).ToList();
            }
            
            // Both branches assign the list, so only an empty result is caught here. For example,
            // a graph in which every node has a link returns before the layer is queried.
            if (pAssetIDList == null || pAssetIDList.Count < 1)
                return;

            List<(long oid, string ID)> pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
            if (pAssetSelection == null || pAssetSelection.Count < 1)
                return;

            // This uses the same inner join by ID as the pipe methods. Only junction-layer rows
            // whose ID text equals a disconnected node name survive.
            List<long> pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.ID, id => id, (up, id) => up).Select(p => p.oid).ToList();
            if (pObjectIDList == null || pObjectIDList.Count < 1)
                return;

            if (bRemove)
            {
                await LayerWrapper.Select(pLayer, pObjectIDList, SelectionCombinationMethod.Remove);
            }
            else
            {
                if (ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod == SelectionCombinationMethod.New)
                {
                    btnClearSelection_Click(null, null);
                }

                await LayerWrapper.Select(pLayer, pObjectIDList, ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod);
            }
        }

        /// <summary>
        /// Finds the junctions named by the graph map's GetDownstreamNodeList and selects or
        /// deselects them in the junction layer. The drop-down handler calls this only for
        /// non-water networks, but the method also has a water branch that builds the graph the
        /// same way the disconnected-junction method does.
        /// </summary>
        private async void AddAllDownstreamJunctionToSelection(bool bRemove)
        {
            AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return;

            LayerMappingInfo pJunctionLayerInfo = pAssetReginfo.GetJunctionLayerMappingInfo();
            if (pJunctionLayerInfo == null)
                return;

            string sIDField = pJunctionLayerInfo.IDField;
            if (string.IsNullOrEmpty(sIDField))
                return;

            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pJunctionLayerInfo.LayerName);
            if (pLayer == null)
                return;

            List<string> pAssetIDList;
            if (pAssetReginfo.IsWater())
            {
                WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                    return;

                if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
                    return;

                Core.GraphTree.Map pGraphMap = Core.GraphTree.Map.BuildModelMap(pModelInfo, null, null, true, false);
                if (pGraphMap == null)
                    return;

                if (pGraphMap.Nodes == null || pGraphMap.Nodes.Count < 1)
                    return;

                // How downstream nodes are chosen is up to GetDownstreamNodeList. This method only
                // matches the names it returns against the layer.
                pAssetIDList = pGraphMap.GetDownstreamNodeList();
            }
            else
            {
                SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                    return;

                if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
                    return;

                Core.GraphTree.Map pGraphMap = Core.GraphTree.Map.BuildModelMap(pModelInfo, true, null);
                if (pGraphMap == null)
                    return;

                if (pGraphMap.Nodes == null || pGraphMap.Nodes.Count < 1)
                    return;

                pAssetIDList = pGraphMap.GetDownstreamNodeList();
            }

            if (pAssetIDList == null || pAssetIDList.Count < 1)
                return;

            List<(long oid, string ID)> pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
            if (pAssetSelection == null || pAssetSelection.Count < 1)
                return;

            // Matching by ID turns the node names into object IDs of the junction layer. Names
            // with no feature in the layer are dropped.
            List<long> pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.ID, id => id, (up, id) => up).Select(p => p.oid).ToList();
            if (pObjectIDList == null || pObjectIDList.Count < 1)
                return;

            if (bRemove)
            {
                await LayerWrapper.Select(pLayer, pObjectIDList, SelectionCombinationMethod.Remove);
            }
            else
            {
                if (ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod == SelectionCombinationMethod.New)
                {
                    btnClearSelection_Click(null, null);
                }

                await LayerWrapper.Select(pLayer, pObjectIDList, ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod);
            }
        }

        /// <summary>
        /// Finds active pipes or conduits that lack a from-node or a to-node. Their AssetId values
        /// are matched against the pipe layer, and the matching features are selected or
        /// deselected. The test reads the model's link records directly rather than a graph.
        /// </summary>
        private async void AddAllDisconnectedPipeToSelection(bool bRemove)
        {
            AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return;

            LayerMappingInfo pPipeLayerInfo = pAssetReginfo.GetPipeLayerMappingInfo();
            if (pPipeLayerInfo == null)
                return;

            string sIDField = pPipeLayerInfo.IDField;
            if (string.IsNullOrEmpty(sIDField))
                return;

            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pPipeLayerInfo.LayerName);
            if (pLayer == null)
                return;

            List<string> pAssetIDList;
            if(pAssetReginfo.IsWater())
            {
                WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                    return;

                if (pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
                    return;

                // A node ID that is null, empty or only whitespace counts as missing. Example: an
                // active pipe with FromNodeId "J1" and ToNodeId " " is included, while an inactive
                // pipe with both IDs blank is skipped.
                pAssetIDList = pModelInfo.Pipes.Where(p => p.Active && (string.IsNullOrWhiteSpace(p.FromNodeId) || string.IsNullOrWhiteSpace(p.ToNodeId))).Select(asset => asset.AssetId).ToList();
            }     
            else
            {
                SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                    return;

                if (pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
                    return;

                // The conduit rule matches the water pipe rule exactly: Active must be true and at
                // least one end node must be blank.
                pAssetIDList = pModelInfo.Conduits.Where(p => p.Active && (string.IsNullOrWhiteSpace(p.FromNodeId) || string.IsNullOrWhiteSpace(p.ToNodeId))).Select(asset => asset.AssetId).ToList(); 
            }
            
            if (pAssetIDList == null || pAssetIDList.Count < 1)
                return;

            List<(long oid, string ID)> pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
            if (pAssetSelection == null || pAssetSelection.Count < 1)
                return;

            List<long> pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.ID, id => id, (up, id) => up).Select(p => p.oid).ToList();
            if (pObjectIDList == null || pObjectIDList.Count < 1)
                return;

            if (bRemove)
            {
                await LayerWrapper.Select(pLayer, pObjectIDList, SelectionCombinationMethod.Remove);
            }
            else
            {
                if (ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod == SelectionCombinationMethod.New)
                {
                    btnClearSelection_Click(null, null);
                }

                await LayerWrapper.Select(pLayer, pObjectIDList, ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod);
            }
        }

        /// <summary>
        /// Selects the inverse of the model. These are pipe-layer features whose ID is not the
        /// AssetId of any pipe or conduit in the model. There is no Active filter, so inactive
        /// model links still count as present and are never selected here.
        /// </summary>
        private async void AddAllUnTwinPipesToSelection(bool bRemove)
        {
            AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return;

            LayerMappingInfo pPipeLayerInfo = pAssetReginfo.GetPipeLayerMappingInfo();
            if (pPipeLayerInfo == null)
                return;

            string sIDField = pPipeLayerInfo.IDField;
            if (string.IsNullOrEmpty(sIDField))
                return;

            FeatureLayer pLayer =  LayerWrapper.GetFeatureLayer(pPipeLayerInfo.LayerName);
            if (pLayer == null)
                return;

            List<string> pAssetIDList = null;
            if (pAssetReginfo.IsWater())
            {
                WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                    return;

                if (pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
                    return;

                // Every model pipe ID is collected, whatever its state, because the test below
                // only asks whether the ID exists.
                pAssetIDList = pModelInfo.Pipes.Select(x => x.AssetId).ToList();
            }
            else
            {
                SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                    return;

                if (pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
                    return;

                pAssetIDList = pModelInfo.Conduits.Select(x => x.AssetId).ToList();
            }
            
            if (pAssetIDList == null || pAssetIDList.Count < 1)
                return;

            List<(long oid, string ID)> pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
            if (pAssetSelection == null || pAssetSelection.Count < 1)
                return;

            // Contains on a List scans it for each layer row, so the cost grows with layer rows
            // times model links. Example: model IDs ["P1","P2"] and rows (1,"P1") and (3,"P3")
            // give [3].
            List<long> pObjectIDList = pAssetSelection.Where(o => !pAssetIDList.Contains(o.ID)).Select(o => o.oid).ToList();
            if (pObjectIDList == null || pObjectIDList.Count < 1)
                return;

            if (bRemove)
            {
                await LayerWrapper.Select(pLayer, pObjectIDList, SelectionCombinationMethod.Remove);
            }
            else
            {
                if (ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod == SelectionCombinationMethod.New)
                {
                    btnClearSelection_Click(null, null);
                }

                await LayerWrapper.Select(pLayer, pObjectIDList, ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod);
            }
        }

        /// <summary>
        /// Selects or deselects features, across a range of mapped layers, whose IDs appear in the
        /// hyperlink records. Unlike the other builders, a failed step for one layer skips only
        /// that layer, through continue, instead of ending the method. An empty or missing
        /// hyperlink set ends it at once.
        /// </summary>
        private async void AddAllHyperlinksToSelection(bool bRemove)
        {
            AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return;

            HyperlinkInfo pHyperlinkInfo = CyneTra.Application.AssetService.GetInstance().GetHyperlinkInfo();
            if (pHyperlinkInfo == null || pHyperlinkInfo.IsEmpty())
                return;

            // These bounds form the inclusive index range used for both LayerMappingInfo and
            // GetIDList. It is 0 to 5 for water, which is six indexes, and 0 to 10 otherwise,
            // which is eleven.
            int nFromType = 0, nToType = 0;
            if (pAssetReginfo.IsWater())
            {
                nFromType = 0;
                nToType = 5;
            }
            else
            {
                nFromType = 0;
                nToType = 10;
            }

            // Clearing happens once, before the loop, and only when adding under New. Each layer's
            // Add then merges into one combined result instead of one layer replacing the one
            // before it.
            if (!bRemove && ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod == SelectionCombinationMethod.New)
            {
                btnClearSelection_Click(null, null);
            }

            for (int i=nFromType;i<=nToType;i++)
            {
                LayerMappingInfo pLyrMappingInfo = pAssetReginfo.LayerMappingInfo(i);
                if (pLyrMappingInfo == null)
                    continue;

                string sIDField = pLyrMappingInfo.IDField;
                if (string.IsNullOrEmpty(sIDField))
                    continue;

                string sLayer = pLyrMappingInfo.LayerName;
                if (string.IsNullOrEmpty(sLayer))
                    continue;

                // The hyperlink ID list for index i is matched only against the layer mapped at
                // the same index, so the two indexings must line up.
                List<string> pIDList = pHyperlinkInfo.GetIDList(i);
                if (pIDList == null || pIDList.Count < 1)
                    continue;

                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(sLayer);
                if (pLayer == null)
                    continue;

                List<(long oid, string ID)> pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
                if (pAssetSelection == null || pAssetSelection.Count < 1)
                    continue;

                // This is a plain membership filter rather than a join, so a layer row is included
                // once even if its ID appears several times in the hyperlink list.
                List<long> pObjectIDList = pAssetSelection.Where(o => pIDList.Contains(o.ID)).Select(o => o.oid).ToList();
                if (pObjectIDList == null || pObjectIDList.Count < 1)
                    continue;

                if (bRemove)
                {
                    await LayerWrapper.Select(pLayer, pObjectIDList, SelectionCombinationMethod.Remove);
                }
                else
                {
                    // Add is used here instead of the environment's combination method. This keeps
                    // the selections from earlier layers in the loop.
                    await LayerWrapper.Select(pLayer, pObjectIDList, SelectionCombinationMethod.Add);
                }
            }
        }

        /// <summary>
        /// Dispatches the add-selection drop-down by the exact text of the clicked item. The
        /// separator text "-----" is ignored. Two switch tables are used, one for water networks
        /// and one for all others, and a label found in neither does nothing. Every builder is
        /// called with false, so this menu only adds to the selection. The async builders are not
        /// awaited, so the handler returns while the selection is still being built.
        /// </summary>
        private void btnAddSelection_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e == null || e.ClickedItem == null || string.IsNullOrEmpty(e.ClickedItem.Text))
                return;

            string sName = e.ClickedItem.Text;
            if (string.IsNullOrEmpty(sName) || sName == "-----")
                return;

            AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return;

            if (pAssetReginfo.IsWater())
            {
                switch (sName)
                {
                    // Demand, surge-protection and dead-end junction entries call methods with
                    // only the bRemove argument.
                    case "Demand Junctions":
                        AddAllDemandJunctionToSelection(false);
                        break;
                    case "Junctions with Surge Protection Devices":
                        AddAllSPDJunctionToSelection(false);
                        break;
                    case "Dead-End Junctions":
                        AddAllDeadEndJunctionToSelection(false);
                        break;
                    case "Disconnected Junctions":
                        AddAllDisconnectedJunctionToSelection(false);
                        break;
                    case "Junctions with More Than 2 Connections":
                        AddAllMoreThan2ConnectJunctionToSelection(false);
                        break;
                    // The pipe and conduit labels share a case because the called method chooses
                    // the water or SWMM model itself.
                    case "Dead-End Pipes":
                    case "Dead-End Conduits":
                        AddAllDeadEndPipeToSelection(false);
                        break;
                    case "Disconnected Pipes":
                    case "Disconnected Conduits":
                        AddAllDisconnectedPipeToSelection(false);
                        break;
                    case "UnTwin Pipes":
                    case "UnTwin Conduits":
                        AddAllUnTwinPipesToSelection(false);
                        break;
                    case "Hyperlinks":
                        AddAllHyperlinksToSelection(false);
                        break;
                    // The connected-node, connected-link and reverse entries call SelectionTools
                    // directly, with no argument.
                    case "Add Connected Nodes":
                        SelectionTools.AddConnectedNode();
                        break;
                    case "Add Connected Links":
                        SelectionTools.AddConnectedLink();
                        break;
                    case "Reverse Selection":
                        SelectionTools.ReverseSelection();
                        break;

                    // The "All ..." entries each pass one AssetIDType value, limited to the water
                    // asset types, to AddDigitalTwinSelection.
                    case "All Junctions":
                        AddDigitalTwinSelection(AssetIDType.Junction, false);
                        break;
                    case "All Tanks":
                        AddDigitalTwinSelection(AssetIDType.Tank, false);
                        break;
                    case "All Reservoirs":
                        AddDigitalTwinSelection(AssetIDType.Reservoir, false);
                        break;
                    case "All Pumps":
                        AddDigitalTwinSelection(AssetIDType.Pump, false);
                        break;
                    case "All Valves":
                        AddDigitalTwinSelection(AssetIDType.Valve, false);
                        break;
                    case "All Pipes":
                        AddDigitalTwinSelection(AssetIDType.Pipe, false);
                        break;
                }
            }
            else
            {
                switch (sName)
                {
                    case "Dead-End Junctions":
                        AddAllDeadEndJunctionToSelection(false);
                        break;
                    case "Disconnected Junctions":
                        AddAllDisconnectedJunctionToSelection(false);
                        break;
                    // Downstream Junctions and Add Connected Subcatchments appear only in this
                    // table, while Demand Junctions and surge devices appear only in the water
                    // table.
                    case "Downstream Junctions":
                        AddAllDownstreamJunctionToSelection(false);
                        break;
                    case "Junctions with More Than 2 Connections":
                        AddAllMoreThan2ConnectJunctionToSelection(false);
                        break;
                    case "Dead-End Pipes":
                    case "Dead-End Conduits":
                        AddAllDeadEndPipeToSelection(false);
                        break;
                    case "Disconnected Pipes":
                    case "Disconnected Conduits":
                        AddAllDisconnectedPipeToSelection(false);
                        break;
                    case "UnTwin Pipes":
                    case "UnTwin Conduits":
                        AddAllUnTwinPipesToSelection(false);
                        break;
                    case "Hyperlinks":
                        AddAllHyperlinksToSelection(false);
                        break;
                    case "Add Connected Nodes":
                        SelectionTools.AddConnectedNode();
                        break;
                    case "Add Connected Links":
                        SelectionTools.AddConnectedLink();
                        break;
                    case "Add Connected Subcatchments":
                        SelectionTools.AddConnectedSubcatchment();
                        break;
                    case "Reverse Selection":
                        SelectionTools.ReverseSelection();
                        break;

                    // This table covers the sewer asset types (outfalls, dividers, storages,
                    // orifices, weirs, outlets, conduits, subcatchments and raingages), each
                    // passed to AddDigitalTwinSelection.
                    case "All Junctions":
                        AddDigitalTwinSelection(AssetIDType.Junction, false);
                        break;
                    case "All Outfalls":
                        AddDigitalTwinSelection(AssetIDType.Outfall, false);
                        break;
                    case "All Dividers":
                        AddDigitalTwinSelection(AssetIDType.Divider, false);
                        break;
                    case "All Storages":
                        AddDigitalTwinSelection(AssetIDType.Storage, false);
                        break;
                    case "All Pumps":
                        AddDigitalTwinSelection(AssetIDType.Pump, false);
                        break;
                    case "All Orifices":
                        AddDigitalTwinSelection(AssetIDType.Orifice, false);
                        break;
                    case "All Weirs":
                        AddDigitalTwinSelection(AssetIDType.Weir, false);
                        break;
                    case "All Outlets":
                        AddDigitalTwinSelection(AssetIDType.Outlet, false);
                        break;
                    case "All Conduits":
                        AddDigitalTwinSelection(AssetIDType.Conduit, false);
                        break;
                    case "All Subcatchments":
                        AddDigitalTwinSelection(AssetIDType.Subcatchment, false);
                        break;
                    case "All Raingages":
                        AddDigitalTwinSelection(AssetIDType.Raingage, false);
                        break;
                }
            }
        }

        /// <summary>
        /// Looks up the ArcGIS Pro plug-in registered under the selection-options button ID. It
        /// runs the plug-in only if it is an ICommand whose CanExecute returns true, and does
        /// nothing otherwise.
        /// </summary>
        private void btnSelectionOptions_Click(object sender, EventArgs e)
        {
            var wrapper = FrameworkApplication.GetPlugInWrapper("esri_mapping_openSelectionOptionsButton", true);
            if (wrapper is System.Windows.Input.ICommand command)
                if (command.CanExecute(null))
                    command.Execute(null);
        }

        #endregion
        
        /// <summary>
        /// Returns the key the twin menu handlers test for the selected model-tree node. A root
        /// node gives its own Name. A child node gives its parent's Name, unless the parent is
        /// Hydraulic, Quality or Hydrology, in which case it gives its own Name. Example: "Control"
        /// under "Hydraulic" gives "Control", and any child under "Control" also gives "Control".
        /// Only the immediate parent is checked, and no selection gives "".
        /// </summary>
        private string GetTwinTreeNodeType()
        {
            TreeNode pSelectNode = treeViewModel.SelectedNode;
            if (pSelectNode == null)
                return "";

            string sNode = "";

            TreeNode pParentNode = pSelectNode.Parent;
            if (pParentNode == null)
            {
                sNode = pSelectNode.Name;
            }
            else
            {
                sNode = pSelectNode.Parent.Name;

                // These three parent names act as grouping nodes, so their children report their
                // own names instead of the group name.
                if (sNode == "Hydraulic" || sNode == "Quality" || sNode == "Hydrology")
                    sNode = pSelectNode.Name;
            }

            return sNode;
        }

        private void mnuTwinRefresh_Click(object sender, EventArgs e)
        {
            UpdateModelTree();
        }

        /// <summary>
        /// Starts the system-safety batch run command, but only when the selected node's Name is
        /// exactly "SystemSafety". Child nodes of it do not qualify.
        /// </summary>
        private void mnuTwinBatchRun_Click(object sender, EventArgs e)
        {
            TreeNode pSelectNode = treeViewModel.SelectedNode;
            if (pSelectNode == null)
                return;

            if (pSelectNode.Name != "SystemSafety")
                return;

            CyneTra.Application.ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Asset_BatchRun_SystemSafety });
        }

        /// <summary>
        /// Acts only when the resolved node type is "Control", which includes the Control node and,
        /// through GetTwinTreeNodeType, its direct children. It issues the
        /// RemoveConsumption2ContainedAssetConnection model command and then marks the digital twin
        /// and the ArcGIS Pro project as dirty.
        /// </summary>
        private void mnuTwinTable_Click(object sender, EventArgs e)
        {
            string sNodeType = GetTwinTreeNodeType();
            if (string.IsNullOrEmpty(sNodeType))
                return;

            if (sNodeType != "Control")
                return;

            CyneTra.Application.ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.RemoveConsumption2ContainedAssetConnection });

            // Both dirty flags are set right after RunModelCmd, without checking its result, so
            // the project counts as changed even if the command had no effect.
            CyneTra.Application.AssetService.GetInstance().IsDigitalTwinDirty = true;
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }
}
