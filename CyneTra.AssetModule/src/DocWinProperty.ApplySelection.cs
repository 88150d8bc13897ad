/*
 * Looks up model objects and runs network isolation for the asset shown in the general property
 * grid of the property window. GetActiveAsset is the shared entry point: it reads the layer name
 * from the first property of the CustomClass in propertyGridGeneral, resolves it to an asset type,
 * and reads that asset's ID. ApplySelection uses only the resolved type. It gathers the IDs
 * selected on that type's map layer, matches them against the water or SWMM model collections, and
 * shows the matches in propertyGridModel. GetSubcatchmentArea scales the active SWMM
 * subcatchment's area. btnIsolation_Click traces from a water pipe and selects the pipes, valves
 * and customers it finds.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraReports.UI;
using DevExpress.XtraTab;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraWizard;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using TelraTec.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    public partial class DocWinProperty : UserControl
    {
        /// <summary>
        /// Fills propertyGridModel with the model objects whose AssetId matches a selected feature
        /// on the active asset's layer. Every early return, and every case where nothing matches,
        /// leaves the grid showing whatever it held before, because the grid is only assigned when
        /// at least one object matches. The active asset ID is fetched but unused; only its type
        /// chooses the layer and the model collection.
        /// </summary>
        private async void ApplySelection()
        {
            // get the selection in the asset layer and if some features are selected
            // show the corresponding model information, otherwise show nothing

            
            if (AssetService.GetInstance() == null)
                return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;

            if (pRegInfo == null)
                return;

            int nAssetType = -1;
            string sAssetID = "";

            // find the active asset

            if (!GetActiveAsset(out nAssetType, out sAssetID))
                return;

            // The asset type alone picks both the feature layer and, through the layer mapping,
            // the field whose values are compared with model AssetIds.
            FeatureLayer pFeatureLayer = AssetModule.GetAssetLayer(nAssetType);

            string sField = AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(nAssetType).IDField;

            if (pFeatureLayer == null || string.IsNullOrEmpty(sField))
                return;

            // Returns the values of the ID field for the currently selected features on the layer;
            // awaited, so the rest of the method resumes after the map query completes.
            List<string> pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sField);

            if (pSelectionFilter == null || pSelectionFilter.Count < 1)
                return;


            // The registry decides which model is consulted, so the integer asset type is read as
            // a WaterAssetType here and as a SewerAssetType below; the same number means different
            // things in each branch.
            if (pRegInfo.IsWater() == true)
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;

                if (pModelInfo == null)
                    return;

                switch ((WaterAssetType)nAssetType)
                {
                    case WaterAssetType.waJunction:
                        if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
                        {
                            // Inner join on AssetId: the result follows the order of the model
                            // collection, objects with no selected ID are dropped, and an ID
                            // listed twice in the selection yields the same object twice. For
                            // example, Junctions J1, J2, J3 and selection [J3, J1] give [J1, J3].
                            CyneTra.Core.Water.Junction[] pArray = pModelInfo.Junctions.Join(pSelectionFilter, up => up.AssetId, id => id,
                                (up, id) => up).ToArray();

                            // ToArray returns an empty array rather than null when nothing
                            // matches, so the length test is what keeps the previous grid contents
                            // in that case.
                            if (pArray != null && pArray.Length > 0)
                                propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case WaterAssetType.waTank:
                        if (pModelInfo.Tanks != null && pModelInfo.Tanks.Count > 0)
                        {
                            CyneTra.Core.Water.Tank[] pArray = pModelInfo.Tanks.Join(pSelectionFilter, up => up.AssetId, id => id,
                                (up, id) => up).ToArray();

                            if (pArray != null && pArray.Length > 0)
                                propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case WaterAssetType.waReservoir:
                        if (pModelInfo.Reservoirs != null && pModelInfo.Reservoirs.Count > 0)
                        {
                            CyneTra.Core.Water.Reservoir[] pArray = pModelInfo.Reservoirs.Join(pSelectionFilter, up => up.AssetId, id => id,
                                (up, id) => up).ToArray();

                            if (pArray != null && pArray.Length > 0)
                                propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case WaterAssetType.waPump:
                        if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
                        {
                            CyneTra.Core.Water.Pump[] pArray = pModelInfo.Pumps.Join(pSelectionFilter, up => up.AssetId, id => id,
                                  (up, id) => up).ToArray();

                            if (pArray != null && pArray.Length > 0)
                                propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case WaterAssetType.waValve:
                        if (pModelInfo.Valves != null && pModelInfo.Valves.Count > 0)
                        {
                            CyneTra.Core.Water.Valve[] pArray = pModelInfo.Valves.Join(pSelectionFilter, up => up.AssetId, id => id,
                                (up, id) => up).ToArray();

                            if (pArray != null && pArray.Length > 0)
                                propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case WaterAssetType.waPipe:
                        if (pModelInfo.Pipes != null && pModelInfo.Pipes.Count > 0)
                        {
                            CyneTra.Core.Water.Pipe[] pArray = pModelInfo.Pipes.Join(pSelectionFilter, up => up.AssetId, id => id,
                                (up, id) => up).ToArray();

                            if (pArray != null && pArray.Length > 0)
                                propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    // Water asset types without a case here leave the model grid unchanged.
                    default:
                        break;

                }
            }
            else
            {
                // The sewer branch reads the SWMM model rather than the water ModelInfo; a missing
                // SWMM model ends the method without touching the grid.
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;

                if (pModelInfo == null)
                    return;

                // This switch has no default. Sewer types not listed, including Mesh, which
                // GetActiveAsset can return, fall through and leave the grid unchanged.
                switch ((SewerAssetType)nAssetType)
                {
                    case SewerAssetType.saJunction:

                        if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
                        {
                            // Same AssetId join as the water cases, using the SWMM Junction type,
                            // which is distinct from the water Junction despite the shared name.
                            CyneTra.Core.SWMM.Junction[] pArray = pModelInfo.Junctions.Join(pSelectionFilter, up => up.AssetId, id => id,
                                (up, id) => up).ToArray();

                            if (pArray != null && pArray.Length > 0)
                                propertyGridModel.SelectedObjects = pArray;
                        }

                        break;

                    case SewerAssetType.saOutfall:

                        if (pModelInfo.Outfalls != null && pModelInfo.Outfalls.Count > 0)
                        {
                            CyneTra.Core.SWMM.Outfall[] pArray = pModelInfo.Outfalls.Join(pSelectionFilter, up => up.AssetId, id => id,
                                (up, id) => up).ToArray();

                            if (pArray != null && pArray.Length > 0)
                                propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case SewerAssetType.saDivider:

                        if (pModelInfo.Dividers != null && pModelInfo.Dividers.Count > 0)
                        {
                            CyneTra.Core.SWMM.Divider[] pArray = pModelInfo.Dividers.Join(pSelectionFilter, up => up.AssetId, id => id,
                                (up, id) => up).ToArray();

                            if (pArray != null && pArray.Length > 0)
                                propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case SewerAssetType.saStorage:

                        if (pModelInfo.Storages != null && pModelInfo.Storages.Count > 0)
                        {
                            CyneTra.Core.SWMM.Storage[] pArray = pModelInfo.Storages.Join(pSelectionFilter, up => up.AssetId, id => id,
                                (up, id) => up).ToArray();

                            if (pArray != null && pArray.Length > 0)
                                propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case SewerAssetType.saPump:

                        if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
                        {
                            CyneTra.Core.SWMM.Pump[] pArray = pModelInfo.Pumps.Join(pSelectionFilter, up => up.AssetId, id => id,
                                (up, id) => up).ToArray();

                            if (pArray != null && pArray.Length > 0)
                                propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case SewerAssetType.saOrifice:

                        if (pModelInfo.Orifices != null && pModelInfo.Orifices.Count > 0)
                        {
                            CyneTra.Core.SWMM.Orifice[] pArray = pModelInfo.Orifices.Join(pSelectionFilter, up => up.AssetId, id => id,
                                (up, id) => up).ToArray();

                            if (pArray != null && pArray.Length > 0)
                                propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case SewerAssetType.saWeir:

                        if (pModelInfo.Weirs != null && pModelInfo.Weirs.Count > 0)
                        {
                            CyneTra.Core.SWMM.Weir[] pArray = pModelInfo.Weirs.Join(pSelectionFilter, up => up.AssetId, id => id,
                                (up, id) => up).ToArray();

                            if (pArray != null && pArray.Length > 0)
                                propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case SewerAssetType.saOutlet:

                        if (pModelInfo.Outlets != null && pModelInfo.Outlets.Count > 0)
                        {
                            CyneTra.Core.SWMM.Outlet[] pArray = pModelInfo.Outlets.Join(pSelectionFilter, up => up.AssetId, id => id,
                                (up, id) => up).ToArray();

                            if (pArray != null && pArray.Length > 0)
                                propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case SewerAssetType.saConduit:

                        if (pModelInfo.Conduits != null && pModelInfo.Conduits.Count > 0)
                        {
                            CyneTra.Core.SWMM.Conduit[] pArray = pModelInfo.Conduits.Join(pSelectionFilter, up => up.AssetId, id => id,
                                (up, id) => up).ToArray();

                            if (pArray != null && pArray.Length > 0)
                                propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                    case SewerAssetType.saSubcatchment:

                        if (pModelInfo.Subcatchments != null && pModelInfo.Subcatchments.Count > 0)
                        {
                            // Subcatchments are matched on AssetId like the other sewer objects,
                            // even though they are areas rather than nodes or links.
                            CyneTra.Core.SWMM.Subcatchment[] pArray = pModelInfo.Subcatchments.Join(pSelectionFilter, up => up.AssetId, id => id,
                                (up, id) => up).ToArray();

                            if (pArray != null && pArray.Length > 0)
                                propertyGridModel.SelectedObjects = pArray;
                        }
                        break;
                    case SewerAssetType.saRainGage:

                        if (pModelInfo.Raingages != null && pModelInfo.Raingages.Count > 0)
                        {
                            CyneTra.Core.SWMM.Raingage[] pArray = pModelInfo.Raingages.Join(pSelectionFilter, up => up.AssetId, id => id,
                                (up, id) => up).ToArray();

                            if (pArray != null && pArray.Length > 0)
                                propertyGridModel.SelectedObjects = pArray;
                        }
                        break;

                }
            }
        }
        /// <summary>
        /// Returns the active subcatchment's area scaled by a unit factor. It returns 0 for a water
        /// registry, for a missing registry, when there is no active asset, when the active asset
        /// is not a subcatchment, or when the active object is null. Callers cannot tell these
        /// cases from a real zero area.
        /// </summary>
        public double GetSubcatchmentArea()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;

            if (pRegInfo == null)
                return 0;

            // For now only compute area if it's sewer for water - we just use the area input (not parsing the shape
            // if the area has not been manually changed)

            if (pRegInfo.IsWater() == true)
                return 0;

            // Only the type is used; the ID out value is discarded, and the subcatchment object
            // itself comes from the parameterless GetActiveAsset overload.
            int nAssetType = -1;
            string sAssetID = "";

            // find the active asset

            if (!GetActiveAsset(out nAssetType, out sAssetID))
                return 0;

            // ONLY do it for subcatchment
            if (nAssetType != (int)SewerAssetType.saSubcatchment)
                return 0;

            // get the sub catchment now 
            CyneTra.Core.SWMM.Subcatchment pSubCatchment = (CyneTra.Core.SWMM.Subcatchment)GetActiveAsset();

            // The cast on the previous line throws rather than yielding null if the active object
            // is another type; the type check above guards against that.
            if (pSubCatchment == null)
                return 0;

            // Flow-unit codes below 3 multiply by 43,560 (square feet per acre), and all others by
            // 10,000 (square metres per hectare). For example, Area 2.5 with FlowUnit 1 gives
            // 108,900, and with FlowUnit 4 gives 25,000.
            if (pSubCatchment.FlowUnit < 3)
                return (pSubCatchment.Area * 43560.0);

            return (pSubCatchment.Area * 10000.0);
        }

        public int GetActiveTab()
        {
            // Index of the selected page in the tab control; zero-based, following the DevExpress
            // tab control.
            return tab.SelectedTabPageIndex;
        }

        /// <summary>
        /// Resolves the asset shown in propertyGridGeneral into a registry asset type and an asset
        /// ID, returning true only when both are found. The grid must hold a CustomClass whose
        /// first property value is the layer name as a non-empty string. On a false return,
        /// sAssetId is empty. nAssetType can still hold a valid type if the failure came from the
        /// ID lookup, so callers should test the return value rather than the out values.
        /// </summary>
        public bool GetActiveAsset(out int nAssetType, out string sAssetId)
        {
            // Out parameters must be assigned before any return, so they are set to "not found"
            // values first.
            nAssetType = -1;
            sAssetId = "";

            if (propertyGridGeneral.SelectedObject == null)
                return false;

            if (propertyGridGeneral.SelectedObject is not CustomClass)
                return false;

            CustomClass pCustomClass = (CustomClass)propertyGridGeneral.SelectedObject;

            if (pCustomClass == null || pCustomClass.Count < 1)
                return false;

            // Position 0 is relied on to carry the layer name; a non-string value there, such as
            // null, makes the lookup fail.
            if (!(pCustomClass[0].Value is string))
                return false;

            string sLayer = (string)pCustomClass[0].Value;

            if (string.IsNullOrEmpty(sLayer))
                return false;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;

            if (pRegInfo == null)
                return false;

            // A negative result means the layer name is not registered as an asset layer.
            nAssetType = pRegInfo.GetAssetTypeByLayerName(sLayer);

            if (nAssetType < 0)
                return false;

            // this is the special case in SWMM for 2D objects
            if(pRegInfo.IsWater() == false && nAssetType == (int)SewerAssetType.Mesh)
            {
                 // Mesh objects have no entry in the layer mapping for their ID, so the ID is read
                 // from the property literally named "MeshID".
                 sAssetId = GetAssetID(pCustomClass, "MeshID");
                if (string.IsNullOrEmpty(sAssetId))
                    return false;
            }
            else
            {
                // For every other type the ID is read from the property named after the layer
                // mapping's ID field, so the property grid must expose that field under the same
                // name.
                sAssetId = GetAssetID(pCustomClass, pRegInfo.LayerMappingInfo(nAssetType).IDField);

                if (string.IsNullOrEmpty(sAssetId))
                    return false;
            }

            return true;

        }

        /// <summary>
        /// Runs a network isolation trace from the pipe shown in the general property grid and
        /// selects the pipes, valves and customers it returns on their map layers. It repeats the
        /// first checks of GetActiveAsset inline because it needs the layer name itself. Isolation
        /// is refused, with a message, outside the water registry and for any layer other than the
        /// pipe layer.
        /// </summary>
        private async void btnIsolation_Click(object sender, EventArgs e)
        {
            if (propertyGridGeneral.SelectedObject == null)
                return;

            if (propertyGridGeneral.SelectedObject is not CustomClass)
                return;

            CustomClass pCustomClass = (CustomClass)propertyGridGeneral.SelectedObject;

            if (pCustomClass == null || pCustomClass.Count < 1)
                return;

            if (!(pCustomClass[0].Value is string))
                return;

            string sLayer = (string)pCustomClass[0].Value;

            if (string.IsNullOrEmpty(sLayer))
                return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;

            if (pRegInfo == null)
                return;

            if (pRegInfo.IsWater() == false)
            {
                ServiceModule.ShowMsg("Isolation only applies to the water application.", MessageCategory.Error);
                return;
            }

            // we search pipes only for now
            if (sLayer != pRegInfo.GetPipeLayerMappingInfo().LayerName)
            {
                ServiceModule.ShowMsg("Isolation only applies to the pipe layer.", MessageCategory.Error);
                return;
            }

            // The pipe's asset ID is read from the property named by the registry's pipe ID field,
            // which may differ from the generic layer-mapping field used in GetActiveAsset.
            string sAssetId = GetAssetID(pCustomClass, pRegInfo.GetPipeAssetIDField());

            if (string.IsNullOrEmpty(sAssetId))
                return;

            FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(sLayer);

            if (pAssetLayer == null)
                return;

            // The ObjectID field name is handed to the trace so it can record pipe ObjectIDs;
            // those IDs later drive the layer selection.
            string sPipeObjectIDField = await LayerWrapper.GetObjectIDFieldAsync(pAssetLayer);

            if (string.IsNullOrEmpty(sPipeObjectIDField))
                return;

            // Fetches the starting pipe feature by asset ID; the trace cannot start without it, so
            // a miss is reported to the user.
            ArcGIS.Core.Data.Feature pStartPipe = await AssetModule.SelectAssetByID((int)WaterAssetType.waPipe,
              sAssetId, false, false);

            if (pStartPipe == null)
            {
                ServiceModule.ShowMsg("Could not locate pipe '" + sAssetId + "'.", MessageCategory.Error);
                return;
            }

            // valve and customer layer are optional
            FeatureLayer pValveLayer = null;

            // An empty or unset registry entry leaves the valve layer null. The trace receives
            // null, and no valve selection is made afterwards.
            if (string.IsNullOrEmpty(pRegInfo.IsolationValveLayer) == false)
            {
                 pValveLayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationValveLayer);
            }

            FeatureLayer pCustomerayer = null;

            if (string.IsNullOrEmpty(pRegInfo.IsolationCustomerLayer) == false)
            {
                 // As with valves, a missing customer layer name leaves this null, and customer
                 // selection is skipped.
                 pCustomerayer = LayerWrapper.GetFeatureLayer(pRegInfo.IsolationCustomerLayer);
            }

            // Empty lists that IsolatePipeAsync fills in place; they hold ObjectIDs rather than
            // asset IDs, so they can feed QueryFilter.ObjectIDs directly.
            List<long> pPipeList = new List<long>();
            List<long> pValveList = new List<long>();
            List<long> pCustomerList = new List<long>();

            // Layer selection in the ArcGIS Pro SDK has to run on the QueuedTask thread, so the
            // trace and all three selections run inside one queued task.
            await QueuedTask.Run(async () =>
            {
                // The final two arguments are passed as 0 and the registry's customer search
                // distance; the lists above are shared with the trace and read only after it
                // returns.
                bool bResult = await IsolatePipeAsync(pStartPipe, sPipeObjectIDField, pAssetLayer, pValveLayer,
                  pCustomerayer, pPipeList, pValveList, pCustomerList, 0, pRegInfo.IsolationCustomerSearchDistance);

                // A false result skips every selection, so the map keeps its existing selection
                // even if the lists were partly filled.
                if (bResult == true)
                {
                    if (pPipeList.Count > 0)
                    {
                        QueryFilter pipeFilter = new QueryFilter()
                        {
                            ObjectIDs = pPipeList
                        };

                        // Select with only a filter uses the SDK's default combination method,
                        // which replaces the layer's current selection with these ObjectIDs.
                        pAssetLayer.Select(pipeFilter);
                    }

                    // Valves are selected only when the optional layer resolved and the trace
                    // reported at least one valve.
                    if (pValveLayer != null && pValveList.Count > 0)
                    {
                        QueryFilter valveFilter = new QueryFilter()
                        {
                            ObjectIDs = pValveList
                        };
                        pValveLayer.Select(valveFilter);
                    }

                    // Customers follow the same rule: no layer or an empty list leaves that
                    // layer's selection untouched.
                    if (pCustomerayer != null && pCustomerList.Count > 0)
                    {
                        QueryFilter customerFilter = new QueryFilter()
                        {
                            ObjectIDs = pCustomerList
                        };
                        pCustomerayer.Select(customerFilter);
                    }
                }
            });
        }
    }
}
