/*
 * Changes the map selection of water or sewer network assets, and turns a clicked or drawn shape
 * into assets. The registry from AssetService says whether the water or the sewer set of asset
 * types applies, and maps each type code to a layer and an ID field. The model from ModelService
 * supplies each link's end nodes and each subcatchment's outlet. The network commands read the
 * current selection through LayerWrapper, work out the related asset IDs in memory, then hand them
 * to AssetModule.RunSelection one type at a time. Point picking searches each mapped layer; when
 * several assets are hit, it waits on a shared completion source that one reused picker form
 * completes.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Interop;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Static holder of the selection commands. The only state is the picker form and the pending
    /// pick that SelectAssets(Geometry) calls share.
    /// </summary>
    public class SelectionTools
    {
        /// <summary>
        /// Picker form kept across calls. A user close hides it instead of closing it, so it is
        /// only rebuilt after it has really been closed and disposed.
        /// </summary>
        private static frmSearchID _cachedFrm;
        /// <summary>
        /// Completion source of the pick in progress. The form's handlers read this field at the
        /// moment they fire, so replacing it redirects them to the newest caller.
        /// </summary>
        private static TaskCompletionSource<AssetInfo> _tcs;

        /// <summary>
        /// Clears the layer's selection on the ArcGIS Pro worker thread through QueuedTask. Because
        /// the method is async void, callers cannot await it and get control back before the clear
        /// has necessarily run.
        /// </summary>
        public static async void ClearSelection(FeatureLayer pFeatureLayer)
        {
            await QueuedTask.Run(() =>
            {
                pFeatureLayer.ClearSelection();
            }, TaskCreationOptions.None);
        }

        /// <summary>
        /// Inverts the selection layer by layer, over every asset type code from the first node
        /// type to the last type of the active network. For each layer it takes all object IDs
        /// minus the selected ones, clears the layer, and adds the remainder: with IDs {1,2,3,4}
        /// and {2} selected, {1,3,4} ends up selected.
        /// </summary>
        public static async void ReverseSelection()
        {
            // With nothing of any asset kind selected, a warning is shown and no layer is touched.
            if (false == await AssetModule.HasSelectionAsync(AssetIDType.ALL))
            {
                ServiceModule.ShowMsg("No assets have been selected.", MessageCategory.Warning);

                return;
            }

            // Without an asset registry there is no type-to-layer mapping, so the command does
            // nothing.
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo is null)
                return;

            // Type codes are walked as consecutive integers between these bounds. Every code in
            // between is tried, and codes without a usable mapping are skipped.
            int nFromType = 0, nToType = 0;
            if (pAssetReginfo.IsWater())
            {
                nFromType = AssetType.ASSET_WATER_JUNCTION;
                nToType = AssetType.ASSET_WATER_PIPE;
            }
            else
            {
                nFromType = AssetType.ASSET_SEWER_MANHOLE;
                nToType = AssetType.ASSET_SEWER_EFFLUENT;
            }

            for (int i = nFromType; i <= nToType; i++)
            {
                // Types with no mapping, no layer name or no layer in the map are skipped, and
                // their selection is left as it was.
                LayerMappingInfo pLyrMappingInfo = pAssetReginfo.LayerMappingInfo(i);
                if (pLyrMappingInfo is null)
                    continue;

                string sLayer = pLyrMappingInfo.LayerName;
                if (string.IsNullOrEmpty(sLayer))
                    continue;

                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(sLayer);
                if (pLayer is null)
                    continue;

                // The true flag fetches every object ID in the layer. An empty layer is skipped
                // before its selection is cleared.
                HashSet<long> pAllSet = await LayerWrapper.GetObjectIDSet(pLayer, true);//All
                if (pAllSet is null || pAllSet.Count < 1)
                    continue;

                // The false flag fetches only the selected object IDs. With none selected, the
                // whole layer becomes the new selection.
                HashSet<long> pSelectSet = await LayerWrapper.GetObjectIDSet(pLayer, false);//Selected
                if (pSelectSet is not null && pSelectSet.Count > 0)
                {
                    pAllSet.ExceptWith(pSelectSet);
                }

                // This call is not awaited, so the clear is queued and the loop moves on to the
                // Add without waiting for it.
                ClearSelection(pLayer);

                List<long> pObjectIDList = pAllSet.ToList();
                // When every feature was selected, the remainder is empty, so the layer keeps a
                // cleared selection and nothing is added.
                if (pObjectIDList is null || pObjectIDList.Count < 1)
                    continue;

                // Add merges the IDs with whatever is selected at that moment; after the clear,
                // that gives the inverse set.
                await LayerWrapper.Select(pLayer, pObjectIDList, SelectionCombinationMethod.Add);
            }
        }

        /// <summary>
        /// Selects the end nodes of the selected links. Selected link IDs are read per link layer
        /// through the mapped ID field and looked up in the network model. Each link's from and to
        /// node IDs are pooled into one set, and that set is then applied to every node type.
        /// </summary>
        public static async void AddConnectedNode()
        {
            // LINKSONLY limits the check to link layers. With no link selected, a warning is shown
            // and nothing changes.
            if (false == await AssetModule.HasSelectionAsync(AssetIDType.LINKSONLY))
            {
                ServiceModule.ShowMsg("No links have been selected.", MessageCategory.Warning);
                return;
            }

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo is null)
                return;

            int nFromType = 0, nToType = 0;

            WaterModelInfo pWaterModelInfo = null;
            SWMMModelInfo pSWMMModelInfo = null;

            // Water links run from the pump code to the pipe code. The water model must be loaded,
            // or the command stops.
            if (pAssetReginfo.IsWater())
            {
                nFromType = AssetType.ASSET_WATER_PUMP;
                nToType = AssetType.ASSET_WATER_PIPE;

                pWaterModelInfo = ModelService.GetInstance().ModelInfo;
                if (pWaterModelInfo is null)
                    return;
            }
            else
            {
                // Sewer links run from the pump code to the conduit code and are resolved through
                // the SWMM model, which must be loaded.
                nFromType = AssetType.ASSET_SEWER_PUMP;
                nToType = AssetType.ASSET_SEWER_CONDUIT;

                pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModelInfo is null)
                    return;
            }

            // Pool of node IDs from all selected links. Because it is a set, a node shared by
            // several links appears once: pipes P1 (J1 to J2) and P2 (J2 to J3) give {J1, J2, J3}.
            HashSet<string> pAllIDSet = new HashSet<string>();
            for (int i = nFromType; i <= nToType; i++)
            {
                LayerMappingInfo pLyrMappingInfo = pAssetReginfo.LayerMappingInfo(i);
                if (pLyrMappingInfo is null)
                    continue;

                string sLayer = pLyrMappingInfo.LayerName;
                if (string.IsNullOrEmpty(sLayer))
                    continue;

                string sIDField = pLyrMappingInfo.IDField;
                if (string.IsNullOrEmpty(sIDField))
                    continue;

                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(sLayer);
                if (pLayer is null)
                    continue;

                // IDs come from the layer's ID field, not from object IDs, so they can be matched
                // against the model dictionary keys.
                HashSet<string> pSelectSet = await LayerWrapper.GetSelectionIDSet(pLayer, sIDField);//Selected
                if (pSelectSet is null || pSelectSet.Count < 1)
                    continue;

                // Each link type is resolved through its own model dictionary. Codes in the range
                // with no branch below add nothing.
                if (pAssetReginfo.IsWater())
                {
                    if (i == AssetType.ASSET_WATER_PUMP)
                    {
                        Dictionary<string, CyneTra.Core.Water.Pump> pDict = pWaterModelInfo.GetPumpDictionary();
                        foreach (string sID in pSelectSet)
                        {
                            // Selected features whose ID is missing from the model, or whose entry
                            // is null, are ignored. Empty end-node IDs are never pooled.
                            if (!pDict.ContainsKey(sID))
                                continue;

                            CyneTra.Core.Water.Pump pAsset = pDict[sID];
                            if (pAsset is null)
                                continue;

                            if (!string.IsNullOrEmpty(pAsset.FromNodeId) && !pAllIDSet.Contains(pAsset.FromNodeId))
                                pAllIDSet.Add(pAsset.FromNodeId);

                            if (!string.IsNullOrEmpty(pAsset.ToNodeId) && !pAllIDSet.Contains(pAsset.ToNodeId))
                                pAllIDSet.Add(pAsset.ToNodeId);
                        }
                    }
                    else if (i == AssetType.ASSET_WATER_VALVE)
                    {
                        // Valves pool their end nodes the same way as pumps.
                        Dictionary<string, Valve> pDict = pWaterModelInfo.GetValveDictionary();
                        foreach (string sID in pSelectSet)
                        {
                            if (!pDict.ContainsKey(sID))
                                continue;

                            Valve pAsset = pDict[sID];
                            if (pAsset is null)
                                continue;

                            if (!string.IsNullOrEmpty(pAsset.FromNodeId) && !pAllIDSet.Contains(pAsset.FromNodeId))
                                pAllIDSet.Add(pAsset.FromNodeId);

                            if (!string.IsNullOrEmpty(pAsset.ToNodeId) && !pAllIDSet.Contains(pAsset.ToNodeId))
                                pAllIDSet.Add(pAsset.ToNodeId);
                        }
                    }
                    else if (i == AssetType.ASSET_WATER_PIPE)
                    {
                        // Pipes pool their end nodes the same way as pumps.
                        Dictionary<string, Pipe> pDict = pWaterModelInfo.GetPipeDictionary();
                        foreach (string sID in pSelectSet)
                        {
                            if (!pDict.ContainsKey(sID))
                                continue;

                            Pipe pAsset = pDict[sID];
                            if (pAsset is null)
                                continue;

                            if (!string.IsNullOrEmpty(pAsset.FromNodeId) && !pAllIDSet.Contains(pAsset.FromNodeId))
                                pAllIDSet.Add(pAsset.FromNodeId);

                            if (!string.IsNullOrEmpty(pAsset.ToNodeId) && !pAllIDSet.Contains(pAsset.ToNodeId))
                                pAllIDSet.Add(pAsset.ToNodeId);
                        }
                    }
                }
                else
                {
                    // The sewer branches mirror the water ones, using the SWMM model's pump,
                    // orifice, weir, outlet and conduit dictionaries.
                    if (i == AssetType.ASSET_SEWER_PUMP)
                    {
                        Dictionary<string, CyneTra.Core.SWMM.Pump> pDict = pSWMMModelInfo.GetPumpDictionary();
                        foreach (string sID in pSelectSet)
                        {
                            if (!pDict.ContainsKey(sID))
                                continue;

                            CyneTra.Core.SWMM.Pump pAsset = pDict[sID];
                            if (pAsset is null)
                                continue;

                            if (!string.IsNullOrEmpty(pAsset.FromNodeId) && !pAllIDSet.Contains(pAsset.FromNodeId))
                                pAllIDSet.Add(pAsset.FromNodeId);

                            if (!string.IsNullOrEmpty(pAsset.ToNodeId) && !pAllIDSet.Contains(pAsset.ToNodeId))
                                pAllIDSet.Add(pAsset.ToNodeId);
                        }
                    }
                    else if (i == AssetType.ASSET_SEWER_ORIFICE)
                    {
                        Dictionary<string, Orifice> pDict = pSWMMModelInfo.GetOrificeDictionary();
                        foreach (string sID in pSelectSet)
                        {
                            if (!pDict.ContainsKey(sID))
                                continue;

                            Orifice pAsset = pDict[sID];
                            if (pAsset is null)
                                continue;

                            if (!string.IsNullOrEmpty(pAsset.FromNodeId) && !pAllIDSet.Contains(pAsset.FromNodeId))
                                pAllIDSet.Add(pAsset.FromNodeId);

                            if (!string.IsNullOrEmpty(pAsset.ToNodeId) && !pAllIDSet.Contains(pAsset.ToNodeId))
                                pAllIDSet.Add(pAsset.ToNodeId);
                        }
                    }
                    else if (i == AssetType.ASSET_SEWER_WEIR)
                    {
                        Dictionary<string, Weir> pDict = pSWMMModelInfo.GetWeirDictionary();
                        foreach (string sID in pSelectSet)
                        {
                            if (!pDict.ContainsKey(sID))
                                continue;

                            Weir pAsset = pDict[sID];
                            if (pAsset is null)
                                continue;

                            if (!string.IsNullOrEmpty(pAsset.FromNodeId) && !pAllIDSet.Contains(pAsset.FromNodeId))
                                pAllIDSet.Add(pAsset.FromNodeId);

                            if (!string.IsNullOrEmpty(pAsset.ToNodeId) && !pAllIDSet.Contains(pAsset.ToNodeId))
                                pAllIDSet.Add(pAsset.ToNodeId);
                        }
                    }
                    else if (i == AssetType.ASSET_SEWER_OUTLET)
                    {
                        Dictionary<string, Outlet> pDict = pSWMMModelInfo.GetOutletDictionary();
                        foreach (string sID in pSelectSet)
                        {
                            if (!pDict.ContainsKey(sID))
                                continue;

                            Outlet pAsset = pDict[sID];
                            if (pAsset is null)
                                continue;

                            if (!string.IsNullOrEmpty(pAsset.FromNodeId) && !pAllIDSet.Contains(pAsset.FromNodeId))
                                pAllIDSet.Add(pAsset.FromNodeId);

                            if (!string.IsNullOrEmpty(pAsset.ToNodeId) && !pAllIDSet.Contains(pAsset.ToNodeId))
                                pAllIDSet.Add(pAsset.ToNodeId);
                        }
                    }
                    else if (i == AssetType.ASSET_SEWER_CONDUIT)
                    {
                        // Conduits are read from the SWMM model's pipe dictionary.
                        Dictionary<string, Conduit> pDict = pSWMMModelInfo.GetPipeDictionary();
                        foreach (string sID in pSelectSet)
                        {
                            if (!pDict.ContainsKey(sID))
                                continue;

                            Conduit pAsset = pDict[sID];
                            if (pAsset is null)
                                continue;

                            if (!string.IsNullOrEmpty(pAsset.FromNodeId) && !pAllIDSet.Contains(pAsset.FromNodeId))
                                pAllIDSet.Add(pAsset.FromNodeId);

                            if (!string.IsNullOrEmpty(pAsset.ToNodeId) && !pAllIDSet.Contains(pAsset.ToNodeId))
                                pAllIDSet.Add(pAsset.ToNodeId);
                        }
                    }
                }
            }

            // If no end node was found, there is nothing to select.
            if (pAllIDSet is null || pAllIDSet.Count < 1)
                return;

            // Node types span junction to reservoir for water and manhole to outfall for sewer.
            if (pAssetReginfo.IsWater())
            {
                nFromType = AssetType.ASSET_WATER_JUNCTION;
                nToType = AssetType.ASSET_WATER_RESERVOIR;
            }
            else
            {
                nFromType = AssetType.ASSET_SEWER_MANHOLE;
                nToType = AssetType.ASSET_SEWER_OUTFALL;
            }

            // The whole pooled set is passed for each node type rather than split by type, so
            // every call also receives IDs that belong to other node types. How they are matched
            // against a layer is left to RunSelection.
            for (int i = nFromType; i <= nToType; i++)
            {
                await AssetModule.RunSelection(pAllIDSet, i);
            }
        }

        /// <summary>
        /// Selects the links attached to the selected nodes. Selected node IDs from every node
        /// layer are pooled, then every link in the model is scanned; a link qualifies when either
        /// end node is in the pool. Matches are selected one link type at a time.
        /// </summary>
        public static async void AddConnectedLink()
        {
            // NODESONLY limits the check to node layers. With no node selected, a warning is shown
            // and nothing changes.
            if (false == await AssetModule.HasSelectionAsync(AssetIDType.NODESONLY))
            {
                ServiceModule.ShowMsg("No nodes have been selected.", MessageCategory.Warning);
                return;
            }

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo is null)
                return;

            int nFromType = 0, nToType = 0;

            WaterModelInfo pWaterModelInfo = null;
            SWMMModelInfo pSWMMModelInfo = null;

            // Node types and the model are chosen by network, and the command stops if that model
            // is not loaded.
            if (pAssetReginfo.IsWater())
            {
                nFromType = AssetType.ASSET_WATER_JUNCTION;
                nToType = AssetType.ASSET_WATER_RESERVOIR;

                pWaterModelInfo = ModelService.GetInstance().ModelInfo;
                if (pWaterModelInfo is null)
                    return;
            }
            else
            {
                nFromType = AssetType.ASSET_SEWER_MANHOLE;
                nToType = AssetType.ASSET_SEWER_OUTFALL;

                pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModelInfo is null)
                    return;
            }

            // Union of the selected node IDs across all node layers, taken from each layer's ID
            // field.
            HashSet<string> pAllIDSet = new HashSet<string>();
            for (int i = nFromType; i <= nToType; i++)
            {
                LayerMappingInfo pLyrMappingInfo = pAssetReginfo.LayerMappingInfo(i);
                if (pLyrMappingInfo is null)
                    continue;

                string sLayer = pLyrMappingInfo.LayerName;
                if (string.IsNullOrEmpty(sLayer))
                    continue;

                string sIDField = pLyrMappingInfo.IDField;
                if (string.IsNullOrEmpty(sIDField))
                    continue;

                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(sLayer);
                if (pLayer is null)
                    continue;

                HashSet<string> pSelectSet = await LayerWrapper.GetSelectionIDSet(pLayer, sIDField);//Selected
                if (pSelectSet is null || pSelectSet.Count < 1)
                    continue;

                pAllIDSet.UnionWith(pSelectSet);
            }

            // With no selected node IDs readable, no link can match.
            if (pAllIDSet is null || pAllIDSet.Count < 1)
                return;

            if (pAssetReginfo.IsWater())
            {
                nFromType = AssetType.ASSET_WATER_PUMP;
                nToType = AssetType.ASSET_WATER_PIPE;
            }
            else
            {
                nFromType = AssetType.ASSET_SEWER_PUMP;
                nToType = AssetType.ASSET_SEWER_CONDUIT;
            }

            // Each link type gets a fresh ID set, so RunSelection receives only links of that
            // type.
            for (int i = nFromType; i <= nToType; i++)
            {
                HashSet<string> pIDSet = new HashSet<string>();
                if (pAssetReginfo.IsWater())
                {
                    // Scans every pump in the model, because links are found here by their end
                    // nodes rather than from a selection.
                    if (i == AssetType.ASSET_WATER_PUMP)
                    {
                        // A missing list skips only that link type.
                        if (pWaterModelInfo.Pumps is null)
                            continue;

                        foreach (CyneTra.Core.Water.Pump pAsset in pWaterModelInfo.Pumps)
                        {
                            // Links without an asset ID cannot be selected by ID and are skipped.
                            string sAssetID = pAsset.AssetId;
                            if (string.IsNullOrEmpty(sAssetID))
                                continue;

                            // A from-node match adds the link and moves on, skipping the to-node
                            // test. For example, with node J1 selected and pipes P1 (J1 to J2), P2
                            // (J3 to J1) and P3 (J2 to J3), the set becomes {P1, P2}.
                            if (!string.IsNullOrEmpty(pAsset.FromNodeId) && pAllIDSet.Contains(pAsset.FromNodeId))
                            {
                                if (!pIDSet.Contains(sAssetID))
                                {
                                    pIDSet.Add(sAssetID);
                                    continue;
                                }
                            }

                            // Reached when the from node did not match or the ID was already
                            // present; a match on either end is enough.
                            if (!string.IsNullOrEmpty(pAsset.ToNodeId) && pAllIDSet.Contains(pAsset.ToNodeId))
                            {
                                if (!pIDSet.Contains(sAssetID))
                                {
                                    pIDSet.Add(sAssetID);
                                }
                            }
                        }
                    }
                    else if (i == AssetType.ASSET_WATER_VALVE)
                    {
                        if (pWaterModelInfo.Valves is null)
                            continue;

                        foreach (Valve pAsset in pWaterModelInfo.Valves)
                        {
                            string sAssetID = pAsset.AssetId;
                            if (string.IsNullOrEmpty(sAssetID))
                                continue;

                            if (!string.IsNullOrEmpty(pAsset.FromNodeId) && pAllIDSet.Contains(pAsset.FromNodeId))
                            {
                                if (!pIDSet.Contains(sAssetID))
                                {
                                    pIDSet.Add(sAssetID);
                                    continue;
                                }
                            }

                            if (!string.IsNullOrEmpty(pAsset.ToNodeId) && pAllIDSet.Contains(pAsset.ToNodeId))
                            {
                                if (!pIDSet.Contains(sAssetID))
                                {
                                    pIDSet.Add(sAssetID);
                                }
                            }
                        }
                    }
                    else if (i == AssetType.ASSET_WATER_PIPE)
                    {
                        if (pWaterModelInfo.Pipes is null)
                            continue;

                        foreach (Pipe pAsset in pWaterModelInfo.Pipes)
                        {
                            string sAssetID = pAsset.AssetId;
                            if (string.IsNullOrEmpty(sAssetID))
                                continue;

                            if (!string.IsNullOrEmpty(pAsset.FromNodeId) && pAllIDSet.Contains(pAsset.FromNodeId))
                            {
                                if (!pIDSet.Contains(sAssetID))
                                {
                                    pIDSet.Add(sAssetID);
                                    continue;
                                }
                            }

                            if (!string.IsNullOrEmpty(pAsset.ToNodeId) && pAllIDSet.Contains(pAsset.ToNodeId))
                            {
                                if (!pIDSet.Contains(sAssetID))
                                {
                                    pIDSet.Add(sAssetID);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The sewer branches scan the SWMM model's pump, orifice, weir, outlet and
                    // conduit lists with the same end-node test.
                    if (i == AssetType.ASSET_SEWER_PUMP)
                    {
                        if (pSWMMModelInfo.Pumps is null)
                            continue;

                        foreach (CyneTra.Core.SWMM.Pump pAsset in pSWMMModelInfo.Pumps)
                        {
                            string sAssetID = pAsset.AssetId;
                            if (string.IsNullOrEmpty(sAssetID))
                                continue;

                            if (!string.IsNullOrEmpty(pAsset.FromNodeId) && pAllIDSet.Contains(pAsset.FromNodeId))
                            {
                                if (!pIDSet.Contains(sAssetID))
                                {
                                    pIDSet.Add(sAssetID);
                                    continue;
                                }
                            }

                            if (!string.IsNullOrEmpty(pAsset.ToNodeId) && pAllIDSet.Contains(pAsset.ToNodeId))
                            {
                                if (!pIDSet.Contains(sAssetID))
                                {
                                    pIDSet.Add(sAssetID);
                                }
                            }
                        }
                    }
                    else if (i == AssetType.ASSET_SEWER_ORIFICE)
                    {
                        if (pSWMMModelInfo.Orifices is null)
                            continue;

                        foreach (Orifice pAsset in pSWMMModelInfo.Orifices)
                        {
                            string sAssetID = pAsset.AssetId;
                            if (string.IsNullOrEmpty(sAssetID))
                                continue;

                            if (!string.IsNullOrEmpty(pAsset.FromNodeId) && pAllIDSet.Contains(pAsset.FromNodeId))
                            {
                                if (!pIDSet.Contains(sAssetID))
                                {
                                    pIDSet.Add(sAssetID);
                                    continue;
                                }
                            }

                            if (!string.IsNullOrEmpty(pAsset.ToNodeId) && pAllIDSet.Contains(pAsset.ToNodeId))
                            {
                                if (!pIDSet.Contains(sAssetID))
                                {
                                    pIDSet.Add(sAssetID);
                                }
                            }
                        }
                    }
                    else if (i == AssetType.ASSET_SEWER_WEIR)
                    {
                        if (pSWMMModelInfo.Weirs is null)
                            continue;

                        foreach (Weir pAsset in pSWMMModelInfo.Weirs)
                        {
                            string sAssetID = pAsset.AssetId;
                            if (string.IsNullOrEmpty(sAssetID))
                                continue;

                            if (!string.IsNullOrEmpty(pAsset.FromNodeId) && pAllIDSet.Contains(pAsset.FromNodeId))
                            {
                                if (!pIDSet.Contains(sAssetID))
                                {
                                    pIDSet.Add(sAssetID);
                                    continue;
                                }
                            }

                            if (!string.IsNullOrEmpty(pAsset.ToNodeId) && pAllIDSet.Contains(pAsset.ToNodeId))
                            {
                                if (!pIDSet.Contains(sAssetID))
                                {
                                    pIDSet.Add(sAssetID);
                                }
                            }
                        }
                    }
                    else if (i == AssetType.ASSET_SEWER_OUTLET)
                    {
                        if (pSWMMModelInfo.Outlets is null)
                            continue;

                        foreach (Outlet pAsset in pSWMMModelInfo.Outlets)
                        {
                            string sAssetID = pAsset.AssetId;
                            if (string.IsNullOrEmpty(sAssetID))
                                continue;

                            if (!string.IsNullOrEmpty(pAsset.FromNodeId) && pAllIDSet.Contains(pAsset.FromNodeId))
                            {
                                if (!pIDSet.Contains(sAssetID))
                                {
                                    pIDSet.Add(sAssetID);
                                    continue;
                                }
                            }

                            if (!string.IsNullOrEmpty(pAsset.ToNodeId) && pAllIDSet.Contains(pAsset.ToNodeId))
                            {
                                if (!pIDSet.Contains(sAssetID))
                                {
                                    pIDSet.Add(sAssetID);
                                }
                            }
                        }
                    }
                    else if (i == AssetType.ASSET_SEWER_CONDUIT)
                    {
                        if (pSWMMModelInfo.Conduits is null)
                            continue;

                        foreach (Conduit pAsset in pSWMMModelInfo.Conduits)
                        {
                            string sAssetID = pAsset.AssetId;
                            if (string.IsNullOrEmpty(sAssetID))
                                continue;

                            if (!string.IsNullOrEmpty(pAsset.FromNodeId) && pAllIDSet.Contains(pAsset.FromNodeId))
                            {
                                if (!pIDSet.Contains(sAssetID))
                                {
                                    pIDSet.Add(sAssetID);
                                    continue;
                                }
                            }

                            if (!string.IsNullOrEmpty(pAsset.ToNodeId) && pAllIDSet.Contains(pAsset.ToNodeId))
                            {
                                if (!pIDSet.Contains(sAssetID))
                                {
                                    pIDSet.Add(sAssetID);
                                }
                            }
                        }
                    }
                }

                // Types with no attached links are skipped instead of calling RunSelection with an
                // empty set.
                if (pIDSet is null || pIDSet.Count < 1)
                    continue;

                await AssetModule.RunSelection(pIDSet, i);
            }
        }

        /// <summary>
        /// Selects the sewer subcatchments that drain to the selected nodes or subcatchments, by
        /// matching each subcatchment's Outlet against the pooled selected IDs. Only sewer type
        /// codes are used, with no water check. The command stops early if the SWMM model or its
        /// subcatchment list is missing or empty.
        /// </summary>
        public static async void AddConnectedSubcatchment()
        {
            if (false == await AssetModule.HasSelectionAsync(AssetIDType.SUBCATCHMENTANDNODES))
            {
                ServiceModule.ShowMsg("No nodes or subcatchments have been selected.", MessageCategory.Warning);
                return;
            }

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo is null)
                return;

            int nFromType = 0, nToType = 0;

            // The range runs from manhole to subcatchment. Codes in between that are neither nodes
            // nor the subcatchment type are skipped below.
            nFromType = AssetType.ASSET_SEWER_MANHOLE;
            nToType = AssetType.ASSET_SEWER_SUBCATCHMENT;

            SWMMModelInfo pSWMMModelInfo = null;
            pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo is null)
                return;

            if (pSWMMModelInfo.Subcatchments is null || pSWMMModelInfo.Subcatchments.Count < 1)
                return;

            HashSet<string> pAllIDSet = new HashSet<string>();
            for (int i = nFromType; i <= nToType; i++)
            {
                // Only node types and the subcatchment type contribute selected IDs.
                if (false == pAssetReginfo.IsNode(i) && i != AssetType.ASSET_SEWER_SUBCATCHMENT)
                    continue;

                LayerMappingInfo pLyrMappingInfo = pAssetReginfo.LayerMappingInfo(i);
                if (pLyrMappingInfo is null)
                    continue;

                string sLayer = pLyrMappingInfo.LayerName;
                if (string.IsNullOrEmpty(sLayer))
                    continue;

                string sIDField = pLyrMappingInfo.IDField;
                if (string.IsNullOrEmpty(sIDField))
                    continue;

                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(sLayer);
                if (pLayer is null)
                    continue;

                HashSet<string> pSelectSet = await LayerWrapper.GetSelectionIDSet(pLayer, sIDField);//Selected
                if (pSelectSet is null || pSelectSet.Count < 1)
                    continue;

                // Selected subcatchment IDs are pooled as well, so a subcatchment whose outlet is
                // another selected subcatchment is also picked up; SWMM lets a subcatchment outlet
                // be a node or a subcatchment.
                pAllIDSet.UnionWith(pSelectSet);
            }

            if (pAllIDSet is null || pAllIDSet.Count < 1)
                return;

            HashSet<string> pIDSet = new HashSet<string>();
            // Only the Outlet field is compared. With manhole M1 selected, subcatchments S1 and S2
            // draining to M1 are selected and S3 draining to M2 is not.
            foreach (Subcatchment pAsset in pSWMMModelInfo.Subcatchments)
            {
                string sAssetID = pAsset.AssetId;
                if (string.IsNullOrEmpty(sAssetID))
                    continue;

                if (!string.IsNullOrEmpty(pAsset.Outlet) && pAllIDSet.Contains(pAsset.Outlet))
                {
                    if (!pIDSet.Contains(sAssetID))
                    {
                        pIDSet.Add(sAssetID);
                    }
                }
            }

            if (pIDSet is null || pIDSet.Count < 1)
                return;

            // All matches are applied to the single subcatchment type.
            await AssetModule.RunSelection(pIDSet, AssetType.ASSET_SEWER_SUBCATCHMENT);
            return;
        }

        /// <summary>
        /// Turns a clicked or drawn geometry into a single asset. It runs the list search over all
        /// types with attribute read, flash, node-first and visible-only on and zoom off. No hit
        /// gives null, one hit is returned directly, and several hits open the picker form and wait
        /// for the user. The result is null when the user closes the form, the list cannot be
        /// shown, or a newer call takes over.
        /// </summary>
        public static async Task<AssetInfo> SelectAssets(Geometry pGeometry)
        {
            List<AssetInfo> pAssetList = await SelectAssets(AssetIDType.ALL, pGeometry, true, true, true, false, true, true);
            if (pAssetList is null || pAssetList.Count < 1)
                return null;

            if (pAssetList.Count == 1)
                return pAssetList[0];

            // A newer call completes the previous pending pick with null so that caller is
            // released. It then installs a fresh source for the form handlers to complete.
            if (_tcs != null && !_tcs.Task.IsCompleted)
            {
                _tcs.TrySetResult(null);
            }
            _tcs = new TaskCompletionSource<AssetInfo>();

            // The form work runs on the WPF UI thread. Awaiting this waits only for the block
            // below, not for the user's choice.
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // The form and its handlers are created once. The handlers read _tcs instead of a
                // captured source, so they always complete the current pick.
                if (_cachedFrm == null || _cachedFrm.IsDisposed)
                {
                    _cachedFrm = new frmSearchID();
                    _cachedFrm.FormClosing += (s, e) =>
                    {
                        // Only a user close becomes a hide plus a null result. Other close reasons
                        // let the form close and be disposed, so the next call builds a new one.
                        if (e.CloseReason == CloseReason.UserClosing)
                        {
                            e.Cancel = true;
                            _cachedFrm.Hide();
                            _tcs?.TrySetResult(null);
                        }
                    };
                    // The chosen asset completes the current pick, read at choice time like above.
                    _cachedFrm.AssetSelected += pChosen => _tcs?.TrySetResult(pChosen);
                }

                // If the form rejects the list, the pick ends with null and the form is not shown.
                if (_cachedFrm.PopulateAssetInfos(pAssetList) == false)
                {
                    _tcs.TrySetResult(null);
                    return;
                }

                // The form is owned by the ArcGIS Pro main window by wrapping that window's native
                // handle.
                System.Windows.Window window = System.Windows.Application.Current.MainWindow;
                WindowInteropHelper helper = new WindowInteropHelper(window);
                Win32Window win32Window = new Win32Window(helper.Handle);

                // A form that is already visible is only refilled with the new list, not shown
                // again.
                if (!_cachedFrm.Visible)
                {
                    _cachedFrm.Show(win32Window);
                    _cachedFrm.Activate();
                }
            });

            // Completes when the user picks an asset, closes the form, or a newer call replaces
            // this source.
            return await _tcs.Task;
        }

        /// <summary>
        /// Searches the mapped layers of the active network for features meeting the geometry and
        /// collects them in layer order. Null geometry or a missing registry gives null; otherwise
        /// the list may be empty. Only the first asset found has its attributes read, the map
        /// zoomed and the feature flashed, and each only when its flag asks for it.
        /// </summary>
        public static async Task<List<AssetInfo>> SelectAssets(AssetIDType nIDType, Geometry pGeometry = null, bool bReadAttribute = true, bool bReadID = true, bool bFlash = true, bool bZoom = false, bool bNodeFirst = false, bool bVisibleOnly = false)
        {
            if (pGeometry is null)
                return null;

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo is null)
                return null;

            // Cap on collected assets, checked only before each layer is searched.
            int MAX_ASSETS = 10;

            double rBufferDistance = -1;
            MapPoint pMapPoint = null;
            Geometry pSearchGeo;
            // A point is widened into a buffer polygon of the tolerance so nearby features are
            // hit. Other geometries are used as given; for them the distance stays -1, and it is
            // read only for points.
            if (pGeometry is MapPoint)
            {
                rBufferDistance = 3; // assume 3 feet selection tolerance
                // A positive buffer from the registry overrides the default of 3.
                if (pAssetReginfo.EditSelectionBuffer > 0)
                    rBufferDistance = pAssetReginfo.EditSelectionBuffer;

                pMapPoint = (MapPoint)pGeometry;
                pSearchGeo = GeometryEngine.Instance.Buffer(pGeometry, rBufferDistance);
            }
            else
            {
                pSearchGeo = pGeometry;
            }

            // Layer order comes from the registry's water or sewer mapping array. That order
            // decides which asset comes first, and so which one is read, flashed or zoomed.
            LayerMappingInfo[] layerMappingInfos = pAssetReginfo.IsWater() ? pAssetReginfo.WaterMappingInfo : pAssetReginfo.SewerMappingInfo;
            List<AssetInfo> pAssetList = new List<AssetInfo>();

            int nCounter = 0;
            foreach (LayerMappingInfo item in layerMappingInfos)
            {
                {
                    // Checked between layers only, so one layer can add any number of features.
                    // Once more than 10 are collected, later layers are skipped: a count of 11
                    // stops the loop, 10 does not.
                    if (nCounter > MAX_ASSETS)
                        break;

                    // With bNodeFirst, once anything has been found only node layers are still
                    // searched. A link layer counts only while nothing earlier in the order has
                    // produced a hit.
                    bool bIsNode = pAssetReginfo.IsNode(item.assetType, true);
                    if (nCounter > 0 & bNodeFirst && !bIsNode)
                        continue;

                    // In a filtered search, a layer passes only when its type's ID flags are
                    // positive and share at least one bit with the requested flags.
                    if (nIDType != AssetIDType.ALL)
                    {
                        int nType = pAssetReginfo.GetIDType(item.assetType);
                        if (nType <= 0)
                            continue;

                        if ((nType & (int)nIDType) <= 0)
                            continue;
                    }

                    if (string.IsNullOrEmpty(item.LayerName) || string.IsNullOrEmpty(item.IDField))
                        continue;

                    FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(item.LayerName);
                    if (pLayer is null)
                        continue;

                    // bVisibleOnly skips layers hidden in the map.
                    if (bVisibleOnly && !pLayer.IsVisible)
                        continue;

                    var nIDFldIndex = await LayerWrapper.FindFieldAsync(pLayer, item.IDField);
                    // If the ID field is missing from the layer, the whole layer is skipped.
                    if (nIDFldIndex < 0)
                        continue;

                    var pRowCursor = await LayerWrapper.Search(pLayer, pSearchGeo);
                    if (pRowCursor is null)
                        continue;

                    // The cursor is read on the worker thread through QueuedTask. The lambda is
                    // awaited, so results are added in layer order and nCounter is current before
                    // the next layer's checks.
                    await QueuedTask.Run(async () =>
                    {
                        using (pRowCursor)
                        while (pRowCursor.MoveNext())
                        {
                            using Feature pFeature = (Feature)pRowCursor.Current;
                            // A null current row ends this layer's loop; the cursor is still
                            // disposed by its using.
                            if (pFeature is null)
                                return;

                            AssetInfo pAssetInfo = new AssetInfo();

                            pAssetInfo.AssetType = item.assetType;
                            // With both read flags off, only the type is set, with no ID or
                            // geometry.
                            if (bReadAttribute || bReadID)
                            {
                                string sID = StringHandling.DBObj2Str(pFeature[nIDFldIndex]);
                                // Features with an empty ID are skipped and do not count toward
                                // the cap.
                                if (string.IsNullOrEmpty(sID))
                                    continue;

                                // nCounter is shared across layers, so only the very first asset
                                // of the whole search goes through DocWinProperty.ReadAssetData.
                                if (bReadAttribute && nCounter == 0)
                                    await DocWinProperty.Instance.ReadAssetData(item.assetType, sID, pFeature, item.LayerName);

                                pAssetInfo.AssetID = sID;

                                // read geometry
                                pAssetInfo.SetGeometry(pFeature.GetShape());
                            }

                            // Zoom and flash likewise apply only to the first collected asset.
                            if (bZoom && nCounter == 0)
                                AssetModule.ZoomToGeometry(pFeature.GetShape());

                            if (bFlash && nCounter == 0)
                                MapView.Active.FlashFeature(pLayer, pFeature.GetObjectID());

                            // For links hit by a point, NodePosition is set by
                            // GISTools.CloseToLineEnds from the point, the line shape and the
                            // tolerance. Nodes, and searches by area, leave it unset.
                            if (pMapPoint is not null && !bIsNode)
                            {
                                pAssetInfo.NodePosition = GISTools.CloseToLineEnds(pMapPoint, pFeature.GetShape(), rBufferDistance);
                            }

                            pAssetList.Add(pAssetInfo);
                            // The counter rises only for features actually added, which is what
                            // the cap and the first-asset checks count.
                            nCounter++;

                        }
                    }, TaskCreationOptions.None);
                }
            }

            // The list is returned even when empty; callers tell no hits from failure by null
            // versus empty.
            return pAssetList;
        }
    }
}
