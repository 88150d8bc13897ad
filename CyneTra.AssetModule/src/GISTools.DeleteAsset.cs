/*
 * Deletes one asset after the user confirms it, from either the water model or the SWMM model,
 * depending on what the registration info reports. The steps run in a fixed order. First comes the
 * confirmation dialog, then handling of links attached to a node, then removal of the map graphic
 * through DeleteAssetGraphicAsync, then removal of the matching record from the model's typed
 * collection. After that it removes the info-table element, marks the digital twin dirty and
 * resets the property window. Any early exit returns null and leaves the later steps undone, while
 * success returns the same AssetInfo that was passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Events;
using ArcGIS.Desktop.Editing.Events;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Events;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping.Events;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using CyneTra.Editor;
using DevExpress.XtraCharts;
using NetTopologySuite.Geometries;
using System.Windows.Forms;
using System.Data.Common;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        /// <summary>
        /// Null means the run did not finish, not that the asset was missing. A null after a failed
        /// graphic deletion can come after the node's links were already deleted. bSkipGraphMissing
        /// decides what a failed link or graphic deletion does: when true the method stops there
        /// and returns null, and when false it carries on and still removes the model record.
        /// </summary>
        public static async Task<AssetInfo> DeleteAsset(AssetInfo pAssetInfo, bool bSkipGraphMissing = true)
		{
			// A null asset ends the call before any dialog is shown.
			if (pAssetInfo == null)
                return null;

            // The registration info picks both the model family (IsWater) and whether the type
            // counts as a node, so without it neither branch can be chosen.
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return null;

            //询问是否确认删除
            var pMainWin = WinControl.GetMainWindow();
            // Computed once and used by both branches: it selects the prompt wording and whether
            // attached links are handled before the graphic is removed.
            var bIsNode = pRegInfo.IsNode(pAssetInfo.AssetType, false);
            // Water branch; every other case falls to the sewer branch below, which reads
            // SWMMModelInfo instead of ModelInfo.
            if (pRegInfo.IsWater())
            {
                if (!bIsNode)
                {
                    // The dialog is shown with the main window as owner. Any answer other than Yes
                    // returns null before anything has been changed.
                    var bResult = MessageBox.Show(pMainWin, "Are you sure you want to delete link '" + pAssetInfo.AssetID + "'?", "Delete", MessageBoxButtons.YesNo);
                    if (DialogResult.Yes != bResult)
                        return null;
                }
                else
                {
                    var sMsg = "";
                    // The wording follows EditAutoLink because the same flag decides below whether
                    // the node's links are deleted or RemoveNodeReference is called instead, so
                    // the prompt matches what will happen.
                    if (pRegInfo.EditAutoLink)
                        sMsg = "Are you sure you want to delete node '" + pAssetInfo.AssetID + "' and its associated links?";
                    else
                        sMsg = "Are you sure you want to delete node '" + pAssetInfo.AssetID + "'?";

                    var bResult = MessageBox.Show(pMainWin, sMsg, "Delete", MessageBoxButtons.YesNo);
                    if (DialogResult.Yes != bResult)
                        return null;
                }

                // The model is fetched only after confirmation, so a missing model still shows the
                // dialog first and then returns null with nothing deleted.
                var pWaterModel = ModelService.GetInstance().ModelInfo;
                if (pWaterModel == null)
                    return null;

                //进一步删除和该节点相关联的link
                if (bIsNode)
                {
                    if (pRegInfo.EditAutoLink)
                    {
                        // A false result stops the deletion only when bSkipGraphMissing is true;
                        // when it is false, the node itself is still removed even if its links
                        // were not.
                        if (!await DeleteAssociatedLinks(pAssetInfo))
                        {
                            if (bSkipGraphMissing) return null;
                        }
                    }
                    else
                    {
                        // RemoveNodeReference takes a set, so the single node ID is wrapped in a
                        // one-element HashSet.
                        pWaterModel.RemoveNodeReference(new HashSet<string> { pAssetInfo.AssetID });
                    }
                }

                //删除图形
                if (!await DeleteAssetGraphicAsync(pAssetInfo))
                {
                    // Same rule as for links: with bSkipGraphMissing true, a failed graphic
                    // removal aborts here and the model record stays in place; with false, the
                    // model record is removed anyway.
                    if (bSkipGraphMissing) return null;
                }

                //从水力模型中删除
                switch (pAssetInfo.AssetType) //0：junction；1：tank；2：reservoir；3：pump；4：valve；5：pipe
                {
                    // Each case finds the first record whose AssetId equals the asset's ID and
                    // removes it. A null collection or an ID with no match is skipped silently,
                    // and a repeated ID would lose only its first copy. For example, a pipe "P7"
                    // takes the Pipe case, FirstOrDefault finds the pipe with AssetId "P7", and
                    // Pipes.Remove drops it while the other lists stay untouched.
                    case (int)WaterAssetType.Junction:
                        if (pWaterModel.Junctions != null)
                        {
                            var pAsset = pWaterModel.Junctions.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                pWaterModel.Junctions.Remove(pAsset);
                            }
                        }
                        break;
                    case (int)WaterAssetType.Tank:
                        if (pWaterModel.Tanks != null)
                        {
                            var pAsset = pWaterModel.Tanks.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                pWaterModel.Tanks.Remove(pAsset);
                            }
                        }
                        break;
                    case (int)WaterAssetType.Reservoir:
                        if (pWaterModel.Reservoirs != null)
                        {
                            var pAsset = pWaterModel.Reservoirs.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                pWaterModel.Reservoirs.Remove(pAsset);
                            }
                        }
                        break;
                    case (int)WaterAssetType.Pump:
                        if (pWaterModel.Pumps != null)
                        {
                            var pAsset = pWaterModel.Pumps.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                pWaterModel.Pumps.Remove(pAsset);
                            }
                        }
                        break;
                    case (int)WaterAssetType.Valve:
                        if (pWaterModel.Valves != null)
                        {
                            var pAsset = pWaterModel.Valves.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                pWaterModel.Valves.Remove(pAsset);
                            }
                        }
                        break;
                    case (int)WaterAssetType.Pipe:
                        if (pWaterModel.Pipes != null)
                        {
                            var pAsset = pWaterModel.Pipes.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                pWaterModel.Pipes.Remove(pAsset);
                            }
                        }
                        break;
                    // Types outside these six leave the model unchanged, but the info-table
                    // cleanup, dirty flag and window reset below still run.
                    default:
                        break;
                }
            }
            else
            {
                //询问是否确认删除
                if (pAssetInfo.AssetType == (int)SewerAssetType.Subcatchment)
                {
                    // Subcatchments and raingages are tested before the node/link check, so they
                    // get their own wording whatever IsNode returned for them.
                    var bResult = MessageBox.Show(pMainWin, "Are you sure you want to delete subcatchment '" + pAssetInfo.AssetID + "'?", "Delete", MessageBoxButtons.YesNo);
                    if (DialogResult.Yes != bResult)
                        return null;
                }
                else if (pAssetInfo.AssetType == (int)SewerAssetType.Raingage)
                {
                    var bResult = MessageBox.Show(pMainWin, "Are you sure you want to delete raingage '" + pAssetInfo.AssetID + "'?", "Delete", MessageBoxButtons.YesNo);
                    if (DialogResult.Yes != bResult)
                        return null;
                }
                else if (!bIsNode)
                {
                    // Anything that is not a subcatchment, a raingage or a node is prompted for as
                    // a link.
                    var bResult = MessageBox.Show(pMainWin, "Are you sure you want to delete link '" + pAssetInfo.AssetID + "'?", "Delete", MessageBoxButtons.YesNo);
                    if (DialogResult.Yes != bResult)
                        return null;
                }
                else
                {
                    var sMsg = "";
                    // Same EditAutoLink-driven wording as in the water branch, matching what
                    // happens to the node's links below.
                    if (pRegInfo.EditAutoLink)
                        sMsg = "Are you sure you want to delete node '" + pAssetInfo.AssetID + "' and its associated links?";
                    else
                        sMsg = "Are you sure you want to delete node '" + pAssetInfo.AssetID + "'?";

                    var bResult = MessageBox.Show(pMainWin, sMsg, "Delete", MessageBoxButtons.YesNo);
                    if (DialogResult.Yes != bResult)
                        return null;
                }

                // Sewer assets are removed from the SWMM model, which is held apart from the water
                // ModelInfo.
                var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                    return null;

                //进一步删除和该节点相关联的link
                if (bIsNode)
                {
                    // Mirrors the water branch: links are deleted under EditAutoLink; otherwise
                    // RemoveNodeReference is called with just this node's ID.
                    if (pRegInfo.EditAutoLink)
                    {
                        if (!await DeleteAssociatedLinks(pAssetInfo))
                        {
                            if (bSkipGraphMissing) return null;
                        }
                    }
                    else
                    {
                        pModelInfo.RemoveNodeReference(new HashSet<string> { pAssetInfo.AssetID });
                    }
                }

                //删除图形
                if (!await DeleteAssetGraphicAsync(pAssetInfo))
                {
                    // A failed graphic removal aborts only when bSkipGraphMissing is true; when it
                    // is false the SWMM record is still removed.
                    if (bSkipGraphMissing) return null;
                }

                //从水力模型中删除
                switch (pAssetInfo.AssetType)//0:junction;1:outfall;2:divider;3:storage;8:conduit;4:pump;5:orifice;6:weir;7:outlet;9:subcatchment;10:raingage
                {
                    // The sewer types map to eleven collections, and every case uses the same
                    // first-match lookup and silent skip for a null list or an unknown ID.
                    case (int)SewerAssetType.Junction:
                        if (pModelInfo.Junctions != null)
                        {
                            var pAsset = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                pModelInfo.Junctions.Remove(pAsset);
                            }
                        }
                        break;
                    case (int)SewerAssetType.Outfall:
                        if (pModelInfo.Outfalls != null)
                        {
                            var pAsset = pModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                pModelInfo.Outfalls.Remove(pAsset);
                            }
                        }
                        break;
                    case (int)SewerAssetType.Divider:
                        if (pModelInfo.Dividers != null)
                        {
                            var pAsset = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                pModelInfo.Dividers.Remove(pAsset);
                            }
                        }
                        break;
                    case (int)SewerAssetType.Storage:
                        if (pModelInfo.Storages != null)
                        {
                            var pAsset = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                pModelInfo.Storages.Remove(pAsset);
                            }
                        }
                        break;
                    case (int)SewerAssetType.Conduit:
                        if (pModelInfo.Conduits != null)
                        {
                            var pAsset = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                pModelInfo.Conduits.Remove(pAsset);
                            }
                        }
                        break;
                    case (int)SewerAssetType.Pump:
                        if (pModelInfo.Pumps != null)
                        {
                            var pAsset = pModelInfo.Pumps.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                pModelInfo.Pumps.Remove(pAsset);
                            }
                        }
                        break;
                    case (int)SewerAssetType.Orifice:
                        if (pModelInfo.Orifices != null)
                        {
                            var pAsset = pModelInfo.Orifices.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                pModelInfo.Orifices.Remove(pAsset);
                            }
                        }
                        break;
                    case (int)SewerAssetType.Weir:
                        if (pModelInfo.Weirs != null)
                        {
                            var pAsset = pModelInfo.Weirs.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                pModelInfo.Weirs.Remove(pAsset);
                            }
                        }
                        break;
                    case (int)SewerAssetType.Outlet:
                        if (pModelInfo.Outlets != null)
                        {
                            var pAsset = pModelInfo.Outlets.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                pModelInfo.Outlets.Remove(pAsset);
                            }
                        }
                        break;
                    // Subcatchments and raingages got their own prompts, but they still pass the
                    // bIsNode test above, so link handling ran for them only if IsNode counted
                    // them as nodes.
                    case (int)SewerAssetType.Subcatchment:
                        if (pModelInfo.Subcatchments != null)
                        {
                            var pAsset = pModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                pModelInfo.Subcatchments.Remove(pAsset);
                            }
                        }
                        break;
                    case (int)SewerAssetType.Raingage:
                        if (pModelInfo.Raingages != null)
                        {
                            var pAsset = pModelInfo.Raingages.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
                            if (pAsset != null)
                            {
                                pModelInfo.Raingages.Remove(pAsset);
                            }
                        }
                        break;
                    // Unlisted sewer types reach the shared cleanup below with no model record
                    // removed.
                    default:
                        break;
                }
            }

            //删除InfoTableELM
            ModelService.GetInstance().RemoveInfoTableELm(pAssetInfo.AssetType, pAssetInfo.AssetID);

            //标识digital twin有改动
            AssetService.GetInstance().IsDigitalTwinDirty = true;

            //刷新属性窗体
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // The awaits above may resume off the UI thread, so the property window is reset
                // through the application dispatcher. Invoke waits for the reset to finish, so the
                // window is refreshed before the method returns.
                DocWinProperty.Instance.ResetWindow();
            });

            // Returning the same instance lets callers tell a finished deletion from the null of
            // an aborted one.
            return pAssetInfo;
        }
    }
}
