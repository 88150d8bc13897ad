/*
 * Shows a line chart of simulated time-series results for one water network asset, taken from the
 * active scenario's model output, and lets the user overlay a second parameter, other network
 * elements, other scenarios, SCADA telemetry and live results. Init loads the asset and its output
 * rows into m_pOutput, fills the parameter combo and the scenario tree, and then calls
 * RefreshChart. RefreshChart rebuilds every series from those shared fields and the current
 * control state. Most UI handlers end with RefreshChart and NotifyWorkspaceContextChanged, so a
 * hosting workspace can update its tab text. The m_bInit flag stops some handlers from redrawing
 * while loading is in progress. Saved GraphInfo records round-trip through Init(GraphInfo),
 * CaptureWorkspaceGraphInfo and btnSave_Click.
 */
using CyneTra.AssetModule.Report;
using CyneTra.AssetModule.Telemetry;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using DevExpress.XtraCharts;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.Core.Calibration;
using CyneTra.Core.Water;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// The IGraphWorkspaceDocument members below are implemented explicitly, so the workspace
    /// reaches them only through the interface, and they forward to internal helpers that the
    /// form's own code also calls.
    /// </summary>
    public class frmAssetGraph : Form, IGraphWorkspaceDocument, IGraphWorkspacePersistable
    {
        #region Public Methods

        /// <summary>
        /// KeyPreview lets frmAssetGraph_KeyDown see F1 even when a child control has focus.
        /// Visibility is applied once so that panel1 and toolStrip2 match the default true flags.
        /// </summary>
        public frmAssetGraph()
        {
            InitializeComponent();
            KeyPreview = true;
            ApplyGraphViewVisibility();

        }

        public bool LeftPanelVisible
        {
            get { return m_bLeftPanelVisible; }
            set
            {
                // Skips the layout pass when the value does not change.
                if (m_bLeftPanelVisible == value) return;

                m_bLeftPanelVisible = value;
                ApplyGraphViewVisibility();
            }
        }

        public bool GraphToolbarVisible
        {
            get { return m_bGraphToolbarVisible; }
            set
            {
                if (m_bGraphToolbarVisible == value) return;

                m_bGraphToolbarVisible = value;
                ApplyGraphViewVisibility();
            }
        }

        internal void SetWorkspaceToolsVisible(bool visible)
        {
            // When both flags already match, the layout is still re-applied, so a caller can use
            // this to force the controls back in line with the flags.
            if (m_bLeftPanelVisible == visible && m_bGraphToolbarVisible == visible)
            {
                ApplyGraphViewVisibility();
                return;
            }

            m_bLeftPanelVisible = visible;
            m_bGraphToolbarVisible = visible;
            ApplyGraphViewVisibility();
        }

        public bool IsWorkspaceHosted
        {
            // True only when the MDI parent is the graph workspace form; any other parent, or
            // none, gives false.
            get { return MdiParent is frmAssetGraphWorkspace; }
        }

        /// <summary>
        /// Raised by NotifyWorkspaceContextChanged after the parameter, the compare choice or the
        /// checked scenarios change. The interface's WorkspacePresentationChanged event is wired
        /// straight onto it, so caption listeners subscribe here.
        /// </summary>
        internal event EventHandler WorkspaceContextChanged;

        Form IGraphWorkspaceDocument.WorkspaceForm
        {
            get { return this; }
        }

        string IGraphWorkspaceDocument.WorkspaceTabCaption
        {
            get { return GetWorkspaceTabCaption(); }
        }

        string IGraphWorkspaceDocument.WorkspaceTabTooltip
        {
            get { return GetWorkspaceTabTooltip(); }
        }

        event EventHandler IGraphWorkspaceDocument.WorkspacePresentationChanged
        {
            add { WorkspaceContextChanged += value; }
            remove { WorkspaceContextChanged -= value; }
        }

        void IGraphWorkspaceDocument.SetWorkspaceControlsVisible(bool visible)
        {
            SetWorkspaceToolsVisible(visible);
        }

        /// <summary>
        /// Workspace activation gives this form keyboard focus.
        /// </summary>
        void IGraphWorkspaceDocument.OnWorkspaceActivated()
        {
            Focus();
        }

        /// <summary>
        /// Re-reads the asset from the current model and rebuilds the view while keeping the user's
        /// choices. The combo texts and the checked, non-current scenario names are captured first,
        /// because Init repopulates the combos and the scenario tree and would lose them. Scenario
        /// names are compared ignoring case. The work runs synchronously, and an already completed
        /// task is returned.
        /// </summary>
        Task IGraphWorkspaceDocument.RefreshWorkspaceDataAsync()
        {
            string sParameter = cmbParameter.Text;
            string sCompareParameter = cmbCompareParameter.Text;
            string sOtherAssetParameter = cmbOtherAssetParameter.Text;
            HashSet<string> checkedScenarios = treeScenario.Nodes.Count < 1
                ? new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                : new HashSet<string>(
                    GetAllNodes(treeScenario.Nodes[0])
                        .Where(node => node.Checked && node.ForeColor != SystemColors.GrayText)
                        .Select(node => node.Name),
                    StringComparer.OrdinalIgnoreCase);

            // Uses the same lookup arguments as Init(GraphInfo) and AfterAssetSelected. A missing
            // model or asset raises InvalidOperationException, so the caller sees the failure
            // instead of a stale chart.
            object pModelAsset = ModelService.GetInstance().ModelInfo?.GetModelElmInfo(
                m_nAssetType,
                m_sID,
                0,
                null,
                null);
            if (pModelAsset == null)
                throw new InvalidOperationException(
                    "Asset '" + m_sID + "' is unavailable in the current scenario.");

            // If Init returns false (inactive asset, no registry info, or no output), the old
            // selections are not restored and no change event fires.
            if (Init(pModelAsset))
            {
                WinControl.SelectComboItem(cmbParameter, sParameter, "");
                WinControl.SelectComboItem(cmbCompareParameter, sCompareParameter, "");
                WinControl.SelectComboItem(cmbOtherAssetParameter, sOtherAssetParameter, "");

                // Only non-current nodes are re-checked; the current scenario node is greyed and
                // PopulateTree has already checked it.
                if (treeScenario.Nodes.Count > 0)
                {
                    foreach (TreeNode pNode in GetAllNodes(treeScenario.Nodes[0]))
                    {
                        if (pNode.ForeColor != SystemColors.GrayText &&
                            checkedScenarios.Contains(pNode.Name))
                            pNode.Checked = true;
                    }
                }

                // One final redraw once all selections are back in place, then the workspace is
                // told to refresh its caption.
                RefreshChart();
                NotifyWorkspaceContextChanged();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Closing a workspace tab applies the same once-only close state as closing the form.
        /// </summary>
        void IGraphWorkspaceDocument.OnWorkspaceClosing()
        {
            ApplyCloseState();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds a GraphInfo describing the current view for the workspace to persist, in the same
        /// shape Init(GraphInfo) reads back. Checked other assets are joined with ';' into
        /// CompareAssetId, and CompareParameter comes from whichever compare combo is active.
        /// Example: checked items J1 and J7 give CompareAssetId "J1;J7". Unlike btnSave_Click, it
        /// fills Scenarios directly and stores no chart layout.
        /// </summary>
        public GraphInfo CaptureWorkspaceGraphInfo()
        {
            GraphInfo graphInfo = new GraphInfo
            {
                GraphType = GraphType.TimeSeries,
                AssetType = (int)m_nAssetType,
                AssetId = m_sID,
                Parameter = cmbParameter.Text,
                ShowSCADAData = chkTelemetryData.Checked,
                ShowATLive = chkATLiveResult.Checked,
                Options = GraphOptionPersistence.Capture(
                    chart,
                    m_bAbsoluteValue,
                    m_pGraphOptions,
                    true),
                Scenarios = GetCheckedScenarioNames()
            };

            if (chkOtherAsset.Checked)
            {
                // Order follows the list, and blank ids are dropped so the joined string has no
                // empty tokens.
                IEnumerable<string> selectedAssetIds = Enumerable.Range(0, lstAssets.Items.Count)
                    .Where(index => lstAssets.GetItemChecked(index))
                    .Select(index => Convert.ToString(lstAssets.Items[index]))
                    .Where(id => !string.IsNullOrWhiteSpace(id));
                // When chkOtherAsset is checked but no item is checked, CompareAssetId becomes an
                // empty string, which Init(GraphInfo) and Init(object) treat as having no other
                // asset.
                graphInfo.CompareAssetType = (int)m_nOtherAssetType;
                graphInfo.CompareAssetId = string.Join(";", selectedAssetIds);
                graphInfo.CompareParameter = cmbOtherAssetParameter.Text;
            }
            else
            {
                graphInfo.CompareParameter = cmbCompareParameter.Text;
            }

            return graphInfo;
        }

        /// <summary>
        /// Returns checked scenario names in tree pre-order, leaving out the greyed current
        /// scenario and unnamed nodes.
        /// </summary>
        private List<string> GetCheckedScenarioNames()
        {
            if (treeScenario.Nodes.Count < 1)
                return new List<string>();

            return GetAllNodes(treeScenario.Nodes[0])
                .Where(node => node.Checked &&
                    node.ForeColor != SystemColors.GrayText &&
                    !string.IsNullOrWhiteSpace(node.Name))
                .Select(node => node.Name)
                .ToList();
        }

        /// <summary>
        /// Describes what is plotted, for use in tab captions: the primary parameter alone, or
        /// "primary vs compare", taking the other-asset combo when chkOtherAsset is checked.
        /// Example: Pressure compared with Head gives "Pressure vs Head"; an empty compare choice
        /// gives "Pressure".
        /// </summary>
        internal string GetWorkspaceContextCaption()
        {
            string primaryParameter = cmbParameter.Text?.Trim();
            string compareParameter = chkOtherAsset.Checked
                ? cmbOtherAssetParameter.Text?.Trim()
                : cmbCompareParameter.Text?.Trim();

            return string.IsNullOrWhiteSpace(compareParameter)
                ? primaryParameter ?? string.Empty
                : $"{primaryParameter} vs {compareParameter}";
        }

        /// <summary>
        /// Prefers the asset type and id. Before any asset is loaded m_sID is empty, so the caption
        /// falls back to the window title minus its graph prefix. Example: Junction J1 comparing
        /// Pressure with Head gives "Junction - J1 — Pressure vs Head".
        /// </summary>
        internal string GetWorkspaceTabCaption()
        {
            string assetCaption = !string.IsNullOrWhiteSpace(m_sID)
                ? $"{m_nAssetType} - {m_sID}"
                : RemoveGraphTitlePrefix(Text);
            string context = GetWorkspaceContextCaption();

            return string.IsNullOrWhiteSpace(context)
                ? assetCaption
                : $"{assetCaption} — {context}";
        }

        internal string GetWorkspaceTabTooltip()
        {
            return $"Time Series - {GetWorkspaceTabCaption()}";
        }

        /// <summary>
        /// The longer prefix is stripped first, so "Graph - Time Series - Tank - T2" becomes "Tank
        /// - T2" rather than "Time Series - Tank - T2". A blank title yields "Time Series", and
        /// prefix matching ignores case.
        /// </summary>
        private static string RemoveGraphTitlePrefix(string title)
        {
            if (string.IsNullOrWhiteSpace(title))
                return "Time Series";

            const string timeSeriesPrefix = "Graph - Time Series - ";
            if (title.StartsWith(timeSeriesPrefix, StringComparison.OrdinalIgnoreCase))
                return title.Substring(timeSeriesPrefix.Length);

            const string graphPrefix = "Graph - ";
            return title.StartsWith(graphPrefix, StringComparison.OrdinalIgnoreCase)
                ? title.Substring(graphPrefix.Length)
                : title;
        }

        private void NotifyWorkspaceContextChanged()
        {
            WorkspaceContextChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Suspends layout so that changing both controls causes only one relayout.
        /// ResumeLayout(true) sits in finally, so layout cannot stay suspended if a setter throws.
        /// </summary>
        private void ApplyGraphViewVisibility()
        {
            SuspendLayout();
            try
            {
                panel1.Visible = m_bLeftPanelVisible;
                toolStrip2.Visible = m_bGraphToolbarVisible;
            }
            finally
            {
                ResumeLayout(true);
            }
        }

        /// <summary>
        /// Restores a saved graph. CompareAssetId is split on ';' and each token becomes a checked
        /// item in lstAssets, but only the first is loaded through SetOtherAsset. That call reads
        /// its output, sets m_nOtherAssetType and m_sOtherAssetID, and fills the other-asset
        /// parameter combo. Example: "P3;P8" loads P3 and lists both P3 and P8 as checked. m_bInit
        /// stays true for the whole call, so ItemCheck and the other guarded handlers do not redraw
        /// partway through.
        /// </summary>
        public bool Init(GraphInfo pGraphInfo)
        {
            m_bInit = true;

            try
            {
                WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
                // Returns false without touching the form when no model is loaded or the saved
                // asset no longer exists.
                if (pWaterModelInfo == null) return false;

                object pModelAsset = pWaterModelInfo.GetModelElmInfo(
                    (WaterAssetType)pGraphInfo.AssetType,
                    pGraphInfo.AssetId,
                    0,
                    null,
                    null);
                if (pModelAsset == null) return false;

                // The list is cleared first, so a restore replaces any earlier compare assets
                // instead of adding to them.
                lstAssets.Items.Clear();
                if (!string.IsNullOrEmpty(pGraphInfo.CompareAssetId))
                {
                    string sOthers = pGraphInfo.CompareAssetId;
                    while (!string.IsNullOrEmpty(sOthers))
                    {
                        string sOtherAssetId = CyneTra.Core.Utl.StringHandling.GetFirstToken(sOthers, ";");

                        if (lstAssets.Items.Count < 1)
                        {
                            // bShowOutputError is false here, so a restored compare asset is read
                            // with false passed to ReadOutputTSData's last argument.
                            SetOtherAsset(pGraphInfo.CompareAssetType, sOtherAssetId, false);
                        }

                        lstAssets.Items.Add(sOtherAssetId);
                        lstAssets.SetItemChecked(lstAssets.Items.Count - 1, true);

                        // Consumes one token per pass; the loop ends when the remaining string is
                        // empty.
                        sOthers = CyneTra.Core.Utl.StringHandling.TrimFirstToken(sOthers, ";");
                    }
                }

                // Delegates with bPopulateTree true and the saved info, so parameters, scenarios
                // and check boxes are restored after the tree has been built.
                return Init(pModelAsset, true, pGraphInfo);
            }
            finally
            {
                m_bInit = false;
            }
        }

        /// <summary>
        /// Loads an asset object into the form. It recognises six model element types and rejects
        /// inactive ones. It reads the active scenario's output rows into m_pOutput and any live
        /// output into m_pLiveOutput, then fills the parameter combo and optionally rebuilds the
        /// scenario tree. Finally it applies any saved GraphInfo settings and draws the chart.
        /// Returns false when the asset is null, unsupported or inactive, when registry info is
        /// missing, or when there is no output and no GraphInfo to fall back on.
        /// </summary>
        public bool Init(object pAsset, bool bPopulateTree = true, GraphInfo pGraphInfo = null)
        {
            m_pAsset = pAsset;

            // Check type of asset
            if (m_pAsset == null) return false;

            int nNetworkIndex = 0;
            float rLength = 0;  // length for link, length for pipe, depth for tank
            float rElevation = 0;
            bool bActive = true;

            // Each branch copies the id, description, type, network index and active flag.
            // Junctions, tanks and reservoirs also supply an elevation, pipes supply a length, and
            // pumps and valves supply neither.
            if (m_pAsset is Junction)
            {
                Junction pJunction = (Junction)m_pAsset;
                m_sID = pJunction.AssetId;
                m_sDescription = pJunction.Description;
                m_nAssetType = WaterAssetType.Junction;
                nNetworkIndex = pJunction.NetworkIndex;
                bActive = pJunction.Active;

                rElevation = pJunction.Elevation;
            }
            else if (m_pAsset is Tank)
            {
                Tank pTank = (Tank)m_pAsset;
                m_sID = pTank.AssetId;
                m_sDescription = pTank.Description;
                m_nAssetType = WaterAssetType.Tank;
                nNetworkIndex = pTank.NetworkIndex;
                bActive = pTank.Active;

                rElevation = pTank.Elevation;
            }
            else if (m_pAsset is Reservoir)
            {
                Reservoir pReservoir = (Reservoir)m_pAsset;
                m_sID = pReservoir.AssetId;
                m_sDescription = pReservoir.Description;
                m_nAssetType = WaterAssetType.Reservoir;
                nNetworkIndex = pReservoir.NetworkIndex;
                bActive = pReservoir.Active;

                rElevation = pReservoir.Elevation;
            }
            else if (m_pAsset is Pump)
            {
                Pump pPump = (Pump)m_pAsset;
                m_sID = pPump.AssetId;
                m_sDescription = pPump.Description;
                m_nAssetType = WaterAssetType.Pump;
                nNetworkIndex = pPump.NetworkIndex;
                bActive = pPump.Active;
            }
            else if (m_pAsset is Valve)
            {
                Valve pValve = (Valve)m_pAsset;
                m_sID = pValve.AssetId;
                m_sDescription = pValve.Description;
                m_nAssetType = WaterAssetType.Valve;
                nNetworkIndex = pValve.NetworkIndex;
                bActive = pValve.Active;
            }
            else if (m_pAsset is Pipe)
            {
                Pipe pPipe = (Pipe)m_pAsset;
                m_sID = pPipe.AssetId;
                m_sDescription = pPipe.Description;
                m_nAssetType = WaterAssetType.Pipe;
                nNetworkIndex = pPipe.NetworkIndex;
                rLength = (float)pPipe.Length;
                bActive = pPipe.Active;
            }
            else
            {
                // Any other object type is rejected with a message; m_sID and m_nAssetType keep
                // their previous values.
                ServiceModule.ShowMsg("Please select a node or link to view graph.", MessageCategory.Error);
                return false;
            }

            if (m_sDescription != null)
                m_sDescription = m_sDescription.Trim();

            // Inactive elements are refused before any output is read.
            if (!bActive)
            {
                ServiceModule.ShowMsg("Please select an active asset to view graph.", MessageCategory.Error);
                return false;
            }

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            // Options are restored when none exist yet or when the GraphInfo carries its own. A
            // later Init without GraphInfo therefore keeps the options the user set through
            // GraphOptions.
            if (m_pGraphOptions == null || pGraphInfo?.Options != null)
            {
                m_pGraphOptions = GraphOptionPersistence.Restore(
                    pGraphInfo,
                    pRegInfo);
            }

            // m_bAbsoluteValue mirrors the options and is read by every GetDatapoints overload
            // that builds chart points.
            m_bAbsoluteValue = m_pGraphOptions.AbsoluteValues.Value;

            // The report start time and step feed the X values of the primary, compare and live
            // series. If no model is loaded, the previous values stay in place (initially 0 and
            // 3600 seconds).
            WaterModelInfo pInfo = ModelService.GetInstance().ModelInfo;
            if (pInfo != null)
            {
                m_nStartTime = pInfo.OptionTime.GetReportStartTime();
                m_nTimeStep = pInfo.OptionTime.GetReportTimeStep();
            }

            string sScenario = pRegInfo.ActiveScenario;

            // Get output data from db			
            m_pOutput = AssetModule.ReadOutputTSData(
                sScenario,
                (int)m_nAssetType,
                nNetworkIndex,
                rLength,
                rElevation,
                true,
                pRegInfo.FlowPrecision,
                pRegInfo.OutputPrecision,
                pRegInfo.MSXPrecision,
                pGraphInfo == null);

            // When a GraphInfo is given, empty output is tolerated so a saved graph can still
            // open; the parameter list then falls back to the saved parameter below.
            bool bValidateOutput = m_pOutput != null && m_pOutput.Count > 0;
            if (!bValidateOutput && pGraphInfo == null) return false;

            // Set here so that handlers fired by the combo and check-box changes below see that
            // loading is in progress; it is cleared again just before returning true.
            m_bInit = true;

            m_pLiveOutput = null;
            // The live file path is derived from the model output path. A space is appended so
            // that only a trailing ".out" gets replaced. Example: "run.out" becomes "run.out " and
            // then "run.liveout". A path that does not end in ".out" keeps the trailing space and
            // is not replaced.
            string sLiveOutFile = AssetService.GetInstance().GetModelOutputPath(pRegInfo.ActiveScenario, "", true) + " ";
            sLiveOutFile = sLiveOutFile.Replace(".out ", ".liveout");
            if (System.IO.File.Exists(sLiveOutFile))
            {
                // "Quality" is the default label when no model is loaded; otherwise the model's
                // own quality name is passed to the reader.
                string sQualityName = "Quality";
                if (pInfo != null)
                    sQualityName = pInfo.GetQualityName();

                List<Dictionary<string, float>> pLiveOutput = new List<Dictionary<string, float>>();
                string sMessage = "";
                if (!ModelService.GetInstance().ReadOutputTSData(
                    sLiveOutFile,
                    (int)m_nAssetType,
                    nNetworkIndex,
                    rLength,
                    rElevation,
                    ref pLiveOutput,
                    ref sMessage,
                    sQualityName,
                    pRegInfo.FlowPrecision,
                    2))
                {
                    // A read failure is shown but does not stop the load. m_pLiveOutput stays
                    // null, so the live check box is disabled below.
                    ServiceModule.ShowMsg(sMessage, MessageCategory.Error);
                }
                else
                {
                    m_pLiveOutput = pLiveOutput;
                }
            }
            chkATLiveResult.Enabled = m_pLiveOutput != null && m_pLiveOutput.Count > 0;

            // Parameter names come from the keys of the first output row, skipping "Status". Later
            // rows that lack a key are skipped row by row in GetDatapoints.
            cmbParameter.Items.Clear();
            if (bValidateOutput)
            {
                foreach (KeyValuePair<string, float> pParameter in m_pOutput[0])
                {
                    if (pParameter.Key == "Status") continue;

                    cmbParameter.Items.Add(pParameter.Key);
                }
            }
            else
            {
                // Without output, the only choice offered is the saved parameter, so the view can
                // still show its name.
                EnsureComboItem(cmbParameter, pGraphInfo.Parameter);
            }

            if (cmbParameter.Items.Count > 0)
            {
                // The parameter last used for this asset type, saved by ApplyCloseState, is
                // preferred; otherwise the first item is selected. Changing the selection fires
                // cmbParameter_SelectedIndexChanged, which rebuilds the compare list, reloads
                // telemetry and redraws.
                string sActiveGraphParamemter = pRegInfo.GetActiveGraphParameter((int)m_nAssetType);
                if (!string.IsNullOrEmpty(sActiveGraphParamemter))
                    WinControl.SelectComboItem(cmbParameter, sActiveGraphParamemter, "");

                if (cmbParameter.SelectedIndex < 0)
                    cmbParameter.SelectedIndex = 0;
            }

            // Units are read on every load, so axis labels follow the currently loaded model.
            m_nFlowUnit = ModelService.GetInstance().GetFlowUnit();
            m_nPressureUnit = ModelService.GetInstance().GetPressureUnit();

            // AfterAssetSelected passes false when an existing graph switches to an asset of
            // another type, so the user's checked scenarios survive.
            if (bPopulateTree)
                PopulateTree();

            // RemoveGraphTitlePrefix strips this title format back off for tab captions.
            Text = "Graph - Time Series - " + m_nAssetType.ToString() + " - " + m_sID + (string.IsNullOrEmpty(m_sDescription) ? "" : ", " + m_sDescription);

            // Shows the compare combo that matches chkOtherAsset before any saved values are
            // selected.
            SetCompareParameterControls();

            // Init graph with the parameters selected last time.
            if (pGraphInfo != null)
            {
                // EnsureComboItem adds a saved name that is missing from the list, so
                // SelectComboItem can still select it.
                EnsureComboItem(cmbParameter, pGraphInfo.Parameter);
                WinControl.SelectComboItem(cmbParameter, pGraphInfo.Parameter, "");

                if (!string.IsNullOrEmpty(pGraphInfo.CompareAssetId))
                {
                    // Repeats what Init(GraphInfo) loaded through SetOtherAsset, using the first
                    // ';' token, so these fields and the label are set even if that load returned
                    // false.
                    m_nOtherAssetType = (WaterAssetType)pGraphInfo.CompareAssetType;
                    m_sOtherAssetID = CyneTra.Core.Utl.StringHandling.GetFirstToken(pGraphInfo.CompareAssetId, ";");
                    lblOtherAsset.Text = m_nOtherAssetType.ToString() + " " + m_sOtherAssetID + " selected.";

                    EnsureComboItem(cmbOtherAssetParameter, pGraphInfo.CompareParameter);
                    // m_bInit is true at this point, so chkOtherAsset_CheckedChanged only toggles
                    // the compare controls and does not redraw.
                    chkOtherAsset.Checked = true;

                    WinControl.SelectComboItem(cmbOtherAssetParameter, pGraphInfo.CompareParameter, "");
                }
                else
                {
                    EnsureComboItem(cmbCompareParameter, pGraphInfo.CompareParameter);
                    WinControl.SelectComboItem(cmbCompareParameter, pGraphInfo.CompareParameter, "");
                }

                // Saved scenarios are matched case-sensitively against node names, and nodes that
                // are already checked or greyed are skipped. Each new check raises AfterCheck,
                // which redraws.
                if (pGraphInfo.Scenarios != null && pGraphInfo.Scenarios.Count > 0)
                {
                    if (treeScenario.Nodes.Count > 0)
                    {
                        List<TreeNode> pAllNodes = GetAllNodes(treeScenario.Nodes[0]);
                        foreach (TreeNode pNode in pAllNodes)
                        {
                            if (pNode.Checked) continue;
                            if (pNode.ForeColor == SystemColors.GrayText) continue;

                            string sScenario1 = pNode.Name;
                            if (string.IsNullOrEmpty(sScenario1)) continue;

                            if (pGraphInfo.Scenarios.Contains(sScenario1))
                            {
                                pNode.Checked = true;
                            }
                        }
                    }
                }

                // Restored last. If the telemetry or live box is disabled because no data was
                // found, RefreshChart skips that series even when the box is checked.
                chkTelemetryData.Checked = pGraphInfo.ShowSCADAData;
                chkATLiveResult.Checked = pGraphInfo.ShowATLive;
            }

            // Final draw once all state is in place.
            RefreshChart();

            m_bInit = false;

            return true;
        }

        /// <summary>
        /// Rebuilds the scenario tree with a "Base" root, placing each scenario under the one named
        /// in its Parenent field, matched ignoring case. The active scenario's node is greyed,
        /// checked and given the suffix "(Current)". The rest of the form uses that grey colour as
        /// its marker for the current scenario. With no scenario infos the method returns before
        /// clearing, so any existing tree is kept.
        /// </summary>
        private void PopulateTree()
        {
            List<ScenarioInfo> pInfos = AssetService.GetInstance().GetScenarioInfos();
            if (pInfos == null || pInfos.Count < 1) return;

            string sActiveScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;

            treeScenario.Nodes.Clear();
            treeScenario.CheckBoxes = true;

            TreeNode pNode = new TreeNode();
            pNode.Name = "Base";
            pNode.Text = "Base";

            // An empty or "BASE" active scenario makes the root the current node.
            if (string.IsNullOrEmpty(sActiveScenario) || sActiveScenario.ToUpper() == "BASE")
            {
                pNode.ForeColor = SystemColors.GrayText;
                pNode.Checked = true;
                pNode.Text = "Base (Current)";
            }

            treeScenario.Nodes.Add(pNode);

            // Only scenarios whose parent is Base hang directly from the root; the others are
            // reached by recursion. If there are none, the root stays alone and the tree is not
            // expanded.
            List<ScenarioInfo> pList = pInfos.Where(p => p.Parenent.ToUpper() == "BASE").ToList();
            if (pList.Count < 1) return;

            AddBranchNodes(pInfos, pList, pNode, sActiveScenario);

            treeScenario.ExpandAll();
        }

        /// <summary>
        /// Works depth-first: each named scenario is added, then the full list is searched again
        /// for its children. Unnamed entries are skipped together with their children. Example: A
        /// with parent Base and B with parent "a" give Base &gt; A &gt; B, because matching ignores
        /// case.
        /// </summary>
        private void AddBranchNodes(List<ScenarioInfo> pAllScenarios, List<ScenarioInfo> pList, TreeNode pParentNode, string sActiveScenario)
        {
            foreach (ScenarioInfo pInfo in pList)
            {
                string sName = pInfo.Name;
                if (string.IsNullOrEmpty(sName)) continue;

                TreeNode pNode = new TreeNode();
                pNode.Name = sName;
                pNode.Text = sName;

                if (!string.IsNullOrEmpty(sActiveScenario) && sName.ToUpper() == sActiveScenario.ToUpper())
                {
                    pNode.ForeColor = SystemColors.GrayText;
                    pNode.Checked = true;
                    pNode.Text = sName + " (Current)";
                }

                pParentNode.Nodes.Add(pNode);

                List<ScenarioInfo> pBranchList = pAllScenarios.Where(p => p.Parenent.ToUpper() == sName.ToUpper()).ToList();
                if (pBranchList == null || pBranchList.Count < 1) continue;

                AddBranchNodes(pAllScenarios, pBranchList, pNode, sActiveScenario);
            }
        }

        /// <summary>
        /// Turns output rows into chart points. X is in hours: the report start plus the row index
        /// times the step, both converted from seconds. Example: start 0 and step 900 give X = 0,
        /// 0.25, 0.5. Y holds sParameter and Y2 holds sParameter2 (0 when absent), both made
        /// absolute when m_bAbsoluteValue is set. Returns null for an empty parameter, or after
        /// showing an exception's message. Returns an empty list when the first row lacks the
        /// parameter.
        /// </summary>
        private List<TSPoint> GetDatapoints(List<Dictionary<string, float>> m_pOutput, string sParameter, string sParameter2, int nStartTime = 0, int nTimeStep = 3600)
        {
            if (string.IsNullOrEmpty(sParameter)) return null;

            try
            {
                List<TSPoint> pList = new List<TSPoint>();

                double rStartTimeH = nStartTime / 3600.0;
                double rTimeStepH = nTimeStep / 3600.0;

                if (m_pOutput != null && m_pOutput.Count > 0)
                {
                    if (m_pOutput[0].ContainsKey(sParameter))
                    {
                        for (int h = 0; h < m_pOutput.Count; h++)
                        {
                            // Rows missing the key are skipped without shifting time, because X is
                            // still computed from h.
                            if (!m_pOutput[h].ContainsKey(sParameter)) continue;
                            float rValue = m_pOutput[h][sParameter];

                            if (m_bAbsoluteValue)
                            {
                                rValue = Math.Abs(rValue);
                            }

                            float rValue2 = 0;
                            if (!string.IsNullOrEmpty(sParameter2))
                            {
                                if (m_pOutput[h].ContainsKey(sParameter2))
                                {
                                    rValue2 = m_pOutput[h][sParameter2];

                                    if (m_bAbsoluteValue)
                                    {
                                        rValue2 = Math.Abs(rValue2);
                                    }
                                }
                            }

                            pList.Add(new TSPoint { X = rStartTimeH + h * rTimeStepH, Y = rValue, Y2 = rValue2 });
                        }
                    }
                }

                return pList;
              }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Reads another asset's or another scenario's output by asset id and scenario. It then
        /// uses that scenario's own start and step from ReadOutputTimeInfo instead of the form's
        /// m_nStartTime and m_nTimeStep. Tanks look up their elevation first, and length stays 0.
        /// Returns null when either read fails or yields no rows.
        /// </summary>
        List<TSPoint> GetDatapoints(string sScenario, WaterAssetType nAssetType, string sID, string sParameter, string sParameter2)
        {
            // Get output data from db
            List<Dictionary<string, float>> pOutput = null;
            int nNetworkIndex = 0; 
            float rLength = 0;  // length for link, length for pipe, depth for tank
            float rElevation = 0;

            if (nAssetType == WaterAssetType.Tank)
            {
                WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
                if (pWaterModelInfo != null && pWaterModelInfo.Tanks != null)
                {
                    Tank pTank = pWaterModelInfo.Tanks.FirstOrDefault(p => p.AssetId == sID);
                    if (pTank != null)
                        rElevation = pTank.Elevation;
                }
            }

            pOutput = AssetModule.ReadOutputTSData(sScenario, (int)nAssetType, sID, rLength, rElevation, true, 0, 2, 2);
            if (pOutput == null || pOutput.Count < 1) return null;

            // Generate data points
            int nStartTime = 0;
            int nTimeStep = 3600;

            int nHydStep = 0;
            // The defaults of 0 and 3600 are overwritten by the reader; a false result drops the
            // whole series.
            if (!AssetModule.ReadOutputTimeInfo(sScenario, ref nStartTime, ref nTimeStep, ref nHydStep)) return null;

            List<TSPoint> pList = GetDatapoints(pOutput, sParameter, sParameter2, nStartTime, nTimeStep);

            return pList;
        }

        /// <summary>
        /// Returns a pre-order list of the root and all its descendants. Callers pass
        /// treeScenario.Nodes[0], so only the Base subtree is walked.
        /// </summary>
        private List<TreeNode> GetAllNodes(TreeNode root)
        {
            List<TreeNode> nodes = new List<TreeNode>();
            nodes.Add(root);
            foreach (TreeNode node in root.Nodes)
            {
                nodes.AddRange(GetAllNodes(node));
            }
            return nodes;
        }

        /// <summary>
        /// Snapshot of the form's selectable state for external callers. The current scenario, and
        /// both the available and checked scenario lists, always include the active scenario (or
        /// "Base"). Other network elements are reported only when chkOtherAsset is checked.
        /// </summary>
        public WaterTimeSeriesGraphDialogState ReadWaterTimeSeriesGraphDialogState()
        {
            return new WaterTimeSeriesGraphDialogState
            {
                AssetType = m_nAssetType.ToString(),
                AssetId = m_sID ?? string.Empty,
                Title = Text ?? string.Empty,
                CurrentScenario = GetWaterTimeSeriesCurrentScenario(),
                AvailableParameters = GetComboItems(cmbParameter),
                Parameter = cmbParameter.Text ?? string.Empty,
                AvailableScenarios = GetWaterTimeSeriesAvailableScenarios(),
                CheckedScenarios = GetWaterTimeSeriesCheckedScenarios(),
                OtherNetworkElements = GetWaterTimeSeriesOtherNetworkElements()
            };
        }

        /// <summary>
        /// Accepts only a name already in the parameter combo, matched with exact case. If the text
        /// still differs after SelectComboItem, it is assigned directly, and then the chart is
        /// redrawn.
        /// </summary>
        public void SetWaterTimeSeriesGraphParameter(string parameter)
        {
            if (string.IsNullOrWhiteSpace(parameter))
                throw new InvalidOperationException("Water Time Series graph parameter is required.");
            if (!ComboContains(cmbParameter, parameter))
                throw new InvalidOperationException("Water Time Series graph parameter '" + parameter + "' is not available.");

            WinControl.SelectComboItem(cmbParameter, parameter, "");
            if (!string.Equals(cmbParameter.Text, parameter, StringComparison.Ordinal))
                cmbParameter.Text = parameter;
            RefreshChart();
        }

        /// <summary>
        /// Checks exactly the requested scenarios plus the current one. Names are trimmed and
        /// compared ignoring case. Any name that is not available (a leaf with a model run file, or
        /// the current scenario) throws before any node changes. Example: requesting ["S1 ", ""]
        /// with Base active checks Base and S1 and unchecks all others.
        /// </summary>
        public void SetWaterTimeSeriesGraphCheckedScenarios(IEnumerable<string> scenarios)
        {
            HashSet<string> checkedScenarios = new HashSet<string>(
                (scenarios ?? Enumerable.Empty<string>()).Where(item => !string.IsNullOrWhiteSpace(item))
                    .Select(item => item.Trim()),
                StringComparer.OrdinalIgnoreCase);
            HashSet<string> availableScenarios = new HashSet<string>(
                GetWaterTimeSeriesAvailableScenarios(),
                StringComparer.OrdinalIgnoreCase);
            string currentScenario = GetWaterTimeSeriesCurrentScenario();
            if (!string.IsNullOrWhiteSpace(currentScenario))
            {
                checkedScenarios.Add(currentScenario);
                availableScenarios.Add(currentScenario);
            }

            foreach (string scenario in checkedScenarios)
            {
                if (!availableScenarios.Contains(scenario))
                    throw new InvalidOperationException(
                        "Water Time Series graph scenario '" + scenario +
                        "' is not available or has no model run file.");
            }

            if (treeScenario.Nodes.Count > 0)
            {
                List<TreeNode> nodes = GetAllNodes(treeScenario.Nodes[0]);
                foreach (TreeNode node in nodes)
                {
                    string scenario = node.Name;
                    if (string.IsNullOrWhiteSpace(scenario))
                        continue;

                    // Greyed current nodes are set to true. Every other node is set from the
                    // request, and changing a non-current node raises AfterCheck, which also
                    // redraws.
                    node.Checked = IsCurrentScenarioNode(node) ||
                        checkedScenarios.Contains(scenario);
                }
            }

            RefreshChart();
        }

        /// <summary>
        /// Replaces the other-network-element comparison. Null or empty input clears the list and
        /// parameters and turns the comparison off. Otherwise the type must parse, ignoring case,
        /// to one of the six supported types. Ids are trimmed and deduplicated ignoring case, and
        /// each is loaded through SetOtherAsset, throwing on the first that fails. The first id is
        /// loaded again last, so m_sOtherAssetID, m_nOtherAssetType and the parameter combo
        /// describe it.
        /// </summary>
        public void SetWaterTimeSeriesGraphOtherNetworkElements(
            WaterTimeSeriesGraphOtherNetworkElementsState elements)
        {
            if (elements == null || elements.AssetIds == null ||
                elements.AssetIds.Count < 1)
            {
                lstAssets.Items.Clear();
                cmbOtherAssetParameter.Items.Clear();
                chkOtherAsset.Checked = false;
                SetCompareParameterControls();
                RefreshChart();
                return;
            }

            WaterAssetType assetType;
            if (!Enum.TryParse(elements.AssetType, true, out assetType) ||
                !IsSupportedWaterTimeSeriesAssetType(assetType))
            {
                throw new InvalidOperationException(
                    "Other network element assetType must be one of Junction, Tank, " +
                    "Reservoir, Pump, Valve, or Pipe.");
            }

            List<string> assetIds = elements.AssetIds
                .Where(item => !string.IsNullOrWhiteSpace(item))
                .Select(item => item.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (assetIds.Count < 1)
                throw new InvalidOperationException(
                    "Other network elements require at least one asset ID.");

            // Captured before the loads, because each SetOtherAsset call rebuilds
            // cmbOtherAssetParameter.
            string previousParameter = cmbOtherAssetParameter.Text;
            foreach (string assetId in assetIds)
            {
                if (!SetOtherAsset((int)assetType, assetId, true))
                    throw new InvalidOperationException(
                        "Other network element '" + assetId + "' could not be loaded as " +
                        assetType + ".");
            }

            if (!SetOtherAsset((int)assetType, assetIds[0], true))
                throw new InvalidOperationException(
                    "Other network element '" + assetIds[0] + "' could not be loaded as " +
                    assetType + ".");

            lstAssets.Items.Clear();
            foreach (string assetId in assetIds)
            {
                lstAssets.Items.Add(assetId);
                lstAssets.SetItemChecked(lstAssets.Items.Count - 1, true);
            }

            // Checking the box triggers chkOtherAsset_CheckedChanged, which redraws unless loading
            // is in progress. The explicit refresh at the end covers the parameter chosen below.
            chkOtherAsset.Checked = true;
            SetCompareParameterControls();

            // An omitted parameter keeps the previous choice, which must also exist for the new
            // asset or the call throws.
            string parameter = string.IsNullOrWhiteSpace(elements.Parameter)
                ? previousParameter
                : elements.Parameter.Trim();
            if (!string.IsNullOrWhiteSpace(parameter))
            {
                if (!ComboContains(cmbOtherAssetParameter, parameter))
                    throw new InvalidOperationException(
                        "Other network element parameter '" + parameter + "' is not available.");

                WinControl.SelectComboItem(cmbOtherAssetParameter, parameter, "");
                if (!string.Equals(cmbOtherAssetParameter.Text, parameter, StringComparison.Ordinal))
                    cmbOtherAssetParameter.Text = parameter;
            }

            RefreshChart();
        }

        /// <summary>
        /// Lists the scenarios a caller may check: the current scenario first, then leaf nodes
        /// (nodes with no children) whose model run file exists, with no duplicates ignoring case.
        /// A parent scenario with children is never listed unless it is the current one.
        /// </summary>
        private List<string> GetWaterTimeSeriesAvailableScenarios()
        {
            List<string> scenarios = new List<string>();
            string currentScenario = GetWaterTimeSeriesCurrentScenario();
            if (!string.IsNullOrWhiteSpace(currentScenario))
                scenarios.Add(currentScenario);

            if (treeScenario.Nodes.Count > 0)
            {
                foreach (TreeNode node in GetAllNodes(treeScenario.Nodes[0]))
                {
                    string scenario = node.Name;
                    if (string.IsNullOrWhiteSpace(scenario))
                        continue;
                    if (scenarios.Any(item => string.Equals(
                        item, scenario, StringComparison.OrdinalIgnoreCase)))
                        continue;
                    if (node.Nodes.Count > 0)
                        continue;
                    if (!File.Exists(AssetService.GetInstance().GetModelRunPath(scenario, true)))
                        continue;

                    scenarios.Add(scenario);
                }
            }

            return scenarios;
        }

        /// <summary>
        /// Returns the current scenario first, then checked nodes that also appear in the available
        /// list. The available list is rebuilt for each checked node, so its run-file checks are
        /// repeated each time.
        /// </summary>
        private List<string> GetWaterTimeSeriesCheckedScenarios()
        {
            List<string> scenarios = new List<string>();
            string currentScenario = GetWaterTimeSeriesCurrentScenario();
            if (!string.IsNullOrWhiteSpace(currentScenario))
                scenarios.Add(currentScenario);

            if (treeScenario.Nodes.Count > 0)
            {
                foreach (TreeNode node in GetAllNodes(treeScenario.Nodes[0]))
                {
                    string scenario = node.Name;
                    if (string.IsNullOrWhiteSpace(scenario))
                        continue;
                    if (!node.Checked)
                        continue;
                    if (scenarios.Any(item => string.Equals(
                        item, scenario, StringComparison.OrdinalIgnoreCase)))
                        continue;
                    if (!GetWaterTimeSeriesAvailableScenarios().Any(item => string.Equals(
                        item, scenario, StringComparison.OrdinalIgnoreCase)))
                        continue;

                    scenarios.Add(scenario);
                }
            }

            return scenarios;
        }

        /// <summary>
        /// A blank or missing registry scenario maps to "Base", which matches the root node's name.
        /// </summary>
        private string GetWaterTimeSeriesCurrentScenario()
        {
            string currentScenario = AssetService.GetInstance().AssetRegInfo?.ActiveScenario;
            return string.IsNullOrWhiteSpace(currentScenario) ? "Base" : currentScenario;
        }

        /// <summary>
        /// A disabled comparison yields an empty type, an empty parameter and no ids.
        /// </summary>
        private WaterTimeSeriesGraphOtherNetworkElementsState
            GetWaterTimeSeriesOtherNetworkElements()
        {
            WaterTimeSeriesGraphOtherNetworkElementsState state =
                new WaterTimeSeriesGraphOtherNetworkElementsState
            {
                Enabled = chkOtherAsset.Checked,
                AssetType = chkOtherAsset.Checked ? m_nOtherAssetType.ToString() : string.Empty,
                Parameter = chkOtherAsset.Checked
                    ? cmbOtherAssetParameter.Text ?? string.Empty
                    : string.Empty
            };

            if (chkOtherAsset.Checked)
            {
                for (int index = 0; index < lstAssets.Items.Count; index++)
                {
                    // Only fully checked items count, and blank ids are skipped.
                    if (lstAssets.GetItemCheckState(index) != CheckState.Checked)
                        continue;
                    string assetId = lstAssets.Items[index]?.ToString();
                    if (!string.IsNullOrWhiteSpace(assetId))
                        state.AssetIds.Add(assetId);
                }
            }

            return state;
        }

        /// <summary>
        /// Returns the non-blank item strings only; ComboContains and the state snapshot both rely
        /// on this filter.
        /// </summary>
        private static List<string> GetComboItems(ComboBox comboBox)
        {
            List<string> values = new List<string>();
            foreach (object item in comboBox.Items)
            {
                string value = item != null ? item.ToString() : null;
                if (!string.IsNullOrWhiteSpace(value))
                    values.Add(value);
            }
            return values;
        }

        /// <summary>
        /// Exact, case-sensitive match, unlike the scenario checks, which ignore case.
        /// </summary>
        private static bool ComboContains(ComboBox comboBox, string value)
        {
            return GetComboItems(comboBox).Any(item => string.Equals(
                item, value, StringComparison.Ordinal));
        }

        /// <summary>
        /// Blank values are never added, so restoring a graph with no compare parameter leaves the
        /// combo unchanged.
        /// </summary>
        private static void EnsureComboItem(ComboBox comboBox, string value)
        {
            if (string.IsNullOrWhiteSpace(value) || ComboContains(comboBox, value))
                return;
            comboBox.Items.Add(value);
        }

        /// <summary>
        /// The grey ForeColor set by PopulateTree and AddBranchNodes is the only marker of the
        /// current scenario node.
        /// </summary>
        private static bool IsCurrentScenarioNode(TreeNode node)
        {
            return node.ForeColor == SystemColors.GrayText;
        }

        /// <summary>
        /// These are the six types Init(object) can load; the check validates the type string for
        /// other network elements.
        /// </summary>
        private static bool IsSupportedWaterTimeSeriesAssetType(WaterAssetType assetType)
        {
            return assetType == WaterAssetType.Junction ||
                assetType == WaterAssetType.Tank ||
                assetType == WaterAssetType.Reservoir ||
                assetType == WaterAssetType.Pump ||
                assetType == WaterAssetType.Valve ||
                assetType == WaterAssetType.Pipe;
        }

        /// <summary>
        /// Returns a KnownColor chosen at random from index 28 up to the second-to-last value of
        /// the enum. It is used for scenario series drawn while a comparison is active.
        /// </summary>
        System.Drawing.Color GetRandomColor()
        {
            Random random = new Random();

            System.Drawing.KnownColor[] colors = (System.Drawing.KnownColor[])Enum.GetValues(typeof(System.Drawing.KnownColor));

            System.Drawing.KnownColor randomKnownColor = colors[random.Next(28, colors.Length - 1)];
            return System.Drawing.Color.FromKnownColor(randomKnownColor);
        }

        /// <summary>
        /// Returns checked, non-empty ids in list order; these feed the description lookup for
        /// legend labels.
        /// </summary>
        private List<string> GetAssetIDList()
        {
            List<string> pList = new List<string>();
            for (int i = 0; i < lstAssets.Items.Count; i++)
            {
                if (lstAssets.GetItemCheckState(i) != System.Windows.Forms.CheckState.Checked) continue;

                string sID = lstAssets.Items[i].ToString();
                if (string.IsNullOrEmpty(sID))
                    continue;

                pList.Add(sID); 
            }

            return pList; 
        }

        /// <summary>
        /// Rebuilds every chart series from the shared fields and current controls. The primary
        /// series comes first, from m_pOutput. Next comes either the same-asset compare parameter
        /// (Y2 of the same points, same colour, dotted) or one dotted series per checked other
        /// asset. Then each checked non-current scenario adds a primary series and its compare
        /// partner, followed by SCADA telemetry (dashed) and live results (dotted). Returns without
        /// clearing the chart when registry info is missing.
        /// </summary>
        private void RefreshChart(bool bSetRange = false, double rMax = 0, double rMin = 0)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            string sOtherParameter = "";
            string sOtherAssetParameter = "";
            // Only one compare source is active: the other-asset parameter when chkOtherAsset is
            // checked, otherwise the same-asset compare parameter. The unused one stays empty, so
            // its checks below are false.
            if (chkOtherAsset.Checked)
            {
                sOtherAssetParameter = cmbOtherAssetParameter.Text;
            }
            else
            {
                sOtherParameter = cmbCompareParameter.Text;
            }

            // Y2 is filled only when a same-asset compare parameter is set, since sOtherParameter
            // is empty otherwise.
            List<TSPoint> pList = GetDatapoints(m_pOutput, cmbParameter.Text, sOtherParameter, m_nStartTime, m_nTimeStep);

            // Get chart units
            WaterModelInfo pInfo = ModelService.GetInstance().ModelInfo;

            OptionQuality pQuality = null;
            if (pInfo != null)
                pQuality = pInfo.OptionQuality;

            // Unit labels for the primary and compare axes; the compare label uses the other
            // asset's type when assets are being compared.
            string sSellectedUnit = WaterModelInfo.GetUnitLabel(m_nFlowUnit, m_nPressureUnit, cmbParameter.Text, pQuality, pRegInfo.WaterUnitInfos, (int)m_nAssetType);
            string sCompareUnit = "";
            if (chkOtherAsset.Checked)
                sCompareUnit = WaterModelInfo.GetUnitLabel(m_nFlowUnit, m_nPressureUnit, sOtherAssetParameter, pQuality, pRegInfo.WaterUnitInfos, (int)m_nOtherAssetType);
            else
                sCompareUnit = WaterModelInfo.GetUnitLabel(m_nFlowUnit, m_nPressureUnit, sOtherParameter, pQuality, pRegInfo.WaterUnitInfos, (int)m_nAssetType);

            bool bSelectedOtherParameter = !string.IsNullOrWhiteSpace(sOtherParameter);
            bool bSelectedOtherAssetParameter = !string.IsNullOrWhiteSpace(sOtherAssetParameter);
            chart.Series.Clear();

            string sActiveScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            // Legend labels fall back to "Base" when no scenario is active.
            if (string.IsNullOrEmpty(sActiveScenario))
                sActiveScenario = "Base";

            DevExpress.XtraCharts.SecondaryAxisY pSecondAxis = null;
            // && binds tighter than ||, so a secondary axis is made for any same-asset compare
            // parameter, or for an other-asset parameter that differs from the primary one.
            // Example: primary Flow with other-asset Flow shares the primary axis and pSecondAxis
            // stays null, while other-asset Velocity gets the secondary axis.
            if (bSelectedOtherParameter || bSelectedOtherAssetParameter && !sOtherAssetParameter.Equals(cmbParameter.Text))
            {
                pSecondAxis = new SecondaryAxisY("SecondaryY");
                pSecondAxis.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
                pSecondAxis.Title.Alignment = StringAlignment.Center;

                if (bSelectedOtherAssetParameter)
                    pSecondAxis.Title.Text = WaterModelInfo.GetParameterTitle(sOtherAssetParameter, pQuality) + (string.IsNullOrEmpty(sCompareUnit) ? "" : " (" + sCompareUnit + ")");
                else
                    pSecondAxis.Title.Text = WaterModelInfo.GetParameterTitle(sOtherParameter, pQuality) + (string.IsNullOrEmpty(sCompareUnit) ? "" : " (" + sCompareUnit + ")");

                pSecondAxis.WholeRange.AlwaysShowZeroLevel = chkShowZero.Checked;
            }

            // When assets are compared, the primary label is prefixed with its own type and id, or
            // with description and id when the options ask for descriptions, so it can be told
            // apart from the other assets' series.
            string sParameterLabel = cmbParameter.Text + " (" + sActiveScenario + ")";
            if (chkOtherAsset.Checked)
            {
                string sID = m_sID;
                if (m_pGraphOptions.LegendLabelField == GraphLegendLabelField.Description && !string.IsNullOrEmpty(m_sDescription))
                    sID = m_sDescription + "(" + m_sID + ")";
                sParameterLabel = m_nAssetType.ToString() + " - " + sID + ": " + sParameterLabel;
            }

            Series pSeries = new Series(sParameterLabel, ViewType.Line);
            pSeries.DataSource = pList;
            this.chart.Series.Add(pSeries);
            pSeries.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
            pSeries.ArgumentDataMember = "X";
            pSeries.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
            pSeries.ValueDataMembers.AddRange(new string[] { "Y" });

            // pSeries2 is built in both cases but added to the chart only for a same-asset compare
            // parameter. Other-asset series build their own labels further down.
            string sOtherLegend = "";
            if (bSelectedOtherAssetParameter)
                sOtherLegend += m_nOtherAssetType.ToString() + " " + m_sOtherAssetID + ": ";
            sOtherLegend += (bSelectedOtherAssetParameter ? sOtherAssetParameter : sOtherParameter) + " (" + sActiveScenario + ")";

            Series pSeries2 = new Series(sOtherLegend, ViewType.Line);

            // Axes are reconfigured on every refresh, and secondary axes are cleared first so
            // repeated refreshes do not pile them up.
            XYDiagram pDiagram = (XYDiagram)chart.Diagram;
            pDiagram.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            pDiagram.AxisX.Title.Alignment = StringAlignment.Center;
            pDiagram.AxisX.Title.Text = "Time (hours)";
            pDiagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            pDiagram.AxisY.Title.Alignment = StringAlignment.Center;
            pDiagram.AxisY.Title.Text = WaterModelInfo.GetParameterTitle(cmbParameter.Text, pQuality) + (string.IsNullOrEmpty(sSellectedUnit) ? "" : " (" + sSellectedUnit + ")");
            pDiagram.AxisY.WholeRange.AlwaysShowZeroLevel = chkShowZero.Checked;

            pDiagram.SecondaryAxesY.Clear();
            if (bSelectedOtherParameter || bSelectedOtherAssetParameter && !sOtherAssetParameter.Equals(cmbParameter.Text))
            {
                pDiagram.SecondaryAxesY.Add(pSecondAxis);
                ((DevExpress.XtraCharts.LineSeriesView)pSeries2.View).AxisY = pSecondAxis;
            }

            if (chkOtherAsset.Checked)
            {
                // Other-asset series also need the primary output to be present. Each checked id
                // is read fresh from the active scenario through GetDatapoints(string, ...).
                if (bSelectedOtherAssetParameter && m_pOutput != null && m_pOutput.Count > 0)
                {
                    if (lstAssets.Items.Count > 0)
                    {
                        Dictionary<string, string> asset_desc_list = null;
                        List<string> assetIDList = null;
                        // Descriptions for all checked ids are fetched in one call; an id with a
                        // missing or empty description keeps its id as its label.
                        if (m_pGraphOptions.LegendLabelField == GraphLegendLabelField.Description)
                        {
                            assetIDList = GetAssetIDList(); 
                            asset_desc_list = AssetModule.GetDescriptLabelDictionary((int)m_nOtherAssetType, assetIDList, m_sDescription);
                        }

                        for (int i = 0; i < lstAssets.Items.Count; i++)
                        {
                            if (lstAssets.GetItemCheckState(i) != System.Windows.Forms.CheckState.Checked) continue;

                            string sID = lstAssets.Items[i].ToString();
                            if (string.IsNullOrEmpty(sID))
                                continue;

                            string otherScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
                            List<TSPoint> pOtherList = GetDatapoints(otherScenario, m_nOtherAssetType, sID, sOtherAssetParameter, "");
                            if (pOtherList == null || pOtherList.Count < 1)
                                continue;

                            string sOtherLegendLabel = sID;
                            if (asset_desc_list != null && asset_desc_list.ContainsKey(sID))
                            {
                                if (!string.IsNullOrEmpty(asset_desc_list[sID]))
                                    sOtherLegendLabel = asset_desc_list[sID]; 
                            }

                            string otherMetricLabel = m_nOtherAssetType.ToString() + " - " + sOtherLegendLabel + ": " + sOtherAssetParameter + " (" + sActiveScenario + ")";
                            Series pOtherSeries = new Series(otherMetricLabel, ViewType.Line);
                            pOtherSeries.DataSource = pOtherList;
                            this.chart.Series.Add(pOtherSeries);
                            pOtherSeries.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                            pOtherSeries.ArgumentDataMember = "X";
                            pOtherSeries.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                            pOtherSeries.ValueDataMembers.AddRange(new string[] { "Y" });
                            pOtherSeries.ValueDataMembersSerializable = "Y";
                            ((DevExpress.XtraCharts.LineSeriesView)pOtherSeries.View).LineStyle.DashStyle = DashStyle.Dot;
                            // Parameters with the same name share the primary axis; pSecondAxis
                            // exists whenever the names differ.
                            if (!sOtherAssetParameter.Equals(cmbParameter.Text))
                                ((DevExpress.XtraCharts.LineSeriesView)pOtherSeries.View).AxisY = pSecondAxis;
                        }
                    }
                }
            }
            else
            {
                if (bSelectedOtherParameter)
                {
                    // The compare series reuses the primary points but reads Y2. It takes the
                    // primary colour with a dotted line, so the pair reads as one asset.
                    pSeries2.DataSource = pList;
                    this.chart.Series.Add(pSeries2);
                    pSeries2.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                    pSeries2.ArgumentDataMember = "X";
                    pSeries2.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                    pSeries2.ValueDataMembers.AddRange(new string[] { "Y2" });
                    pSeries2.ValueDataMembersSerializable = "Y2";
                    pSeries2.View.Color = pSeries.View.Color;

                    ((DevExpress.XtraCharts.LineSeriesView)pSeries2.View).LineStyle.DashStyle = DashStyle.Dot;
                }
            }

            // Add scenarios
            if (treeScenario.Nodes.Count > 0)
            {
                // Scenario overlays: each checked, non-current scenario whose model run file
                // exists is read for this asset, and a scenario with missing or empty output is
                // skipped.
                List<TreeNode> pAllNodes = GetAllNodes(treeScenario.Nodes[0]);
                foreach (TreeNode pNode in pAllNodes)
                {
                    if (!pNode.Checked) continue;
                    if (pNode.ForeColor == SystemColors.GrayText) continue;

                    string sScenario = pNode.Name;
                    if (string.IsNullOrEmpty(sScenario)) continue;

                    string sModelRunPath = AssetService.GetInstance().GetModelRunPath(sScenario, true);
                    if (!File.Exists(sModelRunPath))
                        continue;

                    // Scenario points use that scenario's own time settings and carry Y2 for the
                    // compare parameter.
                    List<TSPoint> pList1 = GetDatapoints(sScenario, m_nAssetType, m_sID, cmbParameter.Text, sOtherParameter);
                    if (pList1 == null || pList1.Count < 1)
                        continue;

                    Series pSeries3 = new Series(cmbParameter.Text + " (" + sScenario + ")", ViewType.Line);
                    pSeries3.DataSource = pList1;
                    this.chart.Series.Add(pSeries3);
                    pSeries3.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                    pSeries3.ArgumentDataMember = "X";
                    pSeries3.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                    pSeries3.ValueDataMembers.AddRange(new string[] { "Y" });
                    // While a comparison is active, each scenario gets a random colour that its
                    // primary and compare lines share, so the pair can be matched.
                    if (bSelectedOtherParameter || bSelectedOtherAssetParameter)
                        pSeries3.View.Color = GetRandomColor(); 

                    if (bSelectedOtherParameter)
                    {
                        // The compare series shares the scenario's points (reading Y2), its colour
                        // and the secondary axis.
                        Series pSeries4 = new Series(sOtherParameter + " (" + sScenario + ")", ViewType.Line);
                        pSeries4.DataSource = pList1;
                        this.chart.Series.Add(pSeries4);
                        pSeries4.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                        pSeries4.ArgumentDataMember = "X";
                        pSeries4.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                        pSeries4.ValueDataMembers.AddRange(new string[] { "Y2" });

                        pSeries4.View.Color = pSeries3.View.Color;
                        ((DevExpress.XtraCharts.LineSeriesView)pSeries4.View).LineStyle.DashStyle = DashStyle.Dot;
                        ((DevExpress.XtraCharts.LineSeriesView)pSeries4.View).AxisY = pSecondAxis;
                    }
                    else if (bSelectedOtherAssetParameter)
                    {
                        // For an other-asset comparison, only the asset held in m_sOtherAssetID is
                        // overlaid per scenario, not every checked list item.
                        List<TSPoint> pOtherList = GetDatapoints(sScenario, m_nOtherAssetType, m_sOtherAssetID, sOtherAssetParameter, "");
                        if (pOtherList == null || pOtherList.Count < 1)
                            continue;

                        Series pSeries4 = new Series(m_nOtherAssetType.ToString() + " " + m_sOtherAssetID + ": " + sOtherAssetParameter + " (" + sScenario + ")", ViewType.Line);
                        pSeries4.DataSource = pOtherList;
                        this.chart.Series.Add(pSeries4);
                        pSeries4.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                        pSeries4.ArgumentDataMember = "X";
                        pSeries4.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                        pSeries4.ValueDataMembers.AddRange(new string[] { "Y" });

                        pSeries4.View.Color = pSeries3.View.Color;
                        ((DevExpress.XtraCharts.LineSeriesView)pSeries4.View).LineStyle.DashStyle = DashStyle.Dot;
                        if (!sOtherAssetParameter.Equals(cmbParameter.Text))
                            ((DevExpress.XtraCharts.LineSeriesView)pSeries4.View).AxisY = pSecondAxis;
                    }
                }
            }

            // Add telemetry data
            if (chkTelemetryData.Enabled && chkTelemetryData.Checked)
            {
                // The telemetry time step is passed as 3600, so readings are plotted in hours like
                // the model series.
                List<TSPoint> pList2 = GetDatapoints(m_pTelemetryData, cmbParameter.Text, 3600);
                if (pList2 != null && pList2.Count > 0)
                {
                    string sTelemetryTitlePart = " (SCADA)";
                    Series pSeries3 = new Series(cmbParameter.Text + sTelemetryTitlePart, ViewType.Line);
                    pSeries3.DataSource = pList2;
                    this.chart.Series.Add(pSeries3);
                    pSeries3.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                    pSeries3.ArgumentDataMember = "X";
                    pSeries3.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                    pSeries3.ValueDataMembers.AddRange(new string[] { "Y" });

                    ((DevExpress.XtraCharts.LineSeriesView)pSeries3.View).LineStyle.DashStyle = DashStyle.Dash;
                }
            }

            // Add live result
            if(chkATLiveResult.Enabled && chkATLiveResult.Checked)
            {
                // Live rows reuse the active model's start time and step, as the primary series
                // does.
                List<TSPoint> pList3 = GetDatapoints(m_pLiveOutput, cmbParameter.Text, "", m_nStartTime, m_nTimeStep);
                if(pList3 != null && pList3.Count > 0)
                {
                    string sLiveTitlePart = " (Live)";
                    Series pSeries4 = new Series(cmbParameter.Text + sLiveTitlePart, ViewType.Line);
                    pSeries4.DataSource = pList3;
                    chart.Series.Add(pSeries4);
                    pSeries4.ArgumentScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                    pSeries4.ArgumentDataMember = "X";
                    pSeries4.ValueScaleType = DevExpress.XtraCharts.ScaleType.Numerical;
                    pSeries4.ValueDataMembers.AddRange(new string[] { "Y" });
                    ((DevExpress.XtraCharts.LineSeriesView)pSeries4.View).LineStyle.DashStyle = DashStyle.Dot;
                }
            }
            pDiagram.EnableAxisXZooming = true;

            // Adjust Range
            if (bSetRange)
            {
                // GraphOptions passes the range from the options dialog when a full refresh is
                // needed; every other caller gets an automatic Y range.
                pDiagram.AxisY.WholeRange.MaxValue = rMax;
                pDiagram.AxisY.WholeRange.MinValue = rMin;
            }
            else
            {
                pDiagram.AxisY.WholeRange.Auto = true;
            }
        }

        /// <summary>
        /// Converts telemetry readings to chart points. X is the reading time in seconds, from
        /// ModelUtl.GetSeconds, divided by nTimeStep; callers pass 3600, so a reading at 9000
        /// seconds plots at 2.5 hours. Y is the value, made absolute when m_bAbsoluteValue is set,
        /// and Y2 stays 0. Returns null for an empty parameter, or after showing an exception's
        /// message.
        /// </summary>
        private List<TSPoint> GetDatapoints(List<TMDataPoint> pList, string sParameter, int nTimeStep = 3600)
        {
            if (string.IsNullOrEmpty(sParameter)) return null;

            try
            {
                List<TSPoint> pListPoint = new List<TSPoint>();

                if (pList != null && pList.Count > 0)
                {
                    for (int h = 0; h < pList.Count; h++)
                    {
                        float rValue = (float)pList[h].Value;

                        if (m_bAbsoluteValue)
                        {
                            rValue = Math.Abs(rValue);
                        }

                        int nSeconds = ModelUtl.GetSeconds(pList[h].Time);
                        double rStartTimeH = (double)nSeconds / nTimeStep;

                        pListPoint.Add(new TSPoint { X = rStartTimeH, Y = rValue });
                    }
                }

                return pListPoint;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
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
        /// A new primary parameter changes which names the compare combo may offer and which
        /// telemetry applies, so both are rebuilt before the redraw. This handler has no m_bInit
        /// check, so it also runs when Init selects a parameter.
        /// </summary>
        private void cmbParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            ResetCompareCombo();

            // reset telemetry data
            ResetTelemetryData();

            RefreshChart();
            NotifyWorkspaceContextChanged();
        }

        /// <summary>
        /// Reloads SCADA readings for the current parameter and asset id. Two model parameter names
        /// map to different telemetry names: Speed reads "Pump Speed" and Setting reads "Valve
        /// Settings"; all others are used as they are. On failure or when no rows come back, the
        /// telemetry check box is disabled, which keeps RefreshChart from plotting it.
        /// </summary>
        private void ResetTelemetryData()
        {
            m_pTelemetryData = null;
            string sParameter = cmbParameter.Text;
            if (!string.IsNullOrEmpty(sParameter))
            {
                // Get telemetry data from db
                List<TMDataPoint> pList = new List<TMDataPoint>();
                string sMessage = "";
                string sID = "";

                string sRootName = sParameter;
                if (sParameter == "Speed")
                    sRootName = "Pump Speed";
                else if (sParameter == "Setting")
                    sRootName = "Valve Settings";

                if (TMUtl.ReadTelemetryData(true, sRootName, m_sID, ref sID, ref pList, ref sMessage, true))
                {
                    // Rows are passed through SeperateDateTime only when there are any.
                    if (pList != null && pList.Count > 0)
                        pList = TMUtl.SeperateDateTime(pList);

                    m_pTelemetryData = pList;
                }
            }

            chkTelemetryData.Enabled = m_pTelemetryData != null && m_pTelemetryData.Count > 0;
        }

        /// <summary>
        /// Rebuilds the same-asset compare choices. A blank first entry means no comparison,
        /// followed by every output key except Status and the current primary parameter. The
        /// previous choice is then reselected by its text. Does nothing when there is no output.
        /// </summary>
        private void ResetCompareCombo()
        {
            if (m_pOutput == null || m_pOutput.Count < 1) return;

            string sCompared = cmbCompareParameter.Text; 

            cmbCompareParameter.Items.Clear();
            cmbCompareParameter.Items.Add("");

            foreach (KeyValuePair<string, float> pParameter in m_pOutput[0])
            {
                if (pParameter.Key == "Status") continue;

                if (pParameter.Key == cmbParameter.Text) continue;  // then skip

                cmbCompareParameter.Items.Add(pParameter.Key);
            }

            WinControl.SelectComboItem(cmbCompareParameter, sCompared, "");
        }

        /// <summary>
        /// Fills the other-asset parameter list from the first output row of the other asset, with
        /// a blank first entry. Unlike the same-asset list, it keeps the primary parameter, so the
        /// same quantity can be compared across assets. If the selection is still none or the blank
        /// entry after the previous text is reselected, index 1 is chosen. Example: items "", Flow,
        /// Velocity with no prior choice select Flow.
        /// </summary>
        private void ResetOtherAssetCompareCombo()
        {
            if (m_pOtherAssetOutput == null || m_pOtherAssetOutput.Count < 1) return;

            string sCompared = cmbOtherAssetParameter.Text;

            cmbOtherAssetParameter.Items.Clear();
            cmbOtherAssetParameter.Items.Add("");

            foreach (KeyValuePair<string, float> pParameter in m_pOtherAssetOutput[0])
            {
                if (pParameter.Key == "Status") continue;

                cmbOtherAssetParameter.Items.Add(pParameter.Key);
            }

            WinControl.SelectComboItem(cmbOtherAssetParameter, sCompared, "");

            if (cmbOtherAssetParameter.Items.Count > 1 && cmbOtherAssetParameter.SelectedIndex < 1)
                cmbOtherAssetParameter.SelectedIndex = 1;
        }

        /// <summary>
        /// Cancelling selection and checking on grey nodes keeps the current scenario fixed; it is
        /// drawn as the primary series, not as an overlay.
        /// </summary>
        private void treeScenario_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            if (System.Drawing.SystemColors.GrayText == e.Node.ForeColor)
                e.Cancel = true;
        }

        private void treeScenario_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            if (System.Drawing.SystemColors.GrayText == e.Node.ForeColor)
                e.Cancel = true;
        }

        /// <summary>
        /// Greyed nodes are skipped here: their check state is set only by PopulateTree, and the
        /// primary series already covers that scenario.
        /// </summary>
        private void treeScenario_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (System.Drawing.SystemColors.GrayText != e.Node.ForeColor)
            {
                RefreshChart();
                NotifyWorkspaceContextChanged();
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
        /// Opens the options dialog, seeded with the captured chart settings and the diagram's
        /// current ranges. Y range values are rounded to two decimals (12.3456 becomes 12.35), and
        /// the interval is 0 when the grid is automatic. On OK the edited options are copied into
        /// m_pGraphOptions. A change to absolute values or to the legend label field needs a full
        /// redraw with the new Y range; otherwise only the Y range is applied. The X range is
        /// applied only when its maximum exceeds its minimum.
        /// </summary>
        private void GraphOptions()
        {
            XYDiagram pXYDiagram = (XYDiagram)chart.Diagram;
            if (pXYDiagram == null) return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // A call made before any Init still gets defaults to start from.
            if (m_pGraphOptions == null)
                m_pGraphOptions = GraphOptionInfo.FromSavedOrDefaults(null, pRegInfo);

            // Compared after the dialog closes. It can differ only if the dialog changed
            // pGraphOptions, which is then copied into m_pGraphOptions.
            var prevOption = m_pGraphOptions.LegendLabelField;
            GraphOptionInfo pGraphOptions = GraphOptionPersistence.Capture(
                chart,
                m_bAbsoluteValue,
                m_pGraphOptions,
                true);
            pGraphOptions.Max = Convert.ToDouble(pXYDiagram.AxisY.WholeRange.MaxValue);
            pGraphOptions.Max = Math.Round(pGraphOptions.Max, 2);
            pGraphOptions.Min = Convert.ToDouble(pXYDiagram.AxisY.WholeRange.MinValue);
            pGraphOptions.Min = Math.Round(pGraphOptions.Min, 2);
            pGraphOptions.Interval = pXYDiagram.AxisY.NumericScaleOptions.AutoGrid ? 0 : pXYDiagram.AxisY.NumericScaleOptions.GridSpacing;

            pGraphOptions.MinX = Convert.ToDouble(pXYDiagram.AxisX.WholeRange.MinValue);
            pGraphOptions.MaxX = Convert.ToDouble(pXYDiagram.AxisX.WholeRange.MaxValue);

            frmAssetGraphOptions _frmAssetGraphOptions = new frmAssetGraphOptions();
            // If the dialog's Init returns false, the method stops without showing the dialog.
            if (!_frmAssetGraphOptions.Init(pGraphOptions, m_bAbsoluteValue, false))
                return;

            _frmAssetGraphOptions.ShowDialog(this);
            if (!_frmAssetGraphOptions.m_bOK) return;

            m_pGraphOptions = pGraphOptions.Copy();

            // The absolute flag is read from the dialog's own field, not from the options object.
            bool bRefreshNeeded = m_bAbsoluteValue != _frmAssetGraphOptions.m_bAbsoluteValue || prevOption != m_pGraphOptions.LegendLabelField;
            if (bRefreshNeeded)
            {
                m_bAbsoluteValue = _frmAssetGraphOptions.m_bAbsoluteValue;
                RefreshChart(true, pGraphOptions.Max, pGraphOptions.Min);
            }
            else
            {
                pXYDiagram.AxisY.WholeRange.MaxValue = pGraphOptions.Max;
                pXYDiagram.AxisY.WholeRange.MinValue = pGraphOptions.Min;
            }

            if (pGraphOptions.MaxX > pGraphOptions.MinX)
            {
                pXYDiagram.AxisX.WholeRange.MaxValue = pGraphOptions.MaxX;
                pXYDiagram.AxisX.WholeRange.MinValue = pGraphOptions.MinX;
            }
        }

        /// <summary>
        /// Releasing the right mouse button over the chart opens the same options dialog as the
        /// toolbar button.
        /// </summary>
        private void chart_MouseUp(object sender, MouseEventArgs e)
		{
			// right click mouse up
			if (e.Button != MouseButtons.Right) return;
			
			GraphOptions();
		}

        /// <summary>
        /// Fixes the Y range with no side margins.
        /// </summary>
        private void SetMaxMinRange(double rMax, double rMin)
        {
            XYDiagram pXYDiagram = (XYDiagram)chart.Diagram;
            if (pXYDiagram == null) return;

            pXYDiagram.AxisY.WholeRange.MaxValue = rMax;
            pXYDiagram.AxisY.WholeRange.MinValue = rMin;
            pXYDiagram.AxisY.WholeRange.SideMarginsValue = 0;
        }

        /// <summary>
        /// A new compare choice changes the "vs" part of the caption as well as the chart.
        /// </summary>
        private void cmbCompareParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshChart();
            NotifyWorkspaceContextChanged();
        }

        /// <summary>
        /// Builds a table from m_pOutput of the primary parameter, plus the same-asset compare
        /// parameter if one is chosen. Values are the stored outputs, not made absolute, and unit
        /// labels are computed without quality options. Rows start at the report start time and
        /// advance one report step while the time stays within the total duration. They also stop
        /// when the output runs out or a row lacks the parameter.
        /// </summary>
        private void btnReport_Click(object sender, EventArgs e)
        {
            if (m_pOutput == null || m_pOutput.Count < 1)
                return;

            string sParameter = cmbParameter.Text;
            if (string.IsNullOrEmpty(sParameter))
                return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // Get chart units
            string sSellectedUnit = WaterModelInfo.GetUnitLabel(m_nFlowUnit, m_nPressureUnit, cmbParameter.Text, null, pRegInfo.WaterUnitInfos, (int)m_nAssetType);
            string sCompareUnit = WaterModelInfo.GetUnitLabel(m_nFlowUnit, m_nPressureUnit, cmbCompareParameter.Text, null, pRegInfo.WaterUnitInfos, (int)m_nAssetType);
            bool bSelectedOtherParameter = !string.IsNullOrWhiteSpace(cmbCompareParameter.Text);

            string sActiveScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            if (string.IsNullOrEmpty(sActiveScenario))
                sActiveScenario = "Base";

            WaterModelInfo pInfo = ModelService.GetInstance().ModelInfo;
            if (pInfo == null) return;

            try
            {
                List<TSDataInfo> pList = new List<TSDataInfo>();

                int nTimeStep = pInfo.OptionTime.GetReportTimeStep();
                int nTotalDuration = pInfo.OptionTime.GetTotalDuration();
                int nStartTime = pInfo.OptionTime.GetReportStartTime();

                int k = 0;
                // This is a do-while, so at least one row is tried. Example: start 0, step 3600,
                // duration 86400 and 25 output rows give 25 rows timed from 0 to 86400 seconds;
                // the loop exits once the time reaches 90000.
                do
                {
                    if (k >= m_pOutput.Count) break;
                    if (!m_pOutput[k].ContainsKey(sParameter)) break;

                    TSDataInfo pInfo1 = new TSDataInfo();
                    pInfo1.ID = ModelUtl.GetTime(nStartTime, true);
                    pInfo1.Field1 = m_pOutput[k][sParameter];

                    if (bSelectedOtherParameter)
                    {
                        if (m_pOutput[k].ContainsKey(cmbCompareParameter.Text))
                            pInfo1.Field2 = m_pOutput[k][cmbCompareParameter.Text];
                    }

                    k++;
                    nStartTime += nTimeStep;
                    pList.Add(pInfo1);
                }
                while (nTotalDuration >= nStartTime);

                // Generate field information
                FieldDisplayInfo[] pFieldInfos = new FieldDisplayInfo[21];
                // The report form takes 21 columns. All start hidden, and only Time, the primary
                // column and the optional compare column are shown.
                for (int j = 0; j < 21; j++)
                {
                    pFieldInfos[j] = new FieldDisplayInfo();
                    pFieldInfos[j].Visible = false;
                }
                pFieldInfos[0].Visible = true;
                pFieldInfos[0].Caption = "Time";

                pFieldInfos[1].Visible = true;
                pFieldInfos[1].Caption = cmbParameter.Text + " - " + sActiveScenario + (string.IsNullOrEmpty(sSellectedUnit) ? "" : " (" + sSellectedUnit + ")");
                if (bSelectedOtherParameter)
                {
                    pFieldInfos[2].Visible = true;
                    pFieldInfos[2].Caption = cmbCompareParameter.Text + " - " + sActiveScenario + (string.IsNullOrEmpty(sCompareUnit) ? "" : " (" + sCompareUnit + ")"); ;
                }

                frmGraphDataReport _frmGraphDataReport = new frmGraphDataReport();
                if (!_frmGraphDataReport.Init("Report - Time Series - " + m_nAssetType.ToString() + " - " + m_sID, pList, pFieldInfos))
                    return;

                _frmGraphDataReport.ShowDialog();
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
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
        /// Tabulates every output parameter except Status for the active scenario, with one column
        /// each after Time. The report has 21 columns, so only the first 20 parameters get a column
        /// and a value; the switch maps parameter j to Field j. Rows use the same time stepping as
        /// btnReport_Click, but they continue past rows missing a parameter and leave that cell
        /// unset.
        /// </summary>
        private void mnuAllParameterReport_Click(object sender, EventArgs e)
        {
            if (m_pOutput == null || m_pOutput.Count < 1)
                return;

            string sParameter = cmbParameter.Text;
            if (string.IsNullOrEmpty(sParameter))
                return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            string sActiveScenario = pRegInfo.ActiveScenario;
            if (string.IsNullOrEmpty(sActiveScenario))
                sActiveScenario = "Base";
            
            WaterModelInfo pInfo = ModelService.GetInstance().ModelInfo;
            if (pInfo == null) return;

            // Identify the parameters
            int nParamCount = m_pOutput[0].Count;
            // Status is a key but not a column, so it is left out of the count. Example: keys
            // Demand, Head, Pressure and Status give 3 columns.
            if (m_pOutput[0].ContainsKey("Status"))
                nParamCount--;
            if (nParamCount < 1) return;

            string[] sParameterList = new string[nParamCount];
            int k = 0;
            foreach(KeyValuePair<string, float> pInfo1 in m_pOutput[0])
            {
                if (pInfo1.Key == "Status") continue;

                sParameterList[k] = pInfo1.Key;
                k++;
            }

            // Generate field information
            FieldDisplayInfo[] pFieldInfos = new FieldDisplayInfo[21];
            for (int j = 0; j < 21; j++)
            {
                pFieldInfos[j] = new FieldDisplayInfo();
                pFieldInfos[j].Visible = false;
            }
            pFieldInfos[0].Visible = true;
            pFieldInfos[0].Caption = "Time";

            
            for (int h = 1; h <= nParamCount && h < pFieldInfos.Length; h++)
            {
                // Unlike btnReport_Click, unit labels here include the model's quality options,
                // and every column shows two decimals.
                string sUnit = WaterModelInfo.GetUnitLabel(m_nFlowUnit, m_nPressureUnit, sParameterList[h - 1], pInfo.OptionQuality, pRegInfo.WaterUnitInfos, (int)m_nAssetType);

                pFieldInfos[h].Visible = true;
                pFieldInfos[h].Caption = sParameterList[h - 1] + (string.IsNullOrEmpty(sUnit) ? "" : " (" + sUnit + ")");
                pFieldInfos[h].DecimalPlaces = 2;
            } 

            try
            {
                List<TSDataInfo> pList = new List<TSDataInfo>();

                int nTimeStep = pInfo.OptionTime.GetReportTimeStep();
                int nTotalDuration = pInfo.OptionTime.GetTotalDuration();
                int nStartTime = pInfo.OptionTime.GetReportStartTime();

                int t = 0;
                do
                {
                    if (t >= m_pOutput.Count) break;

                    TSDataInfo pInfo1 = new TSDataInfo();
                    pInfo1.ID = ModelUtl.GetTime(nStartTime, true);

                    for (int j = 1; j <= nParamCount; j++)
                    {
                        string sParam = sParameterList[j - 1];
                        if (string.IsNullOrEmpty(sParam)) continue;

                        if (!m_pOutput[t].ContainsKey(sParam))
                            continue;

                        switch(j)
                        {
                            case 1:
                                pInfo1.Field1 = m_pOutput[t][sParam];
                                break;
                            case 2:
                                pInfo1.Field2 = m_pOutput[t][sParam];
                                break;
                            case 3:
                                pInfo1.Field3 = m_pOutput[t][sParam];
                                break;
                            case 4:
                                pInfo1.Field4 = m_pOutput[t][sParam];
                                break;
                            case 5:
                                pInfo1.Field5 = m_pOutput[t][sParam];
                                break;
                            case 6:
                                pInfo1.Field6 = m_pOutput[t][sParam];
                                break;
                            case 7:
                                pInfo1.Field7 = m_pOutput[t][sParam];
                                break;
                            case 8:
                                pInfo1.Field8 = m_pOutput[t][sParam];
                                break;
                            case 9:
                                pInfo1.Field9 = m_pOutput[t][sParam];
                                break;
                            case 10:
                                pInfo1.Field10 = m_pOutput[t][sParam];
                                break;
                            case 11:
                                pInfo1.Field11 = m_pOutput[t][sParam];
                                break;
                            case 12:
                                pInfo1.Field12 = m_pOutput[t][sParam];
                                break;
                            case 13:
                                pInfo1.Field13 = m_pOutput[t][sParam];
                                break;
                            case 14:
                                pInfo1.Field14 = m_pOutput[t][sParam];
                                break;
                            case 15:
                                pInfo1.Field15 = m_pOutput[t][sParam];
                                break;
                            case 16:
                                pInfo1.Field16 = m_pOutput[t][sParam];
                                break;
                            case 17:
                                pInfo1.Field17 = m_pOutput[t][sParam];
                                break;
                            case 18:
                                pInfo1.Field18 = m_pOutput[t][sParam];
                                break;
                            case 19:
                                pInfo1.Field19 = m_pOutput[t][sParam];
                                break;
                            case 20:
                                pInfo1.Field20 = m_pOutput[t][sParam];
                                break;
                        }
                    }

                    t++;  // record index
                    nStartTime += nTimeStep;

                    pList.Add(pInfo1);
                }
                while (nTotalDuration >= nStartTime);

               
                frmGraphDataReport _frmGraphDataReport = new frmGraphDataReport();
                if (!_frmGraphDataReport.Init("Report - Time Series - " + m_nAssetType.ToString() + " - " + m_sID, pList, pFieldInfos))
                    return;

                _frmGraphDataReport.ShowDialog();
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }

        /// <summary>
        /// Called for each map pick while the continuous selection started by btnSelect_Click runs;
        /// picks made through btnAdd are ignored through m_bAddingOtherNetwork. Picking the asset
        /// already shown again does nothing. For a new asset of the same type on a loaded graph,
        /// only the id, description, telemetry and output are swapped, keeping scenarios and
        /// comparisons. Otherwise the form is re-initialised, and an empty form gets a fresh
        /// GraphInfo and a rebuilt scenario tree.
        /// </summary>
        private void AfterAssetSelected(int nAssetType, string sAssetID)
        {
            if (m_bAddingOtherNetwork) return;

            string sID = sAssetID;
            if (string.IsNullOrEmpty(sID)) return;

            bool bDerivedCreating = m_pAsset == null || string.IsNullOrWhiteSpace(m_sID);

            if (sID == m_sID && nAssetType == (int)m_nAssetType)
            {
                return;
            }

            WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
            if (pWaterModelInfo == null) return;

            if (!bDerivedCreating && nAssetType == (int)m_nAssetType)
            {
                // A network index of 0 or less means the id is not in the model, and the pick is
                // ignored.
                int nNetworkIndex = pWaterModelInfo.GetNetworkIndex(sID, nAssetType);
                if (nNetworkIndex <= 0) return;

                m_sID = sID;
                ResetTelemetryData();
                m_sDescription = pWaterModelInfo.GetAssetDescription((WaterAssetType)nAssetType, sID); 
                RefreshOutput(nAssetType, nNetworkIndex);

                Text = "Graph - Time Series - " + m_nAssetType.ToString() + " - " + m_sID + (string.IsNullOrEmpty(m_sDescription) ? "" : ", " + m_sDescription);
                return;
            }

            object pModelAsset = pWaterModelInfo.GetModelElmInfo(
                (WaterAssetType)nAssetType,
                sID,
                0,
                null,
                null);
            // For an existing graph with another type, Init gets no GraphInfo and bPopulateTree
            // false, so no saved settings are reapplied and the scenario tree is kept.
            GraphInfo pGraphInfo = bDerivedCreating
                ? new GraphInfo
                {
                    GraphType = GraphType.TimeSeries,
                    AssetType = nAssetType,
                    AssetId = sID
                }
                : null;
            Init(pModelAsset, bDerivedCreating, pGraphInfo);
        }
        
        /// <summary>
        /// Reads the active scenario's output for the asset at nNetworkIndex, with length and
        /// elevation 0, and redraws only when rows come back.
        /// </summary>
        private void RefreshOutput(int nAssetType, int nNetworkIndex)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            string sScenario = pRegInfo.ActiveScenario;

            m_pOutput = AssetModule.ReadOutputTSData(
                sScenario,
                nAssetType,
                nNetworkIndex,
                0,
                0,
                true,
                pRegInfo.FlowPrecision,
                pRegInfo.OutputPrecision,
                pRegInfo.MSXPrecision,
                true);
            if (m_pOutput == null || m_pOutput.Count < 1)
                return;

            RefreshChart();
        }

        /// <summary>
        /// Starts continuous map selection that feeds AfterAssetSelected. Only one graph may select
        /// at a time: if another graph holds the coordinator, that graph is brought forward and
        /// this one reports the conflict. The flag is cleared so picks are not ignored, and the
        /// coordinator is released in finally even if selection throws. Dashboard forms do nothing.
        /// </summary>
        private async void btnSelect_Click(object sender, System.EventArgs e)
        {
            if (m_bDashboardMode) return;

            GraphSelectionCoordinator selectionCoordinator = GraphWorkspaceService.SelectionCoordinator;
            if (!selectionCoordinator.TryAcquire(this))
            {
                IGraphWorkspaceDocument selectionOwner = selectionCoordinator.Owner;
                if (selectionOwner != null)
                    GraphWorkspaceService.ActivateGraph(selectionOwner);

                ServiceModule.ShowMsg("Another graph is currently selecting assets. Finish or cancel that selection first.", MessageCategory.Error);
                return;
            }

			ServiceModule.ShowMsg("Please select assets on the map. Press Esc to finish.", MessageCategory.Error);

			m_bAddingOtherNetwork = false;
			try
			{
				await GraphWorkspaceService.SelectAssetsContinuouslyWithWorkspaceVisibleAsync(this, (AssetIDType.Junction | AssetIDType.Reservoir | AssetIDType.Tank | AssetIDType.Pump | AssetIDType.Valve | AssetIDType.Pipe), new AssetModule.AfterAssetSelected(AfterAssetSelected));
			}
			finally
			{
				selectionCoordinator.Release(this);
			}
		}

        private void frmAssetGraph_FormClosing(object sender, FormClosingEventArgs e)
        {
            ApplyCloseState();
        }

        /// <summary>
        /// Runs at most once per form, triggered by FormClosing or by the workspace's closing
        /// callback, and never in dashboard mode. It cancels any map selection this form owns and
        /// stores the current parameter for its asset type, which Init prefers the next time a
        /// graph of that type opens.
        /// </summary>
        internal void ApplyCloseState()
        {
            if (m_bDashboardMode) return;
            if (m_bCloseStateApplied) return;
            m_bCloseStateApplied = true;

            GraphWorkspaceService.SelectionCoordinator.CancelIfOwner(this);

            AssetRegInfo pRegInfo = AssetService.GetInstance()?.AssetRegInfo;
            if (pRegInfo != null)
            {
                string sParameter = cmbParameter.Text;
                if (!string.IsNullOrEmpty(sParameter))
                    pRegInfo.SetActiveGraphParameter((int)m_nAssetType, sParameter);
            }
        }

        /// <summary>
        /// Loads one comparison asset. It resolves the network index, looks up the tank elevation
        /// and reads the asset's output for the active scenario. On success it sets
        /// m_pOtherAssetOutput, m_nOtherAssetType and m_sOtherAssetID, rebuilds the other-asset
        /// parameter combo and updates the label. Returns false when the id is not in the model,
        /// registry info is missing, or no output rows come back; the type and id fields are then
        /// left unchanged.
        /// </summary>
        private bool SetOtherAsset(int nAssetType, string sID, bool bShowOutputError = true)
        {
            WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;

            int nNetworkIndex = pWaterModelInfo.GetNetworkIndex(sID, nAssetType);
            if (nNetworkIndex <= 0) return false;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            string sScenario = pRegInfo.ActiveScenario;

            float rElevation = 0;
            if (nAssetType == (int)WaterAssetType.Tank)
            {
                if (pWaterModelInfo != null && pWaterModelInfo.Tanks != null)
                {
                    Tank pTank = pWaterModelInfo.Tanks.FirstOrDefault(p => p.AssetId == sID);
                    if (pTank != null)
                        rElevation = pTank.Elevation;
                }
            }

            m_pOtherAssetOutput = AssetModule.ReadOutputTSData(
                sScenario,
                nAssetType,
                nNetworkIndex,
                0,
                rElevation,
                true,
                pRegInfo.FlowPrecision,
                pRegInfo.OutputPrecision,
                pRegInfo.MSXPrecision,
                bShowOutputError);
            if (m_pOtherAssetOutput == null || m_pOtherAssetOutput.Count < 1)
                return false;

            m_nOtherAssetType = (WaterAssetType)nAssetType;
            m_sOtherAssetID = sID;

            ResetOtherAssetCompareCombo();

            lblOtherAsset.Text = m_nOtherAssetType.ToString() + " " + sID + " selected.";

            return true;
        }

        /// <summary>
        /// The two compare combos sit at the same position. Exactly one is visible, chosen by
        /// chkOtherAsset, and the asset list and its buttons are enabled only when the box is
        /// checked.
        /// </summary>
        private void SetCompareParameterControls()
        {
            cmbCompareParameter.Visible = chkOtherAsset.Checked == false;
            cmbOtherAssetParameter.Visible = chkOtherAsset.Checked == true;
            btnAdd.Enabled = chkOtherAsset.Checked == true;
            btnClear.Enabled = chkOtherAsset.Checked == true;
            lblOtherAsset.Enabled = chkOtherAsset.Checked == true;
            lstAssets.Enabled = chkOtherAsset.Checked == true;
        }

        /// <summary>
        /// Control visibility always follows the box, but the redraw and the caption event are
        /// skipped while Init runs.
        /// </summary>
        private void chkOtherAsset_CheckedChanged(object sender, EventArgs e)
        {
            SetCompareParameterControls();

            if (m_bInit) return;
            RefreshChart();
            NotifyWorkspaceContextChanged();
        }

        private void cmbOtherAssetParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            RefreshChart();
            NotifyWorkspaceContextChanged();
        }

        /// <summary>
        /// Saves the view as a named graph. The GraphInfo mirrors CaptureWorkspaceGraphInfo but
        /// also stores the chart designer layout, and CompareAssetId is set only when at least one
        /// checked id exists. After the naming dialog, an existing graph with the same name
        /// (ignoring case) is replaced in place; otherwise the new one is appended. Scenarios are
        /// attached after the list update, which works because the list holds the same object.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
			GraphInfo pGraphInfo = new GraphInfo();
			pGraphInfo.GraphType = GraphType.TimeSeries;
			pGraphInfo.AssetType = (int)m_nAssetType;
			pGraphInfo.AssetId = m_sID;
			pGraphInfo.Parameter = cmbParameter.Text;

            if (chkOtherAsset.Checked) 
            {
                if (lstAssets.Items.Count > 0)
                {
                    string sIDs = "";
                    for (int i = 0; i < lstAssets.Items.Count; i++)
                    {
                        if (lstAssets.GetItemCheckState(i) != System.Windows.Forms.CheckState.Checked) continue;

                        string sID = lstAssets.Items[i].ToString();
                        if (string.IsNullOrEmpty(sID))
                            continue;

                        if (!string.IsNullOrEmpty(sIDs)) 
                            sIDs += ";";
                        sIDs += sID;
                    }

                    if (!string.IsNullOrEmpty(sIDs))
                    {   
                        pGraphInfo.CompareAssetType = (int)m_nOtherAssetType;
                        pGraphInfo.CompareAssetId = sIDs;
                        pGraphInfo.CompareParameter = cmbOtherAssetParameter.Text;
                    }
                }
            }
            else
            {
                pGraphInfo.CompareParameter = cmbCompareParameter.Text;
            }

            pGraphInfo.ShowSCADAData = chkTelemetryData.Checked;
            pGraphInfo.ShowATLive = chkATLiveResult.Checked;
            pGraphInfo.Options = GraphOptionPersistence.Capture(
                chart,
                m_bAbsoluteValue,
                m_pGraphOptions,
                true);
            pGraphInfo.ChartLayout = ChartDesignerLayoutManager.CaptureLayout(chart);

            frmCreateSavedGraph _frmCreateSavedGraph = new frmCreateSavedGraph();
            if (_frmCreateSavedGraph.Init(pGraphInfo))
            {
                _frmCreateSavedGraph.ShowDialog();
                if (!_frmCreateSavedGraph.m_bOK) return;
                if (string.IsNullOrEmpty(pGraphInfo.Name)) return;  // It can't be, but just in case.

				List<GraphInfo> pGraphInfos = AssetService.GetInstance().GetGraphInfos();
				if (pGraphInfos == null)
					pGraphInfos = new List<GraphInfo>();

				// check same name
				int nIndex = pGraphInfos.FindIndex(item => item.Name.ToUpper() == pGraphInfo.Name.ToUpper());
				bool bAdd = true;
				if (nIndex >= 0)
				{
					pGraphInfos[nIndex] = pGraphInfo;
					bAdd = false;
				}
				else
					pGraphInfos.Add(pGraphInfo);

				// Save Scenarios -- Checked Scenarios
				pGraphInfo.Scenarios = new List<string>();
				if (treeScenario.Nodes.Count > 0)
				{
					List<TreeNode> pAllNodes = GetAllNodes(treeScenario.Nodes[0]);
					foreach (TreeNode pNode in pAllNodes)
					{
						if (pNode.ForeColor == SystemColors.GrayText)
							continue;
						if (!pNode.Checked) continue;

						string sScenario1 = pNode.Name;
						if (string.IsNullOrEmpty(sScenario1)) continue;

						pGraphInfo.Scenarios.Add(sScenario1);
					}
				}

				// The whole list is written, not just this graph, and the document window is
				// updated only when the save succeeds and the window exists.
				if (AssetService.GetInstance().SaveGraphInfoToDB(pGraphInfos))
				{
					if(DocWinData.Instance != null)
					{
						if (bAdd)
							DocWinData.Instance.AddGraphItem(pGraphInfo);
						else
							DocWinData.Instance.UpdateGraphItems();
					}
				}
            }
        }

        /// <summary>
        /// F1 opens help for this form; the KeyPreview setting in the constructor routes the key
        /// here first.
        /// </summary>
        private void frmAssetGraph_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
                AssetModule.ShowHelp(this, 78);
        }

        /// <summary>
        /// Clicking a series entry in the legend opens the chart designer; 3D diagrams and clicks
        /// anywhere else are ignored.
        /// </summary>
        private void chart_MouseClick(object sender, MouseEventArgs e)
        {
            if (chart.Diagram == null)
                return;

            if (chart.Diagram.GetType() == typeof(XYDiagram3D))
                return;

            ChartHitInfo pHitInfo = this.chart.CalcHitInfo(e.X, e.Y);
            if (pHitInfo == null) return;

            if (!pHitInfo.InLegend)
                return;

            SeriesBase pSeries = pHitInfo.Series;
            if (pSeries == null)
                return;

            ChartDesignerLayoutManager.ShowDesigner(chart);
        }

        private void btnGraphStyle_Click(object sender, EventArgs e)
        {
            ChartDesignerLayoutManager.ShowDesigner(chart);
        }

        /// <summary>
        /// ItemCheck fires before the item's state changes, so the redraw is posted with
        /// BeginInvoke to run once the new state is in place. It is suppressed while Init restores
        /// items.
        /// </summary>
        private void lstAssets_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (m_bInit) return;
            BeginInvoke(new MethodInvoker(() => RefreshChart()));
        }

        /// <summary>
        /// Selecting an item flashes that asset on the active map, treating every item as
        /// m_nOtherAssetType. The flash runs inside QueuedTask.Run.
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
        /// Adds one comparison asset picked on the map. The first pick may be any supported type
        /// and is loaded through SetOtherAsset, which fixes m_nOtherAssetType. Later picks are
        /// limited to that type's id type from the registry and are only listed, since RefreshChart
        /// reads each id's output itself. A cancelled pick, a duplicate id or a failed load adds
        /// nothing. m_bAddingOtherNetwork makes AfterAssetSelected ignore the pick.
        /// </summary>
        private async void btnAdd_Click(object sender, EventArgs e)
        {
            if (m_bDashboardMode) return;

            AssetModule.CancelLiveSelect();

			AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pRegInfo == null) return;

            string sID = "";

            // Depend on the m_nOtherAssetType
            AssetIDType nIDType = AssetIDType.Junction | AssetIDType.Reservoir | AssetIDType.Tank | AssetIDType.Pump | AssetIDType.Valve | AssetIDType.Pipe;
            if (lstAssets.Items.Count > 0)
            {
				int nType = pRegInfo.GetIDType((int)m_nOtherAssetType);
				if (nType < 0) return;
				nIDType = (AssetIDType)nType;

				ServiceModule.ShowMsg("Please select a " + m_nOtherAssetType.ToString() + " to compare.", MessageCategory.Error);
            }
            else
            {
                ServiceModule.ShowMsg("Please select an asset to compare.", MessageCategory.Error);
            }

            m_bAddingOtherNetwork = true;
            sID = await GraphWorkspaceService.SelectAssetWithWorkspaceHiddenAsync(this, nIDType);
            if (string.IsNullOrEmpty(sID)) return;

            // Check duplicate
            if (lstAssets.Items.Count > 0)
            {
                for (int i = 0; i < lstAssets.Items.Count; i++)
                {
                    // Duplicates are detected by an exact, case-sensitive id match.
                    if ((string)lstAssets.Items[i] == sID)
                    {
                        ServiceModule.ShowMsg("Asset " + sID + " has been selected.", MessageCategory.Error);
                        return; 
                    }
                }
            }
            else
            {
				// The first comparison asset's type is taken from the map selection, not from the
				// id.
				int nAssetType = AssetModule.GetSelectedAssetType();
				if (nAssetType < 0) return;

                // Set OtherAsset
                if (!SetOtherAsset(nAssetType, sID))
                    return;
            }
            lstAssets.Items.Add(sID);
            lstAssets.SetItemChecked(lstAssets.Items.Count - 1, true);

            RefreshChart();
		}

        /// <summary>
        /// Empties the list and the other-asset parameters. chkOtherAsset keeps its state, so the
        /// next Add starts a new comparison type.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            lstAssets.Items.Clear(); 
            cmbOtherAssetParameter.Items.Clear();
            RefreshChart();
        }

        private void chkATLiveResult_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart();
        }

		/// <summary>
		/// Renders the chart at its current size into a bitmap and places it on the clipboard.
		/// </summary>
		private void btnCopy_Click(object sender, EventArgs e)
		{
			using(Bitmap bitmap = new Bitmap(chart.Width, chart.Height))
			{
				chart.DrawToBitmap(bitmap, new Rectangle(0, 0, chart.Width, chart.Height));
				Clipboard.SetImage(bitmap);
			}
		}
		#endregion

		#region Private Variables
		/// <summary>
		/// Set by ConfigureDashboardMode; it blocks map selection, list flashing, adding assets and
		/// saving the close state.
		/// </summary>
		bool m_bDashboardMode;
		public bool IsDashboardMode => m_bDashboardMode;
		public string DashboardGraphParameter => cmbParameter.Text ?? string.Empty;

		/// <summary>
		/// The model element object passed to Init; AfterAssetSelected treats a null value here, or
		/// an empty m_sID, as an empty form.
		/// </summary>
		object m_pAsset;
        string m_sID;
        string m_sDescription;
        WaterAssetType m_nAssetType;
        FlowUnit m_nFlowUnit = FlowUnit.LMH;
        PressureUnit m_nPressureUnit = PressureUnit.M;

        /// <summary>
        /// Report start time and step in seconds, taken from the model and used for the X values of
        /// the primary and live series.
        /// </summary>
        int m_nStartTime = 0;
        int m_nTimeStep = 3600;

        /// <summary>
        /// When true, every plotted value is made absolute. It is set from the options on Init and
        /// from the options dialog.
        /// </summary>
        bool m_bAbsoluteValue = false;

        /// <summary>
        /// True while Init runs; it guards handlers that would otherwise redraw partway through
        /// loading.
        /// </summary>
        bool m_bInit = false;
        /// <summary>
        /// Makes ApplyCloseState run only once.
        /// </summary>
        bool m_bCloseStateApplied = false;
        bool m_bLeftPanelVisible = true;
        bool m_bGraphToolbarVisible = true;

        /// <summary>
        /// Active-scenario output for the shown asset: one dictionary per report step, keyed by
        /// parameter name, including a Status entry that is never offered as a parameter.
        /// </summary>
        List<Dictionary<string, float>> m_pOutput;
        GraphOptionInfo m_pGraphOptions;

        /// <summary>
        /// Output of the most recently loaded comparison asset, used only to fill the other-asset
        /// parameter combo.
        /// </summary>
        List<Dictionary<string, float>> m_pOtherAssetOutput;
        string m_sOtherAssetID;
        WaterAssetType m_nOtherAssetType;

        /// <summary>
        /// SCADA readings for the current parameter, reloaded by ResetTelemetryData; null when
        /// there are none.
        /// </summary>
        List<TMDataPoint> m_pTelemetryData;

        /// <summary>
        /// Live output rows read from the .liveout file beside the model output, or null.
        /// </summary>
        List<Dictionary<string, float>> m_pLiveOutput = null;

        /// <summary>
        /// True while btnAdd_Click picks an asset, so AfterAssetSelected ignores that pick; only
        /// btnSelect_Click resets it.
        /// </summary>
        bool m_bAddingOtherNetwork = false;

        #endregion

        #region Control Functions
		/// <summary>
		/// Marks the form as dashboard-hosted and lets DashboardTimeSeriesGraphMode adjust it.
		/// </summary>
		public void ConfigureDashboardMode()
		{
			m_bDashboardMode = true;
			DashboardTimeSeriesGraphMode.Apply(this);
		}

		/// <summary>
		/// Loads an asset for dashboard use. The mode is set before Init so the dashboard guards
		/// apply while loading, and applied again after Init has rewritten the title and controls.
		/// Returns false when Init fails or the asset has no output rows; otherwise
		/// DashboardTimeSeriesGraphMode selects the preferred parameter.
		/// </summary>
		public bool InitDashboardAsset(object asset, string preferredParameter)
		{
			ConfigureDashboardMode();
			bool loaded = Init(asset, true);
			if (!loaded || m_pOutput == null || m_pOutput.Count == 0)
				return false;

			ConfigureDashboardMode();
			DashboardTimeSeriesGraphMode.SelectParameter(cmbParameter, preferredParameter);
			return true;
		}

        #endregion

        #region Designer

        /// <summary>
        /// Container for designer-created components, disposed together with the form.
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
        private System.Windows.Forms.CheckBox chkOtherAsset;
        private System.Windows.Forms.Label lblOtherAsset;
        private System.Windows.Forms.ComboBox cmbOtherAssetParameter;
        private System.Windows.Forms.ToolStripButton btnSave;
        private System.Windows.Forms.ToolStripButton btnGraphStyle;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.CheckedListBox lstAssets;
        private System.Windows.Forms.ToolStrip toolStrip3;
        private System.Windows.Forms.ToolStripButton btnAdd;
        private System.Windows.Forms.ToolStripButton btnDelete;
        private System.Windows.Forms.ToolStripButton btnClear;
        private System.Windows.Forms.CheckBox chkATLiveResult;
        private System.Windows.Forms.ToolStripButton btnCopy;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.Panel panel5;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. toolStrip1, btnDelete and chkShowZero start hidden. The two compare
        /// combos share one location so SetCompareParameterControls can swap them. toolStrip2 is
        /// the visible graph toolbar that ApplyGraphViewVisibility toggles, and panel1 is the left
        /// panel it toggles.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAssetGraph));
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
            this.chkATLiveResult = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.chkTelemetryData = new System.Windows.Forms.CheckBox();
            this.lstAssets = new System.Windows.Forms.CheckedListBox();
            this.lblOtherAsset = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.toolStrip3 = new ClickThroughToolStrip();
            this.btnAdd = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.btnClear = new System.Windows.Forms.ToolStripButton();
            this.cmbOtherAssetParameter = new System.Windows.Forms.ComboBox();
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
            this.btnGraphStyle = new System.Windows.Forms.ToolStripButton();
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
            // 
            // toolStrip1
            // 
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
            // 
            // btnZoom
            // 
            this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(73, 24);
            this.btnZoom.Text = "Zoom";
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);
            // 
            // btnMap
            // 
            this.btnMap.Image = ((System.Drawing.Image)(resources.GetObject("btnMap.Image")));
            this.btnMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMap.Name = "btnMap";
            this.btnMap.Size = new System.Drawing.Size(108, 24);
            this.btnMap.Text = "Color Code";
            this.btnMap.Click += new System.EventHandler(this.btnMap_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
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
            // panel1
            // 
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(10, 27);
            this.panel1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(240, 523);
            this.panel1.TabIndex = 21;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.panel4);
            this.panel2.Controls.Add(this.lstAssets);
            this.panel2.Controls.Add(this.lblOtherAsset);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 149);
            this.panel2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.panel2.Size = new System.Drawing.Size(240, 374);
            this.panel2.TabIndex = 5;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.treeScenario);
            this.panel4.Controls.Add(this.panel5);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel4.Location = new System.Drawing.Point(10, 112);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(220, 262);
            this.panel4.TabIndex = 11;
            // 
            // treeScenario
            // 
            this.treeScenario.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeScenario.Location = new System.Drawing.Point(0, 88);
            this.treeScenario.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.treeScenario.Name = "treeScenario";
            this.treeScenario.Size = new System.Drawing.Size(220, 174);
            this.treeScenario.TabIndex = 0;
            this.treeScenario.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeScenario_BeforeCheck);
            this.treeScenario.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeScenario_AfterCheck);
            this.treeScenario.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeScenario_BeforeSelect);
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.chkATLiveResult);
            this.panel5.Controls.Add(this.label2);
            this.panel5.Controls.Add(this.chkTelemetryData);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel5.Location = new System.Drawing.Point(0, 0);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(220, 88);
            this.panel5.TabIndex = 12;
            // 
            // chkATLiveResult
            // 
            this.chkATLiveResult.AutoSize = true;
            this.chkATLiveResult.Location = new System.Drawing.Point(3, 34);
            this.chkATLiveResult.Name = "chkATLiveResult";
            this.chkATLiveResult.Size = new System.Drawing.Size(154, 24);
            this.chkATLiveResult.TabIndex = 11;
            this.chkATLiveResult.Text = "Show ATLive result";
            this.chkATLiveResult.UseVisualStyleBackColor = true;
            this.chkATLiveResult.CheckedChanged += new System.EventHandler(this.chkATLiveResult_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(1, 61);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(75, 20);
            this.label2.TabIndex = 5;
            this.label2.Text = "Scenarios:";
            // 
            // chkTelemetryData
            // 
            this.chkTelemetryData.AutoSize = true;
            this.chkTelemetryData.Location = new System.Drawing.Point(3, 4);
            this.chkTelemetryData.Name = "chkTelemetryData";
            this.chkTelemetryData.Size = new System.Drawing.Size(153, 24);
            this.chkTelemetryData.TabIndex = 10;
            this.chkTelemetryData.Text = "Show SCADA data";
            this.chkTelemetryData.UseVisualStyleBackColor = true;
            this.chkTelemetryData.CheckedChanged += new System.EventHandler(this.chkTelemetryData_CheckedChanged);
            // 
            // lstAssets
            // 
            this.lstAssets.Dock = System.Windows.Forms.DockStyle.Top;
            this.lstAssets.FormattingEnabled = true;
            this.lstAssets.Location = new System.Drawing.Point(10, 20);
            this.lstAssets.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.lstAssets.Name = "lstAssets";
            this.lstAssets.Size = new System.Drawing.Size(220, 92);
            this.lstAssets.TabIndex = 25;
            this.lstAssets.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lstAssets_ItemCheck);
            this.lstAssets.SelectedIndexChanged += new System.EventHandler(this.lstAssets_SelectedIndexChanged);
            // 
            // lblOtherAsset
            // 
            this.lblOtherAsset.AutoSize = true;
            this.lblOtherAsset.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblOtherAsset.Location = new System.Drawing.Point(10, 0);
            this.lblOtherAsset.Name = "lblOtherAsset";
            this.lblOtherAsset.Size = new System.Drawing.Size(112, 20);
            this.lblOtherAsset.TabIndex = 24;
            this.lblOtherAsset.Text = "Selected assets:";
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.toolStrip3);
            this.panel3.Controls.Add(this.cmbOtherAssetParameter);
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
            this.panel3.Size = new System.Drawing.Size(240, 149);
            this.panel3.TabIndex = 4;
            // 
            // toolStrip3
            // 
            this.toolStrip3.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip3.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnAdd,
            this.btnDelete,
            this.btnClear});
            this.toolStrip3.Location = new System.Drawing.Point(7, 116);
            this.toolStrip3.Name = "toolStrip3";
            this.toolStrip3.Size = new System.Drawing.Size(141, 27);
            this.toolStrip3.TabIndex = 45;
            this.toolStrip3.Text = "toolStrip3";
            // 
            // btnAdd
            // 
            this.btnAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnAdd.Image")));
            this.btnAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(61, 24);
            this.btnAdd.Text = "Add";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(29, 24);
            this.btnDelete.Text = "Delete";
            this.btnDelete.Visible = false;
            // 
            // btnClear
            // 
            this.btnClear.Image = ((System.Drawing.Image)(resources.GetObject("btnClear.Image")));
            this.btnClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(67, 24);
            this.btnClear.Text = "Clear";
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // cmbOtherAssetParameter
            // 
            this.cmbOtherAssetParameter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbOtherAssetParameter.FormattingEnabled = true;
            this.cmbOtherAssetParameter.Location = new System.Drawing.Point(107, 47);
            this.cmbOtherAssetParameter.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbOtherAssetParameter.Name = "cmbOtherAssetParameter";
            this.cmbOtherAssetParameter.Size = new System.Drawing.Size(119, 28);
            this.cmbOtherAssetParameter.TabIndex = 25;
            this.cmbOtherAssetParameter.SelectedIndexChanged += new System.EventHandler(this.cmbOtherAssetParameter_SelectedIndexChanged);
            // 
            // chkOtherAsset
            // 
            this.chkOtherAsset.AutoSize = true;
            this.chkOtherAsset.Location = new System.Drawing.Point(7, 89);
            this.chkOtherAsset.Name = "chkOtherAsset";
            this.chkOtherAsset.Size = new System.Drawing.Size(189, 24);
            this.chkOtherAsset.TabIndex = 22;
            this.chkOtherAsset.Text = "Other network elements";
            this.chkOtherAsset.UseVisualStyleBackColor = true;
            this.chkOtherAsset.CheckedChanged += new System.EventHandler(this.chkOtherAsset_CheckedChanged);
            // 
            // cmbCompareParameter
            // 
            this.cmbCompareParameter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCompareParameter.FormattingEnabled = true;
            this.cmbCompareParameter.Location = new System.Drawing.Point(107, 47);
            this.cmbCompareParameter.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbCompareParameter.Name = "cmbCompareParameter";
            this.cmbCompareParameter.Size = new System.Drawing.Size(119, 28);
            this.cmbCompareParameter.TabIndex = 9;
            this.cmbCompareParameter.SelectedIndexChanged += new System.EventHandler(this.cmbCompareParameter_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 47);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(91, 20);
            this.label3.TabIndex = 8;
            this.label3.Text = "Compare to:";
            // 
            // cmbParameter
            // 
            this.cmbParameter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbParameter.FormattingEnabled = true;
            this.cmbParameter.Location = new System.Drawing.Point(107, 8);
            this.cmbParameter.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbParameter.Name = "cmbParameter";
            this.cmbParameter.Size = new System.Drawing.Size(119, 28);
            this.cmbParameter.TabIndex = 4;
            this.cmbParameter.SelectedIndexChanged += new System.EventHandler(this.cmbParameter_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(79, 20);
            this.label1.TabIndex = 3;
            this.label1.Text = "Parameter:";
            // 
            // chkShowZero
            // 
            this.chkShowZero.AutoSize = true;
            this.chkShowZero.Location = new System.Drawing.Point(9, 120);
            this.chkShowZero.Name = "chkShowZero";
            this.chkShowZero.Size = new System.Drawing.Size(197, 24);
            this.chkShowZero.TabIndex = 7;
            this.chkShowZero.Text = "Show zero level on Y axis";
            this.chkShowZero.UseVisualStyleBackColor = true;
            this.chkShowZero.Visible = false;
            this.chkShowZero.CheckedChanged += new System.EventHandler(this.chkShowZero_CheckedChanged);
            // 
            // toolStrip2
            // 
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSelect,
            this.btnReport,
            this.btnSave,
            this.btnCopy,
            this.toolStripSeparator1,
            this.btnGraphOptions,
            this.btnGraphStyle});
            this.toolStrip2.Location = new System.Drawing.Point(10, 0);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(937, 27);
            this.toolStrip2.TabIndex = 21;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // btnSelect
            // 
            this.btnSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnSelect.Image")));
            this.btnSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(29, 24);
            this.btnSelect.Text = "Select";
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // btnReport
            // 
            this.btnReport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuAllParameterReport});
            this.btnReport.Image = ((System.Drawing.Image)(resources.GetObject("btnReport.Image")));
            this.btnReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnReport.Name = "btnReport";
            this.btnReport.Size = new System.Drawing.Size(93, 24);
            this.btnReport.Text = "Report";
            this.btnReport.ButtonClick += new System.EventHandler(this.btnReport_Click);
            // 
            // mnuAllParameterReport
            // 
            this.mnuAllParameterReport.Name = "mnuAllParameterReport";
            this.mnuAllParameterReport.Size = new System.Drawing.Size(246, 26);
            this.mnuAllParameterReport.Text = "Report (All Parameters)";
            this.mnuAllParameterReport.Click += new System.EventHandler(this.mnuAllParameterReport_Click);
            // 
            // btnSave
            // 
            this.btnSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSave.Image = ((System.Drawing.Image)(resources.GetObject("btnSave.Image")));
            this.btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(29, 24);
            this.btnSave.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCopy
            // 
            this.btnCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnCopy.Image = ((System.Drawing.Image)(resources.GetObject("btnCopy.Image")));
            this.btnCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(29, 24);
            this.btnCopy.Text = "Copy";
            this.btnCopy.ToolTipText = "Copy graph image to clipboard";
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnGraphOptions
            // 
            this.btnGraphOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnGraphOptions.Image")));
            this.btnGraphOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnGraphOptions.Name = "btnGraphOptions";
            this.btnGraphOptions.Size = new System.Drawing.Size(85, 24);
            this.btnGraphOptions.Text = "Options";
            this.btnGraphOptions.Click += new System.EventHandler(this.btnGraphOptions_Click);
            // 
            // btnGraphStyle
            // 
            this.btnGraphStyle.Image = ((System.Drawing.Image)(resources.GetObject("btnGraphStyle.Image")));
            this.btnGraphStyle.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnGraphStyle.Name = "btnGraphStyle";
            this.btnGraphStyle.Size = new System.Drawing.Size(92, 24);
            this.btnGraphStyle.Text = "Designer";
            this.btnGraphStyle.ToolTipText = "Change graph style";
            this.btnGraphStyle.Click += new System.EventHandler(this.btnGraphStyle_Click);
            // 
            // chart
            // 
            this.chart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chart.Legend.Name = "Default Legend";
            this.chart.Location = new System.Drawing.Point(250, 27);
            this.chart.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.chart.Name = "chart";
            this.chart.RuntimeHitTesting = true;
            this.chart.Size = new System.Drawing.Size(697, 523);
            this.chart.TabIndex = 29;
            this.chart.CustomDrawSeriesPoint += new DevExpress.XtraCharts.CustomDrawSeriesPointEventHandler(this.chartResults_CustomDrawSeriesPoint);
            this.chart.MouseClick += new System.Windows.Forms.MouseEventHandler(this.chart_MouseClick);
            this.chart.MouseUp += new System.Windows.Forms.MouseEventHandler(this.chart_MouseUp);
            // 
            // frmAssetGraph
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(957, 562);
            this.Controls.Add(this.chart);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.toolStrip2);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmAssetGraph";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Graph";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmAssetGraph_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmAssetGraph_KeyDown);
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

        #endregion
    }
}
