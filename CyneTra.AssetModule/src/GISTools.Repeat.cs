/*
 * Static helpers that connect ArcGIS Pro map layers to the asset module. They check the 3D
 * license, fill a WinForms combo box with layer names, insert or delete features, flash an asset,
 * and keep asset "Active" state in step between the hydraulic model (water or SWMM) and an
 * "Active" field on the mapped layers. Most geodatabase and map work runs inside QueuedTask.Run,
 * the ArcGIS Pro worker thread that data access must use. The asset-level methods resolve a layer
 * and ID field from AssetRegInfo's mapping for an asset type, then call the per-layer overloads.
 * ActivateAssets pushes a choice from the map into the model and the layer fields.
 * RefreshActiveStatus pushes the model's status dictionaries back onto the layers.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Licensing;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Calculator;
using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Editor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
	public class GISTools
	{
		/// <summary>
		/// Returns true when the license level's numeric value is 300, or otherwise when at least
		/// one 3D Analyst extension license is available.
		/// </summary>
		public async static Task<bool> Is3DLicenseAvailable()
		{
			return await QueuedTask.Run(() =>
			{
				if ((int)LicenseInformation.Level == 300)
					return true;

				uint nAvailableCnt = LicenseInformation.GetAvailabilityCount(LicenseCodes.ArcGISPro3DAnalyst);
				return nAvailableCnt != 0;
			});
		}

		/// <summary>
		/// Without an active map view it returns at once and leaves the combo's items as they were.
		/// A negative nShapeType (the default -1) lists every feature layer.
		/// </summary>
		public static void PopulateLayerCombo(ComboBox oComboBox, int nShapeType = -1)
		{
			if (MapView.Active == null)
				return;

			IEnumerable<FeatureLayer> aLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();

			oComboBox.Items.Clear();
			// The blank first entry lets index 0 mean "no layer", so real layer names start at
			// index 1.
			oComboBox.Items.Add("");

			foreach (var lyr in aLayers)
			{
				if (lyr == null)
					continue;

				// The layer's shape type is compared by its numeric value, so callers pass the
				// enum value cast to int.
				if (nShapeType > -1)
				{
					if ((int)lyr.ShapeType != nShapeType)
						continue;
				}

				oComboBox.Items.Add(lyr.Name);
			}

			// Selects the blank entry, even when no layer passed the filter and the blank is the
			// only item.
			oComboBox.SelectedIndex = 0;
		}

		/// <summary>
		/// Inserts one row per call, putting the geometry in the "Shape" field and, optionally, one
		/// more value in the field at nFldIndex. Returns false only when the layer has no feature
		/// class; the redraw is started but not awaited.
		/// </summary>
		public async static Task<bool> AddFeatureAsync(FeatureLayer pLayer, Geometry pGeometry, bool bRefreshMap, int nFldIndex = -1, object? pObj = null)
		{
#pragma warning disable CS1998 // Async method lacks 'await' operators and will run synchronously
			return await QueuedTask.Run(async () =>
			{
				var pFeatureClass = pLayer.GetFeatureClass();
				if (pFeatureClass == null)
					return (false);

				using (var pInsertCursor = pFeatureClass.CreateInsertCursor())
				{
					using (var pRowBuffer = pFeatureClass.CreateRowBuffer())
					{
						pRowBuffer["Shape"] = pGeometry;
						// The value goes in by field index, not by name, so nFldIndex must be a
						// position in this feature class's field list; any negative index skips
						// it.
						if (nFldIndex >= 0)
							pRowBuffer[nFldIndex] = pObj;  

						pInsertCursor.Insert(pRowBuffer);
						// Flush commits the buffered insert before the cursor and buffer are
						// disposed.
						pInsertCursor.Flush();
					}
				}
				if (bRefreshMap && MapView.Active != null)
				{
					// The redraw task is not awaited, so true can be returned before the map has
					// finished redrawing.
					MapView.Active.RedrawAsync(true);
				}

				return true;
			});
#pragma warning restore CS1998 // Async method lacks 'await' operators and will run synchronously
		}

		/// <summary>
		/// A null or empty where clause gives an unconstrained QueryFilter, which deletes every row
		/// in the feature class. Otherwise only the rows that match the clause are deleted.
		/// </summary>
		public async static Task<bool> DeleteAllFeatureAsync(FeatureLayer pLayer, bool bRefreshMap, string sWhereClause = "")
		{
#pragma warning disable CS1998 // Async method lacks 'await' operators and will run synchronously
			return await QueuedTask.Run(async () =>
			{
				var pFeatureClass = pLayer.GetFeatureClass();
				if (pFeatureClass == null)
					return false;

				// Delete all
				if (string.IsNullOrEmpty(sWhereClause))
					pFeatureClass.DeleteRows(new ArcGIS.Core.Data.QueryFilter());
				else
					// Delete with where clause
					pFeatureClass.DeleteRows(new ArcGIS.Core.Data.QueryFilter() { WhereClause = sWhereClause });

				if (bRefreshMap && MapView.Active != null)
				{
					MapView.Active.RedrawAsync(true);
				}

				return true;
			});
#pragma warning restore CS1998 // Async method lacks 'await' operators and will run synchronously
		}

		/// <summary>
		/// Deletes the rows whose object IDs are in the list by setting QueryFilter.ObjectIDs. The
		/// result is true whenever a feature class exists.
		/// </summary>
		public async static Task<bool> DeleteObjectIDsAsync(FeatureLayer pLayer, List<long> pObjectIDs, bool bRefreshMap)
		{
#pragma warning disable CS1998 // Async method lacks 'await' operators and will run synchronously
			return await QueuedTask.Run(async () =>
			{
				var pFeatureClass = pLayer.GetFeatureClass();
				if (pFeatureClass == null)
					return false;

				var pQF = new ArcGIS.Core.Data.QueryFilter();
				pQF.ObjectIDs = pObjectIDs;

				pFeatureClass.DeleteRows(pQF);

				if (bRefreshMap && MapView.Active != null)
				{
					MapView.Active.RedrawAsync(true);
				}

				return true;
			});
#pragma warning restore CS1998 // Async method lacks 'await' operators and will run synchronously
		}

		/// <summary>
		/// Maps the asset type to its layer and ID field, scans every row, gathers the object IDs
		/// whose ID text is in pIDSet, then deletes them with a map refresh. Returns false when any
		/// lookup fails, and true even when no row matched.
		/// </summary>
		public async static Task<bool> DeleteAssetIDSet(HashSet<string> pIDSet, int nAssetType)
		{
			AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pRegInfo == null)
				return false;

			LayerMappingInfo? pLyrMappingInfo = pRegInfo.LayerMappingInfo(nAssetType);
			if (pLyrMappingInfo == null)
				return false;

			string? sLayer = pLyrMappingInfo.LayerName;
			string? sIDField = pLyrMappingInfo.IDField;

			if (string.IsNullOrEmpty(sLayer) || string.IsNullOrEmpty(sIDField))
				return false;

			FeatureLayer? pLayer = LayerWrapper.GetFeatureLayer(sLayer);
			if (pLayer == null)
				return false;

			// The field index comes from the layer, so a mapping whose ID field does not exist on
			// the layer ends the method with false.
			var nIDFld = await LayerWrapper.FindFieldAsync(pLayer, sIDField);
			if (nIDFld < 0)
				return false;

			RowCursor? pCursor = await LayerWrapper.Search(pLayer);
			if (pCursor == null)
				return false;

			List<long> pObjectIDs = new List<long>();

#pragma warning disable CS1998 // Async method lacks 'await' operators and will run synchronously
			// The cursor is read inside QueuedTask.Run because row access must happen on the
			// worker thread. The deletion itself runs afterwards as a separate queued task.
			await QueuedTask.Run(() =>
			{
				while (pCursor.MoveNext())
				{
					Row? pRow = pCursor.Current;
					// The match uses the DBObj2Str form of the stored value, so the strings in
					// pIDSet must be in that same text form.
					if (pIDSet.Contains(pRow[nIDFld].DBObj2Str()))
						pObjectIDs.Add(pRow.GetObjectID());
				}
			});
#pragma warning restore CS1998 // Async method lacks 'await' operators and will run synchronously

			// The delete is skipped when nothing matched, so DeleteObjectIDsAsync is never called
			// with an empty list from here.
			if (pObjectIDs.Count > 0)
				await GISTools.DeleteObjectIDsAsync(pLayer, pObjectIDs, true);

			return true;
		}

		/// <summary>
		/// Declared async void, so callers cannot await it or observe its exceptions. It resolves
		/// the layer the same way as DeleteAssetIDSet, finds the feature by ID value, and flashes
		/// it by object ID.
		/// </summary>
		public async static void FlashAsset(string sID, int nAssetType)
		{
			AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pRegInfo == null)
				return;

			LayerMappingInfo? pLyrMappingInfo = pRegInfo.LayerMappingInfo(nAssetType);
			if (pLyrMappingInfo == null)
				return;

			string? sLayer = pLyrMappingInfo.LayerName;
			string? sIDField = pLyrMappingInfo.IDField;

			if (string.IsNullOrEmpty(sLayer) || string.IsNullOrEmpty(sIDField))
				return;

			FeatureLayer? pLayer = LayerWrapper.GetFeatureLayer(sLayer);
			if (pLayer == null)
				return;

			Feature? pFeature = await LayerWrapper.GetFeatureByID(pLayer, sIDField, sID);
			if (pFeature == null)
				return;

#pragma warning disable CS1998 // Async method lacks 'await' operators and will run synchronously
			await QueuedTask.Run(() =>
			{
				// If no map view is active by the time this runs, nothing is flashed.
				MapView.Active?.FlashFeature(pLayer, pFeature.GetObjectID());
			});
#pragma warning restore CS1998 // Async method lacks 'await' operators and will run synchronously
		}

		/// <summary>
		/// Sets assets active or inactive on every visible mapped layer and in the loaded model.
		/// With bApplySelection true, pGeometry is ignored and each layer's current selection is
		/// used instead; otherwise a geometry is required. Returns false if the registration info,
		/// geometry or model is missing.
		/// </summary>
		public async static Task<bool>
		ActivateAssets(Geometry? pGeometry = null,
			bool bActivate = true,
			bool bApplySelection = false)
		{
			// Get the AssetRegInfo instance from the AssetService
			AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;

			if (pAssetReginfo == null)
				return false;

			var pSearchGeo = pGeometry;
			var nSpatilRelate = ArcGIS.Core.Data.SpatialRelationship.Intersects;

			if (!bApplySelection)
			{
				if (pGeometry == null)
					return false;

				if (pGeometry is MapPoint)
				{
					// A bare point rarely intersects line or polygon features exactly, so it is
					// buffered by 3 units of its own spatial reference, letting a click catch
					// nearby features.
					pSearchGeo = GeometryEngine.Instance.Buffer(pGeometry, 3);
				}
				else
				{
					// Only non-point shapes honor the Contain selection method; they then match
					// only features lying wholly inside the shape, otherwise anything that touches
					// it.
					if (SelectionEnvironment.SelectionMethod == SelectionMethod.Contain)
						nSpatilRelate = ArcGIS.Core.Data.SpatialRelationship.Contains;
				}
			}

			WaterModelInfo? pWaterModelInfo = null;
			SWMMModelInfo? pSWMMModelInfo = null;

			if (pAssetReginfo.IsWater())
			{
				pWaterModelInfo = ModelService.GetInstance().ModelInfo;
				if (pWaterModelInfo == null)
					return false;
			}
			else
			{
				pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
				if (pSWMMModelInfo == null)
					return false;
			}

			// The same water or SWMM model fetched above is handed to the matching overload for
			// each layer, so only one of the two model references is used in a run.
			var pArray = (pAssetReginfo.IsWater()) ? pAssetReginfo.WaterMappingInfo : pAssetReginfo.SewerMappingInfo;
			foreach (var item in pArray)
			{
				string? sLayer = item.LayerName;

				FeatureLayer? pLayer = LayerWrapper.GetFeatureLayer(sLayer);
				if (pLayer == null)
				{
					continue;
				}

				if (!pLayer.IsVisible)
				{
					continue;
				}

				// These calls are awaited, so the dirty flag is set only after the per-layer
				// edits finish.
				if (pAssetReginfo.IsWater())
					await ActivateAssets(pWaterModelInfo, item.assetType, item.IDField, bActivate, pLayer, pSearchGeo, nSpatilRelate, bApplySelection);
				else
					await ActivateAssets(pSWMMModelInfo, item.assetType, item.IDField, bActivate, pLayer, pSearchGeo, nSpatilRelate, bApplySelection);
			}

			// Set once all layers are done, even if every per-layer call returned false because
			// nothing matched.
			AssetService.GetInstance().IsDigitalTwinDirty = true;
			return true;
		}

		/// <summary>
		/// For one water layer it finds the target rows, updates the matching model assets, and
		/// writes 1 or -1 into the layer's "Active" field. It returns false when no row is found or
		/// the "Active" or ID field is missing.
		/// </summary>
		public static Task<bool> ActivateAssets(WaterModelInfo pModelInfo,
			int nAssetType,
			string sIDFld,
			bool bActicate,
			FeatureLayer pFeatureLayer,
			Geometry pGeometry,
			ArcGIS.Core.Data.SpatialRelationship nSpatilRelate = ArcGIS.Core.Data.SpatialRelationship.Intersects,
			bool bApplySelection = false)
		{
#pragma warning disable CS1998 // Async method lacks 'await' operators and will run synchronously
			return QueuedTask.Run(async () =>
			{
				RowCursor pCursor;

				if (bApplySelection)
				{

					Selection? pSelection = pFeatureLayer.GetSelection();
					if (pSelection == null || pSelection.GetCount() < 1)
						return false;

					// The second argument asks for a recycling cursor, so each Row is reused by
					// MoveNext and must not be kept after the loop moves on.
					pCursor = pSelection.Search(null, true);
				}
				else
				{
					var qf = new SpatialQueryFilter
					{
						FilterGeometry = pGeometry,
						SpatialRelationship = nSpatilRelate
					};

					// Search for features within the geometry
					pCursor = pFeatureLayer.Search(qf);
				}

				if (pCursor == null)
					return false;

				// Check to see if any feature found?
				if (!pCursor.MoveNext())
					return false;

				// The cursor was already advanced once above to test for rows, which is why the
				// loop below is a do-while that consumes that first row before calling MoveNext
				// again.
				var nActiveFld = await LayerWrapper.FindFieldAsync(pFeatureLayer, "Active");
				if (nActiveFld == -1)
					return false;

				var nIDFld = await LayerWrapper.FindFieldAsync(pFeatureLayer, sIDFld);
				if (nIDFld == -1)
					return false;

				// The field stores 1 for active and -1 for inactive.
				int nActiveCode = bActicate ? 1 : -1;

				// Get Asset dictionary
				Dictionary<string, CyneTra.Core.Water.Junction>? pJunctionDict = null;
				Dictionary<string, Pipe>? pPipeDict = null;

				// Only junctions (0) and pipes (5) are looked up by dictionary; types 1 to 4
				// search their model lists one by one, so those dictionaries stay null for other
				// types.
				if (nAssetType == 0)
					pJunctionDict = pModelInfo.GetJunctionDictionary();
				else if (nAssetType == 5)
					pPipeDict = pModelInfo.GetPipeDictionary(false);

				// Iterate each feature of the layer
				do
				{
					Row pRow = pCursor.Current;

					string sAssetID = pRow[nIDFld].DBObj2Str();
					// A continue in a do-while jumps to the while condition, so MoveNext still
					// advances; rows with a blank ID are simply skipped.
					if (string.IsNullOrWhiteSpace(sAssetID))
						continue;

					if (nAssetType == 0) // Junction
					{
						if (pJunctionDict.ContainsKey(sAssetID))
						{
							CyneTra.Core.Water.Junction? pAsset = pJunctionDict[sAssetID];

							pAsset.Active = bActicate;
						}
						else if (bActicate)
						{
							// When activating, a row whose ID is not in the model is skipped, so
							// the layer never marks an asset active that the model lacks. When
							// deactivating, the row still falls through and gets -1. For example,
							// deactivating pipe "P9", which is missing from the dictionary, still
							// writes -1 to its row.
							continue;
						}							
					}
					else if (nAssetType == 5) // Pipe
					{
						if (pPipeDict.ContainsKey(sAssetID))
						{
							Pipe? pAsset = pPipeDict[sAssetID];

							pAsset.Active = bActicate;
						}
						else if (bActicate)
						{
							continue;
						}							
					}

					else if (nAssetType == 1)	// Tank
					{
						// If the model's list is null, the model is left alone but the row still
						// falls through to the field update, whichever way bActicate points.
						if (pModelInfo.Tanks != null)
						{
							var pAsset = pModelInfo.Tanks.FirstOrDefault(p => p.AssetId == sAssetID);
							if (pAsset != null)
								pAsset.Active = bActicate;
							else if (bActicate)
								continue;
						}
					}

					else if (nAssetType == 2) // Reservoir
					{
						if (pModelInfo.Reservoirs != null)
						{
							var pAsset = pModelInfo.Reservoirs.FirstOrDefault(p => p.AssetId == sAssetID);
							if (pAsset != null)
								pAsset.Active = bActicate;
							else if (bActicate)
								continue;
						}
					}
					else if (nAssetType == 3) // Pump
					{
						if (pModelInfo.Pumps != null)
						{
							var pAsset = pModelInfo.Pumps.FirstOrDefault(p => p.AssetId == sAssetID);
							if (pAsset != null)
								pAsset.Active = bActicate;
							else if (bActicate)
								continue;
						}
					}
					else if (nAssetType == 4) // Valve
					{
						if (pModelInfo.Valves != null)
						{
							var pAsset = pModelInfo.Valves.FirstOrDefault(p => p.AssetId == sAssetID);
							if (pAsset != null)
								pAsset.Active = bActicate;
							else if (bActicate)
								continue;
						}						
					}

					// The row is stored only when the field is null or holds a different code, so
					// rows that are already correct cause no edit.
					if (pRow[nActiveFld] != null && pRow[nActiveFld].DBObj2Int() == nActiveCode)
						continue;

					pRow[nActiveFld] = nActiveCode;
					pRow.Store();

				} while (pCursor.MoveNext());

				// True means at least one row was visited, not that any row or model asset
				// actually changed.
				return true;
#pragma warning restore CS1998 // Async method lacks 'await' operators and will run synchronously
			});
		}

		/// <summary>
		/// SWMM version of the overload above, with the same cursor, field lookup, skip and write
		/// rules. Junctions (0), conduits (8) and subcatchments (9) use dictionaries; outfalls,
		/// dividers, storages, pumps, orifices, weirs and outlets (1 to 7) are searched in their
		/// model lists.
		/// </summary>
		public static Task<bool> ActivateAssets(SWMMModelInfo pModelInfo,
			int nAssetType,
			string sIDFld,
			bool bActicate,
			FeatureLayer pFeatureLayer,
			Geometry pGeometry,
			ArcGIS.Core.Data.SpatialRelationship nSpatilRelate = ArcGIS.Core.Data.SpatialRelationship.Intersects,
			bool bApplySelection = false)
		{
#pragma warning disable CS1998 // Async method lacks 'await' operators and will run synchronously
			return QueuedTask.Run(async () =>
			{
				RowCursor pCursor;

				if (bApplySelection)
				{

					Selection? pSelection = pFeatureLayer.GetSelection();
					if (pSelection == null || pSelection.GetCount() < 1)
						return false;

					pCursor = pSelection.Search(null, true);
				}
				else
				{
					var qf = new SpatialQueryFilter
					{
						FilterGeometry = pGeometry,
						SpatialRelationship = nSpatilRelate
					};

					// Search for features within the geometry
					pCursor = pFeatureLayer.Search(qf);
				}

				if (pCursor == null)
					return false;

				// Check to see if any feature found?
				if (!pCursor.MoveNext())
					return false;

				var nActiveFld = await LayerWrapper.FindFieldAsync(pFeatureLayer, "Active");
				if (nActiveFld == -1)
					return false;

				var nIDFld = await LayerWrapper.FindFieldAsync(pFeatureLayer, sIDFld);
				if (nIDFld == -1)
					return false;

				int nActiveCode = bActicate ? 1 : -1;

				// Get Asset dictionary
				Dictionary<string, CyneTra.Core.SWMM.Junction>? pJunctionDict = null;
				Dictionary<string, Conduit>? pPipeDict = null;
				Dictionary<string, Subcatchment>? pSubcatchDict = null;

				// Exactly one dictionary is built, chosen by the asset type; the other two stay
				// null.
				if (nAssetType == 0)
					pJunctionDict = pModelInfo.GetJunctionDictionary(false);

				else if (nAssetType == 8)
					pPipeDict = pModelInfo.GetPipeDictionary();

				else if (nAssetType == 9)
					pSubcatchDict = pModelInfo.GetSubcatchmentDictionary();

				// Iterate each feature of the layer
				do
				{
					Row pRow = pCursor.Current;

					string sAssetID = pRow[nIDFld].DBObj2Str();
					if (string.IsNullOrWhiteSpace(sAssetID))
						continue;

					if (nAssetType == 0) // Junction
					{
						if (pJunctionDict.ContainsKey(sAssetID))
						{
							CyneTra.Core.SWMM.Junction? pAsset = pJunctionDict[sAssetID];

							pAsset.Active = bActicate;
						}
						else if (bActicate)
						{
							continue;
						}
					}
					else if (nAssetType == 8) // Pipe
					{
						if (pPipeDict.ContainsKey(sAssetID))
						{
							Conduit? pAsset = pPipeDict[sAssetID];

							pAsset.Active = bActicate;
						}
						else if (bActicate)
						{
							continue;
						}
					}
					else if (nAssetType == 9) // Subcatchment
					{
						if (pSubcatchDict.ContainsKey(sAssetID))
						{
							Subcatchment? pAsset = pSubcatchDict[sAssetID];

							pAsset.Active = bActicate;
						}
						else if (bActicate)
						{
							continue;
						}
					}
					else if (nAssetType == 1)	// Outfall
					{
						if (pModelInfo.Outfalls != null)
						{
							var pAsset = pModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == sAssetID);
							if (pAsset != null)
								pAsset.Active = bActicate;
							else if (bActicate)
								continue;
						}
					}

					else if (nAssetType == 2) // Divider
					{
						if (pModelInfo.Dividers != null)
						{
							var pAsset = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == sAssetID);
							if (pAsset != null)
								pAsset.Active = bActicate;
							else if (bActicate)
								continue;
						}
					}
					else if (nAssetType == 3) // Storage
					{
						if (pModelInfo.Storages != null)
						{
							var pAsset = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == sAssetID);
							if (pAsset != null)
								pAsset.Active = bActicate;
							else if (bActicate)
								continue;
						}
					}
					else if (nAssetType == 4) // Pump
					{
						if (pModelInfo.Pumps != null)
						{
							var pAsset = pModelInfo.Pumps.FirstOrDefault(p => p.AssetId == sAssetID);
							if (pAsset != null)
								pAsset.Active = bActicate;
							else if (bActicate)
								continue;
						}
					}
					else if (nAssetType == 5) // Orifice
					{
						if (pModelInfo.Orifices != null)
						{
							var pAsset = pModelInfo.Orifices.FirstOrDefault(p => p.AssetId == sAssetID);
							if (pAsset != null)
								pAsset.Active = bActicate;
							else if (bActicate)
								continue;
						}
					}
					else if (nAssetType == 6) // Weir
					{
						if (pModelInfo.Weirs != null)
						{
							var pAsset = pModelInfo.Weirs.FirstOrDefault(p => p.AssetId == sAssetID);
							if (pAsset != null)
								pAsset.Active = bActicate;
							else if (bActicate)
								continue;
						}
					}
					else if (nAssetType == 7) // Outlet
					{
						if (pModelInfo.Outlets != null)
						{
							var pAsset = pModelInfo.Outlets.FirstOrDefault(p => p.AssetId == sAssetID);
							if (pAsset != null)
								pAsset.Active = bActicate;
							else if (bActicate)
								continue;
						}
					}

					// Same write rule as the water overload: for example, activating a row whose
					// field already holds 1 is skipped, while a null or -1 field gets 1.
					if (pRow[nActiveFld] != null && pRow[nActiveFld].DBObj2Int() == nActiveCode)
						continue;

					pRow[nActiveFld] = nActiveCode;
					pRow.Store();

				} while (pCursor.MoveNext());

				return true;
#pragma warning restore CS1998 // Async method lacks 'await' operators and will run synchronously
			});
		}

		/// <summary>
		/// Declared async void. It reads the model's node and link status dictionaries and rewrites
		/// the "Active" field of every visible mapped layer to match, then redraws the active map.
		/// Returns early without changing the cursor if the registration info or model is missing.
		/// </summary>
		public static async void RefreshActiveStatus()
		{
			// Get the AssetRegInfo instance from the AssetService
			AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
			if (pAssetReginfo == null)
				return;

			WaterModelInfo pWaterModelInfo;
			SWMMModelInfo pSWMMModelInfo;

			Dictionary<string, bool> pNodeDict;
			Dictionary<string, bool> pLinkDict;

			if (pAssetReginfo.IsWater())
			{
				pWaterModelInfo = ModelService.GetInstance().ModelInfo;
				if (pWaterModelInfo == null)
					return;

				pNodeDict = pWaterModelInfo.GetNodeStatusDictionary();
				pLinkDict = pWaterModelInfo.GetLinkStatusDictionary();
			}
			else
			{
				pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
				if (pSWMMModelInfo == null)
					return;

				pNodeDict = pSWMMModelInfo.GetNodeStatusDictionary();
				pLinkDict = pSWMMModelInfo.GetLinkStatusDictionary();
			}

			// The wait cursor is set before the per-layer scans and put back to the default only
			// after the redraw at the end.
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

			var pArray = (pAssetReginfo.IsWater()) ? pAssetReginfo.WaterMappingInfo : pAssetReginfo.SewerMappingInfo;
			foreach (var item in pArray)
			{
				string? sLayer = item.LayerName;

				FeatureLayer? pLayer = LayerWrapper.GetFeatureLayer(sLayer);
				if (pLayer == null)
				{
					continue;
				}

				if (!pLayer.IsVisible)
				{
					continue;
				}

				// Asset type 9 is sent to the node dictionary along with the types IsNode reports,
				// and every other type uses the link dictionary.
				if (pAssetReginfo.IsNode(item.assetType, false) || item.assetType == 9)
					await RefreshActiveStatus(pNodeDict, item.assetType, item.IDField, pLayer);
				else
					await RefreshActiveStatus(pLinkDict, item.assetType, item.IDField, pLayer);
			}

			// Redraw(false) runs on the worker thread and is awaited, so the cursor is reset only
			// after it returns.
			if (MapView.Active != null)
			{
				await QueuedTask.Run(async () =>
				{
					MapView.Active.Redraw(false);
				});
			}

			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
		}


		/// <summary>
		/// Scans every feature of one layer and writes 1 or -1 into "Active" from pStatusList. Rows
		/// whose ID is blank or not a key in the dictionary are left untouched. Returns false when
		/// the layer has no features or lacks the "Active" or ID field.
		/// </summary>
		public static Task<bool> RefreshActiveStatus(Dictionary<string, bool> pStatusList,
			int nAssetType,
			string sIDFld,
			FeatureLayer pFeatureLayer)
		{
			return QueuedTask.Run(async () =>
			{
				// Search for features
				var pCursor = pFeatureLayer.Search(null);
				
				// Check to see if any feature found?
				if (!pCursor.MoveNext())
					return false;

				// As in ActivateAssets, the cursor already sits on its first row, so the do-while
				// below handles that row before advancing.
				var nActiveFld = await LayerWrapper.FindFieldAsync(pFeatureLayer, "Active");
				if (nActiveFld == -1)
					return false;

				var nIDFld = await LayerWrapper.FindFieldAsync(pFeatureLayer, sIDFld);
				if (nIDFld == -1)
					return false;

				// Iterate each feature of the layer
				do
				{
					Row pRow = pCursor.Current;

					string sAssetID = pRow[nIDFld].DBObj2Str();
					if (string.IsNullOrWhiteSpace(sAssetID))
						continue;

					if (!pStatusList.ContainsKey(sAssetID))
						continue;

					// A null field is left as it is when the asset is active, so null counts the
					// same as active. For an inactive asset, a null field goes on to be set.
					if (pRow[nActiveFld] == null && pStatusList[sAssetID] == true)
						continue;

					int nActiveCode = pStatusList[sAssetID] ? 1 : -1;

					
					// Stores only on change. For example, status false with a field of 1 writes
					// -1, while a field already at -1 is skipped.
					if (pRow[nActiveFld].DBObj2Int() == nActiveCode)
						continue;

					pRow[nActiveFld] = nActiveCode;
					pRow.Store();

				} while (pCursor.MoveNext());

				return true;
			});
		}
	}
}
