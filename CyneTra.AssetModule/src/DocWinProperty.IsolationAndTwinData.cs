/*
 * Traces how far a pipe break spreads through ArcGIS feature layers, and keeps the model property
 * grid in step with the twin model held by ModelService. IsolatePipeAsync walks from pipe to pipe
 * through shared end points until each branch reaches a valve. It gathers pipe, valve and nearby
 * customer object IDs into lists the caller owns, and AddToList keeps those lists free of
 * duplicates. btnZoom_Click reads a layer name and object ID from the general grid and zooms to
 * that feature. RefreshTwinData unwraps the model grid's object with GetActiveAsset, finds the
 * matching instance in the water or SWMM model by AssetId, and shows it wrapped by
 * GetTwinCustomerClassDescriptor or as is; btnOptions_Click calls it after the options dialog
 * closes.
 */
using DevExpress.XtraTab;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.ArcGISNative;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Core.SWMM;
using CyneTra.Core.Common;
using CyneTra.Application;
using DevExpress.XtraLayout.Helpers;

namespace CyneTra.AssetModule
{
    public partial class DocWinProperty : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Recursively traces outward from one pipe, end by end. At each end it examines, a valve
        /// touching that end is recorded and stops the branch; otherwise every other pipe touching
        /// that end is traced, in the direction that leads away from the shared point. The three
        /// lists are shared by the whole recursion and gain IDs in place. Returns false only when
        /// the feature is null or its shape is not a usable polyline; the results of nested calls
        /// are ignored.
        /// </summary>
        private async Task<bool> IsolatePipeAsync(Feature pPipeFeature, string sPipeObjectIDField, FeatureLayer pAssetLayer, FeatureLayer pValveLayer, FeatureLayer pCustomerLayer,
            List<long> pPipeList, List<long> pValveList, List<long> pCustomerList, int nTraceDirection = 0, double rDistance = 500)//方向：0--双向，-1--在from方向，1--在to方向
        {
            // A null feature adds nothing to any list.
            if (pPipeFeature == null) return false;
            long nPipeObjectID = pPipeFeature.GetObjectID();
            // A pipe already in the list has been traced, so a loop of pipes stops here.
            if (pPipeList.Contains(nPipeObjectID)) return true;
            // The pipe is recorded before any search or recursion, so a neighbour that traces back
            // through the shared end finds it already listed.
            AddToList(pPipeList, nPipeObjectID);

            if (pCustomerLayer != null)
            {
                // Customers are searched against the whole pipe shape within rDistance, not just
                // its ends. This also holds for the last pipe of a branch, where a valve stops the
                // trace.
                await AddAffectedCustomer(pCustomerLayer, pCustomerList, pPipeFeature.GetShape(), rDistance);
            }

            // Without a valve layer nothing could end a branch, so only the starting pipe and its
            // customers are collected.
            if (pValveLayer == null) { return true; }

            // Points[0] is taken as the pipe's from end and the last point as its to end; the
            // direction argument picks which of these two ends is examined.
            Polyline pPolyline = (Polyline)pPipeFeature.GetShape();
            if (pPolyline == null) return false;
            if (pPolyline.Points == null || pPolyline.Points.Count < 1) return false;
            if (nTraceDirection == 0 || nTraceDirection == -1)
            {
                var pFromPt = pPolyline.Points[0];
                // The 0.1 buffer around the end point tolerates small gaps between features that
                // are meant to meet. The same 0.1 tolerance decides below which end of a neighbour
                // touches this point.
                var pFromPtBuffer = GeometryEngine.Instance.Buffer(pFromPt, 0.1);
                RowCursor pFromValveCursor = await LayerWrapper.Search(pValveLayer, pFromPtBuffer, SpatialRelationship.Intersects, "");
                // Only the first valve the cursor returns is recorded. Once any valve touches this
                // end, no neighbouring pipe is followed from it.
                if (pFromValveCursor != null && pFromValveCursor.MoveNext())
                {
                    Row pFromValve = pFromValveCursor.Current;
                    AddToList(pValveList, pFromValve.GetObjectID());
                }
                else
                {
                    // The where clause leaves out the current pipe by its object ID, so the pipe
                    // is not found at its own end. With field OBJECTID and ID 42, the clause reads
                    // OBJECTID<>42.
                    RowCursor pPipeCursor = await LayerWrapper.Search(pAssetLayer, pFromPtBuffer, sPipeObjectIDField + "<>" + nPipeObjectID.ToString(), SpatialRelationship.Intersects);
                    if (pPipeCursor != null)
                    {
                        while (pPipeCursor.MoveNext())
                        {
                            Feature pPipe = (Feature)pPipeCursor.Current;
                            Polyline pLine = (Polyline)pPipe.GetShape();

                            // A neighbour whose first point lies within 0.1 of the shared point
                            // starts here, so its far end is its to end and it is traced with 1.
                            // Any other neighbour is taken to end here and is traced from its from
                            // end with -1.
                            if (GeometryEngine.Instance.Distance(pLine.Points[0], pFromPt) < 0.1)
                            {
                                await IsolatePipeAsync(pPipe, sPipeObjectIDField, pAssetLayer, pValveLayer, pCustomerLayer, pPipeList, pValveList, pCustomerList, 1, rDistance);
                            }
                            else
                            {
                                await IsolatePipeAsync(pPipe, sPipeObjectIDField, pAssetLayer, pValveLayer, pCustomerLayer, pPipeList, pValveList, pCustomerList, -1, rDistance);
                            }
                        }
                    }
                }
            }

            if (nTraceDirection == 0 || nTraceDirection == 1)
            {
                // Mirrors the from-end steps on the last vertex of the polyline.
                var pToPt = pPolyline.Points[(pPolyline.Points.Count - 1)];
                var pToPtBuffer = GeometryEngine.Instance.Buffer(pToPt, 0.1);
                RowCursor pToValveCursor = await LayerWrapper.Search(pValveLayer, pToPtBuffer, SpatialRelationship.Intersects, "");
                if (pToValveCursor != null && pToValveCursor.MoveNext())
                {
                    Row pToValve = pToValveCursor.Current;
                    AddToList(pValveList, pToValve.GetObjectID());
                }
                else
                {
                    RowCursor pPipeCursor = await LayerWrapper.Search(pAssetLayer, pToPtBuffer, sPipeObjectIDField + "<>" + nPipeObjectID.ToString(), SpatialRelationship.Intersects);
                    if (pPipeCursor != null)
                    {
                        while (pPipeCursor.MoveNext())
                        {
                            Feature pPipe = (Feature)pPipeCursor.Current;
                            Polyline pLine = (Polyline)pPipe.GetShape();

                            // Example: pipe A ends at point Q and no valve touches Q. Pipe B
                            // starts at Q, so B is traced with 1 and B's last point is examined
                            // next. Pipe C ends at Q, so C is traced with -1 and C's first point
                            // is examined next.
                            if (GeometryEngine.Instance.Distance(pLine.Points[0], pToPt) < 0.1)
                            {
                                await IsolatePipeAsync(pPipe, sPipeObjectIDField, pAssetLayer, pValveLayer, pCustomerLayer, pPipeList, pValveList, pCustomerList, 1, rDistance);
                            }
                            else
                            {
                                await IsolatePipeAsync(pPipe, sPipeObjectIDField, pAssetLayer, pValveLayer, pCustomerLayer, pPipeList, pValveList, pCustomerList, -1, rDistance);
                            }
                        }
                    }
                }
            }

            // True only means the trace ran; it does not say whether any valve was reached.
            return true;
        }

        /// <summary>
        /// Adds the object ID of every customer row the search returns for the geometry and
        /// distance. A null cursor leaves the list unchanged. Because this runs once per traced
        /// pipe, a customer near several pipes would repeat, and AddToList keeps it listed once.
        /// </summary>
        private async Task AddAffectedCustomer(FeatureLayer pCustomerLayer, List<long> pCustomerList, Geometry pGeo, double rDistance)
        {
            RowCursor pCursor = await LayerWrapper.Search(pCustomerLayer, pGeo, rDistance, "");
            if (pCursor == null) return;

            while (pCursor.MoveNext())
            {
                Row pFeature = pCursor.Current;
                AddToList(pCustomerList, pFeature.GetObjectID());
            }
        }

        /// <summary>
        /// Keeps the ID lists free of duplicates with a linear Contains check, so each insert costs
        /// time proportional to the list's length.
        /// </summary>
        private void AddToList(List<long> pList, long nID)
        {
            if (!pList.Contains(nID))
                pList.Add(nID);
        }

        /// <summary>
        /// Returns the string form of the value of the property named sAssetIDField. When several
        /// properties match, the last one with a non-null value wins. An empty string comes back
        /// when none match or all matching values are null.
        /// </summary>
        private string GetAssetID(CustomClass pCustomClass, string sAssetIDField)
        {
            string str = "";
            foreach (CustomProperty pProperty in pCustomClass)
            {
                if (pProperty.Name == sAssetIDField)
                {
                    if (pProperty.Value != null)
                    {
                        str = pProperty.Value.ToString();
                    }
                }
            }

            return str;
        }

        /// <summary>
        /// 缩放到该要素
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnZoom_Click(object sender, EventArgs e)
        {
            // The general grid must hold a CustomClass whose first property is the layer name as a
            // string. Each check below ends the click silently when that shape is not met.
            if (propertyGridGeneral.SelectedObject == null) return;

            if (!(propertyGridGeneral.SelectedObject is CustomClass)) return;
            CustomClass pCustomClass = (CustomClass)propertyGridGeneral.SelectedObject;
            if (pCustomClass == null || pCustomClass.Count < 1) return;
            if (!(pCustomClass[0].Value is string)) return;
            string sLayer = (string)pCustomClass[0].Value;
            if (String.IsNullOrEmpty(sLayer)) return;

            // The layer name is resolved to a feature layer in the map. Its object ID field name
            // is then read so the matching property can be found in the grid's CustomClass.
            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(sLayer);
            if (pLayer == null) return;
            string sObjIDField = await LayerWrapper.GetObjectIDFieldAsync(pLayer);
            if (String.IsNullOrEmpty(sObjIDField)) return;

            int nObjID = GetObjectID(pCustomClass, sObjIDField);
            // -1 means no property carried the object ID field's name.
            if (nObjID == -1) return;

            Feature pFeature = await LayerWrapper.GetFeatureByObjectID(pLayer, sObjIDField, nObjID);
            if (pFeature == null) return;

            // Zooming and flashing run inside QueuedTask.Run, because these ArcGIS Pro map calls
            // must run on its worker thread rather than the UI thread.
            await QueuedTask.Run(() => { AssetModule.ZoomToGeometry(pFeature.GetShape());MapView.Active.FlashFeature(pLayer, pFeature.GetObjectID()); });
        }

        /// <summary>
        /// Scans every property and keeps the value of the last one named sObjectIDField, unboxed
        /// directly as an int. Returns -1 when no property matches.
        /// </summary>
        private int GetObjectID(CustomClass pCustomClass, string sObjectIDField)
        {
            int nObjectID = -1;
            foreach (CustomProperty pProperty in pCustomClass)
            {
                if (pProperty.Name == sObjectIDField)
                {
                    nObjectID = (int)pProperty.Value;
                }
            }

            return nObjectID;
        }

        /// <summary>
        /// 打开选项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnOptions_Click(object sender, EventArgs e)
        {
            // The options forms need the registration info. Demand management info falls back to a
            // new default object when the service returns none.
            if (AssetService.GetInstance() == null) return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            DemandManagementInfo pDemandMgrInfo= AssetService.GetInstance().GetDemandManagementInfo();
            if(pDemandMgrInfo == null) pDemandMgrInfo = new DemandManagementInfo();

            int nAssetType = -1;
            string sAssetID = "";
            // Asset type and ID come from the asset currently shown, so the form opens on the
            // options for that type.
            GetActiveAsset(out nAssetType, out sAssetID);
            // Water registrations use the water options form; any other registration uses the SWMM
            // options form.
            if (pRegInfo.IsWater())
            {
                DocWinPropertyOptions frm = new DocWinPropertyOptions();

                // The form is shown only when InitAsync reports success. When it fails, nothing is
                // shown, but the twin data is still refreshed below.
                if (await frm.InitAsync(nAssetType, pRegInfo, pDemandMgrInfo))
                {
                    frm.ShowDialog(this);
                }
            }
            else
            {
                // Hydrograph assets return before a form is built, and so skip the refresh as
                // well.
                if (nAssetType == (int)SewerAssetType.sMHYDROGRAPH) return;
                DocWinPropertySWMMOptions frm = new DocWinPropertySWMMOptions();

                if (await frm.InitAsync(nAssetType, pRegInfo, pDemandMgrInfo))
                {
                    frm.ShowDialog(this);
                }
            }

            // This runs after the modal form closes, so options changed in it show in the model
            // grid.
            RefreshTwinData();
        }

        /// <summary>
        /// 获取模型的类对象
        /// </summary>
        /// <param name="pAsset">给类的值赋给该类型的模型</param>
        /// <param name="nAssetType"></param>
        /// <returns></returns>
        private CustomerClassDescriptor GetTwinCustomerClassDescriptor(object pAsset,int nAssetType)
        {
            // A null asset yields null, which callers pass straight to the grid and so clear it.
            if (pAsset == null) return null;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;

            InfoTable? pInfoTable = null;

            // Info table fields are used only when the registration enables them; otherwise the
            // descriptor gets a null table info.
            if (pRegInfo.InforTableEnable) pInfoTable = ModelService.GetInstance().GetInfoTable(nAssetType);
            HashSet<String>? HiddenFields;
            if (pRegInfo.IsWater())
            {
                // Which properties are hidden depends on the asset type and the registration's
                // visibility settings, plus its demand categories for water.
                HiddenFields = WaterModelInfo.GetHiddenFields((WaterAssetType)nAssetType, pRegInfo.PropertyVisible,pRegInfo.DemandCats);

                if (pInfoTable != null)
                {
                    // A missing TableInfo is created and seeded on the InfoTable object that
                    // ModelService returned. Later calls for the same asset type get that seeded
                    // table instead of seeding again.
                    if (pInfoTable.TableInfo == null)
                    {
                        pInfoTable.TableInfo=new TableInfo();
                        pInfoTable.TableInfo.AddSeadFields(false);
                    }
                }

                return new CustomerClassDescriptor(pAsset, pInfoTable?.TableInfo, HiddenFields);
            }

            HiddenFields = SWMMModelInfo.GetHiddenFields((SewerAssetType)nAssetType, pRegInfo.PropertyVisible);
            if (pInfoTable != null)
            {
                if (pInfoTable.TableInfo == null)
                {
                    pInfoTable.TableInfo = new TableInfo();
                    // Among sewer types only junctions seed with true; every other sewer type
                    // seeds with false, as water types always do.
                    pInfoTable.TableInfo.AddSeadFields(nAssetType == (int)SewerAssetType.sJUNCTION);
                }
            }

            return new CustomerClassDescriptor(pAsset, pInfoTable?.TableInfo, HiddenFields);
        }

        /// <summary>
        /// 选中要素，刷新孪生数据
        /// </summary>
        public void RefreshTwinData()
        {
            // Nothing happens while the model tab is hidden or the grid is empty. The grid must
            // therefore already show an asset for a refresh to find one.
            if (!this.tabPageModel.PageVisible) return;
            if (propertyGridModel.SelectedObject == null) return;

            // GetActiveAsset unwraps a descriptor, so the type tests below see the model object
            // itself.
            object pAsset = GetActiveAsset();
            if (pAsset == null) return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            if (pRegInfo.IsWater())
            {
                WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
                if (pWaterModelInfo == null) return;
                string sID = "";
                int nTimeStep = 0;
                // Each asset branch looks up, by AssetId, the instance the model holds now. It
                // carries over the time step of the object being shown, turns on display units and
                // attaches the registration's water unit infos before putting it in the grid.
                if(pAsset is CyneTra.Core.Water.Junction)
                {
                    CyneTra.Core.Water.Junction pJunction = (CyneTra.Core.Water.Junction)pAsset;
                    sID = pJunction.AssetId;
                    nTimeStep = pJunction.TimeStep;
                    CyneTra.Core.Water.Junction? pAssetJunction = pWaterModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sID);
                    // Unlike the branches below, a junction with no match in the model leaves the
                    // grid as it was.
                    if (pAssetJunction != null) { 
                        pAssetJunction.SetTimeStep(nTimeStep);
                        pAssetJunction.SetDisplayUnit(true);
                        pAssetJunction.UnitInfos=pRegInfo.WaterUnitInfos;
                        propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pAssetJunction,(int)WaterAssetType.wJUNCTION);
                    }
                }
                else if (pAsset is Pipe)
                {
                    Pipe pPipe = (Pipe)pAsset;
                    sID = pPipe.AssetId;
                    nTimeStep = pPipe.TimeStep;
                    Pipe? pAssetPipe = pWaterModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sID);
                    if (pAssetPipe != null)
                    {
                        pAssetPipe.SetTimeStep(nTimeStep);
                        pAssetPipe.SetDisplayUnit(true);
                        pAssetPipe.UnitInfos = pRegInfo.WaterUnitInfos;
                    }
                    // When no pipe matches, null is passed on and GetTwinCustomerClassDescriptor
                    // returns null, which clears the grid; the other water assets behave the same.
                    propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pAssetPipe, (int)WaterAssetType.wPIPE);
                }
                else if (pAsset is Tank)
                {
                    Tank pTank = (Tank)pAsset;
                    sID = pTank.AssetId;
                    nTimeStep = pTank.TimeStep;
                    Tank? pAssetTank = pWaterModelInfo.Tanks.FirstOrDefault(p => p.AssetId == sID);
                    if (pAssetTank != null)
                    {
                        pAssetTank.SetTimeStep(nTimeStep);
                        pAssetTank.SetDisplayUnit(true);
                        pAssetTank.UnitInfos = pRegInfo.WaterUnitInfos;
                    }
                    propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pAssetTank, (int)WaterAssetType.wTANK);
                }
                else if (pAsset is Reservoir)
                {
                    Reservoir pReservoir = (Reservoir)pAsset;
                    sID = pReservoir.AssetId;
                    nTimeStep = pReservoir.TimeStep;
                    Reservoir? pAssetReservoir = pWaterModelInfo.Reservoirs.FirstOrDefault(p => p.AssetId == sID);
                    if (pAssetReservoir != null)
                    {
                        pAssetReservoir.SetTimeStep(nTimeStep);
                        pAssetReservoir.SetDisplayUnit(true);
                        pAssetReservoir.UnitInfos = pRegInfo.WaterUnitInfos;
                    }
                    propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pAssetReservoir, (int)WaterAssetType.wRESERVOIR);
                }
                else if (pAsset is CyneTra.Core.Water.Pump)
                {
                    CyneTra.Core.Water.Pump pPump = (CyneTra.Core.Water.Pump)pAsset;
                    sID = pPump.AssetId;
                    nTimeStep = pPump.TimeStep;
                    CyneTra.Core.Water.Pump? pAssetPump = pWaterModelInfo.Pumps.FirstOrDefault(p => p.AssetId == sID);
                    if (pAssetPump != null)
                    {
                        pAssetPump.SetTimeStep(nTimeStep);
                        pAssetPump.SetDisplayUnit(true);
                        pAssetPump.UnitInfos = pRegInfo.WaterUnitInfos;
                    }
                    propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pAssetPump, (int)WaterAssetType.wPUMP);
                }
                else if (pAsset is Valve)
                {
                    Valve pValve = (Valve)pAsset;
                    sID = pValve.AssetId;
                    nTimeStep = pValve.TimeStep;
                    Valve? pAssetValve = pWaterModelInfo.Valves.FirstOrDefault(p => p.AssetId == sID);
                    if (pAssetValve != null)
                    {
                        pAssetValve.SetTimeStep(nTimeStep);
                        pAssetValve.SetDisplayUnit(true);
                        pAssetValve.UnitInfos = pRegInfo.WaterUnitInfos;
                    }
                    propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pAssetValve, (int)WaterAssetType.wVALVE);
                }else if (pAsset is OptionTime)
                {
                    // Option objects are not matched by ID; the grid is switched to the option
                    // instance the model holds now.
                    OptionTime pOptionTime = pWaterModelInfo.OptionTime;
                    propertyGridModel.SelectedObject = pOptionTime;
                }
                else if (pAsset is OptionHydraulic)
                {
                    OptionHydraulic pOptionHydraulic = pWaterModelInfo.OptionHydraulic;
                    propertyGridModel.SelectedObject = pOptionHydraulic;
                }
                else if (pAsset is OptionQuality)
                {
                    OptionQuality pOptionOuality = pWaterModelInfo.OptionQuality;
                    propertyGridModel.SelectedObject = pOptionOuality;
                }
                else if (pAsset is OptionReaction)
                {
                    OptionReaction pOptionReaction = pWaterModelInfo.OptionReaction;
                    propertyGridModel.SelectedObject = pOptionReaction;
                }
                else if (pAsset is OptionEnergy)
                {
                    OptionEnergy pOptionEnergy = pWaterModelInfo.OptionEnergy;
                    propertyGridModel.SelectedObject = pOptionEnergy;
                }
                else if (pAsset is OptionBreakConsequence)
                {
                    OptionBreakConsequence pOptionBreakConsequence = pWaterModelInfo.OptionBreakConsequence;
                    propertyGridModel.SelectedObject = pOptionBreakConsequence;
                }
                else
                {
                    // Any other type of selected object clears the grid.
                    propertyGridModel.SelectedObject = null;
                }
            }
            else
            {
                // Sewer branches follow the same pattern with SWMM unit infos, and an AssetId with
                // no match clears the grid.
                SWMMModelInfo pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModelInfo == null) return;
                string sID = "";
                int nTimeStep = 0;
                if (pAsset is CyneTra.Core.SWMM.Junction)
                {
                    CyneTra.Core.SWMM.Junction pNode = (CyneTra.Core.SWMM.Junction)pAsset;
                    sID = pNode.AssetId;
                    nTimeStep = pNode.TimeStep;
                    CyneTra.Core.SWMM.Junction? pAssetNode = pSWMMModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sID);
                    if (pAssetNode != null)
                    {
                        pAssetNode.SetTimeStep(nTimeStep);
                        pAssetNode.SetDisplayUnit(true);
                        pAssetNode.UnitInfos = pRegInfo.SWMMUnitInfos;
                    }
                    propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pAssetNode, (int)SewerAssetType.sJUNCTION);
                }
                else if (pAsset is CyneTra.Core.SWMM.Conduit)
                {
                    CyneTra.Core.SWMM.Conduit pConduit = (CyneTra.Core.SWMM.Conduit)pAsset;
                    sID = pConduit.AssetId;
                    nTimeStep = pConduit.TimeStep;
                    CyneTra.Core.SWMM.Conduit? pAssetConduit = pSWMMModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sID);
                    if (pAssetConduit != null)
                    {
                        pAssetConduit.SetTimeStep(nTimeStep);
                        pAssetConduit.SetDisplayUnit(true);
                        pAssetConduit.UnitInfos = pRegInfo.SWMMUnitInfos;
                    }
                    propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pAssetConduit, (int)SewerAssetType.sCONDUIT);
                }
                else if (pAsset is CyneTra.Core.SWMM.Outfall)
                {
                    CyneTra.Core.SWMM.Outfall pOutfall = (CyneTra.Core.SWMM.Outfall)pAsset;
                    sID = pOutfall.AssetId;
                    nTimeStep = pOutfall.TimeStep;
                    CyneTra.Core.SWMM.Outfall? pAssetOutfall = pSWMMModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == sID);
                    if (pAssetOutfall != null)
                    {
                        pAssetOutfall.SetTimeStep(nTimeStep);
                        pAssetOutfall.SetDisplayUnit(true);
                        pAssetOutfall.UnitInfos = pRegInfo.SWMMUnitInfos;
                    }
                    propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pAssetOutfall, (int)SewerAssetType.sOUTFALL);
                }
                else if (pAsset is CyneTra.Core.SWMM.Divider)
                {
                    CyneTra.Core.SWMM.Divider pDivider = (CyneTra.Core.SWMM.Divider)pAsset;
                    sID = pDivider.AssetId;
                    nTimeStep = pDivider.TimeStep;
                    CyneTra.Core.SWMM.Divider? pAssetDivider = pSWMMModelInfo.Dividers.FirstOrDefault(p => p.AssetId == sID);
                    if (pAssetDivider != null)
                    {
                        pAssetDivider.SetTimeStep(nTimeStep);
                        pAssetDivider.SetDisplayUnit(true);
                        pAssetDivider.UnitInfos = pRegInfo.SWMMUnitInfos;
                    }
                    propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pAssetDivider, (int)SewerAssetType.sDIVIDER);
                }
                else if (pAsset is CyneTra.Core.SWMM.Storage)
                {
                    CyneTra.Core.SWMM.Storage pStorage = (CyneTra.Core.SWMM.Storage)pAsset;
                    sID = pStorage.AssetId;
                    nTimeStep = pStorage.TimeStep;
                    CyneTra.Core.SWMM.Storage? pAssetStorage = pSWMMModelInfo.Storages.FirstOrDefault(p => p.AssetId == sID);
                    if (pAssetStorage != null)
                    {
                        pAssetStorage.SetTimeStep(nTimeStep);
                        pAssetStorage.SetDisplayUnit(true);
                        pAssetStorage.UnitInfos = pRegInfo.SWMMUnitInfos;
                    }
                    propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pAssetStorage, (int)SewerAssetType.sSTORAGE);
                }
                else if (pAsset is CyneTra.Core.SWMM.Pump)
                {
                    CyneTra.Core.SWMM.Pump pPump = (CyneTra.Core.SWMM.Pump)pAsset;
                    sID = pPump.AssetId;
                    nTimeStep = pPump.TimeStep;
                    CyneTra.Core.SWMM.Pump? pAssetPump = pSWMMModelInfo.Pumps.FirstOrDefault(p => p.AssetId == sID);
                    if (pAssetPump != null)
                    {
                        pAssetPump.SetTimeStep(nTimeStep);
                        pAssetPump.SetDisplayUnit(true);
                        pAssetPump.UnitInfos = pRegInfo.SWMMUnitInfos;
                    }
                    propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pAssetPump, (int)SewerAssetType.sPUMP);
                }
                else if (pAsset is CyneTra.Core.SWMM.Orifice)
                {
                    CyneTra.Core.SWMM.Orifice pOrifice = (CyneTra.Core.SWMM.Orifice)pAsset;
                    sID = pOrifice.AssetId;
                    nTimeStep = pOrifice.TimeStep;
                    CyneTra.Core.SWMM.Orifice? pAssetOrifice = pSWMMModelInfo.Orifices.FirstOrDefault(p => p.AssetId == sID);
                    if (pAssetOrifice != null)
                    {
                        pAssetOrifice.SetTimeStep(nTimeStep);
                        pAssetOrifice.SetDisplayUnit(true);
                        pAssetOrifice.UnitInfos = pRegInfo.SWMMUnitInfos;
                    }
                    propertyGridModel.SelectedObject = GetTwinCustomerClassDescriptor(pAssetOrifice, (int)SewerAssetType.sORIFICE);
                }
                else if (pAsset is CyneTra.Core.SWMM.Weir)
                {
                    CyneTra.Core.SWMM.Weir pWeir = (CyneTra.Core.SWMM.Weir)pAsset;
                    sID = pWeir.AssetId;
                    nTimeStep = pWeir.TimeStep;
                    CyneTra.Core.SWMM.Weir? pAssetWeir = pSWMMModelInfo.Weirs.FirstOrDefault(p => p.AssetId == sID);
                    if (pAssetWeir != null)
                    {
                        pAssetWeir.SetTimeStep(nTimeStep);
                        pAssetWeir.SetDisplayUnit(true);
                        pAssetWeir.UnitInfos = pRegInfo.SWMMUnitInfos;
                    }
                    // Weirs, outlets and subcatchments are put in the grid directly, without a
                    // descriptor, so no hidden fields or info table fields apply to them.
                    propertyGridModel.SelectedObject = pAssetWeir;
                }
                else if (pAsset is CyneTra.Core.SWMM.Outlet)
                {
                    CyneTra.Core.SWMM.Outlet pOutlet = (CyneTra.Core.SWMM.Outlet)pAsset;
                    sID = pOutlet.AssetId;
                    nTimeStep = pOutlet.TimeStep;
                    CyneTra.Core.SWMM.Outlet? pAssetOutlet = pSWMMModelInfo.Outlets.FirstOrDefault(p => p.AssetId == sID);
                    if (pAssetOutlet != null)
                    {
                        pAssetOutlet.SetTimeStep(nTimeStep);
                        pAssetOutlet.SetDisplayUnit(true);
                        pAssetOutlet.UnitInfos = pRegInfo.SWMMUnitInfos;
                    }
                    propertyGridModel.SelectedObject = pAssetOutlet;
                }
                else if (pAsset is CyneTra.Core.SWMM.Subcatchment)
                {
                    CyneTra.Core.SWMM.Subcatchment pSubcatchment = (CyneTra.Core.SWMM.Subcatchment)pAsset;
                    sID = pSubcatchment.AssetId;
                    nTimeStep = pSubcatchment.TimeStep;
                    CyneTra.Core.SWMM.Subcatchment? pAssetSubcatchment = pSWMMModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == sID);
                    if (pAssetSubcatchment != null)
                    {
                        pAssetSubcatchment.SetTimeStep(nTimeStep);
                        pAssetSubcatchment.SetDisplayUnit(true);
                        pAssetSubcatchment.UnitInfos = pRegInfo.SWMMUnitInfos;
                    }
                    propertyGridModel.SelectedObject = pAssetSubcatchment;
                }
                else if (pAsset is CyneTra.Core.SWMM.Raingage)
                {
                    // Raingages carry no time step or unit settings here; only the model's
                    // instance is looked up and shown.
                    CyneTra.Core.SWMM.Raingage pRaingage = (CyneTra.Core.SWMM.Raingage)pAsset;
                    sID = pRaingage.AssetId;
                    CyneTra.Core.SWMM.Raingage? pAssetRaingage = pSWMMModelInfo.Raingages.FirstOrDefault(p => p.AssetId == sID);
                    propertyGridModel.SelectedObject = pAssetRaingage;
                }
                else if (pAsset is CyneTra.Core.SWMM.OptionGeneral)
                {
                    // SWMM options sit under OptionSimulation. As with water, the instance the
                    // model holds replaces the one being shown.
                    CyneTra.Core.SWMM.OptionGeneral pOptionGeneral = pSWMMModelInfo.OptionSimulation.OptionGeneral;
                    propertyGridModel.SelectedObject = pOptionGeneral;
                }
                else if (pAsset is CyneTra.Core.SWMM.OptionDates)
                {
                    CyneTra.Core.SWMM.OptionDates pOptionDates = pSWMMModelInfo.OptionSimulation.OptionDates;
                    propertyGridModel.SelectedObject = pOptionDates;
                }
                else if (pAsset is CyneTra.Core.SWMM.OptionTimeSteps)
                {
                    CyneTra.Core.SWMM.OptionTimeSteps pOptionTimeSteps = pSWMMModelInfo.OptionSimulation.OptionTimeSteps;
                    propertyGridModel.SelectedObject = pOptionTimeSteps;
                }
                else if (pAsset is CyneTra.Core.SWMM.OptionDynamicWave)
                {
                    CyneTra.Core.SWMM.OptionDynamicWave pOptionDynamicWave = pSWMMModelInfo.OptionSimulation.OptionDynamicWave;
                    propertyGridModel.SelectedObject = pOptionDynamicWave;
                }
                else if (pAsset is CyneTra.Core.SWMM.OptionImplicit)
                {
                    CyneTra.Core.SWMM.OptionImplicit pOptionImplicit = pSWMMModelInfo.OptionSimulation.OptionImplicit;
                    propertyGridModel.SelectedObject = pOptionImplicit;
                }
                else
                {
                    propertyGridModel.SelectedObject = null;
                }
            }
        }

        /// <summary>
        /// Returns the model object behind the grid: the wrapped object when the grid holds a
        /// CustomerClassDescriptor, the selected object itself otherwise, and null when the grid is
        /// empty.
        /// </summary>
        private object? GetActiveAsset()
        {
            object pAsset=propertyGridModel.SelectedObject;
            if (pAsset == null) return null;

            if(pAsset is CustomerClassDescriptor)
            {
                CustomerClassDescriptor pCustomerClass= (CustomerClassDescriptor)pAsset;
                return pCustomerClass.GetObject();
            }
            else return pAsset;
        }
    }
}
