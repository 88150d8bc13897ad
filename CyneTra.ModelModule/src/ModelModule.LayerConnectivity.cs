/*
 * Fills in the upstream and downstream node IDs of link assets in the loaded water or SWMM model
 * by matching each link's first and last vertex to the nearest junction in a caller-supplied
 * R-tree. Where no junction lies within the search distance, it can create one: it adds the
 * junction to the model, writes it to the junction feature class and adds it to the same tree. All
 * geodatabase work, including the cursor cleanup, runs inside QueuedTask.Run. A companion method
 * advances a layer's stored starting ID number, and a private helper hands a node ID and a list of
 * links to whichever model type is active.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Mapping;

using CyneTra.AquaView.Contracts;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;

using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Water;
using CyneTra.Core.SWMM;
using Prism.Modularity;
using CyneTra.Editor.SWMM;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Window;
using CyneTra.AssetModule.Utl;
using MaxRev.Gdal.Core;
using CyneTra.Editor;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Editing;
using System.Linq;
using RBush;
using System.Windows.Forms;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        /// <summary>
        /// Returns false when the registry, model, layers, ID fields or source rows are missing,
        /// and true once the loop has run. bApplySelection limits the pass to the selected links.
        /// bOverwrite re-resolves both ends even when IDs are already set. bCreateNewNode allows
        /// new junctions to be created. nTotalLinks is only the denominator for progress reporting.
        /// </summary>
        public static async Task<bool> PopulateLayerConnectivity(int nAssetType, RBush<SpatialPoint> pRTree, bool bApplySelection, 
            bool bOverwrite, bool bCreateNewNode, ProgressStatusInfo pStatusInfo = null, int nTotalLinks = 1)
        {
            // The asset registry decides below whether the water model or the SWMM model is used,
            // and it also supplies the field mappings and the search buffer.
            CyneTra.Core.Info.AssetRegInfo pAssetReg = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReg == null)
                return false;

            CyneTra.Core.Water.WaterModelInfo pWaterModelInfo = null;
            CyneTra.Core.SWMM.SWMMModelInfo pSWMMModelInfo = null;
            // Only the model matching the registry type is fetched; the other stays null and is
            // never read because every later branch tests IsWater again.
            if (pAssetReg.IsWater())
            {
                pWaterModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pWaterModelInfo == null)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("The digital twin is empty.", CyneTra.Core.Common.MessageCategory.Error, null);
                    return false;
                }
            }
            else
            {
                pSWMMModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModelInfo == null)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("The digital twin is empty.", CyneTra.Core.Common.MessageCategory.Error, null);
                    return false;
                }
            }

            // Get asset layer
            string sAssetType = pAssetReg.GetAssetTypeName(nAssetType);
            // nAssetType is the link layer being processed, such as pipes or conduits.
            FeatureLayer pAssetLayer = AssetModule.AssetModule.GetAssetLayer(nAssetType);

            if (pAssetLayer == null)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find " + sAssetType + " layer.", CyneTra.Core.Common.MessageCategory.Error, null);
                return false;
            }

            // Find ID field
            int nAssetIDField = await CyneTra.AssetModule.LayerWrapper.FindFieldAsync(pAssetLayer, pAssetReg.LayerMappingInfo(nAssetType).IDField);
            // A negative index means the configured ID field is not on the layer, so no row could
            // be matched to a model element.
            if (nAssetIDField < 0)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find " + sAssetType + " asset ID field.", CyneTra.Core.Common.MessageCategory.Error, null);
                return false;
            }

            //Get asset layer rows
            RowCursor pAssetCursor = null;
            // When working from a selection, a missing or empty selection returns false without
            // any message, unlike the other failure paths.
            if (bApplySelection)
            {
                ArcGIS.Core.Data.Selection pSelection = await CyneTra.AssetModule.LayerWrapper.GetSelection(pAssetLayer);
                if (pSelection == null)
                    return false;
                if (await CyneTra.AssetModule.LayerWrapper.GetCount(pSelection) < 1)
                    return false;
                pAssetCursor = await CyneTra.AssetModule.LayerWrapper.Search(pSelection, true);
            }
            else
            {
                pAssetCursor = await CyneTra.AssetModule.LayerWrapper.Search(pAssetLayer);
            }

            if (pAssetCursor == null)
            {
                CyneTra.Application.ServiceModule.ShowMsg(sAssetType + " layer is empty or invalid.", CyneTra.Core.Common.MessageCategory.Error, null);
                return false;
            }

            // The layer for asset type 0 is used as the junction layer in both model types; new
            // nodes are written into it.
            FeatureLayer pJunctionLayer;
            if (pAssetReg.IsWater())
                pJunctionLayer = CyneTra.AssetModule.AssetModule.GetAssetLayer(0);
            else
                pJunctionLayer = CyneTra.AssetModule.AssetModule.GetAssetLayer(0);

            if (pJunctionLayer == null)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find junction layer.", CyneTra.Core.Common.MessageCategory.Error, null);
                return false;
            }

            FeatureClass pJunctionFeatureClass = await CyneTra.AssetModule.LayerWrapper.GetFeatureClass(pJunctionLayer);
            if (pJunctionFeatureClass == null)
            {
                CyneTra.Application.ServiceModule.ShowMsg("The junction layer is invalid.", CyneTra.Core.Common.MessageCategory.Error, null);
                return false;
            }

            // Find ID field
            int nJunctionIDField = await CyneTra.AssetModule.LayerWrapper.FindFieldAsync(pJunctionLayer, pAssetReg.GetJunctionLayerMappingInfo().IDField);
            // This index is needed only when new junction rows are written.
            if (nJunctionIDField < 0)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find junction asset ID field.", CyneTra.Core.Common.MessageCategory.Error, null);
                return false;
            }

            //Find Active field
            int nActiveFld = await CyneTra.AssetModule.LayerWrapper.FindFieldAsync(pJunctionLayer, "Active");

            //Max distance
            double rSearchDist = pAssetReg.EditConnectivityBuffer;
            // A missing or non-positive buffer falls back to 0.01 map units, so endpoints must
            // almost coincide with a junction to match.
            if (rSearchDist <= 0)
                rSearchDist = 0.01;

            int nTotal = 0;
            int nNewJunction = 0;

            // The cursor and buffer are created inside the queued task, and only when new nodes
            // are allowed; otherwise they stay null and the disposal step skips them.
            InsertCursor insertCursor = null;
            RowBuffer rowBuffer = null;
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
            {
                if (bCreateNewNode)
                {
                    insertCursor = pJunctionFeatureClass.CreateInsertCursor();
                    rowBuffer = pJunctionFeatureClass.CreateRowBuffer();
                }

                int nCounter = 0;
                // Each link is handled on its own: a link that fails a check shows a message and
                // is skipped without stopping the loop.
                while (pAssetCursor.MoveNext())
                {
                    if (pStatusInfo != null)
                    {
                        // On cancellation the lambda returns early. Rows already processed keep
                        // their updates, and the method still disposes the cursors, reports totals
                        // and returns true.
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            return;
                        }

                        // Integer percentage of rows seen so far; for example, 37 of 150 gives
                        // 3700/150 = 24. It is reported only when it rises.
                        int percentComplete = 100 * nCounter / nTotalLinks;
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }
                        nCounter++;
                    }

                    Row pAssetRow = pAssetCursor.Current;
                    string sAssetID = CyneTra.Core.Utl.StringHandling.DBObj2Str(pAssetRow[nAssetIDField]);
                    // Rows with a blank ID cannot be looked up in the model, so they are skipped
                    // silently.
                    if (String.IsNullOrEmpty(sAssetID))
                        continue;

                    string sFromId = "";
                    string sToId = "";
                    object pAsset;

                    // The integer asset type is cast to the enum of the active model to find the
                    // model element with the same ID.
                    if (pAssetReg.IsWater())
                    {
                        pAsset = pWaterModelInfo.GetModelElmInfo((WaterAssetType)nAssetType, sAssetID, 0);
                    }
                    else
                    {
                        pAsset = pSWMMModelInfo.GetModelElmInfo((SewerAssetType)nAssetType, sAssetID, 0, true);
                    }

                    if (pAsset == null)
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Could not find link " + sAssetID + " in digital twin.", CyneTra.Core.Common.MessageCategory.Error, null);
                        continue;
                    }

                    // Reads the element's current from/to IDs, which decide below whether either
                    // end needs resolving.
                    if (!ModelWrapper.GetAssetFromToID(pAssetReg.IsWater(), pAsset, ref sFromId, ref sToId))
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Could not find connectivity information of link " + sAssetID + ".", CyneTra.Core.Common.MessageCategory.Error, null);
                        continue;
                    }

                    // Without overwrite, a link whose two ends are both already set is left
                    // untouched; a link with only one end set gets just the missing end resolved.
                    if (!bOverwrite)
                    {
                        if (!string.IsNullOrWhiteSpace(sFromId) && !string.IsNullOrWhiteSpace(sToId))
                            continue;
                    }

                    // Link rows are assumed to be polyline features; the vertices are copied so
                    // the first and last can be indexed.
                    Feature pFeature = (Feature)pAssetRow;
                    Polyline pPolyline = (Polyline)pFeature.GetShape();

                    List<MapPoint> pPoints = new List<MapPoint>();
                    foreach (MapPoint pMapPoint in pPolyline.Points)
                    {
                        pPoints.Add(pMapPoint);
                    }
                    if (pPoints == null || pPoints.Count < 2)
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Link " + sAssetID + " has an invalid geometry.", CyneTra.Core.Common.MessageCategory.Error, null);
                        continue;
                    }

                    // Only the end vertices matter. The first vertex is treated as the upstream
                    // end and the last as the downstream end, so a digitized direction is taken as
                    // the flow direction.
                    MapPoint fromPt = (MapPoint)pPoints[0];
                    MapPoint toPt = (MapPoint)pPoints[pPoints.Count - 1];

                    bool bJunctionInserted = false;
                    // The non-short-circuit | makes this true when the from ID is blank or
                    // overwrite is on.
                    if (String.IsNullOrWhiteSpace(sFromId) | bOverwrite)
                    {
                        // If an existing junction lies within rSearchDist of the start vertex, its
                        // ID is reused.
                        AssetNode pSpatialPoint = RTreeUtl.FindNearestPointWithinDistance(pRTree, fromPt, rSearchDist);
                        if (pSpatialPoint != null)
                        {
                            sFromId = pSpatialPoint.AssetId;
                        }
                        else
                        {
                            if (bCreateNewNode)
                            {
                                // A fresh junction ID is drawn for the junction asset type, and
                                // the junction is added to the model at the start vertex.
                                sFromId = CyneTra.AssetModule.ModelWrapper.GetNextID(pAssetReg.GetJunctionAssetType(), true);
                                if (pAssetReg.IsWater())
                                    AddJunction(pWaterModelInfo, fromPt, sFromId, 0, 0);
                                else
                                {
                                    AddJunction(pSWMMModelInfo, fromPt, sFromId, 0, null, 10);
                                }

                                // The same row buffer is reused for every insert, so each of its
                                // fields is reassigned before every Insert call.
                                rowBuffer["Shape"] = fromPt;
                                rowBuffer[nJunctionIDField] = sFromId;
                                if (nActiveFld >= 0)
                                    rowBuffer[nActiveFld] = 1;
                                insertCursor.Insert(rowBuffer);

                                // Adding the new node to the tree that the nearest-point search is
                                // given means a later link ending within the buffer of this vertex
                                // connects to it instead of creating another junction.
                                pRTree.Insert(new SpatialPoint(new AssetNode(sFromId, pAssetReg.GetJunctionAssetType(), fromPt.X, fromPt.Y)));
                                nNewJunction++;
                                bJunctionInserted = true;
                            }
                            else
                            {
                                CyneTra.Application.ServiceModule.ShowMsg("Link " + sAssetID + ": could not find an upstream node.", CyneTra.Core.Common.MessageCategory.Error, null);
                            }
                        }
                    }

                    // Mirrors the upstream case for the end vertex, again running when the to ID
                    // is blank or overwrite is on.
                    if (String.IsNullOrWhiteSpace(sToId) | bOverwrite)
                    {
                        AssetNode pSpatialPoint = RTreeUtl.FindNearestPointWithinDistance(pRTree, toPt, rSearchDist);
                        if (pSpatialPoint != null)
                        {
                            sToId = pSpatialPoint.AssetId;
                        }
                        else
                        {
                            if (bCreateNewNode)
                            {
                                sToId = CyneTra.AssetModule.ModelWrapper.GetNextID(pAssetReg.GetJunctionAssetType(), true);
                                if (pAssetReg.IsWater())
                                    AddJunction(pWaterModelInfo, toPt, sToId, 0, 0);
                                else
                                {
                                    AddJunction(pSWMMModelInfo, toPt, sToId, 0, null, 10);
                                }

                                rowBuffer["Shape"] = toPt;
                                rowBuffer[nJunctionIDField] = sToId;
                                if (nActiveFld >= 0)
                                    rowBuffer[nActiveFld] = 1;
                                insertCursor.Insert(rowBuffer);

                                pRTree.Insert(new SpatialPoint(new AssetNode(sToId, pAssetReg.GetJunctionAssetType(), toPt.X, toPt.Y)));
                                nNewJunction++;
                                bJunctionInserted = true;
                            }
                            else
                            {
                                CyneTra.Application.ServiceModule.ShowMsg("Link " + sAssetID + ": could not find a downstream node.", CyneTra.Core.Common.MessageCategory.Error, null);
                            }
                        }
                    }

                    // Update asset data
                    if (!String.IsNullOrEmpty(sFromId) || !String.IsNullOrEmpty(sToId))
                    {
                        // The IDs are written back when at least one end is known. nTotal counts
                        // only the links the model accepted, not the links visited.
                        if (ModelWrapper.SetAssetFromToID(pAssetReg.IsWater(), pAsset, sFromId, sToId))
                            nTotal++;
                    }

                    // Flushes pending junction inserts after any link that created a node, so rows
                    // are committed as the loop goes.
                    if (bJunctionInserted)
                    {
                        insertCursor.Flush();
                    }
                }
            });

            // Disposal must also run on the queued thread; the null-conditional calls cover the
            // case where no node creation was requested.
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                rowBuffer?.Dispose();
                insertCursor?.Dispose();
            });

            // Reports both totals through the message channel; sAssetType is lowercased and
            // pluralized with "s" in the first message.
            CyneTra.Application.ServiceModule.ShowMsg("Total number of " + sAssetType.ToLower() + "s updated: " + nTotal.ToString(), CyneTra.Core.Common.MessageCategory.Error, null);
            CyneTra.Application.ServiceModule.ShowMsg("Total number of junctions inserted on " + sAssetType + ": " + nNewJunction.ToString(), CyneTra.Core.Common.MessageCategory.Error, null);
            return true;
        }

        /// <summary>
        /// Moves the layer's next-ID counter forward by its configured step. For example, a
        /// starting number of 100 with an increment of 0 becomes 101, because a non-positive step
        /// counts as 1.
        /// </summary>
        public static void IncreaseIDNumber(int nAssetType)
        {
            CyneTra.Core.Info.AssetRegInfo pAssetReg = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReg == null) return;
            if (pAssetReg.LayerMappingInfo(nAssetType) == null) return;

            int nIncrement = pAssetReg.LayerMappingInfo(nAssetType).IDIncrement;
            if (nIncrement <= 0) nIncrement = 1;

            pAssetReg.LayerMappingInfo(nAssetType).IDStartingNum = pAssetReg.LayerMappingInfo(nAssetType).IDStartingNum + nIncrement;
        }
        /// <summary>
        /// Returns false for an empty node ID, a null list, or a missing registry or model;
        /// otherwise returns the active model's own update result.
        /// </summary>
        private static bool UpdateLinkFromToID(string sNodeID, List<AssetInfo> pLinkAssetList)
        {
            if (String.IsNullOrEmpty(sNodeID) || pLinkAssetList == null)
                return false;

            AssetRegInfo pAssetReg = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReg == null) return false;

            if (pAssetReg.IsWater())
            {
                CyneTra.Core.Water.WaterModelInfo pModel = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pModel == null) return false;
                return pModel.UpdateLinkFromToID(sNodeID, pLinkAssetList);
            }
            else
            {
                CyneTra.Core.SWMM.SWMMModelInfo pModel = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (pModel == null) return false;
                return pModel.UpdateLinkFromToID(sNodeID, pLinkAssetList);
            }
        }
    }
}
