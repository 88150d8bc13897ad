/*
 * Traces a pipe network outward from one pipe to collect the pipes, boundary valves and nearby
 * customers that an isolation would affect, and also handles the property panel's zoom, options
 * and model data views. IsolatePipeAsync records each pipe and gathers the customers around it
 * through AddAffectedCustomer. It then follows each open end of the pipe: a valve at that end
 * stops the trace there, and otherwise every touching pipe is traced from its far end by a
 * recursive call. The three ID lists passed in are shared by every call, and AddToList keeps them
 * free of duplicates. The button handlers read the object selected in the general or model
 * property grid. RefreshTwinData replaces the model grid's object with the matching element of the
 * loaded water or SWMM model, wrapped by GetTwinCustomerClassDescriptor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using UIArmorCore;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Core.SWMM;
using CyneTra.Application;
using DevExpress.XtraTab;


namespace CyneTra.AssetModule
{
    public partial class DocWinProperty : UserControl
    {
        #region Trace Impact Mehtods
        /// <summary>
        /// Recursive isolation trace over shared lists. nTraceDirection 0 marks the starting pipe
        /// and traces both ends. -1 traces only from the first vertex and 1 only from the last
        /// vertex, so a neighbour is always continued from the end away from the shared node.
        /// rDistance is the customer search radius. The method returns false for a null pipe, a
        /// null shape or a shape with no points; the recursive calls ignore the result, so only the
        /// first call's value reaches the caller.
        /// </summary>
        async Task<bool> IsolatePipeAsync(Feature pPipeFeature, string sPipeObjectIDField,
         FeatureLayer pAssetLayer, FeatureLayer pValveLayer, FeatureLayer pCustomerLayer,
          List<long> pPipeList, List<long> pValveList, List<long> pCustomerList,
           int nTraceDirection = 0, double rDistance = 500.0)
        {
            // 1.update the ListID and add affected customers
            if (pPipeFeature == null) return false;
            long nPipeObjectID = pPipeFeature.GetObjectID();
            // A pipe already reached through a neighbour has been traced, so a loop stops here.
            if (nTraceDirection != 0 && pPipeList.Contains(nPipeObjectID)) return true;
            // The pipe is recorded before any neighbour is traced. A loop that leads back here,
            // even to the starting pipe (which skips the check above), then stops at that check.
            AddToList(pPipeList, nPipeObjectID);
            // update customer
            if (pCustomerLayer != null)
            {
                // The customer search is awaited so the customer list is complete when the trace
                // finishes.
                await AddAffectedCustomer(pCustomerLayer, pCustomerList, pPipeFeature.GetShape(), rDistance);
            }
            // Without a valve layer nothing is searched past this pipe, so only the starting pipe
            // and its customers are collected.
            if (pValveLayer == null)
            {
                return true;
            }
            // add valve and new trace from valve

            Polyline pPolyline = (Polyline)pPipeFeature.GetShape();
            // The shape is cast to Polyline, so a pipe layer with other geometry throws here. A
            // false return at this point still leaves the pipe and its customers in the lists.
            if (pPolyline == null) return false;
            ReadOnlyPointCollection pPoints = pPolyline.Points;
            if (pPoints == null || pPoints.Count < 1) return false;

            // Example: the first call (0) runs both this block and the end block, while a
            // recursive call with -1 runs only this block.
            if (nTraceDirection == 0 || nTraceDirection == -1)
            {
                // trace from begin, in case of -1, 0 
                MapPoint pFromPt = pPoints[0];
                // A 0.1 buffer around the vertex, in the geometry's own units, is the tolerance
                // for what counts as touching this end.
                Geometry pFromPtBuffer = GeometryEngine.Instance.Buffer(pFromPt, 0.1);
                var pFromValveCursor = await LayerWrapper.Search(pValveLayer, pFromPtBuffer, SpatialRelationship.Intersects, "");
                // Only the first valve the cursor returns is recorded. Finding a valve ends the
                // trace on this side, so pipes beyond it are not searched.
                if (pFromValveCursor != null && pFromValveCursor.MoveNext())
                {
                    Row pFromValve = pFromValveCursor.Current;
                    AddToList(pValveList, pFromValve.GetObjectID());
                }
                else
                {
                    // The where clause leaves out the current pipe so it does not find itself.
                    // This overload takes the where clause before the spatial relationship, unlike
                    // the valve search above.
                    var pPipeCursor = await LayerWrapper.Search(pAssetLayer, pFromPtBuffer, sPipeObjectIDField + "<>" + nPipeObjectID.ToString(), SpatialRelationship.Intersects);
                    if (pPipeCursor != null)
                    {
                        while (pPipeCursor.MoveNext())
                        {
                            Feature pPipe = (Feature)pPipeCursor.Current;
                            Polyline pLine = (Polyline)pPipe.GetShape();
                            // Picks the neighbour's far end. If its first vertex is at this node,
                            // direction 1 continues from its last vertex. Otherwise its last
                            // vertex is taken to be at the node, and -1 continues from its first
                            // vertex. Example: this pipe starts at node N and a neighbour runs
                            // N→M; its first vertex is within 0.1 of N, so the trace goes on from
                            // M.
                            if (GeometryEngine.Instance.Distance(pLine.Points[0], pFromPt) < 0.1)
                            {
                                // Pipes already in the list are not traced again, so a loop of
                                // pipes with no valve ends once each pipe has been reached.
                                await IsolatePipeAsync(pPipe, sPipeObjectIDField, pAssetLayer, pValveLayer, pCustomerLayer, pPipeList, pValveList, pCustomerList, 1, rDistance);
                            }
                            else
                            {
                                // direction error
                                await IsolatePipeAsync(pPipe, sPipeObjectIDField, pAssetLayer, pValveLayer, pCustomerLayer, pPipeList, pValveList, pCustomerList, -1, rDistance);
                            }
                        }
                    }
                }
            }

            // Mirror of the start block for the last vertex; a recursive call with 1 runs only
            // this block.
            if (nTraceDirection == 0 || nTraceDirection == 1)
            {
                // trace to end, in case of 0, 1

                MapPoint pToPt = pPoints[pPoints.Count - 1];
                // Same 0.1 tolerance as the start side, applied around the last vertex.
                Geometry pToPtBuffer = GeometryEngine.Instance.Buffer(pToPt, 0.1);
                var pToValveCursor = await LayerWrapper.Search(pValveLayer, pToPtBuffer, SpatialRelationship.Intersects, "");
                // As at the start side, one valve at this end closes the trace here and no pipes
                // are searched past it.
                if (pToValveCursor != null && pToValveCursor.MoveNext())
                {
                    Row pToValve = pToValveCursor.Current;
                    AddToList(pValveList, pToValve.GetObjectID());
                }
                else
                {
                    // The current pipe is again left out by its object ID so it is not traced as
                    // its own neighbour.
                    var pPipeCursor = await LayerWrapper.Search(pAssetLayer, pToPtBuffer, sPipeObjectIDField + "<>" + nPipeObjectID.ToString(), SpatialRelationship.Intersects);
                    if (pPipeCursor != null)
                    {
                        while (pPipeCursor.MoveNext())
                        {
                            Feature pPipe = (Feature)pPipeCursor.Current;
                            Polyline pLine = (Polyline)pPipe.GetShape();
                            // Same far-end rule as the start side: a neighbour whose first vertex
                            // sits at this end is continued from its last vertex with 1, any other
                            // from its first vertex with -1.
                            if (GeometryEngine.Instance.Distance(pLine.Points[0], pToPt) < 0.1)
                            {
                                await IsolatePipeAsync(pPipe, sPipeObjectIDField, pAssetLayer, pValveLayer, pCustomerLayer, pPipeList, pValveList, pCustomerList, 1, rDistance);
                            }
                            else
                            {
                                // direction error
                                await IsolatePipeAsync(pPipe, sPipeObjectIDField, pAssetLayer, pValveLayer, pCustomerLayer, pPipeList, pValveList, pCustomerList, -1, rDistance);
                            }
                        }
                    }
                }
            }

            // True even when neither end found a valve or a neighbour; the lists hold whatever was
            // reached.
            return true;
        }
        /// <summary>
        /// Collects every customer within rDistance of the given geometry and completes once all
        /// are added.
        /// </summary>
        async Task AddAffectedCustomer(FeatureLayer pCustomerLayer,
           List<long> pCustomerList, Geometry pGeo, double rDistance)
        {
            // Distance search with an empty where clause. Customers already found near an earlier
            // pipe are not listed twice, because AddToList skips them.
            var pCursor = await LayerWrapper.Search(pCustomerLayer, pGeo, rDistance, "");
            // A null cursor leaves the customer list unchanged.
            if (pCursor == null)
            {
                return;
            }
            while (pCursor.MoveNext())
            {
                Row pFeature = pCursor.Current;
                AddToList(pCustomerList, pFeature.GetObjectID());
            }
        }
        /// <summary>
        /// Adds nID only if absent, so the list keeps first-insertion order. Contains is a linear
        /// scan, so each add costs time in proportion to the list's length.
        /// </summary>
        void AddToList(List<long> pList, long nID)
        {
            if (!pList.Contains(nID)) pList.Add(nID);
        }
        /// <summary>
        /// Scans every property and keeps the value of the last one named sAssetIDField. It returns
        /// an empty string when none matches. The value is cast to string, so a non-string value
        /// throws, and a null value is returned as null.
        /// </summary>
        private string GetAssetID(CustomClass pCustomClass, string sAssetIDField)
        {
            string sValue = "";
            foreach (CustomProperty pProperty in pCustomClass)
            {
                if (pProperty.Name == sAssetIDField)
                {
                    sValue = (string)pProperty.Value;
                }
            }
            return sValue;
        }
        #endregion

        /// <summary>
        /// Zooms to and flashes the feature shown in the general grid. The grid's first property
        /// must hold the layer name as a string, and the object ID is found among the properties by
        /// the layer's object ID field name. Each failed check returns quietly, with no message.
        /// </summary>
        private async void btnZoom_Click(object sender, EventArgs e)
        {
            if (propertyGridGeneral.SelectedObject == null) return;

            if (!(propertyGridGeneral.SelectedObject is CustomClass)) return;
            CustomClass pCustomClass = propertyGridGeneral.SelectedObject as CustomClass;
            if (pCustomClass == null || pCustomClass.Count < 1) return;
            if (!(pCustomClass[0].Value is string)) return;
            string sLayer = (string)pCustomClass[0].Value;
            if (string.IsNullOrEmpty(sLayer)) return;
            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(sLayer);
            if (pLayer == null) return;

            // The field name is read from the layer itself, so the right property can be matched
            // whatever the layer calls its object ID field.
            string sObjIDField = await LayerWrapper.GetObjectIDFieldAsync(pLayer);
            if (string.IsNullOrEmpty(sObjIDField)) return;

            // -1 is GetObjectID's value for no matching property.
            int nObjID = GetObjectID(pCustomClass, sObjIDField);
            if (nObjID == -1) return;
            Feature pFeature = await LayerWrapper.GetFeatureByObjectID(pLayer, sObjIDField, nObjID);
            if (pFeature == null) return;

            // Map navigation and feature flashing run inside QueuedTask.Run, the ArcGIS Pro worker
            // thread that these calls require.
            await QueuedTask.Run(() =>
            {
                AssetModule.ZoomToGeometry(pFeature.GetShape());
                MapView.Active.FlashFeature(pLayer, pFeature.GetObjectID());
            });
        }
        /// <summary>
        /// Returns the value of the last property named sObjectIDField, or -1 if none matches. The
        /// (int) cast unboxes, so the stored value must be a boxed int; a long or a string throws
        /// InvalidCastException.
        /// </summary>
        int GetObjectID(CustomClass pCustomClass, string sObjectIDField)
        {
            int nObjID = -1;
            foreach (CustomProperty pProperty in pCustomClass)
            {
                if (pProperty.Name == sObjectIDField)
                {
                    nObjID = (int)pProperty.Value;
                }
            }
            return nObjID;
        }

        #region Property Grid
        /// <summary>
        /// Opens the water or SWMM options dialog for the active asset and then rebuilds the model
        /// grid.
        /// </summary>
        private async void btnOptions_Click(object sender, EventArgs e)
        {
            if (AssetService.GetInstance() == null) return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            DemandManagementInfo pDemandMgrInfo = AssetService.GetInstance().GetDemandManagementInfo();
            // A default DemandManagementInfo is used when the service has none, so both forms
            // always receive an object.
            if (pDemandMgrInfo == null) pDemandMgrInfo = new DemandManagementInfo();

            int nAssetType = -1;
            string sAssetID = "";
            // nAssetType starts at -1 and is filled by the out overload of GetActiveAsset before
            // it is handed to the form.
            GetActiveAsset(out nAssetType, out sAssetID);

            // The registry's water flag picks the form. Any other registry gets the SWMM form.
            if (pRegInfo.IsWater())
            {
                DocWinPropertyOptions frm = new DocWinPropertyOptions();
                // The dialog is shown only when initialisation reports success.
                if (await frm.InitAsync(nAssetType, pRegInfo, pDemandMgrInfo))
                {
                    frm.ShowDialog(this);
                }
            }
            else
            {
                DocWinPropertySWMMOptions frm = new DocWinPropertySWMMOptions();
                if (await frm.InitAsync(nAssetType, pRegInfo, pDemandMgrInfo))
                {
                    frm.ShowDialog(this);
                }
            }
            // Runs after the modal dialog closes, or straight away if it was not shown, so the
            // model grid is rebuilt from the model after any change made in the dialog.
            RefreshTwinData();
        }

        /// <summary>
        /// Wraps a model element for the model grid, together with the fields to hide and the
        /// info-table fields when info tables are enabled. It returns null for a null asset or a
        /// missing registry, and assigning that null to the grid clears it.
        /// </summary>
        CustomerClassDescriptor GetTwinCustomerClassDescriptor(object pAsset, int nAssetType)
        {
            if (pAsset == null) return null;

            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return null;

            InfoTable pInfoTable = null;
            // Info-table fields are added only when the registry enables them. Otherwise a null
            // TableInfo is passed to the descriptor.
            if (pAssetRegInfo.InforTableEnable)
                pInfoTable = ModelService.GetInstance().GetInfoTable(nAssetType);
            HashSet<string> hiddenPropertyNames = null;
            if (pAssetRegInfo.IsWater())
            {
                // Water hidden fields depend on the asset type, the visibility settings and the
                // demand categories.
                hiddenPropertyNames = WaterModelInfo.GetHiddenFields((WaterAssetType)nAssetType, pAssetRegInfo.PropertyVisible, pAssetRegInfo.DemandCats);
                if (pInfoTable != null)
                {
                    // A table with no TableInfo gets one, seeded once with AddSeadFields. It is
                    // stored on the shared InfoTable, so later calls reuse it rather than
                    // reseeding.
                    if (pInfoTable.TableInfo == null)
                    {
                        pInfoTable.TableInfo = new TableInfo();
                        pInfoTable.TableInfo.AddSeadFields();
                    }
                }
                return new CustomerClassDescriptor(pAsset, pInfoTable?.TableInfo, hiddenPropertyNames);
            }
            else
            {
                // The SWMM hidden-field lookup takes no demand categories.
                hiddenPropertyNames = SWMMModelInfo.GetHiddenFields((SewerAssetType)nAssetType, pAssetRegInfo.PropertyVisible);
                if (pInfoTable != null)
                {
                    if (pInfoTable.TableInfo == null)
                    {
                        pInfoTable.TableInfo = new TableInfo();
                        pInfoTable.TableInfo.AddSeadFields();
                    }
                }
                return new CustomerClassDescriptor(pAsset, pInfoTable?.TableInfo, hiddenPropertyNames);
            }
        }

        /// <summary>
        /// Replaces the model grid's object with the current state of the same element from the
        /// loaded model, keeping the time step that was on display. It does nothing while the model
        /// tab is hidden or the grid is empty, so it only refreshes a selection that already
        /// exists.
        /// </summary>
        public void RefreshTwinData()
        {
            if (!tabPageModel.PageVisible || propertyGridModel.SelectedObject == null) return;

            // The grid may hold a descriptor or a bare object; GetActiveAsset hands back the
            // element inside either way.
            object pActiveAsset = GetActiveAsset();
            if (pActiveAsset == null) return;

            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return;
            if (pAssetRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null) return;
                string sID = "";
                int nTimeStep = 0;

                // Each element branch copies the ID and time step from the displayed object, finds
                // the first model element with that AssetId, and sets its time step, display units
                // and unit infos before showing it.
                if (pActiveAsset is CyneTra.Core.Water.Junction)
                {
                    CyneTra.Core.Water.Junction pJunction = pActiveAsset as CyneTra.Core.Water.Junction;
                    sID = pJunction.AssetId;
                    nTimeStep = pJunction.TimeStep;
                    CyneTra.Core.Water.Junction pClass = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sID);
                    // Here the grid is replaced only when a match exists. The branches below
                    // assign even without a match, and a null element then clears the grid through
                    // the descriptor's null return.
                    if (pClass != null)
                    {
                        pClass.SetTimeStep(nTimeStep);
                        pClass.SetDisplayUnit(true);
                        pClass.UnitInfos = pAssetRegInfo.WaterUnitInfos;
                        // The junction is cast to its WaterAssetType so the descriptor picks the
                        // junction's hidden fields and info table.
                        propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pClass, (int)WaterAssetType.WaterJunction);
                    }
                }
                else if (pActiveAsset is Pipe)
                {
                    Pipe pPipe = pActiveAsset as Pipe;
                    sID = pPipe.AssetId;
                    nTimeStep = pPipe.TimeStep;
                    Pipe pClass = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sID);
                    if (pClass != null)
                    {
                        pClass.SetTimeStep(nTimeStep);
                        pClass.SetDisplayUnit(true);
                        pClass.UnitInfos = pAssetRegInfo.WaterUnitInfos;
                    }
                    // With no matching pipe, pClass is null, so the descriptor is null and the
                    // grid is cleared.
                    propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pClass, (int)WaterAssetType.WaterPipe);
                }
                else if (pActiveAsset is Tank)
                {
                    Tank pTank = pActiveAsset as Tank;
                    sID = pTank.AssetId;
                    nTimeStep = pTank.TimeStep;
                    Tank pClass = pModelInfo.Tanks.FirstOrDefault(p => p.AssetId == sID);
                    if (pClass != null)
                    {
                        pClass.SetTimeStep(nTimeStep);
                        pClass.SetDisplayUnit(true);
                        pClass.UnitInfos = pAssetRegInfo.WaterUnitInfos;
                    }
                    propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pClass, (int)WaterAssetType.WaterTank);
                }
                else if (pActiveAsset is Reservoir)
                {
                    Reservoir pReservoir = pActiveAsset as Reservoir;
                    sID = pReservoir.AssetId;
                    nTimeStep = pReservoir.TimeStep;
                    Reservoir pClass = pModelInfo.Reservoirs.FirstOrDefault(p => p.AssetId == sID);
                    if (pClass != null)
                    {
                        pClass.SetTimeStep(nTimeStep);
                        pClass.SetDisplayUnit(true);
                        pClass.UnitInfos = pAssetRegInfo.WaterUnitInfos;
                    }
                    propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pClass, (int)WaterAssetType.WaterReservoir);
                }
                else if (pActiveAsset is CyneTra.Core.Water.Pump)
                {
                    CyneTra.Core.Water.Pump pPump = pActiveAsset as CyneTra.Core.Water.Pump;
                    sID = pPump.AssetId;
                    nTimeStep = pPump.TimeStep;
                    CyneTra.Core.Water.Pump pClass = pModelInfo.Pumps.FirstOrDefault(p => p.AssetId == sID);
                    if (pClass != null)
                    {
                        pClass.SetTimeStep(nTimeStep);
                        pClass.SetDisplayUnit(true);
                        pClass.UnitInfos = pAssetRegInfo.WaterUnitInfos;
                    }
                    propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pClass, (int)WaterAssetType.WaterPump);
                }
                else if (pActiveAsset is Valve)
                {
                    Valve pValve = pActiveAsset as Valve;
                    sID = pValve.AssetId;
                    nTimeStep = pValve.TimeStep;
                    Valve pClass = pModelInfo.Valves.FirstOrDefault(p => p.AssetId == sID);
                    if (pClass != null)
                    {
                        pClass.SetTimeStep(nTimeStep);
                        pClass.SetDisplayUnit(true);
                        pClass.UnitInfos = pAssetRegInfo.WaterUnitInfos;
                    }
                    propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pClass, (int)WaterAssetType.WaterValve);
                }
                else if (pActiveAsset is OptionTime)
                {
                    OptionTime pOption = pModelInfo.OptionTime;
                    propertyGridModel.SelectedObject = pOption;
                }
                else if (pActiveAsset is OptionHydraulic)
                {
                    OptionHydraulic pOption = pModelInfo.OptionHydraulic;
                    propertyGridModel.SelectedObject = pOption;
                }
                else if (pActiveAsset is OptionQuality)
                {
                    OptionQuality pOption = pModelInfo.OptionQuality;
                    propertyGridModel.SelectedObject = pOption;
                }
                else if (pActiveAsset is OptionReaction)
                {
                    OptionReaction pOption = pModelInfo.OptionReaction;
                    propertyGridModel.SelectedObject = pOption;
                }
                else if (pActiveAsset is OptionEnergy)
                {
                    OptionEnergy pOption = pModelInfo.OptionEnergy;
                    propertyGridModel.SelectedObject = pOption;
                }
                else if (pActiveAsset is OptionBreakConsequence)
                {
                    OptionBreakConsequence pOption = pModelInfo.OptionBreakConsequence;
                    propertyGridModel.SelectedObject = pOption;
                }
                else
                {
                    // Any other type clears the model grid.
                    propertyGridModel.SelectedObject = null;
                }
            }
            else
            {
                // SWMM branch; it follows the same lookup pattern against the SWMM model and SWMM
                // unit infos.
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null) return;
                string sID = "";
                int nTimeStep = 0;

                if (pActiveAsset is CyneTra.Core.SWMM.Junction)
                {
                    CyneTra.Core.SWMM.Junction pJunction = pActiveAsset as CyneTra.Core.SWMM.Junction;
                    sID = pJunction.AssetId;
                    nTimeStep = pJunction.TimeStep;
                    CyneTra.Core.SWMM.Junction pClass = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sID);
                    if (pClass != null)
                    {
                        pClass.SetTimeStep(nTimeStep);
                        pClass.SetDisplayUnit(true);
                        pClass.UnitInfos = pAssetRegInfo.SWMMUnitInfos;
                    }
                    // Junction, Conduit, Outfall, Divider, Storage, Pump and Orifice are wrapped
                    // in a descriptor like the water elements.
                    propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pClass, (int)SewerAssetType.Junction);
                }
                else if (pActiveAsset is Conduit)
                {
                    Conduit pConduit = pActiveAsset as Conduit;
                    sID = pConduit.AssetId;
                    nTimeStep = pConduit.TimeStep;
                    Conduit pClass = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sID);
                    if (pClass != null)
                    {
                        pClass.SetTimeStep(nTimeStep);
                        pClass.SetDisplayUnit(true);
                        pClass.UnitInfos = pAssetRegInfo.SWMMUnitInfos;
                    }
                    propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pClass, (int)SewerAssetType.Conduit);
                }
                else if (pActiveAsset is Outfall)
                {
                    Outfall pOutfall = pActiveAsset as Outfall;
                    sID = pOutfall.AssetId;
                    nTimeStep = pOutfall.TimeStep;
                    Outfall pClass = pModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == sID);
                    if (pClass != null)
                    {
                        pClass.SetTimeStep(nTimeStep);
                        pClass.SetDisplayUnit(true);
                        pClass.UnitInfos = pAssetRegInfo.SWMMUnitInfos;
                    }
                    propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pClass, (int)SewerAssetType.Outfall);
                }
                else if (pActiveAsset is Divider)
                {
                    Divider pDivider = pActiveAsset as Divider;
                    sID = pDivider.AssetId;
                    nTimeStep = pDivider.TimeStep;
                    Divider pClass = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == sID);
                    if (pClass != null)
                    {
                        pClass.SetTimeStep(nTimeStep);
                        pClass.SetDisplayUnit(true);
                        pClass.UnitInfos = pAssetRegInfo.SWMMUnitInfos;
                    }
                    propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pClass, (int)SewerAssetType.Divider);
                }
                else if (pActiveAsset is Storage)
                {
                    Storage pStorage = pActiveAsset as Storage;
                    sID = pStorage.AssetId;
                    nTimeStep = pStorage.TimeStep;
                    Storage pClass = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == sID);
                    if (pClass != null)
                    {
                        pClass.SetTimeStep(nTimeStep);
                        pClass.SetDisplayUnit(true);
                        pClass.UnitInfos = pAssetRegInfo.SWMMUnitInfos;
                    }
                    propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pClass, (int)SewerAssetType.Storage);
                }
                else if (pActiveAsset is CyneTra.Core.SWMM.Pump)
                {
                    CyneTra.Core.SWMM.Pump pPump = pActiveAsset as CyneTra.Core.SWMM.Pump;
                    sID = pPump.AssetId;
                    nTimeStep = pPump.TimeStep;
                    CyneTra.Core.SWMM.Pump pClass = pModelInfo.Pumps.FirstOrDefault(p => p.AssetId == sID);
                    if (pClass != null)
                    {
                        pClass.SetTimeStep(nTimeStep);
                        pClass.SetDisplayUnit(true);
                        pClass.UnitInfos = pAssetRegInfo.SWMMUnitInfos;
                    }
                    propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pClass, (int)SewerAssetType.Pump);
                }
                else if (pActiveAsset is Orifice)
                {
                    Orifice pOrifice = pActiveAsset as Orifice;
                    sID = pOrifice.AssetId;
                    nTimeStep = pOrifice.TimeStep;
                    Orifice pClass = pModelInfo.Orifices.FirstOrDefault(p => p.AssetId == sID);
                    if (pClass != null)
                    {
                        pClass.SetTimeStep(nTimeStep);
                        pClass.SetDisplayUnit(true);
                        pClass.UnitInfos = pAssetRegInfo.SWMMUnitInfos;
                    }
                    propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pClass, (int)SewerAssetType.Orifice);
                }
                else if (pActiveAsset is Weir)
                {
                    Weir pWeir = pActiveAsset as Weir;
                    sID = pWeir.AssetId;
                    nTimeStep = pWeir.TimeStep;
                    Weir pClass = pModelInfo.Weirs.FirstOrDefault(p => p.AssetId == sID);
                    if (pClass != null)
                    {
                        pClass.SetTimeStep(nTimeStep);
                        pClass.SetDisplayUnit(true);
                        pClass.UnitInfos = pAssetRegInfo.SWMMUnitInfos;
                    }
                    // Weir, Outlet and Subcatchment are shown unwrapped, so no hidden fields or
                    // info-table fields apply, and the grid gets null when no match exists.
                    propertyGridModel.SelectedObject = pClass;
                }
                else if (pActiveAsset is Outlet)
                {
                    Outlet pOutlet = pActiveAsset as Outlet;
                    sID = pOutlet.AssetId;
                    nTimeStep = pOutlet.TimeStep;
                    Outlet pClass = pModelInfo.Outlets.FirstOrDefault(p => p.AssetId == sID);
                    if (pClass != null)
                    {
                        pClass.SetTimeStep(nTimeStep);
                        pClass.SetDisplayUnit(true);
                        pClass.UnitInfos = pAssetRegInfo.SWMMUnitInfos;
                    }
                    propertyGridModel.SelectedObject = pClass;
                }
                else if (pActiveAsset is Subcatchment)
                {
                    Subcatchment pSubcatchment = pActiveAsset as Subcatchment;
                    sID = pSubcatchment.AssetId;
                    nTimeStep = pSubcatchment.TimeStep;
                    Subcatchment pClass = pModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == sID);
                    if (pClass != null)
                    {
                        pClass.SetTimeStep(nTimeStep);
                        pClass.SetDisplayUnit(true);
                        pClass.UnitInfos = pAssetRegInfo.SWMMUnitInfos;
                    }
                    propertyGridModel.SelectedObject = pClass;
                }
                else if (pActiveAsset is Raingage)
                {
                    // Raingages are looked up by AssetId only; no time step, display unit or unit
                    // infos are set.
                    Raingage pRaingage = pActiveAsset as Raingage;
                    sID = pRaingage.AssetId;
                    Raingage pClass = pModelInfo.Raingages.FirstOrDefault(p => p.AssetId == sID);
                    propertyGridModel.SelectedObject = pClass;
                }
                else if (pActiveAsset is OptionGeneral)
                {
                    // SWMM options come from the model's OptionSimulation group and are shown as
                    // they are.
                    OptionGeneral pOption = pModelInfo.OptionSimulation.OptionGeneral;
                    propertyGridModel.SelectedObject = pOption;
                }
                else if (pActiveAsset is OptionDates)
                {
                    OptionDates pOption = pModelInfo.OptionSimulation.OptionDates;
                    propertyGridModel.SelectedObject = pOption;
                }
                else if (pActiveAsset is OptionTimeSteps)
                {
                    OptionTimeSteps pOption = pModelInfo.OptionSimulation.OptionTimeSteps;
                    propertyGridModel.SelectedObject = pOption;
                }
                else if (pActiveAsset is OptionDynamicWave)
                {
                    OptionDynamicWave pOption = pModelInfo.OptionSimulation.OptionDynamicWave;
                    propertyGridModel.SelectedObject = pOption;
                }
                else if (pActiveAsset is OptionImplicit)
                {
                    OptionImplicit pOption = pModelInfo.OptionSimulation.OptionImplicit;
                    propertyGridModel.SelectedObject = pOption;
                }
                else
                {
                    // Any other type clears the model grid.
                    propertyGridModel.SelectedObject = null;
                }
            }
        }

        /// <summary>
        /// Returns the element behind the model grid's selection: the object inside a
        /// CustomerClassDescriptor, the selected object itself otherwise, or null when nothing is
        /// selected.
        /// </summary>
        object GetActiveAsset()
        {
            object pAsset = propertyGridModel.SelectedObject;
            if (pAsset == null) return null;
            if (pAsset is CustomerClassDescriptor)
            {
                CustomerClassDescriptor pClass = pAsset as CustomerClassDescriptor;
                return pClass.GetObject();
            }
            return pAsset;
        }        
        #endregion
    }
}
