/*
 * Adds whole-network selection helpers and model-tree menu handlers to the DocWinData control.
 * Each selection helper reads the registered asset info and picks the water model or the SWMM
 * model according to IsWater. It then builds a list of asset IDs that meet one condition, turns
 * those IDs into feature object IDs on the mapped layer through
 * LayerWrapper.GetAssetSelectionList, and applies the result with LayerWrapper.Select. The
 * drop-down handler maps menu item text to these helpers and passes false to every helper it
 * calls. The tree handlers work from treeViewModel's selected node: they resolve its type, refresh
 * the tree, run batch commands and update the control table.
 */
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Internal.Core;
using ArcGIS.Desktop.Internal.Mapping.Controls;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraCharts;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using TelraTec.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using ArcGIS.Desktop.Core;
using CyneTra.Application;
using CyneTra.Core.GraphTree;
using Color = System.Drawing.Color;
using GraphTree = CyneTra.Core.GraphTree;
using UIArmor;
using DevExpress.Utils.Win;
using DevExpress.XtraBars.Ribbon.ViewInfo;

namespace CyneTra.AssetModule
{
    public partial class DocWinData : UserControl, IScenarioActivationHost
    {
        /// <summary>
        /// Selects or deselects the pipe-layer features whose IDs are in the dead-end list. The
        /// method is async void, so callers start it and move on without waiting. The selection
        /// changes only after the awaited layer calls finish, and the method returns silently at
        /// the first missing piece.
        /// </summary>
        private async void AddAllDeadEndPipeToSelection(bool bRemove)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (null == pAssetReginfo)
                return;

            LayerMappingInfo pPipeLayerInfo = pAssetReginfo.GetPipeLayerMappingInfo();
            if (null == pPipeLayerInfo)
                return;

            // The model is only checked here for existence and for a non-empty pipe or conduit
            // collection. The dead-end IDs themselves come from ModelWrapper.GetDeadEndPipeList,
            // which receives the same IsWater flag.
            if (pAssetReginfo.IsWater())
            {
                var pModelInfo = ModelService.GetInstance().ModelInfo;
                if (null == pModelInfo)
                    return;

                if (null == pModelInfo.Pipes || pModelInfo.Pipes.Count < 1)
                    return;
            }
            else
            {
                var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (null == pModelInfo)
                    return;
                if (null == pModelInfo.Conduits || pModelInfo.Conduits.Count < 1)
                    return;
            }

            string sIDField = pPipeLayerInfo.IDField;
            if (string.IsNullOrEmpty(sIDField))
                return;
            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pPipeLayerInfo.LayerName);
            if (null == pLayer)
                return;
            List<string> pAssetIDList = ModelWrapper.GetDeadEndPipeList(pAssetReginfo.IsWater());
            if (null == pAssetIDList || pAssetIDList.Count < 1)
                return;

            var pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
            if (null == pAssetSelection || pAssetSelection.Count < 1)
                return;

            // Inner join of the layer's (Item1, Item2) pairs against the asset IDs on Item2,
            // keeping Item1 as the object ID. For example, pairs (11,"P1") and (12,"P2") joined
            // with ["P2","P9"] give [12]. An ID listed twice in pAssetIDList yields its object ID
            // twice.
            var pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.Item2, id => id, (up, id) => up).Select(p => p.Item1).ToList();
            if (null == pObjectIDList || pObjectIDList.Count < 1)
                return;

            // Removal always subtracts, whatever combination method is in effect, so the current
            // selection on other features stays untouched.
            if (bRemove)
            {
                await LayerWrapper.Select(pLayer, pObjectIDList, SelectionCombinationMethod.Subtract);
            }
            else
            {
                // In New mode the existing selection is cleared through the clear-selection
                // handler first. The next Select call then receives the same method again.
                if (EffectiveSelectionCombinationMethod() == SelectionCombinationMethod.New)
                {
                    btnClearSelection_Click(null, null);
                }

                await LayerWrapper.Select(pLayer, pObjectIDList, EffectiveSelectionCombinationMethod());
            }
        }

        /// <summary>
        /// Selects or deselects the junction-layer features whose model nodes have no connections
        /// in a graph built from the active model. Guards, matching and the final select follow the
        /// same steps as the dead-end pipe helper.
        /// </summary>
        private async void AddAllDisconnectedJunctionToSelection(bool bRemove)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (null == pAssetReginfo)
                return;

            LayerMappingInfo pJunctionLayerInfo = pAssetReginfo.GetJunctionLayerMappingInfo();
            if (null == pJunctionLayerInfo)
                return;
            string sIDField = pJunctionLayerInfo.IDField;
            if (string.IsNullOrEmpty(sIDField))
                return;

            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pJunctionLayerInfo.LayerName);
            if (null == pLayer)
                return;
            List<string> pAssetIDList;
            if (pAssetReginfo.IsWater())
            {
                var pModelInfo = ModelService.GetInstance().ModelInfo;
                if (null == pModelInfo)
                    return;

                if (null == pModelInfo.Junctions || pModelInfo.Junctions.Count < 1)
                    return;

                // Builds the connectivity graph from the water model; the graph's Nodes and their
                // Connections drive the filter below.
                var pGraphMap = GraphTree.Map.BuildModelMap(pModelInfo, null, null, true, false);
                if (null == pGraphMap)
                    return;

                if (null == pGraphMap.Nodes || pGraphMap.Nodes.Count < 1)
                    return;

                // A node counts as disconnected when Connections is null or empty, and its Name is
                // taken as the asset ID. For example, node "J7" with zero connections is listed,
                // while "J8" with one connection is not.
                pAssetIDList = pGraphMap.Nodes.Where(p => null == p.Connections || p.Connections.Count < 1).Select(x => x.Name).ToList();
            }
            else
            {
                var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (null == pModelInfo)
                    return;

                if (null == pModelInfo.Junctions || pModelInfo.Junctions.Count < 1)
                    return;

                // The SWMM model uses a different BuildModelMap overload, but the
                // disconnected-node filter below is identical.
                var pGraphMap = GraphTree.Map.BuildModelMap(pModelInfo, true);
                if (null == pGraphMap)
                    return;

                if (null == pGraphMap.Nodes || pGraphMap.Nodes.Count < 1)
                    return;

                pAssetIDList = pGraphMap.Nodes.Where(p => null == p.Connections || p.Connections.Count < 1).Select(x => x.Name).ToList();
            }

            if (null == pAssetIDList || pAssetIDList.Count < 1)
                return;

            var pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
            if (null == pAssetSelection || pAssetSelection.Count < 1)
                return;

            var pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.Item2, id => id, (up, id) => up).Select(p => p.Item1).ToList();
            if (null == pObjectIDList || pObjectIDList.Count < 1)
                return;

            if (bRemove)
            {
                await LayerWrapper.Select(pLayer, pObjectIDList, SelectionCombinationMethod.Subtract);
            }
            else
            {
                if (EffectiveSelectionCombinationMethod() == SelectionCombinationMethod.New)
                {
                    btnClearSelection_Click(null, null);
                }
                await LayerWrapper.Select(pLayer, pObjectIDList, EffectiveSelectionCombinationMethod());
            }
        }


        /// <summary>
        /// Selects or deselects the junction-layer features whose IDs the graph reports through
        /// GetDownstreamNodeList. Only the source of the ID list differs from the
        /// disconnected-junction helper.
        /// </summary>
        private async void AddAllDownstreamJunctionToSelection(bool bRemove)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (null == pAssetReginfo)
                return;

            LayerMappingInfo pJunctionLayerInfo = pAssetReginfo.GetJunctionLayerMappingInfo();
            if (null == pJunctionLayerInfo)
                return;
            string sIDField = pJunctionLayerInfo.IDField;
            if (string.IsNullOrEmpty(sIDField))
                return;

            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pJunctionLayerInfo.LayerName);
            if (null == pLayer)
                return;
            List<string> pAssetIDList;
            if (pAssetReginfo.IsWater())
            {
                var pModelInfo = ModelService.GetInstance().ModelInfo;
                if (null == pModelInfo)
                    return;

                if (null == pModelInfo.Junctions || pModelInfo.Junctions.Count < 1)
                    return;

                var pGraphMap = GraphTree.Map.BuildModelMap(pModelInfo, null, null, true, false);
                if (null == pGraphMap)
                    return;

                if (null == pGraphMap.Nodes || pGraphMap.Nodes.Count < 1)
                    return;

                pAssetIDList = pGraphMap.GetDownstreamNodeList();
            }
            else
            {
                var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (null == pModelInfo)
                    return;

                if (null == pModelInfo.Junctions || pModelInfo.Junctions.Count < 1)
                    return;

                var pGraphMap = GraphTree.Map.BuildModelMap(pModelInfo, true);
                if (null == pGraphMap)
                    return;

                if (null == pGraphMap.Nodes || pGraphMap.Nodes.Count < 1)
                    return;

                pAssetIDList = pGraphMap.GetDownstreamNodeList();
            }

            // An empty downstream list ends the method before any layer query, so the selection is
            // left as it was.
            if (null == pAssetIDList || pAssetIDList.Count < 1)
                return;

            var pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
            if (null == pAssetSelection || pAssetSelection.Count < 1)
                return;

            var pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.Item2, id => id, (up, id) => up).Select(p => p.Item1).ToList();
            if (null == pObjectIDList || pObjectIDList.Count < 1)
                return;

            if (bRemove)
            {
                await LayerWrapper.Select(pLayer, pObjectIDList, SelectionCombinationMethod.Subtract);
            }
            else
            {
                if (EffectiveSelectionCombinationMethod() == SelectionCombinationMethod.New)
                {
                    btnClearSelection_Click(null, null);
                }
                await LayerWrapper.Select(pLayer, pObjectIDList, EffectiveSelectionCombinationMethod());
            }
        }
        /// <summary>
        /// Selects or deselects the pipe or conduit features whose model records are active but
        /// lack a from-node or a to-node. No graph is built here; the test works directly on the
        /// model collections.
        /// </summary>
        private async void AddAllDisconnectedPipeToSelection(bool bRemove)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (null == pAssetReginfo)
                return;

            LayerMappingInfo pPipeLayerInfo = pAssetReginfo.GetPipeLayerMappingInfo();
            if (null == pPipeLayerInfo)
                return;

            string sIDField = pPipeLayerInfo.IDField;
            if (string.IsNullOrEmpty(sIDField))
                return;
            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pPipeLayerInfo.LayerName);
            if (null == pLayer)
                return;

            List<string> pAssetIDList;
            if (pAssetReginfo.IsWater())
            {
                var pModelInfo = ModelService.GetInstance().ModelInfo;
                if (null == pModelInfo)
                    return;

                if (null == pModelInfo.Pipes || pModelInfo.Pipes.Count < 1)
                    return;

                // Whitespace-only node IDs count as missing. For example, an active pipe with
                // FromNodeId "J1" and ToNodeId " " is listed, while an inactive pipe with both
                // ends blank is not.
                pAssetIDList = pModelInfo.Pipes.Where(p => p.Active && (string.IsNullOrWhiteSpace(p.FromNodeId) || string.IsNullOrWhiteSpace(p.ToNodeId))).Select(asset => asset.AssetId).ToList();
            }
            else
            {
                var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (null == pModelInfo)
                    return;

                if (null == pModelInfo.Conduits || pModelInfo.Conduits.Count < 1)
                    return;

                // The conduit branch applies the same test to the SWMM model's Conduits.
                pAssetIDList = pModelInfo.Conduits.Where(p => p.Active && (string.IsNullOrWhiteSpace(p.FromNodeId) || string.IsNullOrWhiteSpace(p.ToNodeId))).Select(asset => asset.AssetId).ToList();
            }
            if (null == pAssetIDList || pAssetIDList.Count < 1)
                return;

            var pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
            if (null == pAssetSelection || pAssetSelection.Count < 1)
                return;

            var pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.Item2, id => id, (up, id) => up).Select(p => p.Item1).ToList();
            if (null == pObjectIDList || pObjectIDList.Count < 1)
                return;

            if (bRemove)
            {
                await LayerWrapper.Select(pLayer, pObjectIDList, SelectionCombinationMethod.Subtract);
            }
            else
            {
                if (EffectiveSelectionCombinationMethod() == SelectionCombinationMethod.New)
                {
                    btnClearSelection_Click(null, null);
                }
                await LayerWrapper.Select(pLayer, pObjectIDList, EffectiveSelectionCombinationMethod());
            }
        }

        /// <summary>
        /// Selects or deselects the pipe-layer features whose ID value is absent from the model's
        /// pipe or conduit asset ID list. This is the inverse of the join-based helpers.
        /// </summary>
        private async void AddAllUnTwinPipesToSelection(bool bRemove)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (null == pAssetReginfo)
                return;

            LayerMappingInfo pPipeLayerInfo = pAssetReginfo.GetPipeLayerMappingInfo();
            if (null == pPipeLayerInfo)
                return;

            string sIDField = pPipeLayerInfo.IDField;
            if (string.IsNullOrEmpty(sIDField))
                return;
            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pPipeLayerInfo.LayerName);
            if (null == pLayer)
                return;

            List<string> pAssetIDList = null;
            if (pAssetReginfo.IsWater())
            {
                var pModelInfo = ModelService.GetInstance().ModelInfo;
                if (null == pModelInfo)
                    return;

                if (null == pModelInfo.Pipes || pModelInfo.Pipes.Count < 1)
                    return;
                // Every pipe is listed here whether it is active or not, so any pipe present in
                // the model keeps its feature out of the result.
                pAssetIDList = pModelInfo.Pipes.Select(x => x.AssetId).ToList();
            }
            else
            {
                var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (null == pModelInfo)
                    return;

                if (null == pModelInfo.Conduits || pModelInfo.Conduits.Count < 1)
                    return;

                pAssetIDList = pModelInfo.Conduits.Select(c => c.AssetId).ToList();
            }

            if (null == pAssetIDList || pAssetIDList.Count < 1)
                return;

            var pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
            if (null == pAssetSelection || pAssetSelection.Count < 1)
                return;

            // Keeps the features whose Item2 is not among the model IDs. For example, layer pairs
            // (5,"P1") and (6,"P3") against model IDs ["P1","P2"] give [6].
            var pObjectIDList = pAssetSelection.Where(o => !pAssetIDList.Contains(o.Item2)).Select(o => o.Item1).ToList();
            if (null == pObjectIDList || pObjectIDList.Count < 1)
                return;

            if (bRemove)
            {
                await LayerWrapper.Select(pLayer, pObjectIDList, SelectionCombinationMethod.Subtract);
            }
            else
            {
                if (EffectiveSelectionCombinationMethod() == SelectionCombinationMethod.New)
                {
                    btnClearSelection_Click(null, null);
                }
                await LayerWrapper.Select(pLayer, pObjectIDList, EffectiveSelectionCombinationMethod());
            }
        }

        /// <summary>
        /// Selects or deselects features on every mapped layer whose ID appears in the hyperlink
        /// info's ID list for that layer index. It returns early when the asset info or the
        /// hyperlink info is missing or empty.
        /// </summary>
        private async void AddAllHyperlinksToSelection(bool bRemove)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (null == pAssetReginfo)
                return;

            HyperlinkInfo pHyperlinkInfo = AssetService.GetInstance().GetHyperlinkInfo();
            if (null == pHyperlinkInfo || pHyperlinkInfo.IsEmpty())
                return;

            // The loop bound is inclusive: indices 0 through 5 (six layers) for water, and 0
            // through 10 (eleven layers) otherwise. Each index is passed to both LayerMappingInfo
            // and GetIDList.
            int nFromType = 0;
            int nToType = 0;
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

            // The clear in New mode happens once, before the loop, and each layer then uses Add.
            // Results from all layers therefore accumulate instead of each layer replacing the
            // previous one.
            if (!bRemove && EffectiveSelectionCombinationMethod() == SelectionCombinationMethod.New)
            {
                btnClearSelection_Click(null, null);
            }

            // Layers are processed one after another, each awaited in turn. A layer with missing
            // mapping, ID field, layer name, ID list, feature layer or match is skipped with
            // continue rather than ending the method.
            for (int i = nFromType; i<=nToType; i++)
            {
                var pLyrMappingInfo = pAssetReginfo.LayerMappingInfo(i);
                if (null == pLyrMappingInfo)
                    continue;

                string sIDField = pLyrMappingInfo.IDField;
                if (string.IsNullOrEmpty(sIDField))
                    continue;

                var sLayer = pLyrMappingInfo.LayerName;
                if(string.IsNullOrEmpty(sLayer))
                    continue;

                var pIDList = pHyperlinkInfo.GetIDList(i);
                if (null == pIDList || pIDList.Count < 1)
                    continue;

                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(sLayer);
                if (null == pLayer)
                    continue;
                var pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
                if (null == pAssetSelection || pAssetSelection.Count < 1)
                    continue;

                // Keeps only the features whose ID value is listed for this layer index, and
                // passes their Item1 values on as object IDs.
                var pObjectIDList = pAssetSelection.Where(o => pIDList.Contains(o.Item2)).Select(o => o.Item1).ToList();
                if (null == pObjectIDList || pObjectIDList.Count < 1)
                    continue;

                if (bRemove)
                {
                    await LayerWrapper.Select(pLayer, pObjectIDList, SelectionCombinationMethod.Subtract);
                }
                else
                {
                    await LayerWrapper.Select(pLayer, pObjectIDList, SelectionCombinationMethod.Add);
                }
            }
        }

        /// <summary>
        /// Routes the clicked menu item, by its exact text, to a selection helper or a
        /// SelectionTools action; every helper is called with bRemove false. Helpers are async
        /// void, so this handler returns before their selections are applied.
        /// </summary>
        private void btnAddSelection_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (null == e || null == e.ClickedItem || string.IsNullOrEmpty(e.ClickedItem.Text))
                return;

            var sText = e.ClickedItem.Text;
            // The "-----" item works as a separator and selects nothing.
            if (string.IsNullOrEmpty(sText) || sText == "-----")
                return;

            var pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (null == pAssetReginfo)
                return;

            // Each model type has its own label set. Check-valve, demand and surge-protection
            // entries exist only for water, while downstream junctions and the subcatchment,
            // outfall and other SWMM layers exist only otherwise. Text that matches nothing falls
            // to default and does nothing.
            if(pAssetReginfo.IsWater())
            {
                switch (sText)
                {
                    case "Demand Junctions":
                        AddAllDemandJunctionToSelection(false); break;
                    case "Junctions with Surge Protection Devices":
                        AddAllSPDJunctionToSelection(false); break;
                    case "Dead-End Junctions":
                        AddAllDeadEndJunctionToSelection(false); break;
                    case "Disconnected Junctions":
                        AddAllDisconnectedJunctionToSelection(false); break;
                    case "Junctions with More Than 2 Connections":
                        AddAllMoreThan2ConnectJunctionToSelection(false); break;

                    case "Pipes with Check Valves":
                        AddAllCVPipeToSelection(false); break;
                    // The pipe and conduit wording of each label leads to the same helper in both
                    // branches.
                    case "Dead-End Pipes":
                    case "Dead-End Conduits":
                        AddAllDeadEndPipeToSelection(false); break;
                    case "Disconnected Pipes":
                    case "Disconnected Conduits":
                        AddAllDisconnectedPipeToSelection(false); break;
                    case "UnTwin Pipes":
                    case "UnTwin Conduits":
                        AddAllUnTwinPipesToSelection(false); break;

                    case "Hyperlinks":
                        AddAllHyperlinksToSelection(false); break;
                    case "Add Connected Nodes":
                        SelectionTools.AddConnectedNode(); break;
                    case "Add Connected Links":
                        SelectionTools.AddConnectedLink(); break;
                    case "Reverse Selection":
                        SelectionTools.ReverseSelection(); break;
                    case "All Junctions":
                        AddDigitalTwinSelection(AssetIDType.JunctionLayer, false); break;
                    case "All Tanks":
                        AddDigitalTwinSelection(AssetIDType.TankLayer, false); break;
                    case "All Reservoirs":
                        AddDigitalTwinSelection(AssetIDType.ReservoirLayer, false); break;
                    case "All Pumps":
                        AddDigitalTwinSelection(AssetIDType.PumpLayer, false); break;
                    case "All Valves":
                        AddDigitalTwinSelection(AssetIDType.ValveLayer, false); break;
                    case "All Pipes":
                        AddDigitalTwinSelection(AssetIDType.PipeLayer, false); break;
                    default:
                        break;
                }
            }
            else
            {
                switch (sText)
                {
                    case "Dead-End Junctions":
                        AddAllDeadEndJunctionToSelection(false); break;
                    case "Disconnected Junctions":
                        AddAllDisconnectedJunctionToSelection(false); break;
                    case "Downstream Junctions":
                        AddAllDownstreamJunctionToSelection(false); break;

                    case "Junctions with More Than 2 Connections":
                        AddAllMoreThan2ConnectJunctionToSelection(false); break;

                    case "Dead-End Pipes":
                    case "Dead-End Conduits":
                        AddAllDeadEndPipeToSelection(false); break;
                    case "Disconnected Pipes":
                    case "Disconnected Conduits":
                        AddAllDisconnectedPipeToSelection(false); break;
                    case "UnTwin Pipes":
                    case "UnTwin Conduits":
                        AddAllUnTwinPipesToSelection(false); break;

                    case "Hyperlinks":
                        AddAllHyperlinksToSelection(false); break;
                    case "Add Connected Nodes":
                        SelectionTools.AddConnectedNode(); break;
                    case "Add Connected Links":
                        SelectionTools.AddConnectedLink(); break;
                    case "Add Connected Subcatchments":
                        SelectionTools.AddConnectedSubcatchment(); break;
                    case "Reverse Selection":
                        SelectionTools.ReverseSelection(); break;
                    case "All Junctions":
                        AddDigitalTwinSelection(AssetIDType.JunctionLayer, false); break;
                    case "All Outfalls":
                        AddDigitalTwinSelection(AssetIDType.OutfallLayer, false);break;
                    case "All Dividers":
                        AddDigitalTwinSelection(AssetIDType.DividersLayer, false); break;
                    case "All Storages":
                        AddDigitalTwinSelection(AssetIDType.StorageLayer, false); break;
                    case "All Pumps":
                        AddDigitalTwinSelection(AssetIDType.PumpLayer, false);break;
                    case "All Orifices":
                        AddDigitalTwinSelection(AssetIDType.OrificeLayer, false); break;
                    case "All Weirs":
                        AddDigitalTwinSelection(AssetIDType.WeirLayer, false);break;
                    case "All Outlets":
                        AddDigitalTwinSelection(AssetIDType.OutletLayer, false);break;
                    case "All Conduits":
                        AddDigitalTwinSelection(AssetIDType.ConduitLayer, false);break;
                    case "All Subcatchments":
                        AddDigitalTwinSelection(AssetIDType.SubcatchmentLayer, false);break;
                    case "All Raingages":
                        AddDigitalTwinSelection(AssetIDType.RaingageLayer, false);break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Looks up the ArcGIS Pro plug-in registered as "esri_mapping_openSelectionOptionsButton"
        /// and runs it only when it is an ICommand that reports it can execute; otherwise the click
        /// has no effect.
        /// </summary>
        private void btnSelectionOptions_Click(object sender, EventArgs e)
        {
            var pPlugInWrapper = FrameworkApplication.GetPlugInWrapper("esri_mapping_openSelectionOptionsButton", true);
            if (pPlugInWrapper is ICommand command && command.CanExecute(null))
                command.Execute(null);
        }
        /// <summary>
        /// Resolves the type name used by the tree menu commands. A root node gives its own name. A
        /// child node gives its parent's name, unless the parent is "Hydraulic", "Quality" or
        /// "Hydrology", in which case the child's own name is used. For example, "Control" under
        /// "Hydraulic" gives "Control", and any node under "Control" also gives "Control". With
        /// nothing selected it returns an empty string, and only one level up is examined.
        /// </summary>
        private string GetTwinTreeNodeType()
        {
            var vSelNode = treeViewModel.SelectedNode;
            if (null == vSelNode)
                return "";

            string sType = "";
            var vParentNode = vSelNode.Parent;
            if (null == vParentNode)
            {
                sType = vSelNode.Name;
            }
            else
            {
                sType = vSelNode.Parent.Name;
                if (sType == "Hydraulic" || sType == "Quality" || sType == "Hydrology")
                    sType = vSelNode.Name;
            }

            return sType;
        }
        /// <summary>
        /// Rebuilds the model tree through UpdateModelTree.
        /// </summary>
        private void mnuTwinRefresh_Click(object sender, EventArgs e)
        {
            UpdateModelTree();
        }
        /// <summary>
        /// Runs a batch action chosen by the selected node's Name: "SystemSafety" sends a
        /// RunSafetyModel command, "UDF" opens the multiple-zone run form, and any other name does
        /// nothing.
        /// </summary>
        private void mnuTwinBatchRun_Click(object sender, EventArgs e)
        {
            var vSelNode = treeViewModel.SelectedNode;
            if (null == vSelNode)
                return;

            if (vSelNode.Name == "SystemSafety")
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.RunSafetyModel });
            }
            else if(vSelNode.Name == "UDF")
            {
                // The UDF batch run is gated on the license check; when it fails, a message box is
                // shown and no form is created.
                if(!AssetModule.IsWaterProLicenseEligible())
                {
                    ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.", MessageCategory.MessageBox, null);
                    return;
                }

                var f = new frmRunMultipleUDFZones();
                // When Init returns false the dialog is never shown. Otherwise it opens modally,
                // owned by this control.
                if (!f.Init())
                    return;

                f.ShowDialog(this);
            }
        }

        /// <summary>
        /// Acts only when the resolved tree type is "Control". It sends the UpdateControlTable
        /// command and then marks both the digital twin and the current project as changed.
        /// </summary>
        private void mnuTwinTable_Click(object sender, EventArgs e)
        {
            string sType = GetTwinTreeNodeType();
            if (string.IsNullOrEmpty(sType))
                return;

            if (sType != "Control")
                return;

            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.UpdateControlTable });

            // Both flags are set after the command is sent, so the changed control table counts as
            // unsaved work for the service and for the ArcGIS Pro project.
            AssetService.GetInstance().IsDigitalTwinDirty = true;
            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
        }
    }
}
