/*
 * Charts one SWMM output parameter over time for several sewer assets of one type, read from the
 * active scenario's output file, with check marks, reports, copy, save and restyling. Each init
 * path reads the run's start time and step, then PopulateListAsync fills lstAssets and m_pOutputs
 * side by side, so list row i pairs with output i, and fills cmbParameter from the first asset's
 * first step. RefreshChart and the report and axis handlers work from that cache and those time
 * fields. m_bInit is raised while controls are filled, so their change events neither reload nor
 * redraw midway.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule.Report;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Editor.SWMM;
using DevExpress.Utils;
using DevExpress.XtraCharts;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule.SWMM {
    public partial class frmAssetSWMMGraphMultiple : Form, IGraphWorkspaceDocument, IGraphWorkspacePersistable {
        #region private members
        /// <summary>
        /// Set only from cmbAssetType's index in its change handler, so assigning SelectedIndex is
        /// how every path changes the type.
        /// </summary>
        private SewerAssetType m_nAssetType; //current asset type being modelled , same as modelling panel
        private SWMMFlowUnit m_nFlowUnit;
        private TimeLabelOption m_nTimeLabelOption;
        /// <summary>
        /// The outer list runs parallel to lstAssets.Items, so index i is the asset in list row i.
        /// Each inner list holds one dictionary per time step, mapping parameter names (the entries
        /// offered in cmbParameter) to values.
        /// </summary>
        private List<List<Dictionary<string, float>>> m_pOutputs; //same as see timewise report structure.
        /// <summary>
        /// Start of the run in days: the axis label code adds hours divided by 24 and the report
        /// code adds steps times seconds divided by 86400.
        /// </summary>
        private double m_nStartTime = 0;
        /// <summary>
        /// Reporting step in seconds. It is divided by 3600 for chart hours and by 86400 for report
        /// days, and it is overwritten by ReadSWMMOutputTimeInfo during init.
        /// </summary>
        private long m_nTimeStep = 3600;
        /// <summary>
        /// Restored from saved options in InitAsync(GraphInfo) and changed only through the options
        /// dialog; GetDatapoints reads it on every redraw.
        /// </summary>
        private bool m_bAbsoluteValue = false; //taking absolute value or not
        /// <summary>
        /// Scenario whose output file is read. It is refreshed from the active scenario in
        /// InitControlAsync and RefreshWorkspaceDataAsync, and captured with the workspace state.
        /// </summary>
        private string m_sScenario = "";
        /// <summary>
        /// Built from defaults in InitControlAsync when nothing was restored; replaced by the
        /// edited copy when the options dialog returns OK.
        /// </summary>
        private GraphOptionInfo m_pGraphOptions; // legend text, axis title, value range, offsets are stored as portable graph options
        /// <summary>
        /// While true, cmbAssetType changes only record the type, ItemCheck queues no redraw, and
        /// Refresh Selection does nothing; each init path raises it before filling controls.
        /// </summary>
        private bool m_bInit = false; //to avoid calling Selection_Changed many times
        private List<string> m_pTraceList = null;
        /// <summary>
        /// Upper limit on how many assets PopulateListAsync loads. It starts at 20, is replaced by
        /// the registry's GraphMaxAsset in InitControlAsync and is compared again after the options
        /// dialog. The per-field report has slots Field1 to Field20.
        /// </summary>
        int MAX_ASSET = 20;
        #endregion
        /// <summary>
        /// Only builds the controls; the list, outputs and chart stay empty until one of the
        /// InitAsync overloads runs.
        /// </summary>
        public frmAssetSWMMGraphMultiple() {
            InitializeComponent();
        }

        Form IGraphWorkspaceDocument.WorkspaceForm => this;
        /// <summary>
        /// Built from the two combo texts; e.g. asset type Conduit with parameter P gives "Sewer
        /// Multiple - Conduit — P". A blank part is left out together with its separator.
        /// </summary>
        string IGraphWorkspaceDocument.WorkspaceTabCaption {
            get {
                string sAssetType = cmbAssetType.Text;
                string sCaption = string.IsNullOrWhiteSpace(sAssetType) ? "Sewer Multiple" : "Sewer Multiple - " + sAssetType;
                string sParameter = cmbParameter.Text;
                return string.IsNullOrWhiteSpace(sParameter) ? sCaption : sCaption + " — " + sParameter;
            }
        }
        /// <summary>
        /// Goes through the interface cast because the caption is an explicit interface member and
        /// cannot be named directly.
        /// </summary>
        string IGraphWorkspaceDocument.WorkspaceTabTooltip => ((IGraphWorkspaceDocument)this).WorkspaceTabCaption;
        /// <summary>
        /// Raised after anything that changes the caption or the drawn data, so the hosting
        /// workspace can refresh its tab.
        /// </summary>
        public event EventHandler WorkspacePresentationChanged;

        /// <summary>
        /// Hiding the left panel and toolbar lets the Fill-docked chart take the whole form;
        /// PerformLayout reflows the docking at once.
        /// </summary>
        void IGraphWorkspaceDocument.SetWorkspaceControlsVisible(bool visible) {
            panel1.Visible = visible;
            toolStrip1.Visible = visible;
            PerformLayout();
        }

        void IGraphWorkspaceDocument.OnWorkspaceActivated() => Focus();

        /// <summary>
        /// Reloads data for the assets already listed while keeping their check marks and the
        /// parameter. The IDs and checked set are captured first because PopulateListAsync clears
        /// the list and checks every item it loads; checks are then restored by case-insensitive ID
        /// match. A failed time read throws rather than showing a message, and m_bInit is reset in
        /// finally either way.
        /// </summary>
        async Task IGraphWorkspaceDocument.RefreshWorkspaceDataAsync() {
            var assetIds = lstAssets.Items.Cast<object>().Select(item => Convert.ToString(item)).Where(item => !string.IsNullOrEmpty(item)).ToList();
            var checkedAssetIds = new HashSet<string>(GetAssetIDList(), StringComparer.OrdinalIgnoreCase);
            var parameter = cmbParameter.Text;
            m_bInit = true;
            try {
                // Falls back to an empty scenario name when the service or its registry is
                // missing.
                m_sScenario = AssetService.GetInstance()?.AssetRegInfo?.ActiveScenario ?? string.Empty;
                long totalStep = 0;
                string errorMessage = string.Empty;
                // Refreshes the start time and step that the chart and reports use; the total step
                // count is read but not kept.
                if (!AssetModule.ReadSWMMOutputTimeInfo(m_sScenario, ref m_nStartTime, ref m_nTimeStep, ref totalStep, ref errorMessage)) {
                    throw new InvalidOperationException(errorMessage);
                }
                // Passing the earlier IDs reloads exactly those assets rather than the current map
                // selection.
                await PopulateListAsync(assetIds);
                // Reselects the earlier parameter by text, since PopulateListAsync reset the combo
                // to its first entry.
                WinControl.SelectComboItem(cmbParameter, parameter);
                for (int i = 0; i < lstAssets.Items.Count; i++) {
                    string assetId = Convert.ToString(lstAssets.Items[i]);
                    // IDs missing from the earlier checked set end up unchecked; m_bInit stops
                    // each call from queuing a redraw ahead of the single RefreshChart below.
                    lstAssets.SetItemChecked(i, checkedAssetIds.Contains(assetId ?? string.Empty));
                }
                RefreshChart();
                NotifyWorkspacePresentationChanged();
            } finally {
                m_bInit = false;
            }
        }

        void IGraphWorkspaceDocument.OnWorkspaceClosing() { }

        /// <summary>
        /// Snapshot for workspace persistence: every listed asset, checked or not, the parameter
        /// text, the chart options and the scenario. Unlike btnSave_Click it stores no designer
        /// layout.
        /// </summary>
        public GraphInfo CaptureWorkspaceGraphInfo() {
            var info = new GraphInfo {
                GraphType = GraphType.AssetSeries,
                AssetType = (int)m_nAssetType,
                AssetId = string.Empty,
                AssetList = lstAssets.Items.Cast<object>().Select(item => Convert.ToString(item)).Where(id => !string.IsNullOrWhiteSpace(id)).ToList(),
                Parameter = cmbParameter.Text,
                Options = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions),
                Scenarios = string.IsNullOrWhiteSpace(m_sScenario) ? new List<string>() : new List<string> { m_sScenario }
            };
            return info;
        }

        /// <summary>
        /// The null-conditional call makes this a no-op when nobody has subscribed.
        /// </summary>
        private void NotifyWorkspacePresentationChanged() {
            WorkspacePresentationChanged?.Invoke(this, EventArgs.Empty);
        }

        private string GetWorkspaceScenarioCaption() {
            return string.IsNullOrWhiteSpace(m_sScenario) ? string.Empty : m_sScenario;
        }
        #region etc.
        /// <summary>
        /// First stage of both InitAsync overloads. It creates default options when none were
        /// restored, then takes the time label mode, asset limit and active scenario from the
        /// registry, and returns false, stopping init, when the registry is missing. The asset type
        /// combo gets one entry per enum value from Junction through Subcatchment, in enum order.
        /// </summary>
        private async Task<bool> InitControlAsync() {
            var pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;
            if (m_pGraphOptions == null) m_pGraphOptions = GraphOptionInfo.FromSavedOrDefaults(null, pAssetReginfo);
            m_nTimeLabelOption = m_pGraphOptions.TimeLabel.Value;
            MAX_ASSET = pAssetReginfo.GraphMaxAsset;
            m_sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            cmbAssetType.Items.Clear();
            SewerAssetType i = SewerAssetType.Junction;
            // The change handler casts SelectedIndex straight to SewerAssetType, so entry 0 of
            // this list must match enum value 0 and each following entry the next value.
            while (i <= SewerAssetType.Subcatchment) {
                cmbAssetType.Items.Add(i.ToString()); i++;
            }
            return true;
        }

        /// <summary>
        /// Restores a saved multiple graph. Options and the absolute-value flag come from
        /// pGraphInfo, assets are loaded from its AssetList rather than the map selection, and its
        /// parameter is reselected. Returns false, with a message where one is shown, when the
        /// registry or model info is missing, the time read fails or the saved list is empty.
        /// </summary>
        public async Task<bool> InitAsync(GraphInfo pGraphInfo) {
            m_pGraphOptions = GraphOptionPersistence.Restore(pGraphInfo, AssetService.GetInstance().AssetRegInfo);
            m_bAbsoluteValue = m_pGraphOptions.AbsoluteValues.Value;
            // A starting value only; it is passed by ref to ReadSWMMOutputTimeInfo below, which
            // can overwrite it.
            int nTimeStep = ModelWrapper.GetActiveTimeStep();
            m_bInit = true;
            m_nTimeStep = nTimeStep;
            if (!await InitControlAsync()) return false;
            // With m_bInit set, the change handler just records m_nAssetType from this index and
            // returns without loading the map selection.
            cmbAssetType.SelectedIndex = pGraphInfo.AssetType;
            var pModelInfo = ModelService.GetInstance().SWMMModelInfo; if (pModelInfo == null) return false;
            m_nFlowUnit = m_nFlowUnit = ModelWrapper.GetSWMMFlowUnit();
            long nTotalStep = 0; string sErroMessage = "";
            string sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            if (!AssetModule.ReadSWMMOutputTimeInfo(sScenario, ref m_nStartTime, ref m_nTimeStep, ref nTotalStep, ref sErroMessage)) {
                ServiceModule.ShowMsg(sErroMessage, MessageCategory.Error, null); return false;
            }
            List<string> pAssetList = pGraphInfo.AssetList; if (pAssetList == null || pAssetList.Count < 1) {
                ServiceModule.ShowMsg("No assets selected in the multiple graph.", MessageCategory.Error, null); return false;
            }
            // Sets the index from the recorded type; an unchanged index fires no event, and any
            // handler call still only records the type while m_bInit is true.
            cmbAssetType.SelectedIndex = (int)m_nAssetType;
            // IDs not found or inactive in the model are dropped, and no more than MAX_ASSET are
            // loaded.
            await PopulateListAsync(pAssetList);
            // Reselects the saved parameter by text after PopulateListAsync picked the first one.
            WinControl.SelectComboItem(cmbParameter, pGraphInfo.Parameter);
            RefreshChart();
            m_bInit = false;
            NotifyWorkspacePresentationChanged();
            return true;
        }

        /// <summary>
        /// Fresh open from the map: loads the selected features of the layer for the type currently
        /// recorded, which on a new form is the enum's default value. Without model info the time
        /// read is skipped, leaving the start of 0 and the 3600 s step.
        /// </summary>
        public async Task<bool> InitAsync() {
            m_bInit = true;
            if (!await InitControlAsync()) return false;
            var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo != null) {
                long nTotalStep = 0;
                string sErroMessage = "";
                string sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
                if (!AssetModule.ReadSWMMOutputTimeInfo(sScenario, ref m_nStartTime, ref m_nTimeStep, ref nTotalStep, ref sErroMessage)) {
                    ServiceModule.ShowMsg(sErroMessage, MessageCategory.Error, null); return false;
                }
            }
            m_nFlowUnit = ModelWrapper.GetSWMMFlowUnit();
            cmbAssetType.SelectedIndex = (int)m_nAssetType;
            await PopulateListAsync();
            RefreshChart();
            // The window title names the asset type; the workspace tab caption is built separately
            // from the combo texts.
            this.Text = "Multiple Graph - " + m_nAssetType.ToString();
            m_bInit = false;
            NotifyWorkspacePresentationChanged();
            return true;
        }
        /// <summary>
        /// Turns one asset's outputs into chart points for sParameter. X is hours from the first
        /// step (step index times step hours) and Y is the stored value, made absolute when
        /// m_bAbsoluteValue is set. Returns null for an empty parameter and an empty list when
        /// there are no steps. If any step lacks the key, the indexer throws, the message is shown
        /// and null comes back.
        /// </summary>
        private List<TSPoint> GetDatapoints(List<Dictionary<string, float>> m_pOutput, string sParameter, double nStartTime = 0, long nTimeStep = 3600) {
            if (string.IsNullOrEmpty(sParameter)) return null;
            try {
                List<TSPoint> pPoints = new List<TSPoint>(); double nTime = 0;
                // Hours per step; e.g. a 300 s step gives 0.0833, so X runs 0, 0.0833, 0.1667 and
                // step 12 lands at 1.0.
                double nAddHour = nTimeStep / 3600.0;
                if (m_pOutput != null && m_pOutput.Count > 0) {
                    for (int nStep = 0; nStep < m_pOutput.Count; nStep ++) {
                        float fVal = m_pOutput[nStep][sParameter];
                        if (m_bAbsoluteValue) {
                            fVal = Math.Abs(fVal);
                        }
                        pPoints.Add(new TSPoint { X = nTime + nStep * nAddHour, Y = fVal });
                    }
                }
                    return pPoints;
            } catch (Exception ex) {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error, null);
                return null;
            }
        }

        /// <summary>
        /// IDs of checked rows in list order, with empty ones skipped; used only for the legend
        /// description lookup, so its positions do not match m_pOutputs indexes.
        /// </summary>
        private List<string> GetAssetIDList() {
            List<string> pAssetIDList = new List<string>();
            for (int i = 0; i < lstAssets.Items.Count; i++) {
                if (lstAssets.GetItemCheckState(i) != CheckState.Checked) continue;
                string sAssetId = lstAssets.Items[i].ToString();
                if (string.IsNullOrEmpty(sAssetId)) continue;
                pAssetIDList.Add(sAssetId);
            }
            return pAssetIDList;
        }
        #endregion
        #region chart
        /// <summary>
        /// Rebuilds every series from the cached outputs without reading the output file. Series
        /// are cleared first, so each early return (no registry, empty list, no outputs) leaves an
        /// empty chart. Rows are walked by index so row i takes m_pOutputs[i]; unchecked rows, null
        /// outputs and rows with no points get no series. With bSetRange the Y range is fixed to
        /// rMin..rMax, otherwise it returns to automatic.
        /// </summary>
        private void RefreshChart(bool bSetRange = false , double rMax = 0 , double rMin = 0) {
            chart.Series.Clear();
            var pRegInfo = AssetService.GetInstance().AssetRegInfo; if (pRegInfo == null) return;
            // Unit text for the Y title depends on the flow unit, the parameter and whether the
            // asset type counts as a node.
            string sUnit = SWMMModelInfo.GetUnitLabel(m_nFlowUnit, cmbParameter.Text, null, "", pRegInfo.SWMMUnitInfos, pRegInfo.IsNode((int)m_nAssetType));
            if (lstAssets.Items.Count < 1) return;
            if (m_pOutputs == null || m_pOutputs.Count < 1) return;

            Dictionary<string, string> dic = null;
            // Description labels are looked up once for all checked IDs; an ID with no entry, or
            // an empty one, keeps its plain ID as series name.
            if (m_pGraphOptions.LegendLabelField.GetValueOrDefault() == GraphLegendLabelField.AssetDescriptionId) {
                List<string> pIDList = GetAssetIDList();
                dic = AssetModule.GetDescriptLabelDictionary((int)m_nAssetType, pIDList);
            }
            for (int i = 0; i < lstAssets.Items.Count; i++) {
                if (lstAssets.GetItemCheckState(i) != CheckState.Checked) continue;

                string sAssetId = lstAssets.Items[i].ToString(); if (string.IsNullOrEmpty(sAssetId)) continue;
                // Indexing the outputs by list row depends on the pairing that PopulateListAsync
                // keeps.
                List<Dictionary<string, float>> pOutput = m_pOutputs[i]; if (pOutput == null) continue;
                List<TSPoint> pPoints = GetDatapoints(pOutput, cmbParameter.Text, m_nStartTime, m_nTimeStep);
                if (pPoints == null || pPoints.Count < 1) continue;

                string sName = sAssetId;
                if (dic != null && dic.ContainsKey(sAssetId)) {
                    if (!string.IsNullOrEmpty(dic[sAssetId])) sName = dic[sAssetId];
                }

                Series pSeries = new Series(sName, ViewType.ScatterLine);
                // Points bind through the member names X and Y set below, so renaming those
                // TSPoint properties would break the binding.
                pSeries.DataSource = pPoints;  
                chart.Series.Add(pSeries);

                pSeries.ArgumentScaleType = ScaleType.Numerical;

                // Indicate which database field will supply series points argument values.
                pSeries.ArgumentDataMember = "X";
                pSeries.ValueScaleType = ScaleType.Numerical;
                pSeries.ValueDataMembers.AddRange(new string[] { "Y" });
            }

            // Axis titles and ranges are set only once a series exists, since the diagram cast
            // below needs the XY diagram that the series views bring.
            if (chart.Series.Count < 1) return;
            XYDiagram diagram = (XYDiagram)chart.Diagram;
            diagram.AxisX.Title.Visibility = DefaultBoolean.True;
            diagram.AxisX.Title.Alignment = StringAlignment.Center;
            // In NumericHours mode the X labels stay raw hours; other modes get their text from
            // chart_CustomDrawAxisLabel, hence the plain "Time" title.
            if (m_nTimeLabelOption == TimeLabelOption.NumericHours)
                diagram.AxisX.Title.Text = "Time (hours)";
            else
                diagram.AxisX.Title.Text = "Time";

            diagram.AxisY.Title.Visibility = DefaultBoolean.True;
            diagram.AxisY.Title.Alignment = StringAlignment.Center;
            // E.g. parameter P with unit label U gives "P (U)"; with no unit the title is just
            // "P".
            diagram.AxisY.Title.Text = cmbParameter.Text + (string.IsNullOrEmpty(sUnit) ? "" : " (" + sUnit + ")");
            // Follows the zero-level checkbox, which the layout keeps hidden.
            diagram.AxisY.WholeRange.AlwaysShowZeroLevel = chkShowZero.Checked;
            diagram.EnableAxisXZooming = true;

            // Only the options dialog passes a range here for a full redraw; every other caller
            // leaves the Y range automatic.
            if (bSetRange) {
                diagram.AxisY.WholeRange.MaxValue = rMax;
                diagram.AxisY.WholeRange.MinValue = rMin;
            } else {
                diagram.AxisY.WholeRange.Auto = true;
            }
        }
        private void chartResults_CustomDrawSeriesPoint(object sender, CustomDrawSeriesPointEventArgs e) {

        }

        /// <summary>
        /// Opens the same dialog as a right-click on the chart.
        /// </summary>
        private void btnOptions_Click(object sender, EventArgs e) {
            GraphOptions();
        }
        #endregion
        /// <summary>
        /// Acts on the highlighted entry, not the checked ones: selects and zooms to that feature,
        /// then loads it into the property window under the layer name mapped for the current type.
        /// </summary>
        private async void btnZoom_Click(object sender, EventArgs e) {
            if (lstAssets.Items.Count < 1) return;
            if (lstAssets.SelectedItem == null) return;
            string sID = lstAssets.SelectedItem.ToString(); if (string.IsNullOrEmpty(sID)) {
                ServiceModule.ShowMsg("Asset ID is empty.", MessageCategory.Error, null); return;
            }

            Feature pFeature = await AssetModule.SelectAssetByID((int)m_nAssetType, sID, true , true);
            if (pFeature != null) {
                await DocWinProperty.Instance.ReadAssetData((int)m_nAssetType, sID, pFeature,
                    AssetService.GetInstance().AssetRegInfo.LayerMappingInfo((int)m_nAssetType).LayerName);
            }
        }
        //parameter changes to redraw charts
        private void cmbParameter_SelectedIndexChanged(object sender, EventArgs e) {
            // Redraws from the cached outputs; a new parameter never re-reads the output file.
            RefreshChart();
            NotifyWorkspacePresentationChanged();
        }
        #region check on parameter tree nodes 
        //both checked/unchecked changes to redraw the chart.

        private void treeScenario_BeforeSelect(object sender, TreeViewCancelEventArgs e) {
            // Nodes drawn in GrayText count as disabled, so selecting or checking them is
            // cancelled.
            if (SystemColors.GrayText == e.Node.ForeColor) e.Cancel = true;
        }
        private void treeScenario_BeforeCheck(object sender, TreeViewCancelEventArgs e) {
            if (SystemColors.GrayText == e.Node.ForeColor) e.Cancel = true;
        }
        /// <summary>
        /// Redraws only for enabled nodes, matching the two Before handlers.
        /// </summary>
        private void treeScenario_AfterCheck(object sender, TreeViewEventArgs e) {
            if (SystemColors.GrayText != e.Node.ForeColor) {
                RefreshChart();
                NotifyWorkspacePresentationChanged();
            }
        }
        #endregion
        //chkbox changes to redraw charts
        private void chkAbsoluteValue_CheckedChanged(object sender, EventArgs e) {
            RefreshChart(); // take absolute value when the graph is refreshed.
        }

        /// <summary>
        /// The redraw applies the checkbox to AlwaysShowZeroLevel on the Y axis.
        /// </summary>
        private void chkShowZero_CheckedChanged(object sender, EventArgs e) {
            RefreshChart();
        }
        #region graph options
        /// <summary>
        /// Edits a copy captured from the live chart, so Cancel leaves m_pGraphOptions and the
        /// chart untouched. On OK the copy becomes the stored options. A change to absolute values,
        /// legend field or time label needs a full RefreshChart with the chosen Y range; otherwise
        /// only the Y range is set on the existing diagram. The X range is applied only when MaxX
        /// exceeds MinX, so equal values keep the current X range.
        /// </summary>
        private void GraphOptions() {
            var pDiagram = chart.Diagram as XYDiagram;
            if (pDiagram == null) return;
            CyneTra.Core.Info.AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return;
            GraphLegendLabelField? previousLegendLabelField = m_pGraphOptions.LegendLabelField;
            TimeLabelOption previousTimeLabelOption = m_nTimeLabelOption;
            GraphOptionInfo pOptionCopy = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions);
            frmAssetGraphOptions pFrm = new frmAssetGraphOptions();
            if (!pFrm.Init(pOptionCopy, m_bAbsoluteValue, false)) return;
            pFrm.ShowDialog(this);
            if (!pFrm.m_bOK) return;
            // A changed registry limit reloads the list from the current map selection under the
            // new limit, by calling the handler directly, before the options are applied.
            if (MAX_ASSET != pAssetReginfo.GraphMaxAsset) {
                MAX_ASSET = pAssetReginfo.GraphMaxAsset;
                cmbAssetType_SelectedIndexChanged(null, null);
            }
            m_pGraphOptions = pOptionCopy.Copy();
            if (m_bAbsoluteValue != pFrm.m_bAbsoluteValue
                || previousLegendLabelField != m_pGraphOptions.LegendLabelField
                || previousTimeLabelOption != m_pGraphOptions.TimeLabel) {
                m_nTimeLabelOption = m_pGraphOptions.TimeLabel.Value;
                m_bAbsoluteValue = pFrm.m_bAbsoluteValue;
                RefreshChart(true, pOptionCopy.Max, pOptionCopy.Min);
            } else {
                pDiagram.AxisY.WholeRange.MaxValue = pOptionCopy.Max;
                pDiagram.AxisY.WholeRange.MinValue = pOptionCopy.Min;
            }

            if (pOptionCopy.MaxX > pOptionCopy.MinX) {
                pDiagram.AxisX.WholeRange.MaxValue = pOptionCopy.MaxX;
                pDiagram.AxisX.WholeRange.MinValue = pOptionCopy.MinX;
            }
        }
        /// <summary>
        /// A right-click anywhere on the chart opens the options dialog.
        /// </summary>
        private void chart_MouseUp(object sender, MouseEventArgs e) {
            if (e.Button != MouseButtons.Right) return;
            GraphOptions();
        }
        #endregion
        /// <summary>
        /// Fixes the Y range with no side margin, so the axis ends exactly at rMin and rMax.
        /// </summary>
        private void SetMaxMinRange(double rMax, double rMin) {
            XYDiagram pDiagram = chart.Diagram as XYDiagram;
            if (pDiagram == null) return;
            pDiagram.AxisY.WholeRange.MaxValue = rMax;
            pDiagram.AxisY.WholeRange.MinValue = rMin;
            pDiagram.AxisY.WholeRange.SideMarginsValue = 0;
        }
        #region asset id list
        /// <summary>
        /// Refills lstAssets, m_pOutputs and cmbParameter for the current type. With no argument
        /// the IDs come from the selected features of the type's map layer, and nothing loads when
        /// none are selected. Each ID is matched to an active model asset, whose time series is
        /// read from the scenario's output file. Item and output are appended together, keeping
        /// m_pOutputs[i] paired with row i, and each loaded item starts checked.
        /// </summary>
        private async System.Threading.Tasks.Task PopulateListAsync(List<string> pAssetIDList = null) {
            // Cleared before the checks below, so a missing file or model leaves the list empty;
            // m_pOutputs keeps its old contents, but RefreshChart returns early on an empty list.
            lstAssets.Items.Clear();
            var pOutputPath = AssetService.GetInstance().GetModelOutputPath(m_sScenario);
            if (!System.IO.File.Exists(pOutputPath)) {
                ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Error, null); return;
            }
            var pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo == null) {
                ServiceModule.ShowMsg("Digital twin is empty.", MessageCategory.Error, null); return;
            }

            List<string> pSelectedAssetIDs = null;
            if (pAssetIDList == null) {
                FeatureLayer pLayer = AssetModule.GetAssetLayer((int)m_nAssetType);
                string sIDField = AssetService.GetInstance().AssetRegInfo.LayerMappingInfo((int)m_nAssetType).IDField;
                pSelectedAssetIDs = await LayerWrapper.GetSelectionIDList(pLayer, sIDField);
                if (pSelectedAssetIDs == null || pSelectedAssetIDs.Count< 1) {
                    return;
                }
            } else {
                pSelectedAssetIDs = pAssetIDList;
            }

            var pAssetRegInfo = AssetService.GetInstance().AssetRegInfo; if (pAssetRegInfo == null) return;
            m_pOutputs = new List<List<Dictionary<string, float>>>(); string sErrMessage = "";
            //list of (assetid, netindex, maxdepth, maxq)
            var selectedAssets = new List<(string AssetId, long NetworkIndex, double MaxDepth, double MaxFlow)>();
            // Each case runs the same lookup against its own model collection: exact,
            // case-sensitive ID match, and unknown or inactive assets are dropped.
            switch (m_nAssetType) {
                case SewerAssetType.Junction:
                    if (pSWMMModelInfo.Junctions != null && pSWMMModelInfo.Junctions.Count > 0) {
                        foreach (var sID in pSelectedAssetIDs) {
                            var pAssetInfo = pSWMMModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sID);
                            if (pAssetInfo != null && pAssetInfo.Active) selectedAssets.Add((sID, pAssetInfo.NetworkIndex, pAssetInfo.DepthMax, 0));
                        }
                    }
                    break;
                case SewerAssetType.Outfall:
                    if (pSWMMModelInfo.Outfalls != null && pSWMMModelInfo.Outfalls.Count > 0) {
                        foreach (var sID in pSelectedAssetIDs) {
                            var pAssetInfo = pSWMMModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == sID);
                            if (pAssetInfo != null && pAssetInfo.Active) selectedAssets.Add((sID, pAssetInfo.NetworkIndex, 0, 0));
                        }
                    }
                    break;
                case SewerAssetType.Divider:
                    if (pSWMMModelInfo.Dividers != null && pSWMMModelInfo.Dividers.Count > 0) {
                        foreach (var sID in pSelectedAssetIDs) {
                            var pAssetInfo = pSWMMModelInfo.Dividers.FirstOrDefault(p => p.AssetId == sID);
                            if (pAssetInfo != null && pAssetInfo.Active) selectedAssets.Add((sID, pAssetInfo.NetworkIndex, pAssetInfo.DepthMax, 0));
                        }
                    }
                    break;
                case SewerAssetType.Storage:
                    if (pSWMMModelInfo.Storages != null && pSWMMModelInfo.Storages.Count > 0) {
                        foreach (var sID in pSelectedAssetIDs) {
                            var pAssetInfo = pSWMMModelInfo.Storages.FirstOrDefault(p => p.AssetId == sID);
                            if (pAssetInfo != null && pAssetInfo.Active) selectedAssets.Add((sID, pAssetInfo.NetworkIndex, pAssetInfo.DepthMax, 0));
                        }
                    }
                    break;
                case SewerAssetType.Pump:
                    if (pSWMMModelInfo.Pumps != null && pSWMMModelInfo.Pumps.Count > 0) {
                        foreach (var sID in pSelectedAssetIDs) {
                            var pAssetInfo = pSWMMModelInfo.Pumps.FirstOrDefault(p => p.AssetId == sID);
                            if (pAssetInfo != null && pAssetInfo.Active) selectedAssets.Add((sID, pAssetInfo.NetworkIndex, 0, 0));
                        }
                    }
                    break;
                case SewerAssetType.Orifice:
                    if (pSWMMModelInfo.Orifices != null && pSWMMModelInfo.Orifices.Count > 0) {
                        foreach (var sID in pSelectedAssetIDs) {
                            var pAssetInfo = pSWMMModelInfo.Orifices.FirstOrDefault(p => p.AssetId == sID);
                            if (pAssetInfo != null && pAssetInfo.Active) selectedAssets.Add((sID, pAssetInfo.NetworkIndex, 0, 0));
                        }
                    }
                    break;
                case SewerAssetType.Weir:
                    if (pSWMMModelInfo.Weirs != null && pSWMMModelInfo.Weirs.Count > 0) {
                        foreach (var sID in pSelectedAssetIDs) {
                            var pAssetInfo = pSWMMModelInfo.Weirs.FirstOrDefault(p => p.AssetId == sID);
                            if (pAssetInfo != null && pAssetInfo.Active) selectedAssets.Add((sID, pAssetInfo.NetworkIndex, 0, 0));
                        }
                    }
                    break;
                case SewerAssetType.Outlet:
                    if (pSWMMModelInfo.Outlets != null && pSWMMModelInfo.Outlets.Count > 0) {
                        foreach (var sID in pSelectedAssetIDs) {
                            var pAssetInfo = pSWMMModelInfo.Outlets.FirstOrDefault(p => p.AssetId == sID);
                            if (pAssetInfo != null && pAssetInfo.Active) selectedAssets.Add((sID, pAssetInfo.NetworkIndex, 0, 0));
                        }
                    }
                    break;
                case SewerAssetType.Conduit:
                    if (pSWMMModelInfo.Conduits != null && pSWMMModelInfo.Conduits.Count > 0) {
                        foreach (var sID in pSelectedAssetIDs) {
                            var pAssetInfo = pSWMMModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sID);
                            if (pAssetInfo != null && pAssetInfo.Active) selectedAssets.Add((sID, pAssetInfo.NetworkIndex, pAssetInfo.DepthMax, pAssetInfo.GetMaxQ()));
                        }
                    }
                    break;
                case SewerAssetType.Subcatchment:
                    if (pSWMMModelInfo.Subcatchments != null && pSWMMModelInfo.Subcatchments.Count > 0) {
                        foreach (var sID in pSelectedAssetIDs) {
                            var pAssetInfo = pSWMMModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == sID);
                            if (pAssetInfo != null && pAssetInfo.Active) selectedAssets.Add((sID, pAssetInfo.NetworkIndex, 0, 0));
                        }
                    }
                    break;
            }
            bool bIsNode = pAssetRegInfo.IsNode((int)m_nAssetType);
            int added = 0;
            // The limit is checked after adding, so with MAX_ASSET at 20 the loop stops right
            // after the 20th asset is listed.
            foreach (var (sID, nIndex, maxDepth, maxQ) in selectedAssets) {
                try {
                    List<Dictionary<string, float>> pOutput = new List<Dictionary<string, float>>();
                    // A failed read only shows a message; the asset is still listed with whatever
                    // pOutput holds, which keeps the indexes paired, and an empty output yields no
                    // points.
                    if (!ModelService.GetInstance().ReadSWMMOutputTSData(pOutputPath, (int)m_nAssetType, nIndex, ref pOutput, ref sErrMessage, maxDepth, maxQ, pAssetRegInfo.FlowPrecision, pAssetRegInfo.OutputPrecision, pAssetRegInfo.SWMMUnitInfos))
                        ServiceModule.ShowMsg(sID + ": " + sErrMessage, MessageCategory.Error, null);
                    added++;
                    m_pOutputs.Add(pOutput);
                    lstAssets.Items.Add(sID);
                    // added - 1 is the row just added, since rows are only added here after the
                    // clear. Callers that set m_bInit keep this from queuing a redraw per item.
                    lstAssets.SetItemChecked(added - 1, true);
                    if (added >= MAX_ASSET) break;
                } catch (Exception ex) {
                    ServiceModule.ShowMsg(sID + ": " + ex.Message, MessageCategory.Error, null);
                }
            }
            cmbParameter.Items.Clear();
            // Parameter names come from the first step of the first loaded asset, so later lookups
            // by name expect every asset to carry the same keys; Status is left out.
            if (m_pOutputs.Count > 0 && m_pOutputs[0] != null && m_pOutputs[0].Count > 0) {
                foreach (var item in m_pOutputs[0][0]) {
                    if (item.Key == "Status") {
                        continue;
                    }
                    cmbParameter.Items.Add(item.Key);
                }
            }
            // Selecting the first entry fires cmbParameter's handler, which redraws even while
            // m_bInit is set.
            if (cmbParameter.Items.Count > 0) cmbParameter.SelectedIndex = 0;
        }
        #endregion
        #region change asset type
        /// <summary>
        /// Records the type before checking m_bInit, so programmatic selection during init updates
        /// the type without loading. A user change clears the chart, reloads from the new type's
        /// map selection, redraws and renames the window. GraphOptions also calls it directly with
        /// null arguments.
        /// </summary>
        private async void cmbAssetType_SelectedIndexChanged(object sender, EventArgs e) {
            m_nAssetType = (SewerAssetType)(cmbAssetType.SelectedIndex);
            if (m_bInit) return;
            chart.Series.Clear();
            await PopulateListAsync();
            RefreshChart();
            this.Text = "Multiple Graph - " + m_nAssetType.ToString();
            NotifyWorkspacePresentationChanged();
        }
        #endregion
        /// <summary>
        /// Reloads from the current map selection of the current type, keeping the chosen
        /// parameter. The button is disabled during the async load so it cannot start twice, and
        /// m_bInit suppresses per-item redraws; finally restores both after success, error or an
        /// empty selection.
        /// </summary>
        private async void btnRefreshSelection_Click(object sender, EventArgs e) {
            if (m_bInit) return;
            var pRegInfo = AssetService.GetInstance()?.AssetRegInfo;
            if (pRegInfo == null) return;
            var pLayer = AssetModule.GetAssetLayer((int)m_nAssetType);
            var pLayerInfo = pRegInfo.LayerMappingInfo((int)m_nAssetType);
            if (pLayer == null || pLayerInfo == null) {
                ServiceModule.ShowMsg("Could not locate the selected asset layer.", MessageCategory.Error, null);
                return;
            }
            btnRefreshSelection.Enabled = false;
            try {
                var pSelectedAssetIDs = await LayerWrapper.GetSelectionIDList(pLayer, pLayerInfo.IDField);
                if (pSelectedAssetIDs == null || pSelectedAssetIDs.Count < 1) {
                    ServiceModule.ShowMsg("Please select some assets to show multiple graphs.", MessageCategory.Error, null);
                    return;
                }
                // Saved before the reload resets the combo to its first entry.
                string sParameter = cmbParameter.Text;
                m_bInit = true;
                await PopulateListAsync(pSelectedAssetIDs);
                WinControl.SelectComboItem(cmbParameter, sParameter);
                RefreshChart();
                this.Text = "Multiple Graph - " + m_nAssetType.ToString();
                NotifyWorkspacePresentationChanged();
            } catch (Exception ex) {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error, null);
            } finally {
                m_bInit = false;
                btnRefreshSelection.Enabled = true;
            }
        }
        /// <summary>
        /// ItemCheck fires before the new state is stored, so the redraw is posted with BeginInvoke
        /// and runs after the list has applied it.
        /// </summary>
        private void lstAssets_ItemCheck(object sender, ItemCheckEventArgs e) {
            if (m_bInit) return;
            BeginInvoke((MethodInvoker)(() => RefreshChart()));
        }
        /// <summary>
        /// Highlighting a row selects that feature and flashes it on the map; FlashFeature goes
        /// through QueuedTask.Run because ArcGIS Pro map calls must run on its worker thread.
        /// </summary>
        private async void lstAssets_SelectedIndexChanged(object sender, EventArgs e) {
            if (lstAssets.Items.Count < 1) return;
            if (lstAssets.SelectedItem == null) return;
            string sID = lstAssets.SelectedItem.ToString(); if (string.IsNullOrEmpty(sID)) return;
            var pFeature = await AssetModule.SelectAssetByID((int)m_nAssetType, sID);
            if (pFeature == null) return;
            var pLayer = AssetModule.GetAssetLayer((int)m_nAssetType);
            if (pLayer == null) return;
            await QueuedTask.Run(() => { MapView.Active.FlashFeature(pLayer, pFeature.GetObjectID()); });
        }
        #region report
        /// <summary>
        /// One row per time step and one column per checked asset with data, filling Field1 to
        /// Field20 in check order. The row count comes from the first loaded asset. Each row's time
        /// is start plus (step + 1) steps, so step 0 is labelled one step after the start. Any
        /// error, such as a missing parameter key, shows a message instead of the report.
        /// </summary>
        private void btnReport_Click(object sender, EventArgs e) {
            if (lstAssets.Items.Count < 1) return;
            string sParameter = cmbParameter.Text; if (string.IsNullOrEmpty(sParameter)) return;
            var pModelInfo = ModelService.GetInstance().SWMMModelInfo; if (pModelInfo == null) return;
            var pRegInfo = AssetService.GetInstance().AssetRegInfo; if (pRegInfo == null) return;
            try {
                List<TSDataInfo> pData = new List<TSDataInfo>();
                if (m_pOutputs == null || m_pOutputs.Count < 1) return;
                if (m_pOutputs[0] == null || m_pOutputs[0].Count < 1) return;
                int nTotal = m_pOutputs[0].Count;
                // Step length in days; e.g. a 900 s step gives about 0.0104, so step 0 is labelled
                // start + 0.0104 (15 minutes) and step 3 start + 0.0417 (one hour).
                double dAddDay = m_nTimeStep / 86400.0;
                string sTime = "";
                for (int nStep = 0; nStep < nTotal; nStep++) {
                    double rTime = m_nStartTime + dAddDay * (nStep + 1);
                    sTime = SWMMModelInfo.GetSWMMTime(rTime);

                    TSDataInfo ts = new TSDataInfo();
                    ts.ID = sTime;

                    // Counts only checked rows with data, choosing the FieldN slot: the second
                    // such row fills Field2 even with an unchecked row between them.
                    int index = 0;
                    for (int i = 0; i < lstAssets.Items.Count; i++) {
                        if (lstAssets.GetItemCheckState(i) != CheckState.Checked) continue;
                        string sAssetId = lstAssets.Items[i].ToString(); if (string.IsNullOrEmpty(sAssetId)) continue;
                        List<Dictionary<string, float>> pOutput = m_pOutputs[i]; if (pOutput == null || pOutput.Count < 1) continue;
                        index++;
                        if (index == 1) ts.Field1 = pOutput[nStep][sParameter];
                        else if (index == 2) ts.Field2 = pOutput[nStep][sParameter];
                        else if (index == 3) ts.Field3 = pOutput[nStep][sParameter];
                        else if (index == 4) ts.Field4 = pOutput[nStep][sParameter];
                        else if (index == 5) ts.Field5 = pOutput[nStep][sParameter];
                        else if (index == 6) ts.Field6 = pOutput[nStep][sParameter];
                        else if (index == 7) ts.Field7 = pOutput[nStep][sParameter];
                        else if (index == 8) ts.Field8 = pOutput[nStep][sParameter];
                        else if (index == 9) ts.Field9 = pOutput[nStep][sParameter];
                        else if (index == 10) ts.Field10 = pOutput[nStep][sParameter];
                        else if (index == 11) ts.Field11 = pOutput[nStep][sParameter];
                        else if (index == 12) ts.Field12 = pOutput[nStep][sParameter];
                        else if (index == 13) ts.Field13 = pOutput[nStep][sParameter];
                        else if (index == 14) ts.Field14 = pOutput[nStep][sParameter];
                        else if (index == 15) ts.Field15 = pOutput[nStep][sParameter];
                        else if (index == 16) ts.Field16 = pOutput[nStep][sParameter];
                        else if (index == 17) ts.Field17 = pOutput[nStep][sParameter];
                        else if (index == 18) ts.Field18 = pOutput[nStep][sParameter];
                        else if (index == 19) ts.Field19 = pOutput[nStep][sParameter];
                        else if (index == 20) ts.Field20 = pOutput[nStep][sParameter];
                    }
                    pData.Add(ts);
                }

                string sUnit = SWMMModelInfo.GetUnitLabel(m_nFlowUnit, cmbParameter.Text, null, "", pRegInfo.SWMMUnitInfos, pRegInfo.IsNode((int)m_nAssetType));
                int count = 0;
                // Slot 0 is the Time column and slots 1 to 20 line up with Field1 to Field20; all
                // start hidden and only used slots are shown.
                FieldDisplayInfo[] fields = new FieldDisplayInfo[21];
                for (int nField = 0; nField < 21; nField++) {
                    fields[nField] = new FieldDisplayInfo();
                    fields[nField].Visible = false;
                }
                fields[0].Visible = true;
                fields[0].Caption = "Time";
                // Uses the same skipping rules as the row loop, so each caption lands on the slot
                // that holds that asset's values.
                for (int i = 0; i < lstAssets.Items.Count; i++) {
                    if (lstAssets.GetItemCheckState(i) != CheckState.Checked) continue;
                    string sAssetId = lstAssets.Items[i].ToString(); if (string.IsNullOrEmpty(sAssetId)) continue;
                    List<Dictionary<string, float>> pOutput = m_pOutputs[i]; if (pOutput == null || pOutput.Count < 1) continue;
                    count++;
                    fields[count].Visible = true;
                    fields[count].Caption = sAssetId + (string.IsNullOrEmpty(sUnit) ? "" : " (" + sUnit + ")");
                }
                frmGraphDataReport frm = new frmGraphDataReport();
                if (!frm.Init("Report - Time Series - " + sParameter, pData, fields)) return;
                frm.ShowDialog();
            } catch (Exception ex) {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error, null);
            }
        }
        #endregion
        #region save graph
        /// <summary>
        /// Saves a named graph: every listed asset, checked or not, plus parameter, options and
        /// designer layout. After the naming dialog returns OK with a name, a saved graph whose
        /// name matches case-insensitively through ToUpper is replaced, otherwise the new one is
        /// appended. The whole list is written back, and the data window changes only when the
        /// write succeeds.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e) {
            if (lstAssets.Items == null || lstAssets.Items.Count < 1) return;
            var pAssetIDs = new List<string>();
            foreach (var item in lstAssets.Items) {
                // The cast holds because PopulateListAsync adds only string IDs.
                if (item == null) continue; else pAssetIDs.Add((string)item);
            }
            if (pAssetIDs.Count < 1) return;

            var pGraphInfo = new GraphInfo();
            pGraphInfo.GraphType = GraphType.AssetSeries;
            pGraphInfo.AssetType = (int)m_nAssetType; // asset type
            pGraphInfo.AssetId = "";  // single asset id
            pGraphInfo.AssetList = pAssetIDs;     // multiple assetid
            pGraphInfo.Parameter = cmbParameter.Text;
            pGraphInfo.Options = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions);
            pGraphInfo.ChartLayout = ChartDesignerLayoutManager.CaptureLayout(chart);

            frmCreateSavedGraph pFrm = new frmCreateSavedGraph();
            if (pFrm.Init(pGraphInfo)) {
                pFrm.ShowDialog();
                if (!pFrm.m_bOK) return;
                if (string.IsNullOrEmpty(pGraphInfo.Name)) return;
                List<GraphInfo> pGraphInfoList = AssetService.GetInstance().GetGraphInfos();
                if (pGraphInfoList == null) pGraphInfoList = new List<GraphInfo>();
                // FindIndex gives -1 when no name matches, which takes the append branch.
                var nNewIndex = pGraphInfoList.FindIndex(item => item.Name.ToUpper() == pGraphInfo.Name.ToUpper());
                bool bNew = true;
                if (nNewIndex >= 0) {
                    pGraphInfoList[nNewIndex] = pGraphInfo;
                    bNew = false;
                } else pGraphInfoList.Add(pGraphInfo);
                if (AssetService.GetInstance().SaveGraphInfoToDB(pGraphInfoList)) {
                    if (DocWinData.Instance != null) {
                        // A new entry is added to the data window directly; a replaced one
                        // triggers a refresh of all its items.
                        if (bNew) DocWinData.Instance.AddGraphItem(pGraphInfo);
                        else DocWinData.Instance.UpdateGraphItems();
                    }
                }
            }
        }
        #endregion
        #region chart mouseclick
        /// <summary>
        /// Clicking a series' legend entry opens the chart designer; 3D diagrams and clicks
        /// elsewhere are ignored.
        /// </summary>
        private void chart_MouseClick(object sender, MouseEventArgs e) {
            if (chart.Diagram == null) return;
            if (chart.Diagram.GetType() == typeof(XYDiagram3D)) return;

            ChartHitInfo hit = chart.CalcHitInfo(e.X, e.Y);
            if (hit == null) return;

            // Clicking legend to open chart designer
            if (hit.InLegend) {
                SeriesBase s = hit.Series;
                if (s == null) return;
                ChartDesignerLayoutManager.ShowDesigner(chart);
                return;
            }
        }
        /// <summary>
        /// Opens the same designer as a legend click; btnSave_Click captures the resulting layout
        /// with CaptureLayout.
        /// </summary>
        private void btnDesigner_Click(object sender, EventArgs e) {
            ChartDesignerLayoutManager.ShowDesigner(chart);
        }
        #endregion
        #region report ?
        /// <summary>
        /// Reports every active asset in the current map selection, reading the output file afresh,
        /// so neither MAX_ASSET nor the check marks apply. Results are keyed by asset ID, so a
        /// repeated ID yields one column, and empty or failed reads are left out. The table has a
        /// Time column and one float column per asset, one row per step of the first asset, timed
        /// like btnReport_Click.
        /// </summary>
        private async void ShowAllAssetReport() {
            string sParameter = cmbParameter.Text; if (string.IsNullOrEmpty(sParameter)) return;
            string sOutputPath = AssetService.GetInstance().GetModelOutputPath(m_sScenario);
            if (!System.IO.File.Exists(sOutputPath)) {
                ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Error, null); return;
            }
            var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null) {
                ServiceModule.ShowMsg("Digital twin is empty.", MessageCategory.Error, null); return;
            }

            List<string> pSelectedAssetIDs = await LayerWrapper.GetSelectionIDList(AssetModule.GetAssetLayer((int)m_nAssetType), AssetService.GetInstance().AssetRegInfo.LayerMappingInfo((int)m_nAssetType).IDField);
            if (pSelectedAssetIDs == null || pSelectedAssetIDs.Count < 1) {
                return;
            }
            var pRegInfo = AssetService.GetInstance().AssetRegInfo; if (pRegInfo == null) return;
            string sErrMessage = "";
            // segrate asset type 
            var assets = new List<(string AssetId, long NetworkIndex, double MaxDepth, double MaxFlow)>();
            switch (m_nAssetType) {
                case SewerAssetType.Junction:
                    if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0) {
                        foreach (var sID in pSelectedAssetIDs) {
                            var pAsset = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sID);
                            if (pAsset != null && pAsset.Active) assets.Add((sID, pAsset.NetworkIndex, pAsset.DepthMax, 0));
                        }
                    }
                    break;
                case SewerAssetType.Outfall:
                    if (pModelInfo.Outfalls != null && pModelInfo.Outfalls.Count > 0) {
                        foreach (var sID in pSelectedAssetIDs) {
                            var pAsset = pModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == sID);
                            if (pAsset != null && pAsset.Active) assets.Add((sID, pAsset.NetworkIndex, 0, 0));
                        }
                    }
                    break;
                case SewerAssetType.Divider:
                    if (pModelInfo.Dividers != null && pModelInfo.Dividers.Count > 0) {
                        foreach (var sID in pSelectedAssetIDs) {
                            var pAsset = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == sID);
                            if (pAsset != null && pAsset.Active) assets.Add((sID, pAsset.NetworkIndex, pAsset.DepthMax, 0));
                        }
                    }
                    break;
                case SewerAssetType.Storage:
                    if (pModelInfo.Storages != null && pModelInfo.Storages.Count > 0) {
                        foreach (var sID in pSelectedAssetIDs) {
                            var pAsset = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == sID);
                            if (pAsset != null && pAsset.Active) assets.Add((sID, pAsset.NetworkIndex, pAsset.DepthMax, 0));
                        }
                    }
                    break;
                case SewerAssetType.Pump:
                    if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0) {
                        foreach (var sID in pSelectedAssetIDs) {
                            var pAsset = pModelInfo.Pumps.FirstOrDefault(p => p.AssetId == sID);
                            if (pAsset != null && pAsset.Active) assets.Add((sID, pAsset.NetworkIndex, 0, 0));
                        }
                    }
                    break;
                case SewerAssetType.Orifice:
                    if (pModelInfo.Orifices != null && pModelInfo.Orifices.Count > 0) {
                        foreach (var sID in pSelectedAssetIDs) {
                            var pAsset = pModelInfo.Orifices.FirstOrDefault(p => p.AssetId == sID);
                            if (pAsset != null && pAsset.Active) assets.Add((sID, pAsset.NetworkIndex, 0, 0));
                        }
                    }
                    break;
                case SewerAssetType.Weir:
                    if (pModelInfo.Weirs != null && pModelInfo.Weirs.Count > 0) {
                        foreach (var sID in pSelectedAssetIDs) {
                            var pAsset = pModelInfo.Weirs.FirstOrDefault(p => p.AssetId == sID);
                            if (pAsset != null && pAsset.Active) assets.Add((sID, pAsset.NetworkIndex, 0, 0));
                        }
                    }
                    break;
                case SewerAssetType.Outlet:
                    if (pModelInfo.Outlets != null && pModelInfo.Outlets.Count > 0) {
                        foreach (var sID in pSelectedAssetIDs) {
                            var pAsset = pModelInfo.Outlets.FirstOrDefault(p => p.AssetId == sID);
                            if (pAsset != null && pAsset.Active) assets.Add((sID, pAsset.NetworkIndex, 0, 0));
                        }
                    }
                    break;
                case SewerAssetType.Conduit:
                    if (pModelInfo.Conduits != null && pModelInfo.Conduits.Count > 0) {
                        foreach (var sID in pSelectedAssetIDs) {
                            var pAsset = pModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sID);
                            if (pAsset != null && pAsset.Active) assets.Add((sID, pAsset.NetworkIndex, pAsset.DepthMax, pAsset.GetMaxQ()));
                        }
                    }
                    break;
                case SewerAssetType.Subcatchment:
                    if (pModelInfo.Subcatchments != null && pModelInfo.Subcatchments.Count > 0) {
                        foreach (var sID in pSelectedAssetIDs) {
                            var pAsset = pModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == sID);
                            if (pAsset != null && pAsset.Active) assets.Add((sID, pAsset.NetworkIndex, 0, 0));
                        }
                    }
                    break;
            }
            bool bIsNode = AssetService.GetInstance().AssetRegInfo.IsNode((int)m_nAssetType);
            Dictionary<string, List<Dictionary<string, float>>> resultsBySelectedAsset = new Dictionary<string, List<Dictionary<string, float>>>();

            foreach (var (sID, nIndex, maxDepth, maxQ) in assets) {
                var outputDict = new List<Dictionary<string, float>>();
                if (!ModelService.GetInstance().ReadSWMMOutputTSData(sOutputPath, (int)m_nAssetType, nIndex, ref outputDict, ref sErrMessage, maxDepth, maxQ, pRegInfo.FlowPrecision, pRegInfo.OutputPrecision, pRegInfo.SWMMUnitInfos)) {
                    ServiceModule.ShowMsg(sID + ": " + sErrMessage, MessageCategory.Error, null);
                }
                if (string.IsNullOrEmpty(sID) || outputDict == null || outputDict.Count < 1) {
                    continue;
                }
                resultsBySelectedAsset[sID] = outputDict; // Add the assetwise, timewise datainfo
            }
            // Build the DataTable for the report: one row per timestep, columns: Time and one per asset ID
            if (resultsBySelectedAsset.Count < 1) { return; }

            // Units for parameter
            string sUnit = SWMMModelInfo.GetUnitLabel(m_nFlowUnit, cmbParameter.Text, null, "", pRegInfo.SWMMUnitInfos, pRegInfo.IsNode((int)m_nAssetType));

            DataTable table = new DataTable();
            // Ensure consistent columns in a stable order
            table.Columns.Add("Time", typeof(string));
            // Columns and row cells both walk the dictionary with ElementAt, so each value lands
            // in the column named by its own key.
            for (int i = 0; i < resultsBySelectedAsset.Count; i++) {
                string sAssetId = resultsBySelectedAsset.ElementAt(i).Key;      // Get the key (asset ID)
                if (string.IsNullOrEmpty(sAssetId)) continue;
                table.Columns.Add(sAssetId, typeof(float));
            }
            try {
                // The step count comes from the first asset; an asset with fewer steps makes the
                // indexer throw, and the catch turns that into a message.
                int nTotal = resultsBySelectedAsset.First().Value.Count;
                double dAddDay = m_nTimeStep / 86400.0;
                string sTime = "";

                for (int nStep = 0; nStep < nTotal; nStep++) {
                    double rTime = m_nStartTime + dAddDay * (nStep + 1);
                    sTime = SWMMModelInfo.GetSWMMTime(rTime);
                    DataRow row = table.NewRow();
                    row["Time"] = sTime;

                    for (int i = 0; i < resultsBySelectedAsset.Count; i++) {
                        string sAssetId = resultsBySelectedAsset.ElementAt(i).Key;      // Get the key (asset ID)
                        if (string.IsNullOrEmpty(sAssetId)) continue;

                        var pOutput = resultsBySelectedAsset.ElementAt(i).Value; if (pOutput == null) continue;
                        row[sAssetId] = pOutput[nStep][sParameter];
                    }
                    table.Rows.Add(row);

                }
                frmGraphDataReport frm = new frmGraphDataReport();
                // The unit goes in the title here rather than in each column caption as in
                // btnReport_Click.
                string sTitle = "Report - Time Series - " + sParameter + (string.IsNullOrEmpty(sUnit) ? "" : " (" + sUnit + ")");
                if (!frm.Init(sTitle, table)) return;
                frm.ShowDialog();
            } catch (Exception ex) {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error, null);
            }
        }
        /// <summary>
        /// Drop-down item of the Report split button; the button face runs btnReport_Click on the
        /// checked list instead.
        /// </summary>
        private void mnuReportSelected_Click(object sender, EventArgs e) {
            ShowAllAssetReport();
        }
        #endregion
        /// <summary>
        /// Copies the chart as drawn at its current pixel size; the bitmap is disposed once
        /// SetImage has put it on the clipboard.
        /// </summary>
        private void btnCopy_Click(object sender, EventArgs e) {
            // Create a new bitmap.
            using (var bmpScreenshot = new System.Drawing.Bitmap(chart.Width, chart.Height)) {
                // Draw the chart into the bitmap object.
                chart.DrawToBitmap(bmpScreenshot, new Rectangle(0, 0, chart.Width, chart.Height));

                System.Windows.Forms.Clipboard.SetImage(bmpScreenshot);
            }
        }
        /// <summary>
        /// Replaces X labels unless NumericHours is chosen: the axis value in hours is divided by
        /// 24 and added to the start in days, so X = 6 becomes start + 0.25 day. DayTimeWithSeconds
        /// formats with GetSWMMTime, the same as the reports, and any other mode uses
        /// GetSWMM24HrTime. Y labels are left as drawn.
        /// </summary>
        private void chart_CustomDrawAxisLabel(object sender, CustomDrawAxisLabelEventArgs e) {
            if (m_nTimeLabelOption == TimeLabelOption.NumericHours) return;
            var pAxis = e.Item.Axis;
            if (!(pAxis is AxisX)) return;
            double value = (double)e.Item.AxisValue;
            if (m_nTimeLabelOption == TimeLabelOption.DayTimeWithSeconds)
                e.Item.Text = SWMMModelInfo.GetSWMMTime(m_nStartTime + (value / 24));
            else
                e.Item.Text = SWMMModelInfo.GetSWMM24HrTime(m_nStartTime + (value / 24));
        }
    }
}
