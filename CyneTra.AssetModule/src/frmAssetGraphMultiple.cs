/*
 * Shows a line chart of simulated time-series results for several water network assets of one
 * type, with a checked list that picks which assets are drawn. PopulateListAsync reads one output
 * series per asset and adds it to m_pOutputs in the same order the asset ID is added to lstAssets,
 * so list index i and m_pOutputs[i] always describe the same asset. RefreshChart, btnReport_Click
 * and the workspace members all rely on that pairing. Entry points (InitAsync, InitGroupFFResult,
 * InitSemanticAsync, RefreshWorkspaceDataAsync) set m_bInit while they rebuild controls, so
 * control event handlers skip their own repopulation or redraw until one final RefreshChart.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraCharts;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.Data;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.Core.Utl;
using CyneTra.Application;
using CyneTra.ArcGISNative;
using CyneTra.AssetModule.Report;
using System.Data;
using System.IO;
using System.Drawing.Imaging;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Acts both as a stand-alone dialog and as a document hosted in a graph workspace; the
    /// workspace interfaces expose its caption, control visibility, refresh and a persistable
    /// GraphInfo snapshot.
    /// </summary>
    public class frmAssetGraphMultiple : Form, IGraphWorkspaceDocument, IGraphWorkspacePersistable
    {
        /// <summary>
        /// Selected asset type; cmbAssetType_SelectedIndexChanged sets it from the combo index, so
        /// combo order must follow the enum numbering.
        /// </summary>
        private WaterAssetType m_nAssetType;
        private FlowUnit m_nFlowUnit = FlowUnit.LPS;
        private PressureUnit m_nPressureUnit = PressureUnit.meters;
        /// <summary>
        /// Report start time and step in seconds, taken from the model's time options;
        /// GetDatapoints divides them by 3600 to place points in hours.
        /// </summary>
        int m_nStartTime = 0;
        int m_nTimeStep = 3600;
        /// <summary>
        /// When true, every charted value is replaced by its magnitude before plotting; the report
        /// table still shows raw values.
        /// </summary>
        bool m_bAbsoluteValue = false;
        private string m_sScenario = "";
        /// <summary>
        /// Re-entrancy guard: while true, asset-type changes do not repopulate the list and item
        /// checks do not queue chart redraws.
        /// </summary>
        private bool m_bInit = false;
        /// <summary>
        /// One entry per lstAssets item, in the same order; each entry is a list of time steps, and
        /// each step maps parameter names to values.
        /// </summary>
        private List<List<Dictionary<string, float>>> m_pOutputs;

        private GraphOptionInfo m_pGraphOptions;
        /// <summary>
        /// Comma-separated trace node IDs split into a list when the model's quality option is a
        /// trace run.
        /// </summary>
        private List<string> m_pTraceList = null;
        /// <summary>
        /// Upper bound on how many assets PopulateListAsync adds; overwritten from the registry's
        /// GraphMaxAsset setting during initialisation and after the options dialog.
        /// </summary>
        private int MAX_ASSET = 20; // Maximum of 20 assets can be charted

        private System.Windows.Forms.ToolStripButton btnZoom;
        private System.Windows.Forms.Panel panel1;
        private DevExpress.XtraCharts.ChartControl chart;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbParameter;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chkShowZero;
        private System.Windows.Forms.ToolStripComboBox cmbAssetType;
        private System.Windows.Forms.CheckedListBox lstAssets;
        private System.Windows.Forms.ToolStripButton btnSave;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnDesigner;
        private System.Windows.Forms.ToolStripSplitButton btnReport;
        private System.Windows.Forms.ToolStripMenuItem mnuReportSelected;
        private System.Windows.Forms.ToolStripButton btnCopy;
        private ClickThroughToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnRefreshSelection;
        private System.ComponentModel.IContainer components = null;

        public frmAssetGraphMultiple()
        {
            InitializeComponent();
        }

        System.Windows.Forms.Form IGraphWorkspaceDocument.WorkspaceForm => this;
        /// <summary>
        /// Builds the tab text from the two combos, e.g. asset type "Junction" and parameter
        /// "Pressure" give "Multiple - Junction — Pressure"; an empty asset type falls back to
        /// "Multiple", and an empty parameter drops the second part.
        /// </summary>
        string IGraphWorkspaceDocument.WorkspaceTabCaption
        {
            get
            {
                var assetType = cmbAssetType.Text;
                var title = string.IsNullOrWhiteSpace(assetType) ? "Multiple" : "Multiple - " + assetType;
                var parameter = cmbParameter.Text;
                return string.IsNullOrWhiteSpace(parameter) ? title : title + " — " + parameter;
            }
        }
        string IGraphWorkspaceDocument.WorkspaceTabTooltip => ((IGraphWorkspaceDocument)this).WorkspaceTabCaption;
        public event EventHandler WorkspacePresentationChanged;

        /// <summary>
        /// Hides or shows the side panel and toolbar together so a host can display the chart
        /// alone; PerformLayout lets the docked chart take up the freed space at once.
        /// </summary>
        void IGraphWorkspaceDocument.SetWorkspaceControlsVisible(bool visible)
        {
            panel1.Visible = visible;
            toolStrip1.Visible = visible;
            PerformLayout();
        }

        void IGraphWorkspaceDocument.OnWorkspaceActivated() => Focus();

        /// <summary>
        /// Reloads outputs for the same assets after the model may have changed, keeping the user's
        /// check marks and chosen parameter where they still exist.
        /// </summary>
        async Task IGraphWorkspaceDocument.RefreshWorkspaceDataAsync()
        {
            // Captured before PopulateListAsync clears the list, because the rebuild needs the old
            // IDs and the old checked set.
            var assetIds = lstAssets.Items.Cast<object>().Select(item => Convert.ToString(item)).Where(item => !string.IsNullOrEmpty(item)).ToList();
            // Case-insensitive, so a restored ID whose case differs from the listed one still
            // counts as checked.
            var checkedAssetIds = new HashSet<string>(GetAssetIDList(), StringComparer.OrdinalIgnoreCase);
            var parameter = cmbParameter.Text;
            // Set so the SetItemChecked calls below do not each queue a redraw through
            // lstAssets_ItemCheck; one RefreshChart runs at the end instead.
            m_bInit = true;
            try
            {
                // The null-conditional chain yields an empty scenario rather than throwing when no
                // registry is loaded.
                m_sScenario = AssetService.GetInstance()?.AssetRegInfo?.ActiveScenario ?? string.Empty;
                var modelInfo = ModelService.GetInstance()?.ModelInfo;
                if (modelInfo != null)
                {
                    m_nStartTime = modelInfo.OptionTime.GetReportStartTime();
                    m_nTimeStep = modelInfo.OptionTime.GetReportTimeStep();
                }
                // Passing an explicit ID list stops PopulateListAsync from reading the current map
                // selection, so the graph keeps showing the same assets.
                await PopulateListAsync(assetIds);
                SelectParameterOrDefault(parameter);
                // PopulateListAsync checks every asset it adds, so each item is set again here to
                // restore exactly the earlier checked set; assets not checked before become
                // unchecked.
                for (var index = 0; index < lstAssets.Items.Count; index++)
                {
                    var assetId = Convert.ToString(lstAssets.Items[index]);
                    lstAssets.SetItemChecked(index, checkedAssetIds.Contains(assetId ?? string.Empty));
                }
                RefreshChart();
                NotifyWorkspacePresentationChanged();
            }
            finally { m_bInit = false; }
        }

        void IGraphWorkspaceDocument.OnWorkspaceClosing()
        {
        }

        /// <summary>
        /// Snapshot for saving the workspace: every listed asset (checked or not), the parameter,
        /// the active scenario as a single-item list when set, and the chart options.
        /// </summary>
        public GraphInfo CaptureWorkspaceGraphInfo()
        {
            return new GraphInfo
            {
                GraphType = GraphType.Multiple,
                AssetType = (int)m_nAssetType,
                AssetId = string.Empty,
                AssetList = lstAssets.Items.Cast<object>()
                    .Select(item => Convert.ToString(item))
                    .Where(id => !string.IsNullOrWhiteSpace(id))
                    .ToList(),
                Parameter = cmbParameter.Text,
                Scenarios = string.IsNullOrWhiteSpace(m_sScenario) ? new List<string>() : new List<string> { m_sScenario },
                Options = GraphOptionPersistence.Capture(
                    chart,
                    m_bAbsoluteValue,
                    m_pGraphOptions,
                    true
                )
            };
        }

        private void NotifyWorkspacePresentationChanged()
        {
            WorkspacePresentationChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shared setup for the general initialisers: loads graph options once, reads the scenario
        /// and asset cap, and fills the asset-type combo. Returns false when no asset registry is
        /// loaded, and callers stop there.
        /// </summary>
        private async Task<bool> InitControlAsync()
        {
            var pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;
            // Kept when already set, so options restored by InitAsync(GraphInfo) are not replaced
            // by defaults.
            if (m_pGraphOptions == null) m_pGraphOptions = GraphOptionInfo.FromSavedOrDefaults(null, pAssetReginfo);

            m_sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            MAX_ASSET = pAssetReginfo.GraphMaxAsset;

            cmbAssetType.Items.Clear();
            // Adds one entry per enum value from 0 up to Pipe; the combo index is later cast
            // straight back to WaterAssetType.
            for (WaterAssetType i = 0; i <= WaterAssetType.Pipe; i++)
            {
                cmbAssetType.Items.Add(i.ToString());
            }
            return true;
        }

        /// <summary>
        /// Sets the form up to compare the two hydrant results of a group fire-flow run instead of
        /// reading from the model output file. Returns false when the registry is missing or either
        /// result is empty.
        /// </summary>
        public bool InitGroupFFResult(GroupFFDemand pGroupFF)
        {
            // Held for the whole setup so setting the asset-type combo below does not trigger a
            // list rebuild from the map selection.
            m_bInit = true;
            try
            {
                var pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
                if (pAssetReginfo == null || !HasGroupFireFlowOutput(pGroupFF))
                    return false;

                m_pGraphOptions = GraphOptionInfo.FromSavedOrDefaults(null, pAssetReginfo);
                m_bAbsoluteValue = m_pGraphOptions.AbsoluteValues.Value;
                m_sScenario = pAssetReginfo.ActiveScenario;

                // Only Junction is listed, and the type-switch, refresh-selection and save
                // controls are hidden, since the data comes from the fire-flow result and not from
                // a saved selection.
                cmbAssetType.Items.Clear();
                cmbAssetType.Items.Add("Junction");
                m_nAssetType = WaterAssetType.Junction;
                cmbAssetType.Visible = false;
                btnRefreshSelection.Visible = false;
                btnSave.Visible = false;

                var pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo != null)
                {
                    m_nStartTime = pModelInfo.OptionTime.GetReportStartTime();
                    m_nTimeStep = pModelInfo.OptionTime.GetReportTimeStep();
                }
                m_nFlowUnit = ModelService.GetInstance().GetFlowUnit();
                m_nPressureUnit = ModelService.GetInstance().GetPressureUnit();

                // Index 0 here is the sole "Junction" item; with m_bInit set, the change handler
                // only records the asset type.
                cmbAssetType.SelectedIndex = (int)m_nAssetType;
                PopulateGroupFFList(pGroupFF);
                RefreshChart();
                Text = "Fire Flow Graph - Hydrants";
                return true;
            }
            finally
            {
                m_bInit = false;
            }
        }

        /// <summary>
        /// Both results must contain a non-null first step, because PopulateGroupFFList reads the
        /// parameter names from the first step of the first result.
        /// </summary>
        private static bool HasGroupFireFlowOutput(GroupFFDemand result)
        {
            return result?.Result1 != null && result.Result1.Count > 0 && result.Result1[0] != null
                && result.Result2 != null && result.Result2.Count > 0 && result.Result2[0] != null;
        }

        /// <summary>
        /// Adds exactly two checked items paired with Result1 and Result2, keeping the index
        /// pairing between lstAssets and m_pOutputs.
        /// </summary>
        private void PopulateGroupFFList(GroupFFDemand pGroupFF)
        {
            lstAssets.Items.Clear();
            lstAssets.Items.Add(pGroupFF.AssetId);
            lstAssets.Items.Add(pGroupFF.AssetId2);
            lstAssets.SetItemChecked(0, true);
            lstAssets.SetItemChecked(1, true);

            m_pOutputs = new List<List<Dictionary<string, float>>>();
            m_pOutputs.Add(pGroupFF.Result1);
            m_pOutputs.Add(pGroupFF.Result2);

            cmbParameter.Items.Clear();
            if (m_pOutputs.Count > 0)
            {
                // Parameter names come from the keys of the first time step; "Status" is skipped
                // and is never offered for charting.
                foreach (var item in m_pOutputs[0][0])
                {
                    if (item.Key == "Status") continue;
                    cmbParameter.Items.Add(item.Key);
                }
            }
            if (cmbParameter.Items.Count > 0)
                cmbParameter.SelectedIndex = 0;
        }

        /// <summary>
        /// Rebuilds a saved multiple graph from its GraphInfo: restores chart options, asset type,
        /// asset list and parameter, then draws once. Returns false when the registry or model is
        /// missing or the saved list is empty.
        /// </summary>
        public async Task<bool> InitAsync(GraphInfo pGraphInfo)
        {
            // Restored options are stored before InitControlAsync runs, so its default-loading
            // step leaves them in place.
            m_pGraphOptions = GraphOptionPersistence.Restore(pGraphInfo, AssetService.GetInstance().AssetRegInfo);

            m_bAbsoluteValue = m_pGraphOptions.AbsoluteValues.Value;
            var nTimeStep = ModelWrapper.GetActiveTimeStep();
            m_bInit = true;
            m_nTimeStep = nTimeStep;

            if (!await InitControlAsync()) return false;

            // With m_bInit set, the change handler only records m_nAssetType from this index; the
            // list is filled from the saved IDs further down, not from the map selection.
            cmbAssetType.SelectedIndex = pGraphInfo.AssetType;

            m_nFlowUnit = ModelService.GetInstance().GetFlowUnit();
            m_nPressureUnit = ModelService.GetInstance().GetPressureUnit();
            var pModelInfo = ModelService.GetInstance().ModelInfo;
            // Report time settings override the active time step read above when a model is
            // loaded.
            if (pModelInfo == null) return false;

            m_nStartTime = pModelInfo.OptionTime.GetReportStartTime();
            m_nTimeStep = pModelInfo.OptionTime.GetReportTimeStep();
            if (pModelInfo.OptionQuality != null && pModelInfo.OptionQuality.QualityType == QualType.Trace
                && !string.IsNullOrEmpty(pModelInfo.OptionQuality.TraceNodeId))
                m_pTraceList = StringHandling.Str2List(pModelInfo.OptionQuality.TraceNodeId, ",");

            var pAssetList = pGraphInfo.AssetList;
            // A saved multiple graph needs at least one asset ID; otherwise the user is warned and
            // initialisation stops.
            if (pAssetList == null || pAssetList.Count < 1)
            {
                ServiceModule.ShowMsg("No assets selected in the multiple graph.", MessageCategory.Warning);
                return false;
            }

            cmbAssetType.SelectedIndex = (int)m_nAssetType;
            // The saved IDs replace the map selection; only IDs still present and active in the
            // model, and with output, appear in the list.
            await PopulateListAsync(pAssetList);
            // Falls back to the first parameter when the saved one is no longer offered.
            SelectParameterOrDefault(pGraphInfo.Parameter);
            RefreshChart();

            m_bInit = false;
            return true;
        }

        /// <summary>
        /// Default start: charts the assets currently selected on the map for the asset type at
        /// enum value 0 on a new form.
        /// </summary>
        public async Task<bool> InitAsync()
        {
            // Initialize the control panel with default model settings
            m_bInit = true;

            if (!await InitControlAsync()) return false;

            var pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo != null)
            {
                m_nStartTime = pModelInfo.OptionTime.GetReportStartTime();
                m_nTimeStep = pModelInfo.OptionTime.GetReportTimeStep();
                if (pModelInfo.OptionQuality != null && pModelInfo.OptionQuality.QualityType == QualType.Trace
                    && !string.IsNullOrEmpty(pModelInfo.OptionQuality.TraceNodeId))
                    m_pTraceList = StringHandling.Str2List(pModelInfo.OptionQuality.TraceNodeId, ",");
            }

            m_nFlowUnit = ModelService.GetInstance().GetFlowUnit();
            m_nPressureUnit = ModelService.GetInstance().GetPressureUnit();

            // With m_bInit set, this only stores the type, so the list is populated exactly once
            // by the next call.
            cmbAssetType.SelectedIndex = (int)m_nAssetType;
            // No ID list is passed, so PopulateListAsync reads the map selection of this asset
            // type's layer.
            await PopulateListAsync();
            RefreshChart();

            // Set form title
            Text = "Multiple Graph - " + m_nAssetType.ToString();

            m_bInit = false;
            return true;
        }

        /// <summary>
        /// Turns one asset's per-step dictionaries into chart points with X in hours. With
        /// nStartTime 3600 and nTimeStep 900, steps 0, 1, 2 land at 1.0, 1.25 and 1.5. Returns null
        /// for an empty parameter, or after a warning when any step lacks the parameter key.
        /// </summary>
        private List<CyneTra.Core.Common.TSPoint> GetDatapoints(List<Dictionary<string, float>> m_pOutput, string sParameter, double nStartTime = 0, long nTimeStep = 3600)
        {
            //get output from every key in dictionary
            if (string.IsNullOrEmpty(sParameter)) return null;
            try
            {
                List<CyneTra.Core.Common.TSPoint> m_pDataList = new List<CyneTra.Core.Common.TSPoint>();
                var rStartX = nStartTime / 3600;
                var rStepX = (double)nTimeStep / 3600;
                if (m_pOutput != null && m_pOutput.Count > 0)
                {
                    for (int i = 0; i < m_pOutput.Count; i++)
                    {
                        // The indexer throws when a step lacks sParameter; the catch below turns
                        // that into a warning and a null result, and RefreshChart then skips the
                        // asset.
                        var nValue = m_pOutput[i][sParameter];
                        if (m_bAbsoluteValue)
                        {
                            nValue = Math.Abs(nValue); // Convert to Absolute Value
                        }
                        m_pDataList.Add(new CyneTra.Core.Common.TSPoint
                        {
                            X = rStartX + (i * rStepX),
                            Y = nValue
                        });
                    }
                }
                return m_pDataList;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
                return null;
            }
        }

        /// <summary>
        /// Get the IDs of the checked assets in the list
        /// </summary>
        /// <returns>List of asset IDs</returns>
        private List<string> GetAssetIDList()
        {
            List<string> pAssetIDList = new List<string>();
            for (int i = 0; i < lstAssets.Items.Count; i++)
            {
                if (lstAssets.GetItemCheckState(i) != CheckState.Checked) continue;
                var sID = lstAssets.Items[i].ToString();
                if (String.IsNullOrEmpty(sID)) continue;
                pAssetIDList.Add(sID);
            }
            return pAssetIDList;
        }

        /// <summary>
        /// Rebuilds every series from the checked list items and their paired outputs, then sets
        /// axis titles and range. With bSetRange the Y axis gets rMax and rMin from the options
        /// dialog; otherwise it auto-ranges.
        /// </summary>
        private void RefreshChart(bool bSetRange = false, double rMax = 0, double rMin = 0)
        {
            var pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return;
            //clear all the previous series
            chart.Series.Clear();

            var pModelInfo = ModelService.GetInstance().ModelInfo;
            OptionQuality pOptionQuality = null;
            if (pModelInfo != null) pOptionQuality = pModelInfo.OptionQuality;

            // The unit label depends on the flow and pressure units, the parameter, the quality
            // option and the asset type, and is appended to the Y axis title below.
            string sUnit = WaterModelInfo.GetUnitLabel(m_nFlowUnit, m_nPressureUnit, cmbParameter.Text, pOptionQuality, pAssetRegInfo.WaterUnitInfos, (int)m_nAssetType);
            // The series were cleared above, so an empty list leaves an empty chart.
            if (lstAssets.Items.Count < 1) return;

            var pDescriptDict = (Dictionary<string, string>)null;

            // Descriptions are looked up only for the checked IDs and only when the legend is set
            // to show them; any ID without a non-empty description keeps its ID as the series
            // name.
            if (m_pGraphOptions.LegendLabelField == GraphLegendLabelField.Description)
            {
                var pIDList = GetAssetIDList();
                pDescriptDict = AssetModule.GetDescriptLabelDictionary((int)m_nAssetType, pIDList, "");
            }

            for (int i = 0; i < lstAssets.Items.Count; i++)
            {
                if (lstAssets.GetItemCheckState(i) != CheckState.Checked) continue;
                var sID = lstAssets.Items[i].ToString();
                if (String.IsNullOrEmpty(sID)) continue;
                // Relies on m_pOutputs having an entry for each list index, as filled by
                // PopulateListAsync or PopulateGroupFFList.
                var m_pOutput = m_pOutputs[i];
                if (m_pOutput == null) continue;
                var pDatapoints = GetDatapoints(m_pOutput, cmbParameter.Text, m_nStartTime, m_nTimeStep);
                if (pDatapoints == null || pDatapoints.Count < 1) continue;
                var sName = sID;
                if (pDescriptDict != null && pDescriptDict.ContainsKey(sID))
                {
                    if (!String.IsNullOrEmpty(pDescriptDict[sID])) sName = pDescriptDict[sID];
                }
                var pSeries = new DevExpress.XtraCharts.Series(sName, ViewType.Line);
                pSeries.DataSource = pDatapoints;
                chart.Series.Add(pSeries);
                // Series read numeric X (hours) and Y from TSPoint properties by member name, so
                // renaming those properties breaks the binding.
                pSeries.ArgumentScaleType = ScaleType.Numerical;
                pSeries.ArgumentDataMember = "X";
                pSeries.ValueScaleType = ScaleType.Numerical;
                pSeries.ValueDataMembers.AddRange(new string[] { "Y" });
            }

            // Nothing to format when no asset yielded points.
            if (chart.Series.Count < 1) return;

            //specify diagram appearance options
            XYDiagram diagram = (DevExpress.XtraCharts.XYDiagram)chart.Diagram;

            diagram.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram.AxisX.Title.Alignment = StringAlignment.Center;
            diagram.AxisX.Title.Text = "Time";

            diagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram.AxisY.Title.Alignment = StringAlignment.Center;
            diagram.AxisY.Title.Text = CyneTra.Core.Water.WaterModelInfo.GetParameterTitle(cmbParameter.Text, pOptionQuality) + (string.IsNullOrEmpty(sUnit) ? "" : " (" + sUnit + ")");

            // Follows chkShowZero, which the designer hides, so the checkbox keeps its initial
            // state unless set elsewhere.
            diagram.AxisY.WholeRange.AlwaysShowZeroLevel = chkShowZero.Checked; // Include zero level in whole range

            diagram.EnableAxisXZooming = true; // enable zooming in x axis

            // Explicit range from the options dialog; otherwise auto-range replaces any range set
            // earlier.
            if (bSetRange)
            {

                diagram.AxisY.WholeRange.MaxValue = rMax;
                diagram.AxisY.WholeRange.MinValue = rMin;
            }
            else
            {
                diagram.AxisY.WholeRange.Auto = true; // enable auto-range of axis values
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
        /// Selects the highlighted asset on the map and, when a feature is returned, loads its data
        /// into the property window using the asset type's mapped layer name.
        /// </summary>
        private async void btnZoom_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 1) return;
            if (lstAssets.SelectedItem == null) return;
            var sID = lstAssets.SelectedItem.ToString();
            if (String.IsNullOrEmpty(sID))
            {
                ServiceModule.ShowMsg("Asset ID is empty.", MessageCategory.Warning);
                return;
            }

            var pFeature = await AssetModule.SelectAssetByID((int)m_nAssetType, sID, true, true);
            if (pFeature != null)
            {
                await DocWinProperty.Instance.ReadAssetData((int)m_nAssetType, sID, pFeature,
                    AssetService.GetInstance().AssetRegInfo.LayerMappingInfo((int)m_nAssetType).LayerName);
            }
        }

        private void cmbParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshChart();
            NotifyWorkspacePresentationChanged();
        }

        /// <summary>
        /// Nodes drawn in the gray text colour act as disabled: they cannot be selected or checked,
        /// and only changes to other nodes redraw the chart.
        /// </summary>
        private void treeScenario_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            if (SystemColors.GrayText == e.Node.ForeColor)
                e.Cancel = true;
        }

        private void treeScenario_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            if (SystemColors.GrayText == e.Node.ForeColor) e.Cancel = true;
        }

        private void treeScenario_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (SystemColors.GrayText != e.Node.ForeColor)
            {

                RefreshChart();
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
        /// Opens the graph options dialog on the current chart settings, then applies what changed:
        /// a new asset cap rebuilds the list, and a change to absolute values or legend labels
        /// redraws all series; otherwise only the axis ranges are set.
        /// </summary>
        private void GraphOptions()
        {
            XYDiagram diagram = (DevExpress.XtraCharts.XYDiagram)chart.Diagram;
            if (diagram == null) return;
            var pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return;

            var nPrevLegendLabelField = m_pGraphOptions.LegendLabelField;
            // Captures the live chart state so the dialog starts from the axis ranges and flags in
            // use now.
            var nCurrentOptions = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions, true);
            var pOptions = new frmAssetGraphOptions();
            if (!pOptions.Init(nCurrentOptions, m_bAbsoluteValue, false)) return;
            pOptions.ShowDialog(this);
            // A cancelled dialog leaves the chart, options and asset cap unchanged.
            if (!pOptions.m_bOK) return;

            // Calling the asset-type handler repopulates the list from the map selection so the
            // new cap takes effect; this is skipped while m_bInit is set.
            if (MAX_ASSET != pAssetReginfo.GraphMaxAsset)
            {
                MAX_ASSET = pAssetReginfo.GraphMaxAsset;
                cmbAssetType_SelectedIndexChanged(null, null);
            }

            m_pGraphOptions = nCurrentOptions.Copy();
            // Absolute mode changes the plotted values and the legend field changes series names,
            // so both need new series; other options only need axis ranges.
            var bNeedRefresh = m_bAbsoluteValue != pOptions.m_bAbsoluteValue || nPrevLegendLabelField != (m_pGraphOptions.LegendLabelField);
            if (bNeedRefresh)
            {
                m_bAbsoluteValue = pOptions.m_bAbsoluteValue;
                // Passes the chosen Y range into RefreshChart because a plain redraw would switch
                // the axis back to auto-range.
                RefreshChart(true, nCurrentOptions.Max, nCurrentOptions.Min);
            }
            else
            {
                diagram.AxisY.WholeRange.MaxValue = nCurrentOptions.Max;
                diagram.AxisY.WholeRange.MinValue = nCurrentOptions.Min;
            }

            // The X range is applied only when it is a valid non-empty interval; otherwise the
            // chart keeps its current X range.
            if (nCurrentOptions.MaxX > nCurrentOptions.MinX)
            {
                diagram.AxisX.WholeRange.MaxValue = nCurrentOptions.MaxX;
                diagram.AxisX.WholeRange.MinValue = nCurrentOptions.MinX;
            }
        }
        /// <summary>
        /// A right-click release anywhere on the chart opens the same options dialog as the toolbar
        /// button.
        /// </summary>
        private void chart_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Right)
                return;
            GraphOptions();
        }

        /// <summary>
        /// Fixes the Y axis to the given bounds with no side margins, so the plot spans exactly
        /// rMax to rMin.
        /// </summary>
        private void SetMaxMinRange(double rMax, double rMin)
        {
            XYDiagram diagram = (DevExpress.XtraCharts.XYDiagram)chart.Diagram;
            if (diagram == null) return;
            diagram.AxisY.WholeRange.MaxValue = rMax;
            diagram.AxisY.WholeRange.MinValue = rMin;
            diagram.AxisY.WholeRange.SideMarginsValue = 0; // set side margins value to 0
        }

        /// <summary>
        /// Fire-and-forget wrapper so the synchronous combo handler can start the async list
        /// rebuild.
        /// </summary>
        private async void PopulateList(List<string> pAssetIDList = null)
        {
            await PopulateListAsync(pAssetIDList);
        }

        /// <summary>
        /// Clears and refills the asset list and m_pOutputs together. With no ID list it uses the
        /// current map selection of the asset type's layer. Assets are kept only when found by
        /// exact ID in the model's collection for the current type, marked active, and having
        /// output, up to MAX_ASSET successes. Finally the parameter combo is filled from the first
        /// asset's first step.
        /// </summary>
        private async Task PopulateListAsync(List<string> pAssetIDList = null)
        {
            lstAssets.Items.Clear();

            var sOutputFile = AssetService.GetInstance().GetModelOutputPath(m_sScenario);
            // The scenario's output file must exist before anything is read; the list is already
            // empty at this point.
            if (!File.Exists(sOutputFile))
            {
                ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Warning);
                return;
            }
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin is empty.", MessageCategory.Warning);
                return;
            }

            List<string> pSelectionFilter;
            if (pAssetIDList == null)
            {
                var pFeatureLayer = AssetModule.GetAssetLayer((int)m_nAssetType);
                var sIDField = AssetService.GetInstance().AssetRegInfo.LayerMappingInfo((int)m_nAssetType).IDField;
                pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
                // An empty map selection returns with the list cleared but m_pOutputs still
                // holding the previous outputs.
                if (pSelectionFilter == null || pSelectionFilter.Count < 1)
                {
                    return;
                }
            }
            else
            {
                pSelectionFilter = pAssetIDList;
            }

            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // Created here so outputs are appended in step with the list items added below.
            m_pOutputs = new List<List<Dictionary<string, float>>>();
            var sErrMessage = "";

            // Each candidate carries the model network index used to read output and an elevation;
            // link types (pump, valve, pipe) get elevation 0.
            List<(string AssetID, int NetworkIndex, float Elevation)> pAssetList = new List<(string AssetID, int NetworkIndex, float Elevation)>();
            switch (m_nAssetType)
            {
                case WaterAssetType.Junction:
                    if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
                    {
                        foreach (var sID in pSelectionFilter)
                        {
                            // ID matching is exact and case-sensitive; IDs missing from the model
                            // or inactive are dropped without a message.
                            var pAsset = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sID);
                            if (pAsset != null && pAsset.Active) pAssetList.Add((sID, pAsset.NetworkIndex, pAsset.Elevation));
                        }
                    }
                    break;
                case WaterAssetType.Tank:
                    if (pModelInfo.Tanks != null && pModelInfo.Tanks.Count > 0)
                    {
                        foreach (var sID in pSelectionFilter)
                        {
                            var pAsset = pModelInfo.Tanks.FirstOrDefault(p => p.AssetId == sID);
                            if (pAsset != null && pAsset.Active) pAssetList.Add((sID, pAsset.NetworkIndex, pAsset.Elevation));
                        }
                    }
                    break;
                case WaterAssetType.Reservoir:
                    if (pModelInfo.Reservoirs != null && pModelInfo.Reservoirs.Count > 0)
                    {
                        foreach (var sID in pSelectionFilter)
                        {
                            var pAsset = pModelInfo.Reservoirs.FirstOrDefault(p => p.AssetId == sID);
                            if (pAsset != null && pAsset.Active) pAssetList.Add((sID, pAsset.NetworkIndex, pAsset.Elevation));
                        }
                    }
                    break;
                case WaterAssetType.Pump:
                    if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
                    {
                        foreach (var sID in pSelectionFilter)
                        {
                            var pAsset = pModelInfo.Pumps.FirstOrDefault(p => p.AssetId == sID);
                            if (pAsset != null && pAsset.Active) pAssetList.Add((sID, pAsset.NetworkIndex, 0));
                        }
                    }
                    break;
                case WaterAssetType.Valve:
                    if (pModelInfo.Valves != null && pModelInfo.Valves.Count > 0)
                    {
                        foreach (var sID in pSelectionFilter)
                        {
                            var pAsset = pModelInfo.Valves.FirstOrDefault(p => p.AssetId == sID);
                            if (pAsset != null && pAsset.Active) pAssetList.Add((sID, pAsset.NetworkIndex, 0));
                        }
                    }
                    break;
                case WaterAssetType.Pipe:
                    if (pModelInfo.Pipes != null && pModelInfo.Pipes.Count > 0)
                    {
                        foreach (var sID in pSelectionFilter)
                        {
                            var pAsset = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sID);
                            if (pAsset != null && pAsset.Active) pAssetList.Add((sID, pAsset.NetworkIndex, 0));
                        }
                    }
                    break;
            }

            var nCounter = 0;
            foreach (var item in pAssetList)
            {
                var pOutput = AssetModule.ReadOutputTSData(m_sScenario, (int)m_nAssetType, item.NetworkIndex, 0, item.Elevation, true,
                    pRegInfo.FlowPrecision, pRegInfo.OutputPrecision, pRegInfo.MSXPrecision, true);
                // An asset with no output gets a warning and no list item, so it does not take a
                // slot under MAX_ASSET.
                if (pOutput == null || pOutput.Count < 1)
                {
                    ServiceModule.ShowMsg(item.AssetID + ": " + sErrMessage, MessageCategory.Warning);
                }
                else
                {
                    nCounter++;
                    m_pOutputs.Add(pOutput);
                    lstAssets.Items.Add(item.AssetID);
                    // The new item is at index nCounter - 1 because only successful reads are
                    // added; each one starts checked.
                    lstAssets.SetItemChecked(nCounter - 1, true);
                    // Stops after MAX_ASSET assets with output, e.g. with a cap of 20, the 21st
                    // and later selected assets are not read at all.
                    if (nCounter >= MAX_ASSET) break;
                }
            }
            cmbParameter.Items.Clear();
            if (m_pOutputs.Count > 0)
            {
                foreach (var item in m_pOutputs[0][0])
                {
                    if (item.Key == "Status") continue;
                    cmbParameter.Items.Add(item.Key);
                }
            }
            if (cmbParameter.Items.Count > 0)
                cmbParameter.SelectedIndex = 0;
        }
        /// <summary>
        /// Records the new type even during initialisation; outside it, clears the chart and
        /// rebuilds the list from this type's map selection, which has not finished when the title
        /// is updated.
        /// </summary>
        private void cmbAssetType_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_nAssetType = (WaterAssetType)cmbAssetType.SelectedIndex;
            if (m_bInit) return;
            chart.Series.Clear();
            PopulateList();
            // Update form title
            Text = "Multiple Graph - " + m_nAssetType.ToString();
            NotifyWorkspacePresentationChanged();
        }
        /// <summary>
        /// ItemCheck fires before the checked state changes, so the redraw is posted with
        /// BeginInvoke to run after the new state is in place. Without a window handle BeginInvoke
        /// cannot be used, so no redraw is queued.
        /// </summary>
        private void lstAssets_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (m_bInit) return;
            if (!IsHandleCreated) return;
            BeginInvoke(new System.Windows.Forms.MethodInvoker(() => RefreshChart()));
        }

        /// <summary>
        /// Highlighting an asset in the list selects it on the map and flashes it in the active map
        /// view.
        /// </summary>
        private async void lstAssets_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 1) return;
            if (lstAssets.SelectedItem == null) return;
            var sID = lstAssets.SelectedItem.ToString();
            if (String.IsNullOrEmpty(sID)) return;
            var pFeature = await AssetModule.SelectAssetByID((int)m_nAssetType, sID, false, true);
            if (pFeature == null) return;
            var pFeatureLayer = AssetModule.GetAssetLayer((int)m_nAssetType);
            if (pFeatureLayer == null) return;
            // Map view calls in ArcGIS Pro must run on its main CIM thread, hence QueuedTask.Run.
            await QueuedTask.Run(() =>
            {
                ArcGIS.Desktop.Mapping.MapView.Active.FlashFeature(pFeatureLayer, pFeature.GetObjectID());
            }, TaskCreationOptions.None);
        }

        /// <summary>
        /// Builds a time-by-asset table for the checked assets and shows it in a report dialog.
        /// Rows run from the report start time in report-step increments; values are raw, not made
        /// absolute.
        /// </summary>
        private void btnReport_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 1) return;
            if (m_pOutputs == null || m_pOutputs.Count < 1) return;
            var sParameter = cmbParameter.Text;
            if (String.IsNullOrEmpty(sParameter)) return;

            var pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return;
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            //Convert main table to list of TSDataInfo
            try
            {
                List<TSDataInfo> pList = new List<TSDataInfo>();
                var nReportTimeStep = pModelInfo.OptionTime.GetReportTimeStep();
                var nDuration = pModelInfo.OptionTime.GetTotalDuration();
                var nTime = pModelInfo.OptionTime.GetReportStartTime();
                var nStep = 0;
                // Rows stop at the model duration or at the length of the first asset's output,
                // whichever comes first. With start 0, step 3600 and duration 7200, rows are made
                // for 0, 3600 and 7200 seconds when the output has at least three steps.
                do
                {
                    if (nStep >= m_pOutputs[0].Count) break;
                    var pData = new TSDataInfo();
                    pData.ID = ModelUtl.GetTime(nTime, true);
                    // Counts only checked assets with output, so the n-th such asset fills FieldN
                    // even when unchecked items sit between them.
                    var nValueCounter = 0;
                    for (var i = 0; i < lstAssets.Items.Count; i++)
                    {
                        if (lstAssets.GetItemCheckState(i) != CheckState.Checked) continue;
                        var sID = lstAssets.Items[i].ToString();
                        if (String.IsNullOrEmpty(sID)) continue;
                        var m_pOutput = m_pOutputs[i];
                        if (m_pOutput == null) continue;
                        nValueCounter++;
                        // TSDataInfo has twenty value fields; any checked asset beyond the
                        // twentieth has no column and is left out.
                        if (nValueCounter == 1) pData.Field1 = m_pOutput[nStep][sParameter];
                        else if (nValueCounter == 2) pData.Field2 = m_pOutput[nStep][sParameter];
                        else if (nValueCounter == 3) pData.Field3 = m_pOutput[nStep][sParameter];
                        else if (nValueCounter == 4) pData.Field4 = m_pOutput[nStep][sParameter];
                        else if (nValueCounter == 5) pData.Field5 = m_pOutput[nStep][sParameter];
                        else if (nValueCounter == 6) pData.Field6 = m_pOutput[nStep][sParameter];
                        else if (nValueCounter == 7) pData.Field7 = m_pOutput[nStep][sParameter];
                        else if (nValueCounter == 8) pData.Field8 = m_pOutput[nStep][sParameter];
                        else if (nValueCounter == 9) pData.Field9 = m_pOutput[nStep][sParameter];
                        else if (nValueCounter == 10) pData.Field10 = m_pOutput[nStep][sParameter];
                        else if (nValueCounter == 11) pData.Field11 = m_pOutput[nStep][sParameter];
                        else if (nValueCounter == 12) pData.Field12 = m_pOutput[nStep][sParameter];
                        else if (nValueCounter == 13) pData.Field13 = m_pOutput[nStep][sParameter];
                        else if (nValueCounter == 14) pData.Field14 = m_pOutput[nStep][sParameter];
                        else if (nValueCounter == 15) pData.Field15 = m_pOutput[nStep][sParameter];
                        else if (nValueCounter == 16) pData.Field16 = m_pOutput[nStep][sParameter];
                        else if (nValueCounter == 17) pData.Field17 = m_pOutput[nStep][sParameter];
                        else if (nValueCounter == 18) pData.Field18 = m_pOutput[nStep][sParameter];
                        else if (nValueCounter == 19) pData.Field19 = m_pOutput[nStep][sParameter];
                        else if (nValueCounter == 20) pData.Field20 = m_pOutput[nStep][sParameter];
                    }
                    nStep++;
                    nTime += nReportTimeStep;
                    pList.Add(pData);
                }
                while (nDuration >= nTime);

                var sUnit = WaterModelInfo.GetUnitLabel(m_nFlowUnit, m_nPressureUnit, cmbParameter.Text, null, pRegInfo.WaterUnitInfos, (int)m_nAssetType);

                int nCounter = 0;
                // Index 0 is the time column and indexes 1 to 20 match Field1 to Field20; every
                // caption starts hidden and only used columns are shown.
                var pCaptions = new FieldDisplayInfo[21];
                for (var col = 0; col < 21; col++)
                {
                    pCaptions[col] = new FieldDisplayInfo();
                    pCaptions[col].Visible = false;
                }
                pCaptions[0].Visible = true;
                pCaptions[0].Caption = "Time";
                for (var i = 0; i < lstAssets.Items.Count; i++)
                {
                    if (lstAssets.GetItemCheckState(i) != CheckState.Checked) continue;
                    var sID = lstAssets.Items[i].ToString();
                    if (String.IsNullOrEmpty(sID)) continue;
                    var m_pOutput = m_pOutputs[i];
                    if (m_pOutput == null) continue;
                    // Stops at twenty asset captions so the index stays within the array.
                    if (nCounter >= pCaptions.Length - 1) break;
                    nCounter++;
                    pCaptions[nCounter].Visible = true;
                    // Captions are numbered with the same skipping rules as the value loop, so
                    // each caption sits over its asset's values.
                    pCaptions[nCounter].Caption = sID + (string.IsNullOrEmpty(sUnit) ? "" : " (" + sUnit + ")");
                }

                var frm = new frmGraphDataReport();
                if (!frm.Init("Report - Time Series - " + sParameter, pList, pCaptions)) return;
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
            }
        }

        /// <summary>
        /// Reports every asset currently selected on the map for this type, ignoring the list, the
        /// check marks and the MAX_ASSET cap. Results go into a DataTable with one column per
        /// asset, so there is no twenty-column limit.
        /// </summary>
        private async void ShowAllAssetReport()
        {
            var sParameter = cmbParameter.Text;
            if (String.IsNullOrEmpty(sParameter)) return;

            var sOutputFile = AssetService.GetInstance().GetModelOutputPath(m_sScenario);
            if (!File.Exists(sOutputFile))
            {
                ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Warning);
                return;
            }
            var pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin is empty.", MessageCategory.Warning);
                return;
            }
            var pFeatureLayer = AssetModule.GetAssetLayer((int)m_nAssetType);
            var sIDField = AssetService.GetInstance().AssetRegInfo.LayerMappingInfo((int)m_nAssetType).IDField;
            // Unlike PopulateListAsync, the map selection is always read here.
            var pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
            if (pSelectionFilter == null || pSelectionFilter.Count < 1) return;

            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
            {
                return;
            }
            var sErrMessage = "";
            List<(string AssetID, int NetworkIndex, float Elevation)> pAssetList = new List<(string AssetID, int NetworkIndex, float Elevation)>();
            switch (m_nAssetType)
            {
                case WaterAssetType.Junction:
                    if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
                    {
                        foreach (var sID in pSelectionFilter)
                        {
                            var pAsset = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sID);
                            if (pAsset != null && pAsset.Active) pAssetList.Add((sID, pAsset.NetworkIndex, pAsset.Elevation));
                        }
                    }
                    break;
                case WaterAssetType.Tank:
                    if (pModelInfo.Tanks != null && pModelInfo.Tanks.Count > 0)
                    {
                        foreach (var sID in pSelectionFilter)
                        {
                            var pAsset = pModelInfo.Tanks.FirstOrDefault(p => p.AssetId == sID);
                            if (pAsset != null && pAsset.Active) pAssetList.Add((sID, pAsset.NetworkIndex, pAsset.Elevation));
                        }
                    }
                    break;
                case WaterAssetType.Reservoir:
                    if (pModelInfo.Reservoirs != null && pModelInfo.Reservoirs.Count > 0)
                    {
                        foreach (var sID in pSelectionFilter)
                        {
                            var pAsset = pModelInfo.Reservoirs.FirstOrDefault(p => p.AssetId == sID);
                            if (pAsset != null && pAsset.Active) pAssetList.Add((sID, pAsset.NetworkIndex, pAsset.Elevation));
                        }
                    }
                    break;
                case WaterAssetType.Pump:
                    if (pModelInfo.Pumps != null && pModelInfo.Pumps.Count > 0)
                    {
                        foreach (var sID in pSelectionFilter)
                        {
                            var pAsset = pModelInfo.Pumps.FirstOrDefault(p => p.AssetId == sID);
                            if (pAsset != null && pAsset.Active) pAssetList.Add((sID, pAsset.NetworkIndex, 0));
                        }
                    }
                    break;
                case WaterAssetType.Valve:
                    if (pModelInfo.Valves != null && pModelInfo.Valves.Count > 0)
                    {
                        foreach (var sID in pSelectionFilter)
                        {
                            var pAsset = pModelInfo.Valves.FirstOrDefault(p => p.AssetId == sID);
                            if (pAsset != null && pAsset.Active) pAssetList.Add((sID, pAsset.NetworkIndex, 0));
                        }
                    }
                    break;
                case WaterAssetType.Pipe:
                    if (pModelInfo.Pipes != null && pModelInfo.Pipes.Count > 0)
                    {
                        foreach (var sID in pSelectionFilter)
                        {
                            var pAsset = pModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sID);
                            if (pAsset != null && pAsset.Active) pAssetList.Add((sID, pAsset.NetworkIndex, 0));
                        }
                    }
                    break;
            }

            // Keyed by asset ID, so a repeated ID keeps only the last output read and gives a
            // single column.
            Dictionary<string, List<Dictionary<string, float>>> pOutputs = new Dictionary<string, List<Dictionary<string, float>>>();
            foreach (var item in pAssetList)
            {
                var pOutput = AssetModule.ReadOutputTSData(m_sScenario, (int)m_nAssetType, item.NetworkIndex, 0, item.Elevation, true,
                    pRegInfo.FlowPrecision, pRegInfo.OutputPrecision, pRegInfo.MSXPrecision, true);
                if (pOutput == null || pOutput.Count < 1)
                {
                    ServiceModule.ShowMsg(item.AssetID + ": " + sErrMessage, MessageCategory.Warning);
                    continue;
                }

                var sAssetID = item.AssetID;
                if (string.IsNullOrEmpty(sAssetID)) continue;
                pOutputs[sAssetID] = pOutput;
            }
            if (pOutputs.Count < 1) return;

            var sUnit = WaterModelInfo.GetUnitLabel(m_nFlowUnit, m_nPressureUnit, cmbParameter.Text, null, pRegInfo.WaterUnitInfos, (int)m_nAssetType);

            DataTable pDataTable = new DataTable();
            pDataTable.Columns.Add("Time", typeof(string));
            // Column names are the asset IDs, and the row loop below writes values by the same
            // names.
            for (var i = 0; i < pOutputs.Count; i++)
            {
                var sID = pOutputs.ElementAt(i).Key;
                if (String.IsNullOrEmpty(sID)) continue;
                pDataTable.Columns.Add(sID, typeof(float));
            }

            try
            {
                var pList = new List<TSDataInfo>();
                var nReportTimeStep = pModelInfo.OptionTime.GetReportTimeStep();
                var nDuration = pModelInfo.OptionTime.GetTotalDuration();
                var nTime = pModelInfo.OptionTime.GetReportStartTime();
                var nStep = 0;
                do
                {
                    // Row count follows the first dictionary entry's output length and the model
                    // duration, as in btnReport_Click.
                    if (nStep >= pOutputs.ElementAt(0).Value.Count) break;
                    string sTime = ModelUtl.GetTime(nTime, true);
                    DataRow pDataRow = pDataTable.NewRow();
                    pDataRow["Time"] = sTime;
                    var nValueCounter = 0;
                    for (var i = 0; i < pOutputs.Count; i++)
                    {
                        var sID = pOutputs.ElementAt(i).Key;
                        if (String.IsNullOrEmpty(sID)) continue;
                        var pOutput = pOutputs.ElementAt(i).Value;
                        if (pOutput == null) continue;

                        pDataRow[sID] = pOutput[nStep][sParameter];
                    }
                    nStep++;
                    nTime += nReportTimeStep;
                    pDataTable.Rows.Add(pDataRow);
                }
                while (nDuration >= nTime);

                var frm = new frmGraphDataReport();
                // The unit is added to the title here rather than to each column, and no caption
                // array is passed.
                if (!frm.Init("Report - Time Series - " + sParameter + (string.IsNullOrEmpty(sUnit) ? "" : " (" + sUnit + ")"), pDataTable, null)) return;
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
            }
        }

        /// <summary>
        /// Saves the listed assets (checked or not) with the parameter, options and chart layout
        /// under a user-chosen name. A name that matches an existing saved graph ignoring case
        /// replaces it; otherwise the graph is appended, and the data window is updated after the
        /// database save succeeds.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items == null || lstAssets.Items.Count < 1) return;
            List<string> pIDList = new List<string>();
            foreach (var pItem in lstAssets.Items)
            {
                if (pItem == null) continue;
                // Items are stored as strings, so this cast succeeds for each non-null entry.
                pIDList.Add((string)pItem);
            }
            if (pIDList.Count < 1) return;
            var pGraphInfo = new GraphInfo
            {
                GraphType = GraphType.Multiple,
                AssetType = (int)m_nAssetType,
                AssetId = "",
                AssetList = pIDList,
                Parameter = cmbParameter.Text,
                Options = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions, true),
                ChartLayout = ChartDesignerLayoutManager.CaptureLayout(chart)
            };
            var pFrm = new frmCreateSavedGraph();
            if (pFrm.Init(pGraphInfo))
            {
                pFrm.ShowDialog();
                if (!pFrm.m_bOK) return;
                if (string.IsNullOrEmpty(pGraphInfo.Name)) return;
                var pList = AssetService.GetInstance().GetGraphInfos();
                if (pList == null) pList = new List<GraphInfo>();
                // Comparison uses upper-cased names, so "Zone A" and "zone a" count as the same
                // saved graph.
                var nIndex = pList.FindIndex(item => item.Name.ToUpper() == pGraphInfo.Name.ToUpper());
                var bAdd = true;
                if (nIndex >= 0)
                {
                    pList[nIndex] = pGraphInfo;
                    bAdd = false;
                }
                else pList.Add(pGraphInfo);
                //Save the list back to database
                if (AssetService.GetInstance().SaveGraphInfoToDB(pList))
                {
                    if (DocWinData.Instance != null)
                    {
                        if (bAdd) DocWinData.Instance.AddGraphItem(pGraphInfo);
                        else DocWinData.Instance.UpdateGraphItems();
                    }
                }
            }
        }

        /// <summary>
        /// A click on a series entry in the legend opens the chart designer; clicks elsewhere, or
        /// on a 3D diagram, do nothing.
        /// </summary>
        private void chart_MouseClick(object sender, MouseEventArgs e)
        {
            if (chart.Diagram == null) return;
            if (chart.Diagram.GetType() == typeof(DevExpress.XtraCharts.XYDiagram3D)) return;
            DevExpress.XtraCharts.ChartHitInfo pHitInfo = chart.CalcHitInfo(e.X, e.Y);
            if (pHitInfo == null) return;
            if (!pHitInfo.InLegend) return;
            SeriesBase pSeries = pHitInfo.Series;
            if (pSeries == null) return;
            ChartDesignerLayoutManager.ShowDesigner(chart);
        }

        private void btnDesigner_Click(object sender, EventArgs e)
        {
            ChartDesignerLayoutManager.ShowDesigner(chart);
        }

        private void mnuReportSelected_Click(object sender, EventArgs e)
        {
            ShowAllAssetReport();
        }

        /// <summary>
        /// Scriptable set-up that takes asset type, IDs, parameter and absolute mode directly. An
        /// empty or null ID list falls back to the map selection; the result is true only when at
        /// least one asset ended up in the list.
        /// </summary>
        public async Task<bool> InitSemanticAsync(WaterAssetType assetType, List<string> assetIds, string parameter, bool absoluteValue)
        {
            m_bInit = true;
            try
            {
                m_nAssetType = assetType;
                if (!await InitControlAsync()) return false;
                var modelInfo = ModelService.GetInstance().ModelInfo;
                if (modelInfo == null) return false;
                m_nStartTime = modelInfo.OptionTime.GetReportStartTime();
                m_nTimeStep = modelInfo.OptionTime.GetReportTimeStep();
                m_nFlowUnit = ModelService.GetInstance().GetFlowUnit();
                m_nPressureUnit = ModelService.GetInstance().GetPressureUnit();
                m_bAbsoluteValue = absoluteValue;
                // Set under m_bInit so the change handler only stores the type and does not start
                // a second, unawaited population.
                cmbAssetType.SelectedIndex = (int)m_nAssetType;
                await PopulateListAsync(assetIds != null && assetIds.Count >= 1 ? assetIds : null);
                SelectParameterOrDefault(parameter);
                RefreshChart();
                Text = "Multiple Graph - " + m_nAssetType.ToString();
                return lstAssets.Items.Count > 0;
            }
            finally { m_bInit = false; }
        }

        /// <summary>
        /// Reports the current state: all listed IDs, the checked subset, the offered parameters,
        /// the chosen parameter and absolute mode.
        /// </summary>
        public WaterMultipleGraphDialogState ReadSemanticState()
        {
            return new WaterMultipleGraphDialogState
            {
                AssetType = m_nAssetType.ToString(),
                AssetIds = lstAssets.Items.Cast<object>().Select(item => Convert.ToString(item) ?? string.Empty).Where(item => !string.IsNullOrEmpty(item)).ToList(),
                CheckedAssetIds = GetAssetIDList(),
                AvailableParameters = cmbParameter.Items.Cast<object>().Select(item => Convert.ToString(item) ?? string.Empty).Where(item => !string.IsNullOrEmpty(item)).ToList(),
                Parameter = cmbParameter.Text,
                AbsoluteValue = m_bAbsoluteValue
            };
        }

        /// <summary>
        /// Switches asset type and repopulates from that type's map selection, keeping the current
        /// parameter when the new type still offers it.
        /// </summary>
        public async Task SetSemanticAssetTypeAsync(WaterAssetType assetType)
        {
            m_bInit = true;
            try
            {
                m_nAssetType = assetType;
                cmbAssetType.SelectedIndex = (int)m_nAssetType;
                await PopulateListAsync();
                SelectParameterOrDefault(cmbParameter.Text);
                RefreshChart();
                Text = "Multiple Graph - " + m_nAssetType.ToString();
            }
            finally { m_bInit = false; }
        }

        /// <summary>
        /// Checks exactly the listed items whose IDs appear in assetIds, ignoring case; null
        /// unchecks everything. The redraws queued by ItemCheck run after the direct RefreshChart
        /// here.
        /// </summary>
        public void SetSemanticCheckedAssetIds(List<string> assetIds)
        {
            var checkedIds = new HashSet<string>(assetIds ?? new List<string>(), StringComparer.OrdinalIgnoreCase);
            for (var index = 0; index < lstAssets.Items.Count; index++)
            {
                var assetId = Convert.ToString(lstAssets.Items[index]) ?? string.Empty;
                lstAssets.SetItemChecked(index, checkedIds.Contains(assetId));
            }
            RefreshChart();
        }

        /// <summary>
        /// An unknown or empty name selects the first parameter instead.
        /// </summary>
        public void SetSemanticParameter(string parameter)
        {
            SelectParameterOrDefault(parameter);
            RefreshChart();
        }

        /// <summary>
        /// Only the chart changes; report tables still show raw values.
        /// </summary>
        public void SetSemanticAbsoluteValue(bool absoluteValue)
        {
            m_bAbsoluteValue = absoluteValue;
            RefreshChart();
        }

        /// <summary>
        /// Renders the chart at its on-screen size to a PNG and returns the full path. An empty
        /// path becomes a timestamped file in the temp folder; a zero-sized chart throws because
        /// there is nothing to draw.
        /// </summary>
        public string ExportSemanticImage(string filePath)
        {
            if (chart.Width <= 0 || chart.Height <= 0) throw new InvalidOperationException("Multiple Graph chart is not ready to export.");
            if (string.IsNullOrWhiteSpace(filePath))
            {
                filePath = Path.Combine(Path.GetTempPath(), "cyvevel-multiple-graph-" + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + ".png");
            }
            else { filePath = Path.GetFullPath(filePath); }
            var directory = Path.GetDirectoryName(filePath);
            // Creates missing folders so saving to a new path does not fail.
            if (!string.IsNullOrWhiteSpace(directory)) { Directory.CreateDirectory(directory); }
            using (var bitmap = new Bitmap(chart.Width, chart.Height))
            {
                chart.DrawToBitmap(bitmap, new Rectangle(0, 0, chart.Width, chart.Height));
                bitmap.Save(filePath, ImageFormat.Png);
            }
            return filePath;
        }

        /// <summary>
        /// Setting Text on the drop-down-list combo selects the matching item, which fires
        /// cmbParameter_SelectedIndexChanged and redraws the chart.
        /// </summary>
        private void SelectParameterOrDefault(string requestedParameter)
        {
            if (!string.IsNullOrWhiteSpace(requestedParameter) && cmbParameter.Items.Contains(requestedParameter))
            {
                cmbParameter.Text = requestedParameter;
            }
            else if (cmbParameter.Items.Count > 0) cmbParameter.SelectedIndex = 0;
        }

        /// <summary>
        /// Copies the chart as drawn on screen, at its current size, to the clipboard as an image.
        /// </summary>
        private void btnCopy_Click(object sender, EventArgs e)
        {
            using (var bmp = new Bitmap(chart.Width, chart.Height))
            {
                chart.DrawToBitmap(bmp, new Rectangle(0, 0, chart.Width, chart.Height));
                Clipboard.SetImage(bmp);
            }
        }

        /// <summary>
        /// Replaces the list with the assets now selected on the map for the current type, keeping
        /// the parameter when still offered. The button is disabled while the async read runs so it
        /// cannot start a second overlapping rebuild.
        /// </summary>
        private async void btnRefreshSelection_Click(object sender, EventArgs e)
        {
            if (m_bInit) return;
            var pRegInfo = AssetService.GetInstance()?.AssetRegInfo;
            if (pRegInfo == null) return;
            var pFeatureLayer = AssetModule.GetAssetLayer((int)m_nAssetType);
            var pLayerMapping = pRegInfo.LayerMappingInfo((int)m_nAssetType);
            if (pFeatureLayer == null || pLayerMapping == null)
            {
                ServiceModule.ShowMsg("Could not locate the selected asset layer.", MessageCategory.Warning);
                return;
            }

            btnRefreshSelection.Enabled = false;
            try
            {
                var pSelectedAssetIDs = await LayerWrapper.GetSelectionIDList(pFeatureLayer, pLayerMapping.IDField);
                // With no selection the current list and chart are left as they are.
                if (pSelectedAssetIDs == null || pSelectedAssetIDs.Count < 1)
                {
                    ServiceModule.ShowMsg("Please select some assets to show multiple graphs.", MessageCategory.Warning);
                    return;
                }

                var sParameter = cmbParameter.Text;
                // Set only after the selection is read, so the list rebuild's check marks queue no
                // redraws; the finally block clears it on every exit path.
                m_bInit = true;
                await PopulateListAsync(pSelectedAssetIDs);
                SelectParameterOrDefault(sParameter);
                RefreshChart();
                Text = "Multiple Graph - " + m_nAssetType.ToString();
                NotifyWorkspacePresentationChanged();
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
            }
            finally
            {
                m_bInit = false;
                btnRefreshSelection.Enabled = true;
            }
        }

        /// <summary>
        /// Standard designer disposal of the component container before the base form is disposed.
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
        /// Designer-generated layout: a toolbar on top, a left panel with the parameter combo and
        /// the checked asset list, and the chart filling the rest. It also wires every event
        /// handler used by this form, including the hidden zero-level checkbox.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAssetGraphMultiple));
            this.toolStrip1 = new ClickThroughToolStrip();
            this.cmbAssetType = new System.Windows.Forms.ToolStripComboBox();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
            this.btnCopy = new System.Windows.Forms.ToolStripButton();
            this.btnReport = new System.Windows.Forms.ToolStripSplitButton();
            this.mnuReportSelected = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.btnDesigner = new System.Windows.Forms.ToolStripButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lstAssets = new System.Windows.Forms.CheckedListBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbParameter = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.chkShowZero = new System.Windows.Forms.CheckBox();
            this.chart = new DevExpress.XtraCharts.ChartControl();
            this.btnRefreshSelection = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmbAssetType,
            this.btnRefreshSelection,
            this.btnZoom,
            this.toolStripSeparator2,
            this.btnSave,
            this.btnCopy,
            this.btnReport,
            this.toolStripSeparator1,
            this.btnOptions,
            this.btnDesigner});
            this.toolStrip1.Location = new System.Drawing.Point(9, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(745, 27);
            this.toolStrip1.TabIndex = 20;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // cmbAssetType
            // 
            this.cmbAssetType.Name = "cmbAssetType";
            this.cmbAssetType.Size = new System.Drawing.Size(106, 27);
            this.cmbAssetType.SelectedIndexChanged += new System.EventHandler(this.cmbAssetType_SelectedIndexChanged);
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
            // btnCopy
            // 
            this.btnCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnCopy.Image = ((System.Drawing.Image)(resources.GetObject("btnCopy.Image")));
            this.btnCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(24, 24);
            this.btnCopy.Text = "Copy";
            this.btnCopy.ToolTipText = "Copy graph image to clipboard";
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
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
            this.panel1.Size = new System.Drawing.Size(210, 386);
            this.panel1.TabIndex = 21;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.lstAssets);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 54);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new System.Windows.Forms.Padding(9, 4, 9, 0);
            this.panel2.Size = new System.Drawing.Size(210, 332);
            this.panel2.TabIndex = 5;
            // 
            // lstAssets
            // 
            this.lstAssets.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstAssets.FormattingEnabled = true;
            this.lstAssets.Location = new System.Drawing.Point(9, 4);
            this.lstAssets.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.lstAssets.Name = "lstAssets";
            this.lstAssets.Size = new System.Drawing.Size(192, 328);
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
            this.panel3.Size = new System.Drawing.Size(210, 54);
            this.panel3.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 35);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(88, 15);
            this.label2.TabIndex = 5;
            this.label2.Text = "Selected assets:";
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
            this.chkShowZero.Location = new System.Drawing.Point(10, 32);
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
            this.chart.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.chart.Name = "chart";
            this.chart.RuntimeHitTesting = true;
            this.chart.Size = new System.Drawing.Size(535, 386);
            this.chart.TabIndex = 29;
            this.chart.CustomDrawSeriesPoint += new DevExpress.XtraCharts.CustomDrawSeriesPointEventHandler(this.chartResults_CustomDrawSeriesPoint);
            this.chart.MouseClick += new System.Windows.Forms.MouseEventHandler(this.chart_MouseClick);
            this.chart.MouseUp += new System.Windows.Forms.MouseEventHandler(this.chart_MouseUp);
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
            // frmAssetGraphMultiple
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(763, 422);
            this.Controls.Add(this.chart);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmAssetGraphMultiple";
            this.Padding = new System.Windows.Forms.Padding(9, 0, 9, 9);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Graph";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
