/*
 * Finds junctions (or SWMM nodes) whose asset ID is not an end of any link in the loaded model,
 * reports each one as an asset validation message, and can select them on the map. The water and
 * SWMM searches run the same sequence. First they check the model data, the junction layer, that
 * the geodatabase is a native digital twin, and the ID field. Then they ask the user to confirm
 * and, on the ArcGIS Pro worker thread, scan a cursor over the current selection or the whole
 * layer. Two overloads also give a link's average elevation from the elevations of its two end
 * junctions.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using Prism.Ioc;
using Prism.Modularity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        #region "Tool"
        /// <summary>
        /// Each check below shows a message and returns before the user is prompted, so nothing on
        /// the map changes unless every check passes. bFix only decides the ending: when false, the
        /// found junctions are selected; when true, the method stops after reporting the count.
        /// </summary>
        public static async Task SearchDisconnetctedJunctionAsync(bool bFix = false)
        {
            // 读取数字孪生数据
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            // A model with a null or empty pipe list is treated as missing data.
            if (pModelInfo == null || pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find digital twin data.", MessageCategory.Information);
                return;
            }

            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;

            // The layer is picked from the registration type, not from which search method runs: a
            // water registration uses WaterAssetType.Junction, any other uses SWMMAssetType.Node.
            int nAssetType = regInfo.IsWater() ? (int)Core.Common.WaterAssetType.Junction : (int)SWMMAssetType.Node;
            FeatureLayer pActiveAssetLayer = AssetModule.AssetModule.GetAssetLayer(nAssetType);
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the junction layer.", MessageCategory.Information);
                return;
            }

            if (!await GISTools.IsNativeDigitalTwinAsync())
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.Information);
                return;
            }

            // The ID field name comes from the junction layer mapping, and its values must match
            // the FromNodeId and ToNodeId values of the model links for the connection test to
            // work.
            string sJunctionIDField = regInfo.GetJunctionLayerMappingInfo().IDField;
            if (string.IsNullOrEmpty(sJunctionIDField))
            {
                ServiceModule.ShowMsg("Junction ID field is empty.", MessageCategory.Information);
                return;
            }
            // A negative index means the mapped field is not on the layer. The index is kept to
            // read each feature's asset ID inside the cursor loop.
            int nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, sJunctionIDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the junction asset ID field.", MessageCategory.Information);
                return;
            }

            var pResult = MessageBox.Show("This tool will find all disconnected junctions in the network.  Do you want to continue?", "GIS-Network Cleanup", MessageBoxButtons.YesNoCancel);
            // Only Yes continues; No, Cancel or closing the dialog all end the tool.
            if (pResult != DialogResult.Yes)
                return;

            // Selection, cursor and map selection calls run inside QueuedTask.Run, the ArcGIS Pro
            // worker thread these calls need.
            await QueuedTask.Run(async () =>
            {
                // 获取所有节点实体
                RowCursor pAssetCursor = null;
                Selection pSelection = pActiveAssetLayer.GetSelection();
                // An existing selection limits the scan to the selected features. If searching the
                // selection gives no cursor, the whole layer is searched instead. If that also
                // fails, the task returns without any message.
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                }
                if (pAssetCursor == null)
                {
                    pAssetCursor = await LayerWrapper.Search(pActiveAssetLayer);
                }
                if (pAssetCursor == null)
                    return;

                List<long> pObjectIDList = new List<long>();
                while (pAssetCursor.MoveNext())
                {
                    Feature pFeaure = (Feature)pAssetCursor.Current;

                    // 获取资产ID
                    string sAssetId = (string)pFeaure[nAssetIDField];
                    // Features with a null or empty asset ID are skipped. They are neither
                    // reported nor selected.
                    if (string.IsNullOrEmpty(sAssetId))
                        continue;

                    // A junction counts as connected if it is the from or to node of at least one
                    // link. The checks go pipes, pumps, valves and stop at the first match. Each
                    // lookup is a linear scan, so the cost grows with features times links.
                    Pipe pPipe = pModelInfo.Pipes.FirstOrDefault(p => p.FromNodeId == sAssetId || p.ToNodeId == sAssetId);
                    if (pPipe != null)
                        continue;
                    CyneTra.Core.Water.Pump pPump = pModelInfo.Pumps.FirstOrDefault(p => p.FromNodeId == sAssetId || p.ToNodeId == sAssetId);
                    if (pPump != null)
                        continue;
                    Valve pValve = pModelInfo.Valves.FirstOrDefault(p => p.FromNodeId == sAssetId || p.ToNodeId == sAssetId);
                    if (pValve != null)
                        continue;

                    // One validation message is raised for each disconnected junction, tagged as a
                    // geometry issue at warning level 1, before the summary count is shown.
                    ServiceModule.ShowMsg(new MsgInfo
                    {
                        IsValidation = true,
                        ValidationCategory = "Asset",
                        Table = "Junction",
                        WarningLevel = "1",
                        AssetID = sAssetId,
                        Field = "Geometry", // 可能更改资产几何导致的不能连接
                        Description = "Not connected to any links."
                    });

                    // Object IDs, not asset IDs, are collected, because the later selection filter
                    // matches on ObjectIDs.
                    long nObjId = pFeaure.GetObjectID();
                    pObjectIDList.Add(nObjId);
                }
                // The count picks the summary wording. For example, 0 shows "No disconnected
                // junctions…" and returns, 1 uses the singular text, and 3 shows "3 disconnected
                // junctions have been found."
                int nPipeSplitCount = pObjectIDList.Count;
                if (nPipeSplitCount < 1)
                {
                    ServiceModule.ShowMsg("No disconnected junctions have been found.", MessageCategory.Information);
                    return;
                }
                else if (nPipeSplitCount > 1)
                    ServiceModule.ShowMsg(nPipeSplitCount.ToString() + " disconnected junctions have been found.", MessageCategory.Information);
                else
                    ServiceModule.ShowMsg("1 disconnected junction has been found.", MessageCategory.Information);

                // 选择
                if (!bFix)
                {
                    // The whole map's selection is cleared first and the layer is selected with
                    // New, so afterwards only the found junctions stay selected.
                    MapView.Active.Map.ClearSelection();
                    ArcGIS.Core.Data.QueryFilter queryFilter = new ArcGIS.Core.Data.QueryFilter
                    {
                        ObjectIDs = pObjectIDList
                    };
                    pActiveAssetLayer.Select(queryFilter, SelectionCombinationMethod.New);
                    return;
                }
            });
        }
        /// <summary>
        /// SWMM counterpart of the water search. It needs a non-empty conduit list and tests five
        /// link collections instead of three. The checks, prompt, cursor fallback, messages and
        /// selection step are the same.
        /// </summary>
        public static async Task SearchSWMMDisconnetctedJunctionAsync(bool bFix = false)
        {
            // 读取数字孪生数据
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find digital twin data.", MessageCategory.Information);
                return;
            }

            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;

            // As in the water search, the layer type follows IsWater(), so this method also scans
            // the water junction layer when the registration is water.
            int nAssetType = regInfo.IsWater() ? (int)Core.Common.WaterAssetType.Junction : (int)SWMMAssetType.Node;
            FeatureLayer pActiveAssetLayer = AssetModule.AssetModule.GetAssetLayer(nAssetType);
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the junction layer.", MessageCategory.Information);
                return;
            }

            if (!await GISTools.IsNativeDigitalTwinAsync())
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.Information);
                return;
            }

            string sJunctionIDField = regInfo.GetJunctionLayerMappingInfo().IDField;
            if (string.IsNullOrEmpty(sJunctionIDField))
            {
                ServiceModule.ShowMsg("Junction ID field is empty.", MessageCategory.Information);
                return;
            }
            int nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, sJunctionIDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the junction asset ID field.", MessageCategory.Information);
                return;
            }

            var pResult = MessageBox.Show("This tool will find all disconnected junctions in the network.  Do you want to continue?", "GIS-Network Cleanup", MessageBoxButtons.YesNoCancel);
            if (pResult != DialogResult.Yes)
                return;

            await QueuedTask.Run(async () =>
            {
                // 获取所有节点实体
                RowCursor pAssetCursor = null;
                // As in the water search, an existing selection limits the scan, with a fallback
                // to the whole layer and a silent return if neither search gives a cursor.
                Selection pSelection = pActiveAssetLayer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                }
                if (pAssetCursor == null)
                {
                    pAssetCursor = await LayerWrapper.Search(pActiveAssetLayer);
                }
                if (pAssetCursor == null)
                    return;

                List<long> pObjectIDList = new List<long>();
                while (pAssetCursor.MoveNext())
                {
                    Feature pFeaure = (Feature)pAssetCursor.Current;

                    // 获取资产ID
                    string sAssetId = (string)pFeaure[nAssetIDField];
                    if (string.IsNullOrEmpty(sAssetId))
                        continue;

                    // Links are tried in this order: conduits, pumps, orifices, weirs, outlets.
                    // The first one that has the node as its from or to end stops the checks for
                    // that feature.
                    Conduit pPipe = pModelInfo.Conduits.FirstOrDefault(p => p.FromNodeId == sAssetId || p.ToNodeId == sAssetId);
                    if (pPipe != null)
                        continue;
                    CyneTra.Core.SWMM.Pump pPump = pModelInfo.Pumps.FirstOrDefault(p => p.FromNodeId == sAssetId || p.ToNodeId == sAssetId);
                    if (pPump != null)
                        continue;
                    Orifice pOrifice = pModelInfo.Orifices.FirstOrDefault(p => p.FromNodeId == sAssetId || p.ToNodeId == sAssetId);
                    if (pOrifice != null)
                        continue;
                    Weir pWeir = pModelInfo.Weirs.FirstOrDefault(p => p.FromNodeId == sAssetId || p.ToNodeId == sAssetId);
                    if (pWeir != null)
                        continue;
                    Outlet pOutlet = pModelInfo.Outlets.FirstOrDefault(p => p.FromNodeId == sAssetId || p.ToNodeId == sAssetId);
                    if (pOutlet != null)
                        continue;

                    // The message matches the water version field for field, so results from
                    // either network appear the same way in the validation output.
                    ServiceModule.ShowMsg(new MsgInfo
                    {
                        IsValidation = true,
                        ValidationCategory = "Asset",
                        Table = "Junction",
                        WarningLevel = "1",
                        AssetID = sAssetId,
                        Field = "Geometry", // 可能更改资产几何导致的不能连接
                        Description = "Not connected to any links."
                    });

                    long nObjId = pFeaure.GetObjectID();
                    pObjectIDList.Add(nObjId);
                }
                // Same summary rule as the water search: 0 returns early, 1 gets the singular
                // text, and larger counts are shown as a number.
                int nPipeSplitCount = pObjectIDList.Count;
                if (nPipeSplitCount < 1)
                {
                    ServiceModule.ShowMsg("No disconnected junctions have been found.", MessageCategory.Information);
                    return;
                }
                else if (nPipeSplitCount > 1)
                    ServiceModule.ShowMsg(nPipeSplitCount.ToString() + " disconnected junctions have been found.", MessageCategory.Information);
                else
                    ServiceModule.ShowMsg("1 disconnected junction has been found.", MessageCategory.Information);

                // 选择
                if (!bFix)
                {
                    // Clearing every layer's selection before the New selection leaves only the
                    // disconnected nodes selected.
                    MapView.Active.Map.ClearSelection();
                    ArcGIS.Core.Data.QueryFilter queryFilter = new ArcGIS.Core.Data.QueryFilter
                    {
                        ObjectIDs = pObjectIDList
                    };
                    pActiveAssetLayer.Select(queryFilter, SelectionCombinationMethod.New);
                    return;
                }
            });
        }
        #endregion

        #region "Calculate the pipes average elevation"

        /// <summary>
        /// Finds the first pipe with the given asset ID and averages the elevations of its from and
        /// to junctions. It returns 0 when the pipe or junction list is null or no pipe matches.
        /// </summary>
        private static float GetPipeAverageElevation(WaterModelInfo pModelInfo, string sAssetID)
        {
            float f;
            float f1;
            var elevation = 0.0f;
            if (pModelInfo.Pipes == null) return elevation;
            if (pModelInfo.Junctions == null) return elevation;
            Pipe pipe = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sAssetID);
            if (pipe == null) return elevation;
            var sFromId = pipe.FromNodeId;
            // An end with an empty ID or no matching junction keeps 0 here and still counts in the
            // average. For example, a from end at 10 and a missing to end give (10 + 0) / 2 = 5.
            f = 0.0f;
            if (!string.IsNullOrEmpty(sFromId))
            {
                CyneTra.Core.Water.Junction pFromJunction = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sFromId);
                if (pFromJunction != null)
                    f = pFromJunction.Elevation;
            }
            var sToId = pipe.ToNodeId;
            f1 = 0.0f;
            if (!string.IsNullOrEmpty(sToId))
            {
                CyneTra.Core.Water.Junction pToJunction = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sToId);
                if (pToJunction != null)
                    f1 = pToJunction.Elevation;
            }

            // Both ends found, for example 12.0 and 8.0, gives (12.0 + 8.0) / 2 = 10.0.
            return (f + f1) / 2;
        }

        /// <summary>
        /// SWMM overload working in double. It looks up the conduit by asset ID and its end
        /// junctions in the SWMM junction list. A null list or an unknown conduit gives 0.0.
        /// </summary>
        private static double GetPipeAverageElevation(SWMMModelInfo pModelInfo, string sAssetID)
        {
            double f;
            double f1;
            double elevation = 0.0;
            if (pModelInfo.Conduits == null) return elevation;
            if (pModelInfo.Junctions == null) return elevation;
            Conduit pipe = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sAssetID);
            if (pipe == null) return elevation;
            var sFromId = pipe.FromNodeId;
            // As in the water version, a missing end adds 0.0 and the sum is still halved, so one
            // junction at 6.0 with no other end yields 3.0.
            f = 0.0;
            if (!string.IsNullOrEmpty(sFromId))
            {
                CyneTra.Core.SWMM.Junction pFromJunction = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sFromId);
                if (pFromJunction != null)
                    f = pFromJunction.Elevation;
            }
            var sToId = pipe.ToNodeId;
            f1 = 0.0;
            if (!string.IsNullOrEmpty(sToId))
            {
                CyneTra.Core.SWMM.Junction pToJunction = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sToId);
                if (pToJunction != null)
                    f1 = pToJunction.Elevation;
            }

            // The divisor is always 2, whether zero, one or two end junctions were found.
            return (f + f1) / 2;
        }
        #endregion
    }
}
