/*
 * Finds the chain of pipe features that links two node IDs in the mapped pipe layer, and also
 * lists map layers, fetches asset geometry by ID and rebuilds polylines with fixed end points.
 * FindAssetPathAsync checks the field mapping in the asset registration info, then resolves field
 * indexes and the start and end features inside QueuedTask.Run. It then starts the recursive
 * TracePipeAsync downstream with a limit of 10 pipes. TracePipeAsync finds neighbouring pipes by
 * buffering a line end and searching the layer. One list, passed down every level of the
 * recursion, both records the path and marks which pipes have been visited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Data;
using CyneTra.Core.Info;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using CyneTra.Application;
using ArcGIS.Desktop.Framework.Threading.Tasks;

namespace CyneTra.AssetModule
{
	public partial class GISTools
	{
		/// <summary>
		/// Direction 0 searches at both ends, -1 only at the first vertex (upstream) and 1 only at
		/// the last vertex (downstream). A false result stops every caller up the chain, while true
		/// means keep scanning the remaining neighbours.
		/// </summary>
		private static async Task<bool> TracePipeAsync(Feature pPipeFeature, string sPipeIDField, int nFromIDFld, int nToIDFld, FeatureLayer pAssetLayer,
			List<Link> pPipeList, int nTraceDirection = 0, bool bTraceBothDirection = false, double rSearchDist = 0.1, int nMaxPipes = -1, string sEndPipe = "")
		{
			if (pPipeFeature == null)
				return false;

			string sPipeID = StringHandling.DBObj2Str(pPipeFeature[sPipeIDField]);
			if (string.IsNullOrEmpty(sPipeID))
			{
				ServiceModule.ShowMsg("Empty pipe ID found.", MessageCategory.Warning);
				return false;
			}

			// A pipe already in the list counts as success, which stops loops in a cyclic network
			// from recursing forever.
			if (pPipeList.Any(p => p.AssetId == sPipeID))
				return true;

			string sFromID = StringHandling.DBObj2Str(pPipeFeature[nFromIDFld]);
			string sToID = StringHandling.DBObj2Str(pPipeFeature[nToIDFld]);
			if (string.IsNullOrEmpty(sFromID))
			{
				ServiceModule.ShowMsg("Pipe " + sPipeID + "'s upstream node ID is empty.", MessageCategory.Warning);
				return false;
			}
			if (string.IsNullOrEmpty(sToID))
			{
				ServiceModule.ShowMsg("Pipe " + sPipeID + "'s downstram node ID is empty.", MessageCategory.Warning);
				return false;
			}

			Link pLink = new Link();
			pLink.AssetId = sPipeID;
			pLink.FromNodeId = sFromID;
			pLink.ToNodeId = sToID;
			// The pipe is appended before its neighbours are searched, and no entry is ever
			// removed, so the list holds every pipe visited, in depth-first order, including pipes
			// on branches that led nowhere.
			pPipeList.Add(pLink);

			// Reaching the end pipe ends this branch, and callers at the downstream step check the
			// list's last entry to stop as well.
			if (!string.IsNullOrEmpty(sEndPipe) && sPipeID == sEndPipe)
				return true;

			// Recursive calls pass the limit on, so it is checked at every depth against the
			// list as it stands then.
			if (nMaxPipes > 0 && pPipeList.Count >= nMaxPipes)
				return false;

			Polyline pPolyline = (Polyline)pPipeFeature.GetShape();
			if (pPolyline == null)
				return false;
			ReadOnlyPointCollection pPoints = pPolyline.Points;
			if (pPoints == null || pPoints.Count < 1)
				return false;

			// Excludes the current pipe from the neighbour search, and doubles single quotes so an
			// ID such as ab'c becomes ab''c inside the literal.
			string sWhere = sPipeIDField + "<>'" + sPipeID.Replace("'", "''") + "'";

			try
			{

				if (nTraceDirection == 0 || nTraceDirection == -1)
				{
					MapPoint pFromPt = pPoints[0];
					Geometry pFromPtBuffer = GeometryEngine.Instance.Buffer(pFromPt, rSearchDist);
					RowCursor pPipeCursor = await LayerWrapper.Search(pAssetLayer, pFromPtBuffer, sWhere, SpatialRelationship.Intersects);
					if (pPipeCursor != null)
					{
						while (pPipeCursor.MoveNext())
						{
							Feature pPipe = (Feature)pPipeCursor.Current;
							Polyline pLine = (Polyline)pPipe.GetShape();
							// A neighbour whose first vertex lies at this pipe's first vertex
							// begins at the same node as this pipe. It is only followed,
							// downstream, when both directions are traced.
							if (GeometryEngine.Instance.Distance(pLine.Points[0], pFromPt) < rSearchDist)
							{
								if (bTraceBothDirection)
								{
									try
									{
										if (!await TracePipeAsync(pPipe, sPipeIDField, nFromIDFld, nToIDFld, pAssetLayer, pPipeList, 1, bTraceBothDirection, rSearchDist, nMaxPipes, sEndPipe))
											return false;
									}
									catch (Exception ex)
									{
										ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
									}
								}
							}
							else
							{
								try
								{
									// Otherwise the neighbour touches this start without starting
									// there, so it is taken to lead into this pipe and is traced
									// upstream.
									if (!await TracePipeAsync(pPipe, sPipeIDField, nFromIDFld, nToIDFld, pAssetLayer, pPipeList, -1, bTraceBothDirection, rSearchDist, nMaxPipes, sEndPipe))
										return false;
								}
								catch (Exception ex)
								{
									ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
								}
							}
						}
					}
				}

				if (nTraceDirection == 0 || nTraceDirection == 1)
				{
					MapPoint pToPt = pPoints[pPoints.Count - 1];
					Geometry pToPtBuffer = GeometryEngine.Instance.Buffer(pToPt, rSearchDist);
					RowCursor pPipeCursor = await LayerWrapper.Search(pAssetLayer, pToPtBuffer, sWhere, SpatialRelationship.Intersects);
					if (pPipeCursor != null)
					{
						while (pPipeCursor.MoveNext())
						{
							Feature pPipe = (Feature)pPipeCursor.Current;
							Polyline pLine = (Polyline)pPipe.GetShape();
							// A neighbour that starts where this pipe ends is the next pipe
							// downstream.
							if (GeometryEngine.Instance.Distance(pLine.Points[0], pToPt) < rSearchDist)
							{
								try
								{
									if (!await TracePipeAsync(pPipe, sPipeIDField, nFromIDFld, nToIDFld, pAssetLayer, pPipeList, 1, bTraceBothDirection, rSearchDist, nMaxPipes, sEndPipe))
										return false;
									// The end pipe is always the last entry added, so seeing it
									// last means the path is complete, and the other neighbours at
									// this node are skipped.
									if (!string.IsNullOrEmpty(sEndPipe) && pPipeList[pPipeList.Count - 1].AssetId == sEndPipe)
										return true;
								}
								catch (Exception ex)
								{
									// A failure in one branch is shown as a warning, and the loop
									// moves on to the next neighbour instead of ending the trace.
									ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
								}
							}
							else
							{
								try
								{
									// A neighbour that only touches this end, without starting
									// there, is traced upstream only when both directions are
									// requested.
									if (bTraceBothDirection)
									{
										if (!await TracePipeAsync(pPipe, sPipeIDField, nFromIDFld, nToIDFld, pAssetLayer, pPipeList, -1, bTraceBothDirection, rSearchDist, nMaxPipes, sEndPipe))
											return false;
									}
								}
								catch (Exception ex)
								{
									ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
			}

			// A dead end with no matching neighbours also returns true, so only the end-pipe match
			// decides whether a path was found.
			return true;
		}

		/// <summary>
		/// sStartID is matched against the from-node field and sEndID against the to-node field.
		/// The method returns null for any missing setting, missing feature, or trace that does not
		/// finish on the end pipe.
		/// </summary>
		public static async Task<List<Link>> FindAssetPathAsync(string sStartID, string sEndID)
		{
			AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
			if (pAssetReginfo == null)
				return null;

			string sAssetLayer = pAssetReginfo.GetPipeLayerMappingInfo().LayerName;
			if (string.IsNullOrEmpty(sAssetLayer))
			{
				ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Error);
				return null;
			}

			string sIDField = pAssetReginfo.GetPipeLayerMappingInfo().IDField;
			if (string.IsNullOrEmpty(sIDField))
			{
				ServiceModule.ShowMsg("Could not find asset ID field.", MessageCategory.Error);
				return null;
			}

			string sFromField = pAssetReginfo.GetPipeLayerMappingInfo().FromIDField;
			if (string.IsNullOrEmpty(sFromField))
			{
				ServiceModule.ShowMsg("Could not find from node ID field.", MessageCategory.Error);
				return null;
			}
			string sToField = pAssetReginfo.GetPipeLayerMappingInfo().ToIDField;
			if (string.IsNullOrEmpty(sToField))
			{
				ServiceModule.ShowMsg("Could not find to node ID field.", MessageCategory.Error);
				return null;
			}

			// Searches group layers too, and takes the first feature layer with the mapped name.
			FeatureLayer assetlayer = MapView.Active.Map.FindLayers(sAssetLayer, true).OfType<FeatureLayer>().FirstOrDefault();
			if (assetlayer == null)
			{
				ServiceModule.ShowMsg("Could not open asset data.", MessageCategory.Error);
				return null;
			}
			TableDefinition pAssetDefinition = await LayerWrapper.GetDefinition(assetlayer);
			// Field lookups, feature reads and the trace all run inside QueuedTask.Run, and its
			// result becomes this method's result.
			return await QueuedTask.Run(async () =>
			{
				int nAssetIDField = pAssetDefinition.FindField(sIDField);
				if (nAssetIDField < 0)
				{
					ServiceModule.ShowMsg("Could not find asset ID field '" + sIDField + "' in asset layer.", MessageCategory.Warning);
					return null;
				}

				int nFromIDField = pAssetDefinition.FindField(sFromField);
				if (nFromIDField < 0)
				{
					ServiceModule.ShowMsg("Could not find upstream node ID field '" + sFromField + "' in asset layer.", MessageCategory.Warning);
					return null;
				}

				int nToIDField = pAssetDefinition.FindField(sToField);
				if (nToIDField < 0)
				{
					ServiceModule.ShowMsg("Could not find downstream node ID field '" + sToField + "' in asset layer.", MessageCategory.Warning);
					return null;
				}

				Feature pStartFeature = await LayerWrapper.GetFeatureByID(assetlayer, sFromField, sStartID);
				if (pStartFeature == null)
				{
					ServiceModule.ShowMsg("Could not find upstream node ID '" + sStartID + "'.", MessageCategory.Warning);
					return null;
				}

				Feature pEndFeature = await LayerWrapper.GetFeatureByID(assetlayer, sToField, sEndID);
				if (pEndFeature == null)
				{
					ServiceModule.ShowMsg("Could not find downstream node ID '" + sEndID + "'.", MessageCategory.Warning);
					return null;
				}

				string sEndPipeID = StringHandling.DBObj2Str(pEndFeature[nAssetIDField]);
				if (string.IsNullOrEmpty(sEndPipeID))
				{
					ServiceModule.ShowMsg("The downstream pipe ID is empty.", MessageCategory.Warning);
					return null;
				}

				List<Link> pPipeList = new List<Link>();
				// The trace runs downstream only, uses the registration's connectivity buffer as
				// the search distance, and allows at most 10 pipes. The list is returned only when
				// its last entry is the end pipe.
				if (await TracePipeAsync(pStartFeature, sIDField, nFromIDField, nToIDField, assetlayer, pPipeList, 1, false, pAssetReginfo.EditConnectivityBuffer, 10, sEndPipeID)
					&& pPipeList.Count > 0 && pPipeList[pPipeList.Count - 1].AssetId == sEndPipeID)
					return pPipeList;
				return null;
			});
		}

		/// <summary>
		/// Does nothing unless the registration is for water, and shows the dialog modally only
		/// after its asynchronous initialisation succeeds.
		/// </summary>
		public static async void ImportQuery()
		{
			AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;

			if (!pRegInfo.IsWater())
				return;

			var frm = new CyneTra.AssetModule.Utl.frmImportQuery();
			if (!await frm.InitAsync())
				return;
			frm.ShowDialog();
		}

		/// <summary>
		/// With the default of -1 every feature layer is listed, otherwise only those whose
		/// ShapeType enum value, as an integer, equals nShapeType. With no active map view the list
		/// is empty.
		/// </summary>
		public static List<string> GetLayerList(int nShapeType = -1)
		{
			List<string> pList = new List<string>();
			if (MapView.Active == null)
				return pList;

			// The flattened list includes feature layers nested inside group layers.
			IEnumerable<FeatureLayer> flayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();
			foreach (FeatureLayer layer in flayers)
			{
				if (nShapeType > -1)
				{
					if ((int)layer.ShapeType != nShapeType)
						continue;
				}
				pList.Add(layer.Name);
			}

			return pList;
		}

		/// <summary>
		/// The layer and ID field are chosen by asset type, and a warning with a null result is
		/// given if either cannot be found.
		/// </summary>
		public static async Task<Geometry> GetAssetGeometryByIDAsync(int nAssetType, string sID)
		{
			FeatureLayer pLayer = AssetModule.GetAssetLayer(nAssetType);
			if (pLayer == null)
			{
				ServiceModule.ShowMsg("Could not find asset layer.", MessageCategory.Warning);
				return null;
			}

			string sAssetIDFld = AssetService.GetInstance().AssetRegInfo.GetAssetIDField(nAssetType);
			if (string.IsNullOrEmpty(sAssetIDFld))
			{
				ServiceModule.ShowMsg("Asset ID field is empty.", MessageCategory.Warning);
				return null;
			}

			Geometry pGeo = await LayerWrapper.GetGeometryByID(pLayer, sAssetIDFld, sID);
			return pGeo;

		}

		/// <summary>
		/// Connects the segments of the Polyline that was created using new line tool by assigning an exact point to start and end of the polyline.
		/// </summary>
		/// <param name="pPolyline">Polyline built using NewLineConstruction</param>
		///<param name="pFromPt">Optional point to be connected at the start of the polyline</param>
		///<param name="pToPt">Optional point to be connected at the end of the polyline</param>
		/// <returns>new polyline built connecting the end to start of the first and last segments</returns>
		public static ArcGIS.Core.Geometry.Polyline ConnectEnds(ArcGIS.Core.Geometry.Polyline pPolyline, ArcGIS.Core.Geometry.MapPoint pFromPt, ArcGIS.Core.Geometry.MapPoint pToPt, bool bSnaping = false)
		{
			ArcGIS.Core.Geometry.Polyline m_newPolyline;

			// Build it...
			List<ArcGIS.Core.Geometry.MapPoint> pPointList = new List<ArcGIS.Core.Geometry.MapPoint>();
			// Without snapping, the supplied points are added as extra vertices, so vertices
			// [a,b,c] with points p and q become [p,a,b,c,q].
			if (pFromPt != null && !bSnaping)
				pPointList.Add(pFromPt);

			//Append all vertixes.
			ArcGIS.Core.Geometry.ReadOnlyPointCollection pPoints = ((ArcGIS.Core.Geometry.Multipart)pPolyline).Points;
			if (pPoints != null)
			{
				int nBound = pPoints.Count;
				for (int i = 0; i < nBound; i++)
				{
					//from point
					if (i == 0 && bSnaping && pFromPt != null)
					{
						pPointList.Add(pFromPt);
					}
					else if (i == nBound - 1 && bSnaping && pToPt != null)
					{
						pPointList.Add(pToPt);
					}
					else
					{
						var pt = pPoints[i];
						pPointList.Add(pt);
					}
				}
			}

			if (pToPt != null && !bSnaping)
				pPointList.Add(pToPt);

			//Finally build the polyline.
			m_newPolyline = ArcGIS.Core.Geometry.PolylineBuilderEx.CreatePolyline(pPointList);

			//Return
			return m_newPolyline;
		}
	}
}
