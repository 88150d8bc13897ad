/*
 * Draws device highlights on the active map by walking every feature of one asset layer, matching
 * each feature's ID against the loaded hydraulic model, and adding one map overlay per match. Each
 * drawing method follows the same path: it reads the layer name and ID field from the asset
 * registry, finds the layer and the field index, opens a cursor, and then scans rows inside
 * QueuedTask.Run. The static dictionary m_pSWMMLinkages is the shared state, keyed by asset ID and
 * holding each overlay's IDisposable handle. Most public methods call ClearSWMMLinkages and
 * allocate a fresh dictionary before scanning, while DrawFlapGateEx only adds to the existing one.
 * DrawValveType colour-codes a layer instead of adding overlays, and DrawClosedLink hands each
 * link type to DrawClosedLinkEx.
 */
using System;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.Utl;
using CyneTra.Application;
using CyneTra.Core.SWMM;
using ArcGIS.Core.CIM;
using System.Threading.Tasks;
using CyneTra.Core.Water;
using CyneTra.Core.Water.Surge;

namespace CyneTra.AssetModule
{
	public partial class AssetModule : Prism.Modularity.IModule
	{
		#region Public Static Functions
		/// <summary>
		/// Adds flap-gate overlays for one sewer link type, marking only links flagged Gated in the
		/// SWMM model. It neither clears nor reallocates m_pSWMMLinkages, so the caller must make
		/// sure the dictionary exists. New overlays join whatever that dictionary already holds.
		/// </summary>
		private static  async Task DrawFlapGateEx(SewerAssetType nLinkType)
		{
			int nAssetIDFld;
			FeatureLayer? pAssetLayer = null;
			RowCursor? pAssetCursor = null;
			MapView? mapView = null;

			// Checked before the model, so a missing registry returns silently, while a missing
			// model shows a warning.
			AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pRegInfo == null) return;

			SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
			if (pModelInfo == null) 
			{
				ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Warning);
				return;
			}

			// Only Pipe, Orifice, Weir and Outlet fill the ID set. Any other type leaves it null
			// and returns at the check below, as does a type whose model list is null or empty.
			HashSet<string>? pIDSet = null;
			if(nLinkType == SewerAssetType.Pipe)
			{
				if (pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1) return;
				// The set holds the model asset IDs of gated conduits, and the layer scan looks up
				// each feature's ID in it. For example, conduits C1 (gated), C2 (not gated) and C3
				// (gated) give {C1, C3}.
				pIDSet = pModelInfo.Conduits.Where(p => p.Gated).Select(p => p.AssetId).Distinct().ToHashSet();

			}
			else if (nLinkType == SewerAssetType.Orifice)
			{
				if (pModelInfo.Orifices == null || pModelInfo.Orifices.Count < 1) return;
				pIDSet = pModelInfo.Orifices.Where(p => p.Gated).Select(p => p.AssetId).Distinct().ToHashSet();
			}
			else if (nLinkType == SewerAssetType.Weir)
			{
				if (pModelInfo.Weirs == null || pModelInfo.Weirs.Count < 1) return;
				pIDSet = pModelInfo.Weirs.Where(p => p.Gated).Select(p => p.AssetId).Distinct().ToHashSet();
			}
			else if (nLinkType == SewerAssetType.Outlet)
			{
				if (pModelInfo.Outlets == null || pModelInfo.Outlets.Count < 1) return;
				pIDSet = pModelInfo.Outlets.Where(p => p.Gated).Select(p => p.AssetId).Distinct().ToHashSet();
			}

			// Also returns when the model has links of this type but none of them are gated.
			if (pIDSet == null || pIDSet.Count < 1) return;

			// The registry is indexed by the enum's integer value, so the SewerAssetType numbering
			// must match the registry's layer slots.
			string sAssetLayer = pRegInfo.GetLayerName((int)nLinkType);
			string sField = pRegInfo.LayerMappingInfo((int)nLinkType).IDField;
			if (string.IsNullOrEmpty(sAssetLayer))
			{
				ServiceModule.ShowMsg(nLinkType.ToString() + " layer is empty.", MessageCategory.Warning);
				return;
			}
			if (string.IsNullOrEmpty(sField))
			{
				ServiceModule.ShowMsg(nLinkType.ToString() + " ID field is empty.", MessageCategory.Warning);
				return;
			}

			if (MapView.Active == null) return;

			// The second argument makes FindLayers search inside group layers too. The first
			// FeatureLayer with this name is used.
			pAssetLayer = MapView.Active.Map.FindLayers(sAssetLayer, true).OfType<FeatureLayer>().FirstOrDefault();
			if (pAssetLayer == null)
			{
				ServiceModule.ShowMsg("Could not find the " + nLinkType.ToString() + " layer.", MessageCategory.Warning);
				return;
			}

			// A negative index means the field was not found. The index is then reused for every
			// row of the cursor.
			nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
			if (nAssetIDFld < 0)
			{
				ServiceModule.ShowMsg("Could not find " + nLinkType.ToString() + " ID field '" + sField + "'.", MessageCategory.Warning);
				return;
			}

			mapView = MapView.Active;
			if (mapView == null) return;

			long nCount = 0;
			pAssetCursor = null;
			// A null cursor ends the method without a message, unlike the earlier lookups.
			pAssetCursor = await LayerWrapper.Search(pAssetLayer);
			if (pAssetCursor == null) return;

			// Row access, GetShape and AddOverlay run on the ArcGIS Pro main CIM thread that
			// QueuedTask.Run provides.
			await QueuedTask.Run(async () =>
	        {
				while (pAssetCursor.MoveNext())
	            {
		            string sAssetID;
		            Feature pRow;
		            Geometry pGeo;

		            // Each row is cast to Feature because GetShape is only available on Feature.
		            pRow = (Feature)pAssetCursor.Current;
		            sAssetID = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
		            if (string.IsNullOrEmpty(sAssetID))
		            {
			            continue;
		            }
		            // Layer features with no gated counterpart in the model are skipped.
		            if (!pIDSet.Contains(sAssetID))
		            {
			            continue;
		            }
		            pGeo = pRow.GetShape();
		            if (pGeo == null || pGeo.IsEmpty)
		            {
			            continue;
		            }

			        // Keeps the first feature drawn for an ID. Dictionary.Add would throw on a
			        // repeated key, for example when two features share an ID or when the ID was
			        // already drawn earlier.
			        if (m_pSWMMLinkages.ContainsKey(sAssetID))
			        {
				        continue;
			        }

			        // The IDisposable returned by AddOverlay is kept under the asset ID, so the
			        // overlay can later be reached by that key.
			        m_pSWMMLinkages.Add(sAssetID, mapView.AddOverlay(pGeo, MappingTool.GetFlapGateSymbol()) );
		        }
	        });
		}

		/// <summary>
		/// Highlights conduits whose SWMM cross-section shape is Force_Main. The layer and field
		/// checks come before the model check, so a missing layer is reported first.
		/// </summary>
		public static async Task DrawForceMain()
		{
			AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pRegInfo == null) return;

			string sAssetLayer = pRegInfo.GetLayerName((int)SewerAssetType.Pipe);
			string sField = pRegInfo.LayerMappingInfo((int)SewerAssetType.Pipe).IDField;
			if (string.IsNullOrEmpty(sAssetLayer))
			{
				ServiceModule.ShowMsg("Conduit layer is empty.", MessageCategory.Warning);
				return;
			}
			if (string.IsNullOrEmpty(sField))
			{
				ServiceModule.ShowMsg("Conduit ID field is empty.", MessageCategory.Warning);
				return;
			}

			if (MapView.Active == null) return;
			FeatureLayer? pAssetLayer = MapView.Active.Map.FindLayers(sAssetLayer, true).OfType<FeatureLayer>().FirstOrDefault();
			if (pAssetLayer == null)
			{
				ServiceModule.ShowMsg("Could not find the conduit layer.", MessageCategory.Warning);
				return;
			}

			int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
			if (nAssetIDFld < 0)
			{
				ServiceModule.ShowMsg("Could not find conduit ID field '" + sField + "'.", MessageCategory.Warning);
				return;
			}

			SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
			// Rejects a missing model and an empty conduit list with the same message.
			if (pModelInfo == null || pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
			{
				ServiceModule.ShowMsg("Conduit data is empty.", MessageCategory.Warning);
				return;
			}

			MapView mapView = MapView.Active;
			if (mapView == null) return;

			long nCount = 0;
			RowCursor pAssetCursor = null;
			pAssetCursor = await LayerWrapper.Search(pAssetLayer);
			if (pAssetCursor == null) return;

			// Earlier overlays are handed to ClearSWMMLinkages before the dictionary is replaced,
			// so this method starts from an empty set.
			ClearSWMMLinkages();
			m_pSWMMLinkages = new Dictionary<string, IDisposable>();
			// The pipe dictionary turns each per-row model lookup into a key test instead of a
			// scan of the conduit list.
			Dictionary<string, Conduit> pPipeDict = pModelInfo.GetPipeDictionary();
			
			await QueuedTask.Run(async () =>
			{
				// The symbol is built once and shared by every overlay this call adds.
				CIMSymbolReference? pSymRef = new CIMSymbolReference();
				pSymRef.Symbol = MappingTool.GetForceMainSymbol(12);

				while (pAssetCursor.MoveNext())
				{
					string sAssetID;
					Feature pRow;
					Geometry pGeo;

					pRow = (Feature)pAssetCursor.Current;
					sAssetID = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
					if (string.IsNullOrEmpty(sAssetID))
					{
						continue;
					}

					// Duplicate IDs are rejected before the model lookup, so a repeated feature
					// costs only one key test.
					if (m_pSWMMLinkages.ContainsKey(sAssetID))
					{
						continue;
					}

					if (!pPipeDict.ContainsKey(sAssetID))
					{
						continue;
					}

					Conduit? pAsset = pPipeDict[sAssetID];
					if (pAsset == null || pAsset.XSection == null)
					{
						continue;
					}
					// Conduits without a cross-section were skipped above, so Shape can be read
					// safely here.
					if (pAsset.XSection.Shape != CyneTra.Editor.SWMM.XsectType.Force_Main)
					{
						continue;
					}

					pGeo = pRow.GetShape();
					if (pGeo == null || pGeo.IsEmpty)
					{
                        continue;
                    }

					m_pSWMMLinkages.Add(sAssetID,
						mapView.AddOverlay(pGeo, pSymRef));
				}
			});
		}

		/// <summary>
		/// Draws a check-valve symbol on water-model pipes whose status is anything other than
		/// Open. The layer comes from the registry's AssetType.Pipe slot, and the model from
		/// ModelService.ModelInfo rather than the SWMM model.
		/// </summary>
		public static async Task DrawCheckValve()
		{
			if (MapView.Active == null) return;
			int nAssetIDFld;
			FeatureLayer? pAssetLayer = null;
			RowCursor? pAssetCursor = null;
			MapView? mapView = null;

			AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pRegInfo == null) return;

			string sAssetLayer = pRegInfo.GetLayerName(AssetType.Pipe);
			string sField = pRegInfo.LayerMappingInfo(AssetType.Pipe).IDField;
			if (string.IsNullOrEmpty(sAssetLayer))
			{
				ServiceModule.ShowMsg("Pipe layer is empty.", MessageCategory.Warning);
				return;
			}
			if (string.IsNullOrEmpty(sField))
			{
				ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Warning);
				return;
			}

			pAssetLayer = MapView.Active.Map.FindLayers(sAssetLayer, true).OfType<FeatureLayer>().FirstOrDefault();
			if (pAssetLayer == null)
			{
				ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Warning);
				return;
			}

			nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
			if (nAssetIDFld < 0)
			{
				ServiceModule.ShowMsg("Could not find pipe ID field '" + sField + "'.", MessageCategory.Warning);
				return;
			}

			// The water model is only checked after the layer and field are resolved, so layer
			// problems are reported first.
			WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
			if (pModelInfo == null || pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
			{
				ServiceModule.ShowMsg("Pipe data is empty.", MessageCategory.Warning);
				return;
			}

			mapView = MapView.Active;
			if (mapView == null) return;

			long nCount = 0;
			pAssetCursor = null;
			pAssetCursor = await LayerWrapper.Search(pAssetLayer);
			if (pAssetCursor == null) return;

			ClearSWMMLinkages();
			m_pSWMMLinkages = new Dictionary<string, IDisposable>();

			// The false argument is passed through to GetPipeDictionary unchanged. The result maps
			// pipe IDs to Pipe objects.
			var pPipeDict = pModelInfo.GetPipeDictionary(false);
			await QueuedTask.Run(async () =>
			{
				while (pAssetCursor.MoveNext())
				{
					string sAssetID;
					Feature pRow;
					Geometry pGeo;

					Pipe? pPipe;
					pRow = (Feature)pAssetCursor.Current;
					sAssetID = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
					if (string.IsNullOrEmpty(sAssetID))
					{
						continue;
					}

					if (m_pSWMMLinkages.ContainsKey(sAssetID))
					{
						continue;
					}

					if (!pPipeDict.ContainsKey(sAssetID))
					{
						continue;
					}

					pPipe = pPipeDict[sAssetID];
					if (pPipe == null)
                    {
						continue;
					}
					// Status is compared as text with the enum name, so only an exact "Open"
					// string is excluded. A pipe with any other value, including a different
					// casing, gets a symbol.
					if(pPipe.Status == LinkStatus.Open.ToString())
                    {
						continue;
					}

					pGeo = pRow.GetShape();
					if (pGeo == null || pGeo.IsEmpty)
					{
						continue;
					}
					m_pSWMMLinkages.Add(sAssetID, mapView.AddOverlay(pGeo, MappingTool.GetCheckValveSymbol()));
				}
			});
		}

		/// <summary>
		/// Draws in-line meter symbols on pipes whose Meter flag is set, stopping after a fixed
		/// number of increments of nCount.
		/// </summary>
		public static async Task DrawInlineMeter()
		{
			if (MapView.Active == null) return;
			int nAssetIDFld;
			FeatureLayer? pAssetLayer = null;
			RowCursor? pAssetCursor = null;
			MapView? mapView = null;
			long nCount = 0;

			AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pRegInfo == null) return;

			string sAssetLayer = pRegInfo.GetLayerName(AssetType.Pipe);
			string sField = pRegInfo.LayerMappingInfo(AssetType.Pipe).IDField;
			if (string.IsNullOrEmpty(sAssetLayer))
			{
				ServiceModule.ShowMsg("Pipe layer is empty.", MessageCategory.Warning);
				return;
			}
			if (string.IsNullOrEmpty(sField))
			{
				ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Warning);
				return;
			}

			pAssetLayer = MapView.Active.Map.FindLayers(sAssetLayer, true).OfType<FeatureLayer>().FirstOrDefault();
			if (pAssetLayer == null)
			{
				ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Warning);
				return;
			}

			nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
			if (nAssetIDFld < 0)
			{
				ServiceModule.ShowMsg("Could not find pipe ID field '" + sField + "'.", MessageCategory.Warning);
				return;
			}

			WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
			if (pModelInfo == null || pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
			{
				ServiceModule.ShowMsg("Pipe data is empty.", MessageCategory.Warning);
				return;
			}

			mapView = MapView.Active;
			if (mapView == null) return;

			nCount = 0;
			pAssetCursor = null;
			pAssetCursor = await LayerWrapper.Search(pAssetLayer);
			if (pAssetCursor == null) return;

			ClearSWMMLinkages();
			m_pSWMMLinkages = new Dictionary<string, IDisposable>();

			var pPipeDict = pModelInfo.GetPipeDictionary(false);
			await QueuedTask.Run(async () =>
			{
				while (pAssetCursor.MoveNext())
				{
					string sAssetID;
					Feature pRow;
					Geometry pGeo;

					Pipe? pPipe;
					pRow = (Feature)pAssetCursor.Current;
					sAssetID = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
					if (string.IsNullOrEmpty(sAssetID))
					{
						// Rows with a blank ID also advance nCount, even though nothing is drawn
						// for them.
						nCount++;
						continue;
					}

					if (m_pSWMMLinkages.ContainsKey(sAssetID))
					{
						continue;
					}

					if (!pPipeDict.ContainsKey(sAssetID))
					{
						continue;
					}

					pPipe = pPipeDict[sAssetID];
					if (pPipe == null)
					{
						continue;
					}
					if (!pPipe.Meter)
					{
						continue;
					}

					pGeo = pRow.GetShape();
					if (pGeo == null || pGeo.IsEmpty)
					{
						continue;
					}
					m_pSWMMLinkages.Add(sAssetID, mapView.AddOverlay(pGeo, MappingTool.GetInlineMeterSymbol()));
					// The pre-increment follows each overlay that is added. For example, when no
					// blank-ID rows come first, the 1,000th meter drawn brings nCount to exactly
					// 1000 and the loop breaks, leaving any later meters undrawn.
					if(++nCount == 1000)
                    {
						break;
					}
				}
			});

			// Runs after the queued scan has been awaited, so nCount holds its final value. A run
			// that broke at 1000 always shows this warning.
			if(nCount >= 1000)
            {
				ServiceModule.ShowMsg("There are more than 1,000 in-line meters in the system, but not all of them have been drawn.", MessageCategory.Warning);
			}
		}
	
		/// <summary>
		/// Clears the overlays and asks MappingTool to colour the valve layer by its "AssetType"
		/// field. The remaining arguments are passed as literals, and nothing is awaited.
		/// </summary>
		public static async Task DrawValveType()
        {
			AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pRegInfo == null) return;

			string sAssetLayer = pRegInfo.GetLayerName(AssetType.Valve);
			if (string.IsNullOrEmpty(sAssetLayer))
			{
				ServiceModule.ShowMsg("Valve layer is empty.", MessageCategory.Warning);
				return;
			}
			ClearSWMMLinkages();
			MappingTool.ColorCodeValveType(sAssetLayer, "AssetType", false, "", null);
		}

		/// <summary>
		/// Draws an empty-tank symbol on each tank feature whose ID is in pTankSet and also exists
		/// in the model's tank dictionary.
		/// </summary>
		public static async Task DrawEmptyTank(HashSet<string> pTankSet)
        {
			int nAssetIDFld;
			RowCursor? pAssetCursor = null;
			MapView? mapView = null;

			AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pRegInfo == null) return;

			WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
			if (pModelInfo == null || pModelInfo.Tanks == null || pModelInfo.Tanks.Count < 1)
			{
				ServiceModule.ShowMsg("Tank data is empty.", MessageCategory.Warning);
				return;
			}

			mapView = MapView.Active;
			if (mapView == null) return;

			// Clearing happens before the set is checked, so a null or empty pTankSet removes the
			// existing overlays and returns without reallocating m_pSWMMLinkages.
			ClearSWMMLinkages();

			if (pTankSet == null || pTankSet.Count < 1) return;

			string sAssetLayer = pRegInfo.GetLayerName(AssetType.Tank);
			string sField = pRegInfo.LayerMappingInfo(AssetType.Tank).IDField;
			if (string.IsNullOrEmpty(sAssetLayer))
			{
				ServiceModule.ShowMsg("Tank layer is empty.", MessageCategory.Warning);
				return;
			}
			if (string.IsNullOrEmpty(sField))
			{
				ServiceModule.ShowMsg("Tank ID field is empty.", MessageCategory.Warning);
				return;
			}

			// The layer is found through LayerWrapper.GetFeatureLayer, not through the active
			// map's FindLayers used by the pipe methods.
			FeatureLayer? pAssetLayer2 = LayerWrapper.GetFeatureLayer(sAssetLayer);
			if (pAssetLayer2 == null)
			{
				ServiceModule.ShowMsg("Could not find the Tank layer.", MessageCategory.Warning);
				return;
			}

			nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer2, sField);
			if (nAssetIDFld < 0)
			{
				ServiceModule.ShowMsg("Could not find tank ID field '" + sField + "'.", MessageCategory.Warning);
				return;
			}

			long nCount = 0;
			pAssetCursor = null;
			pAssetCursor = await LayerWrapper.Search(pAssetLayer2);
			if (pAssetCursor == null) return;

			m_pSWMMLinkages = new Dictionary<string, IDisposable>();

			// An ID must appear in both the model's tanks and pTankSet to be drawn. A set entry
			// with no matching model tank draws nothing.
			var pTankDict = pModelInfo.GetTankDictionary();
			await QueuedTask.Run(async () =>
			{
				while (pAssetCursor.MoveNext())
				{
					string sAssetID;
					Feature pRow;
					Geometry pGeo;

					pRow = (Feature)pAssetCursor.Current;
					sAssetID = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
					if (string.IsNullOrEmpty(sAssetID))
					{
						continue;
					}

					if (m_pSWMMLinkages.ContainsKey(sAssetID))
					{
						continue;
					}

					if (!pTankDict.ContainsKey(sAssetID))
					{
						continue;
					}

					if (pTankSet.Contains(sAssetID) == false)
					{
						continue;
					}

					pGeo = pRow.GetShape();
					if (pGeo == null || pGeo.IsEmpty)
					{
						continue;
					}
					m_pSWMMLinkages.Add(sAssetID, mapView.AddOverlay(pGeo, MappingTool.GetEmptyTankSymbol()));
				}
			});
		}

		/// <summary>
		/// Marks junctions that carry a surge protection device in the surge model linked to the
		/// current water scenario. The symbol depends on the device type.
		/// </summary>
		public static async Task DrawSurgeDevice()
		{
			int nAssetIDFld;
			RowCursor? pAssetCursor = null;
			MapView? mapView = null;

			AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pRegInfo == null) return;

			WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
			if (pModelInfo == null || pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
			{
				ServiceModule.ShowMsg("Junction data is empty.", MessageCategory.Warning);
				return;
			}

			// The scenario stores the surge model by name, and an empty name means there is
			// nothing to load.
			if (string.IsNullOrEmpty(pModelInfo.SurgeModel))
			{
				ServiceModule.ShowMsg("This scenario is not associated to a surge model.", MessageCategory.Warning);
				return;
			}

			// Loaded through AssetService by that name. A null result is reported with the name
			// included in the message.
			SurgeModelInfo? pSugeModel = AssetService.GetInstance().GetSurgeModelInfo(pModelInfo.SurgeModel);
			if (pSugeModel == null)
			{
				ServiceModule.ShowMsg("Could not read surge model '"+ pModelInfo.SurgeModel+ "'.", MessageCategory.Warning);
				return;
			}
			if (pSugeModel.SurgeTanks == null || pSugeModel.SurgeTanks.Count < 1)
			{
				ServiceModule.ShowMsg("Surge model '" + pModelInfo.SurgeModel + "' doesn't any surge protection devices.", MessageCategory.Warning);
				return;
			}

			// The surge-tank dictionary is keyed by junction ID, which lets each junction feature
			// be matched directly. It can be empty even when SurgeTanks is not, and that case gets
			// its own message.
			var pSurgeTankDict = pSugeModel.GetSurgeTankDictionary();
			if (pSurgeTankDict == null || pSurgeTankDict.Count < 1)
			{
				ServiceModule.ShowMsg("Surge model '" + pModelInfo.SurgeModel + "' doesn't any valid surge protection devices.", MessageCategory.Warning);
				return;
			}

			mapView = MapView.Active;
			if (mapView == null) return;

			string sAssetLayer = pRegInfo.GetLayerName(AssetType.Junction);
			string sField = pRegInfo.LayerMappingInfo(AssetType.Junction).IDField;
			if (string.IsNullOrEmpty(sAssetLayer))
			{
				ServiceModule.ShowMsg("Junction layer is empty.", MessageCategory.Warning);
				return;
			}
			if (string.IsNullOrEmpty(sField))
			{
				ServiceModule.ShowMsg("Junction ID field is empty.", MessageCategory.Warning);
				return;
			}

			FeatureLayer? pAssetLayer2 = LayerWrapper.GetFeatureLayer(sAssetLayer);
			if (pAssetLayer2 == null)
			{
				ServiceModule.ShowMsg("Could not find the junction layer.", MessageCategory.Warning);
				return;
			}

			nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer2, sField);
			if (nAssetIDFld < 0)
			{
				ServiceModule.ShowMsg("Could not find junction ID field '" + sField + "'.", MessageCategory.Warning);
				return;
			}

			long nCount = 0;
			pAssetCursor = null;
			pAssetCursor = await LayerWrapper.Search(pAssetLayer2);
			if (pAssetCursor == null) return;

			ClearSWMMLinkages();

			m_pSWMMLinkages = new Dictionary<string, IDisposable>();

			var pJunctionDict = pModelInfo.GetJunctionDictionary();
			await QueuedTask.Run(async () =>
			{
				while (pAssetCursor.MoveNext())
				{
					string sAssetID;
					Feature pRow;
					Geometry pGeo;

					pRow = (Feature)pAssetCursor.Current;
					sAssetID = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
					if (string.IsNullOrEmpty(sAssetID))
					{
						continue;
					}

					if (m_pSWMMLinkages.ContainsKey(sAssetID))
					{
						continue;
					}

					if (!pJunctionDict.ContainsKey(sAssetID))
					{
						continue;
					}
					// A junction needs an entry in both the water model and the surge model to be
					// drawn.
					if (pSurgeTankDict.ContainsKey(sAssetID) == false)
					{
						continue;
					}

					pGeo = pRow.GetShape();
					if (pGeo == null || pGeo.IsEmpty)
					{
						continue;
					}

					// The dictionary lookup is safe here because the key was checked just above.
					// Each device's Type selects its symbol.
					m_pSWMMLinkages.Add(sAssetID, mapView.AddOverlay(pGeo, MappingTool.GetSurgeDeviceSymbol(pSurgeTankDict[sAssetID].Type)));
				}
			});
		}

		/// <summary>
		/// Resets the overlays once, then asks DrawClosedLinkEx for each water link type in turn,
		/// passing bInitStatus through unchanged. Unlike the other methods it is synchronous and
		/// checks only that the water model exists.
		/// </summary>
		public static void DrawClosedLink(bool bInitStatus = true)
		{
			WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
			if (pModelInfo == null)
			{
				ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Warning);
				return;
			}
			ClearSWMMLinkages();
			m_pSWMMLinkages = new Dictionary<string, IDisposable>();

			// The loop walks the enum's integer values from Pipe to Valve inclusive, so every
			// value lying between those two members is passed to DrawClosedLinkEx.
			for (int i = (int)WaterAssetType.Pipe; i <= (int)WaterAssetType.Valve; ++i)
			{
				DrawClosedLinkEx((WaterAssetType)i, bInitStatus);
			}
		}

		#endregion
	}
}
