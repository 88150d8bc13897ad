/*
 * Adds new assets to the in-memory water or SWMM model from drawn map geometry, and splits an
 * existing SWMM subcatchment in two. CreateAsset first draws the asset on the map where its ID
 * type calls for it, then uses the registration info to choose the water or SWMM model, creating
 * that model if absent. It takes the default record for the numeric asset type, fills in the ID,
 * comment, coordinates or vertices and end node IDs, appends it to the matching list and advances
 * the ID counter. SplitSubcathment cuts a subcatchment polygon, shares its stored area between the
 * two parts, creates the second part as a new asset and reshapes the original. Both methods mark
 * the digital twin dirty and refresh the property window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using Prism.Ioc;
using Prism.Modularity;
using Unity;

using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using CyneTra.AssetModule;
using CyneTra.Editor;

namespace CyneTra.ModelModule
{
	public partial class ModelModule : IModule
	{
		/// <summary>
		/// pGeo must be a MapPoint for node types, a Polyline for link types and a Polygon for
		/// subcatchments, because each case casts it directly and a mismatch throws
		/// InvalidCastException. Returns null when no registration info is loaded or the graphic
		/// cannot be added; otherwise it returns the same pIDInfo it was given.
		/// </summary>
		public static async Task<AssetInfo> CreateAsset(AssetInfo pIDInfo, Geometry pGeo, string sFromNodeId = "", 
			string sToNodeId = "", double rElevation = 0, bool bReadAttributes = true, double rArea = -1, object pSplitPipe = null,
			Dictionary<string, object> pGISDataFields = null)
		{
			var pRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pRegInfo == null) return null;

			// GraphicOnly assets get a graphic here too, but in the water branch only Model and
			// ModelLine IDs get a model record, while the SWMM branch also adds a record for
			// GraphicOnly.
			if (pIDInfo.IDType == AssetIDType.Model || pIDInfo.IDType == AssetIDType.ModelLine ||
				pIDInfo.IDType == AssetIDType.GraphicOnly)
			{
				// Z-awareness is removed from the geometry before drawing. A false result returns
				// before the model is touched, so a failed draw leaves no record and does not
				// advance the counter.
				bool bRet = await GISTools.AddGraphicAssetAsync(pIDInfo, GISTools.DisableZAware(pGeo), sFromNodeId, sToNodeId, pGISDataFields);
				if (!bRet) return null;
			}

			if (pRegInfo.IsWater())
			{
				var pWaterModel = ModelService.GetInstance().ModelInfo;
				if (pWaterModel == null)
				{
					// The model is created on first use and then read back from the service, so
					// records are added to the instance the service holds.
					ModelService.GetInstance().ModelInfo = new WaterModelInfo();
					pWaterModel = ModelService.GetInstance().ModelInfo;
				}

				if (pIDInfo.IDType == AssetIDType.Model || pIDInfo.IDType == AssetIDType.ModelLine)
				{
					// Water type codes: 0 junction, 1 tank, 2 reservoir, 3 pump, 4 valve, 5 pipe.
					// Any other code adds no record, but the ID counter below still advances.
					switch (pIDInfo.AssetType)
					{
						case 0:
							{
								if (pWaterModel.Junctions == null)
									pWaterModel.Junctions = new List<CyneTra.Core.Water.Junction>();

								var ptJunction = (MapPoint)pGeo;
								// The default record is cast to the concrete class, so the
								// registration info must return a Junction for code 0; every case
								// below relies on the same mapping for its own code.
								var pNewJunction = (CyneTra.Core.Water.Junction)pRegInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
								pNewJunction.AssetId = pIDInfo.AssetID;
								pNewJunction.Description = pIDInfo.Comment;
								// Elevation arrives as a double and is stored as a float.
								pNewJunction.Elevation = Convert.ToSingle(rElevation);
								pNewJunction.X = ptJunction.X;
								pNewJunction.Y = ptJunction.Y;

								pWaterModel.Junctions.Add(pNewJunction);
							}
							break;

						case 1:
							{
								if (pWaterModel.Tanks == null)
									pWaterModel.Tanks = new List<Tank>();

								var ptTank = (MapPoint)pGeo;
								var pNewTank = (Tank)pRegInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
								pNewTank.AssetId = pIDInfo.AssetID;
								pNewTank.Description = pIDInfo.Comment;
								pNewTank.Elevation = Convert.ToSingle(rElevation);
								pNewTank.X = ptTank.X;
								pNewTank.Y = ptTank.Y;

								pWaterModel.Tanks.Add(pNewTank);
							}
							break;

						case 2:
							{
								if (pWaterModel.Reservoirs == null)
									pWaterModel.Reservoirs = new List<Reservoir>();

								var ptRes = (MapPoint)pGeo;
								var pNewRes = (Reservoir)pRegInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
								pNewRes.AssetId = pIDInfo.AssetID;
								pNewRes.Description = pIDInfo.Comment;
								pNewRes.Elevation = Convert.ToSingle(rElevation);
								pNewRes.X = ptRes.X;
								pNewRes.Y = ptRes.Y;

								pWaterModel.Reservoirs.Add(pNewRes);
							}
							break;

						case 3:
							{
								if (pWaterModel.Pumps == null)
									pWaterModel.Pumps = new List<CyneTra.Core.Water.Pump>();

								var linePump = (Polyline)pGeo;
								var pNewPump = (CyneTra.Core.Water.Pump)pRegInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
								pNewPump.AssetId = pIDInfo.AssetID;
								pNewPump.Description = pIDInfo.Comment;
								// Link assets keep the polyline's vertices in order, with
								// sFromNodeId and sToNodeId naming their end nodes.
								pNewPump.Points = linePump.GetVertixPoints();
								pNewPump.FromNodeId = sFromNodeId;
								pNewPump.ToNodeId = sToNodeId;

								pWaterModel.Pumps.Add(pNewPump);
							}
							break;

						case 4:
							{
								if (pWaterModel.Valves == null)
									pWaterModel.Valves = new List<Valve>();

								var lineValve = (Polyline)pGeo;
								var pNewValve = (Valve)pRegInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
								pNewValve.AssetId = pIDInfo.AssetID;
								pNewValve.Description = pIDInfo.Comment;
								pNewValve.Points = lineValve.GetVertixPoints();
								pNewValve.FromNodeId = sFromNodeId;
								pNewValve.ToNodeId = sToNodeId;

								pWaterModel.Valves.Add(pNewValve);
							}
							break;

						case 5:
							{
								if (pWaterModel.Pipes == null)
									pWaterModel.Pipes = new List<Pipe>();

								var linePipe = (Polyline)pGeo;
								Pipe pNewPipe;
								// When a Pipe is passed in from a split, that same object is
								// reused, keeping its other attributes. Its ID, geometry, length,
								// end nodes and description are overwritten, and it is added to
								// the list as a new entry.
								if (pSplitPipe != null && pSplitPipe is Pipe)
									pNewPipe = (Pipe)pSplitPipe;
								else
									pNewPipe = (Pipe)pRegInfo.GetDefaultAssetRecord(pIDInfo.AssetType);

								pNewPipe.AssetId = pIDInfo.AssetID;
								pNewPipe.Points = linePipe.GetVertixPoints();
								// The length comes from the polyline and is narrowed to float for
								// water pipes, whereas SWMM conduits keep it as a double.
								pNewPipe.Length = (float)linePipe.GetPipeLength(false);
								pNewPipe.FromNodeId = sFromNodeId;
								pNewPipe.ToNodeId = sToNodeId;
								pNewPipe.Description = pIDInfo.Comment;
								

								pWaterModel.Pipes.Add(pNewPipe);
							}
							break;
					}
					// Runs once after the switch, whether or not any case matched.
					IncreaseIDNumber(pIDInfo.AssetType);
				}
			}
			else
			{
				var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
				if (pModelInfo == null)
				{
					ModelService.GetInstance().SWMMModelInfo = new SWMMModelInfo();
					pModelInfo = ModelService.GetInstance().SWMMModelInfo;
				}

				if (pIDInfo.IDType == AssetIDType.Model || pIDInfo.IDType == AssetIDType.ModelLine ||
					pIDInfo.IDType == AssetIDType.GraphicOnly)
				{
					// SWMM type codes: 0 junction, 1 outfall, 2 divider, 3 storage, 4 pump, 5
					// orifice, 6 weir, 7 outlet, 8 conduit, 9 subcatchment, 10 rain gage. Only
					// code 8 can reuse a split object; outlets always start from a default record.
					switch (pIDInfo.AssetType)
					{
						case 0:
							{
								if (pModelInfo.Junctions == null)
									pModelInfo.Junctions = new List<CyneTra.Core.SWMM.Junction>();

								var ptJunction = (MapPoint)pGeo;
								var pNewJunction = (CyneTra.Core.SWMM.Junction)pRegInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
								pNewJunction.AssetId = pIDInfo.AssetID;
								pNewJunction.Description = pIDInfo.Comment;
								pNewJunction.Elevation = Convert.ToSingle(rElevation);
								pNewJunction.X = ptJunction.X;
								pNewJunction.Y = ptJunction.Y;

								pModelInfo.Junctions.Add(pNewJunction);
							}
							break;

						case 1:
							{
								if (pModelInfo.Outfalls == null)
									pModelInfo.Outfalls = new List<Outfall>();

								var ptOutfall = (MapPoint)pGeo;
								var pNewOutfall = (Outfall)pRegInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
								pNewOutfall.AssetId = pIDInfo.AssetID;
								pNewOutfall.Description = pIDInfo.Comment;
								pNewOutfall.Elevation = Convert.ToSingle(rElevation);
								pNewOutfall.X = ptOutfall.X;
								pNewOutfall.Y = ptOutfall.Y;

								pModelInfo.Outfalls.Add(pNewOutfall);
							}
							break;

						case 2:
							{
								if (pModelInfo.Dividers == null)
									pModelInfo.Dividers = new List<Divider>();

								var ptDivider = (MapPoint)pGeo;
								var pNewDivider = (Divider)pRegInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
								pNewDivider.AssetId = pIDInfo.AssetID;
								pNewDivider.Description = pIDInfo.Comment;
								pNewDivider.Elevation = Convert.ToSingle(rElevation);
								pNewDivider.X = ptDivider.X;
								pNewDivider.Y = ptDivider.Y;

								pModelInfo.Dividers.Add(pNewDivider);
							}
							break;

						case 3:
							{
								if (pModelInfo.Storages == null)
									pModelInfo.Storages = new List<Storage>();

								var ptStorage = (MapPoint)pGeo;
								var pNewStorage = (Storage)pRegInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
								pNewStorage.AssetId = pIDInfo.AssetID;
								pNewStorage.Description = pIDInfo.Comment;
								pNewStorage.Elevation = Convert.ToSingle(rElevation);
								pNewStorage.X = ptStorage.X;
								pNewStorage.Y = ptStorage.Y;

								pModelInfo.Storages.Add(pNewStorage);
							}
							break;

						case 8:
							{
								if (pModelInfo.Conduits == null)
									pModelInfo.Conduits = new List<Conduit>();

								var lineConduit = (Polyline)pGeo;
								Conduit pNewConduit;
								// A Conduit object passed from a split is reused in the same way
								// as a water pipe; any other object, or null, falls back to the
								// default record.
								if (pSplitPipe != null && pSplitPipe is Conduit)
									pNewConduit = (Conduit)pSplitPipe;
								else
									pNewConduit = (Conduit)pRegInfo.GetDefaultAssetRecord(pIDInfo.AssetType);

								pNewConduit.AssetId = pIDInfo.AssetID;
								pNewConduit.Points = lineConduit.GetVertixPoints();
								pNewConduit.Length = lineConduit.GetPipeLength(false);
								pNewConduit.FromNodeId = sFromNodeId;
								pNewConduit.ToNodeId = sToNodeId;
								pNewConduit.Description = pIDInfo.Comment;

								pModelInfo.Conduits.Add(pNewConduit);
							}
							break;

						case 4:
							{
								if (pModelInfo.Pumps == null)
									pModelInfo.Pumps = new List<CyneTra.Core.SWMM.Pump>();

								var linePump = (Polyline)pGeo;
								var pNewPump = (CyneTra.Core.SWMM.Pump)pRegInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
								pNewPump.AssetId = pIDInfo.AssetID;
								pNewPump.Description = pIDInfo.Comment;
								pNewPump.Points = linePump.GetVertixPoints();
								pNewPump.FromNodeId = sFromNodeId;
								pNewPump.ToNodeId = sToNodeId;

								pModelInfo.Pumps.Add(pNewPump);
							}
							break;

						case 5:
							{
								if (pModelInfo.Orifices == null)
									pModelInfo.Orifices = new List<Orifice>();

								var lineOrifice = (Polyline)pGeo;
								var pNewOrifice = (Orifice)pRegInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
								pNewOrifice.AssetId = pIDInfo.AssetID;
								pNewOrifice.Description = pIDInfo.Comment;
								pNewOrifice.Points = lineOrifice.GetVertixPoints();
								pNewOrifice.FromNodeId = sFromNodeId;
								pNewOrifice.ToNodeId = sToNodeId;

								pModelInfo.Orifices.Add(pNewOrifice);
							}
							break;

						case 6:
							{
								if (pModelInfo.Weirs == null)
									pModelInfo.Weirs = new List<Weir>();

								var lineWeir = (Polyline)pGeo;
								var pNewWeir = (Weir)pRegInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
								pNewWeir.AssetId = pIDInfo.AssetID;
								pNewWeir.Description = pIDInfo.Comment;
								pNewWeir.Points = lineWeir.GetVertixPoints();
								pNewWeir.FromNodeId = sFromNodeId;
								pNewWeir.ToNodeId = sToNodeId;

								pModelInfo.Weirs.Add(pNewWeir);
							}
							break;

						case 7:
							{
								if (pModelInfo.Outlets == null)
									pModelInfo.Outlets = new List<Outlet>();

								var lineOutlet = (Polyline)pGeo;
								Outlet pNewOutlet;
								pNewOutlet = (Outlet)pRegInfo.GetDefaultAssetRecord(pIDInfo.AssetType);

								pNewOutlet.AssetId = pIDInfo.AssetID;
								pNewOutlet.Description = pIDInfo.Comment;
								pNewOutlet.Points = lineOutlet.GetVertixPoints();
								pNewOutlet.FromNodeId = sFromNodeId;
								pNewOutlet.ToNodeId = sToNodeId;

								pModelInfo.Outlets.Add(pNewOutlet);
							}
							break;

						case 9:
							{
								if (pModelInfo.Subcatchments == null)
									pModelInfo.Subcatchments = new List<Subcatchment>();

								var polygonSubcatchment = (Polygon)pGeo;
								var pNewSubcatchment = (Subcatchment)pRegInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
								pNewSubcatchment.AssetId = pIDInfo.AssetID;
								pNewSubcatchment.Description = pIDInfo.Comment;
								pNewSubcatchment.Points = polygonSubcatchment.GetVertixPoints();
								// A positive rArea, such as a share worked out by a split, is used
								// as given. The default of -1, or zero, falls back to the area
								// measured from the polygon.
								pNewSubcatchment.Area = rArea > 0 ? rArea : polygonSubcatchment.GetSubcatchArea(false);

								pModelInfo.Subcatchments.Add(pNewSubcatchment);
							}
							break;

						case 10:
							{
								if (pModelInfo.Raingages == null)
									pModelInfo.Raingages = new List<Raingage>();

								var ptRaingage = (MapPoint)pGeo;
								var pNewRaingage = (Raingage)pRegInfo.GetDefaultAssetRecord(pIDInfo.AssetType);
								pNewRaingage.AssetId = pIDInfo.AssetID;
								pNewRaingage.Description = pIDInfo.Comment;
								pNewRaingage.X = ptRaingage.X;
								pNewRaingage.Y = ptRaingage.Y;

								pModelInfo.Raingages.Add(pNewRaingage);

								// The new gage ID is added to the editor's rain gage choices so it
								// can be picked right away.
								EditorComboData.AppendItem(ComboDataType.RainGage, pIDInfo.AssetID);
							}
							break;
					}

					IncreaseIDNumber(pIDInfo.AssetType);
				}
			}

			// Set on every successful path, including a water GraphicOnly asset, which adds no
			// model record.
			AssetService.GetInstance().IsDigitalTwinDirty = true;
			// Callers creating many assets can pass false to skip reloading the property window
			// for each one.
			if(bReadAttributes) await DocWinProperty.Instance.ReadAssetData(pIDInfo.AssetType, pIDInfo.AssetID, false);
			return pIDInfo;
		}

		/// <summary>
		/// pGeo is the cutting line and must be a Polyline. Returns the new asset's info, or null
		/// after showing an error if the polygon, the split or the subcatchment record cannot be
		/// found.
		/// </summary>
		public static async Task<AssetInfo> SplitSubcathment(AssetInfo pAssetInfo, Geometry pGeo)
		{
			if (pAssetInfo == null) return null;
			var pRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pRegInfo == null) return null;

			var pPolygon = (Polygon)pAssetInfo.GetGeometry();
			if (pPolygon == null || pPolygon.IsEmpty) return null;

			// pPolygon1 stays with the original subcatchment and pPolygon2 becomes the new asset.
			if(!pPolygon.SplitAtLine((Polyline)pGeo, out Polygon pPolygon1, out Polygon pPolygon2))
			{
				$"Could not split subcatchment '{pAssetInfo.AssetID}'.".ShowMsg(CyneTra.Core.Common.MessageCategory.Error);
				return null;
			}

			var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
			if(pModelInfo == null || pModelInfo.Subcatchments == null)
			{
				"Subcatchment data is empty.".ShowMsg(CyneTra.Core.Common.MessageCategory.Error);
				return null;
			}

			// The record is matched by asset ID, and the first match wins.
			var pSubcatch = pModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == pAssetInfo.AssetID);
			if(pSubcatch == null)
			{
				$"Could not locate subcatchment '{pAssetInfo.AssetID}'.".ShowMsg(CyneTra.Core.Common.MessageCategory.Error);
				return null;
			}

			// The stored area is split in proportion to the two measured areas. For example, a
			// stored area of 10 with parts measuring 300 and 100 gives 10*300/400 = 7.5 to the
			// original and 10*100/400 = 2.5 to the new part.
			double rArea = pSubcatch.Area;
			rArea = Math.Abs(rArea);
			double rNewArea = -1;
			// When the stored area is zero, or both parts measure zero, the original keeps
			// rNewArea = -1 and the new part receives the full stored magnitude, rounded.
			if(rArea > 0)
			{
				double rArea1 = Math.Abs(GeometryEngine.Instance.Area(pPolygon1));
				double rArea2 = Math.Abs(GeometryEngine.Instance.Area(pPolygon2));

				if(rArea1 + rArea2 > 0)
				{
					rNewArea = rArea * rArea1 / (rArea1 + rArea2);
					rNewArea = Math.Round(rNewArea, 2);
					rArea = rArea * rArea2 / (rArea1 + rArea2);
				}
			}
			// Rounded in every branch, so the new part's area always has at most two decimals.
			rArea = Math.Round(rArea, 2);

			// The new part is created before the original is reshaped, so a failure here leaves
			// the original polygon and its record unchanged.
			var pNewAssetInfo = await CreateAsset(AssetIDType.GraphicOnly, pPolygon2, "", "", false, rArea);
			if (pNewAssetInfo == null) return null;

			// A minimal AssetInfo with type code 9 (subcatchment) is enough to locate the
			// original, which is reshaped to the first part with its proportional area.
			await GISTools.UpdateAssetGeometry(new AssetInfo { AssetID = pAssetInfo.AssetID, AssetType = 9 }, pPolygon1, rArea: rNewArea);

			AssetService.GetInstance().IsDigitalTwinDirty = true;
			// The property window is loaded for the new part, not for the reshaped original.
			await DocWinProperty.Instance.ReadAssetData(pNewAssetInfo.AssetType, pNewAssetInfo.AssetID, false);
			return pNewAssetInfo;
		}
	}
}
