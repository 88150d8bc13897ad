/*
 * Adds or removes features in ArcGIS feature-layer selections, using asset IDs taken from the
 * active water or sewer model. Each routine follows the same path. It resolves a layer and its ID
 * field from the asset registry's layer mapping and builds a list of asset IDs. It then reads the
 * layer's ObjectID/AssetID pairs through LayerWrapper.GetAssetSelectionList, joins the two lists
 * to get ObjectIDs, and either subtracts them or selects them with
 * EffectiveSelectionCombinationMethod. The whole-twin selection spans several layers, so it shares
 * m_bDigitalTwinSelectionCleared with the per-layer AddAllAssetToSelection overloads. That lets
 * New mode clear the selection once instead of once per layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Exceptions;
using ArcGIS.Core.Geoprocessing;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Water;
using CyneTra.Core.Water.Surge;
using CyneTra.Core.SWMM;
using TelraTec.Model;
using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.Core.Common;
using CyneTra.ArcGISNative;
using DevExpress.XtraEditors.Repository;
using ArcGIS.Desktop.Mapping.Attributes;

namespace CyneTra.AssetModule
{
    public partial class DocWinData : UserControl, IScenarioActivationHost
    {
        /// <summary>
        /// True only while AddDigitalTwinSelection is starting its per-layer calls, and only when
        /// that method has already cleared the selection for a New-mode add. The per-layer
        /// overloads read it to skip their own clear, so later layers do not wipe out earlier ones.
        /// </summary>
        private bool m_bDigitalTwinSelectionCleared = false;

        /// <summary>
        /// Selects, or removes when bRemove is true, every model asset whose registered type
        /// matches nIDType, across all mapped layers of the active network kind. Each matching
        /// layer is handed to an AddAllAssetToSelection overload. Those are async void and are not
        /// awaited, so the layers are processed concurrently and this method returns before they
        /// finish.
        /// </summary>
        private void AddDigitalTwinSelection(AssetIDType nIDType, bool bRemove = false)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return;

            // The registry decides whether water or sewer mappings apply. The branch below then
            // picks the matching model type, which selects the overload of AddAllAssetToSelection
            // to call.
            LayerMappingInfo[] pMappingInfos = pAssetReginfo.IsWater() ? pAssetReginfo.WaterMappingInfo : pAssetReginfo.SewerMappingInfo;
            if(pAssetReginfo.IsWater())
            { 
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null) return;

                // Only a New-mode add clears up front. A remove or an additive mode leaves the
                // current selection in place. The flag is set before the loop so each per-layer
                // call sees it.
                m_bDigitalTwinSelectionCleared = !bRemove && EffectiveSelectionCombinationMethod() == SelectionCombinationMethod.New;
                if (m_bDigitalTwinSelectionCleared) btnClearSelection_Click(null, null);
                foreach (LayerMappingInfo pMappingInfo in pMappingInfos)
                {
                    // Zero or a negative type from the registry means the mapping has no usable
                    // type, so the layer is skipped.
                    int nAssetType = pAssetReginfo.GetIDType(pMappingInfo.assetType);
                    if (nAssetType <= 0) continue;

                    // nIDType works as a bit mask. For example, a registry type of 3 with nIDType
                    // 2 gives 3 & 2 = 2 and the layer is kept. With nIDType 4 it gives 0 and the
                    // layer is skipped.
                    if ((nAssetType & (int)nIDType) <= 0) continue;

                    FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pMappingInfo.LayerName);
                    if (pLayer is null) continue;

                    // Without an ID field, features cannot be matched to model asset IDs, so the
                    // layer is left alone.
                    if (string.IsNullOrEmpty(pMappingInfo.IDField)) continue;

                    else AddAllAssetToSelection(pModelInfo, pMappingInfo.assetType, pLayer, pMappingInfo.IDField, bRemove);
                }
            } 
            else 
            {
                // Sewer networks follow the same steps as the water branch, but use the SWMM model
                // and the SewerAssetType cases.
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null) return;

                m_bDigitalTwinSelectionCleared = !bRemove && EffectiveSelectionCombinationMethod() == SelectionCombinationMethod.New;
                if (m_bDigitalTwinSelectionCleared) btnClearSelection_Click(null, null);
                foreach (LayerMappingInfo pMappingInfo in pMappingInfos)
                {
                    int nAssetType = pAssetReginfo.GetIDType(pMappingInfo.assetType);
                    if (nAssetType <= 0) continue;

                    if ((nAssetType & (int)nIDType) <= 0) continue;

                    FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pMappingInfo.LayerName);
                    if (pLayer is null) continue;

                    if (string.IsNullOrEmpty(pMappingInfo.IDField)) continue;

                    else AddAllAssetToSelection(pModelInfo, pMappingInfo.assetType, pLayer, pMappingInfo.IDField, bRemove);
                }
            }
            // Resetting here is safe because each AddAllAssetToSelection call reads the flag
            // synchronously before its first await. By this point every call has already captured
            // the value.
            m_bDigitalTwinSelectionCleared = false;
        }

        /// <summary>
        /// Collects the asset IDs of one water asset type from the model and maps them to ObjectIDs
        /// on pLayer. It then subtracts them from, or adds them to, the layer selection. It returns
        /// silently at each step that yields nothing: an unknown type, an empty model collection, a
        /// layer with no features, or no matching IDs.
        /// </summary>
        private async void AddAllAssetToSelection(WaterModelInfo pModelInfo, int nAssetType, FeatureLayer pLayer, string sIDField, bool bRemove)
        {
            // This read must stay before the first await. After that point AddDigitalTwinSelection
            // may already have reset the field, and every layer would then clear the others'
            // selections.
            bool bClearFirst = !m_bDigitalTwinSelectionCleared;
            List<string> pAssetIDList = null;
            // nAssetType is compared against WaterAssetType values. Any other value falls to
            // default, leaves the list null, and ends the method at the next check.
            switch (nAssetType)
            {
                case (int)WaterAssetType.Junction:
                    if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1) return;
                    pAssetIDList = pModelInfo.Junctions.Select(p => p.AssetId).ToList();
                    break;
                case (int)WaterAssetType.Tank:
                    if (pModelInfo.Tanks == null || pModelInfo.Tanks.Count < 1) return;
                    pAssetIDList = pModelInfo.Tanks.Select(p => p.AssetId).ToList();
                    break;
                case (int)WaterAssetType.Reservoir:
                    if (pModelInfo.Reservoirs == null || pModelInfo.Reservoirs.Count < 1) return;
                    pAssetIDList = pModelInfo.Reservoirs.Select(p => p.AssetId).ToList();
                    break;
                case (int)WaterAssetType.Pump:
                    if (pModelInfo.Pumps == null || pModelInfo.Pumps.Count < 1) return;
                    pAssetIDList = pModelInfo.Pumps.Select(p => p.AssetId).ToList();
                    break;
                case (int)WaterAssetType.Valve:
                    if (pModelInfo.Valves == null || pModelInfo.Valves.Count < 1) return;
                    pAssetIDList = pModelInfo.Valves.Select(p => p.AssetId).ToList();
                    break;
                case (int)WaterAssetType.Pipe:
                    if (pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1) return;
                    pAssetIDList = pModelInfo.Pipes.Select(p => p.AssetId).ToList();
                    break;
                default:
                    break;
            }

            if (pAssetIDList == null || pAssetIDList.Count < 1) return;

            // Each entry pairs a feature's ObjectID with the value of sIDField on that feature.
            // The model's AssetId strings are matched against that value.
            var pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
            if (pAssetSelection == null || pAssetSelection.Count < 1) return;

            // This is an inner join on the asset ID string. For example, features (5,"J1") and
            // (7,"J2") joined with IDs ["J2","J3"] give ObjectIDs [7]. Model IDs with no feature,
            // and features with no model ID, drop out.
            var pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.AssetID, id => id, (up, id) => up)
                .Select(p => p.ObjectID).ToList();

            if (pObjectIDList == null || pObjectIDList.Count < 1) return;

            if (bRemove)
            {
                // A remove always uses Subtract, whatever the user's combination mode, and never
                // clears the selection first.
                await LayerWrapper.Select(pLayer, pObjectIDList, SelectionCombinationMethod.Subtract);
            } 
            else 
            {
                // In New mode, the current selection is cleared here first unless the digital twin
                // selection already cleared it, and then the mode is
                // read again for the Select call. btnClearSelection_Click is called with null
                // sender and args, so that handler must not depend on either.
                if (bClearFirst && EffectiveSelectionCombinationMethod() == SelectionCombinationMethod.New)
                {
                    btnClearSelection_Click(null, null);
                }
                await LayerWrapper.Select(pLayer, pObjectIDList, EffectiveSelectionCombinationMethod());
            }
        }
        /// <summary>
        /// Sewer counterpart of the water overload. It takes the same steps, shares the same flag,
        /// and returns silently under the same empty-input cases, but draws IDs from the SWMM model
        /// collections.
        /// </summary>
        private async void AddAllAssetToSelection(SWMMModelInfo pModelInfo, int nAssetType, FeatureLayer pLayer, string sIDField, bool bRemove)
        {
            // Captured before any await for the same reason as in the water overload.
            bool bClearFirst = !m_bDigitalTwinSelectionCleared;
            List<string> pAssetIDList = null;
            // nAssetType is compared against SewerAssetType values, covering nodes, links,
            // subcatchments and rain gages. Unknown values leave the list null.
            switch (nAssetType)
            {
                case (int)SewerAssetType.Junction:
                    if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1) return;
                    pAssetIDList = pModelInfo.Junctions.Select(p => p.AssetId).ToList();
                    break;
                case (int)SewerAssetType.Outfall:
                    if (pModelInfo.Outfalls == null || pModelInfo.Outfalls.Count < 1) return;
                    pAssetIDList = pModelInfo.Outfalls.Select(p => p.AssetId).ToList();
                    break;
                case (int)SewerAssetType.Divider:
                    if (pModelInfo.Dividers == null || pModelInfo.Dividers.Count < 1) return;
                    pAssetIDList = pModelInfo.Dividers.Select(p => p.AssetId).ToList();
                    break;
                case (int)SewerAssetType.Storage:
                    if (pModelInfo.Storages == null || pModelInfo.Storages.Count < 1) return;
                    pAssetIDList = pModelInfo.Storages.Select(p => p.AssetId).ToList();
                    break;
                case (int)SewerAssetType.Pump:
                    if (pModelInfo.Pumps == null || pModelInfo.Pumps.Count < 1) return;
                    pAssetIDList = pModelInfo.Pumps.Select(p => p.AssetId).ToList();
                    break;
                case (int)SewerAssetType.Orifice:
                    if (pModelInfo.Orifices == null || pModelInfo.Orifices.Count < 1) return;
                    pAssetIDList = pModelInfo.Orifices.Select(p => p.AssetId).ToList();
                    break;
                case (int)SewerAssetType.Weir:
                    if (pModelInfo.Weirs == null || pModelInfo.Weirs.Count < 1) return;
                    pAssetIDList = pModelInfo.Weirs.Select(p => p.AssetId).ToList();
                    break;
                case (int)SewerAssetType.Outlet:
                    if (pModelInfo.Outlets == null || pModelInfo.Outlets.Count < 1) return;
                    pAssetIDList = pModelInfo.Outlets.Select(p => p.AssetId).ToList();
                    break;
                case (int)SewerAssetType.Conduit:
                    if (pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1) return;
                    pAssetIDList = pModelInfo.Conduits.Select(p => p.AssetId).ToList();
                    break;
                case (int)SewerAssetType.Subcatchment:
                    if (pModelInfo.Subcatchments == null || pModelInfo.Subcatchments.Count < 1) return;
                    pAssetIDList = pModelInfo.Subcatchments.Select(p => p.AssetId).ToList();
                    break;
                case (int)SewerAssetType.Raingage:
                    if (pModelInfo.Raingages == null || pModelInfo.Raingages.Count < 1) return;
                    pAssetIDList = pModelInfo.Raingages.Select(p => p.AssetId).ToList();
                    break;
                default:
                    break;
            }

            if (pAssetIDList == null || pAssetIDList.Count < 1) return;

            var pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
            if (pAssetSelection == null || pAssetSelection.Count < 1) return;

            var pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.AssetID, id => id, (up, id) => up)
                .Select(p => p.ObjectID).ToList();

            if (pObjectIDList == null || pObjectIDList.Count < 1) return;

            if (bRemove)
            {
                await LayerWrapper.Select(pLayer, pObjectIDList, SelectionCombinationMethod.Subtract);
            }
            else
            {
                if (bClearFirst && EffectiveSelectionCombinationMethod() == SelectionCombinationMethod.New)
                {
                    btnClearSelection_Click(null, null);
                }
                await LayerWrapper.Select(pLayer, pObjectIDList, EffectiveSelectionCombinationMethod());
            }
        }

		/// <summary>
		/// Selects, or removes, junction-layer features whose water-model junction has a positive
		/// base demand. It works only from the water model, whatever network kind the registry
		/// reports.
		/// </summary>
		private async void AddAllDemandJunctionToSelection(bool bRemove)
		{
			AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
			if (pAssetReginfo == null) return;

			LayerMappingInfo pJunctionLayerInfo = pAssetReginfo.GetJunctionLayerMappingInfo();
			if (pJunctionLayerInfo == null) return;

			WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
			if (pModelInfo == null) return;

			string sIDField = pJunctionLayerInfo.IDField;
			if (string.IsNullOrEmpty(sIDField)) return;

			FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pJunctionLayerInfo.LayerName);
			if (pLayer == null) return;

			if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1) return;
			// Only a BaseDemand strictly above zero counts. Zero or negative demand leaves a
			// junction out.
			var pAssetIDList = pModelInfo.Junctions.Where(p => p.BaseDemand > 0).Select(x => x.AssetId).ToList();

			if (pAssetIDList == null || pAssetIDList.Count < 1) return;

			var pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
			if (pAssetSelection == null || pAssetSelection.Count < 1) return;

			var pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.AssetID, id => id, (up, id) => up)
				.Select(p => p.ObjectID).ToList();

			if (pObjectIDList == null || pObjectIDList.Count < 1) return;
			if (bRemove)
			{
				await LayerWrapper.Select(pLayer, pObjectIDList, SelectionCombinationMethod.Subtract);
			}
			else
			{
				// Unlike the digital-twin overloads, this single-layer method has no shared flag.
				// It always clears in New mode before selecting.
				if (EffectiveSelectionCombinationMethod() == SelectionCombinationMethod.New)
				{
					btnClearSelection_Click(null, null);
				}
				await LayerWrapper.Select(pLayer, pObjectIDList, EffectiveSelectionCombinationMethod());
			}
		}

		/// <summary>
		/// Selects, or removes, junction-layer features that carry a surge tank in the surge model
		/// linked to the water model. The surge model is looked up by the name stored on the model.
		/// </summary>
		private async void AddAllSPDJunctionToSelection(bool bRemove)
		{
			AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
			if (pAssetReginfo == null) return;

			LayerMappingInfo pJunctionLayerInfo = pAssetReginfo.GetJunctionLayerMappingInfo();
			if (pJunctionLayerInfo == null) return;

			string sIDField = pJunctionLayerInfo.IDField;
			if (string.IsNullOrEmpty(sIDField)) return;

			WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
			if (pModelInfo == null) return;

			// Each of the three precondition failures below shows a warning to the user and stops:
			// no surge model name, no surge model found for that name, or no surge tanks. The
			// later empty results return silently.
			if(string.IsNullOrEmpty(pModelInfo.SurgeModel))
			{
				ServiceModule.ShowMsg($"The digital twin is not associated with any surge data.", MessageCategory.Warning);
				return;
			}
			SurgeModelInfo pSurgeModel = AssetService.GetInstance().GetSurgeModelInfo(pModelInfo.SurgeModel);
			if (pSurgeModel == null)
			{
				ServiceModule.ShowMsg($"Surge model {pModelInfo.SurgeModel} is empty.", MessageCategory.Warning);
				return;
			}
			if (pSurgeModel.SurgeTanks == null || pSurgeModel.SurgeTanks.Count < 1)
			{
				ServiceModule.ShowMsg($"No surge protection devices are found in {pModelInfo.SurgeModel}.", MessageCategory.Warning);
				return;
			}


			FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pJunctionLayerInfo.LayerName);
			if (pLayer == null) return;

			List<string> pAssetIDList = new List<string>();
			// Tanks with an empty AssetID cannot be matched to a feature, so they are skipped
			// rather than added as blank keys.
			foreach (SurgeTank pItem in pSurgeModel.SurgeTanks)
			{
				if (string.IsNullOrEmpty(pItem.AssetID)) continue;
				pAssetIDList.Add(pItem.AssetID);
			}

			if (pAssetIDList == null || pAssetIDList.Count < 1) return;

			// Surge tank IDs are matched against the junction layer's ID field, so a tank only
			// appears if its AssetID equals a junction's ID value.
			var pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
			if (pAssetSelection == null || pAssetSelection.Count < 1) return;

			var pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.AssetID, id => id, (up, id) => up)
				.Select(p => p.ObjectID).ToList();

			if (pObjectIDList == null || pObjectIDList.Count < 1) return;
			if (bRemove)
			{
				await LayerWrapper.Select(pLayer, pObjectIDList, SelectionCombinationMethod.Subtract);
			}
			else
			{
				if (EffectiveSelectionCombinationMethod() == SelectionCombinationMethod.New)
				{
					btnClearSelection_Click(null, null);
				}
				await LayerWrapper.Select(pLayer, pObjectIDList, EffectiveSelectionCombinationMethod());
			}
		}

		/// <summary>
		/// Selects, or removes, junctions reported by ModelWrapper.GetMoreThan2ConnectJunctionList
		/// for the active network kind.
		/// </summary>
		private async void AddAllMoreThan2ConnectJunctionToSelection(bool bRemove)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return;

            LayerMappingInfo pJunctionLayerInfo = pAssetReginfo.GetJunctionLayerMappingInfo();
            if (pJunctionLayerInfo == null) return;

            // This branch only checks that the relevant model exists and has junctions. The model
            // object itself is not used further. The ID list comes from ModelWrapper.
            if(pAssetReginfo.IsWater())
            { 
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null) return;
                if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1) return;
            } 
            else 
            {
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null) return;
                if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1) return;
            }

            string sIDField = pJunctionLayerInfo.IDField;
            if (string.IsNullOrEmpty(sIDField)) return;

            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pJunctionLayerInfo.LayerName);
            if (pLayer == null) return;

            // IsWater tells ModelWrapper which model to analyse, so it must agree with the model
            // checked above.
            List<string> pAssetIDList = ModelWrapper.GetMoreThan2ConnectJunctionList(pAssetReginfo.IsWater());
            if (pAssetIDList == null || pAssetIDList.Count < 1) return;

            var pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
            if (pAssetSelection == null || pAssetSelection.Count < 1) return;

            var pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.AssetID, id => id, (up, id) => up)
                .Select(p => p.ObjectID).ToList();

            if (pObjectIDList == null || pObjectIDList.Count < 1) return;
            if (bRemove)
            {
                await LayerWrapper.Select(pLayer, pObjectIDList, SelectionCombinationMethod.Subtract);
            }
            else
            {
                if (EffectiveSelectionCombinationMethod() == SelectionCombinationMethod.New)
                {
                    btnClearSelection_Click(null, null);
                }
                await LayerWrapper.Select(pLayer, pObjectIDList, EffectiveSelectionCombinationMethod());
            }
        }

        /// <summary>
        /// Selects, or removes, the dead-end nodes that ModelWrapper.GetDeadEndNodeList returns for
        /// the active network kind. They are matched only against the junction layer.
        /// </summary>
        private async void AddAllDeadEndJunctionToSelection(bool bRemove)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return;

            LayerMappingInfo pJunctionLayerInfo = pAssetReginfo.GetJunctionLayerMappingInfo();
            if (pJunctionLayerInfo == null) return;

            if(pAssetReginfo.IsWater())
            { 
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null) return;
                if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1) return;
            } 
            else 
            {
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null) return;
                if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1) return;
            }

            string sIDField = pJunctionLayerInfo.IDField;
            if (string.IsNullOrEmpty(sIDField)) return;

            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pJunctionLayerInfo.LayerName);
            if (pLayer == null) return;

            // Only IDs that also exist on the junction layer survive the join below. Other
            // returned node IDs are dropped.
            List<string> pAssetIDList = ModelWrapper.GetDeadEndNodeList(pAssetReginfo.IsWater());
            if (pAssetIDList == null || pAssetIDList.Count < 1) return;

            var pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
            if (pAssetSelection == null || pAssetSelection.Count < 1) return;

            var pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.AssetID, id => id, (up, id) => up)
                .Select(p => p.ObjectID).ToList();

            if (pObjectIDList == null || pObjectIDList.Count < 1) return;
            if (bRemove)
            {
                await LayerWrapper.Select(pLayer, pObjectIDList, SelectionCombinationMethod.Subtract);
            }
            else
            {
                if (EffectiveSelectionCombinationMethod() == SelectionCombinationMethod.New)
                {
                    btnClearSelection_Click(null, null);
                }
                await LayerWrapper.Select(pLayer, pObjectIDList, EffectiveSelectionCombinationMethod());
            }
        }

        /// <summary>
        /// Selects, or removes, pipe-layer features whose water-model pipe has CheckValve set. The
        /// water model is used even when the registry is for sewer.
        /// </summary>
        private async void AddAllCVPipeToSelection(bool bRemove)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return;

            LayerMappingInfo pPipeLayerInfo = pAssetReginfo.GetPipeLayerMappingInfo();
            if (pPipeLayerInfo == null) return;

            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return;

            if(pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1) return;

            string sIDField = pPipeLayerInfo.IDField;
            if (string.IsNullOrEmpty(sIDField)) return;

            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pPipeLayerInfo.LayerName);
            if (pLayer == null) return;

            // Only pipes with CheckValve true are kept. If no pipe has one, the method ends here
            // without touching the selection.
            List<string> pAssetIDList = pModelInfo.Pipes.Where(p => p.CheckValve).Select(p => p.AssetId).ToList();
            if (pAssetIDList == null || pAssetIDList.Count < 1) return;

            var pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
            if (pAssetSelection == null || pAssetSelection.Count < 1) return;

            var pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.AssetID, id => id, (up, id) => up)
                .Select(p => p.ObjectID).ToList();

            if (pObjectIDList == null || pObjectIDList.Count < 1) return;
            if (bRemove)
            {
                await LayerWrapper.Select(pLayer, pObjectIDList, SelectionCombinationMethod.Subtract);
            }
            else
            {
                // In New mode the whole selection is cleared first. After that the mode is read
                // again for the Select call.
                if (EffectiveSelectionCombinationMethod() == SelectionCombinationMethod.New)
                {
                    btnClearSelection_Click(null, null);
                }
                await LayerWrapper.Select(pLayer, pObjectIDList, EffectiveSelectionCombinationMethod());
            }
        }
    }
}
