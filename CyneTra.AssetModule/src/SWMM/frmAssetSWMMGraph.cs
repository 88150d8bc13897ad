/*
 * Plots simulated time series for one sewer asset on a DevExpress chart in a form that a graph
 * workspace can host. The plot can sit beside a compare parameter, a system-wide bar pane, other
 * assets, other scenarios and SCADA samples. Init reads the asset's output rows (one dictionary of
 * parameter to value per reporting step) and its time window into fields, fills the combos and
 * scenario tree, and ends in RefreshChart. RefreshChart rebuilds every series from those fields
 * and the controls, so most handlers just change a selection and call it, while m_bInit silences
 * several handlers during Init. GraphInfo records carry a graph through saving, workspace capture
 * and Init(GraphInfo).
 */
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
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CyneTra.Core.Calibration;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using System.Threading.Tasks;
using CyneTra.Editor.SWMM;
using System.Linq;

namespace CyneTra.AssetModule.SWMM
{
    /// <summary>
    /// Keeps all plotting state in fields so RefreshChart can be rerun at any time; its only
    /// arguments force a fixed Y range instead of autoscaling.
    /// </summary>
    public class frmAssetSWMMGraph : Form, IGraphWorkspaceDocument, IGraphWorkspacePersistable
    {
        /// <summary>
        /// Object last passed to Init(object, ...), either a Raingage or an IAsset;
        /// AfterAssetSelected treats null here as a form that has not been set up yet.
        /// </summary>
        private object m_pAsset;
        /// <summary>
        /// Flow unit used for unit labels on axes and report captions; read again from the model
        /// wrapper on every Init.
        /// </summary>
        private SWMMFlowUnit m_nFlowUnit = SWMMFlowUnit.CFS;
        /// <summary>
        /// Chooses how X-axis labels are drawn: hours keeps the raw numeric value, every other
        /// option is rewritten in chart_CustomDrawAxisLabel.
        /// </summary>
        private TimeLabelOption m_nTimeLabelOption = TimeLabelOption.hrs;
        /// <summary>
        /// When set, SCADA points before the output start or after its end are dropped by the
        /// telemetry GetDatapoints overload.
        /// </summary>
        private bool m_bSnapSCADA = false;
        /// <summary>
        /// Output start time in days; chart_CustomDrawAxisLabel adds plotted hours divided by 24 to
        /// it, and the reports add step fractions of a day.
        /// </summary>
        private double m_rStartTime = 0;
        /// <summary>
        /// Output end in days, start plus periods times step seconds over 86400; zero when no
        /// output was read.
        /// </summary>
        private double m_rEndTime = 0;
        /// <summary>
        /// Output reporting step in seconds; divided by 3600 it gives the X spacing in hours
        /// between output points.
        /// </summary>
        private long m_nTimeStep = 3600;
        /// <summary>
        /// When set, every plotted Y and Y2 value is replaced by its magnitude.
        /// </summary>
        private bool m_bAbsoluteValue = false;
        /// <summary>
        /// Set by ConfigureDashboardMode; map selection, asset adding, map flashing and close-state
        /// saving all return early in this mode.
        /// </summary>
        private bool m_bDashboardMode;

        /// <summary>
        /// Id shown in titles and saved in GraphInfo; for a raingage it stays the raingage id even
        /// though output comes from a subcatchment.
        /// </summary>
        private string m_sID;
        private string m_sDescription;
        private SewerAssetType m_nAssetType;
        /// <summary>
        /// Conduit maximum depth and flow handed to the output reader; both are zero for every
        /// other asset type.
        /// </summary>
        private double m_rLinkMaxDepth = 0;
        private double m_rLinkMaxQ = 0;
        /// <summary>
        /// Asset whose output rows are read: the asset itself, or the active subcatchment fed by a
        /// raingage; extra scenarios are read for this asset too.
        /// </summary>
        private string m_sOutputAssetID;
        private SewerAssetType m_nOutputAssetType;
        /// <summary>
        /// One dictionary per reporting step, parameter name to value; the keys of the first row
        /// define the parameter lists, and a 'Status' key is never offered.
        /// </summary>
        private List<Dictionary<string, float>> m_pOutput;
        /// <summary>
        /// Graph options restored from a saved graph or the registration, then kept across later
        /// Init calls unless a GraphInfo brings its own options.
        /// </summary>
        private GraphOptionInfo m_pGraphOptions;
        /// <summary>
        /// System-wide output rows for the active scenario, offered as 'System - ' entries in the
        /// compare combo and drawn as bars.
        /// </summary>
        private List<Dictionary<string, float>> m_pSystemOutput;

        /// <summary>
        /// Output of the first comparison asset; only its first row's keys are used, to fill
        /// cmbOtherAssetParameter, while each plotted asset is read again in RefreshChart.
        /// </summary>
        private List<Dictionary<string, float>> m_pOtherAssetOutput;
        /// <summary>
        /// Type and id of the first comparison asset; the type limits later picks in btnAdd_Click
        /// and picks the node flag for the secondary unit label.
        /// </summary>
        private string m_sOtherAssetID;
        private SewerAssetType m_nOtherAssetType;
        /// <summary>
        /// SCADA samples for m_sID and the main parameter, reloaded by ResetTelemetryData; null
        /// when nothing was found.
        /// </summary>
        private List<TMDataPoint> m_pTelemetryData;
        /// <summary>
        /// True while an Init runs; the chkOtherAsset, cmbOtherAssetParameter and lstAssets check
        /// handlers return early so a restore does not redraw piece by piece.
        /// </summary>
        private bool m_bInit = false;
        /// <summary>
        /// Set while btnAdd_Click picks a comparison asset so AfterAssetSelected ignores picks;
        /// only btnSelect_Click clears it.
        /// </summary>
        private bool m_bAddingOtherNetwork = false;
        /// <summary>
        /// Lets ApplyCloseState run once even though both FormClosing and the workspace close hook
        /// call it.
        /// </summary>
        private bool m_bCloseStateApplied;

        /// <summary>
        /// Designer container, disposed in Dispose when present.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnZoom;
        private System.Windows.Forms.Panel panel1;
        private DevExpress.XtraCharts.ChartControl chart;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private System.Windows.Forms.ToolStripButton btnMap;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.TreeView treeScenario;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbParameter;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chkShowZero;
        private System.Windows.Forms.ComboBox cmbCompareParameter;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox chkTelemetryData;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton btnGraphOptions;
        private System.Windows.Forms.ToolStripSplitButton btnReport;
        private System.Windows.Forms.ToolStripMenuItem mnuAllParameterReport;
        private System.Windows.Forms.ToolStripButton btnSelect;
        private System.Windows.Forms.Label lblOtherAsset;
        private System.Windows.Forms.CheckBox chkOtherAsset;
        private System.Windows.Forms.ComboBox cmbOtherAssetParameter;
        private System.Windows.Forms.ToolStripButton btnSave;
        private System.Windows.Forms.ToolStripButton btnDesigner;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.CheckedListBox lstAssets;
        private System.Windows.Forms.ToolStrip toolStrip3;
        private System.Windows.Forms.ToolStripButton btnAdd;
        private System.Windows.Forms.ToolStripButton btnDelete;
        private System.Windows.Forms.ToolStripButton btnClear;
        private System.Windows.Forms.ToolStripButton btnCopy;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.Panel panel5;

        /// <summary>
        /// Reason the last Init returned false, or null after one that succeeded; Init shows a
        /// message box only for some failures, so hosts can read this instead.
        /// </summary>
        public string InitializationError { get; private set; }

        /// <summary>
        /// Records the message and clears m_bInit so no handler stays suppressed, then returns
        /// false so callers can return its result directly.
        /// </summary>
        private bool InitializationFailed(string message)
        {
            InitializationError = message;
            m_bInit = false;
            return false;
        }

        public bool IsDashboardMode => m_bDashboardMode;

        /// <summary>
        /// Main parameter text, never null, for the dashboard host to read.
        /// </summary>
        public string DashboardGraphParameter => cmbParameter.Text ?? string.Empty;

        /// <summary>
        /// Marks the form as a dashboard tile and lets DashboardTimeSeriesGraphMode restyle it.
        /// </summary>
        public void ConfigureDashboardMode()
        {
            m_bDashboardMode = true;
            DashboardTimeSeriesGraphMode.Apply(this);
        }

        /// <summary>
        /// Dashboard mode is set before Init so the flag is already in place, and applied again
        /// after Init has refilled the combos and tree. Returns false when Init fails or no output
        /// rows were read; otherwise the host's preferred parameter is selected.
        /// </summary>
        public bool InitDashboardAsset(object asset, string preferredParameter)
        {
            ConfigureDashboardMode();
            var initialized = Init(asset);
            if (!initialized || m_pOutput == null || m_pOutput.Count == 0) return false;

            ConfigureDashboardMode();
            DashboardTimeSeriesGraphMode.SelectParameter(cmbParameter, preferredParameter);
            return true;
        }

        /// <summary>
        /// Builds the controls only; nothing is plotted until an Init overload runs.
        /// </summary>
        public frmAssetSWMMGraph()
        {
            InitializeComponent();
        }

        #region IGraphWorkspaceDocument Implementation

        /// <summary>
        /// The form itself is the workspace page content.
        /// </summary>
        Form IGraphWorkspaceDocument.WorkspaceForm => this;

        /// <summary>
        /// Tab caption built from the current controls, so it changes whenever
        /// NotifyWorkspacePresentationChanged is raised.
        /// </summary>
        string IGraphWorkspaceDocument.WorkspaceTabCaption
        {
            get
            {
                // Falls back to 'Sewer' before any asset is loaded.
                var assetText = string.IsNullOrWhiteSpace(m_sID) ? "Sewer" : m_nAssetType.ToString() + " - " + m_sID;
                // The second parameter comes from whichever compare combo belongs to the current
                // mode.
                var thresholdParameter = chkOtherAsset.Checked ? cmbOtherAssetParameter.Text : cmbCompareParameter.Text;
                // Blank parameters are dropped, so one parameter shows without ' vs '; conduit C7
                // with P and Q selected gives 'Conduit - C7 — P vs Q'.
                var parameterText = string.Join(" vs ", new[] { cmbParameter.Text, thresholdParameter }
                    .Where(value => !string.IsNullOrWhiteSpace(value)));
                var detail = parameterText;
                return string.IsNullOrWhiteSpace(detail) ? assetText : assetText + " — " + detail;
            }
        }

        /// <summary>
        /// Tooltip puts the graph kind in front of the same caption.
        /// </summary>
        string IGraphWorkspaceDocument.WorkspaceTabTooltip => "Time Series - " + ((IGraphWorkspaceDocument)this).WorkspaceTabCaption;

        public event EventHandler WorkspacePresentationChanged;

        /// <summary>
        /// Hides the left panel and toolbar so the workspace can show the chart alone;
        /// PerformLayout lets the docked chart fill the freed space.
        /// </summary>
        void IGraphWorkspaceDocument.SetWorkspaceControlsVisible(bool visible)
        {
            panel1.Visible = visible;
            toolStrip2.Visible = visible;
            PerformLayout();
        }

        void IGraphWorkspaceDocument.OnWorkspaceActivated() => Focus();

        /// <summary>
        /// Reloads the asset from the current model and rebuilds everything through Init, carrying
        /// over the selections Init would reset. Runs synchronously and returns a finished task; a
        /// missing asset throws.
        /// </summary>
        Task IGraphWorkspaceDocument.RefreshWorkspaceDataAsync()
        {
            // Selections are read first because Init clears and refills all three combos and
            // rebuilds the scenario tree.
            var parameter = cmbParameter.Text;
            var threshold = cmbCompareParameter.Text;
            var otherParameter = cmbOtherAssetParameter.Text;
            // Only checked, non-gray scenarios are kept; gray marks the active scenario, which
            // PopulateTree checks again on its own.
            var checkedScenarios = treeScenario.Nodes.Count < 1
                ? new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                : new HashSet<string>(GetAllNodes(treeScenario.Nodes[0])
                    .Where(node => node.Checked && node.ForeColor != SystemColors.GrayText)
                    .Select(node => node.Name), StringComparer.OrdinalIgnoreCase);
            var modelInfo = ModelService.GetInstance().SWMMModelInfo;
            // Looked up again by type and id so the asset as it exists in the current scenario is
            // plotted, not the object from the last Init.
            var updatedModel = modelInfo?.GetModelElmInfo(m_nAssetType, m_sID, 0, true);
            if (updatedModel == null)
                throw new InvalidOperationException("Asset '" + m_sID + "' is unavailable in the current scenario.");
            // If Init fails nothing is restored and InitializationError holds the reason.
            if (Init(updatedModel))
            {
                // Main parameter first, since its change handler rebuilds the compare combo, then
                // the compare selections.
                WinControl.SelectComboItem(cmbParameter, parameter, "");
                WinControl.SelectComboItem(cmbCompareParameter, threshold, "");
                WinControl.SelectComboItem(cmbOtherAssetParameter, otherParameter, "");
                // Scenario names are matched ignoring case; names no longer in the tree are
                // dropped.
                if (treeScenario.Nodes.Count > 0)
                    foreach (var node in GetAllNodes(treeScenario.Nodes[0]))
                        if (node.ForeColor != SystemColors.GrayText && checkedScenarios.Contains(node.Name)) node.Checked = true;
                // Draws once more after the parameter and scenario selections are back in place.
                RefreshChart();
                NotifyWorkspacePresentationChanged();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Same close logic as FormClosing; m_bCloseStateApplied keeps it to one run.
        /// </summary>
        void IGraphWorkspaceDocument.OnWorkspaceClosing() => ApplyCloseState();

        #endregion

        /// <summary>
        /// Snapshot of the current graph for the workspace to persist, in the shape btnSave_Click
        /// writes but without chart layout or name. Comparison assets are the checked ids of
        /// lstAssets joined with ';', the format Init(GraphInfo) reads back.
        /// </summary>
        public GraphInfo CaptureWorkspaceGraphInfo()
        {
            var info = new GraphInfo
            {
                GraphType = GraphType.Parameter,
                AssetType = (int)m_nAssetType,
                AssetId = m_sID,
                Parameter = cmbParameter.Text,
                Options = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions, true),
                Scenarios = treeScenario.Nodes.Count < 1
                    ? new List<string>()
                    : GetAllNodes(treeScenario.Nodes[0])
                        .Where(node => node.Checked && node.ForeColor != SystemColors.GrayText && !string.IsNullOrWhiteSpace(node.Name))
                        .Select(node => node.Name)
                        .ToList()
            };

            // In other-asset mode the compare parameter comes from cmbOtherAssetParameter;
            // otherwise from cmbCompareParameter, which may hold a 'System - ' entry.
            if (chkOtherAsset.Checked)
            {
                var otherAssetIds = Enumerable.Range(0, lstAssets.Items.Count)
                    .Where(lstAssets.GetItemChecked)
                    .Select(index => Convert.ToString(lstAssets.Items[index]))
                    .Where(id => !string.IsNullOrWhiteSpace(id));
                info.CompareAssetType = (int)m_nOtherAssetType;
                info.CompareAssetId = string.Join(";", otherAssetIds);
                info.CompareParameter = cmbOtherAssetParameter.Text;
            }
            else
            {
                info.CompareParameter = cmbCompareParameter.Text;
            }
            return info;
        }

        /// <summary>
        /// Tells the workspace to re-read caption and tooltip; raised after any change that alters
        /// them.
        /// </summary>
        private void NotifyWorkspacePresentationChanged()
        {
            WorkspacePresentationChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Lists the active scenario (or 'Base') then checked tree scenarios without repeats; the
        /// gray node is checked too, so Distinct drops it: active 'Base' with 'S1' checked gives
        /// 'Base, S1'.
        /// </summary>
        private string GetWorkspaceScenarioCaption()
        {
            var scenarios = new List<string>();
            var activeScenario = AssetService.GetInstance()?.AssetRegInfo?.ActiveScenario;
            if (string.IsNullOrWhiteSpace(activeScenario)) activeScenario = "Base";
            scenarios.Add(activeScenario);
            if (treeScenario.Nodes.Count > 0)
            {
                scenarios.AddRange(GetAllNodes(treeScenario.Nodes[0])
                    .Where(node => node.Checked && !string.IsNullOrWhiteSpace(node.Name))
                    .Select(node => node.Name));
            }
            return string.Join(", ", scenarios.Distinct(StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Restores a saved graph: finds the asset in the current model, rebuilds the comparison
        /// list, then hands over to Init(object, ...) with the GraphInfo so saved parameters,
        /// options and scenarios are applied. m_bInit is raised first so checkbox and list handlers
        /// stay quiet throughout.
        /// </summary>
        public bool Init(GraphInfo pGraphInfo)
        {
            InitializationError = null;
            m_bInit = true;
            var modelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (modelInfo == null)
                return InitializationFailed("Sewer model is unavailable.");

            var model = modelInfo.GetModelElmInfo(
                (SewerAssetType)pGraphInfo.AssetType,
                pGraphInfo.AssetId,
                0,
                true);

            if (model == null)
                return InitializationFailed(
                    $"Asset '{pGraphInfo.AssetId}' (type {pGraphInfo.AssetType}) was not found.");

            // The list is rebuilt from the saved ids alone, so ids from a graph shown earlier in
            // this form are discarded.
            lstAssets.Items.Clear();

            if (!string.IsNullOrEmpty(pGraphInfo.CompareAssetId))
            {
                // Walks the ';'-joined id list written by btnSave_Click and
                // CaptureWorkspaceGraphInfo one id per pass, using StringHandling's token helpers,
                // until the remainder is empty.
                for (var remainder = pGraphInfo.CompareAssetId;
                     !string.IsNullOrEmpty(remainder);
                     remainder = StringHandling.TrimFirstToken(remainder, ";"))
                {
                    var otherAssetId = StringHandling.GetFirstToken(remainder, ";");

                    // Only the first id reads output and sets the comparison type, with
                    // allowMissingOutput so a saved comparison still restores when that asset has
                    // no output; later ids share the saved CompareAssetType and are only listed.
                    if (lstAssets.Items.Count < 1)
                    {
                        if (SetOtherAsset(pGraphInfo.CompareAssetType, otherAssetId, true))
                        {
                            chkOtherAsset.Checked = true;
                        }
                    }

                    // Each id is listed and checked whether or not SetOtherAsset succeeded;
                    // RefreshChart skips ids that yield no points.
                    lstAssets.Items.Add(otherAssetId);

                    lstAssets.SetItemChecked(
                        lstAssets.Items.Count - 1,
                        true);
                }
            }

            // bPopulateTree is true so saved scenario checks land on a freshly built tree.
            var initialized = Init(model, true, pGraphInfo);
            m_bInit = false;

            return initialized;
        }

        /// <summary>
        /// Main loader: resolves which asset supplies output, validates it, reads output and time
        /// info, fills the parameter combo and, when asked, the scenario tree, applies any
        /// GraphInfo and draws. With pGraphInfo null missing output is an error; with a GraphInfo
        /// the form still opens on an empty chart.
        /// </summary>
        public bool Init(object pAsset, bool bPopulateTree = true, GraphInfo pGraphInfo = null)
        {
            InitializationError = null;
            m_bInit = true;
            m_pAsset = pAsset;
            if (m_pAsset == null) return InitializationFailed("No asset was supplied.");

            var modelInfo = ModelService.GetInstance().SWMMModelInfo;

            // A raingage is plotted from the active subcatchment it feeds, while titles and the
            // saved id stay the raingage's.
            Raingage raingage = m_pAsset as Raingage;
            IAsset assetInfo;
            int nAssetType;
            if (raingage != null)
            {
                if (modelInfo == null) return InitializationFailed("Sewer model is unavailable.");
                Subcatchment subcatchment = modelInfo.GetActiveSubcatchmentForRaingage(raingage.AssetId);
                if (subcatchment == null)
                {
                    var message = "Raingage '" + raingage.AssetId + "' has no associated active subcatchment to supply rainfall output.";
                    ServiceModule.ShowMsg(message, MessageCategory.Warning, null);
                    return InitializationFailed(message);
                }
                assetInfo = subcatchment;
                // The shown type is RainGage but m_nOutputAssetType is Subcatchment; the parameter
                // list is later cut to keys containing 'Rainfall'.
                nAssetType = (int)SewerAssetType.RainGage;
                m_sID = raingage.AssetId;
                m_sDescription = raingage.Description;
                m_nOutputAssetType = SewerAssetType.Subcatchment;
                m_sOutputAssetID = subcatchment.AssetId;
            }
            else
            {
                IAsset assetCheck = m_pAsset as IAsset;
                if (assetCheck == null)
                {
                    ServiceModule.ShowMsg("Please select a digital twin asset to view graph.", MessageCategory.Warning, null);
                    return InitializationFailed("The selected object is not a Digital Twin asset.");
                }
                assetInfo = assetCheck;
                // A negative type means the asset is not a node, link or subcatchment; it is
                // rejected below, after the active check.
                nAssetType = ModelWrapper.GetAssetType(assetInfo);
                m_sID = assetInfo.AssetId;
                m_sDescription = assetInfo.Description;
                m_nOutputAssetType = (SewerAssetType)nAssetType;
                m_sOutputAssetID = m_sID;
            }
            int nNetworkIndex = -1;
            if (m_sDescription != null) m_sDescription = m_sDescription.Trim();
            // The network index is what the output reader is given to locate this asset.
            nNetworkIndex = assetInfo.NetworkIndex;
            if (!assetInfo.Active)
            {
                ServiceModule.ShowMsg("Please select an active asset to view graph.", MessageCategory.Warning, null);
                return InitializationFailed("Asset '" + m_sID + "' is inactive in the current scenario.");
            }
            if (nAssetType < 0)
            {
                ServiceModule.ShowMsg("Please select a node, link or subcatchment to view graph.", MessageCategory.Warning, null);
                return InitializationFailed("Asset '" + m_sID + "' is not a supported node, link or subcatchment.");
            }
            var assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (assetRegInfo == null) return InitializationFailed("Asset registration is unavailable.");
            // Options survive a later Init unless a GraphInfo carries its own, so picking another
            // asset keeps the user's settings; the first Init always restores them.
            if (m_pGraphOptions == null || pGraphInfo?.Options != null)
                m_pGraphOptions = GraphOptionPersistence.Restore(pGraphInfo, assetRegInfo);
            m_bAbsoluteValue = m_pGraphOptions.AbsoluteValues.Value;
            m_nAssetType = (SewerAssetType)nAssetType;
            m_nTimeLabelOption = m_pGraphOptions.TimeLabel.Value;
            var sActiveScenario = assetRegInfo.ActiveScenario;
            // Conduit limits, or zeros for anything else, go to the reader together with the
            // registration's flow and output precision.
            GetLinkValues(assetInfo, ref m_rLinkMaxDepth, ref m_rLinkMaxQ);

            // Reads rows for the output asset (the subcatchment for a raingage); the last argument
            // is true only when opening without a GraphInfo.
            m_pOutput = AssetModule.ReadSWMMOutputTSData(
                sActiveScenario,
                (int)m_nOutputAssetType,
                nNetworkIndex,
                m_rLinkMaxDepth,
                m_rLinkMaxQ,
                assetRegInfo.FlowPrecision,
                assetRegInfo.OutputPrecision,
                pGraphInfo == null);

            var hasOutput = m_pOutput != null && m_pOutput.Count > 0;

            // Without output a fresh open fails, but a restore goes on with empty output so its
            // saved selections can still be shown.
            if (!hasOutput && pGraphInfo == null)
                return InitializationFailed(
                    $"No simulation output for '{m_sID}' (network index {nNetworkIndex}) in scenario '{sActiveScenario}'.");

            if (hasOutput)
            {
                // System output and time info are read only when the asset has output.
                m_pSystemOutput = AssetModule.ReadSWMMSystemTSData(sActiveScenario);

                long nPeriods = 0;
                string message = "";
                // Fills start time in days, step in seconds and the period count for the active
                // scenario; a failure is shown and fails Init.
                if (!AssetModule.ReadSWMMOutputTimeInfo(
                        sActiveScenario,
                        ref m_rStartTime,
                        ref m_nTimeStep,
                        ref nPeriods,
                        ref message,
                        true))
                {
                    ServiceModule.ShowMsg(message, MessageCategory.Warning, null);
                    return InitializationFailed(message);
                }

                // Step 900 s and 96 periods give 96 × 900 / 86400 = 1.0, so the output ends one
                // day after it starts.
                m_rEndTime = m_rStartTime + (nPeriods * m_nTimeStep) / 86400.0;
            }
            else
            {
                // Restoring without output uses a zero time window and an hourly step.
                m_pSystemOutput = null;
                m_rStartTime = 0;
                m_rEndTime = 0;
                m_nTimeStep = 3600;
            }

            m_bSnapSCADA = m_pGraphOptions.SnapScadaToOutputRange.Value;
            cmbParameter.Items.Clear();
            if (hasOutput)
            {
                // Keys of the first row stand for all rows; 'Status' is never offered, and
                // raingages list only keys containing 'Rainfall'.
                foreach (var item in m_pOutput[0])
                {
                    if (item.Key == "Status") continue;
                    if (m_nAssetType == SewerAssetType.RainGage)
                    {
                        if (item.Key.IndexOf("Rainfall") < 0) continue;
                    }
                    cmbParameter.Items.Add(item.Key);
                }
            }
            else EnsureComboItem(cmbParameter, pGraphInfo.Parameter);
            if (cmbParameter.Items.Count > 0)
            {
                // Preselects 'Rainfall' for raingages, or the parameter last used for this asset
                // type as stored by ApplyCloseState; if that is not listed, the first entry is
                // taken.
                string sParameter = m_nAssetType == SewerAssetType.RainGage ? "Rainfall" : assetRegInfo.GetActiveGraphParameter((int)m_nAssetType);
                if (!string.IsNullOrEmpty(sParameter)) WinControl.SelectComboItem(cmbParameter, sParameter);
                if (cmbParameter.SelectedIndex < 0) cmbParameter.SelectedIndex = 0;
            }
            // Flow unit is read each Init so unit labels follow the current model.
            m_nFlowUnit = ModelWrapper.GetSWMMFlowUnit();

            // AfterAssetSelected passes false when switching asset type on an open graph, so the
            // scenario checks survive.
            if (bPopulateTree) PopulateTree();
            this.Text = "Graph - Time Series - " + m_nAssetType.ToString() + " - " + m_sID + (string.IsNullOrEmpty(m_sDescription) ? "" : ", " + m_sDescription);
            // Shows the compare combo matching chkOtherAsset before saved selections are applied.
            SetCompareParameterControls();

            if (pGraphInfo != null)
            {
                // For a raingage only a saved 'Rainfall' parameter is applied; any other saved
                // parameter is ignored.
                if (m_nAssetType != SewerAssetType.RainGage || string.Equals(pGraphInfo.Parameter, "Rainfall", StringComparison.OrdinalIgnoreCase))
                {
                    // EnsureComboItem adds the saved value when current output lacks it, so the
                    // selection still shows.
                    EnsureComboItem(cmbParameter, pGraphInfo.Parameter);
                    WinControl.SelectComboItem(cmbParameter, pGraphInfo.Parameter);
                }
                // A saved comparison asset switches to other-asset mode: its type and first id
                // become the comparison identity and checking the box shows the other-asset combo.
                if (!string.IsNullOrEmpty(pGraphInfo.CompareAssetId))
                {
                    m_nOtherAssetType = (SewerAssetType)pGraphInfo.CompareAssetType;
                    m_sOtherAssetID = StringHandling.GetFirstToken(pGraphInfo.CompareAssetId, ";");
                    lblOtherAsset.Text = "Selected " + m_nOtherAssetType.ToString() + "(s):";
                    EnsureComboItem(cmbOtherAssetParameter, pGraphInfo.CompareParameter);
                    chkOtherAsset.Checked = true;
                    WinControl.SelectComboItem(cmbOtherAssetParameter, pGraphInfo.CompareParameter);
                }
                else
                {
                    EnsureComboItem(cmbCompareParameter, pGraphInfo.CompareParameter);
                    WinControl.SelectComboItem(cmbCompareParameter, pGraphInfo.CompareParameter);
                }

                // Saved scenarios are checked only if present in the rebuilt tree and not the gray
                // active node.
                if (pGraphInfo.Scenarios != null && pGraphInfo.Scenarios.Count > 0)
                {
                    if (treeScenario.Nodes.Count > 0)
                    {
                        var allNodes = GetAllNodes(treeScenario.Nodes[0]);
                        foreach (var node in allNodes)
                        {
                            if (node.Checked) continue;
                            if (node.ForeColor == SystemColors.GrayText) continue;
                            var index = node.Name;
                            if (string.IsNullOrEmpty(index)) continue;
                            if (pGraphInfo.Scenarios.Contains(index))
                            {
                                node.Checked = true;
                            }
                        }
                    }
                }
            }
            // Drawn once at the end; m_bInit is cleared only after it, then the workspace is told
            // the caption may have changed.
            RefreshChart();
            m_bInit = false;
            NotifyWorkspacePresentationChanged();
            return true;
        }

        /// <summary>
        /// Fills conduit maximum depth and flow from the asset object; any non-Conduit gets zeros.
        /// </summary>
        private void GetLinkValues(IAsset pAsset, ref double rMaxDepth, ref double rMaxQ)
        {
            rMaxDepth = 0;
            rMaxQ = 0;
            if (pAsset is Conduit)
            {
                Conduit pSWMMLink = (Conduit)pAsset;
                rMaxDepth = pSWMMLink.DepthMax;
                rMaxQ = pSWMMLink.GetMaxQ();
            }
        }

        /// <summary>
        /// Same as the other overload but finds the conduit by exact id in the model's Conduits;
        /// returns zeros when the type is not Conduit, the id is empty, or nothing matches.
        /// </summary>
        private void GetLinkValues(SewerAssetType nAssetType, string sID, ref double rMaxDepth, ref double rMaxQ)
        {
            rMaxDepth = 0;
            rMaxQ = 0;
            if (nAssetType == SewerAssetType.Conduit && !string.IsNullOrEmpty(sID))
            {
                var modelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (modelInfo == null || modelInfo.Conduits == null) return;
                var pSWMMLink = modelInfo.Conduits.FirstOrDefault(p => p.AssetId == sID);
                if (pSWMMLink == null) return;
                rMaxDepth = pSWMMLink.DepthMax;
                rMaxQ = pSWMMLink.GetMaxQ();
            }
        }

        /// <summary>
        /// Rebuilds the scenario tree with 'Base' as root and each scenario under its parent,
        /// marking the active one gray, checked and '(Current)'. With no scenarios at all the
        /// existing tree is left untouched.
        /// </summary>
        private void PopulateTree()
        {
            var allScenarios = AssetService.GetInstance().GetScenarioInfos();
            if (allScenarios == null || allScenarios.Count < 1) return;
            var activeScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;

            treeScenario.Nodes.Clear();
            treeScenario.CheckBoxes = true;
            var baseNode = new TreeNode()
            {
                Name = "Base",
                Text = "Base"
            };

            // An empty active scenario counts as Base; names are compared ignoring case through
            // ToUpper.
            if (string.IsNullOrEmpty(activeScenario) || activeScenario.ToUpper() == "BASE")
            {
                baseNode.ForeColor = SystemColors.GrayText;
                baseNode.Checked = true;
                baseNode.Text = "Base (Current)";
            }

            treeScenario.Nodes.Add(baseNode);

            // Direct children of Base are scenarios whose Parenent is 'BASE' in any case; with
            // none the tree holds only Base and is not expanded.
            var childScenarios = allScenarios.Where(p => p.Parenent.ToUpper() == "BASE").ToList();
            if (childScenarios.Count < 1) return;
            AddBranchNodes(allScenarios, childScenarios, baseNode, activeScenario);

            treeScenario.ExpandAll();
        }

        /// <summary>
        /// Depth-first: each scenario is added under its parent node, then its own children
        /// (Parenent equal to its name, ignoring case) below it. Scenarios with an empty name are
        /// skipped along with their branches.
        /// </summary>
        private void AddBranchNodes(List<ScenarioInfo> pAllScenarios, List<ScenarioInfo> pList, TreeNode pParentNode, string sActiveScenario)
        {
            foreach (var item in pList)
            {
                var sName = item.Name;
                if (string.IsNullOrEmpty(sName)) continue;

                var newNode = new TreeNode()
                {
                    Name = sName,
                    Text = sName
                };

                // The gray color set here is what the tree handlers and every scenario loop test
                // to keep the active scenario locked and out of the extra-scenario series.
                if (!string.IsNullOrEmpty(sActiveScenario) && sName.ToUpper() == sActiveScenario.ToUpper())
                {
                    newNode.ForeColor = SystemColors.GrayText;
                    newNode.Checked = true;
                    newNode.Text = sName + " (Current)";
                }

                pParentNode.Nodes.Add(newNode);

                var childScenarios = pAllScenarios.Where(p => p.Parenent.ToUpper() == sName.ToUpper()).ToList();

                if (childScenarios == null || childScenarios.Count < 1)
                {
                    continue;
                }

                AddBranchNodes(pAllScenarios, childScenarios, newNode, sActiveScenario);
            }
        }

        /// <summary>
        /// Turns output rows into chart points: X is hours, one step per row, Y the chosen
        /// parameter and Y2 the compare parameter (0 when none). With step 900 s each row adds 0.25
        /// h, so row 0 is at X 0.25 and row 3 at X 1.0.
        /// </summary>
        private List<TSPoint> GetDatapoints(
                    List<Dictionary<string, float>> m_pOutput,
                    string sParameter,
                    string sParameter2,
                    double nStartTime = 0,
                    long nTimeStep = 3600)
        {
            // No parameter gives null; output whose first row lacks the parameter gives an empty
            // list.
            if (string.IsNullOrEmpty(sParameter))
                return null;

            try
            {
                var pDataList = new List<TSPoint>();

                double initialX = 0;
                double nTStepInHours = nTimeStep / 3600.0;

                if (m_pOutput != null && m_pOutput.Count > 0)
                {
                    // Only the first row is checked for the key; later rows are indexed directly.
                    if (m_pOutput[0].ContainsKey(sParameter))
                    {
                        for (int i = 0; i < m_pOutput.Count; i++)
                        {
                            float yValue = m_pOutput[i][sParameter];

                            if (m_bAbsoluteValue)
                            {
                                yValue = Math.Abs(yValue);
                            }

                            float y2Value = 0;

                            if (!string.IsNullOrEmpty(sParameter2))
                            {
                                y2Value = m_pOutput[i][sParameter2];

                                if (m_bAbsoluteValue)
                                {
                                    y2Value = Math.Abs(y2Value);
                                }
                            }

                            // X starts at one step rather than zero, the same (i + 1) offset the
                            // reports use for their time column.
                            pDataList.Add(new TSPoint
                            {
                                X = initialX + ((i + 1) * nTStepInHours),
                                Y = yValue,
                                Y2 = y2Value
                            });
                        }
                    }
                }

                return pDataList;
            }
            catch (Exception ex)
            {
                // Any failure inside, such as a compare key missing from a row, is shown as a
                // warning and yields null.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning, null);
                return null;
            }
        }

        /// <summary>
        /// Reads one asset's output by id from any scenario and converts it at that scenario's own
        /// step. Serves comparison assets and extra scenarios; returns null when registration, rows
        /// or time info are missing.
        /// </summary>
        private List<TSPoint> GetDatapoints(string sScenario, SewerAssetType nAssetType, string sID, string sParameter, string sParameter2)
        {
            var assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (assetRegInfo == null) return null;

            List<Dictionary<string, float>> data = null;

            double rMaxDepth = 0;
            double rMaxQ = 0;
            // Conduit limits are looked up by id, since only type and id are known here.
            GetLinkValues(nAssetType, sID, ref rMaxDepth, ref rMaxQ);
            data = AssetModule.ReadSWWMMOutputTSData(sScenario, (int)nAssetType, sID, rMaxDepth, rMaxQ, assetRegInfo.FlowPrecision, assetRegInfo.OutputPrecision);
            if (data == null || data.Count < 1) return null;

            double nStartTime = 0;
            long nTimeStep = 3600;
            long nPeriods = 0;
            string sMessage = "";
            // A failed time read is shown and gives null; on success only the step affects X, so
            // points count from that run's first step.
            if (!AssetModule.ReadSWMMOutputTimeInfo(sScenario, ref nStartTime, ref nTimeStep, ref nPeriods, ref sMessage, true))
            {
                ServiceModule.ShowMsg(sMessage, MessageCategory.Warning, null);
                return null;
            }

            return GetDatapoints(data, sParameter, sParameter2, nStartTime, nTimeStep);
        }

        /// <summary>
        /// Returns root and all descendants in pre-order, root first.
        /// </summary>
        private List<TreeNode> GetAllNodes(TreeNode root)
        {
            var rt = new List<TreeNode>();
            rt.Add(root);
            foreach (TreeNode n in root.Nodes)
            {
                rt.AddRange(GetAllNodes(n));
            }
            return rt;
        }

        /// <summary>
        /// Adds a value the combo lacks, compared ignoring case, so a saved selection can show even
        /// when current output does not list it; a null combo or blank value does nothing.
        /// </summary>
        private static void EnsureComboItem(ComboBox comboBox, string value)
        {
            if (comboBox == null || string.IsNullOrWhiteSpace(value)) return;
            if (!comboBox.Items.Cast<object>().Any(item => string.Equals(Convert.ToString(item), value, StringComparison.OrdinalIgnoreCase)))
                comboBox.Items.Add(value);
        }

        /// <summary>
        /// Picks a KnownColor from index 28 up to the second-to-last, since Random.Next excludes
        /// its upper bound; it pairs each extra scenario's two series in one color.
        /// </summary>
        private Color GetRandomColor()
        {
            Random random = new Random();
            var values = (KnownColor[])Enum.GetValues(typeof(KnownColor));
            var knownColor = values[random.Next(28, values.Length - 1)];
            return Color.FromKnownColor(knownColor);
        }

        /// <summary>
        /// Checked, non-empty ids in list order, passed to the description lookup for legend
        /// labels.
        /// </summary>
        private List<string> GetAssetIDList()
        {
            var ids = new List<string>();
            for (int index = 0; index < lstAssets.Items.Count; index++)
            {
                if (lstAssets.GetItemCheckState(index) != CheckState.Checked) continue;

                var id = lstAssets.Items[index].ToString();

                if (string.IsNullOrEmpty(id)) continue;

                ids.Add(id);
            }

            return ids;
        }

        /// <summary>
        /// Rebuilds every series from fields and controls: the main parameter, then at most one of
        /// a compare line, a system bar pane or comparison-asset lines, then extra scenarios and
        /// SCADA. bSetRange fixes the Y axis to rMin..rMax; otherwise it autoscales.
        /// </summary>
        private void RefreshChart(bool bSetRange = false, double rMax = 0, double rMin = 0)
        {
            var assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (assetRegInfo == null) return;

            bool bIsSystem = false;
            string sCompareParameter = "";
            string sParameter = "";
            string sOtherParameter = "";

            // Mode is decided once: other-asset mode uses only cmbOtherAssetParameter; otherwise a
            // 'System - ' entry becomes a system key in sParameter and anything else a plain
            // compare parameter.
            if (chkOtherAsset.Checked)
            {
                sOtherParameter = cmbOtherAssetParameter.Text;
            }
            else
            {
                if (!string.IsNullOrEmpty(cmbCompareParameter.Text) && cmbCompareParameter.Text.IndexOf("System -") >= 0)
                {
                    // The system key is the text after the first '-', read the same way in
                    // btnReport_Click.
                    sParameter = StringHandling.TrimFirstToken(cmbCompareParameter.Text, "-");
                    bIsSystem = true;
                }
                else
                {
                    sCompareParameter = cmbCompareParameter.Text;
                }
            }

            // Main points carry both Y and Y2, so one list feeds the main line and the compare
            // line.
            var dataPoints = GetDatapoints(
                m_pOutput,
                cmbParameter.Text,
                sCompareParameter,
                m_rStartTime,
                m_nTimeStep);

            var pollutants = ModelWrapper.GetPollutantList();
            var nBODPollutantName = ModelWrapper.GetBODPollutantName();

            bool bIsNode = assetRegInfo.IsNode((int)m_nAssetType, false);
            // Unit labels depend on flow unit, pollutants and whether the type is a node; the
            // comparison-asset label uses the other type's node flag.
            var unit = SWMMModelInfo.GetUnitLabel(m_nFlowUnit, cmbParameter.Text, pollutants, nBODPollutantName, assetRegInfo.SWMMUnitInfos, bIsNode);

            string otherUnit = "";

            if (bIsSystem)
                otherUnit = SWMMModelInfo.GetUnitLabel(m_nFlowUnit, sParameter, pollutants, nBODPollutantName, assetRegInfo.SWMMUnitInfos, bIsNode);
            else if (!string.IsNullOrEmpty(sOtherParameter))
                otherUnit = SWMMModelInfo.GetUnitLabel(m_nFlowUnit, sOtherParameter, pollutants, nBODPollutantName, assetRegInfo.SWMMUnitInfos, assetRegInfo.IsNode((int)m_nOtherAssetType, false));
            else
                otherUnit = SWMMModelInfo.GetUnitLabel(m_nFlowUnit, sCompareParameter, pollutants, nBODPollutantName, assetRegInfo.SWMMUnitInfos, bIsNode);

            // bIsNodeDif is true only in system mode, since sParameter is set nowhere else.
            bool bHasOtherParam = !string.IsNullOrWhiteSpace(sCompareParameter);
            bool bIsNodeDif = !string.IsNullOrWhiteSpace(sParameter);
            bool bIsOtherAsset = !string.IsNullOrWhiteSpace(sOtherParameter);

            // Every series is removed; nothing from the previous draw is reused.
            chart.Series.Clear();

            var currentScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            if (string.IsNullOrEmpty(currentScenario)) currentScenario = "Base";

            // Created on each call, but attached to the diagram only under the condition further
            // down.
            var secondaryAxis = new SecondaryAxisY("SecondaryY");

            // Titled when a second axis is needed: a compare or system parameter, or comparison
            // assets plotting a parameter other than the main one.
            if (bHasOtherParam || bIsNodeDif || (bIsOtherAsset && sOtherParameter != cmbParameter.Text))
            {
                var axisLabel = cmbCompareParameter.Text;

                if (bIsSystem) axisLabel = sParameter;
                else if (!string.IsNullOrEmpty(sOtherParameter)) axisLabel = sOtherParameter;

                secondaryAxis.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
                secondaryAxis.Title.Alignment = StringAlignment.Center;
                secondaryAxis.Title.Text = axisLabel + (string.IsNullOrEmpty(otherUnit) ? "" : " (" + otherUnit + ")");
                // System bars keep zero in view, and the title font is halved in that mode.
                secondaryAxis.WholeRange.AlwaysShowZeroLevel = bIsNodeDif;

                if (bIsNodeDif)
                {
                    var stTitleFont = secondaryAxis.Title.Font;
                    secondaryAxis.Title.Font = new Font(stTitleFont.FontFamily, stTitleFont.Size / 2, stTitleFont.Style);
                }
            }

            // Legend text names the scenario; in other-asset mode it also names this asset, by
            // description with id when the options ask for descriptions.
            string vSeriesLabel1 = cmbParameter.Text + " (" + currentScenario + ")";

            if (chkOtherAsset.Checked)
            {
                var assetLegendName = m_sID;

                if (m_pGraphOptions.LegendLabelField == GraphLegendLabelField.Description && !string.IsNullOrEmpty(m_sDescription))
                    assetLegendName = m_sDescription + "(" + m_sID + ")";

                vSeriesLabel1 = m_nAssetType.ToString() + " - " + assetLegendName + ": " + vSeriesLabel1;
            }

            var series1 = new Series(vSeriesLabel1, ViewType.Line);
            series1.DataSource = dataPoints;
            chart.Series.Add(series1);

            series1.ArgumentScaleType = ScaleType.Numerical;
            series1.ArgumentDataMember = "X";
            series1.ValueScaleType = ScaleType.Numerical;
            series1.ValueDataMembers.AddRange(new string[] { "Y" });

            // A fixed main color whenever anything is compared, so the compare line can copy it
            // and differ only in dash style.
            if (bHasOtherParam || bIsNodeDif || bIsOtherAsset)
                series1.View.Color = Color.DeepSkyBlue;

            string vSeriesLabel2 = "";

            if (bIsOtherAsset)
                vSeriesLabel2 = m_nOtherAssetType.ToString() + " " + m_sOtherAssetID + ": ";

            vSeriesLabel2 = vSeriesLabel2
                + (bIsOtherAsset ? sOtherParameter : cmbCompareParameter.Text)
                + " (" + currentScenario + ")";

            // System mode draws bars, every other mode lines; the view type decides which cast is
            // used when attaching the secondary axis.
            var series2 = new Series(
                vSeriesLabel2,
                bIsNodeDif ? ViewType.Bar : ViewType.Line);

            var diagram = (XYDiagram)chart.Diagram;

            diagram.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram.AxisX.Title.Alignment = StringAlignment.Center;

            // Only the hours option says 'hours'; other options keep numeric hours that
            // chart_CustomDrawAxisLabel prints as times.
            if (m_nTimeLabelOption == TimeLabelOption.hrs)
                diagram.AxisX.Title.Text = "Time (hours)";
            else
                diagram.AxisX.Title.Text = "Time";

            diagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram.AxisY.Title.Alignment = StringAlignment.Center;

            diagram.AxisY.Title.Text =
                cmbParameter.Text +
                (string.IsNullOrEmpty(unit)
                    ? ""
                    : " (" + unit + ")");

            diagram.AxisY.WholeRange.AlwaysShowZeroLevel = chkShowZero.Checked;
            // Secondary axes from the last draw are removed before any new one is attached.
            diagram.SecondaryAxesY.Clear();

            // Attached when the compare combo has text or comparison assets plot a different
            // parameter.
            if (!string.IsNullOrEmpty(cmbCompareParameter.Text)
                || (bIsOtherAsset && sOtherParameter != cmbParameter.Text))
            {
                diagram.SecondaryAxesY.Add(secondaryAxis);

                if (bIsNodeDif)
                    ((BarSeriesView)series2.View).AxisY = secondaryAxis;
                else
                    ((LineSeriesView)series2.View).AxisY = secondaryAxis;
            }

            // Other-asset mode: one dotted line per checked asset, read from the active scenario
            // by id; assets without points are skipped.
            if (chkOtherAsset.Checked)
            {
                if (bIsOtherAsset)
                {
                    if (lstAssets.Items.Count > 0)
                    {
                        Dictionary<string, string> descDict = null;

                        // Descriptions are fetched once for all checked ids; an id with no or
                        // empty description keeps the id in its legend.
                        if (m_pGraphOptions.LegendLabelField == GraphLegendLabelField.Description)
                        {
                            var assetNetworkIdList = GetAssetIDList();
                            descDict = AssetModule.GetDescriptLabelDictionary((int)m_nOtherAssetType, assetNetworkIdList, m_sDescription);
                        }

                        for (int index = 0; index < lstAssets.Items.Count; index++)
                        {
                            if (lstAssets.GetItemCheckState(index) != CheckState.Checked) continue;

                            var sID = lstAssets.Items[index].ToString();

                            if (string.IsNullOrEmpty(sID)) continue;

                            var activeScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;

                            var dataPointsForOther = GetDatapoints(
                                activeScenario,
                                m_nOtherAssetType,
                                sID,
                                sOtherParameter,
                                "");

                            if (dataPointsForOther == null || dataPointsForOther.Count < 1) continue;

                            var assetSeriesId = sID;

                            if (descDict != null && descDict.ContainsKey(sID))
                            {
                                if (!string.IsNullOrEmpty(descDict[sID]))
                                    assetSeriesId = descDict[sID];
                            }

                            var seriesLabel = m_nOtherAssetType.ToString() + " " + assetSeriesId + ": " + sOtherParameter + " (" + currentScenario + ")";

                            var seriesLine = new Series(
                                seriesLabel,
                                ViewType.Line);

                            seriesLine.DataSource = dataPointsForOther;
                            chart.Series.Add(seriesLine);

                            seriesLine.ArgumentScaleType = ScaleType.Numerical;
                            seriesLine.ArgumentDataMember = "X";
                            seriesLine.ValueScaleType = ScaleType.Numerical;
                            seriesLine.ValueDataMembers.AddRange(new string[] { "Y" });
                            seriesLine.ValueDataMembersSerializable = "Y";

                            ((LineSeriesView)seriesLine.View).LineStyle.DashStyle = DashStyle.Dot;

                            // Assets plotting the main parameter share the main Y axis; others go
                            // on the secondary axis.
                            if (sOtherParameter != cmbParameter.Text)
                                ((LineSeriesView)seriesLine.View).AxisY = secondaryAxis;
                        }
                    }
                }
            }
            else if (bHasOtherParam)
            {
                // Compare mode reuses series1's points, plotted from Y2 as a dotted line in the
                // main color.
                series2.DataSource = dataPoints;
                chart.Series.Add(series2);

                series2.ArgumentScaleType = ScaleType.Numerical;
                series2.ArgumentDataMember = "X";
                series2.ValueScaleType = ScaleType.Numerical;
                series2.ValueDataMembers.AddRange(new string[] { "Y2" });
                series2.ValueDataMembersSerializable = "Y2";
                series2.View.Color = series1.View.Color;

                ((LineSeriesView)series2.View).LineStyle.DashStyle = DashStyle.Dot;
            }
            else if (bIsNodeDif)
            {
                // System mode: bars from the system rows at the output start and step, so they
                // line up with the main series.
                var dataPointsDif = GetDatapoints(
                    m_pSystemOutput,
                    sParameter,
                    "",
                    m_rStartTime,
                    m_nTimeStep);

                series2.DataSource = dataPointsDif;
                chart.Series.Add(series2);

                series2.ArgumentScaleType = ScaleType.Numerical;
                series2.ArgumentDataMember = "X";
                series2.ValueScaleType = ScaleType.Numerical;
                series2.ValueDataMembers.AddRange(new string[] { "Y" });
                series2.ValueDataMembersSerializable = "Y";
                series2.View.Color = series1.View.Color;
            }

            // Extra scenarios: each checked, non-gray node adds the output asset's main parameter,
            // and in compare mode a dotted Y2 line on the secondary axis in the same random color.
            if (treeScenario.Nodes.Count > 0)
            {
                var allNodes = GetAllNodes(treeScenario.Nodes[0]);

                foreach (var node in allNodes)
                {
                    if (!node.Checked) continue;

                    if (node.ForeColor == SystemColors.GrayText)
                        continue;

                    var scenario = node.Name;

                    if (string.IsNullOrEmpty(scenario))
                        continue;

                    // Scenarios without a file at their model run path are skipped silently.
                    var path = AssetService.GetInstance().GetModelRunPath(scenario, true);

                    if (!File.Exists(path))
                        continue;

                    var datapoints = GetDatapoints(
                        scenario,
                        m_nOutputAssetType,
                        m_sOutputAssetID,
                        cmbParameter.Text,
                        sCompareParameter);

                    if (datapoints == null || datapoints.Count < 1)
                        continue;

                    var series = new Series(
                        cmbParameter.Text + " (" + scenario + ")",
                        ViewType.Line);

                    series.DataSource = datapoints;
                    chart.Series.Add(series);

                    series.ArgumentScaleType = ScaleType.Numerical;
                    series.ArgumentDataMember = "X";
                    series.ValueScaleType = ScaleType.Numerical;
                    series.ValueDataMembers.AddRange(new string[] { "Y" });

                    if (bHasOtherParam)
                        series.View.Color = GetRandomColor();

                    if (bHasOtherParam)
                    {
                        var series2Scenario = new Series(
                            cmbCompareParameter.Text + " (" + scenario + ")",
                            ViewType.Line);

                        series2Scenario.DataSource = datapoints;
                        chart.Series.Add(series2Scenario);

                        series2Scenario.ArgumentScaleType = ScaleType.Numerical;
                        series2Scenario.ArgumentDataMember = "X";
                        series2Scenario.ValueScaleType = ScaleType.Numerical;
                        series2Scenario.ValueDataMembers.AddRange(new string[] { "Y2" });

                        series2Scenario.View.Color = series.View.Color;

                        ((LineSeriesView)series2Scenario.View).LineStyle.DashStyle = DashStyle.Dot;
                        ((LineSeriesView)series2Scenario.View).AxisY = secondaryAxis;
                    }
                }
            }

            // SCADA is drawn only when ResetTelemetryData found samples, which enables the box,
            // and the box is checked; a 3600 s step turns sample times into hours like the output
            // X.
            if (chkTelemetryData.Enabled && chkTelemetryData.Checked)
            {
                var tmDatapoints = GetDatapoints(
                    m_pTelemetryData,
                    cmbParameter.Text,
                    3600,
                    m_rStartTime,
                    m_rEndTime);

                if (tmDatapoints != null && tmDatapoints.Count > 0)
                {
                    string sTMString = " (SCADA)";

                    var series = new Series(
                        cmbParameter.Text + sTMString,
                        ViewType.Line);

                    series.DataSource = tmDatapoints;
                    chart.Series.Add(series);

                    series.ArgumentScaleType = ScaleType.Numerical;
                    series.ArgumentDataMember = "X";
                    series.ValueScaleType = ScaleType.Numerical;
                    series.ValueDataMembers.AddRange(new string[] { "Y" });

                    ((LineSeriesView)series.View).LineStyle.DashStyle = DashStyle.Dash;
                }
            }

            diagram.EnableAxisXZooming = true;

            // GraphOptions passes bSetRange so a redraw keeps the Y range the user chose.
            if (bSetRange)
            {
                diagram.AxisY.WholeRange.MaxValue = rMax;
                diagram.AxisY.WholeRange.MinValue = rMin;
            }
            else
            {
                diagram.AxisY.WholeRange.Auto = true;
            }

            // Panes from an earlier system draw are removed, so later draws use only the default
            // pane.
            diagram.Panes.Clear();

            // System mode puts the bars in a 'System' pane in grid row 0 without X labels, above
            // the main pane, which spans rows 1 and 2 and so gets two of the three rows.
            if (bIsNodeDif)
            {
                diagram.Panes.Add(new XYDiagramPane("System"));

                var systemBarView = (BarSeriesView)series2.View;
                systemBarView.Pane = diagram.Panes[0];
                systemBarView.AxisX.SetVisibilityInPane(false, systemBarView.Pane);

                diagram.PaneDistance = 0;
                diagram.PaneLayout.AutoLayoutMode = PaneAutoLayoutMode.Grid;
                diagram.PaneLayout.Direction = PaneLayoutDirection.Vertical;

                diagram.Panes[0].LayoutOptions.Row = 0;
                diagram.Panes[0].LayoutOptions.Column = 0;
                diagram.Panes[0].LayoutOptions.RowSpan = 1;

                diagram.DefaultPane.LayoutOptions.Row = 1;
                diagram.DefaultPane.LayoutOptions.Column = 0;
                diagram.DefaultPane.LayoutOptions.RowSpan = 2;
            }
        }

        /// <summary>
        /// Parses each sample time with DateTime.Parse under the current culture and sorts
        /// ascending; a bad time throws to the caller's catch.
        /// </summary>
        private List<(DateTime time, double value)> GetDateTimeList(List<TMDataPoint> pList)
        {
            var dataList = pList
                .Select(x => (
                    time: DateTime.Parse(x.Time),
                    value: x.Value
                ))
                .ToList();

            dataList = dataList.OrderBy(x => x.time).ToList();

            return dataList;
        }

        /// <summary>
        /// Turns SCADA samples into points whose X is seconds over nTimeStep, measured from the
        /// output start when one is known, otherwise from the earliest sample. With snapping on,
        /// points outside the output window are dropped.
        /// </summary>
        private List<TSPoint> GetDatapoints(
                    List<TMDataPoint> pStringList,
                    string sParameter,
                    long nTimeStep = 3600,
                    double nStartTime = 0,
                    double nEndTime = 0)
        {
            if (string.IsNullOrEmpty(sParameter))
                return null;

            try
            {
                var timeList = GetDateTimeList(pStringList);

                if (timeList == null || timeList.Count < 1) return null;

                // Reference time is the earliest sample, replaced by the output start converted
                // through SWMMModelInfo.GetSWMMTime and StringHandling.ToDateTime when a start is
                // set.
                var initialDate = timeList[0].time;

                if (nStartTime > 0)
                {
                    var sInitialDate = SWMMModelInfo.GetSWMMTime(nStartTime);
                    initialDate = StringHandling.ToDateTime(sInitialDate);
                }

                double endTime = 0;
                // Window length in steps: one day with a 3600 s step gives 24, so snapped points
                // past X 24 are dropped; zero means no end limit.
                if (nEndTime > 0) endTime = (nEndTime - nStartTime) * 86400.0 / nTimeStep;
                double rTimeAdjustment = 0;
                // Every X is shifted by the gap from reference time to the second sample. Samples
                // at 00:00, 01:00 and 02:00 with no output start give reference 00:00, shift 3600
                // s and X = 1, 2, 3, matching output points that start at one step; one sample
                // gets no shift.
                if (timeList.Count > 1)
                {
                    rTimeAdjustment = (timeList[1].time - initialDate).TotalSeconds;
                }

                var pDataList = new List<TSPoint>();
                if (timeList != null && timeList.Count > 0)
                {
                    for (int i = 0; i < timeList.Count; i++)
                    {
                        var dTimeSpan = timeList[i].time - initialDate;

                        double dTime = dTimeSpan.TotalSeconds + rTimeAdjustment;

                        double xValue = dTime / nTimeStep;

                        // Without snapping, points before the start or after the end are kept.
                        if (m_bSnapSCADA)
                        {
                            if (xValue < 0.0f) continue;
                            if (endTime > 0 && xValue > endTime) continue;
                        }

                        float yValue = (float)timeList[i].value;

                        if (m_bAbsoluteValue)
                        {
                            yValue = Math.Abs(yValue);
                        }

                        pDataList.Add(new TSPoint { X = xValue, Y = yValue });
                    }
                }

                return pDataList;
            }
            catch (Exception ex)
            {
                // Parse or conversion errors are shown and give null, so no SCADA series is added.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning, null);
                return null;
            }
        }

        private void chartResults_CustomDrawSeriesPoint(object sender, CustomDrawSeriesPointEventArgs e)
        {
        }

        private void btnOptions_Click(object sender, EventArgs e)
        {
        }

        private async void btnMap_Click(object sender, EventArgs e)
        {
        }

        private async void btnZoom_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A new main parameter changes what can be compared and which SCADA tag applies, so the
        /// compare list and telemetry are reloaded before drawing.
        /// </summary>
        private void cmbParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            ResetCompareCombo();
            ResetTelemetryData();
            RefreshChart();
            NotifyWorkspacePresentationChanged();
        }

        /// <summary>
        /// Loads SCADA samples for m_sID and the telemetry name mapped from the main parameter; the
        /// SCADA box is enabled only when samples came back.
        /// </summary>
        private void ResetTelemetryData()
        {
            m_pTelemetryData = null;

            var sParameter = cmbParameter.Text;
            var assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            // An empty mapping means the parameter has no telemetry equivalent, leaving the data
            // null.
            sParameter = CyneTra.AssetModule.Telemetry.TMUtl.GetTMParameter(sParameter, assetRegInfo.IsNode((int)m_nAssetType, false));

            if (!string.IsNullOrEmpty(sParameter))
            {
                var pList = new List<TMDataPoint>();
                string sFile = "";
                string sMessage = "";

                if (CyneTra.AssetModule.Telemetry.TMUtl.ReadTelemetryData(false, sParameter, m_sID, ref sFile, ref pList, ref sMessage, true))
                {
                    m_pTelemetryData = pList;
                }
            }

            chkTelemetryData.Enabled = m_pTelemetryData != null && m_pTelemetryData.Count > 0;
        }

        /// <summary>
        /// Rebuilds compare choices: a blank entry, output keys except 'Status' and the main
        /// parameter (only rainfall keys for raingages), then system keys prefixed 'System - '. The
        /// previous choice is reselected if still offered.
        /// </summary>
        private void ResetCompareCombo()
        {
            if (m_pOutput == null || m_pOutput.Count < 1) return;
            var sSelValue = cmbCompareParameter.Text;
            cmbCompareParameter.Items.Clear();
            // The blank first entry lets the user switch comparison off.
            cmbCompareParameter.Items.Add("");

            foreach (var item in m_pOutput[0])
            {
                if (item.Key == "Status") continue;
                if (item.Key == cmbParameter.Text) continue;

                if (m_nAssetType == SewerAssetType.RainGage)
                {
                    if (item.Key.IndexOf("Rainfall") < 0) continue;
                }

                cmbCompareParameter.Items.Add(item.Key);
            }

            if (m_pSystemOutput != null && m_pSystemOutput.Count > 0)
            {
                foreach (var item in m_pSystemOutput[0])
                {
                    cmbCompareParameter.Items.Add("System - " + item.Key);
                }
            }

            WinControl.SelectComboItem(cmbCompareParameter, sSelValue);
        }

        /// <summary>
        /// Gray nodes cannot be selected or have their check changed, so the active scenario stays
        /// checked.
        /// </summary>
        private void treeScenario_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            if (SystemColors.GrayText == e.Node.ForeColor) e.Cancel = true;
        }

        private void treeScenario_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            if (SystemColors.GrayText == e.Node.ForeColor) e.Cancel = true;
        }

        /// <summary>
        /// Each check change on a normal node redraws and updates the tab caption.
        /// </summary>
        private void treeScenario_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (SystemColors.GrayText != e.Node.ForeColor)
            {
                RefreshChart();
                NotifyWorkspacePresentationChanged();
            }
        }

        /// <summary>
        /// Redraws with the current m_bAbsoluteValue; this handler changes no field itself.
        /// </summary>
        private void chkAbsoluteValue_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart();
        }

        /// <summary>
        /// Redraws so AlwaysShowZeroLevel follows the box.
        /// </summary>
        private void chkShowZero_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart();
        }

        /// <summary>
        /// Opens the options dialog on a capture of the current settings. If only axis ranges
        /// changed, they go straight onto the Y axis; if absolute values, legend labels, time
        /// labels or SCADA snapping changed, fields are updated and the chart redrawn keeping the
        /// chosen Y range. An X range with max above min is applied in both cases.
        /// </summary>
        private void GraphOptions()
        {
            var diagram = (XYDiagram)chart.Diagram;
            if (diagram == null) return;
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // Original values are kept to tell afterwards whether a redraw is needed.
            var originalLegendLabelField = m_pGraphOptions.LegendLabelField;
            var originalTimeLabel = m_nTimeLabelOption;
            var originalSnapScada = m_bSnapSCADA;
            var pCurValue = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions, true);

            frmAssetGraphOptions dlg = new frmAssetGraphOptions();
            if (!dlg.Init(pCurValue, m_bAbsoluteValue, false)) return;

            dlg.ShowDialog(this);
            // Cancel leaves options and chart unchanged.
            if (!dlg.m_bOK) return;
            // The dialog's result is read back from pCurValue, and a copy of it becomes the stored
            // options.
            m_pGraphOptions = pCurValue.Copy();

            if (m_bAbsoluteValue == dlg.m_bAbsoluteValue
                && originalLegendLabelField == m_pGraphOptions.LegendLabelField
                && originalTimeLabel == m_pGraphOptions.TimeLabel
                && originalSnapScada == m_pGraphOptions.SnapScadaToOutputRange)
            {
                diagram.AxisY.WholeRange.MaxValue = pCurValue.Max;
                diagram.AxisY.WholeRange.MinValue = pCurValue.Min;
            }
            else
            {
                m_nTimeLabelOption = m_pGraphOptions.TimeLabel.Value;
                m_bSnapSCADA = m_pGraphOptions.SnapScadaToOutputRange.Value;
                m_bAbsoluteValue = dlg.m_bAbsoluteValue;
                RefreshChart(true, pCurValue.Max, pCurValue.Min);
            }

            if (pCurValue.MaxX > pCurValue.MinX)
            {
                diagram.AxisX.WholeRange.MaxValue = pCurValue.MaxX;
                diagram.AxisX.WholeRange.MinValue = pCurValue.MinX;
            }
        }

        /// <summary>
        /// A right click on the chart opens the same dialog as the toolbar button.
        /// </summary>
        private void chart_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Right) return;
            GraphOptions();
        }

        /// <summary>
        /// Fixes the Y range exactly; zero side margins keep the axis from padding beyond the given
        /// values.
        /// </summary>
        private void SetMaxMinRange(double rMax, double rMin)
        {
            var diagram = (XYDiagram)chart.Diagram;
            if (diagram == null) return;

            diagram.AxisY.WholeRange.MaxValue = rMax;
            diagram.AxisY.WholeRange.MinValue = rMin;
            diagram.AxisY.WholeRange.SideMarginsValue = 0;
        }

        private void cmbCompareParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshChart();
            NotifyWorkspacePresentationChanged();
        }

        /// <summary>
        /// Shows a table of the main parameter, and of the compare parameter when chosen, for every
        /// output row, with SWMM time strings counted from the output start.
        /// </summary>
        private void btnReport_Click(object sender, EventArgs e)
        {
            if (m_pOutput == null || m_pOutput.Count < 1) return;
            var sParameter = cmbParameter.Text;
            if (string.IsNullOrEmpty(sParameter)) return;
            var assetRegInfo = AssetService.GetInstance().AssetRegInfo;

            if (assetRegInfo == null) return;
            bool bIsNode = assetRegInfo.IsNode((int)m_nAssetType, false);

            var sUnit = SWMMModelInfo.GetUnitLabel(m_nFlowUnit, cmbParameter.Text, null, "", assetRegInfo.SWMMUnitInfos, bIsNode);
            var sUnit2 = SWMMModelInfo.GetUnitLabel(m_nFlowUnit, cmbCompareParameter.Text, null, "", assetRegInfo.SWMMUnitInfos, bIsNode);
            var bHasHeader2 = !string.IsNullOrWhiteSpace(cmbCompareParameter.Text);
            // "System - ..." entries are read from the system output under the key after the '-'.
            var sParameter2 = cmbCompareParameter.Text;
            var pOutput2 = m_pOutput;
            if (bHasHeader2 && sParameter2.IndexOf("System -") >= 0)
            {
                sParameter2 = StringHandling.TrimFirstToken(sParameter2, "-");
                pOutput2 = m_pSystemOutput;
            }

            string sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            if (string.IsNullOrEmpty(sScenario)) sScenario = "Base";

            var model = ModelService.GetInstance().SWMMModelInfo;
            if (model == null) return;

            try
            {
                List<TSDataInfo> data = new List<TSDataInfo>();
                // Step as a fraction of a day: 900 s gives 900 / 86400 ≈ 0.0104, so row 0 is
                // stamped 15 minutes after start, matching the chart's (i + 1) offset.
                double periodInDay = m_nTimeStep / (3600.0 * 24);
                string sTimeString = "";
                if (m_pOutput != null && m_pOutput.Count > 0)
                {
                    if (m_pOutput[0].ContainsKey(sParameter))
                    {
                        for (int i = 0; i < m_pOutput.Count; i++)
                        {
                            double rDays = m_rStartTime + periodInDay * (i + 1);
                            sTimeString = SWMMModelInfo.GetSWMMTime(rDays);
                            TSDataInfo pValue = new TSDataInfo();
                            pValue.ID = sTimeString;
                            pValue.Field1 = m_pOutput[i][sParameter];
                            if (bHasHeader2)
                            {
                                pValue.Field2 = pOutput2[i][sParameter2];
                            }

                            data.Add(pValue);
                        }
                    }
                }

                // The report takes 21 columns, Time plus Field1 to Field20; unused ones stay
                // hidden.
                FieldDisplayInfo[] caption = new FieldDisplayInfo[21];
                for (int i = 0; i < 21; i++)
                {
                    caption[i] = new FieldDisplayInfo();
                    caption[i].Visible = false;
                }

                caption[0].Visible = true;
                caption[0].Caption = "Time";
                caption[1].Visible = true;
                caption[1].Caption = cmbParameter.Text + " - " + sScenario + (string.IsNullOrEmpty(sUnit) ? "" : " (" + sUnit + ")");
                if (bHasHeader2)
                {
                    caption[2].Visible = true;
                    caption[2].Caption = cmbCompareParameter.Text + " - " + sScenario + (string.IsNullOrEmpty(sUnit2) ? "" : " (" + sUnit2 + ")");
                }

                var pDlg = new CyneTra.AssetModule.Report.frmGraphDataReport();
                if (!pDlg.Init("Report - Time Series - " + m_nAssetType.ToString() + " - " + m_sID, data, caption))
                    return;

                pDlg.ShowDialog();
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning, null);
            }
        }

        private void btnGraphOptions_Click(object sender, EventArgs e)
        {
            GraphOptions();
        }

        private void chkTelemetryData_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart();
        }

        /// <summary>
        /// Shows every output parameter except 'Status' as columns beside the time, up to the 20
        /// available fields. A first row with 8 keys including Status gives cnt 7, captions 1 to 7
        /// and Field1 to Field7 per row.
        /// </summary>
        private void mnuAllParameterReport_Click(object sender, EventArgs e)
        {
            if (m_pOutput == null || m_pOutput.Count < 1) return;
            var sParameter = cmbParameter.Text;
            if (string.IsNullOrEmpty(sParameter)) return;

            string sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            if (string.IsNullOrEmpty(sScenario)) sScenario = "Base";

            var model = ModelService.GetInstance().SWMMModelInfo;
            if (model == null) return;

            // The count leaves out 'Status', which is skipped again when names are collected
            // below.
            int cnt = m_pOutput[0].Count;
            if (m_pOutput[0].ContainsKey("Status")) cnt--;
            if (cnt < 1) return;

            var assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (assetRegInfo == null) return;

            string[] parameters = new string[cnt];
            int index = 0;

            foreach (var item in m_pOutput[0])
            {
                if (item.Key == "Status") continue;
                parameters[index] = item.Key;
                index++;
            }

            FieldDisplayInfo[] caption = new FieldDisplayInfo[21];
            for (int i = 0; i < 21; i++)
            {
                caption[i] = new FieldDisplayInfo();
                caption[i].Visible = false;
            }

            caption[0].Visible = true;
            caption[0].Caption = "Time";

            // Captions stop at index 20 and the switch below has no field past 20, so further
            // parameters are left out.
            for (int i = 1; i <= cnt && i < caption.Length; i++)
            {
                var unit = SWMMModelInfo.GetUnitLabel(m_nFlowUnit, parameters[i - 1], null, "", assetRegInfo.SWMMUnitInfos, assetRegInfo.IsNode((int)m_nAssetType, false));
                caption[i].Visible = true;
                caption[i].Caption = parameters[i - 1] + (string.IsNullOrEmpty(unit) ? "" : " (" + unit + ")");
                caption[i].DecimalPlaces = 2;
            }

            try
            {
                List<TSDataInfo> data = new List<TSDataInfo>();
                double periodInDay = m_nTimeStep / (3600.0 * 24);
                string sTimeString = "";

                for (int j = 0; j < m_pOutput.Count; j++)
                {
                    // Each row's time is start plus (j + 1) steps in days, as in btnReport_Click.
                    double rDays = m_rStartTime + periodInDay * (j + 1);
                    sTimeString = SWMMModelInfo.GetSWMMTime(rDays);

                    TSDataInfo pValue = new TSDataInfo();
                    pValue.ID = sTimeString;

                    for (int i = 1; i <= cnt; i++)
                    {
                        var sPar = parameters[i - 1];
                        if (string.IsNullOrEmpty(sPar))
                        {
                            continue;
                        }

                        // Parameter position i fills TSDataInfo.Field i.
                        switch (i)
                        {
                            case 1: pValue.Field1 = m_pOutput[j][sPar]; break;
                            case 2: pValue.Field2 = m_pOutput[j][sPar]; break;
                            case 3: pValue.Field3 = m_pOutput[j][sPar]; break;
                            case 4: pValue.Field4 = m_pOutput[j][sPar]; break;
                            case 5: pValue.Field5 = m_pOutput[j][sPar]; break;
                            case 6: pValue.Field6 = m_pOutput[j][sPar]; break;
                            case 7: pValue.Field7 = m_pOutput[j][sPar]; break;
                            case 8: pValue.Field8 = m_pOutput[j][sPar]; break;
                            case 9: pValue.Field9 = m_pOutput[j][sPar]; break;
                            case 10: pValue.Field10 = m_pOutput[j][sPar]; break;
                            case 11: pValue.Field11 = m_pOutput[j][sPar]; break;
                            case 12: pValue.Field12 = m_pOutput[j][sPar]; break;
                            case 13: pValue.Field13 = m_pOutput[j][sPar]; break;
                            case 14: pValue.Field14 = m_pOutput[j][sPar]; break;
                            case 15: pValue.Field15 = m_pOutput[j][sPar]; break;
                            case 16: pValue.Field16 = m_pOutput[j][sPar]; break;
                            case 17: pValue.Field17 = m_pOutput[j][sPar]; break;
                            case 18: pValue.Field18 = m_pOutput[j][sPar]; break;
                            case 19: pValue.Field19 = m_pOutput[j][sPar]; break;
                            case 20: pValue.Field20 = m_pOutput[j][sPar]; break;
                        }
                    }

                    data.Add(pValue);
                }

                var pDlg = new CyneTra.AssetModule.Report.frmGraphDataReport();
                if (!pDlg.Init("Report - Time Series - " + m_nAssetType.ToString() + " - " + m_sID, data, caption))
                    return;

                pDlg.ShowDialog();
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning, null);
            }
        }

        /// <summary>
        /// Callback for each asset picked during continuous map selection. Picks are ignored while
        /// btnAdd_Click is choosing a comparison asset, and a repeat of the current asset does
        /// nothing. Same-type, non-raingage picks on a loaded graph only swap the output; anything
        /// else goes through a full Init.
        /// </summary>
        private void AfterAssetSelected(int nAssetType, string sAssetID)
        {
            if (m_bAddingOtherNetwork)
                return;

            string curAssetId = sAssetID;

            if (string.IsNullOrEmpty(curAssetId)) return;

            // No asset yet: the full Init below gets a GraphInfo, so the tree is built and missing
            // output does not fail it.
            bool bInit = m_pAsset == null || string.IsNullOrWhiteSpace(m_sID);

            if (curAssetId == m_sID && nAssetType == (int)m_nAssetType)
            {
                return;
            }

            var model = ModelService.GetInstance().SWMMModelInfo;
            if (model == null) return;

            // Fast path: only ids change, so combos, tree and options stay; GetNetworkIndex also
            // refreshes the conduit limits RefreshOutput uses, and a negative index ignores the
            // pick.
            if (!bInit && nAssetType == (int)m_nAssetType && nAssetType != (int)SewerAssetType.RainGage)
            {
                var nNetworkIndex = model.GetNetworkIndex(curAssetId, nAssetType, ref m_rLinkMaxDepth, ref m_rLinkMaxQ);
                if (nNetworkIndex < 0) return;

                m_sID = curAssetId;
                m_sOutputAssetID = curAssetId;
                m_sDescription = model.GetAssetDescription((SewerAssetType)nAssetType, curAssetId);
                ResetTelemetryData();
                RefreshOutput(nAssetType, nNetworkIndex);

                this.Text = "Graph - Time Series - "
                    + m_nAssetType.ToString()
                    + " - " + m_sID
                    + (string.IsNullOrEmpty(m_sDescription) ? "" : ", " + m_sDescription);

                NotifyWorkspacePresentationChanged();
            }
            else
            {
                var pAsset = model.GetModelElmInfo((SewerAssetType)nAssetType, curAssetId, 0, true);

                // On a loaded graph GraphInfo is null and bPopulateTree false, keeping the stored
                // options and scenario tree through the new Init.
                var pGraphOptions = !bInit ? null : new GraphInfo
                {
                    GraphType = GraphType.Parameter,
                    AssetType = nAssetType,
                    AssetId = curAssetId
                };

                Init(pAsset, bInit, pGraphOptions);
            }
        }

        /// <summary>
        /// Rereads rows for the current output type at a new network index, with fixed precision
        /// arguments 2 and 2, and redraws; with no rows the chart is not redrawn.
        /// </summary>
        private void RefreshOutput(int nAssetType, int nNetworkIndex)
        {
            var sActiveScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;

            m_pOutput = AssetModule.ReadSWMMOutputTSData(sActiveScenario, (int)m_nOutputAssetType, nNetworkIndex, m_rLinkMaxDepth, m_rLinkMaxQ, 2, 2, true);

            if (m_pOutput == null || m_pOutput.Count < 1) return;
            RefreshChart();
        }

        /// <summary>
        /// Claims the shared selection coordinator, then feeds each map pick to AfterAssetSelected
        /// until selection ends; finally releases the claim even if selection throws. Clearing
        /// m_bAddingOtherNetwork lets AfterAssetSelected act on picks again.
        /// </summary>
        private async void btnSelect_Click(object sender, EventArgs e)
        {
            if (m_bDashboardMode) return;
            if (!TryAcquireSelection()) return;

            ServiceModule.ShowMsg("Please select assets on the map. Press Esc to finish.", MessageCategory.Warning, null);
            m_bAddingOtherNetwork = false;

            try
            {
                await GraphWorkspaceService.SelectAssetsContinuouslyWithWorkspaceVisibleAsync(
                    this,
                    AssetIDType.All,
                    AfterAssetSelected);
            }
            finally
            {
                GraphWorkspaceService.SelectionCoordinator.Release(this);
            }
        }

        private void frmAssetSWMMGraph_FormClosing(object sender, FormClosingEventArgs e)
        {
            ApplyCloseState();
        }

        /// <summary>
        /// Stores the main parameter as the default for this asset type and cancels any map
        /// selection this form owns, once per form. Dashboard tiles skip all of it; raingages store
        /// nothing, as Init selects 'Rainfall' for them without consulting the default.
        /// </summary>
        private void ApplyCloseState()
        {
            if (m_bDashboardMode) return;
            if (m_bCloseStateApplied) return;
            m_bCloseStateApplied = true;
            GraphWorkspaceService.SelectionCoordinator.CancelIfOwner(this);

            var assetRegInfo = AssetService.GetInstance()?.AssetRegInfo;
            if (assetRegInfo != null)
            {
                var parameter = cmbParameter.Text;

                if (!string.IsNullOrEmpty(parameter) && m_nAssetType != SewerAssetType.RainGage)
                    assetRegInfo.SetActiveGraphParameter((int)m_nAssetType, parameter);
            }
        }

        /// <summary>
        /// Claims the shared coordinator; if another graph holds it, that graph is brought forward,
        /// the user is warned and false is returned.
        /// </summary>
        private bool TryAcquireSelection()
        {
            var coordinator = GraphWorkspaceService.SelectionCoordinator;
            if (coordinator.TryAcquire(this)) return true;

            var owner = coordinator.Owner;
            if (owner != null) GraphWorkspaceService.ActivateGraph(owner);
            ServiceModule.ShowMsg(
                "Another graph is currently selecting assets. Finish or cancel that selection first.",
                MessageCategory.Warning,
                null);
            return false;
        }

        /// <summary>
        /// Fills the other-asset parameter combo from the first comparison asset's keys except
        /// 'Status', after a blank entry; if the previous choice is gone, index 1, the first real
        /// parameter, is chosen.
        /// </summary>
        private void ResetOtherAssetCompareCombo()
        {
            if (m_pOtherAssetOutput == null || m_pOtherAssetOutput.Count < 1) return;
            var sSelValue = cmbOtherAssetParameter.Text;
            cmbOtherAssetParameter.Items.Clear();
            cmbOtherAssetParameter.Items.Add("");

            foreach (var item in m_pOtherAssetOutput[0])
            {
                if (item.Key == "Status") continue;
                cmbOtherAssetParameter.Items.Add(item.Key);
            }

            WinControl.SelectComboItem(cmbOtherAssetParameter, sSelValue);
            if (cmbOtherAssetParameter.Items.Count > 1 && cmbOtherAssetParameter.SelectedIndex < 1) cmbOtherAssetParameter.SelectedIndex = 1;
        }

        /// <summary>
        /// Makes an asset the comparison identity and reads its output to fill the parameter combo.
        /// Model or id lookup failure returns false with earlier state untouched; missing output
        /// returns allowMissingOutput, after type and id are already set.
        /// </summary>
        private bool SetOtherAsset(int nAssetType, string sID, bool allowMissingOutput = false)
        {
            var model = ModelService.GetInstance().SWMMModelInfo;
            if (model == null) return false;

            double rMaxDepth = 0;
            double rMaxQ = 0;
            var nNetworkIndex = model.GetNetworkIndex(sID, nAssetType, ref rMaxDepth, ref rMaxQ);
            if (nNetworkIndex < 0) return false;

            string sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            m_nOtherAssetType = (SewerAssetType)nAssetType;
            m_sOtherAssetID = sID;
            // The last argument is the inverse of allowMissingOutput.
            m_pOtherAssetOutput = AssetModule.ReadSWMMOutputTSData(sScenario, nAssetType, nNetworkIndex, rMaxDepth, rMaxQ, 2, 2, !allowMissingOutput);
            if (m_pOtherAssetOutput == null || m_pOtherAssetOutput.Count < 1) return allowMissingOutput;

            ResetOtherAssetCompareCombo();
            lblOtherAsset.Text = "Selected " + m_nOtherAssetType.ToString() + "(s):";
            return true;
        }

        /// <summary>
        /// Both compare combos share one position in the panel, so only the one for the current
        /// mode is shown; the asset list and its buttons follow other-asset mode.
        /// </summary>
        private void SetCompareParameterControls()
        {
            cmbCompareParameter.Visible = !chkOtherAsset.Checked;
            cmbOtherAssetParameter.Visible = chkOtherAsset.Checked;
            btnAdd.Enabled = chkOtherAsset.Checked;
            btnClear.Enabled = chkOtherAsset.Checked;
            lblOtherAsset.Enabled = chkOtherAsset.Checked;
            lstAssets.Enabled = chkOtherAsset.Checked;
        }

        /// <summary>
        /// Controls switch even during Init; the redraw waits for the one Init does at its end.
        /// </summary>
        private void chkOtherAsset_CheckedChanged(object sender, EventArgs e)
        {
            SetCompareParameterControls();
            if (m_bInit) return;
            RefreshChart();
            NotifyWorkspacePresentationChanged();
        }

        private void cmbOtherAssetParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignored during Init, which draws once at its end.
            if (m_bInit) return;
            RefreshChart();
            NotifyWorkspacePresentationChanged();
        }

        /// <summary>
        /// Builds a GraphInfo from the current view plus chart layout, asks the user for a name,
        /// then replaces the saved graph of that name (matched ignoring case) or appends it, saves
        /// the list and updates the document window.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            GraphInfo pGraphInfo = new GraphInfo();
            pGraphInfo.GraphType = GraphType.Parameter;
            pGraphInfo.AssetType = (int)m_nAssetType;
            pGraphInfo.AssetId = m_sID;
            pGraphInfo.Parameter = cmbParameter.Text;
            pGraphInfo.Options = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions, true);
            if (chkOtherAsset.Checked)
            {
                if (lstAssets.Items.Count > 0)
                {
                    // Checked ids joined with ';'; comparison fields are written only when at
                    // least one id is checked.
                    string sOtherNetwork = "";
                    for (int index = 0; index < lstAssets.Items.Count; index++)
                    {
                        if (lstAssets.GetItemCheckState(index) != CheckState.Checked) continue;

                        var sID = lstAssets.Items[index].ToString();

                        if (string.IsNullOrEmpty(sID)) continue;

                        if (string.IsNullOrEmpty(sOtherNetwork))
                            sOtherNetwork = sID;
                        else
                            sOtherNetwork = sOtherNetwork + ";" + sID;
                    }

                    if (!string.IsNullOrEmpty(sOtherNetwork))
                    {
                        pGraphInfo.CompareAssetType = (int)m_nOtherAssetType;
                        pGraphInfo.CompareAssetId = sOtherNetwork;
                        pGraphInfo.CompareParameter = cmbOtherAssetParameter.Text;
                    }
                }
            }
            else
            {
                pGraphInfo.CompareParameter = cmbCompareParameter.Text;
            }
            pGraphInfo.ChartLayout = ChartDesignerLayoutManager.CaptureLayout(chart);

            frmCreateSavedGraph dlg = new frmCreateSavedGraph();
            if (dlg.Init(pGraphInfo))
            {
                dlg.ShowDialog();
                if (!dlg.m_bOK) return;

                // Without a Name on pGraphInfo after the dialog, nothing is saved.
                if (string.IsNullOrEmpty(pGraphInfo.Name)) return;
                var allGraphInfos = AssetService.GetInstance().GetGraphInfos();
                if (allGraphInfos == null) allGraphInfos = new List<GraphInfo>();
                int index = allGraphInfos.FindIndex(item => item.Name.ToUpper() == pGraphInfo.Name.ToUpper());

                bool bAdd = true;
                if (index >= 0)
                {
                    allGraphInfos[index] = pGraphInfo;
                    bAdd = false;
                }
                else allGraphInfos.Add(pGraphInfo);

                // Scenarios are added after pGraphInfo is placed in the list, which holds the same
                // object, so they are saved with it.
                if (treeScenario.Nodes.Count > 0)
                {
                    List<TreeNode> nodeList = GetAllNodes(treeScenario.Nodes[0]);
                    foreach (var node in nodeList)
                    {
                        if (node.ForeColor == SystemColors.GrayText) continue;
                        if (!node.Checked) continue;
                        var scenario = node.Name;
                        if (string.IsNullOrEmpty(scenario)) continue;
                        if (pGraphInfo.Scenarios == null) pGraphInfo.Scenarios = new List<string>();
                        pGraphInfo.Scenarios.Add(scenario);
                    }
                }

                // New graphs are added to the document window; a replaced one triggers a refresh
                // of its items.
                if (AssetService.GetInstance().SaveGraphInfoToDB(allGraphInfos))
                {
                    if (DocWinData.Instance != null)
                    {
                        if (bAdd) DocWinData.Instance.AddGraphItem(pGraphInfo);
                        else DocWinData.Instance.UpdateGraphItems();
                    }
                }
            }
        }

        private void frmAssetSWMMGraph_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set in the designer, so F1 reaches the form even when a child control
            // has focus.
            if (e.KeyCode == Keys.F1) AssetModule.ShowHelp(this, 17);
        }

        /// <summary>
        /// A click on a legend entry opens the chart designer; 3D diagrams and clicks elsewhere are
        /// ignored.
        /// </summary>
        private void chart_MouseClick(object sender, MouseEventArgs e)
        {
            if (chart.Diagram == null) return;
            if (chart.Diagram.GetType() == typeof(XYDiagram3D)) return;
            ChartHitInfo hi = chart.CalcHitInfo(e.X, e.Y);

            if (hi == null) return;
            if (!hi.InLegend) return;

            SeriesBase sBase = hi.Series;
            if (sBase == null) return;

            ChartDesignerLayoutManager.ShowDesigner(chart);
        }

        private void btnDesigner_Click(object sender, EventArgs e)
        {
            ChartDesignerLayoutManager.ShowDesigner(chart);
        }

        /// <summary>
        /// ItemCheck fires before the item's check state changes, so the redraw is posted with
        /// BeginInvoke to run once the new state is in place; suppressed during Init.
        /// </summary>
        private void lstAssets_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (m_bInit) return;
            this.BeginInvoke(new MethodInvoker(() => RefreshChart()));
        }

        /// <summary>
        /// Selects the clicked comparison asset by id and flashes it on the active map, the flash
        /// running on the ArcGIS queued task.
        /// </summary>
        private async void lstAssets_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bDashboardMode) return;
            if (lstAssets.Items.Count < 1) return;
            if (lstAssets.SelectedItem == null) return;

            string sID = lstAssets.SelectedItem.ToString();
            if (string.IsNullOrEmpty(sID)) return;

            Feature pFeature = await AssetModule.SelectAssetByID((int)m_nOtherAssetType, sID, false, true);

            if (pFeature == null) return;
            FeatureLayer pFeatureLayer = AssetModule.GetAssetLayer((int)m_nOtherAssetType);
            if (pFeatureLayer == null) return;

            await QueuedTask.Run(() =>
            {
                MapView.Active.FlashFeature(pFeatureLayer, pFeature.GetObjectID());
            });
        }

        /// <summary>
        /// Picks one comparison asset from the map with the workspace hidden. The first may be any
        /// type and must pass SetOtherAsset; later ones are limited to the first asset's id type
        /// and must not already be listed.
        /// </summary>
        private async void btnAdd_Click(object sender, EventArgs e)
        {
            if (m_bDashboardMode) return;
            AssetModule.CancelLiveSelect();

            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            string sID = "";
            AssetIDType nIDType = AssetIDType.All;
            if (lstAssets.Items.Count > 0)
            {
                int nType = pRegInfo.GetIDType((int)m_nOtherAssetType);
                if (nType < 0) return;
                nIDType = (AssetIDType)nType;
                ServiceModule.ShowMsg("Please select a " + m_nOtherAssetType.ToString() + " to compare.", MessageCategory.Warning, null);
            }
            else
            {
                ServiceModule.ShowMsg("Please select any asset to compare.", MessageCategory.Warning, null);
            }

            // Stays set after this method, so AfterAssetSelected ignores picks until
            // btnSelect_Click clears it.
            m_bAddingOtherNetwork = true;
            sID = await GraphWorkspaceService.SelectAssetWithWorkspaceHiddenAsync(this, nIDType);
            if (string.IsNullOrEmpty(sID)) return;

            if (lstAssets.Items.Count > 0)
            {
                for (int i = 0; i < lstAssets.Items.Count; i++)
                {
                    // Duplicate ids are refused with a message; the comparison is exact.
                    if ((string)lstAssets.Items[i] == sID)
                    {
                        ServiceModule.ShowMsg("Asset " + sID + " has been selected.", MessageCategory.Warning, null);
                        return;
                    }
                }
            }
            else
            {
                int nAssetType = AssetModule.GetSelectedAssetType();
                if (nAssetType < 0) return;

                if (!SetOtherAsset(nAssetType, sID)) return;
            }

            // Adding a checked item also posts a redraw through lstAssets_ItemCheck.
            lstAssets.Items.Add(sID);
            lstAssets.SetItemChecked(lstAssets.Items.Count - 1, true);
            RefreshChart();
        }

        /// <summary>
        /// Empties the list and the other-asset parameter combo; the next Add counts as a first
        /// asset and may choose a new type.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            lstAssets.Items.Clear();
            cmbOtherAssetParameter.Items.Clear();
            RefreshChart();
        }

        /// <summary>
        /// Copies the chart, drawn at its current size, to the clipboard as an image.
        /// </summary>
        private void btnCopy_Click(object sender, EventArgs e)
        {
            using (Bitmap bmp = new Bitmap(chart.Width, chart.Height))
            {
                chart.DrawToBitmap(bmp, new Rectangle(0, 0, chart.Width, chart.Height));
                Clipboard.SetImage(bmp);
            }
        }

        /// <summary>
        /// Rewrites X labels when a time option other than hours is set. X is hours and
        /// m_rStartTime days, so the label time is start plus X / 24: X 36 adds 1.5 days.
        /// </summary>
        private void chart_CustomDrawAxisLabel(object sender, CustomDrawAxisLabelEventArgs e)
        {
            if (m_nTimeLabelOption == TimeLabelOption.hrs) return;

            AxisBase axis = e.Item.Axis;
            if (!(axis is DevExpress.XtraCharts.AxisX)) return;

            double rValue = (double)e.Item.AxisValue;

            if (m_nTimeLabelOption == TimeLabelOption.dd_hh_mm_ss)
                e.Item.Text = SWMMModelInfo.GetSWMMTime(m_rStartTime + rValue / 24.0);
            else
                e.Item.Text = SWMMModelInfo.GetSWMM24HrTime(m_rStartTime + rValue / 24.0);
        }

        /// <summary>
        /// Disposes designer components when disposing, then the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the left panel stacks parameter controls, the comparison asset list and
        /// the scenario tree beside the chart. toolStrip1, btnDelete and chkShowZero start hidden,
        /// and both compare combos share one position so SetCompareParameterControls can swap them.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAssetSWMMGraph));
            this.toolStrip1 = new ClickThroughToolStrip();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.btnMap = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.treeScenario = new System.Windows.Forms.TreeView();
            this.panel5 = new System.Windows.Forms.Panel();
            this.chkTelemetryData = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.lstAssets = new System.Windows.Forms.CheckedListBox();
            this.lblOtherAsset = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.cmbOtherAssetParameter = new System.Windows.Forms.ComboBox();
            this.toolStrip3 = new ClickThroughToolStrip();
            this.btnAdd = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.btnClear = new System.Windows.Forms.ToolStripButton();
            this.chkOtherAsset = new System.Windows.Forms.CheckBox();
            this.cmbCompareParameter = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cmbParameter = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.chkShowZero = new System.Windows.Forms.CheckBox();
            this.toolStrip2 = new ClickThroughToolStrip();
            this.btnSelect = new System.Windows.Forms.ToolStripButton();
            this.btnReport = new System.Windows.Forms.ToolStripSplitButton();
            this.mnuAllParameterReport = new System.Windows.Forms.ToolStripMenuItem();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
            this.btnCopy = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnGraphOptions = new System.Windows.Forms.ToolStripButton();
            this.btnDesigner = new System.Windows.Forms.ToolStripButton();
            this.chart = new DevExpress.XtraCharts.ChartControl();
            this.toolStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel5.SuspendLayout();
            this.panel3.SuspendLayout();
            this.toolStrip3.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).BeginInit();
            this.SuspendLayout();

            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.btnZoom,
                this.btnMap,
                this.toolStripSeparator2,
                this.btnOptions});
            this.toolStrip1.Location = new System.Drawing.Point(10, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(852, 27);
            this.toolStrip1.TabIndex = 20;
            this.toolStrip1.Text = "toolStrip1";
            this.toolStrip1.Visible = false;

            this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(73, 24);
            this.btnZoom.Text = "Zoom";
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);

            this.btnMap.Image = ((System.Drawing.Image)(resources.GetObject("btnMap.Image")));
            this.btnMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMap.Name = "btnMap";
            this.btnMap.Size = new System.Drawing.Size(108, 24);
            this.btnMap.Text = "Color Code";
            this.btnMap.Click += new System.EventHandler(this.btnMap_Click);

            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);

            this.btnOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnOptions.Image")));
            this.btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(85, 24);
            this.btnOptions.Text = "Options";
            this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);

            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(10, 27);
            this.panel1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(240, 523);
            this.panel1.TabIndex = 21;

            this.panel2.Controls.Add(this.panel4);
            this.panel2.Controls.Add(this.lstAssets);
            this.panel2.Controls.Add(this.lblOtherAsset);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 171);
            this.panel2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.panel2.Size = new System.Drawing.Size(240, 352);
            this.panel2.TabIndex = 5;

            this.panel4.Controls.Add(this.treeScenario);
            this.panel4.Controls.Add(this.panel5);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel4.Location = new System.Drawing.Point(10, 112);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(220, 240);
            this.panel4.TabIndex = 1;

            this.treeScenario.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeScenario.Location = new System.Drawing.Point(0, 59);
            this.treeScenario.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.treeScenario.Name = "treeScenario";
            this.treeScenario.Size = new System.Drawing.Size(220, 181);
            this.treeScenario.TabIndex = 0;
            this.treeScenario.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeScenario_BeforeCheck);
            this.treeScenario.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeScenario_AfterCheck);
            this.treeScenario.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeScenario_BeforeSelect);

            this.panel5.Controls.Add(this.chkTelemetryData);
            this.panel5.Controls.Add(this.label2);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel5.Location = new System.Drawing.Point(0, 0);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(220, 59);
            this.panel5.TabIndex = 11;

            this.chkTelemetryData.AutoSize = true;
            this.chkTelemetryData.Location = new System.Drawing.Point(3, 5);
            this.chkTelemetryData.Name = "chkTelemetryData";
            this.chkTelemetryData.Size = new System.Drawing.Size(153, 24);
            this.chkTelemetryData.TabIndex = 10;
            this.chkTelemetryData.Text = "Show SCADA data";
            this.chkTelemetryData.UseVisualStyleBackColor = true;
            this.chkTelemetryData.CheckedChanged += new System.EventHandler(this.chkTelemetryData_CheckedChanged);

            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 32);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(75, 20);
            this.label2.TabIndex = 5;
            this.label2.Text = "Scenarios:";

            this.lstAssets.Dock = System.Windows.Forms.DockStyle.Top;
            this.lstAssets.FormattingEnabled = true;
            this.lstAssets.Location = new System.Drawing.Point(10, 20);
            this.lstAssets.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.lstAssets.Name = "lstAssets";
            this.lstAssets.Size = new System.Drawing.Size(220, 92);
            this.lstAssets.TabIndex = 3;
            this.lstAssets.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lstAssets_ItemCheck);
            this.lstAssets.SelectedIndexChanged += new System.EventHandler(this.lstAssets_SelectedIndexChanged);

            this.lblOtherAsset.AutoSize = true;
            this.lblOtherAsset.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblOtherAsset.Location = new System.Drawing.Point(10, 0);
            this.lblOtherAsset.Name = "lblOtherAsset";
            this.lblOtherAsset.Size = new System.Drawing.Size(109, 20);
            this.lblOtherAsset.TabIndex = 27;
            this.lblOtherAsset.Text = "Selected assets";

            this.panel3.Controls.Add(this.cmbOtherAssetParameter);
            this.panel3.Controls.Add(this.toolStrip3);
            this.panel3.Controls.Add(this.chkOtherAsset);
            this.panel3.Controls.Add(this.cmbCompareParameter);
            this.panel3.Controls.Add(this.label3);
            this.panel3.Controls.Add(this.cmbParameter);
            this.panel3.Controls.Add(this.label1);
            this.panel3.Controls.Add(this.chkShowZero);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(240, 171);
            this.panel3.TabIndex = 4;

            this.cmbOtherAssetParameter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbOtherAssetParameter.FormattingEnabled = true;
            this.cmbOtherAssetParameter.Location = new System.Drawing.Point(9, 74);
            this.cmbOtherAssetParameter.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbOtherAssetParameter.Name = "cmbOtherAssetParameter";
            this.cmbOtherAssetParameter.Size = new System.Drawing.Size(219, 28);
            this.cmbOtherAssetParameter.TabIndex = 28;
            this.cmbOtherAssetParameter.SelectedIndexChanged += new System.EventHandler(this.cmbOtherAssetParameter_SelectedIndexChanged);

            this.toolStrip3.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip3.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.btnAdd,
                this.btnDelete,
                this.btnClear});
            this.toolStrip3.Location = new System.Drawing.Point(9, 136);
            this.toolStrip3.Name = "toolStrip3";
            this.toolStrip3.Size = new System.Drawing.Size(141, 27);
            this.toolStrip3.TabIndex = 44;
            this.toolStrip3.Text = "toolStrip3";

            this.btnAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnAdd.Image")));
            this.btnAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(61, 24);
            this.btnAdd.Text = "Add";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);

            this.btnDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(29, 24);
            this.btnDelete.Text = "Delete";
            this.btnDelete.Visible = false;

            this.btnClear.Image = ((System.Drawing.Image)(resources.GetObject("btnClear.Image")));
            this.btnClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(67, 24);
            this.btnClear.Text = "Clear";
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);

            this.chkOtherAsset.AutoSize = true;
            this.chkOtherAsset.Location = new System.Drawing.Point(8, 109);
            this.chkOtherAsset.Name = "chkOtherAsset";
            this.chkOtherAsset.Size = new System.Drawing.Size(189, 24);
            this.chkOtherAsset.TabIndex = 25;
            this.chkOtherAsset.Text = "Other network elements";
            this.chkOtherAsset.UseVisualStyleBackColor = true;
            this.chkOtherAsset.CheckedChanged += new System.EventHandler(this.chkOtherAsset_CheckedChanged);

            this.cmbCompareParameter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCompareParameter.FormattingEnabled = true;
            this.cmbCompareParameter.Location = new System.Drawing.Point(9, 74);
            this.cmbCompareParameter.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbCompareParameter.Name = "cmbCompareParameter";
            this.cmbCompareParameter.Size = new System.Drawing.Size(219, 28);
            this.cmbCompareParameter.TabIndex = 9;
            this.cmbCompareParameter.SelectedIndexChanged += new System.EventHandler(this.cmbCompareParameter_SelectedIndexChanged);

            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(9, 50);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(91, 20);
            this.label3.TabIndex = 8;
            this.label3.Text = "Compare to:";

            this.cmbParameter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbParameter.FormattingEnabled = true;
            this.cmbParameter.Location = new System.Drawing.Point(109, 12);
            this.cmbParameter.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbParameter.Name = "cmbParameter";
            this.cmbParameter.Size = new System.Drawing.Size(119, 28);
            this.cmbParameter.TabIndex = 4;
            this.cmbParameter.SelectedIndexChanged += new System.EventHandler(this.cmbParameter_SelectedIndexChanged);

            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(79, 20);
            this.label1.TabIndex = 3;
            this.label1.Text = "Parameter:";

            this.chkShowZero.AutoSize = true;
            this.chkShowZero.Location = new System.Drawing.Point(9, 139);
            this.chkShowZero.Name = "chkShowZero";
            this.chkShowZero.Size = new System.Drawing.Size(197, 24);
            this.chkShowZero.TabIndex = 7;
            this.chkShowZero.Text = "Show zero level on Y axis";
            this.chkShowZero.UseVisualStyleBackColor = true;
            this.chkShowZero.Visible = false;
            this.chkShowZero.CheckedChanged += new System.EventHandler(this.chkShowZero_CheckedChanged);

            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.btnSelect,
                this.btnReport,
                this.btnSave,
                this.btnCopy,
                this.toolStripSeparator1,
                this.btnGraphOptions,
                this.btnDesigner});
            this.toolStrip2.Location = new System.Drawing.Point(10, 0);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(1004, 27);
            this.toolStrip2.TabIndex = 21;
            this.toolStrip2.Text = "toolStrip2";

            this.btnSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnSelect.Image")));
            this.btnSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(29, 24);
            this.btnSelect.Text = "Select";
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);

            this.btnReport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.mnuAllParameterReport});
            this.btnReport.Image = ((System.Drawing.Image)(resources.GetObject("btnReport.Image")));
            this.btnReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnReport.Name = "btnReport";
            this.btnReport.Size = new System.Drawing.Size(93, 24);
            this.btnReport.Text = "Report";
            this.btnReport.ButtonClick += new System.EventHandler(this.btnReport_Click);

            this.mnuAllParameterReport.Name = "mnuAllParameterReport";
            this.mnuAllParameterReport.Size = new System.Drawing.Size(246, 26);
            this.mnuAllParameterReport.Text = "Report (All Parameters)";
            this.mnuAllParameterReport.Click += new System.EventHandler(this.mnuAllParameterReport_Click);

            this.btnSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSave.Image = ((System.Drawing.Image)(resources.GetObject("btnSave.Image")));
            this.btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(29, 24);
            this.btnSave.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);

            this.btnCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnCopy.Image = ((System.Drawing.Image)(resources.GetObject("btnCopy.Image")));
            this.btnCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(29, 24);
            this.btnCopy.Text = "Copy";
            this.btnCopy.ToolTipText = "Copy graph image to clipboard";
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);

            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);

            this.btnGraphOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnGraphOptions.Image")));
            this.btnGraphOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnGraphOptions.Name = "btnGraphOptions";
            this.btnGraphOptions.Size = new System.Drawing.Size(85, 24);
            this.btnGraphOptions.Text = "Options";
            this.btnGraphOptions.Click += new System.EventHandler(this.btnGraphOptions_Click);

            this.btnDesigner.Image = ((System.Drawing.Image)(resources.GetObject("btnDesigner.Image")));
            this.btnDesigner.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDesigner.Name = "btnDesigner";
            this.btnDesigner.Size = new System.Drawing.Size(92, 24);
            this.btnDesigner.Text = "Designer";
            this.btnDesigner.ToolTipText = "Change graph style";
            this.btnDesigner.Click += new System.EventHandler(this.btnDesigner_Click);

            this.chart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chart.Legend.Name = "Default Legend";
            this.chart.Location = new System.Drawing.Point(250, 27);
            this.chart.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.chart.Name = "chart";
            this.chart.RuntimeHitTesting = true;
            this.chart.Size = new System.Drawing.Size(764, 523);
            this.chart.TabIndex = 29;
            this.chart.CustomDrawSeriesPoint += new DevExpress.XtraCharts.CustomDrawSeriesPointEventHandler(this.chartResults_CustomDrawSeriesPoint);
            this.chart.CustomDrawAxisLabel += new DevExpress.XtraCharts.CustomDrawAxisLabelEventHandler(this.chart_CustomDrawAxisLabel);
            this.chart.MouseClick += new System.Windows.Forms.MouseEventHandler(this.chart_MouseClick);
            this.chart.MouseUp += new System.Windows.Forms.MouseEventHandler(this.chart_MouseUp);

            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1024, 562);
            this.Controls.Add(this.chart);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.toolStrip2);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmAssetSWMMGraph";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Graph";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmAssetSWMMGraph_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmAssetSWMMGraph_KeyDown);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.panel5.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.toolStrip3.ResumeLayout(false);
            this.toolStrip3.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
