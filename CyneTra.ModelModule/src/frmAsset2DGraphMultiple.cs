/*
 * Draws time-series graphs of 2D mesh-cell results for up to 20 cells picked from the map's Mesh
 * layer, and lets the user compare either a second parameter or other scenarios for the same
 * cells. PopulateList reads each cell's output into m_pOutputs and fills the cell list, parameter
 * combo and scenario tree; it also seeds the per-scenario cache with the active scenario's data.
 * RefreshChart rebuilds every series from the checked cells, loading other scenarios on demand
 * through GetScenarioOutput. List positions, m_pOutputs entries and each cached scenario's
 * MeshOutputs share one index order. m_bInit is raised around bulk control updates so the
 * compare-mode and list-check handlers skip their own redraws.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraCharts;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyneTra.AssetModule;
using CyneTra.AssetModule.Report;

namespace CyneTra.ModelModule
{
    public class frmAsset2DGraphMultiple : Form, IGraphWorkspaceDocument, IGraphWorkspacePersistable
    {
        /// <summary>
        /// Outputs of the active scenario, one entry per cell list item in the same order: each
        /// entry is a list of time steps, and each step maps a parameter name to its value
        /// (including a "Status" key that the combos skip).
        /// </summary>
        private List<List<Dictionary<string, float>>> m_pOutputs;
        private GraphOptionInfo m_pGraphOptions;
        private ToolStripButton btnZoom;
        private Panel panel1;
        private ChartControl chart;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton btnOptions;
        private Panel panel2;
        private Panel panel3;
        private System.Windows.Forms.Label label2;
        private ComboBox cmbParameter;
        private System.Windows.Forms.Label label1;
        private CheckBox chkShowZero;
        private CheckedListBox lstAssets;
        private ToolStripButton btnSave;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btnDesigner;
        private ToolStripSplitButton btnReport;
        private ToolStripMenuItem mnuReportSelected;
        private ComboBox cmbCompareParameter;
        private Panel panel4;
        private TreeView treeScenario;
        private Panel panel5;
        private RadioButton optCompareParameter;
        private RadioButton optCompareScenario;
        /// <summary>
        /// Cache of loaded outputs keyed by scenario name, ignoring case; PopulateList clears it
        /// and stores the active scenario, and GetScenarioOutput adds others, including ones whose
        /// reads failed, until the next PopulateList.
        /// </summary>
        private readonly Dictionary<string, Scenario2DOutput> m_pScenarioOutputs = new Dictionary<string, Scenario2DOutput>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Cache of each scenario's 2D model name, filled by GetScenario2DModelName and cleared
        /// each time the scenario tree is rebuilt.
        /// </summary>
        private readonly Dictionary<string, string> m_pScenario2DModels = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private ToolStripButton btnRefreshSelection;
        private ClickThroughToolStrip toolStrip1;

        /// <summary>
        /// One scenario's results aligned to the cell list: MeshOutputs[i] and MeshIDs[i] belong to
        /// list item i, with a null output or an ID of -1 where that scenario has nothing for the
        /// cell.
        /// </summary>
        private class Scenario2DOutput
        {
            /// <summary>
            /// Scenario start time in the same day-based units used with m_nStartTime.
            /// </summary>
            public double StartTime { get; set; }
            /// <summary>
            /// Output step length in seconds; GetDatapoints divides it by 3600 to place points on
            /// an hours axis.
            /// </summary>
            public long TimeStep { get; set; }
            public List<List<Dictionary<string, float>>> MeshOutputs { get; set; }
            public List<long> MeshIDs { get; set; }
        }

        /// <summary>
        /// Item held by the checked list; its text is the location label, so the list and the chart
        /// legend show the same naming.
        /// </summary>
        private class MeshListItem
        {
            public int LocationNumber { get; set; }
            public long MeshID { get; set; }

            public override string ToString()
            {
                return FormatLocationLabel(LocationNumber, MeshID);
            }
        }

        /// <summary>
        /// Builds the cell label used in the list, series names and reports, e.g. location 3 with
        /// mesh ID 1052 gives "Loc. 3 (1052)".
        /// </summary>
        public static string FormatLocationLabel(int nLocationNumber, long nMeshID)
        {
            return "Loc. " + nLocationNumber.ToString() + " (" + nMeshID.ToString() + ")";
        }

        /// <summary>
        /// Builds a scenario tree caption, e.g. scenario "S1", model " M " and current gives "S1
        /// (Current) - [M]"; a blank model name leaves the bracket part off.
        /// </summary>
        public static string FormatScenarioNodeText(string sScenario, string sTwoDModel, bool bIsCurrent)
        {
            string sText = bIsCurrent ? sScenario + " (Current)" : sScenario;
            return string.IsNullOrWhiteSpace(sTwoDModel) ? sText : sText + " - [" + sTwoDModel.Trim() + "]";
        }

        /// <summary>
        /// The compare-mode radio buttons and scenario tree events are wired here rather than in
        /// InitializeComponent; both radio handlers share CompareMode_CheckedChanged.
        /// </summary>
        public frmAsset2DGraphMultiple()
        {
            InitializeComponent();
            optCompareParameter.CheckedChanged += CompareMode_CheckedChanged;
            optCompareScenario.CheckedChanged += CompareMode_CheckedChanged;
            treeScenario.BeforeSelect += treeScenario_BeforeSelect;
            treeScenario.BeforeCheck += treeScenario_BeforeCheck;
            treeScenario.AfterCheck += treeScenario_AfterCheck;
        }

        /// <summary>
        /// Cells the list was built from, in map-selection or saved order; also the source for
        /// copies made in GetScenarioOutput and for saving the graph.
        /// </summary>
        private List<MeshObject> m_pMeshObjects = null;
        /// <summary>
        /// Chooses how CustomDrawAxisLabel and RefreshChart label the time axis.
        /// </summary>
        private TimeLabelOption m_nTimeLabelOption = TimeLabelOption.DecimalTime;
        private SWMMFlowUnit m_nFlowUnit = SWMMFlowUnit.CFS;
        /// <summary>
        /// Start of the active scenario's output; CustomDrawAxisLabel adds axis hours divided by 24
        /// to it and the report adds step fractions of 86400 seconds.
        /// </summary>
        private double m_nStartTime = 0;
        /// <summary>
        /// Output step in seconds for the active scenario, overwritten by ReadSWMMOutputTimeInfo.
        /// </summary>
        private long m_nTimeStep = 3600;
        /// <summary>
        /// Total simulated time in hours; values of at most 1/12 (five minutes) switch the axis to
        /// seconds, and at most 1 to minutes.
        /// </summary>
        private double m_rMaxTime = 24;
        private bool m_bAbsoluteValue = false;
        private string m_sScenario = "";
        /// <summary>
        /// Raised while controls are being filled programmatically so CompareMode_CheckedChanged,
        /// lstAssets_ItemCheck and btnRefreshSelection_Click do nothing.
        /// </summary>
        private bool m_bInit = false;

        Form IGraphWorkspaceDocument.WorkspaceForm => this;

        /// <summary>
        /// Caption joins the non-blank pieces with dashes: parameter A, compare parameter B and 3
        /// checked cells give "2D Multiple — A vs B — 3 cells"; the compare parameter counts only
        /// in parameter-compare mode, and with nothing selected the caption is just "2D Multiple".
        /// </summary>
        string IGraphWorkspaceDocument.WorkspaceTabCaption
        {
            get
            {
                string parameter = optCompareParameter.Checked ? cmbCompareParameter.Text : string.Empty;
                string parameters = string.Join(" vs ", new[] { cmbParameter.Text, parameter }
                    .Where(value => !string.IsNullOrWhiteSpace(value)));
                int checkedCount = lstAssets.CheckedItems.Count;
                string cells = checkedCount > 0 ? checkedCount + (checkedCount == 1 ? " cell" : " cells") : string.Empty;
                string detail = string.Join(" — ", new[] { parameters, cells }
                    .Where(value => !string.IsNullOrWhiteSpace(value)));
                return string.IsNullOrWhiteSpace(detail) ? "2D Multiple" : "2D Multiple — " + detail;
            }
        }

        string IGraphWorkspaceDocument.WorkspaceTabTooltip => ((IGraphWorkspaceDocument)this).WorkspaceTabCaption;

        public event EventHandler WorkspacePresentationChanged;

        /// <summary>
        /// Hides or shows the left panel and toolbar together so the chart can fill the form when
        /// the workspace asks for it.
        /// </summary>
        void IGraphWorkspaceDocument.SetWorkspaceControlsVisible(bool visible)
        {
            panel1.Visible = visible;
            toolStrip1.Visible = visible;
            PerformLayout();
        }

        void IGraphWorkspaceDocument.OnWorkspaceActivated() => Focus();

        /// <summary>
        /// Re-reads the active scenario's output for the same cells while keeping what the user had
        /// chosen; the cell list, checked cell IDs, checked scenarios and both parameter names are
        /// captured first because PopulateList clears and rebuilds those controls.
        /// </summary>
        async Task IGraphWorkspaceDocument.RefreshWorkspaceDataAsync()
        {
            List<MeshObject> meshObjects = m_pMeshObjects?.ToList() ?? new List<MeshObject>();
            HashSet<long> checkedMeshIds = new HashSet<long>(
                lstAssets.CheckedItems.Cast<MeshListItem>().Select(item => item.MeshID));
            // Grayed nodes are the current scenario, which is always checked, so they are left out
            // here and keep their own state after the rebuild.
            HashSet<string> checkedScenarios = new HashSet<string>(
                GetAllScenarioNodes(treeScenario.Nodes)
                    .Where(node => node.Checked && node.ForeColor != SystemColors.GrayText)
                    .Select(node => node.Name), StringComparer.OrdinalIgnoreCase);
            string parameter = cmbParameter.Text;
            string compareParameter = cmbCompareParameter.Text;

            // Held true through the rebuild so the ItemCheck handler does not queue a redraw for
            // every item checked below; the finally block lowers it even when reading fails.
            m_bInit = true;
            try
            {
                m_sScenario = AssetService.GetInstance()?.AssetRegInfo?.ActiveScenario ?? string.Empty;
                long totalStep = 0;
                string errorMessage = string.Empty;
                // A failed time read throws instead of showing a message, so the workspace caller
                // receives the error.
                if (!AssetModule.AssetModule.ReadSWMMOutputTimeInfo(
                    m_sScenario, ref m_nStartTime, ref m_nTimeStep, ref totalStep, ref errorMessage))
                {
                    throw new InvalidOperationException(errorMessage);
                }

                // Integer seconds times step count, then to hours: 300 s × 288 steps = 86400 s,
                // giving 24.
                m_rMaxTime = m_nTimeStep * totalStep / 3600.0;
                await PopulateList(meshObjects).ConfigureAwait(true);
                WinControl.SelectComboItem(cmbParameter, parameter);
                WinControl.SelectComboItem(cmbCompareParameter, compareParameter);
                // PopulateList checks every item, so each one is reset to its earlier state by
                // mesh ID; a cell that was not in the old list comes back unchecked.
                for (int index = 0; index < lstAssets.Items.Count; index++)
                {
                    if (lstAssets.Items[index] is MeshListItem mesh)
                        lstAssets.SetItemChecked(index, checkedMeshIds.Contains(mesh.MeshID));
                }

                RestoreCheckedScenarios(checkedScenarios);
                RefreshChart(false, 0, 0);
                NotifyWorkspacePresentationChanged();
            }
            finally
            {
                m_bInit = false;
            }
        }

        void IGraphWorkspaceDocument.OnWorkspaceClosing()
        {
        }

        /// <summary>
        /// Snapshot for the workspace: copies the mesh list and records the parameters, compare
        /// mode, checked scenarios and chart options, but not the designer layout that
        /// btnSave_Click adds.
        /// </summary>
        public GraphInfo CaptureWorkspaceGraphInfo()
        {
            var graphInfo = new GraphInfo
            {
                GraphType = GraphType.Multiple2D,
                AssetId = string.Empty,
                MeshList = m_pMeshObjects?.ToList() ?? new List<MeshObject>(),
                Parameter = cmbParameter.Text,
                CompareParameter = cmbCompareParameter.Text,
                CompareScenario = optCompareScenario.Checked,
                Options = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions),
                Scenarios = GetCheckedScenarios()
            };
            return graphInfo;
        }

        private void NotifyWorkspacePresentationChanged()
            => WorkspacePresentationChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Shared start-up: takes saved-or-default graph options only when none were restored yet,
        /// reads the time label setting and active scenario, and starts in parameter-compare mode;
        /// returns false when there is no asset registry.
        /// </summary>
        private async Task<bool> InitControlAsync()
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;

            if (m_pGraphOptions == null)
                m_pGraphOptions = GraphOptionInfo.FromSavedOrDefaults(null, pAssetReginfo);
            m_nTimeLabelOption = m_pGraphOptions.TimeLabel.Value;

            m_sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario ?? "";
            optCompareParameter.Checked = true;
            return true;
        }

        /// <summary>
        /// Opens a saved graph: restores options and absolute-value mode, reads the active
        /// scenario's time info, rebuilds the list from the saved mesh list, then reapplies the
        /// saved parameters, compare mode and scenarios before drawing.
        /// </summary>
        public async Task<bool> InitAsync(GraphInfo pGraphInfo)
        {
            m_pGraphOptions = GraphOptionPersistence.Restore(
                pGraphInfo, AssetService.GetInstance().AssetRegInfo);
            m_bAbsoluteValue = m_pGraphOptions.AbsoluteValues.Value;
            int nTimeStep = ModelWrapper.GetActiveTimeStep();
            m_bInit = true;
            // Set from the active model here, then replaced by the value ReadSWMMOutputTimeInfo
            // returns below.
            m_nTimeStep = nTimeStep;

            if (!await InitControlAsync()) return false;

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null) return false;
            m_nFlowUnit = m_nFlowUnit = ModelWrapper.GetSWMMFlowUnit();

            long nTotalStep = 0;
            string sErroMessage = "";
            string sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;

            if (!AssetModule.AssetModule.ReadSWMMOutputTimeInfo(sScenario, ref m_nStartTime, ref m_nTimeStep, ref nTotalStep, ref sErroMessage))
            {
                ServiceModule.ShowMsg(sErroMessage, MessageCategory.Error);
                return false;
            }
            m_rMaxTime = m_nTimeStep * nTotalStep / 3600.0;

            // A saved graph must name at least one cell; otherwise the form is not shown and false
            // is returned.
            List<MeshObject> pAssetList = pGraphInfo.MeshList;
            if (pAssetList == null || pAssetList.Count < 1)
            {
                ServiceModule.ShowMsg("No assets selected in the multiple graph.", MessageCategory.Error);
                return false;
            }
            await PopulateList(pAssetList);
            WinControl.SelectComboItem(cmbParameter, pGraphInfo.Parameter);
            WinControl.SelectComboItem(cmbCompareParameter, pGraphInfo.CompareParameter);
            // m_bInit is still true here, so switching the radio button does not redraw; the
            // enabled states are set by hand two lines below instead.
            optCompareScenario.Checked = pGraphInfo.CompareScenario;
            RestoreCheckedScenarios(pGraphInfo.Scenarios);
            cmbCompareParameter.Enabled = optCompareParameter.Checked;
            treeScenario.Enabled = optCompareScenario.Checked;
            RefreshChart();
            m_bInit = false;
            Text = "2D Graph";
            NotifyWorkspacePresentationChanged();
            return true;
        }

        /// <summary>
        /// Opens a new graph from the cells currently selected on the Mesh layer; time info is read
        /// only when a model is loaded, otherwise the default 3600 s step and 24 h span stay in
        /// place.
        /// </summary>
        public async Task<bool> InitAsync()
        {
            m_bInit = true;
            if (!await InitControlAsync()) return false;

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo != null)
            {
                long nTotalStep = 0;
                string sErroMessage = "";
                string sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;

                if (!AssetModule.AssetModule.ReadSWMMOutputTimeInfo(sScenario, ref m_nStartTime, ref m_nTimeStep, ref nTotalStep, ref sErroMessage))
                {
                    ServiceModule.ShowMsg(sErroMessage, MessageCategory.Error);
                    return false;
                }
                m_rMaxTime = m_nTimeStep * nTotalStep / 3600.0;
            }
            m_nFlowUnit = ModelWrapper.GetSWMMFlowUnit();
            await PopulateList();

            // A new graph starts in parameter-compare mode, so only the compare combo is usable
            // and the scenario tree stays disabled.
            cmbCompareParameter.Enabled = true;
            treeScenario.Enabled = false;

            RefreshChart();
            Text = "2D Graph";
            m_bInit = false;
            NotifyWorkspacePresentationChanged();
            return true;
        }

        /// <summary>
        /// Turns one cell's time steps into chart points with X in hours from zero: a 900 s step
        /// gives 0.25 h per step, so step 4 lands at X = 1.0; with absolute mode on, each Y is its
        /// magnitude.
        /// </summary>
        private List<TSPoint> GetDatapoints(List<Dictionary<string, float>> m_pOutput, string sParameter, double nStartTime = 0, long nTimeStep = 3600)
        {
            // No parameter means no series; callers skip a null result.
            if (string.IsNullOrEmpty(sParameter))
                return null;

            try
            {
                List<TSPoint> datapts = new List<TSPoint>();
                double x0 = 0;
                double nTimeStepInHour = nTimeStep / 3600.0;
                if (m_pOutput != null && m_pOutput.Count > 0)
                {
                    for (int j = 0; j < m_pOutput.Count; j++)
                    {
                        // A step dictionary without this parameter throws here; the catch shows
                        // the message and the whole series is dropped.
                        float nValue = m_pOutput[j][sParameter];
                        if (m_bAbsoluteValue)
                        {
                            nValue = Math.Abs(nValue);
                        }
                        datapts.Add(new TSPoint() { X = x0 + j * nTimeStepInHour, Y = nValue });
                    }
                }
                return datapts;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Rebuilds every series from scratch; bSetRange applies rMax and rMin to the primary Y
        /// axis, otherwise the axis returns to automatic range.
        /// </summary>
        private void RefreshChart(bool bSetRange = false, double rMax = 0, double rMin = 0)
        {
            // Series are cleared before the early returns, so an empty list or missing output
            // leaves a blank chart rather than stale lines.
            chart.Series.Clear();
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            string sParameter = cmbParameter.Text;
            string sCompareParameter = cmbCompareParameter.Text;
            string sParameterUnit = SWMMModelInfo.GetMeshUnitLabel(m_nFlowUnit, sParameter);
            string sCompareParameterUnit = SWMMModelInfo.GetMeshUnitLabel(m_nFlowUnit, sCompareParameter);
            bool bCompareScenario = optCompareScenario.Checked;
            // A compare series is drawn only in parameter mode with a compare parameter chosen; it
            // gets its own axis only when its name differs from the main parameter, ignoring case.
            bool bUseCompareSeries = !bCompareScenario && !string.IsNullOrWhiteSpace(sCompareParameter);
            bool bUseSecondaryAxis = bUseCompareSeries && !string.Equals(sParameter, sCompareParameter, StringComparison.OrdinalIgnoreCase);

            if (lstAssets.Items.Count < 1) return;
            if (m_pOutputs == null || m_pOutputs.Count < 1) return;

            List<Series> pCompareSeries = new List<Series>();
            // Scenario mode draws every checked tree node, including the grayed current one;
            // parameter mode draws the active scenario alone.
            List<string> pScenarios = bCompareScenario ? GetCheckedScenarios() : new List<string> { m_sScenario };
            foreach (string sScenario in pScenarios)
            {
                // Loads and caches a scenario on first use without showing errors, so a scenario
                // with no 2D output simply adds no lines.
                Scenario2DOutput pScenarioOutput = GetScenarioOutput(sScenario, false);
                if (pScenarioOutput?.MeshOutputs == null) continue;
                for (int i = 0; i < lstAssets.Items.Count; i++)
                {
                    if (lstAssets.GetItemCheckState(i) != CheckState.Checked) continue;
                    if (!(lstAssets.Items[i] is MeshListItem pMeshItem)) continue;
                    // The list index doubles as the index into the scenario's outputs, which is
                    // why both are built in the same order.
                    if (i >= pScenarioOutput.MeshOutputs.Count) continue;
                    long nMeshID = pMeshItem.MeshID;
                    // The scenario may place this cell at a different mesh ID, so its own ID is
                    // shown in the label; -1 marks a cell that scenario lacks.
                    if (pScenarioOutput.MeshIDs != null && i < pScenarioOutput.MeshIDs.Count) nMeshID = pScenarioOutput.MeshIDs[i];
                    if (nMeshID < 0) continue;
                    string sMeshID = FormatLocationLabel(pMeshItem.LocationNumber, nMeshID);
                    List<Dictionary<string, float>> pOutput = pScenarioOutput.MeshOutputs[i];
                    if (pOutput == null) continue;
                    var pDatapoints = GetDatapoints(pOutput, sParameter, pScenarioOutput.StartTime, pScenarioOutput.TimeStep);
                    if (pDatapoints == null || pDatapoints.Count < 1)
                        continue;
                    // Names keep series distinct: scenario mode gives "Scenario - Loc. n (id)",
                    // parameter compare gives "Loc. n (id) - Parameter", otherwise just the
                    // location label.
                    string sSeriesName = bCompareScenario ? sScenario + " - " + sMeshID : (bUseCompareSeries ? sMeshID + " - " + sParameter : sMeshID);

                    var pSeries = new DevExpress.XtraCharts.Series(sSeriesName, ViewType.ScatterLine);
                    pSeries.DataSource = pDatapoints;
                    chart.Series.Add(pSeries);
                    pSeries.ArgumentScaleType = ScaleType.Numerical;
                    pSeries.ArgumentDataMember = "X";
                    pSeries.ValueScaleType = ScaleType.Numerical;
                    pSeries.ValueDataMembers.AddRange(new string[] { "Y" });
                    // Without a compare parameter each cell contributes one series and the default
                    // palette colours it.
                    if (!bUseCompareSeries) continue;

                    var pCompareDatapoints = GetDatapoints(pOutput, sCompareParameter, pScenarioOutput.StartTime, pScenarioOutput.TimeStep);
                    if (pCompareDatapoints == null || pCompareDatapoints.Count < 1) continue;
                    // With more than one cell, the main and compare lines of each cell share one
                    // random colour so pairs can be matched; the compare line is dashed.
                    if (lstAssets.Items.Count > 1) pSeries.View.Color = CyneTra.AssetModule.MappingTool.GetRandomColor();
                    var pCompareSeries_ = new Series(sMeshID + " - " + sCompareParameter, ViewType.ScatterLine);
                    pCompareSeries_.DataSource = pCompareDatapoints;
                    chart.Series.Add(pCompareSeries_);
                    pCompareSeries_.ArgumentScaleType = ScaleType.Numerical;
                    pCompareSeries_.ArgumentDataMember = "X";
                    pCompareSeries_.ValueScaleType = ScaleType.Numerical;
                    pCompareSeries_.ValueDataMembers.AddRange(new string[] { "Y" });
                    pCompareSeries_.View.Color = pSeries.View.Color;
                    ((LineSeriesView)pCompareSeries_.View).LineStyle.DashStyle = DashStyle.Dash;
                    // Kept so the compare series can be moved to the secondary axis once it
                    // exists.
                    pCompareSeries.Add(pCompareSeries_);
                }
            }

            if (chart.Series.Count < 1) return;

            XYDiagram pXYDiagram = (XYDiagram)chart.Diagram;

            pXYDiagram.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            pXYDiagram.AxisX.Title.Alignment = System.Drawing.StringAlignment.Center;
            // Decimal labels follow m_rMaxTime: up to 1/12 h is labelled in seconds, up to 1 h in
            // minutes, longer runs in hours; other label options use a plain "Time" title.
            if (m_nTimeLabelOption == TimeLabelOption.DecimalTime)
            {
                if (m_rMaxTime > 0 && m_rMaxTime <= 1 / 12.0)
                    pXYDiagram.AxisX.Title.Text = "Time (seconds)";
                else if (m_rMaxTime > 0 && m_rMaxTime <= 1)
                    pXYDiagram.AxisX.Title.Text = "Time (minutes)";
                else
                    pXYDiagram.AxisX.Title.Text = "Time (hours)";
            }
            else
                pXYDiagram.AxisX.Title.Text = "Time";
            pXYDiagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            pXYDiagram.AxisY.Title.Alignment = System.Drawing.StringAlignment.Center;
            pXYDiagram.AxisY.Title.Text = sParameter + (string.IsNullOrEmpty(sParameterUnit) ? "" : " (" + sParameterUnit + ")");
            pXYDiagram.AxisY.WholeRange.AlwaysShowZeroLevel = chkShowZero.Checked;
            // The secondary axis is removed on each redraw and only re-added when needed, so
            // switching the compare parameter off never leaves an empty axis.
            pXYDiagram.SecondaryAxesY.Clear();
            if (bUseSecondaryAxis)
            {
                var pCompareAxis = new SecondaryAxisY("CompareParameterY");
                pCompareAxis.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
                pCompareAxis.Title.Alignment = System.Drawing.StringAlignment.Center;
                pCompareAxis.Title.Text = sCompareParameter + (string.IsNullOrEmpty(sCompareParameterUnit) ? "" : " (" + sCompareParameterUnit + ")");
                pCompareAxis.WholeRange.AlwaysShowZeroLevel = chkShowZero.Checked;
                pXYDiagram.SecondaryAxesY.Add(pCompareAxis);
                foreach (Series pSeries in pCompareSeries)
                {
                    ((XYDiagramSeriesViewBase)pSeries.View).AxisY = pCompareAxis;
                }
            }

            pXYDiagram.EnableAxisXZooming = true;

            // Only the primary Y axis gets the explicit range; the secondary axis stays automatic.
            if (bSetRange)
            {
                pXYDiagram.AxisY.WholeRange.MaxValue = rMax;
                pXYDiagram.AxisY.WholeRange.MinValue = rMin;
            }
            else
            {
                pXYDiagram.AxisY.WholeRange.Auto = true;
            }
        }

        private void chartResults_CustomDrawSeriesPoint(object sender, CustomDrawSeriesPointEventArgs e)
        {

        }

        private void btnOptions_Click(object sender, EventArgs e)
        {
            GraphOptions();
        }

        /// <summary>
        /// Zooms the map to the selected cell by looking up its feature on the Mesh layer by
        /// MeshID; nothing happens without a positive ID, the layer, or a matching feature.
        /// </summary>
        private async void btnZoom_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 1) return;
            if (lstAssets.SelectedItem == null) return;
            if (!(lstAssets.SelectedItem is MeshListItem pMeshItem))
            {
                ServiceModule.ShowMsg("Mesh ID is empty.", MessageCategory.Error);
                return;
            }
            long nID = pMeshItem.MeshID;
            if (nID <= 0) return;

            FeatureLayer pFeatureLayer = GetMeshLayer();
            if (pFeatureLayer == null) return;

            Feature pFeature = await LayerWrapper.GetFeatureByID(pFeatureLayer, "MeshID", nID.ToString());
            if (pFeature == null) return;
            // Geometry work runs on ArcGIS Pro's QueuedTask, which the map API requires.
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                AssetModule.AssetModule.ZoomToGeometry(pFeature.GetShape());
            });
        }

        /// <summary>
        /// Refills the compare combo with every parameter except Status and the current main
        /// parameter, with a blank first entry meaning no comparison, and reselects the earlier
        /// choice when it still exists.
        /// </summary>
        private void ResetCompareCombo()
        {
            if (!(m_pOutputs != null && m_pOutputs.Count >= 1)) return;
            // The parameter names come from the first time step of the first cell, so an empty
            // first output leaves the combo unchanged.
            if (m_pOutputs[0].Count < 1) return;

            string sCompareParameter = cmbCompareParameter.Text;
            cmbCompareParameter.Items.Clear();
            cmbCompareParameter.Items.Add("");

            foreach (var item in m_pOutputs[0][0])
            {
                if (item.Key == "Status") continue;
                if (item.Key == cmbParameter.Text) continue;
                cmbCompareParameter.Items.Add(item.Key);
            }
            WinControl.SelectComboItem(cmbCompareParameter, sCompareParameter);
        }

        /// <summary>
        /// A new main parameter removes itself from the compare list before redrawing; this also
        /// runs during PopulateList because it sets SelectedIndex.
        /// </summary>
        private void cmbParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            ResetCompareCombo();
            RefreshChart();
            NotifyWorkspacePresentationChanged();
        }

        private void cmbCompareParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshChart();
            NotifyWorkspacePresentationChanged();
        }

        /// <summary>
        /// Switching radio buttons fires this for both the unchecked and the checked button, so the
        /// chart is redrawn twice per switch outside initialisation.
        /// </summary>
        private void CompareMode_CheckedChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            cmbCompareParameter.Enabled = optCompareParameter.Checked;
            treeScenario.Enabled = optCompareScenario.Checked;
            RefreshChart();
            NotifyWorkspacePresentationChanged();
        }

        /// <summary>
        /// Grayed nodes mark the current scenario; cancelling selection and check changes keeps it
        /// checked and drawn in scenario mode.
        /// </summary>
        private void treeScenario_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            if (SystemColors.GrayText == e.Node.ForeColor)
                e.Cancel = true;
        }

        private void treeScenario_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            if (SystemColors.GrayText == e.Node.ForeColor)
                e.Cancel = true;
        }

        /// <summary>
        /// Tree checks only redraw in scenario mode, since parameter mode ignores the tree.
        /// </summary>
        private void treeScenario_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (optCompareScenario.Checked && SystemColors.GrayText != e.Node.ForeColor)
            {
                RefreshChart();
                NotifyWorkspacePresentationChanged();
            }
        }

        private void chkAbsoluteValue_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart();
        }

        private void chkShowZero_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart();
        }

        /// <summary>
        /// Opens the options dialog with the chart's current settings; after OK the edited options
        /// are kept, and a change of absolute mode or time label forces a full redraw with the
        /// chosen Y range, while other changes only set the Y range.
        /// </summary>
        private void GraphOptions()
        {
            XYDiagram pXYDiagram = (XYDiagram)chart.Diagram;
            if (pXYDiagram == null) return;

            AssetRegInfo pReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pReginfo == null) return;

            TimeLabelOption nTimeLabelOption = m_nTimeLabelOption;

            var optionInfo = GraphOptionPersistence.Capture(
                chart, m_bAbsoluteValue, m_pGraphOptions);

            var frm = new frmAssetGraphOptions();
            if (!frm.Init(optionInfo, m_bAbsoluteValue, false)) return;
            frm.ShowDialog(this);
            if (!frm.m_bOK) return;

            // The options object passed to the dialog is copied so later dialogs start from these
            // values.
            m_pGraphOptions = optionInfo.Copy();
            if (m_bAbsoluteValue != frm.m_bAbsoluteValue || nTimeLabelOption != m_pGraphOptions.TimeLabel)
            {
                m_nTimeLabelOption = m_pGraphOptions.TimeLabel.Value;
                m_bAbsoluteValue = frm.m_bAbsoluteValue;
                RefreshChart(true, optionInfo.Max, optionInfo.Min);
            }
            else
            {
                pXYDiagram.AxisY.WholeRange.MaxValue = optionInfo.Max;
                pXYDiagram.AxisY.WholeRange.MinValue = optionInfo.Min;
            }
            // The X range is applied only when it is a real interval; equal or reversed values
            // leave the axis as is.
            if (optionInfo.MaxX > optionInfo.MinX)
            {
                pXYDiagram.AxisX.WholeRange.MaxValue = optionInfo.MaxX;
                pXYDiagram.AxisX.WholeRange.MinValue = optionInfo.MinX;
            }
        }

        private void chart_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Right) return;

            GraphOptions();
        }

        /// <summary>
        /// Sets a fixed Y range with no side margins, so the axis ends exactly at rMax and rMin.
        /// </summary>
        private void SetMaxMinRange(double rMax, double rMin)
        {
            XYDiagram pDiagram = (XYDiagram)(chart.Diagram);
            if (pDiagram == null) return;

            pDiagram.AxisY.WholeRange.MaxValue = rMax;
            pDiagram.AxisY.WholeRange.MinValue = rMin;
            pDiagram.AxisY.WholeRange.SideMarginsValue = 0.0;
        }

        /// <summary>
        /// Returns the first feature layer named "Mesh" anywhere in the active map, including
        /// inside group layers, or null when no map view is open.
        /// </summary>
        private FeatureLayer GetMeshLayer()
        {
            if (MapView.Active == null) return null;

            FeatureLayer pFeatureLayer = (from p in MapView.Active.Map.FindLayers("Mesh", true).OfType<FeatureLayer>()
                                          select p).FirstOrDefault();
            return pFeatureLayer;
        }

        /// <summary>
        /// Reads the selected features of the layer into mesh objects: ID from sIDField, Z from
        /// sZField and the shape's centroid as its centre; returns null without a layer definition
        /// and an empty list when nothing is selected or either field is missing.
        /// </summary>
        private async Task<List<MeshObject>> GetSelectionMeshObjectList(FeatureLayer pFeatureLayer, string sIDField, string sZField)
        {
            var pDef = await LayerWrapper.GetDefinition(pFeatureLayer);
            if (pDef == null) return null;
            List<MeshObject> result = new List<MeshObject>();
            // Selections and row cursors must be used on ArcGIS Pro's QueuedTask thread.
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                Selection pSelection = pFeatureLayer.GetSelection();
                if (pSelection == null || pSelection.GetCount() < 1) return;
                int nIDIndex = pDef.FindField(sIDField);
                if (nIDIndex < 0) return;
                int nZIndex = pDef.FindField(sZField);
                if (nZIndex < 0) return;
                RowCursor pRowCursor = pSelection.Search();
                if (pRowCursor == null) return;
                while (pRowCursor.MoveNext())
                {
                    // A row that fails to convert is skipped by the empty catch, so the rest of
                    // the selection still loads.
                    try
                    {
                        Feature pFeature = (Feature)pRowCursor.Current;
                        if (pFeature[nIDIndex] == null) continue;
                        string sMeshID = StringHandling.DBObj2Str(pFeature[nIDIndex]);
                        if (string.IsNullOrEmpty(sMeshID)) continue;
                        var pValue = pFeature[nZIndex];

                        var pMesh = new MeshObject();
                        pMesh.ID = StringHandling.Str2Int(sMeshID);
                        pMesh.Z = StringHandling.DBObj2Dbl(pValue);
                        MapPoint pPoint = GeometryEngine.Instance.Centroid(pFeature.GetShape());
                        if (pPoint != null)
                        {
                            pMesh.CentralX = pPoint.X;
                            pMesh.CentralY = pPoint.Y;
                        }
                        result.Add(pMesh);
                    }
                    catch { }
                }
            });
            return result;
        }

        /// <summary>
        /// Rebuilds the list for the given meshes, or for the current map selection when none are
        /// given, reading each cell's active-scenario output; also rebuilds the parameter combo and
        /// scenario tree and resets both caches.
        /// </summary>
        private async Task PopulateList(List<MeshObject> pAssetIDList = null)
        {
            lstAssets.Items.Clear();
            string sOutputFile = AssetService.GetInstance().GetModelOutputPath(m_sScenario, "");
            // On these early returns the list is already empty, so RefreshChart draws nothing.
            if (!System.IO.File.Exists(sOutputFile))
            {
                ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Error);
                return;
            }
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin is empty.", MessageCategory.Error);
                return;
            }
            m_pMeshObjects = null;
            if (pAssetIDList == null)
            {
                FeatureLayer pFeatureLayer = GetMeshLayer();
                string sIDField = "MeshID";

                // Z comes from the layer's Custom1 field; a missing layer or selection gives an
                // empty list rather than null.
                m_pMeshObjects = (pFeatureLayer == null ? null : await GetSelectionMeshObjectList(pFeatureLayer, sIDField, "Custom1")) ?? new List<MeshObject>();

            }
            else
            {
                m_pMeshObjects = pAssetIDList;
            }
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            m_pOutputs = new List<List<Dictionary<string, float>>>();
            string sErrMessage = "";
            int nCounter = 0;

            // Only cells whose output reads successfully get a list item, so location numbers and
            // m_pOutputs stay aligned; a failed cell shows its error and does not use up a number.
            foreach (var pMeshObj in m_pMeshObjects)
            {
                long nMeshIndex = pMeshObj.ID;
                if (nMeshIndex < 0) continue;
                List<Dictionary<string, float>> result = new List<Dictionary<string, float>>();
                double rMaxDepth = 0;

                if (!TwoDModelUtl.Read2DOutputTSData(nMeshIndex, pMeshObj.Z, ref rMaxDepth, ref result, ref sErrMessage,
                    pRegInfo.FlowPrecision, pRegInfo.OutputPrecision))
                {
                    ServiceModule.ShowMsg("Mesh " + nMeshIndex.ToString() + ": " + sErrMessage, MessageCategory.Error);
                    continue;
                }

                nCounter++;
                m_pOutputs.Add(result);
                lstAssets.Items.Add(new MeshListItem { LocationNumber = nCounter, MeshID = pMeshObj.ID });
                // The list was cleared above, so the new item's index is nCounter - 1; every
                // loaded cell starts checked.
                lstAssets.SetItemChecked(nCounter - 1, true);

                // At most 20 cells are kept, matching the 20 value columns the report can fill.
                if (nCounter >= 20) break;
            }
            m_pScenarioOutputs.Clear();
            // The active scenario's data is cached under its name so scenario comparisons reuse it
            // instead of reading it again.
            var currentScenarioOutput = new Scenario2DOutput
            {
                StartTime = m_nStartTime,
                TimeStep = m_nTimeStep,
                MeshOutputs = m_pOutputs,
                MeshIDs = lstAssets.Items.Cast<MeshListItem>().Select(p => p.MeshID).ToList()
            };
            m_pScenarioOutputs[m_sScenario] = currentScenarioOutput;
            // An empty active name is also stored as "Base", because GetScenarioOutput rejects
            // blank names and the tree's Base node is named "Base".
            if (string.IsNullOrWhiteSpace(m_sScenario)) m_pScenarioOutputs["Base"] = currentScenarioOutput;

            cmbParameter.Items.Clear();
            if (m_pOutputs.Count > 0 && m_pOutputs[0] != null && m_pOutputs[0].Count > 0)
            {
                // Parameter names are the keys of the first step of the first cell, minus Status;
                // setting index 0 triggers the parameter change handler and so a first redraw.
                foreach (var item in m_pOutputs[0][0])
                {
                    if (item.Key == "Status") continue;
                    cmbParameter.Items.Add(item.Key);
                }
            }
            if (cmbParameter.Items.Count > 0)
                cmbParameter.SelectedIndex = 0;

            string sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            treeScenario.Nodes.Clear();
            treeScenario.CheckBoxes = true;
            m_pScenario2DModels.Clear();

            var pList = AssetService.GetInstance().GetScenarioInfos();
            if (pList == null || pList.Count < 1) return;

            // Base counts as current when the active scenario is blank or named Base, ignoring
            // case; the current node is grayed and pre-checked.
            bool bBaseIsCurrent = string.IsNullOrEmpty(sScenario) || sScenario.Equals("Base", StringComparison.OrdinalIgnoreCase);

            var pBaseNode = new TreeNode { Name = "Base", Text = FormatScenarioNodeText("Base", GetScenario2DModelName("Base"), bBaseIsCurrent) };

            if (bBaseIsCurrent)
            {
                pBaseNode.ForeColor = SystemColors.GrayText;
                pBaseNode.Checked = true;
            }
            treeScenario.Nodes.Add(pBaseNode);

            // Only scenarios whose parent is Base start the tree; AddBranchNodes adds the deeper
            // levels.
            var pItemList = pList.Where(p => p.Parenent.ToUpper() == "BASE").ToList();

            if (pItemList.Count < 1) return;

            AddBranchNodes(pList, pItemList, pBaseNode, sScenario);
            treeScenario.ExpandAll();
        }

        /// <summary>
        /// Adds each scenario under its parent node and recurses into scenarios whose parent name
        /// matches, ignoring case; unnamed scenarios are skipped with their branches, and the
        /// active one is grayed and checked.
        /// </summary>
        private void AddBranchNodes(List<ScenarioInfo> pAllScenarios, List<ScenarioInfo> pList, TreeNode pParentNode, string sActiveScenario)
        {
            foreach (var pScenario in pList)
            {
                string sName = pScenario.Name;
                if (string.IsNullOrEmpty(sName)) continue;
                bool bIsCurrent = !string.IsNullOrEmpty(sActiveScenario) && sName.Equals(sActiveScenario, StringComparison.OrdinalIgnoreCase);
                var pScenarioNode = new TreeNode { Name = sName, Text = FormatScenarioNodeText(sName, GetScenario2DModelName(sName), bIsCurrent) };
                if (bIsCurrent)
                {
                    pScenarioNode.ForeColor = SystemColors.GrayText;
                    pScenarioNode.Checked = true;
                }
                pParentNode.Nodes.Add(pScenarioNode);
                var pChildList = pAllScenarios.Where(p => p.Parenent.ToUpper() == sName.ToUpper()).ToList();
                if (pChildList == null || pChildList.Count < 1) continue;
                AddBranchNodes(pAllScenarios, pChildList, pScenarioNode, sActiveScenario);
            }
        }

        /// <summary>
        /// Returns the scenario's 2D model name, asking once and caching the answer; the active
        /// scenario (or Base when none is active) uses the loaded model's name, others are looked
        /// up through AssetService, and any error caches an empty name.
        /// </summary>
        private string GetScenario2DModelName(string sScenario)
        {
            if (string.IsNullOrWhiteSpace(sScenario)) return "";
            if (m_pScenario2DModels.TryGetValue(sScenario, out string sCachedName)) return sCachedName;

            string sTwoDModel = "";
            try
            {
                sTwoDModel = sScenario.Equals(m_sScenario, StringComparison.OrdinalIgnoreCase) ||
                    (string.IsNullOrWhiteSpace(m_sScenario) && sScenario.Equals("Base", StringComparison.OrdinalIgnoreCase))
                    ? ModelService.GetInstance().SWMMModelInfo?.TwoDModel ?? ""
                    : AssetService.GetInstance().GetScenario2DModelName(sScenario);
            }
            catch
            {
                sTwoDModel = "";
            }
            m_pScenario2DModels[sScenario] = sTwoDModel;
            return sTwoDModel;
        }

        /// <summary>
        /// Walks the tree depth first, yielding each node before its children.
        /// </summary>
        private IEnumerable<TreeNode> GetAllScenarioNodes(TreeNodeCollection pNodes)
        {
            foreach (TreeNode pNode in pNodes)
            {
                yield return pNode;
                foreach (TreeNode pChild in GetAllScenarioNodes(pNode.Nodes)) yield return pChild;
            }
        }

        /// <summary>
        /// Names of every checked node, the grayed current one included, without blanks and with
        /// case-insensitive duplicates removed.
        /// </summary>
        private List<string> GetCheckedScenarios()
        {
            return GetAllScenarioNodes(treeScenario.Nodes)
                .Where(p => p.Checked && !string.IsNullOrWhiteSpace(p.Name))
                .Select(p => p.Name)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Checks exactly the named scenarios, ignoring case; grayed nodes are skipped so the
        /// current scenario stays checked, and a null set leaves the tree untouched.
        /// </summary>
        private void RestoreCheckedScenarios(IEnumerable<string> pScenarios)
        {
            if (pScenarios == null) return;
            var pScenarioSet = new HashSet<string>(pScenarios, StringComparer.OrdinalIgnoreCase);
            foreach (TreeNode pNode in GetAllScenarioNodes(treeScenario.Nodes))
            {
                if (pNode.ForeColor == SystemColors.GrayText) continue;
                pNode.Checked = pScenarioSet.Contains(pNode.Name);
            }
        }

        /// <summary>
        /// Returns the cached output of a scenario, or reads it for the current cell list: the
        /// scenario needs a 2D output file and readable time info, then each cell is looked up in
        /// that scenario's 2D model by copying the cell and letting PopulateMeshIDs work on the
        /// copy.
        /// </summary>
        private Scenario2DOutput GetScenarioOutput(string sScenario, bool bShowError)
        {
            if (string.IsNullOrWhiteSpace(sScenario)) return null;
            if (m_pScenarioOutputs.TryGetValue(sScenario, out Scenario2DOutput pCachedOutput)) return pCachedOutput;

            // The scenario's 2D results live beside its model output path with "2D" appended.
            string sOutputFile = AssetService.GetInstance().GetModelOutputPath(sScenario, "") + "2D";
            if (!System.IO.File.Exists(sOutputFile))
            {
                if (bShowError) ServiceModule.ShowMsg("Could not find 2D output for scenario " + sScenario + ".", MessageCategory.Error);
                return null;
            }

            double nStartTime = 0;
            long nTimeStep = 3600;
            long nTotalStep = 0;
            string sErrMessage = "";
            if (!AssetModule.AssetModule.ReadSWMMOutputTimeInfo(sScenario, ref nStartTime, ref nTimeStep, ref nTotalStep, ref sErrMessage))
            {
                if (bShowError) ServiceModule.ShowMsg(sErrMessage, MessageCategory.Error);
                return null;
            }

            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;
            string sTwoDModelName = GetScenario2DModelName(sScenario);
            var pMeshList = new List<MeshObject>();
            // One entry per list item in list order, null when an item has no matching cell, so
            // the resulting MeshOutputs stay index-aligned with the list.
            foreach (var item in lstAssets.Items)
            {
                var pMeshItem = item as MeshListItem;
                var pMeshObject = pMeshItem == null ? null : m_pMeshObjects?.FirstOrDefault(p => p.ID == pMeshItem.MeshID);
                // New objects are built so any change PopulateMeshIDs makes stays out of
                // m_pMeshObjects.
                pMeshList.Add(pMeshObject == null ? null : new MeshObject
                {
                    ID = pMeshObject.ID,
                    Z = pMeshObject.Z,
                    CentralX = pMeshObject.CentralX,
                    CentralY = pMeshObject.CentralY
                });
            }
            if (!string.IsNullOrWhiteSpace(sTwoDModelName)) TwoDModelUtl.PopulateMeshIDs(pMeshList, sTwoDModelName);

            var pOutputs = new List<List<Dictionary<string, float>>>();
            var pMeshIDs = new List<long>();
            for (int i = 0; i < pMeshList.Count; i++)
            {
                MeshObject pMesh = pMeshList[i];
                // Without a 2D model name every cell gets -1, so the scenario contributes no lines
                // but is still cached.
                long nMeshID = string.IsNullOrWhiteSpace(sTwoDModelName) ? -1 : (pMesh?.ID ?? -1);
                pMeshIDs.Add(nMeshID);
                if (pMesh == null || nMeshID < 0)
                {
                    pOutputs.Add(null);
                    continue;
                }
                var pOutput = new List<Dictionary<string, float>>();
                double rMaxDepth = 0;
                sErrMessage = "";
                if (!TwoDModelUtl.Read2DOutputTSData(sScenario, nMeshID, pMesh.Z, ref rMaxDepth, ref pOutput, ref sErrMessage,
                    pRegInfo.FlowPrecision, pRegInfo.OutputPrecision))
                {
                    pOutputs.Add(null);
                    if (bShowError) ServiceModule.ShowMsg(sScenario + " - Mesh " + nMeshID.ToString() + ": " + sErrMessage, MessageCategory.Error);
                    continue;
                }
                pOutputs.Add(pOutput);
            }

            // Partial results are cached as well, so a failed cell is not read again until
            // PopulateList clears the cache.
            var output = new Scenario2DOutput { StartTime = nStartTime, TimeStep = nTimeStep, MeshOutputs = pOutputs, MeshIDs = pMeshIDs };
            m_pScenarioOutputs[sScenario] = output;
            return output;
        }

        /// <summary>
        /// ItemCheck fires before the new check state is stored, so the redraw is queued with
        /// BeginInvoke to run after the change is applied.
        /// </summary>
        private void lstAssets_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (m_bInit) return;
            BeginInvoke((MethodInvoker)(() =>
            {
                RefreshChart();
                NotifyWorkspacePresentationChanged();
            }));
        }

        /// <summary>
        /// Flashes the selected cell's feature on the map, found on the Mesh layer by its MeshID;
        /// items without a positive ID are ignored.
        /// </summary>
        private async void lstAssets_SelectedIndexChanged(object sender, EventArgs e)
        {

            if (lstAssets.Items.Count < 1) return;
            if (lstAssets.SelectedItem == null) return;
            if (!(lstAssets.SelectedItem is MeshListItem pMeshItem))
                return;
            long nID = pMeshItem.MeshID;
            if (nID <= 0) return;

            FeatureLayer pFeatureLayer = GetMeshLayer();
            if (pFeatureLayer == null) return;
            var pFeature = await LayerWrapper.GetFeatureByID(pFeatureLayer, "MeshID", nID.ToString());
            if (pFeature == null) return;
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                MapView.Active.FlashFeature(pFeatureLayer, pFeature.GetObjectID());
            });
        }

        /// <summary>
        /// Builds a table with one row per time step and one column per checked cell for the
        /// current parameter, then shows it in the report form.
        /// </summary>
        private void btnReport_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 1) return;
            string sParameter = cmbParameter.Text;
            if (string.IsNullOrEmpty(sParameter)) return;
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null) return;
            try
            {
                List<TSDataInfo> pList = new List<TSDataInfo>();
                if (m_pOutputs == null || m_pOutputs.Count < 1) return;
                if (m_pOutputs[0] == null || m_pOutputs[0].Count < 1) return;
                // Step count comes from the first cell; a cell with fewer steps would throw inside
                // the loop, and the catch shows that error instead of the report.
                int nTotalStep = m_pOutputs[0].Count;
                double rStepInDay = m_nTimeStep / 86400.0;
                string sTime = "";
                for (int t = 0; t < nTotalStep; t++)
                {
                    // Row times start one step after the start: with a 3600 s step, rStepInDay is
                    // 1/24, so row 0 is start + 1/24 day.
                    double rDate = m_nStartTime + rStepInDay * (t + 1);
                    sTime = SWMMModelInfo.GetSWMMTime(rDate);
                    var pValue = new TSDataInfo();

                    pValue.ID = sTime;
                    int nCounter = 0;
                    for (int i = 0; i < lstAssets.Items.Count; i++)
                    {
                        if (lstAssets.GetItemCheckState(i) != CheckState.Checked)
                            continue;
                        string sAssetID = lstAssets.Items[i].ToString();
                        if (string.IsNullOrEmpty(sAssetID)) continue;

                        var pAssetOutput = m_pOutputs[i];
                        if (pAssetOutput == null) continue;

                        // The counter skips unchecked items and missing outputs, so the first
                        // checked cell fills Field1, the second Field2 and so on up to Field20.
                        nCounter++;
                        if (nCounter == 1) pValue.Field1 = pAssetOutput[t][sParameter];
                        else if (nCounter == 2) pValue.Field2 = pAssetOutput[t][sParameter];
                        else if (nCounter == 3) pValue.Field3 = pAssetOutput[t][sParameter];
                        else if (nCounter == 4) pValue.Field4 = pAssetOutput[t][sParameter];
                        else if (nCounter == 5) pValue.Field5 = pAssetOutput[t][sParameter];
                        else if (nCounter == 6) pValue.Field6 = pAssetOutput[t][sParameter];
                        else if (nCounter == 7) pValue.Field7 = pAssetOutput[t][sParameter];
                        else if (nCounter == 8) pValue.Field8 = pAssetOutput[t][sParameter];
                        else if (nCounter == 9) pValue.Field9 = pAssetOutput[t][sParameter];
                        else if (nCounter == 10) pValue.Field10 = pAssetOutput[t][sParameter];
                        else if (nCounter == 11) pValue.Field11 = pAssetOutput[t][sParameter];
                        else if (nCounter == 12) pValue.Field12 = pAssetOutput[t][sParameter];
                        else if (nCounter == 13) pValue.Field13 = pAssetOutput[t][sParameter];
                        else if (nCounter == 14) pValue.Field14 = pAssetOutput[t][sParameter];
                        else if (nCounter == 15) pValue.Field15 = pAssetOutput[t][sParameter];
                        else if (nCounter == 16) pValue.Field16 = pAssetOutput[t][sParameter];
                        else if (nCounter == 17) pValue.Field17 = pAssetOutput[t][sParameter];
                        else if (nCounter == 18) pValue.Field18 = pAssetOutput[t][sParameter];
                        else if (nCounter == 19) pValue.Field19 = pAssetOutput[t][sParameter];
                        else if (nCounter == 20) pValue.Field20 = pAssetOutput[t][sParameter];
                    }
                    pList.Add(pValue);
                }

                string sUnit = SWMMModelInfo.GetMeshUnitLabel(m_nFlowUnit, cmbParameter.Text);
                // Slot 0 is the time column and slots 1 to 20 the cell columns, all hidden until
                // used.
                var pFieldDisplay = new FieldDisplayInfo[21];
                int nCounter1 = 0;
                for (int i = 0; i < 21; i++)
                {
                    pFieldDisplay[i] = new FieldDisplayInfo();
                    pFieldDisplay[i].Visible = false;
                }
                pFieldDisplay[0].Visible = true;
                pFieldDisplay[0].Caption = "Time";

                // Uses the same filters as the row loop so each visible caption matches the field
                // its values went into.
                for (int kvp = 0; kvp < lstAssets.Items.Count; kvp++)
                {
                    if (lstAssets.GetItemCheckState(kvp) != CheckState.Checked)
                        continue;
                    string sID = lstAssets.Items[kvp].ToString();
                    if (string.IsNullOrEmpty(sID)) continue;

                    var pOutput = m_pOutputs[kvp];
                    if (pOutput == null) continue;

                    ++nCounter1;
                    pFieldDisplay[nCounter1].Visible = true;
                    pFieldDisplay[nCounter1].Caption = sID + (string.IsNullOrEmpty(sUnit) ? "" : " (" + sUnit + ")");
                }

                var frm = new frmGraphDataReport();

                if (!frm.Init("Report - Time Series - " + sParameter, pList, pFieldDisplay)) return;
                frm.ShowDialog();

            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }

        /// <summary>
        /// Saves the graph under a name the user gives; an existing saved graph with the same name,
        /// ignoring case, is replaced, otherwise it is added, and the document window list is
        /// updated only when the database save succeeds.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items == null || lstAssets.Items.Count < 1) return;
            if (m_pMeshObjects == null || m_pMeshObjects.Count < 1) return;
            var pGraphInfo = new GraphInfo
            {
                GraphType = GraphType.Multiple2D,
                AssetId = "",
                MeshList = m_pMeshObjects,
                Parameter = cmbParameter.Text,
                CompareParameter = cmbCompareParameter.Text,
                CompareScenario = optCompareScenario.Checked,
                Scenarios = GetCheckedScenarios(),
                Options = GraphOptionPersistence.Capture(
                    chart, m_bAbsoluteValue, m_pGraphOptions),
                ChartLayout = ChartDesignerLayoutManager.CaptureLayout(chart)
            };
            var frm = new frmCreateSavedGraph();
            if (frm.Init(pGraphInfo))
            {
                frm.ShowDialog();
                if (!frm.m_bOK) return;
                if (string.IsNullOrEmpty(pGraphInfo.Name)) return;
                var pList = AssetService.GetInstance().GetGraphInfos();
                if (pList == null) pList = new List<GraphInfo>();
                // FindIndex returns -1 when no saved graph has this name, which makes this an add.
                int i = pList.FindIndex(p => p.Name.ToUpper() == pGraphInfo.Name.ToUpper());

                bool blnNew = true;
                if (i >= 0)
                {
                    pList[i] = pGraphInfo;
                    blnNew = false;
                }
                else
                {
                    pList.Add(pGraphInfo);
                }
                if (AssetService.GetInstance().SaveGraphInfoToDB(pList))
                {
                    if (DocWinData.Instance != null)
                    {
                        if (blnNew)
                            DocWinData.Instance.AddGraphItem(pGraphInfo);
                        else
                            DocWinData.Instance.UpdateGraphItems();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the chart designer when a legend entry for a series is clicked; 3D diagrams and
        /// clicks elsewhere are ignored.
        /// </summary>
        private void chart_MouseClick(object sender, MouseEventArgs e)
        {
            if (chart.Diagram == null) return;
            if (chart.Diagram.GetType() == typeof(XYDiagram3D)) return;
            ChartHitInfo pHitInfo = chart.CalcHitInfo(e.X, e.Y);
            if (pHitInfo == null) return;
            if (!pHitInfo.InLegend) return;
            var pSeries = pHitInfo.Series;
            if (pSeries == null) return;
            ChartDesignerLayoutManager.ShowDesigner(chart);
        }

        private void btnDesigner_Click(object sender, EventArgs e)
        {
            ChartDesignerLayoutManager.ShowDesigner(chart);
        }

        /// <summary>
        /// Reports the current parameter for every cell on the Mesh layer, not just the listed
        /// ones, reading each cell's output at two-decimal output precision into a table with one
        /// column per mesh ID.
        /// </summary>
        private async void ShowAllAssetReport()
        {
            string sParameter = cmbParameter.Text;
            if (string.IsNullOrEmpty(sParameter)) return;
            string sOutputFile = AssetService.GetInstance().GetModelOutputPath(m_sScenario, "");
            if (!System.IO.File.Exists(sOutputFile))
            {
                ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Error);
                return;
            }
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin is empty.", MessageCategory.Error);
                return;
            }

            var pFeatureLayer = GetMeshLayer();
            string sIDField = "MeshID";
            // Each pair is a mesh ID with its Custom1 value, used as the cell's Z.
            var pMeshList = await LayerWrapper.GetFieldValuePairs(pFeatureLayer, sIDField, "Custom1");
            if (pMeshList == null || pMeshList.Count < 1) return;

            var pSelectionFilter = new List<MeshObject>();
            foreach (var item in pMeshList)
            {
                pSelectionFilter.Add(new MeshObject
                {
                    ID = StringHandling.Str2Int(item.Key),
                    Z = StringHandling.DBObj2Dbl(item.Value)
                });
            }
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
            {
                return;
            }
            string sErrMessage = "";

            var pOutputs = new Dictionary<string, List<Dictionary<string, float>>>();
            foreach (var pMeshObj in pSelectionFilter)
            {
                long nMeshIndex = pMeshObj.ID;
                if (nMeshIndex < 0) continue;
                List<Dictionary<string, float>> result = new List<Dictionary<string, float>>();
                double rMaxDepth = 0;

                if (!TwoDModelUtl.Read2DOutputTSData(nMeshIndex, pMeshObj.Z, ref rMaxDepth, ref result, ref sErrMessage,
                    pRegInfo.FlowPrecision, 2))
                {
                    ServiceModule.ShowMsg("Mesh " + nMeshIndex.ToString() + ": " + sErrMessage, MessageCategory.Error);
                    continue;
                }

                string sAssetID = pMeshObj.ID.ToString();
                if (string.IsNullOrEmpty(sAssetID)) continue;
                // Keyed by mesh ID text, so a repeated ID keeps only the last output read.
                pOutputs[sAssetID] = result;
            }
            if (pOutputs.Count < 1) return;
            string sUnit = SWMMModelInfo.GetUnitLabel(m_nFlowUnit, cmbParameter.Text);
            var pDataTable = new DataTable();
            pDataTable.Columns.Add("Time", typeof(string));
            for (int i = 0; i < pOutputs.Count; i++)
            {
                string sID = pOutputs.ElementAt(i).Key;
                if (string.IsNullOrEmpty(sID)) continue;
                pDataTable.Columns.Add(sID, typeof(float));
            }
            try
            {
                // Step count comes from the first cell; shorter outputs throw in the row loop, and
                // the catch reports the error.
                int nTotalStep = pOutputs.First().Value.Count;
                double rStepInDay = m_nTimeStep / 86400.0;
                string sTime = "";
                for (int t = 0; t < nTotalStep; t++)
                {
                    double rDate = m_nStartTime + rStepInDay * (t + 1);
                    sTime = SWMMModelInfo.GetSWMMTime(rDate);
                    DataRow pDataRow = pDataTable.NewRow();

                    pDataRow["Time"] = sTime;
                    for (int i = 0; i < pOutputs.Count; i++)
                    {
                        string sID = pOutputs.ElementAt(i).Key;
                        if (string.IsNullOrEmpty(sID)) continue;
                        var pOutput = pOutputs.ElementAt(i).Value;
                        if (pOutput == null) continue;

                        pDataRow[sID] = pOutput[t][sParameter];
                    }
                    pDataTable.Rows.Add(pDataRow);
                }
                var frm = new frmGraphDataReport();
                if (!frm.Init("Report - Time Series - " + sParameter + (string.IsNullOrEmpty(sUnit) ? "" : " (" + sUnit + ")"), pDataTable)) return;
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }

        private void mnuReportSelected_Click(object sender, EventArgs e)
        {
            ShowAllAssetReport();
        }

        /// <summary>
        /// Rewrites X labels from the hour values on the axis: date and 24-hour options convert
        /// hours to days from the start time, while decimal labels become seconds or minutes for
        /// short runs, e.g. with m_rMaxTime 0.05 an axis value of 0.025 shows 90.
        /// </summary>
        private void chart_CustomDrawAxisLabel(object sender, CustomDrawAxisLabelEventArgs e)
        {
            AxisBase pAxis = e.Item.Axis;
            if (!(pAxis is AxisX)) return;

            double dblValue = (double)e.Item.AxisValue;
            if (m_nTimeLabelOption == TimeLabelOption.DateTime)
                e.Item.Text = SWMMModelInfo.GetSWMMTime(m_nStartTime + (dblValue / 24.0));
            else if (m_nTimeLabelOption == TimeLabelOption.Time24h)
                e.Item.Text = SWMMModelInfo.GetSWMM24HrTime(m_nStartTime + (dblValue / 24.0));
            else if (m_rMaxTime > 0)
            {
                if (m_rMaxTime <= 1 / 12.0)
                {
                    double nVal = Math.Round(dblValue * 3600);
                    e.Item.Text = nVal.ToString();
                }
                else if (m_rMaxTime <= 1)
                {
                    double nVal = Math.Round(dblValue * 60);
                    e.Item.Text = nVal.ToString();
                }
            }
        }

        /// <summary>
        /// Replaces the listed cells with the current map selection, keeping the chosen parameters
        /// and checked scenarios; the button is disabled and m_bInit raised until the rebuild
        /// finishes, which also blocks a second click.
        /// </summary>
        private async void btnRefreshSelection_Click(object sender, EventArgs e)
        {
            if (m_bInit) return;

            FeatureLayer meshLayer = GetMeshLayer();
            if (meshLayer == null)
            {
                ServiceModule.ShowMsg("Could not locate mesh layer.", MessageCategory.Error);
                return;
            }

            btnRefreshSelection.Enabled = false;
            try
            {
                // The selection is read before anything changes, so an empty selection leaves the
                // current graph as it was.
                var selectedMeshes = await GetSelectionMeshObjectList(meshLayer, "MeshID", "Custom1");
                if (selectedMeshes == null || selectedMeshes.Count < 1)
                {
                    ServiceModule.ShowMsg("Please select some mesh cells to show 2D multiple graphs.", MessageCategory.Error);
                    return;
                }

                string parameter = cmbParameter.Text;
                string compareParameter = cmbCompareParameter.Text;
                var checkedScenarios = GetCheckedScenarios();
                m_bInit = true;
                await PopulateList(selectedMeshes);
                WinControl.SelectComboItem(cmbParameter, parameter);
                WinControl.SelectComboItem(cmbCompareParameter, compareParameter);
                RestoreCheckedScenarios(checkedScenarios);
                cmbCompareParameter.Enabled = optCompareParameter.Checked;
                treeScenario.Enabled = optCompareScenario.Checked;
                RefreshChart();
                NotifyWorkspacePresentationChanged();
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
            finally
            {
                m_bInit = false;
                btnRefreshSelection.Enabled = true;
            }
        }

        private IContainer components = null;

        /// <summary>
        /// Releases designer-created components before the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the toolbar, the left panel with parameter, cell list, compare options and
        /// scenario tree, and the chart, wiring their handlers; the zero-level check box is created
        /// hidden.
        /// </summary>
        private void InitializeComponent()
        {
        	System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAsset2DGraphMultiple));
        	this.toolStrip1 = new ClickThroughToolStrip();
        	this.btnRefreshSelection = new System.Windows.Forms.ToolStripButton();
        	this.btnZoom = new System.Windows.Forms.ToolStripButton();
        	this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
        	this.btnSave = new System.Windows.Forms.ToolStripButton();
        	this.btnReport = new System.Windows.Forms.ToolStripSplitButton();
        	this.mnuReportSelected = new System.Windows.Forms.ToolStripMenuItem();
        	this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
        	this.btnOptions = new System.Windows.Forms.ToolStripButton();
        	this.btnDesigner = new System.Windows.Forms.ToolStripButton();
        	this.panel1 = new System.Windows.Forms.Panel();
        	this.panel2 = new System.Windows.Forms.Panel();
        	this.panel4 = new System.Windows.Forms.Panel();
        	this.treeScenario = new System.Windows.Forms.TreeView();
        	this.panel5 = new System.Windows.Forms.Panel();
        	this.optCompareScenario = new System.Windows.Forms.RadioButton();
        	this.optCompareParameter = new System.Windows.Forms.RadioButton();
        	this.cmbCompareParameter = new System.Windows.Forms.ComboBox();
        	this.lstAssets = new System.Windows.Forms.CheckedListBox();
        	this.panel3 = new System.Windows.Forms.Panel();
        	this.label2 = new System.Windows.Forms.Label();
        	this.cmbParameter = new System.Windows.Forms.ComboBox();
        	this.label1 = new System.Windows.Forms.Label();
        	this.chkShowZero = new System.Windows.Forms.CheckBox();
        	this.chart = new ChartControl();
        	this.toolStrip1.SuspendLayout();
        	this.panel1.SuspendLayout();
        	this.panel2.SuspendLayout();
        	this.panel4.SuspendLayout();
        	this.panel5.SuspendLayout();
        	this.panel3.SuspendLayout();
        	((System.ComponentModel.ISupportInitialize)(this.chart)).BeginInit();
        	this.SuspendLayout();
        	//
        	// toolStrip1
        	//
        	this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
        	this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.btnRefreshSelection,
			this.btnZoom,
			this.toolStripSeparator2,
			this.btnSave,
			this.btnReport,
			this.toolStripSeparator1,
			this.btnOptions,
			this.btnDesigner});
        	this.toolStrip1.Location = new System.Drawing.Point(9, 0);
        	this.toolStrip1.Name = "toolStrip1";
        	this.toolStrip1.Size = new System.Drawing.Size(927, 27);
        	this.toolStrip1.TabIndex = 20;
        	this.toolStrip1.Text = "toolStrip1";
        	//
        	// btnRefreshSelection
        	//
        	this.btnRefreshSelection.Image = ((System.Drawing.Image)(resources.GetObject("btnRefreshSelection.Image")));
        	this.btnRefreshSelection.ImageTransparentColor = System.Drawing.Color.Magenta;
        	this.btnRefreshSelection.Name = "btnRefreshSelection";
        	this.btnRefreshSelection.Size = new System.Drawing.Size(121, 24);
        	this.btnRefreshSelection.Text = "Refresh Selection";
        	this.btnRefreshSelection.ToolTipText = "Update Selection";
        	this.btnRefreshSelection.Click += new System.EventHandler(this.btnRefreshSelection_Click);
        	//
        	// btnZoom
        	//
        	this.btnZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        	this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
        	this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
        	this.btnZoom.Name = "btnZoom";
        	this.btnZoom.Size = new System.Drawing.Size(24, 24);
        	this.btnZoom.Text = "Zoom";
        	this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);
        	//
        	// toolStripSeparator2
        	//
        	this.toolStripSeparator2.Name = "toolStripSeparator2";
        	this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
        	//
        	// btnSave
        	//
        	this.btnSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        	this.btnSave.Image = ((System.Drawing.Image)(resources.GetObject("btnSave.Image")));
        	this.btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
        	this.btnSave.Name = "btnSave";
        	this.btnSave.Size = new System.Drawing.Size(24, 24);
        	this.btnSave.Text = "Save";
        	this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
        	//
        	// btnReport
        	//
        	this.btnReport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuReportSelected});
        	this.btnReport.Image = ((System.Drawing.Image)(resources.GetObject("btnReport.Image")));
        	this.btnReport.ImageTransparentColor = System.Drawing.Color.Magenta;
        	this.btnReport.Name = "btnReport";
        	this.btnReport.Size = new System.Drawing.Size(78, 24);
        	this.btnReport.Text = "Report";
        	this.btnReport.ButtonClick += new System.EventHandler(this.btnReport_Click);
        	//
        	// mnuReportSelected
        	//
        	this.mnuReportSelected.Name = "mnuReportSelected";
        	this.mnuReportSelected.Size = new System.Drawing.Size(217, 22);
        	this.mnuReportSelected.Text = "Report (All Selected Assets)";
        	this.mnuReportSelected.Click += new System.EventHandler(this.mnuReportSelected_Click);
        	//
        	// toolStripSeparator1
        	//
        	this.toolStripSeparator1.Name = "toolStripSeparator1";
        	this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
        	//
        	// btnOptions
        	//
        	this.btnOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnOptions.Image")));
        	this.btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
        	this.btnOptions.Name = "btnOptions";
        	this.btnOptions.Size = new System.Drawing.Size(73, 24);
        	this.btnOptions.Text = "Options";
        	this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
        	//
        	// btnDesigner
        	//
        	this.btnDesigner.Image = ((System.Drawing.Image)(resources.GetObject("btnDesigner.Image")));
        	this.btnDesigner.ImageTransparentColor = System.Drawing.Color.Magenta;
        	this.btnDesigner.Name = "btnDesigner";
        	this.btnDesigner.Size = new System.Drawing.Size(77, 24);
        	this.btnDesigner.Text = "Designer";
        	this.btnDesigner.ToolTipText = "Change graph style";
        	this.btnDesigner.Click += new System.EventHandler(this.btnDesigner_Click);
        	//
        	// panel1
        	//
        	this.panel1.Controls.Add(this.panel2);
        	this.panel1.Controls.Add(this.panel3);
        	this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
        	this.panel1.Location = new System.Drawing.Point(9, 27);
        	this.panel1.Name = "panel1";
        	this.panel1.Size = new System.Drawing.Size(210, 394);
        	this.panel1.TabIndex = 21;
        	//
        	// panel2
        	//
        	this.panel2.Controls.Add(this.panel4);
        	this.panel2.Controls.Add(this.lstAssets);
        	this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
        	this.panel2.Location = new System.Drawing.Point(0, 52);
        	this.panel2.Name = "panel2";
        	this.panel2.Padding = new System.Windows.Forms.Padding(9, 4, 9, 0);
        	this.panel2.Size = new System.Drawing.Size(210, 342);
        	this.panel2.TabIndex = 5;
        	//
        	// panel4
        	//
        	this.panel4.Controls.Add(this.treeScenario);
        	this.panel4.Controls.Add(this.panel5);
        	this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
        	this.panel4.Location = new System.Drawing.Point(9, 80);
        	this.panel4.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
        	this.panel4.Name = "panel4";
        	this.panel4.Size = new System.Drawing.Size(192, 262);
        	this.panel4.TabIndex = 3;
        	//
        	// treeScenario
        	//
        	this.treeScenario.Dock = System.Windows.Forms.DockStyle.Fill;
        	this.treeScenario.Location = new System.Drawing.Point(0, 82);
        	this.treeScenario.Name = "treeScenario";
        	this.treeScenario.Size = new System.Drawing.Size(192, 180);
        	this.treeScenario.TabIndex = 0;
        	//
        	// panel5
        	//
        	this.panel5.Controls.Add(this.optCompareScenario);
        	this.panel5.Controls.Add(this.optCompareParameter);
        	this.panel5.Controls.Add(this.cmbCompareParameter);
        	this.panel5.Dock = System.Windows.Forms.DockStyle.Top;
        	this.panel5.Location = new System.Drawing.Point(0, 0);
        	this.panel5.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
        	this.panel5.Name = "panel5";
        	this.panel5.Size = new System.Drawing.Size(192, 82);
        	this.panel5.TabIndex = 11;
        	//
        	// optCompareScenario
        	//
        	this.optCompareScenario.AutoSize = true;
        	this.optCompareScenario.Location = new System.Drawing.Point(3, 58);
        	this.optCompareScenario.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
        	this.optCompareScenario.Name = "optCompareScenario";
        	this.optCompareScenario.Size = new System.Drawing.Size(143, 19);
        	this.optCompareScenario.TabIndex = 29;
        	this.optCompareScenario.TabStop = true;
        	this.optCompareScenario.Text = "Compare to scenarios:";
        	this.optCompareScenario.UseVisualStyleBackColor = true;
        	//
        	// optCompareParameter
        	//
        	this.optCompareParameter.AutoSize = true;
        	this.optCompareParameter.Location = new System.Drawing.Point(3, 6);
        	this.optCompareParameter.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
        	this.optCompareParameter.Name = "optCompareParameter";
        	this.optCompareParameter.Size = new System.Drawing.Size(148, 19);
        	this.optCompareParameter.TabIndex = 28;
        	this.optCompareParameter.TabStop = true;
        	this.optCompareParameter.Text = "Compare to parameter:";
        	this.optCompareParameter.UseVisualStyleBackColor = true;
        	//
        	// cmbCompareParameter
        	//
        	this.cmbCompareParameter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        	this.cmbCompareParameter.FormattingEnabled = true;
        	this.cmbCompareParameter.Location = new System.Drawing.Point(24, 27);
        	this.cmbCompareParameter.Name = "cmbCompareParameter";
        	this.cmbCompareParameter.Size = new System.Drawing.Size(166, 23);
        	this.cmbCompareParameter.TabIndex = 27;
        	this.cmbCompareParameter.SelectedIndexChanged += new System.EventHandler(this.cmbCompareParameter_SelectedIndexChanged);
        	//
        	// lstAssets
        	//
        	this.lstAssets.Dock = System.Windows.Forms.DockStyle.Top;
        	this.lstAssets.FormattingEnabled = true;
        	this.lstAssets.Location = new System.Drawing.Point(9, 4);
        	this.lstAssets.Margin = new System.Windows.Forms.Padding(4);
        	this.lstAssets.Name = "lstAssets";
        	this.lstAssets.Size = new System.Drawing.Size(192, 76);
        	this.lstAssets.TabIndex = 2;
        	this.lstAssets.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lstAssets_ItemCheck);
        	this.lstAssets.SelectedIndexChanged += new System.EventHandler(this.lstAssets_SelectedIndexChanged);
        	//
        	// panel3
        	//
        	this.panel3.Controls.Add(this.label2);
        	this.panel3.Controls.Add(this.cmbParameter);
        	this.panel3.Controls.Add(this.label1);
        	this.panel3.Controls.Add(this.chkShowZero);
        	this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
        	this.panel3.Location = new System.Drawing.Point(0, 0);
        	this.panel3.Name = "panel3";
        	this.panel3.Size = new System.Drawing.Size(210, 52);
        	this.panel3.TabIndex = 4;
        	//
        	// label2
        	//
        	this.label2.AutoSize = true;
        	this.label2.Location = new System.Drawing.Point(9, 30);
        	this.label2.Name = "label2";
        	this.label2.Size = new System.Drawing.Size(97, 15);
        	this.label2.TabIndex = 5;
        	this.label2.Text = "Selected meshes:";
        	//
        	// cmbParameter
        	//
        	this.cmbParameter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        	this.cmbParameter.FormattingEnabled = true;
        	this.cmbParameter.Location = new System.Drawing.Point(97, 6);
        	this.cmbParameter.Name = "cmbParameter";
        	this.cmbParameter.Size = new System.Drawing.Size(105, 23);
        	this.cmbParameter.TabIndex = 4;
        	this.cmbParameter.SelectedIndexChanged += new System.EventHandler(this.cmbParameter_SelectedIndexChanged);
        	//
        	// label1
        	//
        	this.label1.AutoSize = true;
        	this.label1.Location = new System.Drawing.Point(10, 8);
        	this.label1.Name = "label1";
        	this.label1.Size = new System.Drawing.Size(64, 15);
        	this.label1.TabIndex = 3;
        	this.label1.Text = "Parameter:";
        	//
        	// chkShowZero
        	//
        	this.chkShowZero.AutoSize = true;
        	this.chkShowZero.Location = new System.Drawing.Point(10, 27);
        	this.chkShowZero.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
        	this.chkShowZero.Name = "chkShowZero";
        	this.chkShowZero.Size = new System.Drawing.Size(156, 19);
        	this.chkShowZero.TabIndex = 7;
        	this.chkShowZero.Text = "Show zero level on Y axis";
        	this.chkShowZero.UseVisualStyleBackColor = true;
        	this.chkShowZero.Visible = false;
        	this.chkShowZero.CheckedChanged += new System.EventHandler(this.chkShowZero_CheckedChanged);
        	//
        	// chart
        	//
        	this.chart.Dock = System.Windows.Forms.DockStyle.Fill;
        	this.chart.Legend.Name = "Default Legend";
        	this.chart.Location = new System.Drawing.Point(219, 27);
        	this.chart.Margin = new System.Windows.Forms.Padding(4);
        	this.chart.Name = "chart";
        	this.chart.RuntimeHitTesting = true;
        	this.chart.Size = new System.Drawing.Size(717, 394);
        	this.chart.TabIndex = 29;
        	this.chart.CustomDrawSeriesPoint += new DevExpress.XtraCharts.CustomDrawSeriesPointEventHandler(this.chartResults_CustomDrawSeriesPoint);
        	this.chart.CustomDrawAxisLabel += new DevExpress.XtraCharts.CustomDrawAxisLabelEventHandler(this.chart_CustomDrawAxisLabel);
        	this.chart.MouseClick += new System.Windows.Forms.MouseEventHandler(this.chart_MouseClick);
        	this.chart.MouseUp += new System.Windows.Forms.MouseEventHandler(this.chart_MouseUp);
        	//
        	// frmAsset2DGraphMultiple
        	//
        	this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        	this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        	this.ClientSize = new System.Drawing.Size(945, 430);
        	this.Controls.Add(this.chart);
        	this.Controls.Add(this.panel1);
        	this.Controls.Add(this.toolStrip1);
        	this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        	this.Name = "frmAsset2DGraphMultiple";
        	this.Padding = new System.Windows.Forms.Padding(9, 0, 9, 9);
        	this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        	this.Text = "Graph";
        	this.toolStrip1.ResumeLayout(false);
        	this.toolStrip1.PerformLayout();
        	this.panel1.ResumeLayout(false);
        	this.panel2.ResumeLayout(false);
        	this.panel4.ResumeLayout(false);
        	this.panel5.ResumeLayout(false);
        	this.panel5.PerformLayout();
        	this.panel3.ResumeLayout(false);
        	this.panel3.PerformLayout();
        	((System.ComponentModel.ISupportInitialize)(this.chart)).EndInit();
        	this.ResumeLayout(false);
        	this.PerformLayout();
        }
    }
}
