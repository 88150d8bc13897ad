/*
 * Shows the water model assets of one type (junction, tank, reservoir, pump, valve or pipe) from a
 * WaterModelInfo in a DevExpress grid, where they can be edited, filtered by the map selection,
 * sorted, exported, printed, deleted and synchronised with the ArcGIS map selection. Init stores
 * the type, time step, units and summary flag, builds the curve and pattern combo editors, calls
 * InitControls and then ReadDataAsync, which fills the parameter combo and calls
 * SetDatasourceAsync. SetDatasourceAsync binds the asset list, attaches editors and custom sort,
 * and adds unbound trace and MSX columns whose values CustomUnboundColumnData supplies row by row.
 * Column visibility comes from SetVisibility, SetDemandFieldVisibility and
 * SetTimeControlVisibility, which read m_nType, the summary flag and the registry category flags.
 * The form also implements IModelAttributesSemantic, so an external caller can switch the asset
 * type through the same combo handler the user drives.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Linq;
using DevExpress.Data;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors.Repository;
using DevExpress.Utils;
using System.IO.Compression;
using System.Text.Encodings.Web;
using System.Text.Json;
using Newtonsoft.Json;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping.Events;
using System.Text;
using System.ComponentModel;
using System.Threading.Tasks;
using ArcGIS.Core.Geometry;
using CyneTra.Core.Water;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using CyneTra.Core.Info;
using CyneTra.AssetModule;
using CyneTra.Application;
using CyneTra.AssetModule.Utl;
using CyneTra.Editor;
using System.Windows.Interop;
using TelraTec.Model;


namespace CyneTra.ModelModule
{
    public partial class frmTwinEditor : Form, IModelAttributesSemantic
    {
        /// <summary>
        /// Current asset type. Its integer value is also the index into cmbAssetType, because
        /// InitControls adds the enum names in order from JUNCTION to PIPE and the combo handler
        /// casts the index back to the enum.
        /// </summary>
        private WaterAssetType m_nType;
        /// <summary>
        /// Model whose per-type lists are bound to the grid. Edits, demand clearing and deletions
        /// change these lists directly.
        /// </summary>
        private WaterModelInfo m_pModelInfo;
        /// <summary>
        /// Simulation time step. It is applied to every asset through SetTimeStep, taken from the
        /// cmbTime index when the user changes time, and written into a saved report so that Init
        /// can restore it.
        /// </summary>
        private int m_nTimeStep;
        private FlowUnit m_nFlowUnit;
        private PressureUnit m_nPressureUnit;
        /// <summary>
        /// Trace results of the first asset in the current list. Its keys are the template for the
        /// MTRACE_ columns, and a non-empty dictionary hides the plain Quality column. It is only
        /// reassigned when the selected list has at least one item.
        /// </summary>
        private Dictionary<string, float> pTraceOutput = null;
        /// <summary>
        /// MSX results of the first asset. Its keys become the captions of the MSX_ columns, and a
        /// non-empty dictionary hides the MsxOutput column.
        /// </summary>
        private Dictionary<string, double> pMSXOutput = null;
        /// <summary>
        /// MSX min/max/avg summary of the first asset. Each key yields three MSXSUM_ columns, and a
        /// non-empty dictionary hides the MsxOutputSummary column.
        /// </summary>
        private Dictionary<string, (double minValue, double maxValue, double avg)> pMSXSummary = null;
        /// <summary>
        /// True while Init runs, so the asset-type and time combo handlers return early when Init
        /// itself sets their indices.
        /// </summary>
        private bool m_bInit = false;
        /// <summary>
        /// Summary mode. It hides the save, bulk-edit and options controls, shows the parameter
        /// combo and makes SetVisibility show summary or surge columns in place of the per-category
        /// flags.
        /// </summary>
        private bool m_bForceSummary = false;
        /// <summary>
        /// Number of selected map features used as the filter. It is zero when no filter was
        /// applied and is shown in the window title.
        /// </summary>
        private long m_nSelectCount = 0;
        /// <summary>
        /// Size of the full model list for the current type, before any selection filtering, shown
        /// as the "of N" part of the title.
        /// </summary>
        private long m_nTotalCount = 0;
        /// <summary>
        /// Field names whose columns get ColumnSortMode.Custom, so gridViewReport_CustomColumnSort
        /// orders them numerically.
        /// </summary>
        private HashSet<string> m_pCustomSortFieldList;

        /// <summary>
        /// Set by btnCopy_Click just before SelectAll. The SelectionChanged event raised by that
        /// call clears it and returns, so copying the grid does not push a selection to the map.
        /// </summary>
        private bool m_bCopy = false;

        /// <summary>
        /// Clipboard text. The getter returns an empty string instead of null when the clipboard is
        /// empty or holds no text, so callers can split it without a null check.
        /// </summary>
        private string ClipboardData
        {
            get
            {
                IDataObject d = Clipboard.GetDataObject();
                if (d == null)
                    return "";
                if (d.GetDataPresent(DataFormats.Text))
                    return (string)d.GetData(DataFormats.Text);
                return "";
            }
            set
            {
                // Writing this property replaces the clipboard content with the given string.
                Clipboard.SetDataObject(value);
            }
        }

        /// <summary>
        /// Drop-down editors holding the model's curve and pattern IDs. Each stays null when Init
        /// finds no values, in which case the matching columns keep the default editor.
        /// </summary>
        RepositoryItemComboBox m_pComboCurve = null;
        RepositoryItemComboBox m_pComboPattern = null;
        /// <summary>
        /// True only after BindNormalModelAttributesLaunch has accepted the "water" domain.
        /// SetModelAttributesTargetTypeAsync refuses to run without it.
        /// </summary>
        private bool m_isNormalModelAttributesLaunch = false;
        /// <summary>
        /// Task of the latest ReadDataAsync started by an asset-type change. It starts as a
        /// completed true task, so callers that await it before any change return at once.
        /// </summary>
        private Task<bool> m_modelAttributesTargetRefresh = Task.FromResult(true);
        private string m_modelAttributesDomain = string.Empty;
        private string m_modelAttributesLaunchToken = string.Empty;

        /// <summary>
        /// Creates only the designer controls. Init must run before the grid holds data, because
        /// m_pCustomSortFieldList and the model reference are set there.
        /// </summary>
        public frmTwinEditor()
        {
            InitializeComponent();
        }

        public bool IsNormalModelAttributesLaunch
        {
            get => m_isNormalModelAttributesLaunch;
        }

        public string ModelAttributesDomain
        {
            get => m_modelAttributesDomain;
        }

        public string ModelAttributesLaunchToken
        {
            get => m_modelAttributesLaunchToken;
        }

        /// <summary>
        /// Marks the form as launched through the semantic interface. The domain must equal "water"
        /// exactly under ordinal comparison, so "Water" throws. A null token is stored as an empty
        /// string.
        /// </summary>
        public void BindNormalModelAttributesLaunch(string domain, string launchToken)
        {
            if (!string.Equals(domain, "water", StringComparison.Ordinal))
                throw new InvalidOperationException("Water model Attributes requires the water domain.");
            m_isNormalModelAttributesLaunch = true;
            m_modelAttributesDomain = domain;
            m_modelAttributesLaunchToken = launchToken ?? string.Empty;
        }

        /// <summary>
        /// Reports whether the form is open or closed, based on IsDisposed, together with the bound
        /// domain, the current asset type as its enum name and the list of water targets.
        /// </summary>
        public ModelAttributesSemanticState ReadModelAttributesSemanticState()
        {
            return new ModelAttributesSemanticState
            {
                LifecycleState = IsDisposed ? "closed" : "open",
                Domain = m_modelAttributesDomain,
                CurrentTargetType = m_nType.ToString(),
                AvailableTargetTypes = ModelAttributesSemanticTargets.GetWaterTargets()
            };
        }

        /// <summary>
        /// Parses the target name into a WaterAssetType and selects it in cmbAssetType. That raises
        /// cmbAssetType_SelectedIndexChanged, which stores a new ReadDataAsync task in
        /// m_modelAttributesTargetRefresh, and that task is returned. When the target is already
        /// selected, no event fires and the previous task is returned, so awaiting it still
        /// completes. Unbound launches and unknown names throw.
        /// </summary>
        public Task SetModelAttributesTargetTypeAsync(string targetType)
        {
            if (!m_isNormalModelAttributesLaunch)
                throw new InvalidOperationException("The form is not a normal model Attributes launch.");
            WaterAssetType target;
            if (!ModelAttributesSemanticTargets.TryParseWaterTarget(targetType, out target))
                throw new InvalidOperationException("Unsupported Water model Attributes target '" + targetType + "'.");
            if ((int)target != cmbAssetType.SelectedIndex)
                cmbAssetType.SelectedIndex = (int)target;
            return m_modelAttributesTargetRefresh;
        }

        public void CloseModelAttributesSemantic()
        {
            Close();
        }

        /// <summary>
        /// Rebinds the grid to the current type's list. When bSelectedOnly is true, the list is
        /// narrowed to the IDs selected on the map layer. Columns are rebuilt, editors and custom
        /// sorting are attached, unbound trace and MSX columns are added, and visibility is
        /// reapplied. The method returns false only when no AssetRegInfo exists; an empty or
        /// missing list still binds and returns true.
        /// </summary>
        private async Task<bool> SetDatasourceAsync(bool bSelectedOnly)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return false;
            bool bDisplayUnit = pRegInfo.DisplayUnit;
            // A null filter means no narrowing. A filter with zero IDs is treated the same way
            // further down, so an empty map selection shows every row.
            List<string> pSelectionFilter = null;
            var pFeatureLayer = AssetModule.AssetModule.GetAssetLayer((int)m_nType);

            //Get selected asset ids
            string sIDField = pRegInfo.LayerMappingInfo((int)m_nType).IDField;
            // IDs are read from the layer's ID field for the current type. If the layer or the
            // field is missing, no filter is built and all records appear.
            if (bSelectedOnly)
            {
                if ((pFeatureLayer != null) && !string.IsNullOrEmpty(sIDField))
                {
                    pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
                }
            }
            m_nSelectCount = 0;
            if (pSelectionFilter != null)
                m_nSelectCount = pSelectionFilter.Count;

            //Clear columns
            gridViewReport.Columns.Clear();
            m_nTotalCount = 0;

            switch (m_nType)
            {
                case WaterAssetType.JUNCTION:
                    List<Junction> pJunctionList = m_pModelInfo.Junctions;
                    if ((pJunctionList != null) && pJunctionList.Count > 0)
                    {
                        m_nTotalCount = pJunctionList.Count;
                        // Time step, flow and pressure units, display unit and unit table are
                        // pushed to every item in the full list, not only to the filtered rows, so
                        // every item of that type carries the current settings for whatever
                        // display follows.
                        foreach (Junction pItem in pJunctionList)
                        {
                            pItem.SetTimeStep(m_nTimeStep);
                            pItem.SetFlowUnit(m_nFlowUnit);
                            pItem.SetPressureUnit(m_nPressureUnit);
                            pItem.SetDisplayUnit(bDisplayUnit);
                            pItem.UnitInfos = pRegInfo.WaterUnitInfos;
                        }
                        // The first item's dictionaries serve as the column template.
                        // CustomUnboundColumnData later looks up every row by these same keys, so
                        // each asset is expected to carry the same result keys.
                        pTraceOutput = pJunctionList[0].TraceOutput;
                        pMSXOutput = pJunctionList[0].GetMSXResults();
                        pMSXSummary = pJunctionList[0].MsxSummary;

                        // Enumerable.Join keeps the order of the model list, not the order of the
                        // selection. For example, list [A, B, C] with selection [C, A] yields [A,
                        // C]. A duplicated ID in the filter produces a duplicated row.
                        if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                            pJunctionList = pJunctionList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
                    }
                    // Without a filter, the grid is bound to the model's own list, so row edits
                    // and deletions act on m_pModelInfo directly. With a filter, it is a new list
                    // holding the same asset objects.
                    gridReport.DataSource = pJunctionList;
                    break;
                case WaterAssetType.TANK:
                    // The tank branch follows the same steps as the junction branch: apply
                    // settings to all items, take result templates from the first item, then
                    // narrow by selection.
                    List<Tank> pTankList = m_pModelInfo.Tanks;
                    if ((pTankList != null) && pTankList.Count > 0)
                    {
                        m_nTotalCount = pTankList.Count;
                        foreach (Tank pItem in pTankList)
                        {
                            pItem.SetTimeStep(m_nTimeStep);
                            pItem.SetFlowUnit(m_nFlowUnit);
                            pItem.SetPressureUnit(m_nPressureUnit);
                            pItem.SetDisplayUnit(bDisplayUnit);
                            pItem.UnitInfos = pRegInfo.WaterUnitInfos;
                        }
                        pTraceOutput = pTankList[0].TraceOutput;
                        pMSXOutput = pTankList[0].GetMSXResults();
                        pMSXSummary = pTankList[0].MsxSummary;

                        if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                            pTankList = pTankList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
                    }
                    gridReport.DataSource = pTankList;
                    break;
                case WaterAssetType.RESERVOIR:
                    // The reservoir branch repeats the same sequence on the Reservoirs list.
                    List<Reservoir> pResList = m_pModelInfo.Reservoirs;
                    if ((pResList != null) && pResList.Count > 0)
                    {
                        m_nTotalCount = pResList.Count;
                        foreach (Reservoir pItem in pResList)
                        {
                            pItem.SetTimeStep(m_nTimeStep);
                            pItem.SetFlowUnit(m_nFlowUnit);
                            pItem.SetPressureUnit(m_nPressureUnit);
                            pItem.SetDisplayUnit(bDisplayUnit);
                            pItem.UnitInfos = pRegInfo.WaterUnitInfos;
                        }
                        pTraceOutput = pResList[0].TraceOutput;
                        pMSXOutput = pResList[0].GetMSXResults();
                        pMSXSummary = pResList[0].MsxSummary;

                        if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                            pResList = pResList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
                    }
                    gridReport.DataSource = pResList;
                    break;
                case WaterAssetType.PUMP:
                    // The pump branch repeats the same sequence on the Pumps list.
                    List<Pump> pPumpList = m_pModelInfo.Pumps;
                    if ((pPumpList != null) && pPumpList.Count > 0)
                    {
                        m_nTotalCount = pPumpList.Count;
                        foreach (Pump pItem in pPumpList)
                        {
                            pItem.SetTimeStep(m_nTimeStep);
                            pItem.SetFlowUnit(m_nFlowUnit);
                            pItem.SetPressureUnit(m_nPressureUnit);
                            pItem.SetDisplayUnit(bDisplayUnit);
                            pItem.UnitInfos = pRegInfo.WaterUnitInfos;
                        }
                        pTraceOutput = pPumpList[0].TraceOutput;
                        pMSXOutput = pPumpList[0].GetMSXResults();
                        pMSXSummary = pPumpList[0].MsxSummary;

                        if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                            pPumpList = pPumpList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
                    }
                    gridReport.DataSource = pPumpList;
                    break;
                case WaterAssetType.VALVE:
                    // The valve branch repeats the same sequence on the Valves list.
                    List<Valve> pValveList = m_pModelInfo.Valves;
                    if ((pValveList != null) && pValveList.Count > 0)
                    {
                        m_nTotalCount = pValveList.Count;
                        foreach (Valve pItem in pValveList)
                        {
                            pItem.SetTimeStep(m_nTimeStep);
                            pItem.SetFlowUnit(m_nFlowUnit);
                            pItem.SetPressureUnit(m_nPressureUnit);
                            pItem.SetDisplayUnit(bDisplayUnit);
                            pItem.UnitInfos = pRegInfo.WaterUnitInfos;
                        }
                        pTraceOutput = pValveList[0].TraceOutput;
                        pMSXOutput = pValveList[0].GetMSXResults();
                        pMSXSummary = pValveList[0].MsxSummary;

                        if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                            pValveList = pValveList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
                    }
                    gridReport.DataSource = pValveList;
                    break;
                case WaterAssetType.PIPE:
                    // The pipe branch repeats the same sequence on the Pipes list.
                    List<Pipe> pPipeList = m_pModelInfo.Pipes;
                    if ((pPipeList != null) && pPipeList.Count > 0)
                    {
                        m_nTotalCount = pPipeList.Count;
                        foreach (Pipe pItem in pPipeList)
                        {
                            pItem.SetTimeStep(m_nTimeStep);
                            pItem.SetFlowUnit(m_nFlowUnit);
                            pItem.SetPressureUnit(m_nPressureUnit);
                            pItem.SetDisplayUnit(bDisplayUnit);
                            pItem.UnitInfos = pRegInfo.WaterUnitInfos;
                        }
                        pTraceOutput = pPipeList[0].TraceOutput;
                        pMSXOutput = pPipeList[0].GetMSXResults();
                        pMSXSummary = pPipeList[0].MsxSummary;

                        if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                            pPipeList = pPipeList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
                    }
                    gridReport.DataSource = pPipeList;
                    break;
            }

            // Assign the View's columns collection to populate columns
            // and generate columns based on the data source
            gridViewReport.PopulateColumns();

            // Walks the generated columns. Pattern fields (names starting with "Pattern", plus
            // EnergyPatternId and LevelPattern) get the pattern combo, the four curve-ID fields
            // get the curve combo, and listed result fields switch to custom numeric sorting.
            // Columns without a field name are skipped.
            int i = 0;
            while (i < gridViewReport.Columns.Count)
            {
                string sField = gridViewReport.Columns[i].FieldName;
                if (string.IsNullOrEmpty(sField))
                {
                    ++i;
                    continue;
                }
                if (sField.StartsWith("Pattern") || (sField == "EnergyPatternId") || (sField == "LevelPattern"))
                {
                    gridViewReport.Columns[i].ColumnEdit = m_pComboPattern;
                }
                else if ((sField == "PumpCurveId") || (sField == "EfficCurveId") || (sField == "ValveCurveId") || (sField == "VolumeCurveId"))
                {
                    gridViewReport.Columns[i].ColumnEdit = m_pComboCurve;
                }
                if (m_pCustomSortFieldList.Contains(sField))
                    gridViewReport.Columns[i].SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
                ++i;
            }

            // Group summaries are cleared and rebuilt for the new type. Junctions count
            // FireSaftyRating, pipes count ServiceDisrupted, and other types get none.
            if (gridViewReport.Columns.Count > 0)
            {
                gridViewReport.GroupSummary.Clear();
                if (m_nType == WaterAssetType.JUNCTION)
                {
                    gridViewReport.GroupSummary.Add(SummaryItemType.Count, "FireSaftyRating");
                }
                else if (m_nType == WaterAssetType.PIPE)
                {
                    gridViewReport.GroupSummary.Add(SummaryItemType.Count, "ServiceDisrupted");
                }
            }

            //Quality output control visibility
            if (gridViewReport.Columns.Count > 0 && pTraceOutput != null && pTraceOutput.Count > 0)
            {
                gridViewReport.Columns["Quality"].Visible = false;
                foreach (var q in pTraceOutput)
                {
                    GridColumn colTrace = new GridColumn();
                    colTrace.FieldName = "MTRACE_" + q.Key;
                    colTrace.Caption = q.Key + " (%)";
                    colTrace.DisplayFormat.FormatType = FormatType.Numeric;
                    colTrace.DisplayFormat.FormatString = "n" + pRegInfo.OutputPrecision.ToString();
                    colTrace.UnboundType = DevExpress.Data.UnboundColumnType.Decimal;
                    colTrace.OptionsColumn.AllowEdit = false;
                    colTrace.Visible = true;
                    gridViewReport.Columns.Add(colTrace);
                }
            }

            //MSX Output control visibility
            if (gridViewReport.Columns.Count > 0 && pMSXOutput != null && pMSXOutput.Count > 0)
            {
                gridViewReport.Columns["MsxOutput"].Visible = false;
                // One read-only unbound column is added per MSX key. The caption keeps the full
                // key, which CustomUnboundColumnData uses to look the value up. The field name is
                // "MSX_" followed by the first token of the key split on ")", and the values are
                // formatted with MSX precision.
                foreach (var q in pMSXOutput) //Key: Chlorine (mg/L)
                {
                    GridColumn colTrace = new GridColumn();
                    colTrace.FieldName = "MSX_" + StringHandling.GetFirstToken(q.Key, ")");
                    colTrace.Caption = q.Key;
                    colTrace.DisplayFormat.FormatType = FormatType.Numeric;
                    colTrace.DisplayFormat.FormatString = "n" + pRegInfo.MSXPrecision.ToString();
                    colTrace.UnboundType = DevExpress.Data.UnboundColumnType.Decimal;
                    colTrace.OptionsColumn.AllowEdit = false;
                    colTrace.Visible = true;
                    gridViewReport.Columns.Add(colTrace);
                }
            }

            //MSX Summary control visibility
            if (gridViewReport.Columns.Count > 0 && pMSXSummary != null && pMSXSummary.Count > 0)
            {
                //Key: Chlorine (mg/L) - Min/Max/Avg (convert to MSXSUM_MIN_ Chlorine (mg/L)), MSXSUM_MAX_, MSXSUM_AVG_
                gridViewReport.Columns["MsxOutputSummary"].Visible = false;
                // Each summary key produces three columns. Their field prefixes are MSXSUM_MIN_,
                // MSXSUM_MAX_ and MSXSUM_AVG_, and their captions end in " - Min", " - Max" and "
                // - Avg". CustomUnboundColumnData reads both parts back.
                foreach (var q in pMSXSummary)
                {
                    //Add MSXSUM_MIN_ Chlorine (mg/L)
                    GridColumn colMin = new GridColumn();
                    colMin.FieldName = "MSXSUM_MIN_" + StringHandling.GetFirstToken(q.Key, ")");
                    colMin.Caption = q.Key + " - Min";
                    colMin.DisplayFormat.FormatType = FormatType.Numeric;
                    colMin.DisplayFormat.FormatString = "n" + pRegInfo.MSXPrecision.ToString();
                    colMin.UnboundType = DevExpress.Data.UnboundColumnType.Decimal;
                    colMin.OptionsColumn.AllowEdit = false;
                    colMin.Visible = true;
                    gridViewReport.Columns.Add(colMin);

                    //Add MSXSUM_MAX_ Chlorine (mg/L)
                    GridColumn colMax = new GridColumn();
                    colMax.FieldName = "MSXSUM_MAX_" + StringHandling.GetFirstToken(q.Key, ")");
                    colMax.Caption = q.Key + " - Max";
                    colMax.DisplayFormat.FormatType = FormatType.Numeric;
                    colMax.DisplayFormat.FormatString = "n" + pRegInfo.MSXPrecision.ToString();
                    colMax.UnboundType = DevExpress.Data.UnboundColumnType.Decimal;
                    colMax.OptionsColumn.AllowEdit = false;
                    colMax.Visible = true;
                    gridViewReport.Columns.Add(colMax);

                    //Add MSXSUM_AVG_ Chlorine (mg/L)
                    GridColumn colAvg = new GridColumn();
                    colAvg.FieldName = "MSXSUM_AVG_" + StringHandling.GetFirstToken(q.Key, ")");
                    colAvg.Caption = q.Key + " - Avg";
                    colAvg.DisplayFormat.FormatType = FormatType.Numeric;
                    colAvg.DisplayFormat.FormatString = "n" + pRegInfo.MSXPrecision.ToString();
                    colAvg.UnboundType = DevExpress.Data.UnboundColumnType.Decimal;
                    colAvg.OptionsColumn.AllowEdit = false;
                    colAvg.Visible = true;
                    gridViewReport.Columns.Add(colAvg);
                }
            }

            //Column Visibility
            SetVisibility();

            if (m_nType == WaterAssetType.JUNCTION)
            {
                SetDemandFieldVisibility();
            }

            // Unbound columns are evaluated on refresh, so this forces their values to be pulled
            // for the new rows.
            gridViewReport.RefreshData();

            /*Operation visibility*/
            btnDemandFld.Visible = false;
            // The demand-field button is always hidden here. Clear-demand and clear-fire-flow
            // apply only to junction lists, which their click handlers also check.
            btnClearDemand.Visible = m_nType == WaterAssetType.JUNCTION;
            btnClearFireflow.Visible = m_nType == WaterAssetType.JUNCTION;

            return true;
        }

        /// <summary>
        /// Supplies values for the unbound MTRACE_, MSX_ and MSXSUM_ columns. The list row index is
        /// converted to a row handle to fetch the asset object, and the asset's own dictionary is
        /// read for the current type. Set requests and other columns are ignored, and a row whose
        /// type does not match m_nType is left empty.
        /// </summary>
        private void gridViewReport_CustomUnboundColumnData(object sender, CustomColumnDataEventArgs e)
        {
            if (!e.IsGetData) return;

            string sField = e.Column.FieldName;
            if (string.IsNullOrEmpty(sField)) return;

            //General Output
            if ((sField.IndexOf("MTRACE_") < 0) && (sField.IndexOf("MSX_") < 0) && (sField.IndexOf("MSXSUM_") < 0)) return;

            GridView view = sender as GridView;
            // GetRowHandle maps the list-source index to a view handle. GetRow then returns the
            // bound asset object, or null when no such row exists.
            var row = view.GetRow(view.GetRowHandle(e.ListSourceRowIndex));
            if (row == null) return;

            if (sField.IndexOf("MSX_") >= 0) //MSX Output
            {
                // The caption is the original MSX key, so it is also the lookup key into the row's
                // MSX results.
                string sMSXField = e.Column.Caption;
                if (string.IsNullOrEmpty(sMSXField)) return;
                Dictionary<string, double> pResultsList = null;
                switch (m_nType)
                {
                    case WaterAssetType.JUNCTION:
                        if (!(row is Junction)) return;
                        pResultsList = ((Junction)row).GetMSXResults();
                        break;
                    case WaterAssetType.TANK:
                        if (!(row is Tank)) return;
                        pResultsList = ((Tank)row).GetMSXResults();
                        break;
                    case WaterAssetType.RESERVOIR:
                        if (!(row is Reservoir)) return;
                        pResultsList = ((Reservoir)row).GetMSXResults();
                        break;
                    case WaterAssetType.PUMP:
                        if (!(row is Pump)) return;
                        pResultsList = ((Pump)row).GetMSXResults();
                        break;
                    case WaterAssetType.VALVE:
                        if (!(row is Valve)) return;
                        pResultsList = ((Valve)row).GetMSXResults();
                        break;
                    case WaterAssetType.PIPE:
                        if (!(row is Pipe)) return;
                        pResultsList = ((Pipe)row).GetMSXResults();
                        break;
                }
                if (pResultsList == null) return;
                // The indexer requires the key to exist in this row's results. That matches the
                // rule that all assets share the first item's keys.
                e.Value = pResultsList[sMSXField];
            }
            else if (sField.IndexOf("MSXSUM_") >= 0) //MSX Summary
            {
                string sCaption;
                string sMSXField = sField;
                sCaption = e.Column.Caption;
                // The caption was built as key + " - Min", " - Max" or " - Avg". Its first token
                // split on " - " is used as the summary key, and the field-name prefix then picks
                // the min, max or average member of the tuple.
                sCaption = StringHandling.GetFirstToken(sCaption, " - ");
                if (string.IsNullOrEmpty(sCaption)) return;
                Dictionary<string, (double minValue, double maxValue, double avg)> pResultsList = null;
                switch (m_nType)
                {
                    case WaterAssetType.JUNCTION:
                        if (!(row is Junction)) return;
                        pResultsList = ((Junction)row).MsxSummary;
                        break;
                    case WaterAssetType.TANK:
                        if (!(row is Tank)) return;
                        pResultsList = ((Tank)row).MsxSummary;
                        break;
                    case WaterAssetType.RESERVOIR:
                        if (!(row is Reservoir)) return;
                        pResultsList = ((Reservoir)row).MsxSummary;
                        break;
                    case WaterAssetType.PUMP:
                        if (!(row is Pump)) return;
                        pResultsList = ((Pump)row).MsxSummary;
                        break;
                    case WaterAssetType.VALVE:
                        if (!(row is Valve)) return;
                        pResultsList = ((Valve)row).MsxSummary;
                        break;
                    case WaterAssetType.PIPE:
                        if (!(row is Pipe)) return;
                        pResultsList = ((Pipe)row).MsxSummary;
                        break;
                }
                if (pResultsList == null || !pResultsList.ContainsKey(sCaption)) return;
                if (sMSXField.IndexOf("MSXSUM_MIN_") >= 0) e.Value = pResultsList[sCaption].minValue;
                else if (sMSXField.IndexOf("MSXSUM_MAX_") >= 0) e.Value = pResultsList[sCaption].maxValue;
                else if (sMSXField.IndexOf("MSXSUM_AVG_") >= 0) e.Value = pResultsList[sCaption].avg;
            }
            else if (sField.IndexOf("MTRACE_") >= 0) //Trace Output
            {
                // The remainder after the "MTRACE_" prefix is the trace key that
                // SetDatasourceAsync used to build the field name.
                sField = StringHandling.TrimFirstToken(sField, "MTRACE_");
                if (string.IsNullOrEmpty(sField)) return;
                Dictionary<string, float> pResultsList = null;
                switch (m_nType)
                {
                    case WaterAssetType.JUNCTION:
                        if (!(row is Junction)) return;
                        pResultsList = ((Junction)row).TraceOutput;
                        break;
                    case WaterAssetType.TANK:
                        if (!(row is Tank)) return;
                        pResultsList = ((Tank)row).TraceOutput;
                        break;
                    case WaterAssetType.RESERVOIR:
                        if (!(row is Reservoir)) return;
                        pResultsList = ((Reservoir)row).TraceOutput;
                        break;
                    case WaterAssetType.PUMP:
                        if (!(row is Pump)) return;
                        pResultsList = ((Pump)row).TraceOutput;
                        break;
                    case WaterAssetType.VALVE:
                        if (!(row is Valve)) return;
                        pResultsList = ((Valve)row).TraceOutput;
                        break;
                    case WaterAssetType.PIPE:
                        if (!(row is Pipe)) return;
                        pResultsList = ((Pipe)row).TraceOutput;
                        break;
                }
                if (pResultsList == null) return;
                // Like the MSX lookup, this indexer expects every row's trace dictionary to
                // contain the key taken from the first asset.
                e.Value = pResultsList[sField];
            }
        }

        /// <summary>
        /// Init controls.
        /// </summary>
        /// <returns></returns>
        private bool InitControls()
        {
            /*Initial combobox*/
            cmbAssetType.Items.Clear();
            // Adds enum names in enum order, so each item's index equals the integer value of its
            // WaterAssetType. This relies on JUNCTION through PIPE being contiguous.
            for (WaterAssetType pType = WaterAssetType.JUNCTION; pType <= WaterAssetType.PIPE; ++pType)
            {
                cmbAssetType.Items.Add(pType.ToString());
            }

            // The time combo is filled by ModelWrapper, not by this form's own PopulateTimeCombo.
            AssetModule.ModelWrapper.PopulateTimeCombo(cmbTime, true);

            // Fields listed here are sorted by gridViewReport_CustomColumnSort. Their displayed
            // text is compared as numbers instead of as strings.
            m_pCustomSortFieldList = new HashSet<string>();
            m_pCustomSortFieldList.Add("FireflowDmd");
            m_pCustomSortFieldList.Add("AvailableFireflow");
            m_pCustomSortFieldList.Add("MaxFFlow");
            m_pCustomSortFieldList.Add("CPressure");
            m_pCustomSortFieldList.Add("CVelocity");
            m_pCustomSortFieldList.Add("FireResPressure");
            m_pCustomSortFieldList.Add("Quality");
            m_pCustomSortFieldList.Add("Demand");
            m_pCustomSortFieldList.Add("Head");
            m_pCustomSortFieldList.Add("Pressure");
            m_pCustomSortFieldList.Add("Flow");
            m_pCustomSortFieldList.Add("Velocity");
            m_pCustomSortFieldList.Add("Headloss");
            m_pCustomSortFieldList.Add("UnitHeadloss");
            m_pCustomSortFieldList.Add("PercentLowPressureNode");
            m_pCustomSortFieldList.Add("PercentHighVelocityPipe");
            m_pCustomSortFieldList.Add("PercentHighHeadlossPipe");
            m_pCustomSortFieldList.Add("WaterServiceAvailability");
            m_pCustomSortFieldList.Add("ImpactedDemand");
            m_pCustomSortFieldList.Add("MinDemand");
            m_pCustomSortFieldList.Add("MaxDemand");
            m_pCustomSortFieldList.Add("AvgDemand");
            m_pCustomSortFieldList.Add("MinHead");
            m_pCustomSortFieldList.Add("MaxHead");
            m_pCustomSortFieldList.Add("AvgHead");
            m_pCustomSortFieldList.Add("MinPressure");
            m_pCustomSortFieldList.Add("MaxPressure");
            m_pCustomSortFieldList.Add("AvgPressure");
            m_pCustomSortFieldList.Add("MinFlow");
            m_pCustomSortFieldList.Add("MaxFlow");
            m_pCustomSortFieldList.Add("AvgFlow");
            m_pCustomSortFieldList.Add("MinVelocity");
            m_pCustomSortFieldList.Add("MaxVelocity");
            m_pCustomSortFieldList.Add("AvgVelocity");
            m_pCustomSortFieldList.Add("MinUnitHeadloss");
            m_pCustomSortFieldList.Add("MaxUnitHeadloss");
            m_pCustomSortFieldList.Add("AvgUnitHeadloss");
            m_pCustomSortFieldList.Add("QuakeLeakage");
            m_pCustomSortFieldList.Add("OutageSupply");
            m_pCustomSortFieldList.Add("OutageEmptyTime");
            m_pCustomSortFieldList.Add("IsolationChange");
            m_pCustomSortFieldList.Add("MeteredVol");

            m_pCustomSortFieldList.Add("SurgeMaxHead");
            m_pCustomSortFieldList.Add("SurgeMaxPressure");
            m_pCustomSortFieldList.Add("SurgeMinHead");
            m_pCustomSortFieldList.Add("SurgeMinPressure");
            m_pCustomSortFieldList.Add("SurgeAvgHead");
            m_pCustomSortFieldList.Add("SurgeAvgPressure");
            m_pCustomSortFieldList.Add("SurgeMaxFlow");
            m_pCustomSortFieldList.Add("SurgeMaxVelocity");
            m_pCustomSortFieldList.Add("SurgeMinFlow");
            m_pCustomSortFieldList.Add("SurgeMinVelocity");
            m_pCustomSortFieldList.Add("SurgeAvgFlow");
            m_pCustomSortFieldList.Add("SurgeAvgVelocity");

            /*Adjust the control visibility for report*/
            btnSave.Visible = !m_bForceSummary;
            sepField.Visible = !m_bForceSummary;
            btnBulkEditing.Visible = !m_bForceSummary;
            sepOptions.Visible = !m_bForceSummary;
            btnOptions.Visible = !m_bForceSummary;
            lblParameter.Visible = m_bForceSummary;
            cmbParameter.Visible = m_bForceSummary;

            // A 60-pixel indicator column shows 1-based row numbers drawn by
            // gridViewReport_CustomDrawRowIndicator. Multi-cell selection allows rectangular copy
            // and paste, and ProcessGridKey handles Ctrl+V.
            gridViewReport.OptionsView.ShowIndicator = true;
            gridViewReport.IndicatorWidth = 60;
            gridViewReport.OptionsSelection.MultiSelect = true;
            gridViewReport.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
            gridViewReport.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridReport.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);

            gridViewReport.CustomDrawRowIndicator += new RowIndicatorCustomDrawEventHandler(gridViewReport_CustomDrawRowIndicator);

            return true;
        }

        /// <summary>
        /// Data rows have non-negative handles. Handle 0 is shown as "1", and group rows with
        /// negative handles keep their default text.
        /// </summary>
        private void gridViewReport_CustomDrawRowIndicator(object sender, RowIndicatorCustomDrawEventArgs e)
        {
            if (e.Info.IsRowIndicator && e.RowHandle >= 0)
            {
                e.Info.DisplayText = (e.RowHandle + 1).ToString();
            }
        }

        /// <summary>
        /// Pastes clipboard text as rows. Carriage returns and line feeds split the text into
        /// lines, dropping empty ones. Each line goes to one row, starting at the focused row. For
        /// example, three lines pasted with row 5 focused fill rows 5, 6 and 7. Pasting stops early
        /// once the next handle is not a valid row. Any exception is swallowed and the key is then
        /// left unhandled.
        /// </summary>
        private void grid_ProcessGridKey(object sender, KeyEventArgs e)
        {
            try
            {
                //paste from excel
                if (e.Control && e.KeyCode == Keys.V)
                {
                    string[] data = ClipboardData.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    if (data.Length < 1)
                        return;
                    int rowhandle = gridViewReport.FocusedRowHandle;
                    foreach (string arr in data)
                    {
                        AddRow(arr, rowhandle++);
                        if (!gridViewReport.IsValidRowHandle(rowhandle))
                        {
                            break;
                        }
                    }
                    // Marking the key as handled keeps the grid's built-in paste from running on
                    // the same key press.
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                }

            }
            catch { }
        }

        /// <summary>
        /// Writes one tab-separated line into a row, starting at the focused column's visible index
        /// and moving right. Values beyond the last visible column are dropped. For example, with
        /// the focus on visible column 2 of 5, a line of four values fills columns 2, 3 and 4 and
        /// drops the fourth value. Values are passed as strings, and the grid converts them to each
        /// column's type.
        /// </summary>
        private void AddRow(string data, int rowHandle)
        {
            if (data == string.Empty)
                return;
            string[] val = data.Split('\t');
            int column = gridViewReport.FocusedColumn.VisibleIndex;

            for (int index = 0; index < val.Length; index++)
            {
                if (column + index >= gridViewReport.VisibleColumns.Count)
                    return;
                gridViewReport.SetRowCellValue(rowHandle, gridViewReport.VisibleColumns[column + index], val[index]);
            }
        }

        /// <summary>
        /// Builds time labels from 0 in hydraulic-step increments while they do not exceed the
        /// total duration. For example, a 3600-second step over 7200 seconds gives 0, 3600 and
        /// 7200. A zero step gives a single time-0 entry. The stored time step is reselected only
        /// when m_nTimeStep + 1 is less than the item count minus one; otherwise the first entry is
        /// selected.
        /// </summary>
        private void PopulateTimeCombo(ToolStripComboBox cmbTime)
        {
            if (CyneTra.Application.ModelService.GetInstance() == null)
                return;
            var modelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (modelInfo == null)
                return;
            if (modelInfo.OptionTime == null)
                return;
            int selIndex = m_nTimeStep + 1;
            cmbTime.Items.Clear();
            int hydraulicTime = modelInfo.OptionTime.GetHydraulicTimeStep();
            int totaltime = modelInfo.OptionTime.GetTotalDuration();
            int nextTime = 0;
            int i = 0;
            if (hydraulicTime > 0)
            {
                do
                {
                    cmbTime.Items.Add(ModelUtl.GetTime(nextTime, true));
                    ++i;
                    nextTime += hydraulicTime;
                } while (totaltime >= nextTime);
            }
            else
            {
                cmbTime.Items.Add(ModelUtl.GetTime(nextTime, true));
            }
            if (selIndex > 0 && cmbTime.Items.Count > 0 && selIndex < cmbTime.Items.Count - 1)
            {
                cmbTime.SelectedIndex = selIndex - 1;
            }
            else if (cmbTime.Items.Count > 0)
            {
                cmbTime.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Read data.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> ReadDataAsync()
        {
            // Keeps the asset-type combo in step with m_nType. During Init, m_bInit stops the
            // resulting change event from starting another load.
            cmbAssetType.SelectedIndex = (int)m_nType;

            //Get selected asset ids
            var pFeatureLayer = AssetModule.AssetModule.GetAssetLayer((int)m_nType);
            string sIDField = AssetService.GetInstance().AssetRegInfo.LayerMappingInfo((int)m_nType).IDField;
            List<string> pSelectionFilter;
            if ((pFeatureLayer != null) && !string.IsNullOrEmpty(sIDField))
            {
                pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
            }

            // The parameter list depends on the asset type and is only used in summary mode.
            // Reservoirs get no entries. Selecting index 0 ("All") raises
            // cmbParameter_SelectedIndexChanged, and SetDatasourceAsync below applies visibility
            // again to the new columns.
            cmbParameter.Items.Clear();
            switch (m_nType)
            {
                case WaterAssetType.JUNCTION:
                    cmbParameter.Items.Add("All");
                    cmbParameter.Items.Add("Demand");
                    cmbParameter.Items.Add("Head");
                    cmbParameter.Items.Add("Pressure");
                    cmbParameter.Items.Add("Quality");
                    cmbParameter.Items.Add("Isolation");
                    cmbParameter.Items.Add("--");
                    cmbParameter.Items.Add("Surge");
                    break;
                case WaterAssetType.TANK:
                    cmbParameter.Items.Add("All");
                    cmbParameter.Items.Add("Head");
                    cmbParameter.Items.Add("Quality");
                    cmbParameter.Items.Add("Outage");
                    cmbParameter.Items.Add("--");
                    cmbParameter.Items.Add("Surge");
                    break;
                case WaterAssetType.PUMP:
                    cmbParameter.Items.Add("All");
                    cmbParameter.Items.Add("Flow");
                    cmbParameter.Items.Add("Quality");
                    cmbParameter.Items.Add("--");
                    cmbParameter.Items.Add("Surge");
                    break;
                case WaterAssetType.VALVE:
                    cmbParameter.Items.Add("All");
                    cmbParameter.Items.Add("Flow");
                    cmbParameter.Items.Add("Quality");
                    cmbParameter.Items.Add("--");
                    cmbParameter.Items.Add("Surge");
                    break;
                case WaterAssetType.PIPE:
                    cmbParameter.Items.Add("All");
                    cmbParameter.Items.Add("Flow");
                    cmbParameter.Items.Add("Velocity");
                    cmbParameter.Items.Add("Headloss");
                    cmbParameter.Items.Add("Pressure");
                    cmbParameter.Items.Add("Quality");
                    cmbParameter.Items.Add("Earthquake");
                    cmbParameter.Items.Add("--");
                    cmbParameter.Items.Add("Surge");
                    break;

            }
            if (cmbParameter.Items.Count > 0)
            {
                cmbParameter.SelectedIndex = 0;
            }

            // Always loads the map-selected rows first. The title then shows counts such as " (3
            // of 120 selected)". With nothing selected, the count is 0 and every row is listed.
            await SetDatasourceAsync(true);
            string sSelected = string.Format(" ({0} of {1} selected)", m_nSelectCount, m_nTotalCount);
            if (m_bForceSummary)
                this.Text = "Summary - " + m_nType.ToString() + sSelected;
            else
                this.Text = "Twin Attributes - " + m_nType.ToString() + sSelected;
            return true;
        }

        /// <summary>
        /// Init report form.
        /// </summary>
        /// <param name="nType">the type of asset</param>
        /// <param name="pModelInfo">the model info from server</param>
        /// <param name="nTimeStep">the time step</param>
        /// <returns>true-success; false-failture</returns>
        public async Task<bool> Init(WaterAssetType nType, WaterModelInfo pModelInfo, int nTimeStep,
            FlowUnit nFlowUnit, PressureUnit pPressureUnit,
            bool bForceSummary = false, ReportInfo pReportInfo = null)
        {
            // Raised before anything else, so the combo indices set during setup do not trigger
            // reloads. It is cleared only at the end of a successful run.
            m_bInit = true;
            m_nType = nType;
            m_pModelInfo = pModelInfo;
            m_nTimeStep = nTimeStep;
            // A saved report's time step overrides the caller's value, so the restored report
            // shows results for the time it was saved at.
            if (pReportInfo != null)
                m_nTimeStep = pReportInfo.TimeStep;
            m_nFlowUnit = nFlowUnit;
            m_nPressureUnit = pPressureUnit;
            m_bForceSummary = bForceSummary;

            if (m_pModelInfo == null)
                return false;

            // Curve and pattern editors are created and registered only when the model has such
            // IDs. Otherwise the fields keep plain text editors.
            List<string> pCurveList = EditorComboData.GetComboValueList(ComboDataType.Curve);
            if (pCurveList != null && pCurveList.Count > 0)
            {
                m_pComboCurve = new RepositoryItemComboBox();
                m_pComboCurve.Items.AddRange(pCurveList);
                gridReport.RepositoryItems.Add(m_pComboCurve);
            }
            List<string> pPatternList = EditorComboData.GetComboValueList(ComboDataType.Pattern);
            if (pPatternList != null && pPatternList.Count > 0)
            {
                m_pComboPattern = new RepositoryItemComboBox();
                m_pComboPattern.Items.AddRange(pPatternList);
                gridReport.RepositoryItems.Add(m_pComboPattern);
            }

            // InitControls must run before ReadDataAsync, because SetDatasourceAsync reads
            // m_pCustomSortFieldList, which InitControls creates.
            if (!InitControls())
                return false;

            //Read Data
            if (!await ReadDataAsync())
                return false;

            SetTimeControlVisibility();

            /*Restore layout for saved report*/
            if (pReportInfo != null)
            {
                // The layout XML saved by btnSave_Click is restored only after the columns exist.
                // A missing or unreadable file leaves the default layout.
                string sPath = AssetService.GetInstance().GetSavedReportPath(false);
                string sFile = Path.Combine(sPath, pReportInfo.Name + ".xml");
                if (File.Exists(sFile))
                {
                    try
                    {
                        gridViewReport.RestoreLayoutFromXml(sFile);
                    }
                    catch { }
                }
            }

            // After every sort, the view scrolls to the top and focuses the first row. The handler
            // is attached on each call to Init.
            gridViewReport.EndSorting += (s, e) =>
              {
                  gridViewReport.TopRowIndex = 0;
                  gridViewReport.FocusedRowHandle = 0;
              };

            m_bInit = false;
            return true;
        }

        /// <summary>
        /// Get focused asset id.
        /// </summary>
        /// <returns></returns>
        private string GetFocusedAssetID()
        {
            // Returns the asset ID of the focused row, cast according to m_nType. It returns an
            // empty string when no row is focused or the ID is empty.
            if (gridViewReport.GetFocusedRow() == null)
                return "";
            string sAssetID = "";
            switch (m_nType)
            {
                case WaterAssetType.JUNCTION:
                    Junction pJunction = (Junction)gridViewReport.GetFocusedRow();
                    if (pJunction != null)
                        sAssetID = pJunction.AssetId;
                    break;
                case WaterAssetType.TANK:
                    Tank pTank = (Tank)gridViewReport.GetFocusedRow();
                    if (pTank != null)
                        sAssetID = pTank.AssetId;
                    break;
                case WaterAssetType.RESERVOIR:
                    Reservoir pRes = (Reservoir)gridViewReport.GetFocusedRow();
                    if (pRes != null)
                        sAssetID = pRes.AssetId;
                    break;
                case WaterAssetType.PUMP:
                    Pump pPump = (Pump)gridViewReport.GetFocusedRow();
                    if (pPump != null)
                        sAssetID = pPump.AssetId;
                    break;
                case WaterAssetType.VALVE:
                    Valve pValve = (Valve)gridViewReport.GetFocusedRow();
                    if (pValve != null)
                        sAssetID = pValve.AssetId;
                    break;
                case WaterAssetType.PIPE:
                    Pipe pPipe = (Pipe)gridViewReport.GetFocusedRow();
                    if (pPipe != null)
                        sAssetID = pPipe.AssetId;
                    break;
            }
            if (string.IsNullOrEmpty(sAssetID))
                return "";
            return sAssetID;
        }

        private void gridViewReport_MouseDown(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Saves the current grid as a named report. A dialog fills in the report's name and
        /// options. The map selection is stored if requested, along with the time step. The report
        /// is written as JSON, and the grid layout as XML with the same name. If a JSON file with
        /// that name already existed, the dock pane's list is updated in place instead of gaining a
        /// new entry.
        /// </summary>
        private async void btnSave_Click(object sender, EventArgs e)
        {
            ReportInfo pReportInfo = new ReportInfo();
            pReportInfo.AssetType = (int)m_nType;

            frmCreateSavedReport frm = new frmCreateSavedReport();
            if (!await frm.Init(pReportInfo))
                return;
            frm.ShowDialog();
            if (!frm.m_bOK)
                return;
            if (string.IsNullOrEmpty(pReportInfo.Name))
                return;
            string sPath = AssetService.GetInstance().GetSavedReportPath(true);
            if (string.IsNullOrEmpty(sPath))
                return;

            // The existence check runs before saving, because afterwards the file always exists.
            bool bAddNew = true;
            if (File.Exists(Path.Combine(sPath, pReportInfo.Name + ".json")))
            {
                bAddNew = false;
            }

            /*Save selection of parent map if any*/
            if (pReportInfo.SaveSelection)
            {
                pReportInfo.SelectionInfo = new SelectionInfo(true);
                await AssetModule.AssetModule.SaveSelection(pReportInfo.SelectionInfo);
            }
            else
            {
                pReportInfo.SelectionInfo = null;
            }
            pReportInfo.TimeStep = m_nTimeStep;
            /*Save report file*/
            if (!pReportInfo.SaveData(Path.Combine(sPath, pReportInfo.Name + ".json")))
                return;
            //Save control layout
            gridViewReport.SaveLayoutToXml(Path.Combine(sPath, pReportInfo.Name + ".xml"));
            /*Refresh saved report list in Dock pane*/
            if (DocWinData.Instance != null)
            {
                if (bAddNew)
                    DocWinData.Instance.AddReportItem(pReportInfo);
                else
                    DocWinData.Instance.UpdateReportItems();
            }
        }

        /// <summary>
        /// Show all records.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAllRecords_Click(object sender, EventArgs e)
        {
            // Rebinds without the selection filter. The call is not awaited, so the handler
            // returns before the grid is rebound, and the title is not rewritten here.
            SetDatasourceAsync(false);
        }

        /// <summary>
        /// Show selected records.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSelectedRecords_Click(object sender, EventArgs e)
        {
            // Rebinds using the current map selection, again without awaiting.
            SetDatasourceAsync(true);
        }

        /// <summary>
        /// Asset type changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbAssetType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignored during Init, which sets the index itself.
            if (m_bInit)
                return;
            m_nType = (WaterAssetType)cmbAssetType.SelectedIndex;
            // The running load is stored so that SetModelAttributesTargetTypeAsync can return it
            // to callers that wait for the refresh.
            m_modelAttributesTargetRefresh = ReadDataAsync();
            // Distribution and frequency graphs are enabled only for junctions and pipes.
            btnGraphDistribution.Enabled = (m_nType == WaterAssetType.JUNCTION) || (m_nType == WaterAssetType.PIPE);
            btnGraphFrequency.Enabled = (m_nType == WaterAssetType.JUNCTION) || (m_nType == WaterAssetType.PIPE);
        }

        /// <summary>
        /// The simulated time changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Combos with fewer than two entries are ignored, because there is no other time to
            // switch to.
            if (m_bInit)
                return;
            if (cmbTime.Items.Count < 2)
                return;
            if (cmbTime.SelectedIndex < 0)
                return;
            // The combo index is used directly as the time step, so entry 0 is time step 0.
            m_nTimeStep = cmbTime.SelectedIndex;
            UpdateTimeStep();
        }

        /// <summary>
        /// Asks the asset module to load output for the new time step. The grid is redrawn only
        /// when that call reports success.
        /// </summary>
        private void UpdateTimeStep()
        {
            if (AssetModule.AssetModule.RefreshTimeStepOutput(m_nTimeStep, false))
            {
                gridViewReport.RefreshData();
            }
        }

        /// <summary>
        /// Each graph dialog receives the currently bound list, which may be the selection subset.
        /// </summary>
        private void btnGraph_Click(object sender, EventArgs e)
        {
            frmAssetGraphFrequency frm = new frmAssetGraphFrequency();
            if (!frm.Init(gridViewReport.DataSource, false, true))
                return;
            frm.ShowDialog(this);
        }

        private void btnGraphDistribution_Click(object sender, EventArgs e)
        {
            frmAssetGraphFrequency frm = new frmAssetGraphFrequency();
            if (!frm.Init(gridViewReport.DataSource, true, true))
                return;
            frm.ShowDialog(this);
        }

        private void btnGraphScatter_Click(object sender, EventArgs e)
        {
            frmAssetGraphScatter frm = new frmAssetGraphScatter();
            if (!frm.Init(gridViewReport.DataSource, true))
                return;
            frm.ShowDialog(this);
        }

        /// <summary>
        /// Sorts listed columns numerically. Each cell's text is cut to its first token split on a
        /// space and parsed as a double, and null or empty cells become -99999, so they sort low.
        /// If parsing throws, e.Handled stays false and the grid compares that pair with its
        /// default sort.
        /// </summary>
        private void gridViewReport_CustomColumnSort(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnSortEventArgs e)
        {
            GridView view = sender as GridView;
            if (view == null)
                return;
            try
            {
                double value = -99999;
                double value2 = -99999;
                object s1 = view.GetListSourceRowCellValue(e.ListSourceRowIndex1, e.Column.FieldName);
                if (s1 != null)
                {
                    string sValue = StringHandling.GetFirstToken(s1.ToString(), " ");
                    if (string.IsNullOrEmpty(sValue))
                        value = -99999;
                    else
                        value = StringHandling.Str2Dbl(sValue);
                }
                object s2 = view.GetListSourceRowCellValue(e.ListSourceRowIndex2, e.Column.FieldName);
                if (s2 != null)
                {
                    string sValue = StringHandling.GetFirstToken(s2.ToString(), " ");
                    if (string.IsNullOrEmpty(sValue))
                        value2 = -99999;
                    else
                        value2 = StringHandling.Str2Dbl(sValue);
                }
                e.Handled = true;
                e.Result = Comparer.Default.Compare(value, value2);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Copy.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCopy_Click(object sender, EventArgs e)
        {
            // The flag must be set before SelectAll, whose SelectionChanged event consumes it.
            // Column headers are included only for this copy and switched off afterwards, so
            // Ctrl+C copies stay header-free.
            m_bCopy = true;
            gridViewReport.OptionsSelection.MultiSelect = true;
            gridViewReport.OptionsBehavior.CopyToClipboardWithColumnHeaders = true;
            gridViewReport.SelectAll();
            gridViewReport.CopyToClipboard();
            gridViewReport.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
        }

        /// <summary>
        /// Options: to switch between SI unit and US unit, to change output control visibility,
        ///          to change the number of demand categories for junctions.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOptions_Click(object sender, EventArgs e)
        {
            // Opens the options dialog. On OK, column visibility is reapplied. If the display-unit
            // flag differs from its value before the dialog, the bound items are switched to the
            // new unit before the grid refreshes.
            var pInfo = AssetService.GetInstance().AssetRegInfo;
            if (pInfo == null)
                return;
            bool bDisplayUnit = pInfo.DisplayUnit;
            int nOldDemandCat = pInfo.DemandCats;
            frmTwinBuilderOptions frm = new frmTwinBuilderOptions();
            if (!frm.Init(pInfo))
                return;
            frm.ShowDialog();
            if (!frm.m_bOK)
                return;
            SetVisibility();
            if (m_nType == WaterAssetType.JUNCTION)
            {
                SetDemandFieldVisibility();
            }
            //Update unit
            if (bDisplayUnit != pInfo.DisplayUnit)
            {
                UpdateUnit(pInfo.DisplayUnit);
            }
            gridViewReport.RefreshData();
        }

        /// <summary>
        /// Detects the element type of the bound list and sets the display unit on each item. Only
        /// the bound rows are updated, so with a selection filter, items outside it keep their old
        /// setting until the next rebind. Unknown list types leave everything unchanged.
        /// </summary>
        private void UpdateUnit(bool bDisplayUnit)
        {
            if (gridReport.DataSource == null)
                return;
            if (gridReport.DataSource is List<Junction>)
            {
                List<Junction> pList = gridReport.DataSource as List<Junction>;
                foreach (Junction pItem in pList)
                {
                    pItem.SetDisplayUnit(bDisplayUnit);
                }
            }
            else if (gridReport.DataSource is List<Tank>)
            {
                List<Tank> pList = gridReport.DataSource as List<Tank>;
                foreach (Tank pItem in pList)
                {
                    pItem.SetDisplayUnit(bDisplayUnit);
                }
            }
            else if (gridReport.DataSource is List<Reservoir>)
            {
                List<Reservoir> pList = gridReport.DataSource as List<Reservoir>;
                foreach (Reservoir pItem in pList)
                {
                    pItem.SetDisplayUnit(bDisplayUnit);
                }
            }
            else if (gridReport.DataSource is List<Pipe>)
            {
                List<Pipe> pList = gridReport.DataSource as List<Pipe>;
                foreach (Pipe pItem in pList)
                {
                    pItem.SetDisplayUnit(bDisplayUnit);
                }
            }
            else if (gridReport.DataSource is List<Pump>)
            {
                List<Pump> pList = gridReport.DataSource as List<Pump>;
                foreach (Pump pItem in pList)
                {
                    pItem.SetDisplayUnit(bDisplayUnit);
                }
            }
            else if (gridReport.DataSource is List<Valve>)
            {
                List<Valve> pList = gridReport.DataSource as List<Valve>;
                foreach (Valve pItem in pList)
                {
                    pItem.SetDisplayUnit(bDisplayUnit);
                }
            }
            else
            {
                return;
            }

            gridReport.RefreshDataSource();
        }

        /// <summary>
        /// Hides junction columns that Junction.GetHiddenFields reports for the configured number
        /// of demand categories. The method only hides columns and never shows them, so it runs
        /// after SetVisibility.
        /// </summary>
        private void SetDemandFieldVisibility()
        {
            var pInfo = AssetService.GetInstance().AssetRegInfo;
            HashSet<string> pFieldSet = Junction.GetHiddenFields(pInfo.DemandCats);
            if (pFieldSet == null)
                return;
            for (int i = 0; i < gridViewReport.Columns.Count; i++)
            {
                string sField = gridViewReport.Columns[i].FieldName;
                if (string.IsNullOrEmpty(sField))
                    continue;
                if (pFieldSet.Contains(sField))
                    gridViewReport.Columns[i].Visible = false;
            }
        }

        /// <summary>
        /// Control visibility.
        /// </summary>
        private void SetVisibility()
        {
            // A blank instance of the current type is created only so that GetCategoryType can
            // look up each field's category.
            var pInfo = AssetService.GetInstance().AssetRegInfo;
            object pObj = null;
            switch (m_nType)
            {
                case WaterAssetType.JUNCTION:
                    pObj = new Junction();
                    break;
                case WaterAssetType.TANK:
                    pObj = new Tank();
                    break;
                case WaterAssetType.RESERVOIR:
                    pObj = new Reservoir();
                    break;
                case WaterAssetType.PUMP:
                    pObj = new Pump();
                    break;
                case WaterAssetType.VALVE:
                    pObj = new Valve();
                    break;
                case WaterAssetType.PIPE:
                    pObj = new Pipe();
                    break;
            }
            if (pObj == null)
                return;
            // In summary mode, "Earthquake" is matched as "Quake", so field names such as
            // QuakeLeakage are found by substring.
            string sSurgeType = cmbParameter.Text;
            if (sSurgeType == "Earthquake")
                sSurgeType = "Quake";
            for (int i = 0; i < gridViewReport.Columns.Count; i++)
            {
                string sField = gridViewReport.Columns[i].FieldName;
                if (string.IsNullOrEmpty(sField))
                    continue;
                // Fields with no known category (-1) keep their current visibility.
                int nCat = GetCategoryType(pObj, sField);
                if (nCat < 0)
                    continue;
                bool bVisible = false;
                // In summary mode, "Surge" shows surge fields (category 9). Any other parameter
                // shows summary fields (category 6), and unless it is "All", only those whose name
                // contains the parameter text; for example, "Pressure" keeps a summary field named
                // MaxPressure.
                if (m_bForceSummary)
                {
                    if (sSurgeType == "Surge")
                    {
                        bVisible = nCat == 9;
                    }
                    else
                    {
                        bVisible = nCat == 6;
                        if (bVisible && sSurgeType != "All")
                        {
                            bVisible = sField.IndexOf(sSurgeType) >= 0;
                        }
                    }
                }
                else
                {
                    // In normal mode, the registry's per-category flag decides. The Quality,
                    // MsxOutput and MsxOutputSummary columns stay hidden whenever their expanded
                    // trace or MSX columns exist.
                    bVisible = pInfo.WaterCategaryVisible[nCat];
                    //Hide Quality if any trace is defined.
                    if (sField == "Quality")
                    {
                        if (pTraceOutput != null && pTraceOutput.Count > 0)
                        {
                            bVisible = false;
                        }    
                    }
                    //Hide MSX if any MSX compound is defined.
                    if (sField == "MsxOutput")
                    {
                        if (pMSXOutput != null && pMSXOutput.Count > 0)
                        {
                            bVisible = false;
                        }
                    }
                    if (sField == "MsxOutputSummary")
                    {
                        if (pMSXSummary != null && pMSXSummary.Count > 0)
                        {
                            bVisible = false;
                        }
                    }
                }
                gridViewReport.Columns[i].Visible = bVisible;
            }

            // The time controls depend on the output and MSX category flags, so they are refreshed
            // together with the columns.
            SetTimeControlVisibility();

            //Idle only applies to pipe
            btnIdleFacility.Visible = m_nType == WaterAssetType.PIPE;
        }

        /// <summary>
        /// Set time control visibility based on output and MSX visibility
        /// </summary>
        private void SetTimeControlVisibility()
        {
            // The time selector is shown when output (category 5) or MSX (category 8) columns are
            // enabled and the form is not in summary mode.
            var pInfo = AssetService.GetInstance().AssetRegInfo;
            bool bVisible = pInfo.WaterCategaryVisible[5] || pInfo.WaterCategaryVisible[8];
            sepTime.Visible = bVisible && !m_bForceSummary;
            lblTime.Visible = bVisible && !m_bForceSummary;
            cmbTime.Visible = bVisible && !m_bForceSummary;
        }

        /// <summary>
        /// Maps a field to the category index used by WaterCategaryVisible. Unbound MTRACE_ and MSX
        /// columns are classified by prefix, because they have no property to inspect. For other
        /// fields, the text after a ':' in the category is used. Several hydraulic sub-categories
        /// share index 1, and unknown categories give -1.
        /// </summary>
        private int GetCategoryType(object p, string sField)
        {
            if (sField.IndexOf("MTRACE_") >= 0) return 5;
            if (sField.IndexOf("MSX_") >= 0 || sField.IndexOf("MSXSUM_") >= 0) return 8;

            string sCat = ExtensionMethod.GetFieldCategory(p, sField);
            if (string.IsNullOrEmpty(sCat))
                return -1;
            if (sCat.IndexOf(":") >= 0)
                sCat = StringHandling.TrimFirstToken(sCat, ":");
            switch (sCat)
            {
                case "Geometry":
                    return 0;
                case "Hydraulic":
                case "Fixed Pressure Pump":
                case "Fixed Flow Pump":
                case "Energy":
                case "Demand": //Catergory for Junction
                    return 1;
                case "Water Quality":
                    return 2;
                case "System Safety":
                    return 3;
                case "Resilience Metrics":
                    return 4;
                case "Output":
                    return 5;
                case "Summary":
                    return 6;
                case "MSX": //MSX and MSX Summary
                    return 8;
                case "Surge":
                    return 9;
            }
            return -1;
        }

        /// <summary>
        /// Passes the focused asset's type and ID to the property dock window. Nothing happens
        /// without a focused row or ID.
        /// </summary>
        private async void btnZoom_ClickAsync(object sender, EventArgs e)
        {
            if (gridViewReport.GetFocusedRow() == null)
                return;
            string sID = GetFocusedAssetID();
            if (string.IsNullOrEmpty(sID))
                return;
            await DocWinProperty.Instance.ReadAssetData((int)m_nType, sID, true, true);
        }

        /// <summary>
        /// Opens idle-facility editing for the focused pipe's Idle data. Other asset types are
        /// ignored.
        /// </summary>
        private void btnIdleFacility_Click(object sender, EventArgs e)
        {
            if (gridViewReport.GetFocusedRow() == null)
                return;
            if (m_nType != WaterAssetType.PIPE)
                return;
            Pipe pPipe = (Pipe)gridViewReport.GetFocusedRow();
            if (pPipe == null) return;
            EditorTools.EditIdleFacility(pPipe.Idle);
        }

        /// <summary>
        /// Reads the critical junction ID (CJnt) from the focused junction and shows that junction
        /// in the property window.
        /// </summary>
        private async void mnuZoomCriticalJct_Click(object sender, EventArgs e)
        {
            if (m_nType != WaterAssetType.JUNCTION)
                return;
            if (gridViewReport.GetFocusedRow() == null)
                return;
            string sID = "";
            Junction pJunction = (Junction)gridViewReport.GetFocusedRow();
            if (pJunction != null)
                sID = pJunction.CJnt;
            if (string.IsNullOrEmpty(sID))
                return;
            await DocWinProperty.Instance.ReadAssetData((int)WaterAssetType.JUNCTION, sID, true, true);
        }

        /// <summary>
        /// Reads the critical pipe ID (CPipe) from the focused junction and shows that pipe, so the
        /// lookup uses the PIPE type.
        /// </summary>
        private async void mnuZoomToCriticalPipe_Click(object sender, EventArgs e)
        {
            if (m_nType != WaterAssetType.JUNCTION)
                return;
            if (gridViewReport.GetFocusedRow() == null)
                return;
            string sID = "";
            Junction pJunction = (Junction)gridViewReport.GetFocusedRow();
            if (pJunction != null)
                sID = pJunction.CPipe;
            if (string.IsNullOrEmpty(sID))
                return;
            await DocWinProperty.Instance.ReadAssetData((int)WaterAssetType.PIPE, sID, true, true);
        }

        /// <summary>
        /// Only summary mode reacts, because the parameter combo is visible only there.
        /// </summary>
        private void cmbParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!m_bForceSummary)
                return;
            SetVisibility();
            if (m_nType == WaterAssetType.JUNCTION)
            {
                SetDemandFieldVisibility();
            }
        }

        /// <summary>
        /// Runs the demand calculation dialog on the bound junction list. The grid is refreshed and
        /// the twin is marked dirty only when the dialog ends with OK.
        /// </summary>
        private void btnDemandFld_Click(object sender, EventArgs e)
        {
            if (m_nType != WaterAssetType.JUNCTION)
                return;
            if (gridViewReport.DataSource == null)
                return;
            List<Junction> pJunctionList = (List<Junction>)gridViewReport.DataSource;
            if (pJunctionList.Count == 0)
                return;
            frmCalculateDemand frm = new frmCalculateDemand();
            if (!frm.Init(pJunctionList))
                return;
            frm.ShowDialog(this);
            if (frm.m_bOK)
            {
                gridViewReport.RefreshData();
                AssetService.GetInstance().IsDigitalTwinDirty = true;
            }
        }

        /// <summary>
        /// Clears demand on every bound junction after a Yes answer; No and Cancel do nothing. With
        /// a selection filter, only the listed junctions are cleared.
        /// </summary>
        private void btnClearDemand_Click(object sender, EventArgs e)
        {
            if (m_nType != WaterAssetType.JUNCTION)
                return;
            if (gridViewReport.DataSource == null)
                return;
            List<Junction> pJunctionList = (List<Junction>)gridViewReport.DataSource;
            if (pJunctionList.Count == 0)
                return;
            DialogResult pRes = MessageBox.Show(this, "Are you sure you want to clear the demand data?", "Demand", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
            if (pRes != DialogResult.Yes)
                return;
            foreach (Junction pItem in pJunctionList)
            {
                pItem.ClearDemand();
            }
            AssetService.GetInstance().IsDigitalTwinDirty = true;
        }

        /// <summary>
        /// The statistics dialog reads from the grid view itself, so it works on the rows and
        /// columns currently shown.
        /// </summary>
        private void btnFieldStat_Click(object sender, EventArgs e)
        {
            frmFieldStatistics dlg = new frmFieldStatistics();
            if (dlg.Init(gridViewReport))
                dlg.ShowDialog(this);
        }

        /// <summary>
        /// Activates the add-selection map tool and enables the ArcGIS Pro main window. It then
        /// subscribes to map selection changes, so each new selection reloads the grid through
        /// ReadDataAsync.
        /// </summary>
        private void btnSelect_Click(object sender, EventArgs e)
        {
            FrameworkApplication.SetCurrentToolAsync("CyneTra_ArcGISProUI_ToolsAssetAddSelection");
            //Raise up docking window and active the current tool
            IntPtr thisWindowHandle = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
            CyneTra.Core.Utl.WinAPI.EnableWindow(thisWindowHandle, true);

            MapSelectionChangedEvent.Subscribe(OnMapSelectionChanged, false);
        }

        /// <summary>
        /// Reloads the rows when the map selection changes. ReadDataAsync is not awaited, so this
        /// catch sees only exceptions raised before its first await.
        /// </summary>
        private void OnMapSelectionChanged(MapSelectionChangedEventArgs args)
        {
            try
            {
                ReadDataAsync();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Any cell edit marks the digital twin as changed.
        /// </summary>
        private void gridViewReport_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            AssetService.GetInstance().IsDigitalTwinDirty = true;
        }

        /// <summary>
        /// KeyPreview is enabled, so F1 reaches the form from any control. Water registries open
        /// help topic 80, and others open topic 0.
        /// </summary>
        private void frmTwinEditor_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
            {
                AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
                if (pRegInfo == null)
                    return;
                if (pRegInfo.IsWater())
                    AssetModule.AssetModule.ShowHelp(this, 80);
                else
                    AssetModule.AssetModule.ShowHelp(this, 0);
            }
        }

        /// <summary>
        /// Clears fire-flow results on every bound junction after a Yes answer, then rebinds the
        /// grid so the cleared values appear.
        /// </summary>
        private void btnClearFireflow_Click(object sender, EventArgs e)
        {
            if (m_nType != WaterAssetType.JUNCTION)
                return;
            if (gridViewReport.DataSource == null)
                return;
            List<Junction> pJunctionList = (List<Junction>)gridViewReport.DataSource;
            if (pJunctionList.Count == 0)
                return;
            DialogResult pRes = MessageBox.Show("Are you sure you want to clear all fire flow results in junction table.", "Fire Flow", MessageBoxButtons.YesNoCancel);
            if (pRes != DialogResult.Yes)
                return;
            foreach (Junction pItem in pJunctionList)
            {
                pItem.ClearFireflowResult();
            }
            gridReport.RefreshDataSource();
        }

        /// <summary>
        /// The twin is marked dirty and the change is logged whenever the dialog initialises,
        /// whatever the dialog result.
        /// </summary>
        private void btnBulkEditing_ButtonClick(object sender, EventArgs e)
        {
            frmBulkEditing dlg = new frmBulkEditing();
            if (!dlg.Init(gridViewReport))
                return;
            dlg.ShowDialog(this);
            AssetService.GetInstance().IsDigitalTwinDirty = true;
            Logger.AddLog(LogArea.MODEL, LogAction.CHANGE, "Attributes", m_nType.ToString(), "Bulk editing.");
        }

        private void mnuFieldCalculator_Click(object sender, EventArgs e)
        {
            frmFieldCalculator dlg = new frmFieldCalculator();
            if (!dlg.Init(gridViewReport))
                return;
            dlg.ShowDialog(this);
            AssetService.GetInstance().IsDigitalTwinDirty = true;
            Logger.AddLog(LogArea.MODEL, LogAction.CHANGE, "Attributes", m_nType.ToString(), "Calculate field.");
        }

        /// <summary>
        /// Shades cells that cannot be edited: read-only columns and all MTRACE_, MSX_ and MSXSUM_
        /// output columns. Selected cells turn light blue and others gainsboro. Identity and
        /// geometry fields are always left with their default style.
        /// </summary>
        private void gridViewReport_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            string sField = e.Column.FieldName;
            if (string.IsNullOrEmpty(sField))
                return;
            if ((sField == "AssetId") || (sField == "Active") || (sField == "X") || (sField == "Y") || (sField == "FromNodeId") || (sField == "ToNodeId"))
                return;
            if (!e.Column.OptionsColumn.ReadOnly && (sField.IndexOf("MTRACE_") < 0) && (sField.IndexOf("MSX_") < 0) && (sField.IndexOf("MSXSUM_") < 0))
                return; //Only detect read-only and General Output fields.

            bool bSelected = gridViewReport.IsCellSelected(e.RowHandle, e.Column);
            if (bSelected)
            {
                e.Appearance.BackColor = Color.LightBlue;
            }
            else
            {
                e.Appearance.BackColor = Color.Gainsboro;
            }
        }

        /// <summary>
        /// Collects the unique, non-empty asset IDs of rows that hold selected cells. With
        /// bWholeRow, a row counts only when every visible column's cell in it is selected, so
        /// selecting a few cells does not select the asset on the map. The check scans the
        /// selected-cell list once for each visible column of each row.
        /// </summary>
        public HashSet<string> GetSelectedAssetIds(bool bWholeRow = false)
        {
            HashSet<string> pSelectedIDs = new HashSet<string>();
            var pGridView = gridReport.MainView as GridView;
            if (pGridView != null && pGridView.SelectedRowsCount > 0)
            {
                // Get the indices of all the selected rows.
                int[] rowIndices = pGridView.GetSelectedRows();
                // Get the collection of visible columns.
                var colColection = pGridView.VisibleColumns.Cast<GridColumn>().ToList();
                var cells = pGridView.GetSelectedCells();
                // Iterate over every selected row.
                foreach (int rowHandle in rowIndices)
                {
                    if (bWholeRow)
                    {
                        if (colColection == null || cells == null)
                        {
                            break;
                        }
                        bool bCheck = true;
                        foreach (var col in colColection)
                        {
                            if (!cells.Any(c => c.RowHandle == rowHandle && c.Column == col))
                            {
                                bCheck = false;
                                break;
                            }
                        }
                        if (!bCheck)
                            continue;
                    }
                    object assetrow = pGridView.GetRow(rowHandle);
                    switch (m_nType)
                    {
                        case WaterAssetType.JUNCTION:
                            Junction pJunction = assetrow as Junction;
                            if (pJunction != null)
                            {
                                if (string.IsNullOrEmpty(pJunction.AssetId))
                                    break;
                                if (!pSelectedIDs.Contains(pJunction.AssetId))
                                    pSelectedIDs.Add(pJunction.AssetId);
                            }
                            break;
                        case WaterAssetType.TANK:
                            Tank pTank = assetrow as Tank;
                            if (pTank != null)
                            {
                                if (string.IsNullOrEmpty(pTank.AssetId))
                                    break;
                                if (!pSelectedIDs.Contains(pTank.AssetId))
                                    pSelectedIDs.Add(pTank.AssetId);
                            }
                            break;
                        case WaterAssetType.RESERVOIR:
                            Reservoir pRes = assetrow as Reservoir;
                            if (pRes != null)
                            {
                                if (string.IsNullOrEmpty(pRes.AssetId))
                                    break;
                                if (!pSelectedIDs.Contains(pRes.AssetId))
                                    pSelectedIDs.Add(pRes.AssetId);
                            }
                            break;
                        case WaterAssetType.PUMP:
                            Pump pPump = assetrow as Pump;
                            if (pPump != null)
                            {
                                if (string.IsNullOrEmpty(pPump.AssetId))
                                    break;
                                if (!pSelectedIDs.Contains(pPump.AssetId))
                                    pSelectedIDs.Add(pPump.AssetId);
                            }
                            break;
                        case WaterAssetType.VALVE:
                            Valve pValve = assetrow as Valve;
                            if (pValve != null)
                            {
                                if (string.IsNullOrEmpty(pValve.AssetId))
                                    break;
                                if (!pSelectedIDs.Contains(pValve.AssetId))
                                    pSelectedIDs.Add(pValve.AssetId);
                            }
                            break;
                        case WaterAssetType.PIPE:
                            Pipe pPipe = assetrow as Pipe;
                            if (pPipe != null)
                            {
                                if (string.IsNullOrEmpty(pPipe.AssetId))
                                    break;
                                if (!pSelectedIDs.Contains(pPipe.AssetId))
                                    pSelectedIDs.Add(pPipe.AssetId);
                            }
                            break;

                    }
                }
            }
            return pSelectedIDs;
        }

        /// <summary>
        /// Deletes the assets of rows containing selected cells, after a Yes answer. Rows are
        /// removed from the bound list and then from the model list, so a filtered copy and the
        /// model both lose them; when the model list itself is bound, RemoveAll finds nothing left.
        /// The twin is then marked dirty and matching GIS features are deleted, with a message on
        /// failure. EndDataUpdate runs even if a step throws.
        /// </summary>
        private async void btnDelete_Click(object sender, EventArgs e)
        {
            HashSet<string> pAssetIDSet = GetSelectedAssetIds();
            if (pAssetIDSet == null || pAssetIDSet.Count < 1)
            {
                MessageBox.Show("No rows have been selected to delete.", "Twin Attributes");
                return;
            }
            int nCount = pAssetIDSet.Count;

            // The count shown is the number of distinct IDs, which can be lower than the number of
            // selected cells.
            DialogResult pResult = MessageBox.Show("Are you sure you want to delete " + nCount.ToString() + " selected row(s)?", "Twin Attributes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (pResult != System.Windows.Forms.DialogResult.Yes)
                return;

            gridViewReport.BeginDataUpdate();
            try
            {
                gridViewReport.DeleteSelectedRows();
                switch (m_nType)
                {
                    case WaterAssetType.JUNCTION:
                        m_pModelInfo.Junctions?.RemoveAll(p => pAssetIDSet.Contains(p.AssetId));
                        break;
                    case WaterAssetType.TANK:
                        m_pModelInfo.Tanks?.RemoveAll(p => pAssetIDSet.Contains(p.AssetId));
                        break;
                    case WaterAssetType.RESERVOIR:
                        m_pModelInfo.Reservoirs?.RemoveAll(p => pAssetIDSet.Contains(p.AssetId));
                        break;
                    case WaterAssetType.PUMP:
                        m_pModelInfo.Pumps?.RemoveAll(p => pAssetIDSet.Contains(p.AssetId));
                        break;
                    case WaterAssetType.VALVE:
                        m_pModelInfo.Valves?.RemoveAll(p => pAssetIDSet.Contains(p.AssetId));
                        break;
                    case WaterAssetType.PIPE:
                        m_pModelInfo.Pipes?.RemoveAll(p => pAssetIDSet.Contains(p.AssetId));
                        break;
                }
                AssetService.GetInstance().IsDigitalTwinDirty = true;

                if (!(await GISTools.DeleteAssetIDSet(pAssetIDSet, (int)m_nType)))
                {
                    ServiceModule.ShowMsg("The digital twin records have been deleted, but the associated GIS records could not be deleted. The records may not exist or may not be editable.", MessageCategory.ERROR);
                }
            }
            finally
            {
                gridViewReport.EndDataUpdate();
            }
        }

        /// <summary>
        /// Selects the fully selected rows on the map as a new selection. The map-selection
        /// subscription is dropped first, so this selection does not reload the grid. The
        /// SelectionChanged raised by a copy is skipped once.
        /// </summary>
        private void gridViewReport_SelectionChanged(object sender, DevExpress.Data.SelectionChangedEventArgs e)
        {
            if (m_bCopy)
            {
                m_bCopy = false;
                return;
            }
            HashSet<string> pAssetIDSet = GetSelectedAssetIds(true);
            if (pAssetIDSet == null || pAssetIDSet.Count < 1) return;
            MapSelectionChangedEvent.Unsubscribe(OnMapSelectionChanged);
            AssetModule.AssetModule.AddAssetListSelection((int)m_nType, pAssetIDSet.ToList(), SelectionCombinationMethod.New);
        }

        /// <summary>
        /// The map selection is cleared on the ArcGIS Pro worker thread through QueuedTask.
        /// Afterwards the grid is rebound to all records.
        /// </summary>
        private async void btnClearSelection_Click(object sender, EventArgs e)
        {
            await QueuedTask.Run(() =>
            {
                if (MapView.Active?.Map != null)
                {
                    MapView.Active.Map.SetSelection(null);
                }
            });
            btnAllRecords_Click(null, null);
        }

        /// <summary>
        /// Exports the grid view to a chosen CSV file through ToolUtl. A message appears only when
        /// the export reports success.
        /// </summary>
        private void mnuExportCSV_Click(object sender, EventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "CSV files (*.csv)|*.csv";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                if (ToolUtl.ExportGridViewToCSV(gridViewReport, dialog.FileName))
                    MessageBox.Show("Export Successful!", "CSV Export");
            }
        }

        /// <summary>
        /// Lists the time-varying output fields that can be exported for each asset type. Status is
        /// included only for links.
        /// </summary>
        private HashSet<string> GetOutputFields()
        {
            HashSet<string> pFieldSet = new HashSet<string>();
            switch (m_nType)
            {
                case WaterAssetType.JUNCTION:
                    pFieldSet.Add("Demand");
                    pFieldSet.Add("Head");
                    pFieldSet.Add("Pressure");
                    pFieldSet.Add("Quality");
                    break;
                case WaterAssetType.TANK:
                    pFieldSet.Add("Flow");
                    pFieldSet.Add("Head");
                    pFieldSet.Add("Pressure");
                    pFieldSet.Add("Quality");
                    break;
                case WaterAssetType.RESERVOIR:
                    pFieldSet.Add("Flow");
                    pFieldSet.Add("Head");
                    pFieldSet.Add("Pressure");
                    pFieldSet.Add("Quality");
                    break;
                case WaterAssetType.PUMP:
                    pFieldSet.Add("Flow");
                    pFieldSet.Add("Headloss");
                    pFieldSet.Add("Quality");
                    pFieldSet.Add("Status");
                    break;
                case WaterAssetType.VALVE:
                    pFieldSet.Add("Flow");
                    pFieldSet.Add("Headloss");
                    pFieldSet.Add("Quality");
                    pFieldSet.Add("Status");
                    break;
                case WaterAssetType.PIPE:
                    pFieldSet.Add("Flow");
                    pFieldSet.Add("Velocity");
                    pFieldSet.Add("Headloss");
                    pFieldSet.Add("UnitHeadloss");
                    pFieldSet.Add("Quality");
                    pFieldSet.Add("Status");
                    break;
            }
            return pFieldSet;
        }

        //Summary output fields are not included
        private List<string> GetSelectedOutputFields()
        {
            List<string> pFieldList = new List<string>();
            HashSet<string> pFieldSet = GetOutputFields();
            for (int i = 0; i < gridViewReport.Columns.Count; i++)
            {
                string sField = gridViewReport.Columns[i].Name;
                sField = StringHandling.TrimFirstToken(sField, "col");
                if (!pFieldSet.Contains(sField))
                    continue;
                pFieldList.Add(sField);
            }
            return pFieldList;
        }


        /// <summary>
        /// Collects the captions of columns whose trimmed name contains "MSX_". The captions are
        /// the MSX keys written to the export header.
        /// </summary>
        private List<string> GetSelectedMSXFields()
        {
            List<string> pFieldList = new List<string>();
            for (int i = 0; i < gridViewReport.Columns.Count; i++)
            {
                string sField = gridViewReport.Columns[i].Name;
                sField = StringHandling.TrimFirstToken(sField, "col");
                if (sField.IndexOf("MSX_") < 0) continue;
                pFieldList.Add(gridViewReport.Columns[i].Caption);
            }
            return pFieldList;
        }

        /// <summary>
        /// Lists active bound assets as (ID, network index, elevation). Nodes carry their
        /// elevation, and links get 0. Inactive assets are left out of the export.
        /// </summary>
        private List<(string, int, float)> GetAssetList()
        {
            if (gridViewReport.DataSource == null)
                return null;
            List<(string, int, float)> pRowList = new List<(string, int, float)>();
            if (gridViewReport.DataSource is List<Junction>)
            {
                List<Junction> pList = gridViewReport.DataSource as List<Junction>;
                foreach (Junction pItem in pList)
                {
                    if (!pItem.Active)
                        continue;
                    pRowList.Add((pItem.AssetId, pItem.NetworkIndex, pItem.Elevation));
                }
            }
            else if (gridViewReport.DataSource is List<Tank>)
            {
                List<Tank> pList = gridViewReport.DataSource as List<Tank>;
                foreach (Tank pItem in pList)
                {
                    if (!pItem.Active)
                        continue;
                    pRowList.Add((pItem.AssetId, pItem.NetworkIndex, pItem.Elevation));
                }
            }
            else if (gridViewReport.DataSource is List<Reservoir>)
            {
                List<Reservoir> pList = gridViewReport.DataSource as List<Reservoir>;
                foreach (Reservoir pItem in pList)
                {
                    if (!pItem.Active)
                        continue;
                    pRowList.Add((pItem.AssetId, pItem.NetworkIndex, pItem.Elevation));
                }
            }
            else if (gridViewReport.DataSource is List<Pipe>)
            {
                List<Pipe> pList = gridViewReport.DataSource as List<Pipe>;
                foreach (Pipe pItem in pList)
                {
                    if (!pItem.Active)
                        continue;
                    pRowList.Add((pItem.AssetId, pItem.NetworkIndex, 0));
                }
            }
            else if (gridViewReport.DataSource is List<Pump>)
            {
                List<Pump> pList = gridViewReport.DataSource as List<Pump>;
                foreach (Pump pItem in pList)
                {
                    if (!pItem.Active)
                        continue;
                    pRowList.Add((pItem.AssetId, pItem.NetworkIndex, 0));
                }
            }
            else if (gridViewReport.DataSource is List<Valve>)
            {
                List<Valve> pList = gridViewReport.DataSource as List<Valve>;
                foreach (Valve pItem in pList)
                {
                    if (!pItem.Active)
                        continue;
                    pRowList.Add((pItem.AssetId, pItem.NetworkIndex, 0));
                }
            }
            return pRowList;
        }

        /// <summary>
        /// Returns the IDs of every bound row. It returns null when nothing is bound or the list
        /// type is unknown.
        /// </summary>
        private HashSet<string> GetIDSet()
        {
            if (gridViewReport.DataSource == null)
                return null;
            if (gridViewReport.DataSource is List<Junction>)
            {
                List<Junction> pList = gridViewReport.DataSource as List<Junction>;
                return new HashSet<string>(pList.Select(p => p.AssetId));
            }
            else if (gridViewReport.DataSource is List<Tank>)
            {
                List<Tank> pList = gridViewReport.DataSource as List<Tank>;
                return new HashSet<string>(pList.Select(p => p.AssetId));
            }
            else if (gridViewReport.DataSource is List<Reservoir>)
            {
                List<Reservoir> pList = gridViewReport.DataSource as List<Reservoir>;
                return new HashSet<string>(pList.Select(p => p.AssetId));
            }
            else if (gridViewReport.DataSource is List<Pipe>)
            {
                List<Pipe> pList = gridViewReport.DataSource as List<Pipe>;
                return new HashSet<string>(pList.Select(p => p.AssetId));
            }
            else if (gridViewReport.DataSource is List<Pump>)
            {
                List<Pump> pList = gridViewReport.DataSource as List<Pump>;
                return new HashSet<string>(pList.Select(p => p.AssetId));
            }
            else if (gridViewReport.DataSource is List<Valve>)
            {
                List<Valve> pList = gridViewReport.DataSource as List<Valve>;
                return new HashSet<string>(pList.Select(p => p.AssetId));
            }
            return null;
        }

        /// <summary>
        /// Exports every time step of the chosen output and MSX fields for the active bound assets.
        /// It checks that fields, the output file, the MSX file (when needed), the assets and the
        /// time labels exist. Then it asks for a CSV path and hands all settings to DoWorkExport
        /// through the progress dialog's SenderObject, which runs in the background.
        /// </summary>
        private void mnuExportAllTimeStep_Click(object sender, EventArgs e)
        {
            if (gridViewReport.Columns == null || gridViewReport.Columns.Count < 1)
                return;
            List<string> pOutputFieldList = GetSelectedOutputFields();
            List<string> pMSXFieldList = GetSelectedMSXFields();
            if (pOutputFieldList.Count < 1 && pMSXFieldList.Count < 1)
            {
                MessageBox.Show("No output or MSX fields have been selected!", "CSV Export");
                return;
            }
            AssetRegInfo pInfo = AssetService.GetInstance().AssetRegInfo;
            if (pInfo == null)
                return;
            string sScenario = pInfo.ActiveScenario;
            string sOutFile = AssetService.GetInstance().GetModelOutputPath(sScenario, "", true);
            if (!File.Exists(sOutFile))
            {
                ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.ERROR);
                return;
            }
            // The MSX output file sits beside the hydraulic output file, with ".msxout" in place
            // of ".out".
            string sMSXOutFile = sOutFile.Replace(".out", ".msxout");
            if (pMSXFieldList.Count > 0)
            {
                if (!File.Exists(sMSXOutFile))
                {
                    ServiceModule.ShowMsg("Could not find the MSX output file.", MessageCategory.ERROR);
                    return;
                }
            }
            List<(string id, int index, float elevation)> pAssetList = GetAssetList();
            if (pAssetList == null || pAssetList.Count < 1)
            {
                ServiceModule.ShowMsg("No assets have been selected.", MessageCategory.ERROR);
                return;
            }
            if (cmbTime.Items.Count < 1)
            {
                ServiceModule.ShowMsg("Output data is not valid.", MessageCategory.ERROR);
                return;
            }
            List<string> pTimeList = new List<string>(cmbTime.Items.Cast<object>().Select(item => item.ToString()));
            if (pTimeList.Count < 1)
                return;
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "CSV files (*.csv)|*.csv";
            if (!(dialog.ShowDialog() == DialogResult.OK))
                return;
            string sFilename = dialog.FileName;
            ProgressStatusInfo pInfoProgress = new ProgressStatusInfo("Export Status");
            frmCreateProgressStatus dlg = new frmCreateProgressStatus();
            // The anonymous object is read back through dynamic in DoWorkExport, so its property
            // names must match those reads exactly.
            pInfoProgress.SenderObject = new { CSVFile = sFilename, OutputFile = sOutFile, MsxFile = sMSXOutFile, AssetList = pAssetList, TimeList = pTimeList, OutputFields = pOutputFieldList, MSXFields = pMSXFieldList };
            dlg.BackgroundWorker.DoWork += new DoWorkEventHandler(DoWorkExport);
            if (!dlg.Init(pInfoProgress, true))
                return;
            dlg.Show();
        }

        /// <summary>
        /// Background export worker. It reads the settings back, builds a header, then for each
        /// asset reads the full output and MSX time series and writes one CSV line per time label.
        /// The file is written once at the end, and SenderObject is cleared afterwards.
        /// Cancellation or a read error returns without writing any file.
        /// </summary>
        private void DoWorkExport(object sender, DoWorkEventArgs e)
        {
            AssetRegInfo pInfo = AssetService.GetInstance().AssetRegInfo;
            if (pInfo == null)
                return;
            BackgroundWorker backgroundWorker = sender as BackgroundWorker;
            ProgressStatusInfo pStatusInfo = frmCreateProgressStatus.GetInstance().StatusInfo;
            if (pStatusInfo == null || pStatusInfo.SenderObject == null)
                return;
            dynamic pSettings = pStatusInfo.SenderObject;
            string sFilename = pSettings.CSVFile;
            string sOutFile = pSettings.OutputFile;
            string sMSXOutFile = pSettings.MsxFile;
            List<(string id, int index, float elevation)> pAssetList = pSettings.AssetList;
            List<string> pTimeList = pSettings.TimeList;
            List<string> pOutputFieldList = pSettings.OutputFields;
            List<string> pMSXFieldList = pSettings.MSXFields;
            // Progress total is the asset count plus one percent. For example, 250 assets give
            // 252, so the last asset reports about 98 percent.
            int total = pAssetList.Count;
            if (total <= 0)
                total = 1;
            total += total / 100;
            pStatusInfo.Worker = backgroundWorker;
            pStatusInfo.NumberToCompute = total;
            int total_operated = 0;

            string sCSV = "AssetId";
            if (pOutputFieldList.Count > 0)
            {
                sCSV += ",Time," + string.Join(",", pOutputFieldList);
            }

            if (pMSXFieldList.Count > 0)
            {
                // MSX header names are cut to their first token split on "(", so unit suffixes in
                // parentheses stay out of the column names.
                sCSV += "," + string.Join(",", pMSXFieldList.Select(p => StringHandling.GetFirstToken(p, "(")));
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(sCSV);

            foreach ((string id, int index, float elevation) in pAssetList)
            {
                if (pStatusInfo != null)
                {
                    if (pStatusInfo.Worker.CancellationPending)
                    {
                        pStatusInfo.WorkEventArgs.Cancel = true;
                        return;
                    }
                    // Progress is reported only when the whole-number percentage rises, which
                    // keeps ReportProgress calls to at most about 100.
                    int percentage = 100 * total_operated / total;
                    if (percentage > pStatusInfo.HighestPercentageReached)
                    {
                        pStatusInfo.HighestPercentageReached = percentage;
                        pStatusInfo.Worker.ReportProgress(percentage);
                    }
                    ++total_operated;
                }
                List<Dictionary<string, float>> pResults = new List<Dictionary<string, float>>();
                if (pOutputFieldList.Count > 0)
                {
                    string sError = "";
                    // Reads this asset's time series from the binary output by type and network
                    // index. Any failure shows the error and stops the whole export.
                    if (!ModelService.GetInstance().ReadOutputTSData(sOutFile, (int)m_nType, index, 0, elevation, ref pResults, ref sError, "Quality", pInfo.FlowPrecision, pInfo.OutputPrecision, null))
                    {
                        ServiceModule.ShowMsg(sError, MessageCategory.ERROR);
                        return;
                    }
                }
                List<Dictionary<string, float>> pMSXResults = new List<Dictionary<string, float>>();
                if (pMSXFieldList.Count > 0)
                {
                    string sMSXError = "";
                    if (!ModelService.GetInstance().ReadMSXOutputTSData(sMSXOutFile, (int)m_nType, index, ref pMSXResults, ref sMSXError, pInfo.MSXPrecision))
                    {
                        ServiceModule.ShowMsg(sMSXError, MessageCategory.ERROR);
                        return;
                    }
                }

                // One CSV line per time label. Values come from the j-th result entry; when a
                // series is shorter than the label list or a field is missing, those cells are
                // left empty.
                for (int j = 0; j < pTimeList.Count; ++j)
                {
                    sCSV = id + "," + pTimeList[j];
                    if (pResults.Count > j)
                    {
                        foreach (string sField in pOutputFieldList)
                        {
                            sCSV += ",";
                            if (pResults[j].ContainsKey(sField))
                            {
                                if (sField == "Status")
                                {
                                    // Status values of 2 or less are written as "Closed" and
                                    // higher values as "Open"; for example, 2 gives Closed and 3
                                    // gives Open.
                                    sCSV += pResults[j][sField] <= 2 ? "Closed" : "Open";
                                }
                                else
                                    sCSV += pResults[j][sField].ToString();
                            }
                        }
                    }
                    if (pMSXResults.Count > j)
                    {
                        foreach (string sField in pMSXFieldList)
                        {
                            sCSV += ",";
                            if (pMSXResults[j].ContainsKey(sField))
                                sCSV += pMSXResults[j][sField].ToString();
                        }
                    }
                    sb.AppendLine(sCSV);
                }
            }
            File.WriteAllText(sFilename, sb.ToString());
            pStatusInfo.SenderObject = null;
        }

        /// <summary>
        /// Opens the information table editor for the current type. A table without TableInfo first
        /// gets a new one with seed fields. The bound rows' IDs are passed as the scope, or null
        /// when none are bound.
        /// </summary>
        private void mnuEditInformationTable_Click(object sender, EventArgs e)
        {
            InfoTable pInfoTable = ModelService.GetInstance().GetInfoTable((int)m_nType);
            if (pInfoTable == null)
                return;
            if (pInfoTable.TableInfo == null)
            {
                pInfoTable.TableInfo = new TableInfo();
                pInfoTable.TableInfo.AddSeadFields(false);
            }
            HashSet<string> pIDSet = GetIDSet();
            HashSet<string> pSelectedIDSet = (pIDSet != null && pIDSet.Count > 0) ? pIDSet : null;
            frmEditDataTable dlg = new frmEditDataTable();
            if (!dlg.Init(pInfoTable, (int)m_nType, pSelectedIDSet))
                return;
            dlg.ShowDialog(this);
        }

        /// <summary>
        /// Shows the print preview when the grid reports that the printing library is available;
        /// otherwise shows an error message.
        /// </summary>
        private void mnuPrint_Click(object sender, EventArgs e)
        {
            if (!gridReport.IsPrintingAvailable)
            {
                MessageBox.Show("The print library is not found", "Error");
            }
            else
                gridReport.ShowPrintPreview();
        }
    }
}
