/*
 * Copies feature geometry from the map's asset layers back into the in-memory water or SWMM model
 * and saves the active scenario, and rebuilds the map features from the model in the other
 * direction. Both update methods follow one path: check that a model and a pipe layer datasource
 * exist, then run on the queued task and walk the asset types in enum order. For each type they
 * check the layer's shape type, find the ID field, and match each feature to a model asset by ID.
 * They then copy its coordinates or vertex list onto that asset. A false result from the queued
 * work skips the save, but changes already copied into the model stay in memory. The redraw method
 * checks the registry's model kind, requires a native twin geodatabase and an active map, then
 * delegates the rebuild to CreateModelFeatures.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using Prism.Modularity;
using System;
using System.Linq;
using System.Windows.Forms;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBox = System.Windows.Forms.MessageBox;
using Polygon = ArcGIS.Core.Geometry.Polygon;
using Polyline = ArcGIS.Core.Geometry.Polyline;
using Cursor = System.Windows.Forms.Cursor;
using Cursors = System.Windows.Forms.Cursors;

namespace CyneTra.ModelModule;

public partial class ModelModule : IModule
{
    #region Bulid Tool

    /// <summary>
    /// Update geometry data from map into database. (For WATER)
    /// </summary>
    public static async void UpdateGeometryToTwin()
    {
        // A null model means no digital twin is loaded, so there is nothing to write geometry
        // into.
        WaterModelInfo? pWaterModel = ModelService.GetInstance().ModelInfo;
        if(pWaterModel == null)
        {
            ServiceModule.ShowMsg("The digital twin is empty.", MessageCategory.ShowUI);
            return;
        }
        // The pipe layer and its datasource only act as a gate here; the loop below fetches each
        // asset layer on its own.
        var pActiveAssetLayer = AssetModule.AssetModule.GetPipeLayer();
        if (pActiveAssetLayer == null)
        {
            ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.ShowUI);
            return;
        }
        string sDatasource = await LayerWrapper.GetDatasource(pActiveAssetLayer);
        if (String.IsNullOrEmpty(sDatasource))
        {
            ServiceModule.ShowMsg("Could not locate pipe layer's datasource.", MessageCategory.ShowUI);
            return;
        }
		// Only Yes continues; both No and Cancel end the tool without changes.
		var pResult = MessageBox.Show("This tool will update geometry data from map to DB.  Do you want to continue?", "Twin Builder", MessageBoxButtons.YesNoCancel);
		if (!(pResult == DialogResult.Yes))
			return;
		// The registry gives, for each asset type index, the name of the field holding the asset
		// ID on that type's layer.
		AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
		try
		{
			// Cursor and geometry access in ArcGIS Pro must run on the queued task; its bool
			// result decides whether the scenario is saved afterwards.
			bool bResult = await QueuedTask.Run(async () =>
			{
				// Walks every type from value 0 up to WtrPipe, so the loop covers the asset types
				// exactly as they are ordered in the enum.
				for (WaterAssetType i = 0; i <= WaterAssetType.WtrPipe; i++)
				{
					switch (i)
					{
						// Each guard matches only when that type's collection is null or empty,
						// and then the continue skips to the next type; types with assets fall out
						// of the switch unmatched and are processed.
						case WaterAssetType.Junction when (pWaterModel.Junctions == null || pWaterModel.Junctions.Count < 1):
						case WaterAssetType.Tank when (pWaterModel.Tanks == null || pWaterModel.Tanks.Count < 1):
						case WaterAssetType.Reservoir when (pWaterModel.Reservoirs == null || pWaterModel.Reservoirs.Count < 1):
						case WaterAssetType.Pump when (pWaterModel.Pumps == null || pWaterModel.Pumps.Count < 1):
						case WaterAssetType.Valve when (pWaterModel.Valves == null || pWaterModel.Valves.Count < 1):
						case WaterAssetType.WtrPipe when (pWaterModel.Pipes == null || pWaterModel.Pipes.Count < 1):
							continue;
					}
					// The (int) cast assumes the registry's layer mapping and GetAssetLayer both
					// index layers by the same numbers as the enum.
					string sIDField = pAssetReginfo.LayerMappingInfo((int)i).IDField;
					var pAssetLayer = AssetModule.AssetModule.GetAssetLayer((int)i);
					if (pAssetLayer == null)
					{
						ServiceModule.ShowMsg($"Could not locate {i} layer.", MessageCategory.ShowUI);
						continue;
					}
					// A layer without a feature class definition is skipped without any message.
					FeatureClassDefinition? pAssetDefinition = await LayerWrapper.GetFeatureClassDefinition(pAssetLayer);
					if (pAssetDefinition == null)
						continue;
					// Types ordered at or before Reservoir must come from point layers; every
					// later type must come from a polyline layer.
					switch (i <= WaterAssetType.Reservoir ? 0 : 1)
					{
						case 0:
							if (!(pAssetDefinition.GetShapeType() == GeometryType.Point))
							{
								ServiceModule.ShowMsg($"{i} layer is not a point layer.", MessageCategory.ShowUI);
								// The continue inside the switch applies to the for loop, so a
								// layer of the wrong shape type is skipped and the next type is
								// tried.
								continue;
							}
							break;
						default:
							if (!(pAssetDefinition.GetShapeType() == GeometryType.Polyline))
							{
								ServiceModule.ShowMsg($"{i} layer is not a polyline layer.", MessageCategory.ShowUI);
								continue;
							}
							break;
					}
					using RowCursor pAssetCursor = await LayerWrapper.Search(pAssetLayer);
					// A missing ID field aborts the whole run with false, unlike a missing layer,
					// which only skips that type.
					int nAssetIDField = pAssetDefinition.FindField(sIDField);
					if (nAssetIDField < 0)
					{
						ServiceModule.ShowMsg("Could not find asset ID field.", MessageCategory.ShowUI);
						return false;
					}
					try
					{
						// Each feature is matched to the model by a linear search over the type's
						// collection, so the cost grows with features times assets.
						while (pAssetCursor.MoveNext())
						{
							using Feature? pFeature = (Feature)pAssetCursor.Current;
							string sID = "";
							if (nAssetIDField > -1)
								sID = (string)pFeature[nAssetIDField];
							// Features with an empty ID are passed over and change nothing.
							if (!string.IsNullOrEmpty(sID))
								switch (i)
								{
									case WaterAssetType.Junction:
										// FirstOrDefault updates only the first model asset with
										// this ID; if two features share an ID, the later
										// feature's geometry overwrites the earlier one's.
										var pJunction = pWaterModel.Junctions.Where(asset => asset.AssetId == sID).FirstOrDefault();
										if (pJunction != null)
										{
											MapPoint? pGeo = (MapPoint?)pFeature.GetShape();
											if (pGeo != null)
											{
												// Coordinates are copied as stored in the layer,
												// with no projection applied.
												pJunction.X = pGeo.X;
												pJunction.Y = pGeo.Y;
											}
										}
										break;
									case WaterAssetType.Tank:
										var pTank = pWaterModel.Tanks.Where(asset => asset.AssetId == sID).FirstOrDefault();
										if (pTank != null)
										{
											MapPoint? pGeo = (MapPoint?)pFeature.GetShape();
											if (pGeo != null)
											{
												pTank.X = pGeo.X;
												pTank.Y = pGeo.Y;
											}
										}
										break;
									case WaterAssetType.Reservoir:
										var pRes = pWaterModel.Reservoirs.Where(asset => asset.AssetId == sID).FirstOrDefault();
										if (pRes != null)
										{
											MapPoint? pGeo = (MapPoint?)pFeature.GetShape();
											if (pGeo != null)
											{
												pRes.X = pGeo.X;
												pRes.Y = pGeo.Y;
											}
										}
										break;
									case WaterAssetType.Pump:
										var pPump = pWaterModel.Pumps.Where(asset => asset.AssetId == sID).FirstOrDefault();
										if (pPump != null)
										{
											Polyline? pGeo = (Polyline?)pFeature.GetShape();
											if (pGeo != null)
											{
												// The pump's vertex list is replaced as a whole by
												// the vertices read from the feature's polyline.
												pPump.Points = AssetModule.GISTools.GetVertixPoints(pGeo);
											}
										}
										break;
									case WaterAssetType.Valve:
										var pValve = pWaterModel.Valves.Where(asset => asset.AssetId == sID).FirstOrDefault();
										if (pValve != null)
										{
											Polyline? pGeo = (Polyline?)pFeature.GetShape();
											if (pGeo != null)
											{
												pValve.Points = AssetModule.GISTools.GetVertixPoints(pGeo);
											}
										}
										break;
									case WaterAssetType.WtrPipe:
										var pPipe = pWaterModel.Pipes.Where(asset => asset.AssetId == sID).FirstOrDefault();
										if (pPipe != null)
										{
											Polyline? pGeo = (Polyline?)pFeature.GetShape();
											if (pGeo != null)
											{
												pPipe.Points = AssetModule.GISTools.GetVertixPoints(pGeo);
											}
										}
										break;
								}
						}
					}
					catch (Exception ex)
					{
						// An exception on any layer aborts the run; assets updated earlier in the
						// loop keep their new geometry in memory, but nothing is saved.
						ServiceModule.ShowMsg("Could not update geometry data to digital twin. " + ex.Message, MessageCategory.ShowUI);
						return false;
					}
				}
				// Reached only after every type has been either processed or skipped.
				return true;
			});
			if (bResult)
			{
				// Saving happens once, after all types, and only when the queued work returned
				// true.
				AssetService.GetInstance().SaveActiveScenarioData();
				ServiceModule.ShowMsg("Geometry data has been updated to the digital twin.", MessageCategory.ShowUI);
			}
		}
		catch (Exception ex)
		{
			// Catches failures thrown by the queued task itself or by the save.
			ServiceModule.ShowMsg("Could not update geometry data to digital twin. " + ex.Message, MessageCategory.ShowUI);
		}
	}

	/// <summary>
	/// Update geometry data from map into database. (For SWMM)
	/// </summary>
	public static async void UpdateSWMMGeometryToTwin()
	{
		// Unlike the water variant, this one asks for no confirmation before changing the model.
		SWMMModelInfo? pModelInfo = ModelService.GetInstance().SWMMModelInfo;
		if (pModelInfo == null)
		{
			ServiceModule.ShowMsg("The digital twin is empty.", MessageCategory.ShowUI);
			return;
		}
		var pActiveAssetLayer = AssetModule.AssetModule.GetPipeLayer();
		if (pActiveAssetLayer == null)
		{
			ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.ShowUI);
			return;
		}
		string sDatasource = await LayerWrapper.GetDatasource(pActiveAssetLayer);
		if (String.IsNullOrEmpty(sDatasource))
		{
			ServiceModule.ShowMsg("Could not locate pipe layer's datasource.", MessageCategory.ShowUI);
			return;
		}
		AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
		try
		{
			bool bResult = await QueuedTask.Run(async () =>
			{
				// Runs from value 0 through Coverage; HasAssets takes over the empty-collection
				// checks that the water variant does with case guards.
				for (SewerAssetType i = 0; i <= SewerAssetType.Coverage; i++)
				{
					if (!pModelInfo.HasAssets(i))
						continue;

					string sIDField = pAssetReginfo.LayerMappingInfo((int)i).IDField;
					var pAssetLayer = AssetModule.AssetModule.GetAssetLayer((int)i);
					if (pAssetLayer == null)
					{
						ServiceModule.ShowMsg($"Could not locate {i} layer.", MessageCategory.ShowUI);
						continue;
					}
					FeatureClassDefinition? pAssetDefinition = await LayerWrapper.GetFeatureClassDefinition(pAssetLayer);
					if (pAssetDefinition == null)
						continue;
					// Maps each type to an expected shape: up to Storage gives 0 (point), up to
					// Conduit gives 1 (polyline), and Coverage gives 2 (polygon). For example,
					// Orifice falls after Storage and at or before Conduit, so it gets 1. Any
					// other value gets -1, matches no case and skips the shape check.
					switch (i <= SewerAssetType.Storage ? 0 : (i <= SewerAssetType.Conduit ? 1 : (i == SewerAssetType.Coverage ? 2 : -1)))
					{
						case 0:
							if (!(pAssetDefinition.GetShapeType() == GeometryType.Point))
							{
								ServiceModule.ShowMsg($"{i} layer is not a point layer.", MessageCategory.ShowUI);
								continue;
							}
							break;
						case 1:
							if (!(pAssetDefinition.GetShapeType() == GeometryType.Polyline))
							{
								ServiceModule.ShowMsg($"{i} layer is not a polyline layer.", MessageCategory.ShowUI);
								continue;
							}
							break;
						case 2:
							if (!(pAssetDefinition.GetShapeType() == GeometryType.Polygon))
							{
								ServiceModule.ShowMsg($"{i} layer is not a polygon layer.", MessageCategory.ShowUI);
								continue;
							}
							break;
					}
					using RowCursor pAssetCursor = await LayerWrapper.Search(pAssetLayer);
					// As in the water variant, a missing ID field stops every remaining type, not
					// just this one.
					int nAssetIDField = pAssetDefinition.FindField(sIDField);
					if (nAssetIDField < 0)
					{
						ServiceModule.ShowMsg("Could not find asset ID field.", MessageCategory.ShowUI);
						return false;
					}
					try
					{
						while (pAssetCursor.MoveNext())
						{
							Feature? pFeature = (Feature)pAssetCursor.Current;
							string sID = "";
							if (nAssetIDField > -1)
								sID = (string)pFeature[nAssetIDField];
							if (!string.IsNullOrEmpty(sID))
								switch (i)
								{
									case SewerAssetType.Junction:
										var pJunction = pModelInfo.Junctions.Where(asset => asset.AssetId == sID).FirstOrDefault();
										if (pJunction != null)
										{
											MapPoint? pGeo = (MapPoint?)pFeature.GetShape();
											if (pGeo != null)
											{
												pJunction.X = pGeo.X;
												pJunction.Y = pGeo.Y;
											}
										}
										break;
									case SewerAssetType.Outfall:
										var pOutFall = pModelInfo.Outfalls.Where(asset => asset.AssetId == sID).FirstOrDefault();
										if (pOutFall != null)
										{
											MapPoint? pGeo = (MapPoint?)pFeature.GetShape();
											if (pGeo != null)
											{
												pOutFall.X = pGeo.X;
												pOutFall.Y = pGeo.Y;
											}
										}
										break;
									case SewerAssetType.Divider:
										var pDivider = pModelInfo.Dividers.Where(asset => asset.AssetId == sID).FirstOrDefault();
										if (pDivider != null)
										{
											MapPoint? pGeo = (MapPoint?)pFeature.GetShape();
											if (pGeo != null)
											{
												pDivider.X = pGeo.X;
												pDivider.Y = pGeo.Y;
											}
										}
										break;
									case SewerAssetType.Storage:
										var pStorage = pModelInfo.Storages.Where(asset => asset.AssetId == sID).FirstOrDefault();
										if (pStorage != null)
										{
											MapPoint? pGeo = (MapPoint?)pFeature.GetShape();
											if (pGeo != null)
											{
												pStorage.X = pGeo.X;
												pStorage.Y = pGeo.Y;
											}
										}
										break;
									case SewerAssetType.Pump:
										var pPump = pModelInfo.Pumps.Where(asset => asset.AssetId == sID).FirstOrDefault();
										if (pPump != null)
										{
											Polyline? pGeo = (Polyline?)pFeature.GetShape();
											if (pGeo != null)
											{
												pPump.Points = AssetModule.GISTools.GetVertixPoints(pGeo);
											}
										}
										break;
									case SewerAssetType.Orifice:
										var pOrifice = pModelInfo.Orifices.Where(asset => asset.AssetId == sID).FirstOrDefault();
										if (pOrifice != null)
										{
											Polyline? pGeo = (Polyline?)pFeature.GetShape();
											if (pGeo != null)
											{
												pOrifice.Points = AssetModule.GISTools.GetVertixPoints(pGeo);
											}
										}
										break;
									case SewerAssetType.Weir:
										var pWeir = pModelInfo.Weirs.Where(asset => asset.AssetId == sID).FirstOrDefault();
										if (pWeir != null)
										{
											Polyline? pGeo = (Polyline?)pFeature.GetShape();
											if (pGeo != null)
											{
												pWeir.Points = AssetModule.GISTools.GetVertixPoints(pGeo);
											}
										}
										break;
									case SewerAssetType.Outlet:
										var pOutlet = pModelInfo.Outlets.Where(asset => asset.AssetId == sID).FirstOrDefault();
										if (pOutlet != null)
										{
											Polyline? pGeo = (Polyline?)pFeature.GetShape();
											if (pGeo != null)
											{
												pOutlet.Points = AssetModule.GISTools.GetVertixPoints(pGeo);
											}
										}
										break;
									case SewerAssetType.Conduit:
										var pConduit = pModelInfo.Conduits.Where(asset => asset.AssetId == sID).FirstOrDefault();
										if (pConduit != null)
										{
											Polyline? pGeo = (Polyline?)pFeature.GetShape();
											if (pGeo != null)
											{
												pConduit.Points = AssetModule.GISTools.GetVertixPoints(pGeo);
											}
										}
										break;
									// Coverage features update the model's Subcatchments
									// collection.
									case SewerAssetType.Coverage:
										var pSubcatchment = pModelInfo.Subcatchments.Where(asset => asset.AssetId == sID).FirstOrDefault();
										if (pSubcatchment != null)
										{
											Polygon? pGeo = (Polygon?)pFeature.GetShape();
											if (pGeo != null)
											{
												// The polygon's vertices replace the subcatchment's
												// stored point list, through the same helper used
												// for polylines.
												pSubcatchment.Points = AssetModule.GISTools.GetVertixPoints(pGeo);
											}
										}
										break;
								}
						}
					}
					catch (Exception ex)
					{
						ServiceModule.ShowMsg("Could not update geometry data to digital twin. " + ex.Message, MessageCategory.ShowUI);
						return false;
					}
				}
				return true;
			});
			if (bResult)
			{
				AssetService.GetInstance().SaveActiveScenarioData();
				ServiceModule.ShowMsg("Geometry data has been updated to the digital twin.", MessageCategory.ShowUI);
			}
		}
		catch (Exception ex)
		{
			ServiceModule.ShowMsg("Could not update geometry data to digital twin. " + ex.Message, MessageCategory.ShowUI);
		}
	}

    /// <summary>
    /// Redraw map graphics from twin.
    /// </summary>
    public static async void RedrawMapFromTwin(bool bConfirmation = true, int nAssetType = -1, bool bZoomFullExdent = false)
	{
		// The registry decides whether the water model or the SWMM model must be present; a null
		// registry ends the call silently.
		AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
		if (pRegInfo == null)
			return;
		// Only the presence of the model is checked here; the rebuild itself goes through
		// CreateModelFeatures.
		if (pRegInfo.IsWater())
		{
			WaterModelInfo? pWaterModel = ModelService.GetInstance().ModelInfo;
			if (pWaterModel == null)
			{
				ServiceModule.ShowMsg("The digital twin is empty.", MessageCategory.ShowUI);
				return;
			}
		}
		else
		{
			SWMMModelInfo? pModelInfo = ModelService.GetInstance().SWMMModelInfo;
			if (pModelInfo == null)
			{
				ServiceModule.ShowMsg("The digital twin is empty.", MessageCategory.ShowUI);
				return;
			}
		}
		// Redrawing rewrites features, so it is refused unless the project uses a native digital
		// twin geodatabase.
		if (!await AssetModule.GISTools.IsNativeDigitalTwinAsync())
		{
			ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.ShowUI);
			return;
		}
		// Without an active map view there is no map to redraw into.
		Map? pMap = null;
		if (MapView.Active != null)
			pMap = MapView.Active.Map;
		if (pMap == null)
		{
			ServiceModule.ShowMsg("Map is empty.", MessageCategory.ShowUI);
			return;
		}
		// Callers can pass false to skip the dialog, for example when running the redraw as part
		// of another step.
		if (bConfirmation)
		{
            var pResult = System.Windows.Forms.MessageBox.Show("This command will redraw the graphics on the map from the database.  Do you want to continue?", "Twin Builder", MessageBoxButtons.YesNoCancel);
            if (!(pResult == DialogResult.Yes))
                return;
        }
        // A Windows Forms wait cursor is shown during the rebuild and reset at the end whether or
        // not the rebuild succeeds.
        System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
        // nAssetType is passed through unchanged, so a caller's choice of type reaches the feature
        // rebuild as given.
        bool bResult = await ModelModule.CreateModelFeatures(pMap, true, false, null, nAssetType);
        if (bResult)
		{
			// When zooming is requested, the view zooms to the main line layer (pipes for water,
			// conduits for SWMM), and the completion message appears only when no zoom is
			// requested.
			if (bZoomFullExdent)
			{
				if (pRegInfo.IsWater())
					MappingTool.ZoomToLayer((int)WaterAssetType.WtrPipe);
				else
					MappingTool.ZoomToLayer((int)SewerAssetType.Conduit);
			}
			else
			{
				ServiceModule.ShowMsg("Map redraw completed.", MessageCategory.ShowUI);
			}
			// RedrawAsync is not awaited, so the method goes on to mark the project while the view
			// still refreshes.
			MapView.Active.RedrawAsync(true);
			// Marks the project as having unsaved changes, since features were rewritten.
			Project.Current.SetDirty(true);
		}
		// Also runs when the rebuild returned false, so a failed redraw still restores the normal
		// cursor.
		Cursor.Current = Cursors.Default;
	}
	#endregion
}
