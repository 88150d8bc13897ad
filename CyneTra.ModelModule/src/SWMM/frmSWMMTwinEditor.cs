/*
 * Shows one SWMM asset type from an in-memory model as editable grid rows, with unbound pollutant
 * columns, numeric custom sorting, two-way map selection, saved report layouts and several edit
 * dialogs. Init stores the type, model, time step and flow unit, builds the controls, then
 * ReadDataAsync fills the grid through SetDatasourceAsync. That method prepares every asset
 * object, filters to selected map IDs when there are any and rebuilds the columns, and
 * SetVisibility then hides columns by category. The asset-type combo, the time combo, map
 * selection events and the IModelAttributesSemantic members all feed this same reload path, and
 * m_bInit keeps combo events quiet while Init runs. Cell edits, deletes and table dialogs mark the
 * shared digital twin dirty.
 */
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using CyneTra.AquaView.Contracts;
using DevExpress.Data;
using DevExpress.XtraCharts.Native;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.AssetModule.Utl;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using Pump = CyneTra.Core.SWMM.Pump;
using Junction = CyneTra.Core.SWMM.Junction;
using CyneTra.Editor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.IO;
using System.Windows.Interop;

namespace CyneTra.ModelModule.SWMM
{
    /// <summary>
    /// Implements IModelAttributesSemantic so callers outside the UI can bind a launch, read a
    /// state snapshot, switch the target type and close the form. Switching the target goes through
    /// the same combo and reload path as a user choosing a type by hand.
    /// </summary>
    public class frmSWMMTwinEditor : Form, IModelAttributesSemantic
    {
        /// <summary>
        /// Asset type shown in the grid. Its integer value is used as the cmbAssetType index and as
        /// the layer index passed to the asset module. The combo is filled in enum order starting
        /// at sntJunction, so these casts line up only while sntJunction is the enum's zero value
        /// and the range stays contiguous.
        /// </summary>
        private SewerAssetType m_nType;
        /// <summary>
        /// Model whose asset lists are bound to the grid. Rows are the list objects themselves, and
        /// a filtered view is a new list holding the same objects, so grid edits change this model
        /// directly.
        /// </summary>
        private SWMMModelInfo m_pModelInfo;
        /// <summary>
        /// Zero-based output step. Init may take it from a saved report, the time combo sets it
        /// from its SelectedIndex, SetDatasourceAsync stamps it on each asset, and btnSave_Click
        /// stores it in a report.
        /// </summary>
        private int m_nTimeStep;
        private SWMMFlowUnit m_nFlowUnit;
        /// <summary>
        /// Field names whose columns get Custom sort mode in SetDatasourceAsync; filled once in
        /// InitControls.
        /// </summary>
        private HashSet<string> m_pCustomSortFieldList;
        /// <summary>
        /// Set only by BindNormalModelAttributesLaunch; SetModelAttributesTargetTypeAsync refuses
        /// to run while it is false.
        /// </summary>
        private bool m_isNormalModelAttributesLaunch;

        public frmSWMMTwinEditor()
        {
            InitializeComponent();
        }

        public bool IsNormalModelAttributesLaunch { get { return m_isNormalModelAttributesLaunch; } }
        public string ModelAttributesDomain { get { return m_modelAttributesDomain; } }
        public string ModelAttributesLaunchToken { get { return m_modelAttributesLaunchToken; } }

        /// <summary>
        /// Accepts only "sewer", "storm" or "other". Any other value, null included, throws before
        /// any field is written, so a failed bind leaves the form unbound. A null launch token is
        /// stored as an empty string.
        /// </summary>
        public void BindNormalModelAttributesLaunch(string domain, string launchToken)
        {
            if (domain != "sewer" && domain != "storm" && domain != "other")
                throw new InvalidOperationException("SWMM model Attributes requires the sewer, storm, or legacy other domain.");

            m_isNormalModelAttributesLaunch = true;
            m_modelAttributesDomain = domain;
            m_modelAttributesLaunchToken = launchToken ?? String.Empty;
        }

        /// <summary>
        /// Builds a new snapshot on each call. LifecycleState is derived from IsDisposed, and
        /// CurrentTargetType is the enum name of m_nType, the same text the type combo lists.
        /// </summary>
        public ModelAttributesSemanticState ReadModelAttributesSemanticState()
        {
            return new ModelAttributesSemanticState
            {
                LifecycleState = IsDisposed ? "closed" : "open",
                Domain = m_modelAttributesDomain,
                CurrentTargetType = m_nType.ToString(),
                AvailableTargetTypes = ModelAttributesSemanticTargets.GetSewerTargets()
            };
        }

        /// <summary>
        /// Changes the target by setting the combo index, which raises
        /// cmbAssetType_SelectedIndexChanged synchronously. That handler starts ReadDataAsync and
        /// stores its task in m_modelAttributesTargetRefresh before the setter returns, so the task
        /// handed back is the reload just started. An unknown type string throws, and so does a
        /// form that was not bound as a normal launch.
        /// </summary>
        public Task SetModelAttributesTargetTypeAsync(string targetType)
        {
            if (!m_isNormalModelAttributesLaunch)
                throw new InvalidOperationException("The form is not a normal model Attributes launch.");

            SewerAssetType nType;
            if (!ModelAttributesSemanticTargets.TryParseSewerTarget(targetType, out nType))
                throw new InvalidOperationException("Unsupported Sewer/Storm model Attributes target '" + targetType + "'.");

            // An unchanged index raises no SelectedIndexChanged, so no reload starts and the last
            // stored refresh task, possibly already complete, is returned. The same holds while
            // m_bInit is set, because the handler then returns early.
            if (cmbAssetType.SelectedIndex == (int)nType)
                return m_modelAttributesTargetRefresh;

            cmbAssetType.SelectedIndex = (int)nType;
            return m_modelAttributesTargetRefresh;
        }

        public void CloseModelAttributesSemantic()
        {
            Close();
        }

        #region Data Retriving
        /// <summary>
        /// Treats the first output dictionary as a template. Its first nOutputCount entries are the
        /// standard outputs for the asset kind, and any entries after them are pollutants. It
        /// copies those extra entries by position in Keys order. Example: with 5 entries and
        /// nOutputCount 3, the 4th and 5th keys and their values are returned. Returns null for a
        /// null or empty list or a null first entry.
        /// </summary>
        private Dictionary<String, float> GetPollutantKeys(List<Dictionary<String, float>> pOutputList, int nOutputCount)
        {
            if (pOutputList == null || pOutputList.Count < 1)
                return null;

            Dictionary<String, float> pData = pOutputList[0];
            if (pData == null)
                return null;
            // Equal counts mean the asset has only standard outputs, so there is no pollutant to
            // show and the caller adds no MTRACE_ columns.
            if (pData.Count <= nOutputCount)
                return null;

            List<string> pKeys = pData.Keys.ToList();
            Dictionary<String, float> pPollutantKeys = new Dictionary<string, float>();

            for (int n = nOutputCount; n < pData.Count; n++)
            {
                string sKey = pKeys[n];
                pPollutantKeys.Add(sKey, pData[sKey]);
            }

            return pPollutantKeys;
        }

        /// <summary>
        /// Rebinds the grid to the model list for m_nType and rebuilds every column. With
        /// bSelectedOnly it asks the asset layer for the IDs of selected features. When the layer
        /// or the ID field is missing, or the selection is empty, the full list is bound instead.
        /// Every item of the full list gets the current time step, flow unit, display unit and unit
        /// infos before filtering. The method also resets m_nSelectCount, m_nTotalCount and
        /// pTraceOutput, which the window title and the unbound columns read.
        /// </summary>
        private async Task<bool> SetDatasourceAsync(bool bSelectedOnly)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return false;

            bool bDisplayUnit = pRegInfo.DisplayUnit;

            List<string> pSelectionFilter = null;
            var pFeatureLayer = AssetModule.AssetModule.GetAssetLayer((int)m_nType);
            string sIDField = pRegInfo.LayerMappingInfo((int)m_nType).IDField;
            // Without a selection request pSelectionFilter stays null, which makes m_nSelectCount
            // 0 and binds the whole list.
            if (bSelectedOnly)
            {
                if (pFeatureLayer != null && !string.IsNullOrEmpty(sIDField))
                {
                    pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
                }
            }
            // m_nSelectCount counts the IDs returned by the map, including any that match no model
            // item, so the title can report more selected than rows shown.
            m_nSelectCount = 0;
            if (pSelectionFilter != null)
                m_nSelectCount = pSelectionFilter.Count;
            // Columns are cleared before rebinding so that PopulateColumns starts from the new
            // type's properties and the previous type's MTRACE_ columns are dropped.
            gridViewReport.Columns.Clear();
            
            // Reset here so that a type with no items, or Raingage, which never sets it, does not
            // inherit the previous type's pollutant columns.
            pTraceOutput = null;

            m_nTotalCount = 0;

            switch (m_nType)
            {
                // Each case follows the same steps: count every item, read pollutant keys from the
                // first item's output, prepare every item, then filter with an inner join on
                // AssetId. Node types pass the node output count, so their pollutant slice starts
                // after the node outputs. Example: 100 junctions and 3 selected IDs that all match
                // give m_nTotalCount 100 and 3 rows. An ID with no matching junction adds no row.
                case SewerAssetType.sntJunction:
                    List<Junction> pJunctionList = m_pModelInfo.Junctions;
                    if (pJunctionList != null && pJunctionList.Count > 0)
                    {
                        m_nTotalCount = pJunctionList.Count;
                        if (m_nTotalCount > 0)
                            pTraceOutput = GetPollutantKeys(pJunctionList[0].Output, SWMMModelInfo.SWMM_Node_Output_Count);
                        foreach (var item in pJunctionList)
                        {
                            item.SetTimeStep(m_nTimeStep);
                            item.SetFlowUnit((int)m_nFlowUnit);
                            item.SetDisplayUnit(bDisplayUnit);
                            item.UnitInfos = pRegInfo.SWMMUnitInfos;
                        }
                        // The join keeps the model's item order. A non-empty selection that
                        // matches nothing binds an empty list, not the whole list.
                        if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                            pJunctionList = (from up in pJunctionList join id in pSelectionFilter on up.AssetId equals id select up).ToList<Junction>();
                    }
                    // A null model list is bound as it is, which leaves the grid with no rows and,
                    // after PopulateColumns, no columns, so the column steps below are skipped.
                    gridReport.DataSource = pJunctionList;
                    break;
                case SewerAssetType.sntOutfall:
                    List<Outfall> pOutfallList = m_pModelInfo.Outfalls;
                    if (pOutfallList != null && pOutfallList.Count > 0)
                    {
                        m_nTotalCount = pOutfallList.Count;
                        if (m_nTotalCount > 0)
                            pTraceOutput = GetPollutantKeys(pOutfallList[0].Output, SWMMModelInfo.SWMM_Node_Output_Count);
                        foreach (var item in pOutfallList)
                        {
                            item.SetTimeStep(m_nTimeStep);
                            item.SetFlowUnit((int)m_nFlowUnit);
                            item.SetDisplayUnit(bDisplayUnit);
                            item.UnitInfos = pRegInfo.SWMMUnitInfos;
                        }
                        if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                            pOutfallList = (from up in pOutfallList join id in pSelectionFilter on up.AssetId equals id select up).ToList<Outfall>();
                    }
                    gridReport.DataSource = pOutfallList;
                    break;
                case SewerAssetType.sntDivider:
                    List<Divider> pDividerList = m_pModelInfo.Dividers;
                    if (pDividerList != null && pDividerList.Count > 0)
                    {
                        m_nTotalCount = pDividerList.Count;
                        if (m_nTotalCount > 0)
                            pTraceOutput = GetPollutantKeys(pDividerList[0].Output, SWMMModelInfo.SWMM_Node_Output_Count);
                        foreach (var item in pDividerList)
                        {
                            item.SetTimeStep(m_nTimeStep);
                            item.SetFlowUnit((int)m_nFlowUnit);
                            item.SetDisplayUnit(bDisplayUnit);
                            item.UnitInfos = pRegInfo.SWMMUnitInfos;
                        }
                        if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                            pDividerList = (from up in pDividerList join id in pSelectionFilter on up.AssetId equals id select up).ToList<Divider>();
                    }
                    gridReport.DataSource = pDividerList;
                    break;
                case SewerAssetType.sntStorage:
                    List<Storage> pStorageList = m_pModelInfo.Storages;
                    if (pStorageList != null && pStorageList.Count > 0)
                    {
                        m_nTotalCount = pStorageList.Count;
                        if (m_nTotalCount > 0)
                            pTraceOutput = GetPollutantKeys(pStorageList[0].Output, SWMMModelInfo.SWMM_Node_Output_Count);
                        foreach (var item in pStorageList)
                        {
                            item.SetTimeStep(m_nTimeStep);
                            item.SetFlowUnit((int)m_nFlowUnit);
                            item.SetDisplayUnit(bDisplayUnit);
                            item.UnitInfos = pRegInfo.SWMMUnitInfos;
                        }
                        if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                            pStorageList = (from up in pStorageList join id in pSelectionFilter on up.AssetId equals id select up).ToList<Storage>();
                    }
                    gridReport.DataSource = pStorageList;
                    break;
                // Pump, Orifice, Weir, Outlet and Conduit pass SWMM_Link_Output_Count, so their
                // pollutant slice skips the link outputs rather than the node outputs.
                case SewerAssetType.sntPump:
                    List<Pump> pPumpList = m_pModelInfo.Pumps;
                    if (pPumpList != null && pPumpList.Count > 0)
                    {
                        m_nTotalCount = pPumpList.Count;
                        if (m_nTotalCount > 0)
                            pTraceOutput = GetPollutantKeys(pPumpList[0].Output, SWMMModelInfo.SWMM_Link_Output_Count);
                        foreach (var item in pPumpList)
                        {
                            item.SetTimeStep(m_nTimeStep);
                            item.SetFlowUnit((int)m_nFlowUnit);
                            item.SetDisplayUnit(bDisplayUnit);
                            item.UnitInfos = pRegInfo.SWMMUnitInfos;
                        }
                        if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                            pPumpList = (from up in pPumpList join id in pSelectionFilter on up.AssetId equals id select up).ToList<Pump>();
                    }
                    gridReport.DataSource = pPumpList;
                    break;
                case SewerAssetType.sntOrifice:
                    List<Orifice> pOrificeList = m_pModelInfo.Orifices;
                    if (pOrificeList != null && pOrificeList.Count > 0)
                    {
                        m_nTotalCount = pOrificeList.Count;
                        if (m_nTotalCount > 0)
                            pTraceOutput = GetPollutantKeys(pOrificeList[0].Output, SWMMModelInfo.SWMM_Link_Output_Count);
                        foreach (var item in pOrificeList)
                        {
                            item.SetTimeStep(m_nTimeStep);
                            item.SetFlowUnit((int)m_nFlowUnit);
                            item.SetDisplayUnit(bDisplayUnit);
                            item.UnitInfos = pRegInfo.SWMMUnitInfos;
                        }
                        if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                            pOrificeList = (from up in pOrificeList join id in pSelectionFilter on up.AssetId equals id select up).ToList<Orifice>();
                    }
                    gridReport.DataSource = pOrificeList;
                    break;
                case SewerAssetType.sntWeir:
                    List<Weir> pWeirList = m_pModelInfo.Weirs;
                    if (pWeirList != null && pWeirList.Count > 0)
                    {
                        m_nTotalCount = pWeirList.Count;
                        if (m_nTotalCount > 0)
                            pTraceOutput = GetPollutantKeys(pWeirList[0].Output, SWMMModelInfo.SWMM_Link_Output_Count);
                        foreach (var item in pWeirList)
                        {
                            item.SetTimeStep(m_nTimeStep);
                            item.SetFlowUnit((int)m_nFlowUnit);
                            item.SetDisplayUnit(bDisplayUnit);
                            item.UnitInfos = pRegInfo.SWMMUnitInfos;
                        }
                        if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                            pWeirList = (from up in pWeirList join id in pSelectionFilter on up.AssetId equals id select up).ToList<Weir>();
                    }
                    gridReport.DataSource = pWeirList;
                    break;
                case SewerAssetType.sntOutlet:
                    List<Outlet> pOutletList = m_pModelInfo.Outlets;
                    if (pOutletList != null && pOutletList.Count > 0)
                    {
                        m_nTotalCount = pOutletList.Count;
                        if (m_nTotalCount > 0)
                            pTraceOutput = GetPollutantKeys(pOutletList[0].Output, SWMMModelInfo.SWMM_Link_Output_Count);
                        foreach (var item in pOutletList)
                        {
                            item.SetTimeStep(m_nTimeStep);
                            item.SetFlowUnit((int)m_nFlowUnit);
                            item.SetDisplayUnit(bDisplayUnit);
                            item.UnitInfos = pRegInfo.SWMMUnitInfos;
                        }
                        if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                            pOutletList = (from up in pOutletList join id in pSelectionFilter on up.AssetId equals id select up).ToList<Outlet>();
                    }
                    gridReport.DataSource = pOutletList;
                    break;
                case SewerAssetType.sntConduit:
                    List<Conduit> pConduitList = m_pModelInfo.Conduits;
                    if (pConduitList != null && pConduitList.Count > 0)
                    {
                        m_nTotalCount = pConduitList.Count;
                        if (m_nTotalCount > 0)
                            pTraceOutput = GetPollutantKeys(pConduitList[0].Output, SWMMModelInfo.SWMM_Link_Output_Count);
                        foreach (var item in pConduitList)
                        {
                            item.SetTimeStep(m_nTimeStep);
                            item.SetFlowUnit((int)m_nFlowUnit);
                            item.SetDisplayUnit(bDisplayUnit);
                            item.UnitInfos = pRegInfo.SWMMUnitInfos;
                        }
                        if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                            pConduitList = (from up in pConduitList join id in pSelectionFilter on up.AssetId equals id select up).ToList<Conduit>();
                    }
                    gridReport.DataSource = pConduitList;
                    break;
                // Subcatchments use their own standard output count before the pollutant entries.
                case SewerAssetType.sntSubcatchment:
                    List<Subcatchment> pSubcatchmentList = m_pModelInfo.Subcatchments;
                    if (pSubcatchmentList != null && pSubcatchmentList.Count > 0)
                    {
                        m_nTotalCount = pSubcatchmentList.Count;
                        if (m_nTotalCount > 0)
                            pTraceOutput = GetPollutantKeys(pSubcatchmentList[0].Output, SWMMModelInfo.SWMM_Subcatch_Output_Count);
                        foreach (var item in pSubcatchmentList)
                        {
                            item.SetTimeStep(m_nTimeStep);
                            item.SetFlowUnit((int)m_nFlowUnit);
                            item.SetDisplayUnit(bDisplayUnit);
                            item.UnitInfos = pRegInfo.SWMMUnitInfos;
                        }
                        if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                            pSubcatchmentList = (from up in pSubcatchmentList join id in pSelectionFilter on up.AssetId equals id select up).ToList<Subcatchment>();
                    }
                    gridReport.DataSource = pSubcatchmentList;
                    break;
                // Raingages have no output handling: pTraceOutput stays null and the items are not
                // prepared. Only the selection filter applies.
                case SewerAssetType.sntRaingage:
                    List<Raingage> pRaingageList = m_pModelInfo.Raingages;
                    if (pRaingageList != null && pRaingageList.Count > 0)
                    {
                        m_nTotalCount = pRaingageList.Count;
                        if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                            pRaingageList = (from up in pRaingageList join id in pSelectionFilter on up.AssetId equals id select up).ToList<Raingage>();
                    }
                    gridReport.DataSource = pRaingageList;
                    break;
            }

            // PopulateColumns builds the columns from the bound list's item type. The steps below
            // adjust those columns, and SetVisibility later hides some of them.
            gridViewReport.PopulateColumns();

            // set custom compare
            for(int n=0;n<gridViewReport.Columns.Count;n++)
            {
                string sField =gridViewReport.Columns[n].FieldName;
                // Only fields listed in m_pCustomSortFieldList get Custom sort mode, which routes
                // their sorting to gridViewReport_CustomColumnSort. All other columns keep the
                // grid's default comparison.
                if (!m_pCustomSortFieldList.Contains(sField))
                {
                }
                else
                    gridViewReport.Columns[n].SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
                   
            }

            if (gridViewReport.Columns.Count > 0)
            {
                // The group summary counts rows by the Active field. It is added only when columns
                // exist, so a grid bound to nothing is left alone.
                gridViewReport.GroupSummary.Clear();
                gridViewReport.GroupSummary.Add(SummaryItemType.Count, "Active");
            }

            if (m_nType != SewerAssetType.sntRaingage && gridViewReport.Columns.Count > 0)
            {
                // Each pollutant key gets an unbound decimal column named MTRACE_ plus the key,
                // filled on demand by gridViewReport_CustomUnboundColumnData and shown read-only
                // with two decimals. The bound Quality column is hidden first, which requires
                // every non-Raingage type to expose a Quality property. Example: key Lead with
                // unit mg/L is captioned "Lead (mg/L)", and an empty unit gives just "Lead".
                if(pTraceOutput!= null && pTraceOutput.Count > 0)
                {
                    gridViewReport.Columns["Quality"].Visible = false;
                    foreach (var item in pTraceOutput)
                    {
                        string sUnit = m_pModelInfo.GetPollutantUnit(item.Key);
                        GridColumn colTrace = new GridColumn();
                        colTrace.FieldName = "MTRACE_" + item.Key;
                        colTrace.Caption = item.Key + (string.IsNullOrEmpty(sUnit) ? "" : " (" + sUnit + ")");
                        colTrace.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                        colTrace.DisplayFormat.FormatString = "n2";
                        colTrace.UnboundType = DevExpress.Data.UnboundColumnType.Decimal;
                        colTrace.OptionsColumn.AllowEdit = false;
                        colTrace.Visible = true;
                        gridViewReport.Columns.Add(colTrace);
                    }
                }
            }

            // Runs after the MTRACE_ columns are added, so GetCategoryType classes them as Output
            // and they follow that category's visibility flag.
            SetVisibility();

            gridViewReport.RefreshData();

            return true;
        }

        /// <summary>
        /// Fills MTRACE_ cells. It strips the prefix and reads that key from the row object's first
        /// output dictionary, the same entry GetPollutantKeys sampled to build the columns.
        /// Example: column MTRACE_Lead on a Conduit row returns Output[0]["Lead"]. A row whose
        /// object does not match m_nType, or that has no output, leaves e.Value unset and the cell
        /// shows nothing.
        /// </summary>
        private void gridViewReport_CustomUnboundColumnData(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnDataEventArgs e)
        {
            // Set-data requests are ignored; these columns have editing turned off.
            if (!e.IsGetData) return;

            string sField = e.Column.FieldName;
            if (string.IsNullOrEmpty(sField) || sField.IndexOf("MTRACE_") < 0)
                return;

            sField = CyneTra.Core.Utl.StringHandling.TrimFirstToken(sField, "MTRACE_");
            if (string.IsNullOrEmpty(sField)) return;

            GridView view = sender as GridView;
            // e.ListSourceRowIndex is the index in the data source. Converting it to a row handle
            // and passing that to GetRow returns the bound asset object.
            object obj = view.GetRow(view.GetRowHandle(e.ListSourceRowIndex));
            if (obj == null) return;

            List<Dictionary<String, float>> pOutput = null;

            // There is no Raingage case: its rows leave pOutput null and the method returns early.
            switch(m_nType)
            {
              
                case SewerAssetType.sntJunction:
                    if (!(obj is Junction))
                        return;
                    pOutput = ((Junction)obj).Output;
                    break;
                case SewerAssetType.sntOutfall:
                    if (!(obj is Outfall))
                        return;
                    pOutput = ((Outfall)obj).Output;
                    break;
                case SewerAssetType.sntDivider:
                    if (!(obj is Divider))
                        return;
                    pOutput = ((Divider)obj).Output;
                    break;
                case SewerAssetType.sntStorage:
                    if (!(obj is Storage))
                        return;
                    pOutput = ((Storage)obj).Output;
                    break;
                case SewerAssetType.sntPump:
                    if (!(obj is Pump))
                        return;
                    pOutput = ((Pump)obj).Output;
                    break;
                case SewerAssetType.sntOrifice:
                    if (!(obj is Orifice))
                        return;
                    pOutput = ((Orifice)obj).Output;
                    break;
                case SewerAssetType.sntWeir:
                    if (!(obj is Weir))
                        return;
                    pOutput = ((Weir)obj).Output;
                    break;
                case SewerAssetType.sntOutlet:
                    if (!(obj is Outlet))
                        return;
                    pOutput = ((Outlet)obj).Output;
                    break;
                case SewerAssetType.sntConduit:
                    if (!(obj is Conduit))
                        return;
                    pOutput = ((Conduit)obj).Output;
                    break;
                case SewerAssetType.sntSubcatchment:
                    if (!(obj is Subcatchment))
                        return;
                    pOutput = ((Subcatchment)obj).Output;
                    break;
            }
            if (pOutput == null || pOutput.Count < 1)
                return;

            Dictionary<String, float> pData = null;
            pData = pOutput[0];
            if (pData == null) return;
            e.Value = pData[sField];
        }
        #endregion

        #region Init Controls
        /// <summary>
        /// Pollutant entries from GetPollutantKeys for the current type; only the keys are used, to
        /// create MTRACE_ columns. Null when the type has no pollutant outputs.
        /// </summary>
        private Dictionary<string, float> pTraceOutput = null;

        /// <summary>
        /// True while Init runs. The combo handlers check it so that setting
        /// cmbAssetType.SelectedIndex inside ReadDataAsync does not start a second reload.
        /// </summary>
        private bool m_bInit = false;
        /// <summary>
        /// When true, SetVisibility shows only Summary-category columns and ignores the user's
        /// category flags and excluded fields.
        /// </summary>
        private bool m_bForceSummary = false;
        /// <summary>
        /// Counts for the window title: IDs selected on the map, and all items of the current type
        /// before filtering.
        /// </summary>
        long m_nSelectCount = 0;
        long m_nTotalCount = 0;
        /// <summary>
        /// Fills the type combo from sntJunction through sntRaingage in enum order, so a combo
        /// index can be cast straight back to SewerAssetType. It then fills the time combo, builds
        /// the custom-sort field set and sets the grid's selection, row indicator and key handling.
        /// </summary>
        private bool InitControls()
        {
            cmbAssetType.Items.Clear();
            for (SewerAssetType nType = SewerAssetType.sntJunction; nType <= SewerAssetType.sntRaingage; nType++)
            {
                cmbAssetType.Items.Add(nType.ToString());
            }

            PopulateTimeCombo(cmbTime);

            // Values of these fields are sorted by the number before the first space of their text
            // (see gridViewReport_CustomColumnSort) rather than by the grid's default comparison.
            // A new numeric output field needs to be added here to get that sorting.
            m_pCustomSortFieldList = new HashSet<string>();
            m_pCustomSortFieldList.Add("Depth");
            m_pCustomSortFieldList.Add("Head");
            m_pCustomSortFieldList.Add("Volume");
            m_pCustomSortFieldList.Add("LateralInflow");
            m_pCustomSortFieldList.Add("TotalInflow");
            m_pCustomSortFieldList.Add("Flooding");
            m_pCustomSortFieldList.Add("AvgDepth");
            m_pCustomSortFieldList.Add("MaxDepth");
            m_pCustomSortFieldList.Add("MaxHead");
            m_pCustomSortFieldList.Add("MaxLatInflow");
            m_pCustomSortFieldList.Add("MaxTotalInflow");
            m_pCustomSortFieldList.Add("MaxFlooding");

            m_pCustomSortFieldList.Add("Flow");
            m_pCustomSortFieldList.Add("Velocity");
            m_pCustomSortFieldList.Add("Capacity");
            m_pCustomSortFieldList.Add("AvgFlow");
            m_pCustomSortFieldList.Add("MaxFlow");
            m_pCustomSortFieldList.Add("MaxVelocity");
            m_pCustomSortFieldList.Add("MaxCapacity");
            m_pCustomSortFieldList.Add("RemainCapacity");
            m_pCustomSortFieldList.Add("ProposedSize");

            m_pCustomSortFieldList.Add("Freeboard");
            m_pCustomSortFieldList.Add("MinFreeboard");
            m_pCustomSortFieldList.Add("DesignCapacity");
            m_pCustomSortFieldList.Add("RemainDesignCapacity");
            m_pCustomSortFieldList.Add("PeakFlow");
            m_pCustomSortFieldList.Add("PeakDepth");
            m_pCustomSortFieldList.Add("LatInflowVol");
            m_pCustomSortFieldList.Add("TotalInflowVol");

            m_pCustomSortFieldList.Add("BalanceErr");
            m_pCustomSortFieldList.Add("SurchargedHr");
            m_pCustomSortFieldList.Add("MaxHeightAboveCrown");
            m_pCustomSortFieldList.Add("MinDepthBelowRim");
            // node
            m_pCustomSortFieldList.Add("FloodedHr");
            m_pCustomSortFieldList.Add("TotalFloodVol");
            m_pCustomSortFieldList.Add("MaxPondDepth");
            // storage
            m_pCustomSortFieldList.Add("AvgVolume");
            m_pCustomSortFieldList.Add("MaxVolume");
            m_pCustomSortFieldList.Add("MaxOutflow");

            // A width of 60 leaves room for the row numbers drawn by
            // gridViewReport_CustomDrawRowIndicator.
            gridViewReport.OptionsView.ShowIndicator = true;
            gridViewReport.IndicatorWidth = 60;

            // Cell-level multi-select is needed by the paste handler, which writes from the
            // focused column, and by GetSelectedAssetIds(true), which checks every visible cell of
            // a row.
            gridViewReport.OptionsSelection.MultiSelect = true;
            gridViewReport.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
            // Ctrl+C copies without headers; btnCopy_Click turns headers on only for its own
            // whole-grid copy.
            gridViewReport.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridReport.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);
            gridViewReport.CustomDrawRowIndicator += new DevExpress.XtraGrid.Views.Grid.RowIndicatorCustomDrawEventHandler(gridViewReport_CustomDrawRowIndicator);

            return true;
        }

        /// <summary>
        /// Shows 1-based row numbers, so handle 0 is labelled 1. Negative handles, which the grid
        /// gives to group rows, keep the default text.
        /// </summary>
        private void gridViewReport_CustomDrawRowIndicator(object sender, DevExpress.XtraGrid.Views.Grid.RowIndicatorCustomDrawEventArgs e)
        {
            if (e.Info.IsRowIndicator)
            {
                if (e.RowHandle < 0)
                    return;
                int rowNumber = e.RowHandle + 1;
                e.Info.DisplayText = rowNumber.ToString();
            }
        }

        #region Copy Paste

        /// <summary>
        /// On Ctrl+V it splits the clipboard text into lines and writes each line into consecutive
        /// rows starting at the focused row. It stops when the next row handle is invalid. Example:
        /// three lines pasted at row handle 98 of 100 rows fill rows 98 and 99, then stop.
        /// Splitting on both CR and LF with RemoveEmptyEntries drops blank lines. Any exception is
        /// swallowed, and the key press is then not marked handled.
        /// </summary>
        private void grid_ProcessGridKey(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Control && e.KeyCode == Keys.V)
                {
                    string[] data = ClipboardData.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    if (data.Length < 1)
                        return;

                    int rowHandle = gridViewReport.FocusedRowHandle;
                    foreach (string sData in data)
                    {
                        AddRow(sData, rowHandle++);
                        // rowHandle was already advanced by the post-increment, so this checks the
                        // row the next line would go to.
                        if (!gridViewReport.IsValidRowHandle(rowHandle))
                        {
                            break;
                        }
                    }
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes tab-separated values into one row, starting at the focused column and moving
        /// right in visible order. Values past the last visible column are dropped. Example: "a",
        /// "b", "c" with focus on the second-to-last visible column writes a and b and drops c.
        /// Each value goes in as a string, and each write raises CellValueChanged, which marks the
        /// twin dirty.
        /// </summary>
        private void AddRow(string data, int rowHandle)
        {
            // An empty line writes nothing; the caller still advances to the next row.
            if (data == string.Empty)
                return;
            string[] split = data.Split('\t');

            int nStart = gridViewReport.FocusedColumn.VisibleIndex;

            for (int i = 0; i < split.Length; i++)
            {
                if (nStart + i >= gridViewReport.VisibleColumns.Count)
                    return;
                gridViewReport.SetRowCellValue(rowHandle, gridViewReport.VisibleColumns[nStart + i], split[i]);

            }
        }
        #endregion

        /// <summary>
        /// Lists one time entry per reported step from the active scenario's output file. Entry i
        /// is the start date plus i times the step length in days, formatted by GetSWMMTime.
        /// Example: delta 300 seconds is 300/86400 of a day per step, so the first entry is 300
        /// seconds after the start, not the start itself. If the file cannot be read, the combo
        /// stays empty and nothing is selected.
        /// </summary>
        private void PopulateTimeCombo(ToolStripComboBox cmbTime)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            // Converts the zero-based step to one-based for the range test below.
            int nTimeStep = m_nTimeStep + 1;
            cmbTime.Items.Clear();

            string sArrayFile = pRegInfo.ActiveScenario;
            string sTitle = "";
            double dStartDate = 0;
            long delta = 0;
            long count = 0;
            if (!AssetModule.AssetModule.ReadSWMMOutputTimeInfo(sArrayFile, ref dStartDate, ref delta, ref count, ref sTitle))
                return;

            double day = delta / 86400.0;

            string swmmTime = "";

            int n = 0;
            for (long i = 1; i <= count; i++)
            {
                double value = dStartDate + day * i;


                swmmTime = SWMMModelInfo.GetSWMMTime(value);
                cmbTime.Items.Add(swmmTime);
            }
            // The stored step is restored only when it falls before the last two entries;
            // otherwise the first entry is selected. Example: with 10 entries, m_nTimeStep 4 gives
            // index 4, while 8 or 9 falls back to index 0. Init calls this with m_bInit set, so
            // the selection raises no reload.
            if (nTimeStep > 0 && cmbTime.Items.Count > 0 && nTimeStep < cmbTime.Items.Count - 1)
            {
                cmbTime.SelectedIndex = nTimeStep - 1;
            }
            else if (cmbTime.Items.Count > 0)
            {
                cmbTime.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Syncs the combo to m_nType, reloads the grid for the map selection and writes the title
        /// as the type name plus "(selected of total selected)", for example "Twin Attributes -
        /// sntConduit (3 of 120 selected)". Setting SelectedIndex raises the combo handler only
        /// when the index changes. Callers are Init, with m_bInit set, and the combo handler and
        /// the map handler, where the index already matches, so this does not call itself again.
        /// </summary>
        private async Task<bool> ReadDataAsync()
        {
            cmbAssetType.SelectedIndex = (int)m_nType;

            var pFeatureLayer = AssetModule.AssetModule.GetAssetLayer((int)m_nType);
            string sIDField = AssetService.GetInstance().AssetRegInfo.LayerMappingInfo((int)m_nType).IDField;
            if (pFeatureLayer != null && !string.IsNullOrEmpty(sIDField))
            {
                var selectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
            }

            // Requests selected rows each time; with no map selection, SetDatasourceAsync binds
            // the full list and the title shows 0 of N.
            await SetDatasourceAsync(true);
            string sSelected = string.Format(" ({0} of {1} selected)", m_nSelectCount, m_nTotalCount);
            this.Text = "Twin Attributes - " + m_nType.ToString() + sSelected;

            return true;
        }
        /// <summary>
        /// Entry point to call before showing the form. It stores the inputs, letting a saved
        /// report's time step replace nTimeStep, then builds the controls and loads the data while
        /// m_bInit keeps combo events from reloading. It then restores a saved grid layout and
        /// creates the time-series editor. m_bInit is cleared only when every step succeeds; a null
        /// model or a failed step returns false first.
        /// </summary>
        public async Task<bool> Init(SewerAssetType nType, SWMMModelInfo pModelInfo, int nTimeStep, SWMMFlowUnit nFlowUnit, bool bForceSummary = false, ReportInfo pReportInfo = null)
        {
            m_bInit = true;
            m_nType = nType;
            m_pModelInfo = pModelInfo;
            m_nTimeStep = nTimeStep;
            if (pReportInfo != null)
                m_nTimeStep = pReportInfo.TimeStep;
            m_nFlowUnit = nFlowUnit;
            m_bForceSummary = bForceSummary;
            if (m_pModelInfo == null) return false;
            // Must follow the time step assignment because PopulateTimeCombo selects its entry
            // from m_nTimeStep.
            if (!InitControls())
                return false;
            if (!(await ReadDataAsync())) return false;

            SetTimeControlVisibility();

            // A report's layout file is the .xml saved next to its .json by btnSave_Click. It is
            // restored after the data load so it applies to the populated columns. A missing file
            // is skipped, and a file that fails to load is ignored, leaving the freshly built
            // layout.
            if (pReportInfo != null)
            {
                string sPath = AssetService.GetInstance().GetSavedReportPath(false);
                string sFile = Path.Combine(sPath, pReportInfo.Name + ".xml");
                if (File.Exists(sFile))
                {
                    try
                    {
                        gridViewReport.RestoreLayoutFromXml(sFile);
                    }
                    catch
                    {
                    }
                }
            }

            // The lookup editor lists time-series names from the shared combo data and turns off
            // typing, so a cell can only take a listed name. Its single ellipsis button is tagged
            // so the click handler can recognise it. gridViewReport_CustomRowCellEdit assigns this
            // editor to TimeSeries cells.
            m_pTimeSeriesEditor = new DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit();
            m_pTimeSeriesEditor.DataSource = CyneTra.Editor.EditorComboData.GetComboValueList(ComboDataType.cdtTimeSeries);
            m_pTimeSeriesEditor.ShowHeader = false;
            m_pTimeSeriesEditor.ShowFooter = false;
            m_pTimeSeriesEditor.TextEditStyle = TextEditStyles.DisableTextEditor;
            var dialogButton = new EditorButton(ButtonPredefines.Ellipsis);
            dialogButton.Kind = ButtonPredefines.Ellipsis;
            dialogButton.Tag = "TSEditDialog";
            m_pTimeSeriesEditor.Buttons.Clear();
            m_pTimeSeriesEditor.Buttons.Add(dialogButton);
            m_pTimeSeriesEditor.ButtonClick += TimeSeriesButtonEditor_ButtonClick;

            // After any sort, scrolls to the top and focuses the first row.
            gridViewReport.EndSorting += (s, e) =>
            {
                gridViewReport.TopRowIndex = 0;
                gridViewReport.FocusedRowHandle = 0;
            };
            m_bInit = false;
            return true;
        }

        /// <summary>
        /// Reads the chosen name, validates the editor and closes it so the value is committed to
        /// the row before a model command opens that time series for editing. An empty value only
        /// commits the edit.
        /// </summary>
        void TimeSeriesButtonEditor_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            var tag = e.Button.Tag as string;
            if (tag != null && tag == "TSEditDialog")
            {
                ButtonEdit edit = sender as ButtonEdit;
                if (edit == null) return;

                string sTSName = edit.EditValue?.ToString();
                edit.DoValidate();

                gridViewReport.CloseEditor(); //workaround for not update columne changed.

                if (!string.IsNullOrEmpty(sTSName))
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.ModelCmdEditTS, ID = sTSName });
            }
        }

        private RepositoryItemLookUpEdit m_pTimeSeriesEditor = null;
        private bool m_bCopy = false;
        /// <summary>
        /// Task of the latest reload started by the asset-type combo. It starts as a completed task
        /// so SetModelAttributesTargetTypeAsync has something to return before any change.
        /// </summary>
        private Task<bool> m_modelAttributesTargetRefresh = Task.FromResult(true);
        private string m_modelAttributesDomain = String.Empty;
        private string m_modelAttributesLaunchToken = String.Empty;
        /// <summary>
        /// Shows the time separator, label and combo only when the flag at index 5 of
        /// WaterCategaryVisible is set. The same array drives the column categories in
        /// SetVisibility.
        /// </summary>
        private void SetTimeControlVisibility()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            bool bWaterQuality = pRegInfo.WaterCategaryVisible[5];
            sepTime.Visible = bWaterQuality;
            lblTime.Visible = bWaterQuality;
            cmbTime.Visible = bWaterQuality;
        }
        /// <summary>
        /// Casts the focused row to the class for m_nType and returns its AssetId, or an empty
        /// string when nothing is focused or the ID is empty. The direct casts require the bound
        /// list to match m_nType, which SetDatasourceAsync keeps true.
        /// </summary>
        private string GetFocusedAssetID()
        {
            if (gridViewReport.GetFocusedRow() == null)
                return "";
            string sAssetId = "";
            switch (m_nType)
            {
                case SewerAssetType.sntJunction:
                    Junction pJunction = (Junction)gridViewReport.GetFocusedRow();
                    if (pJunction != null)
                        sAssetId = pJunction.AssetId;
                    break;
                case SewerAssetType.sntOutfall:
                    Outfall pOutfall = (Outfall)gridViewReport.GetFocusedRow();
                    if (pOutfall != null)
                        sAssetId = pOutfall.AssetId;
                    break;
                case SewerAssetType.sntDivider:
                    Divider pDivider = (Divider)gridViewReport.GetFocusedRow();
                    if (pDivider != null)
                        sAssetId = pDivider.AssetId;
                    break;
                case SewerAssetType.sntStorage:
                    Storage pStorage = (Storage)gridViewReport.GetFocusedRow();
                    if (pStorage != null)
                        sAssetId = pStorage.AssetId;
                    break;
                case SewerAssetType.sntPump:
                    Pump pPump = (Pump)gridViewReport.GetFocusedRow();
                    if (pPump != null)
                        sAssetId = pPump.AssetId;
                    break;
                case SewerAssetType.sntOrifice:
                    Orifice pOrifice = (Orifice)gridViewReport.GetFocusedRow();
                    if (pOrifice != null)
                        sAssetId = pOrifice.AssetId;
                    break;
                case SewerAssetType.sntWeir:
                    Weir pWeir = (Weir)gridViewReport.GetFocusedRow();
                    if (pWeir != null)
                        sAssetId = pWeir.AssetId;
                    break;
                case SewerAssetType.sntOutlet:
                    Outlet pOutlet = (Outlet)gridViewReport.GetFocusedRow();
                    if (pOutlet != null)
                        sAssetId = pOutlet.AssetId;
                    break;
                case SewerAssetType.sntConduit:
                    Conduit pConduit = (Conduit)gridViewReport.GetFocusedRow();
                    if (pConduit != null)
                        sAssetId = pConduit.AssetId;
                    break;
                case SewerAssetType.sntSubcatchment:
                    Subcatchment pSubcatchment = (Subcatchment)gridViewReport.GetFocusedRow();
                    if (pSubcatchment != null)
                        sAssetId = pSubcatchment.AssetId;
                    break;
                case SewerAssetType.sntRaingage:
                    Raingage pRaingage = (Raingage)gridViewReport.GetFocusedRow();
                    if (pRaingage != null)
                        sAssetId = pRaingage.AssetId;
                    break;
            }
            if (String.IsNullOrEmpty(sAssetId))
                return "";
            return sAssetId;
        }

        private void gridViewReport_CustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e)
        {
        }
        #endregion

        #region Buttons

        private async void btnMap_Click(object sender, EventArgs e)
        {

        }

        private void gridViewReport_MouseDown(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Saves the current view as a named report. The dialog fills pReportInfo, then a .json
        /// holding the type, the time step and an optional selection is written, followed by a .xml
        /// grid layout with the same name. Cancelling, an empty name, no report folder or a failed
        /// .json save all stop before the layout is written.
        /// </summary>
        private async void btnSave_Click(object sender, EventArgs e)
        {
            ReportInfo pReportInfo = new ReportInfo();
            pReportInfo.AssetType = (int)m_nType;

            frmCreateSavedReport frm = new frmCreateSavedReport();
            if (!(await frm.Init(pReportInfo)))
                return;
            frm.ShowDialog();
            if (!frm.m_bOK) return;
            if(string.IsNullOrEmpty(pReportInfo.Name))
            {
                return;
            }

            string sPath = AssetService.GetInstance().GetSavedReportPath(true);
            if (string.IsNullOrEmpty(sPath))
                return;
            bool bAddNew = true;
            // Decided before saving: an existing .json means an overwrite, so the report list is
            // refreshed instead of getting a second entry.
            if (File.Exists(Path.Combine(sPath, pReportInfo.Name + ".json")))
            {
                bAddNew = false;
            }
           
            // SelectionInfo(false) is filled by the asset module with the current map selection;
            // without the option the report carries no selection.
            if(pReportInfo.SaveSelection)
            {
                pReportInfo.SelectionInfo = new SelectionInfo(false);
                await AssetModule.AssetModule.SaveSelection(pReportInfo.SelectionInfo);
            }
            else
            {
                pReportInfo.SelectionInfo = null;
            }
            pReportInfo.TimeStep = m_nTimeStep;
            if (!pReportInfo.SaveData(Path.Combine(sPath, pReportInfo.Name + ".json")))
                return;

            gridViewReport.SaveLayoutToXml(Path.Combine(sPath, pReportInfo.Name + ".xml"));

            if (DocWinData.Instance != null)
            {
                if (bAddNew)
                    DocWinData.Instance.AddReportItem(pReportInfo);
                else
                    DocWinData.Instance.UpdateReportItems();
            }
        }


        /// <summary>
        /// Reloads every item of the current type. The window title keeps its earlier counts
        /// because only ReadDataAsync writes it.
        /// </summary>
        private void btnAllRecords_Click(object sender, EventArgs e)
        {
            SetDatasourceAsync(false);
        }

        private void btnSelectedRecords_Click(object sender, EventArgs e)
        {
            SetDatasourceAsync(true);
        }

        /// <summary>
        /// Switches the type from the combo and keeps the reload task for the automation interface.
        /// The distribution and frequency graph buttons are enabled only for junctions, conduits
        /// and subcatchments. The handler is ignored during Init.
        /// </summary>
        private void cmbAssetType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit)
                return;
            m_nType = (SewerAssetType)cmbAssetType.SelectedIndex;
            m_modelAttributesTargetRefresh = ReadDataAsync();

            btnGraphDistribution.Enabled = m_nType == SewerAssetType.sntJunction || m_nType == SewerAssetType.sntConduit || m_nType == SewerAssetType.sntSubcatchment;
            btnGraphFrequency.Enabled = m_nType == SewerAssetType.sntJunction || m_nType == SewerAssetType.sntConduit || m_nType == SewerAssetType.sntSubcatchment;
        }

        private void cmbTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit)
                return;
            // A combo with fewer than two entries or no selection is ignored, so single-step
            // output never triggers a refresh.
            if (cmbTime.Items.Count < 2)
                return;
            if (cmbTime.SelectedIndex < 0) return;

            m_nTimeStep = cmbTime.SelectedIndex;
            UpdateTimeStep();
        }

        /// <summary>
        /// Asks the asset module to load output for the step. The grid refreshes only if that
        /// succeeds, re-reading values from the same bound objects.
        /// </summary>
        private void UpdateTimeStep()
        {
            if (!AssetModule.AssetModule.RefreshTimeStepOutput(m_nTimeStep))
                return;

            gridViewReport.RefreshData();
        }

        /// <summary>
        /// Hands the bound list itself to the graph form, not only the visible or filtered rows.
        /// This button passes false, and btnGraphDistribution_Click passes true.
        /// </summary>
        private void btnGraph_Click(object sender, EventArgs e)
        {
            frmAssetGraphFrequency frm = new frmAssetGraphFrequency();
            if (frm.Init(gridViewReport.DataSource, false))
            {
                frm.ShowDialog(this);
            }
        }

        private void btnGraphDistribution_Click(object sender, EventArgs e)
        {
            frmAssetGraphFrequency frm = new frmAssetGraphFrequency();
            if (frm.Init(gridViewReport.DataSource, true))
            {
                frm.ShowDialog(this);
            }
        }

        private void btnGraphScatter_Click(object sender, EventArgs e)
        {
            frmAssetGraphScatter frm = new frmAssetGraphScatter();
            if (frm.Init(gridViewReport.DataSource))
            {
                frm.ShowDialog(this);
            }
        }
        /// <summary>
        /// Sorts Custom-mode columns by the number before the first space of each value's text, so
        /// "9 cfs" sorts before "12.5 cfs", where plain text order would put it after. Null or
        /// blank values compare as -99999. If an exception occurs before e.Handled is set, the
        /// grid's own comparison is used for that pair.
        /// </summary>
        private void gridViewReport_CustomColumnSort(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnSortEventArgs e)
        {
            GridView pView = sender as GridView;
            if (pView == null) return;
            try
            {
                double dValue1 = -99999;
                double dValue2 = -99999;

                object value = pView.GetListSourceRowCellValue(e.ListSourceRowIndex1, e.Column.FieldName);

                if (value != null)
                {
                    String sValue = CyneTra.Core.Utl.StringHandling.GetFirstToken(value.ToString(), " ");
                    if (string.IsNullOrEmpty(sValue))
                        dValue1 = -99999;
                    else
                        dValue1 = CyneTra.Core.Utl.StringHandling.Str2Dbl(sValue, 0);
                }

                value = pView.GetListSourceRowCellValue(e.ListSourceRowIndex2, e.Column.FieldName);

                if (value != null)
                {
                    String sValue = CyneTra.Core.Utl.StringHandling.GetFirstToken(value.ToString(), " ");
                    if (string.IsNullOrEmpty(sValue))
                        dValue2 = -99999;
                    else
                        dValue2 = CyneTra.Core.Utl.StringHandling.Str2Dbl(sValue, 0);
                }
                e.Handled = true;
                e.Result = Comparer<Double>.Default.Compare(dValue1, dValue2);
            }
            catch (Exception) { }

        }
        #endregion

        /// <summary>
        /// Copies the whole grid with headers. It selects every row, copies, then turns headers
        /// back off so later Ctrl+C copies stay headerless. m_bCopy makes the SelectionChanged
        /// event raised by SelectAll return early, so the copy does not push every row to the map
        /// selection.
        /// </summary>
        private void btnCopy_Click(object sender, EventArgs e)
        {
            m_bCopy = true;
            gridViewReport.OptionsSelection.MultiSelect = true;

            gridViewReport.OptionsBehavior.CopyToClipboardWithColumnHeaders = true;

            gridViewReport.SelectAll();

            gridViewReport.CopyToClipboard();

            gridViewReport.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
        }

        /// <summary>
        /// The options dialog edits the shared registration settings. On OK the column visibility
        /// is applied again, and UpdateUnit runs only when the display-unit flag differs from the
        /// value captured before the dialog opened.
        /// </summary>
        private void btnOptions_Click(object sender, EventArgs e)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            bool bOldDisplayUnit = pRegInfo.DisplayUnit;
            frmSWMMTwinBuilderOptions frmOptions = new frmSWMMTwinBuilderOptions();
            if (!frmOptions.Init(pRegInfo)) return;
            frmOptions.ShowDialog();
            if (!frmOptions.m_bOK) return;
            SetVisibility();
            if (bOldDisplayUnit != pRegInfo.DisplayUnit)
            {
                UpdateUnit(pRegInfo.DisplayUnit);
            }
        }

        /// <summary>
        /// Pushes the display-unit flag to each object of the bound list, found by testing the
        /// list's element type, then refreshes the grid. A list type with no matching branch
        /// returns without a refresh.
        /// </summary>
        private void UpdateUnit(bool bDisplayUnit)
        {
            if (gridReport.DataSource == null) return;

            if (gridReport.DataSource is List<Junction>)
            {
                List<Junction> pList = gridReport.DataSource as List<Junction>;
                foreach (var item in pList)
                {
                    item.SetDisplayUnit(bDisplayUnit);
                }
            }
            else if (gridReport.DataSource is List<Outfall>)
            {
                List<Outfall> pList = gridReport.DataSource as List<Outfall>;
                foreach (var item in pList)
                {
                    item.SetDisplayUnit(bDisplayUnit);
                }
            }
            else if (gridReport.DataSource is List<Divider>)
            {
                List<Divider> pList = gridReport.DataSource as List<Divider>;
                foreach (var item in pList)
                {
                    item.SetDisplayUnit(bDisplayUnit);
                }
            }
            else if (gridReport.DataSource is List<Storage>)
            {
                List<Storage> pList = gridReport.DataSource as List<Storage>;
                foreach (var item in pList)
                {
                    item.SetDisplayUnit(bDisplayUnit);
                }
            }
            else if (gridReport.DataSource is List<Conduit>)
            {
                List<Conduit> pList = gridReport.DataSource as List<Conduit>;
                foreach (var item in pList)
                {
                    item.SetDisplayUnit(bDisplayUnit);

                }
            }
            else if (gridReport.DataSource is List<Pump>)
            {
                List<Pump> pList = gridReport.DataSource as List<Pump>;
                foreach (var item in pList)
                {
                    item.SetDisplayUnit(bDisplayUnit);
                }
            }
            else if (gridReport.DataSource is List<Orifice>)
            {
                List<Orifice> pList = gridReport.DataSource as List<Orifice>;
                foreach (var item in pList)
                {
                    item.SetDisplayUnit(bDisplayUnit);
                }
            }
            else if (gridReport.DataSource is List<Weir>)
            {
                List<Weir> pList = gridReport.DataSource as List<Weir>;
                foreach (var item in pList)
                {
                    item.SetDisplayUnit(bDisplayUnit);
                }
            }
            else if (gridReport.DataSource is List<Subcatchment>)
            {
                List<Subcatchment> pList = gridReport.DataSource as List<Subcatchment>;
                foreach (var item in pList)
                {
                    item.SetDisplayUnit(bDisplayUnit);
                }
            }
            else
                return;
            gridReport.RefreshDataSource();
        }

        #region SetVisibility
        /// <summary>
        /// Sets each column's visibility from the category that a new template object of the
        /// current type reports for its field. Fields with no known category keep their current
        /// visibility. With m_bForceSummary, only Summary fields show. Otherwise a field shows when
        /// its category flag in WaterCategaryVisible is set and the model wrapper does not exclude
        /// it, and Quality is always hidden. The method then sets the time controls and the node
        /// and subcatchment menu items.
        /// </summary>
        private void SetVisibility()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            // A template object is created only to look up field categories; an unknown type
            // returns null and leaves every column as it was.
            object p = AssetModule.ModelWrapper.GetNewAssetObject(false, (int)m_nType);
            if (p == null)
                return;

            for (int n = 0; n < gridViewReport.Columns.Count; n++)
            {
                string sField = gridViewReport.Columns[n].FieldName;
                if (string.IsNullOrEmpty(sField))
                    continue; // if empty skip.

                // Example: an MTRACE_ column maps to Output, so it shows or hides with the Output
                // category flag.
                int nTypeIndex = GetCategoryType(p, sField);
                if (nTypeIndex < 0)
                    continue; // do not shop the unidentified fields.

                bool bShow = false;

                if (m_bForceSummary)
                {
                    bShow = nTypeIndex == (int)SWMMTable.Summary;
                }
                else
                {
                    bShow = pRegInfo.WaterCategaryVisible[nTypeIndex];
                    if (bShow)
                    {
                        bShow = !AssetModule.ModelWrapper.TableFieldExcluded(false, (int)m_nType, sField);
                    }

                    if (sField == "Quality")
                    {
                        bShow = false;
                    }
                }

                gridViewReport.Columns[n].Visible = bShow;

            }

            SetTimeControlVisibility();


            // The inflow menus apply only to node types. For subcatchments the model's
            // soil-storage mode shows either Infiltration and Groundwater or Soil Storage, but not
            // both.
            bool bADP = pRegInfo.IsNode((int)m_nType);
            mnuInflowDirect.Visible = bADP;
            mnuInflowDWF.Visible = bADP;
            mnuInflowRDII.Visible = bADP;
            mnuInfiltration.Visible = false;
            mnuGroundwater.Visible = false;
            mnuSoilStorage.Visible = false;
            if (m_nType == SewerAssetType.sntSubcatchment)
            {
                bool bIsSoilStorage = AssetModule.ModelWrapper.IsSoilStorage();
                mnuInfiltration.Visible = !bIsSoilStorage;
                mnuGroundwater.Visible = !bIsSoilStorage;
                mnuSoilStorage.Visible = bIsSoilStorage;
            }
        }

        /// <summary>
        /// Maps a field's category text to a SWMMTable index. MTRACE_ fields map to Output without
        /// a lookup. Any category containing "Summary: " becomes Summary; otherwise the text up to
        /// the first colon is trimmed before matching. An unknown category returns -1, and
        /// SetVisibility leaves such columns untouched.
        /// </summary>
        private int GetCategoryType(object p, string sField)
        {
            if (sField.IndexOf("MTRACE_") >= 0)
                return (int)SWMMTable.Output;

            string sCategory = p.GetFieldCategory(sField);
            if (string.IsNullOrEmpty(sCategory))
                return -1;
            if (sCategory.IndexOf("Summary: ") >= 0)
            {
                sCategory = "Summary";
            }
            else
            {
                if (sCategory.IndexOf(":") >= 0)
                    sCategory = StringHandling.TrimFirstToken(sCategory, ":");
            }

            // Many input categories collapse into Hydraulic, so a single visibility flag controls
            // all of them. A new category name has to be added here or its fields fall through to
            // -1.
            switch (sCategory)
            {
                case "Geometry":
                    return (int)SWMMTable.Geometry;
                case "Hydraulic":
                case "Hydrology":
                case "Cross Section":
                case "Subarea":
                case "General":
                case "Inflows":
                case "Cutoff/Weir Divider":
                case "Tabular Divider":
                case "Weir Divider":
                case "Tabular Storage":
                case "Functional Storage":
                case "Storage Dimensions":
                case "Seepage (Optional)":
                case "Infiltration":
                case "Groundwater":
                case "LID Usages":
                case "Roadway":
                case "Minor Loss":
                case "Inlet":
                case "Tabular Curve":
                case "Functional Curve":
                    return (int)SWMMTable.Hydraulic;
                case "Runoff":
                    return (int)SWMMTable.Runoff;
                case "Water Quality":
                case "Land Uses":
                case "Treatment":
                case "Initial Buildup":
                    return (int)SWMMTable.WaterQuality;

                case "Output":
                    return (int)SWMMTable.Output;
                case "Summary":
                    return (int)SWMMTable.Summary;
                case "1D - 2D Exchange":
                    return (int)SWMMTable.Exchange;
            }
            return -1;
        }
        #endregion

        /// <summary>
        /// Passes the focused row's type and asset ID to the property window's data reader. Nothing
        /// happens when no row is focused or the ID is empty.
        /// </summary>
        private async void btnZoom_ClickAsync(object sender, EventArgs e)
        {
            if (gridViewReport.GetFocusedRow() == null)
                return;
            string sID = GetFocusedAssetID();
            if (string.IsNullOrEmpty(sID)) return;
            
            await DocWinProperty.Instance.ReadAssetData((int)m_nType, sID, true, true);
        }

        private void btnFieldStatistics_Click(object sender, EventArgs e)
        {
            frmFieldStatistics frm = new frmFieldStatistics();
            if (frm.Init(gridViewReport))
            {    
                frm.ShowDialog(this);
            }
        }

        /// <summary>
        /// Starts the map selection tool and re-enables input to the main application window
        /// through a Win32 call. It then subscribes to map selection changes, so each new map
        /// selection reloads the grid through OnMapSelectionChanged. The subscription lasts until
        /// gridViewReport_SelectionChanged removes it.
        /// </summary>
        private void btnSelect_Click(object sender, EventArgs e)
        {
            FrameworkApplication.SetCurrentToolAsync("CyneTra_ArcGISProUI_ToolsAssetAddSelection");
            IntPtr MainWindowHandle = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
            WinAPI.EnableWindow(MainWindowHandle, true);

            MapSelectionChangedEvent.Subscribe(OnMapSelectionChanged, false);           
        }
        /// <summary>
        /// Reloads the grid filtered to the new map selection and updates the title counts.
        /// </summary>
        private void OnMapSelectionChanged(MapSelectionChangedEventArgs args)
        {
            try
            {
                ReadDataAsync();
            }
            catch
            { }
        }
        /// <summary>
        /// Opens the table editor on the bound list, then marks the twin dirty after the dialog
        /// closes, whether or not anything changed. Both steps are skipped when there is no data
        /// source or the editor's Init fails.
        /// </summary>
        private void EditTable(CyneTra.Core.Common.EditTableType nTableType)
        {
            if (gridReport.DataSource == null) return;
            frmEditTable frm = new frmEditTable();
            if (!frm.Init(nTableType, gridReport.DataSource)) return;
            frm.ShowDialog(this);
            AssetService.GetInstance().IsDigitalTwinDirty = true;
        }
        private void mnuInflowDirect_Click(object sender, EventArgs e)
        {
            EditTable(CyneTra.Core.Common.EditTableType.InflowsDirect);
        }

        private void mnuInflowDWF_Click(object sender, EventArgs e)
        {
            EditTable(CyneTra.Core.Common.EditTableType.InflowsDWF);
        }

        private void mnuInflowRDII_Click(object sender, EventArgs e)
        {
            EditTable(CyneTra.Core.Common.EditTableType.InflowsRDII);
        }

        private void mnuInfiltration_Click(object sender, EventArgs e)
        {
            EditTable(CyneTra.Core.Common.EditTableType.Infiltration);
        }

        /// <summary>
        /// Every cell edit, including pasted values, flags the shared digital twin as changed.
        /// </summary>
        private void gridViewReport_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {            
            AssetService.GetInstance().IsDigitalTwinDirty = true;
        }

        private void mnuGroundwater_Click(object sender, EventArgs e)
        {
            EditTable(CyneTra.Core.Common.EditTableType.Groundwater);
        }

        private void mnuSoilStorage_Click(object sender, EventArgs e)
        {
            EditTable(CyneTra.Core.Common.EditTableType.SoilStorage);
        }

        /// <summary>
        /// Bulk edits act through the grid view. Once the dialog closes the twin is marked dirty
        /// and the action is logged with the current type, even if nothing was edited.
        /// </summary>
        private void btnBulkEditing_ButtonClick(object sender, EventArgs e)
        {
            frmBulkEditing frm = new frmBulkEditing();
            if (!frm.Init(gridViewReport))
                return;
            frm.ShowDialog(this);
            AssetService.GetInstance().IsDigitalTwinDirty = true;
            Logger.AddLog(LogArea.TSDB, LogAction.Edit, "Attributes", m_nType.ToString(), "Bulk editing.");
        }

        private void mnuFieldCalculator_Click(object sender, EventArgs e)
        {
            frmFieldCalculator frm = new frmFieldCalculator();
            if (!frm.Init(gridViewReport))
                return;
            frm.ShowDialog(this);
            AssetService.GetInstance().IsDigitalTwinDirty = true;
            Logger.AddLog(LogArea.TSDB, LogAction.Edit, "Attributes", m_nType.ToString(), "Calculate field.");
        }

        /// <summary>
        /// Shades read-only cells grey, or light blue while selected, so fixed and editable fields
        /// look different. The identity and location fields listed first keep the default colours
        /// even when they are read-only.
        /// </summary>
        private void gridViewReport_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            if (e.Column.FieldName == "AssetId" || e.Column.FieldName == "Active" || e.Column.FieldName == "RimElv" || e.Column.FieldName == "X" || e.Column.FieldName == "Y"|| e.Column.FieldName == "FromNodeId" || e.Column.FieldName == "ToNodeId")
                return;
            if (e.Column.OptionsColumn.ReadOnly)
            {
                bool bSelected = gridViewReport.IsCellSelected(e.RowHandle, e.Column);
                if (bSelected)
                {
                    e.Appearance.BackColor = System.Drawing.Color.LightBlue;
                }
                else
                {
                    e.Appearance.BackColor = System.Drawing.Color.Gainsboro;
                }
            }            
        }

        /// <summary>
        /// Collects the distinct, non-empty AssetIds of selected rows, casting each row to the
        /// class for m_nType. With bWholeRow a row counts only when every visible column of that
        /// row is among the selected cells, so a single-cell selection made for editing stays off
        /// the map. Example: with five visible columns, a row with four selected cells is skipped
        /// when bWholeRow is true and included when it is false.
        /// </summary>
        public HashSet<string> GetSelectedAssetIds(bool bWholeRow = false)
        {
            var selectedAssetIds = new HashSet<string>();

            if (gridReport.MainView is GridView gridView && gridView.SelectedRowsCount > 0)
            {
                // 获取所有选中的行句柄
                var selectedRowHandles = gridView.GetSelectedRows();

                var visibleColumns = gridView.VisibleColumns.ToList();

                // 获取所有选中的单元格
                var selectedCells = gridView.GetSelectedCells();

                // 遍历每个选中的行句柄
                foreach (var rowHandle in selectedRowHandles)
                {
                    if (bWholeRow)
                    {
                        if (visibleColumns == null || selectedCells == null)
                        {
                            break;
                        }
                        bool hasAllColumns = true;
                        foreach (var col in visibleColumns)
                        {
                            if (!selectedCells.Any(c => c.RowHandle == rowHandle && c.Column == col))
                            {
                                hasAllColumns = false;
                                break;
                            }
                        }
                        if (!hasAllColumns)
                        {
                            continue;
                        }
                    }

                    // 通过行句柄获取行对象
                    var row = gridView.GetRow(rowHandle);
                    switch (m_nType)
                    {
                        case SewerAssetType.sntJunction:
                            Junction pJunction = row as Junction;
                            if (pJunction != null)
                            {
                                if (string.IsNullOrEmpty(pJunction.AssetId))
                                {
                                    // Inside a switch, break ends only the case, so a row with an
                                    // empty ID is skipped and the loop goes on to the next row.
                                    break;
                                }
                                if (!selectedAssetIds.Contains(pJunction.AssetId))
                                    selectedAssetIds.Add(pJunction.AssetId);
                            }
                            break;
                        case SewerAssetType.sntOutfall:
                            Outfall pOutfall = row as Outfall;
                            if (pOutfall != null)
                            {
                                if (string.IsNullOrEmpty(pOutfall.AssetId))
                                {
                                    break;
                                }
                                if (!selectedAssetIds.Contains(pOutfall.AssetId))
                                    selectedAssetIds.Add(pOutfall.AssetId);
                            }
                            break;
                        case SewerAssetType.sntDivider:
                            Divider pDivider = row as Divider;
                            if (pDivider != null)
                            {
                                if (string.IsNullOrEmpty(pDivider.AssetId))
                                {
                                    break;
                                }
                                if (!selectedAssetIds.Contains(pDivider.AssetId))
                                    selectedAssetIds.Add(pDivider.AssetId);
                            }
                            break;
                        case SewerAssetType.sntStorage:
                            Storage pStorage = row as Storage;
                            if (pStorage != null)
                            {
                                if (string.IsNullOrEmpty(pStorage.AssetId))
                                {
                                    break;
                                }
                                if (!selectedAssetIds.Contains(pStorage.AssetId))
                                    selectedAssetIds.Add(pStorage.AssetId);
                            }
                            break;
                        case SewerAssetType.sntPump:
                            Pump pPump = row as Pump;
                            if (pPump != null)
                            {
                                if (string.IsNullOrEmpty(pPump.AssetId))
                                {
                                    break;
                                }
                                if (!selectedAssetIds.Contains(pPump.AssetId))
                                    selectedAssetIds.Add(pPump.AssetId);
                            }
                            break;
                        case SewerAssetType.sntOrifice:
                            Orifice pOrifice = row as Orifice;
                            if (pOrifice != null)
                            {
                                if (string.IsNullOrEmpty(pOrifice.AssetId))
                                {
                                    break;
                                }
                                if (!selectedAssetIds.Contains(pOrifice.AssetId))
                                    selectedAssetIds.Add(pOrifice.AssetId);
                            }
                            break;
                        case SewerAssetType.sntWeir:
                            Weir pWeir = row as Weir;
                            if (pWeir != null)
                            {
                                if (string.IsNullOrEmpty(pWeir.AssetId))
                                {
                                    break;
                                }
                                if (!selectedAssetIds.Contains(pWeir.AssetId))
                                    selectedAssetIds.Add(pWeir.AssetId);
                            }
                            break;
                        case SewerAssetType.sntOutlet:
                            Outlet pOutlet = row as Outlet;
                            if (pOutlet != null)
                            {
                                if (string.IsNullOrEmpty(pOutlet.AssetId))
                                {
                                    break;
                                }
                                if (!selectedAssetIds.Contains(pOutlet.AssetId))
                                    selectedAssetIds.Add(pOutlet.AssetId);
                            }
                            break;
                        case SewerAssetType.sntConduit:
                            Conduit pConduit = row as Conduit;
                            if (pConduit != null)
                            {
                                if (string.IsNullOrEmpty(pConduit.AssetId))
                                {
                                    break;
                                }
                                if (!selectedAssetIds.Contains(pConduit.AssetId))
                                    selectedAssetIds.Add(pConduit.AssetId);
                            }
                            break;
                        case SewerAssetType.sntSubcatchment:
                            Subcatchment pSubcatchment = row as Subcatchment;
                            if (pSubcatchment != null)
                            {
                                if (string.IsNullOrEmpty(pSubcatchment.AssetId))
                                {
                                    break;
                                }
                                if (!selectedAssetIds.Contains(pSubcatchment.AssetId))
                                    selectedAssetIds.Add(pSubcatchment.AssetId);
                            }
                            break;
                        case SewerAssetType.sntRaingage:
                            Raingage pRaingage = row as Raingage;
                            if (pRaingage != null)
                            {
                                if (string.IsNullOrEmpty(pRaingage.AssetId))
                                {
                                    break;
                                }
                                if (!selectedAssetIds.Contains(pRaingage.AssetId))
                                    selectedAssetIds.Add(pRaingage.AssetId);
                            }
                            break;
                    }
                }
            }
            return selectedAssetIds;
        }

        /// <summary>
        /// Deletes the selected rows after the user answers Yes; any selected cell counts, since
        /// GetSelectedAssetIds runs without bWholeRow. The grid rows are removed first, then the
        /// same IDs are removed from the model list, then the GIS features. A GIS failure only
        /// shows a warning and the model change stays. When the grid shows a filtered list,
        /// DeleteSelectedRows affects only that list, and RemoveAll is the step that removes the
        /// items from the model.
        /// </summary>
        private async void btnDelete_Click(object sender, EventArgs e)
        {
            HashSet<string> pAssetIDSet = GetSelectedAssetIds();

            if (pAssetIDSet == null || pAssetIDSet.Count < 1)
            {
                MessageBox.Show("No rows have been selected to delete.", "Twin Attributes");
                return;
            }

            DialogResult pResult = MessageBox.Show("Are you sure you want to delete selected row(s)?", "Twin Attributes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (pResult != DialogResult.Yes)
                return;

            // BeginDataUpdate and the EndDataUpdate in the finally block bracket all the steps, so
            // the grid updates once, even when a step throws.
            gridViewReport.BeginDataUpdate();
            try
            {
                gridViewReport.DeleteSelectedRows();
                switch (m_nType)
                {
                    case SewerAssetType.sntJunction:
                        m_pModelInfo.Junctions?.RemoveAll(p => pAssetIDSet.Contains(p.AssetId));
                        break;
                    case SewerAssetType.sntOutfall:
                        m_pModelInfo.Outfalls?.RemoveAll(p => pAssetIDSet.Contains(p.AssetId));
                        break;
                    case SewerAssetType.sntDivider:
                        m_pModelInfo.Dividers?.RemoveAll(p => pAssetIDSet.Contains(p.AssetId));
                        break;
                    case SewerAssetType.sntStorage:
                        m_pModelInfo.Storages?.RemoveAll(p => pAssetIDSet.Contains(p.AssetId));
                        break;
                    case SewerAssetType.sntPump:
                        m_pModelInfo.Pumps?.RemoveAll(p => pAssetIDSet.Contains(p.AssetId));
                        break;
                    case SewerAssetType.sntOrifice:
                        m_pModelInfo.Orifices?.RemoveAll(p => pAssetIDSet.Contains(p.AssetId));
                        break;
                    case SewerAssetType.sntWeir:
                        m_pModelInfo.Weirs?.RemoveAll(p => pAssetIDSet.Contains(p.AssetId));
                        break;
                    case SewerAssetType.sntOutlet:
                        m_pModelInfo.Outlets?.RemoveAll(p => pAssetIDSet.Contains(p.AssetId));
                        break;
                    case SewerAssetType.sntConduit:
                        m_pModelInfo.Conduits?.RemoveAll(p => pAssetIDSet.Contains(p.AssetId));
                        break;
                    case SewerAssetType.sntSubcatchment:
                        m_pModelInfo.Subcatchments?.RemoveAll(p => pAssetIDSet.Contains(p.AssetId));
                        break;
                    case SewerAssetType.sntRaingage:
                        m_pModelInfo.Raingages?.RemoveAll(p => pAssetIDSet.Contains(p.AssetId));
                        break;
                }
                if(!(await GISTools.DeleteAssetIDSet(pAssetIDSet, (int)m_nType)))
                {
                    ServiceModule.ShowMsg("The digital twin records have been deleted, but the associated GIS records could not be deleted. The records may not exist or may not be editable.", MessageCategory.Warning);
                }
            }
            finally
            {
                gridViewReport.EndDataUpdate();
            }
        }

        /// <summary>
        /// Mirrors whole-row grid selections onto the map as a new selection. It first unsubscribes
        /// OnMapSelectionChanged so the map change it causes does not reload the grid and wipe the
        /// grid selection. The first event after btnCopy_Click is skipped through m_bCopy, and
        /// partial-row selections return without touching the map.
        /// </summary>
        private void gridViewReport_SelectionChanged(object sender, DevExpress.Data.SelectionChangedEventArgs e)
        {
            if (m_bCopy)
            {
                m_bCopy = false;
                return;
            }
            var selectedAssetIds = GetSelectedAssetIds(true);
            if (selectedAssetIds == null || selectedAssetIds.Count < 1)
                return;

            MapSelectionChangedEvent.Unsubscribe(OnMapSelectionChanged);
            AssetModule.AssetModule.AddAssetListSelection((int)m_nType, selectedAssetIds.ToList(), SelectionCombinationMethod.New);
        }

        /// <summary>
        /// Clears the active map's selection inside QueuedTask.Run, which ArcGIS Pro requires for
        /// map calls, then reloads all rows.
        /// </summary>
        private async void btnClearSelection_Click(object sender, EventArgs e)
        {
            await QueuedTask.Run(() =>
            {
                if (MapView.Active?.Map != null)
                {
                    MapView.Active.Map.SetSelection(null, SelectionCombinationMethod.New);
                }
            });
            btnAllRecords_Click(null, null);
        }

        /// <summary>
        /// Only TimeSeries cells get the lookup editor built in Init.
        /// </summary>
        private void gridViewReport_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            if (e.Column.FieldName == "TimeSeries")
            {
                e.RepositoryItem = m_pTimeSeriesEditor;
            }
        }

        /// <summary>
        /// Exports the grid view through the shared tool utility. Only success shows a message; a
        /// cancelled dialog or a failed export shows nothing.
        /// </summary>
        private void mnuExportCSV_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();

            saveFileDialog.Filter = "CSV files (*.csv)|*.csv";

            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                if (AssetModule.ToolUtl.ExportGridViewToCSV(gridViewReport, saveFileDialog.FileName))
                    MessageBox.Show("Export Successful!", "CSV Export");
            }
        }

        /// <summary>
        /// Returns the AssetIds of every item in the bound list as a set, not only the selected
        /// ones. Subcatchment and Raingage lists match no branch and return null.
        /// </summary>
        private HashSet<String> GetIDSet()
        {
            if (gridViewReport.DataSource == null)
                return null;
            if (gridViewReport.DataSource is List<Junction>)
            {
                List<Junction> pList = gridViewReport.DataSource as List<Junction>;
                return new HashSet<string>(pList.Select(p => p.AssetId));
            }
            else if (gridViewReport.DataSource is List<Storage>)
            {
                List<Storage> pList = gridViewReport.DataSource as List<Storage>;
                return new HashSet<string>(pList.Select(p => p.AssetId));
            }
            else if (gridViewReport.DataSource is List<Outfall>)
            {
                List<Outfall> pList = gridViewReport.DataSource as List<Outfall>;
                return new HashSet<string>(pList.Select(p => p.AssetId));
            }
            else if (gridViewReport.DataSource is List<Divider>)
            {
                List<Divider> pList = gridViewReport.DataSource as List<Divider>;
                return new HashSet<string>(pList.Select(p => p.AssetId));
            }
            else if (gridViewReport.DataSource is List<Conduit>)
            {
                List<Conduit> pList = gridViewReport.DataSource as List<Conduit>;
                return new HashSet<string>(pList.Select(p => p.AssetId));
            }
            else if (gridViewReport.DataSource is List<Pump>)
            {
                List<Pump> pList = gridViewReport.DataSource as List<Pump>;
                return new HashSet<string>(pList.Select(p => p.AssetId));
            }
            else if (gridViewReport.DataSource is List<Orifice>)
            {
                List<Orifice> pList = gridViewReport.DataSource as List<Orifice>;
                return new HashSet<string>(pList.Select(p => p.AssetId));
            }
            else if (gridViewReport.DataSource is List<Weir>)
            {
                List<Weir> pList = gridViewReport.DataSource as List<Weir>;
                return new HashSet<string>(pList.Select(p => p.AssetId));
            }
            else if (gridViewReport.DataSource is List<Outlet>)
            {
                List<Outlet> pList = gridViewReport.DataSource as List<Outlet>;
                return new HashSet<string>(pList.Select(p => p.AssetId));
            }

            return null;
        }
        /// <summary>
        /// Opens the information table for the current type, creating its table definition with
        /// seed fields on first use; the flag passed to AddSeadFields is true only for junctions.
        /// The IDs of the bound rows are passed on, or null when there are none.
        /// </summary>
        private void mnuEditInformationTable_Click(object sender, EventArgs e)
        {
            InfoTable pInfoTable = ModelService.GetInstance().GetInfoTable((int)m_nType);
            if (pInfoTable == null)
                return;

            if (pInfoTable.TableInfo == null)
            {
                pInfoTable.TableInfo = new TableInfo();
                pInfoTable.TableInfo.AddSeadFields(m_nType == SewerAssetType.sntJunction);
            }

            HashSet<String> setID = GetIDSet();
            HashSet<String> setSelectedIDs = setID == null || setID.Count <= 0?null:setID;
                       
            frmEditDataTable frm = new frmEditDataTable();
            if (!frm.Init(pInfoTable, (int)m_nType, setSelectedIDs))
                return;
            frm.ShowDialog(this);
        }

        /// <summary>
        /// Print preview needs the grid's printing support; without it, only an error message is
        /// shown.
        /// </summary>
        private void mnuPrint_Click(object sender, EventArgs e)
        {
            if (!gridReport.IsPrintingAvailable)
            {
                MessageBox.Show("The print library is not found", "Error");
                return;
            }

            gridReport.ShowPrintPreview();
        }

        #region UI Designer
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the grid fills the form below the toolbar, and this method wires the
        /// grid view events and the toolbar and menu items to their handlers in this class.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSWMMTwinEditor));
            this.gridReport = new DevExpress.XtraGrid.GridControl();
            this.gridViewReport = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnFile = new System.Windows.Forms.ToolStripDropDownButton();
            this.mnuExportCSV = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuPrint = new System.Windows.Forms.ToolStripMenuItem();
            this.btnSelect = new System.Windows.Forms.ToolStripButton();
            this.cmbAssetType = new System.Windows.Forms.ToolStripComboBox();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
            this.btnCopy = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnZoom = new System.Windows.Forms.ToolStripSplitButton();
            this.btnGraphDistribution = new System.Windows.Forms.ToolStripButton();
            this.btnGraphFrequency = new System.Windows.Forms.ToolStripButton();
            this.btnGraphScatter = new System.Windows.Forms.ToolStripButton();
            this.btnFieldStatistics = new System.Windows.Forms.ToolStripButton();
            this.btnEdit = new System.Windows.Forms.ToolStripDropDownButton();
            this.mnuEditInformationTable = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuInflowDirect = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuInflowDWF = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuInflowRDII = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuInfiltration = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuGroundwater = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btnAllRecords = new System.Windows.Forms.ToolStripButton();
            this.btnSelectedRecords = new System.Windows.Forms.ToolStripButton();
            this.btnClearSelection = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnBulkEditing = new System.Windows.Forms.ToolStripSplitButton();
            this.mnuFieldCalculator = new System.Windows.Forms.ToolStripMenuItem();
            this.sepTime = new System.Windows.Forms.ToolStripSeparator();
            this.lblTime = new System.Windows.Forms.ToolStripLabel();
            this.cmbTime = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.mnuSoilStorage = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.gridReport)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewReport)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gridReport
            // 
            this.gridReport.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridReport.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridReport.Location = new System.Drawing.Point(10, 28);
            this.gridReport.MainView = this.gridViewReport;
            this.gridReport.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridReport.Name = "gridReport";
            this.gridReport.Size = new System.Drawing.Size(1297, 552);
            this.gridReport.TabIndex = 20;
            this.gridReport.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewReport});
            // 
            // gridViewReport
            // 
            this.gridViewReport.DetailHeight = 437;
            this.gridViewReport.GridControl = this.gridReport;
            this.gridViewReport.Name = "gridViewReport";
            this.gridViewReport.OptionsView.ColumnAutoWidth = false;
            this.gridViewReport.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridViewReport_CellValueChanged);
            this.gridViewReport.CustomColumnSort += new DevExpress.XtraGrid.Views.Base.CustomColumnSortEventHandler(this.gridViewReport_CustomColumnSort);
            this.gridViewReport.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.gridViewReport_CustomDrawCell);
            this.gridViewReport.CustomRowCellEdit += new DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventHandler(this.gridViewReport_CustomRowCellEdit);
            this.gridViewReport.CustomUnboundColumnData += new DevExpress.XtraGrid.Views.Base.CustomColumnDataEventHandler(this.gridViewReport_CustomUnboundColumnData);
            this.gridViewReport.RowCellStyle += new DevExpress.XtraGrid.Views.Grid.RowCellStyleEventHandler(this.gridViewReport_RowCellStyle);
            this.gridViewReport.SelectionChanged += new DevExpress.Data.SelectionChangedEventHandler(this.gridViewReport_SelectionChanged);
            this.gridViewReport.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gridViewReport_MouseDown);
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnFile,
            this.btnSelect,
            this.cmbAssetType,
            this.btnSave,
            this.btnCopy,
            this.btnDelete,
            this.toolStripSeparator1,
            this.btnZoom,
            this.btnGraphDistribution,
            this.btnGraphFrequency,
            this.btnGraphScatter,
            this.btnFieldStatistics,
            this.btnEdit,
            this.toolStripSeparator4,
            this.btnAllRecords,
            this.btnSelectedRecords,
            this.btnClearSelection,
            this.toolStripSeparator2,
            this.btnBulkEditing,
            this.sepTime,
            this.lblTime,
            this.cmbTime,
            this.toolStripSeparator5,
            this.btnOptions});
            this.toolStrip1.Location = new System.Drawing.Point(10, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1297, 28);
            this.toolStrip1.TabIndex = 22;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnFile
            // 
            this.btnFile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuExportCSV,
            this.toolStripSeparator3,
            this.mnuPrint});
            this.btnFile.Image = ((System.Drawing.Image)(resources.GetObject("btnFile.Image")));
            this.btnFile.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnFile.Name = "btnFile";
            this.btnFile.Size = new System.Drawing.Size(46, 25);
            this.btnFile.Text = "File";
            // 
            // mnuExportCSV
            // 
            this.mnuExportCSV.Name = "mnuExportCSV";
            this.mnuExportCSV.Size = new System.Drawing.Size(223, 26);
            this.mnuExportCSV.Text = "Export to CSV File ...";
            this.mnuExportCSV.Click += new System.EventHandler(this.mnuExportCSV_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(220, 6);
            // 
            // mnuPrint
            // 
            this.mnuPrint.Name = "mnuPrint";
            this.mnuPrint.Size = new System.Drawing.Size(223, 26);
            this.mnuPrint.Text = "Print ...";
            this.mnuPrint.Click += new System.EventHandler(this.mnuPrint_Click);
            // 
            // btnSelect
            // 
            this.btnSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnSelect.Image")));
            this.btnSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(29, 25);
            this.btnSelect.Text = "Select";
            this.btnSelect.ToolTipText = "Select assets on the map";
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // cmbAssetType
            // 
            this.cmbAssetType.Name = "cmbAssetType";
            this.cmbAssetType.Size = new System.Drawing.Size(110, 28);
            this.cmbAssetType.SelectedIndexChanged += new System.EventHandler(this.cmbAssetType_SelectedIndexChanged);
            // 
            // btnSave
            // 
            this.btnSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSave.Image = ((System.Drawing.Image)(resources.GetObject("btnSave.Image")));
            this.btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(29, 25);
            this.btnSave.Text = "Save";
            this.btnSave.ToolTipText = "Save Layout As";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCopy
            // 
            this.btnCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnCopy.Image = ((System.Drawing.Image)(resources.GetObject("btnCopy.Image")));
            this.btnCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(29, 25);
            this.btnCopy.Text = "Copy";
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(29, 25);
            this.btnDelete.Text = "Delete";
            this.btnDelete.ToolTipText = "Delete selected rows";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 28);
            // 
            // btnZoom
            // 
            this.btnZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(39, 25);
            this.btnZoom.Text = "Zoom";
            this.btnZoom.ButtonClick += new System.EventHandler(this.btnZoom_ClickAsync);
            // 
            // btnGraphDistribution
            // 
            this.btnGraphDistribution.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnGraphDistribution.Image = ((System.Drawing.Image)(resources.GetObject("btnGraphDistribution.Image")));
            this.btnGraphDistribution.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnGraphDistribution.Name = "btnGraphDistribution";
            this.btnGraphDistribution.Size = new System.Drawing.Size(29, 25);
            this.btnGraphDistribution.Text = "Distribution Graph";
            this.btnGraphDistribution.Click += new System.EventHandler(this.btnGraphDistribution_Click);
            // 
            // btnGraphFrequency
            // 
            this.btnGraphFrequency.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnGraphFrequency.Image = ((System.Drawing.Image)(resources.GetObject("btnGraphFrequency.Image")));
            this.btnGraphFrequency.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnGraphFrequency.Name = "btnGraphFrequency";
            this.btnGraphFrequency.Size = new System.Drawing.Size(29, 25);
            this.btnGraphFrequency.Text = "Graph";
            this.btnGraphFrequency.ToolTipText = "Frequency Graph";
            this.btnGraphFrequency.Click += new System.EventHandler(this.btnGraph_Click);
            // 
            // btnGraphScatter
            // 
            this.btnGraphScatter.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnGraphScatter.Image = ((System.Drawing.Image)(resources.GetObject("btnGraphScatter.Image")));
            this.btnGraphScatter.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnGraphScatter.Name = "btnGraphScatter";
            this.btnGraphScatter.Size = new System.Drawing.Size(29, 25);
            this.btnGraphScatter.Text = "Scatter Plot";
            this.btnGraphScatter.Click += new System.EventHandler(this.btnGraphScatter_Click);
            // 
            // btnFieldStatistics
            // 
            this.btnFieldStatistics.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnFieldStatistics.Image = ((System.Drawing.Image)(resources.GetObject("btnFieldStatistics.Image")));
            this.btnFieldStatistics.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnFieldStatistics.Name = "btnFieldStatistics";
            this.btnFieldStatistics.Size = new System.Drawing.Size(29, 25);
            this.btnFieldStatistics.Text = "Field Statistics";
            this.btnFieldStatistics.Click += new System.EventHandler(this.btnFieldStatistics_Click);
            // 
            // btnEdit
            // 
            this.btnEdit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnEdit.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuEditInformationTable,
            this.mnuInflowDirect,
            this.mnuInflowDWF,
            this.mnuInflowRDII,
            this.mnuInfiltration,
            this.mnuGroundwater,
            this.mnuSoilStorage});
            this.btnEdit.Image = ((System.Drawing.Image)(resources.GetObject("btnEdit.Image")));
            this.btnEdit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(88, 25);
            this.btnEdit.Text = "Edit Table";
            // 
            // mnuEditInformationTable
            // 
            this.mnuEditInformationTable.Image = ((System.Drawing.Image)(resources.GetObject("mnuEditInformationTable.Image")));
            this.mnuEditInformationTable.Name = "mnuEditInformationTable";
            this.mnuEditInformationTable.Size = new System.Drawing.Size(224, 26);
            this.mnuEditInformationTable.Text = "Information Table";
            this.mnuEditInformationTable.Click += new System.EventHandler(this.mnuEditInformationTable_Click);
            // 
            // mnuInflowDirect
            // 
            this.mnuInflowDirect.Name = "mnuInflowDirect";
            this.mnuInflowDirect.Size = new System.Drawing.Size(224, 26);
            this.mnuInflowDirect.Text = "Inflow - Direct";
            this.mnuInflowDirect.Click += new System.EventHandler(this.mnuInflowDirect_Click);
            // 
            // mnuInflowDWF
            // 
            this.mnuInflowDWF.Name = "mnuInflowDWF";
            this.mnuInflowDWF.Size = new System.Drawing.Size(224, 26);
            this.mnuInflowDWF.Text = "Inflow - DWF";
            this.mnuInflowDWF.Click += new System.EventHandler(this.mnuInflowDWF_Click);
            // 
            // mnuInflowRDII
            // 
            this.mnuInflowRDII.Name = "mnuInflowRDII";
            this.mnuInflowRDII.Size = new System.Drawing.Size(224, 26);
            this.mnuInflowRDII.Text = "Inflow - RDII";
            this.mnuInflowRDII.Click += new System.EventHandler(this.mnuInflowRDII_Click);
            // 
            // mnuInfiltration
            // 
            this.mnuInfiltration.Name = "mnuInfiltration";
            this.mnuInfiltration.Size = new System.Drawing.Size(224, 26);
            this.mnuInfiltration.Text = "Infiltration";
            this.mnuInfiltration.Click += new System.EventHandler(this.mnuInfiltration_Click);
            // 
            // mnuGroundwater
            // 
            this.mnuGroundwater.Name = "mnuGroundwater";
            this.mnuGroundwater.Size = new System.Drawing.Size(224, 26);
            this.mnuGroundwater.Text = "Groundwater";
            this.mnuGroundwater.Click += new System.EventHandler(this.mnuGroundwater_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 28);
            // 
            // btnAllRecords
            // 
            this.btnAllRecords.Image = ((System.Drawing.Image)(resources.GetObject("btnAllRecords.Image")));
            this.btnAllRecords.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAllRecords.Name = "btnAllRecords";
            this.btnAllRecords.Size = new System.Drawing.Size(108, 25);
            this.btnAllRecords.Text = "All Records";
            this.btnAllRecords.ToolTipText = "Show all records";
            this.btnAllRecords.Click += new System.EventHandler(this.btnAllRecords_Click);
            // 
            // btnSelectedRecords
            // 
            this.btnSelectedRecords.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectedRecords.Image")));
            this.btnSelectedRecords.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelectedRecords.Name = "btnSelectedRecords";
            this.btnSelectedRecords.Size = new System.Drawing.Size(147, 25);
            this.btnSelectedRecords.Text = "Selected Records";
            this.btnSelectedRecords.ToolTipText = "Show selected records";
            this.btnSelectedRecords.Click += new System.EventHandler(this.btnSelectedRecords_Click);
            // 
            // btnClearSelection
            // 
            this.btnClearSelection.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnClearSelection.Image = ((System.Drawing.Image)(resources.GetObject("btnClearSelection.Image")));
            this.btnClearSelection.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClearSelection.Name = "btnClearSelection";
            this.btnClearSelection.Size = new System.Drawing.Size(29, 25);
            this.btnClearSelection.Text = "Clear Selection";
            this.btnClearSelection.Click += new System.EventHandler(this.btnClearSelection_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 28);
            // 
            // btnBulkEditing
            // 
            this.btnBulkEditing.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFieldCalculator});
            this.btnBulkEditing.Image = ((System.Drawing.Image)(resources.GetObject("btnBulkEditing.Image")));
            this.btnBulkEditing.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnBulkEditing.Name = "btnBulkEditing";
            this.btnBulkEditing.Size = new System.Drawing.Size(127, 25);
            this.btnBulkEditing.Text = "Bulk Editing";
            this.btnBulkEditing.ButtonClick += new System.EventHandler(this.btnBulkEditing_ButtonClick);
            // 
            // mnuFieldCalculator
            // 
            this.mnuFieldCalculator.Image = ((System.Drawing.Image)(resources.GetObject("mnuFieldCalculator.Image")));
            this.mnuFieldCalculator.Name = "mnuFieldCalculator";
            this.mnuFieldCalculator.Size = new System.Drawing.Size(195, 26);
            this.mnuFieldCalculator.Text = "Field Calculator";
            this.mnuFieldCalculator.Click += new System.EventHandler(this.mnuFieldCalculator_Click);
            // 
            // sepTime
            // 
            this.sepTime.Name = "sepTime";
            this.sepTime.Size = new System.Drawing.Size(6, 28);
            // 
            // lblTime
            // 
            this.lblTime.Name = "lblTime";
            this.lblTime.Size = new System.Drawing.Size(45, 25);
            this.lblTime.Text = "Time:";
            // 
            // cmbTime
            // 
            this.cmbTime.Name = "cmbTime";
            this.cmbTime.Size = new System.Drawing.Size(180, 28);
            this.cmbTime.SelectedIndexChanged += new System.EventHandler(this.cmbTime_SelectedIndexChanged);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 28);
            // 
            // btnOptions
            // 
            this.btnOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnOptions.Image")));
            this.btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(85, 24);
            this.btnOptions.Text = "Options";
            this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
            // 
            // mnuSoilStorage
            // 
            this.mnuSoilStorage.Name = "mnuSoilStorage";
            this.mnuSoilStorage.Size = new System.Drawing.Size(224, 26);
            this.mnuSoilStorage.Text = "Soil Storage";
            this.mnuSoilStorage.Click += new System.EventHandler(this.mnuSoilStorage_Click);
            // 
            // frmSWMMTwinEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1317, 592);
            this.Controls.Add(this.gridReport);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmSWMMTwinEditor";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Report";
            ((System.ComponentModel.ISupportInitialize)(this.gridReport)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewReport)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
        private DevExpress.XtraGrid.GridControl gridReport;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewReport;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnGraphFrequency;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private System.Windows.Forms.ToolStripButton btnSave;
        private System.Windows.Forms.ToolStripButton btnAllRecords;
        private System.Windows.Forms.ToolStripButton btnSelectedRecords;
        private ToolStripComboBox cmbAssetType;
        private ToolStripSeparator sepTime;
        private ToolStripLabel lblTime;
        private ToolStripComboBox cmbTime;
        private ToolStripButton btnGraphDistribution;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripButton btnCopy;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripSplitButton btnZoom;
        private ToolStripButton btnFieldStatistics;
        private ToolStripButton btnSelect;
        private ToolStripDropDownButton btnEdit;
        private ToolStripMenuItem mnuInflowDirect;
        private ToolStripMenuItem mnuInflowDWF;
        private ToolStripMenuItem mnuInflowRDII;
        private ToolStripButton btnGraphScatter;
        private ToolStripMenuItem mnuInfiltration;
        private ToolStripMenuItem mnuGroundwater;
        private ToolStripSplitButton btnBulkEditing;
        private ToolStripMenuItem mnuFieldCalculator;
        private ToolStripButton btnDelete;
        private ToolStripButton btnClearSelection;
        /// <summary>
        /// Reads plain text from the clipboard, returning an empty string when there is no data
        /// object or no text, so a paste then finds no lines and does nothing. Setting it replaces
        /// the clipboard contents.
        /// </summary>
        private string ClipboardData
        {
            get
            {
                IDataObject iData = System.Windows.Forms.Clipboard.GetDataObject();
                if (iData == null)
                    return "";
                if (iData.GetDataPresent(DataFormats.Text))
                    return (string)iData.GetData(DataFormats.Text);
                return "";
            }
            set
            {
                System.Windows.Forms.Clipboard.SetDataObject(value);
            }
        }
        private ToolStripDropDownButton btnFile;
        private ToolStripMenuItem mnuExportCSV;
        private ToolStripMenuItem mnuEditInformationTable;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem mnuPrint;
        private ToolStripMenuItem mnuSoilStorage;
    }
}
