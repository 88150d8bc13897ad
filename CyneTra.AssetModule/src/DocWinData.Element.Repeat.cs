/*
 * Selects map features that correspond to assets in the loaded hydraulic model: either every asset
 * of chosen kinds, or a filtered set of junctions (positive base demand, surge protection device
 * locations, more than two connections, dead ends). Each method gathers asset ID strings from the
 * water or SWMM model, asks LayerWrapper for the layer's object ID and ID field pairs, inner-joins
 * the two on the asset ID, and passes the matching object IDs to LayerWrapper.Select. Removal
 * always uses Subtract, while adding follows the map's current combination method and first calls
 * the clear-selection handler when that method is New. AddDigitalTwinSelection runs the per-type
 * method over many layers and uses m_bSkipSelectionClear so the clear happens once before the loop
 * rather than once per layer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using CyneTra.Core.Water.Surge;
using ArcGIS.Desktop.Mapping;

namespace CyneTra.AssetModule
{
    public partial class DocWinData
    {
        /// <summary>
        /// Set to true only by AddDigitalTwinSelection for the span of its layer loop; while it is
        /// true, AddAllAssetToSelection does not invoke the clear-selection handler itself, because
        /// the caller has already done so once for all layers.
        /// </summary>
        private bool m_bSkipSelectionClear = false;

        /// <summary>
        /// Adds to the selection, or with bRemove subtracts from it, every model asset whose
        /// layer's asset type matches nIDType; the asset registration decides whether the water or
        /// the SWMM model and mapping list are used. A layer is skipped when GetIDType returns zero
        /// or less, when the result shares no bit with nIDType, when the layer is not found in the
        /// map, or when no ID field is mapped. Example: a type value of 3 checked against an
        /// nIDType of 2 gives 3 &amp; 2 = 2, so that layer is processed; against 4 it gives 0 and
        /// is skipped.
        /// </summary>
        private void AddDigitalTwinSelection(AssetIDType nIDType, bool bRemove = false)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return;
            // Picked before the branch so that each branch iterates the mapping list matching the
            // network kind.
            LayerMappingInfo[] pLayerMappingInfos = pAssetReginfo.IsWater() ? pAssetReginfo.WaterMappingInfo : pAssetReginfo.SewerMappingInfo;
            if (pAssetReginfo.IsWater())
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                    return;
                // The clear happens once here, before any layer is processed, and only when adding
                // under the New method; a removal keeps the current selection so there is
                // something to subtract from.
                if (!bRemove && ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod == ArcGIS.Desktop.Mapping.SelectionCombinationMethod.New)
                    btnClearSelection_Click(null, null);
                // Raised before the loop and lowered after it. Each AddAllAssetToSelection call is
                // async void and reads the flag before its first await, so it sees true even
                // though the rest of that call may finish after the flag is reset.
                m_bSkipSelectionClear = true;
                foreach (var pLayerMappingInfo in pLayerMappingInfos)
                {
                    int nAssetTypeIDType = pAssetReginfo.GetIDType(pLayerMappingInfo.assetType);
                    if (nAssetTypeIDType <= 0)
                        continue;
                    if ((nAssetTypeIDType & (int)nIDType) <= 0)
                        continue;
                    FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pLayerMappingInfo.LayerName);
                    if (pLayer == null)
                        continue;
                    if (string.IsNullOrEmpty(pLayerMappingInfo.IDField))
                        continue;
                    // Not awaited: the loop moves on to the next layer while the queries and
                    // selections for earlier layers may still be running.
                    AddAllAssetToSelection(pModelInfo, pLayerMappingInfo.assetType, pLayer, pLayerMappingInfo.IDField, bRemove);
                }
            }
            else
            {
                // The SWMM branch mirrors the water branch; it differs only in the model object,
                // and so in which overload of AddAllAssetToSelection runs.
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                    return;
                if (!bRemove && ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod == ArcGIS.Desktop.Mapping.SelectionCombinationMethod.New)
                    btnClearSelection_Click(null, null);
                m_bSkipSelectionClear = true;
                foreach (var pLayerMappingInfo in pLayerMappingInfos)
                {
                    int nAssetTypeIDType = pAssetReginfo.GetIDType(pLayerMappingInfo.assetType);
                    if (nAssetTypeIDType <= 0)
                        continue;
                    if ((nAssetTypeIDType & (int)nIDType) <= 0)
                        continue;
                    FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pLayerMappingInfo.LayerName);
                    if (pLayer == null)
                        continue;
                    if (string.IsNullOrEmpty(pLayerMappingInfo.IDField))
                        continue;
                    AddAllAssetToSelection(pModelInfo, pLayerMappingInfo.assetType, pLayer, pLayerMappingInfo.IDField, bRemove);
                }
            }
            // Reset here so that later calls of AddAllAssetToSelection go back to clearing the
            // selection themselves under the New method.
            m_bSkipSelectionClear = false;


        }

        /// <summary>
        /// Water overload. It maps nAssetType to one model collection (0 junctions, 1 tanks, 2
        /// reservoirs, 3 pumps, 4 valves, 5 pipes), collects their AssetId strings, and selects or
        /// subtracts the features whose ID field holds one of those strings. Any other code, an
        /// empty collection, or no matching feature makes it return without touching the selection.
        /// </summary>
        private async void AddAllAssetToSelection(WaterModelInfo pModelInfo, int nAssetType, FeatureLayer pLayer, string sIDField, bool bRemove)
        {
            // Captured synchronously on entry, before the first await, so the value
            // AddDigitalTwinSelection has set at call time governs this whole run.
            bool bClearFirst = !m_bSkipSelectionClear;
            List<string> pAssetIDList = null;
            switch (nAssetType)
            {
                case 0://NodeType.junction
                    if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
                        return;
                    pAssetIDList = pModelInfo.Junctions.Select(p => p.AssetId).ToList();
                    break;
                case 1://NodeType.tank:
                    if (pModelInfo.Tanks == null || pModelInfo.Tanks.Count < 1)
                        return;
                    pAssetIDList = pModelInfo.Tanks.Select(p => p.AssetId).ToList();
                    break;
                case 2://NodeType.reservoir                        
                    if (pModelInfo.Reservoirs == null || pModelInfo.Reservoirs.Count < 1)
                        return;
                    pAssetIDList = pModelInfo.Reservoirs.Select(p => p.AssetId).ToList();
                    break;
                case 3://LinkType.pump
                    if (pModelInfo.Pumps == null || pModelInfo.Pumps.Count < 1)
                        return;
                    pAssetIDList = pModelInfo.Pumps.Select(p => p.AssetId).ToList();
                    break;
                case 4://LinkType.valve:
                    if (pModelInfo.Valves == null || pModelInfo.Valves.Count < 1)
                        return;
                    pAssetIDList = pModelInfo.Valves.Select(p => p.AssetId).ToList();
                    break;
                case 5://LinkType.pipe
                    if (pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
                        return;
                    pAssetIDList = pModelInfo.Pipes.Select(p => p.AssetId).ToList();
                    break;
            }
            if (pAssetIDList == null || pAssetIDList.Count < 1)
                return;
            // Returns pairs of object ID and ID field value for the layer. The join below keys on
            // the string with default equality, so IDs must match exactly, including case.
            List<(long, string)> pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
            if (pAssetSelection == null || pAssetSelection.Count < 1)
                return;
            // The inner join keeps only features whose ID field value appears in the model list
            // and projects their object IDs. Example: pairs (10,"J1"), (11,"J2"), (12,"J3") joined
            // with ["J2","J3","X"] give [11,12], and "X" drops out because no feature has it. A
            // repeated asset ID in the model list makes the same object ID appear once per repeat.
            List<long> pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.Item2, id => id, (up, id) => up).Select(p => p.Item1).ToList();
            if (pObjectIDList == null || pObjectIDList.Count < 1)
                return;

            if (bRemove)
            {
                // Subtract is used whatever the map's combination method is, so a removal never
                // replaces or extends the selection.
                await CyneTra.Application.LayerWrapper.Select(pLayer, pObjectIDList, ArcGIS.Desktop.Mapping.SelectionCombinationMethod.Subtract);
            }
            else
            {
                // Clears only when not inside AddDigitalTwinSelection's loop and the combination
                // method is New; other methods go straight to Select and combine with whatever is
                // already selected.
                if (bClearFirst && ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod == ArcGIS.Desktop.Mapping.SelectionCombinationMethod.New)
                {
                    btnClearSelection_Click(null, null);
                }
                await CyneTra.Application.LayerWrapper.Select(pLayer, pObjectIDList, ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod);
            }
        }

        /// <summary>
        /// SWMM overload with the same flow as the water one. Codes 0 to 10 pick junctions,
        /// outfalls, dividers, storages, pumps, orifices, weirs, outlets, conduits, subcatchments
        /// and raingages, in that order. Unlisted codes leave the list null, so the method returns
        /// early.
        /// </summary>
        private async void AddAllAssetToSelection(SWMMModelInfo pModelInfo, int nAssetType, FeatureLayer pLayer, string sIDField, bool bRemove)
        {
            bool bClearFirst = !m_bSkipSelectionClear;
            List<string> pAssetIDList = null;
            switch (nAssetType)
            {
                case 0://NodeType.junction
                    if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
                        return;
                    pAssetIDList = pModelInfo.Junctions.Select(p => p.AssetId).ToList();
                    break;
                case 1:
                    if (pModelInfo.Outfalls == null || pModelInfo.Outfalls.Count < 1)
                        return;
                    pAssetIDList = pModelInfo.Outfalls.Select(p => p.AssetId).ToList();
                    break;
                case 2:
                    if (pModelInfo.Dividers == null || pModelInfo.Dividers.Count < 1)
                        return;
                    pAssetIDList = pModelInfo.Dividers.Select(p => p.AssetId).ToList();
                    break;
                case 3:
                    if (pModelInfo.Storages == null || pModelInfo.Storages.Count < 1)
                        return;
                    pAssetIDList = pModelInfo.Storages.Select(p => p.AssetId).ToList();
                    break;
                case 4://LinkType.pump
                    if (pModelInfo.Pumps == null || pModelInfo.Pumps.Count < 1)
                        return;
                    pAssetIDList = pModelInfo.Pumps.Select(p => p.AssetId).ToList();
                    break;
                case 5:
                    if (pModelInfo.Orifices == null || pModelInfo.Orifices.Count < 1)
                        return;
                    pAssetIDList = pModelInfo.Orifices.Select(p => p.AssetId).ToList();
                    break;
                case 6:
                    if (pModelInfo.Weirs == null || pModelInfo.Weirs.Count < 1)
                        return;
                    pAssetIDList = pModelInfo.Weirs.Select(p => p.AssetId).ToList();
                    break;

                case 7:
                    if (pModelInfo.Outlets == null || pModelInfo.Outlets.Count < 1)
                        return;
                    pAssetIDList = pModelInfo.Outlets.Select(p => p.AssetId).ToList();
                    break;

                case 8:
                    if (pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
                        return;
                    pAssetIDList = pModelInfo.Conduits.Select(p => p.AssetId).ToList();
                    break;

                case 9:
                    if (pModelInfo.Subcatchments == null || pModelInfo.Subcatchments.Count < 1)
                        return;
                    pAssetIDList = pModelInfo.Subcatchments.Select(p => p.AssetId).ToList();
                    break;
                case 10:
                    if (pModelInfo.Raingages == null || pModelInfo.Raingages.Count < 1)
                        return;
                    pAssetIDList = pModelInfo.Raingages.Select(p => p.AssetId).ToList();
                    break;
            }
            if (pAssetIDList == null || pAssetIDList.Count < 1)
                return;
            List<(long, string)> pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
            if (pAssetSelection == null || pAssetSelection.Count < 1)
                return;
            // Same inner join as in the water overload: it yields the object IDs of features whose
            // ID field value is an AssetId from the chosen SWMM collection.
            List<long> pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.Item2, id => id, (up, id) => up).Select(p => p.Item1).ToList();
            if (pObjectIDList == null || pObjectIDList.Count < 1)
                return;

            if (bRemove)
            {
                await CyneTra.Application.LayerWrapper.Select(pLayer, pObjectIDList, ArcGIS.Desktop.Mapping.SelectionCombinationMethod.Subtract);
            }
            else
            {
                if (bClearFirst && ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod == ArcGIS.Desktop.Mapping.SelectionCombinationMethod.New)
                {
                    btnClearSelection_Click(null, null);
                }
                await CyneTra.Application.LayerWrapper.Select(pLayer, pObjectIDList, ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod);
            }
        }

        /// <summary>
        /// Selects or subtracts water model junctions with BaseDemand above zero on the layer
        /// mapped as the junction layer; junctions with zero or negative base demand are left out.
        /// It reads only the water model, does not check the network kind, and does not consult the
        /// skip flag, so under the New method it always clears first.
        /// </summary>
        private async void AddAllDemandJunctionToSelection(bool bRemove)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return;
            LayerMappingInfo pJunctionLayerInfo = pAssetReginfo.GetJunctionLayerMappingInfo();
            if (pJunctionLayerInfo == null)
                return;
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
                return;
            string sIDField = pJunctionLayerInfo.IDField;
            if (string.IsNullOrEmpty(sIDField))
                return;
            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pJunctionLayerInfo.LayerName);
            if (pLayer == null)
                return;
            if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
                return;
            // Example: junctions with base demands 0, 1.5 and 2 yield the AssetIds of the last two
            // only.
            List<string> pAssetIDList = pModelInfo.Junctions.Where(p => p.BaseDemand > 0).Select(x => x.AssetId).ToList();
            if (pAssetIDList == null || pAssetIDList.Count < 1)
                return;
            List<(long, string)> pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
            if (pAssetSelection == null || pAssetSelection.Count < 1)
                return;
            List<long> pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.Item2, id => id, (up, id) => up).Select(p => p.Item1).ToList();
            if (pObjectIDList == null || pObjectIDList.Count < 1)
                return;

            if (bRemove)
            {
                await CyneTra.Application.LayerWrapper.Select(pLayer, pObjectIDList, ArcGIS.Desktop.Mapping.SelectionCombinationMethod.Subtract);
            }
            else
            {
                if (ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod == ArcGIS.Desktop.Mapping.SelectionCombinationMethod.New)
                {
                    btnClearSelection_Click(null, null);
                }
                await CyneTra.Application.LayerWrapper.Select(pLayer, pObjectIDList, ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod);
            }
        }

        /// <summary>
        /// Selects or subtracts the junctions that host surge protection devices, taken from the
        /// surge model named on the water model. A missing surge association, an unknown surge
        /// model, or a surge model with no surge tanks each shows a warning and stops; the other
        /// early returns are silent.
        /// </summary>
        private async void AddAllSPDJunctionToSelection(bool bRemove)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return;
            LayerMappingInfo pJunctionLayerInfo = pAssetReginfo.GetJunctionLayerMappingInfo();
            if (pJunctionLayerInfo == null)
                return;
            string sIDField = pJunctionLayerInfo.IDField;
            if (string.IsNullOrEmpty(sIDField))
                return;
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
                return;
            if (string.IsNullOrEmpty(pModelInfo.SurgeModel))
            {
                ServiceModule.ShowMsg("The digital twin is not associated with any surge data.", MessageCategory.Warning);
                return;
            }
            // Looked up by name through AssetService; a null result is reported to the user as an
            // empty surge model.
            SurgeModelInfo pSurgeModel = AssetService.GetInstance().GetSurgeModelInfo(pModelInfo.SurgeModel);
            if (pSurgeModel == null)
            {
                ServiceModule.ShowMsg("Surge model " + pModelInfo.SurgeModel + " is empty.", MessageCategory.Warning);
                return;
            }
            if (pSurgeModel.SurgeTanks == null || pSurgeModel.SurgeTanks.Count < 1)
            {
                ServiceModule.ShowMsg("No surge protection devices are found in " + pModelInfo.SurgeModel + ".", MessageCategory.Warning);
                return;
            }
            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pJunctionLayerInfo.LayerName);
            if (pLayer == null)
                return;
            List<string> pAssetIDList = new List<string>();
            // Surge tanks with no AssetID are skipped. A model whose tanks all lack IDs therefore
            // leaves the list empty, and the method returns below without a message.
            foreach (SurgeTank pSurgeTank in pSurgeModel.SurgeTanks)
            {
                if (string.IsNullOrEmpty(pSurgeTank.AssetID))
                    continue;
                pAssetIDList.Add(pSurgeTank.AssetID);
            }
            if (pAssetIDList == null || pAssetIDList.Count < 1)
                return;
            List<(long, string)> pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
            if (pAssetSelection == null || pAssetSelection.Count < 1)
                return;
            // Surge tank AssetIDs are matched against the junction layer's ID field, so only tanks
            // whose ID equals a junction feature's ID select anything.
            List<long> pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.Item2, id => id, (up, id) => up).Select(p => p.Item1).ToList();
            if (pObjectIDList == null || pObjectIDList.Count < 1)
                return;

            if (bRemove)
            {
                await CyneTra.Application.LayerWrapper.Select(pLayer, pObjectIDList, ArcGIS.Desktop.Mapping.SelectionCombinationMethod.Subtract);
            }
            else
            {
                if (ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod == ArcGIS.Desktop.Mapping.SelectionCombinationMethod.New)
                {
                    btnClearSelection_Click(null, null);
                }
                await CyneTra.Application.LayerWrapper.Select(pLayer, pObjectIDList, ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod);
            }
        }

        /// <summary>
        /// Selects or subtracts the junctions reported by
        /// ModelWrapper.GetMoreThan2ConnectJunctionList for the current network kind. The model
        /// lookups in the branch only confirm that a model with junctions is loaded; the IDs
        /// themselves come from ModelWrapper.
        /// </summary>
        private async void AddAllMoreThan2ConnectJunctionToSelection(bool bRemove)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return;
            LayerMappingInfo pJunctionLayerInfo = pAssetReginfo.GetJunctionLayerMappingInfo();
            if (pJunctionLayerInfo == null)
                return;
            if (pAssetReginfo.IsWater())
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                    return;
                if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
                    return;
            }
            else
            {
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                    return;
                if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
                    return;
            }
            string sIDField = pJunctionLayerInfo.IDField;
            if (string.IsNullOrEmpty(sIDField))
                return;
            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pJunctionLayerInfo.LayerName);
            if (pLayer == null)
                return;

            // The boolean tells ModelWrapper whether to read the water or the SWMM model, matching
            // the branch checked above.
            List<string> pAssetIDList = ModelWrapper.GetMoreThan2ConnectJunctionList(pAssetReginfo.IsWater());
            if (pAssetIDList == null || pAssetIDList.Count < 1)
                return;
            List<(long, string)> pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
            if (pAssetSelection == null || pAssetSelection.Count < 1)
                return;
            List<long> pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.Item2, id => id, (up, id) => up).Select(p => p.Item1).ToList();
            if (pObjectIDList == null || pObjectIDList.Count < 1)
                return;

            if (bRemove)
            {
                await CyneTra.Application.LayerWrapper.Select(pLayer, pObjectIDList, ArcGIS.Desktop.Mapping.SelectionCombinationMethod.Subtract);
            }
            else
            {
                if (ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod == ArcGIS.Desktop.Mapping.SelectionCombinationMethod.New)
                {
                    btnClearSelection_Click(null, null);
                }
                await CyneTra.Application.LayerWrapper.Select(pLayer, pObjectIDList, ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod);
            }
        }

        /// <summary>
        /// Same structure as the more-than-two-connections method, but the ID list comes from
        /// ModelWrapper.GetDeadEndNodeList. The list is still matched only against the junction
        /// layer, so a returned node ID with no junction feature is dropped by the join.
        /// </summary>
        private async void AddAllDeadEndJunctionToSelection(bool bRemove)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return;
            LayerMappingInfo pJunctionLayerInfo = pAssetReginfo.GetJunctionLayerMappingInfo();
            if (pJunctionLayerInfo == null)
                return;
            if (pAssetReginfo.IsWater())
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                    return;
                if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
                    return;
            }
            else
            {
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                    return;
                if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
                    return;
            }
            string sIDField = pJunctionLayerInfo.IDField;
            if (string.IsNullOrEmpty(sIDField))
                return;
            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(pJunctionLayerInfo.LayerName);
            if (pLayer == null)
                return;
            // Called with the same network-kind flag as the model check above, so the dead-end
            // list and the loaded model come from the same network.
            List<string> pAssetIDList = ModelWrapper.GetDeadEndNodeList(pAssetReginfo.IsWater());
            if (pAssetIDList == null || pAssetIDList.Count < 1)
                return;
            List<(long, string)> pAssetSelection = await LayerWrapper.GetAssetSelectionList(pLayer, sIDField, true);
            if (pAssetSelection == null || pAssetSelection.Count < 1)
                return;
            List<long> pObjectIDList = pAssetSelection.Join(pAssetIDList, up => up.Item2, id => id, (up, id) => up).Select(p => p.Item1).ToList();
            if (pObjectIDList == null || pObjectIDList.Count < 1)
                return;

            if (bRemove)
            {
                await CyneTra.Application.LayerWrapper.Select(pLayer, pObjectIDList, ArcGIS.Desktop.Mapping.SelectionCombinationMethod.Subtract);
            }
            else
            {
                if (ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod == ArcGIS.Desktop.Mapping.SelectionCombinationMethod.New)
                {
                    btnClearSelection_Click(null, null);
                }
                await CyneTra.Application.LayerWrapper.Select(pLayer, pObjectIDList, ArcGIS.Desktop.Mapping.SelectionEnvironment.CombinationMethod);
            }
        }
    }
}
