/*
 * Finds junction features whose asset ID is not an endpoint of any link in the loaded hydraulic
 * model, for either a water model or a SWMM model. Both public searches pass the same ordered gate
 * before scanning: model data loaded, junction layer found, native digital twin geodatabase, ID
 * field mapped and present, and user confirmation. The scan then runs on the ArcGIS Pro queued
 * task thread, reports each disconnected junction as a validation message and collects its object
 * ID. When bFix is false, the map selection is replaced with the found junctions. Two private
 * overloads average the elevations of a link's two end junctions.
 */
using Prism.Modularity;
using Unity;
using Unity.Lifetime;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.Core.SWMM;
using System;
using System.Collections.Generic;

using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;



using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.CIM;


using CyneTra.Application;
using CyneTra.AssetModule;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        /// <summary>
        /// Search  disconnected Junction
        /// </summary>

        public static async Task SearchDisconnetctedJunctionAsync(bool bFix = false)
        {
            // A missing model, or one with no pipes, ends the tool before any layer work is done.
            // The pump and valve lookups below assume those lists are non-null.
            var pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null || pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find digital twin data.", MessageCategory.Error);
                return;
            }

            var regInfo = AssetService.GetInstance().AssetRegInfo;
            int nAssetType = regInfo.IsWater() ? 0 : 0;
            // Both model kinds look up the junction layer with the same asset type index.
            FeatureLayer pActiveAssetLayer = AssetModule.AssetModule.GetAssetLayer(nAssetType);
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the junction layer.", MessageCategory.Error);
                return;
            }

            // Checked before the ID field is resolved, so no other setup runs against a non-native
            // geodatabase.
            var bNative = await AssetModule.GISTools.IsNativeDigitalTwinAsync();
            if (!bNative)
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.Error);
                return;
            }

            // The ID field name comes from the registered junction layer mapping. Its position on
            // the layer is resolved next, and a negative index means the layer has no such field.
            var sJunctionIDField = regInfo.GetJunctionLayerMappingInfo().IDField;
            if (string.IsNullOrEmpty(sJunctionIDField))
            {
                ServiceModule.ShowMsg("Junction ID field is empty.", MessageCategory.Error);
                return;
            }

            int nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, sJunctionIDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the junction asset ID field.", MessageCategory.Error);
                return;
            }
            // The user can cancel here, before anything has been read from the layer.
            var pResult = MessageBox.Show("This tool will find all disconnected junctions in the network.  Do you want to continue?", "GIS-Network Cleanup", MessageBoxButtons.YesNo);
            if (pResult != DialogResult.Yes) return;

            // Geodatabase cursors, feature reads and layer selection must run on the Pro queued
            // task thread, so the whole scan is wrapped in QueuedTask.Run.
            await QueuedTask.Run(async () =>
            {

                RowCursor pAssetCursor = null;

                // If the user has selected features, only those are scanned. An empty selection,
                // or a null cursor from the selection search, falls back to a search over the
                // whole layer.
                var pSelection = pActiveAssetLayer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                }

                if (pAssetCursor == null)
                {
                    pAssetCursor = await LayerWrapper.Search(pActiveAssetLayer);
                }

                // If both searches give no cursor, the task ends without any message.
                if (pAssetCursor == null) return;

                List<long> pObjectIDList = new List<long>();

                while (pAssetCursor.MoveNext())
                {
                    Feature pFeaure = (Feature)pAssetCursor.Current;

                    // The ID value is cast to string. A feature with a null or empty ID is skipped
                    // and is never reported as disconnected.
                    string sAssetId = (string)pFeaure[nAssetIDField];
                    if (string.IsNullOrEmpty(sAssetId)) continue;

                    // A junction counts as connected as soon as any link names it as FromNodeId or
                    // ToNodeId. For example, junction "J5" with a pipe from "J4" to "J5" skips the
                    // pump and valve checks and is not reported. Each lookup is a linear scan, so
                    // the cost grows with features times links.
                    Pipe pPipe = pModelInfo.Pipes.FirstOrDefault(p => p.FromNodeId == sAssetId || p.ToNodeId == sAssetId);
                    if (pPipe != null)
                    {
                        continue;
                    }


                    CyneTra.Core.Water.Pump pPump = pModelInfo.Pumps.FirstOrDefault(p => p.FromNodeId == sAssetId || p.ToNodeId == sAssetId);
                    if (pPump != null)
                    {
                        continue;
                    }


                    Valve pValve = pModelInfo.Valves.FirstOrDefault(p => p.FromNodeId == sAssetId || p.ToNodeId == sAssetId);
                    if (pValve != null)
                    {
                        continue;
                    }

                    // Only junctions that no pipe, pump or valve refers to reach this point. Each
                    // one gets a warning-level-1 validation record keyed by its asset ID, shown at
                    // once so the per-junction messages come before the summary.
                    MsgInfo pMsgInfo = new MsgInfo();
                    pMsgInfo.IsValidation = true;
                    pMsgInfo.ValidationCategory = "Asset";
                    pMsgInfo.Table = "Junction";
                    pMsgInfo.WarningLevel = "1";
                    pMsgInfo.AssetID = sAssetId;
                    pMsgInfo.Field = "Geometry";
                    pMsgInfo.Description = "Not connected to any links.";
                    ServiceModule.ShowMsg(pMsgInfo);

                    // The object ID is collected rather than the asset ID because the selection
                    // filter below selects by ObjectIDs.
                    long nObjId = pFeaure.GetObjectID();
                    pObjectIDList.Add(nObjId);
                }

                // Holds the number of disconnected junctions. With 0, a message is shown and the
                // task returns without touching the selection. With 1, the singular message is
                // shown. With 3, the text is "3 disconnected junctions have been found." Every
                // outcome is shown in the Error category.
                var nPipeSplitCount = pObjectIDList.Count;
                if (nPipeSplitCount < 1)
                {
                    ServiceModule.ShowMsg("No disconnected junctions have been found.", MessageCategory.Error);
                    return;
                }
                if (nPipeSplitCount > 1) ServiceModule.ShowMsg(nPipeSplitCount.ToString() + " disconnected junctions have been found.", MessageCategory.Error);
                else ServiceModule.ShowMsg("1 disconnected junction has been found.", MessageCategory.Error);

                // Clears the selection on every layer of the active map, then selects only the
                // found junctions so they can be inspected. When bFix is true, the results are
                // only reported.
                if (!bFix)
                {
                    MapView.Active.Map.ClearSelection();
                    var queryFilter = new ArcGIS.Core.Data.QueryFilter()
                    {
                        ObjectIDs = pObjectIDList
                    };
                    pActiveAssetLayer.Select(queryFilter);
                }
            });
        }
        /// <summary>
        /// Search  disconnected Junction
        /// </summary>

        public static async Task SearchSWMMDisconnetctedJunctionAsync(bool bFix = false)
        {
            // Follows the same gate, scan and selection steps as the water search, but reads the
            // SWMM model. Here conduits play the role of pipes, and pumps, orifices, weirs and
            // outlets are the other link types. Only the conduit list is null-checked here.
            var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find digital twin data.", MessageCategory.Error);
                return;
            }

            var regInfo = AssetService.GetInstance().AssetRegInfo;
            int nAssetType = regInfo.IsWater() ? 0 : 0;
            FeatureLayer pActiveAssetLayer = AssetModule.AssetModule.GetAssetLayer(nAssetType);
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the junction layer.", MessageCategory.Error);
                return;
            }

            var bNative = await AssetModule.GISTools.IsNativeDigitalTwinAsync();
            if (!bNative)
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.Error);
                return;
            }

            var sJunctionIDField = regInfo.GetJunctionLayerMappingInfo().IDField;
            if (string.IsNullOrEmpty(sJunctionIDField))
            {
                ServiceModule.ShowMsg("Junction ID field is empty.", MessageCategory.Error);
                return;
            }

            int nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, sJunctionIDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the junction asset ID field.", MessageCategory.Error);
                return;
            }
            var pResult = MessageBox.Show("This tool will find all disconnected junctions in the network.  Do you want to continue?", "GIS-Network Cleanup", MessageBoxButtons.YesNo);
            if (pResult != DialogResult.Yes) return;

            // As in the water search, all cursor and selection work stays on the queued task
            // thread.
            await QueuedTask.Run(async () =>
            {

                RowCursor pAssetCursor = null;

                // An empty or unusable selection falls back to a full-layer search, the same as in
                // the water search.
                var pSelection = pActiveAssetLayer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                }

                if (pAssetCursor == null)
                {
                    pAssetCursor = await LayerWrapper.Search(pActiveAssetLayer);
                }

                if (pAssetCursor == null) return;

                List<long> pObjectIDList = new List<long>();

                while (pAssetCursor.MoveNext())
                {
                    Feature pFeaure = (Feature)pAssetCursor.Current;

                    // Features with empty IDs are skipped and are never counted as disconnected.
                    string sAssetId = (string)pFeaure[nAssetIDField];
                    if (string.IsNullOrEmpty(sAssetId)) continue;

                    // A junction is connected if any one of the five link collections names it at
                    // either end. The first match skips the remaining lookups.
                    Conduit pPipe = pModelInfo.Conduits.FirstOrDefault(p => p.FromNodeId == sAssetId || p.ToNodeId == sAssetId);
                    if (pPipe != null)
                    {
                        continue;
                    }

                    CyneTra.Core.SWMM.Pump pPump = pModelInfo.Pumps.FirstOrDefault(p => p.FromNodeId == sAssetId || p.ToNodeId == sAssetId);
                    if (pPump != null)
                    {
                        continue;
                    }

                    Orifice pOrifice = pModelInfo.Orifices.FirstOrDefault(p => p.FromNodeId == sAssetId || p.ToNodeId == sAssetId);
                    if (pOrifice != null)
                    {
                        continue;
                    }

                    Weir pWeir = pModelInfo.Weirs.FirstOrDefault(p => p.FromNodeId == sAssetId || p.ToNodeId == sAssetId);
                    if (pWeir != null)
                    {
                        continue;
                    }

                    Outlet pOutlet = pModelInfo.Outlets.FirstOrDefault(p => p.FromNodeId == sAssetId || p.ToNodeId == sAssetId);
                    if (pOutlet != null)
                    {
                        continue;
                    }

                    // Reached only when no conduit, pump, orifice, weir or outlet refers to the
                    // junction. The message fields are identical to the water search.
                    MsgInfo pMsgInfo = new MsgInfo();
                    pMsgInfo.IsValidation = true;
                    pMsgInfo.ValidationCategory = "Asset";
                    pMsgInfo.Table = "Junction";
                    pMsgInfo.WarningLevel = "1";
                    pMsgInfo.AssetID = sAssetId;
                    pMsgInfo.Field = "Geometry";
                    pMsgInfo.Description = "Not connected to any links.";
                    ServiceModule.ShowMsg(pMsgInfo);

                    long nObjId = pFeaure.GetObjectID();
                    pObjectIDList.Add(nObjId);
                }

                // Gives the same three outcomes as the water search: no matches returns early, one
                // match gets the singular text, and more get the count.
                var nPipeSplitCount = pObjectIDList.Count;
                if (nPipeSplitCount < 1)
                {
                    ServiceModule.ShowMsg("No disconnected junctions have been found.", MessageCategory.Error);
                    return;
                }
                if (nPipeSplitCount > 1) ServiceModule.ShowMsg(nPipeSplitCount.ToString() + " disconnected junctions have been found.", MessageCategory.Error);
                else ServiceModule.ShowMsg("1 disconnected junction has been found.", MessageCategory.Error);

                // Replaces the whole map selection with the disconnected junctions unless bFix is
                // set.
                if (!bFix)
                {
                    MapView.Active.Map.ClearSelection();
                    var queryFilter = new ArcGIS.Core.Data.QueryFilter()
                    {
                        ObjectIDs = pObjectIDList
                    };
                    pActiveAssetLayer.Select(queryFilter);
                }
            });
        }
        /// <summary>
        /// Averages the elevations of a water pipe's from and to junctions, each matched by
        /// AssetId. Missing pipe or junction lists, or no pipe with the given ID, return 0. An end
        /// that is blank or has no matching junction counts as 0 instead of being left out. For
        /// example, ends at 10.0 and 14.0 give 12.0, but 10.0 with an unresolved end gives 5.0.
        /// </summary>
        private static float GetPipeAverageElevation(WaterModelInfo pModelInfo, string sAssetID)
        {
            float fValue = 0.0f;

            if (pModelInfo.Pipes == null) return fValue;
            if (pModelInfo.Junctions == null) return fValue;
            var pPipe = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sAssetID);
            if (pPipe == null) return fValue;

            var sFromId = pPipe.FromNodeId;
            float fFromElevation = 0.0f;
            // A blank FromNodeId skips the lookup and leaves this end at 0.
            if (!string.IsNullOrEmpty(sFromId))
            {
                var pJunction = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sFromId);
                if (pJunction != null) fFromElevation = pJunction.Elevation;

            }

            var sToId = pPipe.ToNodeId;
            float fToElevation = 0.0f;
            if (!string.IsNullOrEmpty(sToId))
            {
                var pJunction = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sToId);
                if (pJunction != null) fToElevation = pJunction.Elevation;

            }

            // The sum is always divided by 2, even when only one end resolved.
            fValue = (fFromElevation + fToElevation) / 2.0f;
            return fValue;

        }

        /// <summary>
        /// The SWMM overload works in double precision and follows the same rules, with conduits
        /// looked up by AssetId. Ends at 100.5 and 99.5 give 100.0. A missing list or an unknown
        /// conduit returns 0.
        /// </summary>
        private static double GetPipeAverageElevation(SWMMModelInfo pModelInfo, string sAssetID)
        {
            double Value = 0.0;

            if (pModelInfo.Conduits == null) return Value;
            if (pModelInfo.Junctions == null) return Value;
            var pPipe = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sAssetID);
            if (pPipe == null) return Value;

            var sFromId = pPipe.FromNodeId;
            double  fFromElevation = 0.0;
            // When the FromNodeId is empty or unmatched, this end stays at 0 and lowers the
            // average.
            if (!string.IsNullOrEmpty(sFromId))
            {
                var pJunction = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sFromId);
                if (pJunction != null) fFromElevation = pJunction.Elevation;

            }

            var sToId = pPipe.ToNodeId;
            double fToElevation = 0.0;
            if (!string.IsNullOrEmpty(sToId))
            {
                var pJunction = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sToId);
                if (pJunction != null) fToElevation = pJunction.Elevation;

            }


            // Always halves the sum, so one unresolved end halves the other end's elevation.
            Value = (fFromElevation + fToElevation) / 2.0;
            return Value;

        }
    }
}
