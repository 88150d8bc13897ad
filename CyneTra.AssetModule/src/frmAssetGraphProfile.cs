/*
 * Plots a longitudinal profile of simulated network results: the X axis is straight-line distance
 * accumulated between consecutive checked nodes, and the Y axis is the chosen parameter at one
 * time step, with dotted extra lines for other scenarios. Nodes come from the map selection, a
 * saved graph, a shortest-path search between a start and an end node, or one-by-one map picks.
 * PopulateListAsync reads each node's output series into m_pOutputs and fills lstAssets and
 * cmbParameter, and RefreshChart then rebuilds every series from the checked items at m_nTimeStep.
 * m_bInit mutes the check-list and time-combo handlers while the init routines rewrite controls.
 * The form also serves the graph workspace (tab caption, shared time step, refresh, close,
 * capture) and offers semantic methods for scripted use and image export.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.Utils;
using DevExpress.XtraCharts;
using DevExpress.XtraCharts.Designer;
using CyneTra.Application;
using CyneTra.AssetModule.Report;
using CyneTra.Core.Common;
using CyneTra.Core.GraphTree;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// A profile graph window that the graph workspace can host as a tab, capture for persistence,
    /// and drive to a shared time step.
    /// </summary>
    public class frmAssetGraphProfile : Form, IGraphWorkspaceDocument, IGraphWorkspacePersistable, IGraphWorkspaceTimeStepAware
    {
        #region Variables
        /// <summary>
        /// Asset type mask built from an integer cast. It is passed as the allowed types to every
        /// map selection this form starts.
        /// </summary>
        private const AssetIDType SelectableAssetTypes = (AssetIDType)63;

        /// <summary>
        /// One entry per node whose output series was read, found by its ID string from lstAssets.
        /// CalculateDistance writes Distance, Parameter and TimeStep into these same objects, so
        /// they double as the chart's data source. Lookups use FirstOrDefault, so with duplicate
        /// IDs the first entry wins.
        /// </summary>
        private List<AssetProfileData> m_pOutputs;

        /// <summary>
        /// Used only to build the Y axis and report unit labels. Each init routine replaces it with
        /// the model service's flow unit.
        /// </summary>
        private FlowUnit m_nFlowUnit = FlowUnit.LPS;

        /// <summary>
        /// Only InitSemanticAsync reads the pressure unit from the model service. The other init
        /// paths keep this default.
        /// </summary>
        private PressureUnit m_nPressureUnit = PressureUnit.METERS;
        /// <summary>
        /// Index into cmbTime's items and into each node's OutputPoints list. The init routines and
        /// the cmbTime handler set it, and both RefreshChart and the scenario lookups read it.
        /// </summary>
        private int m_nTimeStep = 0;

        /// <summary>
        /// Graph options that are restored from a saved graph or registry defaults, captured on
        /// save, and replaced after the options dialog.
        /// </summary>
        private GraphOptionInfo m_pGraphOptions;

        /// <summary>
        /// Round-trips through GraphOptionPersistence and the options dialog. Only the time-series
        /// GetDatapoints overload reads it while building points.
        /// </summary>
        private bool m_bAbsoluteValue = false;

        /// <summary>
        /// Scenario whose output file PopulateListAsync and AddOutput read. It is refreshed from
        /// the active scenario in InitControlAsync and RefreshWorkspaceDataAsync.
        /// </summary>
        private string m_sScenario = "";

        /// <summary>
        /// While true, lstAssets_ItemCheck and cmbTime_SelectedIndexChanged return at once. This
        /// keeps programmatic rewrites of the list and time combo from starting chart rebuilds
        /// halfway through setup.
        /// </summary>
        private bool m_bInit = false;

        /// <summary>
        /// Polled by the auto forward and backward loops between steps. btnStop sets it, and each
        /// loop clears it before it starts.
        /// </summary>
        private bool m_bStop = false;
        /// <summary>
        /// Makes ApplyCloseState run once, whether closing is signalled by the workspace or by
        /// FormClosing.
        /// </summary>
        private bool m_bCloseStateApplied = false;

        /// <summary>
        /// Manual Y range chosen in the options dialog. Time-step changes and workspace refreshes
        /// reapply it only when max exceeds min, and a parameter change clears the flag.
        /// </summary>
        private bool m_bSetRange = false;
        private double m_rRangeMin = 0;
        private double m_rRangeMax = 0;

        /// <summary>
        /// Network graph for path finding. It is built on the first Find Path and then reused after
        /// its visited marks are reset, for as long as the form lives.
        /// </summary>
        private CyneTra.Core.GraphTree.Map m_pGraphMap = null;

        #endregion

        /// <summary>
        /// The start and end node text feeds the tab caption, so each edit raises
        /// WorkspacePresentationChanged.
        /// </summary>
        public frmAssetGraphProfile()
        {
            InitializeComponent();
            txtStartNode.TextChanged += (s, e) => NotifyWorkspacePresentationChanged();
            txtEndNode.TextChanged += (s, e) => NotifyWorkspacePresentationChanged();
        }

        #region Workspace persistence identity

        /// <summary>
        /// The workspace hosts this form itself as the tab content.
        /// </summary>
        Form IGraphWorkspaceDocument.WorkspaceForm => this;

        /// <summary>
        /// Caption text. The start and end come from the node boxes, and when a box is blank they
        /// fall back to the first item of lstAssets and, when there are two or more items, the last
        /// one. Example: start "J1", end blank, list J1..J9, parameter "Pressure", time "01:00"
        /// gives "Profile - J1 to J9 — Pressure — 01:00". The plain word "Profile" is used only
        /// when both ends stay blank.
        /// </summary>
        string IGraphWorkspaceDocument.WorkspaceTabCaption
        {
            get
            {
                var start = txtStartNode.Text?.Trim();
                var end = txtEndNode.Text?.Trim();
                if (string.IsNullOrWhiteSpace(start) && lstAssets.Items.Count > 0)
                    start = lstAssets.Items[0]?.ToString();
                if (string.IsNullOrWhiteSpace(end) && lstAssets.Items.Count > 1)
                    end = lstAssets.Items[lstAssets.Items.Count - 1]?.ToString();
                var title = string.IsNullOrWhiteSpace(start) && string.IsNullOrWhiteSpace(end)
                    ? "Profile"
                    : $"Profile - {start ?? "?"} to {end ?? "?"}";
                // Adds the parameter and time texts after the title, joined by an em dash. Blank
                // parts are skipped, so with neither part there is no suffix at all.
                var details = string.Join(" — ", new[] { cmbParameter.Text, cmbTime.Text }.Where(value => !string.IsNullOrWhiteSpace(value)));
                return string.IsNullOrWhiteSpace(details) ? title : $"{title} — {details}";
            }
        }

        /// <summary>
        /// The tooltip shows the same text as the caption.
        /// </summary>
        string IGraphWorkspaceDocument.WorkspaceTabTooltip => ((IGraphWorkspaceDocument)this).WorkspaceTabCaption;

        /// <summary>
        /// Raised whenever something shown in the caption changes: node texts, parameter, time
        /// step, scenario checks, or a reload.
        /// </summary>
        public event EventHandler WorkspacePresentationChanged;

        /// <summary>
        /// Hides or shows the left panel and the toolbar together. PerformLayout then lets the
        /// docked chart take over or give back the freed space.
        /// </summary>
        void IGraphWorkspaceDocument.SetWorkspaceControlsVisible(bool visible)
        {
            panel1.Visible = visible;
            toolStrip1.Visible = visible;
            PerformLayout();
        }

        /// <summary>
        /// Focuses the form when its tab becomes active.
        /// </summary>
        void IGraphWorkspaceDocument.OnWorkspaceActivated()
        {
            Focus();
        }

        /// <summary>
        /// Steps outside the time combo's range are ignored. Setting SelectedIndex to the value it
        /// already has raises no SelectedIndexChanged, so in that case the handler is called
        /// directly to still refresh the chart; the handler itself still exits during init or with
        /// fewer than two items.
        /// </summary>
        void IGraphWorkspaceTimeStepAware.SetWorkspaceTimeStep(int timeStep)
        {
            if (timeStep < 0 || timeStep >= cmbTime.Items.Count)
                return;
            if (cmbTime.SelectedIndex != timeStep)
                cmbTime.SelectedIndex = timeStep;
            else
                cmbTime_SelectedIndexChanged(cmbTime, EventArgs.Empty);
        }

        /// <summary>
        /// Reloads everything from the current model run while keeping the user's view. Item IDs,
        /// checked IDs, the parameter, the active step and the checked comparison scenarios are
        /// captured first, because the time combo, the scenario tree and the asset list are all
        /// cleared and rebuilt below.
        /// </summary>
        async Task IGraphWorkspaceDocument.RefreshWorkspaceDataAsync()
        {
            var assetIds = lstAssets.Items.Cast<object>()
                .Select(item => Convert.ToString(item))
                .Where(item => !string.IsNullOrEmpty(item))
                .ToList();
            var checkedAssetIds = new HashSet<string>(
                lstAssets.CheckedItems.Cast<object>()
                    .Select(item => Convert.ToString(item))
                    .Where(item => !string.IsNullOrEmpty(item)),
                StringComparer.OrdinalIgnoreCase);
            var parameter = cmbParameter.Text;
            var activeTimeStep = ModelWrapper.GetActiveTimeStep();
            // Gray nodes are left out. They mark the active scenario, which the main series
            // already plots.
            var comparisonScenarios = treeScenario.Nodes.Count < 1
                ? new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                : new HashSet<string>(GetAllNodes(treeScenario.Nodes[0])
                    .Where(node => node.Checked && node.ForeColor != SystemColors.GrayText)
                    .Select(node => node.Name), StringComparer.OrdinalIgnoreCase);

            // Mutes the list and time-combo handlers for the whole rebuild. The finally block
            // resets the flag even if a step throws.
            m_bInit = true;
            try
            {
                // Re-reads the active scenario so PopulateListAsync opens the current output file.
                // A missing service or registry gives an empty name.
                m_sScenario = AssetService.GetInstance()?.AssetRegInfo?.ActiveScenario ?? string.Empty;
                ModelWrapper.PopulateTimeCombo(cmbTime, true);
                PopulateTree();
                // Re-checks comparison scenarios by name against the new tree. Names that no
                // longer exist are dropped. Setting Checked here still raises
                // treeScenario_AfterCheck, which does not consult m_bInit.
                if (treeScenario.Nodes.Count > 0)
                    foreach (var node in GetAllNodes(treeScenario.Nodes[0]))
                        if (node.ForeColor != SystemColors.GrayText && comparisonScenarios.Contains(node.Name))
                            node.Checked = true;
                // Uses the model's active step when it fits the rebuilt combo. Otherwise the combo
                // keeps whatever PopulateTimeCombo selected, and Max(0, …) turns "no selection"
                // (-1) into step 0.
                if (activeTimeStep >= 0 && activeTimeStep < cmbTime.Items.Count)
                    cmbTime.SelectedIndex = activeTimeStep;
                m_nTimeStep = Math.Max(0, cmbTime.SelectedIndex);
                // PopulateListAsync checks every node it loads. The loop below then restores the
                // earlier check states by case-insensitive ID, so nodes the user had unchecked
                // stay unchecked.
                await PopulateListAsync(assetIds);
                SelectParameterOrDefault(parameter);
                for (var index = 0; index < lstAssets.Items.Count; index++)
                {
                    var assetId = Convert.ToString(lstAssets.Items[index]);
                    lstAssets.SetItemChecked(index, checkedAssetIds.Contains(assetId ?? string.Empty));
                }
                // Reapplies a manual Y range only when it is a real interval. Otherwise the axis
                // is left on auto.
                var setRange = m_bSetRange && m_rRangeMax > m_rRangeMin;
                RefreshChart(setRange, m_rRangeMax, m_rRangeMin);
                NotifyWorkspacePresentationChanged();
            }
            finally
            {
                m_bInit = false;
            }
        }

        /// <summary>
        /// Runs the same one-time close handling as FormClosing.
        /// </summary>
        void IGraphWorkspaceDocument.OnWorkspaceClosing()
        {
            ApplyCloseState();
        }

        /// <summary>
        /// Builds the persisted description of this graph: the node order, parameter, end nodes,
        /// label flag, chart options and the checked non-current scenarios. The label flag is
        /// stored as "ID" or empty, and InitAsync treats any non-empty value as checked.
        /// </summary>
        public GraphInfo CaptureWorkspaceGraphInfo() => new GraphInfo
        {
            GraphType = GraphType.Profile,
            AssetType = 0,
            AssetId = string.Empty,
            AssetList = lstAssets.Items.Cast<object>()
                .Select(item => Convert.ToString(item))
                .Where(id => !string.IsNullOrWhiteSpace(id))
                .ToList(),
            Parameter = cmbParameter.Text,
            StartNode = txtStartNode.Text,
            EndNode = txtEndNode.Text,
            NodeLabelFld = chkNodeLabel.Checked ? "ID" : string.Empty,
            Options = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions),
            Scenarios = treeScenario.Nodes.Count < 1
                ? new List<string>()
                : GetAllNodes(treeScenario.Nodes[0])
                    .Where(node => node.Checked && node.ForeColor != SystemColors.GrayText && !string.IsNullOrWhiteSpace(node.Name))
                    .Select(node => node.Name)
                    .ToList(),

        };
        #endregion

        #region Public Methods

        /// <summary>
        /// Null-safe raise, so the form also works when no workspace has subscribed.
        /// </summary>
        private void NotifyWorkspacePresentationChanged()
        {
            WorkspacePresentationChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Joins the active scenario and every checked tree node, the gray current node included,
        /// into one comma list. Distinct ignores case, so the active scenario, which is also
        /// checked in the tree, appears once. Example: active "S1" with S1 (gray) and S2 checked
        /// gives "S1, S2".
        /// </summary>
        private string GetWorkspaceScenarioCaption()
        {
            var scenarios = new List<string>();
            if (!string.IsNullOrWhiteSpace(m_sScenario))
                scenarios.Add(m_sScenario);
            if (treeScenario.Nodes.Count > 0)
                scenarios.AddRange(GetAllNodes(treeScenario.Nodes[0])
                    .Where(node => node.Checked && !string.IsNullOrWhiteSpace(node.Name))
                    .Select(node => node.Name));
            return string.Join(", ", scenarios.Distinct(StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Rebuilds a saved profile graph. Options are restored before InitControlAsync so its null
        /// check keeps them. Scenario checks are applied after InitControlAsync because it rebuilds
        /// the tree. Returns false when the registry or model is missing or the saved list is
        /// empty.
        /// </summary>
        public async Task<bool> InitAsync(GraphInfo pGraphInfo)
        {
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            m_pGraphOptions = GraphOptionPersistence.Restore(pGraphInfo, pRegInfo);
            m_bAbsoluteValue = m_pGraphOptions.AbsoluteValues.Value;
            var nTimeStep = ModelWrapper.GetActiveTimeStep();
            m_bInit = true;
            m_nTimeStep = nTimeStep;
            if (!await InitControlAsync()) return false;
            this.m_nFlowUnit = ModelService.GetInstance().GetFlowUnit();
            var pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return false;

            // The saved node order becomes the profile order, because PopulateListAsync keeps the
            // order of the IDs it is given.
            var pAssetList = pGraphInfo.AssetList;
            if (pAssetList == null || pAssetList.Count < 1)
            {
                ServiceModule.ShowMsg("No assets selected in the profile graph.");
                return false;
            }
            // init scenarios
            if (pGraphInfo.Scenarios != null && pGraphInfo.Scenarios.Count > 0)
            {
                if (treeScenario.Nodes.Count > 0)
                {
                    List<TreeNode> pNodeList = GetAllNodes(treeScenario.Nodes[0]);
                    foreach (var item in pNodeList)
                    {
                        // Skips nodes that are already checked and gray current-scenario nodes,
                        // which cannot change state.
                        if (item.Checked == true) continue;
                        if (item.ForeColor == SystemColors.GrayText) continue;

                        var sItem = item.Name;
                        if (string.IsNullOrEmpty(sItem)) continue;
                        if (pGraphInfo.Scenarios.Contains(sItem))
                        {
                            item.Checked = true;
                        }
                    }
                }
            }

            txtStartNode.Text = pGraphInfo.StartNode;
            txtEndNode.Text = pGraphInfo.EndNode;
            // Overrides the default tick set in InitControlAsync with the saved label setting.
            chkNodeLabel.Checked = !string.IsNullOrEmpty(pGraphInfo.NodeLabelFld);

            // These items only show the saved IDs for a moment. PopulateListAsync clears the list
            // again and re-adds only the IDs it can resolve in the model and read from the output
            // file.
            lstAssets.Items.Clear();
            foreach (var item in pAssetList)
            {
                lstAssets.Items.Add(item);
            }

            await PopulateListAsync(pAssetList);
            // Picks the saved parameter if the rebuilt combo offers it, or else its first entry.
            SelectParameterOrDefault(pGraphInfo.Parameter);

            // Refresh chart and its properties
            RefreshChart();

            m_bInit = false;

            this.Text = "Profile Graph";

            return true;
        }

        /// <summary>
        /// Prepares an empty profile for interactive building: controls are initialised, the list,
        /// outputs and series are cleared, and saved end nodes are restored when an info object is
        /// passed. m_pOutputs is set to an empty list so later lookups by ID find nothing rather
        /// than failing.
        /// </summary>
        public async Task<bool> InitEmptyAsync(GraphInfo pGraphInfo = null)
        {
            m_bInit = true;
            try
            {
                var graphRegInfo = AssetService.GetInstance().AssetRegInfo;
                m_pGraphOptions = GraphOptionPersistence.Restore(pGraphInfo, graphRegInfo);
                m_bAbsoluteValue = m_pGraphOptions.AbsoluteValues.Value;
                m_nTimeStep = ModelWrapper.GetActiveTimeStep();
                if (!await InitControlAsync()) return false;
                m_nFlowUnit = ModelService.GetInstance().GetFlowUnit();
                m_pOutputs = new List<AssetProfileData>();
                lstAssets.Items.Clear();
                chart.Series.Clear();
                txtStartNode.Text = pGraphInfo?.StartNode ?? string.Empty;
                txtEndNode.Text = pGraphInfo?.EndNode ?? string.Empty;
                this.Text = "Profile Graph";
                NotifyWorkspacePresentationChanged();
                return true;
            }
            finally
            {
                m_bInit = false;
            }
        }

        /// <summary>
        /// Shared control setup for every init path. It restores default options when none are set,
        /// records the active scenario, ticks node labels, fills the time combo and rebuilds the
        /// scenario tree. It returns false only when the asset registry is unavailable.
        /// </summary>
        private async Task<bool> InitControlAsync()
        {
            // Init control datas
            var pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;
            if (m_pGraphOptions == null) m_pGraphOptions = GraphOptionInfo.FromSavedOrDefaults(null, pAssetReginfo);

            m_sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;

            chkNodeLabel.Checked = true;

            ModelWrapper.PopulateTimeCombo(cmbTime, true);

            PopulateTree();

            return true;
        }

        /// <summary>
        /// Rebuilds the scenario tree as a Base root with children linked by parent name, compared
        /// without case. The active scenario, or Base when none or "BASE" is active, is shown gray,
        /// checked and suffixed "(Current)". The Before handlers lock gray nodes, and RefreshChart
        /// skips them. With no scenario infos it returns before clearing, so the tree keeps its
        /// previous nodes.
        /// </summary>
        private void PopulateTree()
        {
            List<ScenarioInfo> pScenarioInfos = AssetService.GetInstance().GetScenarioInfos();
            if (pScenarioInfos == null || pScenarioInfos.Count < 1) return;
            var sActiveScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            treeScenario.Nodes.Clear();
            treeScenario.CheckBoxes = true;
            TreeNode pBaseNode = new TreeNode() { Name = "Base", Text = "Base" };

            if (string.IsNullOrEmpty(sActiveScenario) || sActiveScenario.ToUpper() == "BASE")
            {
                // The check is set while the node is still detached from the tree, before it is
                // added below.
                pBaseNode.ForeColor = SystemColors.GrayText;
                pBaseNode.Checked = true;
                pBaseNode.Text = $"Base (Current)";
            }

            treeScenario.Nodes.Add(pBaseNode);
            // Top-level scenarios are those whose parent is Base, ignoring case. With none, the
            // tree holds only the Base node.
            List<ScenarioInfo> pList = pScenarioInfos.Where(p => p.Parenent.ToUpper() == "BASE").ToList();
            if (pList.Count < 1) return;

            // Fills the tree depth-first from Base, one child level per recursive call.
            AddBranchNodes(pScenarioInfos, pList, pBaseNode, sActiveScenario);

            treeScenario.ExpandAll();
        }

        /// <summary>
        /// Adds each named scenario under its parent node, then recurses into scenarios whose
        /// parent name matches it, ignoring case. A scenario with an empty name is skipped together
        /// with its whole subtree.
        /// </summary>
        private void AddBranchNodes(List<ScenarioInfo> pAllScenarios, List<ScenarioInfo> pList, TreeNode pParentNode, string sActiveScenario)
        {
            foreach (var item in pList)
            {
                var sName = item.Name;
                if (string.IsNullOrEmpty(sName)) continue;
                TreeNode aNode = new TreeNode() { Name = sName, Text = sName };

                if (!string.IsNullOrEmpty(sActiveScenario))
                {
                    if (sName.ToUpper() == sActiveScenario.ToUpper())
                    {
                        aNode.ForeColor = SystemColors.GrayText;
                        aNode.Checked = true;
                        aNode.Text = sName + " (Current)";
                    }
                }

                pParentNode.Nodes.Add(aNode);

                List<ScenarioInfo> pList2 = pAllScenarios.Where(p => p.Parenent.ToUpper() == sName.ToUpper()).ToList();
                if (pList2 == null || pList2.Count < 1) continue;

                AddBranchNodes(pAllScenarios, pList2, aNode, sActiveScenario);
            }
        }


        /// <summary>
        /// Builds the profile from the current map selection, in the order the selection call
        /// returns the IDs.
        /// </summary>
        public async Task<bool> InitAsync(int nTimeStep)
        {
            m_bInit = true;
            m_nTimeStep = nTimeStep;
            if (!await InitControlAsync()) return false;
            this.m_nFlowUnit = ModelService.GetInstance().GetFlowUnit();
            //get current selection from map
            List<string> pNodeIDList = await ModelWrapper.GetSelectionIDListAsync(true);
            await PopulateListAsync(pNodeIDList);

            // Refresh chart and its properties
            RefreshChart();

            this.Text = "Profile Graph";

            m_bInit = false;
            return true;
        }

        /// <summary>
        /// Returns the checked profile entries in list order with cumulative distances. The first
        /// gets 0, and each later one adds the planar distance from the previous checked node,
        /// built from raw X/Y with no spatial reference. Example: checked nodes at (0,0), (3,4) and
        /// (3,10) give 0, 5 and 11. Unchecked or unloaded IDs are skipped and add no distance.
        /// </summary>
        private List<AssetProfileData> CalculateDistance(string sParameter, int nTimeStep)
        {
            if (lstAssets.Items.Count < 1) return null;

            List<AssetProfileData> pDataPointList = new List<AssetProfileData>();
            MapPoint pPreMP = null;
            double rCumDistance = 0;
            for (int i = 0; i < lstAssets.Items.Count; i++)
            {
                if (lstAssets.GetItemCheckState(i) != CheckState.Checked) continue;
                var sID = lstAssets.Items[i].ToString();
                if (string.IsNullOrEmpty(sID)) continue;

                // Matches on exact, case-sensitive AssetID, the same string that was added to the
                // list.
                var pProfileItem = m_pOutputs.FirstOrDefault(p => p.AssetID == sID);
                if (pProfileItem == null) continue;

                if (pPreMP == null)
                {
                    pPreMP = ArcGIS.Core.Geometry.MapPointBuilderEx.CreateMapPoint(pProfileItem.X, pProfileItem.Y);
                    pProfileItem.Distance = 0;
                }
                else
                {
                    var pMP = ArcGIS.Core.Geometry.MapPointBuilderEx.CreateMapPoint(pProfileItem.X, pProfileItem.Y);
                    rCumDistance += ArcGIS.Core.Geometry.GeometryEngine.Instance.Distance(pPreMP, pMP);
                    pProfileItem.Distance = rCumDistance;
                    pPreMP = pMP;
                }

                // Marks each entry with the parameter and step currently plotted. The entries are
                // shared with m_pOutputs, so later calls overwrite these values.
                pProfileItem.Parameter = sParameter;
                pProfileItem.TimeStep = nTimeStep;

                pDataPointList.Add(pProfileItem);
            }

            return pDataPointList;
        }

        /// <summary>
        /// Turns one node's output series into time-in-hours points: X = start/3600 + i ×
        /// step/3600, so a 7200 s start with 1800 s steps gives X = 2, 2.5, 3 … Y is the parameter
        /// value, made absolute when m_bAbsoluteValue is set. A missing parameter key throws inside
        /// the try, which shows the message and returns null.
        /// </summary>
        private List<TSPoint> GetDatapoints(List<Dictionary<string, float>> m_pOutput, string sParameter, int nStartTime = 0, int nTimeStep = 3600)
        {
            if (string.IsNullOrEmpty(sParameter)) return null;

            try
            {
                List<TSPoint> pDataPointList = new List<TSPoint>();
                double rStartTime = nStartTime / 3600;
                double rTimeStep = (double)nTimeStep / 3600;
                if (m_pOutput != null && m_pOutput.Count > 0)
                {
                    for (int i = 0; i < m_pOutput.Count; i++)
                    {
                        var value = m_pOutput[i][sParameter];
                        if (m_bAbsoluteValue)
                        {
                            value = Math.Abs(value);
                        }
                        pDataPointList.Add(new TSPoint() { X = rStartTime + i * rTimeStep, Y = value });
                    }
                }
                return pDataPointList;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds the comparison line for one scenario. It copies each profile node's ID, type,
        /// distance and position, reads that node's series from the scenario's results, and puts
        /// the value at the current step into Y. Nodes whose series is too short for the step or
        /// lacks the parameter are left out, while the rest keep the main series' distances so the
        /// lines line up.
        /// </summary>
        private List<AssetProfileData> GetDatapoints(string sScenario, List<AssetProfileData> pNodeData, int nTimeStep, string sParameter)
        {
            List<AssetProfileData> result = new List<AssetProfileData>();

            foreach (var item in pNodeData)
            {
                AssetProfileData d = new AssetProfileData();
                d.AssetID = item.AssetID;
                d.AssetType = item.AssetType;
                d.Distance = item.Distance;
                d.X = item.X;
                d.Y = item.Y;
                var nodeOutputPoints = AssetModule.ReadOutputTSData(sScenario, item.AssetType, item.AssetID);
               
                if (nodeOutputPoints == null || nodeOutputPoints.Count < 1 || nodeOutputPoints.Count <= nTimeStep) continue;
                if (!nodeOutputPoints[nTimeStep].ContainsKey(sParameter))
                {
                    continue;
                }
                d.Y = nodeOutputPoints[nTimeStep][sParameter];
                result.Add(d);
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the whole chart from scratch. Every call clears all series first, so each early
        /// return leaves an empty chart. The main series comes from CalculateDistance and is bound
        /// by member name on the profile entries. "Head" also gets a brown Elevation spline, and
        /// each checked, non-gray scenario with an existing run file adds a dotted line. The Y
        /// range is then fixed or left on auto.
        /// </summary>
        private void RefreshChart(bool bSetRange = false, double rMax = 0, double rMin = 0)
        {
            chart.Series.Clear();

            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            CyneTra.Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            OptionQuality pQualiOption = null;
            if (pModelInfo != null) pQualiOption = pModelInfo.OptionQuality;

            // The unit label is computed before the empty-list check, but it is only used for the
            // Y axis title further down.
            var txtQualityUnit = CyneTra.Core.Water.WaterModelInfo.GetUnitLabel(this.m_nFlowUnit, this.m_nPressureUnit, cmbParameter.Text,
                pQualiOption, pRegInfo.WaterUnitInfos);

            if (lstAssets.Items.Count < 1) return;

            //Calculate distance
            List<AssetProfileData> pDataPointList = CalculateDistance(cmbParameter.Text, this.m_nTimeStep);
            if (pDataPointList == null || pDataPointList.Count < 1) return;

            // Legend name for the main series. An empty active scenario is shown as "Base".
            var sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
            if (string.IsNullOrEmpty(sScenario)) sScenario = "Base";

            //add elevation if requested
            if (cmbParameter.Text == "Head")
            {
                Series seriesElevation = new Series("Elevation", ViewType.Spline);
                seriesElevation.DataSource = pDataPointList;
                chart.Series.Add(seriesElevation);
                seriesElevation.ArgumentScaleType = ScaleType.Numerical;
                seriesElevation.ArgumentDataMember = "Distance";
                seriesElevation.ValueScaleType = ScaleType.Numerical;
                seriesElevation.ValueDataMembers.AddRange(new string[] { "Elevation" });
                seriesElevation.View.Color = Color.SaddleBrown;

                Series seriesProfile = new Series(cmbParameter.Text + " (" + sScenario + ")", ViewType.Line);
                seriesProfile.DataSource = pDataPointList;
                chart.Series.Add(seriesProfile);
                seriesProfile.ArgumentScaleType = ScaleType.Numerical;
                seriesProfile.ArgumentDataMember = "Distance";
                seriesProfile.ValueScaleType = ScaleType.Numerical;
                seriesProfile.ValueDataMembers.AddRange(new string[] { "ProfileValue" });
                seriesProfile.View.Color = Color.Blue;

                //node labels
                if (chkNodeLabel.Checked)
                {
                    seriesProfile.LabelsVisibility = DefaultBoolean.True;
                    // "{AssetID}" is a DevExpress text pattern that pulls the AssetID member of
                    // each bound entry, so points are labelled with node IDs.
                    seriesProfile.Label.TextPattern = "{AssetID}";
                }

            }
            else
            {
                Series seriesProfile = new Series(cmbParameter.Text + " (" + sScenario + ")", ViewType.Line);
                seriesProfile.DataSource = pDataPointList;
                chart.Series.Add(seriesProfile);
                seriesProfile.ArgumentScaleType = ScaleType.Numerical;
                seriesProfile.ArgumentDataMember = "Distance";
                seriesProfile.ValueScaleType = ScaleType.Numerical;
                seriesProfile.ValueDataMembers.AddRange(new string[] { "ProfileValue" });

                //node labels
                if (chkNodeLabel.Checked)
                {
                    seriesProfile.LabelsVisibility = DefaultBoolean.True;
                    seriesProfile.Label.TextPattern = "{AssetID}";
                }
            }

            //refresh scenario results to line series
            if (treeScenario.Nodes.Count > 0)
            {
                List<TreeNode> pNodeList = GetAllNodes(treeScenario.Nodes[0]);
                foreach (var item in pNodeList)
                {
                    if (item.Checked == false) continue;
                    if (item.ForeColor == SystemColors.GrayText) continue;

                    var sItem = item.Name;
                    if (string.IsNullOrEmpty(sItem)) continue;

                    var path = CyneTra.Application.AssetService.GetInstance().GetModelRunPath(sItem, true);
                    // Scenarios that have not been run, or whose run file is missing, get no line.
                    if (!File.Exists(path)) continue;

                    //change parameter and recalculate output
                    var _pOutputs = GetDatapoints(sItem, pDataPointList, m_nTimeStep, cmbParameter.Text);
                    if (_pOutputs == null || _pOutputs.Count < 1) continue;

                    Series seriesResults = new Series(cmbParameter.Text + " (" + sItem + ")", ViewType.Line);
                    seriesResults.DataSource = _pOutputs;
                    chart.Series.Add(seriesResults);
                    seriesResults.ArgumentScaleType = ScaleType.Numerical;
                    seriesResults.ArgumentDataMember = "Distance";
                    seriesResults.ValueScaleType = ScaleType.Numerical;
                    seriesResults.ValueDataMembers.AddRange(new string[] { "Y" });
                    seriesResults.LabelsVisibility = DefaultBoolean.False;

                    // A Series created with ViewType.Line carries a LineSeriesView, so this cast
                    // matches the view chosen above.
                    LineSeriesView lineView = (LineSeriesView)seriesResults.View;
                    lineView.LineStyle.DashStyle = DashStyle.Dot;
                }
            }

            // The axes are only configured once at least one series exists; with none the method
            // stops before touching chart.Diagram.
            if (chart.Series.Count < 1) return;

            XYDiagram pXYDiag = (XYDiagram)chart.Diagram;
            pXYDiag.AxisX.Title.Visibility = DefaultBoolean.True;
            pXYDiag.AxisX.Title.Alignment = StringAlignment.Center;
            pXYDiag.AxisX.Title.Text = "Distance (Map Units)";
            pXYDiag.AxisY.Title.Visibility = DefaultBoolean.True;
            pXYDiag.AxisY.Title.Alignment = StringAlignment.Center;
            pXYDiag.AxisY.Title.Text = CyneTra.Core.Water.WaterModelInfo.GetParameterTitle(cmbParameter.Text, pQualiOption)
                + (string.IsNullOrEmpty(txtQualityUnit) ? "" : " (" + txtQualityUnit + ")");
            pXYDiag.AxisY.WholeRange.AlwaysShowZeroLevel = chkShowZero.Checked;

            pXYDiag.EnableAxisXZooming = true;

            // A fixed range comes from the options dialog or is reapplied by a refresh. Otherwise
            // the Y axis returns to automatic scaling.
            if (bSetRange)
            {
                pXYDiag.AxisY.WholeRange.MaxValue = rMax;
                pXYDiag.AxisY.WholeRange.MinValue = rMin;
            }
            else
            {
                pXYDiag.AxisY.WholeRange.Auto = true;
            }
        }


        /// <summary>
        /// Flattens a subtree in pre-order, the root first. Callers pass Nodes[0], the single Base
        /// root that PopulateTree creates, so the list covers the whole tree.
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


        private void chartResults_CustomDrawSeriesPoint(object sender, CustomDrawSeriesPointEventArgs e)
        {
        }

        private void btnOptions_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Selects the chosen list item's asset on the map, then loads its attributes into the
        /// property window. The layer name argument is the one mapped to the junction type.
        /// </summary>
        private async void btnZoom_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 1) return;

            if (lstAssets.SelectedItem == null) return;
            var sID = lstAssets.SelectedItem.ToString();
            if (string.IsNullOrEmpty(sID))
            {
                ServiceModule.ShowMsg("Asset ID is empty.");
                return;
            }

            var pItem = m_pOutputs.FirstOrDefault(p => p.AssetID == sID);
            if (pItem == null) return;

            var pFeature = await AssetModule.SelectAssetByID(pItem.AssetType, sID, true);
            if (pFeature != null)
                await DocWinProperty.Instance.ReadAssetData(pItem.AssetType, sID, pFeature,
                    AssetService.GetInstance().AssetRegInfo.LayerMappingInfo((int)AssetIDType.Junction).LayerName);

        }

        /// <summary>
        /// A range set for one parameter rarely fits another, so switching parameters drops the
        /// manual Y range before rebuilding.
        /// </summary>
        private void cmbParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_bSetRange = false;
            RefreshChart();
            NotifyWorkspacePresentationChanged();
        }

        /// <summary>
        /// Gray marks the active scenario. It cannot be selected, which keeps its look and its
        /// locked state.
        /// </summary>
        private void treeScenario_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            if (SystemColors.GrayText == e.Node.ForeColor) e.Cancel = true;
        }

        /// <summary>
        /// Blocks user check changes on the gray node. It stays checked because the main series
        /// always shows that scenario.
        /// </summary>
        private void treeScenario_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            if (SystemColors.GrayText == e.Node.ForeColor) e.Cancel = true;
        }

        /// <summary>
        /// Gray nodes never change state, so only other nodes trigger a rebuild and a caption
        /// update.
        /// </summary>
        private void treeScenario_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (SystemColors.GrayText != e.Node.ForeColor)
            {
                RefreshChart();
                NotifyWorkspacePresentationChanged();
            }
        }

        private void chkAbsoluteValue_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart();
        }

        /// <summary>
        /// RefreshChart reads this box into AlwaysShowZeroLevel on the Y axis.
        /// </summary>
        private void chkShowZero_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart();
        }

        /// <summary>
        /// A right-click opens the options dialog on a snapshot of the current chart settings. The
        /// dialog's Max and Min are read back from that same object. If the absolute-value choice
        /// changed, the chart is rebuilt with the new range; otherwise only the axis range is set.
        /// The range is then stored so time-step changes keep it.
        /// </summary>
        private void chart_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;

            XYDiagram pXYDiag = (XYDiagram)chart.Diagram;
            if (pXYDiag == null) return;

            var currentOptions = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions);
            var frm = new frmAssetGraphOptions();
            if (!frm.Init(currentOptions, m_bAbsoluteValue, true)) return;

            frm.ShowDialog(this);
            if (!frm.m_bOK) return;

            m_pGraphOptions = currentOptions.Copy();
            if (m_bAbsoluteValue != frm.m_bAbsoluteValue)
            {
                m_bAbsoluteValue = frm.m_bAbsoluteValue;
                RefreshChart(true, currentOptions.Max, currentOptions.Min);
            }
            else
            {
                pXYDiag.AxisY.WholeRange.MaxValue = currentOptions.Max;
                pXYDiag.AxisY.WholeRange.MinValue = currentOptions.Min;
            }
            m_rRangeMin = currentOptions.Min;
            m_rRangeMax = currentOptions.Max;
            m_bSetRange = true;
        }

        /// <summary>
        /// Fixes the Y axis to the given bounds and removes side margins so the plot fills exactly
        /// that interval.
        /// </summary>
        private void SetMaxMinRange(double rMax, double rMin)
        {
            XYDiagram pXYDiag = (XYDiagram)chart.Diagram;
            if (pXYDiag == null) return;

            pXYDiag.AxisY.WholeRange.MaxValue = rMax;
            pXYDiag.AxisY.WholeRange.MinValue = rMin;

            pXYDiag.AxisY.WholeRange.SideMarginsValue = 0;
        }

        /// <summary>
        /// Fire-and-forget wrapper for callers that cannot await.
        /// </summary>
        private async void PopulateList(List<string> pSelectionFilter = null) => await PopulateListAsync(pSelectionFilter);

        /// <summary>
        /// Reloads the node list from the active scenario's output file. The list is cleared first,
        /// so a missing file or model leaves it empty. Each ID is looked up as a junction, then a
        /// tank, then a reservoir. Null or inactive assets and IDs not in any dictionary are
        /// dropped silently, and a failed read shows one message per ID. The kept IDs keep their
        /// input order and are checked, then the parameter combo is rebuilt.
        /// </summary>
        private async Task PopulateListAsync(List<string> pSelectionFilter = null)
        {
            lstAssets.Items.Clear();
            //read output file
            string sOutputFile = AssetService.GetInstance().GetModelOutputPath(m_sScenario, "");
            if (!File.Exists(sOutputFile))
            {
                ServiceModule.ShowMsg("Could not find the output file.");
                return;
            }

            CyneTra.Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin is empty.");
                return;
            }

            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // Replaced only after the file and model checks pass. An empty filter then leaves it
            // empty and also leaves cmbParameter untouched.
            m_pOutputs = new List<AssetProfileData>();
            string sErrMessage = "";
            int nCounter = 0;
            List<Dictionary<string, float>> result = new List<Dictionary<string, float>>();
            if (pSelectionFilter == null || pSelectionFilter.Count < 1) return;

            var pJunctionDict = pModelInfo.GetJunctionDictionary();
            var pTankDict = pModelInfo.GetTankDictionary();
            var pResDict = pModelInfo.GetReservoirDictionary();

            foreach (var sID in pSelectionFilter)
            {
                if (pJunctionDict.ContainsKey(sID))
                {
                    int nAssetType = (int)AssetIDType.Junction;
                    CyneTra.Core.Water.Junction pAsset = pJunctionDict[sID];

                    if (pAsset == null)
                    {
                        continue;
                    }

                    if (pAsset.Active == false)
                    {
                        continue;
                    }
                    if (!ModelService.GetInstance().ReadOutputTSData(sOutputFile, nAssetType, pAsset.NetworkIndex, 0, pAsset.Elevation, ref result, ref sErrMessage,
                        "Quality", pRegInfo.FlowPrecision, pRegInfo.OutputPrecision, pRegInfo.WaterUnitInfos))
                    {
                        ServiceModule.ShowMsg(sID + ": " + sErrMessage);
                        continue;
                    }
                    // nCounter counts only the items added, and the list was cleared above, so
                    // nCounter - 1 is the index of the item just added.
                    ++nCounter;
                    var pProfile = new AssetProfileData();
                    pProfile.AssetID = sID;
                    pProfile.AssetType = nAssetType;
                    pProfile.X = pAsset.X;
                    pProfile.Y = pAsset.Y;
                    pProfile.Elevation = pAsset.Elevation;
                    pProfile.BaseDemand = pAsset.BaseDemand;
                    pProfile.OutputPoints = result;
                    m_pOutputs.Add(pProfile);
                    // Checking an item raises ItemCheck, which posts a chart refresh unless
                    // m_bInit is set.
                    lstAssets.Items.Add(sID);
                    lstAssets.SetItemChecked(nCounter - 1, true);
                }
                else if (pTankDict.ContainsKey(sID))
                {
                    int nAssetType = (int)AssetIDType.Tank;
                    CyneTra.Core.Water.Tank pAsset = pTankDict[sID];

                    if (pAsset == null)
                    {
                        continue;
                    }

                    if (pAsset.Active == false)
                    {
                        continue;
                    }
                    if (!ModelService.GetInstance().ReadOutputTSData(sOutputFile, nAssetType, pAsset.NetworkIndex, 0, pAsset.Elevation, ref result, ref sErrMessage,
                        "Quality", pRegInfo.FlowPrecision, pRegInfo.OutputPrecision, pRegInfo.WaterUnitInfos))
                    {
                        ServiceModule.ShowMsg(sID + ": " + sErrMessage);
                        continue;
                    }
                    ++nCounter;
                    var pProfile = new AssetProfileData();
                    pProfile.AssetID = sID;
                    pProfile.AssetType = nAssetType;
                    pProfile.X = pAsset.X;
                    pProfile.Y = pAsset.Y;
                    pProfile.Elevation = pAsset.Elevation;
                    // Tanks and reservoirs carry no base demand here, so their "Base Demand" value
                    // is 0.
                    pProfile.BaseDemand = 0;
                    pProfile.OutputPoints = result;
                    m_pOutputs.Add(pProfile);

                    lstAssets.Items.Add(sID);
                    lstAssets.SetItemChecked(nCounter - 1, true);
                }

                else if (pResDict.ContainsKey(sID))
                {
                    int nAssetType = (int)AssetIDType.Reservoir;
                    CyneTra.Core.Water.Reservoir pAsset = pResDict[sID];

                    if (pAsset == null)
                    {
                        continue;
                    }

                    if (pAsset.Active == false)
                    {
                        continue;
                    }
                    if (!ModelService.GetInstance().ReadOutputTSData(sOutputFile, nAssetType, pAsset.NetworkIndex, 0, pAsset.Elevation, ref result, ref sErrMessage,
                        "Quality", pRegInfo.FlowPrecision, pRegInfo.OutputPrecision, pRegInfo.WaterUnitInfos))
                    {
                        ServiceModule.ShowMsg(sID + ": " + sErrMessage);
                        continue;
                    }
                    ++nCounter;
                    var pProfile = new AssetProfileData();
                    pProfile.AssetID = sID;
                    pProfile.AssetType = nAssetType;
                    pProfile.X = pAsset.X;
                    pProfile.Y = pAsset.Y;
                    pProfile.Elevation = pAsset.Elevation;
                    pProfile.BaseDemand = 0;
                    pProfile.OutputPoints = result;
                    m_pOutputs.Add(pProfile);

                    lstAssets.Items.Add(sID);
                    lstAssets.SetItemChecked(nCounter - 1, true);
                }
            }

            // Parameter choices are the keys of the first loaded node's first time step. "Status"
            // is skipped and "Flow" is listed as "Demand". "Elevation" and "Base Demand", which
            // come from node attributes rather than output, are always added.
            cmbParameter.Items.Clear();
            if (m_pOutputs.Count > 0)
            {
                foreach (var item in m_pOutputs[0].OutputPoints[0])
                {
                    if (item.Key == "Status") continue;
                    if (item.Key == "Flow")
                        cmbParameter.Items.Add("Demand");
                    else
                        cmbParameter.Items.Add(item.Key);
                }
            }
            cmbParameter.Items.Add("Elevation");
            cmbParameter.Items.Add("Base Demand");
            // Selecting index 0 raises SelectedIndexChanged, which clears the manual range and
            // rebuilds the chart.
            if (cmbParameter.Items.Count > 0) cmbParameter.SelectedIndex = 0;
        }


        #region Asset select on map
        private void cmbAssetType_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// ItemCheck fires before the new check state is stored. The refresh is therefore posted
        /// with BeginInvoke, so CalculateDistance sees the committed state. BeginInvoke needs a
        /// window handle, hence the IsHandleCreated test.
        /// </summary>
        private void lstAssets_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (m_bInit) return;
            if (!IsHandleCreated) return;

            BeginInvoke(new MethodInvoker(() => RefreshChart()));
        }

        /// <summary>
        /// Selecting a list item selects and flashes its feature on the map. FlashFeature is queued
        /// with QueuedTask.Run because map calls in ArcGIS Pro must run on its main CIM thread.
        /// </summary>
        private async void lstAssets_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 1) return;

            if (lstAssets.SelectedItem == null) return;
            var sID = lstAssets.SelectedItem.ToString();
            if (string.IsNullOrEmpty(sID)) return;

            var pItem = m_pOutputs.FirstOrDefault(p => p.AssetID == sID);
            if (pItem == null) return;

            var pFeature = await AssetModule.SelectAssetByID(pItem.AssetType, sID);
            if (pFeature == null) return;

            var pFeatureLayer = AssetModule.GetAssetLayer(pItem.AssetType);
            if (pFeatureLayer == null) return;

            await QueuedTask.Run(() =>
            {
                MapView.Active.FlashFeature(pFeatureLayer, pFeature.GetObjectID());
            });

        }

        #endregion


        /// <summary>
        /// Opens a time-series table for the chosen parameter, with one float column per checked
        /// node and one row per output step. Rows are labelled from the report start, advancing by
        /// the report step, and the loop stops after the row whose time reaches the total duration.
        /// Example: start 0, step 3600 and duration 7200 give rows 0, 3600 and 7200. A missing key
        /// or duplicate column name throws and is shown by the catch.
        /// </summary>
        private void btnReport_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 1) return;
            if (m_pOutputs == null || m_pOutputs.Count < 1) return;

            string sParameter = cmbParameter.Text;
            if (string.IsNullOrEmpty(sParameter)) return;

            CyneTra.Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return;

            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            try
            {
                System.Data.DataTable dataTable = new System.Data.DataTable();
                dataTable.Columns.Add("Time", typeof(string));

                List<AssetProfileData> nodeOutpus = new List<AssetProfileData>();
                for (int i = 0; i < lstAssets.Items.Count; i++)
                {
                    if (lstAssets.GetItemCheckState(i) != CheckState.Checked) continue;
                    var sID = lstAssets.Items[i].ToString();
                    if (string.IsNullOrEmpty(sID)) continue;
                    var pProfileItem = m_pOutputs.FirstOrDefault(p => p.AssetID == sID);
                    if (pProfileItem == null || pProfileItem.OutputPoints == null) continue;
                    nodeOutpus.Add(pProfileItem);
                    dataTable.Columns.Add(sID, typeof(float));
                }
                if (nodeOutpus.Count < 1) return;

                int nReportStep = pModelInfo.OptionTime.GetReportTimeStep();
                int nTotalDuration = pModelInfo.OptionTime.GetTotalDuration();
                int nStartTime = pModelInfo.OptionTime.GetReportStartTime();

                // The first checked node's series length bounds the rows. Shorter series leave
                // their later cells empty.
                for (int i = 0; i < nodeOutpus[0].OutputPoints.Count; i++)
                {
                    System.Data.DataRow dataRow = dataTable.NewRow();
                    dataRow["Time"] = CyneTra.Core.Utl.ModelUtl.GetTime(nStartTime, true);

                    foreach (var item in nodeOutpus)
                    {
                        var outputPoints = item.OutputPoints;
                        if (i >= outputPoints.Count) continue;

                        string sField = sParameter;
                        // Tank and reservoir output keeps the "Flow" key that the parameter combo
                        // shows as "Demand".
                        if (sField == "Demand" && (item.AssetType == (int)AssetIDType.Tank || item.AssetType == (int)AssetIDType.Reservoir))
                        {
                            sField = "Flow";
                        }
                        var v = 0f;
                        // Elevation and Base Demand are node attributes, so each row repeats the
                        // same value.
                        if (sField == "Elevation") v = item.Elevation;
                        else if (sField == "Base Demand") v = item.BaseDemand;
                        else v = outputPoints[i][sField];
                        dataRow[item.AssetID] = v;
                    }
                    nStartTime += nReportStep;
                    dataTable.Rows.Add(dataRow);

                    if (nTotalDuration < nStartTime) break;
                }

                var txtQualityUnit = CyneTra.Core.Water.WaterModelInfo.GetUnitLabel(m_nFlowUnit, m_nPressureUnit,
                    sParameter, null, pRegInfo.WaterUnitInfos);

                var pFrm = new frmGraphDataReport();
                if (!pFrm.Init("Report - Time Series - " + sParameter + (string.IsNullOrEmpty(txtQualityUnit) ? "" : " (" + txtQualityUnit + ")"), dataTable)) return;
                pFrm.ShowDialog();
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message);
            }
        }

        /// <summary>
        /// Ignored during init, when the combo has fewer than two entries, or with no selection.
        /// Otherwise it keeps any valid manual range while moving to the new step.
        /// </summary>
        private void cmbTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            if (cmbTime.Items.Count < 2) return;
            if (cmbTime.SelectedIndex < 0) return;

            m_nTimeStep = cmbTime.SelectedIndex;

            var setRange = m_bSetRange && m_rRangeMax > m_rRangeMin;
            RefreshChart(setRange, m_rRangeMax, m_rRangeMin);
            NotifyWorkspacePresentationChanged();
        }

        /// <summary>
        /// Moves the selected item up one place. Distances depend on list order, so the chart is
        /// rebuilt.
        /// </summary>
        private void btnMoveUp_Click(object sender, EventArgs e)
        {
            WinControl.MoveItem(-1, lstAssets);
            RefreshChart();
        }

        /// <summary>
        /// Same as Move Up, one place down.
        /// </summary>
        private void btnMoveDown_Click(object sender, EventArgs e)
        {
            WinControl.MoveItem(1, lstAssets);
            RefreshChart();
        }

        /// <summary>
        /// Steps back one time step every 200 ms on the UI thread. Each index change fires the time
        /// handler and rebuilds the chart. DoEvents lets the chart repaint and lets a Stop click
        /// set m_bStop between steps. Exceptions end the loop silently.
        /// </summary>
        private void btnAutoBackward_Click(object sender, EventArgs e)
        {
            try
            {
                m_bStop = false;
                if (cmbTime.Items.Count < 1) return;
                if (cmbTime.SelectedIndex <= 0) return;

                while (cmbTime.SelectedIndex > 0)
                {
                    if (m_bStop) break;

                    Thread.Sleep(200);

                    cmbTime.SelectedIndex -= 1;
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Moves one step back. It does nothing at the first step or with an empty combo.
        /// </summary>
        private void btnBackward_Click(object sender, EventArgs e)
        {
            if (cmbTime.Items.Count < 1) return;
            if (cmbTime.SelectedIndex <= 0) return;

            cmbTime.SelectedIndex -= 1;
        }

        /// <summary>
        /// Moves one step forward. It does nothing at the last step.
        /// </summary>
        private void btnForward_Click(object sender, EventArgs e)
        {
            if (cmbTime.Items.Count < 1) return;
            if (cmbTime.SelectedIndex >= cmbTime.Items.Count - 1) return;

            cmbTime.SelectedIndex += 1;
        }

        /// <summary>
        /// Forward counterpart of Auto Backward, with the same 200 ms pacing, DoEvents pumping and
        /// stop check.
        /// </summary>
        private void btnAutoForward_Click(object sender, EventArgs e)
        {
            m_bStop = false;
            try
            {
                if (cmbTime.Items.Count < 1) return;
                if (cmbTime.SelectedIndex >= cmbTime.Items.Count - 1) return;

                while (cmbTime.SelectedIndex < cmbTime.Items.Count - 1)
                {
                    if (m_bStop) break;

                    Thread.Sleep(200);

                    cmbTime.SelectedIndex += 1;
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Only read by the auto loops, so it ends playback at the next step.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            m_bStop = true;
        }

        /// <summary>
        /// Map-pick callback. An ID already in the list is refused with a message; the comparison
        /// is an exact string match. Otherwise the node is appended and the chart rebuilt.
        /// </summary>
        private void AfterAssetSelected(int nAssetType, string sAssetID)
        {
            string sID = sAssetID;
            if (string.IsNullOrEmpty(sID)) return;

            if (lstAssets.Items.Count > 0)
            {
                for (int i = 0; i < lstAssets.Items.Count; i++)
                {
                    if ((string)lstAssets.Items[i] == sID)
                    {
                        ServiceModule.ShowMsg("Node " + sID + " has been selected.");
                        return;
                    }
                }
            }

            if (AddOutput(nAssetType, sID))
            {
                RefreshChart();
            }
        }

        /// <summary>
        /// Reads one node's output series and appends it, or inserts it at the top when bInsert is
        /// true, keeping m_pOutputs and lstAssets in the same order and checking the new item. The
        /// node is found by AssetId in the model's lists. A read failure returns false. An unknown
        /// type or unfound ID adds nothing but still returns true.
        /// </summary>
        private bool AddOutput(int nAssetType, string sID, bool bInsert = false)
        {
            CyneTra.Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return false;

            string sOutputFile = AssetService.GetInstance().GetModelOutputPath(m_sScenario, "");
            if (!File.Exists(sOutputFile))
            {
                ServiceModule.ShowMsg("Could not find the output file.");
                return false;
            }

            string sErrMessage = "";

            List<Dictionary<string, float>> result = new List<Dictionary<string, float>>();

            if (nAssetType == (int)AssetIDType.Junction)
            {
                Junction pAsset = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sID);
                if (pAsset != null)
                {
                    if (!ModelService.GetInstance().ReadOutputTSData(sOutputFile, nAssetType, pAsset.NetworkIndex, 0, pAsset.Elevation, ref result, ref sErrMessage))
                    {
                        ServiceModule.ShowMsg(sID + ": " + sErrMessage);
                        return false;
                    }
                    AssetProfileData pProfile = new AssetProfileData();
                    pProfile.AssetID = sID;
                    pProfile.AssetType = nAssetType;
                    pProfile.X = pAsset.X;
                    pProfile.Y = pAsset.Y;
                    pProfile.Elevation = pAsset.Elevation;
                    pProfile.BaseDemand = pAsset.BaseDemand;
                    pProfile.OutputPoints = result;

                    if (bInsert)
                    {
                        m_pOutputs.Insert(0, pProfile);
                        lstAssets.Items.Insert(0, sID);
                        lstAssets.SetItemChecked(0, true);
                    }
                    else
                    {
                        m_pOutputs.Add(pProfile);
                        lstAssets.Items.Add(sID);
                        lstAssets.SetItemChecked(lstAssets.Items.Count - 1, true);
                    }
                }
            }
            else if (nAssetType == (int)AssetIDType.Tank)
            {
                Tank pAsset = pModelInfo.Tanks.FirstOrDefault(p => p.AssetId == sID);
                if (pAsset != null)
                {
                    if (!ModelService.GetInstance().ReadOutputTSData(sOutputFile, nAssetType, pAsset.NetworkIndex, 0, pAsset.Elevation, ref result, ref sErrMessage))
                    {
                        ServiceModule.ShowMsg(sID + ": " + sErrMessage);
                        return false;
                    }
                    AssetProfileData pProfile = new AssetProfileData();
                    pProfile.AssetID = sID;
                    pProfile.AssetType = nAssetType;
                    pProfile.X = pAsset.X;
                    pProfile.Y = pAsset.Y;
                    pProfile.Elevation = pAsset.Elevation;
                    pProfile.BaseDemand = 0;
                    pProfile.OutputPoints = result;

                    if (bInsert)
                    {
                        m_pOutputs.Insert(0, pProfile);
                        lstAssets.Items.Insert(0, sID);
                        lstAssets.SetItemChecked(0, true);
                    }
                    else
                    {
                        m_pOutputs.Add(pProfile);
                        lstAssets.Items.Add(sID);
                        lstAssets.SetItemChecked(lstAssets.Items.Count - 1, true);
                    }
                }
            }
            else if (nAssetType == (int)AssetIDType.Reservoir)
            {
                Reservoir pAsset = pModelInfo.Reservoirs.FirstOrDefault(p => p.AssetId == sID);
                if (pAsset != null)
                {
                    if (!ModelService.GetInstance().ReadOutputTSData(sOutputFile, nAssetType, pAsset.NetworkIndex, 0, pAsset.Elevation, ref result, ref sErrMessage))
                    {
                        ServiceModule.ShowMsg(sID + ": " + sErrMessage);
                        return false;
                    }
                    AssetProfileData pProfile = new AssetProfileData();
                    pProfile.AssetID = sID;
                    pProfile.AssetType = nAssetType;
                    pProfile.X = pAsset.X;
                    pProfile.Y = pAsset.Y;
                    pProfile.Elevation = pAsset.Elevation;
                    pProfile.BaseDemand = 0;
                    pProfile.OutputPoints = result;

                    if (bInsert)
                    {
                        m_pOutputs.Insert(0, pProfile);
                        lstAssets.Items.Insert(0, sID);
                        lstAssets.SetItemChecked(0, true);
                    }
                    else
                    {
                        m_pOutputs.Add(pProfile);
                        lstAssets.Items.Add(sID);
                        lstAssets.SetItemChecked(lstAssets.Items.Count - 1, true);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Only one graph may run a map selection at a time. If another holds the coordinator, that
        /// graph is brought forward and the user is told to finish it. Otherwise one asset is
        /// picked with the workspace hidden and passed to AfterAssetSelected, and the finally block
        /// releases the coordinator even if selection throws.
        /// </summary>
        private async void btnSelect_Click(object sender, EventArgs e)
        {
            var selectionCoordinator = GraphWorkspaceService.SelectionCoordinator;
            if (!selectionCoordinator.TryAcquire(this))
            {
                if (selectionCoordinator.Owner is IGraphWorkspaceDocument owner) GraphWorkspaceService.ActivateGraph(owner);
                ServiceModule.ShowMsg("Another graph is currently selecting assets. Finish or cancel that selection first.");
                return;
            }

            ServiceModule.ShowMsg("Please select an asset on the map. Press Esc to cancel.");
            try
            {
                await GraphWorkspaceService.SelectOneAssetWithWorkspaceHiddenAsync(
                    this,
                    SelectableAssetTypes,
                    new AssetModule.AfterAssetSelected(AfterAssetSelected));
            }
            finally
            {
                selectionCoordinator.Release(this);
            }
        }

        private void frmAssetGraphProfile_FormClosing(object sender, FormClosingEventArgs e)
        {
            ApplyCloseState();
        }

        /// <summary>
        /// Cancels any map selection this form still owns, so a closed graph does not keep the
        /// coordinator.
        /// </summary>
        private void ApplyCloseState()
        {
            if (m_bCloseStateApplied) return;
            m_bCloseStateApplied = true;
            GraphWorkspaceService.SelectionCoordinator.CancelIfOwner(this);
        }

        /// <summary>
        /// Picks the start node on the map. The coordinator is released before the text is set, and
        /// a cancelled pick leaves the box unchanged.
        /// </summary>
        private async void btnStartNode_Click(object sender, EventArgs e)
        {
            if (!TryAcquireSelection()) return;
            ServiceModule.ShowMsg("Please select a start node.");
            string sID;
            try
            {
                sID = await GraphWorkspaceService.SelectAssetWithWorkspaceHiddenAsync(
                    this,
                    SelectableAssetTypes);
            }
            finally
            {
                GraphWorkspaceService.SelectionCoordinator.Release(this);
            }
            if (string.IsNullOrEmpty(sID)) return;
            txtStartNode.Text = sID;
        }

        /// <summary>
        /// Picks the end node the same way as the start node.
        /// </summary>
        private async void btnEndNode_Click(object sender, EventArgs e)
        {
            if (!TryAcquireSelection()) return;
            ServiceModule.ShowMsg("Please select an end node.");
            string sID;
            try
            {
                sID = await GraphWorkspaceService.SelectAssetWithWorkspaceHiddenAsync(
                    this,
                    SelectableAssetTypes);
            }
            finally
            {
                GraphWorkspaceService.SelectionCoordinator.Release(this);
            }
            if (string.IsNullOrEmpty(sID)) return;
            txtEndNode.Text = sID;
        }

        /// <summary>
        /// Takes the selection coordinator for this form. If another graph owns it, that graph is
        /// activated and the user is told.
        /// </summary>
        private bool TryAcquireSelection()
        {
            var coordinator = GraphWorkspaceService.SelectionCoordinator;
            if (coordinator.TryAcquire(this)) return true;
            if (coordinator.Owner is IGraphWorkspaceDocument owner) GraphWorkspaceService.ActivateGraph(owner);
            ServiceModule.ShowMsg("Another graph is currently selecting assets. Finish or cancel that selection first.");
            return false;
        }

        private async void btnFindPath_Click(object sender, EventArgs e)
        {
            await RunFindPathAsync();
        }

        /// <summary>
        /// Finds the shortest path between the start and end node texts on the cached network
        /// graph, loads the path nodes in path order and rebuilds the chart. It returns false for a
        /// blank end, a missing registry or model, or no path found. Nodes that PopulateListAsync
        /// cannot resolve drop out of the list, but true is still returned.
        /// </summary>
        private async Task<bool> RunFindPathAsync()
        {
            var sStartNode = txtStartNode.Text;
            var sEndNode = txtEndNode.Text;
            if (string.IsNullOrEmpty(sStartNode) || string.IsNullOrEmpty(sEndNode)) return false;

            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            CyneTra.Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return false;

            try
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                // generate map
                if (m_pGraphMap == null) m_pGraphMap = CyneTra.Core.GraphTree.Map.BuildModelMap(pModelInfo, null, null, pRegInfo.TraceActiveOnly);
                else m_pGraphMap.ResetVisisted();
                // The wait cursor set above is reset in the finally block on every exit, including
                // these early returns.
                if (m_pGraphMap == null) return false;

                m_pGraphMap.SetStartNode(sStartNode);
                m_pGraphMap.SetEndNode(sEndNode);
                SearchEngine search = new SearchEngine(m_pGraphMap);
                List<CyneTra.Core.GraphTree.Node> pNodeList = search.GetShortestPathAstart();
                if (pNodeList == null || pNodeList.Count < 1)
                {
                    ServiceModule.ShowMsg("Could not find the path.  The network may not be connected properly.");
                    return false;
                }

                // Node names are the asset IDs that PopulateListAsync looks up in the model
                // dictionaries.
                List<string> paths = pNodeList.Select(p => p.Name).ToList();
                if (paths == null || paths.Count < 1)
                {
                    ServiceModule.ShowMsg("Could not find the path.  The network may not be connected properly.");
                    return false;
                }

                // retrieve all results
                await PopulateListAsync(paths);

                // Refresh chart and its properties
                RefreshChart();
                return true;
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }

        /// <summary>
        /// Returns the node on the far side of the first link touching sNode whose far end is not
        /// sExceptNode. Pipes are searched first, then pumps, then valves, and "" is returned if
        /// none match. Example: pipes A–B and B–C with sNode B and sExceptNode A give C.
        /// </summary>
        private string GetOtherNode(WaterModelInfo pModelInfo, string sNode, string sExceptNode)
        {
            if (pModelInfo == null) return "";

            if (pModelInfo.Pipes != null)
            {
                Pipe pFlowItem = pModelInfo.Pipes.FirstOrDefault(p => (p.ToNodeId == sNode && p.FromNodeId != sExceptNode) || (p.FromNodeId == sNode && p.ToNodeId != sExceptNode));
                if (pFlowItem != null)
                {
                    if (pFlowItem.FromNodeId == sNode) return pFlowItem.ToNodeId;
                    else return pFlowItem.FromNodeId;
                }
            }

            if (pModelInfo.Pumps != null)
            {
                Pump pFlowItem = pModelInfo.Pumps.FirstOrDefault(p => (p.ToNodeId == sNode && p.FromNodeId != sExceptNode) || (p.FromNodeId == sNode && p.ToNodeId != sExceptNode));
                if (pFlowItem != null)
                {
                    if (pFlowItem.FromNodeId == sNode) return pFlowItem.ToNodeId;
                    else return pFlowItem.FromNodeId;
                }
            }

            if (pModelInfo.Valves != null)
            {
                Valve pFlowItem = pModelInfo.Valves.FirstOrDefault(p => (p.ToNodeId == sNode && p.FromNodeId != sExceptNode) || (p.FromNodeId == sNode && p.ToNodeId != sExceptNode));
                if (pFlowItem != null)
                {
                    if (pFlowItem.FromNodeId == sNode) return pFlowItem.ToNodeId;
                    else return pFlowItem.FromNodeId;
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the from-node of the first pipe, then pump, then valve whose to-node is sNode.
        /// This is link drawing direction, not simulated flow. It returns "" when nothing leads
        /// into the node.
        /// </summary>
        private string GetUpstreamNode(WaterModelInfo pModelInfo, string sNode)
        {
            if (pModelInfo == null) return "";

            if (pModelInfo.Pipes != null)
            {
                Pipe pFlowItem = pModelInfo.Pipes.FirstOrDefault(p => p.ToNodeId == sNode);
                if (pFlowItem != null)
                {
                    return pFlowItem.FromNodeId;
                }
            }

            if (pModelInfo.Pumps != null)
            {
                Pump pFlowItem = pModelInfo.Pumps.FirstOrDefault(p => p.ToNodeId == sNode);
                if (pFlowItem != null)
                {
                    return pFlowItem.FromNodeId;
                }
            }
            if (pModelInfo.Valves != null)
            {
                Valve pFlowItem = pModelInfo.Valves.FirstOrDefault(p => p.ToNodeId == sNode);
                if (pFlowItem != null)
                {
                    return pFlowItem.FromNodeId;
                }
            }
            return "";
        }

        /// <summary>
        /// With no second node, falls back to the link-direction lookup. Otherwise it finds a pipe,
        /// pump or valve joining the two nodes and steps away from the pair. If the link starts at
        /// sNode1, it returns sNode1's other neighbour; if not, sNode2's other neighbour. An empty
        /// result at one link kind falls through to the next.
        /// </summary>
        private string GetUpstreamNode(string sNode1, string sNode2)
        {
            CyneTra.Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return "";

            if (string.IsNullOrEmpty(sNode2))
            {
                return GetUpstreamNode(pModelInfo, sNode1);
            }

            if (pModelInfo.Pipes != null)
            {
                Pipe pFlowItem = pModelInfo.Pipes.FirstOrDefault(p => (p.FromNodeId == sNode1 && p.ToNodeId == sNode2) || (p.FromNodeId == sNode2 && p.ToNodeId == sNode1));
                if (pFlowItem != null)
                {
                    string sResult = "";
                    if (pFlowItem.FromNodeId == sNode1)
                    {
                        sResult = GetOtherNode(pModelInfo, sNode1, sNode2);
                    }
                    else
                    {
                        sResult = GetOtherNode(pModelInfo, sNode2, sNode1);
                    }
                    if (!string.IsNullOrEmpty(sResult)) return sResult;
                }
            }

            if (pModelInfo.Pumps != null)
            {
                Pump pFlowItem = pModelInfo.Pumps.FirstOrDefault(p => (p.FromNodeId == sNode1 && p.ToNodeId == sNode2) || (p.FromNodeId == sNode2 && p.ToNodeId == sNode1));
                if (pFlowItem != null)
                {
                    string sResult = "";
                    if (pFlowItem.FromNodeId == sNode1)
                    {
                        sResult = GetOtherNode(pModelInfo, sNode1, sNode2);
                    }
                    else
                    {
                        sResult = GetOtherNode(pModelInfo, sNode2, sNode1);
                    }
                    if (!string.IsNullOrEmpty(sResult)) return sResult;
                }
            }

            if (pModelInfo.Valves != null)
            {
                Valve pFlowItem = pModelInfo.Valves.FirstOrDefault(p => (p.FromNodeId == sNode1 && p.ToNodeId == sNode2) || (p.FromNodeId == sNode2 && p.ToNodeId == sNode1));
                if (pFlowItem != null)
                {
                    string sResult = "";
                    if (pFlowItem.FromNodeId == sNode1)
                    {
                        sResult = GetOtherNode(pModelInfo, sNode1, sNode2);
                    }
                    else
                    {
                        sResult = GetOtherNode(pModelInfo, sNode2, sNode1);
                    }
                    if (!string.IsNullOrEmpty(sResult)) return sResult;
                }
            }

            return "";
        }

        /// <summary>
        /// Extends the profile at its top. The neighbour is found from the first list item and,
        /// when there is one, the second; the asset type is resolved and the node inserted at index
        /// 0. GetUpstreamNode already returns "" when the model is null, so the model is not
        /// checked again before FindNode.
        /// </summary>
        private void btnAddUpstream_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items.Count < 1) return;

            var sID = lstAssets.Items[0].ToString();

            var sPreNode = "";
            if (lstAssets.Items.Count > 1) sPreNode = lstAssets.Items[1].ToString();


            var sUpID = GetUpstreamNode(sID, sPreNode);
            if (string.IsNullOrEmpty(sUpID)) return;

            CyneTra.Core.Water.WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;

            int nAssetType = 0;
            string sSubType = "";
            if (!pModelInfo.FindNode(sUpID, ref nAssetType, ref sSubType)) return;

            if (AddOutput(nAssetType, sUpID, true))
            {
                RefreshChart();

            }
        }

        private void btnDownstream_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Saves the graph under a name from the dialog. A graph with the same name, compared
        /// without case, is replaced; otherwise it is appended. Checked non-gray scenarios are
        /// added after pGraphInfo goes into the list, which still works because the list holds the
        /// same object. The whole list is then written to the database, and the data window adds or
        /// refreshes its entry.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items == null || lstAssets.Items.Count < 1) return;

            List<string> pAssetList = new List<string>();
            foreach (var item in lstAssets.Items)
            {
                if (item == null) continue;
                pAssetList.Add((string)item);
            }
            if (pAssetList.Count < 1) return;

            // save graph
            GraphInfo pGraphInfo = new GraphInfo();
            pGraphInfo.GraphType = GraphType.Profile;
            pGraphInfo.AssetType = 0;
            pGraphInfo.AssetId = "";

            pGraphInfo.AssetList = pAssetList;
            pGraphInfo.Parameter = cmbParameter.Text;
            pGraphInfo.StartNode = txtStartNode.Text;
            pGraphInfo.EndNode = txtEndNode.Text;
            pGraphInfo.NodeLabelFld = chkNodeLabel.Checked ? "ID" : "";
            pGraphInfo.Options = GraphOptionPersistence.Capture(chart, m_bAbsoluteValue, m_pGraphOptions);
            pGraphInfo.ChartLayout = ChartDesignerLayoutManager.CaptureLayout(chart);

            var frm = new frmCreateSavedGraph();
            if (frm.Init(pGraphInfo))
            {
                frm.ShowDialog();
                if (!frm.m_bOK) return;
                if (string.IsNullOrEmpty(pGraphInfo.Name)) return;

                List<GraphInfo> pGraphList = AssetService.GetInstance().GetGraphInfos();
                if (pGraphList == null) pGraphList = new List<GraphInfo>();
                var nIndex = pGraphList.FindIndex(item => item.Name.ToUpper() == pGraphInfo.Name.ToUpper());
                var bNewSave = true;
                if (nIndex >= 0)
                {
                    pGraphList[nIndex] = pGraphInfo;
                    bNewSave = false;
                }
                else pGraphList.Add(pGraphInfo);

                // save all scenarios - get all checked nodes of the tree
                if (treeScenario.Nodes.Count > 0)
                {
                    List<TreeNode> pNodeList = GetAllNodes(treeScenario.Nodes[0]);
                    foreach (var item in pNodeList)
                    {
                        if (item.ForeColor == SystemColors.GrayText) continue;
                        if (item.Checked == false) continue;

                        var sItem = item.Name;
                        if (string.IsNullOrEmpty(sItem)) continue;

                        if (pGraphInfo.Scenarios == null) pGraphInfo.Scenarios = new List<string>();
                        pGraphInfo.Scenarios.Add(sItem);
                    }
                }

                //save to db
                if (AssetService.GetInstance().SaveGraphInfoToDB(pGraphList))
                {
                    if (DocWinData.Instance != null)
                    {
                        if (bNewSave) DocWinData.Instance.AddGraphItem(pGraphInfo);
                        else DocWinData.Instance.UpdateGraphItems();
                    }
                }
            }
        }

        /// <summary>
        /// Adds every listed node, checked or not, to the map selection.
        /// </summary>
        private async void btnMapSelection_Click(object sender, EventArgs e)
        {
            if (lstAssets.Items == null || lstAssets.Items.Count < 1) return;

            List<string> pAssetList = new List<string>();
            foreach (var item in lstAssets.Items)
            {
                if (item == null) continue;
                pAssetList.Add((string)item);
            }
            if (pAssetList.Count < 1) return;

            await AssetModule.AddAssetListSelection(true, pAssetList, true);
        }

        /// <summary>
        /// Opens the DevExpress chart designer on the live chart, so style edits apply directly.
        /// </summary>
        private void btnDesigner_Click(object sender, EventArgs e)
        {
            ChartDesignerLayoutManager.ShowDesigner(chart);
        }

        /// <summary>
        /// Scripted entry point. It falls back to the current map selection when no IDs are given,
        /// also reads the pressure unit, selects the requested parameter or the first one, and
        /// returns whether any node was loaded.
        /// </summary>
        public async Task<bool> InitSemanticAsync(List<string> assetIds, string parameter)
        {
            m_bInit = true;
            try
            {
                m_nTimeStep = ModelWrapper.GetActiveTimeStep();
                if (!await InitControlAsync()) return false;
                m_nFlowUnit = ModelService.GetInstance().GetFlowUnit();
                m_nPressureUnit = ModelService.GetInstance().GetPressureUnit();

                if (assetIds == null || assetIds.Count < 1)
                {
                    assetIds = await ModelWrapper.GetSelectionIDListAsync(true);
                }

                await PopulateListAsync(assetIds);
                SelectParameterOrDefault(parameter);
                RefreshChart();
                Text = "Profile Graph";
                return lstAssets.Items.Count > 0;
            }
            finally { m_bInit = false; }
        }

        /// <summary>
        /// Snapshot for scripted callers, with all items, checked items, available parameters, end
        /// nodes and the current step. Null and empty entries are dropped.
        /// </summary>
        public WaterProfileGraphDialogState ReadSemanticState() => new WaterProfileGraphDialogState
        {
            AssetIds = lstAssets.Items.Cast<object>()
                .Select(item => Convert.ToString(item) ?? string.Empty)
                .Where(item => !string.IsNullOrEmpty(item))
                .ToList(),
            CheckedAssetIds = lstAssets.CheckedItems.Cast<object>()
                .Select(item => Convert.ToString(item) ?? string.Empty)
                .Where(item => !string.IsNullOrEmpty(item))
                .ToList(),
            AvailableParameters = cmbParameter.Items.Cast<object>()
                .Select(item => Convert.ToString(item) ?? string.Empty)
                .Where(item => !string.IsNullOrEmpty(item))
                .ToList(),
            Parameter = cmbParameter.Text,
            StartJunctionId = txtStartNode.Text,
            EndJunctionId = txtEndNode.Text,
            TimeStep = m_nTimeStep
        };

        /// <summary>
        /// Selects the parameter if the combo offers it, or else the first entry, then rebuilds.
        /// </summary>
        public void SetSemanticParameter(string parameter)
        {
            SelectParameterOrDefault(parameter);
            RefreshChart();
        }

        /// <summary>
        /// Checks exactly the requested IDs, compared without case, and unchecks the rest. A null
        /// list unchecks all, and unknown IDs are ignored. m_bInit is not set here, so each change
        /// also posts a refresh before the explicit one.
        /// </summary>
        public void SetSemanticCheckedAssetIds(List<string> assetIds)
        {
            var requested = new HashSet<string>(assetIds ?? new List<string>(), StringComparer.OrdinalIgnoreCase);
            for (var index = 0; index < lstAssets.Items.Count; index++)
            {
                var assetId = Convert.ToString(lstAssets.Items[index]) ?? string.Empty;
                lstAssets.SetItemChecked(index, requested.Contains(assetId));
            }

            RefreshChart();
        }

        /// <summary>
        /// m_bInit is held during the search, so the item checks made by PopulateListAsync do not
        /// post extra refreshes. RunFindPathAsync rebuilds the chart itself.
        /// </summary>
        public async Task<bool> RunSemanticFindPathAsync(string startJunctionId, string endJunctionId)
        {
            txtStartNode.Text = startJunctionId ?? string.Empty;
            txtEndNode.Text = endJunctionId ?? string.Empty;

            m_bInit = true;
            try
            {
                return await RunFindPathAsync();
            }
            finally { m_bInit = false; }
        }

        /// <summary>
        /// Renders the chart at its current size to a PNG and returns the full path. With no path
        /// given, a timestamped file in the temp folder is used; otherwise the path is resolved and
        /// its folder created. It throws when the chart has no size yet, since a zero-sized bitmap
        /// cannot be drawn.
        /// </summary>
        public string ExportSemanticImage(string filePath)
        {
            if (chart.Width <= 0 || chart.Height <= 0)
                throw new InvalidOperationException("Profile Graph chart is not ready to export.");

            if (string.IsNullOrWhiteSpace(filePath))
            {
                filePath = Path.Combine(
                    Path.GetTempPath(),
                    "aquatwin-profile-graph-" + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + ".png");
            }
            else
            {
                filePath = Path.GetFullPath(filePath);
            }

            var directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrWhiteSpace(directory))
            {
                Directory.CreateDirectory(directory);
            }

            using (var bitmap = new Bitmap(chart.Width, chart.Height))
            {
                chart.DrawToBitmap(bitmap, new Rectangle(0, 0, chart.Width, chart.Height));
                bitmap.Save(filePath, System.Drawing.Imaging.ImageFormat.Png);
            }

            return filePath;
        }

        /// <summary>
        /// Exact item match only. A blank or unknown name falls back to the first entry when the
        /// combo has any.
        /// </summary>
        private void SelectParameterOrDefault(string requestedParameter)
        {
            if (!string.IsNullOrWhiteSpace(requestedParameter) && cmbParameter.Items.Contains(requestedParameter))
            {
                cmbParameter.Text = requestedParameter;
                return;
            }
            if (cmbParameter.Items.Count > 0) cmbParameter.SelectedIndex = 0;
        }

        /// <summary>
        /// RefreshChart reads this box to turn node ID labels on the main series on or off.
        /// </summary>
        private void chkNodeLabel_CheckedChanged(object sender, EventArgs e)
        {
            RefreshChart();
        }

        /// <summary>
        /// Copies the chart as a bitmap at its current size to the clipboard.
        /// </summary>
        private void btnCopy_Click(object sender, EventArgs e)
        {
            using (var bmp = new Bitmap(chart.Width, chart.Height))
            {
                chart.DrawToBitmap(bmp, new Rectangle(0, 0, chart.Width, chart.Height));
                Clipboard.SetImage(bmp);
            }
        }

        #endregion

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.ToolStrip toolStrip1;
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
        /// <summary>
        /// Item order is the profile order, and check state decides which nodes are plotted.
        /// </summary>
        private System.Windows.Forms.CheckedListBox lstAssets;
        private System.Windows.Forms.ToolStripButton btnReport;
        private System.Windows.Forms.ToolStripLabel lblTime;
        private System.Windows.Forms.ToolStripComboBox cmbTime;
        private System.Windows.Forms.ToolStripButton btnMoveUp;
        private System.Windows.Forms.ToolStripButton btnMoveDown;
        private System.Windows.Forms.ToolStripButton btnAutoBackward;
        private System.Windows.Forms.ToolStripButton btnBackward;
        private System.Windows.Forms.ToolStripButton btnForward;
        private System.Windows.Forms.ToolStripButton btnAutoForward;
        private System.Windows.Forms.ToolStripButton btnSelect;
        private System.Windows.Forms.ToolStripButton btnStop;
        private System.Windows.Forms.Button btnFindPath;
        private System.Windows.Forms.Button btnEndNode;
        private System.Windows.Forms.TextBox txtEndNode;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnStartNode;
        private System.Windows.Forms.TextBox txtStartNode;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ToolStripButton btnAddUpstream;
        private System.Windows.Forms.ToolStripButton btnDownstream;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnMapSelection;
        private System.Windows.Forms.ToolStripButton btnSave;
        private System.Windows.Forms.ToolStripButton btnDesigner;
        private System.Windows.Forms.Panel panel4;
        /// <summary>
        /// Scenario tree. Gray nodes mark the active scenario, and other checked nodes add
        /// comparison lines.
        /// </summary>
        private System.Windows.Forms.TreeView treeScenario;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.CheckBox chkNodeLabel;
        private System.Windows.Forms.ToolStripButton btnCopy;

        /// <summary>
        /// Disposes designer components before the base form cleanup.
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
        /// Designer layout: the toolbar runs along the top, the left panel holds the parameter,
        /// end-node and label controls above the asset list and scenario tree, and the chart fills
        /// the rest. Several toolbar items start hidden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAssetGraphProfile));
            this.toolStrip1 = new ClickThroughToolStrip();
            this.cmbAssetType = new System.Windows.Forms.ToolStripComboBox();
            this.btnSelect = new System.Windows.Forms.ToolStripButton();
            this.btnAddUpstream = new System.Windows.Forms.ToolStripButton();
            this.btnDownstream = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.btnMoveUp = new System.Windows.Forms.ToolStripButton();
            this.btnMoveDown = new System.Windows.Forms.ToolStripButton();
            this.btnReport = new System.Windows.Forms.ToolStripButton();
            this.btnMapSelection = new System.Windows.Forms.ToolStripButton();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
            this.btnCopy = new System.Windows.Forms.ToolStripButton();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.btnDesigner = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnAutoBackward = new System.Windows.Forms.ToolStripButton();
            this.btnBackward = new System.Windows.Forms.ToolStripButton();
            this.lblTime = new System.Windows.Forms.ToolStripLabel();
            this.cmbTime = new System.Windows.Forms.ToolStripComboBox();
            this.btnForward = new System.Windows.Forms.ToolStripButton();
            this.btnAutoForward = new System.Windows.Forms.ToolStripButton();
            this.btnStop = new System.Windows.Forms.ToolStripButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lstAssets = new System.Windows.Forms.CheckedListBox();
            this.panel4 = new System.Windows.Forms.Panel();
            this.label5 = new System.Windows.Forms.Label();
            this.treeScenario = new System.Windows.Forms.TreeView();
            this.panel3 = new System.Windows.Forms.Panel();
            this.chkNodeLabel = new System.Windows.Forms.CheckBox();
            this.btnFindPath = new System.Windows.Forms.Button();
            this.btnEndNode = new System.Windows.Forms.Button();
            this.txtEndNode = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.btnStartNode = new System.Windows.Forms.Button();
            this.txtStartNode = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbParameter = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.chkShowZero = new System.Windows.Forms.CheckBox();
            this.chart = new DevExpress.XtraCharts.ChartControl();
            this.toolStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmbAssetType,
            this.btnSelect,
            this.btnAddUpstream,
            this.btnDownstream,
            this.toolStripSeparator1,
            this.btnZoom,
            this.btnMoveUp,
            this.btnMoveDown,
            this.btnReport,
            this.btnMapSelection,
            this.btnSave,
            this.btnCopy,
            this.btnOptions,
            this.btnDesigner,
            this.toolStripSeparator2,
            this.btnAutoBackward,
            this.btnBackward,
            this.lblTime,
            this.cmbTime,
            this.btnForward,
            this.btnAutoForward,
            this.btnStop});
            this.toolStrip1.Location = new System.Drawing.Point(10, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(988, 28);
            this.toolStrip1.TabIndex = 20;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // cmbAssetType
            // 
            this.cmbAssetType.Name = "cmbAssetType";
            this.cmbAssetType.Size = new System.Drawing.Size(121, 32);
            this.cmbAssetType.Visible = false;
            this.cmbAssetType.SelectedIndexChanged += new System.EventHandler(this.cmbAssetType_SelectedIndexChanged);
            // 
            // btnSelect
            // 
            this.btnSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnSelect.Image")));
            this.btnSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(29, 25);
            this.btnSelect.Text = "Select";
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // btnAddUpstream
            // 
            this.btnAddUpstream.Image = ((System.Drawing.Image)(resources.GetObject("btnAddUpstream.Image")));
            this.btnAddUpstream.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddUpstream.Name = "btnAddUpstream";
            this.btnAddUpstream.Size = new System.Drawing.Size(97, 29);
            this.btnAddUpstream.Text = "Upstream";
            this.btnAddUpstream.ToolTipText = "Add an upstream node";
            this.btnAddUpstream.Visible = false;
            this.btnAddUpstream.Click += new System.EventHandler(this.btnAddUpstream_Click);
            // 
            // btnDownstream
            // 
            this.btnDownstream.Image = ((System.Drawing.Image)(resources.GetObject("btnDownstream.Image")));
            this.btnDownstream.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDownstream.Name = "btnDownstream";
            this.btnDownstream.Size = new System.Drawing.Size(117, 25);
            this.btnDownstream.Text = "Downstream";
            this.btnDownstream.ToolTipText = "Add a downstream node";
            this.btnDownstream.Visible = false;
            this.btnDownstream.Click += new System.EventHandler(this.btnDownstream_Click);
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
            this.btnZoom.Size = new System.Drawing.Size(29, 25);
            this.btnZoom.Text = "Zoom";
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);
            // 
            // btnMoveUp
            // 
            this.btnMoveUp.Image = ((System.Drawing.Image)(resources.GetObject("btnMoveUp.Image")));
            this.btnMoveUp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMoveUp.Name = "btnMoveUp";
            this.btnMoveUp.Size = new System.Drawing.Size(93, 25);
            this.btnMoveUp.Text = "Move Up";
            this.btnMoveUp.Visible = false;
            this.btnMoveUp.Click += new System.EventHandler(this.btnMoveUp_Click);
            // 
            // btnMoveDown
            // 
            this.btnMoveDown.Image = ((System.Drawing.Image)(resources.GetObject("btnMoveDown.Image")));
            this.btnMoveDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMoveDown.Name = "btnMoveDown";
            this.btnMoveDown.Size = new System.Drawing.Size(113, 25);
            this.btnMoveDown.Text = "Move Down";
            this.btnMoveDown.Visible = false;
            this.btnMoveDown.Click += new System.EventHandler(this.btnMoveDown_Click);
            // 
            // btnReport
            // 
            this.btnReport.Image = ((System.Drawing.Image)(resources.GetObject("btnReport.Image")));
            this.btnReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnReport.Name = "btnReport";
            this.btnReport.Size = new System.Drawing.Size(78, 25);
            this.btnReport.Text = "Report";
            this.btnReport.Click += new System.EventHandler(this.btnReport_Click);
            // 
            // btnMapSelection
            // 
            this.btnMapSelection.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnMapSelection.Image = ((System.Drawing.Image)(resources.GetObject("btnMapSelection.Image")));
            this.btnMapSelection.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMapSelection.Name = "btnMapSelection";
            this.btnMapSelection.Size = new System.Drawing.Size(29, 25);
            this.btnMapSelection.Text = "Add to Map Selection";
            this.btnMapSelection.Click += new System.EventHandler(this.btnMapSelection_Click);
            // 
            // btnSave
            // 
            this.btnSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSave.Image = ((System.Drawing.Image)(resources.GetObject("btnSave.Image")));
            this.btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(29, 25);
            this.btnSave.Text = "Save";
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
            // btnOptions
            // 
            this.btnOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnOptions.Image")));
            this.btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(85, 25);
            this.btnOptions.Text = "Options";
            this.btnOptions.Visible = false;
            this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
            // 
            // btnDesigner
            // 
            this.btnDesigner.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDesigner.Image = ((System.Drawing.Image)(resources.GetObject("btnDesigner.Image")));
            this.btnDesigner.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDesigner.Name = "btnDesigner";
            this.btnDesigner.Size = new System.Drawing.Size(29, 25);
            this.btnDesigner.Text = "Designer";
            this.btnDesigner.ToolTipText = "Change graph style";
            this.btnDesigner.Click += new System.EventHandler(this.btnDesigner_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 28);
            // 
            // btnAutoBackward
            // 
            this.btnAutoBackward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnAutoBackward.Image = ((System.Drawing.Image)(resources.GetObject("btnAutoBackward.Image")));
            this.btnAutoBackward.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAutoBackward.Name = "btnAutoBackward";
            this.btnAutoBackward.Size = new System.Drawing.Size(29, 25);
            this.btnAutoBackward.Text = "Auto Backward";
            this.btnAutoBackward.ToolTipText = "Auto Backward";
            this.btnAutoBackward.Click += new System.EventHandler(this.btnAutoBackward_Click);
            // 
            // btnBackward
            // 
            this.btnBackward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnBackward.Image = ((System.Drawing.Image)(resources.GetObject("btnBackward.Image")));
            this.btnBackward.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnBackward.Name = "btnBackward";
            this.btnBackward.RightToLeftAutoMirrorImage = true;
            this.btnBackward.Size = new System.Drawing.Size(29, 25);
            this.btnBackward.Text = "Move Backward";
            this.btnBackward.Click += new System.EventHandler(this.btnBackward_Click);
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
            this.cmbTime.Size = new System.Drawing.Size(121, 28);
            this.cmbTime.SelectedIndexChanged += new System.EventHandler(this.cmbTime_SelectedIndexChanged);
            // 
            // btnForward
            // 
            this.btnForward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnForward.Image = ((System.Drawing.Image)(resources.GetObject("btnForward.Image")));
            this.btnForward.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnForward.Name = "btnForward";
            this.btnForward.Size = new System.Drawing.Size(29, 25);
            this.btnForward.Text = "Move Forward";
            this.btnForward.Click += new System.EventHandler(this.btnForward_Click);
            // 
            // btnAutoForward
            // 
            this.btnAutoForward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnAutoForward.Image = ((System.Drawing.Image)(resources.GetObject("btnAutoForward.Image")));
            this.btnAutoForward.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAutoForward.Name = "btnAutoForward";
            this.btnAutoForward.Size = new System.Drawing.Size(29, 25);
            this.btnAutoForward.Text = "Auto Forward";
            this.btnAutoForward.Click += new System.EventHandler(this.btnAutoForward_Click);
            // 
            // btnStop
            // 
            this.btnStop.Image = ((System.Drawing.Image)(resources.GetObject("btnStop.Image")));
            this.btnStop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(64, 25);
            this.btnStop.Text = "Stop";
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(10, 28);
            this.panel1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(240, 512);
            this.panel1.TabIndex = 21;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.lstAssets);
            this.panel2.Controls.Add(this.panel4);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 198);
            this.panel2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new System.Windows.Forms.Padding(10, 6, 10, 0);
            this.panel2.Size = new System.Drawing.Size(240, 314);
            this.panel2.TabIndex = 5;
            // 
            // lstAssets
            // 
            this.lstAssets.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstAssets.FormattingEnabled = true;
            this.lstAssets.Location = new System.Drawing.Point(10, 6);
            this.lstAssets.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.lstAssets.Name = "lstAssets";
            this.lstAssets.Size = new System.Drawing.Size(220, 154);
            this.lstAssets.TabIndex = 2;
            this.lstAssets.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lstAssets_ItemCheck);
            this.lstAssets.SelectedIndexChanged += new System.EventHandler(this.lstAssets_SelectedIndexChanged);
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.label5);
            this.panel4.Controls.Add(this.treeScenario);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel4.Location = new System.Drawing.Point(10, 160);
            this.panel4.Name = "panel4";
            this.panel4.Padding = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.panel4.Size = new System.Drawing.Size(220, 154);
            this.panel4.TabIndex = 3;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Dock = System.Windows.Forms.DockStyle.Top;
            this.label5.Location = new System.Drawing.Point(0, 3);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(75, 20);
            this.label5.TabIndex = 3;
            this.label5.Text = "Scenarios:";
            // 
            // treeScenario
            // 
            this.treeScenario.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.treeScenario.Location = new System.Drawing.Point(0, 29);
            this.treeScenario.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.treeScenario.Name = "treeScenario";
            this.treeScenario.Size = new System.Drawing.Size(220, 125);
            this.treeScenario.TabIndex = 2;
            this.treeScenario.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeScenario_BeforeCheck);
            this.treeScenario.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeScenario_AfterCheck);
            this.treeScenario.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeScenario_BeforeSelect);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.chkNodeLabel);
            this.panel3.Controls.Add(this.btnFindPath);
            this.panel3.Controls.Add(this.btnEndNode);
            this.panel3.Controls.Add(this.txtEndNode);
            this.panel3.Controls.Add(this.label3);
            this.panel3.Controls.Add(this.btnStartNode);
            this.panel3.Controls.Add(this.txtStartNode);
            this.panel3.Controls.Add(this.label4);
            this.panel3.Controls.Add(this.label2);
            this.panel3.Controls.Add(this.cmbParameter);
            this.panel3.Controls.Add(this.label1);
            this.panel3.Controls.Add(this.chkShowZero);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(240, 198);
            this.panel3.TabIndex = 4;
            // 
            // chkNodeLabel
            // 
            this.chkNodeLabel.AutoSize = true;
            this.chkNodeLabel.Location = new System.Drawing.Point(11, 142);
            this.chkNodeLabel.Name = "chkNodeLabel";
            this.chkNodeLabel.Size = new System.Drawing.Size(130, 24);
            this.chkNodeLabel.TabIndex = 22;
            this.chkNodeLabel.Text = "Label node IDs";
            this.chkNodeLabel.UseVisualStyleBackColor = true;
            this.chkNodeLabel.CheckedChanged += new System.EventHandler(this.chkNodeLabel_CheckedChanged);
            // 
            // btnFindPath
            // 
            this.btnFindPath.Location = new System.Drawing.Point(97, 109);
            this.btnFindPath.Name = "btnFindPath";
            this.btnFindPath.Size = new System.Drawing.Size(133, 29);
            this.btnFindPath.TabIndex = 20;
            this.btnFindPath.Text = "Find Path";
            this.btnFindPath.UseVisualStyleBackColor = true;
            this.btnFindPath.Click += new System.EventHandler(this.btnFindPath_Click);
            // 
            // btnEndNode
            // 
            this.btnEndNode.Image = ((System.Drawing.Image)(resources.GetObject("btnEndNode.Image")));
            this.btnEndNode.Location = new System.Drawing.Point(196, 76);
            this.btnEndNode.Name = "btnEndNode";
            this.btnEndNode.Size = new System.Drawing.Size(34, 27);
            this.btnEndNode.TabIndex = 19;
            this.btnEndNode.UseVisualStyleBackColor = true;
            this.btnEndNode.Click += new System.EventHandler(this.btnEndNode_Click);
            // 
            // txtEndNode
            // 
            this.txtEndNode.Location = new System.Drawing.Point(98, 76);
            this.txtEndNode.Name = "txtEndNode";
            this.txtEndNode.Size = new System.Drawing.Size(93, 27);
            this.txtEndNode.TabIndex = 18;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(11, 78);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(75, 20);
            this.label3.TabIndex = 17;
            this.label3.Text = "End node:";
            // 
            // btnStartNode
            // 
            this.btnStartNode.Image = ((System.Drawing.Image)(resources.GetObject("btnStartNode.Image")));
            this.btnStartNode.Location = new System.Drawing.Point(196, 43);
            this.btnStartNode.Name = "btnStartNode";
            this.btnStartNode.Size = new System.Drawing.Size(34, 27);
            this.btnStartNode.TabIndex = 16;
            this.btnStartNode.UseVisualStyleBackColor = true;
            this.btnStartNode.Click += new System.EventHandler(this.btnStartNode_Click);
            // 
            // txtStartNode
            // 
            this.txtStartNode.Location = new System.Drawing.Point(98, 43);
            this.txtStartNode.Name = "txtStartNode";
            this.txtStartNode.Size = new System.Drawing.Size(93, 27);
            this.txtStartNode.TabIndex = 15;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(11, 45);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(81, 20);
            this.label4.TabIndex = 14;
            this.label4.Text = "Start node:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(11, 169);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(112, 20);
            this.label2.TabIndex = 5;
            this.label2.Text = "Selected assets:";
            // 
            // cmbParameter
            // 
            this.cmbParameter.FormattingEnabled = true;
            this.cmbParameter.Location = new System.Drawing.Point(98, 8);
            this.cmbParameter.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbParameter.Name = "cmbParameter";
            this.cmbParameter.Size = new System.Drawing.Size(132, 28);
            this.cmbParameter.TabIndex = 4;
            this.cmbParameter.SelectedIndexChanged += new System.EventHandler(this.cmbParameter_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(79, 20);
            this.label1.TabIndex = 3;
            this.label1.Text = "Parameter:";
            // 
            // chkShowZero
            // 
            this.chkShowZero.AutoSize = true;
            this.chkShowZero.Location = new System.Drawing.Point(11, 154);
            this.chkShowZero.Name = "chkShowZero";
            this.chkShowZero.Size = new System.Drawing.Size(197, 24);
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
            this.chart.Location = new System.Drawing.Point(250, 28);
            this.chart.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.chart.Name = "chart";
            this.chart.SeriesSerializable = new DevExpress.XtraCharts.Series[0];
            this.chart.Size = new System.Drawing.Size(748, 512);
            this.chart.TabIndex = 29;
            this.chart.CustomDrawSeriesPoint += new DevExpress.XtraCharts.CustomDrawSeriesPointEventHandler(this.chartResults_CustomDrawSeriesPoint);
            this.chart.MouseUp += new System.Windows.Forms.MouseEventHandler(this.chart_MouseUp);
            // 
            // frmAssetGraphProfile
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 552);
            this.Controls.Add(this.chart);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmAssetGraphProfile";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Graph";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmAssetGraphProfile_FormClosing);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
