/*
 * Mirrors the map selection of the active asset's layer into the model property grid, returns the
 * active subcatchment's area, and runs a pipe isolation trace whose results become new map
 * selections. The object shown in propertyGridGeneral is the shared source: GetActiveAsset reads a
 * layer name from its first property and an asset ID from the layer's mapped ID field.
 * ApplySelection uses that asset type to read the IDs selected on the matching feature layer,
 * joins them with the model elements of the same type, and shows the matches in propertyGridModel.
 * btnIsolation_Click reads the same grid object, requires a water registry and the pipe layer, and
 * runs IsolatePipeAsync inside QueuedTask.Run. Each step that finds missing data returns early and
 * leaves the grids and selections unchanged.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.Diagram.Core;
using DevExpress.XtraDiagram.Utils;
using DevExpress.XtraPrinting;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Model;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using TelraTec.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Forms;
using static TelraTec.Model.UDM;


namespace CyneTra.AssetModule
{
    public partial class DocWinProperty : System.Windows.Forms.UserControl
    {
        #region SelectionChanged handler for tab-connected

        /// <summary>
        /// Fills propertyGridModel with the model elements whose AssetId matches an ID selected on
        /// the active asset's layer. Every guard failure returns without touching the grid, so the
        /// grid keeps whatever it showed before.
        /// </summary>
        async void ApplySelection()
        {
            // The singleton is checked before its AssetRegInfo is read. Later lines call
            // GetInstance again and rely on this check.
            if (CyneTra.Application.AssetService.GetInstance() == null) return;
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            int nAssetType = -1;
            string sAssetID = "";
            // Only the asset type is used below, but GetActiveAsset also needs a non-empty ID. A
            // grid object without an ID therefore stops the method here.
            if (!GetActiveAsset(out nAssetType, out sAssetID)) return;

            FeatureLayer pFeatureLayer = AssetModule.GetAssetLayer(nAssetType);
            // This attribute's values on the selected features are the strings compared with each
            // model element's AssetId.
            string sIDField = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(nAssetType).IDField;
            if (pFeatureLayer == null || string.IsNullOrEmpty(sIDField)) return;

            // Returns the sIDField values of the features currently selected on the layer.
            List<string> pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);

            // An empty selection leaves the previous model objects in the grid rather than
            // clearing it.
            if (pSelectionFilter == null || pSelectionFilter.Count < 1) return;

            // The registry decides which model and which enum apply. The same integer in
            // nAssetType is cast to WaterAssetType here and to SewerAssetType in the else branch.
            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null) return;
                // Each case inner-joins the model list with the selected IDs using default string
                // equality, which is case-sensitive. Join keeps the order of the model list. For
                // example, Junctions with AssetIds A, B, C and a selection of [C, A] gives [A, C].
                // An ID selected twice, or two elements sharing an AssetId, yields duplicate
                // entries. Asset types with no case leave the grid unchanged.
                switch ((WaterAssetType)nAssetType)
                {
                    case WaterAssetType.JUNCTION:
                        if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
                        {
                            // The name is fully qualified because both the Water and SWMM
                            // namespaces imported above define Junction.
                            CyneTra.Core.Water.Junction[] pArray = pModelInfo.Junctions.Join(pSelectionFilter,
                                                                            up => up.AssetId,
                                                                            id => id,
                                                                            (up, id) => up).ToArray();
                            // When no model element matches, the assignment is skipped and the
                            // grid keeps its previous objects.
                            if (pArray != null && pArray.Length > 0) propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case WaterAssetType.TANK:
                        if (pModelInfo.Tanks != null && pModelInfo.Tanks.Count > 0)
                        {
                            Tank[] pArray = pModelInfo.Tanks.Join(pSelectionFilter,
                                                                            up => up.AssetId,
                                                                            id => id,
                                                                            (up, id) => up).ToArray();
                            if (pArray != null && pArray.Length > 0) propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case WaterAssetType.RESERVOIR:
                        if (pModelInfo.Reservoirs != null && pModelInfo.Reservoirs.Count > 0)
                        {
                            Reservoir[] pArray = pModelInfo.Reservoirs.Join(pSelectionFilter,
                                                                            up => up.AssetId,
                                                                            id => id,
                                                                            (up, id) => up).ToArray();
                            if (pArray != null && pArray.Length > 0) propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case WaterAssetType.PUMP:
                        if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
                        {
                            CyneTra.Core.Water.Pump[] pArray = pModelInfo.Pumps.Join(pSelectionFilter,
                                                                            up => up.AssetId,
                                                                            id => id,
                                                                            (up, id) => up).ToArray();
                            if (pArray != null && pArray.Length > 0) propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case WaterAssetType.VALVE:
                        if (pModelInfo.Valves != null && pModelInfo.Valves.Count > 0)
                        {
                            Valve[] pArray = pModelInfo.Valves.Join(pSelectionFilter,
                                                                            up => up.AssetId,
                                                                            id => id,
                                                                            (up, id) => up).ToArray();
                            if (pArray != null && pArray.Length > 0) propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case WaterAssetType.PIPE:
                        if (pModelInfo.Pipes != null && pModelInfo.Pipes.Count > 0)
                        {
                            Pipe[] pArray = pModelInfo.Pipes.Join(pSelectionFilter,
                                                                            up => up.AssetId,
                                                                            id => id,
                                                                            (up, id) => up).ToArray();
                            if (pArray != null && pArray.Length > 0) propertyGridModel.SelectedObjects = pArray;
                        }
                        break;
                }
            }
            else
            {
                // The sewer branch reads the separate SWMM model. A null SWMM model stops here
                // even when a water model is loaded.
                SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null) return;

                // Same join-and-assign pattern as the water branch, over the SWMM collections.
                // Enum member names are used as they stand.
                switch ((SewerAssetType)nAssetType)
                {
                    case SewerAssetType.SEWER_JUNCTION:
                        if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
                        {
                            CyneTra.Core.SWMM.Junction[] pArray = pModelInfo.Junctions.Join(pSelectionFilter,
                                                                            up => up.AssetId,
                                                                            id => id,
                                                                            (up, id) => up).ToArray();
                            if (pArray != null && pArray.Length > 0) propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case SewerAssetType.OUTFALL:
                        if (pModelInfo.Outfalls != null && pModelInfo.Outfalls.Count > 0)
                        {
                            Outfall[] pArray = pModelInfo.Outfalls.Join(pSelectionFilter,
                                                                            up => up.AssetId,
                                                                            id => id,
                                                                            (up, id) => up).ToArray();
                            if (pArray != null && pArray.Length > 0) propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case SewerAssetType.DIVIDER:
                        if (pModelInfo.Dividers != null && pModelInfo.Dividers.Count > 0)
                        {
                            Divider[] pArray = pModelInfo.Dividers.Join(pSelectionFilter,
                                                                            up => up.AssetId,
                                                                            id => id,
                                                                            (up, id) => up).ToArray();
                            if (pArray != null && pArray.Length > 0) propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case SewerAssetType.STORAGE:
                        if (pModelInfo.Storages != null && pModelInfo.Storages.Count > 0)
                        {
                            Storage[] pArray = pModelInfo.Storages.Join(pSelectionFilter,
                                                                            up => up.AssetId,
                                                                            id => id,
                                                                            (up, id) => up).ToArray();
                            if (pArray != null && pArray.Length > 0) propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case SewerAssetType.PUMP:
                        if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
                        {
                            CyneTra.Core.SWMM.Pump[] pArray = pModelInfo.Pumps.Join(pSelectionFilter,
                                                                            up => up.AssetId,
                                                                            id => id,
                                                                            (up, id) => up).ToArray();
                            if (pArray != null && pArray.Length > 0) propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    // This case lists the Orifices collection under the SewerAssetType.ORIFACE
                    // member.
                    case SewerAssetType.ORIFACE:
                        if (pModelInfo.Orifices != null && pModelInfo.Orifices.Count > 0)
                        {
                            Orifice[] pArray = pModelInfo.Orifices.Join(pSelectionFilter,
                                                                            up => up.AssetId,
                                                                            id => id,
                                                                            (up, id) => up).ToArray();
                            if (pArray != null && pArray.Length > 0) propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case SewerAssetType.WEIR:
                        if (pModelInfo.Weirs != null && pModelInfo.Weirs.Count > 0)
                        {
                            Weir[] pArray = pModelInfo.Weirs.Join(pSelectionFilter,
                                                                            up => up.AssetId,
                                                                            id => id,
                                                                            (up, id) => up).ToArray();
                            if (pArray != null && pArray.Length > 0) propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case SewerAssetType.OUTLET:
                        if (pModelInfo.Outlets != null && pModelInfo.Outlets.Count > 0)
                        {
                            Outlet[] pArray = pModelInfo.Outlets.Join(pSelectionFilter,
                                                                            up => up.AssetId,
                                                                            id => id,
                                                                            (up, id) => up).ToArray();
                            if (pArray != null && pArray.Length > 0) propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case SewerAssetType.CONDUIT:
                        if (pModelInfo.Conduits != null && pModelInfo.Conduits.Count > 0)
                        {
                            Conduit[] pArray = pModelInfo.Conduits.Join(pSelectionFilter,
                                                                            up => up.AssetId,
                                                                            id => id,
                                                                            (up, id) => up).ToArray();
                            if (pArray != null && pArray.Length > 0) propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    // This case lists the Subcatchments collection under the
                    // SewerAssetType.SUBCACHMENT member.
                    case SewerAssetType.SUBCACHMENT:
                        if (pModelInfo.Subcatchments != null && pModelInfo.Subcatchments.Count > 0)
                        {
                            Subcatchment[] pArray = pModelInfo.Subcatchments.Join(pSelectionFilter,
                                                                            up => up.AssetId,
                                                                            id => id,
                                                                            (up, id) => up).ToArray();
                            if (pArray != null && pArray.Length > 0) propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case SewerAssetType.RAINGAGE:
                        if (pModelInfo.Raingages != null && pModelInfo.Raingages.Count > 0)
                        {
                            Raingage[] pArray = pModelInfo.Raingages.Join(pSelectionFilter,
                                                                            up => up.AssetId,
                                                                            id => id,
                                                                            (up, id) => up).ToArray();
                            if (pArray != null && pArray.Length > 0) propertyGridModel.SelectedObjects = pArray;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the active subcatchment's Area multiplied by a factor chosen from its FlowUnit.
        /// It returns 0 for a water registry, for a non-subcatchment asset, or when any lookup
        /// fails, so callers cannot tell a real zero area from a failure.
        /// </summary>
        public double GetSubcatchmentArea()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;

            if (pRegInfo == null) return 0;
            if (pRegInfo.IsWater()) return 0;

            int nAssetType = -1;
            string sAssetID = "";
            if (!GetActiveAsset(out nAssetType, out sAssetID)) return 0;
            // The type check comes before the cast below, so only subcatchment assets reach it.
            if (nAssetType != (int)SewerAssetType.SUBCACHMENT) return 0;

            // The explicit cast throws if the parameterless overload returns some other type. A
            // null result passes through the cast and is caught by the next check.
            Subcatchment pSubcatchment = (Subcatchment)GetActiveAsset();
            if (pSubcatchment == null) return 0;

            // A FlowUnit of 0, 1 or 2 uses the factor 43560, and any other value uses 10000. For
            // example, an Area of 2.5 gives 108900 with FlowUnit 1 and 25000 with FlowUnit 3.
            if (pSubcatchment.FlowUnit < 3) return pSubcatchment.Area * 43560;
            else return pSubcatchment.Area * 10000;
        }

        /// <summary>
        /// Returns the zero-based index of the selected page in the tab control.
        /// </summary>
        public int GetActiveTab()
        {
            return tab.SelectedTabPageIndex;
        }

        /// <summary>
        /// Derives the asset type and ID from the general grid's object. Both out values are reset
        /// first, so most false returns leave -1 and "". The exception is an unregistered layer,
        /// which returns false with the negative type that the registry reported.
        /// </summary>
        public bool GetActiveAsset(out int nAssetType, out string sAssetId)
        {
            nAssetType = -1;
            sAssetId = "";

            if (propertyGridGeneral.SelectedObject == null) return false;
            // The is-check also rejects null, so only CustomClass instances reach the cast.
            if (!(propertyGridGeneral.SelectedObject is CustomClass)) return false;

            CustomClass pCustomClass = (CustomClass)propertyGridGeneral.SelectedObject;
            if (pCustomClass == null || pCustomClass.Count < 1) return false;
            // By convention the first property holds the layer name, and it must be a string for
            // the lookup below.
            if (!(pCustomClass[0].Value is string)) return false;

            string sLayer = (string)pCustomClass[0].Value;
            if (string.IsNullOrEmpty(sLayer)) return false;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            nAssetType = pRegInfo.GetAssetTypeByLayerName(sLayer);

            // A negative type means the layer name is not registered. Checking it first keeps
            // LayerMappingInfo from being called with an invalid type.
            if (nAssetType < 0) return false;
            // GetAssetID reads the value of the property named by the layer's mapped ID field. An
            // empty result makes the whole call fail.
            sAssetId = GetAssetID(pCustomClass, pRegInfo.LayerMappingInfo(nAssetType).IDField);
            if (string.IsNullOrEmpty(sAssetId)) return false;

            return true;
        }

        #endregion

        /// <summary>
        /// Traces the isolation area of the pipe shown in the general grid and replaces the
        /// selections on the pipe, valve and customer layers with the results. The grid is parsed
        /// the same way as in GetActiveAsset, with extra water and pipe-layer checks.
        /// </summary>
        private async void btnIsolation_Click(object sender, EventArgs e)
        {
            if (propertyGridGeneral.SelectedObject == null) return;
            if (!(propertyGridGeneral.SelectedObject is CustomClass)) return;
            CustomClass pCustomClass = (CustomClass)propertyGridGeneral.SelectedObject;
            if (pCustomClass == null || pCustomClass.Count < 1) return;
            if (!(pCustomClass[0].Value is string)) return;

            string sLayer = (string)pCustomClass[0].Value;
            if (string.IsNullOrEmpty(sLayer)) return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // Only these two refusals show a message. Every other guard in this handler returns
            // silently.
            if (!pRegInfo.IsWater())
            {
                ServiceModule.ShowMsg("Isolation only applies to the water application.", MessageCategory.NOTI, null);
                return;
            }
            // The layer name must exactly equal the registered pipe layer name, using
            // case-sensitive comparison.
            if (sLayer != pRegInfo.GetPipeLayerMappingInfo().LayerName)
            {
                ServiceModule.ShowMsg("Isolation only applies to the pipe layer.", MessageCategory.NOTI, null);
                return;
            }

            // The pipe-specific ID field is used here rather than the generic layer mapping.
            string sAssetId = GetAssetID(pCustomClass, pRegInfo.GetPipeAssetIDField());
            if (string.IsNullOrEmpty(sAssetId)) return;

            FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(sLayer);
            if (pAssetLayer == null) return;

            // The object ID field name is passed into the trace together with the pipe layer.
            string sPipeObjectIDField = await LayerWrapper.GetObjectIDFieldAsync(pAssetLayer);
            if (string.IsNullOrEmpty(sPipeObjectIDField)) return;

            // Looks the pipe up by asset ID. A null result is reported to the user with the ID in
            // the message.
            Feature feature = await AssetModule.SelectAssetByID((int)WaterAssetType.PIPE, sAssetId);

            if (feature == null)
            {
                ServiceModule.ShowMsg("Could not locate pipe '" + sAssetId + "'.", MessageCategory.NOTI, null);
                return;
            }

            // The valve and customer layers are optional. Each stays null when it is not
            // configured or cannot be found, and the trace and the selection steps below receive
            // that null.
            FeatureLayer pValveLayer = null;
            if (!string.IsNullOrEmpty(pRegInfo.IsolationValveLayer))
            {
                pValveLayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationValveLayer);
            }

            FeatureLayer pCustomerayer = null;
            if (!string.IsNullOrEmpty(pRegInfo.IsolationCustomerLayer))
            {
                pCustomerayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationCustomerLayer);
            }

            // IsolatePipeAsync fills these lists with object IDs, which later become
            // QueryFilter.ObjectIDs for each layer.
            List<long> pPipeList = new List<long>();
            List<long> pValveList = new List<long>();
            List<long> pCustomerList = new List<long>();

            double dfIsolationCustomerSearchDistance = pRegInfo.IsolationCustomerSearchDistance;

            // The trace and the Layer.Select calls run inside QueuedTask.Run, the ArcGIS Pro
            // worker where layer queries and selections must execute. The outer await keeps the
            // handler alive until that work completes.
            await QueuedTask.Run(async () =>
            {
                var result = await IsolatePipeAsync(feature, sPipeObjectIDField, pAssetLayer, pValveLayer, pCustomerayer, pPipeList, pValveList, pCustomerList, 0, dfIsolationCustomerSearchDistance);

                // The selections change only when the trace reports success. On failure, every
                // layer keeps its current selection.
                if(result)
                {
                    if (pPipeList.Count > 0)
                    {
                        var pipeFilter = new QueryFilter { ObjectIDs = pPipeList };

                        // SelectionCombinationMethod.New replaces the existing selection on this
                        // layer. Each layer is handled on its own, so a layer whose list is empty
                        // keeps its old selection while the others change.
                        pAssetLayer.Select(pipeFilter, SelectionCombinationMethod.New);
                    }

                    // The valve selection also requires a non-null layer, because pValveLayer may
                    // be absent.
                    if((pValveLayer != null) && (pValveList.Count > 0))
                    {
                        var valveFilter = new QueryFilter { ObjectIDs = pValveList };

                        pValveLayer.Select(valveFilter, SelectionCombinationMethod.New);
                    }

                    // The customer selection is likewise skipped when the customer layer is
                    // missing or no customers were collected.
                    if ((pCustomerayer != null) && (pCustomerList.Count > 0))
                    {
                        var customerFilter = new QueryFilter { ObjectIDs = pCustomerList };

                        pCustomerayer.Select(customerFilter, SelectionCombinationMethod.New);
                    }
                }
            });
        }
    }
}
