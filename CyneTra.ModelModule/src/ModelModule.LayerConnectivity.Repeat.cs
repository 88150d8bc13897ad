/*
 * Fills in the upstream and downstream node IDs of link assets in the digital twin by snapping the
 * first and last vertex of each link's polyline to the nearest node in a spatial index of node
 * points. Where no node lies within the search buffer, it can create a new junction in both the
 * model and the junction feature class. The public routine first checks the registry, the model,
 * the asset layer and the ID fields. It then walks the asset cursor inside one queued task and
 * adds each junction it creates to the same tree, so later links can snap to it. One helper
 * advances a layer's starting ID number by its increment, and another passes a node ID and a list
 * of links to the water or sewer model's own update.
 */
using System.Windows;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Geometry;
using System.Collections.Generic;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using CyneTra.Core.Common;
using System;
using CyneTra.Application;
using DevExpress.XtraCharts;
using CyneTra.Core.Utl;
using CyneTra.Core.Data;
using CyneTra.Core.SWMM;
using CyneTra.Core.WSDB;
using CyneTra.Core.Info;
using CyneTra.Core.Project;
using RBush;
using System.Threading.Tasks;
using Prism.Commands;
using CyneTra.AssetModule;
using CyneTra.AssetModule.Utl;
using Prism.Mvvm;
using CyneTra.AquaView.ArcMap.Service;
using CyneTra.Editor;
using CyneTra.Core.Water;
using CyneTra.Core.FloodMapping;
using Unity;
using Prism.Modularity;
using System.Linq;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        /// <summary>
        /// The setup checks each return false, most after showing a message. A null or empty
        /// selection returns false with no message. Cancelling through pStatusInfo only ends the
        /// loop, so the cursors are still disposed, the counts are still reported, and the method
        /// returns true. nTotalLinks is used only to scale progress percentages.
        /// </summary>
        static public async Task<bool> PopulateLayerConnectivity(int nAssetType, RBush<SpatialPoint> pRTree, bool bApplySelection, bool bOverwrite, bool bCreateNewNode, ProgressStatusInfo? pStatusInfo = null, int nTotalLinks = 1)
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return false;

            WaterModelInfo? pWaterModelInfo = null;
            SWMMModelInfo? pSWMMModelInfo = null;

            // Only the model that matches the network kind is fetched and checked for null. The
            // other model stays null and is used only in branches guarded by the same IsWater
            // test.
            if (pAssetRegInfo.IsWater())
            {
                pWaterModelInfo = ModelService.GetInstance().ModelInfo;
                if (pWaterModelInfo == null)
                {
                    ServiceModule.ShowMsg("The digital twin is empty.", MessageCategory.NormalWithGoTo);
                    return false;
                }
            }
            else
            {
                pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModelInfo == null)
                {
                    ServiceModule.ShowMsg("The digital twin is empty.", MessageCategory.NormalWithGoTo);
                    return false;
                }
            }

            string sAssetType = pAssetRegInfo.GetAssetTypeName(nAssetType);

            FeatureLayer? pAssetLayer = AssetModule.AssetModule.GetAssetLayer(nAssetType);
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find " + sAssetType + " layer.", MessageCategory.NormalWithGoTo);
                return false;
            }

            int nAssetIDField = await LayerWrapper.FindFieldAsync(pAssetLayer, pAssetRegInfo.LayerMappingInfo(nAssetType).IDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find " + sAssetType + " asset ID field.", MessageCategory.NormalWithGoTo);
                return false;
            }
            // With bApplySelection, only the selected features are visited; otherwise the whole
            // layer is searched.
            RowCursor? pAssetCursor = null;
            if (bApplySelection)
            {
                Selection? pSelection = await LayerWrapper.GetSelection(pAssetLayer);
                if (pSelection == null) return false;
                if (await LayerWrapper.GetCount(pSelection) < 1) return false;
                pAssetCursor = await LayerWrapper.Search(pSelection, true);
            }
            else
            {
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);
            }
            if (pAssetCursor == null)
            {
                ServiceModule.ShowMsg(sAssetType + " layer is empty or invalid.", MessageCategory.NormalWithGoTo);
                return false;
            }

            FeatureLayer? pJunctionLayer;
            if (pAssetRegInfo.IsWater())
                pJunctionLayer = AssetModule.AssetModule.GetAssetLayer(0);
            else
                pJunctionLayer = AssetModule.AssetModule.GetAssetLayer(0);
           
            if (pJunctionLayer == null)
            {
                ServiceModule.ShowMsg("Could not find junction layer.", MessageCategory.NormalWithGoTo);
                return false;
            }
            FeatureClass? pJunctionFeatureClass = await LayerWrapper.GetFeatureClass(pJunctionLayer);
            if (pJunctionFeatureClass == null)
            {
                ServiceModule.ShowMsg("The junction layer is invalid.", MessageCategory.NormalWithGoTo);
                return false;
            }

            int nJunctionIDField = await LayerWrapper.FindFieldAsync(pJunctionLayer, pAssetRegInfo.GetJunctionLayerMappingInfo().IDField);
            if (nJunctionIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find junction asset ID field.", MessageCategory.NormalWithGoTo);
                return false;
            }
            // nActiveFld is negative when the junction layer has no Active field, and then new
            // junctions leave that field unset.
            int nActiveFld = await LayerWrapper.FindFieldAsync(pJunctionLayer, "Active");
            double rSearchDist = pAssetRegInfo.EditConnectivityBuffer;
            // A zero or negative buffer from the registry is replaced by 0.01 map units, so the
            // nearest-node search always has a positive radius. For example, a configured 0
            // becomes 0.01.
            if (rSearchDist <=0) rSearchDist = 0.01;
           
            // These counters are captured by the queued lambda and read after it finishes, for the
            // summary messages.
            int nTotal = 0, nNewJunction = 0;
            InsertCursor? insertCursor = null;
            RowBuffer? rowBuffer = null;
            
            // Geodatabase cursors and inserts must run on the ArcGIS Pro main CIM thread, which
            // QueuedTask provides.
            await QueuedTask.Run(async () =>
            {
              
                if (bCreateNewNode) 
                { 
                    // The insert cursor and the single reusable row buffer exist only when new
                    // nodes may be created. Every use of them sits inside a bCreateNewNode branch,
                    // and each insert overwrites the buffer's shape and fields.
                    insertCursor = pJunctionFeatureClass.CreateInsertCursor();
                    rowBuffer = pJunctionFeatureClass.CreateRowBuffer();
                }
                int nCounter = 0;
                while (pAssetCursor.MoveNext())
                {
                    if (pStatusInfo!=null)
                    {
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            return;
                        }
                        // For example, 25 rows visited out of nTotalLinks = 200 gives 100*25/200 =
                        // 12. Progress is reported only when the value rises past the highest
                        // value so far, so repeated percentages are not sent again.
                        int percentComplete = 100*nCounter/nTotalLinks; // it has to be between 0-100
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }
                        ++nCounter;
                    }

                    Row pAssetRow = pAssetCursor.Current;
                    string sAssetID = pAssetRow[nAssetIDField].DBObj2Str();
                    // Rows without an asset ID are skipped silently, although they have already
                    // been counted for progress.
                    if (string.IsNullOrEmpty(sAssetID)) continue;
                    string sFromId = "", sToId = "";
                    Object? pAsset = null;
                    if (pAssetRegInfo.IsWater())
                    {
                        // The model element is looked up by the asset type number cast to the
                        // water or sewer enum, together with the link's ID.
                        pAsset = pWaterModelInfo.GetModelElmInfo((WaterAssetType)nAssetType, sAssetID, 0, null);
                    }
                    else
                    {
                        pAsset = pSWMMModelInfo.GetModelElmInfo((SewerAssetType)nAssetType, sAssetID, 0, true);
                    }
                    if (pAsset == null) { ServiceModule.ShowMsg("Could not find link " + sAssetID + " in digital twin.", MessageCategory.NormalWithGoTo); continue; }
                    if (!ModelWrapper.GetAssetFromToID(pAssetRegInfo.IsWater(), pAsset, ref sFromId, ref sToId))
                    {
                        ServiceModule.ShowMsg("Could not find connectivity information of link " + sAssetID + ".", MessageCategory.NormalWithGoTo);
                        continue;
                    }
                    // Without overwrite, a link whose ends both already have IDs is left alone. If
                    // only one end is set, only the blank end is resolved below.
                    if (!bOverwrite && !string.IsNullOrWhiteSpace(sFromId) && !string.IsNullOrWhiteSpace(sToId)) continue;

                    Feature pFeature = (Feature)pAssetRow;
                    Polyline pPolyline = (Polyline)pFeature.GetShape();
                    List<MapPoint>? pPoints = new List<MapPoint>();
                   
                    foreach (MapPoint pt in pPolyline.Points)
                    {
                        pPoints.Add(pt);
                    }
                    
                    if (pPoints == null || pPoints.Count < 2) { ServiceModule.ShowMsg("Link " + sAssetID + " has an invalid geometry.", MessageCategory.NormalWithGoTo); continue; }
                    // The upstream end is the polyline's first vertex and the downstream end is
                    // its last, so direction follows the order of the vertices.
                    MapPoint fromPt = pPoints[0];
                    MapPoint toPt = pPoints[pPoints.Count-1];

                    bool bJunctionInserted = false;

                    // With overwrite, both ends are re-resolved even when they already hold IDs.
                    if (string.IsNullOrWhiteSpace(sFromId) | bOverwrite)
                    {
                        AssetNode? pAssetNode = pRTree.FindNearestPointWithinDistance(fromPt, rSearchDist);
                        if (pAssetNode != null)
                        {
                            sFromId = pAssetNode.AssetId;
                        }
                        else
                        {
                            if (bCreateNewNode)
                            {
                                // Create new junction
                                sFromId = ModelWrapper.GetNextID(pAssetRegInfo.GetJunctionAssetType(), true);
                                // A new ID is drawn for the junction asset type. The junction is
                                // added to the model, written as a feature with Active set to 1
                                // when that field exists, and then indexed in the tree.
                                if (pAssetRegInfo.IsWater())
                                   AddJunction(pWaterModelInfo!, fromPt, sFromId); 
                                else 
                                    AddJunction(pSWMMModelInfo!, fromPt, sFromId);
                                rowBuffer["Shape"] = fromPt;
                                rowBuffer[nJunctionIDField] = sFromId;
                                if (nActiveFld >= 0) rowBuffer[nActiveFld] = 1;
                                insertCursor.Insert(rowBuffer);
                                // Indexing the new junction lets this link's other end, or a later
                                // link ending at the same point, snap to it instead of creating
                                // another junction there.
                                pRTree.Insert(new SpatialPoint(new AssetModule.Utl.AssetNode(sFromId, pAssetRegInfo.GetJunctionAssetType(), fromPt.X, fromPt.Y)));
                                ++nNewJunction;
                                bJunctionInserted = true;
                            }
                            else
                            {
                                // When no node is found and creation is off, sFromId keeps its
                                // earlier value. That is the old ID under overwrite, or blank
                                // otherwise.
                                ServiceModule.ShowMsg("Link " + sAssetID + ": could not find an upstream node.", MessageCategory.NormalWithGoTo);
                            }
                        }
                    }

                    if (string.IsNullOrWhiteSpace(sToId) | bOverwrite)
                    {
                        // This mirrors the upstream resolution above, using the polyline's last
                        // vertex.
                        AssetNode? pAssetNode = pRTree.FindNearestPointWithinDistance(toPt, rSearchDist);
                        if (pAssetNode != null)
                        {
                            sToId = pAssetNode.AssetId;
                        }
                        else
                        {
                            if (bCreateNewNode)
                            {
                                // Create new junction
                                sToId = ModelWrapper.GetNextID(pAssetRegInfo.GetJunctionAssetType(), true);
                                if (pAssetRegInfo.IsWater())
                                    AddJunction(pWaterModelInfo!, toPt, sToId);
                                else
                                    AddJunction(pSWMMModelInfo!, toPt, sToId);
                                rowBuffer["Shape"] = toPt;
                                rowBuffer[nJunctionIDField] = sToId;
                                if (nActiveFld >= 0) rowBuffer[nActiveFld] = 1;
                                insertCursor.Insert(rowBuffer);
                                pRTree.Insert(new SpatialPoint(new AssetModule.Utl.AssetNode(sToId, pAssetRegInfo.GetJunctionAssetType(), toPt.X, toPt.Y)));
                                ++nNewJunction;
                                bJunctionInserted = true;
                            }
                            else
                            {
                                ServiceModule.ShowMsg("Link " + sAssetID + ": could not find a downstream node.", MessageCategory.NormalWithGoTo);
                            }
                        }
                    }

                    // The model is updated when at least one end is known. nTotal counts only
                    // updates that the model wrapper reports as successful.
                    if (!string.IsNullOrEmpty(sFromId) || !string.IsNullOrEmpty(sToId))
                    {
                        if(ModelWrapper.SetAssetFromToID(pAssetRegInfo.IsWater(), pAsset!, sFromId, sToId))
                            ++nTotal;
                    }

                    // The inserts are flushed once per link that created a junction, so new
                    // features are written as the loop goes rather than only at the end.
                    if (bJunctionInserted) { 
                        insertCursor.Flush(); 
                    }
                }
            });

            // Disposal runs in a separate queued task after the loop ends, including after a
            // cancellation. The null-conditional calls cover the case where creation was off and
            // nothing was allocated.
            await QueuedTask.Run(() =>
            {
                rowBuffer?.Dispose();
                insertCursor?.Dispose();
            });

            ServiceModule.ShowMsg("Total number of " + sAssetType.ToLower() + "s updated: " + nTotal.ToString(), MessageCategory.NormalWithGoTo);
            ServiceModule.ShowMsg("Total number of junctions inserted on " + sAssetType + ": " + nNewJunction.ToString(), MessageCategory.NormalWithGoTo);

            return true;
        }

        /// <summary>
        /// Advances the starting ID number of the layer mapping for nAssetType by its configured
        /// increment, and does nothing when the registry or the mapping is missing. For example, a
        /// start of 100 with increment 5 becomes 105; with increment 0 it becomes 101, because a
        /// non-positive increment is treated as 1.
        /// </summary>
        static public void IncreaseIDNumber(int nAssetType)
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return;
            if (pAssetRegInfo.LayerMappingInfo(nAssetType) == null) return;
            int nIncNum = pAssetRegInfo.LayerMappingInfo(nAssetType).IDIncrement;
            if (nIncNum <= 0) nIncNum = 1;
            pAssetRegInfo.LayerMappingInfo(nAssetType).IDStartingNum = pAssetRegInfo.LayerMappingInfo(nAssetType).IDStartingNum + nIncNum;
        }



        /// <summary>
        /// Returns false for an empty node ID, a null link list, or a missing registry or model.
        /// Otherwise it returns the result of the matching water or sewer model's own
        /// UpdateLinkFromToID for that node and those links.
        /// </summary>
        static private bool UpdateLinkFromToID(string sNodeID, List<AssetInfo> pLinkAssetList)
        {
            if (string.IsNullOrEmpty(sNodeID) || pLinkAssetList == null) return false;
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return false;

            if (pAssetRegInfo.IsWater())
            {
                WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
                if (pWaterModelInfo == null) return false;
                return pWaterModelInfo.UpdateLinkFromToID(sNodeID, pLinkAssetList);
            }
            else
            {
                SWMMModelInfo pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModelInfo == null) return false;
                return pSWMMModelInfo.UpdateLinkFromToID(sNodeID, pLinkAssetList);
            }
        }
    }
}
