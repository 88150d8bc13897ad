/*
 * Finds junction features that lie within a small merge distance of another junction they are not
 * piped to, for either the SWMM model or the water model, and can merge those neighbours into the
 * junction being checked. Each public search method first checks the in-memory model, the pipe and
 * junction layers and their ID fields. It then walks the selected junctions, or every junction if
 * none is selected, inside one QueuedTask. For each junction it buffers the shape and searches the
 * junction layer for other features, leaving out itself and the nodes at the far end of its own
 * links. Found junctions are reported, then either selected on the map or, when fixing, merged
 * into the model and saved through the asset service. The private MergeDemand overloads and
 * InserteDemand fold a removed water junction's ten demand and pattern slots into the junction
 * that is kept.
 */
using CyneTra.Application;
using CyneTra.Application.Geo.Tools;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using CyneTra.ServiceContract;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using Unity;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyneTra.ModelModule.Framework;
using CyneTra.Core.GIS;
using CyneTra.AssetModule;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.Internal.CIM;
using ArcGIS.Desktop.Core;

namespace CyneTra.ModelModule
{
	public partial class ModelModule : IModule
	{
		/// <summary>
		/// Works on the SWMM model's conduits and junctions. When bFix is false it only reports and
		/// selects; when true it rewires conduits, deletes neighbour features and saves. Each
		/// failed precondition shows a warning and returns before any work is queued. pStatusInfo
		/// is optional and, when given, drives progress and cancellation.
		/// </summary>
		public static async Task SearchSWMMVicinityJunctionAsync(bool bFix = false, ProgressStatusInfo pStatusInfo = null)
		{
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            // The model must hold at least one conduit and one junction; a null model info is
            // treated the same as an empty one.
            if (pModelInfo?.Conduits == null || pModelInfo.Conduits.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find digital twin data.", MessageCategory.eWarning);
                return;
            }
            if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
            {
                ServiceModule.ShowMsg("Could not find junction data.", MessageCategory.eWarning);
                return;
            }

            // The steps below need the pipe layer, a native digital twin geodatabase, and the
            // junction layer with its configured ID field. Each missing piece stops the method
            // with its own warning.
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            FeatureLayer? pActiveAssetLayer = AssetModule.AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.eWarning);
                return;
            }
            if (!await GISTools.IsNativeDigitalTwinAsync())
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.eWarning);
                return;
            }
            String sPipeIDField = regInfo.GetPipeAssetIDField();
            if (String.IsNullOrEmpty(sPipeIDField))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.eWarning);
                return;
            }
            int nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, sPipeIDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the pipe asset ID field.", MessageCategory.eWarning);
                return;
            }

            // The junction asset category follows regInfo.IsWater(), choosing the water or the WAW
            // junction category. The layer and the mapped ID field are then looked up for that
            // category.
            int nJntAssetType = (regInfo.IsWater()) ? (int)AssetCategory.WATERJUNCTION : (int)AssetCategory.WAWJunction;
            FeatureLayer? pJunctionAssetLayer = AssetModule.AssetModule.GetAssetLayer(nJntAssetType);
            if (pJunctionAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the junction layer.", MessageCategory.eWarning);
                return;
            }
            String sJunctionIDField = regInfo.LayerMappingInfo(nJntAssetType).IDField;
            if (String.IsNullOrEmpty(sJunctionIDField))
            {
                ServiceModule.ShowMsg("Junction ID field is empty.", MessageCategory.eWarning);
                return;
            }
            int nJunctionIDField = await LayerWrapper.FindFieldAsync(pJunctionAssetLayer, sJunctionIDField);
            if (nJunctionIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the junction asset ID field.", MessageCategory.eWarning);
                return;
            }

            // search distance
            Double rSearchDist = regInfo.EditMergeDist;
            // A merge distance that is not positive falls back to 0.1. For example, an
            // EditMergeDist of 0 or of -5 both give a 0.1 buffer.
            if (rSearchDist <= 0.0)
                rSearchDist = 0.1;  // meter

            int nTotal = 0;
            int nCounter = 0;

            // All layer reads, searches, edits and selection happen inside this QueuedTask. The
            // captured nTotal and nCounter are updated from here.
            await QueuedTask.Run(async () => {

                RowCursor pAssetCursor = null;
                // A non-empty selection on the junction layer limits the check to those features
                // and sets nTotal from its count. Otherwise, or if the selection search returns no
                // cursor, the whole layer is searched and counted.
                Selection pSelection = pJunctionAssetLayer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                    nTotal = (int)pSelection.GetCount();
                }
                if (pAssetCursor == null)
                {
                    pAssetCursor = await LayerWrapper.Search(pJunctionAssetLayer);
                    nTotal = (int)await LayerWrapper.GetCount(pJunctionAssetLayer);
                }

                // With no cursor at all, the task ends without any summary message.
                if (pAssetCursor == null) return;

                // Holds the object IDs of junctions that had at least one neighbour found. It
                // drives the skip test below, the summary count and the final map selection.
                List<long> pObjectIDList = new List<long>();

                if (bFix)
                {
                    #pragma warning disable 0219
                    FeatureClass pFeatureClass = pActiveAssetLayer.GetFeatureClass();
                }

                while (pAssetCursor.MoveNext())
                {
                    #region progress status

                    // Progress runs only when a status object is given and nTotal is positive,
                    // which also keeps the division below from dividing by zero. A cancel request
                    // marks the work as cancelled and breaks the loop. The summary, selection or
                    // save below still run for the junctions already handled.
                    if (pStatusInfo != null && nTotal > 0)
                    {
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            break;
                        }

                        // This is the integer percent of junctions already handled, reported only
                        // when it rises. For example, with nTotal 400, nCounter 3 gives 300/400 =
                        // 0 and nCounter 4 gives 1.
                        int percentComplete = (100 * nCounter) / nTotal;
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }
                        nCounter++;
                    }

                    #endregion

                    Feature pFeaure = (Feature)pAssetCursor.Current;
                    // Junctions with an empty ID value are skipped and never compared.
                    String sAssetId = GetFeatureAssetID(pFeaure, nJunctionIDField);
                    if (String.IsNullOrEmpty(sAssetId))
                        continue; // unregistered asset

                    long nObjId = pFeaure.GetObjectID();
                    if (pObjectIDList.Contains(nObjId))
                        continue;

                    // Junctions whose ID has no match in the model are skipped. Only the first
                    // model junction with that AssetId is used.
                    CyneTra.Core.SWMM.Junction? pJunction = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sAssetId);
                    if (pJunction == null)
                        continue;   // beyond sandbox scope
                    // Builds a where clause that leaves out this junction and every node joined to
                    // it by a conduit, so only unlinked junctions count as vicinity ones. Quotes
                    // are doubled for SQL. For example, field JID and junction J1 with conduits to
                    // J2 and J3 give JID<>'J1' and JID<>'J2' and JID<>'J3'. A conduit whose other
                    // node ID is null adds JID<>''.
                    String sFilter = sJunctionIDField + "<>'" + sAssetId.Replace("'", "''") + "'";
                    List<Conduit> pPipes = pModelInfo.Conduits.FindAll(p => p.FromNodeId == sAssetId || p.ToNodeId == sAssetId);
                    if (pPipes != null && pPipes.Count > 0)
                    {
                        foreach (Conduit pPipe in pPipes)
                        {
                            String sOtherJunctionID = "";
                            if (pPipe.FromNodeId == sAssetId)
                                sOtherJunctionID = pPipe.ToNodeId;
                            else
                                sOtherJunctionID = pPipe.FromNodeId;

                            sFilter += " and " + sJunctionIDField + "<>'" + (sOtherJunctionID ?? "").Replace("'", "''") + "'";
                        }
                    }

                    ArcGIS.Core.Geometry.Geometry pJunctionGeo = pFeaure.GetShape();
                    // The junction shape buffered by rSearchDist is the search area. Any junction
                    // that intersects it and passes the filter is a neighbour.
                    ArcGIS.Core.Geometry.Geometry pJunctionBuffer = ArcGIS.Core.Geometry.GeometryEngine.Instance.Buffer(pJunctionGeo, rSearchDist);

                    // A null cursor skips this junction, so nothing is counted or reported for it.
                    RowCursor pJunctionCursor = await LayerWrapper.Search(pJunctionAssetLayer, pJunctionBuffer, sFilter, SpatialRelationship.Intersects);
                    if (pJunctionCursor == null)
                        continue;

                    // In report mode every returned feature counts. In fix mode only neighbours
                    // with a non-empty ID that also exist in the model are merged and counted, so
                    // the two modes can give different totals for the same data.
                    int nFeatureCount = 0;
                    while (pJunctionCursor.MoveNext())
                    {
                        Feature pJunctionFeaure = (Feature)pJunctionCursor.Current;
                        if (bFix)
                        {
                            // The neighbour's ID is read from the junction ID field. Neighbours
                            // with an empty ID or with no model junction are left in place and not
                            // counted.
                            String sOtherJunctionID = (String)pJunctionFeaure[nJunctionIDField];
                            if (String.IsNullOrEmpty(sOtherJunctionID))
                                continue; // junction ID is empty

                            CyneTra.Core.SWMM.Junction? pOtherJunction = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sOtherJunctionID);
                            if (pOtherJunction == null)
                                continue;   // beyond scope

                            // Elevation and DepthMax are copied only when the kept junction has
                            // zero elevation and the neighbour does not. Otherwise the kept
                            // junction keeps its own values.
                            if (pJunction.Elevation == 0 && pOtherJunction.Elevation != 0)
                            {
                                pJunction.Elevation = pOtherJunction.Elevation;
                                pJunction.DepthMax = pOtherJunction.DepthMax;
                            }
                            // change the ID to links attached otherjunction.
                            List<Conduit> pOtherPipes = pModelInfo.Conduits.FindAll(p => p.FromNodeId == sOtherJunctionID || p.ToNodeId == sOtherJunctionID);
                            // Conduits are matched by either end, and only the matching end is
                            // replaced. If both ends match, only FromNodeId is changed.
                            if (pOtherPipes != null && pOtherPipes.Count > 0)
                            {
                                foreach (Conduit pPipe in pOtherPipes)
                                {
                                    if (pPipe.FromNodeId == sOtherJunctionID)
                                        pPipe.FromNodeId = sAssetId;
                                    else
                                        pPipe.ToNodeId = sAssetId;
                                }
                            }
                            // delete the vicinity junction.
                            pJunctionFeaure.Delete();
                            // Once the neighbour is removed from the list, later model lookups in
                            // this loop no longer find it and skip it.
                            pModelInfo.Junctions.Remove(pOtherJunction);
                            nFeatureCount++;
                        }
                        else
                            nFeatureCount++;
                    }

                    // Each junction with neighbours gets one validation message keyed by its asset
                    // ID and is added to the result list. In fix mode a second message reports how
                    // many were merged.
                    if (nFeatureCount> 0)
                    {
                        MsgInfo pMsgInfo = new MsgInfo();
                        pMsgInfo.IsValidation = true;
                        pMsgInfo.ValidationCategory = "Asset";
                        pMsgInfo.Table = "Junction";
                        pMsgInfo.WarningLevel = "1";
                        pMsgInfo.AssetID = sAssetId;
                        pMsgInfo.Field = "Geometry";
                        pMsgInfo.Description = "Potential connectivity issue with " + nFeatureCount.ToString() + " vicinity junction(s) found.";
                        ServiceModule.ShowMsg(pMsgInfo);
                        pObjectIDList.Add(nObjId);
                        if(bFix)
                        {
                            MsgInfo pMsgInfoNew = new MsgInfo();
                            pMsgInfoNew.IsValidation = true;
                            pMsgInfoNew.ValidationCategory = "Asset";
                            pMsgInfoNew.Table = "Junction";
                            pMsgInfoNew.WarningLevel = "1";
                            pMsgInfoNew.AssetID = sAssetId;
                            pMsgInfoNew.Field = "Geometry";
                            pMsgInfoNew.Description = nFeatureCount.ToString() + " vicinity junction(s) merged.";
                            ServiceModule.ShowMsg(pMsgInfoNew);
                        }
                    }
                } // while (pAssetCursor.MoveNext())

                // The summary counts junctions that had neighbours, not the neighbours themselves.
                // With none, it warns and returns, so no selection change or save happens.
                int nVicinityJunctionCount = pObjectIDList.Count;
                if (nVicinityJunctionCount < 1)
                {
                    ServiceModule.ShowMsg("No vicinity junctions have been found.", MessageCategory.eWarning);
                    return;
                }
                if (nVicinityJunctionCount > 1)
                    ServiceModule.ShowMsg(nVicinityJunctionCount.ToString() + " vicinity junctions have been found.", MessageCategory.eWarning);
                else
                    ServiceModule.ShowMsg("1 vicinity junction has been found.", MessageCategory.eWarning);

                // Select the found junctions.
                if (!bFix)
                {
                    // Report mode clears every selection in the active map, then selects the
                    // flagged junctions by object ID. This replaces any selection the search
                    // started from.
                    MapView.Active.Map.ClearSelection();
                    ArcGIS.Core.Data.QueryFilter queryFilter = new ArcGIS.Core.Data.QueryFilter { ObjectIDs = pObjectIDList };
                    pJunctionAssetLayer.Select(queryFilter);
                }
                else
                {
                    // Fix mode saves the active scenario data and logs the merge instead. It is
                    // reached only after at least one merge, since in fix mode the list grows only
                    // when a neighbour was merged.
                    AssetService.GetInstance().SaveActiveScenarioData(false, null, null, null, -1, null, null);
                    Logger.AddLog(LogArea.eModel, LogAction.eSave, "Connectivity", "", "Merge vincinity junction.");
                }

            });

            return;
		}
        /// <summary>
        /// Water-model counterpart of the SWMM search, using the same checks, filter and buffer,
        /// but on pipes rather than conduits. Demand is merged into the kept junction. Neighbour
        /// features are deleted in one layer call per junction after its cursor has been read.
        /// </summary>
        public static async Task SearchVicinityJunctionAsync(bool bFix = false, ProgressStatusInfo pStatusInfo = null)
		{
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo?.Pipes == null || pModelInfo.Pipes.Count < 1)
            {
				ServiceModule.ShowMsg("Could not find digital twin data.", MessageCategory.eWarning);
				return;
			}
			if(pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
            {
				ServiceModule.ShowMsg("Could not find junction data.", MessageCategory.eWarning);
				return;
			}

			AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
			FeatureLayer? pActiveAssetLayer = AssetModule.AssetModule.GetPipeLayer();
			if(pActiveAssetLayer == null)
			{
				ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.eWarning);
				return;
			}
            if (!await GISTools.IsNativeDigitalTwinAsync())
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.eWarning);
                return;
            }
            String sPipeIDField = regInfo.GetPipeAssetIDField();
			if (String.IsNullOrEmpty(sPipeIDField))
			{
				ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.eWarning);
				return;
			}
            int nAssetIDField = await LayerWrapper.FindFieldAsync(pActiveAssetLayer, sPipeIDField);
            if (nAssetIDField < 0)
			{
				ServiceModule.ShowMsg("Could not find the pipe asset ID field.", MessageCategory.eWarning);
				return;
			}

			int nJntAssetType = (regInfo.IsWater()) ? (int)AssetCategory.WATERJUNCTION : (int)AssetCategory.WAWJunction;
			FeatureLayer? pJunctionAssetLayer = AssetModule.AssetModule.GetAssetLayer(nJntAssetType);
			if (pJunctionAssetLayer == null)
			{
				ServiceModule.ShowMsg("Could not find the junction layer.", MessageCategory.eWarning);
				return;
			}
			String sJunctionIDField = regInfo.LayerMappingInfo(nJntAssetType).IDField;
			if (String.IsNullOrEmpty(sJunctionIDField))
			{
				ServiceModule.ShowMsg("Junction ID field is empty.", MessageCategory.eWarning);
				return;
			}
            int nJunctionIDField = await LayerWrapper.FindFieldAsync(pJunctionAssetLayer, sJunctionIDField);
            if (nJunctionIDField < 0)
			{
				ServiceModule.ShowMsg("Could not find the junction asset ID field.", MessageCategory.eWarning);
				return;
			}

			// buffer distance
			Double rBufferDist = regInfo.EditMergeDist;
			if (rBufferDist <= 0.0)
				rBufferDist = 0.1;  // meter

			int nTotal = 0;
			int nCounter = 0;

			// As in the SWMM search, all layer work runs inside this QueuedTask, and cancellation
			// still lets the summary and the save or selection run.
			await QueuedTask.Run(async () => {

                RowCursor pAssetCursor = null;
                Selection pSelection = pJunctionAssetLayer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                    nTotal = (int)pSelection.GetCount();
                }
                if (pAssetCursor == null)
                {
                    pAssetCursor = await LayerWrapper.Search(pJunctionAssetLayer);
                    nTotal = (int)await LayerWrapper.GetCount(pJunctionAssetLayer);
                }

                if (pAssetCursor == null) return;

                List<long> pObjectIDList = new List<long>();

                if (bFix)
                {
                    #pragma warning disable 0219
                    FeatureClass pFeatureClass = pActiveAssetLayer.GetFeatureClass();
                }

                while (pAssetCursor.MoveNext())
				{
                    #region progress status

                    if (pStatusInfo != null && nTotal > 0)
                    {
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            break;
                        }

                        int percentComplete = (100 * nCounter) / nTotal;
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }
                        nCounter++;
                    }

                    #endregion

                    Feature pFeaure = (Feature)pAssetCursor.Current;
					String sAssetId = GetFeatureAssetID(pFeaure, nJunctionIDField);
					if(String.IsNullOrEmpty(sAssetId))
						continue; // unregistered asset

                    long nObjId = pFeaure.GetObjectID();
                    if (pObjectIDList.Contains(nObjId))
                        continue;

					CyneTra.Core.Water.Junction? pJunction = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sAssetId);
					if(pJunction == null)
						continue;   // beyond sandbox scope
					// Same exclusion filter as for SWMM, built from the pipes attached to the
					// junction. It is reused below to limit the delete.
					String sFilter = sJunctionIDField + "<>'" + sAssetId.Replace("'", "''") + "'";
					List<Pipe> pPipes = pModelInfo.Pipes.FindAll(p => p.FromNodeId == sAssetId || p.ToNodeId == sAssetId);
					if(pPipes != null && pPipes.Count > 0)
					{
						foreach(Pipe pPipe in pPipes)
						{
							String sOtherJunctionID = "";
							if(pPipe.FromNodeId == sAssetId)
								sOtherJunctionID = pPipe.ToNodeId;
							else
								sOtherJunctionID = pPipe.FromNodeId;

							sFilter += " and " + sJunctionIDField + "<>'" + (sOtherJunctionID ?? "").Replace("'", "''") + "'";
						}
					}

                    ArcGIS.Core.Geometry.Geometry pJunctionGeo = pFeaure.GetShape();
                    ArcGIS.Core.Geometry.Geometry pJunctionBuffer = ArcGIS.Core.Geometry.GeometryEngine.Instance.Buffer(pJunctionGeo, rBufferDist);

                    RowCursor pJunctionCursor = await LayerWrapper.Search(pJunctionAssetLayer, pJunctionBuffer, sFilter, SpatialRelationship.Intersects);
					if(pJunctionCursor == null)
						continue;

					int nFeatureCount = 0;
					// Collects an OR list of equality tests for the merged neighbour IDs; for
					// example, merging J4 and J5 gives JID='J4' or JID='J5'. In fix mode it grows
					// exactly when nFeatureCount grows, so it is never empty when the delete below
					// runs.
					String sDeleteFilter = "";
					while(pJunctionCursor.MoveNext())
					{
                        Feature pJunctionFeaure = (Feature)pJunctionCursor.Current;
						if(bFix)
						{
                            // Neighbours with an empty ID, or with no model junction, are left in
                            // the layer and not counted.
                            String sOtherJunctionID = StringHandling.DBObj2Str(pJunctionFeaure[nJunctionIDField]);
                            if (String.IsNullOrEmpty(sOtherJunctionID))
								continue; // junction ID is empty

							CyneTra.Core.Water.Junction? pOtherJunction = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sOtherJunctionID);
							if(pOtherJunction == null)
								continue;   // beyond scope

							// Only elevation is taken from the neighbour here, and only when the
							// kept junction's elevation is zero and the neighbour's is not.
							if(pJunction.Elevation == 0 && pOtherJunction.Elevation != 0)
								pJunction.Elevation = pOtherJunction.Elevation;
							// The neighbour's nonzero demands are added to the kept junction
							// before the neighbour is removed from the model.
							MergeDemand(pJunction, pOtherJunction);
							// change the ID to pipes attached otherjunction.
							List<Pipe> pOtherPipes = pModelInfo.Pipes.FindAll(p => p.FromNodeId == sOtherJunctionID || p.ToNodeId == sOtherJunctionID);
							if(pOtherPipes != null && pOtherPipes.Count > 0)
							{
								foreach(Pipe pPipe in pOtherPipes)
								{
									if(pPipe.FromNodeId == sOtherJunctionID)
										pPipe.FromNodeId = sAssetId;
									else
										pPipe.ToNodeId = sAssetId;
								}
							}
                            // delete the vicinity junction.
                            pModelInfo.Junctions.Remove(pOtherJunction);
                            // Only the model junction is removed at this point. The feature's ID
                            // is added to the delete clause, and the layer delete runs after the
                            // cursor is done.
                            sDeleteFilter += (sDeleteFilter.Length > 0 ? " or " : "") + sJunctionIDField + "='" + sOtherJunctionID.Replace("'", "''") + "'";
                            nFeatureCount++;
                        }
						else
                            nFeatureCount++;
                    }

					if(nFeatureCount > 0)
					{
						MsgInfo pMsgInfo = new MsgInfo();
						pMsgInfo.IsValidation = true;
						pMsgInfo.ValidationCategory = "Asset";
						pMsgInfo.Table = "Junction";
						pMsgInfo.WarningLevel = "1";
						pMsgInfo.AssetID = sAssetId;
						pMsgInfo.Field = "Geometry";
                        pMsgInfo.Description = "Potential connectivity issue with " + nFeatureCount.ToString() +" vicinity junction(s) found.";
						ServiceModule.ShowMsg(pMsgInfo);
                        pObjectIDList.Add(nObjId);

                        // The delete where clause is the search filter ANDed with the merged IDs
                        // in parentheses, for example JID<>'J1' and JID<>'J2' and (JID='J4' or
                        // JID='J5'). The parentheses keep the OR list inside the AND terms, so
                        // neighbours skipped during the merge stay in the layer.
                        if (bFix)
                        {
                            // The merged neighbours are deleted from the layer with the same buffer
                            // and filter used to find them, limited to the merged IDs. This happens
                            // after the model junctions are merged, so their attributes are read first.
                            LayerWrapper.Delete(pJunctionAssetLayer, pJunctionBuffer, sFilter + " and (" + sDeleteFilter + ")", SpatialRelationship.Intersects);
                            MsgInfo pMsgInfoNew = new MsgInfo();
                            pMsgInfoNew.IsValidation = true;
                            pMsgInfoNew.ValidationCategory = "Asset";
                            pMsgInfoNew.Table = "Junction";
                            pMsgInfoNew.WarningLevel = "1";
                            pMsgInfoNew.AssetID = sAssetId;
                            pMsgInfoNew.Field = "Geometry";
                            pMsgInfoNew.Description = nFeatureCount.ToString() + " vicinity junction(s) merged.";
                            ServiceModule.ShowMsg(pMsgInfoNew);
                        }
                    }
				} // while (pAssetCursor.MoveNext())

				// The summary counts junctions that had neighbours. With none, the method warns
				// and returns without selecting or saving.
				int nVicinityJunctionCount = pObjectIDList.Count;
				if(nVicinityJunctionCount < 1)
				{
					ServiceModule.ShowMsg("No vicinity junctions have been found.", MessageCategory.eWarning);
					return;
				}
                if (nVicinityJunctionCount > 1)
                    ServiceModule.ShowMsg(nVicinityJunctionCount.ToString() + " vicinity junctions have been found.", MessageCategory.eWarning);
                else
                    ServiceModule.ShowMsg("1 vicinity junction has been found.", MessageCategory.eWarning);

				// Select the found junctions.
                if(!bFix)
                {
                    // Report mode clears every selection in the active map, then selects the
                    // flagged junctions by object ID.
                    MapView.Active.Map.ClearSelection();
                    ArcGIS.Core.Data.QueryFilter queryFilter = new ArcGIS.Core.Data.QueryFilter { ObjectIDs = pObjectIDList };
                    pJunctionAssetLayer.Select(queryFilter);
                }
                else
                {
                    // Fix mode saves the active scenario data and logs the merge. It is reached
                    // only after at least one merge.
                    AssetService.GetInstance().SaveActiveScenarioData(false, null, null, null, -1, null, null);
                    Logger.AddLog(LogArea.eModel, LogAction.eSave, "Connectivity", "", "Merge vincinity junction.");
                }

            });
		
			return;
		}

		/// <summary>
		/// Moves each of the neighbour's ten demand slots into the kept junction, in order from 1
		/// to 10. A slot with zero demand is skipped, even when it names a pattern.
		/// </summary>
		private static void MergeDemand(CyneTra.Core.Water.Junction pJunction, CyneTra.Core.Water.Junction pOtherJunction)
		{
			if (pOtherJunction.Demand1 != 0)
				MergeDemand(pJunction, pOtherJunction.Pattern1, pOtherJunction.Demand1);
			if (pOtherJunction.Demand2 != 0)
				MergeDemand(pJunction, pOtherJunction.Pattern2, pOtherJunction.Demand2);
			if (pOtherJunction.Demand3 != 0)
				MergeDemand(pJunction, pOtherJunction.Pattern3, pOtherJunction.Demand3);
			if (pOtherJunction.Demand4 != 0)
				MergeDemand(pJunction, pOtherJunction.Pattern4, pOtherJunction.Demand4);
			if (pOtherJunction.Demand5 != 0)
				MergeDemand(pJunction, pOtherJunction.Pattern5, pOtherJunction.Demand5);
			if (pOtherJunction.Demand6 != 0)
				MergeDemand(pJunction, pOtherJunction.Pattern6, pOtherJunction.Demand6);
			if (pOtherJunction.Demand7 != 0)
				MergeDemand(pJunction, pOtherJunction.Pattern7, pOtherJunction.Demand7);
			if (pOtherJunction.Demand8 != 0)
				MergeDemand(pJunction, pOtherJunction.Pattern8, pOtherJunction.Demand8);
			if (pOtherJunction.Demand9 != 0)
				MergeDemand(pJunction, pOtherJunction.Pattern9, pOtherJunction.Demand9);
			if (pOtherJunction.Demand10 != 0)
				MergeDemand(pJunction, pOtherJunction.Pattern10, pOtherJunction.Demand10);
		}

		/// <summary>
		/// Adds rDemand to the first kept-junction slot whose pattern equals sPattern by ordinal
		/// string comparison, checking slots 1 to 10 in order; with no match, the demand goes to a
		/// free slot. For example, kept Pattern1 P1 with Demand1 2 and a neighbour demand of 3 on
		/// P1 gives Demand1 5. A null sPattern matches a null pattern but not an empty one.
		/// </summary>
		private static void MergeDemand(CyneTra.Core.Water.Junction pJunction, String sPattern, Single rDemand)
		{
			if (pJunction.Pattern1 == sPattern)
				pJunction.Demand1 += rDemand;
			else if (pJunction.Pattern2 == sPattern)
				pJunction.Demand2 += rDemand;
			else if (pJunction.Pattern3 == sPattern)
				pJunction.Demand3 += rDemand;
			else if (pJunction.Pattern4 == sPattern)
				pJunction.Demand4 += rDemand;
			else if (pJunction.Pattern5 == sPattern)
				pJunction.Demand5 += rDemand;
			else if (pJunction.Pattern6 == sPattern)
				pJunction.Demand6 += rDemand;
			else if (pJunction.Pattern7 == sPattern)
				pJunction.Demand7 += rDemand;
			else if (pJunction.Pattern8 == sPattern)
				pJunction.Demand8 += rDemand;
			else if (pJunction.Pattern9 == sPattern)
				pJunction.Demand9 += rDemand;
			else if (pJunction.Pattern10 == sPattern)
				pJunction.Demand10 += rDemand;
			else
				InserteDemand(pJunction, sPattern, rDemand);
		}

		/// <summary>
		/// Writes the pattern and demand into the first slot whose pattern is null or empty and
		/// whose demand is zero. If all ten slots are in use, nothing is written and that demand is
		/// not carried over.
		/// </summary>
		private static void InserteDemand(CyneTra.Core.Water.Junction pJunction, String sPattern, Single rDemand)
		{
			if (String.IsNullOrEmpty(pJunction.Pattern1) && pJunction.Demand1 == 0)
			{
				pJunction.Pattern1 = sPattern;
				pJunction.Demand1 = rDemand;
			}
			else if (String.IsNullOrEmpty(pJunction.Pattern2) && pJunction.Demand2 == 0)
			{
				pJunction.Pattern2 = sPattern;
				pJunction.Demand2 = rDemand;
			}
			else if (String.IsNullOrEmpty(pJunction.Pattern3) && pJunction.Demand3 == 0)
			{
				pJunction.Pattern3 = sPattern;
				pJunction.Demand3 = rDemand;
			}
			else if (String.IsNullOrEmpty(pJunction.Pattern4) && pJunction.Demand4 == 0)
			{
				pJunction.Pattern4 = sPattern;
				pJunction.Demand4 = rDemand;
			}
			else if (String.IsNullOrEmpty(pJunction.Pattern5) && pJunction.Demand5 == 0)
			{
				pJunction.Pattern5 = sPattern;
				pJunction.Demand5 = rDemand;
			}
			else if (String.IsNullOrEmpty(pJunction.Pattern6) && pJunction.Demand6 == 0)
			{
				pJunction.Pattern6 = sPattern;
				pJunction.Demand6 = rDemand;
			}
			else if (String.IsNullOrEmpty(pJunction.Pattern7) && pJunction.Demand7 == 0)
			{
				pJunction.Pattern7 = sPattern;
				pJunction.Demand7 = rDemand;
			}
			else if (String.IsNullOrEmpty(pJunction.Pattern8) && pJunction.Demand8 == 0)
			{
				pJunction.Pattern8 = sPattern;
				pJunction.Demand8 = rDemand;
			}
			else if (String.IsNullOrEmpty(pJunction.Pattern9) && pJunction.Demand9 == 0)
			{
				pJunction.Pattern9 = sPattern;
				pJunction.Demand9 = rDemand;
			}
			else if (String.IsNullOrEmpty(pJunction.Pattern10) && pJunction.Demand10 == 0)
			{
				pJunction.Pattern10 = sPattern;
				pJunction.Demand10 = rDemand;
			}
		}
    }
}
